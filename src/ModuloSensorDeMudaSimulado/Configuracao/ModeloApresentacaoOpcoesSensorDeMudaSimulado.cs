/*
 * Backs the options page of the simulated seedling sensor. It holds the sensor application model
 * and an exit command. Exiting finishes the simulated sensor's presentation model and then pops
 * that model from navigation. Starting and finishing a run of this model does no work.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using Solribex.Maquina.Controladores.Silvicultura.ModeloAplicacao;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos.ModuloSensorDeMudaSimulado.Configuracao;

public class ModeloApresentacaoOpcoesSensorDeMudaSimulado : PresentationModelBase<Void, Void>
{
    private readonly NavigationController navigationController;
    private readonly ModeloApresentacaoSilviculturaSensorDeMudaSimulado modeloApresentacaoSilviculturaSensorDeMudaSimulado;

    public ModeloApresentacaoOpcoesSensorDeMudaSimulado(
        ModeloAplicacaoControladorSilviculturaSensorDeMuda modeloAplicacaoControladorSilviculturaSensorDeMuda,
        NavigationController navigationController,
        ModeloApresentacaoSilviculturaSensorDeMudaSimulado modeloApresentacaoSilviculturaSensorDeMudaSimulado)
    {
        this.navigationController = navigationController;
        this.modeloApresentacaoSilviculturaSensorDeMudaSimulado = modeloApresentacaoSilviculturaSensorDeMudaSimulado;
        // Assigned once here; the property is get-only, so it always refers to the instance given
        // at construction.
        ModeloAplicacaoControladorSilviculturaSensorDeMuda = modeloAplicacaoControladorSilviculturaSensorDeMuda;
        // Uses the same Ignore behaviour that the summary on FuncaoSairDaAplicacao relies on to
        // drop repeated presses.
        ComandoSairAplicacao = new SynchronizedCommand(FuncaoSairDaAplicacao, SynchronizationBehavior.Ignore, true);
    }

    public ICommand ComandoSairAplicacao
    {
        get;
        set => SetProperty(ref field, value);
    }

    public ModeloAplicacaoControladorSilviculturaSensorDeMuda ModeloAplicacaoControladorSilviculturaSensorDeMuda { get; }

    protected override Task OnRunStarting(Void input) => Task.CompletedTask;

    protected override Task OnRunFinishing() => Task.CompletedTask;

    /// <summary>
    /// The command awaits the returned task, so a press while the exit runs is dropped.
    /// </summary>
    private async Task FuncaoSairDaAplicacao()
    {
        // Finishing is issued before the pop, so the simulated sensor is told to stop before its
        // page leaves the navigation stack.
        modeloApresentacaoSilviculturaSensorDeMudaSimulado.ComandoFinalizar.Execute(null);
        await navigationController.PopAsync(modeloApresentacaoSilviculturaSensorDeMudaSimulado).WithSync();
    }
}
