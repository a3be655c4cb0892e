/*
 * Reads the container layout of an infrared file from its end backwards: a 32-byte header occupies
 * the last bytes, and directly before it lies a table of TypeNum 12-byte entries, each giving a
 * block's type, byte offset and length. OpenImage checks that layout, keeps the open file in
 * irFileInfo and the table start in nowdatanum, and marks the file as video when any entry has
 * type 100. The protected helpers all read through irFileInfo, so they need a successful OpenImage
 * first.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace IRMeterLibrary
{
    /// <summary>
    /// 红外文件读取基类
    /// </summary>
    public class Base_Irimage_data
    {
        #region 成员变量

        protected IrFileInfo irFileInfo;//打开的文件
        protected IR160struct.File_Header_t headdata;//文件头
        protected int nowdatanum;//当前读取位置
        protected string filename;//文件路径

        #endregion 成员变量

        #region 打开文件
        /// <summary>
        /// 打开文件，读取文件头，定位到类型表
        /// </summary>
        public bool OpenImage(string path)
        {
            // An earlier file is closed first, so reopening on the same instance leaves no stream
            // behind; irFileInfo stays null whenever opening fails.
            if (irFileInfo != null) irFileInfo.CloseFile();
            irFileInfo = null;
            if (!File.Exists(path)) return false;

            irFileInfo = new IrFileInfo(path);
            int headSize = Marshal.SizeOf(typeof(IR160struct.File_Header_t));
            int typeSize = Marshal.SizeOf(typeof(IR160struct.Type_Data_t));
            long tableStart = -1;
            if (irFileInfo.FileLength >= headSize)
            {
                headdata = (IR160struct.File_Header_t)BytesToStruct(typeof(IR160struct.File_Header_t), (int)(irFileInfo.FileLength - headSize));
                // Example: a 1000-byte file with TypeNum 3 gives 1000 - 32 - 3 * 12 = 932; the
                // long cast keeps a huge TypeNum from overflowing int.
                tableStart = irFileInfo.FileLength - headSize - (long)headdata.TypeNum * typeSize;
            }
            // tableStart stays -1 for a file shorter than the header, so this also rejects that
            // case, besides negative counts and tables that would start before byte 0.
            if (tableStart < 0 || headdata.TypeNum < 0)
            {
                Console.WriteLine("不是红外文件：" + path);
                irFileInfo.CloseFile();
                irFileInfo = null;
                return false;
            }

            nowdatanum = (int)tableStart;
            filename = path;
            irFileInfo.FileType = IrFileType.Image;
            for (int i = 0; i < headdata.TypeNum; i++)
            {
                IR160struct.Type_Data_t datatype = (IR160struct.Type_Data_t)BytesToStruct(typeof(IR160struct.Type_Data_t), nowdatanum + i * typeSize);
                // Only type 100 switches to Video; the loop reads every entry but keeps no other
                // data from it.
                if (datatype.type == 100) irFileInfo.FileType = IrFileType.Video;
            }
            return true;
        }
        #endregion 打开文件

        #region 数据读取
        /// <summary>
        /// 将文件中的字节转换为结构体
        /// </summary>
        protected object BytesToStruct(Type type, int index)
        {
            byte[] bytes = irFileInfo.file2byte(index, Marshal.SizeOf(type));
            GCHandle handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try
            {
                return Marshal.PtrToStructure(handle.AddrOfPinnedObject(), type);
            }
            finally
            {
                handle.Free();
            }
        }

        /// <summary>
        /// 字节转字符串，到第一个0为止
        /// </summary>
        protected string byte2str(byte[] bytes)
        {
            // Example: {65, 66, 0, 67} gives "AB"; with no zero byte the whole array is used, and
            // bytes above 127 decode as '?'.
            int length = Array.IndexOf(bytes, (byte)0);
            if (length < 0) length = bytes.Length;
            return Encoding.ASCII.GetString(bytes, 0, length);
        }

        /// <summary>
        /// 音频数据
        /// </summary>
        protected byte[] SoundFile(int pointer, int length)
        {
            return CustomData(pointer, length);
        }

        /// <summary>
        /// 数据块内容，超出文件返回null
        /// </summary>
        protected byte[] CustomData(int pointer, int length)
        {
            return irFileInfo.file2byte(pointer, length);
        }

        /// <summary>
        /// 可见光JPEG转换为位图
        /// </summary>
        protected Bitmap DealVisibleLightImage(int pointer, int length)
        {
            // The MemoryStream is left open because GDI+ needs the stream for the whole life of a
            // Bitmap built from it.
            return new Bitmap(new MemoryStream(CustomData(pointer, length)));
        }

        /// <summary>
        /// 读取两字节AD值
        /// </summary>
        protected ushort getShort(byte[] bytes, int index)
        {
            // BitConverter uses the machine's byte order; on little-endian hardware the bytes
            // {0x90, 0x01} give 400.
            return BitConverter.ToUInt16(bytes, index);
        }
        #endregion 数据读取
    }
}
