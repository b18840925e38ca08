// Replacement of the Affymetrix Command Console SDK (Affymetrix.Data.Calvin), written for this project from the public
// file-format description; it reads only what TACPCALibrary calls.

namespace Affymetrix.Data.Calvin
{
    public enum ColumnType
    {
        Byte = 0,
        UByte = 1,
        Short = 2,
        UShort = 3,
        Int = 4,
        UInt = 5,
        Float = 6,
        String = 7,
        WString = 8
    }

    public class Column
    {
        #region Constructor

        public Column(string name, ColumnType type, int size)
        {
            this.Name = name;
            this.Type = type;
            this.Size = size;
        }

        #endregion

        #region Properties

        public string Name { get; private set; }

        public ColumnType Type { get; private set; }

        /// <summary>Size of the column in a row, in bytes.</summary>
        public int Size { get; private set; }

        #endregion
    }

    public class Column<T> : Column
    {
        protected Column(string name, ColumnType type, int size)
            : base(name, type, size)
        {
        }
    }

    public class FloatColumn : Column<float>
    {
        public FloatColumn(string name)
            : base(name, ColumnType.Float, 4)
        {
        }
    }
}
