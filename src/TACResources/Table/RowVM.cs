/*
 * Holds one table row's accessor index and ID, plus a selection flag that RowCollection sets and
 * that notifies bindings only when it actually changes.
 */
using System.ComponentModel;

namespace TACResources.Table
{
    // One row of a table: its ID and its index in the table accessor.
    public class RowVM : INotifyPropertyChanged
    {
        #region Constructor

        internal RowVM(int rowIndex, string id)
        {
            // RowIndex is the accessor row that value retrievers read; ID is null when the table
            // has no usable ID column.
            this.RowIndex = rowIndex;
            this.ID = id;
        }

        #endregion

        #region Properties

        public event PropertyChangedEventHandler PropertyChanged;

        public string ID { get; private set; }

        public int RowIndex { get; private set; }

        private bool _isSelected;
        public bool IsSelected
        {
            get { return this._isSelected; }
            // Internal setter: code outside this assembly changes the selection only through
            // RowCollection, which also raises SelectionChanged.
            internal set
            {
                if (this._isSelected != value)
                {
                    this._isSelected = value;
                    PropertyChangedEventHandler handler = this.PropertyChanged;
                    if (handler != null)
                    {
                        handler(this, new PropertyChangedEventArgs("IsSelected"));
                    }
                }
            }
        }

        #endregion
    }
}
