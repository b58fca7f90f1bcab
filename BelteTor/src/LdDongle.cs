/*
 * Wraps a USB HID wireless dongle and turns it into wireless device objects. The scan and arrival
 * methods make a throwaway instance of each candidate type to read its Pid and keep only types
 * whose Pid is in ConnectablePid. For each kept type they build the real device around an
 * LdUsbHidDevice that shares this dongle's HidDevice in wireless report mode. Each of these
 * methods first clears ConnectParam and, while the dongle answers CheckDeviceActive, appends
 * exactly one ConnectParameter. DeviceRemove drops the matching wireless devices from a collection
 * once the dongle stops answering.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UsbHidDevice;

namespace BelteTor
{
    public class LdDongle : LdDeviceBase, IDongle
    {
        /// <summary>
        /// 無線適配器插拔狀態改變
        /// </summary>
        /// <param name="vid">Vid</param>
        /// <param name="pid">Pid</param>
        public delegate void WirelessDeviceChanged(ushort vid, ushort pid);
        /// <summary>
        /// 無線適配器插拔狀態改變
        /// </summary>
        public WirelessDeviceChanged WirelessDeviceChangedNotifycation;

        /// <summary>
        /// Backing list for ConnectParam; the setter replaces it, and the scan and arrival methods
        /// clear and refill it on every call.
        /// </summary>
        private List<ConnectParameter> _connectParam = new List<ConnectParameter>();

        public LdDongle(UInt16 vid, UInt16 pid) : base(vid, pid)
        {
            DevType = DeviceType.Dongle;
        }

        public LdDongle(UInt16 vid, UInt16 pid, object deviceObject) : base(vid, pid, deviceObject)
        {
            DevType = DeviceType.Dongle;
        }

        /// <summary>
        /// 無線適配器可連接的有線設備PID
        /// </summary>
        public virtual UInt16[] ConnectablePid { get; }

        /// <summary>
        /// 連接設備參數
        /// </summary>
        public List<ConnectParameter> ConnectParam
        {
            get
            {
                return _connectParam;
            }
            set
            {
                _connectParam = value;
            }
        }

        /// <summary>
        /// 檢查HandleValid,用來確認設備是否插入
        /// </summary>
        public bool IsHandleValid { get { return HidDevice.IsHandleValid; } }

        /// <summary>
        /// 獲取主固件Ver
        /// </summary>
        /// <param name="ver">返回Ver值</param>
        /// <returns>成功返回true,失敗返回false</returns>
        public override bool GetFirmwareVer(ref byte[] ver)
        {
            return HidDevice.GetDongleFirmwareVer(ref ver);
        }
        /// <summary>
        /// 適配器掃描到無線設備
        /// </summary>
        /// <param name="devices">設備列表</param>
        /// <param name="types">無線設備類型</param>
        /// <param name="isFirst">是否首次掃描</param>
        public void ScanDevice(ref List<DeviceBase> devices, List<Type> types, bool isFirst)
        {
            // Cleared before the activity check, so an inactive dongle leaves ConnectParam empty.
            ConnectParam.Clear();

            if (HidDevice.CheckDeviceActive())
            {
                // One object serves the whole loop: each IWireless match overwrites its Vid, Pid
                // and Status, so the last match wins, and with no match it is still added with
                // default values.
                ConnectParameter conParam = new ConnectParameter();

                foreach (Type typeItem in types)
                {
                    // Probe built with the parameterless constructor, used only to read Pid and
                    // LdDevType; a type that is not an LdDevice gives null and is skipped.
                    LdDevice ldDevice = Activator.CreateInstance(typeItem) as LdDevice;

                    // Besides a connectable Pid, the candidate must report the same LdDevType as
                    // this dongle.
                    if (ldDevice != null && ConnectablePid.Contains(ldDevice.Pid) && LdDevType == ldDevice.LdDevType)
                    {
                        // The wrapper reuses this dongle's HidDevice, with the wireless report
                        // mode and the candidate's Pid set on it.
                        LdUsbHidDevice ldHidDevice = new LdUsbHidDevice(HidDevice);

                        ldHidDevice.ModeId = LdUsbHidDevice.DeviceReportModeID.Wireless;

                        ldHidDevice.Pid = ldDevice.Pid;

                        // Needs a constructor taking an LdUsbHidDevice; the result is added to
                        // devices even when it is not IWireless, but then conParam stays
                        // untouched.
                        DeviceBase device = Activator.CreateInstance(typeItem, ldHidDevice) as DeviceBase;

                        if (device is IWireless w)
                        {
                            w.DongleName = ProductName;
                            w.DonglePath = DevicePath;

                            conParam.Vid = ldDevice.Vid;
                            conParam.Pid = ldDevice.Pid;
                            conParam.Status = 1;
                        }

                        devices.Add(device);
                    }
                }

                ConnectParam.Add(conParam);
            }
        }

        /// <summary>
        /// 適配器插入設備
        /// </summary>
        /// <param name="device">設備</param>
        /// <param name="type">無線設備類型</param>
        public void DeviceArrival(ref DeviceBase device, Type type)
        {
            ConnectParam.Clear();

            if (HidDevice.CheckDeviceActive())
            {
                ConnectParameter conParam = new ConnectParameter();

                DeviceBase wlDevice = Activator.CreateInstance(type) as DeviceBase;

                // Unlike ScanDevice, no LdDevType comparison is made here, only the Pid check.
                if (ConnectablePid.Contains(wlDevice.Pid))
                {
                    LdUsbHidDevice ldHidDevice = new LdUsbHidDevice(HidDevice);

                    ldHidDevice.ModeId = LdUsbHidDevice.DeviceReportModeID.Wireless;

                    ldHidDevice.Pid = wlDevice.Pid;

                    device = Activator.CreateInstance(type, ldHidDevice) as DeviceBase;

                    if (device is IWireless w)
                    {
                        w.DongleName = ProductName;
                        w.DonglePath = DevicePath;

                        conParam.Vid = wlDevice.Vid;
                        conParam.Pid = wlDevice.Pid;
                        conParam.Status = 1;
                    }
                }

                ConnectParam.Add(conParam);
            }
        }

        /// <summary>
        /// Tries every type in listType; device is reassigned on each match, so the last matching
        /// type wins, and with no match the caller's reference is left as passed.
        /// </summary>
        public void DeviceArrival(ref DeviceBase device, List<Type> listType)
        {
            ConnectParam.Clear();

            if (HidDevice.CheckDeviceActive())
            {
                ConnectParameter conParam = new ConnectParameter();

                foreach (Type type in listType)
                {
                    DeviceBase wlDevice = Activator.CreateInstance(type) as DeviceBase;

                    if (ConnectablePid.Contains(wlDevice.Pid))
                    {
                        LdUsbHidDevice ldHidDevice = new LdUsbHidDevice(HidDevice);

                        ldHidDevice.ModeId = LdUsbHidDevice.DeviceReportModeID.Wireless;

                        ldHidDevice.Pid = wlDevice.Pid;

                        device = Activator.CreateInstance(type, ldHidDevice) as DeviceBase;

                        if (device is IWireless w)
                        {
                            w.DongleName = ProductName;
                            w.DonglePath = DevicePath;

                            conParam.Vid = wlDevice.Vid;
                            conParam.Pid = wlDevice.Pid;
                            conParam.Status = 1;
                        }
                    }
                }

                ConnectParam.Add(conParam);
            }
        }


        /// <summary>
        /// 適配器移除設備
        /// </summary>
        /// <param name="devices">設備列表</param>
        /// <param name="type">無線設備類型</param>
        public void DeviceRemove(ref ObservableCollection<DeviceBase> devices, Type type)
        {
            // Walks a snapshot so that removing items from devices does not shift the indices
            // being iterated.
            List<DeviceBase> deviceList = new List<DeviceBase>(devices);

            // Removal only happens once the dongle no longer answers as active; while it is active
            // the collection is left unchanged.
            if (!HidDevice.CheckDeviceActive())
            {
                for (int i = 0; i < deviceList.Count; i++)
                {
                    // Every ConnectablePid entry is matched, so wireless devices created for any
                    // Pid in the array are removed.
                    if (deviceList[i] is IWireless && ConnectablePid.Contains(deviceList[i].Pid))
                    {
                        devices.Remove(deviceList[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Releasing a dongle just closes its HID device.
        /// </summary>
        public override void Free()
        {
            CloseDevice();
        }

        #region 查询无线设备状态
        /// <summary>
        /// 获取连接的无线设备状态
        /// </summary>
        /// <param name="cid">连接标志ID</param>
        /// <param name="mid">支持的模式ID</param>
        /// <param name="type">固件类型</param>
        /// <returns>成功返回true,失败返回false</returns>
        public bool GetDeviceInfo(ref byte cid, ref byte mid, ref byte type)
        {
            // The three ref bytes are passed straight to the HID layer to be filled in, and its
            // success flag is returned as is.
            return HidDevice.GetDeviceInfo(ref cid, ref mid, ref type);
        }
        #endregion           
    }
}
