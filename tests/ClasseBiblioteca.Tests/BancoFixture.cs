/*
 * Shared xUnit fixture for the "Banco" collection. It launches the SqlServer.dll built in the
 * solution, initialised from db/schema.sql and listening on the port taken from
 * elvilorConnectionString. It blocks until that process reports it is listening, then seeds the
 * ParamEmpRastrea row that the library's error logging looks up. Every test class marked
 * [Collection("Banco")] shares this one instance, and those classes are not run in parallel with
 * each other. Dispose clears the SqlClient pools before killing the process, so pooled connections
 * do not outlive the server.
 */
using System;
using System.Configuration;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using Xunit;

namespace ClasseBiblioteca.Tests
{
    /// <summary>
    /// Binds the name "Banco" to one shared BancoFixture; the class has no members of its own.
    /// </summary>
    [CollectionDefinition("Banco")]
    public class BancoCollection : ICollectionFixture<BancoFixture> { }

    /// <summary>Starts the SQL Server stand-in (stubs/SqlServer) with db/schema.sql on the port of
    /// elvilorConnectionString, and stops it when the tests are done.</summary>
    public class BancoFixture : IDisposable
    {
        /// <summary>Tracking company of the test program: its paramemprastrea row names the test
        /// exe, as Funcao.RecuperaCodigoEmpresaRastreamento looks it up, so the library's error log
        /// is written under this code.</summary>
        public const int CodigoEmpRastrea = 900100;

        /// <summary>Port of elvilorConnectionString, where the stand-in listens.</summary>
        public static readonly int Porta =
            int.Parse(new SqlConnectionStringBuilder(ConfigurationManager.ConnectionStrings["elvilorConnectionString"].ConnectionString).DataSource.Split(',')[1]);

        /// <summary>
        /// Server process started by the constructor and killed and disposed by Dispose.
        /// </summary>
        readonly Process servidor;

        public BancoFixture()
        {
            // Walks up from the folder of the test assembly until it finds ClasseBiblioteca.sln;
            // if it reaches the file-system root first, the run fails and the message names the
            // starting folder.
            string pasta = Path.GetDirectoryName(typeof(BancoFixture).Assembly.Location);
            string raiz = pasta;
            while (raiz != null && !File.Exists(Path.Combine(raiz, "ClasseBiblioteca.sln"))) raiz = Path.GetDirectoryName(raiz);
            if (raiz == null) throw new InvalidOperationException("ClasseBiblioteca.sln not found above " + pasta);

            // Picks the server build that matches this test build. A path containing a Release
            // folder selects Release and any other path selects Debug, so the server must have
            // been built in the same configuration.
            string configuracao = pasta.Contains(Path.DirectorySeparatorChar + "Release" + Path.DirectorySeparatorChar) ? "Release" : "Debug";
            string dll = Path.Combine(raiz, "stubs", "SqlServer", "bin", configuracao, "net10.0", "SqlServer.dll");
            // DOTNET_HOST_PATH, when set, names the dotnet host running the tests; otherwise
            // "dotnet" is taken from PATH. The --parent argument passes the id of this process to
            // the server.
            var inicio = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet",
                "\"" + dll + "\" --port " + Porta + " --init \"" + Path.Combine(raiz, "db", "schema.sql") + "\" --parent " + Process.GetCurrentProcess().Id)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            var erros = new StringBuilder();
            var pronto = new ManualResetEventSlim();
            servidor = new Process { StartInfo = inicio };
            // Readiness is signalled by a stdout line starting with "listening on". Stderr is
            // collected under a lock because the handlers run on pool threads and the throw below
            // reads the same builder.
            servidor.OutputDataReceived += (s, e) => { if (e.Data != null && e.Data.StartsWith("listening on")) pronto.Set(); };
            servidor.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (erros) erros.AppendLine(e.Data); };
            servidor.Start();
            // Both redirected streams are read asynchronously. Left unread, a full pipe buffer
            // could stall the server before it prints its ready line.
            servidor.BeginOutputReadLine();
            servidor.BeginErrorReadLine();

            var limite = Stopwatch.StartNew();
            // Polls every 200 ms and keeps waiting while the process is alive and less than 60 s
            // have passed. If the process exited, WaitForExit() drains the remaining output and
            // makes ExitCode readable; on timeout the process is killed. Both cases throw with the
            // collected stderr.
            while (!pronto.Wait(200))
            {
                bool terminou = servidor.HasExited;
                if (!terminou && limite.Elapsed < TimeSpan.FromSeconds(60)) continue;
                if (terminou) servidor.WaitForExit(); else servidor.Kill();
                lock (erros)
                    throw new InvalidOperationException("The SQL Server stand-in (" + dll + ") did not start listening on port " + Porta
                        + (terminou ? " (exit code " + servidor.ExitCode + ")" : " within 60 s") + ":\n" + erros);
            }

            // Seeds the tracking-company row with plain SqlClient rather than the library.
            // dsExecutavel holds only the file name of the entry assembly's CodeBase, which is
            // what the library matches against the running executable.
            using (var conexao = new SqlConnection(ConfigurationManager.ConnectionStrings["elvilorConnectionString"].ConnectionString))
            using (var comando = new SqlCommand("INSERT INTO ParamEmpRastrea (CdEmpRastrea, dsExecutavel) VALUES (@cdEmpRastrea, @dsExecutavel)", conexao))
            {
                comando.Parameters.AddWithValue("@cdEmpRastrea", CodigoEmpRastrea);
                comando.Parameters.AddWithValue("@dsExecutavel", Path.GetFileName(Assembly.GetEntryAssembly().GetName().CodeBase));
                conexao.Open();
                comando.ExecuteNonQuery();
            }
        }

        public void Dispose()
        {
            // Pools are cleared first so idle pooled connections are closed while the server is
            // still up.
            SqlConnection.ClearAllPools();
            // Kill throws InvalidOperationException if the process exits between the HasExited
            // check and the call; that case is ignored so Dispose still reaches servidor.Dispose.
            try { if (!servidor.HasExited) servidor.Kill(); servidor.WaitForExit(5000); }
            catch (InvalidOperationException) { }
            servidor.Dispose();
        }
    }
}
