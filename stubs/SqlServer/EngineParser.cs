// SQL Server stand-in's engine (not SQL Server): splits T-SQL text into tokens and a batch into
// statements (IF/ELSE, BEGIN/END, DECLARE, SET, EXEC, RETURN and the SQL statements that SQLite
// runs after translation), for batches written with or without ';'.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SqlServerStandIn
{
    enum K { Word, Quoted, Var, Sys, Str, Num, Sym, Temp, Bin }

    sealed class Tok
    {
        public K Kind;
        public string Text, L;
        public Tok(K kind, string text) { Kind = kind; Text = text; L = text.ToLowerInvariant(); }
        public bool Is(string word) => Kind == K.Word && L == word;
        public bool Sym(string s) => Kind == K.Sym && Text == s;
        public bool Name => Kind == K.Word || Kind == K.Quoted || Kind == K.Temp;
    }

    abstract class Stmt { }
    sealed class Block : Stmt { public List<Stmt> Body = new List<Stmt>(); }
    sealed class If : Stmt { public List<Tok> Cond; public Stmt Then, Else; public bool Loop; }
    sealed class Declare : Stmt { public List<(string Name, string Type, List<Tok> Init)> Vars = new List<(string, string, List<Tok>)>(); }
    sealed class SetVar : Stmt { public string Name; public List<Tok> Expr; }
    sealed class Sql : Stmt { public string Verb; public List<Tok> Toks; }
    sealed class Exec : Stmt { public string Proc, Ret; public List<(string Name, List<Tok> Expr)> Args = new List<(string, List<Tok>)>(); }
    sealed class Return : Stmt { public List<Tok> Expr; }

    static class Lexer
    {
        static bool WordChar(char c) => char.IsLetterOrDigit(c) || c == '_' || c == '$' || c == '#';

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
                if (c == '/' && i + 1 < n && s[i + 1] == '*') { int j = s.IndexOf("*/", i + 2, StringComparison.Ordinal); i = j < 0 ? n : j + 2; continue; }
                if ((c == 'N' || c == 'n') && i + 1 < n && s[i + 1] == '\'') { i++; c = '\''; }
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
                else if (c == '[' || c == '"')
                {
                    int j = s.IndexOf(c == '[' ? ']' : '"', i + 1);
                    if (j < 0) throw new SqlError(105, "Unclosed quotation mark after the character string '" + s.Substring(i + 1) + "'.") { Class = 15 };
                    r.Add(new Tok(K.Quoted, s.Substring(i + 1, j - i - 1)));
                    i = j + 1;
                }
                else if (c == '0' && i + 1 < n && (s[i + 1] == 'x' || s[i + 1] == 'X'))
                {
                    for (i += 2; i < n && Uri.IsHexDigit(s[i]); i++) { }
                    r.Add(new Tok(K.Bin, s.Substring(st + 2, i - st - 2)));
                }
                else if (char.IsDigit(c) || c == '.' && i + 1 < n && char.IsDigit(s[i + 1]))
                {
                    while (i < n && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                    if (i + 1 < n && (s[i] == 'e' || s[i] == 'E') && (char.IsDigit(s[i + 1]) || (s[i + 1] == '-' || s[i + 1] == '+') && i + 2 < n && char.IsDigit(s[i + 2])))
                        for (i += 2; i < n && char.IsDigit(s[i]); i++) { }
                    r.Add(new Tok(K.Num, s.Substring(st, i - st)));
                }
                else if (c == '@' || c == '#' || char.IsLetter(c) || c == '_')
                {
                    var kind = c == '#' ? K.Temp : K.Word;
                    if (c == '@') { i++; kind = K.Var; if (i < n && s[i] == '@') { i++; kind = K.Sys; } }
                    int b = i;
                    while (i < n && (WordChar(s[i]) || s[i] == '@' && kind == K.Var)) i++;
                    if (i == st + 1 && c != '#' && !char.IsLetter(c) && c != '_') throw new SqlError(102, "Incorrect syntax near '" + c + "'.") { Class = 15 };
                    r.Add(new Tok(kind, s.Substring(b, i - b)));
                }
                else
                {
                    string two = i + 1 < n ? s.Substring(i, 2) : "";
                    string op = two == "<=" || two == ">=" || two == "<>" || two == "!=" || two == "+=" || two == "-=" || two == "!<" || two == "!>" ? two : c.ToString();
                    i += op.Length;
                    r.Add(new Tok(K.Sym, op == "!<" ? ">=" : op == "!>" ? "<=" : op));
                }
            }
            return r;
        }
    }

    /// <summary>Splits the tokens of one batch into statements.</summary>
    sealed class Parser
    {
        static readonly HashSet<string> Starts = new HashSet<string> {
            "select", "insert", "update", "delete", "if", "else", "begin", "end", "declare", "set", "exec", "execute",
            "create", "alter", "drop", "return", "truncate", "print", "while", "use", "go", "commit", "rollback" };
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
        static SqlError Near(Tok k) => new SqlError(102, "Incorrect syntax near '" + (k.Text == "" ? "end of batch" : k.Text) + "'.") { Class = 15 };

        Stmt Statement(bool first)
        {
            var k = t[p];
            if (k.Kind != K.Word && k.Kind != K.Quoted) throw Near(k);
            switch (k.Kind == K.Word ? k.L : "")
            {
                case "if":
                case "while":
                    {
                        p++;
                        var s = new If { Loop = k.L == "while", Cond = Scan(null) };
                        if (s.Cond.Count == 0 || !SkipSemis()) throw Near(At(p));
                        s.Then = Statement(false);
                        int save = p;
                        if (!s.Loop && SkipSemis() && t[p].Is("else")) { p++; SkipSemis(); s.Else = Statement(false); }
                        else p = save;
                        return s;
                    }
                case "begin":
                    {
                        p++;
                        if (At(p).Is("tran") || At(p).Is("transaction")) { p++; if (At(p).Name && !StartsStmt(At(p))) p++; return new Block(); }
                        var b = new Block();
                        while (SkipSemis() && !t[p].Is("end")) b.Body.Add(Statement(false));
                        if (p >= t.Count) throw Near(At(p));
                        p++;
                        return b;
                    }
                case "commit":
                case "rollback":
                    p++;
                    if (At(p).Is("tran") || At(p).Is("transaction")) p++;
                    if (At(p).Name && !StartsStmt(At(p))) p++;
                    return new Block();
                case "declare":
                    {
                        p++;
                        var d = new Declare();
                        while (true)
                        {
                            if (At(p).Kind != K.Var) throw Near(At(p));
                            string name = t[p++].L;
                            if (At(p).Is("as")) p++;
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
                    if (At(p + 1).Kind == K.Var)
                    {
                        var s = new SetVar { Name = t[p + 1].L };
                        var op = At(p + 2);
                        p += 3;
                        s.Expr = Scan(null);
                        if (op.Text == "+=" || op.Text == "-=")
                            s.Expr = new[] { new Tok(K.Var, s.Name), new Tok(K.Sym, op.Text.Substring(0, 1)), new Tok(K.Sym, "(") }.Concat(s.Expr).Append(new Tok(K.Sym, ")")).ToList();
                        else if (op.Text != "=") throw Near(op);
                        return s;
                    }
                    else
                    {
                        int st = p++;
                        while (p < t.Count && !t[p].Sym(";") && !StartsStmt(t[p])) { bool last = t[p].Is("on") || t[p].Is("off"); p++; if (last) break; }
                        return new Sql { Verb = "set", Toks = t.GetRange(st, p - st) };
                    }
                case "exec":
                case "execute":
                    p++;
                    return ExecStmt();
                case "return":
                    p++;
                    return new Return { Expr = p < t.Count && !t[p].Sym(";") && !StartsStmt(t[p]) ? Scan(null) : null };
                case "create":
                case "alter":
                    if (At(p + 1).Is("proc") || At(p + 1).Is("procedure") || At(p + 1).Is("function"))
                    {
                        var all = t.GetRange(p, t.Count - p);
                        p = t.Count;
                        return new Sql { Verb = "create", Toks = all };
                    }
                    return ScanSql();
                case "print":
                    p++;
                    Scan(null);
                    return new Block();
                case "use":
                case "go":
                    p += k.L == "use" ? 2 : 1;
                    return new Block();
                case "select":
                case "insert":
                case "update":
                case "delete":
                case "drop":
                case "truncate":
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
                    var prev = t[p - 1];
                    if (k.L == "select" && (prev.Is("union") || prev.Is("all") || prev.Is("except") || prev.Is("intersect"))) continue;
                    if (k.L == "select" && verb == "insert" && !seen || k.L == "set" && verb == "update" && !seen) { seen = true; continue; }
                    break;
                }
            }
            return new Sql { Verb = verb, Toks = t.GetRange(st, p - st) };
        }

        Exec ExecStmt()
        {
            var e = new Exec();
            if (At(p).Kind == K.Var && At(p + 1).Sym("=")) { e.Ret = t[p].L; p += 2; }
            if (!At(p).Name) throw Near(At(p));
            e.Proc = t[p++].Text;
            while (At(p).Sym(".") && At(p + 1).Name) { e.Proc = t[p + 1].Text; p += 2; }
            if (p >= t.Count || t[p].Sym(";") || StartsStmt(t[p])) return e;
            while (true)
            {
                string name = null;
                if (At(p).Kind == K.Var && At(p + 1).Sym("=")) { name = t[p].L; p += 2; }
                var x = Scan(",");
                if (x.Count > 0 && (x[x.Count - 1].Is("output") || x[x.Count - 1].Is("out"))) x.RemoveAt(x.Count - 1);
                if (x.Count == 0) throw Near(At(p));
                e.Args.Add((name, x));
                if (!At(p).Sym(",")) return e;
                p++;
            }
        }
    }
}
