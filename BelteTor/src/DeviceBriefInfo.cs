/*
 * Plain value type bundling three 32-bit fields, Vidpid, Version and FwVersion, which are set
 * together by the constructor or assigned one by one.
 */
using System;

namespace BelteTor
{
    public struct DeviceBriefInfo
    {
        public UInt32 Vidpid;
        public UInt32 Version;
        public UInt32 FwVersion;

        public DeviceBriefInfo(UInt32 vidpid, UInt32 version, UInt32 fwVersion)
        {
            Vidpid      =   vidpid;
            Version     =   version;
            FwVersion   =   fwVersion;
        }
    }
}
