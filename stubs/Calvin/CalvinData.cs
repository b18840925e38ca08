// Replacement of the Affymetrix Command Console SDK (Affymetrix.Data.Calvin), written for this project from the public
// file-format description; it reads only what TACPCALibrary calls.

using System.Collections.Generic;

namespace Affymetrix.Data.Calvin
{
    /// <summary>The parsed header of one Command Console file.</summary>
    public class CalvinData
    {
        #region Constructor

        internal CalvinData()
        {
            this.Parameters = new Dictionary<string, string>();
            this.DataGroups = new List<CalvinDataGroup>();
        }

        #endregion

        #region Properties

        public string DataTypeId { get; internal set; }

        /// <summary>Header parameters as text: the header's own first, then its parents' (the first seen wins).</summary>
        public Dictionary<string, string> Parameters { get; private set; }

        public List<CalvinDataGroup> DataGroups { get; private set; }

        #endregion
    }

    public class CalvinDataGroup
    {
        #region Constructor

        internal CalvinDataGroup(string name)
        {
            this.Name = name;
            this.DataSets = new List<CalvinDataSet>();
        }

        #endregion

        #region Properties

        public string Name { get; private set; }

        public List<CalvinDataSet> DataSets { get; private set; }

        #endregion
    }

    public class CalvinDataSet
    {
        #region Constructor

        internal CalvinDataSet()
        {
            this.Columns = new List<Column>();
        }

        #endregion

        #region Properties

        public string Name { get; internal set; }

        public List<Column> Columns { get; private set; }

        public uint RowCount { get; internal set; }

        /// <summary>File position of the first row.</summary>
        internal uint DataPosition { get; set; }

        #endregion
    }
}
