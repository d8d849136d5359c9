/*
 * Builds a report for the pit-marker application: shares of working, stopped and transit time,
 * plus a list of at most 15 alarms raised by the device. Starting the run loads indicators and
 * then alarms. The alarm catalogue for the device is fetched once through the bus into
 * ListaAlarmes and reused on later loads. The first working device's detailed and summarised alarm
 * records are matched against that catalogue to fill ListaBibliotecaAlarmes.
 * SetMonitorDispositivos must be called before alarms load, because both loaders read
 * MonitorDispositivos without a null check. Indicator changes update running time totals, and the
 * percentages are recomputed from those totals.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.TiposAplicacao;
using Solribex.Maquina.Controladores.Silvicultura.ModeloAplicacao;
using Solribex.Maquina.Controladores.Silvicultura.ModeloAplicacao.Utils;
using Solribex.Maquina.Controladores.Mensagens.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Mensagens.ModuloControlador.Alarmes;
using Solribex.Maquina.Mensagens.ModuloControlador.Alarmes.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarme.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarmeResumido.Dados;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;
using Solribex.Mathematics.Model.Dimensions;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados;

namespace Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos.ModuloMarcadorDeCovas.Configuracao
{
    public partial class ModeloApresentacaoConfiguracaoRelatorioMarcadorDeCovas : PresentationModelBase<Void, Void>
    {
        private readonly Bus bus;
        private readonly MessageDialog messageDialog;
        /// <summary>
        /// These three fields keep the last stopped, working and transit times already added to
        /// TotalPecorrido, so that only the difference is added on the next update.
        /// </summary>
        private float tempoParado;
        private float tempoTrabalhando;
        private float tempoTranslado;

        public ModeloApresentacaoConfiguracaoRelatorioMarcadorDeCovas(
            Bus bus,
            MessageDialog messageDialog,
            ModeloAplicacaoControladorSilviculturaMarcadorDeCovas
                modeloAplicacaoControladorSilviculturaMarcadorDeCovas)
        {
            this.bus = bus;
            this.messageDialog = messageDialog;

            this.ModeloAplicacaoControladorSilviculturaMarcadorDeCovas =
                modeloAplicacaoControladorSilviculturaMarcadorDeCovas;
            // ListaAlarmes is get-only and created once here, so the alarm catalogue it caches
            // lasts for the life of this instance.
            ListaAlarmes = new List<Alarme>();
            ListaBibliotecaAlarmes = new ObservableCollection<BibliotecaAlarme>();
        }

        public MonitorDispositivos MonitorDispositivos
        {
            get;
            set
            {
                if (Equals(field, value))
                    return;
                field = value;
                OnPropertyChanged(nameof(MonitorDispositivos));
            }
        }

        public ModeloAplicacaoControladorSilviculturaMarcadorDeCovas
            ModeloAplicacaoControladorSilviculturaMarcadorDeCovas
        {
            get;
            set
            {
                if (Equals(field, value))
                    return;
                field = value;
                OnPropertyChanged(nameof(ModeloAplicacaoControladorSilviculturaMarcadorDeCovas));
            }
        }

        public float TotalPecorrido
        {
            get;
            set
            {
                if (field == value)
                    return;
                field = value;
                OnPropertyChanged(nameof(TotalPecorrido));
            }
        }

        public Percent PocentagemTrabalhado
        {
            get;
            set
            {
                if (field == value)
                    return;
                field = value;
                OnPropertyChanged(nameof(PocentagemTrabalhado));
            }
        }

        public Percent PocentagemParado
        {
            get;
            set
            {
                if (field == value)
                    return;
                field = value;
                OnPropertyChanged(nameof(PocentagemParado));
            }
        }

        public Percent PocentagemTranslado
        {
            get;
            set
            {
                if (field == value)
                    return;
                field = value;
                OnPropertyChanged(nameof(PocentagemTranslado));
            }
        }

        public IList<Alarme> ListaAlarmes { get; }

        public ObservableCollection<BibliotecaAlarme> ListaBibliotecaAlarmes
        {
            get;
            private set
            {
                if (Equals(field, value))
                    return;
                field = value;
                OnPropertyChanged(nameof(ListaBibliotecaAlarmes));
            }
        }

        /// <summary>
        /// Public wrappers that let outside code fire the protected run hooks directly; the Tasks
        /// those hooks return are discarded.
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
            // The catalogue is requested only while the cached list is empty. If the reply has no
            // value the method returns before clearing, so the previous alarm library is left as
            // it was.
            if (ListaAlarmes != null && ListaAlarmes.Count == 0)
            {
                // The device identity and the vehicle application type select the catalogue; 0 and
                // int.MaxValue are passed as given.
                var comandoObterTodosAlarmes = new ObterTodosAlarmesTipoAplicacao(
                    ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.Identidade.IdentidadeDispositivo,
                    FabricaIdentidadeTipoAplicacao.Veiculo, 0, int.MaxValue);
                var retornoObterTodosAlarmes = await bus.Send(comandoObterTodosAlarmes).WithSync();
                if (!retornoObterTodosAlarmes.TryGetValue(out var alarmes, out _))
                    return;
                ListaAlarmes.AddRange(alarmes.Itens);
            }

            // Clearing first makes each call rebuild the library from scratch. Detailed records
            // are added before summarised ones, and that order decides which entries survive the
            // cut to 15.
            this.ListaBibliotecaAlarmes.Clear();
            CarregarApontamentoAlarme();
            CarregarApontamentoAlarmeResumido();
            // The cut assigns a new collection instead of removing items, so the private setter
            // raises PropertyChanged for ListaBibliotecaAlarmes. Because it is a new instance, a
            // binding has to follow the property to see later changes.
            ListaBibliotecaAlarmes = new ObservableCollection<BibliotecaAlarme>(ListaBibliotecaAlarmes.Take(15));
        }

        protected override Task OnRunFinishing()
        {
            return Task.CompletedTask;
        }

        protected override Task OnRunStarting(Void input)
        {
            // CarregarRelatorio is async void, so this hook returns a completed Task before the
            // alarm loading it starts has finished.
            CarregarRelatorio();
            return Task.CompletedTask;
        }

        private async void CarregarRelatorio()
        {
            // Without an identity the catalogue request could not be built, so the whole report
            // load is skipped.
            if (ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.Identidade == null)
                return;
            CarregarRelatorioIndicadores();
            await CarregarTodosAlarmes().WithSync();
        }

        private void CarregarApontamentoAlarmeResumido()
        {
            // Only the first entry in DispositivosTrabalhandoPorAplicacao is read; if the
            // collection is empty, nothing is added.
            if (MonitorDispositivos.MonitorDispositivosTrabalhandoPorAplicacao
                .DispositivosTrabalhandoPorAplicacao.Count == 0)
                return;

            var lista = MonitorDispositivos.MonitorDispositivosTrabalhandoPorAplicacao
                .DispositivosTrabalhandoPorAplicacao.First()
                .ColecaoApontamentoAlarmeResumido.Alarmes;
            if (lista.Count == 0)
                return;

            for (var i = 0; i < lista.Count; i++)
            {
                var apontamentoAlarme = lista[i];

                // Each record is looked up by alarm identity in the cached catalogue, and a record
                // with no matching catalogue entry is skipped. The entry combines the catalogue's
                // translated names with the record's own timestamp.
                var alarme = ListaAlarmes.FirstOrDefault(x =>
                    x.Identidade == apontamentoAlarme.Identidade.IdentidadeAlarme);

                if (alarme == null)
                    continue;

                var alarmeBiblioteca = new BibliotecaAlarme(
                    alarme.Identidade, alarme.TraducoesNome, apontamentoAlarme.Identidade.DataHora);

                ListaBibliotecaAlarmes.Add(alarmeBiblioteca);
            }
        }

        private void CarregarApontamentoAlarme()
        {
            // This method repeats the summarised loader above, but reads the detailed
            // ColecaoApontamentoAlarme of the same first device.
            if (MonitorDispositivos.MonitorDispositivosTrabalhandoPorAplicacao
                .DispositivosTrabalhandoPorAplicacao.Count == 0)
                return;

            var lista = MonitorDispositivos.MonitorDispositivosTrabalhandoPorAplicacao
                .DispositivosTrabalhandoPorAplicacao.First()
                .ColecaoApontamentoAlarme.Alarmes;
            if (lista.Count == 0)
                return;

            for (var i = 0; i < lista.Count; i++)
            {
                var apontamentoAlarme = lista[i];

                var alarme = ListaAlarmes.FirstOrDefault(x =>
                    x.Identidade == apontamentoAlarme.Identidade.IdentidadeAlarme);

                if (alarme == null)
                    continue;

                var alarmeBiblioteca = new BibliotecaAlarme(
                    alarme.Identidade, alarme.TraducoesNome, apontamentoAlarme.Identidade.DataHora);

                ListaBibliotecaAlarmes.Add(alarmeBiblioteca);
            }
        }

        private void Indicadores_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // The handler reacts only when Indicadores itself is reported as changed and is
            // non-null, not to changes inside it.
            if (ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.Indicadores == null ||
                e.PropertyName != nameof(ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.Indicadores))
                return;

            var atualizado = false;

            // A time is counted only when it has a value and ApproximatelyEquals with 1f does not
            // treat it as equal to the stored value. In that case the difference is added to
            // TotalPecorrido and the new value is stored. If it drops, the difference is negative
            // and the total shrinks.
            if (ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.Indicadores.TempoImprodutivo.HasValue &&
                !ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.Indicadores.TempoImprodutivo.Value
                    .ApproximatelyEquals(tempoParado, 1f))
            {
                atualizado = true;
                TotalPecorrido += ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.Indicadores
                    .TempoImprodutivo.Value - tempoParado;
                tempoParado = ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.Indicadores.TempoImprodutivo.Value;
            }

            if (ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.Indicadores.TempoProdutivo.HasValue &&
                !ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.Indicadores.TempoProdutivo.Value
                    .ApproximatelyEquals(tempoTrabalhando, 1f))
            {
                atualizado = true;
                TotalPecorrido += ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.Indicadores.TempoProdutivo.Value -
                                  tempoTrabalhando;
                tempoTrabalhando =
                    ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.Indicadores.TempoProdutivo.Value;
            }

            if (ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.Indicadores.TempoEmTranslado.HasValue &&
                !ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.Indicadores.TempoEmTranslado.Value
                    .ApproximatelyEquals(tempoTranslado, 1f))
            {
                atualizado = true;
                TotalPecorrido +=
                    ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.Indicadores.TempoEmTranslado.Value -
                    tempoTranslado;
                tempoTranslado =
                    ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.Indicadores.TempoEmTranslado.Value;
            }

            // The percentages are recomputed only when something changed and the total is
            // positive, which also prevents division by zero. Example: working 30, stopped 10 and
            // transit 10 from zero give a total of 50, so the shares are 60, 20 and 20. Each share
            // is rounded to two decimals and capped at 100.
            if (atualizado && TotalPecorrido > 0)
            {
                var valorPorcentagem = (float)Math.Round(100f * tempoTrabalhando / TotalPecorrido, 2);
                PocentagemTrabalhado = new Percent(valorPorcentagem > 100 ? 100 : valorPorcentagem);

                valorPorcentagem = (float)Math.Round(100f * tempoParado / TotalPecorrido, 2);
                PocentagemParado = new Percent(valorPorcentagem > 100 ? 100 : valorPorcentagem);

                valorPorcentagem = (float)Math.Round(100f * tempoTranslado / TotalPecorrido, 2);
                PocentagemTranslado = new Percent(valorPorcentagem > 100 ? 100 : valorPorcentagem);
            }
        }
    }
}
