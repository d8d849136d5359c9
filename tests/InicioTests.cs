/*
 * Tests start-up: launching the start screen, the options menu's navigation and its hand-off of
 * the session, the composition roots resolving what they register, and storing the chosen
 * position-sensor type on a device. Each test builds and disposes its own Terminal, whose
 * container is built around the one static session. Screens are pushed through the container's
 * NavigationController, and the tests look at its Stack, where the last entry is the screen on
 * top. Stored device parameters are read back through the application-device repository on the
 * terminal's Bus.
 */
using Microsoft.Extensions.DependencyInjection;
using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
using Solribex.Infraestrutura.Dependency;
using Solribex.Maquina.Apresentacao.ModeloApresentacao.GerenciarAplicativo.Aplicativos;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloSilvicultura.Aplicativos;
using Solribex.Maquina.Controladores.Silvicultura.ModeloAplicacao;
using Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos.DependencyInversion;
using Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos.InicializacaoDados;
using Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos.MenuInicial;
using Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos.ModuloIrrigacaoBlocoDeValvulas;
using Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos.ModuloMarcadorDeCovas;
using Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos.ModuloSensorDeMuda;
using Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos.ModuloSensorDeMudaSimulado;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicao.Dados;
using Solribex.Presentation.View;
using Xunit;

namespace Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos.Tests;

/// <summary>Start, start screen, options menu and the composition roots.</summary>
public class InicioTests
{
    [Fact]
    public async Task IniciarPushesTheStartScreenAndASecondCallTheSamePresenter()
    {
        // A fresh Terminal per test keeps the navigation stack and stored devices from carrying
        // over between tests.
        using var terminal = new Terminal();
        var aplicativo = terminal.Obter<AplicativoSpreader>();

        await aplicativo.Iniciar(CancellationToken.None);
        // The second Iniciar still adds a stack entry, so the stack holds two entries, but both
        // are the same start-screen object rather than a new screen per call.
        await aplicativo.Iniciar(CancellationToken.None);

        Assert.Equal(2, terminal.Navegacao.Stack.Count);
        Assert.IsType<ModeloApresentacaoTelaInicialSilvicultura>(terminal.Navegacao.Stack[0]);
        Assert.Same(terminal.Navegacao.Stack[0], terminal.Navegacao.Stack[1]);
    }

    /// <summary>
    /// These names select the root in the conditional below; any name other than "Registration"
    /// builds the second root.
    /// </summary>
    public static TheoryData<string> RaizesDeComposicao => new() { "Registration", "ControladorModeloApresentacao" };

    [Theory]
    [MemberData(nameof(RaizesDeComposicao))]
    public void EachCompositionRootResolvesEveryTypeItRegisters(string nome)
    {
        // The root is used twice: once to list its registrations into a separate
        // ServiceCollection, and once inside Terminal to build the container that is queried.
        ContainerBuilder raiz = nome == "Registration"
            ? new ControladorModeloApresentacaoAplicativoSilviculturaRegistration()
            : new ControladorModeloApresentacaoAplicativoSilvicultura();
        var registros = new ServiceCollection();
        raiz.Register(registros);
        using var terminal = new Terminal(raiz);

        // Without this check an empty registration list would let the loop pass without testing
        // anything.
        Assert.NotEmpty(registros);
        // GetRequiredService throws when a service or any of its dependencies cannot be built, so
        // each registered type must resolve through its whole dependency chain.
        foreach (var registro in registros)
            Assert.NotNull(terminal.Container.GetRequiredService(registro.ServiceType));
    }

    [Fact]
    public async Task StartScreenOpensTheOptionsMenuWithTheSessionAndBackPopsIt()
    {
        using var terminal = new Terminal();
        // Mostrar pushes the start screen without input, as it takes none.
        var telaInicial = await terminal.Mostrar<ModeloApresentacaoTelaInicialSilvicultura>();

        telaInicial.BtnOpcoes.Execute(null);
        var menu = Assert.IsType<ModeloApresentacaoOpcoesControladorSilvicultura>(terminal.Navegacao.Stack[^1]);
        // The sensor app model read next is resolved from the same container, so it seeing the
        // static Sessao shows that the first menu command passed the session on.
        menu.BtnAplicativo0.Execute(null);
        Assert.Same(Terminal.Sessao, terminal.Obter<ModeloAplicacaoControladorSilviculturaSensorDeMuda>().SessaoDoDispositivo);

        // Going back pops the menu and leaves the start screen at the bottom of the stack.
        menu.BtnVoltar.Execute(null);
        Assert.DoesNotContain(menu, terminal.Navegacao.Stack);
        Assert.Same(telaInicial, terminal.Navegacao.Stack[0]);
    }

    /// <summary>
    /// Positions index the command array built in the test below; positions 0 and 1 both open the
    /// same tool type.
    /// </summary>
    public static TheoryData<int, Type> Ferramentas => new()
    {
        { 0, typeof(ModeloApresentacaoSilviculturaSensorDeMuda) },
        { 1, typeof(ModeloApresentacaoSilviculturaSensorDeMuda) },
        { 2, typeof(ModeloApresentacaoSilviculturaSensorDeMudaSimulado) },
        { 3, typeof(ModeloApresentacaoSilviculturaMarcadorDeCovas) },
        { 4, typeof(ModeloApresentacaoSilviculturaIrrigacaoBlocoDeValvulas) },
    };

    [Theory]
    [MemberData(nameof(Ferramentas))]
    public async Task EachMenuCommandPushesItsToolRunWithTheSession(int posicao, Type ferramenta)
    {
        using var terminal = new Terminal();
        var menu = await terminal.Abrir<ModeloApresentacaoOpcoesControladorSilvicultura>();
        var comandos = new[] { menu.BtnAplicativo0, menu.BtnAplicativo1, menu.BtnAplicativo2, menu.BtnAplicativo3, menu.BtnAplicativo4 };

        comandos[posicao].Execute(null);

        // The common base type is checked first so its app model can be read; the exact type is
        // then checked separately.
        var tela = Assert.IsAssignableFrom<ModeloApresentacaoConfiguracaoSilvicultura>(terminal.Navegacao.Stack[^1]);
        Assert.IsType(ferramenta, tela);
        Assert.Same(Terminal.Sessao, tela.ModeloAplicacaoControladorSilvicultura.SessaoDoDispositivo);
    }

    [Fact]
    public async Task ChoosingASensorTypeIsStoredOnTheApplicationDevice()
    {
        using var terminal = new Terminal();

        // The session's own device is used, which is the one TipoAntenaGuardado reads back.
        await terminal.Obter<SelecaoTipoSensorPosicao>().SelecionarTipoSensorPosicao(terminal.Dispositivo, TipoSensorPosicao.GPSIntegrado);

        Assert.Equal(TipoSensorPosicao.GPSIntegrado, TipoAntenaGuardado(terminal));
    }

    [Fact]
    public async Task ChoosingWithoutOverwriteKeepsAConfiguredTypeAndWithoutSaveStoresNothing()
    {
        using var terminal = new Terminal();
        var selecao = terminal.Obter<SelecaoTipoSensorPosicao>();
        // This call uses the default options and stores Radar, which the next call, told not to
        // overwrite, must leave in place.
        await selecao.SelecionarTipoSensorPosicao(terminal.Dispositivo, TipoSensorPosicao.Radar);

        await selecao.SelecionarTipoSensorPosicao(terminal.Dispositivo, TipoSensorPosicao.BALEEIRO, sobrescrever: false);
        Assert.Equal(TipoSensorPosicao.Radar, TipoAntenaGuardado(terminal));

        // A device other than the session's, with nothing stored for it, so the read below finds
        // NaoConfigurado only if salvar: false kept the choice from being stored.
        var outro = new IdentidadeDispositivo("maquina-02");
        await selecao.SelecionarTipoSensorPosicao(outro, TipoSensorPosicao.Radar, salvar: false);
        RepositorioDispositivoAplicativoSilvicultura.ObterOuInicializar(terminal.Bus, outro, outro).Result.TryGetValue(out var dispositivo, out _);
        Assert.Equal(TipoSensorPosicao.NaoConfigurado, dispositivo.Parametros.TipoAntena);
    }

    /// <summary>
    /// Reads the stored antenna type of the session's device, blocking on the repository task with
    /// Result.
    /// </summary>
    internal static TipoSensorPosicao? TipoAntenaGuardado(Terminal terminal)
    {
        RepositorioDispositivoAplicativoSilvicultura.ObterOuInicializar(terminal.Bus, terminal.Dispositivo, terminal.Dispositivo).Result
            .TryGetValue(out var dispositivo, out _);
        return dispositivo.Parametros.TipoAntena;
    }
}
