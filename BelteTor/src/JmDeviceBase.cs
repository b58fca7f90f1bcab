/*
 * Adapts the generic DeviceBase model to HID devices that run JM firmware, sending every device
 * call through a wrapped JmUsbHidDevice. It converts between the application's button function ids
 * and the firmware's 4-byte assignment records and key sequences, and encodes macros into the
 * firmware buffer layout. Profiles are loaded from disk and device memory into ObscProfiles, with
 * a cloned ObscProfileBackup kept for change detection. CreateDataDirectory must run before
 * profile loading or selection, because both read or write the Ini file it creates. SaveProfiles
 * compares the backup against device memory before writing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;
using ToolLibrary;
using UsbHidDevice;

namespace BelteTor
{
	#region JmDeviceBase:基类
	/// <summary>
	/// The base versions of GetMemorryProfile, SetKeyButtonDefault, SetParamWithoutKeyButton and
	/// SaveMemorryProfileFunction return false or do nothing. On a plain JmDeviceBase, loading and
	/// saving therefore never read or write device memory, and subclasses supply that behaviour.
	/// </summary>
	public class JmDeviceBase : DeviceBase
	{
		#region 参数
		/// <summary>
		/// Only the three-argument constructor assigns this, through Initialize. With the other
		/// constructors it stays null until set from outside, and every method that forwards to it
		/// needs it assigned first.
		/// </summary>
		public JmUsbHidDevice HidDevice;
		/// <summary>
		/// Macro button key codes are offset by this value. StandarJmMacro subtracts it to get a
		/// bit index.
		/// </summary>
		protected const int MAX_REGION = 256;
		#endregion
		public JmDeviceBase() : base() { FwType = FirmwareType.Jm; }
		public JmDeviceBase(ushort vid, ushort pid) : base(vid, pid) { FwType = FirmwareType.Jm; }
		/// <summary>
		/// Initialize also sets FwType, so every constructor leaves the device marked as Jm
		/// firmware.
		/// </summary>
		public JmDeviceBase(ushort vid, ushort pid, object deviceObject) :base(vid,pid,deviceObject) { Initialize(deviceObject); }
		public virtual byte Cid { get; }
		public virtual byte Mid { get; }
		public virtual byte JmDevType { get; }
		/// <summary>
		/// With the default of one slot, the slot-switching branch in SaveProfiles_backup never
		/// runs. It needs a subclass that reports more than one slot.
		/// </summary>
		public override uint MAX_MEMORY_PROFILE { get { return 1; } }
		public override string FwUpdateTool => "LANBERIO_Device_FirmwareUpdater_Jm.exe";
		private void Initialize(object deviceObject)
		{
			FwType = FirmwareType.Jm;
			HidDevice = deviceObject as JmUsbHidDevice;
			// VID and PID become four uppercase hex digits each; for example vid 0x1234 and pid
			// 0x00AB give "123400AB". CreateDataDirectory uses this string as the per-device
			// folder name.
			SerialNumber = string.Format("{0:X4}{1:X4}", HidDevice.Vid, HidDevice.Pid);
			byte[] buf = new byte[0x80];
			// Dongles register the notification callback with the flag true and wired devices with
			// false. Wireless devices that are not dongles do not register here at all.
			if (this is IDongle)
			{
				HidDevice.InitHidUsbController(DeviceNotification, true);
			}
			else if (!(this is IWireless))
			{
				HidDevice.InitHidUsbController(DeviceNotification, false);
			}
			// The device type code is 0 for JmMouse and 1 for JmKeyboard. Other subclasses do not
			// set it here.
			if (this is JmMouse)
			{
				HidDevice.SetDevType(0);
			}
			else if (this is JmKeyboard)
			{
				HidDevice.SetDevType(1);
			}
			// The version is read big-endian from the first two bytes; buf[0]=0x01 and buf[1]=0x23
			// give 0x0123. If the read fails, FwVersion keeps its previous value.
			if (GetFirmwareVer(ref buf))
			{
				FwVersion = (ushort)(buf[0] << 8 | buf[1]);
			}
			ProductInfo = HidDevice.ProductName;
		}
		public Action<ushort, ushort> DeviceNotificationAction;
		/// <summary>
		/// This callback receives every report the controller passes on. It acts only when this
		/// object is a JmDongle.
		/// </summary>
		public void DeviceNotification(byte[] data)
		{
			// Only the receiver's link-lost report (0x09, EEPROM_DEVICE_LIST 3, byte 6 = 0) removes
			// the connected devices; late replies and link-up reports come here too.
			if(this is JmDongle && data[0] == 0x09 && data[1] == 0x03 && data[6] == 0)
			{
				JmDongle dongle =(JmDongle)this;
				if(dongle.WirelessDeviceChangedNotifycation!=null)
				{
					// Each connection entry whose Status is 1 is reported with the dongle's Vid,
					// the entry's Pid and false. Status itself is not changed here, so
					// ConnectParam is left as it was.
					foreach (var item in dongle.ConnectParam)
					{
						if (item.Status == 1)
						{
							dongle.WirelessDeviceChangedNotifycation(Vid, (ushort)item.Pid,false);
						}
					}
				}
			}
		}
		/// <summary>
		/// Initialize passes a 0x80-byte buffer and reads only its first two bytes.
		/// </summary>
		public virtual bool GetFirmwareVer(ref byte[] ver) { return HidDevice.GetFirmwareVer(ref ver); }
		public bool CheckActive() { return HidDevice.CheckActive(1); }
		public bool CheckActive2() { return HidDevice.CheckActive2(1); }
		/// <summary>
		/// The handle stays open for wireless devices. For others, Free is called before
		/// CloseDeviceHandle.
		/// </summary>
		public override void CloseDevice()
		{
			if (HidDevice!=null && !IsWirelessDevice)
			{
				HidDevice.Free();
				HidDevice.CloseDeviceHandle();
			}
		}
		public void ReOpen()
		{
			HidDevice.ReOpen();
		}
		/// <summary>
		/// Profiles are saved before the handle is closed, because SaveProfiles reads and may write
		/// device memory through HidDevice.
		/// </summary>
		public override void Free()
		{
			SaveProfiles();
			CloseDevice();
		}
		/// <summary>
		/// 性能模式弱显卡开关
		/// </summary>
		/// <param name="isOn"></param>
		/// <returns></returns>
		public bool SetPcDriverState(bool isOn) { return HidDevice.SetPcDriverState(isOn); }
		/// <summary>
		/// Creates home\&lt;SerialNumber&gt; and its Profile subfolder, plus a Macro folder
		/// directly under home that is shared by all devices. A null or empty SerialNumber is first
		/// rebuilt from Vid and Pid. The base call runs after the three directory fields are set.
		/// Ini is created last, so GetProfilesJm and ProfileSelectedChangedFunc can use it only
		/// after this call.
		/// </summary>
		public override bool CreateDataDirectory(string homeDirectiory)
		{
			string modelName;
			if (SerialNumber != null && SerialNumber.CompareTo("") != 0)
			{
				modelName = string.Format("{0}", SerialNumber);
			}
			else
			{
				SerialNumber = string.Format("{0:X4}{1:X4}", Vid, Pid);
				modelName = string.Format("{0}", SerialNumber);
			}
			dataDirectory = string.Format("{0}\\{1}", homeDirectiory, modelName);
			if (!System.IO.Directory.Exists(dataDirectory))
			{
				System.IO.Directory.CreateDirectory(dataDirectory);
			}
			profileDirectory = string.Format("{0}\\Profile", dataDirectory);
			if (!System.IO.Directory.Exists(profileDirectory))
			{
				System.IO.Directory.CreateDirectory(profileDirectory);
			}
			macroDirectory = string.Format("{0}\\Macro", homeDirectiory);
			if (!System.IO.Directory.Exists(macroDirectory))
			{
				System.IO.Directory.CreateDirectory(macroDirectory);
			}
			base.CreateDataDirectory(homeDirectiory);
			configFilePath = string.Format("{0}\\config.dat", dataDirectory);
			Ini = new CaldeLor.CIniFileHandler(configFilePath);
			return true;
		}

		#region 参数保存
		public virtual bool SaveMemorryProfileFunction(ProfileBase Param) { return false; }
		/// <summary>
		/// If the selected profile is on-board, its memory copy is read and written back only when
		/// it differs from the backup. Otherwise, memory slot 0 is compared against backup entry 0.
		/// The selected profile is always backed up to disk, even when the device read failed. The
		/// result is the read result, or true when sel_profile_id is out of range and nothing is
		/// done.
		/// </summary>
		public override bool SaveProfiles()
		{
			bool ret = true;
			if (ObscProfileBackup.Count>sel_profile_id)
			{
				if (ObscProfileBackup[sel_profile_id].IsOnBoard)
				{
					ret = GetMemorryProfile(sel_profile_id, out ProfileBase profile);
					if (ret)
					{
						if (!profile.CompareProfileParam(ObscProfileBackup[sel_profile_id]))
						{
							SaveMemorryProfileFunction(ObscProfileBackup[sel_profile_id]);
						}
					}
				}
				else
				{
					ret = GetMemorryProfile(0, out ProfileBase profile);
					if (ret)
					{
						if (!profile.CompareProfileParam(ObscProfileBackup[0]))
						{
							SaveMemorryProfileFunction(ObscProfileBackup[0]);
						}
					}
				}
				BackupHarddiskProfile(sel_profile_id, ObscProfileBackup[sel_profile_id]);
			}
			return ret;
		}
		/// <summary>
		/// Walks every backed-up profile. When more than one memory slot exists and ProfileId is
		/// within range, the device's active slot is switched first so the read and write hit that
		/// slot. Any failure ends the loop, so the remaining profiles are not backed up to disk.
		/// The originally selected slot is restored only if every step succeeded and a switch
		/// happened.
		/// </summary>
		public bool SaveProfiles_backup()
		{
			bool ret = true;
			byte memorryProfileId= sel_profile;
			foreach (ProfileBase item in ObscProfileBackup)
			{
				if (item.IsOnBoard)
				{
					if (MAX_MEMORY_PROFILE > 1 && item.ProfileId<= MAX_MEMORY_PROFILE)
					{
						ret = HidDevice.SetProfileActive(item.ProfileId);
						if (!ret)
						{
							break;
						}
						memorryProfileId = item.ProfileId;
					}
					ret = GetMemorryProfile(item.ProfileId, out ProfileBase memorryProfile);
					if(!ret)
					{
						break;
					}
					if (!memorryProfile.CompareProfileParam(item))
					{
						SaveMemorryProfileFunction(item);
					}
				}
				// The disk copy is keyed by the list ID, not by the memory ProfileId, and every
				// profile processed before a failure is written.
				BackupHarddiskProfile(item.ID, item);
			}
			if(ret && memorryProfileId!= sel_profile)
			{
				HidDevice.SetProfileActive(sel_profile);
			}
			return ret;
		}
		/// <summary>
		/// 宏事件转换为JM
		/// </summary>
		/// <param name="macroDatas"></param>
		/// <param name="buf"></param>
		public virtual void StandarJmMacro(ObservableCollection<MacroData> macroDatas , out byte[] buf,out int count)
        {
			// The first pass counts only visible BUTTON, KEY_MAKE and KEY_BREAK events, because
			// delays, wheel and cursor events take no 5-byte slot of their own.
			count = 0;
			foreach(MacroData macroData in macroDatas)
            {
				if (macroData.Show)
                {
					switch (macroData.EventId)
					{
						case (int)EventIndex.BUTTON:
							count++;
							break;
						case (byte)EventIndex.KEY_MAKE:
							count++;
							break;
						case (byte)EventIndex.KEY_BREAK:
							count++;
							break;
					}
				}
            }
            // With no countable events, the outputs are a null buffer and a count of 0.
            if (count == 0)
            {
                buf = null;
                return;
            }
			if (count > 70) count = 70;
			// Layout: byte 0 is the count, action n occupies bytes n*5+1 to n*5+5 as type, code,
			// an unwritten zero byte, delay high and delay low, and the last byte is the checksum.
			// For example, three actions give a 17-byte buffer with the checksum at index 16.
			buf = new byte[count * 5 + 2];
			buf[0] = (byte)count;
			int index = 0;
			foreach (MacroData macroData in macroDatas)
			{
				// The cap of 70 matches the count cap above. Events after the 70th action, delays
				// included, are dropped.
				if (index >= 70) break;
				if (!macroData.Show) continue;
				switch (macroData.EventId)
				{
					case (byte)EventIndex.WHEEL:
					case (byte)EventIndex.CURSOR:
						break;
					case (int)EventIndex.BUTTON:
						// KeyState 0 gives 0x44 and any other value gives 0x84. This shares its
						// high nibble with the key codes below, where 0x81 is make and 0x41 is
						// break.
						buf[index * 5 + 1] = (byte)((macroData.KeyState == 0) ? 0x44 : 0x84);
						// The key code minus 256 is used as a bit index. For example, 256 gives
						// 0x01, 257 gives 0x02 and 260 gives 0x10.
						buf[index * 5 + 2] = (byte)Math.Pow(2f, ((float)macroData.Keycode - MAX_REGION));
						index++;
						break;
					case (byte)EventIndex.KEY_MAKE:
						buf[index * 5 + 1] = 0x81;
						buf[index * 5 + 2] = (byte)macroData.Keycode;
						index++;
						break;
					case (byte)EventIndex.KEY_BREAK:
						buf[index * 5 + 1] = 0x41;
						buf[index * 5 + 2] = (byte)macroData.Keycode;
						index++;
						break;
					// Delays attach to the action written just before them. A delay that comes
					// before any action is dropped. DELAY_1 sets only the low byte. DELAY_2 writes
					// 16 bits big-endian, so 1000 (0x03E8) becomes 0x03, 0xE8, and larger values
					// lose their high bits. DELAY_3 writes 0xFFFF.
					case (byte)EventIndex.DELAY_1:
						if (index <= 0) break;
						buf[(index - 1) * 5 + 5] = (byte)macroData.DelayValue;
						break;
					case (byte)EventIndex.DELAY_2:
						if (index <= 0) break;
						buf[(index - 1) * 5 + 4] = (byte)((int)macroData.DelayValue >> 8);
						buf[(index - 1) * 5 + 5] = (byte)((int)macroData.DelayValue & 0xff);
						break;
					case (byte)EventIndex.DELAY_3:
						if (index > 0)
						{
							buf[(index - 1) * 5 + 4] = 0xff;
							buf[(index - 1) * 5 + 5] = 0xff;
						}
						break;
				}
			}
			// The checksum is computed after every slot is filled, so it covers the finished
			// buffer.
			buf[count * 5 + 1] = JmUsbHidDevice.CheckSum(buf);
		}
		/// <summary>
		/// Unlike StandarJmMacro, this count includes events whose Show is false and has no cap of
		/// 70. It can therefore exceed the count written into a macro buffer.
		/// </summary>
		public static int GetValidActionCount(ObservableCollection<MacroData> macroDatas)
		{
			int count = 0;
			foreach (MacroData macroData in macroDatas)
			{
				switch (macroData.EventId)
				{
					case (int)EventIndex.BUTTON:
						count++;
						break;
					case (byte)EventIndex.KEY_MAKE:
						count++;
						break;
					case (byte)EventIndex.KEY_BREAK:
						count++;
						break;
				}
			}
			return count;
		}
		/// <summary>
		/// Only the first profile whose ProfileId matches is reset. The result is true even when no
		/// profile matches.
		/// </summary>
		public override bool ResetProfile(byte profileId)
		{
			foreach (var profile in ObscProfiles)
			{
				if (profile.ProfileId == profileId)
				{
					SetParamWithoutKeyButton(profile);
					ResetDPIColor(profile);
					break;
				}
			}
			return true;
		}
		public override bool NoticeResetProfile(byte profileId)
		{
			return true;
		}
		#endregion

		#region 硬件
		public override bool GetHardWare()
		{
			return false;
		}
		/// <summary>
		/// The source device is ignored, and the result is whatever GetHardWare returns, which is
		/// false here.
		/// </summary>
		public override bool CopyHardWare(DeviceBase device)
		{
			return GetHardWare();
		}
		#endregion

		#region 功能转换
		/// <summary>
		/// Identity mapping; WelverenButtonToJm applies it after the key 10 and key 11 check, so
		/// subclasses can remap other key ids.
		/// </summary>
		protected virtual int CorrectKeyId(int keyId) { return keyId; }
		/// <summary>
		/// 参数转换
		/// </summary>
		/// <param name="keyId"></param>
		/// <param name="paramData"></param>
		/// <param name="keyData"></param>
		/// <param name="macroData"></param>
		/// <param name="functionId"></param>
		/// <param name="param"></param>
		public virtual void JmButtonToTogran(int keyId, byte[] paramData, byte[] keyData, byte[] macroData, out byte functionId, out byte[] param)
		{
			// Each key has a 4-byte record starting at 0x60 in paramData, so keyId 1 reads 0x60
			// and keyId 3 reads 0x68. Its combo key sequence sits in a 32-byte block at
			// (keyId-1)*32 in keyData. Record types not handled below keep functionId 0x01 with
			// all-zero params.
			int index = 0x60 + (keyId - 1) * 4;
			functionId = 0x01;
			param = new byte[5];
			switch (paramData[index])
			{
				case 0x00: functionId = 0x00; break; // 禁用
				case 0x01:
					functionId = 0x01;
					// The button bitmask becomes a 1-based button number. For example, 0x04 gives
					// log2 2, plus 1, so button 3. WelverenButtonToJm turns 3 back into 2^(3-1) =
					// 4.
					param[0] = (byte)(Math.Log(paramData[index + 1], 2) + 1);
					break; // 鼠标按键
				case 0x02: // 多媒体按键
					// Values 1, 2 and 3 map to 0x13, 0x10 and 0x11, which are the inverse of the
					// 0x02 records written for those ids. Any other value keeps 0x01.
					if (paramData[index + 1] == 0x01) functionId = 0x13;
					else if (paramData[index + 1] == 0x02) functionId = 0x10;
					else if (paramData[index + 1] == 0x03) functionId = 0x11;
					break;
				case 0x03:	// 系统快捷键
					functionId = 0x22;
					// Device value 0x02 gives 0x01 and anything else gives 0xff.
					// WelverenButtonToJm maps 0xFF back to 0x02's counterpart 0x01 and every other
					// value to 0x02.
					param[0] = (byte)((paramData[index + 1] == 0x02) ? 0x01 : 0xff);
					break;
				case 0x04:	// 鼠标事件
					// A third byte of 0x02 is the fixed record 0x04, 0x0a, 0x02 that function 0x02
					// writes. Otherwise the second byte is the wheel amount, returned in param[2]
					// with param[0]=1, the value WelverenButtonToJm checks for function 0x03.
					param[0] = 0x01;
					if (paramData[index + 2] == 0x02) functionId = 0x02;
					else
					{
						functionId = 0x03;
						param[2] = paramData[index + 1];
					}
					break;
				case 0x05:	// 组合键
					// The first byte of the block is twice the entry count, as WelverenButtonToJm
					// writes it (0x02, 0x04, 0x06). Entries are 3 bytes: type, code, extra. Type
					// 0x80 is a modifier, 0x81 a key, and 0x82 a combo whose code and page become
					// param[1] and param[0].
					int keyDateIndex = (keyId - 1) * 32;
					if (keyData[keyDateIndex] == 0x02)
					{
						if (keyData[keyDateIndex + 1] == 0x80)
						{
							functionId = 0x06;
							param[0] = keyData[keyDateIndex + 2];
						}
						else if (keyData[keyDateIndex + 1] == 0x81)
						{
							functionId = 0x06;
							param[1] = keyData[keyDateIndex + 2];
						}
						else if (keyData[keyDateIndex + 1] == 0x82)
						{
							functionId = 0x08;
							param[0] = keyData[keyDateIndex + 3];
							param[1] = keyData[keyDateIndex + 2];
						}
					}
					else if (keyData[keyDateIndex] == 0x04)
					{
						// With two or three entries, modifier codes are ORed into param[0] and
						// keys fill param[1], then param[2], then param[3], in the order found.
						functionId = 0x06;
						for (int i = 0; i < 2; i++)
						{
							if (keyData[keyDateIndex + i * 3 + 1] == 0x80)
							{
								param[0] |= keyData[keyDateIndex + i * 3 + 2];
							}
							else if (keyData[keyDateIndex + i * 3 + 1] == 0x81)
							{
								functionId = 0x06;
								if (param[1] == 0) param[1] = keyData[keyDateIndex + i * 3 + 2];
								else param[2] = keyData[keyDateIndex + i * 3 + 2];
							}
						}
					}
					else if (keyData[keyDateIndex] == 0x06)
					{
						functionId = 0x06;
						for (int i = 0; i < 3; i++)
						{
							if (keyData[keyDateIndex + i * 3 + 1] == 0x80)
							{
								param[0] |= keyData[keyDateIndex + i * 3 + 2];
							}
							else if (keyData[keyDateIndex + i * 3 + 1] == 0x81)
							{
								functionId = 0x06;
								if (param[1] == 0) param[1] = keyData[keyDateIndex + i * 3 + 2];
								else if (param[2] == 0) param[2] = keyData[keyDateIndex + i * 3 + 2];
								else param[3] = keyData[keyDateIndex + i * 3 + 2];
							}
						}
					}
					break;
				case 0x06:
					// The key slot is in the next byte and the marker in the one after it, as the
					// encoder writes them: 0xFF, 0xFE and 0xFD are reserved loop values for press,
					// release and the default. Any other value there is the loop count.
					if (paramData[index + 2] == 0xff) { }
					else if (paramData[index + 2] == 0xfe) functionId = 0x0d;
					else if (paramData[index + 2] == 0xfd) functionId = 0x0e;
					else
					{
						// Any value other than the three markers is a loop count.
						// WelverenButtonToJm caps counts at 250, so a count never reaches the
						// marker values 0xFD to 0xFF.
						functionId = 0x0c;
						param[2] = paramData[index + 2];
					}
					break;
				case 0x07:	// 快捷菜单
					functionId = 0xd4;	// 快捷菜单44
					break;
				case 0x08:  // 省电60Hz
					functionId = 0x1e;  // 持续开60Hz
					break;
				case 0x09:	// 组合键开灯
					functionId = 0x1b;	// 灯光开关
					break;
				case 0x0b: // 性能模式默认上翻页
					// Device value 0x02 gives 0xff and anything else gives 0x01. This is the
					// inverse of the function 0x04 branch in WelverenButtonToJm.
					functionId = 0x04;
					param[0] = (byte)((paramData[index + 1] == 0x02) ? 0xff : 0x01);
					break;
			}
		}
		/// <summary>
		/// 按键功能转换为JM参数
		/// </summary>
		/// <param name="functionId"></param>
		/// <param name="data"></param>
		/// <param name="keyId"></param>
		/// <param name="paramData"></param>
		/// <param name="keyData"></param>
		/// <param name="newKeyId"></param>
		protected virtual bool WelverenButtonToJm(byte functionId, byte[] data, int keyId, out byte[] paramData, out byte[] keyData, out int newKeyId)
		{
			// paramData is always 4 bytes: type, arg1, arg2 and checksum. keyData is built only
			// for the combo functions 0x06 and 0x08. Keys 10 and 11 return false with newKeyId -1
			// and an all-zero paramData. Function ids not listed leave type 0, the same as
			// disabled, but still get a checksum and return true.
			paramData = new byte[4];
			keyData = null;
			if (keyId == 11 || keyId == 10)
			{
				newKeyId = -1;
				return false;
			}
			newKeyId = CorrectKeyId(keyId);
			if (functionId == 0x00)
			{
				// 禁用 
			}
			else if (functionId == 0x01) // 鼠标按键
			{
				// The 1-based button number becomes a bitmask; button 3 gives 2^2 = 4.
				paramData[0] = 0x01; paramData[1] = (byte)Math.Pow(2, data[0] - 1);
			}
			else if (functionId == 0x02)
			{
				paramData[0] = 0x04;
				paramData[1] = 0x0a;
				paramData[2] = 0x02;
			}
			else if (functionId == 0x03)
			{
				if (data[0] == 0x01)
				{
					// The wheel amount is read as 16 bits from data[1] and data[2] and clamped to
					// 255. For example, 0x0120 (288) is sent as 255.
					paramData[0] = 0x04; int rollerValue = data[1] << 8 | data[2];
					paramData[1] = (byte)((rollerValue > 255) ? 255 : rollerValue);
					paramData[2] = 0x00;
				}
			}
			else if (functionId == 0x04)
			{
				paramData[0] = 0x0b;
				paramData[1] = (byte)((data[0] == 0xff) ? 0x02 : 0x01);
			}
			else if (functionId == 0x06)
			{
				// There are at most 11 entries: eight modifier bits from data[0] and three keys
				// from data[1] to data[3].
				int keyCount = 0;
				byte[] keys = new byte[11];
				byte[] mods = new byte[11];
				// The low and high nibbles of data[0] both map onto the same four modifier codes
				// (0x01, 0x02, 0x04, 0x08). The mods and keys arrays have room for all entries:
				// eight modifier bits and three keys.
				if (data[0] != 0)
				{
					if ((data[0] & 0x01) == 0x01)
					{
						mods[keyCount] = 0x01;
						keys[keyCount] = 0x80; keyCount++;
					}
					if ((data[0] & 0x02) == 0x02)
					{
						mods[keyCount] = 0x02;
						keys[keyCount] = 0x80; keyCount++;
					}
					if ((data[0] & 0x04) == 0x04)
					{
						mods[keyCount] = 0x04;
						keys[keyCount] = 0x80; keyCount++;
					}
					if ((data[0] & 0x08) == 0x08)
					{
						mods[keyCount] = 0x08;
						keys[keyCount] = 0x80; keyCount++;
					}
					if ((data[0] & 0x10) == 0x10)
					{
						mods[keyCount] = 0x01;
						keys[keyCount] = 0x80; keyCount++;
					}
					if ((data[0] & 0x20) == 0x20)
					{
						mods[keyCount] = 0x02;
						keys[keyCount] = 0x80; keyCount++;
					}
					if ((data[0] & 0x40) == 0x40)
					{
						mods[keyCount] = 0x04;
						keys[keyCount] = 0x80; keyCount++;
					}
					if ((data[0] & 0x80) == 0x80)
					{
						mods[keyCount] = 0x08;
						keys[keyCount] = 0x80; keyCount++;
					}
				}
				// Non-zero bytes in data[1] to data[3] each become a key entry of type 0x81,
				// placed after the modifiers.
				if (data[1] != 0) { mods[keyCount] = data[1]; keys[keyCount] = 0x81; keyCount++; }
				if (data[2] != 0) { mods[keyCount] = data[2]; keys[keyCount] = 0x81; keyCount++; }
				if (data[3] != 0) { mods[keyCount] = data[3]; keys[keyCount] = 0x81; keyCount++; }
				if (keyCount > 0)
				{
					paramData[0] = 0x05;
					// Press entries fill from the front at i*3+1 and releases are mirrored from
					// the back, ending with the checksum. For example, Ctrl (bit 0x01) plus key
					// 0x04 gives keyCount 2 and 14 bytes: [0]=4, 1-2 = 0x80,0x01, 4-5 = 0x81,0x04,
					// 7-8 = 0x41,0x04, 10-11 = 0x40,0x01. So the key is released before the
					// modifier.
					int keyDataLength = keyCount * 6 + 2;
					keyData = new byte[keyDataLength];
					keyData[0] = (byte)(2 * keyCount);
					for (int i = 0; i < keyCount; i++)
					{
						if (mods[i]==0 || keys[i]==0) break;
						keyData[i * 3 + 1] = keys[i];
						keyData[i * 3 + 2] = mods[i];
						// The release type keeps the low nibble of the press type and sets 0x40,
						// so 0x80 becomes 0x40 and 0x81 becomes 0x41.
						keyData[keyDataLength - (i + 1) * 3 - 1] = (byte)((keys[i] & 0x0f) | 0x40);
						keyData[keyDataLength - (i + 1) * 3 - 0] = mods[i];
					}
					keyData[keyDataLength - 1] = JmUsbHidDevice.CheckSum(keyData);
				}
			}
			else if (functionId == 0x08)	// 组合键法
			{
				// Each branch sets a fixed 8-byte sequence: count 2, press 0x82 with code and
				// page, release 0x42 with code and page, then checksum. Some codes match on
				// data[1] alone and others also need page 1 or 2. With no match, keyData stays
				// null while the type is still 0x05.
				paramData[0] = 0x05;
				if (data[0] == 0x01 && data[1] == 0x83) keyData = new byte[] { 0x02, 0x82,0x83,0x01,0x42,0x83, 0x01, 0x87 };
				else if (data[1] == 0xe2) keyData = new byte[] { 0x02, 0x82, 0xe2, 0x00, 0x42, 0xe2, 0x00, 0xcb };
				else if (data[1] == 0xe9) keyData = new byte[] { 0x02, 0x82, 0xe9, 0x00, 0x42, 0xe9, 0x00, 0xbd };
				else if (data[1] == 0xea) keyData = new byte[] { 0x02, 0x82, 0xea, 0x00, 0x42, 0xea, 0x00, 0xbb };
				else if (data[1] == 0xcd) keyData = new byte[] { 0x02, 0x82, 0xcd, 0x00, 0x42, 0xcd, 0x00, 0xf5 };
				else if (data[1] == 0xb7) keyData = new byte[] { 0x02, 0x82, 0xb7, 0x00, 0x42, 0xb7, 0x00, 0x21 };
				else if (data[1] == 0xb5) keyData = new byte[] { 0x02, 0x82, 0xb5, 0x00, 0x42, 0xb5, 0x00, 0x25 };
				else if (data[1] == 0xb6) keyData = new byte[] { 0x02, 0x82, 0xb6, 0x00, 0x42, 0xb6, 0x00, 0x23 };
				else if (data[0] == 0x01 && data[1] == 0x8a) keyData = new byte[] { 0x02, 0x82, 0x8a, 0x01, 0x42, 0x8a, 0x01, 0x79 };
				else if (data[0] == 0x01 && data[1] == 0x92) keyData = new byte[] { 0x02, 0x82, 0x92, 0x01, 0x42, 0x92, 0x01, 0x69 };
				else if (data[0] == 0x01 && data[1] == 0x94) keyData = new byte[] { 0x02, 0x82, 0x94, 0x01, 0x42, 0x94, 0x01, 0x65 };
				else if (data[0] == 0x02 && data[1] == 0x23) keyData = new byte[] { 0x02, 0x82, 0x23, 0x02, 0x42, 0x23, 0x02, 0x45 };
				else if (data[0] == 0x02 && data[1] == 0x21) keyData = new byte[] { 0x02, 0x82, 0x21, 0x02, 0x42, 0x21, 0x02, 0x49 };
				else if (data[0] == 0x02 && data[1] == 0x27) keyData = new byte[] { 0x02, 0x82, 0x27, 0x02, 0x42, 0x27, 0x02, 0x3D };
				else if (data[0] == 0x02 && data[1] == 0x2a) keyData = new byte[] { 0x02, 0x82, 0x2a, 0x02, 0x42, 0x2a, 0x02, 0x37 };
				else if (data[0] == 0x02 && data[1] == 0x26) keyData = new byte[] { 0x02, 0x82, 0x26, 0x02, 0x42, 0x26, 0x02, 0x3f };
				else if (data[0] == 0x02 && data[1] == 0x25) keyData = new byte[] { 0x02, 0x82, 0x25, 0x02, 0x42, 0x25, 0x02, 0x41 };
				else if (data[0] == 0x02 && data[1] == 0x24) keyData = new byte[] { 0x02, 0x82, 0x24, 0x02, 0x42, 0x24, 0x02, 0x43 };
			}
			else if (functionId == 0x0c)	// 循环按键次数
			{
				// Functions 0x0c to 0x0f all write type 0x06 with the zero-based raw key id (keyId
				// - 1, not newKeyId) in arg1, followed by a count or marker. JmButtonToTogran
				// reads back only the third byte.
				paramData[0] = 0x06;
				paramData[1] = (byte)(keyId - 1);
				int loopCount = data[1] << 8 | data[2];
				// The count comes from two bytes big-endian and is clamped; 300 is sent as 250,
				// which keeps it below the markers 0xFD to 0xFF.
				loopCount = ((loopCount > 250) ? 250 : loopCount);
				paramData[2] = (byte)loopCount;
			}
			else if (functionId == 0x0d)	// 鼠标按下
			{
				paramData[0] = 0x06;
				paramData[1] = (byte)(keyId - 1);
				paramData[2] = 0xfe;
			}
			else if (functionId == 0x0e)	// 鼠标弹起
			{
				paramData[0] = 0x06;
				paramData[1] = (byte)(keyId - 1);
				paramData[2] = 0xfd;
			}
			else if (functionId == 0x0f)	// 鼠标按下
			{
				paramData[0] = 0x06;
				paramData[1] = (byte)(keyId - 1);
				paramData[2] = 0xff;
			}
			else if (functionId == 0x10)
			{
				paramData[0] = 0x02;
				paramData[1] = 0x02;
			}
			else if (functionId == 0x11)
			{
				paramData[0] = 0x02;
				paramData[1] = 0x03;
			}
			else if (functionId == 0x13)
			{
				paramData[0] = 0x02;
				paramData[1] = 0x01;
			}
			else if (functionId == 0x1e) // 持续开60HZ
			{
				paramData[0] = 0x08;
				paramData[1] = 0x04;
			}
			else if (functionId == 0x22)
			{
				paramData[0] = 0x03;
				paramData[1] = (byte)((data[0] == 0xFF) ? 0x01 : 0x02);
			}
			else if (functionId == 0x16)
			{
				// Function 0x16 writes type 0x0a and passes data[0] through unchanged.
				paramData[0] = 0x0a;
				paramData[1] = data[0];
			}
			else if (functionId == 0xd4) // 快捷菜单44
			{
				paramData[0] = 0x07;
			}
			else if (functionId == 0xe4 && data[1] == 1) // 性能模式滚轮方向为上。
            {
				paramData[0] = 0x04;
				paramData[1] = 0x0a;
				paramData[2] = 0x03;

			}
			// The checksum is written after every branch, so disabled and unknown ids also get a
			// complete record.
			paramData[3] = JmUsbHidDevice.CheckSum(paramData, 0, 4);
			return true;
		}
		/// <summary>
		/// The DPI keys 0x0A and 0x0B return true unless they hold function 0x04 with direction
		/// 0x01 or 0xff respectively. After that, a listed set of function ids sets the result to
		/// true. Two checks at the end override all earlier ones: ids of 0xD0 and above on any key
		/// except 0x0F give true, and 0xE4 with data 0,1 gives false.
		/// </summary>
		public override bool IsUnstorability(KeyButtonUnit param, ProfileBase profile)
		{
			bool ret = false;
			if (param.KeyId == 0x0A) // Dpi+
			{
				if (param.FunctionId != 0x04 || param.Data[0] != 0x01)
				{
					return true;
				}
			}
			else if (param.KeyId == 0x0B) // Dpi-
			{
				if (param.FunctionId != 0x04 || param.Data[0] != 0xff)
				{
					return true;
				}
			}
			else if (param.FunctionId == 0x03) // 鼠标事件 = 0x03 
			{
				if (param.Data[0] != 0x01)
				{
					ret = true;
				}
			}
			else if (param.FunctionId == 0x05)	// 组合键 = 0x05 
			{
				ret = true;
			}
			else if (param.FunctionId == 0x06) // 循环间隔 = 0x06 
			{
				// 循环间隔
			}
			else if (param.FunctionId == 0x08) // 组合键法 = 0x08 
			{
				// Function 0x08 is flagged for page 0xff with codes 1 to 3, and for codes 0x6f or
				// 0x70 on any page.
				if (param.Data[0] == 0xff)
				{
					if (param.Data[1] == 0x01 || param.Data[1] == 0x02 || param.Data[1] == 0x03)
					{
						ret = true;
					}
				}
				if (param.Data[1] == 0x6f || param.Data[1] == 0x70)
				{
					ret = true;
				}
			}
			else if (param.FunctionId == 0x07)	// 快捷菜单 = 0x07 
			{
				ret = true;
			}
			else if (param.FunctionId == 0x0a)	// MIC键 = 0x0a 
			{
				ret = true;
			}
			else if (param.FunctionId == 0x0b)	// 防按键粘滞 = 0x0b 
			{
				// Function 0x0b is flagged unless the device implements IJmKbdMulitiHighFunction
				// and reports IsSupportKeyTurbo. After the is check, the as cast cannot yield
				// null.
				ret = true;
				if(this is IJmKbdMulitiHighFunction)
                {
					var highFunction = this as IJmKbdMulitiHighFunction;
					if( highFunction!=null)
                    {
						ret = !highFunction.IsSupportKeyTurbo;
					}
                }
			}
			else if (param.FunctionId >= 0x17 && param.FunctionId <= 0x1b)	// 功能控制 = 0x17-0x1b 
			{
				ret = true;
			}
			else if (param.FunctionId == 0x1f ||
					param.FunctionId == 0x20)                               // 功能控制 = 0x1f-0x20
			{
				ret = true;
			}
			else if (param.FunctionId == 0x60)	                            // 宏选择 = 0x60 
			{
				ret = true;
			}

			// The 0xE4 check below must stay after this one, because 0xE4 is at least 0xD0 and
			// would otherwise remain flagged.
			if (param.KeyId != 0x0f && param.FunctionId >= 0xD0)
			{
				ret = true;
			}

			if (param.FunctionId == 0xE4 && param.Data[0] == 0 && param.Data[1] == 1) // 性能模式滚轮方向为上。
			{
				ret = false;
			}

			return ret;
		}

		/// <summary>
		/// 功能参数转换为按键数据
		/// </summary>
		/// <returns></returns>
		public override bool SetKeyButtonFunction(KeyButtonParamBase Param, bool saveImmediately = false)
		{
			// Both overloads do nothing and report success, so the resets made in
			// CheckMacroFunction change only the in-memory profile at this level.
			return true;
		}
		public override bool SetKeyButtonFunction(KeyButtonParamBase Param, ProfileBase profile, byte layer, bool saveImmediately = false)
		{
			return true;
		}
		#endregion

		#region 丛Profile
		public override bool CopyProfiles(DeviceBase deviceSrc)
		{
			// The backup is cloned from the freshly cloned list, not from the source's backup, so
			// after the copy nothing counts as a pending change.
			ObscProfiles = Clone<ObservableCollection<ProfileBase>>(deviceSrc.ObscProfiles);
			ObscProfileBackup = Clone<ObservableCollection<ProfileBase>>(ObscProfiles);
			CheckTextFunction();
			CheckMacroFunction();
			int id = 0;
			ObservableCollection<ProfileInfomation> profileinfos = new ObservableCollection<ProfileInfomation>();
			// IDs are renumbered to list positions starting at 0, and the info list is rebuilt to
			// match.
			foreach (ProfileBase profile in ObscProfiles)
			{
				profile.ID = id;
				ProfileInfomation profileinfo = new ProfileInfomation(id, profile.ProfileId, profile.Name);
				profileinfos.Add(profileinfo);
				id++;
			}
			ObscProfileInfo = profileinfos;
			_proactiveSelProfileId = deviceSrc.sel_profile_id;
			_sel_profile_id = deviceSrc.sel_profile_id;
			return true;
		}
		#region 获取Profile
		public override bool GetProfiles()
		{
			bool ret = false;
			bool getting = true;
			// Profiles are read on a separate STA background thread. The caller polls every 100 ms
			// until that thread clears the flag, then returns its result; a read that throws
			// returns false.
			Thread getThread = new Thread(() => {
				try
				{
					ret = GetProfilesJm();
				}
				catch (Exception ex)
				{
					DebugString(ex.ToString());
				}
				getting = false; return;}) { IsBackground =true};
			// The apartment state must be set before Start; setting it on a started thread throws.
			getThread.SetApartmentState(ApartmentState.STA);
			getThread.Start();
			while(getting)
			{
				HighPrecisionTimer.Delay2(100);
			}
			return ret;
		}
		/// <summary>
		/// Acts only for a valid selectedId. Because this is async void, the caller resumes at the
		/// await, and on the changed-profile path the button defaults and the
		/// ProfileSelectedChanged event follow after about 400 ms of waiting. With an invalid
		/// oldSelId, SetProfileActive receives 0 as the previous board id.
		/// </summary>
		protected override async void ProfileSelectedChangedFunc(byte profileId, int selectedId, int oldSelId)
		{
			if (selectedId >= 0 && selectedId < ObscProfiles.Count)
			{
				sel_fn_layer = 0;
				byte last_board_profileid = 0;
				if (oldSelId >= 0 && oldSelId < ObscProfiles.Count)
				{
					// The new index is saved to Ini, where GetProfilesJm reads it at the next
					// load.
					Ini.SetValue("Profile", "ID", selectedId.ToString());
					if (selectedId != oldSelId && ObscProfiles.Count > selectedId && ObscProfiles.Count > oldSelId)
					{
						if (ObscProfiles[oldSelId].IsOnBoard)
						{
							SaveMemorryProfileFunction(ObscProfiles[oldSelId]);
						}
						// The old on-board profile is saved before the device switches slots, with
						// a 200 ms pause between the two steps.
						Thread.Sleep(200);
						HidDevice.SetProfileActive(profileId);


						var dpiColor = ObscProfiles[selectedId].DpiParam.dpiColor;
						for (int i = 0; i < dpiColor.Count; i++)
						{
							string val = dpiColor[i];
							// Only "#AARRGGBB" strings are used, and the alpha is forced to 0xff;
							// "#80FF0000" becomes opaque red for stage i. Other formats are
							// skipped, while non-hex digits make Convert.ToByte throw.
							if (val.StartsWith("#") && val.Length == 9)
							{
								byte a = 0xff;
								byte r = Convert.ToByte(val.Substring(3, 2), 16);
								byte g = Convert.ToByte(val.Substring(5, 2), 16);
								byte b = Convert.ToByte(val.Substring(7, 2), 16);
								HidDevice.SetDPIStageColor(Color.FromArgb(a, r, g, b), i);
							}
						}
						await Task.Run(() => {
							Thread.Sleep(200);
						});
						SetKeyButtonDefault(ObscProfiles[selectedId]);
					}
					last_board_profileid = ObscProfiles[oldSelId].ProfileId;
				}
				else
				{
					SetProfileActive(profileId, last_board_profileid);
				}
				if (ProfileSelectedChanged != null)
				{
					ProfileSelectedChanged(profileId, selectedId, oldSelId);
				}
			}
		}
		/// <summary>
		/// Loads disk profiles, takes the selected index from Ini (default "0"), and queries the
		/// device's active slot; if that query fails, nothing is loaded. A disk profile whose ID
		/// equals the index is applied to the device. If none exists, it is read from device memory
		/// and saved to disk, and with the base GetMemorryProfile this path returns false.
		/// </summary>
		public virtual bool GetProfilesJm()
		{
			ObservableCollection<ProfileBase> harddiskProfiles;
			GetHardDiskProfile(out harddiskProfiles);
			// A non-numeric value makes Convert.ToInt32 throw. GetProfiles catches that and
			// returns false.
			int id = Convert.ToInt32(Ini.GetValue("Profile", "ID", "0"));
			_sel_profile_id = id;
			_proactiveSelProfileId = id;
			byte activeProfileId = 0x01;
			bool ret = HidDevice.GetProfileActive(ref activeProfileId);
			if (!ret)
			{
				return ret;
			}
			ProfileBase profileOnBoard = null;
			foreach (ProfileBase profile in harddiskProfiles)
			{
				if (profile.ID == id)
				{
					profileOnBoard = profile;break;
				}
			}
			if (profileOnBoard == null)
			{
				ret = GetMemorryProfile(id, activeProfileId, out profileOnBoard);
				if (ret)
				{
					BackupHarddiskProfile(id, profileOnBoard);
					harddiskProfiles.Add(profileOnBoard);
				}
			}
			else
			{
				// The pair active slot 1 with ProfileId 0 is treated as already matching; any
				// other mismatch switches the device to the profile's ProfileId.
				if (activeProfileId != 0x01 || profileOnBoard.ProfileId != 0x00)
				{
					if (activeProfileId != profileOnBoard.ProfileId)
						HidDevice.SetProfileActive(profileOnBoard.ProfileId);
				}
				SetParamWithoutKeyButton(profileOnBoard);
			}
			if (ret)
			{
				// After the defaults are written, function 0x16 assignments on keys other than
				// 0x0E, and every assignment on key 0x0E, are written again. Only paramData is
				// sent. ret holds the result of the last write made.
				ret = SetKeyButtonDefault(profileOnBoard);
				foreach (var param in profileOnBoard.ButtonsParam)
				{
					if (param.KeyId != 0x0E)
					{
						if (param.FunctionId == 0x16)
						{
							if (WelverenButtonToJm(param.FunctionId, param.Data, param.KeyId, out byte[] data, out byte[] tmpkeyData, out int newKeyId))
							{
								ret = HidDevice.SetButtonAssign((byte)profileOnBoard.ID, newKeyId, data);
							}
						}
					}
					else
					{
						if (WelverenButtonToJm(param.FunctionId, param.Data, param.KeyId, out byte[] data, out byte[] tmpkeyData, out int newKeyId))
						{
							ret = HidDevice.SetButtonAssign((byte)profileOnBoard.ID, newKeyId, data);
						}
					}
				}
			}
			if (!ret)
			{
				return false;
			}
			// Every memory slot gets a disk profile. Missing ones are created with the 1-based
			// ProfileId (memoryId + 1).
			for (int memoryId = 0; memoryId < MAX_MEMORY_PROFILE; memoryId++)
			{
				ProfileBase tmpProfileOnBoard = null;
				foreach (ProfileBase profile in harddiskProfiles)
				{
					if (profile.ID == memoryId)
					{
						tmpProfileOnBoard = profile; break;
					}
				}
				if (tmpProfileOnBoard == null)
				{
					// The name uses the zero-based slot while ProfileId is one-based, so slot 0
					// becomes "Profile 0" with ProfileId 1. The list above is not updated; the
					// re-read of the disk profiles below picks it up.
					tmpProfileOnBoard = CreateProfile(memoryId, (byte)(memoryId + 1), string.Format("Profile {0}", memoryId), true);
					BackupHarddiskProfile(memoryId, tmpProfileOnBoard);
				}
			}
			// Re-reading from disk includes the profiles just created. The clone then gives change
			// detection its starting point, and IDs are renumbered to list positions.
			GetHardDiskProfile(out _obscProfiles);
			ObscProfileBackup = Clone<ObservableCollection<ProfileBase>>(ObscProfiles);
			CheckTextFunction();
			CheckMacroFunction();
			ObservableCollection<ProfileInfomation> profileinfos = new ObservableCollection<ProfileInfomation>();
			for (int index = 0; index < ObscProfiles.Count; index++)
			{
				ObscProfiles[index].ID = index;
				ProfileInfomation profileinfo = new ProfileInfomation(index, ObscProfiles[index].ProfileId, ObscProfiles[index].Name);
				profileinfos.Add(profileinfo);
			}
			ObscProfileInfo = profileinfos;
			return ret;
		}
		public virtual void GetMemorryProfiles(out ObservableCollection<ProfileBase> memProfiles)
		{
			memProfiles = new ObservableCollection<ProfileBase>();
		}
		/// <summary>
		/// Base stubs that return no profile and false. Subclasses provide the real memory reads.
		/// </summary>
		public virtual bool GetMemorryProfile(int selId, out ProfileBase profile)
		{
			profile = null;
			return false;
		}
		public virtual bool GetMemorryProfile(int selId, byte curMemorryId, out ProfileBase profile)
		{
			profile = null;
			return false;
		}
		#endregion
		public virtual bool SetKeyButtonDefault(ProfileBase profile)
		{
			return false;
		}
		public virtual bool SetKeyButtonDefaultSpecial(ProfileBase profile)
		{
			return false;
		}
		public virtual void SetParamWithoutKeyButton(ProfileBase profile)
		{

		}
		/// <summary>
		/// 校验宏是否有效
		/// </summary>
		public override void CheckMacroFunction()
		{
			// For functions 0x0c to 0x0f, data[0] is a macro id. A match with a non-empty macro
			// takes the macro's name and increments its Binding. Otherwise the button is reset to
			// the default at the same index, using layer 0 for normal buttons and layer 1 for Fn
			// buttons.
			foreach (ProfileBase profile in ObscProfiles)
			{
				int i = 0;
				foreach (var item in profile.ButtonsParam)
				{
					if (item.FunctionId >= 0x0c && item.FunctionId <= 0x0f)
					{
						bool contains = false;
						foreach (MacroInfo macro in ObscMacroInfo)
						{
							if (macro.TheId == item.Data[0] && macro.ItemCount > 0)
							{
								contains = true;
								item.Name = string.Format("{0}", macro.Name);
								macro.Binding++;
								break;
							}
						}
						if (!contains)
						{
							// This relies on ProfileDefalut's lists having the same length and
							// order as every profile's lists.
							item.Copy(ProfileDefalut.ButtonsParam[i]);
							SetKeyButtonFunction(item.ToKeyButtonParamBase(i, this), profile, 0);
						}
					}
					i++;
				}
				i = 0;
				foreach (var item in profile.FnButtonsParam)
				{
					if (item.FunctionId >= 0x0c && item.FunctionId <= 0x0f)
					{
						bool contains = false;
						foreach (MacroInfo macro in ObscMacroInfo)
						{
							if (macro.TheId == item.Data[0] && macro.ItemCount > 0)
							{
								contains = true;
								item.Name = string.Format("{0}", macro.Name);
								macro.Binding++;
								break;
							}
						}
						if (!contains)
						{
							item.Copy(ProfileDefalut.FnButtonsParam[i]);
							SetKeyButtonFunction(item.ToKeyButtonParamBase(i, this), profile, 1);
						}
					}
					i++;
				}
			}
			// The backup is re-cloned after the resets, so they do not show up as pending changes
			// in SaveProfiles.
			ObscProfileBackup = Clone<ObservableCollection<ProfileBase>>(ObscProfiles);
		}
		#endregion

		#region 设置Default Mode Backup
		public override void SetDeviceMode(DeviceMode mode)
		{
		}
		public override void GetDeviceMode(ref byte mode)
		{
		}
		#region SetFunctionDefault & SetFunctionBackup
		/// <summary>
		/// Works on the selected profile. Each button that differs from the default is reset in
		/// memory, and the device is written only when the current assignment is 0x16. Combo
		/// sequences are sent after a successful assignment write. Fn buttons are reset in memory
		/// only and do not affect the result.
		/// </summary>
		public override bool SetFunctionDefault()
		{
			bool ret = false;
			var lis = ObscProfiles[sel_profile_id].ButtonsParam;
			var fnlis = ObscProfiles[sel_profile_id].FnButtonsParam;
			int index = 0;
			foreach (var item in ProfileDefalut.ButtonsParam)
			{
				if (!item.Compare(lis[index]))
				{
					if (lis[index].FunctionId == 0x16)
					{
						if (WelverenButtonToJm(item.FunctionId, item.Data, item.KeyId, out byte[] data, out byte[] tmpkeyData, out int newKeyId))
						{
							ret = HidDevice.SetButtonAssign((byte)sel_profile_id, newKeyId, data);
							if (ret)
							{
								if (tmpkeyData != null)
								{
									ret = HidDevice.SetKeyButtonData((byte)sel_profile_id, newKeyId, tmpkeyData);
								}
							}
						}
					}
					// Any differing normal button makes the result true, whatever the device
					// writes returned.
					ret = true;
					lis[index].FunctionId = item.FunctionId;
					lis[index].KeyId = item.KeyId;
					lis[index].Context = string.Format("{0}", item.Context);
					lis[index].Name = string.Format("{0}", item.Name);
					lis[index].CopyParam(item.Data);
				}
				index++;
			}
			index = 0;
			foreach (var item in ProfileDefalut.FnButtonsParam)
			{
				if (!item.Compare(fnlis[index]))
				{
					fnlis[index].FunctionId = item.FunctionId;
					fnlis[index].KeyId = item.KeyId;
					fnlis[index].Context = string.Format("{0}", item.Context);
					fnlis[index].Name = string.Format("{0}", item.Name);
					fnlis[index].CopyParam(item.Data);
				}
				index++;
			}
			base.SetFunctionDefault();
			return ret;
		}
		/// <summary>
		/// Copies the backup's assignments back into the selected profile in memory, with no device
		/// writes. The result is true only if a normal (non-Fn) button changed.
		/// </summary>
		public override bool SetFunctionBackup()
		{
			base.SetFunctionBackup();
			bool ret = false;
			int index = 0;
			var lis = ObscProfiles[sel_profile_id].ButtonsParam;
			var fnlis = ObscProfiles[sel_profile_id].FnButtonsParam;
			var backuplis = ObscProfileBackup[sel_profile_id].ButtonsParam;
			var backupfnlis = ObscProfileBackup[sel_profile_id].FnButtonsParam;
			foreach (var item in backuplis)
			{
				if (!item.Compare(lis[index]))
				{
					ret = true;
					lis[index].FunctionId = item.FunctionId;
					lis[index].KeyId = item.KeyId;
					lis[index].Context = string.Format("{0}", item.Context);
					lis[index].Name = string.Format("{0}", item.Name);
					lis[index].CopyParam(item.Data);
				}
				index++;
			}
			index = 0;
			foreach (var item in backupfnlis)
			{
				if (!item.Compare(fnlis[index]))
				{
					fnlis[index].FunctionId = item.FunctionId;
					fnlis[index].KeyId = item.KeyId;
					fnlis[index].Context = string.Format("{0}", item.Context);
					fnlis[index].Name = string.Format("{0}", item.Name);
					fnlis[index].CopyParam(item.Data);
				}
				index++;
			}
			return ret;
		}
		#endregion
		#endregion

		#region 电源
		/// <summary>
		/// 供电丛电池到休眠的时间
		/// </summary>
		/// <param name="time2sleep"></param>
		/// <returns></returns>
		public virtual bool SetBatteryTimeToSleep(byte profileId, int time2sleep)
		{
			// The profile id and time are passed to the HID device without range checks.
			return HidDevice.SetBatteryTimeToSleep(profileId, time2sleep);
		}
		/// <summary>
		/// 远距离模式
		/// </summary>
		/// <param name="isOn"></param>
		/// <returns></returns>
		public virtual bool SetLongDistanceMode(byte profileId, bool isOn)
		{
			return HidDevice.SetLongDistanceMode(profileId, isOn);
		}
		/// <summary>
		/// 获取远距离模式
		/// </summary>
		/// <param name="isOn"></param>
		/// <returns></returns>
		public virtual bool GetLongDistanceMode(byte profileId, ref bool isOn)
		{
			return HidDevice.GetLongDistanceMode(profileId, ref isOn);
		}
		public virtual byte LowLevel { get { return 20; } }
		public byte BatteryLevel { get; set; }
		public byte BatteryStatus { get; set; }
		#endregion

		#region 雪地模式
		public virtual bool IsSupportSnipe { get { return false; } }
		#endregion

		#region DPI颜色
		/// <summary>
		/// Six default stage colors, in order: red, blue, green, yellow, magenta and cyan.
		/// </summary>
		private List<Color> _defaultDpiColor = new List<Color>() { Color.FromRgb(255, 0, 0), Color.FromRgb(0, 0, 255), Color.FromRgb(0, 255, 0), Color.FromRgb(255, 255, 0), Color.FromRgb(255, 0, 255), Color.FromRgb(0, 255, 255) };
		public virtual List<Color> DefaultDpiColor { get { return _defaultDpiColor; } }
		public virtual void ResetDPIColor(ProfileBase profile)
		{
		}
		#endregion

		#region IDongle
		public virtual bool IsSupportSetSleep { get { return true; } }
        #endregion
        /// <summary>
        /// KeyId holds a HID keyboard usage id, for example 41 for Esc and 4 for A. KeyAddress is a
        /// byte address in steps of 4.
        /// </summary>
        public class JmKeyboardAddressParam
        {
			public short KeyId;
			public short KeyAddress;
			public string KeyString;
			public JmKeyboardAddressParam(short keyId, short keyAddress,string keyString)
            {
				KeyId = keyId;
				KeyAddress = keyAddress;
				KeyString = keyString;
			}
		}
		/// <summary>
		/// Some multiples of 4 are absent, such as 244, 304 and 312. Indices that map to those
		/// addresses have no entry.
		/// </summary>
		private List<JmKeyboardAddressParam> _keyBoardAddressArray = new List<JmKeyboardAddressParam>() { new JmKeyboardAddressParam(41,0,"Esc"),
	new JmKeyboardAddressParam(58,4,"F1"),
	new JmKeyboardAddressParam(59,8,"F2"),
	new JmKeyboardAddressParam(60,12,"F3"),
	new JmKeyboardAddressParam(61,16,"F4"),
	new JmKeyboardAddressParam(62,20,"F5"),
	new JmKeyboardAddressParam(63,24,"F6"),
	new JmKeyboardAddressParam(64,28,"F7"),
	new JmKeyboardAddressParam(65,32,"F8"),
	new JmKeyboardAddressParam(66,36,"F9"),
	new JmKeyboardAddressParam(67,40,"F10"),
	new JmKeyboardAddressParam(68,44,"F11"),
	new JmKeyboardAddressParam(69,48,"F12"),
	new JmKeyboardAddressParam(70,52,"Print Scroll"),
	new JmKeyboardAddressParam(71,56,"Scroll Lock"),
	new JmKeyboardAddressParam(72,60,"Pause Break"),
	new JmKeyboardAddressParam(53,64,"`~"),
	new JmKeyboardAddressParam(30,68,"1"),
	new JmKeyboardAddressParam(31,72,"2"),
	new JmKeyboardAddressParam(32,76,"3"),
	new JmKeyboardAddressParam(33,80,"4"),
	new JmKeyboardAddressParam(34,84,"5"),
	new JmKeyboardAddressParam(35,88,"6"),
	new JmKeyboardAddressParam(36,92,"7"),
	new JmKeyboardAddressParam(37,96,"8"),
	new JmKeyboardAddressParam(38,100,"9"),
	new JmKeyboardAddressParam(39,104,"0"),
	new JmKeyboardAddressParam(45,108,"-_"),
	new JmKeyboardAddressParam(46,112,"+="),
	new JmKeyboardAddressParam(42,116,"Backspace"),
	new JmKeyboardAddressParam(73,120,"Insert"),
	new JmKeyboardAddressParam(74,124,"Home"),
	new JmKeyboardAddressParam(43,128,"Tab"),
	new JmKeyboardAddressParam(20,132,"Q"),
	new JmKeyboardAddressParam(26,136,"W"),
	new JmKeyboardAddressParam(8,140,"E"),
	new JmKeyboardAddressParam(21,144,"R"),
	new JmKeyboardAddressParam(23,148,"T"),
	new JmKeyboardAddressParam(28,152,"Y"),
	new JmKeyboardAddressParam(24,156,"U"),
	new JmKeyboardAddressParam(12,160,"I"),
	new JmKeyboardAddressParam(18,164,"O"),
	new JmKeyboardAddressParam(19,168,"P"),
	new JmKeyboardAddressParam(47,172,"{["),
	new JmKeyboardAddressParam(48,176,"]}"),
	new JmKeyboardAddressParam(49,180,"|\\"),
	new JmKeyboardAddressParam(76,184,"Delete"),
	new JmKeyboardAddressParam(77,188,"End"),
	new JmKeyboardAddressParam(57,192,"Caps Lock"),
	new JmKeyboardAddressParam(4,196,"A"),
	new JmKeyboardAddressParam(22,200,"S"),
	new JmKeyboardAddressParam(7,204,"D"),
	new JmKeyboardAddressParam(9,208,"F"),
	new JmKeyboardAddressParam(10,212,"G"),
	new JmKeyboardAddressParam(11,216,"H"),
	new JmKeyboardAddressParam(13,220,"J"),
	new JmKeyboardAddressParam(14,224,"K"),
	new JmKeyboardAddressParam(15,228,"L"),
	new JmKeyboardAddressParam(51,232,":;"),
	new JmKeyboardAddressParam(52,236,"'\""),
	new JmKeyboardAddressParam(40,240,"Enter"),
	new JmKeyboardAddressParam(75,248,"Page Up"),
	new JmKeyboardAddressParam(78,252,"Page Down"),
	new JmKeyboardAddressParam(225,256,"Left Shift"),
	new JmKeyboardAddressParam(29,260,"Z"),
	new JmKeyboardAddressParam(27,264,"X"),
	new JmKeyboardAddressParam(6,268,"C"),
	new JmKeyboardAddressParam(25,272,"V"),
	new JmKeyboardAddressParam(5,276,"B"),
	new JmKeyboardAddressParam(17,280,"N"),
	new JmKeyboardAddressParam(16,284,"M"),
	new JmKeyboardAddressParam(54,288,"<,"),
	new JmKeyboardAddressParam(55,292,">."),
	new JmKeyboardAddressParam(56,296,"?/"),
	new JmKeyboardAddressParam(229,300,"Right Shift"),
	new JmKeyboardAddressParam(82,308,"Up"),
	new JmKeyboardAddressParam(224,320,"Left Ctrl"),
	new JmKeyboardAddressParam(227,324,"Left Win"),
	new JmKeyboardAddressParam(226,328,"Left Alt"),
	new JmKeyboardAddressParam(44,340,"Space"),
	new JmKeyboardAddressParam(230,352,"Right Alt"),
	new JmKeyboardAddressParam(231,356,"Fn"),
	new JmKeyboardAddressParam(101,360,"Menu"),
	new JmKeyboardAddressParam(228,364,"Right Ctrl"),
	new JmKeyboardAddressParam(80,368,"Left"),
	new JmKeyboardAddressParam(81,372,"Down"),
	new JmKeyboardAddressParam(79,376,"Right"),
	new JmKeyboardAddressParam(88,380,"Num Enter"),
	new JmKeyboardAddressParam(83,384,"Num Lock"),
	new JmKeyboardAddressParam(84,388,"Num /"),
	new JmKeyboardAddressParam(85,392,"Num *"),
	new JmKeyboardAddressParam(86,396,"Num -"),
	new JmKeyboardAddressParam(87,400,"Num +"),
	new JmKeyboardAddressParam(97,404,"Num 9"),
	new JmKeyboardAddressParam(96,408,"Num 8"),
	new JmKeyboardAddressParam(95,412,"Num 7"),
	new JmKeyboardAddressParam(92,416,"Num 4"),
	new JmKeyboardAddressParam(93,420,"Num 5"),
	new JmKeyboardAddressParam(94,424,"Num 6"),
	new JmKeyboardAddressParam(91,428,"Num 3"),
	new JmKeyboardAddressParam(90,432,"Num 2"),
	new JmKeyboardAddressParam(89,436,"Num 1"),
	new JmKeyboardAddressParam(98,440,"Num 0"),
	new JmKeyboardAddressParam(99,444,"Num .")
};
		/// <summary>
		/// RGB地址映射表
		/// </summary>
		public virtual List<JmKeyboardAddressParam> KeyBoardAddressArray { get { return _keyBoardAddressArray; } }
		/// <summary>
		/// 获取地址映射
		/// </summary>
		/// <param name="usageId"></param>
		/// <returns></returns>
		public int GetAddressMatrixId(short usageId)
        {
			// The usage id becomes a position by dividing the address by 4; usage 4 (A) at 196
			// gives 49. An unknown usage returns 0, which is also Esc's position.
			int retId = 0;
			foreach(var item in KeyBoardAddressArray)
            {
				if(item.KeyId== usageId)
                {
					retId = item.KeyAddress/4;
					break;
                }
            }
			return retId;
        }
		public int GetUsageIdByIndex(int index)
        {
			// The inverse lookup: index 49 finds address 196 and returns usage 4. An index on a
			// gap, such as 61 (address 244), returns 0.
			int newindex = index * 4;
			int result = 0;
			foreach (var item in KeyBoardAddressArray)
			{
				if (item.KeyAddress== newindex)
				{
					result = item.KeyId ;
					break;
				}
			}
			return result;
		}
		
		/// <summary>
		/// Brightness levels run from 0 to 9 unless a subclass overrides them.
		/// </summary>
		public virtual int MaxBrightness { get { return 0x09; } }
		public virtual int MinBrightness { get { return 0x00; } }
		/// <summary>
		/// 雪地键位
		/// </summary>
		public void SetSnipAssign(DeviceBase device)
		{
			// Walks the given device's current profile and skips buttons that equal that device's
			// defaults. Function 0x16 assignments are encoded with that device's converter,
			// including its CorrectKeyId, but written through this object's HidDevice at this
			// object's sel_profile_id. A device that is not a JmDeviceBase makes the cast throw.
			int index = 0;
			ProfileBase profile = device.CurrentProfile;
			foreach (ProfileKeyButtonParam item in profile.ButtonsParam)
			{
				if (item.Compare(device.ProfileDefalut.ButtonsParam[index])) { index++; continue; }
				if (item.FunctionId == 0x16)
				{
					if (((JmDeviceBase)device).WelverenButtonToJm(item.FunctionId, item.Data, item.KeyId, out byte[] data, out byte[] tmpkeyData, out int newKeyId))
					{
						bool ret = HidDevice.SetButtonAssign((byte)sel_profile_id, newKeyId, data);
						if (ret)
						{
							if (tmpkeyData != null)
							{
								HidDevice.SetKeyButtonData((byte)sel_profile_id, newKeyId, tmpkeyData);
							}
						}
					}
				}
				index++;
			}
		}
		/// <summary>
		/// 是否有动态灯
		/// </summary>
		public bool SetMovingMouseLightClose(bool LightingState)
		{
			// The lighting state is forwarded to the HID device as given.
			return HidDevice.SetMovingMouseLightClose(LightingState);
		}
		public bool GetMovingMouseLightClose()
		{
			return HidDevice.GetMovingMouseLightClose();
		}
	}
	#endregion
}
