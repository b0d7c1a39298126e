/*
 * Maps the uniadmin OnlineSyncClients table through CoolStorage and offers two lookups by client
 * number and year: one returning the first mapped object, the other a raw DataTable from a SQL
 * query.
 */
namespace Pelbenor.BizFactory;

using System;
using Vici.CoolStorage;
using System.Data;

[MapTo("a..OnlineSyncClients")]
public abstract class OnlineClientSyncData : CSObject<OnlineClientSyncData, int>

{
    public abstract int id { get; set; }
    public abstract int ClientNumber { get; set; }
    public abstract int ClientYear { get; set; }
    public abstract string ApiKey { get; set; }
    public abstract string License { get; set; }
    public abstract string CS { get; set; }
    public abstract string Prefix { get; set; }
    public abstract int ServiceModel { get; set; }
    public abstract int Autosync { get; set; }
    public abstract DateTime Lastsync { get; set; }
    public abstract string Webname { get; set; }

    public static OnlineClientSyncData GetOnlineClientSyncData(int clientNumber, int clientYear)
    {
        // The integers are written directly into the filter text. With several matches the first
        // in List's order is returned, and with none the result is null.
        var paramsList = List(string.Format("ClientNumber = {0} AND ClientYear = {1}", clientNumber, clientYear));
        if (paramsList.Count > 0)
        {
            return paramsList[0];
        }

        return null;
    }

    public static DataTable GetOnlineClientSyncDataTable(int clientNumber, int clientYear)
    {
        DataTable dt = new DataTable();
        // The "a.." prefix here and in MapTo is the short form of uniadmin, as expanded by
        // TranslatePelbenorSQLPrefixes.
        if(PelbenorContextSingleton.Get().RunSqlQuery(string.Format( "SELECT * FROM a..OnlineSyncClients Where ClientNumber={0} and ClientYear={1}" ,clientNumber, clientYear) ,out dt))
        {
            return dt;
        }
        // A failed query gives an empty table rather than null, so callers see zero rows.
        return new DataTable();
    }
}
