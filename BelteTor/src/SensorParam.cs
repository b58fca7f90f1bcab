/*
 * Serializable record of one sensor's settings, with nested enums that name sensor models and
 * function modes.
 */
using System;

namespace BelteTor
{
    [Serializable]
    public class SensorParam
    {
        public SensorParam()
        {

        }
        /// <summary>
        /// Byte-backed, so every member fits a byte field; Unkown is 0 and the listed models follow
        /// in order from 1.
        /// </summary>
        public enum SensorModelIndex : byte
        {
            Unkown = 0,
            PMW3050,
            PMW4095,
            PMW3336,
            PMW3337,
            PMW3360,
            PMW3389,
            PMW3390,
            PMW3335,
            PMW3330,
            PMW3327,
            PMW3325,
            PAW3395,
        }
        public enum SensorFnMode
        {
            Default = 0,//Normal jump
            Sensor_Line_Mode = 1,//Scanner bar mode
            Wheel_VH_Mode = 2,//Turn wheel vertical or horizontal mode
            Gesture_Mode = 3,//Gesture mode
            Wheel_V_Mode = 4,//Vertical mode
            Wheel_H_Mode = 5,//Horizontal mode
        }
        public byte Id;//传感器参数表索引Id
        public byte ModelId;
        public uint MaxDpi;
        public byte StepDpi;
        public bool IsSupportLifted;
        /// <summary>
        /// Stored as a plain byte, not as SensorFnMode; its codes 0 to 5 match that enum's values.
        /// </summary>
        public byte FnMode; //非SMP100功能项，0-标准模式，1-条码模式，2-水平垂直滚轮模式,3-手势模式4-垂直滚轮模式5-水平滚轮模式
    }
}
