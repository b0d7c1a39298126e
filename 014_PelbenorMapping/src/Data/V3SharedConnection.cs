/*
 * Wraps an Ado object as an IPelbenorDBConnection. Unless DisableAutoPrefixMapping is set, every
 * query and execute method first runs its SQL through TranslateTablePrefix, which hands
 * PrefixMappings to PrefixMappingSingleton.ReplacePrefixes. Parameterized calls go through an
 * AdoCommand, while the others call the Ado object directly. The connection tracks one transaction
 * in _trans, and SafeBeginTransaction hands nested callers a no-op instead. The context object
 * read from PelbenorContextSingleton is captured only by the parameterless constructor, and
 * CreateNewConnection and the transactions depend on it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using AdoWrapper;
using Pelbenor.BizFactory;
using Pelbenor.Mapping.SQL;

namespace Pelbenor.Mapping.Data
{
    public class V3SharedConnection : IPelbenorDBConnection
    {
        #region Lifecycle
        /// <summary>
        /// Holds the most recent transaction begun here; IsTransActive consults it, so once its
        /// IsActive turns false a new one may be started.
        /// </summary>
        private PelbenorDBTransaction _trans = null;
        private readonly Ado _ado = null;
        /// <summary>
        /// Holds the context object from PelbenorContextSingleton; only the parameterless
        /// constructor sets it, so with the Ado constructor it stays null.
        /// </summary>
        private dynamic _usRef;
        /// <summary>
        /// Chains to the Ado constructor with the context's connection, then keeps the context for
        /// CreateNewConnection and transactions.
        /// </summary>
        public V3SharedConnection()
            : this(PelbenorContextSingleton.Get().GetConnection())
        {
            var us = PelbenorContextSingleton.Get().GetV3Context();
            _usRef = us;
        }

        public V3SharedConnection(Ado wrappedADO) 
        {
            _ado = wrappedADO;
        }
        #endregion

        #region Properties
        /// <summary>
        /// When true, every SQL method sends its text as given instead of calling
        /// TranslateTablePrefix.
        /// </summary>
        public bool DisableAutoPrefixMapping { get; set; }

        /// <summary>
        /// If left null, ReplacePrefixes falls back to the singleton's own Mappings.
        /// </summary>
        public List<PrefixMapping> PrefixMappings { get; set; }

        public string LastError
        {
            get { return _ado.LastError; }
        }
        public bool IsTransActive
        {
            get { return _trans != null && _trans.IsActive; }
        }

        private dynamic _udbRef
        {
            get
            {
                return _usRef.db;
            }
        }
        #endregion

        #region Transactions
        public IPelbenorDBConnection CreateNewConnection()
        {
            // A connection built with the Ado constructor has no context and always ends up here.
            if (_usRef == null)
                throw new Exception("Could not create new connection. Reference to us is missing");

            // The new connection receives this same list object, so changes to it show in both.
            return new WrappedSqlConnection((string)PelbenorDBUtils.BuildConnectionStringFromContext(_usRef))
            {
                PrefixMappings = PrefixMappings
            };
        }


        public void Dispose()
        {
        }
        #endregion

        #region SQL helpers

        public string TranslateTablePrefix(string tableNameWithPrefix)
        {
            return PrefixMappingSingleton.Get().ReplacePrefixes(tableNameWithPrefix, PrefixMappings, this);
        }

        public string GetLastErrorMessage(string fallbackMessage = "")
        {
            string lastErr = _ado.LastError;
            if (string.IsNullOrWhiteSpace(lastErr))
                lastErr = fallbackMessage;

            return lastErr;
        }
        #endregion

        #region CRUD
        public IPelbenorDBTransaction SafeBeginTransaction()
        {
            // A nested call gets a no-op transaction, so only the outermost caller's Commit or
            // RollBack reaches the real one.
            if (IsTransActive)
                return new DummyTransaction();

            _trans = new PelbenorDBTransaction(_usRef);
            return _trans;
        }
        public IPelbenorDBTransaction BeginTransaction()
        {
            // Unlike SafeBeginTransaction, this overload refuses to nest.
            if(IsTransActive)
                throw new Exception("Transaction already active. Can not start multiple transactions");

            _trans = new PelbenorDBTransaction(_usRef);
            return _trans;
        }

        public bool Execute(string sql)
        {
            return _ado.Execute(DisableAutoPrefixMapping ? sql : TranslateTablePrefix(sql));
        }

        public bool Execute(string sql, List<QueryParameter> parameters)
        {
            var cmd = new AdoCommand(_ado);
            cmd.CommandText = DisableAutoPrefixMapping ? sql : TranslateTablePrefix(sql);

            if (parameters != null)
            {
                foreach (var p in parameters)
                {
                    var adoDataType = p.GetADODataType();
                    var param = cmd.AddParameter(p.Name, p.Value, adoDataType, p.GetParameterLength());

                    // Doubles and decimals are sent with precision 10 and scale 2 on the
                    // underlying parameter object.
                    if (adoDataType == adoDataType.ADDouble || adoDataType == adoDataType.ADDecimal)
                    {
                        // Execute does not appearn to respect decimal(15,2)...
                        dynamic parAxRef = param.GetAxRef();
                        parAxRef.Precision = 10;
                        parAxRef.NumericScale = 2;
                    }
                }
            }

            // A failure surfaces as a QueryException carrying the command's error text, so this
            // overload never returns false.
            if (!cmd.Execute())
                throw new QueryException(cmd.LastError);
            
            return true;
        }

        public bool QueryForDataTable(string sql, List<QueryParameter> parameters, out DataTable dtRes)
        {
            dtRes = null;

            var cmd = new AdoCommand(_ado);
            cmd.CommandText = DisableAutoPrefixMapping ? sql : TranslateTablePrefix(sql);

            if (parameters != null)
            {
                foreach (var p in parameters)
                {
                    // A parameter the command could not add aborts the query with an exception
                    // naming it.
                    if (cmd.AddParameter(p.Name
                        , p.Value
                        , p.GetADODataType()
                        , p.GetParameterLength()) == null)
                        throw new Exception($"Feil oppstod ved oppsett av parameter {p.Name}");
                }
            }

           DataSet czSsRes = null;
            if (cmd.ExecuteQuery(ref czSsRes))
            {
                // Only the first table of the result set is returned; any further tables are
                // dropped.
                dtRes = czSsRes.Tables[0];
                return true;
            }
            return false;
        }

        public T QuerySingleValue<T>(string sql, List<QueryParameter> parameters, T defaultValue)
        {
            DataTable dt;
            if (QueryForDataTable(sql, parameters, out dt) && dt != null && dt.Rows.Count > 0)
            {
                try
                {
                    var res = dt.Rows[0][0];
                    // A null or DBNull first cell falls through to defaultValue, as do an empty
                    // result and a failed query.
                    if (res != null && res != DBNull.Value)
                        return (T)Convert.ChangeType(res, typeof(T));
                }
                catch (Exception e)
                {
                    // Only the conversion is guarded here, and a failed cast is rethrown with the
                    // target type name, unlike the overload without parameters.
                    throw new Exception($"QuerySingleValue failed. Converting result to {typeof(T).FullName} feilet. {e.Message}");
                }
            }

            return defaultValue;
        }

        public bool QueryForDataTable(string sql, out DataTable dtRes)
        {
            dtRes = null;
            return _ado.QueryForTable(DisableAutoPrefixMapping ? sql : TranslateTablePrefix(sql), ref dtRes);
        }

        public bool QueryForDataSet(string sql, out DataSet dsRes)
        {
            dsRes = null;
            return _ado.QueryForDataset(DisableAutoPrefixMapping ? sql : TranslateTablePrefix(sql), ref dsRes);
        }

        public T QuerySingleValue<T>(string sql, T defaultValue)
        {
            // Any failure, whether in the query or the conversion, is swallowed and defaultValue
            // returned.
            try
            {
                return (T)Convert.ChangeType(_ado.QueryForSingleValue(DisableAutoPrefixMapping ? sql : TranslateTablePrefix(sql)), typeof(T));
            }
            catch (Exception)
            {
            }

            return defaultValue;
        }
        #endregion
    }
}
