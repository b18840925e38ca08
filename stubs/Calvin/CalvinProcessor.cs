// Replacement of the Affymetrix Command Console SDK (Affymetrix.Data.Calvin), written for this project from the public
// file-format description; it reads only what TACPCALibrary calls.

using System.Collections.Generic;
using System.IO;

namespace Affymetrix.Data.Calvin
{
    /// <summary>Opens the data sets of one Command Console file; keeps the stream but does not own or close it.</summary>
    public class CalvinProcessor
    {
        #region Fields

        private const byte Magic = 59;
        private const byte Version = 1;

        private readonly Stream stream;
        private readonly List<CalvinDataGroup> dataGroups;

        #endregion

        #region Constructor

        private CalvinProcessor(Stream stream, List<CalvinDataGroup> dataGroups)
        {
            this.stream = stream;
            this.dataGroups = dataGroups;
        }

        #endregion

        #region Static Methods

        /// <summary>Parses the whole header of the file.</summary>
        public static CalvinProcessor OpenCalvinData(Stream stream, out CalvinData calvinData)
        {
            var reader = new CalvinStreamReader(stream);
            int groupCount;
            uint groupPosition;
            ReadFileHeader(reader, out groupCount, out groupPosition);

            calvinData = new CalvinData();
            calvinData.DataTypeId = ReadGenericHeader(reader, calvinData.Parameters);
            calvinData.DataGroups.AddRange(ReadDataGroups(reader, groupCount, groupPosition));
            return new CalvinProcessor(stream, calvinData.DataGroups);
        }

        /// <summary>
        /// Reads only this file's data groups and sets (not the generic header), for files laid out like one read before;
        /// parses the whole header and sets <paramref name="calvinData"/> when it is null.
        /// </summary>
        public static CalvinProcessor OpenCalvinData_NoHeader(Stream stream, ref CalvinData calvinData)
        {
            if (calvinData == null)
                return OpenCalvinData(stream, out calvinData);

            var reader = new CalvinStreamReader(stream);
            int groupCount;
            uint groupPosition;
            ReadFileHeader(reader, out groupCount, out groupPosition);
            return new CalvinProcessor(stream, ReadDataGroups(reader, groupCount, groupPosition));
        }

        #endregion

        #region Methods

        public uint GetDataSetRowCount(string dataGroupName, string dataSetName)
        {
            return this.FindDataSet(dataGroupName, dataSetName).RowCount;
        }

        public IDataSetCursor OpenDataSet(string dataGroupName, string dataSetName, uint bufferRows, bool readAhead)
        {
            return new DataSetCursor(this.stream, this.FindDataSet(dataGroupName, dataSetName), bufferRows);
        }

        public IDataSetCursor OpenDataSet(string dataGroupName, string dataSetName, bool readAhead, uint bufferRows, bool keepOpen)
        {
            return new DataSetCursor(this.stream, this.FindDataSet(dataGroupName, dataSetName), bufferRows);
        }

        #endregion

        #region Private Methods

        private CalvinDataSet FindDataSet(string dataGroupName, string dataSetName)
        {
            CalvinDataGroup group = this.dataGroups.Find(g => g.Name == dataGroupName);
            if (group == null)
                throw new KeyNotFoundException("The data group '" + dataGroupName + "' is not in the file.");
            CalvinDataSet dataSet = group.DataSets.Find(s => s.Name == dataSetName);
            if (dataSet == null)
                throw new KeyNotFoundException("The data set '" + dataSetName + "' is not in the data group '" + dataGroupName + "'.");
            return dataSet;
        }

        private static void ReadFileHeader(CalvinStreamReader reader, out int groupCount, out uint groupPosition)
        {
            reader.Position = 0;
            if (reader.ReadByte() != Magic || reader.ReadByte() != Version)
                throw new InvalidDataException("The stream is not a Command Console (Calvin) data file.");
            groupCount = reader.ReadInt32();
            groupPosition = reader.ReadUInt32();
        }

        /// <summary>Reads a generic data header and its parents' recursively; returns its data type identifier.</summary>
        private static string ReadGenericHeader(CalvinStreamReader reader, Dictionary<string, string> parameters)
        {
            string dataTypeId = reader.ReadString();
            reader.ReadString();  // file identifier
            reader.ReadWString(); // creation date-time
            reader.ReadWString(); // locale
            reader.ReadParameters(parameters);
            int parentCount = reader.ReadInt32();
            for (int i = 0; i < parentCount; i++)
                ReadGenericHeader(reader, parameters);
            return dataTypeId;
        }

        private static List<CalvinDataGroup> ReadDataGroups(CalvinStreamReader reader, int groupCount, uint groupPosition)
        {
            var groups = new List<CalvinDataGroup>();
            for (int g = 0; g < groupCount; g++)
            {
                reader.Position = groupPosition;
                groupPosition = reader.ReadUInt32();
                uint setPosition = reader.ReadUInt32();
                int setCount = reader.ReadInt32();
                var group = new CalvinDataGroup(reader.ReadWString());
                for (int s = 0; s < setCount; s++)
                {
                    reader.Position = setPosition;
                    var dataSet = new CalvinDataSet();
                    dataSet.DataPosition = reader.ReadUInt32();
                    setPosition = reader.ReadUInt32();
                    dataSet.Name = reader.ReadWString();
                    reader.ReadParameters(null);
                    uint columnCount = reader.ReadUInt32();
                    for (uint c = 0; c < columnCount; c++)
                    {
                        string name = reader.ReadWString();
                        var type = (ColumnType)reader.ReadByte();
                        int size = reader.ReadInt32();
                        dataSet.Columns.Add(type == ColumnType.Float ? new FloatColumn(name) : new Column(name, type, size));
                    }
                    dataSet.RowCount = reader.ReadUInt32();
                    group.DataSets.Add(dataSet);
                }
                groups.Add(group);
            }
            return groups;
        }

        #endregion
    }
}
