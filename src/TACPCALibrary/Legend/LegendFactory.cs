/*
 * Turns a column of string values into legend groups and a value-to-group lookup.
 * MakeLegendGenerator cleans and orders the values, and the private generator then names at most
 * maxGroups groups and records each value's group index. LegendVM.SetData pairs that index with
 * Groups by position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TACLibrary;

namespace TACPCALibrary.Legend
{
    public static class LegendFactory
    {
        #region Constants

        private const string MissingGroupName = "<Missing>";
        private const string OtherGroupName = "Other";

        #endregion

        #region Methods

        /// <summary>
        /// Groups the distinct non-empty values in natural order, then a "&lt;Missing&gt;" group when includeMissing
        /// and some value is missing. Past maxGroups, the last group ("Other") takes the rest.
        /// </summary>
        public static ILegendGenerator MakeLegendGenerator(string[] values, int maxGroups, bool includeMissing)
        {
            // A null array acts as empty; with no values at all the generator still makes one
            // group, named "<Missing>".
            values = values ?? new string[0];
            List<string> names = values.Where(v => !string.IsNullOrEmpty(v))
                                       .Distinct(StringComparer.Ordinal)
                                       .OrderBy(v => v, new AlphaNumericComparer(1, -1))
                                       .ToList();
            // Missing means null or empty, and it only adds a group when the caller asks for one.
            bool missingGroup = includeMissing && values.Any(string.IsNullOrEmpty);
            // maxGroups below 1 is raised to 1, so Groups is never empty and count - 1 is always a
            // valid index.
            return new LegendGenerator(names, missingGroup, Math.Max(1, maxGroups));
        }

        #endregion

        #region LegendGenerator

        private class LegendGenerator : ILegendGenerator
        {
            private readonly Dictionary<string, int> _indices = new Dictionary<string, int>(StringComparer.Ordinal);
            private readonly int _missingIndex;

            public LegendGenerator(List<string> names, bool missingGroup, int maxGroups)
            {
                int total = Math.Max(1, names.Count + (missingGroup ? 1 : 0));
                int count = Math.Min(total, maxGroups);
                this.Groups = new List<LegendGroup>();
                for (int i = 0; i < count; ++i)
                {
                    // Example: names A, B, C plus a missing group, maxGroups 3: total 4, count 3,
                    // groups A, B, Other; C maps to 2, and so does missing, as Math.Min(3, 2).
                    string name = i == count - 1 && total > count ? OtherGroupName
                                : i < names.Count ? names[i]
                                : MissingGroupName;
                    this.Groups.Add(new LegendGroup(name));
                }
                for (int i = 0; i < names.Count; ++i)
                {
                    this._indices[names[i]] = Math.Min(i, count - 1);
                }
                // Without a group of their own, missing values share the last group.
                this._missingIndex = missingGroup ? Math.Min(names.Count, count - 1) : count - 1;
            }

            public List<LegendGroup> Groups { get; private set; }

            public int GetGroupIndex(string value)
            {
                if (string.IsNullOrEmpty(value))
                {
                    return this._missingIndex;
                }
                int index;
                // A non-empty value not seen at construction falls into the last group.
                return this._indices.TryGetValue(value, out index) ? index : this.Groups.Count - 1;
            }
        }

        #endregion
    }
}
