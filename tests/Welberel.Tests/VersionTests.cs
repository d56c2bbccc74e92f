/*
 * Checks parsing, printing and ordering of three-part versions.
 */
using Welberel.Util;
using Xunit;

namespace Welberel.Tests
{
    public class VersionTests
    {
        [Fact]
        public void ReadsThreeNumbersAndComparesMajorThenMinorThenPatch()
        {
            Version current = new Version(1, 3, 2);

            Assert.Equal("1.3.2", Version.FromString("1.3.2").ToString());
            // Parts compare as numbers, so 1.3.10 is newer than 1.3.2 although "10" sorts before
            // "2" as text; equal versions are not greater.
            Assert.True(Version.FromString("1.3.10") > current);
            Assert.True(Version.FromString("1.4.0") > current);
            Assert.True(Version.FromString("2.0.0") > current);
            Assert.False(Version.FromString("1.3.2") > current);
            Assert.False(Version.FromString("1.2.9") > current);
            Assert.True(Version.FromString("0.9.9") < current);
        }

        /// <summary>
        /// Anything other than exactly three numeric parts gives null, not an exception.
        /// </summary>
        [Theory]
        [InlineData("1.3")]
        [InlineData("1.3.2.1")]
        [InlineData("1.x.2")]
        [InlineData("<html>")]
        public void MalformedTextGivesNull(string text)
        {
            Assert.Null(Version.FromString(text));
        }
    }
}
