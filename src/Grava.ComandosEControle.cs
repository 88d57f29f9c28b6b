/*
 * Writes monitoring, timing and vehicle-command records to three databases through the
 * BDTransactionMonitor, BDTransaction and BDTransactionTecnologia wrappers. Each method creates
 * its own connection object, opens it, clears and fills the parameter list, runs one statement or
 * stored procedure through executaSQL and closes it, and exceptions raised inside its try block
 * become a LogDecorrencias entry instead of being rethrown. Most methods return the executaSQL
 * result, so false covers a failed open, a failed statement or a logged exception, while
 * AtualizaControlesDaMonitoracao and SituacaoDosSensoresDaMonitoracao return true on every path.
 * ComandosParaEnvio has the longest chain: once its CMDVEIC insert succeeds it looks up the
 * command's events, writes a checkpoint and copies the actuator state onto the Monitoracao row,
 * one flag update and one checkpoint at a time.
 */
using System;
using System.Data.SqlClient;

namespace ClasseBiblioteca
{
	#region Grava	
	public static partial class Grava
	{
		#region Métodos Privados

		/// <summary>
		/// Grava ciclo detalhado vinculado ao banco de eventos 
		/// </summary>
		/// <param name="objCicloDetalhado"></param>
		/// <returns></returns>
		private static bool CicloDetalhado(Maskara.CicloDetalhado objCicloDetalhado)
		{
			// Writes one CicloDetalhado row in the monitor database. The result is true only when
			// the connection opens and executaSQL reports success. A failed open leaves it false
			// without any log entry, and an exception is logged against the process code and also
			// gives false.
			bool retorno = false;

			try
			{
				// Each call creates a new BDTransactionMonitor, so this method shares no
				// connection or parameter state with the other methods here.
				BDTransactionMonitor oCon = new BDTransactionMonitor();
				if (oCon.AbreConexao())
				{						
					// Clearing first means the insert sees exactly the seven parameter names added
					// below.
					oCon.Comando.Parameters.Clear();
					oCon.Comando.Parameters.AddWithValue("@cdProcesso", objCicloDetalhado.codigoProcesso);
					oCon.Comando.Parameters.AddWithValue("@cdCiclo", objCicloDetalhado.codigoCiclo);

					// Routine levels are optional, and any value of zero or below is stored as
					// NULL instead of a number. For example, codigoRotinaNivel1 = 12 and
					// codigoRotinaNivel2 = 0 put 12 and NULL in the row. The same test is repeated
					// for levels 3 to 5.
					if (objCicloDetalhado.codigoRotinaNivel1 > 0)
						oCon.Comando.Parameters.AddWithValue("@cdRotinaNivel1", objCicloDetalhado.codigoRotinaNivel1);
					else
						oCon.Comando.Parameters.AddWithValue("@cdRotinaNivel1", DBNull.Value);

					if (objCicloDetalhado.codigoRotinaNivel2 > 0)
						oCon.Comando.Parameters.AddWithValue("@cdRotinaNivel2", objCicloDetalhado.codigoRotinaNivel2);
					else
						oCon.Comando.Parameters.AddWithValue("@cdRotinaNivel2", DBNull.Value);

					if (objCicloDetalhado.codigoRotinaNivel3 > 0)
						oCon.Comando.Parameters.AddWithValue("@cdRotinaNivel3", objCicloDetalhado.codigoRotinaNivel3);
					else
						oCon.Comando.Parameters.AddWithValue("@cdRotinaNivel3", DBNull.Value);

					if (objCicloDetalhado.codigoRotinaNivel4 > 0)
						oCon.Comando.Parameters.AddWithValue("@cdRotinaNivel4", objCicloDetalhado.codigoRotinaNivel4);
					else
						oCon.Comando.Parameters.AddWithValue("@cdRotinaNivel4", DBNull.Value);

					if (objCicloDetalhado.codigoRotinaNivel5 > 0)
						oCon.Comando.Parameters.AddWithValue("@cdRotinaNivel5", objCicloDetalhado.codigoRotinaNivel5);
					else
						oCon.Comando.Parameters.AddWithValue("@cdRotinaNivel5", DBNull.Value);
					
					// Every placeholder in the VALUES list has a matching parameter because a
					// skipped level still gets a DBNull parameter with the same name, so the
					// insert never lacks a value.
					retorno = oCon.executaSQL(@"Insert into CicloDetalhado(cdProcesso,cdCiclo,cdRotinaNivel1,cdRotinaNivel2,cdRotinaNivel3,cdRotinaNivel4,cdRotinaNivel5)
											values(@cdProcesso,@cdCiclo,@cdRotinaNivel1,@cdRotinaNivel2,@cdRotinaNivel3,@cdRotinaNivel4,@cdRotinaNivel5)", 1);
					oCon.FechaConexao();
				}
			}
			catch (Exception E)
			{
				// The error is only logged, so the caller sees nothing but the false result.
				LogDecorrencias(true, objCicloDetalhado.codigoProcesso, "Grava ciclo detalhado", "Ao realizar gravação", "Erro: " + E.Message, "Informar equipe Integração.");
			}

			return retorno;
		}

		/// <summary>
		/// Grava o tempo por rotinas vinculado ao banco de eventos
		/// </summary>
		/// <param name="pcodigoProcesso"></param>
		/// <param name="pcodigoCiclo"></param>
		/// <param name="pcodigoRotina"></param>
		/// <param name="pdataInicio"></param>
		/// <param name="pdataFim"></param>
		/// <returns></returns>
		private static bool TempoRotina(int pcodigoProcesso, int pcodigoCiclo, int pcodigoRotina, DateTime? pdataInicio, DateTime? pdataFim)
		{
			// Writes a TempoRotina row holding the start and end times of one routine within a
			// cycle. It follows the same open, fill, execute and close sequence as CicloDetalhado
			// and also returns false on a failed open or an exception.
			bool retorno = false;

			try
			{
				BDTransactionMonitor oCon = new BDTransactionMonitor();
				if (oCon.AbreConexao())
				{						
					oCon.Comando.Parameters.Clear();
					oCon.Comando.Parameters.AddWithValue("@cdProcesso", pcodigoProcesso);
					oCon.Comando.Parameters.AddWithValue("@cdCiclo", pcodigoCiclo);
					oCon.Comando.Parameters.AddWithValue("@cdRotina", pcodigoRotina);

					// A null start or end date is stored as NULL. This lets a row be written while
					// the end time is still unknown, and AtualizaTempoRotina can fill in dtFim
					// later.
					if (pdataInicio.HasValue)
						oCon.Comando.Parameters.AddWithValue("@dtIni", pdataInicio);
					else
						oCon.Comando.Parameters.AddWithValue("@dtIni", DBNull.Value);
					
					if (pdataFim.HasValue)
						oCon.Comando.Parameters.AddWithValue("@dtFim", pdataFim);
					else
						oCon.Comando.Parameters.AddWithValue("@dtFim", DBNull.Value);

					// The five placeholders match the five parameters added above, including a
					// date that was replaced by DBNull.
					retorno = oCon.executaSQL(@"Insert into TempoRotina(cdProcesso,cdCiclo,cdRotina,dtIni,dtFim)
												values(@cdProcesso,@cdCiclo,@cdRotina,@dtIni,@dtFim)", 1);
					oCon.FechaConexao();
				}
			}
			catch (Exception E)
			{
				LogDecorrencias(true, pcodigoProcesso, "Grava Tempo Rotina", "Ao realizar gravação", "Erro: " + E.Message, "Informar equipe Integração.");
			}

			return retorno;
		}

		/// <summary>
		/// Atualiza o tempo por rotinas vinculado ao banco de eventos
		/// </summary>
		/// <param name="pcodigoProcesso"></param>
		/// <param name="pcodigoCiclo"></param>
		/// <param name="pcodigoRotina"></param>
		/// <param name="pdataFim"></param>
		/// <returns></returns>
		private static bool AtualizaTempoRotina(int pcodigoProcesso, int pcodigoCiclo, int pcodigoRotina, DateTime? pdataFim)
		{
			// Changes only the end time of existing TempoRotina rows and leaves dtIni as it was
			// stored.
			bool retorno = false;

			try
			{
				BDTransactionMonitor oCon = new BDTransactionMonitor();
				if (oCon.AbreConexao())
				{						
					oCon.Comando.Parameters.Clear();
					oCon.Comando.Parameters.AddWithValue("@cdProcesso", pcodigoProcesso);
					oCon.Comando.Parameters.AddWithValue("@cdCiclo", pcodigoCiclo);
					oCon.Comando.Parameters.AddWithValue("@cdRotina", pcodigoRotina);
					oCon.Comando.Parameters.AddWithValue("@dtFim", pdataFim);						

					// The WHERE clause matches process, cycle and routine together, so every row
					// with that combination of codes gets the same dtFim.
					retorno = oCon.executaSQL(@"UPDATE TempoRotina SET dtFim = @dtFim
												       WHERE cdProcesso = @cdProcesso 
													 AND cdCiclo	= @cdCiclo
													 AND cdRotina	= @cdRotina", 1);

					oCon.FechaConexao();
				}
			}
			catch (Exception E)
			{
				// The log entry uses the process code, like the other timing methods in this
				// region.
				LogDecorrencias(true, pcodigoProcesso, "Atualiza Tempo Rotina", "Ao realizar atualização", "Erro: " + E.Message, "Informar equipe Integração.");
			}

			return retorno;
		}

		#endregion


        #region Métodos Públicos

        public static bool TempoBanco(int pcodigoProcesso, int pcodigoCiclo, int pcodigoRotina, DateTime? pdataInicio, DateTime? pdataFim)
        {
            // Writes a TempoBanco row with the same key columns as TempoRotina, passing both dates
            // exactly as the caller supplied them.
            bool retorno = false;

            try
            {
                BDTransactionMonitor oCon = new BDTransactionMonitor();
                if (oCon.AbreConexao())
                {
                    oCon.Comando.Parameters.Clear();
                    oCon.Comando.Parameters.AddWithValue("@cdProcesso", pcodigoProcesso);
                    oCon.Comando.Parameters.AddWithValue("@cdCiclo", pcodigoCiclo);
                    oCon.Comando.Parameters.AddWithValue("@cdRotina", pcodigoRotina);
                    oCon.Comando.Parameters.AddWithValue("@dtIni", pdataInicio);
                    oCon.Comando.Parameters.AddWithValue("@dtFim", pdataFim);

                    // The result is whatever executaSQL reports for this single insert.
                    retorno = oCon.executaSQL(@" Insert into TempoBanco(cdProcesso,cdCiclo,cdRotina,dtIni,dtFim)
							       values(@cdProcesso,@cdCiclo,@cdRotina,@dtIni,@dtFim)", 1);
                    oCon.FechaConexao();
                }
            }
            catch (Exception E)
            {
                LogDecorrencias(true, pcodigoProcesso, "Grava Tempo Banco", "Ao realizar gravação", "Erro: " + E.Message, "Informar equipe Integração.");
            }

            return retorno;
        }

        public static bool AtualizaControleMonitor(int pcodigoProcesso, int pcodigoCiclo, int pcodigoRotina, string pstatusRotina, string pstatusCiclo)
        {
            // Passes the process, cycle and routine codes and the two status strings to the
            // SPAtualizaControleMonitor stored procedure. It returns that call's result, or false
            // when the open fails or an exception is logged.
            bool retorno = false;

            try
            {
                BDTransactionMonitor oCon = new BDTransactionMonitor();
                if (oCon.AbreConexao())
                {
                    oCon.Comando.Parameters.Clear();
                    oCon.Comando.Parameters.AddWithValue("@codigoProcesso", pcodigoProcesso);
                    oCon.Comando.Parameters.AddWithValue("@codigoCiclo", pcodigoCiclo);
                    oCon.Comando.Parameters.AddWithValue("@codigoRotina", pcodigoRotina);										
                    oCon.Comando.Parameters.AddWithValue("@statusRotina", pstatusRotina);
                    oCon.Comando.Parameters.AddWithValue("@statusCiclo", pstatusCiclo);
                    
                    // The procedure's arguments are positional. Their order (process, cycle,
                    // routine, routine status, cycle status) must therefore match the parameter
                    // order of SPAtualizaControleMonitor, and the @ names only tie each position
                    // to a parameter added above.
                    retorno = oCon.executaSQL(@" EXEC SPAtualizaControleMonitor 
								@codigoProcesso,
								@codigoCiclo,
								@codigoRotina,						
								@statusRotina,
								@statusCiclo", 1);
                    oCon.FechaConexao();
                }
            }
            catch (Exception ex)
            {
                LogDecorrencias(true, pcodigoProcesso, "Atualizar controle Monitor", "Ao realizar gravação", "Erro: " + ex.Message, "Informar equipe Integração.");
            }

            return retorno;
        }

        #endregion

    
        #region Monitoração
        #region Métodos Privados

        /// <summary>
        /// Atualiza a situação de controle de monitoração.
        /// </summary>
        /// <param name="pcodigoMonitoracao"></param>
        /// <param name="pcampo"></param>
        /// <param name="pvaloDoCampo"></param>
        /// <param name="pcampoDataAlteracao"></param>
        /// <param name="ptextoChecPoint"></param>
        /// <returns></returns>
        private static bool AtualizaControlesDaMonitoracao(int pcodigoMonitoracao,string pcampo, int pvaloDoCampo, string pcampoDataAlteracao, string ptextoChecPoint)
        {
            // Sets one flag column of a Monitoracao row in the main database, can also stamp a
            // date column with the current time, and writes a checkpoint when the update succeeds.
            // It returns true on every path, including a failed open and a logged exception.
            try
            {
                BDTransaction oConT = new BDTransaction();
                if (oConT.AbreConexao())
                {
                    string camposDataAlteracao = string.Empty;
                    oConT.Comando.Parameters.Clear();
                    oConT.Comando.Parameters.AddWithValue("@cdMonit", pcodigoMonitoracao);

                    // Only the value 1 is written as a number. Any other value, such as the -1
                    // passed by SituacaoDosSensoresDaMonitoracao, is stored as NULL, so the column
                    // holds either 1 or NULL.
                    if (pvaloDoCampo == 1)
                        oConT.Comando.Parameters.AddWithValue("@valorCampo", pvaloDoCampo);
                    else
                        oConT.Comando.Parameters.AddWithValue("@valorCampo", DBNull.Value);

                    // When the date column name is null or empty, no fragment is built and only
                    // the flag changes. SituacaoDosSensoresDaMonitoracao passes a date column only
                    // for FLBLOQUEADO.
                    if (!string.IsNullOrEmpty(pcampoDataAlteracao))
                    {
                        oConT.Comando.Parameters.AddWithValue("@valorCampoDataAlteracao", DateTime.Now);
                        // This fragment starts with a comma so it can be appended straight after
                        // the first assignment. The column names are the callers' own constants.
                        camposDataAlteracao = "," + pcampoDataAlteracao + " = @valorCampoDataAlteracao";                        
                    }

                    // The column name goes into the SQL text directly, while the value goes
                    // through @valorCampo. With "FLBLOQUEADO" and "dtbloqueio" the statement
                    // becomes "UPDATE dbo.Monitoracao SET FLBLOQUEADO = @valorCampo ,dtbloqueio =
                    // @valorCampoDataAlteracao WHERE ...". The checkpoint runs only when
                    // executaSQL returns true. Its text is the given message, a space, then the
                    // current time in day/month/year hours:minutes:seconds format.
                    if (oConT.executaSQL(" UPDATE dbo.Monitoracao SET " + pcampo + "	= @valorCampo " + camposDataAlteracao +
                        " WHERE Monitoracao.cdMonit	= @cdMonit",1))
                        Grava.CheckPoint(pcodigoMonitoracao, (ptextoChecPoint + " " + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss")));
                    oConT.FechaConexao();
                }
            }
            catch (Exception err)
            {
                // This entry is logged against the company code returned by
                // Funcao.RecuperaCodigoEmpresaRastreamento, not against the monitoring code.
                LogDecorrencias(true, Funcao.RecuperaCodigoEmpresaRastreamento(""),
                    "Grava atualiza controles da monitoracao", "Ao realizar gravação", "Erro: " + err.Message, "Informar equipe Integração.");
            }
            return true;
        }

        /// <summary>
        /// Retorna situacao dos sensores da monitoração
        /// </summary>
        /// <param name="pcodigoMonitoracao"></param>
        /// <param name="pcodigoComando"></param>
        /// <returns></returns>
        private static bool SituacaoDosSensoresDaMonitoracao(int pcodigoMonitoracao, int pcodigoComando)
        {
            // Reads the sensor and actuator state tied to a command and copies five of its flags
            // onto the Monitoracao row, one AtualizaControlesDaMonitoracao call each. It returns
            // true on every path.
            try
            {
                BDTransaction oConT = new BDTransaction();
                // All five states follow one rule: a reading of 0 sets the column to 1 with the
                // "on" message (blocked, locked, forbidden, switched on), and any other reading
                // passes -1, which is stored as NULL, with the "off" message. The pairs are
                // flSitBloqueio to FLBLOQUEADO, flSitBau to flTravaBau, flSitDesengate to
                // flProibeDesEngate, flSitSireneLed to flSitSireneLed and flAlerta to flAlerta.
                // Each call catches its own errors, so one failed update does not stop the rest.
                if (oConT.AbreConexao())
                {
                    // The lookup uses only the command code. The monitoring code is used only for
                    // the writes that follow.
                    Maskara.SituacaoDeSensoresEAtuadores objSitAtuador = Consulta.SituacaoDosSensoresEAtuadoresDoComando(pcodigoComando);
                    //Atualiza Bloqueado
                    if(objSitAtuador.flSitBloqueio == 0)
                        AtualizaControlesDaMonitoracao(pcodigoMonitoracao,"FLBLOQUEADO",1,"dtbloqueio", "Veículo Bloqueado as ");
                    else
                        AtualizaControlesDaMonitoracao(pcodigoMonitoracao, "FLBLOQUEADO", -1, "dtbloqueio", "Veículo Desbloqueado as ");
                    
                    //Atualiza Travar Bau
                    if(objSitAtuador.flSitBau == 0)
                        AtualizaControlesDaMonitoracao(pcodigoMonitoracao, "flTravaBau", 1, null, "Baú Travado as ");
                    else
                        AtualizaControlesDaMonitoracao(pcodigoMonitoracao, "flTravaBau", -1, null, "Baú Destravado as ");

                    //Atualiza Travar Engate
                    if(objSitAtuador.flSitDesengate == 0)
                        AtualizaControlesDaMonitoracao(pcodigoMonitoracao, "flProibeDesEngate", 1, null, "Proibido desengate as ");
                    else
                        AtualizaControlesDaMonitoracao(pcodigoMonitoracao, "flProibeDesEngate", -1, null, "Permitido desengate as ");

                    //Atualiza Sirene
                    if(objSitAtuador.flSitSireneLed == 0)
                        AtualizaControlesDaMonitoracao(pcodigoMonitoracao, "flSitSireneLed", 1, null, "Sirene Ligada as ");
                    else
                        AtualizaControlesDaMonitoracao(pcodigoMonitoracao, "flSitSireneLed", -1, null, "Sirene Desligada as ");

                    //Atualiza Pisca Alerta
                    if(objSitAtuador.flAlerta == 0)
                        AtualizaControlesDaMonitoracao(pcodigoMonitoracao, "flAlerta", 1, null, "Pisca Alerta Ligado as ");
                    else
                        AtualizaControlesDaMonitoracao(pcodigoMonitoracao, "flAlerta", -1, null, "Pisca Alerta Desligado as ");
                    // Closing happens after all five updates. Each update opens and closes its own
                    // connection.
                    oConT.FechaConexao();
                }
            }
            catch (Exception err)
            {
                // Errors here, such as an exception from the lookup, are logged against the
                // company code and still lead to a true result.
                LogDecorrencias(true, Funcao.RecuperaCodigoEmpresaRastreamento(""),
                    "Grava situacao dos sensores da monitoracao", "Ao realizar gravação", "Erro: " + err.Message, "Informar equipe Integração.");
            }
            return true;
        }


        /// <summary>
        /// Queues a command for a vehicle by inserting a CMDVEIC row with flsituacao and flConfirma
        /// both 0. The follow-up steps run only when that insert succeeds. The returned value is
        /// the result of that first insert alone, and nothing done afterwards changes it.
        /// </summary>
        public static bool ComandosParaEnvio(Maskara.Comandos objComandos)
        {
            //preenche objeto de retorno
            bool retorno = false;

            //cria conexão com o banco de dados
            BDTransaction oCon = new BDTransaction();
            // AbreConexao is called before the try, so only exceptions raised after a successful
            // open reach the log below. When the open returns false, the method returns false
            // without a checkpoint.
            if (oCon.AbreConexao())
            {
                try
                {
                    oCon.Comando.Parameters.Clear();
                    //preenche parametro com C:0001 cdEmpRastrea codigo da empresa de rastreamento
                    oCon.Comando.Parameters.AddWithValue("@cdEmpRastrea", objComandos.codigoEmpRastrea);

                    //preenche parametro com 789463 cdMonit codigo da Monitoração
                    oCon.Comando.Parameters.AddWithValue("@cdmonit", objComandos.codigoMonitoracao);

                    //preenche parametro com 797547 cdViag codigo da Viagem
                    oCon.Comando.Parameters.AddWithValue("@cdviag", objComandos.codigoViagem);

                    //preenche parametro com 1234  cdVeic codigo do Veículo
                    oCon.Comando.Parameters.AddWithValue("@cdVeic", objComandos.codigoVeiculo);

                    //preenche parametro com AAA9999 nrPlacaVeic numero da placa do Veículo
                    oCon.Comando.Parameters.AddWithValue("@nrPlacaVeic", objComandos.numeroPlaca);

                    //preenche parametro com 88 cdEndRastrea codigo do rastreador
                    oCon.Comando.Parameters.AddWithValue("@cdEndRastr", objComandos.codigoRastreador);

                    //preenche parametro com H nrNivelOBC Inserir somente para Comando OBC, nivel de segurança
                    if (!String.IsNullOrEmpty(objComandos.nivelSeguranca))
                        oCon.Comando.Parameters.AddWithValue("@nrNivelOBC", objComandos.nivelSeguranca);
                    else
                        oCon.Comando.Parameters.AddWithValue("@nrNivelOBC", DBNull.Value);

                    //preenche parametro com 0 flTipoCmd
                    //Variável para controlarTipo de Comando que esta sendo enviado, 0 = comando normal; 
                    //1 = comando UCP
                    oCon.Comando.Parameters.AddWithValue("@flTipoCmd", objComandos.tipoComando);

                    //preenche parametro com 10129 cdComando -> para controle interno.
                    oCon.Comando.Parameters.AddWithValue("@cdComando", objComandos.codigoComando);

                    //preenche parametro com Posicionar dsComando Descrição para visualização
                    oCon.Comando.Parameters.AddWithValue("@dsComando", objComandos.descricaoComando);

                    //preenche parametro com FF4E07CC dsComandoBIN códigó para envio rastreador
                    oCon.Comando.Parameters.AddWithValue("@dsComandoBin", objComandos.descricaoComandoBIN);

                    //preenche parametro com 22/02/2008 13:30:35 dtComando
                    oCon.Comando.Parameters.AddWithValue("@dtComando", DateTime.Now);

                    //preenche parametro com 22/02/2008 13:30:35 dtEnvio
                    oCon.Comando.Parameters.AddWithValue("@dtEnvio", DateTime.Now);

                    //preenche parametro com  22/02/2008 13:30:35 dtIncl
                    oCon.Comando.Parameters.AddWithValue("@dtIncl", DateTime.Now);

                    //preenche parametro com  22/02/2008 13:30:35 dtAlter
                    oCon.Comando.Parameters.AddWithValue("@dtAlter", DateTime.Now);

                    //preenche parametro com 0 flsituacao
                    //Variável para controlar, ->  0 = aguardando consulta; 1 = devolução comando arquivo; 
                    //2 = Comando processado no SmartFoco; -1 = Erro ao enviar comando para SmartFoco;
                    oCon.Comando.Parameters.AddWithValue("@flsituacao", 0); //preenche parametro com 0 flsituacao

                    //preenche parametro com 0 flConfirma
                    //Variável para controlar o envio da mensagem, 0 = não enviado; 1 = enviado; -1 = erro ao enviar
                    oCon.Comando.Parameters.AddWithValue("@flConfirma", 0);
               
                    //preenche parametro com 10 IdExterno, Variável para setar separar o Id do comando internos para os externos.
                    oCon.Comando.Parameters.AddWithValue("@IdExterno", objComandos.IdExterno);

                    //preenche parametro com 27  CdOp
                    oCon.Comando.Parameters.AddWithValue("@CdOp", objComandos.codigoUsuario);
                    // The nineteen columns and the nineteen placeholders correspond one-to-one in
                    // order. The four date columns each get their own DateTime.Now reading, taken
                    // as the parameters were added.
                    retorno = oCon.executaSQL(@"INSERT INTO CMDVEIC (cdEmpRastrea,cdmonit,cdviag,cdVeic,nrPlacaVeic,cdEndRastr,nrNivelOBC,flTipoCmd,
					cdComando,dsComando,dsComandoBin,dtComando,dtEnvio,dtIncl,dtAlter,flsituacao,flConfirma,IdExterno,CdOp)
					VALUES (@cdEmpRastrea,@cdmonit,@cdviag,@cdVeic,@nrPlacaVeic,@cdEndRastr,@nrNivelOBC,@flTipoCmd,
					@cdComando,@dsComando,@dsComandoBin,@dtComando,@dtEnvio,@dtIncl,@dtAlter,@flsituacao,@flConfirma,@IdExterno,@CdOp)", 1);

                    // On success the follow-ups run in this order: Consulta.EventosDoComando with
                    // the company, monitoring, trip, client, command and user codes; a checkpoint
                    // holding the command description; then the sensor-state update, which writes
                    // up to five more checkpoints.
                    if (retorno)
                    {
                        Consulta.EventosDoComando(objComandos.codigoEmpRastrea, objComandos.codigoMonitoracao,
                            objComandos.codigoViagem, objComandos.codigoCliente, objComandos.codigoComando, objComandos.codigoUsuario);
						CheckPoint(objComandos.codigoMonitoracao, objComandos.descricaoComando);

                        SituacaoDosSensoresDaMonitoracao(objComandos.codigoMonitoracao, objComandos.codigoComando);                        

                        // For this one company code only, a second and shorter CMDVEIC row is
                        // written on the same open connection. A failure there is reported by a
                        // checkpoint or a log entry, but retorno stays true.
                        if (objComandos.codigoEmpRastrea == 696234)
                        {
                            try
                            {
                                // Clearing is needed because the nineteen parameters of the first
                                // insert are still attached to the command.
                                oCon.Comando.Parameters.Clear();
                                oCon.Comando.Parameters.AddWithValue("@cdEmpRastrea", objComandos.codigoEmpRastrea);
                                oCon.Comando.Parameters.AddWithValue("@cdVeic", objComandos.codigoVeiculo);
                                oCon.Comando.Parameters.AddWithValue("@cdEndRastr", objComandos.codigoRastreador);
                                oCon.Comando.Parameters.AddWithValue("@nrPlacaVeic", objComandos.numeroPlaca);
                                oCon.Comando.Parameters.AddWithValue("@cdComando", objComandos.codigoComando);
                                oCon.Comando.Parameters.AddWithValue("@dsComando", objComandos.descricaoComando);
                                oCon.Comando.Parameters.AddWithValue("@dtComando", DateTime.Now);
                                oCon.Comando.Parameters.AddWithValue("@dtIncl", DateTime.Now);
                                oCon.Comando.Parameters.AddWithValue("@flSituacao", 0);
                                oCon.Comando.Parameters.AddWithValue("@idExterno", objComandos.IdExterno);
                                oCon.Comando.Parameters.AddWithValue("@CdOp", objComandos.codigoUsuario);
                                // The second row fills eleven columns. The monitoring and trip
                                // codes, OBC level, flTipoCmd, binary code, send and change dates,
                                // and flConfirma are not supplied.
                                bool retornoAutoTrac =
                                    oCon.executaSQL(" INSERT INTO CMDVEIC (cdEmpRastrea,cdVeic,cdEndRastr,nrPlacaVeic,cdComando,dsComando,\r\n                                    dtComando,dtIncl,flsituacao,IdExterno,CdOp)\r\n\t\t\t\t\t                VALUES (@cdEmpRastrea,@cdVeic,@cdEndRastr,@nrPlacaVeic,@cdComando,@dsComando,\r\n                                    @dtComando,@dtIncl,@flsituacao,@IdExterno,@CdOp)", 1);
                                // A false result adds a checkpoint with the command description
                                // appended, while an exception goes to the log under the company
                                // code instead.
                                if (!retornoAutoTrac)
                                    CheckPoint(objComandos.codigoMonitoracao,
                                        "Não foi possivel gravar o comando para envio na base EnvioCMDAutoTrac. -" +
                                        objComandos.descricaoComando);
                            }
                            catch (Exception err)
                            {
                                LogDecorrencias(true, objComandos.codigoEmpRastrea, "Grava envio de Comandos EnvioCMDAutoTrac",
                                "Ao realizar gravação", "Erro: " + err.Message, "Informar equipe Integração.");
                            }
                        }
                    }
                    else //Gera CheckPoint 
                    {
                        // When the main insert fails, none of the follow-ups run, and this
                        // checkpoint is the only record of the failure.
                        CheckPoint(objComandos.codigoMonitoracao, "Não foi possivel enviar o comando. -" + objComandos.descricaoComando);
                    }
                    oCon.FechaConexao();
                }
                catch (Exception err)
                {
                    // This catch covers the parameter filling, the main insert and the follow-ups,
                    // but not the nested second insert, which has its own catch.
                    LogDecorrencias(true, objComandos.codigoEmpRastrea, "Grava envio de Comandos",
                        "Ao realizar gravação", "Erro: " + err.Message, "Informar equipe Integração.");
                }
            }
            //retorna o resultado da gravação 
            return retorno;
        }

        public static bool EmailDeNaoConformidade(int ptipoEmail, int pcodigoViagem,
            int pcodigoCliente, int pcodigoNCONF, int pcodigoTpNConf, string pdescricaoAlerta)
        {
            // Queues a non-conformity email by running SPENVIOEMAILNCONF with trip, vehicle and
            // recipient details. It returns that call's result, or false on a failed open or a
            // logged exception.
            bool retorno = false;

            // The email data is fetched before any connection is opened and outside the try block
            // below.
            Maskara.DadosParaEnvioDeEmail dadosEmail = Consulta.DadosParaEnvioEmail(pcodigoViagem, pcodigoCliente, ptipoEmail);

            BDTransaction oCon = new BDTransaction();
            if (oCon.AbreConexao())
            {
                try
                {
                    oCon.Comando.Parameters.Clear();                    
                    oCon.Comando.Parameters.AddWithValue("DSCLIENTE", dadosEmail.nomeCliente);
                    oCon.Comando.Parameters.AddWithValue("CDVIAG", pcodigoViagem);
                    oCon.Comando.Parameters.AddWithValue("DSMOTORISTA", dadosEmail.nomeMotorista);
                    oCon.Comando.Parameters.AddWithValue("DSTRANSP", dadosEmail.nomeTrasportadora);
                    // The header joins the fixed text, the tractor plate and the carrier name in
                    // brackets. For example, plate AAA9999 and carrier Transp give "COMUNICADO DE
                    // NÃO CONFORMIDADE VEÍCULO: AAA9999[Transp]", with no space before the
                    // bracket.
                    oCon.Comando.Parameters.AddWithValue("DSCABECALHO", "COMUNICADO DE NÃO CONFORMIDADE VEÍCULO: " + dadosEmail.numeroPlacaCavalo + "[" + dadosEmail.nomeTrasportadora + "]");
                    oCon.Comando.Parameters.AddWithValue("DSEMAIL", dadosEmail.email);
                    oCon.Comando.Parameters.AddWithValue("NRPLACACAVALO", dadosEmail.numeroPlacaCavalo);
                    oCon.Comando.Parameters.AddWithValue("NRPLACACARRETA", dadosEmail.numeroPlacaCarreta);
                    oCon.Comando.Parameters.AddWithValue("NRFROTA", dadosEmail.numeroFrota);
                    oCon.Comando.Parameters.AddWithValue("CDENDRASTR", dadosEmail.codigoRastreador);
                    oCon.Comando.Parameters.AddWithValue("DSEMPRASTREA", dadosEmail.nomeEmpRastrea);
                    oCon.Comando.Parameters.AddWithValue("DSCIDORIG", dadosEmail.nomeCidadeOrigem);
                    oCon.Comando.Parameters.AddWithValue("DSCIDDEST", dadosEmail.nomeCidadeDestino);
                    oCon.Comando.Parameters.AddWithValue("NRNCONF", pcodigoNCONF);
                    // The alert description fills both DSEVENTO and DSALERTA, and DSPRODUTO is
                    // always an empty string.
                    oCon.Comando.Parameters.AddWithValue("DSEVENTO", pdescricaoAlerta);
                    oCon.Comando.Parameters.AddWithValue("DSPRODUTO", "");
                    oCon.Comando.Parameters.AddWithValue("DSALERTA", pdescricaoAlerta);
                    // The load control number is not looked up, so it is sent as an empty string.
                    oCon.Comando.Parameters.AddWithValue("NRCONTROLECARGA", "");
                    oCon.Comando.Parameters.AddWithValue("CDTPNCONF", pcodigoTpNConf);
                    
                    // The nineteen arguments are positional, so their order must match the
                    // parameter order of SPENVIOEMAILNCONF.
                    retorno = oCon.executaSQL(@"EXEC SPENVIOEMAILNCONF 
					@DSCLIENTE,@CDVIAG,@DSMOTORISTA,@DSTRANSP,@DSCABECALHO,
					@DSEMAIL,@NRPLACACAVALO,@NRPLACACARRETA,@NRFROTA,@CDENDRASTR,@DSEMPRASTREA,
					@DSCIDORIG,@DSCIDDEST,@NRNCONF,@DSEVENTO,@DSPRODUTO,@DSALERTA, @NRCONTROLECARGA, @CDTPNCONF", 1);
                }
                catch (Exception err)
                {
                    // The entry is logged against the company code, since this method receives no
                    // process code.
                    LogDecorrencias(true, Funcao.RecuperaCodigoEmpresaRastreamento(""), "Grava email de não conformidade",
                        "Ao realizar gravação", "Erro: " + err.Message, "Informar equipe Integração.");
                }
            }
            oCon.FechaConexao();
            return retorno;
		}
        #endregion
        #endregion

		#region Tecnologia
		public static bool SegundoRastreador(string prastreadorPrimario, string prastreadorSegundario)
		{
			// Links a primary tracker id to a secondary one in the technology database. This
			// method and AtualizaSegundoRastreador are the only ones here that use
			// BDTransactionTecnologia.
			bool retorno = false;
						
			try
			{
				BDTransactionTecnologia oCon = new BDTransactionTecnologia();
				if (oCon.AbreConexao())
				{						
					oCon.Comando.Parameters.Clear();
					oCon.Comando.Parameters.AddWithValue("@veiId_Pri", prastreadorPrimario);
					oCon.Comando.Parameters.AddWithValue("@veiId_Seg", prastreadorSegundario);

					// Both dates come from the server's getdate(), and cdOp is fixed at 0, so the
					// caller supplies only the two ids.
					retorno = oCon.executaSQL(@" Insert Into SegundoRastreador (veiId_Pri,veiId_Seg,dtIncl,dtAlter,cdOp)
						   values (@veiId_Pri,@veiId_Seg,getdate(),getdate(),0)", 1);
					oCon.FechaConexao();
				}
			}
			catch (Exception err)
			{
				LogDecorrencias(true, Funcao.RecuperaCodigoEmpresaRastreamento(""), "Grava segundo rastreador", 
					"Ao realizar gravação", "Erro: " + err.Message, "Informar equipe Integração.");
			}

			return retorno;
		}

		public static bool AtualizaSegundoRastreador(string prastreadorPrimario, string prastreadorSegundario)
		{
			// Replaces the secondary id in every SegundoRastreador row with the given primary id
			// and refreshes dtAlter. dtIncl and cdOp keep their inserted values.
			bool retorno = false;

			try
			{
				BDTransactionTecnologia oCon = new BDTransactionTecnologia();
				if (oCon.AbreConexao())
				{
					oCon.Comando.Parameters.Clear();
					oCon.Comando.Parameters.AddWithValue("@veiId_Pri", prastreadorPrimario);
					oCon.Comando.Parameters.AddWithValue("@veiId_Seg", prastreadorSegundario);

					// A primary id with no row matches nothing, and this method never inserts one,
					// which is SegundoRastreador's job.
					retorno = oCon.executaSQL(@" Update SegundoRastreador set veiId_Seg = @veiId_Seg, dtAlter = getdate()
						   Where  veiId_Pri = @veiId_Pri", 1);
					oCon.FechaConexao();
				}
			}
			catch (Exception err)
			{
				LogDecorrencias(true, Funcao.RecuperaCodigoEmpresaRastreamento(""), "Atualiza segundo rastreador", 
					"Ao realizar atualização", "Erro: " + err.Message, "Informar equipe Integração.");
			}

			return retorno;
		}         
		#endregion

        #region String de interação
        public static bool IdEnvioRecebido(int pidComandoDoVeiculo, string pidEnvioRecebido)
        {
            // Stores the identifier received for a send in the idExterno column of one CmdVeic
            // row, found by its cdCmdVeic key.
            bool retorno = false;

            try
            {
                BDTransaction oCon = new BDTransaction();
                if (oCon.AbreConexao())
                {
                    oCon.Comando.Parameters.Clear();
                    // The command id is passed in its string form, so 42 is sent as "42".
                    oCon.Comando.Parameters.AddWithValue("@cdCmdVeic", pidComandoDoVeiculo.ToString());
                    oCon.Comando.Parameters.AddWithValue("@idEnvioRecebido", pidEnvioRecebido);

                    retorno = oCon.executaSQL(@" UPDATE CmdVeic SET idExterno = @idEnvioRecebido WHERE cdCmdVeic = @cdCmdVeic", 1);
                    oCon.FechaConexao();
                }
            }
            catch (Exception err)
            {
                LogDecorrencias(true, Funcao.RecuperaCodigoEmpresaRastreamento(""), "Atualizar ultimo IdEvnido do Veículo",
                    "Ao realizar atualização", "Erro: " + err.Message, "Informar equipe de Integração.");
            }

            return retorno;
        }

        public static bool AtualizaUltimoIdEnvioDoComando(int pidComandoDoVeiculo, int pidEnvio)
        {
            // Stores the numeric send id in idEnvio, a different column from the idExterno written
            // by IdEnvioRecebido, for the CmdVeic row with the given key.
            bool retorno = false;

            try
            {
                BDTransaction oCon = new BDTransaction();
                if (oCon.AbreConexao())
                {
                    oCon.Comando.Parameters.AddWithValue("@cdCmdVeic", pidComandoDoVeiculo);                        
                    oCon.Comando.Parameters.AddWithValue("@idEnvio", pidEnvio);

                    // The result is whatever executaSQL reports for this update.
                    retorno = oCon.executaSQL(@" UPDATE CmdVeic SET idEnvio = @idEnvio WHERE cdCmdVeic = @cdCmdVeic", 1);
                    oCon.FechaConexao();
                }
            }
            catch (Exception err)
            {
                LogDecorrencias(true, Funcao.RecuperaCodigoEmpresaRastreamento(""), "Atualizar ultimo IdEvnido do Veículo",
                    "Ao realizar atualização", "Erro: " + err.Message, "Informar equipe de Integração.");
            }

            return retorno;
        }

        #endregion

        #region Atualiza Estouro Horas
        /// <summary>
        /// Ajusta as monitorações de Processo, 
        /// suspendendo temporariamente o alarme ou normalizando-o
        /// </summary>
        /// <param name="pcodigoProcesso"></param>
        /// <param name="pSituacao"></param>
        /// <returns></returns>
        public static bool AjustaMonitoracaoProcessos(int pcodigoProcesso, bool pSituacao)
        {
            // Switches the alarm of every ProcMonit row of a process between normal and
            // temporarily suspended.
            bool retorno = false;

            try
            {
                BDTransaction oCon = new BDTransaction();
                if (oCon.AbreConexao())
                {
                    // The defaults describe the suspended state. pSituacao false writes flAlarme 2
                    // with the suspension reminder, and true writes flAlarme 1 with an empty
                    // reminder, which replaces any earlier text.
                    int flAlarma = 2;
                    string dsLembrete = "Suspenso Temporariamente (Eq. Integração)";
                    if(pSituacao)
                    {
                        flAlarma = 1;
                        dsLembrete = string.Empty;
                    }

                    oCon.Comando.Parameters.Clear();
                    oCon.Comando.Parameters.AddWithValue("@cdProc", pcodigoProcesso);
                    oCon.Comando.Parameters.AddWithValue("@flAlarme", flAlarma);
                    oCon.Comando.Parameters.AddWithValue("@dsLembrete", dsLembrete);

                    retorno = oCon.executaSQL(@" UPDATE ProcMonit SET flAlarme = @flAlarme, 
                                                    dsLembrete = @dsLembrete WHERE cdProc = @cdProc", 1);
                    oCon.FechaConexao();
                }
            }
            catch (Exception err)
            {
                // The entry is logged against Funcao.codigoEmpRastreamento, unlike most other
                // methods here, which call Funcao.RecuperaCodigoEmpresaRastreamento.
                LogDecorrencias(true, Funcao.codigoEmpRastreamento, "Consulta MonitorarProcessos",
                        "Ao Realizar consulta", "Erro: " + err.Message, "Informar equipe Integração.");
            }

            return retorno;
        }
        #endregion

        #region Email Lista Negra
        /// <summary>
        /// Grava endereço de email na tabela de lista negra
        /// </summary>
        /// <param name="pendereçoEmail">parãmetro para endereço de email</param>
        /// <returns>Retorno do comando</returns>
        public static bool EmailNaListaNegra(string pendereçoEmail)
        {
            // Adds an email address to EmailListaNegra, stamped with the current time. No lookup
            // for an existing entry is made first, so a repeated address is inserted again unless
            // the table refuses it.
            bool retorno = false;

            try
            {
                BDTransaction oCon = new BDTransaction();
                if (oCon.AbreConexao())
                {
                    oCon.Comando.Parameters.AddWithValue("@dsEmail", pendereçoEmail);
                    oCon.Comando.Parameters.AddWithValue("@dtIncl", DateTime.Now);

                    // The result is whatever executaSQL reports, or false when the open or the
                    // insert throws.
                    retorno = oCon.executaSQL(@"Insert into EmailListaNegra(dsEmail,dtIncl) values(@dsEmail,@dtIncl)", 1);
                }
                oCon.FechaConexao();
            }
            catch(Exception err)
            {
                LogDecorrencias(true, Funcao.codigoEmpRastreamento, "Grava Email Lista Negra",
                    "Ao Realizar Gravação", "Erro: " + err.Message, "Informar equipe Integração.");
            }

            return retorno;
        }
        #endregion

    }
	#endregion
}
