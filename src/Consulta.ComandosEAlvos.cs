/*
 * Runs read-only database lookups for a vehicle-tracking integration. They cover commands waiting
 * for confirmation, event codes mapped from macros and alerts, contingency and maintenance checks
 * that decide whether an alert or command may go out, and the targets (alvos) attached to a trip.
 * Every method builds its own BDTransaction and opens it with AbreConexao. It then binds
 * parameters on bd.Comando or concatenates values into the SQL text, reads through
 * selectDataReader or selectDataTable, and closes with FechaConexao. Most methods catch
 * exceptions, log them through Grava.LogDecorrencias and return whatever value they held at that
 * point; PermiteRespostaAutomaticaSemAE and MonitoracaoDoComandoEnviado have no try block, so
 * their errors reach the caller. VeiculoEmManutencao calls ConsultaCausaDaManutencao for each
 * cause code, and AcessoriosDoVeiculo hands its decision to CadastroElvilor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using ClasseBiblioteca;
using static ClasseBiblioteca.Maskara;

namespace ClasseBiblioteca 
{
    public partial class Consulta 
    {
        /// <summary>
        /// Returns the tracking company's commands in status AguardConfimacao that were inserted in
        /// the last 90 minutes, oldest first. It keeps only vehicles whose dsServidor equals
        /// pServidor or is NULL. Each row becomes one Comandos object, including the
        /// technology-specific command code from CMDEmpRastr when one exists. For example, a call
        /// at 10:00 picks up rows whose dtIncl is after 08:30.
        /// </summary>
        public static List<Comandos> AguardandoConfirmacaoComando(int pcodigoEmpRastrea, string pServidor) 
        {
            // The list is created outside the try, so a connection that fails to open or a query
            // with no rows returns it empty. An exception midway through the loop returns the rows
            // already added.
            List<Comandos> pComandos = new List<Comandos>();
            try 
            {
                BDTransaction bd = new BDTransaction();

                if (bd.AbreConexao()) 
                {

                    #region Parametros

                    bd.Comando.Parameters.Clear();
                    bd.Comando.Parameters.AddWithValue("@cdEmpRastrea", pcodigoEmpRastrea);
                    // A null server name is sent as an empty string, so it matches vehicles whose
                    // dsServidor is empty or NULL, not every server.
                    bd.Comando.Parameters.AddWithValue("@dsServidor", pServidor ?? "");
                    // AddWithValue infers the SQL type from the .NET type of the status constant,
                    // so the constant must compare correctly with the flSituacao column.
                    bd.Comando.Parameters.AddWithValue("@flSituacao", StatusComando.AguardConfimacao);

                    #endregion

                    // The query starts from Veiculo and left-joins cmdveic on tracker address and
                    // company. Because the WHERE clause filters on cmdveic columns, vehicles
                    // without a matching command drop out. CMDEmpRastr is matched on command code,
                    // company, and the vehicle's nrNivelSeg against nrNivelOBC. When no such row
                    // exists, cdCmdEmpRastr and dsCmdBin come back NULL.
                    SqlDataReader dr = bd.selectDataReader(@" SELECT cr.cdCmdEmpRastr, cr.dsCmdBin, c.cdendrastr, c.nrPlacaVeic, c.flTipoCmd,
                                      c.dsComandoBin, c.idExterno, c.idEnvio, c.dsComando, c.cdComando, c.cdMonit,
                                      c.dtComando, c.cdEndRastr, c.cdMonit, v.cdveic, c.cdCmdVeic, v.cdModeloEquip
                             FROM Veiculo v (nolock)	
                             left join cmdveic c (nolock) on v.cdEnderRastr = c.cdEndRastr				
                                                      AND v.cdEmpRastrea = c.CdEmpRastrea			
                             left join CMDEmpRastr cr (nolock) on (c.cdComando   = cr.cdComando				
                                                  and v.nrNivelSeg   = cr.nrNivelOBC)		
                                                  and c.CdEmpRastrea = cr.CdEmpRastrea		
                             WHERE c.flSituacao		= @flSituacao
                                and c.dtIncl		> DATEADD(mi,-90,GETDATE())					
                                and c.cdemprastrea	= @cdemprastrea
                                and (v.dsServidor	= @dsServidor or v.dsServidor is null)
                                
                             order by c.dtIncl asc ");
                    if (dr.HasRows) 
                    {
                        while (dr.Read()) 
                        {
                            Comandos pComando = new Comandos();
                            pComando.codigoRastreador = dr["cdEndRastr"].ToString();
                            pComando.numeroPlaca = dr["nrPlacaVeic"].ToString();
                            // idExterno and cdCmdVeic are parsed with no empty check. A NULL in
                            // either gives "" and int.Parse throws, which ends the loop and sends
                            // control to the catch with the earlier rows kept.
                            pComando.IdExterno = int.Parse(dr["idExterno"].ToString());
                            // A NULL idEnvio reads as "" through ToString, which maps to 0 instead
                            // of being parsed.
                            pComando.IdEnvio = dr["idEnvio"].ToString() == "" ? 0 : int.Parse(dr["idEnvio"].ToString());
                            pComando.idComandoVeiculo = int.Parse(dr["cdCmdVeic"].ToString());
                            pComando.descricaoComando = dr["dsComando"].ToString();
                            // cdComando gets the same NULL-to-0 mapping as idEnvio.
                            pComando.codigoComando = dr["cdComando"].ToString() == "" ? 0 : int.Parse(dr["cdComando"].ToString());
                            // This value comes from the left-joined CMDEmpRastr row, so it is an
                            // empty string when no mapping exists for the command and security
                            // level.
                            pComando.codigoComandoTecnologia = dr["cdCmdEmpRastr"].ToString();
                            // The date is turned into text and parsed back with the current
                            // culture. A NULL dtComando gives "" and makes Convert.ToDateTime
                            // throw.
                            pComando.dataComando = Convert.ToDateTime(dr["dtComando"].ToString());
                            pComando.dataEnvio = Convert.ToDateTime(dr["dtComando"].ToString());
                            pComando.descricaoComandoBIN = dr["dsComandoBin"].ToString();
                            pComando.cdModeloEquip = dr["cdModeloEquip"].ToString();
                            // Only this method reads flTipoCmd. AguardandoConfirmacaoDosAlvos
                            // leaves tipoComando at its default.
                            pComando.tipoComando = int.Parse(dr["flTipoCmd"].ToString());
                            pComandos.Add(pComando);
                        }
                    }
                    bd.FechaConexao();
                }
            }
            catch (Exception ex)
            {
                // Logs with the caller's company code. The method still returns the partially
                // filled or empty list.
                Grava.LogDecorrencias(true,
                                    pcodigoEmpRastrea,
                                    "Consulta comandos aguardando comfirmação",
                                    "Ao consultar: ",
                                    "Erro:" + ex.Message,
                                    "Informar equipe Integração.");
            }

            return pComandos;

           
        }

        /// <summary>
        /// Returns pending AssociaAlvos commands from the last 90 minutes for the company, newest
        /// first by inclusion date. Its mapping matches AguardandoConfirmacaoComando except that
        /// tipoComando is not set. Unlike that method, it needs dsServidor to equal pServidor
        /// exactly, so vehicles with a NULL server are not returned.
        /// </summary>
        public static List<Comandos> AguardandoConfirmacaoDosAlvos(int pcodigoEmpRastrea, string pServidor)
        {
            List<Comandos> pComandos = new List<Comandos>();
            try
            {
                BDTransaction bd = new BDTransaction();
                if (bd.AbreConexao())
                {

                    #region Parametros

                    bd.Comando.Parameters.Clear();
                    bd.Comando.Parameters.AddWithValue("@cdEmpRastrea", pcodigoEmpRastrea);
                    bd.Comando.Parameters.AddWithValue("@dsServidor", pServidor ?? "");
                    bd.Comando.Parameters.AddWithValue("@flSituacao", StatusComando.AguardConfimacao);
                    // Narrows the query to the single command code AssociaAlvos. This is what
                    // separates target-association commands from the general list.
                    bd.Comando.Parameters.AddWithValue("@cdComando", ComandosElvilor.AssociaAlvos);

                    #endregion

                    // Here the vehicle is joined by cdVeic, and the 90-minute window uses
                    // dtComando rather than dtIncl. dtComando appears twice in the select list,
                    // and the reader's name lookup returns the first of the two columns.
                    SqlDataReader dr = bd.selectDataReader(@" select cdEndRastr,nrPlacaVeic,idExterno,idEnvio,cdCmdVeic,dsComando,c.cdComando,cdCmdEmpRastr,dtComando,dtComando,dsComandoBin,cdModeloEquip
                                from CMDVeic C (nolock)
                                INNER JOIN Veiculo V(nolock) on v.cdVeic = c.cdVeic
								left join CMDEmpRastr cr (nolock) on (c.cdComando   = cr.cdComando				
                                                  and v.nrNivelSeg   = cr.nrNivelOBC)
                                                  and c.CdEmpRastrea = cr.CdEmpRastrea
                                where C.dtComando  > DATEADD(mi,-90,GETDATE())	
                                AND C.CdEmpRastrea = @cdEmpRastrea
                                AND C.cdComando = @cdComando
                                and C.flSituacao = @flSituacao
                                and dsServidor = @dsServidor
                                ORDER BY C.dtIncl DESC");
                    if (dr.HasRows)
                    {
                        while (dr.Read())
                        {
                            Comandos pComando = new Comandos();
                            pComando.codigoRastreador = dr["cdEndRastr"].ToString();
                            pComando.numeroPlaca = dr["nrPlacaVeic"].ToString();
                            pComando.IdExterno = int.Parse(dr["idExterno"].ToString());
                            pComando.IdEnvio = dr["idEnvio"].ToString() == "" ? 0 : int.Parse(dr["idEnvio"].ToString());
                            pComando.idComandoVeiculo = int.Parse(dr["cdCmdVeic"].ToString());
                            pComando.descricaoComando = dr["dsComando"].ToString();
                            pComando.codigoComando = dr["cdComando"].ToString() == "" ? 0 : int.Parse(dr["cdComando"].ToString());
                            pComando.codigoComandoTecnologia = dr["cdCmdEmpRastr"].ToString();
                            pComando.dataComando = Convert.ToDateTime(dr["dtComando"].ToString());
                            pComando.dataEnvio = Convert.ToDateTime(dr["dtComando"].ToString());
                            pComando.descricaoComandoBIN = dr["dsComandoBin"].ToString();
                            pComando.cdModeloEquip = dr["cdModeloEquip"].ToString();
                            // tipoComando is never assigned here, so consumers of this list see
                            // the type's default.
                            pComandos.Add(pComando);
                        }
                    }
                    bd.FechaConexao();
                }
            }
            catch (Exception ex)
            {
                Grava.LogDecorrencias(true,
                                    pcodigoEmpRastrea,
                                    "Consulta alvos aguardando comfirmação",
                                    "Ao consultar: ",
                                    "Erro:" + ex.Message,
                                    "Informar equipe Integração.");
            }

            return pComandos;


        }

        /// <summary>
        /// Resolves the event code for a macro received on a trip in two steps. It reads the trip's
        /// client, then looks for a client-specific EventoMacro row. If none exists, it falls back
        /// to the generic row whose cdCli is NULL. For example, trip 55 with client 7 and macro 3
        /// first tries cdCli 7 and cdMacro '3', then cdCli NULL and cdMacro '3'. It returns 0 when
        /// the trip or both mappings are missing.
        /// </summary>
        public static int EventosDeMacro(int pcodigoViagem, int pcodigoMacro) 
        {
            int pCodigo = 0;
            try 
            {
                BDTransaction bd = new BDTransaction();
                if (bd.AbreConexao()) 
                {
                    // The integer is concatenated into the SQL text. An int renders only as digits
                    // with an optional sign.
                    SqlDataReader drViagem = bd.selectDataReader("select cdCli from Viagem (nolock) where cdViag= " + pcodigoViagem.ToString());
                    if (drViagem.HasRows) 
                    {
                        drViagem.Read();
                        // A trip whose cdCli is NULL makes int.Parse throw. The error is logged
                        // and the method returns 0.
                        int pcodigoCliente = int.Parse(drViagem["cdCli"].ToString());
                        // All queries run on the same bd. SqlClient allows one open reader per
                        // connection unless multiple active result sets are enabled, so the trip
                        // reader is closed before the next query.
                        drViagem.Close();
                        // cdMacro is compared as a quoted string, so the macro number is matched
                        // as text.
                        SqlDataReader dr = bd.selectDataReader("select cdEvento from EventoMacro (nolock) where cdCli= " + pcodigoCliente.ToString() + " and cdMacro = '" + pcodigoMacro.ToString() + "'");
                        if (dr.HasRows) 
                        {
                            dr.Read();
                            pCodigo = int.Parse(dr["cdEvento"].ToString());
                            dr.Close();
                        }
                        else 
                        {
                            // The client-specific reader is closed before the fallback query for
                            // the same one-open-reader reason.
                            dr.Close();

                            // The generic row with cdCli NULL is the default mapping, shared by
                            // clients without their own entry.
                            SqlDataReader drGeral = bd.selectDataReader("select cdEvento from EventoMacro (nolock) where cdCli is null and cdMacro = '" + pcodigoMacro.ToString() + "'");
                            if (drGeral.HasRows) 
                            {
                                drGeral.Read();
                                pCodigo = int.Parse(drGeral["cdEvento"].ToString());
                            }
                            drGeral.Close();
                        }
                    }
                    // This close covers the path where the trip had no rows. On the other path the
                    // reader was already closed.
                    drViagem.Close();
                    bd.FechaConexao();
                }
            }
            catch (Exception ex) 
            {
                // No company code is passed in, so the log uses RecuperaCodigoEmpresaRastreamento
                // with an empty argument.
                Grava.LogDecorrencias(true, Funcao.RecuperaCodigoEmpresaRastreamento(""), "Consulta evento da macro", "Ao consultar", "Erro:" + ex.Message, "Informar equipe Integração.");
            }
            return pCodigo;
        }

        /// <summary>
        /// Maps a non-conformity type code to its event code through EventoAlerta and takes the
        /// first row returned. It returns 0 when there is no mapping, the connection does not open,
        /// or an error is logged.
        /// </summary>
        public static int EventosDeAlerta(int pCdTipoNConf) 
        {
            int pCodigo = 0;
            try 
            {
                BDTransaction bd = new BDTransaction();
                if (bd.AbreConexao()) 
                {
                    SqlDataReader dr = bd.selectDataReader("select cdEvento from EventoAlerta (nolock) where cdTpNConf= " + pCdTipoNConf.ToString());
                    if (dr.HasRows) 
                    {
                        dr.Read();
                        pCodigo = int.Parse(dr["cdEvento"].ToString());

                    }
                    dr.Close();
                    bd.FechaConexao();
                }
            }
            catch (Exception ex) 
            {
                Grava.LogDecorrencias(true, Funcao.RecuperaCodigoEmpresaRastreamento(""), "Consulta eventos de alertas", "Ao consultar: ", "Erro:" + ex.Message, "Informar equipe Integração.");
            }
            return pCodigo;
        }

        /// <summary>
        /// Runs the same trip-client lookup and client-then-generic fallback as EventosDeMacro. It
        /// returns the event code, not a flag, so a caller treats 0 as "no event mapped".
        /// </summary>
        public static int ExisteEventos(int pcodigoViagem, int pcodigoMacro) 
        {
            int pCodigo = 0;
            try 
            {
                BDTransaction bd = new BDTransaction();
                if (bd.AbreConexao()) 
                {
                    SqlDataReader drViagem = bd.selectDataReader("select cdCli from Viagem (nolock) where cdViag= " + pcodigoViagem.ToString());
                    if (drViagem.HasRows) 
                    {
                        drViagem.Read();
                        int pcodigoCliente = int.Parse(drViagem["cdCli"].ToString());
                        drViagem.Close();
                        SqlDataReader dr = bd.selectDataReader("select cdEvento from EventoMacro (nolock) where cdCli= " + pcodigoCliente.ToString() + " and cdMacro = '" + pcodigoMacro.ToString() + "'");
                        if (dr.HasRows) 
                        {
                            dr.Read();
                            pCodigo = int.Parse(dr["cdEvento"].ToString());
                            dr.Close();
                        }
                        else 
                        {
                            dr.Close();
                            SqlDataReader drGeral = bd.selectDataReader("select cdEvento from EventoMacro (nolock) where cdCli is null and cdMacro = '" + pcodigoMacro.ToString() + "'");
                            if (drGeral.HasRows) 
                            {
                                drGeral.Read();
                                pCodigo = int.Parse(drGeral["cdEvento"].ToString());
                            }
                            drGeral.Close();
                        }
                    }
                    drViagem.Close();
                    bd.FechaConexao();
                }
            }
            catch (Exception ex) 
            {
                Grava.LogDecorrencias(true, Funcao.RecuperaCodigoEmpresaRastreamento(""), "Consulta se existe o evento", "Ao consultar", "Erro:" + ex.Message, "Informar equipe Integração.");
            }
            return pCodigo;
        }

        /// <summary>
        /// Reads the client's flPermiteRAsemAE flag for a monitoring record by joining Cliente and
        /// Monitoracao on cdCli. There is no try block, so database errors and a NULL flag, which
        /// fails int.Parse, reach the caller. When no row is found, the returned Clientes keeps
        /// PermiteRAsemAE at its default.
        /// </summary>
        public static Clientes PermiteRespostaAutomaticaSemAE(int pCdMonit) 
        {
            Clientes pClientes = new Clientes();
            BDTransaction bd = new BDTransaction();
            if (bd.AbreConexao()) 
            {
                bd.Comando.Parameters.Clear();
                SqlDataReader dr = bd.selectDataReader(" select flPermiteRAsemAE from Cliente C(nolock),Monitoracao M(nolock)  where M.cdCli = C.cdCli and cdMonit = " + pCdMonit.ToString());
                if (dr.HasRows) 
                {
                    dr.Read();
                    pClientes.PermiteRAsemAE = int.Parse(dr["flPermiteRAsemAE"].ToString());
                }
                dr.Close();
                bd.FechaConexao();
            }
            return pClientes;
        }

        /// <summary>
        /// Decides whether an event may be sent for a monitoring record. The monitoring row holds
        /// two pipe-separated lists of event codes, one for general alerts and one for target
        /// alerts. If the code appears in either list, the method returns false. For example, with
        /// DSNAOGERARALERTAS "12| 45|7" and event 45, the split gives " 45", which Trim turns into
        /// "45" and matches. The method returns true when no row exists or an error occurs before
        /// the check.
        /// </summary>
        public static bool AlertasDaRegraDeContigencia(int pcodigoMonitoracao, int pcodigoEvento) 
        {
            bool liberaEnvioUCP = true, liberaEnvioAS = true, liberaEnvio = true;
            string pNaoGerarAlertas = string.Empty;
            string pNaoGerarAlertasAlvo = string.Empty;
            try 
            {
                BDTransaction bd = new BDTransaction();
                if (bd.AbreConexao()) 
                {

                   

                    SqlDataReader dr = bd.selectDataReader(" SELECT DSNAOGERARALERTAS, DSNAOGERARALERTASALVO FROM MONITORACAO (NOLOCK)  where cdMonit = " + pcodigoMonitoracao.ToString());
                    if (dr.HasRows) 
                    {
                        dr.Read();
                        pNaoGerarAlertas = dr["DSNAOGERARALERTAS"].ToString();
                        pNaoGerarAlertasAlvo = dr["DSNAOGERARALERTASALVO"].ToString();

                        // A NULL column reads as "", and splitting that gives one empty element.
                        // An empty string never equals an integer's text, so nothing is blocked.
                        string[] NaoGerarAlertas = pNaoGerarAlertas.Split('|');
                        string[] NaoGerarAlertasAlvo = pNaoGerarAlertasAlvo.Split('|');

                        foreach (string codigo in NaoGerarAlertas) 
                        {
                            // Matching is by exact text after trimming, so "045" would not match
                            // event 45.
                            if (codigo.Trim() == pcodigoEvento.ToString()) 
                            {
                                liberaEnvioUCP = false;
                                break;
                            }
                        }
                        foreach (string codigo in NaoGerarAlertasAlvo) 
                        {
                            if (codigo.Trim() == pcodigoEvento.ToString()) 
                            {
                                liberaEnvioAS = false;
                                break;
                            }
                        }

                        // Either list alone is enough to block sending. liberaEnvio starts true,
                        // so it only ever changes to false.
                        if (!liberaEnvioUCP || !liberaEnvioAS) {
                            liberaEnvio = false;
                        }
                    }
                    dr.Close();
                    bd.FechaConexao();
                }
            }
            catch (Exception ex) 
            {
                Grava.LogDecorrencias(true, Funcao.RecuperaCodigoEmpresaRastreamento(""), "Alerta da regra de Contigência", "Ao consultar", "Erro: " + ex.Message, "Informar equipe Integração.");
            }
            return liberaEnvio;
        }

        /// <summary>
        /// Returns the monitoring code (cdMonit) recorded for a sent vehicle command. It returns -1
        /// when the connection does not open or no cmdveic row exists. There is no try block, so
        /// query errors and a NULL cdmonit, which fails int.Parse, propagate to the caller.
        /// </summary>
        public static int MonitoracaoDoComandoEnviado(int pIdComandoVeiculo) 
        {
            int cdMonit = -1;
            BDTransaction bd = new BDTransaction();
            if (bd.AbreConexao()) 
            {
                SqlDataReader dr = bd.selectDataReader("select cdmonit from cmdveic (nolock) where cdCmdVeic = " + pIdComandoVeiculo.ToString());
                if (dr.HasRows) 
                {
                    dr.Read();
                    // The reader's name lookup falls back to a case-insensitive match when no
                    // exact match exists, so "CdMonit" finds the cdmonit column.
                    cdMonit = int.Parse(dr["CdMonit"].ToString());
                }
                dr.Close();
                bd.FechaConexao();
            }
            return cdMonit;

        }

        /// <summary>
        /// Decides whether a command may be sent to a vehicle. It maps the command code to the
        /// accessory the command depends on, then asks CadastroElvilor whether the vehicle has that
        /// accessory. For example, ProibePortas maps to SensorPortas, and a false answer from
        /// CadastroElvilor blocks the command. Commands not listed in the switch are allowed
        /// without a lookup. An exception is logged and the command is allowed.
        /// </summary>
        public static bool AcessoriosDoVeiculo(int pcodigoEmpRastrea, int pcodigoVeiculo, int pcodigoComando) 
        {
            bool pLiberaComando = true;
            try 
            {
                // -1 is the "no accessory needed" marker that the check after the switch tests
                // for.
                int pCodigoAcessorio = -1;

                // Case labels must be compile-time constants, so ComandosElvilor and the values
                // assigned from Acessorios are read as constants here.
                switch (pcodigoComando) {
                    case ComandosElvilor.AutorizaPortaMotorista:
                    case ComandosElvilor.ProibePortaMotorista:
                    case ComandosElvilor.ModoSeguroDesabSensorPortaMotorista:
                    case ComandosElvilor.ModoSeguroHabSensorPortaMotorista:
                        pCodigoAcessorio = Acessorios.SensorPortaMotorista;
                        break;

                    case ComandosElvilor.AutorizaPortaCarona:
                    case ComandosElvilor.ProibePortaCarona:
                    case ComandosElvilor.ModoSeguroDesabSensorPortaCarona:
                    case ComandosElvilor.ModoSeguroHabSensorPortaCarona:
                        pCodigoAcessorio = Acessorios.SensorPortaCarona;
                        break;

                    case ComandosElvilor.AutorizaPortas:
                    case ComandosElvilor.ProibePortas:
                        pCodigoAcessorio = Acessorios.SensorPortas;
                        break;

                    case ComandosElvilor.ModoSeguroDesabSensorBauTraseiro:
                    case ComandosElvilor.ModoSeguroHabilitaSensorBauTraseiro:
                        pCodigoAcessorio = Acessorios.SensorBauTraseiro;
                        break;

                    case ComandosElvilor.ModoSeguroHabilitaSensorBauLateral:
                    case ComandosElvilor.ModoSeguroDesabSensorBauLateral:
                        pCodigoAcessorio = Acessorios.SensorBauLateral;
                        break;

                    case ComandosElvilor.PermiteDesengateCarreta:
                    case ComandosElvilor.ProibeDesengateCarreta:
                    case ComandosElvilor.ModoSeguroHabilitaSensorDesengate:
                    case ComandosElvilor.ModoSeguroDesabSensorEngate:
                        pCodigoAcessorio = Acessorios.SensorEngDesengCarreta;
                        break;

                    case ComandosElvilor.Destrava_Bau:
                    case ComandosElvilor.Trava_Bau:
                        pCodigoAcessorio = Acessorios.AtuadorBau;
                        break;

                    case ComandosElvilor.Destrava_BauTraseiro:
                    case ComandosElvilor.Trava_BauTraseiro:
                    case ComandosElvilor.ModoSeguroDestravaPortaBauTraseiro:
                    case ComandosElvilor.ModoSeguroTravaPortaBauTraseiro:
                        pCodigoAcessorio = Acessorios.AtuadorBauTraseiro;
                        break;

                    case ComandosElvilor.Destrava_BauLateral:
                    case ComandosElvilor.Trava_BauLateral:
                    case ComandosElvilor.ModoSeguroDestravaPortaBauLateral:
                    case ComandosElvilor.ModoSeguroTravaPortaBauLateral:
                        pCodigoAcessorio = Acessorios.AtuadorBauLateral;
                        break;

                    case ComandosElvilor.Libera_Trava5Roda:
                    case ComandosElvilor.Aciona_Trava5Roda:
                    case ComandosElvilor.ModoSeguroDesativaTrava5Roda:
                    case ComandosElvilor.ModoSeguroAtivarTrava5Roda:
                        pCodigoAcessorio = Acessorios.AtuadorTrav5Rodata;
                        break;

                    // All satellite reporting-interval changes, from 5 to 60 minutes, depend on
                    // the satellite antenna accessory.
                    case ComandosElvilor.AlteraTempoSatelite_10_MIN:
                    case ComandosElvilor.AlteraTempoSatelite_15_MIN:
                    case ComandosElvilor.AlteraTempoSatelite_30_MIN:
                    case ComandosElvilor.AlteraTempoSatelite_45_MIN:
                    case ComandosElvilor.AlteraTempoSatelite_5_MIN:
                    case ComandosElvilor.AlteraTempoSatelite_60_MIN:
                        pCodigoAcessorio = Acessorios.AntenaSatelital;
                        break;
                }

                // -1 means the command has no accessory requirement, so CadastroElvilor is not
                // called.
                if (pCodigoAcessorio != -1)
                {
                    if (!CadastroElvilor(pcodigoVeiculo, pCodigoAcessorio))
                        pLiberaComando = false;
                }
            }
            catch (Exception ex) 
            {
                Grava.LogDecorrencias(true, pcodigoEmpRastrea, "Consulta acessórios do veículo", "Ao counsulta ", "Erro:" + ex.Message, "Informar equipe Integração.");
            }
            return pLiberaComando;
        }

        /// <summary>
        /// Tells whether an alert should be treated as caused by maintenance. It reads the latest
        /// maintenance record (by DTSOLICITA) for the vehicle with the given tracker address in the
        /// company. If that record is in situation "0" or "2", it walks the pipe-separated cause
        /// codes. Each cause that ConsultaCausaDaManutencao recognises is compared with the alert
        /// code, and any matching pair sets the result to true. When cdCarreta is positive, the
        /// trailer's latest record goes through the same loop, so a match on either vehicle returns
        /// true.
        /// </summary>
        public static bool VeiculoEmManutencao(int pcodigoEmpRastrea, string pRastreador, int pcodigoAlerta, int cdCarreta) 
        {
            bool pVeicManutencao = false;
            try 
            {
                BDTransaction bd = new BDTransaction();
                if (bd.AbreConexao()) 
                {
                    bd.Comando.Parameters.Clear();
                    // A null tracker address is bound as an empty string rather than leaving the
                    // parameter unset.
                    bd.Comando.Parameters.AddWithValue("@cdEnderRastr", pRastreador ?? string.Empty);
                    SqlDataReader dr = bd.selectDataReader("SELECT TOP 1 MANUT.DTSOLICITA, MANUT.DSMOTIVO, MANUT.DSCAUSAMANUT, MANUT.FLSITUACAO " +
                                " FROM HISTMANUTVEIC MANUT(NOLOCK)				" +
                                " INNER JOIN VEICULO VEIC ON (VEIC.CDVEIC = MANUT.CDVEIC )	" +
                                " WHERE VEIC.CDENDERRASTR	= @cdEnderRastr   AND VEIC.CDEMPRASTREA	= " + pcodigoEmpRastrea.ToString() +
                                " ORDER BY DTSOLICITA DESC ");

                    if (dr.HasRows) 
                    {
                        dr.Read();
                        // Only the latest record counts, so an older open record behind a newer
                        // one in another situation is ignored.
                        if (dr["flsituacao"].ToString() == "0" || dr["flsituacao"].ToString() == "2") 
                        {
                            string[] codigos = dr["DSCAUSAMANUT"].ToString().Split('|');
                            for (int b = 0; b < codigos.Length; b++) 
                            {
                                // Empty segments map to 0, so "3||5" yields 3, 0 and 5. A
                                // non-numeric segment makes Convert.ToInt32 throw, and the catch
                                // logs the error and returns the flag as it stood.
                                int pCdCausa = codigos[b] == "" ? 0 : Convert.ToInt32(codigos[b]);
                                // Each cause code costs one more query on its own connection
                                // through ConsultaCausaDaManutencao.
                                if (ConsultaCausaDaManutencao(pCdCausa))
                                {
                                    // Each test pairs one maintenance-cause constant with one
                                    // alert constant. The flag is only ever set to true, never
                                    // reset, so the order of the tests and of the cause codes does
                                    // not change the result.
                                    if ((pCdCausa == TipoCausaDaManutencao.BotaoPanico && pcodigoAlerta == AlarmesNaoConformidades.BotaoPanico))
                                        pVeicManutencao = true;
                                    if (pCdCausa == TipoCausaDaManutencao.PainelViolado && pcodigoAlerta == AlarmesNaoConformidades.Painel_Violado)
                                        pVeicManutencao = true;
                                    if (pCdCausa == TipoCausaDaManutencao.PerdaDeBateria && pcodigoAlerta == AlarmesNaoConformidades.PerdaBateria)
                                        pVeicManutencao = true;
                                    if ((pCdCausa == TipoCausaDaManutencao.ViolacaoDeAntena && pcodigoAlerta == AlarmesNaoConformidades.ViolacaoDeAntena) || pcodigoAlerta == AlarmesNaoConformidades.ViolacaoDaAntena)
                                        pVeicManutencao = true;
                                    if (pCdCausa == TipoCausaDaManutencao.SensorEngateDesengate && pcodigoAlerta == AlarmesNaoConformidades.SensorEngateDesengate)
                                        pVeicManutencao = true;
                                    if (pCdCausa == TipoCausaDaManutencao.SensorBau && pcodigoAlerta == AlarmesNaoConformidades.SensorPortaBau)
                                        pVeicManutencao = true;
                                    if (pCdCausa == TipoCausaDaManutencao.SensorBauLateral && pcodigoAlerta == AlarmesNaoConformidades.SensorPortaBauLateral)
                                        pVeicManutencao = true;
                                    if (pCdCausa == TipoCausaDaManutencao.SensorBauTraseiro && pcodigoAlerta == AlarmesNaoConformidades.SensorPortaBauTraseiro)
                                        pVeicManutencao = true;
                                    if (pCdCausa == TipoCausaDaManutencao.SensorPorta && pcodigoAlerta == AlarmesNaoConformidades.ViolacaoDeCabine)
                                        pVeicManutencao = true;
                                    if (pCdCausa == TipoCausaDaManutencao.SensorPortaCarona && pcodigoAlerta == AlarmesNaoConformidades.ViolacaoDeCabine)
                                        pVeicManutencao = true;
                                    if (pCdCausa == TipoCausaDaManutencao.SensorPortaMotorista && pcodigoAlerta == AlarmesNaoConformidades.SensorPortaMotorista)
                                        pVeicManutencao = true;
                                    if (pCdCausa == TipoCausaDaManutencao.TecladoDesconectado && pcodigoAlerta == AlarmesNaoConformidades.TecladoDesconectado)
                                        pVeicManutencao = true;
                                }
                            }
                        }
                    }

                    // The trailer check uses a second BDTransaction because the vehicle's reader
                    // dr is still open on bd at this point.
                    if (cdCarreta > 0) 
                    {
                        BDTransaction bd2 = new BDTransaction();
                        if (bd2.AbreConexao()) 
                        {
                            // The trailer is selected by its vehicle code alone, with no company
                            // filter, and again only its most recent maintenance record is read.
                            SqlDataReader dr2 = bd2.selectDataReader("SELECT TOP 1 MANUT.DTSOLICITA, MANUT.DSMOTIVO, MANUT.DSCAUSAMANUT, MANUT.FLSITUACAO " +
                                            " FROM HISTMANUTVEIC MANUT(NOLOCK)				" +
                                            " INNER JOIN VEICULO VEIC ON (VEIC.CDVEIC = MANUT.CDVEIC )	" +
                                            " WHERE VEIC.CDVEIC	='" + cdCarreta.ToString() + "' ORDER BY DTSOLICITA DESC ");

                            if (dr2.HasRows)
                            {
                                dr2.Read();
                                if (dr2["flsituacao"].ToString() == "0" || dr2["flsituacao"].ToString() == "2")
                                {
                                    string[] codigos = dr2["DSCAUSAMANUT"].ToString().Split('|');
                                    for (int b = 0; b < codigos.Length; b++)
                                    {
                                        int pCdCausa = codigos[b] == "" ? 0 : Convert.ToInt32(codigos[b]);
                                        if (ConsultaCausaDaManutencao(pCdCausa))
                                        {
                                            if ((pCdCausa == TipoCausaDaManutencao.BotaoPanico && pcodigoAlerta == AlarmesNaoConformidades.BotaoPanico))
                                                pVeicManutencao = true;
                                            if (pCdCausa == TipoCausaDaManutencao.PainelViolado && pcodigoAlerta == AlarmesNaoConformidades.Painel_Violado)
                                                pVeicManutencao = true;
                                            if (pCdCausa == TipoCausaDaManutencao.PerdaDeBateria && pcodigoAlerta == AlarmesNaoConformidades.PerdaBateria)
                                                pVeicManutencao = true;
                                            if ((pCdCausa == TipoCausaDaManutencao.ViolacaoDeAntena && pcodigoAlerta == AlarmesNaoConformidades.ViolacaoDeAntena) || pcodigoAlerta == AlarmesNaoConformidades.ViolacaoDaAntena)
                                                pVeicManutencao = true;
                                            if (pCdCausa == TipoCausaDaManutencao.SensorEngateDesengate && pcodigoAlerta == AlarmesNaoConformidades.SensorEngateDesengate)
                                                pVeicManutencao = true;
                                            if (pCdCausa == TipoCausaDaManutencao.SensorBau && pcodigoAlerta == AlarmesNaoConformidades.SensorPortaBau)
                                                pVeicManutencao = true;
                                            if (pCdCausa == TipoCausaDaManutencao.SensorBauLateral && pcodigoAlerta == AlarmesNaoConformidades.SensorPortaBauLateral)
                                                pVeicManutencao = true;
                                            if (pCdCausa == TipoCausaDaManutencao.SensorBauTraseiro && pcodigoAlerta == AlarmesNaoConformidades.SensorPortaBauTraseiro)
                                                pVeicManutencao = true;
                                            if (pCdCausa == TipoCausaDaManutencao.SensorPorta && pcodigoAlerta == AlarmesNaoConformidades.ViolacaoDeCabine)
                                                pVeicManutencao = true;
                                            if (pCdCausa == TipoCausaDaManutencao.SensorPortaCarona && pcodigoAlerta == AlarmesNaoConformidades.SensorPortaCarona)
                                                pVeicManutencao = true;
                                            if (pCdCausa == TipoCausaDaManutencao.SensorPortaMotorista && pcodigoAlerta == AlarmesNaoConformidades.SensorPortaMotorista)
                                                pVeicManutencao = true;
                                        }
                                    }
                                }
                            }
                        }
                        dr.Close();
                        bd2.FechaConexao();
                    }

                    dr.Close();
                    bd.FechaConexao();
                }
            }
            catch (Exception ex) 
            {
                // The error is logged with the caller's company code, and the method returns
                // whatever the flag held when the failure happened.
                Grava.LogDecorrencias(true, pcodigoEmpRastrea, "Consulta status veiculo em Manutenção", "Ao counsulta ", "Erro:" + ex.Message, "Informar equipe Integração.");
            }
            return pVeicManutencao;
        }

        /// <summary>
        /// Returns true when the cause code exists in TpAcessMotivoManut, which limits the
        /// maintenance check to registered causes. It returns false when no row exists, the
        /// connection does not open, or an error is logged. Code 0, produced from an empty cause
        /// segment, returns true only if a row with 0 exists. The reader is not read; HasRows alone
        /// decides the result.
        /// </summary>
        public static bool ConsultaCausaDaManutencao(int pcodigoCausa) 
        {
            bool pLiberaEnvio = false;
            try {
                BDTransaction bd = new BDTransaction();
                if (bd.AbreConexao()) 
                {
                    bd.Comando.Parameters.Clear();
                    bd.Comando.Parameters.AddWithValue("@cdMotivoManutencao", pcodigoCausa);
                    SqlDataReader dr = bd.selectDataReader(" SELECT cdMotivoManutencao FROM TpAcessMotivoManut (NOLOCK) WHERE cdMotivoManutencao = @cdMotivoManutencao");
                    if (dr.HasRows)
                        pLiberaEnvio = true;
                   
                    bd.FechaConexao();
                }
            }
            catch (Exception ex) 
            {
                // This log uses Funcao.codigoEmpRastreamento directly, where the other lookups in
                // this class call RecuperaCodigoEmpresaRastreamento.
                Grava.LogDecorrencias(true, Funcao.codigoEmpRastreamento, "Consulta Motivo da Manutencao ", "Ao realizar a consulta", "Erro: " + ex.Message, "Informar equipe Integração.");
            }
            return pLiberaEnvio;
        }

        /// <summary>
        /// Returns VLINTELIGENCIAEMB for the company as an integer. It
        /// returns 0 when the company is missing or on error. A NULL value throws inside int.Parse
        /// and is logged.
        /// </summary>
        public static int DadosDaEmpresaDeRastreamento(int pcodigoEmpRastreamento) 
        {
            int pInteligenciaEmbarcada = 0;
            try 
            {
                BDTransaction bd = new BDTransaction();
                if (bd.AbreConexao()) 
                {
                    bd.Comando.Parameters.Clear();
                    bd.Comando.Parameters.AddWithValue("@CdEmpRastrea", pcodigoEmpRastreamento);
                    // The company code is bound as @CdEmpRastrea, so the query text stays fixed
                    // for every company.
                    SqlDataReader dr = bd.selectDataReader(" SELECT VLINTELIGENCIAEMB FROM EMPRASTREAMENTO (NOLOCK) WHERE CDEMPRASTREA = @CdEmpRastrea");
                    if (dr.HasRows) 
                    {
                        dr.Read();
                        pInteligenciaEmbarcada = int.Parse(dr["VLINTELIGENCIAEMB"].ToString());
                    }
                    dr.Close();
                    bd.FechaConexao();
                }
            }
            catch (Exception ex) 
            {
                Grava.LogDecorrencias(true, Funcao.RecuperaCodigoEmpresaRastreamento(""), "Consulta empresa de rastreamento", "Ao realizar a consulta", "Erro: " + ex.Message, "Informar equipe Integração.");
            }
            return pInteligenciaEmbarcada;
        }

        /// <summary>
        /// Returns every AlvoEmbarcado row of the trip with the given situation, each column copied
        /// as text. A NULL column becomes an empty string through ToString. There is no ORDER BY,
        /// so the list order is whatever the database returns. An empty list is returned when
        /// nothing matches or on a logged error.
        /// </summary>
        public static List<AlvosDoCliente> AlvosDoCliente(int pCodViagem, int psituacaoDoAlvo) 
        {
            List<AlvosDoCliente> pAlvoCliente = new List<AlvosDoCliente>();
            try 
            {
                BDTransaction bd = new BDTransaction();
                if (bd.AbreConexao()) 
                {
                    #region Parametros

                    bd.Comando.Parameters.Clear();
                    bd.Comando.Parameters.AddWithValue("@cdViag", pCodViagem);
                    bd.Comando.Parameters.AddWithValue("@flsituacao", psituacaoDoAlvo);

                    #endregion

                    // The \t escapes inside the query text are tab characters that act as
                    // whitespace in the SQL.
                    SqlDataReader dr = bd.selectDataReader(" SELECT cdviag,nrSeq,dsNome,dsRua,nrRua,dsBairro,vlLat,vlLong, flOrigem,flSituacao,cdTpAlvo,cdApoio,cdDoc,cdAlvoEmb     \t FROM AlvoEmbarcado (nolock)\t\t\t\t\t WHERE cdViag = @cdViag and flsituacao = @flsituacao");
                    if (dr.HasRows) 
                    {
                        while (dr.Read()) 
                        {
                            AlvosDoCliente pAlvo = new AlvosDoCliente();
                            pAlvo.codigoViagem = dr["cdviag"].ToString();
                            pAlvo.numeroSequencia = dr["nrSeq"].ToString();
                            pAlvo.nomeAlvo = dr["dsNome"].ToString();
                            pAlvo.rua = dr["dsRua"].ToString();
                            pAlvo.numeroRua = dr["nrRua"].ToString();
                            pAlvo.bairro = dr["dsBairro"].ToString();
                            pAlvo.valorLatitude = dr["vlLat"].ToString();
                            pAlvo.valorLongitude = dr["vlLong"].ToString();
                            pAlvo.origem = dr["flOrigem"].ToString();
                            pAlvo.situacao = dr["flSituacao"].ToString();
                            pAlvo.tipoAlvo = dr["cdTpAlvo"].ToString();
                            pAlvo.codigoApoio = dr["cdApoio"].ToString();
                            pAlvo.codigoDocumento = dr["cdDoc"].ToString();
                            pAlvo.codigoAlvoEmbarcado = dr["cdAlvoEmb"].ToString();
                            pAlvoCliente.Add(pAlvo);

                        }
                    }
                    bd.FechaConexao();
                }
            }
            catch (Exception ex) 
            {
                Grava.LogDecorrencias(true, Funcao.RecuperaCodigoEmpresaRastreamento(""), "Consulta alvos do cliente", "Ao realizar a consulta", "Erro: " + ex.Message, "Informar equipe Integração.");
            }
            return pAlvoCliente;
        }

        public static DataTable DetalhesDoAlvo(int pcodigoViagem, string pcodigoDoTipoAlvo)
        {
            DataTable pDtDetalhesDoAlvo = new DataTable();
            try 
            {
                BDTransaction bd = new BDTransaction();
                if (bd.AbreConexao()) 
                {

                    string where;
                    if (!string.IsNullOrEmpty(pcodigoDoTipoAlvo))
                        where = "  and cdTpAlvo = @cdTpAlvo";
                    else
                        where = "  and cdTpAlvo is null";

                    bd.Comando.Parameters.Clear();
                    // The parameter is added only when the type clause refers to it, so the query
                    // text and the parameter set stay in step.
                    if (!string.IsNullOrEmpty(pcodigoDoTipoAlvo))
                        bd.Comando.Parameters.AddWithValue("@cdTpAlvo", pcodigoDoTipoAlvo);

                    // The trip id is concatenated after "aa.cdviag =", and the type clause begins
                    // with spaces, which keeps the appended tokens separate.
                    pDtDetalhesDoAlvo = bd.selectDataTable(@" select v.cdCli,aa.flSituacao,aa.dsErro,nrSeq,flOrigem,aa.dsnome, 
                                            aa.vlLat,aa.vlLong,dsRua,nrRua,dsBairro,nrCEP,nrFone1,nrFone2,aa.dsFax,cdApoio,cdDoc,
                                            aa.cdViag,cdTpAlvo,dsnomecid,uf.dssiglauf,v.cdEndRastr from alvoembarcado aa (nolock)
                                            inner join cidade cid     (nolock) on (aa.cdcid       = cid.cdcid)
                                            inner join estado uf      (nolock) on (cid.cduf       = uf.cduf)
                                            inner join Viagem v       (nolock) on (v.cdViag       = aa.cdViag)
                                            where aa.flsituacao  = 0                                                                               
                                              and aa.cdviag      = " + pcodigoViagem.ToString() + @""
                                              +where +
                                              " order by nrseq");
                    
                    bd.FechaConexao();
                }
            }
            catch (Exception ex) 
            {
                Grava.LogDecorrencias(true, Funcao.RecuperaCodigoEmpresaRastreamento(""), "Consulta detalhes do alvo", "Ao realizar a consulta", "Erro: " + ex.Message, "Informar equipe Integração.");
            }
            return pDtDetalhesDoAlvo;
        }

        /// <summary>
        /// Returns true when the trip has at least one target in situation 0. It returns false when
        /// there are none, the connection does not open, or an error is logged.
        /// </summary>
        public static bool AlvosCadastrados(int pCodViagem) 
        {
            bool pcoteudov = false;
            try 
            {
                BDTransaction bd = new BDTransaction();
                if (bd.AbreConexao()) 
                {

                    SqlDataReader dr = bd.selectDataReader(
                    " SELECT cdviag " +
                    " FROM AlvoEmbarcado (nolock) " +
                    " WHERE cdViag	=" + pCodViagem.ToString() +
                    "   and flsituacao	= 0");

                    // Only the existence of rows matters, so no row is read.
                    pcoteudov = dr.HasRows;

                    bd.FechaConexao();
                }
            }
            catch (Exception ex) 
            {
                Grava.LogDecorrencias(true, Funcao.RecuperaCodigoEmpresaRastreamento(""), "Consulta alvos cadastrados", "Ao realizar a consulta", "Erro: " + ex.Message, "Informar equipe Integração.");
            }
            return pcoteudov;
        }

        /// <summary>
        /// Builds the set of distinct target situations of a trip as one pipe-delimited string. For
        /// example, situations 0 and 2 give "|0|2|", and a trip without targets gives "|". Every
        /// value has a pipe on each side, so a test such as Contains("|0|") cannot match inside
        /// "|10|".
        /// </summary>
        public static string SituacaoDosAlvos(int pCodViagem) 
        {
            string pcoteudov = "|";
            try 
            {
                BDTransaction bd = new BDTransaction();
                if (bd.AbreConexao()) 
                {
                    bd.Comando.Parameters.Clear();

                    SqlDataReader dr = bd.selectDataReader(
                        " SELECT DISTINCT(flSituacao) " +
                        " FROM AlvoEmbarcado (nolock) " +
                        " WHERE cdViag		=" + pCodViagem.ToString());

                    if (dr.HasRows) 
                    {
                        while (dr.Read()) 
                        {
                            // A NULL situation arrives as DBNull rather than null, and its text is
                            // empty, so it adds an empty entry such as "|0||". Trim removes spaces
                            // around the value and its trailing pipe.
                            pcoteudov += (dr["flSituacao"]?.ToString() + "|").Trim();
                        }
                    }

                    bd.FechaConexao();
                }
            }
            catch (Exception ex) 
            {
                Grava.LogDecorrencias(true, Funcao.RecuperaCodigoEmpresaRastreamento(""), "Consulta situacao do alvo", "Ao realizar a consulta", "Erro: " + ex.Message, "Informar equipe Integração.");
            }
            return pcoteudov;
        }
       
        /// <summary>
        /// Returns the cdLayout and tpLayout rows of the company's LayoutDeMacros entries with
        /// flAtualizado 0. The company code is concatenated into the query text. An empty DataTable
        /// comes back when the connection does not open or an error is logged.
        /// </summary>
        public static DataTable VerificaLayouts(int pcodigoEmpRastrea)
        {
            DataTable dtlayouts = new DataTable();
            try 
            {
                BDTransaction bd = new BDTransaction();

                if (bd.AbreConexao()) 
                {

                    #region Parametros

                    bd.Comando.Parameters.Clear();

                    #endregion

                    dtlayouts = bd.selectDataTable(@" SELECT cdLayout,tpLayout FROM dbo.LayoutDeMacros (nolock) WHERE cdEmpRastrea	="+ pcodigoEmpRastrea.ToString() +
                        "   and flAtualizado   = 0") ;
                    bd.FechaConexao();
                }
            }
            catch (Exception ex) 
            {
                // The error is logged with the caller's company code, and the empty table created
                // at the start is returned.
                Grava.LogDecorrencias(true,
                                    pcodigoEmpRastrea, 
                                    "Consulta layout ", 
                                    "Ao realizar a consulta",
                                    "Erro: " + ex.Message, 
                                    "Informar equipe Integração.");
            }

          

            return dtlayouts;
        }
        
       
    }

}
