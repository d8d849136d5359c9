namespace Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos.InicializacaoDados;

/// <summary>
/// Serial port communication set-up of the start menu; registered in the container, nothing calls
/// it yet.
/// </summary>
public class ComunicacaoPortaSerial
{
}
