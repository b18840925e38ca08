/*
 * A named view of a table whose column-setting list starts empty for callers to fill;
 * TableVM.Reload applies the first default view's list, matching columns by key.
 */
using System.Collections.Generic;

namespace TACResources.Table
{
    // A named view of a table: the settings of its columns.
    public class TableViewSetting
    {
        #region Fields

        private readonly string _name;
        private readonly bool _isDefault;
        private readonly bool _isReadOnly;

        #endregion

        #region Constructor

        public TableViewSetting(string name, bool isDefault, bool isReadOnly)
        {
            this._name = name;
            this._isDefault = isDefault;
            this._isReadOnly = isReadOnly;
            this.Columns = new List<ColumnSetting>();
        }

        #endregion

        #region Properties

        /// <summary>
        /// The list instance never changes, so callers add to it rather than replace it; for a
        /// duplicate key, only the first setting takes effect.
        /// </summary>
        public List<ColumnSetting> Columns { get; private set; }

        #endregion
    }
}
