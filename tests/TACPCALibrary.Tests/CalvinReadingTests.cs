/*
 * Checks the CEL and CHP readers and the table view model against Command Console files produced
 * by CalvinFileWriter. Each test writes its files into its own folder and builds PCADataRow
 * objects pointing at them. It then checks either the table contents or the sample-by-probe matrix
 * that GetData returns.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Affymetrix.Data.Calvin;
using TACPCALibrary;
using Xunit;
using static TACPCALibrary.Tests.CalvinFileWriter;

namespace TACPCALibrary.Tests
{
    public class CalvinReadingTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own temporary folder.
        /// </summary>
        private readonly string _folder = Directory.CreateTempSubdirectory().FullName;

        private PCADataRow Cel(string name, float[] intensities, string tissue = null)
        {
            var file = Path.Combine(this._folder, name + ".CEL");
            WriteCel(file, intensities);
            // When a tissue is given, an .ARR file with the CEL's base name is written beside it.
            // It holds a text Tissue attribute and an integer Dose attribute.
            if (tissue != null)
                File.WriteAllText(Path.ChangeExtension(file, ".ARR"),
                    "<ArraySetFile Type=\"affymetrix-calvin-arraysetfile\" Version=\"1.0\"><PhysicalArrays>"
                    + $"<PhysicalArray ArrayName=\"{name}\" ProbeArrayType=\"HG-U133_Plus_2\"/></PhysicalArrays><UserAttributes>"
                    + $"<UserAttribute Name=\"Tissue\" Type=\"Text\"><Value>{tissue}</Value></UserAttribute>"
                    + "<UserAttribute Name=\"Dose\" Type=\"Integer\"><Value>10</Value></UserAttribute></UserAttributes></ArraySetFile>");
            return new PCADataRow(name + ".CEL", PCADataType.CEL) { FilePath = file };
        }

        private static PCAOptions Options(PCAMode mode, int maxDataPoints, bool multiplyByVariance = false, bool ensureLogScale = false)
        {
            // The same limit is passed for CEL and for CHP files.
            return new PCAOptions(mode, maxDataPoints, maxDataPoints, multiplyByVariance, ensureLogScale);
        }

        [Fact]
        public void ImportedCelFilesFillTheTableWithTheirAttributes()
        {
            var files = new[] { Cel("Liver_10", new[] { 1f, 2f }, "Liver"), Cel("Brain_2", new[] { 3f, 4f }, "Brain") };
            var table = new PCATableVM();

            table.AddCELFiles(files.Select(f => f.FilePath).ToArray());

            Assert.Equal(2, table.PCARowCount);
            Assert.All(table.PCARows, r => Assert.Equal("HG-U133_Plus_2", r.ArrayType));
            Assert.Equal("Brain", table.PCARows[1].Attributes["Tissue"]);
            Assert.Equal(new[] { "ID", "Tissue", "Dose" }, table.AllColumns.Select(c => c.ColumnName));
            Assert.True(table.AllColumns[0].IsIDColumn);
            Assert.Equal(new[] { "Liver_10.CEL", "Brain_2.CEL" }, table.Collection.Select(r => r.ID));
        }

        [Fact]
        public void ImportOfAnotherTypeThatAcceptsNoFileEmptiesTheTable()
        {
            var table = new PCATableVM();
            table.AddCELFiles(new[] { Cel("A", new[] { 1f }).FilePath, Cel("B", new[] { 2f }).FilePath });

            // The table held CEL rows; importing an empty list of CHP files leaves it empty rather
            // than unchanged.
            table.AddCHPFiles(new string[0]);

            Assert.Equal(0, table.PCARowCount);
            Assert.Empty(table.Collection);
        }

        [Fact]
        public void RemoveSelectedKeepsTheUnselectedRowsAndTheirIndexes()
        {
            var table = new PCATableVM();
            table.AddCELFiles(new[] { "A", "B", "C", "D" }.Select(n => Cel(n, new[] { 1f }).FilePath).ToArray());
            // Selects A and C, so B and D must remain, with row indexes 0 and 1 that match their
            // places in PCARows.
            table.Collection.Select(table.Collection.Where(r => r.ID == "A.CEL" || r.ID == "C.CEL"));

            table.RemoveSelectedCommand.Execute(null);

            Assert.Equal(new[] { "B.CEL", "D.CEL" }, table.PCARows.Select(r => r.ID));
            Assert.Equal(new[] { "B.CEL", "D.CEL" }, table.Collection.Select(r => r.ID));
            Assert.All(table.Collection, r => Assert.Equal(r.ID, table.PCARows[r.RowIndex].ID));
        }

        [Fact]
        public void DistributedReadingPicksEvenlySpacedProbesAsLog2()
        {
            // Intensities run 1, 2, 4, ... 1024, so log2 gives the probe index. File B holds four
            // times each value, which adds 2 after log2.
            var intensities = Enumerable.Range(0, 11).Select(i => (float)Math.Pow(2, i)).ToArray();
            var files = new[] { Cel("A", intensities), Cel("B", intensities.Select(v => v * 4).ToArray()) };

            var data = new PCADataReader_CEL().GetData(files, Options(PCAMode.Distributed, 3, ensureLogScale: true), null);

            // Three of 11 probes picks indexes 0, 5 and 10.
            Assert.Equal(new float[,] { { 0, 5, 10 }, { 2, 7, 12 } }, data);

            // With zero data points and no log scale, every probe is read unchanged: B's last
            // probe is 1024 * 4 = 4096.
            var all = new PCADataReader_CEL().GetData(files, Options(PCAMode.Distributed, 0), null);
            Assert.Equal(11, all.GetLength(1));
            Assert.Equal(4096f, all[1, 10]);
        }

        [Fact]
        public void VarianceReadingKeepsTheMostVaryingProbesOverAllBatches()
        {
            // 7 probes read in batches of 3: the last probe, alone in the third batch, varies most
            var files = new[]
            {
                Cel("A", new[] { 1f, 1, 0, 5, 2, 9, 0 }),
                Cel("B", new[] { 1f, 2, 4, 5, 2, 9, 20 }),
            };

            var data = new PCADataReader_CEL().GetData(files, Options(PCAMode.Variance, 3), null);
            // A and B differ by 20, 4 and 1 at probes 6, 2 and 1 and not at all elsewhere, so
            // those three come out in that order.
            Assert.Equal(new float[,] { { 0, 0, 1 }, { 20, 4, 2 } }, data);

            var weighted = new PCADataReader_CEL().GetData(files, Options(PCAMode.Variance, 3, multiplyByVariance: true), null);
            // Each value is multiplied by its probe's variance over the two files, (difference /
            // 2)^2, which gives 100, 4 and 0.25. So 20 becomes 2000 and 2 becomes 0.5.
            Assert.Equal(new float[,] { { 0, 0, 0.25f }, { 2000, 16, 0.5f } }, weighted);

            // zero data points means all of them, as in distributed mode
            var all = Task.Run(() => new PCADataReader_CEL().GetData(files, Options(PCAMode.Variance, 0), null));
            Assert.True(all.Wait(TimeSpan.FromSeconds(10)), "reading with zero data points did not end");
            Assert.Equal(7, all.Result.GetLength(1));
            Assert.Equal(20f, all.Result[1, 0]);
        }

        [Fact]
        public void ChpSignalsComeFromTheQuantificationSetAndLog2IsNotConvertedAgain()
        {
            var rows = new[] { 3f, 5f, 7f }.Select((v, i) =>
            {
                var file = Path.Combine(this._folder, $"S{i}.chp");
                // The header carries the array type, and the parent header carries a
                // quantification scale of log2. A QC group with its own float set precedes
                // MultiData, and the Int ProbeSetId column takes the first 4 bytes of each
                // Expression row.
                Write(file, "affymetrix-multi-data-type-analysis",
                    new[] { ("affymetrix-array-type", "HTA-2_0") }, new[] { ("affymetrix-algorithm-param-quantification-scale", "log2") },
                    new GroupSpec("QC", new SetSpec("QC", new ColumnSpec("Value", ColumnType.Float, new[] { 100f, 100f }))),
                    new GroupSpec("MultiData", new SetSpec("Expression",
                        new ColumnSpec("ProbeSetId", ColumnType.Int, new[] { 1, 2 }),
                        new ColumnSpec("Quantification", ColumnType.Float, new[] { v, v + 1 }))));
                return new PCADataRow(file, PCADataType.CHP) { FilePath = file };
            }).ToArray();

            var data = new PCADataReader_CHP().GetData(rows, Options(PCAMode.Distributed, 0, ensureLogScale: true), null);

            // Each file gives one row of its Quantification values v and v + 1, left unchanged
            // because the scale is already log2.
            Assert.Equal(new float[,] { { 3, 4 }, { 5, 6 }, { 7, 8 } }, data);
        }
    }
}
