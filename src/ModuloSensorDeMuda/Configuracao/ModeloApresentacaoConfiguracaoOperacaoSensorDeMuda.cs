/*
 * Keeps a GPS speed value for an operation screen in step with the controller status of the
 * application model. The constructor stores the model and subscribes to its PropertyChanged event.
 * Each StatusControlador change then copies the status speed, with values below 1 replaced by 0,
 * into VelocidadeInformacaoGps. That property raises its own notification only when the value
 * actually changes. The run start and finish hooks do nothing.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Threading.Tasks;
using Solribex.Maquina.Controladores.Silvicultura.ModeloAplicacao;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos.ModuloSensorDeMuda.Configuracao
{
    public class ModeloApresentacaoConfiguracaoOperacaoSensorDeMuda : PresentationModelBase<Void, Void>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ModeloAplicacaoControladorSilviculturaSensorDeMuda _modeloAplicacaoControladorSilviculturaSensorDeMuda;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float _velocidadeInformacaoGps;

        public ModeloApresentacaoConfiguracaoOperacaoSensorDeMuda(ModeloAplicacaoControladorSilviculturaSensorDeMuda modeloAplicacaoControladorSilviculturaSensorDeMuda)
        {
            ModeloAplicacaoControladorSilviculturaSensorDeMuda = modeloAplicacaoControladorSilviculturaSensorDeMuda;
            // The handler is attached to the model passed in here, and a null argument throws at
            // this line. If the property is replaced later, the handler stays on this model but
            // reads from whichever model the property then holds.
            ModeloAplicacaoControladorSilviculturaSensorDeMuda.PropertyChanged += EventoInformacaoGpsOnPropertyChanged;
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

        public float VelocidadeInformacaoGps
        {
            get => _velocidadeInformacaoGps;
            set
            {
                // Exact float comparison: repeated status updates that carry the same speed raise
                // no notification.
                if (_velocidadeInformacaoGps == value)
                    return;
                _velocidadeInformacaoGps = value;
                OnPropertyChanged(nameof(VelocidadeInformacaoGps));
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

        private void EventoInformacaoGpsOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Events are ignored while the model has no controller. The nameof filter compares the
            // event name with the plain text "StatusControlador".
            if (ModeloAplicacaoControladorSilviculturaSensorDeMuda.Controlador == null)
                return;
            if (e.PropertyName != nameof(ModeloAplicacaoControladorSilviculturaSensorDeMuda.Controlador.StatusControlador))
                return;
            // Speeds below 1, including negative ones, are shown as 0. For example, 0.6 becomes 0,
            // 1.0 stays 1.0 and 12.5 stays 12.5.
            VelocidadeInformacaoGps = ModeloAplicacaoControladorSilviculturaSensorDeMuda.Controlador.StatusControlador.Velocidade.Value >= 1
                ? ModeloAplicacaoControladorSilviculturaSensorDeMuda.Controlador.StatusControlador.Velocidade.Value
                : 0;
        }
    }
}
