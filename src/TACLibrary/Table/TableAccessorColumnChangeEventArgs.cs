using System;

namespace TACLibrary.Table
{
    // A change of an accessor's columns (ITableAccessor.ColumnsChanged).
    public class TableAccessorColumnChangeEventArgs : EventArgs
    {
    }
}
