/*
 * Reads vehicle, trip and monitoring data for a tracking system from SQL Server. Each static
 * method opens its own BDTransaction connection, sets parameters on vBanco.Comando, runs one query
 * or stored procedure, copies the row it reads into a result object or number, and closes the
 * connection. Most methods catch any exception, log it through Grava.LogDecorrencias, and return
 * the value they started with, so a caller gets the same default (-1, 0, true, an empty object or
 * table) for "not found" as for "failed". EventoTecnologia has no catch, so its exceptions reach
 * the caller.
 */
#region Using
using static ClasseBiblioteca.Maskara;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
#endregion

namespace ClasseBiblioteca
{
    public partial class Consulta
    {
        //STATUS EVENTO (SENSORES, ATUADORES)
        public static StatusEventoVeiculo VeiculoPossueStatusDeEventos(int pcodigoEmpRastrea, int pcodigoVeiculo)
        {
            // Created before the try so a caller always gets an instance. With no matching row, a
            // failed open or an error, its fields keep whatever the StatusEventoVeiculo
            // constructor gives them.
            StatusEventoVeiculo eventoVeiculo = new StatusEventoVeiculo();
            // Declared outside the try so the catch can reach it and close the connection.
            BDTransaction vBanco = new BDTransaction();
            try
            {
                if (vBanco.AbreConexao())
                {
                    // Cleared before adding so that no parameter left on this command from an
                    // earlier use goes out with this query.
                    vBanco.Comando.Parameters.Clear();
                    vBanco.Comando.Parameters.AddWithValue("@cdEmpRastrea", pcodigoEmpRastrea);
                    vBanco.Comando.Parameters.AddWithValue("@cdVeic", pcodigoVeiculo);
                    SqlDataReader vSQLDataReader;
                    // SELECT * is read below by column name. Each name used must exist in the
                    // result, or the reader's indexer throws IndexOutOfRangeException; the catch
                    // then returns an object filled only up to that column.
                    vSQLDataReader = vBanco.selectDataReader(
                    " SELECT * FROM dbo.StatusEventoVeiculo (nolock)" +
                    "\t WHERE cdEmpRastrea\t= @cdEmpRastrea" +
                    "\t\t   and cdVeic\t\t= @cdVeic" +
                    "\t\t");
                    // Only the first row is read. If the company and vehicle pair matched more
                    // than one row, the others are ignored.
                    if (vSQLDataReader.HasRows)
                    {
                        if (vSQLDataReader.Read())
                        {
                            // Each flag turns NULL into 0. Any other value is parsed from its
                            // text, so the text must be an integer such as "1"; anything else
                            // makes int.Parse throw and sends control to the catch.
                            eventoVeiculo.cdVeic = vSQLDataReader["cdVeic"] == DBNull.Value ? 0 : int.Parse(vSQLDataReader["cdVeic"].ToString());
                            eventoVeiculo.flSensorPortas = vSQLDataReader["flSensorPortas"] == DBNull.Value ? 0 : int.Parse(vSQLDataReader["flSensorPortas"].ToString());
                            // A date is assigned only when the column is not NULL. A NULL date
                            // leaves the property at its default rather than setting a marker
                            // value.
                            if (vSQLDataReader["dtAltSensorPortas"] != DBNull.Value) eventoVeiculo.dtAltSensorPortas = Convert.ToDateTime(vSQLDataReader["dtAltSensorPortas"]);
                            eventoVeiculo.flSensorPortaMotorista = vSQLDataReader["flSensorPortaMotorista"] == DBNull.Value ? 0 : int.Parse(vSQLDataReader["flSensorPortaMotorista"].ToString());
                            if (vSQLDataReader["dtAltSensorPortaMotorista"] != DBNull.Value) eventoVeiculo.dtAltSensorPortaMotorista = Convert.ToDateTime(vSQLDataReader["dtAltSensorPortaMotorista"]);
                            eventoVeiculo.flSensorPortaCarona = vSQLDataReader["flSensorPortaCarona"] == DBNull.Value ? 0 : int.Parse(vSQLDataReader["flSensorPortaCarona"].ToString());
                            if (vSQLDataReader["dtAltSensorPortaCarona"] != DBNull.Value) eventoVeiculo.dtAltSensorPortaCarona = Convert.ToDateTime(vSQLDataReader["dtAltSensorPortaCarona"]);
                            eventoVeiculo.flSensorBau = vSQLDataReader["flSensorBau"] == DBNull.Value ? 0 : int.Parse(vSQLDataReader["flSensorBau"].ToString());
                            if (vSQLDataReader["dtAltSensorBau"] != DBNull.Value) eventoVeiculo.dtAltSensorBau = Convert.ToDateTime(vSQLDataReader["dtAltSensorBau"]);
                            eventoVeiculo.flSensorBauTraseiro = vSQLDataReader["flSensorBauTraseiro"] == DBNull.Value ? 0 : int.Parse(vSQLDataReader["flSensorBauTraseiro"].ToString());
                            if (vSQLDataReader["dtAltSensorBauTraseiro"] != DBNull.Value) eventoVeiculo.dtAltSensorBauTraseiro = Convert.ToDateTime(vSQLDataReader["dtAltSensorBauTraseiro"]);
                            eventoVeiculo.flSensorBauLateral = vSQLDataReader["flSensorBauLateral"] == DBNull.Value ? 0 : int.Parse(vSQLDataReader["flSensorBauLateral"].ToString());
                            if (vSQLDataReader["dtAltSensorBauLateral"] != DBNull.Value) eventoVeiculo.dtAltSensorBauLateral = Convert.ToDateTime(vSQLDataReader["dtAltSensorBauLateral"]);
                            eventoVeiculo.flSensorSirene = vSQLDataReader["flSensorSirene"] == DBNull.Value ? 0 : int.Parse(vSQLDataReader["flSensorSirene"].ToString());
                            if (vSQLDataReader["dtAltSirene"] != DBNull.Value) eventoVeiculo.dtAltSirene = Convert.ToDateTime(vSQLDataReader["dtAltSirene"]);
                            eventoVeiculo.flSensorPanico = vSQLDataReader["flSensorPanico"] == DBNull.Value ? 0 : int.Parse(vSQLDataReader["flSensorPanico"].ToString());
                            if (vSQLDataReader["dtAltPanico"] != DBNull.Value) eventoVeiculo.dtAltPanico = Convert.ToDateTime(vSQLDataReader["dtAltPanico"]);
                            eventoVeiculo.flSensorJammer = vSQLDataReader["flSensorJammer"] == DBNull.Value ? 0 : int.Parse(vSQLDataReader["flSensorJammer"].ToString());
                            if (vSQLDataReader["dtAltJammer"] != DBNull.Value) eventoVeiculo.dtAltJammer = Convert.ToDateTime(vSQLDataReader["dtAltJammer"]);
                            eventoVeiculo.flSensorPainelViolado = vSQLDataReader["flSensorPainelViolado"] == DBNull.Value ? 0 : int.Parse(vSQLDataReader["flSensorPainelViolado"].ToString());
                            if (vSQLDataReader["dtAltPainel"] != DBNull.Value) eventoVeiculo.dtAltPainel = Convert.ToDateTime(vSQLDataReader["dtAltPainel"]);
                            eventoVeiculo.flSensorBateria = vSQLDataReader["flSensorBateria"] == DBNull.Value ? 0 : int.Parse(vSQLDataReader["flSensorBateria"].ToString());
                            if (vSQLDataReader["dtAltBateria"] != DBNull.Value) eventoVeiculo.dtAltBateria = Convert.ToDateTime(vSQLDataReader["dtAltBateria"]);
                            eventoVeiculo.flSensorEngate = vSQLDataReader["flSensorEngate"] == DBNull.Value ? 0 : int.Parse(vSQLDataReader["flSensorEngate"].ToString());
                            if (vSQLDataReader["dtAltSensorEngate"] != DBNull.Value) eventoVeiculo.dtAltSensorEngate = Convert.ToDateTime(vSQLDataReader["dtAltSensorEngate"]);
                            eventoVeiculo.flSensorTrava5Roda = vSQLDataReader["flSensorTrava5Roda"] == DBNull.Value ? 0 : int.Parse(vSQLDataReader["flSensorTrava5Roda"].ToString());
                            if (vSQLDataReader["dtAltSensor5Roda"] != DBNull.Value) eventoVeiculo.dtAltSensor5Roda = Convert.ToDateTime(vSQLDataReader["dtAltSensor5Roda"]);
                            eventoVeiculo.flSensorBloqueio = vSQLDataReader["flSensorBloqueio"] == DBNull.Value ? 0 : int.Parse(vSQLDataReader["flSensorBloqueio"].ToString());
                            if (vSQLDataReader["dtAltBloqueio"] != DBNull.Value) eventoVeiculo.dtAltBloqueio = Convert.ToDateTime(vSQLDataReader["dtAltBloqueio"]);

                            // The actuator flags and dates follow the same NULL-to-0 and
                            // assign-only-when-present rules as the sensor block above.
                            eventoVeiculo.flAtuadorPortas = vSQLDataReader["flAtuadorPortas"] == DBNull.Value ? 0 : int.Parse(vSQLDataReader["flAtuadorPortas"].ToString());
                            if (vSQLDataReader["dtAltAtuadorPortas"] != DBNull.Value) eventoVeiculo.dtAltAtuadorPortas = Convert.ToDateTime(vSQLDataReader["dtAltAtuadorPortas"]);
                            eventoVeiculo.flAtuadorPortaMotorista = vSQLDataReader["flAtuadorPortaMotorista"] == DBNull.Value ? 0 : int.Parse(vSQLDataReader["flAtuadorPortaMotorista"].ToString());
                            if (vSQLDataReader["dtAltAtuadorPortaMotorista"] != DBNull.Value) eventoVeiculo.dtAltAtuadorPortaMotorista = Convert.ToDateTime(vSQLDataReader["dtAltAtuadorPortaMotorista"]);
                            eventoVeiculo.flAtuadorPortaCarona = vSQLDataReader["flAtuadorPortaCarona"] == DBNull.Value ? 0 : int.Parse(vSQLDataReader["flAtuadorPortaCarona"].ToString());
                            if (vSQLDataReader["dtAltAtuadorPortaCarona"] != DBNull.Value) eventoVeiculo.dtAltAtuadorPortaCarona = Convert.ToDateTime(vSQLDataReader["dtAltAtuadorPortaCarona"]);
                            eventoVeiculo.flAtuadorBau = vSQLDataReader["flAtuadorBau"] == DBNull.Value ? 0 : int.Parse(vSQLDataReader["flAtuadorBau"].ToString());
                            if (vSQLDataReader["dtAltAtuadorBau"] != DBNull.Value) eventoVeiculo.dtAltAtuadorBau = Convert.ToDateTime(vSQLDataReader["dtAltAtuadorBau"]);
                            eventoVeiculo.flAtuadorBauTraseiro = vSQLDataReader["flAtuadorBauTraseiro"] == DBNull.Value ? 0 : int.Parse(vSQLDataReader["flAtuadorBauTraseiro"].ToString());
                            if (vSQLDataReader["dtAltAtuadorBauTraseiro"] != DBNull.Value) eventoVeiculo.dtAltAtuadorBauTraseiro = Convert.ToDateTime(vSQLDataReader["dtAltAtuadorBauTraseiro"]);
                            eventoVeiculo.flAtuadorBauLateral = vSQLDataReader["flAtuadorBauLateral"] == DBNull.Value ? 0 : int.Parse(vSQLDataReader["flAtuadorBauLateral"].ToString());
                            if (vSQLDataReader["dtAltAtuadorBauLateral"] != DBNull.Value) eventoVeiculo.dtAltAtuadorBauLateral = Convert.ToDateTime(vSQLDataReader["dtAltAtuadorBauLateral"]);
                            eventoVeiculo.flAtuadorTrava5Roda = vSQLDataReader["flAtuadorTrava5Roda"] == DBNull.Value ? 0 : int.Parse(vSQLDataReader["flAtuadorTrava5Roda"].ToString());
                            if (vSQLDataReader["dtAltAtuador5Roda"] != DBNull.Value) eventoVeiculo.dtAltAtuador5Roda = Convert.ToDateTime(vSQLDataReader["dtAltAtuador5Roda"]);
                        }
                    }
                    // The reader is closed before the connection. An exception above skips both
                    // closes; the catch closes the connection.
                    vSQLDataReader.Close();
                    vBanco.FechaConexao();
                }
            }
            catch (Exception ex)
            {
                // Closes the connection that was opened before the failure, since the closes
                // inside the try were skipped.
                vBanco.FechaConexao();
                // The company code passed in is logged with the exception message. The method then
                // falls through and returns the partly filled object.
                Grava.LogDecorrencias(true, pcodigoEmpRastrea, "Consulta status de evento do veiculo", "Ao realizar a consulta", "Erro: " + ex.Message, "Informar equipe Integração.");
            }
            return eventoVeiculo;
        }

        //TESTE DE TEMPERATURA
        public static ComplementoDaViagem complementoDaViagem(int pcodigoViagem)
        {
            // Returned unchanged when no row matches, the connection does not open, or an error
            // occurs.
            ComplementoDaViagem complementoViagem = new ComplementoDaViagem();
            try
            {
                // Declared inside the try, so the catch below cannot close this connection.
                BDTransaction vBanco = new BDTransaction();
                if (vBanco.AbreConexao())
                {
                    vBanco.Comando.Parameters.Clear();
                    vBanco.Comando.Parameters.AddWithValue("@cdViag", pcodigoViagem);
                    // The flag is fixed at 1, so only rows with flProcTemp = 1 are returned.
                    vBanco.Comando.Parameters.AddWithValue("@flProcTemp", 1);
                    SqlDataReader vSQLDataReader;
                    // The last condition returns a row only when dtInclProcTemp equals
                    // dtUltProcTemp. A trip whose two dates differ gets back the default object,
                    // as if no row existed.
                    vSQLDataReader = vBanco.selectDataReader(
                    " Select CDVIAG, FLPROCTEMP, DTINCLPROCTEMP, DTULTPROCTEMP, cdPAS from ViagemCompl (nolock)" +
                    @"
                              where cdViag		= @cdViag
                                and flProcTemp	= @flProcTemp
                                and dtInclProcTemp	= dtUltProcTemp");
                    if (vSQLDataReader.HasRows)
                    {
                        // HasRows being true means this first Read succeeds, so its result is not
                        // checked.
                        vSQLDataReader.Read();
                        // None of these columns is checked for NULL. A NULL becomes "" through
                        // ToString, Int32.Parse or Convert.ToDateTime then throws FormatException,
                        // and the catch returns the object with the fields set before the failure.
                        complementoViagem.codigoViagem = Int32.Parse(vSQLDataReader["cdViag"].ToString());
                        complementoViagem.processaTemperatura = Int32.Parse(vSQLDataReader["FLPROCTEMP"].ToString());
                        // Dates go to text and back through the current culture. Sub-second
                        // precision is lost: for example 10:15:30.250 comes back as 10:15:30.
                        complementoViagem.dataInclusao = Convert.ToDateTime(vSQLDataReader["DTINCLPROCTEMP"].ToString());
                        complementoViagem.dataUltimoProcessoTemperatura = Convert.ToDateTime(vSQLDataReader["DTULTPROCTEMP"].ToString());
                        complementoViagem.codigoPas = Int32.Parse(vSQLDataReader["cdPAS"].ToString());
                    }
                    if (!vSQLDataReader.IsClosed) vSQLDataReader.Close();
                    vBanco.FechaConexao();
                }
            }
            catch (Exception ex)
            {
                // This method receives no company code, so the log gets one from
                // Funcao.RecuperaCodigoEmpresaRastreamento with an empty argument.
                Grava.LogDecorrencias(true, Funcao.RecuperaCodigoEmpresaRastreamento(""), "Consulta complemento da Viagem", "Ao realizar a consulta", "Erro: " + ex.Message, "Informar equipe Integração.");
            }
            return complementoViagem;
        }

        public static int VeiculoEmTesteDeTemperatura(int pcodigoEmpRastrea, string pcodigoRastreador)
        {
            // Returned when the procedure gives no rows, the connection does not open, or an error
            // occurs.
            int vretorno = 0;
            try
            {
                BDTransaction vBanco = new BDTransaction();
                if (vBanco.AbreConexao())
                {
                    vBanco.Comando.Parameters.Clear();
                    vBanco.Comando.Parameters.AddWithValue("@cdEmpRastrea", pcodigoEmpRastrea);
                    vBanco.Comando.Parameters.AddWithValue("@nrRastreador", pcodigoRastreador);
                    // The plate is always sent as an empty string, so the tracker number and
                    // company are the only values that vary.
                    vBanco.Comando.Parameters.AddWithValue("@nrPlaca", "");
                    SqlDataReader vSQLDataReader;
                    // The procedure receives its arguments by position, in the order written here
                    // (company, plate, tracker). That order must match the procedure's parameter
                    // list; the order of the AddWithValue calls does not matter.
                    vSQLDataReader = vBanco.selectDataReader(" SilSpTesteTempProcessar @cdEmpRastrea,@nrPlaca,@nrRastreador");
                    if (vSQLDataReader.HasRows)
                    {
                        vSQLDataReader.Read();
                        // Only cdRetorno from the first row of the first result set is used.
                        vretorno = Int32.Parse(vSQLDataReader["cdRetorno"].ToString());
                    }
                    if (!vSQLDataReader.IsClosed) vSQLDataReader.Close();
                    vBanco.FechaConexao();
                }
            }
            catch (Exception ex)
            {
                Grava.LogDecorrencias(true, pcodigoEmpRastrea, "Consulta veiculo com teste de temperatura", "Ao realizar a consulta", "Erro: " + ex.Message, "Informar equipe Integração.");
            }
            return vretorno;
        }

        public static DataTable ComandoEnviadoPeloIdEnvio(int pcodigoEmpRastreamento, int pIdEnvio)
        {
            // An empty table is returned on failure or when the connection does not open.
            DataTable vretorno = new DataTable();
            try
            {
                BDTransaction vBanco = new BDTransaction();
                if (vBanco.AbreConexao())
                {
                    // Both integers are written into the SQL text with ToString instead of as
                    // parameters. For example, company 7 and idEnvio 1234 give "WHERE cdEmpRastrea
                    // = 7 and idEnvio = 1234".
                    vretorno = vBanco.selectDataTable(
                    " SELECT idEnvio,cdComando,dsComando,dtComando,cdMonit,cdViag,cdEndRastr,cdCmdVeic" +
                    " FROM cmdVeic (NOLOCK) " +
                    " WHERE cdEmpRastrea = " + pcodigoEmpRastreamento.ToString() +
                    "   and idEnvio = " + pIdEnvio.ToString());
                    // The connection is closed only on this path. An exception from
                    // selectDataTable skips it, because the catch does not close.
                    vBanco.FechaConexao();
                }
            }
            catch (Exception ex)
            {
                Grava.LogDecorrencias(true, pcodigoEmpRastreamento, "Consulta comando enviado", "Ao realizar a consulta", "Erro: " + ex.Message, "Informar equipe Integração.");
            }
            return vretorno;
        }
        public static int ClienteDaMonitoracao(int pcodigoMonitoracao)
        {
            // -1 means no row, a connection that would not open, or an error. 0 means the row
            // exists but cdCli is NULL.
            int vretorno = -1;
            try
            {
                BDTransaction vBanco = new BDTransaction();
                if (vBanco.AbreConexao())
                {
                    vBanco.Comando.Parameters.Clear();
                    vBanco.Comando.Parameters.AddWithValue("@cdMonit", pcodigoMonitoracao);
                    SqlDataReader vSQLDataReader;
                    vSQLDataReader = vBanco.selectDataReader(
                    " SELECT cdCli" +
                    " FROM Monitoracao (NOLOCK) WHERE cdMonit = @cdMonit");
                    if (vSQLDataReader.HasRows)
                    {
                        if (vSQLDataReader.Read())
                        {
                            // A NULL column becomes "" through DBNull.ToString and maps to 0. Any
                            // other text must parse as an integer, or the catch returns -1.
                            vretorno = vSQLDataReader["cdCli"].ToString() == "" ? 0 : Int32.Parse(vSQLDataReader["cdCli"].ToString());
                        }
                    }
                    vBanco.FechaConexao();
                }
            }
            catch (Exception ex)
            {
                // The company code for the log comes from
                // Funcao.RecuperaCodigoEmpresaRastreamento, because only the monitoring code is
                // passed in.
                Grava.LogDecorrencias(true, Funcao.RecuperaCodigoEmpresaRastreamento(""), "Consulta Cliente da Monitoracao", "Ao realizar a consulta", "Erro: " + ex.Message, "Informar equipe Integração.");
            }
            return vretorno;
        }

        public static int ClienteDaViagem(int pcodigoViagem)
        {
            // Uses the same -1 and 0 convention as ClienteDaMonitoracao, here for a trip's client.
            int vretorno = -1;
            try
            {
                BDTransaction vBanco = new BDTransaction();
                if (vBanco.AbreConexao())
                {
                    vBanco.Comando.Parameters.Clear();
                    vBanco.Comando.Parameters.AddWithValue("@cdViag", pcodigoViagem);
                    SqlDataReader vSQLDataReader;
                    vSQLDataReader = vBanco.selectDataReader(
                    " SELECT cdCli" +
                    " FROM Viagem (nolock) WHERE cdViag= @cdViag");
                    if (vSQLDataReader.HasRows)
                    {
                        if (vSQLDataReader.Read())
                        {
                            // A NULL cdCli becomes "" and maps to 0. For example, trip 50 with
                            // cdCli 8 returns 8.
                            vretorno = vSQLDataReader["cdCli"].ToString() == "" ? 0 : Int32.Parse(vSQLDataReader["cdCli"].ToString());
                        }
                    }
                    vSQLDataReader.Close();
                    vBanco.FechaConexao();
                }
            }
            catch (Exception ex)
            {
                // The company code for the log is looked up with an empty argument, because only
                // the trip code is passed in.
                Grava.LogDecorrencias(true, Funcao.RecuperaCodigoEmpresaRastreamento(""), "Consulta Cliente da Viagem", "Ao realizar a consulta", "Erro: " + ex.Message, "Informar equipe Integração.");
            }
            return vretorno;
        }

        public static bool ClientePermiteEnvioSuper(int pcodigoCliente)
        {
            // Starts as true, so an unknown client, a failed open or an error all count as
            // allowed.
            bool vretorno = true;
            try
            {
                BDTransaction vBanco = new BDTransaction();
                if (vBanco.AbreConexao())
                {
                    vBanco.Comando.Parameters.Clear();
                    vBanco.Comando.Parameters.AddWithValue("@cdCli", pcodigoCliente);
                    SqlDataReader vSQLDataReader;
                    vSQLDataReader = vBanco.selectDataReader(
                    " SELECT FLNAOENVIASUPER" +
                    " FROM CLIENTE C (NOLOCK)" +
                    " WHERE cdCli = @cdCli");
                    if (vSQLDataReader.HasRows)
                    {
                        vSQLDataReader.Read();
                        // Only the value 1 blocks sending. NULL becomes 0 and any other integer
                        // such as 2 leaves the result true; a non-integer value throws, and the
                        // catch keeps true.
                        int vNaoEnviaSuper = vSQLDataReader["FLNAOENVIASUPER"].ToString() == "" ? 0 : Int32.Parse(vSQLDataReader["FLNAOENVIASUPER"].ToString());
                        if (vNaoEnviaSuper == 1) vretorno = false;
                    }
                    vBanco.FechaConexao();
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and the method returns true.
                Grava.LogDecorrencias(true, Funcao.RecuperaCodigoEmpresaRastreamento(""), "Consulta Permisão do Cliente", "Ao realizar a consulta", "Erro: " + ex.Message, "Informar equipe Integração.");
            }
            return vretorno;
        }

        public static Viagem DetalhesDaViagem(int pcodigoViagem)
        {
            // A default Viagem is returned when no row is found or the connection does not open.
            // On error it is returned with only the fields set before the failure.
            Viagem vretorno = new Viagem();
            try
            {
                BDTransaction vBanco = new BDTransaction();
                if (vBanco.AbreConexao())
                {
                    vBanco.Comando.Parameters.Clear();
                    vBanco.Comando.Parameters.AddWithValue("@cdViag", pcodigoViagem);
                    SqlDataReader vSQLDataReader;
                    vSQLDataReader = vBanco.selectDataReader(
                    " SELECT cdmonitviag, cdViag, CdCli, cdEndRastr, nrPlacaCavalo, " +
                    @"  cdVeic, cdEmpRastrea, Viagem.cdRota, Viagem.nrCPFMot1, Viagem.nrCPFMot2, Viagem.flSituacao,
                        dtPrevIni, dtPrevFim, dtIni, dtFim, cdGerRiscoCli
                        FROM VIAGEM (NOLOCK) WHERE cdViag	= @cdViag");
                    if (vSQLDataReader.HasRows)
                    {
                        vSQLDataReader.Read();
                        // These columns (cdmonitviag, cdViag, cdVeic, cdEmpRastrea, flSituacao)
                        // have no empty check, so a NULL in any of them throws. Names that differ
                        // in case from the SELECT, such as "CdCli", still resolve, because the
                        // reader falls back to a case-insensitive lookup.
                        vretorno.codigoMonitoracao = Int32.Parse(vSQLDataReader["cdmonitviag"].ToString());
                        vretorno.codigoViagem = Int32.Parse(vSQLDataReader["cdViag"].ToString());
                        vretorno.codigoCliente = vSQLDataReader["CdCli"].ToString() == "" ? 0 : Int32.Parse(vSQLDataReader["CdCli"].ToString());
                        // Text columns are kept as strings, and a NULL becomes "".
                        vretorno.numeroRastreador = vSQLDataReader["cdEndRastr"].ToString();
                        vretorno.numeroPlacaCavalo = vSQLDataReader["nrPlacaCavalo"].ToString();
                        vretorno.codigoVeiculo = Int32.Parse(vSQLDataReader["cdVeic"].ToString());
                        vretorno.codigoEmpRastrea = Int32.Parse(vSQLDataReader["cdEmpRastrea"].ToString());
                        vretorno.codigoRota = vSQLDataReader["cdRota"].ToString() == "" ? 0 : Int32.Parse(vSQLDataReader["cdRota"].ToString());
                        vretorno.numeroCPFMotorista1 = vSQLDataReader["nrCPFMot1"].ToString();
                        vretorno.numeroCPFMotorista2 = vSQLDataReader["nrCPFMot2"].ToString();
                        vretorno.situacao = Int32.Parse(vSQLDataReader["flSituacao"].ToString());
                        // Each date is assigned only when its text is not empty, so a NULL date
                        // leaves the property at the Viagem default.
                        if (!string.IsNullOrEmpty(vSQLDataReader["dtPrevIni"].ToString()))
                        {
                            vretorno.dataPrevisaoInicio = Convert.ToDateTime(vSQLDataReader["dtPrevIni"].ToString());
                        }
                        if (!string.IsNullOrEmpty(vSQLDataReader["dtPrevFim"].ToString()))
                        {
                            vretorno.dataPrevisaoFim = Convert.ToDateTime(vSQLDataReader["dtPrevFim"].ToString());
                        }
                        if (!string.IsNullOrEmpty(vSQLDataReader["dtIni"].ToString()))
                        {
                            vretorno.dataInicio = Convert.ToDateTime(vSQLDataReader["dtIni"].ToString());
                        }
                        if (!string.IsNullOrEmpty(vSQLDataReader["dtFim"].ToString()))
                        {
                            vretorno.dataFim = Convert.ToDateTime(vSQLDataReader["dtFim"].ToString());
                        }
                        // A NULL cdGerRiscoCli maps to 0, the same as CdCli and cdRota above.
                        vretorno.codigoGerRiscoCli = vSQLDataReader["cdGerRiscoCli"].ToString() == "" ? 0 : Int32.Parse(vSQLDataReader["cdGerRiscoCli"].ToString());

                    }
                    if (!vSQLDataReader.IsClosed) vSQLDataReader.Close();
                    vBanco.FechaConexao();
                }
            }
            catch (Exception ex)
            {
                // The log uses Funcao.codigoEmpRastreamento rather than the lookup call the other
                // trip methods use.
                Grava.LogDecorrencias(true, Funcao.codigoEmpRastreamento, "Consulta detalhes da Viagem", "Ao realizar a consulta", "Erro: " + ex.Message, "Informar equipe Integração.");
            }
            return vretorno;
        }

        public static DataTable DadosDaViagem(int pcodigoViagem)
        {
            // Returns the trip row as selectDataTable gives it, without the per-column parsing
            // that DetalhesDaViagem does. An empty table means no trip or an error.
            DataTable vretorno = new DataTable();
            try
            {
                BDTransaction vBanco = new BDTransaction();
                if (vBanco.AbreConexao())
                {
                    vBanco.Comando.Parameters.Clear();
                    vBanco.Comando.Parameters.AddWithValue("@cdViag", pcodigoViagem);
                    // Runs one query against the Viagem table filtered by @cdViag.
                    vretorno = vBanco.selectDataTable(
                    " SELECT Viagem.cdmonitviag, Viagem.cdEndRastr, Viagem.CdCli, Viagem.cdRota, " +
                    @" Viagem.nrCPFMot1, Viagem.nrCPFMot2, Viagem.flSituacao, Viagem.cdVeic,
                    Viagem.cdEmpRastrea, cdVeic,nrPlacaCavalo, Viagem.dtPrevIni,Viagem.dtPrevFim
                    FROM VIAGEM (NOLOCK) WHERE cdViag	= @cdViag");
                    vBanco.FechaConexao();
                }
            }
            catch (Exception ex)
            {
                Grava.LogDecorrencias(true, Funcao.RecuperaCodigoEmpresaRastreamento(""), "Consulta dados da Viagem", "Ao realizar a consulta", "Erro: " + ex.Message, "Informar equipe Integração.");
            }
            return vretorno;
        }

        public static DataTable PontosEDocumentosDaViagem(int pcodigoEmpRastrea, int pcodigoViagem, int pcodigoRota, int pcodigoCliente, int pcodigoOperador, int ptipoAlvo)
        {
            // An empty table is returned when the procedure fails or the connection does not open.
            DataTable vretorno = new DataTable();
            try
            {
                BDTransaction vBanco = new BDTransaction();
                if (vBanco.AbreConexao())
                {
                    // The parameters are added in a different order from the EXEC text. Only the
                    // placeholder order in the EXEC (trip, route, client, operator, company,
                    // target type) decides which argument each procedure parameter receives.
                    vBanco.Comando.Parameters.Clear();
                    vBanco.Comando.Parameters.AddWithValue("@cdEmpRastrea", pcodigoEmpRastrea);
                    vBanco.Comando.Parameters.AddWithValue("@cdViag", pcodigoViagem);
                    vBanco.Comando.Parameters.AddWithValue("@cdCli", pcodigoCliente);
                    vBanco.Comando.Parameters.AddWithValue("@cdRota", pcodigoRota);
                    vBanco.Comando.Parameters.AddWithValue("@tipoAlvo", ptipoAlvo);
                    vBanco.Comando.Parameters.AddWithValue("@cdOp", pcodigoOperador);
                    vretorno = vBanco.selectDataTable(
                    " EXEC SPPONTOSEDOCUMENTOSDAVIAGEM @cdViag,@cdRota,@cdCli,@cdOp,@cdEmpRastrea,@tipoAlvo");
                    vBanco.FechaConexao();
                }
            }
            catch (Exception ex)
            {
                Grava.LogDecorrencias(true, pcodigoEmpRastrea, "Consulta documentos da Viagem", "Ao realizar a consulta", "Erro: " + ex.Message, "Informar equipe Integração.");
            }
            return vretorno;
        }

        public static int EventosDaMacro(int pcodigoEmpRastrea, int pcodigoViagem, int pcodigoCliente, int pcodigoMacro)
        {
            // -1 is returned when the client is not positive, when neither lookup finds a mapping,
            // or on error.
            int vretorno = -1;
            try
            {
                // A client code of 0 or below skips the database entirely and the method returns
                // -1.
                if (pcodigoCliente > 0)
                {
                    // Declared before the open because the same variable holds the reader from
                    // either of the two queries below.
                    SqlDataReader vSQLDataReader = null;
                    BDTransaction vBanco = new BDTransaction();
                    if (vBanco.AbreConexao())
                    {
                        vBanco.Comando.Parameters.Clear();
                        vBanco.Comando.Parameters.AddWithValue("@cdCli", pcodigoCliente);
                        vBanco.Comando.Parameters.AddWithValue("@cdMacro", pcodigoMacro);
                        vSQLDataReader = vBanco.selectDataReader("select cdEvento from EventoMacro (nolock) where cdCli= @cdCli and cdMacro = @cdMacro");
                        // A mapping for this client and macro is tried first.
                        if (vSQLDataReader.HasRows)
                        {
                            vSQLDataReader.Read();
                            vretorno = Int32.Parse(vSQLDataReader["cdEvento"].ToString());
                        }
                        else
                        {
                            // The first reader is closed before the second query because a
                            // SqlConnection allows only one open reader unless MARS is enabled.
                            // Parameters are then rebuilt with only @cdMacro.
                            vSQLDataReader.Close();
                            vBanco.Comando.Parameters.Clear();
                            vBanco.Comando.Parameters.AddWithValue("@cdMacro", pcodigoMacro);
                            // Falls back to the general mapping whose cdCli is NULL. For example,
                            // client 12 with macro 5, no row for (12, 5) and a row (NULL, 5) with
                            // cdEvento 40, returns 40.
                            vSQLDataReader = vBanco.selectDataReader("select cdEvento from EventoMacro (nolock) where cdCli is null and cdMacro = @cdMacro");
                            if (vSQLDataReader.HasRows)
                            {
                                vSQLDataReader.Read();
                                vretorno = Int32.Parse(vSQLDataReader["cdEvento"].ToString());
                            }
                        }
                        // Closes whichever reader is current: the client reader, or the fallback
                        // reader.
                        vSQLDataReader.Close();
                        vBanco.FechaConexao();
                    }
                }
            }
            catch (Exception ex)
            {
                Grava.LogDecorrencias(true, pcodigoEmpRastrea, "Consulta Evento da Macro", "Ao realizar a consulta de eventos da Macros", "Erro: " + ex.Message, "Informar equipe Integração.");
            }
            return vretorno;
        }

        public static dadosDaMonitoracao Monitoracao(int pcodigoEmpRastrea, string pcodigoRastreador)
        {
            // A default object is returned when the tracker has no monitoring in situation 0 or 1,
            // or on error.
            dadosDaMonitoracao vretorno = new dadosDaMonitoracao();
            try
            {
                BDTransaction vBanco = new BDTransaction();
                if (vBanco.AbreConexao())
                {
                    vBanco.Comando.Parameters.Clear();
                    vBanco.Comando.Parameters.AddWithValue("@cdEmpRastrea", pcodigoEmpRastrea);
                    vBanco.Comando.Parameters.AddWithValue("@CdEndRastr", pcodigoRastreador);
                    SqlDataReader vSQLDataReader;
                    // Filters by company, tracker and situation 0 or 1, with no ORDER BY.
                    vSQLDataReader = vBanco.selectDataReader(
                        " SELECT cdmonit, cdviag, cdAlvo, cdCli, cdCarreta1 from monitoracao (nolock)" +
                        @"
                                                               WHERE CdEmpRastrea = @cdEmpRastrea AND CdEndRastr = @CdEndRastr and flsituacao in (0,1) ");
                    if (vSQLDataReader.HasRows)
                    {
                        // Every matching row overwrites all the fields, so the last row read wins.
                        // With no ORDER BY, the server decides which row is last.
                        while (vSQLDataReader.Read())
                        {
                            // cdMonit is parsed with no empty check, so a NULL throws. "cdMonit"
                            // matches the selected "cdmonit" through the reader's case-insensitive
                            // fallback.
                            vretorno.codigoMonitoracao = Int32.Parse(vSQLDataReader["cdMonit"].ToString());
                            vretorno.codigoViagem = vSQLDataReader["cdViag"].ToString() == "" ? 0 : Int32.Parse(vSQLDataReader["cdViag"].ToString());
                            vretorno.codigoAlvo = vSQLDataReader["cdAlvo"].ToString() == "" ? 0 : Int32.Parse(vSQLDataReader["cdAlvo"].ToString());
                            vretorno.codigoCliente = vSQLDataReader["cdCli"].ToString() == "" ? 0 : Int32.Parse(vSQLDataReader["cdCli"].ToString());
                            vretorno.codigoCarreta = vSQLDataReader["cdCarreta1"].ToString() == "" ? 0 : Int32.Parse(vSQLDataReader["cdCarreta1"].ToString());
                        }
                    }
                    if (!vSQLDataReader.IsClosed) vSQLDataReader.Close();
                    vBanco.FechaConexao();
                }
            }
            catch (Exception ex)
            {
                // The log message includes both the company and the tracker to identify the
                // failing lookup.
                Grava.LogDecorrencias(true, pcodigoEmpRastrea, "Consulta Monitoracao", "Ao realizar a consulta da Monitoracao. cdEmRastrea: " + pcodigoEmpRastrea.ToString() + " - cdEndRastr: " + pcodigoRastreador, "Erro: " + ex.Message, "Informar equipe Integração.");
            }
            return vretorno;
        }

        public static bool EventoTecnologia(int pCodigoEmpresaRastreamento, int pCodigoEventoTecnologia, int pTipoMensagem)
        {
            // Stays false unless one of the branches below runs; it then takes whatever bool
            // selectSQL returns.
            bool retorno = false;
            // There is no try/catch here, so exceptions from opening or querying go to the caller,
            // and the connection is not closed on that path.
            BDTransaction vBanco = new BDTransaction();
            if (vBanco.AbreConexao())
            {
                // All three parameters are added in every case, even for the Padrao and Telemetria
                // queries, which do not use @TpMsg.
                vBanco.Comando.Parameters.AddWithValue("@CdEmpRastrea", pCodigoEmpresaRastreamento);
                vBanco.Comando.Parameters.AddWithValue("@idMsg", pCodigoEventoTecnologia);
                vBanco.Comando.Parameters.AddWithValue("@TpMsg", pTipoMensagem);
                // The branches are separate ifs checked against the TiposEvento constants. A type
                // that matches none of them runs no query and returns false.
                if (pTipoMensagem == TiposEvento.Padrao)
                {
                    // Padrao ignores the message type and accepts only FlSituacao = 1.
                    retorno = vBanco.selectSQL(
                    " select idMsg,tpMsg,dsMsgOrig,dsMsg,flAlerta,flGeraBaixado,cdAlerta,cdMotSuper from TipoMensagem (nolock) " +
                    @"  where CdEmpRastrea		= @CdEmpRastrea
				   and idMsg			= @idMsg
				   and FlSituacao		= 1				
					");
                }
                // Sensor uses @TpMsg. IsNull turns a NULL TpMsg into 0, so such rows match only
                // when the type passed in is 0. FlSituacao 1 or 2 is accepted.
                if (pTipoMensagem == TiposEvento.Sensor)
                {
                    retorno = vBanco.selectSQL(
                    " select idMsg,tpMsg,dsMsgOrig,dsMsg,flAlerta,flGeraBaixado,cdAlerta,cdMotSuper from TipoMensagem (nolock) " +
                    @"  where CdEmpRastrea		= @CdEmpRastrea
				   and idMsg			= @idMsg
				   and IsNull(TpMsg, 0)	= @TpMsg
				   and FlSituacao		in (1,2)				
					");
                }
                // Atuador uses the same query text as Sensor; only the @TpMsg value differs.
                if (pTipoMensagem == TiposEvento.Atuador)
                {
                    retorno = vBanco.selectSQL(
                    " select idMsg,tpMsg,dsMsgOrig,dsMsg,flAlerta,flGeraBaixado,cdAlerta,cdMotSuper from TipoMensagem (nolock) " +
                    @"  where CdEmpRastrea		= @CdEmpRastrea
				   and idMsg			= @idMsg
				   and IsNull(TpMsg, 0)	= @TpMsg
				   and FlSituacao		in (1,2)				
					");
                }
                // Sequeinciado uses the same query text again, filtered by its own @TpMsg value.
                if (pTipoMensagem == TiposEvento.Sequeinciado)
                {
                    retorno = vBanco.selectSQL(
                    " select idMsg,tpMsg,dsMsgOrig,dsMsg,flAlerta,flGeraBaixado,cdAlerta,cdMotSuper from TipoMensagem (nolock) " +
                    @"  where CdEmpRastrea		= @CdEmpRastrea
				   and idMsg			= @idMsg
				   and IsNull(TpMsg, 0)	= @TpMsg
				   and FlSituacao		in (1,2)				
					");
                }
                // Telemetria puts its constant into the SQL text instead of @TpMsg, and also
                // accepts rows whose TpMsg is NULL. It selects flAlarme in place of flGeraBaixado
                // and accepts only FlSituacao = 1.
                if (pTipoMensagem == TiposEvento.Telemetria)
                {
                    retorno = vBanco.selectSQL(
                    " select idMsg,tpMsg,dsMsgOrig,dsMsg,flAlerta,cdAlerta,cdMotSuper,flAlarme from TipoMensagem (nolock) " +
                    @"  where CdEmpRastrea	= @CdEmpRastrea
				   and idMsg			= @idMsg
				   and FlSituacao		= 1
				   and (TpMsg			= " + TiposEvento.Telemetria.ToString() + @"    
                    OR TpMsg IS NULL)");
                }
                // Reached only when no query threw. The connection is closed whether or not a
                // branch ran.
                vBanco.FechaConexao();
            }
            return retorno;
        }
    }
}
