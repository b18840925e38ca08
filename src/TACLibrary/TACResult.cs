using TACLibrary.SampleData;

namespace TACLibrary
{
    // A result handed in by the host: its samples' signals.
    public class TACResult
    {
        #region Properties

        public SampleDataReader SampleReader { get; private set; }

        #endregion

        #region Constructor

        public TACResult(SampleDataReader sampleReader)
        {
            this.SampleReader = sampleReader;
        }

        #endregion
    }
}
