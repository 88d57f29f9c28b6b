/*
 * Exercises the library's tracker-command flow against the test database. Grava and Funcao queue
 * commands into CMDVEIC, Consulta reserves queued rows for a sending server, and Grava records the
 * delivered and confirmed states. Each test starts and ends with Limpa, which deletes every row
 * keyed in 9000000–9999999 from the tables these tests touch, so no test sees another's data.
 * Small helpers insert Veiculo, CMD and CMDEmpRastr rows with fixed values. Enfileira goes through
 * the library's own writer, so queued rows have the shape the library itself writes.
 */
using System;
using System.Data;
using System.Linq;
using ClasseBiblioteca;
using Xunit;

namespace ClasseBiblioteca.Tests
{
    /// <summary>
    /// Comandos aos rastreadores: enfileirar, entregar ao serviço de envio e seguir a
    /// confirmação. Todas as chaves deste arquivo ficam entre 9000000 e 9999999.
    /// </summary>
    [Collection("Banco")]
    public class ComandoTests : IDisposable
    {
        /// <summary>
        /// Default company and monitoring codes, both inside the range that Limpa deletes.
        /// </summary>
        const int Emp = 9000001, Monit = 9000200;

        /// <summary>
        /// Cleaning in both the constructor and Dispose also clears rows left by a run that stopped
        /// halfway.
        /// </summary>
        public ComandoTests() { Limpa(); }
        public void Dispose() { Limpa(); }

        static void Limpa()
        {
            // CMDEmpRastr is cleared by either key because the theory rows use company codes
            // outside the range, such as 37206, with command codes inside it.
            foreach (var sql in new[] {
                "DELETE CMDVEIC WHERE cdVeic BETWEEN 9000000 AND 9999999",
                "DELETE Veiculo WHERE cdVeic BETWEEN 9000000 AND 9999999",
                "DELETE HistManutVeic WHERE cdVeic BETWEEN 9000000 AND 9999999",
                "DELETE CMD WHERE cdComando BETWEEN 9000000 AND 9999999",
                "DELETE CMDComposto WHERE cdCMD BETWEEN 9000000 AND 9999999",
                "DELETE CMDEmpRastr WHERE cdComando BETWEEN 9000000 AND 9999999 OR CdEmpRastrea BETWEEN 9000000 AND 9999999",
                "DELETE EventoComando WHERE cdCli BETWEEN 9000000 AND 9999999" })
                Banco.Executa(sql);
            // The monitoring-side tables are all keyed by cdMonit, so one statement shape serves
            // each of them.
            foreach (var tabela in new[] { "Monitoracao", "MONITCHECKPOINT", "MonitEvento", "MonitHistPos", "Mensagens" })
                Banco.Executa("DELETE " + tabela + " WHERE cdMonit BETWEEN 9000000 AND 9999999");
        }


        /// <summary>
        /// Vehicle with tracker address "R"+veic, account 'C9' and flSitManut 0. A null servidor
        /// leaves dsServidor NULL, which is what AguardandoEnvio(emp, null) selects.
        /// </summary>
        static void Veiculo(int emp, int veic, string servidor, string nivel) =>
            Banco.Executa("INSERT INTO Veiculo (cdVeic, cdEmpRastrea, cdEnderRastr, dsServidor, nrNivelSeg, nrContaEmpRastr, flSitManut) VALUES (@p0,@p1,@p2,@p3,@p4,'C9',0)",
                 veic, emp, "R" + veic, servidor, nivel);

        // Comando com todos os atuadores em 1; flagEmZero (se dada) fica 0.
        static void Cmd(int cd, string ds, int composto, string flagEmZero = null)
        {
            // All six actuator flags start at 1, and the UPDATE then zeroes one of them.
            // flagEmZero is concatenated into the SQL, so it must be a CMD column name.
            Banco.Executa("INSERT INTO CMD (cdComando, dsCmd, flVisualizaCMDComposto, flSitBau, flSitBloqueio, flSitDesengate, flSitSireneLed, flSit5Roda, flAlerta) VALUES (@p0,@p1,@p2,1,1,1,1,1,1)", cd, ds, composto);
            if (flagEmZero != null) Banco.Executa("UPDATE CMD SET " + flagEmZero + " = 0 WHERE cdComando = @p0", cd);
        }

        /// <summary>
        /// Company-specific definition of a command: OBC level, technology code and binary, with
        /// expiry enabled after 15 minutes.
        /// </summary>
        static void CmdEmpRastr(int emp, int cd, string nivel, string tecnologia, string bin) =>
            Banco.Executa("INSERT INTO CMDEmpRastr (CdEmpRastrea, cdComando, nrNivelOBC, cdCmdEmpRastr, dsCmdBin, flExpirarAposMinutos, vlExpirarAposMinutos) VALUES (@p0,@p1,@p2,@p3,@p4,1,15)",
                 emp, cd, nivel, tecnologia, bin);

        // Enfileira pelo escritor da biblioteca e devolve o cdCmdVeic gravado.
        static int Enfileira(int emp, int veic, int cmd, int monit = Monit)
        {
            // The writer must report success. The new id is then read as the highest cdCmdVeic of
            // the vehicle, which holds only while ids grow and nothing else inserts for that
            // vehicle meanwhile.
            Assert.True(Grava.ComandosParaEnvio(new Maskara.Comandos
            {
                codigoEmpRastrea = emp, codigoMonitoracao = monit, codigoVeiculo = veic, codigoRastreador = "R" + veic,
                numeroPlaca = "P" + veic, codigoComando = cmd, descricaoComando = "Cmd " + cmd, descricaoComandoBIN = "BINC",
                IdExterno = cmd, codigoUsuario = 9
            }));
            return Convert.ToInt32(Banco.Tabela("SELECT MAX(cdCmdVeic) FROM CMDVEIC WHERE cdVeic = @p0", veic).Rows[0][0]);
        }

        [Fact]
        public void EnviaComandosEnfileiraOComandoSimplesEBloqueiaAMonitoracao()
        {
            // Zeroing flSitBloqueio makes the command a block. The test expects FLBLOQUEADO and
            // dtbloqueio to be set and a 'Veículo Bloqueado as' checkpoint to be written, while
            // flTravaBau stays NULL.
            Cmd(9000011, "Bloquear", 0, "flSitBloqueio");
            Banco.Executa("INSERT INTO Monitoracao (cdMonit, cdCli, cdVeic) VALUES (@p0,@p1,@p2)", Monit, 9000301, 9000101);

            // A simple command (flVisualizaCMDComposto 0) with an existing monitoring row is
            // queued once, keeping the binary FF01 it was given and situation 0.
            Assert.True(Funcao.EnviaComandos(Emp, Monit, 0, 9000101, "R9000101", "P9000101", 9000011, "Bloquear", "FF01", "", 9, 0));

            var c = Banco.Tabela("SELECT cdComando, dsComando, dsComandoBin, flSituacao, IdExterno FROM CMDVEIC WHERE cdVeic = 9000101").Rows.Cast<DataRow>().Single();
            Assert.Equal("9000011 Bloquear FF01 0", $"{c["cdComando"]} {c["dsComando"]} {c["dsComandoBin"]} {c["flSituacao"]}");
            // IdExterno is not fixed by the arguments, so only its being positive is checked.
            Assert.True(Convert.ToInt32(c["IdExterno"]) > 0);
            var m = Banco.Tabela("SELECT FLBLOQUEADO, dtbloqueio, flTravaBau FROM Monitoracao WHERE cdMonit = @p0", Monit).Rows[0];
            Assert.Equal("1", m["FLBLOQUEADO"].ToString());
            Assert.NotEqual(DBNull.Value, m["dtbloqueio"]);
            Assert.Equal(DBNull.Value, m["flTravaBau"]);
            Assert.Single(Banco.Tabela("SELECT 1 FROM MONITCHECKPOINT WHERE cdMonit = @p0 AND dsDesc = 'Bloquear'", Monit).Rows);
            Assert.Single(Banco.Tabela("SELECT 1 FROM MONITCHECKPOINT WHERE cdMonit = @p0 AND dsDesc LIKE 'Veículo Bloqueado as %'", Monit).Rows);

            // Sem monitoração nada é enfileirado.
            Assert.False(Funcao.EnviaComandos(Emp, 0, 0, 9000102, "R9000102", "P9000102", 9000011, "Bloquear", "FF01", "", 9, 0));
            // With monitoring 0 the call returns false and the vehicle gets no CMDVEIC row.
            Assert.Empty(Banco.Tabela("SELECT 1 FROM CMDVEIC WHERE cdVeic = 9000102").Rows);
        }

        [Fact]
        public void ComandoCompostoEEnfileiradoComoSeusComandosSimplesDoNivel()
        {
            // Only 9000021 is flagged composite. Its simples are mapped per level: A and B on H, A
            // again on L, each with binary "B"+level+code.
            Cmd(9000021, "Composto", 1); Cmd(9000022, "Simples A", 0); Cmd(9000023, "Simples B", 0);
            foreach (var (simples, nivel) in new[] { (9000022, "H"), (9000023, "H"), (9000022, "L") })
            {
                Banco.Executa("INSERT INTO CMDComposto (cdCMD, cdCmdSimples, CdEmpRastrea, nrNivelOBC) VALUES (@p0,@p1,@p2,@p3)", 9000021, simples, Emp, nivel);
                CmdEmpRastr(Emp, simples, nivel, "T" + simples, "B" + nivel + simples);
            }
            // ComandoComposto is true only for the flagged command; both a simple code and an
            // unknown code give false.
            Assert.True(Consulta.ComandoComposto(9000021));
            Assert.False(Consulta.ComandoComposto(9000022));
            Assert.False(Consulta.ComandoComposto(9000029));
            // An empty level returns all three mappings; "L" returns only the one on that level.
            Assert.Equal(3, Consulta.ComandoSimpleXComandoComposto(Emp, 9000021, "").Rows.Count);
            Assert.Single(Consulta.ComandoSimpleXComandoComposto(Emp, 9000021, "L").Rows);

            Banco.Executa("INSERT INTO Monitoracao (cdMonit, cdVeic) VALUES (@p0,@p1)", Monit, 9000103);
            // Sending the composite at level H queues its two H simples with their company
            // binaries, e.g. BH9000022, instead of the composite itself.
            Assert.True(Funcao.EnviaComandos(Emp, Monit, 0, 9000103, "R9000103", "P9000103", 9000021, "Composto", "", "H", 9, 0));

            var gravados = Banco.Tabela("SELECT cdComando, dsComando, dsComandoBin FROM CMDVEIC WHERE cdVeic = 9000103 ORDER BY cdComando").Rows.Cast<DataRow>();
            Assert.Equal(new[] { "9000022 Simples A BH9000022", "9000023 Simples B BH9000023" },
                         gravados.Select(r => $"{r[0]} {r[1]} {r[2]}"));
        }

        /// <summary>
        /// Each row gives the company, the level of both vehicles, the top passed to
        /// AguardandoEnvioComando, the row counts expected from the table and list queries, and the
        /// technology and binary expected on every listed item. BT is the CMDEmpRastr binary and
        /// BINC the one Enfileira writes.
        /// </summary>
        [Theory]
        [InlineData(9000002, "X", 0, 2, 2, "", "BINC")]   // nível do veículo casa o da tecnologia; servidor nulo entra
        [InlineData(9000002, "H", 1, 2, 1, "T", "BINC")]  // qtdTop limita a lista
        [InlineData(37206, "X", 0, 2, 2, "T", "BINC")]    // sem nível
        [InlineData(236086, "X", 0, 2, 2, "T", "BINC")]   // sem nível
        [InlineData(164048, "H", 0, 2, 2, "T", "BT")]     // binário da tecnologia
        [InlineData(1093381, "", 0, 2, 2, "T", "BINC")]   // veículo sem nível casa qualquer nível
        public void AguardandoEnvioReservaOsComandosDoServidorPorEmpresa(int emp, string nivel, int top, int qtdTabela, int qtdLista, string tecnologia, string bin)
        {
            // Two vehicles of the same company with the same command queued: one on server SRV9,
            // one with no server.
            Veiculo(emp, 9000111, "SRV9", nivel);
            Veiculo(emp, 9000112, null, nivel);
            CmdEmpRastr(emp, 9000031, "H", "T", "BT");
            Enfileira(emp, 9000111, 9000031);
            Enfileira(emp, 9000112, 9000031);
            // idEnvio is set to the vehicle code so each listed item can be matched to its vehicle
            // through IdEnvio.
            Banco.Executa("UPDATE CMDVEIC SET idEnvio = cdVeic WHERE cdVeic IN (9000111, 9000112)");
            Banco.Executa("UPDATE CMDVEIC SET dtEnvio = NULL WHERE cdVeic = 9000112"); // ainda não enviado

            // Sem servidor: reserva e devolve só o do veículo sem servidor.
            Assert.Single(Consulta.AguardandoEnvio(emp, null).Rows.Cast<DataRow>(), r => r["cdVeic"].ToString() == "9000112");
            // Under SRV9 both vehicles come back, including the one with no server. The 900011
            // prefix drops rows belonging to other vehicles.
            var tabela = Consulta.AguardandoEnvio(emp, "SRV9").Rows.Cast<DataRow>().Where(r => r["cdVeic"].ToString().StartsWith("900011"));
            Assert.Equal(qtdTabela, tabela.Count());
            // The queries mark what they return as reserved: both rows end at situation 101.
            Assert.Equal(2, Banco.Tabela("SELECT 1 FROM CMDVEIC WHERE cdVeic IN (9000111, 9000112) AND flSituacao = 101").Rows.Count);

            // Integer division keeps vehicles 9000110–9000119, i.e. this test's two. With top 1
            // only one item is returned.
            var lista = Consulta.AguardandoEnvioComando(emp, "SRV9", top).Where(c => c.codigoVeiculo / 10 == 900011).ToList();
            Assert.Equal(qtdLista, lista.Count);
            // For each item, IdEnvio equals the vehicle code, technology and binary match the data
            // row, situation is 101, and only 9000112, whose dtEnvio was cleared, has a default
            // dataEnvio.
            Assert.All(lista, c => Assert.Equal($"{c.codigoVeiculo} {tecnologia} {bin} 101 {c.codigoVeiculo == 9000112}", $"{c.IdEnvio} {c.codigoComandoTecnologia} {c.descricaoComandoBIN} {c.situacaoComando} {c.dataEnvio == new DateTime()}"));
        }

        // Dois comandos do veículo 9000121 entregues ao serviço (situação 2) com os ids de envio 9000501 e 9000502.
        static (int a, int b) Enviados()
        {
            Veiculo(Emp, 9000121, "SRV9", "H");
            // Command 10000 lies outside the cleaned range, but every row that refers to it here
            // is keyed by a vehicle or company inside the range, so Limpa still removes them.
            int a = Enfileira(Emp, 9000121, 9000041), b = Enfileira(Emp, 9000121, 10000);
            // Situation 2 with send ids 9000501 and 9000502 marks both commands as delivered to
            // the service.
            Assert.True(Grava.SituacaoDoComando(Emp, a, 2, 0, DateTime.Now, 9000501));
            Assert.True(Grava.SituacaoDoComando(Emp, b, 2, 0, DateTime.Now, 9000502));
            return (a, b);
        }

        [Fact]
        public void SituacaoDoComando_EnviadoEDepoisConfirmado()
        {
            var (a, b) = Enviados();
            // Command id 0 matches no row, so the update reports false.
            Assert.False(Grava.SituacaoDoComando(Emp, 0, 2, 0, DateTime.Now, 9000509));

            // Confirmado, sai da espera com a data de confirmação.
            Assert.True(Grava.SituacaoDoComando(Emp, a, 3, 0, new DateTime(2026, 1, 2, 3, 4, 5), 0));
            // Situation 3 stores the given date as dtConf. Afterwards only b is still awaiting
            // confirmation.
            var linha = Banco.Tabela("SELECT flSituacao, dtConf FROM CMDVEIC WHERE cdCmdVeic = @p0", a).Rows[0];
            Assert.Equal("3 2026-01-02 03:04:05", $"{linha[0]} {Convert.ToDateTime(linha[1]):yyyy-MM-dd HH:mm:ss}");
            Assert.Equal(b, Assert.Single(Consulta.AguardandoConfirmacaoComando(Emp, "SRV9")).idComandoVeiculo);
        }

        [Fact]
        public void AguardandoConfirmacao_OsEnviadosDoServidor()
        {
            var (a, b) = Enviados();
            // Outra empresa define os mesmos comandos no mesmo nível.
            foreach (var (emp, tecnologia) in new[] { (Emp, "T"), (9000004, "X") })
            {
                // Both commands are defined at level H for Emp with technology T and for 9000004
                // with X. Every returned row reads T, so only the vehicle's own company
                // definitions are joined.
                CmdEmpRastr(emp, 9000041, "H", tecnologia, "B");
                CmdEmpRastr(emp, 10000, "H", tecnologia, "B");
            }
            Assert.Equal(new[] { "T", "T" }, Consulta.AguardandoConfirmacao(Emp, "SRV9").Rows.Cast<DataRow>().Select(r => r["cdCmdEmpRastr"].ToString()));
            var lista = Consulta.AguardandoConfirmacaoComando(Emp, "SRV9");
            Assert.Equal(new[] { $"{a} 9000501", $"{b} 9000502" }, lista.Select(c => $"{c.idComandoVeiculo} {c.IdEnvio}").OrderBy(s => s));
            // Of the two, only b (command 10000) is returned by AguardandoConfirmacaoDosAlvos,
            // with technology T.
            var alvo = Assert.Single(Consulta.AguardandoConfirmacaoDosAlvos(Emp, "SRV9"));
            Assert.Equal($"{b} T", $"{alvo.idComandoVeiculo} {alvo.codigoComandoTecnologia}");

            // Sem servidor: os dos veículos sem servidor.
            Banco.Executa("UPDATE Veiculo SET dsServidor = NULL WHERE cdVeic = 9000121");
            // Once the vehicle's server is cleared, a null server selects both of its commands.
            Assert.Equal(2, Consulta.AguardandoConfirmacaoComando(Emp, null).Count);
        }

        [Fact]
        public void ComandoEnviado_PeloIdDeEnvioEPeloCodigo()
        {
            var (a, _) = Enviados();
            // Lookup by send id 9000501 finds a; an unknown id gives an empty table.
            Assert.Equal(a.ToString(), Consulta.ComandoEnviadoPeloIdEnvio(Emp, 9000501).Rows[0]["cdCmdVeic"].ToString());
            Assert.Empty(Consulta.ComandoEnviadoPeloIdEnvio(Emp, 9000599).Rows);
            var detalhe = Consulta.DetalheDoComandoEnviado(Emp, a);
            Assert.Equal($"{Monit} 9000041 9000501 2", $"{detalhe.codigoMonitoracao} {detalhe.codigoComando} {detalhe.idEnvio} {detalhe.statusComando}");
            Assert.Equal(Monit, Consulta.MonitoracaoDoComandoEnviado(a));
            // A missing command gives -1 as its monitoring code.
            Assert.Equal(-1, Consulta.MonitoracaoDoComandoEnviado(0));
        }

        [Fact]
        public void IdEnvioRecebido_AchaOComando()
        {
            // O id devolvido pelo serviço fica em idExterno e acha o comando.
            var (a, _) = Enviados();
            // The id "9000601" is stored as the external id, and IdDoComandoDoVeiculo finds a by
            // that number; an unknown number gives -1.
            Assert.True(Grava.IdEnvioRecebido(a, "9000601"));
            Assert.Equal(a, Consulta.IdDoComandoDoVeiculo(Emp, "SRV9", 9000601));
            Assert.Equal(-1, Consulta.IdDoComandoDoVeiculo(Emp, "SRV9", 9000699));
        }

        [Fact]
        public void GeraSequenciaNumericaDaONumeroSeguinteAoUltimoEnviado()
        {
            const int emp = 9000003;
            // With no sent command the company starts at 100000001. After 123456789 is stored the
            // next value is 123456790, and after 999999999 it is 100000000, so the sequence stays
            // within nine digits.
            Assert.Equal(100000001, Funcao.GeraSequenciaNumerica(emp));
            int id = Enfileira(emp, 9000131, 9000051);
            Assert.True(Grava.AtualizaUltimoIdEnvioDoComando(id, 123456789));
            // Id 0 matches no CMDVEIC row, so the update reports false.
            Assert.False(Grava.AtualizaUltimoIdEnvioDoComando(0, 1));
            Assert.Equal(123456789, Consulta.UltimoComandoEnviado(emp));
            Assert.Equal(123456790, Funcao.GeraSequenciaNumerica(emp));
            Assert.True(Grava.AtualizaUltimoIdEnvioDoComando(id, 999999999));
            Assert.Equal(100000000, Funcao.GeraSequenciaNumerica(emp));
        }

        [Fact]
        public void EventosDoComandoRegistraOEventoDoClienteNaMonitoracao()
        {
            Banco.Executa("INSERT INTO EventoComando (cdCli, cdComando, cdEvento) VALUES (@p0,@p1,@p2)", 9000301, 9000071, 9000401);
            // Returns the client's event for the command and writes a MonitEvento row carrying the
            // trip 9000701. An unknown command or client 0 returns -1 and writes nothing, as
            // Single below shows.
            Assert.Equal(9000401, Consulta.EventosDoComando(Emp, Monit, 9000701, 9000301, 9000071, 9));
            Assert.Equal("9000401 9000701", Banco.Tabela("SELECT cdEvento, cdViag FROM MonitEvento WHERE cdMonit = @p0", Monit).Rows.Cast<DataRow>().Select(r => $"{r[0]} {r[1]}").Single());
            Assert.Equal(-1, Consulta.EventosDoComando(Emp, Monit, 0, 9000301, 9000079, 9));
            Assert.Equal(-1, Consulta.EventosDoComando(Emp, Monit, 0, 0, 9000071, 9));
        }

        /// <summary>
        /// Each row names the CMD flag that is zeroed, the Monitoracao column expected to end at 1,
        /// and the prefix of the checkpoint text.
        /// </summary>
        [Theory]
        [InlineData("flSitBloqueio", "FLBLOQUEADO", "Veículo Bloqueado as ")]
        [InlineData("flSitBau", "flTravaBau", "Baú Travado as ")]
        [InlineData("flSitDesengate", "flProibeDesEngate", "Proibido desengate as ")]
        [InlineData("flSitSireneLed", "flSitSireneLed", "Sirene Ligada as ")]
        [InlineData("flAlerta", "flAlerta", "Pisca Alerta Ligado as ")]
        public void AtuadoresDoComandoMarcamAMonitoracao(string flagDoComando, string campoDaMonitoracao, string checkpoint)
        {
            Cmd(9000061, "Atuador", 0, flagDoComando);
            // Fields are read by reflection and compared with flagDoComando by name, so each field
            // name must equal its CMD column name.
            var campos = typeof(Maskara.SituacaoDeSensoresEAtuadores).GetFields(); // flSit5Roda fica 1 em todos
            var situacao = Consulta.SituacaoDosSensoresEAtuadoresDoComando(9000061);
            // The zeroed flag reads 0 and the others read 1; an unknown command gives -1 in every
            // field.
            Assert.All(campos, f => Assert.Equal(f.Name == flagDoComando ? 0 : 1, f.GetValue(situacao)));
            var desconhecido = Consulta.SituacaoDosSensoresEAtuadoresDoComando(9000069);
            Assert.All(campos, f => Assert.Equal(-1, f.GetValue(desconhecido)));

            // All five monitoring columns start at 1. After queuing, only the mapped column stays
            // "1" and the others read empty, which is how DBNull renders.
            Banco.Executa("INSERT INTO Monitoracao (cdMonit, cdVeic, FLBLOQUEADO, flTravaBau, flProibeDesEngate, flSitSireneLed, flAlerta) VALUES (@p0,@p1,1,1,1,1,1)", Monit, 9000141);
            Enfileira(Emp, 9000141, 9000061);
            var m = Banco.Tabela("SELECT FLBLOQUEADO, flTravaBau, flProibeDesEngate, flSitSireneLed, flAlerta FROM Monitoracao WHERE cdMonit = @p0", Monit).Rows[0];
            Assert.All(m.Table.Columns.Cast<DataColumn>(), col =>
                Assert.Equal(string.Equals(col.ColumnName, campoDaMonitoracao, StringComparison.OrdinalIgnoreCase) ? "1" : "", m[col].ToString()));
            Assert.Single(Banco.Tabela("SELECT 1 FROM MONITCHECKPOINT WHERE cdMonit = @p0 AND dsDesc LIKE @p1", Monit, checkpoint + "%").Rows);
        }

        /// <summary>
        /// Each row gives the monitoring code, trip situation, speed at the last position,
        /// maintenance cause, whether a restart macro exists, the expected return code, and the
        /// checkpoint text expected (null for none).
        /// </summary>
        [Theory]
        [InlineData(Monit, 2, 0, null, false, 10, "viagem está finalizada ou cancelada")]
        [InlineData(Monit, 1, 0, null, false, 1, null)]
        [InlineData(Monit, 1, 30, null, false, 2, "veículo em movimento")]
        [InlineData(Monit, 1, 0, null, true, 3, "macro de reinicio")]
        [InlineData(Monit, 1, 0, "|17|", false, 5, "veículo em manutenção")]
        [InlineData(0, 1, 0, null, false, -1, null)]
        public void VerificaVeiculoParadoLiberaSoOVeiculoParado(int monit, int situacaoViagem, int velocidade, string causaManutencao, bool macroDeReinicio, int esperado, string checkpoint)
        {
            var agora = new DateTime(2026, 5, 1, 10, 0, 0);
            Veiculo(Emp, 9000151, "SRV9", "H");
            // Last and previous positions are the same point, 5 minutes apart; only the speed
            // recorded at the last position varies between rows.
            Banco.Executa("INSERT INTO Monitoracao (cdMonit, cdVeic, vlUltPosLat, vlUltPosLong, vlPosAntLat, vlPosAntLong, dtUltPos, dtPosAnt) VALUES (@p0,@p1,-23.5,-46.6,-23.5,-46.6,@p2,@p3)",
                 Monit, 9000151, agora, agora.AddMinutes(-5));
            Banco.Executa("INSERT INTO MonitHistPos (cdMonit, dtPos, vlVelocidade) VALUES (@p0,@p1,@p2)", Monit, agora, velocidade);
            if (causaManutencao != null)
                Banco.Executa("INSERT INTO HistManutVeic (cdVeic, dsCausaManut, dtIncl) VALUES (@p0,@p1,@p2)", 9000151, causaManutencao, agora);
            if (macroDeReinicio)
                Banco.Executa("INSERT INTO Mensagens (cdMsg, cdMonit, cdMacro, dtCriacao) VALUES (@p0,@p0,1,@p1)", Monit, agora);

            // The reference time passed is one minute before the last position.
            Assert.Equal(esperado, Funcao.VerificaVeiculoParado(Emp, monit, agora.AddMinutes(-1), situacaoViagem, "Desbloquear"));
            var textos = Banco.Tabela("SELECT dsDesc FROM MONITCHECKPOINT WHERE cdMonit = @p0", Monit).Rows.Cast<DataRow>().Select(r => r[0].ToString()).ToList();
            // A parked vehicle (result 1) and monitoring 0 write no checkpoint; each other case
            // writes exactly one containing its reason.
            if (checkpoint == null) Assert.Empty(textos);
            else Assert.Contains(checkpoint, Assert.Single(textos));
        }
    }
}
