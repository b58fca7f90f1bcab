/*
 * Implements a device that keeps its profiles in files on disk over a USB HID handle, instead of
 * reading them from the hardware. Constructing with a device object reads serial, firmware version
 * and product name from the HID handle; CreateDataDirectory lays out folders and the config INI;
 * GetProfiles loads disk profiles, snapshots them into obscProfileBackup and picks the selected
 * index from the INI; SaveProfiles rewrites the disk from that snapshot. SetFunctionDefault and
 * SetFunctionBackup restore the selected profile's buttons from the default profile or the
 * snapshot.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using BelteTor;
using CaldeLor;
using System.Windows;
using System.IO;

namespace BelteTor
{
    public class JMDeviceBase : DeviceBase
    {

        /// <summary>
        /// Set only by the three-argument constructor; the other constructors leave it null, and
        /// ResetProfile calls through it.
        /// </summary>
        public UsbHidDevice.JMUsbHidDevice HidDevice;
        public JMDeviceBase()
        {
            FwType = FirmwareType.Jm;
        }
        public JMDeviceBase(ushort vid, ushort pid)
            : base(vid, pid)
        {
            FwType = FirmwareType.Jm;
        }
        /// <summary>
        /// FwType is set inside Initialize here rather than in the constructor body.
        /// </summary>
        public JMDeviceBase(ushort vid, ushort pid, object deviceObject)
            : base(vid, pid, deviceObject)
        {
            Initialize(deviceObject);
        }
        public override uint MAX_MEMORY_PROFILE
        {
            get
            {
                // Only one memory profile is reported for this firmware type.
                return 1;
            }
        }
        private void Initialize(object deviceObject)
        {
            FwType = FirmwareType.Jm;
            HidDevice = deviceObject as UsbHidDevice.JMUsbHidDevice;
            // Serial is the vendor and product ids as eight hex digits, e.g. vid 0x1234 and pid
            // 0x5678 give "12345678".
            SerialNumber = string.Format("{0:X4}{1:X4}", HidDevice.Vid, HidDevice.Pid);
            byte[] buff = new byte[128];
            if (HidDevice.GetFirmwareVer(ref buff))
            {
                // Big-endian version from the first two bytes: 0x01 and 0x02 give 0x0102, i.e.
                // 258. If the read fails, FwVersion is left unchanged.
                FwVersion = ((buff[0] << 8) | buff[1]);
            }
            ProductInfo = HidDevice.ProductName;
        }
        public override bool CreateDataDirectory(string homeDirectiory)
        {
            string serialNumber = string.Empty;
            // A null or empty serial is replaced by the same vid/pid hex form used in Initialize,
            // so the folder name never comes out empty.
            if (null != SerialNumber && SerialNumber.CompareTo("") != 0)
            {
                serialNumber = string.Format("{0}", SerialNumber);
            }
            else
            {
                SerialNumber = string.Format("{0:X4}{1:X4}", Vid, Pid);
                serialNumber = string.Format("{0}", SerialNumber);
            }

            dataDirectory = string.Format("{0}\\{1}", homeDirectiory, serialNumber);
            if (!Directory.Exists(dataDirectory))
            {
                Directory.CreateDirectory(dataDirectory);
            }

            profileDirectory = string.Format("{0}\\Profile", dataDirectory);
            if (!Directory.Exists(profileDirectory))
            {
                Directory.CreateDirectory(profileDirectory);
            }

            // The macro folder sits under the home directory, not under the device folder, so
            // devices sharing a home share macros.
            macroDirectory = string.Format("{0}\\Macro", homeDirectiory);
            if (!Directory.Exists(macroDirectory))
            {
                Directory.CreateDirectory(macroDirectory);
            }
            configFilePath = string.Format("{0}\\config.dat", dataDirectory);
            // Sets Ini, which GetProfiles reads for the selected profile, so this method must run
            // first.
            Ini = new IniOperator(configFilePath);
            return true;
        }
        /// <summary>
        /// Deletes every profile file and writes back each profile in obscProfileBackup, so the
        /// disk ends up matching the snapshot, not obscProfiles.
        /// </summary>
        public override bool SaveProfiles()
        {
            DeleteAllHarddiskProfile(profileDirectory);
            foreach (var profile in obscProfileBackup)
            {
                this.BackupHarddiskProfile(profile.ID, profile);
            }
            return true;
        }
        public override bool ResetProfile(byte profileId)
        {
            return HidDevice.Set_Profile_Reset(profileId);
        }
        /// <summary>
        /// Reports failure without contacting the device; CopyHardWare returns the same result.
        /// </summary>
        public override bool GetHardWare()
        {
            return false;
        }
        public override bool CopyHardWare(DeviceBase device)
        {
            return this.GetHardWare();
        }
        /// <summary>
        /// Returns true for function 8 with data 0xFF followed by 1, 2 or 3, for any function id
        /// 208 or above, and for function 25 unless a profile whose ProfileId equals Data[0] is on
        /// board. E.g. function 25 with Data[0] = 2 and profile 2 on board gives false; no matching
        /// profile gives true.
        /// </summary>
        public override bool IsUnstorability(KeyButtonUnit param, ProfileBase profile)
        {
            bool ret = false;
            if (8 == param.FunctionId && 0xff == param.Data[0] && (1 == param.Data[1] || 2 == param.Data[1] || 3 == param.Data[1]))
            {
                ret = true;
            }
            else if (208 <= param.FunctionId)
            {
                ret = true;
            }
            else if (25 == param.FunctionId)
            {
                ret = true;
                foreach (var profile1 in obscProfiles)
                {
                    if (profile1.ProfileId == param.Data[0])
                    {
                        ret = !profile1.IsOnBoard;
                        break;
                    }
                }
            }
            return ret;
        }
        /// <summary>
        /// Accepts the assignment without sending anything; both overloads return true.
        /// </summary>
        public override bool SetKeyButtonFunction(KeyButtonParamBase Param)
        {
            return true;
        }
        public override bool SetKeyButtonFunction(KeyButtonParamBase Param, ProfileBase profile, byte layer)
        {
            return true;
        }
        public override bool CopyProfiles(DeviceBase device)
        {
            return false;
        }
        /// <summary>
        /// 获取设备所有的配置文件信息及其配置文件内容
        /// </summary>
        public override bool GetProfiles()
        {
            // Profiles come only from disk; nothing is read from the device here.
            ObservableCollection<ProfileBase> obscProfileInfos;
            GetHardDiskProfile(out obscProfileInfos);

            obscProfiles = obscProfileInfos;
            if (obscProfiles.Count == 0)
            {
                // With no saved profiles a single default profile is created and written at once,
                // so the next load finds it.
                ProfileBase profile = NewProfile(0, 1, "profile1", false);
                obscProfiles.Add(profile);
                this.BackupHarddiskProfile(profile.ID, profile);
            }
            else
            {
                foreach (var item in obscProfiles)
                {
                    // Loaded profiles are all marked as not on board, which affects
                    // IsUnstorability for function 25.
                    item.IsOnBoard = false;
                }
            }
            // The snapshot is taken before IDs are renumbered below; SaveProfiles and
            // SetFunctionBackup read from it.
            obscProfileBackup = this.Clone(this._obscProfiles);
            this.CheckTextFunction();
            this.CheckMacroFunction();
            int index = 0;
            var ob = new ObservableCollection<ProfileInfomation>();
            foreach (var profile in obscProfiles)
            {
                // IDs are rewritten to list positions 0, 1, 2 … so they match the
                // ProfileInfomation indices.
                profile.ID = index;
                ProfileInfomation info = new ProfileInfomation(index, profile.ProfileId, profile.Name);
                ob.Add(info);
                ++index;
            }
            obscProfileInfo = ob;
            int sel_Profileid = Convert.ToInt32(this.Ini.GetValue("Profile", "ID", "0"));
            // An index past the end falls back to 0: with two profiles, a stored ID of 3 selects
            // profile 0.
            sel_profile_id = sel_Profileid >= obscProfiles.Count ? 0 : sel_Profileid;
            return true;
        }
        public override void SetDeviceMode(DeviceMode mode)
        {
        }
        public override void GetDeviceMode(ref byte mode)
        {
        }
        /// <summary>
        /// Copies the default profile's buttons, by position, into the selected profile's buttons
        /// where they differ. The target lists must be at least as long as the default lists, or
        /// indexing throws.
        /// </summary>
        public override bool SetFunctionDefault()
        {
            bool ret = false;
            List<ProfileKeyButtonParam> btns = obscProfiles[sel_profile_id].buttonsParam;
            List<ProfileKeyButtonParam> fnBtns = obscProfiles[sel_profile_id].fnButtonsParam;
            int no = 0;
            foreach (var item in profileDefalut.buttonsParam)
            {
                if (!item.Compare(btns[no]))
                {
                    ret = true;
                    btns[no].FunctionId = item.FunctionId;
                    btns[no].KeyId = item.KeyId;
                    // Formatting with "{0}" turns a null Context or Name into an empty string.
                    btns[no].Context = string.Format("{0}", item.Context);
                    btns[no].Name = string.Format("{0}", item.Name);
                    btns[no].CopyParam(item.Data);
                }
                no++;
            }
            no = 0;
            foreach (var item in profileDefalut.fnButtonsParam)
            {
                // Fn-button changes are copied but do not set ret, so the result reports only
                // normal-button changes.
                if (!item.Compare(fnBtns[no]))
                {
                    fnBtns[no].FunctionId = item.FunctionId;
                    fnBtns[no].KeyId = item.KeyId;
                    fnBtns[no].Context = string.Format("{0}", item.Context);
                    fnBtns[no].Name = string.Format("{0}", item.Name);
                    fnBtns[no].CopyParam(item.Data);
                }
                no++;
            }

            return ret;
        }
        /// <summary>
        /// Same position-by-position restore as SetFunctionDefault, but the source is the snapshot
        /// entry at the same sel_profile_id, so the snapshot and live lists must line up by index.
        /// </summary>
        public override bool SetFunctionBackup()
        {
            bool ret = false;
            int no = 0;
            List<ProfileKeyButtonParam> btns = obscProfiles[sel_profile_id].buttonsParam;
            List<ProfileKeyButtonParam> fnBtns = obscProfiles[sel_profile_id].fnButtonsParam;

            List<ProfileKeyButtonParam> backUpBtns = obscProfileBackup[sel_profile_id].buttonsParam;
            List<ProfileKeyButtonParam> backUpfnBtns = obscProfileBackup[sel_profile_id].fnButtonsParam;


            foreach (var item in backUpBtns)
            {
                if (!item.Compare(btns[no]))
                {
                    ret = true;
                    btns[no].FunctionId = item.FunctionId;
                    btns[no].KeyId = item.KeyId;
                    btns[no].Context = string.Format("{0}", item.Context);
                    btns[no].Name = string.Format("{0}", item.Name);
                    btns[no].CopyParam(item.Data);
                }
                no++;
            }
            no = 0;
            foreach (var item in backUpfnBtns)
            {
                if (!item.Compare(fnBtns[no]))
                {
                    fnBtns[no].FunctionId = item.FunctionId;
                    fnBtns[no].KeyId = item.KeyId;
                    fnBtns[no].Context = string.Format("{0}", item.Context);
                    fnBtns[no].Name = string.Format("{0}", item.Name);
                    fnBtns[no].CopyParam(item.Data);
                }
                no++;
            }
            return ret;
        }
    }
    /// <summary>
    /// Adds no behaviour; constructors pass straight through to JMDeviceBase.
    /// </summary>
    public class JMDevice : JMDeviceBase
    {
        public JMDevice()
        {
        }
        public JMDevice(ushort vid, ushort pid)
            : base(vid, pid)
        {
        }
        public JMDevice(ushort vid, ushort pid, object deviceObject)
            : base(vid, pid, deviceObject)
        {
        }
    }
}
