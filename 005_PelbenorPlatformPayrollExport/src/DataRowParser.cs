/*
 * Reads typed values from a DataRow column by name and returns a type default for DBNull or null
 * (0, decimal zero, empty string or DateTime.MinValue). Each getter first reads the cell as object
 * to test for null, then reads it again as the requested type. Any failure, such as a missing
 * column or a stored type that does not match, is rethrown as a plain Exception whose message
 * carries the column name and the original message, built by TraceInfo.ComposeErrorMessage.
 * GetIntString builds on GetString for integers held as text.
 */
using System;
using System.Data;
using System.Windows.Forms;

namespace Pelbenor.Platform.PayrollExport
{
	internal static class DataRowParser
	{
		/// <summary>
		/// Passed as the location argument to every TraceInfo.ComposeErrorMessage call in this
		/// class.
		/// </summary>
		private const string SourceFile = "C:\\Users\\developer\\Documents\\GitHub\\V3Projects\\Net\\Platform\\Pelbenor.Platform.PayrollExport\\Helpers\\DataRowParser.cs";

		#region public

	    public static int GetInt(DataRow row, string columnName)
	    {
	        try
	        {
	            if (row.Field<object>(columnName) == DBNull.Value || row.Field<object>(columnName) == null)
	            {
	                return 0;
	            }

	            // Field<int> unboxes without converting, so a column that holds long, short or
	            // decimal throws InvalidCastException, which the catch below rewraps.
	            return row.Field<int>(columnName);
	        }
	        catch (Exception ex)
	        {
	            throw new Exception(TraceInfo.ComposeErrorMessage
                    ("Feil ved lesing av felt " + columnName + " -> " + ex.Message + ".", "GetInt", SourceFile));
	        }
        }

        public static double GetDouble(DataRow row, string columnName)
	    {
	        try
	        {
	            if (row.Field<object>(columnName) == DBNull.Value || row.Field<object>(columnName) == null)
	            {
	                return 0;
	            }

	            return row.Field<double>(columnName);
	        }
	        catch (Exception ex)
	        {
	            throw new Exception(TraceInfo.ComposeErrorMessage
	                ("Feil ved lesing av felt " + columnName + " -> " + ex.Message + ".", "GetDouble", SourceFile));
	        }
        }

        public static decimal GetDecimal(DataRow row, string columnName)
	    {
	        try
	        {
	            if (row.Field<object>(columnName) == DBNull.Value || row.Field<object>(columnName) == null)
	            {
                    return decimal.Zero;
	            }

	            return row.Field<decimal>(columnName);
	        }
	        catch (Exception ex)
	        {
                throw new Exception(TraceInfo.ComposeErrorMessage
                    ("Feil ved lesing av felt " + columnName + " -> " + ex.Message + ".", "GetDecimal", SourceFile));
	        }
        }

        public static string GetString(DataRow row, string columnName)
	    {
	        try
	        {
	            if (row.Field<object>(columnName) == DBNull.Value || row.Field<object>(columnName) == null)
	            {
	                return string.Empty;
	            }

	            return row.Field<string>(columnName);
	        }
	        catch (Exception ex)
	        {
	            throw new Exception(TraceInfo.ComposeErrorMessage
	                ("Feil ved lesing av felt " + columnName + " -> " + ex.Message + ".", "GetString", SourceFile));
	        }
        }
	    /// <summary>
	    /// Unlike the other getters this has no catch of its own, so errors from GetString,
	    /// including a non-string column, arrive already wrapped. Text that int.TryParse rejects,
	    /// such as "12a" or a value beyond int range, gives 0 just like an empty cell.
	    /// </summary>
	    public static int GetIntString(DataRow row, string columnName)
	    {
	        var value = GetString(row, columnName);

	        if (string.IsNullOrEmpty(value))
	        {
	            return 0;
	        }

	        int intValue;
	        if (int.TryParse(value, out intValue))
	        {
	            return intValue;
	        }

	        return 0;
        }

	    public static DateTime GetDateTime(DataRow row, string columnName)
	    {
	        try
	        {
	            if (row.Field<object>(columnName) == DBNull.Value || row.Field<object>(columnName) == null)
	            {
	                // DateTime.MinValue stands in for a missing date, so callers must compare
	                // against it rather than against null.
	                return DateTime.MinValue;
	            }

	            return row.Field<DateTime>(columnName);
	        }
	        catch (Exception ex)
	        {
	            throw new Exception(TraceInfo.ComposeErrorMessage
	                ("Feil ved lesing av felt " + columnName + " -> " + ex.Message + ".", "GetDateTime", SourceFile));
	        }
        }

        #endregion
    }
}
