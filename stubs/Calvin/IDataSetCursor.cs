// Replacement of the Affymetrix Command Console SDK (Affymetrix.Data.Calvin), written for this project from the public
// file-format description; it reads only what TACPCALibrary calls.

using System;
using System.Collections.Generic;

namespace Affymetrix.Data.Calvin
{
    public interface IDataSetCursor : IDisposable
    {
        IList<Column> Columns { get; }

        uint RowCount { get; }

        /// <summary>Makes the given row the current one.</summary>
        int Row { set; }

        /// <summary>The column's byte offset in a row; the column is found by its name.</summary>
        int GetColumnOffset<T>(Column<T> column);

        /// <summary>The value of the column at the given offset in the current row.</summary>
        T GetColumnValue_Fast<T>(Column<T> column, int offset);
    }
}
