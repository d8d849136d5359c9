// The machine terminal's part and no more: builds the container from the app's composition root and
// the terminal's services, resolves the app, starts it and prints the screen on top of the stack.
using Microsoft.Extensions.DependencyInjection;
using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
using Solribex.Maquina.Apresentacao;
using Solribex.Maquina.Apresentacao.ModeloApresentacao.GerenciarAplicativo.Aplicativos;
using Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos.DependencyInversion;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDoDispositivo.Dados;
using Solribex.Presentation.View;

if (args.Length != 2)
{
    Console.Error.WriteLine("usage: Exemplo <device identity> <client identity>");
    return 2;
}

var sessaoDoDispositivo = new SessaoDoDispositivo(new(new IdentidadeDispositivo(args[0])), new(new IdentidadeCliente(args[1])));
using var container = ServicosTerminal.Construir(new ControladorModeloApresentacaoAplicativoSilviculturaRegistration(), sessaoDoDispositivo);
await container.GetRequiredService<AplicativoSpreader>().Iniciar(CancellationToken.None);
Console.WriteLine(container.GetRequiredService<NavigationController>().Stack[^1].GetType().FullName);
return 0;
