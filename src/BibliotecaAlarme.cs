/*
 * Holds one alarm's identity, display name and time of occurrence, with the date and time already
 * rendered as display strings. One constructor takes the name as given. The other picks the name
 * from a set of translations using the current culture at construction time. Data and Hora are
 * built only in the constructors, so setting DataOcorrencia later does not update them.
 */
using System.Runtime.CompilerServices;
using Solribex.Maquina.Mensagens.ModuloControlador.Alarmes.Dados;
using Solribex.Dominio.Mensagens.ModuloValores;
using Solribex.Mathematics.Model.TimeDate;

namespace Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos;
/// <summary>
/// Informações do Alarme;
/// </summary>
public class BibliotecaAlarme
{
   public BibliotecaAlarme(IdentidadeAlarme identidade,string nomePortugues ,CoarseSolribexEpochDateTime dataHora)
   {

        IdentidadeAlarme = identidade;
        TipoAlarme = nomePortugues;
        DataOcorrencia = dataHora;
        // Day and month are not zero-padded, so day 5 of month 3 renders as "5 / 3 / " followed by
        // the year's Value.
        Data = DataOcorrencia.Day.ToString() + " / " + DataOcorrencia.Month.ToString() + " / " + DataOcorrencia.Year.Value.ToString();
        // Minutes are zero-padded, so 9:05 becomes "9 : 05".
        Hora = DataOcorrencia.Hour.ToString() + " : "+ DataOcorrencia.Minute.ToString("00");

    }
    public BibliotecaAlarme(IdentidadeAlarme identidade, TraducoesNome traducoesNome, CoarseSolribexEpochDateTime dataHora)
    {

        IdentidadeAlarme = identidade;
        // The name is chosen once, from the culture in effect now; a later culture change leaves
        // TipoAlarme unchanged.
        TipoAlarme =CarregarCulture(traducoesNome);
        DataOcorrencia = dataHora;
        Data= DataOcorrencia.Day.ToString() + " / " + DataOcorrencia.Month.ToString() + " / " + DataOcorrencia.Year.Value.ToString();
        Hora =DataOcorrencia.Hour.ToString() + " : " + DataOcorrencia.Minute.ToString("00");
    }
    public IdentidadeAlarme IdentidadeAlarme { get; set; }
    public string TipoAlarme { get; set; }
    public CoarseSolribexEpochDateTime DataOcorrencia { get; set; }
    public string Data { get; set; }
    public string Hora { get; set; }
    private string CarregarCulture(TraducoesNome traducoesNome)
    {
        // Culture names must match exactly, so pt-PT or es-ES fall through to the English name,
        // just as en-US does.
        if (System.Globalization.CultureInfo.CurrentCulture.Name == "pt-BR")
        {
            return traducoesNome.NomePortugues.ToString();
        }
        else if (System.Globalization.CultureInfo.CurrentCulture.Name == "es-AR")
        {
            return traducoesNome.NomeEspanhol.ToString();
        }
        else if (System.Globalization.CultureInfo.CurrentCulture.Name == "en-US")
        {
            return traducoesNome.NomeIngles.ToString();
        }
        else return traducoesNome.NomeIngles.ToString();
    }


}
