/*
 * Writes test infrared files in the layout Base_Irimage_data reads: data blocks back to back, then
 * one 12-byte entry per block with type, offset and length, then a 32-byte header with a
 * zero-padded "IR160" flag, the entry count and the sizes. Image builds the usual case: a type-0
 * block holding Header in a 1792-byte area followed by one 8 x 6 frame, plus any extra blocks
 * given.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace IRMeterLibrary.Tests
{
    /// <summary>
    /// 按文件格式写测试用红外文件
    /// </summary>
    public static class HirFile
    {
        public const ushort Width = 8;
        public const ushort Height = 6;
        public const ushort Level = 400;
        public const ushort Span = 470;

        /// <summary>
        /// 标准帧：AD = 400 + 10 * 序号，左上最冷，右下最热
        /// </summary>
        public static ushort[] Frame(int add)
        {
            ushort[] ad = new ushort[Width * Height];
            for (int i = 0; i < ad.Length; i++)
                ad[i] = (ushort)(Level + add + 10 * i);
            return ad;
        }

        public static IR160struct.IR_Header_t Header()
        {
            IR160struct.IR_Header_t head = new IR160struct.IR_Header_t();
            head.FPGA_Level = Level;
            head.FPGA_Span = Span;
            head.Emiss = 0.95f;
            head.Dist = 1;
            head.Env = 25;
            head.Humid = 0.5f;
            head.Reflec = 25;
            return head;
        }

        /// <summary>
        /// 结构体写入固定大小的区域，后接各帧AD
        /// </summary>
        public static byte[] Area(object value, int size, params ushort[][] frames)
        {
            byte[] area = new byte[size];
            GCHandle pin = GCHandle.Alloc(area, GCHandleType.Pinned);
            // The struct goes at the start of a zero-filled area, so unused bytes up to size stay
            // zero; false is passed because the fresh buffer holds no old structure to free.
            Marshal.StructureToPtr(value, pin.AddrOfPinnedObject(), false);
            pin.Free();
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write(area);
            // BinaryWriter writes each ushort little-endian, two bytes per pixel, after the area.
            foreach (ushort[] frame in frames)
                foreach (ushort ad in frame)
                    writer.Write(ad);
            return stream.ToArray();
        }

        public static byte[] Jpeg(int width, int height)
        {
            MemoryStream stream = new MemoryStream();
            // A new Bitmap has all-zero pixels, so this is a plain black JPEG of the given size.
            new Bitmap(width, height).Save(stream, ImageFormat.Jpeg);
            return stream.ToArray();
        }

        public static string TempPath(string extension)
        {
            // A GUID in "N" format gives 32 hex digits without hyphens, so each call names a new
            // file in the temp folder; nothing here deletes it.
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + extension);
        }

        /// <summary>
        /// 写文件：块类型与数据交替给出，后接类型表和文件头
        /// </summary>
        public static string Write(string path, ushort width, ushort height, params object[] blocks)
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            List<int> table = new List<int>();
            // blocks must alternate a boxed int type and a byte[]; an odd count fails at blocks[i
            // + 1].
            for (int i = 0; i < blocks.Length; i += 2)
            {
                byte[] data = (byte[])blocks[i + 1];
                // The offset is the stream length before the write, which is where this block
                // starts.
                table.AddRange(new int[] { (int)blocks[i], (int)stream.Length, data.Length });
                writer.Write(data);
            }
            foreach (int value in table)
                writer.Write(value);
            writer.Write(Encoding.ASCII.GetBytes("IR160".PadRight(16, '\0')));
            writer.Write(table.Count / 3);
            // IR and image sizes both take width and height, and the JPEG sizes are 0, making the
            // header 16 + 4 + 6 * 2 = 32 bytes.
            foreach (ushort size in new ushort[] { width, height, width, height, 0, 0 })
                writer.Write(size);
            File.WriteAllBytes(path, stream.ToArray());
            return path;
        }

        /// <summary>
        /// 带IR头和标准帧的图像文件
        /// </summary>
        public static string Image(params object[] moreBlocks)
        {
            List<object> blocks = new List<object> { 0, Area(Header(), 1792, Frame(0)) };
            blocks.AddRange(moreBlocks);
            return Write(TempPath(".hir"), Width, Height, blocks.ToArray());
        }
    }
}
