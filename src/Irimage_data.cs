/*
 * Loads a thermal image or video file and renders its two-byte-per-pixel AD (raw sensor) values
 * into a palette-coloured bitmap, with isotherm overlays and a colour-index histogram. OpenImage
 * reads the header records that follow the base-class open. From those records it takes the IR
 * header, audio, operator text, visible-light image and custom bytes, and it chooses one of two
 * native libraries, which every later AD-to-temperature call switches on. The level/span, palette
 * and isotherm setters all end in RefreshBitmap, which takes refreshLock and draws from irAdBytes.
 * Video files play on a separate thread that swaps frames into irAdBytes under that same lock.
 * OpenImage must run before the other members, because the header data, fileHandle and IR_head
 * drive them all.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Threading;

namespace IRMeterLibrary
{
    /// <summary>
    /// Holds the state of one open file at a time. OpenImage and CloseImage reset most fields,
    /// while rendering lazily fills adList, listADN and the extreme-AD trackers from the current
    /// byte buffer.
    /// </summary>
    public class Irimage_data : Base_Irimage_data
    {
        #region 事件回调

        /// <summary>
        /// 代理位图更新
        /// </summary>
        /// <param name="bmp"></param>
        public delegate void IrImageUpdataEventHandler(uint fileHandle, string fileName, Bitmap bmp);

        /// <summary>
        /// 等温线更新回调
        /// </summary>
        /// <param name="eobj"></param>
        public delegate void IrEqualTempUpdataEventHandler(uint fileHandle, string fileName, EqualTempObj eobj);

        /// <summary>
        /// 颜色板更新回调
        /// </summary>
        /// <param name="colorIndex"></param>
        public delegate void IrColorUpdataEventHandler(uint fileHandle, string fileName, int colorIndex, int[,] colorArr);
        /// <summary>
        /// 打开视频回调
        /// </summary>
        /// <param name="fileName"></param>
        public delegate void IrVideoStartEventHandler(string fileName);

        /// <summary>
        /// As raised in readVideo, time is the whole seconds played so far (frame counter divided
        /// by fps) and count is the total length in seconds (VideoLength divided by fps).
        /// </summary>
        public delegate void IrVideoInfoUpdataEventHandler(string fileName, int time, int count);
        /// <summary>
        /// 关闭视频回调
        /// </summary>
        /// <param name="fileName"></param>
        public delegate void IrVideoStopEventHandler(string fileName);
        /// <summary>
        /// 热图打开事件回调
        /// </summary>
        /// <param name="fileHandle"></param>
        /// <param name="fileName"></param>
        public delegate void IrOpenEventHandler(uint fileHandle, string fileName);

        /// <summary>
        /// Level Span 设置结果回调函数
        /// </summary>
        /// <param name="fileHandle"></param>
        /// <param name="fileName"></param>
        /// <param name="maxTemp">最大值</param>
        /// <param name="minTemp">最小值</param>
        public delegate void IrLevelSpanEventHandler(uint fileHandle, string fileName, float maxTemp, float minTemp);

        #endregion 事件回调
        #region 事件定义
        /// <summary>
        /// Raised at the end of every render with the same reused irImage instance, or with null
        /// when there are no AD bytes. During playback it fires on the video thread.
        /// </summary>
        public event IrImageUpdataEventHandler IrBimapUpdata;
        /// <summary>
        /// Raised from the video thread once every fps frames, which is roughly once per second of
        /// playback.
        /// </summary>
        public event IrVideoInfoUpdataEventHandler IrVideoProgressUpdata;
        /// <summary>
        /// Raised when the playback loop ends, including when fps is zero and no frame was shown.
        /// </summary>
        public event IrVideoStopEventHandler IrVideoStopEnvnt;
        /// <summary>
        /// Raised on the video thread just before the first frame is read, and only when fps is
        /// positive.
        /// </summary>
        public event IrVideoStartEventHandler IrVideoStartEnvnt;
        /// <summary>
        /// Raised only when a palette change happens on a still image; video frames pick up the new
        /// palette without this event.
        /// </summary>
        public event IrColorUpdataEventHandler IrColorUpdata;
        /// <summary>
        /// Raised by UpataEqualTemp for each isotherm whose isUpdata flag is set, before the
        /// re-render.
        /// </summary>
        public event IrEqualTempUpdataEventHandler IrEqualTempUpdata;
        /// <summary>
        /// Raised once per successful OpenImage, after the records are parsed and the first
        /// still-image render has happened.
        /// </summary>
        public event IrOpenEventHandler IrOpenEvent;
        /// <summary>
        /// Reports the temperature bounds now in effect, from both the explicit and the default
        /// level/span paths.
        /// </summary>
        public event IrLevelSpanEventHandler IrLevelSpanEvent;
        #endregion
        #region  颜色统计
        /// <summary>
        /// OpenImage sets this to -1 so that assigning the header colour afterwards always counts
        /// as a change and loads a palette.
        /// </summary>
        private int colortype = 0;
        /// <summary>
        /// One counter per palette index 0..255, cleared and refilled on every render.
        /// </summary>
        private int[] colorStatistics = new int[256];

        /// <summary>
        /// 最高计数
        /// </summary>
        private int colorStatisticsMaxNumber = -1;
        #endregion

        #region 成员变量及属性

        /// <summary>
        /// A value of 0 means no native handle, and the library calls below are skipped when it is
        /// 0.
        /// </summary>
        private uint fileHandle;//图像的操作句柄
        private byte[] audioFile;//音频文件
        private string userstr;//用户文件
        private Bitmap visibleImage;//可见光图像
        private Bitmap irImage;//红外图像
        private byte[] userByres;
        /// <summary>
        /// Byte offset in the file where the still image's AD block or the first video frame
        /// begins.
        /// </summary>
        private int irStartIndex = 0;
        private IR160struct.IR_Header_t IR_head;
        private IR160struct.IR_Video_Header iVideoHeader;
        /// <summary>
        /// Parsed AD values in row-major order. They are filled on the first render after the
        /// buffer changes and reused afterwards; clearing the list forces a re-parse from
        /// irAdBytes.
        /// </summary>
        private List<ushort> adList = new List<ushort>();//图像数据列表
        /// <summary>
        /// userLevel and userSpan are used by RefreshBitmap only when both are nonzero; otherwise
        /// the header's FPGA level and span apply.
        /// </summary>
        private int userLevel;
        private int userSpan;
        /// <summary>
        /// The upper bound of the measurement range, taken from the header's Temp_Range code; codes
        /// that are not handled leave the previous value.
        /// </summary>
        private int maxRange;
        private int minRange;
        /// <summary>
        /// The palette as [index, channel] with channels 0..2 as R, G, B. The render clamps the
        /// index to 0..255.
        /// </summary>
        private int[,] selectcolortpye;
        private IRObject.IrRectDataObj tempobj;
        /// <summary>
        /// -99999 is a sentinel meaning the value must be recomputed on the next read of
        /// RectMaxTemp or RectMinTemp.
        /// </summary>
        private float rectMaxtemp;
        private float rectMintemp;
        private float rectMidtemp;
        private Point rectMaxtempPoint;
        private Point rectMintempPoint;
        private Point rectMidtempPoint;
        /// <summary>
        /// Running AD extremes over every pixel parsed into adList. They are reset only by
        /// OpenImage (to 0 and 999999), so during video they span all frames parsed so far.
        /// </summary>
        private int rectMaxAD;
        private int rectMinAD;
        private float levelSpanMaxTemp;
        private float levelSpanMinTemp;
        private List<EqualTempObj> equalList = new List<EqualTempObj>();
        /// <summary>
        /// Histogram from AD value to pixel count. It is built only when empty, that is, on the
        /// first render after open or close.
        /// </summary>
        private Dictionary<int, int> listADN = new Dictionary<int, int>();
        /// <summary>
        /// Cache from a one-decimal temperature string to pixel count, filled lazily by AdTempList.
        /// </summary>
        private Dictionary<string, int> adTempList = new Dictionary<string, int>();
        private int maxTempcount;
        private IR160struct._IR_Para_Setup irParaSetup;
        private ImageFormat saveImageFormat = ImageFormat.Jpeg;
        private byte[] multimeter;
        /// <summary>
        /// Turned on when a type 10 record is accepted by the library; while set, every default
        /// temperature conversion goes through the map correction.
        /// </summary>
        private bool enableIrMapTemp;
        /// <summary>
        /// Wraps irImage for fast pixel writes. It is created together with irImage and must be
        /// recreated whenever irImage is replaced.
        /// </summary>
        private LockBitmap lockBitmap;
        /// <summary>
        /// Raw AD bytes, two per pixel, for the current still image or video frame.
        /// </summary>
        private byte[] irAdBytes;
        /// <summary>
        /// Serialises buffer swaps, adList clearing, the whole render and CloseImage, so the video
        /// thread and the caller never interleave.
        /// </summary>
        private object refreshLock = new object();//刷新图像与帧数据的锁

        /// <summary>
        /// IR160文件头对象
        /// </summary>
        public IR160struct.IR_Header_t IRHeader
        {
            get
            {
                return IR_head;
            }
        }

        /// <summary>
        /// 可见光图象
        /// </summary>
        public System.Drawing.Bitmap VisibleImage
        {
            get
            {
                return visibleImage;
            }
        }

        /// <summary>
        /// 红外图象
        /// </summary>
        public System.Drawing.Bitmap IrImage
        {
            get
            {
                return irImage;
            }
        }

        /// <summary>
        /// 图像数据列表
        /// </summary>
        public List<ushort> AdList
        {
            get
            {
                return adList;
            }
        }

        /// <summary>
        /// 温度分布字典
        /// </summary>
        public Dictionary<string, int> AdTempList
        {
            get
            {
                // Builds the cache only while it is empty. AD counts are first merged by exact
                // float temperature, then by the one-decimal string. For example, AD values
                // converting to 25.03 (3 pixels) and 25.04 (2 pixels) both land under "25.0" with
                // count 5. If listADN has not been built by a render yet, the result stays empty
                // and the build is retried on the next read.
                if (adTempList.Count == 0)
                {
                    maxTempcount = 0;
                    Dictionary<float, int> tempList = new Dictionary<float, int>();
                    foreach (KeyValuePair<int, int> adn in listADN)
                    {
                        float temp = getSpotTemp(adn.Key);
                        if (!tempList.ContainsKey(temp))
                            tempList.Add(temp, adn.Value);
                        else
                            tempList[temp] = tempList[temp] + adn.Value;

                    }
                    foreach (KeyValuePair<float, int> tmep in tempList)
                    {
                        var key = tmep.Key;
                        // ToString("F1") uses the current culture, so the decimal separator in the
                        // keys depends on it.
                        string keys = key.ToString("F1");
                        if (!adTempList.ContainsKey(keys))
                        {
                            adTempList.Add(keys, tmep.Value);
                        }
                        else
                        {
                            adTempList[keys] += tmep.Value;
                        }

                        // maxTempcount tracks the tallest bucket so that callers can scale a
                        // distribution chart.
                        if (adTempList[keys] > maxTempcount) maxTempcount = adTempList[keys];
                    }
                }

                return adTempList;
            }
        }

        /// <summary>
        /// Holds a meaningful value only after AdTempList has been read at least once since the
        /// cache was last cleared.
        /// </summary>
        public int MaxTempCount
        {
            get
            {
                return maxTempcount;
            }
        }

        /// <summary>
        /// 红外图像的音频文件
        /// </summary>
        public byte[] AudioFile
        {
            get
            {
                return this.audioFile;
            }
        }

        /// <summary>
        /// 自定义数据
        /// </summary>
        public byte[] UserBytes
        {
            get
            {
                return this.userByres;
            }
        }

        /// <summary>
        /// 文件句柄 用于读取文件以及设置参数 
        /// </summary>
        public uint FileHandle
        {
            get
            {
                return fileHandle;
            }
        }

        /// <summary>
        /// 最小范围
        /// </summary>
        public int MinRange
        {
            get
            {
                return minRange;
            }
        }
        /// <summary>
        /// 最大范围
        /// </summary>
        public int MaxRange
        {
            get
            {
                return maxRange;
            }
        }

        /// <summary>
        /// 设置结果区间值
        /// </summary>
        public int UserSpan
        {
            get
            {
                return userSpan;
            }
        }

        /// <summary>
        ///  设置结果level值
        /// </summary>
        public int UserLevel
        {
            get
            {
                return userLevel;
            }
        }

        /// <summary>
        /// 采集人数据
        /// </summary>
        public string getUserStr
        {
            get
            {
                return this.userstr;
            }
        }

        #endregion 成员变量及属性



        #region 公共方法
        /// <summary>
        /// 打开文件
        /// </summary>
        public void OpenImage3(string path)
        {
            // Opens only a native handle through FPGAFuntionClass966; it does not parse records or
            // reset any state, unlike OpenImage.
            fileHandle = FPGAFuntionClass966.FPGA_open(path);
        }

        /// <summary>
        /// Must be set before OpenImage. It decides templibtype for still images (true gives 0,
        /// which uses FPGAFuntionClass; false gives 1, which uses FPGAFuntionClass966) whatever the
        /// file header says.
        /// </summary>
        public bool OldLibType { get; set; }

        /// <summary>
        /// 打开文件
        /// </summary>
        public bool OpenImage(string path)
        {
           
            //内存回收
            if (irImage != null) irImage.Dispose();
            // The old bitmap is released before anything else, so a failed open leaves no stale
            // image; lockBitmap is rebuilt when the render allocates a new one.
            irImage = null;
            //数据归零
            rectMaxAD = 0;
            // The minimum starts high so that the first parsed pixel replaces it.
            rectMinAD = 999999;
            rectMaxtemp = -99999;
            rectMintemp = -99999;
            colorStatisticsMaxNumber = -1;
            adList.Clear();
            equalList.Clear();
            audioFile = null;
            visibleImage = null;
            userstr = "";
            userByres = null;
            // -1 differs from every palette number, so the ColorType assignment after parsing
            // always reloads the palette and renders.
            colortype = -1;
            bool result = base.OpenImage(path);
            if (result)
            {
                enableIrMapTemp = false;
                userLevel = 0;
                userSpan = 0;
                listADN.Clear();
                adTempList.Clear();
                IR_head = default(IR160struct.IR_Header_t);
                iVideoHeader = default(IR160struct.IR_Video_Header);
                // Reads headdata.TypeNum directory records back to back from nowdatanum, advancing
                // by the marshalled record size. Each record's type selects how its payload at
                // pointer and length is read.
                for (int i = 0; i < headdata.TypeNum; i++)
                {
                    IR160struct.Type_Data_t datatype = (IR160struct.Type_Data_t)BytesToStruct(typeof(IR160struct.Type_Data_t), nowdatanum);
                    nowdatanum = nowdatanum + Marshal.SizeOf(datatype);
                    Console.WriteLine("数据类型：" + datatype.type + "地址：" + datatype.pointer + " 长度：" + datatype.length);


                    switch (datatype.type)
                    {
                        case 0:
                            // Type 0 is the still-image IR header. templibtype is overwritten from
                            // OldLibType before being used to open the matching library.
                            IR_head = (IR160struct.IR_Header_t)BytesToStruct(typeof(IR160struct.IR_Header_t), datatype.pointer);
                            if (this.OldLibType)
                            {
                                IR_head.templibtype = 0;
                            }
                            else
                            {
                                IR_head.templibtype = 1;
                            }
                           
                            if (IR_head.templibtype == 1)
                            {
                                fileHandle = FPGAFuntionClass966.FPGA_open(path);

                                showLog("调用新库打开:" + fileHandle);
                            }
                            else
                            {
                                fileHandle = FPGAFuntionClass.FPGA_open(path);
                                showLog("调用旧库打开:" + fileHandle);
                            }
                       
                            // Must follow the handle assignment, because the parameter query is
                            // skipped while fileHandle is 0. The level/span temperatures on the
                            // next lines depend on the parameters it caches.
                            IrParaSetupAll();
                            //调用ap计算最小及最大温度
                            levelSpanMaxTemp = MaxTempHead();
                            levelSpanMinTemp = MinTempHead();

                            // The AD block sits a fixed number of bytes past the header record's
                            // pointer.
                            irStartIndex = datatype.pointer + 1792;

                            short tempRange = (short)IR_head.Temp_Range;
                            int adlen = headdata.IR_Width * headdata.IR_Height * 2;
                            // The AD block is loaded only when it ends strictly before the end of
                            // the file. For a 160x120 sensor that is 160*120*2 = 38400 bytes from
                            // irStartIndex; otherwise irAdBytes is not assigned here.
                            if (irStartIndex + adlen < irFileInfo.FileLength)
                                irAdBytes = irFileInfo.file2byte(irStartIndex, adlen);

                            // Maps the header's range code to display bounds: code 0 gives
                            // -20..150, code 2 gives 0..800, and code 1 depends on the header
                            // flag.
                            switch (tempRange)
                            {
                                case 0:
                                    maxRange = 150;
                                    minRange = -20;
                                    break;
                                case 1:
                                    // The flag bytes become a string, and a case-insensitive "H"
                                    // anywhere in it selects 0..800 instead of 0..400.
                                    string flagstr = byte2str(headdata.Flag);
                                    if (flagstr.ToUpper().Contains("H"))
                                    {
                                        maxRange = 800;
                                        minRange = 0;
                                    }
                                    else
                                    {
                                        maxRange = 400;
                                        minRange = 0;
                                    }
                                    break;
                                case 2:
                                    maxRange = 800;
                                    minRange = 0;
                                    break;
                            }
                            break;


                        case 1://保存声音
                            audioFile = SoundFile(datatype.pointer, datatype.length);
                            break;



                        case 3://保存采集人信息 
                            // The .NET ASCII decoder turns bytes above 127 into '?', and the next
                            // line strips those, so only the 7-bit characters remain.
                            userstr = System.Text.Encoding.ASCII.GetString(irFileInfo.file2byte(datatype.pointer, datatype.length));
                            userstr = userstr.Replace("?", "");
                            break;

                        case 4:
                            // Decoding failures for type 4 are swallowed and visibleImage stays
                            // null. Type 8 calls the same decoder without a guard.
                            if (datatype.length > 0)
                            {
                                try
                                {
                                    //可见光图像数据
                                    visibleImage = DealVisibleLightImage(datatype.pointer, datatype.length);
                                }
                                catch (Exception)
                                { }
                            }
                            break;


                        case 6:

                            //自定义数据 （风向）
                            userByres = CustomData(datatype.pointer, datatype.length);
                           
                            break;


                        case 7:
                            //  万用表数据 （湿度）
                            multimeter = CustomData(datatype.pointer, datatype.length);
                           
                            break;

                       
                        case 8:
                            //可见光图像数据
                            visibleImage = DealVisibleLightImage(datatype.pointer, datatype.length);
                            break;
                        // Type 9 holds raw YUV bytes sized to the header's Image_Width by
                        // Image_Height, converted pixel by pixel below.
                        case 9:
                            //可见光文件，需要转换
                            byte[] vdata= CustomData(datatype.pointer, datatype.length);
                            if (datatype.length > 0)
                            {
                                visibleImage = rawByteArray2RGBABitmap2(vdata, headdata.Image_Width, headdata.Image_Height);
                            }
                            break;

                        // The serialised map goes to FPGAFuntionClass.setImageMap, and its boolean
                        // result decides whether later conversions apply the map correction.
                        case 10://热图对象序列化
                            byte[] bodybytes = CustomData(datatype.pointer, datatype.length);
                            if (bodybytes != null)
                                enableIrMapTemp = FPGAFuntionClass.setImageMap(fileHandle, bodybytes, bodybytes.Length);
                            break;


                        // Type 100 is a video header with an embedded IR header. It forces the
                        // FPGAFuntionClass966 path and places the first frame at a fixed offset
                        // past the record pointer.
                        case 100:
                            {
                                iVideoHeader = (IR160struct.IR_Video_Header)BytesToStruct(typeof(IR160struct.IR_Video_Header), datatype.pointer);
                                IR_head = iVideoHeader.image_Para_T.IR_Header;
                                IR_head.templibtype = 1;//视频默认新库
                                IR_head.thermal_type = 1;
                                irStartIndex = datatype.pointer + 1024 + 1024;

                            }
                            break;
                        case 200:
                            byte[] bodybytesList = CustomData(datatype.pointer, datatype.length);
                            // The float count is capped by both the bytes actually read and the
                            // declared length. For example, a declared length of 10 gives 2 floats
                            // even if more bytes came back.
                            int floatCount = bodybytesList == null ? 0 : bodybytesList.Length / 4;
                            if (datatype.length / 4 < floatCount) floatCount = (int)(datatype.length / 4);
                            float[] tmps = new float[floatCount];
                            for (int indx = 0; indx < tmps.Length; indx++)
                            {
                                tmps[indx] = BitConverter.ToSingle(bodybytesList, indx * 4);
                            }

                            break;
                        // Record types 2 and 5 are recognised but carry nothing this class uses.
                        case 2:
                            break;
                        case 5:
                            break;
                    }
                }

                // Assigned after all records so that IR_head holds its final value. For still
                // images this triggers the first render and the palette event.
                ColorType = IR_head.Color;
                switch (irFileInfo.FileType)
                {
                    case IrFileType.Image://图片
                        break;
                    case IrFileType.Video://视频
                        // Playback runs on its own thread, so OpenImage returns while frames are
                        // still being drawn.
                        startPlayVideo();
                        break;
                }

                if (IrOpenEvent != null)
                {
                    IrOpenEvent(fileHandle, this.filename);
                }
            }
            return result;
        }

        /// <summary>
        /// 读取视频帧
        /// </summary>
        private void readVideo()
        {
            // Counts frames read; it drives both the progress event and the loop bound.
            long ivdindex = 0;
            int fps = this.iVideoHeader.Fps;

            int nowplace = irStartIndex;
            // Bytes per frame, two per pixel. Frames are stored back to back from irStartIndex.
            int framelang = headdata.IR_Height * headdata.IR_Width * 2;
            if (fps > 0)
            {
                // vtime is the total length in whole seconds. oneFrame is the frame period in
                // milliseconds, for example 1000/25 = 40 ms at 25 fps.
                int vtime = (int)(this.iVideoHeader.VideoLength / fps);
                int oneFrame = (int)(1.0f / (fps) * 1000);
                Console.WriteLine(DateTime.Now.ToString("HH: mm:ss.fff") + "开始播放：");
                if (IrVideoStartEnvnt != null) IrVideoStartEnvnt(irFileInfo.FileName);
                // Stops when the frame count passes VideoLength, when the file is closed, or when
                // the file type changes. A failed read also ends the loop through the else branch.
                while (ivdindex <= iVideoHeader.VideoLength && !irFileInfo.isClose && irFileInfo.FileType == IrFileType.Video)
                {
                    byte[] dbytes = (irFileInfo.file2byte(nowplace, framelang));
                    ivdindex++;
                    if (dbytes != null)
                    {
                        // Swaps in the new frame and clears adList under the lock so that a
                        // concurrent render never mixes two frames; the next render re-parses
                        // adList from these bytes.
                        lock (refreshLock)
                        {
                            this.irAdBytes = dbytes;
                            adList.Clear();
                        }

                        if (!irFileInfo.isClose)
                        {
                            // RefreshBitmap returns the render time in milliseconds, and only the
                            // remainder of the frame period is slept. For example, 15 ms of
                            // rendering at 40 ms per frame sleeps 25 ms, and overruns don't sleep
                            // at all.
                            int jsTime = RefreshBitmap();
                            int needSleep = oneFrame - jsTime;
                            if (ivdindex % fps == 0)
                            {
                                if (IrVideoProgressUpdata != null)
                                {
                                    IrVideoProgressUpdata(filename, (int)(ivdindex / fps), vtime);
                                }
                            }
                            if (needSleep > 0) Thread.Sleep(needSleep);
                            // The read position advances only while the file is open; once it
                            // closes, the loop condition ends playback.
                            nowplace += framelang;
                        }
                    }
                    else
                    {
                        break;
                    }
                }
            }
            // Fires on every exit path of the loop, including when fps is zero.
            if (IrVideoStopEnvnt != null) IrVideoStopEnvnt(irFileInfo.FileName);
            Console.WriteLine(DateTime.Now.ToString("HH: mm:ss.fff") + "播放结束：" + ivdindex);
        }

        /// <summary>
        /// Decodes a semi-planar 4:2:0 buffer: a Y plane of width*height bytes, followed by
        /// interleaved chroma pairs at half vertical and half horizontal resolution. The first byte
        /// of each pair is read into v and the second into u.
        /// </summary>
        private Bitmap rawByteArray2RGBABitmap2(byte[] data, int width, int height)
        {
            Bitmap bitmap = null;
            try
            {
                int frameSize = width * height;
                bitmap = new Bitmap(width, height);
                for (int j = 0; j < height; j++)
                {
                    for (int i = 0; i < width; i++)
                    {
                        int y = (0xff & data[j * width + i]);
                        // j >> 1 picks the chroma row and i & ~1 rounds down to an even column, so
                        // each 2x2 block of pixels shares one pair. For example, pixel (5,3) reads
                        // chroma at frameSize + 1*width + 4 and the byte after it.
                        int v = (0xff & data[frameSize + (j >> 1) * width + (i & ~1)]);
                        int u = (0xff & data[frameSize + (j >> 1) * width + (i & ~1) + 1]);
                        // Y is floored at 16, the bottom of the limited video range, so y - 16 is
                        // never negative.
                        y = y < 16 ? 16 : y;

                        // The coefficients are the BT.601 limited-range YUV-to-RGB factors;
                        // results are clamped to 0..255 below.
                        int r = (int)Math.Round(1.164f * (y - 16) + 1.596f * (u - 128));
                        int g = (int)Math.Round(1.164f * (y - 16) - 0.813f * (u - 128) - 0.391f * (v - 128));
                        int b = (int)Math.Round(1.164f * (y - 16) + 2.018f * (v - 128));

                        r = r < 0 ? 0 : (r > 255 ? 255 : r);
                        g = g < 0 ? 0 : (g > 255 ? 255 : g);
                        b = b < 0 ? 0 : (b > 255 ? 255 : b);


                        bitmap.SetPixel(i, j, Color.FromArgb(0xFF, r, g, b));
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception, such as a buffer shorter than width*height*1.5, is only logged. A
                // partly filled bitmap is returned, or null if the Bitmap itself could not be
                // created.
                System.Console.WriteLine("可见光转换错误：" + e.Message);
            }
            return bitmap;
        }

        /// <summary>
        /// 开始播放视频
        /// </summary>
        private void startPlayVideo()
        {
            // A new Thread is a foreground thread by default, so it keeps running until
            // readVideo's loop ends.
            Thread thread = new Thread(readVideo);
            thread.Start();
        }

        /// <summary>
        /// 获取万用表数据
        /// </summary>
        /// <returns></returns>
        public Byte[] getMultimeterData()
        {
            return multimeter;
        }


        /// <summary>
        /// 获取图像参数
        /// </summary>
        /// <returns></returns>
        public IR160struct._IR_Para_Setup IrParaSetupAll()
        {
            // Queries the library chosen by templibtype. When fileHandle is 0 or templibtype is
            // neither 0 nor 1, the previously cached parameters are returned unchanged.
            byte templibtype = IR_head.templibtype;

            switch (templibtype)
            {
                case 0:
                    if (fileHandle != 0) irParaSetup = FPGAFuntionClass.getIRParaSetup(fileHandle);

                    break;
                case 1:
                    if (fileHandle != 0) irParaSetup = FPGAFuntionClass966.getIRParaSetup(fileHandle);

                    break;
            }
            showLog("获取全局参数：" + irParaSetup.Dist + "," + irParaSetup.Emiss + "," + irParaSetup.Env + "," + irParaSetup.Humid + "," + irParaSetup.Offset + "," + irParaSetup.Reflec + "," + irParaSetup.reversed_1 + "," + irParaSetup.reversed_2);

            return irParaSetup;
        }

        /// <summary>
        /// 设置图像参数
        /// </summary>
        /// <returns></returns>
        public void SetIrParaSetupAll(IR160struct._IR_Para_Setup irParaSetup)
        {
            // The parameters are stored before the library call, so default conversions use them
            // even when the handle is 0. The cleared caches make AdTempList and the rect
            // temperatures recompute with the new values.
            this.irParaSetup = irParaSetup;
            //将温度分布数据重置
            adTempList.Clear();
            rectMaxtemp = -99999;
            rectMintemp = -99999;
          
            byte templibtype = IR_head.templibtype;
            switch (templibtype)
            {
                case 0:
                    if (fileHandle != 0) FPGAFuntionClass.setIRParaSetup(fileHandle, irParaSetup);

                    break;
                case 1:
                    if (fileHandle != 0) FPGAFuntionClass966.setIRParaSetup(fileHandle, irParaSetup);

                    break;
            }

            showLog("设置全局参数：" + irParaSetup.Dist + "," + irParaSetup.Emiss + "," + irParaSetup.Env + "," + irParaSetup.Humid + "," + irParaSetup.Offset + "," + irParaSetup.Reflec + "," + irParaSetup.reversed_1 + "," + irParaSetup.reversed_2);
        }

        #region 等温线操作
        /// <summary>
        /// 添加等温线
        /// </summary>
        /// <param name="obj"></param>
        public void AddEqualTemp(EqualTempObj obj)
        {
            if (obj != null)
            {
                lock (refreshLock)
                {
                    // Index records the position in equalList. It is assigned under the lock
                    // because the render iterates this list.
                    obj.Index = equalList.Count;
                    equalList.Add(obj);
                }
                // Notifies listeners and re-renders so that the new isotherm shows at once.
                UpataEqualTemp();
            }
        }

        /// <summary>
        /// 根据索引更新等温线
        /// </summary>
        /// <param name="index"></param>
        /// <param name="enable"></param>
        /// <param name="temp1"></param>
        /// <param name="temp2"></param>
        /// <param name="color"></param>
        /// <param name="mode"></param>
        public void UpataEqualTemp(int index, bool enable, float temp1, float temp2, Color color, EqualTempObj.EqualMode mode)
        {
            // An index at or beyond the count returns null, and the update is silently skipped.
            EqualTempObj obj = GetEqualTempObj(index);
            if (obj != null)
            {
                obj.Enable = enable;
                obj.Color = color;
                obj.Mode = mode;
                obj.Temp1 = temp1;
                obj.Temp2 = temp2;
                UpataEqualTemp();
            }
        }

        /// <summary>
        /// 手动更新等温线对象
        /// </summary>
        public void UpataEqualTemp()
        {
            // Every isotherm flagged isUpdata is reported, and then a single re-render draws them
            // all.
            foreach (EqualTempObj eobj in equalList)
            {
                if (IrEqualTempUpdata != null && eobj.isUpdata)
                    IrEqualTempUpdata(fileHandle, filename, eobj);
            }
            RefreshBitmap();
        }

        /// <summary>
        /// 获取等温线对象
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public EqualTempObj GetEqualTempObj(int index)
        {
            EqualTempObj obj = null;
            if (equalList.Count > index)
                obj = equalList[index];
            return obj;
        }

        /// <summary>
        /// 获取等温线对象个数
        /// </summary>
        public int EqualTempObjCount
        {
            get
            {
                return equalList.Count;
            }
        }
        #endregion

        /// <summary>
        /// 颜色选项
        /// 0： 铁红
        /// 1： 彩虹
        /// 2： 灰度
        /// </summary>
        public int ColorType
        {
            get
            {
                return colortype;
            }
            set
            {
                // The palette is reloaded only when the value actually changes. The immediate
                // re-render and the IrColorUpdata event are limited to still images; video frames
                // use the new palette from their next render.
                if (colortype != value || irImage == null)
                {
                    if (colortype != value)
                    {
                        colortype = value;
                        selectcolortpye = Colordata.getColorData(colortype);
                        if (irFileInfo.FileType == IrFileType.Image)
                        {
                            RefreshBitmap();
                            if (IrColorUpdata != null) IrColorUpdata(fileHandle, filename, value, selectcolortpye);
                        }
                    }
                }

            }
        }

        /// <summary>
        /// 根据温度设置结果的区间
        /// </summary>
        /// <param name="minTemp"></param>
        /// <param name="maxTemp"></param>
        /// <returns></returns>
        public void SetLevel_Span(float minTemp, float maxTemp)
        {
            // Passing 0 for both bounds means "restore defaults" rather than a 0..0 range.
            if (minTemp != 0 || maxTemp != 0)
            {
                this.levelSpanMaxTemp = maxTemp;
                this.levelSpanMinTemp = minTemp;
                // Both bounds are converted to AD through the library, giving level = min AD and
                // span = max AD - min AD. For example, if 20 converts to 7000 and 40 to 9000, then
                // level is 7000 and span is 2000.
                int maxad = TempToAD(maxTemp);
                int minad = TempToAD(minTemp);
                int tempspan = maxad - minad;
                int templevel = minad;
                SetLevel_Span(templevel, tempspan);
                if (IrLevelSpanEvent != null) IrLevelSpanEvent(fileHandle, filename, maxTemp, minTemp);
            }
            else
            {
                DefaultLevel_Span();
            }
        }

        /// <summary>
        /// 获取设置结果的区间
        /// </summary>
        /// <param name="level"></param>
        /// <param name="span"></param>
        /// <returns></returns>
        public void SetLevel_Span(int level, int span)
        {
            // RefreshBitmap uses these values only when both are nonzero, so a zero level or span
            // falls back to the header values.
            userLevel = level;
            userSpan = span;
            RefreshBitmap();
        }

        /// <summary>
        /// 恢复默认的区间
        /// </summary>
        /// <returns></returns>
        public void DefaultLevel_Span()
        {
            // The default bounds come from the header level/span converted without the map
            // correction; SetLevel_Span(0, 0) then makes RefreshBitmap use the header values.
            this.levelSpanMaxTemp = MaxTempHead();
            this.levelSpanMinTemp = MinTempHead();
            SetLevel_Span(0, 0);
            if (IrLevelSpanEvent != null) IrLevelSpanEvent(fileHandle, filename, levelSpanMaxTemp, levelSpanMinTemp);
        }


        /// <summary>
        /// 最高温度
        /// </summary>
        public float LevelSpanMaxTemp
        {
            get
            {
                return levelSpanMaxTemp;
            }

        }

        public float LevelSpanMinTemp
        {
            get
            {
                return levelSpanMinTemp;
            }

        }
        /// <summary>
        /// 兴趣区域最大温度
        /// </summary>
        public float RectMaxTemp
        {
            get
            {
                // Computed lazily from the tracked maximum AD and cached until OpenImage or
                // SetIrParaSetupAll resets the sentinel.
                if (rectMaxtemp == -99999) rectMaxtemp = getSpotTemp(rectMaxAD);
                return rectMaxtemp;
            }
        }

        /// <summary>
        /// 兴趣区域最大温度，原始支EPC计算温度
        /// </summary>
        public float RectMaxTempSrc
        {
            get
            {
                // Recomputed on every read with the stored parameters and with the map correction
                // turned off.
                return getSpotTempdefaul(rectMaxAD);
            }
        }

        /// <summary>
        /// 兴趣区域最小温度
        /// </summary>
        public float RectMinTemp
        {
            get
            {
                if (rectMintemp == -99999) rectMintemp = getSpotTemp(rectMinAD);
                return rectMintemp;
            }
        }
        /// <summary>
        /// 兴趣区域最小温度，原始EPC计算温度
        /// </summary>
        public float RectMinTempSrc
        {
            get
            {
                return getSpotTempdefaul(rectMinAD);
            }

        }

        /// <summary>
        /// 兴趣区域间温度
        /// </summary>
        public float RectMidTemp
        {
            get
            {
                // Uses the centre pixel with integer division, for example (80,60) on a 160x120
                // sensor, and recomputes it on every read.
                rectMidtempPoint = new Point(headdata.IR_Width / 2,
                    headdata.IR_Height / 2);
                rectMidtemp = getPointTemp(rectMidtempPoint);
                return rectMidtemp;
            }
        }

        /// <summary>
        /// 兴趣区域最大温度坐标
        /// </summary>
        public Point RectMaxTempPoint
        {
            get
            {
                // The pixel coordinates (column, row) where the largest AD value was first seen
                // while adList was being filled.
                return rectMaxtempPoint;
            }
        }

        /// <summary>
        /// 兴趣区域最小温度坐标
        /// </summary>
        public Point RectMinTempPoint
        {
            get
            {
                return rectMintempPoint;
            }
        }

        /// <summary>
        /// 兴趣区域间温度坐标
        /// </summary>
        public Point RectMidTempPoint
        {
            get
            {
                return rectMidtempPoint;
            }
        }

        /// <summary>
        ///  刷新图像
        /// </summary>
        public int RefreshBitmap()
        {
            // Returns 0 without drawing when no file path is set. Otherwise it returns the render
            // time in milliseconds from AdToBmp.
            if (irFileInfo != null && !string.IsNullOrEmpty(irFileInfo.FilePath))
            {
                int level, span;
                if (userLevel != 0 && userSpan != 0)
                {
                    level = userLevel;
                    span = userSpan;
                }
                else
                {
                    level = IR_head.FPGA_Level;
                    span = IR_head.FPGA_Span;
                }
                return AdToBmp(colortype, level, span);
            }
            else
                return 0;

        }

        /// <summary>
        /// 根据温度获取颜色索引
        /// </summary>
        /// <returns></returns>
        public int TempToColorIndex(float temp)
        {
            int level = UserLevel;
            int span = UserSpan;
            if (level == 0 && span == 0)
            {
                level = IR_head.FPGA_Level;
                span = IR_head.FPGA_Span;
            }
            // Uses the user level/span when both are zero-checked as set, else the header values,
            // scaled by 255 and clamped to 0..255. For example, with level 7000 and span 2000, a
            // temperature converting to AD 8000 gives (1000*255)/2000 = 127.
            int index = (int)((TempToAD(temp) - level) * 255.0 / span);
            if (index >= colorStatistics.Length)                     //已增加界限判断
                index = colorStatistics.Length - 1;
            else if (index < 0)
                index = 0;
            return index;
        }

        public ImageFormat SaveImageFormat
        {
            get
            {
                return saveImageFormat;
            }
            set
            {
                saveImageFormat = value;
            }
        }

        /// <summary>
        /// 调用库转换温度
        /// </summary>
        /// <param name="irdata"></param>
        /// <returns></returns>
        public int AdToBmp(byte[] irdata)
        {
            // Entry point for externally supplied frames. The buffer is swapped and adList cleared
            // under the lock, and the render that follows re-parses from the new bytes.
            lock (refreshLock)
            {
                this.irAdBytes = irdata;
                adList.Clear();
            }
            return RefreshBitmap();
        }
       
        /// <summary>
        /// Holds refreshLock for the whole render so that a buffer swap from the video thread waits
        /// until drawing is finished.
        /// </summary>
        private int  AdToBmp(int colortype, int level, int span)
        {
            lock (refreshLock)
            {
                return AdToBmp(irAdBytes, colortype, level, span);
            }
        }

        private int AdToBmp(byte[] imagebytes, int colortype, int level, int span)
        {
            // DateTime ticks are 100 ns units. The division further down turns the elapsed ticks
            // into milliseconds, for example 150000 ticks into 15 ms.
            long time = DateTime.Now.Ticks;
            if (imagebytes != null)
            {
                // Isotherm temperatures are converted to AD once per render, so the per-pixel
                // tests below compare plain integers.
                if (equalList != null && equalList.Count > 0)
                {
                    foreach (EqualTempObj eobj in equalList)
                    {
                        eobj.Temp1AD = TempToAD(eobj.Temp1);
                        eobj.Temp2AD = TempToAD(eobj.Temp2);
                    }
                }
                if (headdata.IR_Width > 0 && headdata.IR_Height > 0)
                {
                    Console.WriteLine("更新图像："+DateTime.Now.ToString("HH:mm:ss.fff"));
                    // The bitmap is allocated once and reused by later renders, so event
                    // subscribers receive the same instance every time. Only OpenImage and
                    // CloseImage dispose it.
                    if (irImage == null)
                    {
                        irImage = new Bitmap(headdata.IR_Width, headdata.IR_Height);
                        lockBitmap = new LockBitmap(irImage);
                    }

                    lockBitmap.LockBits();
                    if (selectcolortpye == null)
                        ColorType = 0;
                    int r = 0;
                    int g = 0;
                    int b = 0;

                    int tempad = 0;
                    int adlistindex = 0;
                    bool first = false;
                    first = true;
                    // The histogram is rebuilt on every render, because first is always true.
                    colorStatisticsMaxNumber = 0;
                    System.Array.Clear(colorStatistics, 0, colorStatistics.Length);
                    bool createMapList = false;  //是否创建ADMap列表，用于的温分布列表
                    // listADN is filled only on a render that starts with it empty, so later video
                    // frames do not change the distribution.
                    if (listADN.Count == 0) createMapList = true;

                    for (int i = 0; i < headdata.IR_Height; i++)
                    {
                        for (int j = 0; j <headdata.IR_Width; j++)
                        {
                            ushort adn;
                            //如果是第一张图像,将计算的温度列表缓存
                            if (adList.Count <= adlistindex)
                            {
                                // Needs two remaining bytes. If they are missing, the break leaves
                                // only the current row's loop, and the outer loop moves on to the
                                // next row.
                                if (tempad + 1 < imagebytes.Length)
                                    adn = getShort(imagebytes, tempad);
                                else {
                                    break;
                                }
                                    
                                adList.Add(adn);
                                // AD 0xFFFF is excluded from the extreme tracking, but it is still
                                // drawn and counted.
                                if (adn != 0xffff)
                                {
                                    if (adn > rectMaxAD)
                                    {
                                        rectMaxAD = adn;
                                        rectMaxtempPoint.X = j;
                                        rectMaxtempPoint.Y = i;
                                    }
                                    if (adn < rectMinAD)
                                    {
                                        rectMinAD = adn;
                                        rectMintempPoint.X = j;
                                        rectMintempPoint.Y = i;
                                    }
                                }
                            }
                            else
                            {
                                adn = adList[adlistindex];
                            }
                         
                            // The histogram only counts on the building render; otherwise the
                            // lookup is skipped.
                            if (createMapList)
                                if (!listADN.ContainsKey(adn))
                                    listADN.Add(adn, 1);
                                else
                                    listADN[adn] += 1;


                            tempad += 2;
                            int adtoras = 0;
                            // Scales the AD value into a palette index with rounding and clamps it
                            // to 0..255. For example, with level 7000, span 2000 and adn 8000:
                            // 1000*256/2000 + 0.5 = 128.5, which truncates to 128.
                            adtoras = (int)((adn - level) * 256.0 / span + 0.5);
                            if (adtoras > 255) adtoras = 255;
                            if (adtoras < 0) adtoras = 0;
                            r = selectcolortpye[adtoras, 0];
                            g = selectcolortpye[adtoras, 1];
                            b = selectcolortpye[adtoras, 2];
                            if (first)
                                cloorStatistics(adtoras);

                            //等温线操作
                            Color tempColor = Color.FromArgb(r, g, b);
                            // Enabled isotherms are applied in list order, so a later match
                            // overwrites an earlier one. Above tests only Temp1AD, Less tests only
                            // Temp2AD, and Between tests both inclusively.
                            if (equalList != null && equalList.Count > 0)
                            {
                                foreach (EqualTempObj eobj in equalList)
                                {
                                    if (eobj != null && eobj.Enable)
                                    {
                                        switch (eobj.Mode)
                                        {
                                            case EqualTempObj.EqualMode.Above:
                                                if (adn >= eobj.Temp1AD) tempColor = AdjustBrightness(eobj.Color, Color.FromArgb(255, r, g, b));
                                                break;
                                            case EqualTempObj.EqualMode.Less:
                                                if (adn <= eobj.Temp2AD) tempColor = AdjustBrightness(eobj.Color, Color.FromArgb(255, r, g, b));
                                                break;
                                            case EqualTempObj.EqualMode.Between:
                                                if (adn >= eobj.Temp1AD && adn <= eobj.Temp2AD) tempColor = AdjustBrightness(eobj.Color, Color.FromArgb(255, r, g, b));
                                                break;
                                        }
                                    }
                                }
                            }
                            lockBitmap.SetPixel(j, i, tempColor);
                            adlistindex++;

                        }

                    }
                    // The bits are unlocked before the event so that subscribers receive a usable
                    // bitmap.
                    lockBitmap.UnlockBits();
                    if (IrBimapUpdata != null) IrBimapUpdata(fileHandle, filename, irImage);
                }
            }
            else
            {
                // With no AD bytes, listeners get null instead of a stale image.
                if (IrBimapUpdata != null) IrBimapUpdata(fileHandle, filename, null);
            }
            time = (long)((DateTime.Now.Ticks - time) / 10000.0);
            return (int)time;
        }

        /// <summary>
        /// 调节亮度
        /// </summary>
        /// <param name="c1"></param>
        /// <param name="c2"></param>
        /// <returns></returns>
        private Color AdjustBrightness(Color c1, Color c2)
        {
            // Keeps c1's RGB and sets the alpha to 255 times c2's HSL lightness (0..1). For
            // example, a palette colour with lightness 0.5 gives alpha 127, so the isotherm colour
            // shows the palette's light and dark shading through transparency.
            return Color.FromArgb(
                (int)(Byte.MaxValue * c2.GetBrightness()), c1);
        }
        #endregion 公共方法

        #region 局部温度信息
        /// <summary>
        /// 获取矩形区域的温度信息
        /// </summary>
        /// <param name="listpoint"></param>
        /// <returns></returns>
        public IRObject.IrRectDataObj getRectTemp(List<PointF> listpoint, float emiss, float dist, float offset, float env, float humid, float reflec)
        {
            if (listpoint != null)
            {
                // Only emissivity falls back to the header value when 0; the other parameters are
                // passed to the library as given.
                if (emiss == 0) emiss = IR_head.Emiss;

                int maxAD = -900000;
                int minAD = 900000;
                PointF maxPoint = new PointF();
                PointF minPoint = new PointF();
                long allAD = 0;
                // The same result object is cleared and returned on every call, so a result kept
                // from an earlier call is overwritten by the next one.
                if (tempobj == null)
                    tempobj = new IRObject.IrRectDataObj();
                tempobj.Clear();
                //循环提高算法效率
                for (int i = 0; i < listpoint.Count; i++)
                {

                    PointF point = listpoint[i];
                    // Coordinates are truncated toward zero and clamped to the sensor bounds.
                    // Points beyond the parsed data read AD 0.
                    int x = (int)point.X;
                    int y = (int)point.Y;
                    if (y >= headdata.IR_Height)
                    {
                        y = headdata.IR_Height - 1;
                    }
                    else
                        if (y < 0)
                    {
                        y = 0;
                    }
                    if (x >= headdata.IR_Width)
                    {
                        x = headdata.IR_Width - 1;
                    }
                    else
                        if (x < 0)
                    {
                        x = 0;
                    }

                    int adindex = y * headdata.IR_Width + x;
                    int ad = 0;
                    if (adList.Count > adindex)
                        ad = adList[adindex];

                    if (ad > maxAD)
                    {
                        maxAD = ad;
                        maxPoint = point;
                    }

                    if (ad < minAD)
                    {
                        minAD = ad;
                        minPoint = point;
                    }
                    // A long accumulator keeps large regions from overflowing before the average
                    // is taken.
                    allAD += ad;
                }

                // The average is taken over AD values and converted once, not averaged over
                // temperatures. For example, ADs 8000 and 8100 give 8050, which is then converted.
                int avgAD = (int)(allAD * 1.0 / listpoint.Count);
                // With no native handle, the cleared object is returned without any temperatures.
                if (fileHandle != 0)
                {
                    float maxtemp = getSpotTemp_para(maxAD, emiss, dist, offset, env, humid, reflec);
                    float mintemp = getSpotTemp_para(minAD, emiss, dist, offset, env, humid, reflec);
                    float avgtemp = getSpotTemp_para(avgAD, emiss, dist, offset, env, humid, reflec);
                    tempobj.MaxTemp = maxtemp;
                    tempobj.MinTemp = mintemp;
                    tempobj.AvgTemp = avgtemp;

                    tempobj.MaxTempPoint = maxPoint;
                    tempobj.MinTempPoint = minPoint;
                    tempobj.Dist = dist;
                }
                return tempobj;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// 获取颜色统计值
        /// </summary>
        public int[] ColorStatistics
        {
            get
            {
                // Returns the live array, which each render clears and refills in place.
                return this.colorStatistics;
            }
        }

        public int ColorStatisticsMaxNumber
        {
            get
            {
                return this.colorStatisticsMaxNumber;
            }
        }

        /// <summary>
        ///  获取当前颜色类型
        /// </summary>
        public int[,] ColorArray
        {
            get
            {
                return this.selectcolortpye;
            }
        }
        /// <summary>
        /// 统计颜色索引的计数
        /// </summary>
        /// <param name="num"></param>
        private void cloorStatistics(int num)
        {
            // Raises the running maximum as each bin grows, so the maximum is final once the pass
            // ends.
            int count = colorStatistics[num] + 1;
            colorStatistics[num] = count;
            if (count > colorStatisticsMaxNumber)
            {
                colorStatisticsMaxNumber = count;
            }


        }
        #endregion

        #region 透过率温度修正
        /// <summary>
        /// 获取点温度
        /// </summary> 
        /// <param name="x"></param>x坐标
        /// <param name="y"></param> y坐标               
        public float getPointTemp(int x, int y)
        {
            float temp = 0;
            if (adList != null)
            {
                int ad = PointToAD(x, y);
                // Returns 0 when there is no native handle.
                if (fileHandle != 0) temp = getSpotTemp(ad);
            }
            return temp;
        }

        private float possTempRevise()
        {
            // Returns 0, so the subtraction at the end of getSpotTemp_para leaves temperatures
            // unchanged.
            return 0;
        }

        private float getSpotTempdefaul(int ad)
        {
            // Forces the map correction off, so header-based and "Src" temperatures are always
            // uncorrected.
            return getSpotTemp_para(ad, irParaSetup.Emiss, irParaSetup.Dist, irParaSetup.Offset, irParaSetup.Env, irParaSetup.Humid, irParaSetup.Reflec, false);
        }
        /// <summary>
        /// 获取默认设置下的该点温度
        /// </summary>
        /// <param name="ad"></param>
        /// <returns></returns>
        public float getSpotTemp(int ad)
        {

            // Uses the cached global parameters and the current map-correction flag.
            return getSpotTemp_para(ad, irParaSetup.Emiss, irParaSetup.Dist, irParaSetup.Offset, irParaSetup.Env, irParaSetup.Humid, irParaSetup.Reflec);
        }
        /// <summary>
        /// 获取点温度
        /// </summary>
        /// <param name="point"></param>
        public float getSpotTemp_para(Point point, float emiss, float dist, float offset, float env, float humid, float reflec)
        {
            return getSpotTemp_para(point.X, point.Y, emiss, dist, offset, env, humid, reflec);
        }

        /// <summary>
        /// 获取点温度
        /// </summary> 
        /// <param name="x"></param>x坐标
        /// <param name="y"></param> y坐标        
        /// <param name="emiss"></param>
        /// <param name="dist"></param>
        public float getSpotTemp_para(int x, int y, float emiss, float dist, float offset, float env, float humid, float reflec)
        {
            float temp = 0;
            if (adList != null)
            {
                int ad = PointToAD(x, y);
                temp = getSpotTemp_para(ad, emiss, dist, offset, env, humid, reflec);
            }

            return temp;
        }

        /// <summary>
        /// 获取AD值对应的温度
        /// </summary> 
        /// <param name="ad"></param>
        /// <param name="emiss"></param>
        /// <param name="dist"></param>
        public float getSpotTemp_para(int ad, float emiss, float dist, float offset, float env, float humid, float reflec)
        {
            return getSpotTemp_para(ad, emiss, dist, offset, env, humid, reflec, this.enableIrMapTemp);
        }

        /// <summary>
        /// Switches on templibtype. FPGAFuntionClass gets the offset and corrects through
        /// getIrMapTemp, while FPGAFuntionClass966 is always called with offset 0f and corrects
        /// through bodyinner_temperature_encode. Any other templibtype yields 0.
        /// </summary>
        public float getSpotTemp_para(int ad, float emiss, float dist, float offset, float env, float humid, float reflec, bool enableIrMapTemp)
        {
            float temp = 0;

            byte templibtype = IR_head.templibtype;
            switch (templibtype)
            {
                case 0:
                    if (fileHandle != 0) temp = FPGAFuntionClass.getSpotTemp_para(fileHandle, ad, emiss, dist, offset, env, humid, reflec);
                    if (enableIrMapTemp)
                        temp = FPGAFuntionClass.getIrMapTemp(fileHandle, temp);

                    break;
                case 1:
                    if (fileHandle != 0)
                    {
                        temp = FPGAFuntionClass966.CalculateGetSpotTemp(fileHandle, ad, emiss, dist, 0f, env, humid, reflec);
                        if (enableIrMapTemp)
                        {
                            temp = FPGAFuntionClass966.bodyinner_temperature_encode(temp);
                        }
                    }
                    break;
            }


            return temp - possTempRevise();
        }

        private void showLog(string msg)
        {
            Console.WriteLine(msg);
        }
        /// <summary>
        /// 获取点温度
        /// </summary> 

        /// <param name="point"></param>点
        public float getPointTemp(Point point)
        {
            return getPointTemp(point.X, point.Y);
        }

        /// <summary>
        /// 获取温度的ad值
        /// </summary>
        /// <returns></returns>
        public int TempToAD(float temp)
        {
            // Returns 0 when there is no handle or the library type is not recognised; level/span
            // and isotherm calculations then treat the temperature as AD 0.
            int ad = 0;
            byte templibtype =IR_head.templibtype;
            switch (templibtype)
            {
                case 0:
                    if (fileHandle != 0) ad = FPGAFuntionClass.getAD(fileHandle, temp);
                    break;
                case 1:
                    if (fileHandle != 0) ad = FPGAFuntionClass966.getAD(fileHandle, temp);
                    break;
            }

            return ad;
        }

        /// <summary>
        /// 获取坐标对应的AD值
        /// </summary>
        /// <param name="x">坐标</param>
        /// <param name="y">坐标</param>
        /// <returns></returns>
        public int PointToAD(int x, int y)
        {
            // Clamps the linear index rather than each coordinate, so an x past the width lands on
            // the next row. With width 160, (165,2) gives 485, which is row 3, column 5.
            int adindex = (y * headdata.IR_Width + x);

            if (adindex >= (headdata.IR_Width * headdata.IR_Height))
            {
                adindex = (headdata.IR_Width * headdata.IR_Height) - 1;
            }
            else
                if (adindex < 0)
            {
                adindex = 0;
            }
            // Before the first render fills adList, every lookup returns 0.
            if (adindex < adList.Count)
                return adList[adindex];
            else
                return 0;
        }

        /// <summary>
        /// 坐标获取AD值
        /// </summary>
        /// <param name="point">点</param>
        /// <returns></returns>
        public int PointToAD(Point point)
        {
            return PointToAD(point.X, point.Y);

        }
        #endregion
        #region 修正热图温度
        public bool EnableIrMapTemp
        {
            get
            {
                return this.enableIrMapTemp;
            }
        }
        #endregion

        #region 其他计算

      
        /// <summary>
        /// 获取头部温度
        /// </summary>
        /// <returns></returns>
        public float MaxTempHead()
        {
            // The top of the header's display window (level + span) converted without the map
            // correction.
            float temp = getSpotTempdefaul(IR_head.FPGA_Level + IR_head.FPGA_Span);//默认设置下的最高温度
            return temp;
        }
        public float MinTempHead()
        {
            // The bottom of the header's display window (the level alone) converted without the
            // map correction.
            float temp = getSpotTempdefaul(IR_head.FPGA_Level);//默认设置下的最小温度
            return temp;
        }


     
        /// <summary>
        /// 保存当前工程为Hir文件 
        /// </summary>
        public int SaveAs(string _fileName, Bitmap bmp, byte[] userBytes, int imagetype)
        {
            int s = 0;
            // With no bitmap given, the current IR render is saved and the IR sizing rules are
            // applied.
            if (bmp == null)
            {
                bmp = this.irImage;
                imagetype = 0;
            }
            if (bmp != null)
            {
                int width, height;
                byte[] filebytes;
                if (imagetype == 0 || imagetype == 3)
                {
                    // Header save dimensions are used unless either is 0 or 65535. Otherwise
                    // Image_Width/Image_Height are shrunk to the sensor's aspect ratio. For
                    // example, 640x640 with a 160x120 sensor gives bx 4 and by 5.33, so the scale
                    // is 4 and the size is 640x480.
                    if (headdata.SaveAs_JPEG_Width != 0 && headdata.SaveAs_JPEG_Height != 0 && headdata.SaveAs_JPEG_Width != 65535 && headdata.SaveAs_JPEG_Height != 65535)
                    {
                        width = headdata.SaveAs_JPEG_Width;
                        height = headdata.SaveAs_JPEG_Height;
                    }
                    else
                    {
                        width = headdata.Image_Width;
                        height = headdata.Image_Height;
                        //bmp大小是等比大小
                        double bx = width * 1.0 / headdata.IR_Width;
                        double by = height * 1.0 / headdata.IR_Height;
                        if (bx != by)
                        {
                            double b = Math.Min(bx, by);
                            width = (int)(headdata.IR_Width * b);
                            height = (int)(headdata.IR_Height * b);
                        }
                        //进行等比例调整
                        if (width == 80 && height == 80)
                        {
                            // 80x80 results become 640x640, and a 32x31 sensor becomes 640x620.
                            width = width * 8;
                            height = height * 8;
                        }else if (headdata.IR_Width == 32 && headdata.IR_Height == 31)
                        {
                            width = headdata.IR_Width * 20;
                            height = headdata.IR_Height * 20;
                        }
                    }
                }
                else
                {
                    // Other image types are sized to the visible-light image, which must have been
                    // loaded.
                    width = visibleImage.Width;
                    height = visibleImage.Height;
                }
                // Narrow results are tripled in both dimensions, for example 160x120 to 480x360.
                if (width < 200) { width *= 3; height *= 3; }
                //转换为目标分辨率的图片

                bmp = new Bitmap(bmp, width, height);


                //保存图像，添加额外的数据
                filebytes = Bitmap2Bytes(bmp);
                if (filebytes.Length != 0)
                {

                    //去除文件的只读属性
                    string newfile = _fileName;
                    // A read-only target is made writable first; failures are only logged.
                    if (File.Exists(_fileName))
                    {
                        try
                        {
                            FileAttributes f1 = File.GetAttributes(_fileName);
                            if ((f1 & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                            {
                                File.SetAttributes(_fileName, FileAttributes.Normal);
                            }
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("去除只读属性失败：" + ex.Message);
                        }
                    }

                    try
                    {
                        //数据共享先释放
                        irFileInfo.CloseFile();
                        byte templibtype = IR_head.templibtype;
                        switch (templibtype)
                        {
                            case 0:
                                showLog("调用旧保存库");
                                // Null userBytes becomes an empty array with length 0. s stays 0
                                // if the call throws or templibtype is not recognised.
                                s = FPGAFuntionClass.saveas(fileHandle, newfile, filebytes, filebytes.Length, userBytes == null ? new byte[0] : userBytes, userBytes == null ? 0 : userBytes.Length);

                                break;
                            case 1:
                                showLog("调用新保存库");
                                s = FPGAFuntionClass966.saveas(fileHandle, newfile, filebytes, filebytes.Length, userBytes == null ? new byte[0] : userBytes, userBytes == null ? 0 : userBytes.Length);
                                break;
                        }
                       

                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("接口保存文件错误：" + ex.Message);
                    }


                    if (File.Exists(newfile))
                    {


                        try
                        {
                            FileAttributes f1 = File.GetAttributes(newfile);
                            if ((f1 & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                            {
                                File.SetAttributes(newfile, FileAttributes.Normal);
                            }
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("保存去除只读属性失败：" + ex.Message);
                        }

                        // Splits the path at the last "." and the last backslash to build the
                        // companion name: .hir gets .jpg and .jpg gets .hir. For example,
                        // C:\a\b.hir is copied to C:\a\b.jpg; any other extension gives a
                        // companion with no extension.
                        string exname = newfile.Substring(newfile.LastIndexOf(".") + 1);
                        int pointindex = newfile.LastIndexOf("\\") + 1;


                        string paths = newfile.Substring(0, pointindex);
                        string names = newfile.Substring(pointindex, (newfile.LastIndexOf(".") - pointindex));
                        //新名称
                        if (exname.ToLower() == "hir")
                        {
                            names += ".jpg";
                        }
                        else if (exname.ToLower() == "jpg")
                        {
                            names += ".hir";
                        }

                        string nameFile = paths + names;
                        //额外文件夹同时也生成相同文件
                        try
                        {
                            if (File.Exists(nameFile))
                            {
                                try
                                {
                                    FileAttributes f1 = File.GetAttributes(nameFile);
                                    if ((f1 & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                                    {
                                        File.SetAttributes(nameFile, FileAttributes.Normal);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Console.WriteLine("更改扩展文件只读属性错误：" + ex.Message);
                                }
                                // File.Copy without overwrite throws if the target exists, so an
                                // existing companion is made writable and deleted first.
                                File.Delete(nameFile);
                            }
                            File.Copy(newfile, nameFile);

                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("删除或复制扩展文件错误：" + ex.Message);
                        }


                    }
                }
                // bmp now refers to the resized copy, so the caller's bitmap and irImage are not
                // disposed here.
                bmp.Dispose();
            }

            return s;
        }



        /// <summary>
        /// 关闭文件
        /// </summary>
        public int CloseImage()
        {
            // The handle is closed through the library that opened it, chosen again by
            // templibtype, and the library's result is returned.
            int isok = -1;
            if (IR_head.templibtype == 1)
            {
                isok  = FPGAFuntionClass966.FPGA_close(fileHandle);
            }
            else
            {
                isok = FPGAFuntionClass.FPGA_close(fileHandle);
            }
            // Cleanup runs under refreshLock so that a render or frame swap in progress finishes
            // first; irImage becomes null, so the next render allocates a fresh bitmap and
            // lockBitmap.
            lock (refreshLock)
            {
                if (irImage != null) irImage.Dispose();
                if (visibleImage != null) visibleImage.Dispose();
                irImage = null;
                visibleImage = null;
                if (irFileInfo != null) irFileInfo.CloseFile();
                // The map resource is released through FPGAFuntionClass whichever library served
                // the file.
                if (enableIrMapTemp) FPGAFuntionClass.CloseIrMap(fileHandle);
                adList.Clear();
                audioFile = null;
                userByres = null;
                this.selectcolortpye = null;
                listADN.Clear();
                adTempList.Clear();
                this.multimeter = null;
                irAdBytes = null;
            }
            return isok;
        }


        /// <summary>
        /// Bitmap 的缩放图像导出
        /// </summary>
        /// <param name="bmp"></param>
        private byte[] Bitmap2Bytes(Bitmap bmp)
        {
            // Always encodes as JPEG and returns the whole stream contents as a new array.
            MemoryStream ms = new MemoryStream();
            bmp.Save(ms, ImageFormat.Jpeg);
            byte[] bytes = ms.ToArray();
            ms.Close();
            return bytes;
        }
        #endregion


    }
}
