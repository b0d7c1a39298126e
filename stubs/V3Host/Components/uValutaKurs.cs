// Stand-in for the host's exchange-rate component (uValutaKursLib.uValutaKurs). DownloadNew fetches the
// daily rates, in the central bank's daily XML form (<Cube time="..."><Cube currency="USD" rate="..."/>,
// per EUR), from the address in setting Valuta/ValutaNedLasting, and stores them as NOK per unit in
// c..valuta_dag when they are newer than the newest stored; false with m_error empty when they are not.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Xml.Linq;

namespace V3Host.Components
{
    [ProgId("uValutaKursLib.uValutaKurs")]
    public class uValutaKurs
    {
        public object us { get; set; }
        public bool SilentMode { get; set; }
        public string m_error { get; set; } = "";

        public bool DownloadNew()
        {
            m_error = "";
            try
            {
                var host = (US)us;
                var con = host.db.connection1;
                string db = "pelbenor_" + host.Client;
                string source = Convert.ToString(con.Scalar($"SELECT TextData FROM {db}..PelbenorSettings WHERE Section = 'Valuta' AND SettingKey = 'ValutaNedLasting' AND UserId = 0"));
                if (string.IsNullOrWhiteSpace(source))
                    throw new InvalidOperationException("Ingen kilde for valutakurser er satt (Valuta/ValutaNedLasting)");

                string xml;
                using (var client = new WebClient())
                    xml = client.DownloadString(source);
                var day = XDocument.Parse(xml).Descendants().First(e => e.Name.LocalName == "Cube" && e.Attribute("time") != null);
                var date = DateTime.Parse(day.Attribute("time").Value, CultureInfo.InvariantCulture).Date;
                var perEur = day.Elements().ToDictionary(e => e.Attribute("currency").Value,
                    e => decimal.Parse(e.Attribute("rate").Value, CultureInfo.InvariantCulture));
                if (!perEur.TryGetValue("NOK", out decimal nok))
                    throw new InvalidOperationException("Kursene fra " + source + " mangler NOK");

                object latest = con.Scalar($"SELECT MAX(vDato) FROM {db}..valuta_dag");
                if (latest != null && Convert.ToDateTime(latest, CultureInfo.InvariantCulture).Date >= date)
                    return false;

                perEur.Remove("NOK");
                perEur["EUR"] = 1m;
                foreach (var rate in perEur)
                    con.Execute($"INSERT INTO {db}..valuta_dag (vDato, Valuta, Kurs) VALUES (@dato, @valuta, @kurs)",
                        new KeyValuePair<string, object>("@dato", date),
                        new KeyValuePair<string, object>("@valuta", rate.Key),
                        new KeyValuePair<string, object>("@kurs", Math.Round(nok / rate.Value, 6)));
                return true;
            }
            catch (Exception ex)
            {
                m_error = ex.Message;
                return false;
            }
        }
    }
}
