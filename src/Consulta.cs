/*
 * Provides static database helpers for a tracking integration: checking whether a vehicle has an
 * accessory registered, mapping technology accessory types to a second numbering, pulling mobile
 * positions and messages through stored procedures, and fetching commands that are pending or
 * awaiting confirmation for a tracking company and server. Each method creates its own
 * BDTransaction (or BDTransactionMobile), sets parameters on that connection's Comando, runs one
 * or two statements, and closes the connection. No method throws: on an exception each logs
 * through Grava.LogDecorrencias and returns whatever default it built at the start. The
 * pending-command methods first move the company's status-0 commands to status 101, then read back
 * every status-101 command with its vehicle, technology command, event-action and trip data. The
 * SQL varies with hard-coded company codes.
 */
using System;
using System.Data;
using System.Collections.Generic;
using static ClasseBiblioteca.Maskara;
using System.Data.SqlClient;
using log4net.Config;
using log4net;

namespace ClasseBiblioteca
{
    /// <summary>
    /// Classe para executar consultas no banco de dados.
    /// Aqui serão contidos métodos como:
    /// - CadastroElvilor;
    /// - AcessoriosTecnologia;
    /// - AcessoriosOpen;
    /// </summary>
    public partial class Consulta
    {
        /// <summary>
        /// Returns true when acessveic has a row for this vehicle code and accessory type. It
        /// returns false when there is no such row, when the connection fails to open (no log is
        /// written then), or when an exception is logged. Its query and result rule match
        /// VerificaCadastroAcessoriosVeic.
        /// </summary>
        private static bool CadastroElvilor(int pCodigoVeiculo, int pNumeroAcessorio)
        {
            // Starts false so that the failed-open path and the exception path both report "not
            // registered".
            bool retorno = false;
            try
            {
                BDTransaction con = new BDTransaction();
                if (con.AbreConexao())
                {
                    // The command object is reused for each statement on the connection, so its
                    // parameter list is emptied before this query's two values are added.
                    con.Comando.Parameters.Clear();
                    con.Comando.Parameters.AddWithValue("@cdVeic", pCodigoVeiculo);
                    con.Comando.Parameters.AddWithValue("@cdtpAcess", pNumeroAcessorio);
                    // Both keys are bound as parameters. The selected column only serves to make
                    // the reader report rows; its value is never read.
                    SqlDataReader dados = con.selectDataReader(@" Select cdtpAcess from acessveic (nolock)
                                         Where cdVeic  = @cdVeic and cdtpAcess = @cdtpAcess");
                    // HasRows is true when at least one row matches, so duplicate rows still give
                    // true. The reader is closed before the connection is released.
                    retorno = dados.HasRows;
                    dados.Close();
                    con.FechaConexao();
                }
            }
            catch (Exception ex)
            {
                // The log call gets a company code from
                // Funcao.RecuperaCodigoEmpresaRastreamento(""), because this method has no company
                // parameter of its own.
                Grava.LogDecorrencias(true, Funcao.RecuperaCodigoEmpresaRastreamento(""), "Consulta cadastro elvilor", "Ao consultar",
                    "Erro:" + ex.Message, "Informar equipe Integração.");
            }
            return retorno;
        }

        /// <summary>
        /// Runs the same query as CadastroElvilor. It returns true only when the vehicle/accessory
        /// pair exists, and false on no row or on any exception.
        /// </summary>
        public static bool VerificaCadastroAcessoriosVeic(int pCodigoVeiculo, int pNumeroAcessorio)
        {
            bool retorno = false;
            try
            {
                BDTransaction con = new BDTransaction();
                // When AbreConexao returns false, the query is skipped and no log is written; the
                // caller gets false, the same as for a missing row.
                if (con.AbreConexao())
                {
                    con.Comando.Parameters.Clear();
                    con.Comando.Parameters.AddWithValue("@cdVeic", pCodigoVeiculo);
                    con.Comando.Parameters.AddWithValue("@cdtpAcess", pNumeroAcessorio);
                    SqlDataReader dados = con.selectDataReader(@" Select cdtpAcess from acessveic (nolock)
                                         Where cdVeic  = @cdVeic and cdtpAcess = @cdtpAcess");
                    retorno = dados.HasRows;
                    dados.Close();
                    con.FechaConexao();
                }
            }
            catch (Exception ex)
            {
                Grava.LogDecorrencias(true, Funcao.RecuperaCodigoEmpresaRastreamento(""), "Consulta cadastro elvilor", "Ao consultar",
                        "Erro:" + ex.Message, "Informar equipe Integração.");
            }
            return retorno;
        }

        /// <summary>
        /// Finds the first AcessorioTecnologia row for a company and technology accessory type. It
        /// returns a new AcessorioTecnologia that holds the technology type and the Open type from
        /// that row. When there is no row, the open fails or an exception occurs, the object is
        /// returned with its fields untouched.
        /// </summary>
        public static AcessorioTecnologia AcessoriosTecnologia(int pcodigoEmpRastrea, int pnumeroTipoAcessorio)
        {
            AcessorioTecnologia retorno = new AcessorioTecnologia();
            try
            {
                BDTransaction con = new BDTransaction();
                if (con.AbreConexao())
                {
                    con.Comando.Parameters.Clear();
                    // Both integers are concatenated into the SQL text rather than bound as
                    // parameters. The Parameters.Clear above still empties the command for this
                    // statement.
                    SqlDataReader dados = con.selectDataReader(@" Select nrtpacesstecn,nrTpAcessOpen from AcessorioTecnologia (nolock)
                                          where cdEmpRastrea  = " + pcodigoEmpRastrea.ToString() +
                                          "and nrTpAcessTecn =" + pnumeroTipoAcessorio.ToString());
                    // Only the first row is read, even if the company and type pair has several
                    // rows.
                    if (dados.HasRows)
                    {
                        dados.Read();
                        // A NULL column turns into "" through ToString and is mapped to -1. For
                        // example, NULL gives -1 and a stored 7 gives 7. Text that is not an
                        // integer makes int.Parse throw, and the exception is logged.
                        retorno.tipoAcessorioTecnologia = dados["nrtpacesstecn"].ToString() == "" ? -1 : int.Parse(dados["nrtpacesstecn"].ToString());
                        retorno.tipoAcessorioElvilor = dados["nrTpAcessOpen"].ToString() == "" ? -1 : int.Parse(dados["nrTpAcessOpen"].ToString());
                    }
                    con.FechaConexao();
                }
            }
            catch (Exception ex)
            {
                // Errors are logged under the company code passed in, unlike CadastroElvilor.
                Grava.LogDecorrencias(true, pcodigoEmpRastrea, "Consulta acessório da tecnologia", "Ao consultar",
                        "Erro:" + ex.Message, "Informar equipe Integração.");
            }
            return retorno;
        }

        /// <summary>
        /// Lists every technology-to-Open accessory mapping for one company. It gives one
        /// AcessorioTecnologia per row, in the order the database returns them. The list is empty
        /// when there are no rows, the connection fails or an exception is raised before the first
        /// row.
        /// </summary>
        public static List<AcessorioTecnologia> AcessoriosTecnologia(int pcodigoEmpRastrea)
        {
            List<AcessorioTecnologia> retorno = new List<AcessorioTecnologia>();
            try
            {
                BDTransaction con = new BDTransaction();
                if (con.AbreConexao())
                {
                    con.Comando.Parameters.Clear();
                    SqlDataReader dados = con.selectDataReader(@" Select nrtpacesstecn,nrTpAcessOpen from AcessorioTecnologia (nolock)
                                          where cdEmpRastrea  = " + pcodigoEmpRastrea.ToString());
                    if (dados.HasRows)
                    {
                        // An exception partway through the loop, for example a non-numeric value
                        // reaching int.Parse, is logged, and the items added so far are still
                        // returned.
                        while (dados.Read())
                        {
                            // NULL columns become -1 here, the same rule used by the single-item
                            // overload.
                            retorno.Add(new AcessorioTecnologia
                            {
                                tipoAcessorioTecnologia = dados["nrtpacesstecn"].ToString() == "" ? -1 : int.Parse(dados["nrtpacesstecn"].ToString()),
                                tipoAcessorioElvilor = dados["nrTpAcessOpen"].ToString() == "" ? -1 : int.Parse(dados["nrTpAcessOpen"].ToString())
                            });
                        }
                    }
                    con.FechaConexao();
                }
            }
            catch (Exception ex)
            {
                Grava.LogDecorrencias(true, pcodigoEmpRastrea, "Consulta acessório da tecnologia", "Ao consultar",
                        "Erro:" + ex.Message, "Informar equipe Integração.");
            }
            return retorno;
        }

        /// <summary>
        /// Returns the nrTpAcessOpen value mapped to a company's technology accessory type. The
        /// result is 0 when there is no row, when the column is NULL, when the connection fails, or
        /// when an exception is logged. Callers therefore cannot tell "mapped to 0" apart from "not
        /// found".
        /// </summary>
        public static int AcessoriosOpen(int pcodigoEmpRastrea, int pnumeroTipoAcessorio)
        {
            // The default is 0 here, while the AcessorioTecnologia overloads use -1 for NULL.
            int retorno = 0;
            try
            {
                BDTransaction con = new BDTransaction();
                if (con.AbreConexao())
                {
                    con.Comando.Parameters.Clear();
                    SqlDataReader dados = con.selectDataReader(@"Select nrtpacesstecn,nrTpAcessOpen from AcessorioTecnologia (nolock)
                                            Where cdEmpRastrea  = " + pcodigoEmpRastrea.ToString() +
                                    "and nrTpAcessTecn =" + pnumeroTipoAcessorio.ToString());
                    if (dados.HasRows)
                    {
                        // Only the first matching row is used. For example, rows with Open types
                        // 12 and 15 give 12 when that row comes back first.
                        if (dados.Read())
                        {
                            // NULL gives "" and then 0. A stored "12" gives 12.
                            retorno = dados["nrTpAcessOpen"].ToString() == "" ? 0 : int.Parse(dados["nrTpAcessOpen"].ToString());
                        }
                    }
                    // The reader is closed before the connection is closed.
                    dados.Close();
                    con.FechaConexao();
                }
            }
            catch (Exception ex)
            {
                Grava.LogDecorrencias(true, pcodigoEmpRastrea, "Consulta Acessório", "Ao realiar consulta",
                        "Erro:" + ex.Message, "Informar equipe Integração.");
            }
            return retorno;
        }

        public static DataTable PosicoesMobile(int pUltimoID)
        {
            DataTable posicoesMobile = new DataTable();
            try
            {
                BDTransactionMobile conectaBanco = new BDTransactionMobile();
                if(conectaBanco.AbreConexao())
                {
                    // The command is newly created, and this is the only parameter added before
                    // the EXEC.
                    conectaBanco.Comando.Parameters.AddWithValue("@ultimoID", pUltimoID);
                    posicoesMobile = conectaBanco.selectDataTable("EXEC MOBSPPOSICAOATUALIZA @ultimoID");
                    conectaBanco.FechaConexao();
                }
            }
            catch(Exception ex)
            {
                // Company code 0 is logged because this query has no company. The message includes
                // the procedure name and the exception text.
                Grava.LogDecorrencias(true, 0, "ConsultaPosicoesMobile", "", "Erro ocorrido ao executar a SP MOBSPPOSICAOATUALIZA. Exceção: " + ex.Message, "Entrar em contato com a equipe de integração informando o cdLog.");
            }
            return posicoesMobile;
        }

        public static DataTable MensagemMobile(int pUltimoID)
        {
            DataTable mensagemMobile = new DataTable();
            try
            {
                BDTransactionMobile conectaBanco = new BDTransactionMobile();
                if(conectaBanco.AbreConexao())
                {
                    conectaBanco.Comando.Parameters.AddWithValue("@ultimoID", pUltimoID);
                    // The procedure name and the parameter name must match what the mobile
                    // database expects; the whole EXEC line is sent as command text.
                    mensagemMobile = conectaBanco.selectDataTable("EXEC MOBSPMENSAGEMATUALIZA  @ultimoID");
                    conectaBanco.FechaConexao();
                }
            }
            catch(Exception ex)
            {
                Grava.LogDecorrencias(true, 0, "ConsultaMensagemMobile", "", "Erro ocorrido ao executar a SP MOBSPMENSAGEMATUALIZA. Exceção: " + ex.Message, "Entrar em contato com a equipe de integração informando o cdLog.");
            }
            return mensagemMobile;
        }

        /// <summary>
        /// Claims a company's queued commands for one server and returns them as a raw DataTable.
        /// First it moves status 0 to 101, then it selects every status-101 command for the
        /// company. The columns returned depend on which company-code branch runs, so callers that
        /// read columns by name must expect the set for that branch.
        /// </summary>
        public static DataTable AguardandoEnvio(int pcodigoEmpRastrea, string pServidor)
        {
            DataTable retorno = new DataTable();
            try
            {
                BDTransaction con = new BDTransaction();
                if (con.AbreConexao())
                {
                    // The update needs @cdemprastrea and @dsservidor. A null server is sent as "",
                    // so only vehicles whose dsServidor is '' or NULL are matched.
                    con.Comando.Parameters.Clear();
                    con.Comando.Parameters.AddWithValue("@cdemprastrea", pcodigoEmpRastrea);
                    con.Comando.Parameters.AddWithValue("@flsituacao", 101);
                    con.Comando.Parameters.AddWithValue("@dsservidor", pServidor ?? "");
                    // The update runs before the select so that the select also picks up commands
                    // that were at status 0 a moment ago. Commands already at 101 are reread on
                    // every call until something else changes their status.
                    con.executaSQL(@"update cmdveic set flsituacao = 101
                        where flsituacao = 0 and cdemprastrea = @cdemprastrea
                        and cdveic in (select cdveic from veiculo(nolock) where cdemprastrea = @cdemprastrea
                        and(dsServidor = @dsservidor or dsservidor is null))", 1);
                    // The parameters are rebuilt because the select binds only @dsservidor; the
                    // company code goes into the SQL text.
                    con.Comando.Parameters.Clear();
                    con.Comando.Parameters.AddWithValue("@dsservidor", pServidor ?? "");
                    // This company code reads v.nrContaEmpRastr.
                    if (pcodigoEmpRastrea == 37206)
                    {
                        // Unlike the other branches, this one adds c.flSituacao and leaves out
                        // nrPlacaVeic, nrMacro and cr.dsCmdBin. The technology command is matched
                        // by command and company only, not by security level.
                        retorno = con.selectDataTable(@"select c.cdMonit,c.cdViag,c.cdendrastr,c.dtComando,c.flTipoCmd,c.dsComando,
                                    c.idExterno, c.dsComandoBin,cr.cdCmdEmpRastr,c.cdVeic,c.cdComando,
                                    v.nrContaEmpRastr,c.flSituacao,c.dtEnvio, c.cdCmdVeic,
                                    c.cdEvtAcao,ea.flCondParado, vi.flsituacao as flSituacaoViag, ea.dtIncl as dtInclEvtAcao 
                                from Veiculo v (nolock)							
                                left join cmdveic c (nolock) on v.cdEnderRastr = c.cdEndRastr			
                                              AND v.cdEmpRastrea = c.CdEmpRastrea		
                                left join CMDEmpRastr cr (nolock) on c.cdComando   = cr.cdComando	
                                                     and c.CdEmpRastrea = cr.CdEmpRastrea	
                                left join EventoAcao ea (nolock) on  c.cdEvtAcao = ea.cdEvtAcao 
                                left join viagem vi (nolock) on c.cdviag = vi.cdviag 
                                where c.flSituacao	 = 101
                                  and c.cdemprastrea	 = " + pcodigoEmpRastrea.ToString() + @"  and (v.dsServidor	 = @dsservidor or v.dsServidor is null)");
                    }
                    else if (pcodigoEmpRastrea == 236086 || pcodigoEmpRastrea == 1515658)
                    {
                        // These two companies get cr.dsCmdBin and nrPlacaVeic. The technology
                        // command is matched by command and company only, so the vehicle's
                        // nrNivelSeg does not narrow the join.
                        retorno = con.selectDataTable(@" select cr.cdCmdEmpRastr, cr.dsCmdBin,c.cdendrastr,c.nrPlacaVeic, c.flTipoCmd,	
                                        c.dsComandoBin, c.idExterno, c.dsComando, c.cdComando,c.dtComando,		
                                        c.dtEnvio, c.cdEndRastr, c.cdMonit, c.cdViag, c.nrMacro, v.cdveic, c.cdCmdVeic,
                                    c.cdEvtAcao,ea.flCondParado, vi.flsituacao as flSituacaoViag, ea.dtIncl as dtInclEvtAcao 
                                from Veiculo v (nolock)							
                                left join cmdveic c (nolock) on v.cdEnderRastr = c.cdEndRastr			
                                                AND v.cdEmpRastrea = c.CdEmpRastrea	
                                left join CMDEmpRastr cr (nolock) on c.cdComando   = cr.cdComando
                                                 and c.CdEmpRastrea = cr.CdEmpRastrea
                                left join EventoAcao ea (nolock) on  c.cdEvtAcao = ea.cdEvtAcao 
                                left join viagem vi (nolock) on c.cdviag = vi.cdviag 
                                where c.flSituacao	 = 101
                                  and c.cdemprastrea	 = " + pcodigoEmpRastrea.ToString() + @"   and (v.dsServidor	= @dsservidor or v.dsServidor is null)");
                    }
                    else
                    {
                        // Default case: the technology command must also match the vehicle's
                        // security level (nrNivelSeg = nrNivelOBC). Otherwise the cr columns come
                        // back NULL. The WHERE on c.flSituacao drops vehicles that have no command
                        // row, even though cmdveic is left joined.
                        retorno = con.selectDataTable(@" select cr.cdCmdEmpRastr, cr.dsCmdBin,c.cdendrastr,c.nrPlacaVeic, c.flTipoCmd,	
                                         c.dsComandoBin, c.idExterno, c.dsComando, c.cdComando,c.dtComando,		
                                         c.dtEnvio, c.cdEndRastr, c.cdMonit, c.cdViag, c.nrMacro, v.cdveic, c.cdCmdVeic,
                                     c.cdEvtAcao,ea.flCondParado, vi.flsituacao as flSituacaoViag, ea.dtIncl as dtInclEvtAcao 
                                  from Veiculo v (nolock)									
                                  left join cmdveic c (nolock) on v.cdEnderRastr = c.cdEndRastr					
                                                  AND v.cdEmpRastrea = c.CdEmpRastrea			
                                  left join CMDEmpRastr cr (nolock) on (c.cdComando   = cr.cdComando				
                                                       and v.nrNivelSeg   = cr.nrNivelOBC)		
                                                       and c.CdEmpRastrea = cr.CdEmpRastrea		
                                   left join EventoAcao ea (nolock) on  c.cdEvtAcao = ea.cdEvtAcao 
                                   left join viagem vi (nolock) on c.cdviag = vi.cdviag 
                                 where c.flSituacao	= 101	
                                   and c.cdemprastrea	= " + pcodigoEmpRastrea.ToString() + " and (v.dsServidor	= @dsservidor or v.dsServidor is null)");
                    }
                    // FechaConexao is reached only on success. On an exception, control goes
                    // straight to the catch block.
                    con.FechaConexao();
                }
            }
            catch (Exception ex)
            {
                // The returned table is the empty one created at the start, unless the select had
                // already assigned a result.
                Grava.LogDecorrencias(true, pcodigoEmpRastrea, "Consulta comando aguardando envio", "Ao realiar consulta",
                        "Erro:" + ex.Message, "Informar equipe Integração.");
            }
            return retorno;
        }

        /// <summary>
        /// Claims and loads a company's queued commands for one server as Comandos objects. It
        /// moves status 0 to 101, selects status-101 rows with a company-specific query, then maps
        /// each row column by column. qtdTop limits the row count only in the default branch, and
        /// only when it is above zero.
        /// </summary>
        public static List<Comandos> AguardandoEnvioComando(int pcodigoEmpRastrea, string pServidor, int qtdTop = -1)
        {
            List<Comandos> retorno = new List<Comandos>();
            try
            {
                BDTransaction con = new BDTransaction();
                if (con.AbreConexao())
                {
                    // The company code is formatted into the update text, and the server is bound
                    // as @dsServidor. The cdveic subquery picks vehicles of the company on this
                    // server or with no server set.
                    string comandoUpdate = string.Format("update cmdveic set flsituacao = 101 " +
                                                " where flsituacao = 0 and cdemprastrea = {0} and " +
                                                " cdveic in (select cdveic from veiculo (nolock) where cdemprastrea = {0} " +
                                                "and(dsServidor = @dsServidor or dsservidor is null))", pcodigoEmpRastrea);
                    // Only @dsServidor is added. The company code is already in the SQL text.
                    con.Comando.Parameters.Clear();
                    con.Comando.Parameters.AddWithValue("@dsServidor", pServidor ?? "");
                    con.executaSQL(comandoUpdate, 1);
                    // The collection is cleared and @dsServidor added again before the select.
                    // Every branch uses @dsServidor.
                    con.Comando.Parameters.Clear();
                    con.Comando.Parameters.AddWithValue("@dsServidor", pServidor ?? "");
                    DataTable dados = new DataTable();

                    // All branches return the same column names that the mapping loop reads. They
                    // differ in how CMDEmpRastr is joined and, for 164048, in where dsComandoBin
                    // comes from.
                    if (pcodigoEmpRastrea == 37206)
                    {
                        dados = con.selectDataTable(@"select c.cdVeic,c.cdMonit,c.cdViag,v.nrContaEmpRastr,c.cdendrastr,c.nrPlacaVeic,c.cdCmdVeic,
                                c.cdComando,c.dsComando,cr.cdCmdEmpRastr,c.dsComandoBin,c.flTipoCmd,c.dtComando,c.dtEnvio,
                                c.nrMacro,c.flSituacao,c.idExterno,c.idEnvio,
                                c.cdEvtAcao,ea.flCondParado, vi.flsituacao as flSituacaoViag, ea.dtIncl as dtInclEvtAcao,
                                cr.flExpirarAposMinutos,cr.vlExpirarAposMinutos,v.nrNivelSeg,v.cdModeloEquip
                            from Veiculo v (nolock)							
                            left join cmdveic c (nolock) on v.cdEnderRastr = c.cdEndRastr			
                                          AND v.cdEmpRastrea = c.CdEmpRastrea		
                            left join CMDEmpRastr cr (nolock) on c.cdComando   = cr.cdComando	
                                                 and c.CdEmpRastrea = cr.CdEmpRastrea	
                            left join EventoAcao ea (nolock) on  c.cdEvtAcao = ea.cdEvtAcao 
                            left join viagem vi (nolock) on c.cdviag = vi.cdviag 
                            where c.flSituacao	 = 101
                              and c.cdemprastrea	 = " + pcodigoEmpRastrea.ToString() + @"  and (v.dsServidor	 = @dsServidor or v.dsServidor is null)");
                    }
                    else if(pcodigoEmpRastrea == 236086 || pcodigoEmpRastrea == 1515658 || pcodigoEmpRastrea == 580314 || pcodigoEmpRastrea == 2132281)
                    {
                        // These four company codes join the technology command on command and
                        // company only, ignoring the vehicle's security level.
                        dados = con.selectDataTable(@"select c.cdVeic,c.cdMonit,c.cdViag,v.nrContaEmpRastr,c.cdendrastr,c.nrPlacaVeic,c.cdCmdVeic,
                                c.cdComando,c.dsComando,cr.cdCmdEmpRastr,c.dsComandoBin,c.flTipoCmd,c.dtComando,c.dtEnvio,
                                c.nrMacro,c.flSituacao,c.idExterno,c.idEnvio,
                                c.cdEvtAcao,ea.flCondParado, vi.flsituacao as flSituacaoViag, ea.dtIncl as dtInclEvtAcao,
                                cr.flExpirarAposMinutos,cr.vlExpirarAposMinutos,v.nrNivelSeg,v.cdModeloEquip
                            from Veiculo v (nolock)							
                            left join cmdveic c (nolock) on v.cdEnderRastr = c.cdEndRastr			
                                            AND v.cdEmpRastrea = c.CdEmpRastrea	
                            left join CMDEmpRastr cr (nolock) on c.cdComando   = cr.cdComando
                                             and c.CdEmpRastrea = cr.CdEmpRastrea
                            left join EventoAcao ea (nolock) on  c.cdEvtAcao = ea.cdEvtAcao 
                            left join viagem vi (nolock) on c.cdviag = vi.cdviag 
                            where c.flSituacao	 = 101
                              and c.cdemprastrea	 = " + pcodigoEmpRastrea.ToString() + @"   and (v.dsServidor	= @dsServidor or v.dsServidor is null)");
                    }
                    else if (pcodigoEmpRastrea == 164048)
                    {
                        con.Comando.Parameters.Clear();
                        con.Comando.Parameters.AddWithValue("@cdemprastrea", pcodigoEmpRastrea);
                        con.Comando.Parameters.AddWithValue("@dsServidor", pServidor ?? "");
                        // Here dsComandoBin is taken from the technology table (cr.dsCmdBin
                        // aliased), not from cmdveic. The loop therefore stores the technology's
                        // binary text in descricaoComandoBIN. The join also requires nrNivelSeg to
                        // equal nrNivelOBC.
                        dados = con.selectDataTable(@"select c.cdVeic,c.cdMonit,c.cdViag,v.nrContaEmpRastr,c.cdendrastr,c.nrPlacaVeic,c.cdCmdVeic,
                                c.cdComando,c.dsComando,cr.cdCmdEmpRastr,cr.dsCmdBin as dsComandoBin,c.flTipoCmd,c.dtComando,c.dtEnvio,
                                c.nrMacro,c.flSituacao,c.idExterno,c.idEnvio,
                                c.cdEvtAcao,ea.flCondParado, vi.flsituacao as flSituacaoViag, ea.dtIncl as dtInclEvtAcao,
                                cr.flExpirarAposMinutos,cr.vlExpirarAposMinutos,v.nrNivelSeg,v.cdModeloEquip
                              from Veiculo v (nolock)									
                              left join cmdveic c (nolock) on v.cdEnderRastr = c.cdEndRastr					
                                              AND v.cdEmpRastrea = c.CdEmpRastrea			
                              left join CMDEmpRastr cr (nolock) on (c.cdComando   = cr.cdComando				
                                                   and v.nrNivelSeg   = cr.nrNivelOBC)		
                                                   and c.CdEmpRastrea = cr.CdEmpRastrea		
                               left join EventoAcao ea (nolock) on  c.cdEvtAcao = ea.cdEvtAcao 
                               left join viagem vi (nolock) on c.cdviag = vi.cdviag 
                             where c.flSituacao	= 101	
                               and c.cdemprastrea	= " + pcodigoEmpRastrea.ToString() + " and (v.dsServidor	= @dsServidor or v.dsServidor is null)");
                    }
                    else if (pcodigoEmpRastrea == 1093381)
                    {
                        // A vehicle whose nrNivelSeg is NULL or '' accepts the technology command
                        // at any security level. A vehicle with a level still needs an exact
                        // nrNivelOBC match.
                        dados = con.selectDataTable(@"select c.cdVeic,c.cdMonit,c.cdViag,v.nrContaEmpRastr,c.cdendrastr,c.nrPlacaVeic,c.cdCmdVeic,
                                c.cdComando,c.dsComando,cr.cdCmdEmpRastr,c.dsComandoBin,c.flTipoCmd,c.dtComando,c.dtEnvio,
                                c.nrMacro,c.flSituacao,c.idExterno,c.idEnvio,
                                c.cdEvtAcao,ea.flCondParado, vi.flsituacao as flSituacaoViag, ea.dtIncl as dtInclEvtAcao,
                                cr.flExpirarAposMinutos,cr.vlExpirarAposMinutos,v.nrNivelSeg,v.cdModeloEquip
                              from Veiculo v (nolock)									
                              left join cmdveic c (nolock) on v.cdEnderRastr = c.cdEndRastr					
                                              AND v.cdEmpRastrea = c.CdEmpRastrea			
                              left join CMDEmpRastr cr (nolock) on (c.cdComando   = cr.cdComando				
                                                   and ((ISNULL(v.nrNivelSeg, '') = '') or (v.nrNivelSeg   = cr.nrNivelOBC)))
                                                   and c.CdEmpRastrea = cr.CdEmpRastrea		
                               left join EventoAcao ea (nolock) on  c.cdEvtAcao = ea.cdEvtAcao 
                               left join viagem vi (nolock) on c.cdviag = vi.cdviag 
                             where c.flSituacao	= 101	
                               and c.cdemprastrea	= " + pcodigoEmpRastrea.ToString() + " and (v.dsServidor	= @dsServidor or v.dsServidor is null)");
                    }
                    else
                    {
                        // The TOP clause is used only when qtdTop is positive. For example, the
                        // default -1 and 0 both take the unlimited query, while 50 produces
                        // "select top 50". The special company branches above never apply it.
                        if (qtdTop > 0)
                        {
                            // With no ORDER BY, which rows TOP keeps is up to the database. Rows
                            // left out stay at status 101 and are reread on the next call.
                            dados = con.selectDataTable(string.Format(@"select top {0} c.cdVeic,c.cdMonit,c.cdViag,v.nrContaEmpRastr,c.cdendrastr,c.nrPlacaVeic,c.cdCmdVeic,
                                c.cdComando, c.dsComando, cr.cdCmdEmpRastr, c.dsComandoBin, c.flTipoCmd, c.dtComando, c.dtEnvio,
                                c.nrMacro, c.flSituacao, c.idExterno, c.idEnvio, c.cdEvtAcao, ea.flCondParado, 
                                vi.flsituacao as flSituacaoViag, ea.dtIncl as dtInclEvtAcao,
                                cr.flExpirarAposMinutos, cr.vlExpirarAposMinutos, v.nrNivelSeg, v.cdModeloEquip
                              from Veiculo v (nolock)								
                              left join cmdveic c (nolock) on v.cdEnderRastr = c.cdEndRastr				
                                              AND v.cdEmpRastrea = c.CdEmpRastrea		
                              left join CMDEmpRastr cr(nolock) on(c.cdComando = cr.cdComando
                                                   and v.nrNivelSeg = cr.nrNivelOBC)
                                                   and c.CdEmpRastrea = cr.CdEmpRastrea		
                               left join EventoAcao ea(nolock) on  c.cdEvtAcao = ea.cdEvtAcao
                               left join viagem vi(nolock) on c.cdviag = vi.cdviag 
                             where c.flSituacao	= 101	
                               and c.cdemprastrea	= {1} and (v.dsServidor	= @dsServidor or v.dsServidor is null)", qtdTop, pcodigoEmpRastrea));
                        }
                        else
                        {
                            dados = con.selectDataTable(@"select c.cdVeic,c.cdMonit,c.cdViag,v.nrContaEmpRastr,c.cdendrastr,c.nrPlacaVeic,c.cdCmdVeic,
                                c.cdComando,c.dsComando,cr.cdCmdEmpRastr,c.dsComandoBin,c.flTipoCmd,c.dtComando,c.dtEnvio,
                                c.nrMacro,c.flSituacao,c.idExterno,c.idEnvio,
                                c.cdEvtAcao,ea.flCondParado, vi.flsituacao as flSituacaoViag, ea.dtIncl as dtInclEvtAcao,
                                cr.flExpirarAposMinutos,cr.vlExpirarAposMinutos,v.nrNivelSeg,v.cdModeloEquip
                              from Veiculo v (nolock)									
                              left join cmdveic c (nolock) on v.cdEnderRastr = c.cdEndRastr					
                                              AND v.cdEmpRastrea = c.CdEmpRastrea			
                              left join CMDEmpRastr cr (nolock) on (c.cdComando   = cr.cdComando				
                                                   and v.nrNivelSeg   = cr.nrNivelOBC)		
                                                   and c.CdEmpRastrea = cr.CdEmpRastrea		
                               left join EventoAcao ea (nolock) on  c.cdEvtAcao = ea.cdEvtAcao 
                               left join viagem vi (nolock) on c.cdviag = vi.cdviag 
                             where c.flSituacao	= 101	
                               and c.cdemprastrea	= " + pcodigoEmpRastrea.ToString() + " and (v.dsServidor	= @dsServidor or v.dsServidor is null)");
                        }
                    }

                    // Rows are mapped in the order the DataTable holds them. An exception here is
                    // logged, and the commands already added are still returned.
                    for (int i = 0; i < dados.Rows.Count; i++)
                    {
                        Comandos nvComando = new Comandos();
                        // Each numeric column follows the same rule: NULL prints as "" and becomes
                        // 0, and anything else goes through int.Parse. For example, cdCmdVeic NULL
                        // gives 0 and "845" gives 845.
                        nvComando.idComandoVeiculo = dados.Rows[i]["cdCmdVeic"].ToString() == "" ? 0 : int.Parse(dados.Rows[i]["cdCmdVeic"].ToString());
                        nvComando.codigoVeiculo = dados.Rows[i]["cdVeic"].ToString() == "" ? 0 : int.Parse(dados.Rows[i]["cdVeic"].ToString());
                        // Text columns are copied through ToString, so NULL becomes an empty
                        // string rather than null.
                        nvComando.codigoRastreador = dados.Rows[i]["cdEndRastr"].ToString();
                        nvComando.numeroPlaca = dados.Rows[i]["nrPlacaVeic"].ToString();
                        nvComando.numeroContaEmpRastrea = dados.Rows[i]["nrContaEmpRastr"].ToString();
                        nvComando.codigoMonitoracao = dados.Rows[i]["cdMonit"].ToString() == "" ? 0 : int.Parse(dados.Rows[i]["cdMonit"].ToString());
                        nvComando.codigoViagem = dados.Rows[i]["cdViag"].ToString() == "" ? 0 : int.Parse(dados.Rows[i]["cdViag"].ToString());
                        nvComando.codigoComando = dados.Rows[i]["cdComando"].ToString() == "" ? 0 : int.Parse(dados.Rows[i]["cdComando"].ToString());
                        nvComando.descricaoComando = dados.Rows[i]["dsComando"].ToString();
                        nvComando.codigoComandoTecnologia = dados.Rows[i]["cdCmdEmpRastr"].ToString();
                        nvComando.nivelSeguranca = dados.Rows[i]["nrNivelSeg"].ToString();
                        nvComando.descricaoComandoBIN = dados.Rows[i]["dsComandoBin"].ToString();
                        nvComando.tipoComando = dados.Rows[i]["flTipoCmd"].ToString() == "" ? 0 : int.Parse(dados.Rows[i]["flTipoCmd"].ToString());
                        // A command not sent yet has no dtEnvio; its dataEnvio keeps the default.
                        nvComando.dataComando = Convert.ToDateTime(dados.Rows[i]["dtComando"].ToString());
                        // new DateTime() equals DateTime.MinValue, so callers can compare against
                        // that value.
                        nvComando.dataEnvio = dados.Rows[i]["dtEnvio"].ToString() == "" ? new DateTime() : Convert.ToDateTime(dados.Rows[i]["dtEnvio"].ToString());
                        nvComando.numeroMacro = dados.Rows[i]["nrMacro"].ToString();
                        nvComando.situacaoComando = dados.Rows[i]["flSituacao"].ToString() == "" ? 0 : int.Parse(dados.Rows[i]["flSituacao"].ToString());
                        nvComando.IdExterno = dados.Rows[i]["idExterno"].ToString() == "" ? 0 : int.Parse(dados.Rows[i]["idExterno"].ToString());
                        nvComando.IdEnvio = dados.Rows[i]["idEnvio"].ToString() == "" ? 0 : int.Parse(dados.Rows[i]["idEnvio"].ToString());
                        nvComando.codigoEventoAcao = dados.Rows[i]["cdEvtAcao"].ToString() == "" ? 0 : int.Parse(dados.Rows[i]["cdEvtAcao"].ToString());
                        // These come from left-joined trip and event-action rows. A missing row
                        // gives -1 rather than 0, so "no trip" is kept distinct from a trip status
                        // of 0.
                        nvComando.situacaoDaViagem = dados.Rows[i]["flSituacaoViag"].ToString() == "" ? -1 : int.Parse(dados.Rows[i]["flSituacaoViag"].ToString());
                        nvComando.dataEventoAcao = dados.Rows[i]["dtInclEvtAcao"].ToString();
                        nvComando.veiculoParado = dados.Rows[i]["flCondParado"].ToString() == "" ? -1 : int.Parse(dados.Rows[i]["flCondParado"].ToString());
                        // The expiry flag and the minutes come from CMDEmpRastr. When that row did
                        // not join, both are 0.
                        nvComando.expiraPorTempo = dados.Rows[i]["flExpirarAposMinutos"].ToString() == "" ? 0 : int.Parse(dados.Rows[i]["flExpirarAposMinutos"].ToString());
                        nvComando.valorTempoExpiracao = dados.Rows[i]["vlExpirarAposMinutos"].ToString() == "" ? 0 : int.Parse(dados.Rows[i]["vlExpirarAposMinutos"].ToString());
                        nvComando.cdModeloEquip = dados.Rows[i]["cdModeloEquip"].ToString();
                        // Each row yields its own Comandos, in the same order as the DataTable
                        // rows.
                        retorno.Add(nvComando);
                    }
                    con.FechaConexao();
                }
            }
            catch (Exception ex)
            {
                // Logged under the given company code. The status update may already have run by
                // this point, even if the list is empty or partial.
                Grava.LogDecorrencias(true, pcodigoEmpRastrea, "Consulta comando aguardando envio", "Ao realiar consulta",
                        "Erro:" + ex.Message, "Informar equipe Integração.");
            }
            return retorno;
        }

        /// <summary>
        /// Returns commands at status 2 that were included in the last 90 minutes, oldest first,
        /// for a company and server. For example, a call at 10:00 sees commands with dtIncl after
        /// 08:30. A failed open or an exception returns the empty table created at the start.
        /// </summary>
        public static DataTable AguardandoConfirmacao(int pcodigoEmpRastrea, string pServidor)
        {
            DataTable retorno = new DataTable();
            try
            {
                BDTransaction con = new BDTransaction();
                if (con.AbreConexao())
                {
                    con.Comando.Parameters.Clear();
                    // A null server is sent as "", so vehicles with dsServidor '' or NULL match.
                    con.Comando.Parameters.AddWithValue("@dsServidor", pServidor ?? "");
                    // cmdveic is joined to the vehicle by tracker address alone, and the company
                    // filter is applied only on the command. The technology row must match the
                    // command's company and the vehicle's security level, or its columns come
                    // back NULL.
                    retorno = con.selectDataTable(@" SELECT cr.cdCmdEmpRastr, cr.dsCmdBin,c.cdendrastr,c.nrPlacaVeic, c.flTipoCmd,					c.dsComandoBin, c.idExterno, c.idEnvio, c.dsComando, c.cdComando,c.cdMonit, c.dtComando,				c.cdEndRastr,c.cdMonit,v.cdveic, c.cdCmdVeic								 FROM Veiculo v (nolock)										 left join cmdveic c (nolock) on (v.cdEnderRastr = c.cdEndRastr)					 left join CMDEmpRastr cr (nolock) on (c.cdComando = cr.cdComando and v.nrNivelSeg = cr.nrNivelOBC and c.CdEmpRastrea = cr.CdEmpRastrea)	 WHERE c.flSituacao		= 2						and c.dtIncl		> DATEADD(mi,-90,GETDATE())							and c.cdemprastrea	= " + pcodigoEmpRastrea.ToString() + @"	and (v.dsServidor	= @dsServidor or v.dsServidor is null)		 order by c.dtIncl asc ");

                    // The connection is closed only after a successful select. The catch block
                    // does not close it.
                    con.FechaConexao();
                }
            }
            catch (Exception ex)
            {
                Grava.LogDecorrencias(true, pcodigoEmpRastrea, "Consulta comandos aguardando comfirmação", "Ao consultar: ", 
                    "Erro:" + ex.Message, "Informar equipe Integração.");
            }
            return retorno;
        }
    }
}
