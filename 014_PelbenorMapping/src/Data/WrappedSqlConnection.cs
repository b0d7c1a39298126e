/*
 * Opens its own SqlConnection when constructed and sends every query and statement through the
 * private Run helper. Run builds a SqlCommand, translates table prefixes unless
 * DisableAutoPrefixMapping is set, binds the QueryParameter list, and enlists the command in this
 * connection's transaction while one is active. SQL failures are caught there and kept as the last
 * error message, so the query and execute methods report them as false or a default value, and a
 * successful call clears the message. Only one transaction can be active at a time, and Dispose
 * rolls back an open one before closing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Pelbenor.Mapping.SQL;

namespace Pelbenor.Mapping.Data
{
    /// <summary>
    /// An independent connection to the host's database through SqlClient, with its own transaction, for
    /// work that must not join the host's shared connection.
    /// </summary>
    public class WrappedSqlConnection : IPelbenorDBConnection
    {
        private readonly SqlConnection _con;
        private WrappedSqlTransaction _trans;
        private string _lastError;

        public WrappedSqlConnection(string connectionString)
        {
            _con = new SqlConnection(connectionString);
            // The connection opens here, so a bad connection string or an unreachable server
            // throws from the constructor rather than from the first query.
            _con.Open();
        }

        public bool DisableAutoPrefixMapping { get; set; }

        public List<PrefixMapping> PrefixMappings { get; set; }

        public bool IsTransActive => _trans != null && _trans.IsActive;

        /// <summary>
        /// The copy gets the same connection string and the same PrefixMappings list but not
        /// DisableAutoPrefixMapping, so it starts with prefix translation on and has its own
        /// transaction state.
        /// </summary>
        public IPelbenorDBConnection CreateNewConnection() => new WrappedSqlConnection(_con.ConnectionString) { PrefixMappings = PrefixMappings };

        public string TranslateTablePrefix(string tableNameWithPrefix)
            => PrefixMappingSingleton.Get().ReplacePrefixes(tableNameWithPrefix, PrefixMappings, this);

        public string GetLastErrorMessage(string fallbackMessage = "")
            => string.IsNullOrWhiteSpace(_lastError) ? fallbackMessage : _lastError;

        public IPelbenorDBTransaction BeginTransaction()
        {
            if (IsTransActive)
                throw new Exception("Transaction already active. Can not start multiple transactions");
            // Storing the transaction in _trans is what makes IsTransActive true and makes Run
            // enlist later commands in it.
            return _trans = new WrappedSqlTransaction(_con.BeginTransaction());
        }

        /// <summary>
        /// While a transaction is active the caller gets a DummyTransaction, and its commands still
        /// join the outer transaction because Run enlists every command in _trans.
        /// </summary>
        public IPelbenorDBTransaction SafeBeginTransaction() => IsTransActive ? new DummyTransaction() : BeginTransaction();

        public bool QueryForDataTable(string sql, out DataTable dt) => QueryForDataTable(sql, null, out dt);

        public bool QueryForDataTable(string sql, List<QueryParameter> queryParams, out DataTable dt)
        {
            dt = null;
            if (!QueryForDataSet(sql, queryParams, out DataSet ds))
                return false;
            // A statement that returns no result set still counts as success and yields an empty
            // table, so dt is never null when the method returns true.
            dt = ds.Tables.Count > 0 ? ds.Tables[0] : new DataTable();
            return true;
        }

        public bool QueryForDataSet(string sql, out DataSet ds) => QueryForDataSet(sql, null, out ds);

        public T QuerySingleValue<T>(string sql, T defaultValue) => QuerySingleValue(sql, null, defaultValue);

        public T QuerySingleValue<T>(string sql, List<QueryParameter> queryParams, T defaultValue)
        {
            // No rows, a NULL first cell or a failed query all give defaultValue; for example, MAX
            // over an empty table returns DBNull. A value that ChangeType cannot convert throws,
            // because this conversion happens outside Run's error capture.
            if (QueryForDataTable(sql, queryParams, out DataTable dt) && dt.Rows.Count > 0 && dt.Rows[0][0] != DBNull.Value)
                return (T)Convert.ChangeType(dt.Rows[0][0], typeof(T));
            return defaultValue;
        }

        public bool Execute(string sql) => Execute(sql, null);

        public bool Execute(string sql, List<QueryParameter> qParams)
        {
            return Run(sql, qParams, cmd => cmd.ExecuteNonQuery());
        }

        public void Dispose()
        {
            if (IsTransActive)
                _trans.RollBack();
            _con.Dispose();
        }

        private bool QueryForDataSet(string sql, List<QueryParameter> queryParams, out DataSet ds)
        {
            var result = new DataSet();
            // Fill runs inside Run, so any failure is recorded in _lastError and ds comes back
            // null.
            ds = Run(sql, queryParams, cmd => new SqlDataAdapter(cmd).Fill(result)) ? result : null;
            return ds != null;
        }

        private bool Run(string sql, List<QueryParameter> queryParams, Action<SqlCommand> action)
        {
            try
            {
                // SqlClient refuses to run a command on a connection with a pending transaction
                // unless the command carries that transaction, hence the IsTransActive check.
                using (var cmd = new SqlCommand(DisableAutoPrefixMapping ? sql : TranslateTablePrefix(sql), _con, IsTransActive ? _trans.SQLTransReference : null))
                {
                    // A null parameter list means no parameters. A null Value becomes DBNull,
                    // because SqlClient treats a parameter whose Value is null as not supplied.
                    foreach (var p in queryParams ?? new List<QueryParameter>())
                        cmd.Parameters.Add(p.Name, p.GetSQLDBType(), p.GetParameterLength()).Value = p.Value ?? DBNull.Value;
                    action(cmd);
                }
                // Clearing the message on success makes GetLastErrorMessage describe only the most
                // recent call.
                _lastError = null;
                return true;
            }
            catch (Exception ex)
            {
                _lastError = ex.Message;
                return false;
            }
        }
    }
}
