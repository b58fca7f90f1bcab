/*
 * Models a wireless dongle HID device that creates wireless device objects for the types it can
 * connect to and records their connection state in ConnectParam. The second constructor starts a
 * BackgroundWorker that checks once a second, through CheckActive(0), whether a wireless device is
 * connected. After two active results in a row, it raises WirelessDeviceChangedNotifycation
 * through ProgressChanged. ScanDevice and DeviceArrival store a single entry with Status 0x01, and
 * while that entry stands, the poll skips the hardware check. DeviceRemove resets Status to 0x00
 * so checks resume, and CloseDevice stops the worker before freeing the handle.
 */
using HidControl;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using ToolLibrary;
using UsbHidDevice;

namespace BelteTor
{
	/// <summary>
	/// WirelessDongle 裝置
	/// </summary>
	public class JmDongle : JmDeviceBase, IDongle
	{
		public delegate void WirelessDeviceChanged(UInt16 vid, UInt16 pid, bool isArrived = true);
		/// <summary>
		/// Raised from findDeviceBgWorker_ProgressChanged with Vid and ConnectablePid[0], and
		/// isArrived is always passed as true there.
		/// </summary>
		public WirelessDeviceChanged WirelessDeviceChangedNotifycation;

		/// <summary>
		/// One element that defaults to 0, returned by the virtual ConnectablePid. ProgressChanged
		/// reads index 0, so the array must not be empty.
		/// </summary>
		ushort[] _connectablePid = new ushort[1];
		/// <summary>
		/// Set only by StopFindDevice, and once it is true the poll loop ends and nothing here
		/// restarts it.
		/// </summary>
		bool _exitFlag = false;
		/// <summary>
		/// The poll treats exactly one entry with Status 0x01 as "already connected".
		/// </summary>
		List<ConnectParameter> _connectParam = new List<ConnectParameter>();

		BackgroundWorker _findDeviceBgWorker = new BackgroundWorker();
		AutoResetEvent _doneEvent = new AutoResetEvent(false);
		/// <summary>
		/// While true, the loop still sleeps each second but skips all checks, and the
		/// consecutive-active count keeps its value.
		/// </summary>
		bool _isPauseFind = false;

		public JmDongle(UInt16 vid, UInt16 pid)
			: base(vid, pid)
		{
			DevType = DeviceType.Dongle;
		}

		public JmDongle(UInt16 vid, UInt16 pid, object deviceObject)
			: base(vid, pid, deviceObject)
		{
			DevType = DeviceType.Dongle;
			// Only this constructor starts the background poll.
			InitFindDeviceBackgroundWorker();
		}

		public virtual UInt16[] ConnectablePid
		{
			get { return _connectablePid; }
		}

		public List<ConnectParameter> ConnectParam
		{
			set { _connectParam = value; }
			get { return _connectParam; }
		}

		public bool IsHandleValid
		{
			get { return HidDevice.IsHandleValid; }
		}


		public override bool GetFirmwareVer(ref byte[] ver)
		{
			return HidDevice.GetDongleFirmwareVer(ref ver);
		}

		/// <summary>
		/// Each type is first created with no arguments just to read its Pid and JmDevType. A match
		/// is then rebuilt around a JmUsbHidDevice that shares the dongle's HidDevice but carries
		/// that pid. It is added only when the dongle's reported cid and mid equal the device's.
		/// </summary>
		public void ScanDevice(ref List<DeviceBase> devices, List<Type> types, bool isFirst)
		{
			ConnectParam.Clear();
			bool checkActive = HidDevice.CheckActive(0x01);

			// One instance is reused, so the last matching wireless type wins. One entry is added
			// after the loop even when none matched, holding default values.
			ConnectParameter connectParam = new ConnectParameter();
			foreach (Type t in types)
			{
				JmDevice device = Activator.CreateInstance(t) as JmDevice;
				if ((device != null) && ConnectablePid.Contains(device.Pid) && (JmDevType == device.JmDevType))
				{
					JmUsbHidDevice hidDevice = new JmUsbHidDevice(HidDevice);
					hidDevice.Pid = device.Pid;

					DeviceBase dev = Activator.CreateInstance(t, hidDevice) as DeviceBase;
					IWireless wirelessDevice = dev as IWireless;
					if (wirelessDevice != null)
					{
						wirelessDevice.DongleName = ProductName;
						wirelessDevice.DonglePath = DevicePath;
						dev.IsActive = checkActive;

						connectParam.Vid = device.Vid;
						connectParam.Pid = device.Pid;
						connectParam.Status = (checkActive) ? (byte)0x01 : (byte)0x00;
					}

					byte cid = 0, mid = 0, type = 0;
					if (HidDevice.GetDeviceInfo(ref cid, ref mid, ref type) && dev is JmDevice)
					{
						if ((cid == ((JmDevice)dev).Cid) && (mid == ((JmDevice)dev).Mid))
						{
							devices.Add(dev);
						}
					}
				}
			}
			ConnectParam.Add(connectParam);
		}

		public void CheckWirelessConnect()
		{
			// The result is discarded, so this only issues the check.
			HidDevice.CheckActive(1);
		}

		/// <summary>
		/// Only when CheckActive(0x00) reports a connection does it replace ConnectParam with one
		/// connected entry and return the new wireless object through device. Otherwise device is
		/// left unchanged.
		/// </summary>
		public void DeviceArrival(ref DeviceBase device, Type type)
		{
			DeviceBase dev = Activator.CreateInstance(type) as DeviceBase;
			if (ConnectablePid.Contains(dev.Pid))
			{
				JmUsbHidDevice hidDevice = new JmUsbHidDevice(HidDevice);
				hidDevice.Pid = dev.Pid;

				if (HidDevice.CheckActive(0x00))
				{
					JmDevice wirelessHidDevice = Activator.CreateInstance(type, hidDevice) as JmDevice;
					IWireless wirelessDevice = wirelessHidDevice as IWireless;
					if (wirelessDevice != null)
					{
						ConnectParam.Clear();
						ConnectParameter connectParam = new ConnectParameter();

						wirelessDevice.DongleName = ProductName;
						wirelessDevice.DonglePath = DevicePath;

						connectParam.Vid = dev.Vid;
						connectParam.Pid = dev.Pid;
						connectParam.Status = 0x01;
						ConnectParam.Add(connectParam);
						device = wirelessHidDevice;
						device.IsActive = true;
					}
				}
			}
		}

		/// <summary>
		/// Same steps as the single-type overload, per type, so a later matching type overwrites
		/// device and ConnectParam set by an earlier one.
		/// </summary>
		public void DeviceArrival(ref DeviceBase device, List<Type> listType)
		{
			foreach (Type type in listType)
			{
				DeviceBase dev = Activator.CreateInstance(type) as DeviceBase;
				if (ConnectablePid.Contains(dev.Pid))
				{
					JmUsbHidDevice hidDevice = new JmUsbHidDevice(HidDevice);
					hidDevice.Pid = dev.Pid;

					if (HidDevice.CheckActive(0x00))
					{
						JmDevice wirelessHidDevice = Activator.CreateInstance(type, hidDevice) as JmDevice;
						IWireless wirelessDevice = wirelessHidDevice as IWireless;
						if (wirelessDevice != null)
						{
							ConnectParam.Clear();
							ConnectParameter connectParam = new ConnectParameter();

							wirelessDevice.DongleName = ProductName;
							wirelessDevice.DonglePath = DevicePath;

							connectParam.Vid = dev.Vid;
							connectParam.Pid = dev.Pid;
							connectParam.Status = 0x01;
							ConnectParam.Add(connectParam);
							device = wirelessHidDevice;
							device.IsActive = true;
						}
					}
				}
			}
		}

		/// <summary>
		/// Acts only if the first ConnectParam entry's pid matches a device in the collection and
		/// the given type's pid. It then marks that device inactive and sets Status to 0x00, which
		/// lets the poll resume hardware checks. The collection itself is not changed.
		/// </summary>
		public void DeviceRemove(ref System.Collections.ObjectModel.ObservableCollection<DeviceBase> devices, Type type)
		{
			List<bool> flags = new List<bool>();
			foreach (DeviceBase d in devices)
			{
				flags.Add(false);
			}

			List<DeviceBase> lstDev = new List<DeviceBase>(devices);
			if (ConnectParam.Count > 0)
			{
				DeviceBase devTmp = lstDev.FirstOrDefault(d => d.Pid == ConnectParam[0].Pid);
				if (devTmp != null)
				{
					if ((Activator.CreateInstance(type) as DeviceBase).Pid == devTmp.Pid)
					{
						devTmp.IsActive = false;
						// The entry is read, changed and stored back into the list so the list
						// holds the new status.
						ConnectParameter connectParam = ConnectParam[0];
						connectParam.Status = 0x00;
						ConnectParam[0] = connectParam;
					}
				}
			}
		}

		public override void Free()
		{
			CloseDevice();
		}

		public bool GetDeviceInfo(ref byte cid, ref byte mid, ref byte type)
		{
			return HidDevice.GetDeviceInfo(ref cid, ref mid, ref type);
		}

		/// <summary>
		/// 初始定時尋找裝置的背景工作
		/// </summary>
		public void InitFindDeviceBackgroundWorker()
		{
			_findDeviceBgWorker.WorkerSupportsCancellation = true;
			_findDeviceBgWorker.WorkerReportsProgress = true;
			_findDeviceBgWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(findDeviceBgWorker_DoWork);
			_findDeviceBgWorker.ProgressChanged += new ProgressChangedEventHandler(findDeviceBgWorker_ProgressChanged);
			_findDeviceBgWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(findDeviceBgWorker_RunWorkerCompleted);

			// 在背景中執行函式
			_findDeviceBgWorker.RunWorkerAsync();
		}

		public void PauseFindDevice(bool isPause)
		{
			_isPauseFind = isPause;
		}

		/// <summary>
		/// 停止找尋裝置
		/// </summary>
		private void StopFindDevice()
		{
			// Set before cancelling so the loop exits even if cancellation is not supported.
			_exitFlag = true;
			if ((_findDeviceBgWorker != null) && _findDeviceBgWorker.IsBusy)
			{
				if (_findDeviceBgWorker.WorkerSupportsCancellation)
				{
					_findDeviceBgWorker.CancelAsync();
				}

				// Blocks the caller, checking every 100 ms, until DoWork has returned.
				while (_findDeviceBgWorker.IsBusy)
				{
					HighPrecisionTimer.Delay2(100);
				}
			}
		}

		public override void CloseDevice()
		{
			// The worker is stopped first because its loop calls CheckActive on HidDevice.
			StopFindDevice();
			if (HidDevice != null)
			{
				HidDevice.Free();
				HidDevice.CloseDeviceHandle();
			}
		}

		#region 執行切換裝置連接之背景程式

		private void findDeviceBgWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			BackgroundWorker worker = sender as BackgroundWorker;
			// Counts consecutive active checks and is reset by an inactive result, by a report, or
			// while already connected.
			byte cnt = 0;
			// The loop also ends when the device handle becomes invalid.
			while (!_exitFlag && !worker.CancellationPending && IsHandleValid)
			{
				Thread.Sleep(1000);
				if (!_isPauseFind)
				{
					if ((ConnectParam.Count == 1) && (ConnectParam[0].Status == 0x01))
					{
						DebugString(string.Format("**** ConnectParam Count={0}, status={1}, device={2}"
	, ConnectParam.Count
	, ConnectParam[0].Status
	, this.ToString()));
						cnt = 0;
						continue;
					}
					
					bool bCheck = HidDevice.CheckActive(0);
					DebugString(string.Format("**** ConnectParam Count={0}, check active={1}, device={2}"
	, ConnectParam.Count
	, bCheck
	, this.ToString()));
					if (bCheck)
					{
						cnt++;
					}
					else
					{
						cnt = 0;
					}

					// Active then active gives cnt 2, so progress is reported and cnt goes back to
					// 0. Active, inactive, active never reaches 2.
					if ((cnt >= 2) && !_exitFlag)
					{
						worker.ReportProgress(1);	// 到達確認次數要求, 找到無線裝置連接
						cnt = 0;
					}
				}
			}
			DebugString(string.Format("========> findDeviceBgWorker_DoWork end, device={0}", this.ToString()));
		}

		private void findDeviceBgWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			// Progress value 1 is the only one the worker reports.
			if (e.ProgressPercentage == 1) // 找到無線裝置連接
			{
				// 通知連接無線裝置
				if (WirelessDeviceChangedNotifycation != null)
					WirelessDeviceChangedNotifycation(Vid, ConnectablePid[0], true);
			}
		}

		private void findDeviceBgWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			if (sender is BackgroundWorker)
			{
				_doneEvent.Set();
			}
		}

		#endregion
	}
}
