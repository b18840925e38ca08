/*
 * Defines access to a table whose columns are listed, looked up, added and removed by
 * ColumnIdentifier. Untyped and typed lookups return ITableColumn views of a column's values.
 * Changes to columns go out through ColumnsChanged, which carries the accessor itself with the
 * list of changes passed to RaiseColumnsChangedEvent.
 */
using System;
using System.Collections.Generic;

namespace TACLibrary.Table
{
    public interface ITableAccessor
    {
        #region Events

        event Action<ITableAccessor, List<TableAccessorColumnChangeEventArgs>> ColumnsChanged;

        #endregion

        #region Properties

        List<ColumnInfo> Columns { get; }

        string IDColumnKey { get; }

        int RowCount { get; }

        string TableName { get; }

        #endregion

        #region Columns

        bool HasColumn(ColumnIdentifier colID);

        void RemoveColumn(ColumnIdentifier colID);

        ITableColumn AddColumn(ColumnIdentifier colID, string colName, TableColumnType colType, TableValueType valType, bool? isNullable = null, ColumnIdentifier alias = null, bool? indexed = null);

        ColumnInfo GetColumnInfo(ColumnIdentifier colID, bool throwOnNotFound = false);

        ITableColumn GetColumn(ColumnIdentifier colID, bool inverse);

        ITableColumn<T> GetColumn<T>(ColumnIdentifier colID, bool inverse);

        ITableColumn<T> GetColumn<T>(ColumnInfo colInfo, bool inverse);

        ITableColumn<T> TryGetColumn<T>(ColumnIdentifier colID, bool inverse);

        ITableColumn GetColumn(ColumnInfo colInfo, bool inverse = false);

        void RaiseColumnsChangedEvent(List<TableAccessorColumnChangeEventArgs> changes);

        void SaveComments();

        #endregion
    }
}
