/*
 * Specialises the Silvicultura configuration screen model for the MarcadorDeCovas application
 * model. The same instance goes to the base constructor as the general Silvicultura model and is
 * also exposed here under its own type. The base class supplies all shared behaviour, such as
 * commands, shape maps and back navigation.
 */
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Controladores.Silvicultura.ModeloAplicacao;
using Solribex.Maquina.Controladores.Mensagens.DispositivosTrabalhandoPorAplicacao;

using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;
using Solribex.Maquina.Mensagens.ModuloCapacidade.ConfiguracaoAplicativos.Dados;

namespace Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos;

public class ModeloApresentacaoConfiguracaoSilviculturaMarcadorDeCovas : ModeloApresentacaoConfiguracaoSilvicultura
{
	public ModeloApresentacaoConfiguracaoSilviculturaMarcadorDeCovas(Bus bus, MessageDialog messageDialog, SynchronizationContext synchronizationContext, NavigationController navigationController, MonitorDispositivos monitorDispositivos, ModeloAplicacaoControladorSilviculturaMarcadorDeCovas modeloAplicacaoControladorSilviculturaMarcadorDeCovas) : base(bus, messageDialog, synchronizationContext, navigationController, monitorDispositivos, modeloAplicacaoControladorSilviculturaMarcadorDeCovas)
    {
		ModeloAplicacaoControladorSilviculturaMarcadorDeCovas = modeloAplicacaoControladorSilviculturaMarcadorDeCovas;
	}
	public ModeloAplicacaoControladorSilviculturaMarcadorDeCovas ModeloAplicacaoControladorSilviculturaMarcadorDeCovas { get; }

    /// <summary>
    /// Number 1 is unique among the sibling screens shown, so this identity separates this
    /// configuration from the others that share the Silvicultura application identity.
    /// </summary>
    protected override IdentidadeConfiguracaoAplicativo IdentidadeConfiguracaoAplicativo => new(IdentidadeAplicativo, 1);
}
