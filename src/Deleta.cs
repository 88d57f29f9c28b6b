using System;
using System.IO;
using System.Linq;

namespace ClasseBiblioteca
{
    /// <summary>
    /// Delete helpers. Database deletes log their failure and return false; the log-file cleanup
    /// lets IO exceptions reach the caller.
    /// </summary>
    public class Deleta
    {
        #region Metodos de Deleção
        /// <summary>
        /// Apagar status do eventos do veículo
        /// </summary>
        /// <param name="pcodigoEmpRastreamento">Código da empresa</param>
        /// <param name="pcondigoVeiculo">Código do veículo</param>
        /// <returns></returns>
        public static Boolean StatusEventoVeiculo(int pcodigoEmpRastreamento, int pcondigoVeiculo)
        {
            // Returns the result reported by executaSQL. The value is false when the connection
            // does not open or an exception is logged.
            bool vDeletar = false;
            BDTransaction vBD = new BDTransaction();
            try
            {
                if (vBD.AbreConexao())
                {
                    vBD.Comando.Parameters.AddWithValue("@CdEmpRastrea", pcodigoEmpRastreamento);
                    vBD.Comando.Parameters.AddWithValue("@cdVeic", pcondigoVeiculo);
                    vDeletar = vBD.executaSQL(@" DELETE StatusEventoVeiculo WHERE cdEmpRastrea = @cdEmpRastrea and cdVeic = @cdVeic", 1);
                }
            }
            catch (Exception ex)
            {
                Grava.LogDecorrencias(true, pcodigoEmpRastreamento, "Deleta status de eventos do veículo", "Ao realizar Delete", "Erro: " + ex.Message, "Informar equipe de Integração.");
            }
            finally
            {
                // The connection is given back here, also when a delete throws.
                vBD.FechaConexao();
            }

            return vDeletar;
        }

        /// <summary>
        /// Deleta os logs antigos
        /// </summary>
        /// <param name="pcaminhoLog">Caminho do arquivo</param>
        /// <param name="ptipoCalculoCalendario">Tipo do calculoCalendario
        /// Para Dias = "d" ex: tempoArquivo = 10 e tipoCalculoCalendario = "d", sera de 10 dias
        /// Para Meses = "m" ex: tempoArquivo = 10 e tipoCalculoCalendario = "m", sera de 10 meses
        /// Para Ano = "y" ex: tempoArquivo = 10 e tipoCalculoCalendario = "y", sera de 10 anos
        /// </param>
        /// <param name="ptempoArquivo">Tempo maximo para o arquivo ser deletado</param>
        /// <returns></returns>  

        public static Boolean Logs(string pcaminhoLog, string ptipoCalculoCalendario, int ptempoArquivo)
        {

            // CreateDirectory does nothing if the folder already exists, so the listing below does
            // not fail for a missing folder.
            Directory.CreateDirectory(pcaminhoLog);
            bool vpossuiArquivos = false;

            DirectoryInfo diretorio = new DirectoryInfo(pcaminhoLog);
            FileInfo[] filesInDir = diretorio.GetFiles();

            // Returns true whenever the folder holds files, even if none was old enough to delete.
            // It returns false for an empty folder.
            if (filesInDir.Any())
            {
                // Files are visited oldest first by creation time.
                foreach (var fileD in filesInDir.OrderBy(a => a.CreationTime))
                {
                    // Only files whose age is strictly greater than the limit are removed. With a
                    // limit of 10 and "d", an age of 11 is deleted and an age of 10 is kept.
                    int Tempo = Funcao.CalculaTempo(DateTime.Now, fileD.CreationTime, ptipoCalculoCalendario);
                    if (Tempo > ptempoArquivo)
                    {
                        // The path is joined by plain concatenation, so pcaminhoLog must end with
                        // a directory separator. For example, "C:\\Logs\\" plus "a.log" gives
                        // "C:\\Logs\\a.log".
                        File.Delete(pcaminhoLog + fileD.Name);
                    }
                }
                vpossuiArquivos = true;
            }
            return vpossuiArquivos;
        }


        /// <summary>
        /// Deleta layout de macros do cliente
        /// </summary>
        /// <param name="pcodigoEmpRastrea">Código da Empresa</param>
        /// <param name="pnumeroContaEmpRastrea">Número da conta</param>
        /// <param name="ptipoMensagem">Tipo Mensagem</param>
        /// <returns></returns>
        public static Boolean MacrosCadastradas(int pcodigoEmpRastrea, int pnumeroContaEmpRastrea, string ptipoMensagem)
        {
            // Returns true only when the MacroCli delete reports success. The result of the
            // LayoutDeMacros delete does not affect the return value.
            bool vDeletar = false;
            BDTransaction vBD = new BDTransaction();
            try
            {
                if (vBD.AbreConexao())
                {
                    vBD.Comando.Parameters.Clear();
                    vBD.Comando.Parameters.AddWithValue("@CdEmpRastrea", pcodigoEmpRastrea);
                    vBD.Comando.Parameters.AddWithValue("@nrContaEmpRastr", pnumeroContaEmpRastrea);

                    vBD.executaSQL(" DELETE LayoutDeMacros WHERE cdEmpRastrea	= " + pcodigoEmpRastrea.ToString() +
                                         "		     and cdLayout		= '" + pnumeroContaEmpRastrea.ToString() + "'", 1);

                    // MacroOmnilink rows are removed only after the MacroCli delete succeeds, so
                    // the two tables are cleared together.
                    if (vBD.executaSQL(@" DELETE MacroCli WHERE cdEmpRastrea	= " + pcodigoEmpRastrea.ToString() +
                                         "		     and nrContaEmpRastr	= '" + pnumeroContaEmpRastrea.ToString() + "'", 1))
                    {                        
                        vDeletar = true;
                        vBD.executaSQL(@" DELETE MacroOmnilink WHERE cdEmpRastrea	= " + pcodigoEmpRastrea.ToString() +
                                              "		          and nrContaEmpRastr	= '" + pnumeroContaEmpRastrea.ToString() + "'", 1);
                    }
                }
            }
            catch (Exception ex)
            {
                Grava.LogDecorrencias(true, pcodigoEmpRastrea, "Deleta Layout de Macros", "Ao realizar Delete", "Erro: " + ex.Message, "Informar equipe de Integração.");
            }
            finally
            {
                // The connection is given back here, also when a delete throws.
                vBD.FechaConexao();
            }

            return vDeletar;
        }

        /// <summary>
        /// Deleta Macros do cliente
        /// </summary>
        /// <param name="pcodigoEmpRastrea">Código da Empresa</param>
        /// <param name="pnumeroContaEmpRastrea">Número da conta</param>
        /// <returns></returns>
        public static Boolean MacrosDoCliente(int pcodigoEmpRastrea, int pnumeroContaEmpRastrea)
        {
            // Returns true only when the MacroCli delete reports success. In that case the
            // matching MacroOmnilink rows are removed as well.
            bool vDeletar = false;
            BDTransaction vBD = new BDTransaction();
            try
            {
                if (vBD.AbreConexao())
                {
                    vBD.Comando.Parameters.Clear();
                    vBD.Comando.Parameters.AddWithValue("@CdEmpRastrea", pcodigoEmpRastrea);
                    vBD.Comando.Parameters.AddWithValue("@nrContaEmpRastr", pnumeroContaEmpRastrea);

                    if (vBD.executaSQL(" DELETE MacroCli WHERE cdEmpRastrea	= " + pcodigoEmpRastrea.ToString() +
                                         "		     and nrContaEmpRastr	= '" + pnumeroContaEmpRastrea.ToString() + "'", 1))
                    {
                        vDeletar = true;
                        //Caso a macro do cliente seja deletada, a da Operação Master precisará ser recadastrada também
                        vBD.executaSQL(@" DELETE MacroOmnilink WHERE cdEmpRastrea	= " + pcodigoEmpRastrea.ToString() +
                                              "		          and nrContaEmpRastr	= '" + pnumeroContaEmpRastrea.ToString() + "'", 1);
                    }
                }
            }
            catch (Exception ex)
            {
                Grava.LogDecorrencias(true, pcodigoEmpRastrea, "Deleta Macros do Cliente", "Ao realizar Delete", "Erro: " + ex.Message, "Informar equipe de Integração.");
            }
            finally
            {
                // The connection is given back here, also when a delete throws.
                vBD.FechaConexao();
            }

            return vDeletar;
        }

        /// <summary>
        /// Deleta os alvos embarcados
        /// </summary>
        /// <param name="pcodigoViagem"></param>
        /// <returns></returns>
        public static Boolean AlvosEmbarcado(int pcodigoViagem){
            // Removes every embarked target of the trip. The result is false when the connection
            // does not open or the delete fails.
            bool vDeletar = false;
            BDTransaction vBD = new BDTransaction();
            try
            {
                if (vBD.AbreConexao())
                {
                    vBD.Comando.Parameters.AddWithValue("@cdViag", pcodigoViagem);
                    vDeletar = vBD.executaSQL(@" DELETE alvoEmbarcado WHERE cdViag = @cdViag", 1);
                }
            }
            catch (Exception ex)
            {
                // The company code for the log is resolved with an empty argument, because this
                // method receives only the trip code.
                Grava.LogDecorrencias(true, Funcao.RecuperaCodigoEmpresaRastreamento(""), "Deleta Alvos Embarcado", "Ao realizar Delete", "Erro: " + ex.Message, "Informar equipe de Integração.");
            }
            finally
            {
                // The connection is given back here, also when a delete throws.
                vBD.FechaConexao();
            }

            return vDeletar;
        }
        #endregion
        

    }
}
