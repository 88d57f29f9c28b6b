/*
 * Part of the static Grava class that holds database writes. Each method creates a new
 * BDTransaction, opens its connection, clears and fills the command's parameters, and runs INSERT
 * or UPDATE statements through executaSQL or selectDataReader. Most methods catch exceptions, pass
 * the message to LogDecorrencias and return false or 0 instead of throwing; AtualizaTipoMensagen
 * has no catch. The e-mail path chains calls. SalvaEmailRecebido inserts an e-mail and links it to
 * a client through SalvaEmailRecebidoCliente, and SalvaArquivo inserts an attachment and links it
 * through SalvaEmailAnexo, each call on its own connection.
 */
using System;
using PostSharp.Aspects;
using System.Web.Script.Serialization;
using log4net;
using log4net.Config;
using System.Data.SqlClient;
using ClasseBiblioteca.Handlers;
using ClasseBiblioteca.Extensions;



namespace ClasseBiblioteca
{
    public static partial class Grava
    {
        /// <summary>
        /// Copies each sequence counter and date of the record into PARAMEMPRASTREA, one UPDATE per
        /// column. Numeric fields that are zero or negative are skipped, and so are dates that are
        /// null or empty. For example, idSeqPosicao 120, idSeqEvento 0 and dataSeqPosicao "" run
        /// only the CDULTPOS update. An exception stops the remaining updates and goes to
        /// LogDecorrencias, so the caller never sees it.
        /// </summary>
        public static void AtualizaParamEmpRastrea(Maskara.ParamEmpRastrea objParamEmpRastrea)
        {
            try
            {
                BDTransaction _banco = new BDTransaction();
                // When AbreConexao returns false the method ends without writing or logging
                // anything.
                if (_banco.AbreConexao())
                {
                    // Parameters are cleared only here, so every parameter added by a block stays
                    // on the command for all later statements. That is why each block uses its own
                    // parameter name.
                    _banco.Comando.Parameters.Clear();
                    _banco.Comando.Parameters.AddWithValue("@cdEmpRastrea", objParamEmpRastrea.codigoEmpRastrea);
                    _banco.Comando.Parameters.AddWithValue("@id", objParamEmpRastrea.Id);

                    // Each numeric counter through the next blocks follows the same pattern: add
                    // the value under its own name, then run a one-column UPDATE with the shared
                    // @id.
                    if (objParamEmpRastrea.idSeqPosicao > 0)
                    {
                        _banco.Comando.Parameters.AddWithValue("@CDULTPOS", objParamEmpRastrea.idSeqPosicao);
                        _banco.executaSQL(" UPDATE PARAMEMPRASTREA SET CDULTPOS = @CDULTPOS WHERE CDEMPRASTREA = CDEMPRASTREA AND id = @id", 1);
                    }
                    if (objParamEmpRastrea.idSeqTemperatura > 0)
                    {
                        _banco.Comando.Parameters.AddWithValue("@CDULTTEMP", objParamEmpRastrea.idSeqTemperatura);
                        _banco.executaSQL(" UPDATE PARAMEMPRASTREA SET CDULTTEMP = @CDULTTEMP WHERE CDEMPRASTREA = CDEMPRASTREA AND id = @id", 1);
                    }
                    if (objParamEmpRastrea.idSeqEvento > 0)
                    {
                        _banco.Comando.Parameters.AddWithValue("@CDULTEVENTO", objParamEmpRastrea.idSeqEvento);
                        _banco.executaSQL(" UPDATE PARAMEMPRASTREA SET CDULTEVENTO = @CDULTEVENTO WHERE CDEMPRASTREA = CDEMPRASTREA AND id = @id", 1);
                    }
                    if (objParamEmpRastrea.idSeqMensagem > 0)
                    {
                        _banco.Comando.Parameters.AddWithValue("@CDULTMSG", objParamEmpRastrea.idSeqMensagem);
                        _banco.executaSQL(" UPDATE PARAMEMPRASTREA SET CDULTMSG = @CDULTMSG WHERE CDEMPRASTREA = CDEMPRASTREA AND id = @id", 1);
                    }
                    if (objParamEmpRastrea.idSeqMacro > 0)
                    {
                        _banco.Comando.Parameters.AddWithValue("@CDULTMACRO", objParamEmpRastrea.idSeqMacro);
                        _banco.executaSQL(" UPDATE PARAMEMPRASTREA SET CDULTMACRO = @CDULTMACRO WHERE CDEMPRASTREA = CDEMPRASTREA AND id = @id", 1);
                    }

                    if (objParamEmpRastrea.idSeqStatusComando > 0)
                    {
                        _banco.Comando.Parameters.AddWithValue("@CDULTSTATUSCMD", objParamEmpRastrea.idSeqStatusComando);
                        _banco.executaSQL(" UPDATE PARAMEMPRASTREA SET CDULTSTATUSCMD = @CDULTSTATUSCMD WHERE CDEMPRASTREA = CDEMPRASTREA AND id = @id", 1);
                    }

                    // From here the date fields are written only when the string has text. The
                    // value goes in as a string parameter, so any conversion to the column's type
                    // happens in the database.
                    if (!string.IsNullOrEmpty(objParamEmpRastrea.dataSeqPosicao))
                    {
                        _banco.Comando.Parameters.AddWithValue("@DTULTPOS", objParamEmpRastrea.dataSeqPosicao);
                        _banco.executaSQL(" UPDATE PARAMEMPRASTREA SET DTULTPOS = @DTULTPOS WHERE CDEMPRASTREA = CDEMPRASTREA AND id = @id", 1);
                    }

                    if (!string.IsNullOrEmpty(objParamEmpRastrea.dataSeqTemperatura))
                    {
                        _banco.Comando.Parameters.AddWithValue("@DTULTTEMP", objParamEmpRastrea.dataSeqTemperatura);
                        _banco.executaSQL(" UPDATE PARAMEMPRASTREA SET DTULTTEMP = @DTULTTEMP WHERE CDEMPRASTREA = CDEMPRASTREA AND id = @id", 1);
                    }
                    if (!string.IsNullOrEmpty(objParamEmpRastrea.dataSeqEvento))
                    {
                        _banco.Comando.Parameters.AddWithValue("@DTULTEVENTO", objParamEmpRastrea.dataSeqEvento);
                        _banco.executaSQL(" UPDATE PARAMEMPRASTREA SET DTULTEVENTO = @DTULTEVENTO WHERE CDEMPRASTREA = CDEMPRASTREA AND id = @id", 1);
                    }
                    if (!string.IsNullOrEmpty(objParamEmpRastrea.dataSeqMensagem))
                    {
                        _banco.Comando.Parameters.AddWithValue("@DTULTMSG", objParamEmpRastrea.dataSeqMensagem);
                        _banco.executaSQL(" UPDATE PARAMEMPRASTREA SET DTULTMSG = @DTULTMSG WHERE CDEMPRASTREA = CDEMPRASTREA AND id = @id", 1);
                    }
                    if (!string.IsNullOrEmpty(objParamEmpRastrea.dataSeqMacro))
                    {
                        _banco.Comando.Parameters.AddWithValue("@DTULTMACRO", objParamEmpRastrea.dataSeqMacro);
                        _banco.executaSQL(" UPDATE PARAMEMPRASTREA SET DTULTMACRO = @DTULTMACRO WHERE CDEMPRASTREA = CDEMPRASTREA AND id = @id", 1);
                    }
                    if (!string.IsNullOrEmpty(objParamEmpRastrea.dataSeqStatusComando))
                    {
                        _banco.Comando.Parameters.AddWithValue("@DTULTSTATUSCMD", objParamEmpRastrea.dataSeqStatusComando);
                        _banco.executaSQL(" UPDATE PARAMEMPRASTREA SET DTULTSTATUSCMD = @DTULTSTATUSCMD WHERE CDEMPRASTREA = CDEMPRASTREA AND id = @id", 1);
                    }
                    if (!string.IsNullOrEmpty(objParamEmpRastrea.dataSeqAtualizacaoAcessorios))
                    {
                        _banco.Comando.Parameters.AddWithValue("@DTULTATUALIZAACESS", objParamEmpRastrea.dataSeqAtualizacaoAcessorios);
                        _banco.executaSQL(" UPDATE PARAMEMPRASTREA SET DTULTATUALIZAACESS = @DTULTATUALIZAACESS WHERE CDEMPRASTREA = CDEMPRASTREA AND id = @id", 1);
                    }
                    if (!string.IsNullOrEmpty(objParamEmpRastrea.dataSeqLayoutMacro))
                    {
                        _banco.Comando.Parameters.AddWithValue("@DTULTATUALIZALAYMACRO", objParamEmpRastrea.dataSeqLayoutMacro);
                        _banco.executaSQL(" UPDATE PARAMEMPRASTREA SET DTULTATUALIZALAYMACRO = @DTULTATUALIZALAYMACRO WHERE CDEMPRASTREA = CDEMPRASTREA AND id = @id", 1);
                    }
                    // The last four counters come after the dates. If one statement fails, every
                    // column handled before it has already had its UPDATE run.
                    if (objParamEmpRastrea.idSeqRota > 0)
                    {
                        _banco.Comando.Parameters.AddWithValue("@CDULTIDROTA", objParamEmpRastrea.idSeqRota);
                        _banco.executaSQL(" UPDATE PARAMEMPRASTREA SET CDULTIDROTA = @CDULTIDROTA WHERE CDEMPRASTREA = CDEMPRASTREA AND id = @id", 1);
                    }
                    if (objParamEmpRastrea.idSeqMensagemChat > 0)
                    {
                        _banco.Comando.Parameters.AddWithValue("@CDULTMSGCHAT", objParamEmpRastrea.idSeqMensagemChat);
                        _banco.executaSQL(" UPDATE PARAMEMPRASTREA SET CDULTMSGCHAT = @CDULTMSGCHAT WHERE CDEMPRASTREA = CDEMPRASTREA AND id = @id", 1);
                    }
                    if (objParamEmpRastrea.idSeqDados > 0)
                    {
                        _banco.Comando.Parameters.AddWithValue("@CDULTDADOS", objParamEmpRastrea.idSeqDados);
                        _banco.executaSQL(" UPDATE PARAMEMPRASTREA SET CDULTDADOS = @CDULTDADOS WHERE CDEMPRASTREA = CDEMPRASTREA AND id = @id", 1);
                    }
                    if (objParamEmpRastrea.idSeqImportacao > 0)
                    {
                        _banco.Comando.Parameters.AddWithValue("@CDULTIMPORT", objParamEmpRastrea.idSeqImportacao);
                        _banco.executaSQL(" UPDATE PARAMEMPRASTREA SET CDULTIMPORT = @CDULTIMPORT WHERE CDEMPRASTREA = CDEMPRASTREA AND id = @id", 1);
                    }
                    _banco.FechaConexao();
                }

            }
            catch (Exception ex)
            {
                // The log entry carries the record's codigoEmpRastrea and only ex.Message, without
                // inner exceptions or the stack trace.
                LogDecorrencias(true, objParamEmpRastrea.codigoEmpRastrea, "Atualizar AtualizaParamEmpRastrea", "Ao realizar atualização", "Erro: " + ex.Message, "Informar equipe de Integração.");
            }
        }

        /// <summary>
        /// Adds a profile row to ALVOPERFIL unless one already exists for the same idPerfil and
        /// dsServidor. Returns true only when the insert ran and executaSQL reported success. An
        /// existing row, a connection that does not open, or an exception all give false.
        /// </summary>
        public static bool ListaDePerfilalvo(int codigoEmpRastrea, string servidor, int idPerfil, string nomePerfil)
        {
            bool retorno = false;

            try
            {
                BDTransaction _banco = new BDTransaction();
                if (_banco.AbreConexao())
                {
                    _banco.Comando.Parameters.Clear();
                    _banco.Comando.Parameters.AddWithValue("@CdEmpRastrea", codigoEmpRastrea);
                    _banco.Comando.Parameters.AddWithValue("@idPerfil", idPerfil);
                    _banco.Comando.Parameters.AddWithValue("@dsServidor", servidor);

                    // The existence check filters only by idPerfil and dsServidor.
                    SqlDataReader dr = _banco.selectDataReader(@" SELECT * FROM AlvoPerfil (NOLOCK) WHERE idPerfil = @idPerfil AND dsServidor = @dsServidor");
                    if (!dr.HasRows)
                    {
                        // The reader must be closed before the same command runs the INSERT,
                        // because an ADO.NET connection without multiple active result sets cannot
                        // run another command while a reader is open.
                        dr.Close();
                        // The SELECT's parameters are replaced by the full INSERT set, which adds
                        // the profile name and the insertion time.
                        _banco.Comando.Parameters.Clear();
                        _banco.Comando.Parameters.AddWithValue("@CdEmpRastrea", codigoEmpRastrea);
                        _banco.Comando.Parameters.AddWithValue("@idPerfil", idPerfil);
                        _banco.Comando.Parameters.AddWithValue("@dsPerfil", nomePerfil);
                        _banco.Comando.Parameters.AddWithValue("@dsServidor", servidor);
                        // DateTime.Now is the application's local clock, unlike the GetDate()
                        // server time used by the other inserts in this class.
                        _banco.Comando.Parameters.AddWithValue("@dtIncl", DateTime.Now);

                        retorno = _banco.executaSQL(@" Insert Into ALVOPERFIL(CdEmpRastrea,idPErfil, dsPerfil, dsServidor,dtIncl)  values(@CdEmpRastrea,@idPErfil, @dsPerfil, @dsServidor,@dtIncl)", 1);
                    }
                    // Reached on both paths, but it closes the reader only in the row-exists case,
                    // since the insert path already closed it.
                    if (!dr.IsClosed)
                        dr.Close();

                    _banco.FechaConexao();

                }
            }
            catch (Exception ex)
            {
                LogDecorrencias(true, codigoEmpRastrea, "Grava PerfilAlvo", "Ao Gravar", "Erro: " + ex.Message, "Informar equipe Integração.");
            }

            return retorno;
        }

        /// <summary>
        /// Inserts a message type with flSituacao "0". The result tells whether the row was
        /// inserted.
        /// </summary>
        public static bool AtualizaTipoMensagen(int codigoEmpRastrea, string codigo, string tipo, string descricao)
        {
            // The result stays false when the connection does not open.
            bool retorno = false;
            BDTransaction _banco = new BDTransaction();
            if (_banco.AbreConexao())
            {
                _banco.Comando.Parameters.Clear();
                _banco.Comando.Parameters.AddWithValue("@CdEmpRastrea", codigoEmpRastrea);
                _banco.Comando.Parameters.AddWithValue("@idMsg", codigo);
                _banco.Comando.Parameters.AddWithValue("@TpMsg", tipo);
                _banco.Comando.Parameters.AddWithValue("@dsMsgOrig", descricao);
                _banco.Comando.Parameters.AddWithValue("@flSituacao", "0");
                retorno = _banco.executaSQL(@" INSERT INTO TipoMensagem (idMsg,TpMsg,dsMsgOrig,flSituacao,CdEmpRastrea)
                            VALUES(@idMsg,@TpMsg,@dsMsgOrig,@flSituacao,@CdEmpRastrea)", 1);
            }
            // The connection is closed whether or not it opened. No try block is present here, so
            // connection errors reach the caller.
            _banco.FechaConexao();
            return retorno;
        }

        /// <summary>
        /// Stores a received e-mail and links it to client cdCliente. Returns the new EmailRecebido
        /// id, or 0 when the insert yields no reader or no row, the client link fails, or any
        /// exception occurs. For example, if the insert gives id 57 and
        /// SalvaEmailRecebidoCliente(57, cdCliente) fails, 0 is returned while row 57 stays in
        /// EmailRecebido. This id is what SalvaArquivo expects as idEmail.
        /// </summary>
        public static int SalvaEmailRecebido(Maskara.EmailRecebido email, int cdCliente)
        {
            int retorno = 0;
            bool gravou = false;
            // The BDTransaction is created outside the try so that the finally block can close it
            // on every path.
            BDTransaction _banco = new BDTransaction();
            try
            {
                if (_banco.AbreConexao())
                {
                    _banco.Comando.Parameters.Clear();
                    _banco.Comando.Parameters.AddWithValue("@DsDe", email.DsDe);
                    _banco.Comando.Parameters.AddWithValue("@DsPara", email.DsPara);
                    _banco.Comando.Parameters.AddWithValue("@DsCC", email.DsCC);
                    _banco.Comando.Parameters.AddWithValue("@DsCCO", email.DsCCO);
                    _banco.Comando.Parameters.AddWithValue("@DsAssunto", email.DsAssunto);
                    _banco.Comando.Parameters.AddWithValue("@DsCorpo", email.DsCorpo);
                    _banco.Comando.Parameters.AddWithValue("@DtRecebimento", email.DtRecebimento);

                    // The new id is read by SCOPE_IDENTITY in the insert's own command, so an
                    // insert by another session cannot give this e-mail another row's id.
                    SqlDataReader dr = _banco.selectDataReader(@"INSERT INTO EmailRecebido (dsDe,dsPara,dsCC,dsCCO,dsAssunto,dsCorpo,dtRecebimento,dtInclusao,cdOpIncl)
                            VALUES(@DsDe,@DsPara,@DsCC,@DsCCO,@DsAssunto,@DsCorpo,@DtRecebimento,GetDate(),0)
                            SELECT SCOPE_IDENTITY() AS ID");
                    // A null reader from selectDataReader counts as a failed insert.
                    gravou = dr != null;
                    if (!gravou)
                        return retorno;

                    // With no rows the id stays 0 and no client link is attempted.
                    if (dr.HasRows)
                    {
                        dr.Read();
                        // SCOPE_IDENTITY yields a numeric value, which is turned into text and
                        // parsed, so 57 becomes the int 57. An id beyond the int range throws
                        // OverflowException, which the catch turns into 0.
                        retorno = int.Parse(dr["ID"].ToString());
                        // The link is written on its own BDTransaction, opened while this method's
                        // connection and reader are still open.
                        if (!SalvaEmailRecebidoCliente(retorno, cdCliente))
                            retorno = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                retorno = 0;
                LogDecorrencias(true, Funcao.RecuperaCodigoEmpresaRastreamento(""), "Salvar emails processados", "Ao inserir anexo no banco", "Erro: " + ex.Message, "Informar equipe de Integração.");
            }
            finally
            {
                _banco.FechaConexao();
            }
            return retorno;
        }

        /// <summary>
        /// Stores an attachment in Arquivo and links it to e-mail idEmail through SalvaEmailAnexo.
        /// Returns false when the insert yields no reader, the link fails, or an exception is
        /// logged. When the reader has no rows, the result stays true and no link is written.
        /// </summary>
        public static bool SalvaArquivo(Maskara.Arquivo arquivo, int idEmail)
        {
            bool retorno = false;
            BDTransaction _banco = new BDTransaction();
            try
            {
                if (_banco.AbreConexao())
                {
                    _banco.Comando.Parameters.Clear();
                    _banco.Comando.Parameters.AddWithValue("@dsNomeArquivo", arquivo.DsNomeArquivo);
                    _banco.Comando.Parameters.AddWithValue("@dados", arquivo.Dados);

                    // Same SCOPE_IDENTITY read as for e-mails, so the link gets this file's id.
                    SqlDataReader dr = _banco.selectDataReader(@" INSERT INTO Arquivo (dsNomeArquivo,dados,dtInclusao,cdOpIncl)
                                                                    VALUES(@dsNomeArquivo,@dados,GetDate(),0)
                                                                    SELECT SCOPE_IDENTITY() AS ID");
                    // At this point true only means the insert returned a reader; the link step
                    // below can still turn it false.
                    retorno = dr != null;
                    if (!retorno)
                        return retorno;

                    if (dr.HasRows)
                    {
                        dr.Read();
                        // The new file id is parsed from SCOPE_IDENTITY as in SalvaEmailRecebido
                        // and paired with idEmail. An idEmail of 0 returned by a failed
                        // SalvaEmailRecebido is passed on unchanged.
                        if (!SalvaEmailAnexo(idEmail, int.Parse(dr["ID"].ToString())))
                            retorno = false;
                    }
                }
            }
            catch (Exception ex)
            {
                retorno = false;
                LogDecorrencias(true, Funcao.RecuperaCodigoEmpresaRastreamento(""), "Salvar anexos do emails processados", "Ao inserir anexo no banco", "Erro: " + ex.Message, "Informar equipe de Integração.");
            }
            finally
            {
                _banco.FechaConexao();
            }
            return retorno;
        }

        /// <summary>
        /// Writes one EmailAnexo row pairing an e-mail id with a file id, stamped with the server
        /// time from GetDate(). It takes ids produced by the e-mail and file inserts, so it runs
        /// after both. Returns executaSQL's result, or false when the connection does not open or
        /// an exception is logged.
        /// </summary>
        public static bool SalvaEmailAnexo(int IdEmail, int IdArquivo)
        {
            bool retorno = false;
            BDTransaction _banco = new BDTransaction();
            try
            {
                if (_banco.AbreConexao())
                {
                    _banco.Comando.Parameters.Clear();
                    _banco.Comando.Parameters.AddWithValue("@cdEmailRecebido", IdEmail);
                    _banco.Comando.Parameters.AddWithValue("@cdArquivo", IdArquivo);

                    retorno = _banco.executaSQL(@" INSERT INTO EmailAnexo (cdEmailRecebido,cdArquivo,dtInclusao)
                            VALUES(@cdEmailRecebido,@cdArquivo,GetDate())", 1);
                }
            }
            catch (Exception ex)
            {
                retorno = false;
                LogDecorrencias(true, Funcao.RecuperaCodigoEmpresaRastreamento(""), "Relacionar anexos e emails processados", "Ao inserir no banco", "Erro: " + ex.Message, "Informar equipe de Integração.");
            }
            finally
            {
                _banco.FechaConexao();
            }
            return retorno;
        }

        /// <summary>
        /// Writes one EmailRecebidoCliente row tying an e-mail id to a client id. Returns
        /// executaSQL's result, or false when the connection does not open or an exception is
        /// logged. SalvaEmailRecebido treats false here as a failure of the whole save and returns
        /// 0.
        /// </summary>
        public static bool SalvaEmailRecebidoCliente(int idEmail, int idCliente)
        {
            bool retorno = false;
            BDTransaction _banco = new BDTransaction();
            try
            {
                if (_banco.AbreConexao())
                {
                    _banco.Comando.Parameters.Clear();
                    _banco.Comando.Parameters.AddWithValue("@cdEmailRecebido", idEmail);
                    _banco.Comando.Parameters.AddWithValue("@cdCliente", idCliente);

                    retorno = _banco.executaSQL(@" INSERT INTO EmailRecebidoCliente (cdEmailRecebido,cdCliente)
                            VALUES(@cdEmailRecebido,@cdCliente)", 1);
                }
            }
            catch (Exception ex)
            {
                retorno = false;
                LogDecorrencias(true, Funcao.RecuperaCodigoEmpresaRastreamento(""), "Relacionar anexos, emails processados e clientes ", "Ao inserir no banco", "Erro: " + ex.Message, "Informar equipe de Integração.");
            }
            finally
            {
                _banco.FechaConexao();
            }
            return retorno;
        }

        /// <summary>
        /// Stores ultimoRegistro as the client's cdUltimoEmailProcessado value in
        /// ParamIntegracaoClientes. It only updates, so no row is created when the client has no
        /// such parameter row.
        /// </summary>
        public static bool AtualizaUltimoEmailProcessado(int cdCliente, int ultimoRegistro)
        {
            bool retorno = false;
            BDTransaction _banco = new BDTransaction();
            try
            {
                if (_banco.AbreConexao())
                {
                    _banco.Comando.Parameters.Clear();
                    _banco.Comando.Parameters.AddWithValue("@vlParametro", ultimoRegistro);
                    _banco.Comando.Parameters.AddWithValue("@cdCli", cdCliente);

                    retorno = _banco.executaSQL(" UPDATE ParamIntegracaoClientes SET vlParametro = @vlParametro Where cdCli = @cdCli and cdParametro = 'cdUltimoEmailProcessado'", 1);
                }
            }
            catch (Exception ex)
            {
                retorno = false;
                LogDecorrencias(true, Funcao.RecuperaCodigoEmpresaRastreamento(""), "Atualizar registro do último e-mail recebido", "Ao inserir no banco", "Erro: " + ex.Message, "Informar equipe de Integração.");
            }
            finally
            {
                _banco.FechaConexao();
            }
            return retorno;
        }

        /// <summary>
        /// Adds an error row for a client to ERROINTEGRACAOCLI with cdTipo and text dsErro, stamped
        /// with GetDate() and operator 0. Returns executaSQL's result, or false when the connection
        /// does not open or an exception is logged.
        /// </summary>
        public static bool GeraLogSil(int cdCodCli, int cdTipo, string dsErro)
        {
            bool retorno = false;
            BDTransaction _banco = new BDTransaction();
            try
            {
                if (_banco.AbreConexao())
                {
                    _banco.Comando.Parameters.Clear();
                    _banco.Comando.Parameters.AddWithValue("@cdCli", cdCodCli);
                    _banco.Comando.Parameters.AddWithValue("@cdTipo", cdTipo);
                    _banco.Comando.Parameters.AddWithValue("@DSERRO", dsErro);

                    retorno = _banco.executaSQL(@" INSERT INTO ERROINTEGRACAOCLI (cdCli, cdTipo, DSERRO, dtIncl, cdop)
                            VALUES(@cdCli,@cdTipo,@DSERRO,GetDate(),0)", 1);
                }
            }
            catch (Exception ex)
            {
                retorno = false;
                LogDecorrencias(true, Funcao.RecuperaCodigoEmpresaRastreamento(""), "Gerar Erro no Sistema Integrado de Logística", "Ao inserir no banco", "Erro: " + ex.Message, "Informar equipe de Integração.");
            }
            finally
            {
                _banco.FechaConexao();
            }
            return retorno;
        }

        /// <summary>
        /// Sets dsControleViag1 on the Viagem row whose CDVIAG equals cdViag. Like the other
        /// writers here, it returns false on a closed connection or a logged exception.
        /// </summary>
        public static bool AtualizaControleViag1(string valor, int cdViag)
        {
            bool retorno = false;
            BDTransaction _banco = new BDTransaction();
            try
            {
                if (_banco.AbreConexao())
                {
                    _banco.Comando.Parameters.Clear();
                    _banco.Comando.Parameters.AddWithValue("@dsControleViag1", valor);
                    _banco.Comando.Parameters.AddWithValue("@cdViag", cdViag);

                    retorno = _banco.executaSQL("UPDATE Viagem SET dsControleViag1 = @dsControleViag1 Where CDVIAG = @cdViag", 1);
                }
            }
            catch (Exception ex)
            {
                retorno = false;
                LogDecorrencias(true, Funcao.RecuperaCodigoEmpresaRastreamento(""), "Erro Classe Biblioteca - [AtualizaControleViag1]", "Ao atualizar registro no banco", "Erro: " + ex.Message, "Informar equipe de Integração.");
            }
            finally
            {
                _banco.FechaConexao();
            }
            return retorno;
        }

        /// <summary>
        /// Sets dsObs on DocsCliente rows that match both cdViag and nrDoc, so the same document
        /// number under another trip is left unchanged.
        /// </summary>
        public static bool AtualizaObsDocsCliente(string valor, int cdViag, string nrDoc)
        {
            bool retorno = false;
            BDTransaction _banco = new BDTransaction();
            try
            {
                if (_banco.AbreConexao())
                {
                    _banco.Comando.Parameters.Clear();
                    _banco.Comando.Parameters.AddWithValue("@dsObs", valor);
                    _banco.Comando.Parameters.AddWithValue("@cdViag", cdViag);
                    _banco.Comando.Parameters.AddWithValue("@nrDoc", nrDoc);

                    retorno = _banco.executaSQL("UPDATE DocsCliente SET dsObs = @dsObs WHERE CdViag = @cdViag AND nrDoc = @nrDoc", 1);
                }
            }
            catch (Exception ex)
            {
                retorno = false;
                LogDecorrencias(true, Funcao.RecuperaCodigoEmpresaRastreamento(""), "Erro Classe Biblioteca - [AtualizaObsDocsCliente]", "Ao atualizar registro no banco", "Erro: " + ex.Message, "Informar equipe de Integração.");
            }
            finally
            {
                _banco.FechaConexao();
            }
            return retorno;
        }
    }
}
