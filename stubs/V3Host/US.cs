// Stand-in for the V3 host's context object ("US") that the host hands to its add-ons: client, year,
// user, program folder, the database object (db) and the standard library (stdlib).
using System;
using AdoWrapper;

namespace V3Host
{
    public class US
    {
        public US(Connection connection, int client, int year, string userName, int userId)
        {
            Client = client;
            Year = year;
            UserName = userName;
            UserId = userId;
            db = new HostDb(connection);
            stdlib = new Components.UF_Std();
        }

        public int Client { get; set; }
        public int Year { get; set; }
        public string UserName { get; set; }
        public int UserId { get; set; }
        public string AppPath { get; set; } = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>Password of zipped documents (US property "documentkey").</summary>
        public string DocumentKey { get; set; } = "";
        public int ReadOnly { get; set; }
        public int DetailedLogging { get; set; }
        public HostDb db { get; }
        public Components.UF_Std stdlib { get; }
    }

    /// <summary>The host's database object: its shared connection and the transaction on it.</summary>
    public class HostDb
    {
        public HostDb(Connection connection)
        {
            connection1 = connection;
        }

        public Connection connection1 { get; }
        public string servername => "127.0.0.1";
        public string user => Environment.UserName;
        public string pwd => "";
        public string FileName => connection1.DefaultDatabase;
        public bool TransActive => connection1.InTransaction;

        public bool beginTransEx(string name)
        {
            if (connection1.InTransaction)
                return false;
            connection1.BeginTrans();
            return true;
        }

        public void committrans() => connection1.CommitTrans();

        public void rollback() => connection1.RollbackTrans();
    }
}
