using System;
using System.Linq;

namespace BelteTor
{
    /// <summary>
    /// The Hy and HyOHID part of a region's LED setting (ProfileLedParam.HyLed): the control
    /// byte, the sleep settings, the static colour index and the colour frames read and written
    /// by GetLedEffect / SetLedEffect. BackColor holds 4 bytes and Colors 8 colours of 4 bytes.
    /// </summary>
    [Serializable]
    public class HyLedParam
    {
        public byte ControlByte;
        public byte SleepTime;
        public byte LedOn;
        public byte SleepOn;
        public byte ColorId;
        public byte[] BackColor = new byte[4];
        public byte[] Colors = new byte[32];

        /// <summary>
        /// Like ProfileLedParam.Compare, the sleep fields and the colour index are left out.
        /// </summary>
        public bool Compare(HyLedParam param)
        {
            return this.ControlByte == param.ControlByte
                && this.BackColor.SequenceEqual(param.BackColor)
                && this.Colors.SequenceEqual(param.Colors);
        }

        public void Copy(HyLedParam param)
        {
            this.ControlByte = param.ControlByte;
            this.SleepTime = param.SleepTime;
            this.LedOn = param.LedOn;
            this.SleepOn = param.SleepOn;
            this.ColorId = param.ColorId;
            // New arrays, so later edits to the source don't reach this entry.
            this.BackColor = (byte[])param.BackColor.Clone();
            this.Colors = (byte[])param.Colors.Clone();
        }
    }
}
