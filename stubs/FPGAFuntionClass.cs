// 替代件：相机厂商测温库（旧库 FPGAFuntionClass、新库 FPGAFuntionClass966）的替代实现。
// Stand-in for the camera maker's temperature library, which can't be had: only the members that
// Irimage_data calls, written from its callers. It reads the file itself and computes temperatures
// with a plain radiometric model, so results follow the file and the parameters, not the real camera.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace IRMeterLibrary
{
    /// <summary>
    /// 旧测温库替代件，句柄表新旧库共用
    /// </summary>
    public static class FPGAFuntionClass
    {
        #region 句柄表
        /// <summary>
        /// 打开的文件
        /// </summary>
        internal class FileHandle
        {
            public byte[] data;//文件内容
            public List<IR160struct.Type_Data_t> blocks = new List<IR160struct.Type_Data_t>();//类型表
            public IR160struct._IR_Para_Setup para;//测温参数
            public float[] irMap;//体温修正表：测量值、修正值成对，升序
        }

        private static Dictionary<uint, FileHandle> handles = new Dictionary<uint, FileHandle>();
        private static uint nextHandle = 1;

        /// <summary>
        /// 句柄对应的文件，未知句柄返回null
        /// </summary>
        internal static FileHandle GetFile(uint handle)
        {
            lock (handles)
            {
                FileHandle file;
                handles.TryGetValue(handle, out file);
                return file;
            }
        }
        #endregion 句柄表

        #region 打开关闭
        /// <summary>
        /// 打开文件，读取IR头中的测温参数，失败返回0
        /// </summary>
        public static uint FPGA_open(string path)
        {
            if (!File.Exists(path)) return 0;
            FileHandle file = new FileHandle();
            file.data = File.ReadAllBytes(path);
            int headSize = Marshal.SizeOf(typeof(IR160struct.File_Header_t));
            int typeSize = Marshal.SizeOf(typeof(IR160struct.Type_Data_t));
            if (file.data.Length < headSize) return 0;
            int typeNum = BitConverter.ToInt32(file.data, file.data.Length - headSize + 16);
            long table = file.data.Length - headSize - (long)typeNum * typeSize;
            if (typeNum < 0 || table < 0) return 0;

            bool hasIrHeader = false;
            for (int i = 0; i < typeNum; i++)
            {
                IR160struct.Type_Data_t block = (IR160struct.Type_Data_t)ReadStruct(file.data, (int)table + i * typeSize, typeof(IR160struct.Type_Data_t));
                file.blocks.Add(block);
                if (block.type == 0)
                {
                    //IR头第8字节起与测温参数同布局
                    file.para = (IR160struct._IR_Para_Setup)ReadStruct(file.data, block.pointer + 8, typeof(IR160struct._IR_Para_Setup));
                    hasIrHeader = true;
                }
            }
            if (!hasIrHeader) return 0;

            lock (handles)
            {
                uint handle = nextHandle++;
                handles.Add(handle, file);
                return handle;
            }
        }

        /// <summary>
        /// 关闭句柄，成功返回1
        /// </summary>
        public static int FPGA_close(uint handle)
        {
            lock (handles)
            {
                return handles.Remove(handle) ? 1 : 0;
            }
        }
        #endregion 打开关闭

        #region 测温参数
        public static IR160struct._IR_Para_Setup getIRParaSetup(uint handle)
        {
            FileHandle file = GetFile(handle);
            return file == null ? default(IR160struct._IR_Para_Setup) : file.para;
        }

        public static void setIRParaSetup(uint handle, IR160struct._IR_Para_Setup para)
        {
            FileHandle file = GetFile(handle);
            if (file != null) file.para = para;
        }
        #endregion 测温参数

        #region 温度计算
        //辐射量 W(T) = (T + 273.15)^4，AD = G * W，G 使 -20..800 ℃ 落在 0..65535 内
        private static readonly double gain = 65535.0 / Radiance(800);
        //大气衰减系数（每米）
        private const double attenuation = 0.01;

        private static double Radiance(double temp)
        {
            double kelvin = temp + 273.15;
            return kelvin * kelvin * kelvin * kelvin;
        }

        /// <summary>
        /// 大气透过率
        /// </summary>
        private static double Transmit(float dist, float humid)
        {
            return Math.Exp(-attenuation * dist * (1 + humid));
        }

        /// <summary>
        /// AD值转温度：W总 = e t W(目标) + (1 - e) t W(反射) + (1 - t) W(环境)，再加修正值
        /// </summary>
        internal static float AdToTemp(int ad, float emiss, float dist, float offset, float env, float humid, float reflec)
        {
            double t = Transmit(dist, humid);
            double w = (ad / gain - (1 - emiss) * t * Radiance(reflec) - (1 - t) * Radiance(env)) / (emiss * t);
            return (float)(Math.Pow(Math.Max(w, 0), 0.25) - 273.15 + offset);
        }

        /// <summary>
        /// 按句柄参数求温度对应的AD值，未知句柄返回0
        /// </summary>
        public static int getAD(uint handle, float temp)
        {
            FileHandle file = GetFile(handle);
            if (file == null) return 0;
            IR160struct._IR_Para_Setup p = file.para;
            double t = Transmit(p.Dist, p.Humid);
            double w = p.Emiss * t * Radiance(temp - p.Offset) + (1 - p.Emiss) * t * Radiance(p.Reflec) + (1 - t) * Radiance(p.Env);
            return (int)Math.Round(w * gain);
        }

        /// <summary>
        /// 按给定参数求AD值对应的温度
        /// </summary>
        public static float getSpotTemp_para(uint handle, int ad, float emiss, float dist, float offset, float env, float humid, float reflec)
        {
            return AdToTemp(ad, emiss, dist, offset, env, humid, reflec);
        }
        #endregion 温度计算

        #region 体温修正
        /// <summary>
        /// 设置体温修正表，未知句柄或不足一对返回false
        /// </summary>
        public static bool setImageMap(uint handle, byte[] bytes, int len)
        {
            FileHandle file = GetFile(handle);
            if (file == null || len < 8) return false;
            float[] map = new float[len / 8 * 2];
            for (int i = 0; i < map.Length; i++)
                map[i] = BitConverter.ToSingle(bytes, i * 4);
            file.irMap = map;
            return true;
        }

        /// <summary>
        /// 按修正表线性插值，表外按两端的线段外推
        /// </summary>
        public static float getIrMapTemp(uint handle, float temp)
        {
            FileHandle file = GetFile(handle);
            if (file == null || file.irMap == null) return temp;
            float[] map = file.irMap;
            if (map.Length == 2) return temp + map[1] - map[0];
            int i = 0;
            while (i + 4 < map.Length && temp > map[i + 2]) i += 2;
            return map[i + 1] + (temp - map[i]) * (map[i + 3] - map[i + 1]) / (map[i + 2] - map[i]);
        }

        public static void CloseIrMap(uint handle)
        {
            FileHandle file = GetFile(handle);
            if (file != null) file.irMap = null;
        }
        #endregion 体温修正

        #region 另存
        /// <summary>
        /// 另存：JPEG、原文件除自定义数据外的各数据块、新的自定义数据、类型表和文件头，IR头参数换为句柄参数；成功返回1
        /// </summary>
        public static int saveas(uint handle, string file, byte[] jpeg, int jpegLen, byte[] user, int userLen)
        {
            FileHandle source = GetFile(handle);
            if (source == null) return 0;
            try
            {
                MemoryStream stream = new MemoryStream();
                BinaryWriter writer = new BinaryWriter(stream);
                writer.Write(jpeg, 0, jpegLen);
                List<IR160struct.Type_Data_t> table = new List<IR160struct.Type_Data_t>();
                foreach (IR160struct.Type_Data_t block in source.blocks)
                {
                    if (block.type == 6) continue;
                    byte[] data = new byte[block.length];
                    Array.Copy(source.data, block.pointer, data, 0, block.length);
                    if (block.type == 0) WriteStruct(data, 8, source.para);
                    table.Add(NewBlock(block.type, (int)stream.Length, data.Length));
                    writer.Write(data);
                }
                if (userLen > 0)
                {
                    table.Add(NewBlock(6, (int)stream.Length, userLen));
                    writer.Write(user, 0, userLen);
                }
                foreach (IR160struct.Type_Data_t block in table)
                {
                    writer.Write(block.type);
                    writer.Write(block.pointer);
                    writer.Write(block.length);
                }
                int head = source.data.Length - Marshal.SizeOf(typeof(IR160struct.File_Header_t));
                writer.Write(source.data, head, 16);
                writer.Write(table.Count);
                writer.Write(source.data, head + 20, 12);
                File.WriteAllBytes(file, stream.ToArray());
                return 1;
            }
            catch (Exception ex)
            {
                Console.WriteLine("另存失败：" + ex.Message);
                return 0;
            }
        }

        private static IR160struct.Type_Data_t NewBlock(int type, int pointer, int length)
        {
            IR160struct.Type_Data_t block = new IR160struct.Type_Data_t();
            block.type = type;
            block.pointer = pointer;
            block.length = length;
            return block;
        }
        #endregion 另存

        #region 结构转换
        private static object ReadStruct(byte[] data, int index, Type type)
        {
            GCHandle pin = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                return Marshal.PtrToStructure(Marshal.UnsafeAddrOfPinnedArrayElement(data, index), type);
            }
            finally
            {
                pin.Free();
            }
        }

        private static void WriteStruct(byte[] data, int index, object value)
        {
            GCHandle pin = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                Marshal.StructureToPtr(value, Marshal.UnsafeAddrOfPinnedArrayElement(data, index), false);
            }
            finally
            {
                pin.Free();
            }
        }
        #endregion 结构转换
    }

    /// <summary>
    /// 新测温库替代件，与旧库共用句柄表
    /// </summary>
    public static class FPGAFuntionClass966
    {
        public static uint FPGA_open(string path)
        {
            return FPGAFuntionClass.FPGA_open(path);
        }

        public static int FPGA_close(uint handle)
        {
            return FPGAFuntionClass.FPGA_close(handle);
        }

        public static IR160struct._IR_Para_Setup getIRParaSetup(uint handle)
        {
            return FPGAFuntionClass.getIRParaSetup(handle);
        }

        public static void setIRParaSetup(uint handle, IR160struct._IR_Para_Setup para)
        {
            FPGAFuntionClass.setIRParaSetup(handle, para);
        }

        public static int getAD(uint handle, float temp)
        {
            return FPGAFuntionClass.getAD(handle, temp);
        }

        public static int saveas(uint handle, string file, byte[] jpeg, int jpegLen, byte[] user, int userLen)
        {
            return FPGAFuntionClass.saveas(handle, file, jpeg, jpegLen, user, userLen);
        }

        /// <summary>
        /// 按给定参数求温度，另加句柄自身的修正值（调用方传入0）；未知句柄返回0
        /// </summary>
        public static float CalculateGetSpotTemp(uint handle, int ad, float emiss, float dist, float offset, float env, float humid, float reflec)
        {
            FPGAFuntionClass.FileHandle file = FPGAFuntionClass.GetFile(handle);
            if (file == null) return 0;
            return FPGAFuntionClass.AdToTemp(ad, emiss, dist, offset + file.para.Offset, env, humid, reflec);
        }

        /// <summary>
        /// 体表温度转体内温度，线性模型：体内 = 36.5 + 0.5 * (体表 - 34)
        /// </summary>
        public static float bodyinner_temperature_encode(float temp)
        {
            return 36.5f + 0.5f * (temp - 34f);
        }
    }
}
