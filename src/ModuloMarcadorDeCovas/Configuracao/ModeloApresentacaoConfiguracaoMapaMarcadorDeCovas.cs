/*
 * Assigns fixed colour legends to each device's alarm and telemetry collections as devices are
 * added to the monitor's per-application working-devices collection. The caller passes the device
 * monitor to SetMonitorDispositivos, which exposes it as a bindable property and subscribes to
 * that collection's change event. Each device that is added or that replaces another has its seven
 * collections given one of the five legend instances held by this object, so every device shares
 * the same legend objects. The run hooks do no work, and legends are set only through the
 * collection event.
 */
namespace Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos.ModuloMarcadorDeCovas.Configuracao;

using System.Collections.Specialized;
using System.Diagnostics;
using Mathematics.Model;
using Mathematics.Model.Drawing;
using Mathematics.Model.Legends;
using Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosTrabalhandoPorAplicacao;
using Maquina.Controladores.Mensagens.DispositivosTrabalhandoPorAplicacao;
using Maquina.Controladores.ModeloAplicacao;
using Maquina.Controladores.Silvicultura.ModeloAplicacao;
using Presentation.View.UseCase;

public class ModeloApresentacaoConfiguracaoMapaMarcadorDeCovas : PresentationModelBase<Void, Void>
{
    public ModeloApresentacaoConfiguracaoMapaMarcadorDeCovas(
        ModeloAplicacaoControladorSilviculturaMarcadorDeCovas modeloAplicacaoControladorSilviculturaMarcadorDeCovas)
    {
        ModeloAplicacaoControladorSilviculturaMarcadorDeCovas = modeloAplicacaoControladorSilviculturaMarcadorDeCovas;
    }
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private MonitorDispositivos? monitorDispositivos;

    public MonitorDispositivos? MonitorDispositivos
    {
        get { return monitorDispositivos; }
        private set
        {
            // Setting the same instance again raises no PropertyChanged.
            if (Equals(monitorDispositivos, value)) return;
            this.monitorDispositivos = value;
            this.OnPropertyChanged(nameof(MonitorDispositivos));
        }
    }

    /// <summary>
    /// These instances are assigned to every device as they are, so all devices reference the same
    /// legend objects rather than copies made here.
    /// </summary>
    Mathematics.Model.Drawing.LegendWithPaint legendaTelemetriaApontamentoAlarme = new LegendaFixa(Colors.Red, new Paint(1, Colors.Red, true));
    Mathematics.Model.Drawing.LegendWithPaint legendaTelemetriaPontual = new LegendaFixa(Colors.Blue, new Paint(1, Colors.Blue, true));
    Mathematics.Model.Drawing.LegendWithPaint legendaTelemetriaIntermitente = new LegendaFixa(Colors.Yellow, new Paint(1, Colors.Yellow, true));

    /// <summary>
    /// The legend colour is the same as for the continuous legend below, but the paint's first
    /// colour component is 0 instead of 150 and the paint's first argument is 0, as in the
    /// continuous paint, not 1 as in the three legends above.
    /// </summary>
    Mathematics.Model.Drawing.LegendWithPaint legendaTelemetriaContinuaResumida = new LegendaFixa(new Color(150,
        118, 253, 158), new Paint(0, new Color(0, 118, 253, 158), true));
    Mathematics.Model.Drawing.LegendWithPaint legendaTelemetriaContinua = new LegendaFixa(new Color(150, 118, 253, 158),
        new Paint(0, new Color(150, 118, 253, 158), true));

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private ModeloAplicacaoControladorSilviculturaMarcadorDeCovas? modeloAplicacaoControladorSilviculturaMarcadorDeCovas;
    public ModeloAplicacaoControladorSilviculturaMarcadorDeCovas? ModeloAplicacaoControladorSilviculturaMarcadorDeCovas
    {
        get { return modeloAplicacaoControladorSilviculturaMarcadorDeCovas; }
        set
        {
            if (Equals(modeloAplicacaoControladorSilviculturaMarcadorDeCovas, value)) return;
            this.modeloAplicacaoControladorSilviculturaMarcadorDeCovas = value;
            this.OnPropertyChanged(nameof(ModeloAplicacaoControladorSilviculturaMarcadorDeCovas));
        }
    }

    /// <summary>
    /// Devices already in the collection when this runs get no legends from here. Only later Add or
    /// Replace events set them.
    /// </summary>
    public void SetMonitorDispositivos(MonitorDispositivos monitorDispositivos)
    {
        MonitorDispositivos = monitorDispositivos;
        if (MonitorDispositivos == null)
            return;
        // Removing the handler before adding it keeps a single subscription when the same monitor
        // is passed more than once.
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

    private void OnDispositivosTrabalhandoPorAplicacao_ColecaoAlterada(object sender, NotifyCollectionChangedEventArgs e)
    {
        // NewItems is null for Remove and Reset, so those actions return here.
        if (e.NewItems == null)
            return;
        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add:
            case NotifyCollectionChangedAction.Replace:
                foreach (var item in e.NewItems)
                {
                    // The cast throws InvalidCastException if the collection holds any other type.
                    var dispositivo = (DispositivoTrabalhandoPorAplicacao)item;
                    dispositivo.ColecaoApontamentoAlarme.Legenda = legendaTelemetriaApontamentoAlarme;
                    dispositivo.ColecaoTelemetriaPontual.Legenda = legendaTelemetriaPontual;
                    // The summarised point and intermittent collections share the legend of their
                    // detailed collections. The continuous pair gets two different legends.
                    dispositivo.ColecaoTelemetriaPontualResumida.Legenda = legendaTelemetriaPontual;
                    dispositivo.ColecaoTelemetriaIntermitente.Legenda = legendaTelemetriaIntermitente;
                    dispositivo.ColecaoTelemetriaIntermitenteResumida.Legenda = legendaTelemetriaIntermitente;
                    dispositivo.ColecaoTelemetriaContinua.Legenda = legendaTelemetriaContinua;
                    dispositivo.ColecaoTelemetriaContinuaResumida.Legenda = legendaTelemetriaContinuaResumida;
                }
                break;
            case NotifyCollectionChangedAction.Remove:
                break;
            case NotifyCollectionChangedAction.Move:
                break;
            case NotifyCollectionChangedAction.Reset:
                break;
        }
    }
}
