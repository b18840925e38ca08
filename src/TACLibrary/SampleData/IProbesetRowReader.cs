using System;

namespace TACLibrary.SampleData
{
    public interface IProbesetRowReader<T> : IDisposable
    {
        #region Members

        int ProbesetCount { get; }

        ProbesetRow<T> Current { get; }

        // Loads the probeset's row into Current.
        void Seek(int probesetIndex);

        #endregion
    }
}
