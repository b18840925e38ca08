/*
 * Describes one table column: its identifier, name, column type, value type, whether it is
 * nullable, and a GUID string. The constructor fixes every value, and nothing can change them
 * afterwards.
 */
namespace TACLibrary.Table
{
    public class ColumnInfo
    {
        #region Properties

        public ColumnIdentifier ColumnID { get; private set; }

        public string ColumnName { get; private set; }

        public TableColumnType ColumnType { get; private set; }

        public TableValueType ValueType { get; private set; }

        public bool IsNullable { get; private set; }

        public string GUID { get; private set; }

        #endregion

        #region Constructor

        public ColumnInfo(ColumnIdentifier columnID, string columnName, TableColumnType columnType, TableValueType valueType, bool isNullable, string guid)
        {
            this.ColumnID = columnID;
            this.ColumnName = columnName;
            this.ColumnType = columnType;
            this.ValueType = valueType;
            this.IsNullable = isNullable;
            this.GUID = guid;
        }

        #endregion
    }
}
