// Stand-in for the in-house ADO wrapper over the host's SQL Server connection (SQL handed on to SQLite
// through Connection): Ado reports failures through LastError, AdoCommand runs parameterised SQL.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace AdoWrapper
{
    public enum adoDataType { VARCHAR, INTEGER, NUMERIC, DATETIME, BINARY, BOOLEAN, ADDouble, ADDecimal }

    public class Ado
    {
        public Ado(Connection connection) { Connection = connection; }

        public Connection Connection { get; }

        public string LastError { get; set; }

        internal bool Try(Action action)
        {
            try { action(); LastError = null; return true; }
            catch (Exception e) { LastError = e.Message; return false; }
        }

        public bool Execute(string sql) => Try(() => Connection.Execute(sql));

        public bool QueryForTable(string sql, ref DataTable dt)
        {
            DataTable res = null;
            bool ok = Try(() => res = Connection.Query(sql));
            dt = res;
            return ok;
        }

        public bool QueryForDataset(string sql, ref DataSet ds)
        {
            DataSet res = null;
            bool ok = Try(() => res = Connection.QueryDataSet(sql));
            ds = res;
            return ok;
        }

        public object QueryForSingleValue(string sql)
        {
            object res = null;
            Try(() => res = Connection.Scalar(sql));
            return res;
        }
    }

    /// <summary>An ADO parameter; GetAxRef() gives the object whose Precision and NumericScale are set late-bound.</summary>
    public class AdoParameter
    {
        public string Name { get; set; }
        public object Value { get; set; }
        public adoDataType Type { get; set; }
        public int Size { get; set; }
        public int Precision { get; set; }
        public int NumericScale { get; set; }

        public object GetAxRef() => this;

        /// <summary>The value as the server stores it: numbers rounded to NumericScale.</summary>
        internal object Stored()
        {
            if (Value == null || Value is DBNull) return DBNull.Value;
            switch (Type)
            {
                case adoDataType.NUMERIC:
                case adoDataType.ADDouble:
                case adoDataType.ADDecimal:
                    decimal d = Convert.ToDecimal(Value);
                    return NumericScale > 0 ? Math.Round(d, NumericScale, MidpointRounding.AwayFromZero) : d;
                case adoDataType.INTEGER: return Convert.ToInt32(Value);
                case adoDataType.BOOLEAN: return Convert.ToBoolean(Value);
                case adoDataType.DATETIME: return Convert.ToDateTime(Value);
                case adoDataType.VARCHAR: return Convert.ToString(Value);
                default: return Value;
            }
        }
    }

    public class AdoCommand
    {
        private readonly Ado _ado;
        private readonly List<AdoParameter> _parameters = new List<AdoParameter>();

        public AdoCommand(Ado ado) { _ado = ado; }

        public string CommandText { get; set; }

        public string LastError { get; private set; }

        public AdoParameter AddParameter(string name, object value, adoDataType type, int size)
        {
            var p = new AdoParameter { Name = name, Value = value, Type = type, Size = size };
            _parameters.Add(p);
            return p;
        }

        private KeyValuePair<string, object>[] Args() =>
            _parameters.Select(p => new KeyValuePair<string, object>(p.Name, p.Stored())).ToArray();

        private bool Run(Action action)
        {
            bool ok = _ado.Try(action);
            LastError = _ado.LastError;
            return ok;
        }

        public bool Execute() => Run(() => _ado.Connection.Execute(CommandText, Args()));

        public bool ExecuteQuery(ref DataSet ds)
        {
            DataSet res = null;
            bool ok = Run(() => res = _ado.Connection.QueryDataSet(CommandText, Args()));
            ds = res;
            return ok;
        }
    }
}
