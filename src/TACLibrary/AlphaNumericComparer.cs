/*
 * Compare settles nulls itself and then hands two non-null strings to CompareNatural.
 * CompareNatural walks both strings side by side: where both positions start a digit run,
 * DigitsEnd finds where each run ends and CompareNumbers compares the runs by value; any other
 * pair of characters is compared one at a time. An ordinal comparison breaks ties, so two distinct
 * strings never compare as equal.
 */
using System;
using System.Collections.Generic;

namespace TACLibrary
{
    // Natural order ("S2" before "S10"): digit runs compare as numbers, other characters ordinal ignoring case, ties
    // ordinal; times the sort direction. A null against a non-null gives the null order (-1: nulls first).
    public class AlphaNumericComparer : IComparer<string>
    {
        #region Fields

        /// <summary>
        /// Multiplies the sign of each non-null comparison, so -1 reverses the order.
        /// </summary>
        private readonly int _sortDirection;
        private readonly int _nullOrder;

        #endregion

        #region Constructor

        public AlphaNumericComparer(int sortDirection, int nullOrder)
        {
            this._sortDirection = sortDirection;
            this._nullOrder = nullOrder;
        }

        #endregion

        #region IComparer<string> Members

        public int Compare(string x, string y)
        {
            if (x == null || y == null)
            {
                if (x == null && y == null)
                {
                    return 0;
                }
                // The null order is not multiplied by the sort direction, so nulls keep their
                // place when the sort is reversed.
                return x == null ? this._nullOrder : -this._nullOrder;
            }

            int result = AlphaNumericComparer.CompareNatural(x, y);
            if (result == 0)
            {
                // Example: "S01" and "S1" tie as numbers; the ordinal comparison then puts "S01"
                // first because '0' is less than '1'.
                result = string.CompareOrdinal(x, y);
            }
            return Math.Sign(result) * this._sortDirection;
        }

        #endregion

        #region Helpers

        private static int CompareNatural(string x, string y)
        {
            int i = 0;
            int j = 0;
            while (i < x.Length && j < y.Length)
            {
                if (AlphaNumericComparer.IsDigit(x[i]) && AlphaNumericComparer.IsDigit(y[j]))
                {
                    int xEnd = AlphaNumericComparer.DigitsEnd(x, i);
                    int yEnd = AlphaNumericComparer.DigitsEnd(y, j);
                    int result = AlphaNumericComparer.CompareNumbers(x, i, xEnd, y, j, yEnd);
                    if (result != 0)
                    {
                        return result;
                    }
                    i = xEnd;
                    j = yEnd;
                }
                else
                {
                    // Case is ignored here, so "a" and "A" tie and fall through to the ordinal
                    // tie-break. A digit against a letter compares by character code, which puts
                    // digits first.
                    int result = char.ToUpperInvariant(x[i]).CompareTo(char.ToUpperInvariant(y[j]));
                    if (result != 0)
                    {
                        return result;
                    }
                    i++;
                    j++;
                }
            }
            // When one string runs out, the one with characters left is larger. Example: "S2"
            // against "S2a" leaves 0 against 1, so "S2" comes first.
            return (x.Length - i).CompareTo(y.Length - j);
        }

        private static bool IsDigit(char c)
        {
            return c >= '0' && c <= '9';
        }

        private static int DigitsEnd(string s, int start)
        {
            while (start < s.Length && AlphaNumericComparer.IsDigit(s[start]))
            {
                start++;
            }
            return start;
        }

        // Compares two digit runs by value, of any length: without leading zeros, the longer is larger.
        private static int CompareNumbers(string x, int xStart, int xEnd, string y, int yStart, int yEnd)
        {
            // Leading zeros are skipped but the last digit is kept, so "000" is read as "0" and
            // not as an empty run.
            while (xStart < xEnd - 1 && x[xStart] == '0')
            {
                xStart++;
            }
            while (yStart < yEnd - 1 && y[yStart] == '0')
            {
                yStart++;
            }

            // Example: "10" against "9" gives lengths 2 and 1, so 10 is larger. Nothing is parsed,
            // so runs of any length cannot overflow.
            int result = (xEnd - xStart).CompareTo(yEnd - yStart);
            if (result != 0)
            {
                return result;
            }
            // At equal length, character order of the digits is numeric order.
            return string.CompareOrdinal(x, xStart, y, yStart, xEnd - xStart);
        }

        #endregion
    }
}
