/*
 * Holds an editable work width and the X/Y offsets from the GPS to the sensor for a silviculture
 * controller, and fills them from the application model's controller configuration each time its
 * Controlador property changes. The save command compares these values with the stored session
 * configuration. A width change is split evenly across the existing sections and written through
 * the repository. An offset change reads the record, replaces its offset and writes it back. After
 * either change the controller is stopped, the code waits until the device monitor shows no
 * selected working device, and the controller is started again.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;
using Length = Solribex.Mathematics.Model.Dimensions.Length;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.DispositivosControlando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.DispositivosControlando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.TiposAplicacao;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.TiposControlador;
using Solribex.Maquina.Controladores.Mensagens.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Controladores.Silvicultura.ModeloAplicacao;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando;
using Solribex.Mathematics.Model.Geographic;

namespace Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos.ModuloSensorDeMuda.Configuracao;

/// <summary>
/// Takes no input and returns no output; all of its state lives in the properties below and in the
/// application model passed to the constructor.
/// </summary>
public class ModeloApresentacaoConfiguracaoSensorDeMuda : PresentationModelBase<Void, Void>
{
    private readonly Bus bus;
    private readonly MessageDialog messageDialog;
    /// <summary>
    /// Stays null until SetMonitorDispositivos is called, and while it is null ReiniciarControlador
    /// returns without stopping or starting anything.
    /// </summary>
    private MonitorDispositivos? monitorDispositivos;
    /// <summary>
    /// Shown as one total width for editing; on save it is compared with the sum of the section
    /// widths.
    /// </summary>
    private Length.Metre larguraDoTrabalho;
    /// <summary>
    /// Editable offsets, compared on save with the stored Deslocamento X and Y.
    /// </summary>
    private Length.Metre metreGpsAteOSensorX;
    private Length.Metre metreGpsAteOSensorY;
    private ICommand? comandoSalvar;

    public ModeloApresentacaoConfiguracaoSensorDeMuda(Bus bus, 
        MessageDialog messageDialog, 
        ModeloAplicacaoControladorSilviculturaSensorDeMuda modeloAplicacaoControladorSilviculturaSensorDeMuda)
    {
        this.bus = bus;
        this.messageDialog = messageDialog;
        ModeloAplicacaoControladorSilviculturaSensorDeMuda = modeloAplicacaoControladorSilviculturaSensorDeMuda;
        // With this subscription, the editable fields are refilled whenever the application model
        // reports a new controller.
        ModeloAplicacaoControladorSilviculturaSensorDeMuda.PropertyChanged += OnModeloApresentacaoControladorPropiedadeTrocada;

        ComandoSalvar = new SynchronizedCommand(FuncaoSalvar);
    }

    public ICommand? ComandoSalvar
    {
        get => comandoSalvar;
        set
        {
            // Raises no change notification when the same command instance is assigned again.
            if (Equals(comandoSalvar, value)) return;
            comandoSalvar = value;
            OnPropertyChanged(nameof(ComandoSalvar));
        }
    }

    public ModeloAplicacaoControladorSilviculturaSensorDeMuda ModeloAplicacaoControladorSilviculturaSensorDeMuda { get;}


    public Length.Metre LarguraDoTrabalho
    {
        get => larguraDoTrabalho;
        set
        {
            // An unchanged value raises no notification, so refreshing from the controller only
            // notifies bindings for values that differ.
            if (larguraDoTrabalho == value) return;
            larguraDoTrabalho = value;
            OnPropertyChanged(nameof(LarguraDoTrabalho));
        }
    }

    public Length.Metre MetreGpsAteOSensorX
    {
        get => metreGpsAteOSensorX;
        set
        {
            if (metreGpsAteOSensorX == value) return;
            metreGpsAteOSensorX = value;
            OnPropertyChanged(nameof(MetreGpsAteOSensorX));
        }
    }

    public Length.Metre MetreGpsAteOSensorY
    {
        get => metreGpsAteOSensorY;
        set
        {
            if (metreGpsAteOSensorY == value) return;
            metreGpsAteOSensorY = value;
            OnPropertyChanged(nameof(MetreGpsAteOSensorY));
        }
    }

    /// <summary>
    /// Must be called before a save that should restart the controller; otherwise the changes are
    /// written but no restart happens.
    /// </summary>
    public void SetMonitorDispositivos(MonitorDispositivos monitor)
    {
        monitorDispositivos = monitor;
    }

    protected override Task OnRunStarting(Void input)
    {
        return Task.CompletedTask;
    }

    protected override Task OnRunFinishing()
    {
        return Task.CompletedTask;
    }

    private void OnModeloApresentacaoControladorPropiedadeTrocada(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Only Controlador changes refresh the fields; notifications for any other property are
        // ignored.
        if (e.PropertyName != nameof(ModeloAplicacaoControladorSilviculturaSensorDeMuda.Controlador)) return;
        
        if (ModeloAplicacaoControladorSilviculturaSensorDeMuda.Controlador == null)
        {
        }
        else
        {
            // The total is the sum of all section widths, e.g. three sections of 1.5 m give 4.5 m.
            var larguraTotal = ModeloAplicacaoControladorSilviculturaSensorDeMuda.Controlador.ConfiguracaoControlador.SessaoDeTrabalho.Secoes.Sum(x => x.Largura.Value);
            LarguraDoTrabalho = new Length.Metre(larguraTotal);
            MetreGpsAteOSensorX = ModeloAplicacaoControladorSilviculturaSensorDeMuda.Controlador.ConfiguracaoControlador.SessaoDeTrabalho.Deslocamento.X;
            MetreGpsAteOSensorY =ModeloAplicacaoControladorSilviculturaSensorDeMuda.Controlador.ConfiguracaoControlador.SessaoDeTrabalho.Deslocamento.Y;
        }
    }

    private async void FuncaoSalvar()
    {
        // Save does nothing unless both an identity and a controller are present.
        if (ModeloAplicacaoControladorSilviculturaSensorDeMuda.Identidade != null && ModeloAplicacaoControladorSilviculturaSensorDeMuda.Controlador != null)
        {
            // The distance parameter is saved through the application model's own command when it
            // differs from the stored value; this step alone does not trigger the restart below.
            if (!Equals(ModeloAplicacaoControladorSilviculturaSensorDeMuda.ParametrosEditavel.Distancia, 
                    ModeloAplicacaoControladorSilviculturaSensorDeMuda.Parametros.Distancia))
            {
                ModeloAplicacaoControladorSilviculturaSensorDeMuda.ComandoAlteraParametro.Execute(null);
            }

            var deveAlterarParametro = false;
            // These values are read before any write below and act as the baseline for both
            // comparisons.
            var x = ModeloAplicacaoControladorSilviculturaSensorDeMuda.Controlador.ConfiguracaoControlador.SessaoDeTrabalho.Deslocamento.X;
            var y = ModeloAplicacaoControladorSilviculturaSensorDeMuda.Controlador.ConfiguracaoControlador.SessaoDeTrabalho.Deslocamento.Y;
            var largura = ModeloAplicacaoControladorSilviculturaSensorDeMuda.Controlador.ConfiguracaoControlador.SessaoDeTrabalho.Secoes.Sum(x => x.Largura.Value);

            // Tolerance of 0.01 m: with 4.5 m stored, an edit to 4.505 m writes nothing, while an
            // edit to 6.0 m rewrites the sections.
            if (Math.Abs(largura - LarguraDoTrabalho.Value) > 0.01)
            {
                // One entry per existing section, so the section count stays the same and only
                // each width changes.
                var larguras = new Length.Metre[ModeloAplicacaoControladorSilviculturaSensorDeMuda.Controlador.ConfiguracaoControlador.SessaoDeTrabalho.Secoes.Count];

                for (var index = 0; index < larguras.Length; index++)
                {
                    // Each section gets an equal share, e.g. 6.0 m over three sections gives 2.0 m
                    // each.
                    larguras[index] = LarguraDoTrabalho / ModeloAplicacaoControladorSilviculturaSensorDeMuda.Controlador.ConfiguracaoControlador.SessaoDeTrabalho.Secoes.Count;
                }
                
                   // Writes the new per-section widths for this device identity and controller
                   // type.
                   var dispositivoControlando = await RepositorioDispositivoControlandoSilvicultura
                    .ObterOuInicializar(bus, 
                        ModeloAplicacaoControladorSilviculturaSensorDeMuda.Identidade.IdentidadeDispositivo,
                        ModeloAplicacaoControladorSilviculturaSensorDeMuda.Identidade.IdentidadeDispositivo,
                        (IdentidadeTipoControladorSilvicultura)ModeloAplicacaoControladorSilviculturaSensorDeMuda.IdentidadeTipoControlador.Valor,
                        larguras).NoSync();
                
                
                if (dispositivoControlando.TryGetValue(out var result, out var error))
                {
                    
                }
                else
                {
                    // If the width write fails, the error is shown, this model finishes and the
                    // process exits.
                    await messageDialog.ShowAsync(error.ToString(), "Erro Trocando Secoes Fechando Aplicacao", EventLevel.Error).WithSync();
                    await Finish(Void.Value).WithSync();
                    Environment.Exit(0);
                }
                
                
                // A width change requires the controller restart at the end.
                deveAlterarParametro = true;
            }

            // Uses the baseline offsets read before the width write, so the two checks do not
            // affect each other.
            if (x != MetreGpsAteOSensorX || y != MetreGpsAteOSensorY)
            {
                var dispositivoControlando = await RepositorioDispositivoControlandoSilvicultura
                    .Obter(bus, 
                        ModeloAplicacaoControladorSilviculturaSensorDeMuda.Identidade.IdentidadeDispositivo,
                        ModeloAplicacaoControladorSilviculturaSensorDeMuda.Identidade.IdentidadeDispositivo,
                        (IdentidadeTipoControladorSilvicultura)ModeloAplicacaoControladorSilviculturaSensorDeMuda.IdentidadeTipoControlador.Valor).NoSync();

                // If the record cannot be read, the error is shown and the offset change does not
                // by itself trigger a restart.
                if (dispositivoControlando.TryGetValue(out DispositivoControlando<ParametroTipoAplicacaoSilvicultura>? value, out var error))
                {
                    // Only the offset of the record that was read is replaced; every other field
                    // is written back as read.
                    value.Deslocamento = new PositionUtm2D(MetreGpsAteOSensorX, MetreGpsAteOSensorY);
                    var retorno = await RepositorioDispositivoControlandoSilvicultura.Alterar(bus, ModeloAplicacaoControladorSilviculturaSensorDeMuda.Identidade.IdentidadeDispositivo, value, CancellationToken.None).NoSync();
                    // Any result other than Nenhum counts as a failure and closes the application.
                    switch (retorno)
                    {
                        case AvisosDispositivoControlando.Nenhum:
                            break;
                        default:
                            await messageDialog.ShowAsync(retorno.ToString(), "Erro Trocando Deslocamento Fechando Aplicacao", EventLevel.Error).WithSync();
                            await Finish(Void.Value).WithSync();
                            Environment.Exit(0);
                            break;
                    }
                    // An offset write that succeeds also requires the restart.
                    deveAlterarParametro = true;
                }
                else
                {
                    await messageDialog.ShowAsync(error.ToString(), "Erro Trocando Deslocamento", EventLevel.Error).WithSync();
                }
            }
            
            // The restart runs at most once per save, even when both the width and the offset
            // changed.
            if(deveAlterarParametro)
                await ReiniciarControlador().NoSync();
        }
    }
    
    private async Task ReiniciarControlador()
    {
        if (monitorDispositivos == null) return;

        // The controller is stopped first, because the new configuration is picked up only when it
        // starts again.
        ModeloAplicacaoControladorSilviculturaSensorDeMuda.ComandoFinalizar.Execute(null);

            int cont = 0;
            // Polls every 500 ms; after the tenth poll (about five seconds) without the selection
            // clearing, it shows an error, finishes and exits the process.
            while( monitorDispositivos.MonitorDispositivosTrabalhando.Selecionado!= null)
            {
                await Task.Delay(500).NoSync();
                cont++;
                if (cont >= 10)
                {
                    await messageDialog.ShowAsync("Erro trocando largura fechando aplicação", "Erro", EventLevel.Error).WithSync();
                    await Finish(Void.Value).WithSync();
                    Environment.Exit(0);
                }
            }

        // The controller is started only after the monitor shows no selected working device.
        ModeloAplicacaoControladorSilviculturaSensorDeMuda.ComandoInicializar.Execute(null);
    }
    
}
