using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.DispositivosControlando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.TiposControlador;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando;
using Solribex.Mathematics.Model.Geographic;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;
using Length = Solribex.Mathematics.Model.Dimensions.Length;

namespace Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos.ModuloMarcadorDeCovas;

public partial class ModeloApresentacaoConfiguracaoOpcaoMarcadorDeCovas : PresentationModelBase<Void, Void>
{
    /// <summary>
    /// The command awaits the returned task, so a press while a save runs is dropped; a failed store
    /// is shown in a dialog and ends the process, as on the other settings screens. The controller
    /// restarts only when the width or the offset was stored.
    /// </summary>
    private async Task FuncaoSalvar()
    {
        if (ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.Identidade is null ||
            ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.Controlador is null)
            return;

        var resultado = false;
        var sessaoDeTrabalho = ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.Controlador.ConfiguracaoControlador.SessaoDeTrabalho;
        var identidadeDispositivo = ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.Identidade.IdentidadeDispositivo;
        var tipoControlador = (IdentidadeTipoControladorSilvicultura)ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.IdentidadeTipoControlador.Valor;

        // Salvar LarguraTrabalho: a gap of 1 cm or less counts as no change; a new width is split
        // evenly over the existing sections.
        if (Math.Abs(sessaoDeTrabalho.Secoes.Sum(x => x.Largura.Value) - LarguraDoTrabalho.Value) > 0.01)
        {
            var larguras = new Length.Metre[sessaoDeTrabalho.Secoes.Count];
            for (var i = 0; i < larguras.Length; i++)
                larguras[i] = LarguraDoTrabalho / sessaoDeTrabalho.Secoes.Count;

            var resultadoLargura = await RepositorioDispositivoControlandoSilvicultura.ObterOuInicializar(bus, identidadeDispositivo, identidadeDispositivo, tipoControlador, larguras).NoSync();
            if (!resultadoLargura.TryGetValue(out _, out var erroLargura))
            {
                await messageDialog.ShowAsync(erroLargura.ToString(), "Erro Trocando Secoes Fechando Aplicacao", EventLevel.Error).WithSync();
                await Finish(Void.Value).WithSync();
                Environment.Exit(0);
            }
            resultado = true;
        }

        // Salvar Deslocamento: only the offset of the stored device is replaced.
        if (sessaoDeTrabalho.Deslocamento.X != MetreGpsAteOSensorX || sessaoDeTrabalho.Deslocamento.Y != MetreGpsAteOSensorY)
        {
            var resultadoDispositivo = await RepositorioDispositivoControlandoSilvicultura.Obter(bus, identidadeDispositivo, identidadeDispositivo, tipoControlador).NoSync();
            if (resultadoDispositivo.TryGetValue(out var dispositivoControlando, out _))
            {
                dispositivoControlando.Deslocamento = new PositionUtm2D(MetreGpsAteOSensorX, MetreGpsAteOSensorY);
                var aviso = await RepositorioDispositivoControlandoSilvicultura.Alterar(bus, identidadeDispositivo, dispositivoControlando).NoSync();
                if (aviso != AvisosDispositivoControlando.Nenhum)
                {
                    await messageDialog.ShowAsync(aviso.ToString(), "Erro Trocando Deslocamento Fechando Aplicacao", EventLevel.Error).WithSync();
                    await Finish(Void.Value).WithSync();
                    Environment.Exit(0);
                }
                resultado = true;
            }
        }

        if (resultado)
            await ReiniciarControlador().NoSync();
    }
}
