/*
 * Checks the file, log, HTTP and update helpers in Funcao, Grava, GravaLog and Deleta, each fact
 * working in a temporary folder made by the constructor and deleted, with its contents, by
 * Dispose. xUnit builds a new instance for each fact, so every fact gets its own folder. The
 * update fact also writes to the working directory and to a folder at the root, and removes both
 * in its finally block.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using ClasseBiblioteca;
using Xunit;

namespace ClasseBiblioteca.Tests
{
    public class ArquivoTests : IDisposable
    {
        /// <summary>
        /// The "N" format gives 32 hex digits without dashes, so each instance gets a distinct
        /// folder name.
        /// </summary>
        private readonly string _pasta = Path.Combine(Path.GetTempPath(), "ArquivoTests_" + Guid.NewGuid().ToString("N"));

        public ArquivoTests() { Directory.CreateDirectory(_pasta); }

        public void Dispose() { Directory.Delete(_pasta, true); }

        [Fact]
        public void MsgGravaNoLog()
        {
            // _caminhoLog and _gravaLog are reached through the type, so they are static and stay
            // set after the test; _gravaLog is turned back off in finally.
            Funcao._caminhoLog = Path.Combine(_pasta, "kernel.log");
            Funcao._gravaLog = true;
            try
            {
                // Msg returns the line it writes: the text after " - ", ending with CRLF.
                Assert.EndsWith(" - recebido\r\n", Funcao.Msg("recebido"));
            }
            finally
            {
                Funcao._gravaLog = false;
            }
            Assert.EndsWith(" - recebido\r\n", File.ReadAllText(Funcao._caminhoLog));
            // Log writes to the same path even with _gravaLog off, and its line ends the file.
            Funcao.Log("direto");
            Assert.EndsWith(" - direto\r\n", File.ReadAllText(Funcao._caminhoLog));
        }

        [Fact]
        public void AtualizaERecuperaSequencia()
        {
            string arquivo = Path.Combine(_pasta, "seq.txt");
            File.WriteAllLines(arquivo, new[] { "ultimoSeqReq=10", "ultimoSeqPos=20", "ultimoSeqMsg=30" });
            // Index 1 selects the second key, ultimoSeqPos: 20 becomes 21, and the other two keep
            // their values.
            Assert.True(Funcao.AtualizaUltimaSequencia(arquivo, "21", 1));
            Funcao.RecupUltimoSeq seq = Funcao.RecuperaSequencia(arquivo);
            Assert.Equal("10", seq.ultimoSeqReq);
            Assert.Equal("21", seq.ultimoSeqPos);
            Assert.Equal("30", seq.ultimoSeqMsg);
        }

        [Fact]
        public void LogsDeXmlEBackup()
        {
            // Daily log files are named prefix + "_" + yyyyMMdd + ".log".
            string dia = DateTime.Now.ToString("yyyyMMdd");
            GravaLog.GravarLogXML("Srv", "<a/>", _pasta);
            Grava.LogDeXML("Kernel", "<b/>", _pasta);
            Grava.BackupXML(Path.Combine(_pasta, "backup.xml"), "<c/>");
            Assert.Contains("<a/>", File.ReadAllText(Path.Combine(_pasta, "Srv_" + dia + ".log")));
            Assert.Contains("<b/>", File.ReadAllText(Path.Combine(_pasta, "Kernel_" + dia + ".log")));
            // BackupXML writes the text followed by a line break.
            Assert.Equal("<c/>" + Environment.NewLine, File.ReadAllText(Path.Combine(_pasta, "backup.xml")));
        }

        [Theory]
        [InlineData("HORAS", 26 * 60 + 30, 25)]
        public void DeletaLogsApagaOsVelhosEGuardaOsNovos(string unidade, int idadeEmMinutos, int limite)
        {
            string velho = Path.Combine(_pasta, "velho.log"), novo = Path.Combine(_pasta, "novo.log");
            File.WriteAllText(velho, "x");
            File.WriteAllText(novo, "x");
            // Both creation and write times are aged, so the test holds whichever of them
            // Deleta.Logs compares.
            File.SetCreationTime(velho, DateTime.Now.AddMinutes(-idadeEmMinutos));
            File.SetLastWriteTime(velho, DateTime.Now.AddMinutes(-idadeEmMinutos));
            // The folder is passed with a trailing separator.
            Assert.True(Deleta.Logs(_pasta + Path.DirectorySeparatorChar, unidade, limite));
            Assert.False(File.Exists(velho));
            Assert.True(File.Exists(novo));
        }

        [Fact]
        public void PostXmlEnviaAoServidor()
        {
            // Port 0 lets the system choose a free port; the listener is stopped at once and that
            // port is reused for the HttpListener.
            TcpListener porta = new TcpListener(IPAddress.Loopback, 0);
            porta.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)porta.LocalEndpoint).Port + "/";
            porta.Stop();
            using (HttpListener servidor = new HttpListener())
            {
                servidor.Prefixes.Add(url);
                servidor.Start();
                // GetContext blocks until a request arrives, so the server side runs on another
                // task while PostXml sends.
                Task<string> recebido = Task.Run(() =>
                {
                    HttpListenerContext contexto = servidor.GetContext();
                    string corpo = contexto.Request.HttpMethod + " " + contexto.Request.ContentType + " " + new StreamReader(contexto.Request.InputStream).ReadToEnd();
                    contexto.Response.Close();
                    return corpo;
                });
                // Cleared first so the "OK" asserted below comes from this post.
                Funcao.pRespostaPost = null;
                Funcao.PostXml(url + "posicoes", "<posicao placa=\"ABC1234\"/>");
                Assert.Equal("POST text/xml <posicao placa=\"ABC1234\"/>", recebido.Result);
                Assert.Equal("OK", Funcao.pRespostaPost);
            }
        }

        [Fact]
        public void LiberaMemoria()
        {
            Assert.Null(Record.Exception(() => Funcao.LiberaMemoria()));
        }

        [Fact]
        public void ExisteAtualizacaoCopiaEIniciaOAtualizador()
        {
            // Under MONO_IOMAP=all the share named in the code is the local folder /servidor.example/...
            const string compartilhamento = @"\\servidor.example\geral\Exe\Atualiza_Kernel";
            // File name of the running app, taken from the entry assembly's CodeBase URI turned
            // into a local path.
            string nomeApp = Path.GetFileName(new Uri(System.Reflection.Assembly.GetEntryAssembly().CodeBase).LocalPath);
            string atual = Directory.GetCurrentDirectory(), marca = Path.Combine(_pasta, "atualizador.rodou");
            string novaVersao = Path.Combine(_pasta, "nova");
            Directory.CreateDirectory(novaVersao);
            Directory.CreateDirectory(compartilhamento);
            try
            {
                // A shell script stands in as the updater and creates the marker file when it
                // runs.
                File.WriteAllText(compartilhamento + @"\Atualizador.exe", "#!/bin/sh\ntouch '" + marca + "'\n");
                System.Diagnostics.Process.Start("chmod", "+x /servidor.example/geral/Exe/Atualiza_Kernel/Atualizador.exe").WaitForExit();
                File.WriteAllText(Path.Combine(novaVersao, nomeApp), "nova");
                // One hour older than the running app, so no update is expected.
                File.SetLastWriteTime(Path.Combine(novaVersao, nomeApp), File.GetLastWriteTime(Path.Combine(atual, nomeApp)).AddHours(-1));
                Assert.False(Funcao.ExisteAtualizacao(novaVersao));

                // Newer than the running app: an update is expected, with the XML written to the
                // working directory.
                File.SetLastWriteTime(Path.Combine(novaVersao, nomeApp), DateTime.Now.AddHours(1));
                Assert.True(Funcao.ExisteAtualizacao(novaVersao));
                Assert.Contains("<nomeAPP>" + nomeApp + "</nomeAPP>", File.ReadAllText(Path.Combine(atual, "XmlDeAtualizacao.xml")));
                // Polls up to 100 times every 100 ms, about ten seconds, for the started updater
                // to create the marker.
                for (int i = 0; i < 100 && !File.Exists(marca); i++)
                    Thread.Sleep(100);
                Assert.True(File.Exists(marca));

                // A later version: the updater copied the first time is already here.
                File.Delete(marca);
                File.SetLastWriteTime(Path.Combine(novaVersao, nomeApp), DateTime.Now.AddHours(2));
                Assert.True(Funcao.ExisteAtualizacao(novaVersao));
                for (int i = 0; i < 100 && !File.Exists(marca); i++)
                    Thread.Sleep(100);
                Assert.True(File.Exists(marca));
            }
            finally
            {
                // Removes what the update wrote outside the temporary folder, even when an
                // assertion fails.
                File.Delete(Path.Combine(atual, "XmlDeAtualizacao.xml"));
                File.Delete(Path.Combine(atual, "Atualizador.exe"));
                Directory.Delete("/servidor.example", true);
            }
        }
    }
}
