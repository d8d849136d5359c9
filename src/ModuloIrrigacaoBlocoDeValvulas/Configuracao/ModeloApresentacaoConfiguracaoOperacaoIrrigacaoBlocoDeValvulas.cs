/*
 * Shows the GPS speed on the valve-block irrigation operation screen. The constructor listens to
 * the application model's PropertyChanged. Whenever a StatusControlador change arrives while a
 * controller exists, the handler copies the controller's speed into VelocidadeInformacaoGps and
 * clamps values below 1 to zero.
 */
using Solribex.Maquina.Controladores.Silvicultura.ModeloAplicacao;
using Solribex.Mathematics.Model.Dimensions.Length;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos.ModuloIrrigacaoBlocoDeValvulas.Configuracao
{
    public class ModeloApresentacaoConfiguracaoOperacaoIrrigacaoBlocoDeValvulas: PresentationModelBase<Void, Void>
    {
        private ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas modeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas;
        private float velocidadeInformacaoGps;
        public ModeloApresentacaoConfiguracaoOperacaoIrrigacaoBlocoDeValvulas(ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas modeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas)
        {
            ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas = modeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas;
            ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.PropertyChanged += EventoInformacaoGpsOnPropertyChanged;
        }
        public ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas
        {
            get => modeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas;
            set
            {
                if(Equals(modeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas, value))return;
                modeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas = value;
                OnPropertyChanged(nameof(ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas));
            }
        }
        public float VelocidadeInformacaoGps
        {
            get => velocidadeInformacaoGps;
            set
            {
                // This is an exact float comparison, so any change in the reading, however small,
                // raises PropertyChanged.
                if(velocidadeInformacaoGps == value) return;
                velocidadeInformacaoGps = value;
                OnPropertyChanged(nameof(VelocidadeInformacaoGps));
            }
        }

        protected override Task OnRunStarting(Void input)
        {
            return Task.CompletedTask;
        }

        protected override Task OnRunFinishing()
        {
            return Task.CompletedTask;
        }

        private void EventoInformacaoGpsOnPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // nameof yields "StatusControlador", so only changes to that property get past this
            // guard. When the controller is null, the last speed stays displayed.
            if(ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Controlador == null ||
               e.PropertyName != nameof(ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Controlador.StatusControlador)) return;

            // Readings under 1 are shown as zero: 0.6 becomes 0, while 1 stays 1 and 3.2 stays
            // 3.2.
            VelocidadeInformacaoGps = ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Controlador.StatusControlador.Velocidade.Value >= 1
                ? ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Controlador.StatusControlador.Velocidade.Value
                : 0;
        }
    }
}
