/*
 * Records alerts and alarms against the monitoring linked to a tracking company and tracker, and
 * stores the per-company resume point for each kind of data request. The alert methods look up the
 * monitoring, pass a chain of Consulta rule checks, insert an NCONF row, read back its identity in
 * the same batch, then link that row to the monitoring in MonitNConf and refresh the monitoring's
 * alert level. The alarm methods insert a MENSAGENS row under a key taken from Funcao.BuscaID,
 * stored as read or unread. AlertaMonitoracao calls AlarmeMonitoracao instead of inserting when
 * Consulta.MesmoTipoAlertaConvAlarme returns true for the same alert type. The database work in
 * each method opens its own BDTransaction inside a try block whose catch writes to LogDecorrencias
 * instead of rethrowing, so callers learn of failure only through a false result.
 * AtualizaUltimaSequenciaDaRequisicao maps company and request type to a ParamEmpRastrea column
 * and writes the value there.
 */
using System;
using System.Data.SqlClient;
using System.Linq;

namespace ClasseBiblioteca
{
    public static partial class Grava
    {

        /// <summary>
        /// Grava alerta de comando não enviado.
        /// </summary>
        /// <param name="pcodigoEmpRastrea">Empresa de rastreamento.</param>
        /// <param name="pcodigoRastreador">Rastreador.</param>
        /// <param name="pIdComandoVeiculo">Id do comando na base de dados.</param>
        /// <param name="ptipoNaoConformeidade">Tipo de Nao conformidade.</param>
        /// <param name="pNomeComando">Nome do comando.</param>
        /// <param name="pMotivo">Detalhes do comando com o motivo para não envio.</param>
        /// <param name="pDataComando">Data do comando.</param>
        /// <returns>Retorna se ouve a gravação ou nao.</returns>
        public static bool AlertaComandoNaoEnviadoBaixado(int pcodigoEmpRastrea, string pcodigoRastreador,
            int pIdComandoVeiculo, int ptipoNaoConformeidade, string pNomeComando, string pMotivo, DateTime pDataComando)
        {
            // Stays false unless every check passes, the identity read back is positive and the
            // MonitNConf insert has been issued; a failed check, a failed connection or an
            // exception all leave it false.
            bool lalertaGravado = false;
            try 
            {
                // First gate, checked per company and command id; when it returns false nothing is
                // read from or written to the database here.
                if (Consulta.PermiteAlertaCmdNaoEnviado(pcodigoEmpRastrea, pIdComandoVeiculo))
                {
                    // The stored text has three lines joined by "\n": command name, reason and
                    // date; the date uses DateTime.ToString(), so its format follows the current
                    // culture.
                    string lmensagemCompleta = "Comando não Enviado  \n Descrição: " + pNomeComando;
                    lmensagemCompleta += " \n  Motivo: " + pMotivo;
                    lmensagemCompleta += " \n  Data de Envio: " + pDataComando.ToString();

                    int lcodigoNConf = 0;

                    // The monitoring is found from company and tracker; everything below needs its
                    // codigoMonitoracao.
                    Consulta.dadosDaMonitoracao ldadosMonitoracao = Consulta.Monitoracao(pcodigoEmpRastrea, pcodigoRastreador);

                    // A code of zero or less means no monitoring was found, and the method returns
                    // false without writing anything.
                    if (ldadosMonitoracao.codigoMonitoracao > 0)
                    {
                        // The monitoring's rule must allow this nonconformity type, otherwise no
                        // alert is recorded.
                        if (Consulta.RegraPermiteGerarAlerta(ldadosMonitoracao.codigoMonitoracao, ptipoNaoConformeidade))
                        {
                            // The priority comes from the nonconformity type; it is saved in
                            // vlPrioridade, and zero or less stops the alert.
                            int lvlPrioridade = Consulta.PrioridadeDeCores(ptipoNaoConformeidade);
                            if (lvlPrioridade > 0)
                            {
                                BDTransaction lbd = new BDTransaction();
                                // If the connection cannot be opened the method returns false and
                                // logs nothing.
                                if (lbd.AbreConexao())
                                {
                                    // The same command object carries both inserts, so its
                                    // parameters are cleared before each statement is bound.
                                    lbd.Comando.Parameters.Clear();
                                    lbd.Comando.Parameters.AddWithValue("@cdTpNConf", ptipoNaoConformeidade);
                                    lbd.Comando.Parameters.AddWithValue("@mmNConf", lmensagemCompleta);
                                    lbd.Comando.Parameters.AddWithValue("@vlPrioridade", lvlPrioridade);

                                    // One batch inserts the NCONF row with flSituacao 10 and
                                    // operator codes 0, taking all dates from the server's
                                    // GetDate(), then selects @@IDENTITY so the reader returns the
                                    // new key as numCdNConf.
                                    SqlDataReader lsqlGrava = lbd.executaSQLDataReader(
                                        " Insert Into NCONF(cdTpNConf, dtNConf, mmNConf, CdOp, cdOpIncl, dtAlter, dtIncl, flSituacao, vlPrioridade) " +
                                        " values(@cdTpNConf, GetDate(), @mmNConf, 0, 0, GetDate(), GetDate(), 10, @vlPrioridade) SELECT @@IDENTITY AS numCdNConf "
                                        , 1);

                                    // A null reader skips both the link insert and the reader
                                    // close, and goes straight to closing the connection.
                                    if (lsqlGrava != null)
                                    {
                                        if (lsqlGrava.HasRows)
                                        {
                                            lsqlGrava.Read();
                                            // The identity column is read through its string form
                                            // and parsed; a parse failure throws into the catch
                                            // below and is logged.
                                            lcodigoNConf = int.Parse(lsqlGrava["numCdNConf"].ToString());

                                            if (lcodigoNConf > 0)
                                            {
                                                // The reader must be closed before the next command
                                                // runs on this connection, because an open
                                                // SqlDataReader keeps the connection busy.
                                                lsqlGrava.Close();

                                                lbd.Comando.Parameters.Clear();
                                                lbd.Comando.Parameters.AddWithValue("@cdMonit", ldadosMonitoracao.codigoMonitoracao);
                                                lbd.Comando.Parameters.AddWithValue("@cdNConf", lcodigoNConf);
                                                lbd.Comando.Parameters.AddWithValue("@cdTpNConf", ptipoNaoConformeidade);

                                                // Links the new NCONF key to the monitoring, with
                                                // flSituacao 10 to match the NCONF row.
                                                lbd.executaSQL(
                                                " INSERT into MonitNConf(cdNConf, cdMonit, CdOp, flSituacao, cdTpnConf)" +
                                                "									values(@cdNConf, @cdMonit, 0, 10, @cdTpNConf)"
                                                , 1);

                                                // The monitoring's alert level is recalculated only
                                                // after the link row has been issued, so it takes
                                                // the new alert into account.
                                                AtualizaNivelAlertaDaMonitoraco(ldadosMonitoracao.codigoMonitoracao);
                                                lalertaGravado = true;
                                            }
                                        }
                                        // Closes the reader on the paths that never reached the
                                        // earlier Close: no rows, or an identity of zero or less.
                                        if (lsqlGrava != null && !lsqlGrava.IsClosed)
                                            lsqlGrava.Close();
                                    }
                                    // Reached on every path that opened the connection without an
                                    // exception.
                                    lbd.FechaConexao();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The exception is logged with the company code and not rethrown, so the caller
                // only sees false.
                Grava.LogDecorrencias(true, pcodigoEmpRastrea, "Grava alerta comando não enviado", "Ao Gravar Alerta comando não enviado", "Erro: " + e.Message, "Informar equipe Integração.");
            }

            return lalertaGravado;
        }

        /// <summary>
        /// Records an alert of type pcodigoAlerta for the tracker's monitoring after a chain of
        /// rule checks, or records an alarm instead when a same-type alert has already been
        /// converted to one. It returns true only when both the NCONF insert and the MonitNConf
        /// link insert succeed. A false result does not by itself mean nothing was written, since
        /// an event, an alarm or a supervisor record can still be written on paths where no alert
        /// link is made.
        /// </summary>
        public static bool AlertaMonitoracao(int pcodigoEmpRastrea, string pcodigoRastreador,
            int pcodigoAlerta, string pdescricaoEvento, int pcodigoMonitoracaoSuper, DateTime pdataPosicao, int psituacaoAlerta)
        {
            // Set only when the MonitNConf insert reports success; every other path leaves it
            // false.
            bool alertaGravado = false;
            try {

                Consulta.dadosDaMonitoracao ldadosMonitoracao = Consulta.Monitoracao(pcodigoEmpRastrea, pcodigoRastreador);

                // Without a monitoring (code zero or less) every check and write below is skipped.
                if (ldadosMonitoracao.codigoMonitoracao > 0)
                {
                    // The contingency rule for this monitoring must list the alert type; false
                    // stops the method.
                    bool lpodeGerarAlerta = Consulta.AlertasDaRegraDeContigencia(ldadosMonitoracao.codigoMonitoracao, pcodigoAlerta);
                    if (lpodeGerarAlerta)
                    {
                        string placaCarreta = Consulta.PlacaDoVeiculo(pcodigoEmpRastrea, pcodigoRastreador);

                        // Alerts are not raised for a vehicle or trailer that Consulta reports as
                        // under maintenance for this alert type.
                        if (!Consulta.VeiculoEmManutencao(pcodigoEmpRastrea, pcodigoRastreador, pcodigoAlerta, ldadosMonitoracao.codigoCarreta))
                        {
                            if (Consulta.RegraPermiteGerarAlerta(ldadosMonitoracao.codigoMonitoracao, pcodigoAlerta))
                            {
                                lpodeGerarAlerta = true;

                                // The trip details give the client, the risk manager and the trip
                                // situation used by the next check.
                                Maskara.Viagem ldadosViagem = Consulta.DetalhesDaViagem(ldadosMonitoracao.codigoViagem);

                                // The alert is suppressed when the client's setting for this alert
                                // and the trip's own situation both equal
                                // TipoSituacaoViagem.AIniciar.
                                int lalertasDaViagem = Consulta.AlertasDaViagem(ldadosViagem.codigoCliente, ldadosViagem.codigoGerRiscoCli, pcodigoAlerta);
                                if (lalertasDaViagem == Maskara.TipoSituacaoViagem.AIniciar && ldadosViagem.situacao == Maskara.TipoSituacaoViagem.AIniciar)
                                    lpodeGerarAlerta = false;

                                if (lpodeGerarAlerta)
                                {
                                    // This inner try gives errors from the priority check onward
                                    // their own log text ("Ao Gravar Alerta NConf"), separate from
                                    // the outer catch that covers the earlier lookups.
                                    try {

                                        int lnivelAlerta = Consulta.PrioridadeDeCores(pcodigoAlerta);
                                        // A priority of zero or less means the alert type has no
                                        // priority, and nothing is recorded.
                                        if (lnivelAlerta > 0) {
                                            // Deduplication: if an alert of the same type is
                                            // already recorded for this monitoring, position date
                                            // and company, nothing is inserted and no alarm is
                                            // written.
                                            if (!Consulta.MesmoTipoAlertaGerado(ldadosMonitoracao.codigoMonitoracao, pcodigoAlerta, pdataPosicao, pcodigoEmpRastrea)) {

                                                // The alert type is mapped to an event code; the
                                                // company's technology event data for that code,
                                                // with TiposEvento.Padrao, is used only when the
                                                // method falls back to an alarm.
                                                int lcodigoEvento = Consulta.EventosDeAlerta(pcodigoAlerta);
                                                Consulta.dadosEventoTecnologia lEventoTec = Consulta.DadosDoEventoDaTecnologia(pcodigoEmpRastrea, lcodigoEvento.ToString(), Maskara.TiposEvento.Padrao);

                                                // When a same-type alert is already converted to an
                                                // alarm, the else branch calls AlarmeMonitoracao
                                                // with the event descriptions instead of inserting
                                                // NCONF rows; its result does not change this
                                                // method's return value.
                                                if (!Consulta.MesmoTipoAlertaConvAlarme(ldadosMonitoracao.codigoMonitoracao, pcodigoAlerta, pdataPosicao, pcodigoEmpRastrea)) {

                                                    BDTransaction lbd = new BDTransaction();
                                                    if (lbd.AbreConexao()) {

                                                        lbd.Comando.Parameters.Clear();
                                                        lbd.Comando.Parameters.AddWithValue("@cdTpNConf", pcodigoAlerta);
                                                        lbd.Comando.Parameters.AddWithValue("@mmNConf", pdescricaoEvento);
                                                        lbd.Comando.Parameters.AddWithValue("@vlPrioridade", lnivelAlerta);
                                                        // Unlike the command alert, which always uses 10,
                                                        // the situation comes from the caller and is written
                                                        // to both NCONF and MonitNConf.
                                                        lbd.Comando.Parameters.AddWithValue("@flSituacao", psituacaoAlerta);

                                                        // Same insert-then-select-identity batch as the
                                                        // command alert, returning the new key as
                                                        // numCdNConf.
                                                        SqlDataReader lsqlGrava = lbd.executaSQLDataReader(
                                                                " Insert Into NCONF(cdTpNConf, dtNConf, mmNConf, CdOp, cdOpIncl, dtAlter, dtIncl, flSituacao, vlPrioridade) " +
                                                                " values(@cdTpNConf, GetDate(), @mmNConf, 0, 0, GetDate(), GetDate(), @flSituacao, @vlPrioridade) SELECT @@IDENTITY AS numCdNConf", 1);

                                                        // Read() returning false, meaning no identity row,
                                                        // skips the link, the event and the alert-level
                                                        // update.
                                                        if (lsqlGrava.Read()) {
                                                            int codigoAlerta = int.Parse(lsqlGrava["numCdNConf"].ToString());
                                                            if (codigoAlerta > 0) {
                                                                // Closed before the command object is reused, since
                                                                // the open reader would keep the connection busy.
                                                                lsqlGrava.Close();

                                                                lbd.Comando.Parameters.Clear();
                                                                lbd.Comando.Parameters.AddWithValue("@cdMonit", ldadosMonitoracao.codigoMonitoracao);
                                                                lbd.Comando.Parameters.AddWithValue("@cdNConf", codigoAlerta);
                                                                lbd.Comando.Parameters.AddWithValue("@cdTpNConf", pcodigoAlerta);
                                                                lbd.Comando.Parameters.AddWithValue("@flSituacao", psituacaoAlerta);
                                                                // The position date is also stored on the link row
                                                                // as dtUltPos.
                                                                lbd.Comando.Parameters.AddWithValue("@dtUltPos", pdataPosicao);

                                                                // Success of this link insert is the only thing that
                                                                // sets the return value and triggers the alert-level
                                                                // recalculation.
                                                                if (lbd.executaSQL(
                                                                    " INSERT into MonitNConf(cdNConf, cdMonit, CdOp, flSituacao, cdTpnConf, dtUltPos)" +
                                                                    "									values(@cdNConf, @cdMonit, 0, @flSituacao, @cdTpNConf, @dtUltPos)"
                                                                    , 1)) {
                                                                    alertaGravado = true;
                                                                    AtualizaNivelAlertaDaMonitoraco(ldadosMonitoracao.codigoMonitoracao);
                                                                }

                                                                // An event is recorded as a system-user action
                                                                // against the new NCONF key whenever the alert type
                                                                // maps to a positive event code, whether or not the
                                                                // link insert succeeded.
                                                                if (lcodigoEvento > 0) {
                                                                    EventoMonitoracao(ldadosMonitoracao.codigoMonitoracao, ldadosMonitoracao.codigoViagem, lcodigoEvento, codigoAlerta, pdataPosicao.ToString(), "", 0, 0, Maskara.TipoUsuario.Sistema);
                                                                }
                                                            }
                                                        }

                                                        // The supervisor record, marked EmAndamento, is
                                                        // written whenever the connection opened and the
                                                        // company sends this alert type to supervisors, even
                                                        // if no NCONF row was created.
                                                        if (Consulta.EnviarParaSupervisor(pcodigoEmpRastrea, pcodigoAlerta))
                                                        {
                                                            MonitoracaoParaSupervisor(ldadosMonitoracao.codigoMonitoracao, ldadosMonitoracao.codigoViagem, pcodigoMonitoracaoSuper,
                                                                Maskara.SituacaoDoRegistroSupervisor.EmAndamento, pcodigoRastreador, pdescricaoEvento);
                                                        }

                                                        // Reached after the supervisor step unless an
                                                        // exception was thrown first.
                                                        lbd.FechaConexao();
                                                    }
                                                }
                                                else
                                                    AlarmeMonitoracao(pcodigoEmpRastrea, pcodigoRastreador, lcodigoEvento.ToString(), lEventoTec.descricaoEvento, lEventoTec.descricaoEventoOriginal, pdataPosicao);
                                            }
                                        }
                                    }
                                    catch (Exception eAlert) {
                                        // Logged with the company code; the method then returns
                                        // whatever alertaGravado holds.
                                        Grava.LogDecorrencias(true, pcodigoEmpRastrea, "Grava Alerta", "Ao Gravar Alerta NConf", "Erro: " + eAlert.Message, "Informar equipe Integração.");
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e) {
                // Catches failures in the monitoring, rule, maintenance and trip lookups and logs
                // them with their own text.
                Grava.LogDecorrencias(true, pcodigoEmpRastrea, "Grava Alerta", "Ao Gravar Alerta de Não Conformidades", "Erro: " + e.Message, "Informar equipe Integração.");
            }

            return alertaGravado;
        }

        /// <summary>
        /// Inserts one MENSAGENS row for the tracker's monitoring and returns executaSQL's result.
        /// A default pdataCriacao (DateTime's zero value) means no creation date was given and is
        /// replaced by the current time. The row is stored as already read when the monitoring's
        /// rule or the company's settings for the event ask for it. No monitoring, a failed
        /// connection or any exception in the insert gives false.
        /// </summary>
        public static bool AlarmeMonitoracao(int pcodigoEmpRastrea, string pcodigoRastreador, string pcodigoEvento,
            string pdescricaoEvento, string pdescricaoOriginalEvento, DateTime pdataPosicao, DateTime pdataCriacao = new DateTime())
        {
            bool gravou = false;
            bool enviarLeitura = false;

            // This lookup sits outside the try block, so an exception thrown by it reaches the
            // caller instead of being logged here.
            Consulta.dadosDaMonitoracao ldadosMonitoracao = Consulta.Monitoracao(pcodigoEmpRastrea, pcodigoRastreador);

            if (ldadosMonitoracao.codigoMonitoracao > 0)
            {
                try
                {
                    // The message key is taken from Funcao.BuscaID before the connection is
                    // opened, and is used as cdMsg.
                    int lcodigoMensagem = Funcao.BuscaID("cdMsg");
                    BDTransaction lbd = new BDTransaction();
                    if (lbd.AbreConexao())
                    {
                        lbd.Comando.Parameters.Clear();
                        lbd.Comando.Parameters.AddWithValue("@cdMsg", lcodigoMensagem);
                        lbd.Comando.Parameters.AddWithValue("@cdEmpRastrea", pcodigoEmpRastrea);
                        lbd.Comando.Parameters.AddWithValue("@cdEndRastr", pcodigoRastreador);
                        lbd.Comando.Parameters.AddWithValue("@cdMonit", ldadosMonitoracao.codigoMonitoracao);

                        // With no trip (code zero or less) @cdViag is bound to an empty string
                        // instead of a number.
                        if (ldadosMonitoracao.codigoViagem > 0)
                            lbd.Comando.Parameters.AddWithValue("@cdViag", ldadosMonitoracao.codigoViagem);
                        else
                            lbd.Comando.Parameters.AddWithValue("@cdViag", "");

                        // DateTime's default value marks an omitted argument, since a non-constant
                        // value such as DateTime.Now cannot be an optional parameter's default.
                        if (pdataCriacao == new DateTime())
                            pdataCriacao = DateTime.Now;

                        lbd.Comando.Parameters.AddWithValue("@dtCriacao", pdataCriacao);
                        // Inclusion and reception times are both set from the application clock at
                        // insert time, while dtPos keeps the tracker's position date.
                        lbd.Comando.Parameters.AddWithValue("@dtIncl", DateTime.Now);
                        lbd.Comando.Parameters.AddWithValue("@dtPos", pdataPosicao);
                        lbd.Comando.Parameters.AddWithValue("@dtReceb", DateTime.Now);
                        lbd.Comando.Parameters.AddWithValue("@dsMsg", pdescricaoEvento);
                        lbd.Comando.Parameters.AddWithValue("@dsMsgOrig", pdescricaoOriginalEvento);
                        // Operator, ignition and message-type codes are fixed strings for every
                        // alarm written here.
                        lbd.Comando.Parameters.AddWithValue("@cdOp", "0");
                        lbd.Comando.Parameters.AddWithValue("@TpPos", "2");
                        lbd.Comando.Parameters.AddWithValue("@FlIgnicao", "2");
                        lbd.Comando.Parameters.AddWithValue("@flTpMsg", "2");

                        // The alarm is stored as read if the monitoring's rule for 'A' allows it;
                        // otherwise the company's setting for this event code decides. Either one
                        // being true sets dtLeitura to now, and when both are false dtLeitura is
                        // NULL, so the row stays unread.
                        enviarLeitura = Consulta.RegraPermiteGerarAlarme(ldadosMonitoracao.codigoMonitoracao, 'A');
                        if (!enviarLeitura)
                            enviarLeitura = Consulta.GerarAlarmeBaixado(pcodigoEmpRastrea, pcodigoEvento);
                        
                            // Verificar se deve fazer icone de leitura;
                        if (enviarLeitura)
                            lbd.Comando.Parameters.AddWithValue("@dtLeitura", DateTime.Now);
                        else
                            lbd.Comando.Parameters.AddWithValue("@dtLeitura", System.DBNull.Value);
                            

                            // executaSQL's boolean result is passed straight back as the method's
                            // return value.
                            gravou = lbd.executaSQL("Insert Into MENSAGENS(cdMsg, dtCriacao, dtReceb, flTipoMsg, cdMonit, dtPos, cdViag, dtIncl, cdOp,"
                                            + "										cdEmpRastrea, cdEndRastr, FlIgnicao, dsMsg, dsMsgOrig, dtLeitura )"
                                            + "										values(@cdMsg, @dtCriacao, @dtReceb, @flTpMsg, @cdMonit, @dtPos, @cdViag, @dtIncl, @cdOp,"
                                            + "										@cdEmpRastrea, @cdEndRastr, @FlIgnicao, @dsMsg, @dsMsgOrig, @dtLeitura)"
                                        , 1);
                        
                        // Skipped if executaSQL throws, since control moves to the catch.
                        lbd.FechaConexao();
                    }
                }
                catch (Exception e)
                {
                    // Errors whose message contains "duplicate key" are not logged, so repeating
                    // an insert that hits a unique key stays silent; the method still returns
                    // false.
                    if (!e.Message.Contains("duplicate key"))
                    {
                        // Other errors are logged with the monitoring, tracker and event
                        // description to help identify the failed row.
                        string ldetalhes = "Detalhes | Monitoração: " + ldadosMonitoracao.codigoMonitoracao + " | Rastreador: " + pcodigoRastreador + " | DsEvento: " + pdescricaoEvento;
                        Grava.LogDecorrencias(true, pcodigoEmpRastrea, "Grava Alarme", "Ao Gravar Alarme de Monitoração - " + ldetalhes, "Erro: " + e.Message, "Informar equipe Integração.");
                    }
                }
            }

            return gravou;
        }


        /// <summary>
        /// Writes the same MENSAGENS row as AlarmeMonitoracao, but without any rule check:
        /// dtLeitura is always now, so the alarm is always stored as read, and the creation date is
        /// the position date instead of a caller value or the current time. Returns executaSQL's
        /// result, or false when there is no monitoring, the connection fails or an exception is
        /// caught.
        /// </summary>
        public static bool AlarmeMonitoracaoBaixado(int pcodigoEmpRastrea, string pcodigoRastreador, int pcodigoEvento, string pdescricaoEvento, string pdescricaoOriginalEvento, DateTime pdataPosicao)
        {
            bool lGravou = false;

            // As in AlarmeMonitoracao, this lookup is outside the try, so its exceptions reach the
            // caller.
            Consulta.dadosDaMonitoracao ldadosMonitoracao = Consulta.Monitoracao(pcodigoEmpRastrea, pcodigoRastreador);
            if (ldadosMonitoracao.codigoMonitoracao > 0)
            {
                try
                {
                    BDTransaction lbd = new BDTransaction();
                    if (lbd.AbreConexao())
                    {
                        // Here the key is taken from BuscaID only after the connection has opened,
                        // so it is not requested when opening fails.
                        int lcodigoMensagem = Funcao.BuscaID("cdMsg");
                        lbd.Comando.Parameters.Clear();
                        lbd.Comando.Parameters.AddWithValue("@cdMsg", lcodigoMensagem);
                        lbd.Comando.Parameters.AddWithValue("@cdEmpRastrea", pcodigoEmpRastrea);
                        lbd.Comando.Parameters.AddWithValue("@cdEndRastr", pcodigoRastreador);
                        lbd.Comando.Parameters.AddWithValue("@cdMonit", ldadosMonitoracao.codigoMonitoracao);

                        if (ldadosMonitoracao.codigoViagem > 0)
                            lbd.Comando.Parameters.AddWithValue("@cdViag", ldadosMonitoracao.codigoViagem);
                        else
                            lbd.Comando.Parameters.AddWithValue("@cdViag", "");

                        // Creation and position dates are the same value for these alarms.
                        lbd.Comando.Parameters.AddWithValue("@dtCriacao", pdataPosicao);
                        lbd.Comando.Parameters.AddWithValue("@dtIncl", DateTime.Now);
                        lbd.Comando.Parameters.AddWithValue("@dtPos", pdataPosicao);
                        lbd.Comando.Parameters.AddWithValue("@dtReceb", DateTime.Now);
                        lbd.Comando.Parameters.AddWithValue("@dsMsg", pdescricaoEvento);
                        lbd.Comando.Parameters.AddWithValue("@dsMsgOrig", pdescricaoOriginalEvento);
                        lbd.Comando.Parameters.AddWithValue("@cdOp", "0");
                        lbd.Comando.Parameters.AddWithValue("@TpPos", "2");
                        lbd.Comando.Parameters.AddWithValue("@FlIgnicao", "2");
                        lbd.Comando.Parameters.AddWithValue("@flTpMsg", "2");
                        // A fixed read time means the alarm never appears as unread.
                        lbd.Comando.Parameters.AddWithValue("@dtLeitura", DateTime.Now);

                        // The insert's boolean result becomes the method's return value.
                        lGravou = lbd.executaSQL(
                            " Insert Into MENSAGENS(cdMsg, dtCriacao, dtReceb, flTipoMsg, cdMonit, dtPos, cdViag, dtIncl, cdOp,"
                            + "									       cdEmpRastrea, cdEndRastr, FlIgnicao, dsMsg, dsMsgOrig, dtLeitura )"
                            + "									    values(@cdMsg, @dtCriacao, @dtReceb, @flTpMsg, @cdMonit, @dtPos, @cdViag, @dtIncl, @cdOp,"
                            + "											@cdEmpRastrea, @cdEndRastr, @FlIgnicao, @dsMsg, @dsMsgOrig, @dtLeitura)"
                        , 1);
                        lbd.FechaConexao();
                    }
                }
                catch (Exception e)
                {
                    // As in AlarmeMonitoracao, "duplicate key" errors are silenced and any other
                    // error is logged; the result stays false.
                    if (!e.Message.Contains("duplicate key"))
                    {
                        Grava.LogDecorrencias(true, pcodigoEmpRastrea, "Grava Alarme Baixado", "Ao Gravar Alarme de Monitoração Baixado", "Erro: " + e.Message, "Informar equipe Integração.");
                    }
                }
            }

            return lGravou;
        }
        /// <summary>
        /// Método para atualizar as informações das ultimas requisição tabela ParamEmpRastrea.
        /// </summary>
        public static void AtualizaUltimaSequenciaDaRequisicao(int pcodigoEmpresaRastreamento, string ptipoRequisicao, string pvalorSequencial, int pcodigoParamEmpRastrea = 0)
        {
            // Both stay empty when the company code or request type has no mapping; the guard
            // before the update then skips the write.
            string lnomeColunaSequencial = string.Empty;
            string lvalor = string.Empty;

            try
            {
                // The company code selects, for each request type, which ParamEmpRastrea column
                // holds the resume point and whether the value is a timestamp (DTULT columns),
                // rewritten as "yyyy-MM-dd HH:mm:ss", or a sequence code (CDULT columns) stored as
                // given. Company codes with no case here write nothing.
                switch (pcodigoEmpresaRastreamento)
                {
                    // In this group every mapped column is a DTULT date column.
                    case (int)Maskara.CodigosRastreamento.RASTREAMENTO_RND:
                    case (int)Maskara.CodigosRastreamento.EBS:
                    case (int)Maskara.CodigosRastreamento.EBS_2_WAY:
                    case (int)Maskara.CodigosRastreamento.SASCAR:
                    case (int)Maskara.CodigosRastreamento.INTERVIAS_AMERICANA:
                    case (int)Maskara.CodigosRastreamento.CMO_SEG:
                        {
                            if (ptipoRequisicao == Maskara.TipoRequisicao.POSICAO.ToString())
                                lnomeColunaSequencial = Maskara.ParametrosRequisicao.DTULTPOS.ToString();
                            else
                                if (ptipoRequisicao == Maskara.TipoRequisicao.EVENTOS.ToString())
                                lnomeColunaSequencial = Maskara.ParametrosRequisicao.DTULTEVENTO.ToString();
                            else
                                    if (ptipoRequisicao == Maskara.TipoRequisicao.MSG.ToString())
                                lnomeColunaSequencial = Maskara.ParametrosRequisicao.DTULTMSG.ToString();
                            else
                                        if (ptipoRequisicao == Maskara.TipoRequisicao.MACROS.ToString())
                                lnomeColunaSequencial = Maskara.ParametrosRequisicao.DTULTMACRO.ToString();
                            else
                                            if (ptipoRequisicao == Maskara.TipoRequisicao.ACESSORIOS_VEICULO.ToString())
                                lnomeColunaSequencial = Maskara.ParametrosRequisicao.DTULTATUALIZAACESS.ToString();
                            else
                                                if (ptipoRequisicao == Maskara.TipoRequisicao.LAYOUTS_MACRO.ToString())
                                lnomeColunaSequencial = Maskara.ParametrosRequisicao.DTULTATUALIZALAYMACRO.ToString();

                            // The conversion runs even when no request type matched, so a value
                            // that cannot be parsed throws, and the catch logs it with an empty
                            // column name. Parsing uses the current culture.
                            lvalor = System.Convert.ToDateTime(pvalorSequencial).ToString("yyyy-MM-dd HH:mm:ss");

                            break;
                        }

                    // In this group, which also covers code 37206, every mapped column is a CDULT
                    // code column and the value is stored as given.
                    case (int)Maskara.CodigosRastreamento.OMNILINK:
                    case (int)Maskara.CodigosRastreamento.GLOBALSAT_SOLO:
                    case (int)Maskara.CodigosRastreamento.A_BROADCASTING:
                    case (int)Maskara.CodigosRastreamento.MAESTRO:
                    case (int)Maskara.CodigosRastreamento.LINCE_FULL:
                    case 37206:
                        {
                            if (ptipoRequisicao == Maskara.TipoRequisicao.POSICAO.ToString())
                                lnomeColunaSequencial = Maskara.ParametrosRequisicao.CDULTPOS.ToString();
                            else
                                if (ptipoRequisicao == Maskara.TipoRequisicao.MSG.ToString())
                                lnomeColunaSequencial = Maskara.ParametrosRequisicao.CDULTMSG.ToString();
                            else
                                    if (ptipoRequisicao == Maskara.TipoRequisicao.MACROS.ToString())
                                lnomeColunaSequencial = Maskara.ParametrosRequisicao.CDULTMACRO.ToString();
                            else
                                        if (ptipoRequisicao == Maskara.TipoRequisicao.EVENTOS.ToString())
                                lnomeColunaSequencial = Maskara.ParametrosRequisicao.CDULTEVENTO.ToString();
                            else
                                            if (ptipoRequisicao == Maskara.TipoRequisicao.TEMPERATURA.ToString())
                                lnomeColunaSequencial = Maskara.ParametrosRequisicao.CDULTTEMP.ToString();
                            else
                                if (ptipoRequisicao == Maskara.TipoRequisicao.STATUS_COMANDOS.ToString())
                                    lnomeColunaSequencial = Maskara.ParametrosRequisicao.CDULTSTATUSCMD.ToString();
                                else
                                if (ptipoRequisicao == Maskara.TipoRequisicao.GLOBAL.ToString())
                                    lnomeColunaSequencial = Maskara.ParametrosRequisicao.CDULTDADOS.ToString();
                                else
                                    if (ptipoRequisicao == Maskara.TipoRequisicao.IMPORTACAO.ToString())
                                        lnomeColunaSequencial = Maskara.ParametrosRequisicao.CDULTIMPORT.ToString();

                            // Stored as given, with no format check.
                            lvalor = pvalorSequencial;

                            break;
                        }
                    // Only position and events are mapped; position uses CDULTIDROTA, not
                    // CDULTPOS.
                    case (int)Maskara.CodigosRastreamento.GERENCIA_DE_RISCO:
                        {
                            if (ptipoRequisicao == Maskara.TipoRequisicao.POSICAO.ToString())
                                lnomeColunaSequencial = Maskara.ParametrosRequisicao.CDULTIDROTA.ToString();
                            else
                                if (ptipoRequisicao == Maskara.TipoRequisicao.EVENTOS.ToString())
                                lnomeColunaSequencial = Maskara.ParametrosRequisicao.CDULTEVENTO.ToString();

                            lvalor = pvalorSequencial;

                            break;
                        }
                    // This company mixes both kinds: position and vehicle use date columns and are
                    // reformatted, other types keep the raw value, and LAYOUTS_MACRO is stored in
                    // CDULTIMPORT.
                    case (int)Maskara.CodigosRastreamento.WIZCOM:
                        {
                            if (ptipoRequisicao == Maskara.TipoRequisicao.POSICAO.ToString())
                            {
                                lnomeColunaSequencial = Maskara.ParametrosRequisicao.DTULTPOS.ToString();
                                lvalor = System.Convert.ToDateTime(pvalorSequencial).ToString("yyyy-MM-dd HH:mm:ss");
                            }
                            else if (ptipoRequisicao == Maskara.TipoRequisicao.MSG.ToString())
                            {
                                lnomeColunaSequencial = Maskara.ParametrosRequisicao.CDULTMSG.ToString();
                                lvalor = pvalorSequencial;
                            }
                            else if (ptipoRequisicao == Maskara.TipoRequisicao.MACROS.ToString())
                            {
                                lnomeColunaSequencial = Maskara.ParametrosRequisicao.CDULTMACRO.ToString();
                                lvalor = pvalorSequencial;
                            }
                            else if (ptipoRequisicao == Maskara.TipoRequisicao.EVENTOS.ToString())
                            {
                                lnomeColunaSequencial = Maskara.ParametrosRequisicao.CDULTEVENTO.ToString();
                                lvalor = pvalorSequencial;
                            }
                            else if (ptipoRequisicao == Maskara.TipoRequisicao.TEMPERATURA.ToString())
                            {
                                lnomeColunaSequencial = Maskara.ParametrosRequisicao.CDULTTEMP.ToString();
                                lvalor = pvalorSequencial;
                            }
                            else if (ptipoRequisicao == Maskara.TipoRequisicao.LAYOUTS_MACRO.ToString())
                            {
                                lnomeColunaSequencial = Maskara.ParametrosRequisicao.CDULTIMPORT.ToString();
                                lvalor = pvalorSequencial;
                            }
                            else if (ptipoRequisicao == Maskara.TipoRequisicao.VEICULO.ToString())
                            {
                                lnomeColunaSequencial = Maskara.ParametrosRequisicao.DTULTATUALIZAACESS.ToString();
                                lvalor = System.Convert.ToDateTime(pvalorSequencial).ToString("yyyy-MM-dd HH:mm:ss");
                            }

                            break;
                        }
                    // Position, messages and macros map to code columns, while events map to
                    // DTULTEVENTO.
                    case (int)Maskara.CodigosRastreamento.AUTOTRAC_SOLARIS_CARGAS:
                        {
                            if (ptipoRequisicao == Maskara.TipoRequisicao.POSICAO.ToString())
                                lnomeColunaSequencial = Maskara.ParametrosRequisicao.CDULTPOS.ToString();
                            else
                                if (ptipoRequisicao == Maskara.TipoRequisicao.MSG.ToString())
                                lnomeColunaSequencial = Maskara.ParametrosRequisicao.CDULTMSG.ToString();
                            else
                                if (ptipoRequisicao == Maskara.TipoRequisicao.MACROS.ToString())
                                lnomeColunaSequencial = Maskara.ParametrosRequisicao.CDULTMACRO.ToString();
                            else
                                if (ptipoRequisicao == Maskara.TipoRequisicao.EVENTOS.ToString())
                                lnomeColunaSequencial = Maskara.ParametrosRequisicao.DTULTEVENTO.ToString();

                            // The format follows the chosen column's name: POSICAO gives
                            // "CDULTPOS", so the value is stored as given, while EVENTOS gives
                            // "DTULTEVENTO", so the value is parsed and rewritten as "yyyy-MM-dd
                            // HH:mm:ss".
                            if (lnomeColunaSequencial.Contains("DTULT"))
                                lvalor = System.Convert.ToDateTime(pvalorSequencial).ToString("yyyy-MM-dd HH:mm:ss");
                            else
                                lvalor = pvalorSequencial;
                            break;
                        }

                    // All three mapped columns are CDULT, so the DTULT test below never converts
                    // the value for this company.
                    case (int)Maskara.CodigosRastreamento.NSTECH:
                        {
                            
                            if (ptipoRequisicao == Maskara.TipoRequisicao.POSICAO.ToString())
                                lnomeColunaSequencial = Maskara.ParametrosRequisicao.CDULTPOS.ToString();
                            else
                                if (ptipoRequisicao == Maskara.TipoRequisicao.EVENTOS.ToString())
                                lnomeColunaSequencial = Maskara.ParametrosRequisicao.CDULTEVENTO.ToString();
                            else
                                    if (ptipoRequisicao == Maskara.TipoRequisicao.MSG.ToString())
                                lnomeColunaSequencial = Maskara.ParametrosRequisicao.CDULTMSG.ToString();

                            if (lnomeColunaSequencial.Contains("DTULT"))
                                lvalor = System.Convert.ToDateTime(pvalorSequencial).ToString("yyyy-MM-dd HH:mm:ss");
                            else
                                lvalor = pvalorSequencial;

                            break;
                        }

                    // Like the case above, except that events go to the DTULTEVENTO date column
                    // and are therefore reformatted.
                    case (int)Maskara.CodigosRastreamento.L_E_N_CARGAS:
                        {
                            
                            if (ptipoRequisicao == Maskara.TipoRequisicao.POSICAO.ToString())
                                lnomeColunaSequencial = Maskara.ParametrosRequisicao.CDULTPOS.ToString();
                            else
                                if (ptipoRequisicao == Maskara.TipoRequisicao.EVENTOS.ToString())
                                lnomeColunaSequencial = Maskara.ParametrosRequisicao.DTULTEVENTO.ToString();
                            else
                                    if (ptipoRequisicao == Maskara.TipoRequisicao.MSG.ToString())
                                lnomeColunaSequencial = Maskara.ParametrosRequisicao.CDULTMSG.ToString();

                            if (lnomeColunaSequencial.Contains("DTULT"))
                                lvalor = System.Convert.ToDateTime(pvalorSequencial).ToString("yyyy-MM-dd HH:mm:ss");
                            else
                                lvalor = pvalorSequencial;

                            break;
                        }
                    // Only position is mapped; for any other type the column stays empty and the
                    // DTULT test leaves the value as given, so nothing is written.
                    case (int)Maskara.CodigosRastreamento.DATATRACK_MAIX:
                        {

                            if (ptipoRequisicao == Maskara.TipoRequisicao.POSICAO.ToString())
                                lnomeColunaSequencial = Maskara.ParametrosRequisicao.DTULTPOS.ToString();

                            if (lnomeColunaSequencial.Contains("DTULT"))
                                lvalor = System.Convert.ToDateTime(pvalorSequencial).ToString("yyyy-MM-dd HH:mm:ss");
                            else
                                lvalor = pvalorSequencial;

                            break;
                        }
                    // Maps only position to DTULTPOS, following the same DTULT test as the case
                    // above.
                    case 3164462:
                        {
                            if (ptipoRequisicao == Maskara.TipoRequisicao.POSICAO.ToString())
                                lnomeColunaSequencial = Maskara.ParametrosRequisicao.DTULTPOS.ToString();

                            if (lnomeColunaSequencial.Contains("DTULT"))
                                lvalor = System.Convert.ToDateTime(pvalorSequencial).ToString("yyyy-MM-dd HH:mm:ss");
                            else
                                lvalor = pvalorSequencial;

                            break;
                        }
                    // Only the vehicle request is mapped; for any other type both column and value
                    // stay empty, so nothing is written.
                    case (int)Maskara.CodigosRastreamento.LOGICKS:
                        {
                            if (ptipoRequisicao == Maskara.TipoRequisicao.VEICULO.ToString())
                            {
                                lnomeColunaSequencial = Maskara.ParametrosRequisicao.DTULTATUALIZAACESS.ToString();
                                lvalor = System.Convert.ToDateTime(pvalorSequencial).ToString("yyyy-MM-dd HH:mm:ss");
                            }
                            break;
                        }

                    case (int)Maskara.CodigosRastreamento.MM_MOBILE:
                        {
                            // This company always uses DTULTPOS, whatever request type is passed.
                            lnomeColunaSequencial = Maskara.ParametrosRequisicao.DTULTPOS.ToString();
                            lvalor = System.Convert.ToDateTime(pvalorSequencial).ToString("yyyy-MM-dd HH:mm:ss");
                            lvalor = pvalorSequencial;
                            break;
                        }
                    // Position and macros store codes; the vehicle request stores a reformatted
                    // timestamp in DTULTATUALIZAACESS.
                    case (int)Maskara.CodigosRastreamento.SPOT_TRACE:
                        {
                            if (ptipoRequisicao == Maskara.TipoRequisicao.POSICAO.ToString())
                            {
                                lnomeColunaSequencial = Maskara.ParametrosRequisicao.CDULTPOS.ToString();
                                lvalor = pvalorSequencial;
                            }
                            else if (ptipoRequisicao == Maskara.TipoRequisicao.MACROS.ToString())
                            {
                                lnomeColunaSequencial = Maskara.ParametrosRequisicao.CDULTMACRO.ToString();
                                lvalor = pvalorSequencial;
                            }
                            else if (ptipoRequisicao == Maskara.TipoRequisicao.VEICULO.ToString())
                            {
                                lnomeColunaSequencial = Maskara.ParametrosRequisicao.DTULTATUALIZAACESS.ToString();
                                if (lnomeColunaSequencial.Contains("DTULT"))
                                    lvalor = System.Convert.ToDateTime(pvalorSequencial).ToString("yyyy-MM-dd HH:mm:ss");
                                else
                                    lvalor = pvalorSequencial;
                            }
                            break;
                        }
                    // Both mapped columns are dates, so the DTULT test always picks the timestamp
                    // format here.
                    case (int)Maskara.CodigosRastreamento.GERENCIADOR_DE_RISCO_AUTOTRAC:
                        {
                            if (ptipoRequisicao == Maskara.TipoRequisicao.POSICAO.ToString())
                            {
                                lnomeColunaSequencial = Maskara.ParametrosRequisicao.DTULTPOS.ToString();
                                if (lnomeColunaSequencial.Contains("DTULT"))
                                    lvalor = System.Convert.ToDateTime(pvalorSequencial).ToString("yyyy-MM-dd HH:mm:ss");
                                else
                                    lvalor = pvalorSequencial;
                            }
                            else if (ptipoRequisicao == Maskara.TipoRequisicao.EVENTOS.ToString())
                            {
                                lnomeColunaSequencial = Maskara.ParametrosRequisicao.DTULTEVENTO.ToString();
                                if (lnomeColunaSequencial.Contains("DTULT"))
                                    lvalor = System.Convert.ToDateTime(pvalorSequencial).ToString("yyyy-MM-dd HH:mm:ss");
                                else
                                    lvalor = pvalorSequencial;
                            }
                            break;
                        }
                }

                // The connection is opened only after mapping; if it fails, nothing is written and
                // nothing is logged.
                BDTransaction lbd = new BDTransaction();
                if(lbd.AbreConexao())
                {
                  
                    // An empty column or value means the pair was not mapped, or no value was
                    // supplied for a sequence column, so the stored resume point is left as it is.
                    if (!String.IsNullOrEmpty(lvalor) && !String.IsNullOrEmpty(lnomeColunaSequencial))
                    {
                        // A positive id limits the update to that ParamEmpRastrea row of the
                        // company; otherwise every row of the company gets the value. The column
                        // name in the SQL comes only from the ParametrosRequisicao names chosen
                        // above, while the value is bound as a parameter.
                        if (pcodigoParamEmpRastrea > 0)
                        {
                            lbd.Comando.Parameters.Clear();
                            lbd.Comando.Parameters.AddWithValue("@cdEmpRastrea", pcodigoEmpresaRastreamento);
                            lbd.Comando.Parameters.AddWithValue("@id", pcodigoParamEmpRastrea);
                            lbd.Comando.Parameters.AddWithValue("@param", lvalor);
                            // The company and the row id must both match; the value is passed as a
                            // string and converted by the server to the column's type.
                            lbd.executaSQL(
                                " UPDATE ParamEmpRastrea set " + lnomeColunaSequencial + " = @param" +
                                " WHERE cdEmpRastrea = @cdEmpRastrea and @id = id"
                            , 1);
                        }
                        else
                        {
                            lbd.Comando.Parameters.Clear();
                            lbd.Comando.Parameters.AddWithValue("@cdEmpRastrea", pcodigoEmpresaRastreamento);
                            lbd.Comando.Parameters.AddWithValue("@param", lvalor);

                            // Without a row id, the update covers every ParamEmpRastrea row for
                            // this company.
                            lbd.executaSQL(
                                " UPDATE ParamEmpRastrea set " + lnomeColunaSequencial + " = @param" +
                                " WHERE cdEmpRastrea = @cdEmpRastrea"
                            , 1);
                        }
                    }
                    // Closed whether or not an update ran, as long as no exception was thrown.
                    lbd.FechaConexao();
                }
            }
            catch (Exception e)
            {
                // The log names the column that was being updated; it is empty when the failure
                // happened before a column was chosen, such as a date that could not be parsed.
                Grava.LogDecorrencias(true, pcodigoEmpresaRastreamento, "Atuliza UltimoSeq Requisicao", "Realiza a update da ultima requisição do Param: " + lnomeColunaSequencial, "Erro: " + e.Message, "Informar equipe de Integração.");
            }

        }
    }
}
