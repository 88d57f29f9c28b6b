/*
 * Writes vehicle-monitoring records to SQL Server. These cover alerts for unsent commands and
 * missing sensors, checkpoints, accessories, changed vehicle fields, process timestamps and new
 * macro layouts. Every public method creates its own BDTransaction and opens the connection. It
 * binds values on the transaction's shared Comando, runs one or more statements, closes the
 * connection and returns a bool for the write. Reads and writes share that command, so parameters
 * are cleared and open readers closed between statements. Most methods first read the current row
 * and write only when a row is missing or a value differs. AtualizaDadosDoVeiculo builds one
 * UPDATE from the two AtualizaStringBuilderSQL overloads.
 */
using System;
using System.Web;
using System.Collections.Generic;
using System.Text;
using System.Web.Configuration;
using System.Data.SqlClient;
using System.Data;
using System.Configuration;

namespace ClasseBiblioteca
{
	/// <summary>
	/// Descrição resumida de Grava.
	/// </summary>
	public static partial class Grava
	{
        #region << Veiculos sem Resposta >>
        /// <summary>
        /// Método sobrecarregado que grava o status em monitnconf 
        /// e cria a flag de atualizado
        /// </summary>
        public static bool ComandoNaoEnviado(int pIdExterno, string pNomeComando, string pMotivo, DateTime pDataComando)
        {
            // Stays false on every early exit: no monitoring found, a rule that forbids the alert,
            // no positive priority, or a connection that does not open. It turns true only after
            // both inserts below have run.
            bool gravadoSucesso = false;

            // -1 means no NCONF key was read back. That skips the MonitNConf insert and leaves the
            // result false.
            int codigoNConf = -1;
            // The message joins the command name, reason and send date with newline separators.
            // The date comes from DateTime.ToString with the current culture, so its format
            // follows the machine's settings.
            string descricaoMotivo = "Comando não Enviado " + " \n " + "Descrição: " + pNomeComando + " \n " + " Motivo: " + pMotivo + " \n " + " Data de Envio: " + pDataComando.ToString();
            // A code of zero or less is treated as no monitoring for this external id, and nothing
            // is written.
            int codigoMonitoracao = Consulta.MonitoracaoDoComandoEnviado(pIdExterno);

            if (codigoMonitoracao > 0)
            {
                // The rule check and the priority lookup both use the ComandoNaoEnviado type,
                // which is also the type written to NCONF and MonitNConf below.
                if (Consulta.RegraPermiteGerarAlerta(codigoMonitoracao, Maskara.AlarmesNaoConformidades.ComandoNaoEnviado))
                {
                    // Only a positive priority lets the insert proceed; the value is stored as
                    // vlPrioridade on the new NCONF row.
                    int codigoPrioridade = Consulta.PrioridadeDeCores(Maskara.AlarmesNaoConformidades.ComandoNaoEnviado);

                    if (codigoPrioridade > 0)
                    {
                        // This method has no try block, so an exception from the lookups or from
                        // any SQL call reaches the caller instead of being logged.
                        BDTransaction bdTransaction = new BDTransaction();
                        if (bdTransaction.AbreConexao())
                        {
                            // The same command object serves every statement on this connection,
                            // so its parameter list is emptied before each new set is bound.
                            bdTransaction.Comando.Parameters.Clear();
                            bdTransaction.Comando.Parameters.AddWithValue("@cdTpNConf", Maskara.AlarmesNaoConformidades.ComandoNaoEnviado);
                            bdTransaction.Comando.Parameters.AddWithValue("@mmNConf", descricaoMotivo);
                            bdTransaction.Comando.Parameters.AddWithValue("@vlPrioridade", codigoPrioridade);

                            //Incluindo no NCONF
                            SqlDataReader dtrNConf = bdTransaction.executaSQLDataReader(" Insert Into NCONF(cdTpNConf, dtNConf, mmNConf, CdOp, cdOpIncl, dtAlter, dtIncl, flSituacao, vlPrioridade) " +
                                                                                        "values(@cdTpNConf, GetDate(), @mmNConf, 0, 0, GetDate(), GetDate(), 0, @vlPrioridade) SELECT @@IDENTITY AS numCdNConf ", 1);

                            // The insert batch ends with SELECT @@IDENTITY, so the reader's single
                            // row carries the key just generated for NCONF.
                            if (dtrNConf.HasRows)
                            {
                                dtrNConf.Read();
                                // The identity value goes through its string form before parsing;
                                // for example, a key of 1234 becomes "1234" and then the int 1234.
                                codigoNConf = int.Parse(dtrNConf["numCdNConf"].ToString());
                            }

                            // The reader has to be closed before the next command runs on this
                            // connection, because SqlClient allows only one open reader per
                            // connection unless multiple active result sets are enabled.
                            dtrNConf.Close();

                            //Incluindo no MonitNconf
                            if (codigoNConf > 0)
                            {
                                // Drops the NCONF parameters. @cdTpNConf is bound again with the
                                // same type, so both rows carry the same alert type.
                                bdTransaction.Comando.Parameters.Clear();
                                bdTransaction.Comando.Parameters.AddWithValue("@cdMonit", codigoMonitoracao);
                                bdTransaction.Comando.Parameters.AddWithValue("@cdNConf", codigoNConf);
                                bdTransaction.Comando.Parameters.AddWithValue("@cdTpNConf", Maskara.AlarmesNaoConformidades.ComandoNaoEnviado);
                                // Links the new NCONF row to the monitoring with flSituacao 0, the
                                // same situation value given to the NCONF row.
                                bdTransaction.executaSQL(" INSERT into MonitNConf(cdNConf, cdMonit, CdOp, flSituacao, cdTpnConf)\r\n" +
                                                         "\t\t\t\t\t\t\t\t\t\t\t\t  values(@cdNConf, @cdMonit, 0, 0, @cdTpNConf)", 1);

                                // Called only once the link row has been written, with the same
                                // monitoring code that both inserts used.
                                AtualizaNivelAlertaDaMonitoraco(codigoMonitoracao);

                                gravadoSucesso = true;
                            }
                            // The connection is closed only on this path, after both inserts; the
                            // method then returns the flag.
                            bdTransaction.FechaConexao();
                        }
                    }
                }
            }
            return gravadoSucesso;
        }
        #endregion

        #region << Veiculo sem Sensor >>
        /// <summary>
        /// Método sobrecarregado que grava o status em monitnconf 
        /// e cria a flag de atualizado
        /// </summary>
        public static bool VeiculoSemSensor(int pIdExterno, string pNomeComando, string pMotivo, DateTime pDataComando)
        {
            // Same result rule as ComandoNaoEnviado: false unless NCONF and MonitNConf both got a
            // row. Any exception in this block is logged, and the flag's current value is
            // returned.
            bool gravadoSucesso = false;

            int codigoNConf = -1;
            // The text matches the unsent-command message except for padded labels that line up
            // the colons.
            string descricaoMotivo = "Comando não Enviado  " + "\n" + "Descrição    : " + pNomeComando + "\n" + "Motivo       : " + pMotivo + "\n" + "Data de Envio: " + pDataComando.ToString();
            // Zero or less means no monitoring for this external id; then nothing is written and
            // no log entry is made.
            int codigoMonitoracao = Consulta.MonitoracaoDoComandoEnviado(pIdExterno);

            if (codigoMonitoracao > 0)
            {
                try
                {
                    // The permission rule and the priority are looked up with the
                    // ComandoNaoEnviado type, while the rows below are written with
                    // NaoPossuiSensor. Changing either side changes which configuration governs
                    // this alert.
                    if (Consulta.RegraPermiteGerarAlerta(codigoMonitoracao, Maskara.AlarmesNaoConformidades.ComandoNaoEnviado))
                    {
                        int codigoPrioridade = Consulta.PrioridadeDeCores(Maskara.AlarmesNaoConformidades.ComandoNaoEnviado);

                        if (codigoPrioridade > 0)
                        {
                            BDTransaction bdTransaction = new BDTransaction();
                            if (bdTransaction.AbreConexao())
                            {
                                bdTransaction.Comando.Parameters.Clear();
                                // NaoPossuiSensor is the type stored. The NCONF and MonitNConf
                                // rows both get flSituacao 10 instead of the 0 used for unsent
                                // commands.
                                bdTransaction.Comando.Parameters.AddWithValue("@cdTpNConf", Maskara.AlarmesNaoConformidades.NaoPossuiSensor);
                                bdTransaction.Comando.Parameters.AddWithValue("@mmNConf", descricaoMotivo);
                                bdTransaction.Comando.Parameters.AddWithValue("@vlPrioridade", codigoPrioridade);

                                //Incluindo no NCONF
                                SqlDataReader dtrNConf = bdTransaction.executaSQLDataReader("Insert Into NCONF(cdTpNConf, dtNConf, mmNConf, CdOp, cdOpIncl, dtAlter, dtIncl, flSituacao, vlPrioridade)" +
                                                                                            "values(@cdTpNConf, GetDate(), @mmNConf, 0, 0, GetDate(), GetDate(), 10, @vlPrioridade) SELECT @@IDENTITY AS numCdNConf ", 1);

                                // Here the MonitNConf insert is nested inside the HasRows check,
                                // so without a key row nothing further is written.
                                if (dtrNConf.HasRows)
                                {
                                    dtrNConf.Read();
                                    // A value whose string form is not numeric throws here and
                                    // lands in the catch below, which returns false.
                                    codigoNConf = Convert.ToInt32(dtrNConf["numCdNConf"].ToString());
                                    // Closed before the MonitNConf insert, because only one reader
                                    // may be open on the connection.
                                    dtrNConf.Close();

                                    //Incluindo no MonitNconf
                                    if (codigoNConf > 0)
                                    {
                                        bdTransaction.Comando.Parameters.Clear();
                                        bdTransaction.Comando.Parameters.AddWithValue("@cdMonit", codigoMonitoracao);
                                        bdTransaction.Comando.Parameters.AddWithValue("@cdNConf", codigoNConf);
                                        bdTransaction.Comando.Parameters.AddWithValue("@cdTpNConf", Maskara.AlarmesNaoConformidades.NaoPossuiSensor);
                                        // The link row repeats flSituacao 10 and the
                                        // NaoPossuiSensor type from the NCONF row.
                                        bdTransaction.executaSQL(" INSERT into MonitNConf(cdNConf, cdMonit, CdOp, flSituacao, cdTpnConf)\r\n" +
                                                                 "\t\t\t\t\t\t\t\t\t\t\t\t\t\tvalues(@cdNConf, @cdMonit, 0, 10, @cdTpNConf)", 1);

                                        AtualizaNivelAlertaDaMonitoraco(codigoMonitoracao);

                                        gravadoSucesso = true;
                                    }
                                }
                                bdTransaction.FechaConexao();
                            }
                        }
                    }
                }
                catch (Exception pExcecao)
                {
                    // Failures are logged through LogDecorrencias with the company code returned
                    // by Funcao.RecuperaCodigoEmpresaRastreamento for an empty string. The method
                    // then returns the flag as it stood.
                    LogDecorrencias(true, Funcao.RecuperaCodigoEmpresaRastreamento(""), "Consulta veículo sem sensor",
                        "Ao consulta",
                        "Erro: " + pExcecao.Message, "Informar equipe de Integração.");
                }
            }
            return gravadoSucesso;
        }
        #endregion

        /// <summary>
        /// Grava cheoint de monitoração.
        /// </summary>
        /// <param name="pcodigoMonitoracao">Código da monitoração (do veículo).</param>
        /// <param name="pdescricaoMotivo">Descrição do check point.</param>
        public static bool CheckPoint(int pcodigoMonitoracao, string pdescricaoMotivo)
        {
            // Returns the insert's own executaSQL result. It is false when the connection does not
            // open or an exception is logged.
            bool gravadoSucesso = false;

            try
            {
                BDTransaction bdTransaction = new BDTransaction();
                if (bdTransaction.AbreConexao())
                {
                    // The monitoring code is bound as a string, so SQL Server converts it to the
                    // column type when inserting.
                    bdTransaction.Comando.Parameters.AddWithValue("@cdMonit", pcodigoMonitoracao.ToString());
                    bdTransaction.Comando.Parameters.AddWithValue("@dsDesc", pdescricaoMotivo);

                    // cdPonto and CdCid are written as NULL and flOrigem as 0. The three dates
                    // take the database server's time from getdate().
                    gravadoSucesso = bdTransaction.executaSQL(" INSERT INTO MONITCHECKPOINT(cdMonit,CdOp,cdPonto,CdCid,dtCheckPoint,dsDesc,flOrigem,dtIncl,dtAlter)\r\n" +
                                                              "\t\t\t\t\t\t\t\t\t VALUES (@cdMonit,0,null,null,getdate(),@dsDesc,0,getdate(),getdate())", 1);

                    bdTransaction.FechaConexao();
                }
            }
            catch (Exception pExcecao)
            {
                LogDecorrencias(true, Funcao.RecuperaCodigoEmpresaRastreamento(""), "Grava CheckPoint", "Ao realizar gravação",
                    "Erro: " + pExcecao.Message, "Informar equipe de Integração.");
            }

            return gravadoSucesso;
        }

        /// <summary>
        /// Grava lista de acessorios
        /// </summary>
        /// <param name="pcodigoEmpRastrea"></param>
        /// <param name="pnumeroAcessorio"></param>
        /// <param name="pnomeAcessorio"></param>
        /// <returns></returns>
        public static bool ListaAcessorios(int pcodigoEmpRastrea, int pnumeroAcessorio, string pnomeAcessorio)
        {
            // True only when a new AcessorioTecnologia row was inserted. An accessory number
            // already registered for the company returns false without writing.
            bool gravadoSucesso = false;

            try
            {
                BDTransaction bdTransaction = new BDTransaction();
                if (bdTransaction.AbreConexao())
                {
                    bdTransaction.Comando.Parameters.Clear();
                    bdTransaction.Comando.Parameters.AddWithValue("@cdEmpRastrea", pcodigoEmpRastrea);
                    bdTransaction.Comando.Parameters.AddWithValue("@nrtpacesstecn", pnumeroAcessorio);

                    // The lookup key is company plus accessory number, so the same number can
                    // exist once per company.
                    SqlDataReader dtrAcessorio = bdTransaction.selectDataReader(" Select nrtpacesstecn from AcessorioTecnologia (nolock)\r\n" +
                                                                                "\t\t\t\t\t  \t\t   \t\t        Where cdEmpRastrea = @cdEmpRastrea and nrtpacesstecn = @nrtpacesstecn");
                    // With no match the reader is closed first, because the insert reuses the same
                    // connection and command.
                    if (!dtrAcessorio.HasRows)
                    {
                        //Caso não tenha inclui em ACESSORIOTECNOLOGIA.
                        if (!dtrAcessorio.IsClosed)
                            dtrAcessorio.Close();
                        bdTransaction.Comando.Parameters.Clear();
                        bdTransaction.Comando.Parameters.AddWithValue("@cdEmpRastrea", pcodigoEmpRastrea);
                        // The number is bound as a string here but as an int in the lookup above.
                        bdTransaction.Comando.Parameters.AddWithValue("@nrTpAcessTecn", pnumeroAcessorio.ToString());
                        bdTransaction.Comando.Parameters.AddWithValue("@dsTpAcess", pnomeAcessorio);
                        gravadoSucesso = bdTransaction.executaSQL(" Insert into AcessorioTecnologia(cdEmpRastrea,nrTpAcessTecn,dsTpAcess,dtIncl,cdOp,dtAltr)\r\n" +
                                                                  "\t\t\t     \t\t\t\t\t   values(@cdEmpRastrea,@nrTpAcessTecn,@dsTpAcess,getdate(),0,getdate())", 1);
                    }
                }
                // This close sits outside the AbreConexao check, so it runs whether or not the
                // connection opened.
                bdTransaction.FechaConexao();
            }
            catch (Exception pExcecao)
            {
                // Logs with the caller's company code rather than one looked up from Funcao.
                LogDecorrencias(true, pcodigoEmpRastrea, "Atualiza acessorio da tecnologia",
                    "Ao atualizar",
                    "Erro: " + pExcecao.Message, "Informar equipe Integração.");

                // Returns the flag as it stood when the exception hit, the same value the final
                // return would give.
                return gravadoSucesso;
            }

            return gravadoSucesso;
        }

        /// <summary>
        /// Grava acessorio no veiculo
        /// </summary>
        /// <param name="pcodigoEmpRastrea"></param>
        /// <param name="pcodigoVeiculo"></param>
        /// <param name="pacessorioOpen"></param>
        /// <returns></returns>
        public static bool AcessoriosNoVeiculo(int pcodigoEmpRastrea, int pcodigoVeiculo, int pacessorioOpen)
        {
            // True only when a new AcessVeic row was written. An existing pairing, or a
            // temperature sensor that is refused, returns false.
            bool gravadoSucesso = false;

            try
            {

                BDTransaction bdTransaction = new BDTransaction();
                if (bdTransaction.AbreConexao())
                {
                    bdTransaction.Comando.Parameters.Clear();
                    bdTransaction.Comando.Parameters.AddWithValue("@cdVeic", pcodigoVeiculo);
                    bdTransaction.Comando.Parameters.AddWithValue("@cdtpAcess", pacessorioOpen);

                    // Rows come back only if the vehicle exists in Veiculo and already has this
                    // accessory type; the inner join drops pairings whose vehicle row is missing.
                    SqlDataReader dtrAcessoriosVeiculo = bdTransaction.selectDataReader(" Select ac.cdTpAcess,v.cdEnderRastr from AcessVeic ac (NOLOCK) \r\n" +
                                                                                        "\t\t                                                 INNER JOIN dbo.Veiculo v (NOLOCK) ON ac.cdVeic = v.cdVeic\t \r\n" +
                                                                                        "\t\t                                                 WHERE v.cdVeic\t= @cdVeic and ac.cdTpAcess = @cdtpAcess");

                    // Only the no-match case can insert; an accessory already on the vehicle is
                    // left as it is.
                    if (!dtrAcessoriosVeiculo.HasRows)
                    {
                        dtrAcessoriosVeiculo.Close();

                        //Verifica se o acessorio pode ser gravado no veiculo
                        bool pPodeInserirAcessorio = true;

                        // Only the temperature-sensor accessory gets an extra check,
                        // Consulta.CarroceriaPossueSensorTemperatura for this vehicle. Every other
                        // accessory type is allowed.
                        if (pacessorioOpen == Maskara.Acessorios.SensorTemperatura)
                            pPodeInserirAcessorio = Consulta.CarroceriaPossueSensorTemperatura(pcodigoVeiculo);

                        if (pPodeInserirAcessorio)
                        {
                            
                            bdTransaction.Comando.Parameters.Clear();
                            bdTransaction.Comando.Parameters.AddWithValue("@cdVeic", pcodigoVeiculo);
                            bdTransaction.Comando.Parameters.AddWithValue("@cdtpAcess", pacessorioOpen);
                            // vlAcessVeic is written as NULL; dtIncl, dtAlter and dtUltVerificacao
                            // all come from getdate().
                            gravadoSucesso = bdTransaction.executaSQL(" Insert Into Acessveic(cdveic,cdtpAcess,vlAcessVeic,dtIncl,cdOp,dtAlter,dtUltVerificacao)\r\n" +
                                                                      "\t\t\t     \t\t\t\t\t\t\t         values(@cdveic,@cdtpAcess,Null,getdate(),0,getdate(),getdate()) ", 1);
                        }
                    }
                    bdTransaction.FechaConexao();
                }
            }
            catch (Exception pExcecao)
            {
                // Logs with the caller's company code and returns the flag, which is false unless
                // the insert had already reported success.
                LogDecorrencias(true, pcodigoEmpRastrea, "Grava Acessório veículo",
                    "Ao Gravar",
                    "Erro: " + pExcecao.Message, "Informar equipe Integração.");

                return gravadoSucesso;
            }
            return gravadoSucesso;
        }


        /// <summary>
        /// Grava alertas de nivel de seguraca
        /// que ocorrem de 30 em 30 minutos dentro do log
        /// /// </summary>
        public static bool AtualizaNiveSeguranca(int pCodigoEmpRastreamento, string pCodigoRastreador, string pNumeroNivelSeguraca)
        {
            // True only when the stored level differed and the UPDATE reported success. An unknown
            // tracker or an unchanged level returns false.
            bool gravadoSucesso = false;

            try
            {
                BDTransaction bdTransaction = new BDTransaction();
                if (bdTransaction.AbreConexao())
                {
                    bdTransaction.Comando.Parameters.Clear();
                    bdTransaction.Comando.Parameters.AddWithValue("@CdEmpRastrea", pCodigoEmpRastreamento);
                    // A null tracker address is bound as an empty string, so it matches only rows
                    // whose cdEnderRastr is empty.
                    bdTransaction.Comando.Parameters.AddWithValue("@cdEnderRastr", pCodigoRastreador ?? string.Empty);
                    // The vehicle is found by company plus tracker address. If several rows match,
                    // only the first one read is compared and updated.
                    SqlDataReader dtrVeiculo = bdTransaction.selectDataReader(" SELECT cdVeic,nrContaEmpRastr,nrNivelSeg,nrVersaoFirmware,dsServidor " +
                                                                              "  from Veiculo (NOLOCK)" +
                                                                              "\t\t\t\t\t\t\t WHERE CdEmpRastrea = @CdEmpRastrea" +
                                                                              " AND cdEnderRastr = @cdEnderRastr");

                    if (dtrVeiculo.HasRows)
                    {
                        if (dtrVeiculo.Read())
                        {
                            string codigoVeiculo = dtrVeiculo["cdVeic"].ToString();
                            // A NULL level reads as an empty string, so any non-empty new level
                            // counts as a change.
                            string numeroNivelSeguraca = dtrVeiculo["nrNivelSeg"].ToString();

                            // The comparison is on strings. Stored "2" with given "3" triggers the
                            // update, and "2" with "02" also differs. A null level throws here,
                            // and the catch logs it.
                            if (numeroNivelSeguraca != pNumeroNivelSeguraca.ToString())
                            {
                                // Closed before the UPDATE, because a command cannot run while
                                // this reader is open. The later Close on the already closed
                                // reader has no effect.
                                dtrVeiculo.Close();
                                bdTransaction.Comando.Parameters.Clear();
                                bdTransaction.Comando.Parameters.AddWithValue("@cdVeic", codigoVeiculo);
                                bdTransaction.Comando.Parameters.AddWithValue("@nrNivelSeg", pNumeroNivelSeguraca.ToString());
                                // The update targets the cdVeic just read, not the tracker
                                // address, so only that one vehicle row changes.
                                gravadoSucesso = bdTransaction.executaSQL(" UPDATE Veiculo set nrNivelSeg = @nrNivelSeg " +
                                                                          "WHERE cdVeic = @cdVeic", 1);
                            }
                        }
                    }
                    dtrVeiculo.Close();
                    bdTransaction.FechaConexao();
                }
            }
            catch (Exception pExcecao)
            {
                LogDecorrencias(true, pCodigoEmpRastreamento, "Atualiza Dados do Veiculo",
                    "Ao Atualizar NivelSeg do Veículo: ", "Erro: " + pExcecao.Message, "Informar equipe de Integração.");
                return gravadoSucesso;
            }
            return gravadoSucesso;
        }

        /// <summary>
        /// Grava alertas de versões e fonte de posicao
        /// que ocorrem de 30 em 30 minutos dentro do log
        /// /// </summary>
        public static bool AtualizaDadosDoVeiculo(int pcodigoEmpRastrea, string pcodigoRastreador, string pnumeroContaEmpRastrea,
            string pnumeroContaEmpRastrea2, string pnumeroNivelSeguraca, string pnumeroVersaoFirmware, string pdescricaoServidor, int? pveiculoIniciouViagem, int pRastreadorGprs, int pRastreadorSatelite, int ppossuiIE, int ppermiteIE, int ppermiteEnvioDeComandos, int pcdContaTecCli = -1, int pPossuiTelemetria = -1, string pcodigoModeloEquip = null, string pdescricaoModeloEquip = null)
        {
            // The flag reflects only the combined UPDATE. It stays false when the tracker is
            // unknown, nothing differs or an exception is logged, and the model insert's result
            // never changes it.
            bool gravadoSucesso = false;

            try
            {
                BDTransaction bdTransaction = new BDTransaction();
                if (bdTransaction.AbreConexao())
                {
                    bdTransaction.Comando.Parameters.Clear();
                    bdTransaction.Comando.Parameters.AddWithValue("CdEmpRastrea", pcodigoEmpRastrea);
                    bdTransaction.Comando.Parameters.AddWithValue("cdEnderRastr", pcodigoRastreador);

                    // Vehicle found by company plus tracker address; only the first row read is
                    // compared and updated.
                    SqlDataReader dtrVeiculo = bdTransaction.selectDataReader(" SELECT cdVeic,nrContaEmpRastr,nrContaEmpRastr2,nrNivelSeg,nrVersaoFirmware,\r\n" +
                                                                              "\t\t\t\t\t\t\t\t\t\t dsServidor,flTpRastGPRS,flTpRastSatelital,flPossuiIE,flPermiteIE,\r\n" +
                                                                              "\t\t\t\t\t\t\t\t\t\t flPermiteEnviarComando,cdModeloEquip,flPossuiTelemetria, cdContaTecCli\r\n" +
                                                                              "\t\t\t\t\t                                 from Veiculo (NOLOCK)\t\t\t\t\t\t\r\n" +
                                                                              "\t\t\t\t\t\t\t\t         WHERE CdEmpRastrea = @CdEmpRastrea AND cdEnderRastr = @cdEnderRastr");

                    if (dtrVeiculo.HasRows)
                    {
                        if (dtrVeiculo.Read())
                        {
                            //Instanciando as variáveis de acordo com o campos
                            string numeroContaEmpRastrea = dtrVeiculo["nrContaEmpRastr"].ToString();
                            string numeroContaEmpRastrea2 = dtrVeiculo["nrContaEmpRastr2"].ToString();
                            string numeroNivelSeguraca = dtrVeiculo["nrNivelSeg"].ToString();
                            string numeroVersaoFirmware = dtrVeiculo["nrVersaoFirmware"].ToString();
                            string descricaoServidor = dtrVeiculo["dsServidor"].ToString();
                            string codigoVeiculo = dtrVeiculo["cdVeic"].ToString();
                            // NULL flag columns read as "" and become 0, so a stored NULL with a
                            // given 0 counts as unchanged and is not written. A non-numeric stored
                            // value throws and is logged.
                            int codigoRastreadorGPRS = dtrVeiculo["flTpRastGPRS"].ToString() == "" ? 0 : int.Parse(dtrVeiculo["flTpRastGPRS"].ToString());
                            int codigoRastreadorSatelite = dtrVeiculo["flTpRastSatelital"].ToString() == "" ? 0 : int.Parse(dtrVeiculo["flTpRastSatelital"].ToString());
                            int codigoIE = dtrVeiculo["flPossuiIE"].ToString() == "" ? 0 : int.Parse(dtrVeiculo["flPossuiIE"].ToString());
                            int codigoPermiteIE = dtrVeiculo["flPermiteIE"].ToString() == "" ? 0 : int.Parse(dtrVeiculo["flPermiteIE"].ToString());
                            int codigoPermiteEnviarComando = dtrVeiculo["flPermiteEnviarComando"].ToString() == "" ? 0 : int.Parse(dtrVeiculo["flPermiteEnviarComando"].ToString());
                            string codModeloEquip = dtrVeiculo["cdModeloEquip"].ToString();
                            // Checked against DBNull directly instead of an empty string, with the
                            // same outcome: NULL becomes 0.
                            int flPossuiTelemetria = dtrVeiculo["flPossuiTelemetria"] == DBNull.Value ? 0 : Convert.ToInt32(dtrVeiculo["flPossuiTelemetria"]);

                            //Todos comandos sql serão montados neste stringbuilder e executado em
                            //uma única chamada do método.
                            StringBuilder sbSQL = new StringBuilder();
                            List<SqlParameter> parametrosSQL = new List<SqlParameter>();

                            //Verificando o novo valor dos campos e atualizando o stringbuilder para executar o comando de update
                            if (pnumeroContaEmpRastrea != null && numeroContaEmpRastrea != pnumeroContaEmpRastrea)
                            {
                                // For string fields, null means leave the column alone, and only
                                // text that differs from the stored text is written. A differing
                                // empty string becomes a NULL assignment: stored "A1" with ""
                                // writes nrContaEmpRastr = NULL, while stored NULL with "" is
                                // equal and skipped.
                                AtualizaStringBuilderSQL(ref sbSQL, parametrosSQL, pnumeroContaEmpRastrea, "nrContaEmpRastr");
                            }

                            if (pnumeroContaEmpRastrea2 != null && numeroContaEmpRastrea2 != pnumeroContaEmpRastrea2)
                            {
                                AtualizaStringBuilderSQL(ref sbSQL, parametrosSQL, pnumeroContaEmpRastrea2, "nrContaEmpRastr2");
                            }

                            if (pnumeroNivelSeguraca != null && numeroNivelSeguraca != pnumeroNivelSeguraca)
                            {
                                AtualizaStringBuilderSQL(ref sbSQL, parametrosSQL, pnumeroNivelSeguraca, "nrNivelSeg");
                            }

                            if (pnumeroVersaoFirmware != null && numeroVersaoFirmware != pnumeroVersaoFirmware)
                            {
                                AtualizaStringBuilderSQL(ref sbSQL, parametrosSQL, pnumeroVersaoFirmware, "nrVersaoFirmware");
                            }

                            if (pdescricaoServidor != null && descricaoServidor != pdescricaoServidor)
                            {
                                AtualizaStringBuilderSQL(ref sbSQL, parametrosSQL, pdescricaoServidor, "dsServidor");
                            }

                            // For the int fields -1 means leave the column alone; any other value
                            // is written only when it differs from the stored one.
                            if (pRastreadorGprs != -1 && codigoRastreadorGPRS != pRastreadorGprs)
                            {
                                AtualizaStringBuilderSQL(ref sbSQL, pRastreadorGprs, "flTpRastGPRS");
                            }

                            if (pRastreadorSatelite != -1 && codigoRastreadorSatelite != pRastreadorSatelite)
                            {
                                AtualizaStringBuilderSQL(ref sbSQL, pRastreadorSatelite, "flTpRastSatelital");
                            }

                            // flIniciouViagem is not read from the row, so any value other than
                            // null or -1 is written even when the column already holds it.
                            if (pveiculoIniciouViagem != null && pveiculoIniciouViagem != -1)
                            {
                                AtualizaStringBuilderSQL(ref sbSQL, (int)pveiculoIniciouViagem, "flIniciouViagem");
                            }

                            if (ppossuiIE != -1 && codigoIE != ppossuiIE)
                            {
                                AtualizaStringBuilderSQL(ref sbSQL, ppossuiIE, "flPossuiIE");
                            }

                            if (ppermiteIE != -1 && codigoPermiteIE != ppermiteIE)
                            {
                                AtualizaStringBuilderSQL(ref sbSQL, ppermiteIE, "flPermiteIE");
                            }

                            if (ppermiteEnvioDeComandos != -1 && codigoPermiteEnviarComando != ppermiteEnvioDeComandos)
                            {
                                AtualizaStringBuilderSQL(ref sbSQL, ppermiteEnvioDeComandos, "flPermiteEnviarComando");
                            }

                            // This column has no comparison with the stored value, so any value
                            // other than -1 is always written; the default of -1 leaves it alone.
                            if (pcdContaTecCli != -1)
                            {
                                AtualizaStringBuilderSQL(ref sbSQL, pcdContaTecCli, "cdContaTecCli");
                            }

                            // Unlike the other string columns, a null or empty model code never
                            // clears cdModeloEquip; it only skips the field.
                            if (!string.IsNullOrEmpty(pcodigoModeloEquip))
                            {
                                if (codModeloEquip != pcodigoModeloEquip)
                                {
                                    AtualizaStringBuilderSQL(ref sbSQL, parametrosSQL, pcodigoModeloEquip, "cdModeloEquip");
                                }
                            }

                            // The stored NULL was turned into 0 above, so a given 0 against a NULL
                            // column is skipped.
                            if (pPossuiTelemetria != -1 && flPossuiTelemetria != pPossuiTelemetria)
                            {
                                AtualizaStringBuilderSQL(ref sbSQL, pPossuiTelemetria, "flPossuiTelemetria");
                            }

                            // When no field differed nothing runs, and the flag stays false.
                            if (sbSQL.Length > 0)
                            {
                                // The header is inserted after the newline but also at position 0,
                                // so it ends up in front of the newline, followed by the clauses.
                                sbSQL.Insert(0, Environment.NewLine);
                                sbSQL.Insert(0, "UPDATE Veiculo SET");
                                // Each clause ended with a comma and a newline. Cutting 1 +
                                // NewLine.Length characters drops the last of both; on Windows
                                // that is three characters, the comma plus "\r\n".
                                sbSQL.Length = sbSQL.Length - 1 - Environment.NewLine.Length; // Remove a última virgula que acabou de ser inserida.
                                sbSQL.AppendLine();
                                // cdVeic comes from the row just read and goes into the text. For
                                // one changed level the statement becomes "UPDATE Veiculo SET", "
                                // nrNivelSeg = @nrNivelSeg", "WHERE cdVeic = 57" on three lines.
                                sbSQL.AppendFormat("WHERE cdVeic = {0}", codigoVeiculo);

                                // The reader must be closed before the UPDATE runs on the same
                                // connection.
                                dtrVeiculo.Close();

                                bdTransaction.Comando.Parameters.Clear();
                                // Only string clauses added parameters; int clauses are literals
                                // in the text. The list can therefore be empty even when the
                                // statement has content.
                                bdTransaction.Comando.Parameters.AddRange(parametrosSQL.ToArray());
                                gravadoSucesso = bdTransaction.executaSQL(sbSQL.ToString(), 1);

                                /*
                                 * Caso o Modelo de Equipamento seja informando é verificado se o modelo
                                 * de equipamento que está no comando 3302 existe na base de dados local
                                 * caso não exista é inserido na base
                                */
                                if (!string.IsNullOrEmpty(pcodigoModeloEquip))
                                {
                                    // Runs whenever a model code was given and some field changed,
                                    // even if the model code itself matched the stored one. A call
                                    // where nothing differed never gets here.
                                    bdTransaction.Comando.Parameters.Clear();
                                    bdTransaction.Comando.Parameters.AddWithValue("@cdEmpRastrea", pcodigoEmpRastrea);
                                    bdTransaction.Comando.Parameters.AddWithValue("@cdModeloEquip", pcodigoModeloEquip);
                                    // A null description is stored as an empty string.
                                    bdTransaction.Comando.Parameters.AddWithValue("@dsModeloEquip", pdescricaoModeloEquip ?? string.Empty);
                                    StringBuilder sbSQLAdicionarModeloEquip = new StringBuilder();
                                    // The guard keys on company plus model code, so an already
                                    // registered model keeps its description.
                                    sbSQLAdicionarModeloEquip.Append("IF(NOT EXISTS(SELECT cdModeloEquip FROM ModeloEquip(NOLOCK) WHERE cdEmpRastrea = @cdEmpRastrea AND cdModeloEquip = @cdModeloEquip))");
                                    sbSQLAdicionarModeloEquip.AppendLine();
                                    sbSQLAdicionarModeloEquip.Append(" INSERT INTO ModeloEquip(cdEmpRastrea, cdModeloEquip, dsModeloEquip) VALUES(@cdEmpRastrea, @cdModeloEquip, @dsModeloEquip)");
                                    // The result of this insert is not kept; the flag still
                                    // reflects only the UPDATE.
                                    bdTransaction.executaSQL(sbSQLAdicionarModeloEquip.ToString(), 1);
                                }
                            }
                        }
                    }
                    // After the Close inside the update branch, this second Close has no further
                    // effect.
                    dtrVeiculo.Close();
                    bdTransaction.FechaConexao();
                }
            }
            catch (Exception pExcecao)
            {
                // Logged with the caller's company code. The flag returned keeps whatever value it
                // held when the exception occurred.
                LogDecorrencias(true, pcodigoEmpRastrea, "Atualizar Dados do Veículo", "Ao realizar atualização",
                                "Erro: " + pExcecao.Message, "Informar equipe de Integração.");
            }
            return gravadoSucesso;
        }

        /// <summary>
        /// Método para incluir a clausula que faz um update para um campo caso seja setado um novo valor dentro de um stringbuilder
        /// que constrói um SQL
        /// </summary>
        /// <param name="sbSQL">Chamada por referência para se fazer o append dos parametros na SQL</param>
        /// <param name="parametros">Lista que recebe o parâmetro com o novo valor</param>
        /// <param name="valor">Novo valor para o campo</param>
        /// <param name="campo">Nome do campo</param>
        private static void AtualizaStringBuilderSQL(ref StringBuilder sbSQL, List<SqlParameter> parametros, string valor, string campo)
        {
            // Non-empty values go through a parameter named after the column. ("X7",
            // "cdModeloEquip") appends "  cdModeloEquip = @cdModeloEquip," and adds @cdModeloEquip
            // = "X7". Because the column name is also the parameter name, a column passed twice in
            // one statement would add a duplicate parameter name.
            if (!string.IsNullOrEmpty(valor))
            {
                sbSQL.Append("  " + campo + " = @" + campo + ",");
                parametros.Add(new SqlParameter("@" + campo, valor));
            }
            else
                sbSQL.Append("  " + campo + " = NULL,");
            // Every clause ends with a comma and a newline, which the caller relies on when
            // trimming the last one.
            sbSQL.AppendLine();
        }

        /// <summary>
        /// Método para incluir a clausula que faz um update para um campo caso seja setado um novo valor dentro de um stringbuilder
        /// que constrói um SQL
        /// </summary>
        /// <param name="sbSQL">Chamada por referência para se fazer o append dos parametros na SQL</param>
        /// <param name="valor">Novo valor para o campo</param>
        /// <param name="campo">Nome do campo</param>
        private static void AtualizaStringBuilderSQL(ref StringBuilder sbSQL, int valor, string campo)
        {
            // The value is formatted into the SQL text instead of being bound. (5, "flPossuiIE")
            // appends "  flPossuiIE = 5,", and -1 would give "= -1,".
            sbSQL.AppendFormat("  " + campo + " = {0},", valor.ToString());
            sbSQL.AppendLine();
        }

        /// <summary>
        /// Grava os sensores
        /// </summary>
        /// <param name="psensor1"></param>
        /// <param name="psensor2"></param>
        /// <param name="psensor3"></param>
        /// <param name="psensor4"></param>
        /// <returns></returns>
        public static bool AtualizaSensorDoVeiculo(int pcodigoEmpRastrea, string pcodigoRastreador, string psensor1, string psensor2, string psensor3, string psensor4)
        {
            // True only when at least one of the four sensors changed and the UPDATE succeeded.
            bool gravadoSucesso = false;

            try
            {
                //Padronizando de sentivo a caixa alta e caixa baxa
                psensor1 = psensor1.ToUpper();
                // A null sensor argument throws at its ToUpper before any connection opens. The
                // catch logs it and the method returns false.
                psensor2 = psensor2.ToUpper();
                psensor3 = psensor3.ToUpper();
                psensor4 = psensor4.ToUpper();

                BDTransaction bdTransaction = new BDTransaction();
                if (bdTransaction.AbreConexao())
                {
                    SqlDataReader dtrVeiculo = null;
                    bdTransaction.Comando.Parameters.Clear();
                    bdTransaction.Comando.Parameters.AddWithValue("@CdEmpRastrea", pcodigoEmpRastrea);
                    // A null tracker address is bound as an empty string, matching only rows whose
                    // address is empty.
                    bdTransaction.Comando.Parameters.AddWithValue("@cdEnderRastr", pcodigoRastreador ?? string.Empty);
                    dtrVeiculo = bdTransaction.selectDataReader(" SELECT cdVeic,dsSensor1,dsSensor2,dsSensor3,dsSensor4 " +
                                                                " from Veiculo (NOLOCK)" +
                                                                "\t\t\t\t\t WHERE CdEmpRastrea = @CdEmpRastrea" +
                                                                " AND cdEnderRastr = @cdEnderRastr");
                    if (dtrVeiculo.HasRows)
                    {
                        if (dtrVeiculo.Read())
                        {
                            // Stored values are uppercased too, and NULL reads as "". So stored
                            // "porta" with given "PORTA" compares equal and nothing is written,
                            // and stored NULL with given "" also matches.
                            string sensor1 = dtrVeiculo["dsSensor1"].ToString().ToUpper();
                            string sensor2 = dtrVeiculo["dsSensor2"].ToString().ToUpper();
                            string sensor3 = dtrVeiculo["dsSensor3"].ToString().ToUpper();
                            string sensor4 = dtrVeiculo["dsSensor4"].ToString().ToUpper();
                            string codigoVeiculo = dtrVeiculo["cdVeic"].ToString();

                            // A difference in any one sensor rewrites all four columns with the
                            // uppercased inputs, so the stored text ends up in upper case.
                            if (psensor1 != sensor1 || psensor2 != sensor2 || psensor3 != sensor3 || psensor4 != sensor4)
                            {
                                dtrVeiculo.Close();
                                bdTransaction.Comando.Parameters.Clear();
                                bdTransaction.Comando.Parameters.AddWithValue("@cdVeic", codigoVeiculo);
                                bdTransaction.Comando.Parameters.AddWithValue("@dsSensor1", psensor1);
                                bdTransaction.Comando.Parameters.AddWithValue("@dsSensor2", psensor2);
                                bdTransaction.Comando.Parameters.AddWithValue("@dsSensor3", psensor3);
                                bdTransaction.Comando.Parameters.AddWithValue("@dsSensor4", psensor4);
                                // dtAlterSensores takes DateTime.Now from the application machine,
                                // unlike the getdate() used by the other writes in this class.
                                bdTransaction.Comando.Parameters.AddWithValue("@dtAlterSensores", DateTime.Now);
                                gravadoSucesso = bdTransaction.executaSQL(" UPDATE Veiculo set dsSensor1= @dsSensor1,\r\n" +
                                                                          "\t\t\t\t\t\t\t\t\t\t\t\t\t\tdsSensor2= @dsSensor2,\r\n" +
                                                                          "\t\t\t\t\t\t\t\t\t\t\t\t\t\tdsSensor3= @dsSensor3,\r\n" +
                                                                          "\t\t\t\t\t\t\t\t\t\t\t\t\t\tdsSensor4= @dsSensor4,\r\n" +
                                                                          "\t\t\t\t\t\t\t\t\t\t\t\t\t\tdtAlterSensores=@dtAlterSensores\r\n" +
                                                                          "\t\t\t\t\t\t\t\t\t\t\t\tWHERE cdVeic = @cdVeic", 1);
                            }
                        }
                    }
                    // Covers the no-change and no-row paths; after the Close before the UPDATE it
                    // has no effect.
                    dtrVeiculo.Close();
                    bdTransaction.FechaConexao();
                }
            }
            catch (Exception pExcecao)
            {
                LogDecorrencias(true, pcodigoEmpRastrea, "Atualizar sesnsor do Veículo", "Ao realizar atualização",
                    "Erro: " + pExcecao.Message, "Informar equipe de Integração.");
            }

            return gravadoSucesso;
        }

        /// <summary>
        /// Grava o layout dos veiculos
        /// </summary>
        /// <param name="pcodigoEmpRastreamento"></param>
        /// <param name="pcodigoVeiculo"></param>
        /// <param name="pNumeroLayout"></param>
        /// <returns></returns>
        public static bool AtualizaLayoutDoVeiculo(int pcodigoEmpRastreamento, int pcodigoVeiculo, int pNumeroLayout)
        {
            // The update runs without reading the current value first, so the result is the
            // executaSQL outcome alone.
            bool gravadoSucesso = false;

            try
            {
                BDTransaction bdTransaction = new BDTransaction();
                if (bdTransaction.AbreConexao())
                {
                    bdTransaction.Comando.Parameters.AddWithValue("@cdVeic", pcodigoVeiculo.ToString());
                    // The layout number goes into nrContaEmpRastr, the column
                    // AtualizaDadosDoVeiculo fills from pnumeroContaEmpRastrea, so each method
                    // overwrites what the other wrote. Both values are bound as strings.
                    bdTransaction.Comando.Parameters.AddWithValue("@nrContaEmpRastr", pNumeroLayout.ToString());
                    gravadoSucesso = bdTransaction.executaSQL(" UPDATE Veiculo set nrContaEmpRastr = @nrContaEmpRastr WHERE cdVeic = @cdVeic", 1);
                    bdTransaction.FechaConexao();
                }
            }
            catch (Exception pExcecao)
            {
                LogDecorrencias(true, pcodigoEmpRastreamento, "Atualizar Layout do Veículo", "Ao realizar atualização",
                                "Erro: " + pExcecao.Message, "Informar equipe de Integração.");
            }

            return gravadoSucesso;
        }

        /// <summary>
        /// Grava a data de inicio e data do ultimo recebimento
        /// do processo de monitoração
        /// </summary>
        /// <param name="pCodigoProcesso">Codigo do Processo</param>
        /// <param name="pDataInicio">Começo do processo</param>
        /// <param name="pDataUltimaExecucao">Ultima Execucao</param>
        /// <param name="pDataUltimoRecebimento">Ultimo recebimento de Pacote</param>
        /// <param name="pDataUltimaGravacao">Data de ultima gravacao na posição</param>
        /// <returns>Verdadeiro se a atualização foi gravada</returns>
        public static bool AtualizaProcessosMonitoracao(int pCodigoProcesso, DateTime pDataInicio, DateTime pDataUltimaExecucao, DateTime pDataUltimoRecebimento, DateTime pDataUltimaGravacao)
        {
            // True when the UPDATE reports success. It is false when the connection fails or an
            // exception is logged.
            bool gravadoSucesso = false;

            try
            {
                BDTransaction bdTransaction = new BDTransaction();
                if (bdTransaction.AbreConexao())
                {
                    bdTransaction.Comando.Parameters.Clear();
                    // The int process code is concatenated into the text. The result is a
                    // DataTable rather than a reader, so nothing has to be closed before the
                    // UPDATE.
                    DataTable dtbProc = bdTransaction.selectDataTable(" SELECT dtultreceb, dtultgrava FROM dbo.ProcMonit\t(nolock)" +
                                                                      "  WHERE cdProc \t= " + Convert.ToString(pCodigoProcesso));

                    if (dtbProc.Rows.Count > 0)
                    {
                        // A NULL column has no stored date to keep, so the given one is used.
                        DateTime DtmUltimoRecebimento = dtbProc.Rows[0]["dtultreceb"] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(dtbProc.Rows[0]["dtultreceb"].ToString());
                        DateTime DtmUltimaGravacao = dtbProc.Rows[0]["dtultgrava"] == DBNull.Value ? DateTime.MinValue : Convert.ToDateTime(dtbProc.Rows[0]["dtultgrava"].ToString());

                        // The receive and write dates never move backwards; a given date not later
                        // than the stored one is replaced by it. Stored dtultreceb 10:05 with
                        // given 10:00 keeps 10:05, and given 10:10 writes 10:10.
                        if (pDataUltimoRecebimento <= DtmUltimoRecebimento)
                            pDataUltimoRecebimento = DtmUltimoRecebimento;

                        if (pDataUltimaGravacao <= DtmUltimaGravacao)
                            pDataUltimaGravacao = DtmUltimaGravacao;
                    }
                    
                    // Start and last-execution dates are written exactly as given, even if older
                    // than the stored ones. When the select found no row, the given dates go into
                    // an UPDATE that matches no row.
                    bdTransaction.Comando.Parameters.Clear();
                    bdTransaction.Comando.Parameters.AddWithValue("@cdProc", pCodigoProcesso);
                    bdTransaction.Comando.Parameters.AddWithValue("@DtIniProc", pDataInicio);
                    bdTransaction.Comando.Parameters.AddWithValue("@DtUltExec", pDataUltimaExecucao);
                    bdTransaction.Comando.Parameters.AddWithValue("@DtUltReceb", pDataUltimoRecebimento);
                    bdTransaction.Comando.Parameters.AddWithValue("@DtUltGrav", pDataUltimaGravacao);

                    gravadoSucesso = bdTransaction.executaSQL("UPDATE PROCMONIT SET                           \r\n" +
                                                              "\t\t\t\t\t\t\t\t\tdtinicio    =@DtIniProc,                                                                \r\n" +
                                                              "\t\t\t\t\t\t\t\t\tdtultexec   =@DtUltExec,\r\n" +
                                                              "\t\t\t\t\t\t\t\t\tdtultreceb  =@DtUltReceb,\r\n" +
                                                              "\t\t\t\t\t\t\t\t\tdtultgrava  =@DtUltGrav   \r\n" +
                                                              "\t\t\t\t\t\t\t\tWHERE CDPROC = @cdProc", 1);

                    bdTransaction.FechaConexao();
                }
            }
            catch (Exception pExcecao)
            {
                // The logged dates are the values after the adjustment above, not necessarily the
                // ones the caller passed.
                LogDecorrencias(true, 0, "ClasseBiblioteca.Grava.AtualizaProcessosMonitoracao", "", "Erro ocorrido ao efetuar UPDATE na tabela PROCMONIT. Exceção: " + pExcecao.Message +
                                                         " Parametros: cdProc => " + pCodigoProcesso.ToString() +
                                                         " pDataInicio => " + pDataInicio.ToString() +
                                                         " pDataUltimaExecucao => " + pDataUltimaExecucao.ToString() +
                                                         " pDataUltimoRecebimento => " + pDataUltimoRecebimento.ToString() +
                                                         " pDataUltimaGravacao => " + pDataUltimaGravacao.ToString(), "");
            }

            return gravadoSucesso;
        }

        /// <summary>
        /// Adds a macro layout for a company when LayoutDeMacros does not hold it yet, then sends a
        /// notification email. It returns true only after a successful insert, so a layout that is
        /// already known returns false.
        /// </summary>
        public static bool GravaLayoutsDeMacro(int pcodigoEmpRastrea, int pcodigoLayout, string pnomeLayout, int pTipoTeclado, string pTipoLayout)
        {
            bool gravadoSucesso = false;

            /*
             Gravação dos Layouts de Macros
             Na integraçao quando veicuolos ficam comm o layout inexistente a gravação é realizada no código abaixo.
             */

            try
            {
                BDTransaction bdTransaction = new BDTransaction();
                if (bdTransaction.AbreConexao())
                {
                    bdTransaction.Comando.Parameters.Clear();
                    // Looks up by company plus layout code; both are ints written straight into
                    // the text.
                    SqlDataReader dtrLayoutMacros = bdTransaction.selectDataReader("Select cdLayout from LayoutDeMacros (nolock)\r\n" +
                                                                                   "\t\t\t\t\t  \t\t   \t\t            Where cdemprastrea  = " + pcodigoEmpRastrea.ToString() +
                                                                                   " and cdLayout =" + pcodigoLayout.ToString());

                    // caso não tenha Cadastra o novo layout
                    if (!dtrLayoutMacros.HasRows)
                    {
                        // Closed before the insert, since the same connection and command run it.
                        dtrLayoutMacros.Close();

                        bdTransaction.Comando.Parameters.Clear();
                        bdTransaction.Comando.Parameters.AddWithValue("@cdEmpRastrea", pcodigoEmpRastrea);
                        bdTransaction.Comando.Parameters.AddWithValue("@cdLayout", pcodigoLayout.ToString());
                        bdTransaction.Comando.Parameters.AddWithValue("@dsLayout", pnomeLayout);
                        bdTransaction.Comando.Parameters.AddWithValue("@tpTeclado", pTipoTeclado);
                        // tpLayout is bound from the given string, and the insert fixes
                        // flAtualizado and cdOp at 0.
                        bdTransaction.Comando.Parameters.AddWithValue("@tpLayout", pTipoLayout);

                        // Caso não tenha Cadastra o novo layout
                        if (bdTransaction.executaSQL("Insert into LayoutDeMacros(cdEmpRastrea,cdLayout,dsLayout,tpTeclado,tpLayout,flAtualizado,dtIncl,cdOp)\r\n" +
                                                     "\t\t\t     \t\t\t\t\t      values(@cdEmpRastrea,@cdLayout,@dsLayout,@tpTeclado,@tpLayout,0,getdate(),0)", 1))
                        {
                            //Alerta.
                            gravadoSucesso = true;
                            // The flag is set before the email call, so an exception thrown while
                            // sending is logged by the catch, yet the method still returns true.
                            // The sender comes from the remetenteDoEmail app setting, and the
                            // recipient is Maskara.EmailsPadrao.Desenvolvimento.
                            Email.AtualizacaoLayoutMacros(System.Configuration.ConfigurationManager.AppSettings["remetenteDoEmail"], Maskara.EmailsPadrao.Desenvolvimento,
                                      "", "Integração - Layout de Macros", "Para conhecimento e providência, um novo Layout de Macros foi cadastrado pelo sistema." +
                                      "\nLayout:" + pcodigoLayout.ToString() + " - " + pnomeLayout + "| Tipo: " + pTipoLayout +
                                      " \nFavor verificar as configuração das mascaras do Layout no módulo de tabelas básicas", "Kernel");
                        }
                    }
                    // Covers the path where the layout already existed; after the earlier Close it
                    // has no further effect.
                    dtrLayoutMacros.Close();
                    bdTransaction.FechaConexao();
                }
            }
            catch (Exception pExcecao)
            {
                LogDecorrencias(true, pcodigoEmpRastrea, "Grava Layout de Macros", "Atualizando todos os novos layout",
                                "Erro: " + pExcecao.Message, "Informar equipe de Integração.");
            }

            return gravadoSucesso;
        }
    }
}
