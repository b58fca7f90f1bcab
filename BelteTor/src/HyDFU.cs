/*
 * Builds a device record for a HID device in DFU mode, copying its VID, PID and path, and reading
 * its firmware version from the device information report. It then scans each assembly in
 * ProductDllPaths for a device type with the same VID and PID and takes that type's product and
 * firmware product names. The search runs only when the device information can be read.
 */
using System;
using System.Reflection;
using System.Resources;
using System.Windows;

using UsbHidDevice;

namespace BelteTor
{
    public class HyDFU : HyDeviceBase
    {
        /// <summary>
        /// 固件产品名称
        /// </summary>
        private string _fwProductName;
        /// <summary>
        /// 固件产品名称
        /// </summary>
        public override string FwProductName
        {
            get { return _fwProductName; }
        }

        public HyDFU()
        {
            DevType = DeviceType.Dfu;
        }
        public HyDFU(object deviceObject)
        {
            DevType = DeviceType.Dfu;

            // deviceObject must be a HyUsbHidDevice; any other object leaves HidDevice null and
            // the next line throws.
            HidDevice = deviceObject as HyUsbHidDevice;
            Vid = HidDevice.Vid;
            Pid = HidDevice.Pid;
            DevicePath = HidDevice.FilePath;

            byte[] inputBuffer;
            if (HidDevice.GetDeviceInformation(out inputBuffer))
            {
                byte[] dongleModelNo;
                byte[] productModelNo;
                byte version;
                HidDevice.AnalyzeInformationData(inputBuffer, out dongleModelNo,
                    out productModelNo, out version);
                if (version != 0)
                {
                    // Packs the first three bytes high to low into one number, e.g. 0x01, 0x02,
                    // 0x03 gives 0x010203; a zero version byte leaves FwVersion unchanged.
                    FwVersion = dongleModelNo[0] << 16 | dongleModelNo[1] << 8 | dongleModelNo[2];
                }

                var isFound = false;
                foreach (var productDllPath in ProductDllPaths)
                {
                    try
                    {
                        var assembly = Assembly.LoadFrom(productDllPath);
                        if (null != assembly)
                        {
                            foreach (var type in assembly.GetTypes())
                            {
                                var temp = type;
                                // Walks up the base chain and stops at DeviceBase, at the root, or
                                // at a type with IWireless or IBluetooth, so only DeviceBase
                                // descendants with neither interface are candidates.
                                while (null != temp.BaseType
                                    && temp != typeof(DeviceBase)
                                    && null == temp.GetInterface(nameof(IWireless))
                                    && null == temp.GetInterface(nameof(IBluetooth)))
                                {
                                    temp = temp.BaseType;
                                }
                                if (temp == typeof(DeviceBase))
                                {
                                    var obj = Activator.CreateInstance(type) as DeviceBase;
                                    // Each candidate is built with its parameterless constructor,
                                    // and the first VID/PID match ends both loops; with no match
                                    // the names stay unset.
                                    if (obj.Vid == Vid && obj.Pid == Pid)
                                    {
                                        ProductName = $"{obj.ProductName}";
                                        _fwProductName = $"{obj.FwProductName}";
                                        isFound = true;
                                        break;
                                    }
                                }
                            }
                            if (isFound)
                            {
                                break;
                            }
                        }
                        continue;
                    }
                    catch (Exception ex)
                    {
                        // Any load, type or construction error is logged and rethrown, so one
                        // failing assembly aborts the constructor.
                        DebugString($"{ex.Message}");
                        throw;
                    }
                }
            }
        }
    }
}
