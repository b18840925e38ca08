/*
 * Shows one accessor column: its identifier, name and value type, plus its visibility, width and
 * list of filter values. It can also build retrievers that read the column's string cells by row
 * index. TableVM creates one per accessor column on each Reload. A saved view then sets IsVisible
 * and DefaultWidth, and ClearAllFilters empties Filters. Of these properties, only IsVisible
 * raises PropertyChanged.
 */
using System.Collections.Generic;
using System.ComponentModel;
using TACLibrary.Table;

namespace TACResources.Table
{
    // One column of a table.
    public class ColumnVM : INotifyPropertyChanged
    {
        #region Fields

        private readonly ITableAccessor _accessor;
        private readonly ColumnInfo _columnInfo;

        #endregion

        #region Constructor

        /// <summary>
        /// Every column starts visible with an empty filter list; the constructor is internal, so
        /// only this assembly creates columns.
        /// </summary>
        internal ColumnVM(ITableAccessor accessor, ColumnInfo columnInfo, bool isIDColumn, double defaultWidth)
        {
            this._accessor = accessor;
            this._columnInfo = columnInfo;
            this.IsIDColumn = isIDColumn;
            this.DefaultWidth = defaultWidth;
            this._isVisible = true;
            this.Filters = new List<string>();
        }

        #endregion

        #region Properties

        public event PropertyChangedEventHandler PropertyChanged;

        public ColumnIdentifier ColumnID
        {
            get { return this._columnInfo.ColumnID; }
        }

        public string ColumnName
        {
            get { return this._columnInfo.ColumnName; }
        }

        public TableValueType ValueType
        {
            get { return this._columnInfo.ValueType; }
        }

        public bool IsIDColumn { get; private set; }

        private bool _isVisible;
        /// <summary>
        /// Notifies only on a real change; setting the same value again raises nothing.
        /// </summary>
        public bool IsVisible
        {
            get { return this._isVisible; }
            set
            {
                if (this._isVisible != value)
                {
                    this._isVisible = value;
                    PropertyChangedEventHandler handler = this.PropertyChanged;
                    if (handler != null)
                    {
                        handler(this, new PropertyChangedEventArgs("IsVisible"));
                    }
                }
            }
        }

        /// <summary>
        /// TableVM sets this from a saved view when the saved width is positive; changing it raises
        /// no PropertyChanged.
        /// </summary>
        public double DefaultWidth { get; internal set; }

        // The values the column is filtered by (none: not filtered).
        public List<string> Filters { get; private set; }

        #endregion

        #region Values

        // Reads the column's text values from the accessor, by the row's index.
        public IValueRetriever<string> GetStringValueRetriever(bool inverse)
        {
            // If the accessor's column is not an ITableColumn<string>, the cast gives null and the
            // retriever then returns false for every row instead of throwing; inverse goes to
            // GetColumn unchanged.
            return new StringValueRetriever(this._accessor.GetColumn(this._columnInfo, inverse) as ITableColumn<string>);
        }

        private class StringValueRetriever : IValueRetriever<string>
        {
            private readonly ITableColumn<string> _column;

            public StringValueRetriever(ITableColumn<string> column)
            {
                this._column = column;
            }

            public bool TryGetValue(RowVM row, out string value)
            {
                // A null column or null row gives false with a null value, so
                // ResourceUtils.GetValue falls back to its default.
                if (this._column == null || row == null)
                {
                    value = null;
                    return false;
                }
                // Looks up the row's accessor index (RowIndex), not its position in the
                // RowCollection.
                return this._column.TryGetValue(row.RowIndex, out value);
            }
        }

        #endregion
    }
}
