using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Pelbenor.Common.CTextInterop
{
    /// <summary>
    /// The host's text table: rows and columns of strings, addressed 1-based as (column, row). Its text
    /// form (TextData) ends each cell with the column divider and each row with the row divider, the
    /// dividers of the host's TEXTLib.
    /// </summary>
    public class CText
    {
        private static readonly TEXTLib.c_text _dividers = new TEXTLib.c_text();
        private readonly List<List<string>> _rows = new List<List<string>>();

        public CText()
        {
        }

        public CText(string textData)
        {
            TextData = textData;
        }

        public int Rows => _rows.Count;

        public int Cols => _rows.Count == 0 ? 0 : _rows.Max(r => r.Count);

        public string TextData
        {
            get
            {
                var text = new StringBuilder();
                foreach (var row in _rows)
                {
                    foreach (var cell in row)
                        text.Append(cell).Append(_dividers.TextdataColumnDivider);
                    text.Append(_dividers.TextdataRowDivider);
                }
                return text.ToString();
            }
            set
            {
                _rows.Clear();
                foreach (var line in (value ?? "").Split(new[] { _dividers.TextdataRowDivider }, System.StringSplitOptions.None))
                {
                    var cells = line.Split(new[] { _dividers.TextdataColumnDivider }, System.StringSplitOptions.None).ToList();
                    if (cells.Count > 1 && cells[cells.Count - 1] == "")
                        cells.RemoveAt(cells.Count - 1);
                    _rows.Add(cells);
                }
                if (_rows.Count > 0 && _rows[_rows.Count - 1].All(c => c == ""))
                    _rows.RemoveAt(_rows.Count - 1);
            }
        }

        /// <summary>The cell at (col, row); "" outside the table. Setting a cell outside it grows the table.</summary>
        public string this[int col, int row]
        {
            get => row >= 1 && row <= Rows && col >= 1 && col <= _rows[row - 1].Count ? _rows[row - 1][col - 1] : "";
            set
            {
                while (Rows < row)
                    _rows.Add(new List<string>());
                var cells = _rows[row - 1];
                while (cells.Count < col)
                    cells.Add("");
                cells[col - 1] = value ?? "";
            }
        }

        public string TextArray(int col, int row) => this[col, row];

        /// <summary>The first row from startRow on whose cell in col equals value (ignoring case), or 0.</summary>
        public int FindRow(string value, int startRow, int col)
        {
            for (int row = System.Math.Max(1, startRow); row <= Rows; row++)
                if (string.Equals(this[col, row], value, System.StringComparison.OrdinalIgnoreCase))
                    return row;
            return 0;
        }

        /// <summary>The first column from startCol on whose cell in row equals value (ignoring case), or 0.</summary>
        public int FindColumn(string value, int startCol, int row)
        {
            for (int col = System.Math.Max(1, startCol); col <= Cols; col++)
                if (string.Equals(this[col, row], value, System.StringComparison.OrdinalIgnoreCase))
                    return col;
            return 0;
        }

        /// <summary>Sets the cell of the column whose caption in row 1 is colName.</summary>
        public void SetValue(string colName, string value, int row)
        {
            int col = FindColumn(colName, 1, 1);
            if (col > 0)
                this[col, row] = value;
        }

        public void InsertRow(int row)
        {
            _rows.Insert(System.Math.Min(System.Math.Max(row - 1, 0), Rows), new List<string>());
        }
    }
}
