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
    /// <summary>
    /// Device base for the Jm firmware family: profiles live only on disk under a per-device
    /// folder, and button changes are pushed over HID only for profiles marked on-board.
    /// </summary>
    public class JMDeviceBase : DeviceBase
    {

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
        /// Only this constructor runs Initialize, so HidDevice, SerialNumber and FwVersion are set
        /// only when a device object is passed.
        /// </summary>
        public JMDeviceBase(ushort vid, ushort pid, object deviceObject)
            : base(vid, pid, deviceObject)
        {
            Initialize(deviceObject);
        }
        /// <summary>
        /// This firmware exposes a single memory profile.
        /// </summary>
        public override uint MAX_MEMORY_PROFILE
        {
            get
            {
                return 1;
            }
        }
        /// <summary>
        /// deviceObject must be a JMUsbHidDevice; any other type leaves HidDevice null and the next
        /// line throws.
        /// </summary>
        private void Initialize(object deviceObject)
        {
            FwType = FirmwareType.Jm;
            HidDevice = deviceObject as UsbHidDevice.JMUsbHidDevice;
            // The serial is the VID and PID as four hex digits each, e.g. VID 0x1A2B and PID
            // 0x0C0D give "1A2B0C0D".
            SerialNumber = string.Format("{0:X4}{1:X4}", HidDevice.Vid, HidDevice.Pid);
            byte[] buff = new byte[128];
            if (HidDevice.GetFirmwareVer(ref buff))
            {
                // The first two bytes form a big-endian version, e.g. 0x01, 0x23 give 0x0123
                // (291); on failure FwVersion keeps its prior value.
                FwVersion = ((buff[0] << 8) | buff[1]);
            }
            ProductInfo = HidDevice.ProductName;
        }
        /// <summary>
        /// Creates &lt;home&gt;\&lt;serial&gt;\Profile and &lt;home&gt;\Macro if absent, and binds
        /// the INI config at &lt;home&gt;\&lt;serial&gt;\config.dat; it always returns true.
        /// </summary>
        public override bool CreateDataDirectory(string homeDirectiory)
        {
            string serialNumber = string.Empty;
            // A null or empty serial falls back to the VID/PID form, so the folder name matches
            // the one Initialize would produce.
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

            // Macros sit under the home directory, not the device folder, so every device shares
            // them.
            macroDirectory = string.Format("{0}\\Macro", homeDirectiory);
            if (!Directory.Exists(macroDirectory))
            {
                Directory.CreateDirectory(macroDirectory);
            }
            configFilePath = string.Format("{0}\\config.dat", dataDirectory);
            Ini = new IniOperator(configFilePath);
            return true;
        }
        public override bool SaveProfiles()
        {
            // Existing profile files are deleted first so a profile dropped from the backup list
            // leaves no stale file behind.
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
        /// The base firmware reads no hardware parameters; JMMouse overrides this.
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
        /// True when an assignment cannot be stored on the device: function 8 with Data 0xFF and
        /// sub-code 1 to 3, any function 208 or above, or function 25 pointing at a profile that is
        /// missing or not on-board.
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
                // A function-25 target that matches no profile stays unstorable.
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
            // Profiles come only from disk; each one is marked not on-board.
            ObservableCollection<ProfileBase> obscProfileInfos;
            GetHardDiskProfile(out obscProfileInfos);

            obscProfiles = obscProfileInfos;
            // With no saved profiles, one default "profile1" is created and written at once so the
            // folder is never left empty.
            if (obscProfiles.Count == 0)
            {
                ProfileBase profile = NewProfile(0, 1, "profile1", false);
                obscProfiles.Add(profile);
                this.BackupHarddiskProfile(profile.ID, profile);
            }
            else
            {
                foreach (var item in obscProfiles)
                {
                    item.IsOnBoard = false;
                }
            }
            // The backup copy is taken before IDs are renumbered, so it keeps the IDs read from
            // disk.
            obscProfileBackup = this.Clone(this._obscProfiles);
            this.CheckTextFunction();
            this.CheckMacroFunction();
            int index = 0;
            var ob = new ObservableCollection<ProfileInfomation>();
            // IDs are reassigned to list positions 0..n-1 and obscProfileInfo mirrors that order.
            foreach (var profile in obscProfiles)
            {
                profile.ID = index;
                ProfileInfomation info = new ProfileInfomation(index, profile.ProfileId, profile.Name);
                ob.Add(info);
                ++index;
            }
            obscProfileInfo = ob;
            // A stored selection beyond the profile count falls back to 0, e.g. ID 3 with two
            // profiles selects 0. A non-numeric value makes Convert throw.
            int sel_Profileid = Convert.ToInt32(this.Ini.GetValue("Profile", "ID", "0"));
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
        /// Restores the selected profile's buttons from profileDefalut, position by position; the
        /// profile lists must be at least as long as the default lists.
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
                    btns[no].Context = string.Format("{0}", item.Context);
                    btns[no].Name = string.Format("{0}", item.Name);
                    btns[no].CopyParam(item.Data);
                }
                no++;
            }
            // Fn-layer differences are copied too but do not set the return value, so true means
            // only a main-layer button changed.
            no = 0;
            foreach (var item in profileDefalut.fnButtonsParam)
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
        /// <summary>
        /// Same as SetFunctionDefault, but the source is the backup of the selected profile; only
        /// main-layer changes count in the result.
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
    /// <summary>
    /// Base for Jm mice: builds button labels and tooltips and sends single button assignments over
    /// HID.
    /// </summary>
    public abstract class JMMouse : JMDevice, IMouse
    {
        #region DefaultValues

        /// <summary>
        /// Maps key IDs to language entries; IDs 4/6 and 5/7 share the side-button texts, and 32 to
        /// 39 have no name yet.
        /// </summary>
        ButtonIdString[] _standarButtonLanguageIds = new ButtonIdString[] 
        {
            new ButtonIdString(0,(int)LangIndex.ErrorUnKownInfomation),
            new ButtonIdString(1,(int)LangIndex.LeftButton),
            new ButtonIdString(2,(int)LangIndex.RightButton),
            new ButtonIdString(3,(int)LangIndex.MiddleButton),
            new ButtonIdString(4,(int)LangIndex.Side2),
            new ButtonIdString(5,(int)LangIndex.Side1),
            new ButtonIdString(6,(int)LangIndex.Side2),
            new ButtonIdString(7,(int)LangIndex.Side1),
            new ButtonIdString(8,(int)LangIndex.WheelUpButton),
            new ButtonIdString(9,(int)LangIndex.WheelDownButton),
            new ButtonIdString(10,(int)LangIndex.DPIUp),
            new ButtonIdString(11,(int)LangIndex.DPIDown),
            new ButtonIdString(12,(int)LangIndex.DPILoop),
            new ButtonIdString(13,(int)LangIndex.ProfileLoop),
            new ButtonIdString(14,(int)LangIndex.TurnOff),
            new ButtonIdString(15,(int)LangIndex.Button_FW_Backw),
            new ButtonIdString(16,(int)LangIndex.Button_FW),
            new ButtonIdString(17,(int)LangIndex.Scroll_FW),
            new ButtonIdString(18,(int)LangIndex.Scroll_BackW),
            new ButtonIdString(19,(int)LangIndex.Scroll_Middle),
            new ButtonIdString(32,(int)LangIndex.ErrorUnKownInfomation),
            new ButtonIdString(33,(int)LangIndex.ErrorUnKownInfomation),
            new ButtonIdString(34,(int)LangIndex.ErrorUnKownInfomation),
            new ButtonIdString(35,(int)LangIndex.ErrorUnKownInfomation),
            new ButtonIdString(36,(int)LangIndex.ErrorUnKownInfomation),
            new ButtonIdString(37,(int)LangIndex.ErrorUnKownInfomation),
            new ButtonIdString(38,(int)LangIndex.ErrorUnKownInfomation),
            new ButtonIdString(39,(int)LangIndex.ErrorUnKownInfomation),

        };
        #endregion
        public JMMouse(ushort vid, ushort pid)
            : base(vid, pid)
        {
            this.DevType = DeviceType.Mouse;
        }
        public JMMouse(ushort vid,ushort pid,object deviceObject):
            base(vid,pid,deviceObject)
        {
            DevType = DeviceType.Mouse;

            // Picture sizes are set before Initialize so a derived Initialize can override them.
            if (IsSupportLed)
            {
                PicWidthSide = PicHeightSide = PicHeightFront = PicWidthFront = 450;
            }
            Initialize();
        }
        /// <summary>
        /// 按键总数
        /// </summary>
        private uint _keyButtonCount;
        public uint KeyButtonCount
        {
            get { return _keyButtonCount; }
            set { _keyButtonCount = value; }
        }
        #region properties >>
        public byte[] KeyButtonIdList
        {
            get { return _keyButtonIdList; }
            set { _keyButtonIdList = value; }
        }
        private byte[] _keyButtonIdList = new byte[256];
        private bool[] _keyFnState = new bool[256];
        public bool[] KeyFnState
        {
            get { return _keyFnState; }
            set { _keyFnState = value; }
        }
        #endregion

        protected ButtonLablePosition[] LabelPositions = new ButtonLablePosition[] { };
        protected abstract void InitButtonLabelPosition();
        protected virtual void Initialize()
        {
        }

        /// <summary>
        /// 通过MouseButtonParam,设置ButtonLabelParam相关信息
        /// </summary>
        /// <param name="btnParam"></param>
        /// <param name="labelParam"></param>
        public void SetLabelParam(KeyButtonParamBase btnParam, ref ButtonLabelParam labelParam)
        {
            labelParam.ImgNormal = btnParam.ImgNormal;
            labelParam.ShowUnstorability = this.IsUnstorability(btnParam.ToKeyButtonParam(),this.CurrentProfile) ? Visibility.Visible : Visibility.Hidden;
            // The turbo marker shows for function IDs 3, 5, 11 and 32.
            labelParam.ShowTurbo = btnParam.FunctionId == 3 || btnParam.FunctionId == 32 || btnParam.FunctionId == 11 || btnParam.FunctionId == 5 ? Visibility.Visible : Visibility.Hidden;

            labelParam.ToolTipUnstorability = GetLanguageString((int)LangIndex.UnstorabilityTips);
            labelParam.ToolTipTurbo = GetLanguageString((int)LangIndex.TurboTips);

            labelParam.KeyId = btnParam.KeyId;
            labelParam.IsEnabled = btnParam.IsEnabled;
            labelParam.Content = btnParam.Name;
            labelParam.IsCustom = btnParam.IsCustom;
        }
        /// <summary>
        /// 获取硬件功能参数
        /// </summary>
        public override bool GetHardWare()
        {
            // The key ID list is rebuilt in the order the buttons are laid out; keys 5 and 4 are
            // swapped at positions 3 and 4.
            Array.Clear(KeyButtonIdList, 0, KeyButtonIdList.Length);
            KeyButtonIdList[0] = (byte)1;
            KeyButtonIdList[1] = (byte)2;
            KeyButtonIdList[2] = (byte)3;
            KeyButtonIdList[3] = (byte)5;
            KeyButtonIdList[4] = (byte)4;
            KeyButtonIdList[5] = (byte)10;
            KeyButtonIdList[6] = (byte)11;
            // Derived classes fill LabelPositions here, after the key list is ready.
            InitButtonLabelPosition();
            return true;
        }
        #region >> PELTEFEN fw
        public void GetFunctionParam()
        {
            this.obscKeyButtons.Clear();
            var btns = this.obscProfiles[sel_profile_id].buttonsParam;

            var no = 0;
            foreach (var item in btns)
            {
                CommonMouseButtonParam param = null;
                // A button counts as custom when it differs from the profile default for its
                // position.
                bool isCustom = !item.Compare(this.CurrentProfile.GetDefaultKeyButtonParam(no, false));
                param = new CommonMouseButtonParam(no,
                    item.KeyId,
                    item.FunctionId,
                    item.Data,
                    this,
                    isCustom,
                    false);
                // Function 25 targets a profile. A Data[0] of 0 means match by list ID in Data[1],
                // and the last match wins; otherwise match by ProfileId and stop at the first.
                if (25 == item.FunctionId)//配置文件
                {
                    bool found = false;
                    foreach (ProfileInfomation profile in this.obscProfileInfo)
                    {
                        if (item.Data[0] == 0)
                        {
                            if (item.Data[1] == profile.ID)
                            {
                                param.Name = param.Context = profile.Name;
                                found = true;
                            }
                        }
                        else if (item.Data[0] == profile.ProfileId)
                        {
                            param.Name = param.Context = profile.Name;
                            found = true;
                            break;
                        }
                    }
                    // A missing target shows the NULLPointer text instead of a stale name.
                    if (!found)
                    {
                        param.Name = param.Context = this.lang.GetString(LangIndex.NULLPointer);
                    }
                }
                else if (12 <= item.FunctionId && 15 >= item.FunctionId)//宏
                {
                    param.Name = string.Format("{0}", item.Name);
                }
                else if (208 == item.FunctionId)//Text
                {
                    param.Context = string.Format("{0}", item.Context);
                    param.Name = item.Name;
                }
                else if (209 == item.FunctionId)
                {
                    param.Name = param.Context = string.Format("{0}", item.Context);
                }
                else if (210 == item.FunctionId)
                {
                    param.Context = string.Format("{0}", item.Context);
                    param.Name = string.Format("{0}", item.Name);
                }
                this.obscKeyButtons.Add(param);
                no++;
            }
            this.obscFnKeyButtons.Clear();
            var fnBtns = this.obscProfiles[sel_profile_id].fnButtonsParam;
            no = 0;
            foreach (var item in fnBtns)
            {
                bool isCustom = !item.Compare(this.CurrentProfile.GetDefaultKeyButtonParam(no, true));
                CommonMouseButtonParam param = null;
                param = new CommonMouseButtonParam(no,
                    item.KeyId,
                    item.FunctionId,
                    item.Data, 
                    this,isCustom,true);
                if (25 == item.FunctionId)//配置文件
                {
                    bool found = false;
                    foreach (ProfileInfomation profile in this.obscProfileInfo)
                    {
                        if (item.Data[0] == 0)
                        {
                            if (item.Data[1] == profile.ID)
                            {
                                param.Name = param.Context = profile.Name;
                                found = true;
                            }
                        }
                        else if (item.Data[0] == profile.ProfileId)
                        {
                            param.Name = param.Context = profile.Name;
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        param.Name = param.Context = this.lang.GetString(LangIndex.NULLPointer);
                    }
                }
                else if (12 <= item.FunctionId && 15 >= item.FunctionId)//宏
                {
                    param.Name = string.Format("{0}", item.Name);
                }
                else if (208 == item.FunctionId)//Text
                {
                    param.Context = string.Format("{0}", item.Context);
                    param.Name = item.Name;
                }
                else if (209 == item.FunctionId)
                {
                    param.Context = string.Format("{0}", item.Context);
                    param.Name = item.Context;
                }
                else if (210 == item.FunctionId)
                {
                    param.Context = string.Format("{0}", item.Context);
                    param.Name = string.Format("{0}", item.Name);
                }
                // The fn-layer Context is always overwritten with the stored text after the
                // branches above.
                param.Context = string.Format("{0}", item.Context);
                this.obscFnKeyButtons.Add(param);
                no++;
            }
            // Main-layer function 10 with Data[0] 0x40 or 0x4D copies its name and icon onto the
            // same fn-layer position and locks that fn button as custom and disabled.
            no = 0;
            foreach (ButtonParam item in this.obscKeyButtons)
            {
                if (10 == item.FunctionId)
                {
                    if (0x40 == item.Data[0] || 0x4D == item.Data[0])
                    {
                        this.obscFnKeyButtons[no].IsEnabled = true;
                        this.obscFnKeyButtons[no].Name = item.Name;
                        this.obscFnKeyButtons[no].IconID = item.IconID;
                        this.obscFnKeyButtons[no].IsEnabled = false;
                        this.obscFnKeyButtons[no].IsCustom = true;
                    }
                }
                no++;
            }
        }
        /// <summary>
        /// 所有按键按键按键
        /// </summary>
        public virtual ProfileKeyButtonParam[] KeyMap
        {
            get { return TgMouseProfile.s_keyMap; }
        }
        /// <summary>
        /// 所有Fn按键
        /// </summary>
        public virtual ProfileKeyButtonParam[] FnKeyMap
        {
            get { return TgMouseProfile.s_fnKeyMap; }
        }
        /// <summary>
        /// 获取按键的出厂默认值
        /// </summary>
        /// <param name="keyId"></param>
        /// <param name="layer"></param>
        /// <returns></returns>
        public KeyButtonUnit GetKeyDefaultFunction(int keyId, byte layer)
        {
            KeyButtonUnit ret = new KeyButtonUnit();
            ret.KeyId = (byte)keyId;
            // The copy buffer takes its size from KeyMap, so FnKeyMap must not be longer than
            // KeyMap or Array.Copy throws.
            ProfileKeyButtonParam[] keyMap = new ProfileKeyButtonParam[KeyMap.Length];
            if (0 == layer)
            {
                Array.Copy(KeyMap, keyMap, KeyMap.Length);
            }
            else
            {
                Array.Copy(FnKeyMap, keyMap, FnKeyMap.Length);
            }
            foreach (var item in keyMap)
            {
                if (item.KeyId == keyId)
                {
                    ret.FunctionId = (byte)item.FunctionId;
                    // Only the first five data bytes are copied; an unmatched key keeps function 0
                    // and empty data.
                    Buffer.BlockCopy(item.Data, 0, ret.Data, 0, 5);
                    break;
                }
            }
            return ret;
        }

        public virtual ButtonLabelParam GetButtonLableParam(KeyButtonParamBase btnParam)
        {
            ButtonLabelParam ret = new ButtonLabelParam();

            ret.KeyId = btnParam.KeyId;
            // Buttons with no label position get a label holding only KeyId.
            foreach (var box in LabelPositions)
            {
                if (box.ButtonId == btnParam.KeyId)
                {
                    this.SetLabelParam(btnParam, ref ret);
                    ret.ID = box.ID;
                    ret.SetButtonlParam(box);
                    break;
                }
            }
            return ret;
        }
        /// <summary>
        /// ButtonParam 转 ButtonLabelParam
        /// </summary>
        /// <param name="listButtons"></param>
        /// <returns></returns>
        public List<ButtonLabelParam> ButtonParamToButtonLabelParam(List<KeyButtonParamBase> listButtons)
        {
            List<ButtonLabelParam> newButtonLabelParams = new List<ButtonLabelParam>();
            int count = listButtons.Count;
            for (int i = 0; i < count; i++)
            {
                ButtonLabelParam label = GetButtonLableParam(listButtons[i]);
                newButtonLabelParams.Add(label);
            }
            return newButtonLabelParams;
        }

        public void CheckButtonLabelParams()
        {
        }

        public void SetKeyString(byte keyid, int langId)
        {
            int length = this._standarButtonLanguageIds.Length;
            for (int i = 0; i < length; i++)
            {
                if (this._standarButtonLanguageIds[i].KeyId == keyid)
                {
                    this._standarButtonLanguageIds[i] = new ButtonIdString(keyid, langId);
                    break;
                }
            }
        }

        /// <summary>
        /// Unknown key IDs return the ErrorUnKownInfomation text.
        /// </summary>
        public virtual string GetKeyString(int keyId)
        {
            LangIndex langIndex = LangIndex.ErrorUnKownInfomation;
            int langid = (int)langIndex;
            int length = this._standarButtonLanguageIds.Length;
            for (int i = 0; i < length; i++)
            {
                if (this._standarButtonLanguageIds[i].KeyId == keyId)
                {
                    langid = this._standarButtonLanguageIds[i].LangId;
                    langIndex = (LangIndex)langid;
                    break;
                }
            }
            return this.lang.GetString(langIndex);
        }
        #endregion
        /// <summary>
        /// 6按键自编，其余按键对应HID键值
        /// </summary>
        public virtual ButtonKeyIndex[] ButtonKeyIdArray
        {
            get
            {
                return null;
            }
        }
        /// <summary>
        /// 通过keyId获取按键索引
        /// </summary>
        /// <param name="keyId"></param>
        /// <returns></returns>
        public int GetKeyIndex(int keyId)
        {
            int ret = -1;
            for (int i = 0; i < ButtonKeyIdArray.Length; i++)
            {
                if (ButtonKeyIdArray[i].KeyId == keyId)
                {
                    ret = i;
                    break;
                }
            }
            return ret;
        }
        /// <summary>
        /// 由系统接收的键值HID值转换为对应的KeyId的值
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public virtual int HidValueToKeyId(int value)
        {
            return -1;
        }

        /// <summary>
        /// Saves the assignment to memory, backup and disk before any HID write, so the change is
        /// kept even when the profile is not on-board or the write fails.
        /// </summary>
        public override bool SetKeyButtonFunction(KeyButtonParamBase Param)
        {
            List<ProfileKeyButtonParam> btns = this.sel_fn_layer == 0 ? this.CurrentProfile.buttonsParam : this.CurrentProfile.fnButtonsParam;
            int index = Param.ID;
            // Keys 5 and 4 map to slots 4 and 3, matching the swapped order in GetHardWare.
            if (5 == Param.KeyId)
            {
                index = 4;
            }
            else if (4 == Param.KeyId)
            {
                index = 3;
            }
            btns[index].FunctionId = Param.FunctionId;
            btns[index].KeyId = Param.KeyId;
            btns[index].Context = string.Format("{0}", Param.Context);
            btns[index].Name = string.Format("{0}", Param.Name);
            btns[index].CopyParam(Param.Data);
            this.obscProfileBackup[this.sel_profile_id] = this.Clone(this.CurrentProfile);
            this.BackupHarddiskProfile(this.sel_profile_id, this.CurrentProfile);
            if (!CurrentProfile.IsOnBoard)
            {
                return true;
            }
            bool ret = false;
            // An assignment the device cannot store sends the factory default for that key
            // instead, while the custom one stays on disk.
            if (IsUnstorability(Param.ToKeyButtonParam(), CurrentProfile))
            {
                var btnParam = GetKeyDefaultFunction(Param.KeyId, sel_fn_layer);
                ret = HidDevice.Set_Button_Assign(sel_profile, btnParam.KeyId, sel_fn_layer, btnParam.FunctionId, btnParam.Data, btnParam.Data.Length);
            }
            else
            {
                ret = HidDevice.Set_Button_Assign(sel_profile, (byte)Param.KeyId, sel_fn_layer, Param.FunctionId, Param.Data, Param.Data.Length);
            }
            return ret;
        }
    }
}
