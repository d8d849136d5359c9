/*
 * Mirrors the irrigation valve-block controller's work-session setup into three bindable values:
 * the total working width and the GPS-to-sensor offset on X and Y. The constructor subscribes to
 * the application model's PropertyChanged. Each time the Controlador property is reported with a
 * non-null value, the handler recomputes all three values. The run hooks do nothing, so these
 * values change only through that handler or their public setters.
 */
using System.ComponentModel;
using Solribex.Maquina.Controladores.Silvicultura.ModeloAplicacao;
using Solribex.Presentation.View.UseCase;
using Solribex.Mathematics.Model.Dimensions.Length;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados;

namespace Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos.ModuloIrrigacaoBlocoDeValvulas;

public class ModeloApresentacaoConfiguracaoOpcaoIrrigacaoBlocoDeValvulas : PresentationModelBase<Void,Void>
{
    public ModeloApresentacaoConfiguracaoOpcaoIrrigacaoBlocoDeValvulas(ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas modeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas)
    {
        ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas = modeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas;
        // Subscribing here means the three values follow every later controller swap for as long
        // as the application model raises its events.
        ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.PropertyChanged += OnModeloApresentacaoControladorPropriedadeAlterada;
    }

    public ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas
        ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas { get; }

    /// <summary>
    /// The setter returns early when the value is unchanged, so bindings see PropertyChanged only
    /// on a real change; the two offset properties below follow the same pattern.
    /// </summary>
    public Metre LarguraDoTrabalho
    {
        get;
        set
        {
            if (field == value)
                return;
            field = value;
            OnPropertyChanged(nameof(LarguraDoTrabalho));
        }
    }

    public Metre MetreGpsAteOSensorX
    {
        get;
        set
        {
            if (field == value)
                return;
            field = value;
            OnPropertyChanged(nameof(MetreGpsAteOSensorX));
        }
    }

    public Metre MetreGpsAteOSensorY
    {
        get;
        set
        {
            if (field == value)
                return;
            field = value;
            OnPropertyChanged(nameof(MetreGpsAteOSensorY));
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

    private void OnModeloApresentacaoControladorPropriedadeAlterada(object? sender, PropertyChangedEventArgs e)
    {
        // Changes to any other property of the application model are ignored. A null controller
        // also leaves the last width and offsets in place rather than clearing them.
        if (e.PropertyName != nameof(ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Controlador))
            return;
        if (ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Controlador == null)
            return;
        // The width is the sum of every section width in the session, e.g. sections of 1.5 and 2.0
        // give 3.5 m; with no sections it is 0.
        var larguraDoTrabalho = ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas
            .Controlador.ConfiguracaoControlador.SessaoDeTrabalho.Secoes.Sum(x => x.Largura.Value);
        LarguraDoTrabalho = new Metre(larguraDoTrabalho);
        MetreGpsAteOSensorX = ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Controlador.ConfiguracaoControlador.SessaoDeTrabalho.Deslocamento.X;
        MetreGpsAteOSensorY = ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Controlador.ConfiguracaoControlador.SessaoDeTrabalho.Deslocamento.Y;
    }
}
