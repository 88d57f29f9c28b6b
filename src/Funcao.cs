/*
 * Static helpers for a vehicle-tracking integration: timestamped logging, SQL Server lookups and
 * inserts through BDTransaction (each method opens its own connection and closes it before
 * returning), macro text formatting driven by per-company mask rules, coordinate and hex
 * conversion, a key=value sequence file, email and command queuing, and trip target preparation.
 * Several methods report through public static fields instead of return values: GetValorCoordFloat
 * fills pResultCoord, GetValorHexDecFloat fills pResultHexDec, BuscaCGCCPF fills pCGCCPF,
 * RecuperaMacroCliente fills pNrCnpjCli and PostXml fills pRespostaPost. Callers must read these
 * right after the call, and concurrent callers share them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace ClasseBiblioteca
{
  public class Funcao
  {
    /// <summary>
    /// Process-wide static state shared by every caller of the class; nothing here resets these
    /// fields between uses, so a value left by one call is still visible to the next.
    /// </summary>
    public static string pFlAlerta;
    public static string pCdEvtTec;
    public static string pCdAlerta;
    public static string pDescMsg;
    /// <summary>
    /// FormataMacro reads this field, not its own parameter, as the fallback text when a '#'-free
    /// mask is empty, so callers must set it before formatting.
    /// </summary>
    public static string pDescMsgOrig;
    public static string pDescEvt;
    public static string pDescEvtOrig;
    public static string pNrPlaca;
    public static string pNrVlPrior;
    public static string pFlMotivoSuper;
    /// <summary>
    /// Written by BuscaCGCCPF with the trip customer's tax id when there is one, else the
    /// monitoring customer's; left unchanged when the monitoring is not found.
    /// </summary>
    public static string pCGCCPF;
    public static string CdMacroOpen;
    public static string DsMacroCli;
    public static string DsMascara;
    /// <summary>
    /// Set to "OK" by PostXml only after an HTTP 200; a failed post does not clear it, so an
    /// earlier "OK" survives a later failure.
    /// </summary>
    public static string pRespostaPost;

    public static int pCdMonit = 0;
    public static int pCdViag = 0;
    public static int pCdAlvo = 0;
    public static int pCdMotSuper = 0;
    public static int pCdEvtAlerta = 0;

    public static bool pEnviaSuper = true;

    /// <summary>
    /// Output of GetValorCoordFloat: signed decimal degrees, reset to 0 at the start of each call
    /// so a parse failure leaves 0.
    /// </summary>
    public static double pResultCoord = 0;
    /// <summary>
    /// Output of GetValorHexDecFloat, overwritten on each call.
    /// </summary>
    public static int pResultHexDec = 0;
    /// <summary>
    /// Written by RecuperaMacroCliente during its second lookup stage: the customer tax id parsed
    /// as a number, or 0 when the monitoring is not found.
    /// </summary>
    public static long pNrCnpjCli = 0;

    public static int codigoEmpRastreamento = 0;
    /// <summary>
    /// Log appends to this path; if it is unset, the StreamWriter constructor throws and the line
    /// is silently dropped.
    /// </summary>
    public static string _caminhoLog;//Caminho do path de log
    /// <summary>
    /// When true, Msg also appends each message to the file at _caminhoLog.
    /// </summary>
    public static bool _gravaLog = false;

    public class Placa
    {

      public string numeroPlaca { get; set; }

    }
    public class RecupEventoTecnologia
    {
      public int codigoEventoTecnologia { get; set; }
      public string flAlerta { get; set; }
      public int codigoAlerta { get; set; }
      public int codigoMonitoracaoSuper { get; set; }
      public string descricaoEvento { get; set; }
      public string descricaoEventoOriginal { get; set; }
    }
    public class RecupMonitViag
    {
      public int cdMonit { get; set; }
      public int cdViag { get; set; }
      public int cdAlvo { get; set; }
    }
    /// <summary>
    /// Result of the macro lookups; when no row matches, codigoMacroOpen stays 0 and the two
    /// strings stay null.
    /// </summary>
    public class RecuperaMacro
    {
      public int codigoMacroOpen { get; set; }
      public string descricaoMacroCliente { get; set; }
      public string descricaoMascara { get; set; }
    }
    public class RecupMacroCliTotvs
    {
      public string codMacro { get; set; }
      public string dsMacroCli { get; set; }
      public string dsMascara { get; set; }
    }

    public class RecuperaEvento
    {
      public int codigoEvento { get; set; }
      public int codigoCliente { get; set; }
    }
    /// <summary>
    /// msgMacro holds the readable text built from the mask; msgMacroOriginal holds the raw field
    /// values as a pipe list such as "|12|AB|".
    /// </summary>
    public class DecodMacro
    {
      public string msgMacro { get; set; }
      public string msgMacroOriginal { get; set; }
    }
    /// <summary>
    /// One property per key of the sequence file read by RecuperaSequencia; a key missing from the
    /// file leaves its property null.
    /// </summary>
    public class RecupUltimoSeq
    {
      public string ultimoSeqReq { get; set; }
      public string ultimoSeqPos { get; set; }
      public string ultimoSeqMsg { get; set; }
      public string ultimoSeqMacro { get; set; }
      public string ultimoSeqEvt { get; set; }
      public string ultimoSeqTmp { get; set; }
    }

    public class MonitSuper
    {
      public bool EnviaSuper { get; set; }
    }
    public class RecupDadosVeic
    {
      public int cdVeic { get; set; }
      public string nrPlaca { get; set; }
    }
    public class CalcTempo
    {
      public string Horas { get; set; }
      public int Minutos { get; set; }
    }
    /// <summary>
    /// Win32 call used by LiberaMemoria; passing -1 for both sizes asks Windows to trim the process
    /// working set.
    /// </summary>
    [DllImport("kernel32.dll", SetLastError = true, ExactSpelling = true)]
    private static extern int SetProcessWorkingSetSize(IntPtr process, int minimumWorkingSetSize, int maximumWorkingSetSize);
    /// <summary>
    /// Each call opens the file in append mode, writes one line and closes it, so no handle stays
    /// open between calls. ASCII encoding turns any non-ASCII character, accented letters included,
    /// into '?'. Every exception is swallowed, so logging never fails the caller.
    /// </summary>
    public static void Log(string strLog)
    {
      try
      {
        StreamWriter log;
        log = new StreamWriter(_caminhoLog, true, System.Text.Encoding.ASCII);
        // Write is used instead of WriteLine, so the CRLF is added here; the timestamp uses the
        // current culture's default date format.
        string linha = DateTime.Now.ToString() + " - " + strLog + "\r\n";
        log.Write(linha);
        log.Close();
      }
      catch
      {
      }
    }
    /// <summary>
    /// Returns the timestamped text for display while passing only the raw message to Log, which
    /// adds its own timestamp; the returned string therefore carries the time even when logging is
    /// off.
    /// </summary>
    public static string Msg(string msg)
    {
      string retorno = msg;
      try
      {

        retorno = DateTime.Now.ToString() + " - " + msg + "\r\n";
        if (_gravaLog) Log(msg);
      }
      catch
      {
      }
      return retorno;
    }
    /// <summary>
    /// Este método executa a procedure que busca o proximo ID para qualquer tabela que usa controle de sequencial.
    /// </summary>
    /// <param name="pCampo">Nome do campo que recebera o ID</param>
    /// <returns>cod do próximo ID</returns>
    public static int BuscaID(string pCampo)
    {
      // Returns 0 both when the connection cannot be opened and when the procedure yields no row,
      // so callers cannot tell "no ID" from a failure.
      int codigo = 0;
      BDTransaction banco = new BDTransaction();
      if (banco.AbreConexao())
      {
        banco.Comando.Parameters.Clear();
        banco.Comando.Parameters.AddWithValue("@Campo", pCampo);
        banco.Comando.Parameters.AddWithValue("@inc", 1);
        // Runs the BuscaId procedure with an increment of 1 and reads the new value from column
        // NovoCod; there is no catch here, so a database error or a NULL NovoCod (which int.Parse
        // cannot read as "") propagates to the caller.
        SqlDataReader dr = banco.executaSQLDataReader(" exec BuscaId @Campo,@inc", 1);
        if (dr.HasRows)
        {
          dr.Read();
          codigo = int.Parse(dr["NovoCod"].ToString());
        }

        dr.Close();
        banco.FechaConexao();
      }
      return codigo;
    }

    public static RecuperaMacro RecuperaMacros(string pEmpRastrea, string pNrConta, string pNrMacro, string pTpMsg)
    {
      // Exact match on macro type, company, account and macro number; only the first row is read,
      // and the result fields stay at their defaults when nothing matches.
      RecuperaMacro param = new RecuperaMacro();
      BDTransaction banco = new BDTransaction();


      if (banco.AbreConexao())
      {
        banco.Comando.Parameters.Clear();
        banco.Comando.Parameters.AddWithValue("flTipoMacro", pTpMsg);
        banco.Comando.Parameters.AddWithValue("cdEmpRastrea", pEmpRastrea);
        banco.Comando.Parameters.AddWithValue("nrContaEmpRastr", pNrConta);
        banco.Comando.Parameters.AddWithValue("nrMacro", pNrMacro);

        string strSql = " select nrMacro, cdMacro, dsMacroCli, dsMascara from  macrocli (nolock) " +
                                " where flTipoMacro		= @flTipoMacro" +
                                  " and cdEmpRastrea		= @cdEmpRastrea" +
                                  " and nrContaEmpRastr	= @nrContaEmpRastr" +
                                  " and nrMacro		= @nrMacro";

        SqlDataReader dr = banco.selectDataReader(strSql);

        if (dr.HasRows)
        {
          dr.Read();
          param.codigoMacroOpen = int.Parse(dr["cdMacro"].ToString());
          param.descricaoMacroCliente = dr["dsMacroCli"].ToString();
          param.descricaoMascara = dr["dsMascara"].ToString();
        }
        // The reader is closed only when it is still open; FechaConexao below runs even when
        // AbreConexao failed.
        if (!dr.IsClosed) dr.Close();
      }

      banco.FechaConexao();

      return param;
    }
    /// <summary>
    /// Método foi criado para caso do cliente venha mandar o BIN com o número da base diferente        
    /// do que foi recebido, pois precisamos recuperar os dados com base no que foi cadastrado na base 
    /// de dados do cliente e não na nossa base, Maskara.
    /// </summary>
    /// <param name="pcodigoEmpRastrea">Código da empesa de rastreamento recem recebido</param>
    /// <param name="pcodigoRastredor">Código do radio</param>
    /// <param name="pcodigoMonitoracao">Código da monitoração recém recebida</param>
    /// <param name="pnumeroMacro">Número da macro recém recebido</param>
    /// <param name="ptipoMensagen">C = Cliente, A = Auxiliar</param>
    public static RecuperaMacro RecuperaMacroCliente(int pcodigoEmpRastrea, string pcodigoRastredor, int pcodigoMonitoracao, string pnumeroMacro, string ptipoMensagen)
    {
      // Resolves a macro in up to four stages and stops at the first one that finds a row: (1) the
      // vehicle with this tracker address joined to MacroCli through its account; (2) the customer
      // tax id of the monitoring, stored in pNrCnpjCli; (3) MacroCli rows whose account equals
      // that tax id; (4) generic rows whose account is a single space or NULL. Only stage 1 fills
      // descricaoMacroCliente; stages 3 and 4 set just the code and the mask.
      RecuperaMacro param = new RecuperaMacro();

      BDTransaction banco = new BDTransaction();
      SqlDataReader dr;

      if (banco.AbreConexao())
      {

        banco.Comando.Parameters.Clear();
        banco.Comando.Parameters.AddWithValue("@cdEmpRastrea", pcodigoEmpRastrea);
        // Null text arguments are sent as empty strings, so a missing tracker address or macro
        // number simply matches nothing instead of failing as a null parameter.
        banco.Comando.Parameters.AddWithValue("@cdEnderRastr", pcodigoRastredor ?? string.Empty);
        banco.Comando.Parameters.AddWithValue("@nrMacro", pnumeroMacro ?? string.Empty);
        banco.Comando.Parameters.AddWithValue("@flTipoMacro", ptipoMensagen ?? string.Empty);
        #region Procura por Veiculo e Número da Macro
        dr = banco.selectDataReader(" select v.cdEnderRastr, v.nrPlaca, c.nrMacro,c.cdMacro,c.dsMascara,dsMacroCli	from Veiculo v (nolock)							" +
                                                        " inner join MacroCli c (nolock) on c.nrContaEmpRastr = v.nrContaEmpRastr	" +
                                                        " where v.cdEnderRastr		=  @cdEnderRastr" +
                                                        "  and c.nrMacro			=  @nrMacro" +
                                                        "       and c.flTipoMacro		=  @flTipoMacro" +
                                                        "  and v.cdEmpRastrea		= @cdEmpRastrea" +
                                                        "					  and c.cdEmpRastrea		= @cdEmpRastrea				");
        #endregion

        if (dr.HasRows)
        {
          dr.Read();
          // A NULL cdMacro reads back as "" and is mapped to 0 instead of reaching int.Parse.
          param.codigoMacroOpen = dr["cdMacro"].ToString() == "" ? 0 : int.Parse(dr["cdMacro"].ToString());
          param.descricaoMacroCliente = dr["dsMacroCli"].ToString();
          param.descricaoMascara = dr["dsMascara"].ToString();
        }
        else
        {
          // The first reader is closed before the next query, since the same command and
          // connection are reused for every stage.
          dr.Close();

          #region Procura pelo CNPJ do Cliente na Monitoração

          banco.Comando.Parameters.Clear();
          banco.Comando.Parameters.AddWithValue("@CdMonit", pcodigoMonitoracao);
          dr = banco.selectDataReader(" select c1.cdPfj, c1.nrCgcCpf as nrCgcCpf_m, c2.cdPfj, c2.nrCgcCpf as nrCgcCpf_v	from Monitoracao (nolock) m" +
                                                                            " inner join CadastroPfj  as c1 (nolock) on (m.cdCli = c1.cdPfj)	" +
                                                                            " left join Viagem as v	       on (m.cdViag = v.cdViag)		" +
                                                                            " left join CadastroPfj	as c2  on (v.cdCli  = c2.cdPfj)			" +
                                                                            " where cdMonit		=	@CdMonit				");
          #endregion

          // Reset before the lookup so a value from an earlier call cannot leak in; when the
          // monitoring does not exist it stays 0 and stage 3 searches for account "0".
          pNrCnpjCli = 0;
          if (dr.HasRows)
          {
            dr.Read();
            // The trip customer's id wins; with no trip the left joins return NULL, which reads as
            // "", and the monitoring customer's id is used instead. A NULL monitoring id would
            // make long.Parse throw, and nothing here catches it.
            if (dr["nrCgcCpf_v"].ToString() != "")
              pNrCnpjCli = long.Parse(dr["nrCgcCpf_v"].ToString());
            else
              pNrCnpjCli = long.Parse(dr["nrCgcCpf_m"].ToString());

          }
          dr.Close();

          #region Procura Macro pelo Retrator e CNPJ do Cliente

          banco.Comando.Parameters.Clear();
          banco.Comando.Parameters.AddWithValue("@EmpRastrea", pcodigoEmpRastrea);
          banco.Comando.Parameters.AddWithValue("@nrMacro", pnumeroMacro ?? string.Empty);
          // The tax id is written into the SQL as the decimal text of the parsed long, so any
          // leading zeros of the stored document are not part of the compared value: a stored
          // "01234567000189" becomes "1234567000189".
          dr = banco.selectDataReader(" select cdMacro,dsMascara from MacroCli (nolock)" +
                                                        " where cdEmpRastrea		= @EmpRastrea			   " +
                                                        " and nrContaEmpRastr	= '" + pNrCnpjCli.ToString() + "'" +
                                                        " and nrMacro		= @nrMacro");
          #endregion

          if (dr.HasRows)
          {
            dr.Read();
            // Stage 3 overwrites the code only when cdMacro is not NULL, while the mask is always
            // taken from the row.
            if (dr["cdMacro"].ToString() != "")
              param.codigoMacroOpen = int.Parse(dr["cdMacro"].ToString());
            param.descricaoMascara = dr["dsMascara"].ToString();

          }
          else
          {
            dr.Read();
            dr.Close();
            #region Procura Macro com base no Retrator
            banco.Comando.Parameters.Clear();
            banco.Comando.Parameters.AddWithValue("@EmpRastrea", pcodigoEmpRastrea);
            banco.Comando.Parameters.AddWithValue("@nrMacro", pnumeroMacro ?? string.Empty);

            // Stage 4 treats an account made of a single space the same as NULL, unlike
            // RecuperaMacroUnica, which accepts only NULL.
            dr = banco.selectDataReader(" select cdMacro,dsMascara from Macrocli (nolock) where cdEmpRastrea		= @EmpRastrea" +
                                                          "  and  (nrContaEmpRastr	= ' '" +
                                                          "   or nrContaEmpRastr is null)" +
                                                          " and nrMacro		= @nrMacro");
            #endregion

            if (dr.HasRows)
            {
              dr.Read();
              // Only a positive code replaces the default 0; the mask is copied even when the code
              // is 0.
              if (int.Parse(dr["cdMacro"].ToString()) > 0)
                param.codigoMacroOpen = int.Parse(dr["cdMacro"].ToString());

              param.descricaoMascara = dr["dsMascara"].ToString();
            }
          }
        }
        // Closes whichever reader was created last, so each path ends with its final reader
        // released.
        if (!dr.IsClosed) dr.Close();
      }

      banco.FechaConexao();

      return param;
    }
    /// <summary>
    /// Método responsável pela leitura das macros genéricas do cliente. Sem instalação e sem viagem.
    /// </summary>
    /// <param name="pEmpRastrea">Código da Empresa de Rastriamento</param>
    /// <param name="pNrConta">Número da conta</param>
    /// <param name="pNrMacro">Número da Macro</param>
    /// <param name="pTpMsg">Tipo da Mensagem</param>
    /// <returns></returns>
    public static RecuperaMacro RecuperaMacroUnica(string pEmpRastrea, string pNrConta, string pNrMacro, string pTpMsg)
    {
      // Generic-macro variant: matches only rows whose account is NULL, for the given type,
      // company and macro number; null arguments become empty strings.
      RecuperaMacro param = new RecuperaMacro();
      BDTransaction banco = new BDTransaction();

      if (banco.AbreConexao())
      {
        banco.Comando.Parameters.Clear();
        banco.Comando.Parameters.AddWithValue("@flTipoMacro", pTpMsg ?? string.Empty);
        banco.Comando.Parameters.AddWithValue("@cdEmpRastrea", pEmpRastrea ?? string.Empty);
        banco.Comando.Parameters.AddWithValue("@nrMacro", pNrMacro ?? string.Empty);
        SqlDataReader dr = banco.selectDataReader("select nrMacro, cdMacro, dsMacroCli, dsMascara from  macrocli (nolock) " +
                                                " where flTipoMacro		= @flTipoMacro" +
                                                  " and cdEmpRastrea		= @cdEmpRastrea" +
                                                  " and nrContaEmpRastr	is null					" +
                                                  " and nrMacro		= @nrMacro");
        if (dr.HasRows)
        {
          dr.Read();
          param.codigoMacroOpen = int.Parse(dr["cdMacro"].ToString());
          param.descricaoMacroCliente = dr["dsMacroCli"].ToString();
          param.descricaoMascara = dr["dsMascara"].ToString();
        }
        if (!dr.IsClosed) dr.Close();
      }

      banco.FechaConexao();

      return param;
    }
    public static int RecuperaCodigoEmpresaRastreamento(string strNomeExecutavel = "")
    {
      #region variaveis de uso da função
      // Returns 0 when the name is not registered, when the connection fails or when an exception
      // is logged below.
      int retorno = 0;
      #endregion

      // With no name given, the running executable's file name is used as the key.
      if (strNomeExecutavel == "")
      {
        // CodeBase is a file URI; Path.GetFileName takes its last segment, the executable name.
        string path = Assembly.GetEntryAssembly().GetName().CodeBase;
        string nomeArquivo = Path.GetFileName(path);
        // Any executable whose name contains this substring is mapped to one fixed name, so
        // differently named copies share a single parameter row.
        if (nomeArquivo.IndexOf("Sascar") != -1)
          nomeArquivo = "Kernel_Sascar.exe";
        strNomeExecutavel = nomeArquivo;
      }

      try
      {
        BDTransaction banco = new BDTransaction();
        if (banco.AbreConexao())
        {
          banco.Comando.Parameters.AddWithValue("@dsExecutavel", strNomeExecutavel);
          // The executable name is the lookup key in paramemprastrea; only the first row's
          // CDEMPRASTREA is read.
          SqlDataReader dr = banco.selectDataReader("select CDEMPRASTREA from paramemprastrea (nolock) where dsExecutavel = @dsExecutavel");
          if (dr.HasRows)
          {
            dr.Read();
            retorno = int.Parse(dr["CDEMPRASTREA"].ToString());
          }

          dr.Close();
          banco.FechaConexao();

        }
      }
      catch (Exception e)
      {
        // Failures are logged with the name that was searched, and the method falls through to
        // return 0.
        Grava.LogDecorrencias(true, 0, "RecuperaCodigoEmpresaRastreamento", "",
          "Eerro ocorrido ao recuperar o código da empresa de rastreamento. Exceção: " + e.Message + " Parametros: strNomeExecutavel => " + strNomeExecutavel,
          "Entrar em contato com o desenvolvimento informando o cdLog.");
      }

      return retorno;

    }

    public static DecodMacro FormataMacro(int pcodigoEmpRastrea, string pnumeroMacro, string pversaoMacro, string pdescricaoOriginal, string pdescricaoMaskara, string playoutMacro, string pmarcador)
    {
      // Breadcrumb that goes into the error log; it only shows whether the final normalisation
      // after the branches was reached.
      string help = string.Empty;

      // Each branch below is chosen by the tracking company code and fills this result
      // independently; an unknown code touches nothing, so msgMacro ends as "" and
      // msgMacroOriginal as the raw text.
      DecodMacro retorna = new DecodMacro();

      try
      {
        // An empty raw text skips every branch, so both outputs end empty.
        if (pdescricaoOriginal != "")
        {
          #region Seguem  regras codificadas

          // Placeholder rule for codes 164048 and 38315: the mask is split on '#', and piece x
          // carries the placeholder "c(x+1)" that receives field x of the underscore-separated raw
          // text. Trace: mask "Temp c1#Nome c2#", raw "_12_AB_" gives pieces ["Temp c1","Nome
          // c2",""], msgMacro "Temp 12Nome AB" and msgMacroOriginal "|12|AB|".
          if (/*EmpRastreamento*/pcodigoEmpRastrea == 164048 || pcodigoEmpRastrea == 38315)
          {
            if (pdescricaoMaskara != null)
            {
              string[] mascaraSeparada = pdescricaoMaskara.Split('#');
              if (mascaraSeparada.Count() > 1)
              {
                int x = 0;
                int count = 0;
                while (pdescricaoOriginal.Length > 0)
                {
                  string valor = string.Empty;
                  int posic = pdescricaoOriginal.IndexOf('_') + 1;
                  // Drops everything up to and including the next '_', so each pass starts at the
                  // first character of a field.
                  pdescricaoOriginal = pdescricaoOriginal.Remove(0, posic);

                  if (pdescricaoOriginal != "")
                  {
                    if (count <= mascaraSeparada.Count())
                    {
                      #region monta a mensagem
                      // A field that begins with '_' is empty: the placeholder is replaced by ""
                      // and an empty entry goes into the pipe list.
                      if (pdescricaoOriginal.Substring(0, 1) == "_")
                      {
                        if (pdescricaoMaskara.IndexOf("c" + (x + 1).ToString()) != -1)
                        {
                          valor = "";
                          retorna.msgMacro = retorna.msgMacro + mascaraSeparada[x].Replace("c" + (x + 1).ToString(), valor);
                          retorna.msgMacroOriginal = retorna.msgMacroOriginal + "|" + valor;
                          pdescricaoOriginal = pdescricaoOriginal.Remove(0, pdescricaoOriginal.IndexOf('_') + 1);
                        }
                        else
                          pdescricaoOriginal = pdescricaoOriginal.Remove(0, pdescricaoOriginal.IndexOf('_') + 1);
                      }
                      else
                      {


                        if (pdescricaoMaskara.IndexOf("c" + (x + 1).ToString()) != -1)
                        {
                          // The value runs up to the next '_'; only the value is removed, leaving
                          // that '_' for the removal at the top of the next pass.
                          valor = pdescricaoOriginal.Substring(0, pdescricaoOriginal.IndexOf('_'));
                          retorna.msgMacro = retorna.msgMacro + mascaraSeparada[x].Replace("c" + (x + 1).ToString(), valor);
                          retorna.msgMacroOriginal = retorna.msgMacroOriginal + "|" + valor;
                          pdescricaoOriginal = pdescricaoOriginal.Remove(0, pdescricaoOriginal.IndexOf('_'));
                        }
                        else
                          pdescricaoOriginal = pdescricaoOriginal.Remove(0, pdescricaoOriginal.IndexOf('_') + 1);
                      }
                      count++;
                      #endregion

                    }
                    x++;
                  }
                }
                // Appends the mask text after the last placeholder, which is the last piece left
                // by the '#' split.
                if (count < mascaraSeparada.Count())
                  retorna.msgMacro = retorna.msgMacro + mascaraSeparada[x];

                retorna.msgMacroOriginal = retorna.msgMacroOriginal + "|";
              }
              else
              {
                // A mask without '#' is used as the message as is; an empty mask falls back to the
                // static pDescMsgOrig.
                if (string.IsNullOrEmpty(pdescricaoMaskara))
                  retorna.msgMacro = pDescMsgOrig;
                else
                  retorna.msgMacro = pdescricaoMaskara;
              }
            }
          }

          // Fixed-width rule for code 37206: playoutMacro lists field widths separated by '|', and
          // each pmarcador-terminated chunk of the mask takes the next slice of the raw text.
          // Trace with layout "2|3", mask "Temp c1#Nome c2#", marker "#" and raw "12ABC": the
          // first pass takes width 2, giving "Temp 12"; the last width has no '|' after it, so the
          // whole remainder "ABC" fills "c2#". Result msgMacro "Temp 12Nome ABC", msgMacroOriginal
          // "|12|ABC|".
          if (/*EmpRastreamento*/ pcodigoEmpRastrea == 37206)
          {
            string auxMskMacro = string.Empty;

            // Without a mask or a layout the raw text is used as the message and no pipe list is
            // built, so msgMacroOriginal is later set to the raw text.
            if (pdescricaoMaskara == "" || pdescricaoMaskara == null)
              retorna.msgMacro = pdescricaoOriginal;
            else
            {
              if (playoutMacro == "" || playoutMacro == null)
                retorna.msgMacro = pdescricaoOriginal;
              else
              {
                // Normalises the layout: the "#$D#$A" sequences are removed, runs of '|' are
                // collapsed to one so that no empty width appears, and double spaces are reduced
                // in both layout and mask.
                playoutMacro = playoutMacro.Replace("#$D#$A", "");
                playoutMacro = playoutMacro.Replace("|||", "|");
                playoutMacro = playoutMacro.Replace("||", "|").Trim();
                playoutMacro = playoutMacro.Replace("  ", " ").Trim();
                pdescricaoMaskara = pdescricaoMaskara.Replace("  ", " ").Trim();

                string descOriginalSemCarac = string.Empty;
                string iniPNT = string.Empty;
                string fimPNT = string.Empty;

                int contadorPR = 0;
                int valIniPNT = 0;
                int valFimPNT = 0;

                while (playoutMacro != "")
                {
                  contadorPR = contadorPR + 1;

                  // Both values are one past an index, so 0 means "not found": no '|' left means
                  // this is the last width.
                  valIniPNT = playoutMacro.IndexOf("|") + 1;
                  valFimPNT = pdescricaoMaskara.IndexOf(pmarcador) + 1;

                  if (valIniPNT == 0)
                  {
                    // Last field: the mask up to and including the marker is consumed, and the
                    // whole remaining raw text (or its part before '_') fills the placeholder
                    // numbered contadorPR, after which the loop ends.
                    auxMskMacro = pdescricaoMaskara.Substring(0, valFimPNT);
                    auxMskMacro = auxMskMacro.Replace("#$D#$A", " ");
                    pdescricaoMaskara = pdescricaoMaskara.Remove(0, valFimPNT);
                    // Each backslash in the chunk becomes the two characters backslash and n.
                    auxMskMacro = auxMskMacro.Replace("\\", "\\n");
                                        
                    if (pdescricaoOriginal.Contains("_"))
                    {
                      descOriginalSemCarac = descOriginalSemCarac + "|" + pdescricaoOriginal.Substring(0, pdescricaoOriginal.IndexOf("_"));
                      retorna.msgMacro = retorna.msgMacro + auxMskMacro.Replace("c" + contadorPR.ToString() + "#", pdescricaoOriginal.Substring(0, pdescricaoOriginal.IndexOf("_")));
                    }
                    else
                    {
                      descOriginalSemCarac = descOriginalSemCarac + "|" + pdescricaoOriginal.Substring(0, pdescricaoOriginal.Length);
                      retorna.msgMacro = retorna.msgMacro + auxMskMacro.Replace("c" + contadorPR.ToString() + "#", pdescricaoOriginal.Substring(0, pdescricaoOriginal.Length));
                    }

                    break;
                  }

                  // The width is the layout text before the next '|'; the layout is then shortened
                  // past that '|'.
                  fimPNT = playoutMacro.Substring(0, valIniPNT - 1).Trim();
                  playoutMacro = playoutMacro.Remove(0, valIniPNT);
                  auxMskMacro = pdescricaoMaskara.Substring(0, valFimPNT);
                  auxMskMacro = auxMskMacro.Replace("#$D#$A", " ");
                  pdescricaoMaskara = pdescricaoMaskara.Remove(0, valFimPNT);
                  auxMskMacro = auxMskMacro.Replace("\\", "\\n");

                  // An empty width counts as 0: the slice is empty and nothing is consumed from
                  // the raw text.
                  if (fimPNT == "")
                    fimPNT = "0";

                  // Takes exactly the declared width from the front of the raw text; a width
                  // longer than the remaining text throws, which the outer catch logs.
                  iniPNT = pdescricaoOriginal.Substring(0, int.Parse(fimPNT));

                  // If the fixed-width slice contains '_', only the part before it is used as the
                  // value; the full width is still removed below.
                  if (iniPNT.Contains("_"))
                  {
                    descOriginalSemCarac = descOriginalSemCarac + "|" + iniPNT.Substring(0, iniPNT.IndexOf("_"));
                    retorna.msgMacro = retorna.msgMacro + auxMskMacro.Replace("c" + contadorPR.ToString() + "#", pdescricaoOriginal.Substring(0, iniPNT.IndexOf("_")));
                  }
                  else
                  {
                    descOriginalSemCarac = descOriginalSemCarac + "|" + iniPNT;
                    retorna.msgMacro = retorna.msgMacro + auxMskMacro.Replace("c" + contadorPR.ToString() + "#", iniPNT);
                  }

                  // Advances the raw text by the full declared width, so the next slice starts
                  // right after this field.
                  pdescricaoOriginal = pdescricaoOriginal.Remove(0, int.Parse(fimPNT));
                  pdescricaoMaskara = pdescricaoMaskara.Replace("\\", "\\n");
                }

                if (!string.IsNullOrEmpty(descOriginalSemCarac))
                  descOriginalSemCarac = descOriginalSemCarac + "|";

                // Whatever mask text follows the last marker is appended unchanged.
                retorna.msgMacro = retorna.msgMacro + pdescricaoMaskara;
                retorna.msgMacroOriginal = descOriginalSemCarac;
              }
            }
          }

          // Mask-walk rule for code 696234: the message starts with a "Macro N Versao V" header,
          // then the mask is copied character by character and each six-character placeholder
          // starting with '_' is replaced by the next underscore-separated raw field. Trace: mask
          // "Temp _00000 Hora _000HR", raw "25_1430" gives msgMacro "Macro N Versao V\nTemp 25
          // Hora 14:30" and msgMacroOriginal "|25|14:30|".
          if (/*EmpRastreamento*/ pcodigoEmpRastrea == 696234)
          {

            #region Declaração de Variáveis
            bool liberaLeitura = true;
            int pos = -1;
            int fimCampo = 0;

            string inicio = "";
            string fim = "";
            string subStr = "";
            string campoSubs = "";
            string camposLidos = "";
            string charTeste = "";
            string originalAux = "";


            string descOriginalSemCarac = string.Empty;
            string auxMacroLeitura = string.Empty;
            #endregion

            // The macro number must parse as an integer; non-numeric text throws and lands in the
            // outer catch, and 0 or less skips the branch.
            if (int.Parse(pnumeroMacro) > 0)
            {
              auxMacroLeitura = "Macro " + pnumeroMacro + " Versao " + pversaoMacro + "\n";


              #region Pré-valida se a mascara não possui nenhum caracter inválido
              // With no mask the raw text is used for both outputs and the walk is skipped.
              if (string.IsNullOrEmpty(pdescricaoMaskara))
              {
                retorna.msgMacro = pdescricaoOriginal;
                retorna.msgMacroOriginal = pdescricaoOriginal;
                liberaLeitura = false;
              }
              else
              {
                //Verifica se possui algum caracter error da mascara "c1#", "c2#" até "c20#". Caractare c1 ou c2 ou c20 deve vir minusculo
                for (int i = 1; i <= 20; i++)
                {
                  // Placeholders must use a lowercase c; an uppercase "C1#" through "C20#"
                  // anywhere in the mask replaces both outputs with a fixed error text and stops
                  // the walk.
                  charTeste = "C" + i + "#";
                  if (pdescricaoMaskara.Contains(charTeste))
                  {
                    retorna.msgMacro = "Macro Autotrac com caracteres inválidos";
                    retorna.msgMacroOriginal = "Macro Autotrac com caracteres inválidos";
                    liberaLeitura = false;
                  }
                }
              }
              #endregion



              if (liberaLeitura)
              {
                originalAux = pdescricaoOriginal;
                for (int i = 0; i < pdescricaoMaskara.Length; i++)
                {
                  // Backslashes in the mask are skipped and never copied to the message.
                  if (pdescricaoMaskara.Substring(i, 1) == "\\")
                  {
                    continue;
                  }
                  if (pdescricaoMaskara.Substring(i, 1) == "_")
                  {

                    if (originalAux != "")
                    {
                      // A leading '_' is the separator left by the previous field and is dropped
                      // before the next value is measured.
                      if (originalAux.Substring(0, 1) == "_")
                      {
                        originalAux = originalAux.Remove(0, 1);
                      }
                      // fimCampo is the index of the value's last character when another '_'
                      // follows, or the remaining length when none does; the checks below tell
                      // these two meanings apart by comparing it with the length.
                      pos = originalAux.IndexOf("_");
                      if (pos >= 0)
                      {
                        fimCampo = pos - 1;
                      }
                      else
                      {
                        fimCampo = originalAux.Length;
                      }
                      // fimCampo is negative only when the next '_' sits at index 0, meaning an
                      // empty field right after a separator.
                      if (fimCampo >= 0)
                      {
                        #region Busca Campo para na Mascara eh DATA ou HORA
                        // Reads up to six mask characters from the placeholder start, fewer near
                        // the end of the mask, to recognise the date and time placeholders.
                        int comp = pdescricaoMaskara.Substring(i, pdescricaoMaskara.Length - i).Length;
                        campoSubs = pdescricaoMaskara.Substring(i, comp >= 6 ? 6 : comp);

                        #endregion

                        // Date placeholder: with at least four characters, "0311" is shown as
                        // "03/11", and the pipe list gets "03/11/" plus the current year. Shorter
                        // values are copied as they are.
                        if (campoSubs == "_000DT")
                        {
                          if (originalAux.Length > 3)
                          {
                            inicio = originalAux.Substring(0, 2);
                            fim = originalAux.Substring(2, 2);
                            subStr = DateTime.Now.Year.ToString();

                            camposLidos = camposLidos + "|" + inicio + "/" + fim + "/" + subStr;

                            auxMacroLeitura = auxMacroLeitura + originalAux.Substring(0, 2) + "/" + originalAux.Substring(2, 2);
                          }
                          else
                          {
                            camposLidos = camposLidos + "|" + originalAux.Substring(0, originalAux.Length);
                            auxMacroLeitura = auxMacroLeitura + originalAux.Substring(0, originalAux.Length);
                          }
                        }
                        else if (campoSubs == "_000HR")
                        {
                          // Time placeholder: "1430" is shown as "14:30" in both outputs; values
                          // shorter than four characters are copied as they are.
                          if (originalAux.Length > 3)
                          {
                            camposLidos = camposLidos + "|" + originalAux.Substring(0, 2) + ":" + originalAux.Substring(2, 2);
                            auxMacroLeitura = auxMacroLeitura + originalAux.Substring(0, 2) + ":" + originalAux.Substring(2, 2);
                          }
                          else
                          {
                            camposLidos = camposLidos + "|" + originalAux.Substring(0, originalAux.Length);
                            auxMacroLeitura = auxMacroLeitura + originalAux.Substring(0, originalAux.Length);
                          }

                        }
                        else
                        {
                          // Other placeholders copy the whole value; equality with the length
                          // means this is the last field and has no '_' after it.
                          if (originalAux.Length == fimCampo)
                          {
                            camposLidos = camposLidos + "|" + originalAux.Substring(0, fimCampo);
                            auxMacroLeitura = auxMacroLeitura + originalAux.Substring(0, fimCampo);
                          }
                          else
                          {
                            camposLidos = camposLidos + "|" + originalAux.Substring(0, fimCampo + 1);
                            auxMacroLeitura = auxMacroLeitura + originalAux.Substring(0, fimCampo + 1);
                          }
                        }
                        // Removes the value but not the '_' after it; that separator is dropped at
                        // the next placeholder.
                        if (originalAux.Length == fimCampo)
                          originalAux = originalAux.Remove(0, fimCampo);
                        else
                          originalAux = originalAux.Remove(0, fimCampo + 1);
                      }
                      else
                      {
                        // An empty field adds a single '_' to the pipe list and a space to the
                        // message without consuming input, so the next placeholder strips that
                        // '_'.
                        camposLidos = camposLidos + "|" + originalAux.Substring(0, 1);
                        auxMacroLeitura = auxMacroLeitura + " ";
                      }
                    }
                    // Together with the loop's own increment this skips the whole six-character
                    // placeholder.
                    i = i + 5;
                  }
                  else
                  {
                    // Literal mask characters are copied into the message unchanged.
                    auxMacroLeitura = auxMacroLeitura + pdescricaoMaskara.Substring(i, 1);
                  }
                }
                if (camposLidos != "")
                {
                  descOriginalSemCarac = camposLidos + "|";
                }
                else
                {
                  descOriginalSemCarac = camposLidos;
                }

                retorna.msgMacro = auxMacroLeitura;
                retorna.msgMacroOriginal = descOriginalSemCarac;

                // When the mask also holds lowercase '#'-terminated placeholders, the same split
                // rule as the 164048 branch runs on the raw text and appends to the outputs just
                // built; unlike that branch, no trailing mask piece is added afterwards.
                if (pdescricaoOriginal != "")
                {
                  if (pdescricaoMaskara.Contains("c1#"))
                  {
                    // The extra '_' ends the last field, so the value search always finds a
                    // terminator.
                    pdescricaoOriginal += "_";

                    if (pdescricaoMaskara != null)
                    {
                      string[] mascaraSeparada = pdescricaoMaskara.Split('#');
                      if (mascaraSeparada.Count() > 1)
                      {
                        int x = 0;
                        int count = 0;
                        while (pdescricaoOriginal.Length > 0)
                        {
                          string valor = string.Empty;
                          int posic = pdescricaoOriginal.IndexOf('_') + 1;
                          pdescricaoOriginal = pdescricaoOriginal.Remove(0, posic);

                          if (pdescricaoOriginal != "")
                          {
                            if (count <= mascaraSeparada.Count())
                            {
                              #region monta a mensagem
                              if (pdescricaoOriginal.Substring(0, 1) == "_")
                              {
                                if (pdescricaoMaskara.IndexOf("c" + (x + 1).ToString()) != -1)
                                {
                                  valor = "";
                                  retorna.msgMacro = retorna.msgMacro + mascaraSeparada[x].Replace("c" + (x + 1).ToString(), valor);
                                  retorna.msgMacroOriginal = retorna.msgMacroOriginal + "|" + valor;
                                  pdescricaoOriginal = pdescricaoOriginal.Remove(0, pdescricaoOriginal.IndexOf('_') + 1);
                                }
                                else
                                  pdescricaoOriginal = pdescricaoOriginal.Remove(0, pdescricaoOriginal.IndexOf('_') + 1);
                              }
                              else
                              {


                                if (pdescricaoMaskara.IndexOf("c" + (x + 1).ToString()) != -1)
                                {
                                  valor = pdescricaoOriginal.Substring(0, pdescricaoOriginal.IndexOf('_'));
                                  retorna.msgMacro = retorna.msgMacro + mascaraSeparada[x].Replace("c" + (x + 1).ToString(), valor);
                                  retorna.msgMacroOriginal = retorna.msgMacroOriginal + "|" + valor;
                                  pdescricaoOriginal = pdescricaoOriginal.Remove(0, pdescricaoOriginal.IndexOf('_'));
                                }
                                else
                                  pdescricaoOriginal = pdescricaoOriginal.Remove(0, pdescricaoOriginal.IndexOf('_') + 1);
                              }
                              count++;
                              #endregion

                            }
                            x++;
                          }
                        }

                        retorna.msgMacroOriginal = retorna.msgMacroOriginal + "|";
                      }
                      else
                      {
                        if (string.IsNullOrEmpty(pdescricaoMaskara))
                          retorna.msgMacro = pDescMsgOrig;
                        else
                          retorna.msgMacro = pdescricaoMaskara;
                      }
                    }
                  }
                }

              }
            }
          }

          // Label rule for code 17803: msgMacro is always the raw text, and only the pipe list is
          // derived. Text containing the out-of-coverage phrase is skipped, so msgMacro stays
          // empty and msgMacroOriginal later becomes the raw text.
          if (/*EmpRastreamento*/ pcodigoEmpRastrea == 17803)
          {
            string pDescMsgOriginalAux = pdescricaoOriginal;
            string msgMacroOriginal = string.Empty;

            if (!pdescricaoOriginal.Contains("fora de area de cobertura celular."))
            {

              if (!string.IsNullOrEmpty(pdescricaoMaskara))
              {
                #region Retirando Dados conforme o Layout

                string parametroMacro = string.Empty;
                List<string> listaAuxParametroMacro = new List<string>();

                // The mask is split on '|', and each piece up to its first backslash is a label
                // that precedes a value in the raw text.
                string[] arrayAuxParamtroMacro = pdescricaoMaskara.Split('|');
                for (int i = 0; i < arrayAuxParamtroMacro.Count(); i++)
                {
                  parametroMacro = arrayAuxParamtroMacro[i];
                  string[] auxparametroMacro = parametroMacro.Split('\\');
                  listaAuxParametroMacro.Add(auxparametroMacro[0]);
                }

                // Stops one short of the end because each value runs up to the following label.
                // Trace: labels ["Temp:","Hora:",""] and raw "Temp: 25 Hora: 14:30" give
                // msgMacroOriginal "| 25| 14:30|".
                for (int i = 0; i < listaAuxParametroMacro.Count - 1; i++)
                {
                  if (!string.IsNullOrEmpty(listaAuxParametroMacro[i]))
                  {
                    // Drops the raw text through the end of the current label, leaving its value
                    // at the front.
                    pDescMsgOriginalAux = pDescMsgOriginalAux.Remove(0, pDescMsgOriginalAux.IndexOf(listaAuxParametroMacro[i]) + listaAuxParametroMacro[i].Length);

                    int inicioIndex = 0;
                    int finalIndex = 0;
                    // The value ends where the next label starts; when the next label is empty it
                    // runs to the end of the text.
                    if (!string.IsNullOrEmpty(listaAuxParametroMacro[i + 1]))
                      finalIndex = pDescMsgOriginalAux.IndexOf(listaAuxParametroMacro[i + 1]);
                    else
                      finalIndex = pDescMsgOriginalAux.Length;

                    int tamanhoString = finalIndex - inicioIndex;
                    string sobraDaString = pDescMsgOriginalAux.Substring(inicioIndex, tamanhoString);

                    // Trim applies to the whole accumulated list, so only its outer whitespace
                    // goes and the inner spaces around values stay.
                    msgMacroOriginal = (msgMacroOriginal + "|" + sobraDaString).Trim();
                    pDescMsgOriginalAux = pDescMsgOriginalAux.Remove(0, finalIndex);
                  }
                }
                #endregion
              }

              if (!string.IsNullOrEmpty(msgMacroOriginal))
                msgMacroOriginal = msgMacroOriginal + "|";

              retorna.msgMacro = pdescricaoOriginal;
              retorna.msgMacroOriginal = msgMacroOriginal;
            }
          }

          // Bracket rule for code 580314: the nth bracketed value of the raw text replaces the
          // placeholder "c<n>" plus marker in the mask. Trace with mask "Temp c1# Hora c2#",
          // marker "#" and raw "[25][14:30]": msgMacro becomes "Temp [25] Hora [14:30" and
          // msgMacroOriginal "|25|14:30|". The last value keeps its '[' but not its ']', because
          // the else path cuts at ']'.
          if (/*EmpRastreamento*/ pcodigoEmpRastrea == 580314)
          {
            #region EmpRastreamento 580314
            #region Declaração de Variáveis
            int cont = 0;
            string aux = string.Empty;
            string auxOrgMascara = string.Empty;

            #endregion

            #region Rastreamento dos Dados da Mascara
            // Loops once per marker in the mask; mask text after the last marker is not appended
            // to the message.
            while (pdescricaoMaskara.Contains(pmarcador))
            {
              cont = cont + 1;
              int posicao = pdescricaoMaskara.IndexOf(pmarcador);
              // Takes the mask chunk up to and including a single-character marker; a longer
              // marker would leave its remaining characters in the mask.
              string aux1 = pdescricaoMaskara.Substring(0, posicao + 1);
              aux1 = aux1.Replace("#$D#$A", "");
              pdescricaoMaskara = pdescricaoMaskara.Remove(0, posicao + 1);

              // Advances past the next '[' without consuming the ']', so the following IndexOf
              // finds the next opening bracket.
              pdescricaoOriginal = pdescricaoOriginal.Remove(0, pdescricaoOriginal.IndexOf("[") + 1);
              string auxDscMsgOrg = "[" + pdescricaoOriginal.Substring(0, pdescricaoOriginal.IndexOf("]") + 1);

              // A '[' still ahead means more values follow; otherwise this is the last value and
              // it is cut before its ']'.
              if (pdescricaoOriginal.Contains('['))
                aux = aux + aux1.Replace("c" + cont.ToString() + pmarcador, auxDscMsgOrg);
              else
                aux = aux + aux1.Replace("c" + cont.ToString() + pmarcador, auxDscMsgOrg.Substring(0, auxDscMsgOrg.IndexOf("]")));

              auxOrgMascara = (auxOrgMascara + auxDscMsgOrg + "|").Trim();
            }
            // Brackets are stripped only from the pipe list, and spaces are removed from it in the
            // next step.
            auxOrgMascara = auxOrgMascara.Replace("[", "");
            auxOrgMascara = auxOrgMascara.Replace("]", "");

            retorna.msgMacro = aux;
            retorna.msgMacroOriginal = "|" + auxOrgMascara.Replace(" ", "");
            #endregion
            #endregion
          }

          // Same walk as the 580314 branch, but each value is shown as '#' plus the value plus
          // ']'. With raw "[25][14:30]" the message gets "#25]" and then "#14:30", and
          // msgMacroOriginal is "|25|14:30|".
          if (/*EmpRastreamento*/pcodigoEmpRastrea == 75657)
          {
            #region EmpRastreamento 75657

            #region Declaração de Variáveis
            int cont = 0;
            string aux = string.Empty;
            string auxOrgMascara1 = string.Empty;
            #endregion

            #region Rastreamento dos Dados da Mascara
            while (pdescricaoMaskara.Contains(pmarcador))
            {
              cont = cont + 1;
              int posicao = pdescricaoMaskara.IndexOf(pmarcador);
              string aux1 = pdescricaoMaskara.Substring(0, posicao + 1);
              aux1 = aux1.Replace("#$D#$A", "");
              pdescricaoMaskara = pdescricaoMaskara.Remove(0, posicao + 1);

              pdescricaoOriginal = pdescricaoOriginal.Remove(0, pdescricaoOriginal.IndexOf("[") + 1);
              string auxDscMsgOrg = "#" + pdescricaoOriginal.Substring(0, pdescricaoOriginal.IndexOf("]") + 1);

              if (pdescricaoOriginal.Contains('['))
                aux = aux + aux1.Replace("c" + cont.ToString() + pmarcador, auxDscMsgOrg);
              else
                aux = aux + aux1.Replace("c" + cont.ToString() + pmarcador, auxDscMsgOrg.Substring(0, auxDscMsgOrg.IndexOf("]")));

              auxOrgMascara1 = (auxOrgMascara1 + auxDscMsgOrg + "|").Trim();
            }
            // Removes '#' and ']' so the pipe list holds bare values.
            auxOrgMascara1 = auxOrgMascara1.Replace("#", "");
            auxOrgMascara1 = auxOrgMascara1.Replace("]", "");

            retorna.msgMacro = aux;
            retorna.msgMacroOriginal = "|" + auxOrgMascara1.Replace(" ", "");
            #endregion
            #endregion
          }

          // Split rule for code 1093381: each '#' in the mask ends a text piece that is followed
          // by the next underscore-separated raw value. Trace with mask "Temp #Hora #" and raw
          // "25_14:30": msgMacro "Temp 25Hora 14:30" and msgMacroOriginal "| 25| 14:30|"; each
          // entry has a leading space.
          if (/*EmpRastreamento*/pcodigoEmpRastrea == 1093381)
          {
            #region EmpRastreamento 1093381
            string pDescOriginal = pdescricaoOriginal;
            string pMask = pdescricaoMaskara;

            while (pMask.Contains("#"))
            {
              string valor = string.Empty;

              int posIni = 0;
              // The value is the text before the next '_'; with no '_' left, or a '_' at index 0,
              // the else path is taken.
              int posFim = pDescOriginal.IndexOf('_');

              if (posIni < posFim)
              {
                // posIni is always 0, so the length argument equals the end index; the value and
                // its '_' are then removed.
                valor = pDescOriginal.Substring(posIni, posFim);
                pDescOriginal = pDescOriginal.Remove(posIni, pDescOriginal.IndexOf('_') + 1);
                retorna.msgMacroOriginal = retorna.msgMacroOriginal + " " + valor + "|";
              }
              else
              {
                // The remaining text is used as the value but not consumed, so any further '#' in
                // the mask repeats it; once the text is empty, later placeholders get "".
                if (!string.IsNullOrEmpty(pDescOriginal))
                {
                  valor = pDescOriginal;
                  retorna.msgMacroOriginal = retorna.msgMacroOriginal + " " + valor + "|";
                }
              }

              // Mask text before the '#' goes first, then the value; text after the last '#' is
              // never appended.
              retorna.msgMacro = retorna.msgMacro + pMask.Substring(0, pMask.IndexOf('#')) + valor;
              pMask = pMask.Remove(0, pMask.IndexOf('#') + 1);

            }

            //Finaliza preenchimento da descrição original.
            retorna.msgMacroOriginal = "|" + retorna.msgMacroOriginal;
            #endregion
          }

          // Placeholder rule for code 2132281, like the 164048 branch but simpler: one leading '_'
          // is dropped, and the value runs to the next '_' or to the end. Trace with mask "Temp
          // c1#Hora c2#" and raw "25_14:30": msgMacro "Temp 25Hora 14:30", msgMacroOriginal
          // "|25|14:30|".
          if (/*pcodigoEmpRastrea*/ pcodigoEmpRastrea == 2132281)
          {
            #region EmpRastreamento 2132281
            if (pdescricaoMaskara != null)
            {
              string[] mascaraSeparada = pdescricaoMaskara.Split('#');
              if (mascaraSeparada.Count() > 1)
              {
                int x = 0;
                int count = 0;
                while (pdescricaoOriginal.Length > 0)
                {
                  string valor = string.Empty;

                  if (pdescricaoOriginal != "")
                  {
                    if (count <= mascaraSeparada.Count())
                    {
                      #region monta a mensagem
                      // When no '_' remains, the whole remaining text is the value and the raw
                      // text is emptied, which ends the loop.
                      if (pdescricaoOriginal.Contains('_'))
                      {
                        if (pdescricaoOriginal.Substring(0, 1) == "_")
                          pdescricaoOriginal = pdescricaoOriginal.Remove(0, 1);

                        valor = pdescricaoOriginal.Substring(0, pdescricaoOriginal.IndexOf('_'));
                      }
                      else
                        valor = pdescricaoOriginal;

                      retorna.msgMacro = retorna.msgMacro + mascaraSeparada[x].Replace("c" + (x + 1).ToString(), valor);
                      retorna.msgMacroOriginal = retorna.msgMacroOriginal + "|" + valor;

                      if (pdescricaoOriginal.Contains('_'))
                        pdescricaoOriginal = pdescricaoOriginal.Remove(0, pdescricaoOriginal.IndexOf('_') + 1);
                      else
                        pdescricaoOriginal = pdescricaoOriginal.Remove(0, pdescricaoOriginal.Length);

                      count++;
                      #endregion

                    }
                    x++;
                  }
                }
                // Appends the mask piece after the last placeholder, as in the 164048 branch.
                if (count < mascaraSeparada.Count())
                  retorna.msgMacro = retorna.msgMacro + mascaraSeparada[x];

                retorna.msgMacroOriginal = retorna.msgMacroOriginal + "|";
                // Backslashes are removed from the finished message.
                retorna.msgMacro = retorna.msgMacro.Replace("\\", "");
              }
              else
              {
                // Here only an empty mask falls back to pDescMsgOrig; a non-empty mask without '#'
                // leaves msgMacro empty.
                if (string.IsNullOrEmpty(pdescricaoMaskara))
                  retorna.msgMacro = pDescMsgOrig;
              }
            }
            #endregion
          }

          // Rewrite rule for code 1515658: it acts only when the text (with newlines turned into
          // spaces) contains PROGRAMADA and the first ": {" group is not empty; otherwise msgMacro
          // stays empty and becomes "" later.
          if (/*pcodigoEmpRastrea*/ pcodigoEmpRastrea == 1515658)
          {
            string auxDescOriginal = string.Empty;
            string auxDescOriginal2 = string.Empty;

            auxDescOriginal = pdescricaoOriginal.Replace("\n", " ");
            auxDescOriginal2 = pdescricaoOriginal.Replace("\n", " ");

            if (auxDescOriginal.Contains("PROGRAMADA"))
            {
              // Reads the single character right after the brace that follows ": "; a "}" there
              // means the group is empty and nothing is rebuilt.
              string novaDesc = auxDescOriginal.Substring(auxDescOriginal.IndexOf(": {") + 2);
              novaDesc = novaDesc.Substring(1, 1);

              if (novaDesc != "}")
              {
                novaDesc = novaDesc.Replace("{", " ");
                novaDesc = novaDesc.Replace("}", "-");

                // Takes the text after the first occurrence of that character anywhere in the
                // line, up to the next '{', and appends it to the text before the first '{'.
                string novaDesc2 = auxDescOriginal.Substring(auxDescOriginal.IndexOf(novaDesc) + 1);
                novaDesc2 = novaDesc2.Substring(0, novaDesc2.IndexOf("{"));
                auxDescOriginal = auxDescOriginal.Substring(0, auxDescOriginal.IndexOf("{"));
                auxDescOriginal = auxDescOriginal + novaDesc2;

                // Then appends everything from "DATA:" in the unmodified copy, with braces
                // removed.
                string novaDesc3 = auxDescOriginal2.Substring(auxDescOriginal2.IndexOf("DATA:"));
                novaDesc3 = novaDesc3.Replace("{", "");
                novaDesc3 = novaDesc3.Replace("}", "");
                auxDescOriginal = auxDescOriginal + novaDesc3;

                retorna.msgMacro = auxDescOriginal;
              }
            }
          }

          #endregion

          // Default rule for code 0: a "Macro N" + "Versão V" header followed by mask labels and
          // raw values.
          if (/*EmpRastreamento*/pcodigoEmpRastrea == 0)
          {

            string inicioMacroVersao = "Macro " + pnumeroMacro + "Versão " + pversaoMacro;
            string inverterBarra = "\\";
            string pularLinhaEmCelular = "\r\n";

            string maskaraSemBarra = pdescricaoMaskara;

            // Backslashes in the mask become CRLF before the mask and the raw text are both split
            // on '_'.
            string[] maskaraFormatada = maskaraSemBarra.Replace(inverterBarra, pularLinhaEmCelular).Split('_');
            string[] descrMacroFormatada = pdescricaoOriginal.Split('_');

            string descrMacroFinal = null;

            // Raw element i is preceded by mask piece i-1 with its first five characters dropped.
            // Trace: mask "Temp _00000 Hora _00000", raw "_25_14" gives "25 Hora 14" after the
            // header, since piece 0 "Temp " loses all five characters.
            for (int i = 0; i < maskaraFormatada.Count(); i++)
            {
              if (i < descrMacroFormatada.Count())
              {
                // Empty raw elements are skipped; this relies on the raw text starting with '_',
                // so element 0 is empty and piece -1 is never read.
                if (descrMacroFormatada[i].Length < 1)
                {
                  continue;
                }
                string dadosExtras = maskaraFormatada[i - 1].Remove(0, 5);

                descrMacroFinal = descrMacroFinal + dadosExtras + descrMacroFormatada[i];
              }
            }

            // When no value was found, the raw text follows the header instead.
            if (descrMacroFinal != null)
            {
              inicioMacroVersao = inicioMacroVersao + "  " + descrMacroFinal;
            }
            else
            {
              inicioMacroVersao = inicioMacroVersao + "  " + pdescricaoOriginal;
            }

            retorna.msgMacro = inicioMacroVersao;

          }

        }


        help += "|14";
        //Caso a mensagem não tenha sido identificada, adiciona a mensagem original.
        if (string.IsNullOrEmpty(retorna.msgMacro))
          retorna.msgMacro = "";

        // When no branch built a pipe list, the raw text is returned in its place.
        if (string.IsNullOrEmpty(retorna.msgMacroOriginal))
          retorna.msgMacroOriginal = pdescricaoOriginal;
        help += "|15";

      }
      catch (Exception e)
      {
        // The log entry carries every argument and the breadcrumb; the partly filled result is
        // returned without the final normalisation, so its fields may still be null.
        Grava.LogDecorrencias(true, pcodigoEmpRastrea, "FormataMacro", "Interpretar a mensagem das Macro recebida",
                              "Erro ocorrido ao executar a rotina FormataMacro. Exceção: " + e.Message + " Parametros: pNrMacro => " + pnumeroMacro + " pVerMacro => " + pversaoMacro +
                              " pDsMsgOrig => " + pdescricaoOriginal + " pLayoutMacro => " + playoutMacro + "pdsMaskara => " + pdescricaoMaskara + " pMarcador => " + pmarcador + "HELP :" + help, "Informar equipe Integração.");

        return retorna;
      }

      return retorna;
    }
    public static DecodMacro FormataMacroSimples(int pcodigoEmpRastrea , string pdescricaoMsgOriginal , string pdescricaoMaskara , string pMarcadorINI, string pMarcadorFIM)
    {
      // msgMacro defaults to the raw text, and only the '#' path below replaces it.
      DecodMacro retorna = new DecodMacro();
      retorna.msgMacro = pdescricaoMsgOriginal;
      string Txt = "";
      int PosIni = 0;
      int PosFim = 0;
      int tamPalavra = 0;
      // For codes 37206 and 17803 the pipe list is built from the mask alone: each pair of start
      // and end markers yields the text after the start marker through the end marker, with '#'
      // removed and "#$D#$A" turned into a space. Trace with markers "[" and "]" on mask "Temp
      // [c1] Hora [c2]": msgMacroOriginal "|c1]|c2]|".
      if (pcodigoEmpRastrea == /*EmpRastreamento*/ 37206 || pcodigoEmpRastrea == /*EmpRastreamento*/ 17803)
      {
        string Ret = "";
    
        string txtMacroSimples = string.Empty;
        while (!string.IsNullOrEmpty(pdescricaoMaskara))
        {
          PosIni = pdescricaoMaskara.IndexOf(pMarcadorINI) + 1;
          PosFim = pdescricaoMaskara.IndexOf(pMarcadorFIM) + 1;
          tamPalavra = PosFim - PosIni;

          // The loop stops at the first chunk missing either marker; an end marker that comes
          // before the start marker gives a negative length, which throws with no catch here.
          if (PosIni > 0 && PosFim > 0)
          {
            txtMacroSimples = pdescricaoMaskara.Substring(PosIni, tamPalavra);
            txtMacroSimples = txtMacroSimples.Replace("#$D#$A", " ");
            txtMacroSimples = txtMacroSimples.Replace("#", "");

            // Drops the mask through the end marker so the next search starts after this pair.
            pdescricaoMaskara = pdescricaoMaskara.Remove(0, PosFim);
            Ret = Ret + "|" + txtMacroSimples;
          }
          else
            pdescricaoMaskara = "";
        }

        // Without any marker pair the raw text becomes the pipe list.
        if (Ret != "")
          retorna.msgMacroOriginal = Ret + "|";
        else
          retorna.msgMacroOriginal = pdescricaoMsgOriginal;
      }
      else
      {
        // Other companies use this only with '#': each '#' piece after the first contributes its
        // text before the first '_'. Mask "Temp #Valor_01#Hora_02" gives msgMacro "|Valor|Hora|",
        // and msgMacroOriginal stays null.
        if (pMarcadorINI == "#")
        {
          if (!string.IsNullOrEmpty(pdescricaoMaskara))
          {
            string[] mascaraSeparada = pdescricaoMaskara.Split('#');
            if (mascaraSeparada.Length > 1)
            {
              for (int i = 1; i < mascaraSeparada.Length; i++)
              {
                string nomeDaMascara = mascaraSeparada[i];

                PosIni = mascaraSeparada[i].Length;

                string[] tamMascara = nomeDaMascara.Split('_');
                if (tamMascara.Length > 1)
                {
                  PosFim = tamMascara[0].Length;
                }
                Txt = (Txt + "|" + tamMascara[0]);
              }
            }
          }
          if (Txt != "")
            retorna.msgMacro = Txt + "|";
        }
      }

      return retorna;
    }

    public static int CalculaTempo(DateTime pdataAtual, DateTime pdataAnterior, string ptipoCalculoCalandario)
    {
      // Returns 0 when the type string matches none of the three enum names.
      int retorno = 0;
      if (ptipoCalculoCalandario == Maskara.TipoCalculoCalandario.DIAS.ToString())
      {
        // Days and the int casts both truncate toward zero: 2h59m is 0 days, 2 hours or 179
        // minutes, and an earlier pdataAtual gives negative values.
        retorno = pdataAtual.Subtract(pdataAnterior).Days;
      }
      if (ptipoCalculoCalandario == Maskara.TipoCalculoCalandario.HORAS.ToString())
      {
        retorno = (int)pdataAtual.Subtract(pdataAnterior).TotalHours;
      }
      if (ptipoCalculoCalandario == Maskara.TipoCalculoCalandario.MINUTOS.ToString())
      {
        retorno = (int)pdataAtual.Subtract(pdataAnterior).TotalMinutes;
      }
      return retorno;
    }
    public static bool ultrapassouTempoLimite(DateTime pdataProcesso, DateTime pdataParaCalculo, string ptipoCalculoCalandario, int pvalorTempo)
    {
      // Only HORAS and MINUTOS extend the base date; any other type, DIAS included, compares the
      // base date unchanged.
      bool retorno = false;

      if (ptipoCalculoCalandario == Maskara.TipoCalculoCalandario.HORAS.ToString())
      {
        // The round trip through the current culture's default text drops fractions of a second:
        // 10:00:00.750 plus 30 minutes becomes 10:30:00.
        pdataParaCalculo = System.Convert.ToDateTime(pdataParaCalculo.AddHours(pvalorTempo).ToString());
      }
      if (ptipoCalculoCalandario == Maskara.TipoCalculoCalandario.MINUTOS.ToString())
      {
        pdataParaCalculo = System.Convert.ToDateTime(pdataParaCalculo.AddMinutes(pvalorTempo).ToString());
      }

      // Strictly later: with a limit of 10:30:00 and a process time of 10:30:00.500 the result is
      // true, while equal times give false.
      if (pdataParaCalculo < pdataProcesso)
      {
        retorno = true;
      }

      return retorno;
    }
    public static void BuscaCGCCPF(int pCdMonit)
    {
      BDTransaction banco = new BDTransaction();
      if (banco.AbreConexao())
      {
        // Same tax-id query as the second stage of RecuperaMacroCliente, with the monitoring code
        // written into the SQL text.
        SqlDataReader dr = banco.selectDataReader(
               " select c1.cdPfj, c1.nrCgcCpf as nrCgcCpf_m, c2.cdPfj, c2.nrCgcCpf as nrCgcCpf_v  from Monitoracao m (nolock)" +
               " inner join CadastroPfj as c1 (nolock)on (m.cdCli = c1.cdPfj) " +
               " left join Viagem as v (nolock) on (m.cdViag = v.cdViag) " +
               " left join CadastroPfj as c2 (nolock) on (v.cdCli = c2.cdPfj) " +
               " where cdMonit = " + pCdMonit.ToString());
        if (dr.HasRows)
        {
          dr.Read();
          // The trip customer's id is preferred; with no trip the left joins return NULL, read as
          // "", and the monitoring customer's id is used.
          if (dr["nrCgcCpf_v"].ToString() != "")
          {
            pCGCCPF = dr["nrCgcCpf_v"].ToString();
          }
          else
          {
            pCGCCPF = dr["nrCgcCpf_m"].ToString();
          }
          banco.AbreConexao();
        }
      }
      banco.FechaConexao();
    }
    public static void GetValorCoordFloat(string pCoordenadas)
    {
      double grau = 0;
      double minutos = 0;
      double segundos = 0;
      string cardeal = string.Empty;
      pResultCoord = 0;
      try
      {
        // Positional format: degrees in characters 1 to 3, minutes in 5 to 6, seconds in 8 to 9
        // and the hemisphere letter at index 13. Minutes and seconds must be whole numbers, and
        // degrees are parsed with the current culture.
        grau = Convert.ToDouble(pCoordenadas.Substring(1, 3));
        minutos = Convert.ToInt32(pCoordenadas.Substring(5, 2));
        segundos = Convert.ToInt32(pCoordenadas.Substring(8, 2));
        cardeal = pCoordenadas.Substring(13, 1);
        if (minutos > 0)
        {
          grau = grau + (minutos / 60);
        }
        if (segundos > 0)
        {
          grau = grau + (segundos / 3600);
        }
        // South and west are negative: 23°, 32', 51" S gives -(23 + 0.5333 + 0.0142) = -23.5475.
        if (cardeal == "S" || cardeal == "W")
        {
          grau = grau * -1;
        }
        pResultCoord = grau;
      }
      catch (Exception)
      {
      }
    }

    public static int ConverteHexadecimalEmInteiro(string pvalorDoHexdecimal)
    {
      // HexNumber accepts no "0x" prefix and reads eight digits as a two's-complement value: "FF"
      // is 255, and "FFFFFFFF" is -1.
      return int.Parse(pvalorDoHexdecimal, System.Globalization.NumberStyles.HexNumber);
    }

    public static string ConverteInteiroEmHexadecimal(string pvalorDoInteiro)
    {
      // Returns lowercase digits with no padding: "255" gives "ff", and negative inputs come out
      // in two's complement, so "-1" gives "ffffffff".
      return System.Convert.ToString(int.Parse(pvalorDoInteiro), 16);
    }

    public static void GetValorHexDecFloat(string pHexDec)
    {
      double n_decimal;
      int i = 0;
      int j = 0;
      int n_vezes = 0;
      char[] carAceitos = new Char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'A', 'B', 'C', 'D', 'E', 'F' };

      // Manual base-16 conversion in which each character's digit value is the index at which it
      // matches the table.
      n_vezes = pHexDec.Length;

      n_decimal = 0;
      for (i = 1; i <= n_vezes; i++)
      {
        // The search stops at index 14, so 'F' and any character outside the table both leave j at
        // 15. "1A" gives 1×16 + 10 = 26, and "G" gives 15.
        for (j = 0; j < 15; j++)
          if (char.ToUpper(pHexDec[i - 1]) == carAceitos[j])
          {
            break;
          }
        n_decimal+= (j*Math.Pow(16, n_vezes - i));
      }
      // Values above Int32.MaxValue, such as eight 'F's (4294967295), make Convert.ToInt32 throw;
      // there is no catch here.
      pResultHexDec = Convert.ToInt32(System.Math.Truncate(n_decimal));
    }

    public static void PostXml(string pUrl, string pXml)
    {
      // The body is sent as UTF-8 with ContentLength set to its byte count.
      var encoding = new UTF8Encoding();
      var postData = encoding.GetBytes(pXml);

      var request = (HttpWebRequest)WebRequest.Create(pUrl);
      request.Method = "POST";
      request.ContentLength = postData.Length;
      request.ContentType = "text/xml";

      using (var stream = request.GetRequestStream())
      {
        stream.Write(postData, 0, postData.Length);
      }

      // GetResponse itself throws WebException for 4xx and 5xx statuses, so this check only turns
      // other non-200 successes, such as 201 or 204, into an ApplicationException.
      using (var response = (HttpWebResponse)request.GetResponse())
      {
        if (response.StatusCode != HttpStatusCode.OK)
        {
          var message = String.Format("POST Falhou. Received HTTP {0}", response.StatusCode);
          throw new ApplicationException(message);
        }

        pRespostaPost = "OK";
      }
    }

    public static RecupUltimoSeq RecuperaSequencia(string PathArquvoCD)
    {
      RecupUltimoSeq retorno = new RecupUltimoSeq();
      // Reads lines of the form key=value; keys are trimmed but values keep their spaces, and a
      // later line with the same key overwrites an earlier one.
      StreamReader sReader = new StreamReader(PathArquvoCD);
      string sLine = "";
      while (sReader.Peek() != -1)
      {

        sLine = sReader.ReadLine();

        // A value that itself contains '=' is cut at that character, and a matching key with no
        // '=' throws on resposta[1].
        string[] resposta = sLine.Split('=');
        if (resposta[0].Trim() == "ultimoSeqReq")
          retorno.ultimoSeqReq = resposta[1];
        if (resposta[0].Trim() == "ultimoSeqPos")
          retorno.ultimoSeqPos = resposta[1];
        if (resposta[0].Trim() == "ultimoSeqMsg")
          retorno.ultimoSeqMsg = resposta[1];
        if (resposta[0].Trim() == "ultimoSeqMacro")
          retorno.ultimoSeqMacro = resposta[1];
        if (resposta[0].Trim() == "ultimoSeqEvt")
          retorno.ultimoSeqEvt = resposta[1];
        if (resposta[0].Trim() == "ultimoSeqTmp")
          retorno.ultimoSeqTmp = resposta[1];
      }
      sReader.Close();
      return retorno;
    }
    public static bool AtualizaUltimaSequencia(string PathArquvoCD, string UltimaSeq, int TipoSeq)
    {
      bool retorno = false;
      // TipoSeq 0 to 5 selects ultimoSeqReq, Pos, Msg, Macro, Evt or Tmp in that order; TipoSeq 3
      // with "12345" rewrites that line as "ultimoSeqMacro=12345". An empty UltimaSeq leaves the
      // content unchanged, though the file is still rewritten.
      using (StreamReader sArquivo = new StreamReader(PathArquvoCD))
      {
        string[] partesDaLinha;
        int qtLinhas = File.ReadAllLines(PathArquvoCD).GetLength(0);
        for (int i = 1; i <= qtLinhas; i++)
        {
          // The whole file is re-read on each pass so changes written in earlier passes are kept.
          string[] lines = File.ReadAllLines(PathArquvoCD);
          partesDaLinha = (lines[i - 1].Split('='));
          if (partesDaLinha[0].Trim() == "ultimoSeqReq")
            if (TipoSeq == 0)
              if (UltimaSeq != "")
                lines[i - 1] = partesDaLinha[0].Trim() + "=" + UltimaSeq.ToString();
          if (partesDaLinha[0].Trim() == "ultimoSeqPos")
            if (TipoSeq == 1)
              if (UltimaSeq != "")
                lines[i - 1] = partesDaLinha[0].Trim() + "=" + UltimaSeq.ToString();
          if (partesDaLinha[0].Trim() == "ultimoSeqMsg")
            if (TipoSeq == 2)
              if (UltimaSeq != "")
                lines[i - 1] = partesDaLinha[0].Trim() + "=" + UltimaSeq.ToString();
          if (partesDaLinha[0].Trim() == "ultimoSeqMacro")
            if (TipoSeq == 3)
              if (UltimaSeq != "")
                lines[i - 1] = partesDaLinha[0].Trim() + "=" + UltimaSeq.ToString();
          if (partesDaLinha[0].Trim() == "ultimoSeqEvt")
            if (TipoSeq == 4)
              if (UltimaSeq != "")
                lines[i - 1] = partesDaLinha[0].Trim() + "=" + UltimaSeq.ToString();
          if (partesDaLinha[0].Trim() == "ultimoSeqTmp")
            if (TipoSeq == 5)
              if (UltimaSeq != "")
                lines[i - 1] = partesDaLinha[0].Trim() + "=" + UltimaSeq.ToString();
          // The reader has to be closed before the write, otherwise its open handle blocks
          // File.WriteAllLines; closing it again on later passes and at the end of the using has
          // no effect.
          sArquivo.Close();

          File.WriteAllLines(PathArquvoCD, lines);

        }
        // Returns true whenever the loop completes; I/O errors propagate as exceptions instead of
        // returning false.
        retorno = true;

      }
      return retorno;

    }
    public static bool EnviaEmail(string premetente, string pdestinatario, string pcopia, string passunto, string ptexto,string panexo, string pprocesso)
    {
      #region Variaveis de uso da função
      bool retorno = false;
      #endregion

      try
      {

        // The ID comes from BuscaID on a separate connection before the insert; a failed lookup
        // yields 0, which is still used as the key.
        int CdEmail = BuscaID("cdEmail");
        BDTransaction banco = new BDTransaction();
        if (banco.AbreConexao())
        {
          banco.Comando.Parameters.AddWithValue("@pCdEmail", CdEmail.ToString());
          banco.Comando.Parameters.AddWithValue("@pDsDe", premetente);
          banco.Comando.Parameters.AddWithValue("@pDsPara", pdestinatario);
          banco.Comando.Parameters.AddWithValue("@pDsCopia", pcopia);
          banco.Comando.Parameters.AddWithValue("@pDsAssunto", passunto);
          banco.Comando.Parameters.AddWithValue("@pDstexto", ptexto);
          banco.Comando.Parameters.AddWithValue("@pDsArqAnexos", panexo);
          banco.Comando.Parameters.AddWithValue("@pDsModulo", pprocesso);
          banco.Comando.Parameters.AddWithValue("@pDtIncl",DateTime.Now);
          banco.Comando.Parameters.AddWithValue("@pCdOp", "0");
          banco.Comando.Parameters.AddWithValue("@pFlFormato", "0");
          banco.Comando.Parameters.AddWithValue("@pflsituacao", "0");
          // Only inserts a row into EnvioEmail with the zero flags; nothing in this method
          // transmits mail. A null argument becomes a parameter without a value, which SQL Server
          // rejects, so the catch logs it and false is returned.
          banco.Comando.CommandText = " Insert into EnvioEmail (cdEmail, dsDe, dsPara, dsCopia, dsAssunto,dsTexto, dsArqAnexos, dsModulo, dtIncl,CdOp, flFormato, flsituacao) " +
										                              "	 Values (@pCdEmail, @pDsDe, @pDsPara, @pDsCopia, @pDsAssunto, @pDstexto, @pDsArqAnexos, @pDsModulo, @pDtIncl, @pCdOp, @pFlFormato, @pflsituacao)";
          
           // True only when the insert reports at least one affected row.
           retorno = banco.Comando.ExecuteNonQuery() > 0;

          banco.Comando.Dispose();

          banco.FechaConexao();
        }

      }
      catch (Exception ex)
      {
        // The company code for the log entry is looked up again from the database.
        Grava.LogDecorrencias(true, RecuperaCodigoEmpresaRastreamento(""), "Envia Email", "Ao realizar envio de e-mail",
                              "Erro: " + ex.Message, "Informar equipe Integração.");
      }

      return retorno;
    
    }
    public static bool VerificarConfigRegraAlerta(int pcodigoMonitoracao, int pcdTpNConf)
    {

      // Defaults to true and stays true when the monitoring is missing or has no customer; false
      // means the nonconformity type appears in the customer's configured list.
      bool acessoNaoPermitido = true;
      int codigoCliente = 0;
      BDTransaction banco = new BDTransaction();

      if (banco.AbreConexao())
      {
        SqlDataReader dr = banco.selectDataReader(" SELECT cdCli, cdViag FROM Monitoracao (nolock) WHERE cdMonit = " + pcodigoMonitoracao.ToString());

        if (dr.HasRows)
        {
          dr.Read();
          if (dr["cdCli"].ToString() != "")
          {
            codigoCliente = Convert.ToInt32(dr["cdCli"]);

            // A monitoring without a trip is checked against the customer's no-trip list in
            // NConfNgerarSemAe.
            if (dr["cdViag"].ToString() == "")
            {
              // Each reader is closed before the next query runs on the same connection.
              dr.Close();
              SqlDataReader dr2 = banco.selectDataReader(" SELECT cdTpNConf FROM NConfNgerarSemAe  (nolock)  WHERE cdCli = " + codigoCliente.ToString() + " AND cdTpNConf = " + pcdTpNConf.ToString());

              // When there are no rows, Read also returns false, so this is simply "no row found"
              // (true) versus "row found" (false).
              acessoNaoPermitido = !(dr2.HasRows || dr2.Read());
              dr2.Close();
              banco.FechaConexao();
              return acessoNaoPermitido;
            }
            dr.Close();
            SqlDataReader dr3 = banco.selectDataReader(@" SELECT  GR.dsNaoGerarAlertas DSNGERARALERTAS ,
														                                    GR.dsNaoGerarAlertaARisco DSNGERARALERTASFORAAR
												                                    FROM    GerRiscoCli GR ( NOLOCK )
													                                  INNER JOIN Viagem V ( NOLOCK ) ON V.cdGerRiscoCli = GR.cdGerRiscoCli
													                                  INNER JOIN Monitoracao M ( NOLOCK ) ON M.cdviag = V.cdViag
												                                    WHERE   M.cdMonit   = " + pcodigoMonitoracao.ToString() + " AND V.CdCli = " + codigoCliente.ToString());

            if (dr3.HasRows)
            {
              dr3.Read();
              // With a trip, both pipe lists of the trip's risk manager are checked. Matching is
              // by exact element, so with "3|7|12" a type of 7 matches but 17 does not.
              string[] regrasTxt = dr3["DSNGERARALERTAS"].ToString().Split('|');
              string[] regrasTxt2 = dr3["DSNGERARALERTASFORAAR"].ToString().Split('|');

              if (Array.IndexOf(regrasTxt, pcdTpNConf.ToString()) > -1 || Array.IndexOf(regrasTxt2, pcdTpNConf.ToString()) > -1)
                acessoNaoPermitido = false;
              else
                acessoNaoPermitido = true;
            }
            else
              acessoNaoPermitido = true;
            dr3.Close();
          }
        }
        dr.Close();

        banco.FechaConexao();
      }

      return acessoNaoPermitido;
    }

    public static bool VirouChaveIdExterno()
    {
      bool retorno = false;
      BDTransaction banco = new BDTransaction();
      if (banco.AbreConexao())
      {
        SqlDataReader dr = banco.executaSQLDataReader(" SELECT FLVIROUCHAVEIDEXTERNO FROM PARAM (NOLOCK) ", 1);

        if (dr.HasRows)
        {
          dr.Read();
          // True only when the first row's flag reads exactly "1"; a NULL or any other value gives
          // false.
          if (dr["FLVIROUCHAVEIDEXTERNO"].ToString() == "1")
          {
            retorno = true;
          }
        }

        if (!dr.IsClosed) dr.Close();

        banco.FechaConexao();
      }
      return retorno;
    }
    public static bool VerificarConfigRegraAlarme(int cdMonit, char tipoAlerta)
    {
      // Type 'A' checks the automatic alarm flags and 'M' the macro flags; any other character
      // returns false without a query.
      bool retorno = false;
      int vdCodigoViagem = 0;
      BDTransaction banco = new BDTransaction();
      SqlDataReader dr;

      if (banco.AbreConexao())
      {
        if (tipoAlerta == 'A')
        {
          banco.Comando.Parameters.Clear();
          // An active trip (flSituacao 0 or 1) decides through its risk manager's flag; without
          // one, the customer's no-trip flag is read instead.
          dr = banco.selectDataReader(" SELECT  M.cdViag " +
                    "    FROM    Monitoracao M ( NOLOCK ) " +
                    "	    INNER JOIN Viagem V ( NOLOCK ) ON M.cdViag = V.cdViag " +
                    "    WHERE   M.cdMonit = " + cdMonit.ToString() + " AND V.flSituacao in (0,1) ");
          if (dr.HasRows)
          {
            dr.Read();
            vdCodigoViagem = int.Parse(dr["cdViag"].ToString());
            if (!dr.IsClosed) dr.Close();

            banco.Comando.Parameters.Clear();
            dr = banco.selectDataReader(" SELECT  GR.flLerAutoAlarmes" +
                                        " FROM    Viagem V ( NOLOCK )" +
                                            " INNER JOIN GerRiscoCli GR ( NOLOCK )" +
                                                "	ON V.cdGerRiscoCli = GR.cdGerRiscoCli" +
                                        " WHERE   V.cdViag = " + vdCodigoViagem.ToString());
            if (dr.HasRows)
            {
              dr.Read();
              if (dr["flLerAutoAlarmes"].ToString() == "1")
                retorno = true;
            }
          }
          else
          {
            if (!dr.IsClosed) dr.Close();

            banco.Comando.Parameters.Clear();
            dr = banco.selectDataReader(" SELECT  C.flLerAutoAlarmesSemViag" +
                                              " FROM    Monitoracao M ( NOLOCK )" +
                                                  " INNER JOIN Cliente C ( NOLOCK )" +
                                              "	ON M.CdCli = C.CdCli" +
                                              " WHERE   M.cdMonit = " + cdMonit.ToString());
            if (dr.HasRows)
            {
              dr.Read();
              if (dr["flLerAutoAlarmesSemViag"].ToString() == "1")
                retorno = true;
            }
          }
          // Releases whichever reader was opened last on either path before the next block reuses
          // the connection.
          if (!dr.IsClosed) dr.Close();
        }

        if (tipoAlerta == 'M')
        {
          banco.Comando.Parameters.Clear();
          dr = banco.selectDataReader(" SELECT  M.cdViag " +
                    "    FROM    Monitoracao M ( NOLOCK ) " +
                    "	    INNER JOIN Viagem V ( NOLOCK ) ON M.cdViag = V.cdViag " +
                    "    WHERE   M.cdMonit = " + cdMonit.ToString() + " AND V.flSituacao in (0,1) ");
          if (dr.HasRows)
          {
            dr.Read();
            vdCodigoViagem = int.Parse(dr["cdViag"].ToString());
            if (!dr.IsClosed) dr.Close();

            banco.Comando.Parameters.Clear();
            dr = banco.selectDataReader(" SELECT  GR.flLerAutoMacros" +
                                        " FROM    Viagem V ( NOLOCK )" +
                                            " INNER JOIN GerRiscoCli GR ( NOLOCK )" +
                                                "	ON V.cdGerRiscoCli = GR.cdGerRiscoCli" +
                                        " WHERE   V.cdViag = " + vdCodigoViagem.ToString());
            if (dr.HasRows)
            {
              dr.Read();
              if (dr["flLerAutoMacros"].ToString() == "1")
                retorno = true;
            }
          }
          else
          {
            if (!dr.IsClosed) dr.Close();

            banco.Comando.Parameters.Clear();
            dr = banco.selectDataReader(" SELECT  C.flLerAutoMacrosSemViag" +
                                              " FROM    Monitoracao M ( NOLOCK )" +
                                                  " INNER JOIN Cliente C ( NOLOCK )" +
                                              "	ON M.CdCli = C.CdCli" +
                                              " WHERE   M.cdMonit = " + cdMonit.ToString());
            if (dr.HasRows)
            {
              dr.Read();
              if (dr["flLerAutoMacrosSemViag"].ToString() == "1")
                retorno = true;
            }
          }
          if (!dr.IsClosed) dr.Close();
        }

        banco.FechaConexao();
      }

      return retorno;
    }
    public static string EliminaCaracterEspecial(string pdescricaoConteudo, string ptipo = null)
    {
      //-- Expressão Regular para encontrar qualquer caracter que não seja alfanumérico.
      //-- Esse regex usa caracteres Unicode.
      string regexRemoveCaracterEspecial = ptipo ?? @"(?i)[^0-9a-záéíóúàèìòùâêîôûãõç\s]";
      string newtext = "";

      Regex rgx = new Regex(regexRemoveCaracterEspecial);
      return rgx.Replace(pdescricaoConteudo, newtext);

    }
    public static void LiberaMemoria()
    {
      // Forces a full collection and runs pending finalizers before trimming the working set, so
      // memory released by finalizers is included; trimmed pages are faulted back in as they are
      // used.
      GC.Collect();
      GC.WaitForPendingFinalizers();
      SetProcessWorkingSetSize(System.Diagnostics.Process.GetCurrentProcess().Handle, -1, -1);
    }
    public static string Decrypta(string Message)
    {
      byte[] Results;
      System.Text.UTF8Encoding UTF8 = new System.Text.UTF8Encoding();
      MD5CryptoServiceProvider HashProvider = new MD5CryptoServiceProvider();
      // The 3DES key is the 16-byte MD5 digest of a fixed passphrase; any matching encryptor must
      // derive its key the same way and use ECB with PKCS7.
      byte[] TDESKey = HashProvider.ComputeHash(UTF8.GetBytes("CHAVE_DE_CRIPTOGRAFIA"));
      TripleDESCryptoServiceProvider TDESAlgorithm = new TripleDESCryptoServiceProvider();
      TDESAlgorithm.Key = TDESKey;
      TDESAlgorithm.Mode = CipherMode.ECB;
      TDESAlgorithm.Padding = PaddingMode.PKCS7;
      // Invalid Base64 throws here, before the try; a wrong key or broken padding makes
      // TransformFinalBlock throw, and both propagate to the caller.
      byte[] DataToDecrypt = Convert.FromBase64String(Message);
      try
      {
        ICryptoTransform Decryptor = TDESAlgorithm.CreateDecryptor();
        Results = Decryptor.TransformFinalBlock(DataToDecrypt, 0, DataToDecrypt.Length);
      }
      finally
      {
        // The finally block clears the algorithm and hash objects even when decryption fails.
        TDESAlgorithm.Clear();
        HashProvider.Clear();
      }
      return UTF8.GetString(Results);
    }
    public static bool TemperaturaEValida(int pcodigoEmpRastrea, int pValorTemperatura, int pvlMin = -999, int pvlMax = -999)
    {
      // -999 marks "no limit given", and both limits must be given for the custom range to apply.
      // All bounds are exclusive: for companies 164048 and 17803, 27 is valid while 28 and -40 are
      // not.
      if (pvlMin != -999 && pvlMax != -999)
        return pValorTemperatura > pvlMin && pValorTemperatura < pvlMax;

      else if (pcodigoEmpRastrea == 164048 || pcodigoEmpRastrea == 17803)
        return pValorTemperatura > -40 && pValorTemperatura < 28;

      else
        return pValorTemperatura > -50 && pValorTemperatura < 80;
    }
    public static DateTime FusoHorarioBrasil(DateTime dataUTC)
    {
      // Converts with the machine's local time zone rather than a fixed zone; TimeZone.ToLocalTime
      // returns a value whose Kind is already Local unchanged.
      TimeZone localZone = TimeZone.CurrentTimeZone;
      return localZone.ToLocalTime(dataUTC);
    }
    public static DateTime FusoHorarioUniversal(DateTime dataUTC)
    {
      TimeZone localZone = TimeZone.CurrentTimeZone;
      // TimeZone.ToUniversalTime returns a value whose Kind is already Utc unchanged, so only
      // local or unspecified inputs are shifted.
      return localZone.ToUniversalTime(dataUTC);
    }
    /// <summary>
    /// Esse método converte um enum em uma lista
    /// </summary>
    /// <typeparam name="T">Tipo de enum </typeparam>
    /// <returns>Lista da tipagem recebida</returns>
    public static List<T> ConverteEnumToList<T>()
    {
      // The BaseType check rejects non-enum types at run time because the generic parameter has no
      // enum constraint.
      Type enumType = typeof(T);

      // Can't use type constraints on value types, so have to do check like this
      if (enumType.BaseType != typeof(Enum))
        throw new ArgumentException("T deve ser do tipo System.Enum");

      Array vals = Enum.GetValues(enumType);
      List<T> retorno = new List<T>(vals.Length);
      // Each value is unboxed as int and parsed back from its number, so enums with a non-int
      // underlying type throw InvalidCastException; aliases sharing a value produce repeated
      // entries.
      retorno.AddRange(vals.Cast<int>().Select(val => (T)Enum.Parse(enumType, val.ToString())));
      return retorno;
    }
    public static bool ExisteAtualizacao(string pdiretorioDaNovaVersao)
    {
      bool retorno = false;
      string nome = string.Empty;
      try
      {
        // Compares the running executable's name in the new-version folder with the one in the
        // current working directory, which need not be the executable's own folder.
        string nomeApp = Path.GetFileName(Assembly.GetEntryAssembly().GetName().CodeBase);
        DirectoryInfo diNovaVersao = new DirectoryInfo(pdiretorioDaNovaVersao);
        FileInfo[] fiNovaVersao = diNovaVersao.GetFiles(nomeApp);
        DirectoryInfo diVersaoAtual = new DirectoryInfo(Directory.GetCurrentDirectory());
        FileInfo[] fiVersaoAtual = diVersaoAtual.GetFiles(nomeApp);
        nome = nomeApp;
        if (fiNovaVersao.Count() > 0 && fiVersaoAtual.Count() > 0)
        {
          if (fiNovaVersao[0].Name == fiVersaoAtual[0].Name)
          {
            // Only a strictly newer last-write time in the new folder triggers the update; an
            // older copy there is ignored.
            if (fiNovaVersao[0].LastWriteTime > fiVersaoAtual[0].LastWriteTime)
            {
              // Any previous XmlDeAtualizacao.xml is deleted, then rewritten with the app name and
              // both folders; a null encoding makes XmlTextWriter write UTF-8.
              FileInfo newFile = new FileInfo(diVersaoAtual + "\\XmlDeAtualizacao.xml");
              if (newFile.Exists) newFile.Delete();
              XmlTextWriter criaArquivo = new XmlTextWriter(diVersaoAtual + "\\XmlDeAtualizacao.xml", null);
              criaArquivo.WriteStartDocument();
              criaArquivo.WriteStartElement("Atualizador");

              criaArquivo.WriteElementString("nomeAPP", nomeApp);
              criaArquivo.WriteElementString("diretorioAppVersaoAtual", diVersaoAtual.ToString());
              criaArquivo.WriteElementString("diretorioAppVersaoNova", diNovaVersao.ToString());

              criaArquivo.WriteEndElement();
              criaArquivo.Close();
              // The updater executable is copied from a fixed network share into the current
              // folder, overwriting any older copy, and then started; true is returned once it has
              // been launched.
              DirectoryInfo diExeAtualizador = new DirectoryInfo(@"\\servidor.example\geral\Exe\Atualiza_Kernel\Atualizador.exe");
              File.Copy(diExeAtualizador.ToString(), diVersaoAtual + "\\Atualizador.exe", true);
              Process.Start(diVersaoAtual + "\\Atualizador.exe");

              retorno = true;
            }
          }
        }
      }
      catch (Exception e)
      {
        // Any failure, including an unreachable share, is logged and false is returned.
        Grava.LogDecorrencias(true, RecuperaCodigoEmpresaRastreamento(""), "Existe Atualização", "Verifica se existe atualização da aplicação",
                              "Erro ao atualizar : " + nome + " - " + e.Message, "Informar equipe Integração.");
      }
      return retorno;

    }
    public static bool EnviaComandos(int pcodigoEmpRastrea, int pcodigoMonitoracao, int pcodigoViagem, int pcodigoVeiculo, string pcodigoRastreador, string pnumeroPlaca,
                                     int pcodigoComando, string pdescricaoComando, string parametrosComandoBIN, string pnivelSeguranca, int pcodigoUsuario, int pIdExterno)
    {
      bool retorno = false;

      try
      {

        // All arguments are copied into one command object that is reused for each save below.
        Maskara.Comandos comandoTemp = new Maskara.Comandos();

        comandoTemp.codigoEmpRastrea = pcodigoEmpRastrea;
        comandoTemp.codigoMonitoracao = pcodigoMonitoracao;
        comandoTemp.codigoViagem = pcodigoViagem;
        comandoTemp.codigoVeiculo = pcodigoVeiculo;
        comandoTemp.codigoRastreador = pcodigoRastreador;
        comandoTemp.numeroPlaca = pnumeroPlaca;
        comandoTemp.codigoComando = pcodigoComando;
        comandoTemp.descricaoComando = pdescricaoComando;
        comandoTemp.descricaoComandoBIN = parametrosComandoBIN;
        comandoTemp.nivelSeguranca = pnivelSeguranca;
        comandoTemp.codigoUsuario = pcodigoUsuario;
        comandoTemp.IdExterno = pIdExterno;

        // Nothing is saved without a monitoring code, and the method then returns false.
        if (pcodigoMonitoracao > 0)
        {
          comandoTemp.codigoCliente = Consulta.ClienteDaMonitoracao(comandoTemp.codigoMonitoracao);

          if (Consulta.ComandoComposto(pcodigoComando))
          {
            // A composite command expands into its simple commands; each row overwrites the code
            // and both descriptions in the shared object.
            DataTable dt = Consulta.ComandoSimpleXComandoComposto(pcodigoEmpRastrea, pcodigoComando, pnivelSeguranca);

            for (int index = 0; index < dt.Rows.Count; index++)
            {
              // Every saved command gets a fresh ID, replacing the pIdExterno argument.
              comandoTemp.IdExterno = BuscaID("cdMsgAutoTrac");
              comandoTemp.codigoComando = int.Parse(dt.Rows[index]["cdCmdSimples"].ToString());
              comandoTemp.descricaoComando = dt.Rows[index]["dsCmd"].ToString();
              comandoTemp.descricaoComandoBIN = dt.Rows[index]["dsCmdBin"].ToString();

              // Only the last row's save result is returned, and an empty expansion returns false.
              retorno = Grava.ComandosParaEnvio(comandoTemp);
            }
          }
          else
          {
            comandoTemp.IdExterno = BuscaID("cdMsgAutoTrac");
            retorno = Grava.ComandosParaEnvio(comandoTemp);
            
          }
        }
      }
      catch (Exception e)
      {
        Grava.LogDecorrencias(true, pcodigoEmpRastrea, "Envio de Comandos", "Ao realizar Gravação do Comando para envio",
                              "Erro" + e.Message, "Informar equipe Integração.");
      }
      return retorno;
    }
    /// <summary>
    /// Esse método Prepara os alvos da do cliente para enviar para o equipamento
    /// </summary>
    /// <param name="pcodigoEmpRastrea">Código da empresa de rastreamento</param>
    /// <param name="pcodigoViagem">Código da viagem</param>
    /// <returns>flOperacao</returns>
    public static Dictionary<int, string> AssociaAlvos(int pcodigoEmpRastrea, int pcodigoViagem)
    {
      // Keyed by Maskara.TipoSituacaoAlvos values: AssociacaoEfetuada (with a null value) once at
      // least one target is saved, or Erro with a message explaining why nothing was saved.
      Dictionary<int, string> retorno = new Dictionary<int, string>(2);
      try
      {
        // Becomes true when targets were already registered or at least one was saved now; only
        // then are target types adjusted at the end.
        bool flAlvosJaCad = false;

        // Verifica se há antigos alvos associados a outras viagens, que não foram desassociados, porem finalidado
        if (Deleta.AlvosEmbarcado(pcodigoViagem))
          Grava.AtualizaSituacaoDoAlvoNaViagem(pcodigoViagem, Maskara.TipoSituacaoAlvos.Inicial);

        // Verifica se os Alvos já foram embarcados/cadastrados
        if (!Consulta.AlvosCadastrados(pcodigoViagem))
        {
          //Recupera Informações para associar os Alvos
          DataTable dtDadosDaViagem = Consulta.DadosDaViagem(pcodigoViagem);

          if (dtDadosDaViagem.Rows.Count > 0)
          {
            // Empty route or customer codes become 0, while an empty flSituacao makes int.Parse
            // throw and goes to the outer catch.
            int codigoRota = dtDadosDaViagem.Rows[0]["cdRota"].ToString() == "" ? 0 : int.Parse(dtDadosDaViagem.Rows[0]["cdRota"].ToString());
            int codigoCliente = dtDadosDaViagem.Rows[0]["cdCli"].ToString() == "" ? 0 : int.Parse(dtDadosDaViagem.Rows[0]["cdCli"].ToString());
            int flSituacao = int.Parse(dtDadosDaViagem.Rows[0]["flSituacao"].ToString());

            //Entra se a viagem não estiver concluida ou cancelada.
            if (flSituacao == Maskara.TipoSituacaoViagem.AIniciar || flSituacao == Maskara.TipoSituacaoViagem.EmAndamento)
            {
              // Pesquisa os pontos da viagem e os documentos
              DataTable dtPontosEDocumentosDaViagem = Consulta.PontosEDocumentosDaViagem(pcodigoEmpRastrea, pcodigoViagem, codigoRota, codigoCliente, Maskara.TipoUsuario.Sistema, 0);

              // Verifica se existem alvos a serem cadastrados
              if (dtPontosEDocumentosDaViagem.Rows.Count > 0)
              {
                // Verifica a quantidade de alvos para o equipamento
                int qtdMaxAlvosEquipamento = Consulta.DadosDaEmpresaDeRastreamento(pcodigoEmpRastrea);

                //Caso a quantidade de alvos a serem cadastrados for inferior a quantidade de alvos máxima para o equipamento, podemos cadastra
                if (dtPontosEDocumentosDaViagem.Rows.Count < qtdMaxAlvosEquipamento)
                {
                  // A 1-based sequence that advances for every row, skipped rows included, so
                  // saved targets can have gaps in their numbers.
                  int cont = 0;
                  for (int item = 0; item < dtPontosEDocumentosDaViagem.Rows.Count; item++)
                  {
                    // Errors are caught per row, so one bad row is logged and the others are still
                    // processed.
                    try
                    {
                      string auxDsNome = string.Empty;

                      cont = cont + 1;

                      //Variaveis para validar os dados e passar para os alvos que será usado para embarcar
                      int flAlvoJaCad = dtPontosEDocumentosDaViagem.Rows[item]["flAlvoJaCad"].ToString() == "" ? 0 : int.Parse(dtPontosEDocumentosDaViagem.Rows[item]["flAlvoJaCad"].ToString());
                      string vdLatitudeDestino = dtPontosEDocumentosDaViagem.Rows[item]["vlLat"].ToString();
                      string vdLongitudeDestino = dtPontosEDocumentosDaViagem.Rows[item]["vlLong"].ToString();
                      int flOrigem = dtPontosEDocumentosDaViagem.Rows[item]["flOrigem"].ToString()=="" ? 0 : int.Parse(dtPontosEDocumentosDaViagem.Rows[item]["flOrigem"].ToString());
                      string dsNome = dtPontosEDocumentosDaViagem.Rows[item]["dsNome"].ToString();
                      int cdApoio = dtPontosEDocumentosDaViagem.Rows[item]["cdApoio"].ToString()=="" ? 0 : int.Parse(dtPontosEDocumentosDaViagem.Rows[item]["cdApoio"].ToString());
                      int cdDoc = dtPontosEDocumentosDaViagem.Rows[item]["cdDoc"].ToString()== "" ? 0 : int.Parse(dtPontosEDocumentosDaViagem.Rows[item]["cdDoc"].ToString());

                      //Faz tratamento em endereços para que não seja enviado caracter especial.
                      string vdDsBairro = EliminaCaracterEspecial(dtPontosEDocumentosDaViagem.Rows[item]["dsBairro"].ToString(), @"(?i)[^0-9a-záéíóúàèìòùâêîôûãõç\s*]");
                      string vdDsRua = EliminaCaracterEspecial(dtPontosEDocumentosDaViagem.Rows[item]["dsRua"].ToString(), @"(?i)[^0-9a-záéíóúàèìòùâêîôûãõç\s*]");
                      string vdNrRua = dtPontosEDocumentosDaViagem.Rows[item]["nrRua"].ToString();
                      string vdNrCEP = dtPontosEDocumentosDaViagem.Rows[item]["nrCEP"].ToString();
                      string vdNrFone1 = dtPontosEDocumentosDaViagem.Rows[item]["nrFone1"].ToString();
                      string vdNrFone2 = dtPontosEDocumentosDaViagem.Rows[item]["nrFone2"].ToString();
                      int codigoCidade = dtPontosEDocumentosDaViagem.Rows[item]["cdCID"].ToString() == "" ? 0 : int.Parse(dtPontosEDocumentosDaViagem.Rows[item]["cdCID"].ToString());
                      int tipoAlvo = dtPontosEDocumentosDaViagem.Rows[item]["cdTpAlvo"].ToString() == "" ? 0 : int.Parse(dtPontosEDocumentosDaViagem.Rows[item]["cdTpAlvo"].ToString());


                      //Varifica se o mesmo já foi embarcados antes
                      if (flAlvoJaCad == 0)
                      {
                        //Verifica se esta preenchido latitude e longitude
                        if (!string.IsNullOrEmpty(vdLatitudeDestino) && !string.IsNullOrEmpty(vdLongitudeDestino))
                        {
                          // The name is prefixed with the support-point code for origin 1 or the
                          // document code for origin 2; for any other origin it stays empty, even
                          // when dsNome is set.
                          if (flOrigem == 1)
                            auxDsNome = cdApoio.ToString() + " - " + dsNome;
                          if (flOrigem == 2)
                            auxDsNome = cdDoc.ToString() + " - " + dsNome;

                          // The cleaning pattern also keeps '*', and the cleaned name is then cut
                          // to 50 characters.
                          auxDsNome = EliminaCaracterEspecial(auxDsNome, @"(?i)[^0-9a-záéíóúàèìòùâêîôûãõç\s*]");
                          if (auxDsNome.Length > 50) 
                            auxDsNome = auxDsNome.Substring(0, 50);

                          //seta todos os dados e grava no embarcado.
                          if (Grava.AlvoEmbarcado(0 /*Codigo do alvo SEMPRE 0, por enquanto*/, null /*Eixo nessa rotina SEMPRE null*/,
                                                  cont, flOrigem.ToString(), vdLatitudeDestino, vdLongitudeDestino, vdDsRua, vdNrRua,
                                                  vdDsBairro, vdNrCEP, vdNrFone1, vdNrFone2, codigoCidade, cdApoio, cdDoc, pcodigoViagem, tipoAlvo, auxDsNome,
                                                  pcodigoEmpRastrea))
                          {
                            flAlvosJaCad = true;
                            // The success key is added only once however many targets are saved,
                            // since adding it again would throw.
                            if (!retorno.ContainsKey(Maskara.TipoSituacaoAlvos.AssociacaoEfetuada))
                              retorno.Add(Maskara.TipoSituacaoAlvos.AssociacaoEfetuada, null);
                          }
                        }
                      }
                    }
                    catch (Exception e)
                    {
                      Grava.LogDecorrencias(true, RecuperaCodigoEmpresaRastreamento(""), "Cadastra Alvos", "Ao cadastrar Alvos - Viagem : " + pcodigoViagem.ToString(),
                                            "Erro: " + e.Message,
                                            "Informar equipe Integração.");
                    }
                  }
                }
                else
                  retorno.Add(Maskara.TipoSituacaoAlvos.Erro, "O número de alvos a serem embarcados supera a quantidade máxima de " + qtdMaxAlvosEquipamento.ToString() + " para este equipamento.");
              }
              else
                retorno.Add(Maskara.TipoSituacaoAlvos.Erro, "Nao foram encontrados alvos a serem embarcados.");
            }
            else
              retorno.Add(Maskara.TipoSituacaoAlvos.Erro, "Só é permitido associar alvos de viagens novas ou em andamento.");
          }
        }
        else
          flAlvosJaCad = true;

        if (flAlvosJaCad)
        {
          // Every target of the trip is re-read and typed: PontoDeApoio when it has a
          // support-point code, otherwise Cliente.
          List<Maskara.AlvosDoCliente> codigosDosAlvosCarregados = Consulta.AlvosDoCliente(pcodigoViagem, 0);
          for (int i = 0; i < codigosDosAlvosCarregados.Count; i++)
          {
            if (!string.IsNullOrEmpty(codigosDosAlvosCarregados[i].codigoApoio))
              Grava.AjustaTipoAlvoParaEmbarque(pcodigoViagem, int.Parse(codigosDosAlvosCarregados[i].codigoAlvoEmbarcado), Maskara.tipoDeAlvo.PontoDeApoio);
            else
              Grava.AjustaTipoAlvoParaEmbarque(pcodigoViagem, int.Parse(codigosDosAlvosCarregados[i].codigoAlvoEmbarcado), Maskara.tipoDeAlvo.Cliente);
          }
        }
      }
      catch (Exception e)
      {
        Grava.LogDecorrencias(true, RecuperaCodigoEmpresaRastreamento(""), "Prepara envio do comandos Associa Alvos", "Ao verificar lista de Alvos - Viagem : " + pcodigoViagem.ToString(),
                              "Erro: " + e.Message, "Informar equipe Integração.");

        // If an Erro entry was already added, this Add throws a second time and the exception
        // escapes the method.
        retorno.Add(Maskara.TipoSituacaoAlvos.Erro, e.Message);
      }
      return retorno;
    }
    public static double CalcDistEntrePontos(double plat1, double pLong1, double pLat2, double pLong2)
    {
      // Treats the latitude and longitude differences as plain plane coordinates with no spherical
      // correction, scaled by a fixed factor: points 0.01 apart in latitude only give 0.01 ×
      // 105984 = 1059.84.
      return Math.Sqrt(Math.Pow(plat1 - pLat2, 2) + Math.Pow(pLong1 - pLong2, 2)) * 105984;
    }
    public static int VerificaVeiculoParado(int pcodigoEmpRastreamento, int pcodigoMonitoracao, DateTime pdataInclEvtAcao, int psituacaoDaViagem, string pdescricaoComando)
    {
      int situacaoVeiculo = -1;
      // Finished or cancelled trips return at once, without querying the vehicle.
      if (psituacaoDaViagem == Maskara.TipoSituacaoViagem.Concluida || psituacaoDaViagem == Maskara.TipoSituacaoViagem.Cancelada)
        situacaoVeiculo = Maskara.SituacaoDoVeiculo.ComViagemFinalizadaCancelada;
      else
        situacaoVeiculo = Consulta.SituacaoDoVeiculoEmTransito(pcodigoEmpRastreamento, pcodigoMonitoracao, pdataInclEvtAcao);

      // Every status other than Parado gets a checkpoint explaining why the command was held;
      // callers compare the returned status with Parado.
      if (situacaoVeiculo != Maskara.SituacaoDoVeiculo.Parado)
      {
        if (situacaoVeiculo == Maskara.SituacaoDoVeiculo.EmMovimento)
          Grava.CheckPoint(pcodigoMonitoracao, "Comando " + pdescricaoComando + " não liberado pelo sistema pois foi identificado veículo em movimento.");

        if (situacaoVeiculo == Maskara.SituacaoDoVeiculo.ComReinicio)
          Grava.CheckPoint(pcodigoMonitoracao, "Comando " + pdescricaoComando + " não liberado pelo sistema pois foi recebida uma macro de reinicio após a geração do evento que impede o envio do comando.");

        if (situacaoVeiculo == Maskara.SituacaoDoVeiculo.EmManutencao)
          Grava.CheckPoint(pcodigoMonitoracao, "Comando " + pdescricaoComando + " não liberado pelo sistema pois foi identificado veículo em manutenção.");

        if (situacaoVeiculo == Maskara.SituacaoDoVeiculo.ComViagemFinalizadaCancelada)
          Grava.CheckPoint(pcodigoMonitoracao, "Comando " + pdescricaoComando + " não liberado pelo sistema pois a viagem está finalizada ou cancelada.");
      }
      return situacaoVeiculo;

    }
    public static string ValidaNodeXml(XmlElement Element)
    {
      string retorno = string.Empty;
      // A missing element gives "" instead of throwing.
      if (Element != null)
        retorno = Element.InnerText;

      return retorno;
    }
    /// <summary>
    /// Método responsável pelo retorno dos milessegundos do objeto DateTime em relação ao ano zero.
    /// </summary>
    /// <returns></returns>
    public static long CalculaMollesegundosComBaseNoAnoZero()
    {
      // Ticks are 100-nanosecond units since 0001-01-01 in local time, so dividing by 10,000 gives
      // milliseconds; one second is 10,000,000 ticks, or 1000. Local clock changes shift the
      // result.
      long date = DateTime.Now.Ticks;
      return date / TimeSpan.TicksPerMillisecond;
    }
    /// <summary>
    /// Método responsável pela geração do sequencial numérico do comando UnicID.
    /// 
    /// O número gerado pode ser de 9 dígitos e deve ser diferente para cada comando enviado aos veículos.
    /// </summary>
    /// <param name="pcodigoEmpRastrea">Código da empresa de rastreamento</param>
    /// <returns></returns>
    public static int GeraSequenciaNumerica(int pcodigoEmpRastrea)
    {
      int seqNumerica = 0;
      // No previous command is treated as 100000000, so the first number is 100000001; after
      // 999999999 the count wraps back to 100000000. Trace: 999999998 gives 999999999, and
      // 999999999 gives 100000000.
      int ultimoComandoEnviado = Consulta.UltimoComandoEnviado(pcodigoEmpRastrea);

      if (ultimoComandoEnviado == 0)
        ultimoComandoEnviado = 100000000;
      if (ultimoComandoEnviado < 999999999)
        seqNumerica = ultimoComandoEnviado + 1;
      else
        seqNumerica = 100000000;
      // Formatting and parsing back do not change the value; a stored number below 100000000, such
      // as 5, still yields 6, not a nine-digit value.
      return Int32.Parse(string.Format("{0:000000000}", seqNumerica));
    }
    /// <summary>
    /// Método responsável por aplicar as regras de negocio para transformar um alarme de entrada em um alerta na tela de monitoração do open.
    /// </summary>
    /// <param name="pdescricaoDoAlarme">Descrição vinda do equipamento ex(tipo 32)</param>
    /// <returns></returns>
    public static Maskara.Alertas MudaAlarmesParaAlertas(string pdescricaoDoAlarme)
    {
      Maskara.Alertas retorno = new Maskara.Alertas();
      // Keywords are tested in this order on the uppercased text and the first hit wins, so
      // "Painel antena" maps to Painel_Violado. Only panic, panel and antenna also set
      // itemManutencao, and text with no keyword returns an empty Alertas. A null description
      // throws.
      if (pdescricaoDoAlarme.ToUpper().Contains("PANICO") || pdescricaoDoAlarme.ToUpper().Contains("PÂNICO"))
      {
        retorno.tipoNaoConformidade = Maskara.AlarmesNaoConformidades.BotaoPanico;
        retorno.descricaoAlarme = pdescricaoDoAlarme;
        retorno.itemManutencao = Maskara.TipoCausaDaManutencao.BotaoPanico;
      }
      else if (pdescricaoDoAlarme.ToUpper().Contains("SENSOR BAU") || pdescricaoDoAlarme.ToUpper().Contains("SENSOR BAÚ"))
      {
        retorno.tipoNaoConformidade = Maskara.AlarmesNaoConformidades.SensorPortaBau;
        retorno.descricaoAlarme = pdescricaoDoAlarme;
      }
      else if (pdescricaoDoAlarme.ToUpper().Contains("CARONA"))
      {
        retorno.tipoNaoConformidade = Maskara.AlarmesNaoConformidades.ViolacaoDeCabine;
        retorno.descricaoAlarme = pdescricaoDoAlarme;
      }
      else if (pdescricaoDoAlarme.ToUpper().Contains("MOTORISTA"))
      {
        retorno.tipoNaoConformidade = Maskara.AlarmesNaoConformidades.ViolacaoDeCabine;
        retorno.descricaoAlarme = pdescricaoDoAlarme;
      }
      else if (pdescricaoDoAlarme.ToUpper().Contains("DESENGATE"))
      {
        retorno.tipoNaoConformidade = Maskara.AlarmesNaoConformidades.SensorEngateDesengate;
        retorno.descricaoAlarme = pdescricaoDoAlarme;
      }
      else if (pdescricaoDoAlarme.ToUpper().Contains("PAINEL"))
      {
        retorno.tipoNaoConformidade = Maskara.AlarmesNaoConformidades.Painel_Violado;
        retorno.descricaoAlarme = pdescricaoDoAlarme;
        retorno.itemManutencao = Maskara.TipoCausaDaManutencao.PainelViolado;
      }
      else if (pdescricaoDoAlarme.ToUpper().Contains("ANTENA"))
      {
        retorno.tipoNaoConformidade = Maskara.AlarmesNaoConformidades.ViolacaoDeAntena;
        retorno.descricaoAlarme = pdescricaoDoAlarme;
        retorno.itemManutencao = Maskara.TipoCausaDaManutencao.ViolacaoDeAntena;
      }
      else if (pdescricaoDoAlarme.ToUpper().Contains("JAMMER"))
      {
        retorno.tipoNaoConformidade = Maskara.AlarmesNaoConformidades.PossivelJammer;
        retorno.descricaoAlarme = pdescricaoDoAlarme;
      }
      return retorno;
    }
    /// <summary>
    /// Método responsável pela conversão de coordenadas do formato Graus
    /// para double valor decimal.
    /// </summary>
    /// <param name="degrees">Graus (Latitude ou Longitude)</param>
    /// <param name="minutes">Minutos (Latitude ou Longitude)</param>
    /// <param name="seconds">Segundos (Latitude ou Longitude)</param>
    /// <returns>valor em double</returns>
    public static double ConverteCoordenadasDeGrauParaDouble(double degrees, double minutes, double seconds)
    {
      // Signs are not handled: degrees -23 with minutes 32 and seconds 51 give -22.4525, not
      // -23.5475, so callers must pass all parts with the same sign or negate the result
      // afterwards.
      return degrees + (minutes / 60) + (seconds / 3600);
    }
    /// <summary>
    /// Método responsável pela limpeza do campo 'nrContaEmpRastr' da tabela veículo, assim eliminando veículos em viagens finalizadas
    /// </summary>
    /// <param name="cdEmpRast">codigo da empresa de rastreamento</param>
    /// <param name="dataUltConsulta">última consulta</param>
    /// <returns></returns>
    public static bool LimpaGruposDeMacrosViagensFinalizadas(int cdEmpRast, string dataUltConsulta)
    {
      bool sucesso = false;
      try
      {
        // One batch: vehicles of this company with a trip in status 2 or 3 that ended at or after
        // the given date go into a temporary table; those without any trip in status 0 or 1 get a
        // blank account, and the table is dropped. The company code is formatted into the text,
        // while the date goes as a parameter that SQL Server converts.
        string sqlAtualizaEmpRastr = string.Format(@"SELECT VEICULO.CDVEIC INTO #TMPVIAG1 
                                    FROM VIAGEM (NOLOCK)
                                    INNER JOIN VEICULO(NOLOCK) ON
                                    VIAGEM.CDVEIC = VEICULO.CDVEIC
                                    WHERE VIAGEM.FLSITUACAO IN (2, 3)
                                    AND VIAGEM.DTFIM >= @dataUltConsulta
                                    AND VEICULO.CDEMPRASTREA = {0}
                                    
                                    UPDATE VEICULO 
                                    SET NRCONTAEMPRASTR = '' 
                                    WHERE CDVEIC IN (
                                    	SELECT CDVEIC FROM #TMPVIAG1 
                                    	WHERE CDVEIC NOT IN (
                                    		SELECT CDVEIC 
                                    		FROM VIAGEM (NOLOCK) 
                                    		WHERE CDVEIC IN (
                                    		    SELECT CDVEIC FROM #TMPVIAG1)
                                    	    AND FLSITUACAO IN (0,1)
                                        )
                                    )
                                    
                                    DROP TABLE #tmpviag1", cdEmpRast);

        BDTransaction banco = new BDTransaction();
        if (banco.AbreConexao())
        {
          banco.Comando.Parameters.Clear();
          banco.Comando.Parameters.AddWithValue("@dataUltConsulta", dataUltConsulta ?? string.Empty);
          // The result of executaSQL is returned; exceptions are logged and give false.
          sucesso = banco.executaSQL(sqlAtualizaEmpRastr, 1);
          banco.FechaConexao();
        }
      }
      catch (Exception ex)
      {
        Grava.LogDecorrencias(true, cdEmpRast, "Limpa grupo macros", "Ao limpar os grupos dos veiculos",
                              "Erro: " + ex.Message, "Contactar time Integração.");
      }
      return sucesso;
    }
    /// <summary>
    /// Método responsável pela limpeza do campo 'nrContaEmpRastr' da tabela veículo de todos as tecnologias que não estão utilizando a funcionalidade.
    /// 
    /// Aqui deve ser adicionado as novas tecnologias que não estão utilizando a funcionalidade de macro dinâmica. Caso uma nova tecnologia seja implantada,
    /// deve ser verificada a necessidade ou não da limpeza da tecnologia nova.
    /// </summary>
    /// <param name="codigoEmpRastrea">Código da empresa de rastreamento</param>
    /// <param name="tipoRequisicao">tipo de requisição a ser realizada, antiga ou nova.</param>
    /// <param name="msgErro">Retorno da mensagem em caso de erro</param>
    public static bool LimparGrupoMacroVeiculosTecnologia(int codigoEmpRastrea, string tipoRequisicao, out string msgErro)
    {
      bool operacaoFoiFeitaComSucesso = true;
      msgErro = "";
      try
      {
        // Captured before the cleanup so that trips finishing while it runs are picked up by the
        // next run, which starts from this time.
        DateTime dataRequisicao = DateTime.Now;
        // The last request sequence is stored as date text; an empty value stops the run with an
        // error message.
        string ultimaSequenciaDaRequisicao = Consulta.BuscaUltimaSequenciaDaRequisicao(codigoEmpRastrea , tipoRequisicao , 0); 

        if (ultimaSequenciaDaRequisicao.Trim() != "")
        {
          string dataUltConsulta;

          // Converted with the current culture, the same culture that wrote it through ToString
          // below; unparsable text throws and is reported through msgErro.
          DateTime dataTemp = Convert.ToDateTime(ultimaSequenciaDaRequisicao);
          dataUltConsulta = dataTemp.ToString("yyyy-MM-dd HH:mm");
          if (string.IsNullOrEmpty(dataUltConsulta))
          {
            dataTemp = DateTime.Now;
            dataTemp = dataTemp.AddHours(-1);
            dataUltConsulta = dataTemp.ToString("yyyy-MM-dd HH:mm");
          }

          // The stored time moves forward only when the cleanup reports success, so a failed run
          // is retried from the same point.
          if (Funcao.LimpaGruposDeMacrosViagensFinalizadas(codigoEmpRastrea, dataUltConsulta))
            Grava.AtualizaUltimaSequenciaDaRequisicao(codigoEmpRastrea, tipoRequisicao, dataRequisicao.ToString() , 0);
        }
        else
        {
          operacaoFoiFeitaComSucesso = false;
          msgErro = "Última requisição não encontrada!";
        }

      }
      catch (Exception ex)
      {
        operacaoFoiFeitaComSucesso = false;
        msgErro = ex.Message;
      }
      return operacaoFoiFeitaComSucesso;
    }
    public static string RemoveAcentos(string texto)
    {
      // Index-aligned strings: each character in s is replaced by the character at the same
      // position in e, so "Ação Útil" becomes "Acao Util"; characters not listed, such as ñ, are
      // left as they are.
      string s = "ÄÅÁÂÀÃäáâàãÉÊËÈéêëèÍÎÏÌíîïìÖÓÔÒÕöóôòõÜÚÛüúûùÇç";
      string e = "AAAAAAaaaaaEEEEeeeeIIIIiiiiOOOOOoooooUUUuuuuCc";

      for (int i = 0; i < s.Length; i++)
      {
        texto = texto.Replace(s[i].ToString(), e[i].ToString());
      }

      return texto;
    }
    public static class ExecutaSP
    {
      /// <summary>
      /// Shared by both procedures below: AjustaNivelAlertaMonitoracao stores CodErro in it,
      /// BuscaIDMensagem stores the new ID, and it is never reset, so a run that returns no rows
      /// leaves the previous value.
      /// </summary>
      public static int Erro { get; set; }
      public static void AjustaNivelAlertaMonitoracao(int pMonitoracao)
      {
        try
        {
          BDTransaction banco = new BDTransaction();
          if (banco.AbreConexao())
          {
            banco.Comando.Parameters.Clear();
            banco.Comando.CommandType = CommandType.StoredProcedure;
            banco.Comando.CommandText = "spAjustaNivelAlertaMonitoracao";
            banco.Comando.Parameters.AddWithValue("@pcdMonit", pMonitoracao);
            SqlDataReader dr = banco.Comando.ExecuteReader();
            // When the procedure returns several rows, the last row's CodErro is the one kept.
            while (dr.Read())
            {
              Erro = System.Convert.ToInt32(dr["CodErro"].ToString());
            }
            if (!dr.IsClosed) dr.Close();
            banco.FechaConexao();
          }
        }
        catch (Exception e)
        {
          Grava.LogDecorrencias(true, RecuperaCodigoEmpresaRastreamento(""), "AjustaNivelAlertaMonitoracao", "Ao executar",
                                "Erro: " + e.Message, "Informar equipe Integração.");
        }
      }
      /// <summary>
      /// Busca o ID de mensagem (cdMsg) na tabela de controle sequencial da base de dados
      /// </summary>
      /// <returns></returns>
      public static int BuscaIDMensagem()
      {
        int codigo = 0;
        try
        {
          BDTransaction banco = new BDTransaction();
          if (banco.AbreConexao())
          {
            banco.Comando.Parameters.Clear();
            banco.Comando.CommandType = CommandType.StoredProcedure;
            // Same BuscaId procedure as BuscaID, called as a stored procedure for the "cdmsg"
            // field; it returns 0 on connection failure or error.
            banco.Comando.CommandText = "BuscaId";
            banco.Comando.Parameters.AddWithValue("@Campo", "cdmsg");
            banco.Comando.Parameters.AddWithValue("@inc", 1);
            SqlDataReader dr = banco.Comando.ExecuteReader();
            while (dr.Read())
            {
              codigo = System.Convert.ToInt32(dr["NovoCod"].ToString());
              Erro = codigo;
            }
            if (!dr.IsClosed) dr.Close();

            banco.FechaConexao();
          }
        }
        catch (Exception e)
        {
          Grava.LogDecorrencias(true, RecuperaCodigoEmpresaRastreamento(""), "BuscaIDMensagem", "Ao executar",
                                "Erro: " + e.Message, "Informar equipe Integração.");
        }
        return codigo;
      }
    }

  }
}
