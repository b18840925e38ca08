/*
 * Holds one probeset's values across samples in a fixed-length array that a reader refills in
 * place.
 */
namespace TACLibrary.SampleData
{
    // One probeset's values, one per sample.
    public class ProbesetRow<T>
    {
        #region Properties

        public T[] Samples { get; private set; }

        #endregion

        #region Constructor

        internal ProbesetRow(int sampleCount)
        {
            this.Samples = new T[sampleCount];
        }

        #endregion
    }
}
