/*
 * Presentation model for a menu screen that adds one thing to its AplicativoSilvicultura base: a
 * back command. The constructor passes the bus, dialog, navigation controller, synchronization
 * context and five presenter factories straight to the base. BtnVoltar wraps TaskBtnVoltar in a
 * SynchronizedCommand, and that method pops this model off the navigation controller.
 */
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Solribex.Framework.Aplicacao;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos.ModuloIrrigacaoBlocoDeValvulas;
using Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos.ModuloMarcadorDeCovas;
using Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos.ModuloSensorDeMuda;
using Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos.ModuloSensorDeMudaSimulado;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos.MenuInicial;

/// <summary>
/// The first two type arguments are the same sensor model, so fabrica0 and fabrica1 share one
/// factory type and are told apart only by their position in the base call.
/// </summary>
public class ModeloApresentacaoOpcoesControladorSilvicultura : AplicativoSilvicultura<ModeloApresentacaoSilviculturaSensorDeMuda, ModeloApresentacaoSilviculturaSensorDeMuda,
    ModeloApresentacaoSilviculturaSensorDeMudaSimulado, ModeloApresentacaoSilviculturaMarcadorDeCovas, ModeloApresentacaoSilviculturaIrrigacaoBlocoDeValvulas>
{
    private ICommand btnVoltar;

    public ModeloApresentacaoOpcoesControladorSilvicultura(
            Bus bus,
            MessageDialog messageDialog,
            NavigationController navigationController,
            SynchronizationContext synchronizatonContext,
            Factory<PresenterBase<ModeloApresentacaoSilviculturaSensorDeMuda, Maquina.Mensagens.ModuloOperacao.SessoesDoDispositivo.Dados.SessaoDoDispositivo, Void>> fabrica0,
            Factory<PresenterBase<ModeloApresentacaoSilviculturaSensorDeMuda, Maquina.Mensagens.ModuloOperacao.SessoesDoDispositivo.Dados.SessaoDoDispositivo, Void>> fabrica1
            , Factory<PresenterBase<ModeloApresentacaoSilviculturaSensorDeMudaSimulado, Maquina.Mensagens.ModuloOperacao.SessoesDoDispositivo.Dados.SessaoDoDispositivo, Void>> fabrica2,
            Factory<PresenterBase<ModeloApresentacaoSilviculturaMarcadorDeCovas, Maquina.Mensagens.ModuloOperacao.SessoesDoDispositivo.Dados.SessaoDoDispositivo, Void>> fabrica3,
            Factory<PresenterBase<ModeloApresentacaoSilviculturaIrrigacaoBlocoDeValvulas, Maquina.Mensagens.ModuloOperacao.SessoesDoDispositivo.Dados.SessaoDoDispositivo, Void>> fabrica4) 
        : base(bus, messageDialog, navigationController, synchronizatonContext, fabrica0, fabrica1, fabrica2, fabrica3, fabrica4)
    {
        // Assigning through the property raises the BtnVoltar change notification. The lambda
        // delays TaskBtnVoltar until the command actually runs.
        BtnVoltar = new SynchronizedCommand(() => TaskBtnVoltar());
    }

    public ICommand BtnVoltar
    {
        get
        {
            return btnVoltar;
        }

        set
        {
            // Assigning the same instance again returns early, so bound views get no redundant
            // notification.
            if (Equals(btnVoltar, value))
            {
                return;
            }

            btnVoltar = value;
            OnPropertyChanged("BtnVoltar");
        }
    }

    private async Task TaskBtnVoltar()
    {
        // Passes this model itself to PopAsync, so navigation acts on this screen. The pop is
        // awaited through WithSync.
        await NavigationController.PopAsync(this).WithSync();
    }
}
