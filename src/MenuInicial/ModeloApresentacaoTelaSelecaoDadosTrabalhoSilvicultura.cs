using Solribex.Presentation.View.UseCase;

namespace Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos.MenuInicial;

/// <summary>
/// Work data selection screen of the forestry module; registered beside the start screen, it has
/// no content yet.
/// </summary>
public class ModeloApresentacaoTelaSelecaoDadosTrabalhoSilvicultura : PresentationModelBase<Void, Void>
{
}
