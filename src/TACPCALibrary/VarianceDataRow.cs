/*
 * Holds one variable's values across samples together with their variance. SortAndMergeRows merges
 * row sets so only the highest-variance rows are kept, and VarianceComparer orders rows from
 * highest to lowest variance.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TACPCALibrary
{
    public class VarianceDataRow
    {
        public float Variance;
        public readonly float[] Data;
        public int RowIndex;

        public VarianceDataRow(int sampleCount)
        {
            this.Data = new float[sampleCount];
        }

        public void ComputeVariance()
        {
            // Population variance, dividing by the count: Data 1 and 3 give mean 2 and variance
            // (1+1)/2 = 1. Empty Data gives NaN.
            float avg = this.Data.Sum() / this.Data.Length;
            float variance = 0;
            for (int j = 0; j < this.Data.Length; j++)
            {
                float valMinusAvg = this.Data[j] - avg;
                variance += valMinusAvg * valMinusAvg;
            }

            this.Variance = variance / this.Data.Length;
        }

        public static VarianceDataRow[] SortAndMergeRows(VarianceDataRow[] sourceRows, VarianceDataRow[] newRows)
        {
            // The merge needs sourceRows already in descending variance order; newRows is sorted
            // in place here to match.
            Array.Sort(newRows, VarianceComparer.Comparer);
            // The result has the length of sourceRows, so it keeps only the top rows of both sets:
            // source 9,5,1 and new 3,7 give 9,7,5.
            var resultData = new VarianceDataRow[sourceRows.Length];

            int si = 0;
            int ni = 0;
            for (int i = 0; i < resultData.Length; i++)
            {
                var sr = sourceRows[si];
                var nr = newRows[ni];
                // On equal variance the new row is taken first.
                if (sr.Variance > nr.Variance)
                {
                    resultData[i] = sr;
                    si++;
                    if (si >= sourceRows.Length)
                    {
                        for (++i; i < resultData.Length; i++)
                        {
                            resultData[i] = newRows[ni++];
                        }
                        break;
                    }
                }
                else
                {
                    resultData[i] = nr;
                    ni++;
                    if (ni >= newRows.Length)
                    {
                        for (++i; i < resultData.Length; i++)
                        {
                            resultData[i] = sourceRows[si++];
                        }
                        break;
                    }
                }
            }
            return resultData;
        }
    }

    public class VarianceComparer : IComparer<VarianceDataRow>
    {
        public static readonly VarianceComparer Comparer = new VarianceComparer();

        public int Compare(VarianceDataRow x, VarianceDataRow y)
        {
            // Arguments are swapped so sorting puts larger variance first.
            return y.Variance.CompareTo(x.Variance);
        }
    }
}
