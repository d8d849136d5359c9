/*
 * Starts the Silvicultura application by pushing its home-screen presenter onto the navigation
 * stack. The presenter is built once from the injected factory when this object is constructed.
 * Iniciar then pushes that same instance and returns the navigation task so the caller can await
 * it.
 */
using System.Threading;
using System.Threading.Tasks;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos.MenuInicial;
using Solribex.Maquina.Apresentacao.ModeloApresentacao.GerenciarAplicativo.Aplicativos;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;

using Solribex.Mathematics.Model.GeoMapping;

namespace Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos;

public class AplicativoSilviculturaStartup:AplicativoSpreader
{

    readonly NavigationController navigationController;

    private readonly PresenterBase<ModeloApresentacaoTelaInicialSilvicultura, Void, Void> apresentacaoTelaInicialSilvicultura;
    public AplicativoSilviculturaStartup(NavigationController navigationController
        ,Factory<PresenterBase<ModeloApresentacaoTelaInicialSilvicultura, Void, Void>> fabricaApresentacaoTelaInicialSilvicultura)
    {
        this.navigationController = navigationController;
        // The factory's Create runs only here, so every call to Iniciar on this object pushes the
        // one presenter made at construction.
        this.apresentacaoTelaInicialSilvicultura=fabricaApresentacaoTelaInicialSilvicultura.Create();
    }
    public Task Iniciar(CancellationToken cancellationToken)
    {

        return navigationController.PushAsync(apresentacaoTelaInicialSilvicultura);

    }
}
