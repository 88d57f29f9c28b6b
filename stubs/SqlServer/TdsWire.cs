// SQL Server stand-in (not SQL Server): the bytes of the TDS protocol. TdsIn decodes what the
// client sends (LOGIN7 fields, RPC parameters and their values); TdsOut writes the tokens of the
// replies (LOGINACK, ENVCHANGE, COLMETADATA, ROW, DONE*, RETURNSTATUS, ERROR).
using System;
using System.Collections.Generic;
using System.IO;
using System.Numerics;
using System.Text;

namespace SqlServerStandIn
{
    /// <summary>A cursor over one request's bytes (little-endian, as TDS sends them).</summary>
    sealed class TdsIn
    {
        static readonly DateTime Base1900 = new DateTime(1900, 1, 1);
        readonly byte[] b;
        public int Pos;
        public TdsIn(byte[] bytes, int pos = 0) { b = bytes; Pos = pos; }

        public bool AtEnd => Pos >= b.Length;
        public byte U8() => b[Pos++];
        public ushort U16() { var v = BitConverter.ToUInt16(b, Pos); Pos += 2; return v; }
        public int I32() { var v = BitConverter.ToInt32(b, Pos); Pos += 4; return v; }
        public uint U32() { var v = BitConverter.ToUInt32(b, Pos); Pos += 4; return v; }
        public ulong U64() { var v = BitConverter.ToUInt64(b, Pos); Pos += 8; return v; }
        public byte[] Bytes(int n) { var v = new byte[n]; Array.Copy(b, Pos, v, 0, n); Pos += n; return v; }
        public string Chars(int n) { var v = Encoding.Unicode.GetString(b, Pos, n * 2); Pos += n * 2; return v; }
        public string BVarChar() => Chars(U8());
        /// <summary>The rest of the request as UTF-16 text (a SQL batch).</summary>
        public string Rest() => Encoding.Unicode.GetString(b, Pos, b.Length - Pos);

        /// <summary>Skips ALL_HEADERS (TDS 7.2+), which starts SQL batches and RPCs.</summary>
        public void SkipAllHeaders()
        {
            int total = BitConverter.ToInt32(b, Pos);
            if (total >= 4 && Pos + total <= b.Length) Pos += total;
        }

        static Encoding AnsiEncoding()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            return Encoding.GetEncoding(1252);
        }
        static Encoding ansi;

        /// <summary>Reads a TYPE_INFO and the value after it; NULL gives null. Types the client
        /// sends for AddWithValue and SqlParameter.</summary>
        public object TypeAndValue()
        {
            byte type = U8();
            switch (type)
            {
                case 0x30: return U8();                                    // tinyint
                case 0x32: return U8() != 0;                               // bit
                case 0x34: { var v = (short)U16(); return v; }             // smallint
                case 0x38: return I32();                                   // int
                case 0x7F: return (long)U64();                             // bigint
                case 0x3B: { var v = BitConverter.ToSingle(b, Pos); Pos += 4; return v; }
                case 0x3E: { var v = BitConverter.ToDouble(b, Pos); Pos += 8; return v; }
                case 0x3D: return DateTime8();
                case 0x26:                                                  // INTN
                    {
                        U8(); int n = U8();
                        if (n == 0) return null;
                        if (n == 1) return U8();
                        if (n == 2) return (short)U16();
                        if (n == 4) return I32();
                        return (long)U64();
                    }
                case 0x68: { U8(); int n = U8(); return n == 0 ? null : (object)(U8() != 0); }   // BITN
                case 0x6D:                                                  // FLTN
                    {
                        U8(); int n = U8();
                        if (n == 0) return null;
                        if (n == 4) { var v = BitConverter.ToSingle(b, Pos); Pos += 4; return v; }
                        { var v = BitConverter.ToDouble(b, Pos); Pos += 8; return v; }
                    }
                case 0x6A: case 0x6C: case 0x37: case 0x3F:                 // DECIMALN, NUMERICN
                    {
                        U8(); U8(); byte scale = U8(); int n = U8();
                        if (n == 0) return null;
                        bool positive = U8() != 0;
                        var mag = new byte[12];
                        Array.Copy(b, Pos, mag, 0, Math.Min(12, n - 1)); Pos += n - 1;
                        return new decimal(BitConverter.ToInt32(mag, 0), BitConverter.ToInt32(mag, 4), BitConverter.ToInt32(mag, 8), !positive, scale);
                    }
                case 0x6E: case 0x3C: case 0x7A:                            // MONEYN, MONEY, SMALLMONEY
                    {
                        int n = type == 0x3C ? 8 : type == 0x7A ? 4 : (U8() > 0 ? U8() : 0);
                        if (n == 0) return null;
                        if (n == 4) return I32() / 10000m;
                        long hi = I32(); long lo = U32();
                        return ((hi << 32) | lo) / 10000m;
                    }
                case 0x6F:                                                  // DATETIMN
                    {
                        U8(); int n = U8();
                        if (n == 0) return null;
                        if (n == 4) { int days = U16(); int mins = U16(); return Base1900.AddDays(days).AddMinutes(mins); }
                        return DateTime8();
                    }
                case 0x3A: { int days = U16(); int mins = U16(); return Base1900.AddDays(days).AddMinutes(mins); }
                case 0x28: { int n = U8(); return n == 0 ? null : (object)Date3(); }             // DATEN
                case 0x29: case 0x2A: case 0x2B:                            // TIMEN, DATETIME2N, DATETIMEOFFSETN
                    {
                        int scale = U8(); int n = U8();
                        if (n == 0) return null;
                        int tlen = scale <= 2 ? 3 : scale <= 4 ? 4 : 5;
                        long t = 0;
                        for (int i = 0; i < tlen; i++) t |= (long)U8() << (8 * i);
                        for (int i = scale; i < 7; i++) t *= 10;
                        // A time value comes back as a DateTime on the first day of year 1 rather
                        // than as a TimeSpan.
                        if (type == 0x29) return new DateTime(t);
                        var d = Date3().AddTicks(t);
                        // For datetimeoffset the offset minutes are folded into the time and the
                        // offset itself is not kept, so the engine gets a plain DateTime where SQL
                        // Server keeps a datetimeoffset.
                        if (type == 0x2B) d = d.AddMinutes((short)U16());
                        return d;
                    }
                // A uniqueidentifier parameter reaches the engine as upper-case text, not as a
                // GUID value.
                case 0x24: { U8(); int n = U8(); return n == 0 ? null : new Guid(Bytes(16)).ToString().ToUpperInvariant(); }
                case 0xA7: case 0xAF: case 0xE7: case 0xEF: case 0xA5: case 0xAD:   // (n)(var)char, (var)binary
                    {
                        int max = U16();
                        // The collation sent with the parameter is skipped, so char, varchar and
                        // text values are always decoded as code page 1252 (see Decode), where SQL
                        // Server uses the code page of that collation.
                        if (type != 0xA5 && type != 0xAD) Pos += 5;        // collation
                        byte[] data;
                        if (max == 0xFFFF) data = Plp();
                        else { int n = U16(); data = n == 0xFFFF ? null : Bytes(n); }
                        return Decode(type, data);
                    }
                case 0x23: case 0x63: case 0x22:                            // text, ntext, image
                    {
                        I32();
                        if (type != 0x22) Pos += 5;
                        int n = I32();
                        return Decode(type, n == -1 ? null : Bytes(n));
                    }
                case 0xF1:                                                  // xml
                    {
                        if (U8() != 0) { BVarChar(); BVarChar(); Chars(U16()); }
                        var data = Plp();
                        return data == null ? null : Encoding.Unicode.GetString(data);
                    }
                default:
                    throw new SqlError(8009, "The incoming tabular data stream (TDS) remote procedure call (RPC) protocol stream is incorrect. Type 0x" + type.ToString("X2") + " is not supported.") { Class = 16 };
            }
        }

        object Decode(byte type, byte[] data)
        {
            if (data == null) return null;
            if (type == 0xE7 || type == 0xEF || type == 0x63) return Encoding.Unicode.GetString(data);
            if (type == 0xA7 || type == 0xAF || type == 0x23) return (ansi ??= AnsiEncoding()).GetString(data);
            return data;
        }

        byte[] Plp()
        {
            ulong total = U64();
            if (total == ulong.MaxValue) return null;
            var ms = new MemoryStream();
            for (uint n; (n = U32()) != 0;) { ms.Write(b, Pos, (int)n); Pos += (int)n; }
            return ms.ToArray();
        }

        DateTime DateTime8()
        {
            int days = I32(); uint ticks = U32();
            return Base1900.AddDays(days).AddMilliseconds((long)(ticks / 0.3 + 0.5));
        }

        DateTime Date3()
        {
            int days = U8() | U8() << 8 | U8() << 16;
            return DateTime.MinValue.AddDays(days);
        }
    }

    /// <summary>Builds the tokens of one reply.</summary>
    sealed class TdsOut
    {
        static readonly DateTime Base1900 = new DateTime(1900, 1, 1);
        /// <summary>SQL_Latin1_General_CP1_CI_AS.</summary>
        public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        public const ushort DoneMore = 0x01, DoneError = 0x02, DoneCount = 0x10, DoneAttn = 0x20;
        public const ushort CmdSelect = 0xC1, CmdInsert = 0xC3;

        readonly MemoryStream ms = new MemoryStream();
        public byte[] ToArray() => ms.ToArray();

        public void U8(int v) => ms.WriteByte((byte)v);
        public void U16(int v) { U8(v); U8(v >> 8); }
        public void I32(int v) => ms.Write(BitConverter.GetBytes(v));
        public void U64(ulong v) => ms.Write(BitConverter.GetBytes(v));
        public void Raw(byte[] v) => ms.Write(v);
        public void BVarChar(string s, int max = 255)
        {
            s ??= "";
            if (s.Length > max) s = s.Substring(0, max);
            U8(s.Length); Raw(Encoding.Unicode.GetBytes(s));
        }
        public void UsVarChar(string s) { s ??= ""; U16(s.Length); Raw(Encoding.Unicode.GetBytes(s)); }

        /// <summary>Writes a token whose body starts with a USHORT length.</summary>
        void Sized(byte token, Action<TdsOut> body)
        {
            var t = new TdsOut(); body(t); var bytes = t.ToArray();
            U8(token); U16(bytes.Length); Raw(bytes);
        }

        public void EnvChange(byte type, string newValue, string oldValue) =>
            Sized(0xE3, t => { t.U8(type); t.BVarChar(newValue); t.BVarChar(oldValue); });

        public void EnvCollation() =>
            Sized(0xE3, t => { t.U8(7); t.U8(Collation.Length); t.Raw(Collation); t.U8(0); });

        public void LoginAck(byte[] tdsVersionBigEndian) =>
            Sized(0xAD, t => { t.U8(1); t.Raw(tdsVersionBigEndian); t.BVarChar("Microsoft SQL Server"); t.Raw(new byte[] { 16, 0, 0x10, 0x00 }); });

        public void Done(byte token, ushort status, ushort curCmd, long count)
        {
            U8(token); U16(status); U16(curCmd); U64((ulong)count);
        }

        public void ReturnStatus(int v) { U8(0x79); I32(v); }

        public void Error(SqlError e) =>
            Sized(0xAA, t =>
            {
                t.I32(e.Number); t.U8(e.State); t.U8(e.Class); t.UsVarChar(e.Message.Length > 4000 ? e.Message.Substring(0, 4000) : e.Message);
                t.BVarChar("127.0.0.1"); t.BVarChar(e.Procedure); t.I32(e.Line);
            });

        /// <summary>COLMETADATA and ROWs of one SELECT. Strings and binaries go as nvarchar(4000) /
        /// varbinary(8000) unless a value is longer, then as (max) in PLP chunks; decimals get the
        /// precision their values need when the column's is too small.</summary>
        public void Rows(Rows r)
        {
            int n = r.Columns.Count;
            var max = new bool[n];
            var prec = new byte[n];
            for (int c = 0; c < n; c++)
            {
                var col = r.Columns[c];
                prec[c] = Math.Max(col.Precision, Math.Max(col.Scale, (byte)1));
                foreach (var row in r.Values)
                {
                    var v = row[c];
                    if (v is string s && s.Length > 4000 || v is byte[] a && a.Length > 8000) max[c] = true;
                    if (v is decimal d && col.Type == ColumnType.Decimal)
                        prec[c] = (byte)Math.Min(38, Math.Max(prec[c], Magnitude(d, col.Scale).ToString().Length));
                }
            }

            U8(0x81); U16(n);
            for (int c = 0; c < n; c++)
            {
                var col = r.Columns[c];
                // Every column is declared nullable, whatever the engine's table says, while SQL
                // Server reports each column's real nullability.
                I32(0); U16(0x0009);                                       // user type; nullable, read/write
                switch (col.Type)
                {
                    case ColumnType.Int: U8(0x26); U8(4); break;
                    case ColumnType.BigInt: U8(0x26); U8(8); break;
                    case ColumnType.SmallInt: U8(0x26); U8(2); break;
                    case ColumnType.TinyInt: U8(0x26); U8(1); break;
                    case ColumnType.Bit: U8(0x68); U8(1); break;
                    case ColumnType.Float: U8(0x6D); U8(8); break;
                    case ColumnType.Real: U8(0x6D); U8(4); break;
                    case ColumnType.Decimal: U8(0x6A); U8(17); U8(prec[c]); U8(col.Scale); break;
                    case ColumnType.DateTime: U8(0x6F); U8(8); break;
                    case ColumnType.NVarChar: U8(0xE7); U16(max[c] ? 0xFFFF : 8000); Raw(Collation); break;
                    case ColumnType.VarBinary: U8(0xA5); U16(max[c] ? 0xFFFF : 8000); break;
                }
                BVarChar(col.Name, 128);                                   // an identifier's longest
            }

            foreach (var row in r.Values)
            {
                U8(0xD1);
                for (int c = 0; c < n; c++) Value(r.Columns[c], row[c], max[c]);
            }
        }

        void Value(Column col, object v, bool plp)
        {
            switch (col.Type)
            {
                case ColumnType.Int: case ColumnType.BigInt: case ColumnType.SmallInt: case ColumnType.TinyInt:
                    {
                        int size = col.Type == ColumnType.Int ? 4 : col.Type == ColumnType.BigInt ? 8 : col.Type == ColumnType.SmallInt ? 2 : 1;
                        if (v == null) { U8(0); return; }
                        long l = Convert.ToInt64(v);
                        U8(size);
                        for (int i = 0; i < size; i++) U8((int)(l >> (8 * i)));
                        return;
                    }
                case ColumnType.Bit:
                    if (v == null) U8(0); else { U8(1); U8(Convert.ToBoolean(v) ? 1 : 0); }
                    return;
                case ColumnType.Float:
                    if (v == null) U8(0); else { U8(8); Raw(BitConverter.GetBytes(Convert.ToDouble(v))); }
                    return;
                case ColumnType.Real:
                    if (v == null) U8(0); else { U8(4); Raw(BitConverter.GetBytes(Convert.ToSingle(v))); }
                    return;
                case ColumnType.Decimal:
                    {
                        if (v == null) { U8(0); return; }
                        decimal d = Convert.ToDecimal(v);
                        var mag = Magnitude(d, col.Scale).ToByteArray(isUnsigned: true);
                        U8(17); U8(d < 0 ? 0 : 1);
                        var sixteen = new byte[16];
                        Array.Copy(mag, sixteen, Math.Min(16, mag.Length));
                        Raw(sixteen);
                        return;
                    }
                case ColumnType.DateTime:
                    {
                        if (v == null) { U8(0); return; }
                        var d = Convert.ToDateTime(v, System.Globalization.CultureInfo.InvariantCulture);
                        int days = (d.Date - Base1900).Days;
                        long ticks = (long)Math.Round(d.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond);
                        if (ticks >= 300L * 86400) { days++; ticks -= 300L * 86400; }
                        U8(8); I32(days); I32((int)(uint)ticks);
                        return;
                    }
                case ColumnType.NVarChar:
                    Bytes(v == null ? null : Encoding.Unicode.GetBytes(Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture)), plp);
                    return;
                case ColumnType.VarBinary:
                    Bytes((byte[])v, plp);
                    return;
            }
        }

        void Bytes(byte[] data, bool plp)
        {
            if (!plp)
            {
                if (data == null) U16(0xFFFF); else { U16(data.Length); Raw(data); }
                return;
            }
            if (data == null) { U64(ulong.MaxValue); return; }
            U64((ulong)data.Length);
            if (data.Length > 0) { I32(data.Length); Raw(data); }
            I32(0);
        }

        /// <summary>|d| scaled to the given number of decimals, as a whole number.</summary>
        static BigInteger Magnitude(decimal d, int scale)
        {
            d = Math.Abs(decimal.Round(d, Math.Min(scale, 28), MidpointRounding.AwayFromZero));
            int[] bits = decimal.GetBits(d);
            var m = new BigInteger((uint)bits[0]) | new BigInteger((uint)bits[1]) << 32 | new BigInteger((uint)bits[2]) << 64;
            int have = (bits[3] >> 16) & 0xFF;
            return m * BigInteger.Pow(10, scale - have);
        }
    }
}
