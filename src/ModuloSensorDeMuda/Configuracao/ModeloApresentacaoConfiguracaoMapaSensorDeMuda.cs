/*
 * Assigns fixed map legends to the alarm and telemetry collections of each device added to the
 * monitored device list, so that every series is drawn with a set colour and paint.
 * SetMonitorDispositivos stores the monitor and hooks a change handler onto its collection of
 * devices working by application. From then on, each Add or Replace event on that collection runs
 * the handler, which sets the seven Legenda properties on every new device. Devices that are
 * already in the collection when the hook is made get no legend from this class. The run start and
 * finish hooks do nothing.
 */
using System.Diagnostics;
using System.Threading.Tasks;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Controladores.Mensagens.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Controladores.Silvicultura.ModeloAplicacao;
using Solribex.Mathematics.Model.Drawing;
using Solribex.Mathematics.Model.Legends;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos.ModuloSensorDeMuda.Configuracao
{
    public class ModeloApresentacaoConfiguracaoMapaSensorDeMuda : PresentationModelBase<Void, Void>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)] private MonitorDispositivos _monitorDispositivos;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ModeloAplicacaoControladorSilviculturaSensorDeMuda _modeloAplicacaoControladorSilviculturaSensorDeMuda;

        /// <summary>
        /// Each device and both the full and summarised collections of a kind get these same legend
        /// instances, so changing one of these objects changes the look of every collection that
        /// uses it.
        /// </summary>
        private LegendWithPaint _legendaTelemetriaApontamentoAlarme = new LegendaFixa(Colors.Red, new Paint(1, Colors.Red, true));
        private LegendWithPaint _legendaTelemetriaPontual = new LegendaFixa(Colors.Blue, new Paint(1, Colors.Blue, true));
        private LegendWithPaint _legendaTelemetriaIntermitente = new LegendaFixa(Colors.Yellow, new Paint(1, Colors.Yellow));
        /// <summary>
        /// The summarised continuous legend has the same Legend colour as the full one and differs
        /// only in the first component of its Paint colour: 0 here against 150 in the full legend.
        /// </summary>
        private LegendWithPaint _legendaTelemetriaContinuaResumida = new LegendaFixa(new Color(150, 118, 253, 158), new Paint(0, new Color(0, 118, 253, 158), true));
        private LegendWithPaint _legendaTelemetriaContinua = new LegendaFixa(new Color(150, 118, 253, 158), new Paint(0, new Color(150, 118, 253, 158), true));

        public ModeloApresentacaoConfiguracaoMapaSensorDeMuda(ModeloAplicacaoControladorSilviculturaSensorDeMuda modeloAplicacaoControladorSilviculturaSensorDeMuda)
        {
            // Assigning through the property setter raises a PropertyChanged notification for the
            // initial model.
            ModeloAplicacaoControladorSilviculturaSensorDeMuda = modeloAplicacaoControladorSilviculturaSensorDeMuda;
        }

        public MonitorDispositivos MonitorDispositivos
        {
            get => _monitorDispositivos;
            private set
            {
                // Passing the monitor that is already stored, or null twice, skips both the
                // assignment and the notification.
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
        /// Only the collection of the monitor passed here is hooked. A subscription made on an
        /// earlier monitor stays in place, and a null monitor is stored without any hook.
        /// </summary>
        public void SetMonitorDispositivos(MonitorDispositivos monitorDispositivos)
        {
            MonitorDispositivos = monitorDispositivos;
            if (MonitorDispositivos != null)
            {
                // Removing the handler before adding it keeps a single subscription when the same
                // monitor is set again, so each change event is handled only once.
                MonitorDispositivos.MonitorDispositivosTrabalhandoPorAplicacao.DispositivosTrabalhandoPorAplicacao.CollectionChanged -= OnDispositivosTrabalhandoPorAplicacao_ColecaoAlterada;
                MonitorDispositivos.MonitorDispositivosTrabalhandoPorAplicacao.DispositivosTrabalhandoPorAplicacao.CollectionChanged += OnDispositivosTrabalhandoPorAplicacao_ColecaoAlterada;
            }
        }

        protected override Task OnRunStarting(Void input)
        {
            return Task.CompletedTask;
        }

        protected override Task OnRunFinishing()
        {
            return Task.CompletedTask;
        }

        private void OnDispositivosTrabalhandoPorAplicacao_ColecaoAlterada(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Remove and Reset events have no NewItems, so they return here. Move events do carry
            // NewItems, but they fall through to an empty case.
            if (e.NewItems == null)
                return;

            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
                    // The foreach casts each new item to DispositivoTrabalhandoPorAplicacao, so an
                    // item of any other type throws InvalidCastException.
                    foreach (DispositivoTrabalhandoPorAplicacao dispositivo in e.NewItems)
                    {
                        dispositivo.ColecaoApontamentoAlarme.Legenda = _legendaTelemetriaApontamentoAlarme;
                        dispositivo.ColecaoTelemetriaPontual.Legenda = _legendaTelemetriaPontual;
                        // The full and summarised collections share one legend for the punctual
                        // and intermittent kinds. Only the continuous kind gets a separate
                        // summarised legend.
                        dispositivo.ColecaoTelemetriaPontualResumida.Legenda = _legendaTelemetriaPontual;
                        dispositivo.ColecaoTelemetriaIntermitente.Legenda = _legendaTelemetriaIntermitente;
                        dispositivo.ColecaoTelemetriaIntermitenteResumida.Legenda = _legendaTelemetriaIntermitente;
                        dispositivo.ColecaoTelemetriaContinua.Legenda = _legendaTelemetriaContinua;
                        dispositivo.ColecaoTelemetriaContinuaResumida.Legenda = _legendaTelemetriaContinuaResumida;
                    }

                    break;
                // Remove, Move and Reset leave the legends of the remaining devices as they are.
                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Move:
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
                    break;
            }
        }
    }
}
