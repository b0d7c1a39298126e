/*
 * Holds one article as plain settable properties with no logic; DBTableMapping registers it
 * through AutoBuildMapping rather than through explicit column setters.
 */
namespace Pelbenor.Platform.Sales
{
    public class V3Article
    {
        public string Varenr { get; set; }
        public string Varenavn1 { get; set; }
        public string Varenavn2 { get; set; }
        public decimal Pris1 { get; set; }
        public decimal Pris2 { get; set; }
        public decimal Pris3 { get; set; }
        public string Enhet { get; set; }
        public decimal Innpris_selvkost { get; set; }
        public int Kontonr_avgpliktig { get; set; }
        public int Kontonr_avgfritt { get; set; }
        public int Momsind { get; set; }
        public string Varegruppe { get; set; }
        public int Articletype { get; set; }
        /// <summary>
        /// Like every numeric field here this is non-nullable, so an unset PlatformProductID reads
        /// as 0 and unset prices as 0m.
        /// </summary>
        public int PlatformProductID { get; set; }
        public int dim1 { get; set; }
        public int dim2 { get; set; }
        public int dim3 { get; set; }
        public int dim4 { get; set; }
        public int dim5 { get; set; }
        public int dim6 { get; set; }
        public int dim7 { get; set; }
        public int dim8 { get; set; }
        public int dim9 { get; set; }
        public int dim10 { get; set; }
    }
}
