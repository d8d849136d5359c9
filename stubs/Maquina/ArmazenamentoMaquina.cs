// Stand-in for the machine's own store (its registry database and the services behind the
// repositories), kept in memory: controlling and application devices, jobs per application with their
// serialized plans, and the alarm catalogue. It answers the repositories' messages on the bus.
using System.Text.Json;
using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
using Solribex.Dominio.Mensagens.ModuloValores;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosAplicativo;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos.Dados;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloSilvicultura.DispositivoAplicativos;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.DispositivosControlando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.TiposAplicacao;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.TrabalhosPorAplicacao;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.TiposAplicacao;
using Solribex.Maquina.Controladores.Mensagens.ModuloControlador.DispositivosControlando;
using Solribex.Maquina.Mensagens.ModuloCapacidade.DispositivosAplicativo;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Trabalhos.Consultas;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Trabalhos.Dados;
using Solribex.Maquina.Mensagens.ModuloCapacidade.TrabalhosPorAplicacao.Comandos;
using Solribex.Maquina.Mensagens.ModuloControlador.Alarmes;
using Solribex.Maquina.Mensagens.ModuloControlador.Alarmes.Dados;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando;
using Solribex.Mathematics.Model.Dimensions.Length;
using Solribex.Mathematics.Model.Geographic;

namespace Solribex.Maquina.Cadastro;

public sealed class ArmazenamentoMaquina
{
    private readonly Dictionary<(IdentidadeDispositivo, IdentidadeDispositivo), DispositivoControlando<ParametroTipoAplicacaoSilvicultura>> dispositivosControlando = new();
    private readonly Dictionary<(IdentidadeDispositivo, IdentidadeDispositivo), DispositivoAplicativo<ParametrosAplicativoSilvicultura>> dispositivosAplicativo = new();
    private readonly Dictionary<IdentidadeTrabalhoPorAplicacao, TrabalhoPorAplicacao> trabalhos = new();

    private static readonly Alarme[] CatalogoAlarmes =
    [
        new(new(1), new("Velocidade acima do limite", "Velocidad por encima del límite", "Speed above limit")),
        new(new(2), new("Sensor de muda sem sinal", "Sensor de plantín sin señal", "Seedling sensor without signal")),
        new(new(3), new("Falha no GPS", "Falla del GPS", "GPS failure")),
        new(new(4), new("Válvula travada", "Válvula trabada", "Valve stuck")),
    ];

    /// <param name="dispositivoDaMaquina">The machine's own device, whose implement the pit-marker set-up changes.</param>
    public ArmazenamentoMaquina(Bus bus, IdentidadeDispositivo dispositivoDaMaquina)
    {
        bus.RegisterHandler<ObterDispositivoControlando, Result<DispositivoControlando<ParametroTipoAplicacaoSilvicultura>, AvisosDispositivoControlando>>(
            (consulta, _) => Task.FromResult(dispositivosControlando.TryGetValue((consulta.Dono, consulta.Dispositivo), out var dispositivo)
                ? Result<DispositivoControlando<ParametroTipoAplicacaoSilvicultura>, AvisosDispositivoControlando>.Success(Copiar(dispositivo))
                : Result<DispositivoControlando<ParametroTipoAplicacaoSilvicultura>, AvisosDispositivoControlando>.Failure(AvisosDispositivoControlando.NaoEncontrado)));
        bus.RegisterHandler<ObterOuInicializarDispositivoControlando, Result<DispositivoControlando<ParametroTipoAplicacaoSilvicultura>, AvisosDispositivoControlando>>(
            (comando, _) => Task.FromResult(ObterOuInicializar(comando)));
        bus.RegisterHandler<AlterarDispositivoControlando, AvisosDispositivoControlando>((comando, _) =>
        {
            dispositivosControlando[(comando.Dono, comando.Dispositivo.IdentidadeDispositivo)] = Copiar(comando.Dispositivo);
            return Task.FromResult(AvisosDispositivoControlando.Nenhum);
        });
        bus.RegisterHandler<ConfigurarSessaoDeTrabalhoDeCovasComando, AvisosDispositivoControlando>(
            (comando, _) => Task.FromResult(ConfigurarCovas(dispositivoDaMaquina, comando)));

        bus.RegisterHandler<ObterOuInicializarDispositivoAplicativo, Result<DispositivoAplicativo<ParametrosAplicativoSilvicultura>, AvisosDispositivoAplicativo>>(
            (consulta, _) =>
            {
                if (!dispositivosAplicativo.TryGetValue((consulta.Dono, consulta.Dispositivo), out var dispositivo))
                    dispositivosAplicativo[(consulta.Dono, consulta.Dispositivo)] = dispositivo = new(consulta.Dispositivo, new());
                return Task.FromResult(Result<DispositivoAplicativo<ParametrosAplicativoSilvicultura>, AvisosDispositivoAplicativo>.Success(Copiar(dispositivo)));
            });
        bus.RegisterHandler<AlterarDispositivoAplicativo, AvisosDispositivoAplicativo>((comando, _) =>
        {
            dispositivosAplicativo[(comando.Dono, comando.Dispositivo.IdentidadeDispositivo)] = Copiar(comando.Dispositivo);
            return Task.FromResult(AvisosDispositivoAplicativo.Nenhum);
        });

        bus.RegisterHandler<ObterTrabalhoPorAplicacao, Result<TrabalhoPorAplicacao, AvisosTrabalhoPorAplicacao>>(
            (consulta, _) => Task.FromResult(trabalhos.TryGetValue(consulta.Identidade, out var trabalho)
                ? Result<TrabalhoPorAplicacao, AvisosTrabalhoPorAplicacao>.Success(trabalho)
                : Result<TrabalhoPorAplicacao, AvisosTrabalhoPorAplicacao>.Failure(AvisosTrabalhoPorAplicacao.NaoEncontrado)));
        bus.RegisterHandler<AlterarTrabalhoPorAplicacao, AvisosTrabalhoPorAplicacao>((comando, _) =>
        {
            trabalhos[comando.Trabalho.Identidade] = comando.Trabalho;
            return Task.FromResult(AvisosTrabalhoPorAplicacao.Nenhum);
        });
        bus.RegisterHandler<ObterInformacaoSerializada<InformacaoShapePonto>, Result<InformacaoSerializada, AvisosInformacaoTrabalho>>(
            (consulta, _) => Task.FromResult(Result<InformacaoSerializada, AvisosInformacaoTrabalho>.Success(
                new InformacaoSerializada(JsonSerializer.Serialize(consulta.Informacao)))));
        bus.RegisterHandler<ObterInformacaoTrabalho<InformacaoShapePonto>, Result<InformacaoShapePonto, AvisosInformacaoTrabalho>>(
            (consulta, _) => Task.FromResult(consulta.Informacao?.Json is { } json
                ? Result<InformacaoShapePonto, AvisosInformacaoTrabalho>.Success(JsonSerializer.Deserialize<InformacaoShapePonto>(json))
                : Result<InformacaoShapePonto, AvisosInformacaoTrabalho>.Failure(AvisosInformacaoTrabalho.InformacaoInvalida)));

        bus.RegisterHandler<ObterTodosAlarmesTipoAplicacao, Result<Pagina<Alarme>, AvisosAlarme>>((consulta, _) =>
            Task.FromResult(consulta.IdentidadeTipoAplicacao == FabricaIdentidadeTipoAplicacao.Veiculo
                ? Result<Pagina<Alarme>, AvisosAlarme>.Success(new(CatalogoAlarmes.Skip(consulta.Inicio).Take(consulta.Quantidade).ToList()))
                : Result<Pagina<Alarme>, AvisosAlarme>.Failure(AvisosAlarme.SemCatalogo)));
    }

    /// <summary>A section list needs at least one section and every width above zero.</summary>
    private static bool LargurasValidas(IReadOnlyCollection<Metre> larguras) => larguras.Count > 0 && larguras.All(l => l.Value > 0);

    private Result<DispositivoControlando<ParametroTipoAplicacaoSilvicultura>, AvisosDispositivoControlando> ObterOuInicializar(
        ObterOuInicializarDispositivoControlando comando)
    {
        if (!LargurasValidas(comando.Larguras))
            return Result<DispositivoControlando<ParametroTipoAplicacaoSilvicultura>, AvisosDispositivoControlando>.Failure(AvisosDispositivoControlando.LarguraInvalida);
        if (!dispositivosControlando.TryGetValue((comando.Dono, comando.Dispositivo), out var dispositivo))
            dispositivosControlando[(comando.Dono, comando.Dispositivo)] = dispositivo = new(comando.Dispositivo, new(comando.Tipo));
        AjustarSecoes(dispositivo, comando.Larguras);
        return Result<DispositivoControlando<ParametroTipoAplicacaoSilvicultura>, AvisosDispositivoControlando>.Success(Copiar(dispositivo));
    }

    /// <summary>The store hands out and keeps copies, so a device changes only when it is stored.</summary>
    private static DispositivoControlando<ParametroTipoAplicacaoSilvicultura> Copiar(DispositivoControlando<ParametroTipoAplicacaoSilvicultura> dispositivo)
    {
        var copia = new DispositivoControlando<ParametroTipoAplicacaoSilvicultura>(dispositivo.IdentidadeDispositivo, dispositivo.Parametro)
        {
            Deslocamento = dispositivo.Deslocamento
        };
        foreach (var secao in dispositivo.Secoes)
            copia.Secoes.Add(new(secao.Largura) { ComponenteTeorico0 = { IdentidadeComponente = secao.ComponenteTeorico0.IdentidadeComponente } });
        return copia;
    }

    private static DispositivoAplicativo<ParametrosAplicativoSilvicultura> Copiar(DispositivoAplicativo<ParametrosAplicativoSilvicultura> dispositivo) =>
        new(dispositivo.IdentidadeDispositivo, new() { TipoAntena = dispositivo.Parametros.TipoAntena });

    /// <summary>Gives the device one section per width; sections that stay keep their components.</summary>
    private static void AjustarSecoes(DispositivoControlando<ParametroTipoAplicacaoSilvicultura> dispositivo, IReadOnlyList<Metre> larguras)
    {
        while (dispositivo.Secoes.Count > larguras.Count) dispositivo.Secoes.RemoveAt(dispositivo.Secoes.Count - 1);
        while (dispositivo.Secoes.Count < larguras.Count) dispositivo.Secoes.Add(new(larguras[dispositivo.Secoes.Count]));
        for (var i = 0; i < larguras.Count; i++) dispositivo.Secoes[i].Largura = larguras[i];
    }

    private AvisosDispositivoControlando ConfigurarCovas(IdentidadeDispositivo dispositivoDaMaquina, ConfigurarSessaoDeTrabalhoDeCovasComando comando)
    {
        if (!dispositivosControlando.TryGetValue((dispositivoDaMaquina, dispositivoDaMaquina), out var dispositivo))
            return AvisosDispositivoControlando.NaoEncontrado;
        var larguras = Enumerable.Repeat(comando.LarguraDoTrabalho / dispositivo.Secoes.Count, dispositivo.Secoes.Count).ToArray();
        if (!LargurasValidas(larguras)) return AvisosDispositivoControlando.LarguraInvalida;
        AjustarSecoes(dispositivo, larguras);
        dispositivo.Deslocamento = new PositionUtm2D(comando.GpsAteOSensorX, comando.GpsAteOSensorY);
        return AvisosDispositivoControlando.Nenhum;
    }
}
