// Replacement of the paid CenterSpace NMath library (CenterSpace.NMath.Core), holding only what TACPCALibrary calls.

namespace CenterSpace.NMath.Core
{
    public class FloatMatrix
    {
        #region Constructor

        public FloatMatrix(float[,] data)
        {
            this.Data = (float[,])data.Clone();
        }

        #endregion

        #region Properties

        internal float[,] Data { get; private set; }

        #endregion

        #region Methods

        public float[,] ToArray()
        {
            return (float[,])this.Data.Clone();
        }

        #endregion
    }
}
