/*
 * Builds the dependency container for the Silvicultura presentation application by deriving from
 * ImmutableContainerBuilder and handing its base constructor a sequence holding one nested
 * ImmutableContainerBuilder. That nested builder receives 41 registrations, each made through
 * CreateSingleton. They are grouped as shared services, the SensorDeMuda module, its Simulado
 * counterpart, the BlocoDeValvulas irrigation module, the MarcadorDeCovas module and three
 * top-level screens. Both helper methods are iterators, so no registration object is created until
 * the sequences they return are enumerated.
 */
using System.Collections.Generic;

using Solribex.Infraestrutura.Dependency;
using Solribex.Maquina.Controladores.Mensagens.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos.InicializacaoDados;
using Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos.MenuInicial;
using Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos.ModuloMarcadorDeCovas;
using Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos.ModuloMarcadorDeCovas.Configuracao;
using Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos.ModuloIrrigacaoBlocoDeValvulas;
using Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos.ModuloIrrigacaoBlocoDeValvulas.Configuracao;
using Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos.ModuloSensorDeMuda;
using Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos.ModuloSensorDeMuda.Configuracao;

using Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos.ModuloSensorDeMudaSimulado;
using Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos.ModuloSensorDeMudaSimulado.Configuracao;

namespace Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos.DependencyInversion
{
	/// <summary>
	/// Declares no state or members of its own, so everything the container holds comes from the
	/// builder sequence passed to the base constructor.
	/// </summary>
	public sealed class ControladorModeloApresentacaoAplicativoSilvicultura : ImmutableContainerBuilder
	{
		/// <summary>
		/// GetBuilders must be static because instance members cannot be used inside a
		/// base-constructor call.
		/// </summary>
		public ControladorModeloApresentacaoAplicativoSilvicultura()
			: base(GetBuilders())
		{
		}

		/// <summary>
		/// Yields exactly one builder, which wraps the whole registration sequence.
		/// </summary>
		private static IEnumerable<ContainerBuilder> GetBuilders()
		{
			// The iterator from GetRegistrations is passed unmaterialized, so each enumeration of
			// it reruns the method body and creates new registration objects.
			yield return new ImmutableContainerBuilder(GetRegistrations());
		}

		private static IEnumerable<ContainerRegistration> GetRegistrations()
		{
			// Shared services used across the modules come before any module group.
			yield return ImmutableContainerBuilder.CreateSingleton<ModeloApresentacaoOpcoesControladorSilvicultura>();
			yield return ImmutableContainerBuilder.CreateSingleton<ComunicacaoSensorAnalogico>();
			yield return ImmutableContainerBuilder.CreateSingleton<ComunicacaoPortaSerial>();
			yield return ImmutableContainerBuilder.CreateSingleton<SelecaoTipoSensorPosicao>();
			yield return ImmutableContainerBuilder.CreateSingleton<MonitorDispositivos>();


			//Módulo Sensor de Muda
			yield return ImmutableContainerBuilder.CreateSingleton<ModeloApresentacaoConfiguracaoSilviculturaSubsolagem>();
			yield return ImmutableContainerBuilder.CreateSingleton<ModeloApresentacaoConfiguracaoSilviculturaSensorDeMuda>();
			// Only four registrations, this one and the main model of each other module group,
			// pass through WithAbstractions; every other type is yielded straight from
			// CreateSingleton.
			yield return ImmutableContainerBuilder.CreateSingleton<ModeloApresentacaoSilviculturaSensorDeMuda>().WithAbstractions();
			yield return ImmutableContainerBuilder.CreateSingleton<ModuloApresentacaoNavegacaoSensorDeMuda>();
			yield return ImmutableContainerBuilder.CreateSingleton<ModeloApresentacaoConfiguracaoSensorDeMuda>();
			yield return ImmutableContainerBuilder.CreateSingleton<ModeloApresentacaoOpcoesSensorDeMuda>();
			yield return ImmutableContainerBuilder.CreateSingleton<ModeloApresentacaoConfiguracaoRelatorioSensorDeMuda>();
			yield return ImmutableContainerBuilder.CreateSingleton<ModeloApresentacaoConfiguracaoMapaSensorDeMuda>();
			yield return ImmutableContainerBuilder.CreateSingleton<ModeloApresentacaoConfiguracaoOperacaoSensorDeMuda>();

			//Módulo Simulado Sensor de Muda
			yield return ImmutableContainerBuilder.CreateSingleton<ModeloApresentacaoConfiguracaoSilviculturaSensorDeMudaSimulado>();
			// Together with the line above, this group mirrors the SensorDeMuda group type for
			// type with Simulado variants, except that it has no Subsolagem counterpart.
			yield return ImmutableContainerBuilder.CreateSingleton<ModeloApresentacaoSilviculturaSensorDeMudaSimulado>().WithAbstractions();
			yield return ImmutableContainerBuilder.CreateSingleton<ModuloApresentacaoNavegacaoSensorDeMudaSimulado>();
			yield return ImmutableContainerBuilder.CreateSingleton<ModeloApresentacaoConfiguracaoSensorDeMudaSimulado>();
			yield return ImmutableContainerBuilder.CreateSingleton<ModeloApresentacaoOpcoesSensorDeMudaSimulado>();
			yield return ImmutableContainerBuilder.CreateSingleton<ModeloApresentacaoConfiguracaoRelatorioSensorDeMudaSimulado>();
			yield return ImmutableContainerBuilder.CreateSingleton<ModeloApresentacaoConfiguracaoMapaSensorDeMudaSimulado>();
			yield return ImmutableContainerBuilder.CreateSingleton<ModeloApresentacaoConfiguracaoOperacaoSensorDeMudaSimulado>();


			//Módulo Bloco de Válvulas
			yield return ImmutableContainerBuilder.CreateSingleton<ModeloApresentacaoConfiguracaoSilviculturaIrrigacaoBlocoDeValvulas>();
			// Same shape as the other module groups: a Silvicultura configuration model, then the
			// main model with WithAbstractions, then navigation and the option, map, operation,
			// report and configuration models.
			yield return ImmutableContainerBuilder.CreateSingleton<ModeloApresentacaoSilviculturaIrrigacaoBlocoDeValvulas>().WithAbstractions();
			yield return ImmutableContainerBuilder.CreateSingleton<ModuloApresentacaoNavegacaoIrrigacaoBlocoDeValvulas>();
			yield return ImmutableContainerBuilder.CreateSingleton<ModeloApresentacaoConfiguracaoOpcaoIrrigacaoBlocoDeValvulas >();
			yield return ImmutableContainerBuilder.CreateSingleton<ModeloApresentacaoConfiguracaoMapaIrrigacaoBlocoDeValvulas>();
			yield return ImmutableContainerBuilder.CreateSingleton<ModeloApresentacaoConfiguracaoOperacaoIrrigacaoBlocoDeValvulas>();
			yield return ImmutableContainerBuilder.CreateSingleton<ModeloApresentacaoConfiguracaoRelatorioIrrigacaoBlocoDeValvulas>();
			yield return ImmutableContainerBuilder.CreateSingleton<ModeloApresentacaoConfiguracaoIrrigacaoBlocoDeValvulas>();

			
			//Módulo Marcador de Covas
			yield return ImmutableContainerBuilder.CreateSingleton<ModeloApresentacaoConfiguracaoSilviculturaMarcadorDeCovas>();
			// Here the option model is yielded before the main model, the reverse of its position
			// in the irrigation group.
			yield return ImmutableContainerBuilder.CreateSingleton<ModeloApresentacaoConfiguracaoOpcaoMarcadorDeCovas>();
			yield return ImmutableContainerBuilder.CreateSingleton<ModeloApresentacaoSilviculturaMarcadorDeCovas>().WithAbstractions();
			yield return ImmutableContainerBuilder.CreateSingleton<ModuloApresentacaoNavegacaoMarcadorDeCovas>();
			yield return ImmutableContainerBuilder.CreateSingleton<ModeloApresentacaoConfiguracaoMapaMarcadorDeCovas>();
			yield return ImmutableContainerBuilder.CreateSingleton<ModeloApresentacaoConfiguracaoOperacaoMarcadorDeCovas>();
			yield return ImmutableContainerBuilder.CreateSingleton<ModeloApresentacaoConfiguracaoRelatorioMarcadorDeCovas>();
			yield return ImmutableContainerBuilder.CreateSingleton<ModeloApresentacaoConfiguracaoMarcadorDeCovas>();

			
			// Telas utilizadas dentro do Módulo Silvicultura
			yield return ImmutableContainerBuilder.CreateSingleton<ModeloApresentacaoTelaInicialSilvicultura>();
			// These screens, with the one on the line above, close the sequence; anything yielded
			// after them still goes into the same single nested builder.
			yield return ImmutableContainerBuilder.CreateSingleton<ModeloApresentacaoTelaSelecaoInstalacaoSilvicultura>();
			yield return ImmutableContainerBuilder.CreateSingleton<ModeloApresentacaoTelaSelecaoDadosTrabalhoSilvicultura>();

		}
	}
}
