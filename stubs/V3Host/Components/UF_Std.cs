// Stand-in for the host's standard library component (UF_StdLib.UF_Std): the screen and list layouts.
// A layout is a tab-separated text file Layouts/<name>.<type>.txt beside the host (first line the
// captions), handed out in the host's text-table form.
using System.IO;
using System.Runtime.InteropServices;
using Pelbenor.Common.CTextInterop;

namespace V3Host.Components
{
    [ProgId("UF_StdLib.UF_Std")]
    public class UF_Std
    {
        public object us { get; set; }

        public string getlayout(string name, string type)
        {
            string file = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Layouts", name + "." + type + ".txt");
            var text = new CText();
            if (!File.Exists(file))
                return "";
            string[] lines = File.ReadAllLines(file);
            for (int row = 0; row < lines.Length; row++)
            {
                string[] cells = lines[row].Split('\t');
                for (int col = 0; col < cells.Length; col++)
                    text[col + 1, row + 1] = cells[col];
            }
            return text.TextData;
        }

        public string getLayout(string name, string type) => getlayout(name, type);
    }
}
