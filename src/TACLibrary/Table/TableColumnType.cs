/*
 * Kinds of table column; Default is the only one defined.
 */
namespace TACLibrary.Table
{
    public enum TableColumnType
    {
        Default
    }
}
