// Stand-in for the host's VAT component (uf_transLib.uf_vatCalc): the sales codes and the order codes of y..MvaKode
// as host text tables with the captions id, name, incvat, vatpercent, vatcode, account_type.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Runtime.InteropServices;
using Pelbenor.Common.CTextInterop;

namespace V3Host.Components
{
    [ProgId("uf_transLib.uf_vatCalc")]
    public class uf_vatCalc
    {
        public object Us { get; set; }

        public string GetSalesCodeList() => CodeList(1);

        public string GetOrderCodeList() => CodeList(0);

        private string CodeList(int sales)
        {
            var host = (US)Us;
            DataTable codes = host.db.connection1.Query($"SELECT ID, Navn, InklMva, Prosent, Momskode, Kontotype FROM pelbenor_{host.Client}_{host.Year}..MvaKode WHERE Salg = @salg ORDER BY ID",
                new KeyValuePair<string, object>("@salg", sales));
            var text = new CText();
            string[] captions = { "id", "name", "incvat", "vatpercent", "vatcode", "account_type" };
            for (int col = 0; col < captions.Length; col++)
            {
                text[col + 1, 1] = captions[col];
                for (int row = 0; row < codes.Rows.Count; row++)
                    text[col + 1, row + 2] = Convert.ToString(codes.Rows[row][col], CultureInfo.CurrentCulture);
            }
            return text.TextData;
        }
    }
}
