/*
 * Checks how an opened frame becomes colour pixels: the palette choice, a frame supplied by the
 * caller, and isotherm marking. Each test opens a file from HirFile, drives Irimage_data through
 * its setters, then reads IrImage or the bitmap passed to IrBimapUpdata. Pixels and PaletteColor
 * turn both sides into ARGB integers so they can be compared directly.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Xunit;

namespace IRMeterLibrary.Tests
{
    public class RenderTests
    {
        /// <summary>
        /// Walks row by row, so index y * Width + x is pixel (x, y), the same order the isotherm
        /// test uses to pair pixels with AdList entries.
        /// </summary>
        private static int[] Pixels(Bitmap bmp)
        {
            List<int> pixels = new List<int>();
            for (int y = 0; y < bmp.Height; y++)
                for (int x = 0; x < bmp.Width; x++)
                    pixels.Add(bmp.GetPixel(x, y).ToArgb());
            return pixels.ToArray();
        }

        private static int PaletteColor(int[,] colors, int index)
        {
            // Palette rows hold red, green and blue; the three-argument FromArgb sets alpha to
            // 255, so the result matches opaque pixels read with GetPixel.
            return Color.FromArgb(colors[index, 0], colors[index, 1], colors[index, 2]).ToArgb();
        }

        [Fact]
        public void PalettesColourTheFrameFromLevelToSpan()
        {
            Irimage_data image = new Irimage_data();
            Bitmap shown = null;
            int palette = -1;
            int[,] colors = null;
            image.IrBimapUpdata += (handle, name, bmp) => shown = bmp;
            image.IrColorUpdata += (handle, name, index, arr) => { palette = index; colors = arr; };
            Assert.True(image.OpenImage(HirFile.Image()));
            HashSet<int> middles = new HashSet<int>();

            foreach (int type in new int[] { 1, 2, 0 })
            {
                image.ColorType = type;
                Assert.Equal(type, palette);
                Assert.Equal(HirFile.Width, shown.Width);
                // The lowest reading at (0, 0) must take palette entry 0 and the highest at (7, 5)
                // entry 255.
                Assert.Equal(PaletteColor(colors, 0), shown.GetPixel(0, 0).ToArgb());
                Assert.Equal(PaletteColor(colors, 255), shown.GetPixel(7, 5).ToArgb());
                middles.Add(shown.GetPixel(4, 3).ToArgb());
            }
            // Three distinct middle colours show the palettes differ beyond their end entries.
            Assert.Equal(3, middles.Count);
            Assert.Equal(HirFile.Width * HirFile.Height, image.ColorStatistics.Sum());
            // Temperatures far outside the shown range are expected to land on the end indices.
            Assert.Equal(0, image.TempToColorIndex(-100));
            Assert.Equal(255, image.TempToColorIndex(1000));
        }

        [Fact]
        public void CallerFrameIsReadAndShownWithTheCurrentLevelSpan()
        {
            Irimage_data image = new Irimage_data();
            Assert.True(image.OpenImage(HirFile.Image()));
            byte[] frame = new byte[HirFile.Width * HirFile.Height * 2];
            // The first row (i < Width) is set to level plus span and every other pixel to level,
            // two bytes each in the machine's byte order.
            for (int i = 0; i < HirFile.Width * HirFile.Height; i++)
                BitConverter.GetBytes((ushort)(i < HirFile.Width ? HirFile.Level + HirFile.Span : HirFile.Level)).CopyTo(frame, i * 2);

            // This replaces the AD values that PointToAD reads and redraws IrImage with the level
            // and span still in force from the opened file.
            image.AdToBmp(frame);

            Assert.Equal(HirFile.Level + HirFile.Span, image.PointToAD(0, 0));
            Assert.Equal(HirFile.Level, image.PointToAD(7, 5));
            Assert.Equal(PaletteColor(image.ColorArray, 255), image.IrImage.GetPixel(0, 0).ToArgb());
            Assert.Equal(PaletteColor(image.ColorArray, 0), image.IrImage.GetPixel(7, 5).ToArgb());
        }

        [Fact]
        public void IsothermsMarkThePixelsOnTheirSide()
        {
            Irimage_data image = new Irimage_data();
            EqualTempObj raised = null;
            image.IrEqualTempUpdata += (handle, name, eobj) => raised = eobj;
            Assert.True(image.OpenImage(HirFile.Image()));
            int[] plain = Pixels(image.IrImage);
            // The thresholds are the temperatures of AD 605 and 705, so the expected marks can be
            // worked out on AD values below.
            float temp1 = image.getSpotTemp(605);
            float temp2 = image.getSpotTemp(705);
            EqualTempObj obj = new EqualTempObj();

            image.AddEqualTemp(obj);
            Assert.Same(obj, raised);
            Assert.Same(obj, image.GetEqualTempObj(0));
            Assert.Null(image.GetEqualTempObj(1));

            foreach (EqualTempObj.EqualMode mode in new[] { EqualTempObj.EqualMode.Above, EqualTempObj.EqualMode.Less, EqualTempObj.EqualMode.Between })
            {
                image.UpataEqualTemp(0, true, temp1, temp2, Color.Cyan, mode);
                for (int i = 0; i < plain.Length; i++)
                {
                    int ad = image.AdList[i];
                    // The comparisons are strict: an AD of exactly 605 is outside Above but inside
                    // Less, since 605 < 705.
                    bool inside = mode == EqualTempObj.EqualMode.Above ? ad > 605 : mode == EqualTempObj.EqualMode.Less ? ad < 705 : ad > 605 && ad < 705;
                    Color pixel = image.IrImage.GetPixel(i % HirFile.Width, i / HirFile.Width);
                    // A pixel counts as marked only when it is exactly cyan (0, 255, 255).
                    Assert.Equal(inside, pixel.R == 0 && pixel.G == 255 && pixel.B == 255);
                }
            }
            // Switching the isotherm off must restore every pixel of the unmarked snapshot.
            image.UpataEqualTemp(0, false, temp1, temp2, Color.Cyan, EqualTempObj.EqualMode.Above);
            Assert.Equal(plain, Pixels(image.IrImage));
        }
    }
}
