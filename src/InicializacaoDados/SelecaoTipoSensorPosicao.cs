using Solribex.Dominio.Mensagens.ModuloCapacidade.Dados;
using Solribex.Framework.Aplicacao.Messaging;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloBase.DispositivosAplicativo;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloSilvicultura.Aplicativos;
using Solribex.Maquina.Cadastro.DominioCapacidade.Mensagens.ModuloSilvicultura.DispositivoAplicativos;
using Solribex.Maquina.Embarcado.Componentes.Mensagens.ModuloBasico.SensoresPosicao.Dados;
using Solribex.Presentation.View;

namespace Solribex.Maquina.Controladores.Silvicultura.ModeloApresentacao.Aplicativos.InicializacaoDados;

/// <summary>
/// Records the position sensor chosen for a device as the TipoAntena of its stored application
/// device.
/// </summary>
public class SelecaoTipoSensorPosicao
{
    private readonly Bus bus;

    public SelecaoTipoSensorPosicao(Bus bus)
    {
        this.bus = bus;
    }

    /// <summary>
    /// Loads the device's application device, creating it when there is none, and records the type
    /// on it.
    /// </summary>
    public async Task SelecionarTipoSensorPosicao(IdentidadeDispositivo identidadeDispositivo, TipoSensorPosicao tipoSensorPosicao,
        bool sobrescrever = true, bool salvar = true)
    {
        var consultaDispAplicativo = await RepositorioDispositivoAplicativoSilvicultura.ObterOuInicializar(bus, identidadeDispositivo, identidadeDispositivo).NoSync();
        if (consultaDispAplicativo.TryGetValue(out var dispositivoAplicativo, out _))
            await SelecionarTipoSensorPosicao(dispositivoAplicativo, tipoSensorPosicao, sobrescrever, salvar).NoSync();
    }

    /// <summary>
    /// Sets TipoAntena; without sobrescrever a type already configured is kept, and without salvar
    /// the change is not stored.
    /// </summary>
    public async Task SelecionarTipoSensorPosicao(DispositivoAplicativo<ParametrosAplicativoSilvicultura> dispositivoAplicativo,
        TipoSensorPosicao tipoSensorPosicao, bool sobrescrever = true, bool salvar = true)
    {
        if (!sobrescrever && dispositivoAplicativo.Parametros.TipoAntena is not (null or TipoSensorPosicao.NaoConfigurado))
            return;
        dispositivoAplicativo.Parametros.TipoAntena = tipoSensorPosicao;
        if (salvar)
            await RepositorioDispositivoAplicativoSilvicultura.Alterar(bus, dispositivoAplicativo.IdentidadeDispositivo, dispositivoAplicativo).NoSync();
    }
}
