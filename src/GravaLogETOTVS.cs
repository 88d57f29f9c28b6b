/*
 * Writes log entries either to a daily text file or through a database stored procedure, and
 * declares three records for position, message and macro data. GravarLogXML checks its arguments,
 * builds the file name from the application name and the local date, makes sure the folder exists,
 * and hands off to GravarArquivoTexto. GravaLogOcorrencia runs INTEGRASPINSERELOGINTEGRACAO only
 * when its flag is true. Among the record classes, only the macro constructor does any work: it
 * copies its arguments and reads the "fuso" setting.
 */
using System;
using System.Data.SqlClient;
using System.Configuration;
using static ClasseBiblioteca.Maskara;

namespace ClasseBiblioteca
{
    public class GravaLog
    {
        /// <summary>
        /// Appends msgGravacao to a daily log file for nomeAplicacao under path. Only empty strings
        /// are rejected, each with ArgumentNullException. A null path passes the check and then
        /// throws NullReferenceException when its last character is read, while a null
        /// nomeAplicacao just adds nothing to the name.
        /// </summary>
        public static void GravarLogXML(string nomeAplicacao
                                        , string msgGravacao
                                        , string path
                                        )
        {
            if (nomeAplicacao == string.Empty)
                throw new ArgumentNullException("nomeAplicacao");

            if (msgGravacao == string.Empty)
                throw new ArgumentNullException("msgGravacao");

            if (path == string.Empty)
                throw new ArgumentNullException("path");



            // Monta nome do arquivo

            bool _existeArquivo = false;
            // Putting the local date in the name gives one file per application per calendar day.
            // For example, nomeAplicacao "Integra" gives Integra_ followed by the eight-digit
            // year-month-day and then .log.
            string _nomeArquivo = nomeAplicacao + "_" + DateTime.Now.ToString("yyyyMMdd") + ".log";
            // Adds the Windows separator so that appending the file name works: C:\logs becomes
            // C:\logs\.
            if (!(path[path.Length - 1] == '\\'))
                path += "\\";

            // Directory.CreateDirectory also creates any missing parent folders.
            if (!System.IO.Directory.Exists(path))
                System.IO.Directory.CreateDirectory(path);



            // Grava arquivo
            _existeArquivo = System.IO.File.Exists(path + _nomeArquivo);
            // The existence test picks the StreamWriter mode: a new file is created, and an
            // existing one is appended to.
            GravarArquivoTexto(path + _nomeArquivo, msgGravacao, _existeArquivo);
        }

        /// <summary>
        /// Writes one entry: a line of asterisks, a bracketed local timestamp in dd/MM/yyyy
        /// HH:mm:ss, then the message. Disposing the writer at the end of the using block flushes
        /// the entry to the file.
        /// </summary>
        private static void GravarArquivoTexto(string localEArquivo
                                                , string msgGravacao
                                                , bool append)
        {
            try
            {
                // Every error here is swallowed, so a log failure never reaches the caller.
                using (System.IO.StreamWriter _arquivo = new System.IO.StreamWriter(localEArquivo, append))
                {
                    _arquivo.WriteLine("*****************************************************");
                    _arquivo.WriteLine("[" + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + "]");
                    _arquivo.WriteLine(msgGravacao);
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Sends one log entry to the INTEGRASPINSERELOGINTEGRACAO stored procedure when GravaLog
        /// is true. When the flag is false or the connection does not open, nothing is written and
        /// no error is raised.
        /// </summary>
        public static void GravaLogOcorrencia(bool GravaLog, int pCodigoEmpRastreamento, string pNomeRotina, string pDescricaoRegra, string pDescricaoOcorrencia, string pDescricaoAcao)
        {
            if (GravaLog)
            {
                BDTransaction _banco = new BDTransaction();
                if (_banco.AbreConexao())
                {
                    _banco.Comando.Parameters.Clear();
                    // The command is switched to stored-procedure mode and executed directly, not
                    // through executaSQL.
                    _banco.Comando.CommandType = System.Data.CommandType.StoredProcedure;
                    _banco.Comando.CommandText = "INTEGRASPINSERELOGINTEGRACAO";
                    _banco.Comando.Parameters.AddWithValue("@pcdEmpRastrea", pCodigoEmpRastreamento);
                    _banco.Comando.Parameters.AddWithValue("@pdsRotina", pNomeRotina);
                    _banco.Comando.Parameters.AddWithValue("@pdsRegra", pDescricaoRegra);
                    _banco.Comando.Parameters.AddWithValue("@pdsExcecao", pDescricaoOcorrencia);
                    _banco.Comando.Parameters.AddWithValue("@pdsAcao", pDescricaoAcao);

                    try
                    {
                        // Exceptions from the procedure are not caught here. The finally block
                        // closes the connection, and the exception then reaches the caller.
                        _banco.Comando.ExecuteNonQuery();
                    }
                    finally
                    {
                        _banco.FechaConexao();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Holds one position record in public fields, including a BDTransaction reference in Banco
    /// that nothing in this class opens or closes.
    /// </summary>
    public class GravaPosicaoTOTVS
    {
        #region Propriedades

        public int CdEmpRastrea;
        public DateTime DtPos;
        public decimal VlLat;
        public decimal VlLong;
        public int FlIgnicao;
        public string CdEndRastr;
        public string dsReferenciaGeografica;
        public string VlVelc;
        public int TpPos;
        public string TpCom;        
        public DateTime? DtIncl;
        public DateTime? DtReceb;
        public int _flSituacao;
        public string MsgErro;
        public BDTransaction Banco;        
        public string FusoHorario;





        #endregion
    }

    /// <summary>
    /// Message record whose properties read and write private fields with no checks. Unlike in the
    /// macro record, FusoHorario here is an int that defaults to 0 and is not read from
    /// configuration.
    /// </summary>
    public class GravaMsgTOTVS
    {
        #region Propriedades

        private int _cdEmpRastrea;
        private string _cdEndRastr;
        private DateTime? _dtPos;
        private DateTime? _dtIncl;
        private DateTime? _dtReceb;
        private DateTime? _dtCriacao;
        private string _dsMsgOrig;
        private string _dsMsg;
        private int _cdMsg;
        private string _cdMonit;
        private string _cdViag;
        private string _msgErro;
        private BDTransaction _banco;
        public int CdEmpRastrea { get { return this._cdEmpRastrea; } set { this._cdEmpRastrea = value; } }
        public DateTime? DtPos { get { return this._dtPos; } set { this._dtPos = value; } }
        public string CdEndRastr { get { return this._cdEndRastr; } set { this._cdEndRastr = value; } }
        public DateTime? dtCriacao { get { return this._dtCriacao; } set { this._dtCriacao = value; } }
        public DateTime? DtIncl { get { return this._dtIncl; } set { this._dtIncl = value; } }
        public string dsMsgOrig { get { return this._dsMsgOrig; } set { this._dsMsgOrig = value; } }
        public string dsMsg { get { return this._dsMsg; } set { this._dsMsg = value; } }
        public int cdMsg { get { return this._cdMsg; } set { this._cdMsg = value; } }
        public string cdMonit { get { return this._cdMonit; } set { this._cdMonit = value; } }
        public string cdViag { get { return this._cdViag; } set { this._cdViag = value; } }
        public string MsgErro { get { return this._msgErro; } set { this._msgErro = value; } }

        #endregion

        private int _fusoHorario = 0;

        public int FusoHorario
        {
            get { return this._fusoHorario; }
            set { this._fusoHorario = value; }
        }


    }

    /// <summary>
    /// Macro record filled through its constructor; its properties also have public setters.
    /// </summary>
    public class GravaMacroTOTVS
    {
        #region Propriedades

        private int _cdEmpRastrea;
        /// <summary>
        /// Integração Id na base RASTREAMENTO
        /// </summary>
        public int CdEmpRastrea { get { return this._cdEmpRastrea; } set { this._cdEmpRastrea = value; } }
        private DateTime _dtPos;
        /// <summary>
        /// Data de Localização da Macro
        /// </summary>  
        public DateTime DtPos { get { return _dtPos; } set { _dtPos = value; } }
        private string _cdEndRastr;
        /// <summary>
        /// Integração Id do equipamento
        /// </summary>   
        public string CdEndRastr { get { return _cdEndRastr; } set { _cdEndRastr = value; } }
        private string _cdViag;
        /// <summary>
        /// Integração Id na base RASTREAMENTO
        /// </summary>   
        public string CdViag { get { return _cdViag; } set { _cdViag = value; } }
        private DateTime _dtCriacao;
        /// <summary>
        /// Data de Criação da Macro
        /// </summary>   
        public DateTime DtCriacao { get { return _dtCriacao; } set { _dtCriacao = value; } }
        private string _nrMacro;
        /// <summary>
        /// Número da Macro
        /// </summary>   
        public string NrMacro { get { return _nrMacro; } set { _nrMacro = value; } }
        private string _dsMsgOrig;
        /// <summary>
        /// .Descrição Original da Macro
        /// </summary>   
        public string DsMsgOrig { get { return _dsMsgOrig; } set { _dsMsgOrig = value; } }
        private int _cdMacro;
        /// <summary>
        /// Id da Macro
        /// </summary>   
        public int CdMacro { get { return _cdMacro; } set { _cdMacro = value; } }
        private string _dsMacro;
        /// <summary>
        /// Descrição da Macro
        /// </summary>   
        public string DsMacro { get { return _dsMacro; } set { _dsMacro = value; } }
        private int _cdMsg;
        private string _cdMonit;
        /// <summary>
        /// Host do Sistema ERP
        /// </summary>   
        public string CdMonit { get { return _cdMonit; } set { _cdMonit = value; } }
        private string _msgErro;
        /// <summary>
        /// Variavel com mensagem de erro
        /// </summary> 
        public string MsgErro { get { return _msgErro; } set { _msgErro = value; } }
        private BDTransaction _banco;
        /// <summary>
        /// Fuso horário lido da configuração
        /// </summary>
        public string FusoHorario = string.Empty;
        #endregion

        #region Construtores

        /// <summary>
        /// Copies the macro data into the fields, then reads the fuso app setting into FusoHorario.
        /// </summary>
        public GravaMacroTOTVS(int CdEmpRastrea,
                            string CdEndRastr,
                            DateTime DtPos,
                            DateTime DtCriacao,
                            string NrMacro,
                            string DsMsgOrig,
                            int CdMacro,
                            string DsMacro)
        {
            this._cdEmpRastrea = CdEmpRastrea;
            this._cdEndRastr = CdEndRastr;
            this._cdMonit = CdMonit;
            this._cdViag = CdViag;
            this._dtCriacao = DtCriacao;
            this._dtPos = DtPos;
            this._nrMacro = NrMacro;
            this._dsMsgOrig = DsMsgOrig;
            this._cdMacro = CdMacro;
            this._dsMacro = DsMacro;
            try
            {
                // AppSettings returns null for a missing key, so FusoHorario then becomes null. It
                // stays string.Empty only when reading the configuration throws, because the empty
                // catch swallows that error.
                this.FusoHorario = System.Configuration.ConfigurationManager.AppSettings["fuso"];
            }
            catch { }
        }



        #endregion
       


    }
}
