/*
 * Adapts a family of HID devices and dongles, reached through a JmUsbHidDevice, to the program's
 * generic DeviceBase model: it opens the device, reads its firmware version and profiles, and
 * writes profiles and key bindings back. Profiles are kept in three places that this class keeps
 * in step: disk copies, the editable ObscProfiles list with its ObscProfileBackup clone, and the
 * device's onboard memory. The onboard memory is read and written through virtual hooks whose base
 * versions do nothing or return false. Key bindings are translated both ways between generic
 * function ids and the device's 4-byte parameter records plus optional key-sequence blocks, and
 * macros are packed into 5-byte records. CreateDataDirectory must run before profiles are loaded
 * or the selection changes, because both use the Ini file it opens.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Collections.Generic;
using ToolLibrary;
using UsbHidDevice;

namespace BelteTor
{
    public class QfDeviceBase : DeviceBase
    {      
        #region 成员，属性
        /// <summary>
        /// Every device command in this class goes through this handle. Initialize assigns it from
        /// the device object, and CloseDevice releases it for non-wireless devices.
        /// </summary>
        public JmUsbHidDevice HidDevice;
        /// <summary>
        /// Callback shape that takes the reporting device and the raw report bytes;
        /// DeviceNotificationAction holds one such callback.
        /// </summary>
        public delegate void QfDeviceNotification(DeviceBase device, byte[] data);
        public QfDeviceNotification DeviceNotificationAction;
        /// <summary>
        /// StandarQfMacro subtracts this from a BUTTON keycode to get the bit number of the mask
        /// byte it writes, so keycode 0x102 gives 1 &lt;&lt; 2 = 4.
        /// </summary>
        protected const int MAX_REGION = 0x100;
        #endregion

        #region 构造函数
        /// <summary>
        /// These two constructors only set the firmware type. HidDevice stays null unless it is
        /// assigned through the public field, so every method that forwards to it needs the
        /// three-argument constructor.
        /// </summary>
        public QfDeviceBase() : base()
        {
            FwType = FirmwareType.Qf;
        }
        public QfDeviceBase(ushort vid, ushort pid) : base(vid, pid)
        {
            FwType = FirmwareType.Qf;
        }
        /// <summary>
        /// The base constructor runs first, then Initialize opens the HID channel and reads the
        /// firmware version, so device traffic already happens during construction. The type tests
        /// in Initialize see the runtime subclass even though they run from this constructor, so
        /// dongle and wireless subclasses take their own branch.
        /// </summary>
        public QfDeviceBase(ushort vid, ushort pid, object deviceObject) : base(vid, pid, deviceObject)
        {   
            Initialize(deviceObject);
        }
        #endregion

        #region 虚属性
        /// <summary>
        /// Model identifiers default to 0 here; a subclass returns its own values.
        /// </summary>
        public virtual byte Cid
        {
            get { return 0; }
        }
        public virtual byte Mid
        {
            get { return 0; }
        }
        public virtual byte QfDevType    //此产品类型号
        {
            get { return 0; }
        }
        /// <summary>
        /// With this default of 1, SaveProfiles_backup never switches the active onboard slot, and
        /// GetProfilesQf only fills in the profile with ID 0.
        /// </summary>
        public override uint MAX_MEMORY_PROFILE
        {
            get { return 1; }   //默认为1
        }
        /// <summary>
        /// Only the file name of the updater is returned, with no directory.
        /// </summary>
        public override string FwUpdateTool
        {
            get { return "LANBERIO_Device_FirmwareUpdater_Qf.exe"; }
        }
        #endregion

        #region 函数
        /// <summary>
        /// The caller must pass a JmUsbHidDevice. With the 'as' cast, any other type leaves
        /// HidDevice null, and the next line then throws.
        /// </summary>
        private void Initialize(object deviceObject)
        {
            FwType = FirmwareType.Qf;
            // The line after this builds the serial number from the VID and PID as eight
            // upper-case hex digits: VID 0x1A2B and PID 0x0003 give 1A2B0003. CreateDataDirectory
            // later uses that string as the device's folder name.
            HidDevice = deviceObject as JmUsbHidDevice;
            //序列号
            SerialNumber = string.Format("{0:X4}{1:X4}", HidDevice.Vid, HidDevice.Pid);
            // Scratch buffer for the version reply; only its first two bytes are read below.
            byte[] buff = new byte[128];
          
            // IDongle is tested first, so a type that is both a dongle and wireless takes the
            // dongle branch with the extra flag. Other wireless devices do not start the
            // controller here. Every branch that does start it registers DeviceNotificationFunc
            // for incoming reports.
            if (this is IDongle)
                HidDevice.InitHidUsbController(DeviceNotificationFunc, true);
            else if (!(this is IWireless))
            {
                HidDevice.InitHidUsbController(DeviceNotificationFunc);
            }

            // The version is two bytes, high byte first: a reply starting 0x01, 0x05 gives
            // FwVersion 0x0105 (261). When the read fails, FwVersion keeps whatever value it had
            // before.
            if (GetFirmwareVer(ref buff))
            {
                FwVersion = (buff[0] << 8) | buff[1];
            }

            //设备名字和类型
            ProductInfo = HidDevice.ProductName;
        }
        /// <summary>
        /// 设备通知函数
        /// </summary>
        /// <param name="data"></param>
        private void DeviceNotificationFunc(byte[] data)
        {
            // Only reports with first byte 0x09 and second byte 0x03 go further. Byte 6 is read
            // only for those, so such a report must hold at least 7 bytes or the index throws. All
            // other reports are ignored.
            if (data[0] == 0x09)
            {
                if (data[1] == 0x03 && data[6] == 0)      //#define EEPROM_DEVICE_LIST         3
                {
                    // Only a QfDongle with a subscriber reacts. Each ConnectParam entry whose
                    // Status is 1 is reported through WirelessDeviceChangedNotifycation with
                    // false, using the dongle's own Vid and the entry's Pid.
                    QfDongle qfDg = this as QfDongle;
                    if (qfDg != null && qfDg.WirelessDeviceChangedNotifycation != null)
                    {
                        foreach (var item in qfDg.ConnectParam)
                            if (item.Status == 1)
                                qfDg.WirelessDeviceChangedNotifycation(Vid, (ushort)item.Pid, false);
                    }
                }
            }
        }
        /// <summary>
        /// Initialize calls this from the base constructor, so an override runs before the subclass
        /// constructor body has set any of its own fields.
        /// </summary>
        public virtual bool GetFirmwareVer(ref byte[] ver)
        {
            return HidDevice.GetFirmwareVer(ref ver);
        }
        /// <summary>
        /// For wireless devices the handle is left open, and this call does nothing.
        /// </summary>
        public override void CloseDevice()
        {
            if (HidDevice != null && !IsWirelessDevice)
            {
                HidDevice.CloseDeviceHandle();
            }
        }
        /// <summary>
        /// 资源释放
        /// 每个子类都需要这样来写
        /// </summary>
        public override void Free()
        {
            // Saving and the driver-state change both talk to the device through HidDevice, so
            // they run while the handle is still open, before CloseDevice releases it.
            SaveProfiles();
            SetPcDriverState(false, true);
            CloseDevice();
        }
        #endregion

        #region 协议
        /// <summary>
        /// Forwards to the HID device; check defaults to true and is passed through unchanged.
        /// </summary>
        public bool SetPcDriverState(bool isOn, bool check = true)
        {
            return HidDevice.SetPcDriverState(isOn, check);
        }
        #endregion

        #region 以下开始重构后的
        /// <summary>
        /// 依据ID号，创建该设备数据保存目录
        /// </summary>
        /// <param name="homeDirectiory"></param>
        /// <returns></returns>
        public override bool CreateDataDirectory(string homeDirectiory)
        {
            // An empty or null serial number is rebuilt from Vid and Pid in the same way
            // Initialize builds it, so a device built without a device object still gets a VID+PID
            // folder name.
            string sn;
            if(null != SerialNumber && SerialNumber.CompareTo("") != 0)
                sn = string.Format("{0}", SerialNumber);
            else
            {
                SerialNumber = string.Format("{0:X4}{1:X4}", Vid, Pid);
                sn = string.Format("{0}", SerialNumber);
            }

            // Layout under the home directory: home\serial holds config.dat and a Profile
            // subfolder. Macro sits directly under home and is shared by every device that uses
            // the same home directory.
            dataDirectory = string.Format(@"{0}\{1}", homeDirectiory, sn);
            // Each folder is created only when it is missing, so a second call changes nothing on
            // disk. Exceptions from Directory.CreateDirectory propagate; otherwise the method
            // returns true.
            if (!Directory.Exists(dataDirectory))
                Directory.CreateDirectory(dataDirectory);

            profileDirectory = string.Format(@"{0}\Profile", dataDirectory);
            if (!Directory.Exists(profileDirectory))
                Directory.CreateDirectory(profileDirectory);

            macroDirectory = string.Format(@"{0}\Macro", homeDirectiory);
            if (!Directory.Exists(macroDirectory))
                Directory.CreateDirectory(macroDirectory);

            configFilePath = string.Format(@"{0}\config.dat", dataDirectory);
            // GetProfilesQf and ProfileSelectedChangedFunc read and store the selected profile
            // index through Ini, so this method must run before either of them. A repeated call
            // replaces the handler.
            Ini = new CaldeLor.CIniFileHandler(configFilePath);
            return true;
        }
        /// <summary>
        /// Base hook that writes a profile to device memory. This version does nothing and returns
        /// false. SaveProfiles, SaveProfiles_backup and ProfileSelectedChangedFunc call it and do
        /// not use its result.
        /// </summary>
        public virtual bool SaveMemorryProfileFunction(ProfileBase Param)
        {
            return false;
        }

        /// <summary>
        /// Writes back only the selected profile. When the backup list has no entry at
        /// sel_profile_id, nothing is read, written or saved, and the result is true.
        /// </summary>
        public override bool SaveProfiles()
        {
            //最近一次的停靠配置
            bool ret = true;
            if (ObscProfileBackup.Count > base.sel_profile_id)
            {
                // An onboard profile is compared with the device copy in the same slot and written
                // only when they differ. ret becomes the result of the read, not the result of the
                // write.
                if (ObscProfileBackup[sel_profile_id].IsOnBoard)
                {
                    ProfileBase onBorad;
                    ret = GetMemorryProfile(sel_profile_id, out onBorad);

                    if (ret && !onBorad.CompareProfileParam(ObscProfileBackup[sel_profile_id]))
                    {
                        SaveMemorryProfileFunction(ObscProfileBackup[sel_profile_id]);
                    }
                }
                else
                {
                    // A profile that is not onboard is handled through slot 0 instead. Device slot
                    // 0 is compared with backup entry 0, and backup entry 0 is what gets written
                    // when they differ.
                    ProfileBase onBorad;
                    ret = GetMemorryProfile(0, out onBorad);
                    
                    if (ret && !onBorad.CompareProfileParam(ObscProfileBackup[0]))
                    {
                        SaveMemorryProfileFunction(ObscProfileBackup[0]);
                    }
                }

                // The selected backup is saved to disk whether or not the device read succeeded.
                BackupHarddiskProfile(sel_profile_id, ObscProfileBackup[sel_profile_id]);
            }
            return ret;
        }
        /// <summary>
        /// 保存Profiles的修改信息，默认方式
        /// 没有停靠的写到当前Profile,停靠的，写到板载配置
        /// </summary>
        /// <returns></returns>
        public bool SaveProfiles_backup()
        {
            bool result = true;
            //最近一次的停靠配置
            byte lastId = sel_profile;
            foreach (ProfileBase item in ObscProfileBackup)
            {
                if (item.IsOnBoard)
                {
                    // The active slot is switched only on devices with more than one memory
                    // profile, and only for a ProfileId up to MAX_MEMORY_PROFILE. A failed switch
                    // stops the loop with result false.
                    if (MAX_MEMORY_PROFILE > 1 && item.ProfileId <= MAX_MEMORY_PROFILE)
                    {
                        result = HidDevice.SetProfileActive(item.ProfileId);
                        if(!result)
                            break;
                        lastId = item.ProfileId;
                    }
                    // A failed read also stops the loop. The profile being processed and all later
                    // ones are then not backed up to disk.
                    ProfileBase onBorad;
                    result = GetMemorryProfile(item.ProfileId, out onBorad);
                    if(!result)
                        break;

                    if (!onBorad.CompareProfileParam(item))
                    {
                        SaveMemorryProfileFunction(item);
                    }
                }

                BackupHarddiskProfile(item.ID, item);
            }

            // Example: on a device with three memory profiles, with sel_profile 1 and onboard
            // backups for slots 1 and 2, the loop leaves slot 2 active, so slot 1 is made active
            // again here. After a failure nothing is restored.
            if (result && lastId != sel_profile)
            {
                HidDevice.SetProfileActive(base.sel_profile);
            }

            return result;
        }

        /// <summary>
        /// 标准MACRO RAM码
        /// </summary>
        /// <param name="macroDatas"></param>
        /// <returns></returns>
        public virtual void StandarQfMacro(ObservableCollection<MacroData> macroDatas, out byte[] buf, out int count)
        {
            // The first pass counts only visible BUTTON, KEY_MAKE and KEY_BREAK events, because
            // each takes one 5-byte record. Delays are folded into the record before them, and
            // WHEEL or CURSOR events are dropped.
            count = 0;
            foreach (MacroData item in macroDatas)
            {
                if (item.Show)
                {
                    switch ((EventIndex)item.EventId)
                    {
                        case EventIndex.BUTTON: count++; break;
                        case EventIndex.KEY_MAKE: count++; break;
                        case EventIndex.KEY_BREAK: count++; break;
                        case EventIndex.DELAY_1:
                        case EventIndex.DELAY_2:
                        case EventIndex.DELAY_3:
                        default: break;
                    }
                }
            }
            // With no countable events, buf is null rather than an empty array, so callers must
            // test for null.
            if (count == 0)
            {
                buf = null;
                return;
            }
            // At most 70 records are written; later events are skipped by the index check in the
            // second pass.
            if (count > 70)
                count = 70;
            // buf[0] holds the record count, record i fills buf[i*5+1] to buf[i*5+5], and the last
            // byte holds the checksum. For count 2 the buffer is 12 bytes: records at 1..5 and
            // 6..10, checksum at 11. Within a record, +1 is the event code, +2 the key or mask,
            // and +4 and +5 the delay; this method never writes +3.
            buf = new byte[count * 5 + 2];      //label的话，为5*number个字节，+2=2个头字节和1个校验字节
            buf[0] = (byte)count;  //count为0或者0xff的时候禁用MACRO
            int index = 0;
            // The second pass uses the same Show filter and the same three event types as the
            // first, so index stops exactly at count and the records fill the buffer.
            foreach (MacroData item in macroDatas)
            {
                if (index >= 70)
                    break;
                if (item.Show)
                {
                    switch ((EventIndex)item.EventId)
                    {
                        case EventIndex.WHEEL: break;
                        case EventIndex.CURSOR: break;
                        case EventIndex.BUTTON:
                            {
                                // A BUTTON record gets 0x44 when KeyState is 0 and 0x84 otherwise.
                                // Its key byte is a single-bit mask: Keycode 0x100 gives 1 and
                                // 0x103 gives 8.
                                buf[index * 5 + 1] = item.KeyState == 0 ? (byte)0x44 : (byte)0x84;
                                buf[index * 5 + 2] = (byte)Math.Pow(2, item.Keycode - MAX_REGION);
                                index++;
                            }
                            break;
                        case EventIndex.KEY_MAKE:
                            {
                                // KEY_MAKE and KEY_BREAK records differ only in their first byte,
                                // 0x81 for a press and 0x41 for a release. The key byte is the low
                                // 8 bits of Keycode.
                                buf[index * 5 + 1] = 0x81;
                                buf[index * 5 + 2] = (byte)item.Keycode;
                                index++;
                            }
                            break;
                        case EventIndex.KEY_BREAK:
                            {
                                buf[index * 5 + 1] = 0x41;
                                buf[index * 5 + 2] = (byte)item.Keycode;
                                index++;
                            }
                            break;
                        // A delay attaches to the record written just before it, at offsets +4 and
                        // +5 of that record. A delay before the first key event has no record and
                        // is dropped. DELAY_1 sets only the low byte, so a value of 50 writes 50
                        // to +5 and leaves +4 as it was.
                        case EventIndex.DELAY_1:
                            if (index > 0)
                            {
                                buf[(index - 1) * 5 + 5] = (byte)item.DelayValue;
                            }
                            break;
                        // DELAY_2 stores a 16-bit value, high byte first: 300 writes 0x01 to +4
                        // and 0x2C to +5.
                        case EventIndex.DELAY_2:
                            if (index > 0)
                            {
                                buf[(index - 1) * 5 + 4] = (byte)((int)item.DelayValue >> 8);
                                buf[(index - 1) * 5 + 5] = (byte)((int)item.DelayValue & 0xff);
                            }
                            break;
                        // DELAY_3 writes 0xFF to both delay bytes, whatever DelayValue holds.
                        case EventIndex.DELAY_3:
                            if (index > 0)
                            {
                                buf[(index - 1) * 5 + 4] = 0xff;
                                buf[(index - 1) * 5 + 5] = 0xff;
                            }
                            break;
                    }
                }
            }
            // CheckSum receives the whole buffer while its last byte is still zero, and the result
            // goes into that last byte.
            buf[count * 5 + 1] = JmUsbHidDevice.CheckSum(buf);
        }

        /// <summary>
        /// Counts BUTTON, KEY_MAKE and KEY_BREAK events like the first pass of StandarQfMacro. It
        /// also counts items whose Show is false and applies no 70-record cap, so its result can be
        /// larger than the count StandarQfMacro writes.
        /// </summary>
        public static int  GetValidActionCount(ObservableCollection<MacroData> macroDatas)
        {
            int count = 0;
            foreach (MacroData item in macroDatas)
            {
                switch ((EventIndex)item.EventId)
                {
                    case EventIndex.BUTTON: count++; break;
                    case EventIndex.KEY_MAKE: count++; break;
                    case EventIndex.KEY_BREAK: count++; break;
                   
                }
            }
            return count;
        }

        /// <summary>
        /// Reapplies the non-button settings of the first profile whose ProfileId matches. Key
        /// bindings are left alone, and the result is true even when no profile matches.
        /// </summary>
        public override bool ResetProfile(byte profileId)
        {
            foreach (ProfileBase pro in ObscProfiles)
            {
                if (pro.ProfileId == profileId)
                {
                    SetParamWithoutKeyButton(pro);
                    break;
                }
            }
            return true;
        }
        /// <summary>
        /// Does nothing and reports success.
        /// </summary>
        public override bool NoticeResetProfile(byte profileId)
        {
            return true;
        }
        /// <summary>
        /// No hardware data is read in this class, so CopyHardWare also returns false.
        /// </summary>
        public override bool GetHardWare()
        {
            return false;
        }

        public override bool CopyHardWare(DeviceBase device)
        {
            return GetHardWare();
        }

        /// <summary>
        /// Hook that maps a generic key id to the device's own numbering; TogranButtonToQf returns
        /// its result as newKeyId. The base mapping returns the id unchanged.
        /// </summary>
        protected virtual int CorrectKeyId(int keyId)
        {
            return keyId;
        }
        /// <summary>
        /// 设备按键转通用按钮值
        /// </summary>
        /// <param name="functionId"></param>
        /// <param name="param"></param>
        /// <param name="keyData"></param>
        /// <param name="keyId"></param>
        /// <returns></returns>
        public virtual void QfButtonToTogran(int keyId, byte[] paramData, byte[] keyData, byte[] macroData, out byte functionId, out byte[] param)
        {
            // Each key owns a 4-byte record in paramData starting at offset 96: key 1 at 96, key 3
            // at 104. The type byte sits at the start of the record and its parameters at +1 and
            // +2. This is the reverse of the 4-byte paramData that TogranButtonToQf builds.
            int paraId = 96 + (keyId - 1) * 4;
            // functionId starts at 1 and param as five zero bytes. Any type or sub-value not
            // matched below keeps these defaults.
            functionId = 1;
            param = new byte[5];
            byte tranFuncId = paramData[paraId];
            switch (tranFuncId)
            {
                // A type byte of 0 decodes to function 0.
                case 0:
                    functionId = 0;
                    break;
                // Keys 5 and 4 get fixed mouse numbers. Other keys turn their one-bit mask into
                // its bit number plus one, so a mask of 0x04 gives 3. TogranButtonToQf does the
                // reverse with 2^(data[0]-1).
                case (byte)QfFunctionType.MOUSE:
                    functionId = (byte)TrenFunctionType.MOUSE;
                    if (keyId == 5)
                    {
                        param[0] = 5;
                    }
                    else if (keyId == 4)
                    {
                        param[0] = 4;
                    }
                    else
                    {
                        param[0] = (byte)(Math.Log(paramData[paraId + 1], 2.0) + 1);
                    }
                    break;
                // Sub-values 1, 2 and 3 select media key, media control and middle button; any
                // other sub-value keeps functionId 1.
                case (byte)QfFunctionType.MULTIMEDIA:
                    {
                        if (paramData[paraId + 1] == 0x01)
                        {
                            functionId = (byte)TrenFunctionType.MEDIA_KEY;
                        }
                        else if (paramData[paraId + 1] == 0x02)
                        {
                            functionId = (byte)TrenFunctionType.MEDIA_CONTROL;
                        }
                        else if (paramData[paraId + 1] == 0x03)   //中键功能
                        {
                            functionId = (byte)TrenFunctionType.MIDDLE_BUTTON;
                        }
                    }
                    break;
                // Device value 2 decodes to 1, and anything else decodes to 255. The encoder
                // writes 1 for 255 and 2 for every other value, so a stored 1 reads back as 255
                // and a stored 2 reads back as 1.
                case (byte)QfFunctionType.DPI:
                    functionId = (byte)TrenFunctionType.DPI;
                    //For safe
                    param[0] = (byte)(paramData[paraId + 1] == 2 ? 1 : 255);
                    break;
                // A second parameter of 0x02 marks a plain button, which is how the encoder writes
                // BUTTON (0x0a, 0x02). Anything else is a roller whose amount goes to param[2],
                // the byte the roller encoder reads as the low half. Example: data {1, 0, 20} is
                // stored as 20 and decodes to param[0] 1 and param[2] 20.
                case (byte)QfFunctionType.BUTTON:
                    param[0] = 1;
                    if (paramData[paraId + 2] == 0x02)
                    {
                        functionId = (byte)TrenFunctionType.BUTTON;
                    }
                    else
                    {
                        functionId = (byte)TrenFunctionType.ROLLER;
                        param[2] = paramData[paraId + 1];
                    }
                    break;
                case (byte)QfFunctionType.KEY_VALUE:
                    {
                        // Key-sequence data takes 32 bytes per key, so key 2 starts at offset 32.
                        // The first byte is the record count, followed by 3-byte entries with the
                        // status first and the key code second, as TogranButtonToQf lays them out.
                        int keyGroupo = (keyId - 1) * 32;
                        //单击键
                        if (keyData[keyGroupo] == 0x2)
                        {
                            if (keyData[keyGroupo + 1] == (byte)QfKeyStatusValue.MAKE_MANY)
                            {
                                functionId = (byte)TrenFunctionType.KEY_VALUE;
                                param[0] = keyData[keyGroupo + 2];
                                break;
                            }
                            else if (keyData[keyGroupo + 1] == (byte)QfKeyStatusValue.MAKE_SINGLE)
                            {
                                functionId = (byte)TrenFunctionType.KEY_VALUE;
                                param[1] = keyData[keyGroupo + 2];
                                break;
                            }
                            else if (keyData[keyGroupo + 1] == (byte)QfKeyStatusValue.MAKE_OR)
                            {
                                functionId = (byte)TrenFunctionType.SNIPE;
                                param[0] = keyData[keyGroupo + 3];
                                param[1] = keyData[keyGroupo + 2];
                                break;
                            }
                            break;
                        }
                        //组合键
                        else if (keyData[keyGroupo] == 0x4)
                        {
                            functionId = (byte)TrenFunctionType.KEY_VALUE;
                            for (int i = 0; i < 2; ++i)
                            {
                                if (keyData[keyGroupo + i * 3 + 1] == (byte)QfKeyStatusValue.MAKE_MANY)
                                {
                                    param[0] |= keyData[keyGroupo + i * 3 + 2];
                                }
                                else if (keyData[keyGroupo + i * 3 + 1] == (byte)QfKeyStatusValue.MAKE_SINGLE)
                                {
                                    functionId = (byte)TrenFunctionType.KEY_VALUE;
                                    if (param[1] == 0)
                                        param[1] = keyData[keyGroupo + i * 3 + 2];
                                    else
                                        param[2] = keyData[keyGroupo + i * 3 + 2];
                                }
                            }
                            break;
                        }
                        else if (keyData[keyGroupo] == 0x6)
                        {
                            functionId = (byte)TrenFunctionType.KEY_VALUE;
                            for (int i = 0; i < 3; ++i)
                            {
                                if (keyData[keyGroupo + i * 3 + 1] == (byte)QfKeyStatusValue.MAKE_MANY)
                                {
                                    param[0] |= keyData[keyGroupo + i * 3 + 2];
                                }
                                else if (keyData[keyGroupo + i * 3 + 1] == (byte)QfKeyStatusValue.MAKE_SINGLE)
                                {
                                    functionId = (byte)TrenFunctionType.KEY_VALUE;
                                    if (param[1] == 0)
                                        param[1] = keyData[keyGroupo + i * 3 + 2];
                                    else
                                        if (param[2] == 0)
                                            param[2] = keyData[keyGroupo + i * 3 + 2];
                                        else
                                            param[3] = keyData[keyGroupo + i * 3 + 2];
                                }
                            }
                            break;
                        }
                        break;
                    }
                case (byte)QfFunctionType.MACRO:
                    {
                        // The key slot is in +1 and the marker in +2, as the encoder writes them.
                        // A marker of 0xff decodes as no macro, leaving functionId at its
                        // default of 1. 0xfe means stop and 0xfd means pause.
                        if (paramData[paraId + 2] == 0xff)
                        {
                            break;
                        }
                        else if (paramData[paraId + 2] == 0xfe)
                        {
                            functionId = (byte)TrenFunctionType.MACRO_STOP_PROGRESS;
                            break;
                        }
                        else if (paramData[paraId + 2] == 0xfd)
                        {
                            functionId = (byte)TrenFunctionType.MACRO_PAUSH;
                            break;
                        }
                        else
                        {
                            // Any other marker is the loop count, returned in param[2]; the
                            // encoder caps it at 250.
                            functionId = (byte)TrenFunctionType.MACRO;
                            param[2] = paramData[paraId + 2];
                            break;
                        }
                    }
                // DPI_CYCLE and DISABLE carry no parameters when decoded.
                case (byte)QfFunctionType.DPI_CYCLE:
                    functionId = (byte)TrenFunctionType.DPI_CYCLE;
                    break;
                case (byte)QfFunctionType.DISABLE:
                    functionId = (byte)TrenFunctionType.DISABLE;
                    break;
                // LED mode uses the mapping opposite to DPI: device value 2 decodes to 255, and
                // anything else decodes to 1. The encoder writes 2 for 255 and 1 otherwise, so
                // both directions agree.
                case (byte)QfFunctionType.LED_MODE:
                    {
                        functionId = (byte)TrenFunctionType.LED_MODE;
                        param[0] = (byte)(paramData[paraId + 1] == 2 ? 255 : 1);
                    }
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// 通用转QF设备
        /// </summary>
        /// <param name="functionId"></param>
        /// <param name="data"></param>
        /// <param name="keyId"></param>
        /// <param name="paramData"></param>
        /// <param name="keyData"></param>
        /// <param name="newKeyId"></param>
        /// <returns></returns>
        protected bool TogranButtonToQf(byte functionId, byte[] data, int keyId, out byte[] paramData, out byte[] keyData, out int newKeyId)
        {
            // paramData is 4 bytes on every path. keyData stays null unless a key sequence is
            // built, which only KEY_VALUE with at least one key and a matched SNIPE pair do.
            paramData = new byte[4];
            keyData = null;
            //暂时禁掉orginal的按键操作
            if (keyId == 11 || keyId == 10)
            {
                newKeyId = -1;
                return false;
            }
            newKeyId = CorrectKeyId(keyId);
            switch (functionId)
            {
                case (byte)TrenFunctionType.BUTTON:
                    {
                        paramData[(byte)ProfileSetOffset.TYPE] = (byte)QfFunctionType.BUTTON;
                        paramData[(byte)ProfileSetOffset.PARAM] = 0x0a;
                        paramData[(byte)ProfileSetOffset.PARAM + 1] = 0x02;
                    }
                    break;
                // data[0] is a button number counted from 1 and becomes a one-bit mask, so 3 gives
                // 0x04. A data[0] of 0 yields 2^-1, which casts to 0.
                case (byte)TrenFunctionType.MOUSE:
                    {
                        paramData[(byte)ProfileSetOffset.TYPE] = (byte)QfFunctionType.MOUSE;
                        paramData[(byte)ProfileSetOffset.PARAM] = (byte)(Math.Pow(2, data[0] - 1));
                    }
                    break;
                case (byte)TrenFunctionType.MEDIA_KEY:
                    {
                        paramData[(byte)ProfileSetOffset.TYPE] = (byte)QfFunctionType.MULTIMEDIA;
                        paramData[(byte)ProfileSetOffset.PARAM] = (byte)QfMediaFunction.MEDIA_KEY;
                    }
                    break;
                case (byte)TrenFunctionType.MEDIA_CONTROL:
                    {
                        paramData[(byte)ProfileSetOffset.TYPE] = (byte)QfFunctionType.MULTIMEDIA;
                        paramData[(byte)ProfileSetOffset.PARAM] = (byte)QfMediaFunction.MEDIA_CONTROL;
                    }
                    break;
                case (byte)TrenFunctionType.MIDDLE_BUTTON:
                    {
                        paramData[(byte)ProfileSetOffset.TYPE] = (byte)QfFunctionType.MULTIMEDIA;
                        paramData[(byte)ProfileSetOffset.PARAM] = (byte)QfMediaFunction.MIDDLE_BUTTON;
                    }
                    break;
                // Only a roller with data[0] equal to 1 is encoded. The 16-bit amount in
                // data[1..2] is capped at 255, so 0x01, 0x2C (300) stores 0xFF. Any other data[0]
                // leaves the type byte at 0, and IsUnstorability refuses such rollers.
                case (byte)TrenFunctionType.ROLLER:
                    {
                        if (data[0] == 1)
                        {
                            paramData[(byte)ProfileSetOffset.TYPE] = (byte)QfFunctionType.BUTTON;
                            int rollerValue = data[1] << 8 | data[2];
                            paramData[(byte)ProfileSetOffset.PARAM] = (byte)((rollerValue) > 0xff ? 0xff : (rollerValue));
                            paramData[(byte)ProfileSetOffset.PARAM + 1] = 0;
                        }
                    }
                    break;
                // 255 is stored as 1, and any other value as 2; QfButtonToTogran reads both back.
                case (byte)TrenFunctionType.DPI:
                    {
                        paramData[(byte)ProfileSetOffset.TYPE] = (byte)QfFunctionType.DPI;
                        paramData[(byte)ProfileSetOffset.PARAM] = (byte)(data[0] == 255 ? 1 : 2);  //目前code分配0,1,2
                    }
                    break;
                case (byte)TrenFunctionType.KEY_VALUE:
                    {
                        // Entries are gathered into down (codes) and key (statuses): up to eight
                        // modifier entries from data[0], then data[1] and data[2] as single keys
                        // when nonzero. Example: data {0x05, 0x04, 0} gives three entries: 0x01
                        // and 0x04 as MAKE_MANY, then 0x04 as MAKE_SINGLE.
                        int keyCount = 0;
                        byte[] down = new byte[10];
                        byte[] key = new byte[10];
                        // data[0] is a modifier mask. Bits 0x10 to 0x80 are stored with the same
                        // codes as bits 0x01 to 0x08, so the two halves of each pair encode the
                        // same way. The arrays hold all entries: eight modifier bits and two keys.
                        if (data[0] != 0)
                        {
                            if ((data[0] & 0x1) == 0x1)
                            {
                                down[keyCount] = 0x01;
                                key[keyCount] = (byte)QfKeyStatusValue.MAKE_MANY;
                                ++keyCount;
                            }
                            if ((data[0] & 0x2) == 0x2)
                            {
                                down[keyCount] = 0x02;
                                key[keyCount] = (byte)QfKeyStatusValue.MAKE_MANY;
                                ++keyCount;
                            }
                            if ((data[0] & 0x4) == 0x4)
                            {
                                down[keyCount] = 0x04;
                                key[keyCount] = (byte)QfKeyStatusValue.MAKE_MANY;
                                ++keyCount;
                            }
                            if ((data[0] & 0x8) == 0x8)
                            {
                                down[keyCount] = 0x08;
                                key[keyCount] = (byte)QfKeyStatusValue.MAKE_MANY;
                                ++keyCount;
                            }
                            if ((data[0] & 0x10) == 0x10)
                            {
                                down[keyCount] = 0x01;
                                key[keyCount] = (byte)QfKeyStatusValue.MAKE_MANY;
                                ++keyCount;
                            }
                            if ((data[0] & 0x20) == 0x20)
                            {
                                down[keyCount] = 0x02;
                                key[keyCount] = (byte)QfKeyStatusValue.MAKE_MANY;
                                ++keyCount;
                            }
                            if ((data[0] & 0x40) == 0x40)
                            {
                                down[keyCount] = 0x04;
                                key[keyCount] = (byte)QfKeyStatusValue.MAKE_MANY;
                                ++keyCount;
                            }
                            if ((data[0] & 0x80) == 0x80)
                            {
                                down[keyCount] = 0x08;
                                key[keyCount] = (byte)QfKeyStatusValue.MAKE_MANY;
                                ++keyCount;
                            }

                        }
                        if (data[1] != 0)
                        {
                            down[keyCount] = data[1];
                            key[keyCount] = (byte)QfKeyStatusValue.MAKE_SINGLE;
                            ++keyCount;
                        }
                        if (data[2] != 0)
                        {
                            down[keyCount] = data[2];
                            key[keyCount] = (byte)QfKeyStatusValue.MAKE_SINGLE;
                            ++keyCount;
                        }
                        // With no entries, because all three data bytes are zero, the type byte
                        // stays 0 and keyData stays null.
                        if (keyCount > 0)
                        {
                            paramData[(byte)ProfileSetOffset.TYPE] = (byte)QfFunctionType.KEY_VALUE;
                            // Layout: a count byte, then a press record for each entry from the
                            // front, then a release record for each entry mirrored from the back,
                            // then the checksum. With keyCount = 1, keyDataLength = 8: press at
                            // 1..2, release at 4..5, checksum at 7.
                            int keyDataLength = keyCount * 6 + 2;
                            keyData = new byte[keyDataLength];
                            // Two records per entry, one press and one release. The decoder reads
                            // back 0x2, 0x4 and 0x6, up to three entries.
                            keyData[0] = (byte)(2 * keyCount);
                            // Press records are written front to back and release records back to
                            // front. With keyCount 2 (14 bytes), press records sit at 1..2 and
                            // 4..5, the releases for entries 0 and 1 at 10..11 and 7..8, and the
                            // checksum at 13. A release status keeps the low four bits of the
                            // press status and sets 0x40. The third byte of each record stays 0.
                            for (int j = 0; j < keyCount; ++j)
                            {
                                if ((down[j] == 0) || (key[j] == 0))
                                    break;
                                keyData[j * 3 + 1] = key[j];
                                keyData[j * 3 + 2] = down[j];
                                keyData[keyDataLength - (j + 1) * 3 - 1] = (byte)((key[j] & 0xf) | 0x40);
                                keyData[keyDataLength - (j + 1) * 3] = down[j];
                            }
                            // As with macros, CheckSum receives the whole block while its last
                            // byte is still zero.
                            keyData[keyDataLength - 1] = JmUsbHidDevice.CheckSum(keyData);
                        }
                    }
                    break;
                // paramData[0] is set to the KEY_VALUE type, and a fixed 8-byte block is chosen
                // from data[0] and data[1]; some pairs match on data[1] alone. When nothing
                // matches, keyData stays null while the type byte still says KEY_VALUE.
                case (byte)TrenFunctionType.SNIPE:
                    {
                        paramData[0] = (byte)QfFunctionType.KEY_VALUE;
                        if (data[0] == 1 && data[1] == 0x83)
                        {
                            keyData = new byte[] { 0x02, 0x82, 0x83, 0x01, 0x42, 0x83, 0x01, 0x87 };
                        }
                        else if (data[1] == 0xe2)
                        {
                            keyData = new byte[] { 0x02, 0x82, 0xe2, 0x00, 0x42, 0xe2, 0x00, 0xcb };
                        }
                        else if (data[1] == 0xe9)
                        {
                            keyData = new byte[] { 0x02, 0x82, 0xe9, 0x00, 0x42, 0xe9, 0x00, 0xbd };
                        }
                        else if (data[1] == 0xea)
                        {
                            keyData = new byte[] { 0x02, 0x82, 0xea, 0x00, 0x42, 0xea, 0x00, 0xbb };
                        }
                        else if (data[1] == 0xcd)
                        {
                            keyData = new byte[] { 0x02, 0x82, 0xcd, 0x00, 0x42, 0xcd, 0x00, 0xf5 };
                        }
                        else if (data[1] == 0xb7)
                        {
                            keyData = new byte[] { 0x02, 0x82, 0xb7, 0x00, 0x42, 0xb7, 0x00, 0x21 };
                        }
                        else if (data[1] == 0xb5)
                        {
                            keyData = new byte[] { 0x02, 0x82, 0xb5, 0x00, 0x42, 0xb5, 0x00, 0x25 };
                        }
                        else if (data[1] == 0xb6)
                        {
                            keyData = new byte[] { 0x02, 0x82, 0xb6, 0x00, 0x42, 0xb6, 0x00, 0x23 };
                        }
                        else if (data[0] == 1 && data[1] == 0x8a)
                        {
                            keyData = new byte[] { 0x02, 0x82, 0x8a, 0x01, 0x42, 0x8a, 0x01, 0x79 };
                        }
                        else if (data[0] == 1 && data[1] == 0x92)
                        {
                            keyData = new byte[] { 0x02, 0x82, 0x92, 0x01, 0x42, 0x92, 0x01, 0x69 };
                        }
                        else if (data[0] == 1 && data[1] == 0x94)
                        {
                            keyData = new byte[] { 0x02, 0x82, 0x94, 0x01, 0x42, 0x94, 0x01, 0x65 };
                        }
                        else if (data[0] == 2 && data[1] == 0x23)
                        {
                            keyData = new byte[] { 0x02, 0x82, 0x23, 0x02, 0x42, 0x23, 0x02, 0x45 };
                        }
                        else if (data[0] == 2 && data[1] == 0x21)
                        {
                            keyData = new byte[] { 0x02, 0x82, 0x21, 0x02, 0x42, 0x21, 0x02, 0x49 };
                        }
                        else if (data[0] == 2 && data[1] == 0x27)
                        {
                            keyData = new byte[] { 0x02, 0x82, 0x27, 0x02, 0x42, 0x27, 0x02, 0x3d };
                        }
                        else if (data[0] == 2 && data[1] == 0x2a)
                        {
                            keyData = new byte[] { 0x02, 0x82, 0x2a, 0x02, 0x42, 0x2a, 0x02, 0x37 };
                        }
                        else if (data[0] == 2 && data[1] == 0x26)
                        {
                            keyData = new byte[] { 0x02, 0x82, 0x26, 0x02, 0x42, 0x26, 0x02, 0x3f };
                        }
                        else if (data[0] == 2 && data[1] == 0x25)
                        {
                            keyData = new byte[] { 0x02, 0x82, 0x25, 0x02, 0x42, 0x25, 0x02, 0x41 };
                        }
                        else if (data[0] == 2 && data[1] == 0x24)
                        {
                            keyData = new byte[] { 0x02, 0x82, 0x24, 0x02, 0x42, 0x24, 0x02, 0x43 };
                        }
                        break;
                    }
                // PARAM holds the key slot as keyId - 1, so key 3 gives 2. The loop count from
                // data[1..2] is capped at 250, so it never takes the 0xfd, 0xfe or 0xff markers
                // written by the three cases below.
                case (byte)TrenFunctionType.MACRO:
                    {
                        paramData[(byte)ProfileSetOffset.TYPE] = (byte)QfFunctionType.MACRO;
                        paramData[(byte)ProfileSetOffset.PARAM] = (byte)(keyId - 1);
                        //data[0] : times
                        int loopCount = data[1] << 8 | data[2];
                        loopCount = loopCount > 250 ? 250 : loopCount;
                        paramData[(byte)ProfileSetOffset.PARAM + 1] = (byte)loopCount;
                    }
                    break;
                case (byte)TrenFunctionType.MACRO_STOP_PROGRESS:
                    {
                        paramData[(byte)ProfileSetOffset.TYPE] = (byte)QfFunctionType.MACRO;
                        paramData[(byte)ProfileSetOffset.PARAM] = (byte)(keyId - 1);
                        paramData[(byte)ProfileSetOffset.PARAM + 1] = 0xfe;
                    }
                    break;
                case (byte)TrenFunctionType.MACRO_PAUSH:
                    {
                        paramData[(byte)ProfileSetOffset.TYPE] = (byte)QfFunctionType.MACRO;
                        paramData[(byte)ProfileSetOffset.PARAM] = (byte)(keyId - 1);
                        paramData[(byte)ProfileSetOffset.PARAM + 1] = 0xfd;
                    }
                    break;
                // 0xff is the marker QfButtonToTogran reads back as no macro.
                case (byte)TrenFunctionType.MACRO_DISABLE:
                    {
                        paramData[(byte)ProfileSetOffset.TYPE] = (byte)QfFunctionType.MACRO;
                        paramData[(byte)ProfileSetOffset.PARAM] = (byte)(keyId - 1);
                        paramData[(byte)ProfileSetOffset.PARAM + 1] = 0xff;
                    }
                    break;
                // DPI cycle always stores the fixed parameter 0x4.
                case (byte)TrenFunctionType.DPI_CYCLE:
                    {
                        paramData[(byte)ProfileSetOffset.TYPE] = (byte)QfFunctionType.DPI_CYCLE;
                        paramData[(byte)ProfileSetOffset.PARAM] = 0x4;
                    }
                    break;
                case (byte)TrenFunctionType.LED_MODE:
                    paramData[0] = (byte)QfFunctionType.LED_MODE;
                    paramData[1] = (byte)(data[0] == 255 ? 2 : 1);
                    break;
                // A profile switch stores data[0] unchanged as the target profile.
                case (byte)TrenFunctionType.ON_BOARD_PROFILE:
                    {
                        paramData[0] = (byte)QfFunctionType.PROFILE_SWITCH;
                        paramData[1] = data[0];
                    }
                    break;
                default:
                    break;
            }
            // The Qf checksum: 0x55 minus the sum of the three bytes before it.
            paramData[3] = JmUsbHidDevice.CheckSum(paramData, 0, 4);
            // Every function id apart from keys 10 and 11 reaches here with true, including ids
            // that match no case; those produce type 0 and only a checksum.
            return true;
        }

        /// <summary>
        /// Returns true for bindings this firmware cannot store. Keys 10 and 11 accept only
        /// LED_MODE, with data[0] 0x01 for key 10 and 0xff for key 11. Any other binding on them
        /// returns true at once, and an accepted one falls through to false.
        /// </summary>
        public override bool IsUnstorability(KeyButtonUnit param, ProfileBase profile)
        {
            bool ret = false;
            //10，11的情况
            if (param.KeyId == 10)
            {
                if (param.FunctionId != (byte)TrenFunctionType.LED_MODE || param.Data[0] != 0x01)
                {
                    return true;
                }
            }
            else if (param.KeyId == 11)
            {
                if (param.FunctionId != (byte)TrenFunctionType.LED_MODE || param.Data[0] != 0xff)
                {
                    return true;
                }
            }
            else if(param.FunctionId== (byte) TrenFunctionType.ROLLER)
            {
                if (param.Data[0] != 0x01)
                    ret = true;
            }
            else if (param.FunctionId == 5)
            {
                ret = true;
            }
            else if (param.FunctionId == (byte)TrenFunctionType.SNIPE)
            {
                if (param.Data[0] == 0xff)
                {
                    if (param.Data[1] == 0x01 || param.Data[1] == 0x02 || param.Data[1] == 0x03)
                        ret = true;
                }
                if (param.Data[1] == 0x6f || param.Data[1] == 0x70)
                    ret = true;
            }
            else if (param.FunctionId == (byte)TrenFunctionType.PROGRESS)
            {
                ret = true;
            }
            else if (param.FunctionId == 10)
            {
                ret = true;
            }
            else if (param.FunctionId == 11)
            {
                ret = true;
            }
            else if (param.FunctionId >= 23 && param.FunctionId <= 27)
            {
                ret = true;
            }
            else if (param.FunctionId == 31 || param.FunctionId == 32)
            {
                ret = true;
            }
            else if (param.FunctionId == 96)
            {
                ret = true;
            }
            else if (param.FunctionId >= 0xd0)
            {
                ret = true;
            }
            return ret;
        }

        /// <summary>
        /// Both overloads do nothing and return true. In this class, the reset call in
        /// CheckMacroFunction therefore changes only the in-memory entry.
        /// </summary>
        public override bool SetKeyButtonFunction(KeyButtonParamBase Param, bool saveImmediately = false)
        {
            return true;
        }

        public override bool SetKeyButtonFunction(KeyButtonParamBase Param, ProfileBase profile, byte layer, bool saveImmediately = false)
        {
            return true;
        }

        /// <summary>
        /// CheckMacroFunction ends by assigning a fresh clone to ObscProfileBackup, so the backup
        /// reflects the list after macro keys without a macro have been reset. IDs are then
        /// renumbered 0, 1, 2 and so on in list order, the info list is rebuilt to match, and the
        /// selected index is taken from the source device.
        /// </summary>
        public override bool CopyProfiles(DeviceBase deviceSrc)
        {
            this.ObscProfiles =
                this.Clone(deviceSrc.ObscProfiles);
            this.ObscProfileBackup =
                   this.Clone(this._obscProfiles);
            CheckTextFunction();
            CheckMacroFunction();
            int index = 0;
            ObservableCollection<ProfileInfomation> ppi = new ObservableCollection<ProfileInfomation>();
            foreach (ProfileBase item in ObscProfiles)
            {
                item.ID = index;
                ProfileInfomation info = new ProfileInfomation(index, item.ProfileId, item.Name);
                ppi.Add(info);
                index++;
            }
            this.ObscProfileInfo = ppi;
            this.sel_profile_id = deviceSrc.sel_profile_id;
            return true;
        }

        /// <summary>
        /// The read runs on a background STA thread while this thread polls every 100 ms. The call
        /// blocks until GetProfilesQf finishes, whatever it returns; a read that throws returns
        /// false.
        /// </summary>
        public override bool GetProfiles()
        {
            bool ret = false;
            bool isGetting = true;
            System.Threading.Thread thd = new System.Threading.Thread(new System.Threading.ThreadStart(() => {
                try
                {
                    ret = GetProfilesQf();
                }
                catch (Exception ex)
                {
                    DebugString(ex.ToString());
                }
                isGetting = false;
            }))
            {
                IsBackground = true
            };
            // The apartment state has to be set before Start; setting it on a started thread
            // throws.
            thd.SetApartmentState(System.Threading.ApartmentState.STA);
            thd.Start();
            while(isGetting)
            {
                HighPrecisionTimer.Delay2(100);
            }
            return ret;
        }

        protected override void ProfileSelectedChangedFunc(byte profileId, int selectedId, int oldSelId)
        {
            // A negative selectedId does nothing at all, not even raising the event. Every other
            // selection resets the Fn layer to 0.
            if (selectedId >= 0)
            {
                this.sel_fn_layer = 0;
                byte lastId = 0;
                // The selected index goes into the Ini first, so that GetProfilesQf opens on it at
                // the next start.
                if (oldSelId >= 0)
                {
                    //Node:切换时关机，重启后下次启动，默认的Profile ID为当前激活配置为正确Index
                    Ini.SetValue("Profile", "ID", selectedId.ToString());
                    // On a real switch between two valid indexes, the old profile is written to
                    // the device first if it is onboard. Then the new profile number is activated
                    // and the new profile's button defaults are written.
                    if (selectedId != oldSelId && ObscProfiles.Count > selectedId && ObscProfiles.Count > oldSelId)
                    {
                        if (ObscProfiles[oldSelId].IsOnBoard)
                        {
                            SaveMemorryProfileFunction(ObscProfiles[oldSelId]);
                        }
                        HidDevice.SetProfileActive(profileId);
                        //只写配置Param参数
                        SetKeyButtonDefault(ObscProfiles[selectedId]);
                    }
                    if (ObscProfiles.Count > oldSelId)
                    {
                        lastId = ObscProfiles[oldSelId].ProfileId;
                    }
                }
                else
                {
                    // With no previous selection, because oldSelId is negative, only
                    // SetProfileActive is called, with 0 as the last id.
                    SetProfileActive(profileId, lastId);
                }
                // The event fires for every non-negative selection, after the device has been
                // updated.
                if (ProfileSelectedChanged != null)
                {
                    ProfileSelectedChanged(profileId, selectedId, oldSelId);
                }
            }
        }
        public bool GetProfilesQf()
        {
            // Loads the disk profiles and picks the one whose ID matches the index saved in the
            // Ini, or 0 when none is saved. It then brings the device's active slot in line with
            // that profile, fills in missing IDs and reloads everything from disk.
            ObservableCollection<ProfileBase> hardisk;
            //先直接获取Hardisk的所有配置
            
            GetHardDiskProfile(out hardisk);
            
            // A non-numeric Ini value makes Convert.ToInt32 throw; called through GetProfiles,
            // that ends as false.
            int curId = Convert.ToInt32(Ini.GetValue("Profile", "ID", "0"));
            _sel_profile_id = curId;
            //上次停靠的Profile，即这次的选择
            _proactiveSelProfileId = curId;

            byte activeId = 1;
            // activeId starts at 1 and is replaced by the device's answer; a failed query ends the
            // whole load with false.
            bool ret = HidDevice.GetProfileActive(ref activeId);
            if (!ret)
            {
                return false;
            }
            ProfileBase curProfile = null;
            //找到当前激活的Profile
            foreach (var item in hardisk)
            {
                if (item.ID == curId)
                {
                    curProfile = item;
                    break;
                }
            }
            //在Harddisk中找不到当前的配置
            if (curProfile == null)
            {
                // Without a disk copy, the profile is read from device memory for that ID and
                // active slot, saved to disk and added to the list. In this base class the read
                // returns false, which ends the method with false.
                ret = GetMemorryProfile(curId, activeId, out curProfile);
                if(ret)
                {
                    BackupHarddiskProfile(curId, curProfile);
                    hardisk.Add(curProfile);
                }
            }
            else
            {
                // The device is switched only when its active slot differs from the profile's
                // ProfileId, and never when the device reports 1 and the ProfileId is 0. Example:
                // active slot 2 and ProfileId 3 send SetProfileActive(3).
                if (activeId != 1 || curProfile.ProfileId != 0)
                {
                    if (activeId != curProfile.ProfileId)
                        HidDevice.SetProfileActive(curProfile.ProfileId);
                }
                SetParamWithoutKeyButton(curProfile);
            }
            // The chosen profile's button defaults are written only when the earlier steps
            // succeeded. Because the base SetKeyButtonDefault returns false, the base class alone
            // returns false here.
            if(ret)
            {
                ret = SetKeyButtonDefault(curProfile);
            }
            if(!ret)
            {
                return false;
            }
            //补充
            for (int id = 0; id < MAX_MEMORY_PROFILE; id++)
            {
                ProfileBase search = null;
                foreach (ProfileBase item in hardisk)
                {
                    if (item.ID == id)
                    {
                        search = item;
                        break;
                    }
                }
                if (search == null)
                {
                    search = CreateProfile(id, (byte)(id + 1), string.Format("Profile {0}", id), true);
                    BackupHarddiskProfile(id, search);
                }
            }

            // The list is reloaded from disk so it includes the profiles created above. The backup
            // is cloned before the text and macro checks, and CheckMacroFunction clones it again
            // afterwards.
            GetHardDiskProfile(out _obscProfiles);
            this.ObscProfileBackup =
                this.Clone(this.ObscProfiles);
            CheckTextFunction();
            CheckMacroFunction();

            ObservableCollection<ProfileInfomation> ppi = new ObservableCollection<ProfileInfomation>();
            // Each ID is reset to its list position, and the info list is rebuilt in the same
            // order.
            for (int i = 0; i < ObscProfiles.Count; i++)
            {
                this.ObscProfiles[i].ID = i;
               
                ProfileInfomation info = new ProfileInfomation(i, ObscProfiles[i].ProfileId, ObscProfiles[i].Name);
                ppi.Add(info);
            }
            this.ObscProfileInfo = ppi;
            return ret;
        }

        /// <summary>
        /// 返回设备上的Profile，未必是当前Profile
        /// 执行一次，需要耗费200ms-1000ms时间
        /// </summary>
        /// <param name="memProfiles"></param>
        /// <returns></returns>
        public virtual void GetMemorryProfiles(out ObservableCollection<ProfileBase> memProfiles)
        {
            // The base version returns an empty list; an override must supply the actual read.
            memProfiles = new ObservableCollection<ProfileBase>();
        }
        /// <summary>
        /// 返回设备上的Profile，未必是当前Profile
        /// 执行一次，需要耗费200ms-1000ms时间
        /// </summary>
        /// <param name="selId"></param>
        /// <param name="profile"></param>
        /// <returns></returns>
        public virtual bool GetMemorryProfile(int selId, out ProfileBase profile)
        {
            // The base versions return false with a null profile; callers that check the result
            // then skip the device copy.
            profile = null;
            return false;
        }
        /// <summary>
        /// 返回设备上的Profile，未必是当前Profile
        /// 执行一次，需要耗费200ms-1000ms时间
        /// </summary>
        /// <param name="selId"></param>
        /// <param name="profile"></param>
        /// <returns></returns>
        public virtual bool GetMemorryProfile(int selId, byte curMemorryId, out ProfileBase profile)
        {
            profile = null;
            return false;
        }

        /// <summary>
        /// Base hook that writes a profile's button bindings to the device. Because it returns
        /// false here, GetProfilesQf fails unless a subclass overrides it.
        /// </summary>
        public virtual bool SetKeyButtonDefault(ProfileBase profile)
        {
            return false;
        }
        /// <summary>
        /// Base hook for applying a profile's non-button settings; it is empty here. ResetProfile
        /// and GetProfilesQf call it.
        /// </summary>
        public virtual void SetParamWithoutKeyButton(ProfileBase profile)
        {
        }
        /// <summary>
        /// For every profile, each normal and Fn button whose function lies in the MACRO to
        /// MACRO_DISABLE range must name, in Data[0], a macro in the shared ObscMacroInfo list with
        /// at least one item. A match copies the macro's name onto the button and increments that
        /// macro's Binding. Otherwise the button is reset to the default at the same position and
        /// sent through SetKeyButtonFunction, with layer 0 for normal buttons and 1 for Fn buttons.
        /// </summary>
        public override void CheckMacroFunction()
        {
            foreach (ProfileBase profile in ObscProfiles)
            {
                // count is the button's position and picks the matching default, so ProfileDefalut
                // needs at least as many entries as the profile has buttons.
                int count = 0;
                foreach (ProfileKeyButtonParam prey in profile.ButtonsParam)
                {
                    if (prey.FunctionId >= (byte)TrenFunctionType.MACRO && prey.FunctionId <= (byte)TrenFunctionType.MACRO_DISABLE)
                    {
                        bool find = false;
                        foreach (MacroInfo mi in DeviceBase.ObscMacroInfo)
                        {
                            if (mi.TheId == prey.Data[0] && mi.ItemCount > 0)
                            {
                                find = true;
                                prey.Name = string.Format("{0}", mi.Name);
                                mi.Binding++;
                                break;
                            }
                        }
                        if (!find)
                        {
                            prey.Copy(ProfileDefalut.ButtonsParam[count]);
                            SetKeyButtonFunction(prey.ToKeyButtonParamBase(count, this), profile, 0);
                        }
                    }
                    count++;
                }
                count = 0;
                foreach (ProfileKeyButtonParam prey in profile.FnButtonsParam)
                {
                    if (prey.FunctionId >= (byte)TrenFunctionType.MACRO && prey.FunctionId <= (byte)TrenFunctionType.MACRO_DISABLE)
                    {
                        bool find = false;
                        foreach (MacroInfo mi in DeviceBase.ObscMacroInfo)
                        {
                            if (mi.TheId == prey.Data[0] && mi.ItemCount > 0)
                            {
                                find = true;
                                prey.Name = string.Format("{0}", mi.Name);
                                mi.Binding++;
                                break;
                            }
                        }
                        if (!find)
                        {
                            prey.Copy(ProfileDefalut.FnButtonsParam[count]);
                            SetKeyButtonFunction(prey.ToKeyButtonParamBase(count, this), profile, 1);
                        }
                    }
                    count++;
                }
            }
            // The backup is refreshed after the resets so that it matches the fixed list.
            ObscProfileBackup = this.Clone(_obscProfiles);
        }

        /// <summary>
        /// Device mode is not handled here: setting does nothing, and getting leaves mode
        /// unchanged.
        /// </summary>
        public override void SetDeviceMode(DeviceMode mode)
        {

        }
        public override void GetDeviceMode(ref byte mode)
        {
           
        }

        /// <summary>
        /// Resets the selected profile's buttons to ProfileDefalut entry by entry, copying only
        /// entries that differ. Context and Name go through string.Format, which turns a null into
        /// an empty string. needChange reflects only the normal buttons; Fn buttons are reset
        /// without affecting it. The selected profile needs at least as many entries as the
        /// defaults, or the index throws.
        /// </summary>
        public override bool SetFunctionDefault()
        {
            bool needChange = false;
            List<ProfileKeyButtonParam> ppams = ObscProfiles[sel_profile_id].ButtonsParam;
            List<ProfileKeyButtonParam> fnpams = ObscProfiles[sel_profile_id].FnButtonsParam;
            int count = 0;
            foreach (ProfileKeyButtonParam item in ProfileDefalut.ButtonsParam)
            {
                if (!item.Compare(ppams[count]))
                {
                    needChange = true;
                    ppams[count].FunctionId = item.FunctionId;
                    ppams[count].KeyId = item.KeyId;
                    ppams[count].Context = string.Format("{0}", item.Context);
                    ppams[count].Name = string.Format("{0}", item.Name);
                    ppams[count].CopyParam(item.Data);
                }
                count++;
            }
            count = 0;
            foreach (ProfileKeyButtonParam item in ProfileDefalut.FnButtonsParam)
            {
                if (!item.Compare(fnpams[count]))
                {
                    fnpams[count].FunctionId = item.FunctionId;
                    fnpams[count].KeyId = item.KeyId;
                    fnpams[count].Context = string.Format("{0}", item.Context);
                    fnpams[count].Name = string.Format("{0}", item.Name);
                    fnpams[count].CopyParam(item.Data);
                }
                count++;
            }
            base.SetFunctionDefault();
            return needChange;
        }
        /// <summary>
        /// Works like SetFunctionDefault but restores from ObscProfileBackup, calling the base
        /// first instead of last. Only differing entries are copied, and needChange again counts
        /// only the normal buttons.
        /// </summary>
        public override bool SetFunctionBackup()
        {
            base.SetFunctionBackup();
            bool needChange = false;
            int count = 0;
            List<ProfileKeyButtonParam> ppams = ObscProfiles[sel_profile_id].ButtonsParam;
            List<ProfileKeyButtonParam> fnpams = ObscProfiles[sel_profile_id].FnButtonsParam;
            List<ProfileKeyButtonParam> bppams = ObscProfileBackup[sel_profile_id].ButtonsParam;
            List<ProfileKeyButtonParam> bfnpams = ObscProfileBackup[sel_profile_id].FnButtonsParam;
            foreach (ProfileKeyButtonParam item in bppams)
            {
                if (!item.Compare(ppams[count]))
                {
                    needChange = true;
                    ppams[count].FunctionId = item.FunctionId;
                    ppams[count].KeyId = item.KeyId;
                    ppams[count].Context =  string.Format("{0}", item.Context);
                    ppams[count].Name = string.Format("{0}", item.Name);
                    ppams[count].CopyParam(item.Data);
                }
                count++;
            }
            count = 0;
            foreach (ProfileKeyButtonParam item in bfnpams)
            {
                if (!item.Compare(fnpams[count]))
                {
                    fnpams[count].FunctionId = item.FunctionId;
                    fnpams[count].KeyId = item.KeyId;
                    fnpams[count].Context = string.Format("{0}", item.Context);
                    fnpams[count].Name = string.Format("{0}", item.Name);
                    fnpams[count].CopyParam(item.Data);
                }
                count++;
            }
            return needChange;
        }

        /// <summary>
        /// Battery sleep time and long-distance mode are forwarded per profile to the HID device
        /// with no checks in this class.
        /// </summary>
        public virtual bool SetBatteryTimeToSleep(byte profileId, int time2sleep)
        {
            return HidDevice.SetBatteryTimeToSleep(profileId, time2sleep);
        }
        public virtual bool SetLongDistanceMode(byte profileId, bool isOn)
        {
            return HidDevice.SetLongDistanceMode(profileId, isOn);
        }

        public virtual bool GetLongDistanceMode(byte profileId, ref bool isOn)
        {
            return HidDevice.GetLongDistanceMode(profileId, ref isOn);
        }

        /// <summary>
        /// 最低电压
        /// </summary>
        public virtual byte LowLevel
        {
            // Default low-battery threshold of 20; a model can return its own value.
            get { return 20; }
        }
        /// <summary>
        /// 电量 阈值之间
        /// </summary>
        public byte BatteryLevel { get; set; }

        /// <summary>
        /// 充电状态
        /// </summary>
        public byte BatteryStatus { get; set; }
        /// <summary>
        /// 是否支持瞄准
        /// </summary>
        public virtual bool IsSupportSnipe
        {
            // Snipe support is off and wheel support is on unless a model overrides these flags.
            get { return false; }
        }
        /// <summary>
        /// 是否支持滚轮（通用的滚动）
        /// </summary>
        public virtual bool IsSupportWheel
        {
            get { return true; }
        }
        #endregion
    }
}
