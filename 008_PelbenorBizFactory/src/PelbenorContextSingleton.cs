namespace Pelbenor.BizFactory;
using System;
using System.Data;

/// <summary>
/// The one context of the running add-on. The host hands it its context object (US) once with Init; every
/// add-on then reaches the host through Get().
/// </summary>
public class PelbenorContextSingleton : PelbenorContext
{
    private static PelbenorContextSingleton _instance;

    private PelbenorContextSingleton(object v3Context) : base(v3Context)
    {
    }

    public static PelbenorContextSingleton Init(object v3Context)
    {
        _instance = new PelbenorContextSingleton(v3Context);
        // CoolStorage records (OnlineClientSyncData) read through the same connection and prefixes.
        Vici.CoolStorage.CSConfig.QueryHandler = sql =>
            _instance.RunSqlQuery(sql, out DataTable dt) ? dt : throw new InvalidOperationException(_instance.GetLastErrorFromDBCon());
        // ReadSafe/Save of the records (010's blob records) pass their values as parameters.
        Vici.CoolStorage.CSConfig.CommandHandler = (sql, args) =>
        {
            var cmd = new AdoWrapper.AdoCommand(_instance.GetConnection()) { CommandText = _instance.TranslateSql(sql) };
            foreach (var a in args)
                cmd.AddParameter(a.Key, a.Value, a.Value is byte[] ? AdoWrapper.adoDataType.BINARY : a.Value is int ? AdoWrapper.adoDataType.INTEGER : AdoWrapper.adoDataType.VARCHAR, 0);
            DataSet ds = null;
            return cmd.ExecuteQuery(ref ds) ? ds.Tables[0] : throw new InvalidOperationException(cmd.LastError);
        };
        return _instance;
    }

    public static PelbenorContextSingleton Get()
        => _instance ?? throw new InvalidOperationException("The V3 context is not set: the host must call PelbenorContextSingleton.Init(us) first.");
}
