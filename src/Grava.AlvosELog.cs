/*
 * Writes integration data to SQL Server and keeps execution logs. The data covers embarked targets
 * and their status, a trip's target flag, supervisor hand-off of a monitoring, temperature test
 * readings and service cycles. Every database method follows the same pattern: it builds its own
 * transaction object, goes on only if AbreConexao returns true, clears and fills
 * Comando.Parameters, runs executaSQL or selectDataReader, and closes the connection. Failures are
 * caught and passed to LogDecorrencias, which calls a stored procedure and uses a thread-static
 * flag so that a failing log write cannot recurse. TesteDeTemperatura validates readings and calls
 * DetalheTesteTemperatura, which on error calls SiutacaoTesteTemperatura. LogDeXML and BackupXML
 * write plain text files instead of rows.
 */
using System;
using System.Linq;
using System.Data.SqlClient;
using System.IO;
using System.Web;
using System.Reflection;


namespace ClasseBiblioteca
{
	#region Classe para Gravar dados no MSSQL

	/// <summary>
	/// Classe para Insert de dados
	/// </summary>
	public static partial class Grava
    {
        
		#region Alvo Embarcado
		/// <summary>
		/// Insert na tabela AlvoEmbarcado
		/// </summary>
		/// <param name="psituacaoAlvo"></param>
		/// <param name="pdescricaoErro"></param>
		/// <param name="numeroSequencia"></param>
		/// <param name="pdescricaoOrigem"></param>
		/// <param name="pvalorLatitude"></param>
		/// <param name="pvalorLongitude"></param>
		/// <param name="pnomeRua"></param>
		/// <param name="pnumeroRua"></param>
		/// <param name="pnomeBairro"></param>
		/// <param name="pnumeroCEP"></param>
		/// <param name="pnumeroFone1"></param>
		/// <param name="pnumeroFone2"></param>
		/// <param name="pcodigoCidade"></param>
		/// <param name="pcodigoApoio"></param>
		/// <param name="pnumeroDocumento"></param>
		/// <param name="pcodigoViagem"></param>
		/// <param name="pcodigoTipoAlvo"></param>
		/// <param name="pnomeAlvoAjustado"></param>
		/// <param name="pcodigoEmpRastrea"></param>
		/// <returns></returns>
		public static bool AlvoEmbarcado(int psituacaoAlvo,
			string pdescricaoErro,
			int numeroSequencia,
			string pdescricaoOrigem,
			string pvalorLatitude,
			string pvalorLongitude,
			string pnomeRua,
			string pnumeroRua,
			string pnomeBairro,
			string pnumeroCEP,
			string pnumeroFone1,
			string pnumeroFone2,
			int pcodigoCidade,
			int pcodigoApoio,
			int pnumeroDocumento,
			int pcodigoViagem,
			int pcodigoTipoAlvo,
			string pnomeAlvoAjustado,
			int pcodigoEmpRastrea)
		{

			// Stays false unless executaSQL returns true, so a connection that fails to open and
			// any caught exception both return false.
			bool retorno = false;
			// Declared outside the try so that the finally block can reach it and close the
			// connection on every path.
			BDTransaction transaction = new BDTransaction();
			try
			{
				if (transaction.AbreConexao())
				{
					// Clearing first makes the command carry only the parameters added below.
					transaction.Comando.Parameters.Clear();
					transaction.Comando.Parameters.AddWithValue("@flSituacao", psituacaoAlvo);
					// Both null and an empty string become SQL NULL in dsErro; any other text is
					// stored as given.
					if (!String.IsNullOrEmpty(pdescricaoErro))
					{
						transaction.Comando.Parameters.AddWithValue("@dsErro", pdescricaoErro);
					}
					else
					{
						transaction.Comando.Parameters.AddWithValue("@dsErro", DBNull.Value);
					}
					// The sequence number is stored as given, with no range check.
					transaction.Comando.Parameters.AddWithValue("@nrSeq", numeroSequencia);
					transaction.Comando.Parameters.AddWithValue("@flOrigem", pdescricaoOrigem);
					// Convert.ToDecimal parses with the current culture, so the decimal separator
					// must match it. A null string gives 0, and text that is not a number throws
					// FormatException, which the catch below handles, so the method returns false.
					transaction.Comando.Parameters.AddWithValue("@vlLat", Convert.ToDecimal(pvalorLatitude));
					transaction.Comando.Parameters.AddWithValue("@vlLong", Convert.ToDecimal(pvalorLongitude));
					transaction.Comando.Parameters.AddWithValue("@dsRua", pnomeRua);
					transaction.Comando.Parameters.AddWithValue("@nrRua", pnumeroRua);
					transaction.Comando.Parameters.AddWithValue("@dsBairro", pnomeBairro);
					transaction.Comando.Parameters.AddWithValue("@nrCEP", pnumeroCEP);
					transaction.Comando.Parameters.AddWithValue("@nrFone1", pnumeroFone1);
					transaction.Comando.Parameters.AddWithValue("@nrFone2", pnumeroFone2);
					transaction.Comando.Parameters.AddWithValue("@dtIncl", DateTime.Now);
					transaction.Comando.Parameters.AddWithValue("@cdOp", Maskara.TipoUsuario.Sistema);
					transaction.Comando.Parameters.AddWithValue("@cdCid", pcodigoCidade);
					// Codes of zero or less are stored as NULL. For example, 0 or -1 becomes NULL
					// and 15 stays 15. The same rule applies to document and target type below.
					if (pcodigoApoio > 0)
					{
						transaction.Comando.Parameters.AddWithValue("@cdApoio", pcodigoApoio);
					}
					else
					{
						transaction.Comando.Parameters.AddWithValue("@cdApoio", DBNull.Value);
					}
					if (pnumeroDocumento > 0)
					{
						transaction.Comando.Parameters.AddWithValue("@cdDoc", pnumeroDocumento);
					}
					else
					{
						transaction.Comando.Parameters.AddWithValue("@cdDoc", DBNull.Value);
					}
					// The trip code is always sent as given, with no NULL substitution even for 0.
					transaction.Comando.Parameters.AddWithValue("@cdViag", pcodigoViagem);
					if (pcodigoTipoAlvo > 0)
					{
						transaction.Comando.Parameters.AddWithValue("@cdTpAlvo", pcodigoTipoAlvo);
					}
					else
					{
						transaction.Comando.Parameters.AddWithValue("@cdTpAlvo", DBNull.Value);
					}
					transaction.Comando.Parameters.AddWithValue("@dsNome", pnomeAlvoAjustado);
					#region SQL String
					// The insert's success decides the return value; dtIncl is filled by the
					// server's getdate() in the SQL text itself.
					retorno = transaction.executaSQL(@" insert into  AlvoEmbarcado (flSituacao, dsErro, nrSeq, flOrigem, vlLat, vlLong, 
									dsRua, nrRua, dsBairro, nrCEP, nrFone1, nrFone2, dtIncl, CdOp, 
									CdCid, cdApoio, cdDoc, cdViag, cdTpAlvo, dsNome)
									values (@flSituacao, @dsErro, @nrSeq, @flOrigem, @vlLat, @vlLong, 
										@dsRua, @nrRua, @dsBairro, @nrCEP, @nrFone1, @nrFone2, getdate(), @CdOp, 
										@CdCid, @cdApoio, @cdDoc, @cdViag, @cdTpAlvo, @dsNome)", 1);
					#endregion
				}
			}
			catch (Exception e)
			{
				// Exceptions whose message contains "duplicate key" are dropped without a log
				// entry, so inserting a row that already exists returns false quietly. The search
				// is case-sensitive.
				if (e.Message.IndexOf("duplicate key") == -1)
				{
					Grava.LogDecorrencias(true, pcodigoEmpRastrea,
								"Grava Alvo Embarcado", "Ao Gravar Alvo Embarcado",
								"Erro: " + e.Message, "Informar equipe Integração.");
				}
			}
			finally
			{
				// The connection is given back here, also when a coordinate that is not a number
				// throws after the connection opened.
				transaction.FechaConexao();
			}
			// True only when the insert was executed successfully.
			return retorno;
		}
		#endregion

		#region Rotinas de Log de Execução

		/// <summary>
		/// Escrita no arquivo de texto
		/// </summary>
		/// <param name="localEArquivo"></param>
		/// <param name="msgGravacao"></param>
		/// <param name="append"></param>
		private static void ArquivoDeTexto(string localEArquivo, string msgGravacao, bool append)
		{
			// Every failure (missing folder, locked file, access denied) is swallowed, so writing
			// a log file never throws to the caller.
			try
			{
				// With append true the entry is added to the end of an existing file; with false
				// any existing file is overwritten.
				StreamWriter sw = new StreamWriter(localEArquivo, append);

				// Each entry is a separator line, then the local time as dd/MM/yyyy HH:mm:ss in
				// brackets, then the message.
				sw.WriteLine("*****************************************************");
				sw.WriteLine("[" + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + "]");
				sw.WriteLine(msgGravacao);
				// Disposing flushes the buffered lines to disk and releases the file.
				sw.Dispose();
			}
			catch (Exception)
			{
			}
		}
		/// <summary>
		/// True on a thread while LogDecorrencias writes there, so a failure of the log write
		/// (its own catch, or executaSQL logging a failed insert) does not call it again.
		/// </summary>
		[ThreadStatic]
		private static bool gravandoLog;
		/// <summary>
		/// Log para controle de erros
		/// </summary>
		/// <param name="pgravaLog"></param>
		/// <param name="pcodigoEmpRastreamento"></param>
		/// <param name="pNomeRotina"></param>
		/// <param name="pDescricaoRegra"></param>
		/// <param name="pDescricaoOcorrencia"></param>
		/// <param name="pDescricaoAcao"></param>
		public static void LogDecorrencias(bool pgravaLog,
												int pcodigoEmpRastreamento,
												string pNomeRotina,
												string pDescricaoRegra,
												string pDescricaoOcorrencia,
												string pDescricaoAcao)
		{
			// When pgravaLog is false, nothing is written. A call made while this thread is
			// already writing the log writes nothing either, so a log that cannot be written
			// (database unreachable, insert refused) ends instead of calling itself endlessly.
			if (pgravaLog && !gravandoLog)
			{
				// Set before any database work, so every nested call on this thread, including
				// those from executaSQL or the catch below, returns at once.
				gravandoLog = true;
				try
				{
					// Each log entry gets its own transaction, independent of the caller's
					// connection, which may be the one that failed.
					BDTransaction transaction = new BDTransaction();
					if (transaction.AbreConexao())
					{
						// The process recorded is the file name of the entry assembly, for example
						// "Servico.exe", and empty in a hosted process, which has no entry assembly.
						string myAppName = Path.GetFileName(Assembly.GetEntryAssembly()?.GetName().CodeBase ?? "");
						// The six parameters feed the stored procedure positionally in the EXEC
						// text, so their order there must match the procedure's parameter order.
						transaction.Comando.Parameters.AddWithValue("@pcdEmpRastrea", pcodigoEmpRastreamento);
						transaction.Comando.Parameters.AddWithValue("@pdsRotina", pNomeRotina);
						transaction.Comando.Parameters.AddWithValue("@pdsRegra", pDescricaoRegra);
						transaction.Comando.Parameters.AddWithValue("@pdsExcecao", pDescricaoOcorrencia);
						transaction.Comando.Parameters.AddWithValue("@pdsAcao", pDescricaoAcao);
						transaction.Comando.Parameters.AddWithValue("@dsProcesso", myAppName);
						// The result is ignored; a refused insert leaves no trace except what
						// executaSQL itself does.
						transaction.executaSQL(@" EXEC INTEGRASPINSERELOGINTEGRACAO @pcdEmpRastrea, @pdsRotina, @pdsRegra, @pdsExcecao, @pdsAcao,@dsProcesso", 1);
						transaction.FechaConexao();
					}
				}
				catch (Exception e)
				{
					// Still inside the write, so this call returns at once.
					Grava.LogDecorrencias(true, pcodigoEmpRastreamento,
						"Grava Log de Ocorrências", "Ao Gravar log",
						"Erro: " + e.Message, "Informar equipe Integração.");
				}
				finally
				{
					// Reset in finally so that an exception does not leave this thread unable to
					// write any later log.
					gravandoLog = false;
				}
			}
		}
		/// <summary>
		/// Grava log de transicao XML
		/// </summary>
		/// <param name="nomeAplicacao"></param>
		/// <param name="msgGravacao"></param>
		/// <param name="path"></param>
		public static void LogDeXML(string nomeAplicacao, string msgGravacao, string path)
		{
			// Only the empty string is rejected here; a null name or message passes. A null path
			// throws NullReferenceException when its last character is read below.
			if (nomeAplicacao == string.Empty)
				throw new System.ArgumentNullException("nomeAplicacao");
			if (msgGravacao == string.Empty)
				throw new System.ArgumentNullException("msgGravacao");
			if (path == string.Empty)
				throw new System.ArgumentNullException("path");

			// Decides between appending to today's file and creating a new one through
			// ArquivoDeTexto's append flag.
			bool arquivoExistente = false;
			// One file per application per day: the name, an underscore, today's date as yyyyMMdd
			// and ".log".
			string nomeArquivo = nomeAplicacao + "_" + DateTime.Now.ToString("yyyyMMdd") + ".log";
			// Se não existir a barra inicial do caminho na variavel path, concatena
			if (path[path.Length - 1] != '\\') path = path + "\\";
			// Confere a existencia da pasta do arquivo
			if (!Directory.Exists(path))
			{
				// Cria pasta para arquivo
				Directory.CreateDirectory(path);
			}
			// Confere a existencia do arquivo.
			arquivoExistente = File.Exists(path + nomeArquivo);
			// Grava XML no arquivo de log
			ArquivoDeTexto(path + nomeArquivo, msgGravacao, arquivoExistente);
		}
		/// <summary>
		/// Gera Backup do XML de Mensagens Recebida do .NSX
		/// </summary>
		/// <param name="pCaminho"></param>
		/// <param name="pXml"></param>
		public static void BackupXML(string pCaminho, string pXml)
		{
			// Failures are swallowed, so a bad path or a locked file leaves no backup and no
			// error.
			try
			{
				// This constructor overwrites any existing file at the path rather than appending.
				StreamWriter sw = new StreamWriter(pCaminho);

				// WriteLine adds a line break after the XML text.
				sw.WriteLine(pXml);
				sw.Dispose();
			}
			catch (Exception)
			{
			}
		}
		#endregion

		/// <summary>
        /// Atualiza nivel de alerta da monitoracao
        /// </summary>
        /// <param name="pcodigoMonitoracao"></param>
        /// <returns></returns>
        private static bool AtualizaNivelAlertaDaMonitoraco(int pcodigoMonitoracao)
        {
            // Mirrors the loop flag, so it is true only after a successful call.
            bool retorno = false;
            bool pz_spAjustaNivelAlertaMonitoracao = false; 
            try
            {
               
                BDTransaction transaction = new BDTransaction();

                if (transaction.AbreConexao())
                {
                    // Repeats the procedure call on the same connection until executaSQL returns
                    // true. It leaves the loop only on a true result or on an exception, which
                    // goes to the catch.
                    while( pz_spAjustaNivelAlertaMonitoracao == false )
                    { 
                        // Cleared on each pass so that every attempt carries exactly one
                        // @codigoMonitoracao.
                        transaction.Comando.Parameters.Clear();
                        transaction.Comando.Parameters.AddWithValue("@codigoMonitoracao", pcodigoMonitoracao);
                        pz_spAjustaNivelAlertaMonitoracao = retorno = transaction.executaSQL(" exec spAjustaNivelAlertaMonitoracao @codigoMonitoracao", 1);
                    }

                    // Reached only after a successful call; an exception skips it.
                    transaction.FechaConexao();
                }
            }
            catch (Exception e)
            {
                // The company code for the log comes from RecuperaCodigoEmpresaRastreamento called
                // with an empty string.
                Grava.LogDecorrencias(true, Funcao.RecuperaCodigoEmpresaRastreamento(""),
                        "Atualiza Nivel de Alerta da Monitoração", "Ao Atualizar",
                        "Erro: " + e.Message, "Informar equipe Integração.");

            }
            // False when the connection did not open or an exception was caught.
            return retorno;
        }
        /// <summary>
        /// Envia Monitoração para supervisor
        /// </summary>
        /// <param name="pcodigoMonitoracao"></param>
        /// <param name="pcodigoViagem"></param>
        /// <param name="pcodigoMotivo"></param>
        /// <param name="pSituacaoSuper"></param>
        /// <param name="pcodigoRastreador"></param>
        /// <param name="pdescricaoMotivo"></param>
        /// <returns></returns>
        private static bool MonitoracaoParaSupervisor(int pcodigoMonitoracao, int pcodigoViagem, int pcodigoMotivo, int pSituacaoSuper, string pcodigoRastreador, string pdescricaoMotivo)
        {
            // Set to true only when the monitoring update succeeds; every early exit leaves it
            // false.
            bool retorno = false;
            // Becomes false only in the Sinistro check below, which stops the hand-off.
            bool enviarMonitoracao = true;
            int codigoCliente = -1;
            // A value of -1 means the supervisor state has not been read yet; the check further
            // down reads it from monitoracao.
            int situacaoMonitoracao = -1;
            // The target state for the monitoring; it is never changed in this method and is
            // written both to monitoracao and to the history row.
            int tipoTratamento = Maskara.TipoDeTratamentoSupervisor.TratamentoPeloSupervisor;
            // The history row is written with priority -1.
            int prioridade = -1;
            // It is 1 and not changed here, so the switch below yields "SUPERVISOR".
            int tratamentoParaDescricao = 1;
            string descricaoSupervisor = string.Empty;

            // Codes of zero or less skip all work and return false.
            if (pcodigoMonitoracao > 0)
            {
                try
                {
                    ClasseBiblioteca.BDTransaction transaction = new BDTransaction();
                    if (transaction.AbreConexao())
                    {
                        #region Confere se situação da monitoração já existe no Histórico do Supervisor
                        // First check: a history row already exists for this monitoring, motive,
                        // situation and system operator. If so, nothing more is done, so repeated
                        // calls with the same arguments do not hand off twice.
                        transaction.Comando.Parameters.Clear();
                        transaction.Comando.Parameters.AddWithValue("@cdMonit", pcodigoMonitoracao);
                        transaction.Comando.Parameters.AddWithValue("@flMotivoSuper", pcodigoMotivo);
                        transaction.Comando.Parameters.AddWithValue("@flSituacao", pSituacaoSuper);
                        transaction.Comando.Parameters.AddWithValue("@cdOp", Maskara.TipoUsuario.Sistema);
                        SqlDataReader dr = transaction.selectDataReader(@" select cdMonit from MONITHISTSUPER (nolock) 
																		where cdMonit       = @cdMonit
																		   and flMotivoSuper = @flMotivoSuper
																		   and flSituacao    = @flSituacao
																		   and cdOpIncl      = @cdOp");
                        // Everything below runs only when no matching history row was found.
                        if (!dr.HasRows)
                        {
                            // Closed before the command runs the next query on the same
                            // connection.
                            dr.Close();
                            #region Busca codigo de tratamento atual da monitoração
                            transaction.Comando.Parameters.Clear();
                            transaction.Comando.Parameters.AddWithValue("@cdMonit", pcodigoMonitoracao);
                            // Reads the current supervisor state of the monitoring.
                            dr = transaction.selectDataReader(@"select flsupervisor from monitoracao (nolock) where cdmonit = @cdMonit");
                            if (dr.HasRows)
                            {
                                if (dr.Read())
                                {
                                    // The value goes through ToString, so a NULL column gives an
                                    // empty string and Convert.ToInt32 throws FormatException,
                                    // which the catch logs.
                                    int situacaoSuper = Convert.ToInt32(dr["flsupervisor"].ToString());

                                    // The hand-off is suppressed only when the monitoring is
                                    // already in the Sinistro state and
                                    // Maskara.TipoUsuario.Sistema equals 0.
                                    if (situacaoSuper == Maskara.TipoDeTratamentoSupervisor.Sinistro && Maskara.TipoUsuario.Sistema == 0)
                                        enviarMonitoracao = false;
                                }
                            }
                            // Closes the reader before the command is reused.
                            dr.Close();
                            #endregion
                            if (enviarMonitoracao)
                            {
                                #region Ajusta descrição para históricos de tratamentos
                                string pDescricaoHistorico = string.Empty;
                                // Picks the word placed at the end of the checkpoint text.
                                switch (tratamentoParaDescricao)
                                {
                                    case 1:
                                        pDescricaoHistorico = "SUPERVISOR";
                                        break;
                                    case 2:
                                        pDescricaoHistorico = "SUPERVISOR(GRS)";
                                        break;
                                    default:
                                        pDescricaoHistorico = "SINISTRO";
                                        break;
                                }
                                #endregion
                                // The client comes from the trip when a trip code above 0 is
                                // given; otherwise it comes from the monitoring.
                                if (pcodigoViagem > 0)
                                    codigoCliente = Consulta.ClienteDaViagem(pcodigoViagem);
                                else
                                    codigoCliente = Consulta.ClienteDaMonitoracao(pcodigoMonitoracao);
                                // A client code of zero or less stops the hand-off and returns
                                // false.
                                if (codigoCliente > 0)
                                {
                                    // The hand-off goes on only when
                                    // Consulta.ClientePermiteEnvioSuper returns true for this
                                    // client.
                                    if (Consulta.ClientePermiteEnvioSuper(codigoCliente))
                                    {
                                        // situacaoMonitoracao is still -1 at this point, so the
                                        // supervisor state is read again from monitoracao.
                                        if (situacaoMonitoracao < 0)
                                        {
                                            #region Confere flsupervisor monitoração
                                            transaction.Comando.Parameters.Clear();
                                            transaction.Comando.Parameters.AddWithValue("@cdMonit", pcodigoMonitoracao);

                                            // A missing row leaves situacaoMonitoracao at -1.
                                            dr = transaction.selectDataReader(@"select flsupervisor from monitoracao (nolock) where cdmonit = @cdMonit");
                                            if (dr.HasRows)
                                            {
                                                if (dr.Read())
                                                    situacaoMonitoracao = Convert.ToInt32(dr["flsupervisor"].ToString());
                                            }
                                            dr.Close();
                                            #endregion
                                        }
                                        // The id for the new history row is fetched before the
                                        // update; an id of zero or less stops everything after
                                        // this.
                                        int idHistoricoMonitoracao = Funcao.BuscaID("CDMONITHISTSUPER");
                                        if (idHistoricoMonitoracao > 0)
                                        {
                                            // Updates only when the monitoring is not in the GRS
                                            // state and is not already in the target state. For
                                            // example, a monitoring already at
                                            // TratamentoPeloSupervisor is left alone and false is
                                            // returned.
                                            if (situacaoMonitoracao != Maskara.TipoDeTratamentoSupervisor.TratamentoPeloGRS && tipoTratamento != situacaoMonitoracao)
                                            {
                                                #region Atualiza Monitoração
                                                transaction.Comando.Parameters.Clear();
                                                transaction.Comando.Parameters.AddWithValue("@cdMonit", pcodigoMonitoracao);
                                                transaction.Comando.Parameters.AddWithValue("@flsupervisor", tipoTratamento);
                                                #region SQL String
                                                // Only a successful update sets the return value,
                                                // records the checkpoint and inserts the history
                                                // row.
                                                if (transaction.executaSQL(@" Update monitoracao set flsupervisor = @flsupervisor where cdMonit = @cdMonit", 1))
                                                {
                                                    // For monitoring 123 on trip 45 the text is
                                                    // "Monitoracao :123 - Viagem :45 Enviado ao
                                                    // SUPERVISOR".
                                                    descricaoSupervisor = "Monitoracao :" + pcodigoMonitoracao.ToString() + " - Viagem :" + pcodigoViagem.ToString() + " Enviado ao " + pDescricaoHistorico;
                                                    retorno = true;
                                                    // The checkpoint is written before the history row,
                                                    // and its result is not checked.
                                                    CheckPoint(pcodigoMonitoracao, descricaoSupervisor);
                                            #endregion
                                                    #endregion
                                                    #region Insere Histórico de Alteração do Supervisor
                                                    // The return value is already true here; the result
                                                    // of the history insert does not change it.
                                                    transaction.Comando.Parameters.Clear();
                                                    transaction.Comando.Parameters.AddWithValue("@numHistSuper", idHistoricoMonitoracao);
                                                    transaction.Comando.Parameters.AddWithValue("@cdMonit", pcodigoMonitoracao);
                                                    transaction.Comando.Parameters.AddWithValue("@pDsMotivoSupervisor", pdescricaoMotivo);
                                                    transaction.Comando.Parameters.AddWithValue("@flPrioridade", prioridade);
                                                    // The situation of the new history row is sent as
                                                    // the string "0".
                                                    transaction.Comando.Parameters.AddWithValue("@flSituacao", "0");
                                                    transaction.Comando.Parameters.AddWithValue("@cdOp", Maskara.TipoUsuario.Sistema);
                                                    transaction.Comando.Parameters.AddWithValue("@flMotivoSuper", pcodigoMotivo);
                                                    transaction.Comando.Parameters.AddWithValue("@flSupervisor", tipoTratamento);
                                                    transaction.executaSQL(@" Insert Into MonitHistSuper(cdmonitHistSuper, cdMonit, dsMotivoSupervisor,
																			flPrioridade, flSituacao, dtIncl, cdOpIncl, flMotivoSuper, flSupervisor)
																			values (@numHistSuper,@cdMonit, @pDsMotivoSupervisor, @flPrioridade, @flSituacao, GetDate(), @cdOp,
																			@flMotivoSuper, @flSupervisor)", 1);
                                                    #endregion
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // Closes the last reader opened. When the first query found rows, this is
                        // the only close that reader gets.
                        dr.Close();
                        // Skipped when an exception occurs, because it sits inside the try.
                        transaction.FechaConexao();
                    }
                }
                catch (Exception e)
                {
                    // The failure is logged under the company code returned by
                    // RecuperaCodigoEmpresaRastreamento with an empty string.
                    Grava.LogDecorrencias(true, Funcao.RecuperaCodigoEmpresaRastreamento(""),
                        "Envia monitoração para Supervisor", "Ao realiar envio",
                        "Erro: " + e.Message, "Informar equipe Integração.");
                }
            }
            // True only when the monitoring update succeeded.
            return retorno;
        }
		#region Alvo Embarcado

		/// <summary>
		///  Atualiza situação do alvo
		/// </summary>
		/// <param name="pcodigoEmpRastrea"></param>
		/// <param name="pcodigoViagem"></param>
		/// <param name="psituacaoAlvo"></param>
		/// <param name="pnomeAlvo"></param>
		/// <param name="ptipoAtualizacao"></param>
		/// <returns></returns>
		public static bool AtualizaSituacaoDoAlvo(int pcodigoEmpRastrea, int pcodigoViagem, int psituacaoAlvo, string pnomeAlvo, string ptipoAtualizacao)
		{
			// Stays false when the update type matches neither branch below.
			bool retorno = false;
			try
			{
				BDTransaction transaction = new BDTransaction();
				if (transaction.AbreConexao())
				{
					transaction.Comando.Parameters.Clear();
					// Both values are sent as strings, and the server converts them for the
					// comparison and the assignment.
					transaction.Comando.Parameters.AddWithValue("@cdViag", pcodigoViagem.ToString());
					transaction.Comando.Parameters.AddWithValue("@flsituacao", psituacaoAlvo.ToString());
					// Individual updates only the target with this name on the trip, and only when
					// the company code is 37206; any other company code runs nothing and returns
					// false.
					if (ptipoAtualizacao == Maskara.TiposRegistro.Individual)
					{
						transaction.Comando.Parameters.AddWithValue("@dsNome", pnomeAlvo);
						if (pcodigoEmpRastrea == 37206)
						{
							retorno = transaction.executaSQL(@" UPDATE alvoembarcado SET flsituacao = @flsituacao 
											 WHERE cdViag = @cdViag and dsNome = @dsNome", 1);
						}
					}
					if (ptipoAtualizacao == Maskara.TiposRegistro.Todos)
						retorno = transaction.executaSQL(@" UPDATE alvoembarcado SET flsituacao = @flsituacao 
											 WHERE cdViag = @cdViag", 1);

					// Skipped when an exception occurs, because it sits inside the try.
					transaction.FechaConexao();
				}
			}
			catch (Exception e)
			{
				// The failure is logged under the company code returned by
				// RecuperaCodigoEmpresaRastreamento with an empty string, not the
				// pcodigoEmpRastrea argument.
				Grava.LogDecorrencias(true, Funcao.RecuperaCodigoEmpresaRastreamento(""),
						"Atualiza Situacao do Alvos", "Ao atualizar situação dos alvos",
						"Erro: " + e.Message, "Informar equipe Integração.");
			}
			return retorno;
		}
		/// <summary>
		///  Atualiza situação do alvo na viagem
		/// </summary>
		/// <param name="pcodigoViagem"></param>
		/// <param name="psituacaoAlvoNaViagem"></param>
		/// <returns></returns>
		public static bool AtualizaSituacaoDoAlvoNaViagem(int pcodigoViagem, int psituacaoAlvoNaViagem)
		{
			// False when the connection does not open or the update throws.
			bool retorno = false;
			try
			{
				BDTransaction transaction = new BDTransaction();

				if (transaction.AbreConexao())
				{
					transaction.Comando.Parameters.Clear();
					transaction.Comando.Parameters.AddWithValue("@cdViag", pcodigoViagem);
					// A situation of 0 clears the trip's flAlvos to NULL; any other value,
					// including a negative one, is stored as given.
					if (psituacaoAlvoNaViagem == 0)
						transaction.Comando.Parameters.AddWithValue("@flAlvos", System.DBNull.Value);
					else
						transaction.Comando.Parameters.AddWithValue("@flAlvos", psituacaoAlvoNaViagem);
					// Changes only the row of this trip.
					retorno = transaction.executaSQL(@" UPDATE viagem SET flAlvos = @flAlvos 
											 WHERE cdViag = @cdViag", 1);

					transaction.FechaConexao();
				}
			}
			catch (Exception e)
			{
				// The failure is always logged under the fixed company code 37206.
				Grava.LogDecorrencias(true, 37206,
							"Atualiza Situacao do Alvos", "Ao atualizar situação dos alvos",
							"Erro: " + e.Message, "Informar equipe Integração.");
			}
			return retorno;
		}
		#endregion

		#region TESTE DE TEMPERATURA
		/// <summary>
		/// Grava Detalhes do Teste de Temperatura
		/// </summary>
		/// <param name="pcodigoEmpRastrea"></param>
		/// <param name="pcodigoTesteTemperatura"></param>
		/// <param name="pdataTemperatura"></param>
		/// <param name="pvalorTemperatura1"></param>
		/// <param name="gravaTemperatura1"></param>
		/// <param name="pvalorTemperatura2"></param>
		/// <param name="gravaTemperatura2"></param>
		/// <param name="pvalorTemperatura3"></param>
		/// <param name="gravaTemperatura3"></param>
		/// <param name="pvalorTemperatura4"></param>
		/// <param name="gravaTemperatura4"></param>
		/// <param name="pvalorTemperatura5"></param>
		/// <param name="gravaTemperatura5"></param>
		/// <param name="pvalorTemperatura6"></param>
		/// <param name="gravaTemperatura6"></param>
		/// <returns></returns>
		private static bool DetalheTesteTemperatura(int pcodigoEmpRastrea,
					int pcodigoTesteTemperatura,
					DateTime pdataTemperatura,
					double pvalorTemperatura1,
					bool gravaTemperatura1,
					double pvalorTemperatura2,
					bool gravaTemperatura2,
					double pvalorTemperatura3,
					bool gravaTemperatura3,
					double pvalorTemperatura4,
					bool gravaTemperatura4,
					double pvalorTemperatura5,
					bool gravaTemperatura5,
					double pvalorTemperatura6,
					bool gravaTemperatura6)
		{
			// Returns the insert's result; false on any caught exception.
			bool retorno = false;
			try
			{
				BDTransaction transaction = new BDTransaction();
				if (transaction.AbreConexao())
				{
					// The test code and reading time come from the caller; TesteDeTemperatura
					// passes the code from VeiculoEmTesteDeTemperatura.
					transaction.Comando.Parameters.Clear();
					transaction.Comando.Parameters.AddWithValue("@cdTesteTemp", pcodigoTesteTemperatura);
					transaction.Comando.Parameters.AddWithValue("@dtTemp", pdataTemperatura);
					// Each reading is written only when its flag is true, otherwise NULL. For
					// example, flags true, false and so on give vlTemp1 the value and vlTemp2
					// NULL.
					if (gravaTemperatura1) transaction.Comando.Parameters.AddWithValue("@vlTemp1", pvalorTemperatura1);
					else transaction.Comando.Parameters.AddWithValue("@vlTemp1", DBNull.Value);
					if (gravaTemperatura2) transaction.Comando.Parameters.AddWithValue("@vlTemp2", pvalorTemperatura2);
					else transaction.Comando.Parameters.AddWithValue("@vlTemp2", DBNull.Value);
					if (gravaTemperatura3) transaction.Comando.Parameters.AddWithValue("@vlTemp3", pvalorTemperatura3);
					else transaction.Comando.Parameters.AddWithValue("@vlTemp3", DBNull.Value);
					if (gravaTemperatura4) transaction.Comando.Parameters.AddWithValue("@vlTemp4", pvalorTemperatura4);
					else transaction.Comando.Parameters.AddWithValue("@vlTemp4", DBNull.Value);
					if (gravaTemperatura5) transaction.Comando.Parameters.AddWithValue("@vlTemp5", pvalorTemperatura5);
					else transaction.Comando.Parameters.AddWithValue("@vlTemp5", DBNull.Value);
					if (gravaTemperatura6) transaction.Comando.Parameters.AddWithValue("@vlTemp6", pvalorTemperatura6);
					else transaction.Comando.Parameters.AddWithValue("@vlTemp6", DBNull.Value);
					// The inclusion time comes from the local clock of this process, not from the
					// database server.
					transaction.Comando.Parameters.AddWithValue("@dtIncl", DateTime.Now);
					retorno = transaction.executaSQL(@" INSERT into SilTesteTempDetalhes(cdTesteTemp, dtTemp, vlTemp1, vlTemp2, vlTemp3, vlTemp4, vlTemp5, vlTemp6, dtIncl)
									  	values(@cdTesteTemp,@dtTemp,@vlTemp1,@vlTemp2,@vlTemp3,@vlTemp4,@vlTemp5,@vlTemp6,@dtIncl)", 1);
					transaction.FechaConexao();
				}
			}
			catch (Exception e)
			{
				// After logging, the test header is marked with the error state, so a failed
				// detail insert also flags the whole test.
				Grava.LogDecorrencias(true, pcodigoEmpRastrea,
						"Grava Detalha do Teste de Temperatura", "Erro ocorrido ao efetuar INSERT na tabela SilTesteTempDetalhes. Parametros: " +
							"cdRetorno => " + pcodigoTesteTemperatura.ToString() + "  " +
							"dtTemp => '" + pdataTemperatura.ToString() + "'", "Erro: " + e.Message, "Informar equipe Integração.");
				// Atualiza Teste Temperatura com ERRO
				Grava.SiutacaoTesteTemperatura(pcodigoTesteTemperatura);

			}
			// False also when the error path above ran.
			return retorno;
		}
		/// <summary>
		/// Atualiza Situacao do Teste de Temperatura
		/// </summary>
		/// <param name="pcodigoRetornoTesteTemperatura"></param>
		/// <returns></returns>
		private static bool SiutacaoTesteTemperatura(int pcodigoRetornoTesteTemperatura)
		{
			bool retorno = false;
			// Created outside the try, like the other transactions, and used only inside it.
			BDTransaction transaction = new BDTransaction();
			try
			{
				if (transaction.AbreConexao())
				{
					transaction.Comando.Parameters.Clear();
					transaction.Comando.Parameters.AddWithValue("@cdTesteTemp", pcodigoRetornoTesteTemperatura);
					// Always writes the Erro situation; this method sets no other state.
					transaction.Comando.Parameters.AddWithValue("@flSituacao", Maskara.TipoSituacaoTesteTemperatura.Erro);
					retorno = transaction.executaSQL(@" UPDATE SilTesteTemp SET flSituacao = @flSituacao WHERE cdTesteTemp = @cdTesteTemp", 1);
				}
			}
			catch (Exception e)
			{
				// The failure is logged under Funcao.codigoEmpRastreamento, since no company code
				// is passed in.
				Grava.LogDecorrencias(true, Funcao.codigoEmpRastreamento,
							"Atualiza teste de temperatura", "Ao atualizar teste da Temperatura",
							"Erro: " + e.Message, "Informar equipe Integração.");
			}
			return retorno;
		}
		/// <summary>
		/// Grava Teste de Temperatura
		/// </summary>
		/// <param name="pcodigoEmpRastrea"></param>
		/// <param name="pcodigoRastreador"></param>
		/// <param name="ptemperatura1"></param>
		/// <param name="ptemperatura2"></param>
		/// <param name="ptemperatura3"></param>
		/// <param name="ptemperatura4"></param>
		/// <param name="ptemperatura5"></param>
		/// <param name="ptemperatura6"></param>
		/// <param name="pdataTemperatura"></param>
		/// <returns></returns>
		public static bool TesteDeTemperatura(int pcodigoEmpRastrea,
					string pcodigoRastreador,
					double ptemperatura1,
					double ptemperatura2,
					double ptemperatura3,
					double ptemperatura4,
					double ptemperatura5,
					double ptemperatura6,
					DateTime pdataTemperatura)
		{
			// True only when a detail row was inserted.
			bool retorno = false;
			// The validity flags start false; for a company code that matches no branch below, all
			// stay false and nothing is written.
			bool gTemp1 = false;
			bool gTemp2 = false;
			bool gTemp3 = false;
			bool gTemp4 = false;
			bool gTemp5 = false;
			bool gTemp6 = false;

			try
			{
				// Only the client code is used from the monitoring data.
				Consulta.dadosDaMonitoracao dados = Consulta.Monitoracao(pcodigoEmpRastrea, pcodigoRastreador);
				// Item1 is the client's minimum temperature and Item2 the maximum.
				Tuple<int, int> iTemp = BuscaTempMaxMinCliente(dados.codigoCliente);
				// Client limits used by every TemperaturaEValida call below.
				int minimoTemperatura = iTemp.Item1;
				int maximoTemperatura = iTemp.Item2;

				// Here the readings are validated after division by 1000. Convert.ToInt32 rounds
				// to the nearest integer, halves to even, then integer division truncates toward
				// zero: 5400.0 gives 5, and -2600.0 gives -2. The stored values keep their
				// original scale.
				if (pcodigoEmpRastrea == 164048)
				{
					gTemp1 = Funcao.TemperaturaEValida(pcodigoEmpRastrea, Convert.ToInt32(ptemperatura1) / 1000, minimoTemperatura, maximoTemperatura);
					gTemp2 = Funcao.TemperaturaEValida(pcodigoEmpRastrea, Convert.ToInt32(ptemperatura2) / 1000, minimoTemperatura, maximoTemperatura);
					gTemp3 = Funcao.TemperaturaEValida(pcodigoEmpRastrea, Convert.ToInt32(ptemperatura3) / 1000, minimoTemperatura, maximoTemperatura);
					gTemp4 = Funcao.TemperaturaEValida(pcodigoEmpRastrea, Convert.ToInt32(ptemperatura4) / 1000, minimoTemperatura, maximoTemperatura);
					gTemp5 = Funcao.TemperaturaEValida(pcodigoEmpRastrea, Convert.ToInt32(ptemperatura5) / 1000, minimoTemperatura, maximoTemperatura);
					gTemp6 = Funcao.TemperaturaEValida(pcodigoEmpRastrea, Convert.ToInt32(ptemperatura6) / 1000, minimoTemperatura, maximoTemperatura);
				}
				else if (pcodigoEmpRastrea == 17803 || pcodigoEmpRastrea == 37206 || pcodigoEmpRastrea == 2132281 || pcodigoEmpRastrea == 1815949)
				{
					// Here the readings are validated as they arrive, rounded to the nearest
					// integer, so 4.6 is checked as 5 and 4.5 as 4.
					gTemp1 = Funcao.TemperaturaEValida(pcodigoEmpRastrea, Convert.ToInt32(ptemperatura1), minimoTemperatura, maximoTemperatura);
					gTemp2 = Funcao.TemperaturaEValida(pcodigoEmpRastrea, Convert.ToInt32(ptemperatura2), minimoTemperatura, maximoTemperatura);
					gTemp3 = Funcao.TemperaturaEValida(pcodigoEmpRastrea, Convert.ToInt32(ptemperatura3), minimoTemperatura, maximoTemperatura);
					gTemp4 = Funcao.TemperaturaEValida(pcodigoEmpRastrea, Convert.ToInt32(ptemperatura4), minimoTemperatura, maximoTemperatura);
					gTemp5 = Funcao.TemperaturaEValida(pcodigoEmpRastrea, Convert.ToInt32(ptemperatura5), minimoTemperatura, maximoTemperatura);
					gTemp6 = Funcao.TemperaturaEValida(pcodigoEmpRastrea, Convert.ToInt32(ptemperatura6), minimoTemperatura, maximoTemperatura);

					// Scaled after validation, so the limits are checked in the incoming unit
					// while the stored value is a thousand times larger: 4.6 is stored as 4600.
					ptemperatura1 *= 1000;
					ptemperatura2 *= 1000;
					ptemperatura3 *= 1000;
					ptemperatura4 *= 1000;
					ptemperatura5 *= 1000;
					ptemperatura6 *= 1000;
				}
				else if (pcodigoEmpRastrea == 696234 || pcodigoEmpRastrea == 580314)
				{
					// Validated as they arrive and stored without scaling.
					gTemp1 = Funcao.TemperaturaEValida(pcodigoEmpRastrea, Convert.ToInt32(ptemperatura1), minimoTemperatura, maximoTemperatura);
					gTemp2 = Funcao.TemperaturaEValida(pcodigoEmpRastrea, Convert.ToInt32(ptemperatura2), minimoTemperatura, maximoTemperatura);
					gTemp3 = Funcao.TemperaturaEValida(pcodigoEmpRastrea, Convert.ToInt32(ptemperatura3), minimoTemperatura, maximoTemperatura);
					gTemp4 = Funcao.TemperaturaEValida(pcodigoEmpRastrea, Convert.ToInt32(ptemperatura4), minimoTemperatura, maximoTemperatura);
					gTemp5 = Funcao.TemperaturaEValida(pcodigoEmpRastrea, Convert.ToInt32(ptemperatura5), minimoTemperatura, maximoTemperatura);
					gTemp6 = Funcao.TemperaturaEValida(pcodigoEmpRastrea, Convert.ToInt32(ptemperatura6), minimoTemperatura, maximoTemperatura);
				}

				// A detail row is written when at least one reading is valid; the invalid ones are
				// stored as NULL.
				if (gTemp1 || gTemp2 || gTemp3 || gTemp4 || gTemp5 || gTemp6)
				{
					// A value of zero or less means the vehicle is not in a temperature test, so
					// nothing is written.
					int codigoRetornoTesteTemperatura = Consulta.VeiculoEmTesteDeTemperatura(pcodigoEmpRastrea, pcodigoRastreador);
					if (codigoRetornoTesteTemperatura > 0)
					{

						int pcodigoTesteTemperatura = codigoRetornoTesteTemperatura;
						if (pcodigoTesteTemperatura > 0)
						{
							#region Grava Detalhes do Teste de Temperatura
							// The return value is the detail insert's result; its own error path
							// also marks the test with an error.
							retorno = Grava.DetalheTesteTemperatura(pcodigoEmpRastrea,
												pcodigoTesteTemperatura,
												pdataTemperatura,
												ptemperatura1, gTemp1,
												ptemperatura2, gTemp2,
												ptemperatura3, gTemp3,
												ptemperatura4, gTemp4,
												ptemperatura5, gTemp5,
												ptemperatura6, gTemp6);
							#endregion
						}
					}
				}
			}
			catch (Exception e)
			{
				Grava.LogDecorrencias(true, pcodigoEmpRastrea,
							"Processa teste de temperatura", "Ao processar",
							"Erro: " + e.Message, "Informar equipe Integração.");
			}
			// False when no reading was valid, the vehicle was not in a test, or an exception was
			// caught.
			return retorno;
		}
		#endregion

		#region Ajustar tipo do Alvos de Embarque
		/// <summary>
		/// Ajusta tipo do alvo para embarque
		/// </summary>
		/// <param name="pcodigoViagem"></param>
		/// <param name="pcodigoDoAlvoDeEmbarque"></param>
		/// <param name="ptipoDoAlvo"></param>
		/// <returns></returns>
		public static bool AjustaTipoAlvoParaEmbarque(int pcodigoViagem, int pcodigoDoAlvoDeEmbarque, int ptipoDoAlvo)
		{
			// Stays false when the connection does not open or the update throws.
			bool retorno = false;
			BDTransaction transaction = new BDTransaction();

			try
			{
				if (transaction.AbreConexao())
				{

					// The trip and target codes together pick the single target to change.
					transaction.Comando.Parameters.Clear();
					transaction.Comando.Parameters.AddWithValue("@cdViag", pcodigoViagem);
					transaction.Comando.Parameters.AddWithValue("@cdAlvoEmb", pcodigoDoAlvoDeEmbarque);
					transaction.Comando.Parameters.AddWithValue("@cdTpAlvo", ptipoDoAlvo);
					// A pair that matches no row changes nothing; the return value then depends on
					// executaSQL.
					retorno = transaction.executaSQL(@" UPDATE AlvoEmbarcado SET cdTpAlvo = @cdTpAlvo 
											 WHERE cdViag = @cdViag and cdAlvoEmb = @cdAlvoEmb", 1);

					transaction.FechaConexao();
				}
			}
			catch (Exception e)
			{
				// The failure is logged under Funcao.codigoEmpRastreamento.
				Grava.LogDecorrencias(true, Funcao.codigoEmpRastreamento,
					"Atualiza Ajustar tipo do Alvos de Embarque", "Ao atualizar o tipo alvos",
					"Erro: " + e.Message, "Informar equipe Integração.");
			}
			return retorno;
		}
		#endregion
		#region Ciclos do Serviço
		/// <summary>
		/// Inserts one cycle row through BDTransactionMonitor rather than BDTransaction; a null
		/// start or end date is stored as NULL.
		/// </summary>
		private static bool Ciclo(int pcodigoProcesso, int pcodigoCiclo, DateTime? pdataInicio, DateTime? pdataFim)
		{
			bool retorno = false;
			try
			{
				BDTransactionMonitor transaction = new BDTransactionMonitor();
				if (transaction.AbreConexao())
				{

					transaction.Comando.Parameters.Clear();
					transaction.Comando.Parameters.AddWithValue("@cdProcesso", pcodigoProcesso);
					transaction.Comando.Parameters.AddWithValue("@cdCiclo", pcodigoCiclo);
					// The cast to object gives both branches of the conditional a common type; a
					// null date becomes DBNull.
					transaction.Comando.Parameters.AddWithValue("@dtIni", (pdataInicio == null) ? DBNull.Value : (object)pdataInicio);
					transaction.Comando.Parameters.AddWithValue("@dtFim", (pdataFim == null) ? DBNull.Value : (object)pdataFim);

					// The return value is the insert's result.
					retorno = transaction.executaSQL(@" Insert into Ciclos(cdProcesso,cdCiclo,dtIni,dtFim)
									values(@cdProcesso,@cdCiclo,@dtIni,@dtFim)", 1);
					transaction.FechaConexao();
				}
			}
			catch (Exception e)
			{
				// The process code is passed to the log in the company code position.
				Grava.LogDecorrencias(true, pcodigoProcesso,
					"Grava Ciclo", "Ao realizar gravação",
					"Erro: " + e.Message, "Informar equipe Integração.");
			}
			return retorno;
		}

		#endregion
		#region Atualizações do Serviço
		/// <summary>
		/// Atualiza Ciclo
		/// </summary>
		/// <param name="pcodigoProcesso"></param>
		/// <param name="pcodigoCiclo"></param>
		/// <param name="pdataFim"></param>
		/// <returns></returns>
		private static bool AtualizaCiclo(int pcodigoProcesso, int pcodigoCiclo, DateTime? pdataFim)
		{
			// Stays false when the connection does not open or the update throws.
			bool retorno = false;
			try
			{
				BDTransactionMonitor transaction = new BDTransactionMonitor();

				if (transaction.AbreConexao())
				{
					transaction.Comando.Parameters.Clear();
					transaction.Comando.Parameters.AddWithValue("@cdProcesso", pcodigoProcesso);
					transaction.Comando.Parameters.AddWithValue("@cdCiclo", pcodigoCiclo);
					// A null DateTime? boxes to null, so ?? turns it into DBNull and the end date
					// is cleared.
					transaction.Comando.Parameters.AddWithValue("@dtFim", (object)pdataFim ?? DBNull.Value);

					// Sets the end of the cycle identified by process and cycle code, normally a
					// row inserted earlier by Ciclo.
					retorno = transaction.executaSQL(@" UPDATE Ciclos SET dtFim = @dtFim
									       WHERE cdProcesso = @cdProcesso
										 AND cdCiclo	= @cdCiclo", 1);
					transaction.FechaConexao();
				}
			}
			catch (Exception e)
			{
				// As in Ciclo, the process code stands in the company code position of the log.
				Grava.LogDecorrencias(true, pcodigoProcesso,
					"Atualiza Tempo Ciclo", "Ao realizar atualização",
					"Erro: " + e.Message, "Informar equipe Integração.");
			}
			return retorno;
		}
		#endregion



		#endregion
	}
	#endregion
}
