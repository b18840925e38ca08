/*
 * Tests reading TAC result signals for chosen samples in distributed and variance mode.
 */
using TACLibrary;
using TACLibrary.SampleData;
using TACPCALibrary;
using Xunit;

namespace TACPCALibrary.Tests
{
    public class TACResultReaderTests
    {
        // probesets x samples; the last probeset is the second most varying between samples 2 and 0
        private static readonly float[,] Signals =
        {
            { 1, 1, 1 },
            { 2, 3, 4 },
            { 0, 5, 10 },
            { 7, 7, 7 },
            { 1, 2, 5 },
        };

        private static PCADataRow[] Rows()
        {
            var result = new TACResult(new SampleDataReader(Signals));
            // Sample C is column 2 and sample A is column 0, and the output rows come in that
            // order.
            return new PCADataRow[] { new PCADataRow_TACResult("C", 2, result, true), new PCADataRow_TACResult("A", 0, result, true) };
        }

        [Fact]
        public void DistributedReadsEvenlySpacedProbesetsOfTheChosenSamples()
        {
            // The CEL limit is 0 and the CHP limit is 3, yet three of five probesets are read, so
            // this reader uses the CHP limit. It picks probesets 0, 2 and 4.
            var data = new PCADataReader_TACResult().GetData(Rows(), new PCAOptions(PCAMode.Distributed, 0, 3, false, false), null);

            Assert.Equal(new float[,] { { 1, 10, 5 }, { 1, 0, 1 } }, data);
        }

        [Fact]
        public void VarianceReadsTheMostVaryingProbesets()
        {
            var data = new PCADataReader_TACResult().GetData(Rows(), new PCAOptions(PCAMode.Variance, 0, 2, false, false), null);

            // Between C and A, probeset 2 differs by 10 and probeset 4 by 4, the two largest, in
            // falling order.
            Assert.Equal(new float[,] { { 10, 5 }, { 0, 1 } }, data);
        }
    }
}
