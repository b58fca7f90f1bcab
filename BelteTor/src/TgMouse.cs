using LangLibrary;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using System.Windows;

namespace BelteTor
{
    /// <summary>
    /// A Tg mouse: the button side of TgKeyboard. The buttons and their two layers (normal and
    /// Fn) are read and written with the Tg button commands, the LED regions as on the keyboard.
    /// The constructors do not call Initialize; a product class calls it once its own setup is
    /// done, as TgMouseV2 does.
    /// </summary>
    public class TgMouse : TgDevice, IMouse
    {
        /// <summary>
        /// Where each button's label sits on the mouse picture; filled by InitButtonLabelPosition.
        /// </summary>
        protected ButtonLablePosition[] LabelPositions = new ButtonLablePosition[0];

        #region Mouse::构造函数
        public TgMouse(UInt16 vid, UInt16 pid) : base(vid, pid)
        {
            DevType = DeviceType.Mouse;
        }

        public TgMouse(UInt16 vid, UInt16 pid, object deviceObject) : base(vid, pid, deviceObject)
        {
            DevType = DeviceType.Mouse;
        }

        protected virtual void Initialize()
        {
        }

        /// <summary>
        /// Sets LabelPositions; called at the end of GetHardWare and CopyHardWare.
        /// </summary>
        protected virtual void InitButtonLabelPosition()
        {
        }
        #endregion

        #region Mouse::回报率
        /// <summary>
        /// Report-rate tables; a product class that offers report rates overrides them.
        /// </summary>
        public virtual Dictionary<int, int> DictFullSpeed
        {
            get { return null; }
        }

        public virtual Dictionary<int, int> DictHighSpeed
        {
            get { return null; }
        }
        #endregion

        #region Mouse::按键
        /// <summary>
        /// The mouse families' button names (MouseBase); button ids are bytes.
        /// </summary>
        public virtual string GetKeyString(int keyId)
        {
            return MouseBase.GetMouseButtonString((byte)keyId);
        }

        /// <summary>
        /// Position of the button in the default profile's list; -1 when it has none.
        /// </summary>
        public int GetKeyIndex(int keyId)
        {
            int index = -1;
            for (int i = 0; i < ProfileDefalut.ButtonsParam.Count; i++)
            {
                if (ProfileDefalut.ButtonsParam[i].KeyId == keyId)
                {
                    index = i;
                    break;
                }
            }
            return index;
        }

        /// <summary>
        /// A mouse reports no key values of its own; -1 means none.
        /// </summary>
        public virtual int HidValueToKeyId(int value)
        {
            return -1;
        }

        /// <summary>
        /// The default profile's function of the button in one layer (0 normal, 1 Fn); only KeyId
        /// is set when the default profile has no such button.
        /// </summary>
        public KeyButtonUnit GetKeyDefaultFunction(int keyId, byte layer)
        {
            KeyButtonUnit button = new KeyButtonUnit();
            button.KeyId = (byte)keyId;
            List<ProfileKeyButtonParam> defaults = (layer == 0) ? ProfileDefalut.ButtonsParam : ProfileDefalut.FnButtonsParam;
            foreach (ProfileKeyButtonParam x in defaults)
            {
                if (x.KeyId == keyId)
                {
                    button.FunctionId = x.FunctionId;
                    Buffer.BlockCopy(x.Data, 0, button.Data, 0, 5);
                    break;
                }
            }
            return button;
        }

        /// <summary>
        /// Builds the button lists of the selected profile, Fn layer first so the normal layer can
        /// grey out the Fn entry of a button it locks.
        /// </summary>
        public void GetFunctionParam()
        {
            ObscFnKeyButtons.Clear();
            int id = 0;
            foreach (ProfileKeyButtonParam x in ObscProfiles[sel_profile_id].FnButtonsParam)
            {
                ObscFnKeyButtons.Add(NewButtonParam(id++, x, true));
            }

            ObscKeyButtons.Clear();
            id = 0;
            foreach (ProfileKeyButtonParam x in ObscProfiles[sel_profile_id].ButtonsParam)
            {
                ButtonParam button = NewButtonParam(id++, x, false);
                LockFnButton(button, id - 1);
                ObscKeyButtons.Add(button);
            }
        }

        /// <summary>
        /// Rebuilds only the buttons whose function or data changed; the lists must already hold
        /// one entry per button, from GetFunctionParam.
        /// </summary>
        public void RefreshFunctionParam()
        {
            int id = 0;
            foreach (ProfileKeyButtonParam x in ObscProfiles[sel_profile_id].FnButtonsParam)
            {
                if (x.FunctionId != ObscFnKeyButtons[id].FunctionId || !EqualsBytes(x.Data, ObscFnKeyButtons[id].Data))
                {
                    ObscFnKeyButtons[id] = NewButtonParam(id, x, true);
                }
                id++;
            }

            id = 0;
            foreach (ProfileKeyButtonParam x in ObscProfiles[sel_profile_id].ButtonsParam)
            {
                if (x.FunctionId != ObscKeyButtons[id].FunctionId || !EqualsBytes(x.Data, ObscKeyButtons[id].Data))
                {
                    ButtonParam button = NewButtonParam(id, x, false);
                    LockFnButton(button, id);
                    ObscKeyButtons[id] = button;
                }
                id++;
            }
        }

        /// <summary>
        /// One button of the list, named as the keyboard names its keys: a profile switch (0x19)
        /// by the profile's name, macros (0x0c..0x0f) by the macro name, program, website and text
        /// bindings (0xd0..0xd2) and 0x5f by their stored text.
        /// </summary>
        private ButtonParam NewButtonParam(int id, ProfileKeyButtonParam x, bool fnLayer)
        {
            // Custom means the button differs from the default at the same position.
            bool isCustom = !x.Compare(ProfileDefalut.GetDefaultKeyButtonParam(id, fnLayer));
            ButtonParam button = new ButtonParam(id, x.KeyId, x.FunctionId, x.Data, this, isCustom, fnLayer);
            if (x.FunctionId == 0x19)
            {
                bool found = false;
                foreach (ProfileInfomation info in ObscProfileInfo)
                {
                    if (x.Data[0] == info.ProfileId)
                    {
                        button.Name = button.Context = info.Name;
                        found = true;
                        break;
                    }
                }
                if (!found)
                    button.Context = button.Name = GetLanguageString(210);  // "不存在"
            }
            else if (x.FunctionId == 0x0c || x.FunctionId == 0x0d || x.FunctionId == 0x0e || x.FunctionId == 0x0f)
            {
                if (x.Name != null && x.Name.Length > 0)
                    button.Name = string.Format("{0}", x.Name);
            }
            else if (x.FunctionId == 0xd0 || x.FunctionId == 0xd2)
            {
                button.Context = string.Format("{0}", x.Context);
                button.Name = string.Format("{0}", x.Name);
            }
            else if (x.FunctionId == 0xd1 || x.FunctionId == 0x5f)
            {
                button.Name = button.Context = string.Format("{0}", x.Context);
            }
            return button;
        }

        /// <summary>
        /// A normal-layer button on vendor function 0x40 (function 10) takes the Fn layer: its Fn
        /// entry at the same position cannot be changed.
        /// </summary>
        private void LockFnButton(ButtonParam button, int id)
        {
            if (button.FunctionId == 10 && button.Data[0] == 0x40 && id < ObscFnKeyButtons.Count)
            {
                ObscFnKeyButtons[id].IsEnabled = false;
                ObscFnKeyButtons[id].IsCustom = true;
            }
        }
        #endregion

        #region Mouse::按键标签
        public void SetLabelParam(KeyButtonParamBase btnParam, ref ButtonLabelParam labelParam)
        {
            labelParam.ImgNormal = btnParam.ImgNormal;
            labelParam.ShowUnstorability = IsUnstorability(btnParam.ToKeyButtonParam(), CurrentProfile) ? Visibility.Visible : Visibility.Hidden;
            // The turbo mark is shown for the turbo functions 3, 5, 11 and 32.
            labelParam.ShowTurbo = (btnParam.FunctionId == 3 || btnParam.FunctionId == 5 || btnParam.FunctionId == 11 || btnParam.FunctionId == 32) ? Visibility.Visible : Visibility.Hidden;
            labelParam.ToolTipUnstorability = GetLanguageString((int)LangKey.Key_166);
            labelParam.ToolTipTurbo = GetLanguageString((int)LangKey.Key_297);
            labelParam.KeyId = btnParam.KeyId;
            labelParam.IsEnabled = btnParam.IsEnabled;
            labelParam.Content = btnParam.Name;
            labelParam.IsCustom = btnParam.IsCustom;
        }

        /// <summary>
        /// The label of one button; a button without a label position gets a label with only
        /// KeyId set.
        /// </summary>
        public virtual ButtonLabelParam GetButtonLableParam(KeyButtonParamBase btnParam)
        {
            ButtonLabelParam label = new ButtonLabelParam();
            label.KeyId = btnParam.KeyId;
            foreach (ButtonLablePosition pos in LabelPositions)
            {
                if (pos.ButtonId == btnParam.KeyId)
                {
                    SetLabelParam(btnParam, ref label);
                    label.ID = pos.ID;
                    label.SetButtonlParam(pos);
                    break;
                }
            }
            return label;
        }

        public List<ButtonLabelParam> ButtonParamToButtonLabelParam(List<KeyButtonParamBase> listButtons)
        {
            List<ButtonLabelParam> labels = new List<ButtonLabelParam>();
            foreach (KeyButtonParamBase button in listButtons)
            {
                labels.Add(GetButtonLableParam(button));
            }
            return labels;
        }

        public void CheckButtonLabelParams()
        {
        }
        #endregion

        #region Mouse::GetHardWare 方法/连接设备获取硬件参数
        /// <summary>
        /// Reads the button list and, on a LED mouse, the LED regions, as the keyboard does.
        /// </summary>
        public override bool GetHardWare()
        {
            Array.Clear(KeyButtonIdList, 0, KeyButtonIdList.Length);
            uint total = 0;
            int count_ = 0;
            // The button list can come back empty right after connecting, so it is read again.
            do
            {
                byte[] buttonList = new byte[MAX_KEY];
                total = HidDevice.GetButtonIdList(ref buttonList, MAX_KEY);
                KeyButtonIdList = buttonList;
                count_++;
            } while (total == 0 && count_ < RETRY_TIME);
            KeyButtonCount = total;
            bool ret = (KeyButtonCount > 0);

            if (ret && IsLedDevice)
            {
                byte[] ledIdList = new byte[MAX_REGION];
                uint totalcount;
                count_ = 0;
                do
                {
                    totalcount = HidDevice.GetLedIdList(ref ledIdList, ledIdList.Length);
                    count_++;
                } while (totalcount <= 0 && count_ < RETRY_TIME);

                ret = (totalcount != 0);
                RegionList.Clear();
                for (int i = 0; ret && i < totalcount; i++)
                {
                    TgLedRegion newLed = new TgLedRegion();
                    newLed.LedId = ledIdList[i];
                    newLed.ID = i;
                    newLed.NameId = RegionNameLangId[i];
                    List<byte> effectList;
                    ret = HidDevice.GetLedAttribute(newLed.LedId, out newLed.LedType, out newLed.Fps, out newLed.MatrixX, out newLed.MatrixY, out effectList);
                    if (ret)
                    {
                        newLed.EffectList = effectList;
                        newLed.LedType = LedRegionType[i];
                        newLed.InitLedDynamicParam();
                        LedInterface.SortLedEffect((ILed)this, i, ref newLed.EffectList);
                        RegionList.Add(newLed);
                    }
                }
            }

            if (ret)
            {
                InitButtonLabelPosition();
            }
            return ret;
        }

        /// <summary>
        /// Takes the button list and LED regions of another TgMouse instead of asking the device.
        /// </summary>
        public override bool CopyHardWare(DeviceBase device)
        {
            TgMouse item = device as TgMouse;
            if (item == null || item.KeyButtonCount == 0)
            {
                return false;
            }

            KeyButtonCount = item.KeyButtonCount;
            Array.Clear(KeyButtonIdList, 0, KeyButtonIdList.Length);
            Buffer.BlockCopy(item.KeyButtonIdList, 0, KeyButtonIdList, 0, (int)KeyButtonCount);

            bool ret = true;
            if (IsLedDevice)
            {
                ret = (item.RegionList.Count > 0);
                if (!ret)
                {
                    return ret;
                }
                // A new list of the same region objects, as the keyboard shares them.
                RegionList = new List<TgLedRegion>(item.RegionList);
            }
            InitButtonLabelPosition();
            return ret;
        }
        #endregion

        #region Mouse::板载配置
        /// <summary>
        /// The name of a device profile, "Profile N" when it has none.
        /// </summary>
        private string GetMemorryProfileName(byte profileId)
        {
            byte[] profileName = new byte[121];
            uint real_len = HidDevice.GetProfileName(profileId, ref profileName, (byte)profileName.Length);
            string name = "";
            if (real_len > 0)
            {
                // A leading zero byte means the UTF-16 name is big-endian, as on the keyboard.
                if (profileName[0] != 0)
                    name = Encoding.Unicode.GetString(profileName, 0, (int)real_len);
                else
                    name = Encoding.BigEndianUnicode.GetString(profileName, 0, (int)real_len);
            }
            if ("" == name)
            {
                name = $"Profile {profileId}";
            }
            return name;
        }

        /// <summary>
        /// Reads one on-board profile: selId below MAX_MEMORY_PROFILE reads device profile
        /// selId + 1, any other reads profile 1.
        /// </summary>
        public override bool GetMemorryProfile(int selId, out ProfileBase profile)
        {
            bool isOnboard = (selId < MAX_MEMORY_PROFILE);
            byte profileId = (byte)(isOnboard ? (selId + 1) : 1);
            profile = CreateProfile(selId, profileId, GetMemorryProfileName(profileId), isOnboard);

            bool ret = GetButtonFunctionParamList(profileId, ref profile.ButtonsParam, ref profile.FnButtonsParam);
            if (ret && IsSupportLed)
            {
                LedInterface.GetLedParam<TgMouse>(this, profileId, ref profile.LedParams);
            }
            return ret;
        }

        /// <summary>
        /// Reads every profile stored on the mouse; a failed button read stops with the profiles
        /// read so far.
        /// </summary>
        public override void GetMemorryProfiles(out ObservableCollection<ProfileBase> memProfiles)
        {
            memProfiles = new ObservableCollection<ProfileBase>();
            byte[] profLids;
            uint total = GetProfileIdList(out profLids);
            for (int i = 0; i < total; i++)
            {
                ProfileBase memProfile = CreateProfile(i, profLids[i], GetMemorryProfileName(profLids[i]), true);
                if (!GetButtonFunctionParamList(profLids[i], ref memProfile.ButtonsParam, ref memProfile.FnButtonsParam))
                {
                    return;
                }
                if (IsSupportLed)
                {
                    LedInterface.GetLedParam<TgMouse>(this, profLids[i], ref memProfile.LedParams);
                }
                memProfiles.Add(memProfile);
            }
        }

        /// <summary>
        /// Reads both layers of every button of a device profile; the first failed read stops
        /// with the lists partly filled.
        /// </summary>
        public virtual bool GetButtonFunctionParamList(byte profileId, ref List<ProfileKeyButtonParam> listKeyParam, ref List<ProfileKeyButtonParam> listFnKeyParam)
        {
            listKeyParam.Clear();
            listFnKeyParam.Clear();
            bool ret = false;
            for (int i = 0; i < KeyButtonCount; i++)
            {
                byte functionId = 0;
                byte[] data = new byte[5];
                ret = HidDevice.GetButtonAssign(profileId, KeyButtonIdList[i], 0, ref functionId, ref data, data.Length);
                if (!ret)
                {
                    DebugString(string.Format("Normal Layer GetButtonAssign Fail, profileId={0}, button id={1}", profileId, KeyButtonIdList[i]));
                    break;
                }
                listKeyParam.Add(new ProfileKeyButtonParam(KeyButtonIdList[i], functionId, data));

                data = new byte[5];
                ret = HidDevice.GetButtonAssign(profileId, KeyButtonIdList[i], 1, ref functionId, ref data, data.Length);
                if (!ret)
                {
                    DebugString(string.Format("Fn Layer GetButtonAssign Fail, profileId={0}, button id={1}", profileId, KeyButtonIdList[i]));
                    break;
                }
                listFnKeyParam.Add(new ProfileKeyButtonParam(KeyButtonIdList[i], functionId, data));
            }
            return ret;
        }
        #endregion

        #region Mouse::SetKeyButtonFunction 方法/储存按键功能
        /// <summary>
        /// Stores a button function in the current profile's selected layer and, for an on-board
        /// profile, on the device; a function the device cannot store is written as the button's
        /// default there.
        /// </summary>
        public override bool SetKeyButtonFunction(KeyButtonParamBase Param, bool saveImmediately = false)
        {
            if (CurrentProfile == null)
            {
                return false;
            }
            return SetKeyButtonFunction(Param, CurrentProfile, sel_fn_layer, saveImmediately);
        }

        public override bool SetKeyButtonFunction(KeyButtonParamBase Param, ProfileBase profile, byte layer, bool saveImmediately = false)
        {
            // Param.ID is the position in the layer's list, not a button id.
            List<ProfileKeyButtonParam> listKeyButtonParam = ((layer == 0) ? (profile.ButtonsParam) : (profile.FnButtonsParam));
            int id = Param.ID;
            listKeyButtonParam[id].FunctionId = Param.FunctionId;
            listKeyButtonParam[id].KeyId = Param.KeyId;
            listKeyButtonParam[id].Context = string.Format("{0}", Param.Context);
            listKeyButtonParam[id].Name = string.Format("{0}", Param.Name);
            listKeyButtonParam[id].CopyParam(Param.Data);
            ObscProfileBackup[profile.ID] = this.Clone(profile);
            BackupHarddiskProfile(profile.ID, profile);

            if (!profile.IsOnBoard)
            {
                return true;
            }
            return WriteButton(profile, listKeyButtonParam[id], layer);
        }

        private bool WriteButton(ProfileBase profile, ProfileKeyButtonParam button, byte layer)
        {
            if (IsUnstorability(button.ToKeyButtonParam(), profile))
            {
                KeyButtonUnit normal = GetKeyDefaultFunction(button.KeyId, layer);
                return HidDevice.SetButtonAssign(profile.ProfileId, normal.KeyId, layer, normal.FunctionId, normal.Data, normal.Data.Length);
            }
            return HidDevice.SetButtonAssign(profile.ProfileId, (byte)button.KeyId, layer, button.FunctionId, button.Data, button.Data.Length);
        }
        #endregion

        #region Mouse::SaveMemorryProfileFunction 方法/写入指定配置
        /// <summary>
        /// Writes a whole profile to the device: both button layers, then on a LED mouse every
        /// region's effect and brightness.
        /// </summary>
        public override bool SaveMemorryProfileFunction(ProfileBase Param)
        {
            return SaveMemorryProfileFunction(Param, null);
        }

        /// <summary>
        /// As above, but only the buttons and regions that differ from profileOnboard (the same
        /// profile as the device holds it, listed in the same order) are written.
        /// </summary>
        public override bool SaveMemorryProfileFunction(ProfileBase profile, ProfileBase profileOnboard)
        {
            bool ret = true;
            if (HidDevice == null)
            {
                return ret;
            }

            for (int i = 0; ret && i < profile.ButtonsParam.Count; i++)
            {
                if (profileOnboard == null || !profileOnboard.ButtonsParam[i].Compare(profile.ButtonsParam[i]))
                {
                    ret = WriteButton(profile, profile.ButtonsParam[i], 0);
                }
            }
            for (int i = 0; ret && i < profile.FnButtonsParam.Count; i++)
            {
                if (profileOnboard == null || !profileOnboard.FnButtonsParam[i].Compare(profile.FnButtonsParam[i]))
                {
                    ret = WriteButton(profile, profile.FnButtonsParam[i], 1);
                }
            }

            if (ret && IsLedDevice)
            {
                foreach (ProfileLedParam ledParam in profile.LedParams)
                {
                    if (profileOnboard != null && ledParam.Compare(profileOnboard.LedParams[profile.LedParams.IndexOf(ledParam)]))
                    {
                        continue;
                    }
                    byte effect = ledParam.ActiveEffect;
                    // Effects from 128 up exist only in software; the device gets the region's
                    // default effect.
                    if (effect >= 128)
                    {
                        effect = ProfileDefalut.LedParams[profile.LedParams.IndexOf(ledParam)].ActiveEffect;
                    }
                    ret = HidDevice.SetLedEffect(profile.ProfileId, ledParam.RegionId, effect, ledParam.Flag, ledParam.Speed, ledParam.ColorList);
                    if (ret)
                    {
                        ret = HidDevice.SetLedBrigtness(profile.ProfileId, ledParam.RegionId, ledParam.Brightness);
                    }
                    if (!ret)
                    {
                        break;
                    }
                }
            }
            return ret;
        }
        #endregion
    }
}
