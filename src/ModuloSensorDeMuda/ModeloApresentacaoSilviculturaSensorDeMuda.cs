/*
 * Sets up the seedling-sensor screen's stored records on top of its settings base.
 * InitializeSensorPosicao first obtains the stored application device, creating it if absent, and
 * records a position sensor type on it through SelecaoTipoSensorPosicao. It then loads or creates
 * the stored controlling device and checks that the first theoretical component of its first
 * section has the identity built from
 * FabricaIdentidadeComponente.SensorDigitalDePosicaoSimulado.SensorDeMuda. When it does not, a
 * manual sensor change is sent on the bus and the device is stored. The session kept by Run is
 * used for the type selection, so Run must come before InitializeSensorPosicao.
 */
using System.Diagnostics;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Mathematics.Model.Dimensions.Length;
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
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloSimulado.ModuloPosicao;
using Solribex.Maquina.Mensagens.ModuloControlador.DispositivosControlando;
using Solribex.Maquina.Mensagens.ModuloEmbarcado.Componentes.Dados;
using Solribex.Maquina.Mensagens.ModuloOperacao.SessoesDoDispositivo.Dados;
using Solribex.Presentation.View;
using Solribex.Presentation.View.UseCase;

namespace Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos.ModuloSensorDeMuda;

public class ModeloApresentacaoSilviculturaSensorDeMuda : ModeloApresentacaoConfiguracaoSilviculturaSensorDeMuda
{
    #region Attributes

    /// <summary>
    /// Shared helper that writes TipoAntena. It is used only from InitializeSensorPosicao.
    /// </summary>
    private readonly SelecaoTipoSensorPosicao selecaoTipoSensorPosicao;

    public ModeloApresentacaoSilviculturaSensorDeMuda(Bus bus,
        MessageDialog messageDialog, SynchronizationContext synchronizationContext,
        NavigationController navigationController, MonitorDispositivos monitorDispositivos,
        ModeloAplicacaoControladorSilviculturaSensorDeMuda modeloAplicacaoControladorSilviculturaSensorDeMuda,
        SelecaoTipoSensorPosicao selecaoTipoSensorPosicao) :
        base(bus, messageDialog, synchronizationContext, navigationController, monitorDispositivos,
            modeloAplicacaoControladorSilviculturaSensorDeMuda)
    {
        this.selecaoTipoSensorPosicao = selecaoTipoSensorPosicao;
    }

    #endregion

    #region Properts

    /// <summary>
    /// Returns void, so a caller cannot await its end. Inside, the steps still run in order: the
    /// type selection completes before the controlling device is loaded. Both branches pass true
    /// for overwrite and save, so the chosen type always replaces the stored one and is stored.
    /// </summary>
    public async void InitializeSensorPosicao()
    {
        // A failed lookup yields null here rather than an error, and the next test treats null
        // like an unset type.
        var disp = await TaskObterDispositivoAplicativo().WithSync();
        // With no app device, or a TipoAntena unset or equal to the default, the selection is
        // keyed by device identity and uses the current TipoSensorPosicao, which starts as Radar.
        if (disp == null || disp.Parametros.TipoAntena.GetValueOrDefault() == default(TipoSensorPosicao))
            await selecaoTipoSensorPosicao.SelecionarTipoSensorPosicao(
                sessaoDoDispositivo.Identidade.IdentidadeDispositivo, TipoSensorPosicao, true, true).WithSync();
        else
            await selecaoTipoSensorPosicao.SelecionarTipoSensorPosicao(disp,
                disp.Parametros.TipoAntena.Value != default(TipoSensorPosicao) ? disp.Parametros.TipoAntena.Value : tipoSensor, true, true).WithSync();
        // Runs only after the type has been stored. It reads the app model's identity, not the
        // session kept by this class.
        await TaskDispositivoControlando().WithSync();
    }

    /// <summary>
    /// Only read in this class, and exposed read-only through TipoSensorPosicao.
    /// </summary>
    private TipoSensorPosicao tipoSensor = TipoSensorPosicao.Radar;
    public TipoSensorPosicao TipoSensorPosicao { get => tipoSensor; }

    private DispositivoControlando<ParametroTipoAplicacaoSilvicultura>? dispositivoControlando;
    public DispositivoControlando<ParametroTipoAplicacaoSilvicultura>? DispositivoControlando
    {
        get => dispositivoControlando;
        set
        {
            // Setting the value it already holds raises no notification. Any other set, null
            // included, raises PropertyChanged for this property.
            if (dispositivoControlando == value) return;
            dispositivoControlando = value;
            OnPropertyChanged();
        }
    }

    #endregion

    #region PresentationModelBase overrites
    /// <summary>
    /// Filled by OnRunStarting. InitializeSensorPosicao dereferences it, so it must not run before
    /// Run.
    /// </summary>
    private SessaoDoDispositivo? sessaoDoDispositivo;
    protected override async Task OnRunStarting(SessaoDoDispositivo input)
    {
        // Stored before the base start runs, so the session is already set while the base's start
        // work goes on.
        sessaoDoDispositivo = input;
        await base.OnRunStarting(input).WithSync();
    }

    #endregion

    #region Tasks

    /// <summary>
    /// Looks up the controlling device for the app model's identity. A found device is kept and
    /// changed only if its component differs. When none is found, a new device of type SensorDeMuda
    /// is created with one section 1 metre wide and is always changed.
    /// </summary>
    private async Task TaskDispositivoControlando()
    {
        var returnObterDispositivoControlando = await RepositorioDispositivoControlandoSilvicultura.Obter(Bus, ModeloAplicacaoControladorSilviculturaSensorDeMuda.Identidade.IdentidadeDispositivo, ModeloAplicacaoControladorSilviculturaSensorDeMuda.Identidade).WithSync();
        if (returnObterDispositivoControlando.TryGetValue(out var dispositivo, out var error))
        {
            DispositivoControlando = dispositivo;
            // Equal identities mean the device is already set up and nothing is written. Indexing
            // Secoes[0] requires at least one section.
            if (DispositivoControlando!.Secoes[0].ComponenteTeorico0.IdentidadeComponente != FabricaIdentidadeComponente.IdetidadeComponente(FabricaIdentidadeComponente.SensorDigitalDePosicaoSimulado.SensorDeMuda))
                await TaskAlterarDispositivoControlando().WithSync();
        }
        else
        {
            var returnObterOuInicializarDispositivoControlando = await RepositorioDispositivoControlandoSilvicultura.ObterOuInicializar(this.Bus, ModeloAplicacaoControladorSilviculturaSensorDeMuda.Identidade.IdentidadeDispositivo, ModeloAplicacaoControladorSilviculturaSensorDeMuda.Identidade.IdentidadeDispositivo, IdentidadeTipoControladorSilvicultura.SensorDeMuda, new Metre[] { new Metre(1d) }).WithSync();
            if (returnObterOuInicializarDispositivoControlando.TryGetValue(out var dispOuInicializarControlador, out var errorObterOuInicializarControlador))
            {
                DispositivoControlando = dispOuInicializarControlador;
                await TaskAlterarDispositivoControlando().WithSync();
            }
            else
            {
                // Debug.WriteLine is compiled only into debug builds, so in release the failure
                // leaves no trace and DispositivoControlando keeps its previous value.
                Debug.WriteLine(@"Erro ao Obter ou inicializar {0}", errorObterOuInicializarControlador);
            }
        }
    }

    /// <summary>
    /// Requires DispositivoControlando to be set with at least one section. Both callers set it
    /// just before calling.
    /// </summary>
    private async Task TaskAlterarDispositivoControlando()
    {
        var identidade = FabricaIdentidadeComponente.SensorDigitalDePosicaoSimulado.SensorDeMuda;
        // The bus message goes first and its reply is discarded. The stored device is updated
        // afterwards, whatever that reply was.
        _ = await Bus.Send(new AlterarSensorDigitalDePosicaoManual(ModeloAplicacaoControladorSilviculturaSensorDeMuda.Identidade.IdentidadeDispositivo, true, identidade, new StatusSensorDigitalDePosicao())).NoSync();
        var ident = FabricaIdentidadeComponente.IdetidadeComponente(identidade);
        // This edits the object through the getter, so the property's own change notification is
        // not raised.
        DispositivoControlando!.Secoes[0].ComponenteTeorico0.IdentidadeComponente = ident;
        // The warning returned by Alterar is discarded, so a failed store is not reported here.
        _ = await RepositorioDispositivoControlandoSilvicultura.Alterar(Bus, ModeloAplicacaoControladorSilviculturaSensorDeMuda.Identidade.IdentidadeDispositivo, DispositivoControlando!).WithSync();
    }

    /// <summary>
    /// Obtains the app device, creating it when missing. Any error is dropped and null is returned
    /// instead.
    /// </summary>
    private async Task<DispositivoAplicativo<ParametrosAplicativoSilvicultura>?> TaskObterDispositivoAplicativo()
    {
        // Reads the session from the app model, with ! asserting that it is set, rather than from
        // the field kept by OnRunStarting.
        var consultaDispAplicativo = await RepositorioDispositivoAplicativoSilvicultura.ObterOuInicializar(this.Bus, ModeloAplicacaoControladorSilviculturaSensorDeMuda.SessaoDoDispositivo!.Identidade.IdentidadeDispositivo, ModeloAplicacaoControladorSilviculturaSensorDeMuda.SessaoDoDispositivo!.Identidade.IdentidadeDispositivo).NoSync();

        if (consultaDispAplicativo.TryGetValue(out var dispositivoAplicativo, out var erro))
        {
            return dispositivoAplicativo;
        }
        else
        {
            return null;
        }
    }

    #endregion

}
