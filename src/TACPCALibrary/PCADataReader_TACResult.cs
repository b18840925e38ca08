/*
 * Builds the files × data points PCA matrix from a TAC result's sample data instead of from files
 * on disk. Each selected row must be a PCADataRow_TACResult. All rows are read through the first
 * one's SampleReader, and each row's RowIndex picks its value out of every probeset's Samples.
 * GetData chooses the point cap from the first row's data type and dispatches on options.Mode to
 * evenly spaced sampling or to block-wise variance merging, the same two strategies as the Calvin
 * reader.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TACLibrary;
using TACLibrary.SampleData;

namespace TACPCALibrary
{
  public class PCADataReader_TACResult : IPCADataReader
  {
    #region IPCADataReader Members

    public float[,] GetData_Distributed(PCADataRow[] files, int maxNumDataPoints, PCAOptions options, Action<double> progressChanged)
    {
      // The cast throws InvalidCastException if any row is of another type. Only the first row's
      // result supplies the reader.
      PCADataRow_TACResult[] selectedFiles = files.Select(f => (PCADataRow_TACResult)f).ToArray();
      var reader = selectedFiles[0].Result.SampleReader;

      if (reader == null)
        throw new Exception("There are no sample data available.");

      return this.ReadIntensities_Distributed(reader, selectedFiles, maxNumDataPoints, options, progressChanged);
    }
    #region PCADataReader_TACResult Members

    /// <summary>
    /// TACResult_CEL rows use the CEL cap, and every other type uses the CHP cap.
    /// </summary>
    private int GetMaxNumDataPoints(PCAOptions options, PCADataRow[] files)
    {
      if (files[0].DataType == PCADataType.TACResult_CEL)
        return options.MaxDataPoints_CEL;
      else
        return options.MaxDataPoints_CHP;
    }

    private float[,] ReadIntensities_Distributed(SampleDataReader reader, PCADataRow_TACResult[] files, int maxNumDataPoints, PCAOptions options, Action<double> progressChanged)
    {
      using (IProbesetRowReader<float> rowReader = reader.GetProbesetRowReader(false, false))
      {
        int probesetCount = rowReader.ProbesetCount;

        float[,] allIntensityData = null;
        // A cap of zero, below zero or above the probeset count reads every probeset.
        if (maxNumDataPoints <= 0 || maxNumDataPoints > probesetCount)
          maxNumDataPoints = probesetCount;

        allIntensityData = new float[files.Length, maxNumDataPoints];

        // Progress is reported every intensitySkipCount rows, about 1000 times in all. A cap of
        // 15000 reports every 15th row, and any cap under 2000 gives a step of 1, so every row is
        // reported.
        var intensitySkipCount = maxNumDataPoints / 1000;
        if (intensitySkipCount <= 0)
          intensitySkipCount = 1;

        if (probesetCount == maxNumDataPoints)
        {
            for (int j = 0; j < maxNumDataPoints; j++)
            {
              rowReader.Seek(j);
              var allIntensities = rowReader.Current.Samples;
              for (int k = 0; k < files.Length; k++)
                allIntensityData[k, j] = allIntensities[files[k].RowIndex];

              if ((j % intensitySkipCount) == 0 && progressChanged != null)
                progressChanged(((double)(j + 1) / maxNumDataPoints));
            }
        }
        else
        {
          // The spacing keeps the first and last probesets. For example, 9 probesets with a cap of
          // 3 give a step of 4 and probesets 0, 4 and 8.
          var rowSkipCount = (float)(probesetCount - 1) / (maxNumDataPoints - 1);

            for (int j = 0; j < maxNumDataPoints; j++)
            {
              int rowIndex = (int)(rowSkipCount * j);

              rowReader.Seek(rowIndex);
              var allIntensities = rowReader.Current.Samples;
              for (int k = 0; k < files.Length; k++)
                allIntensityData[k, j] = allIntensities[files[k].RowIndex];

              if ((j % intensitySkipCount) == 0 && progressChanged != null)
                progressChanged(((double)(j + 1) / maxNumDataPoints));
            }
        }

        return allIntensityData;
      }
    }
    #endregion
    #endregion

    public float[,] GetData_Variance(PCADataRow[] files, int maxNumDataPoints, PCAOptions options, Action<double> progressChanged)
    {
      PCADataRow_TACResult[] selectedFiles = files.Select(f => (PCADataRow_TACResult)f).ToArray();
      var reader = selectedFiles[0].Result.SampleReader;

      if (reader == null)
        throw new Exception("There are no sample data available.");

      return this.ReadIntensities_Variance(reader, selectedFiles, maxNumDataPoints, options, progressChanged);
    }

    private float[,] ReadIntensities_Variance(SampleDataReader reader, PCADataRow_TACResult[] files, int maxNumDataPoints, PCAOptions options, Action<double> progressChanged)
    {
      using (IProbesetRowReader<float> rowReader = reader.GetProbesetRowReader(false, false))
      {
        int rowCount = rowReader.ProbesetCount;

        // The same cap rule as Distributed mode. The cap also sets the size of each block, so with
        // no cap the whole set is one block.
        if (maxNumDataPoints <= 0 || maxNumDataPoints > rowCount)
          maxNumDataPoints = rowCount;
        
        int rowOffset = 0;

        float varianceSum = 0;
        var varianceRows = GetVarianceRows(rowReader, files, maxNumDataPoints, rowOffset, ref varianceSum);
        rowOffset = rowOffset + varianceRows.Length;

        // The first block is sorted with VarianceComparer. Later blocks of up to the cap are
        // merged in with SortAndMergeRows, and the last block is cut to the probesets that remain.
        Array.Sort<VarianceDataRow>(varianceRows, VarianceComparer.Comparer);
        double progress = 0;
        while (rowOffset < rowCount)
        {
          int rowLength = maxNumDataPoints;
          if (rowOffset + rowLength > rowCount)
            rowLength = rowCount - rowOffset;

          var newVarianceRows = GetVarianceRows(rowReader, files, rowLength, rowOffset, ref varianceSum);
          rowOffset = rowOffset + newVarianceRows.Length;

          varianceRows = VarianceDataRow.SortAndMergeRows(varianceRows, newVarianceRows);

          if (progressChanged != null)
          {
            // Throttled as in the Calvin reader: a report is made only after a gain of more than
            // 0.005.
            double currentProgress = ((double)(rowOffset + 1) / rowCount);
            if ((currentProgress - progress) > 0.005)
            {
              progress = currentProgress;
              progressChanged(progress);
            }
          }
        }

        if (options.MultiplyByVariance)
        {
          foreach (var r in varianceRows)
          {
            for (int i = 0; i < r.Data.Length; i++)
              r.Data[i] = (r.Data[i] * r.Variance);
          }
        }

        // Row i is file i and column m is the m-th merged row, so the merged set must not exceed
        // the cap.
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
    }

    /// <summary>
    /// Seeks each probeset from rowOffset on and copies the selected files' samples into a new
    /// VarianceDataRow. It then computes that row's variance and adds it to varianceSum.
    /// </summary>
    public VarianceDataRow[] GetVarianceRows(IProbesetRowReader<float> reader, PCADataRow_TACResult[] files, int rowCount,
      int rowOffset, ref float varianceSum)
    {
      VarianceDataRow[] varianceRows = new VarianceDataRow[rowCount];
      for (int j = 0; j < rowCount; j++)
      {
        reader.Seek(j + rowOffset);
        var allIntensities = reader.Current.Samples;

        VarianceDataRow varRow = new VarianceDataRow(files.Length);
        for (int k = 0; k < files.Length; k++)
          varRow.Data[k] = allIntensities[files[k].RowIndex];
        varRow.ComputeVariance();

        varianceSum += varRow.Variance;
        varianceRows[j] = varRow;
      }

      return varianceRows;
    }
  
    #region PCADataReader_TACResult Members

    /// <summary>
    /// The cap comes from GetMaxNumDataPoints, and any mode other than Variance uses distributed
    /// sampling.
    /// </summary>
    public float[,] GetData(PCADataRow[] files, PCAOptions options, Action<double> progressChanged)
    {
      if (options.Mode == PCAMode.Variance)
        return GetData_Variance(files, GetMaxNumDataPoints(options, files), options, progressChanged);
      else
        return GetData_Distributed(files, GetMaxNumDataPoints(options, files), options, progressChanged);
    }
    #endregion
  }
}
