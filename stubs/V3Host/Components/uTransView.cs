// Stand-in for the host's voucher viewer ("Forespørsel på bilag", uTransViewLib.uTransView): Activate shows the
// y..Trans lines that FilterString ("field=value", e.g. "bilagsnr=500") selects, as a dialog when ModalForm is set.
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace V3Host.Components
{
    [ProgId("uTransViewLib.uTransView")]
    public class uTransView
    {
        public object Us { get; set; }
        public bool ModalForm { get; set; }
        public string FilterString { get; set; }
        public string m_error { get; private set; } = "";

        public bool Activate()
        {
            var host = (US)Us;
            string[] filter = (FilterString ?? "").Split('=');
            if (filter.Length != 2 || !System.Text.RegularExpressions.Regex.IsMatch(filter[0].Trim(), "^[A-Za-z_][A-Za-z0-9_]*$"))
            {
                m_error = "Ugyldig filter: " + FilterString;
                return false;
            }
            var lines = host.db.connection1.Query($"SELECT * FROM pelbenor_{host.Client}_{host.Year}..Trans WHERE {filter[0].Trim()} = @v ORDER BY ID",
                new KeyValuePair<string, object>("@v", filter[1].Trim()));
            var form = new Form { Text = "Forespørsel på bilag - " + FilterString, Width = 900, Height = 400, StartPosition = FormStartPosition.CenterScreen };
            form.Controls.Add(new DataGridView { Dock = DockStyle.Fill, DataSource = lines, ReadOnly = true, AllowUserToAddRows = false });
            if (ModalForm)
                form.ShowDialog();
            else
                form.Show();
            return true;
        }
    }
}
