/*
 * Filter modes for a saved column setting; only None exists.
 */
namespace TACResources.Table
{
    public enum ColumnFilterMode
    {
        None
    }
}
