/*
 * Shared helpers for Telerik grids: putting a green, yellow or red validation icon into one
 * column's cells, clearing such icons again, and rebinding a grid to a list while keeping the same
 * row selected. Because Telerik reuses cell elements while scrolling, cells that should show no
 * icon need ResetGridCellImage, or they keep an icon left over from earlier formatting.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Telerik.WinControls.UI;

namespace Pelbenor.Platform.PayrollExport
{
    internal static class GridViewHelper
    {
        private static readonly Dictionary<ValidationResultType, Image> _images =
            new Dictionary<ValidationResultType, Image>
                {
                    {ValidationResultType.Ok, Properties.Resources.bullet_square_green},
                    {ValidationResultType.Warning, Properties.Resources.bullet_square_yellow},
                    {ValidationResultType.Error, Properties.Resources.bullet_square_red},
                };

        internal static void SetGridCellValidationImage(CellFormattingEventArgs e, string validationColumn,
                                                        ValidationResultType validationResultType)
        {
            // Rows or cells with no value get no icon and are left untouched.
            if ( e.Row == null || e.CellElement == null || e.CellElement.Value == null)
            {
                return;
            }

            if ( e.Column.Name != validationColumn )
            {
                return;
            }

            e.CellElement.ImageAlignment = ContentAlignment.MiddleLeft;
            e.CellElement.TextImageRelation = TextImageRelation.ImageBeforeText;
            // Only Ok, Warning and Error are in the map; any other value makes the dictionary
            // lookup throw KeyNotFoundException.
            e.CellElement.Image = _images[validationResultType];
        }

        internal static void ResetGridCellImage(GridCellElement element)
        {
            // Local reset drops only values set directly on the element, so the theme or default
            // settings apply again.
            element.ResetValue(LightVisualElement.ImageProperty, ValueResetFlags.Local);
            element.ResetValue(LightVisualElement.ImageAlignmentProperty, ValueResetFlags.Local);
            element.ResetValue(LightVisualElement.TextImageRelationProperty, ValueResetFlags.Local);
        }

        internal static void RefreshGrid<T>(RadGridView grid, List<T> dataSource, int keyColumnIndex)
        {
            // The key of the current row is read before rebinding because the rebind discards it;
            // a grid with no current row fails here.
            var keyVal = grid.CurrentRow.Cells[keyColumnIndex].Value;

            // Clearing DataSource first makes the grid bind again even when the same list instance
            // is passed in.
            grid.DataSource = null;
            grid.DataSource = dataSource;

            foreach (GridViewRowInfo row in grid.Rows)
            {
                // The first row whose key equals the saved one becomes current; if no row matches,
                // the grid keeps whatever current row the rebind gave it.
                if ( row.Cells[keyColumnIndex].Value.Equals(keyVal) )
                {
                    row.IsCurrent = true;
                    break;
                }
            }
        }
    }
}
