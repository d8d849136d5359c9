/*
 * Configuration screen model for a simulated variant that takes the same SensorDeMuda application
 * model type as the non-simulated screen. It passes that model to the base constructor and exposes
 * it under its own property name. Shared screen behaviour comes entirely from the Silvicultura
 * configuration base class.
 */
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Controladores.Silvicultura.ModeloAplicacao;
using Solribex.Maquina.Controladores.Mensagens.DispositivosTrabalhandoPorAplicacao;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;
using Solribex.Maquina.Mensagens.ModuloCapacidade.ConfiguracaoAplicativos.Dados;

namespace Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos;

public class ModeloApresentacaoConfiguracaoSilviculturaSensorDeMudaSimulado : ModeloApresentacaoConfiguracaoSilvicultura
{
	public ModeloApresentacaoConfiguracaoSilviculturaSensorDeMudaSimulado(Bus bus, MessageDialog messageDialog, SynchronizationContext synchronizationContext, NavigationController navigationController, MonitorDispositivos monitorDispositivos, ModeloAplicacaoControladorSilviculturaSensorDeMuda modeloAplicacaoControladorSilviculturaSensorDeMudaSimulado) : base(bus, messageDialog, synchronizationContext, navigationController, monitorDispositivos, modeloAplicacaoControladorSilviculturaSensorDeMudaSimulado)
	{
		ModeloAplicacaoControladorSilviculturaSensorDeMudaSimulado = modeloAplicacaoControladorSilviculturaSensorDeMudaSimulado;
	}
	public ModeloAplicacaoControladorSilviculturaSensorDeMuda ModeloAplicacaoControladorSilviculturaSensorDeMudaSimulado { get; }

    /// <summary>
    /// Number 4 differs from the 3 used by the non-simulated screen with the same model type. That
    /// makes it the only thing separating their configuration identities.
    /// </summary>
    protected override IdentidadeConfiguracaoAplicativo IdentidadeConfiguracaoAplicativo => new(IdentidadeAplicativo, 4);




}
