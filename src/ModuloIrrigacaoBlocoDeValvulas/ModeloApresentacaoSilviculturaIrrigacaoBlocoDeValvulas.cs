/*
 * Adds no members of its own. All state and behaviour come from the base class, which receives
 * every constructor argument unchanged.
 */
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Controladores.Mensagens.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Controladores.Silvicultura.ModeloAplicacao;
using Solribex.Presentation.View;

namespace Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos.ModuloIrrigacaoBlocoDeValvulas;

/// <summary>
/// Main screen of the valve-block irrigation tool.
/// </summary>
public class ModeloApresentacaoSilviculturaIrrigacaoBlocoDeValvulas : ModeloApresentacaoConfiguracaoSilviculturaIrrigacaoBlocoDeValvulas
{
    /// <summary>
    /// The arguments go to the base in the order received. The bus, dialog, context, navigation
    /// controller, device monitor and app model are everything this screen is given.
    /// </summary>
    public ModeloApresentacaoSilviculturaIrrigacaoBlocoDeValvulas(Bus bus, MessageDialog messageDialog, SynchronizationContext synchronizationContext, NavigationController navigationController, MonitorDispositivos monitorDispositivos, ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas modeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas) : base(bus, messageDialog, synchronizationContext, navigationController, monitorDispositivos, modeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas)
    {
    }
}
