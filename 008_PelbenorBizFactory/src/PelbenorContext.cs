namespace Pelbenor.BizFactory;
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Reflection;
using AdoWrapper;

/// <summary>
/// The add-ons' view of the V3 host: the host's context object (US) with its client, year, user and shared
/// database connection. SQL given to it may use the short prefixes (c.., y.., a.., ...), translated by
/// ContextUtils before the query reaches the connection.
/// </summary>
public class PelbenorContext : Context.IPelbenorContext
{
    private readonly dynamic _us;
    private Ado _connection;
    private string _lastError;

    protected PelbenorContext(object v3Context)
    {
        _us = v3Context ?? throw new ArgumentNullException(nameof(v3Context));
        Client = ContextUtils.SafeInt(_us.Client, 0);
        Year = ContextUtils.SafeInt(_us.Year, 0);
    }

    public int Client { get; }
    public int Year { get; }
    public string CurrentUserName => Convert.ToString(_us.UserName);
    public string CurrentUserId => Convert.ToString(_us.UserId);

    /// <summary>The host's program folder, always ending with a separator.</summary>
    public string ApplicatonBasePath
    {
        get
        {
            string path = Convert.ToString(_us.AppPath);
            return path.EndsWith("\\") || path.EndsWith("/") ? path : path + Path.DirectorySeparatorChar;
        }
    }

    public bool IsTransActive => (bool)_us.db.TransActive;
    public bool IsDetailedLoggingEnabled => GetUSProp("DetailedLogging", 0) != 0;

    public object GetV3Context() => _us;

    public Ado GetConnection() => _connection ??= new Ado((Connection)_us.db.connection1);

    public ActivexHelper GetActiveXHelper() => new ActivexHelper();

    public string TranslateSql(string sql) => ContextUtils.TranslatePelbenorSQLPrefixes(sql, Client, Year);

    public bool RunSqlQuery(string sql, out DataTable dt)
    {
        dt = new DataTable();
        return Remember(GetConnection().QueryForTable(TranslateSql(sql), ref dt));
    }

    public bool ExecuteNonQueries(string sql) => Remember(GetConnection().Execute(TranslateSql(sql)));

    /// <summary>The first column of the first row, or defaultValue when there is none or it doesn't convert to T.</summary>
    public T RunSingleResultSqlQuery<T>(string sql, T defaultValue = default)
    {
        object value = GetConnection().QueryForSingleValue(TranslateSql(sql));
        Remember(value != null || string.IsNullOrEmpty(GetConnection().LastError));
        return ConvertTo(value, defaultValue);
    }

    /// <summary>The error of the last failed query, or defaultMessage when the connection gave none.</summary>
    public string GetLastErrorFromDBCon(string defaultMessage = "")
        => string.IsNullOrEmpty(_lastError) ? defaultMessage : _lastError;

    /// <summary>A property of the host's context object by name, or defaultValue when it has none.</summary>
    public T GetUSProp<T>(string name, T defaultValue)
    {
        object us = _us;
        const BindingFlags flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase;
        var prop = us.GetType().GetProperty(name, flags);
        var field = prop == null ? us.GetType().GetField(name, flags) : null;
        return ConvertTo(prop != null ? prop.GetValue(us) : field?.GetValue(us), defaultValue);
    }

    /// <summary>The key of the web platform company linked to this client (empty when none).</summary>
    public string GetWebCompanyKey()
        => RunSingleResultSqlQuery("SELECT WebCompanyKey FROM a..Client WHERE ClientNumber = " + Client, "");

    public void SetWebCompanyKey(string key)
    {
        var cmd = new AdoCommand(GetConnection()) { CommandText = TranslateSql("UPDATE a..Client SET WebCompanyKey = @key WHERE ClientNumber = " + Client) };
        cmd.AddParameter("@key", key, adoDataType.VARCHAR, 100);
        if (!cmd.Execute())
            throw new InvalidOperationException(cmd.LastError);
    }

    private bool Remember(bool ok)
    {
        _lastError = ok ? null : GetConnection().LastError;
        return ok;
    }

    private static T ConvertTo<T>(object value, T defaultValue)
    {
        if (value == null || value == DBNull.Value)
            return defaultValue;
        try
        {
            var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            return (T)Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
        catch (Exception)
        {
            return defaultValue;
        }
    }
}
