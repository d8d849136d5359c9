// Stand-in for the platform's device registry messages (Solribex.Maquina.Cadastro and
// Solribex.Maquina.Mensagens): the controlling device with its sections and offset, the application
// device with its position-sensor type, and the repositories that reach the machine store over the bus.
using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosAplicativo;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloSilvicultura.DispositivoAplicativos;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.DispositivosControlando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.TiposAplicacao;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.TiposControlador;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicao.Dados;
using Solribex.Maquina.Mensagens.ModuloCapacidade.DispositivosAplicativo;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados;
using Solribex.Maquina.Mensagens.ModuloEmbarcado.Componentes.Dados;
using Solribex.Mathematics.Model.Dimensions.Length;
using Solribex.Mathematics.Model.Geographic;

namespace Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.DispositivosControlando
{
    public sealed class ComponenteTeorico
    {
        public IdentidadeComponente IdentidadeComponente { get; set; }
    }

    public sealed class SecaoDispositivoControlando(Metre largura)
    {
        public Metre Largura { get; set; } = largura;

        public ComponenteTeorico ComponenteTeorico0 { get; } = new();
    }

    /// <summary>The stored set-up of the implement a device controls: its sections and GPS offset.</summary>
    public sealed class DispositivoControlando<TParametro>(IdentidadeDispositivo identidadeDispositivo, TParametro parametro)
    {
        public IdentidadeDispositivo IdentidadeDispositivo { get; } = identidadeDispositivo;

        public TParametro Parametro { get; } = parametro;

        public List<SecaoDispositivoControlando> Secoes { get; } = new();

        public PositionUtm2D Deslocamento { get; set; }
    }
}

namespace Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.TiposControlador
{
    public enum IdentidadeTipoControladorSilvicultura { SensorDeMuda = 1, Livre1LinhaPdcMetros, BlocoDeValvulas, Subsolagem }
}

namespace Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.TiposAplicacao
{
    public sealed record ParametroTipoAplicacaoSilvicultura(IdentidadeTipoControladorSilvicultura TipoControlador);
}

namespace Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados
{
    public sealed record IdentidadeTipoControlador(int Valor);

    /// <summary>The device an application model controls, and the kind of controller it runs.</summary>
    public sealed record IdentidadeDispositivoControlando(IdentidadeDispositivo IdentidadeDispositivo, IdentidadeTipoControlador IdentidadeTipoControlador);
}

namespace Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando
{
    /// <summary>Nenhum and Valido are the same value: no warning.</summary>
    public enum AvisosDispositivoControlando { Nenhum = 0, Valido = 0, NaoEncontrado, LarguraInvalida }

    public sealed record ObterDispositivoControlando(IdentidadeDispositivo Dono, IdentidadeDispositivo Dispositivo)
        : IComando<Result<DispositivoControlando<ParametroTipoAplicacaoSilvicultura>, AvisosDispositivoControlando>>;

    public sealed record ObterOuInicializarDispositivoControlando(IdentidadeDispositivo Dono, IdentidadeDispositivo Dispositivo,
        IdentidadeTipoControladorSilvicultura Tipo, Metre[] Larguras)
        : IComando<Result<DispositivoControlando<ParametroTipoAplicacaoSilvicultura>, AvisosDispositivoControlando>>;

    public sealed record AlterarDispositivoControlando(IdentidadeDispositivo Dono, DispositivoControlando<ParametroTipoAplicacaoSilvicultura> Dispositivo)
        : IComando<AvisosDispositivoControlando>;
}

namespace Solribex.Maquina.Controladores.Mensagens.ModuloControlador.DispositivosControlando
{
    /// <summary>Sets the pit marker's total working width, split over its sections, and its GPS offset.</summary>
    public sealed record ConfigurarSessaoDeTrabalhoDeCovasComando(Metre LarguraDoTrabalho, Metre GpsAteOSensorX, Metre GpsAteOSensorY);
}

namespace Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.DispositivosControlando
{
    public static class RepositorioDispositivoControlandoSilvicultura
    {
        public static Task<Result<DispositivoControlando<ParametroTipoAplicacaoSilvicultura>, AvisosDispositivoControlando>> Obter(
            Bus bus, IdentidadeDispositivo dono, IdentidadeDispositivoControlando identidade) =>
            bus.Send(new ObterDispositivoControlando(dono, identidade.IdentidadeDispositivo));

        public static Task<Result<DispositivoControlando<ParametroTipoAplicacaoSilvicultura>, AvisosDispositivoControlando>> Obter(
            Bus bus, IdentidadeDispositivo dono, IdentidadeDispositivo dispositivo, IdentidadeTipoControladorSilvicultura tipo) =>
            bus.Send(new ObterDispositivoControlando(dono, dispositivo));

        /// <summary>Creates the device with these section widths, or resets a stored one to them.</summary>
        public static Task<Result<DispositivoControlando<ParametroTipoAplicacaoSilvicultura>, AvisosDispositivoControlando>> ObterOuInicializar(
            Bus bus, IdentidadeDispositivo dono, IdentidadeDispositivo dispositivo, IdentidadeTipoControladorSilvicultura tipo, Metre[] larguras) =>
            bus.Send(new ObterOuInicializarDispositivoControlando(dono, dispositivo, tipo, larguras));

        public static Task<AvisosDispositivoControlando> Alterar(Bus bus, IdentidadeDispositivo dono,
            DispositivoControlando<ParametroTipoAplicacaoSilvicultura> dispositivo, CancellationToken cancellationToken = default) =>
            bus.Send(new AlterarDispositivoControlando(dono, dispositivo), cancellationToken);
    }
}

namespace Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicao.Dados
{
    public enum TipoSensorPosicao { NaoConfigurado = 0, GPSIntegrado, Radar, BALEEIRO, MarcadorManual }
}

namespace Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosAplicativo
{
    /// <summary>The stored settings of an application on a device.</summary>
    public sealed class DispositivoAplicativo<TParametros>(IdentidadeDispositivo identidadeDispositivo, TParametros parametros)
    {
        public IdentidadeDispositivo IdentidadeDispositivo { get; } = identidadeDispositivo;

        public TParametros Parametros { get; } = parametros;
    }
}

namespace Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloSilvicultura.DispositivoAplicativos
{
    public sealed class ParametrosAplicativoSilvicultura
    {
        public TipoSensorPosicao? TipoAntena { get; set; } = TipoSensorPosicao.NaoConfigurado;
    }
}

namespace Solribex.Maquina.Mensagens.ModuloCapacidade.DispositivosAplicativo
{
    public enum AvisosDispositivoAplicativo { Nenhum }

    public sealed record ObterOuInicializarDispositivoAplicativo(IdentidadeDispositivo Dono, IdentidadeDispositivo Dispositivo)
        : IComando<Result<DispositivoAplicativo<ParametrosAplicativoSilvicultura>, AvisosDispositivoAplicativo>>;

    public sealed record AlterarDispositivoAplicativo(IdentidadeDispositivo Dono, DispositivoAplicativo<ParametrosAplicativoSilvicultura> Dispositivo)
        : IComando<AvisosDispositivoAplicativo>;
}

namespace Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloSilvicultura.Aplicativos
{
    public static class RepositorioDispositivoAplicativoSilvicultura
    {
        public static Task<Result<DispositivoAplicativo<ParametrosAplicativoSilvicultura>, AvisosDispositivoAplicativo>> ObterOuInicializar(
            Bus bus, IdentidadeDispositivo dono, IdentidadeDispositivo dispositivo) =>
            bus.Send(new ObterOuInicializarDispositivoAplicativo(dono, dispositivo));

        public static Task<AvisosDispositivoAplicativo> Alterar(Bus bus, IdentidadeDispositivo dono,
            DispositivoAplicativo<ParametrosAplicativoSilvicultura> dispositivo) =>
            bus.Send(new AlterarDispositivoAplicativo(dono, dispositivo));
    }
}
