using System.Text.RegularExpressions;
using MTail3.Controls;
using Xunit;

namespace MTail3.Tests
{
    public class UriInfoTests
    {
        private static UriInfo FindLink(string line)
        {
            var match = Regex.Match(line, UriInfo.URI_PATTERN, RegexOptions.IgnoreCase);
            Assert.True(match.Success);
            return new UriInfo(match.Value, match.Index);
        }

        [Fact]
        public void WebLinkWithAnExtensionInALogLineIsOpenable()
        {
            var info = FindLink("2024/01/31 see http://example.com/logs/app.log for details");

            Assert.True(info.IsEnable);
            // 15 = "2024/01/31 " (11 characters) + "see " (4) before "http".
            Assert.Equal(15, info.Index);
            Assert.Equal("http://example.com/logs/app.log".Length, info.Length);
        }

        [Fact]
        public void WebLinkWithoutAnExtensionIsNotOpenable()
        {
            // The link ends in a folder, with no file extension.
            Assert.False(FindLink("moved to https://example.com/path/ today").IsEnable);
        }

        [Fact]
        public void ImageLinkIsOpenable()
        {
            // Upper-case extension: matched with IgnoreCase.
            Assert.True(FindLink("[img]https://example.com/shot.PNG").IsEnable);
        }
    }
}
