// Stand-in for the host's account register component (uKontoLib.uKonto): AccountExistsAndSave returns true when
// the account number is in y..Konto, else saves it there with the name and returns false.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace V3Host.Components
{
    [ProgId("uKontoLib.uKonto")]
    public class uKonto
    {
        public object us { get; set; }
        public object Us { get => us; set => us = value; }

        public bool AccountExistsAndSave(int? accountNumber, string name)
        {
            var host = (US)us;
            string table = $"pelbenor_{host.Client}_{host.Year}..Konto";
            var number = new KeyValuePair<string, object>("@nr", accountNumber);
            if (Convert.ToInt32(host.db.connection1.Scalar($"SELECT COUNT(*) FROM {table} WHERE Kontonr = @nr", number)) > 0)
                return true;
            host.db.connection1.Execute($"INSERT INTO {table} (Kontonr, Navn) VALUES (@nr, @name)", number, new KeyValuePair<string, object>("@name", name));
            return false;
        }
    }
}
