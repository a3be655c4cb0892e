/*
 * Speeds up bulk pixel writes: LockBits copies the whole bitmap as 32-bit ARGB into an int array,
 * SetPixel changes only that array, and UnlockBits copies the array back and releases the lock.
 * Calls must follow that order, and changes reach the Bitmap only at UnlockBits.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace IRMeterLibrary
{
    /// <summary>
    /// 快速读写位图像素
    /// </summary>
    public class LockBitmap
    {
        private Bitmap source;
        private BitmapData bitmapData;
        private int[] pixels;

        public LockBitmap(Bitmap source)
        {
            this.source = source;
        }

        /// <summary>
        /// 锁定位图，复制像素
        /// </summary>
        public void LockBits()
        {
            Rectangle rect = new Rectangle(0, 0, source.Width, source.Height);
            bitmapData = source.LockBits(rect, ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
            pixels = new int[source.Width * source.Height];
            // One int per pixel with no row padding works because 32bpp rows are already a
            // multiple of four bytes, so the stride equals Width * 4.
            Marshal.Copy(bitmapData.Scan0, pixels, 0, pixels.Length);
        }

        /// <summary>
        /// 设置像素颜色
        /// </summary>
        public void SetPixel(int x, int y, Color color)
        {
            // Row-major index: with width 8, (3, 2) gives 2 * 8 + 3 = 19.
            pixels[y * source.Width + x] = color.ToArgb();
        }

        /// <summary>
        /// 写回像素，解锁位图
        /// </summary>
        public void UnlockBits()
        {
            Marshal.Copy(pixels, 0, bitmapData.Scan0, pixels.Length);
            source.UnlockBits(bitmapData);
        }
    }
}
