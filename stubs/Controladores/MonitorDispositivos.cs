// Stand-in for the controller's working-device monitor (Solribex.Maquina.Controladores.Mensagens
// .DispositivosTrabalhandoPorAplicacao): while an application model's controller runs, its device is
// the selected working device and has one entry, with its telemetry and alarm-record collections.
using System.Collections.ObjectModel;
using System.ComponentModel;
using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Controladores.ModeloAplicacao;
using Solribex.Maquina.Mensagens.ModuloControlador.Telemetria.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarme.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.ApontamentosAlarmeResumido.Dados;
using Solribex.Mathematics.Model.Drawing;

namespace Solribex.Maquina.Mensagens.ModuloControlador.Telemetria.Dados
{
    /// <summary>A layer of telemetry drawn on the map with its legend.</summary>
    public class ColecaoTelemetria
    {
        public LegendWithPaint Legenda { get; set; }
    }

    /// <summary>A layer of alarm records.</summary>
    public sealed class ColecaoApontamento<TApontamento> : ColecaoTelemetria
    {
        public IList<TApontamento> Alarmes { get; } = new List<TApontamento>();
    }
}

namespace Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosTrabalhandoPorAplicacao
{
    public sealed class DispositivoTrabalhandoPorAplicacao(IdentidadeDispositivo identidadeDispositivo)
    {
        public IdentidadeDispositivo IdentidadeDispositivo { get; } = identidadeDispositivo;
        public ColecaoApontamento<ApontamentoAlarme> ColecaoApontamentoAlarme { get; } = new();
        public ColecaoApontamento<ApontamentoAlarmeResumido> ColecaoApontamentoAlarmeResumido { get; } = new();
        public ColecaoTelemetria ColecaoTelemetriaPontual { get; } = new();
        public ColecaoTelemetria ColecaoTelemetriaPontualResumida { get; } = new();
        public ColecaoTelemetria ColecaoTelemetriaIntermitente { get; } = new();
        public ColecaoTelemetria ColecaoTelemetriaIntermitenteResumida { get; } = new();
        public ColecaoTelemetria ColecaoTelemetriaContinua { get; } = new();
        public ColecaoTelemetria ColecaoTelemetriaContinuaResumida { get; } = new();
    }
}

namespace Solribex.Maquina.Controladores.Mensagens.DispositivosTrabalhandoPorAplicacao
{
    public sealed class MonitorDispositivosTrabalhando
    {
        public IdentidadeDispositivo Selecionado { get; internal set; }
    }

    public sealed class MonitorDispositivosTrabalhandoPorAplicacao
    {
        public ObservableCollection<DispositivoTrabalhandoPorAplicacao> DispositivosTrabalhandoPorAplicacao { get; } = new();
    }

    /// <summary>Follows one application model's controller.</summary>
    public class MonitorDispositivos
    {
        private ModeloAplicacaoControlador modelo;

        public MonitorDispositivosTrabalhando MonitorDispositivosTrabalhando { get; } = new();

        public MonitorDispositivosTrabalhandoPorAplicacao MonitorDispositivosTrabalhandoPorAplicacao { get; } = new();

        public void Iniciar(ModeloAplicacaoControlador modeloAplicacao)
        {
            Parar();
            modelo = modeloAplicacao;
            modelo.PropertyChanged += ModeloPropertyChanged;
            Acompanhar();
        }

        public void Parar()
        {
            if (modelo != null) modelo.PropertyChanged -= ModeloPropertyChanged;
            modelo = null;
            Acompanhar();
        }

        private void ModeloPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ModeloAplicacaoControlador.Controlador)) Acompanhar();
        }

        private void Acompanhar()
        {
            var dispositivo = modelo?.Controlador?.Identidade.IdentidadeDispositivo;
            if (Equals(dispositivo, MonitorDispositivosTrabalhando.Selecionado)) return;
            MonitorDispositivosTrabalhando.Selecionado = dispositivo;
            MonitorDispositivosTrabalhandoPorAplicacao.DispositivosTrabalhandoPorAplicacao.Clear();
            if (dispositivo != null)
                MonitorDispositivosTrabalhandoPorAplicacao.DispositivosTrabalhandoPorAplicacao.Add(new DispositivoTrabalhandoPorAplicacao(dispositivo));
        }
    }
}
