/*
 * Sort directions for a saved column setting; only None exists.
 */
namespace TACResources.Table
{
    public enum ColumnSortDirection
    {
        None
    }
}
