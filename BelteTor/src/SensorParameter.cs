/*
 * Describes one sensor as a serializable record holding its model, DPI range and step, feature
 * flags and function mode, with enums naming the models and modes.
 */
using System;
using BelteTor;
using System.Windows.Forms;

namespace BelteTor
{
    [Serializable]
    public class SensorParameter
    {
        public enum SensorModelIndex : byte
        {
            Unkown = 0x00,
            PMW3050 = 0x01,
            PMW4095 = 0x02,
            PMW3336 = 0x03,
            PMW3337 = 0x04,
            PMW3360 = 0x05,
            PMW3389 = 0x06,
            PMW3390 = 0x07,
            PMW3335 = 0x08,
            PMW3330 = 0x09,
            PMW3327 = 0x0a,
            PMW3325 = 0x0b,
            PAW3395 = 0x0c,
        }
        public enum SensorFnMode
        {
            Default = 0x00,
            Sensor_Line_Mode = 0x01,
            Wheel_VH_Mode = 0x02,
            Gesture_Mode = 0x03,
            Wheel_V_Mode = 0x04,
            Wheel_H_Mode = 0x05
        }
        public byte Id;
        /// <summary>
        /// A raw byte, so it is cast to and from SensorModelIndex, which is byte-based.
        /// </summary>
        public byte ModelId;
        public uint MinDpi;
        public uint MaxDpi;
        public byte StepDpi;
        public bool IsSupportLifted;
        public bool IsSeparetXY;
        public bool IsSupportSensorAdjust;
        /// <summary>
        /// A raw byte, not a SensorFnMode, so it is cast both ways; that enum's values 0 to 5 fit.
        /// </summary>
        public byte FnMode;
    }
}
