/*
 * Checks the report, map and operation screens of the four tool modules, each looked up in Modulos
 * by name. A test resolves a screen, or runs the tool through RodarFerramenta, which stores a
 * controlling device of the module's controller type and pushes the tool screen. It then feeds
 * indicators, status or alarm records through the tool's app model or the MonitorDispositivos and
 * reads the screens' properties. Screens are held as dynamic so one test body reads members by
 * name on each module's type. Tests that switch CurrentCulture restore it in a finally block.
 */
using System.Globalization;
using Solribex.Dominio.Mensagens.ModuloValores;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.TiposControlador;
using Solribex.Maquina.Controladores.Mensagens.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Controladores.Mensagens.ModuloControlador.Indicadores;
using Solribex.Maquina.Controladores.ModeloAplicacao;
using Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos.ModuloIrrigacaoBlocoDeValvulas;
using Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos.ModuloIrrigacaoBlocoDeValvulas.Configuracao;
using Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos.ModuloMarcadorDeCovas;
using Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos.ModuloMarcadorDeCovas.Configuracao;
using Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos.ModuloSensorDeMuda;
using Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos.ModuloSensorDeMuda.Configuracao;
using Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos.ModuloSensorDeMudaSimulado;
using Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos.ModuloSensorDeMudaSimulado.Configuracao;
using Solribex.Maquina.Mensagens.ModuloControlador.Alarmes;
using Solribex.Maquina.Mensagens.ModuloControlador.Alarmes.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarme.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarmeResumido.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDoDispositivo.Dados;
using Solribex.Mathematics.Model.Dimensions;
using Solribex.Mathematics.Model.Dimensions.PlaneAngle;
using Solribex.Mathematics.Model.Dimensions.Speed;
using Solribex.Mathematics.Model.Drawing;
using Solribex.Mathematics.Model.Legends;
using Solribex.Mathematics.Model.TimeDate;
using Solribex.Presentation.View;
using Xunit;

namespace Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos.Tests;

/// <summary>Reports, map and operation screens.</summary>
public class RelatoriosTests
{
    /// <summary>Each tool's report, map and operation screens.</summary>
    private static readonly Dictionary<string, (Type Ferramenta, IdentidadeTipoControladorSilvicultura Tipo, Type Relatorio, Type Mapa, Type Operacao)> Modulos = new()
    {
        ["SensorDeMuda"] = (typeof(ModeloApresentacaoSilviculturaSensorDeMuda), IdentidadeTipoControladorSilvicultura.SensorDeMuda,
            typeof(ModeloApresentacaoConfiguracaoRelatorioSensorDeMuda), typeof(ModeloApresentacaoConfiguracaoMapaSensorDeMuda), typeof(ModeloApresentacaoConfiguracaoOperacaoSensorDeMuda)),
        ["SensorDeMudaSimulado"] = (typeof(ModeloApresentacaoSilviculturaSensorDeMudaSimulado), IdentidadeTipoControladorSilvicultura.SensorDeMuda,
            typeof(ModeloApresentacaoConfiguracaoRelatorioSensorDeMudaSimulado), typeof(ModeloApresentacaoConfiguracaoMapaSensorDeMudaSimulado), typeof(ModeloApresentacaoConfiguracaoOperacaoSensorDeMudaSimulado)),
        ["MarcadorDeCovas"] = (typeof(ModeloApresentacaoSilviculturaMarcadorDeCovas), IdentidadeTipoControladorSilvicultura.Livre1LinhaPdcMetros,
            typeof(ModeloApresentacaoConfiguracaoRelatorioMarcadorDeCovas), typeof(ModeloApresentacaoConfiguracaoMapaMarcadorDeCovas), typeof(ModeloApresentacaoConfiguracaoOperacaoMarcadorDeCovas)),
        ["IrrigacaoBlocoDeValvulas"] = (typeof(ModeloApresentacaoSilviculturaIrrigacaoBlocoDeValvulas), IdentidadeTipoControladorSilvicultura.BlocoDeValvulas,
            typeof(ModeloApresentacaoConfiguracaoRelatorioIrrigacaoBlocoDeValvulas), typeof(ModeloApresentacaoConfiguracaoMapaIrrigacaoBlocoDeValvulas), typeof(ModeloApresentacaoConfiguracaoOperacaoIrrigacaoBlocoDeValvulas)),
    };

    /// <summary>
    /// Theory data runs each test once per module key.
    /// </summary>
    public static TheoryData<string> Nomes => new(Modulos.Keys);

    /// <summary>
    /// Resolves a screen by its runtime type; GetService returns null for an unregistered type, and
    /// the dynamic result lets callers use members without a cast.
    /// </summary>
    private static dynamic Tela(Terminal terminal, Type tipo) => terminal.Obter<IServiceProvider>().GetService(tipo);

    /// <summary>Runs the module's tool on a stored device and returns its app model.</summary>
    private static async Task<ModeloAplicacaoControlador> RodarFerramenta(Terminal terminal, string nome)
    {
        // One section of width 1 metre at zero offset is stored before the tool screen runs, so
        // the tool finds a controlling device of the module's type.
        terminal.GuardarDispositivoControlando(Modulos[nome].Tipo, [1]);
        // The tool screen is pushed with the session and its app model is handed back for feeding
        // indicators or status.
        return (await terminal.Abrir(Modulos[nome].Ferramenta)).ModeloAplicacaoControladorSilvicultura;
    }

    /// <summary>Sets the monitor on the report and runs it, as its view does.</summary>
    private static async Task<dynamic> AbrirRelatorio(Terminal terminal, string nome)
    {
        var relatorio = Tela(terminal, Modulos[nome].Relatorio);
        // The monitor is set before Run, in the same order the view uses.
        relatorio.SetMonitorDispositivos(terminal.Obter<MonitorDispositivos>());
        // The report takes no input, so it runs with Void.Value.
        await relatorio.Run(Void.Value);
        return relatorio;
    }

    [Theory]
    [MemberData(nameof(Nomes))]
    public async Task TheReportSharesFollowTheIndicatorsAndIgnoreSmallChanges(string nome)
    {
        using var terminal = new Terminal();
        var modelo = await RodarFerramenta(terminal, nome);
        var relatorio = await AbrirRelatorio(terminal, nome);

        // The three values add up to 50, so the shares are 30/50 = 60% worked, 10/50 = 20% stopped
        // and 10/50 = 20% in transfer.
        modelo.InformarIndicadores(new IndicadoresControlador(30, 10, 10));
        Assert.Equal(new Percent(60), relatorio.PocentagemTrabalhado);
        Assert.Equal(new Percent(20), relatorio.PocentagemParado);
        Assert.Equal(new Percent(20), relatorio.PocentagemTranslado);

        // The new values add up to 51.3, yet the total stays 50, so a change this small does not
        // update the report.
        modelo.InformarIndicadores(new IndicadoresControlador(30.5f, 10, 10.8f));
        Assert.Equal(50f, (float)relatorio.TotalPecorrido);

        // These add up to 100, so worked becomes 30/100 = 30% and transfer 60/100 = 60%, showing
        // that a larger change does update.
        modelo.InformarIndicadores(new IndicadoresControlador(30, 10, 60));
        Assert.Equal(new Percent(30), relatorio.PocentagemTrabalhado);
        Assert.Equal(new Percent(60), relatorio.PocentagemTranslado);
    }

    /// <summary>
    /// Converts a DateTime to whole seconds since the epoch; the cast to uint drops any fraction of
    /// a second.
    /// </summary>
    private static CoarseSolribexEpochDateTime Em(DateTime data) => new((uint)(data - SolribexEpochDateTime.Epoch).TotalSeconds);

    [Theory]
    [MemberData(nameof(Nomes))]
    public async Task TheAlarmListShowsKnownRecordsDetailedFirstUpToFifteen(string nome)
    {
        using var terminal = new Terminal();
        await RodarFerramenta(terminal, nome);
        // The device entry that RodarFerramenta created by storing and running the tool.
        var dispositivo = terminal.Obter<MonitorDispositivos>().MonitorDispositivosTrabalhandoPorAplicacao.DispositivosTrabalhandoPorAplicacao[0];
        // A single detailed record with id 99; the assertions below leave no place for it among
        // the fifteen entries, so it is expected to be left out.
        dispositivo.ColecaoApontamentoAlarme.Alarmes.Add(new(new(new IdentidadeAlarme(99), Em(new DateTime(2024, 3, 5, 9, 5, 0)))));
        // Ten detailed records of id 1 and ten summarised records of id 3: the list expects
        // detailed ones first and stops at fifteen, so all ten detailed and five summarised
        // entries appear.
        for (var i = 0; i < 10; i++)
        {
            dispositivo.ColecaoApontamentoAlarme.Alarmes.Add(new(new(new IdentidadeAlarme(1), Em(new DateTime(2024, 3, 5, 9, 5, 0)))));
            dispositivo.ColecaoApontamentoAlarmeResumido.Alarmes.Add(new(new(new IdentidadeAlarme(3), Em(new DateTime(2024, 3, 6, 14, 30, 0)))));
        }
        var cultura = CultureInfo.CurrentCulture;
        // pt-BR fixes both the language of the alarm names and the date and time format checked
        // below.
        CultureInfo.CurrentCulture = new CultureInfo("pt-BR");
        try
        {
            var relatorio = await AbrirRelatorio(terminal, nome);
            // The alarm list is filled after Run returns, so the test polls until it holds fifteen
            // entries.
            await Terminal.Aguardar(() => relatorio.ListaBibliotecaAlarmes.Count == 15);

            var lista = ((IEnumerable<BibliotecaAlarme>)relatorio.ListaBibliotecaAlarmes).ToList();
            Assert.All(lista.Take(10), a => Assert.Equal("Velocidade acima do limite", a.TipoAlarme));
            Assert.All(lista.Skip(10), a => Assert.Equal("Falha no GPS", a.TipoAlarme));
            // The first entry comes from a detailed record; the date is day first with spaced
            // separators, and the hour has no leading zero.
            Assert.Equal("5 / 3 / 2024", lista[0].Data);
            Assert.Equal("9 : 05", lista[0].Hora);
        }
        finally
        {
            // Restores the culture so other tests are not affected.
            CultureInfo.CurrentCulture = cultura;
        }
    }

    [Fact]
    public async Task AFailedCatalogueRequestLeavesTheAlarmListAsItWas()
    {
        using var terminal = new Terminal();
        await RodarFerramenta(terminal, "SensorDeMuda");
        terminal.Obter<MonitorDispositivos>().MonitorDispositivosTrabalhandoPorAplicacao.DispositivosTrabalhandoPorAplicacao[0]
            .ColecaoApontamentoAlarme.Alarmes.Add(new(new(new IdentidadeAlarme(2), Em(new DateTime(2024, 1, 1)))));
        // The concrete type gives access to ListaAlarmes and CarregarTodosAlarmes.
        var relatorio = (ModeloApresentacaoConfiguracaoRelatorioSensorDeMuda)await AbrirRelatorio(terminal, "SensorDeMuda");
        await Terminal.Aguardar(() => relatorio.ListaBibliotecaAlarmes.Count == 1);
        // This reference is kept so the test can check that the failed reload does not swap out
        // the collection.
        var antes = relatorio.ListaBibliotecaAlarmes;

        // Emptied so the test can see whether the reload refills it.
        relatorio.ListaAlarmes.Clear();
        // Registers a handler on the bus for the catalogue request that always answers with the
        // SemCatalogo failure.
        terminal.Bus.RegisterHandler<ObterTodosAlarmesTipoAplicacao, Framework.Aplicacao.Messaging.Result<Pagina<Alarme>, AvisosAlarme>>(
            (_, _) => Task.FromResult(Framework.Aplicacao.Messaging.Result<Pagina<Alarme>, AvisosAlarme>.Failure(AvisosAlarme.SemCatalogo)));
        await relatorio.CarregarTodosAlarmes();

        // The collection object and its single entry are unchanged, and the raw list stays empty
        // after the failure.
        Assert.Same(antes, relatorio.ListaBibliotecaAlarmes);
        Assert.Single(relatorio.ListaBibliotecaAlarmes);
        Assert.Empty(relatorio.ListaAlarmes);
    }

    /// <summary>
    /// pt-PT gets the English name, so the name is not chosen by the Portuguese language alone.
    /// </summary>
    [Theory]
    [InlineData("pt-BR", "Válvula travada")]
    [InlineData("es-AR", "Válvula trabada")]
    [InlineData("en-US", "Valve stuck")]
    [InlineData("pt-PT", "Valve stuck")]
    public void AlarmNamesFollowTheCurrentCulture(string nomeCultura, string esperado)
    {
        var cultura = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo(nomeCultura);
        try
        {
            // The translations are given in the order Portuguese, Spanish, English, matching the
            // cultures in the data above.
            var alarme = new BibliotecaAlarme(new IdentidadeAlarme(4), new TraducoesNome("Válvula travada", "Válvula trabada", "Valve stuck"), Em(new DateTime(2024, 12, 31, 23, 59, 0)));
            Assert.Equal(esperado, alarme.TipoAlarme);
        }
        finally
        {
            CultureInfo.CurrentCulture = cultura;
        }
    }

    [Theory]
    [MemberData(nameof(Nomes))]
    public async Task DevicesThatAppearAfterTheMonitorIsSetGetTheMapLegends(string nome)
    {
        using var terminal = new Terminal();
        var monitor = terminal.Obter<MonitorDispositivos>();
        // The map screen gets the monitor before any device exists; the device only appears when
        // the tool runs below.
        Tela(terminal, Modulos[nome].Mapa).SetMonitorDispositivos(monitor);

        await RodarFerramenta(terminal, nome);

        // Exactly one device entry must exist, the one the tool run created.
        var dispositivo = Assert.Single(monitor.MonitorDispositivosTrabalhandoPorAplicacao.DispositivosTrabalhandoPorAplicacao);
        Assert.Equal(Colors.Red, Assert.IsType<LegendaFixa>(dispositivo.ColecaoApontamentoAlarme.Legenda).Cor);
        Assert.Equal(Colors.Blue, Assert.IsType<LegendaFixa>(dispositivo.ColecaoTelemetriaPontual.Legenda).Cor);
        // Both intermittent collections share the same legend object.
        Assert.Same(dispositivo.ColecaoTelemetriaIntermitente.Legenda, dispositivo.ColecaoTelemetriaIntermitenteResumida.Legenda);
        Assert.NotNull(dispositivo.ColecaoTelemetriaContinuaResumida.Legenda);
    }

    [Theory]
    [MemberData(nameof(Nomes))]
    public async Task TheOperationScreenShowsTheGpsSpeedAndZeroBelowOne(string nome)
    {
        using var terminal = new Terminal();
        // The operation screen is resolved before the tool runs, so it must pick up status
        // reported afterwards.
        var operacao = Tela(terminal, Modulos[nome].Operacao);
        var modelo = await RodarFerramenta(terminal, nome);

        // A speed of 3.5 km/h is shown as it is.
        modelo.InformarStatus(new StatusControlador(true, default, new KilometrePerHour(3.5f), new ArcDegree(0)));
        Assert.Equal(3.5f, (float)operacao.VelocidadeInformacaoGps);

        modelo.InformarStatus(new StatusControlador(true, default, new KilometrePerHour(0.6f), new ArcDegree(0)));
        // 0.6 km/h is below 1, so the screen shows 0.
        Assert.Equal(0f, (float)operacao.VelocidadeInformacaoGps);
    }
}
