/*
 * Exercises the library's e-mail queue, received-mail storage and registry lookups against the
 * shared test database. Each test calls Email, Funcao, Grava or Consulta, then reads the tables
 * back through Banco to check what was written or returned. Tests sit in the Banco collection and
 * each uses its own 12xxxxxx keys and subjects, so rows left by other tests never match its
 * queries. Lookups are checked for a seeded row and for a key with none, which pins each method's
 * not-found value.
 */
using System;
using System.Collections.Concurrent;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using ClasseBiblioteca;
using Xunit;

namespace ClasseBiblioteca.Tests
{
    /// <summary>E-mail queue, received e-mails and the integration registry lookups; keys 12xxxxxx.</summary>
    [Collection("Banco")]
    public class EmailTests
    {
        /// <summary>Client of the registry lookups.</summary>
        const int Cliente = 12000040;

        /// <summary>Runs a statement with the values as @p0, @p1...: it must change a row.</summary>
        static void Altera(string sql, params object[] valores) => Assert.True(Banco.Executa(sql, valores));

        [Fact]
        public void EmailsVaoParaAFilaEmEnvioEmail()
        {
            // Both queue paths insert into EnvioEmail and return true; only the second carries an
            // attachment list and a module name.
            Assert.True(Email.AtualizacaoLayoutMacros("de@x.com", "para@x.com", "cc@x.com", "Layout 12000001", "texto", "Macros"));
            Assert.True(Funcao.EnviaEmail("de@x.com", "para@x.com", "", "Aviso 12000002", "corpo", "a.txt;b.txt", "Processo"));

            // Ordering by dsAssunto puts "Aviso 12000002" in row 0 and "Layout 12000001" in row 1,
            // whatever order they were inserted in.
            DataTable linhas = Banco.Tabela("SELECT cdEmail, dsPara, dsArqAnexos, dsModulo, flsituacao FROM EnvioEmail WHERE dsAssunto IN (@p0, @p1) ORDER BY dsAssunto", "Aviso 12000002", "Layout 12000001");
            Assert.Equal(2, linhas.Rows.Count);
            Assert.NotEqual(linhas.Rows[0]["cdEmail"], linhas.Rows[1]["cdEmail"]);
            // The attachment list is kept as the one semicolon-joined string it was given, not
            // split into rows.
            Assert.Equal("a.txt;b.txt", linhas.Rows[0]["dsArqAnexos"]);
            Assert.Equal("Processo", linhas.Rows[0]["dsModulo"]);
            // The layout path stores an empty attachment list and flsituacao 0.
            Assert.Equal("", linhas.Rows[1]["dsArqAnexos"]);
            Assert.Equal(0, linhas.Rows[1]["flsituacao"]);
        }

        [Fact]
        public void EmailSemTextoNaoEntraNaFila()
        {
            // A null body makes both methods return false without writing, so neither subject
            // reaches the queue, as the query below checks.
            Assert.False(Email.AtualizacaoLayoutMacros("de@x.com", "para@x.com", "", "Layout 12000003", null, "Macros"));
            Assert.False(Funcao.EnviaEmail("de@x.com", "para@x.com", "", "Aviso 12000004", null, "", "Processo"));
            Assert.Empty(Banco.Tabela("SELECT cdEmail FROM EnvioEmail WHERE dsAssunto IN (@p0, @p1)", "Layout 12000003", "Aviso 12000004").Rows);
        }

        [Fact]
        public void EnderecoNaListaNegraEEncontrado()
        {
            // Checking before and after the insert shows the true result comes from the row Grava
            // adds, not from leftover data.
            Assert.False(Consulta.EmailListaNegra("bloqueado12000005@x.com"));
            Assert.True(Grava.EmailNaListaNegra("bloqueado12000005@x.com"));
            Assert.True(Consulta.EmailListaNegra("bloqueado12000005@x.com"));
            Assert.IsType<DateTime>(Banco.Tabela("SELECT dtIncl FROM EmailListaNegra WHERE dsEmail = @p0", "bloqueado12000005@x.com").Rows[0]["dtIncl"]);
        }

        [Fact]
        public void EmailRecebidoComDoisAnexosELidoAteOUltimoProcessado()
        {
            const int cliente = 12000010;
            // DtRecebimento goes in as text; the check below shows it is stored as the date
            // 2024-03-05 14:30:00.
            var email = new Maskara.EmailRecebido { DsDe = "de@x.com", DsPara = "para@x.com", DsCC = "", DsCCO = "", DsAssunto = "Recebido 12000010", DsCorpo = "corpo", DtRecebimento = "2024-03-05 14:30:00" };

            // The returned id is the new EmailRecebido key, and the e-mail is linked to the client
            // through EmailRecebidoCliente, which the join below relies on.
            int id = Grava.SalvaEmailRecebido(email, cliente);
            Assert.True(id > 0);
            Assert.True(Grava.SalvaArquivo(new Maskara.Arquivo { DsNomeArquivo = "um.txt", Dados = Encoding.UTF8.GetBytes("um") }, id));
            // Bytes 0 and 255 show attachment data round-trips as raw binary, not text.
            Assert.True(Grava.SalvaArquivo(new Maskara.Arquivo { DsNomeArquivo = "dois.txt", Dados = new byte[] { 0, 255, 7 } }, id));

            DataTable recebido = Banco.Tabela("SELECT e.dsAssunto, e.dtRecebimento FROM EmailRecebido e JOIN EmailRecebidoCliente c ON c.cdEmailRecebido = e.cdEmailRecebido WHERE c.cdCliente = @p0", cliente);
            Assert.Equal("Recebido 12000010", recebido.Rows[0]["dsAssunto"]);
            Assert.Equal(new DateTime(2024, 3, 5, 14, 30, 0), recebido.Rows[0]["dtRecebimento"]);
            // With no cdUltimoEmailProcessado parameter row for the client, the lookup returns
            // nothing even though attachments exist.
            Assert.Empty(Consulta.BuscaArquivoAnexo(cliente));
            // With the marker at '0' both attachments come back; ordering by Id puts them in
            // insert order.
            Altera("INSERT INTO ParamIntegracaoClientes (cdCli, cdParametro, vlParametro) VALUES (@p0, 'cdUltimoEmailProcessado', '0')", cliente);
            var anexos = Consulta.BuscaArquivoAnexo(cliente).OrderBy(a => a.Id).ToList();
            Assert.Equal(new[] { "um.txt", "dois.txt" }, anexos.Select(a => a.DsNomeArquivo));
            Assert.Equal(new byte[] { 0, 255, 7 }, anexos[1].Dados);
            Assert.All(anexos, a => Assert.Equal(id, a.IdEmail));

            // Moving the marker to this e-mail's id makes its attachments drop out of the lookup.
            Assert.True(Grava.AtualizaUltimoEmailProcessado(cliente, id));
            Assert.Empty(Consulta.BuscaArquivoAnexo(cliente));

            // These calls write only the link rows, here with a client and a file key that have no
            // rows of their own.
            Assert.True(Grava.SalvaEmailRecebidoCliente(id, 12000012));
            Assert.True(Grava.SalvaEmailAnexo(id, 12000013));
            Assert.Equal(id, Banco.Tabela("SELECT cdEmailRecebido FROM EmailRecebidoCliente WHERE cdCliente = 12000012").Rows[0][0]);
            Assert.Equal(id, Banco.Tabela("SELECT cdEmailRecebido FROM EmailAnexo WHERE cdArquivo = 12000013").Rows[0][0]);
        }

        [Fact]
        public void EmailRecebidoSemDadosOuSemParametroDaZeroOuFalso()
        {
            // A null e-mail gives 0 and a LogIntegracao row under 'Salvar emails processados'
            // instead of an exception.
            Assert.Equal(0, Grava.SalvaEmailRecebido(null, 12000011));
            Assert.NotEmpty(Banco.Tabela("SELECT dsExcecao FROM LogIntegracao WHERE dsRotina = 'Salvar emails processados'").Rows);
            Assert.False(Grava.SalvaArquivo(new Maskara.Arquivo { DsNomeArquivo = "nulo.txt", Dados = null }, 12000011));
            // Client 12000011 has no parameter row, so nothing is updated and the call returns
            // false.
            Assert.False(Grava.AtualizaUltimoEmailProcessado(12000011, 5));
        }

        /// <summary>E-mails and attachments saved at the same time from several threads: each
        /// call gets, and links, the id of its own row.</summary>
        [Fact]
        public void EmailsEAnexosGravadosAoMesmoTempoFicamComOSeuId()
        {
            const int cliente = 12000060;
            var gravados = new ConcurrentBag<(string assunto, int id, bool anexou)>();
            // Each thread captures its own t from Select, so every subject is unique, e.g.
            // "Paralelo 12000060-3-7".
            var linhas = Enumerable.Range(0, 16).Select(t => new Thread(() =>
            {
                for (int i = 0; i < 20; i++)
                {
                    string assunto = "Paralelo 12000060-" + t + "-" + i;
                    int id = Grava.SalvaEmailRecebido(new Maskara.EmailRecebido { DsDe = "de@x.com", DsPara = "para@x.com", DsCC = "", DsCCO = "", DsAssunto = assunto, DsCorpo = "corpo", DtRecebimento = "2024-03-05 14:30:00" }, cliente);
                    gravados.Add((assunto, id, Grava.SalvaArquivo(new Maskara.Arquivo { DsNomeArquivo = assunto + ".txt", Dados = new byte[] { 1 } }, id)));
                }
            })).ToList();
            // All threads start before any is joined, so the saves overlap.
            linhas.ForEach(l => l.Start());
            linhas.ForEach(l => l.Join());

            foreach (var (assunto, id, anexou) in gravados)
            {
                Assert.True(anexou);
                // Reading each subject back by the id its own call returned shows no call got
                // another thread's id.
                Assert.Equal(assunto, Banco.Valor("SELECT dsAssunto FROM EmailRecebido WHERE cdEmailRecebido = @p0", id));
                Assert.Equal(assunto + ".txt", Banco.Valor("SELECT a.dsNomeArquivo FROM Arquivo a JOIN EmailAnexo e ON e.cdArquivo = a.cdArquivo WHERE e.cdEmailRecebido = @p0", id));
            }
            // 16 threads × 20 saves make 320 e-mails; 320 distinct linked ids show no two calls
            // shared one.
            Assert.Equal(320, Banco.Tabela("SELECT DISTINCT cdEmailRecebido FROM EmailRecebidoCliente WHERE cdCliente = @p0", cliente).Rows.Count);
        }

        [Fact]
        public void EmailAutotracSoEProcessadoComSituacao1()
        {
            Altera("INSERT INTO LogEmailAutotrac (MessageID, flSituacao) VALUES (@p0, 1)", "msg12000020");
            Altera("INSERT INTO LogEmailAutotrac (MessageID, flSituacao) VALUES (@p0, 0)", "msg12000021");
            // Only flSituacao 1 counts as processed; the row with 0 exists but gives false.
            Assert.True(Consulta.LogEmailAutotracProcessado("msg12000020"));
            Assert.False(Consulta.LogEmailAutotracProcessado("msg12000021"));
        }

        [Fact]
        public void ExisteCadrastroPFJ_PeloDocumento()
        {
            Altera("INSERT INTO CadastroPFJ (CdPFJ, nrCGCCPF, dsNome, CdCid) VALUES (12000030, '12000030000130', 'Transportes Doze', 1)");
            // The match is on nrCGCCPF as a bare digit string; a document with no row gives false.
            Assert.True(Consulta.ExisteCadrastroPFJ("12000030000130"));
            Assert.False(Consulta.ExisteCadrastroPFJ("99912000050"));
        }

        [Fact]
        public void ExisteCadrastroPFJComJoin_SoComATabelaRelacionada()
        {
            Altera("INSERT INTO CadastroPFJ (CdPFJ, nrCGCCPF, dsNome, CdCid) VALUES (12000031, '12000031000131', 'Transportes Doze', 1)");
            Altera("INSERT INTO Transp (cdtransp) VALUES (12000031)");
            Altera("INSERT INTO CadastroPFJ (CdPFJ, nrCGCCPF, dsNome, CdCid) VALUES (12000050, '12000050000150', 'Sem Vinculo', 1)");
            // A PFJ counts only when the named table has a row whose named column equals its
            // CdPFJ; 12000050 has no Transp row, so it gives false.
            Assert.True(Consulta.ExisteCadrastroPFJComJoin("12000031000131", "Transp", "cdtransp"));
            Assert.False(Consulta.ExisteCadrastroPFJComJoin("12000050000150", "Transp", "cdtransp"));
        }

        [Fact]
        public void BuscaDetalhesDestnatario_DoCliente()
        {
            Altera("INSERT INTO CadastroPFJ (CdPFJ, nrCGCCPF, dsNome, CdCid) VALUES (12000032, '12000032000132', 'Transportes Doze', 12000031)");
            Altera("INSERT INTO CliDestinatario (CdCli, CdCliDest) VALUES (@p0, 12000032)", Cliente);
            // The result pairs the destination's dsNome with its CdCid; a client without the
            // CliDestinatario link gets null.
            Assert.Equal(Tuple.Create("Transportes Doze", 12000031), Consulta.BuscaDetalhesDestnatario(Cliente, "12000032000132"));
            Assert.Null(Consulta.BuscaDetalhesDestnatario(12000051, "12000032000132"));
        }

        [Fact]
        public void BuscanrCGCCPFTransp_PeloPseudonimo()
        {
            Altera("INSERT INTO CadastroPFJ (CdPFJ, nrCGCCPF, dsNome, CdCid) VALUES (12000033, '12000033000133', 'Transportes Doze', 1)");
            Altera("INSERT INTO Transp (cdtransp) VALUES (12000033)");
            Altera("INSERT INTO SilPseudoTransp (CdCli, CdTransp, dsPseudonimo) VALUES (@p0, 12000033, 'Doze')", Cliente);
            // The pseudonym resolves through SilPseudoTransp to the carrier's nrCGCCPF; no match
            // gives an empty string, not null.
            Assert.Equal("12000033000133", Consulta.BuscanrCGCCPFTransp(Cliente, "Doze"));
            Assert.Equal("", Consulta.BuscanrCGCCPFTransp(12000051, "Sem pseudonimo"));
        }

        [Fact]
        public void BuscaCdTpVeic_PelaDescricao()
        {
            Altera("INSERT INTO TipoVeic (cdTpVeic, dsTpVeic) VALUES (12000032, 'Truck 12')");
            // Description lookups return the code, or -1 when nothing matches.
            Assert.Equal(12000032, Consulta.BuscaCdTpVeic("Truck 12"));
            Assert.Equal(-1, Consulta.BuscaCdTpVeic("Sem tipo 12000050"));
        }

        [Fact]
        public void BuscaCdTpCarroceria_PelaDescricao()
        {
            Altera("INSERT INTO TipoCarroceria (cdTipoCar, dsTipoCar) VALUES (12000033, 'Bau 12')");
            Assert.Equal(12000033, Consulta.BuscaCdTpCarroceria("Bau 12"));
            Assert.Equal(-1, Consulta.BuscaCdTpCarroceria("Sem tipo 12000050"));
        }

        [Fact]
        public void BuscaCdProdOpen_DoCliente()
        {
            Altera("INSERT INTO ProdutosIntegracao (cdCli, dsProdCli, CdProdOpen) VALUES (@p0, 'Soja', 12000034)", Cliente);
            // Per-client lookups match client and description together; client 12000051 has no
            // rows, so each gives -1.
            Assert.Equal(12000034, Consulta.BuscaCdProdOpen(Cliente, "Soja"));
            Assert.Equal(-1, Consulta.BuscaCdProdOpen(12000051, "Soja"));
        }

        [Fact]
        public void BuscaCdTipoCarga_DoCliente()
        {
            Altera("INSERT INTO SilTipoCarga (cdCli, cdTipoCarga, dsTipoCarga) VALUES (@p0, 12000035, 'Granel')", Cliente);
            Assert.Equal(12000035, Consulta.BuscaCdTipoCarga(Cliente, "Granel"));
            Assert.Equal(-1, Consulta.BuscaCdTipoCarga(12000051, "Granel"));
        }

        [Fact]
        public void BuscaCdTipoServico_DoCliente()
        {
            Altera("INSERT INTO SilTipoServico (cdCli, cdTipoServico, dsTipoServico) VALUES (@p0, 12000036, 'Coleta')", Cliente);
            Assert.Equal(12000036, Consulta.BuscaCdTipoServico(Cliente, "Coleta"));
            Assert.Equal(-1, Consulta.BuscaCdTipoServico(12000051, "Coleta"));
        }

        [Fact]
        public void BuscaCdTipoProgramacao_DoCliente()
        {
            Altera("INSERT INTO SilTipoProgramacao (cdCli, cdTipoProgramacao, dsTipoProgramacao) VALUES (@p0, 12000037, 'Semanal')", Cliente);
            Assert.Equal(12000037, Consulta.BuscaCdTipoProgramacao(Cliente, "Semanal"));
            Assert.Equal(-1, Consulta.BuscaCdTipoProgramacao(12000051, "Semanal"));
        }

        [Fact]
        public void BuscaDataProgramacaoExistente_DoCliente()
        {
            Altera("INSERT INTO SilProgramacao (cdCli, nrProgramacao, dtIncl) VALUES (@p0, 'P12000038', @p1)", Cliente, new DateTime(2024, 3, 5, 14, 30, 0));
            CultureInfo cultura = CultureInfo.CurrentCulture;
            try
            {
                // The returned text follows the current culture, so pt-BR is set to get
                // "05/03/2024 14:30:00"; the finally restores the thread's culture for later
                // tests.
                CultureInfo.CurrentCulture = new CultureInfo("pt-BR");
                Assert.Equal("05/03/2024 14:30:00", Consulta.BuscaDataProgramacaoExistente(Cliente, "P12000038"));
            }
            finally { CultureInfo.CurrentCulture = cultura; }
            // A programming number not found for the client gives an empty string.
            Assert.Equal("", Consulta.BuscaDataProgramacaoExistente(12000051, "P12000038"));
        }

        [Fact]
        public void LogDoSilEControlesDaViagemSaoGravados()
        {
            Altera("INSERT INTO Viagem (cdViag) VALUES (12000060)");
            Altera("INSERT INTO DocsCliente (CdViag, nrDoc) VALUES (12000060, 'NF1')");

            // The error goes to ErroIntegracaoCli with its type code 3 kept in cdTipo.
            Assert.True(Grava.GeraLogSil(12000061, 3, "Erro 12000061"));
            Assert.True(Grava.AtualizaControleViag1("controle", 12000060));
            Assert.True(Grava.AtualizaObsDocsCliente("observacao", 12000060, "NF1"));
            // NF2 has no DocsCliente row on trip 12000060, so nothing changes and the call returns
            // false.
            Assert.False(Grava.AtualizaObsDocsCliente("outra", 12000060, "NF2"));
            // Trip 12000062 has no Viagem row, so the update changes nothing and returns false.
            Assert.False(Grava.AtualizaControleViag1("controle", 12000062));

            Assert.Equal(3, Banco.Tabela("SELECT cdTipo FROM ErroIntegracaoCli WHERE cdCli = 12000061 AND DSERRO = @p0", "Erro 12000061").Rows[0]["cdTipo"]);
            Assert.Equal("controle", Banco.Tabela("SELECT dsControleViag1 FROM Viagem WHERE cdViag = 12000060").Rows[0][0]);
            Assert.Equal("observacao", Banco.Tabela("SELECT dsObs FROM DocsCliente WHERE CdViag = 12000060").Rows[0][0]);
        }
    }
}
