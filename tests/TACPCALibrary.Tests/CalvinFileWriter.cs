/*
 * Builds small Command Console files in memory and writes them to disk for the tests. Write emits
 * two leading bytes, the group count, a generic data header and then each group with its data
 * sets, every number big-endian. A field that must hold the position of something written later is
 * first zeroed and then filled by Patch once that position is known. WriteCel wraps Write for a
 * CEL-like file.
 */
using System;
using System.IO;
using System.Text;
using Affymetrix.Data.Calvin;

namespace TACPCALibrary.Tests
{
    /// <summary>Writes small Command Console (Calvin) files laid out as in shared/calvin-format.md.</summary>
    internal static class CalvinFileWriter
    {
        #region Types and Methods

        /// <summary>A fixed-size column (BYTE to FLOAT, not STRING/WSTRING) with one value per row.</summary>
        internal sealed record ColumnSpec(string Name, ColumnType Type, Array Values);

        /// <summary>
        /// A data set whose row count comes from its first column, which every other column must
        /// match.
        /// </summary>
        internal sealed record SetSpec(string Name, params ColumnSpec[] Columns);

        internal sealed record GroupSpec(string Name, params SetSpec[] Sets);

        /// <summary>A CEL file: "Default Group" with the FLOAT sets "Intensity" and "StdDev" (intensity / 10).</summary>
        public static void WriteCel(string path, float[] intensities, string arrayType = "HG-U133_Plus_2",
            (string Name, string Value)[] parentParameters = null)
        {
            var intensity = new SetSpec("Intensity", new ColumnSpec("Intensity", ColumnType.Float, intensities));
            var stdDev = new SetSpec("StdDev", new ColumnSpec("StdDev", ColumnType.Float, Array.ConvertAll(intensities, v => v / 10)));
            Write(path, "affymetrix-calvin-intensity", new[] { ("affymetrix-array-type", arrayType) }, parentParameters,
                new GroupSpec("Default Group", intensity, stdDev));
        }

        /// <summary>A file with a generic data header (text/plain parameters, optionally one parent) and the groups.</summary>
        public static void Write(string path, string dataTypeId, (string Name, string Value)[] parameters,
            (string Name, string Value)[] parentParameters, params GroupSpec[] groups)
        {
            var s = new MemoryStream();
            // Two fixed leading bytes, then the group count and a zeroed field that later receives
            // the first group's position.
            s.Write(new byte[] { 59, 1 });
            Num(s, groups.Length, 4);
            long nextField = s.Position; // the field that gets the next group's position
            Num(s, 0, 4);
            WriteHeader(s, dataTypeId, parameters, parentParameters);
            foreach (GroupSpec group in groups)
            {
                Patch(s, nextField);
                nextField = s.Position;
                // A group header starts with two 4-byte fields: the next group's position, then
                // the first set's position. Both are written as zero here and patched later.
                long nextSetField = s.Position + 4;
                Num(s, 0, 8);
                Num(s, group.Sets.Length, 4);
                Text(s, group.Name, true);
                foreach (SetSpec set in group.Sets)
                {
                    Patch(s, nextSetField);
                    // A set header also begins with two 4-byte fields. The first is the position
                    // of the set's row data, patched once the column list and row count are
                    // written. The second is the next set's position.
                    long dataField = s.Position;
                    nextSetField = s.Position + 4;
                    Num(s, 0, 8);
                    Text(s, set.Name, true);
                    WriteParameters(s, new[] { ("set-parameter", set.Name) });
                    Num(s, set.Columns.Length, 4);
                    foreach (ColumnSpec c in set.Columns)
                    {
                        Text(s, c.Name, true);
                        s.WriteByte((byte)c.Type);
                        Num(s, Size(c.Type), 4);
                    }
                    int rows = set.Columns.Length == 0 ? 0 : set.Columns[0].Values.Length;
                    Num(s, rows, 4);
                    Patch(s, dataField);
                    // Rows follow one after another, each holding its values in column order. A
                    // float is written as its IEEE bit pattern, so 1f becomes 3F 80 00 00. Other
                    // types are written as the low bytes of the integer.
                    for (int r = 0; r < rows; r++)
                        foreach (ColumnSpec c in set.Columns)
                            Num(s, c.Type == ColumnType.Float ? BitConverter.SingleToInt32Bits(Convert.ToSingle(c.Values.GetValue(r)))
                                : Convert.ToInt64(c.Values.GetValue(r)), Size(c.Type));
                }
                // In a group with no sets, nextSetField is still the group's own first-set field,
                // which then receives the end position.
                Patch(s, nextSetField); // the last "next" points past the data
            }
            Patch(s, nextField);
            File.WriteAllBytes(path, s.ToArray());
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Data type and a fresh GUID go in as one-byte strings, the fixed timestamp and locale as
        /// wide strings, then the parameters and a parent count of 0 or 1. The parent header is
        /// written recursively and has no parent of its own.
        /// </summary>
        private static void WriteHeader(Stream s, string dataTypeId, (string, string)[] parameters, (string, string)[] parentParameters)
        {
            Text(s, dataTypeId, false);
            Text(s, Guid.NewGuid().ToString(), false);
            Text(s, "2024-01-01T00:00:00Z", true);
            Text(s, "en-US", true);
            WriteParameters(s, parameters ?? new (string, string)[0]);
            Num(s, parentParameters == null ? 0 : 1, 4);
            if (parentParameters != null)
                WriteHeader(s, "affymetrix-calvin-scan-acquisition", parentParameters, null);
        }

        /// <summary>Parameters as text/plain, each value padded with two zero characters.</summary>
        private static void WriteParameters(Stream s, (string Name, string Value)[] parameters)
        {
            Num(s, parameters.Length, 4);
            foreach ((string name, string value) in parameters)
            {
                Text(s, name, true);
                // The length field counts bytes including the padding: "log2" becomes 6 characters
                // and a length of 12.
                byte[] bytes = Encoding.BigEndianUnicode.GetBytes(value + "\0\0");
                Num(s, bytes.Length, 4);
                s.Write(bytes);
                Text(s, "text/plain", true);
            }
        }

        /// <summary>WSTRING (wide) or STRING.</summary>
        private static void Text(Stream s, string text, bool wide)
        {
            // The length counts characters, not bytes, so a wide "QC" is 00 00 00 02 followed by 4
            // bytes of text.
            Num(s, text.Length, 4);
            s.Write((wide ? Encoding.BigEndianUnicode : Encoding.Latin1).GetBytes(text));
        }

        private static int Size(ColumnType type)
        {
            // Relies on the ColumnType values being ordered with the one-byte types up to UByte
            // and the two-byte types up to UShort. Every later type is written with 4 bytes.
            return type <= ColumnType.UByte ? 1 : type <= ColumnType.UShort ? 2 : 4;
        }

        /// <summary>The low <paramref name="size"/> bytes of the number, big-endian.</summary>
        private static void Num(Stream s, long value, int size)
        {
            for (int i = size - 1; i >= 0; i--)
                s.WriteByte((byte)(value >> (8 * i)));
        }

        /// <summary>Writes the current position into the given 4-byte field.</summary>
        private static void Patch(Stream s, long field)
        {
            long position = s.Position;
            s.Position = field;
            Num(s, position, 4);
            s.Position = position;
        }

        #endregion
    }
}
