/*
 * Presentation model for an options screen that lets views bind to the sensor controller's
 * application model and offers one command that leaves the screen. The constructor stores the
 * navigation controller and the parent sensor presentation model, then builds the exit command.
 * Running that command pops the parent model through the navigation controller. The run start and
 * finish hooks do no work.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using Solribex.Maquina.Controladores.Silvicultura.ModeloAplicacao;
using Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos.ModuloSensorDeMuda;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos.ModuloSensorDeMuda.Configuracao
{
    public class ModeloApresentacaoOpcoesSensorDeMuda : PresentationModelBase<Void, Void>
    {
        #region Campos

        private readonly NavigationController navigationController;
        private readonly ModeloApresentacaoSilviculturaSensorDeMuda modeloApresentacaoSilviculturaSensorDeMuda;

        #endregion

        #region Construtores

        public ModeloApresentacaoOpcoesSensorDeMuda(
        ModeloAplicacaoControladorSilviculturaSensorDeMuda modeloAplicacaoControladorSilviculturaSensorDeMuda,
        NavigationController navigationController,
        ModeloApresentacaoSilviculturaSensorDeMuda modeloApresentacaoSilviculturaSensorDeMuda)
        {

            this.navigationController = navigationController;
            this.modeloApresentacaoSilviculturaSensorDeMuda = modeloApresentacaoSilviculturaSensorDeMuda;
            ModeloAplicacaoControladorSilviculturaSensorDeMuda = modeloAplicacaoControladorSilviculturaSensorDeMuda;

            // The command is built once, here in the constructor. The setter raises
            // property-changed only when a different instance is assigned, so bindings refresh
            // only on a real replacement.
            ComandoSairAplicacao = new SynchronizedCommand(FuncaoSairDaAplicacao);


        }
        #endregion

        #region Propriedades

        private ICommand comandoSairAplicacao;
        public ICommand ComandoSairAplicacao
        {
            get => comandoSairAplicacao;
            set
            {
                // Assigning the command that is already held returns early, so no notification is
                // raised.
                if (Equals(comandoSairAplicacao, value))
                    return;
                comandoSairAplicacao = value;
                OnPropertyChanged();
            }
        }


        public ModeloAplicacaoControladorSilviculturaSensorDeMuda ModeloAplicacaoControladorSilviculturaSensorDeMuda { get; }


        #endregion

        #region Métodos

        protected override Task OnRunStarting(Void input)
        {
            return Task.CompletedTask;
        }

        protected override Task OnRunFinishing()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Because this is async void, nothing awaits it. An exception from PopAsync is raised on
        /// the synchronization context that was current when the method started, not back to the
        /// command.
        /// </summary>
        private async void FuncaoSairDaAplicacao()
        {
            // The model passed to PopAsync is the parent sensor presentation model given to the
            // constructor, not this options model.
            await navigationController.PopAsync(modeloApresentacaoSilviculturaSensorDeMuda).WithSync();
        }
        #endregion
    }
}
