// Stand-in for the host's voucher register component (uf_BilagsregLib.uf_Bilagsreg). SaveBilag books one voucher:
// its lines (a host text table, one row per line, one column per field of the layout below the layout's caption row)
// get the next number of the named series of y..NrSerie and are written to y..Trans, each field in the column the
// layout's "db field" names, with the user as Signatur. A voucher whose amounts (field tsum) do not sum to 0 is refused.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using Pelbenor.Common.CTextInterop;

namespace V3Host.Components
{
    [ProgId("uf_BilagsregLib.uf_Bilagsreg")]
    public class uf_Bilagsreg
    {
        public object us { get; set; }
        public string m_bilagsnrList { get; set; } = "";
        public string m_error { get; set; } = "";

        public bool SaveBilag(string transData, string layout, string numberSeries)
        {
            m_error = m_bilagsnrList = "";
            var host = (US)us;
            var con = host.db.connection1;
            string db = $"pelbenor_{host.Client}_{host.Year}";
            var lines = new CText(transData);
            var fields = new CText(layout);
            int nameCol = fields.FindColumn("name", 1, 1), dbCol = fields.FindColumn("db field", 1, 1), typeCol = fields.FindColumn("type", 1, 1);
            bool ownTrans = !con.InTransaction;
            try
            {
                if (lines.Rows == 0)
                    throw new InvalidOperationException("Bilaget har ingen linjer");
                int sumCol = fields.FindRow("tsum", 2, nameCol) - 1;
                decimal sum = Enumerable.Range(1, lines.Rows).Sum(row => (decimal)Value(lines[sumCol, row], "decimal"));
                if (sum != 0)
                    throw new InvalidOperationException($"Bilaget balanserer ikke (differanse {sum.ToString(CultureInfo.InvariantCulture)})");
                var series = new KeyValuePair<string, object>("@serie", numberSeries);
                object next = con.Scalar($"SELECT Neste FROM {db}..NrSerie WHERE Navn = @serie", series);
                if (next == null)
                    throw new InvalidOperationException("Nummerserien " + numberSeries + " finnes ikke");
                int bilagsnr = Convert.ToInt32(next);

                if (ownTrans)
                    con.BeginTrans();
                con.Execute($"UPDATE {db}..NrSerie SET Neste = Neste + 1 WHERE Navn = @serie", series);
                for (int row = 1; row <= lines.Rows; row++)
                {
                    var values = new List<KeyValuePair<string, object>> { new KeyValuePair<string, object>("Bilagsnr", bilagsnr), new KeyValuePair<string, object>("Signatur", host.UserName) };
                    for (int field = 2; field <= fields.Rows; field++)
                        if (lines[field - 1, row] != "")
                            values.Add(new KeyValuePair<string, object>(fields[dbCol, field], Value(lines[field - 1, row], fields[typeCol, field])));
                    con.Execute($"INSERT INTO {db}..Trans ({string.Join(", ", values.Select(v => v.Key))}) VALUES ({string.Join(", ", values.Select((v, i) => "@p" + i))})",
                        values.Select((v, i) => new KeyValuePair<string, object>("@p" + i, v.Value)).ToArray());
                }
                if (ownTrans)
                    con.CommitTrans();
                m_bilagsnrList = bilagsnr.ToString();
                return true;
            }
            catch (Exception ex)
            {
                if (ownTrans && con.InTransaction)
                    con.RollbackTrans();
                m_error = ex.Message;
                return false;
            }
        }

        /// <summary>A field as the caller wrote it: dates as dd/MM/yyyy HH:mm:ss, decimals with a decimal comma.</summary>
        private static object Value(string text, string type)
        {
            switch (type)
            {
                case "date": return DateTime.ParseExact(text, "dd/MM/yyyy HH:mm:ss", CultureInfo.CurrentCulture);
                case "decimal": return text == "" ? 0m : decimal.Parse(text.Replace(",", "."), CultureInfo.InvariantCulture);
                case "int": return int.Parse(text);
                default: return text;
            }
        }
    }
}
