/*
 * Immutable ConfiguracaoTemporaria whose port name is fixed once, at construction.
 */
namespace Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos.DependencyInversion
{
	public sealed class ConfiguracaoTemporariaDefault : ConfiguracaoTemporaria
	{
		#region Constructor
		public ConfiguracaoTemporariaDefault(string porta)
		{
			// Stored as given, with no null or empty check.
			this.NomePorta = porta;
		}
		#endregion	

		public string NomePorta { get; }
	}
}
