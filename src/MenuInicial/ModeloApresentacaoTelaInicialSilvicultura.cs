using System.Windows.Input;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDoDispositivo.Dados;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos.MenuInicial;

/// <summary>
/// Start screen of the forestry app; its command opens the options menu for the device session the
/// terminal holds.
/// </summary>
public class ModeloApresentacaoTelaInicialSilvicultura : PresentationModelBase<Void, Void>
{
    private readonly NavigationController navigationController;
    private readonly SessaoDoDispositivo sessaoDoDispositivo;
    private readonly Factory<PresenterBase<ModeloApresentacaoOpcoesControladorSilvicultura, SessaoDoDispositivo, Void>> fabricaApresentacaoOpcoes;

    public ModeloApresentacaoTelaInicialSilvicultura(NavigationController navigationController,
        SessaoDoDispositivo sessaoDoDispositivo,
        Factory<PresenterBase<ModeloApresentacaoOpcoesControladorSilvicultura, SessaoDoDispositivo, Void>> fabricaApresentacaoOpcoes)
    {
        this.navigationController = navigationController;
        this.sessaoDoDispositivo = sessaoDoDispositivo;
        this.fabricaApresentacaoOpcoes = fabricaApresentacaoOpcoes;
        BtnOpcoes = new SynchronizedCommand(TaskBtnOpcoes);
    }

    public ICommand BtnOpcoes { get; }

    /// <summary>
    /// Pushes the options menu, run with the session.
    /// </summary>
    private async Task TaskBtnOpcoes()
    {
        await navigationController.PushAsync(fabricaApresentacaoOpcoes.Create(), sessaoDoDispositivo).WithSync();
    }
}
