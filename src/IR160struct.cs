/*
 * Binary layouts of the file's parts, all with Pack = 1, so each struct's size is the plain sum of
 * its fields: File_Header_t is 32 bytes, Type_Data_t 12, IR_Header_t 32, Image_Para_T 32,
 * IR_Video_Header 40 and _IR_Para_Setup 32. From byte 8 onward, IR_Header_t holds the same six
 * floats in the same order as the start of _IR_Para_Setup.
 */
using System.Runtime.InteropServices;

namespace IRMeterLibrary
{
    /// <summary>
    /// 红外文件结构定义
    /// </summary>
    public class IR160struct
    {
        /// <summary>
        /// 文件头，位于文件最后32字节
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct File_Header_t
        {
            /// <summary>
            /// ByValArray with SizeConst 16 makes the flag an inline 16-byte field, so TypeNum sits
            /// at offset 16 and marshalling always reads exactly 16 bytes.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public byte[] Flag;
            /// <summary>
            /// Signed, so a corrupt header can give a negative count; Base_Irimage_data.OpenImage
            /// rejects that.
            /// </summary>
            public int TypeNum;
            public ushort IR_Width;
            public ushort IR_Height;
            public ushort Image_Width;
            public ushort Image_Height;
            public ushort SaveAs_JPEG_Width;
            public ushort SaveAs_JPEG_Height;
        }

        /// <summary>
        /// 数据块类型表
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct Type_Data_t
        {
            public int type;
            /// <summary>
            /// pointer and length are a byte offset and a length in the file; as int they cannot
            /// address beyond 2 GiB.
            /// </summary>
            public int pointer;
            public int length;
        }

        /// <summary>
        /// 红外图像头
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct IR_Header_t
        {
            public byte templibtype;
            public byte thermal_type;
            public byte Temp_Range;
            public byte Color;
            public ushort FPGA_Level;
            public ushort FPGA_Span;
            public float Emiss;
            public float Dist;
            public float Offset;
            public float Env;
            public float Humid;
            public float Reflec;
        }

        /// <summary>
        /// 图像参数
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct Image_Para_T
        {
            public IR_Header_t IR_Header;
        }

        /// <summary>
        /// 视频头
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct IR_Video_Header
        {
            public int Fps;
            public int VideoLength;
            public Image_Para_T image_Para_T;
        }

        /// <summary>
        /// 测温参数
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct _IR_Para_Setup
        {
            public float Emiss;
            public float Dist;
            public float Offset;
            public float Env;
            public float Humid;
            public float Reflec;
            public float reversed_1;
            public float reversed_2;
        }
    }
}
