/*
 * Read-only lookups for the tracking integration, each done by a public static method of this part
 * of Consulta. Each method creates its own BDTransaction (or BDTransactionTecnologia), and most
 * first clear and refill the parameters on that object's Comando. They then run one or two
 * parameterized SELECTs with NOLOCK hints through selectDataReader and turn the first row, or just
 * whether a row exists, into the return value. Each method starts from a fixed default (-1, 0,
 * false, true or a freshly constructed object) and returns it unchanged when the connection does
 * not open, no row matches, or an exception is logged through Grava.LogDecorrencias in methods
 * that catch. SituacaoDoVeiculoEmTransito calls MacrosDeMovimentoRecebidas to override its
 * distance-based answer, and EventosDoComando also writes a monitoring event through
 * Grava.EventoMonitoracao. NULL columns read through ToString come back as empty strings, which is
 * why most integer fields are tested against "" before int.Parse.
 */
using System;
using System.Data.SqlClient;
using static ClasseBiblioteca.Maskara;

namespace ClasseBiblioteca
{
    /// <summary>
    /// Realiza todas as transações com o banco de dados
    /// Select
    /// </summary>
    public partial class Consulta
    {
        /// <summary>
        /// Função responsável por consultar o último evento de um comando recebido
        /// </summary>
        /// <param name="pcodigoEmpRastrea">Código da empresa de rastreamento</param>
        /// <param name="pcodigoComando">Código do comando para consulta</param>
        /// <returns>Retorna o código do evento caso não exista retorno -1</returns>
        public static int EventosDoComando(int pcodigoEmpRastrea, int pcodigoMonitoracao, int pcodigoViagem,  int pcodigoCliente, int pcodigoComando, int pcodigoUsuario)
        {
            // Stays -1 unless a matching EventoComando row is found. pcodigoEmpRastrea is used
            // only for the error log, and pcodigoMonitoracao, pcodigoViagem and pcodigoUsuario
            // only for the event written below.
            int cdEvento = -1;
            try
            {
                // A client code of zero or less skips the lookup entirely, and the method returns
                // -1 without touching the database.
                if (pcodigoCliente > 0)
                {
                    BDTransaction Escolta = new BDTransaction();
                    if (Escolta.AbreConexao())
                    {
                        Escolta.Comando.Parameters.Clear();
                        Escolta.Comando.Parameters.AddWithValue("@cdCli", pcodigoCliente);
                        Escolta.Comando.Parameters.AddWithValue("@cdComando", pcodigoComando);

                        // Only the first row of the reader is read, so if several events exist for
                        // the same client and command, whichever row the server returns first is
                        // used.
                        SqlDataReader DrEvtComando = Escolta.selectDataReader("select cdEvento from EventoComando (nolock) where cdCli= @cdCli and cdComando = @cdComando");

                        if (DrEvtComando.HasRows)
                        {
                            DrEvtComando.Read();

                            // A NULL cdEvento becomes an empty string and int.Parse throws, which
                            // is caught below; cdEvento is then still -1 and no event is written.
                            cdEvento = int.Parse(DrEvtComando["cdEvento"].ToString());

                            // The found event is recorded against the monitoring and trip with the
                            // current local time as text. If this call throws, the catch logs it,
                            // but the event code already parsed is still returned.
                            Grava.EventoMonitoracao(pcodigoMonitoracao, pcodigoViagem, cdEvento, -1, DateTime.Now.ToString(), null, -1, -1, pcodigoUsuario);
                        }

                        if (!DrEvtComando.IsClosed)
                            DrEvtComando.Close();

                        Escolta.FechaConexao();
                    }
                }
            }
            catch (Exception exception)
            {
                // Failures are logged under the caller's tracking company code and not rethrown,
                // so callers can tell success from failure only by the returned code.
                Grava.LogDecorrencias(true, pcodigoEmpRastrea, "Consulta Evento do Comando", "Ao realizar a consulta de eventos do Comando", "Erro: " + exception.Message, "Informar equipe Integração.");
            }

            return cdEvento;
        }

        /// <summary>
        /// Função responsável por consultar a situação dos sensores e atuadores de um determinado comando
        /// </summary>
        /// <param name="pcodigoComando">Código do comando Recebido</param>
        /// <returns></returns>
        public static SituacaoDeSensoresEAtuadores SituacaoDosSensoresEAtuadoresDoComando(int pcodigoComando)
        {
            // Returned as constructed when the connection fails, no CMD row matches or an error
            // occurs; a field is overwritten only when its column holds a value.
            SituacaoDeSensoresEAtuadores SituacaoEquipamentos = new SituacaoDeSensoresEAtuadores();

            BDTransaction Escolta = new BDTransaction();
            // The try sits inside this check, so the FechaConexao call below runs whether or not
            // the connection opened and whether or not a query error was caught.
            if (Escolta.AbreConexao())
            {
                try
                {
                    Escolta.Comando.Parameters.Clear();
                    Escolta.Comando.Parameters.AddWithValue("@cdComando", pcodigoComando);

                    SqlDataReader DrSituacao = Escolta.selectDataReader(" SELECT flSitBau,flSitBloqueio,flSitDesengate,flSitSireneLed,flSit5Roda,flAlerta\r\n" +
                                                                        "                            FROM dbo.CMD (NOLOCK) WHERE cdComando = @cdComando");

                    if (DrSituacao.HasRows)
                    {
                        DrSituacao.Read();

                        // All six flag columns follow the same pattern. An empty string from a
                        // NULL column leaves the field as the object already held it. A
                        // non-numeric value throws, so the remaining flags are skipped, while
                        // fields set earlier keep their new values.
                        if (!string.IsNullOrEmpty(DrSituacao["flSitBau"].ToString()))
                            SituacaoEquipamentos.flSitBau = int.Parse(DrSituacao["flSitBau"].ToString());

                        if (!string.IsNullOrEmpty(DrSituacao["flSitBloqueio"].ToString()))
                            SituacaoEquipamentos.flSitBloqueio = int.Parse(DrSituacao["flSitBloqueio"].ToString());

                        if (!string.IsNullOrEmpty(DrSituacao["flSitDesengate"].ToString()))
                            SituacaoEquipamentos.flSitDesengate = int.Parse(DrSituacao["flSitDesengate"].ToString());

                        if (!string.IsNullOrEmpty(DrSituacao["flSitSireneLed"].ToString()))
                            SituacaoEquipamentos.flSitSireneLed = int.Parse(DrSituacao["flSitSireneLed"].ToString());

                        if (!string.IsNullOrEmpty(DrSituacao["flSit5Roda"].ToString()))
                            SituacaoEquipamentos.flSit5Roda = int.Parse(DrSituacao["flSit5Roda"].ToString());

                        if (!string.IsNullOrEmpty(DrSituacao["flAlerta"].ToString()))
                            SituacaoEquipamentos.flAlerta = int.Parse(DrSituacao["flAlerta"].ToString());
                    }

                    if (!DrSituacao.IsClosed)
                        DrSituacao.Close();
                }
                catch (Exception exception)
                {
                    // No company code is passed into this method, so the log uses the code
                    // returned by Funcao.RecuperaCodigoEmpresaRastreamento with an empty argument.
                    Grava.LogDecorrencias(true, Funcao.RecuperaCodigoEmpresaRastreamento(""), "Consulta situação dos sensores e atuadores do comando", "Ao realizar a consulta", "Erro: " + exception.Message, "Informar equipe Integração.");
                }
            }

            Escolta.FechaConexao();

            return SituacaoEquipamentos;
        }

        /// <summary>
        /// Realiza a consulta das últimas posições e identifica se a carreta ou não está em transito
        /// </summary>
        /// <param name="pcodigoMonitoracao">Código da monitoração recebida</param>
        /// <returns>retorna a situação do veiculo em transito</returns>
        public static int SituacaoDoVeiculoEmTransito(int pcodigoEmpRastrea, int pcodigoMonitoracao, DateTime pdataEvtAcao)
        {
            // -1 means no answer: it is returned when the connection fails, when the monitoring
            // has no row joining to a history position and a vehicle, or when any read or
            // conversion throws.
            int situacaoEmTransito = -1;
            // Created outside the try so that the catch can also call FechaConexao on it.
            BDTransaction Escolta = new BDTransaction();
            try
            {
                if (Escolta.AbreConexao())
                {
                    Escolta.Comando.Parameters.Clear();
                    Escolta.Comando.Parameters.AddWithValue("@cdMonit", pcodigoMonitoracao);

                    // The join on dtultpos = dtpos ties the speed to the monitoring's latest
                    // position. The left join brings HistManutVeic rows only while the vehicle's
                    // flSitManut is 0 or 2, and TOP 1 with ORDER BY dtIncl DESC picks the newest
                    // of them. ManutVeic holds the fixed maintenance text when that row's
                    // dsCausaManut contains any of the listed pipe-delimited codes, and NULL
                    // otherwise.
                    SqlDataReader DrPosicao = Escolta.selectDataReader(" SELECT top 1 m.vlUltPosLat, \r\n" +
                                                                       "                         m.vlUltPosLong,\r\n" +
                                                                       "                                     m.vlPosAntLat,            \r\n" +
                                                                       "                                     m.vlPosAntLong,             \r\n" +
                                                                       "                                     mhp.vlVelocidade,           \r\n" +
                                                                       "                                     m.dtUltPos,                 \r\n" +
                                                                       "                                     m.dtPosAnt,                 \r\n" +
                                                                       "                                     HMV.dsCausaManut,           \r\n" +
                                                                       "                                     case                        \r\n" +
                                                                       "                                        when charindex('|17|', HMV.dsCausaManut) > 0 \r\n" +
                                                                       "                                                           then 'VEICULO EM MANUTENCAO'\r\n" +
                                                                       "                                        when charindex('|28|', HMV.dsCausaManut) > 0 \r\n" +
                                                                       "                                                           then 'VEICULO EM MANUTENCAO'\r\n" +
                                                                       "                                        when charindex('|25|', HMV.dsCausaManut) > 0 \r\n" +
                                                                       "                                                           then 'VEICULO EM MANUTENCAO'\r\n" +
                                                                       "                                        when charindex('|9|', HMV.dsCausaManut) > 0 \r\n" +
                                                                       "                                                           then 'VEICULO EM MANUTENCAO'\r\n" +
                                                                       "                                     end as ManutVeic \r\n" +
                                                                       "                        from monitoracao m (nolock) \r\n" +
                                                                       "                        inner join monithistpos mhp (nolock) on ((m.cdMonit = mhp.cdMonit) and (m.dtultpos = mhp.dtpos)) \r\n" +
                                                                       "                        inner join veiculo v (nolock) on m.cdVeic = v.cdVeic \r\n" +
                                                                       "                        left join HistManutVeic HMV (nolock) on ((HMV.cdVeic = m.cdveic) and (v.flSitManut in(0,2))) \r\n" +
                                                                       "                        where m.cdMonit = @cdmonit\r\n" +
                                                                       "                        order by HMV.dtIncl desc ");

                    if (DrPosicao.HasRows)
                    {
                        DrPosicao.Read();

                        double latAntVeiculo = Convert.ToDouble(DrPosicao["vlPosAntLat"]);
                        double longAntVeiculo = Convert.ToDouble(DrPosicao["vlPosAntLong"]);
                        double lastLatVeiculo = Convert.ToDouble(DrPosicao["vlUltPosLat"]);
                        double lastLongVeiculo = Convert.ToDouble(DrPosicao["vlUltPosLong"]);
                        // dtARastreador holds the latest position time and dtNRastreador the
                        // previous one, so the span computed below is latest minus previous.
                        DateTime dtARastreador = Convert.ToDateTime(DrPosicao["dtUltPos"]);
                        DateTime dtNRastreador = Convert.ToDateTime(DrPosicao["dtPosAnt"]);
                        // int.Parse throws on a decimal or empty speed value, which also ends in
                        // the catch block with -1, where the connection is closed.
                        int velocidade = int.Parse(DrPosicao["vlVelocidade"].ToString());
                        // A NULL ManutVeic reads as an empty string, which counts as not in
                        // maintenance.
                        string caumaManut = DrPosicao["ManutVeic"].ToString();

                        // Vehicles in maintenance are classed EmManutencao regardless of position
                        // or speed, and the macro check below is skipped for them.
                        if (caumaManut != "VEICULO EM MANUTENCAO")
                        {
                            // Distance between the previous and the latest position, in whatever
                            // unit Funcao.CalcDistEntrePontos returns; it is divided by seconds
                            // below.
                            double dist = Funcao.CalcDistEntrePontos(latAntVeiculo, longAntVeiculo, lastLatVeiculo, lastLongVeiculo);

                            TimeSpan timesp = dtARastreador - dtNRastreador;

                            double intervaloData = timesp.TotalSeconds;

                            // Example: a distance of 30 over 60 seconds gives 0.5, which is under
                            // 1, so the vehicle counts as stopped unless the reported speed is
                            // above zero. A distance of 120 over 60 seconds gives 2, so the
                            // vehicle is moving. Equal timestamps give infinity or NaN from the
                            // double division; neither is below 1, so that case is classed as
                            // moving. A previous time later than the latest one gives a negative
                            // ratio and falls into the stopped branch.
                            double velMediaKM = dist / intervaloData;

                            if (velMediaKM < 1)  // Se deslocamento por segundo for menor que 1 o veiculo está nas coordenadas
                            {
                                situacaoEmTransito = SituacaoDoVeiculo.Parado; // coordenadas

                                if (velocidade > 0) // Se a velicade for maior 0 esta em coordenada com movimento
                                    situacaoEmTransito = SituacaoDoVeiculo.EmMovimento;
                            }
                            else
                                situacaoEmTransito = SituacaoDoVeiculo.EmMovimento; // Em transito

                            // Checked after the distance rule so that a movement macro received
                            // since pdataEvtAcao replaces whatever that rule decided. A -1 from
                            // the call, which includes its own logged failure, keeps the distance
                            // result.
                            int situacaoPorMacro = MacrosDeMovimentoRecebidas(pcodigoEmpRastrea, pcodigoMonitoracao, pdataEvtAcao);

                            if (situacaoPorMacro != -1)
                                situacaoEmTransito = situacaoPorMacro;

                        }
                        else //Veiculo Em Manutenção 
                            situacaoEmTransito = SituacaoDoVeiculo.EmManutencao;

                    }

                    if (!DrPosicao.IsClosed)
                        DrPosicao.Close();
                }

                Escolta.FechaConexao();
            }
            catch (Exception exception)
            {
                // Closed here as well because an exception skips the FechaConexao call at the end
                // of the try.
                Escolta.FechaConexao();
                Grava.LogDecorrencias(true, pcodigoEmpRastrea, "Consulta situação do veiculo em transito", "Ao realizar a consulta para monitoração: " + pcodigoMonitoracao.ToString(), "Erro: " + exception.Message, "Informar equipe Integração.");
            }

            return situacaoEmTransito;
        }

        /// <summary>
        /// Returns SituacaoDoVeiculo.ComReinicio when Mensagens holds at least one message for the
        /// monitoring, created at or after pdataInclusao, with one of the listed macro codes;
        /// otherwise, or on error, it returns -1. It uses a separate BDTransaction instance rather
        /// than the caller's.
        /// </summary>
        public static int MacrosDeMovimentoRecebidas(int pcodigoEmpRastrea, int pcodigoMonitoracao, DateTime pdataInclusao)
        {
            int retorno = -1;
            try
            {
                BDTransaction Escolta = new BDTransaction();
                if (Escolta.AbreConexao())
                {
                    Escolta.Comando.Parameters.Clear();
                    // pdataInclusao is an inclusive lower bound on dtCriacao;
                    // SituacaoDoVeiculoEmTransito passes its pdataEvtAcao here.
                    Escolta.Comando.Parameters.AddWithValue("@dtIni", pdataInclusao);
                    Escolta.Comando.Parameters.AddWithValue("@cdMonit", pcodigoMonitoracao);


                    // Only the presence of rows matters: cdMacro and dtCriacao are never read, and
                    // the number or timing of the matches has no effect.
                    SqlDataReader DrPosicao = Escolta.selectDataReader(" SELECT  cdMacro,           \r\n" +
                                                                       "                               dtCriacao                 \r\n" +
                                                                       "                           FROM    Mensagens (NOLOCK)        \r\n" +
                                                                       "                           WHERE   cdMonit = @cdMonit        \r\n" +
                                                                       "                               AND dtCriacao >= @dtIni   \r\n" +
                                                                       "                               AND cdMacro IN (1, 6, 9, 79)");

                    if (DrPosicao.HasRows)
                        retorno = SituacaoDoVeiculo.ComReinicio;

                    if (!DrPosicao.IsClosed)
                        DrPosicao.Close();
                }

                Escolta.FechaConexao();
            }
            catch (Exception exception)
            {
                Grava.LogDecorrencias(true, pcodigoEmpRastrea, "Consulta Macro de movimentação recebida", "Ao realizar a consulta para monitoração: " + pcodigoMonitoracao.ToString(), "Erro: " + exception.Message, "Informar equipe Integração.");
            }

            return retorno;
        }

        /// <summary>
        /// Consulta os emails do cliente de acordo com o tipo informado no parametro
        /// </summary>
        /// <param name="pcodigoViagem">Código da visgem para consulta caso a Monitoração for uma </param>
        /// <param name="pcodigoCliente">Código do cliente</param>
        /// <param name="ptipoEmail">Tipo do cliente a ser consultado</param>
        /// <returns>Retornará os dados do e-mail do cliente e da viagem caso for uma monitoração sem viagem</returns>
        public static DadosParaEnvioDeEmail DadosParaEnvioEmail(int pcodigoViagem, int pcodigoCliente, int ptipoEmail)
        {
            // Fields not filled below keep whatever the new object holds. A failed connection, a
            // missing trip or an error therefore returns a partly or wholly unfilled object rather
            // than null.
            DadosParaEnvioDeEmail dadosEmail = new DadosParaEnvioDeEmail();
            BDTransaction Escolta = new BDTransaction();

            try
            {
                if (Escolta.AbreConexao())
                {
                    #region ::. Consulta os dados da viagem e do cliente para mandar pro email Caso for uma viagem::.

                    // Trip details are loaded only for a positive trip code. Otherwise only the
                    // email list is built, and the non-conformity fallback address stays as
                    // constructed.
                    if (pcodigoViagem > 0)
                    {
                        Escolta.Comando.Parameters.Clear();
                        Escolta.Comando.Parameters.AddWithValue("@cdViag", pcodigoViagem);

                        // All joins are inner. If the client, client settings, first driver,
                        // carrier, vehicle or tracking company record is missing, the trip yields
                        // no row and none of these fields are set.
                        SqlDataReader DrDados = Escolta.selectDataReader(" \r\n" +
                                                                         "                            SELECT \r\n" +
                                                                         "                              V.CDMOT1, V.CDVEIC, V.NRPLACACAVALO AS NRPLACAVEIC, \r\n" +
                                                                         "                              V.NRPLACACARRETA, C.DSNOME AS CLIENTE, MOT.DSNOME AS MOTORISTA, \r\n" +
                                                                         "                              TRANSP.DSNOME AS TRANSPORTADORA,  V.CDTRANSP, VEIC.NRFROTA, \r\n" +
                                                                         "                              V.CDENDRASTR, EMPRAST.DSNOME AS EMPRESARASTREA, \r\n" +
                                                                         "                              dbo.RETORNACIDADEUF(V.CDCIDORIG) AS CIDADEORIG, \r\n" +
                                                                         "                              dbo.RETORNACIDADEUF(V.CDCIDDEST) AS CIDADEDEST, \r\n" +
                                                                         "                              CLI.FLENVIANCONFVIAG, V.CDROTA, CLI.DSEMAILNCONF \r\n" +
                                                                         "                            FROM \r\n" +
                                                                         "                              VIAGEM V (NOLOCK) \r\n" +
                                                                         "                              INNER JOIN CADASTROPFJ C (NOLOCK) ON V.CDCLI=C.CDPFJ \r\n" +
                                                                         "                              INNER JOIN CLIENTE CLI (NOLOCK) ON C.CDPFJ=CLI.CDCLI \r\n" +
                                                                         "                              INNER JOIN CADASTROPFJ MOT (NOLOCK) ON V.CDMOT1=MOT.CDPFJ \r\n" +
                                                                         "                              INNER JOIN CADASTROPFJ TRANSP (NOLOCK) ON V.CDTRANSP=TRANSP.CDPFJ \r\n" +
                                                                         "                              INNER JOIN VEICULO VEIC (NOLOCK) ON V.CDVEIC=VEIC.CDVEIC \r\n" +
                                                                         "                              INNER JOIN CADASTROPFJ EMPRAST (NOLOCK) ON V.CDEMPRASTREA=EMPRAST.CDPFJ \r\n" +
                                                                         "                            WHERE CDVIAG= @cdViag");

                        if (DrDados.HasRows)
                        {
                            DrDados.Read();

                            dadosEmail.nomeEmpRastrea = DrDados["EMPRESARASTREA"].ToString();
                            dadosEmail.codigoRastreador = DrDados["CDENDRASTR"].ToString();
                            // The inner joins make the vehicle, driver and carrier codes non-NULL;
                            // a NULL route or non-conformity flag is read as 0.
                            dadosEmail.codigoVeiculo = int.Parse(DrDados["CDVEIC"].ToString());
                            dadosEmail.numeroPlacaCavalo = DrDados["NRPLACAVEIC"].ToString();
                            dadosEmail.numeroPlacaCarreta = DrDados["NRPLACACARRETA"].ToString();
                            dadosEmail.numeroFrota = DrDados["NRFROTA"].ToString();
                            dadosEmail.codigoMotorista1 = int.Parse(DrDados["CDMOT1"].ToString());
                            dadosEmail.nomeMotorista = DrDados["MOTORISTA"].ToString();
                            dadosEmail.codigoRota = (DrDados["CDROTA"].ToString() == "" ? 0 : int.Parse(DrDados["CDROTA"].ToString()));
                            dadosEmail.codigoTransportadora = int.Parse(DrDados["CDTRANSP"].ToString());
                            dadosEmail.nomeTrasportadora = DrDados["TRANSPORTADORA"].ToString();
                            dadosEmail.nomeCliente = DrDados["CLIENTE"].ToString();
                            dadosEmail.nomeCidadeOrigem = DrDados["CIDADEORIG"].ToString();
                            dadosEmail.nomeCidadeDestino = DrDados["CIDADEDEST"].ToString();
                            dadosEmail.enviaNaoConformidade = (DrDados["FLENVIANCONFVIAG"].ToString() == "" ? 0 : int.Parse(DrDados["FLENVIANCONFVIAG"].ToString()));
                            dadosEmail.emailNaoConformidade = DrDados["DSEMAILNCONF"].ToString();
                        }

                        if (!DrDados.IsClosed)
                            DrDados.Close();
                    }

                    #endregion

                    #region ::. Consulta os Emails de acordo com o tipo informado da tabela de emails do cliente::.

                    // Collects the addresses from both queries below into one semicolon-separated
                    // string.
                    string email = string.Empty;

                    #region ::. EMAILS/Consulta Padrão::.

                    Escolta.Comando.Parameters.Clear();
                    Escolta.Comando.Parameters.AddWithValue("@cdCli", pcodigoCliente);
                    Escolta.Comando.Parameters.AddWithValue("@cdTpEmail", ptipoEmail);

                    // First pass: the client's addresses of the requested type that are not tied
                    // to a carrier (cdTransp IS NULL).
                    SqlDataReader DrEmail = Escolta.selectDataReader("\r\n" +
                                                                     "                        SELECT dsEmail FROM dbo.EmailCliente (NOLOCK)\r\n" +
                                                                     "                        WHERE cdTpEmail = @cdTpEmail AND cdCli = @cdCli AND cdTransp IS NULL");

                    if (DrEmail.HasRows)
                    {
                        while (DrEmail.Read())
                        {
                            // Every address gets a trailing semicolon. A NULL dsEmail is DBNull
                            // rather than null, so it adds an empty entry followed by a semicolon.
                            email = email + DrEmail["dsEmail"]?.ToString() + ";";
                        }
                    }

                    if (!DrEmail.IsClosed)
                        DrEmail.Close();

                    #endregion

                    #region ::. EMAILS/Consulta Para Todos::.

                    Escolta.Comando.Parameters.Clear();
                    Escolta.Comando.Parameters.AddWithValue("@cdCli", pcodigoCliente);
                    Escolta.Comando.Parameters.AddWithValue("@cdTpEmail", ptipoEmail);

                    // The second pass has no cdTransp filter, so it returns the first pass's rows
                    // again together with those tied to a carrier, and all of them are appended to
                    // the same string. The first reader was closed above before this one replaces
                    // it.
                    DrEmail = Escolta.selectDataReader("\r\n" +
                                                       "                        SELECT dsEmail FROM dbo.EmailCliente (NOLOCK)\r\n" +
                                                       "                        WHERE cdTpEmail = @cdTpEmail AND cdCli = @cdCli");

                    if (DrEmail.HasRows)
                    {
                        while (DrEmail.Read())
                        {
                            email = email + DrEmail["dsEmail"]?.ToString() + ";";
                        }
                    }

                    // Drops the final semicolon: "A;B;" becomes "A;B".
                    if (email.Length > 0)
                        email = email.Substring(0, email.Length - 1);

                    // With no client address at all, the non-conformity address read from the trip
                    // is used; without a trip lookup, that is whatever the new object held.
                    if (string.IsNullOrEmpty(email))
                        email = dadosEmail.emailNaoConformidade;

                    dadosEmail.email = email;

                    if (!DrEmail.IsClosed)
                        DrEmail.Close();

                    #endregion

                    #endregion

                    Escolta.FechaConexao();
                }
            }
            catch (Exception exception)
            {
                // An error in either part is logged under the code from
                // Funcao.RecuperaCodigoEmpresaRastreamento, and whatever was filled before the
                // failure is still returned.
                Escolta.FechaConexao();
                Grava.LogDecorrencias(true, Funcao.RecuperaCodigoEmpresaRastreamento(""), "Consulta dados da Viagem para envio de email", "Ao realizar a consulta", "Erro: " + exception.Message, "Informar equipe Integração.");
            }

            return dadosEmail;
        }

        /// <summary>
        /// Consulta os dados do veiculo apartir do código do rastreador
        /// </summary>
        /// <param name="pcodigoRastreador">Código do rastreador</param>
        /// <returns>Retorna os dados do veiculo</returns>
        public static Maskara.Veiculo DadosDoVeiculo(int pcodigoEmpRastrea, string pcodigoRastreador)
        {
            // With no matching vehicle it comes back as constructed; after an error, only the
            // fields set before the failure are filled.
            Maskara.Veiculo Veic = new Maskara.Veiculo();

            BDTransaction Escolta = new BDTransaction();

            if (Escolta.AbreConexao())
            {
                try
                {
                    Escolta.Comando.Parameters.Clear();
                    Escolta.Comando.Parameters.AddWithValue("@cdEmpRastrea", pcodigoEmpRastrea);
                    Escolta.Comando.Parameters.AddWithValue("@cdEnderRastr", pcodigoRastreador);

                    // Matches the vehicle by the tracker address in its primary column
                    // (cdEnderRastr) for the given tracking company; the secondary columns are
                    // read but not searched.
                    SqlDataReader DrVeic = Escolta.selectDataReader(" SELECT * FROM Veiculo (NOLOCK) WHERE cdEmpRastrea = @cdEmpRastrea and cdEnderRastr = @cdEnderRastr");

                    if (DrVeic.HasRows)
                    {
                        DrVeic.Read();

                        // cdVeic is parsed without a NULL test. The two company codes are tested
                        // first, so a missing second company leaves codigoEmpRastrea2 unset.
                        Veic.codigoVeiculo = int.Parse(DrVeic["cdVeic"].ToString());

                        if (!string.IsNullOrEmpty(DrVeic["cdEmpRastrea"].ToString()))
                            Veic.codigoEmpRastrea = int.Parse(DrVeic["cdEmpRastrea"].ToString());

                        if (!string.IsNullOrEmpty(DrVeic["cdEmpRastrea2"].ToString()))
                            Veic.codigoEmpRastrea2 = int.Parse(DrVeic["cdEmpRastrea2"].ToString());

                        // The remaining columns are copied as text, so NULLs become empty strings;
                        // only flIniciouViagem is converted to a number, with an empty value read
                        // as 0.
                        Veic.codigoRastreador = DrVeic["cdEnderRastr"].ToString();
                        Veic.codigoRastreador2 = DrVeic["cdEnderRastr2"].ToString();
                        Veic.numeroPlaca = DrVeic["nrPlaca"].ToString();
                        Veic.nivelSeguraca = DrVeic["nrNivelSeg"].ToString();
                        Veic.numeroContaEmpRastr = DrVeic["nrContaEmpRastr"].ToString();
                        Veic.numeroContaEmpRastr2 = DrVeic["nrContaEmpRastr2"].ToString();
                        Veic.versaoFirmware = DrVeic["nrVersaoFirmware"].ToString();
                        Veic.descricaoServidor = DrVeic["dsServidor"].ToString();
                        Veic.modeloRastreador = DrVeic["dsModRastreador"].ToString();
                        Veic.iniciouViagem = (DrVeic["flIniciouViagem"].ToString() == "" ? 0 : int.Parse(DrVeic["flIniciouViagem"].ToString()));
                        Veic.permiteIE = DrVeic["flPermiteIE"].ToString();
                        Veic.possuiIE = DrVeic["flPossuiIE"].ToString();
                        Veic.antenaGPRS = DrVeic["flTpRastGPRS"].ToString();
                        Veic.antenaSatelital = DrVeic["flTpRastSatelital"].ToString();
                        Veic.permiteEnviarComando = DrVeic["flPermiteEnviarComando"].ToString();
                    }

                    if (!DrVeic.IsClosed)
                        DrVeic.Close();
                }
                catch (Exception exception)
                {
                    Grava.LogDecorrencias(true, pcodigoEmpRastrea, "Consulta dados do veiculo", "Ao realizar a consulta", "Erro: " + exception.Message, "Informar equipe Integração.");
                }
            }

            // Called after the if block, so it also runs when AbreConexao returned false.
            Escolta.FechaConexao();

            return Veic;
        }

        /// <summary>
        /// Consulta o rastreador primário apartir do código do rastreador
        /// </summary>
        /// <param name="pcodigoRastreador">Código do rastreador</param>
        /// <returns>Retorna o rastreado primária</returns>
        public static Rastreadores RastreadorPrimario(string pcodigoRastreador)
        {
            // Stays as constructed when the tracker has no SegundoRastreador row, the connection
            // fails or the query throws.
            Rastreadores rastreador = new Rastreadores();
            try
            {
                // This is the only method here that uses BDTransactionTecnologia instead of
                // BDTransaction.
                BDTransactionTecnologia BDTecnologia = new BDTransactionTecnologia();
                if (BDTecnologia.AbreConexao())
                {
                    BDTecnologia.Comando.Parameters.Clear();
                    BDTecnologia.Comando.Parameters.AddWithValue("@veiId_Pri", pcodigoRastreador);

                    // Looks up by the primary identifier and returns it together with the paired
                    // secondary identifier, both as text; a NULL secondary becomes an empty
                    // string.
                    SqlDataReader DrRastreador = BDTecnologia.selectDataReader(" SELECT veiId_Pri, veiId_Seg FROM dbo.SegundoRastreador (NOLOCK) WHERE veiId_Pri = @veiId_Pri");

                    if (DrRastreador.HasRows)
                    {
                        DrRastreador.Read();

                        rastreador.rastreadorPrimario = DrRastreador["veiId_Pri"].ToString();

                        rastreador.rastreadorSegundario = DrRastreador["veiId_Seg"].ToString();
                    }

                    if (!DrRastreador.IsClosed)
                        DrRastreador.Close();

                    BDTecnologia.FechaConexao();
                }
            }
            catch (Exception exception)
            {
                Grava.LogDecorrencias(true, Funcao.RecuperaCodigoEmpresaRastreamento(""), "Consulta rastreador primario", "Ao Realizar consulta", "Erro: " + exception.Message, "Informar equipe Integração.");
            }

            return rastreador;
        }

        /// <summary>
        /// Consulta o último comando enviado
        /// </summary>
        /// <returns>Retorna o ID do último comando enviado</returns>
        public static int UltimoComandoEnviado(int pcodigoEmpRastrea)
        {
            // 0 is returned both when there are no commands and when the lookup fails.
            int idEnvio = 0;
            try
            {
                BDTransaction Escolta = new BDTransaction();

                if (Escolta.AbreConexao())
                {
                    Escolta.Comando.Parameters.Clear();
                    // Only the current month number (1 to 12) is passed, with no year, so any row
                    // whose nrMesIncl equals it counts toward the maximum.
                    Escolta.Comando.Parameters.AddWithValue("@nrMesIncl", DateTime.Now.Month);
                    Escolta.Comando.Parameters.AddWithValue("@cdEmpRastrea", pcodigoEmpRastrea);

                    SqlDataReader DrComando = Escolta.selectDataReader(" SELECT MAX(idEnvio) as idEnvio FROM CMDVeic (NOLOCK) \r\n" +
                                                                       "                                WHERE nrMesIncl\t= @nrMesIncl and cdEmpRastrea = @cdEmpRastrea");

                    if (DrComando.HasRows)
                    {
                        DrComando.Read();

                        // MAX over no rows still returns one row holding NULL, so HasRows is true
                        // and the empty-string test turns the result into 0. With idEnvio values 5
                        // and 9 this month, the result is 9.
                        idEnvio = (DrComando["idEnvio"].ToString() == "" ? 0 : int.Parse(DrComando["idEnvio"].ToString()));
                    }

                    if (!DrComando.IsClosed)
                        DrComando.Close();

                    Escolta.FechaConexao();
                }
            }
            catch (Exception exception)
            {
                Grava.LogDecorrencias(true, pcodigoEmpRastrea, "Consulta ultimo comando enviado", "Ao Realizar consulta", "Erro: " + exception.Message, "Informar equipe Integração.");
            }

            return idEnvio;
        }

        /// <summary>
        /// Returns the name of the database the BDTransaction connection uses, via DB_NAME(), or an
        /// empty string when the connection does not open. There is no try block, so a query error
        /// reaches the caller.
        /// </summary>
        public static string BaseDados()
        {
            string baseDados = string.Empty;

            BDTransaction Escolta = new BDTransaction();
            if (Escolta.AbreConexao())
            {
                SqlDataReader Dr = Escolta.selectDataReader("SELECT DB_NAME() AS Base");

                if (Dr.HasRows)
                {
                    Dr.Read();
                    baseDados = Dr["Base"].ToString();
                }

                Escolta.FechaConexao();
            }

            return baseDados;
        }

        /// <summary>
        /// Realiza a consulta das não conformidade de alarme pendentes 
        /// </summary>
        /// <param name="pcodigoMonitoracao">Código da monitoração</param>
        /// <param name="pcodigoAlarme">Código do alarme a ser pesquisado</param>
        /// <returns></returns>
        public static bool AlarmesPendente(int pcodigoMonitoracao, int pcodigoAlarme)
        {
            bool alarmePendente = false;
            BDTransaction Escolta = new BDTransaction();
            // No try block: a connection or query error reaches the caller instead of being
            // logged, and a failed open returns false.
            if (Escolta.AbreConexao())
            {
                Escolta.Comando.Parameters.Clear();
                Escolta.Comando.Parameters.AddWithValue("@cdMonit", pcodigoMonitoracao);
                Escolta.Comando.Parameters.AddWithValue("@cdTpNConf", pcodigoAlarme);

                // Any row for this monitoring and non-conformity type whose flSituacao is not 10
                // counts as pending. Rows with a NULL flSituacao do not match, because the SQL
                // comparison with NULL is unknown. The ORDER BY has no effect on the yes/no
                // answer.
                SqlDataReader DrAlarme = Escolta.selectDataReader(" SELECT * FROM MonitNconf (NOLOCK)                    \r\n" +
                                                                  "                    WHERE cdMonit   = @cdMonit\r\n" +
                                                                  "                      AND cdTpNConf = @cdTpNConf\r\n" +
                                                                  "                      AND flSituacao<> 10\r\n" +
                                                                  "                    ORDER BY dtincl DESC ");

                if (DrAlarme.HasRows)
                    alarmePendente = true;

                Escolta.FechaConexao();
            }

            return alarmePendente;
        }

        /// <summary>
        /// Consulta o tipo da carroceria para identificar se o tipo da carroceria está liberada para receber o code de temperatura
        /// </summary>
        /// <param name="pcodigoVeiculo">Código do veiculo para consulta do tipo da carroceria</param>
        /// <returns></returns>
        public static bool CarroceriaPossueSensorTemperatura(int pcodigoVeiculo)
        {
            // Defaults to true, and an error also leaves it true. Once the body type is found, it
            // is true only when the body type's flag equals 1.
            bool possuiRefrigeracao = true;

            BDTransaction Escolta = new BDTransaction();
            if (Escolta.AbreConexao())
            {
                try
                {
                    // 0 is used when the vehicle is missing or has no body type, and the second
                    // query then looks up body type 0; if that type does not exist either, the
                    // result stays true.
                    int cdTipoCar = 0;

                    Escolta.Comando.Parameters.Clear();
                    Escolta.Comando.Parameters.AddWithValue("@cdVeic", pcodigoVeiculo);

                    SqlDataReader Dr = Escolta.selectDataReader(" SELECT cdTipoCar FROM VEICULO (NOLOCK) WHERE cdVeic = @cdVeic");

                    if (Dr.HasRows)
                    {
                        Dr.Read();
                        cdTipoCar = (Dr["cdTipoCar"].ToString() == "" ? 0 : int.Parse(Dr["cdTipoCar"].ToString()));
                    }

                    if (!Dr.IsClosed)
                        Dr.Close();

                    // The parameters are cleared again because both queries run on the same
                    // Comando, and @cdVeic is not part of the second query.
                    Escolta.Comando.Parameters.Clear();
                    Escolta.Comando.Parameters.AddWithValue("@cdTipoCar", cdTipoCar);

                    Dr = Escolta.selectDataReader(" SELECT flRecebeSensorTemperatura FROM TipoCarroceria (NOLOCK) WHERE cdTipoCar = @cdTipoCar");

                    if (Dr.HasRows)
                    {
                        Dr.Read();

                        int flPossuiRefrigrecao = (Dr["flRecebeSensorTemperatura"].ToString() == "" ? 0 : int.Parse(Dr["flRecebeSensorTemperatura"].ToString()));

                        possuiRefrigeracao = flPossuiRefrigrecao == 1;
                    }

                    if (!Dr.IsClosed)
                        Dr.Close();

                    Escolta.FechaConexao();
                }
                catch (Exception exception)
                {
                    Grava.LogDecorrencias(true, Funcao.RecuperaCodigoEmpresaRastreamento(""), "Consulta Tipo de Carroceria do veiculo", "Ao Realizar consulta", "Erro: " + exception.Message, "Informar equipe Integração.");
                }
            }

            return possuiRefrigeracao;
        }

        /// <summary>
        /// Consulta o Id do comando enviado previamente consultando a empresa de rastreamento e o IdEnvio da mensagem que por sua vez tem um amarração com a cmdveic
        /// </summary>
        /// <param name="pcodigoEmpRastrea"></param>
        /// <param name="pIdEnvio"></param>
        /// <returns></returns>
        public static int IdDoComandoDoVeiculo(int pcodigoEmpRastrea, string pdescricaoServidor, int pIdEnvio)
        {
            // -1 when the connection fails or no command matches.
            int IdComando = -1;

            BDTransaction Escolta = new BDTransaction();
            // No try block, so a query or parse error reaches the caller.
            if (Escolta.AbreConexao())
            {
                Escolta.Comando.Parameters.Clear();
                Escolta.Comando.Parameters.AddWithValue("@cdEmpRastrea", pcodigoEmpRastrea);
                // pIdEnvio is matched against the IdExterno column of CMDVeic, not against
                // idEnvio.
                Escolta.Comando.Parameters.AddWithValue("@IdExterno", pIdEnvio);

                // The inner join with Veiculo leaves out commands whose vehicle row is missing;
                // when several commands match, only the first cdCmdVeic returned is used.
                SqlDataReader Dr = Escolta.selectDataReader("SELECT cdCmdVeic FROM CMDVeic (NOLOCK)\r\n" +
                                                            "                        INNER JOIN Veiculo (NOLOCK) on Veiculo.cdVeic = CMDVeic.cdVeic\r\n" +
                                                            "                        WHERE CMDVeic.CdEmpRastrea = @cdEmpRastrea and IdExterno = @IdExterno");

                if (Dr.HasRows)
                {
                    Dr.Read();

                    IdComando = int.Parse(Dr["cdCmdVeic"].ToString());
                }

                if (!Dr.IsClosed)
                    Dr.Close();

                Escolta.FechaConexao();
            }


            return IdComando;
        }

        /// <summary>
        /// Verifica se a data/hora da última posição do veiculo na tabela veiculoPosicao é maior que 2 minutos do que a o parametro
        /// </summary>
        /// <param name="pcodigoRastreador">Código do rastreador do veiculo</param>
        /// <param name="pdataPosicaoAtual">Data da posição sendo recebida</param>
        /// <returns>Retorna falso caso a posição enviada seja menor que 2 minutos da última posição do veiculo</returns>
        public static bool TempoMinimoUltimaPosicaoVeiculo(int pcodigoEmpRastrea, string pcodigoRastreador, DateTime pdataPosicaoAtual)
        {
            // true means at least two minutes have passed since the stored position, or nothing
            // could be compared: no stored row, a NULL date or a failed lookup.
            bool retorno = true;
            try
            {
                BDTransaction Escolta = new BDTransaction();

                if (Escolta.AbreConexao())
                {
                    Escolta.Comando.Parameters.Clear();
                    Escolta.Comando.Parameters.AddWithValue("@cdEmpRastrea", pcodigoEmpRastrea);
                    Escolta.Comando.Parameters.AddWithValue("@cdEnderRastr", pcodigoRastreador);

                    SqlDataReader Dr = Escolta.selectDataReader(" SELECT dtPos FROM VEICULOPOSICAO (NOLOCK)\r\n" +
                                                                "                                           where cdEmpRastrea = @cdEmpRastrea AND cdEnderRastr = @cdEnderRastr ");

                    if (Dr.HasRows)
                    {
                        Dr.Read();

                        if (!string.IsNullOrEmpty(Dr["dtPos"].ToString()))
                        {
                            // The value is turned into text and parsed back with
                            // Convert.ToDateTime, so both conversions use the current culture's
                            // date format.
                            DateTime dataUltimaPosicao = Convert.ToDateTime(Dr["dtPos"].ToString());

                            // Example: a stored 10:00:00 and an incoming 10:01:30 differ by 90
                            // seconds, under two minutes, so the result is false. An incoming
                            // 10:02:00 is exactly two minutes and stays true. An incoming time
                            // earlier than the stored one gives a negative span and also returns
                            // false.
                            if ((pdataPosicaoAtual - dataUltimaPosicao) < new TimeSpan(0, 2, 0))
                                retorno = false;
                        }
                    }

                    if (!Dr.IsClosed)
                        Dr.Close();

                    Escolta.FechaConexao();
                }

            }
            catch (Exception exception)
            {
                Grava.LogDecorrencias(true, pcodigoEmpRastrea, "Consulta TempoMinimoUltimaPosicaoVeiculo ", "Ao Realizar consulta", "Erro: " + exception.Message, "Informar equipe Integração.");
            }

            return retorno;

        }

        /// <summary>
        /// Realiza a consulta da viagem do veiculo caso a viagem esteja ativa retorna 1 se não retorna -1
        /// </summary>
        /// <param name="pcodigoDaViagem"></param>
        /// <returns></returns>
        public static int SituacaoDaViagem(int pcodigoDaViagem)
        {
            int cdSituacao = -1;
            try
            {
                BDTransaction Escolta = new BDTransaction();
                if (Escolta.AbreConexao())
                {
                    Escolta.Comando.Parameters.Clear();
                    Escolta.Comando.Parameters.AddWithValue("@cdViag", pcodigoDaViagem);

                    // Because the WHERE clause already requires flSituacao = 1, the method can
                    // return only 1 or -1. It returns -1 when there is no such trip, the trip is
                    // not active, the connection fails or an error occurs.
                    SqlDataReader Dr = Escolta.selectDataReader(" SELECT flSituacao FROM Viagem (NOLOCK) \r\n" +
                                                                "                        WHERE cdViag = @cdViag AND flSituacao = 1");

                    if (Dr.HasRows)
                    {
                        Dr.Read();

                        cdSituacao = (Dr["flSituacao"].ToString() == "" ? -1 : int.Parse(Dr["flSituacao"].ToString()));
                    }

                    if (!Dr.IsClosed)
                        Dr.Close();

                    Escolta.FechaConexao();
                }

            }
            catch (Exception exception)
            {
                Grava.LogDecorrencias(true, Funcao.RecuperaCodigoEmpresaRastreamento(""), "Consulta situação da viagem", "Ao realizar a consulta", "Erro: " + exception.Message, "Informar equipe Integração.");
            }

            return cdSituacao;
        }

        /// <summary>
        /// Consulta apartir do codigo do acessorio se o mesmo esta registrado com o tipo de acessorio do veiculo. Se o acessorio não existir nos tipos, identifica q ele não está cadastrado no veiculo
        /// </summary>
        /// <param name="pcodigoVeiculo">Código do veiculo</param>
        /// <param name="pcodigoAcessorio">Código do acessorio</param>
        /// <returns>Retorna booleano informando se o acessorio está cadastrado no veiculo</returns>
        public static bool AcessorioCadastradoNoVeiculo(int pcodigoEmpRastrea, int pcodigoVeiculo, int pcodigoAcessorio)
        {
            // Defaults to true, which is also returned when the connection does not open or the
            // query throws; only a completed query can make it false.
            bool possuiAcessorio = true;

            try
            {
                BDTransaction Escolta = new BDTransaction();
                if (Escolta.AbreConexao())
                {
                    Escolta.Comando.Parameters.Clear();
                    Escolta.Comando.Parameters.AddWithValue("@cdEmpRastrea", pcodigoEmpRastrea);
                    Escolta.Comando.Parameters.AddWithValue("@cdVeic", pcodigoVeiculo);
                    Escolta.Comando.Parameters.AddWithValue("@cdAcess", pcodigoAcessorio);

                    // Links the vehicle's accessory types to the tracking company's accessory
                    // table through nrTpAcessOpen, and checks whether any of them maps to
                    // pcodigoAcessorio.
                    SqlDataReader Dr = Escolta.selectDataReader(" SELECT av.cdTpAcess FROM ACESSVEIC av (NOLOCK) \r\n" +
                                                                "                                INNER JOIN dbo.AcessorioTecnologia a (nolock) ON av.cdTpAcess = a.nrTpAcessOpen\r\n" +
                                                                "                                WHERE a.cdEmpRastrea = @cdEmpRastrea and av.cdVeic = @cdVeic and a.cdAcess= @cdAcess");

                    possuiAcessorio = Dr.HasRows;

                    if (!Dr.IsClosed)
                        Dr.Close();

                    Escolta.FechaConexao();
                }
            }
            catch (Exception exception)
            {
                Grava.LogDecorrencias(true, pcodigoEmpRastrea, "Consulta Acessório cadastrado no veiculo", "Ao realiar consulta", "Erro:" + exception.Message, "Informar equipe Integração.");
            }

            return possuiAcessorio;
        }

        /// <summary>
        /// Returns the flViagIniciada value set for the client and non-conformity type, first for
        /// the given cdGerRiscoCli and, if that finds nothing, for the client's rows with no
        /// cdGerRiscoCli. It returns -1 when neither lookup finds a row, the value is NULL or an
        /// error occurs.
        /// </summary>
        public static int AlertasDaViagem(int pcodigoCliente, int pcodigoGerRiscoCli, int pcodigoNaoConformidade)
        {
            int cdAlerta = -1;

            try
            {
                BDTransaction Escolta = new BDTransaction();
                if (Escolta.AbreConexao())
                {
                    Escolta.Comando.Parameters.Clear();
                    Escolta.Comando.Parameters.AddWithValue("@cdCli", pcodigoCliente);
                    Escolta.Comando.Parameters.AddWithValue("@cdGerRiscoCli", pcodigoGerRiscoCli);
                    Escolta.Comando.Parameters.AddWithValue("@cdTpNConf", pcodigoNaoConformidade);

                    SqlDataReader Dr = Escolta.selectDataReader(" SELECT flViagIniciada FROM AlertasViolacaoCli (NOLOCK)\r\n" +
                                                                "                            WHERE cdCli = @cdCli and cdGerRiscoCli = @cdGerRiscoCli and cdTpNConf = @cdTpNConf");

                    if (Dr.HasRows)
                    {
                        Dr.Read();

                        cdAlerta = (Dr["flViagIniciada"].ToString() == "" ? -1 : int.Parse(Dr["flViagIniciada"].ToString()));
                    }
                    else //caso a consulta na tabela AlertasViolacao com o cdGerRiscoCli não retorne registros realizo outra consulta sem ele
                    {
                        // Closed here, before the shared Comando is reused for the second query;
                        // the parameters are then rebuilt without @cdGerRiscoCli.
                        Dr.Close();

                        Escolta.Comando.Parameters.Clear();
                        Escolta.Comando.Parameters.AddWithValue("@cdCli", pcodigoCliente);
                        Escolta.Comando.Parameters.AddWithValue("@cdTpNConf", pcodigoNaoConformidade);

                        Dr = Escolta.selectDataReader(" SELECT flViagIniciada FROM AlertasViolacaoCli (NOLOCK)\r\n" +
                                                                    "                            WHERE cdCli = @cdCli and cdGerRiscoCli is null and cdTpNConf = @cdTpNConf");

                        if (Dr.HasRows)
                        {
                            Dr.Read();

                            cdAlerta = (Dr["flViagIniciada"].ToString() == "" ? -1 : int.Parse(Dr["flViagIniciada"].ToString()));
                        }
                    }

                    if (!Dr.IsClosed)
                        Dr.Close();

                    Escolta.FechaConexao();
                }
            }
            catch (Exception exception)
            {
                // Logged under Funcao.codigoEmpRastreamento, since no company code is passed into
                // this method.
                Grava.LogDecorrencias(true, Funcao.codigoEmpRastreamento, "Consulta AlertasDaViagem", "Ao realiar consulta", "Erro:" + exception.Message, "Informar equipe Integração.");
            }

            return cdAlerta;
        }

        /// <summary>
        /// Reports whether the ProcMonit row for the process has flAlarme equal to 1. A missing
        /// row, a NULL or any other value, a failed connection or an error all give false.
        /// </summary>
        public static bool MonitoracaoDeProcessos(int pcodigoProcesso)
        {
            bool alarmeIsAtivo = false;
            try
            {
                BDTransaction Escolta = new BDTransaction();
                if (Escolta.AbreConexao())
                {
                    Escolta.Comando.Parameters.Clear();
                    Escolta.Comando.Parameters.AddWithValue("@cdProc", pcodigoProcesso);

                    SqlDataReader Dr = Escolta.selectDataReader(" SELECT flAlarme FROM ProcMonit (NOLOCK) where cdProc = @cdProc");

                    if (Dr.HasRows)
                    {
                        Dr.Read();

                        int FlagAlarme = (Dr["flAlarme"].ToString() == "" ? 0 : int.Parse(Dr["flAlarme"].ToString()));

                        if (FlagAlarme == 1)
                            alarmeIsAtivo = true;
                    }


                    if (!Dr.IsClosed)
                        Dr.Close();

                    Escolta.FechaConexao();
                }
            }
            catch (Exception exception)
            {
                Grava.LogDecorrencias(true, Funcao.codigoEmpRastreamento, "Consulta MonitorarProcessos", "Ao Realizar consulta", "Erro: " + exception.Message, "Informar equipe Integração.");
            }

            return alarmeIsAtivo;
        }

        /// <summary>
        /// Returns true only when the TipoMensagem row for the tracking company and message id,
        /// with flSituacao passed as the text "1", has flGeraBaixado equal to 1. No row, a NULL,
        /// another value or an error all give false.
        /// </summary>
        public static bool GerarAlarmeBaixado(int pcodigoEmpRastrea, string pcodigoAlarme)
        {
            bool gerarAlarmeBaixado = false;
            try
            {
                BDTransaction Escolta = new BDTransaction();

                if (Escolta.AbreConexao())
                {
                    Escolta.Comando.Parameters.Clear();
                    Escolta.Comando.Parameters.AddWithValue("@CdEmpRastrea", pcodigoEmpRastrea);
                    Escolta.Comando.Parameters.AddWithValue("@flSituacao", "1");
                    Escolta.Comando.Parameters.AddWithValue("@idMsg", pcodigoAlarme);

                    // pcodigoAlarme is sent as a string parameter and matched against idMsg; only
                    // the first matching row is read.
                    SqlDataReader Dr = Escolta.selectDataReader(" SELECT flGeraBaixado FROM TipoMensagem (NOLOCK) \r\n" +
                                                                "                                WHERE CdEmpRastrea = @CdEmpRastrea and flSituacao = @flSituacao and idMsg = @idMsg");

                    if (Dr.HasRows)
                    {
                        Dr.Read();

                        int flGerarAlarmeBaixado = (Dr["flGeraBaixado"].ToString() == "" ? 0 : int.Parse(Dr["flGeraBaixado"].ToString()));

                        if (flGerarAlarmeBaixado == 1)
                            gerarAlarmeBaixado = true;
                    }


                    if (!Dr.IsClosed)
                        Dr.Close();

                    Escolta.FechaConexao();
                }
            }
            catch (Exception exception)
            {
                Grava.LogDecorrencias(true, Funcao.codigoEmpRastreamento, "Consulta Gerar alarme baixado", "Ao Realizar consulta", "Erro: " + exception.Message, "Informar equipe Integração.");
            }

            return gerarAlarmeBaixado;
        }
    }
}
