/*
 * Value types a table column may declare: String and Count.
 */
namespace TACLibrary.Table
{
    public enum TableValueType
    {
        String,
        Count
    }
}
