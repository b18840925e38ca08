/*
 * Shows a TableVM in a DataGrid and keeps the two selections in step. On each DataContext change,
 * handlers move from the old table to the new one, columns are rebuilt from the table's visible
 * columns, and the table's selection is copied onto the grid. Selection then flows both ways, with
 * _syncingSelection stopping each side from echoing the other.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using TACResources.Table;

namespace TACPCALibrary
{
    public partial class PCATableView : UserControl
    {
        #region Fields

        private TableVM _table;
        /// <summary>
        /// Set while one side's selection is being copied to the other, so the change events this
        /// raises return at once instead of copying back.
        /// </summary>
        private bool _syncingSelection;

        #endregion

        public PCATableView()
        {
            this.InitializeComponent();
            this.DataContextChanged += this.PCATableView_DataContextChanged;
        }

        #region Table events

        private void PCATableView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Handlers come off the old table first, so a table that is no longer shown cannot
            // rebuild columns or change the grid's selection.
            if (this._table != null)
            {
                this._table.AllColumnsChanged -= this.Table_AllColumnsChanged;
                this._table.Collection.SelectionChanged -= this.Collection_SelectionChanged;
                this._table.PropertyChanged -= this.Table_PropertyChanged;
            }
            this._table = this.DataContext as TableVM;
            if (this._table != null)
            {
                this._table.AllColumnsChanged += this.Table_AllColumnsChanged;
                this._table.Collection.SelectionChanged += this.Collection_SelectionChanged;
                this._table.PropertyChanged += this.Table_PropertyChanged;
            }
            // Runs on every DataContext change, including a change to something that is not a
            // table, which leaves the grid with no columns and no selection.
            this.BuildColumns();
            this.Collection_SelectionChanged(this, EventArgs.Empty);
        }

        private void Table_AllColumnsChanged(object sender, EventArgs e)
        {
            this.BuildColumns();
        }

        private void Table_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only scrolls when the row is set; setting it to null does nothing.
            if (e.PropertyName == "RowToScrollTo" && this._table.RowToScrollTo != null)
            {
                this.grid.ScrollIntoView(this._table.RowToScrollTo);
            }
        }

        #endregion

        #region Columns and selection

        private void BuildColumns()
        {
            this.grid.Columns.Clear();
            if (this._table == null)
            {
                return;
            }
            foreach (ColumnVM column in this._table.AllColumns.Where(c => c.IsVisible))
            {
                // The column binds to the row itself ("."), and its converter reads this column's
                // text from the row, so each column gets its own converter.
                this.grid.Columns.Add(new DataGridTextColumn
                {
                    Header = column.ColumnName,
                    Width = column.DefaultWidth,
                    Binding = new Binding(".") { Mode = BindingMode.OneWay, Converter = new CellConverter(column) }
                });
            }
        }

        private void grid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this._syncingSelection || this._table == null)
            {
                return;
            }
            this._syncingSelection = true;
            try
            {
                // Copies the grid's whole selection into the table; the flag makes the table's
                // SelectionChanged, if raised, return without touching the grid.
                this._table.Collection.Select(this.grid.SelectedItems.Cast<RowVM>().ToList());
            }
            finally
            {
                this._syncingSelection = false;
            }
        }

        private void Collection_SelectionChanged(object sender, EventArgs e)
        {
            if (this._syncingSelection)
            {
                return;
            }
            this._syncingSelection = true;
            try
            {
                // Rebuilds the grid's selection from each row's IsSelected; the grid's own
                // SelectionChanged events return early because of the flag.
                this.grid.SelectedItems.Clear();
                if (this._table != null)
                {
                    foreach (RowVM row in this._table.Collection.Where(r => r.IsSelected))
                    {
                        this.grid.SelectedItems.Add(row);
                    }
                }
            }
            finally
            {
                this._syncingSelection = false;
            }
        }

        #endregion

        #region CellConverter

        // Shows a row's value in one column.
        private sealed class CellConverter : IValueConverter
        {
            private readonly ColumnVM _column;

            public CellConverter(ColumnVM column)
            {
                this._column = column;
            }

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                RowVM row = value as RowVM;
                string text;
                // A row the retriever has no value for shows as an empty cell, as does anything
                // that is not a RowVM.
                if (row != null && this._column.GetStringValueRetriever(false).TryGetValue(row, out text))
                {
                    return text;
                }
                return string.Empty;
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // The bindings are one-way, so nothing is written back.
                return Binding.DoNothing;
            }
        }

        #endregion
    }
}
