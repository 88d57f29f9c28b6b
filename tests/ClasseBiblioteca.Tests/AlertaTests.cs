/*
 * Exercises the alert and alarm writers in Grava, the rule and lookup queries in Consulta and the
 * checks in Funcao against a shared database, with each fact seeding its own rows and then reading
 * tables back through Banco. The helpers build on each other: Monitoracao makes the client,
 * optional trip and monitoring row that the writers find by the tracker string "R" + n, while
 * TipoNConf, Comando and AlertaAbertoEFechado add the types, commands and MonitNConf rows the
 * rules read. Logs is sampled before and after a call to show that the call recorded no error.
 * Facts in the "Banco" collection run one after another under xUnit, not in parallel.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using ClasseBiblioteca;
using Xunit;

namespace ClasseBiblioteca.Tests
{
    /// <summary>
    /// Alertas, alarmes, suas regras, eventos da tecnologia e e-mail de não conformidade.
    /// Chaves próprias: 10000000-10999999 (monitoração, cliente, viagem e rastreador "R" + n de
    /// cada teste).
    /// </summary>
    [Collection("Banco")]
    public class AlertaTests
    {
        /// <summary>
        /// Tracking-company key used for the seeded monitoring, trip, command and event rows and
        /// passed to the writers; the tests of technology events and of the e-mail use their own
        /// company keys instead.
        /// </summary>
        const int Emp = 10000001;

        /// <summary>
        /// Fails the test with the SQL text as its message when Banco.Executa returns false, so a
        /// broken seed stops the test at that step rather than at a later, less clear assertion.
        /// </summary>
        static void Insere(string sql, params object[] valores) => Assert.True(Banco.Executa(sql, valores), sql);

        /// <summary>Cliente n, monitoração n do rastreador "R"+n e, se pedida, viagem n com o gerenciador de risco n.</summary>
        static void Monitoracao(int n, bool comViagem = false)
        {
            // The client key is n, so every rule keyed by client (block lists, flags, e-mail)
            // finds this row through the monitoring's cdCli.
            Insere("INSERT INTO Cliente (CdCli, FLNAOENVIASUPER) VALUES (@p0, 0)", n);
            // With a trip, the risk manager, trip and vehicle all take key n, and the trip uses
            // the same tracker and company as the monitoring; it starts with flSituacao 1, which
            // one test sets back to 0.
            if (comViagem)
            {
                Insere("INSERT INTO GerRiscoCli (cdGerRiscoCli) VALUES (@p0)", n);
                Insere("INSERT INTO Viagem (cdViag, cdmonitviag, CdCli, cdGerRiscoCli, cdEndRastr, cdVeic, cdEmpRastrea, flSituacao) VALUES (@p0, @p0, @p0, @p0, @p1, @p0, @p2, 1)", n, "R" + n, Emp);
            }
            // The (object) cast is needed because both branches of the conditional must share a
            // type with DBNull.Value; without a trip cdViag is null, which is what separates the
            // no-trip cases in the rule tests.
            Insere("INSERT INTO Monitoracao (cdMonit, CdEmpRastrea, CdEndRastr, flSituacao, cdCli, cdViag, flSupervisor) VALUES (@p0, @p1, @p2, 0, @p0, @p3, 0)",
                n, Emp, "R" + n, comViagem ? (object)n : DBNull.Value);
        }

        /// <summary>
        /// Inserts only when the type is absent, so fixed keys such as 37 and 908 can be seeded
        /// again on a later run without a duplicate-key error; an existing row keeps its old
        /// priority, and the result is not asserted.
        /// </summary>
        static void TipoNConf(int tipo, int prioridade) =>
            Banco.Executa("IF NOT EXISTS (SELECT 1 FROM TipoNConf WHERE cdTpNConf = @p0) INSERT INTO TipoNConf (cdTpNConf, vlPrioridade) VALUES (@p0, @p1)", tipo, prioridade);

        /// <summary>Comando do veículo (CMDVeic, chave identity) na monitoração; devolve o cdCmdVeic.</summary>
        static int Comando(int monit, int cdComando, int flTipoCmd) =>
            Convert.ToInt32(Banco.Valor("INSERT INTO CMDVeic (CdEmpRastrea, cdMonit, cdComando, flTipoCmd) VALUES (@p0, @p1, @p2, @p3) SELECT SCOPE_IDENTITY()", Emp, monit, cdComando, flTipoCmd));

        /// <summary>
        /// cdNConf is an identity (IDENT_CURRENT is used on NCONF below), so ordering by it returns
        /// the alerts in creation order and lets tests index rows by call order.
        /// </summary>
        static DataTable Alertas(int monit) =>
            Banco.Tabela("SELECT N.cdTpNConf, N.mmNConf, N.vlPrioridade, N.flSituacao FROM MonitNConf M INNER JOIN NCONF N ON N.cdNConf = M.cdNConf WHERE M.cdMonit = @p0 ORDER BY N.cdNConf", monit);

        /// <summary>Erros registrados até agora (Grava.LogDecorrencias).</summary>
        static int Logs() => Convert.ToInt32(Banco.Valor("SELECT COUNT(*) FROM LogIntegracao"));

        /// <summary>
        /// Returns the raw value, which may be DBNull, so callers convert it with Convert.ToInt32.
        /// </summary>
        static object Nivel(int monit) => Banco.Valor("SELECT vlNivelAlerta FROM Monitoracao WHERE cdMonit = @p0", monit);

        [Fact]
        public void AlertaMonitoracao_GravaAlertaSobeNivelEscalaSupervisorEDepoisViraAlarme()
        {
            // The current culture is per thread; setting it to invariant keeps any date or number
            // text produced during the test independent of the machine's culture.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            const int n = 10000100, tipo = 10000101, evento = 10000102;
            // A fixed position time lets the later call at the same dtPos match the stored
            // position exactly.
            var dtPos = new DateTime(2026, 1, 2, 3, 4, 5);
            Monitoracao(n);
            TipoNConf(tipo, 4);
            // Links the type to the event, so the first alert is expected to record this event in
            // MonitEvento.
            Insere("INSERT INTO EventoAlerta (cdTpNConf, cdEvento) VALUES (@p0, @p1)", tipo, evento);
            // Evento da tecnologia ligado ao alerta e com motivo de supervisor: escala a monitoração.
            Insere("INSERT INTO TipoMensagem (CdEmpRastrea, idMsg, TpMsg, dsMsg, dsMsgOrig, FlSituacao, cdAlerta, cdMotSuper) VALUES (@p0, @p1, 0, 'Painel', 'PAINEL', 1, @p2, 7)", Emp, evento.ToString(), tipo);
            // Baseline error count, compared at the end to show none of the three calls logged an
            // error.
            int logs = Logs();

            // First alert of the type: expected to write one NCONF with the text and the type's
            // priority 4, raise vlNivelAlerta to 4, record the event and, because the event row
            // has cdMotSuper 7, set flSupervisor to 1, store motive 7 and add a checkpoint.
            Assert.True(Grava.AlertaMonitoracao(Emp, "R" + n, tipo, "Painel violado", 7, dtPos, 0));

            DataTable alertas = Alertas(n);
            Assert.Single(alertas.Rows);
            Assert.Equal("Painel violado", alertas.Rows[0]["mmNConf"]);
            Assert.Equal(4, Convert.ToInt32(alertas.Rows[0]["vlPrioridade"]));
            Assert.Equal(4, Convert.ToInt32(Nivel(n)));
            Assert.Equal(evento, Convert.ToInt32(Banco.Valor("SELECT cdEvento FROM MonitEvento WHERE cdMonit = @p0", n)));
            Assert.Equal(1, Convert.ToInt32(Banco.Valor("SELECT flSupervisor FROM Monitoracao WHERE cdMonit = @p0", n)));
            Assert.Equal(7, Convert.ToInt32(Banco.Valor("SELECT flMotivoSuper FROM MonitHistSuper WHERE cdMonit = @p0", n)));
            Assert.Contains("Enviado ao SUPERVISOR", Banco.Valor("SELECT dsDesc FROM MonitCheckPoint WHERE cdMonit = @p0", n).ToString());

            // O mesmo tipo ainda aberto, noutra posição: vira alarme (mensagem), sem novo alerta.
            Assert.False(Grava.AlertaMonitoracao(Emp, "R" + n, tipo, "Painel violado", 7, dtPos.AddMinutes(1), 0));
            // Still a single alert; the second call instead leaves a row in Mensagens carrying the
            // event's dsMsg "Painel".
            Assert.Single(Alertas(n).Rows);
            Assert.Equal("Painel", Banco.Valor("SELECT dsMsg FROM Mensagens WHERE cdMonit = @p0", n));

            // Já gerado para a mesma posição, mesmo depois de fechado: nada mais é gravado.
            Banco.Executa("UPDATE MonitNConf SET flSituacao = 10 WHERE cdMonit = @p0", n);
            // Closing the alert with situation 10 does not stop MesmoTipoAlertaGerado from finding
            // it at the original position.
            Assert.True(Consulta.MesmoTipoAlertaGerado(n, tipo, dtPos, Emp));
            // Same position again: returns false, adds no alert and no message, so Mensagens keeps
            // only the row from the call one minute later.
            Assert.False(Grava.AlertaMonitoracao(Emp, "R" + n, tipo, "Painel violado", 7, dtPos, 0));
            Assert.Single(Alertas(n).Rows);
            Assert.Equal(1, Banco.Tabela("SELECT cdMsg FROM Mensagens WHERE cdMonit = @p0", n).Rows.Count);
            // None of the calls above added a LogIntegracao row.
            Assert.Equal(logs, Logs());
        }

        [Fact]
        public void AlertaMonitoracao_NaoGravaTipoBloqueadoViagemAIniciarNemSemMonitoracao()
        {
            const int n = 10000200, tipo = 10000201;
            Monitoracao(n);
            TipoNConf(tipo, 2);
            // Blocks this type for client n, whose monitoring has no trip, so the first call below
            // is refused.
            Insere("INSERT INTO NConfNgerarSemAe (cdCli, cdTpNConf) VALUES (@p0, @p1)", n, tipo);

            // Viagem ainda a iniciar e o cliente só quer o alerta com a viagem iniciada.
            Monitoracao(n + 10, true);
            // Sets the trip back to flSituacao 0, the not-started state this case needs.
            Banco.Executa("UPDATE Viagem SET flSituacao = 0 WHERE cdViag = @p0", n + 10);
            // Rule for client and risk manager n+10 with flViagIniciada 0; together with the
            // not-started trip, the second call is expected to be refused.
            Insere("INSERT INTO AlertasViolacaoCli (cdCli, cdGerRiscoCli, cdTpNConf, flViagIniciada) VALUES (@p0, @p0, @p1, 0)", n + 10, tipo);

            Assert.False(Grava.AlertaMonitoracao(Emp, "R" + n, tipo, "x", 0, DateTime.Now, 0));
            Assert.False(Grava.AlertaMonitoracao(Emp, "R" + (n + 10), tipo, "x", 0, DateTime.Now, 0));
            // No monitoring has tracker R10000299, so the third call has nothing to attach to and
            // returns false.
            Assert.False(Grava.AlertaMonitoracao(Emp, "R10000299", tipo, "x", 0, DateTime.Now, 0));
            Assert.Empty(Alertas(n).Rows);
            Assert.Empty(Alertas(n + 10).Rows);
        }

        [Fact]
        public void AlarmeMonitoracaoEBaixado_GravamMensagensLidasConformeRegra()
        {
            const int n = 10000300;
            var dtPos = new DateTime(2026, 2, 3, 4, 5, 6);
            Monitoracao(n);
            // Evento "10000302" da empresa gera alarme já baixado (lido).
            Insere("INSERT INTO TipoMensagem (CdEmpRastrea, idMsg, FlSituacao, flGeraBaixado) VALUES (@p0, '10000302', 1, 1)", Emp);

            // Event 10000301 has no TipoMensagem row, so its message is expected unread, with
            // dtLeitura null.
            Assert.True(Grava.AlarmeMonitoracao(Emp, "R" + n, "10000301", "Ignição", "IGN", dtPos));
            // Event 10000302 has flGeraBaixado 1 for this company, so its message is expected with
            // dtLeitura set.
            Assert.True(Grava.AlarmeMonitoracao(Emp, "R" + n, "10000302", "Porta", "PORTA", dtPos));
            // The Baixado variant takes an int event code and is expected to write a read message
            // whose dtCriacao equals the position time and whose dsMsgOrig is the text passed.
            Assert.True(Grava.AlarmeMonitoracaoBaixado(Emp, "R" + n, 10000303, "Baú", "BAU", dtPos));
            // Unknown tracker: both variants return false and write nothing, which keeps the count
            // below at three.
            Assert.False(Grava.AlarmeMonitoracao(Emp, "R10000399", "10000301", "x", "x", dtPos));
            Assert.False(Grava.AlarmeMonitoracaoBaixado(Emp, "R10000399", 10000303, "x", "x", dtPos));

            // Ordered by cdMsg so the rows line up with the three successful calls in order.
            DataTable msgs = Banco.Tabela("SELECT dsMsg, dsMsgOrig, dtLeitura, dtCriacao, dtPos FROM Mensagens WHERE cdMonit = @p0 ORDER BY cdMsg", n);
            Assert.Equal(3, msgs.Rows.Count);
            Assert.Equal(DBNull.Value, msgs.Rows[0]["dtLeitura"]);
            Assert.NotEqual(DBNull.Value, msgs.Rows[1]["dtLeitura"]);
            Assert.NotEqual(DBNull.Value, msgs.Rows[2]["dtLeitura"]);
            Assert.Equal(dtPos, Convert.ToDateTime(msgs.Rows[2]["dtCriacao"]));
            Assert.Equal("BAU", msgs.Rows[2]["dsMsgOrig"]);
        }

        [Fact]
        public void AlertasDeComando_GravamAlertaOuCheckPoint()
        {
            const int n = 10000400;
            Monitoracao(n);
            // 37 and 908 are the types passed to the command writers below; priority 3 applies
            // only if the rows did not exist yet.
            TipoNConf(37, 3);
            TipoNConf(908, 3);
            // Pendente: gera alerta; enviado: só checkpoint.
            int pendente = Comando(n, 1, 1), enviado = Comando(n, 1, 2);
            var data = new DateTime(2026, 3, 4, 5, 6, 7);

            // First alert for the pending command (flTipoCmd 1): written open, situation 0.
            Assert.True(Grava.AlertaComandoNaoEnviado(Emp, "R" + n, pendente, 908, "Bloqueio", "Sem sinal", data));
            // A second call for the same command and type returns false and adds no alert.
            Assert.False(Grava.AlertaComandoNaoEnviado(Emp, "R" + n, pendente, 908, "Bloqueio", "Sem sinal", data));
            // The command with flTipoCmd 2 gets no alert; only a checkpoint whose text carries the
            // motive, checked at the end.
            Assert.False(Grava.AlertaComandoNaoEnviado(Emp, "R" + n, enviado, 908, "Bloqueio", "Enviado", data));
            // Baixado variant for the pending command: expected as the second row, type 37 with
            // situation 10.
            Assert.True(Grava.AlertaComandoNaoEnviadoBaixado(Emp, "R" + n, pendente, 37, "Sirene", "Sem sinal", data));
            Assert.False(Grava.AlertaComandoNaoEnviadoBaixado(Emp, "R" + n, enviado, 37, "Sirene", "Enviado", data));
            // These two take only the command key and reach the monitoring through it; they are
            // expected to add the 37/0 and 301/10 rows, in that order.
            Assert.True(Grava.ComandoNaoEnviado(pendente, "Trava", "Sem sinal", data));
            Assert.True(Grava.VeiculoSemSensor(pendente, "Sensor", "Ausente", data));
            // Unknown command key: both return false and add no row.
            Assert.False(Grava.ComandoNaoEnviado(10000499, "Trava", "Comando inexistente", data));
            Assert.False(Grava.VeiculoSemSensor(10000499, "Sensor", "Comando inexistente", data));

            DataTable alertas = Alertas(n);
            Assert.Equal(4, alertas.Rows.Count);
            // Each entry is "type/situation", taken in cdNConf order.
            Assert.Equal(new[] { "908/0", "37/10", "37/0", "301/10" }, new[] { 0, 1, 2, 3 }.Select(i => alertas.Rows[i]["cdTpNConf"] + "/" + alertas.Rows[i]["flSituacao"]));
            Assert.Contains("Motivo: Sem sinal", alertas.Rows[0]["mmNConf"].ToString());
            // Level 3 matches the priority given to types 908 and 37 above.
            Assert.Equal(3, Convert.ToInt32(Nivel(n)));
            Assert.Contains("Motivo: Enviado", Banco.Valor("SELECT dsDesc FROM MonitCheckPoint WHERE cdMonit = @p0", n).ToString());
        }

        [Fact]
        public void AjustaNivelAlertaMonitoracao_SegueOsAlertasAbertos()
        {
            const int n = 10000500;
            Monitoracao(n);
            // Open alert (situation 0) with priority 5, inserted directly so that only the level
            // adjustment is tested, not the alert writer.
            Insere("INSERT INTO NCONF (cdTpNConf, dtNConf, mmNConf, CdOp, cdOpIncl, dtAlter, dtIncl, flSituacao, vlPrioridade) VALUES (10000501, GETDATE(), 'a', 0, 0, GETDATE(), GETDATE(), 0, 5)");
            // IDENT_CURRENT gives the last identity made in NCONF by any session, here the row
            // just inserted, and links the monitoring to it.
            Insere("INSERT INTO MonitNConf (cdNConf, cdMonit, CdOp, flSituacao, cdTpNConf) VALUES (IDENT_CURRENT('NCONF'), @p0, 0, 0, 10000501)", n);

            // With one open alert the level is expected to follow its priority, 5, and Erro to
            // stay 0.
            Funcao.ExecutaSP.AjustaNivelAlertaMonitoracao(n);
            Assert.Equal(5, Convert.ToInt32(Nivel(n)));
            Assert.Equal(0, Funcao.ExecutaSP.Erro);

            // Closing the alert leaves none open, so the level is expected to fall to 0.
            Banco.Executa("UPDATE MonitNConf SET flSituacao = 10 WHERE cdMonit = @p0", n);
            Funcao.ExecutaSP.AjustaNivelAlertaMonitoracao(n);
            Assert.Equal(0, Convert.ToInt32(Nivel(n)));

            // Erro is read after the call; for a monitoring that does not exist it is expected to
            // be 1.
            Funcao.ExecutaSP.AjustaNivelAlertaMonitoracao(10000599);
            Assert.Equal(1, Funcao.ExecutaSP.Erro);
        }

        [Fact]
        public void RegraDeAlerta_ComESemViagem()
        {
            const int semViag = 10000600, comViag = 10000610;
            Monitoracao(semViag);
            Monitoracao(comViag, true);
            // No-trip path: the client's NConfNgerarSemAe list holds 10000601.
            Insere("INSERT INTO NConfNgerarSemAe (cdCli, cdTpNConf) VALUES (@p0, 10000601)", semViag);
            // Trip path: the risk manager's two lists hold 10000611 (inside a "|"-separated list)
            // and 10000612.
            Banco.Executa("UPDATE GerRiscoCli SET dsNaoGerarAlertas = '1|10000611', dsNaoGerarAlertaARisco = '10000612' WHERE cdGerRiscoCli = @p0", comViag);

            // Each case is (monitoring, type, allowed): a type in either list of its path is
            // refused, and types in no list, 10000602 and 10000613, are allowed.
            var casos = new[] { (semViag, 10000601, false), (semViag, 10000602, true), (comViag, 10000611, false), (comViag, 10000612, false), (comViag, 10000613, true) };
            foreach (var (monit, tipo, permite) in casos)
            {
                Assert.Equal(permite, Consulta.RegraPermiteGerarAlerta(monit, tipo));
                // Consulta and Funcao are expected to agree on every case.
                Assert.Equal(permite, Funcao.VerificarConfigRegraAlerta(monit, tipo));
            }
        }

        [Fact]
        public void RegraDeAlarme_ComESemViagem()
        {
            const int semViag = 10000700, comViag = 10000710;
            Monitoracao(semViag);
            Monitoracao(comViag, true);
            // Without a trip the client's flags decide: alarms ('A') read automatically, macros
            // ('M') not.
            Banco.Executa("UPDATE Cliente SET flLerAutoAlarmesSemViag = 1, flLerAutoMacrosSemViag = 0 WHERE CdCli = @p0", semViag);
            // With a trip the risk manager's flags decide, set the opposite way so each path is
            // distinguishable.
            Banco.Executa("UPDATE GerRiscoCli SET flLerAutoAlarmes = 0, flLerAutoMacros = 1 WHERE cdGerRiscoCli = @p0", comViag);

            var casos = new[] { (semViag, 'A', true), (semViag, 'M', false), (comViag, 'A', false), (comViag, 'M', true) };
            foreach (var (monit, tipo, le) in casos)
            {
                Assert.Equal(le, Consulta.RegraPermiteGerarAlarme(monit, tipo));
                Assert.Equal(le, Funcao.VerificarConfigRegraAlarme(monit, tipo));
            }
            // Mais chamadas que o pool de conexões (100): cada uma devolve a sua conexão.
            for (int i = 0; i < 200; i++)
                Assert.True(Funcao.VerificarConfigRegraAlarme(semViag, 'A'));
        }

        [Fact]
        public void PrioridadeDeCores_DoTipoOuZero()
        {
            // Priority 6 applies only if type 10000801 did not exist before.
            TipoNConf(10000801, 6);
            int logs = Logs();
            Assert.Equal(6, Consulta.PrioridadeDeCores(10000801));
            // A type with no row returns 0, and the log count shows this is not recorded as an
            // error.
            Assert.Equal(0, Consulta.PrioridadeDeCores(10000899));
            Assert.Equal(logs, Logs());
        }

        [Fact]
        public void EventosDeAlerta_DoTipo()
        {
            Insere("INSERT INTO EventoAlerta (cdTpNConf, cdEvento) VALUES (10000811, 10000812)");
            // The event code linked to the type is returned as an int.
            Assert.Equal(10000812, Consulta.EventosDeAlerta(10000811));
        }

        /// <summary>Monitoração n com um alerta aberto (situação 6) do tipo n+1 na posição dtPos e um fechado (10) do tipo n+5.</summary>
        static void AlertaAbertoEFechado(int n, DateTime dtPos)
        {
            Monitoracao(n);
            // The open alert uses situation 6 and carries dtUltPos, the position
            // MesmoTipoAlertaGerado compares; cdNConf is set directly, with no NCONF row behind
            // it.
            Insere("INSERT INTO MonitNConf (cdNConf, cdMonit, CdOp, flSituacao, cdTpNConf, dtUltPos) VALUES (@p0, @p1, 0, 6, @p2, @p3)", n + 3, n, n + 1, dtPos);
            // The closed alert (situation 10) has no position.
            Insere("INSERT INTO MonitNConf (cdNConf, cdMonit, CdOp, flSituacao, cdTpNConf) VALUES (@p0, @p1, 0, 10, @p2)", n + 4, n, n + 5);
        }

        [Fact]
        public void ExisteAlertaPendente_SoDoTipoAberto()
        {
            const int n = 10000820;
            AlertaAbertoEFechado(n, DateTime.Now);
            int logs = Logs();
            // Type n+1 has an open alert; type n+5 only a closed one.
            Assert.True(Consulta.ExisteAlertaPendente(n, n + 1));
            Assert.False(Consulta.ExisteAlertaPendente(n, n + 5));
            Assert.Equal(logs, Logs());
        }

        [Fact]
        public void AlarmesPendente_SoDoTipoAberto()
        {
            const int n = 10000830;
            AlertaAbertoEFechado(n, DateTime.Now);
            int logs = Logs();
            // Same seed and expectations as ExisteAlertaPendente, applied to the alarm query.
            Assert.True(Consulta.AlarmesPendente(n, n + 1));
            Assert.False(Consulta.AlarmesPendente(n, n + 5));
            Assert.Equal(logs, Logs());
        }

        [Fact]
        public void MesmoTipoAlertaGerado_NaMesmaPosicao()
        {
            // Invariant culture, as in the first test, so the date passed does not depend on the
            // machine's culture.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            const int n = 10000840;
            var dtPos = new DateTime(2026, 4, 5, 6, 7, 8);
            AlertaAbertoEFechado(n, dtPos);
            int logs = Logs();
            // The match needs the exact position: one second later gives false.
            Assert.True(Consulta.MesmoTipoAlertaGerado(n, n + 1, dtPos, Emp));
            Assert.False(Consulta.MesmoTipoAlertaGerado(n, n + 1, dtPos.AddSeconds(1), Emp));
            // Posição com milissegundos.
            Insere("INSERT INTO MonitNConf (cdNConf, cdMonit, CdOp, flSituacao, cdTpNConf, dtUltPos) VALUES (@p0, @p1, 0, 6, @p2, @p3)", n + 6, n, n + 7, dtPos.AddMilliseconds(250));
            // Milliseconds must match as well: stored 250 ms, queried 250 ms is found, queried on
            // the whole second is not.
            Assert.True(Consulta.MesmoTipoAlertaGerado(n, n + 7, dtPos.AddMilliseconds(250), Emp));
            Assert.False(Consulta.MesmoTipoAlertaGerado(n, n + 7, dtPos, Emp));
            Assert.Equal(logs, Logs());
        }

        [Fact]
        public void MesmoTipoAlertaConvAlarme_SoDoTipoAberto()
        {
            const int n = 10000850;
            AlertaAbertoEFechado(n, DateTime.Now);
            int logs = Logs();
            // The time passed differs from the stored dtUltPos by the gap between the two
            // DateTime.Now calls, yet the open type is still expected to match and the closed one
            // not.
            Assert.True(Consulta.MesmoTipoAlertaConvAlarme(n, n + 1, DateTime.Now, Emp));
            Assert.False(Consulta.MesmoTipoAlertaConvAlarme(n, n + 5, DateTime.Now, Emp));
            Assert.Equal(logs, Logs());
        }

        [Fact]
        public void AlertasDaRegraDeContigencia_BloqueiaOsTiposDaMonitoracao()
        {
            const int n = 10000860;
            Monitoracao(n);
            // The first list has spaces and a trailing "|" around 10000806, and the second holds
            // 10000807 alone; both listed types are refused, while 5000, in neither list, is
            // allowed.
            Banco.Executa("UPDATE Monitoracao SET DSNAOGERARALERTAS = '5| 10000806 |', DSNAOGERARALERTASALVO = '10000807' WHERE cdMonit = @p0", n);
            int logs = Logs();
            Assert.False(Consulta.AlertasDaRegraDeContigencia(n, 10000806));
            Assert.False(Consulta.AlertasDaRegraDeContigencia(n, 10000807));
            Assert.True(Consulta.AlertasDaRegraDeContigencia(n, 5000));
            Assert.Equal(logs, Logs());
        }

        [Fact]
        public void AlertasDaViagem_DoGerenciadorDeRiscoOuDoCliente()
        {
            const int n = 10000870, tipo = 10000871;
            // Two rules for the same client and type: one for risk manager n with flViagIniciada
            // 1, and one with no risk manager and flViagIniciada 0.
            Insere("INSERT INTO AlertasViolacaoCli (cdCli, cdGerRiscoCli, cdTpNConf, flViagIniciada) VALUES (@p0, @p0, @p1, 1)", n, tipo);
            Insere("INSERT INTO AlertasViolacaoCli (cdCli, cdGerRiscoCli, cdTpNConf, flViagIniciada) VALUES (@p0, NULL, @p1, 0)", n, tipo);
            int logs = Logs();
            // Risk manager n matches its own rule and returns 1.
            Assert.Equal(1, Consulta.AlertasDaViagem(n, n, tipo));
            // An unknown risk manager returns 0, the value of the rule with no risk manager.
            Assert.Equal(0, Consulta.AlertasDaViagem(n, 10000899, tipo));
            // No rule for the type at all returns -1.
            Assert.Equal(-1, Consulta.AlertasDaViagem(n, n, 10000899));
            Assert.Equal(logs, Logs());
        }

        /// <summary>Cliente (e monitoração) sim, que permite tudo, e nao, que não permite nada.</summary>
        static void ClientesSimENao(int sim, int nao)
        {
            Monitoracao(sim);
            Monitoracao(nao);
            // Every flag set so each permission is granted, and FLNAOENVIASUPER 0 so sending to
            // the supervisor is allowed.
            Banco.Executa("UPDATE Cliente SET flGeraAlertaPerdaBateriaSemAE = 1, flGeraParadaNProg = 1, flPermiteRAsemAE = 1, FLNAOENVIASUPER = 0 WHERE CdCli = @p0", sim);
            // Every flag cleared and FLNAOENVIASUPER 1, so each check is refused.
            Banco.Executa("UPDATE Cliente SET flGeraAlertaPerdaBateriaSemAE = 0, flGeraParadaNProg = 0, flPermiteRAsemAE = 0, FLNAOENVIASUPER = 1 WHERE CdCli = @p0", nao);
        }

        [Fact]
        public void PermiteAlertaPerdaDeBateriaSemAE_PeloCliente()
        {
            ClientesSimENao(10000900, 10000901);
            Assert.True(Consulta.PermiteAlertaPerdaDeBateriaSemAE(10000900));
            Assert.False(Consulta.PermiteAlertaPerdaDeBateriaSemAE(10000901));
        }

        [Fact]
        public void PermiteAlertaDeParadaNaoProgamada_PeloCliente()
        {
            ClientesSimENao(10000910, 10000911);
            Assert.True(Consulta.PermiteAlertaDeParadaNaoProgamada(10000910));
            Assert.False(Consulta.PermiteAlertaDeParadaNaoProgamada(10000911));
        }

        [Fact]
        public void PermiteRespostaAutomaticaSemAE_PeloCliente()
        {
            ClientesSimENao(10000920, 10000921);
            // PermiteRAsemAE is an integer field, compared with 1.
            Assert.Equal(1, Consulta.PermiteRespostaAutomaticaSemAE(10000920).PermiteRAsemAE);
            Assert.NotEqual(1, Consulta.PermiteRespostaAutomaticaSemAE(10000921).PermiteRAsemAE);
        }

        [Fact]
        public void ClientePermiteEnvioSuper_PeloCliente()
        {
            ClientesSimENao(10000930, 10000931);
            Assert.True(Consulta.ClientePermiteEnvioSuper(10000930));
            Assert.False(Consulta.ClientePermiteEnvioSuper(10000931));
        }

        [Fact]
        public void EnviarParaSupervisor_SoComMotivoDeSupervisor()
        {
            // Looked up by company and cdAlerta: cdMotSuper 0 is expected to send to the
            // supervisor, NULL not.
            Insere("INSERT INTO TipoMensagem (CdEmpRastrea, idMsg, FlSituacao, cdAlerta, cdMotSuper, flGeraBaixado) VALUES (@p0, '10000941', 1, 10000942, 0, 1)", Emp);
            Insere("INSERT INTO TipoMensagem (CdEmpRastrea, idMsg, FlSituacao, cdAlerta, cdMotSuper, flGeraBaixado) VALUES (@p0, '10000943', 1, 10000944, NULL, 0)", Emp);
            Assert.True(Consulta.EnviarParaSupervisor(Emp, 10000942));
            Assert.False(Consulta.EnviarParaSupervisor(Emp, 10000944));
        }

        [Fact]
        public void GerarAlarmeBaixado_PeloEventoDaEmpresa()
        {
            Insere("INSERT INTO TipoMensagem (CdEmpRastrea, idMsg, FlSituacao, cdAlerta, cdMotSuper, flGeraBaixado) VALUES (@p0, '10000951', 1, 10000952, 0, 1)", Emp);
            Insere("INSERT INTO TipoMensagem (CdEmpRastrea, idMsg, FlSituacao, cdAlerta, cdMotSuper, flGeraBaixado) VALUES (@p0, '10000953', 1, 10000954, NULL, 0)", Emp);
            // Looked up by company and the idMsg text: flGeraBaixado 1 gives true, 0 false.
            Assert.True(Consulta.GerarAlarmeBaixado(Emp, "10000951"));
            Assert.False(Consulta.GerarAlarmeBaixado(Emp, "10000953"));
        }

        [Fact]
        public void PermiteAlertaCmdNaoEnviado_SoDoComandoPendente()
        {
            const int n = 10000960;
            Monitoracao(n);
            // Comandos: pendente (permite), apagado (não), recuperado de comando que não gera alerta (não).
            Insere("INSERT INTO CMD (cdComando, flNaoGerarAlerta) VALUES (10000965, 1)");
            // Three CMDVeic rows for the same command, with flTipoCmd 1, 0 and 3.
            int pendente = Comando(n, 10000965, 1), apagado = Comando(n, 10000965, 0), recuperado = Comando(n, 10000965, 3);
            // Expected in order: pending true, flTipoCmd 0 false, flTipoCmd 3 false, and a key
            // with no row true.
            Assert.Equal(new[] { true, false, false, true }, new[] { Consulta.PermiteAlertaCmdNaoEnviado(Emp, pendente), Consulta.PermiteAlertaCmdNaoEnviado(Emp, apagado), Consulta.PermiteAlertaCmdNaoEnviado(Emp, recuperado), Consulta.PermiteAlertaCmdNaoEnviado(Emp, 10000999) });
        }

        [Fact]
        public void VirouChaveIdExterno_PeloParametro()
        {
            // Clears PARAM so the flag is read from the single row inserted next.
            Banco.Executa("DELETE PARAM");
            Insere("INSERT INTO PARAM (FLVIROUCHAVEIDEXTERNO) VALUES (1)");
            Assert.True(Funcao.VirouChaveIdExterno());
            Banco.Executa("UPDATE PARAM SET FLVIROUCHAVEIDEXTERNO = 0");
            Assert.False(Funcao.VirouChaveIdExterno());
        }

        [Fact]
        public void EventosDaTecnologia_GravadosEConsultados()
        {
            const int emp = 10001000;
            // The two events are stored with tpMsg "2" and "0" and flSituacao 0, so they stay
            // inactive until the update below.
            Assert.True(Grava.AtualizaTipoMensagen(emp, "10001001", "2", "Sensor de porta"));
            Assert.True(Grava.AtualizaTipoMensagen(emp, "10001002", "0", "Ignição"));
            Assert.Equal(0, Convert.ToInt32(Banco.Valor("SELECT flSituacao FROM TipoMensagem WHERE CdEmpRastrea = @p0 AND idMsg = '10001001'", emp)));

            // Without filters both events of the company return; the optional list filters by
            // tpMsg and the string by idMsg.
            Assert.Equal(2, Consulta.BuscaEventosTecnologia(emp).Count);
            var porId = Consulta.BuscaEventosTecnologia(emp, null, "10001001");
            Assert.Equal("Sensor de porta", Assert.Single(porId).descricaoEventoOriginal);
            Assert.Equal("10001002", Assert.Single(Consulta.BuscaEventosTecnologia(emp, new List<int> { 0 })).codigoEventoTecnologia);
            // The id-only variant returns idMsg as int, filtered the same way; with tpMsg 0 and 2
            // both ids come back in ascending order.
            Assert.Equal(new List<int> { 10001002 }, Consulta.BuscaApenasIdEventosTecnologia(emp, null, "10001002"));
            Assert.Equal(new List<int> { 10001001, 10001002 }, Consulta.BuscaApenasIdEventosTecnologia(emp, new List<int> { 0, 2 }));

            // Inativos (flSituacao 0) não são achados; ativados, sim, cada um no seu tipo.
            Assert.Null(Consulta.DadosDoEventoDaTecnologia(emp, "10001001", Maskara.TiposEvento.Sensor).codigoEventoTecnologia);
            // Activates both events and gives them cdAlerta 10001003.
            Banco.Executa("UPDATE TipoMensagem SET flSituacao = 1, cdAlerta = 10001003 WHERE CdEmpRastrea = @p0", emp);
            var sensor = Consulta.DadosDoEventoDaTecnologia(emp, "10001001", Maskara.TiposEvento.Sensor);
            // The Sensor lookup returns idMsg, tpMsg "2", cdAlerta as int and flAlarme "0".
            Assert.Equal(new object[] { "10001001", "2", 10001003, "0" }, new object[] { sensor.codigoEventoTecnologia, sensor.tpMsg, sensor.codigoAlerta, sensor.flAlarme });
            Assert.Equal("10001002", Consulta.DadosDoEventoDaTecnologia(emp, "10001002").codigoEventoTecnologia);
            // Type 99 matches neither event, so the returned code is null.
            Assert.Null(Consulta.DadosDoEventoDaTecnologia(emp, "10001001", 99).codigoEventoTecnologia);
            // EventoTecnologia takes the id as int; 10001002 has tpMsg "0" and is not found under
            // Sensor.
            Assert.True(Consulta.EventoTecnologia(emp, 10001001, Maskara.TiposEvento.Sensor));
            Assert.False(Consulta.EventoTecnologia(emp, 10001002, Maskara.TiposEvento.Sensor));
        }

        [Fact]
        public void EmailDeNaoConformidade_EnfileiraComOsDadosDaViagem()
        {
            const int n = 10001100;
            // Client, driver, transporter and tracking company are all CadastroPFJ rows, with keys
            // n to n+3.
            foreach (var (cd, nome) in new[] { (n, "Cliente X"), (n + 1, "Motorista Y"), (n + 2, "Transp Z"), (n + 3, "Rastreadora W") })
                Insere("INSERT INTO CadastroPFJ (cdPfj, dsNome) VALUES (@p0, @p1)", cd, nome);
            Insere("INSERT INTO Cliente (CdCli, FLENVIANCONFVIAG, DSEMAILNCONF) VALUES (@p0, 1, 'nconf@x.com')", n);
            Insere("INSERT INTO Veiculo (cdVeic, nrFrota) VALUES (@p0, 'F1')", n);
            // The trip links every name above and has route 1, later cleared.
            Insere("INSERT INTO Viagem (cdViag, CdCli, cdMot1, cdVeic, nrPlacaCavalo, nrPlacaCarreta, cdTransp, cdEndRastr, cdEmpRastrea, cdRota) VALUES (@p0, @p0, @p1, @p0, 'AAA9999', 'BBB1111', @p2, 'R10001100', @p3, 1)", n, n + 1, n + 2, n + 3);
            // Two type-3 addresses, the second tied to the transporter.
            Insere("INSERT INTO EmailCliente (cdCli, cdTpEmail, dsEmail, cdTransp) VALUES (@p0, 3, 'a@x.com', NULL)", n);
            Insere("INSERT INTO EmailCliente (cdCli, cdTpEmail, dsEmail, cdTransp) VALUES (@p0, 3, 'b@x.com', @p1)", n, n + 2);

            var dados = Consulta.DadosParaEnvioEmail(n, n, 3);
            // The first address appears twice in the joined list, and the expected string keeps it
            // as produced.
            Assert.Equal(new[] { "Cliente X", "Motorista Y", "Transp Z", "Rastreadora W", "AAA9999", "F1", "a@x.com;a@x.com;b@x.com" },
                new[] { dados.nomeCliente, dados.nomeMotorista, dados.nomeTrasportadora, dados.nomeEmpRastrea, dados.numeroPlacaCavalo, dados.numeroFrota, dados.email });
            // Type 4 has no EmailCliente rows; the client's own DSEMAILNCONF is returned instead.
            Assert.Equal("nconf@x.com", Consulta.DadosParaEnvioEmail(n, n, 4).email);

            // Enqueues an EnvioEmail row built from the trip data.
            Assert.True(Grava.EmailDeNaoConformidade(3, n, n, 10001101, 10001102, "Painel violado"));
            // Unknown trip: false and nothing enqueued, which is why Assert.Single below finds
            // exactly one row.
            Assert.False(Grava.EmailDeNaoConformidade(3, 10001199, n, 10001101, 10001102, "Viagem inexistente"));
            // The subject is built from the tractor plate and the transporter name in brackets.
            DataRow email = Assert.Single(Banco.Tabela("SELECT dsPara, dsTexto FROM EnvioEmail WHERE dsAssunto = 'COMUNICADO DE NÃO CONFORMIDADE VEÍCULO: AAA9999[Transp Z]'").Rows.Cast<DataRow>());
            Assert.Equal("a@x.com;a@x.com;b@x.com", email["dsPara"]);
            Assert.Contains("Motorista: Motorista Y", email["dsTexto"].ToString());

            // A trip with no route still gives its data and the e-mail list.
            Banco.Executa("UPDATE Viagem SET cdRota = NULL WHERE cdViag = @p0", n);
            // With cdRota null the route code comes back as 0.
            var semRota = Consulta.DadosParaEnvioEmail(n, n, 3);
            Assert.Equal(("Cliente X", 0, "a@x.com;a@x.com;b@x.com"), (semRota.nomeCliente, semRota.codigoRota, semRota.email));
        }
    }
}
