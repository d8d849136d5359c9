/*
 * Holds the GPS-to-sensor X and Y offsets, in metres, for the valve-block irrigation configuration
 * screen, along with a save command. The constructor subscribes to the application model's
 * PropertyChanged. Each time Controlador changes to a non-null value, both offsets are reloaded
 * from that controller's work-session displacement. ReiniciarControlador needs
 * SetMonitorDispositivos to have been called first. It stops the controller, polls until no
 * working device is selected, and then starts the controller again. If the device never clears, it
 * shows an error and ends the process.
 */
using System.Windows.Input;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Controladores.Mensagens.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Controladores.Silvicultura.ModeloAplicacao;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando;
using Solribex.Mathematics.Model.Dimensions.Length;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos.ModuloIrrigacaoBlocoDeValvulas.Configuracao
{
    public partial class ModeloApresentacaoConfiguracaoIrrigacaoBlocoDeValvulas: PresentationModelBase<Void, Void>
    {
        /// <summary>
        /// The bus is read by FuncaoSalvar, which stores the offset.
        /// </summary>
        private readonly Bus bus;
        /// <summary>
        /// Used only by ReiniciarControlador, to report a controller that did not stop in time.
        /// </summary>
        private readonly MessageDialog messageDialog;
        /// <summary>
        /// Stays null until SetMonitorDispositivos is called, and while it is null
        /// ReiniciarControlador returns at once.
        /// </summary>
        private MonitorDispositivos? monitorDispositivos;
        private ICommand? comandoSalvar;
        private Metre metreGpsAteOSensorX;
        private Metre metreGpsAteOSensorY;
        public ModeloApresentacaoConfiguracaoIrrigacaoBlocoDeValvulas(Bus bus, MessageDialog messageDialog, ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas modeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas)
        {
            this.bus = bus;
            this.messageDialog = messageDialog;
            ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas = modeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas;
            ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.PropertyChanged += OnModeloApresentacaoControladorPropriedadeAlterada;
            // The command is created once here, so the setter's equality check only matters if
            // another command is assigned later.
            ComandoSalvar = new SynchronizedCommand(FuncaoSalvar, SynchronizationBehavior.Render);
        }
        public ICommand? ComandoSalvar
        {
            get => comandoSalvar;
            set
            {
                if(Equals(comandoSalvar, value)) return;
                comandoSalvar = value;
                OnPropertyChanged(nameof(ComandoSalvar));
            }
        }
        public ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas { get; }

        public Metre MetreGpsAteOSensorX
        {
            get => metreGpsAteOSensorX;
            set
            {
                // The equality guard stops a PropertyChanged notification when the same offset is
                // reassigned, for example when the controller is re-read with an unchanged
                // displacement.
                if(metreGpsAteOSensorX == value) return;
                metreGpsAteOSensorX = value;
                OnPropertyChanged(nameof(MetreGpsAteOSensorX));
            }
        }

        public Metre MetreGpsAteOSensorY
        {
            get => metreGpsAteOSensorY;
            set
            {
                if(metreGpsAteOSensorY == value) return;
                metreGpsAteOSensorY = value;
                OnPropertyChanged(nameof(MetreGpsAteOSensorY));
            }
        }

        public void SetMonitorDispositivos(MonitorDispositivos monitor)
        {
            monitorDispositivos = monitor;
        }

        protected override Task OnRunStarting(Void input)
        {
            return Task.CompletedTask;
        }

        protected override Task OnRunFinishing()
        {
            return Task.CompletedTask;
        }

        private void OnModeloApresentacaoControladorPropriedadeAlterada(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if(e.PropertyName != nameof(ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Controlador)) return;
            // A null controller leaves both offsets at their previous values instead of clearing
            // them.
            if(ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Controlador == null) return;
            // Both axes come from the same Deslocamento, so the X and Y offsets always reflect one
            // controller configuration.
            MetreGpsAteOSensorX = ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Controlador.ConfiguracaoControlador.SessaoDeTrabalho.Deslocamento.X;
            MetreGpsAteOSensorY = ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Controlador.ConfiguracaoControlador.SessaoDeTrabalho.Deslocamento.Y;
        }

        private async Task ReiniciarControlador()
        {
            if(monitorDispositivos == null) return;
            // The first wait runs before ComandoFinalizar is executed, so the total time before
            // the error is about 500 ms longer than the loop alone.
            await Task.Delay(500).NoSync();
            ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.ComandoFinalizar.Execute(null);
            var cont = 0;
            // Trace: each pass waits 500 ms and increments cont. On the tenth pass cont reaches 10
            // and the error path runs, about 5 s of polling. A device that clears earlier leaves
            // the loop and falls through to the restart.
            while(monitorDispositivos.MonitorDispositivosTrabalhando.Selecionado != null)
            {
                await Task.Delay(500).NoSync();
                cont++;
                if(cont < 10)
                    continue;

                await messageDialog.ShowAsync("Erro trocando largura fechando aplicação", "Erro", EventLevel.Error, MessageDialogResult.Ok).WithSync();
                await Finish(Void.Value).WithSync();
                // Environment.Exit ends the whole process, so the loop never continues past this
                // point.
                Environment.Exit(0);
            }

            // The controller is only re-initialized once no working device is selected any more.
            ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.ComandoInicializar.Execute(null);
        }
    }
}
