namespace TACLibrary.SampleData
{
    // Serves the probeset x sample matrix of signals that the host hands in.
    public class SampleDataReader
    {
        #region Fields

        private readonly float[,] _signals;

        #endregion

        #region Constructor

        // signals: [probeset, sample]
        public SampleDataReader(float[,] signals)
        {
            this._signals = signals;
        }

        #endregion

        #region Readers

        // The flags are buffering hints of the callers; the matrix is in memory, so they change nothing.
        public IProbesetRowReader<float> GetProbesetRowReader(bool readAhead, bool keepOpen)
        {
            return new ProbesetRowReader(this._signals);
        }

        #endregion

        #region ProbesetRowReader

        private class ProbesetRowReader : IProbesetRowReader<float>
        {
            private readonly float[,] _signals;
            private readonly ProbesetRow<float> _current;

            public ProbesetRowReader(float[,] signals)
            {
                this._signals = signals;
                this._current = new ProbesetRow<float>(signals.GetLength(1));
            }

            public int ProbesetCount
            {
                get { return this._signals.GetLength(0); }
            }

            public ProbesetRow<float> Current
            {
                get { return this._current; }
            }

            public void Seek(int probesetIndex)
            {
                float[] samples = this._current.Samples;
                for (int i = 0; i < samples.Length; i++)
                {
                    samples[i] = this._signals[probesetIndex, i];
                }
            }

            public void Dispose()
            {
            }
        }

        #endregion
    }
}
