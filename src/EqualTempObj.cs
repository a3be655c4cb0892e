/*
 * Holds one isotherm's settings and a change flag. The setters of Enable, Color, Mode, Temp1 and
 * Temp2 raise isUpdata only when the new value differs, while Index, Temp1AD and Temp2AD change
 * without raising it. The flag starts true and only isUpdata's setter clears it. The AD fields are
 * independent values that this class never derives from, or checks against, Temp1 and Temp2.
 */
using System.Drawing;

namespace IRMeterLibrary
{
    /// <summary>
    /// 等温线对象
    /// </summary>
    public class EqualTempObj
    {
        /// <summary>
        /// 等温线模式
        /// </summary>
        public enum EqualMode
        {
            Above,
            Less,
            Between
        }

        /// <summary>
        /// Index is stored as given, with no range check, and changing it does not raise the flag.
        /// </summary>
        private int index;
        private bool enable = true;
        private Color color = Color.Green;
        private EqualMode mode = EqualMode.Above;
        private float temp1;
        private float temp2;
        private int temp1AD;
        private int temp2AD;
        /// <summary>
        /// True from construction, so a new object already reports a change.
        /// </summary>
        private bool updata = true;

        /// <summary>
        /// 索引
        /// </summary>
        public int Index
        {
            get
            {
                return index;
            }
            set
            {
                index = value;
            }
        }

        /// <summary>
        /// 是否启用
        /// </summary>
        public bool Enable
        {
            get
            {
                return enable;
            }
            set
            {
                // Comparing before assigning means that setting the current value again leaves the
                // flag as it was.
                if (enable != value) updata = true;
                enable = value;
            }
        }

        /// <summary>
        /// 等温线颜色
        /// </summary>
        public Color Color
        {
            get
            {
                return color;
            }
            set
            {
                if (color != value) updata = true;
                color = value;
            }
        }

        /// <summary>
        /// 模式
        /// </summary>
        public EqualMode Mode
        {
            get
            {
                return mode;
            }
            set
            {
                if (mode != value) updata = true;
                mode = value;
            }
        }

        /// <summary>
        /// 温度1（高于、区间下限）
        /// </summary>
        public float Temp1
        {
            get
            {
                return temp1;
            }
            set
            {
                // The float comparison is exact; a NaN always counts as a change because NaN !=
                // NaN is true.
                if (temp1 != value) updata = true;
                temp1 = value;
            }
        }

        /// <summary>
        /// 温度2（低于、区间上限）
        /// </summary>
        public float Temp2
        {
            get
            {
                return temp2;
            }
            set
            {
                if (temp2 != value) updata = true;
                temp2 = value;
            }
        }

        /// <summary>
        /// 温度1的AD值
        /// </summary>
        public int Temp1AD
        {
            get
            {
                return temp1AD;
            }
            set
            {
                // Unlike the temperature setters, this does not raise the flag.
                temp1AD = value;
            }
        }

        /// <summary>
        /// 温度2的AD值
        /// </summary>
        public int Temp2AD
        {
            get
            {
                return temp2AD;
            }
            set
            {
                temp2AD = value;
            }
        }

        /// <summary>
        /// 是否有更新
        /// </summary>
        public bool isUpdata
        {
            get
            {
                return updata;
            }
            set
            {
                updata = value;
            }
        }
    }
}
