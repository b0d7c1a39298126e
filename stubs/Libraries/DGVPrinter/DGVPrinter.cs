// Stand-in for DGVPrinterHelper (DGVPrinter, not served): prints a DataGridView as a plain table under a title,
// through the system's print dialog and PrintDocument, with the settings the A-melding's callers set.
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Windows.Forms;

namespace DGVPrinterHelper
{
    public class DGVPrinter
    {
        public string Title { get; set; } = "";
        public string SubTitle { get; set; } = "";
        public StringFormatFlags SubTitleFormatFlags { get; set; }
        public bool PageNumbers { get; set; } = true;
        public StringAlignment HeaderCellAlignment { get; set; } = StringAlignment.Near;
        public string Footer { get; set; } = "";

        public void PrintDataGridView(DataGridView grid)
        {
            var doc = new PrintDocument { DocumentName = Title };
            var dlg = new PrintDialog { Document = doc, UseEXDialog = true };
            if (dlg.ShowDialog() != DialogResult.OK)
                return;
            var cols = grid.Columns.Cast<DataGridViewColumn>().Where(c => c.Visible).OrderBy(c => c.DisplayIndex).ToList();
            int row = 0, page = 0;
            doc.PrintPage += (s, e) =>
            {
                page++;
                var font = grid.Font;
                // This stub gives each visible column an equal share of the margin width, so a
                // table with three columns gets a third of it per column whatever the grid's own
                // widths. The DGVPrinter library sizes printed columns from the grid's column
                // widths instead.
                float x = e.MarginBounds.Left, y = e.MarginBounds.Top, w = e.MarginBounds.Width / (float)System.Math.Max(1, cols.Count);
                using (var bold = new Font(font.FontFamily, font.Size * 1.5f, FontStyle.Bold))
                    y += Line(e.Graphics, Title, bold, x, y, e.MarginBounds.Width, new StringFormat());
                y += Line(e.Graphics, SubTitle, font, x, y, e.MarginBounds.Width, new StringFormat(SubTitleFormatFlags));
                var header = new StringFormat { Alignment = HeaderCellAlignment };
                float h = cols.Select((c, i) => Line(e.Graphics, c.HeaderText, font, x + i * w, y, w, header)).DefaultIfEmpty(0).Max();
                for (y += h; row < grid.Rows.Count && y + font.Height < e.MarginBounds.Bottom; row++)
                    y += cols.Select((c, i) => Line(e.Graphics, grid[c.Index, row].FormattedValue?.ToString(), font, x + i * w, y, w, new StringFormat()))
                        .DefaultIfEmpty(0).Max();
                Line(e.Graphics, Footer + (PageNumbers ? "  " + page : ""), font, x, e.MarginBounds.Bottom, e.MarginBounds.Width, new StringFormat());
                e.HasMorePages = row < grid.Rows.Count;
            };
            doc.Print();
        }

        private static float Line(Graphics g, string text, Font font, float x, float y, float width, StringFormat format)
        {
            if (string.IsNullOrEmpty(text))
                return 0;
            var size = g.MeasureString(text, font, (int)width, format);
            g.DrawString(text, font, Brushes.Black, new RectangleF(x, y, width, size.Height), format);
            return size.Height;
        }
    }
}
