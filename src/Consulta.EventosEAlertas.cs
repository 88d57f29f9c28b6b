/*
 * Static lookups that run SQL Server queries for event types, vehicles and alert and alarm rules.
 * Event type rows come from TipoMensagem, vehicle plate, code and tracker from Veiculo, and the
 * alert, alarm and colour priority rules from Monitoracao, Viagem, GerRiscoCli, Cliente,
 * NConfNgerarSemAe and TipoNConf. Each method creates its own BDTransaction, opens it, runs one or
 * more queries through BD.selectDataReader, reads the reader, and closes the reader and then the
 * connection. No state is shared between calls. Every method catches any exception, logs it with
 * Grava.LogDecorrencias and returns its default value, so a caller cannot tell a failed query from
 * a missing row.
 */
using System;
using System.Data.SqlClient;
using System.Collections.Generic;

namespace ClasseBiblioteca
{
    public partial class Consulta
    {
        #region DADOS DO EVENTO
        /// <summary>
        /// Picks one of several TipoMensagem queries by ptipoMensagem and copies the first matching
        /// row into a dadosEventoTecnologia. If no row matches, or the connection does not open,
        /// the object comes back with its default field values.
        /// </summary>
        public static dadosEventoTecnologia DadosDoEventoDaTecnologia(int pcodigoEmpRastrea, string pcodigoEventoTecnologia, int ptipoMensagem = 0)
        {
            // Created before the try so that the same object is returned on success, on no match
            // and on error.
            dadosEventoTecnologia ldadosEventoTecnologia = new dadosEventoTecnologia();

            BDTransaction BD = new BDTransaction();

            try
            {
                if (BD.AbreConexao())
                {
                    SqlDataReader reqResult = null;

                    // The same three parameters are added for every branch, even for queries that
                    // do not use @TpMsg. SQL Server ignores parameters that the text does not
                    // reference.
                    BD.Comando.Parameters.Clear();
                    BD.Comando.Parameters.AddWithValue("@CdEmpRastrea", pcodigoEmpRastrea);
                    BD.Comando.Parameters.AddWithValue("@idMsg", pcodigoEventoTecnologia);

                    BD.Comando.Parameters.AddWithValue("@TpMsg", ptipoMensagem);

                    // The default kind of event matches any TpMsg except the exception,
                    // authorization request and telemetry kinds. A NULL TpMsg is accepted
                    // explicitly, because NOT IN alone is never true for NULL. Only rows with
                    // FlSituacao = 1 qualify.
                    if (ptipoMensagem == Maskara.TiposEvento.Padrao)
                        reqResult = BD.selectDataReader(" select idMsg,tpMsg,dsMsgOrig,dsMsg,flAlerta,cdAlerta,cdMotSuper,flAlarme from TipoMensagem (nolock) " +
                                                        " where CdEmpRastrea		= @CdEmpRastrea " +
                                                        " and idMsg			= @idMsg " +
                                                        " and FlSituacao		= 1 " +
                                                        " and (TpMsg			not in ( " + Maskara.TiposEvento.Excecao + ", " + Maskara.TiposEvento.SolicitacaoAutorizacao + ", " + Maskara.TiposEvento.Telemetria + " ) " +
                                                        " 	OR TpMsg IS NULL)");

                    // The sensor, actuator and sequenced branches send identical SQL.
                    // IsNull(TpMsg, 0) lets a row with NULL TpMsg match when @TpMsg is 0, and rows
                    // with FlSituacao 1 or 2 both qualify.
                    if (ptipoMensagem == Maskara.TiposEvento.Sensor)
                        reqResult = BD.selectDataReader(" select idMsg,tpMsg,dsMsgOrig,dsMsg,flAlerta,cdAlerta,cdMotSuper,flAlarme from TipoMensagem (nolock) " +
                                                        " where CdEmpRastrea		= @CdEmpRastrea " +
                                                        " and idMsg			= @idMsg " +
                                                        " and IsNull(TpMsg, 0)	= @TpMsg " +
                                                        " and FlSituacao		in (1,2) ");

                    if (ptipoMensagem == Maskara.TiposEvento.Atuador)
                        reqResult = BD.selectDataReader(" select idMsg,tpMsg,dsMsgOrig,dsMsg,flAlerta,cdAlerta,cdMotSuper,flAlarme from TipoMensagem (nolock) " +
                                                        " where CdEmpRastrea		= @CdEmpRastrea " +
                                                        " and idMsg			= @idMsg " +
                                                        " and IsNull(TpMsg, 0)	= @TpMsg " +
                                                        " and FlSituacao		in (1,2) ");

                    if (ptipoMensagem == Maskara.TiposEvento.Sequeinciado)
                        reqResult = BD.selectDataReader(" select idMsg,tpMsg,dsMsgOrig,dsMsg,flAlerta,cdAlerta,cdMotSuper,flAlarme from TipoMensagem (nolock) " +
                                                        " where CdEmpRastrea		= @CdEmpRastrea " +
                                                        " and idMsg			= @idMsg " +
                                                        " and IsNull(TpMsg, 0)	= @TpMsg " +
                                                        " and FlSituacao		in (1,2) ");

                    // The exception, authorization request and telemetry branches compare TpMsg
                    // without IsNull, so a row whose TpMsg is NULL never matches them, and only
                    // FlSituacao = 1 qualifies.
                    if (ptipoMensagem == Maskara.TiposEvento.Excecao)
                        reqResult = BD.selectDataReader(" select idMsg,tpMsg,dsMsgOrig,dsMsg,flAlerta,cdAlerta,cdMotSuper,flAlarme from TipoMensagem (nolock) " +
                                                        " where CdEmpRastrea		= @CdEmpRastrea " +
                                                        " and TpMsg			= @TpMsg " +
                                                        " and idMsg			= @idMsg " +
                                                        " and FlSituacao		= 1 ");

                    if (ptipoMensagem == Maskara.TiposEvento.SolicitacaoAutorizacao)
                        reqResult = BD.selectDataReader(" select idMsg,tpMsg,dsMsgOrig,dsMsg,flAlerta,cdAlerta,cdMotSuper,flAlarme from TipoMensagem (nolock) " +
                                                        " where CdEmpRastrea    = @CdEmpRastrea " +
                                                        " and TpMsg			= @TpMsg " +
                                                        " and idMsg			= @idMsg " +
                                                        " and FlSituacao		= 1 ");

                    if (ptipoMensagem == Maskara.TiposEvento.Telemetria)
                        reqResult = BD.selectDataReader(" select idMsg,tpMsg,dsMsgOrig,dsMsg,flAlerta,cdAlerta,cdMotSuper,flAlarme from TipoMensagem (nolock) " +
                                                        " where CdEmpRastrea    = @CdEmpRastrea " +
                                                        " and TpMsg			= @TpMsg " +
                                                        " and idMsg			= @idMsg " +
                                                        " and FlSituacao		= 1 ");

                    // -1 matches the event id for any TpMsg, but only among rows with FlSituacao =
                    // 1.
                    if (ptipoMensagem == -1)
                        reqResult = BD.selectDataReader(" select idMsg,tpMsg,dsMsgOrig,dsMsg,flAlerta,cdAlerta,cdMotSuper,flAlarme from TipoMensagem (nolock) " +
                                                        " where CdEmpRastrea	= @CdEmpRastrea " +
                                                        " and idMsg			= @idMsg " +
                                                        " and FlSituacao		= 1 ");

                    // When ptipoMensagem equals none of the compared values, reqResult is still
                    // null here. Reading HasRows then throws, the catch logs it and the default
                    // object is returned.
                    if (reqResult.HasRows)
                    {
                        // Only the first row is read. Any further rows for the same company and id
                        // are ignored.
                        reqResult.Read();
                        ldadosEventoTecnologia.codigoEventoTecnologia = reqResult["idMsg"].ToString();
                        // NULL columns come back from ToString as "", which is stored as "0". For
                        // example, a NULL flAlarme becomes "0", while "1" is kept as is.
                        ldadosEventoTecnologia.tpMsg = reqResult["tpMsg"].ToString() == "" ? "0" : reqResult["tpMsg"].ToString();
                        ldadosEventoTecnologia.flAlarme = reqResult["flAlarme"].ToString() == "" ? "0" : reqResult["flAlarme"].ToString();
                        ldadosEventoTecnologia.flAlerta = reqResult["flAlerta"].ToString() == "" ? "0" : reqResult["flAlerta"].ToString();
                        // int.Parse throws on non-numeric text. The catch then returns the object
                        // with only the fields assigned before that line filled in.
                        ldadosEventoTecnologia.codigoAlerta = reqResult["cdAlerta"].ToString() == "" ? 0 : int.Parse(reqResult["cdAlerta"].ToString());
                        ldadosEventoTecnologia.codigoMonitoracaoSuper = reqResult["cdMotSuper"].ToString() == "" ? 0 : int.Parse(reqResult["cdMotSuper"].ToString());
                        ldadosEventoTecnologia.descricaoEvento = reqResult["dsMsg"].ToString();
                        ldadosEventoTecnologia.descricaoEventoOriginal = reqResult["dsMsgOrig"].ToString();
                    }
                    reqResult.Close();
                    BD.FechaConexao();
                }

            }
            catch (Exception ex)
            {
                // Closes the connection before logging, so a failure while reading does not leave
                // it open. The reader itself is not closed here.
                BD.FechaConexao();
                Grava.LogDecorrencias(true, pcodigoEmpRastrea, "Consulta evento da tecnologia", "Ao consultar evento: ", "Erro:" + ex.Message, "Informar equipe Integração.");
            }
            return ldadosEventoTecnologia;
        }
        
        /// <summary>
        /// 
        /// Atenção!!!, este método retorna todos os dados da tabela TipoMensagem
        /// 
        /// 
        /// PCODIGOEMPRASREA
        /// Null - Retorna todos dados das monitoradoras
        /// int - Retorna os dados somente da monitoradora informada
        /// PTIPOMENSAGEM
        /// NULL - Retorna todos os tipos de metodos
        /// LIST<INT> - Retorna somente os tipos informados na lista
        /// PCODIGOEVENTOTECNOLOGIA
        /// Empty - Retorna todos dados dos codigos de mensagem
        /// INT - Retorna os dados somente do codigo de mensagem informada
        /// 
        /// </summary>
        public static List<dadosEventoTecnologia> BuscaEventosTecnologia(int? pcodigoEmpRastrea = null, List<int> ptipoMensagem = null, string pcodigoEventoTecnologia = "")
        {
            // Builds one dynamic query in which each of the three filters can be switched off.
            // Unlike DadosDoEventoDaTecnologia, it returns every matching row and has no
            // FlSituacao condition.
            BDTransaction BD = new BDTransaction();
            List<dadosEventoTecnologia> ldadosEventoTecnologia = new List<dadosEventoTecnologia>();
            dadosEventoTecnologia ldadosEventoTe;

            try
            {
                if (BD.AbreConexao())
                {
                    SqlDataReader reqResult = null;

                    BD.Comando.Parameters.Clear();
                    // @idMsg is always added, but the query only uses it when
                    // pcodigoEventoTecnologia is neither null nor empty.
                    BD.Comando.Parameters.AddWithValue("@idMsg", pcodigoEventoTecnologia ?? string.Empty);

                    // Each filter has the form ((flag=1) or condition), so flag 1 turns the filter
                    // off and flag 0 leaves only the condition. With pcodigoEmpRastrea 5,
                    // ptipoMensagem [2,3] and an empty id, the text reads "where ((0=1) or
                    // (CdEmpRastrea = 5)) and ((0=1) or (TpMsg IN (2,3))) and ((1=1) or (idMsg =
                    // @idMsg))". An empty, non-null list produces "TpMsg IN ()", which SQL Server
                    // rejects, so the catch returns an empty list.
                    reqResult = BD.selectDataReader(
                                "select idMsg,tpMsg,dsMsgOrig,dsMsg,flAlerta,cdAlerta,cdMotSuper,flAlarme from TipoMensagem (nolock)" +
                                string.Format(" where (({0}=1) or (CdEmpRastrea = {1}))", pcodigoEmpRastrea.HasValue ? 0 : 1, pcodigoEmpRastrea ?? 0) +
                                string.Format(" and (({0}=1) or (TpMsg IN ({1})))", ptipoMensagem != null ? 0 : 1, ptipoMensagem == null ? "0" : string.Join<int>(",", ptipoMensagem)) +
                                string.Format(" and (({0}=1) or (idMsg = @idMsg))", (pcodigoEventoTecnologia == null || pcodigoEventoTecnologia.Equals(string.Empty)) ? 1 : 0)
                                );

                    if (reqResult.HasRows)
                        while (reqResult.Read())
                        {
                            // Unlike the single-row lookup, tpMsg, flAlarme and flAlerta keep ""
                            // for NULL columns instead of "0". TryParse turns empty or non-numeric
                            // cdAlerta and cdMotSuper into 0 without throwing.
                            ldadosEventoTe = new dadosEventoTecnologia
                                             {
                                                 codigoEventoTecnologia = reqResult["idMsg"].ToString(),
                                                 tpMsg = reqResult["tpMsg"].ToString(),
                                                 flAlarme = reqResult["flAlarme"].ToString(),
                                                 flAlerta = reqResult["flAlerta"].ToString(),
                                                 codigoAlerta = int.TryParse(reqResult["cdAlerta"].ToString(), out int cdAlerta) ? cdAlerta : 0,
                                                 codigoMonitoracaoSuper = int.TryParse(reqResult["cdMotSuper"].ToString(), out int cdMotSuper) ? cdMotSuper : 0,
                                                 descricaoEvento = reqResult["dsMsg"].ToString(),
                                                 descricaoEventoOriginal = reqResult["dsMsgOrig"].ToString()
                                             };
                            ldadosEventoTecnologia.Add(ldadosEventoTe);
                        }

                    reqResult.Close();
                    BD.FechaConexao();
                }
            }
            catch (Exception ex)
            {
                // There is no company code when pcodigoEmpRastrea is null, so -1 is logged in its
                // place. The list returned holds the rows added before the failure.
                Grava.LogDecorrencias(true, pcodigoEmpRastrea ?? -1, "Consulta evento da tecnologia", "Ao consultar evento: ", "Erro:" + ex.Message, "Informar equipe Integração.");
            }
            return ldadosEventoTecnologia;
        }
        /// <summary>
        /// Applies the same three switchable filters as BuscaEventosTecnologia but selects only
        /// idMsg, returning the ids as integers.
        /// </summary>
        public static List<int> BuscaApenasIdEventosTecnologia(int? pcodigoEmpRastrea = null, List<int> ptipoMensagem = null, string pcodigoEventoTecnologia = "")
        {
            BDTransaction BD = new BDTransaction();
            List<int> ldadosEventoTecnologiaId = new List<int>();

            try
            {
                if (BD.AbreConexao())
                {
                    SqlDataReader reqResult = null;

                    BD.Comando.Parameters.Clear();
                    BD.Comando.Parameters.AddWithValue("@idMsg", pcodigoEventoTecnologia ?? string.Empty);

                    // The WHERE clause is built exactly as in BuscaEventosTecnologia. For example,
                    // a null company, a null type list and id "15" reduce it to the idMsg = @idMsg
                    // test.
                    reqResult = BD.selectDataReader(
                                "select idMsg from TipoMensagem (nolock)" +
                                string.Format(" where (({0}=1) or (CdEmpRastrea = {1}))", pcodigoEmpRastrea.HasValue ? 0 : 1, pcodigoEmpRastrea ?? 0) +
                                string.Format(" and (({0}=1) or (TpMsg IN ({1})))", ptipoMensagem != null ? 0 : 1, ptipoMensagem == null ? "0" : string.Join<int>(",", ptipoMensagem)) +
                                string.Format(" and (({0}=1) or (idMsg = @idMsg))", (pcodigoEventoTecnologia == null || pcodigoEventoTecnologia.Equals(string.Empty)) ? 1 : 0)
                                );

                    if (reqResult.HasRows)
                        while (reqResult.Read())
                            ldadosEventoTecnologiaId.Add(int.Parse(reqResult["idMsg"].ToString()));

                    reqResult.Close();
                    BD.FechaConexao();
                }
            }
            catch (Exception ex)
            {
                Grava.LogDecorrencias(true, pcodigoEmpRastrea ?? -1, "Consulta evento da tecnologia", "Ao consultar evento: ", "Erro:" + ex.Message, "Informar equipe Integração.");
            }
            return ldadosEventoTecnologiaId;
        }
        #endregion

        /// <summary>
        /// Retorna o número da placa do veículo conforme rastreador informado
        /// </summary>
        /// <param name="pcodigoEmpRastrea">Código da empresa de rastreamento</param>
        /// <param name="pcodigoRastreador">Rastreador</param>
        /// <returns></returns>
        public static string PlacaDoVeiculo(int pcodigoEmpRastrea, string pcodigoRastreador)
        {
            // Stays empty when the connection does not open, no vehicle matches or the query
            // fails.
            string lretorno = string.Empty;
            try
            {
                BDTransaction BD = new BDTransaction();
                if (BD.AbreConexao())
                {
                    BD.Comando.Parameters.Clear();
                    BD.Comando.Parameters.AddWithValue("@cdEnderRastr", pcodigoRastreador ?? string.Empty);

                    // The company code is an int and goes straight into the SQL text. The tracker
                    // code is passed as @cdEnderRastr, and a null tracker searches for an empty
                    // string.
                    SqlDataReader ldrConsulta = BD.selectDataReader(" select nrPlaca from Veiculo (nolock) WHERE CdEmpRastrea = " + pcodigoEmpRastrea.ToString() + " AND cdEnderRastr = @cdEnderRastr");

                    if (ldrConsulta.HasRows)
                    {
                        // Every row is read, and each one overwrites lretorno, so with several
                        // vehicles on the same tracker the last row returned wins.
                        while (ldrConsulta.Read())
                        {
                            lretorno = ldrConsulta["nrPlaca"].ToString();
                        }
                    }
                    ldrConsulta.Close();
                    BD.FechaConexao();
                }
            }
            catch (Exception ex)
            {
                Grava.LogDecorrencias(true, pcodigoEmpRastrea, "Consulta placa do veículo", "Ao consultar: ", "Erro:" + ex.Message, "Informar equipe Integração.");
            }
            return lretorno;
        }
        
        /// <summary>
        /// Retorna o código do cadastro do veículo conforme rastreador informado
        /// </summary>
        /// <param name="pcodigoEmpRastrea">Código da empresa de rastreamento</param>
        /// <param name="pcodigoRastreador">Capsulado de rastreamento</param>
        /// <returns></returns>
        public static int CodigoDoVeiculo(int pcodigoEmpRastrea, string pcodigoRastreador = "", string pplaca = "")
        {
            // "-1" is the result when no vehicle matches or the query fails, because it is what
            // reaches int.Parse at the end.
            string lretorno = "-1";
            try
            {
                BDTransaction BD = new BDTransaction();
                if (BD.AbreConexao())
                {
                    BD.Comando.Parameters.Clear();
                    BD.Comando.Parameters.AddWithValue("@cdEnderRastr", pcodigoRastreador ?? string.Empty);
                    BD.Comando.Parameters.AddWithValue("@nrplaca", pplaca ?? string.Empty);

                    // A filter is appended only when its argument is not the empty string. For
                    // company 7, tracker "" and plate "ABC1234", the query becomes "select cdVeic
                    // from Veiculo (nolock) WHERE CdEmpRastrea = 7 AND nrplaca = @nrplaca". A null
                    // argument is not equal to string.Empty, so it adds its filter with the
                    // parameter value "".
                    string _cdEnderRastr = pcodigoRastreador == string.Empty ? pcodigoRastreador : " AND cdEnderRastr = @cdEnderRastr";
                    string _nrPlaca = pplaca == string.Empty ? pplaca : " AND nrplaca = @nrplaca";

                    // When both tracker and plate are empty, the only filter left is the company,
                    // and any of its vehicles can match.
                    SqlDataReader ldrConsulta = BD.selectDataReader(" select cdVeic from Veiculo (nolock) WHERE CdEmpRastrea = " + pcodigoEmpRastrea.ToString() + _cdEnderRastr + _nrPlaca);

                    if (ldrConsulta.HasRows)
                    {
                        // As in PlacaDoVeiculo, each row overwrites lretorno, so the last cdVeic
                        // returned is the one converted.
                        while (ldrConsulta.Read())
                        {
                            lretorno = ldrConsulta["cdVeic"].ToString();
                        }
                    }
                    ldrConsulta.Close();
                    BD.FechaConexao();
                }
            }
            catch (Exception ex)
            {
                Grava.LogDecorrencias(true, pcodigoEmpRastrea, "Consulta placa do veículo", "Ao consultar: ", "Erro:" + ex.Message, "Informar equipe Integração.");
            }
            // The conversion sits outside the try. A cdVeic value that is not a whole number would
            // throw to the caller instead of being logged.
            return int.Parse(lretorno);
        }

        /// <summary>
        /// Retorna o número e o código do cadastro do veículo cadastrados no monitoramento
        /// </summary>
        /// <param name="pcodigoEmpRastrea">Código da empresa de rastreamento</param>
        /// <returns></returns>
        public static List<Tuple<string, string>> CodigoEPlacaVeiculoEmMonitoracao(int pcodigoEmpRastrea)
        {
            // Each tuple holds the vehicle code as Item1 and the plate as Item2, the reverse of
            // the SELECT column order.
            List<Tuple<string, string>> retorno = new List<Tuple<string, string>>();
            try
            {
                BDTransaction BD = new BDTransaction();
                if (BD.AbreConexao())
                {
                    // Only vehicles with a tracker (cdEnderRastr not null) and a Monitoracao row
                    // with flSituacao = 1 are listed. A vehicle joined to more than one such row
                    // appears once per row.
                    SqlDataReader ldrConsulta = BD.selectDataReader("select nrPlaca, Veic.cdVeic from Veiculo (nolock) as Veic join Monitoracao (NOLOCK) as Monit ON Veic.cdVeic = Monit.cdVeic WHERE Veic.CdEmpRastrea = " + pcodigoEmpRastrea.ToString() + " and cdEnderRastr is not null and Monit.flSituacao=1");

                    if (ldrConsulta.HasRows)
                    {
                        while (ldrConsulta.Read())
                        {
                            // Both values are kept as strings, and a NULL plate becomes "".
                            retorno.Add(new Tuple<string, string>(ldrConsulta["cdVeic"].ToString(), ldrConsulta["nrPlaca"].ToString()));
                        }
                    }
                    ldrConsulta.Close();
                    BD.FechaConexao();
                }
            }
            catch (Exception ex)
            {
                Grava.LogDecorrencias(true, pcodigoEmpRastrea, "Consulta placa do veículo", "Ao consultar: ", "Erro:" + ex.Message, "Informar equipe Integração.");
            }
            return retorno;
        }

        /// <summary>
        /// Dados do cadastro do Rastreamento de acordo placa do veículo
        /// </summary>
        public static string RastreadorDoVeiculo(int pcodigoEmpRastrea, string pnumeroDaPlaca)
        {
            // Stays empty when no vehicle has this plate, when cdEnderRastr is NULL, or when the
            // query fails.
            string lretorno = string.Empty;
            try
            {
                BDTransaction BD = new BDTransaction();
                if (BD.AbreConexao())
                {
                    BD.Comando.Parameters.Clear();
                    BD.Comando.Parameters.AddWithValue("@CdEmpRastrea", pcodigoEmpRastrea);
                    BD.Comando.Parameters.AddWithValue("@nrPlaca", pnumeroDaPlaca ?? string.Empty);

                    // Both values are passed as parameters, and a null plate is searched as an
                    // empty string.
                    SqlDataReader ldrConsulta = BD.selectDataReader(" SELECT cdEnderRastr FROM Veiculo (nolock) " +
                                                                    " WHERE CdEmpRastrea = @CdEmpRastrea and nrPlaca = @nrPlaca");

                    if (ldrConsulta.HasRows)
                    {
                        // Each row overwrites lretorno, so with repeated plates the last row
                        // returned wins.
                        while (ldrConsulta.Read())
                        {
                            lretorno = ldrConsulta["cdEnderRastr"].ToString();
                        }
                    }
                    ldrConsulta.Close();
                    BD.FechaConexao();
                }
            }
            catch (Exception ex)
            {
                Grava.LogDecorrencias(true, pcodigoEmpRastrea, "Consulta rastreador do veículo", "Ao consultar: ", "Erro:" + ex.Message, "Informar equipe Integração.");
            }
            return lretorno;
        }

        /// <summary>
        /// Selecao na regra configuracao na geração de alertas
        /// </summary>
        public static Boolean RegraPermiteGerarAlerta(int pcodigoMonitoracao, int pcdTpNConf)
        {
            // Generating the alert is allowed unless a rule row says otherwise. So a missing
            // monitoring, a client code of 0, a failed connection or an error before either rule
            // query all yield true.
            Boolean lretorno = true;

            try
            {
                BDTransaction BD = new BDTransaction();

                if (BD.AbreConexao())
                {
                    BD.Comando.Parameters.Clear();
                    BD.Comando.Parameters.AddWithValue("@cdMonit", pcodigoMonitoracao);

                    // The client and trip of the monitoring decide which rule table is consulted.
                    // NULL values for either are read as 0.
                    SqlDataReader ldrConsulta = BD.selectDataReader(" SELECT cdCli, cdViag FROM Monitoracao (nolock) WHERE cdMonit = @cdMonit");

                    if (ldrConsulta.HasRows)
                    {
                        ldrConsulta.Read();

                        int _cdCli = ldrConsulta["cdCli"].ToString() == "" ? 0 : int.Parse(ldrConsulta["cdCli"].ToString());
                        int _cdviag = ldrConsulta["cdViag"].ToString() == "" ? 0 : int.Parse(ldrConsulta["cdViag"].ToString());

                        // Without a client (cdCli 0 or NULL) no rule is checked and the result
                        // stays true.
                        if (_cdCli > 0)
                        {
                            // A monitoring without a trip uses the client-level exclusion table
                            // NConfNgerarSemAe.
                            if (_cdviag <= 0)
                            {
                                // The first reader is closed before the next query is sent through
                                // the same BD object.
                                ldrConsulta.Close();

                                BD.Comando.Parameters.Clear();
                                BD.Comando.Parameters.AddWithValue("@cdCli", _cdCli);
                                BD.Comando.Parameters.AddWithValue("@cdTpNConf", pcdTpNConf);

                                ldrConsulta = BD.selectDataReader(" SELECT cdTpNConf FROM NConfNgerarSemAe  (nolock)  WHERE cdCli = @cdCli AND cdTpNConf = @cdTpNConf");

                                // Any row for this client and alert type blocks the alert. No row
                                // allows it.
                                lretorno = !ldrConsulta.HasRows;

                                ldrConsulta.Close();
                            }
                            else
                            {
                                // A monitoring with a trip uses the two exclusion lists stored on
                                // the client risk management record linked to that trip.
                                ldrConsulta.Close();

                                BD.Comando.Parameters.Clear();
                                BD.Comando.Parameters.AddWithValue("@cdMonit", pcodigoMonitoracao);
                                BD.Comando.Parameters.AddWithValue("@CdCli", _cdCli);
                                BD.Comando.Parameters.AddWithValue("@cdviag", _cdviag != 0 ? _cdviag : (object)DBNull.Value);

                                // Only @cdviag is referenced by this SQL. The monitoring and
                                // client parameters added above go unused by it.
                                ldrConsulta = BD.selectDataReader(@" SELECT  GR.dsNaoGerarAlertas DSNGERARALERTAS ,
                                                                            GR.dsNaoGerarAlertaARisco DSNGERARALERTASFORAAR
                                                                        FROM    GerRiscoCli GR ( NOLOCK )
                                                                            INNER JOIN Viagem V ( NOLOCK ) ON V.cdGerRiscoCli = GR.cdGerRiscoCli                                                            
                                                                        WHERE  V.cdviag = @cdviag");

                                if (ldrConsulta.HasRows)
                                {
                                    ldrConsulta.Read();
                                    // Both columns hold codes separated by '|'. A NULL or empty
                                    // column splits into a single "" entry, which never equals a
                                    // code.
                                    var ldsNaoGerarAlertas = ldrConsulta["DSNGERARALERTAS"].ToString().Split('|');
                                    var ldsNaoGerarAlertasForaAR = ldrConsulta["DSNGERARALERTASFORAAR"].ToString().Split('|');

                                    // The match is an exact string comparison. With "3|7|12" in
                                    // either column, code 7 finds index 1 and blocks the alert,
                                    // while code 17 is not found and the alert is allowed.
                                    if (Array.IndexOf(ldsNaoGerarAlertas, pcdTpNConf.ToString()) > -1 || Array.IndexOf(ldsNaoGerarAlertasForaAR, pcdTpNConf.ToString()) > -1)
                                        lretorno = false;
                                    else
                                        lretorno = true;
                                    ldrConsulta.Close();
                                }
                                else
                                    lretorno = true;

                                // The reader may already be closed in the branch above. Closing an
                                // already closed SqlDataReader has no effect.
                                ldrConsulta.Close();
                            }
                        }
                    }
                    // Closes whichever reader is still open on every path, including when no
                    // monitoring was found.
                    ldrConsulta.Close();
                    BD.FechaConexao();
                }
            }
            catch (Exception ex)
            {
                // The log gets the company code returned by
                // Funcao.RecuperaCodigoEmpresaRastreamento(""). lretorno keeps whatever value it
                // had when the exception was thrown.
                Grava.LogDecorrencias(true, Funcao.RecuperaCodigoEmpresaRastreamento(""), "Consulta regra da geração de alerta", "Ao consultar: Detalhe:", "Erro:" + ex.Message, "Informar equipe Integração.");
            }

            return lretorno;
        }

        /// <summary>
        /// Decides whether automatic reading is switched on for alarms ('A') or macros ('M') of a
        /// monitoring. An active trip takes its flag from the trip's client risk management record
        /// (GerRiscoCli). Without one, the flag comes from the client record. Only a flag value of
        /// "1" gives true, and every other case stays false.
        /// </summary>
        public static Boolean RegraPermiteGerarAlarme(int pcodigoMonitoracao, char ptipoAlerta)
        {
            // Any other ptipoAlerta leaves ldrConsulta null. The Close at the end then throws, the
            // error is logged, and false is returned.
            Boolean retorno = false;

            // Holds the trip code found by the first query of either branch and passes it to the
            // second one.
            int _cdViag = 0;
            BDTransaction BD = new BDTransaction();
            try
            {
                SqlDataReader ldrConsulta = null;

                if (BD.AbreConexao())
                {
                    // For alarms, a trip counts as active only when Viagem.flSituacao is 0 or 1. A
                    // monitoring whose trip has any other status falls through to the client-level
                    // flag.
                    if (ptipoAlerta == 'A')
                    {
                        BD.Comando.Parameters.Clear();
                        BD.Comando.Parameters.AddWithValue("cdMonit", pcodigoMonitoracao);

                        ldrConsulta = BD.selectDataReader(@" SELECT  M.cdViag FROM Monitoracao M ( NOLOCK ) 
                                                           INNER JOIN Viagem V ( NOLOCK ) ON M.cdViag = V.cdViag 
                                                           WHERE   M.cdMonit = @cdMonit 
                                                             AND V.flSituacao in (0,1) ");

                        if (ldrConsulta.HasRows)
                        {
                            ldrConsulta.Read();
                            // cdViag comes from the join to Viagem, so it is never NULL here. Only
                            // the first row is used.
                            _cdViag = int.Parse(ldrConsulta["cdViag"].ToString());
                            ldrConsulta.Close();

                            BD.Comando.Parameters.Clear();
                            BD.Comando.Parameters.AddWithValue("cdViag", _cdViag);

                            // Reads flLerAutoAlarmes from the risk management record linked to the
                            // trip. If no such record exists, the result stays false.
                            ldrConsulta = BD.selectDataReader(@" SELECT  GR.flLerAutoAlarmes FROM Viagem V ( NOLOCK )
                                                             INNER JOIN GerRiscoCli GR ( NOLOCK )
                                                             ON V.cdGerRiscoCli = GR.cdGerRiscoCli
                                                             WHERE V.cdViag = @cdViag");

                            if (ldrConsulta.HasRows)
                            {
                                ldrConsulta.Read();
                                // The comparison is textual, so NULL ("") or any value other than
                                // "1" leaves the result false.
                                if (ldrConsulta["flLerAutoAlarmes"].ToString() == "1")
                                    retorno = true;
                            }
                            ldrConsulta.Close();
                        }
                        else
                        {
                            // No active trip was found, so the empty reader is closed and the
                            // client flag for operation without a trip is read instead.
                            ldrConsulta.Close();
                            BD.Comando.Parameters.Clear();
                            BD.Comando.Parameters.AddWithValue("cdMonit", pcodigoMonitoracao);

                            // Reads flLerAutoAlarmesSemViag for the monitoring's client. A
                            // monitoring with no client row leaves the result false.
                            ldrConsulta = BD.selectDataReader(@" SELECT  C.flLerAutoAlarmesSemViag FROM Monitoracao M ( NOLOCK )
                                                               INNER JOIN Cliente C ( NOLOCK )
                                                               ON M.CdCli = C.CdCli
                                                               WHERE   M.cdMonit = @cdMonit");

                            if (ldrConsulta.HasRows)
                            {
                                ldrConsulta.Read();
                                if (ldrConsulta["flLerAutoAlarmesSemViag"].ToString() == "1")
                                    retorno = true;
                            }
                            ldrConsulta.Close();
                        }
                    }

                    // For macros the same two-step lookup runs, but it reads flLerAutoMacros from
                    // the trip's risk record and flLerAutoMacrosSemViag from the client.
                    if (ptipoAlerta == 'M')
                    {
                        BD.Comando.Parameters.Clear();
                        BD.Comando.Parameters.AddWithValue("cdMonit", pcodigoMonitoracao);

                        ldrConsulta = BD.selectDataReader(@" SELECT  M.cdViag FROM Monitoracao M ( NOLOCK ) 
                                                         INNER JOIN Viagem V ( NOLOCK ) ON M.cdViag = V.cdViag 
                                                         WHERE   M.cdMonit = @cdMonit
                                                           AND V.flSituacao in (0,1) ");

                        if (ldrConsulta.HasRows)
                        {
                            ldrConsulta.Read();
                            _cdViag = int.Parse(ldrConsulta["cdViag"].ToString());
                            ldrConsulta.Close();

                            BD.Comando.Parameters.Clear();
                            BD.Comando.Parameters.AddWithValue("cdViag", _cdViag);

                            // Same trip-to-risk-record join as the alarm branch, reading the
                            // macros flag instead.
                            ldrConsulta = BD.selectDataReader(" SELECT  GR.flLerAutoMacros FROM Viagem V ( NOLOCK )" +
                                                            " INNER JOIN GerRiscoCli GR ( NOLOCK )" +
                                                            " ON V.cdGerRiscoCli = GR.cdGerRiscoCli" +
                                                            " WHERE   V.cdViag = @cdViag");

                            if (ldrConsulta.HasRows)
                            {
                                ldrConsulta.Read();
                                if (ldrConsulta["flLerAutoMacros"].ToString() == "1")
                                    retorno = true;
                            }
                            ldrConsulta.Close();
                        }
                        else
                        {
                            ldrConsulta.Close();
                            BD.Comando.Parameters.Clear();
                            BD.Comando.Parameters.AddWithValue("cdMonit", pcodigoMonitoracao);

                            // This query puts the monitoring code directly into the SQL text, so
                            // the cdMonit parameter added just above is not referenced.
                            ldrConsulta = BD.selectDataReader(" SELECT  C.flLerAutoMacrosSemViag FROM Monitoracao M ( NOLOCK )" +
                                                            " INNER JOIN Cliente C ( NOLOCK )" +
                                                            " ON M.CdCli = C.CdCli" +
                                                            " WHERE   M.cdMonit = " + pcodigoMonitoracao.ToString());

                            if (ldrConsulta.HasRows)
                            {
                                ldrConsulta.Read();
                                if (ldrConsulta["flLerAutoMacrosSemViag"].ToString() == "1")
                                    retorno = true;
                            }
                            ldrConsulta.Close();
                        }
                    }
                    // In both the 'A' and 'M' branches the reader is already closed, and this
                    // second Close has no effect.
                    ldrConsulta.Close();
                    BD.FechaConexao();
                }
            }
            catch (Exception ex)
            {
                // The catch closes the connection before logging, and the method then returns the
                // retorno value set before the failure.
                BD.FechaConexao();
                Grava.LogDecorrencias(true, Funcao.RecuperaCodigoEmpresaRastreamento(""), "Consulta regra da geração de alarme", "Ao consultar: ", "Erro:" + ex.Message, "Informar equipe Integração.");
            }

            return retorno;
        }

        /// <summary>
        /// Returns the vlPrioridade of the non-conformity type whose cdTpNConf equals
        /// pcodigoDoAlerta. It is 0 when no row matches, when the column is NULL or when the query
        /// fails.
        /// </summary>
        public static int PrioridadeDeCores(int pcodigoDoAlerta)
        {
            int lretorno = 0;

            try
            {
                BDTransaction BD = new BDTransaction();

                if (BD.AbreConexao())
                {
                    // The alert code is an int and is placed directly in the SQL text. No
                    // parameters are cleared or added for this query.
                    SqlDataReader ldrConsulta = BD.selectDataReader(@"SELECT vlPrioridade from TipoNConf (nolock) WHERE cdTpNConf = " + pcodigoDoAlerta.ToString());

                    if (ldrConsulta.HasRows)
                    {
                        ldrConsulta.Read();

                        // Only the first row is read. A NULL priority becomes 0, and non-numeric
                        // text would throw and be logged by the catch.
                        lretorno = ldrConsulta["vlPrioridade"].ToString() == "" ? 0 : int.Parse(ldrConsulta["vlPrioridade"].ToString());
                    }
                    ldrConsulta.Close();
                    BD.FechaConexao();
                }
            }
            catch (Exception ex)
            {
                Grava.LogDecorrencias(true, Funcao.RecuperaCodigoEmpresaRastreamento(""), "Consulta prioridade da cor", "Ao consultar: ", "Erro:" + ex.Message, "Informar equipe Integração.");
            }
            // Returns 0 on failure, the same as for a missing type, so callers see no difference
            // between the two.
            return lretorno;
        }
    }
}
