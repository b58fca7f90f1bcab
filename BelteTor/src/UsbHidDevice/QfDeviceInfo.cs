/*
 * Holds the state of one HID device under a parent path: separate read and write handles and
 * paths, collected paths and names, and report and usage values.
 */
using System.Collections.Generic;

namespace UsbHidDevice
{
    public class QfDeviceInfo
    {
        public string ParentPath;
        public int HandleWrite;
        public int HandleRead;
        public string DevicePathWrite;
        public string DevicePathRead;
        public List<string> DevicePath = new List<string>();
        public List<string> PhysicalName = new List<string>();

        public int FeatureReportLength = 0;
        public int InputReportLength = 0;

        public ushort UsagePage = 0;
        public ushort Usage = 0;

        public QfDeviceInfo(string parent)
        {
            ParentPath = parent;
        }

        /// <summary>
        /// True only when both handles are nonzero, so one open handle alone fails.
        /// </summary>
        public bool Check()
        {
            return ((HandleWrite != 0) && (HandleRead != 0));
        }
    }
}
