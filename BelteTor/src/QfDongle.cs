using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using UsbHidDevice;

namespace BelteTor
{
    /// <summary>
    /// Wireless receiver of the Qf family, the twin of JmDongle on QfDeviceBase: it finds the
    /// wireless Qf devices it reaches, builds them on its own HID handle, and reports their
    /// arrival (its poll) and removal (QfDeviceBase's device notification) through
    /// WirelessDeviceChangedNotifycation. Concrete receivers derive from it in the product DLLs.
    /// </summary>
    public class QfDongle : QfDeviceBase, IDongle
    {
        #region 成员，属性
        /// <summary>
        /// Same delegate as JmDongle's: (receiver vid, device pid, arrived or removed).
        /// </summary>
        public JmDongle.WirelessDeviceChanged WirelessDeviceChangedNotifycation;

        /// <summary>
        /// ConnectablePid[0] is read when a connection is reported, so an override must return at
        /// least one entry.
        /// </summary>
        ushort[] _connectablePid = new ushort[1];
        List<ConnectParameter> _connectParam = new List<ConnectParameter>();
        bool _exitFlag = false;
        BackgroundWorker _findDeviceBgWorker = new BackgroundWorker();
        #endregion

        #region 构造函数
        public QfDongle(ushort vid, ushort pid) : base(vid, pid)
        {
            DevType = DeviceType.Dongle;
        }
        /// <summary>
        /// Only this constructor opens the receiver, so only it starts the background poll.
        /// </summary>
        public QfDongle(ushort vid, ushort pid, object deviceObject) : base(vid, pid, deviceObject)
        {
            DevType = DeviceType.Dongle;
            InitFindDeviceBackgroundWorker();
        }
        #endregion

        #region IDongle
        public virtual ushort[] ConnectablePid
        {
            get { return _connectablePid; }
        }
        public List<ConnectParameter> ConnectParam
        {
            get { return _connectParam; }
            set { _connectParam = value; }
        }
        /// <summary>
        /// As JmDongle: ConnectParam is rebuilt as exactly one entry, the last matching wireless
        /// type sets it, and a device is added only when the cid and mid the receiver reads match
        /// its own.
        /// </summary>
        public void ScanDevice(ref List<DeviceBase> devices, List<Type> types, bool isFirst)
        {
            ConnectParam.Clear();
            bool checkActive = HidDevice.CheckActive(0x01);
            ConnectParameter connectParam = new ConnectParameter();
            byte cid = 0, mid = 0, type = 0;
            bool hasInfo = HidDevice.GetDeviceInfo(ref cid, ref mid, ref type);
            foreach (Type t in types)
            {
                QfDeviceBase device = Activator.CreateInstance(t) as QfDeviceBase;
                if ((device != null) && ConnectablePid.Contains(device.Pid) && (QfDevType == device.QfDevType))
                {
                    QfDeviceBase dev = CreateWirelessDevice(t, device.Pid);
                    if (dev is IWireless)
                    {
                        dev.IsActive = checkActive;
                        connectParam.Vid = device.Vid;
                        connectParam.Pid = device.Pid;
                        connectParam.Status = checkActive ? 0x01 : 0x00;
                    }
                    if (hasInfo && (dev != null) && (cid == dev.Cid) && (mid == dev.Mid))
                    {
                        devices.Add(dev);
                    }
                }
            }
            ConnectParam.Add(connectParam);
        }
        /// <summary>
        /// The device is replaced only for an IWireless type whose Pid is connectable while the
        /// receiver reports a link. ConnectParam then holds one entry with status 0x01, which
        /// stops the poll from reporting again.
        /// </summary>
        public void DeviceArrival(ref DeviceBase device, Type type)
        {
            DeviceBase template = Activator.CreateInstance(type) as DeviceBase;
            if (ConnectablePid.Contains(template.Pid) && HidDevice.CheckActive(0x00))
            {
                QfDeviceBase dev = CreateWirelessDevice(type, template.Pid);
                if (dev is IWireless)
                {
                    ConnectParameter connectParam = new ConnectParameter();
                    connectParam.Vid = template.Vid;
                    connectParam.Pid = template.Pid;
                    connectParam.Status = 0x01;
                    ConnectParam.Clear();
                    ConnectParam.Add(connectParam);
                    device = dev;
                    device.IsActive = true;
                }
            }
        }
        /// <summary>
        /// Marks the connected device inactive and its entry disconnected; the list itself is
        /// left as it is.
        /// </summary>
        public void DeviceRemove(ref ObservableCollection<DeviceBase> devices, Type type)
        {
            if (ConnectParam.Count > 0)
            {
                int pid = ConnectParam[0].Pid;
                DeviceBase dev = devices.FirstOrDefault(d => d.Pid == pid);
                if ((dev != null) && ((Activator.CreateInstance(type) as DeviceBase).Pid == dev.Pid))
                {
                    dev.IsActive = false;
                    ConnectParameter connectParam = ConnectParam[0];
                    connectParam.Status = 0x00;
                    ConnectParam[0] = connectParam;
                }
            }
        }
        #endregion

        #region 函数
        public override bool GetFirmwareVer(ref byte[] ver)
        {
            return HidDevice.GetDongleFirmwareVer(ref ver);
        }
        /// <summary>
        /// The wireless device talks through a copy of the receiver's HID object that carries
        /// its own Pid.
        /// </summary>
        private QfDeviceBase CreateWirelessDevice(Type type, ushort pid)
        {
            JmUsbHidDevice hidDevice = new JmUsbHidDevice(HidDevice);
            hidDevice.Pid = pid;
            QfDeviceBase dev = Activator.CreateInstance(type, hidDevice) as QfDeviceBase;
            IWireless wirelessDevice = dev as IWireless;
            if (wirelessDevice != null)
            {
                wirelessDevice.DongleName = ProductName;
                wirelessDevice.DonglePath = DevicePath;
            }
            return dev;
        }
        /// <summary>
        /// A receiver holds no profiles: freeing only closes it.
        /// </summary>
        public override void Free()
        {
            CloseDevice();
        }
        public override void CloseDevice()
        {
            // Stop the poll first so it cannot use the handle after it is freed and closed.
            StopFindDevice();
            if (HidDevice != null)
            {
                HidDevice.Free();
                HidDevice.CloseDeviceHandle();
            }
        }
        #endregion

        #region 执行切换装置连接之背景程式
        private void InitFindDeviceBackgroundWorker()
        {
            _findDeviceBgWorker.WorkerSupportsCancellation = true;
            _findDeviceBgWorker.WorkerReportsProgress = true;
            _findDeviceBgWorker.DoWork += findDeviceBgWorker_DoWork;
            _findDeviceBgWorker.ProgressChanged += findDeviceBgWorker_ProgressChanged;
            _findDeviceBgWorker.RunWorkerAsync();
        }
        private void StopFindDevice()
        {
            _exitFlag = true;
            if (_findDeviceBgWorker.IsBusy)
            {
                _findDeviceBgWorker.CancelAsync();
                while (_findDeviceBgWorker.IsBusy)
                {
                    HighPrecisionTimer.Delay2(100);
                }
            }
        }
        /// <summary>
        /// Polls the receiver each second while no device is recorded as connected; two linked
        /// answers in a row report an arrival.
        /// </summary>
        private void findDeviceBgWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            byte cnt = 0;
            while (!_exitFlag && !worker.CancellationPending && HidDevice.IsHandleValid)
            {
                Thread.Sleep(1000);
                if ((ConnectParam.Count == 1) && (ConnectParam[0].Status == 0x01))
                {
                    cnt = 0;
                    continue;
                }
                cnt = HidDevice.CheckActive(0) ? (byte)(cnt + 1) : (byte)0;
                if ((cnt >= 2) && !_exitFlag)
                {
                    worker.ReportProgress(1);   // 找到无线装置连接
                    cnt = 0;
                }
            }
        }
        private void findDeviceBgWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (WirelessDeviceChangedNotifycation != null)
            {
                WirelessDeviceChangedNotifycation(Vid, ConnectablePid[0], true);
            }
        }
        #endregion
    }
}
