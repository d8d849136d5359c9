// Stand-in for the controller's application models (Solribex.Maquina.Controladores.ModeloAplicacao
// and .Silvicultura.ModeloAplicacao): each tool's model takes the device session, builds its
// controller from the stored controlling device, and carries what the device side reports (status,
// indicators, section states) as property changes.
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.TrabalhosPorAplicacao;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.DispositivosControlando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.TiposControlador;
using Solribex.Maquina.Controladores.Mensagens.ModuloControlador.Indicadores;
using Solribex.Maquina.Controladores.ModeloAplicacao;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDeTrabalho.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDoDispositivo.Dados;
using Solribex.Mathematics.Model.Dimensions.Length;
using Solribex.Mathematics.Model.Dimensions.PlaneAngle;
using Solribex.Mathematics.Model.Dimensions.Speed;
using Solribex.Mathematics.Model.Geographic;
using Solribex.Presentation.View;

namespace Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDeTrabalho.Dados
{
    public sealed record SecaoSessaoDeTrabalho(Metre Largura);

    /// <summary>The implement a controller works with: its sections, GPS offset and the job it points at.</summary>
    public sealed record SessaoDeTrabalho(IReadOnlyList<SecaoSessaoDeTrabalho> Secoes, PositionUtm2D Deslocamento,
        IdentidadeTrabalhoPorAplicacao IdentidadeTrabalhoPorAplicacaoApontado);
}

namespace Solribex.Maquina.Controladores.Mensagens.ModuloControlador.Indicadores
{
    /// <summary>Time the machine has spent working, idle and in transit.</summary>
    public sealed record IndicadoresControlador(float? TempoProdutivo, float? TempoImprodutivo, float? TempoEmTranslado);
}

namespace Solribex.Maquina.Controladores.ModeloAplicacao
{
    public sealed record ConfiguracaoControlador(SessaoDeTrabalho SessaoDeTrabalho);

    /// <summary>What the machine last reported: working or not, where, how fast and heading where.</summary>
    public sealed record StatusControlador(bool Status, PositionGeographic Posicao, KilometrePerHour Velocidade, ArcDegree Heading);

    /// <summary>A running controller.</summary>
    public sealed class Controlador(IdentidadeDispositivoControlando identidade, ConfiguracaoControlador configuracaoControlador)
    {
        public IdentidadeDispositivoControlando Identidade { get; } = identidade;

        public ConfiguracaoControlador ConfiguracaoControlador { get; } = configuracaoControlador;

        public StatusControlador StatusControlador { get; internal set; } = new(false, default, default, default);
    }

    /// <summary>Whether one section is switched on.</summary>
    public sealed class ConfiguracaoSecao : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public bool Status
        {
            get;
            set
            {
                if (field == value) return;
                field = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Status)));
            }
        }
    }

    /// <summary>A tool's application model: it takes the session, starts and stops the controller.</summary>
    public abstract class ModeloAplicacaoControlador : INotifyPropertyChanged
    {
        protected ModeloAplicacaoControlador()
        {
            ComandoInicializar = new SynchronizedCommand(async () => Controlador = await CriarControlador());
            ComandoFinalizar = new SynchronizedCommand(() => Controlador = null);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public SessaoDoDispositivo SessaoDoDispositivo { get; private set; }

        public IdentidadeDispositivoControlando Identidade { get; private set; }

        public abstract IdentidadeTipoControlador IdentidadeTipoControlador { get; }

        public Controlador Controlador
        {
            get;
            private set
            {
                field = value;
                OnPropertyChanged();
            }
        }

        public IndicadoresControlador Indicadores
        {
            get;
            private set
            {
                field = value;
                OnPropertyChanged();
            }
        }

        public bool ModoNavegacao
        {
            get;
            private set
            {
                field = value;
                OnPropertyChanged();
            }
        }

        /// <summary>Builds the controller; the app model keeps null when it cannot.</summary>
        public SynchronizedCommand ComandoInicializar { get; }

        public SynchronizedCommand ComandoFinalizar { get; }

        /// <summary>Takes the session the tool runs for; the controlled device is the session's device.</summary>
        public void Iniciar(SessaoDoDispositivo sessaoDoDispositivo)
        {
            SessaoDoDispositivo = sessaoDoDispositivo;
            Identidade = new IdentidadeDispositivoControlando(sessaoDoDispositivo.Identidade.IdentidadeDispositivo, IdentidadeTipoControlador);
        }

        public void SetNavigationMode(bool modoNavegacao) => ModoNavegacao = modoNavegacao;

        /// <summary>The device side reports the controller's status.</summary>
        public void InformarStatus(StatusControlador status)
        {
            if (Controlador == null) return;
            Controlador.StatusControlador = status;
            OnPropertyChanged(nameof(Controlador.StatusControlador));
        }

        /// <summary>The device side reports the working, idle and transit times.</summary>
        public void InformarIndicadores(IndicadoresControlador indicadores) => Indicadores = indicadores;

        protected abstract Task<Controlador> CriarControlador();

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}

namespace Solribex.Maquina.Controladores.Silvicultura.ModeloAplicacao
{
    /// <summary>A forestry tool's application model: its controller comes from the stored controlling device.</summary>
    public abstract class ModeloAplicacaoControladorSilvicultura(Bus bus, IdentidadeTipoControladorSilvicultura tipo) : ModeloAplicacaoControlador
    {
        public override IdentidadeTipoControlador IdentidadeTipoControlador { get; } = new((int)tipo);

        protected override async Task<Controlador> CriarControlador()
        {
            if (Identidade == null) return null;
            var resultado = await RepositorioDispositivoControlandoSilvicultura.Obter(bus, Identidade.IdentidadeDispositivo, Identidade);
            if (!resultado.TryGetValue(out var dispositivo, out _)) return null;
            var trabalho = new IdentidadeTrabalhoPorAplicacao(new IdentidadeTrabalho(Identidade.IdentidadeDispositivo), IdentidadeTipoControlador.Valor);
            var secoes = dispositivo.Secoes.Select(s => new SecaoSessaoDeTrabalho(s.Largura)).ToList();
            return new Controlador(Identidade, new ConfiguracaoControlador(new SessaoDeTrabalho(secoes, dispositivo.Deslocamento, trabalho)));
        }
    }

    public sealed class ParametrosSensorDeMuda
    {
        /// <summary>Distance between seedlings.</summary>
        public Metre Distancia { get; set; }
    }

    public class ModeloAplicacaoControladorSilviculturaSensorDeMuda : ModeloAplicacaoControladorSilvicultura
    {
        public ModeloAplicacaoControladorSilviculturaSensorDeMuda(Bus bus) : base(bus, IdentidadeTipoControladorSilvicultura.SensorDeMuda) =>
            ComandoAlteraParametro = new SynchronizedCommand(() => Parametros = new ParametrosSensorDeMuda { Distancia = ParametrosEditavel.Distancia });

        public ParametrosSensorDeMuda Parametros { get; private set; } = new();

        /// <summary>The parameters as the operator is editing them; ComandoAlteraParametro applies them.</summary>
        public ParametrosSensorDeMuda ParametrosEditavel { get; } = new();

        public SynchronizedCommand ComandoAlteraParametro { get; }
    }

    public class ModeloAplicacaoControladorSilviculturaMarcadorDeCovas(Bus bus)
        : ModeloAplicacaoControladorSilvicultura(bus, IdentidadeTipoControladorSilvicultura.Livre1LinhaPdcMetros);

    public class ModeloAplicacaoControladorSilviculturaSubsolagem(Bus bus)
        : ModeloAplicacaoControladorSilvicultura(bus, IdentidadeTipoControladorSilvicultura.Subsolagem);

    public class ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas(Bus bus)
        : ModeloAplicacaoControladorSilvicultura(bus, IdentidadeTipoControladorSilvicultura.BlocoDeValvulas)
    {
        /// <summary>One entry per section of the running controller; the device side switches them.</summary>
        public ObservableCollection<ConfiguracaoSecao> StatusDasSessoes { get; } = new();

        protected override async Task<Controlador> CriarControlador()
        {
            var controlador = await base.CriarControlador();
            var secoes = controlador?.ConfiguracaoControlador.SessaoDeTrabalho.Secoes.Count ?? 0;
            while (StatusDasSessoes.Count > secoes) StatusDasSessoes.RemoveAt(StatusDasSessoes.Count - 1);
            while (StatusDasSessoes.Count < secoes) StatusDasSessoes.Add(new ConfiguracaoSecao());
            return controlador;
        }
    }
}

namespace Solribex.Maquina.Controladores.Silvicultura.ModeloAplicacao.Utils
{
    public static class Extensoes
    {
        public static bool ApproximatelyEquals(this float valor, float outro, float tolerancia) => Math.Abs(valor - outro) <= tolerancia;

        public static void AddRange<T>(this ICollection<T> colecao, IEnumerable<T> itens)
        {
            foreach (var item in itens) colecao.Add(item);
        }
    }
}
