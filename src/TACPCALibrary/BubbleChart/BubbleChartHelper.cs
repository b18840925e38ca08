/*
 * Moves a point table so that none of its first dimension columns holds a negative value, by
 * adding to each column the size of its most negative entry. Columns whose smallest value is zero
 * or above get a shift of zero. When no column is negative, the input array itself is returned
 * unchanged.
 */
using System;
using System.Collections.Generic;

namespace TACPCALibrary.BubbleChart
{
    public static class BubbleChartHelper
    {
        #region INITIALIZATION ==============================================

        /* ------------------------------------------------------------------------------------------------
         * Fits the bubblechart space-cube to a positive corner
        */
        public static float[,] ShiftToPositiveCorner(float[,] data, int dimension)
        {
            // Minimums start at 0, not at the first row's value, so only negative entries can
            // lower them; a column of all positive values keeps 0 and is not shifted.
            List<float> MinPerDim = new List<float>();
            for (int i = 0; i < dimension; i++) MinPerDim.Add(0);

            int count = data.GetLength(0);
            for (int i = 0; i < count; i++)
            {
                for (int j = 0; j < dimension; j++)
                {
                    if (data[i, j] < MinPerDim[j])
                        MinPerDim[j] = data[i, j];
                }
            }

            bool Negative = false;
            foreach (float v in MinPerDim)
            {
                if (v < 0)
                {
                    Negative = true;
                    break;
                }
            }

            if (Negative)
            {
                // Example: a column holding -3, 2 and 5 has minimum -3 and delta 3, so it becomes
                // 0, 5 and 8.
                List<float> Deltas = new List<float>();
                foreach (float v in MinPerDim)
                    Deltas.Add(Math.Abs(v));

                // The new array has only dimension columns, so any further columns of data are not
                // carried over.
                float[,] shifted = new float[count, dimension];
                for (int i = 0; i < count; i++)
                {
                    for (int j = 0; j < dimension; j++)
                        shifted[i, j] = data[i, j] + Deltas[j];
                }
                return shifted;
            }
            else return data;
        }
        #endregion
    }
}
