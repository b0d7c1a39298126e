/*
 * Reads one client-year's online sync settings through OnlineClientSyncData as a DataTable and
 * copies its first row into read-only properties. The public constructor fetches and maps in one
 * step, while the protected one does neither and leaves every property at its default.
 */
namespace Pelbenor.BizFactory;
using System.Data;
using System;

public class OnlineClientSync
{
    private readonly DataTable _clientSyncData;

    public int Id { get; private set;}
    public int ClientNumber { get; private set;}
    public int ClientYear { get; private set;}
    public string ApiKey { get; private set;}
    public string License { get; private set;}
    public string CS { get; private set;}
    public string Prefix { get; private set;}
    public int ServiceModel { get; private set;}
    public int Autosync { get; private set;}
    public DateTime? LastSync { get; private set;}
    public string WebName { get; private set;}
    public OnlineClientSync(int clientId, int year)
    {
        _clientSyncData = OnlineClientSyncData.GetOnlineClientSyncDataTable(clientId, year);
        if(_clientSyncData != null){ this.MapToOnlineClientSync();}
    }

    protected OnlineClientSync()
    {        
    }

    /// <summary>
    /// Returns true only after every column is copied. An empty table leaves the properties
    /// untouched. A conversion failure partway, such as DBNull in an integer column, returns false
    /// with the earlier properties already set. The constructor does not check the result.
    /// </summary>
    private bool MapToOnlineClientSync()
    {
        bool success = false;
        try
        {
            if (_clientSyncData != null && _clientSyncData.Rows.Count > 0)
            {
                this.Id = Convert.ToInt32(_clientSyncData.Rows[0]["id"]);
                this.ClientNumber = Convert.ToInt32(_clientSyncData.Rows[0]["ClientNumber"]);
                this.ClientYear = Convert.ToInt32(_clientSyncData.Rows[0]["ClientYear"]);
                // Convert.ToString maps DBNull to an empty string, so missing text columns come
                // out as "" rather than null.
                this.ApiKey = Convert.ToString(_clientSyncData.Rows[0]["ApiKey"]);
                this.License = Convert.ToString(_clientSyncData.Rows[0]["License"]);
                this.CS = Convert.ToString(_clientSyncData.Rows[0]["CS"]);
                this.Prefix = Convert.ToString(_clientSyncData.Rows[0]["Prefix"]);
                this.ServiceModel = Convert.ToInt32(_clientSyncData.Rows[0]["ServiceModel"]);
                this.Autosync = Convert.ToInt32(_clientSyncData.Rows[0]["Autosync"]);
                // LastSync is the only nullable property, so a DBNull date is kept as null instead
                // of throwing.
                if (_clientSyncData.Rows[0]["LastSync"] != DBNull.Value)
                {
                    this.LastSync = Convert.ToDateTime(_clientSyncData.Rows[0]["Lastsync"]);
                }
                else
                {
                    this.LastSync = null;
                }

                this.WebName = Convert.ToString(_clientSyncData.Rows[0]["Webname"]);
                success = true;
            }

            return success;
        }
        catch (Exception)
        {
            return success;
        }
    }
}
