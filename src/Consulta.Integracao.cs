/*
 * Static lookups against the database, each following the same path: create a BDTransaction, open
 * it with AbreConexao, load parameters into the shared vBD.Comando, run one query, map the first
 * row (or every row) into the return value, then close with FechaConexao. A failed query is caught
 * and written through Grava.LogDecorrencias, so the caller gets a default instead of an exception:
 * false, -1, an empty string, null, an empty or partly filled list, or an object with default
 * fields. Callers cannot tell "not found" from "query failed" by the returned value alone. The
 * nested classes at the top only carry data and have no behavior in this file.
 */
using static ClasseBiblioteca.Maskara;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using static ClasseBiblioteca.Consulta;

namespace ClasseBiblioteca
{
    public partial class Consulta
    {
        #region Integração
        /// <summary>
        /// Para Integração, camada de serviço SendingServices
        /// </summary>
        public class Clientes
        {
            public int codigoMonitoracao { get; set; }
            public int PermiteRAsemAE { get; set; }
            public bool PermiteGerarAlerta { get; set; }
        }

        /// <summary>
        /// Para Integração, camada de serviço SendingServices
        /// </summary>
        public class Veiculo
        {
            public Boolean Verificar { get; set; }
            public Boolean EnviaCMD { get; set; }
            public int NrAcessorio { get; set; }
        }

        /// <summary>
        /// Para Integração, camada de serviço SendingServices
        /// </summary>
        public class dadosDaMonitoracao
        {
            public int codigoMonitoracao { get; set; }  
            public int codigoViagem { get; set; }
            public int codigoAlvo { get; set; }
            public int codigoCliente { get; set; }     
            public int codigoCarreta { get; set; }
        }


        /// <summary>
        /// Para Integração, camada de serviço SendingServices
        /// </summary>
        public class dadosEventoTecnologia
        {
            public string codigoEventoTecnologia { get; set; }
            public string tpMsg { get; set; }
            public string flAlerta { get; set; }
            public string flAlarme { get; set; }
            public string flGeraBaixado { get; set; }
            public int codigoAlerta { get; set; }
            public int codigoMonitoracaoSuper { get; set; }
            public string descricaoEvento { get; set; }
            public string descricaoEventoOriginal { get; set; }
        }

        /// <summary>
        /// Para Integração, camada de serviço SendingServices
        /// </summary>
        public class detalheMacroCli
        {
            public string numeroDaMacro { get; set; }
            public int codigoMacroOpen { get; set; }
            public string descricaoMacroCliente { get; set; }
            public string descricaoMascara { get; set; }
            public string numeroGrupoDasMacros { get; set; }
        }

        /// <summary>
        /// Para Integração, camada de serviço SendingServices
        /// </summary>
        public class LocalAlvo
        {
            public int codigoDoAlvo { get; set; }
            public int tipoDoAlvo { get; set; }
        }

        /// <summary>
        /// Ler Motorista
        /// </summary>
        public class DetalheMotorista
        {
            public int codigoCliente { get; set; }
            public int codigoMotorista1 { get; set; }
            public int codigoMotorista2 { get; set; }
            /// <summary>
            /// long holds values above int's maximum of 2,147,483,647; an 11-digit number such as
            /// 12345678901 fits here but would overflow an int.
            /// </summary>
            public long numeroDocMotorista1 { get; set; } 
            public long numeroDocMotorista2 { get; set; }    
            public string tipoDocumento { get; set; }
            public bool concluiAcao { get; set; }
            public string motivoDaAcao { get; set; }
        }

        /// <summary>
        /// Para Integração, camada de serviço SendingServices
        /// </summary>
        public class RastreadorSegundario
        {
            public string codigoRastreadorPrimario;
            public bool ESegundo;
        }


        #endregion



        #region Metodos de Consulta
        public static bool EmailListaNegra(string pEmail)
        {
            // Stays false when the connection does not open, when no row matches, or when the
            // query throws.
            bool vTupla = false;
            BDTransaction vBD = new BDTransaction();
            try
            {
                if (vBD.AbreConexao())
                {
                    vBD.Comando.Parameters.Clear();
                    // Unlike the lookups further down, pEmail is not replaced when it is null. A
                    // null value is sent as a parameter with no value, SQL Server rejects the
                    // command, and the catch returns false.
                    vBD.Comando.Parameters.AddWithValue("@dsEmail", pEmail);
                    SqlDataReader vReader = vBD.selectDataReader(" SELECT dsEmail FROM EmailListaNegra (NOLOCK) WHERE dsEmail = @dsEmail");
                    // Only tests whether at least one matching row exists; no row is read. The
                    // equality follows the column's collation, so whether case counts is decided
                    // by the database.
                    vTupla = vReader.HasRows;

                    if (!vReader.IsClosed)
                        vReader.Close();
                }
                // Runs both when the query finished and when AbreConexao returned false.
                vBD.FechaConexao();
            }
            catch (Exception ex)
            {
                // The catch closes the connection as well, so a failed query does not leave it
                // open.
                vBD.FechaConexao();
                Grava.LogDecorrencias(true, Funcao.codigoEmpRastreamento, "Consulta Email lista Negra", "Ao Realizar consulta", "Erro: " + ex.Message, "Informar equipe Integração.");
            }

            return vTupla;

        }

        /// <summary>
        /// Consultar parametros empresa em uso.
        /// </summary>
        /// <param name="pcodigoEmpRastrea">Parametro para condição da consulta, de empresa em uso.</param>
        /// <param name="pidParamEmpRastrea">Parametro para condição da consulta, de a empresa em uso.</param>
        /// <returns></returns>
        public static Maskara.ParamEmpRastrea DadosParamEmpRastrea(int pcodigoEmpRastrea, int pidParamEmpRastrea)
        {
            // The object is created before the query, so the caller never gets null. When the
            // connection fails or no row matches both codes, every field keeps its default value.
            Maskara.ParamEmpRastrea vDados = new Maskara.ParamEmpRastrea();
            BDTransaction vBD = new BDTransaction();
            try
            {
                if (vBD.AbreConexao())
                {
                    vBD.Comando.Parameters.Clear();
                    vBD.Comando.Parameters.AddWithValue("@CdEmpRastrea", pcodigoEmpRastrea);
                    vBD.Comando.Parameters.AddWithValue("@id", pidParamEmpRastrea);
                    // Both the company code and the id must match. If several rows match, only the
                    // first row returned is read.
                    SqlDataReader vReader = vBD.selectDataReader(@" SELECT * FROM PARAMEMPRASTREA (NOLOCK) 
                                WHERE CdEmpRastrea = @CdEmpRastrea and id = @id");

                    if (vReader.HasRows)
                    {
                        // Read must come before any column access; HasRows only reports that rows
                        // exist and does not move onto the first one.
                        vReader.Read();
                        // Id and CDEMPRASTREA have no empty check, so a NULL in either throws
                        // before any other field is set, and the whole object stays at its
                        // defaults.
                        vDados.Id = Int32.Parse(vReader["Id"].ToString());
                        vDados.codigoEmpRastrea = Int32.Parse(vReader["CDEMPRASTREA"].ToString());
                        // A NULL column turns into empty text through ToString and maps to 0. For
                        // example, CDULTPOS NULL gives idSeqPosicao 0, and "1523" gives 1523. A
                        // non-numeric or out-of-int value throws into the catch, which closes the
                        // connection, and the fields after it keep their defaults.
                        vDados.idSeqPosicao = vReader["CDULTPOS"].ToString() == "" ? 0 : Int32.Parse(vReader["CDULTPOS"].ToString());
                        vDados.idSeqTemperatura = vReader["CDULTTEMP"].ToString() == "" ? 0 : Int32.Parse(vReader["CDULTTEMP"].ToString());
                        vDados.idSeqEvento = vReader["CDULTEVENTO"].ToString() == "" ? 0 : Int32.Parse(vReader["CDULTEVENTO"].ToString());
                        vDados.idSeqMensagem = vReader["CDULTMSG"].ToString() == "" ? 0 : Int32.Parse(vReader["CDULTMSG"].ToString());
                        vDados.idSeqMacro = vReader["CDULTMACRO"].ToString() == "" ? 0 : Int32.Parse(vReader["CDULTMACRO"].ToString());
                        vDados.idSeqStatusComando = vReader["CDULTSTATUSCMD"].ToString() == "" ? 0 : Int32.Parse(vReader["CDULTSTATUSCMD"].ToString());
                        // Date columns are kept as text. A DateTime value becomes text in the
                        // format of the process's current culture, and NULL becomes an empty
                        // string, so code that reads these fields must parse them with the same
                        // culture.
                        vDados.dataSeqPosicao = vReader["DTULTPOS"].ToString();
                        vDados.dataSeqTemperatura = vReader["DTULTTEMP"].ToString();
                        vDados.dataSeqEvento = vReader["DTULTEVENTO"].ToString();
                        vDados.dataSeqMensagem = vReader["DTULTMSG"].ToString();
                        vDados.dataSeqMacro = vReader["DTULTMACRO"].ToString();
                        vDados.dataSeqStatusComando = vReader["DTULTSTATUSCMD"].ToString();
                        vDados.dataSeqAtualizacaoAcessorios = vReader["DTULTATUALIZAACESS"].ToString();
                        vDados.dataSeqLayoutMacro = vReader["DTULTATUALIZALAYMACRO"].ToString();
                        // Uses the same rule as the other sequence columns: an empty value gives
                        // 0, and anything else must parse as an int.
                        vDados.idSeqRota = vReader["CDULTIDROTA"].ToString() == "" ? 0 : Int32.Parse(vReader["CDULTIDROTA"].ToString());
                        // Copied as it is; NULL becomes an empty string.
                        vDados.descricaoExecutavel = vReader["dsExecutavel"].ToString();
                        vDados.idSeqMensagemChat = vReader["CDULTMSGCHAT"].ToString() == "" ? 0 : Int32.Parse(vReader["CDULTMSGCHAT"].ToString());
                        vDados.idSeqDados = vReader["CDULTDADOS"].ToString() == "" ? 0 : Int32.Parse(vReader["CDULTDADOS"].ToString());
                        vDados.idSeqImportacao = vReader["CDULTIMPORT"].ToString() == "" ? 0 : Int32.Parse(vReader["CDULTIMPORT"].ToString());
                    }

                    if (!vReader.IsClosed)
                        vReader.Close();

                    vBD.FechaConexao();
                }
            }
            catch (Exception ex)
            {
                // Closes the connection when any parse or query step throws, because the close
                // inside the try is then skipped.
                vBD.FechaConexao();
                Grava.LogDecorrencias(true, Funcao.codigoEmpRastreamento, "Consulta ParamEmpRastrea", "Ao Realizar consulta", "Erro: " + ex.Message, "Informar equipe Integração.");
            }

            return vDados;
        }

        /// <summary>
        /// Consulta arquivo anexo(s)
        /// </summary>
        /// <param name="cdCodCliente"></param>
        /// <returns></returns>
        public static List<Maskara.Arquivo> BuscaArquivoAnexo(int cdCodCliente)
        {

            BDTransaction vBD = new BDTransaction();
            string comando = string.Empty;

            // Returned as it stands. It is empty when nothing is new or the connection fails. If a
            // row throws partway through, the files already added stay in the list and the rest
            // are not read.
            List<Maskara.Arquivo> lstArquivo = new List<Maskara.Arquivo>();

            try
            {
                if (vBD.AbreConexao())
                {

                    vBD.Comando.Parameters.Clear();
                    comando = "select ARQ.dsNomeArquivo,ARQ.dados, ERC.cdEmailRecebido, ARQ.cdArquivo";
                    comando += " from EmailRecebidoCliente ERC";
                    comando += " inner join EmailRecebido ER (nolock) on ER.cdEmailRecebido = ERC.cdEmailRecebido";
                    comando += " inner join EmailAnexo EANX (nolock) on EANX.cdEmailRecebido = ERC.cdEmailRecebido";
                    comando += " inner join Arquivo ARQ (nolock) on ARQ.cdArquivo = EANX.cdArquivo";
                    // Only e-mails whose code is above the stored cdUltimoEmailProcessado value
                    // for this client are returned. For example, a stored '120' gives e-mails 121
                    // and up. If no parameter row exists, the subquery yields NULL, the comparison
                    // is never true, and no rows come back. A value that cannot be cast to integer
                    // makes the query fail, and the failure is logged.
                    comando += " where ERC.cdEmailRecebido > (select cast(vlParametro as integer) ";
                    comando += "from ParamIntegracaoClientes (nolock) where cdCli = " + cdCodCliente.ToString() + " and cdParametro = 'cdUltimoEmailProcessado')";
                    comando += " and ERC.cdCliente = " + cdCodCliente.ToString();
                    // Every row has the same cdCliente, so this ordering does not fix the order of
                    // the files within the result.
                    comando += " order by ERC.cdCliente";

                    SqlDataReader vReader = vBD.selectDataReader(comando);
                    if (vReader.HasRows)
                    {
                        while (vReader.Read())
                        {
                            // Columns are read by position in the select order: 0 is the file
                            // name, 1 the bytes, 2 the e-mail code and 3 the file code. The casts
                            // are direct, so a NULL in any of them throws InvalidCastException and
                            // ends the loop.
                            Maskara.Arquivo arq = new Maskara.Arquivo()
                            {
                                DsNomeArquivo = (string)vReader[0],
                                Dados = (byte[])vReader[1],
                                IdEmail = (int)vReader[2],
                                Id = (int)vReader[3]
                            };

                            lstArquivo.Add(arq);
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                Grava.LogDecorrencias(true, Funcao.codigoEmpRastreamento, "Consulta Email lista Negra", "Ao Realizar consulta", "Erro: " + ex.Message, "Informar equipe Integração.");
            }
            finally
            {
                // The finally block closes the connection on every path, including after a logged
                // error.
                vBD.FechaConexao();
            }

            return lstArquivo;

        }

        /// <summary>
        /// Verifica se cadastro PFJ existe
        /// </summary>
        /// <param name="nrCGCCPF"></param>
        public static bool ExisteCadrastroPFJ(string nrCGCCPF)
        {
            bool vTupla = false;
            BDTransaction vBD = new BDTransaction();
            string comando = string.Empty;

            try
            {
                if (vBD.AbreConexao())
                {

                    vBD.Comando.Parameters.Clear();
                    // A null document is sent as an empty string so that the parameter always has
                    // a value. The lookup then matches only rows whose nrCGCCPF is empty.
                    vBD.Comando.Parameters.AddWithValue("@nrCGCCPF", nrCGCCPF ?? string.Empty);
                    comando = "select nrCGCCPF from CadastroPFJ  (nolock) WHERE nrCGCCPF = @nrCGCCPF";

                    SqlDataReader vReader = vBD.selectDataReader(comando);
                    // True when at least one row with this exact document exists.
                    vTupla = vReader.HasRows;

                }
            }
            catch (Exception ex)
            {
                Grava.LogDecorrencias(true, Funcao.codigoEmpRastreamento, "Consulta Cadastro CNPJ", "Ao Realizar consulta", "Erro: " + ex.Message, "Informar equipe Integração.");
            }
            finally
            {
                vBD.FechaConexao();
            }

            return vTupla;
        }

        /// <summary>
        /// Verifica se cadastro PFJ existe
        /// </summary>
        /// <param name="nrCGCCPF"></param>
        public static bool ExisteCadrastroPFJComJoin(string nrCGCCPF, string tabelaRelacionada, string CampoRelacionadoComCdPFJ)
        {
            bool vTupla = false;
            BDTransaction vBD = new BDTransaction();
            string comando = string.Empty;

            try
            {
                if (vBD.AbreConexao())
                {

                    vBD.Comando.Parameters.Clear();
                    vBD.Comando.Parameters.AddWithValue("@nrCGCCPF", nrCGCCPF ?? string.Empty);
                    // Table and column names cannot be SQL parameters, so they are formatted into
                    // the text, while the document stays a parameter. For example, "Transp" and
                    // "cdtransp" give "SELECT NRCGCCPF FROM CADASTROPFJ (NOLOCK)  JOIN Transp ON
                    // Transp.cdtransp = CADASTROPFJ.CdPFJ  WHERE NRCGCCPF = @nrCGCCPF". Because
                    // this is an inner join, the result is true only if a related row also exists.
                    comando = string.Format("SELECT NRCGCCPF FROM CADASTROPFJ (NOLOCK) {0} {1}",
                        string.Format(" JOIN {0} ON {0}.{1} = CADASTROPFJ.CdPFJ", tabelaRelacionada, CampoRelacionadoComCdPFJ),
                        " WHERE NRCGCCPF = @nrCGCCPF");


                    SqlDataReader vReader = vBD.selectDataReader(comando);
                    vTupla = vReader.HasRows;

                }
            }
            catch (Exception ex)
            {
                Grava.LogDecorrencias(true, Funcao.codigoEmpRastreamento, "Consulta Cadastro CNPJ", "Ao Realizar consulta", "Erro: " + ex.Message, "Informar equipe Integração.");
            }
            finally
            {
                vBD.FechaConexao();
            }
            return vTupla;
        }

        /// <summary>
        /// METODO: BuscaDetalhesDestnatario
        /// Busca detalhes de um destinatário
        /// Data : 22/01/2020.
        /// </summary>
        /// <param name="nrCGCCPF"></param>
        public static Tuple<string, int> BuscaDetalhesDestnatario(int cdCli, string nrCGCCPF)
        {
            // Stays null when there is no match or the query fails, so callers must check for null
            // before using Item1 or Item2.
            Tuple<string, int> tupla = null;
            BDTransaction vBD = new BDTransaction();
            string comando = string.Empty;

            try
            {
                if (vBD.AbreConexao())
                {

                    vBD.Comando.Parameters.Clear();
                    vBD.Comando.Parameters.AddWithValue("@nrCGCCPF", nrCGCCPF ?? string.Empty);
                    // The recipient counts only if CliDestinatario links it to the given cdCli.
                    // cdCli is an int, so it is placed into the text as plain digits.
                    comando = "select dsNome, CdCid from CadastroPFJ pfj (NOLOCK) join CliDestinatario dest (NOLOCK) on pfj.CdPFJ = dest.CdCliDest WHERE dest.CdCli = " + cdCli + " and nrCGCCPF = @nrCGCCPF";

                    SqlDataReader vReader = vBD.selectDataReader(comando);
                    if(vReader.HasRows)
                    {
                        vReader.Read();
                        // Item1 is the name and Item2 the city code. A NULL CdCid becomes empty
                        // text, Int32.Parse throws, the error is logged, and null is returned.
                        tupla = new Tuple<string, int>(vReader["dsNome"].ToString(),
                            Int32.Parse(vReader["CdCid"].ToString()));
                    }

                }
            }
            catch (Exception ex)
            {
                Grava.LogDecorrencias(true, Funcao.codigoEmpRastreamento, "Consulta Detalhes Destinatário", "Ao Realizar consulta", "Erro: " + ex.Message, "Informar equipe Integração.");
            }
            finally
            {
                vBD.FechaConexao();
            }

            return tupla;

        }

        /// <summary>
        /// Busca Codigo do Tipo de Veiculo OT
        /// </summary>
        /// <param name="dsTpVeic"></param>
        public static int BuscaCdTpVeic(string dsTpVeic)
        {
            // -1 stands for both "no such description" and "query failed".
            int vID = -1;
            BDTransaction vBD = new BDTransaction();
            string comando = string.Empty;

            try
            {
                if (vBD.AbreConexao())
                {

                    vBD.Comando.Parameters.Clear();
                    vBD.Comando.Parameters.AddWithValue("@dsTpVeic", dsTpVeic ?? string.Empty);
                    comando = "select cdTpVeic from TipoVeic (nolock) WHERE dsTpVeic = @dsTpVeic";

                    SqlDataReader vReader = vBD.selectDataReader(comando);
                    if (vReader.HasRows)
                    {
                        vReader.Read();
                        // Only the first matching row is used, whichever one the server returns
                        // first.
                        vID = Int32.Parse(vReader["cdTpVeic"].ToString());
                    }

                }
            }
            catch (Exception ex)
            {
                Grava.LogDecorrencias(true, Funcao.codigoEmpRastreamento, "Consulta Email lista Negra", "Ao Realizar consulta", "Erro: " + ex.Message, "Informar equipe Integração.");
            }
            finally
            {
                vBD.FechaConexao();
            }

            return vID;
        }

        /// <summary>
        /// Busca Codigo do Tipo de Carroceria OT
        /// </summary>
        /// <param name="dsTpCarroceria"></param>
        public static int BuscaCdTpCarroceria(string dsTpCarroceria)
        {
            // -1 stands for both "no such body type" and "query failed".
            int vID = -1;
            BDTransaction vBD = new BDTransaction();
            string comando = string.Empty;

            try
            {
                if (vBD.AbreConexao())
                {

                    vBD.Comando.Parameters.Clear();
                    vBD.Comando.Parameters.AddWithValue("@dsTipoCar", dsTpCarroceria ?? string.Empty);
                    comando = "select cdTipoCar from TipoCarroceria (nolock) WHERE dsTipoCar = @dsTipoCar";

                    SqlDataReader vReader = vBD.selectDataReader(comando);
                    if (vReader.HasRows)
                    {
                        vReader.Read();
                        // A NULL or non-numeric cdTipoCar throws, the error is logged, and the
                        // result stays -1.
                        vID = Int32.Parse(vReader["cdTipoCar"].ToString());
                    }

                }
            }
            catch (Exception ex)
            {
                Grava.LogDecorrencias(true, Funcao.codigoEmpRastreamento, "Consulta Tipo de Carroceria", "Ao Realizar consulta", "Erro: " + ex.Message, "Informar equipe Integração.");
            }
            finally
            {
                vBD.FechaConexao();
            }

            return vID;
        }


        /// <summary>
        /// Busca nrCGCCPF do Transportador via dsPseudonimo
        /// </summary>
        /// <param name="dsPseudonimo"></param>
        public static string BuscanrCGCCPFTransp(int cdCodCli, string dsPseudonimo)
        {
            // An empty string means no transporter was found for this client and alias, or the
            // query failed.
            string vID = string.Empty;
            BDTransaction vBD = new BDTransaction();
            string comando = string.Empty;

            try
            {
                if (vBD.AbreConexao())
                {

                    vBD.Comando.Parameters.Clear();
                    vBD.Comando.Parameters.AddWithValue("@dsPseudonimo", dsPseudonimo ?? string.Empty);
                    // Goes from the client's alias to Transp and then to CadastroPFJ. The join
                    // uses CdPFJ = cdtransp, so a transporter's code is also its registry code.
                    comando = @"select nrCGCCPF from SilPseudoTransp spt (nolock) join transp tr on tr.cdtransp = spt.CdTransp join CadastroPFJ pfj on pfj.CdPFJ = tr.cdtransp"
                                +" where spt.CdCli = " + cdCodCli +" and dsPseudonimo = @dsPseudonimo";

                    SqlDataReader vReader = vBD.selectDataReader(comando);
                    if (vReader.HasRows)
                    {
                        vReader.Read();
                        // The document is returned as the database text; no formatting is applied.
                        vID = vReader["nrCGCCPF"].ToString();
                    }

                }
            }
            catch (Exception ex)
            {
                Grava.LogDecorrencias(true, Funcao.codigoEmpRastreamento, "Consulta Email lista Negra", "Ao Realizar consulta", "Erro: " + ex.Message, "Informar equipe Integração.");
            }
            finally
            {
                vBD.FechaConexao();
            }

            return vID;
        }


        /// <summary>
        /// Busca o CdProdOpen através do Cliente
        /// </summary>
        /// <param name="cdCodCli"></param>
        /// <param name="dsProdCli"></param>
        /// <returns></returns>
        public static int BuscaCdProdOpen(int cdCodCli, string dsProdCli)
        {
            // -1 means no mapping exists for this client and description, or the query failed.
            int vTupla = -1;
            BDTransaction vBD = new BDTransaction();
            string comando = string.Empty;

            try
            {
                if (vBD.AbreConexao())
                {

                    vBD.Comando.Parameters.Clear();
                    vBD.Comando.Parameters.AddWithValue("@dsProdCli", dsProdCli ?? string.Empty);
                    // The client code goes into the text and the description stays a parameter.
                    // For example, 37 and "SOJA" run "...WHERE cdCli = 37 and dsProdCli =
                    // @dsProdCli".
                    comando = string.Format("select CdProdOpen from ProdutosIntegracao (nolock) WHERE cdCli = {0} and dsProdCli = @dsProdCli", cdCodCli);

                    SqlDataReader vReader = vBD.selectDataReader(comando);
                    if (vReader.HasRows)
                    {
                        vReader.Read();
                        vTupla = Int32.Parse(vReader["CdProdOpen"].ToString());
                    }

                }
            }
            catch (Exception ex)
            {
                Grava.LogDecorrencias(true, Funcao.codigoEmpRastreamento, "Consulta Código do Produto Elvilor", "Ao Realizar consulta", "Erro: " + ex.Message, "Informar equipe Integração.");
            }
            finally
            {
                vBD.FechaConexao();
            }

            return vTupla;
        }


        /// <summary>
        /// Busca o cdTipoCarga através do Cliente
        /// </summary>
        /// <param name="cdCodCli"></param>
        /// <param name="dsTipoCarga"></param>
        /// <returns></returns>
        public static int BuscaCdTipoCarga(int cdCodCli, string dsTipoCarga)
        {
            // -1 means no load type for this client and description, or the query failed.
            int vTupla = -1;
            BDTransaction vBD = new BDTransaction();
            string comando = string.Empty;

            try
            {
                if (vBD.AbreConexao())
                {

                    vBD.Comando.Parameters.Clear();
                    vBD.Comando.Parameters.AddWithValue("@dsTipoCarga", dsTipoCarga ?? string.Empty);
                    // The match is per client: the same description under another cdCli does not
                    // count.
                    comando = string.Format("select cdTipoCarga from SilTipoCarga (nolock) WHERE cdCli = {0} and dsTipoCarga = @dsTipoCarga", cdCodCli);

                    SqlDataReader vReader = vBD.selectDataReader(comando);
                    if (vReader.HasRows)
                    {
                        vReader.Read();
                        vTupla = Int32.Parse(vReader["cdTipoCarga"].ToString());
                    }

                }
            }
            catch (Exception ex)
            {
                Grava.LogDecorrencias(true, Funcao.codigoEmpRastreamento, "Consulta Código do Tipo de Carga Elvilor", "Ao Realizar consulta", "Erro: " + ex.Message, "Informar equipe Integração.");
            }
            finally
            {
                vBD.FechaConexao();
            }

            return vTupla;
        }

        /// <summary>
        /// Busca o cdTipoServico através do Cliente
        /// </summary>
        /// <param name="cdCodCli"></param>
        /// <param name="dsTipoServico"></param>
        /// <returns></returns>
        public static int BuscaCdTipoServico(int cdCodCli, string dsTipoServico)
        {
            // -1 means no service type for this client and description, or the query failed.
            int vTupla = -1;
            BDTransaction vBD = new BDTransaction();
            string comando = string.Empty;

            try
            {
                if (vBD.AbreConexao())
                {

                    vBD.Comando.Parameters.Clear();
                    vBD.Comando.Parameters.AddWithValue("@dsTipoServico", dsTipoServico ?? string.Empty);
                    // The client code goes into the text and the description is sent as a
                    // parameter.
                    comando = string.Format("select cdTipoServico from SilTipoServico (nolock) WHERE cdCli = {0} and dsTipoServico = @dsTipoServico", cdCodCli);

                    SqlDataReader vReader = vBD.selectDataReader(comando);
                    if (vReader.HasRows)
                    {
                        vReader.Read();
                        vTupla = Int32.Parse(vReader["cdTipoServico"].ToString());
                    }

                }
            }
            catch (Exception ex)
            {
                Grava.LogDecorrencias(true, Funcao.codigoEmpRastreamento, "Consulta Código do Tipo de Serviço Elvilor", "Ao Realizar consulta", "Erro: " + ex.Message, "Informar equipe Integração.");
            }
            finally
            {
                vBD.FechaConexao();
            }

            return vTupla;
        }

        /// <summary>
        /// Busca o cdTipoProgramacao através do Cliente
        /// </summary>
        /// <param name="cdCodCli"></param>
        /// <param name="dsTipoProgramacao"></param>
        /// <returns></returns>
        public static int BuscaCdTipoProgramacao(int cdCodCli, string dsTipoProgramacao)
        {
            // -1 means no scheduling type for this client and description, or the query failed.
            int vTupla = -1;
            BDTransaction vBD = new BDTransaction();
            string comando = string.Empty;

            try
            {
                if (vBD.AbreConexao())
                {

                    vBD.Comando.Parameters.Clear();
                    vBD.Comando.Parameters.AddWithValue("@dsTipoProgramacao", dsTipoProgramacao ?? string.Empty);
                    comando = string.Format("select cdTipoProgramacao from SilTipoProgramacao (nolock) WHERE cdCli = {0} and dsTipoProgramacao = @dsTipoProgramacao", cdCodCli);

                    SqlDataReader vReader = vBD.selectDataReader(comando);
                    if (vReader.HasRows)
                    {
                        vReader.Read();
                        // Only the first matching row is used if several exist.
                        vTupla = Int32.Parse(vReader["cdTipoProgramacao"].ToString());
                    }

                }
            }
            catch (Exception ex)
            {
                Grava.LogDecorrencias(true, Funcao.codigoEmpRastreamento, "Consulta Código do Tipo de Programação Elvilor", "Ao Realizar consulta", "Erro: " + ex.Message, "Informar equipe Integração.");
            }
            finally
            {
                vBD.FechaConexao();
            }

            return vTupla;
        }

        /// <summary>
        /// Busca nrProgramacao através do Cliente
        /// </summary>
        /// <param name="cdCodCli"></param>
        /// <param name="nrProgramacao"></param>
        /// <returns></returns>
        public static string BuscaDataProgramacaoExistente(int cdCodCli, string nrProgramacao)
        {
            // An empty string means no programação with this number exists for the client, so a
            // non-empty result signals one already exists.
            string vTupla = string.Empty;
            BDTransaction vBD = new BDTransaction();
            string comando = string.Empty;

            try
            {
                if (vBD.AbreConexao())
                {

                    vBD.Comando.Parameters.Clear();
                    vBD.Comando.Parameters.AddWithValue("@nrProgramacao", nrProgramacao ?? string.Empty);
                    comando = string.Format("select dtIncl from SilProgramacao (nolock) WHERE cdCli = {0} and nrProgramacao = @nrProgramacao", cdCodCli);

                    SqlDataReader vReader = vBD.selectDataReader(comando);
                    if (vReader.HasRows)
                    {
                        vReader.Read();
                        // The value goes through text: ToString and DateTime.Parse both use the
                        // current culture, then it is reformatted as dd/MM/yyyy HH:mm:ss, which
                        // drops fractions of a second. A NULL dtIncl gives empty text, Parse
                        // throws, the error is logged, and the result stays empty.
                        vTupla = DateTime.Parse(vReader["dtIncl"].ToString()).ToString("dd/MM/yyyy HH:mm:ss");
                    }

                }
            }
            catch (Exception ex)
            {
                Grava.LogDecorrencias(true, Funcao.codigoEmpRastreamento, "Consulta Código de Programação Elvilor", "Ao Realizar consulta", "Erro: " + ex.Message, "Informar equipe Integração.");
            }
            finally
            {
                vBD.FechaConexao();
            }

            return vTupla;
        }

        /// <summary>
        /// Returns up to the ten newest log entries for one company. The list is empty when there
        /// are none, when the connection fails, or when the query throws before any row is read.
        /// </summary>
        public static List<LogIntegracao> ConsultaLogIntegracao(int codEmpRastreamento)
        {
            string vSQL = String.Empty;
            List<LogIntegracao> lstLogs = new List<LogIntegracao>();

            BDTransaction vBD = new BDTransaction();
            if (vBD.AbreConexao())
            {
                try
                {
                    // SqlCommand.CommandTimeout is in seconds, so 30000 allows the query about 8
                    // hours 20 minutes.
                    vBD.Comando.CommandTimeout = 30000;
                    vBD.Comando.Parameters.Clear();
                    vBD.Comando.Parameters.AddWithValue("@cdEmpRastrea", codEmpRastreamento);

                    // TOP 10 together with ORDER BY dtIncl DESC selects the ten newest rows, with
                    // the newest first.
                    SqlDataReader vReader = vBD.executaSQLDataReader(@" 	SELECT TOP 10 dsRotina,dsExcecao,dsProcesso FROM LogIntegracao (NOLOCK)
	                                WHERE cdEmpRastrea = @cdEmpRastrea ORDER BY dtIncl DESC", 1);

                    if (vReader.HasRows)
                    {
                        while (vReader.Read())
                        {
                            LogIntegracao log = new LogIntegracao();

                            // A NULL column becomes an empty string through ToString, so no field
                            // is ever null.
                            log.dsRotina = vReader["dsRotina"].ToString();
                            log.dsExcecao = vReader["dsExcecao"].ToString();
                            log.dsProcesso = vReader["dsProcesso"].ToString();

                            lstLogs.Add(log);
                        }
                    }

                    if (!vReader.IsClosed)
                        vReader.Close();

                }
                catch (Exception ex)
                {
                    Grava.LogDecorrencias(true, 164048, "ConsultaLogIntegracao", "Consulta", "Erro:" + ex.Message, "Informar equipe Integração.");
                }

                // Placed after the catch, so it runs whether the read finished or failed.
                vBD.FechaConexao();


            }

            return lstLogs;

        }

        /// <summary>
        /// Verifica se email ja foi processado
        /// </summary>
        /// <param name="pidEmail">Id do Email</param>
        /// <returns></returns>
        public static bool LogEmailAutotracProcessado(string pidEmail)
        {
            // False means the message was not found with flSituacao = 1, or the lookup failed.
            bool vTupla = false;
            try
            {
                SqlDataReader vReader;
                BDTransaction vBD = new BDTransaction();
                if (vBD.AbreConexao())
                {
                    vBD.Comando.Parameters.AddWithValue("@MessageID", pidEmail ?? string.Empty);
                    // A MessageID that is present but has a different flSituacao does not count as
                    // processed.
                    vReader = vBD.executaSQLDataReader("SELECT MessageID FROM LogEmailAutotrac Where MessageID = @MessageID and flSituacao = 1", 1);
                    vTupla = vReader.HasRows;

                    if (!vReader.IsClosed)
                        vReader.Close();

                    vBD.FechaConexao();
                }
            }
            catch (Exception ex)
            {
                // On error the message is reported as not processed.
                vTupla = false;
                Grava.LogDecorrencias(true, 696234, "Consulta LogEmailAutotrac", "Ao Consultar LogEmailAutotrac", "Erro: " + ex.Message, "Informar equipe Integração.");
            }


            return vTupla;
        }


        #endregion

    }
}
