/*
 * Covers saving, video playback and closing of an open image. Saving is checked by reopening the
 * written .hir and reading its frame, user bytes and parameters back. Video writes a multi-frame
 * file whose first pixel rises by 5 per frame, so each IrBimapUpdata call can be told apart by
 * PointToAD(0, 0). Playback starts on its own after OpenImage returns, so tests subscribe first
 * and then wait, at most ten seconds, on a ManualResetEvent that the stop event sets.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using Xunit;

namespace IRMeterLibrary.Tests
{
    public class SaveVideoCloseTests
    {
        [Theory, InlineData(false), InlineData(true)]
        public void SaveAsWritesHirAndJpgThatOpenAgain(bool oldLib)
        {
            Irimage_data image = new Irimage_data { OldLibType = oldLib };
            Assert.True(image.OpenImage(HirFile.Image(6, new byte[] { 7 })));
            IR160struct._IR_Para_Setup para = image.IrParaSetupAll();
            // Non-default values show whether SaveAs stores the current parameters.
            para.Emiss = 0.7f;
            para.Offset = 1.5f;
            image.SetIrParaSetupAll(para);
            string path = HirFile.TempPath(".hir");
            byte[] user = { 1, 2, 3 };

            // SaveAs returns 1 on success and also writes a JPEG beside the .hir, under the same
            // name with a .jpg extension.
            Assert.Equal(1, image.SaveAs(path, null, user, 0));
            using (Image picture = Image.FromFile(Path.ChangeExtension(path, ".jpg")))
                Assert.Equal(ImageFormat.Jpeg.Guid, picture.RawFormat.Guid);
            Irimage_data saved = new Irimage_data { OldLibType = oldLib };
            Assert.True(saved.OpenImage(path));
            // The reopened frame must equal frame 0 of the source exactly.
            Assert.Equal(HirFile.Frame(0), saved.AdList.ToArray());
            Assert.Equal(user, saved.UserBytes);
            Assert.Equal(0.7f, saved.IrParaSetupAll().Emiss);
            Assert.Equal(1.5f, saved.IrParaSetupAll().Offset);
        }

        private static string Video(int frames, int fps, ushort width, ushort height)
        {
            IR160struct.IR_Video_Header head = new IR160struct.IR_Video_Header();
            head.Fps = fps;
            head.VideoLength = frames;
            head.image_Para_T.IR_Header = HirFile.Header();
            // Pixel j of frame i is level + 5 * i + j % span, so for example frame 3 starts at
            // level + 15.
            ushort[][] data = new ushort[frames][];
            for (int i = 0; i < frames; i++)
            {
                data[i] = new ushort[width * height];
                for (int j = 0; j < data[i].Length; j++)
                    data[i][j] = (ushort)(HirFile.Level + 5 * i + j % HirFile.Span);
            }
            return HirFile.Write(HirFile.TempPath(".hir"), width, height, 100, HirFile.Area(head, 2048, data));
        }

        [Fact]
        public void VideoPlaysEveryFrameThenStops()
        {
            Irimage_data image = new Irimage_data();
            ManualResetEvent stopped = new ManualResetEvent(false);
            bool started = false;
            List<int> shown = new List<int>();
            List<int> seconds = new List<int>();
            image.IrVideoStartEnvnt += name => started = true;
            image.IrBimapUpdata += (handle, name, bmp) => shown.Add(image.PointToAD(0, 0));
            image.IrVideoProgressUpdata += (name, time, count) => seconds.Add(time);
            image.IrVideoStopEnvnt += name => stopped.Set();

            Assert.True(image.OpenImage(Video(5, 5, HirFile.Width, HirFile.Height)));
            Assert.True(stopped.WaitOne(10000));
            Assert.True(started);
            // Frames 0 to 4 must appear in play order, with none skipped or repeated: level + 0,
            // 5, 10, 15, 20.
            Assert.Equal(new List<int> { 400, 405, 410, 415, 420 }, shown);
            // Five frames at 5 fps last one second, so progress is reported once, with 1.
            Assert.Equal(new List<int> { 1 }, seconds);
        }

        [Fact]
        public void LevelSpanIsothermsAndCloseFromAnotherThreadWhilePlaying()
        {
            string path = Video(40, 100, 160, 120);
            for (int tries = 0; tries < 20; tries++)
            {
                Irimage_data image = new Irimage_data();
                ManualResetEvent stopped = new ManualResetEvent(false);
                image.IrVideoStopEnvnt += name => stopped.Set();

                Assert.True(image.OpenImage(path));
                // Each try makes 10 + 3 * tries calls, from 10 on the first try to 67 on the last,
                // and adds an isotherm whenever span is a multiple of 10, so CloseImage meets
                // playback at a different point each time.
                for (int span = 100; span < 110 + 3 * tries; span++)
                {
                    image.SetLevel_Span(HirFile.Level, span);
                    if (span % 10 == 0) image.AddEqualTemp(new EqualTempObj());
                }
                image.CloseImage();
                // Closing from the test thread must still end playback and raise the stop event.
                Assert.True(stopped.WaitOne(10000));
            }
        }

        [Fact]
        public void CloseImageStopsPlayback()
        {
            Irimage_data image = new Irimage_data();
            ManualResetEvent stopped = new ManualResetEvent(false);
            int shown = 0;
            image.IrBimapUpdata += (handle, name, bmp) => shown++;
            // CloseImage is called from inside playback's own progress callback.
            image.IrVideoProgressUpdata += (name, time, count) => image.CloseImage();
            image.IrVideoStopEnvnt += name => stopped.Set();

            Assert.True(image.OpenImage(Video(15, 5, HirFile.Width, HirFile.Height)));
            Assert.True(stopped.WaitOne(10000));
            // At 5 fps the first progress report follows five frames, so a count of exactly 5
            // means no later frame of the 15 was shown.
            Assert.Equal(5, shown);
        }

        [Fact]
        public void CloseImageReleasesTheFileAndClearsTheData()
        {
            string path = HirFile.Image(1, new byte[] { 1 }, 4, HirFile.Jpeg(16, 12), 6, new byte[] { 2 });
            Irimage_data image = new Irimage_data();
            Assert.True(image.OpenImage(path));

            // The first close returns 1 and drops the bitmaps, the AD values, the audio file and
            // the user bytes.
            Assert.Equal(1, image.CloseImage());
            Assert.Null(image.IrImage);
            Assert.Null(image.VisibleImage);
            Assert.Empty(image.AdList);
            Assert.Null(image.AudioFile);
            Assert.Null(image.UserBytes);
            // Opening with FileShare.None fails while any handle to the file stays open, so this
            // shows the file was released.
            File.Open(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Close();
            // With nothing open, a second close returns 0.
            Assert.Equal(0, image.CloseImage());
        }
    }
}
