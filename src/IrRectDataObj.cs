/*
 * Plain holder for an area's temperature statistics and the positions of its extremes; the setters
 * store values as given and check no relation between maximum, average and minimum.
 */
using System.Drawing;

namespace IRMeterLibrary.IRObject
{
    /// <summary>
    /// 区域温度信息
    /// </summary>
    public class IrRectDataObj
    {
        private float maxTemp;
        private float minTemp;
        private float avgTemp;
        private float dist;
        /// <summary>
        /// Points are PointF, so positions may hold fractional coordinates.
        /// </summary>
        private PointF maxTempPoint;
        private PointF minTempPoint;

        /// <summary>
        /// 最高温度
        /// </summary>
        public float MaxTemp
        {
            get
            {
                return maxTemp;
            }
            set
            {
                maxTemp = value;
            }
        }

        /// <summary>
        /// 最低温度
        /// </summary>
        public float MinTemp
        {
            get
            {
                return minTemp;
            }
            set
            {
                minTemp = value;
            }
        }

        /// <summary>
        /// 平均温度
        /// </summary>
        public float AvgTemp
        {
            get
            {
                return avgTemp;
            }
            set
            {
                avgTemp = value;
            }
        }

        /// <summary>
        /// 距离
        /// </summary>
        public float Dist
        {
            get
            {
                return dist;
            }
            set
            {
                dist = value;
            }
        }

        /// <summary>
        /// 最高温度坐标
        /// </summary>
        public PointF MaxTempPoint
        {
            get
            {
                return maxTempPoint;
            }
            set
            {
                maxTempPoint = value;
            }
        }

        /// <summary>
        /// 最低温度坐标
        /// </summary>
        public PointF MinTempPoint
        {
            get
            {
                return minTempPoint;
            }
            set
            {
                minTempPoint = value;
            }
        }

        /// <summary>
        /// 清空数据
        /// </summary>
        public void Clear()
        {
            // Zero is also a valid temperature, so after Clear the values do not by themselves
            // show that no data is present.
            maxTemp = 0;
            minTemp = 0;
            avgTemp = 0;
            dist = 0;
            // PointF.Empty is (0, 0), the same as a real top-left position, so from the points
            // alone a cleared object cannot be told apart from one whose extremes sit at the
            // origin.
            maxTempPoint = PointF.Empty;
            minTempPoint = PointF.Empty;
        }
    }
}
