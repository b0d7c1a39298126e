/*
 * Holds one account record whose field names are kept as they stand. It has int codes, decimal
 * amounts and rates, one nullable date and text fields.
 */
using System;

namespace Pelbenor.Platform.Accounting.Models
{
    public class V3Account
    {
        public int henvisningskonto { get; set; }
        public int kontonr { get; set; }
        public int kontotype { get; set; }
        public int rapportgruppe { get; set; }
        public int anleggskonto { get; set; }
        /// <summary>
        /// locked and useforfall are int rather than bool, so any integer is accepted and callers
        /// decide which values count as set.
        /// </summary>
        public int locked { get; set; }
        public int useforfall { get; set; }
        public int konto_kostnad { get; set; }
        public int rapportkonto { get; set; }
        public decimal saldo { get; set; }
        public decimal omsetning { get; set; }
        public decimal saldovaluta { get; set; }
        public decimal rentesats { get; set; }
        public decimal rentesatstilgode { get; set; }
        public decimal minrentefakt { get; set; }
        public decimal kvalitet { get; set; }
        /// <summary>
        /// This date is nullable, so a missing value stays null.
        /// </summary>
        public DateTime? valutaregulert { get; set; }
        public int momskode { get; set; }
        public string rentebertype { get; set; }
        public string dopostpost { get; set; }
        public string navn { get; set; }
        public string valutatype { get; set; }
        public string renterintervall { get; set; }
        public string altnavn { get; set; }
        public string spraak { get; set; }
        public string saftmapping { get; set; }
    }
}
