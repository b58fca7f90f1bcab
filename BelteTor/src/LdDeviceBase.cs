/*
 * Drives a device over an HID link and keeps its profiles, button functions and macros in step
 * between disk, the profile lists shown to the user and the device's onboard memory. Construction
 * with a device object hooks HID notifications according to whether the device is a dongle,
 * wireless or wired, then reads the firmware version. GetProfiles runs GetProfilesLd on a worker
 * thread; that method loads macros and disk profiles, syncs the active onboard slot, creates any
 * missing slots and rebuilds the lists. Button functions are translated both ways between the
 * app's function IDs and the firmware's 19-byte records, with each macro found by its name
 * "Macro{id}". The onboard reads and writes are virtual hooks that do nothing in this class.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using UsbHidDevice;
using ToolLibrary;
using System.IO;
using System.Text;
using System.Collections.ObjectModel;
using static BelteTor.LdFwMarco;

namespace BelteTor
{
    public class LdDeviceBase : DeviceBase
    {
        /// <summary>
        /// The HID link for all device I/O. Only the constructor that takes a device object sets
        /// it, so after either of the other constructors it is null and every method that uses it
        /// throws.
        /// </summary>
        public LdUsbHidDevice HidDevice;     

        protected const int MAX_REGION = 0x100;

        /// <summary>
        /// Handler for device reports; DeviceNotification raises it only for the two report kinds
        /// it lets through.
        /// </summary>
        public Action<DeviceBase, byte[]> DeviceNotificationAction;
        /// <summary>
        /// Firmware macros built from the disk macro packages by UpdateMacro. Both button
        /// translators search this list, so it must be filled before either of them runs.
        /// </summary>
        protected List<LdFwMarco> _ldFwMacros;

        /// <summary>
        /// These constructors set only the firmware type and open no HID link.
        /// </summary>
        public LdDeviceBase() : base() { this.FwType = FirmwareType.Airoha; }
        public LdDeviceBase(ushort vid, ushort pid) : base(vid, pid) { this.FwType = FirmwareType.Airoha; }
        public LdDeviceBase(ushort vid, ushort pid, object deviceObject) : base(vid, pid, deviceObject) { Initialize(deviceObject); }

        /// <summary>
        /// 用于发送命令
        /// </summary>
        public virtual byte Cid { get; }
        /// <summary>
        /// 用于set led 和 key 的mid
        /// </summary>
        public virtual byte Mid { get; }
        public virtual byte LdDevType { get; }

        /// <summary>
        /// Four onboard profile slots; GetProfilesLd creates a disk profile for any of slot indexes
        /// 0 to 3 that is missing.
        /// </summary>
        public override uint MAX_MEMORY_PROFILE { get { return 0x04; } }
        public override string FwUpdateTool { get { return "LANBERIO_Device_FirmwareUpdater_Ld.exe"; } }

        /// <summary>
        /// Passes the pause flag directly to the HID link, so HidDevice must already be set.
        /// </summary>
        public void Pause(bool isPause)
        {
            HidDevice.Pause(isPause);
        }

        /// <summary>
        /// The "as" cast yields null for an object of any other type, and the calls that follow
        /// then throw. Dongles and wired devices set their report mode and start a controller with
        /// DeviceNotification as the callback. Wireless devices only register the callback.
        /// </summary>
        private void Initialize(object deviceObject)
        {
            FwType = FirmwareType.Airoha;
            HidDevice = deviceObject as LdUsbHidDevice;
            if (this is IDongle)
            {
                HidDevice.ModeId = LdUsbHidDevice.DeviceReportModeID.Wireless;

                HidDevice.InitHidUsbController(DeviceNotification);
            }
            else if (this is IWireless)
            {
                HidDevice.SetNotificationAction(DeviceNotification);
            }
            else
            {
                HidDevice.ModeId = LdUsbHidDevice.DeviceReportModeID.Wired;

                HidDevice.InitHidUsbController(DeviceNotification);
            }

            // The serial number is the VID followed by the PID, four hex digits each: VID 0x1234
            // with PID 0x00AB gives "123400AB".
            SerialNumber = string.Format("{0:X4}{1:X4}", HidDevice.Vid, HidDevice.Pid);
            byte[] data = new byte[128];
            if (GetFirmwareVer(ref data))
            {
                // The version is the first two reply bytes read big-endian, so 0x01 and 0x23 give
                // 0x0123. When the read fails, FwVersion keeps its earlier value.
                FwVersion = (ushort)(data[0] << 8 | data[1]);
            }
            ProductInfo = HidDevice.ProductName;
        }

        /// <summary>
        /// Forwards a report only when a handler is set and byte 7 fits the device kind: 0xC5 for
        /// mice, or 0xB1 for dongles, which is logged together with the connect flag in byte 19.
        /// All other reports are dropped.
        /// </summary>
        public void DeviceNotification(Byte[] data)
        {
            if (DeviceNotificationAction != null)
            {
                if (data[7] == 0xC5 && this is IMouse)
                {
                    DeviceNotificationAction(this, data);
                }
                else if (data[7] == 0xB1 && this is IDongle)
                {
                    string str = string.Format("**** Connect Notification, connect flag =0x{0:X}? ", data[19]);
                    DebugString(str);
                    DeviceNotificationAction(this, data);
                }
            }
        }

        /// <summary>
        /// Virtual so that a device can read its version another way; the base asks the HID link,
        /// which fills ver in place.
        /// </summary>
        public virtual bool GetFirmwareVer(ref byte[] ver)
        {
            return HidDevice.GetFirmwareVer(ref ver);
        }

        public override void CloseDevice()
        {
            if (HidDevice != null)
            {
                // Only a device that is not wireless frees its controller and closes its handle,
                // since a wireless device shares the HID controller it did not open.
                if (!IsWirelessDevice)
                {
                    HidDevice.Free();
                    HidDevice.CloseDeviceHandle();
                }
            }
            return;
        }

        /// <summary>
        /// The order matters: profiles are saved while the HID link is still open, and only then is
        /// it closed.
        /// </summary>
        public override void Free()
        {
            SaveProfiles();
            CloseDevice();
        }

        /// <summary>
        /// Names the data folder after the serial number, building that number from VID and PID
        /// first when it is null or empty. Where missing, it creates home\serial, its Profile
        /// subfolder and a Macro folder directly under home, which all devices share. It then opens
        /// config.dat in the data folder as the INI store that GetProfilesLd reads and that profile
        /// changes write. Always returns true; a directory that cannot be created throws instead.
        /// </summary>
        public override bool CreateDataDirectory(string homeDirectiory)
        {
            string dirname;
            if (this.SerialNumber != null && this.SerialNumber.CompareTo("") != 0)
            {
                dirname = string.Format("{0}", this.SerialNumber);
            }
            else
            {
                this.SerialNumber = string.Format("{0:X4}{1:X4}", this.Vid, this.Pid);
                dirname = string.Format("{0}", this.SerialNumber);
            }
            this.dataDirectory = string.Format("{0}\\{1}", homeDirectiory, dirname);
            if (!Directory.Exists(this.dataDirectory))
            {
                Directory.CreateDirectory(this.dataDirectory);
            }

            this.profileDirectory = string.Format("{0}\\Profile", this.dataDirectory);
            if (!Directory.Exists(this.profileDirectory))
            {
                Directory.CreateDirectory(this.profileDirectory);
            }
            // The macro folder sits under the home directory, not under the device's own folder.
            this.macroDirectory = string.Format("{0}\\Macro", homeDirectiory);
            if (!Directory.Exists(this.macroDirectory))
            {
                Directory.CreateDirectory(this.macroDirectory);
            }
            configFilePath = string.Format("{0}\\config.dat", this.dataDirectory);
            Ini = new CaldeLor.CIniFileHandler(configFilePath);

            return true;
        }
        /// <summary>
        /// Hook that writes a profile into onboard memory; the base writes nothing and returns
        /// false.
        /// </summary>
        public virtual bool SaveMemorryProfileFunction(ProfileBase Param) { return false; }
        /// <summary>
        /// Rebuilds the macro list first. If the selected profile lives onboard, it checks that its
        /// slot can be read and then writes the backup copy there; otherwise it does the same using
        /// index 0. In both cases the selected profile's backup is then saved to disk. When the
        /// selected index is past the end of the backup list, only the macro list is rebuilt. The
        /// result is that of the onboard read.
        /// </summary>
        public override bool SaveProfiles()
        {
            UpdateMacro();
            bool ret = true;
            if (ObscProfileBackup.Count > sel_profile_id)
            {
                if (ObscProfileBackup[sel_profile_id].IsOnBoard)
                {
                    ProfileBase MemorryProfile;
                    ret = GetMemorryProfile(sel_profile_id, out MemorryProfile);
                    if (ret)
                    {
                        SaveMemorryProfileFunction(ObscProfileBackup[sel_profile_id]);
                    }
                }
                else
                {
                    ProfileBase MemorryProfile;
                    ret = GetMemorryProfile(0, out MemorryProfile);
                    if (ret)
                    {
                        SaveMemorryProfileFunction(ObscProfileBackup[0]);
                    }
                }
                BackupHarddiskProfile(sel_profile_id, ObscProfileBackup[sel_profile_id]);
            }
            return ret;
        }

        /// <summary>
        /// Counts the button, key-down and key-up events in a macro; delays and all other event
        /// kinds are not counted, so an empty collection gives 0.
        /// </summary>
        public static int GetValidActionCount(ObservableCollection<MacroData> macroDatas)
        {
            int validActionCount = 0;
            foreach (MacroData eventObj in macroDatas)
            {
                switch ((EventIndex)eventObj.EventId)
                {
                    case EventIndex.BUTTON:
                        validActionCount += 1;
                        break;
                    case EventIndex.KEY_MAKE:
                        validActionCount += 1;
                        break;
                    case EventIndex.KEY_BREAK:
                        validActionCount += 1;
                        break;
                }
            }
            return validActionCount;
        }

        /// <summary>
        /// Applies every non-button setting of the first profile whose ProfileId matches. An
        /// unmatched ID changes nothing, and true is returned either way.
        /// </summary>
        public override bool ResetProfile(byte profileId)
        {
            foreach (ProfileBase profile in ObscProfiles)
            {
                if (profile.ProfileId == profileId)
                {
                    SetParamWithoutKeyButton(profile);
                    break;
                }
            }
            return true;
        }

        public override bool NoticeResetProfile(byte profileId)
        {
            return true;
           
        }

        /// <summary>
        /// No hardware copy takes place in this class: GetHardWare returns false, and CopyHardWare
        /// passes that result on.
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
        /// Hook that maps a UI key index to the device's key index before a record is written; here
        /// it returns the index unchanged.
        /// </summary>
        protected virtual int CorrectKeyId(int keyId) { return keyId; }

        /// <summary>
        /// Decodes a firmware button record in paramData into a function ID and a five-byte
        /// parameter. Byte 0 holds the record type: 1 to 5 are plain buttons that keep their code,
        /// 0x06 is a shortcut or consumer key, 0x08 a macro, 0x09 the wheel and 0x0B DPI. An
        /// unknown type or sub-code leaves functionId at 0 with an all-zero parameter.
        /// </summary>
        public void LdButtonToTogran(int keyId, byte[] paramData, byte[] keyData, byte[] macroData, out byte functionId, out byte[] param)
        {
            functionId = 0;
            param = new byte[5];
            if (paramData[0] > 0 && paramData[0] <= 0x05)
            {
                functionId = 1;
                param[0] = paramData[0];
            }
            else if (paramData[0] == 0x06)//media && shortcut
            {
                // A non-zero byte 1 or 2 marks a shortcut; otherwise bytes 3 and 4 carry a
                // consumer code. Each pair is swapped into param, which undoes the byte order
                // TogranButtonToLd writes.
                if (paramData[1] != 0 || paramData[2] != 0)
                {
                    //shortcut
                    functionId = 8;
                    param[0] = paramData[2];
                    param[1] = paramData[1];
                }
                else
                {
                    functionId = 6;
                    param[0] = paramData[4];
                    param[1] = paramData[3];
                }
            }
            else if (paramData[0] == 0x08)//macro
            {
                // Bytes 1 to 16 hold the macro name as zero-padded ASCII. It is matched against
                // the "Macro{id}" names in _ldFwMacros, so any other name leaves macro_id at 0.
                string str = System.Text.Encoding.ASCII.GetString(paramData, 1, 16).TrimEnd('\0');
                byte macro_id = 0;
                foreach (LdFwMarco fwMacro in _ldFwMacros)
                {
                    if (fwMacro.Name.CompareTo(str) == 0)
                    {
                        macro_id = (byte)fwMacro.MacroId;
                        break;
                    }
                }
                // With no matching macro, the button falls back to a plain button whose code is
                // keyId.
                if (macro_id == 0)
                {
                    functionId = 1;
                    param[0] = (byte)keyId;
                }
                else
                {
                    // Byte 17 selects the play mode. Mode 0 gives function 12 and copies byte 18
                    // into param[2]; modes 1 and 2 give 13 and 14. Any other value leaves
                    // functionId at 0.
                    if (paramData[17] == 0)
                    {
                        functionId = 12;
                        param[0] = macro_id;
                        param[2] = paramData[18];
                    }
                    else if (paramData[17] == 1)
                    {
                        functionId = 13;
                        param[0] = macro_id;
                    }
                    else if (paramData[17] == 2)
                    {
                        functionId = 14;
                        param[0] = macro_id;
                    }
                }
            }
            else if (paramData[0] == 0x09)//wheel
            {
                // Wheel functions always carry 1 in param[0]. Sub-code 0x02 gives function 2, and
                // sub-code 0x00 gives function 3 with byte 2 copied into param[2].
                param[0] = 0x01;
                if (paramData[1] == 0x02)
                {
                    functionId = 2;//wheel up
                }
                else if (paramData[1] == 0x00)
                {
                    functionId = 3;//wheel dpi fwd
                    param[2] = paramData[2];
                }
            }
            else if (paramData[0] == 0x0B)//dpi
            {
                // These are the same sub-codes that TogranButtonToLd writes for DPI_LOOP, DPI_UP
                // and DPI_SWITCH.
                if (paramData[1] == 0x00)
                {
                    functionId = 16;
                }
                else if (paramData[1] == 0x01)
                {
                    functionId = 17; 
                }
                else if (paramData[1] == 0x03)
                {
                    functionId = 19; 
                }
            }
        }

        /// <summary>
        /// The reverse of LdButtonToTogran: it builds the 19-byte firmware record for a function.
        /// Keys 10 and 11 are refused with newKeyId set to -1; IsUnstorability allows them only a
        /// fixed function. A function with no case here leaves an all-zero record and still returns
        /// true.
        /// </summary>
        protected bool TogranButtonToLd(byte functionId, byte[] data, int keyId, out byte[] paramData,out int newKeyId)
        {
            bool correct = true;
            paramData = new byte[19];
            if (keyId == 11 || keyId == 10)
            {
                newKeyId = -1;
                return false;
            }
            // The key index is remapped only after the check above, so keys 10 and 11 are refused
            // by their UI index.
            newKeyId = CorrectKeyId(keyId);

            if (functionId == (byte)FunctionIndex.NONE)
            {
            }
            else if (functionId == (byte)FunctionIndex.STANDARD_KEY)
            {
                // A standard key record is just its code in byte 0, matching types 1 to 5 in
                // LdButtonToTogran.
                paramData[0] = data[0];
            }
            else if (functionId == (byte)FunctionIndex.WHEEL_UP)
            {
                paramData[0] = 0x09;
                paramData[1] = 0x02;
                // Byte 2 is fixed at 10; LdButtonToTogran does not read it back for wheel up.
                paramData[2] = 10;
            }
            else if (functionId == (byte)FunctionIndex.WHEEL_DPI_FORWARD)
            {
                // Only data[0] equal to 1 is encoded; any other value leaves the record all zero.
                // The 16-bit value in data[1] and data[2] is capped at one byte, so 0x0140 (320)
                // is stored as 255.
                if (data[0] == 1)
                {
                    paramData[0] = 0x09;
                    paramData[1] = 0x00;
                    int value = (data[1] << 8) | data[2];
                    paramData[2] = (byte)(value > 255 ? 255 : value);
                }
            }
            else if (functionId == (byte)FunctionIndex.CONSUMER)
            {
                // Consumer and shortcut codes are stored with their two bytes swapped: consumer
                // codes in bytes 4 and 3, shortcuts in bytes 2 and 1.
                paramData[0] = 0x06;
                paramData[4] = data[0];
                paramData[3] = data[1];
            }
            else if (functionId == (byte)FunctionIndex.SHORTCUT_KEY)
            {
                paramData[0] = 0x06;
                paramData[1] = data[1];
                paramData[2] = data[0];
            }
            else if (functionId >= (byte)FunctionIndex.MACROPM_STANDARD_KEY && functionId <= (byte)FunctionIndex.MACROPM_SEQUENCE_KEY)
            {
                byte[] macroName = null;
                foreach (LdFwMarco macro in _ldFwMacros)
                {
                    if (macro.MacroId == data[0])
                    {
                        // The name must match the "Macro{id}" form so LdButtonToTogran can find
                        // the macro again. A missing ID leaves the record all zero.
                        string str = string.Format("Macro{0}", macro.MacroId);
                        macroName = System.Text.Encoding.ASCII.GetBytes(str);
                        break;
                    }
                }
                // The name is copied starting at byte 1; byte 0 gets macro type 0x08 for the
                // standard-key, once and loop modes.
                if (macroName != null)
                {
                    System.Buffer.BlockCopy(macroName, 0, paramData, 1, macroName.Length);
                    if (functionId == (byte)FunctionIndex.MACROPM_STANDARD_KEY)
                    {
                        paramData[0] = 0x08;
                        // The cast keeps only the low byte, which is data[2]: data[1] = 1 and
                        // data[2] = 5 give 0x0105, stored as 5.
                        paramData[18] = (byte)(data[2] | data[1] << 8);
                    }
                    else if (functionId == (byte)FunctionIndex.MACROPM_ONCE)
                    {
                        paramData[0] = 0x08;
                        // LdButtonToTogran reads byte 17 back as the play mode.
                        paramData[17] = 0x01;
                    }
                    else if (functionId == (byte)FunctionIndex.MACROPM_LOOP)
                    {
                        paramData[0] = 0x08;
                        paramData[17] = 0x02;
                    }
                    else if (functionId == (byte)FunctionIndex.MACROPM_SEQUENCE_KEY)
                    {
                    }
                }
            }
            else if (functionId == (byte)FunctionIndex.DPI_LOOP)
            {
                // DPI records are type 0x0B, with the sub-code in byte 1.
                paramData[0] = 0x0B;
                paramData[1] = 0x00;
            }
            else if (functionId == (byte)FunctionIndex.DPI_UP)
            {
                paramData[0] = 0x0B;
                paramData[1] = 0x01;
            }
            else if (functionId == (byte)FunctionIndex.DPI_SWITCH)
            {
                paramData[0] = 0x0B;
                paramData[1] = 0x03;
            }
            else if (functionId == (byte)FunctionIndex.AIMING)
            {
            }
            return correct;
        }

        /// <summary>
        /// Returns true when a button function cannot be stored on the device. Keys 10 and 11
        /// accept only function 4, with data[0] equal to 1 and 0xFF respectively. Every other key
        /// rejects functions 4, 5, 34 and 38 at once. The remaining checks only set ret and fall
        /// through to the single return, so any function ID not listed, including 6, counts as
        /// storable.
        /// </summary>
        public override bool IsUnstorability(KeyButtonUnit param, ProfileBase profile)
        {
            bool ret = false;
            if (param.KeyId == 10)
            {
                if (param.FunctionId != 4 || param.Data[0] != 1)
                {
                    return true;
                }
            }
            else if (param.KeyId == 11)
            {
                if (param.FunctionId != 4 || param.Data[0] != 0xFF)
                {
                    return true;
                }
            }
            else
            {
                if (param.FunctionId == 4 || param.FunctionId == 34 || param.FunctionId == 5 || param.FunctionId == 38)
                {
                    return true;
                }
                else if (param.FunctionId == 3)
                {
                    // Function 3 is storable only with data[0] equal to 1, the same value
                    // LdButtonToTogran gives in param[0] when it decodes function 3.
                    if (param.Data[0] != 0x01)
                    {
                        ret = true;
                    }
                }
                else if (param.FunctionId == 6)
                {
                }
                else if (param.FunctionId == 8)
                {
                    // data[1] of 0x6F or 0x70 is rejected whatever data[0] is; when data[0] is
                    // 0xFF, data[1] values 1 to 3 are rejected as well.
                    if (param.Data[0] == 0xFF)
                    {
                        if (param.Data[1] == 0x01 || param.Data[1] == 0x02 || param.Data[1] == 0x03)
                        {
                            ret = true;
                        }
                        else if (param.Data[1] == 0x6F || param.Data[1] == 0x70)
                        {
                            ret = true;
                        }
                    }
                    else if (param.Data[1] == 0x6F || param.Data[1] == 0x70)
                    {
                        ret = true;
                    }
                }
                else if (param.FunctionId == 7)
                {
                    ret = true;//sensor
                }
                else if (param.FunctionId >= 15 && param.FunctionId <= 15)//ldmacro执行环节不相同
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
                else if (param.FunctionId == 27 || param.FunctionId == 26)
                {
                    ret = true;
                }
                else if (param.FunctionId == 31 || param.FunctionId == 32)
                {
                    ret = true;
                }
                else if (param.FunctionId == 0x60)
                {
                    ret = true;
                }
                else if ((param.FunctionId == 25))
                {
                    ret = true;
                    foreach (ProfileBase profileTmp in ObscProfiles)
                    {
                        if (profileTmp.ProfileId == param.Data[0])
                        {
                            ret = !profileTmp.IsOnBoard;
                            break;
                        }
                    }
                }
                else if (param.FunctionId >= 208)
                {
                    ret = true;
                }
            }
            return ret;
        }

        /// <summary>
        /// Both overloads accept any change and write nothing in this class; the profile overload
        /// is the one CheckMacroFunction calls.
        /// </summary>
        public override bool SetKeyButtonFunction(KeyButtonParamBase Param, bool saveImmediately = false)
        {
            return true;
        }

        public override bool SetKeyButtonFunction(KeyButtonParamBase Param, ProfileBase profile,byte layer,bool saveImmediately=false)
        {
            return true;
        }

        /// <summary>
        /// Copies the source's profiles with Clone, takes a backup copy of them, then checks the
        /// text and macro bindings. Each profile's ID is then set to its position, and
        /// ObscProfileInfo is rebuilt from the result. The selected index is copied last, once the
        /// lists it points into exist.
        /// </summary>
        public override bool CopyProfiles(DeviceBase deviceSrc)
        {
            this.ObscProfiles = Clone(deviceSrc.ObscProfiles);
            this.ObscProfileBackup = Clone(this._obscProfiles);
            this.CheckTextFunction();
            this.CheckMacroFunction();
            int index = 0;
            ObservableCollection<ProfileInfomation> profileInfos = new ObservableCollection<ProfileInfomation>();
            foreach (ProfileBase profile in this.ObscProfiles)
            {
                profile.ID = index;
                ProfileInfomation profileInfo = new ProfileInfomation(index, profile.ProfileId, profile.Name);
                profileInfos.Add(profileInfo);
                index++;
            }
            this.ObscProfileInfo = profileInfos;
            this.sel_profile_id = deviceSrc.sel_profile_id;
            return true;
        }

        public override bool GetProfiles()
        {
            bool ret = false;
            bool getting = true;
            // The read runs on a background STA thread while this thread waits in 100 ms steps,
            // returning only once the read has finished. A read that throws returns false.
            Thread thread = new Thread(() =>
            {
                try
                {
                    // Both ret and getting are captured by the lambda; getting is cleared whether
                    // or not the read throws.
                    ret = this.GetProfilesLd();
                }
                catch (Exception ex)
                {
                    DebugString(ex.ToString());
                }
                getting = false;
            }
            );
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            while (getting)
            {
                HighPrecisionTimer.Delay2(100);
            }
            return ret;
        }

        /// <summary>
        /// Acts only when the new index is valid. With a previous selection, it stores the new
        /// index in the INI file. On a real change within range, it writes the old profile to
        /// onboard memory if it lives there, activates profileId on the device and loads the new
        /// profile's buttons. With no previous selection (a negative oldSelId), it calls
        /// SetProfileActive with 0 as the old profile ID. In both cases listeners are told last.
        /// </summary>
        protected override void ProfileSelectedChangedFunc(byte profileId, int selectedId, int oldSelId)
        {
            if (selectedId >= 0)
            {
                sel_fn_layer = 0;
                byte oldProfileId = 0;
                if (oldSelId >= 0)
                {
                    Ini.SetValue("Profile", "ID", selectedId.ToString());
                    if (selectedId != oldSelId && ObscProfiles.Count > selectedId && ObscProfiles.Count > oldSelId)
                    {
                        if (ObscProfiles[oldSelId].IsOnBoard)
                        {
                            SaveMemorryProfileFunction(ObscProfiles[oldSelId]);
                        }
                        HidDevice.SetProfileActive(profileId);
                        SetKeyButtonDefault(ObscProfiles[selectedId]);
                    }
                    if (ObscProfiles.Count > oldSelId)
                    {
                        oldProfileId = ObscProfiles[oldSelId].ProfileId;
                    }
                }
                else
                {
                    SetProfileActive(profileId,oldProfileId);
                }
                if (this.ProfileSelectedChanged != null) { ProfileSelectedChanged(profileId, selectedId, oldSelId); }
            }
        }

        /// <summary>
        /// Converts each disk macro package and skips any that produce no items, so the IDs in the
        /// result can have gaps.
        /// </summary>
        protected void GetHardDiskMacro(out List<LdFwMarco> ldMacros)
        {
            ldMacros = new List<LdFwMarco>();
            foreach (MacroPackage pkg in ObscMacroPkg)
            {
                LdFwMarco macro;
                MacroPackageToLdMacro(pkg, out macro);
                if (macro != null)
                {
                    ldMacros.Add(macro);
                }
            }
        }

        /// <summary>
        /// Builds a firmware macro named "Macro{id}" from a package, reading events until END or an
        /// 0xFE event. Key-down events become items only for key states 1, 2 and 4, with codes
        /// 0xF0, 0xF1 and 0xF2; button events keep their key code; all other events are skipped.
        /// The result stays null when there are no items.
        /// </summary>
        protected void MacroPackageToLdMacro(MacroPackage pkg, out LdFwMarco ldMacro)
        {
            ldMacro = null;
            if (pkg.macroInfo.ItemCount > 0)
            {
                LdFwMarco macro = new LdFwMarco();
                macro.MacroId = pkg.macroInfo.TheId;
                macro.Name = string.Format("Macro{0}", pkg.macroInfo.TheId);
                ObservableCollection<MacroData> macroDatas = Clone(pkg.macroData);
                foreach (MacroData data in macroDatas)
                {
                    if (data.EventId == (byte)EventIndex.END)
                        break;
                    else if (data.EventId == 0xFE)//循环
                        break;
                    else if (data.EventId == (byte)EventIndex.KEY_MAKE)
                    {
                        if (data.KeyState == 1)
                        {
                            macro.MacroItems.Add(new LdMacroItem(data.ID, 0xF0));
                        }
                        else if (data.KeyState == 2)
                        {
                            macro.MacroItems.Add(new LdMacroItem(data.ID, 0xF1));
                        }
                        else if (data.KeyState == 4)
                        {
                            macro.MacroItems.Add(new LdMacroItem(data.ID, 0xF2));
                        }
                    }
                    else if (data.EventId == (byte)EventIndex.BUTTON)
                    {
                        macro.MacroItems.Add(new LdMacroItem(data.ID, data.Keycode));
                    }
                }
                int count = macro.MacroItems.Count;
                if (count > 0)
                {
                    // For each item, the copied event list is scanned from the start. DELAY,
                    // KEY_TIME_MAKE and KEY_TIME_BREAK values add to both a pre-delay and a
                    // running sum. At the item's own event, the pre-delay so far is stored and the
                    // sum restarts; at its linked event (LinkId), the sum becomes the post-delay.
                    // Delays 10, item, 20, 30, link give PreDelay 10 and PostDelay 50.
                    int total = macroDatas.Count;

                    for (int i = 0; i < count; i++)
                    {
                        int preDelay = 0;
                        int sumDelay = 0;
                        int matchID = -1;
                        for (int j = 0; j < total; j++)
                        {
                            if (macroDatas[j].ID == macro.MacroItems[i].ID)
                            {
                                matchID = macroDatas[j].LinkId;
                                macro.MacroItems[i].PreDelay = (ushort)preDelay;
                                sumDelay = 0;
                            }
                            else if (macroDatas[j].ID == matchID)
                            {
                                macro.MacroItems[i].PostDelay = (ushort)sumDelay;
                                break;
                            }
                            else
                            {
                                if (macroDatas[j].EventId == (byte)EventIndex.DELAY)//延时
                                {
                                    preDelay += (int)macroDatas[j].DelayValue;
                                    sumDelay += (int)macroDatas[j].DelayValue;
                                }
                                else if (macroDatas[j].EventId == (byte)EventIndex.KEY_TIME_MAKE)
                                {
                                    preDelay += (int)macroDatas[j].DelayValue;
                                    sumDelay += (int)macroDatas[j].DelayValue;
                                }
                                else if (macroDatas[j].EventId == (byte)EventIndex.KEY_TIME_BREAK)
                                {
                                    preDelay += (int)macroDatas[j].DelayValue;
                                    sumDelay += (int)macroDatas[j].DelayValue;
                                }
                                else//鼠标移动
                                {
                                }
                            }
                        }
                    }
                    ldMacro = macro;
                }
            }
        }

        /// <summary>
        /// Packs each item into five bytes: the key ID, then PreDelay and PostDelay as
        /// little-endian 16-bit values. Key 0x04 with pre 300 and post 5 gives 04 2C 01 05 00. With
        /// no items, data stays null.
        /// </summary>
        protected void LdMacroToDataArray(LdFwMarco macro, out Byte[] data)
        {
            data = null;
            int count = macro.MacroItems.Count;
            if (count > 0)
            {
                int totalSize = count * 5;
                data = new byte[totalSize];
                for (int i = 0; i < count; i++)
                {
                    data[i * 5] = (byte)macro.MacroItems[i].KeyId;
                    data[i * 5 + 1] = (byte)(macro.MacroItems[i].PreDelay & 0xFF);
                    data[i * 5 + 2] = (byte)((macro.MacroItems[i].PreDelay >> 8) & 0xFF);
                    data[i * 5 + 3] = (byte)(macro.MacroItems[i].PostDelay & 0xFF);
                    data[i * 5 + 4] = (byte)((macro.MacroItems[i].PostDelay >> 8) & 0xFF);
                }
            }
        }

        /// <summary>
        /// Replaces _ldFwMacros with a new list built from the disk packages, so that macro lookups
        /// in the button translators see the current macros.
        /// </summary>
        public void UpdateMacro()
        {
            GetHardDiskMacro(out _ldFwMacros);
        }
        /// <summary>
        /// Loads the profiles. The selected index comes from the INI file, defaulting to 0, and the
        /// active onboard slot comes from the device. If reading the slot fails, the HID link is
        /// freed and false is returned.
        /// </summary>
        public bool GetProfilesLd()
        {
            UpdateMacro();
            ObservableCollection<ProfileBase> harddiskProfiles;
            GetHardDiskProfile(out harddiskProfiles);

            int selectedId = Convert.ToInt32(Ini.GetValue("Profile", "ID", "0"));
            this._sel_profile_id = selectedId;
            this._proactiveSelProfileId = selectedId;
            byte curMemorryId = 0x01;
            bool ret = HidDevice.GetProfileActive(ref curMemorryId);
            if (!ret)
            {
                HidDevice.Free();
                return false;
            }

            //硬盘数据是否被更新
            ProfileBase profileDest = null;
            // Disk profiles are matched on ID, which holds the selection index, not on ProfileId.
            foreach (ProfileBase profile in harddiskProfiles)
            {
                if (profile.ID == selectedId)
                {
                    profileDest = profile;
                    break;
                }
            }
            if (profileDest == null)
            {
                // When the selected profile is not on disk, it is read from onboard memory, saved
                // to disk and added to the working list.
                ret = GetMemorryProfile(selectedId, curMemorryId, out profileDest);
                if (ret)
                {
                    BackupHarddiskProfile(selectedId, profileDest);
                    harddiskProfiles.Add(profileDest);
                    
                }
            }
            else 
            {
                // The device is switched to the profile's ProfileId when the two differ, except
                // when the device reports slot 1 and the profile's ProfileId is 0; after that, the
                // non-button settings are applied.
                if(curMemorryId != 0x01 || profileDest.ProfileId != 0x00)
                {
                    if (curMemorryId != profileDest.ProfileId)
                    {
                        HidDevice.SetProfileActive(profileDest.ProfileId);
                    }
                }
                SetParamWithoutKeyButton(profileDest);
            }

            // At this point ret is the onboard read's result, or true when the profile was found
            // on disk. The final result then comes from SetKeyButtonDefault, which is false in
            // this class.
            if (ret)
            {
                ret = SetKeyButtonDefault(profileDest);
            }
            else
            {
                HidDevice.Free();
                return false;
            }

            // For each slot index 0 to 3 missing from disk, a profile is built from the index, the
            // byte index + 1 and the name "Profile index", then saved to disk; index 2 uses 3 and
            // "Profile 2".
            for (int i = 0; i < MAX_MEMORY_PROFILE; i++)
            {
                ProfileBase profile = null;
                foreach (ProfileBase It in harddiskProfiles)
                {
                    if (It.ID == i)
                    {
                        profile = It;
                        break;
                    }
                }
                if (profile == null)
                {
                    profile = CreateProfile(i,  (byte)(i + 1), string.Format("Profile {0}", i), true);
                    BackupHarddiskProfile(i, profile);
                }
            }

            // The lists are read from disk again so they include the slots created above. The
            // backup is a Clone of them, and each ID is reset to its list position before
            // ObscProfileInfo is rebuilt.
            GetHardDiskProfile(out _obscProfiles);
            ObscProfileBackup = Clone(this.ObscProfiles);
            ObservableCollection<ProfileInfomation> profileInfos = new ObservableCollection<ProfileInfomation>();

            for (int i = 0; i < ObscProfiles.Count; i++)
            {
                ObscProfiles[i].ID = i;
                ProfileInfomation profileInfo = new ProfileInfomation(i, ObscProfiles[i].ProfileId, ObscProfiles[i].Name);
                profileInfos.Add(profileInfo);
            }
            ObscProfileInfo = profileInfos;
            return ret;
        }

        /// <summary>
        /// Virtual hooks for onboard reads. Here they give an empty list, or a null profile with
        /// false.
        /// </summary>
        public virtual void GetMemorryProfiles(out ObservableCollection<ProfileBase> memProfiles)
        {
            memProfiles = new ObservableCollection<ProfileBase>();
        }
        public virtual bool GetMemorryProfile(int selId, out ProfileBase profile)
        {
            ProfileBase profileRet = null;
            profile = null;
            return profileRet != null;
        }
        public virtual bool GetMemorryProfile(int selId, byte curMemorryId, out ProfileBase profile)
        {
            ProfileBase profileRet = null;
            profile = null;
            return profileRet != null;
        }
        /// <summary>
        /// Base hooks: applying button defaults does nothing and returns false, and applying
        /// settings does nothing.
        /// </summary>
        public virtual bool SetKeyButtonDefault(ProfileBase profile) { return false; }
        public virtual void SetParamWithoutKeyButton(ProfileBase profile) {}
        /// <summary>
        /// For every profile, each main and Fn-layer button with a macro function (IDs 12 to 15) is
        /// checked against the macro list. A match with items gives the button its macro's name and
        /// raises that macro's Binding count. Otherwise the button is reset to the default at the
        /// same position and written to layer 0 or 1. Button positions must line up with
        /// ProfileDefalut's lists. The backup is cloned again at the end so that it includes these
        /// changes.
        /// </summary>
        public override void CheckMacroFunction()
        {
            foreach (ProfileBase profile in ObscProfiles)
            {
                int index = 0;
                foreach (ProfileKeyButtonParam buttonParam in profile.ButtonsParam)
                {
                    if (buttonParam.FunctionId >= 12 && buttonParam.FunctionId <= 15)
                    {
                        bool exist = false;
                        foreach (MacroInfo macro in ObscMacroInfo)
                        {
                            if (macro.TheId == buttonParam.Data[0] && macro.ItemCount > 0)
                            {
                                exist = true;
                                buttonParam.Name = string.Format("{0}", macro.Name);
                                macro.Binding++;
                                break;
                            }
                        }
                        if (!exist)
                        {
                            buttonParam.Copy(ProfileDefalut.ButtonsParam[index]);
                            SetKeyButtonFunction(buttonParam.ToKeyButtonParamBase(index, this), profile, 0x00);
                        }
                    }
                    index++;
                }
                index = 0;
                foreach (ProfileKeyButtonParam buttonParam in profile.FnButtonsParam)
                {
                    if (buttonParam.FunctionId >= 12 && buttonParam.FunctionId <= 15)
                    {
                        bool exist = false;
                        foreach (MacroInfo macro in ObscMacroInfo)
                        {
                            if (macro.TheId == buttonParam.Data[0] && macro.ItemCount > 0)
                            {
                                exist = true;
                                buttonParam.Name = string.Format("{0}", macro.Name);
                                macro.Binding++;
                                break;
                            }
                        }
                        if (!exist)
                        {
                            buttonParam.Copy(ProfileDefalut.FnButtonsParam[index]);
                            SetKeyButtonFunction(buttonParam.ToKeyButtonParamBase(index, this), profile, 0x01);
                        }
                    }
                    index++;
                }
            }
            ObscProfileBackup = Clone(this._obscProfiles);
        }

        public override void SetDeviceMode(DeviceMode mode)
        {
        }

        public override void GetDeviceMode(ref byte mode)
        {
        }

        /// <summary>
        /// Resets the selected profile's main and Fn buttons to ProfileDefalut, copying fields only
        /// where Compare finds a difference, then runs the base reset. The result reports
        /// main-layer differences only. The lists are walked by position, so the profile must have
        /// at least as many entries as the defaults.
        /// </summary>
        public override bool SetFunctionDefault()
        {
            bool diff = false;
            List<ProfileKeyButtonParam> keyButton = this.ObscProfiles[sel_profile_id].ButtonsParam;
            List<ProfileKeyButtonParam> keyButtonFn = this.ObscProfiles[sel_profile_id].FnButtonsParam;
            int n = 0;
            foreach (ProfileKeyButtonParam param in ProfileDefalut.ButtonsParam)
            {
                if (!param.Compare(keyButton[n]))
                {
                    diff = true;
                    keyButton[n].FunctionId = param.FunctionId;
                    keyButton[n].KeyId = param.KeyId;
                    keyButton[n].Context = string.Format( "{0}", param.Context);
                    keyButton[n].Name = string.Format("{0}", param.Name);
                    keyButton[n].CopyParam(param.Data);
                }
                n++;
            }

            n = 0;
            foreach (ProfileKeyButtonParam param in ProfileDefalut.FnButtonsParam)
            {
                if (!param.Compare(keyButtonFn[n]))
                {
                    keyButtonFn[n].FunctionId = param.FunctionId;
                    keyButtonFn[n].KeyId = param.KeyId;
                    keyButtonFn[n].Context = string.Format("{0}", param.Context);
                    keyButtonFn[n].Name = string.Format("{0}", param.Name);
                    keyButtonFn[n].CopyParam(param.Data);
                }
                n++;
            }
            base.SetFunctionDefault();
            return diff;
        }

        /// <summary>
        /// Works like SetFunctionDefault but copies from the backup of the selected profile, with
        /// the base call made first; again the result reports main-layer differences only.
        /// </summary>
        public override bool SetFunctionBackup()
        {
            base.SetFunctionBackup();
            bool diff = false;
            int n = 0;
            List<ProfileKeyButtonParam> keyButton = this.ObscProfiles[sel_profile_id].ButtonsParam;
            List<ProfileKeyButtonParam> keyButtonFn = this.ObscProfiles[sel_profile_id].FnButtonsParam;

            List<ProfileKeyButtonParam> backupKeyButton = this.ObscProfileBackup[sel_profile_id].ButtonsParam;
            List<ProfileKeyButtonParam> backupKeyButtonFn = this.ObscProfileBackup[sel_profile_id].FnButtonsParam;


            foreach (ProfileKeyButtonParam param in backupKeyButton)
            {
                if (!param.Compare(keyButton[n]))
                {
                    diff = true;
                    keyButton[n].FunctionId = param.FunctionId;
                    keyButton[n].KeyId = param.KeyId;
                    keyButton[n].Context = string.Format("{0}", param.Context);
                    keyButton[n].Name = string.Format("{0}", param.Name);
                    keyButton[n].CopyParam(param.Data);
                }
                n++;
            }

            n = 0;
            foreach (ProfileKeyButtonParam param in backupKeyButtonFn)
            {
                if (!param.Compare(keyButtonFn[n]))
                {
                    keyButtonFn[n].FunctionId = param.FunctionId;
                    keyButtonFn[n].KeyId = param.KeyId;
                    keyButtonFn[n].Context = string.Format("{0}", param.Context);
                    keyButtonFn[n].Name = string.Format("{0}", param.Name);
                    keyButtonFn[n].CopyParam(param.Data);
                }
                n++;
            }
            return diff;
        }

        /// <summary>
        /// Sends the sleep time for profileId through the HID link; virtual so that a device can
        /// use another route.
        /// </summary>
        public virtual bool SetBatteryTimeToSleep(byte profileId, int time2sleep)
        {
            return HidDevice.SetBatteryTimeToSleep(profileId, time2sleep);
        }

        /// <summary>
        /// Gives 20 in this class; the virtual getter lets a device model supply its own value.
        /// </summary>
        public virtual byte LowLevel { get { return 20; } }

        public byte BatteryLevel { get; set; }
        public byte BatteryStatus { get; set; }
    }
}
