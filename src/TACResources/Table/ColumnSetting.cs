/*
 * A plain record for one column of a saved view; TableVM.Save fills it from its columns, and
 * TableVM.ApplyView matches it back by ColumnKey.
 */
namespace TACResources.Table
{
    // How one column of a table view is shown.
    public class ColumnSetting
    {
        #region Properties

        public bool IsVisible { get; set; }

        public int ColumnOrderIndex { get; set; }

        public string ColumnKey { get; set; }

        public ColumnFilterMode FilterMode { get; set; }

        public ColumnSortDirection SortDirection { get; set; }

        public double ColumnWidth { get; set; }

        public int ContrastIndex { get; set; }

        #endregion
    }
}
