using System.ComponentModel;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos.ModuloSensorDeMuda.Configuracao;

public partial class ModeloApresentacaoConfiguracaoRelatorioSensorDeMuda : PresentationModelBase<Void, Void>
{
    /// <summary>
    /// Follows the app model's indicators from now on and computes the shares from the current ones.
    /// Removing the handler before adding it keeps a second load from subscribing it twice.
    /// </summary>
    private void CarregarRelatorioIndicadores()
    {
        ModeloAplicacaoControladorSilviculturaSensorDeMuda.PropertyChanged -= Indicadores_PropertyChanged;
        ModeloAplicacaoControladorSilviculturaSensorDeMuda.PropertyChanged += Indicadores_PropertyChanged;
        Indicadores_PropertyChanged(ModeloAplicacaoControladorSilviculturaSensorDeMuda, new PropertyChangedEventArgs(nameof(ModeloAplicacaoControladorSilviculturaSensorDeMuda.Indicadores)));
    }
}
