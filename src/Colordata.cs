/*
 * Builds a 256-entry RGB lookup table by spreading the chosen palette's stops evenly over 0..255
 * and interpolating linearly between neighbouring stops.
 */
using System;

namespace IRMeterLibrary
{
    /// <summary>
    /// 颜色板数据
    /// </summary>
    public class Colordata
    {
        //铁红：黑、紫、红、橙、黄、白
        private static readonly int[,] ironColors = { { 0, 0, 0 }, { 128, 0, 128 }, { 255, 0, 0 }, { 255, 128, 0 }, { 255, 255, 0 }, { 255, 255, 255 } };
        //彩虹：蓝到红
        private static readonly int[,] rainbowColors = { { 0, 0, 255 }, { 0, 255, 255 }, { 0, 255, 0 }, { 255, 255, 0 }, { 255, 0, 0 } };
        //灰度：黑到白
        private static readonly int[,] grayColors = { { 0, 0, 0 }, { 255, 255, 255 } };

        /// <summary>
        /// 获取颜色板 0：铁红 1：彩虹 2：灰度，其他为铁红
        /// </summary>
        public static int[,] getColorData(int colorType)
        {
            int[,] stops = ironColors;
            if (colorType == 1) stops = rainbowColors;
            else if (colorType == 2) stops = grayColors;

            int segments = stops.GetLength(0) - 1;
            int[,] colors = new int[256, 3];
            for (int i = 0; i < 256; i++)
            {
                // Example: rainbow has 4 segments; i = 128 gives place 2.008 and s = 2, so R = 0 +
                // 255 * 0.008 ≈ 2 and entry 128 is (2, 255, 0).
                double place = i * segments / 255.0;
                // At i = 255 place equals segments, so the clamp picks the last segment with
                // fraction 1 and yields the final stop exactly instead of reading past the array.
                int s = Math.Min((int)place, segments - 1);
                for (int c = 0; c < 3; c++)
                    colors[i, c] = (int)Math.Round(stops[s, c] + (stops[s + 1, c] - stops[s, c]) * (place - s));
            }
            return colors;
        }
    }
}
