/*
 * Checks readings derived from AD values: spot and point temperatures, region statistics, the
 * histogram, measuring parameters, level and span set by temperature, and a correction table. Five
 * of the six tests run over both OldLibType settings through Open. Expected values come from
 * getSpotTemp on known ADs rather than fixed degrees, so they hold for either library's
 * conversion. Only the correction test checks an exact formula, and only for the old library.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Xunit;

namespace IRMeterLibrary.Tests
{
    /// <summary>
    /// 测温：新旧两个库（OldLibType）各跑一遍
    /// </summary>
    public class TemperatureTests
    {
        private static Irimage_data Open(bool oldLib, string path)
        {
            Irimage_data image = new Irimage_data { OldLibType = oldLib };
            Assert.True(image.OpenImage(path));
            return image;
        }

        [Theory, InlineData(false), InlineData(true)]
        public void SpotTemperatureFollowsTheFrame(bool oldLib)
        {
            Irimage_data image = Open(oldLib, HirFile.Image());
            int ad = image.PointToAD(2, 3);

            Assert.Equal(HirFile.Level + 10 * 26, ad);
            // A point reading is the spot reading of that pixel's AD.
            Assert.Equal(image.getSpotTemp(ad), image.getPointTemp(2, 3));
            Assert.True(image.getPointTemp(3, 3) > image.getPointTemp(2, 3));
            // The inverse holds only up to rounding, so one AD either way is allowed.
            Assert.InRange(image.TempToAD(image.getSpotTemp(ad)), ad - 1, ad + 1);
        }

        [Theory, InlineData(false), InlineData(true)]
        public void RegionGivesExtremesAverageAndTheirPoints(bool oldLib)
        {
            Irimage_data image = Open(oldLib, HirFile.Image());
            List<PointF> points = new List<PointF> { new PointF(1, 1), new PointF(5, 2), new PointF(3, 4) };

            // The asserts show the region spans AD 490 at (1, 1) to 750 at (3, 4); the same call
            // also refreshes the whole-frame extremes and the reading at (4, 3).
            IRObject.IrRectDataObj rect = image.getRectTemp(points, 0, 1, 0, 25, 0.5f, 25);

            Assert.Equal(image.getSpotTemp(750), rect.MaxTemp);
            Assert.Equal(image.getSpotTemp(490), rect.MinTemp);
            // The average is expected to equal the reading of the single AD 616.
            Assert.Equal(image.getSpotTemp(616), rect.AvgTemp);
            Assert.Equal(new PointF(3, 4), rect.MaxTempPoint);
            Assert.Equal(new PointF(1, 1), rect.MinTempPoint);
            Assert.Equal(image.getSpotTemp(HirFile.Level + HirFile.Span), image.RectMaxTemp);
            Assert.Equal(new Point(7, 5), image.RectMaxTempPoint);
            Assert.Equal(image.getSpotTemp(HirFile.Level), image.RectMinTemp);
            Assert.Equal(new Point(0, 0), image.RectMinTempPoint);
            Assert.Equal(image.getPointTemp(4, 3), image.RectMidTemp);
        }

        [Fact]
        public void HistogramCountsEveryPixel()
        {
            ushort[] frame = new ushort[HirFile.Width * HirFile.Height];
            for (int i = 0; i < frame.Length; i++)
                frame[i] = (ushort)(i < 3 ? 800 : 500);
            Irimage_data image = Open(false, HirFile.Write(HirFile.TempPath(".hir"), HirFile.Width, HirFile.Height, 0, HirFile.Area(HirFile.Header(), 1792, frame)));

            // Keys are readings formatted with F1, and values are pixel counts.
            Dictionary<string, int> list = image.AdTempList;

            Assert.Equal(2, list.Count);
            Assert.Equal(frame.Length, list.Values.Sum());
            // Despite the name, this is the size of the largest bin, the pixels at 500, not the
            // three pixels at the hottest reading.
            Assert.Equal(frame.Length - 3, image.MaxTempCount);
            Assert.Equal(3, list[image.getSpotTemp(800).ToString("F1")]);
        }

        [Theory, InlineData(false), InlineData(true)]
        public void ParametersChangeTheReadings(bool oldLib)
        {
            Irimage_data image = Open(oldLib, HirFile.Image());
            IR160struct._IR_Para_Setup para = image.IrParaSetupAll();
            float warm = image.getPointTemp(7, 5);

            // These are the defaults after opening the stock file.
            Assert.Equal(0.95f, para.Emiss);
            Assert.Equal(25f, para.Reflec);
            para.Emiss = 0.8f;
            image.SetIrParaSetupAll(para);
            Assert.True(image.getPointTemp(7, 5) > warm + 1);

            para.Emiss = 0.95f;
            para.Offset = 2;
            image.SetIrParaSetupAll(para);
            // The offset is added after conversion, giving exactly +2 to three decimals.
            Assert.Equal(warm + 2, image.getPointTemp(7, 5), 3);
            Assert.Equal(2f, image.IrParaSetupAll().Offset);
        }

        [Theory, InlineData(false), InlineData(true)]
        public void LevelSpanByTemperatureAndDefault(bool oldLib)
        {
            Irimage_data image = Open(oldLib, HirFile.Image());
            float eventMax = 0;
            image.IrLevelSpanEvent += (handle, name, maxTemp, minTemp) => eventMax = maxTemp;

            // Takes temperatures, lower first, and stores them as ADs, for example span =
            // TempToAD(80) - TempToAD(40).
            image.SetLevel_Span(40f, 80f);
            Assert.Equal(image.TempToAD(40f), image.UserLevel);
            Assert.Equal(image.TempToAD(80f) - image.TempToAD(40f), image.UserSpan);
            Assert.Equal(80f, image.LevelSpanMaxTemp);
            Assert.Equal(40f, image.LevelSpanMinTemp);
            // The event passes the new upper temperature as its maximum.
            Assert.Equal(80f, eventMax);

            // Passing 0, 0 clears the user setting; the range falls back to the frame's level to
            // level + span, and the event fires again.
            image.SetLevel_Span(0f, 0f);
            Assert.Equal(0, image.UserLevel);
            Assert.Equal(0, image.UserSpan);
            Assert.Equal(image.getSpotTemp(HirFile.Level + HirFile.Span), image.LevelSpanMaxTemp);
            Assert.Equal(image.getSpotTemp(HirFile.Level), image.LevelSpanMinTemp);
            Assert.Equal(image.LevelSpanMaxTemp, eventMax);
        }

        [Theory, InlineData(false), InlineData(true)]
        public void BodyMapCorrectsEveryReading(bool oldLib)
        {
            //修正表：20→30，100→70，即 修正 = 0.5 * 测量 + 20
            MemoryStream map = new MemoryStream();
            // Each float becomes four BitConverter bytes, 16 bytes in all.
            foreach (float value in new float[] { 20, 30, 100, 70 })
                map.Write(BitConverter.GetBytes(value), 0, 4);
            Irimage_data image = Open(oldLib, HirFile.Image(10, map.ToArray()));
            IR160struct._IR_Para_Setup p = image.IrParaSetupAll();
            int ad = image.PointToAD(7, 5);
            // With false as the last argument, the reading must differ from getSpotTemp, so it
            // serves as the uncorrected value.
            float raw = image.getSpotTemp_para(ad, p.Emiss, p.Dist, p.Offset, p.Env, p.Humid, p.Reflec, false);

            // Opening a file that carries the table turns correction on.
            Assert.True(image.EnableIrMapTemp);
            Assert.NotEqual(raw, image.getSpotTemp(ad));
            // The table's slope is positive, so the order of readings survives correction.
            Assert.True(image.getPointTemp(7, 5) > image.getPointTemp(0, 0));
            // Only the old library is held to the exact line; for example, a raw 60 must become
            // 0.5 * 60 + 20 = 50.
            if (oldLib) Assert.Equal(0.5f * raw + 20, image.getSpotTemp(ad), 3);
        }
    }
}
