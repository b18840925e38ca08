/*
 * Packages PCA results for plotting. From an NMath FloatPCA it keeps the scores of at most the
 * first three components and builds axis labels and a title from their variance proportions. The
 * other constructor takes ready-made scores and labels.
 */
using CenterSpace.NMath.Stats;
using System;
using System.Linq;

namespace TACPCALibrary
{
  public class PCAData
  {
    public float[,] Scores { get; private set; }
    public string XLabel { get; private set; }
    public string YLabel { get; private set; }
    public string ZLabel { get; private set; }
    public string Title { get; private set; }

    public PCAData(FloatPCA pca)
    {
      var labels = new string[3];
      double totalVariance = 0;
      for (int i = 0; i < pca.VarianceProportions.Length; i++)
      {
        // Example: proportions 0.4, 0.2 and 0.1 give "PCA1 40.0%", "PCA2 20.0%" and "PCA3 10.0%",
        // and the title "PCA Mapping 70.0%". The loop stops after the third component.
        labels[i] = string.Format("PCA{0} {1:N1}%", i + 1, (pca.VarianceProportions[i] * 100));
        totalVariance += pca.VarianceProportions[i];
        if (i == 2)
          break;
      }

      Title = string.Format("PCA Mapping {0:N1}%", totalVariance * 100);
      XLabel = labels[0];
      YLabel = labels[1];
      ZLabel = labels[2];

      var allScores = pca.Scores.ToArray();
      int rowCount = allScores.GetLength(0);
      int columnCount = Math.Min(allScores.GetLength(1), 3);
      var scores = new float[allScores.GetLength(0), columnCount];
      for (int i = 0; i < rowCount; i++)
      {
        for (int j = 0; j < columnCount; j++)
          scores[i, j] = allScores[i, j];
      }
      Scores = scores;
    }

    public PCAData(float[,] scores, string xLabel, string yLabel, string zLabel, string title)
    {
      Scores = scores;
      XLabel = xLabel;
      YLabel = yLabel;
      ZLabel = zLabel;
      Title = title;
    }
  }
}
