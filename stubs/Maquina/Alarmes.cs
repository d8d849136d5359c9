// Stand-in for the platform's alarm messages (Solribex.Maquina.Mensagens.ModuloControlador.Alarmes,
// ModuloOperacao.ApontamentosAlarme and Solribex.Dominio.Mensagens.ModuloValores): the alarm
// catalogue query, alarm names in three languages and the alarm records a working device keeps.
using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
using Solribex.Dominio.Mensagens.ModuloValores;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.TiposAplicacao;
using Solribex.Maquina.Mensagens.ModuloControlador.Alarmes.Dados;
using Solribex.Mathematics.Model.TimeDate;

namespace Solribex.Dominio.Mensagens.ModuloValores
{
    public sealed record TraducoesNome(string NomePortugues, string NomeEspanhol, string NomeIngles);
}

namespace Solribex.Maquina.Mensagens.ModuloControlador.Alarmes.Dados
{
    public sealed record IdentidadeAlarme(int Valor);

    public sealed record Alarme(IdentidadeAlarme Identidade, TraducoesNome TraducoesNome);
}

namespace Solribex.Maquina.Mensagens.ModuloControlador.Alarmes
{
    public sealed record Pagina<T>(IReadOnlyList<T> Itens);

    public enum AvisosAlarme { Nenhum, SemCatalogo }

    /// <summary>A page of the alarm catalogue of an application type.</summary>
    public sealed record ObterTodosAlarmesTipoAplicacao(IdentidadeDispositivo IdentidadeDispositivo,
        IdentidadeTipoAplicacao IdentidadeTipoAplicacao, int Inicio, int Quantidade)
        : IComando<Result<Pagina<Alarme>, AvisosAlarme>>;
}

namespace Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarme.Dados
{
    public sealed record IdentidadeApontamentoAlarme(IdentidadeAlarme IdentidadeAlarme, CoarseSolribexEpochDateTime DataHora);

    /// <summary>One occurrence of an alarm.</summary>
    public sealed record ApontamentoAlarme(IdentidadeApontamentoAlarme Identidade);
}

namespace Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarmeResumido.Dados
{
    /// <summary>An alarm occurrence kept in the summarised record.</summary>
    public sealed record ApontamentoAlarmeResumido(Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarme.Dados.IdentidadeApontamentoAlarme Identidade);
}
