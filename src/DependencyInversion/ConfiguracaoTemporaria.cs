/*
 * Abstraction exposing a single read-only port name, NomePorta, to its consumers.
 */
namespace Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos.DependencyInversion
{
    public interface ConfiguracaoTemporaria
    {
        string NomePorta { get; }
    }
}
