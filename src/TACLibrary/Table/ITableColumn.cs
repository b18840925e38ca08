/*
 * Defines a table column: the same description ColumnInfo holds, plus loading, saving and removing
 * a row's value. The generic form adds reading and writing values of type T, either by row index
 * or all at once.
 */
namespace TACLibrary.Table
{
    public interface ITableColumn
    {
        #region Properties

        ColumnIdentifier ColumnID { get; }

        string ColumnName { get; }

        TableColumnType ColumnType { get; }

        TableValueType ValueType { get; }

        bool IsNullable { get; }

        string GUID { get; }

        #endregion

        #region Methods

        void Load();

        void RemoveValue(int rowIndex);

        void Save();

        #endregion
    }

    public interface ITableColumn<T> : ITableColumn
    {
        #region Values

        void SetValue(int rowIndex, T value);

        bool TryGetValue(int rowIndex, out T value);

        void SetValues(T[] values);

        #endregion
    }
}
