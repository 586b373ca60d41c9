using System.Drawing;
using System.Security.Cryptography;
using System.Windows.Forms;
using MTail3.Commons;
using Xunit;

namespace MTail3.Tests
{
    public class UtilTests
    {
        /// <summary>
        /// 20 characters; the tests pass 128 as the key size.
        /// </summary>
        private const string Key = "0123456789abcdefghij";

        [Fact]
        public void MemoTextSurvivesEncryptAndDecrypt()
        {
            // Non-ASCII text, CRLF and a line of slashes must all come back unchanged.
            var memo = "メモ\r\n//////////\r\nsection";
            var stored = Util.Encrypt(memo, Key, 128);

            Assert.NotEqual(memo, stored);
            Assert.Equal(memo, Util.Decrypt(stored, Key, 128));
        }

        [Fact]
        public void MemoTextIsRefusedUnderAnotherKey()
        {
            var stored = Util.Encrypt("memo", Key, 128);

            // A wrong key must throw rather than give back other text.
            Assert.Throws<CryptographicException>(() => Util.Decrypt(stored, "another key text", 128));
        }

        /// <summary>
        /// With multi set, '/' separates patterns, so a[/]b splits into two unbalanced halves and
        /// fails.
        /// </summary>
        [Theory]
        [InlineData(null, false, true)]
        [InlineData("ERROR|WARN", false, true)]
        [InlineData("(ERROR", false, false)]
        [InlineData("app_.*\\.log/[a-z]+\\.txt", true, true)]
        [InlineData("app_.*\\.log/[a-z+\\.txt", true, false)]
        [InlineData("a[/]b", false, true)]
        [InlineData("a[/]b", true, false)]
        public void RegexPatternCheckTellsValidPatternsFromInvalidOnes(string pattern, bool multi, bool valid)
        {
            Assert.Equal(valid, Util.RegexPatternCheck(pattern, multi));
        }

        [Fact]
        public void RegexPatternCheckTakesOnePatternByDefault()
        {
            Assert.True(Util.RegexPatternCheck("a[/]b"));
        }

        [Fact]
        public void SettingThatIsNotANumberGivesTheDefault()
        {
            // Text that is not a number, including the empty string, gives the default.
            Assert.Equal(43d, "wide".ToDouble(43));
            Assert.Equal(20d, "20".ToDouble(43));
            Assert.Equal(10, "".ToInt(10));
            Assert.Equal(12, "12".ToInt(10));
        }

        [Fact]
        public void SavedPlacementIsPulledBackOntoTheScreen()
        {
            var area = Screen.PrimaryScreen.WorkingArea;

            // Right - 50 with width 200 overhangs by 150, so x moves to Right - 200; Top - 20
            // moves down to Top.
            var beyondRight = Util.NormalizePositionOnMultiMonitor(new Rectangle(area.Right - 50, area.Top - 20, 200, 100));
            Assert.Equal(new Rectangle(area.Right - 200, area.Top, 200, 100), beyondRight);

            // A rectangle larger than the working area is cut to the area itself.
            var tooLarge = Util.NormalizePositionOnMultiMonitor(new Rectangle(area.Left + 10, area.Top + 10, area.Width + 100, area.Height + 100));
            Assert.Equal(area, tooLarge);
        }
    }
}
