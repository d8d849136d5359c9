/*
 * Saves the valve-block irrigation settings screen. It compares the edited GPS-to-sensor offset
 * with the running controller's work session, loads the stored controlling device through the bus,
 * replaces its offset, stores it and then restarts the controller.
 */
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.DispositivosControlando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.TiposControlador;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando;
using Solribex.Mathematics.Model.Geographic;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos.ModuloIrrigacaoBlocoDeValvulas.Configuracao
{
    public partial class ModeloApresentacaoConfiguracaoIrrigacaoBlocoDeValvulas : PresentationModelBase<Void, Void>
    {
        /// <summary>
        /// This screen edits only the GPS-to-sensor offset: a changed offset is stored and the
        /// controller restarted; a failed store is shown in a dialog and ends the process, as on the
        /// other settings screens.
        /// </summary>
        private async Task FuncaoSalvar()
        {
            // Without an identity or a running controller there is nothing to compare or store, so
            // the save ends silently.
            if(ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Identidade == null ||
               ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Controlador == null) return;

            var deslocamento = ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Controlador.ConfiguracaoControlador.SessaoDeTrabalho.Deslocamento;
            // Both axes are compared exactly. For example, a running offset of (0, 1.5) with
            // edited X 0 and Y 1.5 stores nothing and skips the restart, while any difference on
            // either axis goes on.
            if(deslocamento.X == MetreGpsAteOSensorX && deslocamento.Y == MetreGpsAteOSensorY) return;

            var identidadeDispositivo = ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.Identidade.IdentidadeDispositivo;
            // The controller type comes from the app model's type identity, cast to the forestry
            // type. If no device is found, the save ends with nothing stored and no restart.
            var resultadoDispositivo = await RepositorioDispositivoControlandoSilvicultura.Obter(bus, identidadeDispositivo, identidadeDispositivo,
                (IdentidadeTipoControladorSilvicultura)ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas.IdentidadeTipoControlador.Valor).NoSync();
            if(!resultadoDispositivo.TryGetValue(out var dispositivoControlando, out _)) return;

            dispositivoControlando.Deslocamento = new PositionUtm2D(MetreGpsAteOSensorX, MetreGpsAteOSensorY);
            var aviso = await RepositorioDispositivoControlandoSilvicultura.Alterar(bus, identidadeDispositivo, dispositivoControlando).NoSync();
            if(aviso != AvisosDispositivoControlando.Nenhum)
            {
                await messageDialog.ShowAsync(aviso.ToString(), "Erro Trocando Deslocamento Fechando Aplicacao", EventLevel.Error, MessageDialogResult.Ok).WithSync();
                await Finish(Void.Value).WithSync();
                // Finish runs first, so the screen's end steps happen before the process exits
                // with code 0.
                Environment.Exit(0);
            }

            // Reached only when the new offset was stored without a warning.
            await ReiniciarControlador().NoSync();
        }
    }
}
