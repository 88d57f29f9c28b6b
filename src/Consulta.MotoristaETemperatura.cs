/*
 * Database reads and writes for vehicle tracking: temperature readings, monitorings by date,
 * delivery targets, alert and command rules, driver boarding, secondary trackers, routes and
 * composite commands. Each method is static and works alone. It opens a transaction object, clears
 * and refills the shared Comando parameters before every statement, runs inline SQL or a stored
 * procedure, closes the connection, and logs any exception through Grava.LogDecorrencias,
 * returning a default value instead of throwing. EmbarcarMotorista and DesembarcaMotorista read a
 * trip, then the client's boarding mode, and then call MotoristaNaTecnologia once per driver.
 * Methods that run several readers on one connection close each reader before the next query
 * reuses the command.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.SqlClient;

namespace ClasseBiblioteca
{
    public partial class Consulta
    {

        //Metodos que RETORNAM bool
        public static bool DispositivoDeTemperaturaDoVeiculo(int pcodigoEmpRastrea, string pcodigoRastreador, double pvalorTemperatura1, double pvalorTemperatura2, double pvalorTemperatura3, DateTime? pdataTemperatura, double pvalorTemperatura4, double pvalorTemperatura5, double pvalorTemperatura6)
        {
            // The result is overwritten by each executaSQL call, so the value returned comes from
            // the last statement that ran. That is the temperature upsert when any reading passed
            // validation, and otherwise the accessory insert.
            bool retorno = false;
            // One flag per sensor, set by Funcao.TemperaturaEValida. A flagged reading is stored
            // and an unflagged one becomes NULL in the upsert below.
            bool temperaturaEValida1 = false;
            bool temperaturaEValida2 = false;
            bool temperaturaEValida3 = false;
            bool temperaturaEValida4 = false;
            bool temperaturaEValida5 = false;
            bool temperaturaEValida6 = false;
            // Declared outside the try so the catch block can still close the connection.
            BDTransaction bdTransaction = new BDTransaction();
            try
            {
                // If the connection cannot be opened, no statement runs and the method returns
                // false.
                if (bdTransaction.AbreConexao())
                {
                    //RASTREADOR NAO TEM SENSOR, GERA A ACESSVEIC DE DISPOSITIVO DE TEMP
                    bdTransaction.Comando.Parameters.Clear();
                    // Parameters are cleared first because Comando is reused for the second
                    // statement, which declares its own set.
                    bdTransaction.Comando.Parameters.AddWithValue("@cdEmpRastrea", pcodigoEmpRastrea);
                    // A null tracker code is sent as an empty string in this statement, so the
                    // vehicle lookup simply matches no row.
                    bdTransaction.Comando.Parameters.AddWithValue("@cdEnderRastr", pcodigoRastreador ?? string.Empty);
                    // The vehicle is found by company and tracker code. If a vehicle exists and
                    // has no ACESSVEIC row of type 29, one is inserted with a null value, operator
                    // 0 and the current time for both dates. Because of the NOT EXISTS check,
                    // repeated calls add at most one such row per vehicle. This runs before, and
                    // regardless of, the temperature validation.
                    retorno = bdTransaction.executaSQL(" IF EXISTS (SELECT TOP 1 CDVEIC FROM VEICULO (NOLOCK) WHERE CDEMPRASTREA = @cdEmpRastrea AND CDENDERRASTR = @cdEnderRastr)" +
                                                       " BEGIN" +
                                                       "   IF NOT EXISTS (SELECT CDTPACESS FROM ACESSVEIC (NOLOCK)" +
                                                       "              WHERE CDTPACESS = 29 AND CDVEIC IN (SELECT TOP 1 CDVEIC FROM VEICULO (NOLOCK)" +
                                                       "                                                 WHERE CDEMPRASTREA = @cdEmpRastrea AND CDENDERRASTR = @cdEnderRastr))" +
                                                       "   BEGIN" +
                                                       "   INSERT INTO AcessVeic" +
                                                       "   (cdVeic" +
                                                       "   ,cdTpAcess" +
                                                       "   ,vlAcessVeic" +
                                                       "   ,dtIncl" +
                                                       "   ,CdOp" +
                                                       "   ,dtAlter)" +
                                                       "   VALUES" +
                                                       "   ((select top 1 cdveic from veiculo (nolock) where cdEmpRastrea = @cdEmpRastrea and cdEnderRastr = @cdEnderRastr)" +
                                                       "   ,29" +
                                                       "   ,null" +
                                                       "   ,getdate()" +
                                                       "   ,0" +
                                                       "   ,getdate())" +
                                                       "   END" +
                                                       " END", 1);

                    // Convert.ToInt32 rounds a double to the nearest integer, with halves going to
                    // the even number: 4.5 becomes 4 and 5.5 becomes 6. Validation therefore sees
                    // the rounded value, while the raw double is what gets stored below.
                    temperaturaEValida1 = Funcao.TemperaturaEValida(pcodigoEmpRastrea, Convert.ToInt32(pvalorTemperatura1), -999, -999);
                    temperaturaEValida2 = Funcao.TemperaturaEValida(pcodigoEmpRastrea, Convert.ToInt32(pvalorTemperatura2), -999, -999);
                    temperaturaEValida3 = Funcao.TemperaturaEValida(pcodigoEmpRastrea, Convert.ToInt32(pvalorTemperatura3), -999, -999);
                    temperaturaEValida4 = Funcao.TemperaturaEValida(pcodigoEmpRastrea, Convert.ToInt32(pvalorTemperatura4), -999, -999);
                    temperaturaEValida5 = Funcao.TemperaturaEValida(pcodigoEmpRastrea, Convert.ToInt32(pvalorTemperatura5), -999, -999);
                    temperaturaEValida6 = Funcao.TemperaturaEValida(pcodigoEmpRastrea, Convert.ToInt32(pvalorTemperatura6), -999, -999);

                    // The flags are already computed, so the non-short-circuit | gives the same
                    // result as ||. The upsert runs when at least one of the six readings is
                    // valid. When all six fail, VEICULOTEMPERATURA is not touched at all.
                    if (temperaturaEValida1 | temperaturaEValida2 |
                        temperaturaEValida3 | temperaturaEValida4 |
                        temperaturaEValida5 | temperaturaEValida6)
                    {
                        bdTransaction.Comando.Parameters.Clear();
                        // The parameter list is rebuilt from scratch, because the names
                        // @cdEnderRastr and @cdEmpRastrea are added again and must not already
                        // exist on the command.
                        bdTransaction.Comando.Parameters.AddWithValue("@cdEnderRastr", pcodigoRastreador);
                        // The cast to object lets the ?? operator send DBNull.Value when no
                        // reading date was given, so DTULTTEMP is written as NULL.
                        bdTransaction.Comando.Parameters.AddWithValue("@dtTemp"      , (object)pdataTemperatura ?? DBNull.Value);
                        bdTransaction.Comando.Parameters.AddWithValue("@cdEmpRastrea", pcodigoEmpRastrea);
                                
                        // A valid reading is scaled by 1000, so 4.25 is sent as 4250. The SQL
                        // assigns it to an int variable, which drops any fraction, so 4.2567 is
                        // stored as 4256. An invalid reading is sent as NULL.
                        if (temperaturaEValida1)
                            bdTransaction.Comando.Parameters.AddWithValue("@temperatura1", pvalorTemperatura1 * 1000);
                        else
                            bdTransaction.Comando.Parameters.AddWithValue("@temperatura1", DBNull.Value);
                        if (temperaturaEValida2)
                            bdTransaction.Comando.Parameters.AddWithValue("@temperatura2", pvalorTemperatura2 * 1000);
                        else
                            bdTransaction.Comando.Parameters.AddWithValue("@temperatura2", DBNull.Value);
                        if (temperaturaEValida3)
                            bdTransaction.Comando.Parameters.AddWithValue("@temperatura3", pvalorTemperatura3 * 1000);
                        else
                            bdTransaction.Comando.Parameters.AddWithValue("@temperatura3", DBNull.Value);
                        if (temperaturaEValida4)
                            bdTransaction.Comando.Parameters.AddWithValue("@temperatura4", pvalorTemperatura4 * 1000);
                        else
                            bdTransaction.Comando.Parameters.AddWithValue("@temperatura4", DBNull.Value);
                        if (temperaturaEValida5)
                            bdTransaction.Comando.Parameters.AddWithValue("@temperatura5", pvalorTemperatura5 * 1000);
                        else
                            bdTransaction.Comando.Parameters.AddWithValue("@temperatura5", DBNull.Value);
                        if (temperaturaEValida6)
                            bdTransaction.Comando.Parameters.AddWithValue("@temperatura6", pvalorTemperatura6 * 1000);
                        else
                            bdTransaction.Comando.Parameters.AddWithValue("@temperatura6", DBNull.Value);


                        // The vehicle code is resolved once into @CDVEIC. If no vehicle matches,
                        // @CDVEIC is NULL, the > 0 test fails, and nothing is written. An existing
                        // row has all six values and the date overwritten, so an invalid sensor
                        // clears its previous value to NULL. A new row is inserted positionally,
                        // with GETDATE() as the second column, so it depends on the table's column
                        // order.
                        retorno = bdTransaction.executaSQL(" DECLARE @CDVEIC int = (SELECT TOP 1 CDVEIC FROM VEICULO (NOLOCK) WHERE CDEMPRASTREA = @cdEmpRastrea" +
                                                           "                         AND CDENDERRASTR = @cdEnderRastr), @DTULTTEMP datetime = @dtTemp, @VLTEMP1 int = @temperatura1, @VLTEMP2 int = @temperatura2, @VLTEMP3 int = @temperatura3, @VLTEMP4 int = @temperatura4, @VLTEMP5 int = @temperatura5, @VLTEMP6 int = @temperatura6" +
                                                           " IF @CDVEIC > 0" +
                                                           "      BEGIN" +
                                                           "      IF EXISTS(SELECT CDVEIC FROM VEICULOTEMPERATURA (NOLOCK) WHERE CDVEIC = @CDVEIC)" +
                                                           "   BEGIN" +
                                                           "     UPDATE VEICULOTEMPERATURA " +
                                                           "      SET DTULTTEMP = @DTULTTEMP," +
                                                           "          VLTEMP1 = @VLTEMP1," +
                                                           "          VLTEMP2 = @VLTEMP2," +
                                                           "          VLTEMP3 = @VLTEMP3," +
                                                           "          VLTEMP4 = @VLTEMP4," +
                                                           "          VLTEMP5 = @VLTEMP5," + 
                                                           "          VLTEMP6 = @VLTEMP6" +
                                                           "     WHERE CDVEIC = @CDVEIC" +
                                                           "   END" +
                                                           "   ELSE" +
                                                           "   BEGIN" +
                                                           "     INSERT INTO VEICULOTEMPERATURA " +
                                                           "     SELECT @CDVEIC," +
                                                           "            GETDATE()," +
                                                           "            @DTULTTEMP," +
                                                           "            @VLTEMP1," +
                                                           "            @VLTEMP2," +
                                                           "            @VLTEMP3," +
                                                           "            @VLTEMP4," +
                                                           "            @VLTEMP5," +
                                                           "            @VLTEMP6" +
                                                           "   END" +
                                                           " END", 1);
                    }
                    // On the success path the connection is closed here. The catch block closes it
                    // otherwise.
                    bdTransaction.FechaConexao();
                }
            }
            catch (Exception ex)
            {
                // After an exception the connection is closed, the error is logged and false or
                // the earlier result is returned.
                bdTransaction.FechaConexao();
                // The tracker code goes into the log. If the failure happens in the second
                // statement, retorno may already hold true from the accessory insert.
                Grava.LogDecorrencias(true, pcodigoEmpRastrea, "Consulta dispositivo de Temperatura do veiculo", "Ao Realizar consulta Rastreador :" + pcodigoRastreador, "Erro: " + ex.Message, "Informar equipe Integração.");
            }
            return retorno;
        }

        //Metodos que RETORNAM DataTable
        public static DataTable MonitoracoesPorData(int pcodigoEmpRastrea, string pcodigoRastreador, DateTime pdataBase)
        {
            // Starts empty, so a failed connection or an error yields a table with no rows rather
            // than null.
            DataTable dtt = new DataTable();
            try
            {
                BDTransaction bdTransaction = new BDTransaction();

                if (bdTransaction.AbreConexao())
                {
                    bdTransaction.Comando.Parameters.Clear();
                    bdTransaction.Comando.Parameters.AddWithValue("@cdEmpRastrea", pcodigoEmpRastrea);
                    bdTransaction.Comando.Parameters.AddWithValue("@cdEnderRastr", pcodigoRastreador);
                    // The date is compared with strict inequalities. A monitoring that starts or
                    // ends exactly at pdataBase is not returned, so for 10:00 a window from 10:00
                    // to 12:00 is excluded.
                    bdTransaction.Comando.Parameters.AddWithValue("@dataBase", pdataBase);

                    // Several monitorings can match one tracker and date, and all of them are
                    // returned. The table column is cdEndRastr, although the parameter is named
                    // @cdEnderRastr.
                    dtt = bdTransaction.selectDataTable(" SELECT cdMonit,cdViag,dtIniMonit,dtFimMonit,dtUltPos,dtCancela,dtEncerraMonit " +
                                                        "                                                     FROM dbo.Monitoracao (NOLOCK)                                                " +
                                                        "                                                     WHERE cdEmpRastrea	= @cdEmpRastrea" +
                                                        "                                                       AND cdEndRastr	= @cdEnderRastr" +
                                                        "                                                       AND ((dtIniMonit	< @dataBase) AND (dtFimMonit	> @dataBase))");

                    bdTransaction.FechaConexao();
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and the empty table created above is returned.
                Grava.LogDecorrencias(true, pcodigoEmpRastrea, "Consulta Monitoracao por Data", "Ao realizar a consulta", "Erro: " + ex.Message, "Informar equipe Integração.");
            }
            return dtt;
        }

        //Metodo que RETORNAM qual o alvo nessa viagem
        public static LocalAlvo QualEraAlvoDoVeiculo(int pcodigoCliente, int pcodidigoViagem, decimal pvalorLatitude, decimal pvalorLongitude)
        {
            // A fresh LocalAlvo is returned unchanged when the client is missing, the procedure
            // finds no target, the connection fails or an error occurs.
            LocalAlvo temLocal = new LocalAlvo();
            try
            {
                BDTransaction bdTransaction = new BDTransaction();

                if (bdTransaction.AbreConexao())
                {
                    bdTransaction.Comando.Parameters.Clear();
                    bdTransaction.Comando.Parameters.AddWithValue("@cdCli", pcodigoCliente);
                    // The client's flag is read first and then passed on to the target procedure.
                    SqlDataReader sqlDR = bdTransaction.selectDataReader("select flNaoVerificaDistanciaEntrega from cliente (nolock) where cdCli = @cdCli");
                    // With no client row, the target lookup is skipped entirely.
                    if (sqlDR.HasRows)
                    {
                        sqlDR.Read();
                        // A NULL column converts to an empty string through ToString, so a NULL
                        // flag becomes 0.
                        int flNaoVerificaDistanciaEntrega = sqlDR["flNaoVerificaDistanciaEntrega"].ToString() == "" ? 0 : int.Parse(sqlDR["flNaoVerificaDistanciaEntrega"].ToString());
                        //Te a coordenada do rastreador
                        if ((pvalorLatitude != 0 && pvalorLongitude != 0) || 1 == 1)
                        {
                            // The first reader is closed before Comando is reused for the
                            // procedure call on the same connection.
                            sqlDR.Close();
                            bdTransaction.Comando.Parameters.Clear();
                            bdTransaction.Comando.Parameters.AddWithValue("@cdViag", pcodidigoViagem);
                            bdTransaction.Comando.Parameters.AddWithValue("@cdCli", pcodigoCliente);
                            bdTransaction.Comando.Parameters.AddWithValue("@vlLat", pvalorLatitude);
                            bdTransaction.Comando.Parameters.AddWithValue("@vlLong", pvalorLongitude);
                            bdTransaction.Comando.Parameters.AddWithValue("@NaoVerDistEntrega", flNaoVerificaDistanciaEntrega);
                            // Client, coordinates, trip and flag are passed in the order the
                            // procedure declares them. Only the first returned row is used.
                            sqlDR = bdTransaction.selectDataReader(" EXEC SPRECUPERAALVOSPROCESSAR @cdCli,@vlLat,@vlLong,@cdViag,@NaoVerDistEntrega");
                            if (sqlDR.HasRows)
                            {
                                sqlDR.Read();
                                // int.Parse throws on a NULL or non-numeric value, and the catch
                                // logs it. If only cdTpAlvo fails, codigoDoAlvo has already been
                                // set and the partly filled object is returned.
                                temLocal.codigoDoAlvo = int.Parse(sqlDR["cdAlvo"].ToString());
                                temLocal.tipoDoAlvo = int.Parse(sqlDR["cdTpAlvo"].ToString());
                            }
                            sqlDR.Close();
                        }//Te a coordenada do rastreador
                    }
                    // Closes the connection after either path through the client lookup.
                    bdTransaction.FechaConexao();
                }
            }
            catch (Exception ex)
            {
                // This method has no company parameter, so the log asks
                // Funcao.RecuperaCodigoEmpresaRastreamento with an empty string for the company
                // code.
                Grava.LogDecorrencias(true, Funcao.RecuperaCodigoEmpresaRastreamento(""), "Consulta qual era alvo do veiculo", "Ao realizar a consulta", "Erro: " + ex.Message, "Informar equipe Integração.");
            }
            return temLocal;
        }


        //Metodos que RETORNAM bool
        public static bool EnviarParaSupervisor(int pcodigoEmpRastrea, int pcodigoAlerta)
        {
            // Stays false when the connection fails or the query throws.
            bool retorno = false;
            try
            {
                BDTransaction bdTransaction = new BDTransaction();

                if (bdTransaction.AbreConexao())
                {
                    bdTransaction.Comando.Parameters.Clear();
                    bdTransaction.Comando.Parameters.AddWithValue("@cdEmpRastrea", pcodigoEmpRastrea);
                    bdTransaction.Comando.Parameters.AddWithValue("@cdAlerta", pcodigoAlerta);

                    // Matches message types of this company and alert whose supervisor column is
                    // zero or more. A NULL cdMotSuper fails the >= comparison, so such rows do not
                    // count.
                    SqlDataReader sqlDR = bdTransaction.selectDataReader(" SELECT TipoMensagem.cdMotSuper FROM dbo.TipoMensagem (NOLOCK)" +
                                                                        "                                            WHERE TipoMensagem.CdEmpRastrea  = @cdEmpRastrea" +
                                                                        "                                              and TipoMensagem.cdAlerta	 = @cdAlerta" +
                                                                        "                                              and TipoMensagem.cdMotSuper	>= 0");
                    // Only the existence of a row matters. No column is read.
                    retorno = sqlDR.HasRows;
                    bdTransaction.FechaConexao();
                }
            }
            catch (Exception ex)
            {
                Grava.LogDecorrencias(true, Funcao.RecuperaCodigoEmpresaRastreamento(""), "Consulta EnviaMonitSuper", "Ao Realizar consulta", "Erro: " + ex.Message, "Informar equipe Integração.");
            }
            return retorno;
        }
        public static bool ExisteAlertaPendente(int pcodigoMonitoracao, int pcdTipoNaoConformidade)
        {
            // False unless a matching row is found.
            bool retorno = false;
            try
            {
                BDTransaction bdTransaction = new BDTransaction();

                if (bdTransaction.AbreConexao())
                {
                    bdTransaction.Comando.Parameters.Clear();
                    bdTransaction.Comando.Parameters.AddWithValue("@cdMonit", pcodigoMonitoracao);
                    bdTransaction.Comando.Parameters.AddWithValue("@cdTpNconf", pcdTipoNaoConformidade);

                    // Looks for any non-conformity of this type on the monitoring whose status is
                    // not 10. Rows with a NULL flSituacao fail the <> test and are ignored. Since
                    // only HasRows is checked, TOP 1 and ORDER BY do not change the result.
                    SqlDataReader sqlDR = bdTransaction.selectDataReader(" SELECT top 1 cdnconf, dtIncl, flSituacao, cdTpNconf FROM dbo.MonitNconf (NOLOCK)" +
                                        "                                                WHERE cdMonit   = @cdMonit" +
                                        "                                                  and cdTpNconf	= @cdTpNconf" +
                                        "                                                  and flSituacao<>10" +
                                        "                                                Order by dtincl ");
                    retorno = sqlDR.HasRows;
                    bdTransaction.FechaConexao();
                }
            }
            catch (Exception ex)
            {
                Grava.LogDecorrencias(true, Funcao.RecuperaCodigoEmpresaRastreamento(""), "Consulta alertas pendentes", "Ao Realizar consulta", "Erro: " + ex.Message, "Informar equipe Integração.");
            }
            return retorno;
        }
        public static bool PermiteAlertaCmdNaoEnviado(int pcodigoEmpRastrea, int pIdComandoVeiculo)
        {
            // Defaults to true, so an unknown command, a failed connection or an error all allow
            // the alert.
            bool retorno = true;
            try
            {
                BDTransaction bdTransaction = new BDTransaction();

                if (bdTransaction.AbreConexao())
                {
                    bdTransaction.Comando.Parameters.Clear();
                    bdTransaction.Comando.Parameters.AddWithValue("@cdCmdVeic", pIdComandoVeiculo);
                    bdTransaction.Comando.Parameters.AddWithValue("@codigoEmpRastrea", pcodigoEmpRastrea);
                    // Finds the vehicle command by its id and company. Only the first row is read.
                    SqlDataReader sqlDR = bdTransaction.selectDataReader(" SELECT CMDVeic.cdComando,CMDVeic.flTipoCmd FROM dbo.CMDVeic (NOLOCK) " +
                                                                        " WHERE CMDVeic.cdCmdVeic   = @cdCmdVeic" +
                                                                        "   AND CMDVeic.CdEmpRastrea	= @codigoEmpRastrea");
                    if (sqlDR.HasRows)
                    {
                        sqlDR.Read();
                        // int.Parse throws on a NULL flTipoCmd, which is caught and leaves the
                        // result true.
                        int tipoComando = int.Parse(sqlDR["flTipoCmd"].ToString());

                        //0 APAGADO            01
                        //1 PENDENTE == 1      02
                        //2 ENVIADO            FALSE
                        //3 RECUPERADO         00
                        //4 CAIXAPRETA         04
                        //5 EXCLUIDO           08

                        if (tipoComando == 0 || tipoComando == 2)
                            retorno = false;
                        else
                        {
                            if (tipoComando == 3)
                            {
                                // cdComando is read before the reader is closed, because its
                                // values are no longer available after Close.
                                int codigoComando = int.Parse(sqlDR["cdComando"].ToString());
                                sqlDR.Close();
                                bdTransaction.Comando.Parameters.Clear();
                                bdTransaction.Comando.Parameters.AddWithValue("@codigoComando", codigoComando);
                                // Looks up the base command definition to see whether it
                                // suppresses alerts.
                                SqlDataReader sqlDRcmd = bdTransaction.selectDataReader(" SELECT CMD.flNaoGerarAlerta FROM CMD (NOLOCK) WHERE CMD.cdComando = @codigoComando");
                                if (sqlDRcmd.HasRows)
                                {

                                    sqlDRcmd.Read();
                                    //se o cmd for de consulta este bit avisa que nao
                                    //pode dar o HMSG
                                    int flNaoGerarAlerta = sqlDRcmd["flNaoGerarAlerta"].ToString() == "" ? 0 : int.Parse(sqlDRcmd["flNaoGerarAlerta"].ToString());
                                    if (flNaoGerarAlerta == 1)
                                        retorno = false;
                                }
                                if (!sqlDRcmd.IsClosed)
                                    sqlDRcmd.Close();
                            }
                        }
                        // In the type-3 branch the reader was already closed, so the IsClosed
                        // check lets this line serve both paths.
                        if (!sqlDR.IsClosed)
                            sqlDR.Close();
                    }
                    bdTransaction.FechaConexao();
                }
            }
            catch (Exception ex)
            {
                Grava.LogDecorrencias(true, pcodigoEmpRastrea, "Permite Alerta Cmd Nao Enviado", "Ao Realizar consulta", "Erro: " + ex.Message, "Informar equipe Integração.");
            }                              
            return retorno;

        }

        //Metodos que RETORNAM objeto
        public static DetalheMotorista EmbarcarMotorista(int pcodigoEmpRastrea, string pcodigoRastreador, string pnumeroPlaca)
        {
            // concluiAcao becomes false only when no pending trip is found. A failed connection
            // therefore returns true with no driver codes.
            DetalheMotorista resultadoEmbarque = new DetalheMotorista();
            // -1 matches neither boarding mode. If the client row is missing, no driver lookup
            // happens and tipoDocumento stays unset.
            int flTpEmbarqueMotorista = -1;
            resultadoEmbarque.concluiAcao = true;
            try
            {
                BDTransaction bdTransaction = new BDTransaction();
                if (bdTransaction.AbreConexao())
                {
                    bdTransaction.Comando.Parameters.Clear();
                    bdTransaction.Comando.Parameters.AddWithValue("@cdEmpRastrea", pcodigoEmpRastrea);
                    bdTransaction.Comando.Parameters.AddWithValue("@cdEndRastr", pcodigoRastreador);
                    // The tracker's trip must have the AIniciar status. Only the first matching
                    // trip is read.
                    bdTransaction.Comando.Parameters.AddWithValue("@flSituacao", Maskara.TipoSituacaoViagem.AIniciar);
                    SqlDataReader sqlDR = bdTransaction.selectDataReader(" SELECT Viagem.CdCli,Viagem.nrCPFMot1,Viagem.nrCPFMot2 FROM dbo.Viagem (NOLOCK)" +
                                                                        " WHERE Viagem.cdEndRastr	= @cdEndRastr" +
                                                                        "   and Viagem.cdEmpRastrea	= @cdEmpRastrea" +
                                                                        "   and Viagem.flSituacao	= @flSituacao");
                    if (sqlDR.HasRows)
                    {
                        sqlDR.Read();
                        // An empty client code becomes 0, and the client lookup below then
                        // searches for client 0.
                        resultadoEmbarque.codigoCliente = sqlDR["CdCli"].ToString() == "" ? 0 : int.Parse(sqlDR["CdCli"].ToString());
                        // A blank document becomes 0, which later skips that driver. Otherwise it
                        // is parsed as a number, so leading zeros are lost: "01234567890" becomes
                        // 1234567890, and its ToString below is "1234567890". Non-digit text
                        // throws and is logged.
                        resultadoEmbarque.numeroDocMotorista1 = string.IsNullOrEmpty(sqlDR["nrCPFMot1"].ToString().Trim()) ? 00000000000 : Convert.ToInt64(sqlDR["nrCPFMot1"].ToString());
                        resultadoEmbarque.numeroDocMotorista2 = string.IsNullOrEmpty(sqlDR["nrCPFMot2"].ToString().Trim()) ? 00000000000 : Convert.ToInt64(sqlDR["nrCPFMot2"].ToString());
                        if (!sqlDR.IsClosed)
                            sqlDR.Close();

                        // The second query on the same connection reads the client's boarding
                        // mode. A NULL mode becomes 0.
                        bdTransaction.Comando.Parameters.Clear();
                        bdTransaction.Comando.Parameters.AddWithValue("@cdCli", resultadoEmbarque.codigoCliente);
                        sqlDR = bdTransaction.selectDataReader(" SELECT cliente.flTpEmbarqueMotorista FROM dbo.cliente (NOLOCK)" +
                                                               " WHERE cliente.cdcli = @cdCli");
                        if (sqlDR.HasRows)
                        {
                            sqlDR.Read();
                            flTpEmbarqueMotorista = string.IsNullOrEmpty(sqlDR["flTpEmbarqueMotorista"].ToString()) ? 0 : int.Parse(sqlDR["flTpEmbarqueMotorista"].ToString());
                        }
                    }
                    else
                    {
                        resultadoEmbarque.concluiAcao = false;
                        resultadoEmbarque.motivoDaAcao = "Veiculo sem AE para iniciar.";
                    }
                    // Closes whichever reader is current: the client reader, or the trip reader
                    // when no trip was found.
                    if (!sqlDR.IsClosed)
                        sqlDR.Close();
                }//bdTransaction.AbreConexao()
                // Runs even when AbreConexao failed. The driver lookups below open their own
                // connections.
                bdTransaction.FechaConexao();
                if (resultadoEmbarque.concluiAcao)
                {
                    // In mode 0, each driver with a nonzero document is looked up by its document
                    // number.
                    if (flTpEmbarqueMotorista == 0)
                    {
                        resultadoEmbarque.tipoDocumento = Maskara.TipoDocumento.CPF.ToString();
                        if (resultadoEmbarque.numeroDocMotorista1 > 0)
                            resultadoEmbarque.codigoMotorista1 = MotoristaNaTecnologia(pcodigoEmpRastrea, Maskara.TipoDocumento.CPF.ToString(), resultadoEmbarque.numeroDocMotorista1.ToString());
                        if (resultadoEmbarque.numeroDocMotorista2 > 0)
                            resultadoEmbarque.codigoMotorista2 = MotoristaNaTecnologia(pcodigoEmpRastrea, Maskara.TipoDocumento.CPF.ToString(), resultadoEmbarque.numeroDocMotorista2.ToString());
                    }
                    // In mode 1, both drivers are looked up by the same plate, so both codes come
                    // from one value. Each lookup still runs only when that driver's document is
                    // nonzero.
                    if (flTpEmbarqueMotorista == 1)
                    {
                        resultadoEmbarque.tipoDocumento = Maskara.TipoDocumento.PLACA.ToString();
                        if (resultadoEmbarque.numeroDocMotorista1 > 0)
                            resultadoEmbarque.codigoMotorista1 = MotoristaNaTecnologia(pcodigoEmpRastrea, Maskara.TipoDocumento.PLACA.ToString(), pnumeroPlaca);
                        if (resultadoEmbarque.numeroDocMotorista2 > 0)
                            resultadoEmbarque.codigoMotorista2 = MotoristaNaTecnologia(pcodigoEmpRastrea, Maskara.TipoDocumento.PLACA.ToString(), pnumeroPlaca);
                    }
                }//empresa com motorista integrado
            }
            catch (Exception ex)
            {
                // On error the object is returned as far as it was filled, with concluiAcao still
                // true unless no trip had been found.
                Grava.LogDecorrencias(true, pcodigoEmpRastrea, "Consulta EmbarcarMotorista", "Ao consultar para Rastreador : " + pcodigoRastreador, "Erro:" + ex.Message, "Informar equipe Integração.");
            }
            return resultadoEmbarque;
        }
        public static DetalheMotorista DesembarcaMotorista(int pcodigoEmpRastrea, string pcodigoRastreador, string pnumeroPlaca, int pcodigoViagem)
        {
            // Follows the same steps as EmbarcarMotorista, but finds the trip by its code and the
            // Concluida status. The tracker code is used only in the error log.
            DetalheMotorista resultadoDesembarque = new DetalheMotorista();
            // -1 matches neither boarding mode, so a missing client row leaves both driver codes
            // unresolved.
            int flTpEmbarqueMotorista = -1;
            resultadoDesembarque.concluiAcao = true;
            try
            {
                BDTransaction bdTransaction = new BDTransaction();
                if (bdTransaction.AbreConexao())
                {
                    bdTransaction.Comando.Parameters.Clear();
                    bdTransaction.Comando.Parameters.AddWithValue("@cdViag", pcodigoViagem);
                    // A trip that does not have the Concluida status is treated as not finished
                    // and makes concluiAcao false.
                    bdTransaction.Comando.Parameters.AddWithValue("@flSituacao", Maskara.TipoSituacaoViagem.Concluida);
                    SqlDataReader sqlDR = bdTransaction.selectDataReader(" SELECT Viagem.CdCli,Viagem.nrCPFMot1,Viagem.nrCPFMot2 FROM dbo.Viagem (NOLOCK)" +
                                                                        " WHERE Viagem.cdViag		= @cdViag" +
                                                                        "   and Viagem.flSituacao	= @flSituacao");
                    if (sqlDR.HasRows)
                    {
                        sqlDR.Read();
                        resultadoDesembarque.codigoCliente = sqlDR["CdCli"].ToString() == "" ? 0 : int.Parse(sqlDR["CdCli"].ToString());
                        // Blank documents become 0 and skip that driver's lookup. Parsing to a
                        // long drops leading zeros, exactly as in EmbarcarMotorista.
                        resultadoDesembarque.numeroDocMotorista1 = string.IsNullOrEmpty(sqlDR["nrCPFMot1"].ToString().Trim()) ? 00000000000 : Convert.ToInt64(sqlDR["nrCPFMot1"].ToString());
                        resultadoDesembarque.numeroDocMotorista2 = string.IsNullOrEmpty(sqlDR["nrCPFMot2"].ToString().Trim()) ? 00000000000 : Convert.ToInt64(sqlDR["nrCPFMot2"].ToString());
                        if (!sqlDR.IsClosed)
                            sqlDR.Close();

                        bdTransaction.Comando.Parameters.Clear();
                        bdTransaction.Comando.Parameters.AddWithValue("@cdCli", resultadoDesembarque.codigoCliente);
                        // Reads the client's boarding mode on the same connection after the trip
                        // reader has been closed.
                        sqlDR = bdTransaction.selectDataReader(" SELECT cliente.flTpEmbarqueMotorista FROM dbo.cliente (NOLOCK)" +
                                                               " WHERE cliente.cdcli = @cdCli");
                        if (sqlDR.HasRows)
                        {
                            sqlDR.Read();
                            flTpEmbarqueMotorista = string.IsNullOrEmpty(sqlDR["flTpEmbarqueMotorista"].ToString()) ? 0 : int.Parse(sqlDR["flTpEmbarqueMotorista"].ToString());
                        }
                    }
                    else
                    {
                        resultadoDesembarque.concluiAcao = false;
                        resultadoDesembarque.motivoDaAcao = "AE não foi finalizada.";
                    }
                    // Closes the client reader, or the trip reader when no concluded trip was
                    // found.
                    if (!sqlDR.IsClosed)
                        sqlDR.Close();
                }//bdTransaction.AbreConexao()
                // Closes this connection before MotoristaNaTecnologia opens a new one for each
                // driver.
                bdTransaction.FechaConexao();
                if (resultadoDesembarque.concluiAcao)
                {
                    // In mode 0 the lookup uses each driver's document number, and in mode 1 the
                    // plate. Any other value resolves no driver.
                    if (flTpEmbarqueMotorista == 0)
                    {
                        resultadoDesembarque.tipoDocumento = Maskara.TipoDocumento.CPF.ToString();
                        if (resultadoDesembarque.numeroDocMotorista1 > 0)
                            resultadoDesembarque.codigoMotorista1 = MotoristaNaTecnologia(pcodigoEmpRastrea, Maskara.TipoDocumento.CPF.ToString(), resultadoDesembarque.numeroDocMotorista1.ToString());
                        if (resultadoDesembarque.numeroDocMotorista2 > 0)
                            resultadoDesembarque.codigoMotorista2 = MotoristaNaTecnologia(pcodigoEmpRastrea, Maskara.TipoDocumento.CPF.ToString(), resultadoDesembarque.numeroDocMotorista2.ToString());
                    }
                    if (flTpEmbarqueMotorista == 1)
                    {
                        resultadoDesembarque.tipoDocumento = Maskara.TipoDocumento.PLACA.ToString();
                        if (resultadoDesembarque.numeroDocMotorista1 > 0)
                            resultadoDesembarque.codigoMotorista1 = MotoristaNaTecnologia(pcodigoEmpRastrea, Maskara.TipoDocumento.PLACA.ToString(), pnumeroPlaca);
                        if (resultadoDesembarque.numeroDocMotorista2 > 0)
                            resultadoDesembarque.codigoMotorista2 = MotoristaNaTecnologia(pcodigoEmpRastrea, Maskara.TipoDocumento.PLACA.ToString(), pnumeroPlaca);
                    }
                }//empresa com motorista integrado  
            }
            catch (Exception ex)
            {
                // The error is logged with the tracker code, and the partly filled object is
                // returned.
                Grava.LogDecorrencias(true, pcodigoEmpRastrea, "Consulta DesembarcaMotorista", "Ao consultar para Rastreador : " + pcodigoRastreador, "Erro:" + ex.Message, "Informar equipe Integração.");
            }
            return resultadoDesembarque;
        }
        public static int MotoristaNaTecnologia(int pcodigoEmpRastrea, string ptipoDocumento, string pcodigoMotorista)
        {
            // -1 is returned when no row matches, cdMotorista is NULL, the connection fails or an
            // error occurs.
            int codigoCorMotorista = -1;
            string nomeColumn = string.Empty;
            try
            {
                BDTransaction bdTransaction = new BDTransaction();
                if (bdTransaction.AbreConexao())
                {
                    // The document type decides which column is compared: CPF compares the
                    // document number column, and PLACA compares the name column against the plate
                    // text.
                    if (ptipoDocumento == Maskara.TipoDocumento.CPF.ToString())
                        nomeColumn = "IntegraMotorista.nrDocumento";
                    if (ptipoDocumento == Maskara.TipoDocumento.PLACA.ToString())
                        nomeColumn = "IntegraMotorista.dsNome";

                    bdTransaction.Comando.Parameters.Clear();
                    bdTransaction.Comando.Parameters.AddWithValue("@cdEmpRastrea", pcodigoEmpRastrea);
                    bdTransaction.Comando.Parameters.AddWithValue("@cdMotorista", pcodigoMotorista);
                    // The column name is built into the SQL text, while the value itself is passed
                    // as a parameter. Only the first matching row is read.
                    SqlDataReader sqlDR = bdTransaction.selectDataReader(" SELECT IntegraMotorista.cdMotorista FROM dbo.IntegraMotorista (NOLOCK) WHERE IntegraMotorista.CdEmpRastrea	= @cdEmpRastrea	 AND " + nomeColumn + "		= @cdMotorista");
                    if (sqlDR.HasRows)
                    {
                        sqlDR.Read();
                        // A NULL driver code leaves the result at -1.
                        if (!string.IsNullOrEmpty(sqlDR["cdMotorista"].ToString()))
                            codigoCorMotorista = int.Parse(sqlDR["cdMotorista"].ToString());
                    }
                    if (!sqlDR.IsClosed)
                        sqlDR.Close();

                    bdTransaction.FechaConexao();
                }
            }
            catch (Exception ex)
            {
                Grava.LogDecorrencias(true, pcodigoEmpRastrea, "Consulta Motorista padrão", "Ao consultar para Motorista : " + pcodigoMotorista, "Erro:" + ex.Message, "Informar equipe Integração.");
            }
            return codigoCorMotorista;
        }

        public static RastreadorSegundario SegundoRastreador(string pcodigoRastreador)
        {
            // When no row matches, the object is returned as constructed, without the fields set
            // below.
            RastreadorSegundario rastrSegundario = new RastreadorSegundario();
            try
            {
                // Uses BDTransactionTecnologia rather than BDTransaction, so this query runs
                // through a different transaction class from the other methods.
                BDTransactionTecnologia bdTransaction = new BDTransactionTecnologia();
                if (bdTransaction.AbreConexao())
                {
                    bdTransaction.Comando.Parameters.Clear();
                    bdTransaction.Comando.Parameters.AddWithValue("@veiID_Seg", pcodigoRastreador);
                    // Finds the primary tracker registered for the given secondary tracker. Only
                    // the first row is read.
                    SqlDataReader sqlDR = bdTransaction.selectDataReader(" select veiID_Pri from SegundoRastreador (nolock)" +
                                                                        "where veiID_Seg = @veiID_Seg");
                    if (sqlDR.HasRows)
                    {
                        sqlDR.Read();
                        rastrSegundario.codigoRastreadorPrimario = sqlDR["veiID_Pri"].ToString();
                        // ESegundo is set only when a primary tracker was found.
                        rastrSegundario.ESegundo = true;
                    }
                    if (!sqlDR.IsClosed)
                        sqlDR.Close();

                    bdTransaction.FechaConexao();
                }
            }
            catch (Exception ex)
            {
                // The company code comes from Funcao.RecuperaCodigoEmpresaRastreamento with an
                // empty string, since no company is passed in.
                Grava.LogDecorrencias(true, Funcao.RecuperaCodigoEmpresaRastreamento(""), "Consulta Segundo Rastreador", "Ao Realizar consulta", "Erro: " + ex.Message, "Informar equipe Integração.");
            }
            return rastrSegundario;
        }


        public static Maskara.dadosDaRota ExisteRota(int pcodigoViagem, int pcodigoCliente, int protaAtual)
        {
            // A default route object is returned when no row comes back or on error.
            Maskara.dadosDaRota dadoRota = new Maskara.dadosDaRota();
            try
            {
                BDTransaction bdTransaction = new BDTransaction();
                if (bdTransaction.AbreConexao())
                {
                    bdTransaction.Comando.Parameters.Clear();
                    bdTransaction.Comando.Parameters.AddWithValue("@cdViag", pcodigoViagem);
                    // A client code of zero or less is sent as NULL, and so is a route code of
                    // zero or less. Passing 0 and 5, for example, sends NULL and 5 to the
                    // procedure.
                    if (pcodigoCliente > 0)
                        bdTransaction.Comando.Parameters.AddWithValue("@cdCli", pcodigoCliente);
                    else
                        bdTransaction.Comando.Parameters.AddWithValue("@cdCli", DBNull.Value);
                    if (protaAtual > 0)
                        bdTransaction.Comando.Parameters.AddWithValue("@rotaAtual", protaAtual);
                    else
                        bdTransaction.Comando.Parameters.AddWithValue("@rotaAtual", DBNull.Value);

                    // Unlike the other reads, this call goes through executaSQLDataReader.
                    SqlDataReader sqlDR = bdTransaction.executaSQLDataReader(" exec SPConsAltRota @cdViag,@cdCli,@rotaAtual", 1);
                    if (sqlDR.HasRows)
                    {
                        sqlDR.Read();
                        // Only the first row is used. int.Parse throws on a NULL cdRota, and the
                        // catch logs it with the route left unset.
                        dadoRota.codigoRota = int.Parse(sqlDR["cdRota"].ToString());
                        dadoRota.descricaoDaRota = sqlDR["dsRota"].ToString();
                    }
                    if (!sqlDR.IsClosed)
                        sqlDR.Close();
                }
                // Called outside the if, so it also runs when the connection could not be opened.
                bdTransaction.FechaConexao();
            }
            catch (Exception ex)
            {
                Grava.LogDecorrencias(true, Funcao.RecuperaCodigoEmpresaRastreamento(""), "Consulta Rota", "Ao Realizar consulta", "Erro: " + ex.Message, "Informar equipe Integração.");
            }
            return dadoRota;

        }


        public static bool ComandoComposto(int pcodigoComando)
        {
            bool retorno = false;
            try
            {
                BDTransaction bdTransaction = new BDTransaction();

                if (bdTransaction.AbreConexao())
                {
                    bdTransaction.Comando.Parameters.Clear();
                    // The command code is the only filter besides the flag value.
                    bdTransaction.Comando.Parameters.AddWithValue("@cdComando", pcodigoComando);
                    // True only when the command's flVisualizaCMDComposto flag is 1. An unknown
                    // command or an error returns false.
                    retorno = bdTransaction.selectSQL(" SELECT flVisualizaCMDComposto FROM dbo.CMD (NOLOCK) WHERE cdComando = @cdComando AND flVisualizaCMDComposto = 1");
                }
                // Also runs when the connection did not open.
                bdTransaction.FechaConexao();
            }
            catch (Exception ex)
            {
                Grava.LogDecorrencias(true, Funcao.RecuperaCodigoEmpresaRastreamento(""), "Consulta comando composto", "Ao realizar a consulta", "Erro: " + ex.Message, "Informar equipe Integração.");
            }

            return retorno;
        }

        public static DataTable ComandoSimpleXComandoComposto(int pcodigoEmpRastrea, int pcodigoComando, string pnivelSeguranca)
        {
            // Starts empty, so a failed connection or an error returns zero rows.
            DataTable dtt = new DataTable();
            try
            {
                BDTransaction bdTransaction = new BDTransaction();

                if (bdTransaction.AbreConexao())
                {
                    // This SQL fragment is appended to the WHERE clause only when a security level
                    // is given. Null or "" adds no filter, but a blank " " still applies one.
                    string trazSegurancaEspecifica = String.Empty;

                    if (!string.IsNullOrEmpty(pnivelSeguranca))
                        trazSegurancaEspecifica = "AND CMDEmpRastr.nrNivelOBC = @nrNivelOBC";

                    bdTransaction.Comando.Parameters.Clear();
                    bdTransaction.Comando.Parameters.AddWithValue("@CdEmpRastrea", pcodigoEmpRastrea);
                    bdTransaction.Comando.Parameters.AddWithValue("@cdComando", pcodigoComando);
                    if (!string.IsNullOrEmpty(pnivelSeguranca))
                    {
                        // The level is sent as the string received.
                        bdTransaction.Comando.Parameters.AddWithValue("@nrNivelOBC", pnivelSeguranca);
                        trazSegurancaEspecifica = "AND CMDEmpRastr.nrNivelOBC = @nrNivelOBC";
                    }

                    // Each simple command of the composite is joined to its company-specific entry
                    // with a matching company, simple code and OBC level, and then to CMD for its
                    // description and state flags. The result has one row per simple command, so a
                    // composite built from three simple commands at one level yields three rows.
                    dtt = bdTransaction.selectDataTable(" SELECT CMDComposto.cdCMD,CMDComposto.cdCmdSimples," +
                                                                                "       CMDEmpRastr.cdCmdEmpRastr,CMD.dsCmd,CMDEmpRastr.dsCmdBin," +
                                                                                "       cmd.flSitBau,cmd.flSitBloqueio,cmd.flSitDesengate,cmd.flSitSireneLed," +
                                                                                "       cmd.flSit5Roda,cmd.flAlerta" +
                                                                                "   FROM dbo.CMDComposto (NOLOCK)" +
                                                                                "   INNER JOIN dbo.CMDEmpRastr (NOLOCK) " +
                                                                                "        ON CMDEmpRastr.CdEmpRastrea	= CMDComposto.CdEmpRastrea" +
                                                                                "       and CMDEmpRastr.cdComando	= CMDComposto.cdCmdSimples" +
                                                                                "       and CMDEmpRastr.nrNivelOBC	= CMDComposto.nrNivelOBC" +
                                                                                "   INNER JOIN dbo.CMD (NOLOCK) " +
                                                                                "        ON CMD.cdComando	= CMDEmpRastr.cdComando" +
                                                                                "   WHERE CMDComposto.CdEmpRastrea	= @CdEmpRastrea" +
                                                                                "     and CMDComposto.cdCMD		= @cdComando " + trazSegurancaEspecifica);
                }
                // Closes the connection whether or not it opened.
                bdTransaction.FechaConexao();
            }
            catch (Exception ex)
            {
                // Errors are logged under the same label as ComandoComposto, and the empty table
                // is returned.
                Grava.LogDecorrencias(true, Funcao.RecuperaCodigoEmpresaRastreamento(""), "Consulta comando composto", "Ao realizar a consulta", "Erro: " + ex.Message, "Informar equipe Integração.");
            }

            return dtt;
        }
    }
}
