/*
 * Builds a dependency-injection container for each test from a composition root and the one static
 * session, with shortcuts to the Bus, the NavigationController and the session's device. The push
 * helpers resolve a presenter or a screen and push it on the NavigationController, passing the
 * session when the screen takes one. The stored-device helpers go through the silviculture
 * repositories on the Bus and block on their tasks. Disposing the terminal disposes the container.
 */
using System.Diagnostics;
using Microsoft.Extensions.DependencyInjection;
using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Infraestrutura.Dependency;
using Solribex.Maquina.Apresentacao;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.DispositivosControlando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.DispositivosControlando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.TiposAplicacao;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.TiposControlador;
using Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos.DependencyInversion;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDoDispositivo.Dados;
using Solribex.Mathematics.Model.Dimensions.Length;
using Solribex.Mathematics.Model.Geographic;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;
using Xunit;

namespace Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos.Tests;

/// <summary>The terminal's container for one device session, as the example builds it.</summary>
public sealed class Terminal : IDisposable
{
    /// <summary>
    /// Static and shared by every Terminal, so tests compare screens' sessions against it with
    /// Assert.Same.
    /// </summary>
    public static readonly SessaoDoDispositivo Sessao =
        new(new(new IdentidadeDispositivo("maquina-01")), new(new IdentidadeCliente("cliente-01")));

    /// <summary>
    /// A null root selects the Registration root, which most tests use.
    /// </summary>
    public Terminal(ContainerBuilder raizDeComposicao = null) =>
        Container = ServicosTerminal.Construir(raizDeComposicao ?? new ControladorModeloApresentacaoAplicativoSilviculturaRegistration(), Sessao);

    public ServiceProvider Container { get; }

    public IdentidadeDispositivo Dispositivo => Sessao.Identidade.IdentidadeDispositivo;

    /// <summary>
    /// Throws when the type is not registered instead of returning null.
    /// </summary>
    public T Obter<T>() => Container.GetRequiredService<T>();

    public Bus Bus => Obter<Bus>();

    public NavigationController Navegacao => Obter<NavigationController>();

    /// <summary>Stores the machine's controlling device with these section widths and offset.</summary>
    public DispositivoControlando<ParametroTipoAplicacaoSilvicultura> GuardarDispositivoControlando(
        IdentidadeTipoControladorSilvicultura tipo, double[] larguras, double x = 0, double y = 0)
    {
        // Finds or creates the session device's controlling device with this controller type and
        // the widths converted to metres.
        RepositorioDispositivoControlandoSilvicultura
            .ObterOuInicializar(Bus, Dispositivo, Dispositivo, tipo, larguras.Select(l => new Metre(l)).ToArray())
            .Result.TryGetValue(out var dispositivo, out _);
        // The offset is applied after the lookup, so it is set whether the device was just created
        // or already stored.
        dispositivo.Deslocamento = new PositionUtm2D(new Metre(x), new Metre(y));
        // Wait ensures the change is stored before the device is returned.
        RepositorioDispositivoControlandoSilvicultura.Alterar(Bus, Dispositivo, dispositivo).Wait();
        return dispositivo;
    }

    public DispositivoControlando<ParametroTipoAplicacaoSilvicultura> DispositivoControlandoGuardado()
    {
        // Reads the stored controlling device, passing default as the last argument.
        RepositorioDispositivoControlandoSilvicultura.Obter(Bus, Dispositivo, Dispositivo, default).Result
            .TryGetValue(out var dispositivo, out _);
        return dispositivo;
    }

    /// <summary>Pushes a screen run with the session, as the options menu does, and returns its model.</summary>
    public async Task<T> Abrir<T>() where T : PresentationModelBase<SessaoDoDispositivo, Void>
    {
        // The presenter comes from the container and is pushed with the session as its input.
        var presenter = Obter<PresenterBase<T, SessaoDoDispositivo, Void>>();
        await Navegacao.PushAsync(presenter, Sessao);
        return presenter.Model;
    }

    /// <summary>Pushes a tool screen of the given type, run with the session, and returns it.</summary>
    public async Task<ModeloApresentacaoConfiguracaoSilvicultura> Abrir(Type tela)
    {
        var ferramenta = (ModeloApresentacaoConfiguracaoSilvicultura)Container.GetRequiredService(tela);
        // A tool resolved by runtime type has no registered presenter to use, so a new
        // PresenterBase is built around it.
        await Navegacao.PushAsync(new PresenterBase<ModeloApresentacaoConfiguracaoSilvicultura, SessaoDoDispositivo, Void>(ferramenta), Sessao);
        return ferramenta;
    }

    /// <summary>Pushes a screen that takes no input and returns its model.</summary>
    public async Task<T> Mostrar<T>() where T : PresentationModelBase<Void, Void>
    {
        var presenter = Obter<PresenterBase<T, Void, Void>>();
        await Navegacao.PushAsync(presenter);
        return presenter.Model;
    }

    /// <summary>Waits for work that a command started and does not hand back.</summary>
    public static async Task Aguardar(Func<bool> condicao, int milissegundos = 5000)
    {
        // Checks the condition every 10 ms; the assertion fails the test once the time limit has
        // passed, and a condition already true returns at once.
        var relogio = Stopwatch.StartNew();
        while (!condicao())
        {
            Assert.True(relogio.ElapsedMilliseconds < milissegundos, "the condition did not come true in time");
            await Task.Delay(10);
        }
    }

    /// <summary>
    /// Disposing the container releases everything it created for this test.
    /// </summary>
    public void Dispose() => Container.Dispose();
}
