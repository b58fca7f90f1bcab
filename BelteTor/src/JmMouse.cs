/*
 * Turns a Jm mouse's stored profiles into button lists and labels for the UI, and writes a single
 * button assignment back to the profile and, when needed, to the device. GetHardWare fills
 * KeyButtonIdList and then calls InitButtonLabelPosition, which a product class uses to fill
 * LabelPositions. GetButtonLableParam and ButtonParamToButtonLabelParam find nothing until that
 * has run. GetFunctionParam rebuilds ObscKeyButtons and ObscFnKeyButtons from the profile at
 * sel_profile_id, so that profile must exist. SetKeyButtonFunction edits CurrentProfile, backs it
 * up in memory and on disk, and only then may write to the device.
 */
using LangLibrary;
using System;
using System.Collections.Generic;
using System.Windows;

namespace BelteTor
{
    public abstract class JmMouse : JmDevice, IMouse
    {
        #region DefaultValues

        /// <summary>
        /// Maps a button key id to a language key; GetKeyString takes the first entry whose KeyId
        /// matches. Ids 4 and 6 share Key_731, and ids 5 and 7 share Key_730. Ids 32–39 use
        /// Key_179, which is also the text for any id missing from the table. The array belongs to
        /// the instance, so SetKeyString changes only this device.
        /// </summary>
        ButtonIdString[] _standarButtonLanguageIds = new ButtonIdString[] 
        {
            new ButtonIdString(0,(int)LangKey.Key_179),
            new ButtonIdString(1,(int)LangKey.Key_283),
            new ButtonIdString(2,(int)LangKey.Key_284),
            new ButtonIdString(3,(int)LangKey.Key_285),
            new ButtonIdString(4,(int)LangKey.Key_731),
            new ButtonIdString(5,(int)LangKey.Key_730),
            new ButtonIdString(6,(int)LangKey.Key_731),
            new ButtonIdString(7,(int)LangKey.Key_730),
            new ButtonIdString(8,(int)LangKey.Key_216),
            new ButtonIdString(9,(int)LangKey.Key_215),
            new ButtonIdString(10,(int)LangKey.Key_289),
            new ButtonIdString(11,(int)LangKey.Key_290),
            new ButtonIdString(12,(int)LangKey.Key_291),
            new ButtonIdString(13,(int)LangKey.Key_292),
            new ButtonIdString(14,(int)LangKey.Key_180),
            new ButtonIdString(15,(int)LangKey.Key_221),
            new ButtonIdString(16,(int)LangKey.Key_223),
            new ButtonIdString(17,(int)LangKey.Key_224),
            new ButtonIdString(18,(int)LangKey.Key_225),
            new ButtonIdString(19,(int)LangKey.Key_226),
            new ButtonIdString(32,(int)LangKey.Key_179),
            new ButtonIdString(33,(int)LangKey.Key_179),
            new ButtonIdString(34,(int)LangKey.Key_179),
            new ButtonIdString(35,(int)LangKey.Key_179),
            new ButtonIdString(36,(int)LangKey.Key_179),
            new ButtonIdString(37,(int)LangKey.Key_179),
            new ButtonIdString(38,(int)LangKey.Key_179),
            new ButtonIdString(39,(int)LangKey.Key_179),

        };
        #endregion
        /// <summary>
        /// Unlike the three-argument constructor, this one leaves the picture sizes alone and does
        /// not call Initialize.
        /// </summary>
        public JmMouse(ushort vid, ushort pid)
            : base(vid, pid)
        {
            this.DevType = DeviceType.Mouse;
        }
        public JmMouse(ushort vid,ushort pid,object deviceObject):
            base(vid,pid,deviceObject)
        {
            DevType = DeviceType.Mouse;

            if (IsSupportLed)
            {
                // The 450 side and front picture sizes are set only for LED-capable mice;
                // otherwise they keep whatever JmDevice set.
                PicWidthSide = PicHeightSide = PicHeightFront = PicWidthFront = 450;
            }
            // Runs last, after DevType and the picture sizes are set, but before any derived
            // constructor body, so an override cannot use state assigned there.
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
        /// <summary>
        /// These arrays have 256 entries so any byte key id can index them directly.
        /// </summary>
        private byte[] _keyButtonIdList = new byte[256];
        private bool[] _keyFnState = new bool[256];
        public bool[] KeyFnState
        {
            get { return _keyFnState; }
            set { _keyFnState = value; }
        }
        private bool[] _isPressed = new bool[256];
        public bool[] IsPressed
        {
            get { return _isPressed; }
            set { _isPressed = value; }
        }
        /// <summary>
        /// Report-rate tables; a product class that offers report rates overrides them.
        /// </summary>
        public virtual Dictionary<int, int> DictFullSpeed
        {
            get { return null; }
        }
        public virtual Dictionary<int, int> DictHighSpeed
        {
            // Like DictFullSpeed, this returns null unless a product class overrides it, so
            // callers must handle null.
            get { return null; }
        }
        #endregion

        /// <summary>
        /// Stays empty until InitButtonLabelPosition fills it; while it is empty,
        /// GetButtonLableParam returns a label that carries only KeyId.
        /// </summary>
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
            // The storability check runs against CurrentProfile, not against the profile the
            // button came from.
            labelParam.ShowUnstorability = this.IsUnstorability(btnParam.ToKeyButtonParam(),this.CurrentProfile) ? Visibility.Visible : Visibility.Hidden;
            // The turbo mark is shown for function ids 3, 5, 11 and 32, and hidden for every other
            // id.
            labelParam.ShowTurbo = btnParam.FunctionId == 3 || btnParam.FunctionId == 32 || btnParam.FunctionId == 11 || btnParam.FunctionId == 5 ? Visibility.Visible : Visibility.Hidden;

            labelParam.ToolTipUnstorability = GetLanguageString((int)LangKey.Key_166);
            labelParam.ToolTipTurbo = GetLanguageString((int)LangKey.Key_297);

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
            // All 256 entries are cleared first, so only the first seven hold ids. The order
            // 1,2,3,5,4,10,11 puts key 5 at index 3 and key 4 at index 4.
            Array.Clear(KeyButtonIdList, 0, KeyButtonIdList.Length);
            KeyButtonIdList[0] = 1;
            KeyButtonIdList[1] = 2;
            KeyButtonIdList[2] = 3;
            KeyButtonIdList[3] = 5;
            KeyButtonIdList[4] = 4;
            KeyButtonIdList[5] = 10;
            KeyButtonIdList[6] = 11;
            // Must run after the list is filled, because product classes build LabelPositions from
            // it.
            InitButtonLabelPosition();
            return true;
        }
        #region >> PELTEFEN fw
        public void GetFunctionParam()
        {
            this.ObscKeyButtons.Clear();
            // The index into ObscProfiles is sel_profile_id. The list position `no` is both the
            // new button's id and the slot looked up in the defaults.
            var btns = this.ObscProfiles[sel_profile_id].ButtonsParam;

            var no = 0;
            foreach (var item in btns)
            {
                CommonMouseButtonParam param = null;
                // A button counts as custom when it differs from the factory default at the same
                // position in the main layer.
                bool isCustom = !item.Compare(this.ProfileDefalut.GetDefaultKeyButtonParam(no, false));
                param = new CommonMouseButtonParam(no,
                    item.KeyId,
                    item.FunctionId,
                    item.Data,
                    this,
                    isCustom,
                    false);
                // Function 25 switches profile. When Data[0] is 0, Data[1] is matched against
                // profile.ID with no break, so the last match wins. Otherwise Data[0] is matched
                // against ProfileId and the first match wins. With no match, the Key_210 text is
                // used.
                if (25 == item.FunctionId)//配置文件
                {
                    bool found = false;
                    foreach (ProfileInfomation profile in this.ObscProfileInfo)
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
                        param.Name = param.Context = Language.GetText(LangKey.Key_210);
                    }
                }
                else if (12 <= item.FunctionId && 15 >= item.FunctionId)//宏
                {
                    // Formatting with "{0}" turns a null Name into an empty string, so the label
                    // text is never null.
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
                this.ObscKeyButtons.Add(param);
                no++;
            }
            // The Fn layer goes through the same steps, with defaults taken from the Fn layer.
            this.ObscFnKeyButtons.Clear();
            var fnBtns = this.ObscProfiles[sel_profile_id].FnButtonsParam;
            no = 0;
            foreach (var item in fnBtns)
            {
                bool isCustom = !item.Compare(this.ProfileDefalut.GetDefaultKeyButtonParam(no, true));
                CommonMouseButtonParam param = null;
                param = new CommonMouseButtonParam(no,
                    item.KeyId,
                    item.FunctionId,
                    item.Data, 
                    this,isCustom,true);
                if (25 == item.FunctionId)//配置文件
                {
                    bool found = false;
                    foreach (ProfileInfomation profile in this.ObscProfileInfo)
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
                        param.Name = param.Context = Language.GetText(LangKey.Key_210);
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
                    // Unlike the main layer, Name takes item.Context as it is, without formatting.
                    param.Name = item.Context;
                }
                else if (210 == item.FunctionId)
                {
                    param.Context = string.Format("{0}", item.Context);
                    param.Name = string.Format("{0}", item.Name);
                }
                // This runs after every branch, so each Fn button's Context ends as the stored
                // Context, replacing anything the branches set.
                param.Context = string.Format("{0}", item.Context);
                this.ObscFnKeyButtons.Add(param);
                no++;
            }
            // For each main button with function 10 and Data[0] of 0x40 or 0x4D, the Fn button at
            // the same position copies its name and icon and ends disabled and custom. For
            // example, main button 2 with Data[0] = 0x4D makes Fn button 2 show the same name,
            // greyed out. ObscFnKeyButtons must be at least as long as ObscKeyButtons.
            no = 0;
            foreach (ButtonParam item in this.ObscKeyButtons)
            {
                if (10 == item.FunctionId)
                {
                    if (0x40 == item.Data[0] || 0x4D == item.Data[0])
                    {
                        this.ObscFnKeyButtons[no].IsEnabled = true;
                        this.ObscFnKeyButtons[no].Name = item.Name;
                        this.ObscFnKeyButtons[no].IconID = item.IconID;
                        this.ObscFnKeyButtons[no].IsEnabled = false;
                        this.ObscFnKeyButtons[no].IsCustom = true;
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
            // Each read builds a new array from the default profile, so changing the result does
            // not change the defaults.
            get { return ProfileDefalut.ButtonsParam.ToArray(); }
        }
        /// <summary>
        /// 所有Fn按键
        /// </summary>
        public virtual ProfileKeyButtonParam[] FnKeyMap
        {
            get { return ProfileDefalut.FnButtonsParam.ToArray(); }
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
            // The buffer is sized from KeyMap. For a Fn layer, FnKeyMap must not be longer, or
            // Array.Copy throws.
            ProfileKeyButtonParam[] keyMap = new ProfileKeyButtonParam[KeyMap.Length];
            // Layer 0 selects the main buttons, and any other layer selects the Fn buttons.
            if (0 == layer)
            {
                Array.Copy(KeyMap, keyMap, KeyMap.Length);
            }
            else
            {
                Array.Copy(FnKeyMap, keyMap, FnKeyMap.Length);
            }
            // When no default has this key id, the unit keeps its initial FunctionId and Data,
            // with KeyId set. Both Data arrays need at least 5 bytes for the copy.
            foreach (var item in keyMap)
            {
                if (item.KeyId == keyId)
                {
                    ret.FunctionId = item.FunctionId;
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
            // The first position whose ButtonId equals the key id supplies the label's ID and
            // placement.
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
            // The result lines up with the input, one label per button, including buttons with no
            // position.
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

        /// <summary>
        /// Rebuilds both button lists from the selected profile.
        /// </summary>
        public void RefreshFunctionParam()
        {
            GetFunctionParam();
        }

        public void SetKeyString(byte keyid, int langId)
        {
            // Only an id already in the table is replaced; an unknown id is ignored, not added.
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

        public virtual string GetKeyString(int keyId)
        {
            // Key_179 is the fallback text for any id missing from the table.
            LangKey langIndex = LangKey.Key_179;
            int langid = (int)langIndex;
            int length = this._standarButtonLanguageIds.Length;
            for (int i = 0; i < length; i++)
            {
                if (this._standarButtonLanguageIds[i].KeyId == keyId)
                {
                    langid = this._standarButtonLanguageIds[i].LangId;
                    langIndex = (LangKey)langid;
                    break;
                }
            }
            return Language.GetText(langIndex);
        }
        #endregion
        /// <summary>
        /// 6按键自编，其余按键对应HID键值
        /// </summary>
        public virtual ButtonKeyIndex[] ButtonKeyIdArray
        {
            get
            {
                // The base class has no table, so GetKeyIndex needs an override of this property
                // or it throws on null.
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
            // Returns the array position of the first entry with this key id, or -1 when none
            // matches.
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
            // The base class maps no HID value and returns -1.
            return -1;
        }

        public override bool SetKeyButtonFunction(KeyButtonParamBase Param, bool saveImmediately = false)
        {
            // Edits the layer that is currently selected: layer 0 edits ButtonsParam and any other
            // layer edits FnButtonsParam.
            List<ProfileKeyButtonParam> btns = this.sel_fn_layer == 0 ? this.CurrentProfile.ButtonsParam : this.CurrentProfile.FnButtonsParam;
            int index = Param.ID;
            // Keys 4 and 5 are stored in swapped slots, matching the order GetHardWare uses. For
            // example, KeyId 5 is written to index 4 whatever Param.ID is.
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
            // The backups are made before any device write, so the change is kept on disk even if
            // the device write fails.
            this.ObscProfileBackup[this.sel_profile_id] = this.Clone(this.CurrentProfile);
            this.BackupHarddiskProfile(this.sel_profile_id, this.CurrentProfile);
            // The device holds one button layer (the records JmButtonToTogran reads), so an Fn-layer
            // assignment is kept on disk only.
            if (!CurrentProfile.IsOnBoard || sel_fn_layer != 0)
            {
                // Returns true without touching the device when the profile is not on board or the
                // Fn layer is selected.
                return true;
            }
            bool ret = false;
            // For a function the device cannot store, the key's factory default is written to the
            // device, while the profile keeps the chosen function. sel_fn_layer is 0 here, so the
            // default comes from the main layer.
            if (IsUnstorability(Param.ToKeyButtonParam(), CurrentProfile))
            {
                var btnParam = GetKeyDefaultFunction(Param.KeyId, sel_fn_layer);
                ret = SetButtonAssign(btnParam.KeyId, btnParam.FunctionId, btnParam.Data);
            }
            else
            {
                ret = SetButtonAssign((byte)Param.KeyId, Param.FunctionId, Param.Data);
            }
            return ret;
        }
        /// <summary>
        /// Converts one function to the Jm button record (and key data for key combinations) and
        /// writes both to the device.
        /// </summary>
        private bool SetButtonAssign(byte keyId, byte functionId, byte[] data)
        {
            bool ret = false;
            // The conversion may give a different device key id. When it fails, nothing is written
            // and the method returns false.
            if (WelverenButtonToJm(functionId, data, keyId, out byte[] paramData, out byte[] keyData, out int newKeyId))
            {
                ret = HidDevice.SetButtonAssign(sel_profile, newKeyId, paramData);
                // Key data is sent only after the button record succeeds and only when the
                // conversion produced some, so the result reflects both writes.
                if (ret && keyData != null)
                {
                    ret = HidDevice.SetKeyButtonData(sel_profile, newKeyId, keyData);
                }
            }
            return ret;
        }
    }
}
