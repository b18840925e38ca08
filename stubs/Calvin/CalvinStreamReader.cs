// Replacement of the Affymetrix Command Console SDK (Affymetrix.Data.Calvin), written for this project from the public
// file-format description; it reads only what TACPCALibrary calls.

using System.Buffers.Binary;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Affymetrix.Data.Calvin
{
    /// <summary>Reads the big-endian items of a Command Console file.</summary>
    internal class CalvinStreamReader
    {
        #region Fields

        private readonly Stream stream;
        private readonly byte[] scratch = new byte[4];

        #endregion

        #region Constructor

        public CalvinStreamReader(Stream stream)
        {
            this.stream = stream;
        }

        #endregion

        #region Methods

        public long Position
        {
            set { this.stream.Position = value; }
        }

        public byte ReadByte()
        {
            return this.Fill(1)[0];
        }

        public int ReadInt32()
        {
            return BinaryPrimitives.ReadInt32BigEndian(this.Fill(4));
        }

        public uint ReadUInt32()
        {
            return BinaryPrimitives.ReadUInt32BigEndian(this.Fill(4));
        }

        /// <summary>STRING: length in bytes, then 1-byte characters.</summary>
        public string ReadString()
        {
            return Encoding.Latin1.GetString(this.ReadBytes(this.ReadInt32()));
        }

        /// <summary>WSTRING: length in characters, then UTF-16 big-endian characters.</summary>
        public string ReadWString()
        {
            return Encoding.BigEndianUnicode.GetString(this.ReadBytes(2L * this.ReadInt32()));
        }

        /// <summary>Reads a parameter list; adds the values as text to the dictionary (if any) unless the name is there already.</summary>
        public void ReadParameters(Dictionary<string, string> parameters)
        {
            int count = this.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                string name = this.ReadWString();
                byte[] value = this.ReadBytes(this.ReadInt32());
                string type = this.ReadWString();
                if (parameters != null && !parameters.ContainsKey(name))
                    parameters.Add(name, ToText(value, type));
            }
        }

        #endregion

        #region Private Methods

        private byte[] Fill(int count)
        {
            this.CheckRemaining(count);
            this.stream.ReadExactly(this.scratch, 0, count);
            return this.scratch;
        }

        private byte[] ReadBytes(long count)
        {
            this.CheckRemaining(count);
            var bytes = new byte[count];
            this.stream.ReadExactly(bytes);
            return bytes;
        }

        private void CheckRemaining(long count)
        {
            if (count < 0 || count > this.stream.Length - this.stream.Position)
                throw new InvalidDataException("The Command Console file is truncated or damaged.");
        }

        private static string ToText(byte[] value, string type)
        {
            CultureInfo invariant = CultureInfo.InvariantCulture;
            switch (type)
            {
                case "text/x-calvin-integer-8":
                    return ((sbyte)value[0]).ToString(invariant);
                case "text/x-calvin-unsigned-integer-8":
                    return value[0].ToString(invariant);
                case "text/x-calvin-integer-16":
                    return BinaryPrimitives.ReadInt16BigEndian(value).ToString(invariant);
                case "text/x-calvin-unsigned-integer-16":
                    return BinaryPrimitives.ReadUInt16BigEndian(value).ToString(invariant);
                case "text/x-calvin-integer-32":
                    return BinaryPrimitives.ReadInt32BigEndian(value).ToString(invariant);
                case "text/x-calvin-unsigned-integer-32":
                    return BinaryPrimitives.ReadUInt32BigEndian(value).ToString(invariant);
                case "text/x-calvin-float":
                    return BinaryPrimitives.ReadSingleBigEndian(value).ToString(invariant);
                case "text/ascii":
                    return Encoding.Latin1.GetString(value).TrimEnd('\0');
                default: // text/plain
                    return Encoding.BigEndianUnicode.GetString(value).TrimEnd('\0');
            }
        }

        #endregion
    }
}
