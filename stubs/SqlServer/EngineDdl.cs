// SQL Server stand-in's engine (not SQL Server): CREATE TABLE / UNIQUE INDEX / PROCEDURE / FUNCTION.
// Tables become SQLite tables whose column types keep the declared T-SQL types; SQLite triggers
// convert written values as SQL Server does and raise SQL Server's duplicate key errors for
// primary keys and unique indexes.
using System.Collections.Generic;
using System.Linq;

namespace SqlServerStandIn
{
    static class Ddl
    {
        static string Ident(string s) => Translator.Ident(s);

        public static int SkipName(List<Tok> q, int i) => q[i].L == "dbo" && i + 1 < q.Count && q[i + 1].Sym(".") ? i + 2 : i;

        static string TypeAt(List<Tok> q, ref int i)
        {
            string type = q[i++].L;
            if (i < q.Count && q[i].Sym("("))
            {
                int e = q.FindIndex(i, x => x.Sym(")"));
                type += string.Concat(q.Skip(i).Take(e - i + 1).Select(x => x.L));
                i = e + 1;
            }
            return type;
        }

        public static void Create(Interp r, List<Tok> q)
        {
            int k = q.FindIndex(x => x.Is("table") || x.Is("index") || x.Is("procedure") || x.Is("function"));
            if (k < 0) throw new SqlError(343, "Unknown object type '" + (q.Count > 1 ? q[1].Text : "") + "' used in a CREATE, DROP, or ALTER statement.");
            if (q[k].Is("table")) Table(r, q, SkipName(q, k + 1));
            else if (q[k].Is("index")) Index(r, q, k);
            else Routine(r, q, SkipName(q, k + 1), q[k].Is("function"));
        }

        static void Table(Interp r, List<Tok> q, int n)
        {
            var tr = new Translator(q, r);
            var t = new Table { Name = q[n].Text };
            int close = tr.Match(n + 1);
            var cols = new List<(string Name, string Decl, bool NotNull, string Default)>();
            var keys = new List<(string Name, List<string> Cols)>();
            foreach (var (a, b) in tr.Args(n + 1, close))
            {
                int i = a;
                // Every CONSTRAINT clause is read as a list of key columns and enforced like a
                // primary key. A named UNIQUE, FOREIGN KEY or CHECK constraint therefore becomes a
                // duplicate check raising error 2627, unlike in SQL Server.
                if (q[i].Is("constraint"))
                {
                    int open = q.FindIndex(i, x => x.Sym("("));
                    keys.Add((q[i + 1].Text, tr.Args(open, tr.Match(open)).Select(x => q[x.a].Text).ToList()));
                    continue;
                }
                string col = q[i++].Text;
                if (q[i].Is("as"))
                {
                    t.Cols.Add((col, "", true));
                    cols.Add((col, "AS (" + tr.Sql(i + 1, b) + ")", false, null));
                    continue;
                }
                string type = TypeAt(q, ref i), def = null;
                bool notNull = false, identity = false;
                while (i < b)
                {
                    // Column options other than IDENTITY, NOT NULL, PRIMARY KEY and DEFAULT are
                    // passed over, so an inline UNIQUE or REFERENCES is not enforced here. SQL
                    // Server does enforce them.
                    var m = q[i++];
                    // IDENTITY's seed and increment are skipped. The column becomes SQLite's
                    // autoincrementing primary key, counting from 1 in steps of 1 whatever the
                    // declared values.
                    if (m.Is("identity")) { identity = true; i = tr.Match(i) + 1; }
                    else if (m.Is("not")) { notNull = true; i++; }
                    else if (m.Is("primary")) keys.Add((null, new List<string> { col }));
                    else if (m.Is("default"))
                    {
                        int e = i + 1 < b && q[i + 1].Sym("(") ? tr.Match(i + 1) + 1 : i + 1;
                        def = "(" + tr.Sql(i, e) + ")";
                        i = e;
                    }
                }
                string kind = Values.Kind(type, out _, out _);
                if (identity) t.Identity = col;
                t.Cols.Add((col, type, false));
                cols.Add((col, identity ? "INTEGER PRIMARY KEY AUTOINCREMENT" : Values.Decl(type) + (kind == "text" ? " COLLATE tstext" : kind == "datetime" ? " COLLATE tsdate" : ""), notNull, def));
            }
            var pk = keys.SelectMany(x => x.Cols).ToList();
            r.Do("CREATE TABLE " + Ident(t.Name) + " (" + string.Join(", ", cols.Select(c => Ident(c.Name) + " " + c.Decl
                + (c.NotNull || pk.Contains(c.Name) && !c.Decl.StartsWith("INTEGER PRIMARY") ? " NOT NULL" : "") + (c.Default != null ? " DEFAULT " + c.Default : ""))) + ")");
            r.Cat.Tables[t.Name] = t;
            foreach (var (name, keyCols) in keys)
                Key(r, t, 2627, "Violation of PRIMARY KEY constraint '" + (name ?? "PK__" + t.Name) + "'. Cannot insert duplicate key in object 'dbo." + t.Name + "'.", keyCols);
            // values converted to the column's type; text longer than its column fails as on SQL Server
            var conv = t.Cols.Where(c => !c.Computed && c.Name != t.Identity && Values.Kind(c.Type, out int p, out _) is var kd && kd != "binary" && (kd != "text" || p > 0)).ToList();
            string tn = Ident(t.Name), id = "tsc" + ++r.Cat.Seq;
            string body = " BEGIN UPDATE " + tn + " SET " + string.Join(", ", conv.Select(c => Ident(c.Name) + " = " + (Values.Kind(c.Type, out _, out _) == "text"
                ? "tsfit(" + Ident(c.Name) + ", " + Translator.Quote(c.Type) + ", " + Translator.Quote(r.Cat.Name + ".dbo." + t.Name) + ", " + Translator.Quote(c.Name) + ")"
                : "tscast(" + Ident(c.Name) + ", " + Translator.Quote(c.Type) + ")")))
                + " WHERE rowid = NEW.rowid; END";
            if (conv.Count == 0) return;
            r.Do("CREATE TRIGGER " + id + "i AFTER INSERT ON " + tn + body);
            r.Do("CREATE TRIGGER " + id + "u AFTER UPDATE OF " + string.Join(", ", conv.Select(c => Ident(c.Name))) + " ON " + tn + body);
        }

        static void Key(Interp r, Table t, int number, string message, List<string> cols)
        {
            string tn = Ident(t.Name), id = "tsk" + ++r.Cat.Seq, list = string.Join(", ", cols.Select(Ident));
            string match = string.Join(" AND ", cols.Select(c => Ident(c) + " IS NEW." + Ident(c)));
            string call = " BEGIN SELECT tsdup(" + number + ", " + Translator.Quote(message) + string.Concat(cols.Select(c => ", NEW." + Ident(c))) + "); END";
            r.Do("CREATE TRIGGER " + id + "i BEFORE INSERT ON " + tn + " WHEN EXISTS (SELECT 1 FROM " + tn + " WHERE " + match + ")" + call);
            r.Do("CREATE TRIGGER " + id + "u BEFORE UPDATE OF " + list + " ON " + tn + " WHEN EXISTS (SELECT 1 FROM " + tn + " WHERE rowid <> NEW.rowid AND " + match + ")" + call);
            r.Do("CREATE INDEX " + id + " ON " + tn + " (" + list + ")");
        }

        /// <summary>CREATE UNIQUE INDEX name ON table (columns).</summary>
        static void Index(Interp r, List<Tok> q, int k)
        {
            // Any CREATE INDEX lands here, UNIQUE or not, and enforces uniqueness with error 2601.
            // SQL Server does so only for a unique index.
            string name = q[k + 1].Text;
            int n = SkipName(q, k + 3), open = n + 1;
            if (!r.Cat.Tables.TryGetValue(q[n].Text, out var t))
                throw new SqlError(1088, "Cannot find the object \"" + q[n].Text + "\" because it does not exist or you do not have permissions.");
            var tr = new Translator(q, r);
            Key(r, t, 2601, "Cannot insert duplicate key row in object 'dbo." + t.Name + "' with unique index '" + name + "'.",
                tr.Args(open, tr.Match(open)).Select(x => q[x.a].Text).ToList());
        }

        static void Routine(Interp r, List<Tok> q, int n, bool function)
        {
            var rt = new Routine { Name = q[n].Text };
            int i = n + 1;
            if (q[i].Sym("(")) i++;
            while (q[i].Kind == K.Var)
            {
                string name = q[i++].L;
                string type = TypeAt(q, ref i);
                List<Tok> def = null;
                if (q[i].Sym("=")) { def = q.GetRange(i + 1, 1); i += 2; }
                rt.Params.Add((name, type, def));
                if (q[i].Sym(",")) i++;
            }
            if (q[i].Sym(")")) i++;
            if (q[i].Is("returns")) { i++; rt.Returns = TypeAt(q, ref i); }
            if (!q[i].Is("as")) throw new SqlError(102, "Incorrect syntax near '" + q[i].Text + "'.") { Class = 15 };
            rt.Body = Parser.Parse(q.GetRange(i + 1, q.Count - i - 1));
            if (!function) { r.Cat.Procs[rt.Name] = rt; return; }
            r.Cat.Funcs[rt.Name] = rt;
            var cat = r.Cat;
            Values.Fn(cat.Db, rt.Name, a => cat.Current.CallFunction(rt, a), false);
        }
    }
}
