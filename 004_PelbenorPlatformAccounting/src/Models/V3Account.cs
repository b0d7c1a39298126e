/*
 * Row model for the local Konto table. Its properties line up with the columns selected by
 * AccountTransformer's query and are filled through the automatically built mapping. Of these,
 * AccountTransformer reads kontonr, navn, kontotype, momskode and valutatype.
 */
using Pelbenor.Mapping.Extensions;

namespace Pelbenor.Platform.Accounting.Models
{
    public class V3Account
    {
        public int kontonr          { get; set; }
        public string navn          { get; set; }
        public int? dopostpost      { get; set; }        
        public int henvisningskonto { get; set; }
        public int? kontotype       { get; set; }       
        public string konto_kostnad { get; set; }
        public int? locked          { get; set; }
        public int? momskode        { get; set; }       
        public int? SAFTMapping     { get; set; }     
        public decimal? saldo        { get; set; }       
        public decimal? saldovaluta  { get; set; }      
        public string valutatype    { get; set; }       
        public bool valutaregulert  { get; set; }       
        
    }
}
