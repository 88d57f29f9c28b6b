/*
 * Writes tracking-integration records to SQL Server: macro definitions (MacroOmnilink, MacroCli),
 * drivers (IntegraMotorista), embedded-action layouts, temperature history, a layout flag and
 * non-conformity alerts. The insert methods for macros, drivers and layouts share one pattern:
 * open a new BDTransaction, run a select on its single command to look for an existing row, close
 * the reader, clear the parameters and insert only when nothing matched. Several methods branch on
 * the tracking company code, using a different duplicate key and different columns for each code.
 * Exceptions raised inside each try block go to LogDecorrencias, so the caller only sees false,
 * and false also covers "already stored" and "nothing qualified". Temperatura and
 * AlertaComandoNaoEnviado first resolve the tracker's monitoring through Consulta before they
 * write anything.
 */
using System;
using System.Linq;

using System.Data;
using System.Data.SqlClient;

namespace ClasseBiblioteca
{
    public static partial class Grava
    {

        /// <summary>
        /// Responsavel por inserir dados tabela MacroOmnilink.
        /// </summary>
        /// <param name="pcodigoEmpRastrea">Codigo da empresa rastreadora </param>
        /// <param name="pnumeroContaEmpRastrea">Numero da Conta da empresa rastrerara</param>
        /// <param name="pnumeroSequenciaMacro">Numero de sequencia da Macro</param>
        /// <param name="pnumeroMacro">Numero da macro</param>
        /// <param name="pdescricaoMacro">Descrição da macro</param>
        /// <param name="pdescricaoLayoutMacro">Layout da macro</param>
        /// <param name="pqtdadeDeCampo">Quantidade de campo da macro</param>
        /// <param name="ptipoMacro">Tipo da macro</param>
        /// <returns>Se realizou insert na classe</returns>
        public static bool CadastraMacro(int pcodigoEmpRastrea, string pnumeroContaEmpRastrea, string pnumeroSequenciaMacro, string pnumeroMacro, string pdescricaoMacro, string pdescricaoLayoutMacro, int pqtdadeDeCampo, string ptipoMacro)
        {
            // Stays false unless an insert runs and executaSQL reports success; an existing
            // matching row, a connection that did not open and a caught exception all return
            // false.
            bool retorno = false;
            // Holds the optional account filter for the generic branch; it stays empty when no
            // account is given, so the duplicate check then spans every account of the company.
            string swhere = string.Empty;

            try
            {
                // A new wrapper per call; its one Comando is reused for the lookup and the insert,
                // which is why the parameters are cleared between the two.
                BDTransaction bdcadastromacro = new BDTransaction();
                if (bdcadastromacro.AbreConexao())
                {
                    // Company 37206 finds duplicates by its own sequence number, across all
                    // accounts, and reads a count instead of rows. It also stores trimmed values
                    // and the field count, but no macro type.
                    if (pcodigoEmpRastrea == 37206)
                    {
                        bdcadastromacro.Comando.Parameters.Clear();
                        bdcadastromacro.Comando.Parameters.AddWithValue("@cdEmpRastrea", pcodigoEmpRastrea);
                        bdcadastromacro.Comando.Parameters.AddWithValue("@nrSeqMacro", pnumeroSequenciaMacro);
                        // The sequence is bound here as received, while the insert below binds it
                        // trimmed.
                        SqlDataReader dltabelamacro = bdcadastromacro.selectDataReader(@" select count(*) as qtde from macroomnilink (nolock)
					                                                            Where cdEmpRastrea = @cdEmpRastrea and nrSeqMacro = @nrSeqMacro");

                        // A count(*) with no grouping always yields one row, so HasRows holds
                        // whenever the query succeeds; the real test is the count read below.
                        if (dltabelamacro.HasRows)
                        {
                            dltabelamacro.Read();
                            // Only a count of 0 leads to the insert; any positive count skips it
                            // and leaves retorno false. Example: count 2 means no insert and a
                            // false return.
                            if (int.Parse(dltabelamacro["qtde"].ToString()) <= 0)
                            {
                                // Closed before the command is reused for the insert, since an
                                // open SqlDataReader keeps its connection busy.
                                dltabelamacro.Close();

                                bdcadastromacro.Comando.Parameters.Clear();
                                // Trim is called on every string value, so a null sequence, macro
                                // number, description or layout throws here and ends in the catch
                                // with a logged error.
                                bdcadastromacro.Comando.Parameters.AddWithValue("@nrSeqMacro", pnumeroSequenciaMacro.Trim());
                                bdcadastromacro.Comando.Parameters.AddWithValue("@cdEmpRastrea", pcodigoEmpRastrea);
                                bdcadastromacro.Comando.Parameters.AddWithValue("@nrMacro", pnumeroMacro.Trim());
                                bdcadastromacro.Comando.Parameters.AddWithValue("@dsMacro", pdescricaoMacro.Trim());
                                bdcadastromacro.Comando.Parameters.AddWithValue("@dsMsgLayout", pdescricaoLayoutMacro.Trim());
                                bdcadastromacro.Comando.Parameters.AddWithValue("@vlQtdeCampos", pqtdadeDeCampo);

                                // dtIncl and dtAlter both take the server's getdate();
                                // nrContaEmpRastr and flTipoMacro are not in the column list for
                                // this company.
                                retorno = bdcadastromacro.executaSQL(@" INSERT INTO MacroOmnilink(nrSeqMacro, cdEmpRastrea, dsMacro, nrMacro, dtIncl, dtAlter, dsMsgLayout,vlQtdeCampos)
			     					values(@nrSeqMacro, @cdEmpRastrea, @dsMacro, @nrMacro, getdate(), getdate(), @dsMsgLayout, @vlQtdeCampos)");
                            }
                        }
                        // The reader is still open here only when the count was positive.
                        if (!dltabelamacro.IsClosed)
                            dltabelamacro.Close();
                    }
                    else if (pcodigoEmpRastrea == 17803)// Campos tipo
                    {
                        // For code 17803 a row is a duplicate when company, account and sequence
                        // all match; macro number and type are not compared.
                        bdcadastromacro.Comando.Parameters.Clear();
                        bdcadastromacro.Comando.Parameters.AddWithValue("@cdEmpRastrea", pcodigoEmpRastrea);
                        bdcadastromacro.Comando.Parameters.AddWithValue("@nrContaEmpRastr", pnumeroContaEmpRastrea);
                        bdcadastromacro.Comando.Parameters.AddWithValue("@nrSeqMacro", pnumeroSequenciaMacro);
                        SqlDataReader dltabelamacro = bdcadastromacro.selectDataReader(@" select nrSeqMacro from MacroOmnilink (nolock)
					                                                    Where cdEmpRastrea    = @cdEmpRastrea
										                              and nrContaEmpRastr = @nrContaEmpRastr
                                                                      and nrSeqMacro      = @nrSeqMacro");

                        // Any returned row means the macro is already stored, so nothing is
                        // inserted and retorno stays false.
                        if (!dltabelamacro.HasRows)
                        {
                            // With no rows, Read simply returns false; the reader is then closed
                            // so the command can run the insert.
                            dltabelamacro.Read();
                            dltabelamacro.Close();

                            // Values are stored as received, without trimming, the type goes into
                            // flTipoMacro and no field count is written for this code.
                            bdcadastromacro.Comando.Parameters.Clear();
                            bdcadastromacro.Comando.Parameters.AddWithValue("@cdEmpRastrea", pcodigoEmpRastrea);
                            bdcadastromacro.Comando.Parameters.AddWithValue("@nrContaEmpRastr", pnumeroContaEmpRastrea);
                            bdcadastromacro.Comando.Parameters.AddWithValue("@nrSeqMacro", pnumeroSequenciaMacro);
                            bdcadastromacro.Comando.Parameters.AddWithValue("@nrMacro", pnumeroMacro);
                            bdcadastromacro.Comando.Parameters.AddWithValue("@dsMacro", pdescricaoMacro);
                            bdcadastromacro.Comando.Parameters.AddWithValue("@dsMsgLayout", pdescricaoLayoutMacro);
                            bdcadastromacro.Comando.Parameters.AddWithValue("@flTipoMacro", ptipoMacro);
                            retorno = bdcadastromacro.executaSQL(@" INSERT INTO MacroOmnilink(cdEmpRastrea, nrContaEmpRastr, nrSeqMacro, nrMacro, dtIncl, dtAlter, dsMacro, dsMsgLayout, flTipoMacro)
			     					values(@cdEmpRastrea, @nrContaEmpRastr, @nrSeqMacro, @nrMacro, getdate(), getdate(), @dsMacro, @dsMsgLayout, @flTipoMacro)");
                        }

                        // Still open only when a duplicate row was found and the insert path was
                        // skipped.
                        if (!dltabelamacro.IsClosed)
                            dltabelamacro.Close();
                    }
                    else
                    {
                        // Only a null account drops the account filter; an empty string is not
                        // null and is compared as a value, so "" matches only rows whose
                        // nrContaEmpRastr is "".
                        if (pnumeroContaEmpRastrea != null)
                            swhere = "  and nrContaEmpRastr = @nrContaEmpRastr";

                        bdcadastromacro.Comando.Parameters.Clear();
                        bdcadastromacro.Comando.Parameters.AddWithValue("@cdEmpRastrea", pcodigoEmpRastrea);
                        // The account parameter is added under the same condition that put it into
                        // swhere, keeping the SQL text and the parameter list in step.
                        if (pnumeroContaEmpRastrea != null)
                            bdcadastromacro.Comando.Parameters.AddWithValue("@nrContaEmpRastr", pnumeroContaEmpRastrea);
                        // A null macro number or type is compared as an empty string in this
                        // lookup; the insert below binds the raw values instead.
                        bdcadastromacro.Comando.Parameters.AddWithValue("@nrMacro", pnumeroMacro ?? string.Empty);
                        bdcadastromacro.Comando.Parameters.AddWithValue("@flTipoMacro", ptipoMacro ?? string.Empty);
                        // Here the duplicate key is company, optional account, macro number and
                        // type, and the sequence plays no part, unlike the two branches above.
                        // With an account, swhere is spliced between the company and macro
                        // conditions, giving cdEmpRastrea = @cdEmpRastrea and nrContaEmpRastr =
                        // @nrContaEmpRastr and nrMacro = @nrMacro and flTipoMacro = @flTipoMacro.
                        SqlDataReader dltabelamacro = bdcadastromacro.selectDataReader(@" select nrSeqMacro from MacroOmnilink(nolock)
					                                                    Where cdEmpRastrea    = @cdEmpRastrea
										" + swhere +
                        "   and nrMacro	  = @nrMacro" +
                        "   and flTipoMacro     = @flTipoMacro");

                        // Inserts only when no row matched; otherwise retorno stays false.
                        if (!dltabelamacro.HasRows)
                        {
                            dltabelamacro.Read();
                            dltabelamacro.Close();

                            bdcadastromacro.Comando.Parameters.Clear();
                            bdcadastromacro.Comando.Parameters.AddWithValue("@cdEmpRastrea", pcodigoEmpRastrea);
                            // A null account is stored as SQL NULL through DBNull.Value, mirroring
                            // the lookup that skipped the account for null.
                            if (pnumeroContaEmpRastrea != null)
                                bdcadastromacro.Comando.Parameters.AddWithValue("@nrContaEmpRastr", pnumeroContaEmpRastrea);
                            else
                                bdcadastromacro.Comando.Parameters.AddWithValue("@nrContaEmpRastr", DBNull.Value);

                            bdcadastromacro.Comando.Parameters.AddWithValue("@nrSeqMacro", pnumeroSequenciaMacro);
                            bdcadastromacro.Comando.Parameters.AddWithValue("@nrMacro", pnumeroMacro);
                            bdcadastromacro.Comando.Parameters.AddWithValue("@dsMacro", pdescricaoMacro);
                            bdcadastromacro.Comando.Parameters.AddWithValue("@dsMsgLayout", pdescricaoLayoutMacro);
                            bdcadastromacro.Comando.Parameters.AddWithValue("@flTipoMacro", ptipoMacro);
                            // Same column set as the 17803 insert, without a field count; both
                            // timestamps come from the server.
                            retorno = bdcadastromacro.executaSQL(@" INSERT INTO MacroOmnilink(cdEmpRastrea, nrContaEmpRastr, nrSeqMacro, nrMacro, dtIncl, dtAlter, dsMacro, dsMsgLayout, flTipoMacro)
			     					values(@cdEmpRastrea, @nrContaEmpRastr, @nrSeqMacro, @nrMacro, getdate(), getdate(), @dsMacro, @dsMsgLayout, @flTipoMacro)");
                        }

                        if (!dltabelamacro.IsClosed)
                            dltabelamacro.Close();
                    }



                    // Reached only when no exception occurred; it closes the connection after
                    // whichever branch ran.
                    bdcadastromacro.FechaConexao();
                }
            }
            catch (Exception PEx)
            {
                // Context for the log built from account, sequence and macro number; the labels
                // are joined without separators, e.g. "nrConta : 12nrSeq : 3nrMacro : 5".
                string _macro = "nrConta : " + pnumeroContaEmpRastrea + "nrSeq : " + pnumeroSequenciaMacro + "nrMacro : " + pnumeroMacro;
                LogDecorrencias(true, pcodigoEmpRastrea, "Cadastra macros", string.Concat("No cadastro. Dados: ", _macro), "Erro: " + PEx.Message, "Informar equipe de Integração.");
                // Returns the value held when the failure happened, which is false unless the
                // exception came after a successful insert.
                return retorno;
            }
            return retorno;
        }
        /// <summary>
        ///Responsavel por atualizar dados tabela MacroOmnilink.
        /// </summary>
        /// <param name="pcodigoEmpRastrea">Codigo da empresa rastreadora </param>
        /// <param name="pnumeroContaEmpRastrea">Numero da Conta da empresa rastreadora</param>
        /// <param name="pnumeroSequenciaMacro">Numero da sequencia da macro</param>
        /// <param name="pdescricaoMacro">Descrição da macro</param>
        /// <param name="pdescricaoLayoutMacro">Layout da macro</param>
        /// <param name="ptipoMacro">Tipo da macro</param>
        /// <param name="pquantidadeCampo">Quantidade de Campos</param>
        /// <returns>Se realizou update  na classe</returns>
        public static bool AtualizaMacro(int pcodigoEmpRastrea, string pnumeroContaEmpRastrea, string pnumeroSequenciaMacro, string pdescricaoMacro,
                                         string pdescricaoLayoutMacro, string ptipoMacro, int pquantidadeCampo)
        {
            // True only when executaSQL reports success for the update.
            bool retorno = false;
            try
            {
                BDTransaction bddatualizacaomacro = new BDTransaction();
                if (bddatualizacaomacro.AbreConexao())
                {
                    //Campo nrMacro = dois primeiros caracteres de dsMacro
                    if (pcodigoEmpRastrea == 37206)
                    {
                        // Substring(0, 2) throws for a null description or one shorter than two
                        // characters, which is logged and returns false. Example: "07 Parada"
                        // gives nrMacro "07".
                        string msubcadeiadsmacro = pdescricaoMacro.Substring(0, 2);
                        // Trimmed so the WHERE can match sequences stored trimmed by the 37206
                        // branch of CadastraMacro.
                        pnumeroSequenciaMacro = pnumeroSequenciaMacro.Trim();

                        bddatualizacaomacro.Comando.Parameters.Clear();
                        bddatualizacaomacro.Comando.Parameters.AddWithValue("@cdEmpRastrea", pcodigoEmpRastrea);
                        bddatualizacaomacro.Comando.Parameters.AddWithValue("@nrSeqMacro", pnumeroSequenciaMacro);
                        bddatualizacaomacro.Comando.Parameters.AddWithValue("@nrMacro", msubcadeiadsmacro);
                        bddatualizacaomacro.Comando.Parameters.AddWithValue("@dsMacro", pdescricaoMacro);
                        bddatualizacaomacro.Comando.Parameters.AddWithValue("@dsMsgLayout", pdescricaoLayoutMacro);
                        bddatualizacaomacro.Comando.Parameters.AddWithValue("@vlQtdeCampos", pquantidadeCampo);
                        // In this branch dtAlter comes from the application clock, whereas the
                        // other branch uses the server's GetDate().
                        bddatualizacaomacro.Comando.Parameters.AddWithValue("@dtAlter", DateTime.Now);

                        // Updates every row with this company and sequence; the account is not
                        // part of the key for this code.
                        retorno = bddatualizacaomacro.executaSQL(@" Update MacroOmnilink Set dsMacro = @dsMacro
							,nrMacro	= @nrMacro
							,vlQtdeCampos	= @vlQtdeCampos
							,dsMsgLayout	= @dsMsgLayout
							,dtAlter	= @dtAlter
						  Where cdEmpRastrea = @cdEmpRastrea and nrSeqMacro	= @nrSeqMacro");
                        // Each branch closes the connection itself, as there is no shared close
                        // after the if/else.
                        bddatualizacaomacro.FechaConexao();

                    }
                    else
                    {
                        // For other codes only description, layout and dtAlter change, matched by
                        // company and sequence.
                        bddatualizacaomacro.Comando.Parameters.Clear();
                        bddatualizacaomacro.Comando.Parameters.AddWithValue("@cdEmpRastrea", pcodigoEmpRastrea);
                        // A null or empty account is bound as given; any other value is bound as
                        // DBNull.Value.
                        if (String.IsNullOrEmpty(pnumeroContaEmpRastrea))
                            bddatualizacaomacro.Comando.Parameters.AddWithValue("@nrContaEmpRastr", pnumeroContaEmpRastrea);
                        else
                            bddatualizacaomacro.Comando.Parameters.AddWithValue("@nrContaEmpRastr", DBNull.Value);

                        bddatualizacaomacro.Comando.Parameters.AddWithValue("@nrSeqMacro", pnumeroSequenciaMacro);
                        bddatualizacaomacro.Comando.Parameters.AddWithValue("@dsMacro", pdescricaoMacro);
                        bddatualizacaomacro.Comando.Parameters.AddWithValue("@dsMsgLayout", pdescricaoLayoutMacro);
                        bddatualizacaomacro.Comando.Parameters.AddWithValue("@flTipoMacro", ptipoMacro);
                        bddatualizacaomacro.Comando.Parameters.AddWithValue("@dtAlter", DateTime.Now);

                        // The statement refers only to @dsMacro, @dsMsgLayout, @cdEmpRastrea and
                        // @nrSeqMacro, so nrMacro, the type and the field count keep their stored
                        // values.
                        retorno = bddatualizacaomacro.executaSQL(@" Update MacroOmnilink Set dsMacro	= @dsMacro
							,dsMsgLayout	= @dsMsgLayout
							,dtAlter	= GetDate()						
			 Where cdEmpRastrea = @cdEmpRastrea and nrSeqMacro = @nrSeqMacro");
                        bddatualizacaomacro.FechaConexao();
                    }
                }
            }
            catch (Exception PEx)
            {
                // Only the company code identifies the failure in the log; retorno stays false.
                LogDecorrencias(true, pcodigoEmpRastrea, "Atualiza macros da tabela MacroOmnilink", "Na Atualização", "Erro: " + PEx.Message, "Informar equipe de Integração.");
            }
            return retorno;
        }

        /// <summary>
        /// Grava macro de cliente.
        /// </summary>
        /// <param name="pcodigoEmpRastrea">Codigo da empresa rastreadora </param>
        /// <param name="pnumeroContaEmpRastrea">Numero da Conta da empresa rastreadora</param>
        /// <param name="pnumeroMacro">Numero da macro</param>
        /// <param name="pDescricaoMacro">Descrição da macro</param>
        /// <param name="pDescricaoMascara">Mascada da macro</param>
        /// <param name="pTipoMacro">Tipo da macro</param>
        /// <param name="pnrVerMacro"></param>
        /// <returns>Se realizou insert na classe</returns>
        public static bool CadastraMacroCli(int pcodigoEmpRastrea, string pnumeroContaEmpRastrea, string pnumeroMacro, string pDescricaoMacro,
                                   string pDescricaoMascara, string pTipoMacro, int pnrVerMacro)
        {
            // False means the macro already existed, the connection did not open, or an exception
            // was logged.
            bool retorno = false;
            try
            {
                BDTransaction bdgravamacrocliente = new BDTransaction();
                if (bdgravamacrocliente.AbreConexao())
                {
                    // Duplicate check on MacroCli by company, account, macro number and type; the
                    // version number is not compared, so a new version of an existing macro is not
                    // inserted.
                    bdgravamacrocliente.Comando.Parameters.Clear();
                    bdgravamacrocliente.Comando.Parameters.AddWithValue("@cdEmpRastrea", pcodigoEmpRastrea);
                    bdgravamacrocliente.Comando.Parameters.AddWithValue("@nrContaEmpRastr", pnumeroContaEmpRastrea);
                    bdgravamacrocliente.Comando.Parameters.AddWithValue("@nrMacro", pnumeroMacro);
                    // A null type is matched as an empty string in this lookup only; the insert
                    // binds pTipoMacro as passed.
                    bdgravamacrocliente.Comando.Parameters.AddWithValue("@flTipoMacro", pTipoMacro ?? string.Empty);

                    SqlDataReader dlmascaraempresarastreadora = bdgravamacrocliente.selectDataReader(@" select nrMacro from MacroCli(nolock) Where cdEmpRastrea		= @cdEmpRastrea"
                   + "   and nrContaEmpRastr	= @nrContaEmpRastr"
                   + "   and nrMacro		    = @nrMacro"
                   + "   and flTipoMacro		= @flTipoMacro");

                    // No match: close the reader first, then obtain the key and insert.
                    if (!dlmascaraempresarastreadora.HasRows)
                    {
                        dlmascaraempresarastreadora.Close();

                        // The cdMacroCli value is supplied here from Funcao.BuscaID with the key
                        // "cdMsg", and is requested only once an insert is going to be attempted.
                        int _cdmsg = Funcao.BuscaID("cdMsg");
                        bdgravamacrocliente.Comando.Parameters.Clear();
                        bdgravamacrocliente.Comando.Parameters.AddWithValue("@cdMacroCli", _cdmsg);
                        bdgravamacrocliente.Comando.Parameters.AddWithValue("@cdEmpRastrea", pcodigoEmpRastrea);
                        bdgravamacrocliente.Comando.Parameters.AddWithValue("@nrContaEmpRastr", pnumeroContaEmpRastrea);
                        bdgravamacrocliente.Comando.Parameters.AddWithValue("@nrMacro", pnumeroMacro);
                        bdgravamacrocliente.Comando.Parameters.AddWithValue("@dsMacroCli", pDescricaoMacro);
                        bdgravamacrocliente.Comando.Parameters.AddWithValue("@dsMascara", pDescricaoMascara);
                        bdgravamacrocliente.Comando.Parameters.AddWithValue("@flTipoMacro", pTipoMacro);
                        bdgravamacrocliente.Comando.Parameters.AddWithValue("@nrVerMacro", pnrVerMacro);

                        // Both timestamps come from the server's getdate(); the version is written
                        // with the new row.
                        retorno = bdgravamacrocliente.executaSQL(@"INSERT INTO MacroCli(cdMacroCli,cdEmpRastrea, nrContaEmpRastr, nrMacro, nrVerMacro, dtIncl, dtAlter, dsMacroCli, dsMascara, flTipoMacro)
			     					      values(@cdMacroCli,@cdEmpRastrea, @nrContaEmpRastr, @nrMacro, @nrVerMacro, getdate(), getdate(), @dsMacroCli, @dsMascara, @flTipoMacro )");
                    }

                    // Runs on both paths; on the insert path the reader was already closed above.
                    dlmascaraempresarastreadora.Close();
                    bdgravamacrocliente.FechaConexao();
                }
            }
            catch (Exception PEx)
            {
                // Account and macro number are added to the log text to identify the failed macro.
                string _macro = " nrConta: " + pnumeroContaEmpRastrea + "nrMacro: " + pnumeroMacro;
                LogDecorrencias(true, pcodigoEmpRastrea, "Cadastra macros do cliente", string.Concat("No cadastro. Dados: ", _macro), "Erro: " + PEx.Message, "Informar equipe de Integração.");
            }
            return retorno;
        }
        /// <summary>
        /// Responsavel por grava informações do motorista na tabela IntegraMotorista
        /// </summary>
        /// <param name="pCodigoEmpRastreamento">Codigo da empresa rastreadora </param>
        /// <param name="pcodigoMotorista">Codigo do motorista</param>
        /// <param name="pnomeMotorista">Nome do motorista</param>
        /// <param name="ptipoDocumento">Tipo do documento(00 = CPF, 01 = Numero Soliscitação)</param>
        /// <param name="pnumeroDocumento">Numero do documento</param>
        /// <param name="pdescricaoLogin">Login do motorista</param>
        /// <param name="pdescricaoSenha">Senha do motorista</param>
        /// <returns>Se grava informações na classe</returns>
        public static bool Motorista(int pCodigoEmpRastreamento, int pcodigoMotorista, string pnomeMotorista, string ptipoDocumento, string pnumeroDocumento, string pdescricaoLogin, string pdescricaoSenha)
        {
            // False covers an existing driver, a connection that did not open and a logged
            // exception.
            bool retorno = false;

            try
            {
                BDTransaction bdgravamotorista = new BDTransaction();
                if (bdgravamotorista.AbreConexao())
                {
                    // A driver is identified by company and driver code; when the pair exists
                    // nothing is inserted, so details of a known driver are never updated by this
                    // method.
                    bdgravamotorista.Comando.Parameters.Clear();
                    bdgravamotorista.Comando.Parameters.AddWithValue("@cdEmpRastrea", pCodigoEmpRastreamento);
                    bdgravamotorista.Comando.Parameters.AddWithValue("@cdMotorista", pcodigoMotorista);
                    SqlDataReader dlmotorista = bdgravamotorista.selectDataReader(@" Select cdMotorista from IntegraMotorista (nolock)
					  			                                           Where cdEmpRastrea  = @cdEmpRastrea and cdMotorista = @cdMotorista");

                    if (!dlmotorista.HasRows)
                    {
                        // Closed before the command is reused for the insert.
                        dlmotorista.Close();
                        bdgravamotorista.Comando.Parameters.Clear();
                        bdgravamotorista.Comando.Parameters.AddWithValue("@cdEmpRastrea", pCodigoEmpRastreamento);
                        bdgravamotorista.Comando.Parameters.AddWithValue("@cdMotorista", pcodigoMotorista);
                        bdgravamotorista.Comando.Parameters.AddWithValue("@dsNome", pnomeMotorista);
                        bdgravamotorista.Comando.Parameters.AddWithValue("@tpDocumento", ptipoDocumento);
                        bdgravamotorista.Comando.Parameters.AddWithValue("@nrDocumento", pnumeroDocumento);
                        bdgravamotorista.Comando.Parameters.AddWithValue("@dsLogin", pdescricaoLogin);
                        bdgravamotorista.Comando.Parameters.AddWithValue("@dsSenha", pdescricaoSenha);
                        // Name, document type and number, login and password are written as
                        // passed; both timestamps come from getdate().
                        retorno = bdgravamotorista.executaSQL(@" Insert into IntegraMotorista(cdEmpRastrea,cdMotorista,dsNome,tpDocumento,nrDocumento,dsLogin,dsSenha,dtIncl,dtAlter)
			     					             values(@cdEmpRastrea,@cdMotorista,@dsNome,@tpDocumento,@nrDocumento,@dsLogin,@dsSenha,getdate(),getdate())");

                    }
                    // Runs on both paths; on the insert path the reader was already closed.
                    dlmotorista.Close();
                    bdgravamotorista.FechaConexao();
                }
            }
            catch (Exception PEx)
            {
                LogDecorrencias(true, pCodigoEmpRastreamento, "Cadastro de Motorista", "No cadastro", "Erro: " + PEx.Message, "Informar equipe de Integração.");
            }
            return retorno;
        }

        /// <summary>
        /// Responsavel por grava acao em abarcada
        /// </summary>
        /// <param name="pcodigoEmpRastrea">Codigo da empresa rastreadora </param>
        /// <param name="pcodigoLayout">Codigo do layout</param>
        /// <param name="pdescricaoLayout">Descrição do layout</param>
        /// <param name="ptipoLayout">Texto do layout</param>
        /// <returns>Se gravou ação embarcada</returns>
        public static bool LayoutAcaoEmbarcada(int pcodigoEmpRastrea, int pcodigoLayout, string pdescricaoLayout, string ptipoLayout)
        {
            bool retorno = false;

            try
            {
                BDTransaction bdgravalayoutac = new BDTransaction();
                if (bdgravalayoutac.AbreConexao())
                {
                    // Layouts are keyed by company and layout code in LayoutDeAcaoEmbarcada.
                    bdgravalayoutac.Comando.Parameters.Clear();
                    bdgravalayoutac.Comando.Parameters.AddWithValue("@cdEmpRastrea", pcodigoEmpRastrea);
                    bdgravalayoutac.Comando.Parameters.AddWithValue("@cdLayout", pcodigoLayout);
                    SqlDataReader dlactionembarcada = bdgravalayoutac.selectDataReader(@" Select cdLayout from LayoutDeAcaoEmbarcada (nolock)
					  			                                           Where cdEmpRastrea  = @cdEmpRastrea and cdLayout = @cdLayout");
                    if (!dlactionembarcada.HasRows)
                    {
                        // Closed before the command is reused for the insert.
                        dlactionembarcada.Close();

                        bdgravalayoutac.Comando.Parameters.Clear();
                        bdgravalayoutac.Comando.Parameters.AddWithValue("@cdEmpRastrea", pcodigoEmpRastrea);
                        bdgravalayoutac.Comando.Parameters.AddWithValue("@cdLayout", pcodigoLayout);
                        bdgravalayoutac.Comando.Parameters.AddWithValue("@dsLayout", pdescricaoLayout);
                        // A null type is stored as SQL NULL; dsLayout has no such mapping and is
                        // bound as passed.
                        if (ptipoLayout == null)
                            bdgravalayoutac.Comando.Parameters.AddWithValue("@tpLayout", DBNull.Value);
                        else
                            bdgravalayoutac.Comando.Parameters.AddWithValue("@tpLayout", ptipoLayout);

                        // cdOp is fixed to 0 and only dtIncl is set; no dtAlter is written by this
                        // insert.
                        retorno = bdgravalayoutac.executaSQL(@" Insert into LayoutDeAcaoEmbarcada
									(cdEmpRastrea,cdLayout,dsLayout,tpLayout,dtIncl,cdOp)
			     					 values(@cdEmpRastrea,@cdLayout,@dsLayout,@tpLayout,getdate(),0)");
                    }
                    // The reader is still open only when the layout already existed.
                    if (!dlactionembarcada.IsClosed)
                        dlactionembarcada.Close();

                    bdgravalayoutac.FechaConexao();
                }
            }
            catch (Exception PEx)
            {
                // The failure is logged with the company code only; retorno stays false.
                LogDecorrencias(true, pcodigoEmpRastrea, "Atualiza ação embarcada", "Ao atualizar", "Erro: " + PEx.Message, "Informar equipe Integração.");
            }
            return retorno;
        }

        
        /// <summary>
        /// Responsavel por atualizar dados de temperatura digitar todos os modelos, exceto PUMATRONIX
        /// </summary>
        /// <param name="pcodigoEmpRastrea">Codigo da empresa rastreadora </param>
        /// <param name="pcodigoRastreador">Codigo do rastreador</param>
        /// <param name="pTemperatura1">Vlor da temperatura</param>
        /// <param name="pdataTemperatura">Data temperatura</param>
        /// <returns>Se grava temperatura</returns>
        public static bool Temperatura(int pcodigoEmpRastrea, string pcodigoRastreador, double pTemperatura1, double pTemperatura2, double pTemperatura3, DateTime pdataTemperatura, double pTemperatura4 = 1000, double pTemperatura5 = 1000, double pTemperatura6 = 1000)
        {
            // True only when a row reaches MonitHistTemp; every path that skips the insert returns
            // false.
            bool retorno = false;

            // Set when a monitoring can receive the reading: directly for an active monitoring, or
            // for a date-matched one whose cancel or end date lies after the reading.
            bool mUpdate = false;
            // One flag per sensor; all stay false for companies outside the list below, which
            // keeps every sensor from being written.
            bool mUpdateTemperatura1 = false, mUpdateTemperatura2 = false, mUpdateTemperatura3 = false, mUpdateTemperatura4 = false, mUpdateTemperatura5 = false, mUpdateTemperatura6 = false;

            // -1 marks "not resolved yet"; the monitoring value also appears in the error log.
            int mcodigoMonitoracao = -1, mcodigoViagem = -1;

            // Looked up before the try block, so exceptions from this call or the limit lookup
            // reach the caller instead of LogDecorrencias; the client code selects the temperature
            // range.
            Consulta.dadosDaMonitoracao mDadosDaMonitoracao = Consulta.Monitoracao(pcodigoEmpRastrea, pcodigoRastreador);
            Tuple<int, int> mTempMaxMin = BuscaTempMaxMinCliente(mDadosDaMonitoracao.codigoCliente);
            // Item1 is the minimum and Item2 the maximum, in the order built by
            // BuscaTempMaxMinCliente.
            int mTempMin = mTempMaxMin.Item1;
            int mTempMax = mTempMaxMin.Item2;


            try
            {
                // Only these company codes have their readings validated; for any other code all
                // six flags stay false and the method returns false without writing.
                if ((pcodigoEmpRastrea == 164048) || 
                     (pcodigoEmpRastrea == 1515658) || 
                    (pcodigoEmpRastrea == 37206) || 
                    (pcodigoEmpRastrea == 696234) || 
                    (pcodigoEmpRastrea == 17803) ||
                    (pcodigoEmpRastrea == 2132281) ||
                    (pcodigoEmpRastrea == 1093381) ||
                    (pcodigoEmpRastrea == 580314) ||
                    (pcodigoEmpRastrea == 1815949))
                {
                    // Convert.ToInt32 rounds to the nearest integer, halves going to the even
                    // number, before validation: 4.5 becomes 4 and 5.5 becomes 6. Sensors 4 to 6
                    // default to 1000 when the caller omits them, so their flags depend on how
                    // TemperaturaEValida treats that value.
                    mUpdateTemperatura1 = Funcao.TemperaturaEValida(pcodigoEmpRastrea, Convert.ToInt32(pTemperatura1), mTempMin, mTempMax);
                    mUpdateTemperatura2 = Funcao.TemperaturaEValida(pcodigoEmpRastrea, Convert.ToInt32(pTemperatura2), mTempMin, mTempMax);
                    mUpdateTemperatura3 = Funcao.TemperaturaEValida(pcodigoEmpRastrea, Convert.ToInt32(pTemperatura3), mTempMin, mTempMax);
                    mUpdateTemperatura4 = Funcao.TemperaturaEValida(pcodigoEmpRastrea, Convert.ToInt32(pTemperatura4), mTempMin, mTempMax);
                    mUpdateTemperatura5 = Funcao.TemperaturaEValida(pcodigoEmpRastrea, Convert.ToInt32(pTemperatura5), mTempMin, mTempMax);
                    mUpdateTemperatura6 = Funcao.TemperaturaEValida(pcodigoEmpRastrea, Convert.ToInt32(pTemperatura6), mTempMin, mTempMax);

                }

                // The non-short-circuit | evaluates all six flags; any one valid sensor is enough
                // to continue.
                if (mUpdateTemperatura1 | mUpdateTemperatura2 | mUpdateTemperatura3 | mUpdateTemperatura4 | mUpdateTemperatura5 | mUpdateTemperatura6)
                {
                    // Sensors that failed validation are passed as -999, valid ones keep their raw
                    // value. Example: T1 = 3.2 valid and T2 invalid are sent as 3.2 and -999.
                    Consulta.DispositivoDeTemperaturaDoVeiculo(pcodigoEmpRastrea, pcodigoRastreador, mUpdateTemperatura1 ? pTemperatura1 : -999, mUpdateTemperatura2 ? pTemperatura2 : -999, mUpdateTemperatura3 ? pTemperatura3 : -999, pdataTemperatura, mUpdateTemperatura4 ? pTemperatura4 : -999, mUpdateTemperatura5 ? pTemperatura5 : -999, mUpdateTemperatura6 ? pTemperatura6 : -999);
                    // Monitoring is queried again after that call, and only this second result
                    // decides where the reading goes.
                    Consulta.dadosDaMonitoracao mDadosDaMonitoracao2 = Consulta.Monitoracao(pcodigoEmpRastrea, pcodigoRastreador);

                    mcodigoMonitoracao = mDadosDaMonitoracao2.codigoMonitoracao;
                    mcodigoViagem = mDadosDaMonitoracao2.codigoViagem;

                    // No active monitoring (code 0 or less): fall back to a monitoring found by
                    // the reading's date.
                    if (!(mcodigoMonitoracao > 0))
                    {
                        // Only the first row of the result is used.
                        DataTable mDt = Consulta.MonitoracoesPorData(pcodigoEmpRastrea, pcodigoRastreador, pdataTemperatura);
                        if (mDt.Rows.Count > 0)
                        {
                            mcodigoMonitoracao = int.Parse(mDt.Rows[0]["cdMonit"].ToString());
                            // An empty cdViag becomes 0, and an empty date becomes
                            // default(DateTime), the minimum value, which is never later than the
                            // reading and so never enables the write.
                            mcodigoViagem = mDt.Rows[0]["cdViag"].ToString() == "" ? 0 : int.Parse(mDt.Rows[0]["cdViag"].ToString());
                            DateTime mDataCancelada = mDt.Rows[0]["dtCancela"].ToString() != "" ? Convert.ToDateTime(mDt.Rows[0]["dtCancela"].ToString()) : default(DateTime);
                            DateTime mDataEncerra = mDt.Rows[0]["dtEncerraMonit"].ToString() != "" ? Convert.ToDateTime(mDt.Rows[0]["dtEncerraMonit"].ToString()) : default(DateTime);

                            // A late reading still belongs to a monitoring cancelled or closed
                            // after it was taken. Example: reading at 10:00 with dtEncerraMonit at
                            // 12:00 the same day is written; with 09:00 it is skipped.
                            if (mDataCancelada > pdataTemperatura)
                            {
                                mUpdate = true;
                            }
                            else if (mDataEncerra > pdataTemperatura)
                            {
                                mUpdate = true;
                            }
                        }
                    }
                    else
                        mUpdate = true;

                    if (mUpdate)
                    {
                        // Checked again because the date fallback takes cdMonit from the row as
                        // stored.
                        if (mcodigoMonitoracao > 0)
                        {
                            BDTransaction bdgravatemperatura = new BDTransaction();
                            if (bdgravatemperatura.AbreConexao())
                            {
                                bdgravatemperatura.Comando.Parameters.Clear();
                                bdgravatemperatura.Comando.Parameters.AddWithValue("@cdMonit", mcodigoMonitoracao);
                                bdgravatemperatura.Comando.Parameters.AddWithValue("@cdViag", mcodigoViagem);
                                // Valid readings are stored multiplied by 1000, e.g. -18.5 becomes
                                // -18500; invalid sensors are stored as NULL rather than the -999
                                // sent to the device lookup.
                                if (mUpdateTemperatura1)
                                    bdgravatemperatura.Comando.Parameters.AddWithValue("@vlTemp1", pTemperatura1 * 1000);
                                else
                                    bdgravatemperatura.Comando.Parameters.AddWithValue("@vlTemp1", DBNull.Value);
                                if (mUpdateTemperatura2)
                                    bdgravatemperatura.Comando.Parameters.AddWithValue("@vlTemp2", pTemperatura2 * 1000);
                                else
                                    bdgravatemperatura.Comando.Parameters.AddWithValue("@vlTemp2", DBNull.Value);
                                if (mUpdateTemperatura3)
                                    bdgravatemperatura.Comando.Parameters.AddWithValue("@vlTemp3", pTemperatura3 * 1000);
                                else
                                    bdgravatemperatura.Comando.Parameters.AddWithValue("@vlTemp3", DBNull.Value);
                                if (mUpdateTemperatura4)
                                    bdgravatemperatura.Comando.Parameters.AddWithValue("@vlTemp4", pTemperatura4 * 1000);
                                else
                                    bdgravatemperatura.Comando.Parameters.AddWithValue("@vlTemp4", DBNull.Value);
                                if (mUpdateTemperatura5)
                                    bdgravatemperatura.Comando.Parameters.AddWithValue("@vlTemp5", pTemperatura5 * 1000);
                                else
                                    bdgravatemperatura.Comando.Parameters.AddWithValue("@vlTemp5", DBNull.Value);
                                if (mUpdateTemperatura6)
                                    bdgravatemperatura.Comando.Parameters.AddWithValue("@vlTemp6", pTemperatura6 * 1000);
                                else
                                    bdgravatemperatura.Comando.Parameters.AddWithValue("@vlTemp6", DBNull.Value);

                                // dtTemp is the reading time passed in; dtIncl is the
                                // application's current time.
                                bdgravatemperatura.Comando.Parameters.AddWithValue("@dtTemp", pdataTemperatura);
                                bdgravatemperatura.Comando.Parameters.AddWithValue("@dtIncl", DateTime.Now);

                                // Inserts one history row per call, linked to the resolved
                                // monitoring and trip.
                                retorno = bdgravatemperatura.executaSQL(@" Insert Into MonitHistTemp (dtTemp, vlTemp1, vlTemp2, vlTemp3, vlTemp4, vlTemp5, vlTemp6, dtIncl, cdMonit, cdViag) 
                                                                    values(@dtTemp, @vlTemp1, @vlTemp2, @vlTemp3, @vlTemp4, @vlTemp5, @vlTemp6, @dtIncl, @cdMonit, @cdViag)");

                                bdgravatemperatura.FechaConexao();
                            }
                        }
                    }
                }
            }
            catch (Exception PEx)
            {
                // Only the first two temperatures go into the log detail; Monit shows -1 when the
                // failure came before it was resolved.
                string _detalhe = "Detalhes: | Monit: " + mcodigoMonitoracao.ToString() + "  | Rastreador: " + pcodigoRastreador + " | Temperatura1: " + pTemperatura1.ToString() + " | Temperatura2: " + pTemperatura2.ToString();
                LogDecorrencias(true, pcodigoEmpRastrea, "Grava Temperatura", "Ao Gravar Temperatura - Detalhe :" + _detalhe, "Erro:" + PEx.Message, "Informar equipe Integração.");

            }
            return retorno;

        }

        /// <summary>
        /// Returns (minimum, maximum) in whole degrees for the client: client 418 gets -40 to 35,
        /// every other code -40 to 28.
        /// </summary>
        private static Tuple<int,int> BuscaTempMaxMinCliente(int pCodCliente)
        {
            if (pCodCliente == 418)
            {
                return new Tuple<int,int>(-40, 35);
            }
            return new Tuple<int, int>(-40, 28); //default
        }
        /// <summary>
        /// Responsavel por atualizar select flatualizado da tabela LayoutDeAcaoEmbarcada
        /// </summary>
        /// <param name="pcodigoEmpRastrea">Codigo da empresa rastreadora </param>
        /// <param name="pCodigoLayout">Codigo do layout</param>
        /// <returns>Verdadeiro ou falso</returns>
        public static bool AtualizaSituacaoLayout(int pcodigoEmpRastrea, int pCodigoLayout)
        {
            bool pretorno = false;
            try
            {
                BDTransaction bdatualizaLayout = new BDTransaction();
                if (bdatualizaLayout.AbreConexao())
                {
                    // Sets flAtualizado to 1 in LayoutDeMacros for one company and layout code;
                    // the value is always 1, so this call can only set the flag, never clear it.
                    bdatualizaLayout.Comando.Parameters.AddWithValue("@cdEmpRastrea", pcodigoEmpRastrea);
                    bdatualizaLayout.Comando.Parameters.AddWithValue("@cdLayout", pCodigoLayout);
                    bdatualizaLayout.Comando.Parameters.AddWithValue("@flAtualizado", 1);
                    // The result is executaSQL's return; a missing row is not reported separately
                    // here.
                    pretorno = bdatualizaLayout.executaSQL(@" UPDATE LayoutDeMacros set flAtualizado = @flAtualizado WHERE cdEmpRastrea = @cdEmpRastrea and cdLayout = @cdLayout");
                    bdatualizaLayout.FechaConexao();
                }
            }
            catch (Exception PEx)
            {
                // On failure the error is logged and false returned.
                LogDecorrencias(true, pcodigoEmpRastrea, "Atualiza layout de Macros", "Ao atualizar", "Erro: " + PEx.Message, "Informar equipe Integração.");
            }

            return pretorno;
        }

        /// <summary>
        /// metodo que cadastra a não conformidade comando não enviado
        /// </summary>
        /// <param name="pcodigoEmpRastrea">Codigo da empresa rastreadora </param>
        /// <param name="pcodigoRastreador"></param>
        /// <param name="pIdComandoVeiculo"></param>
        /// <param name="ptipoNaoConformeidade"></param>
        /// <param name="pNomeComando"></param>
        /// <param name="pMotivo"></param>
        /// <param name="pDataComando"></param>
        /// <returns></returns>
        public static bool AlertaComandoNaoEnviado(int pcodigoEmpRastrea, string pcodigoRastreador, Int32 pIdComandoVeiculo, int ptipoNaoConformeidade, string pNomeComando, string pMotivo, DateTime pDataComando)
        {
            bool pRetorno = false;

            try
            {
                // Everything depends on an active monitoring for the tracker; without one (code 0
                // or less) the method does nothing and returns false.
                Consulta.dadosDaMonitoracao mdadosDaMonitoracao = Consulta.Monitoracao(pcodigoEmpRastrea, pcodigoRastreador);
                if (mdadosDaMonitoracao.codigoMonitoracao > 0)
                {
                    // Built once and used either as the alert text or as the checkpoint text; the
                    // date is formatted with DateTime.ToString in the current culture.
                    string smensagem = string.Concat("Comando não Enviado  \n Descrição: ", pNomeComando, " \n  Motivo: ", pMotivo, " \n  Data de Envio: ", pDataComando.ToString());                       
                    // Stays 0 unless the NCONF insert returns a new id.
                    int pCdNConf = 0;
                    //Verifica se tem habilitado o alerta de comandos não enviados para esta empresa
                    if (Consulta.PermiteAlertaCmdNaoEnviado(pcodigoEmpRastrea, pIdComandoVeiculo))
                    {
                        //Verifica se permite gerar alerta
                        if (Consulta.RegraPermiteGerarAlerta(mdadosDaMonitoracao.codigoMonitoracao, ptipoNaoConformeidade))
                        {
                            // The pending-alert check applies only to the VeiculoSemSinal type;
                            // for every other type a new alert is created even if one is already
                            // open.
                            bool possuiAlertaPendente = false;
                            if (ptipoNaoConformeidade == Maskara.AlarmesNaoConformidades.VeiculoSemSinal)
                                possuiAlertaPendente = Consulta.ExisteAlertaPendente(mdadosDaMonitoracao.codigoMonitoracao, ptipoNaoConformeidade);

                            if (!possuiAlertaPendente)
                            {
                                // A priority of 0 or less stops the alert here, and no checkpoint
                                // is written on this path either.
                                int nvlPrioridade = Consulta.PrioridadeDeCores(ptipoNaoConformeidade);
                                if (nvlPrioridade > 0)
                                {
                                    BDTransaction bdalertacmdnaoenviado = new BDTransaction();
                                    if (bdalertacmdnaoenviado.AbreConexao())
                                    {
                                        bdalertacmdnaoenviado.Comando.Parameters.Clear();
                                        bdalertacmdnaoenviado.Comando.Parameters.AddWithValue("@cdTpNConf", ptipoNaoConformeidade);
                                        bdalertacmdnaoenviado.Comando.Parameters.AddWithValue("@mmNConf", smensagem);
                                        bdalertacmdnaoenviado.Comando.Parameters.AddWithValue("@vlPrioridade", nvlPrioridade);

                                        // The insert and SELECT @@IDENTITY run as one batch so the
                                        // new NCONF id comes back in the same reader; operator
                                        // fields are 0 and flSituacao starts at 0.
                                        SqlDataReader dlalertacmdnaoenviado = bdalertacmdnaoenviado.executaSQLDataReader(@" Insert Into NCONF(cdTpNConf, dtNConf, mmNConf, CdOp, cdOpIncl, dtAlter, dtIncl, flSituacao, vlPrioridade) values(@cdTpNConf, GetDate(), @mmNConf, 0, 0, GetDate(), GetDate(), 0, @vlPrioridade) SELECT @@IDENTITY AS numCdNConf ", 1);
                                        if (dlalertacmdnaoenviado != null && dlalertacmdnaoenviado.HasRows)
                                        {
                                            dlalertacmdnaoenviado.Read();
                                            // The id is read as text and parsed; only a positive
                                            // id leads to the link row.
                                            pCdNConf = int.Parse(dlalertacmdnaoenviado["numCdNConf"].ToString());
                                            if (pCdNConf > 0)
                                            {
                                                // Closed before the command is reused for the
                                                // MonitNConf insert.
                                                dlalertacmdnaoenviado.Close();

                                                bdalertacmdnaoenviado.Comando.Parameters.Clear();
                                                bdalertacmdnaoenviado.Comando.Parameters.AddWithValue("@cdMonit", mdadosDaMonitoracao.codigoMonitoracao);
                                                bdalertacmdnaoenviado.Comando.Parameters.AddWithValue("@cdNConf", pCdNConf);
                                                bdalertacmdnaoenviado.Comando.Parameters.AddWithValue("@cdTpNConf", ptipoNaoConformeidade);

                                                // Links the non-conformity to the monitoring;
                                                // pRetorno reflects only this second insert.
                                                pRetorno = bdalertacmdnaoenviado.executaSQL(@" INSERT into MonitNConf(cdNConf, cdMonit, CdOp, flSituacao, cdTpnConf)
									values(@cdNConf, @cdMonit, 0, 0, @cdTpNConf)");

                                                // The monitoring's alert level is updated only after
                                                // the link row was written.
                                                if (pRetorno)
                                                    AtualizaNivelAlertaDaMonitoraco(mdadosDaMonitoracao.codigoMonitoracao);
                                            }
                                        }
                                        // Closes the reader on the paths that skipped the link
                                        // insert.
                                        if (dlalertacmdnaoenviado != null && !dlalertacmdnaoenviado.IsClosed)
                                            dlalertacmdnaoenviado.Close();

                                        bdalertacmdnaoenviado.FechaConexao();
                                    }
                                }
                            }
                        }
                    }
                    else//Se não está habilitado é feito CHECKPOINT
                    {
                        // The checkpoint gets the same message, and pRetorno stays false on this
                        // path even when the checkpoint is written.
                        CheckPoint(mdadosDaMonitoracao.codigoMonitoracao, smensagem);
                    }
                }
            }
            catch (Exception PEx)
            {
                // The command id is added to the log context to identify which command failed.
                LogDecorrencias(true, pcodigoEmpRastrea, "Grava alerta comando não enviado", "Ao Gravar Alerta comando não enviado. id: " + pIdComandoVeiculo.ToString(), "Erro: " + PEx.Message, "Informar equipe Integração.");
            }
            return pRetorno;
        }
    }
}
