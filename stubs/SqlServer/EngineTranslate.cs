// SQL Server stand-in's engine (not SQL Server): rewrites the tokens of one T-SQL expression or
// statement as SQLite SQL: drops (nolock) hints and dbo., turns TOP n into LIMIT, T-SQL functions
// into SQLite's or the ones registered in EngineValues.cs, '+' between texts into '||', variables
// into SQLite parameters.
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SqlServerStandIn
{
    sealed class Translator
    {
        readonly List<Tok> t;
        readonly Interp run;
        public readonly HashSet<string> Vars = new HashSet<string>();

        public Translator(List<Tok> toks, Interp interp) { t = toks; run = interp; }

        public static string Quote(string s) => "'" + s.Replace("'", "''") + "'";
        public static string Ident(string s) => "\"" + s.Replace("\"", "\"\"") + "\"";

        public int Match(int open)
        {
            for (int d = 0, i = open; i < t.Count; i++)
                if (t[i].Sym("(")) d++;
                else if (t[i].Sym(")") && --d == 0) return i;
            throw new SqlError(102, "Incorrect syntax near '('.") { Class = 15 };
        }

        static string Literal(object v) => v == null ? "NULL" : System.Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture);

        /// <summary>The SQLite text of tokens [a, b).</summary>
        public string Sql(int a, int b)
        {
            var sb = new StringBuilder();
            var limits = new Dictionary<int, string>();
            int depth = 0;
            for (int i = a; i < b; i++)
            {
                var k = t[i];
                var next = i + 1 < b ? t[i + 1] : new Tok(K.Sym, "");
                string o = null;
                // Only the dbo schema prefix is dropped; other schema names reach SQLite as
                // written.
                if (k.Name && k.L == "dbo" && next.Sym(".")) { i++; continue; }
                if (k.Sym("(") && next.Is("nolock") && i + 2 < b && t[i + 2].Sym(")")) { i += 2; continue; }
                switch (k.Kind)
                {
                    case K.Var: Vars.Add(k.L); o = "@" + k.L; break;
                    case K.Sys: o = Literal(run.Sys(k.L)); break;
                    case K.Str: o = Quote(k.Text); break;
                    case K.Temp: o = Ident(k.Text); break;
                    case K.Num: o = k.Text; break;
                    case K.Sym:
                        if (k.Sym("(")) depth++;
                        else if (k.Sym(")"))
                        {
                            if (limits.Remove(depth, out var lim)) sb.Append(" LIMIT ").Append(lim);
                            depth--;
                        }
                        // '+' becomes '||' whenever an operand looks like text, so '1' + 2
                        // concatenates here while SQL Server converts '1' to int and adds.
                        o = k.Sym("+") && (TextAt(i - 1, a, true) || TextAt(i + 1, b, false)) ? "||" : k.Sym(";") ? "" : k.Text;
                        break;
                    default:
                        // Only the single token after TOP becomes the limit; SQL Server's TOP (n),
                        // PERCENT and WITH TIES forms are not handled alike.
                        if (k.L == "top") { limits[depth] = next.Text; i++; continue; }
                        if (!next.Sym("(")) { o = k.Text; break; }
                        int close = Match(i + 1);
                        switch (k.L)
                        {
                            case "cast":
                                {
                                    int asAt = Enumerable.Range(i + 2, close - i - 2).Last(j => t[j].Is("as"));
                                    o = "tscast(" + Sql(i + 2, asAt) + ", " + Quote(string.Concat(t.Skip(asAt + 1).Take(close - asAt - 1).Select(x => x.Text))) + ")";
                                    i = close;
                                    break;
                                }
                            // The registered dateadd in EngineValues.cs accepts only the minute
                            // datepart and raises error 155 for the others, which SQL Server
                            // accepts.
                            case "dateadd":
                                o = k.L + "(" + Quote(t[i + 2].Text);
                                i += 2;
                                depth++;
                                break;
                            case "db_name": case "scope_identity": case "ident_current": case "getdate":
                                // DB_NAME gives the catalog's name whatever its argument; SQL
                                // Server's DB_NAME(id) names the database with that id.
                                o = k.L == "db_name" ? Quote(run.Cat.Name) : k.L == "scope_identity" ? Literal(run.Sys("identity"))
                                    : k.L == "ident_current" ? "(SELECT seq FROM sqlite_sequence WHERE name = " + Quote(t[close - 1].Text.Split('.').Last()) + " COLLATE NOCASE)"
                                    : "getdate()";
                                i = close;
                                break;
                            default:
                                // SQLite's ifnull does not convert its result to the first
                                // argument's type, as SQL Server's ISNULL does.
                                o = k.L == "isnull" ? "ifnull" : k.Text;
                                break;
                        }
                        break;
                }
                sb.Append(o).Append(' ');
            }
            if (limits.TryGetValue(0, out var top)) sb.Append(" LIMIT ").Append(top);
            return sb.ToString();
        }

        /// <summary>The comma-separated arguments inside the parentheses at open..close.</summary>
        public List<(int a, int b)> Args(int open, int close)
        {
            var r = new List<(int, int)>();
            int st = open + 1;
            for (int d = 0, i = open + 1; i <= close; i++)
            {
                if (t[i].Sym("(")) d++;
                else if (t[i].Sym(")") && i < close) d--;
                else if (d == 0 && (t[i].Sym(",") || i == close)) { r.Add((st, i)); st = i + 1; }
            }
            return r;
        }

        /// <summary>Whether the operand beside a '+' at j is text, so that '+' concatenates.</summary>
        bool TextAt(int j, int limit, bool left)
        {
            if (left ? j < limit : j >= limit) return false;
            var k = t[j];
            if (k.Kind == K.Str) return true;
            if (k.Kind == K.Var) return run.IsText(k.L);
            if (left && k.Sym(")"))
            {
                int d = 0, m = j;
                for (; m >= limit; m--) if (t[m].Sym(")")) d++; else if (t[m].Sym("(") && --d == 0) break;
                return m > limit && t[m - 1].Kind == K.Word && TextCall(m - 1);
            }
            if (!k.Name) return false;
            if (!left && j + 1 < limit && t[j + 1].Sym("(")) return TextCall(j);
            if (!left && j + 2 < limit && t[j + 1].Sym(".")) return TextAt(j + 2, limit, false);
            var kinds = ColumnTypes(k.L).Select(x => Values.Kind(x, out _, out _)).ToList();
            return kinds.Count > 0 && kinds.All(x => x == "text");
        }

        /// <summary>The declared types of a column in the tables that the statement names.</summary>
        public List<string> ColumnTypes(string column) => t.Where(x => x.Name && run.Cat.Tables.ContainsKey(x.Text)).Select(x => run.Cat.Tables[x.Text]).Distinct()
            .SelectMany(tb => tb.Cols.Where(c => !c.Computed && c.Name.ToLowerInvariant() == column)).Select(c => c.Type).ToList();

        /// <summary>The type SQL Server gives a select item [a, b) that SQLite computes: the identity
        /// functions, and MAX of a column; null for the others.</summary>
        public string ItemType(int a, int b)
        {
            int e = t[a].Kind == K.Sys ? a + 1 : a + 1 < b && t[a + 1].Sym("(") ? Match(a + 1) + 1 : b + 1;
            if (e > b || !(e == b || t[e].Is("as") || e + 1 == b && t[e].Name)) return null;
            string f = t[a].L;
            if (f == "identity" || f == "scope_identity" || f == "ident_current") return "decimal(38,0)";
            var types = f == "max" && t[e - 2].Name && (e - 2 == a + 2 || e - 4 == a + 2 && t[e - 3].Sym(".")) ? ColumnTypes(t[e - 2].L) : null;
            return types != null && types.Distinct().Count() == 1 ? types[0] : null;
        }

        /// <summary>Whether CAST(.. AS varchar) or ISNULL(text, ..) at f gives text.</summary>
        bool TextCall(int f)
        {
            int close = Match(f + 1);
            var inner = t.Skip(f + 2).Take(close - f - 2).ToList();
            return t[f].L == "cast" ? inner.Any(x => x.L.Contains("char")) : t[f].L == "isnull" && (inner.Any(x => x.Kind == K.Str) || TextAt(f + 2, close, false));
        }
    }
}
