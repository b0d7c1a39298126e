/*
 * Turns a late-bound context object into a SQL-style connection string, and copies plain strings
 * into read-only SecureString instances. BuildConnectionStringFromContext first tries the server,
 * user, password and file name fields under us.db. If that fails or yields nothing, it falls back
 * to scanning the properties collection of us.db.connection1. Both paths end in
 * p_BuildConnectionString, which checks the required parts and picks SQL credentials or integrated
 * security.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Security;
using System.Text;
using AdoWrapper;
using Pelbenor.Common.HelpLib;
using BizContext = Pelbenor.BizFactory.Context;


namespace Pelbenor.Mapping.Data
{
    internal static class PelbenorDBUtils
    {
        #region Fields
        private static System.Collections.Generic.List<PrefixMapping> _pelbenorDefaultPrefixMapping;
        #endregion

        #region  Static Methodes
        /// <summary>
        /// Copies the string one character at a time and then seals it. An empty string gives an
        /// empty read-only instance, and a null string throws when the foreach starts.
        /// </summary>
        public static SecureString ToSecureString(string value)
        {
            SecureString result = new SecureString();
            foreach (char c in value)
                result.AppendChar(c);

            result.MakeReadOnly();
            return result;
        }

        public static string BuildConnectionStringFromContext(dynamic us)
        {
            string strConnection = null;

            try
            {
                // This exception is caught by the outer catch below, which logs it and rethrows it
                // to the caller.
                if (us == null)
                {
                    throw new Exception("Can not build client connectionstring. US-object not found in contextsingleton");
                }

                string strServer = (string)us.db.servername;
                string strUser = (string)us.db.user;
                string strPsw = (string)us.db.pwd;
                string strInitialCatalog = (string)us.db.FileName;

                // Failures here are logged and swallowed on purpose, so that the properties scan
                // below can still run.
                try
                {
                    strConnection = p_BuildConnectionString(strServer, strUser, strPsw, strInitialCatalog, null);
                }
                catch (Exception ex)
                {
                    PELBENORHelper.LogException(new StackFrame(), ex);
                }

                // Runs when the first build threw or returned an empty string.
                if (string.IsNullOrEmpty(strConnection))
                {
                    dynamic dbo = us.db.connection1;
                    ActivexHelper helper = new ActivexHelper();
                    object objConnection = null;
                    // The properties collection and its Count are read through the helper by name,
                    // because the COM object is only known at run time.
                    helper.GetProperty(dbo, "properties", ref objConnection);
                    object objCount = null;
                    helper.GetProperty(objConnection, "Count", ref objCount);
                    int iCount = PELBENORConvert.ToInt(objCount, 0);
                    // Keys that stay null after the scan reach p_BuildConnectionString as null. A
                    // missing server name or initial catalog then throws, and the outer catch logs
                    // and rethrows.
                    var dicConnect = new System.Collections.Generic.Dictionary<string, string>
                                         {
                                             { "password", null },
                                             { "user id", null },
                                             { "server name", null },
                                             { "initial catalog", null },
                                             { "extended properties", null },
                                         };

                    for (int i = 0; i < iCount; i++)
                    {
                        // Items are fetched by position through the late-bound Item property, and
                        // objCount is reused to hold each one.
                        objCount = objConnection.GetType().InvokeMember("Item", System.Reflection.BindingFlags.GetProperty, null, objConnection, new object[] { i });
                        if (objCount != null)
                        {
                            // The name is lowercased so it matches the lower-case dictionary keys,
                            // so "Initial Catalog" fills "initial catalog". Names that are not
                            // keys are ignored, and a repeated name keeps its last value.
                            string strItemName = objCount.GetType().InvokeMember("Name", System.Reflection.BindingFlags.GetProperty, null, objCount, null).SafeToString().ToLower();
                            string strItemValue = objCount.GetType().InvokeMember("Value", System.Reflection.BindingFlags.GetProperty, null, objCount, null).SafeToString();

                            if (dicConnect.ContainsKey(strItemName))
                            {
                                dicConnect[strItemName] = strItemValue;
                            }
                        }
                    }

                    strConnection = p_BuildConnectionString(dicConnect["server name"], dicConnect["user id"], dicConnect["password"], dicConnect["initial catalog"], dicConnect["extended properties"]);
                }

                return strConnection;
            }
            catch (Exception ex)
            {
                PELBENORHelper.LogException(new StackFrame(), ex);
                throw;
            }
        }

        /// <summary>
        /// Throws ArgumentException when the data source or initial catalog is null or empty, which
        /// is how the fallback path gets triggered.
        /// </summary>
        private static string p_BuildConnectionString(string dataSrc, string user, string psw, string initCatalog, string extendedProps)
        {
            if (string.IsNullOrEmpty(dataSrc))
            {
                throw new ArgumentException("Can not build connectionstring. Datasource missing");
            }

            if (string.IsNullOrEmpty(initCatalog))
            {
                throw new ArgumentException("Can not build connectionstring. initial catalog missing");
            }

            StringBuilder strConnection = new StringBuilder();
            strConnection.Append("Data Source=" + dataSrc + ";Initial Catalog=" + initCatalog + ";");

            // SQL credentials are used only when both user and password are present. For example,
            // S, C, u, p gives "Data Source=S;Initial Catalog=C;User ID=u;Password=p". With no
            // password the same server and catalog give "Data Source=S;Initial
            // Catalog=C;Integrated Security=True;".
            if (!string.IsNullOrEmpty(user) && !string.IsNullOrEmpty(psw))
            {
                strConnection.Append("User ID=" + user + ";Password=" + psw);
            }
            else
            {
                strConnection.Append("Integrated Security=True;");
            }

            return strConnection.SafeToString();
        }
        #endregion
    }
}
