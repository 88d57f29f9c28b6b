// SQL Server stand-in (not SQL Server): the program. Reads the init scripts (T-SQL split at GO
// lines), prepares the "master" catalog with them, then serves the TDS protocol on 127.0.0.1:<port>
// until killed (or, with --parent <pid>, until that process is gone).
// Usage: SqlServer --port <n> --init <script.sql>... [--parent <pid>]
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace SqlServerStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 14333;
            var batches = new List<string>();
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--port" && i + 1 < args.Length) port = int.Parse(args[++i]);
                else if (args[i] == "--parent" && i + 1 < args.Length) WatchParent(int.Parse(args[++i]));
                else if (args[i] == "--init")
                    while (i + 1 < args.Length && !args[i + 1].StartsWith("--"))
                    {
                        string file = args[++i];
                        if (!File.Exists(file)) { Console.Error.WriteLine("init script not found: " + file); return 1; }
                        batches.AddRange(SplitAtGo(File.ReadAllText(file)));
                    }
                else { Console.Error.WriteLine("usage: SqlServer --port <n> --init <script.sql>... [--parent <pid>]"); return 2; }
            }

            var engine = new Engine(batches);
            try { engine.Prepare("master"); }
            catch (SqlError e)
            {
                Console.Error.WriteLine("Msg " + e.Number + ", Level " + e.Class + ", State " + e.State + ", Line " + e.Line + ": " + e.Message);
                return 1;
            }

            var server = new TdsServer(engine, port);
            Console.Out.WriteLine("listening on 127.0.0.1:" + port);
            Console.Out.Flush();
            server.Serve();
            return 0;
        }

        /// <summary>Ends this process once the given one has ended (the tests that started it
        /// may die without stopping it).</summary>
        static void WatchParent(int pid)
        {
            new Thread(() =>
            {
                while (true)
                {
                    try { using (var parent = Process.GetProcessById(pid)) if (parent.HasExited) break; }
                    catch (ArgumentException) { break; }
                    Thread.Sleep(1000);
                }
                Environment.Exit(0);
            }) { IsBackground = true }.Start();
        }

        /// <summary>Splits a script at the lines that hold only GO; blank batches are dropped.</summary>
        static IEnumerable<string> SplitAtGo(string script)
        {
            var batch = new StringBuilder();
            foreach (var line in script.Split('\n'))
            {
                if (Regex.IsMatch(line, @"^\s*GO\s*$", RegexOptions.IgnoreCase))
                {
                    if (batch.ToString().Trim().Length > 0) yield return batch.ToString();
                    batch.Clear();
                }
                else batch.Append(line).Append('\n');
            }
            if (batch.ToString().Trim().Length > 0) yield return batch.ToString();
        }
    }
}
