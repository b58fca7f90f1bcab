namespace BelteTor
{
    /// <summary>
    /// Battery helpers for the families whose HID class has the battery status command.
    /// </summary>
    public static class BatteryInterface
    {
        /// <summary>
        /// Reads the battery status from the device and keeps level and status on it
        /// (IBattery.BatteryLevel, BatteryStatus). The four fields of the reply come back in the
        /// order the device sends them: status, current level, maximum level, critical level.
        /// Returns false, changing nothing, when the read fails or the family has no such command.
        /// </summary>
        public static bool GetBattery<T>(this T battery, ref byte status, ref byte currLevel, ref byte maxLevel, ref byte criticalLevel) where T : IBattery
        {
            bool result = false;
            byte s = 0, curr = 0, max = 0, critical = 0;
            TgDeviceBase tgDevice = battery as TgDeviceBase;
            HyOHIDDeviceBase hyOhidDevice = battery as HyOHIDDeviceBase;
            if (tgDevice != null && tgDevice.HidDevice != null)
            {
                result = tgDevice.HidDevice.GetBatStatus(ref s, ref curr, ref max, ref critical);
            }
            else if (hyOhidDevice != null && hyOhidDevice.HidDevice != null)
            {
                result = hyOhidDevice.HidDevice.GetBatteryStatus(ref s, ref curr, ref max, ref critical);
            }

            if (result)
            {
                status = s;
                currLevel = curr;
                maxLevel = max;
                criticalLevel = critical;
                battery.BatteryStatus = s;
                battery.BatteryLevel = curr;
            }
            return result;
        }
    }
}
