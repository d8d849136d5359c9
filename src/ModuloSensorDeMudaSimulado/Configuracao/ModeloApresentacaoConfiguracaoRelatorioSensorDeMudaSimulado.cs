/*
 * Builds a report with two parts: recent alarm occurrences, and the share of time spent working,
 * stopped and in transit. On run start, if the application model has an identity, it loads
 * indicators and then alarms. CarregarTodosAlarmes fetches the alarm catalogue over the bus once,
 * while ListaAlarmes is still empty. It then rebuilds ListaBibliotecaAlarmes from the first
 * working device's full and summarized alarm records, matching each record to the catalogue and
 * keeping 15 entries. SetMonitorDispositivos must run before alarms are loaded, because the record
 * loaders dereference MonitorDispositivos. The indicator handler adds changes in the three times
 * to a running total and recomputes the three percentages from it.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using Solribex.Framework.Aplicacao;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.TiposAplicacao;
using Solribex.Maquina.Controladores.Mensagens.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Controladores.Mensagens.ModuloControlador.Indicadores;
using Solribex.Maquina.Controladores.Silvicultura.ModeloAplicacao;
using Solribex.Maquina.Controladores.Silvicultura.ModeloAplicacao.Utils;
using Solribex.Maquina.Mensagens.ModuloControlador.Alarmes;
using Solribex.Maquina.Mensagens.ModuloControlador.Alarmes.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarme.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarmeResumido.Dados;
using Solribex.Mathematics.Model.Dimensions;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos.ModuloSensorDeMudaSimulado.Configuracao;

/// <summary>
/// Using a backing field and a primary constructor parameter was not done as it can cause
/// unexpected behavior in some cases.
/// More infos here:
/// - http://blog.ploeh.dk/2011/05/31/AttributesaredeprecatedinC40/
/// - http://stackoverflow.com/questions/7724171/c-sharp-support-for-class-constructor-parameters
/// </summary>
/// <seealso href="https://stackoverflow.com/questions/34399673/constructor-parameters-with-data-annotations-in-c-sharp-6/34399748#34399748"/>
public partial class ModeloApresentacaoConfiguracaoRelatorioSensorDeMudaSimulado : PresentationModelBase<Void, Void>
{
    /// <summary>
    /// Used only to send the query that returns the alarm catalogue.
    /// </summary>
    private readonly Bus bus;

    private readonly MessageDialog messageDialog;

    /// <summary>
    /// Last accepted values of the three indicator times. Only the difference from these is added
    /// to TotalPecorrido, so the total starts consistent at 0 along with them.
    /// </summary>
    private float tempoParado = 0;

    private float tempoTrabalhando = 0;

    private float tempoTranslado = 0;

    /// <summary>
    /// Monitor dispositivos
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private MonitorDispositivos _monitorDispositivos;

    /// <summary>
    /// ModeloAplicacaoControladoSensorDeMuda.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private ModeloAplicacaoControladorSilviculturaSensorDeMuda _modeloAplicacaoControladorSilviculturaSensorDeMuda;

    /// <summary>
    /// Holds the sum of the three accepted time values and serves as the denominator of all three
    /// percentages.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private float totalPecorrido;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private Percent pocentagemTrabalhado;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private Percent pocentagemParado;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private Percent pocentagemTranslado;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private ObservableCollection<BibliotecaAlarme> listaBibliotecaAlarmes;

    public ModeloApresentacaoConfiguracaoRelatorioSensorDeMudaSimulado(
        Bus bus,
        MessageDialog messageDialog,
        ModeloAplicacaoControladorSilviculturaSensorDeMuda modeloAplicacaoControladorSilviculturaSensorDeMuda)
    {
        this.bus = bus;
        this.messageDialog = messageDialog;
        ModeloAplicacaoControladorSilviculturaSensorDeMuda = modeloAplicacaoControladorSilviculturaSensorDeMuda;
        // Starts empty so the first CarregarTodosAlarmes call runs the query. The list is get-only
        // and never replaced, so a successful fetch happens once per instance.
        ListaAlarmes = new List<Alarme>();
        // Created here so the Clear in CarregarTodosAlarmes always has a collection to act on.
        ListaBibliotecaAlarmes = new ObservableCollection<BibliotecaAlarme>();
    }

    public MonitorDispositivos MonitorDispositivos
    {
        get => _monitorDispositivos;
        set
        {
            if (Equals(_monitorDispositivos, value))
                return;
            _monitorDispositivos = value;
            OnPropertyChanged(nameof(MonitorDispositivos));
        }
    }

    public ModeloAplicacaoControladorSilviculturaSensorDeMuda ModeloAplicacaoControladorSilviculturaSensorDeMuda
    {
        get => _modeloAplicacaoControladorSilviculturaSensorDeMuda;
        set
        {
            if (Equals(_modeloAplicacaoControladorSilviculturaSensorDeMuda, value))
                return;
            _modeloAplicacaoControladorSilviculturaSensorDeMuda = value;
            OnPropertyChanged(nameof(ModeloAplicacaoControladorSilviculturaSensorDeMuda));
        }
    }

    /// <summary>
    /// Total Pecorrido.
    /// </summary>
    public float TotalPecorrido
    {
        get => totalPecorrido;
        set
        {
            if (totalPecorrido == value)
                return;
            totalPecorrido = value;
            OnPropertyChanged(nameof(TotalPecorrido));
        }
    }

    public Percent PocentagemTrabalhado
    {
        get => pocentagemTrabalhado;
        set
        {
            if (pocentagemTrabalhado == value)
                return;
            pocentagemTrabalhado = value;
            OnPropertyChanged(nameof(PocentagemTrabalhado));
        }
    }

    public Percent PocentagemParado
    {
        get => pocentagemParado;
        set
        {
            if (pocentagemParado == value)
                return;
            pocentagemParado = value;
            OnPropertyChanged(nameof(PocentagemParado));
        }
    }

    public Percent PocentagemTranslado
    {
        get => pocentagemTranslado;
        set
        {
            if (pocentagemTranslado == value)
                return;
            pocentagemTranslado = value;
            OnPropertyChanged(nameof(PocentagemTranslado));
        }
    }

    public IList<Alarme> ListaAlarmes { get; }

    public ObservableCollection<BibliotecaAlarme> ListaBibliotecaAlarmes
    {
        get => listaBibliotecaAlarmes;
        private set
        {
            if (Equals(listaBibliotecaAlarmes, value))
                return;
            listaBibliotecaAlarmes = value;
            OnPropertyChanged(nameof(ListaBibliotecaAlarmes));
        }
    }

    /// <summary>
    /// Public entry point to the protected hook. The returned task is discarded; the report loading
    /// it starts is async void and may still be running after this returns.
    /// </summary>
    public void RunOnRunStarting()
    {
        OnRunStarting(Void.Value);
    }

    public void RunOnRunFinishing()
    {
        OnRunFinishing();
    }

    /// <summary>
    /// Must be called before any alarm loading, since CarregarApontamentoAlarme and
    /// CarregarApontamentoAlarmeResumido read this without a null check.
    /// </summary>
    public void SetMonitorDispositivos(MonitorDispositivos monitor)
    {
        MonitorDispositivos = monitor;
    }

    public async Task CarregarTodosAlarmes()
    {
        // If the query fails, the method returns before clearing. The previous
        // ListaBibliotecaAlarmes stays visible and the catalogue stays empty, so the next call
        // queries again.
        if (ListaAlarmes != null && ListaAlarmes.Count == 0)
        {
            // Requests alarms for this device's identity under the vehicle application type,
            // passing 0 and int.MaxValue as the remaining arguments.
            var comandoObterTodosAlarmes = new ObterTodosAlarmesTipoAplicacao(
                ModeloAplicacaoControladorSilviculturaSensorDeMuda.Identidade.IdentidadeDispositivo,
                FabricaIdentidadeTipoAplicacao.Veiculo, 0, int.MaxValue);

            // Obtém todos os alarmes
            var retornoObterTodosAlarmes = await bus.Send(comandoObterTodosAlarmes).WithSync();

            if (!retornoObterTodosAlarmes.TryGetValue(out var alarmes, out _))
                return;

            ListaAlarmes.AddRange(alarmes.Itens);
        }

        // Full records are added before summarized ones, so that order decides which entries
        // survive the cut to 15 below.
        ListaBibliotecaAlarmes.Clear();

        CarregarApontamentoAlarme();

        CarregarApontamentoAlarmeResumido();

        // Take(15) keeps insertion order. For example, 10 full and 8 summarized records give all
        // 10 full plus the first 5 summarized. Assigning a new collection instance fails the
        // reference-equality check in the setter, so a property change is raised.
        ListaBibliotecaAlarmes = new ObservableCollection<BibliotecaAlarme>(ListaBibliotecaAlarmes.Take(15));
    }

    protected override Task OnRunFinishing()
    {
        return Task.CompletedTask;
    }

    /// <summary>
    /// Ons the run.
    /// </summary>
    protected override Task OnRunStarting(Void input)
    {
        // Not awaited: the returned task is already complete while loading continues, and
        // exceptions from CarregarRelatorio do not surface through it.
        CarregarRelatorio();

        return Task.CompletedTask;
    }

    private async void CarregarRelatorio()
    {
        // The alarm query reads Identidade.IdentidadeDispositivo, so without an identity nothing
        // is loaded.
        if (ModeloAplicacaoControladorSilviculturaSensorDeMuda.Identidade == null)
            return;

        CarregarRelatorioIndicadores();

        // Indicators are loaded before the alarm catalogue fetch begins.
        await CarregarTodosAlarmes().WithSync();
    }

    private void CarregarApontamentoAlarmeResumido()
    {
        // Only the device at index 0 is read; any further working devices are ignored.
        if (MonitorDispositivos.MonitorDispositivosTrabalhandoPorAplicacao.DispositivosTrabalhandoPorAplicacao.Count == 0) 
            return;

        var alarmes = MonitorDispositivos.MonitorDispositivosTrabalhandoPorAplicacao.DispositivosTrabalhandoPorAplicacao[0].ColecaoApontamentoAlarmeResumido.Alarmes;

        if (alarmes.Count == 0)
            return;

        for (var i = 0; i < alarmes.Count; i++)
        {
            var apontamentoAlarme = alarmes[i];
            // Linear search in the catalogue for each record. Records whose alarm identity is not
            // in the catalogue are skipped rather than shown.
            var alarme = ListaAlarmes.FirstOrDefault(x => x.Identidade == apontamentoAlarme.Identidade.IdentidadeAlarme);

            if (alarme is null)
                continue;

            // Pairs the catalogue's identity and translated names with the timestamp of this
            // occurrence.
            var bibliotecaAlarme = new BibliotecaAlarme(alarme.Identidade, alarme.TraducoesNome,
                apontamentoAlarme.Identidade.DataHora);
            ListaBibliotecaAlarmes.Add(bibliotecaAlarme);
        }
    }

    private void CarregarApontamentoAlarme()
    {
        if (MonitorDispositivos.MonitorDispositivosTrabalhandoPorAplicacao.DispositivosTrabalhandoPorAplicacao.Count == 0) 
            return;

        var alarmes = MonitorDispositivos.MonitorDispositivosTrabalhandoPorAplicacao.DispositivosTrabalhandoPorAplicacao[0].ColecaoApontamentoAlarme.Alarmes;

        if (alarmes.Count == 0)
            return;

        for (var i = 0; i < alarmes.Count; i++)
        {
            var apontamentoAlarme = alarmes[i];

            // Same matching rule as the summarized loader: a record is dropped when no catalogue
            // alarm has its identity.
            var alarme = ListaAlarmes.FirstOrDefault(x => x.Identidade == apontamentoAlarme.Identidade.IdentidadeAlarme);

            if (alarme is null)
                continue;

            var bibliotecaAlarme = new BibliotecaAlarme(alarme.Identidade, alarme.TraducoesNome, apontamentoAlarme.Identidade.DataHora);
            ListaBibliotecaAlarmes.Add(bibliotecaAlarme);
        }
    }

    /// <summary>
    /// Eventos alterar propriedade de indicadores.
    /// </summary>
    private void Indicadores_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Reacts only to a change notified under the name Indicadores, and only while Indicadores
        // is set.
        if (ModeloAplicacaoControladorSilviculturaSensorDeMuda.Indicadores == null || e.PropertyName != nameof(ModeloAplicacaoControladorSilviculturaSensorDeMuda.Indicadores))
            return;

        var alterouTotal = false;

        // Changes within the tolerance of 1 are ignored and the stored value is kept, so small
        // increases build up until they exceed it. For example, with tempoParado at 10, a reading
        // of 10.5 is skipped; a later 11.2 adds 1.2 to the total and stores 11.2.
        if (ModeloAplicacaoControladorSilviculturaSensorDeMuda.Indicadores.TempoImprodutivo.HasValue && !ModeloAplicacaoControladorSilviculturaSensorDeMuda.Indicadores.TempoImprodutivo.Value.ApproximatelyEquals(this.tempoParado, 1f))
        {
            alterouTotal = true;
            // Adding the difference rather than the value keeps TotalPecorrido equal to the sum of
            // the three accepted times, as long as nothing else writes TotalPecorrido.
            TotalPecorrido += ModeloAplicacaoControladorSilviculturaSensorDeMuda.Indicadores.TempoImprodutivo.Value - tempoParado;
            tempoParado = ModeloAplicacaoControladorSilviculturaSensorDeMuda.Indicadores.TempoImprodutivo.Value;
        }

        if (ModeloAplicacaoControladorSilviculturaSensorDeMuda.Indicadores.TempoProdutivo.HasValue && !ModeloAplicacaoControladorSilviculturaSensorDeMuda.Indicadores.TempoProdutivo.Value.ApproximatelyEquals(this.tempoTrabalhando, 1f))
        {
            alterouTotal = true;
            TotalPecorrido += ModeloAplicacaoControladorSilviculturaSensorDeMuda.Indicadores.TempoProdutivo.Value - this.tempoTrabalhando;
            tempoTrabalhando = ModeloAplicacaoControladorSilviculturaSensorDeMuda.Indicadores.TempoProdutivo.Value;
        }

        if (ModeloAplicacaoControladorSilviculturaSensorDeMuda.Indicadores.TempoEmTranslado.HasValue && !ModeloAplicacaoControladorSilviculturaSensorDeMuda.Indicadores.TempoEmTranslado.Value.ApproximatelyEquals(this.tempoTranslado, 1f))
        {
            alterouTotal = true;
            TotalPecorrido += ModeloAplicacaoControladorSilviculturaSensorDeMuda.Indicadores.TempoEmTranslado.Value - this.tempoTranslado;
            tempoTranslado = ModeloAplicacaoControladorSilviculturaSensorDeMuda.Indicadores.TempoEmTranslado.Value;
        }

        // Percentages are recomputed only after an accepted change, and the positive-total check
        // prevents division by zero.
        if (alterouTotal && TotalPecorrido > 0)
        {
            // Each share is rounded to two decimals and capped at 100. For example, working 30,
            // stopped 10 and transit 10 give a total of 50 and shares of 60, 20 and 20.
            var valorPorcentagem = (float)Math.Round(100 * tempoTrabalhando / TotalPecorrido, 2);
            PocentagemTrabalhado = new Percent(valorPorcentagem > 100 ? 100 : valorPorcentagem);

            valorPorcentagem = (float)Math.Round(100 * tempoParado / TotalPecorrido, 2);
            PocentagemParado = new Percent(valorPorcentagem > 100 ? 100 : valorPorcentagem);

            valorPorcentagem = (float)Math.Round(100 * tempoTranslado / TotalPecorrido, 2);
            PocentagemTranslado = new Percent(valorPorcentagem > 100 ? 100 : valorPorcentagem);
        }
    }
}
