/*
 * Checks that PCAOptions survives a round trip through its base64 text and that text it cannot
 * read gives the default options.
 */
using System;
using System.Text;
using TACPCALibrary;
using Xunit;

namespace TACPCALibrary.Tests
{
    public class OptionsTests
    {
        [Fact]
        public void OptionsSurviveSerialization()
        {
            // Arguments in order: mode, CEL data points, CHP data points, multiply by variance,
            // ensure log scale.
            var text = new PCAOptions(PCAMode.Variance, 1234, 56, true, true).SerializeToBase64();

            var options = PCAOptions.Deserialize(text);

            Assert.Equal(PCAMode.Variance, options.Mode);
            Assert.Equal(1234, options.MaxDataPoints_CEL);
            Assert.Equal(56, options.MaxDataPoints_CHP);
            Assert.True(options.MultiplyByVariance);
            Assert.True(options.EnsureLogScale);
        }

        /// <summary>
        /// Null, text that is not base64, and a string of base64 characters that Deserialize cannot
        /// use all fall back to the defaults.
        /// </summary>
        [Theory]
        [InlineData("not base64 !")]
        [InlineData("VmFyaWFuY2U7MTA7eA==")]
        [InlineData(null)]
        public void DamagedTextGivesTheDefaults(string text)
        {
            var options = PCAOptions.Deserialize(text);

            Assert.Equal(PCAMode.Distributed, options.Mode);
            Assert.Equal(15000, options.MaxDataPoints_CEL);
            Assert.Equal(5000, options.MaxDataPoints_CHP);
            Assert.False(options.MultiplyByVariance);
            Assert.False(options.EnsureLogScale);
        }
    }
}
