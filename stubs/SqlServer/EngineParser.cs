// SQL Server stand-in's engine (not SQL Server): splits T-SQL text into tokens and a batch into
// statements (IF/ELSE, BEGIN/END, DECLARE, SET @v, EXEC, RETURN and the SQL statements that SQLite
// runs after translation), for batches written with or without ';'.
using System.Collections.Generic;
using System.Text;

namespace SqlServerStandIn
{
    enum K { Word, Var, Sys, Str, Num, Sym, Temp }

    sealed class Tok
    {
        public K Kind;
        public string Text, L;
        public Tok(K kind, string text) { Kind = kind; Text = text; L = text.ToLowerInvariant(); }
        public bool Is(string word) => Kind == K.Word && L == word;
        public bool Sym(string s) => Kind == K.Sym && Text == s;
        public bool Name => Kind == K.Word || Kind == K.Temp;
    }

    abstract class Stmt { }
    sealed class Block : Stmt { public List<Stmt> Body = new List<Stmt>(); }
    sealed class If : Stmt { public List<Tok> Cond; public Stmt Then, Else; }
    sealed class Declare : Stmt { public List<(string Name, string Type, List<Tok> Init)> Vars = new List<(string, string, List<Tok>)>(); }
    sealed class SetVar : Stmt { public string Name; public List<Tok> Expr; }
    sealed class Sql : Stmt { public string Verb; public List<Tok> Toks; }
    sealed class Exec : Stmt { public string Proc; public List<List<Tok>> Args = new List<List<Tok>>(); }
    sealed class Return : Stmt { public List<Tok> Expr; }

    static class Lexer
    {
        static bool WordChar(char c) => char.IsLetterOrDigit(c) || c == '_' || c == '#';

        public static List<Tok> Lex(string s)
        {
            var r = new List<Tok>();
            int i = 0, n = s.Length;
            while (i < n)
            {
                char c = s[i];
                int st = i;
                if (char.IsWhiteSpace(c)) { i++; continue; }
                if (c == '-' && i + 1 < n && s[i + 1] == '-') { while (i < n && s[i] != '\n') i++; continue; }
                // An N prefix is not joined to the string: N'x' gives a word N and then a string,
                // where SQL Server reads one Unicode literal.
                if (c == '\'')
                {
                    var sb = new StringBuilder();
                    for (i++; ; i++)
                    {
                        if (i >= n) throw new SqlError(105, "Unclosed quotation mark after the character string '" + sb + "'.") { Class = 15 };
                        if (s[i] == '\'') { if (i + 1 < n && s[i + 1] == '\'') { sb.Append('\''); i++; continue; } i++; break; }
                        sb.Append(s[i]);
                    }
                    r.Add(new Tok(K.Str, sb.ToString()));
                }
                else if (char.IsDigit(c))
                {
                    while (i < n && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                    r.Add(new Tok(K.Num, s.Substring(st, i - st)));
                }
                else if (c == '@' || c == '#' || char.IsLetter(c) || c == '_')
                {
                    var kind = c == '#' ? K.Temp : K.Word;
                    if (c == '@') { i++; kind = K.Var; if (i < n && s[i] == '@') { i++; kind = K.Sys; } }
                    int b = i;
                    while (i < n && WordChar(s[i])) i++;
                    if (i == st + 1 && c != '#' && !char.IsLetter(c) && c != '_') throw new SqlError(102, "Incorrect syntax near '" + c + "'.") { Class = 15 };
                    r.Add(new Tok(kind, s.Substring(b, i - b)));
                }
                else
                {
                    string two = i + 1 < n ? s.Substring(i, 2) : "";
                    string op = two == "<=" || two == ">=" || two == "<>" || two == "!=" ? two : c.ToString();
                    i += op.Length;
                    r.Add(new Tok(K.Sym, op));
                }
            }
            return r;
        }
    }

    /// <summary>Splits the tokens of one batch into statements.</summary>
    sealed class Parser
    {
        static readonly HashSet<string> Starts = new HashSet<string> {
            "select", "insert", "update", "delete", "if", "else", "begin", "end", "declare", "set", "exec",
            "create", "drop", "return" };
        readonly List<Tok> t;
        int p;
        Parser(List<Tok> toks) { t = toks; }

        public static List<Stmt> Parse(List<Tok> toks)
        {
            var ps = new Parser(toks);
            var r = new List<Stmt>();
            while (ps.SkipSemis()) r.Add(ps.Statement(r.Count == 0));
            return r;
        }

        bool SkipSemis() { while (p < t.Count && t[p].Sym(";")) p++; return p < t.Count; }
        Tok At(int i) => i < t.Count ? t[i] : new Tok(K.Sym, "");
        bool StartsStmt(Tok k) => k.Kind == K.Word && Starts.Contains(k.L);
        static SqlError Near(Tok k) => k.Kind == K.Word && Starts.Contains(k.L) ? new SqlError(156, "Incorrect syntax near the keyword '" + k.Text + "'.") { Class = 15 }
            : new SqlError(102, k.Text == "" ? "Incorrect syntax near the end of the batch." : "Incorrect syntax near '" + k.Text + "'.") { Class = 15 };

        Stmt Statement(bool first)
        {
            var k = t[p];
            if (k.Kind != K.Word) throw Near(k);
            // WHILE, PRINT, RAISERROR, TRY/CATCH, EXECUTE and the like are not recognized: after
            // the first statement they raise error 102, and as the first word they are taken as a
            // procedure name, where SQL Server runs them.
            switch (k.L)
            {
                case "if":
                    {
                        p++;
                        var s = new If { Cond = Scan(null) };
                        if (s.Cond.Count == 0 || !SkipSemis()) throw Near(At(p));
                        s.Then = Statement(false);
                        int save = p;
                        if (SkipSemis() && t[p].Is("else")) { p++; SkipSemis(); s.Else = Statement(false); }
                        else p = save;
                        return s;
                    }
                case "begin":
                    {
                        p++;
                        var b = new Block();
                        while (SkipSemis() && !t[p].Is("end")) b.Body.Add(Statement(false));
                        if (p >= t.Count) throw Near(At(p));
                        p++;
                        return b;
                    }
                case "declare":
                    {
                        p++;
                        var d = new Declare();
                        while (true)
                        {
                            if (At(p).Kind != K.Var) throw Near(At(p));
                            string name = t[p++].L;
                            string type = TypeName();
                            List<Tok> init = null;
                            if (At(p).Sym("=")) { p++; init = Scan(","); }
                            d.Vars.Add((name, type, init));
                            if (!At(p).Sym(",")) break;
                            p++;
                        }
                        return d;
                    }
                case "set":
                    // Only SET @var = expr is parsed; session options such as SET NOCOUNT ON and
                    // compound forms such as +=, which SQL Server accepts, throw here.
                    if (At(p + 1).Kind != K.Var || !At(p + 2).Sym("=")) throw Near(At(p + 1));
                    p += 3;
                    return new SetVar { Name = t[p - 2].L, Expr = Scan(null) };
                case "exec":
                    p++;
                    return ExecStmt();
                case "return":
                    p++;
                    return new Return { Expr = p < t.Count && !t[p].Sym(";") && !StartsStmt(t[p]) ? Scan(null) : null };
                case "create":
                    // CREATE PROCEDURE or FUNCTION is accepted after other statements and takes
                    // the rest of the batch, whereas SQL Server requires it to be the first
                    // statement of the batch.
                    if (At(p + 1).Is("procedure") || At(p + 1).Is("function"))
                    {
                        var all = t.GetRange(p, t.Count - p);
                        p = t.Count;
                        return new Sql { Verb = "create", Toks = all };
                    }
                    return ScanSql();
                case "select":
                case "insert":
                case "update":
                case "delete":
                case "drop":
                    return ScanSql();
                default:
                    if (StartsStmt(k) || !first) throw Near(k);
                    return ExecStmt();
            }
        }

        string TypeName()
        {
            if (!At(p).Name) throw Near(At(p));
            var sb = new StringBuilder(t[p++].L);
            if (At(p).Sym("("))
                for (; p < t.Count; p++) { sb.Append(t[p].L); if (t[p].Sym(")")) { p++; break; } }
            return sb.ToString();
        }

        /// <summary>An expression or a statement's rest: up to a statement keyword (or stop) at depth 0.</summary>
        List<Tok> Scan(string stop)
        {
            int st = p, depth = 0, cases = 0;
            for (; p < t.Count; p++)
            {
                var k = t[p];
                if (k.Sym("(")) depth++;
                else if (k.Sym(")")) { if (--depth < 0) throw Near(k); }
                else if (k.Is("case")) cases++;
                else if (k.Is("end") && cases > 0) cases--;
                else if (depth == 0 && (k.Sym(";") || stop != null && k.Sym(stop) || cases == 0 && StartsStmt(k))) break;
            }
            return t.GetRange(st, p - st);
        }

        Sql ScanSql()
        {
            int st = p++, depth = 0, cases = 0;
            string verb = t[st].L;
            bool seen = false;
            for (; p < t.Count; p++)
            {
                var k = t[p];
                if (k.Sym("(")) depth++;
                else if (k.Sym(")")) depth--;
                else if (k.Is("case")) cases++;
                else if (k.Is("end") && cases > 0) cases--;
                else if (depth == 0 && k.Sym(";")) break;
                else if (depth == 0 && verb == "insert" && k.Is("values")) seen = true;
                else if (depth == 0 && cases == 0 && StartsStmt(k))
                {
                    if (k.L == "select" && verb == "insert" && !seen || k.L == "set" && verb == "update" && !seen) { seen = true; continue; }
                    break;
                }
            }
            return new Sql { Verb = verb, Toks = t.GetRange(st, p - st) };
        }

        Exec ExecStmt()
        {
            var e = new Exec();
            if (!At(p).Name) throw Near(At(p));
            e.Proc = t[p++].Text;
            if (p >= t.Count || t[p].Sym(";") || StartsStmt(t[p])) return e;
            while (true)
            {
                var x = Scan(",");
                if (x.Count == 0) throw Near(At(p));
                e.Args.Add(x);
                if (!At(p).Sym(",")) return e;
                p++;
            }
        }
    }
}
