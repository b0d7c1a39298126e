// Stand-in for the host's account search dialog (uAccSearchLib.uAccSearch): lists the accounts of
// y..Konto whose number or name holds the search text (the first one chosen), and hands the chosen
// account number back through m_returnedvalue() when the user presses OK.
using System.Collections.Generic;
using System.Data;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace V3Host.Components
{
    [ProgId("uAccSearchLib.uAccSearch")]
    public class uAccSearch
    {
        private string _returnedValue = "";

        public object us { get; set; }
        public object Us { get => us; set => us = value; }
        /// <summary>The register to search (1 = the general ledger accounts); only accounts are kept here.</summary>
        public int SuggestedRegister { get; set; }

        public string m_returnedvalue() => _returnedValue;

        public bool Show(string register, string searchText, bool modal)
        {
            var host = (US)us;
            var list = new ListBox { Dock = DockStyle.Fill };
            var search = new TextBox { Dock = DockStyle.Top, Text = searchText };
            var ok = new Button { Text = "OK", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
            void Fill()
            {
                DataTable accounts = host.db.connection1.Query($"SELECT Kontonr, Navn FROM pelbenor_{host.Client}_{host.Year}..Konto " +
                    "WHERE CAST(Kontonr AS TEXT) LIKE @s OR Navn LIKE @s ORDER BY Kontonr", new KeyValuePair<string, object>("@s", "%" + search.Text.Trim() + "%"));
                list.Items.Clear();
                foreach (DataRow row in accounts.Rows)
                    list.Items.Add(row["Kontonr"] + " " + row["Navn"]);
                if (list.Items.Count > 0)
                    list.SelectedIndex = 0;
            }
            search.TextChanged += (s, e) => Fill();
            Fill();
            using (var form = new Form { Text = "Søk konto", Width = 400, Height = 400, AcceptButton = ok, StartPosition = FormStartPosition.CenterScreen })
            {
                form.Controls.Add(list);
                form.Controls.Add(search);
                form.Controls.Add(ok);
                if (form.ShowDialog() != DialogResult.OK || list.SelectedItem == null)
                    return false;
                _returnedValue = list.SelectedItem.ToString().Split(' ')[0];
                return true;
            }
        }
    }
}
