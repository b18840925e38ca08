/*
 * Builds a table's columns and rows from an ITableAccessor, and keeps the column order and the row
 * collection. Callers set TableAccessor and then call Reload. Reload replaces AllColumns, resets
 * the rows (which clears the selection), can apply the first view from GetDefaultViewSettings, and
 * finally raises AllColumnsChanged. Save writes the current order, visibility and widths into the
 * viewer settings under a key built from the table type. Disposing drops the accessor, the columns
 * and the rows, but keeps the same RowCollection instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TACLibrary.Config;
using TACLibrary.Table;
using TACResources.ViewModels;

namespace TACResources.Table
{
    // The view model of a table: the columns and rows of its accessor, and the row selection.
    public class TableVM : DisposableVM
    {
        #region Fields

        /// <summary>
        /// Every column starts at this width until a view gives it a positive width.
        /// </summary>
        private const double DefaultColumnWidth = 100;

        private readonly string _tableType;
        private readonly ViewerSetting _settings;

        #endregion

        #region Constructor

        /// <summary>
        /// tableType forms the settings key used by Save, and settings is where Save stores the
        /// columns.
        /// </summary>
        public TableVM(string tableType, ViewerSetting settings)
        {
            this._tableType = tableType;
            this._settings = settings;
            this._showViewOptions = true;
            this._showAddCommentButton = true;
            this.AllColumns = new List<ColumnVM>();
            this.Collection = new RowCollection();
        }

        #endregion

        #region Properties

        private bool _showViewOptions;
        public bool ShowViewOptions
        {
            get { return this._showViewOptions; }
            set { this.SetField(ref this._showViewOptions, value, "ShowViewOptions"); }
        }

        private bool _showAddCommentButton;
        public bool ShowAddCommentButton
        {
            get { return this._showAddCommentButton; }
            set { this.SetField(ref this._showAddCommentButton, value, "ShowAddCommentButton"); }
        }

        // Read by Reload.
        public ITableAccessor TableAccessor { get; set; }

        /// <summary>
        /// Replaced by a new list rather than changed in place; AllColumnsChanged is raised only at
        /// the end of Reload.
        /// </summary>
        public List<ColumnVM> AllColumns { get; private set; }

        public event EventHandler AllColumnsChanged;

        // The rows; the same instance for the view model's lifetime.
        public RowCollection Collection { get; private set; }

        // Notifies on every set, so that the view scrolls even to the same row again.
        private RowVM _rowToScrollTo;
        public RowVM RowToScrollTo
        {
            get { return this._rowToScrollTo; }
            set
            {
                this._rowToScrollTo = value;
                this.OnPropertyChanged("RowToScrollTo");
            }
        }

        #endregion

        #region Load

        // Rebuilds the columns and rows from TableAccessor (the selection is cleared).
        public void Reload(bool applyDefaultView)
        {
            // Read once, so the whole rebuild uses a single accessor; when it is null, columns and
            // rows both end up empty.
            ITableAccessor accessor = this.TableAccessor;
            List<ColumnVM> columns = new List<ColumnVM>();
            List<RowVM> rows = new List<RowVM>();

            if (accessor != null)
            {
                ColumnInfo idInfo = null;
                foreach (ColumnInfo info in accessor.Columns)
                {
                    // Every column whose key equals IDColumnKey is flagged as an ID column, but
                    // only the first one supplies the row IDs.
                    bool isIDColumn = info.ColumnID.ColumnKey == accessor.IDColumnKey;
                    if (isIDColumn && idInfo == null)
                    {
                        idInfo = info;
                    }
                    columns.Add(new ColumnVM(accessor, info, isIDColumn, DefaultColumnWidth));
                }

                // With no ID column, or one that is not a string column, ids stays null and every
                // row gets a null ID.
                ITableColumn<string> ids = idInfo == null ? null : accessor.GetColumn(idInfo, false) as ITableColumn<string>;
                for (int i = 0; i < accessor.RowCount; i++)
                {
                    string id = null;
                    if (ids != null)
                    {
                        // The returned bool is ignored; the row takes whatever TryGetValue leaves
                        // in id.
                        ids.TryGetValue(i, out id);
                    }
                    // Row i maps to accessor row i: a RowCount of 3 gives rows with RowIndex 0, 1
                    // and 2.
                    rows.Add(new RowVM(i, id));
                }
            }

            this.AllColumns = columns;
            // Reset unselects the old rows, then raises SelectionChanged once, after the new rows
            // are in, if any old row was selected.
            this.Collection.Reset(rows);

            if (applyDefaultView)
            {
                // Only the first view is used; the base method returns an empty list, so nothing
                // is applied unless a subclass overrides it.
                List<TableViewSetting> views = this.GetDefaultViewSettings();
                if (views != null && views.Count > 0)
                {
                    this.ApplyView(views[0]);
                }
            }

            // Raised last, so handlers see the columns already ordered and sized by the view.
            EventHandler handler = this.AllColumnsChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        // Visibility and width by column key; order by ColumnOrderIndex (columns without a setting go last).
        private void ApplyView(TableViewSetting view)
        {
            // The first setting for a key wins, and settings with a null key are skipped.
            Dictionary<string, ColumnSetting> byKey = new Dictionary<string, ColumnSetting>();
            foreach (ColumnSetting setting in view.Columns)
            {
                if (setting.ColumnKey != null && !byKey.ContainsKey(setting.ColumnKey))
                {
                    byKey.Add(setting.ColumnKey, setting);
                }
            }

            Dictionary<ColumnVM, int> order = new Dictionary<ColumnVM, int>();
            foreach (ColumnVM column in this.AllColumns)
            {
                ColumnSetting setting;
                if (column.ColumnID.ColumnKey != null && byKey.TryGetValue(column.ColumnID.ColumnKey, out setting))
                {
                    column.IsVisible = setting.IsVisible;
                    // A zero or negative saved width leaves the column's current width unchanged.
                    if (setting.ColumnWidth > 0)
                    {
                        column.DefaultWidth = setting.ColumnWidth;
                    }
                    order[column] = setting.ColumnOrderIndex;
                }
                else
                {
                    // int.MaxValue sorts unmatched columns after all matched ones. OrderBy is
                    // stable, so with A=2, B=0 and C unmatched the result is B, A, C.
                    order[column] = int.MaxValue;
                }
            }

            // Builds a new list; no event is raised here, because Reload raises AllColumnsChanged
            // afterwards.
            this.AllColumns = this.AllColumns.OrderBy(c => order[c]).ToList();
        }

        /// <summary>
        /// Subclasses return the saved views here; Reload applies only the entry at index 0.
        /// </summary>
        protected virtual List<TableViewSetting> GetDefaultViewSettings()
        {
            return new List<TableViewSetting>();
        }

        #endregion

        #region Settings

        // Stores the current column settings in the viewer settings.
        public void Save()
        {
            // ColumnOrderIndex is the column's current position, so applying these settings later
            // restores this order. Filter mode and sort are always stored as None, and the filter
            // values are not stored.
            List<ColumnSetting> columns = new List<ColumnSetting>(this.AllColumns.Count);
            for (int i = 0; i < this.AllColumns.Count; i++)
            {
                ColumnVM column = this.AllColumns[i];
                columns.Add(new ColumnSetting
                {
                    IsVisible = column.IsVisible,
                    ColumnOrderIndex = i,
                    ColumnKey = column.ColumnID.ColumnKey,
                    FilterMode = ColumnFilterMode.None,
                    SortDirection = ColumnSortDirection.None,
                    ColumnWidth = column.DefaultWidth,
                    ContrastIndex = column.ColumnID.ContrastIndex
                });
            }

            // The key is the table type plus "_ColumnSettings"; for table type "Orders" it is
            // "Orders_ColumnSettings".
            this._settings.Set(this._tableType + "_ColumnSettings", columns);
        }

        #endregion

        #region Filters and Scrolling

        public void ClearAllFilters()
        {
            // Only empties each filter list; no change notification is raised.
            foreach (ColumnVM column in this.AllColumns)
            {
                column.Filters.Clear();
            }
        }

        // Scrolls to the first selected row.
        public void ScrollToSelection()
        {
            // Takes the first selected row in collection order and does nothing when no row is
            // selected; the setter notifies even if that row is already the target.
            RowVM first = this.Collection.FirstOrDefault(r => r.IsSelected);
            if (first != null)
            {
                this.RowToScrollTo = first;
            }
        }

        #endregion

        #region Dispose

        protected override void OnDispose()
        {
            // The RowCollection is emptied but kept; Clear does not go through Reset, so
            // SelectionChanged is not raised here.
            this.TableAccessor = null;
            this.AllColumns = new List<ColumnVM>();
            this.Collection.Clear();
            this._rowToScrollTo = null;
            base.OnDispose();
        }

        #endregion
    }
}
