using System;
using ClasseBiblioteca;

namespace Exemplo
{
    /// <summary>
    /// Usa a biblioteca como um serviço de integração de uma empresa de rastreamento: cadastra o
    /// próprio executável, um veículo e a sua monitoração, e então grava uma posição, consulta o
    /// veículo, enfileira um comando e o entrega ao serviço de envio, grava um alerta e lê o log.
    /// </summary>
    class Program
    {
        const int empresa = Maskara.EmpresaRastreamento.CodOpenOnixSat;
        const int veiculo = 501, monitoracao = 502, cliente = 503, comando = 504, alerta = 505;
        const string rastreador = "R501", placa = "ABC1D23", servidor = "SRV1";

        static void Main()
        {
            // Registros que o serviço encontra no banco: executável, veículo, monitoração, comando e tipo de alerta.
            Insere("paramemprastrea", "cdEmpRastrea,dsExecutavel", empresa, "Exemplo.exe");
            Insere("Veiculo", "cdVeic,cdEmpRastrea,cdEnderRastr,nrPlaca,dsServidor,nrNivelSeg", veiculo, empresa, rastreador, placa, servidor, "1");
            Insere("Cliente", "cdCli,flNaoEnviaSuper", cliente, 0);
            Insere("Monitoracao", "cdMonit,cdEmpRastrea,cdEndRastr,cdVeic,cdCli,flSituacao,flSupervisor", monitoracao, empresa, rastreador, veiculo, cliente, 0, 0);
            Insere("CMD", "cdComando,dsCmd,flVisualizaCMDComposto", comando, "Bloquear", 0);
            Insere("CMDEmpRastr", "cdEmpRastrea,cdComando,nrNivelOBC,cdCmdEmpRastr,dsCmdBin", empresa, comando, "1", "BLQ", "01");
            Insere("TipoNConf", "cdTpNConf,vlPrioridade", alerta, 3);

            Console.WriteLine("Empresa do executável: " + Funcao.RecuperaCodigoEmpresaRastreamento());

            Console.WriteLine("Posição gravada: " + Grava.Posicao(empresa, rastreador, -23.5505m, -46.6333m, 60m, 1, DateTime.Now, 0));

            Maskara.Veiculo dados = Consulta.DadosDoVeiculo(empresa, rastreador);
            Console.WriteLine("Veículo: código " + dados.codigoVeiculo + ", placa " + dados.numeroPlaca + ", rastreador " + dados.codigoRastreador);

            Console.WriteLine("Comando enfileirado: " + Funcao.EnviaComandos(empresa, monitoracao, 0, veiculo, rastreador, placa, comando, "Bloquear", "", "1", 1, 0));
            foreach (Maskara.Comandos c in Consulta.AguardandoEnvioComando(empresa, servidor))
                Console.WriteLine("Entregue ao envio: comando " + c.codigoComando + " (" + c.descricaoComando + ", " + c.codigoComandoTecnologia + ") para " + c.numeroPlaca + ", situação " + c.situacaoComando);

            Console.WriteLine("Alerta gravado: " + Grava.AlertaMonitoracao(empresa, rastreador, alerta, "Painel violado", 0, DateTime.Now, 0));

            var logs = Consulta.ConsultaLogIntegracao(empresa);
            Console.WriteLine("Erros no log da integração: " + logs.Count);
            foreach (Maskara.LogIntegracao log in logs)
                Console.WriteLine("Log: " + log.dsRotina + ": " + log.dsExcecao + " (" + log.dsProcesso + ")");
        }

        static void Insere(string tabela, string campos, params object[] valores)
        {
            BDTransaction banco = new BDTransaction();
            if (banco.AbreConexao())
            {
                banco.InsertSQL(tabela, campos, valores);
                banco.FechaConexao();
            }
        }
    }
}
