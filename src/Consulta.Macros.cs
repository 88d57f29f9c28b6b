/*
 * Reads macro, command and alert settings from the database for the tracking integration. Each
 * public static method creates its own BDTransaction, clears and refills the parameters of its
 * Comando before every query, and closes the connection when the queries finish. On any exception
 * it logs through Grava.LogDecorrencias and returns whatever result it had built so far.
 * DetalheDaMacroDoCliente does most of the work. It picks a lookup chain by tracking-company code
 * and falls back step by step: from the vehicle's account, to the customer's tax document, to a
 * shared entry, until a MacroCli row is found.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.SqlClient;

namespace ClasseBiblioteca
{
    public partial class Consulta
    {
        /// <summary>
        /// FUNÇÃO PARA CONSULTAR OS DETALHES DE UMA MACRO DO CLIENTE
        /// </summary>
        /// <param name="pcodigoEmpRastrea">Codigo da empresa de rastreamento</param>
        /// <param name="pcodigoRastredor">Rastreador</param>
        ///  <param name="pcodigoMonitoracao">monitoração que veio a macro</param>
        ///  <param name="pcodigoViagem">viagem que veio a macro</param>
        /// <param name="pnumeroMacro">Numero da macro</param>
        /// <param name="ptipoMensagen">Tipo da mensagem</param>
        /// <returns>detalheMacroCliente</returns>
        public static detalheMacroCli DetalheDaMacroDoCliente(int pcodigoEmpRastrea, string pcodigoRastredor, int pcodigoMonitoracao, int pcodigoViagem, string pnumeroMacro, string ptipoMensagen)
        {
            // retorno is returned even when nothing matches or an error occurs. Callers always get
            // an object whose fields keep the values it was created with unless a query fills
            // them.
            detalheMacroCli retorno = new detalheMacroCli();
            // Only read by the error-log text in the catch block.
            string numeroConta = String.Empty;
            // One BDTransaction serves every query in this method. Its Comando is reused, so each
            // query first clears the parameters left by the previous one.
            BDTransaction baseb = new BDTransaction();

            try
            {
                // If the connection cannot be opened, no query runs and retorno comes back
                // unfilled.
                if (baseb.AbreConexao())
                {
                    // The lookup chain is chosen by the company code alone. 17803, 696234, the
                    // pair 1093381 and 580314, and every other code each follow their own chain.
                    if (pcodigoEmpRastrea == 17803)
                    {
                        // In this branch pnumeroMacro is matched against nrSeqMacro, a sequence
                        // number. The real macro number is read from the row found, not taken from
                        // the caller.
                        baseb.Comando.Parameters.Clear();
                        baseb.Comando.Parameters.AddWithValue("@cdEmpRastrea", pcodigoEmpRastrea);
                        baseb.Comando.Parameters.AddWithValue("@nrSeqMacro", pnumeroMacro);

                        SqlDataReader dr = baseb.selectDataReader(
                            " select nrContaEmpRastr, nrMacro, dsMsgLayout\r\n" +
                            "                                        from MacroOmnilink(nolock)\r\n" +
                            "                                        where cdEmpRastrea = @cdEmpRastrea\r\n" +
                            "                                          and nrSeqMacro   = @nrSeqMacro ");
                        // With no sequence row the branch does nothing more, and the open reader
                        // is closed at the end of the branch.
                        if (dr.HasRows)
                        {
                            dr.Read();
                            // nrMacroChumbo is the macro number stored for the sequence. It feeds
                            // both MacroCli lookups below and is copied into numeroDaMacro.
                            String nrMacroChumbo = dr["nrMacro"].ToString();
                            String nrContaEmpRastr = dr["nrContaEmpRastr"].ToString();
                            // dsMsgLayout is copied out before the reader closes because it may
                            // override the mask chosen later.
                            String dsMsgLayout = dr["dsMsgLayout"].ToString();
                            // The reader must be closed before the next selectDataReader on the
                            // same connection. SqlClient rejects a second open reader on one
                            // connection unless multiple active result sets are enabled.
                            dr.Close();

                            baseb.Comando.Parameters.Clear();
                            baseb.Comando.Parameters.AddWithValue("@cdEmpRastrea", pcodigoEmpRastrea);
                            baseb.Comando.Parameters.AddWithValue("@nrContaEmpRastr", nrContaEmpRastr);
                            // First lookup: the customer macro registered under the account from
                            // the sequence row, with the macro type fixed to "R" instead of
                            // ptipoMensagen.
                            baseb.Comando.Parameters.AddWithValue("@flTipoMacro", "R");
                            baseb.Comando.Parameters.AddWithValue("@nrMacro", nrMacroChumbo);

                            dr = baseb.selectDataReader(
                              " select cdMacro, dsMacrocli,dsMascara, nrContaEmpRastr\r\n" +
                              "                                    from MacroCli(nolock)\r\n" +
                              "                                    where cdEmpRastrea     = @cdEmpRastrea\r\n" +
                              "                                      and nrContaEmpRastr  = @nrContaEmpRastr\r\n" +
                              "                                      and flTipoMacro      = @flTipoMacro\r\n" +
                              "                                      and nrMacro          = @nrMacro ");
                            // No macro under that account, so the search is retried through the
                            // customer of the trip given in pcodigoViagem.
                            if (!dr.HasRows)
                            {
                                dr.Close();

                                baseb.Comando.Parameters.Clear();
                                baseb.Comando.Parameters.AddWithValue("@cdEmpRastrea", pcodigoEmpRastrea);
                                baseb.Comando.Parameters.AddWithValue("@cdViag", pcodigoViagem);
                                baseb.Comando.Parameters.AddWithValue("@flTipoMacro", "R");
                                baseb.Comando.Parameters.AddWithValue("@nrMacro", nrMacroChumbo);                                

                                // v.cdViag is tested in the WHERE clause, so despite the left join
                                // only MacroCli rows whose customer matches that trip's customer
                                // are returned. With pcodigoViagem 0 or an unknown trip, nothing
                                // matches.
                                dr = baseb.selectDataReader(
                                    " select cdMacro,dsMacrocli,dsMascara, nrContaEmpRastr from MacroCli m (nolock)\r\n" +
                                    "                                          Left Join Viagem v (nolock) on (m.CdCli=v.CdCli)\r\n" +
                                    "                                          where m.cdEmpRastrea = @cdEmpRastrea\r\n" +
                                    "                                            and m.flTipoMacro  = @flTipoMacro\r\n" +
                                    "                                            and m.nrMacro      = @nrMacro\r\n" +
                                    "                                            and v.cdViag       = @cdViag ");
                            }                            

                            // dr is the reader of whichever of the two MacroCli queries ran last.
                            if (dr.HasRows)
                            {
                                dr.Read();

                                retorno.numeroGrupoDasMacros = dr["nrContaEmpRastr"].ToString();
                                // A null cdMacro converts to an empty string and becomes 0. Any
                                // other non-numeric text makes int.Parse throw, which lands in the
                                // catch with retorno only partly filled.
                                retorno.codigoMacroOpen = dr["cdMacro"].ToString() == "" ? 0 : int.Parse(dr["cdMacro"].ToString());
                                retorno.descricaoMacroCliente = dr["dsMacrocli"].ToString();
                                retorno.numeroDaMacro = nrMacroChumbo;
                                // A layout containing '|' wins over the MacroCli mask. For
                                // example, "A|B" is used as is, while "ABC" or an empty layout
                                // falls back to dsMascara.
                                if (dsMsgLayout.Contains('|')) retorno.descricaoMascara = dsMsgLayout;
                                else retorno.descricaoMascara = dr["dsMascara"].ToString();
                            }
                        }
                        // Closes the reader whichever path ended the branch, including when the
                        // sequence query found no row.
                        if (!dr.IsClosed) dr.Close();
                    }
                    else if (pcodigoEmpRastrea == 696234)
                    {
                        // Unlike the 17803 branch, this one takes pnumeroMacro as the macro number
                        // itself and filters by the caller's message type.
                        baseb.Comando.Parameters.Clear();
                        baseb.Comando.Parameters.AddWithValue("@cdEmpRastrea", pcodigoEmpRastrea);
                        baseb.Comando.Parameters.AddWithValue("@cdEnderRastr", pcodigoRastredor);
                        baseb.Comando.Parameters.AddWithValue("@nrMacro", pnumeroMacro);
                        baseb.Comando.Parameters.AddWithValue("@flTipoMacro", ptipoMensagen);

                        // Joins the vehicle that has this tracker with the macros of the vehicle's
                        // account for the same company. A macro is found only if the tracker is
                        // registered on a vehicle.
                        SqlDataReader dr = baseb.selectDataReader(
                            " select v.cdEnderRastr,v.nrPlaca,c.nrMacro,c.cdMacro,c.dsMascara,dsMacroCli,v.nrContaEmpRastr\r\n" +
                            "                                 from Veiculo v (nolock)\t\t\t\t\t\t\t\r\n" +
                            "                                 inner join MacroCli c (nolock) on c.nrContaEmpRastr = v.nrContaEmpRastr\t\r\n" +
                            "                                                and c.cdEmpRastrea = v.cdEmpRastrea\t\t\r\n" +
                            "                                 where v.cdEnderRastr\t\t\t= @cdEnderRastr\r\n" +
                            "                                      and c.nrMacro\t\t\t= @nrMacro\r\n" +
                            "                                       and c.flTipoMacro\t\t= @flTipoMacro\r\n" +
                            "                                      and v.cdEmpRastrea\t\t= @cdEmpRastrea\t\t\t\t\r\n" +
                            "                                      and c.cdEmpRastrea\t\t= @cdEmpRastrea\t");

                        // This branch has no fallback: without a match every field keeps its
                        // initial value.
                        if (dr.HasRows)
                        {
                            dr.Read();

                            // Same empty-to-0 rule as above. numeroDaMacro is not set on this
                            // path.
                            retorno.codigoMacroOpen = dr["cdMacro"].ToString() == "" ? 0 : int.Parse(dr["cdMacro"].ToString());
                            retorno.descricaoMacroCliente = dr["dsMacroCli"].ToString();
                            retorno.descricaoMascara = dr["dsMascara"].ToString();
                            retorno.numeroGrupoDasMacros = dr["nrContaEmpRastr"].ToString();
                        }
                        if (!dr.IsClosed) dr.Close();
                    }
                    else if (pcodigoEmpRastrea == 1093381 || pcodigoEmpRastrea == 580314)
                    {
                        // prepara as macros antigas. 
                        string idclientetecno = string.Empty;
                        // The tracker identifier selects the vehicle, whose account number drives
                        // the first macro search.
                        baseb.Comando.Parameters.Clear();
                        baseb.Comando.Parameters.AddWithValue("@cdEmpRastrea", pcodigoEmpRastrea);
                        baseb.Comando.Parameters.AddWithValue("@cdEndRastr", pcodigoRastredor);

                        SqlDataReader dr = baseb.selectDataReader(
                            " select nrContaEmpRastr from veiculo(nolock)\r\n" +
                            "                                          where cdEmpRastrea = @cdEmpRastrea\r\n" +
                            "                                          and cdEnderRastr = @cdEndRastr ");
                        // When the tracker has no vehicle row, no fallback runs and the reader is
                        // closed at the end of the branch.
                        if (dr.HasRows)
                        {
                            dr.Read();

                            string nrContaemprastres = dr["nrContaEmpRastr"].ToString();
                            dr.Close();

                            baseb.Comando.Parameters.Clear();
                            baseb.Comando.Parameters.AddWithValue("@cdEmpRastrea", pcodigoEmpRastrea);
                            baseb.Comando.Parameters.AddWithValue("@nrContaEmpRastr", nrContaemprastres);
                            baseb.Comando.Parameters.AddWithValue("@nrMacro", pnumeroMacro);
                            // Every search in this branch uses the receive type from
                            // Maskara.TiposMensagen; ptipoMensagen is ignored here.
                            baseb.Comando.Parameters.AddWithValue("@flTipoMacro", Maskara.TiposMensagen.Recebimento);

                            dr = baseb.selectDataReader(
                           " select nrContaEmpRastr,cdMacro,dsMascara,dsMacroCli from MacroCli (nolock)\t\r\n" +
                           "                                                                   where cdEmpRastrea\t\t= @cdEmpRastrea\t\t\r\n" +
                           "                                                                  \t   and nrContaEmpRastr\t= @nrContaEmpRastr\r\n" +
                           "                                                                  \t   and nrMacro\t\t    = @nrMacro\r\n" +
                           "                                                                       and flTipoMacro      = @flTipoMacro");

                            if (dr.HasRows)
                            {
                                dr.Read();
                                // codMacroOpen is parsed only to test it. codigoMacroOpen is
                                // assigned only for a positive code, so 0 or a negative code
                                // leaves the field unchanged.
                                int codMacroOpen = dr["cdMacro"].ToString() == "" ? 0 : int.Parse(dr["cdMacro"].ToString());
                                if (codMacroOpen > 0) // Caso a macro tenha o codigo!
                                {
                                    retorno.codigoMacroOpen = int.Parse(dr["cdMacro"].ToString());
                                }
                                retorno.descricaoMacroCliente = dr["dsMacroCli"].ToString();
                                retorno.descricaoMascara = dr["dsMascara"].ToString();
                                retorno.numeroGrupoDasMacros = dr["nrContaEmpRastr"].ToString();
                            }
                            else
                            {
                                // The account search failed. The customer's tax document is tried
                                // next as the account number.
                                dr.Close();
                                // Carrega o código do cliente
                                baseb.Comando.Parameters.Clear();
                                baseb.Comando.Parameters.AddWithValue("@CdMonit", pcodigoMonitoracao);
                                // Joins the monitoring to its customer and, through its trip if it
                                // has one, to the trip's customer. Both documents come back in one
                                // row.
                                dr = baseb.selectDataReader(
                                  " select c1.cdPfj, c1.nrCgcCpf as nrCgcCpf_m, c2.cdPfj, c2.nrCgcCpf as nrCgcCpf_v\t" +
                                  " from Monitoracao (nolock) m\t\t\t\t\t\t" +
                                  " inner join CadastroPfj  as c1 (nolock) on (m.cdCli = c1.cdPfj)\t" +
                                  " left join Viagem as v\t       on (m.cdViag = v.cdViag)\t\t" +
                                  " left join CadastroPfj\tas c2  on (v.cdCli  = c2.cdPfj)\t\t" +
                                  " where cdMonit\t\t=\t@CdMonit\t\t\t");

                                if (dr.HasRows)
                                {
                                    dr.Read();
                                    // The trip customer's document has priority. With a trip
                                    // document "X" and a monitoring document "Y", "X" is used; "Y"
                                    // is used only when the trip has no document or there is no
                                    // trip.
                                    if (dr["nrCgcCpf_v"].ToString() != "") idclientetecno = dr["nrCgcCpf_v"].ToString();
                                    else idclientetecno = dr["nrCgcCpf_m"].ToString();
                                }
                                // If the monitoring is not found, idclientetecno stays empty and
                                // the next search still runs with it.
                                dr.Close();

                                // Pesquisa por conta empresa proporio com cnpj
                                baseb.Comando.Parameters.Clear();
                                baseb.Comando.Parameters.AddWithValue("@cdEmpRastrea", pcodigoEmpRastrea);
                                baseb.Comando.Parameters.AddWithValue("@nrContaEmpRastr", idclientetecno);
                                baseb.Comando.Parameters.AddWithValue("@nrMacro", pnumeroMacro);
                                baseb.Comando.Parameters.AddWithValue("@flTipoMacro", Maskara.TiposMensagen.Recebimento);

                                // Same query as the first macro search, now keyed by the document
                                // instead of the vehicle account.
                                dr = baseb.selectDataReader(
                                  " select nrContaEmpRastr,cdMacro,dsMascara,dsMacroCli from MacroCli (nolock)\t\r\n" +
                                  "                                                                   where cdEmpRastrea\t\t= @cdEmpRastrea\t\t\r\n" +
                                  "                                                                  \t   and nrContaEmpRastr\t= @nrContaEmpRastr\r\n" +
                                  "                                                                  \t   and nrMacro\t\t    = @nrMacro\r\n" +
                                  "                                                                       and flTipoMacro      = @flTipoMacro");

                                // Without a match the branch ends with retorno unfilled. There is
                                // no shared-entry fallback here, unlike the last branch.
                                if (dr.HasRows)
                                {
                                    dr.Read();
                                    int codMacroOpen = dr["cdMacro"].ToString() == "" ? 0 : int.Parse(dr["cdMacro"].ToString());
                                    if (codMacroOpen > 0) // Caso a macro tenha o codigo!
                                    {
                                        retorno.codigoMacroOpen = int.Parse(dr["cdMacro"].ToString());
                                    }
                                    retorno.descricaoMacroCliente = dr["dsMacroCli"].ToString();
                                    retorno.descricaoMascara = dr["dsMascara"].ToString();
                                    retorno.numeroGrupoDasMacros = dr["nrContaEmpRastr"].ToString();
                                }
                            }
                        }
                        // Closes whichever reader was left open on any path of this branch.
                        if (!dr.IsClosed) dr.Close();
                    }
                    else
                    {
                        // Catch-all branch for every other company code. It tries the vehicle
                        // account first, then the customer document, then a macro registered with
                        // no account.
                        SqlDataReader dr = null;
                        string idclientetecno = string.Empty;

                        baseb.Comando.Parameters.Clear();
                        baseb.Comando.Parameters.AddWithValue("@cdEmpRastrea", pcodigoEmpRastrea);
                        baseb.Comando.Parameters.AddWithValue("@cdEnderRastr", pcodigoRastredor);
                        baseb.Comando.Parameters.AddWithValue("@nrMacro", pnumeroMacro);
                        // The first search uses the caller's message type; both fallbacks below
                        // use the receive type instead.
                        baseb.Comando.Parameters.AddWithValue("@flTipoMacro", ptipoMensagen);

                        dr = baseb.selectDataReader(

                        " select v.cdEnderRastr,v.nrPlaca,c.nrMacro,c.cdMacro,c.dsMascara,dsMacroCli,v.nrContaEmpRastr from Veiculo v (nolock)\t\t\t\t\t\t\t " +
                                                  "inner join MacroCli c (nolock) on c.nrContaEmpRastr = v.nrContaEmpRastr\t\t\t\t\t" +
                                                  "and c.cdEmpRastrea = v.cdEmpRastrea\t\t " +
                                                  "where v.cdEnderRastr\t\t\t=  @cdEnderRastr\t\t " +
                                                  " and c.nrMacro\t\t\t=  @nrMacro\t\t " +
                                                  "      and c.flTipoMacro\t\t=  @flTipoMacro\t\t\t " +
                                                  " and v.cdEmpRastrea\t\t= @cdEmpRastrea\t\t\t\t\t " +
                                                  " and c.cdEmpRastrea\t\t= @cdEmpRastrea\t\t\t\t");

                        // A match on the vehicle join fills retorno and skips every fallback.
                        if (dr.HasRows)
                        {
                            dr.Read();

                            retorno.codigoMacroOpen = dr["cdMacro"].ToString() == "" ? 0 : int.Parse(dr["cdMacro"].ToString());
                            retorno.descricaoMacroCliente = dr["dsMacroCli"].ToString();
                            retorno.descricaoMascara = dr["dsMascara"].ToString();
                            retorno.numeroGrupoDasMacros = dr["nrContaEmpRastr"].ToString();
                        }
                        else
                        {
                            // The vehicle-based search failed, so the monitoring's customer
                            // document is tried next.
                            dr.Close();
                            baseb.Comando.Parameters.Clear();
                            baseb.Comando.Parameters.AddWithValue("@CdMonit", pcodigoMonitoracao);
                            dr = baseb.selectDataReader(
                                   " select c1.cdPfj, c1.nrCgcCpf as nrCgcCpf_m, c2.cdPfj, c2.nrCgcCpf as nrCgcCpf_v\t" +
                                   " from Monitoracao (nolock) m\t\t\t\t\t\t" +
                                   " inner join CadastroPfj  as c1 (nolock) on (m.cdCli = c1.cdPfj)\t" +
                                   " left join Viagem as v\t       on (m.cdViag = v.cdViag)\t\t" +
                                   " left join CadastroPfj\tas c2  on (v.cdCli  = c2.cdPfj)\t\t" +
                                   " where cdMonit\t\t=\t@CdMonit\t\t\t");

                            if (dr.HasRows)
                            {
                                dr.Read();
                                // Trip customer first, monitoring customer otherwise, as in the
                                // previous branch.
                                if (dr["nrCgcCpf_v"].ToString() != "") idclientetecno = dr["nrCgcCpf_v"].ToString();
                                else idclientetecno = dr["nrCgcCpf_m"].ToString();
                            }
                            dr.Close();
                            // This search runs even when idclientetecno is still empty because the
                            // monitoring was not found.
                            baseb.Comando.Parameters.Clear();
                            baseb.Comando.Parameters.AddWithValue("@cdEmpRastrea", pcodigoEmpRastrea);
                            baseb.Comando.Parameters.AddWithValue("@nrContaEmpRastr", idclientetecno);
                            baseb.Comando.Parameters.AddWithValue("@nrMacro", pnumeroMacro);
                            baseb.Comando.Parameters.AddWithValue("@flTipoMacro", Maskara.TiposMensagen.Recebimento);

                            dr = baseb.selectDataReader(
                           " select nrContaEmpRastr,cdMacro,dsMascara,dsMacroCli from MacroCli (nolock)\t\r\n" +
                           "                                                                   where cdEmpRastrea\t\t= @cdEmpRastrea\t\t\r\n" +
                           "                                                                  \t   and nrContaEmpRastr\t= @nrContaEmpRastr\r\n" +
                           "                                                                  \t   and nrMacro\t\t    = @nrMacro\r\n" +
                           "                                                                       and flTipoMacro      = @flTipoMacro");
                            // A match under the document fills retorno and ends the chain.
                            if (dr.HasRows)
                            {
                                dr.Read();
                                int codMacroOpen = dr["cdMacro"].ToString() == "" ? 0 : int.Parse(dr["cdMacro"].ToString());
                                if (codMacroOpen > 0) // Caso a macro tenha o codigo!
                                {
                                    retorno.codigoMacroOpen = int.Parse(dr["cdMacro"].ToString());
                                }
                                retorno.descricaoMacroCliente = dr["dsMacroCli"].ToString();
                                retorno.descricaoMascara = dr["dsMascara"].ToString();
                                retorno.numeroGrupoDasMacros = dr["nrContaEmpRastr"].ToString();
                            }
                            else
                            {
                                // Last resort: a macro stored with a blank or null account, shared
                                // by every account of the company.
                                dr.Close();

                                baseb.Comando.Parameters.Clear();
                                baseb.Comando.Parameters.AddWithValue("@cdEmpRastrea", pcodigoEmpRastrea);
                                baseb.Comando.Parameters.AddWithValue("@nrMacro", pnumeroMacro);
                                baseb.Comando.Parameters.AddWithValue("@flTipoMacro", Maskara.TiposMensagen.Recebimento);
                                

                                // The account is compared with a single-space string or NULL. This
                                // query does not read dsMacroCli, so descricaoMacroCliente is left
                                // unset on this path.
                                dr = baseb.selectDataReader(
                                    " select nrContaEmpRastr,cdMacro,dsMascara from Macrocli (nolock)" +
                                    " where cdEmpRastrea\t= @cdEmpRastrea\t" +
                                    "   and " +
                                    " (nrContaEmpRastr\t= ' '\t" +
                                    "    or nrContaEmpRastr is null) " +
                                    "   and nrMacro\t  = @nrMacro" +
                                    "   and flTipoMacro = @flTipoMacro");
                                if (dr.HasRows)
                                {
                                    dr.Read();
                                    int codMacroOpen = dr["cdMacro"].ToString() == "" ? 0 : int.Parse(dr["cdMacro"].ToString());
                                    if (codMacroOpen > 0) // Caso a macro tenha o codigo!
                                    {
                                        retorno.codigoMacroOpen = int.Parse(dr["cdMacro"].ToString());
                                    }
                                    retorno.descricaoMascara = dr["dsMascara"].ToString();
                                    // numeroGrupoDasMacros receives the blank account of the
                                    // shared entry, or an empty string when the column is null.
                                    retorno.numeroGrupoDasMacros = dr["nrContaEmpRastr"].ToString();
                                }
                            }
                        }
                        // dr is always assigned by this point, because the vehicle query runs in
                        // this branch whenever the connection opened.
                        if (!dr.IsClosed) dr.Close();
                    }
                    // Reached only when every step succeeds. An exception skips it; the catch
                    // below closes the connection.
                    baseb.FechaConexao();
                }
            }
            catch (Exception e)
            {
                // Closes the connection here because an exception skips the FechaConexao call at
                // the end of the try block.
                baseb.FechaConexao();
                // The message includes the fields retorno held when the exception happened, which
                // shows how far the lookup chain got.
                Grava.LogDecorrencias(true, pcodigoEmpRastrea,
                    "Consulta detalhes da macro do cliente",
                    "Ao consultar: Detalhes: " + numeroConta + " - " + retorno.codigoMacroOpen + " - " + retorno.descricaoMacroCliente + " - " + retorno.descricaoMascara,
                    "Erro:" + e.Message, "Informar equipe Integração.");
            }
            // Returned in every case. Exceptions never reach the caller; they are only logged.
            return retorno;
        }
        /// <summary>
        /// Consulta para obter os detalhes da tabela de macroomnilink
        /// </summary>
        /// <param name="pcodigoEmpRastrea">Empresa de rastreamento</param>
        /// <param name="pnumeroSequencia">Número de sequencia da macro</param>
        /// <returns></returns>
        public static DataTable DetalheDaMacroOmnilink(int pcodigoEmpRastrea, string pnumeroSequencia)
        {
            // Starts as an empty table, so a failed connection or an exception returns a table
            // with no rows or columns rather than null.
            DataTable retorno = new DataTable();

            try
            {
                BDTransaction baseb = new BDTransaction();

                if (baseb.AbreConexao())
                {
                    // For company 37206 the sequence number alone selects the rows, with no
                    // company filter.
                    if (pcodigoEmpRastrea == 37206)
                    {
                        baseb.Comando.Parameters.Clear();
                        baseb.Comando.Parameters.AddWithValue("@nrSeqMacro", pnumeroSequencia);
                        // The whole result set is returned, so callers see every matching row, not
                        // only the first.
                        retorno = baseb.selectDataTable(
                            " Select nrMacro, dsMacro, dsMsgLayout from MacroOmnilink (nolock) where nrSeqMacro = @nrSeqMacro");
                    }
                    else
                    {
                        baseb.Comando.Parameters.Clear();
                        baseb.Comando.Parameters.AddWithValue("@cdEmpRastrea", pcodigoEmpRastrea);
                        baseb.Comando.Parameters.AddWithValue("@nrSeqMacro", pnumeroSequencia);
                        retorno = baseb.selectDataTable(
                            " Select nrMacro, dsMacro, dsMsgLayout from MacroOmnilink (nolock) where cdEmpRastrea =  @cdEmpRastrea and nrSeqMacro = @nrSeqMacro");
                    }
                    // Runs only when the connection opened and both queries finished without an
                    // exception.
                    baseb.FechaConexao();
                }
            }
            catch (Exception e)
            {
                Grava.LogDecorrencias(true, pcodigoEmpRastrea,
                    "Consulta detalhes da macro da Tabela MacroOmnilink",
                    "Ao consultar: Detalhes: " + pnumeroSequencia,
                    "Erro:" + e.Message, "Informar equipe Integração.");
            }
            return retorno;
        }
        /// <summary>
        /// Função para verificar se a macro existe cadastrada
        /// </summary>
        /// <param name="pnumeroSeqencia">numero da sequencia de macro</param>
        /// <returns></returns>
        public static bool TemCadastroNaTabelaMacroOmnilink(string pnumeroSeqencia)
        {
            // false is returned when the connection fails or an exception is logged, the same as
            // for a sequence that is not registered.
            bool retorno = false;
            try
            {
                BDTransaction baseb = new BDTransaction();

                if (baseb.AbreConexao())
                {
                    baseb.Comando.Parameters.Clear();
                    baseb.Comando.Parameters.AddWithValue("@numeroSeq", pnumeroSeqencia);
                    // The method returns whatever selectSQL returns. The selected nrSeqMacro value
                    // itself is never read.
                    retorno = baseb.selectSQL(
                        " Select nrSeqMacro from macroomnilink (nolock) \r\n" +
                        "                                                     where nrSeqMacro = @numeroSeq");
                    baseb.FechaConexao();
                }
            }
            catch (Exception e)
            {
                // The method has no company parameter, so the log takes its company code from
                // Funcao.RecuperaCodigoEmpresaRastreamento.
                Grava.LogDecorrencias(true, Funcao.RecuperaCodigoEmpresaRastreamento(""),
                    "Consulta cadastro de macros omnilink",
                    "Ao consultar: Detalhes: " + pnumeroSeqencia,
                    "Erro:" + e.Message, "Informar equipe Integração.");
            }
            return retorno;
        }

        /// <summary>
        /// Função para verificar se a monitoracão permite alerta de bateria baixa sem AE
        /// </summary>
        /// <param name="pcodigoMonitoracao">Código da monitoração</param>
        /// <returns></returns>
        public static bool PermiteAlertaPerdaDeBateriaSemAE(int pcodigoMonitoracao)
        {
            // Defaults to false, so an unknown monitoring, a failed connection or an error all
            // deny the alert.
            bool retorno = false;
            try
            {
                BDTransaction baseb = new BDTransaction();

                if (baseb.AbreConexao())
                {
                    baseb.Comando.Parameters.Clear();
                    baseb.Comando.Parameters.AddWithValue("@cdMonit", pcodigoMonitoracao);
                    // Reads the flag from the customer that owns the monitoring; only the first
                    // row is used.
                    SqlDataReader dr = baseb.selectDataReader(
                        " Select m.CdCli,c.flGeraAlertaPerdaBateriaSemAE    \r\n" +
                        "                                          from Monitoracao m   (nolock)                      \r\n" +
                        "                                          inner join cliente c (nolock) on c.CdCli = m.CdCli\r\n" +
                        "                                          where cdMonit    = @cdMonit");
                    if (dr.HasRows)
                    {
                        dr.Read();
                        // The flag is compared as text, so only a value whose string form is
                        // exactly "1" enables the alert. A null flag gives "" and leaves false.
                        if (dr["flGeraAlertaPerdaBateriaSemAE"].ToString() == "1") retorno = true;
                    }                   
                    baseb.FechaConexao();
                }
            }
            catch (Exception e)
            {
                Grava.LogDecorrencias(true, Funcao.RecuperaCodigoEmpresaRastreamento(""),
                    "Consulta Permissão para alerta de Bateria",
                    "Ao consultar: Detalhes:  Monitoração :" + pcodigoMonitoracao.ToString(),
                    "Erro:" + e.Message, "Informar equipe Integração.");
            }
            return retorno;
        }

        /// <summary>
        /// Retorna o sensores de um veículo
        /// </summary>
        /// <param name="pcodigoEmpRastrea">Código da empresa de rastreamento</param>
        /// <param name="pcodigoRastreador">produto que se deseja consultar os sensores</param>
        /// <returns>DataTable</returns>
        public static DataTable SensoresDoVeiculo(int pcodigoEmpRastrea, string pcodigoRastreador)
        {
            // null, not an empty table, comes back when the connection fails or an exception is
            // caught. Callers must check for it before using the result.
            DataTable retorno = null;
            try
            {
                BDTransaction baseb = new BDTransaction();

                if (baseb.AbreConexao())
                {
                    baseb.Comando.Parameters.Clear();
                    baseb.Comando.Parameters.AddWithValue("@cdEmpRastrea", pcodigoEmpRastrea);
                    baseb.Comando.Parameters.AddWithValue("@cdEnderRastr", pcodigoRastreador);
                    // One row per vehicle that matches company and tracker, carrying the four
                    // columns dsSensor1 to dsSensor4.
                    retorno = baseb.selectDataTable(
                        " Select dsSensor1,dsSensor2,dsSensor3,dsSensor4 From Veiculo (nolock) where cdEmpRastrea = @cdEmpRastrea and cdEnderRastr = @cdEnderRastr");
                }
                // Called whether or not AbreConexao succeeded, but skipped when the query throws.
                baseb.FechaConexao();
            }
            catch (Exception e)
            {
                Grava.LogDecorrencias(true, pcodigoEmpRastrea,
                    "Consulta sensor do veiculo",
                    "Ao Realizar consulta", "Erro: " + e.Message, "Informar equipe Integração.");
            }
            return retorno;
        }

        /// <summary>
        /// Busca detalhes do comando que foi enviado em uma resposta
        /// </summary>
        /// <param name="pcodigoEmpRastrea">Código da empresa de rastreamento</param>
        /// <param name="pidComandoVeiculo">ID do comando Veículo</param>
        /// <returns>listaComandoEnviado</returns>
        public static Maskara.ListaComandosEnviado DetalheDoComandoEnviado(int pcodigoEmpRastrea, int pidComandoVeiculo)
        {
            // When the command is not found, this new object is returned with its fields at their
            // defaults.
            Maskara.ListaComandosEnviado retorno = new Maskara.ListaComandosEnviado();
            try
            {
                BDTransaction baseb = new BDTransaction();

                if (baseb.AbreConexao())
                {
                    baseb.Comando.Parameters.Clear();
                    baseb.Comando.Parameters.AddWithValue("@CodEmpRastrea", pcodigoEmpRastrea);
                    baseb.Comando.Parameters.AddWithValue("@idComandoVeiculo", pidComandoVeiculo);
                    // Starts from Veiculo and joins the commands on tracker and company. The WHERE
                    // on c.cdCmdVeic and c.cdemprastrea keeps only rows where that command exists.
                    // The cr join also requires the vehicle's nrNivelSeg to equal nrNivelOBC, so
                    // cdCmdEmpRastr is empty when the command has no mapping for that security
                    // level.
                    SqlDataReader dr = baseb.selectDataReader(
                   "                      \r\n" +
                   "                         select c.cdVeic,c.cdMonit,c.cdViag,v.nrContaEmpRastr,c.cdendrastr,c.nrPlacaVeic,c.cdCmdVeic,\r\n" +
                   "                             c.cdComando,c.dsComando,cr.cdCmdEmpRastr,c.dsComandoBin,c.flTipoCmd,c.dtComando,c.dtEnvio,\r\n" +
                   "                             c.nrMacro,c.flSituacao,c.idExterno,c.idEnvio,\r\n" +
                   "                             c.cdEvtAcao,ea.flCondParado, vi.flsituacao as flSituacaoViag, ea.dtIncl as dtInclEvtAcao,\r\n" +
                   "                             cr.flExpirarAposMinutos,cr.vlExpirarAposMinutos,v.nrNivelSeg \r\n" +
                   "                           from Veiculo v (nolock)\t\t\t\t\t\t\t\t\r\n" +
                   "                           left join cmdveic c (nolock) on v.cdEnderRastr = c.cdEndRastr\t\t\t\t\r\n" +
                   "                                           AND v.cdEmpRastrea = c.CdEmpRastrea\t\t\t\r\n" +
                   "                           left join CMDEmpRastr cr (nolock) on (c.cdComando   = cr.cdComando\t\t\t\r\n" +
                   "                                                and v.nrNivelSeg   = cr.nrNivelOBC)\t\t\r\n" +
                   "                                                and c.CdEmpRastrea = cr.CdEmpRastrea\t\t\r\n" +
                   "                            left join EventoAcao ea (nolock) on  c.cdEvtAcao = ea.cdEvtAcao \r\n" +
                   "                            left join viagem vi (nolock) on c.cdviag = vi.cdviag \r\n" +
                   "                          where c.cdCmdVeic     = @idComandoVeiculo\r\n" +
                   "                            and c.cdemprastrea\t=  @CodEmpRastrea ");
                    // Only the first row is read. Several selected columns, such as the plate, the
                    // event action and the expiry settings, are not copied into retorno.
                    if (dr.HasRows)
                    {
                        dr.Read();
                        // Empty numeric columns map to 0 so that commands without a monitoring,
                        // trip, command code, send id or status still load.
                        retorno.codigoMonitoracao = dr["CdMonit"].ToString() == "" ? 0 : int.Parse(dr["CdMonit"].ToString());
                        retorno.codigoViagem = dr["cdViag"].ToString() == "" ? 0 : int.Parse(dr["cdViag"].ToString());
                        // The tracker comes from the command row, so it can be compared with the
                        // tracker that sent the response.
                        retorno.numeroRastreador = dr["cdendrastr"].ToString();
                        retorno.codigoComando = dr["cdComando"].ToString() == "" ? 0 : int.Parse(dr["cdComando"].ToString());
                        retorno.idEnvio = dr["idEnvio"].ToString() == "" ? 0 : int.Parse(dr["idEnvio"].ToString());
                        retorno.comandoNaTecnologia = dr["cdCmdEmpRastr"].ToString();
                        // flSituacao is parsed as an integer, so a non-numeric status throws and
                        // the command comes back only partly filled.
                        retorno.statusComando = dr["flSituacao"].ToString() == "" ? 0 : int.Parse(dr["flSituacao"].ToString());
                        retorno.descricaoComando = dr["dsComando"].ToString();
                        // A command not sent yet has no dtEnvio; its dataEnvio keeps the default.
                        retorno.dataEnvio = dr["dtEnvio"].ToString() == "" ? new DateTime() : Convert.ToDateTime(dr["dtEnvio"].ToString());
                    }
                    baseb.FechaConexao();
                }
            }
            catch (Exception e)
            {
                Grava.LogDecorrencias(true, Funcao.RecuperaCodigoEmpresaRastreamento(""),
                    "Consulta detalhe de comandos enviado",
                    "Ao consultar: codicoComandoVeiculo => " + pidComandoVeiculo,
                    "Erro:" + e.Message, "Informar equipe Integração.");
            }
            return retorno;
        }


        /// <summary>
        /// Retorna o id da regra de risco da Viagem
        /// </summary>
        /// <param name="pcodigoViagem">Código da Viagem</param>
        /// <returns>inteiro</returns>
        public static int RegraDeRiscoDaViagem(int pcodigoViagem)
        {
            // -1 means the trip was not found, the connection failed or an error occurred; 0 means
            // the trip has no risk rule.
            int retorno = -1;
            try
            {
                BDTransaction baseb = new BDTransaction();

                if (baseb.AbreConexao())
                {
                    baseb.Comando.Parameters.Clear();
                    baseb.Comando.Parameters.AddWithValue("cdViag", pcodigoViagem);
                    // For a trip row with cdgerriscocli 15 the result is 15, with a null column it
                    // is 0, and with no trip row it stays -1.
                    SqlDataReader dr = baseb.selectDataReader("SELECT cdgerriscocli from Viagem (Nolock) WHERE cdviag = @cdviag");
                    if (dr.HasRows)
                    {
                        dr.Read();
                        // A non-numeric value would throw and be logged, and the method would
                        // return the -1 it started with.
                        retorno = dr["cdgerriscocli"].ToString() == "" ? 0 : int.Parse(dr["cdgerriscocli"].ToString());
                    }
                    dr.Close();
                    baseb.FechaConexao();
                }
            }
            catch (Exception e)
            {
                Grava.LogDecorrencias(true, Funcao.RecuperaCodigoEmpresaRastreamento(""),
                    "Consulta regra de risco da Viagem",
                    "Ao consultar Viagem : " + pcodigoViagem.ToString(), "Erro:" + e.Message, "Informar equipe Integração.");
            }
            return retorno;
        }

        /// <summary>
        /// Retorna o id da operação da regra de risco do cliente
        /// </summary>
        /// <param name="pcodigoRegraDoCliente">Códiog da regra do cliente</param>
        /// <returns>inteiro</returns>
        public static int OperacaoDaRegraDeReisco(int pcodigoRegraDoCliente)
        {
            // Same convention as RegraDeRiscoDaViagem: -1 for no row or a failure, 0 when the
            // column is null.
            int retorno = -1;
            try
            {
                BDTransaction baseb = new BDTransaction();
                if (baseb.AbreConexao())
                {
                    baseb.Comando.Parameters.Clear();
                    baseb.Comando.Parameters.AddWithValue("cdGerRiscoCli", pcodigoRegraDoCliente);
                    // A positive result of RegraDeRiscoDaViagem can be passed here as the rule
                    // code to reach its tracking operation.
                    SqlDataReader dr = baseb.selectDataReader(
                        " Select cdgerriscocli, cdOpRastr FROM dbo.GerRiscoCli (nolock) where cdGerRiscoCli = @cdGerRiscoCli");

                    if (dr.HasRows)
                    {
                        dr.Read();
                        // For a rule row with cdOpRastr 7 the result is 7; a null column gives 0.
                        retorno = dr["cdOpRastr"].ToString() == "" ? 0 : int.Parse(dr["cdOpRastr"].ToString());
                    }
                    baseb.FechaConexao();
                }
            }
            catch (Exception e)
            {
                Grava.LogDecorrencias(true, Funcao.RecuperaCodigoEmpresaRastreamento(""),
                    "Consulta operação da regra de risco",
                    "Ao Realizar consulta Regra :" + pcodigoRegraDoCliente.ToString(), "Erro: " + e.Message, "Informar equipe Integração.");
            }
            return retorno;
        }

        /// <summary>
        /// Função para verificar se a monitoracão permite alerta de Parada não Programada
        /// </summary>
        /// <param name="pcodigoMonitoracao">Código da monitoração</param>
        /// <returns>Booleano</returns>
        public static bool PermiteAlertaDeParadaNaoProgamada(int pcodigoMonitoracao)
        {
            // Defaults to false, so an unknown monitoring or an error does not generate the alert.
            bool retorno = false;
            try
            {
                BDTransaction baseb = new BDTransaction();

                if (baseb.AbreConexao())
                {
                    baseb.Comando.Parameters.Clear();
                    baseb.Comando.Parameters.AddWithValue("cdMonit", pcodigoMonitoracao);
                    // The flag belongs to the customer that owns the monitoring, joined through
                    // cdcli.
                    SqlDataReader dr = baseb.selectDataReader(
                        " select flGeraParadaNProg from cliente (nolock) \r\n" +
                        "                                           inner join monitoracao (nolock) on (cliente.cdcli = monitoracao.cdcli)\r\n" +
                        "                                           where cdmonit = @cdMonit");
                    if (dr.HasRows)
                    {
                        dr.Read();
                        // A null flag becomes 0 and denies the alert. A non-numeric value throws,
                        // is logged, and also returns false.
                        int permiteGerarParadaNProg = dr["flGeraParadaNProg"].ToString() == "" ? 0 : int.Parse(dr["flGeraParadaNProg"].ToString());
                        // Only exactly 1 enables the alert; 0, 2 or any other number leaves it
                        // disabled.
                        if (permiteGerarParadaNProg == 1) retorno = true;
                    }
                    baseb.FechaConexao();
                }
            }
            catch (Exception e)
            {
                // As in the other methods without a company argument, the company code for the log
                // comes from Funcao.RecuperaCodigoEmpresaRastreamento.
                Grava.LogDecorrencias(true, Funcao.RecuperaCodigoEmpresaRastreamento(""),
                    "Consulta gereção de Alerta de Parada não Programada",
                    "Ao Realizar consulta Monitoracao :" + pcodigoMonitoracao.ToString(), "Erro: " + e.Message, "Informar equipe Integração.");
            }
            return retorno;
        }
    }
}
