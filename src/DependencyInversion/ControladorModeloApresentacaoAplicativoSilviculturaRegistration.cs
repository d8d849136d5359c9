/*
 * Builds the fixed list of presentation-model registrations for the silviculture application and
 * passes it to the ImmutableContainerBuilder base when the class is constructed. GetRegistrations
 * yields one ContainerRegistration per type, in this order: the main options, start-menu data
 * preparation, a device monitor, one group per work module, the screens, and the startup type.
 * Every type goes through CreateSingleton except AplicativoSilviculturaStartup, which uses
 * CreateTransient followed by WithAbstractions.
 */
using System.Collections.Generic;

using Solribex.Infraestrutura.Dependency;

using static Solribex.Infraestrutura.Dependency.ImmutableContainerBuilder;

namespace Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos.DependencyInversion;
/// <summary>
/// The class is sealed, so subclassing cannot extend the registration set; to add a type, add a
/// yield line in GetRegistrations.
/// </summary>
public sealed class ControladorModeloApresentacaoAplicativoSilviculturaRegistration :
        ImmutableContainerBuilder
{
    /// <summary>
    /// The constructor does nothing but hand the iterator to the base constructor, so the base
    /// decides when, and how many times, the registrations are read.
    /// </summary>
    public ControladorModeloApresentacaoAplicativoSilviculturaRegistration() : base(GetRegistrations()) { }
    /// <summary>
    /// As an iterator method, calling it runs none of the Create calls. They run one at a time, in
    /// the order written, as the base enumerates the sequence. Being static, it touches no instance
    /// state, which it must not, because it is called as the base constructor's argument.
    /// </summary>
    private static IEnumerable<ContainerRegistration> GetRegistrations()
    {
        //opcoes principais
        yield return CreateSingleton<MenuInicial.ModeloApresentacaoOpcoesControladorSilvicultura>();

        //preparação sistema menu inicial
        yield return CreateSingleton<InicializacaoDados.ComunicacaoSensorAnalogico>();
        // The analog sensor, serial port and position-sensor-type selection all belong to
        // start-menu data preparation and are registered as a block of three singletons.
        yield return CreateSingleton<InicializacaoDados.ComunicacaoPortaSerial>();
        yield return CreateSingleton<InicializacaoDados.SelecaoTipoSensorPosicao>();

        // The device monitor is outside every module group, so it is registered once and shared
        // across applications rather than per module.
        yield return CreateSingleton<Mensagens.DispositivosTrabalhandoPorAplicacao.MonitorDispositivos>();

        //registro do controle do sensor de subsolagem
        yield return CreateSingleton<ModeloApresentacaoConfiguracaoSilviculturaSubsolagem>();

        //registro do controle do sensor de muda
        yield return CreateSingleton<ModeloApresentacaoConfiguracaoSilviculturaSensorDeMuda>();
        // The sensor de muda, simulated, irrigation and marcador groups each hold eight entries:
        // one top-level configuration type from this namespace, then the module's own presentation
        // model, navigation and configuration types. The subsolagem group holds only its single
        // configuration type.
        yield return CreateSingleton<ModuloSensorDeMuda.ModeloApresentacaoSilviculturaSensorDeMuda>();
        yield return CreateSingleton<ModuloSensorDeMuda.ModuloApresentacaoNavegacaoSensorDeMuda>();
        yield return CreateSingleton<ModuloSensorDeMuda.Configuracao.ModeloApresentacaoConfiguracaoSensorDeMuda>();
        yield return CreateSingleton<ModuloSensorDeMuda.Configuracao.ModeloApresentacaoOpcoesSensorDeMuda>();
        yield return CreateSingleton<ModuloSensorDeMuda.Configuracao.ModeloApresentacaoConfiguracaoRelatorioSensorDeMuda>();
        yield return CreateSingleton<ModuloSensorDeMuda.Configuracao.ModeloApresentacaoConfiguracaoMapaSensorDeMuda>();
        yield return CreateSingleton<ModuloSensorDeMuda.Configuracao.ModeloApresentacaoConfiguracaoOperacaoSensorDeMuda>();

        //registro do controle do sensor de muda simulado
        yield return CreateSingleton<ModeloApresentacaoConfiguracaoSilviculturaSensorDeMudaSimulado>();
        // This group mirrors the real sensor group entry for entry, using Simulado-suffixed types,
        // so the two lists can be checked against each other line by line.
        yield return CreateSingleton<ModuloSensorDeMudaSimulado.ModeloApresentacaoSilviculturaSensorDeMudaSimulado>();
        yield return CreateSingleton<ModuloSensorDeMudaSimulado.ModuloApresentacaoNavegacaoSensorDeMudaSimulado>();
        yield return CreateSingleton<ModuloSensorDeMudaSimulado.Configuracao.ModeloApresentacaoConfiguracaoSensorDeMudaSimulado>();
        yield return CreateSingleton<ModuloSensorDeMudaSimulado.Configuracao.ModeloApresentacaoOpcoesSensorDeMudaSimulado>();
        yield return CreateSingleton<ModuloSensorDeMudaSimulado.Configuracao.ModeloApresentacaoConfiguracaoRelatorioSensorDeMudaSimulado>();
        yield return CreateSingleton<ModuloSensorDeMudaSimulado.Configuracao.ModeloApresentacaoConfiguracaoMapaSensorDeMudaSimulado>();
        yield return CreateSingleton<ModuloSensorDeMudaSimulado.Configuracao.ModeloApresentacaoConfiguracaoOperacaoSensorDeMudaSimulado>();

        //registro do controle da irrigacao bloco de valvulas
        yield return CreateSingleton<ModeloApresentacaoConfiguracaoSilviculturaIrrigacaoBlocoDeValvulas>();
        yield return CreateSingleton<ModuloIrrigacaoBlocoDeValvulas.ModeloApresentacaoSilviculturaIrrigacaoBlocoDeValvulas>();
        yield return CreateSingleton<ModuloIrrigacaoBlocoDeValvulas.ModuloApresentacaoNavegacaoIrrigacaoBlocoDeValvulas>();
        // In the irrigation group the option type sits directly in the module namespace, not under
        // Configuracao.
        yield return CreateSingleton<ModuloIrrigacaoBlocoDeValvulas.ModeloApresentacaoConfiguracaoOpcaoIrrigacaoBlocoDeValvulas>();
        yield return CreateSingleton<ModuloIrrigacaoBlocoDeValvulas.Configuracao.ModeloApresentacaoConfiguracaoMapaIrrigacaoBlocoDeValvulas>();
        yield return CreateSingleton<ModuloIrrigacaoBlocoDeValvulas.Configuracao.ModeloApresentacaoConfiguracaoOperacaoIrrigacaoBlocoDeValvulas>();
        yield return CreateSingleton<ModuloIrrigacaoBlocoDeValvulas.Configuracao.ModeloApresentacaoConfiguracaoRelatorioIrrigacaoBlocoDeValvulas>();
        yield return CreateSingleton<ModuloIrrigacaoBlocoDeValvulas.Configuracao.ModeloApresentacaoConfiguracaoIrrigacaoBlocoDeValvulas>();

        //registro do controle do marcador de covas
        yield return CreateSingleton<ModeloApresentacaoConfiguracaoSilviculturaMarcadorDeCovas>();
        // In the marcador group the option type is yielded before the module's presentation model,
        // unlike the irrigation group.
        yield return CreateSingleton<ModuloMarcadorDeCovas.ModeloApresentacaoConfiguracaoOpcaoMarcadorDeCovas>();
        yield return CreateSingleton<ModuloMarcadorDeCovas.ModeloApresentacaoSilviculturaMarcadorDeCovas>();
        yield return CreateSingleton<ModuloMarcadorDeCovas.ModuloApresentacaoNavegacaoMarcadorDeCovas>();
        yield return CreateSingleton<ModuloMarcadorDeCovas.Configuracao.ModeloApresentacaoConfiguracaoMapaMarcadorDeCovas>();
        yield return CreateSingleton<ModuloMarcadorDeCovas.Configuracao.ModeloApresentacaoConfiguracaoOperacaoMarcadorDeCovas>();
        yield return CreateSingleton<ModuloMarcadorDeCovas.Configuracao.ModeloApresentacaoConfiguracaoRelatorioMarcadorDeCovas>();
        yield return CreateSingleton<ModuloMarcadorDeCovas.Configuracao.ModeloApresentacaoConfiguracaoMarcadorDeCovas>();

        //telas 
        yield return CreateSingleton<MenuInicial.ModeloApresentacaoTelaInicialSilvicultura>();
        yield return CreateSingleton<MenuInicial.ModeloApresentacaoTelaSelecaoInstalacaoSilvicultura>();
        // This is the last singleton yielded. After it comes only the transient startup
        // registration, which is the one entry chained with WithAbstractions.
        yield return CreateSingleton<MenuInicial.ModeloApresentacaoTelaSelecaoDadosTrabalhoSilvicultura>();

        //outros
        yield return CreateTransient<AplicativoSilviculturaStartup>().WithAbstractions();
    }
}
