/*
 * Represents a HID device in DFU mode and fills in its identity when it is built from a raw device
 * object. The object constructor copies VID, PID and path from the wrapped HID device, then reads
 * its information block to derive a packed firmware version. It then loads each product DLL in
 * turn and looks for a DeviceBase-derived class with the same VID and PID, taking the product and
 * firmware product names from an instance of it. The search stops at the first match.
 */
using System;

using System.Reflection;
using System.Windows.Forms;
namespace BelteTor
{
    public class HyOHIDDFU : HyOHIDDeviceBase
    {
        /// <summary>
        /// Set only by the object constructor when a matching product class is found; otherwise it
        /// stays null.
        /// </summary>
        string _fwProductName;
        public override string FwProductName
        {
            get
            {
                return _fwProductName;
            }
        }
        #region Initializing
        public HyOHIDDFU()
            : base()
        {
            DevType = DeviceType.Dfu;
        }
        /// <summary>
        /// Expects deviceObject to be a UsbHidDevice.HyUsbHidDeviceOHID, whose Vid, Pid and
        /// FilePath are read right away.
        /// </summary>
        public HyOHIDDFU(Object deviceObject)
            : base()
        {
            DevType = DeviceType.Dfu;
            HidDevice = deviceObject as UsbHidDevice.HyUsbHidDeviceOHID;
            Vid = HidDevice.Vid;
            Pid = HidDevice.Pid;
            DevicePath = HidDevice.FilePath;

            byte[] tmp;
            // If the information block cannot be read, both the version and the product-name
            // search are skipped.
            if (HidDevice.GetDeviceInformation(out tmp))
            {
                byte[] version;
                byte[] serialNumber;
                byte bSN;
                HidDevice.AnalyzeInformationData(tmp,
                    out version, out serialNumber, out bSN);
                if (0x00 != bSN)
                {
                    // Packs three bytes big-end first, e.g. 1, 2, 3 gives 0x010203 = 66051; left
                    // unset when bSN is zero.
                    FwVersion = (version[0] << 16) | (version[1] << 8) | version[2];
                }
               
                bool bProductNameFound = false;
                foreach (string productDllPath in ProductDllPaths)
                {
                    try
                    {
                        // 載入DLL
                        Assembly asm = Assembly.LoadFrom(productDllPath);
                        if (null != asm)
                        {
                            // 一一比對類別中宣告的VID與PID是否相同
                            // 使用 GetTypes 是指取得 DLL 中宣告的所有類別名稱
                            foreach (Type type in asm.GetTypes())
                            {
                                Type tmpType = type;
                                // Stops at DeviceBase or at the first type in the chain
                                // implementing IWireless or IBluetooth, so only classes reaching
                                // DeviceBase with no such interface along the way qualify.
                                while (null != tmpType.BaseType)
                                {
                                    if (typeof(DeviceBase) == tmpType)
                                    {
                                        break;
                                    }
                                    else if ((null != tmpType.GetInterface("IWireless"))
                                        || (null != tmpType.GetInterface("IBluetooth")))
                                    {
                                        break;
                                    }
                                    tmpType = tmpType.BaseType;
                                }
                                if (tmpType == typeof(DeviceBase))
                                {
                                    // 實體化 DLL 的類別
                                    DeviceBase obj = Activator.CreateInstance(type) as DeviceBase;
                                    // The first class in DLL and type order whose VID and PID
                                    // match this device wins.
                                    if ((obj.Vid == Vid) && (obj.Pid == Pid))
                                    {
                                        ProductName = string.Format("{0}", obj.ProductName);
                                        _fwProductName = string.Format("{0}", obj.FwProductName);
                                        bProductNameFound = true;
                                        break;
                                    }
                                }
                            }
                            if (bProductNameFound)
                            {
                                break;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        DebugString(string.Format("{0}", ex.Message));
                        // Rethrowing after logging ends the constructor, so no later DLL is tried.
                        throw;
                    }
                }
            }
        }
        #endregion Initializing
    }
}
