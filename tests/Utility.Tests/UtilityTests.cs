using EvneVex.Utility;
using Xunit;

namespace Utility.Tests
{
    public class UtilityTests
    {
        /// <summary>EvneVex.UI's VersionedPackUri puts this token into the pack URIs of its resources.</summary>
        [Fact]
        public void PublicKeyTokenTextIsLowercaseHexOrEmptyWhenUnsigned()
        {
            Assert.Equal("b77a5c561934e089", typeof(object).Assembly.GetPublicKeyTokenText());
            Assert.Equal(string.Empty, typeof(UtilityTests).Assembly.GetPublicKeyTokenText());
        }

        /// <summary>EvneVex.UI's tree view models find a child node by its id this way.</summary>
        [Fact]
        public void IndexOfGivesFirstMatchOrMinusOne()
        {
            var ids = new[] { "a", "b", "c", "b" };

            Assert.Equal(1, ids.IndexOf(id => id == "b"));
            Assert.Equal(-1, ids.IndexOf(id => id == "z"));
        }
    }
}
