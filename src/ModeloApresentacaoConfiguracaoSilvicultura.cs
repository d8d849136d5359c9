using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Controladores.Silvicultura.ModeloAplicacao;
using Solribex.Maquina.Controladores.Mensagens.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Controladores.ModeloApresentacao.Aplicativos;
using Solribex.Maquina.Mensagens.ModuloCapacidade.Aplicativos.Dados;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Aplicativos;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;
using System;
using System.Windows.Input;
using System.Collections.ObjectModel;
using Solribex.Mathematics.Model.GeoMapping;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.Trabalhos.Dados;

namespace Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos;

/// <summary>
/// Modelo de apresentação da tela de configuração do aplicativo Silvicultura
/// </summary>
public abstract class ModeloApresentacaoConfiguracaoSilvicultura:ModeloApresentacaoConfiguracao
{
	/// <summary>
	/// Contrói a classe a partir de suas dependências
	/// </summary>
	/// <param name="bus">Sistema de distribuição de mensagens</param>
	/// <param name="messageDialog">Central de mensagens dialogáveis para o UseCase</param>
	/// <param name="synchronizatonContext">O contexto de sincronismo com a thread principal</param>
	/// <param name="navigationController">O navigationController</param>
	protected ModeloApresentacaoConfiguracaoSilvicultura(
		Bus bus,
		MessageDialog messageDialog,
		SynchronizationContext synchronizatonContext,
		NavigationController navigationController,
		MonitorDispositivos monitorDispositivos,
		ModeloAplicacaoControladorSilvicultura modeloAplicacaoControladorSilvicultura
		) : base(bus, messageDialog, synchronizatonContext, navigationController,monitorDispositivos, modeloAplicacaoControladorSilvicultura)
	{
		this.ModeloAplicacaoControladorSilvicultura = modeloAplicacaoControladorSilvicultura;

		// Both maps start as empty Body maps, so the view never binds to a null map.
		ShapeMap = new(ShapeType.Body);
		ShapeMapKdTree= new(ShapeType.Body);
		// Both commands run the virtual tasks below, whose default does nothing; subclasses
		// override them to talk to the equipment.
		ComandoObterEletronica = new SynchronizedCommand(TaskObterEletronica, SynchronizationBehavior.ComplexComputation);
		ComandoAlterarEletronica = new SynchronizedCommand(TaskAlterarEletronica, SynchronizationBehavior.ComplexComputation);

	}
	/// <summary>
	/// O ModeloAplicacao
	/// </summary>
	public ModeloAplicacaoControladorSilvicultura ModeloAplicacaoControladorSilvicultura { get; }
	/// <summary>
	/// Comando do sistema para obter a Configuracao eletronica dos equipamentos
	/// </summary>
	public ICommand ComandoObterEletronica { get; }
	/// <summary>
	/// Comando do sistema para alterar a Configuracao eletronica dos equipamentos
	/// </summary>
	public ICommand ComandoAlterarEletronica { get; }
	public ObservableCollection<InformacaoShapePoligono> ColecaoDeInformacaoShapePoligono { get; } = new();
	public ObservableCollection<InformacaoShapeLinha> ColecaoDeInformacaoShapeLinha { get; } = new();
	public ObservableCollection<InformacaoShapePonto> ColecaoDeInformacaoShapePonto { get; } = new();
	private ShapeMap shapeMap;
	public ShapeMap ShapeMap
    {
        get => shapeMap; set
        {
            // Setting the same map again raises no change notification, so the view does not
            // redraw.
            if (Equals(shapeMap, value))
                return;
            shapeMap= value;
            OnPropertyChanged();
        }
    }
    private ShapeMap shapeMapKdTree;
    public ShapeMap ShapeMapKdTree
    {
        get => shapeMapKdTree; set
        {
            if (Equals(shapeMapKdTree, value))
                return;
            shapeMapKdTree = value;
            OnPropertyChanged();
        }
    }



    /// <summary>
    /// Every subclass builds its configuration identity from this fixed application identity plus
    /// its own number.
    /// </summary>
    protected IdentidadeAplicativo IdentidadeAplicativo => FabricaIdentidadeAplicativo.Silvicultura;

    /// <summary>
    /// Sai da tela registra cancelamento do usuário
    /// </summary>
    public async Task FuncaoVoltar()
	{
        // Finishing comes first, then the device monitor stops, and only then is the screen
        // removed from navigation.
        ComandoFinalizar.Execute(null);
        
		MonitorDispositivos.Parar();
		// WithSync is applied to the pop so that it completes under the framework's
		// synchronization handling.
		await NavigationController.PopAsync(this).WithSync();
	}
	/// <summary>
	/// Informa parametroseletronica para a máquina
	/// </summary>
	/// <returns>Tarefa de informar parametroseletronica</returns>
	protected virtual Task TaskAlterarEletronica() => Task.CompletedTask;

	/// <summary>
	/// Obtém parametroseletronica para a máquina
	/// </summary>
	/// <returns>Tarefa de obter parametroseletronica</returns>
	protected virtual Task TaskObterEletronica() => Task.CompletedTask;
}
