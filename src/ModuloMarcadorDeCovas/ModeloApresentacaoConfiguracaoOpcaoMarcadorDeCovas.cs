/*
 * Keeps the hole-marker configuration screen in step with the active controller: whenever the
 * application model reports a new Controlador, the total working width (the sum of all section
 * widths) and the GPS-to-sensor X/Y offsets are copied into properties that raise change
 * notifications. A save command is built in the constructor. The restart routine only acts after a
 * device monitor has been supplied through SetMonitorDispositivos. It stops the controller, polls
 * the monitor until no working device is selected, and then starts the controller again. If the
 * device is still selected after ten polls, it shows an error and ends the process.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Controladores.Mensagens.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Controladores.ModeloAplicacao;
using Solribex.Maquina.Controladores.Silvicultura.ModeloAplicacao;
using Solribex.Mathematics.Model.Dimensions;
using Length = Solribex.Mathematics.Model.Dimensions.Length;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos.ModuloMarcadorDeCovas;

public partial class ModeloApresentacaoConfiguracaoOpcaoMarcadorDeCovas : PresentationModelBase<Void, Void>
{
    private readonly Bus bus;
    private readonly MessageDialog messageDialog;
    /// <summary>
    /// Assigned only through SetMonitorDispositivos; while it is null, ReiniciarControlador returns
    /// at once without stopping the controller.
    /// </summary>
    private MonitorDispositivos monitorDispositivos;

    public ModeloApresentacaoConfiguracaoOpcaoMarcadorDeCovas(
        Bus bus,
        MessageDialog messageDialog,
        ModeloAplicacaoControladorSilviculturaMarcadorDeCovas modeloAplicacaoControladorSilviculturaMarcadorDeCovas)
    {
        this.bus = bus;
        this.messageDialog = messageDialog;
        ModeloAplicacaoControladorSilviculturaMarcadorDeCovas = modeloAplicacaoControladorSilviculturaMarcadorDeCovas;
        // The application model holds a reference to this handler from here on, so width and
        // offsets refresh on every later controller change without any explicit call.
        ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.PropertyChanged += OnModeloApresentacaoControladorPropriedadeAlterada;
        ComandoSalvar = new SynchronizedCommand(FuncaoSalvar, SynchronizationBehavior.Ignore, true);
    }

    public ICommand ComandoSalvar { get; set { SetProperty(ref field, value); } }

    public ModeloAplicacaoControladorSilviculturaMarcadorDeCovas ModeloAplicacaoControladorSilviculturaMarcadorDeCovas { get; }

    /// <summary>
    /// Recomputed from the session sections whenever the controller changes; SetProperty notifies
    /// bindings of the new value.
    /// </summary>
    public Length.Metre LarguraDoTrabalho
    {
        get => field;
        set => SetProperty(ref field, value);
    }

    public Length.Metre MetreGpsAteOSensorX
    {
        get => field;
        set => SetProperty(ref field, value);
    }
    public Length.Metre MetreGpsAteOSensorY
    {
        get => field;
        set => SetProperty(ref field, value);
    }

    public void SetMonitorDispositivos(MonitorDispositivos monitor)
    {
        monitorDispositivos = monitor;
    }

    protected override Task OnRunStarting(Void input) => Task.CompletedTask;

    protected override Task OnRunFinishing() => Task.CompletedTask;

    /// <summary>
    /// Subscribed in the constructor to the app model's change notifications.
    /// </summary>
    private void OnModeloApresentacaoControladorPropriedadeAlterada(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Changes to any other property of the application model leave the displayed values
        // untouched.
        if (e.PropertyName != nameof(ModeloAplicacaoControlador.Controlador))
            return;

        // When the controller becomes null, the last width and offsets stay on screen instead of
        // being cleared.
        if (ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.Controlador == null)
            return;

        // Two sections of 1.5 m and 2.0 m give 3.5 m; with no sections, Sum returns 0 and the
        // width shows 0 m.
        double larguraDoTrabalho = ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.Controlador.ConfiguracaoControlador.SessaoDeTrabalho.Secoes.Sum(x => x.Largura.Value);
        LarguraDoTrabalho = new Length.Metre(larguraDoTrabalho);
        // The X and Y offsets are copied directly from the session displacement, with no
        // conversion.
        MetreGpsAteOSensorX = ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.Controlador.ConfiguracaoControlador.SessaoDeTrabalho.Deslocamento.X;
        MetreGpsAteOSensorY = ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.Controlador.ConfiguracaoControlador.SessaoDeTrabalho.Deslocamento.Y;
    }

    private async Task ReiniciarControlador()
    {
        if (monitorDispositivos == null)
            return;

        // Finishing comes first; the loop below waits until the monitor shows no selected working
        // device, so the new start does not overlap the old run.
        ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.ComandoFinalizar.Execute(null);

        int cont = 0;
        // Polls every 500 ms; on the tenth unsuccessful poll, about 5 s in, it shows the error,
        // finishes this model and exits the process with code 0.
        while (monitorDispositivos.MonitorDispositivosTrabalhando.Selecionado != null)
        {
            await Task.Delay(500).NoSync();
            cont++;
            if (cont >= 10)
            {
                await messageDialog.ShowAsync("Erro trocando largura fechando aplicação", "Erro", EventLevel.Error).WithSync();
                await Finish(Void.Value).WithSync();
                Environment.Exit(0);
            }
        }

        // Reached only after the monitor reports that no working device is selected.
        ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.ComandoInicializar.Execute(null);
    }
}
