/*
 * Checks the scores and labels that PCAData derives from FloatPCA on small matrices.
 */
using System;
using System.Linq;
using CenterSpace.NMath.Core;
using CenterSpace.NMath.Stats;
using TACPCALibrary;
using Xunit;

namespace TACPCALibrary.Tests
{
    public class PCAComputationTests
    {
        /// <summary>
        /// Euclidean distance between rows a and b over the given number of leading columns.
        /// </summary>
        private static double Distance(float[,] m, int a, int b, int columns)
        {
            double sum = 0;
            for (int j = 0; j < columns; j++)
                sum += Math.Pow(m[a, j] - m[b, j], 2);
            return Math.Sqrt(sum);
        }

        [Fact]
        public void ScoresKeepTheSamplesDistances()
        {
            // A fixed seed keeps the random data the same on every run.
            var random = new Random(7);
            var data = new float[4, 30];
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 30; j++)
                    data[i, j] = (float)(random.NextDouble() * 10 + i * j % 5);

            var pca = new PCAData(new FloatPCA(new FloatMatrix(data)));

            // Four centred samples span at most three dimensions. Three score columns therefore
            // keep every pairwise distance to two decimals and cover all the variance, hence
            // 100.0%.
            Assert.Equal(4, pca.Scores.GetLength(0));
            Assert.Equal(3, pca.Scores.GetLength(1));
            for (int a = 0; a < 4; a++)
                for (int b = a + 1; b < 4; b++)
                    Assert.Equal(Distance(data, a, b, 30), Distance(pca.Scores, a, b, 3), 2);
            Assert.Equal("PCA Mapping 100.0%", pca.Title);
        }

        [Fact]
        public void LabelsGiveEachComponentsShareByFallingVariance()
        {
            // Only the first column varies; centred, it is -3, -1, 1, 3, so the first component
            // carries all the variance.
            var data = new float[,] { { 0, 5, 1 }, { 2, 5, 1 }, { 4, 5, 1 }, { 6, 5, 1 } };

            var pca = new PCAData(new FloatPCA(new FloatMatrix(data)));

            Assert.Equal("PCA1 100.0%", pca.XLabel);
            Assert.Equal("PCA2 0.0%", pca.YLabel);
            // An eigenvector's sign is arbitrary, so the scores are compared after flipping them
            // by the sign of the last one.
            int sign = Math.Sign(pca.Scores[3, 0]);
            Assert.Equal(new[] { -3.0, -1, 1, 3 }, Enumerable.Range(0, 4).Select(i => Math.Round(pca.Scores[i, 0] * sign, 3)));
        }
    }
}
