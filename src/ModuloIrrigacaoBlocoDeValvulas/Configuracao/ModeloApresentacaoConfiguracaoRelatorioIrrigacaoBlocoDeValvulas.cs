/*
 * Presentation model for the valve-block irrigation report. On start it loads the device's alarm
 * catalogue once over the bus. It then matches the alarm records and summarized alarm records of
 * the first working-device entry in MonitorDispositivos against that catalogue, which fills
 * ListaBibliotecaAlarmes, and trims the list to 15 entries. Indicadores_PropertyChanged tracks
 * three time indicators and derives each one's percentage of their running total.
 * SetMonitorDispositivos must run before alarms are loaded, because both record loaders
 * dereference MonitorDispositivos without a null check.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Solribex.Framework.Aplicacao;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Controladores.Mensagens.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Controladores.Silvicultura.ModeloAplicacao;
using Solribex.Maquina.Controladores.Silvicultura.ModeloAplicacao.Utils;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;
using Solribex.Mathematics.Model.Dimensions;
using Solribex.Maquina.Mensagens.ModuloControlador.Alarmes;
using Solribex.Maquina.Mensagens.ModuloControlador.Alarmes.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarme.Dados;

namespace Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos.ModuloIrrigacaoBlocoDeValvulas.Configuracao;

public partial class ModeloApresentacaoConfiguracaoRelatorioIrrigacaoBlocoDeValvulas : PresentationModelBase<Void, Void>
{
    private readonly Bus bus;

    private readonly MessageDialog messageDialog;

    /// <summary>
    /// Last accepted value of each time indicator. The handler uses it to compute the change that
    /// is added to TotalPecorrido.
    /// </summary>
    private float tempoParado;

    private float tempoTrabalhando;

    private float tempoTranslado;

    private MonitorDispositivos monitorDispositivos;

    private ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas modeloAplicacaoControlador;

    /// <summary>
    /// Running sum of accepted changes. While only the handler changes it, it equals tempoParado +
    /// tempoTrabalhando + tempoTranslado.
    /// </summary>
    private float totalPecorrido;

    private Percent pocentagemTrabalhado;

    private Percent pocentagemParado;

    private Percent pocentagemTranslado;

    private ObservableCollection<BibliotecaAlarme> listaBibliotecaAlarmes;

    public ModeloApresentacaoConfiguracaoRelatorioIrrigacaoBlocoDeValvulas(Bus bus, MessageDialog messageDialog, ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas modeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas)
    {
        this.bus = bus;
        this.messageDialog = messageDialog;

        ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas = modeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas;
        // The catalogue list is created once and never replaced. CarregarTodosAlarmes fetches only
        // while it is empty, so it acts as a cache.
        ListaAlarmes = new List<Alarme>();
        ListaBibliotecaAlarmes = new ObservableCollection<BibliotecaAlarme>();
    }

    public MonitorDispositivos MonitorDispositivos
    {
        get { return monitorDispositivos; }
        set
        {
            if (Equals(monitorDispositivos, value))
            {
                return;
            }

            monitorDispositivos = value;
            OnPropertyChanged("MonitorDispositivos");
        }
    }

    public ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas
    {
        get { return modeloAplicacaoControlador; }
        set
        {
            if (Equals(modeloAplicacaoControlador, value))
            {
                return;
            }

            modeloAplicacaoControlador = value;
            OnPropertyChanged("ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas");
        }
    }

    public float TotalPecorrido
    {
        get { return totalPecorrido; }
        set
        {
            if (totalPecorrido == value)
            {
                return;
            }

            totalPecorrido = value;
            OnPropertyChanged("TotalPecorrido");
        }
    }

    public Percent PocentagemTrabalhado
    {
        get { return pocentagemTrabalhado; }
        set
        {
            if (pocentagemTrabalhado == value)
            {
                return;
            }

            pocentagemTrabalhado = value;
            OnPropertyChanged("PocentagemTrabalhado");
        }
    }

    public Percent PocentagemParado
    {
        get { return pocentagemParado; }
        set
        {
            if (pocentagemParado == value)
            {
                return;
            }

            pocentagemParado = value;
            OnPropertyChanged("PocentagemParado");
        }
    }

    public Percent PocentagemTranslado
    {
        get { return pocentagemTranslado; }
        set
        {
            if (pocentagemTranslado == value)
            {
                return;
            }

            pocentagemTranslado = value;
            OnPropertyChanged("PocentagemTranslado");
        }
    }

    public IList<Alarme> ListaAlarmes { get; }

    public ObservableCollection<BibliotecaAlarme> ListaBibliotecaAlarmes
    {
        get { return listaBibliotecaAlarmes; }
        private set
        {
            if (Equals(listaBibliotecaAlarmes, value))
            {
                return;
            }

            listaBibliotecaAlarmes = value;
            OnPropertyChanged("ListaBibliotecaAlarmes");
        }
    }

    /// <summary>
    /// Public entry into the protected start hook. The hook starts the report load without waiting
    /// for it.
    /// </summary>
    public void RunOnRunStarting()
    {
        OnRunStarting(Void.Value);
    }

    public void RunOnRunFinishing()
    {
        OnRunFinishing();
    }

    public void SetMonitorDispositivos(MonitorDispositivos monitor)
    {
        MonitorDispositivos = monitor;
    }

    public async Task CarregarTodosAlarmes()
    {
        // The bus is queried only while the catalogue is empty, so later calls reuse the first
        // successful result.
        if (ListaAlarmes != null && ListaAlarmes.Count == 0)
        {
            var comandoObterTodosAlarmes =
                new ObterTodosAlarmesTipoAplicacao(ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas
                    .Identidade.IdentidadeDispositivo,
                    Cadastro.DominioControlador.Mensagens.ModuloBase.TiposAplicacao.FabricaIdentidadeTipoAplicacao
                        .Veiculo, 0, int.MaxValue);

            var retornoObterTodosAlarmes = await bus.Send(comandoObterTodosAlarmes).WithSync();

            // On a failed reply the method returns before clearing ListaBibliotecaAlarmes, so the
            // entries shown earlier stay visible.
            if (!retornoObterTodosAlarmes.TryGetValue(out var alarmes, out _))
            {
                return;
            }

            ListaAlarmes.AddRange(alarmes.Itens);
        }

        // Clearing first stops repeated calls from duplicating entries.
        ListaBibliotecaAlarmes.Clear();

        // Full records are added before summarized ones, so the 15-entry cap favours them. For
        // example, 12 full and 8 summarized records keep all 12 plus the first 3 summarized.
        CarregarApontamentoAlarme();
        CarregarApontamentoAlarmeResumido();

        // Replacing the collection instead of trimming it in place raises a ListaBibliotecaAlarmes
        // change notification, so bindings switch to the capped list.
        ListaBibliotecaAlarmes = new ObservableCollection<BibliotecaAlarme>(ListaBibliotecaAlarmes.Take(15));
    }

    protected override Task OnRunFinishing()
    {
        return Task.CompletedTask;
    }

    protected override Task OnRunStarting(Void input)
    {
        // CarregarRelatorio is async void and is not awaited. This task completes before the load
        // finishes, and the caller never observes exceptions from the load.
        CarregarRelatorio();
        return Task.CompletedTask;
    }

    private async void CarregarRelatorio()
    {
        // With no identity there is no device to query, so neither indicators nor alarms are
        // loaded.
        if (ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Identidade == null) return;

        // Indicators are loaded before the alarm catalogue is awaited.
        CarregarRelatorioIndicadores();
        await CarregarTodosAlarmes().WithSync();
    }

    private void CarregarApontamentoAlarmeResumido()
    {
        // Only the first working-device entry is read. An empty list leaves the report with no
        // summarized alarms.
        if (MonitorDispositivos.MonitorDispositivosTrabalhandoPorAplicacao.DispositivosTrabalhandoPorAplicacao.Count == 0)
        {
            return;
        }

        var listaApontamentoAlarmeResumido =
            MonitorDispositivos.MonitorDispositivosTrabalhandoPorAplicacao.DispositivosTrabalhandoPorAplicacao[0]
                .ColecaoApontamentoAlarmeResumido.Alarmes;

        if (listaApontamentoAlarmeResumido.Count == 0)
        {
            return;
        }

        for (var i = 0; i < listaApontamentoAlarmeResumido.Count; i++)
        {
            var apontamentoAlarmeResumido = listaApontamentoAlarmeResumido[i];

            // Linear search of the catalogue. Records whose alarm identity is not in the catalogue
            // are dropped, not shown without a name.
            var alarme = ListaAlarmes.FirstOrDefault(x => x.Identidade == apontamentoAlarmeResumido.Identidade.IdentidadeAlarme);
            if (alarme != null)
            {
                var biblioteca = new BibliotecaAlarme(
                    alarme.Identidade,
                    alarme.TraducoesNome,
                    apontamentoAlarmeResumido.Identidade.DataHora);

                ListaBibliotecaAlarmes.Add(biblioteca);
            }
        }
    }

    private void CarregarApontamentoAlarme()
    {
        // Mirrors the summarized loader, but reads ColecaoApontamentoAlarme from the same first
        // entry.
        if (MonitorDispositivos.MonitorDispositivosTrabalhandoPorAplicacao.DispositivosTrabalhandoPorAplicacao.Count == 0)
        {
            return;
        }

        var listaApontamentoAlarme =
            MonitorDispositivos.MonitorDispositivosTrabalhandoPorAplicacao.DispositivosTrabalhandoPorAplicacao[0]
                .ColecaoApontamentoAlarme.Alarmes;

        if (listaApontamentoAlarme.Count == 0)
        {
            return;
        }

        for (var i = 0; i < listaApontamentoAlarme.Count; i++)
        {
            var apontamentoAlarme = listaApontamentoAlarme[i];

            // Unmatched records are skipped. The timestamp comes from the record, while the
            // identity and translated names come from the catalogue alarm.
            var alarme = ListaAlarmes.FirstOrDefault(x => x.Identidade == apontamentoAlarme.Identidade.IdentidadeAlarme);
            if (alarme != null)
            {
                var biblioteca = new BibliotecaAlarme(
                    alarme.Identidade,
                    alarme.TraducoesNome,
                    apontamentoAlarme.Identidade.DataHora);

                ListaBibliotecaAlarmes.Add(biblioteca);
            }
        }
    }

    /// <summary>
    /// Reacts only to the Indicadores property. Each time value counts as changed only when it
    /// differs from the stored value by more than the tolerance of 1 passed to ApproximatelyEquals.
    /// Smaller drifts leave both the stored value and the total untouched.
    /// </summary>
    private void Indicadores_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // Notifications for any other property, or arriving while Indicadores is null, are
        // ignored.
        if (ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Indicadores == null || e.PropertyName != nameof(ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Indicadores)) return;

        var atualizaCalculo = false;

        if (ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Indicadores.TempoImprodutivo != null &&
            !ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Indicadores.TempoImprodutivo.Value
                .ApproximatelyEquals(tempoParado, 1))
        {
            atualizaCalculo = true;
            // Adding the change keeps the total equal to the sum of the stored times. For example,
            // a stored 10 and a new 12.5 add 2.5 and store 12.5, while a new 10.8 is within the
            // tolerance and is ignored.
            TotalPecorrido += ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Indicadores.TempoImprodutivo.Value - tempoParado;

            tempoParado = ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Indicadores.TempoImprodutivo.Value;
        }

        if (ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Indicadores.TempoProdutivo != null &&
            !ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Indicadores.TempoProdutivo.Value
                .ApproximatelyEquals(tempoTrabalhando, 1))
        {
            atualizaCalculo = true;
            TotalPecorrido += ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Indicadores.TempoProdutivo.Value - tempoTrabalhando;

            tempoTrabalhando = ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Indicadores.TempoProdutivo.Value;
        }

        if (ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Indicadores.TempoEmTranslado != null &&
            !ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Indicadores.TempoEmTranslado.Value
                .ApproximatelyEquals(tempoTranslado, 1))
        {
            atualizaCalculo = true;
            TotalPecorrido += ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Indicadores.TempoEmTranslado.Value - tempoTranslado;

            tempoTranslado = ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Indicadores.TempoEmTranslado.Value;
        }

        // Percentages are recomputed only when some time changed and the total is positive, which
        // avoids dividing by zero.
        if (atualizaCalculo && TotalPecorrido > 0)
        {
            // Each share is rounded to two decimals. For example, working 30, stopped 10 and in
            // transit 20 give a total of 60 and shares of 50.00, 16.67 and 33.33.
            var valor = (float)System.Math.Round(100f * tempoTrabalhando / TotalPecorrido, 2);
            // Each share is capped at 100 before it is wrapped in a Percent.
            PocentagemTrabalhado = new Percent(valor > 100f ? 100f : valor);

            valor = (float)System.Math.Round(100f * tempoParado / TotalPecorrido, 2);
            PocentagemParado = new Percent(valor > 100f ? 100f : valor);

            valor = (float)System.Math.Round(100f * tempoTranslado / TotalPecorrido, 2);
            PocentagemTranslado = new Percent(valor > 100f ? 100f : valor);
        }
    }
}
