// Stand-in for the machine terminal that loads the app (the host, which is not rebuilt): it registers
// the services the terminal hands to the app — bus, dialog, navigation, synchronization context, the
// device session, the application models, the machine store and the embedded machine stand-in.
using Microsoft.Extensions.DependencyInjection;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Infraestrutura.Dependency;
using Solribex.Maquina.Cadastro;
using Solribex.Maquina.Controladores.Silvicultura.ModeloAplicacao;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloSimulado.ModuloPosicao;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDoDispositivo.Dados;
using Solribex.Presentation.View;

namespace Solribex.Maquina.Apresentacao;

public sealed class ServicosTerminal(SessaoDoDispositivo sessaoDoDispositivo) : ContainerBuilder
{
    public override void Register(IServiceCollection services)
    {
        services.AddSingleton<Bus>();
        services.AddSingleton<MessageDialog>();
        services.AddSingleton<NavigationController>();
        services.AddSingleton(new SynchronizationContext());
        services.AddSingleton(sessaoDoDispositivo);
        services.AddSingleton(provider => new ArmazenamentoMaquina(provider.GetRequiredService<Bus>(),
            sessaoDoDispositivo.Identidade.IdentidadeDispositivo));
        services.AddSingleton<EmbarcadoSimulado>();
        services.AddSingleton<ModeloAplicacaoControladorSilviculturaSensorDeMuda>();
        services.AddSingleton<ModeloAplicacaoControladorSilviculturaMarcadorDeCovas>();
        services.AddSingleton<ModeloAplicacaoControladorSilviculturaSubsolagem>();
        services.AddSingleton<ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas>();
    }

    /// <summary>Builds the container from the app's composition root and the terminal's services,
    /// with the machine store and the embedded machine already answering on the bus.</summary>
    public static ServiceProvider Construir(ContainerBuilder raizDeComposicao, SessaoDoDispositivo sessaoDoDispositivo)
    {
        var provider = ContainerBuilder.Build(raizDeComposicao, new ServicosTerminal(sessaoDoDispositivo));
        provider.GetRequiredService<ArmazenamentoMaquina>();
        provider.GetRequiredService<EmbarcadoSimulado>();
        return provider;
    }
}
