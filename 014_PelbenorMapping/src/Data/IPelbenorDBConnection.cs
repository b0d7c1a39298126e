/*
 * Declares the connection used by the mapping code: queries return a DataTable, DataSet or single
 * value, statements run through Execute, and transactions start from the connection. Table lookup
 * code here opens a separate connection through CreateNewConnection, sets DisableAutoPrefixMapping
 * for names already prefixed, and disposes it.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace Pelbenor.Mapping.Data
{
    public interface IPelbenorDBConnection : IDisposable
    {
  
        IPelbenorDBConnection CreateNewConnection();
        bool DisableAutoPrefixMapping { get ; set; }
        string TranslateTablePrefix(string tableNameWithPrefix);

        List<PrefixMapping> PrefixMappings { get; set; }

        bool IsTransActive { get; }

        string GetLastErrorMessage(string fallbackMessage = "");

        IPelbenorDBTransaction BeginTransaction();

        IPelbenorDBTransaction SafeBeginTransaction();

        /// <summary>
        /// Callers in the document read dt only when this returns true.
        /// </summary>
        bool QueryForDataTable(string sql, out DataTable dt);

        bool QueryForDataTable(string sql,
             List<QueryParameter> queryParams,
             out DataTable dt);

        bool QueryForDataSet(string sql, out DataSet ds);

        T QuerySingleValue<T>(string sql, T defaultValue);

        T QuerySingleValue<T>(string sql, List<QueryParameter> queryParams, T defaultValue);

        bool Execute(string sql);

        bool Execute(string sql, List<QueryParameter> qParams);
    }
}
