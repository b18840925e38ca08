/*
 * Reads a delimited text file in which each column after the first is one sample, and transposes
 * it into one PCADataRow per sample. The header names the samples. Lines whose first field starts
 * with A# add that attribute to every sample with a non-empty value. All other lines append one
 * float to each sample's Data, so every sample ends with the same number of values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.VisualBasic.FileIO;
using TACLibrary;

namespace TACPCALibrary
{
    public static class PCATextReader
    {
        public static List<PCADataRow> Read(string fileName)
        {
            // Tab is the default delimiter; only a .csv extension, in any letter case, switches to
            // comma.
            var delimiter = "\t";

            if (fileName.EndsWith(".csv", StringComparison.OrdinalIgnoreCase))
                delimiter = ",";

            List<PCADataRow_Text> rows = null;

            using (var parser = new TextFieldParser(fileName))
            {
                parser.CommentTokens = new[] { "#" };

                parser.SetDelimiters(delimiter);
                parser.HasFieldsEnclosedInQuotes = true;

                // header
                var header = parser.ReadFields();
                // Header lines whose first field starts with # are skipped as well, on top of the
                // parser's comment token.
                while (header?.Length > 0 && header[0].StartsWith("#"))
                    header = parser.ReadFields();

                // At least one sample column besides the label column is required.
                if (header == null || header.Length < 2)
                    throw new Exception("Invalid Header");

                rows = new List<PCADataRow_Text>(header.Length - 1);

                for (int i = 1; i < header.Length; i++)
                {
                    rows.Add(new PCADataRow_Text(header[i]));
                }

                while (!parser.EndOfData)
                {
                    var fields = parser.ReadFields();
                    if (fields.Length == 0)
                        continue;

                    if (fields.Length != header.Length)
                        throw new Exception("Row's column count does not match Header's column count.");

                    string rowName = fields[0];
                    // For A#group the key is group. A field that is just A# fails the length test
                    // and is parsed as a numeric line.
                    if (rowName.Length > 2 && rowName.StartsWith("A#"))
                    {
                        var attrKey = rowName.Substring(2);

                        for (int i = 1; i < header.Length; i++)
                        {
                            var attrVal = fields[i];

                            if (string.IsNullOrEmpty(attrVal))
                                continue;

                            var row = rows[i - 1];

                            if (row.Attributes == null)
                                row.Attributes = new Dictionary<string, string>();

                            row.Attributes[attrKey] = attrVal;
                        }
                    }
                    else
                    {
                        for (int i = 1; i < header.Length; i++)
                        {
                            float val;
                            // Any cell that is not a number aborts the whole read, so data lines
                            // cannot hold text.
                            if (!float.TryParse(fields[i], Utils.NumberStyles, Utils.EnglishCulture, out val))
                                throw new Exception($"The value \"{fields[i]}\" is not a number.");

                            rows[i - 1].Data.Add(val);
                        }
                    }
                }
            }

            return rows.ToList<PCADataRow>();
        }
    }
}
