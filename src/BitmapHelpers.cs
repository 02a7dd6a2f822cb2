/*
 * Extension methods that read pixel colours from a System.Drawing Bitmap. getColor formats one
 * pixel as an uppercase "0x" hex string. findMultiColorInRegionFuzzy scans a rectangle for a pixel
 * that exactly matches an anchor colour and whose listed offset pixels all fall within a
 * per-channel tolerance. It relies on hexToRGB to split packed 0xRRGGBB integers into channels.
 */
using System;
using System.Drawing;

public static class BitmapHelpers
{
    public static string getColor(this Bitmap bmp, int x, int y)
    {
        try {
            var color = bmp.GetPixel(x, y);
            // For a colour built from a pixel, Name is the ARGB value in lowercase hex, so a fully
            // opaque pixel reads like "ff1a2b3c"; the loop strips leading 'f's down to six
            // characters, giving "0x1A2B3C", while a non-opaque alpha keeps all eight.
            var hex = color.Name;
            while(hex.StartsWith("f") && hex.Length > 6) hex = hex.Substring(1);
            return "0x" + hex.ToUpper();
        } catch {
            // Any exception, such as coordinates outside the bitmap, gives an empty string instead
            // of a colour.
            return "";
        }
    }

    private static Tuple<int, int, int, int?> hexToRGB(int hexColor, bool png)
    {
        // Takes the three low bytes of a packed colour, e.g. 0xF90000 gives R=249, G=0, B=0;
        // higher bits are masked away.
        int R = (hexColor >> 16) & 0xff;
        int G = (hexColor >> 8) & 0xff;
        int B = (hexColor) & 0xff;
        // Alpha is 255 when png is true and null otherwise; findMultiColorInRegionFuzzy compares
        // only R, G and B.
        int? A = png ? 0xff : null as int?;
        return new Tuple<int, int, int, int?>(R, G, B, A);
    }

    /// <summary>
    /// 多点颜色查找（模糊匹配）
    /// </summary>
    /// <param name="image">待查找图片</param>
    /// <param name="color">十六进制颜色 例如：0xFF00FF</param>
    /// <param name="colorPositions">基于第一个坐标点的相对位置信息，例如【10|20|0xF90000,12|21|0xF900F0】</param>
    /// <param name="degree">模糊识别度(0-100)</param>
    /// <param name="x1">左上角X坐标</param>
    /// <param name="y1">左上角Y坐标</param>
    /// <param name="x2">右下角X坐标</param>
    /// <param name="y2">右下角Y坐标</param>
    /// <returns>坐标</returns>
    public static Point findMultiColorInRegionFuzzy(this Bitmap image, int color, string colorPositions, int degree, int x1, int y1, int x2, int y2)
    {
        try {
            // Turns the similarity score into a per-channel tolerance: degree 90 allows each
            // offset pixel's R, G and B to differ by up to 10, and degree 100 demands an exact
            // match.
            degree = 100 - degree;
            var rgb1 = hexToRGB(color, true);
            int width = image.Width;
            int height = image.Height;
            // Pixels are read from a copy of the image, which is disposed when the scan ends.
            using (var bitmap = new Bitmap(image)) {
                var pairs = colorPositions.Split(',');
                for (int y = y1; y <= y2; y++) {
                    for (int x = x1; x <= x2; x++) {
                        var color1 = bitmap.GetPixel(x, y);
                        // The anchor pixel must match the anchor colour exactly; tolerance applies
                        // only to the offset points. Rows are scanned top to bottom, both bounds
                        // inclusive.
                        if (color1.R == rgb1.Item1 && color1.G == rgb1.Item2 && color1.B == rgb1.Item3) {
                            bool isFound = true;
                            foreach (var pos in pairs) {
                                var fields = pos.Split('|');
                                var offsetX = int.Parse(fields[0]);
                                var offsetY = int.Parse(fields[1]);
                                // Each entry is "dx|dy|hex", e.g. "10|20|0xF90000";
                                // Convert.ToInt32 with base 16 accepts the "0x" prefix, and a
                                // malformed entry throws into the catch below.
                                var hex = Convert.ToInt32(fields[2], 16);
                                var rgb = hexToRGB(hex, true);
                                var newX = x + offsetX;
                                var newY = y + offsetY;
                                // An offset point falling outside the image rejects this anchor
                                // rather than throwing.
                                if (newX < 0 || newY < 0 || newX >= width || newY >= height) {
                                    isFound = false;
                                    break;
                                }
                                var color2 = bitmap.GetPixel(newX, newY);
                                // Any single channel beyond the tolerance rejects this anchor and
                                // the scan moves on to the next pixel.
                                if (Math.Abs(color2.R - rgb.Item1) > degree || Math.Abs(color2.G - rgb.Item2) > degree || Math.Abs(color2.B - rgb.Item3) > degree) {
                                    isFound = false;
                                    break;
                                }
                            }
                            if (isFound) {
                                return new Point(x, y);
                            }
                        }
                    }
                }
            }
        } catch (Exception e) {
            Console.WriteLine(e.Message);
        }
        // Reached both when nothing matches and when an exception was caught, for example from
        // scan bounds outside the image.
        return new Point(0, 0);
    }
}
