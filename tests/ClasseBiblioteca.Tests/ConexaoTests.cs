/*
 * Runs the same checks against the four BDTransaction wrapper classes and the separate
 * BancoTecnologia class, then checks that the Grava and Funcao writers give their pooled
 * connections back. The wrappers are created by reflection and called through dynamic, so their
 * members are bound only at run time. Every test creates its own table, named after the test and,
 * for the theories, the wrapper's type, so rows from one case never reach another. The executaSQL
 * modes are used as the assertions show: 1 for statements and reads, 2 for DDL and the BuscaId
 * procedure, 3 for a procedure whose Reader is then read.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Net.NetworkInformation;
using ClasseBiblioteca;
using Xunit;

namespace ClasseBiblioteca.Tests
{
    /// <summary>The connection wrappers through the SQL Server stand-in; each test makes its own table.</summary>
    [Collection("Banco")]
    public class ConexaoTests
    {
        /// <summary>Opens a wrapper (built with true) and creates the table with one row (1, 'um').</summary>
        static dynamic Abre(Type tipo, string tabela)
        {
            // Uses the constructor taking one bool, with true; FechaSemComandoFechaAConexao uses
            // the parameterless one instead.
            dynamic banco = Activator.CreateInstance(tipo, true);
            Assert.True(banco.AbreConexao());
            // Only the INSERT's result is asserted: it is true because one row was affected.
            banco.executaSQL("CREATE TABLE " + tabela + " (id int, nome varchar(50))", 1);
            Assert.True(banco.executaSQL("INSERT INTO " + tabela + " (id, nome) VALUES (1, 'um')", 1));
            return banco;
        }

        [Theory]
        [InlineData(typeof(BDTransaction))]
        [InlineData(typeof(BDTransactionMobile))]
        [InlineData(typeof(BDTransactionMonitor))]
        [InlineData(typeof(BDTransactionTecnologia))]
        public void ConsultaEExecutaDizemSeHouveLinhas(Type tipo)
        {
            string tabela = "TesteConsulta" + tipo.Name;
            dynamic banco = Abre(tipo, tabela);

            // selectSQL and executaSQL return whether rows were found or affected: id 1 exists and
            // id 2 does not.
            Assert.True(banco.selectSQL("SELECT id FROM " + tabela + " WHERE id = 1"));
            Assert.False(banco.selectSQL("SELECT id FROM " + tabela + " WHERE id = 2"));
            Assert.True(banco.executaSQL("UPDATE " + tabela + " SET nome = 'dois' WHERE id = 1", 1));
            Assert.False(banco.executaSQL("UPDATE " + tabela + " SET nome = 'tres' WHERE id = 2", 1));
            // BuscaId runs as a stored procedure with @Campo in mode 2. The Sequencia row for that
            // new field name is expected to reach 1 on its first use.
            banco.Comando.CommandType = CommandType.StoredProcedure;
            banco.Comando.Parameters.AddWithValue("@Campo", "cd" + tabela);
            Assert.True(banco.executaSQL("BuscaId", 2));
            Assert.Equal(1, Convert.ToInt32(Banco.Valor("SELECT vlUltimo FROM Sequencia WHERE dsCampo = @p0", "cd" + tabela)));
            // InsertSQL still succeeds on the same wrapper, even though the procedure call left
            // CommandType set to StoredProcedure and @Campo on Comando.
            Assert.True(banco.InsertSQL(tabela, "id,nome", new object[] { 2, "dois" }));
            banco.FechaConexao();
        }

        [Theory]
        [InlineData(typeof(BDTransaction))]
        [InlineData(typeof(BDTransactionMobile))]
        [InlineData(typeof(BDTransactionMonitor))]
        [InlineData(typeof(BDTransactionTecnologia))]
        public void FechaSemComandoFechaAConexao(Type tipo)
        {
            dynamic banco = Activator.CreateInstance(tipo);
            // Opening, closing without running any command, then opening again on the same
            // instance must succeed.
            Assert.True(banco.AbreConexao());
            banco.FechaConexao();
            Assert.True(banco.AbreConexao());
            banco.FechaConexao();
        }

        [Theory]
        [InlineData(typeof(BDTransaction))]
        [InlineData(typeof(BDTransactionMobile))]
        [InlineData(typeof(BDTransactionMonitor))]
        [InlineData(typeof(BDTransactionTecnologia))]
        public void LeLinhasComoReaderDataTableEDataSet(Type tipo)
        {
            string tabela = "TesteLeitura" + tipo.Name;
            dynamic banco = Abre(tipo, tabela);
            string sql = "SELECT id, nome FROM " + tabela;

            // Each reader is disposed in a using before the next read on the same wrapper.
            using (SqlDataReader leitor = banco.selectDataReader(sql))
            {
                Assert.True(leitor.Read());
                Assert.Equal("um", leitor["nome"]);
            }
            using (SqlDataReader leitor = banco.executaSQLDataReader(sql, 1))
                Assert.True(leitor.Read());
            DataTable tabelaLida = banco.selectDataTable(sql);
            Assert.Equal(1, tabelaLida.Rows[0]["id"]);
            DataSet conjunto = banco.selectDataSet(sql);
            Assert.Equal("um", conjunto.Tables[0].Rows[0]["nome"]);
            banco.FechaConexao();
        }

        [Theory]
        [InlineData(typeof(BDTransaction))]
        [InlineData(typeof(BDTransactionMobile))]
        [InlineData(typeof(BDTransactionMonitor))]
        [InlineData(typeof(BDTransactionTecnologia))]
        public void InsertEUpdateGeradosGravam(Type tipo)
        {
            string tabela = "TesteGravacao" + tipo.Name;
            dynamic banco = Abre(tipo, tabela);

            // Null values are written as NULL. Row 2 is inserted with a NULL nome and then
            // rewritten as (3, 'tres'), and row 1's nome is set to NULL. The expected array lists
            // id and nome for each row in id order.
            Assert.True(banco.InsertSQL(tabela, "id,nome", new object[] { 2, null }));
            Assert.True(banco.UpdateSQL(tabela, "id,nome", new object[] { 3, "tres" }, "where id = 2"));
            Assert.True(banco.InsertSQL(tabela, "id,nome", new object[] { 4, "quatro" }));
            Assert.True(banco.UpdateSQL(tabela, "nome", new object[] { null }, "where id = 1"));
            DataTable linhas = banco.selectDataTable("SELECT id, nome FROM " + tabela + " ORDER BY id");
            Assert.Equal(new object[] { 1, DBNull.Value, 3, "tres", 4, "quatro" }, linhas.Rows.Cast<DataRow>().SelectMany(r => r.ItemArray));
            banco.FechaConexao();
        }

        /// <summary>Creates the table through BancoTecnologia (DDL, mode 2) with one row (1, 'um').</summary>
        static string TabelaTecnologia(string tabela)
        {
            // Each statement uses a new BancoTecnologia, so creating, inserting and updating must
            // each work on a fresh instance.
            Assert.True(new BancoTecnologia().executaSQL("CREATE TABLE " + tabela + " (id int, nome varchar(50))", 2));
            Assert.True(new BancoTecnologia().InsertSQL(tabela, "id,nome", new object[] { 1, "um" }));
            return "SELECT id, nome FROM " + tabela;
        }

        [Fact]
        public void BancoTecnologiaCriaInsereEAtualiza()
        {
            string sql = TabelaTecnologia("TesteTecnologiaGrava");
            Assert.True(new BancoTecnologia().UpdateSQL("TesteTecnologiaGrava", "nome", new object[] { "dois" }, "where id = 1"));
            Assert.Equal("dois", new BancoTecnologia().selectDataTable(sql).Rows[0]["nome"]);

            var banco = new BancoTecnologia();
            Assert.True(banco.InsertSQL("TesteTecnologiaGrava", "id,nome", new object[] { 2, "dois" }));
            Assert.True(banco.InsertSQL("TesteTecnologiaGrava", "id,nome", new object[] { 3, null }));
            Assert.True(banco.UpdateSQL("TesteTecnologiaGrava", "nome", new object[] { null }, "where id = 1"));
            Assert.True(banco.UpdateSQL("TesteTecnologiaGrava", "id,nome", new object[] { 4, "quatro" }, "where id = 2"));
            Assert.Equal(new object[] { 1, DBNull.Value, 3, DBNull.Value, 4, "quatro" },
                banco.selectDataTable(sql + " ORDER BY id").Rows.Cast<DataRow>().SelectMany(r => r.ItemArray));
            // A missing table makes UpdateSQL throw SqlException, whereas selectSQL below returns
            // false for the same case.
            Assert.ThrowsAny<SqlException>(() => banco.UpdateSQL("TesteTecnologiaNaoHa", "nome", new object[] { "x" }, "where id = 1"));
            Assert.True(banco.AbreConexao());
            banco.fecharConexao();
        }

        [Fact]
        public void BancoTecnologiaLeComAConexaoAbertaAteFechar()
        {
            string sql = TabelaTecnologia("TesteTecnologiaLe");

            var banco = new BancoTecnologia();
            Assert.True(banco.AbreConexao());
            banco.fecharConexao();
            // After the open and close above, a failing select returns false instead of throwing.
            Assert.False(banco.selectSQL("SELECT id FROM TesteTecnologiaNaoHa"));
            // A successful selectSQL leaves Reader open on the rows until fecharConexao;
            // executaSQL with mode 1 behaves the same.
            Assert.True(banco.selectSQL(sql));
            Assert.True(banco.Reader.Read());
            banco.fecharConexao();
            using (var leitor = banco.selectDataReader(sql))
            {
                Assert.True(leitor.Read());
                Assert.Equal("um", leitor["nome"]);
            }
            banco.fecharConexao();
            Assert.True(banco.executaSQL(sql, 1));
            Assert.True(banco.Reader.Read());
            banco.fecharConexao();
            Assert.Equal(1, banco.selectDataTable(sql).Rows.Count);
            Assert.Equal("um", banco.selectDataSet(sql).Tables[0].Rows[0]["nome"]);
        }

        [Fact]
        public void BancoTecnologiaPreencheODataset()
        {
            string sql = TabelaTecnologia("TesteTecnologiaDataset");
            // Built with true, selectSQL with CommandType.Text fills Dataset with the result
            // table.
            var cheio = new BancoTecnologia(true);
            Assert.True(cheio.selectSQL(sql, CommandType.Text));
            Assert.Equal(1, cheio.Dataset.Tables[0].Rows.Count);
        }

        [Fact]
        public void BancoTecnologiaExecutaProcedure()
        {
            var procedure = new BancoTecnologia();
            procedure.Comando.Parameters.AddWithValue("@Campo", "cdTesteTecnologia");
            // Mode 4 and then mode 3 run BuscaId for the same new field name. The Reader from the
            // second call gives NovoCod 2, so both calls advanced the counter.
            Assert.True(procedure.executaSQL("BuscaId", 4));
            Assert.True(procedure.executaSQL("BuscaId", 3));
            Assert.True(procedure.Reader.Read());
            Assert.Equal(2, procedure.Reader["NovoCod"]);
            procedure.fecharConexao();
            string sql = TabelaTecnologia("TesteTecnologiaProcedure");
            // The same instance still inserts after the procedure calls and fecharConexao.
            Assert.True(procedure.InsertSQL("TesteTecnologiaProcedure", "id,nome", new object[] { 2, "dois" }));
            Assert.Equal(2, new BancoTecnologia().selectDataTable(sql).Rows.Count);
        }

        /// <summary>Connections this process holds open to the stand-in: the pool's size.</summary>
        internal static int ConexoesAoBanco() => IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpConnections()
            .Count(c => c.RemoteEndPoint.Port == BancoFixture.Porta && c.State == TcpState.Established);

        /// <summary>Each writer called more times than the pool holds (100): every call gives its
        /// connection back, even when it fails, so the pool keeps the size it had after the first
        /// round.</summary>
        [Fact]
        public void EscritoresDevolvemAConexaoAoPool()
        {
            // Key 13000000 is used for every row this test inserts, and the identities of the
            // CMDVeic and ParamEmpRastrea rows are read back from the same batch.
            const int n = 13000000;
            Banco.Executa("INSERT INTO Monitoracao (cdMonit, cdCli) VALUES (@p0, @p0)", n);
            Banco.Executa("INSERT INTO Veiculo (cdVeic, cdEmpRastrea) VALUES (@p0, @p0)", n);
            // The vehicle's event status row is created once before the loop;
            // AtualizaStatusEventoVeiculo then updates it each round.
            Assert.True(Grava.VeiculoComStatusDeEventos(n, n, "R" + n));
            int cmdVeic = Convert.ToInt32(Banco.Valor("INSERT INTO CMDVeic (CdEmpRastrea, cdVeic) VALUES (@p0, @p0) SELECT SCOPE_IDENTITY()", n));
            int id = Convert.ToInt32(Banco.Valor("INSERT INTO ParamEmpRastrea (CdEmpRastrea, dsExecutavel) VALUES (@p0, 'ConexaoTests') SELECT @@IDENTITY AS id", n));

            int conexoes = 0;
            // There are 101 rounds, one more than the pool holds, so any writer that kept its
            // connection would exhaust the pool. conexoes records the open TCP connections after
            // the first round.
            for (int i = 1; i <= 101; i++)
            {
                Assert.True(Funcao.VerificarConfigRegraAlerta(n, n));
                Assert.True(Grava.ComandosParaEnvio(new Maskara.Comandos { codigoEmpRastrea = n, codigoMonitoracao = n, codigoVeiculo = n, codigoRastreador = "R" + n,
                    numeroPlaca = "P" + n, codigoComando = n, descricaoComando = "Cmd", descricaoComandoBIN = "BIN", IdExterno = i }));
                Assert.True(Grava.IdEnvioRecebido(cmdVeic, i.ToString()));
                Assert.True(Grava.AtualizaUltimoIdEnvioDoComando(cmdVeic, i));
                Assert.True(Grava.AtualizaStatusEventoVeiculo(n, n, "R" + n, "Sirene", i % 2));
                Assert.True(Grava.AlvoEmbarcado(0, null, i, "2", "-23", "-46", "Rua", "1", "Centro", "01000000", "", "", 1, 0, 0, n, 0, "Alvo", n));
                Assert.True(Grava.AcessoriosNoVeiculo(n, n, 100 + i));
                Assert.True(Grava.AtualizaLayoutDoVeiculo(n, n, i));
                // AtualizaParamEmpRastrea returns nothing to assert, so its effect is checked
                // through CDULTPOS on the next line.
                Grava.AtualizaParamEmpRastrea(new Maskara.ParamEmpRastrea { Id = id, codigoEmpRastrea = n, idSeqPosicao = i });
                Assert.Equal(i, Convert.ToInt32(Banco.Valor("SELECT CDULTPOS FROM ParamEmpRastrea WHERE id = @p0", id)));
                // GravaLogOcorrencia with these arguments throws SqlException every round; the
                // throwing path must give its connection back too.
                Assert.Throws<SqlException>(() => GravaLog.GravaLogOcorrencia(true, n, "Rotina", "Regra", null, "Acao"));
                if (i == 1) conexoes = ConexoesAoBanco();
            }
            // At least one connection stays open in the pool, and no more are open than after
            // round one.
            Assert.InRange(ConexoesAoBanco(), 1, conexoes);

            // A coordinate that is not a number fails the insert after the connection opened.
            for (int i = 1; i <= 20; i++)
                Assert.False(Grava.AlvoEmbarcado(0, null, i, "2", "norte", "-46", "Rua", "1", "Centro", "01000000", "", "", 1, 0, 0, n, 0, "Alvo", n));
            // The failed inserts may not grow the pool beyond the count from the first round
            // either.
            Assert.InRange(ConexoesAoBanco(), 1, conexoes);
        }
    }
}
