/*
 * Stores one table column as a fixed-length string array addressed by row index. Its metadata is
 * fixed at construction: a non-nullable String column carrying a fresh GUID.
 */
using System;
using TACLibrary.Table;

namespace TACPCALibrary
{
    public class PCATableColumn : ITableColumn<string>
    {
        private readonly ColumnInfo _colInfo;
        /// <summary>
        /// A null entry means the row has no value; RemoveValue writes null, and TryGetValue
        /// returns false for it.
        /// </summary>
        private string[] _values;

        public ColumnInfo ColInfo { get { return this._colInfo; } }

        public ColumnIdentifier ColumnID { get { return this._colInfo.ColumnID; } }

        public string ColumnName { get { return this._colInfo.ColumnName; } }

        public TableColumnType ColumnType { get { return this._colInfo.ColumnType; } }

        public TableValueType ValueType { get { return this._colInfo.ValueType; } }

        public bool IsNullable { get { return false; } }

        public string GUID { get { return this._colInfo.GUID; } }

        public PCATableColumn(int rowCount, string colKey, string colName)
        {
            this._values = new string[rowCount];
            this._colInfo = new ColumnInfo(new ColumnIdentifier(colKey), colName, TableColumnType.Default, TableValueType.String, false, Guid.NewGuid().ToString());
        }

        /// <summary>
        /// Load and Save do nothing because values live only in memory.
        /// </summary>
        public void Load() { }

        public void RemoveValue(int rowIndex) { this._values[rowIndex] = null; }

        public void Save() { }

        public void SetValue(int rowIndex, string value) { this._values[rowIndex] = value; }

        public bool TryGetValue(int rowIndex, out string value) { value = this._values[rowIndex]; return value != null; }

        public void SetValues(string[] values)
        {
            if (values.Length != this._values.Length)
                throw new Exception("Input length is not same as current row count.");

            // The caller's array is kept as is, not copied, so later changes to it show through
            // this column.
            this._values = values;
        }
    }
}
