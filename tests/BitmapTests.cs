/*
 * Checks the bitmap extensions on a 20×10 white image with two coloured pixels: the hex format of
 * getColor and its empty result outside the image, and the match, similarity threshold and search
 * region of findMultiColorInRegionFuzzy.
 */
using System.Drawing;
using Xunit;

public class BitmapTests
{
    [Fact]
    public void ColorAndPatternSearch()
    {
        using (var bmp = new Bitmap(20, 10))
        {
            using (var g = Graphics.FromImage(bmp)) g.Clear(Color.White);
            bmp.SetPixel(5, 4, Color.FromArgb(255, 0, 0));
            // Offset 3,2 from the red pixel, and slightly off pure green, so it passes at
            // similarity 90 but not at 99.
            bmp.SetPixel(8, 6, Color.FromArgb(0, 250, 5));
            Assert.Equal("0xFF0000", bmp.getColor(5, 4));
            Assert.Equal("0xFFFFFF", bmp.getColor(0, 0));
            Assert.Equal("", bmp.getColor(50, 50));

            Assert.Equal(new Point(5, 4), bmp.findMultiColorInRegionFuzzy(0xFF0000, "3|2|0x00FF00", 90, 0, 0, 19, 9));
            // (0,0) is the result asserted when no match is found.
            Assert.Equal(new Point(0, 0), bmp.findMultiColorInRegionFuzzy(0xFF0000, "3|2|0x00FF00", 99, 0, 0, 19, 9));
            // A region starting at x=6 leaves out the red pixel at x=5.
            Assert.Equal(new Point(0, 0), bmp.findMultiColorInRegionFuzzy(0xFF0000, "3|2|0x00FF00", 90, 6, 0, 19, 9));
        }
    }
}
