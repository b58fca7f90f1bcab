/*
 * Wireless dongle device that reads its HID connect-status report to learn which paired devices
 * are linked, then creates or removes matching DeviceBase objects. ScanDevice, both DeviceArrival
 * overloads and DeviceRemove follow one pattern: delay, read the report, re-read it while it still
 * equals the first read, clear ConnectParam, then decode the entries. ConnectParam therefore holds
 * every entry of the latest successful report, or nothing when that read failed. New devices wrap
 * this dongle's HidDevice in a HyUsbHidDeviceOHID, so they communicate through the dongle.
 */
namespace BelteTor
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Globalization;
    using System.Collections.ObjectModel;

    public class TgRTDongle : HyOHIDKeyboard, IDongle
    {
        /// <summary>
        /// ConnectablePid is virtual and returns this single-zero array unless overridden.
        /// </summary>
        private ushort[] _connectablePid = new ushort[1];
        /// <summary>
        /// Rebuilt by each scan, arrival or removal call, with one entry per report entry whatever
        /// its status.
        /// </summary>
        private List<ConnectParameter> _connectParam = new List<ConnectParameter>();

        public TgRTDongle(ushort vid, ushort pid)
            : base(vid, pid)
        {
            DevType = DeviceType.RTDongle;
            FwType = FirmwareType.TgOHID;
        }

        public TgRTDongle(ushort vid, ushort pid, object deviceObject)
            : base(vid, pid, deviceObject)
        {
            DevType = DeviceType.RTDongle;
            FwType = FirmwareType.TgOHID;
        }

        public virtual ushort[] ConnectablePid { get { return _connectablePid; } }
        public List<ConnectParameter> ConnectParam { get { return _connectParam; } set { _connectParam = value; } }

        /// <summary>
        /// Adds a new device to devices for every pair of linked entry and type whose probe Vid and
        /// Pid match, so several matching types add several devices. Each type needs a
        /// parameterless constructor for the probe and one that takes the HID wrapper.
        /// </summary>
        public void ScanDevice(ref List<DeviceBase> devices, List<Type> types, bool isFirst)
        {
            Byte[] pBuf = new Byte[128];
            Byte[] oldBuf = new Byte[128];

            HighPrecisionTimer.Delay2(1000);
            bool success = HidDevice.GetWirelessConnectStatus(ref pBuf, pBuf.Length);
            Buffer.BlockCopy(pBuf, 0, oldBuf, 0, pBuf.Length);
            // When isFirst is false, the report is re-read every 200 ms until it differs from the
            // first read, at most 8 times. The first comparison is always equal because oldBuf was
            // just copied. When isFirst is true, the first read is used as it is.
            for (int i = 0; !isFirst && (pBuf.AsEnumerable().SequenceEqual<Byte>(oldBuf.AsEnumerable())) && i < 8; i++)
            {
                success = HidDevice.GetWirelessConnectStatus(ref pBuf, pBuf.Length);
                HighPrecisionTimer.Delay2(200);
            }
            ConnectParam.Clear();
            if (success)
            {
                // Report layout: byte 0 is the entry count, then 3 bytes per entry: status, Pid
                // high byte, Pid low byte. Entry 1 starts at index 4, and bytes 0x12 and 0x34 at
                // indexes 5 and 6 give Pid 0x1234.
                int count = pBuf[0];
                int vid = 0x260D;
                for (int i = 0; i < count; i++)
                {
                    int index = i * 3 + 1;
                    ConnectParameter paramter = new ConnectParameter();
                    paramter.Status = pBuf[index];
                    paramter.Vid = 0x260D;
                    int pid = (pBuf[index + 1] << 8 | pBuf[index + 2]);
                    paramter.Pid = pid;
                    // Only entries with nonzero status create devices, but every entry is still
                    // recorded in ConnectParam.
                    if (pBuf[index] != 0)
                    {
                        foreach (var type in types)
                        {
                            // This instance is created only to read the type's Vid and Pid.
                            DeviceBase device = Activator.CreateInstance(type) as DeviceBase;
                            if (device.Vid == vid && device.Pid == pid)
                            {
                                var hidDevice = new UsbHidDevice.HyUsbHidDeviceOHID(HidDevice);
                                DeviceBase newDev = Activator.CreateInstance(type, hidDevice) as DeviceBase;
                                if (newDev is IWireless)
                                {
                                    (newDev as IWireless).DongleName = ProductName;
                                    (newDev as IWireless).DonglePath = DevicePath;
                                }
                                devices.Add(newDev);
                            }
                        }
                    }
                    ConnectParam.Add(paramter);
                }
            }
        }

        /// <summary>
        /// Waits 500 ms and always polls. device is set to a new instance of type for each matching
        /// linked entry, so the last match wins, and it stays unchanged when nothing matches.
        /// </summary>
        public virtual void DeviceArrival(ref DeviceBase device, Type type)
        {
            Byte[] pBuf = new Byte[65];
            Byte[] oldBuf = new Byte[65];

            Thread.Sleep(500);
            bool success = HidDevice.GetWirelessConnectStatus(ref pBuf, pBuf.Length);
            Buffer.BlockCopy(pBuf, 0, oldBuf, 0, pBuf.Length);
            for (int i = 0; (pBuf.AsEnumerable().SequenceEqual<Byte>(oldBuf.AsEnumerable())) && i < 8; i++)
            {
                success = HidDevice.GetWirelessConnectStatus(ref pBuf, pBuf.Length);
                HighPrecisionTimer.Delay2(200);
            }
            ConnectParam.Clear();
            if (success)
            {
                int count = pBuf[0];
                int vid = 0x260D;
                for (int i = 0; i < count; i++)
                {
                    int index = i * 3 + 1;
                    ConnectParameter paramter = new ConnectParameter();
                    paramter.Status = pBuf[index];
                    paramter.Vid = 0x260D;
                    int pid = (pBuf[index + 1] << 8 | pBuf[index + 2]);
                    paramter.Pid = pid;
                    if (pBuf[index] != 0)
                    {
                        DeviceBase deviceTemp = Activator.CreateInstance(type) as DeviceBase;
                        if (deviceTemp.Vid == vid && deviceTemp.Pid == pid)
                        {
                            var hidDevice = new UsbHidDevice.HyUsbHidDeviceOHID(HidDevice);
                            device = Activator.CreateInstance(type, hidDevice) as DeviceBase;
                        }
                    }
                    ConnectParam.Add(paramter);
                }
            }
        }

        /// <summary>
        /// Works like the single-type overload, but waits 1000 ms and tries every type in listType;
        /// the last matching pair across all entries ends up in device.
        /// </summary>
        public virtual void DeviceArrival(ref DeviceBase device, List<Type> listType)
        {
            Byte[] pBuf = new Byte[65];
            Byte[] oldBuf = new Byte[65];

            Thread.Sleep(1000);
            bool success = HidDevice.GetWirelessConnectStatus(ref pBuf, pBuf.Length);
            Buffer.BlockCopy(pBuf, 0, oldBuf, 0, pBuf.Length);
            for (int i = 0; (pBuf.AsEnumerable().SequenceEqual<Byte>(oldBuf.AsEnumerable())) && i < 8; i++)
            {
                success = HidDevice.GetWirelessConnectStatus(ref pBuf, pBuf.Length);
                HighPrecisionTimer.Delay2(200);
            }
            ConnectParam.Clear();
            if (success)
            {
                int count = pBuf[0];
                int vid = 0x260D;
                for (int i = 0; i < count; i++)
                {
                    int index = i * 3 + 1;
                    ConnectParameter paramter = new ConnectParameter();
                    paramter.Status = pBuf[index];
                    paramter.Vid = 0x260D;
                    int pid = (pBuf[index + 1] << 8 | pBuf[index + 2]);
                    paramter.Pid = pid;
                    if (pBuf[index] != 0)
                    {
                        foreach (var type in listType)
                        {
                            DeviceBase deviceTemp = Activator.CreateInstance(type) as DeviceBase;
                            if (deviceTemp.Vid == vid && deviceTemp.Pid == pid)
                            {
                                var hidDevice = new UsbHidDevice.HyUsbHidDeviceOHID(HidDevice);
                                device = Activator.CreateInstance(type, hidDevice) as DeviceBase;
                            }
                        }
                    }
                    ConnectParam.Add(paramter);
                }
            }
        }

        /// <summary>
        /// Removes devices whose entry reports status 0. Matches are only flagged while decoding
        /// and are removed afterwards through the oldDevs snapshot, so the indexes in removeFlga
        /// stay aligned with the original order while the collection shrinks.
        /// </summary>
        public void DeviceRemove(ref ObservableCollection<DeviceBase> devices, Type type)
        {
            List<bool> removeFlga = new List<bool>();
            foreach (var dev in devices)
            {
                removeFlga.Add(false);
            }
            List<DeviceBase> oldDevs = new List<DeviceBase>(devices);

            Byte[] pBuf = new Byte[65];
            Byte[] oldBuf = new Byte[65];

            Thread.Sleep(500);
            bool success = HidDevice.GetWirelessConnectStatus(ref pBuf, pBuf.Length);
            Buffer.BlockCopy(pBuf, 0, oldBuf, 0, pBuf.Length);
            for (int i = 0; (pBuf.AsEnumerable().SequenceEqual<Byte>(oldBuf.AsEnumerable())) && i < 8; i++)
            {
                success = HidDevice.GetWirelessConnectStatus(ref pBuf, pBuf.Length);
                HighPrecisionTimer.Delay2(200);
            }
            ConnectParam.Clear();
            if (success)
            {
                int count = pBuf[0];
                int vid = 0x260D;
                for (int i = 0; i < count; i++)
                {
                    int index = i * 3 + 1;
                    ConnectParameter paramter = new ConnectParameter();
                    paramter.Status = pBuf[index];
                    paramter.Vid = 0x260D;
                    int pid = (pBuf[index + 1] << 8 | pBuf[index + 2]);
                    paramter.Pid = pid;
                    if (pBuf[index] == 0)
                    {
                        DeviceBase deviceTemp = Activator.CreateInstance(type) as DeviceBase;
                        for (int j = 0; j < devices.Count; ++j)
                        {
                            // Besides Vid and Pid, the device's DevicePath must equal this
                            // dongle's DevicePath upper-cased with the invariant culture; only the
                            // first such device per entry is flagged.
                            if (devices[j].Vid == vid && devices[j].Pid == pid &&
                                 DevicePath.ToUpper(CultureInfo.InvariantCulture).CompareTo(devices[j].DevicePath) == 0)
                            {
                                removeFlga[j] = true;
                                break;
                            }
                            
                        }
                    }
                    ConnectParam.Add(paramter);
                }
            }
            for (int i = 0; i < oldDevs.Count; ++i)
            {
                if (removeFlga[i])
                {
                    devices.Remove(oldDevs[i]);
                }
            }
        }
        /// <summary>
        /// Freeing the dongle only closes its HID device.
        /// </summary>
        public override void Free()
        {
            CloseDevice();
        }
    }
}
