/*
 * Builds a report: a list of recent alarm occurrences named from the alarm catalogue, plus a
 * percentage split of working, stopped and transfer time. Starting the run calls CarregarRelatorio
 * without awaiting it. When the model has an identity, that method loads the indicators and then
 * CarregarTodosAlarmes. CarregarTodosAlarmes fetches the alarm catalogue over the bus once,
 * rebuilds ListaBibliotecaAlarmes from the first device's full and summarised alarm collections,
 * and keeps the first 15 entries. MonitorDispositivos must be set before alarms load, because both
 * loaders dereference it. Indicadores_PropertyChanged turns changes in the indicator times into a
 * running total and three percentages.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Solribex.Framework.Aplicacao.Messaging;
using TiposAplicacao = Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.TiposAplicacao;
using Solribex.Maquina.Controladores.Mensagens.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Controladores.Silvicultura.ModeloAplicacao;
using Solribex.Maquina.Controladores.Silvicultura.ModeloAplicacao.Utils;
using Solribex.Maquina.Mensagens.ModuloControlador.Alarmes;
using Solribex.Maquina.Mensagens.ModuloControlador.Alarmes.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarme.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarmeResumido.Dados;
using Solribex.Mathematics.Model.Dimensions;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos.ModuloSensorDeMuda.Configuracao
{
    public partial class ModeloApresentacaoConfiguracaoRelatorioSensorDeMuda : PresentationModelBase<Void, Void>
    {
        /// <summary>
        /// Carries the catalogue query that CarregarTodosAlarmes sends.
        /// </summary>
        private readonly Bus _bus;

        private readonly MessageDialog _messageDialog;
        /// <summary>
        /// Last indicator times seen by Indicadores_PropertyChanged. Each change adds its
        /// difference to TotalPecorrido, so that property stays the sum of these three values as
        /// long as nothing else writes it.
        /// </summary>
        private float _tempoParado;
        private float _tempoTrabalhando;
        private float _tempoTranslado;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private MonitorDispositivos _monitorDispositivos;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ModeloAplicacaoControladorSilviculturaSensorDeMuda _modeloAplicacaoControladorSilviculturaSensorDeMuda;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private float _totalPecorrido;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private Percent _pocentagemTrabalhado;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private Percent _pocentagemParado;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private Percent _pocentagemTranslado;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private ObservableCollection<BibliotecaAlarme> listaBibliotecaAlarmes;

        public ModeloApresentacaoConfiguracaoRelatorioSensorDeMuda(Bus bus, MessageDialog messageDialog, ModeloAplicacaoControladorSilviculturaSensorDeMuda modeloAplicacaoControladorSilviculturaSensorDeMuda)
        {
            _bus = bus;
            _messageDialog = messageDialog;
            ModeloAplicacaoControladorSilviculturaSensorDeMuda = modeloAplicacaoControladorSilviculturaSensorDeMuda;
            // ListaAlarmes is created once and serves as the catalogue cache: while it is empty,
            // CarregarTodosAlarmes queries the bus.
            ListaAlarmes = new List<Alarme>();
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

        public float TotalPecorrido
        {
            get => _totalPecorrido;
            set
            {
                if (_totalPecorrido == value)
                    return;
                _totalPecorrido = value;
                OnPropertyChanged(nameof(TotalPecorrido));
            }
        }

        public Percent PocentagemTrabalhado
        {
            get => _pocentagemTrabalhado;
            set
            {
                if (_pocentagemTrabalhado == value)
                    return;
                _pocentagemTrabalhado = value;
                OnPropertyChanged(nameof(PocentagemTrabalhado));
            }
        }

        public Percent PocentagemParado
        {
            get => _pocentagemParado;
            set
            {
                if (_pocentagemParado == value)
                    return;
                _pocentagemParado = value;
                OnPropertyChanged(nameof(PocentagemParado));
            }
        }

        public Percent PocentagemTranslado
        {
            get => _pocentagemTranslado;
            set
            {
                if (_pocentagemTranslado == value)
                    return;
                _pocentagemTranslado = value;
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
        /// Runs the start hook directly and discards its task, which starts the report load in the
        /// same way as the run cycle does.
        /// </summary>
        public void RunOnRunStarting() => OnRunStarting(Void.Value);

        public void RunOnRunFinishing() => OnRunFinishing();

        public void SetMonitorDispositivos(MonitorDispositivos monitor)
        {
            MonitorDispositivos = monitor;
        }

        public async Task CarregarTodosAlarmes()
        {
            // The catalogue is fetched only while the list is empty. If the query returns no
            // items, the list stays empty and the next call queries again.
            if (ListaAlarmes != null && ListaAlarmes.Count == 0)
            {
                var comandoObterTodosAlarmes = new ObterTodosAlarmesTipoAplicacao(ModeloAplicacaoControladorSilviculturaSensorDeMuda.Identidade.IdentidadeDispositivo, TiposAplicacao.FabricaIdentidadeTipoAplicacao.Veiculo, 0, int.MaxValue);
                var retornoObterTodosAlarmes = await _bus.Send(comandoObterTodosAlarmes).WithSync();
                // When the query fails, the method returns before the occurrence list is cleared,
                // so ListaBibliotecaAlarmes keeps its earlier content.
                if (retornoObterTodosAlarmes.TryGetValue(out var alarmes, out var warning) == false)
                {
                    return;
                }

                ListaAlarmes.AddRange(alarmes.Itens);
            }

            // Full alarm occurrences are added first and summarised ones after, so Take(15)
            // favours full alarms. For example, 10 full plus 8 summarised gives 18 entries, and
            // the 10 full ones plus the first 5 summarised are kept. The new collection instance
            // always differs from the old one, so the setter raises a notification.
            ListaBibliotecaAlarmes.Clear();
            CarregarApontamentoAlarme();
            CarregarApontamentoAlarmeResumido();
            ListaBibliotecaAlarmes = new ObservableCollection<BibliotecaAlarme>(ListaBibliotecaAlarmes.Take(15));
        }

        protected override Task OnRunFinishing()
        {
            return Task.CompletedTask;
        }

        protected override Task OnRunStarting(Void input)
        {
            // CarregarRelatorio is async void: this returns a completed task before the alarms are
            // loaded, and exceptions thrown by the load do not reach this task.
            CarregarRelatorio();
            return Task.CompletedTask;
        }

        private async void CarregarRelatorio()
        {
            // Without an identity nothing is loaded. CarregarTodosAlarmes needs
            // Identidade.IdentidadeDispositivo to build its query.
            if (ModeloAplicacaoControladorSilviculturaSensorDeMuda.Identidade == null)
                return;
            CarregarRelatorioIndicadores();
            await CarregarTodosAlarmes().WithSync();
        }

        private void CarregarApontamentoAlarmeResumido()
        {
            // Only the first device in the collection is read; any other devices do not contribute
            // alarms.
            if (MonitorDispositivos.MonitorDispositivosTrabalhandoPorAplicacao.DispositivosTrabalhandoPorAplicacao.Count == 0)
            {
                return;
            }

            var alarmesResumidos = MonitorDispositivos.MonitorDispositivosTrabalhandoPorAplicacao.DispositivosTrabalhandoPorAplicacao[0].ColecaoApontamentoAlarmeResumido.Alarmes;
            if (alarmesResumidos.Count == 0)
            {
                return;
            }

            for (int i = 0; i < alarmesResumidos.Count; i++)
            {
                ApontamentoAlarmeResumido apontamentoAlarme = alarmesResumidos[i];
                // Occurrences whose alarm id is not in the catalogue are skipped. Each lookup
                // scans the whole catalogue.
                Alarme alarme = ListaAlarmes.FirstOrDefault(x => x.Identidade == apontamentoAlarme.Identidade.IdentidadeAlarme);
                if (alarme != null)
                {
                    // Each entry combines the catalogue identity and translated names with the
                    // date and time of the occurrence.
                    var alarmeTemp = new BibliotecaAlarme(alarme.Identidade, alarme.TraducoesNome, apontamentoAlarme.Identidade.DataHora);
                    ListaBibliotecaAlarmes.Add(alarmeTemp);
                }
            }
        }

        /// <summary>
        /// Same steps as the summarised loader, but reading the full alarm collection of the first
        /// device.
        /// </summary>
        private void CarregarApontamentoAlarme()
        {
            if (MonitorDispositivos.MonitorDispositivosTrabalhandoPorAplicacao.DispositivosTrabalhandoPorAplicacao.Count == 0)
            {
                return;
            }

            var alarmes = MonitorDispositivos.MonitorDispositivosTrabalhandoPorAplicacao.DispositivosTrabalhandoPorAplicacao[0].ColecaoApontamentoAlarme.Alarmes;
            if (alarmes.Count == 0)
            {
                return;
            }

            for (int i = 0; i < alarmes.Count; i++)
            {
                ApontamentoAlarme apontamentoAlarme = alarmes[i];
                Alarme alarme = ListaAlarmes.FirstOrDefault(x => x.Identidade == apontamentoAlarme.Identidade.IdentidadeAlarme);
                if (alarme != null)
                {
                    var alarmeTemp = new BibliotecaAlarme(alarme.Identidade, alarme.TraducoesNome, apontamentoAlarme.Identidade.DataHora);
                    ListaBibliotecaAlarmes.Add(alarmeTemp);
                }
            }
        }

        private void Indicadores_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (ModeloAplicacaoControladorSilviculturaSensorDeMuda.Indicadores == null)
                return;
            // The nameof filter compares the event name with the plain text "Indicadores", so only
            // that property name triggers a recalculation.
            if (e.PropertyName != nameof(ModeloAplicacaoControladorSilviculturaSensorDeMuda.Indicadores))
                return;
            var houvaModificacao = false;
            // A value that ApproximatelyEquals, called with 1f, accepts as equal to the last one
            // leaves all state unchanged. For example, with a last stopped time of 0 and a new one
            // of 30, TotalPecorrido grows by 30 and _tempoParado becomes 30.
            if (ModeloAplicacaoControladorSilviculturaSensorDeMuda.Indicadores.TempoImprodutivo.HasValue && !ModeloAplicacaoControladorSilviculturaSensorDeMuda.Indicadores.TempoImprodutivo.Value.ApproximatelyEquals(_tempoParado, 1f))
            {
                houvaModificacao = true;
                TotalPecorrido += ModeloAplicacaoControladorSilviculturaSensorDeMuda.Indicadores.TempoImprodutivo.Value - _tempoParado;
                _tempoParado = ModeloAplicacaoControladorSilviculturaSensorDeMuda.Indicadores.TempoImprodutivo.Value;
            }

            if (ModeloAplicacaoControladorSilviculturaSensorDeMuda.Indicadores.TempoProdutivo.HasValue && !ModeloAplicacaoControladorSilviculturaSensorDeMuda.Indicadores.TempoProdutivo.Value.ApproximatelyEquals(_tempoTrabalhando, 1f))
            {
                houvaModificacao = true;
                TotalPecorrido += ModeloAplicacaoControladorSilviculturaSensorDeMuda.Indicadores.TempoProdutivo.Value - _tempoTrabalhando;
                _tempoTrabalhando = ModeloAplicacaoControladorSilviculturaSensorDeMuda.Indicadores.TempoProdutivo.Value;
            }

            if (ModeloAplicacaoControladorSilviculturaSensorDeMuda.Indicadores.TempoEmTranslado.HasValue && !ModeloAplicacaoControladorSilviculturaSensorDeMuda.Indicadores.TempoEmTranslado.Value.ApproximatelyEquals(_tempoTranslado, 1f))
            {
                houvaModificacao = true;
                TotalPecorrido += ModeloAplicacaoControladorSilviculturaSensorDeMuda.Indicadores.TempoEmTranslado.Value - _tempoTranslado;
                _tempoTranslado = ModeloAplicacaoControladorSilviculturaSensorDeMuda.Indicadores.TempoEmTranslado.Value;
            }

            // A total of 0 or less skips the division. For example, with 60 working, 30 stopped
            // and 10 transfer, the total is 100 and the percentages are 60, 30 and 10. With 1
            // working out of a total of 3, the result rounds to 33.33. Each share is capped at
            // 100.
            if (houvaModificacao && TotalPecorrido > 0)
            {
                var valorCalculado = (float)Math.Round(100 * _tempoTrabalhando / TotalPecorrido, 2);
                PocentagemTrabalhado = new Percent(valorCalculado > 100 ? 100 : valorCalculado);

                valorCalculado = (float)Math.Round(100 * _tempoParado / TotalPecorrido, 2);
                PocentagemParado = new Percent(valorCalculado > 100 ? 100 : valorCalculado);

                valorCalculado = (float)Math.Round(100 * _tempoTranslado / TotalPecorrido, 2);
                PocentagemTranslado = new Percent(valorCalculado > 100 ? 100 : valorCalculado);
            }
        }
    }
}
