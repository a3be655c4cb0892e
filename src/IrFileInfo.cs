/*
 * Wraps one read-only FileStream opened in the constructor, which throws when the file cannot be
 * opened. file2byte and CloseFile both lock the instance, so a seek and its read never interleave
 * with another read or a close. After CloseFile, isClose is true and every read returns null.
 * FileType is only a label the caller sets.
 */
using System.IO;

namespace IRMeterLibrary
{
    /// <summary>
    /// 文件类型
    /// </summary>
    public enum IrFileType
    {
        Image,
        Video
    }

    /// <summary>
    /// 打开的红外文件
    /// </summary>
    public class IrFileInfo
    {
        private FileStream fileStream;
        private string filePath;
        private long fileLength;
        private IrFileType fileType = IrFileType.Image;

        public IrFileInfo(string path)
        {
            filePath = path;
            // FileShare.ReadWrite lets other processes keep the file open for reading or writing
            // while it is read here.
            fileStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            // This snapshot is taken at open; file2byte checks ranges against the stream's current
            // length instead.
            fileLength = fileStream.Length;
        }

        /// <summary>
        /// 文件路径
        /// </summary>
        public string FilePath
        {
            get
            {
                return filePath;
            }
        }

        /// <summary>
        /// 文件名
        /// </summary>
        public string FileName
        {
            get
            {
                return Path.GetFileName(filePath);
            }
        }

        /// <summary>
        /// 文件长度
        /// </summary>
        public long FileLength
        {
            get
            {
                return fileLength;
            }
        }

        /// <summary>
        /// 文件类型
        /// </summary>
        public IrFileType FileType
        {
            get
            {
                return fileType;
            }
            set
            {
                fileType = value;
            }
        }

        /// <summary>
        /// 文件是否已关闭
        /// </summary>
        public bool isClose
        {
            get
            {
                return fileStream == null;
            }
        }

        /// <summary>
        /// 读取文件数据，越界或已关闭返回null
        /// </summary>
        public byte[] file2byte(int index, int length)
        {
            lock (this)
            {
                // The long cast stops index + length from overflowing: 2,000,000,000 + 500,000,000
                // would wrap negative as int and pass the check.
                if (fileStream == null || index < 0 || length < 0 || index + (long)length > fileStream.Length)
                    return null;
                byte[] data = new byte[length];
                fileStream.Seek(index, SeekOrigin.Begin);
                fileStream.Read(data, 0, length);
                return data;
            }
        }

        /// <summary>
        /// 关闭文件
        /// </summary>
        public void CloseFile()
        {
            lock (this)
            {
                if (fileStream != null) fileStream.Close();
                // Setting null makes repeat calls do nothing more, and it is what isClose and
                // file2byte test.
                fileStream = null;
            }
        }
    }
}
