// Stand-in for the host's reminder module (uf_purringlib.uf_purring), on the client year's tables
// y..Kundefaktura (open invoices), y..Purrejobb (reminder jobs) and y..Purrerente (interest per job).
// The invoice list has the columns of layout purreliste.latList: purres, Fakturanr, Kundenr, Forfall,
// Restbelop, Rente, RenterTilDato; interest at the yearly percentage in setting Purring/Rentesats.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using AdoWrapper;
using Pelbenor.Common.CTextInterop;

namespace V3Host.Components
{
    [ProgId("uf_purringlib.uf_purring")]
    public class uf_purring
    {
        public object us { get; set; }
        public object Minimum_sum { get; set; } = 0;
        public string m_error { get; set; } = "";

        private Connection Con => ((US)us).db.connection1;
        private string Y => $"pelbenor_{((US)us).Client}_{((US)us).Year}..";

        private static KeyValuePair<string, object> P(string name, object value) => new KeyValuePair<string, object>(name, value);

        private T Run<T>(Func<T> action, T onError)
        {
            m_error = "";
            try { return action(); }
            catch (Exception ex) { m_error = ex.Message; return onError; }
        }

        public string GetPurreFakturaListe(string dato) => Run(() =>
        {
            var day = DateTime.Parse(dato, CultureInfo.CurrentCulture).Date;
            decimal yearlyRate = Convert.ToDecimal(Con.Scalar($"SELECT TextData FROM pelbenor_{((US)us).Client}..PelbenorSettings WHERE Section = 'Purring' AND SettingKey = 'Rentesats' AND UserId = 0") ?? "0", CultureInfo.InvariantCulture);
            var invoices = Con.Query($"SELECT Fakturanr, Kundenr, Forfall, Restbelop, Purrestopp FROM {Y}Kundefaktura WHERE Forfall < @dato AND Restbelop > 0 AND Restbelop >= @min ORDER BY Fakturanr",
                P("@dato", day), P("@min", Convert.ToDecimal(Minimum_sum)));
            var list = new CText();
            foreach (DataRow row in invoices.Rows)
            {
                int r = list.Rows + 1;
                decimal rest = Convert.ToDecimal(row["Restbelop"]);
                int days = (day - Convert.ToDateTime(row["Forfall"])).Days;
                list[1, r] = Convert.ToInt32(row["Purrestopp"]) != 0 ? "0" : "1";
                list[2, r] = row["Fakturanr"].ToString();
                list[3, r] = row["Kundenr"].ToString();
                list[4, r] = Convert.ToDateTime(row["Forfall"]).ToShortDateString();
                list[5, r] = rest.ToString(CultureInfo.InvariantCulture);
                list[6, r] = Math.Round(rest * yearlyRate / 100m * days / 365m, 2).ToString(CultureInfo.InvariantCulture);
                list[7, r] = day.ToShortDateString();
            }
            return list.TextData;
        }, "");

        public int GetNewPurreJob(DateTime dato) => Run(() =>
            Convert.ToInt32(Con.Scalar($"INSERT INTO {Y}Purrejobb (Dato, Status) VALUES (@dato, 1); SELECT last_insert_rowid()", P("@dato", dato))), 0);

        public bool RunPurring(int jobid, DateTime dato, string fakturanr) => Run(() =>
        {
            Con.Execute($"UPDATE {Y}Purrejobb SET Fakturaer = @nr, Dato = @dato WHERE ID = @job", P("@nr", fakturanr), P("@dato", dato), P("@job", jobid));
            foreach (var nr in fakturanr.Split(',').Where(n => n.Trim().Length > 0))
                Con.Execute($"UPDATE {Y}Kundefaktura SET Purringer = Purringer + 1, SistPurret = @dato WHERE Fakturanr = @nr", P("@dato", dato), P("@nr", nr.Trim()));
            return true;
        }, false);

        public bool UpdatePurreJobStatus(int jobid, int status) => Run(() =>
            Con.Execute($"UPDATE {Y}Purrejobb SET Status = @status WHERE ID = @job", P("@status", status), P("@job", jobid)) > 0, false);

        public bool UpdateRenteBelop(int jobid, string renter) => Run(() =>
        {
            var text = new CText(renter);
            for (int r = 1; r <= text.Rows; r++)
                Con.Execute($"INSERT INTO {Y}Purrerente (JobbID, Fakturanr, Rente, RenterTilDato, Kundenr) VALUES (@job, @nr, @rente, @til, @kunde)",
                    P("@job", jobid), P("@nr", text[1, r]), P("@rente", text[2, r]), P("@til", text[3, r]), P("@kunde", text[4, r]));
            return true;
        }, false);
    }
}
