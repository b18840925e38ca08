/*
 * Reads header metadata from binary sample files through the Calvin library: which array type and
 * library file a sample belongs to, and where its signal values are stored. GetArrayInfo opens the
 * file itself and scans its header parameters; files the reader rejects leave all outputs empty.
 * GetSignalDatasetInfo works on data the caller has already opened, picks the group, set and
 * column that hold the signals, and reports whether they are log2.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Affymetrix.Data.Calvin;

namespace TACLibrary.Calvin
{
    public static class CalvinHelper
    {
        #region Constants

        private const string ARRAY_TYPE_PARAMETER = "affymetrix-array-type";
        /// <summary>
        /// The two library suffixes and the sketch suffix match the end of a key, so any prefix
        /// before them counts.
        /// </summary>
        private const string CDF_FILE_SUFFIX = "-cdf-file";
        private const string PGF_FILE_SUFFIX = "-pgf-file";
        private const string SKETCH_SUFFIX = "target-sketch";
        private const string QUANTIFICATION_SCALE_SUFFIX = "quantification-scale";

        #endregion

        #region Array Info

        // The chip type, library file and sketch from the file's header parameters; each empty when absent,
        // all empty when the file is not a Command Console file.
        public static void GetArrayInfo(string file, out string chipType, out string libFile, out string sketch)
        {
            chipType = string.Empty;
            libFile = string.Empty;
            sketch = string.Empty;

            // FileShare.Read lets other readers keep the file open at the same time.
            using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                CalvinData calvinData;
                // A file in another format surfaces as one of these two exceptions, which are
                // caught so the three outputs stay empty rather than failing the caller.
                try
                {
                    CalvinProcessor.OpenCalvinData(stream, out calvinData);
                }
                catch (InvalidDataException)
                {
                    return;
                }
                catch (EndOfStreamException)
                {
                    return;
                }

                string value;
                // A key that is present with a null value leaves chipType empty.
                if (calvinData.Parameters.TryGetValue(CalvinHelper.ARRAY_TYPE_PARAMETER, out value) && value != null)
                {
                    chipType = value;
                }

                bool libFound = false;
                bool sketchFound = false;
                foreach (KeyValuePair<string, string> parameter in calvinData.Parameters)
                {
                    // Either a CDF key or a PGF key gives the library file, and the first one met
                    // in enumeration order wins. Later matches of either kind are ignored.
                    if (!libFound && (parameter.Key.EndsWith(CalvinHelper.CDF_FILE_SUFFIX, StringComparison.Ordinal)
                        || parameter.Key.EndsWith(CalvinHelper.PGF_FILE_SUFFIX, StringComparison.Ordinal)))
                    {
                        libFile = parameter.Value ?? string.Empty;
                        libFound = true;
                    }
                    else if (!sketchFound && parameter.Key.EndsWith(CalvinHelper.SKETCH_SUFFIX, StringComparison.Ordinal))
                    {
                        sketch = parameter.Value ?? string.Empty;
                        sketchFound = true;
                    }
                }
            }
        }

        #endregion

        #region Signal Data Set

        // The first data set in file order with a FLOAT column named "Signal" or "Quantification", else the first FLOAT
        // column of the first set that has one. Linear unless a "...quantification-scale" parameter is "log2".
        public static void GetSignalDatasetInfo(CalvinData calvinData, out string dataGroupName, out string dataSetName, out string columnName, out bool isLinear)
        {
            // Flattened in file order (groups, then their sets, then their columns), keeping only
            // FLOAT columns.
            var floatColumns = calvinData.DataGroups
                .SelectMany(g => g.DataSets.SelectMany(d => d.Columns
                    .Where(c => c.Type == ColumnType.Float)
                    .Select(c => new { Group = g.Name, Set = d.Name, Column = c.Name })))
                .ToList();
            // Example: set A has a FLOAT column "Intensity" and set B has "Signal", so B is
            // chosen. With neither named column present, A's "Intensity" is chosen.
            var signal = floatColumns.FirstOrDefault(c => c.Column == "Signal" || c.Column == "Quantification") ?? floatColumns.FirstOrDefault();
            if (signal == null)
            {
                // Raised only when no data set has any FLOAT column at all.
                throw new InvalidDataException("The file has no data set with a float column of signals.");
            }
            dataGroupName = signal.Group;
            dataSetName = signal.Set;
            columnName = signal.Column;

            isLinear = true;
            foreach (KeyValuePair<string, string> parameter in calvinData.Parameters)
            {
                // Matched on the key suffix and ignoring case of "log2". Any other value leaves
                // the data linear, and the first match ends the search.
                if (parameter.Key.EndsWith(CalvinHelper.QUANTIFICATION_SCALE_SUFFIX, StringComparison.Ordinal)
                    && string.Equals(parameter.Value, "log2", StringComparison.OrdinalIgnoreCase))
                {
                    isLinear = false;
                    break;
                }
            }
        }

        #endregion
    }
}
