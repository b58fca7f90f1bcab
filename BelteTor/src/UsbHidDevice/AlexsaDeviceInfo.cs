/*
 * Holds the paths and names gathered under one parent device path and checks whether three
 * particular collections are all present.
 */
using System;
using System.Collections.Generic;

namespace UsbHidDevice
{
    public class AlexsaDeviceInfo
    {
        public string ParentPath;
        public List<string> DevicePath = new List<string>();
        public List<string> PhysicalName = new List<string>();
        public int Handle513, Handle5132, Handle8;
        public int FeatureReportLength;

        public AlexsaDeviceInfo(string parent)
        {
            ParentPath = parent;
        }

        public bool Check()
        {
            // COL06, COL03 and COL04 set bits 1, 2 and 4; because of the else-if chain, a path
            // matching several sets only the first bit.
            var foundCollections = (byte)0;
            foreach (var item in DevicePath)
                if (item.Contains("COL06"))
                    foundCollections |= 1;
                else if (item.Contains("COL03"))
                    foundCollections |= 2;
                else if (item.Contains("COL04"))
                    foundCollections |= 4;

            // Paths with only COL03 and COL04 give 6, which fails.
            return (foundCollections & 7) == 7;
        }
    }
}
