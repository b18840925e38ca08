using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace TACResources.Table
{
    // The rows of a table and their selection.
    public class RowCollection : ObservableCollection<RowVM>
    {
        #region Selection

        // Raised once per change of the selection.
        public event EventHandler SelectionChanged;

        // A snapshot of the selected rows, in row order.
        public IEnumerable<RowVM> SelectedRows
        {
            get { return this.Where(r => r.IsSelected).ToArray(); }
        }

        public void Select(RowVM row)
        {
            this.Select(new[] { row });
        }

        // Selects exactly the given rows (those of this collection); the others are unselected.
        public void Select(IEnumerable<RowVM> rows)
        {
            HashSet<RowVM> selected = new HashSet<RowVM>(rows.Where(r => r != null));
            bool changed = false;
            foreach (RowVM row in this)
            {
                bool isSelected = selected.Contains(row);
                if (row.IsSelected != isSelected)
                {
                    row.IsSelected = isSelected;
                    changed = true;
                }
            }

            if (changed)
            {
                this.RaiseSelectionChanged();
            }
        }

        public void ClearSelection()
        {
            this.Select(Enumerable.Empty<RowVM>());
        }

        // Replaces the rows; the old selection is cleared.
        internal void Reset(IEnumerable<RowVM> rows)
        {
            bool hadSelection = false;
            foreach (RowVM row in this)
            {
                if (row.IsSelected)
                {
                    row.IsSelected = false;
                    hadSelection = true;
                }
            }

            this.Clear();
            foreach (RowVM row in rows)
            {
                this.Add(row);
            }

            if (hadSelection)
            {
                this.RaiseSelectionChanged();
            }
        }

        private void RaiseSelectionChanged()
        {
            EventHandler handler = this.SelectionChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        #endregion
    }
}
