/*
 * Implements a device type whose button profiles live only on the local disk, with no hardware
 * storage or device-mode handling. CreateDataDirectory must run first: it sets the profile
 * directory and the Ini handler that GetProfiles, CopyProfiles, SaveProfiles and the button
 * setters depend on. Each profile load, from disk or from another device, feeds the same pipeline:
 * take a backup snapshot, correct labels and macros, renumber IDs, rebuild the info list, and
 * restore the selected index from the ini file. Button edits change the working profiles, then
 * refresh that profile's backup and write it to disk at once.
 */
using System;
using System.IO;
using System.Collections.ObjectModel;
using ToolLibrary;
using UsbHidDevice;

namespace BelteTor
{
    public abstract class CommonDevice: DeviceBase
    {
        public CommonDevice()
        {
            FwType = FirmwareType.Common;
        }

        public CommonDevice(ushort vid, ushort pid):base(vid, pid)
        {
            FwType = FirmwareType.Common;
        }

        /// <summary>
        /// The serial number is the VID and PID as four hex digits each, so VID 0x1234 and PID
        /// 0x00AB give "123400AB"; version and product name come from the same HID object.
        /// </summary>
        public CommonDevice(ushort vid, ushort pid, Object deviceObject):base(vid,pid,deviceObject)
        {
            FwType = FirmwareType.Common;

            UsbHidDeviceBase uhd = deviceObject as UsbHidDeviceBase;
            SerialNumber = string.Format("{0:X4}{1:X4}", uhd.Vid, uhd.Pid);

            FwVersion = uhd.Ver;
            ProductInfo = uhd.ProductName;
        }

        #region variable

        /// <summary>
        /// Reports zero memory profiles for this device type.
        /// </summary>
        public override uint MAX_MEMORY_PROFILE
        {
            get { return 0; } 
        } 

        #endregion

        #region public method
        /// <summary>
        /// Layout for home "C:\H" and serial "123400AB": data in C:\H\123400AB, profiles in
        /// C:\H\123400AB\Profile, settings in C:\H\123400AB\config.dat. The macro directory sits
        /// directly under home, so every device shares it. An empty or null serial is first rebuilt
        /// from Vid and Pid.
        /// </summary>
        public override bool CreateDataDirectory(string homeDirectiory)
        {
            string sn;

            if((SerialNumber!= null) && (SerialNumber.CompareTo("") != 0))
            {
                sn = string.Format("{0}", SerialNumber);
            }
            else
            {
                SerialNumber = string.Format("{0:X4}{1:X4}",
                    Vid, Pid);
                sn = string.Format("{0}", SerialNumber);
            }

            //data directory for this mouse
            dataDirectory = string.Format("{0}\\{1}", homeDirectiory, sn);
            if (!Directory.Exists(dataDirectory))
            {
                Directory.CreateDirectory(dataDirectory);
            }

            //profile directiory
            profileDirectory = string.Format("{0}\\Profile", dataDirectory);
            if (!Directory.Exists(profileDirectory))
            {
                Directory.CreateDirectory(profileDirectory);
            }

            //macro directiory
            macroDirectory = string.Format("{0}\\Macro", homeDirectiory);
            if (!Directory.Exists(macroDirectory))
            {
                Directory.CreateDirectory(macroDirectory);
            }

            //ini file
            configFilePath = string.Format("{0}\\config.dat", dataDirectory);
            Ini = new CaldeLor.CIniFileHandler(configFilePath);
            return true;
        }

        /// <summary>
        /// No hardware data is read, so this just reports success; CopyHardWare ignores its source
        /// and returns the same result.
        /// </summary>
        public override bool GetHardWare()
        {
            return true;
        }

        public override bool CopyHardWare(DeviceBase deviceSrc)
        {         
            return GetHardWare();
        }


        /// <summary>
        /// On the first run the disk holds no profiles, so one named "profile1" is created and
        /// saved right away so the next load finds it. Profiles loaded from disk are all marked as
        /// not on board.
        /// </summary>
        public override bool GetProfiles()
        {
            GetHardDiskProfile(out ObservableCollection<ProfileBase> profiles);
            
            ObscProfiles = profiles;

            //if first load to configure software
            if (ObscProfiles.Count == 0)
            {
                //create profile1 for this mouse and save it to harddisk for next load
                ProfileBase profile = CreateProfile(0, 1, "profile1", false);

                ObscProfiles.Add(profile);

                BackupHarddiskProfile(profile.ID, profile);
            }
            else
            {
                foreach(ProfileBase p in ObscProfiles)
                {
                    p.IsOnBoard = false;
                }
            }

            //backup
            ObscProfileBackup = Clone(_obscProfiles);

            //correct label in profile
            CheckTextFunction();

            //correct macro on board index
            CheckMacroFunction();

            //correct profile id, and create a infomation list
            int count = 0;
            // IDs are rewritten to match list positions 0, 1, 2…, so later code can index
            // ObscProfiles and ObscProfileBackup by profile.ID; each info entry pairs that index
            // with the profile's own ProfileId and name.
            ObservableCollection<ProfileInfomation> infoList = new ObservableCollection<ProfileInfomation>();
            foreach(ProfileBase profile in ObscProfiles)
            {
                profile.ID = count;

                ProfileInfomation info = new ProfileInfomation(count, profile.ProfileId, profile.Name);
                infoList.Add(info);

                count++;
            }
            ObscProfileInfo = infoList;

            // The ini value under Profile/ID picks the selected profile; it defaults to "0", and a
            // stored value past the end falls back to 0, e.g. ID 5 with three profiles selects 0.
            // Convert.ToInt32 throws on non-numeric text.
            int id = Convert.ToInt32(Ini.GetValue("Profile", "ID", "0"));
            if (id >= ObscProfiles.Count)
            {
                sel_profile_id = 0;
            }
            else
            {
                sel_profile_id = id;
            }
            return true;
        }

        /// <summary>
        /// Runs the same pipeline as GetProfiles, but starts from a clone of the other device's
        /// profiles, so later edits here don't touch that device. Nothing is read from disk, and
        /// IsOnBoard flags are kept as copied.
        /// </summary>
        public override bool CopyProfiles(DeviceBase device)
        {
            ObscProfiles = Clone(device.ObscProfiles);

            //backup
            ObscProfileBackup = Clone(_obscProfiles);
            
            CheckTextFunction();

            CheckMacroFunction();

            int count = 0;
            ObservableCollection<ProfileInfomation> infoList = new ObservableCollection<ProfileInfomation>();
            foreach(ProfileBase profile in ObscProfiles)
            {
                profile.ID = count;

                ProfileInfomation info = new ProfileInfomation(count, profile.ProfileId, profile.Name);
                infoList.Add(info);

                count++;
            }
            ObscProfileInfo = infoList;

            int id = Convert.ToInt32(Ini.GetValue("Profile", "ID", "0"));
            if (id >= ObscProfiles.Count)
            {
                sel_profile_id = 0;
            }
            else
            {
                sel_profile_id = id;
            }
            return true;
        }

        /// <summary>
        /// Every profile file is removed first, then each backup profile is written under its ID,
        /// so files for profiles no longer in the list are gone. The backup list is what gets
        /// saved, not the working ObscProfiles.
        /// </summary>
        public override bool SaveProfiles()
        {
            DeleteAllHarddiskProfile(profileDirectory);
            foreach(ProfileBase profile in ObscProfileBackup)
            {
                BackupHarddiskProfile(profile.ID, profile);
            }
            return true;
        }

        public override bool ResetProfile(byte profileId)
        {
            return true;
        }

        public override bool NoticeResetProfile(byte profileId)
        {
            return true;
        }

        /// <summary>
        /// Only custom units count as not storable for this device.
        /// </summary>
        public override bool IsUnstorability(KeyButtonUnit param, ProfileBase profile)
        {
            if (param.IsCustom == true)
                return true;

            return false;
        }

        /// <summary>
        /// Layer 0 selects the primary button list; any other layer value selects the Fn list.
        /// param.ID indexes that list directly. string.Format with "{0}" gives a fresh string and
        /// turns a null Context or Name into "". The backup entry is replaced with a clone of the
        /// edited profile and the profile is written to disk right away.
        /// </summary>
        public override bool SetKeyButtonFunction(KeyButtonParamBase param, ProfileBase profile, byte layer, bool saveImmediately = false)
        {
            System.Collections.Generic.List<ProfileKeyButtonParam> buttons;
            if (layer == 0)
            {
                buttons = profile.ButtonsParam;
            }
            else
            {
                buttons = profile.FnButtonsParam;
            }

            int idx = param.ID;

            buttons[idx].FunctionId = param.FunctionId;
            buttons[idx].KeyId = param.KeyId;
            buttons[idx].Context = string.Format("{0}", param.Context);
            buttons[idx].Name = string.Format("{0}", param.Name);
            buttons[idx].CopyParam(param.Data);

            ObscProfileBackup[profile.ID] = Clone(profile);
            BackupHarddiskProfile(profile.ID, profile);

            return true;
        }

        /// <summary>
        /// Same as the overload above, but the target profile and layer come from the current
        /// selection, sel_profile_id and sel_fn_layer.
        /// </summary>
        public override bool SetKeyButtonFunction(KeyButtonParamBase Param, bool saveImmediately = false)
        {
            System.Collections.Generic.List<ProfileKeyButtonParam> buttons;
            if (sel_fn_layer == 0)
            {
                buttons = ObscProfiles[sel_profile_id].ButtonsParam;
            }
            else
            {
                buttons = ObscProfiles[sel_profile_id].FnButtonsParam;
            }

            int idx = Param.ID;

            buttons[idx].FunctionId = Param.FunctionId;
            buttons[idx].KeyId      = Param.KeyId;
            buttons[idx].Context    = string.Format("{0}", Param.Context);
            buttons[idx].Name       = string.Format("{0}", Param.Name);
            buttons[idx].CopyParam(Param.Data);

            ObscProfileBackup[sel_profile_id] = Clone(ObscProfiles[sel_profile_id]);
            BackupHarddiskProfile(sel_profile_id, ObscProfiles[sel_profile_id]);


            return true;
        }

        /// <summary>
        /// Resets the selected profile's two button lists to ProfileDefalut, copying only the
        /// entries whose Compare reports a difference. The returned flag is set only by
        /// primary-layer changes; Fn-layer differences are still copied but don't set it. Index cc
        /// walks both lists in step, so each working list needs at least as many entries as its
        /// default.
        /// </summary>
        public override bool SetFunctionDefault()
        {
            bool isSaveFlag = false;
            //primary layer
            System.Collections.Generic.List<ProfileKeyButtonParam> buttons = ObscProfiles[sel_profile_id].ButtonsParam;
            //secondary layer
            System.Collections.Generic.List<ProfileKeyButtonParam> fnButtons = ObscProfiles[sel_profile_id].FnButtonsParam;

            int cc = 0;
            foreach (ProfileKeyButtonParam buttonParam in ProfileDefalut.ButtonsParam)
            {
                if (buttonParam.Compare(buttons[cc]) == false)
                {
                    isSaveFlag = true;

                    buttons[cc].FunctionId = buttonParam.FunctionId;
                    buttons[cc].KeyId = buttonParam.KeyId;
                    buttons[cc].Context = string.Format("{0}", buttonParam.Context);
                    buttons[cc].Name = string.Format("{0}", buttonParam.Name);
                    buttons[cc].CopyParam(buttonParam.Data);
                }

                cc++;
            }

            cc = 0;
            foreach (ProfileKeyButtonParam fnButton in ProfileDefalut.FnButtonsParam)
            {
                if (fnButton.Compare(fnButtons[cc]) == false)
                {
                    fnButtons[cc].FunctionId = fnButton.FunctionId;
                    fnButtons[cc].KeyId = fnButton.KeyId;
                    fnButtons[cc].Context = string.Format("{0}", fnButton.Context);
                    fnButtons[cc].Name = string.Format("{0}", fnButton.Name);
                    fnButtons[cc].CopyParam(fnButton.Data);
                }

                cc++;
            }

            //for other common dataset
            base.SetFunctionDefault();
            return isSaveFlag;
        }

        /// <summary>
        /// Undoes unsaved edits by copying the selected profile's backup buttons back into the
        /// working profile, entry by entry where they differ. The base dataset is restored first
        /// here, unlike in SetFunctionDefault. As there, only primary-layer differences make the
        /// method return true.
        /// </summary>
        public override bool SetFunctionBackup()
        {
            //for other common dataset
            base.SetFunctionBackup();

            bool isSaveFlag = false;

            int cc = 0;
            //primary layer
            System.Collections.Generic.List<ProfileKeyButtonParam> buttons = ObscProfiles[sel_profile_id].ButtonsParam;
            System.Collections.Generic.List<ProfileKeyButtonParam> fnbuttons = ObscProfiles[sel_profile_id].FnButtonsParam;
            System.Collections.Generic.List<ProfileKeyButtonParam> buttonsBak = ObscProfileBackup[sel_profile_id].ButtonsParam;
            System.Collections.Generic.List<ProfileKeyButtonParam> fnbuttonsBak = ObscProfileBackup[sel_profile_id].FnButtonsParam;

            foreach (ProfileKeyButtonParam buttonParam in buttonsBak)
            {
                if (buttonParam.Compare(buttons[cc]) == false)
                {
                    isSaveFlag = true;

                    buttons[cc].FunctionId = buttonParam.FunctionId;
                    buttons[cc].KeyId = buttonParam.KeyId;
                    buttons[cc].Context = string.Format("{0}", buttonParam.Context);
                    buttons[cc].Name = string.Format("{0}", buttonParam.Name);
                    buttons[cc].CopyParam(buttonParam.Data);
                }

                cc++;
            }

            //secondary layer
            cc = 0;
            foreach (ProfileKeyButtonParam buttonParam in fnbuttonsBak)
            {
                if (buttonParam.Compare(fnbuttons[cc]) == false)
                {
                    fnbuttons[cc].FunctionId = buttonParam.FunctionId;
                    fnbuttons[cc].KeyId = buttonParam.KeyId;
                    fnbuttons[cc].Context = string.Format("{0}", buttonParam.Context);
                    fnbuttons[cc].Name = string.Format("{0}", buttonParam.Name);
                    fnbuttons[cc].CopyParam(buttonParam.Data);
                }

                cc++;
            }

            return isSaveFlag;
        }

        /// <summary>
        /// The device has no modes to switch, so setting one does nothing, and GetDeviceMode leaves
        /// the caller's byte unchanged.
        /// </summary>
        public override void SetDeviceMode(DeviceMode mode)
        {
        }

        public override void GetDeviceMode(ref byte mode)
        {
        }
        #endregion
    }
}
