/*
 * Exposes the controller's GPS speed as a bindable value. The constructor stores the application
 * model and subscribes to its PropertyChanged. Whenever that model reports a StatusControlador
 * change while a controller is present, the handler copies the status speed into
 * VelocidadeInformacaoGps, with readings below 1 shown as 0. The run start and finish hooks do no
 * work.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Threading.Tasks;
using Solribex.Maquina.Controladores.Silvicultura.ModeloAplicacao;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos.ModuloSensorDeMudaSimulado.Configuracao;

/// <summary>
///     Using a backing field and a primary constructor parameter was not done as it can cause
///     unexpected behavior in some cases.
///     More infos here:
///     - http://blog.ploeh.dk/2011/05/31/AttributesaredeprecatedinC40/
///     - http://stackoverflow.com/questions/7724171/c-sharp-support-for-class-constructor-parameters
/// </summary>
/// <seealso href="https://stackoverflow.com/questions/34399673/constructor-parameters-with-data-annotations-in-c-sharp-6/34399748#34399748"/>
public class ModeloApresentacaoConfiguracaoOperacaoSensorDeMudaSimulado : PresentationModelBase<Void, Void>
{
    /// <summary>
    ///  ModeloAplicacaoControladorSilvicultura.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private ModeloAplicacaoControladorSilviculturaSensorDeMuda _modeloAplicacaoControladorSilviculturaSensorDeMuda;

    /// <summary>
    /// VelocidadeInformacaoGps.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private float velocidadeInformacaoGps;

    public ModeloApresentacaoConfiguracaoOperacaoSensorDeMudaSimulado(
        ModeloAplicacaoControladorSilviculturaSensorDeMuda modeloAplicacaoControladorSilviculturaSensorDeMuda)
    {
        ModeloAplicacaoControladorSilviculturaSensorDeMuda = modeloAplicacaoControladorSilviculturaSensorDeMuda;
        // The subscription is made only here, on the instance passed in; the property setter below
        // attaches no handler to a model assigned later.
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

    /// <summary>
    /// VelocidadeInformacaoGps.
    /// </summary>
    public float VelocidadeInformacaoGps
    {
        get => velocidadeInformacaoGps;
        set
        {
            // Exact float comparison, so writing the same speed again raises no change
            // notification.
            if (velocidadeInformacaoGps == value)
                return;
            velocidadeInformacaoGps = value;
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

    private void EventoInformacaoGpsOnPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {

        // Events for any property other than StatusControlador are ignored, as are all events
        // while no controller is attached.
        if (ModeloAplicacaoControladorSilviculturaSensorDeMuda.Controlador == null || e.PropertyName != nameof(ModeloAplicacaoControladorSilviculturaSensorDeMuda.Controlador.StatusControlador))
            return;

        // Speeds under 1 become 0 and the rest pass through unchanged: for example, 0.6 gives 0, 1
        // gives 1 and 3.2 gives 3.2.
        VelocidadeInformacaoGps = ModeloAplicacaoControladorSilviculturaSensorDeMuda.Controlador.StatusControlador.Velocidade.Value >= 1 ? ModeloAplicacaoControladorSilviculturaSensorDeMuda.Controlador.StatusControlador.Velocidade.Value : 0;
    }
}
