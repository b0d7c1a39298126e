// Stand-in for the host's insert lock (pelbenorSyncLib.uInsertLock): a table is locked for inserting new
// rows by one user at a time, as a row of c..InsertLock. UseSeparateConnection is kept as set: the stand-in
// database has the one connection.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace V3Host.Components
{
    [ProgId("pelbenorSyncLib.uInsertLock")]
    public class uInsertLock
    {
        private string _table;

        public object us { get; set; }
        public bool UseSeparateConnection { get; set; }
        public string m_error { get; set; } = "";

        private US Us => (US)us;
        private string C => $"pelbenor_{Us.Client}..";

        public bool LockForInsert(string tableName)
        {
            m_error = "";
            ReleaseLock();
            try
            {
                Us.db.connection1.Execute($"INSERT INTO {C}InsertLock (TableName, UserName, Stamp) VALUES (@t, @u, @s)",
                    new KeyValuePair<string, object>("@t", tableName), new KeyValuePair<string, object>("@u", Us.UserName), new KeyValuePair<string, object>("@s", DateTime.Now));
                _table = tableName;
                return true;
            }
            catch (Exception)
            {
                object holder = Us.db.connection1.Scalar($"SELECT UserName FROM {C}InsertLock WHERE TableName = @t", new KeyValuePair<string, object>("@t", tableName));
                m_error = $"Tabellen {tableName} er låst for nye rader av {holder}";
                return false;
            }
        }

        public void ReleaseLock()
        {
            if (_table == null)
                return;
            Us.db.connection1.Execute($"DELETE FROM {C}InsertLock WHERE TableName = @t", new KeyValuePair<string, object>("@t", _table));
            _table = null;
        }
    }
}
