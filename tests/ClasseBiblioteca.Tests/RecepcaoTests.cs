/*
 * Tests the reception side of the library: writing tracker positions and messages, reading mobile
 * rows after a known id, keeping each provider's resume point in ParamEmpRastrea, and updating
 * process monitoring rows. Each test first deletes the rows of its own fixed company, monitoring
 * or process code, so reruns start from the same state. NovaLinhaParam tags its ParamEmpRastrea
 * row so the next call can remove it. Dt is a fixed timestamp used both as input and as expected
 * value.
 */
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using ClasseBiblioteca;
using Xunit;

namespace ClasseBiblioteca.Tests
{
    /// <summary>Recepção dos rastreadores, pontos de retomada dos provedores e monitoração de processos.</summary>
    [Collection("Banco")]
    public class RecepcaoTests
    {
        /// <summary>
        /// One number serves as company, monitoring and process code; each lives in a different
        /// table, so they do not clash.
        /// </summary>
        const int Emp = 7000001, Monit = 7000001, Proc = 7000001;
        const string Rastr = "7000001";
        /// <summary>
        /// Whole seconds only, so comparisons with values read back from datetime columns are not
        /// upset by sub-second rounding.
        /// </summary>
        static readonly DateTime Dt = new DateTime(2026, 12, 14, 10, 0, 0);

        /// <summary>Linha nova (e só ela) de ParamEmpRastrea destes testes; devolve o id.</summary>
        static int NovaLinhaParam(int empresa, DateTime? dtUltPos = null)
        {
            // Removes the previous tagged row, so a query that filters only by company sees a
            // single row for it.
            Banco.Executa("DELETE FROM ParamEmpRastrea WHERE dsExecutavel = 'RecepcaoTests'");
            // SELECT @@IDENTITY in the same batch returns the id created by this insert, which
            // Banco.Valor returns and is converted to int.
            return Convert.ToInt32(Banco.Valor("INSERT INTO ParamEmpRastrea (CdEmpRastrea, dsExecutavel, DTULTPOS) VALUES (@p0, 'RecepcaoTests', @p1) SELECT @@IDENTITY AS id", empresa, dtUltPos));
        }

        [Fact]
        public void GravaPosicaoUmaAUmaEEmLista()
        {
            Banco.Executa("DELETE FROM POSICAO_TMP WHERE CDEMPRASTREA = @p0", Emp);
            // A single position with decimal coordinates and speed and an explicit position date.
            Assert.True(Grava.Posicao(Emp, Rastr, -23.5m, -46.6m, 80m, 1, Dt, 2));
            // ListaPosicao receives a ready VALUES fragment: the two rows are joined by '),(' with
            // the outermost parentheses left off.
            Assert.True(Grava.ListaPosicao($"{Emp},'R2',-23.6,-46.7,getdate(),'2026-12-14 10:01:00',getdate(),0,0,0,2),"
                                         + $"({Emp},'R3',-23.7,-46.8,getdate(),'2026-12-14 10:02:00',getdate(),0,1,60,2", Emp));
            // Ordered by DTPOS, so the single position comes first and the list rows follow. The
            // 60 in the third row's second-to-last value shows up as VLVELOCIDADE.
            var t = Banco.Tabela("SELECT CDENDERRASTR, VLLAT, DTPOS, VLVELOCIDADE FROM POSICAO_TMP WHERE CDEMPRASTREA = @p0 ORDER BY DTPOS", Emp);
            Assert.Equal(new[] { Rastr, "R2", "R3" }, t.Rows.Cast<DataRow>().Select(r => r[0].ToString()));
            Assert.Equal(-23.5m, Convert.ToDecimal(t.Rows[0]["VLLAT"]));
            Assert.Equal(Dt, t.Rows[0]["DTPOS"]);
            Assert.Equal(60m, Convert.ToDecimal(t.Rows[2]["VLVELOCIDADE"]));
        }

        [Theory]
        [InlineData(Rastr, 90, false)]      // menos de 2 minutos depois da última posição
        [InlineData(Rastr, 180, true)]
        [InlineData("7000099", 0, true)]    // rastreador sem posição guardada
        public void TempoMinimoDesdeAUltimaPosicao(string rastreador, int segundos, bool esperado)
        {
            // Resets the company's stored position to Dt for each case; the check measures the
            // given time against that stored dtPos.
            Banco.Executa("DELETE FROM VEICULOPOSICAO WHERE cdEmpRastrea = @p0", Emp);
            Banco.Executa("INSERT INTO VEICULOPOSICAO (cdEmpRastrea, cdEnderRastr, dtPos) VALUES (@p0, @p1, @p2)", Emp, Rastr, Dt);
            Assert.Equal(esperado, Consulta.TempoMinimoUltimaPosicaoVeiculo(Emp, rastreador, Dt.AddSeconds(segundos)));
        }

        [Fact]
        public void GravaMensagemLivreEMacroRecebida()
        {
            Banco.Executa("DELETE FROM MENSAGENS WHERE cdEmpRastrea = @p0", Emp);
            Banco.Executa("DELETE FROM Monitoracao WHERE cdMonit = @p0", Monit);
            // Links tracker Rastr to monitoring Monit; Grava.Mensagens is given no monitoring, and
            // the stored message carries Monit.
            Banco.Executa("INSERT INTO Monitoracao (cdMonit, CdEmpRastrea, CdEndRastr, flSituacao) VALUES (@p0, @p1, @p2, 0)", Monit, Emp, Rastr);

            Assert.True(Grava.Mensagens(Emp, Rastr, Dt, Dt, "TEXTO ORIGINAL", "texto"));
            Assert.False(Grava.Mensagens(Emp, "7000099", Dt, Dt, "x", "x"));   // rastreador sem monitoração
            // Macros receive the monitoring code directly, along with the macro number as text.
            Assert.True(Grava.Macros(Emp, Rastr, Monit, 0, Dt, Dt, "12", "MACRO ORIGINAL", 0, "macro", 0m, 0m, "7000001"));

            var t = Banco.Tabela("SELECT flTipoMsg, dsMsgOrig, dsMsg, nrMacro, cdMonit, dtPos FROM MENSAGENS WHERE cdEmpRastrea = @p0 ORDER BY flTipoMsg", Emp);
            Assert.Equal(2, t.Rows.Count);
            Assert.Equal(new object[] { 0, "TEXTO ORIGINAL", "texto", Monit, Dt }, new[] { t.Rows[0][0], t.Rows[0][1], t.Rows[0][2], t.Rows[0][4], t.Rows[0][5] });
            // The macro number is compared through ToString, so the check holds whether nrMacro is
            // read back as text or as a number.
            Assert.Equal(new object[] { 1, "MACRO ORIGINAL", "macro", "12" }, new[] { t.Rows[1][0], t.Rows[1][1], t.Rows[1][2], t.Rows[1][3].ToString() });

            // sem data de criação (a mensagem também sem data de posição) ainda gravam
            Assert.True(Grava.Mensagens(Emp, Rastr, null, null, null, "sem datas"));
            Assert.True(Grava.Macros(Emp, Rastr, Monit, 0, null, Dt, "13", null, 0, "sem data", 0m, 0m, null));
            // Both dateless calls leave dtCriacao NULL, while the earlier rows had creation dates,
            // so exactly two rows match.
            Assert.Equal(2, Banco.Tabela("SELECT cdMsg FROM MENSAGENS WHERE cdEmpRastrea = @p0 AND dtCriacao IS NULL", Emp).Rows.Count);
        }

        [Fact]
        public void LeAsPosicoesEMensagensDoMobileDepoisDoUltimoId()
        {
            Banco.Executa("DELETE FROM MobPosicao WHERE cdEmpRastrea = @p0", Emp);
            Banco.Executa("DELETE FROM MobMensagem WHERE cdEmpRastrea = @p0", Emp);
            int[] pos = new int[3], msg = new int[3];
            for (int i = 0; i < 3; i++)
            {
                // Keeps each identity, so the reads below can start after the first row and expect
                // the second and third.
                pos[i] = Convert.ToInt32(Banco.Valor("INSERT INTO MobPosicao (cdEmpRastrea, cdEnderRastr, dtPos) VALUES (@p0, @p1, @p2) SELECT @@IDENTITY AS id", Emp, "M" + i, Dt));
                msg[i] = Convert.ToInt32(Banco.Valor("INSERT INTO MobMensagem (cdEmpRastrea, cdEnderRastr, dsMsg) VALUES (@p0, @p1, @p2) SELECT @@IDENTITY AS id", Emp, "M" + i, "msg " + i));
            }

            // Filtered to this company because other rows with higher ids may be in the shared
            // tables.
            var p = Consulta.PosicoesMobile(pos[0]).Rows.Cast<DataRow>().Where(r => r["cdEmpRastrea"].Equals(Emp));
            Assert.Equal(new object[] { pos[1], "M1", pos[2], "M2" }, p.SelectMany(r => new[] { r["idPosicao"], r["cdEnderRastr"] }));
            var m = Consulta.MensagemMobile(msg[0]).Rows.Cast<DataRow>().Where(r => r["cdEmpRastrea"].Equals(Emp));
            Assert.Equal(new object[] { msg[1], "msg 1", msg[2], "msg 2" }, m.SelectMany(r => new[] { r["idMensagem"], r["dsMsg"] }));
        }

        [Fact]
        public void GravaEventoEHistoricoDaMonitoracao()
        {
            Banco.Executa("DELETE FROM MonitEvento WHERE cdMonit = @p0", Monit);
            Banco.Executa("DELETE FROM MONITHIST WHERE CDMONIT = @p0", Monit);
            Banco.Executa("DELETE FROM Monitoracao WHERE cdMonit = @p0", Monit);
            Banco.Executa("INSERT INTO Monitoracao (cdMonit, cdViag, CdEmpRastrea, CdEndRastr, flSituacao) VALUES (@p0, @p1, @p2, @p3, 0)", Monit, 7000501, Emp, Rastr);

            // The position date goes in as the text of Dt.ToString() and is read back equal to Dt.
            // Event code 0 is refused, as is monitoring 0 for the history.
            Assert.True(Grava.EventoMonitoracao(Monit, 0, 5, 0, Dt.ToString(), "dados", 0, 0, 0));
            Assert.False(Grava.EventoMonitoracao(Monit, 0, 0, 0, Dt.ToString(), "sem evento", 0, 0, 0));
            Assert.True(Grava.HistoricoMonitoracao(Monit, "histórico", 3));
            Assert.False(Grava.HistoricoMonitoracao(0, "sem monitoração", 3));

            var e = Banco.Tabela("SELECT cdEvento, dtPos, dsDados FROM MonitEvento WHERE cdMonit = @p0", Monit);
            Assert.Equal(new object[] { 5, Dt, "dados" }, e.Rows.Cast<DataRow>().Single().ItemArray);
            // the history row carries the monitoring's trip
            var h = Banco.Tabela("SELECT FLTIPOHIST, DSHIST, CDVIAG FROM MONITHIST WHERE CDMONIT = @p0", Monit);
            Assert.Equal(new object[] { 3, "histórico", 7000501 }, h.Rows.Cast<DataRow>().Single().ItemArray);
        }

        /// <summary>
        /// O que AtualizaUltimaSequenciaDaRequisicao grava (na coluna de data ou de sequência do grupo
        /// da empresa) é o que BuscaUltimaSequenciaDaRequisicao devolve, em cada grupo da leitura.
        /// </summary>
        [Theory]
        [InlineData(164048, "ACESSORIOS_VEICULO", "DTULTATUALIZAACESS", "2026-12-01 10:20:30")]
        [InlineData(929720, "MSG", "DTULTMSG", "2026-12-01 10:20:30")]
        [InlineData(37206, "GLOBAL", "CDULTDADOS", "4711")]
        [InlineData(2428084, "IMPORTACAO", "CDULTIMPORT", "4712")]
        [InlineData(236086, "POSICAO", "CDULTIDROTA", "4713")]
        [InlineData(75657, "POSICAO", "DTULTPOS", "2026-12-02 11:00:00")]
        [InlineData(580314, "POSICAO", "DTULTPOS", "2026-12-03 12:00:00")]
        [InlineData(580314, "LAYOUTS_MACRO", "CDULTIMPORT", "4714")]
        [InlineData(2293682, "EVENTOS", "DTULTEVENTO", "2026-12-04 13:00:00")]
        [InlineData(2293682, "MACROS", "CDULTMACRO", "4715")]
        [InlineData(3515209, "EVENTOS", "CDULTEVENTO", "4716")]
        [InlineData(3219874, "EVENTOS", "DTULTEVENTO", "2026-12-05 14:00:00")]
        [InlineData(1280885, "POSICAO", "DTULTPOS", "2026-12-06 15:00:00")]
        [InlineData(3164462, "POSICAO", "DTULTPOS", "2026-12-07 16:00:00")]
        [InlineData(701811, "VEICULO", "DTULTATUALIZAACESS", "2026-12-08 17:00:00")]
        [InlineData(1093381, "MACROS", "CDULTMACRO", "4717")]
        [InlineData(3701145, "EVENTOS", "DTULTEVENTO", "2026-12-09 18:00:00")]
        [InlineData(1280885, "MSG", null, "4718")]                 // tipo que a empresa não usa
        public void PontoDeRetomadaIdaEVolta(int empresa, string tipo, string coluna, string valor)
        {
            // Each case writes and reads through the same fresh row id, so cases do not see each
            // other's values.
            int id = NovaLinhaParam(empresa);

            // The company code and the group name together pick the column. For a group the
            // company does not use, the read returns an empty string.
            Grava.AtualizaUltimaSequenciaDaRequisicao(empresa, tipo, valor, id);
            string lido = Consulta.BuscaUltimaSequenciaDaRequisicao(empresa, tipo, id);

            if (coluna == null) { Assert.Equal("", lido); return; }
            // Reads the named column directly to prove the write landed there, not only that the
            // write and the read agree.
            object gravado = Banco.Valor("SELECT " + coluna + " FROM ParamEmpRastrea WHERE id = @p0", id);
            // DT columns hold dates, so the text is parsed with the invariant culture and the read
            // value is converted back before comparing, since its text form may differ from the
            // input.
            if (coluna.StartsWith("DT"))
            {
                Assert.Equal(DateTime.Parse(valor, CultureInfo.InvariantCulture), gravado);
                Assert.Equal(gravado, Convert.ToDateTime(lido));
            }
            else
            {
                Assert.Equal(valor, gravado.ToString());
                Assert.Equal(valor, lido);
            }
        }

        [Fact]
        public void GravaELeTodosOsMarcadoresDeUmaLinha()
        {
            const int empresa = 7000201;
            int id = NovaLinhaParam(empresa);
            // Two calls on the same row: the first stores idSeqMacro 99 alone, and the second
            // writes every other marker.
            Grava.AtualizaParamEmpRastrea(new Maskara.ParamEmpRastrea { Id = id, codigoEmpRastrea = empresa, idSeqMacro = 99 });
            Grava.AtualizaParamEmpRastrea(new Maskara.ParamEmpRastrea
            {
                Id = id, codigoEmpRastrea = empresa, idSeqPosicao = 1, idSeqTemperatura = 2, idSeqEvento = 3, idSeqMensagem = 4,
                idSeqStatusComando = 6, idSeqRota = 7, idSeqMensagemChat = 8, idSeqDados = 9, idSeqImportacao = 10,
                dataSeqPosicao = "2026-12-01 01:00:00", dataSeqEvento = "2026-12-03 03:00:00", dataSeqLayoutMacro = "2026-12-08 08:00:00",
            });   // idSeqMacro 0: o marcador guardado fica como está
            // dataSeqMacro was never written and comes back as an empty string, not null.
            var d = Consulta.DadosParamEmpRastrea(empresa, id);

            Assert.Equal(new[] { 1, 2, 3, 4, 99, 6, 7, 8, 9, 10 }, new[] { d.idSeqPosicao, d.idSeqTemperatura, d.idSeqEvento, d.idSeqMensagem,
                d.idSeqMacro, d.idSeqStatusComando, d.idSeqRota, d.idSeqMensagemChat, d.idSeqDados, d.idSeqImportacao });
            Assert.Equal(new DateTime(2026, 12, 1, 1, 0, 0), Convert.ToDateTime(d.dataSeqPosicao));
            Assert.Equal(new DateTime(2026, 12, 8, 8, 0, 0), Convert.ToDateTime(d.dataSeqLayoutMacro));
            Assert.Equal("", d.dataSeqMacro);
            // Checked in the table itself: idSeqImportacao is stored in CDULTIMPORT.
            Assert.Equal(10, Convert.ToInt32(Banco.Valor("SELECT CDULTIMPORT FROM ParamEmpRastrea WHERE id = @p0", id)));
        }

        [Fact]
        public void BuscaEAvancaADataDaUltimaRequisicao()
        {
            const int empresa = 7000301;
            NovaLinhaParam(empresa, Dt);

            // Item1 is the stored DTULTPOS, and Item2 is the new value, taken from the clock and
            // written back.
            var datas = Grava.BuscaEAtualizaUltimaDataRequisicao(empresa);

            Assert.Equal(Dt, datas.Item1);
            Assert.InRange(datas.Item2, DateTime.Now.AddMinutes(-1), DateTime.Now);
            var gravada = (DateTime)Banco.Valor("SELECT DTULTPOS FROM ParamEmpRastrea WHERE cdEmpRastrea = @p0", empresa);
            // SqlDateTime rounds the expected value the way a datetime column does, so it compares
            // equal to what was stored.
            Assert.Equal(new System.Data.SqlTypes.SqlDateTime(datas.Item2).Value, gravada);
            Assert.Null(Grava.BuscaEAtualizaUltimaDataRequisicao(7000399));   // empresa sem parâmetros
        }

        [Fact]
        public void DatasDoProcessoSoAvancam()
        {
            Banco.Executa("DELETE FROM ProcMonit WHERE cdProc = @p0", Proc);
            Banco.Executa("INSERT INTO ProcMonit (cdProc, dtinicio, dtultexec, dtultreceb, dtultgrava, flAlarme) VALUES (@p0, @p1, @p1, @p1, @p1, 1)", Proc, Dt);

            // recebimento depois do guardado avança; gravação antes do guardado não volta
            Assert.True(Grava.AtualizaProcessosMonitoracao(Proc, Dt.AddHours(1), Dt.AddHours(2), Dt.AddHours(3), Dt.AddHours(-1)));
            Assert.Equal(new object[] { Dt.AddHours(1), Dt.AddHours(2), Dt.AddHours(3), Dt },
                Banco.Tabela("SELECT dtinicio, dtultexec, dtultreceb, dtultgrava FROM ProcMonit WHERE cdProc = @p0", Proc).Rows[0].ItemArray);

            // AtuProcMonit.Inserir grava as quatro datas como vieram
            Assert.True(new AtuProcMonit(Proc, Dt, Dt, Dt, Dt).Inserir());
            // After the forward-only update left dtultreceb at Dt+3h, Inserir writes Dt, so its
            // dates can move backwards.
            Assert.Equal(Dt, Banco.Valor("SELECT dtultreceb FROM ProcMonit WHERE cdProc = @p0", Proc));

            // sem datas guardadas, as dadas são gravadas
            Banco.Executa("UPDATE ProcMonit SET dtultreceb = NULL, dtultgrava = NULL WHERE cdProc = @p0", Proc);
            Assert.True(Grava.AtualizaProcessosMonitoracao(Proc, Dt, Dt, Dt.AddHours(4), Dt.AddHours(5)));
            Assert.Equal(new object[] { Dt.AddHours(4), Dt.AddHours(5) }, Banco.Tabela("SELECT dtultreceb, dtultgrava FROM ProcMonit WHERE cdProc = @p0", Proc).Rows[0].ItemArray);

            Assert.False(Grava.AtualizaProcessosMonitoracao(7000099, Dt, Dt, Dt, Dt));   // processo desconhecido
            Assert.False(new AtuProcMonit(7000099, Dt, Dt, Dt, Dt).Inserir());
        }

        [Fact]
        public void SuspendeENormalizaOAlarmeDoProcesso()
        {
            Banco.Executa("DELETE FROM ProcMonit WHERE cdProc = @p0", Proc);
            Banco.Executa("INSERT INTO ProcMonit (cdProc, dtinicio, dtultexec, dtultreceb, dtultgrava, flAlarme) VALUES (@p0, @p1, @p1, @p1, @p1, 1)", Proc, Dt);

            // false suspends the process: flAlarme becomes 2 with a reminder text, and
            // MonitoracaoDeProcessos then reports false. true restores it and leaves dsLembrete as
            // an empty string, not NULL.
            Assert.True(Grava.AjustaMonitoracaoProcessos(Proc, false));
            Assert.Equal(new object[] { 2, "Suspenso Temporariamente (Eq. Integração)" },
                Banco.Tabela("SELECT flAlarme, dsLembrete FROM ProcMonit WHERE cdProc = @p0", Proc).Rows[0].ItemArray);
            Assert.False(Consulta.MonitoracaoDeProcessos(Proc));

            Assert.True(Grava.AjustaMonitoracaoProcessos(Proc, true));
            Assert.True(Consulta.MonitoracaoDeProcessos(Proc));
            Assert.Equal("", Banco.Valor("SELECT dsLembrete FROM ProcMonit WHERE cdProc = @p0", Proc));

            Assert.False(Grava.AjustaMonitoracaoProcessos(7000099, true));   // processo desconhecido
            Assert.False(Consulta.MonitoracaoDeProcessos(7000099));
        }

        [Fact]
        public void GravaTempoDoBancoEControleDoMonitor()
        {
            Banco.Executa("DELETE FROM TempoBanco WHERE cdProcesso = @p0", Proc);
            // Each call stores one timing sample: cycle, routine, start and end.
            Assert.True(Grava.TempoBanco(Proc, 2, 3, Dt, Dt.AddSeconds(5)));
            Assert.Equal(new object[] { 2, 3, Dt, Dt.AddSeconds(5) },
                Banco.Tabela("SELECT cdCiclo, cdRotina, dtIni, dtFim FROM TempoBanco WHERE cdProcesso = @p0", Proc).Rows[0].ItemArray);

            Banco.Executa("DELETE FROM ControleMonitor WHERE cdProcesso = @p0", Proc);
            // The table was emptied for this process, and Single below checks that exactly one row
            // exists, so the call inserts when no row is there.
            Assert.True(Grava.AtualizaControleMonitor(Proc, 2, 3, "OK", "FIM"));
            Assert.Equal(new object[] { 2, 3, "OK", "FIM" },
                Banco.Tabela("SELECT cdCiclo, cdRotina, dsStatusRotina, dsStatusCiclo FROM ControleMonitor WHERE cdProcesso = @p0", Proc).Rows.Cast<DataRow>().Single().ItemArray);
        }
    }
}
