// Stand-in for the platform's job messages (Solribex.Maquina.Cadastro and Solribex.Maquina.Mensagens):
// the job per application with its serialized plan, the drawn plan's points, and the repository and
// queries that store, serialize and read them through the machine store.
using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos.Dados;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.TrabalhosPorAplicacao;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Trabalhos.Dados;
using Solribex.Maquina.Mensagens.ModuloCapacidade.TrabalhosPorAplicacao.Comandos;
using Solribex.Mathematics.Model.Drawing;
using Solribex.Mathematics.Model.GeoMapping;
using Solribex.Mathematics.Model.TimeDate;

namespace Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos.Dados
{
    public sealed record PontoShape(double Latitude, double Longitude, double Coluna1);

    /// <summary>A layer of points on the map, each with the value planned there.</summary>
    public sealed class InformacaoShapePonto
    {
        public List<PontoShape> Pontos { get; set; } = new();

        public bool Visivel { get; set; }

        [System.Text.Json.Serialization.JsonIgnore]
        public LegendWithPaint Legenda { get; set; }
    }

    public sealed class InformacaoShapeLinha { }

    public sealed class InformacaoShapePoligono { }

    public static class ShapeMapExtensions
    {
        public static InformacaoShapePonto ToInformacaoShapePonto(this ShapeMap shapeMap) => new()
        {
            Pontos = shapeMap.Points.Select(p => new PontoShape(p.Position.Latitude, p.Position.Longitude, p.Value)).ToList()
        };
    }
}

namespace Solribex.Maquina.Mensagens.ModuloCapacidade.Trabalhos.Dados
{
    /// <summary>Information kept in its serialized (JSON) form.</summary>
    public sealed record InformacaoSerializada(string Json);

    public enum AvisosInformacaoTrabalho { Nenhum, InformacaoInvalida }
}

namespace Solribex.Maquina.Mensagens.ModuloCapacidade.Trabalhos.Consultas
{
    public sealed record ObterInformacaoSerializada<T>(IdentidadeDispositivo IdentidadeDispositivo, T Informacao)
        : IComando<Result<InformacaoSerializada, AvisosInformacaoTrabalho>>;

    public sealed record ObterInformacaoTrabalho<T>(IdentidadeDispositivo IdentidadeDispositivo, InformacaoSerializada Informacao)
        : IComando<Result<T, AvisosInformacaoTrabalho>>;
}

namespace Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Sensores
{
    public sealed class MetasSensorSilvicultura { }
}

namespace Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Alarmes
{
    public sealed class MetasAlarmeSilvicultura { }
}

namespace Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.Indicadores
{
    public sealed class MetasIndicadorSilvicultura { }
}

namespace Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.TrabalhosPorAplicacao
{
    public sealed record IdentidadeTrabalho(IdentidadeDispositivo IdentidadeDispositivo);

    public sealed class IdentidadeTrabalhoPorAplicacao(IdentidadeTrabalho identidadeTrabalho, int aplicacao)
    {
        public IdentidadeTrabalho IdentidadeTrabalho { get; } = identidadeTrabalho;

        public int Aplicacao { get; } = aplicacao;

        public IdentidadeTrabalhoPorAplicacao Clone() => new(IdentidadeTrabalho, Aplicacao);

        public override bool Equals(object obj) =>
            obj is IdentidadeTrabalhoPorAplicacao outra && outra.IdentidadeTrabalho == IdentidadeTrabalho && outra.Aplicacao == Aplicacao;

        public override int GetHashCode() => HashCode.Combine(IdentidadeTrabalho, Aplicacao);
    }

    public sealed class InformacaoExecucao
    {
        public InformacaoExecucao Clone() => (InformacaoExecucao)MemberwiseClone();
    }

    public enum AvisosTrabalhoPorAplicacao { Nenhum, NaoEncontrado }

    /// <summary>The stored form of a job per application, whatever its goal types.</summary>
    public abstract class TrabalhoPorAplicacao(IdentidadeTrabalhoPorAplicacao identidade, IdentidadeCliente cliente,
        InformacaoSerializada informacaoPlanejamento)
    {
        public IdentidadeTrabalhoPorAplicacao Identidade { get; } = identidade;

        public IdentidadeCliente IdentidadeCliente { get; } = cliente;

        public InformacaoSerializada InformacaoPlanejamento { get; } = informacaoPlanejamento;
    }

    /// <summary>A job of one application: its plan, execution, dates, goals and summaries.</summary>
    public sealed class TrabalhoPorAplicacao<TMetaSensor, TMetaAlarme, TMetaIndicador>(
        IdentidadeTrabalhoPorAplicacao identidade, IdentidadeCliente cliente, InformacaoSerializada informacaoPlanejamento,
        InformacaoExecucao informacaoExecucao, SolribexEpochDateTime? dataInicio, SolribexEpochDateTime? dataFim,
        TMetaSensor metaSensor, TMetaAlarme metaAlarme, TMetaIndicador metaIndicador,
        TMetaSensor resumoSensor, TMetaAlarme resumoAlarme, TMetaIndicador resumoIndicador)
        : TrabalhoPorAplicacao(identidade, cliente, informacaoPlanejamento)
    {
        public InformacaoExecucao InformacaoExecucao { get; } = informacaoExecucao;
        public SolribexEpochDateTime? DataInicio { get; } = dataInicio;
        public SolribexEpochDateTime? DataFim { get; } = dataFim;
        public TMetaSensor MetaSensor { get; } = metaSensor;
        public TMetaAlarme MetaAlarme { get; } = metaAlarme;
        public TMetaIndicador MetaIndicador { get; } = metaIndicador;
        public TMetaSensor ResumoSensor { get; } = resumoSensor;
        public TMetaAlarme ResumoAlarme { get; } = resumoAlarme;
        public TMetaIndicador ResumoIndicador { get; } = resumoIndicador;

        public TrabalhoPorAplicacao CriarTrabalhoPorAplicacao() => this;
    }

    public sealed record ObterTrabalhoPorAplicacao(IdentidadeDispositivo IdentidadeDispositivo, IdentidadeTrabalhoPorAplicacao Identidade)
        : IComando<Result<TrabalhoPorAplicacao, AvisosTrabalhoPorAplicacao>>;

    public static class RepositorioTrabalhoPorAplicacao
    {
        public static async Task<Result<TrabalhoPorAplicacao<TS, TA, TI>, AvisosTrabalhoPorAplicacao>> Obter<TS, TA, TI>(
            Bus bus, IdentidadeDispositivo dispositivo, IdentidadeTrabalhoPorAplicacao identidade)
        {
            var resultado = await bus.Send(new ObterTrabalhoPorAplicacao(dispositivo, identidade));
            return resultado.TryGetValue(out var trabalho, out var avisos)
                ? trabalho is TrabalhoPorAplicacao<TS, TA, TI> tipado
                    ? Result<TrabalhoPorAplicacao<TS, TA, TI>, AvisosTrabalhoPorAplicacao>.Success(tipado)
                    : Result<TrabalhoPorAplicacao<TS, TA, TI>, AvisosTrabalhoPorAplicacao>.Failure(AvisosTrabalhoPorAplicacao.NaoEncontrado)
                : Result<TrabalhoPorAplicacao<TS, TA, TI>, AvisosTrabalhoPorAplicacao>.Failure(avisos);
        }

        /// <summary>Reads the job, or stores an empty one started now when there is none.</summary>
        public static async Task<Result<TrabalhoPorAplicacao<TS, TA, TI>, AvisosTrabalhoPorAplicacao>> ObterOuInicializar<TS, TA, TI>(
            Bus bus, IdentidadeDispositivo dispositivo, IdentidadeTrabalhoPorAplicacao identidade)
            where TS : new() where TA : new() where TI : new()
        {
            var resultado = await Obter<TS, TA, TI>(bus, dispositivo, identidade);
            if (resultado.TryGetValue(out _, out _)) return resultado;
            var novo = new TrabalhoPorAplicacao<TS, TA, TI>(identidade, null, null, new InformacaoExecucao(),
                SolribexEpochDateTime.Now, null, new TS(), new TA(), new TI(), new TS(), new TA(), new TI());
            var avisos = await bus.Send(new AlterarTrabalhoPorAplicacao(dispositivo, novo));
            return avisos == AvisosTrabalhoPorAplicacao.Nenhum
                ? Result<TrabalhoPorAplicacao<TS, TA, TI>, AvisosTrabalhoPorAplicacao>.Success(novo)
                : Result<TrabalhoPorAplicacao<TS, TA, TI>, AvisosTrabalhoPorAplicacao>.Failure(avisos);
        }
    }
}

namespace Solribex.Maquina.Mensagens.ModuloCapacidade.TrabalhosPorAplicacao.Comandos
{
    public sealed record AlterarTrabalhoPorAplicacao(IdentidadeDispositivo IdentidadeDispositivo, TrabalhoPorAplicacao Trabalho)
        : IComando<AvisosTrabalhoPorAplicacao>;
}
