/*
 * Simulated variant of the sensor presentation model, which sets up a position sensor type and a
 * controlling device for the current session. OnRunStarting must run first because it stores the
 * device session that InitializeSensorPosicao may read. InitializeSensorPosicao first loads the
 * application device and selects a sensor type through SelecaoTipoSensorPosicao. It then fetches
 * the controlling device, or creates it when missing, and makes sure the first theoretical
 * component of its first section points at the simulated Batelao digital position sensor. To
 * rewrite that component, the code sends a manual sensor update over the bus, changes the identity
 * in memory, and then persists the device.
 */
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosAplicativo;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloSilvicultura.Aplicativos;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloSilvicultura.DispositivoAplicativos;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloBase.DispositivosControlando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.DispositivosControlando;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.TiposAplicacao;
using Solribex.Maquina.Cadastro.DominioControlador.Mensagens.ModuloSilvicultura.TiposControlador;
using Solribex.Maquina.Controladores.Mensagens.DispositivosTrabalhandoPorAplicacao;
using Solribex.Maquina.Controladores.Silvicultura.ModeloAplicacao;
using Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos.InicializacaoDados;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicao.Dados;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloPosicao.SensoresDigitaisDePosicao.Dados;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloSimulado;
using static Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloSimulado.FabricaIdentidadeComponente;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloSimulado.ModuloPosicao;
using Solribex.Maquina.Mensagens.ModuloCapacidade.DispositivosAplicativo;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando;
using Solribex.Maquina.Mensagens.ModuloEmbarcado.Componentes.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDoDispositivo.Dados;
using Solribex.Mathematics.Model.Dimensions.Length;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos.ModuloSensorDeMudaSimulado
{
    public class ModeloApresentacaoSilviculturaSensorDeMudaSimulado : ModeloApresentacaoConfiguracaoSilviculturaSensorDeMudaSimulado
    {
        /// <summary>
        /// This is the service that applies the chosen sensor type. Only InitializeSensorPosicao
        /// uses it.
        /// </summary>
        private readonly SelecaoTipoSensorPosicao selecaoTipoSensorPosicao;
        /// <summary>
        /// OnRunStarting sets this field and it is null before that. The fallback branch of
        /// InitializeSensorPosicao reads its identity, so it needs the run to have started.
        /// </summary>
        private SessaoDoDispositivo sessaoDoDispositivo;
        /// <summary>
        /// This is the default sensor type passed when the application device has no usable antenna
        /// type.
        /// </summary>
        private TipoSensorPosicao tipoSensor = TipoSensorPosicao.BALEEIRO;

        public ModeloApresentacaoSilviculturaSensorDeMudaSimulado(
            Bus bus,
            MessageDialog messageDialog,
            SynchronizationContext synchronizationContext,
            NavigationController navigationController,
            MonitorDispositivos monitorDispositivos,
            ModeloAplicacaoControladorSilviculturaSensorDeMuda modeloAplicacaoControladorSilviculturaSensorDeMudaSimulado,
            SelecaoTipoSensorPosicao selecaoTipoSensorPosicao)
            : base(bus, messageDialog, synchronizationContext, navigationController, monitorDispositivos, modeloAplicacaoControladorSilviculturaSensorDeMudaSimulado)
        {
            this.selecaoTipoSensorPosicao = selecaoTipoSensorPosicao;

        }

        #region Propriedades

        /// <summary>
        /// No code here assigns tipoSensor after its initializer, so this property returns
        /// BALEEIRO.
        /// </summary>
        public TipoSensorPosicao TipoSensorPosicao => tipoSensor;

        private DispositivoControlando<ParametroTipoAplicacaoSilvicultura> dispositivoControlandoAtual;
        public DispositivoControlando<ParametroTipoAplicacaoSilvicultura> DispositivoControlando
        {
            get => dispositivoControlandoAtual;
            set
            {
                // Assigning the same value again returns early, so bindings are notified only on a
                // real change.
                if (dispositivoControlandoAtual == value)
                    return;
                dispositivoControlandoAtual = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Because this is async void, callers cannot await its completion or catch its exceptions.
        /// The sensor type is chosen first and the controlling device is handled afterwards, in
        /// that order.
        /// </summary>
        public async void InitializeSensorPosicao()
        {
            // The result is null when the repository's ObterOuInicializar reports failure. The
            // null check below sends that case to the fallback branch.
            DispositivoAplicativo<ParametrosAplicativoSilvicultura> disp = await TaskObterDispositivoAplicativo().WithSync();
            // A missing device, an unset antenna or an integrated GPS antenna all fall back to
            // selecting by the session's device identity with the default type.
            if (disp == null || disp.Parametros.TipoAntena is null or TipoSensorPosicao.GPSIntegrado)
            {
                await selecaoTipoSensorPosicao.SelecionarTipoSensorPosicao(sessaoDoDispositivo.Identidade.IdentidadeDispositivo, TipoSensorPosicao, true, true).WithSync();
            }
            else
            {
                // In this branch TipoAntena is set and not GPSIntegrado, so the conditional
                // always picks the stored antenna type.
                await selecaoTipoSensorPosicao.SelecionarTipoSensorPosicao(disp, disp.Parametros.TipoAntena.Value != TipoSensorPosicao.GPSIntegrado ? disp.Parametros.TipoAntena.Value : tipoSensor, true, true).WithSync();
            }
            // This runs after either selection branch, so the controlling device is fetched or
            // created only once a sensor type has been chosen.
            await TaskDispositivoControlando().WithSync();
        }
        #endregion

        #region Métodos
        protected override async Task OnRunStarting(SessaoDoDispositivo input)
        {
            // The session is stored before the base start runs, so it is already set by the time
            // InitializeSensorPosicao can need it.
            sessaoDoDispositivo = input;

            await base.OnRunStarting(input).WithSync();


        }
        private async Task TaskDispositivoControlando()
        {
            // The lookup uses the controller application model's device identity and its full
            // identity.
            Result<DispositivoControlando<ParametroTipoAplicacaoSilvicultura>, AvisosDispositivoControlando> retorno =
                await RepositorioDispositivoControlandoSilvicultura.Obter(Bus, ModeloAplicacaoControladorSilviculturaSensorDeMudaSimulado.Identidade.IdentidadeDispositivo, ModeloAplicacaoControladorSilviculturaSensorDeMudaSimulado.Identidade).WithSync();

            if (retorno.TryGetValue(out var dispositivoControlando, out var error))
            {
                DispositivoControlando = dispositivoControlando;

                // The check requires at least one section. If the stored component already has the
                // Batelao identity, nothing is sent or saved; any other identity triggers
                // TaskAlterarDispositivoControlando.
                if (DispositivoControlando.Secoes[0].ComponenteTeorico0.IdentidadeComponente != FabricaIdentidadeComponente.IdetidadeComponente(SensorDigitalDePosicaoSimulado.Batelao))
                    await TaskAlterarDispositivoControlando().WithSync();
            }
            else
            {
                // When the lookup fails, the device is created through ObterOuInicializar. Both
                // identity arguments receive the same device identity, the controller type is
                // SensorDeMuda, and the array holds a single one-metre value.
                retorno = await RepositorioDispositivoControlandoSilvicultura.ObterOuInicializar(Bus,
                     ModeloAplicacaoControladorSilviculturaSensorDeMudaSimulado.Identidade.IdentidadeDispositivo,
                     ModeloAplicacaoControladorSilviculturaSensorDeMudaSimulado.Identidade.IdentidadeDispositivo,
                     IdentidadeTipoControladorSilvicultura.SensorDeMuda,
                    new Metre[] { new Metre(1) }).WithSync();
                if (retorno.TryGetValue(out dispositivoControlando, out error))
                {
                    DispositivoControlando = dispositivoControlando;
                    // A device obtained through this path is always rewritten to Batelao, with no
                    // comparison first.
                    await TaskAlterarDispositivoControlando().WithSync();
                }
                else
                    System.Diagnostics.Debug.WriteLine("Erro ao Obter ou inicializar {0}", error);
            }
        }

        /// <summary>
        /// The steps run in a fixed order: send the manual sensor command, set the component
        /// identity in memory, then persist with Alterar. DispositivoControlando must already be
        /// set and have at least one section.
        /// </summary>
        private async Task TaskAlterarDispositivoControlando()
        {
            const SensorDigitalDePosicaoSimulado sensorDigitalDePosicaoSimulado = SensorDigitalDePosicaoSimulado.Batelao;
            // The command marks the Batelao sensor as enabled (true) and carries a freshly built
            // status object.
            await Bus.Send(new AlterarSensorDigitalDePosicaoManual(ModeloAplicacaoControladorSilviculturaSensorDeMudaSimulado.Identidade.IdentidadeDispositivo,
                true,
                sensorDigitalDePosicaoSimulado,
                new StatusSensorDigitalDePosicao())).NoSync();

            IdentidadeComponente ident = FabricaIdentidadeComponente.IdetidadeComponente(sensorDigitalDePosicaoSimulado);
            // This changes the object already held in DispositivoControlando. The property setter
            // is not called, so no property-changed is raised.
            DispositivoControlando.Secoes[0].ComponenteTeorico0.IdentidadeComponente = ident;

            // Saving writes back the whole controlling device, including the identity changed just
            // above.
            await RepositorioDispositivoControlandoSilvicultura.Alterar(Bus, ModeloAplicacaoControladorSilviculturaSensorDeMudaSimulado.Identidade.IdentidadeDispositivo, DispositivoControlando).WithSync();
        }

        /// <summary>
        /// The session identity comes from the controller application model, not from the
        /// sessaoDoDispositivo field. On failure the warnings are discarded and null is returned.
        /// </summary>
        private async Task<DispositivoAplicativo<ParametrosAplicativoSilvicultura>> TaskObterDispositivoAplicativo()
        {
            Result<DispositivoAplicativo<ParametrosAplicativoSilvicultura>, AvisosDispositivoAplicativo> consultaDispAplicativo =
                await RepositorioDispositivoAplicativoSilvicultura.ObterOuInicializar(Bus,
                ModeloAplicacaoControladorSilviculturaSensorDeMudaSimulado.SessaoDoDispositivo.Identidade.IdentidadeDispositivo,
                ModeloAplicacaoControladorSilviculturaSensorDeMudaSimulado.SessaoDoDispositivo.Identidade.IdentidadeDispositivo).NoSync();

            if (consultaDispAplicativo.TryGetValue(out var dispositivoAplicativo, out var avisos))
            {
                return dispositivoAplicativo;
            }
            else
                return null;
        }

        #endregion

    }
}
