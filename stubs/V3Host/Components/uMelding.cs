// Stand-in for the host's A-melding feedback print view (uEDAGTilbakemeldingLib.uMelding): the feedback viewer
// sets the host context (us) and hands it a feedback file's XML, which it shows as indented text in a window of
// its own.
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml.Linq;

namespace V3Host.Components
{
    [ProgId("uEDAGTilbakemeldingLib.uMelding")]
    public class uMelding
    {
        public object us { get; set; }

        public void ShowXMLFromString(string xml)
        {
            var form = new Form { Text = "Tilbakemelding - utskriftsvisning", Size = new Size(700, 600) };
            form.Controls.Add(new TextBox
            {
                Multiline = true, ReadOnly = true, WordWrap = false, ScrollBars = ScrollBars.Both, Dock = DockStyle.Fill,
                Font = new Font(FontFamily.GenericMonospace, 9), Text = XDocument.Parse(xml).ToString()
            });
            form.Show();
        }
    }
}
