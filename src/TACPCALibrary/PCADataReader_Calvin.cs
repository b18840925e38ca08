/*
 * Reads one float column from a Calvin data set in each of several files into a files × data
 * points matrix for PCA. Subclasses fill in GetInfo with the data group, data set, column, point
 * cap and linearity, and GetData picks a strategy from options.Mode. Distributed mode samples
 * evenly spaced rows one file at a time. Variance mode keeps every file open, reads the same block
 * of rows from each, and passes the blocks through VarianceComparer and
 * VarianceDataRow.SortAndMergeRows. Linear values go through Utils.LinearToLog only when
 * options.EnsureLogScale is set.
 */
using Affymetrix.Data.Calvin;
using System;
using System.Linq;
using System.IO;
using System.Collections.Generic;
using TACLibrary;
using TACLibrary.Calvin;

namespace TACPCALibrary
{
  public abstract class PCADataReader_Calvin : IPCADataReader
  {
    #region PCADataReader_Calvin Members

    /// <summary>
    /// Implementations must set every out value. A maxNumDataPoints of zero or below is later read
    /// as "all rows" by both strategies.
    /// </summary>
    protected abstract void GetInfo(PCADataRow[] files, PCAOptions options, out string dataGroupName, out string dataSetName, out string columnName, out int maxNumDataPoints, out bool isLinear);

    public float[,] GetData(PCADataRow[] files, PCAOptions options, Action<double> progressChanged)
    {
      // Any mode other than Variance uses distributed sampling.
      if (options.Mode == PCAMode.Variance)
        return GetData_Variance(files, options, progressChanged);
      else
        return GetData_Distributed(files, options, progressChanged);
    }

    public float[,] GetData_Distributed(PCADataRow[] files, PCAOptions options, Action<double> progressChanged)
    {
      string dataGroupName;
      string dataSetName;
      string columnName;
      int maxNumDataPoints;
      bool isLinear;

      this.GetInfo(files, options, out dataGroupName, out dataSetName, out columnName, out maxNumDataPoints, out isLinear);

      return this.ReadIntensities_Distributed(files, dataGroupName, dataSetName, columnName, maxNumDataPoints, isLinear, options, progressChanged);
    }

    public float[,] GetData_Variance(PCADataRow[] files, PCAOptions options, Action<double> progressChanged)
    {
      string dataGroupName;
      string dataSetName;
      string columnName;
      int maxNumDataPoints;
      bool isLinear;
      this.GetInfo(files, options, out dataGroupName, out dataSetName, out columnName, out maxNumDataPoints, out isLinear);

      return this.ReadIntensities_Variance(files, dataGroupName, dataSetName, columnName, maxNumDataPoints, isLinear, options, progressChanged);
    }

    private float[,] ReadIntensities_Distributed(PCADataRow[] files, string dataGroupName, string dataSetName, string columnName,
      int maxNumDataPoints, bool isLinear, PCAOptions options, Action<double> progressChanged)
    {
      CalvinData calvinData = null;
      // Data reported as non-linear is left unchanged even when EnsureLogScale is set.
      bool convertToLog2 = isLinear ? options.EnsureLogScale : false;
      uint dataSetRowCount = 0;
      float[,] allIntensities = null;
      for (int i = 0; i < files.Length; i++)
      {
        using (var stream = File.OpenRead(files[i].FilePath))
        {
          var cp = CalvinProcessor.OpenCalvinData_NoHeader(stream, ref calvinData);

          #region Checks

          // The first file fixes the row count and the matrix width, and later files are read at
          // the same row positions. A cap of zero, below zero or above the row count means all
          // rows; for example, a cap of 15000 on 12000 rows reads all 12000.
          if (i == 0)
          {
            dataSetRowCount = cp.GetDataSetRowCount(dataGroupName, dataSetName);
            if (maxNumDataPoints <= 0 || maxNumDataPoints > dataSetRowCount)
              maxNumDataPoints = (int)dataSetRowCount;
            allIntensities = new float[files.Length, maxNumDataPoints];
          }
          #endregion

          // The cursor buffers the whole data set when every row is read, and one row when rows
          // are sampled at spaced positions.
          uint bufferRowCount = 1;
          if (dataSetRowCount == maxNumDataPoints)
            bufferRowCount = (uint)maxNumDataPoints;

          using (IDataSetCursor cursor = cp.OpenDataSet(dataGroupName, dataSetName, bufferRowCount, true))
          {
            // First throws InvalidOperationException when no column has this name, and the cast
            // fails if the column is not Column<float>.
            var floatColumn = (Column<float>)cursor.Columns.First(c => c.Name == columnName);
            int floatColumnOffset = cursor.GetColumnOffset(floatColumn);

            if (maxNumDataPoints == dataSetRowCount)
            {
              if (convertToLog2)
              {
                for (int k = 0; k < maxNumDataPoints; k++)
                {
                  cursor.Row = k;
                  allIntensities[i, k] = Utils.LinearToLog(cursor.GetColumnValue_Fast<float>(floatColumn, floatColumnOffset));
                }
              }
              else
              {
                for (int k = 0; k < maxNumDataPoints; k++)
                {
                  cursor.Row = k;
                  allIntensities[i, k] = cursor.GetColumnValue_Fast<float>(floatColumn, floatColumnOffset);
                }
              }
            }
            else
            {
              if (convertToLog2)
              {
                // The step spreads the picks from the first row to the last. For example, 10001
                // rows with a cap of 5 give a step of 2500 and rows 0, 2500, 5000, 7500 and 10000.
                var rowSkipCount = (float)(dataSetRowCount - 1) / (maxNumDataPoints - 1);
                for (int k = 0; k < maxNumDataPoints; k++)
                {
                  int rowIndex = (int)(rowSkipCount * k);

                  cursor.Row = rowIndex;
                  allIntensities[i, k] = Utils.LinearToLog(cursor.GetColumnValue_Fast<float>(floatColumn, floatColumnOffset));
                }
              }
              else
              {
                var rowSkipCount = (float)(dataSetRowCount - 1) / (maxNumDataPoints - 1);
                for (int k = 0; k < maxNumDataPoints; k++)
                {
                  int rowIndex = (int)(rowSkipCount * k);

                  cursor.Row = rowIndex;
                  allIntensities[i, k] = cursor.GetColumnValue_Fast<float>(floatColumn, floatColumnOffset);
                }
              }
            }
          }
        }

        // Progress is reported once per finished file, as a fraction rising from 1/n to 1.
        if (progressChanged != null)
          progressChanged(((double)(i + 1) / files.Length));
      }

      return allIntensities;
    }

    private float[,] ReadIntensities_Variance(PCADataRow[] files, string dataGroupName, string dataSetName, string columnName,
       int maxNumDataPoints, bool isLinear, PCAOptions options, Action<double> progressChanged)
    {
      bool convertToLog2 = isLinear ? options.EnsureLogScale : false;
      CalvinData calvinData = null;

      // Streams and cursors for all files stay open together because each block of rows is read
      // from every file before the next block. The finally block releases whatever was opened,
      // even when a check throws.
      Stream[] allStream = new Stream[files.Length];
      IDataSetCursor[] dataSetCursors = new IDataSetCursor[files.Length];
      try
      {
        uint rowCount = 0;
        for (int i = 0; i < files.Length; i++)
        {
          allStream[i] = File.OpenRead(files[i].FilePath);
          var cp = CalvinProcessor.OpenCalvinData_NoHeader(allStream[i], ref calvinData);

          if (i == 0)
          {
            rowCount = cp.GetDataSetRowCount(dataGroupName, dataSetName);
            if (rowCount <= 0)
              throw new Exception("There are no rows in the file.");
            maxNumDataPoints = maxNumDataPoints <= 0 ? (int)rowCount : Math.Min(maxNumDataPoints, (int)rowCount);
          }

          // Every file must have the first file's row count, or the read stops with an exception.
          var cursor = cp.OpenDataSet(dataGroupName, dataSetName, false, (uint)maxNumDataPoints, false);
          if (cursor.RowCount != rowCount)
            throw new Exception("The total number of rows are not same for all the files.");
          dataSetCursors[i] = cursor;
        }

        var floatColumn = new FloatColumn(columnName);
        int rowOffset = 0;

        float varianceSum = 0;
        // The first block holds maxNumDataPoints rows and is sorted with VarianceComparer. Each
        // later block is merged into the running set with SortAndMergeRows.
        var varianceRows = GetVarianceRows(files, dataSetCursors, maxNumDataPoints, rowOffset, floatColumn, convertToLog2, ref varianceSum);
        rowOffset = rowOffset + varianceRows.Length;

        Array.Sort<VarianceDataRow>(varianceRows, VarianceComparer.Comparer);
        double progress = 0;
        while (rowOffset < rowCount)
        {
          // The last block is shortened to the rows left. For example, 12000 rows with a cap of
          // 5000 read rows 0–4999, then 5000–9999, then 10000–11999 as a block of 2000.
          int rowLength = maxNumDataPoints;
          if (rowOffset + rowLength > rowCount)
            rowLength = (int)rowCount - rowOffset;

          var newVarianceRows = GetVarianceRows(files, dataSetCursors, rowLength, rowOffset, floatColumn, convertToLog2, ref varianceSum);
          rowOffset = rowOffset + newVarianceRows.Length;

          varianceRows = VarianceDataRow.SortAndMergeRows(varianceRows, newVarianceRows);

          if (progressChanged != null)
          {
            // A report is made only when progress has grown by more than 0.005 since the last one,
            // so there are about 200 callbacks at most.
            double currentProgress = ((double)(rowOffset + 1) / rowCount);
            if ((currentProgress - progress) > 0.005)
            {
              progress = currentProgress;
              progressChanged(progress);
            }
          }
        }        

        // Optionally scales every value in a row by that row's variance across files.
        if (options.MultiplyByVariance)
        {
          foreach (var r in varianceRows)
          {
            for (int i = 0; i < r.Data.Length; i++)
              r.Data[i] = (r.Data[i] * r.Variance);
          }
        }

        // Transposes the running set into the output: row i is file i and column m is the m-th row
        // of the set. The set must therefore hold no more than maxNumDataPoints rows.
        float[,] allIntensities = new float[files.Length, maxNumDataPoints];
        for (int i = 0; i < files.Length; i++)
        {
          int m = 0;
          foreach (var r in varianceRows)
          {
            allIntensities[i, m] = varianceRows[m].Data[i];
            m++;
          }
        }
        return allIntensities;

      }
      finally
      {
        // Cursors are disposed before the streams they read from. Null slots are files never
        // reached because an earlier open or check threw.
        for (int i = 0; i < dataSetCursors.Length; i++)
        {
          if (dataSetCursors[i] != null)
            dataSetCursors[i].Dispose();
        }

        for (int i = 0; i < allStream.Length; i++)
        {
          if (allStream[i] != null)
            allStream[i].Dispose();
        }
      }
    }

    /// <summary>
    /// Reads rowCount consecutive rows from rowOffset on, out of every cursor, into VarianceDataRow
    /// objects. Data[k] holds file k's value and RowIndex keeps the absolute row. Each row's
    /// variance is then computed and added to varianceSum.
    /// </summary>
    public VarianceDataRow[] GetVarianceRows(PCADataRow[] files, IDataSetCursor[] cursors, int rowCount,
      int rowOffset, Column<float> floatColumn, bool convertToLog2, ref float varianceSum)
    {
      VarianceDataRow[] varianceRows = null;
      for (int k = 0; k < files.Length; k++)
      {
        // Rows are created during the first file's pass, and every later file writes into the same
        // objects.
        if (k == 0)
        {
          varianceRows = new VarianceDataRow[rowCount];
          for (int i = 0; i < rowCount; i++)
            varianceRows[i] = new VarianceDataRow(files.Length) { RowIndex = i + rowOffset };
        }

        var cursor = cursors[k];
        // The offset is looked up for each cursor, since each file's cursor resolves the column
        // itself.
        int floatColumnOffset = cursor.GetColumnOffset(floatColumn);
        if (convertToLog2)
        {
          for (int i = 0; i < rowCount; i++)
          {
            cursor.Row = i + rowOffset;
            varianceRows[i].Data[k] = Utils.LinearToLog(cursor.GetColumnValue_Fast<float>(floatColumn, floatColumnOffset));
          }
        }
        else
        {
          for (int i = 0; i < rowCount; i++)
          {
            cursor.Row = i + rowOffset;
            varianceRows[i].Data[k] = cursor.GetColumnValue_Fast<float>(floatColumn, floatColumnOffset);
          }
        }
      }

      foreach (var r in varianceRows)
      {
        r.ComputeVariance();
        varianceSum += r.Variance;
      }

      return varianceRows;

    }
    #endregion
  }
}
