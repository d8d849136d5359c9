/*
 * Presentation model for the simulated navigation screen. Its mark-point command copies the
 * controller's current position, status and speed into a reused status object and sends it on the
 * bus as a manual Batelao digital position sensor update. Once a device monitor is supplied, it
 * watches the monitor's collection of devices working by application and assigns fixed legends to
 * each telemetry and alarm collection of added or replaced items. The menu hides itself: showing
 * it starts a busy-wait that sets ExibirMenuVista back to false, and RestarStopWatchOcultarMenu
 * pushes that deadline back. Starting the run switches the controller model into navigation mode.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows.Input;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosAplicativo;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Controladores.Mensagens.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Controladores.Silvicultura.ModeloAplicacao;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloPosicao.SensoresDigitaisDePosicao.Dados;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloSimulado.ModuloPosicao;
using Solribex.Mathematics.Model.Drawing;
using Solribex.Mathematics.Model.Legends;
using Solribex.Mathematics.Model.TimeDate;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos.ModuloSensorDeMudaSimulado
{
    public class ModuloApresentacaoNavegacaoSensorDeMudaSimulado : PresentationModelBase<Void, Void>
    {
        #region Campos
        /// <summary>
        /// The show/hide logic and RestarStopWatchOcultarMenu share this stopwatch. Its running
        /// state also tells the background wait when to stop.
        /// </summary>
        private Stopwatch stopWatchOcultarMenu = new();
        /// <summary>
        /// This is compared with Elapsed.Seconds using &gt;, so the menu closes at 6 seconds. For
        /// example, at 5.9 s Seconds is 5, which is not above 5; at 6.0 s it is 6, so the action
        /// runs.
        /// </summary>
        private const int CloseMenuInSeconds = 5;
        private bool exibirMenuVista;
        /// <summary>
        /// A single instance is kept and its fields are overwritten on every mark-point command.
        /// </summary>
        private StatusSensorDigitalDePosicao statusSensorDigitalDePosicao;
        /// <summary>
        /// Each legend instance is shared by every device item, and the same instance is assigned
        /// to both the full and the summarized collection of a kind.
        /// </summary>
        private LegendWithPaint legendaTelemetriaApontamentoAlarme = new LegendaFixa(Colors.Yellow, new Paint(2, Colors.Yellow, true));

        private LegendWithPaint legendaTelemetriaPontual = new LegendaFixa(Colors.Red, new Paint(1, Colors.Red, true));

        private LegendWithPaint legendaTelemetriaIntermitente = new LegendaFixa(Colors.Yellow, new Paint(1, Colors.Yellow));

        /// <summary>
        /// The continuous and summarized continuous legends are built with identical colors, but
        /// they are separate instances.
        /// </summary>
        private LegendWithPaint legendaTelemetriaContinuaResumida = new LegendaFixa(new Color(150, 118, 253, 158), new Paint(0, new Color(0, 118, 253, 158), true));

        private LegendWithPaint legendaTelemetriaContinua = new LegendaFixa(new Color(150, 118, 253, 158), new Paint(0, new Color(0, 118, 253, 158), true));
        #endregion

        #region Construtores
        public ModuloApresentacaoNavegacaoSensorDeMudaSimulado(
        Bus bus,
        ModeloAplicacaoControladorSilviculturaSensorDeMuda modeloAplicacaoControladorSilviculturaSensorDeMuda
        )
        {
            Bus = bus;
            ModeloAplicacaoControladorSilviculturaSensorDeMuda = modeloAplicacaoControladorSilviculturaSensorDeMuda;
            statusSensorDigitalDePosicao = new StatusSensorDigitalDePosicao();
            // The command is built once here. Its private setter only notifies bindings when a
            // different instance is assigned.
            ComandoMarcarPonto = new SynchronizedCommand(TaskComandoMarcarPonto);

        }
        #endregion

        #region Propriedade
        public Bus Bus { get; }
        public ModeloAplicacaoControladorSilviculturaSensorDeMuda ModeloAplicacaoControladorSilviculturaSensorDeMuda { get; }

        private MonitorDispositivos monitorDispositivos;
        public MonitorDispositivos MonitorDispositivos
        {
            get => monitorDispositivos;
            private set
            {
                if (Equals(monitorDispositivos, value))
                    return;
                monitorDispositivos = value;
                OnPropertyChanged();
            }
        }

        private ICommand comandoMarcarPonto;
        public ICommand ComandoMarcarPonto
        {
            get => comandoMarcarPonto;
            private set
            {
                if (Equals(comandoMarcarPonto, value))
                    return;
                comandoMarcarPonto = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Views bind this to show or hide the menu. Any change, from the UI or from the background
        /// wait, goes through this setter.
        /// </summary>
        public bool ExibirMenuVista
        {
            get
            {
                return exibirMenuVista;
            }
            set
            {
                if (exibirMenuVista == value)
                    return;
                exibirMenuVista = value;
                OnPropertyChanged();
                // OcultarExibirMenuVista is called only after a real change, so setting true while
                // the menu is already shown does not start a second wait.
                OcultarExibirMenuVista();
            }
        }
        #endregion

        #region Métodos

        public void RestarStopWatchOcultarMenu()
        {
            // Restart zeroes the elapsed time and keeps the stopwatch running. A pending wait
            // therefore counts its six seconds again from now.
            stopWatchOcultarMenu.Restart();
        }
        public void SetMonitorDispositivos(MonitorDispositivos monitorDispositivos)
        {
            // The property is set first, so the handler attaches to the new monitor. A null
            // argument would throw on the next line.
            MonitorDispositivos = monitorDispositivos;
            // Removing the handler before adding it means repeated calls with the same monitor
            // leave only one subscription.
            MonitorDispositivos.MonitorDispositivosTrabalhandoPorAplicacao.DispositivosTrabalhandoPorAplicacao.CollectionChanged -= OnDispositivosTrabalhandoPorAplicacao_ColecaoAlterada;
            MonitorDispositivos.MonitorDispositivosTrabalhandoPorAplicacao.DispositivosTrabalhandoPorAplicacao.CollectionChanged += OnDispositivosTrabalhandoPorAplicacao_ColecaoAlterada;
        }

        protected override Task OnRunStarting(Void input)
        {
            // Every run start puts the controller model into navigation mode.
            ModeloAplicacaoControladorSilviculturaSensorDeMuda.SetNavigationMode(true);
            return Task.CompletedTask;
        }

        protected override Task OnRunFinishing()
        {
            return Task.CompletedTask;
        }

        private async Task TaskComandoMarcarPonto()
        {
            // When there is no controller, the command does nothing and sends no message.
            if (ModeloAplicacaoControladorSilviculturaSensorDeMuda.Controlador != null)
            {

                statusSensorDigitalDePosicao.Posicao = ModeloAplicacaoControladorSilviculturaSensorDeMuda.Controlador!.StatusControlador.Posicao;
                statusSensorDigitalDePosicao.EstaHabilitado = ModeloAplicacaoControladorSilviculturaSensorDeMuda.Controlador!.StatusControlador.Status;
                statusSensorDigitalDePosicao.Velocidade = ModeloAplicacaoControladorSilviculturaSensorDeMuda.Controlador!.StatusControlador.Velocidade;
                // The timestamp is taken at the moment of marking, on the Solribex epoch clock.
                statusSensorDigitalDePosicao.Data = SolribexEpochDateTime.Now;

                // The command targets the controller's device identity, with enabled set to true
                // and the Batelao simulated sensor.
                var comando = new AlterarSensorDigitalDePosicaoManual(ModeloAplicacaoControladorSilviculturaSensorDeMuda.Controlador!.Identidade.IdentidadeDispositivo,
    true,
    Maquina.Embarcado.Componentes.Mensagens.ModuloSimulado.FabricaIdentidadeComponente.SensorDigitalDePosicaoSimulado.Batelao,
    statusSensorDigitalDePosicao);

                await Bus.Send(comando).NoSync();
            }
        }

        private void OnDispositivosTrabalhandoPorAplicacao_ColecaoAlterada(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Returning early when NewItems is null means Remove and Reset events usually stop
            // here. Move events carry NewItems but still fall into a case that does nothing.
            if (e.NewItems == null)
                return;

            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                case NotifyCollectionChangedAction.Replace:
                    // The explicit type in foreach casts each new item, so an item of another type
                    // throws InvalidCastException.
                    foreach (DispositivoTrabalhandoPorAplicacao item in e.NewItems)
                    {
                        item.ColecaoApontamentoAlarme.Legenda = legendaTelemetriaApontamentoAlarme;
                        item.ColecaoApontamentoAlarmeResumido.Legenda = legendaTelemetriaApontamentoAlarme;
                        item.ColecaoTelemetriaPontual.Legenda = legendaTelemetriaPontual;
                        item.ColecaoTelemetriaPontualResumida.Legenda = legendaTelemetriaPontual;
                        item.ColecaoTelemetriaIntermitente.Legenda = legendaTelemetriaIntermitente;
                        item.ColecaoTelemetriaIntermitenteResumida.Legenda = legendaTelemetriaIntermitente;
                        item.ColecaoTelemetriaContinua.Legenda = legendaTelemetriaContinua;
                        item.ColecaoTelemetriaContinuaResumida.Legenda = legendaTelemetriaContinuaResumida;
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

        /// <summary>
        /// Showing the menu starts a background wait that sets it back to false; hiding it resets
        /// and stops the stopwatch, which ends that wait, so the next show counts from zero.
        /// </summary>
        private void OcultarExibirMenuVista()
        {
            if (exibirMenuVista)
            {
                // Task.Run puts the busy-wait on a thread-pool thread. As a result, the later
                // ExibirMenuVista = false and its property-changed event run on that thread.
                Task.Run(() => RunInBackground(() =>
                {
                    // Setting the property to false goes through the setter, which resets the
                    // stopwatch through OcultarExibirMenuVista.
                    ExibirMenuVista = false;
                }));
            }
            else
            {
                // Reset stops the stopwatch and zeroes it, which makes the running loop exit at
                // its IsRunning check.
                stopWatchOcultarMenu.Reset();
            }
        }

        /// <summary>
        /// Spins without sleeping until the time is up or the stopwatch is stopped, so one thread
        /// stays busy for the whole wait. Restart on the stopwatch moves the deadline.
        /// </summary>
        private Task RunInBackground(Action action)
        {
            // Start does not zero the elapsed time; the count from zero comes from the Reset done
            // on the last hide.
            stopWatchOcultarMenu.Start();

            while (true)
            {
                // The stopwatch stops only when the menu is hidden, and that ends the wait without
                // running the action.
                if (!stopWatchOcultarMenu.IsRunning)
                    break;
                if (stopWatchOcultarMenu.Elapsed.Seconds > CloseMenuInSeconds)
                {
                    action.Invoke();
                    break;
                }
            }

            // The task is returned only after the loop has ended, so the Task.Run task finishes
            // together with the wait.
            return Task.CompletedTask;
        }

        #endregion
    }

}
