/*
 * Shows the controller's current speed on the operation screen, refreshed from the application
 * model's change notifications. The constructor subscribes to the model's PropertyChanged. While a
 * Controlador is present, each notification named StatusControlador copies its speed into
 * VelocidadeInformacaoGps, and that property raises its own change only when the value differs.
 * The run hooks do no work.
 */
namespace Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos.ModuloMarcadorDeCovas.Configuracao;

using System.ComponentModel;
using System.Diagnostics;
using Maquina.Controladores.ModeloAplicacao;
using Maquina.Controladores.Silvicultura.ModeloAplicacao;
using Maquina.Mensagens.ModuloOperacao.SessoesDeTrabalho.Dados;
using Presentation.View.UseCase;

public class ModeloApresentacaoConfiguracaoOperacaoMarcadorDeCovas : PresentationModelBase<Void, Void>
{
    public ModeloApresentacaoConfiguracaoOperacaoMarcadorDeCovas(
    ModeloAplicacaoControladorSilviculturaMarcadorDeCovas modeloAplicacaoControladorSilviculturaMarcadorDeCovas)
    {
        ModeloAplicacaoControladorSilviculturaMarcadorDeCovas = modeloAplicacaoControladorSilviculturaMarcadorDeCovas;
        // The handler stays on this instance even if the property below is later set to another
        // model, because only the constructor subscribes.
        ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.PropertyChanged += EventoInformacaoGpsOnPropertyChanged;
    }

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private ModeloAplicacaoControladorSilviculturaMarcadorDeCovas modeloAplicacaoControladorSilviculturaMarcadorDeCovas;
    public ModeloAplicacaoControladorSilviculturaMarcadorDeCovas? ModeloAplicacaoControladorSilviculturaMarcadorDeCovas
    {
        get { return modeloAplicacaoControladorSilviculturaMarcadorDeCovas; }
        set
        {
            if (Equals(modeloAplicacaoControladorSilviculturaMarcadorDeCovas, value)) return;
            this.modeloAplicacaoControladorSilviculturaMarcadorDeCovas = value;
            this.OnPropertyChanged(nameof(ModeloAplicacaoControladorSilviculturaMarcadorDeCovas));
        }
    }

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private float velocidadeInformacaoGps;
    public float VelocidadeInformacaoGps
    {
        get { return velocidadeInformacaoGps; }
        set
        {
            // An exact float comparison, so any difference in the speed raises a notification.
            if (velocidadeInformacaoGps == value) return;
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

    private void EventoInformacaoGpsOnPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (ModeloAplicacaoControladorSilviculturaMarcadorDeCovas?.Controlador == null) return;
        // nameof yields just "StatusControlador", so this matches a notification with that name
        // raised by the application model itself.
        if (e.PropertyName != nameof(ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.Controlador.StatusControlador))
            return;
        // Speeds below 1 show as 0. For example, 0.6 becomes 0, while 1.0 and 3.2 pass through
        // unchanged.
        this.VelocidadeInformacaoGps = ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.Controlador.StatusControlador.Velocidade.Value >= 1
            ? ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.Controlador.StatusControlador.Velocidade.Value
            : 0;
    }
}
