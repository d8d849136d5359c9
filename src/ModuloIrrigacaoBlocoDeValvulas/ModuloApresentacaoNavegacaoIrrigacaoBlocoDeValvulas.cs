/*
 * Presentation model for a navigation screen that mirrors section statuses and irrigator valve
 * states into observable collections, saves and reloads a planning shape through the message bus,
 * and offers commands to simulate electronics and mark points. OnRunStarting turns on navigation
 * mode and subscribes to each section configuration. SetMonitorDispositivos hooks the device
 * collection and the bus event for valve status. Both can be called again without doubling
 * subscriptions. Adding devices to the monitor assigns fixed legends and calls
 * LoadSavedPlanningInfo, which loads only while InformacaoShapePonto is still null. A stopwatch
 * shared by ExibirMenuVista, RestarStopWatchOcultarMenu and a background loop hides the menu after
 * a few idle seconds.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Windows.Input;
using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos.Dados;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.TrabalhosPorAplicacao;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Alarmes;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Indicadores;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Sensores;
using Solribex.Maquina.Controladores.ModeloAplicacao;
using Solribex.Maquina.Controladores.Mensagens.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Controladores.Silvicultura.ModeloAplicacao;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloPosicao.IrrigadoresDeMuda.Dados;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloPosicao.IrrigadoresDeMuda.Eventos;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloPosicao.SensoresDigitaisDePosicao.Dados;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloSimulado;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloSimulado.ModuloPosicao;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Trabalhos;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Trabalhos.Consultas;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Trabalhos.Dados;
using Solribex.Maquina.Mensagens.ModuloCapacidade.TrabalhosPorAplicacao.Comandos;
using Solribex.Mathematics.Model.Drawing;
using Solribex.Mathematics.Model.GeoMapping;
using Solribex.Mathematics.Model.Geographic;
using Solribex.Mathematics.Model.Legends;
using Solribex.Mathematics.Model.TimeDate;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos.ModuloIrrigacaoBlocoDeValvulas;

/// <summary>
/// Runs with no input and no output (Void, Void), and owns the bus registration kept in disposable
/// until it is disposed.
/// </summary>
public class ModuloApresentacaoNavegacaoIrrigacaoBlocoDeValvulas : PresentationModelBase<Void, Void>, IDisposable
{
    /// <summary>
    /// Idle period for the auto-hide loop in RunInBackground. Since that loop compares the seconds
    /// of the elapsed time with this value, the menu closes once 6 seconds have passed.
    /// </summary>
    private const int CloseMenuInSeconds = 5;

    private readonly MessageDialog messageDialog;
    private readonly NavigationController navigationController;
    /// <summary>
    /// Shared by OcultarExibirMenuVista, RunInBackground and RestarStopWatchOcultarMenu. Whether it
    /// is running is what keeps the background wait alive.
    /// </summary>
    private readonly Stopwatch stopWatchOcultarMenu = new Stopwatch();
    private bool exibirMenuVista;
    /// <summary>
    /// Holds the bus event registration made by SetMonitorDispositivos. It is replaced on each call
    /// and disposed together with this object.
    /// </summary>
    private DisposableContainer disposable;
    /// <summary>
    /// A single instance that every ComandoMarcarPonto execution refills before it is sent.
    /// </summary>
    private StatusSensorDigitalDePosicao statusSensorDigitalDePosicao;

    public ModuloApresentacaoNavegacaoIrrigacaoBlocoDeValvulas(Bus bus, MessageDialog messageDialog,
        NavigationController navigationController,
        ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas
            modeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas)
    {
        this.Bus = bus;
        this.messageDialog = messageDialog;
        this.navigationController = navigationController;
        ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas =
            modeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas;
        statusSensorDigitalDePosicao = new();

        // Both commands run their async methods through SynchronizedCommand. The private setters
        // raise PropertyChanged here as well, because the backing fields start out null.
        ComandoSimularEletronica = new SynchronizedCommand(SimularEletronica);
        ComandoMarcarPonto = new SynchronizedCommand(TaskComandoMarcarPonto);

        disposable = new DisposableContainer();
        // Ten slots, all off at start. EventoStatusIrrigadorDeMudaAlterado writes valve number n
        // into index n - 1, so valve numbers 1 to 10 map to indexes 0 to 9, the same range
        // SimularEletronica draws from.
        NumSecoes = new ObservableCollection<bool>();
        for (var i = 0; i < 10; i++)
        {
            NumSecoes.Add(false);
        }
    }
    
    /// <summary>
    /// Cleared and refilled by LoadSavedPlanningInfo. It holds at most the one loaded planning
    /// shape, with its colour legend already set.
    /// </summary>
    public ObservableCollection<Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos.Dados.InformacaoShapePonto>
        ImportedPonto { get; } =
        new ObservableCollection<Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos.Dados.InformacaoShapePonto>();

    /// <summary>
    /// Mirrors the Status of each section configuration, index for index. It is filled in
    /// OnRunStarting and kept current by the per-section PropertyChanged handlers.
    /// </summary>
    public ObservableCollection<bool> StatusDasSecoes { get; } = new ObservableCollection<bool>();
    public ObservableCollection<bool> NumSecoes { get; }

    /// <summary>
    /// These legends are assigned to each device's telemetry collections when devices are added to
    /// the monitor. The alarm and point legends are red, and the intermittent one is yellow.
    /// </summary>
    private LegendWithPaint legendaTelemetriaApontamentoAlarme =
        new LegendaFixa(Mathematics.Model.Drawing.Colors.Red, new Paint(1, Mathematics.Model.Drawing.Colors.Red, true));

    private LegendWithPaint legendaTelemetriaPontual =
        new LegendaFixa(Mathematics.Model.Drawing.Colors.Red, new Paint(1, Mathematics.Model.Drawing.Colors.Red, true));

    private LegendWithPaint legendaTelemetriaIntermitente =
        new LegendaFixa(Mathematics.Model.Drawing.Colors.Yellow, new Paint(1, Mathematics.Model.Drawing.Colors.Yellow, true));

    /// <summary>
    /// Keyed by section index as text, for example "0" for the first section. It keeps the
    /// PropertyChanged handler last attached to each section, so OnRunStarting can detach it before
    /// attaching a new one.
    /// </summary>
    private Dictionary<string, PropertyChangedEventHandler> eventPropertyHandlerDictionary =
        new Dictionary<string, PropertyChangedEventHandler>();

    /// <summary>
    /// The summarised and full continuous legends use the same colour values but are separate
    /// instances.
    /// </summary>
    private LegendWithPaint legendaTelemetriaContinuaResumida =
        new LegendaFixa(new Mathematics.Model.Drawing.Color(150, 118, 253, 158), new Paint(0,
            new Mathematics.Model.Drawing.Color(0, 118, 253, 158), true));

    private LegendWithPaint legendaTelemetriaContinua =
        new LegendaFixa(new Mathematics.Model.Drawing.Color(150, 118, 253, 158), new Paint(0,
            new Mathematics.Model.Drawing.Color(0, 118, 253, 158), true));

    private ShapeMap? shapeMap;

    /// <summary>
    /// The setter raises PropertyChanged only when the new value differs by Equals. SavingShape
    /// reads this map as the shape to save.
    /// </summary>
    public ShapeMap? ShapeMap
    {
        get => shapeMap;
        set
        {
            if (Equals(shapeMap, value)) return;
            shapeMap = value;
            OnPropertyChanged(nameof(ShapeMap));
        }
    }
    
    private InformacaoShapePonto? informacaoShapePonto;

    /// <summary>
    /// Set by LoadSavedPlanningInfo. While it is non-null, further calls to that method return at
    /// once.
    /// </summary>
    public InformacaoShapePonto? InformacaoShapePonto
    {
        get => informacaoShapePonto;
        set
        {
            if (Equals(informacaoShapePonto, value)) return;
            informacaoShapePonto = value;
            OnPropertyChanged(nameof(InformacaoShapePonto));
        }
    }
    
    public Bus Bus { get; }
    public ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas { get; }
    private MonitorDispositivos? monitorDispositivos;

    /// <summary>
    /// Set only through SetMonitorDispositivos, which also attaches the collection and bus
    /// handlers.
    /// </summary>
    public MonitorDispositivos? MonitorDispositivos
    {
        get => monitorDispositivos;
        private set
        {
            if (Equals(monitorDispositivos, value)) return;
            monitorDispositivos = value;
            OnPropertyChanged(nameof(MonitorDispositivos));
        }
    }

    private ICommand comandoMarcarPonto;

    public ICommand ComandoMarcarPonto
    {
        get { return comandoMarcarPonto; }
        private set
        {
            if (Equals(comandoMarcarPonto, value)) return;
            comandoMarcarPonto = value;
            OnPropertyChanged(nameof(ComandoMarcarPonto));
        }
    }

    private ICommand comandoSimularEletronica;

    public ICommand ComandoSimularEletronica
    {
        get { return comandoSimularEletronica; }
        private set
        {
            if (Equals(comandoSimularEletronica, value)) return;
            comandoSimularEletronica = value;
            OnPropertyChanged(nameof(ComandoSimularEletronica));
        }
    }

    /// <summary>
    /// Setting this to true starts the background auto-hide wait. Setting it to false resets the
    /// stopwatch, which ends any pending wait.
    /// </summary>
    public bool ExibirMenuVista
    {
        get { return exibirMenuVista; }
        set
        {
            if (exibirMenuVista == value) return;

            exibirMenuVista = value;
            OnPropertyChanged(nameof(ExibirMenuVista));
            OcultarExibirMenuVista();
        }
    }

    private byte valvulaLigadaSimulada;
    /// <summary>
    /// Number of the valve last switched on by SimularEletronica. It stays 0 until the first
    /// simulation.
    /// </summary>
    public byte ValvulaLigadaSimulada
    {
        get
        {
            return valvulaLigadaSimulada;
        }
        private set
        {
            if (valvulaLigadaSimulada == value) return;

            valvulaLigadaSimulada = value;
            OnPropertyChanged(nameof(ValvulaLigadaSimulada));
        }
    }
    
    private byte valvulaLigadaReal;
    /// <summary>
    /// Number of the valve reported by the last StatusIrrigadorDeMudaAlterado event received from
    /// the bus.
    /// </summary>
    public byte ValvulaLigadaReal
    {
        get
        {
            return valvulaLigadaReal;
        }
        private set
        {
            if (valvulaLigadaReal == value) return;

            valvulaLigadaReal = value;
            OnPropertyChanged(nameof(ValvulaLigadaReal));
        }
    }
    
    /// <summary>
    /// Saves the current ShapeMap as the planning information of the pointed work-per-application.
    /// The shape is converted to points and serialised through a bus query. The work record is then
    /// fetched or initialised, rebuilt with the new planning data, and sent back as an
    /// AlterarTrabalhoPorAplicacao command. Nothing happens without a controller or a shape map,
    /// and a failed serialisation returns without a message.
    /// </summary>
    public async Task SavingShape()
    {
        if (ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Controlador == null ||
            ShapeMap == null) return;
        var listOfPolygons = ShapeMap.ToInformacaoShapePonto();
        var consulta = new ObterInformacaoSerializada<InformacaoShapePonto>(
            ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Controlador.Identidade
                .IdentidadeDispositivo,
            listOfPolygons!);
        var resultado = await Bus.Send(consulta).WithSync();
        if (resultado.TryGetValue(out InformacaoSerializada? informacaoSerializada, out _))
        {
            // Uses ObterOuInicializar, where LoadSavedPlanningInfo uses Obter, with the same
            // device identity and pointed work identity.
            var consultaTrabalhoPorAplicacao = await RepositorioTrabalhoPorAplicacao
                .ObterOuInicializar<MetasSensorSilvicultura, MetasAlarmeSilvicultura, MetasIndicadorSilvicultura>(
                    Bus,
                    ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Controlador.Identidade
                        .IdentidadeDispositivo,
                    ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Controlador.ConfiguracaoControlador
                        .SessaoDeTrabalho.IdentidadeTrabalhoPorAplicacaoApontado)
                .WithSync();
            if (!consultaTrabalhoPorAplicacao.TryGetValue(out var trabalhoPorAplicacao,
                    out var avisosTrabalhoPorAplicacao))
            {
                await messageDialog
                    .ShowAsync(avisosTrabalhoPorAplicacao.ToString(), "ERRO", EventLevel.Critical)
                    .WithSync();
                return;
            }

            // A new record is built rather than the old one edited. Identity and execution info
            // are cloned, the client identity comes from the device session, and the serialised
            // shape fills the planning slot. Dates, goals and summaries are carried over
            // unchanged.
            trabalhoPorAplicacao =
                new TrabalhoPorAplicacao<MetasSensorSilvicultura, MetasAlarmeSilvicultura, MetasIndicadorSilvicultura>(
                    trabalhoPorAplicacao.Identidade.Clone(),
                    ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.SessaoDoDispositivo.Configuracao
                        .IdentidadeCliente,
                    informacaoSerializada,
                    trabalhoPorAplicacao.InformacaoExecucao.Clone(),
                    trabalhoPorAplicacao.DataInicio,
                    trabalhoPorAplicacao.DataFim,
                    trabalhoPorAplicacao.MetaSensor,
                    trabalhoPorAplicacao.MetaAlarme,
                    trabalhoPorAplicacao.MetaIndicador,
                    trabalhoPorAplicacao.ResumoSensor,
                    trabalhoPorAplicacao.ResumoAlarme,
                    trabalhoPorAplicacao.ResumoIndicador);
            // The command is addressed to the device in the record's own work identity and carries
            // the record converted by CriarTrabalhoPorAplicacao. Any warning other than Nenhum is
            // shown as a critical error.
            var aviso = await Bus
                .Send(new AlterarTrabalhoPorAplicacao(
                    trabalhoPorAplicacao.Identidade.IdentidadeTrabalho.IdentidadeDispositivo,
                    trabalhoPorAplicacao.CriarTrabalhoPorAplicacao()))
                .WithSync();
            if (aviso != AvisosTrabalhoPorAplicacao.Nenhum)
            {
                await messageDialog.ShowAsync(aviso.ToString(), "ERRO", EventLevel.Critical).WithSync();
            }
        }
    }
    
    /// <summary>
    /// Loads the planning shape of the pointed work-per-application. It exits when a shape is
    /// already loaded or no controller exists. Otherwise it reads the work record, queries its
    /// planning information, and publishes the result through InformacaoShapePonto and
    /// ImportedPonto with a colour legend.
    /// </summary>
    public async Task LoadSavedPlanningInfo()
    {
        if (InformacaoShapePonto != null ||
            ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Controlador == null)
        {
            return;
        }

        var consultaTrabalhoPorAplicacao = await RepositorioTrabalhoPorAplicacao
            .Obter<MetasSensorSilvicultura, MetasAlarmeSilvicultura, MetasIndicadorSilvicultura>(
                Bus,
                ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Controlador.Identidade
                    .IdentidadeDispositivo,
                ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Controlador.ConfiguracaoControlador
                    .SessaoDeTrabalho.IdentidadeTrabalhoPorAplicacaoApontado)
            .WithSync();
        if (!consultaTrabalhoPorAplicacao.TryGetValue(out var trabalhoPorAplicacao,
                out var avisosTrabalhoPorAplicacao))
        {
            await messageDialog.ShowAsync(avisosTrabalhoPorAplicacao.ToString(), "ERRO", EventLevel.Critical).WithSync();
            return;
        }

        var consultaTrabalho =
            new ObterInformacaoTrabalho<InformacaoShapePonto>(
                ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Controlador.Identidade
                    .IdentidadeDispositivo, trabalhoPorAplicacao.InformacaoPlanejamento
            );

        var resultadoTrabalho = await Bus.Send(consultaTrabalho).NoSync();
        // When this query fails, InformacaoShapePonto stays null, so the next call tries again.
        if (resultadoTrabalho.TryGetValue(out var informacaoShapePonto, out _))
        {
            InformacaoShapePonto = informacaoShapePonto;
            if (InformacaoShapePonto != null)
            {
                InformacaoShapePonto.Visivel = true;
            }
        }
        
        // Emptied even when nothing was loaded, so the collection ends up empty rather than
        // holding an older shape.
        ImportedPonto.Clear();
        
        // The Count check guards Max and Min, which throw on an empty sequence.
        if (InformacaoShapePonto != null && InformacaoShapePonto.Pontos.Count != 0)
        {
            // The legend covers Coluna1 from its lowest to its highest value. For points with
            // Coluna1 values 2, 5 and 8, the strategy receives min 2 and max 8 along with the six
            // colours.
            var max = InformacaoShapePonto.Pontos.Max(x => x.Coluna1);
            var min = InformacaoShapePonto.Pontos.Min(x => x.Coluna1);
            LegendaCustomColorStrategy legendaCustomStrategy = new LegendaCustomColorStrategy(
                new Mathematics.Model.Drawing.Color[]
                {
                    new(117, 206, 39), new(59, 91, 16), new(255, 193, 64),
                    new(255, 164, 1), new(246, 114, 0),
                    new(226, 6, 19),
                }, min, max, 1.0f,
                new Paint(3, Mathematics.Model.Drawing.Colors.Transparent,
                    true));
            InformacaoShapePonto.Legenda = legendaCustomStrategy;
            InformacaoShapePonto.Visivel = true;
            ImportedPonto.Add(InformacaoShapePonto);
        }
    }

    /// <summary>
    /// Restarts the idle count from zero. Stopwatch.Restart also starts a stopped stopwatch, but
    /// this does not by itself begin a new wait loop.
    /// </summary>
    public void RestarStopWatchOcultarMenu()
    {
        stopWatchOcultarMenu.Restart();
    }

    /// <summary>
    /// Safe to call again. The collection handler is detached before it is attached, so it is never
    /// registered twice on the same collection, and the previous bus registration is disposed
    /// before a new one is made.
    /// </summary>
    public void SetMonitorDispositivos(MonitorDispositivos monitorDispositivos)
    {
        this.MonitorDispositivos = monitorDispositivos;
        MonitorDispositivos.MonitorDispositivosTrabalhandoPorAplicacao.DispositivosTrabalhandoPorAplicacao.CollectionChanged -=
            OnDispositivosTrabalhandoPorAplicacao_ColecaoAlterada;
        MonitorDispositivos.MonitorDispositivosTrabalhandoPorAplicacao.DispositivosTrabalhandoPorAplicacao.CollectionChanged +=
            OnDispositivosTrabalhandoPorAplicacao_ColecaoAlterada;

        disposable?.Dispose();
        disposable = new DisposableContainer(
            Bus.RegisterEventHandler<StatusIrrigadorDeMudaAlterado>(EventoStatusIrrigadorDeMudaAlterado)
        );
    }

    protected override Task OnRunStarting(Void input)
    {
        // Navigation mode is turned on in the application model before the sections are mirrored.
        ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.SetNavigationMode(true);
        // Each section configuration is mirrored into StatusDasSecoes at its own index; the handler
        // kept under the same key is removed first, so a restart does not subscribe it twice.
        StatusDasSecoes.Clear();
        for (var index = 0; index < ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.StatusDasSessoes.Count; index++)
        {
            var configuracaoSecao = ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.StatusDasSessoes[index];
            if (eventPropertyHandlerDictionary.TryGetValue(index.ToString(), out var handlerAnterior))
                configuracaoSecao.PropertyChanged -= handlerAnterior;
            StatusDasSecoes.Add(configuracaoSecao.Status);
            configuracaoSecao.PropertyChanged += ConfiguracaoSecao_PropertyTrocada(index, index.ToString());
        }
        return Task.CompletedTask;
    }

    protected override Task OnRunFinishing()
    {
        return Task.CompletedTask;
    }

    /// <summary>
    /// Disposes the base class first, then the bus registration held in disposable.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
        disposable?.Dispose();
    }

    /// <summary>
    /// The explicit interface implementation routes IDisposable.Dispose to the base class's public
    /// Dispose.
    /// </summary>
    void IDisposable.Dispose() => base.Dispose();

    /// <summary>
    /// Takes the valve number from the event. For numbers above zero, it writes the enabled state
    /// into NumSecoes at number - 1; for example, valve 3 enabled sets NumSecoes[2] to true. Number
    /// 0 updates only ValvulaLigadaReal.
    /// </summary>
    private Task EventoStatusIrrigadorDeMudaAlterado(StatusIrrigadorDeMudaAlterado notification,
        CancellationToken cancellationToken)
    {
        ValvulaLigadaReal = notification.StatusIrrigadorDeMuda.NumeroDaValvula;
        if (ValvulaLigadaReal > 0)
        {
            NumSecoes[ValvulaLigadaReal-1] = notification.StatusIrrigadorDeMuda.EstaHabilitado;
        }
        return Task.CompletedTask;
    }
    
    /// <summary>
    /// Builds a handler that captures the section index, so each section writes to its own slot of
    /// StatusDasSecoes. The handler is stored under key, replacing any earlier handler there, and
    /// it ignores events whose sender is null.
    /// </summary>
    private PropertyChangedEventHandler ConfiguracaoSecao_PropertyTrocada(int index, string key)
    {
        PropertyChangedEventHandler handler =  delegate(object? sender, PropertyChangedEventArgs args)
        {
            if (sender != null)
            {
                ConfiguracaoSecaoPropertyTrocada(sender, args, index);
            }
        };
        if (eventPropertyHandlerDictionary.TryAdd(key, handler))
        {
            return handler;
        }
        else
        {
            eventPropertyHandlerDictionary.Remove(key);
            eventPropertyHandlerDictionary.Add(key,handler);
            return handler;
        }
    }
    
    /// <summary>
    /// Copies the sender's Status into StatusDasSecoes at index on any property change of the
    /// section, not only on changes to Status. Nothing is done when the model has no sections or
    /// the sender is null. The sender must be a ConfiguracaoSecao for the cast to succeed.
    /// </summary>
    private void ConfiguracaoSecaoPropertyTrocada(Object? sender, PropertyChangedEventArgs e, int index)
    {
        if (ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.StatusDasSessoes is { Count: 0 } ||
            sender == null)
        {
        }
        else
        {
            var configuracaoAlterada = (ConfiguracaoSecao)sender;
            StatusDasSecoes[index] = configuracaoAlterada.Status;
        }
    }
    
    /// <summary>
    /// Marks a point by sending a manual change for the simulated position sensor component. The
    /// change carries the controller's current status, position and speed, stamped with the current
    /// time. Without a controller, nothing is sent.
    /// </summary>
    private async Task TaskComandoMarcarPonto()
    {
        if (ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Controlador != null)
        {
            statusSensorDigitalDePosicao.EstaHabilitado = ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Controlador.StatusControlador.Status;
            statusSensorDigitalDePosicao.Posicao = ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Controlador.StatusControlador.Posicao;
            statusSensorDigitalDePosicao.Velocidade = ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Controlador.StatusControlador.Velocidade;
            statusSensorDigitalDePosicao.Data = SolribexEpochDateTime.Now;
            
            var comando = new AlterarSensorDigitalDePosicaoManual(
                ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Controlador.Identidade.IdentidadeDispositivo,
                true, FabricaIdentidadeComponente.SensorDigitalDePosicaoSimulado.PresencaOleoBicoAgricola, statusSensorDigitalDePosicao);
            await Bus.Send(comando).NoSync();
        }
    }
    
    /// <summary>
    /// Reacts to changes in the monitor's device collection. Events without new items, such as
    /// removals or resets, return at once. Added or replaced devices get the fixed legends on all
    /// their telemetry collections, and then the saved planning shape is loaded if it is not loaded
    /// yet.
    /// </summary>
    private async void OnDispositivosTrabalhandoPorAplicacao_ColecaoAlterada(object? sender, NotifyCollectionChangedEventArgs e)
    {
        if (e.NewItems == null) return;
        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add:
            case NotifyCollectionChangedAction.Replace:
                foreach (DispositivoTrabalhandoPorAplicacao disp in e.NewItems)
                {
                    disp.ColecaoApontamentoAlarme.Legenda = legendaTelemetriaApontamentoAlarme;
                    disp.ColecaoTelemetriaPontual.Legenda = legendaTelemetriaPontual;
                    // The full and summarised collections share the same legend instance for point
                    // telemetry, and likewise for intermittent telemetry.
                    disp.ColecaoTelemetriaPontualResumida.Legenda = legendaTelemetriaPontual;
                    disp.ColecaoTelemetriaIntermitente.Legenda = legendaTelemetriaIntermitente;
                    disp.ColecaoTelemetriaIntermitenteResumida.Legenda = legendaTelemetriaIntermitente;
                    disp.ColecaoTelemetriaContinua.Legenda = legendaTelemetriaContinua;
                    disp.ColecaoTelemetriaContinuaResumida.Legenda = legendaTelemetriaContinuaResumida;
                }
                break;
        }

        // Runs for every event that has new items, including Move, not only for Add and Replace.
        await LoadSavedPlanningInfo().WithSync();
    }
    
    /// <summary>
    /// When the menu is shown, this starts RunInBackground on the thread pool with an action that
    /// hides the menu. Hiding goes through the ExibirMenuVista setter, which calls back here with
    /// false.
    /// </summary>
    private void OcultarExibirMenuVista()
    {
        if (exibirMenuVista)
        {
            Task.Run(() => RunInBackground(() =>
            {
                ExibirMenuVista = false;
            }));
        }
        else
        {
            // When the menu is hidden, the stopwatch is zeroed and stopped, which also ends the
            // background wait, so the next display counts from the beginning.
            stopWatchOcultarMenu.Reset();
        }
    }
    
    /// <summary>
    /// Starts the stopwatch and spins until it is stopped or its elapsed seconds exceed
    /// CloseMenuInSeconds. The returned task is already complete, because all the waiting happens
    /// inside this synchronous loop.
    /// </summary>
    private Task RunInBackground(Action action)
    {
        stopWatchOcultarMenu.Start();
        while (true)
        {
            // The loop waits until the elapsed time passes CloseMenuInSeconds and only then runs
            // the action; it ends without it once the menu is hidden and the stopwatch stopped.
            // Calling RestarStopWatchOcultarMenu meanwhile restarts the count, so user activity
            // keeps the menu open longer.
            if (!stopWatchOcultarMenu.IsRunning)
                break;
            if (stopWatchOcultarMenu.Elapsed.Seconds <= CloseMenuInSeconds)
            {
                continue;
            }

            action.Invoke();
            break;
        }

        return Task.CompletedTask;
    }
    
    /// <summary>
    /// Simulates the irrigator switching valves, but only when a controller exists and its status
    /// is on. It sends a switched-off status for the current simulated valve, draws a new valve
    /// number from 1 to 10 (the upper bound 11 of GetInt32 is exclusive), and sends a switched-on
    /// status for it. Before any simulation has run, the switch-off status carries valve 0.
    /// </summary>
    private async Task SimularEletronica()
    {
        if (ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Controlador != null &&
            ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Controlador.StatusControlador.Status)
        {
            var identidadeDispositivo =
                ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Controlador.Identidade
                    .IdentidadeDispositivo;
            var identidadeIrrigadorDeMuda =
                FabricaIdentidadeComponente.IrrigadorDeMudaSimulado.IrrigadorDeMuda;
            var statusValvulaDesligada = new StatusIrrigadorDeMuda()
            {
                Data = SolribexEpochDateTime.Now,
                EstaHabilitado = false,
                NumeroDaValvula = ValvulaLigadaSimulada,
                Velocidade = ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Controlador.StatusControlador.Velocidade
            };
            var posicaoAoDesligar =
                ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Controlador.StatusControlador.Posicao;
            // The segment starts 3 metres behind the current position, reached by a rhumb-line
            // step along the heading plus 180 degrees, and ends at the current position. For a
            // heading of 90°, the start lies 3 m toward 270°.
            statusValvulaDesligada.PosicaoInicial = posicaoAoDesligar.RhumbDestinationPoint(
                new Solribex.Mathematics.Model.Dimensions.Length.Metre(3),
                (ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Controlador.StatusControlador.Heading +
                 Solribex.Mathematics.Model.Dimensions.PlaneAngle.ArcDegree.Degree180).AbsAngle());
            statusValvulaDesligada.PosicaoFinal =
                ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Controlador.StatusControlador.Posicao;
            var comandoDesligarValvula =
                new AlterarIrrigadorDeMudaManual(identidadeDispositivo, true,
                    identidadeIrrigadorDeMuda, statusValvulaDesligada);
            await Bus.Send(comandoDesligarValvula).NoSync();
            // Set before the switch-on status is built, so that status and ValvulaLigadaSimulada
            // carry the same number.
            ValvulaLigadaSimulada = Convert.ToByte(RandomNumberGenerator.GetInt32(1, 11));
            var identidadeDispositivoAoLigar =
                ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Controlador.Identidade
                    .IdentidadeDispositivo;
            var statusValvulaLigada = new StatusIrrigadorDeMuda()
            {
                Data = SolribexEpochDateTime.Now,
                EstaHabilitado = true,
                NumeroDaValvula = ValvulaLigadaSimulada,
                Velocidade = ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Controlador.StatusControlador.Velocidade
            };
            var posicaoAoLigar = ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Controlador.StatusControlador.Posicao;
            statusValvulaLigada.PosicaoInicial = posicaoAoLigar.RhumbDestinationPoint(new Solribex.Mathematics.Model.Dimensions.Length.Metre(3),
                (ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Controlador.StatusControlador.Heading +
                 Solribex.Mathematics.Model.Dimensions.PlaneAngle.ArcDegree.Degree180).AbsAngle());
            statusValvulaLigada.PosicaoFinal =
                ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Controlador.StatusControlador.Posicao;
            var comandoLigarValvula =
                new AlterarIrrigadorDeMudaManual(identidadeDispositivoAoLigar, true,
                    identidadeIrrigadorDeMuda, statusValvulaLigada);
            await Bus.Send(comandoLigarValvula).NoSync();
            Console.WriteLine($"ValvulaLigadaSimulada: {ValvulaLigadaSimulada}");
        }
    }
}
