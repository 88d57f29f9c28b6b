/*
 * Exercises the macro and layout functions of Grava, Consulta, Deleta and Funcao against the test
 * database. Each test writes its own rows through Banco.Executa and reads the results back with
 * Banco.Tabela. Small helpers insert MacroCli, Veiculo and Viagem rows. Cenario builds one shared
 * set of lookup rows for the theories and uses a static flag so it runs once. Each fact uses its
 * own company code so rows left by other tests do not change its counts, and the Banco collection
 * keeps these tests from running in parallel with the others in that collection.
 */
using System;
using System.Data;
using ClasseBiblioteca;
using Xunit;

namespace ClasseBiblioteca.Tests
{
    /// <summary>Macro catalogue, layouts and macro lookup. Keys 8000000-8999999; the
    /// provider codes with their own paths (17803, 37206, 696234, 1093381, 3164462) use such keys too.</summary>
    [Collection("Banco")]
    public class MacroTests
    {
        /// <summary>
        /// The account column decides the lookup level a row belongs to: a vehicle group, a
        /// CNPJ/CPF document, or null for a macro shared by the whole company. Cenario relies on
        /// this to build one row per level. The type defaults to "R" and the client to 0.
        /// </summary>
        static void MacroCli(int codigo, int empresa, string conta, int numero, int cdMacro, string descricao, string mascara, string tipo = "R", int cliente = 0)
            => Banco.Executa("INSERT INTO MacroCli (cdMacroCli, cdEmpRastrea, nrContaEmpRastr, nrMacro, cdMacro, dsMacroCli, dsMascara, flTipoMacro, CdCli) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8)",
                   codigo, empresa, conta, numero, cdMacro, descricao, mascara, tipo, cliente);

        /// <summary>
        /// The vehicle's account is its macro group, which the vehicle-level lookups read and the
        /// group-clearing tests blank out; cdEnderRastr is the tracker address that the lookups
        /// receive.
        /// </summary>
        static void Veiculo(int codigo, int empresa, string rastreador, string conta)
            => Banco.Executa("INSERT INTO Veiculo (cdVeic, cdEmpRastrea, cdEnderRastr, nrContaEmpRastr) VALUES (@p0, @p1, @p2, @p3)", codigo, empresa, rastreador, conta);

        /// <summary>
        /// A null end date together with flSituacao marks a trip as still open, which is what
        /// LimpaGruposDeMacrosViagensFinalizadas checks before clearing a vehicle's group.
        /// </summary>
        static void Viagem(int codigo, int cliente, int veiculo, int situacao, DateTime? fim)
            => Banco.Executa("INSERT INTO Viagem (cdViag, CdCli, cdVeic, flSituacao, dtFim) VALUES (@p0, @p1, @p2, @p3, @p4)", codigo, cliente, veiculo, situacao, fim);

        /// <summary>
        /// Static because xUnit builds a new class instance for each test, so an instance field
        /// would let Cenario insert the same fixed keys a second time.
        /// </summary>
        static bool criado;

        /// <summary>Rows of the lookups: company 8000005 has a macro 7 on the vehicle's account, on the
        /// monitoring client's CNPJ, on the trip client's CPF and a shared one (no account).</summary>
        static void Cenario()
        {
            // Once built, the rows stay for every later test in the run; inserting them again
            // would repeat the same keys.
            if (criado) return;
            // Documents found through BuscaCGCCPF: 8000051 has the CNPJ, 8000052 the CPF, and
            // 8000053 a document that no MacroCli row uses.
            Banco.Executa("INSERT INTO CadastroPFJ (CdPFJ, nrCGCCPF) VALUES (8000051, '12345678000199'), (8000052, '98765432100'), (8000053, '55555555000155')");
            // Trip 8000051 belongs to client 8000052, so a monitoring tied to this trip resolves
            // to the CPF 98765432100 instead of its own client's CNPJ.
            Viagem(8000051, 8000052, 0, 1, null);
            // These two trips use their own code as client code, so the event theory can pass one
            // number as both trip and client.
            Viagem(8000061, 8000061, 0, 1, null);
            Viagem(8000062, 8000062, 0, 1, null);
            // Monitoring 8000051 has no trip and leads to the CNPJ. Monitoring 8000052 points at
            // trip 8000051, so it leads to the CPF. Monitoring 8000053 leads to a document without
            // a macro and so falls back to the shared row.
            Banco.Executa("INSERT INTO Monitoracao (cdMonit, cdViag, CdCli) VALUES (8000051, NULL, 8000051), (8000052, 8000051, 8000051), (8000053, NULL, 8000053)");
            Veiculo(8000051, 8000005, "R8051", "8051");
            // Four macros numbered 7 for company 8000005, one per level, each with its own cdMacro
            // and mask so a theory can tell which level answered: 71 vehicle group, 72 CNPJ, 73
            // CPF, 74 shared.
            MacroCli(8000051, 8000005, "8051", 7, 71, "Veiculo", "MV");
            MacroCli(8000052, 8000005, "12345678000199", 7, 72, "Monitoracao", "MM");
            MacroCli(8000053, 8000005, "98765432100", 7, 73, "Viagem", "MT");
            MacroCli(8000054, 8000005, null, 7, 74, "Compartilhada", "MC");
            // 17803: MacroOmnilink sequence -> MacroCli by its account, else by the trip's client.
            Banco.Executa("INSERT INTO MacroOmnilink (nrSeqMacro, cdEmpRastrea, nrContaEmpRastr, nrMacro, dsMsgLayout) VALUES (8000171, 17803, '8171', 3, 'L1|L2'), (8000172, 17803, '8172', 4, 'sem barra')");
            // Reached through sequence 8000171's account 8171. Because that sequence's layout
            // 'L1|L2' contains '|', the theory expects it as the mask instead of M3.
            MacroCli(8000171, 17803, "8171", 3, 1701, "Omni", "M3");
            // Account 8173 differs from sequence 8000172's account 8172, so this row can only be
            // found through its client column, 8000052, which is the client of trip 8000051.
            MacroCli(8000172, 17803, "8173", 4, 1702, "Cliente", "M4", cliente: 8000052);
            // 696234: the vehicle's account only.
            Veiculo(8006961, 696234, "R8696", "8696");
            // Stored with type E and matched by the data row that asks for type E. The shared row
            // 6962 below is never returned for this company.
            MacroCli(8006961, 696234, "8696", 5, 6961, "Envio", "ME", "E");
            MacroCli(8006962, 696234, null, 6, 6962, "Compartilhada", "MC");
            // 1093381: the vehicle's account, then the client's document, received macros only.
            Veiculo(8001091, 1093381, "R8109", "8109");
            // Macro 8 on the vehicle group is found even when type E is asked; macro 9 on the CNPJ
            // is reached through monitoring 8000051.
            MacroCli(8001091, 1093381, "8109", 8, 1091, "Spot", "S8");
            MacroCli(8001092, 1093381, "12345678000199", 9, 1092, "Documento", "D9");
            // Events of macro 8061: one rule of client 8000061, one for every client.
            Banco.Executa("INSERT INTO EventoMacro (cdCli, cdMacro, cdEvento) VALUES (8000061, 8061, 601), (NULL, 8061, 602)");
            // Set only after every insert has run.
            criado = true;
        }

        [Fact]
        public void CadastraMacro_RecusaONumeroJaCadastrado()
        {
            // Macro numbers are unique per company and account; sequence numbers alone do not make
            // a macro new.
            Assert.True(Grava.CadastraMacro(8000001, "8101", "8000101", "12", "Inicio", "A|B", 2, "R"));
            Assert.True(Grava.CadastraMacro(8000001, "8101", "8000102", "13", "Fim", "C", 1, "R"));
            // Same company, account and macro number 12 as the first call, but a new sequence:
            // refused, and the count below shows no second row was written.
            Assert.False(Grava.CadastraMacro(8000001, "8101", "8000103", "12", "Repetida", "D", 1, "R"));
            Assert.Equal(1, Banco.Tabela("SELECT nrSeqMacro FROM MacroOmnilink WHERE cdEmpRastrea = 8000001 AND nrMacro = 12").Rows.Count);
        }

        [Fact]
        public void AtualizaMacro_SoASequenciaCadastrada()
        {
            Assert.True(Grava.CadastraMacro(8000011, "8111", "8000111", "12", "Inicio", "A|B", 2, "R"));
            // Updates the row found by sequence number; an unknown sequence makes no change and
            // returns false.
            Assert.True(Grava.AtualizaMacro(8000011, "8111", "8000111", "Inicio da viagem", "A|B|C", "R", 3));
            Assert.False(Grava.AtualizaMacro(8000011, "8111", "8999999", "Nenhuma", "", "R", 0));
            DataRow linha = Banco.Tabela("SELECT dsMacro, dsMsgLayout FROM MacroOmnilink WHERE nrSeqMacro = 8000111").Rows[0];
            Assert.Equal(("Inicio da viagem", "A|B|C"), (linha["dsMacro"], linha["dsMsgLayout"]));
        }

        [Fact]
        public void MacrosDeLayouts_PelaSequencia()
        {
            Assert.True(Grava.CadastraMacro(8000021, "8121", "8000121", "12", "Inicio", "A|B", 2, "R"));
            // Looks up by company, account, sequence and type; numeroMacro comes back as the text
            // "12" given at registration.
            Maskara.Macros macro = Consulta.MacrosDeLayouts(8000021, "8121", "8000121", "R");
            Assert.Equal(("8000121", "12", "Inicio"), (macro.numeroSequencia, macro.numeroMacro, macro.descricaoMacro));
            // A miss does not throw; it returns a Macros whose numeroSequencia is null.
            Assert.Null(Consulta.MacrosDeLayouts(8000021, "8121", "8999999", "R").numeroSequencia);
        }

        [Fact]
        public void DetalheDaMacroOmnilink_DaEmpresa()
        {
            Assert.True(Grava.CadastraMacro(8000031, "8131", "8000131", "12", "Inicio", "A|B", 2, "R"));
            // Filters by company as well as sequence, so the same sequence under 8000032 gives an
            // empty table.
            Assert.Equal("A|B", Consulta.DetalheDaMacroOmnilink(8000031, "8000131").Rows[0]["dsMsgLayout"]);
            Assert.Equal(0, Consulta.DetalheDaMacroOmnilink(8000032, "8000131").Rows.Count);
        }

        [Fact]
        public void TemCadastroNaTabelaMacroOmnilink_PelaSequencia()
        {
            Assert.True(Grava.CadastraMacro(8000041, "8141", "8000141", "12", "Inicio", "A|B", 2, "R"));
            // Only the sequence number is given, with no company or account.
            Assert.True(Consulta.TemCadastroNaTabelaMacroOmnilink("8000141"));
            Assert.False(Consulta.TemCadastroNaTabelaMacroOmnilink("8999999"));
        }

        [Fact]
        public void CadastraEAtualizaMacroPelasRegrasDaEmpresa()
        {
            // 37206: a sequence number it already has is a duplicate, one of another company is not;
            // values are trimmed and the update takes the macro number from the description's first
            // two characters, leaving the other company's row with that sequence number as it was.
            Assert.True(Grava.CadastraMacro(37206, null, "8000201", " 21 ", " Coleta ", " L ", 1, "R"));
            Assert.False(Grava.CadastraMacro(37206, null, "8000201", "21", "Coleta", "L", 1, "R"));
            // Another company stores sequence 8000202 first, which must not stop 37206 from using
            // the same number.
            Assert.True(Grava.CadastraMacro(8000002, "8201", "8000202", "22", "Outra", "L", 1, "R"));
            Assert.True(Grava.CadastraMacro(37206, null, "8000202", "22", "Outra", "L", 1, "R"));
            // A null account and null type are accepted for 37206. ' 8000201 ' is trimmed to find
            // the row, and the macro number becomes 25, taken from '25 Coleta'.
            Assert.True(Grava.AtualizaMacro(37206, null, " 8000201 ", "25 Coleta", "L2", null, 2));
            Assert.True(Grava.AtualizaMacro(37206, null, "8000202", "26 Nova", "L3", null, 1));
            DataRow linha = Consulta.DetalheDaMacroOmnilink(37206, "8000201").Rows[0];
            Assert.Equal(("25", "25 Coleta", "L2"), (linha["nrMacro"].ToString(), linha["dsMacro"], linha["dsMsgLayout"]));
            // The other company's row with sequence 8000202 keeps 'Outra', so the '26 Nova' update
            // changed only the 37206 row.
            Assert.Equal("Outra", Consulta.DetalheDaMacroOmnilink(8000002, "8000202").Rows[0]["dsMacro"]);

            // 17803: duplicates by account and sequence number, whatever the macro number.
            Assert.True(Grava.CadastraMacro(17803, "8301", "8000301", "5", "X", "L", 0, "R"));
            // Same account and sequence with macro 6: still a duplicate.
            Assert.False(Grava.CadastraMacro(17803, "8301", "8000301", "6", "Y", "L", 0, "R"));
            // Another account with the same sequence is accepted.
            Assert.True(Grava.CadastraMacro(17803, "8302", "8000301", "5", "X", "L", 0, "R"));
        }

        [Fact]
        public void CadastraRecuperaEDeletaMacrosDoCliente()
        {
            // Client macros are unique per company, account and macro number; account 8402 is a
            // separate set.
            Assert.True(Grava.CadastraMacroCli(8000003, "8401", "31", "Saida", "S|T", "R", 1));
            Assert.True(Grava.CadastraMacroCli(8000003, "8401", "32", "Parada", "P", "R", 1));
            Assert.False(Grava.CadastraMacroCli(8000003, "8401", "31", "Outra", "O", "R", 2));
            Assert.True(Grava.CadastraMacroCli(8000003, "8402", "33", "Pernoite", "N", "R", 1));
            // Gives the account-8401 macro 31 a known cdMacro, 131, to compare with what
            // RecuperaMacros returns.
            Banco.Executa("UPDATE MacroCli SET cdMacro = 131 WHERE cdEmpRastrea = 8000003 AND nrMacro = 31");
            // A shared row with no account, the same macro number 31 and cdMacro 300.
            // RecuperaMacroUnica returns this row, while RecuperaMacros returns the account's own
            // row.
            MacroCli(8000301, 8000003, null, 31, 300, "Geral", "G");

            Funcao.RecuperaMacro macro = Funcao.RecuperaMacros("8000003", "8401", "31", "R");
            Assert.Equal((131, "Saida", "S|T"), (macro.codigoMacroOpen, macro.descricaoMacroCliente, macro.descricaoMascara));
            // An unknown macro number yields codigoMacroOpen 0 instead of an exception.
            Assert.Equal(0, Funcao.RecuperaMacros("8000003", "8401", "39", "R").codigoMacroOpen);
            macro = Funcao.RecuperaMacroUnica("8000003", "8401", "31", "R");
            Assert.Equal((300, "Geral"), (macro.codigoMacroOpen, macro.descricaoMacroCliente));
            // Macro 32 exists only on account 8401 and has no shared row, so RecuperaMacroUnica
            // finds nothing.
            Assert.Equal(0, Funcao.RecuperaMacroUnica("8000003", "8401", "32", "R").codigoMacroOpen);

            // Omnilink sequences and a layout for the two accounts, so the deletes below have rows
            // to remove in every table.
            Banco.Executa("INSERT INTO MacroOmnilink (nrSeqMacro, cdEmpRastrea, nrContaEmpRastr, nrMacro) VALUES (8000401, 8000003, '8401', 31), (8000402, 8000003, '8402', 33)");
            Banco.Executa("INSERT INTO LayoutDeMacros (cdEmpRastrea, cdLayout) VALUES (8000003, 8402)");
            // A second delete of the same account finds nothing and returns false. The
            // null-account 'Geral' row is not touched by either delete, as the query below shows.
            Assert.True(Deleta.MacrosDoCliente(8000003, 8401));
            Assert.False(Deleta.MacrosDoCliente(8000003, 8401));
            Assert.True(Deleta.MacrosCadastradas(8000003, 8402, "R"));
            Assert.False(Deleta.MacrosCadastradas(8000003, 8402, "R"));
            Assert.Equal("Geral", Banco.Tabela("SELECT dsMacroCli FROM MacroCli WHERE cdEmpRastrea = 8000003").Rows[0][0]);
            Assert.Equal(0, Banco.Tabela("SELECT nrSeqMacro FROM MacroOmnilink WHERE cdEmpRastrea = 8000003").Rows.Count);
            Assert.Equal(0, Banco.Tabela("SELECT cdLayout FROM LayoutDeMacros WHERE cdEmpRastrea = 8000003").Rows.Count);
        }

        [Fact]
        public void GravaLayoutsDeMacro_UmaVezEAvisaPorEmail()
        {
            // A repeat of company and layout 8501 is refused, and only the accepted call writes an
            // EnvioEmail row with the layout text.
            Assert.True(Grava.GravaLayoutsDeMacro(8000004, 8501, "Layout 8000004 A", 1, "M"));
            Assert.True(Grava.GravaLayoutsDeMacro(8000004, 8502, "Layout 8000004 B", 2, "M"));
            Assert.False(Grava.GravaLayoutsDeMacro(8000004, 8501, "Layout 8000004 A", 1, "M"));
            DataTable emails = Banco.Tabela("SELECT dsDe, dsPara FROM EnvioEmail WHERE dsTexto LIKE @p0", "%Layout 8000004 A%");
            Assert.Equal(1, emails.Rows.Count);
            // Sender and recipient are not parameters of GravaLayoutsDeMacro; the test checks the
            // values it writes.
            Assert.Equal(("integracao@example.com", "desenvolvimento@empresa.example"), (emails.Rows[0]["dsDe"], emails.Rows[0]["dsPara"]));
        }

        [Fact]
        public void VerificaLayouts_OsPendentesAteAtualizar()
        {
            Assert.True(Grava.GravaLayoutsDeMacro(8000014, 8511, "Layout 8000014 A", 1, "M"));
            Assert.True(Grava.GravaLayoutsDeMacro(8000014, 8512, "Layout 8000014 B", 2, "M"));
            // Both new layouts start pending. Marking 8511 leaves only 8512 in the list, and
            // marking an unknown layout returns false.
            Assert.Equal(2, Consulta.VerificaLayouts(8000014).Rows.Count);
            Assert.True(Grava.AtualizaSituacaoLayout(8000014, 8511));
            Assert.False(Grava.AtualizaSituacaoLayout(8000014, 8599));
            DataTable pendentes = Consulta.VerificaLayouts(8000014);
            Assert.Equal((1, 8512, "M"), (pendentes.Rows.Count, pendentes.Rows[0]["cdLayout"], pendentes.Rows[0]["tpLayout"]));
        }

        [Fact]
        public void LayoutsCadastrado_DoTipo()
        {
            Assert.True(Grava.GravaLayoutsDeMacro(8000024, 8521, "Layout 8000024 A", 1, "M"));
            // The type is part of the match: the same layout asked as type X is not found.
            Assert.True(Consulta.LayoutsCadastrado(8000024, "M", 8521));
            Assert.False(Consulta.LayoutsCadastrado(8000024, "X", 8521));
        }

        [Fact]
        public void LayoutAcaoEmbarcada_UmaVez()
        {
            // A null type is stored as DBNull. The second call is refused even with a different
            // type, and the first row keeps its values.
            Assert.True(Grava.LayoutAcaoEmbarcada(8000004, 8503, "Acao", null));
            Assert.False(Grava.LayoutAcaoEmbarcada(8000004, 8503, "Acao", "T"));
            DataTable acao = Banco.Tabela("SELECT dsLayout, tpLayout FROM LayoutDeAcaoEmbarcada WHERE cdEmpRastrea = 8000004");
            Assert.Equal((1, "Acao", DBNull.Value), (acao.Rows.Count, acao.Rows[0]["dsLayout"], acao.Rows[0]["tpLayout"]));
        }

        [Fact]
        public void LayoutMacrosEmbarcado_OsVeiculosDoRastreador()
        {
            Veiculo(8000041, 8000004, "R8504", "8504");
            Veiculo(8000042, 8000004, "R8504", "8505");
            // Vehicles are chosen by company and tracker address, not by account: both share R8504
            // while having different accounts.
            DataTable veiculos = Consulta.LayoutMacrosEmbarcado(8000004, "R8504");
            Assert.Equal(2, veiculos.Rows.Count);
            Assert.Equal(0, Consulta.LayoutMacrosEmbarcado(8000004, "R8599").Rows.Count);
        }

        [Theory]
        [InlineData("R8051", 0, "7", 71, "Veiculo", "MV")]      // the vehicle's macro group
        [InlineData("R0000", 8000051, "7", 72, null, "MM")]     // the monitoring client's CNPJ
        [InlineData("R0000", 8000052, "7", 73, null, "MT")]     // the trip client's CPF wins
        [InlineData("R0000", 8000053, "7", 74, null, "MC")]     // the shared macros
        [InlineData("R8051", 8000051, "99", 0, null, null)]     // unknown macro number
        [InlineData("R0000", 0, "7", 74, null, "MC")]           // no monitoring: not the former lookup's client
        public void RecuperaMacroClienteProcuraVeiculoDocumentoECompartilhada(string rastreador, int monitoracao, string macro, int codigo, string descricao, string mascara)
        {
            Cenario();
            // Primes a lookup with monitoring 8000051 before the call under test. In the last data
            // row this client must not carry over into a call with monitoring 0, which falls to
            // the shared macro 74.
            Funcao.RecuperaMacroCliente(8000005, "R0000", 8000051, "7", "R");
            // The data rows show which level answers: the vehicle group through tracker R8051, the
            // trip client's CPF over the monitoring client's CNPJ, then the shared macro.
            // descricaoMacroCliente is filled only at vehicle level.
            Funcao.RecuperaMacro achada = Funcao.RecuperaMacroCliente(8000005, rastreador, monitoracao, macro, "R");
            Assert.Equal((codigo, descricao, mascara), (achada.codigoMacroOpen, achada.descricaoMacroCliente, achada.descricaoMascara));
        }

        [Theory]
        [InlineData(8000005, "R8051", 0, 0, "7", "R", 71, "Veiculo", "MV", "8051")]
        [InlineData(8000005, "R0000", 8000051, 0, "7", "R", 72, "Monitoracao", "MM", "12345678000199")]
        [InlineData(8000005, "R0000", 8000052, 0, "7", "R", 73, "Viagem", "MT", "98765432100")]
        [InlineData(8000005, "R0000", 8000053, 0, "7", "R", 74, null, "MC", "")]
        [InlineData(8000005, "R8051", 8000051, 0, "99", "R", 0, null, null, null)]
        [InlineData(17803, "", 0, 0, "8000171", "R", 1701, "Omni", "L1|L2", "8171")]        // layout with '|' is the mask
        [InlineData(17803, "", 0, 8000051, "8000172", "R", 1702, "Cliente", "M4", "8173")]  // the trip client's macro
        [InlineData(696234, "R8696", 0, 0, "5", "E", 6961, "Envio", "ME", "8696")]
        [InlineData(696234, "R8696", 0, 0, "6", "R", 0, null, null, null)]                  // no shared fallback
        [InlineData(1093381, "R8109", 0, 0, "8", "E", 1091, "Spot", "S8", "8109")]          // received macros only
        [InlineData(1093381, "R8109", 8000051, 0, "9", "R", 1092, "Documento", "D9", "12345678000199")]
        public void DetalheDaMacroDoClienteSegueOCaminhoDaEmpresa(int empresa, string rastreador, int monitoracao, int viagem, string macro, string tipo,
                                                                 int codigo, string descricao, string mascara, string grupo)
        {
            Cenario();
            // Besides the code and mask, this returns the description at document level and the
            // matched account as numeroGrupoDasMacros. The group is empty for the shared macro and
            // null when nothing matches. Companies 17803, 696234 and 1093381 follow their own
            // search paths.
            Consulta.detalheMacroCli achada = Consulta.DetalheDaMacroDoCliente(empresa, rastreador, monitoracao, viagem, macro, tipo);
            Assert.Equal((codigo, descricao, mascara, grupo), (achada.codigoMacroOpen, achada.descricaoMacroCliente, achada.descricaoMascara, achada.numeroGrupoDasMacros));
        }

        [Fact]
        public void BuscaCGCCPFPrefereOClienteDaViagem()
        {
            Cenario();
            // The result is left in the static Funcao.pCGCCPF, not returned. Monitoring 8000052
            // has trip 8000051, whose client's CPF is preferred; 8000051 has no trip and yields
            // its client's CNPJ.
            Funcao.BuscaCGCCPF(8000052);
            Assert.Equal("98765432100", Funcao.pCGCCPF);
            Funcao.BuscaCGCCPF(8000051);
            Assert.Equal("12345678000199", Funcao.pCGCCPF);
        }

        [Theory]
        [InlineData(8000061, 8061, 601)]  // the client's rule
        [InlineData(8000062, 8061, 602)]  // the rule for every client
        [InlineData(8000061, 8099, 0)]    // unknown macro
        [InlineData(0, 8061, 0)]          // no trip / no client
        public void EventosDaMacroPreferemARegraDoCliente(int viagemECliente, int macro, int evento)
        {
            Cenario();
            // EventosDeMacro and ExisteEventos return 0 on no match, while EventosDaMacro returns
            // -1. Client 8000061's own rule 601 beats the all-clients rule 602. With client 0, not
            // even the all-clients rule is returned.
            Assert.Equal(evento, Consulta.EventosDeMacro(viagemECliente, macro));
            Assert.Equal(evento, Consulta.ExisteEventos(viagemECliente, macro));
            Assert.Equal(evento == 0 ? -1 : evento, Consulta.EventosDaMacro(8000006, viagemECliente, viagemECliente, macro));
        }

        [Fact]
        public void MacrosDeMovimentoRecebidasDesdeAData()
        {
            DateTime agora = DateTime.Now;
            // Three messages dated one hour back: two for monitoring 8000071, with macros 6 and 9,
            // and one for 8000072, with macro 5.
            Banco.Executa("INSERT INTO Mensagens (cdMsg, cdMonit, cdMacro, dtCriacao) VALUES (8000071, 8000071, 6, @p0), (8000072, 8000071, 9, @p0), (8000073, 8000072, 5, @p0)", agora.AddHours(-1));
            Assert.Equal(3, Consulta.MacrosDeMovimentoRecebidas(8000007, 8000071, agora.AddHours(-2)));
            Assert.Equal(-1, Consulta.MacrosDeMovimentoRecebidas(8000007, 8000071, agora));
            Assert.Equal(-1, Consulta.MacrosDeMovimentoRecebidas(8000007, 8000072, agora.AddHours(-2)));
        }

        [Fact]
        public void LimpaGruposDeMacrosDosVeiculosSemViagemAberta()
        {
            DateTime agora = DateTime.Now;
            Veiculo(8000081, 8000008, "R8081", "8801");
            Veiculo(8000082, 8000008, "R8082", "8802");
            Veiculo(8000083, 8000008, "R8083", "8803");
            Viagem(8000081, 0, 8000081, 2, agora.AddHours(-1));   // ended: group cleared
            Viagem(8000082, 0, 8000082, 3, agora.AddHours(-1));   // ended, but another trip is open
            Viagem(8000083, 0, 8000082, 1, null);
            Viagem(8000084, 0, 8000083, 2, agora.AddDays(-3));    // ended before the date
            // The limit is passed as text in 'yyyy-MM-dd HH:mm' form, one day back, so a trip that
            // ended before it leaves its vehicle untouched.
            Assert.True(Funcao.LimpaGruposDeMacrosViagensFinalizadas(8000008, agora.AddDays(-1).ToString("yyyy-MM-dd HH:mm")));
            DataTable grupos = Banco.Tabela("SELECT nrContaEmpRastr FROM Veiculo WHERE cdEmpRastrea = 8000008 ORDER BY cdVeic");
            // A cleared group becomes an empty string, not NULL.
            Assert.Equal(("", "8802", "8803"), (grupos.Rows[0][0], grupos.Rows[1][0], grupos.Rows[2][0]));

            // The technology's job starts from its last request date and moves it on.
            Banco.Executa("INSERT INTO ParamEmpRastrea (CdEmpRastrea, DTULTPOS) VALUES (3164462, @p0)", agora.AddDays(-1));
            Veiculo(8000084, 3164462, "R8084", "8804");
            Viagem(8000085, 0, 8000084, 2, agora.AddHours(-1));
            // No start date is passed in; the vehicle's group ends up as an empty string, and erro
            // is an out string filled on failure.
            Assert.True(Funcao.LimparGrupoMacroVeiculosTecnologia(3164462, "POSICAO", out string erro));
            Assert.Equal("", Banco.Tabela("SELECT nrContaEmpRastr FROM Veiculo WHERE cdVeic = 8000084").Rows[0][0]);
            Assert.True((DateTime)Banco.Tabela("SELECT DTULTPOS FROM ParamEmpRastrea WHERE CdEmpRastrea = 3164462").Rows[0][0] > agora.AddMinutes(-1));
            // Company 8000008 has no ParamEmpRastrea row, so there is no start date, the call
            // returns false and the reason comes back in erro.
            Assert.False(Funcao.LimparGrupoMacroVeiculosTecnologia(8000008, "POSICAO", out erro));
            Assert.Equal("Última requisição não encontrada!", erro);
        }
    }
}
