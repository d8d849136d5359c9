/*
 * Specialises the Silvicultura configuration screen model for the valve-block irrigation
 * application model. The constructor passes the model to the base, which keeps it under the
 * general Silvicultura type. It also keeps the model here with its specific type, so callers get
 * the concrete model without a cast.
 */
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Controladores.Silvicultura.ModeloAplicacao;
using Solribex.Maquina.Controladores.Mensagens.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Mensagens.ModuloCapacidade.ConfiguracaoAplicativos.Dados;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos;

public class ModeloApresentacaoConfiguracaoSilviculturaIrrigacaoBlocoDeValvulas : ModeloApresentacaoConfiguracaoSilvicultura
{
	public ModeloApresentacaoConfiguracaoSilviculturaIrrigacaoBlocoDeValvulas(Bus bus, MessageDialog messageDialog, SynchronizationContext synchronizationContext, NavigationController navigationController, MonitorDispositivos monitorDispositivos, ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas modeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas) : base(bus, messageDialog, synchronizationContext, navigationController, monitorDispositivos, modeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas)
	{
		ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas = modeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas;
	}
	public ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas { get; }

    /// <summary>
    /// Pairs the Silvicultura application identity with 5. The sibling screens shown use 1 to 4, so
    /// each subclass reports a distinct configuration identity. A new value is built on every read.
    /// </summary>
    protected override IdentidadeConfiguracaoAplicativo IdentidadeConfiguracaoAplicativo => new(IdentidadeAplicativo, 5);


}
