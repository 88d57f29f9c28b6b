using System;
using System.Data;
using System.Data.SqlClient;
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
            dynamic banco = Activator.CreateInstance(tipo, true);
            Assert.True(banco.AbreConexao());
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

            Assert.True(banco.selectSQL("SELECT id FROM " + tabela + " WHERE id = 1"));
            Assert.False(banco.selectSQL("SELECT id FROM " + tabela + " WHERE id = 2"));
            Assert.True(banco.executaSQL("UPDATE " + tabela + " SET nome = 'dois' WHERE id = 1", 1));
            Assert.False(banco.executaSQL("UPDATE " + tabela + " SET nome = 'tres' WHERE id = 2", 1));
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

            Assert.True(banco.InsertSQL(tabela, "id,nome", new object[] { 2, "dois" }));
            banco.Comando.Parameters.Clear();
            Assert.True(banco.UpdateSQL(tabela, "id,nome", new object[] { 3, "tres" }, "where id = 2"));
            DataTable linhas = banco.selectDataTable("SELECT nome FROM " + tabela + " WHERE id = 3");
            Assert.Equal("tres", linhas.Rows[0]["nome"]);
            banco.FechaConexao();
        }

        /// <summary>Creates the table through BancoTecnologia (DDL, mode 2) with one row (1, 'um').</summary>
        static string TabelaTecnologia(string tabela)
        {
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
        }

        [Fact]
        public void BancoTecnologiaLeComAConexaoAbertaAteFechar()
        {
            string sql = TabelaTecnologia("TesteTecnologiaLe");

            var banco = new BancoTecnologia();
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
            var cheio = new BancoTecnologia(true);
            Assert.True(cheio.selectSQL(sql, CommandType.Text));
            Assert.Equal(1, cheio.Dataset.Tables[0].Rows.Count);
        }

        [Fact]
        public void BancoTecnologiaExecutaProcedure()
        {
            var procedure = new BancoTecnologia();
            procedure.Comando.Parameters.AddWithValue("@Campo", "cdTesteTecnologia");
            Assert.True(procedure.executaSQL("BuscaId", 4));
            Assert.True(procedure.executaSQL("BuscaId", 3));
            Assert.True(procedure.Reader.Read());
            Assert.Equal(2, procedure.Reader["NovoCod"]);
            procedure.fecharConexao();
        }
    }
}
