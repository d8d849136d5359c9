namespace Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos.InicializacaoDados;

/// <summary>
/// Analog sensor communication set-up of the start menu; registered in the container, nothing calls
/// it yet.
/// </summary>
public class ComunicacaoSensorAnalogico
{
}
