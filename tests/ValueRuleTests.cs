/*
 * Tests byte-pattern search and how clsHSV and clsColorInfo bring values into range.
 */
using Xunit;

namespace clsImgAggrPrj.Tests
{
    public class ValueRuleTests
    {
        [Fact]
        public void IndexOfPatternAndColourRanges()
        {
            byte[] arrSource = { 1, 2, 3, 0x0C, 0x1A, 0x04, 0xD5, 9, 0x0C, 0x1A };
            Assert.Equal(3, arrSource.IndexOf(new byte[] { 0x0C, 0x1A, 0x04, 0xD5 }));
            Assert.Equal(8, ArrayEx.IndexOf(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 0x0C, 0x1B }, new byte[] { 0x0C, 0x1B }));
            // 0x1A appears at 4 and 9, but is followed by 0x04 and then the array end, so there is
            // no match.
            Assert.Equal(-1, arrSource.IndexOf(new byte[] { 0x1A, 0x05 }));
            Assert.Equal(-1, new byte[] { 1 }.IndexOf(new byte[] { 1, 2 }));

            // Hue wraps by 360 (-30 becomes 330), while saturation and value clamp to 0..255.
            clsHSV cHsv = new clsHSV(-30, 300, -4);
            Assert.Equal(new[] { 330, 255, 0 }, new[] { cHsv.H, cHsv.S, cHsv.V });
            // 725 minus two full turns of 360 leaves 5.
            cHsv.H = 725;
            Assert.Equal(5, cHsv.H);
            // Each channel is clamped to 0..255.
            clsColorInfo cColor = new clsColorInfo(256, -1, 128, 999);
            Assert.Equal(new[] { 255, 0, 128, 255 }, new[] { cColor.Alpha, cColor.R, cColor.G, cColor.B });
            Assert.Equal(128, cColor.Clone().G);
        }
    }
}
