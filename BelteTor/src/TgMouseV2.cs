/*
 * A mouse device type with two constructors: both set the device type to Mouse, and only the one
 * taking a device object sets the picture sizes and calls Initialize.
 */
using HidControl;
using System;
using System.Windows;

namespace BelteTor
{
    public class TgMouseV2 : TgMouse
    {
        public TgMouseV2(UInt16 vid, UInt16 pid) : base(vid, pid)
        {
            DevType = DeviceType.Mouse;
        }

        public TgMouseV2(UInt16 vid, UInt16 pid, object deviceObject) : base(vid, pid, deviceObject)
        {
            DevType = DeviceType.Mouse;

            // This runs after the base constructor, so IsSupportLed reflects the base setup; every
            // side and front picture dimension becomes 450.
            if (IsSupportLed)
            {
                int sizePic = 450;
                PicWidthSide = sizePic;
                PicWidthFront = sizePic;
                PicHeightFront = sizePic;
                PicHeightSide = sizePic;
            }

            Initialize();
        }
    }
}
