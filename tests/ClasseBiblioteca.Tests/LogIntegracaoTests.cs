/*
 * Checks the integration log, the lookup of the tracking company code from the running exe, the
 * named ID counters and the connected catalog name against the shared database. Log tests write
 * through Grava or GravaLog and read back with Consulta.ConsultaLogIntegracao, which returns a
 * company's newest ten rows, newest first. Two tests run library code in a new application domain,
 * one with an unreachable connection and one with a generated exe as the entry assembly.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Threading;
using ClasseBiblioteca;
using Xunit;

namespace ClasseBiblioteca.Tests
{
    /// <summary>The error log, the tracking company of the running program, the named counters and
    /// the database name. Company codes 9400xx belong to this file.</summary>
    [Collection("Banco")]
    public class LogIntegracaoTests
    {
        [Fact]
        public void LogDecorrenciasGravaEConsultaDevolveOsDezMaisNovos()
        {
            // Eleven rows 20 ms apart each get a distinct time, so the newest-first order is
            // fixed.
            for (int i = 1; i <= 11; i++)
            {
                Grava.LogDecorrencias(true, 940001, "Rotina " + i, "Regra", "Excecao " + i, "Acao");
                Thread.Sleep(20);
            }
            // A false first argument writes nothing.
            Grava.LogDecorrencias(false, 940001, "Nao gravada", "Regra", "Excecao", "Acao");

            var logs = Consulta.ConsultaLogIntegracao(940001);

            // Only the newest ten come back, "Rotina 11" down to "Rotina 2".
            Assert.Equal(Enumerable.Range(2, 10).Reverse().Select(i => "Rotina " + i), logs.Select(l => l.dsRotina));
            Assert.Equal("Excecao 11", logs[0].dsExcecao);
            // dsProcesso holds the name of the running exe.
            Assert.Equal("ClasseBiblioteca.Tests.exe", logs[0].dsProcesso);
        }

        /// <summary>A hosted process has no entry assembly, as an application domain that runs no
        /// exe: the log is written there too, with no process name. With the database out of reach
        /// the log is not written and the call ends.</summary>
        [Fact]
        public void LogDecorrenciasEmProcessoHospedadoOuSemBanco()
        {
            string config = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
            string semBanco = Path.Combine(Path.GetTempPath(), "semBanco940.config");
            // The copy points the connection at port 1 with a one-second timeout, so opening it
            // fails fast.
            File.WriteAllText(semBanco, File.ReadAllText(config).Replace("127.0.0.1," + BancoFixture.Porta, "127.0.0.1,1").Replace("Connect Timeout=60", "Connect Timeout=1"));
            // Each pass runs one static method in a fresh domain with its own config, then unloads
            // the domain in the finally even if the call throws.
            foreach (var (arquivo, gravaLog) in new (string, CrossAppDomainDelegate)[] { (config, GravaLogHospedado), (semBanco, GravaLogSemBanco) })
            {
                var dominio = AppDomain.CreateDomain("Hospedado", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = arquivo });
                try { dominio.DoCallBack(gravaLog); }
                finally { AppDomain.Unload(dominio); }
            }
            File.Delete(semBanco);

            // Only the pass with a reachable database left a row, with an empty process name;
            // 940004 has none, and DoCallBack returning shows the failure stayed inside the call.
            var log = Assert.Single(Consulta.ConsultaLogIntegracao(940003));
            Assert.Equal("Hospedado", log.dsRotina);
            Assert.Equal("", log.dsProcesso);
            Assert.Empty(Consulta.ConsultaLogIntegracao(940004));
        }

        /// <summary>
        /// Static, so the delegate carries no test instance into the other domain.
        /// </summary>
        static void GravaLogHospedado() => Grava.LogDecorrencias(true, 940003, "Hospedado", "Regra", "Excecao", "Acao");

        static void GravaLogSemBanco() => Grava.LogDecorrencias(true, 940004, "Sem banco", "Regra", "Excecao", "Acao");

        [Fact]
        public void GravaLogOcorrenciaGravaPeloNomeDosParametros()
        {
            // GravaLog writes to the same table and also skips the false call; here dsProcesso
            // comes back empty.
            GravaLog.GravaLogOcorrencia(true, 940002, "Ocorrencia", "Regra", "Excecao", "Acao");
            GravaLog.GravaLogOcorrencia(false, 940002, "Nao gravada", "Regra", "Excecao", "Acao");

            var log = Assert.Single(Consulta.ConsultaLogIntegracao(940002));
            Assert.Equal("Ocorrencia", log.dsRotina);
            Assert.Equal("Excecao", log.dsExcecao);
            Assert.Equal("", log.dsProcesso);
        }

        [Fact]
        public void RecuperaCodigoEmpresaRastreamentoPeloExecutavel()
        {
            Assert.Equal(BancoFixture.CodigoEmpRastrea, Funcao.RecuperaCodigoEmpresaRastreamento());
            // An exe name with no ParamEmpRastrea row gives 0.
            Assert.Equal(0, Funcao.RecuperaCodigoEmpresaRastreamento("Nao_Cadastrado_940.exe"));
        }

        [Fact]
        public void RecuperaCodigoEmpresaRastreamentoDeExecutavelSascar()
        {
            // A program whose exe name holds "Sascar" is looked up as Kernel_Sascar.exe: an exe
            // named Teste_Sascar_940.exe, run in its own application domain, calls the library.
            string pasta = Path.Combine(Path.GetTempPath(), "sascar940");
            Directory.CreateDirectory(pasta);
            var assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("Teste_Sascar_940"), AssemblyBuilderAccess.Save, pasta);
            var tipo = assembly.DefineDynamicModule("Teste_Sascar_940.exe", "Teste_Sascar_940.exe").DefineType("Programa", TypeAttributes.Public);
            var main = tipo.DefineMethod("Main", MethodAttributes.Public | MethodAttributes.Static, typeof(void), Type.EmptyTypes);
            var il = main.GetILGenerator();
            // The generated Main calls RecuperaCodigoEmpresaRastreamento and stores the boxed
            // result as domain data "codigo", which the test reads after ExecuteAssembly.
            il.Emit(OpCodes.Call, typeof(AppDomain).GetProperty("CurrentDomain").GetGetMethod());
            il.Emit(OpCodes.Ldstr, "codigo");
            // The parameter left out in the plain C# call above is pushed here as an explicit
            // empty string.
            il.Emit(OpCodes.Ldstr, "");
            il.Emit(OpCodes.Call, typeof(Funcao).GetMethod("RecuperaCodigoEmpresaRastreamento"));
            il.Emit(OpCodes.Box, typeof(int));
            il.Emit(OpCodes.Callvirt, typeof(AppDomain).GetMethod("SetData", new[] { typeof(string), typeof(object) }));
            il.Emit(OpCodes.Ret);
            tipo.CreateType();
            assembly.SetEntryPoint(main);
            assembly.Save("Teste_Sascar_940.exe");
            // This kernel exe row for company 164048 is what the lookup must find; the finally
            // deletes it with the temp folder.
            Assert.True(Banco.Executa("INSERT INTO ParamEmpRastrea (CdEmpRastrea, dsExecutavel) VALUES (164048, 'Kernel_Sascar.exe')"));
            var dominio = AppDomain.CreateDomain("Sascar", null, new AppDomainSetup
            {
                ApplicationBase = AppDomain.CurrentDomain.BaseDirectory,
                ConfigurationFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile
            });
            try
            {
                // ExecuteAssembly makes the generated exe the entry assembly of that domain, so
                // the name lookup starts from it.
                dominio.ExecuteAssembly(Path.Combine(pasta, "Teste_Sascar_940.exe"));
                Assert.Equal(164048, dominio.GetData("codigo"));
            }
            finally
            {
                AppDomain.Unload(dominio);
                Directory.Delete(pasta, true);
                Banco.Executa("DELETE ParamEmpRastrea WHERE dsExecutavel = 'Kernel_Sascar.exe'");
            }
        }

        [Fact]
        public void BuscaIdDevolveOProximoValorDoContador()
        {
            // A counter name not used before starts at 1, and each call adds one.
            int primeiro = Funcao.BuscaID("cdTeste940");

            Assert.Equal(1, primeiro);
            Assert.Equal(2, Funcao.BuscaID("cdTeste940"));
        }

        [Fact]
        public void BuscaIdMensagemUsaOContadorCdMsg()
        {
            int mensagem = Funcao.ExecutaSP.BuscaIDMensagem();

            Assert.True(mensagem > 0);
            // BuscaIDMensagem draws from the same cdMsg counter, so mixed calls return consecutive
            // values.
            Assert.Equal(mensagem + 1, Funcao.BuscaID("cdMsg"));
            Assert.Equal(mensagem + 2, Funcao.ExecutaSP.BuscaIDMensagem());
        }

        [Fact]
        public void BaseDadosDevolveOCatalogoConectado()
        {
            // The result is the catalog named in the test connection string.
            Assert.Equal("elvilor", Consulta.BaseDados());
        }

        [Fact]
        public void ErroCapturadoViraLogEOTrabalhoDevolveOPadrao()
        {
            // The join names a table that does not exist; the SQL error is caught, false is
            // returned, and the error is logged under the fixture's company code with routine
            // "selectDataReader".
            bool existe = Consulta.ExisteCadrastroPFJComJoin("12345678000190", "TabelaInexistente940", "cdPFJ");

            Assert.False(existe);
            var log = Assert.Single(Consulta.ConsultaLogIntegracao(BancoFixture.CodigoEmpRastrea),
                l => l.dsExcecao.Contains("Invalid object name 'TabelaInexistente940'"));
            Assert.Equal("selectDataReader", log.dsRotina);
        }
    }
}
