/*
 * Describes the Konto entity for a V3 transformer: its API route, its display names and a SQL
 * builder that reads accounts from y..Konto by their Kontonr keys.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Pelbenor.Platform.Models;

namespace Pelbenor.Platform.PayrollExport {
    partial class V3AccountTransformer: IV3EntityTransformer {
        public string APIRoute => "api/biz/accounts";

        public string EntityDisplayName => "Konto";

        public string EntityName => "Konto";

        public string V3KeyDisplayName => "Kontonr";

        string getSql(List<string> pkList) {
            var ret = @"select Kontonr, Navn, Kontotype, Henvisningskonto, Momskode, Rapportgruppe, ValutaType, SAFTMapping
                from y..Konto";

            // A null or empty key list gives an empty string, not a select of every account.
            if(pkList is null || pkList.Count <= 0) {
                return "";
            }

            // Each key is quoted, with any single quote doubled and null treated as empty. For
            // example, keys 1000 and O'Neil give in ('1000','O''Neil').
            return ret + " where Kontonr in (" + String.Join("," , pkList.Select(x => "'" + (x ?? "").Replace("'", "''") + "'")) + ")";
        }
    }
}
