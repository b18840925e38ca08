/*
 * Tests single rules: merging variance batches, legend grouping, alphanumeric order, ID-to-row
 * mapping, shifting chart data and the chip type of a non-Command Console file.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TACLibrary;
using TACLibrary.Calvin;
using TACPCALibrary;
using TACPCALibrary.BubbleChart;
using TACPCALibrary.Legend;
using Xunit;

namespace TACPCALibrary.Tests
{
    public class RuleTests
    {
        private static VarianceDataRow[] Rows(params float[] variances)
        {
            // Rows in the given order, with RowIndex set to their position.
            return variances.Select((v, i) => new VarianceDataRow(1) { Variance = v, RowIndex = i }).ToArray();
        }

        [Fact]
        public void MergeKeepsTheHighestVariancesInFallingOrder()
        {
            // Keeps as many rows as the first list holds. From 9, 5, 1 and 7, 3, 8 the top three
            // are 9, 8, 7, so the second list need not be sorted.
            var merged = VarianceDataRow.SortAndMergeRows(Rows(9, 5, 1), Rows(7, 3, 8));
            Assert.Equal(new[] { 9f, 8f, 7f }, merged.Select(r => r.Variance));

            var withShortBatch = VarianceDataRow.SortAndMergeRows(Rows(9, 5, 1), Rows(6));
            // A one-row second list still yields three rows: 9, 6, 5.
            Assert.Equal(new[] { 9f, 6f, 5f }, withShortBatch.Select(r => r.Variance));

            var allNewLower = VarianceDataRow.SortAndMergeRows(Rows(9, 5, 4), Rows(1, 2));
            Assert.Equal(new[] { 9f, 5f, 4f }, allNewLower.Select(r => r.Variance));
        }

        [Fact]
        public void LegendGroupsDistinctValuesInNaturalOrderWithMissingGrouped()
        {
            var legend = LegendFactory.MakeLegendGenerator(new[] { "b10", "b2", null, "b2", "a" }, 14, true);

            // Digits compare by value, so b2 precedes b10. Duplicates share one group, and null
            // forms the last group, <Missing>.
            Assert.Equal(new[] { "a", "b2", "b10", "<Missing>" }, legend.Groups.Select(g => g.Name));
            Assert.Equal(1, legend.GetGroupIndex("b2"));
            Assert.Equal(2, legend.GetGroupIndex("b10"));
            Assert.Equal(3, legend.GetGroupIndex(null));
        }

        [Fact]
        public void LegendPastItsCapSharesTheLastGroup()
        {
            var legend = LegendFactory.MakeLegendGenerator(new[] { "c6", "c1", "c2", "c3", "c4", "c5", null }, 5, true);

            // With six distinct values and a null but room for five groups, c1 to c4 get their own
            // groups. Everything else, including null and unseen values, maps to the fifth group,
            // Other.
            Assert.Equal(new[] { "c1", "c2", "c3", "c4", "Other" }, legend.Groups.Select(g => g.Name));
            Assert.Equal(3, legend.GetGroupIndex("c4"));
            Assert.Equal(4, legend.GetGroupIndex("c6"));
            Assert.Equal(4, legend.GetGroupIndex(null));
            Assert.Equal(4, legend.GetGroupIndex("never seen"));
        }

        [Fact]
        public void AlphaNumericOrderComparesNumbersByValue()
        {
            var ids = new[] { "S10", "s2", null, "S1", "S1b", "T" }.OrderBy(s => s, new AlphaNumericComparer(1, -1));

            // Null sorts first, letters compare without regard to case and digit runs compare by
            // value, so s2 falls between S1b and S10.
            Assert.Equal(new[] { null, "S1", "S1b", "s2", "S10", "T" }, ids);
        }

        [Fact]
        public void AccessorMapsEachIDToItsRow()
        {
            var rows = new List<PCADataRow> { new PCADataRow("b.CEL", PCADataType.CEL), new PCADataRow("a.CEL", PCADataType.CEL) };

            // Each ID maps to its position in the list, not to a sorted position.
            var mappings = new PCATableAccessor(rows).GetMappings();

            Assert.Equal(2, mappings.Count);
            Assert.Equal(0, mappings["b.CEL"]);
            Assert.Equal(1, mappings["a.CEL"]);
        }

        [Fact]
        public void ChartDataIsShiftedOutOfNegativeCoordinates()
        {
            var data = new float[,] { { -2, 1, 5 }, { 3, -4, 6 } };

            // In the first two columns each value is raised by the column's negative minimum, -2
            // and -4, so that minimum becomes 0. The third column stays as it is.
            Assert.Equal(new float[,] { { 0, 5, 5 }, { 5, 0, 6 } }, BubbleChartHelper.ShiftToPositiveCorner(data, 3));

            var positive = new float[,] { { 1, 2 } };
            // With nothing negative, the same array object is returned.
            Assert.Same(positive, BubbleChartHelper.ShiftToPositiveCorner(positive, 2));
        }

        [Fact]
        public void AFileThatIsNotACommandConsoleFileHasNoChipType()
        {
            var file = Path.Combine(Directory.CreateTempSubdirectory().FullName, "x.CEL");
            File.WriteAllText(file, "[CEL]\nVersion=3\n");

            // A plain-text CEL file yields an empty chip type.
            CalvinHelper.GetArrayInfo(file, out string chipType, out string libFile, out string sketch);

            Assert.Equal(string.Empty, chipType);
        }
    }
}
