/*
 * Tests the forestry tool screens and their navigation modules. Covered are starting and stopping
 * controllers from the stored device, wiring position sensors and antenna types, sending simulated
 * component statuses to the embedded machine, and saving and reloading irrigation plans with their
 * legends. Each test builds its own Terminal, seeds the store through the bus or its helpers,
 * opens a tool or shows a navigation module, and then checks one of four things. These are the
 * application model, the device monitor, the stored device, or the last status that
 * EmbarcadoSimulado received for a component. MenuTests measures processor time and is kept in its
 * own collection.
 */
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloSilvicultura.Aplicativos;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.TrabalhosPorAplicacao;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.TiposControlador;
using Solribex.Maquina.Controladores.Mensagens.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Controladores.ModeloAplicacao;
using Solribex.Maquina.Controladores.Silvicultura.ModeloAplicacao;
using Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos.InicializacaoDados;
using Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos.ModuloIrrigacaoBlocoDeValvulas;
using Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos.ModuloMarcadorDeCovas;
using Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos.ModuloSensorDeMuda;
using Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos.ModuloSensorDeMudaSimulado;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicao.Dados;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloPosicao.MarcadoresDePosicao.Dados;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloPosicao.SensoresDigitaisDePosicao.Dados;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloSimulado;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloSimulado.ModuloPosicao;
using Solribex.Maquina.Mensagens.ModuloCapacidade.TrabalhosPorAplicacao.Comandos;
using Solribex.Maquina.Mensagens.ModuloEmbarcado.Componentes.Dados;
using Solribex.Mathematics.Model.Dimensions.PlaneAngle;
using Solribex.Mathematics.Model.Dimensions.Speed;
using Solribex.Mathematics.Model.Drawing;
using Solribex.Mathematics.Model.GeoMapping;
using Solribex.Mathematics.Model.Geographic;
using Solribex.Mathematics.Model.Legends;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;
using Xunit;
using static Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloSimulado.FabricaIdentidadeComponente;

namespace Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos.Tests;

/// <summary>Tool screens and their navigation screens.</summary>
public class FerramentasTests
{
    /// <summary>
    /// A shared working status at latitude 0 and longitude 0, 4.2 km/h and heading 270. Tests
    /// derive a stopped status from it with "with { Status = false }".
    /// </summary>
    private static readonly StatusControlador Trabalhando = new(true, new PositionGeographic(0, 0), new KilometrePerHour(4.2f), new ArcDegree(270));

    /// <summary>
    /// Each row gives a tool screen, the application model it drives and the controller type it
    /// stores. The simulated seedling sensor shares the real sensor's model, and the subsoiling row
    /// uses its configuration screen as the tool.
    /// </summary>
    public static TheoryData<Type, Type, IdentidadeTipoControladorSilvicultura> Ferramentas => new()
    {
        { typeof(ModeloApresentacaoSilviculturaSensorDeMuda), typeof(ModeloAplicacaoControladorSilviculturaSensorDeMuda), IdentidadeTipoControladorSilvicultura.SensorDeMuda },
        { typeof(ModeloApresentacaoSilviculturaSensorDeMudaSimulado), typeof(ModeloAplicacaoControladorSilviculturaSensorDeMuda), IdentidadeTipoControladorSilvicultura.SensorDeMuda },
        { typeof(ModeloApresentacaoSilviculturaMarcadorDeCovas), typeof(ModeloAplicacaoControladorSilviculturaMarcadorDeCovas), IdentidadeTipoControladorSilvicultura.Livre1LinhaPdcMetros },
        { typeof(ModeloApresentacaoSilviculturaIrrigacaoBlocoDeValvulas), typeof(ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas), IdentidadeTipoControladorSilvicultura.BlocoDeValvulas },
        { typeof(ModeloApresentacaoConfiguracaoSilviculturaSubsolagem), typeof(ModeloAplicacaoControladorSilviculturaSubsolagem), IdentidadeTipoControladorSilvicultura.Subsolagem },
    };

    [Theory]
    [MemberData(nameof(Ferramentas))]
    public async Task RunningAToolStartsItsControllerFromTheStoredDeviceAndTheMonitor(Type tela, Type modelo, IdentidadeTipoControladorSilvicultura tipo)
    {
        using var terminal = new Terminal();
        // Two 1.5 m sections and an offset of (0.4, -1.2) are values that the started controller's
        // session must repeat exactly.
        terminal.GuardarDispositivoControlando(tipo, [1.5, 1.5], x: 0.4, y: -1.2);

        await terminal.Abrir(tela);

        // ServicosTerminal registers the application models as singletons, so GetService returns
        // the very instance the tool started.
        var modeloAplicacao = (ModeloAplicacaoControlador)terminal.Obter<IServiceProvider>().GetService(modelo);
        Assert.Equal(terminal.Dispositivo, modeloAplicacao.Identidade.IdentidadeDispositivo);
        // The model's controller type identity holds the enum's integer value.
        Assert.Equal((int)tipo, modeloAplicacao.IdentidadeTipoControlador.Valor);
        var sessaoDeTrabalho = modeloAplicacao.Controlador.ConfiguracaoControlador.SessaoDeTrabalho;
        Assert.Equal([1.5, 1.5], sessaoDeTrabalho.Secoes.Select(s => s.Largura.Value));
        Assert.Equal(0.4, sessaoDeTrabalho.Deslocamento.X.Value);
        Assert.Equal(-1.2, sessaoDeTrabalho.Deslocamento.Y.Value);
        var monitor = terminal.Obter<MonitorDispositivos>();
        // Starting a tool must also select the terminal's device in the monitor and add exactly
        // one working-per-application entry.
        Assert.Equal(terminal.Dispositivo, monitor.MonitorDispositivosTrabalhando.Selecionado);
        Assert.Single(monitor.MonitorDispositivosTrabalhandoPorAplicacao.DispositivosTrabalhandoPorAplicacao);
    }

    [Fact]
    public async Task BackFinalizesTheControllerStopsTheMonitorAndPopsTheTool()
    {
        using var terminal = new Terminal();
        terminal.GuardarDispositivoControlando(IdentidadeTipoControladorSilvicultura.SensorDeMuda, [1]);
        var tela = await terminal.Abrir<ModeloApresentacaoSilviculturaSensorDeMuda>();

        // FuncaoVoltar is awaited, so the controller, the monitor and the navigation stack are all
        // settled before the checks.
        await tela.FuncaoVoltar();

        Assert.Null(tela.ModeloAplicacaoControladorSilvicultura.Controlador);
        var monitor = terminal.Obter<MonitorDispositivos>();
        Assert.Null(monitor.MonitorDispositivosTrabalhando.Selecionado);
        Assert.Empty(monitor.MonitorDispositivosTrabalhandoPorAplicacao.DispositivosTrabalhandoPorAplicacao);
        Assert.DoesNotContain(tela, terminal.Navegacao.Stack);
    }

    [Fact]
    public async Task SeedlingSensorWithoutADeviceCreatesOneOfOneMetreOnTheSimulatedSensor()
    {
        using var terminal = new Terminal();
        // No device is stored first, so the tool starts without one.
        var tela = await terminal.Abrir<ModeloApresentacaoSilviculturaSensorDeMuda>();

        tela.InitializeSensorPosicao();

        // The "?." copes with the store being empty until the device is created. The wait is on
        // the component identity because the assertions read it.
        await Terminal.Aguardar(() => terminal.DispositivoControlandoGuardado()?.Secoes[0].ComponenteTeorico0.IdentidadeComponente != null);
        var dispositivo = terminal.DispositivoControlandoGuardado();
        // The created device has one 1 m section wired to the simulated seedling sensor, and Radar
        // is stored as the antenna type.
        Assert.Equal(1, Assert.Single(dispositivo.Secoes).Largura.Value);
        Assert.Equal(IdetidadeComponente(SensorDigitalDePosicaoSimulado.SensorDeMuda), dispositivo.Secoes[0].ComponenteTeorico0.IdentidadeComponente);
        Assert.Equal(TipoSensorPosicao.Radar, InicioTests.TipoAntenaGuardado(terminal));
    }

    [Fact]
    public async Task SeedlingSensorRewiresAForeignDeviceAndLeavesASimulatedOneAlone()
    {
        using var terminal = new Terminal();
        var dispositivo = terminal.GuardarDispositivoControlando(IdentidadeTipoControladorSilvicultura.SensorDeMuda, [2, 2]);
        // The device is pointed at a component identity that is not the simulated sensor, then
        // written back through the repository before the tool opens.
        dispositivo.Secoes[0].ComponenteTeorico0.IdentidadeComponente = new IdentidadeComponente("SensorReal.1");
        await Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.DispositivosControlando.RepositorioDispositivoControlandoSilvicultura.Alterar(terminal.Bus, terminal.Dispositivo, dispositivo);
        var tela = await terminal.Abrir<ModeloApresentacaoSilviculturaSensorDeMuda>();
        var simulado = IdetidadeComponente(SensorDigitalDePosicaoSimulado.SensorDeMuda);
        var embarcado = terminal.Obter<EmbarcadoSimulado>();

        tela.InitializeSensorPosicao();
        // The wait ends once section 0 names the simulated sensor. The count of 2 shows that
        // rewiring keeps the sections.
        await Terminal.Aguardar(() => terminal.DispositivoControlandoGuardado().Secoes[0].ComponenteTeorico0.IdentidadeComponente == simulado);
        Assert.Equal(2, terminal.DispositivoControlandoGuardado().Secoes.Count);
        // Rewiring must also send a status to the embedded machine for the simulated sensor.
        Assert.NotNull(embarcado.UltimoStatus(terminal.Dispositivo, simulado));

        // A second terminal with its own container gives a device that is already wired to the
        // simulated sensor.
        using var outroTerminal = new Terminal();
        var jaSimulado = outroTerminal.GuardarDispositivoControlando(IdentidadeTipoControladorSilvicultura.SensorDeMuda, [2]);
        jaSimulado.Secoes[0].ComponenteTeorico0.IdentidadeComponente = simulado;
        await Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.DispositivosControlando.RepositorioDispositivoControlandoSilvicultura.Alterar(outroTerminal.Bus, outroTerminal.Dispositivo, jaSimulado);
        var outraTela = await outroTerminal.Abrir<ModeloApresentacaoSilviculturaSensorDeMuda>();
        outraTela.InitializeSensorPosicao();
        // After the tool has its device, no status may have been sent, because an already
        // simulated device is left alone.
        await Terminal.Aguardar(() => outraTela.DispositivoControlando != null);
        Assert.Null(outroTerminal.Obter<EmbarcadoSimulado>().UltimoStatus(outroTerminal.Dispositivo, simulado));
    }

    [Theory]
    [InlineData(typeof(ModeloApresentacaoSilviculturaSensorDeMuda), TipoSensorPosicao.Radar)]
    [InlineData(typeof(ModeloApresentacaoSilviculturaSensorDeMudaSimulado), TipoSensorPosicao.BALEEIRO)]
    public async Task ASeedlingSensorWhoseAntennaTypeIsUnsetChoosesItsDefault(Type tipoTela, TipoSensorPosicao esperado)
    {
        using var terminal = new Terminal();
        // The stored app settings are read synchronously through .Result, and their warning output
        // is ignored. The antenna type is cleared and written back so that the tool must pick a
        // default.
        RepositorioDispositivoAplicativoSilvicultura.ObterOuInicializar(terminal.Bus, terminal.Dispositivo, terminal.Dispositivo).Result
            .TryGetValue(out var dispositivoAplicativo, out _);
        dispositivoAplicativo.Parametros.TipoAntena = null;
        await RepositorioDispositivoAplicativoSilvicultura.Alterar(terminal.Bus, terminal.Dispositivo, dispositivoAplicativo);
        // dynamic lets one test call InitializeSensorPosicao on either screen type given at run
        // time.
        dynamic tela = await terminal.Abrir(tipoTela);

        tela.InitializeSensorPosicao();

        await Terminal.Aguardar(() => terminal.DispositivoControlandoGuardado() != null);
        Assert.Equal(esperado, InicioTests.TipoAntenaGuardado(terminal));
    }

    [Fact]
    public async Task SimulatedSensorReplacesAnIntegratedGpsWithTheDefaultAndUsesBatelao()
    {
        using var terminal = new Terminal();
        // An integrated GPS is selected first, which the simulated sensor tool must replace with
        // BALEEIRO and wire to the Batelao component.
        await terminal.Obter<SelecaoTipoSensorPosicao>().SelecionarTipoSensorPosicao(terminal.Dispositivo, TipoSensorPosicao.GPSIntegrado);
        var tela = await terminal.Abrir<ModeloApresentacaoSilviculturaSensorDeMudaSimulado>();

        tela.InitializeSensorPosicao();

        await Terminal.Aguardar(() => terminal.DispositivoControlandoGuardado() != null);
        Assert.Equal(TipoSensorPosicao.BALEEIRO, InicioTests.TipoAntenaGuardado(terminal));
        Assert.Equal(IdetidadeComponente(SensorDigitalDePosicaoSimulado.Batelao), terminal.DispositivoControlandoGuardado().Secoes[0].ComponenteTeorico0.IdentidadeComponente);
    }

    [Fact]
    public async Task PitMarkerStoresTheManualMarkerAndKeepsTheDeviceWhenTheSimulatorRefuses()
    {
        using var terminal = new Terminal();
        // The simulator is made to refuse the manual marker, which must not stop the device from
        // being stored.
        terminal.Bus.RegisterHandler<AlterarMarcadorDePosicaoManual, AvisosComponenteSimulado>((_, _) => Task.FromResult(AvisosComponenteSimulado.Recusado));
        var tela = await terminal.Abrir<ModeloApresentacaoSilviculturaMarcadorDeCovas>();

        tela.InitializeSensorPosicao();

        await Terminal.Aguardar(() => tela.DispositivoControlando != null);
        // The antenna type is still stored as MarcadorManual, and section 0 stays unwired because
        // the simulator refused.
        Assert.Equal(TipoSensorPosicao.MarcadorManual, InicioTests.TipoAntenaGuardado(terminal));
        Assert.Null(terminal.DispositivoControlandoGuardado().Secoes[0].ComponenteTeorico0.IdentidadeComponente);
    }

    [Fact]
    public async Task PitMarkerPointsSectionZeroAtTheSimulatedMarkerWhenTheSimulatorAccepts()
    {
        using var terminal = new Terminal();
        var tela = await terminal.Abrir<ModeloApresentacaoSilviculturaMarcadorDeCovas>();

        tela.InitializeSensorPosicao();

        var marcador = IdetidadeComponente(MarcadorDePosicaoSimulado.MarcadorDePosicaoSimulado);
        // With the default handlers the simulator accepts, and section 0 must name the simulated
        // marker. The "?." covers the time before the device exists.
        await Terminal.Aguardar(() => terminal.DispositivoControlandoGuardado()?.Secoes[0].ComponenteTeorico0.IdentidadeComponente == marcador);
    }

    [Fact]
    public async Task MarkPointSendsTheControllerStatusOnlyWhenThereIsAController()
    {
        using var terminal = new Terminal();
        // The navigation module is shown without a tool, so no controller is running yet.
        var navegacao = await terminal.Mostrar<ModuloApresentacaoNavegacaoSensorDeMuda>();
        var modelo = terminal.Obter<ModeloAplicacaoControladorSilviculturaSensorDeMuda>();
        var sensor = IdetidadeComponente(SensorDigitalDePosicaoSimulado.SensorDeMuda);
        var embarcado = terminal.Obter<EmbarcadoSimulado>();
        Assert.True(modelo.ModoNavegacao);

        navegacao.ComandoMarcarPonto.Execute(null);
        // With no controller, marking a point must send no status.
        Assert.Null(embarcado.UltimoStatus(terminal.Dispositivo, sensor));

        // Storing a device and opening the tool starts a controller, and InformarStatus feeds it
        // the working status.
        terminal.GuardarDispositivoControlando(IdentidadeTipoControladorSilvicultura.SensorDeMuda, [1]);
        await terminal.Abrir<ModeloApresentacaoSilviculturaSensorDeMuda>();
        modelo.InformarStatus(Trabalhando);
        navegacao.ComandoMarcarPonto.Execute(null);

        // The sent status must be enabled and carry the machine's position and its 4.2 km/h speed.
        var status = Assert.IsType<StatusSensorDigitalDePosicao>(embarcado.UltimoStatus(terminal.Dispositivo, sensor));
        Assert.True(status.EstaHabilitado);
        Assert.Equal(Trabalhando.Posicao, status.Posicao);
        Assert.Equal(4.2f, status.Velocidade.Value);
    }

    [Fact]
    public async Task SimulatedElectronicsSendsTheThreeMetreSegmentBehindTheMachine()
    {
        using var terminal = new Terminal();
        terminal.GuardarDispositivoControlando(IdentidadeTipoControladorSilvicultura.Livre1LinhaPdcMetros, [1]);
        await terminal.Abrir<ModeloApresentacaoSilviculturaMarcadorDeCovas>();
        var navegacao = await terminal.Mostrar<ModuloApresentacaoNavegacaoMarcadorDeCovas>();
        var marcador = IdetidadeComponente(MarcadorDePosicaoSimulado.MarcadorDePosicaoSimulado);
        var modelo = terminal.Obter<ModeloAplicacaoControladorSilviculturaMarcadorDeCovas>();

        // A stopped status must keep simulated electronics from sending anything to the marker.
        modelo.InformarStatus(Trabalhando with { Status = false });
        navegacao.ComandoSimularEletronica.Execute(null);
        Assert.Null(terminal.Obter<EmbarcadoSimulado>().UltimoStatus(terminal.Dispositivo, marcador));

        // Heading 270 turned by 180 is 90 (east); on the equator 3 m east is 3 / R radians of longitude.
        modelo.InformarStatus(Trabalhando);
        navegacao.ComandoSimularEletronica.Execute(null);

        // The expected longitude is 3 / 6371000 rad, about 4.709e-7 rad or 2.698e-5 degrees,
        // checked to 12 decimal places. The final position is the machine itself.
        var status = Assert.IsType<StatusMarcadorDePosicao>(terminal.Obter<EmbarcadoSimulado>().UltimoStatus(terminal.Dispositivo, marcador));
        Assert.Equal(new PositionGeographic(0, 0), status.PosicaoFinal);
        Assert.Equal(0, status.PosicaoInicial.Latitude, 12);
        Assert.Equal(3 / 6371e3 * 180 / Math.PI, status.PosicaoInicial.Longitude, 12);
    }

    [Fact]
    public async Task ValveReportsSwitchTheirSectionsAndSectionConfigurationsAreMirrored()
    {
        using var terminal = new Terminal();
        terminal.GuardarDispositivoControlando(IdentidadeTipoControladorSilvicultura.BlocoDeValvulas, [1, 1]);
        await terminal.Abrir<ModeloApresentacaoSilviculturaIrrigacaoBlocoDeValvulas>();
        var navegacao = await terminal.Mostrar<ModuloApresentacaoNavegacaoIrrigacaoBlocoDeValvulas>();
        // The navigation receives the monitor before the controller status is fed in.
        navegacao.SetMonitorDispositivos(terminal.Obter<MonitorDispositivos>());
        var modelo = terminal.Obter<ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas>();
        modelo.InformarStatus(Trabalhando);

        // Each press switches on one simulated valve, and the real valve must follow it.
        navegacao.ComandoSimularEletronica.Execute(null);
        var primeira = navegacao.ValvulaLigadaSimulada;
        Assert.Equal(primeira, navegacao.ValvulaLigadaReal);
        // NumSecoes holds ten flags for valves 1 to 10, with only the chosen valve set.
        Assert.Equal(Enumerable.Range(1, 10).Select(v => v == primeira), navegacao.NumSecoes);

        // The second press may choose any valve, so the test reads it back instead of assuming a
        // new one.
        navegacao.ComandoSimularEletronica.Execute(null);
        var segunda = navegacao.ValvulaLigadaSimulada;
        Assert.Equal(Enumerable.Range(1, 10).Select(v => v == segunda), navegacao.NumSecoes);

        // One flag per stored section (two here); changing the model's section status must show at
        // once in the navigation.
        Assert.Equal([false, false], navegacao.StatusDasSecoes);
        modelo.StatusDasSessoes[1].Status = true;
        Assert.Equal([false, true], navegacao.StatusDasSecoes);
    }

    [Fact]
    public async Task ASavedPlanIsLoadedWithItsColourScaleWhenTheDeviceAppearsAgain()
    {
        using var terminal = new Terminal();
        terminal.GuardarDispositivoControlando(IdentidadeTipoControladorSilvicultura.BlocoDeValvulas, [1]);
        await terminal.Abrir<ModeloApresentacaoSilviculturaIrrigacaoBlocoDeValvulas>();
        var navegacao = await terminal.Mostrar<ModuloApresentacaoNavegacaoIrrigacaoBlocoDeValvulas>();
        var monitor = terminal.Obter<MonitorDispositivos>();
        navegacao.SetMonitorDispositivos(monitor);
        navegacao.ShapeMap = new ShapeMap(ShapeType.Body);
        // Three points with values 8, 2 and 14, so the colour scale runs from 2 to 14.
        navegacao.ShapeMap.Points.AddRange([new(new(-22.1, -47.1), 8), new(new(-22.2, -47.2), 2), new(new(-22.3, -47.3), 14)]);

        // The plan is saved, then the controller is finalized, which must clear the imported
        // plans, and started again to reload them.
        await navegacao.SavingShape();
        var modelo = terminal.Obter<ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas>();
        modelo.ComandoFinalizar.Execute(null);
        Assert.Empty(navegacao.ImportedPonto);
        modelo.ComandoInicializar.Execute(null);

        await Terminal.Aguardar(() => navegacao.ImportedPonto.Count == 1);
        var plano = navegacao.ImportedPonto[0];
        // The points return in order, keeping their values in Coluna1.
        Assert.Equal([8, 2, 14], plano.Pontos.Select(p => p.Coluna1));
        var legenda = Assert.IsType<LegendaCustomColorStrategy>(plano.Legenda);
        // Cor(2) is the minimum, so (2 - 2) / 12 = 0 and it takes the first colour. Cor(14) gives
        // 1 and takes the last. The expected colours have alpha 255, which Cor returns only when
        // 255 times the opacity truncates to 255.
        Assert.Equal(new Color(117, 206, 39), legenda.Cor(2));
        Assert.Equal(new Color(226, 6, 19), legenda.Cor(14));
        // The device's continuous telemetry keeps a fixed legend; the plan's colour scale does not
        // replace it.
        var dispositivo = Assert.Single(monitor.MonitorDispositivosTrabalhandoPorAplicacao.DispositivosTrabalhandoPorAplicacao);
        Assert.IsType<LegendaFixa>(dispositivo.ColecaoTelemetriaContinua.Legenda);
    }

    [Fact]
    public async Task SavingAShapeTheStoreRefusesShowsTheError()
    {
        using var terminal = new Terminal();
        terminal.GuardarDispositivoControlando(IdentidadeTipoControladorSilvicultura.BlocoDeValvulas, [1]);
        await terminal.Abrir<ModeloApresentacaoSilviculturaIrrigacaoBlocoDeValvulas>();
        var navegacao = await terminal.Mostrar<ModuloApresentacaoNavegacaoIrrigacaoBlocoDeValvulas>();
        navegacao.ShapeMap = new ShapeMap(ShapeType.Body);
        // A first save with an empty map goes through the normal handlers.
        await navegacao.SavingShape();
        // From here on, AlterarTrabalhoPorAplicacao is answered with NaoEncontrado, which the
        // second save must meet for the error to show.
        terminal.Bus.RegisterHandler<AlterarTrabalhoPorAplicacao, AvisosTrabalhoPorAplicacao>((_, _) => Task.FromResult(AvisosTrabalhoPorAplicacao.NaoEncontrado));

        await navegacao.SavingShape();

        // A refused save shows the warning's name under the title "ERRO" at Critical level.
        Assert.Equal(new MessageDialogMessage("NaoEncontrado", "ERRO", EventLevel.Critical), terminal.Obter<MessageDialog>().LastMessage);
    }

    [Fact]
    public async Task DevicesThatAppearAfterTheMonitorIsSetGetTheNavigationLegends()
    {
        using var terminal = new Terminal();
        terminal.GuardarDispositivoControlando(IdentidadeTipoControladorSilvicultura.SensorDeMuda, [1]);
        var monitor = terminal.Obter<MonitorDispositivos>();
        // The monitor is handed to the navigation before any device is working, and the tool is
        // opened only afterwards.
        terminal.Obter<ModuloApresentacaoNavegacaoSensorDeMudaSimulado>().SetMonitorDispositivos(monitor);

        await terminal.Abrir<ModeloApresentacaoSilviculturaSensorDeMudaSimulado>();

        var dispositivo = Assert.Single(monitor.MonitorDispositivosTrabalhandoPorAplicacao.DispositivosTrabalhandoPorAplicacao);
        // The alarm legend is a fixed yellow one, shared by the summary collection. Full and
        // summary telemetry get separate legend objects.
        var alarme = Assert.IsType<LegendaFixa>(dispositivo.ColecaoApontamentoAlarme.Legenda);
        Assert.Equal(Colors.Yellow, alarme.Cor);
        Assert.Same(alarme, dispositivo.ColecaoApontamentoAlarmeResumido.Legenda);
        Assert.NotSame(dispositivo.ColecaoTelemetriaContinua.Legenda, dispositivo.ColecaoTelemetriaContinuaResumida.Legenda);
    }

    [Fact]
    public async Task TheMenuHidesItselfAfterAboutSixSeconds()
    {
        using var terminal = new Terminal();
        var navegacao = terminal.Obter<ModuloApresentacaoNavegacaoMarcadorDeCovas>();

        navegacao.ExibirMenuVista = true;

        // At 4 s the menu must still show; the next wait allows up to 10 s more, which bounds the
        // hiding between 4 and 14 s.
        await Task.Delay(4000);
        Assert.True(navegacao.ExibirMenuVista);
        await Terminal.Aguardar(() => !navegacao.ExibirMenuVista, 10000);
    }
}

/// <summary>Runs alone, after the other tests, because it reads the processor time of the whole process.</summary>
[CollectionDefinition(nameof(MenuTests), DisableParallelization = true)]
[Collection(nameof(MenuTests))]
public class MenuTests
{
    [Fact]
    public async Task AMenuHiddenByHandStopsWaitingToHideItself()
    {
        using var terminal = new Terminal();
        // The four navigation types are held as dynamic so that one loop can set ExibirMenuVista
        // on each.
        var navegacoes = new dynamic[]
        {
            terminal.Obter<ModuloApresentacaoNavegacaoSensorDeMuda>(), terminal.Obter<ModuloApresentacaoNavegacaoSensorDeMudaSimulado>(),
            terminal.Obter<ModuloApresentacaoNavegacaoMarcadorDeCovas>(), terminal.Obter<ModuloApresentacaoNavegacaoIrrigacaoBlocoDeValvulas>(),
        };
        foreach (var navegacao in navegacoes)
        {
            // Each menu is shown for 300 ms, long enough to start its hide wait, and then hidden
            // by hand.
            navegacao.ExibirMenuVista = true;
            await Task.Delay(300);
            navegacao.ExibirMenuVista = false;
        }
        // A further 300 ms passes before measuring, so that the cancelled waits have time to end.
        await Task.Delay(300);

        // Processor time is read before and after 1 s of idling, with Refresh discarding the
        // cached process data. Under 500 ms means no hidden menu keeps a busy wait running.
        var processo = System.Diagnostics.Process.GetCurrentProcess();
        var antes = processo.TotalProcessorTime;
        await Task.Delay(1000);
        processo.Refresh();
        Assert.True(processo.TotalProcessorTime - antes < TimeSpan.FromMilliseconds(500), "a hidden menu still spins its wait");
    }
}
