/*
 * Writes vehicle-tracking data to SQL Server tables and returns true or false to report each
 * write. Every method opens its own BDTransaction (BDTransactionMonitor in ListaPosicao), fills
 * the shared Comando parameter collection after clearing it, and runs one statement through
 * executaSQL. Most methods catch exceptions and log them through LogDecorrencias, so callers see
 * false (or null) instead of an exception; AtualizaComplementoDaViagem and HistoricoMonitoracao
 * have no catch and let errors reach the caller. Macros chains into EventoMonitoracao after its
 * insert, so a stored macro also gets a MonitEvento row linked to the same message id.
 * BuscaEAtualizaUltimaDataRequisicao reads and moves a per-company timestamp so that successive
 * calls give back adjacent time windows.
 */
using System;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
namespace ClasseBiblioteca
{
    public static partial class Grava
    {
        /// <summary>
        /// instancia de classe BDTransaction
        /// abre conexão com o banco de dados
        /// Busca e modifica a data da última requisição de posições
        /// </summary>
        /// <param name="pcodigoEmpresaRastreamento">Numero que identifica empresa de rastreamneto</param>
        /// <returns></returns>
        public static Tuple<DateTime, DateTime> BuscaEAtualizaUltimaDataRequisicao(int pcodigoEmpresaRastreamento)
        {
            // Both start at DateTime.MinValue but only reach the caller inside the returned tuple;
            // every failing path returns null, so MinValue never comes back as a real date.
            DateTime ultimaDataConsulta = DateTime.MinValue;
            DateTime dataConsultaAtual = DateTime.MinValue;
            // Declared outside the try so the finally block can close the connection on every exit
            // path, including the early return inside the try.
            BDTransaction oDataAccess = new BDTransaction();
            try
            {
                if (oDataAccess.AbreConexao())
                {
                    // The integer company code is joined straight into the query text. Only the
                    // DTULTPOS column is read, and the (nolock) hint lets the read go ahead
                    // without waiting on locks held by other sessions.
                    SqlDataReader oDataReader = oDataAccess.selectDataReader("select DTULTPOS from ParamEmpRastrea (nolock)"
                                                                           + " where (CDEMPRASTREA = " + pcodigoEmpresaRastreamento + ")");
                    // If the company has no ParamEmpRastrea row, nothing is updated and the method
                    // falls through to return null.
                    if (oDataReader.HasRows)
                    {
                        // Taken once and used both as the value stored in the UPDATE and as the
                        // tuple's upper bound. The next call therefore reads this same instant as
                        // its lower bound, so the windows join without gaps: a call at 10:00
                        // returns (previous, 10:00), and the next call at 10:05 returns (10:00,
                        // 10:05).
                        dataConsultaAtual = DateTime.Now;
                        oDataReader.Read();
                        // Only the first row is read. The value is parsed from its string form
                        // with the current culture; a NULL column gives an empty string, which
                        // makes Convert.ToDateTime throw, and that exception is logged below with
                        // null returned.
                        ultimaDataConsulta = Convert.ToDateTime(oDataReader["DTULTPOS"].ToString());
                        // The reader is closed before the UPDATE is issued through the same
                        // oDataAccess, because an open SqlDataReader keeps its connection busy for
                        // other commands.
                        oDataReader.Close();
                        // Clearing first keeps parameters left over from any earlier use of
                        // Comando out of the UPDATE.
                        oDataAccess.Comando.Parameters.Clear();
                        oDataAccess.Comando.Parameters.AddWithValue("@DTULTPOS", dataConsultaAtual);
                        // The tuple is returned only when the UPDATE succeeds. If executaSQL
                        // returns false the stored date has not moved, and the caller gets null
                        // instead of a window.
                        if (oDataAccess.executaSQL("UPDATE ParamEmpRastrea SET DTULTPOS = @DTULTPOS "
                                                + String.Format(CultureInfo.InvariantCulture, " WHERE (CDEMPRASTREA = {0})", pcodigoEmpresaRastreamento), 1))
                            return Tuple.Create(ultimaDataConsulta, dataConsultaAtual);
                    }
                }
            }
            catch (Exception oErro)
            {
                // After logging, control goes on to the finally block and then to return null.
                LogDecorrencias(true, pcodigoEmpresaRastreamento, "Atualiza data última posição", "Ao atualizar data última posição: ", "Erro:" + oErro.Message, "Informar equipe Integração.");
            }
            finally
            {
                // Runs on every exit, including the return of the tuple inside the try and the
                // exception path.
                oDataAccess.FechaConexao();
            }
            // Null covers a failed connection, a missing company row, a failed UPDATE and any
            // exception alike.
            return null;
        }
        /// <summary>
        ///  grava se o veiculo tem o registro do EVENTO dos status  de entrada
        /// </summary>
        /// <param name="pcodigoEmpRastreamento"></param>
        /// <param name="pcodigoVeiculo"></param>
        /// <param name="pcodigoRastreador"></param>
        /// <returns></returns>
        public static bool VeiculoComStatusDeEventos(int pcodigoEmpRastreamento, int pcodigoVeiculo, string pcodigoRastreador)
        {
            // Stays false unless executaSQL reports success, so false is returned on connection
            // failure and on any caught exception.
            Boolean registrou = false;
            try
            {
                // The BDTransaction is created inside the try, so a failure while creating it is
                // also logged instead of thrown.
                var oDataAccess = new BDTransaction();
                if (oDataAccess.AbreConexao())
                {
                    oDataAccess.Comando.Parameters.Clear();
                    oDataAccess.Comando.Parameters.AddWithValue("@CdEmpRastrea", pcodigoEmpRastreamento);
                    oDataAccess.Comando.Parameters.AddWithValue("@cdVeic", pcodigoVeiculo);
                    oDataAccess.Comando.Parameters.AddWithValue("@cdEnderRastr", pcodigoRastreador);
                    oDataAccess.Comando.Parameters.AddWithValue("@dtIncl", DateTime.Now);
                    // Inserts only the vehicle, company, tracker and inclusion time.
                    // AtualizaStatusEventoVeiculo then needs this row to exist, because it only
                    // runs when the status lookup finds a cdVeic above zero.
                    registrou = oDataAccess.executaSQL(" Insert Into StatusEventoVeiculo (cdVeic, CdEmpRastrea, cdEnderRastr,dtIncl) " +
                                                       " values(@cdVeic, @CdEmpRastrea, @cdEnderRastr,@dtIncl)", 1);

                    oDataAccess.FechaConexao();
                }
            }
            catch (Exception oErro)
            {
                // Logs and swallows the error, so the caller sees false.
                LogDecorrencias(true, pcodigoEmpRastreamento, "Grava SatatusEventoVeiculo", "Ao Gravar veiculo",
                    "Erro: " + oErro.Message, "Informar equipe Integração.");
            }
            // Passes through executaSQL's result for the insert.
            return registrou;
        }
        /// <summary>
        ///  atualiza status evento veiculo 
        /// </summary>
        /// <param name="pcodigoEmpRastreamento"></param>
        /// <param name="pcodigoVeiculo"></param>
        /// <param name="pcodigoRastreador"></param>
        /// <param name="pdescricaoEvento"></param>
        /// <param name="pstatusAtual"></param>
        /// <returns></returns>
        public static bool AtualizaStatusEventoVeiculo(int pcodigoEmpRastreamento, int pcodigoVeiculo, string pcodigoRastreador
                                                                                               , string pdescricaoEvento, int pstatusAtual)
        {
            // registrou becomes true only when the UPDATE below runs and succeeds.
            Boolean registrou = false;
            // campo and dataBase stay empty when no keyword in the description matches; an empty
            // campo blocks the UPDATE.
            string campo = string.Empty;
            string dataBase = string.Empty;
            // -1 is the starting value when no keyword matches; it then takes part in the change
            // and Ativado checks below.
            int statusAntigo = -1;
            DateTime dataDeAlteracao = new DateTime();
            try
            {
                // Reads the vehicle's current flags and change dates for all sensors in one
                // lookup; a cdVeic of zero or less is treated as no status row, and nothing is
                // written.
                Maskara.StatusEventoVeiculo oStatus = Consulta.VeiculoPossueStatusDeEventos(pcodigoEmpRastreamento, pcodigoVeiculo);
                if (oStatus.cdVeic > 0)
                {
                    var oDataAccess = new BDTransaction();
                    if (oDataAccess.AbreConexao())
                    {
                        // The keyword checks are separate if statements, not else-if, so the last
                        // one that matches wins. "Sensor Baú Lateral" first matches this block and
                        // is then overwritten by the Lateral block; a description holding both
                        // "Motorista" and "Sensor de Portas" ends on the Motorista fields.
                        if (pdescricaoEvento.Contains("Sensor Bau") || pdescricaoEvento.Contains("Sensor Baú"))
                        {
                            // The enum member's name becomes the SQL column name when it is joined
                            // into the UPDATE, so renaming a member changes the column that is
                            // written.
                            campo = Maskara.EntidadeSatatusEventoVeiculo.flSensorBau.ToString();
                            dataBase = Maskara.EntidadeSatatusEventoVeiculo.dtAltSensorBau.ToString();
                            statusAntigo = oStatus.flSensorBau;
                            dataDeAlteracao = oStatus.dtAltSensorBau;
                        }
                        // Runs after the general "Sensor Bau" block and overrides its values for
                        // lateral descriptions.
                        if (pdescricaoEvento.Contains("Sensor Bau Lateral") || pdescricaoEvento.Contains("Sensor Baú Lateral"))
                        {
                            campo = Maskara.EntidadeSatatusEventoVeiculo.flSensorBauLateral.ToString();
                            dataBase = Maskara.EntidadeSatatusEventoVeiculo.dtAltSensorBauLateral.ToString();
                            statusAntigo = oStatus.flSensorBauLateral;
                            dataDeAlteracao = oStatus.dtAltSensorBauLateral;
                        }
                        // Same override pattern as the lateral block, for the rear sensor.
                        if (pdescricaoEvento.Contains("Sensor Bau Traseiro") || pdescricaoEvento.Contains("Sensor Baú Traseiro"))
                        {
                            campo = Maskara.EntidadeSatatusEventoVeiculo.flSensorBauTraseiro.ToString();
                            dataBase = Maskara.EntidadeSatatusEventoVeiculo.dtAltSensorBauTraseiro.ToString();
                            statusAntigo = oStatus.flSensorBauTraseiro;
                            dataDeAlteracao = oStatus.dtAltSensorBauTraseiro;
                        }
                        // string.Contains is an ordinal, case-sensitive match, so only this exact
                        // spelling and case selects the doors sensor.
                        if (pdescricaoEvento.Contains("Sensor de Portas"))
                        {
                            campo = Maskara.EntidadeSatatusEventoVeiculo.flSensorPortas.ToString();
                            dataBase = Maskara.EntidadeSatatusEventoVeiculo.dtAltSensorPortas.ToString();
                            statusAntigo = oStatus.flSensorPortas;
                            dataDeAlteracao = oStatus.dtAltSensorPortas;
                        }
                        // Any description containing "Carona" selects the passenger-door fields,
                        // whatever other text it holds, unless a later block also matches.
                        if (pdescricaoEvento.Contains("Carona"))
                        {
                            campo = Maskara.EntidadeSatatusEventoVeiculo.flSensorPortaCarona.ToString();
                            dataBase = Maskara.EntidadeSatatusEventoVeiculo.dtAltSensorPortaCarona.ToString();
                            statusAntigo = oStatus.flSensorPortaCarona;
                            dataDeAlteracao = oStatus.dtAltSensorPortaCarona;
                        }
                        // Checked after "Carona", so a description containing both words ends on
                        // the driver-door fields.
                        if (pdescricaoEvento.Contains("Motorista"))
                        {
                            campo = Maskara.EntidadeSatatusEventoVeiculo.flSensorPortaMotorista.ToString();
                            dataBase = Maskara.EntidadeSatatusEventoVeiculo.dtAltSensorPortaMotorista.ToString();
                            statusAntigo = oStatus.flSensorPortaMotorista;
                            dataDeAlteracao = oStatus.dtAltSensorPortaMotorista;
                        }
                        // The "Trava" blocks repeat the general-then-specific override pattern of
                        // the "Sensor Bau" blocks, writing to the actuator columns.
                        if (pdescricaoEvento.Contains("Trava Bau") || pdescricaoEvento.Contains("Trava Baú"))
                        {
                            campo = Maskara.EntidadeSatatusEventoVeiculo.flAtuadorBau.ToString();
                            dataBase = Maskara.EntidadeSatatusEventoVeiculo.dtAltAtuadorBau.ToString();
                            statusAntigo = oStatus.flAtuadorBau;
                            dataDeAlteracao = oStatus.dtAltAtuadorBau;
                        }
                        // Overrides the general "Trava Bau" values for lateral descriptions.
                        if (pdescricaoEvento.Contains("Trava Bau Lateral") || pdescricaoEvento.Contains("Trava Baú Lateral"))
                        {
                            campo = Maskara.EntidadeSatatusEventoVeiculo.flAtuadorBauLateral.ToString();
                            dataBase = Maskara.EntidadeSatatusEventoVeiculo.dtAltAtuadorBauLateral.ToString();
                            statusAntigo = oStatus.flAtuadorBauLateral;
                            dataDeAlteracao = oStatus.dtAltAtuadorBauLateral;
                        }
                        // Overrides the general "Trava Bau" values for rear descriptions.
                        if (pdescricaoEvento.Contains("Trava Bau Traseiro") || pdescricaoEvento.Contains("Trava Baú Traseiro"))
                        {
                            campo = Maskara.EntidadeSatatusEventoVeiculo.flAtuadorBauTraseiro.ToString();
                            dataBase = Maskara.EntidadeSatatusEventoVeiculo.dtAltAtuadorBauTraseiro.ToString();
                            statusAntigo = oStatus.flAtuadorBauTraseiro;
                            dataDeAlteracao = oStatus.dtAltAtuadorBauTraseiro;
                        }
                        // Both the plain and the accented spelling are checked, since the ordinal
                        // match treats "a" and "â" as different characters.
                        if (pdescricaoEvento.Contains("Panico") || pdescricaoEvento.Contains("Pânico"))
                        {
                            campo = Maskara.EntidadeSatatusEventoVeiculo.flSensorPanico.ToString();
                            dataBase = Maskara.EntidadeSatatusEventoVeiculo.dtAltPanico.ToString();
                            statusAntigo = oStatus.flSensorPanico;
                            dataDeAlteracao = oStatus.dtAltPanico;
                        }
                        // Any description containing "Painel" maps to the panel flag and
                        // dtAltPainel.
                        if (pdescricaoEvento.Contains("Painel"))
                        {
                            campo = Maskara.EntidadeSatatusEventoVeiculo.flSensorPainelViolado.ToString();
                            dataBase = Maskara.EntidadeSatatusEventoVeiculo.dtAltPainel.ToString();
                            statusAntigo = oStatus.flSensorPainelViolado;
                            dataDeAlteracao = oStatus.dtAltPainel;
                        }
                        // Any description containing "Jammer" maps to the jammer flag and
                        // dtAltJammer.
                        if (pdescricaoEvento.Contains("Jammer"))
                        {
                            campo = Maskara.EntidadeSatatusEventoVeiculo.flSensorJammer.ToString();
                            dataBase = Maskara.EntidadeSatatusEventoVeiculo.dtAltJammer.ToString();
                            statusAntigo = oStatus.flSensorJammer;
                            dataDeAlteracao = oStatus.dtAltJammer;
                        }
                        // "Desengate" needs its own check because the ordinal, case-sensitive
                        // match does not find "Engate" inside it.
                        if (pdescricaoEvento.Contains("Engate") || pdescricaoEvento.Contains("Desengate"))
                        {
                            campo = Maskara.EntidadeSatatusEventoVeiculo.flSensorEngate.ToString();
                            dataBase = Maskara.EntidadeSatatusEventoVeiculo.dtAltSensorEngate.ToString();
                            statusAntigo = oStatus.flSensorEngate;
                            dataDeAlteracao = oStatus.dtAltSensorEngate;
                        }
                        // Last block, so "Sirene" overrides every earlier match in the same
                        // description.
                        if (pdescricaoEvento.Contains("Sirene"))
                        {
                            campo = Maskara.EntidadeSatatusEventoVeiculo.flSensorSirene.ToString();
                            dataBase = Maskara.EntidadeSatatusEventoVeiculo.dtAltSirene.ToString();
                            statusAntigo = oStatus.flSensorSirene;
                            dataDeAlteracao = oStatus.dtAltSirene;
                        }
                        // Writes only when a keyword matched and the status differs from the
                        // stored one. Sending the same status again writes nothing and returns
                        // false.
                        if (!String.IsNullOrEmpty(campo) && statusAntigo != pstatusAtual)
                        {
                            oDataAccess.Comando.Parameters.Clear();
                            oDataAccess.Comando.Parameters.AddWithValue("@CdEmpRastrea", pcodigoEmpRastreamento);
                            oDataAccess.Comando.Parameters.AddWithValue("@cdVeic", pcodigoVeiculo);
                            oDataAccess.Comando.Parameters.AddWithValue("@dtAlt", DateTime.Now);
                            // @paramCampo goes into the matched flag column and @paramData into
                            // its paired change-date column; both column names come from the enum
                            // strings chosen above.
                            oDataAccess.Comando.Parameters.AddWithValue("@paramCampo", pstatusAtual);
                            oDataAccess.Comando.Parameters.AddWithValue("@paramData", DateTime.Now);
                            registrou = oDataAccess.executaSQL(" UPDATE StatusEventoVeiculo \r\n" +
                                                         "\t\t\t\t\t\t\t\t\tSET " + campo + " = @paramCampo ,  " + dataBase + " = @paramData WHERE cdEmpRastrea = @CdEmpRastrea and cdVeic = @cdVeic", 1);
                        }
                        // calculo de validação do campo 
                        if (statusAntigo == Maskara.TipoStatuSensorAtuador.Ativado)
                        {
                            // Uses statusAntigo and dataDeAlteracao from before the update, and
                            // runs whether or not the UPDATE happened. If the stored status is
                            // Ativado and Funcao.CalculaTempo reports more than 60 minutes since
                            // its stored change date, for example 65, an alert is raised; at
                            // exactly 60 no alert is raised.
                            if (Funcao.CalculaTempo(DateTime.Now, dataDeAlteracao, Maskara.TipoCalculoCalandario.MINUTOS.ToString()) > 60)
                            {
                                string mensagemDeAlerta = "Alerta: Status de acionamento \\n Motivo: A mensagen de Status " + pdescricaoEvento + " \n esta ocorrendo a ( 60 ) minutos";
                                // The alert goes to the tracker's monitoring through
                                // AlertaMonitoracao, with StatusDeAlerta as the non-conformity
                                // type and the message built above.
                                AlertaMonitoracao(pcodigoEmpRastreamento, pcodigoRastreador, Maskara.AlarmesNaoConformidades.StatusDeAlerta, mensagemDeAlerta, 0, DateTime.Now, Maskara.TipoSituacaoDoAlerta.Baixado);
                            }
                        }
                        // Closed only inside this branch; when cdVeic is not above zero no
                        // connection was opened.
                        oDataAccess.FechaConexao();
                    }
                }

            }
            catch (Exception oErro)
            {
                // Errors from the lookup, the UPDATE or the alert call are all logged here, and
                // the method returns whatever registrou held at that point.
                LogDecorrencias(true, pcodigoEmpRastreamento, "Atualiza status de evento do veículo", "Ao atualizar",
                    "Erro: " + oErro.Message, "Informar equipe Integração.");
            }
            // True only when the flag UPDATE ran and succeeded; the alert path does not change the
            // result.
            return registrou;
        }
        /// <summary>
        ///  grava mensagens
        /// </summary>
        /// <param name="pcodigoEmpRastreamento"></param>
        /// <param name="pcodigoRastreador"></param>
        /// <param name="pdataCriacao"></param>
        /// <param name="pdataPosicao"></param>
        /// <param name="pdescricaoMesnagemOriginal"></param>
        /// <param name="pdescricaoMesnagem"></param>
        /// <returns></returns>
        public static bool Mensagens(int pcodigoEmpRastreamento, string pcodigoRastreador, DateTime? pdataCriacao, DateTime? pdataPosicao, string pdescricaoMesnagemOriginal
                                                                                                     , string pdescricaoMesnagem)
        {
            // Stays false when the tracker has no active monitoring, the connection fails, or the
            // insert throws.
            Boolean registrou = false;
            try
            {
                // Looks up the monitoring for this company and tracker; the message is stored only
                // when its code is above zero, so messages from trackers with no monitoring are
                // dropped.
                var oMonitoracao = Consulta.Monitoracao(pcodigoEmpRastreamento, pcodigoRastreador);
                if (oMonitoracao.codigoMonitoracao > 0)
                {
                    // The new message id is fetched before the connection opens; if the insert
                    // later fails, that id is not used.
                    int codigoMesnsagem = Funcao.BuscaID("cdMsg");
                    var oDataAccess = new BDTransaction();
                    if (oDataAccess.AbreConexao())
                    {
                        oDataAccess.Comando.Parameters.Clear();
                        oDataAccess.Comando.Parameters.AddWithValue("@cdMsg", codigoMesnsagem);
                        oDataAccess.Comando.Parameters.AddWithValue("@cdEmpRastrea", pcodigoEmpRastreamento);
                        oDataAccess.Comando.Parameters.AddWithValue("@cdEndRastr", pcodigoRastreador);
                        oDataAccess.Comando.Parameters.AddWithValue("@cdMonit", oMonitoracao.codigoMonitoracao);
                        // A null original text is stored as SQL NULL; dsMsg just below has no such
                        // guard and is passed as given.
                        oDataAccess.Comando.Parameters.AddWithValue("@dsMsgOrig", (object)pdescricaoMesnagemOriginal ?? DBNull.Value);
                        oDataAccess.Comando.Parameters.AddWithValue("@dsMsg", pdescricaoMesnagem);
                        // Nullable dates become DBNull when they have no value, so a missing
                        // creation or position time is stored as NULL.
                        oDataAccess.Comando.Parameters.AddWithValue("@dtCriacao", (object)pdataCriacao ?? DBNull.Value);
                        oDataAccess.Comando.Parameters.AddWithValue("@dtIncl", DateTime.Now);
                        oDataAccess.Comando.Parameters.AddWithValue("@dtPos", (object)pdataPosicao ?? DBNull.Value);
                        oDataAccess.Comando.Parameters.AddWithValue("@dtReceb", DateTime.Now);
                        // Fixed values: operator "0", ignition flag "2", and flTipoMsg "0". Macros
                        // writes flTipoMsg "1", which sets free-text messages apart from macros in
                        // the same MENSAGENS table.
                        oDataAccess.Comando.Parameters.AddWithValue("@cdOp", "0");
                        oDataAccess.Comando.Parameters.AddWithValue("@TpPos", "2");
                        oDataAccess.Comando.Parameters.AddWithValue("@FlIgnicao", "2");
                        oDataAccess.Comando.Parameters.AddWithValue("@flTpMsg", "0");
                        // dtLeitura gets the current time when the monitoring's rule for type 'M'
                        // allows an alarm, and NULL otherwise.
                        if (Consulta.RegraPermiteGerarAlarme(oMonitoracao.codigoMonitoracao, 'M'))
                            oDataAccess.Comando.Parameters.AddWithValue("@dtLeitura", DateTime.Now);
                        else
                            oDataAccess.Comando.Parameters.AddWithValue("@dtLeitura", DBNull.Value);
                        // A trip code of zero or less is stored as NULL instead of as a number.
                        if (oMonitoracao.codigoViagem > 0)
                            oDataAccess.Comando.Parameters.AddWithValue("@cdViag", oMonitoracao.codigoViagem);
                        else
                            oDataAccess.Comando.Parameters.AddWithValue("@cdViag", DBNull.Value);
                        // The statement's column list decides which of the added parameters are
                        // actually written.
                        registrou = oDataAccess.executaSQL("Insert Into MENSAGENS(cdMsg, dtCriacao, dtReceb, dsMsgOrig, dsMsg, flTipoMsg, cdMonit, dtPos, cdViag, dtIncl, cdOp,\r\n"
                                                          + "\t\t\t\t\t\t\t\t\t\t\tcdEmpRastrea, cdEndRastr, FlIgnicao, dtLeitura)\r\n"
                                                          + "\t\t\t\t\t\t\t\t\t\t\tvalues(@cdMsg, @dtCriacao, @dtReceb, @dsMsgOrig, @dsMsg, @flTpMsg, @cdMonit, @dtPos, @cdViag, @dtIncl, @cdOp,\r\n"
                                                          + "\t\t\t\t\t\t\t\t\t\t\t@cdEmpRastrea, @cdEndRastr, @FlIgnicao, @dtLeitura)", 1);
                        // Closed inside the branch after the insert; when the monitoring lookup
                        // finds nothing, no connection is opened.
                        oDataAccess.FechaConexao();
                    }
                }
            }
            catch (Exception oErro)
            {
                // Errors whose message contains "duplicate key" are dropped without logging, so a
                // repeated message returns false quietly; any other error is logged.
                if (oErro.Message.IndexOf("duplicate key") == -1)
                {
                    LogDecorrencias(true, pcodigoEmpRastreamento, "Grava Mensagens", "Ao Gravar Mensagens recebida", "Erro: " + oErro.Message, "Informar equipe Integração.");
                }
            }
            // Reports only whether the MENSAGENS insert succeeded.
            return registrou;
        }
        /// <summary>
        /// instancia a classe BDTransaction
        /// realiza insert na tabela MENSAGENS
        /// </summary>
        /// <param name="pcodigoEmpRastreamento">Numero que identifica empresa de rastreamneto</param>
        /// <param name="pcodigoRastreador"> Numero que identifica o rastreador no sistema</param>
        /// <param name="pcodigoMonitoracao">Numero que identifica monitoracao no sistema</param>
        /// <param name="pcodigoViagem">Numero que identifica viagem no sistema</param>
        /// <param name="pdataCriacao">data que o rastreador criou a macro</param>
        /// <param name="pdataPosicao">data que o sistema recebeu a macro</param>
        /// <param name="pnumeroMacro"> numero da macro </param>
        /// <param name="pdescricaoMacroOriginal"></param>
        /// <param name="pcodigoMacro"> Numero que identifica macro no sistema</param>
        /// <param name="pdescricaoMacro">descrição da macro</param>
        /// <param name="pvalorLatitude">valor da latitude da macro para identificaro o local alvo</param>
        /// <param name="pvalorLongitude">valor da longitude da macro para identificaro o local alvo</param>
        /// <returns></returns>
        public static bool Macros(int pcodigoEmpRastreamento, string pcodigoRastreador, int pcodigoMonitoracao, int pcodigoViagem, DateTime? pdataCriacao
                               , DateTime pdataPosicao, string pnumeroMacro, string pdescricaoMacroOriginal
                               , int pcodigoMacro, string pdescricaoMacro
                               , decimal pvalorLatitude, decimal pvalorLongitude, string pnumeroContaEmpRastrea)
        {
            // Becomes true as soon as the MENSAGENS insert succeeds, before the follow-up event
            // work runs.
            Boolean registrou = false;
            try
            {
                // The same id is stored as cdMsg and passed on to EventoMonitoracao, which links
                // the event row to this message.
                int codigoMensagem = Funcao.BuscaID("cdMsg");
                var oDataAccess = new BDTransaction();
                if (oDataAccess.AbreConexao())
                {
                    oDataAccess.Comando.Parameters.Clear();
                    // Parameter names here are given without the "@" prefix used by the other
                    // methods, but they must still match the @ names in the statement below.
                    oDataAccess.Comando.Parameters.AddWithValue("cdMsg", codigoMensagem);
                    oDataAccess.Comando.Parameters.AddWithValue("cdEmpRastrea", pcodigoEmpRastreamento);
                    oDataAccess.Comando.Parameters.AddWithValue("cdEndRastr", pcodigoRastreador);
                    oDataAccess.Comando.Parameters.AddWithValue("cdMonit", pcodigoMonitoracao);
                    oDataAccess.Comando.Parameters.AddWithValue("nrMacro", pnumeroMacro);
                    // Only the creation date is nullable; pdataPosicao is a plain DateTime and is
                    // always written.
                    oDataAccess.Comando.Parameters.AddWithValue("dtCriacao", (object)pdataCriacao ?? DBNull.Value);
                    oDataAccess.Comando.Parameters.AddWithValue("dtIncl", DateTime.Now);
                    oDataAccess.Comando.Parameters.AddWithValue("dtPos", pdataPosicao);
                    oDataAccess.Comando.Parameters.AddWithValue("dtReceb", DateTime.Now);
                    oDataAccess.Comando.Parameters.AddWithValue("cdOp", "0");
                    oDataAccess.Comando.Parameters.AddWithValue("TpPos", "2");
                    oDataAccess.Comando.Parameters.AddWithValue("FlIgnicao", "2");
                    // flTipoMsg "1" marks the row as a macro, unlike the "0" written by Mensagens.
                    oDataAccess.Comando.Parameters.AddWithValue("flTpMsg", "1");
                    // Same read-time rule as in Mensagens, checked against the monitoring passed
                    // in instead of one looked up.
                    if (Consulta.RegraPermiteGerarAlarme(pcodigoMonitoracao, 'M'))
                        oDataAccess.Comando.Parameters.AddWithValue("dtLeitura", DateTime.Now);
                    else
                        oDataAccess.Comando.Parameters.AddWithValue("dtLeitura", DBNull.Value);
                    // Trip code and macro code of zero or less are stored as NULL.
                    if (pcodigoViagem > 0)
                        oDataAccess.Comando.Parameters.AddWithValue("cdViag", pcodigoViagem);
                    else
                        oDataAccess.Comando.Parameters.AddWithValue("cdViag", DBNull.Value);
                    if (pcodigoMacro > 0)
                        oDataAccess.Comando.Parameters.AddWithValue("cdMacro", pcodigoMacro);
                    else
                        oDataAccess.Comando.Parameters.AddWithValue("cdMacro", DBNull.Value);
                    // Empty and null strings alike become SQL NULL for the description, the
                    // original text and the account number.
                    if (!String.IsNullOrEmpty(pdescricaoMacro))
                        oDataAccess.Comando.Parameters.AddWithValue("dsMsg", pdescricaoMacro);
                    else
                        oDataAccess.Comando.Parameters.AddWithValue("dsMsg", DBNull.Value);
                    if (!String.IsNullOrEmpty(pdescricaoMacroOriginal))
                        oDataAccess.Comando.Parameters.AddWithValue("dsMsgOrig", pdescricaoMacroOriginal);
                    else
                        oDataAccess.Comando.Parameters.AddWithValue("dsMsgOrig", DBNull.Value);
                    if (!String.IsNullOrEmpty(pnumeroContaEmpRastrea))
                        oDataAccess.Comando.Parameters.AddWithValue("nrContaEmpRastr", pnumeroContaEmpRastrea);
                    else
                        oDataAccess.Comando.Parameters.AddWithValue("nrContaEmpRastr", DBNull.Value);
                    // The follow-up block runs only after a successful insert, so no MonitEvento
                    // row is created for a macro that was not stored.
                    if (oDataAccess.executaSQL("Insert Into MENSAGENS\r\n"
                                                          + "\t\t\t\t\t\t\t(cdMsg, dtCriacao, dtReceb, dsMsgOrig, dsMsg, flTipoMsg, cdMonit, nrMacro, cdMacro, dtPos, cdViag, dtIncl, cdOp,\r\n"
                                                          + "\t\t\t\t\t\t\tcdEmpRastrea, nrContaEmpRastr,cdEndRastr, FlIgnicao, dtLeitura)\r\n"
                                                          + "\t\t\t\t\t\t\tvalues (@cdMsg, @dtCriacao, @dtReceb, @dsMsgOrig, @dsMsg, @flTpMsg, @cdMonit, @nrMacro, @cdMacro, @dtPos, @cdViag, @dtIncl, @cdOp,\r\n"
                                                          + "\t\t\t\t\t\t        @cdEmpRastrea, @nrContaEmpRastr, @cdEndRastr, @FlIgnicao, @dtLeitura)", 1))
                    {
                        // Set before the follow-up calls; if a later lookup throws, the catch logs
                        // it and the method still returns true, since the macro row is already
                        // written.
                        registrou = true;
                        int codigoClienteMonitorado = -1;
                        // With no trip, the client comes from the monitoring; otherwise from the
                        // trip. This client code then scopes both the event lookup and the target
                        // lookup.
                        if (pcodigoViagem <= 0)
                        {
                            codigoClienteMonitorado = Consulta.ClienteDaMonitoracao(pcodigoMonitoracao);
                        }
                        else
                        {
                            codigoClienteMonitorado = Consulta.ClienteDaViagem(pcodigoViagem);
                        }
                        // Resolves which event this macro maps to for the company, trip and
                        // client. EventoMonitoracao writes nothing when this id is zero or less.
                        int idMacroRota = Consulta.EventosDaMacro(pcodigoEmpRastreamento, pcodigoViagem, codigoClienteMonitorado, pcodigoMacro);
                        // Uses the macro's latitude and longitude to find the target the vehicle
                        // was at; its type and code are passed on to the event row.
                        Consulta.LocalAlvo localAlvo = Consulta.QualEraAlvoDoVeiculo(codigoClienteMonitorado, pcodigoViagem, pvalorLatitude, pvalorLongitude);
                        // The position time is sent as text and parsed back with
                        // Convert.ToDateTime inside EventoMonitoracao. The default ToString format
                        // drops fractions of a second, so 10:15:30.750 is stored as 10:15:30.
                        Grava.EventoMonitoracao(pcodigoMonitoracao, pcodigoViagem, idMacroRota, codigoMensagem, pdataPosicao.ToString(),
                                                "", localAlvo.tipoDoAlvo, localAlvo.codigoDoAlvo, 0);
                    }
                    // Closed on the success path inside the branch; the follow-up calls open their
                    // own connections.
                    oDataAccess.FechaConexao();
                }
            }
            catch (Exception oErro)
            {
                // Same duplicate-key rule as in Mensagens, but the log entry also carries every
                // input value to help trace the failed macro.
                if (!oErro.Message.Contains("duplicate key"))
                {
                    LogDecorrencias(true, pcodigoEmpRastreamento, "Grava Macro", "Ao Gravar Macro recebida", "Erro: " + oErro.Message
                         + " pcodigoEmpRastreamento => " + pcodigoEmpRastreamento
                         + " pcodigoRastreador => " + pcodigoRastreador
                         + " pcodigoMonitoracao => " + pcodigoMonitoracao
                         + " pcodigoViagem => " + pcodigoViagem
                         + " pnumeroMacro => " + pnumeroMacro
                         + " pdescricaoMacroOriginal => " + pdescricaoMacroOriginal
                         + " pcodigoMacro => " + pcodigoMacro
                         + " pdescricaoMacro => " + pdescricaoMacro, "Informar equipe Integração.");
                }
            }
            // True means the MENSAGENS row was written, even if the later event write failed.
            return registrou;
        }
        /// <summary>
        /// instacia de classe BDTransaction
        /// Gravar posição em tabela posição_tmp
        /// Metodo usado se gravar a um por um
        /// </summary>
        /// <param name="pcodigoEmpRastrea">Numero que identifica empresa de rastreamneto</param>
        /// <param name="pcodigoRastreador">Numero que identifica o rastreador no sistema</param>
        /// <param name="pvalorLatitude">valor da latitude da posição</param>
        /// <param name="pvalorLongitude">valor da longitude da posição</param>
        /// <param name="pvalorVelocidade">valor da velocidade do rastreador</param>
        /// <param name="pstatusIgnicao">status  da ignicao</param>
        /// <param name="pdataPosicao">data recebida do rastreador para identificatificar a posição</param>
        /// <returns></returns>
        public static Boolean Posicao(int pcodigoEmpRastrea, string pcodigoRastreador, decimal pvalorLatitude, decimal pvalorLongitude,
                                decimal pvalorVelocidade, int pstatusIgnicao, DateTime pdataPosicao, int ptipoPosicao)
        {
            // Stays false on connection failure or a caught exception.
            var registrou = false;
            // Created outside the try; the close call below sits inside the try branch, so it runs
            // only on the success path.
            BDTransaction oDataAccess = new BDTransaction();
            try
            {
                if (oDataAccess.AbreConexao())
                {
                    // Clears parameters left on Comando before adding this row's values.
                    oDataAccess.Comando.Parameters.Clear();
                    oDataAccess.Comando.Parameters.AddWithValue("@CDEMPRASTREA", pcodigoEmpRastrea);
                    oDataAccess.Comando.Parameters.AddWithValue("@CDENDERRASTR", pcodigoRastreador);
                    oDataAccess.Comando.Parameters.AddWithValue("@VLLAT", pvalorLatitude);
                    oDataAccess.Comando.Parameters.AddWithValue("@VLLONG", pvalorLongitude);
                    oDataAccess.Comando.Parameters.AddWithValue("@DTPOS", pdataPosicao);
                    oDataAccess.Comando.Parameters.AddWithValue("@VLVELOCIDADE", pvalorVelocidade);
                    oDataAccess.Comando.Parameters.AddWithValue("@FLIGNICAO", pstatusIgnicao);
                    oDataAccess.Comando.Parameters.AddWithValue("@FLTPPOS", ptipoPosicao);
                    oDataAccess.Comando.Parameters.AddWithValue("@DTRECEB", DateTime.Now);
                    // DTINCL and DTRECEB are set by the server's getdate() in the statement, and
                    // FLSITUACAO is written as the literal 0 for each row inserted here.
                    registrou = oDataAccess.executaSQL("\tINSERT INTO POSICAO_TMP (CDEMPRASTREA, CDENDERRASTR, VLLAT, VLLONG, DTINCL, DTPOS,DTRECEB, FLSITUACAO, FLIGNICAO, VLVELOCIDADE, FLTPPOS) \r\n"
                                                     + "\t\t\t\t\t\t\t\t\t\t            VALUES (@CDEMPRASTREA,@CDENDERRASTR,@VLLAT,@VLLONG,getdate(),@DTPOS,getdate(),0,@FLIGNICAO,@VLVELOCIDADE,@FLTPPOS) ", 1);
                    oDataAccess.FechaConexao();
                }
            }
            catch (Exception oErro)
            {
                // Logs and swallows the error, returning false.
                LogDecorrencias(true, pcodigoEmpRastrea, "Grava Posição", "Ao Gravar Posições recebida", "Erro: " + oErro.Message, "Informar equipe Integração.");
            }
            // Reports whether the single-row insert succeeded.
            return registrou;
        }
        /// <summary>
        /// Instancia a BDtransaction
        /// Grava em tabela posicao_tmp
        /// Utiliza o Metodo se for usar a lista de insert
        /// </summary>
        /// <param name="listaDePosicoesParaSalvar"></param>
        /// <param name="pcodigoEmpRastrea"></param>
        /// <returns></returns>
        public static Boolean ListaPosicao(string listaDePosicoesParaSalvar, int pcodigoEmpRastrea)
        {
            // Stays false when the connection fails or the statement throws.
            var registrou = false;
            // Uses BDTransactionMonitor instead of BDTransaction, so this batch insert goes
            // through that class's connection.
            BDTransactionMonitor oDataAccess = new BDTransactionMonitor();
            try
            {
                // The caller's text is placed inside VALUES( ... ) as is. It must supply all 11
                // columns in the listed order, and several rows must be joined as "...),(...",
                // because only the outer parentheses are added here.
                if (oDataAccess.AbreConexao())
                    registrou = oDataAccess.executaSQL(String.Format("INSERT INTO POSICAO_TMP (CDEMPRASTREA, CDENDERRASTR, VLLAT, VLLONG, DTINCL, DTPOS,DTRECEB, FLSITUACAO, FLIGNICAO, VLVELOCIDADE, FLTPPOS) VALUES({0})", listaDePosicoesParaSalvar), 1);
            }
            catch (Exception oErro)
            {
                // One log entry covers the whole batch, without saying which row failed.
                LogDecorrencias(true, pcodigoEmpRastrea, "Grava Posição", "Ao Gravar Posições recebida",
                     "Erro: " + oErro.Message, "Informar equipe Integração.");
            }
            finally
            {
                // The finally block closes the connection on every path, including exceptions.
                oDataAccess.FechaConexao();
            }
            // One result covers all rows in the string.
            return registrou;
        }
        /// <summary>
        /// instancia a classe  Bdtransaction 
        /// Realiza o INsert em monitevento
        /// </summary>
        /// <param name="pnumeroMonitoracao"></param>
        /// <param name="pnumeroViagem"></param>
        /// <param name="pnumeroEvento"></param>
        /// <param name="pcodigoMensagem"></param>
        /// <param name="pdataPosicao"></param>
        /// <param name="pDsDados"></param>
        /// <param name="pCdTpAlvo"></param>
        /// <param name="pCdAlvo"></param>
        /// <returns></returns>
        public static Boolean EventoMonitoracao(int pnumeroMonitoracao, int pnumeroViagem, int pnumeroEvento, int pcodigoMensagem, string pdataPosicao,
                                                string pDsDados, int pCdTpAlvo, int pCdAlvo, int pCdOp)
        {
            // Stays false when the event id is zero or less, the connection fails, or an exception
            // is caught.
            var registrou = false;
            try
            {
                // An event id of zero or less means nothing is written and false is returned;
                // Macros relies on this when EventosDaMacro finds no event.
                if (pnumeroEvento > 0)
                {
                    BDTransaction oDataAccess = new BDTransaction();
                    if (oDataAccess.AbreConexao())
                    {
                        oDataAccess.Comando.Parameters.Clear();
                        oDataAccess.Comando.Parameters.AddWithValue("@cdMonit", pnumeroMonitoracao);
                        oDataAccess.Comando.Parameters.AddWithValue("@cdEvento", pnumeroEvento);
                        // The operator code is stored as text, so for example 0 becomes "0".
                        oDataAccess.Comando.Parameters.AddWithValue("@cdop", pCdOp.ToString());
                        oDataAccess.Comando.Parameters.AddWithValue("@dtEvt", DateTime.Now);
                        // The position time is parsed with the current culture. A string this
                        // culture cannot read throws, and the catch logs it; an empty string
                        // stores NULL.
                        if (!String.IsNullOrEmpty(pdataPosicao))
                            oDataAccess.Comando.Parameters.AddWithValue("@dtPos", Convert.ToDateTime(pdataPosicao));
                        else
                            oDataAccess.Comando.Parameters.AddWithValue("@dtPos", DBNull.Value);
                        // Target code, target type, message id and trip each become NULL when zero
                        // or less, and dsDados when null or empty.
                        if (pCdAlvo > 0)
                            oDataAccess.Comando.Parameters.AddWithValue("@cdalvo", pCdAlvo);
                        else
                            oDataAccess.Comando.Parameters.AddWithValue("@cdalvo", DBNull.Value);
                        if (pCdTpAlvo > 0)
                            oDataAccess.Comando.Parameters.AddWithValue("@cdtpalvo", pCdTpAlvo);
                        else
                            oDataAccess.Comando.Parameters.AddWithValue("@cdtpalvo", DBNull.Value);
                        if (pcodigoMensagem > 0)
                            oDataAccess.Comando.Parameters.AddWithValue("@cdMsg", pcodigoMensagem);
                        else
                            oDataAccess.Comando.Parameters.AddWithValue("@cdMsg", DBNull.Value);
                        if (!String.IsNullOrEmpty(pDsDados))
                            oDataAccess.Comando.Parameters.AddWithValue("@dsDados", pDsDados);
                        else
                            oDataAccess.Comando.Parameters.AddWithValue("@dsDados", DBNull.Value);
                        if (pnumeroViagem > 0)
                            oDataAccess.Comando.Parameters.AddWithValue("@cdViag", pnumeroViagem);
                        else
                            oDataAccess.Comando.Parameters.AddWithValue("@cdViag", DBNull.Value);
                        // dtEvt comes from the application clock while dtPos comes from the
                        // caller, so the two can differ.
                        registrou = oDataAccess.executaSQL("insert into MonitEvento (cdMonit, cdEvento, cdViag, cdMsg, dtEvt, dtPos, dsDados, cdop, cdtpalvo, cdalvo)\r\n"
                                                         + "\t\t\t\t\t\t\t     values(@cdMonit, @cdEvento, @cdViag, @cdMsg, @dtEvt, @dtPos, @dsDados, @cdop, @cdtpalvo, @cdalvo)", 1);
                        oDataAccess.FechaConexao();
                    }
                }
            }
            catch (Exception oErro)
            {
                // Logged under the shared Funcao.codigoEmpRastreamento, since this method receives
                // no company code, with every input joined into the description.
                LogDecorrencias(true, Funcao.codigoEmpRastreamento, "Grava Monit Evento", "Ao Gravar o Evnto relacionado a Macro|Monit:"
                         + pnumeroMonitoracao + "|Evt:" + pnumeroEvento + "|Viag:" + pnumeroViagem + "|cdMsg:" + pcodigoMensagem
                         + "|Alvo:" + pCdAlvo + "|Dados:" + pDsDados + "|DtPos:" + pdataPosicao
                         , "Erro: " + oErro.Message, "Informar equipe Integração.");
            }
            // Reports only whether the MonitEvento insert succeeded.
            return registrou;
        }
        /// <summary>
        /// instancia a classe BDTransction
        /// Grava ou atualiza o complemento da viagem
        /// </summary>
        /// <param name="pcodigoViagem">codigo da viagem</param>
        /// <param name="paramentroAtualizado">parametro para o sistema processar temperatura</param>
        /// <returns></returns>
        public static Boolean AtualizaComplementoDaViagem(int pcodigoViagem, int paramentroAtualizado)
        {
            // Returns false when the connection cannot be opened.
            var registrou = false;
            var oDataAccess = new BDTransaction();
            // There is no try/catch here, so a database exception reaches the caller instead of
            // being logged.
            if (oDataAccess.AbreConexao())
            {
                oDataAccess.Comando.Parameters.Clear();
                oDataAccess.Comando.Parameters.AddWithValue("@cdViag", pcodigoViagem);
                oDataAccess.Comando.Parameters.AddWithValue("@param", paramentroAtualizado);
                // Sets the FLPROCTEMP flag for every VIAGEMCOMPL row of the trip; with no matching
                // row, what is returned depends on executaSQL's handling of zero affected rows.
                registrou = oDataAccess.executaSQL(" UPDATE VIAGEMCOMPL SET FLPROCTEMP = @param  WHERE cdViag = @cdViag", 1);
                oDataAccess.FechaConexao();
            }
            // Reports executaSQL's result for the UPDATE.
            return registrou;
        }
        /// <summary>
        /// instancia a classe Bdtransaction
        /// insert na tabela monithist
        /// </summary>
        /// <param name="pcodigoMonitoracao">Numero que identifica monitoracao no sistema</param>
        /// <param name="pdescricaoHistorico">descrição do historio</param>
        /// <param name="ptipoHistorico">tipo da descrição</param>
        /// <returns></returns>
        public static bool HistoricoMonitoracao(int pcodigoMonitoracao, string pdescricaoHistorico, int ptipoHistorico)
        {
            // Stays false when the monitoring code is not positive or the connection fails.
            var registrou = false;
            // A monitoring code of zero or less skips the database entirely.
            if (pcodigoMonitoracao > 0)
            {
                var oDataAccess = new BDTransaction();
                if (oDataAccess.AbreConexao())
                {
                    oDataAccess.Comando.Parameters.Clear();
                    oDataAccess.Comando.Parameters.AddWithValue("@cdMonit", pcodigoMonitoracao);
                    oDataAccess.Comando.Parameters.AddWithValue("@flTipoHist", ptipoHistorico);
                    oDataAccess.Comando.Parameters.AddWithValue("@dsHist", pdescricaoHistorico);
                    // The operator is always the system user type, so history written here is
                    // never tied to a person.
                    oDataAccess.Comando.Parameters.AddWithValue("@cdOp", Maskara.TipoUsuario.Sistema);
                    // CDVIAG comes from a scalar subquery on Monitoracao for the same cdMonit; if
                    // no such row exists, the subquery gives NULL. DTHIST, DTALTER and DTINCL all
                    // use server time.
                    registrou = oDataAccess.executaSQL("Insert into MONITHIST(CDMONIT,DTHIST,FLTIPOHIST,DSHIST,CDVIAG,DTALTER,DTINCL,CDOP)\r\n"
                                                     + "\t\t\t     \t\t\t\t\tvalues(@cdMonit,GetDate(),@flTipoHist,@dsHist,(select cdViag from Monitoracao (nolock) where cdMonit = @cdMonit),getdate(),getdate(),@cdOp)", 1);
                    oDataAccess.FechaConexao();
                }
            }
            // No try/catch: database errors reach the caller.
            return registrou;
        }
        /// <summary>
        ///  Instancia da classe BDTransaction
        ///  atualiza a situção dos comandos enviados para os rastreadores
        /// </summary>
        /// <param name="pcodigoEmpRastreamento"></param>
        /// <param name="pIdComandoVeiculo"></param>
        /// <param name="pstatusDoComando"></param>
        /// <param name="pcodigoDoErro"></param>
        /// <param name="pDataConfirmacao"></param>
        /// <param name="pidEnvio"></param>
        /// <returns></returns>
        public static bool SituacaoDoComando(int pcodigoEmpRastreamento, int pIdComandoVeiculo
                                            , int pstatusDoComando, int pcodigoDoErro, DateTime pDataConfirmacao, int pidEnvio)
        {
            // Stays false on connection failure or a caught exception.
            Boolean registrou = false;
            try
            {
                // Created inside the try, so a failure while creating the data access object is
                // also logged.
                BDTransaction oDataAccess = new BDTransaction();
                if (oDataAccess.AbreConexao())
                {
                    // Company, command id, new situation and error code are bound for both UPDATE
                    // branches below.
                    oDataAccess.Comando.Parameters.Clear();
                    oDataAccess.Comando.Parameters.AddWithValue("@cdCmdVeic", pIdComandoVeiculo);
                    oDataAccess.Comando.Parameters.AddWithValue("@cdEmprastrea", pcodigoEmpRastreamento);
                    oDataAccess.Comando.Parameters.AddWithValue("@flSituacao", pstatusDoComando);
                    oDataAccess.Comando.Parameters.AddWithValue("@cdErroEmpRastr", pcodigoDoErro);
                    // Awaiting confirmation stores the send id and leaves dtConf as it is; every
                    // other status stores the confirmation time and leaves idEnvio as it is, so
                    // pidEnvio is ignored then.
                    if (pstatusDoComando == Maskara.StatusComando.AguardConfimacao)
                    {
                        // Added only in this branch because only this statement uses @idEnvio.
                        oDataAccess.Comando.Parameters.AddWithValue("@idEnvio", pidEnvio);
                        registrou = oDataAccess.executaSQL(" UPDATE cmdveic set flSituacao\t    = @flSituacao,\r\n"
                                                         + "\t\t\t\t\t\t\t                                                cdErroEmpRastr\t= @cdErroEmpRastr,\r\n"
                                                         + "                                                                            idEnvio\t        = @idEnvio\r\n"
                                                         + "\t\t\t\t\t\t\t                            WHERE cdCmdVeic     = @cdCmdVeic\r\n"
                                                         + "                                                          and cdEmprastrea\t= @cdEmprastrea", 1);
                    }
                    else
                    {
                        // The confirmation time is sent as text formatted to the second, so the
                        // server converts it and any fraction of a second is dropped.
                        oDataAccess.Comando.Parameters.AddWithValue("@dtConf", pDataConfirmacao.ToString("yyyy-MM-dd HH:mm:ss"));

                        // Rows are matched by both the command id and the company, so a command id
                        // from another company is not updated.
                        registrou = oDataAccess.executaSQL(" UPDATE cmdveic set flsituacao\t    = @flSituacao,\r\n"
                                                         + "\t\t\t\t\t\t\t                                                cdErroEmpRastr\t= @cdErroEmpRastr,\r\n"
                                                         + "\t\t\t\t\t\t\t                                                dtConf\t\t    = @dtConf\t\t\t\t\t\t\t                                                \r\n"
                                                         + "\t\t\t\t\t\t\t                            WHERE cdCmdVeic     = @cdCmdVeic\r\n"
                                                         + "                                                          and cdEmprastrea\t= @cdEmprastrea", 1);
                    }



                    oDataAccess.FechaConexao();
                }
            }
            catch (Exception oErro)
            {
                // Logs and swallows the error, so the caller sees false.
                LogDecorrencias(true, pcodigoEmpRastreamento, "Atualia Situação do Comando", "Ao atualizar situação do comandos enviado", "Erro: " + oErro.Message, "Informar equipe Integração.");
            }
            // Reports the result of whichever UPDATE branch ran.
            return registrou;
        }
    }
}
