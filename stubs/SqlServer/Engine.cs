// SQL Server stand-in's engine (not SQL Server): runs the T-SQL that the TDS front hands it on one
// in-memory SQLite database per catalog. It interprets control flow, variables, procedures and
// functions itself, translates each SQL statement for SQLite (EngineTranslate.cs), keeps each
// table's declared types to give results their SQL Server types, and reports SQL Server's errors.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    public sealed class Engine
    {
        readonly IList<string> init;
        readonly Dictionary<string, Catalog> catalogs = new Dictionary<string, Catalog>(StringComparer.OrdinalIgnoreCase);

        /// <summary>initBatches: T-SQL batches (split at GO) that each new catalog runs on first use.</summary>
        public Engine(IList<string> initBatches) { init = initBatches; }

        /// <summary>Creates the catalog now; a failing init batch throws, saying which.</summary>
        public void Prepare(string catalog) { lock (this) Get(catalog); }

        Catalog Get(string name)
        {
            name = name ?? "";
            if (catalogs.TryGetValue(name, out var c)) return c;
            c = new Catalog(name);
            for (int i = 0; i < init.Count; i++)
            {
                try { new Interp(c, new Session { Catalog = name }, new Execution()).Batch(init[i], new List<Parameter>()); }
                catch (SqlError e)
                {
                    string head = init[i].Split('\n').Select(l => l.Trim()).FirstOrDefault(l => l != "" && !l.StartsWith("--"));
                    throw new SqlError(e.Number, "init batch " + (i + 1) + " (" + head + "): " + e.Message);
                }
            }
            return catalogs[name] = c;
        }

        /// <summary>A SQL batch, or sp_executesql's statement with its parameters.</summary>
        public Execution Execute(Session session, string sql, IList<Parameter> parameters) =>
            Run(session, i => i.Batch(sql, parameters ?? new List<Parameter>()));

        /// <summary>A procedure called by name (RPC); ReturnStatus is its RETURN value, 0 by default.</summary>
        public Execution ExecuteProcedure(Session session, string procedure, IList<Parameter> parameters) =>
            Run(session, i => i.X.ReturnStatus = i.Rpc(procedure, parameters ?? new List<Parameter>()));

        Execution Run(Session session, Action<Interp> work)
        {
            var x = new Execution();
            // Every request on every catalog runs under this one lock, so requests are handled one
            // at a time. SQL Server, by contrast, runs connections concurrently.
            lock (this)
                try { work(new Interp(Get(session.Catalog), session, x)); }
                catch (SqlError e) { x.Error = e; }
            return x;
        }
    }

    sealed class Table
    {
        public string Name, Identity;
        public List<(string Name, string Type, bool Computed)> Cols = new List<(string, string, bool)>();
    }

    sealed class Routine
    {
        public string Name, Returns;
        public List<(string Name, string Type, List<Tok> Default)> Params = new List<(string, string, List<Tok>)>();
        public List<Stmt> Body;
    }

    /// <summary>One database: its SQLite connection and what SQLite does not keep (declared types, routines).</summary>
    sealed class Catalog
    {
        public readonly string Name;
        /// <summary>
        /// Each catalog lives only in this in-memory SQLite connection, so its tables and rows are
        /// lost with the Engine. SQL Server's databases persist.
        /// </summary>
        public readonly SqliteConnection Db = new SqliteConnection("Data Source=:memory:");
        public readonly Dictionary<string, Table> Tables = new Dictionary<string, Table>(StringComparer.OrdinalIgnoreCase);
        public readonly Dictionary<string, Routine> Procs = new Dictionary<string, Routine>(StringComparer.OrdinalIgnoreCase);
        public readonly Dictionary<string, Routine> Funcs = new Dictionary<string, Routine>(StringComparer.OrdinalIgnoreCase);
        public Interp Current;
        public int Seq;

        public Catalog(string name)
        {
            Name = name;
            Db.Open();
            Values.Register(Db);
        }
    }

    /// <summary>What a connection keeps between requests.</summary>
    sealed class State
    {
        public object Identity;
    }

    sealed class Var { public string Type; public object Value; }

    sealed class Ret : Exception { public object Value; }

    /// <summary>Runs statements in one scope (a batch, a procedure or a function call).</summary>
    sealed class Interp
    {
        public readonly Catalog Cat;
        public readonly Execution X;
        readonly Session session;
        readonly State st;
        readonly Dictionary<string, Var> scope = new Dictionary<string, Var>();
        public readonly List<string> Temps;
        string batchText;
        IList<Parameter> batchParams;

        public Interp(Catalog cat, Session s, Execution x, Interp parent = null)
        {
            Cat = cat;
            session = s;
            X = x;
            st = (State)(s.State ?? (s.State = new State()));
            Temps = parent?.Temps ?? new List<string>();
        }

        public void Batch(string sql, IList<Parameter> ps)
        {
            batchText = sql;
            batchParams = ps;
            foreach (var p in ps) scope[p.Name.ToLowerInvariant()] = new Var { Type = Values.TypeOf(p.Value), Value = Values.FromClient(p.Value) };
            Guarded(() =>
            {
                try { foreach (var s in Parser.Parse(Lexer.Lex(sql))) Run(s); }
                catch (Ret) { }
            });
        }

        public int Rpc(string name, IList<Parameter> ps)
        {
            int r = 0;
            Guarded(() => r = Call(Proc(name), ps.Select(p => (p.Name.ToLowerInvariant(), Values.FromClient(p.Value))).ToList()));
            return r;
        }

        void Guarded(Action a)
        {
            var outer = Cat.Current;
            Cat.Current = this;
            try { a(); }
            catch (SqlError) { throw; }
            catch (Exception e) when (!(e is Ret)) { throw new SqlError(50000, "SQL Server stand-in: " + e.Message); }
            finally
            {
                Cat.Current = outer;
                // Temporary tables are dropped when the outermost scope of a request ends, so a
                // #table created by one batch is gone in the next. SQL Server keeps a #table
                // created at batch level until the session closes.
                if (outer == null)
                    foreach (var t in Temps) { Cat.Tables.Remove(t); Sqlite(() => Command("DROP TABLE IF EXISTS temp." + Translator.Ident(t)).ExecuteNonQuery()); }
            }
        }

        // ---- statements ----

        void Run(Stmt s)
        {
            switch (s)
            {
                case Block b: foreach (var x in b.Body) Run(x); break;
                case If i:
                    if (Cond(i.Cond)) Run(i.Then);
                    else if (i.Else != null) Run(i.Else);
                    break;
                case Declare d:
                    foreach (var v in d.Vars) scope[v.Name] = new Var { Type = v.Type, Value = v.Init == null ? null : Values.Conv(Eval(v.Init), v.Type) };
                    break;
                case SetVar sv:
                    {
                        var v = Lookup(sv.Name);
                        v.Value = Values.Conv(Eval(sv.Expr), v.Type);
                        break;
                    }
                case Exec e: Call(Proc(e.Proc), e.Args.Select(a => ((string)null, Eval(a))).ToList()); break;
                case Return r: throw new Ret { Value = r.Expr == null ? null : Eval(r.Expr) };
                case Sql q:
                    switch (q.Verb)
                    {
                        case "select": Select(q.Toks); break;
                        case "insert": Insert(q.Toks); break;
                        case "update": Update(q.Toks); break;
                        case "delete": Count(NonQuery(q.Toks, q.Toks[1].Is("from") ? 2 : 1, q.Toks.Count, "DELETE FROM ")); break;
                        case "drop": Drop(q.Toks); break;
                        default: Ddl.Create(this, q.Toks); break;
                    }
                    break;
            }
        }

        void Count(int n) => X.Results.Add(new RowCount { Count = n });

        void Drop(List<Tok> q)
        {
            string name = q.Last().Text;
            Cat.Tables.Remove(name);
            try { Do("DROP TABLE " + Translator.Ident(name)); }
            catch (SqlError e) when (e.Number == 208) { throw new SqlError(3701, "Cannot drop the table '" + name + "', because it does not exist or you do not have permission."); }
        }

        // ---- DML ----

        /// <summary>Index of the first depth-0 token in [a, b) that matches, or b.</summary>
        static int Find(List<Tok> q, int a, int b, Func<Tok, bool> f)
        {
            for (int d = 0, i = a; i < b; i++)
            {
                if (q[i].Sym("(")) d++;
                else if (q[i].Sym(")")) d--;
                else if (d == 0 && f(q[i])) return i;
            }
            return b;
        }

        static Tok At(List<Tok> q, int i) => i < q.Count ? q[i] : new Tok(K.Sym, "");

        static List<(int a, int b)> Split(List<Tok> q, int a, int b)
        {
            var r = new List<(int, int)>();
            for (int i; a < b; a = i + 1) r.Add((a, i = Find(q, a, b, k => k.Sym(","))));
            return r;
        }

        int NonQuery(List<Tok> q, int a, int b, string head)
        {
            var tr = new Translator(q, this);
            string sql = head + tr.Sql(a, b);
            return Sqlite(() => Command(sql, tr.Vars).ExecuteNonQuery());
        }

        void Select(List<Tok> q)
        {
            int from = Find(q, 1, q.Count, k => k.Is("from") || k.Is("where") || k.Is("order") || k.Is("group"));
            int into = Find(q, 1, from, k => k.Is("into"));
            var tr = new Translator(q, this);
            if (into < from)
            {
                int n = Ddl.SkipName(q, into + 1);
                string name = q[n].Text, temp = q[n].Kind == K.Temp ? "TEMP " : "";
                var intoToks = q.Take(into).Concat(q.Skip(n + 1)).ToList();
                var ti = new Translator(intoToks, this);
                string sql = "CREATE " + temp + "TABLE " + Translator.Ident(name) + " AS " + ti.Sql(0, intoToks.Count);
                Sqlite(() => Command(sql, ti.Vars).ExecuteNonQuery());
                if (temp != "") Temps.Add(name);
                Count((int)(long)Sqlite(() => Scalar("SELECT count(*) FROM " + Translator.Ident(name))));
                return;
            }
            var items = Split(q, 1, from);
            if (At(q, 1).Kind == K.Var && At(q, 2).Sym("="))
            {
                // SELECT @v = expr, ...: the variables take the last row's values
                var toks = q.Take(1).ToList();
                foreach (var (a, b) in items) toks.AddRange(q.Skip(a + 2).Take(b - a - 2).Append(new Tok(K.Sym, ",")));
                toks.RemoveAt(toks.Count - 1);
                toks.AddRange(q.Skip(from));
                var ta = new Translator(toks, this);
                string sql = ta.Sql(0, toks.Count);
                Sqlite(() =>
                {
                    using var r = Command(sql, ta.Vars).ExecuteReader();
                    while (r.Read())
                        for (int i = 0; i < items.Count; i++) { var v = Lookup(q[items[i].a].L); v.Value = Values.Conv(r.IsDBNull(i) ? null : r.GetValue(i), v.Type); }
                    return 0;
                });
                return;
            }
            var types = items.Select(it => tr.ItemType(it.a, it.b)).ToList();
            string text = tr.Sql(0, q.Count);
            var rows = new Rows();
            Sqlite(() =>
            {
                using var r = Command(text, tr.Vars).ExecuteReader();
                var decl = Enumerable.Range(0, r.FieldCount).Select(i => { try { return r.GetDataTypeName(i); } catch (Exception) { return null; } }).ToList();
                while (r.Read())
                    rows.Values.Add(Enumerable.Range(0, r.FieldCount).Select(i => r.IsDBNull(i) ? null : r.GetValue(i)).ToArray());
                for (int i = 0; i < r.FieldCount; i++)
                {
                    string name = Regex.IsMatch(r.GetName(i), @"^[\p{L}_#][\p{L}\p{N}_#@$]*$") ? r.GetName(i) : "";
                    var type = types.Count == r.FieldCount ? types[i] : null;
                    rows.Columns.Add(Values.ColumnOf(name, type != null ? Values.Decl(type) : decl[i]) ?? Values.ColumnOf(name, rows.Values.Select(v => v[i])));
                }
                return 0;
            });
            foreach (var v in rows.Values)
                for (int i = 0; i < v.Length; i++) v[i] = Values.Clr(v[i], rows.Columns[i]);
            X.Results.Add(rows);
        }

        void Insert(List<Tok> q)
        {
            int n = Ddl.SkipName(q, q[1].Is("into") ? 2 : 1);
            Cat.Tables.TryGetValue(q[n].Text, out var table);
            string cols = "";
            int rest = n + 1;
            if (table?.Identity != null)
            {
                if (At(q, rest).Sym("(") && !At(q, rest + 1).Is("select"))
                {
                    if (q.Skip(rest).TakeWhile(k => !k.Sym(")")).Any(k => k.Name && k.L == table.Identity.ToLowerInvariant()))
                        throw new SqlError(544, "Cannot insert explicit value for identity column in table '" + table.Name + "' when IDENTITY_INSERT is set to OFF.");
                }
                else if (!At(q, rest).Is("default"))
                    cols = "(" + string.Join(", ", table.Cols.Where(c => !c.Computed && c.Name != table.Identity).Select(c => Translator.Ident(c.Name))) + ") ";
            }
            int count = NonQuery(q, rest, q.Count, "INSERT INTO " + Translator.Ident(q[n].Text) + " " + cols);
            st.Identity = table?.Identity == null ? null : count > 0 ? Sqlite(() => Scalar("SELECT last_insert_rowid()")) : st.Identity;
            Count(count);
        }

        void Update(List<Tok> q)
        {
            int set = Find(q, 1, q.Count, k => k.Is("set"));
            int end = Find(q, set + 1, q.Count, k => k.Is("where"));
            var tr = new Translator(q, this);
            var cols = new List<string>();
            var vars = new List<(string, List<Tok>)>();
            foreach (var (a, b) in Split(q, set + 1, end))
            {
                int eq = Find(q, a, b, k => k.Sym("="));
                if (eq == a || eq == b) throw new SqlError(102, "Incorrect syntax near '" + (eq == a ? "=" : q[b - 1].Text) + "'.") { Class = 15 };
                if (eq == a + 1 && q[a].Kind == K.Var) vars.Add((q[a].L, q.GetRange(eq + 1, b - eq - 1)));
                else cols.Add(Translator.Ident(q[eq - 1].Text) + " = " + tr.Sql(eq + 1, b));
            }
            string target = tr.Sql(1, set), where = tr.Sql(end, q.Count);
            string sql = cols.Count > 0 ? "UPDATE " + target + " SET " + string.Join(", ", cols) + " " + where : "SELECT count(*) FROM " + target + " " + where;
            int n = Sqlite(() => cols.Count > 0 ? Command(sql, tr.Vars).ExecuteNonQuery() : (int)(long)Command(sql, tr.Vars).ExecuteScalar());
            // Variables assigned in an UPDATE's SET list get a single value. Eval computes it
            // after the update, with no row in scope, and only when rows matched. SQL Server
            // assigns such variables row by row from each updated row.
            if (n > 0) foreach (var (v, e) in vars) Lookup(v).Value = Values.Conv(Eval(e), Lookup(v).Type);
            Count(n);
        }

        // ---- expressions, variables and routines ----

        public object Sys(string name) => name == "identity" ? st.Identity : throw new SqlError(137, "Must declare the scalar variable \"@@" + name + "\".") { Class = 15 };

        public bool IsText(string name) => scope.TryGetValue(name, out var v) && Values.Kind(v.Type, out _, out _) == "text";

        Var Lookup(string name)
        {
            if (scope.TryGetValue(name, out var v)) return v;
            if (batchParams != null && batchParams.Count > 0)
                throw new SqlError(8178, "The parameterized query '(" + string.Join(",", batchParams.Select(p => "@" + p.Name + " " + Values.TypeOf(p.Value)))
                    + ")" + batchText + "' expects the parameter '@" + name + "', which was not supplied.");
            throw new SqlError(137, "Must declare the scalar variable \"@" + name + "\".") { Class = 15 };
        }

        object Eval(List<Tok> e)
        {
            if (e.Count == 1 && e[0].Kind == K.Var) return Lookup(e[0].L).Value;
            if (e.Count == 1 && e[0].Kind == K.Str) return e[0].Text;
            var tr = new Translator(e, this);
            string sql = "SELECT " + tr.Sql(0, e.Count);
            return Sqlite(() => Scalar(sql, tr.Vars));
        }

        bool Cond(List<Tok> e)
        {
            var tr = new Translator(e, this);
            string sql = "SELECT CASE WHEN " + tr.Sql(0, e.Count) + " THEN 1 ELSE 0 END";
            return Sqlite(() => Scalar(sql, tr.Vars)) is 1L;
        }

        object Scalar(string sql, IEnumerable<string> vars = null)
        {
            var v = Command(sql, vars).ExecuteScalar();
            return v is DBNull ? null : v;
        }

        SqliteCommand Command(string sql, IEnumerable<string> vars = null)
        {
            var c = Cat.Db.CreateCommand();
            c.CommandText = sql;
            foreach (var v in vars ?? Enumerable.Empty<string>()) c.Parameters.AddWithValue("@" + v, Lookup(v).Value ?? DBNull.Value);
            return c;
        }

        /// <summary>Runs SQLite work, reporting its failures as SQL Server's errors.</summary>
        public T Sqlite<T>(Func<T> f)
        {
            Values.Pending = null;
            Values.Now = DateTime.Now;
            try { return f(); }
            catch (SqliteException e)
            {
                if (Values.Pending != null) throw Values.Pending;
                var m = Regex.Match(e.Message, @"^SQLite Error \d+: '(.*)'\.?$", RegexOptions.Singleline);
                string msg = m.Success ? m.Groups[1].Value : e.Message;
                if ((m = Regex.Match(msg, @"^no such table: (?:\w+\.)?(.*)$")).Success) throw new SqlError(208, "Invalid object name '" + m.Groups[1].Value + "'.");
                if ((m = Regex.Match(msg, @"^(?:no such column: |table \S+ has no column named )(.*)$")).Success)
                    throw m.Groups[1].Value.Contains('.') ? new SqlError(4104, "The multi-part identifier \"" + m.Groups[1].Value + "\" could not be bound.")
                        : new SqlError(207, "Invalid column name '" + m.Groups[1].Value + "'.");
                if ((m = Regex.Match(msg, @"^ambiguous column name: (.*)$")).Success) throw new SqlError(209, "Ambiguous column name '" + m.Groups[1].Value + "'.");
                if ((m = Regex.Match(msg, @"^NOT NULL constraint failed: (.*)\.(.*)$")).Success)
                    throw new SqlError(515, "Cannot insert the value NULL into column '" + m.Groups[2].Value + "', table '" + Cat.Name + ".dbo." + m.Groups[1].Value
                        + "'; column does not allow nulls. INSERT fails.");
                if ((m = Regex.Match(msg, "^near \"(.*)\": syntax error$")).Success || msg == "incomplete input")
                    throw Regex.IsMatch(m.Groups[1].Value, "^(?i:from|where|select|set|values|and|or|order|group|by|on|join|into|as|not|null|is|in|end|else|then|when|case|union|inner|left|outer|having|like|between)$")
                        ? new SqlError(156, "Incorrect syntax near the keyword '" + m.Groups[1].Value + "'.") { Class = 15 }
                        : new SqlError(102, m.Success ? "Incorrect syntax near '" + m.Groups[1].Value + "'." : "Incorrect syntax near the end of the statement.") { Class = 15 };
                if ((m = Regex.Match(msg, "^cannot (?:INSERT into|UPDATE) generated column \"(.*)\"$")).Success)
                    throw new SqlError(271, "The column \"" + m.Groups[1].Value + "\" cannot be modified because it is either a computed column or is the result of a UNION operator.");
                if ((m = Regex.Match(msg, @"^no such function: (.*)$")).Success) throw new SqlError(195, "'" + m.Groups[1].Value + "' is not a recognized built-in function name.");
                if (msg.Contains("values were supplied") || msg.Contains("values for")) throw new SqlError(213, "Column name or number of supplied values does not match table definition.");
                throw new SqlError(50000, "SQL Server stand-in: " + msg);
            }
        }

        public void Do(string sql) => Sqlite(() => Command(sql).ExecuteNonQuery());

        Routine Proc(string name) => Cat.Procs.TryGetValue(name, out var p) ? p : throw new SqlError(2812, "Could not find stored procedure '" + name + "'.");

        int Call(Routine p, List<(string Name, object Value)> args)
        {
            var child = new Interp(Cat, session, X, this);
            if (args.Count > p.Params.Count) throw new SqlError(8144, "Procedure or function " + p.Name + " has too many arguments specified.");
            for (int i = 0; i < p.Params.Count; i++)
            {
                var (name, type, def) = p.Params[i];
                int at = args.FindIndex(a => a.Name == name);
                if (at < 0 && i < args.Count && args[i].Name == null) at = i;
                object v = at < 0 ? (def != null ? child.Eval(def)
                    : throw new SqlError(201, "Procedure or function '" + p.Name + "' expects parameter '@" + name + "', which was not supplied.")) : args[at].Value;
                child.scope[name] = new Var { Type = type, Value = Values.Conv(v, type) };
            }
            foreach (var a in args.Where(a => a.Name != null && !p.Params.Any(x => x.Name == a.Name)))
                throw new SqlError(8145, "@" + a.Name + " is not a parameter for procedure " + p.Name + ".");
            try { foreach (var s in p.Body) child.Run(s); }
            catch (Ret r) { return r.Value == null ? 0 : (int)Convert.ToInt64(Values.Conv(r.Value, "int")); }
            return 0;
        }

        /// <summary>A scalar function of the schema, called by SQLite.</summary>
        public object CallFunction(Routine f, object[] args)
        {
            var child = new Interp(Cat, session, new Execution(), this);
            for (int i = 0; i < f.Params.Count; i++)
                child.scope[f.Params[i].Name] = new Var { Type = f.Params[i].Type, Value = Values.Conv(i < args.Length ? args[i] : null, f.Params[i].Type) };
            try { foreach (var s in f.Body) child.Run(s); }
            catch (Ret r) { return Values.Conv(r.Value, f.Returns); }
            return null;
        }
    }
}
