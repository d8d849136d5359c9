using System.Diagnostics;
using System.Threading.Tasks;
using Solribex.Maquina.Controladores.ModeloAplicacao;
using Solribex.Maquina.Controladores.Mensagens.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Controladores.Silvicultura.ModeloAplicacao;
using Solribex.Maquina.Mensagens.ModuloControlador.Telemetria.Dados;
using Solribex.Mathematics.Model.Drawing;
using Solribex.Mathematics.Model.Legends;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos.ModuloSensorDeMudaSimulado.Configuracao;

/// <summary>
///     Using a backing field and a primary constructor parameter was not done as it can cause
///     unexpected behavior in some cases.
///     More infos here:
///     - http://blog.ploeh.dk/2011/05/31/AttributesaredeprecatedinC40/
///     - http://stackoverflow.com/questions/7724171/c-sharp-support-for-class-constructor-parameters
/// </summary>
/// <seealso href="https://stackoverflow.com/questions/34399673/constructor-parameters-with-data-annotations-in-c-sharp-6/34399748#34399748"/>
public class ModeloApresentacaoConfiguracaoMapaSensorDeMudaSimulado : PresentationModelBase<Void, Void>
{
    /// <summary>
    /// Monitor de dispositivos.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private MonitorDispositivos _monitorDispositivos;

    /// <summary>
    /// ModeloAplicacaoControladorSilvicultura.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private ModeloAplicacaoControladorSilviculturaSensorDeMuda _modeloAplicacaoControladorSilviculturaSensorDeMuda;

    /// <summary>
    /// A legenda de a propriedade coleção de telemetria.
    /// </summary>
    private LegendWithPaint legendaTelemetriaApontamentoAlarme =
        new LegendaFixa(Colors.Red, new Paint(1, Colors.Red, true));

    /// <summary>
    /// A legenda de a propriedade coleção de telemetria.
    /// </summary>
    private LegendWithPaint legendaTelemetriaPontual =
        new LegendaFixa(Colors.Blue, new Paint(1, Colors.Blue, true));

    /// <summary>
    /// A legenda intermitente de a propriedade coleção de telemetria.
    /// </summary>
    private LegendWithPaint legendaTelemetriaIntermitente =
        new LegendaFixa(Colors.Yellow, new Paint(1, Colors.Yellow));

    /// <summary>
    /// A legenda continua resumida de a propriedade coleção de telemetria.
    /// </summary>
    private LegendWithPaint legendaTelemetriaContinuaResumida = new LegendaFixa(new Color(150, 118, 253, 158),
        new Paint(0, new Color(0, 118, 253, 158), true));

    /// <summary>
    /// A legenda continua de a propriedade coleção de telemetria.
    /// </summary>
    private LegendWithPaint legendaTelemetriaContinua =
        new LegendaFixa(new Color(150, 118, 253, 158), new Paint(0, new Color(150, 118, 253, 158), true));

    /// <summary>
    /// The controller model is passed in once here; the legend fields are already initialised
    /// before this body runs, so any device handled later gets the same shared legend instances.
    /// </summary>
    public ModeloApresentacaoConfiguracaoMapaSensorDeMudaSimulado(
        ModeloAplicacaoControladorSilviculturaSensorDeMuda modeloAplicacaoControladorSilviculturaSensorDeMuda)
    {
        ModeloAplicacaoControladorSilviculturaSensorDeMuda = modeloAplicacaoControladorSilviculturaSensorDeMuda;
    }

    /// <summary>
    /// MonitorDispositivos
    /// </summary>
    public MonitorDispositivos MonitorDispositivos
    {
        get => _monitorDispositivos;
        private set
        {
            // Assigning the same monitor again raises no change notification, so bindings are not
            // refreshed needlessly.
            if (Equals(_monitorDispositivos, value))
                return;
            _monitorDispositivos = value;
            OnPropertyChanged(nameof(MonitorDispositivos));
        }
    }

    /// <summary>
    /// ModeloAplicacaoControladorSensorDeMuda
    /// </summary>
    public ModeloAplicacaoControladorSilviculturaSensorDeMuda ModeloAplicacaoControladorSilviculturaSensorDeMuda
    {
        get => _modeloAplicacaoControladorSilviculturaSensorDeMuda;
        set
        {
            if (Equals(_modeloAplicacaoControladorSilviculturaSensorDeMuda, value))
                return;
            _modeloAplicacaoControladorSilviculturaSensorDeMuda = value;
            OnPropertyChanged(nameof(ModeloAplicacaoControladorSilviculturaSensorDeMuda));
        }
    }

    /// <summary>
    /// Set monitor dispositivos.
    /// </summary>
    public void SetMonitorDispositivos(MonitorDispositivos monitorDispositivos)
    {
        // Goes through the private setter so the change notification is raised exactly as for any
        // other assignment.
        MonitorDispositivos = monitorDispositivos;
        MonitorDispositivos.MonitorDispositivosTrabalhandoPorAplicacao.DispositivosTrabalhandoPorAplicacao.CollectionChanged -= OnDispositivosTrabalhandoPorAplicacao_ColecaoAlterada;
        MonitorDispositivos.MonitorDispositivosTrabalhandoPorAplicacao.DispositivosTrabalhandoPorAplicacao.CollectionChanged += OnDispositivosTrabalhandoPorAplicacao_ColecaoAlterada;
    }

    protected override Task OnRunStarting(Void input)
    {
        return Task.CompletedTask;
    }

    protected override Task OnRunFinishing()
    {
        return Task.CompletedTask;
    }

    /// <summary>
    /// Dispositivos trabalhando por aplicacao_ coleção alterada.
    /// </summary>
    private void OnDispositivosTrabalhandoPorAplicacao_ColecaoAlterada(object sender,
        System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        // Remove and Reset events can arrive with NewItems null, so they return here before the
        // switch is reached.
        if (e.NewItems is null) return;

        switch (e.Action)
        {
            case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
            case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
            {
                // Every added or replaced device gets the legends of this screen, overwriting
                // whatever legend it carried before.
                foreach (var dispositivo in e.NewItems
                             .Cast<Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosTrabalhandoPorAplicacao.DispositivoTrabalhandoPorAplicacao>())
                {
                    // Altera legenda de cor da telemetria de apontamento de alarme
                    dispositivo.ColecaoApontamentoAlarme.Legenda = legendaTelemetriaApontamentoAlarme;

                    // Altera legenda para a cor azul da telemetria pontual
                    dispositivo.ColecaoTelemetriaPontual.Legenda = legendaTelemetriaPontual;
                    // The summarised point layer reuses the full point legend, so both draw in the
                    // same blue.
                    dispositivo.ColecaoTelemetriaPontualResumida.Legenda = legendaTelemetriaPontual;

                    // Altera legenda para a cor amarela da telemetria intermitente
                    dispositivo.ColecaoTelemetriaIntermitente.Legenda = legendaTelemetriaIntermitente;
                    // The summarised intermittent layer likewise shares the yellow legend with the
                    // full one.
                    dispositivo.ColecaoTelemetriaIntermitenteResumida.Legenda = legendaTelemetriaIntermitente;

                    // Alterado legenda para a cor verde da telemetria continua
                    dispositivo.ColecaoTelemetriaContinua.Legenda = legendaTelemetriaContinua;
                    // Only the continuous layer has a separate summarised legend: its paint uses
                    // alpha 0 where the full one uses 150.
                    dispositivo.ColecaoTelemetriaContinuaResumida.Legenda = legendaTelemetriaContinuaResumida;
                }
            }
                break;
            // Removed, moved and reset devices need no legend change, so these cases do nothing.
            case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                break;
            case System.Collections.Specialized.NotifyCollectionChangedAction.Move:
                break;
            case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
                break;
        }
    }
}
