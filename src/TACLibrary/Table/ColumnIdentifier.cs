/*
 * Identifies a table column by its ID string, so identifiers built separately from the same text
 * compare and hash alike, whether used as dictionary keys or compared with == and !=.
 */
using System;

namespace TACLibrary.Table
{
    // Identifies a column; equal by ID (ordinal).
    public class ColumnIdentifier : IEquatable<ColumnIdentifier>
    {
        #region Properties

        public string ID { get; private set; }

        public string ColumnKey
        {
            get { return this.ID; }
        }

        public int ContrastIndex
        {
            get { return -1; }
        }

        #endregion

        #region Constructor

        public ColumnIdentifier(string id)
        {
            this.ID = id;
        }

        #endregion

        #region Equality

        public bool Equals(ColumnIdentifier other)
        {
            // Ordinal comparison: "Col" and "col" are different columns. Two null IDs are equal.
            return !ReferenceEquals(other, null) && string.Equals(this.ID, other.ID, StringComparison.Ordinal);
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as ColumnIdentifier);
        }

        public override int GetHashCode()
        {
            // A null ID hashes to 0, which keeps hashing consistent with two null IDs being equal.
            return this.ID == null ? 0 : StringComparer.Ordinal.GetHashCode(this.ID);
        }

        public static bool operator ==(ColumnIdentifier left, ColumnIdentifier right)
        {
            // Checking null by reference avoids calling Equals on a null left side and avoids
            // recursing into this operator.
            if (ReferenceEquals(left, null))
            {
                return ReferenceEquals(right, null);
            }
            return left.Equals(right);
        }

        public static bool operator !=(ColumnIdentifier left, ColumnIdentifier right)
        {
            return !(left == right);
        }

        public override string ToString()
        {
            return this.ID;
        }

        #endregion
    }
}
