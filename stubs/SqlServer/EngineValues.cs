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
        static readonly string[] DateFormats = {
            "yyyy-MM-dd HH:mm:ss.FFFFFFF", "yyyy-MM-dd HH:mm", "yyyy-MM-dd", "yyyy-MM-ddTHH:mm:ss.FFFFFFF", "yyyyMMdd", "yyyyMMdd HH:mm:ss.FFFFFFF",
            "yyyyMMdd HH:mm", "M/d/yyyy", "M/d/yyyy H:mm:ss.FFFFFFF", "M/d/yyyy H:mm", "M/d/yyyy h:mm:ss tt", "M/d/yyyy h:mm tt",
            "M-d-yyyy", "M-d-yyyy H:mm:ss.FFFFFFF", "M-d-yyyy H:mm", "MMM d yyyy h:mmtt", "MMM d yyyy", "HH:mm:ss.FFFFFFF", "HH:mm" };

        /// <summary>An error raised inside a function that SQLite called; the statement's failure reports it.</summary>
        [ThreadStatic] public static SqlError Pending;

        /// <summary>GETDATE() of the running statement: one value for the whole statement, as SQL Server gives.</summary>
        [ThreadStatic] public static DateTime Now;

        public static string DateText(DateTime d) => d.ToString(DateFmt, Inv);

        public static bool TryDate(object v, out DateTime d)
        {
            d = default;
            if (v is string s)
                return DateTime.TryParseExact(s.Trim(), DateFormats, Inv, DateTimeStyles.AllowWhiteSpaces | DateTimeStyles.NoCurrentDateDefault, out d)
                    && (d.Year > 1 || (d = d.AddYears(1899)) != default);
            return false;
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

        /// <summary>The kind of a declared type: int, bigint, smallint, tinyint, bit, decimal, float, real, datetime, binary or text.</summary>
        public static string Kind(string type, out int p, out int s)
        {
            int i = type.IndexOf('(');
            string b = (i < 0 ? type : type.Substring(0, i)).Trim().ToLowerInvariant();
            var args = i < 0 ? new string[0] : type.Substring(i + 1).TrimEnd(')').Split(',');
            p = args.Length > 0 && int.TryParse(args[0], out var x) ? x : b == "decimal" || b == "numeric" ? 18 : -1;
            s = args.Length > 1 && int.TryParse(args[1], out var y) ? y : 0;
            switch (b)
            {
                case "int": case "integer": case "bigint": case "smallint": case "tinyint": case "bit": case "float": case "real": return b == "integer" ? "int" : b;
                case "decimal": case "numeric": return "decimal";
                case "money": p = 19; s = 4; return "decimal";
                case "smallmoney": p = 10; s = 4; return "decimal";
                case "datetime": case "smalldatetime": case "datetime2": return "datetime";
                case "date": return "date";
                case "varbinary": case "binary": case "image": return "binary";
                default: return "text";
            }
        }

        /// <summary>The SQLite column type that keeps a declared type (its name tells the result type back).</summary>
        public static string Decl(string type)
        {
            string k = Kind(type, out int p, out int s);
            return k == "decimal" ? "decimal_" + p + "_" + s : k == "datetime" || k == "date" ? k + "_text" : k == "binary" ? "varbinary" : k == "text" ? "varchar" : k;
        }

        /// <summary>The result column for a SQLite declared type made by Decl, or null for a computed value.</summary>
        public static Column ColumnOf(string name, string decl)
        {
            if (string.IsNullOrEmpty(decl) || decl != decl.ToLowerInvariant()) return null;
            var c = new Column { Name = name };
            var parts = decl.Split('_');
            switch (parts[0])
            {
                case "int": c.Type = ColumnType.Int; break;
                case "bigint": c.Type = ColumnType.BigInt; break;
                case "smallint": c.Type = ColumnType.SmallInt; break;
                case "tinyint": c.Type = ColumnType.TinyInt; break;
                case "bit": c.Type = ColumnType.Bit; break;
                case "float": c.Type = ColumnType.Float; break;
                case "real": c.Type = ColumnType.Real; break;
                case "decimal": c.Type = ColumnType.Decimal; c.Precision = byte.Parse(parts[1]); c.Scale = byte.Parse(parts[2]); break;
                case "datetime": case "date": c.Type = ColumnType.DateTime; break;
                case "varbinary": c.Type = ColumnType.VarBinary; break;
                default: c.Type = ColumnType.NVarChar; break;
            }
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
                case ColumnType.BigInt: return Convert.ToInt64(Conv(v, "bigint"));
                case ColumnType.SmallInt: return (short)Convert.ToInt64(Conv(v, "int"));
                case ColumnType.TinyInt: return (byte)Convert.ToInt64(Conv(v, "int"));
                case ColumnType.Bit: return Convert.ToInt64(Conv(v, "bit")) != 0;
                case ColumnType.Float: return Convert.ToDouble(Conv(v, "float"), Inv);
                case ColumnType.Real: return (float)Convert.ToDouble(Conv(v, "float"), Inv);
                case ColumnType.Decimal: return Math.Round(Convert.ToDecimal(Conv(v, "float"), Inv), c.Scale, MidpointRounding.AwayFromZero);
                case ColumnType.DateTime: return Date(v);
                case ColumnType.VarBinary: return v as byte[] ?? System.Text.Encoding.UTF8.GetBytes(Convert.ToString(v, Inv));
                default: return Conv(v, "varchar(max)");
            }
        }

        /// <summary>Converts a value to a declared type as SQL Server does on CAST and on assignment.</summary>
        public static object Conv(object v, string type, long style = 0)
        {
            if (v == null || v is DBNull) return null;
            string k = Kind(type, out int p, out int s);
            string str = v as string;
            switch (k)
            {
                case "int": case "bigint": case "smallint": case "tinyint": case "bit":
                    if (v is double d) return k == "bit" ? (d != 0 ? 1L : 0L) : (long)Math.Truncate(d);
                    if (str != null)
                    {
                        str = str.Trim();
                        if (str == "") return 0L;
                        if (k == "bit" && bool.TryParse(str, out var b)) return b ? 1L : 0L;
                        if (!long.TryParse(str, NumberStyles.AllowLeadingSign, Inv, out var l))
                            throw new SqlError(245, "Conversion failed when converting the varchar value '" + str + "' to data type " + k + ".");
                        v = l;
                    }
                    return k == "bit" ? (Convert.ToInt64(v) != 0 ? 1L : 0L) : Convert.ToInt64(v);
                case "decimal": case "float": case "real":
                    if (str != null && !double.TryParse(str.Trim(), NumberStyles.Float, Inv, out _))
                        throw new SqlError(8114, "Error converting data type varchar to " + (k == "decimal" ? "numeric" : k) + ".");
                    var n = Convert.ToDouble(v, Inv);
                    return k == "decimal" && Math.Abs(n) < 1e28 ? (double)Math.Round((decimal)n, s, MidpointRounding.AwayFromZero) : n;
                case "datetime": return DateText(Date(v));
                case "date": return DateText(Date(v).Date);
                case "binary": return v;
                default:
                    if (v is byte[] bytes) return System.Text.Encoding.UTF8.GetString(bytes);
                    string r = v is double f ? f.ToString("0.################", Inv) : Convert.ToString(v, Inv);
                    if (style > 0 && r.Length == 23 && TryDate(r, out var dt))
                        r = dt.ToString(style == 103 ? "dd/MM/yyyy" : style == 101 ? "MM/dd/yyyy" : style == 112 ? "yyyyMMdd" : style == 108 ? "HH:mm:ss" : style == 120 ? "yyyy-MM-dd HH:mm:ss" : DateFmt, Inv);
                    return p > 0 && r.Length > p ? r.Substring(0, p) : r;
            }
        }

        static long DatePart(string part, DateTime d)
        {
            switch (part.ToLowerInvariant())
            {
                case "year": case "yy": case "yyyy": return d.Year;
                case "quarter": case "qq": case "q": return (d.Month + 2) / 3;
                case "month": case "mm": case "m": return d.Month;
                case "dayofyear": case "dy": case "y": return d.DayOfYear;
                case "day": case "dd": case "d": return d.Day;
                case "weekday": case "dw": return (int)d.DayOfWeek + 1;
                case "hour": case "hh": return d.Hour;
                case "minute": case "mi": case "n": return d.Minute;
                case "second": case "ss": case "s": return d.Second;
                case "millisecond": case "ms": return d.Millisecond;
                default: throw new SqlError(155, "'" + part + "' is not a recognized datepart option.");
            }
        }

        static DateTime DateAdd(string part, long n, DateTime d)
        {
            switch (part.ToLowerInvariant())
            {
                case "year": case "yy": case "yyyy": return d.AddYears((int)n);
                case "quarter": case "qq": case "q": return d.AddMonths(3 * (int)n);
                case "month": case "mm": case "m": return d.AddMonths((int)n);
                case "week": case "wk": case "ww": return d.AddDays(7 * n);
                case "hour": case "hh": return d.AddHours(n);
                case "minute": case "mi": case "n": return d.AddMinutes(n);
                case "second": case "ss": case "s": return d.AddSeconds(n);
                case "millisecond": case "ms": return d.AddMilliseconds(n);
                default: DatePart(part, d); return d.AddDays(n);
            }
        }

        static long DateDiff(string part, DateTime a, DateTime b)
        {
            switch (part.ToLowerInvariant())
            {
                case "year": case "yy": case "yyyy": return b.Year - a.Year;
                case "quarter": case "qq": case "q": return b.Year * 4 + (b.Month - 1) / 3 - a.Year * 4 - (a.Month - 1) / 3;
                case "month": case "mm": case "m": return b.Year * 12 + b.Month - a.Year * 12 - a.Month;
                case "week": case "wk": case "ww": return (b.Date.AddDays(-(int)b.DayOfWeek) - a.Date.AddDays(-(int)a.DayOfWeek)).Days / 7;
                case "hour": case "hh": return b.Ticks / TimeSpan.TicksPerHour - a.Ticks / TimeSpan.TicksPerHour;
                case "minute": case "mi": case "n": return b.Ticks / TimeSpan.TicksPerMinute - a.Ticks / TimeSpan.TicksPerMinute;
                case "second": case "ss": case "s": return b.Ticks / TimeSpan.TicksPerSecond - a.Ticks / TimeSpan.TicksPerSecond;
                case "millisecond": case "ms": return b.Ticks / TimeSpan.TicksPerMillisecond - a.Ticks / TimeSpan.TicksPerMillisecond;
                default: DatePart(part, a); return (b.Date - a.Date).Days;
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
            Fn(c, "getutcdate", a => DateText(Now.ToUniversalTime()), false);
            Fn(c, "dateadd", a => a[1] == null || a[2] == null ? null : DateText(DateAdd((string)a[0], Convert.ToInt64(a[1]), Date(a[2]))));
            Fn(c, "datediff", a => a[1] == null || a[2] == null ? null : (object)DateDiff((string)a[0], Date(a[1]), Date(a[2])));
            Fn(c, "datepart", a => a[1] == null ? null : (object)DatePart((string)a[0], Date(a[1])));
            foreach (var part in new[] { "year", "month", "day" }) Fn(c, part, a => a[0] == null ? null : (object)DatePart(part, Date(a[0])));
            Fn(c, "len", a => a[0] == null ? null : (object)(long)Convert.ToString(Conv(a[0], "varchar")).TrimEnd(' ').Length);
            Fn(c, "charindex", a => a[0] == null || a[1] == null ? null : (object)(long)(Convert.ToString(a[1], Inv).IndexOf(Convert.ToString(a[0], Inv),
                Math.Max(0, Math.Min(Convert.ToString(a[1], Inv).Length, a.Length > 2 ? (int)Convert.ToInt64(a[2]) - 1 : 0)), StringComparison.OrdinalIgnoreCase) + 1));
            Fn(c, "tsleft", a => a[0] == null || a[1] == null ? null : new string(((string)Conv(a[0], "varchar")).Take((int)Convert.ToInt64(a[1])).ToArray()));
            Fn(c, "tsright", a => a[0] == null || a[1] == null ? null : new string(((string)Conv(a[0], "varchar")).Reverse().Take((int)Convert.ToInt64(a[1])).Reverse().ToArray()));
            Fn(c, "tscast", a => Conv(a[0], (string)a[1], a.Length > 2 && a[2] != null ? Convert.ToInt64(a[2]) : 0));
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
