/*
 * Wraps a late-bound Excel worksheet and forwards formatting calls to it: sheet font, bold text,
 * column widths, autofit, number formats and a thin bottom border. Each method resolves its range
 * or columns from an address string at call time, so the helper keeps no state beyond the sheet
 * itself.
 */
using Pelbenor.Platform;

namespace Pelbenor.Platform.PayrollExport
{
    internal class ExcelSheetHelper
    {
        /// <summary>
        /// These are Excel's XlBordersIndex, XlLineStyle and XlBorderWeight enumeration values,
        /// written as plain numbers because the sheet is accessed through dynamic.
        /// </summary>
        private const int xlEdgeBottom = 9;
        private const int xlContinuous = 1;
        private const int xlThin = 2;
        private dynamic _sheet;

        public ExcelSheetHelper(dynamic sheet)
        {
            _sheet = sheet;
        }

        public void SetFont(string fontName)
        {
            _sheet.Cells.Font.Name = fontName;
        }

        public void MakeBold(string range)
        {
            _sheet.Range(range).Font.Bold = true;
        }

        public void SetColumnWidth(string columns, double width)
        {
            _sheet.Columns(columns).ColumnWidth = width;
        }

        public void AutoFitColumns(string columns)
        {
            _sheet.Columns(columns).EntireColumn.AutoFit();
        }

        public void SetNumberFormat(string range, string format)
        {
            // NumberFormatLocal reads the format string in the user's locale, so separators and
            // codes must follow that locale.
            _sheet.Range(range).NumberFormatLocal = format;
        }

        public void UnderlineRange(string range)
        {
            dynamic cell = _sheet.Range(range);
            cell.Borders(xlEdgeBottom).LineStyle = xlContinuous;
            cell.Borders(xlEdgeBottom).Weight = xlThin;
        }
    }
}
