/*
 * Reads tracking-integration data from SQL Server for a tracking company: vehicles by tracker
 * address, active monitorings, registered macro layouts, macro details, the last integrated
 * driver, the last request sequence, and whether an alert already exists. Each method works the
 * same way. It creates its own BDTransaction, opens it with AbreConexao, resets
 * Comando.Parameters, and runs one query through selectDataTable, selectDataReader or
 * executaSQLDataReader before calling FechaConexao. No state is shared between calls. Most methods
 * catch any exception, pass it to Grava.LogDecorrencias with a company code, and return a default
 * value (empty table or list, false, 0, empty string or a new Macros), so a caller sees a failure
 * the same way as an empty result. VeiculosEmMonitoracaoSemAE and LayoutsCadastrado have no try
 * block, so their exceptions reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using static ClasseBiblioteca.Maskara;

namespace ClasseBiblioteca
{
    public partial class Consulta
    {
        /// <summary>
        /// Verifica se existe layout cadastrado
        /// </summary>
        /// <param name="pcodigoEmpRastrea"> Código da empresa de rastreamento</param>
        /// <param name="pcodigoRastreador"> Código do rastreador </param>
        /// <returns> Datatable que retorna o(s) dados de layout do equipamento referente </returns>
        public static DataTable LayoutMacrosEmbarcado(int pcodigoEmpRastrea, string pcodigoRastreador)
        {
            // Starts as an empty table, so a failed AbreConexao or a thrown query returns zero
            // rows instead of null.
            DataTable dtRetorno = new DataTable();

            try
            {
                // A fresh BDTransaction per call; when AbreConexao returns false the query is
                // skipped and the empty table is returned.
                BDTransaction clsBD = new BDTransaction();
                if (clsBD.AbreConexao())
                {
                    // Clears the command's parameter collection so that only @cdEnderRastr is
                    // bound for this statement.
                    clsBD.Comando.Parameters.Clear();
                    // A null tracker code is bound as an empty string, so the lookup then matches
                    // only vehicles whose cdEnderRastr is empty instead of passing a null value to
                    // AddWithValue.
                    clsBD.Comando.Parameters.AddWithValue("@cdEnderRastr", pcodigoRastreador ?? "");

                    // The company code is an int and is concatenated into the text, while the
                    // tracker code is bound as @cdEnderRastr. Every matching veiculo row is
                    // returned, so a tracker registered on more than one vehicle of the company
                    // yields several rows.
                    dtRetorno = clsBD.selectDataTable(" SELECT cdVeic," +
                                                      "       cdEnderRastr," +
                                                      "       nrContaEmpRastr," +
                                                      "       nrContaEmpRastr2 " +
                                                      "  FROM dbo.veiculo (nolock)" +
                                                      " WHERE cdEmpRastrea\t\t= " + pcodigoEmpRastrea.ToString() + "" +
                                                      "   and cdEnderRastr\t\t= @cdEnderRastr");
                    clsBD.FechaConexao();
                }

            }
            catch (Exception ex)
            {
                // Any exception is logged under the company code, and the method still returns
                // dtRetorno, which is the empty table when selectDataTable was the call that
                // threw.
                Grava.LogDecorrencias(true
                                        , pcodigoEmpRastrea
                                        , "Consulta layout embarcado"
                                        , "Ao realizar a consulta"
                                        , "Erro: " + ex.Message
                                        , "Informar equipe Integração.");
            }

            return dtRetorno;
        }

        /// <summary>
        /// Consulta veículos em monitoração
        /// </summary>
        /// <param name="pCodigoEmpRastreamento"> Código da empresa de rastreamento </param>
        /// <returns> Lista dos veículos em monitoração </returns>
        public static List<Maskara.VeiculoMonitoracao> VeiculosEmMonitoracao(int pCodigoEmpRastreamento)
        {
            // The list is created up front, so callers get an empty list, never null, when there
            // are no rows, the connection fails or an error is caught.
            List<Maskara.VeiculoMonitoracao> lstVeiculosMonitoracao = new List<Maskara.VeiculoMonitoracao>();
            Maskara.VeiculoMonitoracao tpVeiculoMonit;
            SqlDataReader dateReaderRetorno;
            try
            {
                BDTransaction clsBD = new BDTransaction();
                if (clsBD.AbreConexao())
                {
                    clsBD.Comando.Parameters.Clear();
                    clsBD.Comando.Parameters.AddWithValue("@cdEmpRastrea", pCodigoEmpRastreamento);

                    // Returns the company's Monitoracao rows that have a tracker address and
                    // flSituacao 1; every row read becomes one VeiculoMonitoracao in the list.
                    dateReaderRetorno = clsBD.selectDataReader(" SELECT cdVeic, cdEndRastr, cdMonit, " +
                                                               " cdViag, nrPlacaVeic FROM dbo.Monitoracao (nolock) " +
                                                               " WHERE cdEmpRastrea\t=\t" + pCodigoEmpRastreamento.ToString() + "" +
                                                               "   and cdEndRastr is not null" +
                                                               "   and flSituacao\t\t= 1\t");

                    // With no rows the loop is skipped and the list stays empty.
                    if (dateReaderRetorno.HasRows)
                    {
                        while (dateReaderRetorno.Read())
                        {
                            tpVeiculoMonit = new Maskara.VeiculoMonitoracao();
                            // DBNull.ToString() gives "", so a null column becomes 0; otherwise
                            // the text is trimmed and parsed, e.g. " 123 " becomes 123. Text that
                            // is not an integer throws FormatException, which the catch below
                            // logs, and the list then holds only the rows added before that row.
                            tpVeiculoMonit.codigoVeiculo = dateReaderRetorno["cdVeic"].ToString() == ""
                                                                ? 0
                                                                : int.Parse(dateReaderRetorno["cdVeic"].ToString().Trim());
                            // The tracker address is trimmed. A DBNull value ends up as an empty
                            // string, because DBNull.ToString() returns "".
                            tpVeiculoMonit.codigoRastreador = dateReaderRetorno["cdEndRastr"].ToString() == null
                                                                ? ""
                                                                : dateReaderRetorno["cdEndRastr"].ToString().Trim();
                            // Same null-to-0 rule as cdVeic, applied to the monitoring code.
                            tpVeiculoMonit.codigoMonitoracao = dateReaderRetorno["cdMonit"].ToString() == ""
                                                                ? 0
                                                                : int.Parse(dateReaderRetorno["cdMonit"].ToString().Trim());
                            // Same null-to-0 rule for the trip code; a monitoring without a trip
                            // gets 0 here.
                            tpVeiculoMonit.codigoViagem = dateReaderRetorno["cdViag"].ToString() == ""
                                                            ? 0
                                                            : int.Parse(dateReaderRetorno["cdViag"].ToString().Trim());
                            // The plate is kept as read, without Trim, and a null plate becomes
                            // "".
                            tpVeiculoMonit.numeroPlaca = dateReaderRetorno["nrPlacaVeic"].ToString();

                            lstVeiculosMonitoracao.Add(tpVeiculoMonit);
                        }
                    }
                    clsBD.FechaConexao();

                }
            }
            catch (Exception ex)
            {
                // Logs under the company code; the list returned may be partly filled when the
                // error happened mid-read.
                Grava.LogDecorrencias(true, pCodigoEmpRastreamento, "Consulta veículos em monitoração"
                                      , "Ao realizar a consulta"
                                      , "Erro: " + ex.Message
                                      , "Informar equipe Integração.");
            }
            return lstVeiculosMonitoracao;
        }

        /// <summary>
        /// Consulta veículos em monitoração sem AE
        /// </summary>
        /// <param name="pCodigoEmpRastreamento"> Código da empresa de rastreamento </param>
        /// <returns> Datatable com os cod rastreador dos veículos em monitoração </returns>
        public static DataTable VeiculosEmMonitoracaoSemAE(int pCodigoEmpRastreamento)
        {
            // No try block here, so connection or query exceptions propagate to the caller instead
            // of being logged.
            DataTable dtRetorno = new DataTable();

            BDTransaction clsBD = new BDTransaction();
            if (clsBD.AbreConexao())
            {

                // Same filter as VeiculosEmMonitoracao (tracker address present, flSituacao 1)
                // plus cdViag > 0, so only active monitorings tied to a trip are returned, and
                // only their tracker address column.
                dtRetorno = clsBD.selectDataTable(" SELECT cdEndRastr FROM dbo.Monitoracao (nolock) " +
                                                           " WHERE cdEmpRastrea\t=\t" + pCodigoEmpRastreamento.ToString() + "" +
                                                           "   and cdEndRastr is not null" +
                                                           "   and flSituacao\t\t= 1\t" +
                                                           "   and cdViag > 0\t\t\t");
            }
            // FechaConexao runs whether or not AbreConexao succeeded.
            clsBD.FechaConexao();
            return dtRetorno;
        }

        /// <summary>
        /// Verifica layout de macro cadastrado
        /// </summary>
        /// <param name="pCodigoEmpRastreamento"> Código da empresa de rastreamento </param>
        /// <param name="pTipoLayout"> Tipo do layout </param>
        /// <param name="pIdLayout"> Código do layout </param>
        /// <returns> Retorno booleano da consulta </returns>
        public static bool LayoutsCadastrado(int pCodigoEmpRastreamento, string pTipoLayout, int pIdLayout)
        {
            // Stays false when the connection cannot be opened; there is no try block, so errors
            // propagate.
            bool blRetorno = false;

            BDTransaction clsBD = new BDTransaction();
            if (clsBD.AbreConexao())
            {
                clsBD.Comando.Parameters.Clear();
                // A null layout type is bound as an empty string.
                clsBD.Comando.Parameters.AddWithValue("@tpLayout", pTipoLayout ?? "");

                // Company code and layout id are ints concatenated into the text, and the type is
                // bound. Only existence matters: the method is true when at least one
                // LayoutDeMacros row matches all three values, and no column is read.
                SqlDataReader dtReaderRetorno = clsBD.selectDataReader(" SELECT cdLayout FROM dbo.LayoutDeMacros (nolock) " +
                                                                       " where cdEmpRastrea\t=" + pCodigoEmpRastreamento.ToString() + "" +
                                                                       "   and tpLayout\t= @tpLayout" +
                                                                       "   and cdLayout\t=" + pIdLayout.ToString());
                blRetorno = dtReaderRetorno.HasRows;
                // The reader is closed before FechaConexao so the connection is not released with
                // an open reader.
                if (!dtReaderRetorno.IsClosed) dtReaderRetorno.Close();
            }
            clsBD.FechaConexao();
            return blRetorno;
        }

        /// <summary>
        /// busca dados de macro omnilink
        /// </summary>
        /// <param name="pcodigoEmpRastrea"> Código da empresa de rastreamento </param>
        /// <param name="pnumeroContaEmpRastrea"> Número da conta de rastreamento </param>
        /// <param name="pnumeroSequencia"> Número da sequencia da macro </param>
        /// <param name="ptipoMacro"> Tipo da Macro</param>
        /// <returns> Dados da Macro </returns>
        public static Macros MacrosDeLayouts(int pcodigoEmpRastrea, string pnumeroContaEmpRastrea, string pnumeroSequencia, string ptipoMacro)
        {
            // The returned Macros keeps its default field values when no row matches, the
            // connection fails or an exception is logged; callers get an object, never null.
            Macros retorno = new Macros();

            BDTransaction clsBD = new BDTransaction();
            try
            {
                if (clsBD.AbreConexao())
                {
                    clsBD.Comando.Parameters.Clear();
                    // All four filter values are bound as parameters rather than concatenated.
                    clsBD.Comando.Parameters.AddWithValue("cdEmpRastrea", pcodigoEmpRastrea);
                    clsBD.Comando.Parameters.AddWithValue("nrContaEmpRastr", pnumeroContaEmpRastrea);
                    clsBD.Comando.Parameters.AddWithValue("nrSeqMacro", pnumeroSequencia);
                    clsBD.Comando.Parameters.AddWithValue("flTipoMacro", ptipoMacro);

                    // Reads the macro sequence, number and description from MacroOmnilink for one
                    // company, account, sequence and macro type.
                    SqlDataReader dtReaderRetorno = clsBD.selectDataReader(" select nrSeqMacro,nrMacro,dsMacro from MacroOmnilink (nolock)" +
                                                         @" where cdEmpRastrea  = @cdEmpRastrea			 
                         and nrContaEmpRastr = @nrContaEmpRastr
                         and nrSeqMacro      = @nrSeqMacro
                         and flTipoMacro     = @flTipoMacro");

                    // Only the first matching row is read; any further rows for the same four keys
                    // are ignored.
                    if (dtReaderRetorno.HasRows)
                    {
                        dtReaderRetorno.Read();
                        // Each field is taken as text, so a DBNull column becomes "" instead of
                        // failing.
                        retorno.numeroSequencia = dtReaderRetorno["nrSeqMacro"].ToString();
                        retorno.descricaoMacro = dtReaderRetorno["dsMacro"].ToString();
                        retorno.numeroMacro = dtReaderRetorno["nrMacro"].ToString();
                    }
                    if (!dtReaderRetorno.IsClosed) dtReaderRetorno.Close();
                }
                clsBD.FechaConexao();
            }
            catch(Exception ex)
            {
                // Logs under the company code passed in; retorno is returned as filled so far.
                Grava.LogDecorrencias(true, pcodigoEmpRastrea, "Consulta macro omnilink"
                                        , "Erro Ao realiar consulta."
                                        , "Exceção: " + ex.Message
                                        , "Informar equipe Integração.");
            }
            
            return retorno;
        }

        /// <summary>
        /// Busca ultimo codigo de motorista integrado
        /// </summary>
        /// <param name="pCodigoEmpRastreamento"> Código da empresa de rastreamento </param>
        /// <returns> Código do último motorista </returns>
        public static int BuscaUltimoMototistaIntegrado(int pCodigoEmpRastreamento)
        {
            // 0 is the result for a company with no drivers, a failed connection or a caught
            // error.
            int codigoUltimoIDMotorista = 0;
            try
            {
                BDTransaction clsBD = new BDTransaction();
                if (clsBD.AbreConexao())
                {
                    // MAX over the company's IntegraMotorista rows; e.g. codes 5, 12 and 9 give
                    // 12. An aggregate without GROUP BY always returns one row, with NULL when the
                    // company has no rows.
                    SqlDataReader dtReaderRetorno = clsBD.selectDataReader(" Select Max(cdMotorista) as cdMotorista from IntegraMotorista(nolock) " +
                                                                           " where cdEmpRastrea    = " + pCodigoEmpRastreamento.ToString());

                    if (dtReaderRetorno.HasRows)
                    {

                        if (dtReaderRetorno.Read())
                        {
                            // That NULL reads as DBNull, whose text is "", so it maps to 0; any
                            // other value goes through Convert.ToInt32 on its text.
                            codigoUltimoIDMotorista = dtReaderRetorno["cdMotorista"].ToString() == "" ? 0 : Convert.ToInt32(dtReaderRetorno["cdMotorista"].ToString());
                        }
                    }
                }
                clsBD.FechaConexao();
            }
            catch (Exception ex)
            {
                Grava.LogDecorrencias(true, pCodigoEmpRastreamento, "Consulta Ultimo Motorista"
                                        , "Erro Ao realiar consulta."
                                        , "Exceção: " + ex.Message
                                        , "Informar equipe Integração.");
            }
            return codigoUltimoIDMotorista;
        }

        /// <summary>
        /// Busca empresa de rastreamento da monitoração
        /// </summary>
        /// <param name="pcodigoMonitoracao"> Código da monitoração </param>
        /// <returns> Código da empresa de rastreamento </returns>
        public static int BuscaEmpresaRastreamentoDaMonitoracao(int pcodigoMonitoracao)
        {
            // Stays 0 when the monitoring is not found or the lookup fails.
            int codigoEmpresaRastreamento = 0;
            try
            {
                BDTransaction clsBD = new BDTransaction();
                if (clsBD.AbreConexao())
                {
                    // Finds the tracking company that owns a monitoring by its cdMonit; the code
                    // is an int concatenated into the text.
                    SqlDataReader dtReaderRetorno = clsBD.selectDataReader(" Select cdEmpRastrea from Monitoracao (nolock) " +
                                                                           " where cdMonit  = " + pcodigoMonitoracao.ToString());

                    if (dtReaderRetorno.HasRows)
                    {

                        if (dtReaderRetorno.Read())
                        {
                            // Only the first row is used. A NULL cdEmpRastrea gives "", int.Parse
                            // throws FormatException, and the catch logs it with the result left
                            // at 0.
                            codigoEmpresaRastreamento = int.Parse(dtReaderRetorno["cdEmpRastrea"].ToString());
                        }
                    }
                    clsBD.FechaConexao();
                }
            }
            catch (Exception ex)
            {
                // The company is unknown at this point, so the log's company code is taken from
                // Funcao.RecuperaCodigoEmpresaRastreamento called with an empty string.
                Grava.LogDecorrencias(true, Funcao.RecuperaCodigoEmpresaRastreamento(""), "Consulta empresa de Rastreamento"
                                        , "Erro Ao realiar consulta."
                                        , "Exceção: " + ex.Message
                                        , "Informar equipe Integração.");
            }
            return codigoEmpresaRastreamento;
        }

        /// <summary>
        /// Busca ultima sequencia da requisição
        /// </summary>
        /// <param name="pcodigoEmpRastrea"> Código da empresa de rastreamento </param>
        /// <param name="ptipoRequisicao"> Tipo da requisição</param>
        /// <param name="pcodigoParamEmpRastrea"> Código do paramêtro da empresa de rastreamento</param>
        /// <returns> Ultima sequencia da requisição </returns>
        public static string BuscaUltimaSequenciaDaRequisicao(int pcodigoEmpRastrea, string ptipoRequisicao, int pcodigoParamEmpRastrea = 0)
        {
            // Empty string is returned when no column is mapped, no row exists, the value is NULL
            // or an error occurs.
            string retorno = string.Empty;
            // Holds the ParamEmpRastrea column to read, taken from a ParametrosRequisicao member
            // name; it stays empty when the company and request type pair has no mapping below.
            string seqRequisicao = string.Empty;

            try
            {
                BDTransaction clsBD = new BDTransaction();
                if (clsBD.AbreConexao())
                {
                    // Maps company code plus request type to a column. ptipoRequisicao is
                    // compared, case-sensitively, to TipoRequisicao member names, e.g. "POSICAO".
                    // For one company the match picks e.g. DTULTPOS, for another CDULTPOS, so the
                    // same request type reads different columns depending on the company. Branches
                    // are tested in order and the first matching company wins.
                    if (pcodigoEmpRastrea == (int)CodigosRastreamento.SASCAR)
                    {
                        // This company maps only ACESSORIOS_VEICULO and LAYOUTS_MACRO; any other
                        // type leaves seqRequisicao empty.
                        if (ptipoRequisicao == TipoRequisicao.ACESSORIOS_VEICULO.ToString()) { seqRequisicao = ParametrosRequisicao.DTULTATUALIZAACESS.ToString(); }
                        else if (ptipoRequisicao == TipoRequisicao.LAYOUTS_MACRO.ToString()) { seqRequisicao = ParametrosRequisicao.DTULTATUALIZALAYMACRO.ToString(); }
                    }
                    else if (pcodigoEmpRastrea == (int)CodigosRastreamento.RASTREAMENTO_RND
                         || pcodigoEmpRastrea == (int)CodigosRastreamento.EBS
                         || pcodigoEmpRastrea == (int)CodigosRastreamento.EBS_2_WAY
                         || pcodigoEmpRastrea == (int)CodigosRastreamento.INTERVIAS_AMERICANA
                         || pcodigoEmpRastrea == (int)CodigosRastreamento.CMO_SEG)
                    {
                        // This group of companies shares one mapping: positions, events, messages
                        // and macros all read DT-prefixed columns.
                        if (ptipoRequisicao == TipoRequisicao.POSICAO.ToString()) { seqRequisicao = ParametrosRequisicao.DTULTPOS.ToString(); }
                        else if (ptipoRequisicao == TipoRequisicao.EVENTOS.ToString()) { seqRequisicao = ParametrosRequisicao.DTULTEVENTO.ToString(); }
                        else if (ptipoRequisicao == TipoRequisicao.MSG.ToString()) { seqRequisicao = ParametrosRequisicao.DTULTMSG.ToString(); }
                        else if (ptipoRequisicao == TipoRequisicao.MACROS.ToString()) { seqRequisicao = ParametrosRequisicao.DTULTMACRO.ToString(); }
                    }
                    else if (pcodigoEmpRastrea == (int)CodigosRastreamento.OMNILINK
                         || pcodigoEmpRastrea == (int)CodigosRastreamento.GLOBALSAT_SOLO
                         || pcodigoEmpRastrea == (int)CodigosRastreamento.A_BROADCASTING
                         || pcodigoEmpRastrea == (int)CodigosRastreamento.MAESTRO
                         || pcodigoEmpRastrea == (int)CodigosRastreamento.LINCE_FULL
                         || pcodigoEmpRastrea == 37206)
                    {
                        // This group (including the literal code 37206) reads CD-prefixed columns
                        // and maps the widest set of request types, from POSICAO through
                        // IMPORTACAO.
                        if (ptipoRequisicao == TipoRequisicao.POSICAO.ToString()) { seqRequisicao = ParametrosRequisicao.CDULTPOS.ToString(); }
                        else if (ptipoRequisicao == TipoRequisicao.MSG.ToString()) { seqRequisicao = ParametrosRequisicao.CDULTMSG.ToString(); }
                        else if (ptipoRequisicao == TipoRequisicao.MACROS.ToString()) { seqRequisicao = ParametrosRequisicao.CDULTMACRO.ToString(); }
                        else if (ptipoRequisicao == TipoRequisicao.EVENTOS.ToString()) { seqRequisicao = ParametrosRequisicao.CDULTEVENTO.ToString(); }
                        else if (ptipoRequisicao == TipoRequisicao.TEMPERATURA.ToString()) { seqRequisicao = ParametrosRequisicao.CDULTTEMP.ToString(); }
                        else if (ptipoRequisicao == TipoRequisicao.STATUS_COMANDOS.ToString()) { seqRequisicao = ParametrosRequisicao.CDULTSTATUSCMD.ToString(); }
                        else if (ptipoRequisicao == TipoRequisicao.GLOBAL.ToString()) { seqRequisicao = ParametrosRequisicao.CDULTDADOS.ToString(); }
                        else if (ptipoRequisicao == TipoRequisicao.IMPORTACAO.ToString()) { seqRequisicao = ParametrosRequisicao.CDULTIMPORT.ToString(); }
                        
                    }
                    else if (pcodigoEmpRastrea == (int)CodigosRastreamento.GERENCIA_DE_RISCO)
                    {

                        // For this company a POSICAO request reads CDULTIDROTA rather than a
                        // position column; only POSICAO and EVENTOS are mapped.
                        if (ptipoRequisicao == TipoRequisicao.POSICAO.ToString()) { seqRequisicao = ParametrosRequisicao.CDULTIDROTA.ToString(); }
                        else if (ptipoRequisicao == TipoRequisicao.EVENTOS.ToString()) { seqRequisicao = ParametrosRequisicao.CDULTEVENTO.ToString(); }
                    }
                    else if (pcodigoEmpRastrea == (int)CodigosRastreamento.MM_MOBILE)
                    {
                        // Positions read the DT column while messages, macros, events and
                        // temperature read CD columns.
                        if (ptipoRequisicao == TipoRequisicao.POSICAO.ToString()) { seqRequisicao = ParametrosRequisicao.DTULTPOS.ToString(); }
                        else if (ptipoRequisicao == TipoRequisicao.MSG.ToString()) { seqRequisicao = ParametrosRequisicao.CDULTMSG.ToString(); }
                        else if (ptipoRequisicao == TipoRequisicao.MACROS.ToString()) { seqRequisicao = ParametrosRequisicao.CDULTMACRO.ToString(); }
                        else if (ptipoRequisicao == TipoRequisicao.EVENTOS.ToString()) { seqRequisicao = ParametrosRequisicao.CDULTEVENTO.ToString(); }
                        else if (ptipoRequisicao == TipoRequisicao.TEMPERATURA.ToString()) { seqRequisicao = ParametrosRequisicao.CDULTTEMP.ToString(); }
                    }
                    else if (pcodigoEmpRastrea == (int)CodigosRastreamento.WIZCOM)
                    {
                        // Besides the usual types, LAYOUTS_MACRO reads CDULTIMPORT and VEICULO
                        // reads DTULTATUALIZAACESS.
                        if (ptipoRequisicao == TipoRequisicao.POSICAO.ToString()) { seqRequisicao = ParametrosRequisicao.DTULTPOS.ToString(); }
                        else if (ptipoRequisicao == TipoRequisicao.MSG.ToString()) { seqRequisicao = ParametrosRequisicao.CDULTMSG.ToString(); }
                        else if (ptipoRequisicao == TipoRequisicao.MACROS.ToString()) { seqRequisicao = ParametrosRequisicao.CDULTMACRO.ToString(); }
                        else if (ptipoRequisicao == TipoRequisicao.EVENTOS.ToString()) { seqRequisicao = ParametrosRequisicao.CDULTEVENTO.ToString(); }
                        else if (ptipoRequisicao == TipoRequisicao.TEMPERATURA.ToString()) { seqRequisicao = ParametrosRequisicao.CDULTTEMP.ToString(); }
                        else if (ptipoRequisicao == TipoRequisicao.LAYOUTS_MACRO.ToString()) { seqRequisicao = ParametrosRequisicao.CDULTIMPORT.ToString(); }
                        else if (ptipoRequisicao == TipoRequisicao.VEICULO.ToString()) { seqRequisicao = ParametrosRequisicao.DTULTATUALIZAACESS.ToString(); }

                    }
                    else if (pcodigoEmpRastrea == (int)CodigosRastreamento.AUTOTRAC_SOLARIS_CARGAS)
                    {
                        // Events read DTULTEVENTO here, while positions, messages and macros read
                        // CD columns.
                        if (ptipoRequisicao == TipoRequisicao.POSICAO.ToString()) { seqRequisicao = ParametrosRequisicao.CDULTPOS.ToString(); }
                        else if (ptipoRequisicao == TipoRequisicao.MSG.ToString()) { seqRequisicao = ParametrosRequisicao.CDULTMSG.ToString(); }
                        else if (ptipoRequisicao == TipoRequisicao.MACROS.ToString()) { seqRequisicao = ParametrosRequisicao.CDULTMACRO.ToString(); }
                        else if (ptipoRequisicao == TipoRequisicao.EVENTOS.ToString()) { seqRequisicao = ParametrosRequisicao.DTULTEVENTO.ToString(); }
                    }
                    else if (pcodigoEmpRastrea == (int)CodigosRastreamento.NSTECH)
                    {
                        // Only POSICAO, EVENTOS and MSG are mapped, all to CD columns.
                        if (ptipoRequisicao == TipoRequisicao.POSICAO.ToString()) { seqRequisicao = ParametrosRequisicao.CDULTPOS.ToString(); }
                        else if (ptipoRequisicao == TipoRequisicao.EVENTOS.ToString()) { seqRequisicao = ParametrosRequisicao.CDULTEVENTO.ToString(); }
                        else if (ptipoRequisicao == TipoRequisicao.MSG.ToString()) { seqRequisicao = ParametrosRequisicao.CDULTMSG.ToString(); }
                    }
                    else if (pcodigoEmpRastrea == (int)CodigosRastreamento.L_E_N_CARGAS)
                    {
                        // Same three types as the previous branch, except that events read
                        // DTULTEVENTO.
                        if (ptipoRequisicao == TipoRequisicao.POSICAO.ToString()) { seqRequisicao = ParametrosRequisicao.CDULTPOS.ToString(); }
                        else if (ptipoRequisicao == TipoRequisicao.EVENTOS.ToString()) { seqRequisicao = ParametrosRequisicao.DTULTEVENTO.ToString(); }
                        else if (ptipoRequisicao == TipoRequisicao.MSG.ToString()) { seqRequisicao = ParametrosRequisicao.CDULTMSG.ToString(); }
                    }
                    else if (pcodigoEmpRastrea == (int)CodigosRastreamento.DATATRACK_MAIX)
                    {
                        // Only POSICAO is mapped for this company.
                        if (ptipoRequisicao == TipoRequisicao.POSICAO.ToString()) { seqRequisicao = ParametrosRequisicao.DTULTPOS.ToString(); }
                    }
                    else if (pcodigoEmpRastrea == 3164462)
                    {
                        // The literal company code 3164462 is handled by value; it maps only
                        // POSICAO to DTULTPOS.
                        if (ptipoRequisicao == TipoRequisicao.POSICAO.ToString()) seqRequisicao = ParametrosRequisicao.DTULTPOS.ToString();
                    }
                    else if (pcodigoEmpRastrea == (int)CodigosRastreamento.LOGICKS) 
                    {
                        // Only VEICULO is mapped for this company.
                        if (ptipoRequisicao == TipoRequisicao.VEICULO.ToString()) { seqRequisicao = ParametrosRequisicao.DTULTATUALIZAACESS.ToString(); }
                    }
                    else if (pcodigoEmpRastrea == (int)CodigosRastreamento.SPOT_TRACE)
                    {
                        // VEICULO, POSICAO and MACROS are mapped; other types leave the column
                        // empty.
                        if (ptipoRequisicao == TipoRequisicao.VEICULO.ToString()) { seqRequisicao = ParametrosRequisicao.DTULTATUALIZAACESS.ToString(); }
                        else if (ptipoRequisicao == TipoRequisicao.POSICAO.ToString()) { seqRequisicao = ParametrosRequisicao.CDULTPOS.ToString(); }
                        else if (ptipoRequisicao == TipoRequisicao.MACROS.ToString()) { seqRequisicao = ParametrosRequisicao.CDULTMACRO.ToString(); }

                    }
                    else if (pcodigoEmpRastrea == (int)CodigosRastreamento.GERENCIADOR_DE_RISCO_AUTOTRAC)
                    {
                        // POSICAO and EVENTOS are mapped, both to DT columns.
                        if (ptipoRequisicao == TipoRequisicao.POSICAO.ToString()) { seqRequisicao = ParametrosRequisicao.DTULTPOS.ToString(); }
                        else if (ptipoRequisicao == TipoRequisicao.EVENTOS.ToString()) { seqRequisicao = ParametrosRequisicao.DTULTEVENTO.ToString(); }

                    }



                    SqlDataReader dtReaderRetorno;


                    // Parameters are reset before either query shape binds its own set.
                    clsBD.Comando.Parameters.Clear();
                    // With a positive pcodigoParamEmpRastrea (default 0) the query picks one
                    // specific ParamEmpRastrea row of the company by id. Otherwise it filters by
                    // company only, and the first row returned is used.
                    if (pcodigoParamEmpRastrea > 0)
                    {
                        clsBD.Comando.Parameters.AddWithValue("@id", pcodigoParamEmpRastrea);
                        clsBD.Comando.Parameters.AddWithValue("@cdEmpRastrea", pcodigoEmpRastrea);

                        // The column name is concatenated because an identifier cannot be a SQL
                        // parameter; the filter values are bound. When no mapping matched,
                        // seqRequisicao is empty and the select lists no column.
                        dtReaderRetorno = clsBD.selectDataReader(" Select " + seqRequisicao + " From ParamEmpRastrea (nolock) " +
                                                                 " Where id = @id and cdEmpRastrea  = @cdEmpRastrea");
                    }
                    else
                    {
                        clsBD.Comando.Parameters.AddWithValue("@cdEmpRastrea", pcodigoEmpRastrea);

                        dtReaderRetorno = clsBD.selectDataReader(" Select " + seqRequisicao + " From ParamEmpRastrea (nolock) " +
                                                                 " Where cdEmpRastrea  = @cdEmpRastrea");
                    }

                    if (dtReaderRetorno.HasRows)
                    {
                        // The value is read back by the same column name and returned as text, so
                        // a DBNull value gives "". Only the first row is used.
                        if (dtReaderRetorno.Read()) { retorno = dtReaderRetorno[seqRequisicao].ToString(); }
                    }
                    dtReaderRetorno.Close();
                    clsBD.FechaConexao();
                }
            }
            catch (Exception ex)
            {
                // The column name is added to the log so the failing company and request type pair
                // can be identified; an empty SeqReq shows that no mapping matched.
                Grava.LogDecorrencias(true, pcodigoEmpRastrea, "Consulta ultima sequencia de requisição"
                                        , "Erro Ao realiar consulta."
                                        , "Exceção: " + ex.Message + " Parametros: SeqReq => " + seqRequisicao
                                        , "Informar equipe Integração.");
            }
            return retorno;
        }

        /// <summary>
        /// Verifica se já existe alerta do mesmo tipo gerado para a posição
        /// </summary>
        /// <param name="pcodigoMonitoracao"> Código da monitoração </param>
        /// <param name="pcodigoAlerta"> Código do alerta </param>
        /// <param name="pdataPosicao"> Data da posição </param>
        /// <param name="pcodigoEmpRastrea"> Código da empresa e rastreamento</param>
        /// <returns> Retorna se existe mesmo tipo de alerta gerado </returns>
        public static bool MesmoTipoAlertaGerado(int pcodigoMonitoracao,
                                                 int pcodigoAlerta, DateTime pdataPosicao, int pcodigoEmpRastrea)
        {
            // False is also the result on error, so a caller cannot tell a failed check from "no
            // alert for this position yet".
            bool blRetorno = false;
            try
            {
                SqlDataReader dtReaderRetorno;
                BDTransaction clsBD = new BDTransaction();
                if (clsBD.AbreConexao())
                {
                    // The position date is bound as a parameter, so it keeps its milliseconds and
                    // does not depend on the culture.
                    clsBD.Comando.Parameters.Clear();
                    clsBD.Comando.Parameters.AddWithValue("@dtUltPos", pdataPosicao);
                    // Checks for a MonitNConf row of this monitoring and alert type whose dtUltPos
                    // equals the position date exactly. A date that differs even by milliseconds
                    // counts as a new position. TOP 1 suffices because only existence is used.
                    dtReaderRetorno = clsBD.executaSQLDataReader(string.Format(@"SELECT top 1 dtUltPos 
                        FROM MonitNConf (NOLOCK)
                        WHERE MonitNConf.cdMonit = {0} and MonitNConf.cdTpNConf = {1} and MonitNConf.dtUltPos = @dtUltPos", pcodigoMonitoracao, pcodigoAlerta), 1);
                    // True when any such row exists; no column value is read.
                    blRetorno = dtReaderRetorno.HasRows;

                    if (!dtReaderRetorno.IsClosed) dtReaderRetorno.Close();

                    clsBD.FechaConexao();
                }

            }
            catch (Exception ex)
            {
                // Reset because an exception thrown after HasRows was read, for example while
                // closing, would otherwise leave true in place.
                blRetorno = false;
                Grava.LogDecorrencias(true, pcodigoEmpRastrea, "Consulta Mesmo Tipo Alerta Gerado"
                                        , "Ao Consultar Mesmo Tipo Alerta Gerado"
                                        , "Erro: " + ex.Message
                                        , "Informar equipe Integração.");
            }
            return blRetorno;
        }

        /// <summary>
        /// Verifica a existencia de tipos de alertas que se auto convertem.
        /// </summary>
        /// <param name="pcodigoMonitoracao"> Código da Monitoração</param>
        /// <param name="pcodigoAlerta"> Código do Alerta</param>
        /// <param name="pdataPosicao"> Data da posição em monitoração</param> 
        /// <param name="pcodigoEmpRastrea"> Código da empresa de rastreamento</param>
        /// <returns> Retorno verdadeiro se a mesma operação estiver ativa</returns>
        public static bool MesmoTipoAlertaConvAlarme(int pcodigoMonitoracao,
                                                int pcodigoAlerta, DateTime pdataPosicao, int pcodigoEmpRastrea)
        {
            bool blRetorno = false;
            try
            {
                SqlDataReader dtReaderRetorno;
                BDTransaction clsBD = new BDTransaction();
                if (clsBD.AbreConexao())
                {
                    // Looks for any MonitNConf row of this monitoring and alert type whose
                    // flsituacao is 0, 6 or 7. The position date plays no part in this query, so
                    // one row in those states makes the result true for every position.
                    dtReaderRetorno = clsBD.executaSQLDataReader(string.Format(@"SELECT CDNCONF 
                        FROM MonitNConf (NOLOCK)
                        WHERE MonitNConf.cdMonit = {0} and MonitNConf.cdTpNConf = {1} and MonitNConf.flsituacao in (0,6,7) ", pcodigoMonitoracao, pcodigoAlerta), 1);
                    // Existence only; the CDNCONF value itself is not read.
                    blRetorno = dtReaderRetorno.HasRows;

                    if (!dtReaderRetorno.IsClosed) dtReaderRetorno.Close();

                    clsBD.FechaConexao();
                }

            }
            catch (Exception ex)
            {
                // Same reset as in MesmoTipoAlertaGerado, so an error after HasRows still returns
                // false.
                blRetorno = false;
                Grava.LogDecorrencias(true, pcodigoEmpRastrea, "Consulta Mesmo Tipo Alerta Gerado"
                                        , "Ao Consultar Mesmo Tipo Alerta Gerado"
                                        , "Erro: " + ex.Message
                                        , "Informar equipe Integração.");
            }
            return blRetorno;
        }

        /// <summary>
        /// Busca dados do veículos de acordo com codigo do endereço do rastreador
        /// </summary>
        /// <param name="pcodigoEmpRastreamento"> Código da empresa de rastreamento </param>
        /// <param name="pcodigoRastreador"> Código do rastreador </param>
        /// <param name="dsServidor"> Descricao Ip do servidor </param>
        /// <returns> Retorno em DateTable </returns>
        public static DataTable DadosDoVeiculo(int pcodigoEmpRastreamento, string pcodigoRastreador, string dsServidor)
        {
            // Empty table when the connection fails or an error is logged; callers check the row
            // count rather than null.
            DataTable dtRetorno = new DataTable();

            try
            {
                BDTransaction clsBD = new BDTransaction();
                if (clsBD.AbreConexao())
                {
                    clsBD.Comando.Parameters.Clear();
                    // Both filters are bound as parameters; a null tracker code is passed through
                    // to AddWithValue as given.
                    clsBD.Comando.Parameters.AddWithValue("@cdEmpRastrea", pcodigoEmpRastreamento);
                    clsBD.Comando.Parameters.AddWithValue("@cdEnderRastr", pcodigoRastreador);

                    // Returns every veiculo row for the company and tracker address, with plate,
                    // account number, server, trip-started flag and telemetry flag. Several rows
                    // come back if the address is registered on more than one vehicle.
                    dtRetorno = clsBD.selectDataTable(" SELECT cdVeic,cdEnderRastr,nrPlaca,nrContaEmpRastr,dsServidor,flIniciouViagem,FlpossuiTelemetria FROM dbo.Veiculo (nolock)" +
                               @" WHERE cdEmpRastrea = @cdEmpRastrea 
                               and cdEnderRastr	= @cdEnderRastr");
                    clsBD.FechaConexao();
                }

            }
            catch (Exception ex)
            {
                // Logs under the company code and returns the empty table when the select threw.
                Grava.LogDecorrencias(true
                                        , pcodigoEmpRastreamento
                                        , "Consulta dados do Veículo"
                                        , "Ao realizar a consulta"
                                        , "Erro: " + ex.Message
                                        , "Informar equipe Integração.");
            }

            return dtRetorno;
        }
    }
}
