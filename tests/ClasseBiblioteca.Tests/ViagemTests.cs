/*
 * Exercises trip, monitoring, target, route, driver and temperature functions of ClasseBiblioteca
 * against the shared database of the Banco collection. The helpers Viagem, Monit and Cliente
 * delete and reinsert one row by key, so a test can rerun and theory cases can reuse the same
 * keys. Alvo writes targets through Grava.AlvoEmbarcado itself, so the target tests also exercise
 * that writer. Tests that pass coordinates as text such as "-23.5" first set CurrentCulture to the
 * invariant culture. Not-found cases use keys such as 11999999 and expect 0, -1, false, an empty
 * string or an empty table.
 */
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using ClasseBiblioteca;
using Xunit;

namespace ClasseBiblioteca.Tests
{
    /// <summary>
    /// Trips, monitorings, targets, routes, drivers and temperature. Rows of this file
    /// use keys 11000000-11999999: company 11000001, trips 110001xx, monitorings 110002xx,
    /// clients 110003xx, routes 110004xx, vehicles 110005xx, temperature tests 110006xx, drivers
    /// 110007xx.
    /// </summary>
    [Collection("Banco")]
    public class ViagemTests
    {
        /// <summary>
        /// Emp and Cli are the company and client of most rows; tests that need other companies or
        /// clients declare their own codes.
        /// </summary>
        const int Emp = 11000001, Cli = 11000301;
        /// <summary>
        /// Trip forecasts and monitoring start times use this instant; end, closing and reading
        /// dates are offsets of whole days from it.
        /// </summary>
        static readonly DateTime Inicio = new DateTime(2026, 1, 1, 8, 0, 0);

        /// <summary>
        /// The trip code is reused as the monitoring code, the vehicle code and the tracker suffix,
        /// so DetalhesDaViagem returns the same number for trip and monitoring and the tracker is
        /// "R" plus the code.
        /// </summary>
        static void Viagem(int cdViag, int situacao, int cli = Cli, int? rota = null, string cpf1 = null, string cpf2 = null, int? risco = null)
        {
            Banco.Executa("DELETE FROM Viagem WHERE cdViag = @p0", cdViag);
            // Every trip gets plate PLA1101; the driver tests also use that text as driver
            // 11000701's name and as the plate passed when boarding.
            Banco.Executa("INSERT INTO Viagem (cdViag, cdmonitviag, CdCli, cdEndRastr, nrPlacaCavalo, cdVeic, cdEmpRastrea, cdRota, nrCPFMot1, nrCPFMot2, flSituacao, dtPrevIni, cdGerRiscoCli) " +
                "VALUES (@p0, @p0, @p1, @p2, 'PLA1101', @p0, @p3, @p4, @p5, @p6, @p7, @p8, @p9)", cdViag, cli, "R" + cdViag, Emp, rota, cpf1, cpf2, situacao, Inicio, risco);
        }

        /// <summary>
        /// dias sets dtFimMonit that many days after Inicio, and encerra fills dtEncerraMonit,
        /// which is left null for a monitoring that is still open.
        /// </summary>
        static void Monit(int cdMonit, string rastr, int situacao, int? viag, int? cli, int dias = 30, int emp = Emp, DateTime? encerra = null)
        {
            Banco.Executa("DELETE FROM Monitoracao WHERE cdMonit = @p0", cdMonit);
            Banco.Executa("INSERT INTO Monitoracao (cdMonit, cdViag, CdCli, CdEmpRastrea, CdEndRastr, flSituacao, dtIniMonit, dtFimMonit, dtEncerraMonit) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8)",
                cdMonit, viag, cli, emp, rastr, situacao, Inicio, Inicio.AddDays(dias), encerra);
        }

        /// <summary>
        /// In the tests below, flTpEmbarqueMotorista 0 matches drivers by CPF and 1 by plate, and
        /// flNaoVerificaDistanciaEntrega 1 makes QualEraAlvoDoVeiculo skip the distance check.
        /// </summary>
        static void Cliente(int cdCli, int flTpEmbarque, int flNaoVerificaDistancia = 0)
        {
            Banco.Executa("DELETE FROM Cliente WHERE CdCli = @p0", cdCli);
            Banco.Executa("INSERT INTO Cliente (CdCli, flTpEmbarqueMotorista, flNaoVerificaDistanciaEntrega) VALUES (@p0, @p1, @p2)", cdCli, flTpEmbarque, flNaoVerificaDistancia);
        }

        // A target of the trip through the library's writer (situation 0, city 11000001).
        static bool Alvo(int viag, int seq, int apoio, int doc, int tipo, string nome, string lat = "-23.5", string lon = "-46.6") =>
            Grava.AlvoEmbarcado(0, null, seq, apoio > 0 ? "1" : "2", lat, lon, "Rua A", "10", "Centro", "01000000", "1111", "2222",
                                11000001, apoio, doc, viag, tipo, nome, Emp);

        /// <summary>
        /// flOrigem 1 stores codigo as the support code and 2 as the document code, leaving the
        /// other null; the same latitude text is written to both vlLat and vlLong, so a null lat
        /// gives a point with no coordinates.
        /// </summary>
        static void Ponto(int viag, int seq, int flOrigem, int codigo, string nome, string lat, int tipo)
        {
            Banco.Executa("INSERT INTO PontoViagem (cdViag, nrSeq, flOrigem, cdApoio, cdDoc, dsNome, vlLat, vlLong, dsRua, nrRua, dsBairro, cdCID, cdTpAlvo) " +
                "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p6, 'Rua B', '20', 'Bairro', 11000001, @p7)",
                viag, seq, flOrigem, flOrigem == 1 ? (object)codigo : null, flOrigem == 2 ? (object)codigo : null, nome, lat, tipo);
        }

        [Fact]
        public void Monitoracao_ClienteEMonitoracoesPorData()
        {
            // One tracker has three monitorings: 201 in situation 1 with a trip and client ending
            // after 30 days, 202 in situation 2 ending after 40, and 203 in situation 3 ending
            // after one day.
            Monit(11000201, "R11000201", 1, 11000101, Cli);
            Monit(11000202, "R11000201", 2, null, null, 40);
            Monit(11000203, "R11000201", 3, null, null, 1);

            var m = Consulta.Monitoracao(Emp, "R11000201");
            Assert.Equal((11000201, 11000101, Cli), (m.codigoMonitoracao, m.codigoViagem, m.codigoCliente));
            Assert.Equal(0, Consulta.Monitoracao(Emp, "R11999999").codigoMonitoracao);
            // ClienteDaMonitoracao gives the client, 0 for a monitoring without one and -1 for an
            // unknown monitoring.
            Assert.Equal(new[] { Cli, 0, -1 }, new[] { 11000201, 11000202, 11999999 }.Select(Consulta.ClienteDaMonitoracao));
            // Ten days after Inicio, 201 and 202 still cover the date, while 203 ended after its
            // first day.
            var porData = Consulta.MonitoracoesPorData(Emp, "R11000201", Inicio.AddDays(10));
            Assert.Equal(new object[] { 11000201, 11000202 }, porData.Rows.Cast<DataRow>().Select(r => r["cdMonit"]).OrderBy(c => c));
        }

        [Fact]
        public void ClienteDaViagem_PeloCodigo()
        {
            Viagem(11000101, 1);
            // An unknown trip gives -1.
            Assert.Equal(new[] { Cli, -1 }, new[] { 11000101, 11999999 }.Select(Consulta.ClienteDaViagem));
        }

        [Fact]
        public void DetalhesDaViagem_PeloCodigo()
        {
            Viagem(11000101, 1, rota: 11000401, cpf1: "12345678901", risco: 11000901);
            var v = Consulta.DetalhesDaViagem(11000101);
            // Each field follows the Viagem helper: monitoring code equal to the trip code,
            // tracker "R11000101", situation 1 and the start forecast Inicio.
            Assert.Equal((11000101, 11000101, Cli, "R11000101", 11000401, "12345678901", 1, Inicio, 11000901),
                (v.codigoViagem, v.codigoMonitoracao, v.codigoCliente, v.numeroRastreador, v.codigoRota, v.numeroCPFMotorista1, v.situacao, v.dataPrevisaoInicio, v.codigoGerRiscoCli));
            Assert.Equal(0, Consulta.DetalhesDaViagem(11999999).codigoViagem);
        }

        [Fact]
        public void DadosDaViagem_PeloCodigo()
        {
            Viagem(11000101, 1, rota: 11000401);
            Assert.Equal(11000401, Consulta.DadosDaViagem(11000101).Rows[0]["cdRota"]);
            // An unknown trip gives an empty table, not null.
            Assert.Empty(Consulta.DadosDaViagem(11999999).Rows);
        }

        [Fact]
        public void SituacaoDaViagem_SoEmAndamento()
        {
            Viagem(11000101, 1);
            Viagem(11000102, 0);
            // Only a trip in progress (1) returns its situation; situation 0 gives -1, the same as
            // a missing trip.
            Assert.Equal(new[] { 1, -1 }, new[] { 11000101, 11000102 }.Select(Consulta.SituacaoDaViagem));
        }

        [Fact]
        public void RegraDeRiscoDaViagem_PeloCodigo()
        {
            Viagem(11000101, 1, risco: 11000901);
            Viagem(11000102, 0);
            // A trip with no rule gives 0, and an unknown trip gives -1.
            Assert.Equal(new[] { 11000901, 0, -1 }, new[] { 11000101, 11000102, 11999999 }.Select(Consulta.RegraDeRiscoDaViagem));
        }

        [Fact]
        public void OperacaoDaRegraDeRisco_PeloCodigo()
        {
            Banco.Executa("DELETE FROM GerRiscoCli WHERE cdGerRiscoCli IN (11000901, 11000902)");
            Banco.Executa("INSERT INTO GerRiscoCli (cdGerRiscoCli, cdOpRastr) VALUES (11000901, 7)");
            Banco.Executa("INSERT INTO GerRiscoCli (cdGerRiscoCli, cdOpRastr) VALUES (11000902, NULL)");
            // A rule whose cdOpRastr is null gives 0, and an unknown rule gives -1.
            Assert.Equal(new[] { 7, 0, -1 }, new[] { 11000901, 11000902, 11999999 }.Select(Consulta.OperacaoDaRegraDeReisco));
        }

        [Fact]
        public void ComplementoDaViagem_LidoEAtualizado()
        {
            Banco.Executa("DELETE FROM ViagemCompl WHERE cdViag = 11000111");
            Banco.Executa("INSERT INTO ViagemCompl (cdViag, FLPROCTEMP, DTINCLPROCTEMP, DTULTPROCTEMP, cdPAS) VALUES (11000111, 1, @p0, @p0, 5)", Inicio);

            var c = Consulta.complementoDaViagem(11000111);
            Assert.Equal((11000111, 1, Inicio, 5), (c.codigoViagem, c.processaTemperatura, c.dataInclusao, c.codigoPas));
            // The update sets FLPROCTEMP to 2; afterwards the same lookup returns codigoViagem 0,
            // so the read depends on the flag that was just changed.
            Assert.True(Grava.AtualizaComplementoDaViagem(11000111, 2));
            Assert.Equal(2, Banco.Tabela("SELECT FLPROCTEMP FROM ViagemCompl WHERE cdViag = 11000111").Rows[0][0]);
            Assert.Equal(0, Consulta.complementoDaViagem(11000111).codigoViagem);
            Assert.False(Grava.AtualizaComplementoDaViagem(11999999, 2));
        }

        [Fact]
        public void AssociaAlvos_EmbarcaOsPontosDaViagem()
        {
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            const int viag = 11000121;
            string longo = "Centro de Distribuicao Regional Sudeste Paulista Norte";
            Banco.Executa("DELETE FROM EmpRastreamento WHERE CDEMPRASTREA = @p0", Emp);
            // An equipment limit of 10 leaves room for the points of this trip.
            Banco.Executa("INSERT INTO EmpRastreamento (CDEMPRASTREA, VLINTELIGENCIAEMB) VALUES (@p0, 10)", Emp);
            Viagem(viag, 0, rota: 11000401);
            Banco.Executa("DELETE FROM PontoViagem WHERE cdViag = @p0", viag);
            // Point 1 is a support point whose name is longer than 50 characters once prefixed,
            // point 2 is a document point, and point 3 is a support point with no coordinate.
            Ponto(viag, 1, 1, 77, longo, "-23.5", 1);
            Ponto(viag, 2, 2, 88, "Cliente B", "-22.9", 2);
            Ponto(viag, 3, 1, 99, "Sem coordenada", null, 1);

            // With 0 as the last argument all three points are listed; with 2 only point 2,
            // "Cliente B", is returned.
            Assert.Equal(3, Consulta.PontosEDocumentosDaViagem(Emp, viag, 11000401, Cli, 0, 0).Rows.Count);
            Assert.Equal("Cliente B", Assert.Single(Consulta.PontosEDocumentosDaViagem(Emp, viag, 11000401, Cli, 0, 2).Rows.Cast<DataRow>())["dsNome"]);

            // Running the association twice checks that a second run leaves the same two targets
            // rather than adding duplicates.
            for (int vez = 0; vez < 2; vez++)
            {
                // The returned dictionary holds key 2 after a successful run, while the refusal
                // cases below read their message from key 5.
                Assert.Equal(new[] { 2 }, Funcao.AssociaAlvos(Emp, viag).Keys);
                var alvos = Banco.Tabela("SELECT dsNome, cdTpAlvo, flSituacao FROM AlvoEmbarcado WHERE cdViag = @p0 ORDER BY nrSeq", viag).Rows.Cast<DataRow>()
                    .Select(r => (r[0], r[1], r[2]));
                // Each name is the code, two spaces and the point name cut to 50 characters; the
                // support point becomes type 5 and the document point type 4, both in situation 0,
                // and the point without coordinates is skipped.
                Assert.Equal(new (object, object, object)[] { (("77  " + longo).Substring(0, 50), 5, 0), ("88  Cliente B", 4, 0) }, alvos);
            }
            var lidos = Consulta.PontosEDocumentosDaViagem(Emp, viag, 11000401, Cli, 0, 0).Rows.Cast<DataRow>().Select(r => r["flAlvoJaCad"].ToString());
            // flAlvoJaCad then shows 1 for the two embarked points and 0 for the skipped one.
            Assert.Equal(new[] { "1", "1", "0" }, lidos);
        }

        [Theory]
        [InlineData(11000122, 2, 3, 10, "Só é permitido associar alvos de viagens novas ou em andamento.")]
        [InlineData(11000123, 1, 0, 10, "Nao foram encontrados alvos a serem embarcados.")]
        [InlineData(11000124, 1, 3, 3, "O número de alvos a serem embarcados supera a quantidade máxima de 3 para este equipamento.")]
        public void AssociaAlvos_RecusaSemEmbarcar(int viag, int situacao, int pontos, int maximo, string motivo)
        {
            // A separate company keeps each case's equipment limit from affecting Emp.
            const int emp = 11000002;
            Banco.Executa("DELETE FROM EmpRastreamento WHERE CDEMPRASTREA = @p0", emp);
            Banco.Executa("INSERT INTO EmpRastreamento (CDEMPRASTREA, VLINTELIGENCIAEMB) VALUES (@p0, @p1)", emp, maximo);
            Viagem(viag, situacao);
            Banco.Executa("DELETE FROM PontoViagem WHERE cdViag = @p0", viag);
            for (int i = 1; i <= pontos; i++) Ponto(viag, i, 2, i, "Ponto " + i, "-23.5", 2);

            // Key 5 holds the refusal text: situation 2 is refused as not new or in progress, 0
            // points gives none found, and 3 points against a limit of 3 are already refused.
            Assert.Equal(motivo, Funcao.AssociaAlvos(emp, viag)[5]);
            // A refusal writes no target at all.
            Assert.Empty(Banco.Tabela("SELECT cdAlvoEmb FROM AlvoEmbarcado WHERE cdViag = @p0", viag).Rows);
        }

        [Fact]
        public void AlvosEmbarcados_GravaListaEDetalha()
        {
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            const int viag = 11000125;
            Viagem(viag, 1);
            Deleta.AlvosEmbarcado(viag);
            // The city and state rows exist only for the join that DetalhesDoAlvo makes below.
            Banco.Executa("DELETE FROM Cidade WHERE CdCid = 11000001");
            Banco.Executa("DELETE FROM Estado WHERE cdUF = 11000001");
            Banco.Executa("INSERT INTO Estado (cdUF, dsSiglaUF) VALUES (11000001, 'SP')");
            Banco.Executa("INSERT INTO Cidade (CdCid, dsNomeCid, cdUF) VALUES (11000001, 'Sao Paulo', 11000001)");

            Assert.False(Consulta.AlvosCadastrados(viag));
            Assert.True(Alvo(viag, 1, 77, 0, 5, "Apoio"));
            Assert.True(Alvo(viag, 2, 0, 88, 4, "Documento"));
            // Latitude "abc" makes the writer return false.
            Assert.False(Alvo(viag, 3, 0, 0, 0, "Sem numero", "abc"));

            Assert.True(Consulta.AlvosCadastrados(viag));
            var lista = Consulta.AlvosDoCliente(viag, 0);
            // AlvosDoCliente returns its codes as strings, with an empty string where the target
            // has no support or document code.
            Assert.Equal(new[] { ("1", "Apoio", "77", ""), ("2", "Documento", "", "88") }, lista.Select(a => (a.numeroSequencia, a.nomeAlvo, a.codigoApoio, a.codigoDocumento)).OrderBy(a => a.Item1));
            // The argument "4" selects the document target, whose details include the city and
            // state names and the trip's client.
            var detalhe = Assert.Single(Consulta.DetalhesDoAlvo(viag, "4").Rows.Cast<DataRow>());
            Assert.Equal(("Documento", "Sao Paulo", "SP", Cli), (detalhe["dsnome"], detalhe["dsnomecid"], detalhe["dssiglauf"], detalhe["cdCli"]));
            // A null second argument gives an empty table.
            Assert.Empty(Consulta.DetalhesDoAlvo(viag, null).Rows);
            // Asking for situation 2 finds nothing, since both targets were written with situation
            // 0.
            Assert.Empty(Consulta.AlvosDoCliente(viag, 2));
        }

        [Fact]
        public void Alvos_SituacaoTipoViagemEDelecao()
        {
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            const int viag = 11000126;
            Viagem(viag, 1);
            Deleta.AlvosEmbarcado(viag);
            Alvo(viag, 1, 77, 0, 5, "Apoio");
            Alvo(viag, 2, 0, 88, 4, "Documento");
            // The distinct situations are joined between pipes, so two targets at 0 give "|0|".
            Assert.Equal("|0|", Consulta.SituacaoDosAlvos(viag));

            // Only company 37206 updates one target by name; "Todos" updates every target.
            Assert.False(Grava.AtualizaSituacaoDoAlvo(Emp, viag, 2, "Apoio", "Individual"));
            Assert.True(Grava.AtualizaSituacaoDoAlvo(37206, viag, 2, "Apoio", "Individual"));
            // The order of the two situations is not fixed, so either string is accepted.
            Assert.Contains(Consulta.SituacaoDosAlvos(viag), new[] { "|0|2|", "|2|0|" });
            Assert.True(Grava.AtualizaSituacaoDoAlvo(Emp, viag, 1, null, "Todos"));
            Assert.Equal("|1|", Consulta.SituacaoDosAlvos(viag));

            int cdAlvoEmb = (int)Banco.Tabela("SELECT cdAlvoEmb FROM AlvoEmbarcado WHERE cdViag = @p0 AND nrSeq = 2", viag).Rows[0][0];
            // Only the named target changes to type 9; a trip that does not match returns false.
            Assert.True(Grava.AjustaTipoAlvoParaEmbarque(viag, cdAlvoEmb, 9));
            Assert.False(Grava.AjustaTipoAlvoParaEmbarque(11999999, cdAlvoEmb, 9));
            Assert.Equal(new object[] { 5, 9 }, Banco.Tabela("SELECT cdTpAlvo FROM AlvoEmbarcado WHERE cdViag = @p0 ORDER BY nrSeq", viag).Rows.Cast<DataRow>().Select(r => r[0]).ToArray());

            Assert.True(Grava.AtualizaSituacaoDoAlvoNaViagem(viag, 3));
            Assert.Equal(3, Banco.Tabela("SELECT flAlvos FROM Viagem WHERE cdViag = @p0", viag).Rows[0][0]);
            // Situation 0 is stored as null in flAlvos rather than 0.
            Assert.True(Grava.AtualizaSituacaoDoAlvoNaViagem(viag, 0));
            Assert.Equal(DBNull.Value, Banco.Tabela("SELECT flAlvos FROM Viagem WHERE cdViag = @p0", viag).Rows[0][0]);
            Assert.False(Grava.AtualizaSituacaoDoAlvoNaViagem(11999999, 3));

            Assert.True(Deleta.AlvosEmbarcado(viag));
            // With no targets left, the situation string is a single pipe.
            Assert.Equal("|", Consulta.SituacaoDosAlvos(viag));
            Assert.False(Deleta.AlvosEmbarcado(viag));
        }

        [Fact]
        public void QualEraAlvoDoVeiculo_PelaDistanciaOuOProximo()
        {
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            const int viag = 11000127;
            Deleta.AlvosEmbarcado(viag);
            // The two targets sit about three degrees apart, so a position can be near one and far
            // from both.
            Alvo(viag, 1, 77, 0, 5, "Apoio", "-23.5", "-46.6");
            Alvo(viag, 2, 0, 88, 4, "Documento", "-22.9", "-43.2");
            var codigos = Banco.Tabela("SELECT cdAlvoEmb FROM AlvoEmbarcado WHERE cdViag = @p0 ORDER BY nrSeq", viag).Rows.Cast<DataRow>().Select(r => r[0]).ToArray();
            Cliente(11000302, 0);
            Cliente(11000303, 0, 1);

            // A position 0.001 degree from target 2 finds it, with type 4.
            var perto = Consulta.QualEraAlvoDoVeiculo(11000302, viag, -22.901m, -43.2m);
            Assert.Equal((codigos[1], 4), ((object)perto.codigoDoAlvo, perto.tipoDoAlvo));
            // Far from both targets, a client that checks distance gets 0, while client 11000303,
            // which skips the check, gets target 1.
            Assert.Equal(0, Consulta.QualEraAlvoDoVeiculo(11000302, viag, -10m, -40m).codigoDoAlvo);
            Assert.Equal(codigos[0], Consulta.QualEraAlvoDoVeiculo(11000303, viag, -10m, -40m).codigoDoAlvo);
            // An unknown client gives 0 even at target 2's exact position.
            Assert.Equal(0, Consulta.QualEraAlvoDoVeiculo(11999999, viag, -22.9m, -43.2m).codigoDoAlvo);
        }

        [Fact]
        public void ListaDePerfilalvo_GravaUmaVezPorServidor()
        {
            Banco.Executa("DELETE FROM AlvoPerfil WHERE idPerfil = 11000001");
            Assert.True(Grava.ListaDePerfilalvo(Emp, "srv1", 11000001, "Perfil"));
            // Repeating the same profile for the same server returns false, while a second server
            // adds a second row.
            Assert.False(Grava.ListaDePerfilalvo(Emp, "srv1", 11000001, "Perfil"));
            Assert.True(Grava.ListaDePerfilalvo(Emp, "srv2", 11000001, "Perfil"));
            Assert.Equal(new object[] { "srv1", "srv2" }, Banco.Tabela("SELECT dsServidor FROM AlvoPerfil WHERE idPerfil = 11000001 ORDER BY dsServidor").Rows.Cast<DataRow>().Select(r => r[0]).ToArray());
        }

        [Fact]
        public void ExisteRota_SoQuandoARotaMudou()
        {
            Banco.Executa("DELETE FROM Rota WHERE cdRota = 11000401");
            Banco.Executa("INSERT INTO Rota (cdRota, dsRota, cdCli) VALUES (11000401, 'Rota SP-RJ', @p0)", Cli);
            Viagem(11000103, 1, rota: 11000401);

            // With 0 as the current route, the trip's route is returned; passing 11000401 itself
            // returns 0, so a result means the route changed.
            var rota = Consulta.ExisteRota(11000103, Cli, 0);
            Assert.Equal((11000401, "Rota SP-RJ"), (rota.codigoRota, rota.descricaoDaRota));
            Assert.Equal(0, Consulta.ExisteRota(11000103, Cli, 11000401).codigoRota);
            // A client other than the trip's client gives 0.
            Assert.Equal(0, Consulta.ExisteRota(11000103, 11000399, 0).codigoRota);
        }

        [Fact]
        public void Motoristas_GravadosEBuscadosPorCpfOuPlaca()
        {
            Banco.Executa("DELETE FROM IntegraMotorista WHERE cdEmpRastrea = @p0", Emp);
            // With no drivers for the company, the last integrated driver is 0.
            Assert.Equal(0, Consulta.BuscaUltimoMototistaIntegrado(Emp));
            Assert.True(Grava.Motorista(Emp, 11000701, "PLA1101", "00", "12345678901", "login", "senha"));
            // A second write for code 11000701 returns false and keeps the first name, as checked
            // below.
            Assert.False(Grava.Motorista(Emp, 11000701, "Outro", "00", "1", "login", "senha"));
            Assert.True(Grava.Motorista(Emp, 11000702, "PLA1102", "00", "10987654321", "login2", "senha"));
            Assert.Equal("PLA1101", Banco.Tabela("SELECT dsNome FROM IntegraMotorista WHERE cdMotorista = 11000701").Rows[0][0]);

            // The last integrated driver is 11000702, the code written last.
            Assert.Equal(11000702, Consulta.BuscaUltimoMototistaIntegrado(Emp));
            Assert.Equal(11000702, Consulta.MotoristaNaTecnologia(Emp, "CPF", "10987654321"));
            // A lookup by "PLACA" matches the stored name, PLA1101, and an unknown CPF gives -1.
            Assert.Equal(11000701, Consulta.MotoristaNaTecnologia(Emp, "PLACA", "PLA1101"));
            Assert.Equal(-1, Consulta.MotoristaNaTecnologia(Emp, "CPF", "1"));
        }

        [Theory]
        [InlineData(0, "CPF", 11000701, 11000702)]
        [InlineData(1, "PLACA", 11000701, 11000701)]
        public void EmbarcaEDesembarcaMotorista_PorCpfOuPorPlaca(int flTpEmbarque, string tipo, int motorista1, int motorista2)
        {
            // The client and trip codes are offset by the flag, so the two cases never share rows.
            int cli = 11000310 + flTpEmbarque, embarque = 11000131 + flTpEmbarque, desembarque = 11000133 + flTpEmbarque;
            Banco.Executa("DELETE FROM IntegraMotorista WHERE cdEmpRastrea = @p0", Emp);
            Grava.Motorista(Emp, 11000701, "PLA1101", "00", "12345678901", "login", "senha");
            Grava.Motorista(Emp, 11000702, "PLA1102", "00", "10987654321", "login2", "senha");
            Cliente(cli, flTpEmbarque);
            Viagem(embarque, 0, cli, cpf1: "12345678901", cpf2: "10987654321");
            // Both trips carry both CPFs; situation 0 is used for boarding and 2 for leaving.
            Viagem(desembarque, 2, cli, cpf1: "12345678901", cpf2: "10987654321");

            // By CPF both drivers are found; by plate only driver 11000701, named PLA1101,
            // matches, and it fills both slots.
            var e = Consulta.EmbarcarMotorista(Emp, "R" + embarque, "PLA1101");
            Assert.Equal((true, cli, tipo, motorista1, motorista2), (e.concluiAcao, e.codigoCliente, e.tipoDocumento, e.codigoMotorista1, e.codigoMotorista2));
            var d = Consulta.DesembarcaMotorista(Emp, "R" + desembarque, "PLA1101", desembarque);
            Assert.Equal((true, tipo, motorista1, motorista2), (d.concluiAcao, d.tipoDocumento, d.codigoMotorista1, d.codigoMotorista2));

            var semViagem = Consulta.EmbarcarMotorista(Emp, "R11999999", "PLA1101");
            // A tracker with no trip to start is refused with this message.
            Assert.Equal((false, "Veiculo sem AE para iniciar."), (semViagem.concluiAcao, semViagem.motivoDaAcao));
            var naoConcluida = Consulta.DesembarcaMotorista(Emp, "R" + embarque, "PLA1101", embarque);
            // Leaving a trip that is still in situation 0 is refused with this message.
            Assert.Equal((false, "AE não foi finalizada."), (naoConcluida.concluiAcao, naoConcluida.motivoDaAcao));
        }

        [Fact]
        public void Temperatura_GravaHistoricoEDispositivoDoVeiculo()
        {
            const int emp = 1515658, veic = 11000501;
            DateTime data = Inicio.AddDays(1);
            Banco.Executa("DELETE FROM Veiculo WHERE cdVeic = @p0", veic);
            Banco.Executa("INSERT INTO Veiculo (cdVeic, cdEmpRastrea, cdEnderRastr) VALUES (@p0, @p1, 'R11000501')", veic, emp);
            Banco.Executa("DELETE FROM VeiculoTemperatura WHERE cdVeic = @p0", veic);
            Banco.Executa("DELETE FROM AcessVeic WHERE cdVeic = @p0", veic);
            Banco.Executa("DELETE FROM MonitHistTemp WHERE cdMonit = 11000251");
            Monit(11000251, "R11000501", 1, 11000141, Cli, emp: emp);

            // 5.5 degrees is stored as 5500; a second reading of 29 lies above 28, the top of the
            // range for a client other than 418, and is refused.
            Assert.True(Grava.Temperatura(emp, "R11000501", 5.5, 30, -60, data));
            Assert.False(Grava.Temperatura(emp, "R11000501", 29, 30, -60, data));

            var hist = Assert.Single(Banco.Tabela("SELECT vlTemp1, vlTemp2, vlTemp3, cdViag, dtTemp FROM MonitHistTemp WHERE cdMonit = 11000251").Rows.Cast<DataRow>());
            // Only the first reading produced history, with the trip of the active monitoring;
            // vlTemp2 and vlTemp3 stay null.
            Assert.Equal(new object[] { 5500, DBNull.Value, DBNull.Value, 11000141, data }, hist.ItemArray);
            var disp = Banco.Tabela("SELECT vlTemp1, vlTemp2, dtUltTemp FROM VeiculoTemperatura WHERE cdVeic = @p0", veic).Rows[0];
            Assert.Equal(new object[] { 5500, DBNull.Value, data }, disp.ItemArray);
            // Writing a reading also puts accessory 29 on the vehicle, exactly once.
            Assert.Equal(29, Assert.Single(Banco.Tabela("SELECT cdTpAcess FROM AcessVeic WHERE cdVeic = @p0", veic).Rows.Cast<DataRow>())[0]);
        }

        // The range is the client's (418: -40..35, others -40..28), only for the listed companies;
        // with no active monitoring, the one covering the date is used while it was still open.
        [Theory]
        [InlineData(1515658, 418, 1, null, 30, true)]
        [InlineData(Emp, Cli, 1, null, 5, false)]
        [InlineData(37206, Cli, 2, 5, 5, true)]
        [InlineData(37206, Cli, 2, null, 5, false)]
        public void Temperatura_FaixaPorEmpresaEClienteEMonitoracaoDaData(int emp, int cli, int situacao, int? diasAteEncerrar, double temperatura, bool grava)
        {
            Banco.Executa("DELETE FROM MonitHistTemp WHERE cdMonit = 11000252");
            Monit(11000252, "R11000502", situacao, 11000142, cli, emp: emp, encerra: diasAteEncerrar.HasValue ? Inicio.AddDays(diasAteEncerrar.Value) : (DateTime?)null);

            // Case one: client 418 allows up to 35, so 30 is stored. Case two: Emp is not a listed
            // company, so 5 is refused. Cases three and four: the monitoring is in situation 2,
            // and the day-one reading is stored only when dtEncerraMonit falls on day 5, after the
            // reading.
            Assert.Equal(grava, Grava.Temperatura(emp, "R11000502", temperatura, 1000, 1000, Inicio.AddDays(1)));
            Assert.Equal(grava ? 1 : 0, Banco.Tabela("SELECT vlTemp1 FROM MonitHistTemp WHERE cdMonit = 11000252").Rows.Count);
        }

        // The vehicle's device keeps -40..28 for 164048 and 17803, -50..80 for other companies,
        // with or without the reading's date.
        [Theory]
        [InlineData(17803, -45, null)]
        [InlineData(1515658, 30, 30000)]
        [InlineData(164048, 20.5, 20500)]
        public void DispositivoDeTemperatura_FaixaDaEmpresa(int emp, double temperatura, int? gravado)
        {
            Banco.Executa("DELETE FROM Veiculo WHERE cdVeic = 11000502");
            Banco.Executa("INSERT INTO Veiculo (cdVeic, cdEmpRastrea, cdEnderRastr) VALUES (11000502, @p0, 'R11000503')", emp);
            // The row is cleared before each pass, so the dated and undated calls must each store
            // the same value on their own.
            foreach (DateTime? data in new DateTime?[] { Inicio, null })
            {
                Banco.Executa("DELETE FROM VeiculoTemperatura WHERE cdVeic = 11000502");
                Consulta.DispositivoDeTemperaturaDoVeiculo(emp, "R11000503", temperatura, -999, -999, data, -999, -999, -999);
                // 17803 with -45 is below -40, so nothing is stored; 1515658 with 30 falls within
                // -50..80 and is stored as 30000; 164048 with 20.5 gives 20500.
                Assert.Equal((object)gravado, Banco.Valor("SELECT vlTemp1 FROM VeiculoTemperatura WHERE cdVeic = 11000502"));
            }
        }

        // 164048 gives its readings in thousandths, 37206 in degrees (stored x1000), 696234 as
        // stored; other companies run no test.
        [Theory]
        [InlineData(37206, 4.5, 4500)]
        [InlineData(164048, 4500, 4500)]
        [InlineData(696234, 5, 5)]
        [InlineData(Emp, 5, null)]
        public void TesteDeTemperatura_GravaDetalheDoTesteDoRastreador(int emp, double temperatura, int? gravado)
        {
            const int teste = 11000601;
            Banco.Executa("DELETE FROM SilTesteTemp WHERE cdTesteTemp = @p0", teste);
            Banco.Executa("DELETE FROM SilTesteTempDetalhes WHERE cdTesteTemp = @p0", teste);
            // A pending test (situation 0) for tracker R11000601 under the case's company.
            Banco.Executa("INSERT INTO SilTesteTemp (cdTesteTemp, cdEmpRastrea, nrRastreador, flSituacao) VALUES (@p0, @p1, 'R11000601', 0)", teste, emp);

            // The result is true exactly when a detail row was written, and the stored value
            // follows the company's unit rule.
            Assert.Equal(gravado.HasValue, Grava.TesteDeTemperatura(emp, "R11000601", temperatura, 99000, 99000, 99000, 99000, 99000, Inicio));
            Assert.Equal((object)gravado, Banco.Valor("SELECT vlTemp1 FROM SilTesteTempDetalhes WHERE cdTesteTemp = @p0", teste));
            // A tracker with no test returns false.
            Assert.False(Grava.TesteDeTemperatura(emp, "R11000699", temperatura, 99000, 99000, 99000, 99000, 99000, Inicio));
        }

        [Fact]
        public void VeiculoEmTesteDeTemperatura_PoeOTesteEmAndamento()
        {
            Banco.Executa("DELETE FROM SilTesteTemp WHERE cdTesteTemp = 11000602");
            Banco.Executa("INSERT INTO SilTesteTemp (cdTesteTemp, cdEmpRastrea, nrRastreador, flSituacao) VALUES (11000602, @p0, 'R11000602', 0)", Emp);

            // Finding the pending test returns its code and, as a side effect of this Consulta
            // call, moves it from situation 0 to 1.
            Assert.Equal(11000602, Consulta.VeiculoEmTesteDeTemperatura(Emp, "R11000602"));
            Assert.Equal(1, Banco.Tabela("SELECT flSituacao FROM SilTesteTemp WHERE cdTesteTemp = 11000602").Rows[0][0]);
            // A tracker with no test gives 0.
            Assert.Equal(0, Consulta.VeiculoEmTesteDeTemperatura(Emp, "R11999999"));
        }
    }
}
