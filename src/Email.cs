/*
 * Queues an outgoing e-mail by inserting one row into EnvioEmail under a new code taken from
 * Funcao.BuscaID("cdEmail"), with no attachments and zero for CdOp, flFormato and flsituacao. It
 * returns what executaSQL reports, and it returns false if the connection does not open or the
 * insert throws.
 */
using System;

namespace ClasseBiblioteca
{
    public class Email
    {
        #region Metodos de Email
        /// <summary>
        /// Envio Email de atualização de layout de macros
        /// </summary>
        /// <param name="pDe"></param>
        /// <param name="pPara"></param>
        /// <param name="pCopia"></param>
        /// <param name="pAssuntoEmail"></param>
        /// <param name="pTextoEmail"></param>
        /// <param name="pDescricaoModulo"></param>  
        /// <returns></returns>
        public static bool AtualizacaoLayoutMacros(string pDe, string pPara, string pCopia, string pAssuntoEmail, string pTextoEmail, string pDescricaoModulo)
        {
            bool vSucesso = false;
            // The code is fetched before the try, so a failure in BuscaID reaches the caller. It
            // is also used up even when the insert later fails.
            int codNovoEmail = Funcao.BuscaID("cdEmail");
            try
            {
                BDTransaction vBD = new BDTransaction();
                if (vBD.AbreConexao())
                {
                    vBD.Comando.Parameters.Clear();
                    vBD.Comando.Parameters.AddWithValue("@pCdEmail", codNovoEmail.ToString());
                    vBD.Comando.Parameters.AddWithValue("@pDsDe", pDe);
                    vBD.Comando.Parameters.AddWithValue("@pDsPara", pPara);
                    vBD.Comando.Parameters.AddWithValue("@pDsCopia", pCopia);
                    vBD.Comando.Parameters.AddWithValue("@pDsAssunto", pAssuntoEmail);
                    vBD.Comando.Parameters.AddWithValue("@pDstexto", pTextoEmail);
                    // An empty attachment list; this method never sends files.
                    vBD.Comando.Parameters.AddWithValue("@pDsArqAnexos", "");
                    vBD.Comando.Parameters.AddWithValue("@pDsModulo", pDescricaoModulo);
                    // Local server time of the running process, not UTC.
                    vBD.Comando.Parameters.AddWithValue("@pDtIncl", DateTime.Now);
                    // These three flags are sent as text, and SQL Server converts them to the
                    // column types when inserting.
                    vBD.Comando.Parameters.AddWithValue("@pCdOp", "0");
                    vBD.Comando.Parameters.AddWithValue("@pFlFormato", "0");
                    vBD.Comando.Parameters.AddWithValue("@pflsituacao", "0");

                    vSucesso = vBD.executaSQL(@"Insert into EnvioEmail (cdEmail, dsDe, dsPara, dsCopia, dsAssunto,
					                                               dsTexto, dsArqAnexos, dsModulo, dtIncl,
					                                               CdOp, flFormato, flsituacao) 
				                                                   Values (@pCdEmail, @pDsDe, @pDsPara, @pDsCopia,
					                                                      @pDsAssunto, @pDstexto, @pDsArqAnexos, @pDsModulo,
					                                                      @pDtIncl, @pCdOp, @pFlFormato, @pflsituacao)", 1);

                    vBD.FechaConexao();
                }
            }
            catch (Exception ex)
            {
                Grava.LogDecorrencias(true, 164048, "Envia e-mail de tualizar Layout Macros", "Ao enviar E-mail", "Erro:" + ex.Message, "Informar equipe Integração.");
            }

            return vSucesso;
        }

        #endregion


    }
}
