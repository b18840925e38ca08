/*
 * Presents a list of PCA data rows as an in-memory table of string columns indexed by row
 * position. The constructor turns each row's ID and attribute dictionary into PCATableColumn
 * instances. The column map and the Columns list of ColumnInfo are built together and must stay in
 * step, which RemoveColumn keeps by deleting from both. Lookups search Columns through
 * GetColumnInfo, then fetch the column from the map. GetMappings reads the ID column back to turn
 * row IDs into row indexes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TACLibrary.Table;

namespace TACPCALibrary
{
    public class PCATableAccessor : ITableAccessor
    {
        public event Action<ITableAccessor, List<TableAccessorColumnChangeEventArgs>> ColumnsChanged;
        public List<ColumnInfo> Columns { get; private set; }
        public string IDColumnKey { get { return "PCA_Table_Key"; } }
        public int RowCount { get; private set; }
        public string TableName { get { return "PCATable"; } }

        /// <summary>
        /// Owns every column object; AddColumn throws, so after construction this map can only
        /// shrink.
        /// </summary>
        private readonly Dictionary<ColumnIdentifier, PCATableColumn> _tableCols = new Dictionary<ColumnIdentifier, PCATableColumn>();

        public PCATableAccessor(List<PCADataRow> rows)
        {
            RowCount = rows.Count;

            // The ID column is created first and filled for every row, so GetMappings finds it
            // unless it is removed.
            var idCol = new PCATableColumn(RowCount, IDColumnKey, "ID");
            this._tableCols[idCol.ColumnID] = idCol;

            for (int i = 0; i < rows.Count; i++)
            {
                var row = rows[i];
                idCol.SetValue(i, row.ID);

                if (row.Attributes != null && row.Attributes.Count > 0)
                {
                    foreach (var attr in row.Attributes)
                    {
                        PCATableColumn col;
                        var colID = new ColumnIdentifier(attr.Key);
                        // A column is created the first time an attribute key appears and reused
                        // for later rows. Each column is sized for all rows, so a row lacking that
                        // key keeps null there, which TryGetValue reports as no value.
                        if (!this._tableCols.TryGetValue(colID, out col))
                        {
                            col = new PCATableColumn(RowCount, attr.Key, attr.Key);
                            this._tableCols[colID] = col;
                        }
                        col.SetValue(i, attr.Value);
                    }
                }
            }

            // Taken once, after all columns exist, in map order.
            Columns = this._tableCols.Select(t => t.Value.ColInfo).ToList();
        }

        public bool HasColumn(ColumnIdentifier colID)
        {
            return this._tableCols.ContainsKey(colID);
        }

        public void RemoveColumn(ColumnIdentifier colID)
        {
            this._tableCols.Remove(colID);
            var colInfo = GetColumnInfo(colID);
            if (colInfo != null)
                Columns.Remove(colInfo);
        }

        public ITableColumn AddColumn(ColumnIdentifier colID, string colName, TableColumnType colType, TableValueType valType, bool? isNullable = null, ColumnIdentifier alias = null, bool? indexed = null)
        {
            throw new NotSupportedException($"{nameof(AddColumn)} is not supported for {nameof(PCATableAccessor)}");
        }

        public ColumnInfo GetColumnInfo(ColumnIdentifier colID, bool throwOnNotFound = false)
        {
            var colInfo = Columns.FirstOrDefault(c => c.ColumnID == colID);
            if (throwOnNotFound && colInfo == null)
                throw new Exception($"The column {colID} does not exists.");
            return colInfo;
        }

        public ITableColumn GetColumn(ColumnIdentifier colID, bool inverse)
        {
            var colInfo = GetColumnInfo(colID, true);
            return GetColumn(colInfo, inverse);
        }

        public ITableColumn<T> GetColumn<T>(ColumnIdentifier colID, bool inverse)
        {
            var colInfo = GetColumnInfo(colID, true);
            return GetColumn<T>(colInfo, inverse);
        }

        public ITableColumn<T> GetColumn<T>(ColumnInfo colInfo, bool inverse)
        {
            // Every column here is a PCATableColumn, so the cast succeeds for T as string and
            // throws for other types such as float.
            var col = GetColumn(colInfo, inverse);
            if (col is ITableColumn<T>)
                return (ITableColumn<T>)col;
            else
                throw new Exception($"Unable to cast the col {colInfo.ColumnID.ID} from {col.GetType()} to {typeof(T)}.");
        }

        public ITableColumn<T> TryGetColumn<T>(ColumnIdentifier colID, bool inverse)
        {
            // Unlike GetColumn<T>, a missing column or a type mismatch yields null instead of an
            // exception.
            var colInfo = GetColumnInfo(colID);
            if (colInfo == null)
                return null;
            var col = GetColumn(colInfo, inverse);
            if (col is ITableColumn<T>)
                return (ITableColumn<T>)col;
            return null;
        }

        public ITableColumn GetColumn(ColumnInfo colInfo, bool inverse = false)
        {
            // An identifier absent from the map makes the dictionary indexer throw
            // KeyNotFoundException.
            return this._tableCols[colInfo.ColumnID];
        }

        public void RaiseColumnsChangedEvent(List<TableAccessorColumnChangeEventArgs> changes)
        {
            ColumnsChanged?.Invoke(this, changes);
        }


        public void SaveComments()
        {
            throw new NotSupportedException();
        }

        public Dictionary<string, int> GetMappings()
        {
            // Throws if the ID column has been removed, since GetColumn<T> resolves it through
            // GetColumnInfo with throwing enabled.
            var idCol = GetColumn<string>(new ColumnIdentifier(IDColumnKey), false);
            var mappings = new Dictionary<string, int>(RowCount);

            for (int i = 0; i < RowCount; i++)
            {
                string id;
                // Rows whose ID is null are left out, and a repeated ID keeps its last index: IDs
                // a, b, a give a to 2 and b to 1.
                if (idCol.TryGetValue(i, out id))
                    mappings[id] = i;
            }
            return mappings;
        }
    }
}
