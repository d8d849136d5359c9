// Stand-in for the platform's identity and session messages (Solribex.Dominio, Solribex.Maquina
// .Mensagens, .Cadastro and .Embarcado): identities of devices, clients, applications and components,
// the device session the terminal holds, and the simulated components' identities.
using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Aplicativos.Dados;
using Solribex.Maquina.Mensagens.ModuloEmbarcado.Componentes.Dados;

namespace Solribex.Dominio.Mensagens.ModuloCapacidade.Dados
{
    public sealed record IdentidadeDispositivo(string Valor);

    public sealed record IdentidadeCliente(string Valor);
}

namespace Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDoDispositivo.Dados
{
    public sealed record IdentidadeSessaoDoDispositivo(IdentidadeDispositivo IdentidadeDispositivo);

    public sealed record ConfiguracaoSessaoDoDispositivo(IdentidadeCliente IdentidadeCliente);

    /// <summary>The device and client the terminal works for.</summary>
    public sealed record SessaoDoDispositivo(IdentidadeSessaoDoDispositivo Identidade, ConfiguracaoSessaoDoDispositivo Configuracao);
}

namespace Solribex.Maquina.Mensagens.ModuloCapacidade.Aplicativos.Dados
{
    public sealed record IdentidadeAplicativo(int Valor);
}

namespace Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Aplicativos
{
    public static class FabricaIdentidadeAplicativo
    {
        public static IdentidadeAplicativo Silvicultura { get; } = new(7);
    }
}

namespace Solribex.Maquina.Mensagens.ModuloCapacidade.ConfiguracaoAplicativos.Dados
{
    public sealed record IdentidadeConfiguracaoAplicativo(IdentidadeAplicativo IdentidadeAplicativo, int Numero);
}

namespace Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.TiposAplicacao
{
    public sealed record IdentidadeTipoAplicacao(int Valor);

    public static class FabricaIdentidadeTipoAplicacao
    {
        public static IdentidadeTipoAplicacao Veiculo { get; } = new(1);
    }
}

namespace Solribex.Maquina.Mensagens.ModuloEmbarcado.Componentes.Dados
{
    public sealed record IdentidadeComponente(string Valor);
}

namespace Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloSimulado
{
    /// <summary>The simulated components of the embedded machine and their identities.</summary>
    public static class FabricaIdentidadeComponente
    {
        public enum SensorDigitalDePosicaoSimulado { SensorDeMuda, Batelao, PresencaOleoBicoAgricola }

        public enum MarcadorDePosicaoSimulado { MarcadorDePosicaoSimulado }

        public enum IrrigadorDeMudaSimulado { IrrigadorDeMuda }

        public static IdentidadeComponente IdetidadeComponente(SensorDigitalDePosicaoSimulado componente) =>
            new($"{nameof(SensorDigitalDePosicaoSimulado)}.{componente}");

        public static IdentidadeComponente IdetidadeComponente(MarcadorDePosicaoSimulado componente) =>
            new($"{nameof(MarcadorDePosicaoSimulado)}.{componente}");

        public static IdentidadeComponente IdetidadeComponente(IrrigadorDeMudaSimulado componente) =>
            new($"{nameof(IrrigadorDeMudaSimulado)}.{componente}");
    }

    public enum AvisosComponenteSimulado { Ok, Recusado }
}
