// Stand-in for the embedded machine (Solribex.Maquina.Embarcado), which is a device and is not
// rebuilt: the simulated position components keep the last status each was sent and answer Ok; the
// simulated seedling irrigator reports every status it is sent as StatusIrrigadorDeMudaAlterado.
using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloPosicao.IrrigadoresDeMuda.Dados;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloPosicao.IrrigadoresDeMuda.Eventos;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloPosicao.MarcadoresDePosicao.Dados;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloPosicao.SensoresDigitaisDePosicao.Dados;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloSimulado;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloSimulado.ModuloPosicao;
using Solribex.Maquina.Mensagens.ModuloEmbarcado.Componentes.Dados;
using Solribex.Mathematics.Model.Dimensions.Speed;
using Solribex.Mathematics.Model.Geographic;
using Solribex.Mathematics.Model.TimeDate;
using static Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloSimulado.FabricaIdentidadeComponente;

namespace Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloPosicao.SensoresDigitaisDePosicao.Dados
{
    public sealed class StatusSensorDigitalDePosicao
    {
        public bool EstaHabilitado { get; set; }
        public PositionGeographic Posicao { get; set; }
        public KilometrePerHour Velocidade { get; set; }
        public SolribexEpochDateTime Data { get; set; }
    }
}

namespace Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloPosicao.MarcadoresDePosicao.Dados
{
    public sealed class StatusMarcadorDePosicao
    {
        public bool EstaHabilitado { get; set; }
        public PositionGeographic PosicaoInicial { get; set; }
        public PositionGeographic PosicaoFinal { get; set; }
        public SolribexEpochDateTime Data { get; set; }
    }
}

namespace Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloPosicao.IrrigadoresDeMuda.Dados
{
    public sealed class StatusIrrigadorDeMuda
    {
        public bool EstaHabilitado { get; set; }
        public byte NumeroDaValvula { get; set; }
        public KilometrePerHour Velocidade { get; set; }
        public PositionGeographic PosicaoInicial { get; set; }
        public PositionGeographic PosicaoFinal { get; set; }
        public SolribexEpochDateTime Data { get; set; }
    }
}

namespace Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloPosicao.IrrigadoresDeMuda.Eventos
{
    public sealed record StatusIrrigadorDeMudaAlterado(IdentidadeDispositivo IdentidadeDispositivo, StatusIrrigadorDeMuda StatusIrrigadorDeMuda);
}

namespace Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloSimulado.ModuloPosicao
{
    public sealed record AlterarSensorDigitalDePosicaoManual(IdentidadeDispositivo IdentidadeDispositivo, bool estahabilitado,
        SensorDigitalDePosicaoSimulado identidade, StatusSensorDigitalDePosicao Status) : IComando<AvisosComponenteSimulado>;

    public sealed record AlterarMarcadorDePosicaoManual(IdentidadeDispositivo IdentidadeDispositivo, bool estahabilitado,
        MarcadorDePosicaoSimulado identidade, StatusMarcadorDePosicao Status) : IComando<AvisosComponenteSimulado>;

    public sealed record AlterarIrrigadorDeMudaManual(IdentidadeDispositivo IdentidadeDispositivo, bool estahabilitado,
        IrrigadorDeMudaSimulado identidade, StatusIrrigadorDeMuda Status) : IComando<AvisosComponenteSimulado>;

    /// <summary>The embedded machine's simulated components, driven by the manual commands.</summary>
    public sealed class EmbarcadoSimulado
    {
        private readonly Dictionary<(IdentidadeDispositivo, IdentidadeComponente), object> ultimosStatus = new();

        public EmbarcadoSimulado(Bus bus)
        {
            bus.RegisterHandler<AlterarSensorDigitalDePosicaoManual, AvisosComponenteSimulado>((comando, _) =>
                Guardar(comando.IdentidadeDispositivo, IdetidadeComponente(comando.identidade), comando.Status));
            bus.RegisterHandler<AlterarMarcadorDePosicaoManual, AvisosComponenteSimulado>((comando, _) =>
                Guardar(comando.IdentidadeDispositivo, IdetidadeComponente(comando.identidade), comando.Status));
            bus.RegisterHandler<AlterarIrrigadorDeMudaManual, AvisosComponenteSimulado>(async (comando, token) =>
            {
                var aviso = await Guardar(comando.IdentidadeDispositivo, IdetidadeComponente(comando.identidade), comando.Status);
                await bus.Publish(new StatusIrrigadorDeMudaAlterado(comando.IdentidadeDispositivo, comando.Status), token);
                return aviso;
            });
        }

        /// <summary>The last status sent to a component of a device, or null.</summary>
        public object UltimoStatus(IdentidadeDispositivo dispositivo, IdentidadeComponente componente) =>
            ultimosStatus.GetValueOrDefault((dispositivo, componente));

        private Task<AvisosComponenteSimulado> Guardar(IdentidadeDispositivo dispositivo, IdentidadeComponente componente, object status)
        {
            ultimosStatus[(dispositivo, componente)] = status;
            return Task.FromResult(AvisosComponenteSimulado.Ok);
        }
    }
}
