/*
 * Presentation model for the MarcadorDeCovas application that picks the position sensor type and
 * makes sure the controlling device uses the simulated position marker. OnRunStarting stores the
 * device session, and InitializeSensorPosicao then runs three steps in order: load or initialize
 * the application-device record, hand the sensor type to SelecaoTipoSensorPosicao, then load the
 * controlling device. If the first component of section 0 is not the simulated marker, the marker
 * is enabled over the bus and the change is persisted. InitializeSensorPosicao reads
 * sessaoDoDispositivo on one branch, so it needs OnRunStarting to have run first.
 */
using System;
using System.Threading.Tasks;
using Solribex;
using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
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
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloPosicao.MarcadoresDePosicao.Dados;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloSimulado;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloSimulado.ModuloPosicao;
using Solribex.Maquina.Mensagens.ModuloCapacidade.DispositivosAplicativo;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando;
using Solribex.Maquina.Mensagens.ModuloEmbarcado.Componentes.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDoDispositivo.Dados;
using Solribex.Mathematics.Model.Dimensions.Length;
using Solribex.Mathematics.Model.TimeDate;
using Solribex.Presentation.View;

namespace Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos.ModuloMarcadorDeCovas
{
    public class ModeloApresentacaoSilviculturaMarcadorDeCovas : ModeloApresentacaoConfiguracaoSilviculturaMarcadorDeCovas
    {
        private readonly SelecaoTipoSensorPosicao selecaoTipoSensorPosicao;
        private SessaoDoDispositivo sessaoDoDispositivo;
        /// <summary>
        /// Fallback sensor type, exposed as TipoSensorPosicao; it is used when no
        /// application-device record exists or its stored antenna type is not configured.
        /// </summary>
        private TipoSensorPosicao tipoSensor = TipoSensorPosicao.MarcadorManual;
        private DispositivoControlando<ParametroTipoAplicacaoSilvicultura> dispositivoControlandoAtual;

        public ModeloApresentacaoSilviculturaMarcadorDeCovas(Bus bus, MessageDialog messageDialog, System.Threading.SynchronizationContext synchronizationContext, NavigationController navigationController, MonitorDispositivos monitorDispositivos, ModeloAplicacaoControladorSilviculturaMarcadorDeCovas modeloAplicacaoControladorSilviculturaMarcadorDeCovas, SelecaoTipoSensorPosicao selecaoTipoSensorPosicao) : base(bus, messageDialog, synchronizationContext, navigationController, monitorDispositivos, modeloAplicacaoControladorSilviculturaMarcadorDeCovas)
        {
            this.selecaoTipoSensorPosicao = selecaoTipoSensorPosicao;
        }

        public TipoSensorPosicao TipoSensorPosicao => tipoSensor;

        public DispositivoControlando<ParametroTipoAplicacaoSilvicultura> DispositivoControlando
        {
            get => dispositivoControlandoAtual;
            set
            {
                // Skipping equal values avoids raising PropertyChanged when the same device is
                // assigned again.
                if (dispositivoControlandoAtual == value) return;
                dispositivoControlandoAtual = value;
                OnPropertyChanged(nameof(DispositivoControlando));
            }
        }

        /// <summary>
        /// Sensor selection must finish before TaskDispositivoControlando, so the controlling
        /// device is loaded only after a sensor type has been handed to the selector.
        /// </summary>
        public async void InitializeSensorPosicao()
        {
            var disp = await TaskObterDispositivoAplicativo();
            // With no record, or with the stored antenna type equal to NaoConfigurado, selection
            // goes by the session's device identity plus the fallback type; sessaoDoDispositivo
            // must already be set by OnRunStarting here.
            if (disp == null || disp.Parametros.TipoAntena == TipoSensorPosicao.NaoConfigurado)
                await selecaoTipoSensorPosicao.SelecionarTipoSensorPosicao(sessaoDoDispositivo.Identidade.IdentidadeDispositivo, TipoSensorPosicao);
            else
                await selecaoTipoSensorPosicao.SelecionarTipoSensorPosicao(disp, disp.Parametros.TipoAntena.GetValueOrDefault() != TipoSensorPosicao.NaoConfigurado? disp.Parametros.TipoAntena.Value : tipoSensor);
            await TaskDispositivoControlando();
        }

        protected override async Task OnRunStarting(SessaoDoDispositivo input)
        {
            // The session is stored before the base run starts, so it is available to
            // InitializeSensorPosicao.
            sessaoDoDispositivo = input;
            await base.OnRunStarting(input);
        }

        async Task TaskDispositivoControlando()
        {
            // Looks up an existing controlling device by the controller model's device identity
            // and full identity; this lookup never creates one.
            var retorno = await RepositorioDispositivoControlandoSilvicultura.Obter(
                Bus, ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.Identidade.IdentidadeDispositivo, 
                ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.Identidade);
            if (retorno.TryGetValue(out var dispositivoControlando, out var error))
            {
                DispositivoControlando = dispositivoControlando;
                // Only section 0 and its ComponenteTeorico0 are checked; any other identity there
                // is switched to the simulated position marker.
                if (DispositivoControlando.Secoes[0].ComponenteTeorico0.IdentidadeComponente != FabricaIdentidadeComponente.IdetidadeComponente(FabricaIdentidadeComponente.MarcadorDePosicaoSimulado.MarcadorDePosicaoSimulado))
                {
                    await TaskAlterarDispositivoControlando();
                }
            }
            else
            {
                // When no controlling device exists, one is created as Livre1LinhaPdcMetros with a
                // single 1-metre value, using the device identity for both identity arguments.
                retorno = await RepositorioDispositivoControlandoSilvicultura.ObterOuInicializar(Bus, ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.Identidade.IdentidadeDispositivo, ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.Identidade.IdentidadeDispositivo, IdentidadeTipoControladorSilvicultura.Livre1LinhaPdcMetros, [new Metre(1d)]);
                if (retorno.TryGetValue(out dispositivoControlando, out error))
                {
                    DispositivoControlando = dispositivoControlando;
                    // A freshly created device is always switched to the simulated marker without
                    // checking its current component.
                    await TaskAlterarDispositivoControlando();
                }
                else
                {
                    // The failure is only written to debug output, and DispositivoControlando
                    // keeps whatever value it had before.
                    System.Diagnostics.Debug.WriteLine("Erro ao Obter ou inicializar {0}", error);
                }
            }
        }

        /// <summary>
        /// The simulated marker is first enabled on the bus with an empty status, and section 0 is
        /// rewritten and persisted only when the reply is Ok; any other reply leaves the device
        /// unchanged. The identity is changed on the existing object, so the DispositivoControlando
        /// setter is not called and no change notification is raised.
        /// </summary>
        async Task TaskAlterarDispositivoControlando()
        {
            var identidade = FabricaIdentidadeComponente.MarcadorDePosicaoSimulado.MarcadorDePosicaoSimulado;
            var avisoSimulador = await Bus.Send(new AlterarMarcadorDePosicaoManual(ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.Identidade.IdentidadeDispositivo
              , estahabilitado: true
              , identidade: identidade
              , new StatusMarcadorDePosicao())).NoSync();
            if (avisoSimulador == AvisosComponenteSimulado.Ok)
            {
                var ident = FabricaIdentidadeComponente.IdetidadeComponente(identidade);
                DispositivoControlando.Secoes[0].ComponenteTeorico0.IdentidadeComponente = ident;
                await RepositorioDispositivoControlandoSilvicultura.Alterar(
                    Bus, ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.Identidade.IdentidadeDispositivo, DispositivoControlando);
            }
        }

        /// <summary>
        /// Both identity arguments come from the controller model's own session, not from the
        /// locally stored sessaoDoDispositivo; on failure the warning is discarded and null is
        /// returned, which InitializeSensorPosicao treats like an unconfigured sensor.
        /// </summary>
        async Task<DispositivoAplicativo<ParametrosAplicativoSilvicultura>> TaskObterDispositivoAplicativo()
        {
            var consultaDispAplicativo = await RepositorioDispositivoAplicativoSilvicultura.ObterOuInicializar(Bus,
                ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.SessaoDoDispositivo.Identidade.IdentidadeDispositivo,
                ModeloAplicacaoControladorSilviculturaMarcadorDeCovas.SessaoDoDispositivo.Identidade.IdentidadeDispositivo).NoSync();
            if (consultaDispAplicativo.TryGetValue(out DispositivoAplicativo<ParametrosAplicativoSilvicultura> dispositivoAplicativo, out AvisosDispositivoAplicativo _))
            {
                return dispositivoAplicativo;
            }
            return null;
        }
    }
}
