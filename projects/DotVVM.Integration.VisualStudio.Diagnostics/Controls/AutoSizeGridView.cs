/*
 * Resizes auto-width columns to fit each row as it is prepared.
 */
using System.Linq;
using System.Windows.Controls;

namespace DotVVM.Integration.VisualStudio.Diagnostics.Controls
{
    //SEE https://stackoverflow.com/a/8213736
    class AutoSizeGridView : GridView
    {
        protected override void PrepareItem(ListViewItem item)
        {
            var lastColumn = Columns.LastOrDefault();
            foreach (var gridViewColumn in Columns)
            {
                if (gridViewColumn != lastColumn)
                {
                    // Switching an auto (NaN) width to the measured width and back to NaN forces
                    // WPF to measure the column again; the last column is skipped.
                    if (double.IsNaN(gridViewColumn.Width))
                    {
                        gridViewColumn.Width = gridViewColumn.ActualWidth;
                    }
                    gridViewColumn.Width = double.NaN;
                }
            }

            base.PrepareItem(item);
        }
    }
}
