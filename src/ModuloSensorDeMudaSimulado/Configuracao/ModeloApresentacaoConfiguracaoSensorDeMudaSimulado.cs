/*
 * Keeps an editable copy of the controller's total work width and its GPS-to-sensor X/Y offset,
 * and writes back whichever of them the user changed. The three values are loaded only when the
 * wrapped application model raises a change for its Controlador property. Saving compares the
 * edited values with the controller's current session: a width change goes through
 * ObterOuInicializar with new section widths, and an offset change is fetched, modified and stored
 * through Alterar, both over the bus. If either save succeeds, the controller is finalized and
 * initialized again, which needs SetMonitorDispositivos to have been called first. A failed width
 * save, a rejected offset change or a timeout while stopping shows a critical dialog, finishes the
 * model and exits the process.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Solribex;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.DispositivosControlando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.DispositivosControlando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.TiposAplicacao;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.TiposControlador;
using Solribex.Maquina.Controladores.ModeloAplicacao;
using Solribex.Maquina.Controladores.Mensagens.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Controladores.Silvicultura.ModeloAplicacao;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDeTrabalho.Dados;
using Solribex.Mathematics.Model.Dimensions.Length;
using Solribex.Mathematics.Model.Geographic;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos.ModuloSensorDeMudaSimulado.Configuracao
{
    /// <summary>
    /// Both the run input and the run output are Void, and the run hooks do no work, so all of this
    /// model's state comes from the controller's change event and from the save command.
    /// </summary>
    public class ModeloApresentacaoConfiguracaoSensorDeMudaSimulado : PresentationModelBase<Void, Void>
    {
        private readonly Framework.Aplicacao.Messaging.Bus bus;
        private readonly MessageDialog messageDialog;
        /// <summary>
        /// Stays null until SetMonitorDispositivos is called, and while it is null
        /// ReiniciarControlador returns at once, so saved changes are not applied by a restart.
        /// </summary>
        private MonitorDispositivos monitorDispositivos;

        public ModeloApresentacaoConfiguracaoSensorDeMudaSimulado(
            Framework.Aplicacao.Messaging.Bus bus,
            MessageDialog messageDialog,
            ModeloAplicacaoControladorSilviculturaSensorDeMuda modeloAplicacaoControladorSilviculturaSensorDeMuda)
        {
            this.bus = bus;
            this.messageDialog = messageDialog;
            ModeloAplicacaoControladorSilviculturaSensorDeMuda = modeloAplicacaoControladorSilviculturaSensorDeMuda;
            // The three editable properties keep their default values until this handler sees a
            // Controlador change with a non-null controller.
            ModeloAplicacaoControladorSilviculturaSensorDeMuda.PropertyChanged += OnModeloApresentacaoControladorPropriedadeAlterada;
            ComandoSalvar = new SynchronizedCommand(FuncaoSalvar, SynchronizationBehavior.Ignore, true);
        }

        public ICommand ComandoSalvar
        {
            get;
            set
            {
                // Equals compares with the current command, so assigning the same instance again
                // raises no PropertyChanged.
                if (Equals(ComandoSalvar, value))
                    return;
                field = value;
                OnPropertyChanged(nameof(ComandoSalvar));
            }
        }

        public ModeloAplicacaoControladorSilviculturaSensorDeMuda ModeloAplicacaoControladorSilviculturaSensorDeMuda { get; }

        public Metre LarguraDoTrabalho
        {
            get;
            set
            {
                // When the new value equals the current one, nothing is stored and no notification
                // is raised, so reloading identical values does not disturb the view.
                if (field == value) return;
                field = value;
                OnPropertyChanged(nameof(LarguraDoTrabalho));
            }
        }

        public Metre MetreGpsAteOSensorX
        {
            get;
            set
            {
                if (field == value) return;
                field = value;
                OnPropertyChanged(nameof(MetreGpsAteOSensorX));
            }
        }

        public Metre MetreGpsAteOSensorY
        {
            get;
            set
            {
                if (field == value) return;
                field = value;
                OnPropertyChanged(nameof(MetreGpsAteOSensorY));
            }
        }

        /// <summary>
        /// Must be called before a save if the controller is to be restarted after it.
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

        private void OnModeloApresentacaoControladorPropriedadeAlterada(object sender, PropertyChangedEventArgs e)
        {
            // All other property changes are ignored, so edits to parameters on the application
            // model do not overwrite what the user typed here.
            if (e.PropertyName != nameof(ModeloAplicacaoControlador.Controlador))
                return;

            // A controller set to null leaves the last loaded values in place.
            if (ModeloAplicacaoControladorSilviculturaSensorDeMuda.Controlador is null)
                return;

            // Total width is the sum of the section widths, for example three sections of 1.5 give
            // 4.5.
            var larguraAtual = ModeloAplicacaoControladorSilviculturaSensorDeMuda.Controlador.ConfiguracaoControlador.SessaoDeTrabalho.Secoes.Sum(x => x.Largura.Value);
            LarguraDoTrabalho = new Metre(larguraAtual);
            MetreGpsAteOSensorX = ModeloAplicacaoControladorSilviculturaSensorDeMuda.Controlador.ConfiguracaoControlador.SessaoDeTrabalho.Deslocamento.X;
            MetreGpsAteOSensorY = ModeloAplicacaoControladorSilviculturaSensorDeMuda.Controlador.ConfiguracaoControlador.SessaoDeTrabalho.Deslocamento.Y;
        }

        /// <summary>
        /// The command awaits the returned task, so a press while a save runs is dropped; failures
        /// are handled inline by showing a dialog and exiting the process.
        /// </summary>
        private async Task FuncaoSalvar()
        {
            // Without an identity or a controller the save does nothing, and no dialog is shown.
            if (ModeloAplicacaoControladorSilviculturaSensorDeMuda.Identidade is not null &&
                ModeloAplicacaoControladorSilviculturaSensorDeMuda.Controlador is not null)
            {
                // The Distancia parameter is applied through its own command and does not set
                // resultado, so a change to it alone never triggers the restart.
                if (!Equals(ModeloAplicacaoControladorSilviculturaSensorDeMuda.ParametrosEditavel.Distancia, ModeloAplicacaoControladorSilviculturaSensorDeMuda.Parametros.Distancia))
                {
                    ModeloAplicacaoControladorSilviculturaSensorDeMuda.ComandoAlteraParametro.Execute(null);
                }

                // Set to true only when something was persisted, and it decides whether the
                // controller is restarted at the end.
                var resultado = false;

                // Salvar LarguraTrabalho
                var novoX = ModeloAplicacaoControladorSilviculturaSensorDeMuda.Controlador.ConfiguracaoControlador.SessaoDeTrabalho.Deslocamento.X;
                // The stored offset is read before any write, and it is the baseline that the
                // edited X and Y are compared against.
                var novoY = ModeloAplicacaoControladorSilviculturaSensorDeMuda.Controlador.ConfiguracaoControlador.SessaoDeTrabalho.Deslocamento.Y;
                var larguraAtual = ModeloAplicacaoControladorSilviculturaSensorDeMuda.Controlador.ConfiguracaoControlador.SessaoDeTrabalho.Secoes.Sum(x => x.Largura.Value);
                // A tolerance of 0.01 skips small differences: stored 4.5 and edited 4.505 saves
                // nothing, while edited 6 saves.
                if (Math.Abs(larguraAtual - LarguraDoTrabalho.Value) > 0.01)
                {
                    // The section count stays the same and the new width is shared equally, so 6
                    // over 3 sections gives 2 each; with zero sections the array is empty and the
                    // loop never divides.
                    var largurasSecoesView = new Metre[ModeloAplicacaoControladorSilviculturaSensorDeMuda.Controlador.ConfiguracaoControlador.SessaoDeTrabalho.Secoes.Count];
                    for (var i = 0; i < largurasSecoesView.Length; i++)
                    {
                        largurasSecoesView[i] = LarguraDoTrabalho / ModeloAplicacaoControladorSilviculturaSensorDeMuda.Controlador.ConfiguracaoControlador.SessaoDeTrabalho.Secoes.Count;
                    }

                    // Each section gets its new width through ObterOuInicializar, keyed by the
                    // device identity, which is passed twice, and by the controller type cast to
                    // its forestry type.
                    var resultadoAlteracaoLarguraTrabalho = await RepositorioDispositivoControlandoSilvicultura.ObterOuInicializar(bus, ModeloAplicacaoControladorSilviculturaSensorDeMuda.Identidade.IdentidadeDispositivo, ModeloAplicacaoControladorSilviculturaSensorDeMuda.Identidade.IdentidadeDispositivo, (IdentidadeTipoControladorSilvicultura)ModeloAplicacaoControladorSilviculturaSensorDeMuda.IdentidadeTipoControlador.Valor, largurasSecoesView).NoSync();

                    if (!resultadoAlteracaoLarguraTrabalho.TryGetValue(out _, out var erroLargura))
                    {
                        // A failed width save ends the whole application with exit code 0 after
                        // the dialog and Finish, so the offset step is never reached.
                        await messageDialog.ShowAsync(erroLargura.ToString(), "Erro Trocando Secoes Fechando Aplicacao", EventLevel.Critical).WithSync();
                        await Finish(Void.Value).WithSync();
                        Environment.Exit(0);
                    }
                    else
                    {
                        resultado = true;
                    }
                }

                // Salvar Deslocamento
                if (novoX != MetreGpsAteOSensorX || novoY != MetreGpsAteOSensorY)
                {
                    // The current stored record is fetched so that only its offset is replaced,
                    // and the other fields are written back as they were fetched.
                    var resultadoDispositivoControlandoTipoAplicacaoSilviculturaView = await RepositorioDispositivoControlandoSilvicultura.Obter(bus, ModeloAplicacaoControladorSilviculturaSensorDeMuda.Identidade.IdentidadeDispositivo, ModeloAplicacaoControladorSilviculturaSensorDeMuda.Identidade.IdentidadeDispositivo, (IdentidadeTipoControladorSilvicultura)ModeloAplicacaoControladorSilviculturaSensorDeMuda.IdentidadeTipoControlador.Valor).NoSync();
                    if (resultadoDispositivoControlandoTipoAplicacaoSilviculturaView.TryGetValue(out var item, out var errors))
                    {
                        // The edited X and Y together form the new UTM offset, even if only one of
                        // them changed.
                        item.Deslocamento = new PositionUtm2D(MetreGpsAteOSensorX, MetreGpsAteOSensorY);
                        var resultadoAlteracao = await RepositorioDispositivoControlandoSilvicultura.Alterar(bus, ModeloAplicacaoControladorSilviculturaSensorDeMuda.Identidade.IdentidadeDispositivo, item).NoSync();
                        // Any result other than Valido is treated as fatal, the same way a failed
                        // width save is.
                        if (resultadoAlteracao != AvisosDispositivoControlando.Valido)
                        {
                            await messageDialog.ShowAsync(resultadoAlteracao.ToString(), "Erro Trocando Deslocamento Fechando Aplicacao", EventLevel.Critical).WithSync();
                            await Finish(Void.Value).WithSync();
                            Environment.Exit(0);
                        }
                        resultado = true;
                    }
                    else
                    {
                        // A failed fetch shows the error; resultado is not set by this block.
                        await messageDialog.ShowAsync(errors.ToString(), "Erro Trocando Deslocamento", EventLevel.Critical).WithSync();
                    }
                }

                // If either the width or the offset was saved, the controller is restarted so the
                // new configuration takes effect.
                if (resultado)
                {
                    await ReiniciarControlador().NoSync();
                }
            }
        }

        /// <summary>
        /// The controller is stopped, then polled until the device monitor no longer has a selected
        /// working device, and only then started again.
        /// </summary>
        private async Task ReiniciarControlador()
        {
            if (monitorDispositivos is null)
                return;

            // Fechar
            ModeloAplicacaoControladorSilviculturaSensorDeMuda.ComandoFinalizar.Execute(null);
            // The selection is polled every 500 ms, and after 10 polls, about 5 seconds, the wait
            // gives up.
            var cont = 0;
            while (monitorDispositivos.MonitorDispositivosTrabalhando.Selecionado is not null)
            {
                await Task.Delay(500).NoSync();
                cont++;
                if (cont >= 10)
                {
                    // The timeout gets the same handling as the save failures: a critical dialog,
                    // then Finish, then the process exits, so ComandoInicializar is never run.
                    await messageDialog.ShowAsync("Erro trocando largura fechando aplicação", "Erro", EventLevel.Critical).WithSync();
                    await Finish(Void.Value).WithSync();
                    Environment.Exit(0);
                }
            }

            // Inicializar novamente
            ModeloAplicacaoControladorSilviculturaSensorDeMuda.ComandoInicializar.Execute(null);
        }
    }
}
