/*
 * Writes one process's monitoring dates (start, last run, last receive, last write) to the
 * PROCMONIT row whose CDPROC matches the code. The constructor or the write-only setters load the
 * values, and Inserir sends them in a single UPDATE. Each call opens its own BDTransaction and
 * closes it before returning. MsgErro is the only value read back.
 */
using System;

namespace ClasseBiblioteca
{
    public class AtuProcMonit
    {
        int _cdProc;
        DateTime _dtUltExc;
        DateTime _dtIniProc;
        DateTime _dtUltGrav;
        DateTime _dtUltReceb;
        string _msgErro;
        BDTransaction _banco;

        #region Propriedades

        /// <summary>
        /// Setters only; values changed after construction are used by the next Inserir call.
        /// </summary>
        public int CdProc
        {
            set { _cdProc = value; }
        }

        public DateTime DtUltExec
        {
            set { _dtUltExc = value; }
        }

        public DateTime DtIniProc
        {
            set { _dtIniProc = value; }
        }

        public DateTime DtUltGrav
        {
            set { _dtUltGrav = value; }
        }

        public DateTime DtUltReceb
        {
            set { _dtUltReceb = value; }
        }

        public string MsgErro
        {
            get { return _msgErro; }
            set { _msgErro = value; }
        }
        #endregion

        //Construtor  
        public AtuProcMonit(int CdProc, DateTime DtIniProc, DateTime DtUltExec, DateTime DtUltReceb, DateTime DtUltGrav)
        {
            _cdProc = CdProc;
            _dtIniProc = DtIniProc;
            _dtUltExc = DtUltExec;
            _dtUltReceb = DtUltReceb;
            _dtUltGrav = DtUltGrav;
        }
        ///<summary>Faz update na tabela PROCMONIT</summary>
        ///<returns>Verdadeiro atualizou no banco de dados.</returns>      
        public bool Inserir()
        {
            bool retorno = false;
            BDTransaction banco = new BDTransaction();
            // AbreConexao is outside the try, so an exception while opening the connection reaches
            // the caller.
            if (banco.AbreConexao())
            {
                try
                {
                    banco.Comando.Parameters.Clear();
                    banco.Comando.Parameters.AddWithValue("@cdProc", this._cdProc);
                    banco.Comando.Parameters.AddWithValue("@DtIniProc", this._dtIniProc);
                    banco.Comando.Parameters.AddWithValue("@DtUltExec", this._dtUltExc);
                    banco.Comando.Parameters.AddWithValue("@DtUltReceb", this._dtUltReceb);
                    banco.Comando.Parameters.AddWithValue("@DtUltGrav", this._dtUltGrav);
                    // executaSQL with 1 runs the text and is true only when at least one row
                    // changed, so a CDPROC with no row returns false. SQL errors are logged inside
                    // executaSQL and also return false, leaving MsgErro unchanged.
                    if (banco.executaSQL(@"UPDATE PROCMONIT SET                           
                                                               dtinicio    =@DtIniProc,                                                                
                                                               dtultexec   =@DtUltExec,
                                                               dtultreceb  =@DtUltReceb,
                                                               dtultgrava  =@DtUltGrav   
                                             WHERE CDPROC = " + this._cdProc.ToString(), 1))
                        retorno = true;
                }
                catch (Exception ex)
                {
                    // Only errors raised outside executaSQL's own catch reach here.
                    this._msgErro = "ProcMonit.Update() " + ex.Message;
                }
                // FechaConexao disposes both the command and the connection, so banco is not used
                // again.
                banco.FechaConexao();
            }
            return retorno;
        }
    }
}
