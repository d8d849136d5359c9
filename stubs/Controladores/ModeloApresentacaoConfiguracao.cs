// Stand-in for the controller's tool-screen base (Solribex.Maquina.Controladores.ModeloApresentacao
// .Aplicativos) and the terminal's app entry point (Solribex.Maquina.Apresentacao...Aplicativos):
// running a tool screen hands the session to its app model, starts the monitor and the controller.
using System.Windows.Input;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Controladores.Mensagens.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Controladores.ModeloAplicacao;
using Solribex.Maquina.Mensagens.ModuloCapacidade.ConfiguracaoAplicativos.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDoDispositivo.Dados;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos
{
    public abstract class ModeloApresentacaoConfiguracao(Bus bus, MessageDialog messageDialog,
        SynchronizationContext synchronizationContext, NavigationController navigationController,
        MonitorDispositivos monitorDispositivos, ModeloAplicacaoControlador modeloAplicacao)
        : PresentationModelBase<SessaoDoDispositivo, Void>
    {
        public Bus Bus { get; } = bus;

        public NavigationController NavigationController { get; } = navigationController;

        public MonitorDispositivos MonitorDispositivos { get; } = monitorDispositivos;

        /// <summary>Stops the tool's controller.</summary>
        public ICommand ComandoFinalizar => modeloAplicacao.ComandoFinalizar;

        /// <summary>Which of the application's configurations this tool is.</summary>
        protected abstract IdentidadeConfiguracaoAplicativo IdentidadeConfiguracaoAplicativo { get; }

        protected override async Task OnRunStarting(SessaoDoDispositivo input)
        {
            modeloAplicacao.Iniciar(input);
            MonitorDispositivos.Iniciar(modeloAplicacao);
            await modeloAplicacao.ComandoInicializar.ExecuteAsync();
        }
    }
}

namespace Solribex.Maquina.Apresentacao.ModeloApresentacao.GerenciarAplicativo.Aplicativos
{
    /// <summary>An app the terminal can start.</summary>
    public interface AplicativoSpreader
    {
        Task Iniciar(CancellationToken cancellationToken);
    }
}
