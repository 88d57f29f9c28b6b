using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;

namespace ClasseBiblioteca
{
    /// <summary>
    /// Wrapper over the "ConnectionDBTecnologia" connection string. Every method shares one
    /// connection and one command, and each call overwrites the command text and type.
    /// </summary>
    public class BancoTecnologia
    {
        private string _msgErro;

        public SqlDataReader Reader
        {
            get { return reader; }
            set { reader = value; }
        }
        public static BancoTecnologia Insert;
        public static BancoTecnologia Update;
        public static BancoTecnologia Delete;
        public static BancoTecnologia Consulta;
        public SqlCommand Comando
        {
            get { return comando; }
            set { comando = value; }
        }
        public DataSet Dataset
        {
            get { return dataset; }
            set { dataset = value; }
        }
        public string MsgErro
        {
            get { return _msgErro; }
            set { _msgErro = value; }
        }

        /// <summary>
        /// página de configuração do site, onde esta configurada a conexão com o banco de dados [ConnectionInfo]
        /// </summary>
        string strConexao = ConfigurationManager.ConnectionStrings["ConnectionDBTecnologia"].ToString();

        /// <summary>
        /// objeto de conexão com o sql server
        /// </summary>
        SqlConnection conexao = new SqlConnection();

        /// <summary>
        /// objeto que realiza a execução de comandos sql.
        /// </summary>
        SqlCommand comando = new SqlCommand();

        /// <summary>
        /// objeto que armazena os valores recuperados do banco de dados
        /// </summary>
        SqlDataReader reader = null;

        /// <summary>
        /// objeto que retorna linhas e colunas de uma tabela virtual
        /// </summary>
        SqlDataAdapter adapter = new SqlDataAdapter();

        /// <summary>
        /// dataset, responável por armazenar os dados recuperados no banco de dados
        /// </summary>
        DataSet dataset = null;

        public BancoTecnologia()
        {

        }

        /// <summary>
        /// Passing true creates the DataSet that selectSQL(String, CommandType) fills. With the
        /// parameterless constructor, Dataset stays null.
        /// </summary>
        public BancoTecnologia(bool bIInstancia)
        {
            if (bIInstancia)
            {
                adapter = new SqlDataAdapter();
                dataset = new DataSet();
            }
        }

        /// <summary>
        /// Realiza a abertura da conexão com o banco de dados
        /// </summary>
        /// <returns>verdadeiro se a conexão foi realizada</returns>
        public bool AbreConexao()
        {
            bool ret = false;

            try
            {
                if (this.conexao != null)
                {
                    // Returns true only when this call opened the connection. An already open
                    // connection gives false, and selectSQL, selectDataTable, selectDataReader and
                    // selectDataSet then skip their query. Open failures go to MsgErro instead of
                    // being thrown.
                    if (this.conexao.State != ConnectionState.Open)
                    {
                        // Assigned before every Open because the same object is reopened after
                        // fecharConexao.
                        this.conexao.ConnectionString = strConexao;
                        this.conexao.Open();
                        ret = true;
                    }
                }
            }
            catch (Exception ex)
            {
                this._msgErro = ex.Message;
            }

            return ret;
        }

        /// <summary>
        /// Executa comando sql (INSERT, UPDATE, DELETE)
        /// </summary>
        /// <param name="strSQL">comando SQL</param>
        /// <param name="intTpExec">1=Query SQL com DataReader; 2=Query SQL; 3=Procedure com DataReader; 4=Procedure</param>
        /// <returns>verdadeiro se foi executado com sucesso</returns>
        public bool executaSQL(string strSQL, int intTpExec)
        {
            // For intTpExec, 1 and 3 put the result in Reader, while 2 and 4 run without results.
            // 1 and 2 take SQL text, and 3 and 4 take a procedure name. 1 and 3 leave the connection
            // open for Reader; call fecharConexao after reading it. Exceptions propagate after the
            // connection is closed.
            bool ret = false;

            try
            {
                // The result of AbreConexao is not checked, so an already open connection is used
                // as it is.
                AbreConexao();
                this.comando.CommandText = strSQL;
                this.comando.Connection = conexao;

                if (intTpExec == 1)//query pura SQL - retorna DataReader
                {
                    this.comando.CommandType = CommandType.Text;
                    this.reader = this.comando.ExecuteReader();
                }
                else if (intTpExec == 2)//query pura SQL - Retorna bool.
                {
                    this.comando.CommandType = CommandType.Text;
                    this.comando.ExecuteNonQuery();
                    fecharConexao();
                }
                else if (intTpExec == 3)//query renderizada - retorna DataReader
                {
                    this.comando.CommandType = CommandType.StoredProcedure;
                    reader = this.comando.ExecuteReader();
                }
                else if (intTpExec == 4)//query renderizada - Retorna bool.
                {
                    this.comando.CommandType = CommandType.StoredProcedure;
                    this.comando.ExecuteNonQuery();
                    fecharConexao();
                }

                ret = true;
            }
            catch
            {
                fecharConexao();
                throw;
            }

            return ret;
        }

        /// <summary>
        /// Executa uma consulta sql (sql simples)
        /// </summary>
        /// <param name="strSelect">comando SQL</param>
        /// <returns>verdadeiro se a consulta foi executada; os resultados ficam em Reader</returns>
        public bool selectSQL(string strSelect)
        {
            bool ret = false;

            try
            {
                // On success the reader is left open on an open connection. Read it through the
                // Reader property, then call fecharConexao.
                if (this.AbreConexao())
                {
                    comando.CommandText = strSelect;
                    comando.Connection = conexao;
                    comando.CommandType = CommandType.Text;
                    reader = comando.ExecuteReader();
                    ret = true;
                }
            }
            catch (Exception ex)
            {
                this._msgErro = ex.Message;
                this.fecharConexao();
            }

            return ret;
        }

        /// <summary>
        /// Executa uma consulta sql (sql simples)
        /// </summary>
        /// <param name="strSelect">comando SQL</param>
        /// <returns>datatable com os resultados caso a consulta seja executada, caso contrario vazio</returns>
        public DataTable selectDataTable(string strSelect)
        {
            DataTable _dtResultado = new DataTable();

            try
            {
                if (this.AbreConexao())
                {
                    comando.CommandText = strSelect;
                    comando.Connection = conexao;
                    comando.CommandType = CommandType.Text;

                    reader = comando.ExecuteReader();
                    // Load reads every row before fecharConexao runs below, so the returned table
                    // stays usable after the connection is disposed. On failure the table is empty
                    // and MsgErro is set.
                    _dtResultado.Load(reader);
                }
            }
            catch (Exception ex)
            {
                this._msgErro = ex.Message;
            }

            this.fecharConexao();

            return _dtResultado;
        }

        public SqlDataReader selectDataReader(string strSelect)
        {
            try
            {
                if (this.AbreConexao())
                {
                    comando.CommandText = strSelect;
                    comando.Connection = conexao;
                    comando.CommandType = CommandType.Text;
                    // The reader is left open on an open connection; call fecharConexao after
                    // reading it.
                    reader = comando.ExecuteReader();
                }
            }
            catch (Exception e)
            {
                this._msgErro = e.Message;
                this.fecharConexao();
            }

            return reader;
        }
        /// <summary>
        /// Executa uma consulta sql (sql simples)
        /// </summary>
        /// <param name="strSelect">comando SQL</param>
        /// <returns>dataset com os resultados caso a consulta seja executada, caso contrario vazio</returns>
        public DataSet selectDataSet(string strSelect)
        {
            DataSet _dsResultado = new DataSet();

            try
            {
                if (this.AbreConexao())
                {
                    this.comando.CommandText = strSelect;
                    this.comando.Connection = conexao;
                    this.comando.CommandType = CommandType.Text;

                    // The adapter builds its own command from strSelect. Fill leaves an already
                    // open connection open, so fecharConexao below closes it.
                    this.adapter = new SqlDataAdapter(strSelect, conexao);
                    this.adapter.Fill(_dsResultado);
                }
            }
            catch (Exception ex)
            {
                this._msgErro = ex.Message;
            }

            this.fecharConexao();

            return _dsResultado;
        }


        /// <summary>
        /// Executa a consulta para preenchimento do Dataset
        /// </summary>
        /// <param name="SQL">comando SQL ou nome da procedure</param>
        /// <param name="type">tipo do comando</param>
        /// <returns>verdadeiro se o Dataset foi preenchido</returns>
        public bool selectSQL(String SQL, CommandType type)
        {
            bool retorno = false;

            this.AbreConexao();

            comando.Connection = conexao;

            comando.CommandText = SQL.Trim();

            comando.CommandType = type;

            // Needs an instance built with BancoTecnologia(true). Otherwise dataset is null, Fill
            // fails, and the method returns false with MsgErro set. Fill appends rows to tables
            // already in Dataset, so repeated calls accumulate rows.
            this.adapter.SelectCommand = comando;

            try
            {
                this.adapter.Fill(this.dataset);
                retorno = true;
            }
            catch (Exception ex)
            {
                this._msgErro = "selectSQL" + ex.Message;
            }

            this.fecharConexao();

            return retorno;
        }

        /// <summary>
        /// Efetuar a inserção de dados no banco de dados     
        /// Obs: Os valores sempre devem estar sempre de acordo com os campos em tabela.
        /// </summary>
        /// <param name="tabela">Nome da Tabela a ser Inserida</param>
        /// <param name="campos">Campos da tabela do banco de dados a serem inseridos</param>
        /// <param name="valores">Array contendo valores a serem inseridos</param>
        /// <returns>Verdadeiro - caso seja executado</returns>
        public bool InsertSQL(String tabela, String campos, object[] valores)
        {
            this.AbreConexao();

            try
            {
                // For example, tabela "T", campos "a,b" and two values give "insert into
                // T(a,b)values(@Param0,@Param1)". valores needs at least one entry and one entry
                // per field, in the same order.
                string textoComando = "insert into " + tabela + "(" + campos + ")values(";

                for (int i = 0; i < valores.Length; i++)
                {
                    textoComando += "@Param" + i;

                    if (i == valores.Length - 1)
                        textoComando += ")";
                    else textoComando += ",";
                }

                comando.Connection = conexao;
                comando.CommandText = textoComando.Trim();
                comando.CommandType = CommandType.Text;
                comando.Parameters.Clear();

                for (int i = 0; i < valores.Length; i++)
                {
                    // Each name matches the @ParamN placeholder at the same index.
                    comando.Parameters.AddWithValue("Param" + i, valores[i] ?? DBNull.Value);
                }

                comando.ExecuteNonQuery();
                this.conexao.Close();

                return true;
            }
            catch (Exception err)
            {
                // The exception reaches the caller after finally has closed the connection.
                throw err;
            }
            finally
            {
                conexao.Close();
            }
        }

        /// <summary>
        /// Efetuar a atualização de dados no banco de dados
        /// Obs: Os valores sempre devem estar sempre de acordo com os campos da tabela.
        /// </summary>
        /// <param name="tabela">Nome da Tabela a ser Atualizada</param>
        /// <param name="campos">Campos da tabela do banco de dados a serem atualizados</param>
        /// <param name="valores">Array contendo valores a serem alterados</param>
        /// <param name="chave">condição para atualização de dados (where ...)</param>
        /// <returns>Verdadeiro - caso seja executado</returns>
        public bool UpdateSQL(string tabela, string campos, object[] valores, string chave)
        {
            bool retorno = false;

            this.AbreConexao();

            try
            {
                int i = 0;
                string sqlCampos = "";
                string auxCampos = campos;

                // Counts the commas, so i is the number of fields minus one and the last field
                // gets @Param{i}.
                for (int cont = 0; cont < campos.Length; cont++)
                {
                    if (campos[cont] == ',')
                    {
                        i++;
                    }
                }

                // For example, campos "a,b,c" gives i = 2. The first pass yields "a = @Param0,"
                // and leaves "b,c". The last pass yields "b = @Param1" but removes only up to the
                // comma, leaving ",c", so the final append adds ",c = @Param2" and closes the
                // list.
                for (int cont = 0; cont < i; cont++)
                {
                    if (cont < i - 1)
                    {
                        sqlCampos += auxCampos.Substring(0, auxCampos.IndexOf(',')) + " = @Param" + cont + ",";
                        auxCampos = auxCampos.Remove(0, auxCampos.IndexOf(',') + 1);
                    }
                    else
                    {
                        sqlCampos += auxCampos.Substring(0, auxCampos.IndexOf(',')) + " = @Param" + cont;
                        auxCampos = auxCampos.Remove(0, auxCampos.IndexOf(','));
                    }
                }

                sqlCampos += auxCampos.Substring(0, auxCampos.Length) + " = @Param" + i;

                // chave is appended verbatim, so it must carry its own WHERE. An empty chave
                // updates every row.
                string textoComando = "update " + tabela + " set " + sqlCampos + " " + chave;

                comando.Connection = conexao;
                comando.CommandText = textoComando.Trim();
                comando.CommandType = CommandType.Text;
                comando.Parameters.Clear();

                // valores must hold one value per field, in campos order.
                for (int cont = 0; cont < valores.Length; cont++)
                {
                    comando.Parameters.AddWithValue("Param" + cont, valores[cont] ?? DBNull.Value);
                }

                comando.ExecuteNonQuery();
                this.conexao.Close();

                retorno = true;
            }
            catch (Exception err)
            {
                throw err;
            }
            finally
            {
                conexao.Close();
            }

            return retorno;
        }

        /// <summary>
        /// Fecha a conexão com o banco de dados
        /// </summary>
        public void fecharConexao()
        {
            // Does nothing unless the connection is open. When open, it disposes both the command
            // and the connection.
            if (this.conexao.State == ConnectionState.Open)
            {
                if (this.comando.Connection != null) this.comando.Connection.Close();
                this.comando.Dispose();
                this.conexao.Dispose();
            }
        }
    }
}
