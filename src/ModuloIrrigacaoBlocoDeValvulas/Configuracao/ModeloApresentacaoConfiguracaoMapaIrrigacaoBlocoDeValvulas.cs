/*
 * Colours the map's telemetry layers for the valve-block irrigation configuration. Five fixed
 * legends are built once, each pairing a colour with a paint. SetMonitorDispositivos stores the
 * device monitor and listens to its collection of devices working per application. When a device
 * is added or replaced in that collection, the handler assigns a legend to each of the device's
 * alarm and telemetry collections. Devices already in the collection before the subscription get
 * no legends from this class.
 */
using System.Collections.Specialized;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Controladores.Mensagens.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Controladores.Silvicultura.ModeloAplicacao;
using Solribex.Mathematics.Model.Drawing;
using Solribex.Mathematics.Model.Legends;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos.ModuloIrrigacaoBlocoDeValvulas.Configuracao
{
    /// <summary>
    /// Modelo de apresentacao do mapa.
    /// </summary>
    public class ModeloApresentacaoConfiguracaoMapaIrrigacaoBlocoDeValvulas: PresentationModelBase<Void, Void>
    {
        /// <summary>
        /// These legend instances are shared by every device that gets added, not copied per
        /// device.
        /// </summary>
        private readonly LegendWithPaint legendaTelemetriaApontamentoAlarme = new LegendaFixa(Colors.Red, new Paint(1, Colors.Red));
        private readonly LegendWithPaint legendaTelemetriaPontual = new LegendaFixa(Colors.Blue, new Paint(1, Colors.Blue));
        private readonly LegendWithPaint legendaTelemetriaIntermitente = new LegendaFixa(Colors.Yellow, new Paint(1, Colors.Yellow));
        /// <summary>
        /// This summarized continuous legend differs from legendaTelemetriaContinua only in its
        /// paint: the paint's first argument and the first component of the paint's colour are 0
        /// instead of 150.
        /// </summary>
        private readonly LegendWithPaint legendaTelemetriaContinuaResumida = new LegendaFixa(new Color(150, 118, 253, 158), new Paint(0, new Color(0, 118, 253, 158)));
        private readonly LegendWithPaint legendaTelemetriaContinua = new LegendaFixa(new Color(150, 118, 253, 158), new Paint(0, new Color(150, 118, 253, 158)));
        private MonitorDispositivos? monitorDispositivos;
        private ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas modeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas;
        /// <summary>
        /// Construtor do modelo da apresentacao
        /// </summary>
        public ModeloApresentacaoConfiguracaoMapaIrrigacaoBlocoDeValvulas(ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas modeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas)
        {
            // Assigns through the property setter, so PropertyChanged is raised for the model
            // unless null is passed.
            ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas = modeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas;
        }

        /// <summary>
        /// Monitor de dispositivos.
        /// </summary>
        public MonitorDispositivos? MonitorDispositivos
        {
            get => monitorDispositivos;
            private set
            {
                if(Equals(monitorDispositivos, value))return;
                monitorDispositivos = value;
                OnPropertyChanged(nameof(MonitorDispositivos));
            }
        }

        /// <summary>
        /// Modelo de aplicação.
        /// </summary>
        public ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas
        {
            get => modeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas;
            set
            {
                if(Equals(modeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas, value))return;
                modeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas = value;
                OnPropertyChanged(nameof(ModeloAplicacaoControladorSilviculturaIrrigacaoBlocoDeValvulas));
            }
        }

        /// <summary>
        /// Configura o monitor de dispositivos
        /// </summary>
        public void SetMonitorDispositivos(MonitorDispositivos monitorDispositivos)
        {
            MonitorDispositivos = monitorDispositivos;
            // Removing the handler before adding it keeps it from being attached twice when the
            // same monitor is set again.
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

        private void OnDispositivosTrabalhandoPorAplicacao_ColecaoAlterada(object? sender, NotifyCollectionChangedEventArgs e)
        {
            // A Reset event carries no NewItems, so it returns here, as does any other event
            // without new items.
            if(e.NewItems == null) return;

            switch(e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                case NotifyCollectionChangedAction.Replace:
                    // Each new item is cast to DispositivoTrabalhandoPorAplicacao, so an item of
                    // any other type throws InvalidCastException.
                    foreach(DispositivoTrabalhandoPorAplicacao item in e.NewItems)
                    {
                        item.ColecaoApontamentoAlarme.Legenda = legendaTelemetriaApontamentoAlarme;
                        item.ColecaoTelemetriaPontual.Legenda = legendaTelemetriaPontual;
                        // Full and summarized point telemetry use one legend instance, and so do
                        // the two intermittent collections below. Changing one of these legends
                        // changes both layers.
                        item.ColecaoTelemetriaPontualResumida.Legenda = legendaTelemetriaPontual;
                        item.ColecaoTelemetriaIntermitente.Legenda = legendaTelemetriaIntermitente;
                        item.ColecaoTelemetriaIntermitenteResumida.Legenda = legendaTelemetriaIntermitente;
                        item.ColecaoTelemetriaContinua.Legenda = legendaTelemetriaContinua;
                        item.ColecaoTelemetriaContinuaResumida.Legenda = legendaTelemetriaContinuaResumida;
                    }
                    break;
                // Remove, Move and Reset leave existing legends untouched. Removed devices keep
                // the shared legend objects.
                case NotifyCollectionChangedAction.Remove:
                    break;
                case NotifyCollectionChangedAction.Move:
                    break;
                case NotifyCollectionChangedAction.Reset:
                    break;
                default:break;
            }
        }
    }

}
