/*
 * Presentation model for the MarcadorDeCovas navigation screen. Starting the run puts the
 * controller model into navigation mode. SetMonitorDispositivos subscribes to the monitor's
 * working-device collection so each added or replaced device gets fixed legends on its telemetry
 * collections. ExibirMenuVista hides itself: setting it to true restarts a stopwatch and starts a
 * background loop that sets it back to false after the timeout, unless the stopwatch is reset
 * first. ComandoSimularEletronica sends one simulated position-marker reading built from the
 * controller's current position and heading.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows.Input;
using Solribex;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Controladores.Mensagens.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Controladores.Silvicultura.ModeloAplicacao;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloPosicao.MarcadoresDePosicao.Dados;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloSimulado;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloSimulado.ModuloPosicao;
using Solribex.Mathematics.Model.Dimensions.Length;
using Solribex.Mathematics.Model.Dimensions.PlaneAngle;
using Solribex.Mathematics.Model.Drawing;
using Solribex.Mathematics.Model.Geographic;
using Solribex.Mathematics.Model.Legends;
using Solribex.Mathematics.Model.TimeDate;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos.ModuloMarcadorDeCovas
{
    public class ModuloApresentacaoNavegacaoMarcadorDeCovas : PresentationModelBase<Void, Void>
    {
        /// <summary>
        /// The timeout check uses a strict greater-than on the whole seconds of Elapsed, so the
        /// menu closes once 6 seconds have passed.
        /// </summary>
        private const int CloseMenuInSeconds = 5;
        bool exibirMenuVista;
        readonly Stopwatch stopWatchOcultarMenu = new();
        MonitorDispositivos monitorDispositivos;
        /// <summary>
        /// The alarm and point legends are separate instances with the same red settings.
        /// </summary>
        readonly LegendWithPaint legendaTelemetriaApontamentoAlarme = new LegendaFixa(Colors.Red, new(1, Colors.Red, paintDoLambo: true));
        readonly LegendWithPaint legendaTelemetriaPontual = new LegendaFixa(Colors.Red, new(1, Colors.Red, paintDoLambo: true));
        readonly LegendWithPaint legendaTelemetriaIntermitente = new LegendaFixa(Colors.Yellow, new(1, Colors.Yellow));
        /// <summary>
        /// The continuous legend and its summarized form are also separate instances with identical
        /// settings, while the point and intermittent summaries reuse the non-summarized instances.
        /// </summary>
        readonly LegendWithPaint legendaTelemetriaContinuaResumida = new LegendaFixa(new(150, 118, 253, 158), new(0, new Color(0, 118, 253, 158), paintDoLambo: true));
        readonly LegendWithPaint legendaTelemetriaContinua = new LegendaFixa(new(150, 118, 253, 158), new(0, new Color(0, 118, 253, 158), paintDoLambo: true));
        ICommand comandoSimularEletronica;

        public ModuloApresentacaoNavegacaoMarcadorDeCovas(Bus bus, 
            ModeloAplicacaoControladorSilviculturaMarcadorDeCovas modeloAplicacaoControladorSilviculturaMarcadorDeCovas)
        {
            Bus = bus;
            ModeloAplicacaoControladorSilviculturaMarcadorDeCovas = modeloAplicacaoControladorSilviculturaMarcadorDeCovas;
            // The command wraps SimularEletronica in a SynchronizedCommand, so a view can bind to
            // it directly.
            ComandoSimularEletronica = new SynchronizedCommand(SimularEletronica);
        }

        public Bus Bus { get; }

        public ModeloAplicacaoControladorSilviculturaMarcadorDeCovas ModeloAplicacaoControladorSilviculturaMarcadorDeCovas { get; }

        public MonitorDispositivos MonitorDispositivos
        {
            get => monitorDispositivos;
            private set
            {
                if (Equals(monitorDispositivos, value)) return;
                monitorDispositivos = value;
                OnPropertyChanged();
            }
        }

        public ICommand ComandoSimularEletronica
        {
            get => comandoSimularEletronica;
            private set
            {
                if (Equals(comandoSimularEletronica, value)) return;
                comandoSimularEletronica = value;
                OnPropertyChanged();
            }
        }

        public bool ExibirMenuVista 
        { 
            get { return exibirMenuVista; }
            set 
            {
                if (exibirMenuVista == value) return;
                exibirMenuVista = value;
                OnPropertyChanged();
                // The show or hide logic runs only when the value actually changes, after
                // listeners have been notified.
                OcultarExibirMenuVista();
            }
        }

        /// <summary>
        /// The background loop reads this same stopwatch, so restarting it while the menu is shown
        /// pushes the auto-hide back by a full timeout.
        /// </summary>
        public void RestarStopWatchOcultarMenu() => stopWatchOcultarMenu.Restart();



        public void SetMonitorDispositivos(MonitorDispositivos monitorDispositivos)
        {
            MonitorDispositivos = monitorDispositivos;
            // Removing the handler before adding it keeps a single subscription when the same
            // monitor is set more than once.
            MonitorDispositivos.MonitorDispositivosTrabalhandoPorAplicacao.DispositivosTrabalhandoPorAplicacao.CollectionChanged -= OnDispositivosTrabalhandoPorAplicacao_ColecaoAlterada;
            MonitorDispositivos.MonitorDispositivosTrabalhandoPorAplicacao.DispositivosTrabalhandoPorAplicacao.CollectionChanged += OnDispositivosTrabalhandoPorAplicacao_ColecaoAlterada;
        }


        protected override Task OnRunStarting(Void input)
        {
            // The run only switches the controller model into navigation mode; OnRunFinishing does
            // not switch it back.
            ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.SetNavigationMode(true);
            return Task.CompletedTask;
        }

        protected override Task OnRunFinishing()
        {
            return Task.CompletedTask;
        }

        void OnDispositivosTrabalhandoPorAplicacao_ColecaoAlterada(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Remove and Reset events carry no NewItems, so they return here and only Add and
            // Replace reach the switch below.
            if (e.NewItems == null) return;

            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                case NotifyCollectionChangedAction.Replace:
                    // Every new item gets the shared legend instances, so all devices draw their
                    // telemetry with the same legend objects.
                    foreach(DispositivoTrabalhandoPorAplicacao item in e.NewItems)
                    {
                        item.ColecaoApontamentoAlarme.Legenda = legendaTelemetriaApontamentoAlarme;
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

        void OcultarExibirMenuVista()
        {
            if (exibirMenuVista)
            {
                // Restarting zeroes the elapsed time and starts the stopwatch before the
                // background loop begins polling it.
                RestarStopWatchOcultarMenu();
                // The hide action goes back through the property setter with false, which lands in
                // the else branch and resets the stopwatch.
                _ = Task.Run(() => RunInBackground(() => { ExibirMenuVista = false; }));
            }
            else
            {
                // Reset also stops the stopwatch, so a loop that is still polling sees IsRunning
                // false and exits without hiding the menu.
                stopWatchOcultarMenu.Reset();
            }
        }

        Task RunInBackground(Action action)
        {
            // Start has no effect on a stopwatch that is already running, so the timing begun by
            // the restart carries on.
            stopWatchOcultarMenu.Start();
            while (true)
            {
                if (!stopWatchOcultarMenu.IsRunning)
                    break;
                // Example: at 5.9 s Seconds is 5 and the loop keeps polling; at 6.0 s it is 6 and
                // the hide action runs once.
                if (stopWatchOcultarMenu.Elapsed.Seconds > CloseMenuInSeconds)
                {
                    action?.Invoke();
                    break;
                }
            }
            return Task.CompletedTask;
        }

        async Task SimularEletronica()
        {
            // The null-conditional chain makes the command do nothing when there is no controller
            // or status, or when the status is not true.
            if (ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.Controlador?.StatusControlador?.Status == true)
            {
                var idDispositivo = ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.Controlador.Identidade.IdentidadeDispositivo;
                var identidade = FabricaIdentidadeComponente.MarcadorDePosicaoSimulado.MarcadorDePosicaoSimulado;
                // The starting point is 3 metres from the current position along the reversed
                // heading; for a heading of 90°, adding 180° and normalizing gives 270°. The
                // reading therefore runs from a point behind the machine to its current position.
                var valor = new StatusMarcadorDePosicao()
                {
                    Data = SolribexEpochDateTime.Now,
                    EstaHabilitado = true,
                    PosicaoInicial = ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.Controlador.StatusControlador.Posicao.RhumbDestinationPoint
                                     (new Metre(3d),
                                     (ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.Controlador.StatusControlador.Heading + ArcDegree.Degree180).AbsAngle()),
                    PosicaoFinal = ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.Controlador.StatusControlador.Posicao
                };
                // The same enable flag and simulated-marker identity are used when the controlling
                // device is switched, now with a filled status instead of an empty one.
                var cmd = new AlterarMarcadorDePosicaoManual(idDispositivo, true, identidade, valor);
                await Bus.Send(cmd).NoSync();
            }
        }

    }
}
