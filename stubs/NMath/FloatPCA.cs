// Replacement of the paid CenterSpace NMath library (CenterSpace.NMath.Stats), holding only what TACPCALibrary calls;
// the decomposition is done by MathNet.Numerics.

using System;
using System.Linq;
using CenterSpace.NMath.Core;
using MathNet.Numerics.LinearAlgebra;

namespace CenterSpace.NMath.Stats
{
    /// <summary>Principal components of the rows; columns centred, not scaled; components by falling variance.</summary>
    public class FloatPCA
    {
        #region Constructor

        public FloatPCA(FloatMatrix matrix)
        {
            float[,] data = matrix.Data;
            int rows = data.GetLength(0);
            int columns = data.GetLength(1);

            // Centre the columns; decompose the rows x rows Gram matrix (never columns x columns).
            var means = new double[columns];
            for (int i = 0; i < rows; i++)
                for (int j = 0; j < columns; j++)
                    means[j] += data[i, j] / (double)rows;
            Matrix<double> centred = Matrix<double>.Build.Dense(rows, columns, (i, j) => data[i, j] - means[j]);
            var evd = centred.TransposeAndMultiply(centred).Evd(Symmetricity.Symmetric);

            double[] lambdas = evd.EigenValues.Select(v => Math.Max(v.Real, 0)).ToArray();
            int[] order = Enumerable.Range(0, rows).OrderByDescending(k => lambdas[k]).ToArray();
            double total = lambdas.Sum();

            // Scores[:, k] = u_k * sqrt(lambda_k), which equals the centred data times the k-th loading.
            int components = Math.Min(rows, columns);
            var scores = new float[rows, components];
            this.VarianceProportions = new float[components];
            for (int k = 0; k < components; k++)
            {
                double lambda = lambdas[order[k]];
                this.VarianceProportions[k] = total > 0 ? (float)(lambda / total) : 0f;
                for (int i = 0; i < rows; i++)
                    scores[i, k] = (float)(evd.EigenVectors[i, order[k]] * Math.Sqrt(lambda));
            }
            this.Scores = new FloatMatrix(scores);
        }

        #endregion

        #region Properties

        /// <summary>One row per input row, one column per component.</summary>
        public FloatMatrix Scores { get; private set; }

        /// <summary>Each component's share of the total variance.</summary>
        public float[] VarianceProportions { get; private set; }

        #endregion
    }
}
