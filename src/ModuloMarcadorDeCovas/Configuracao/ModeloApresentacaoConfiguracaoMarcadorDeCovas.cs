/*
 * Edits and saves the controller's working-session settings: the total working width and the
 * GPS-to-sensor offset on X and Y. When the application model reports a new Controlador, the three
 * values are reloaded from its session configuration, and the width is the sum of all section
 * widths. ComandoSalvar publishes them on the bus as a session command. If the result is accepted,
 * the controller is finalised, the code waits until the device monitor has no selected working
 * device, and then the controller is initialised again and the form finishes. The restart only
 * happens after SetMonitorDispositivos has supplied a monitor.
 */
namespace Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos.ModuloMarcadorDeCovas.Configuracao;

using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Input;
using Framework.Aplicacao.Messaging;
using Infraestrutura.Dependency;
using Mathematics.Model.Dimensions.Length;
using Maquina.Controladores.Mensagens.DispositivosTrabalhandoPorAplicacao;
using Maquina.Controladores.Mensagens.ModuloControlador.DispositivosControlando;
using Maquina.Controladores.ModeloAplicacao;
using Maquina.Controladores.Silvicultura.ModeloAplicacao;
using Maquina.Mensagens.ModuloControlador.DispositivosControlando;
using Presentation.View;
using Presentation.View.UseCase;

public class ModeloApresentacaoConfiguracaoMarcadorDeCovas : PresentationModelBase<Void, Void>
{
    public ModeloApresentacaoConfiguracaoMarcadorDeCovas(
        Bus bus,
        MessageDialog messageDialog,
        ModeloAplicacaoControladorSilviculturaMarcadorDeCovas modeloAplicacaoControladorSilviculturaMarcadorDeCovas)
    {
        this.bus = bus;
        this.messageDialog = messageDialog;
        ModeloAplicacaoControladorSilviculturaMarcadorDeCovas = modeloAplicacaoControladorSilviculturaMarcadorDeCovas;
        // Values load only when Controlador changes after this point. A controller that already
        // exists at construction is not read until the property is raised again.
        ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.PropertyChanged += OnModeloApresentacaoControladorPropriedadeAlterada;
        this.ComandoSalvar = new SynchronizedCommand(this.FuncaoSalvar, SynchronizationBehavior.Discard, true);
    }

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private ICommand comandoSalvar;

    public ICommand ComandoSalvar
    {
        get { return comandoSalvar; }
        set
        {
            if (Equals(comandoSalvar, value)) return;
            this.comandoSalvar = value;
            this.OnPropertyChanged(nameof(ComandoSalvar));
        }
    }

    public ModeloAplicacaoControladorSilviculturaMarcadorDeCovas ModeloAplicacaoControladorSilviculturaMarcadorDeCovas { get; }

    /// <summary>
    /// The monitor is only stored for ReiniciarControlador to poll. No event is subscribed here.
    /// </summary>
    public void SetMonitorDispositivos(MonitorDispositivos monitor)
    {
        monitorDispositivos = monitor;
    }

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private Metre larguraDoTrabalho;

    public Metre LarguraDoTrabalho
    {
        get { return larguraDoTrabalho; }
        set
        {
            // Setters compare with the Metre equality operator, so assigning an equal length
            // raises no notification.
            if (this.larguraDoTrabalho == value) return;
            this.larguraDoTrabalho = value;
            this.OnPropertyChanged(nameof(LarguraDoTrabalho));
        }
    }

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private Metre metreGpsAteOSensorX;

    public Metre MetreGpsAteOSensorX
    {
        get { return metreGpsAteOSensorX; }
        set
        {
            if (this.metreGpsAteOSensorX == value) return;
            this.metreGpsAteOSensorX = value;
            this.OnPropertyChanged(nameof(MetreGpsAteOSensorX));
        }
    }

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private Metre metreGpsAteOSensorY;

    public Metre MetreGpsAteOSensorY
    {
        get { return metreGpsAteOSensorY; }
        set
        {
            if (this.metreGpsAteOSensorY == value) return;
            this.metreGpsAteOSensorY = value;
            this.OnPropertyChanged(nameof(MetreGpsAteOSensorY));
        }
    }

    /// <summary>
    /// This stays null until SetMonitorDispositivos runs. While it is null, a save is still
    /// published but the controller restart is skipped.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)] private MonitorDispositivos monitorDispositivos;

    private readonly Bus bus;

    private readonly MessageDialog messageDialog;

    protected override Task OnRunStarting(Void input)
    {
        return Task.CompletedTask;
    }

    protected override Task OnRunFinishing()
    {
        return Task.CompletedTask;
    }

    private void OnModeloApresentacaoControladorPropriedadeAlterada(object sender, PropertyChangedEventArgs e)
    {
        // Other property changes, and a Controlador set to null, leave the edited values
        // untouched.
        if (e.PropertyName != nameof(ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.Controlador)) return;
        if (ModeloAplicacaoControladorSilviculturaMarcadorDeCovas?.Controlador == null)
        {
            return;
        }

        // For example, sections with widths 1.5 and 2.0 give 3.5 m. With no sections the width is
        // 0 m.
        var metrosLarguraTotal = ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.Controlador.ConfiguracaoControlador.SessaoDeTrabalho.Secoes.Sum(x => x.Largura.Value);
        this.LarguraDoTrabalho = new Metre(metrosLarguraTotal);
        this.MetreGpsAteOSensorX = ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.Controlador.ConfiguracaoControlador.SessaoDeTrabalho.Deslocamento.X;
        this.MetreGpsAteOSensorY = ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.Controlador.ConfiguracaoControlador.SessaoDeTrabalho.Deslocamento.Y;
    }

    /// <summary>
    /// The command awaits the returned task, so a press while a save runs is discarded. Every
    /// failure is caught here and shown.
    /// </summary>
    private async Task FuncaoSalvar()
    {
        try
        {
            // The backing fields are sent, so the values are whatever the bound setters last
            // stored.
            var resultado = await bus.Publish<ConfigurarSessaoDeTrabalhoDeCovasComando, AvisosDispositivoControlando>(new ConfigurarSessaoDeTrabalhoDeCovasComando(this.larguraDoTrabalho, metreGpsAteOSensorX,
                metreGpsAteOSensorY)).NoSync();

            // An invalid result shows the warnings as an error and keeps the form open without
            // restarting, so the user can correct the values and save again.
            if (resultado.Invalid)
            {
                await messageDialog.ShowAsync(resultado, Title, EventLevel.Error);
                return;
            }

            // The restart runs before the success dialog and Finish, so the form closes only after
            // the controller is back up or the wait below has given up.
            await this.ReiniciarControlador().NoSync();
            await messageDialog.ShowAsync(resultado, Title, EventLevel.Information);
            await this.Finish(Void.Value).NoSync();
        }
        catch (Exception e)
        {
            // Exceptions from the publish, the restart or the dialogs end here, and the form stays
            // open.
            await messageDialog.ShowAsync(e, Title, EventLevel.Error);
        }
    }

    private async Task ReiniciarControlador()
    {
        // Without a monitor there is no way to confirm the controller stopped, so neither finalise
        // nor initialise is run.
        if (monitorDispositivos == null) return;
        ModeloAplicacaoControladorSilviculturaMarcadorDeCovas?.ComandoFinalizar.Execute(null);
        var cont = 0;
        // The loop polls every 500 ms. After 10 polls, about 5 seconds, with a device still
        // selected, it reports the error and ends the process.
        while (monitorDispositivos.MonitorDispositivosTrabalhando.Selecionado != null)
        {
            await Task.Delay(500).NoSync();
            cont++;
            if (cont >= 10)
            {
                await messageDialog.ShowAsync("Erro trocando largura fechando aplicação", "Erro", EventLevel.Error).WithSync();
                await this.Finish(Void.Value).WithSync();
                // The process terminates here, so the catch in FuncaoSalvar and the initialise
                // call below are not reached on this path.
                Environment.Exit(0);
            }
        }
        // This runs only once no working device is selected, so initialise never overlaps the
        // finalise started above.
        ModeloAplicacaoControladorSilviculturaMarcadorDeCovas?.ComandoInicializar.Execute(null);
    }
}
