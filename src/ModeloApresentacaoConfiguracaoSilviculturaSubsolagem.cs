/*
 * Specialises the Silvicultura configuration screen model for the Subsolagem application model.
 * The model goes to the base constructor as the general Silvicultura model and is also stored here
 * with its concrete type. Commands, shape maps and back navigation are inherited unchanged.
 */
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Controladores.Silvicultura.ModeloAplicacao;
using Solribex.Maquina.Controladores.Mensagens.DispositivosTrabalhandoPorAplicacao;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;

using Solribex.Maquina.Mensagens.ModuloCapacidade.ConfiguracaoAplicativos.Dados;

namespace Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos;

public class ModeloApresentacaoConfiguracaoSilviculturaSubsolagem : ModeloApresentacaoConfiguracaoSilvicultura
{
	public ModeloApresentacaoConfiguracaoSilviculturaSubsolagem(Bus bus, MessageDialog messageDialog, SynchronizationContext synchronizationContext, NavigationController navigationController, MonitorDispositivos monitorDispositivos, ModeloAplicacaoControladorSilviculturaSubsolagem modeloAplicacaoControladorSilviculturaSubsolagem) : base(bus, messageDialog, synchronizationContext, navigationController, monitorDispositivos, modeloAplicacaoControladorSilviculturaSubsolagem)
	{
		ModeloAplicacaoControladorSilviculturaSubsolagem = modeloAplicacaoControladorSilviculturaSubsolagem;
	}
	public ModeloAplicacaoControladorSilviculturaSubsolagem ModeloAplicacaoControladorSilviculturaSubsolagem { get; }

    /// <summary>
    /// Pairs the Silvicultura identity with 2, distinct from the 1, 3, 4 and 5 used by the sibling
    /// screens.
    /// </summary>
    protected override IdentidadeConfiguracaoAplicativo IdentidadeConfiguracaoAplicativo => new(IdentidadeAplicativo, 2);







}
