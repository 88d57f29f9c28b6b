// SQL Server stand-in's engine (not SQL Server): the values SQL Server converts implicitly.
// Declared types map to SQLite column types and back to result column types; dates are kept as
// one text form 'yyyy-MM-dd HH:mm:ss.fff' and read in the forms us_english reads; text compares
// without regard to case and trailing spaces; the T-SQL functions SQLite lacks are registered here.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    static class Values
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        const string DateFmt = "yyyy-MM-dd HH:mm:ss.fff";
        static readonly string[] DateFormats = { "yyyy-MM-dd HH:mm:ss.FFFFFFF", "yyyy-MM-dd HH:mm", "yyyy-MM-dd", "yyyyMMdd",
            "M/d/yyyy", "M/d/yyyy H:mm:ss.FFFFFFF", "M/d/yyyy H:mm", "M/d/yyyy h:mm:ss tt" };

        /// <summary>An error raised inside a function that SQLite called; the statement's failure reports it.</summary>
        [ThreadStatic] public static SqlError Pending;

        /// <summary>GETDATE() of the running statement: one value for the whole statement, as SQL Server gives.</summary>
        [ThreadStatic] public static DateTime Now;

        public static string DateText(DateTime d) => d.ToString(DateFmt, Inv);

        public static bool TryDate(object v, out DateTime d)
        {
            d = default;
            return v is string s && DateTime.TryParseExact(s.Trim(), DateFormats, Inv, DateTimeStyles.AllowWhiteSpaces, out d);
        }

        static DateTime Date(object v) => TryDate(v, out var d) ? d
            : v is string e && e.Trim() == "" ? new DateTime(1900, 1, 1)
            : v is long || v is double || v is string s && double.TryParse(s, NumberStyles.Float, Inv, out _) ? new DateTime(1900, 1, 1).AddDays(Convert.ToDouble(v, Inv))
            : throw new SqlError(241, "Conversion failed when converting date and/or time from character string.");

        /// <summary>A client's parameter value as SQLite keeps it.</summary>
        public static object FromClient(object v) => v switch
        {
            bool b => b ? 1L : 0L,
            int or long or short or byte => Convert.ToInt64(v),
            float or double or decimal => Convert.ToDouble(v),
            DateTime d => DateText(d),
            _ => v
        };

        /// <summary>The declared type SQL Server gives a client's parameter.</summary>
        public static string TypeOf(object v) => v switch
        {
            bool => "bit", int => "int", long => "bigint", short => "smallint", byte => "tinyint", float => "real", double => "float",
            decimal => "decimal(38,10)", DateTime => "datetime", byte[] => "varbinary(max)", _ => "nvarchar(4000)"
        };

        /// <summary>The kind of a declared type: int (the integer types), decimal, float, datetime, binary or text.</summary>
        public static string Kind(string type, out int p, out int s)
        {
            int i = type.IndexOf('(');
            string b = (i < 0 ? type : type.Substring(0, i)).Trim().ToLowerInvariant();
            var args = i < 0 ? new string[0] : type.Substring(i + 1).TrimEnd(')').Split(',');
            p = args.Length > 0 && int.TryParse(args[0], out var x) ? x : -1;
            s = args.Length > 1 && int.TryParse(args[1], out var y) ? y : 0;
            switch (b)
            {
                case "int": case "integer": case "bigint": case "smallint": case "tinyint": case "bit": return "int";
                case "float": case "real": return "float";
                case "decimal": case "datetime": return b;
                case "varbinary": return "binary";
                default: return "text";
            }
        }

        /// <summary>The SQLite column type that keeps a declared type (its name tells the result type back).</summary>
        public static string Decl(string type)
        {
            string k = Kind(type, out int p, out int s);
            return k == "decimal" ? "decimal_" + p + "_" + s : k == "datetime" ? "datetime_text" : k == "binary" ? "varbinary" : k == "text" ? "varchar" : k;
        }

        /// <summary>The result column for a SQLite declared type made by Decl, or null for a computed value.</summary>
        public static Column ColumnOf(string name, string decl)
        {
            if (string.IsNullOrEmpty(decl) || decl != decl.ToLowerInvariant()) return null;
            var parts = decl.Split('_');
            var c = new Column { Name = name, Type = parts[0] == "int" ? ColumnType.Int : parts[0] == "float" ? ColumnType.Float : parts[0] == "datetime" ? ColumnType.DateTime
                : parts[0] == "varbinary" ? ColumnType.VarBinary : parts[0] == "decimal" ? ColumnType.Decimal : ColumnType.NVarChar };
            if (c.Type == ColumnType.Decimal) { c.Precision = byte.Parse(parts[1]); c.Scale = byte.Parse(parts[2]); }
            return c;
        }

        /// <summary>The result column of a computed value, by the values it took.</summary>
        public static Column ColumnOf(string name, IEnumerable<object> values)
        {
            var v = values.Where(x => x != null).ToList();
            var t = v.Count == 0 || v.All(x => x is long) ? (v.All(x => (long)x == (int)(long)x) ? ColumnType.Int : ColumnType.BigInt)
                : v.All(x => x is long || x is double) ? ColumnType.Float
                : v.All(x => x is string s && s.Length == 23 && TryDate(s, out _)) ? ColumnType.DateTime
                : v.All(x => x is byte[]) ? ColumnType.VarBinary : ColumnType.NVarChar;
            return new Column { Name = name, Type = t };
        }

        /// <summary>A SQLite value as the CLR type of its result column.</summary>
        public static object Clr(object v, Column c)
        {
            if (v == null) return null;
            switch (c.Type)
            {
                case ColumnType.Int: return (int)Convert.ToInt64(Conv(v, "int"));
                case ColumnType.BigInt: return Convert.ToInt64(Conv(v, "int"));
                case ColumnType.Float: return Convert.ToDouble(Conv(v, "float"), Inv);
                case ColumnType.Decimal: return Math.Round(Convert.ToDecimal(Conv(v, "float"), Inv), c.Scale, MidpointRounding.AwayFromZero);
                case ColumnType.DateTime: return Date(v);
                case ColumnType.VarBinary: return v as byte[] ?? System.Text.Encoding.UTF8.GetBytes(Convert.ToString(v, Inv));
                default: return Conv(v, "varchar");
            }
        }

        /// <summary>Converts a value to a declared type as SQL Server does on CAST and on assignment.</summary>
        public static object Conv(object v, string type)
        {
            if (v == null || v is DBNull) return null;
            string k = Kind(type, out int p, out int s);
            string str = v as string;
            switch (k)
            {
                case "int":
                    if (v is double d) return (long)Math.Truncate(d);
                    if (str != null)
                    {
                        str = str.Trim();
                        if (str == "") return 0L;
                        if (!long.TryParse(str, NumberStyles.AllowLeadingSign, Inv, out var l))
                            throw new SqlError(245, "Conversion failed when converting the varchar value '" + str + "' to data type int.");
                        v = l;
                    }
                    return Convert.ToInt64(v);
                case "decimal": case "float":
                    if (str != null && !double.TryParse(str.Trim(), NumberStyles.Float, Inv, out _))
                        throw new SqlError(8114, "Error converting data type varchar to " + (k == "decimal" ? "numeric" : k) + ".");
                    var n = Convert.ToDouble(v, Inv);
                    return k == "decimal" && Math.Abs(n) < 1e28 ? (double)Math.Round((decimal)n, s, MidpointRounding.AwayFromZero) : n;
                case "datetime": return DateText(Date(v));
                case "binary": return v;
                default:
                    if (v is byte[] bytes) return System.Text.Encoding.UTF8.GetString(bytes);
                    string r = v is double f ? f.ToString("0.################", Inv) : Convert.ToString(v, Inv);
                    return p > 0 && r.Length > p ? r.Substring(0, p) : r;
            }
        }

        static int CompareDates(string a, string b)
        {
            if (a.Length == 23 && b.Length == 23 || !TryDate(a, out var x) || !TryDate(b, out var y)) return string.CompareOrdinal(a, b);
            return x.CompareTo(y);
        }

        /// <summary>Runs a function body for SQLite; an error raised in it is kept for the statement's failure.</summary>
        public static object Guard(Func<object> f)
        {
            try { return f(); }
            catch (SqlError e) { Pending = e; throw; }
        }

        public static void Fn(SqliteConnection c, string name, Func<object[], object> f, bool deterministic = true) =>
            c.CreateFunction(name, (object[] a) => Guard(() => f(a.Select(x => x is DBNull ? null : x).ToArray())), deterministic);

        /// <summary>Registers on a catalog's connection the functions and collations of T-SQL that SQLite lacks.</summary>
        public static void Register(SqliteConnection c)
        {
            c.CreateCollation("tstext", (a, b) => string.Compare(a.TrimEnd(' '), b.TrimEnd(' '), Inv, CompareOptions.IgnoreCase));
            c.CreateCollation("tsdate", CompareDates);
            Fn(c, "getdate", a => DateText(Now), false);
            Fn(c, "dateadd", a => !((string)a[0]).Equals("mi", StringComparison.OrdinalIgnoreCase) && !((string)a[0]).Equals("minute", StringComparison.OrdinalIgnoreCase)
                ? throw new SqlError(155, "'" + a[0] + "' is not a recognized dateadd option.")
                : a[1] == null || a[2] == null ? null : DateText(Date(a[2]).AddMinutes(Convert.ToInt64(a[1]))));
            Fn(c, "month", a => a[0] == null ? null : (object)(long)Date(a[0]).Month);
            Fn(c, "charindex", a => a[0] == null || a[1] == null ? null
                : (object)(long)(Convert.ToString(a[1], Inv).IndexOf(Convert.ToString(a[0], Inv), StringComparison.OrdinalIgnoreCase) + 1));
            Fn(c, "tscast", a => Conv(a[0], (string)a[1]));
            Fn(c, "tsfit", a =>
            {
                string s = a[0] as string;
                Kind((string)a[1], out int n, out _);
                if (s == null || s.Length <= n) return a[0];
                if (s.Substring(n).Trim(' ') == "") return s.Substring(0, n);
                throw new SqlError(2628, "String or binary data would be truncated in table '" + a[2] + "', column '" + a[3] + "'. Truncated value: '" + s.Substring(0, n) + "'.");
            });
            Fn(c, "tsdup", a => throw new SqlError((int)(long)a[0], (string)a[1] + " The duplicate key value is ("
                + string.Join(", ", a.Skip(2).Select(x => x == null ? "<NULL>" : Convert.ToString(x, Inv))) + ").") { Class = 14 });
        }
    }
}
