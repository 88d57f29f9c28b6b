// SQL Server stand-in (not SQL Server): the values that pass between the TDS front (Tds*.cs,
// Program.cs) and the engine that runs the T-SQL on SQLite (Engine*.cs).
using System;
using System.Collections.Generic;

namespace SqlServerStandIn
{
    /// <summary>A parameter as the client sent it: name without '@'; Value null for NULL.
    /// Value types: int, long, short, byte, bool, double, float, decimal, DateTime, string, byte[].</summary>
    public sealed class Parameter
    {
        public string Name;
        public object Value;
    }

    public enum ColumnType { Int, BigInt, SmallInt, TinyInt, Bit, Float, Real, Decimal, DateTime, NVarChar, VarBinary }

    public sealed class Column
    {
        public string Name;
        public ColumnType Type;
        public byte Precision = 18, Scale;
    }

    public abstract class Result { }

    /// <summary>The rows of one SELECT. Each value is null or the CLR type of its column:
    /// int, long, short, byte, bool, double, float, decimal, DateTime, string, byte[].</summary>
    public sealed class Rows : Result
    {
        public List<Column> Columns = new List<Column>();
        public List<object[]> Values = new List<object[]>();
    }

    /// <summary>Rows affected by one INSERT, UPDATE or DELETE.</summary>
    public sealed class RowCount : Result
    {
        public int Count;
    }

    /// <summary>An error as SQL Server reports it (number, class, state and message wording).</summary>
    public sealed class SqlError : Exception
    {
        public int Number;
        public byte Class = 16;
        public byte State = 1;
        public string Procedure = "";
        public int Line = 1;
        public SqlError(int number, string message) : base(message) { Number = number; }
    }

    /// <summary>One client connection: its database (the login's catalog) and whatever the engine
    /// keeps for it between requests (State, e.g. the last identity).</summary>
    public sealed class Session
    {
        public string Catalog;
        public object State;
    }

    /// <summary>What one request produced, in order; Error stops the request where it happened.</summary>
    public sealed class Execution
    {
        public List<Result> Results = new List<Result>();
        public SqlError Error;
        public int? ReturnStatus;
    }
}
