/*
 * Defines an abstract mouse device that turns the selected profile's normal and Fn-layer key
 * settings into observable button lists for display, maps buttons to on-screen label positions,
 * and supplies default key functions, together with the mouse profile type and the mouse button
 * type. GetFunctionParam rebuilds ObscKeyButtons and ObscFnKeyButtons from
 * ObscProfiles[sel_profile_id]; RefreshFunctionParam then updates those same lists in place by
 * position, so it needs GetFunctionParam to have filled them first to the profile's length. Each
 * button's shown Name and Context are chosen by function code, and profile-switch buttons are
 * resolved against ObscProfileInfo. Label output depends on LabelPositions, which starts empty
 * until a subclass's InitButtonLabelPosition fills it. The two layers stay position-aligned: entry
 * i of the Fn list is paired with entry i of the normal list.
 */
using config;
using BelteTor.Helpers;
using LangLibrary;
using System;
using System.Collections.Generic;
using ToolLibrary;
using UiLibrary;

namespace BelteTor
{
    /// <summary>
    /// 通用鼠标物件類別
    /// </summary>
    public abstract class CommonMouse : CommonDevice, IMouse
    {
        /// <summary>
        /// 鼠标按键列表
        /// </summary>
        private byte[] _keyButtonIdList = new byte[256];
        /// <summary>
        /// 鼠标按键FN状态列表
        /// </summary>
        private bool[] _keyFnState = new bool[256];
        /// <summary>
        /// 键鼠被按下状态列表
        /// </summary>
        private bool[] _isPressed = new bool[256];

        /// <summary>
        /// 无参数构造
        /// </summary>
        public CommonMouse()
            : base()
        {
            // Runs after the base constructor, so every CommonMouse reports the Mouse device type
            // whichever constructor built it; the other two constructors repeat this step.
            DevType = DeviceType.Mouse;
        }

        /// <summary>
        /// 初始化参数构造
        /// </summary>
        /// <param name="vid"></param>
        /// <param name="pid"></param>
        public CommonMouse(ushort vid, ushort pid)
            : base(vid, pid)
        {
            DevType = DeviceType.Mouse;
        }

        /// <summary>
        /// 初始化参数构造
        /// </summary>
        /// <param name="vid"></param>
        /// <param name="pid"></param>
        /// <param name="deviceObject"></param>
        public CommonMouse(ushort vid, ushort pid, object deviceObject)
            : base(vid, pid, deviceObject)
        {
            DevType = DeviceType.Mouse;
        }

        /// <summary>
        /// 回传率低延迟(1-125必选菜單)字典
        /// </summary>
        public virtual Dictionary<int, int> DictFullSpeed
        {
            // The base class supplies no table and returns null, so callers must handle null as a
            // device without one; a subclass overrides to provide the map.
            get { return null; }
        }

        /// <summary>
        /// 回传率高延迟(250-1000可选菜單)字典
        /// </summary>
        public virtual Dictionary<int, int> DictHighSpeed
        {
            // Same as DictFullSpeed: null unless a subclass overrides it.
            get { return null; }
        }

        /// <summary>
        /// 按键数量
        /// </summary>
        private uint _keyButtonCount;
        /// <summary>
        /// A plain stored count; nothing here ties it to the length of KeyButtonIdList or the other
        /// 256-entry arrays.
        /// </summary>
        public uint KeyButtonCount
        {
            get { return _keyButtonCount; }
            set { _keyButtonCount = value; }
        }

        /// <summary>
        /// Returns the array itself, so writing its elements changes this device's state; the
        /// setter accepts an array of any length, replacing the 256-entry default.
        /// </summary>
        public byte[] KeyButtonIdList
        {
            get { return _keyButtonIdList; }
            set { _keyButtonIdList = value; }
        }
        public bool[] KeyFnState
        {
            get { return _keyFnState; }
            set { _keyFnState = value; }
        }
        public bool[] IsPressed
        {
            get { return _isPressed; }
            set { _isPressed = value; }
        }

        /// <summary>
        /// 获取按键字串
        /// </summary>
        /// <param name="keyId"></param>
        /// <returns></returns>
        public virtual string GetKeyString(int keyId)
        {
            // keyId is used directly as the array position, which works because each entry of
            // _standarButtonLanguageIds sits at the position equal to its own id; a keyId below 0
            // or above 13 throws IndexOutOfRangeException.
            return Language.GetText((LangKey)_standarButtonLanguageIds[keyId].LangId);
        }

        /// <summary>
        /// 獲取鍵盤按鍵位 index
        /// </summary>
        /// <param name="keyId"></param>
        /// <returns></returns>
        public int GetKeyIndex(int keyId)
        {
            // Linear search of the normal-layer defaults only: the first entry whose KeyId matches
            // gives its position, and -1 means no match. Example: defaults with KeyIds 0, 1, 2, 8
            // and keyId 8 return 3.
            int buttonIndex = -1;
            for (int i = 0; i < ProfileDefalut.ButtonsParam.Count; i++)
            {
                if (ProfileDefalut.ButtonsParam[i].KeyId == keyId)
                {
                    buttonIndex = i;
                    break;
                }
            }
            return buttonIndex;
        }

        /// <summary>
        /// 转换报告值为KeyId
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public virtual int HidValueToKeyId(int value)
        {
            // The base mapping recognizes no report value and returns -1, the same no-match value
            // GetKeyIndex uses; a subclass must override it to decode reports.
            return -1;
        }

        /// <summary>
        /// 获取按键指定图层的默认参数
        /// </summary>
        /// <param name="keyId">指定的按键值</param>
        /// <param name="layer">键鼠指定层, 0: normal; 1: fn</param>
        /// <returns></returns>
        public KeyButtonUnit GetKeyDefaultFunction(int keyId, byte layer)
        {
            KeyButtonUnit kbu = new KeyButtonUnit();
            // The cast keeps only the low 8 bits, so a keyId of 260 is stored as 4.
            kbu.KeyId = (byte)keyId;
            List<ProfileKeyButtonParam> defaultKeyButtonParams;
            // Only 0 selects the normal layer; every other layer value, not only 1, reads the Fn
            // defaults.
            if (layer == 0)
            {
                defaultKeyButtonParams = this.Clone(ProfileDefalut.ButtonsParam);
            }
            else
            {
                defaultKeyButtonParams = this.Clone(ProfileDefalut.FnButtonsParam);
            }
            // The first default with a matching KeyId is used; if none matches, kbu comes back
            // with only KeyId set and FunctionId and Data left as the KeyButtonUnit constructor
            // made them.
            foreach (var keyButtonParam in defaultKeyButtonParams)
            {
                if (keyButtonParam.KeyId == keyId)
                {
                    kbu.FunctionId = keyButtonParam.FunctionId;
                    // Copies exactly 5 bytes, and bytes past the fifth are not carried over;
                    // Buffer.BlockCopy throws ArgumentException if either Data array is shorter
                    // than 5.
                    System.Buffer.BlockCopy(keyButtonParam.Data, 0, kbu.Data, 0, 5);
                    break;
                }
            }
            return kbu;
        }

        /// <summary>
        /// 取得功能列表資訊
        /// </summary>
        public void GetFunctionParam()
        {
            // Normal Button
            ObscKeyButtons.Clear();
            // Reads the currently selected profile; sel_profile_id must be a valid index into
            // ObscProfiles.
            List<ProfileKeyButtonParam> profileKeyButtonParams = ObscProfiles[sel_profile_id].ButtonsParam;
            var index = 0;
            foreach (ProfileKeyButtonParam param in profileKeyButtonParams)
            {
                CommonMouseButtonParam tempParam = null;
                // A button counts as custom when it differs from the default at the same list
                // position, not from the default with the same KeyId, so the profile and default
                // lists must be in the same order.
                var isCustom = !param.Compare(ProfileDefalut.GetDefaultKeyButtonParam(index, false));
                tempParam = new CommonMouseButtonParam(index, param.KeyId, param.FunctionId, param.Data, this, isCustom);
                // For profile-switch buttons the shown text comes from the matching entry in
                // ObscProfileInfo, not from the stored Name or Context.
                if (param.FunctionId == FunctionCode.PROFILE)
                {                                        
                    bool profileExist = false;
                    foreach (ProfileInfomation info in ObscProfileInfo)
                    {
                        // A Data[0] of 0 means the target is given by Data[1], matched against
                        // info.ID; this branch has no break, so if several entries share that ID
                        // the last one's name is kept. Any other Data[0] is matched against
                        // info.ProfileId and stops at the first hit.
                        if (param.Data[0] == 0)
                        {
                            if (param.Data[1] == info.ID)
                            {
                                tempParam.Name = tempParam.Context = info.Name;
                                profileExist = true;
                            }
                        }
                        else
                        {
                            if (param.Data[0] == info.ProfileId)
                            {
                                tempParam.Name = tempParam.Context = info.Name;
                                profileExist = true;
                                break;
                            }
                        }
                    }

                    // When nothing matches, including an empty ObscProfileInfo, both Name and
                    // Context get the localized NoProfileAssigned text.
                    if (!profileExist)
                    {
                        tempParam.Name = tempParam.Context = Language.GetText(LangKey.NoProfileAssigned);
                    }                  
                }
                else if ((param.FunctionId >= FunctionCode.MOUSE_LEFT_CLICK) && (param.FunctionId <= FunctionCode.MOUSE_SCROLL_RIGHT))
                {
                    // Codes from MOUSE_LEFT_CLICK through MOUSE_SCROLL_RIGHT inclusive take only
                    // the stored Name; Context keeps what the constructor set.
                    tempParam.Name = $"{param.Name}";
                }
                else if (param.FunctionId == FunctionCode.SPECIAL)
                {
                    tempParam.Context = $"{param.Context}";
                    tempParam.Name = param.Name;
                }
                else if (param.FunctionId == FunctionCode.KEYBOARD)
                {
                    // Keyboard and macro entries on the normal layer show their Context text as
                    // the Name as well.
                    tempParam.Name = tempParam.Context = $"{param.Context}";
                }
                else if (param.FunctionId == FunctionCode.MACRO)
                {
                    tempParam.Name = tempParam.Context = $"{param.Context}";
                }
                else if (param.FunctionId == FunctionCode.FUNC_OFF)
                {
                    tempParam.Context = $"{param.Context}";
                    tempParam.Name = $"{param.Name}";
                }

                // Entries are added in profile order, so position i here matches position i in
                // ButtonsParam; function codes no branch matched keep the Name and Context the
                // CommonMouseButtonParam constructor produced.
                ObscKeyButtons.Add(tempParam);
                index++;
            }

            // Fn Button
            ObscFnKeyButtons.Clear();
            List<ProfileKeyButtonParam> fnProfileKeyButtonParams = ObscProfiles[sel_profile_id].FnButtonsParam;
            index = 0;
            foreach (ProfileKeyButtonParam param in fnProfileKeyButtonParams)
            {
                // Fn entries are compared with the Fn-layer defaults and built with the fn-layer
                // flag set to true.
                var isCustom = !param.Compare(ProfileDefalut.GetDefaultKeyButtonParam(index, true));
                CommonMouseButtonParam tempParam = null;
                tempParam = new CommonMouseButtonParam(index, param.KeyId, param.FunctionId, param.Data, this, isCustom, true);
                if (param.FunctionId == FunctionCode.PROFILE)
                {                    
                    bool profileExist = false;
                    foreach (ProfileInfomation info in ObscProfileInfo)
                    {
                        if (param.Data[0] == 0)
                        {
                            if (param.Data[1] == info.ID)
                            {
                                tempParam.Name = tempParam.Context = info.Name;
                                profileExist = true;
                            }
                        }
                        else
                        {
                            if (param.Data[0] == info.ProfileId)
                            {
                                tempParam.Name = tempParam.Context = info.Name;
                                profileExist = true;
                                break;
                            }
                        }
                    }

                    if (!profileExist)
                    {
                        tempParam.Name = tempParam.Context = Language.GetText(LangKey.NoProfileAssigned);
                    }
                }
                else if ((param.FunctionId >= FunctionCode.MOUSE_LEFT_CLICK) && (param.FunctionId <= FunctionCode.MOUSE_SCROLL_RIGHT))
                {
                    tempParam.Name = $"{param.Name}";
                }
                else if (param.FunctionId == FunctionCode.SPECIAL)
                {
                    tempParam.Context = $"{param.Context}";
                    tempParam.Name = param.Name;
                }
                else if (param.FunctionId == FunctionCode.KEYBOARD)
                {
                    // Unlike the normal layer, the Fn chain has no MACRO branch, so a macro on
                    // this layer keeps the constructor's Name.
                    tempParam.Context = $"{param.Context}";
                    tempParam.Name = param.Context;
                }
                else if (param.FunctionId == FunctionCode.FUNC_OFF)
                {
                    tempParam.Context = $"{param.Context}";
                    tempParam.Name = $"{param.Name}";
                }

                // Runs for every Fn entry after the branch chain, so Context always ends as the
                // stored param.Context; for a profile-switch button this replaces the resolved
                // profile name in Context, while Name keeps it.
                tempParam.Context = $"{param.Context}";
                ObscFnKeyButtons.Add(tempParam);
                index++;
            }
            // Second pass pairs each normal button with the Fn button at the same position, so
            // ObscFnKeyButtons needs at least as many entries as ObscKeyButtons.
            index = 0;
            foreach (ButtonParam btnParam in ObscKeyButtons)
            {
                if (btnParam.FunctionId == FunctionCode.WHEEL)
                {
                    // When a normal-layer wheel button switches DPI, whether plain or looping, the
                    // Fn entry at that position copies its Name and icon, is marked custom, and
                    // ends disabled.
                    if (btnParam.Data[0] == WheelParam.SWITCH_DPI || btnParam.Data[0] == WheelParam.SWITCH_DPI_LOOP)
                    {
                        // IsEnabled is written true here and false three lines below; the state
                        // left afterwards is disabled.
                        ObscFnKeyButtons[index].IsEnabled = true;
                        ObscFnKeyButtons[index].Name = btnParam.Name;
                        ObscFnKeyButtons[index].IconID = btnParam.IconID;
                        ObscFnKeyButtons[index].IsEnabled = false;
                        ObscFnKeyButtons[index].IsCustom = true;
                    }
                }
                index++;
            }
        }

        /// <summary>
        /// 更新功能列表資訊
        /// </summary>
        public void RefreshFunctionParam()
        {
            // Normal Button
            List<ProfileKeyButtonParam> profileKeyButtonParams = ObscProfiles[sel_profile_id].ButtonsParam;
            // ObscKeyButtons must already hold at least as many entries as this profile has
            // buttons, as left by GetFunctionParam, because entries are read and replaced by
            // position.
            var index = 0;
            foreach (ProfileKeyButtonParam param in profileKeyButtonParams)
            {
                // An entry whose FunctionId and Data bytes both match the displayed one is left as
                // the same object; a change in any other field alone does not cause a rebuild.
                if (param.FunctionId == ObscKeyButtons[index].FunctionId &&
                    EqualsBytes(param.Data, ObscKeyButtons[index].Data))
                {
                    index++;
                }
                else
                {
                    // Changed entries are rebuilt with the same naming rules as GetFunctionParam
                    // and written back at their position instead of clearing and refilling the
                    // list.
                    var isCustom = !param.Compare(ProfileDefalut.GetDefaultKeyButtonParam(index, false));
                    CommonMouseButtonParam tempParam = new CommonMouseButtonParam(index, param.KeyId, param.FunctionId, param.Data, this, isCustom);
                    if (param.FunctionId == FunctionCode.PROFILE)
                    {                        
                        bool profileExist = false;
                        foreach (ProfileInfomation info in ObscProfileInfo)
                        {
                            if (param.Data[0] == 0)
                            {
                                if (param.Data[1] == info.ID)
                                {
                                    tempParam.Name = tempParam.Context = info.Name;
                                    profileExist = true;
                                }
                            }
                            else
                            {
                                if (param.Data[0] == info.ProfileId)
                                {
                                    tempParam.Name = tempParam.Context = info.Name;
                                    profileExist = true;
                                    break;
                                }
                            }
                        }
                        if (!profileExist)
                        {
                            tempParam.Name = tempParam.Context = Language.GetText(LangKey.NoProfileAssigned);
                        }
                    }
                    else if ((param.FunctionId >= FunctionCode.MOUSE_LEFT_CLICK) && (param.FunctionId <= FunctionCode.MOUSE_SCROLL_RIGHT))
                    {
                        tempParam.Name = $"{param.Name}";
                    }
                    else if (param.FunctionId == FunctionCode.SPECIAL)
                    {
                        tempParam.Context = $"{param.Context}";
                        tempParam.Name = param.Name;
                    }
                    else if (param.FunctionId == FunctionCode.KEYBOARD)
                    {
                        tempParam.Name = tempParam.Context = $"{param.Context}";
                    }
                    else if (param.FunctionId == FunctionCode.MACRO)
                    {
                        tempParam.Name = tempParam.Context = $"{param.Context}";
                    }
                    else if (param.FunctionId == FunctionCode.FUNC_OFF)
                    {
                        tempParam.Context = $"{param.Context}";
                        tempParam.Name = $"{param.Name}";
                    }

                    // Replacing in place keeps the list's length and order, so the position
                    // pairing with the Fn list still holds.
                    ObscKeyButtons[index] = tempParam;
                    index++;
                }
            }

            // Fn Button
            List<ProfileKeyButtonParam> fnProfileKeyButtonParams = ObscProfiles[sel_profile_id].FnButtonsParam;
            index = 0;
            foreach (ProfileKeyButtonParam param in fnProfileKeyButtonParams)
            {
                // The Fn layer is compared the same way; rebuilt Fn entries follow the Fn rules,
                // including the missing MACRO branch.
                if (param.FunctionId == ObscFnKeyButtons[index].FunctionId &&
                    EqualsBytes(param.Data, ObscFnKeyButtons[index].Data))
                {
                    index++;
                }
                else
                {
                    var isCustom = !param.Compare(ProfileDefalut.GetDefaultKeyButtonParam(index, true));
                    CommonMouseButtonParam tempParam = null;
                    tempParam = new CommonMouseButtonParam(index, param.KeyId, param.FunctionId, param.Data, this, isCustom, true);
                    if (param.FunctionId == FunctionCode.PROFILE)
                    {                        
                        bool profileExist = false;
                        foreach (ProfileInfomation info in ObscProfileInfo)
                        {
                            if (param.Data[0] == 0)
                            {
                                if (param.Data[1] == info.ID)
                                {
                                    tempParam.Name = tempParam.Context = info.Name;
                                    profileExist = true;
                                }
                            }
                            else
                            {
                                if (param.Data[0] == info.ProfileId)
                                {
                                    tempParam.Name = tempParam.Context = info.Name;
                                    profileExist = true;
                                    break;
                                }
                            }
                        }

                        if (!profileExist)
                        {
                            tempParam.Name = tempParam.Context = Language.GetText(LangKey.NoProfileAssigned);
                        }
                    }
                    else if ((param.FunctionId >= FunctionCode.MOUSE_LEFT_CLICK) && (param.FunctionId <= FunctionCode.MOUSE_SCROLL_RIGHT))
                    {
                        tempParam.Name = $"{param.Name}";
                    }
                    else if (param.FunctionId == FunctionCode.SPECIAL)
                    {
                        tempParam.Context = $"{param.Context}";
                        tempParam.Name = param.Name;
                    }
                    else if (param.FunctionId == FunctionCode.KEYBOARD)
                    {
                        tempParam.Context = $"{param.Context}";
                        tempParam.Name = param.Context;
                    }
                    else if (param.FunctionId == FunctionCode.FUNC_OFF)
                    {
                        tempParam.Context = $"{param.Context}";
                        tempParam.Name = $"{param.Name}";
                    }

                    // As in GetFunctionParam, a rebuilt Fn entry always ends with Context set to
                    // param.Context, whatever the branch above assigned.
                    tempParam.Context = $"{param.Context}";
                    ObscFnKeyButtons[index] = tempParam;
                    index++;
                }
            }
            // The DPI-switch mirroring runs again on every refresh, over every pair, including Fn
            // entries left unchanged above.
            index = 0;
            foreach (ButtonParam btnParam in ObscKeyButtons)
            {
                if (btnParam.FunctionId == FunctionCode.WHEEL)
                {
                    if (btnParam.Data[0] == WheelParam.SWITCH_DPI || btnParam.Data[0] == WheelParam.SWITCH_DPI_LOOP)
                    {
                        ObscFnKeyButtons[index].IsEnabled = true;
                        ObscFnKeyButtons[index].Name = btnParam.Name;
                        ObscFnKeyButtons[index].IconID = btnParam.IconID;
                        ObscFnKeyButtons[index].IsEnabled = false;
                        ObscFnKeyButtons[index].IsCustom = true;
                    }
                }
                index++;
            }
        }

        /// <summary>
        /// Copies the display fields of a button into a label: Content is the button's Name, and
        /// the unstorable and turbo markers use Hidden rather than Collapsed, so in WPF they keep
        /// their layout space when not shown.
        /// </summary>
        public void SetLabelParam(KeyButtonParamBase btnParam, ref ButtonLabelParam labelParam) {
            labelParam.ImgNormal = btnParam.ImgNormal;
            // Whether the button can be stored is checked against CurrentProfile using the
            // button's ToKeyButtonParam form.
            labelParam.ShowUnstorability = IsUnstorability(btnParam.ToKeyButtonParam(), CurrentProfile) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
            // The turbo marker shows only for the four turbo function codes: click, macro,
            // keyboard key and mouse key.
            labelParam.ShowTurbo = (btnParam.FunctionId == FunctionCode.TURBO_CLICK || 
                                            btnParam.FunctionId == FunctionCode.TURBO_MACRO || 
                                            btnParam.FunctionId == FunctionCode.TURBO_KEYBOARD_KEY || 
                                            btnParam.FunctionId == FunctionCode.TURBO_MOUSE_KEY)? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
            // Both tooltips are set whether or not their markers are visible.
            labelParam.ToolTipUnstorability = GetLanguageString((int)LangKey.Unstorable);
            labelParam.ToolTipTurbo = GetLanguageString((int)LangKey.TurboMode);
            labelParam.KeyId = btnParam.KeyId;
            labelParam.IsEnabled = btnParam.IsEnabled;
            labelParam.Content = btnParam.Name;
            labelParam.IsCustom = btnParam.IsCustom;
        }

        /// <summary>
        /// 获取按键位置及格式信息
        /// </summary>
        /// <param name="btnParam"></param>
        /// <returns></returns>
        public virtual ButtonLabelParam GetButtonLableParam(KeyButtonParamBase btnParam)
        {
            // Starts with only KeyId set; if no entry in LabelPositions has a matching ButtonId,
            // this bare label is returned with every other field at its default.
            ButtonLabelParam labelParam = new ButtonLabelParam();
            labelParam.KeyId = btnParam.KeyId;
            // The first matching position wins; SetLabelParam runs before ID and SetButtonlParam,
            // so the position's own values are applied last.
            foreach (ButtonLablePosition btnPosition in LabelPositions)
            {
                if (btnPosition.ButtonId == labelParam.KeyId)
                {
                    SetLabelParam(btnParam, ref labelParam);
                    labelParam.ID = btnPosition.ID;
                    labelParam.SetButtonlParam(btnPosition);
                    break;
                }
            }
            return labelParam;
        }

        /// <summary>
        /// 获取按键的位置
        /// </summary>
        protected abstract void InitButtonLabelPosition();

        /// <summary>
        /// 设备按键标签位置
        /// </summary>

        protected ButtonLablePosition[] LabelPositions = new ButtonLablePosition[0];

        /// <summary>
        /// 鼠标按键列表转功能标签位置列表
        /// </summary>
        /// <param name="listButtons"></param>
        /// <returns></returns>
        public List<ButtonLabelParam> ButtonParamToButtonLabelParam(List<KeyButtonParamBase> listButtons)
        {
            // The result has the same count and order as listButtons, one label per button,
            // including bare labels for buttons with no position.
            var buttonLabels = new List<ButtonLabelParam>();
            int count = listButtons.Count;
            for (int i = 0; i < count; i++)
            {
                ButtonLabelParam labelParam = GetButtonLableParam(listButtons[i]);
                buttonLabels.Add(labelParam);
            }
            return buttonLabels;
        }

        /// <summary>
        /// 检查校验Label表格
        /// </summary>
        public void CheckButtonLabelParams()
        {
        }

        /// <summary>
        /// 设置回报率
        /// </summary>
        /// <param name="usb_speed"></param>
        /// <param name="rate"></param>
        /// <returns></returns>
        public virtual bool SetReportrate(byte usb_speed, byte rate)
        {
            // The base version changes nothing and returns true for any arguments; a subclass must
            // override it to act.
            return true;
        }

        /// <summary>
        /// Each entry's array position equals its id, 0 to 13, which GetKeyString relies on; ids 4
        /// and 6 both use the MouseUp text and ids 5 and 7 both use MouseDown.
        /// </summary>
        private ButtonIdString[] _standarButtonLanguageIds = new ButtonIdString[]{  new ButtonIdString(0 , (int)LangKey.GlobalMouseLeft),
                                                                                    new ButtonIdString(1 , (int)LangKey.GlobalMouseRight),
                                                                                    new ButtonIdString(2 , (int)LangKey.GlobalMouseMiddle),
                                                                                    new ButtonIdString(3 , (int)LangKey.GlobalMouseSideLeft),
                                                                                    new ButtonIdString(4, (int)LangKey.MouseUp),
                                                                                    new ButtonIdString(5, (int)LangKey.MouseDown),
                                                                                    new ButtonIdString(6, (int)LangKey.MouseUp),
                                                                                    new ButtonIdString(7, (int)LangKey.MouseDown),
                                                                                    new ButtonIdString(8, (int)LangKey.GlobalMouseSideRight),
                                                                                    new ButtonIdString(9, (int)LangKey.Rollover),
                                                                                    new ButtonIdString(10, (int)LangKey.MouseWheelUp),
                                                                                    new ButtonIdString(11, (int)LangKey.MouseWheelDown),
                                                                                    new ButtonIdString(12, (int)LangKey.MouseWheelLeft),
                                                                                    new ButtonIdString(13, (int)LangKey.MouseWheelRight)};
    }

    /// <summary>
    /// 通用鼠标配置文件类
    /// </summary>
    [Serializable]
    public class CommonMouseProfile : ProfileBase
    {
        /// <summary>
        /// 无参数构造
        /// </summary>
        public CommonMouseProfile()
            : base()
        {
        }

        /// <summary>
        /// 初始化参数构造
        /// </summary>
        public CommonMouseProfile(int id, byte profileId, string name)
            : base(id, profileId, name)
        {
        }

        /// <summary>
        /// 配置文件关联设备类型
        /// </summary>
        public override DeviceType DevType
        {
            get
            {
                // Fixed to Mouse whatever data the profile holds.
                return DeviceType.Mouse;
            }
        }

        /// <summary>
        /// 复制配置文件
        /// </summary>
        /// <param name="profile"></param>
        public override void Copy(ProfileBase profile)
        {
            // Copies identity, storage and link fields, then the key settings through
            // CopyKeyButtonParam.
            ID = profile.ID;
            ProfileId = profile.ProfileId;
            Name = profile.Name;
            IsOnBoard = profile.IsOnBoard;
            LinkPath = profile.LinkPath;
            IsLink = profile.IsLink;
            CopyKeyButtonParam(profile);
        }

        /// <summary>
        /// 比较配置文件
        /// </summary>
        /// <param name="profile"></param>
        /// <returns></returns>
        public override bool CompareProfileParam(ProfileBase profile)
        {
            // Equality covers only the key button settings; ID, name and link fields are not
            // compared, so two differently named profiles with identical keys compare equal.
            return CompareKeyButtonParam(profile);
        }

        /// <summary>
        /// 复制功能参数
        /// </summary>
        /// <param name="profile"></param>
        public override void CopyFunctionParam(ProfileBase profile)
        {
            // Copies key settings only, leaving ID, name and link fields as they were, unlike
            // Copy.
            CopyKeyButtonParam(profile);
        }

        /// <summary>
        /// 获取默认配置文件参数
        /// </summary>
        /// <param name="id"></param>
        /// <param name="isFnLayer"></param>
        /// <returns></returns>
        public override ProfileKeyButtonParam GetDefaultKeyButtonParam(int id, bool isFnLayer)
        {
            // Lookup is by list position, not by KeyId, and an id outside the chosen list throws.
            if (!isFnLayer)
            {
                return ButtonsParam[id];
            }
            else
            {
                return FnButtonsParam[id];
            }
        }
    }

    /// <summary>
    /// 通用鼠标按键类
    /// </summary>
    [Serializable]
    public class CommonMouseButtonParam : ButtonParam
    {
        /// <summary>
        /// 无参数构造
        /// </summary>
        public CommonMouseButtonParam(DeviceBase device)
            : base(device)
        {
        }

        /// <summary>
        /// 初始化参数构造
        /// </summary>
        /// <param name="id"></param>
        /// <param name="keyId"></param>
        /// <param name="functionId"></param>
        /// <param name="param"></param>
        public CommonMouseButtonParam(int id, int keyId, byte functionId, byte[] param, DeviceBase device, bool isCustom = false, bool fnLayer = false)
            : base(id, keyId, functionId, param, device, isCustom, fnLayer)
        {
        }

        protected override int ParseWheelFunction(byte[] data)
        {
            // Returns 0 only for the clockwise wheel key when this button's own first Data byte is
            // 0x01, or the counter-clockwise wheel key when it is 0xFF; every other case returns
            // 2.
            if ((this.KeyId == ButtonId.ID_WHEEL_CW && Data[0] == 0x01) || (this.KeyId == ButtonId.ID_WHEEL_CCW && Data[0] == 0xFF))
                return 0;
            return 2;
        }
    }
}
