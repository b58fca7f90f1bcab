/*
 * Groups the HID interface paths found under one parent device, along with the handles, file paths
 * and report lengths set for that device. Check scans DevicePath and returns true only when some
 * path contains COL05 and some path contains COL06.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace UsbHidDevice {
    public class JmDeviceInfo {
        public string ParentPath;
        public int Handle17;
        public int Handle42;
        public int FeatureReportLength;
        /// <summary>
        /// Input report length of the FilePath_17 collection, the size of its reads.
        /// </summary>
        public int InputReportLength_17;
        public string FilePath_17;
        public string FilePath_42;
        public List<String> DevicePath = new List<String>();
        public List<String> PhysicalName = new List<String>();
        public JmDeviceInfo(string parent) {

            ParentPath = parent;
        }
        public Boolean Check() {
            // Bit 0 marks COL05 and bit 1 marks COL06. A path containing both strings sets only
            // bit 0, because the else-if stops at the first match.
            Byte collectionBits = 0;
            foreach (var item in DevicePath) {
                if (item.Contains("COL05")) {
                    collectionBits |= 1;
                } else if (item.Contains("COL06")) {
                    collectionBits |= 2;
                }
            }
            return (collectionBits & 3) == 3;
        }
    }
}
