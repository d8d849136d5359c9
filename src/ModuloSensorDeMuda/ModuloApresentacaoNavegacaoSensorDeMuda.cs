/*
 * Runs the view state for a navigation screen: it holds a device monitor, gives fixed drawing
 * legends to the telemetry collections of each device added to that monitor, sends a manual
 * position sensor command built from the controller's current status, and hides a menu on its own
 * after a delay. SetMonitorDispositivos must be called before any legends are applied. The menu
 * timer is one stopwatch shared by the ExibirMenuVista setter, a background loop and
 * RestarStopWatchOcultarMenu: showing the menu starts the loop, restarting the stopwatch postpones
 * hiding, and hiding the menu resets the stopwatch, which also ends the loop.
 */
using System.Collections.Specialized;
using System.Diagnostics;
using System.Windows.Input;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Controladores.Mensagens.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Controladores.Silvicultura.ModeloAplicacao;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloPosicao.SensoresDigitaisDePosicao.Dados;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloSimulado;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloSimulado.ModuloPosicao;
using Solribex.Mathematics.Model.Drawing;
using Solribex.Mathematics.Model.Legends;
using Solribex.Mathematics.Model.TimeDate;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos.ModuloSensorDeMuda;

public class ModuloApresentacaoNavegacaoSensorDeMuda : PresentationModelBase<Void, Void>
{
    /// <summary>
    /// Compared against Elapsed.Seconds with &lt;=, so hiding happens once the seconds part reaches
    /// 6, not 5.
    /// </summary>
    private const int CloseMenuInSeconds = 5;
    /// <summary>
    /// Reset stops the count and ends the background loop. Restart sets the count to zero and keeps
    /// it running, so the loop waits a full delay again.
    /// </summary>
    private Stopwatch stopWatchOcultarMenu = new Stopwatch();
    /// <summary>
    /// One instance is reused by every mark. Each command overwrites its fields just before the
    /// send.
    /// </summary>
    private StatusSensorDigitalDePosicao statusSensorDigitalDePosicao;
    private bool exibirMenuVista;

    /// <summary>
    /// Each legend is created once per instance and shared by the collections of every device, so
    /// changing one legend object changes it for all of them.
    /// </summary>
    Mathematics.Model.Drawing.LegendWithPaint legendaTelemetriaApontamentoAlarme =
        new LegendaFixa(Colors.Yellow, new Paint(2, Colors.Yellow, true));

    Mathematics.Model.Drawing.LegendWithPaint legendaTelemetriaPontual =
        new LegendaFixa(Colors.Red, new Paint(1, Colors.Red, true));

    Mathematics.Model.Drawing.LegendWithPaint legendaTelemetriaIntermitente =
        new LegendaFixa(Colors.Yellow, new Paint(1, Colors.Yellow));

    Mathematics.Model.Drawing.LegendWithPaint legendaTelemetriaContinuaResumida =
        new LegendaFixa(new Color(150, 118, 253, 158), new Paint(0, new Color(0, 118, 253, 158), true));

    /// <summary>
    /// Same colours and paint as the summarized continuous legend, but a separate object.
    /// </summary>
    Mathematics.Model.Drawing.LegendWithPaint legendaTelemetriaContinua =
        new LegendaFixa(new Color(150, 118, 253, 158), new Paint(0, new Color(0, 118, 253, 158), true));

    public ModuloApresentacaoNavegacaoSensorDeMuda(Bus bus, ModeloAplicacaoControladorSilviculturaSensorDeMuda modeloAplicacaoControladorSilviculturaSensorDeMuda)
    {
        this.Bus = bus;
        this.ModeloAplicacaoControladorSilviculturaSensorDeMuda = modeloAplicacaoControladorSilviculturaSensorDeMuda;
        statusSensorDigitalDePosicao = new StatusSensorDigitalDePosicao();
        ComandoMarcarPonto = new SynchronizedCommand(TaskComandoMarcarPonto);

    }

    public Bus Bus { get; }
    public ModeloAplicacaoControladorSilviculturaSensorDeMuda ModeloAplicacaoControladorSilviculturaSensorDeMuda { get; }

    private MonitorDispositivos? monitorDispositivos;
    public MonitorDispositivos? MonitorDispositivos
    {
        get => monitorDispositivos;
        private set
        {
            // Setting the same monitor again raises no PropertyChanged.
            if (Equals(monitorDispositivos, value)) return;
            monitorDispositivos = value;
            OnPropertyChanged();
        }
    }

    private ICommand? comandoMarcarPonto;
    public ICommand? ComandoMarcarPonto
    {
        get => comandoMarcarPonto;
        private set
        {
            if (Equals(comandoMarcarPonto, value)) return;
            comandoMarcarPonto = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Meant to be called on user interaction: the count returns to zero, which delays hiding by a
    /// full period.
    /// </summary>
    public void RestarStopWatchOcultarMenu()
    {
        stopWatchOcultarMenu.Restart();
    }

    public void SetMonitorDispositivos(MonitorDispositivos monitorDispositivos)
    {
        MonitorDispositivos = monitorDispositivos;
        // Removing before adding means a repeated call with the same monitor leaves exactly one
        // subscription on its collection.
        MonitorDispositivos.MonitorDispositivosTrabalhandoPorAplicacao.DispositivosTrabalhandoPorAplicacao.CollectionChanged -= OnDispositivosTrabalhandoPorAplicacao_ColecaoAlterada;
        MonitorDispositivos.MonitorDispositivosTrabalhandoPorAplicacao.DispositivosTrabalhandoPorAplicacao.CollectionChanged += OnDispositivosTrabalhandoPorAplicacao_ColecaoAlterada;
    }

    private void OnDispositivosTrabalhandoPorAplicacao_ColecaoAlterada(object? sender, NotifyCollectionChangedEventArgs e)
    {
        // Events without new items (usually Remove and Reset) stop here. Remove, Move and Reset do
        // nothing in any case.
        if (e.NewItems == null) return;
        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add:
            case NotifyCollectionChangedAction.Replace:
                // Only items that arrive through this event get legends. Items already in the
                // collection when the handler is attached keep whatever legends they have.
                foreach (DispositivoTrabalhandoPorAplicacao? it in e.NewItems)
                {
                    it!.ColecaoApontamentoAlarme.Legenda = legendaTelemetriaApontamentoAlarme;
                    it.ColecaoApontamentoAlarmeResumido.Legenda = legendaTelemetriaApontamentoAlarme;
                    it.ColecaoTelemetriaPontual.Legenda = legendaTelemetriaPontual;
                    it.ColecaoTelemetriaPontualResumida.Legenda = legendaTelemetriaPontual;
                    it.ColecaoTelemetriaIntermitente.Legenda = legendaTelemetriaIntermitente;
                    it.ColecaoTelemetriaIntermitenteResumida.Legenda = legendaTelemetriaIntermitente;
                    it.ColecaoTelemetriaContinua.Legenda = legendaTelemetriaContinua;
                    it.ColecaoTelemetriaContinuaResumida.Legenda = legendaTelemetriaContinuaResumida;
                }
                break;
            case NotifyCollectionChangedAction.Remove:
                break;
            case NotifyCollectionChangedAction.Move:
                break;
            case NotifyCollectionChangedAction.Reset:
                break;
        }
    }

    private async Task TaskComandoMarcarPonto()
    {
        // With no controller, the command sends nothing.
        if (ModeloAplicacaoControladorSilviculturaSensorDeMuda.Controlador != null)
        {
            statusSensorDigitalDePosicao.EstaHabilitado = ModeloAplicacaoControladorSilviculturaSensorDeMuda.Controlador.StatusControlador.Status;
            statusSensorDigitalDePosicao.Posicao = ModeloAplicacaoControladorSilviculturaSensorDeMuda.Controlador.StatusControlador.Posicao;
            statusSensorDigitalDePosicao.Velocidade = ModeloAplicacaoControladorSilviculturaSensorDeMuda.Controlador.StatusControlador.Velocidade;
            statusSensorDigitalDePosicao.Data = SolribexEpochDateTime.Now;
            // Sends the controller's device identity, true, the simulated sensor identity and the
            // status snapshot, stamped with the current time.
            var comando = new AlterarSensorDigitalDePosicaoManual(ModeloAplicacaoControladorSilviculturaSensorDeMuda.Controlador.Identidade.IdentidadeDispositivo, true, FabricaIdentidadeComponente.SensorDigitalDePosicaoSimulado.SensorDeMuda, statusSensorDigitalDePosicao);
            // The reply from the bus is discarded.
            _ = await Bus.Send(comando).NoSync();
        }
    }

    private void OcultarExibirMenuVista()
    {
        if (exibirMenuVista)
        {
            // Fire-and-forget. When the loop fires, it sets ExibirMenuVista to false on a pool
            // thread. That goes through the setter, raises PropertyChanged from that thread and
            // reaches the else branch, which resets the stopwatch.
            _ = Task.Run(() => RunInBackground(delegate
            {
                ExibirMenuVista = false;
            }));
        }
        else
        {
            // When the menu is hidden the count goes back to zero and stops, which ends the
            // background wait, so the next showing waits the full delay again.
            stopWatchOcultarMenu.Reset();
        }
    }

    private Task RunInBackground(Action action)
    {
        // Start resumes from the current elapsed time rather than zero. Showing the menu after a
        // Reset therefore counts from zero, while an earlier Restart leaves its count running.
        stopWatchOcultarMenu.Start();
        while (true)
        {
            // Elapsed.Seconds is only the seconds part of the elapsed time (0 to 59), not the
            // total, so this waits while that part is 0 to 5 and fires on 6. The loop spins on a
            // pool thread and yields nothing between checks, until the stopwatch is stopped.
            if (!stopWatchOcultarMenu.IsRunning) break;
            if (stopWatchOcultarMenu.Elapsed.Seconds <= CloseMenuInSeconds) continue;
            action.Invoke();
            break;
        }
        return Task.CompletedTask;
    }

    public bool ExibirMenuVista
    {
        get
        {
            return exibirMenuVista;
        }
        set
        {
            // The guard means OcultarExibirMenuVista runs only on an actual change, so setting
            // true twice does not start a second loop.
            if (exibirMenuVista == value) return;
            exibirMenuVista = value;
            OnPropertyChanged();
            OcultarExibirMenuVista();
        }
    }

    protected override async Task OnRunStarting(Void input)
    {
        // Navigation mode is switched on each time the run starts. OnRunFinishing does not switch
        // it off.
        ModeloAplicacaoControladorSilviculturaSensorDeMuda.SetNavigationMode(true);
        await Task.CompletedTask;
    }

    protected override async Task OnRunFinishing()
    {
        await Task.CompletedTask;
    }
}
