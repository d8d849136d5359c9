/*
 * Builds a menu screen whose five commands each open one tool screen. The constructor wraps each
 * factory in its own command. Run, through OnRunStarting, stores the device session. A command
 * later creates a fresh presenter from its factory and pushes it on the shared navigation stack
 * with that session, which runs the tool. Run must come before any command, because until then the
 * session field is null and that null is what gets passed.
 */
using System.Windows.Input;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDoDispositivo.Dados;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos;

/// <summary>
/// Menu of up to five tools: each command opens the tool of the factory in the same position, run
/// with the session this menu was run with.
/// </summary>
public abstract class AplicativoSilvicultura<T0, T1, T2, T3, T4> : PresentationModelBase<SessaoDoDispositivo, Void>
    where T0 : PresentationModelBase<SessaoDoDispositivo, Void>
    where T1 : PresentationModelBase<SessaoDoDispositivo, Void>
    where T2 : PresentationModelBase<SessaoDoDispositivo, Void>
    where T3 : PresentationModelBase<SessaoDoDispositivo, Void>
    where T4 : PresentationModelBase<SessaoDoDispositivo, Void>
{
    /// <summary>
    /// Set only by OnRunStarting and read at each press, so a later Run changes the session that
    /// tools open with.
    /// </summary>
    private SessaoDoDispositivo? sessaoDoDispositivo;

    protected AplicativoSilvicultura(
        Bus bus,
        MessageDialog messageDialog,
        NavigationController navigationController,
        SynchronizationContext synchronizationContext,
        Factory<PresenterBase<T0, SessaoDoDispositivo, Void>> fabrica0,
        Factory<PresenterBase<T1, SessaoDoDispositivo, Void>> fabrica1,
        Factory<PresenterBase<T2, SessaoDoDispositivo, Void>> fabrica2,
        Factory<PresenterBase<T3, SessaoDoDispositivo, Void>> fabrica3,
        Factory<PresenterBase<T4, SessaoDoDispositivo, Void>> fabrica4)
    {
        NavigationController = navigationController;
        // Each lambda captures its own factory, so button 0 opens T0, button 1 opens T1 and so on.
        // With the default behaviour, a second press while a push is running is not dropped and
        // pushes again.
        BtnAplicativo0 = new SynchronizedCommand(() => AbrirAplicativo(fabrica0));
        BtnAplicativo1 = new SynchronizedCommand(() => AbrirAplicativo(fabrica1));
        BtnAplicativo2 = new SynchronizedCommand(() => AbrirAplicativo(fabrica2));
        BtnAplicativo3 = new SynchronizedCommand(() => AbrirAplicativo(fabrica3));
        BtnAplicativo4 = new SynchronizedCommand(() => AbrirAplicativo(fabrica4));
    }

    public NavigationController NavigationController { get; }

    public ICommand BtnAplicativo0 { get; }
    public ICommand BtnAplicativo1 { get; }
    public ICommand BtnAplicativo2 { get; }
    public ICommand BtnAplicativo3 { get; }
    public ICommand BtnAplicativo4 { get; }

    protected override Task OnRunStarting(SessaoDoDispositivo input)
    {
        sessaoDoDispositivo = input;
        return Task.CompletedTask;
    }

    private async Task AbrirAplicativo<T>(Factory<PresenterBase<T, SessaoDoDispositivo, Void>> fabrica)
        where T : PresentationModelBase<SessaoDoDispositivo, Void>
    {
        // Create builds a new presenter on every call, so each press stacks a fresh tool model.
        // WithSync resumes on the captured context.
        await NavigationController.PushAsync(fabrica.Create(), sessaoDoDispositivo).WithSync();
    }
}
