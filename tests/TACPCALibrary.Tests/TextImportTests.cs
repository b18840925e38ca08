/*
 * Tests PCATextReader on small tab- and comma-separated matrix files and on its error messages.
 */
using System;
using System.IO;
using System.Linq;
using TACPCALibrary;
using Xunit;

namespace TACPCALibrary.Tests
{
    public class TextImportTests
    {
        private static string Write(string name, string text)
        {
            // Each file gets its own new temporary folder.
            var file = Path.Combine(Directory.CreateTempSubdirectory().FullName, name);
            File.WriteAllText(file, text);
            return file;
        }

        [Fact]
        public void ReadsSamplesDataAndAttributes()
        {
            // The # line is skipped and the header names the samples after ID. The A# row gives
            // each sample a Tissue value. Each data row adds one value to every sample, and 5e1
            // parses as 50.
            var file = Write("m.txt", "# exported\nID\tS1\tS2\tS3\nA#Tissue\tLiver\t\tBrain\nP1\t1.5\t2\t3\nP2\t4\t5e1\t-6\n");

            var rows = PCATextReader.Read(file).Cast<PCADataRow_Text>().ToList();

            Assert.Equal(new[] { "S1", "S2", "S3" }, rows.Select(r => r.ID));
            Assert.All(rows, r => Assert.Equal(PCADataType.Text, r.DataType));
            Assert.Equal(new[] { 1.5f, 4f }, rows[0].Data);
            Assert.Equal(new[] { 2f, 50f }, rows[1].Data);
            Assert.Equal(new[] { 3f, -6f }, rows[2].Data);
            Assert.Equal("Liver", rows[0].Attributes["Tissue"]);
            // S2's empty Tissue value leaves it with no attribute dictionary at all.
            Assert.Null(rows[1].Attributes);
            Assert.Equal("Brain", rows[2].Attributes["Tissue"]);
        }

        [Fact]
        public void CsvIsCommaSeparated()
        {
            // The .csv extension switches the separator to commas.
            var rows = PCATextReader.Read(Write("m.csv", "ID,A,B\nP1,1,2\n")).Cast<PCADataRow_Text>().ToList();

            Assert.Equal(new[] { "A", "B" }, rows.Select(r => r.ID));
            Assert.Equal(new[] { 2f }, rows[1].Data);
        }

        [Theory]
        [InlineData("ID\tS1\tS2\nP1\t1\tx\n", "The value \"x\" is not a number.")]
        [InlineData("ID\tS1\tS2\nP1\t1\n", "Row's column count does not match Header's column count.")]
        [InlineData("ID\n", "Invalid Header")]
        public void RefusesBadInput(string text, string message)
        {
            // Assert.Throws requires the exact type Exception, not a subclass.
            var ex = Assert.Throws<Exception>(() => PCATextReader.Read(Write("m.txt", text)));
            Assert.Equal(message, ex.Message);
        }
    }
}
