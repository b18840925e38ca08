// Replacement of the Affymetrix Command Console SDK (Affymetrix.Data.Calvin), written for this project from the public
// file-format description; it reads only what TACPCALibrary calls.

using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;

namespace Affymetrix.Data.Calvin
{
    /// <summary>Reads the rows of a data set a block at a time; does not own the stream.</summary>
    internal class DataSetCursor : IDataSetCursor
    {
        #region Fields

        private const uint MaxBufferRows = 65536;

        private readonly Stream stream;
        private readonly CalvinDataSet dataSet;
        private readonly int rowSize;
        private readonly int bufferRows;
        private byte[] buffer;
        private long bufferFirstRow;
        private int bufferRowCount;
        private int rowOffset;

        #endregion

        #region Constructor

        public DataSetCursor(Stream stream, CalvinDataSet dataSet, uint bufferRows)
        {
            this.stream = stream;
            this.dataSet = dataSet;
            foreach (Column column in dataSet.Columns)
                this.rowSize += column.Size;
            this.bufferRows = (int)Math.Max(1, Math.Min(Math.Min(bufferRows, MaxBufferRows), dataSet.RowCount));
        }

        #endregion

        #region IDataSetCursor Members

        public IList<Column> Columns
        {
            get { return this.dataSet.Columns; }
        }

        public uint RowCount
        {
            get { return this.dataSet.RowCount; }
        }

        public int Row
        {
            set
            {
                if (value < 0 || value >= this.dataSet.RowCount)
                    throw new ArgumentOutOfRangeException("value", value, "Row of data set '" + this.dataSet.Name + "'.");
                long index = value - this.bufferFirstRow;
                if (index < 0 || index >= this.bufferRowCount)
                {
                    this.Fill(value);
                    index = 0;
                }
                this.rowOffset = (int)index * this.rowSize;
            }
        }

        public int GetColumnOffset<T>(Column<T> column)
        {
            int offset = 0;
            foreach (Column c in this.dataSet.Columns)
            {
                if (c.Name == column.Name)
                    return offset;
                offset += c.Size;
            }
            throw new ArgumentException("The column '" + column.Name + "' is not in the data set '" + this.dataSet.Name + "'.");
        }

        public T GetColumnValue_Fast<T>(Column<T> column, int offset)
        {
            if (typeof(T) != typeof(float))
                throw new NotSupportedException("Only float columns can be read.");
            float value = BinaryPrimitives.ReadSingleBigEndian(new ReadOnlySpan<byte>(this.buffer, this.rowOffset + offset, 4));
            return (T)(object)value;
        }

        public void Dispose()
        {
            this.buffer = null;
            this.bufferRowCount = 0;
        }

        #endregion

        #region Private Methods

        private void Fill(int row)
        {
            int count = (int)Math.Min(this.bufferRows, this.dataSet.RowCount - (uint)row);
            if (this.buffer == null)
                this.buffer = new byte[this.bufferRows * this.rowSize];
            this.stream.Position = this.dataSet.DataPosition + (long)row * this.rowSize;
            this.stream.ReadExactly(this.buffer, 0, count * this.rowSize);
            this.bufferFirstRow = row;
            this.bufferRowCount = count;
        }

        #endregion
    }
}
