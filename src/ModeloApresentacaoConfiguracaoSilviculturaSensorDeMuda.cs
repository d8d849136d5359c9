/*
 * Specialises the Silvicultura configuration screen model for the SensorDeMuda application model.
 * The model is handed to the base constructor and also kept in a typed property here. All screen
 * behaviour, including the electronics commands and leaving the screen, comes from the base class.
 */
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Controladores.Silvicultura.ModeloAplicacao;
using Solribex.Maquina.Controladores.Mensagens.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Mensagens.ModuloCapacidade.ConfiguracaoAplicativos.Dados;

using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos;

public class ModeloApresentacaoConfiguracaoSilviculturaSensorDeMuda : ModeloApresentacaoConfiguracaoSilvicultura
{
	public ModeloApresentacaoConfiguracaoSilviculturaSensorDeMuda(Bus bus, MessageDialog messageDialog, SynchronizationContext synchronizationContext, NavigationController navigationController, MonitorDispositivos monitorDispositivos, ModeloAplicacaoControladorSilviculturaSensorDeMuda modeloAplicacaoControladorSilviculturaSensorDeMuda) : base(bus, messageDialog, synchronizationContext, navigationController, monitorDispositivos, modeloAplicacaoControladorSilviculturaSensorDeMuda)
	{
		ModeloAplicacaoControladorSilviculturaSensorDeMuda = modeloAplicacaoControladorSilviculturaSensorDeMuda;
	}
	public ModeloAplicacaoControladorSilviculturaSensorDeMuda ModeloAplicacaoControladorSilviculturaSensorDeMuda { get; }

    /// <summary>
    /// Uses number 3 with the shared Silvicultura identity. The simulated variant takes the same
    /// model type but uses 4, so this number is what tells the two apart.
    /// </summary>
    protected override IdentidadeConfiguracaoAplicativo IdentidadeConfiguracaoAplicativo => new(IdentidadeAplicativo, 3);


}
