using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

// Classe para realizar transações com o banco de dados TECNOLOGIA
namespace ClasseBiblioteca
{
    /// <summary>
    /// Every method except AbreConexao and FechaConexao catches its errors and passes them to
    /// Grava.LogDecorrencias. Failures reach the caller as false, null or an empty result, not as
    /// exceptions.
    /// </summary>
    public class BDTransactionTecnologia
    {
        /// <summary>
        /// A missing "ConnectionDBTecnologia" entry makes the indexer return null, and construction
        /// throws NullReferenceException.
        /// </summary>
        private string conectaBanco = System.Configuration.ConfigurationManager.ConnectionStrings["ConnectionDBTecnologia"].ToString();

        // Conexão com o banco de dados
        SqlConnection conexao = new SqlConnection();

        // Comando para execução no banco (por enquanto SQL)
        SqlCommand comando = new SqlCommand();
        
        // DataSet - Dados retornados do SQL
        SqlDataAdapter adapter = null;
        DataSet dataset = null;

        // Comando de comunicação
        public SqlCommand Comando
        {
            get { return comando; }
            set { comando = value; }
        }

        // Recupera todo a listagem de dados na memória
        public DataSet Dataset
        {
            get { return dataset; }
            set { dataset = value; }
        }

        // Recupera erro SQL
        private string msgErro = string.Empty;

        public string MsgErro
        {
            get { return msgErro; }
            set { msgErro = value; }
        }

        // Construtor
        public BDTransactionTecnologia() { }

        // Construtor com parametros de instancia de Dataset
        public BDTransactionTecnologia(bool bIInstancia)
        {
            if (bIInstancia)
            {
                adapter = new SqlDataAdapter();
                dataset = new DataSet();
            }
        }

        // Função que realiza a conexão com o banco de dados
        public Boolean AbreConexao()
        {
            Boolean bRetorno = false;

            // Abre conexão
            if (conexao != null && conexao.State != ConnectionState.Open)
            {
                // ConnectionString may only be changed while the connection is closed, which the
                // State test ensures.
                conexao.ConnectionString = conectaBanco;
                conexao.Open();
                bRetorno = true;
            }

            return bRetorno;
        }

        // Função que realiza o fechamento do banco de dados
        public void FechaConexao()
        {
            if (conexao.State == ConnectionState.Open)
            {
                if (comando.Connection != null) comando.Connection.Close();
                comando.Dispose();
                conexao.Dispose();
            }
        }


        // SELECT
        // Função que retorna a execução do SELECT - De Sucesso ou Erro - Realiza o select e não retorna resultado
        public Boolean selectSQL(string strSelect)
        {
            Boolean bRetorno = false;
            try
            {
                // CommandTimeout is in seconds: 30000 s is 500 minutes, about 8 h 20 min. comando
                // keeps the value, so InsertSQL and UpdateSQL, which never set it, run with 30000
                // after any other call and with the 30 s default on a fresh instance.
                comando.CommandTimeout = 30000;
                comando.CommandText = strSelect;
                comando.Connection = conexao;
                comando.CommandType = CommandType.Text;

                // Executa reader
                SqlDataReader read = comando.ExecuteReader();
                bRetorno = read.HasRows;
                read.Close();
            }
            catch (Exception ex)
            {
                // Gravar log
                Grava.LogDecorrencias(true,
                    Funcao.RecuperaCodigoEmpresaRastreamento(""),
                    "selectSQL",
                    "Ao consultar o SQL: " + strSelect,
                    "Erro:" + ex.Message,
                    "Informar equipe Integração.");
            }

            // False both when no row came back and when the query failed.
            return bRetorno;
        }

        // EXECUTA SQL
        // Função que retorna a execução - De Sucesso ou Erro - Realiza Insert, Update, Delete, SP
        public Boolean executaSQL(string strSQL, int intTpExec)
        {
            // Parameters on comando are not cleared, so those set by the caller or left by
            // InsertSQL/UpdateSQL are sent too.
            Boolean bRetorno = false;

            try
            {
                comando.CommandTimeout = 30000;
                comando.CommandText = strSQL;
                comando.Connection = conexao;
                // 1 runs strSQL as text; any other value keeps the CommandType set on Comando.
                if (intTpExec == 1)
                    comando.CommandType = CommandType.Text;
                // ExecuteNonQuery returns 0 when no row matched and -1 for a SELECT or under SET
                // NOCOUNT ON, so false does not by itself mean failure.
                bRetorno = comando.ExecuteNonQuery() > 0;
            }
            catch (Exception ex)
            {
                // Gravar log
                Grava.LogDecorrencias(true,
                    Funcao.RecuperaCodigoEmpresaRastreamento(""),
                    "executaSQL",
                    "Ao executar o SQL: " + strSQL,
                    "Erro:" + ex.Message,
                    "Informar equipe Integração.");
            }

            return bRetorno;
        }

        // Função que retorna o SqlDataReader do SQL exec
        // MODIFICAÇÃO: 10/10/2009 - #ADICIONADO O IF PARA FORMATAR O TIPO DE PROC PARA TEXT
        public SqlDataReader executaSQLDataReader(string strSQL, int intTpExec)
        {
            // Null on failure, so callers must check before reading. An open reader holds conexao
            // until the caller closes it.
            SqlDataReader reader = null;

            try
            {
                comando.CommandTimeout = 30000;
                comando.CommandText = strSQL;
                comando.Connection = conexao;
                if (intTpExec == 1)
                    comando.CommandType = CommandType.Text;
                reader = comando.ExecuteReader();
            }
            catch (Exception ex)
            {
                // Gravar log
                Grava.LogDecorrencias(true,
                    Funcao.RecuperaCodigoEmpresaRastreamento(""),
                    "executaSQLDataReader",
                    "Ao executar o SQL: " + strSQL,
                    "Erro:" + ex.Message,
                    "Informar equipe Integração.");
            }

            return reader;
        }

        // Função que retorna a execução do SELECT - De Sucesso ou Erro
        public DataTable selectDataTable(string strSelect)
        {
            // Instancia do DataTable
            DataTable dt = new DataTable();

            try
            {
                comando.CommandTimeout = 30000;
                comando.CommandText = strSelect;
                comando.Connection = conexao;
                comando.CommandType = CommandType.Text;

                // Carregando o retorno da consulta no DataTable
                dt.Load(comando.ExecuteReader());
            }
            catch (Exception ex)
            {
                // Gravar log
                Grava.LogDecorrencias(true, Funcao.RecuperaCodigoEmpresaRastreamento(""), "selectDataTable", "Ao consultar o SQL: " + strSelect, "Erro:" + ex.Message, "Informar equipe Integração.");
            }

            // A failed query returns an empty table, the same as a query with no rows.
            return dt;
        }

        // Função que retorna a execução do SELECT - De Sucesso ou Erro
        public SqlDataReader selectDataReader(string strSelect)
        {
            // Null when the query fails, and the caller has to close a returned reader before
            // issuing the next command.
            SqlDataReader reader = null;

            try
            {
                comando.CommandTimeout = 30000;
                comando.CommandText = strSelect;
                comando.Connection = conexao;
                comando.CommandType = CommandType.Text;
                reader = comando.ExecuteReader();
            }
            catch (Exception ex)
            {
                // Gravar log
                Grava.LogDecorrencias(true,
                    Funcao.RecuperaCodigoEmpresaRastreamento(""), 
                    "selectDataReader",
                    "Ao consultar o SQL: " + strSelect,
                    "Erro:" + ex.Message,
                    "Informar equipe Integração.");
            }

            return reader;
        }

        // Função que retorna a execução do SELECT (Manipulando Dataset) - De Sucesso ou Erro
        public DataSet selectDataSet(string strSelect)
        {
            // Instancia do DataSet
            DataSet ds = new DataSet();

            // Fill runs the adapter's own command built from strSelect, so neither the 30000
            // timeout nor comando's parameters apply to it. Fill opens and closes conexao itself
            // when it is closed.
            try
            {
                // Passando o SQL para executação no comando
                comando.CommandTimeout = 30000;
                comando.CommandText = strSelect;
                comando.Connection = conexao;
                comando.CommandType = CommandType.Text;

                // Carregando o strSelect 
                adapter = new SqlDataAdapter(strSelect, conexao);

                // Preenche dataset
                adapter.Fill(ds);
            }
            catch (Exception ex)
            {
                // Gravar log
                Grava.LogDecorrencias(true,
                    Funcao.RecuperaCodigoEmpresaRastreamento(""),
                    "selectDataSet",
                    "Ao consultar o SQL: " + strSelect,
                    "Erro:" + ex.Message,
                    "Informar equipe Integração.");
            }

            return ds;
        }


        // INSERT INTO
        // Função que realiza o insert no objeto informado com os parametros passados
        public Boolean InsertSQL(string tabela, string campos, Object[] valores)
        {
            // Two values give "insert into T(a,b)values(@Param0,@Param1)"; campos must name
            // valores.Length columns in order. An empty valores leaves "values(" unclosed, so
            // execution throws and false is returned.
            Boolean bRetorno = false;

            // Declared outside the try so the catch can log the statement built so far. It is
            // still empty if the failure came before the statement was built.
            string SQL = string.Empty;

            try
            {
                // Montando comando SQL do INSERT
                SQL = "insert into " + tabela + "(" + campos + ")values(";

                // Montando quantidade de parametros
                for (int i = 0; i < valores.Length; i++)
                {
                    SQL = SQL + "@Param" + i.ToString();

                    if (i == valores.Length - 1)
                        SQL = SQL + ")";
                    else
                        SQL = SQL + ",";
                }

                // Informando parametros do comando
                comando.Connection = conexao;
                comando.CommandText = SQL.Trim();
                comando.CommandType = CommandType.Text;
                comando.Parameters.Clear();

                // Montando parametros do SQL
                for (int i = 0; i < valores.Length; i++)
                {
                    // Null is sent as DBNull.Value, since a null parameter value counts as not
                    // supplied.
                    comando.Parameters.AddWithValue("Param" + i.ToString(), valores[i] ?? DBNull.Value);
                }

                // Executa insert
                comando.ExecuteNonQuery();

                // Sucesso na execução
                bRetorno = true;
            }
            catch (Exception ex)
            {
                // Gravar log
                Grava.LogDecorrencias(true,
                    Funcao.RecuperaCodigoEmpresaRastreamento(""), 
                    "InsertSQL",
                    "Ao dar insert do SQL: " + SQL,
                    "Erro:" + ex.Message,
                    "Informar equipe Integração.");
            }
            return bRetorno;
        }

        // UPDATE SQL
        // Função que realiza o update no objeto informado com os parametros passados
        public Boolean UpdateSQL(string tabela, string campos, Object[] valores, string chave)
        {
            // chave is appended as given and carries its own WHERE; an empty chave leaves no
            // filter. For "a,b,c", qntCampos is 2 and the result is "a = @Param0,b = @Param1,c =
            // @Param2".
            Boolean bRetorno = false;

            string SQL = string.Empty;

            try
            {
                // Variavel que controla quantidade de campos
                int qntCampos = 0;

                // Variavel que monta campos SQL
                string camposSQL = string.Empty;

                // Variavel que recebe variavel "campos" passada como parametro
                string campo = campos;

                // Contador para contar quantidade de campos para update
                // EXAMPLE: "cod, login" -> Tem 1 virgula, ou seja, tem 2 campos
                for (int i = 0; i < campos.Length; i++)
                {
                    if (campos[i] == ',')
                        qntCampos++;
                }

                // Variavel para montagens de substituição
                for (int i = 0; i < qntCampos; i++)
                {

                    if (i < qntCampos - 1)
                    {
                        camposSQL = camposSQL + campo.Substring(0, campo.IndexOf(',')) + " = @Param" + i.ToString() + ",";

                        campo = campo.Remove(0, campo.IndexOf(',') + 1);
                    }
                    else
                    {
                        // The last pass keeps the comma in campo so it separates the final field
                        // added after the loop. For "cod, login" this gives "cod = @Param0, login
                        // = @Param1".
                        camposSQL = camposSQL + campo.Substring(0, campo.IndexOf(',')) + " = @Param" + i.ToString();

                        campo = campo.Remove(0, campo.IndexOf(','));
                    }
                }

                // Retirar virgula do ultimo campo
                camposSQL = camposSQL + campo.Substring(0, campo.Length) + " = @Param" + qntCampos.ToString();

                // Montando comando SQL do UPDATE
                SQL = "update " + tabela + " set " + camposSQL + " " + chave;

                // Informando parametros do comando
                comando.Connection = conexao;
                comando.CommandText = SQL.Trim();
                comando.CommandType = CommandType.Text;
                comando.Parameters.Clear();

                // Montando parametros do SQL
                for (int i = 0; i < valores.Length; i++)
                {
                    // Values beyond the field count still become @ParamN and can be used in chave.
                    // Too few values make execution throw and return false.
                    comando.Parameters.AddWithValue("Param" + i.ToString(), valores[i] ?? DBNull.Value);
                }

                // Executa update
                comando.ExecuteNonQuery();

                // Sucesso na execução
                bRetorno = true;
            }
            catch (Exception ex)
            {
                // Gravar log
                Grava.LogDecorrencias(true,
                    Funcao.RecuperaCodigoEmpresaRastreamento(""), 
                    "UpdateSQL",
                    "Ao dar update do SQL: " + SQL,
                    "Erro:" + ex.Message,
                    "Informar equipe Integração.");
            }
            return bRetorno;
        }
    }
}
