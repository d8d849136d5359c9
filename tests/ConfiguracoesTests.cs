/*
 * Tests the settings screens that edit a tool's work width and GPS-to-sensor offset, and the
 * options screens that leave a tool. Each test makes its own Terminal, stores a controlled device
 * of three 1.2 m sections offset by (0.5, -2) and opens the screen's tool through Preparar. It
 * then works the screen through dynamic binding, setting fields and running ComandoSalvar. Finally
 * it checks the controller that the application model restarts and the device left in the store.
 * Telas links each screen name to its tool and controller type, and the theory data sets choose
 * which screens each test runs.
 */
using Microsoft.CSharp.RuntimeBinder;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.DispositivosControlando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.TiposAplicacao;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.TiposControlador;
using Solribex.Maquina.Controladores.Mensagens.ModuloControlador.DispositivosControlando;
using Solribex.Maquina.Controladores.Mensagens.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Controladores.ModeloAplicacao;
using Solribex.Maquina.Controladores.Silvicultura.ModeloAplicacao;
using Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos.ModuloIrrigacaoBlocoDeValvulas;
using Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos.ModuloMarcadorDeCovas;
using Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos.ModuloMarcadorDeCovas.Configuracao;
using Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos.ModuloSensorDeMuda;
using Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos.ModuloSensorDeMuda.Configuracao;
using Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos.ModuloSensorDeMudaSimulado;
using Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos.ModuloSensorDeMudaSimulado.Configuracao;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando;
using Solribex.Mathematics.Model.Dimensions.Length;
using Solribex.Presentation.View;
using Xunit;
using IrrigacaoConfiguracao = Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos.ModuloIrrigacaoBlocoDeValvulas.Configuracao;

namespace Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos.Tests;

/// <summary>Width and offset settings screens and the options screens.</summary>
public class ConfiguracoesTests
{
    /// <summary>Each settings screen with the tool and the controller type its fields follow.</summary>
    public static readonly Dictionary<string, (Type Tela, Type Ferramenta, IdentidadeTipoControladorSilvicultura Tipo)> Telas = new()
    {
        ["SensorDeMuda"] = (typeof(ModeloApresentacaoConfiguracaoSensorDeMuda), typeof(ModeloApresentacaoSilviculturaSensorDeMuda), IdentidadeTipoControladorSilvicultura.SensorDeMuda),
        ["SensorDeMudaSimulado"] = (typeof(ModeloApresentacaoConfiguracaoSensorDeMudaSimulado), typeof(ModeloApresentacaoSilviculturaSensorDeMudaSimulado), IdentidadeTipoControladorSilvicultura.SensorDeMuda),
        ["MarcadorDeCovas"] = (typeof(ModeloApresentacaoConfiguracaoMarcadorDeCovas), typeof(ModeloApresentacaoSilviculturaMarcadorDeCovas), IdentidadeTipoControladorSilvicultura.Livre1LinhaPdcMetros),
        ["OpcaoMarcadorDeCovas"] = (typeof(ModeloApresentacaoConfiguracaoOpcaoMarcadorDeCovas), typeof(ModeloApresentacaoSilviculturaMarcadorDeCovas), IdentidadeTipoControladorSilvicultura.Livre1LinhaPdcMetros),
        ["IrrigacaoBlocoDeValvulas"] = (typeof(IrrigacaoConfiguracao.ModeloApresentacaoConfiguracaoIrrigacaoBlocoDeValvulas), typeof(ModeloApresentacaoSilviculturaIrrigacaoBlocoDeValvulas), IdentidadeTipoControladorSilvicultura.BlocoDeValvulas),
        ["OpcaoIrrigacaoBlocoDeValvulas"] = (typeof(ModeloApresentacaoConfiguracaoOpcaoIrrigacaoBlocoDeValvulas), typeof(ModeloApresentacaoSilviculturaIrrigacaoBlocoDeValvulas), IdentidadeTipoControladorSilvicultura.BlocoDeValvulas),
    };

    /// <summary>
    /// Feeds every key of Telas, so a screen added to the table is checked by
    /// FieldsFollowTheController with no other change.
    /// </summary>
    public static TheoryData<string> TodasAsTelas => new(Telas.Keys);

    /// <summary>
    /// Only these screens are expected to split a saved width over the sections; the others in
    /// Telas are left out of that test.
    /// </summary>
    public static TheoryData<string> TelasQueSalvamLarguraEDeslocamento => new("SensorDeMuda", "SensorDeMudaSimulado", "OpcaoMarcadorDeCovas");

    /// <summary>
    /// The irrigation screen saves an offset but is not in the width list, which matches
    /// FieldsFollowTheController skipping the width check for names that start with "Irrigacao".
    /// </summary>
    public static TheoryData<string> TelasQueSalvamDeslocamento => new("SensorDeMuda", "SensorDeMudaSimulado", "OpcaoMarcadorDeCovas", "IrrigacaoBlocoDeValvulas");

    /// <summary>Creates the settings screen, then runs its tool on a stored device of 3 x 1.2 m.</summary>
    private static async Task<(dynamic Tela, ModeloAplicacaoControlador Modelo)> Preparar(Terminal terminal, string nome)
    {
        // An unknown name throws KeyNotFoundException from the dictionary indexer before any
        // terminal work is done.
        var (tipoTela, tipoFerramenta, tipo) = Telas[nome];
        // The screen is resolved before the tool opens and held as dynamic, so its fields and
        // commands bind by name at run time and a renamed member fails only when the test runs.
        var tela = (dynamic)terminal.Obter<IServiceProvider>().GetService(tipoTela);
        // The device is stored before the tool opens so that the tool's controller starts from it.
        // Three sections of 1.2 m give the 3.6 m width and the (0.5, -2) offset that the screens
        // must show.
        terminal.GuardarDispositivoControlando(tipo, [1.2, 1.2, 1.2], x: 0.5, y: -2);
        var ferramenta = await terminal.Abrir(tipoFerramenta);
        // Only some screens have SetMonitorDispositivos. On the others the dynamic call throws
        // RuntimeBinderException, which is swallowed so that one helper serves every screen.
        try { tela.SetMonitorDispositivos(terminal.Obter<MonitorDispositivos>()); }
        catch (RuntimeBinderException) { }
        // The tool's application model is returned so that callers can watch its Controller being
        // replaced after a save.
        return (tela, ferramenta.ModeloAplicacaoControladorSilvicultura);
    }

    [Theory]
    [MemberData(nameof(TodasAsTelas))]
    public async Task FieldsFollowTheController(string nome)
    {
        using var terminal = new Terminal();
        var (tela, _) = await Preparar(terminal, nome);

        // The dynamic field is cast to Metre so that Value binds statically; both offset axes must
        // equal the stored device.
        Assert.Equal(0.5, ((Metre)tela.MetreGpsAteOSensorX).Value);
        Assert.Equal(-2, ((Metre)tela.MetreGpsAteOSensorY).Value);
        // The tolerance of 9 digits is needed because 1.2 + 1.2 + 1.2 in double is
        // 3.5999999999999996, not 3.6.
        if (!nome.StartsWith("Irrigacao"))
            Assert.Equal(3.6, ((Metre)tela.LarguraDoTrabalho).Value, 9);
    }

    [Theory]
    [MemberData(nameof(TelasQueSalvamLarguraEDeslocamento))]
    public async Task SavingAWidthSplitsItOverTheSectionsAndRestartsTheController(string nome)
    {
        using var terminal = new Terminal();
        var (tela, modelo) = await Preparar(terminal, nome);
        // The old controller is kept by reference so that the wait below can tell when a new one
        // has replaced it.
        var anterior = modelo.Controlador;

        // With 6 m over the three stored sections, each section is expected to get 6 / 3 = 2 m.
        tela.LarguraDoTrabalho = new Metre(6);
        tela.ComandoSalvar.Execute(null);

        // The wait requires both a different controller and a non-null one, so it ends only on a
        // running replacement and not while the slot is empty.
        await Terminal.Aguardar(() => modelo.Controlador != anterior && modelo.Controlador != null);
        // Checks both the running session and the stored device, and confirms that the width save
        // keeps the 0.5 m X offset.
        Assert.Equal([2.0, 2.0, 2.0], modelo.Controlador.ConfiguracaoControlador.SessaoDeTrabalho.Secoes.Select(s => s.Largura.Value));
        Assert.Equal([2.0, 2.0, 2.0], terminal.DispositivoControlandoGuardado().Secoes.Select(s => s.Largura.Value));
        Assert.Equal(0.5, modelo.Controlador.ConfiguracaoControlador.SessaoDeTrabalho.Deslocamento.X.Value);
    }

    [Theory]
    [MemberData(nameof(TelasQueSalvamDeslocamento))]
    public async Task SavingAnOffsetStoresItAndRestartsTheController(string nome)
    {
        using var terminal = new Terminal();
        var (tela, modelo) = await Preparar(terminal, nome);
        var anterior = modelo.Controlador;

        // Only X is changed; Y stays at the stored -2.
        tela.MetreGpsAteOSensorX = new Metre(0.7);
        tela.ComandoSalvar.Execute(null);

        await Terminal.Aguardar(() => modelo.Controlador != anterior && modelo.Controlador != null);
        Assert.Equal(0.7, modelo.Controlador.ConfiguracaoControlador.SessaoDeTrabalho.Deslocamento.X.Value);
        Assert.Equal(0.7, terminal.DispositivoControlandoGuardado().Deslocamento.X.Value);
        // The three sections must survive an offset-only save.
        Assert.Equal(3, modelo.Controlador.ConfiguracaoControlador.SessaoDeTrabalho.Secoes.Count);
    }

    [Theory]
    [MemberData(nameof(TelasQueSalvamDeslocamento))]
    public async Task SavingWithNothingChangedStoresNothingAndKeepsTheController(string nome)
    {
        using var terminal = new Terminal();
        var (tela, modelo) = await Preparar(terminal, nome);
        var anterior = modelo.Controlador;

        tela.ComandoSalvar.Execute(null);

        // Nothing should happen here, so there is no condition to wait on. A fixed 700 ms delay
        // gives any unwanted restart time to show.
        await Task.Delay(700);
        // Same checks reference identity, so even an equal but new controller fails the test.
        Assert.Same(anterior, modelo.Controlador);
        Assert.Equal(0.5, terminal.DispositivoControlandoGuardado().Deslocamento.X.Value);
    }

    [Theory]
    [InlineData("SensorDeMudaSimulado")]
    [InlineData("OpcaoMarcadorDeCovas")]
    [InlineData("MarcadorDeCovas")]
    public async Task ASecondSaveWhileTheFirstAwaitsTheStoreIsDropped(string nome)
    {
        using var terminal = new Terminal();
        var (tela, _) = await Preparar(terminal, nome);
        var pedidos = 0;
        // Both handlers, registered after the tool has started, count each call and return tasks
        // that never complete. Together they cover the two requests a save among these three
        // screens can begin with, so the first save stays pending forever.
        terminal.Bus.RegisterHandler<ObterOuInicializarDispositivoControlando, Result<DispositivoControlando<ParametroTipoAplicacaoSilvicultura>, AvisosDispositivoControlando>>(
            (_, _) => { pedidos++; return new TaskCompletionSource<Result<DispositivoControlando<ParametroTipoAplicacaoSilvicultura>, AvisosDispositivoControlando>>().Task; });
        terminal.Bus.RegisterHandler<ConfigurarSessaoDeTrabalhoDeCovasComando, AvisosDispositivoControlando>(
            (_, _) => { pedidos++; return new TaskCompletionSource<AvisosDispositivoControlando>().Task; });

        tela.LarguraDoTrabalho = new Metre(6);
        tela.ComandoSalvar.Execute(null);
        // The second Execute runs while the first save still awaits the store.
        tela.ComandoSalvar.Execute(null);

        // Exactly one store request means the second save sent nothing.
        Assert.Equal(1, pedidos);
    }

    [Fact]
    public async Task ASeedlingSensorSaveAppliesAnEditedDistance()
    {
        using var terminal = new Terminal();
        var (tela, _) = await Preparar(terminal, "SensorDeMuda");
        var modelo = terminal.Obter<ModeloAplicacaoControladorSilviculturaSensorDeMuda>();

        // Only the editable copy of the parameters is changed; Parametros must take the new
        // distance through the save.
        modelo.ParametrosEditavel.Distancia = new Metre(0.5);
        tela.ComandoSalvar.Execute(null);

        // No assertion follows; the wait on Parametros.Distancia is the test's whole check.
        await Terminal.Aguardar(() => modelo.Parametros.Distancia == new Metre(0.5));
    }

    [Fact]
    public async Task ThePitMarkerSavePublishesTheSetUpAndRestartsOrShowsWhyNot()
    {
        using var terminal = new Terminal();
        var (tela, modelo) = await Preparar(terminal, "MarcadorDeCovas");
        var dialogo = terminal.Obter<MessageDialog>();
        var anterior = modelo.Controlador;

        // A zero width must be rejected with an error dialog, and the running controller must be
        // kept.
        tela.LarguraDoTrabalho = new Metre(0);
        tela.ComandoSalvar.Execute(null);
        await Terminal.Aguardar(() => dialogo.LastMessage != null);
        // MessageDialogMessage is compared by value, so the key, the null title and the Error
        // level must all match.
        Assert.Equal(new MessageDialogMessage("LarguraInvalida", null, EventLevel.Error), dialogo.LastMessage);
        Assert.Same(anterior, modelo.Controlador);

        // The second save uses 1.5 m over three sections, 0.5 m each, and a Y offset of 1.
        tela.LarguraDoTrabalho = new Metre(1.5);
        tela.MetreGpsAteOSensorY = new Metre(1);
        tela.ComandoSalvar.Execute(null);
        // The wait keys on an Information-level message to detect that the second save succeeded.
        await Terminal.Aguardar(() => dialogo.LastMessage.Level == EventLevel.Information);
        Assert.Equal([0.5, 0.5, 0.5], modelo.Controlador.ConfiguracaoControlador.SessaoDeTrabalho.Secoes.Select(s => s.Largura.Value));
        Assert.Equal(1, modelo.Controlador.ConfiguracaoControlador.SessaoDeTrabalho.Deslocamento.Y.Value);
    }

    [Fact]
    public async Task EachOptionsScreenLeavesItsTool()
    {
        using var terminal = new Terminal();
        // A single 1 m section is enough here, since only navigation and the controller are
        // checked.
        terminal.GuardarDispositivoControlando(IdentidadeTipoControladorSilvicultura.SensorDeMuda, [1]);

        var sensor = await terminal.Abrir<ModeloApresentacaoSilviculturaSensorDeMuda>();
        // The options screen is resolved separately from the tool, but its exit command must pop
        // the tool.
        terminal.Obter<ModeloApresentacaoOpcoesSensorDeMuda>().ComandoSairAplicacao.Execute(null);
        Assert.DoesNotContain(sensor, terminal.Navegacao.Stack);

        var simulado = await terminal.Abrir<ModeloApresentacaoSilviculturaSensorDeMudaSimulado>();
        terminal.Obter<ModeloApresentacaoOpcoesSensorDeMudaSimulado>().ComandoSairAplicacao.Execute(null);
        Assert.DoesNotContain(simulado, terminal.Navegacao.Stack);
        // For the simulated tool, leaving must also finalize the controller.
        Assert.Null(simulado.ModeloAplicacaoControladorSilvicultura.Controlador);
    }
}
