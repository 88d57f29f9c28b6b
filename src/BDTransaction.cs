using System;
using System.Collections.Generic;
using System.Linq;
using System.Configuration;
using System.Data.SqlClient;
using System.Data;

namespace ClasseBiblioteca
{
    /// <summary>
    /// Classe responsavel por comandos SQL para o Banco de Dados
    /// </summary>
    public class BDTransaction
    {
        #region Propriedades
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
            get { return msgErro; }
            set { msgErro = value; }
        }
        #endregion

        //Aqui esta configurado o caminho da connectString apartir do Web.config - Realizar o alerta para setar no Iis
        string conectaBanco = ConfigurationManager.ConnectionStrings["elvilorConnectionString"].ToString();

        //Objeto responsavel pela conexão do Banco de Dados
        //Tambem deve ser feito a importação SqlClient apartir do Using
        SqlConnection conexao = new SqlConnection(); //Creating object to connect with DataBase
        /// <summary>
        /// One connection and one command serve every call. AbreConexao opens conexao and binds
        /// comando to it, so AbreConexao must run first and FechaConexao afterwards.
        /// </summary>
        SqlCommand comando = new SqlCommand();

        //SqlDataAdapter trabalho com arquitetura em memoria, assim que abrir a 
        //conexão com o banco, e executar o comando sql, assim que sair do select, 
        //ele ja fecha a conexão e joga o valor consultado para o dataset
        //Objeto utilizado em escala, preenchimento de grid.
        SqlDataAdapter adapter = null; //Ler informações do banco e jogar na memória

        //Objeto responsavel por armazenar os dados recuperados do Banco de Dados
        DataSet dataset = null;

        //Retorno da mensagem de erro
        private string msgErro = String.Empty;

        public BDTransaction()
        {
        }

        //Este construtor é responsavel por inicializar os objetos adapter e dataSet
        public BDTransaction(bool bIInstancia)
        {
            // Without true, Dataset stays null.
            if (bIInstancia)
            {
                this.adapter = new SqlDataAdapter(); //Ler informações do banco e jogar na memória
                this.dataset = new DataSet(); //Armazenar valores recuperados e realizar manipulação locamente
            }
        }

        #region "acesso aos dados"

        /*Este metodo é responsavel por abrir a conexão com o banco de dados. Sendo assim ele irá obter as
         * informações contidas nas variaveis string e realizar a conexão com o banco de dados, o mesmo tambem 
         * verifica se a conexão ja não esta aberta. Caso a conexão estiver aberta ele não abre uma nova, está
         * sendo feito a validação para que possa ser aberta somente uma conexão com banco de dados.*/
        public bool AbreConexao()
        {
            bool ret = false;

            if (this.conexao != null)
            {
                // Returns true only when this call opened the connection and false for one already
                // open. Open failures are not caught and reach the caller.
                if (this.conexao.State != ConnectionState.Open)
                {
                    this.conexao.ConnectionString = this.conectaBanco;
                    this.conexao.Open();
                    this.comando.Connection = this.conexao;
                    ret = true;
                }
            }

            return ret;
        }

        /*método para fechar conexão com o banco de dados aberta anteriormente.*/
        public void FechaConexao()
        {
            if (this.conexao.State == ConnectionState.Open)
            {
                if(this.comando.Connection != null) this.comando.Connection.Close(); //fecha conexão do comando
                this.comando.Dispose(); //Desativa o objeto comando de conexão a BD
                this.conexao.Dispose(); //Desativa o objeto conexão ao BD
            }
        }


        #region "TratamentoStoreProdure"

        /*Método para realizar a consulta no banco de dados. Irá receber como parametro uma consulta escrita em 
        SQL, e retornar verdadeiro caso a consulta retorne registros.*/
        public bool selectSQL(String strSelect)
        {
            bool ret = false;
            // Errors are logged through Grava.LogDecorrencias with the SQL text and then
            // swallowed, so the caller only sees false.
            try
            {
                // CommandTimeout is in seconds, so 30000 s is 8 h 20 min. Every query method here
                // sets the same value.
                this.comando.CommandTimeout = 30000;
                this.comando.CommandText = strSelect; //Select enviando a partir da ConsultaSQL
                this.comando.Connection = this.conexao; //De acordo com a conexão declarada e aberta - AbreConexao()
                this.comando.CommandType = System.Data.CommandType.Text;
                SqlDataReader _dsReader = this.comando.ExecuteReader(); //Executa a consulta SQL e joga o que é retornado na memória e leitura 
                // Only whether rows exist is reported. The reader is closed before returning
                // because a connection without MARS allows one open reader at a time, and the next
                // command on comando would fail otherwise.
                ret = _dsReader.HasRows;
                if (!_dsReader.IsClosed) _dsReader.Close();
            }
            catch (Exception ex)
            {
                //[16/12/2013] Deixar o método sempre continuar!
                Grava.LogDecorrencias(true, Funcao.RecuperaCodigoEmpresaRastreamento(""), "selectSQL", "Ao consultar o SQL: " + strSelect, "Erro:" + ex.Message, "Informar equipe Integração.");
            }
            return ret;
        }



        /*Este método é responsavel por realizar a execução dos scripts inseridos na variavel pela página em questão
        * tendo como parametro uma string contendo o script que deverá ser executado e a tipagem da execução
        * (1 = comando SQL em texto; outro valor mantém o CommandType do Comando).*/
        public bool executaSQL(string strSQL, int intTpExec = 1){
            bool ret = false;

            try
            {
                this.comando.CommandTimeout = 30000;
                this.comando.CommandText = strSQL; //Select enviando a partir da ConsultaSQL
                this.comando.Connection = this.conexao; //De acordo com a conexão declarada e aberta - AbreConexao()

                // intTpExec 1 runs strSQL as text. Any other value keeps the CommandType set on
                // Comando, for example StoredProcedure, as executaSQLDataReader does.
                if (intTpExec == 1)
                    this.comando.CommandType = System.Data.CommandType.Text;
                // True only when at least one row was affected, so an UPDATE that matches no
                // row returns false, just as an error does.
                ret = this.comando.ExecuteNonQuery() > 0;
            }
            catch (Exception ex)
            {

                //[16/12/2013] Deixar o método sempre continuar!
                if (!ex.Message.Contains("duplicate key"))
                {
                    // Errors mentioning "duplicate key" skip the log but still return false.
                    Grava.LogDecorrencias(true, Funcao.RecuperaCodigoEmpresaRastreamento(""), "executaSQL", "Ao executa o SQL: " + strSQL, "Erro:" + ex.Message, "Informar equipe Integração.");
                }
            }
            return ret;
        }



        public SqlDataReader executaSQLDataReader(string strSQL, int intTpExec)
        {
            SqlDataReader ret = null;

            try
            {
                this.comando.CommandTimeout = 30000;
                this.comando.CommandText = strSQL; //Select enviando a partir da ConsultaSQL
                this.comando.Connection = this.conexao; //De acordo com a conexão declarada e aberta - AbreConexao()

                // For values other than 1, CommandType keeps whatever an earlier call set, which
                // is Text for a fresh command.
                if (intTpExec == 1)
                    this.comando.CommandType = System.Data.CommandType.Text;
                // The reader stays open on the shared connection, so close it before any other
                // command on this instance. The method returns null on error.
                ret = this.comando.ExecuteReader();
            }
            catch (Exception ex)
            {
                //[16/12/2013] Deixar o método sempre continuar!
                Grava.LogDecorrencias(true, Funcao.RecuperaCodigoEmpresaRastreamento(""), "executaSQLDataReader", "Ao executa o SQL: " + strSQL, "Erro:" + ex.Message, "Informar equipe Integração.");
            }
            return ret;
        }

        public DataTable selectDataTable(string strSelect)
        {
            DataTable _dtResultado = new DataTable();
            try
            {
                this.comando.CommandTimeout = 30000;
                this.comando.CommandText = strSelect; //Select enviando a partir da ConsultaSQL
                this.comando.Connection = this.conexao; //De acordo com a conexão declarada e aberta - AbreConexao()
                this.comando.CommandType = System.Data.CommandType.Text;
                // An error yields an empty table, never null.
                _dtResultado.Load(comando.ExecuteReader());
            }
            catch (Exception ex)
            {
                //[16/12/2013] Deixar o método sempre continuar!
                Grava.LogDecorrencias(true, Funcao.RecuperaCodigoEmpresaRastreamento(""), "selectDataTable", "Ao consulta o SQL: " + strSelect, "Erro:" + ex.Message, "Informar equipe Integração.");
            }
            return _dtResultado;
        }

        public SqlDataReader selectDataReader(string strSelect)
        {
            SqlDataReader _dsReader = null;
            try
            {
                this.comando.CommandTimeout = 30000;
                this.comando.CommandText = strSelect; //Select enviando a partir da ConsultaSQL
                this.comando.Connection = this.conexao; //De acordo com a conexão declarada e aberta - AbreConexao()
                this.comando.CommandType = System.Data.CommandType.Text;
                // Same rule as executaSQLDataReader: close the reader before the next command. The
                // method returns null on error.
                _dsReader = comando.ExecuteReader();
            }
            catch (Exception ex)
            {
                //[16/12/2013] Deixar o método sempre continuar!
                Grava.LogDecorrencias(true, Funcao.RecuperaCodigoEmpresaRastreamento(""), "selectDataReader", "Ao consulta o SQL: " + strSelect, "Erro:" + ex.Message, "Informar equipe Integração.");
            }
            return _dsReader;
        }

        public DataSet selectDataSet(string strSelect)
        {
            DataSet _dsResultado = new DataSet();
            try
            {
                this.comando.CommandTimeout = 30000;
                this.comando.CommandText = strSelect; //Select enviando a partir da ConsultaSQL
                this.comando.Connection = this.conexao; //De acordo com a conexão declarada e aberta - AbreConexao()
                this.comando.CommandType = System.Data.CommandType.Text;
                // The adapter builds its own command from strSelect. With the connection already
                // open, Fill leaves it open. An error yields an empty DataSet.
                this.adapter = new SqlDataAdapter(strSelect, this.conexao);
                this.adapter.Fill(_dsResultado);
            }
            catch (Exception ex)
            {
                //[16/12/2013] Deixar o método sempre continuar!
                Grava.LogDecorrencias(true, Funcao.RecuperaCodigoEmpresaRastreamento(""), "selectDataSet", "Ao consulta o SQL: " + strSelect, "Erro:" + ex.Message, "Informar equipe Integração.");
            }

            return _dsResultado;
        }
        #endregion

        #region "TratamentoQuery"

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
            bool ret = false;
            string comandoCompleto = String.Empty;

            try
            {
                //Montagem da Query insert
                comandoCompleto = "insert into " + tabela + "(" + campos + ")values(";

                // For example, tabela "T", campos "a,b" and two values give "insert into
                // T(a,b)values(@Param0,@Param1)". valores needs at least one value and one per
                // field, in order.
                for (int i = 0; i < valores.Length; i++)
                {
                    comandoCompleto += "@Param" + i;

                    if (i == valores.Length - 1)
                        comandoCompleto += ")";
                    else comandoCompleto += ",";
                }

                this.comando.Connection = conexao;
                this.comando.CommandText = comandoCompleto.Trim();
                this.comando.CommandType = System.Data.CommandType.Text;
                this.comando.Parameters.Clear();

                for (int i = 0; i < valores.Length; i++)
                {
                    this.comando.Parameters.AddWithValue("Param" + i, valores[i] ?? DBNull.Value);
                }

                // On failure comandoCompleto goes to the log and the method returns false.
                this.comando.ExecuteNonQuery();
                ret = true;
            }
            catch (Exception ex)
            {
                //Armazena as informações na tabela de log
                Grava.LogDecorrencias(true, Funcao.RecuperaCodigoEmpresaRastreamento(""), "InsertSQL", "Ao dar insert o SQL: " + comandoCompleto, "Erro:" + ex.Message, "Informar equipe Integração.");
            }

            return ret;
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
            bool ret = false;
            string comandoCompleto = String.Empty;

            try
            {
                int i = 0;
                string sqlCampos = string.Empty;
                string auxCampos = campos;

                // The comma count gives the last field's index. For example, "a,b,c" becomes "a =
                // @Param0,b = @Param1,c = @Param2", because the last loop pass leaves ",c" for the
                // final append.
                for (int cont = 0; cont < campos.Length; cont++)
                {
                    if (campos[cont] == ',')
                    {
                        i++;
                    }
                }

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

                // chave is appended verbatim and must include WHERE. An empty chave updates every
                // row.
                comandoCompleto = "update " + tabela + " set " + sqlCampos + " " + chave;
                this.comando.Connection = conexao;
                this.comando.CommandText = comandoCompleto.Trim();
                this.comando.CommandType = System.Data.CommandType.Text;
                this.comando.Parameters.Clear();
                // One value per field, in campos order.
                for (int cont = 0; cont < valores.Length; cont++)
                {
                    this.comando.Parameters.AddWithValue("Param" + cont, valores[cont] ?? DBNull.Value);
                }

                this.comando.ExecuteNonQuery();
                ret = true;
            }
            catch (Exception ex)
            {   //Armazena as informações na tabela de log
                Grava.LogDecorrencias(true, Funcao.RecuperaCodigoEmpresaRastreamento(""), "UpdateSQL", "Ao dar update do SQL: " + comandoCompleto, "Erro:" + ex.Message, "Informar equipe Integração.");
            }

            return ret;
        }
        #endregion
        #endregion


    }
}
