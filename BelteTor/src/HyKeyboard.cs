/*
 * Drives a keyboard over HID and converts between the per-key layout the device reports and the
 * profile and UI key models. GetHardWare or CopyHardWare fills KeyButtonIdList. ReadLayoutInfo and
 * GetKeyParamByLayoutId then read the device in chunks of MAX_WRITE_LEN keys into HyKeyParams.
 * KeyCodeToKeyData turns each key's layer code into a function id plus five data bytes for
 * profiles, and KeyDataToKeyCode turns them back into a code for SetKeyAssign. Profile button
 * lists, HyKeyParams and the ObscKeyButtons and ObscFnKeyButtons collections are walked with one
 * shared index, so their order must match. Per-key travel settings go out through SetSingleKey
 * with the work mode in the low byte and a travel value or zero in the high byte.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using ToolLibrary;

namespace BelteTor
{
    /// <summary>
    /// Keeps the win-lock, Mac mode, sensitivity and travel state read from the device next to the
    /// layout tables. It answers key lookups by UI id, by usage value or by position in the default
    /// profile.
    /// </summary>
    public class HyKeyboard : HyDevice, IKeyboard
    {
        /// <summary>
        /// Backing fields for IsWinLock and IsMacMode. GetHardWare and SetWinMacStatus load them
        /// from the device, and CopyHardWare copies them from another keyboard. GetFunctionParam,
        /// RefreshFunctionParam, GetKeyDefaultFunction and SetAllConfigByProfile branch on them.
        /// </summary>
        private bool _isWinLock;
        private bool _isMacMode;
        /// <summary>
        /// Replaced as a whole by GetDeviceSensitivity. Dbi becomes each normal-mode key's
        /// Global_Travel and is the high byte written by ResetAllSingKeyTriggerParam. Dt_dB and
        /// Dt_RdB are the press and release values copied into quick-trigger keys.
        /// SetQuickTriggerValue edits the two Dt fields, and SetDeviceSensitivity writes all seven
        /// fields back.
        /// </summary>
        public HyKeySensitivity KeySensitivities;
        /// <summary>
        /// Largest number of keys sent or read in one device exchange. Every chunked loop below
        /// splits its key list by this value; for example, 30 keys become two requests of 14 and
        /// one of 2.
        /// </summary>
        private const int MAX_WRITE_LEN = 14;
        /// <summary>
        /// Set only by GetTravelMode: 1 when byte 7 of the travel-mode report is 1, otherwise 0. A
        /// failed read leaves the old value in place.
        /// </summary>
        public int TravelMode;
        /// <summary>
        /// Size of the buffer handed to GetTravelMode, of which only byte 7 is examined.
        /// </summary>
        public const int MAX_REPORT_LEN = 65;

        /// <summary>
        /// 256 flags exposed through KeyFirstDown. The setter swaps in the caller's array, so its
        /// length is whatever the caller passes.
        /// </summary>
        private bool[] _keyFirstDown = new bool[256];
        /// <summary>
        /// Scratch travel profile that GetKeyParamByLayoutId creates afresh and GetayoutInfo fills
        /// while it reads mode data. Its lists are copied into HyTravelProfileParam only for the
        /// Normal profile type.
        /// </summary>
        private HyTravelProfile _hyTravelProfile;
        /// <summary>
        /// GetHardWare sets this from the device only when IsSupportSwitchLayout is true and the
        /// read succeeds. GetLayoutMode sets it unconditionally.
        /// </summary>
        public bool IsLockFnMode;

        /// <summary>
        /// Table of key id to display name, read by GetKeyString. Ids run 0–114, then 130–147,
        /// 150–165 and 170–172. Ids in the gaps have no entry, and GetKeyString answers with entry
        /// 0 for them. Entries are in increasing id order, but the lookup is a linear scan and does
        /// not rely on that order.
        /// </summary>
        public readonly KeyIdString[] KEY_ID_STRING_ARRAY =
        {   // 按键名称
            new KeyIdString(0, "NUL"),

            new KeyIdString(1, "ESC"),
            new KeyIdString(2, "F1"),
            new KeyIdString(3, "F2"),
            new KeyIdString(4, "F3"),
            new KeyIdString(5, "F4"),
            new KeyIdString(6, "F5"),
            new KeyIdString(7, "F6"),
            new KeyIdString(8, "F7"),
            new KeyIdString(9, "F8"),
            new KeyIdString(10, "F9"),
            new KeyIdString(11, "F10"),
            new KeyIdString(12, "F11"),
            new KeyIdString(13, "F12"),
            new KeyIdString(14, "PrintScreen"),
            new KeyIdString(15, "Scroll Lock"),
            new KeyIdString(16, "Pause Break"),

            new KeyIdString(17, "`"),
            new KeyIdString(18, "1"),
            new KeyIdString(19, "2"),
            new KeyIdString(20, "3"),
            new KeyIdString(21, "4"),
            new KeyIdString(22, "5"),
            new KeyIdString(23, "6"),
            new KeyIdString(24, "7"),
            new KeyIdString(25, "8"),
            new KeyIdString(26, "9"),
            new KeyIdString(27, "0"),
            new KeyIdString(28, "-"),
            new KeyIdString(29, "="),

            new KeyIdString(30, "JP1"),
            new KeyIdString(31, "Backspace"),
            new KeyIdString(32, "Insert"),
            new KeyIdString(33, "Home"),
            new KeyIdString(34, "Page Up"),
            new KeyIdString(35, "Num Lock"),
            new KeyIdString(36, "Num /"),
            new KeyIdString(37, "Num *"),
            new KeyIdString(38, "Num -"),

            new KeyIdString(39, "Tab"),
            new KeyIdString(40, "Q"),
            new KeyIdString(41, "W"),
            new KeyIdString(42, "E"),
            new KeyIdString(43, "R"),
            new KeyIdString(44, "T"),
            new KeyIdString(45, "Y"),
            new KeyIdString(46, "U"),
            new KeyIdString(47, "I"),
            new KeyIdString(48, "O"),
            new KeyIdString(49, "P"),
            new KeyIdString(50, "["),
            new KeyIdString(51, "]"),
            new KeyIdString(52, "\\"),
            new KeyIdString(53, "Delete"),
            new KeyIdString(54, "End"),
            new KeyIdString(55, "Page Down"),
            new KeyIdString(56, "Num 7"),
            new KeyIdString(57, "Num 8"),
            new KeyIdString(58, "Num 9"),
            new KeyIdString(59, "Num +"),

            new KeyIdString(60, "Caps Lock"),
            new KeyIdString(61, "A"),
            new KeyIdString(62, "S"),
            new KeyIdString(63, "D"),
            new KeyIdString(64, "F"),
            new KeyIdString(65, "G"),
            new KeyIdString(66, "H"),
            new KeyIdString(67, "J"),
            new KeyIdString(68, "K"),
            new KeyIdString(69, "L"),
            new KeyIdString(70, ";"),
            new KeyIdString(71, "'"),
            new KeyIdString(72, "EU1"),
            new KeyIdString(73, "Enter"),
            new KeyIdString(74, "Num 4"),
            new KeyIdString(75, "Num 5"),
            new KeyIdString(76, "Num 6"),
            new KeyIdString(77, "BZ2"),

            new KeyIdString(78, "Left Shift"),
            new KeyIdString(79, "EU2"),
            new KeyIdString(80, "Z"),
            new KeyIdString(81, "X"),
            new KeyIdString(82, "C"),
            new KeyIdString(83, "V"),
            new KeyIdString(84, "B"),
            new KeyIdString(85, "N"),
            new KeyIdString(86, "M"),
            new KeyIdString(87, ","),
            new KeyIdString(88, "."),
            new KeyIdString(89, "/"),
            new KeyIdString(90, "JP2"),
            new KeyIdString(91, "Right Shift"),
            new KeyIdString(92, "Up Arrow"),
            new KeyIdString(93, "Num 1"),
            new KeyIdString(94, "Num 2"),
            new KeyIdString(95, "Num 3"),
            new KeyIdString(96, "Num Enter"),

            new KeyIdString(97, "Left Ctrl"),
            new KeyIdString(98, "Left Win"),
            new KeyIdString(99, "Left Alt"),
            new KeyIdString(100, "KR2"),
            new KeyIdString(101, "JP3"),
            new KeyIdString(102, "Space"),
            new KeyIdString(103, "JP4"),
            new KeyIdString(104, "KR1"),
            new KeyIdString(105, "JP5"),
            new KeyIdString(106, "Right Alt"),
            new KeyIdString(107, "Fn"),
            new KeyIdString(108, "Menu"),
            new KeyIdString(109, "Right Ctrl"),

            new KeyIdString(110, "Left Arrow"),
            new KeyIdString(111, "Down Arrow"),
            new KeyIdString(112, "Right Arrow"),

            new KeyIdString(113, "Num 0"),
            new KeyIdString(114, "Num Delete"),

            new KeyIdString(130, "V01 Vendor Key 01"),
            new KeyIdString(131, "V02 Vendor Key 02"),
            new KeyIdString(132, "V03 Vendor Key 03"),
            new KeyIdString(133, "V04 Vendor Key 04"),
            new KeyIdString(134, "V05 Vendor Key 05"),
            new KeyIdString(135, "V06 Vendor Key 06"),
            new KeyIdString(136, "V07 Vendor Key 07"),
            new KeyIdString(137, "V08 Vendor Key 08"),
            new KeyIdString(138, "V09 Vendor Key 09"),
            new KeyIdString(139, "V10 Vendor Key 10"),
            new KeyIdString(140, "V11 Vendor Key 11"),
            new KeyIdString(141, "V12 Vendor Key 12"),
            new KeyIdString(142, "V13 Vendor Key 13"),
            new KeyIdString(143, "V14 Vendor Key 14"),
            new KeyIdString(144, "V15 Vendor Key 15"),
            new KeyIdString(145, "V16 Vendor Key 16"),
            new KeyIdString(146, "V17 Vendor Key 17"),
            new KeyIdString(147, "V18 Vendor Key 18"),
            new KeyIdString(150, "M01 Macro Key 01"),
            new KeyIdString(151, "M02 Macro Key 02"),
            new KeyIdString(152, "M03 Macro Key 03"),
            new KeyIdString(153, "M04 Macro Key 04"),
            new KeyIdString(154, "M05 Macro Key 05"),
            new KeyIdString(155, "M06 Macro Key 06"),
            new KeyIdString(156, "M07 Macro Key 07"),
            new KeyIdString(157, "M08 Macro Key 08"),
            new KeyIdString(158, "M09 Macro Key 09"),
            new KeyIdString(159, "M10 Macro Key 10"),
            new KeyIdString(160, "M11 Macro Key 11"),
            new KeyIdString(161, "M12 Macro Key 12"),
            new KeyIdString(162, "M13 Macro Key 13"),
            new KeyIdString(163, "M14 Macro Key 14"),
            new KeyIdString(164, "M15 Macro Key 15"),
            new KeyIdString(165, "M16 Macro Key 16"),

            new KeyIdString(170, "Mute"),
            new KeyIdString(171, "Vol +"),
            new KeyIdString(172, "Vol -")
            
        };

        /// <summary>
        /// Default list with a single LED region. GetHardWare builds one TgLedRegion per entry and
        /// indexes LedRegionType, RegionNameLangId and LedEffects at the same positions. A derived
        /// keyboard that returns more regions from RegionIds must supply at least as many entries
        /// in those three tables.
        /// </summary>
        private byte[] _regionIds = new byte[] { 1 };

        /// <summary>
        /// Builds a keyboard without a device object. Unlike the other constructor, it does not
        /// call Initialize.
        /// </summary>
        public HyKeyboard(ushort vid, ushort pid)
            : base(vid, pid)
        {
            DevType = DeviceType.Keyboard;
        }

        /// <summary>
        /// Initialize is virtual and runs from inside this constructor. An override in a derived
        /// class therefore runs before that class's own constructor body, and can rely only on its
        /// field initializers.
        /// </summary>
        public HyKeyboard(ushort vid, ushort pid, object deviceObject)
            : base(vid, pid, deviceObject)
        {
            DevType = DeviceType.Keyboard;
            Initialize();
        }

        /// <summary>
        /// Empty hook for derived keyboards, called only by the constructor that takes a device
        /// object.
        /// </summary>
        protected virtual void Initialize() { }

        public bool[] KeyFirstDown
        {
            get { return _keyFirstDown; }
            set { _keyFirstDown = value; }
        }

        /// <summary>
        /// Linear search of KEY_ID_STRING_ARRAY by Value. An id with no entry leaves id at 0 and
        /// returns the first entry's name, so an unknown key shows the same text as id 0.
        /// </summary>
        public virtual string GetKeyString(int keyId)
        {
            int id = 0;
            for (int i = 0; i < KEY_ID_STRING_ARRAY.Length; i++)
            {
                if (KEY_ID_STRING_ARRAY[i].Value == keyId) { id = i; break; }
            }
            return KEY_ID_STRING_ARRAY[id].KeyString;
        }

        /// <summary>
        /// Per-key layout units: Id is the UI key id, Value is the usage value the device uses, and
        /// each unit also carries outline points and path data. Most lookups below scan this array
        /// and expect it to be set and non-empty.
        /// </summary>
        public virtual KeyUnit[] KeyUnitArray { get; set; }

        /// <summary>
        /// Key ids in matrix order; GetMatrixId returns a key's position in this list.
        /// </summary>
        public virtual int[] MatrixIds { get; }

        public virtual int MaxStarlitCount
        {
            get { return 50; }
        }

        /// <summary>
        /// Finds the unit whose Id equals keyId and returns its usage Value. A missing id falls
        /// back to unit 0, so the caller cannot tell "not found" from the first key. GetKeyPosition
        /// and GetKeyShapesData resolve a missing id the same way.
        /// </summary>
        public virtual byte GetKeyValue(int keyId)
        {
            int index = 0;
            for (int i = 0; i < KeyUnitArray.Length; i++)
            {
                if (KeyUnitArray[i].Id == keyId) { index = i; break; }
            }
            return KeyUnitArray[index].Value;
        }

        public virtual PointCollection GetKeyPosition(int keyId)
        {
            int index = 0;
            for (int i = 0; i < KeyUnitArray.Length; i++)
            {
                if (KeyUnitArray[i].Id == keyId) { index = i; break; }
            }
            return KeyUnitArray[index].PositionPoints;
        }

        /// <summary>
        /// Same as GetKeyPosition but matches keyId against the usage Value instead of Id. It suits
        /// callers that hold a device key value such as HyKeyParam.KeyId. An unmatched value falls
        /// back to unit 0.
        /// </summary>
        public virtual PointCollection GetKeyPosition1(int keyId)
        {
            int index = 0;
            for (int i = 0; i < KeyUnitArray.Length; i++)
            {
                if (KeyUnitArray[i].Value == keyId) { index = i; break; }
            }
            return KeyUnitArray[index].PositionPoints;
        }

        public string GetKeyShapesData(int keyId)
        {
            int index = 0;
            for (int i = 0; i < KeyUnitArray.Length; i++)
            {
                if (KeyUnitArray[i].Id == keyId) { index = i; break; }
            }
            return KeyUnitArray[index].PathData;
        }

        /// <summary>
        /// Returns keyId's position in MatrixIds, or 0 when it is absent, which is the same answer
        /// as for the first entry.
        /// </summary>
        public virtual int GetMatrixId(int keyId)
        {
            int index = 0;
            for (int i = 0; i < MatrixIds.Length; i++)
            {
                if (keyId == MatrixIds[i]) { index = i; break; }
            }
            return index;
        }

        public virtual ProfileKeyButtonParam[] KeyMap { get; }

        public virtual ProfileKeyButtonParam[] FnKeyMap { get; }

        //在UI显示上是第几个按键
        public virtual int GetKeyIndex(int value)
        {
            // Two lookups. The usage value is first mapped to a KeyUnit, whose Id is then located
            // in the default profile's ButtonsParam. The result is that button's position, the
            // index the profile lists and ObscKeyButtons use. For example, GetKeyIndex(226) finds
            // the unit whose Value is 226, takes its Id and returns where that Id sits in the
            // default buttons. A usage with no unit returns -1.
            int index = -1;
            for (int i = 0; i < KeyUnitArray.Length; i++)
            {
                if (KeyUnitArray[i].Value == value) { index = i; break; }
            }
            if (index >= 0)
            {
                // If the Id is not among the default buttons, index keeps the KeyUnitArray
                // position found above.
                int keyId = KeyUnitArray[index].Id;
                int i = 0;
                foreach (ProfileKeyButtonParam param in ProfileDefalut.ButtonsParam)
                {
                    if (keyId == param.KeyId)
                    {
                        index = i;
                        break;
                    }
                    i++;
                }
            }
            return index;
        }

        //获取按键出厂默认的配置
        public KeyButtonUnit GetKeyDefaultFunction(int keyId, byte layer)
        {
            // Searches a Clone of a factory default list. Layer 0 picks the base list and any
            // other layer picks the Fn list; Mac mode picks the Mac variants. A key with no entry
            // comes back with only KeyId set by this method.
            KeyButtonUnit unit = new KeyButtonUnit();
            unit.KeyId = (byte)keyId;
            List<ProfileKeyButtonParam> paramList;
            if (layer == 0)
            {
                // The Mac lists are read through a cast to HyKeyboardProfile, so ProfileDefalut
                // must be one whenever IsMacMode is true, or the cast throws.
                if (IsMacMode) paramList = Clone(((HyKeyboardProfile)ProfileDefalut).MacButtonsParam);
                else paramList = Clone(ProfileDefalut.ButtonsParam);
            }
            else
            {
                if (IsMacMode) paramList = Clone(((HyKeyboardProfile)ProfileDefalut).MacFnButtonsParam);
                else paramList = Clone(ProfileDefalut.FnButtonsParam);
            }
            foreach (ProfileKeyButtonParam param in paramList)
            {
                if (param.KeyId == keyId)
                {
                    unit.FunctionId = param.FunctionId;
                    // Copies exactly five data bytes, so both the default param's Data and
                    // unit.Data need at least five.
                    Buffer.BlockCopy(param.Data, 0, unit.Data, 0, 5);
                    break;
                }
            }
            return unit;
        }

        public virtual HidKeyParameter[] HidKeyMap { get; }

        /// <summary>
        /// Returns the KeyId of the first HidKeyMap entry with this raw value, or -1 when none
        /// matches. GetHidKeyParam passes its decoded byte here.
        /// </summary>
        public int HidValueToKeyId(int value)
        {
            int id = -1;
            for(int i = 0; i < HidKeyMap.Length; i++)
            {
                if(HidKeyMap[i].Value==value)
                {
                    id = HidKeyMap[i].KeyId;
                    break;
                }
            }



            return id;
        }

        /// <summary>
        /// Factory for the entries put into ObscKeyButtons and ObscFnKeyButtons. It is virtual, so
        /// a derived keyboard can return its own KeyParam type. fnLayer marks entries built from
        /// the Fn list.
        /// </summary>
        public virtual KeyParam NewKeyParam(int id, int keyId, byte functionId, byte[] data, DeviceBase device, bool isCustom = false, bool fnLayer = false)
        {
            return new KeyParam(id, keyId, functionId, data, device, isCustom, fnLayer);
        }
        //根据当前配置文件的记录 重新给两个list装数据
        public void GetFunctionParam()
        {
            // Rebuilds both UI button collections from the selected profile. The Fn list is
            // rebuilt first because the base-layer pass below reaches into ObscFnKeyButtons by
            // index to disable entries. altIndex and winIndex are the button positions of usages
            // 226 and 227, used to flag the locked key.
            int altIndex = GetKeyIndex(226);
            int winIndex = GetKeyIndex(227);
            ObscFnKeyButtons.Clear();
            List<ProfileKeyButtonParam> paramFnList = ObscProfiles[sel_profile_id].FnButtonsParam;
            int i_key = 0;
            foreach (ProfileKeyButtonParam param in paramFnList)
            {
                // A button is custom when it differs from the factory default at the same
                // position, with Mac mode taken into account.
                bool isCustom = !param.Compare(ProfileDefalut.GetDefaultKeyButtonParam(i_key, IsMacMode));
                KeyParam keyParam = NewKeyParam(i_key, param.KeyId, param.FunctionId, param.Data, this, isCustom, true);
                // For function 25, Data[0] holds a profile id. The button is named after that
                // profile, or after language string 0xD2 when no profile in ObscProfileInfo has
                // that id.
                if (25 == param.FunctionId)
                {
                    bool exist = false;
                    foreach (ProfileInfomation info in ObscProfileInfo)
                    {
                        if (param.Data[0] == info.ProfileId)
                        {
                            keyParam.Name = keyParam.Context = info.Name;
                            exist = true;
                            break;
                        }
                    }
                    if (!exist) { keyParam.Context = keyParam.Name = GetLanguageString(0xD2); }
                }
                else if (12 == param.FunctionId ||
                    13 == param.FunctionId ||
                    14 == param.FunctionId ||
                    15 == param.FunctionId)
                {
                    // For functions 12–15, the range SetKeyButtonFunction binds as macros, the
                    // name from NewKeyParam is kept unless the stored name is non-empty.
                    if (param.Name != null && param.Name.Length > 0)
                    {
                        keyParam.Name = string.Format("{0}", param.Name);
                    }
                }
                else if (208 == param.FunctionId)
                {
                    // string.Format with a null argument gives an empty string, so Context is
                    // never null here. Name is copied as it is and may stay null.
                    keyParam.Context = string.Format("{0}", param.Context);
                    keyParam.Name = param.Name;
                }
                else if (209 == param.FunctionId)
                {
                    // Function 209 uses the stored Context for both name and context.
                    keyParam.Name = keyParam.Context = string.Format("{0}", param.Context);
                }
                else if (210 == param.FunctionId)
                {
                    keyParam.Context = string.Format("{0}", param.Context);
                    keyParam.Name = string.Format("{0}", param.Name);
                }
                ObscFnKeyButtons.Add(keyParam);
                i_key++;
            }
            // The base list is built after the Fn list, with the same positions.
            // ObscFnKeyButtons[i_key] below therefore refers to the Fn entry of the same key.
            ObscKeyButtons.Clear();
            List<ProfileKeyButtonParam> paramList = ObscProfiles[sel_profile_id].ButtonsParam;
            i_key = 0;
            foreach (ProfileKeyButtonParam param in paramList)
            {
                bool isCustom = !param.Compare(ProfileDefalut.GetDefaultKeyButtonParam(i_key, IsMacMode));
                bool isDisable = false;
                // With win lock on, the key at winIndex, or the key at altIndex in Mac mode, is
                // passed as custom even when it matches the default.
                if (IsWinLock)
                {
                    if (IsMacMode)
                        isDisable = i_key == altIndex;
                    else
                        isDisable = i_key == winIndex;
                }
                KeyParam keyParam = NewKeyParam(i_key, param.KeyId, param.FunctionId, param.Data, this, (isCustom || isDisable), false);
                if (25 == param.FunctionId)
                {
                    bool exist = false;
                    foreach (ProfileInfomation info in ObscProfileInfo)
                    {
                        if (param.Data[0] == info.ProfileId)
                        {
                            keyParam.Context = info.Name;
                            keyParam.Name = info.Name;
                            exist = true;
                            break;
                        }
                    }
                    if (!exist) { keyParam.Context = keyParam.Name = GetLanguageString(0xD2); }
                }
                else if (12 == param.FunctionId ||
                    13 == param.FunctionId ||
                    14 == param.FunctionId ||
                    15 == param.FunctionId)
                {
                    if (param.Name != null && param.Name.Length > 0)
                    {
                        keyParam.Name = string.Format("{0}", param.Name);
                    }
                }
                else if (208 == param.FunctionId)
                {
                    keyParam.Context = string.Format("{0}", param.Context);
                    keyParam.Name = param.Name;
                }
                else if (209 == param.FunctionId)
                {
                    keyParam.Name = keyParam.Context = string.Format("{0}", param.Context);
                }
                else if (210 == param.FunctionId)
                {
                    keyParam.Context = string.Format("{0}", param.Context);
                    keyParam.Name = string.Format("{0}", param.Name);
                }
                //灯光按键单击时无法使用，不是锁定按键
                if (keyParam.FunctionId == 10
                    && keyParam.Data[0] == 64)
                {
                    // A base-layer Fn key (function 10 with data 64) disables the Fn-layer entry
                    // of the same key, and marks it custom unless the key id is 107. This needs
                    // ObscFnKeyButtons to have at least as many entries as the base list.
                    ObscFnKeyButtons[i_key].IsEnabled = false;
                    if (keyParam.KeyId != 107)
                        ObscFnKeyButtons[i_key].IsCustom = true;
                }
                ObscKeyButtons.Add(keyParam);
                i_key++;
            }
        }
        //加载功能列表中，借鉴GetFunctionParam()方法
        public void RefreshFunctionParam()
        {
            // Same mapping as GetFunctionParam, but it updates the existing entries in place and
            // rebuilds only those whose function id or data changed. It indexes ObscFnKeyButtons
            // and ObscKeyButtons directly, so GetFunctionParam must already have filled them with
            // as many entries as the profile lists.
            int altIndex = GetKeyIndex(226);
            int winIndex = GetKeyIndex(227);

            List<ProfileKeyButtonParam> paramFnList = ObscProfiles[sel_profile_id].FnButtonsParam;
            int i_key = 0;
            foreach (ProfileKeyButtonParam param in paramFnList)
            {
                // An unchanged Fn entry is kept as it is, including any IsEnabled or IsCustom
                // state the base pass set on it earlier.
                if (param.FunctionId == ObscFnKeyButtons[i_key].FunctionId && EqualsBytes(param.Data, ObscFnKeyButtons[i_key].Data))
                {
                    i_key++;
                    continue;
                }
                bool isCustom = !param.Compare(ProfileDefalut.GetDefaultKeyButtonParam(i_key, IsMacMode));
                KeyParam keyParam = NewKeyParam(i_key, param.KeyId, param.FunctionId, param.Data, this, isCustom, true);
                if (25 == param.FunctionId)
                {
                    bool exist = false;
                    foreach (ProfileInfomation info in ObscProfileInfo)
                    {
                        if (param.Data[0] == info.ProfileId)
                        {
                            keyParam.Name = keyParam.Context = info.Name;
                            exist = true;
                            break;
                        }
                    }
                    if (!exist) { keyParam.Context = keyParam.Name = GetLanguageString(0xD2); }
                }
                else if (12 == param.FunctionId ||
                    13 == param.FunctionId ||
                    14 == param.FunctionId ||
                    15 == param.FunctionId)
                {
                    if (param.Name != null && param.Name.Length > 0)
                    {
                        keyParam.Name = string.Format("{0}", param.Name);
                    }
                }
                else if (208 == param.FunctionId)
                {
                    keyParam.Context = string.Format("{0}", param.Context);
                    keyParam.Name = param.Name;
                }
                else if (209 == param.FunctionId)
                {
                    keyParam.Name = keyParam.Context = string.Format("{0}", param.Context);
                }
                else if (210 == param.FunctionId)
                {
                    keyParam.Context = string.Format("{0}", param.Context);
                    keyParam.Name = string.Format("{0}", param.Name);
                }
                ObscFnKeyButtons[i_key]=keyParam;
                i_key++;
            }
            List<ProfileKeyButtonParam> paramList = ObscProfiles[sel_profile_id].ButtonsParam;
            i_key = 0;
            foreach (ProfileKeyButtonParam param in paramList)
            {
                // The alt and win positions are rebuilt every time, even when their data is
                // unchanged. A change of IsWinLock or IsMacMode is therefore picked up without any
                // change in the profile data.
                if (param.FunctionId == ObscKeyButtons[i_key].FunctionId && 
                    EqualsBytes(param.Data, ObscKeyButtons[i_key].Data) && (altIndex != i_key && winIndex != i_key))
                {
                    i_key++;
                    continue;
                }
                bool isCustom = !param.Compare(ProfileDefalut.GetDefaultKeyButtonParam(i_key, IsMacMode));
                bool isDisable = false;
                if (IsWinLock)
                {
                    if (IsMacMode)
                        isDisable = i_key == altIndex;
                    else
                        isDisable = i_key == winIndex;
                }
                // fnLayer keeps its default of false for base-layer entries.
                KeyParam keyParam = NewKeyParam(i_key, param.KeyId, param.FunctionId, param.Data, this, isCustom || isDisable);
                if (25 == param.FunctionId)
                {
                    bool exist = false;
                    foreach (ProfileInfomation info in ObscProfileInfo)
                    {
                        if (param.Data[0] == info.ProfileId)
                        {
                            keyParam.Context = info.Name;
                            keyParam.Name = info.Name;
                            exist = true;
                            break;
                        }
                    }
                    if (!exist) { keyParam.Context = keyParam.Name = GetLanguageString(0xD2); }
                }
                else if (12 == param.FunctionId ||
                    13 == param.FunctionId ||
                    14 == param.FunctionId ||
                    15 == param.FunctionId)
                {
                    if (param.Name != null && param.Name.Length > 0)
                    {
                        keyParam.Name = string.Format("{0}", param.Name);
                    }
                }
                else if (208 == param.FunctionId)
                {
                    keyParam.Context = string.Format("{0}", param.Context);
                    keyParam.Name = param.Name;
                }
                else if (209 == param.FunctionId)
                {
                    keyParam.Name = keyParam.Context = string.Format("{0}", param.Context);
                }
                else if (210 == param.FunctionId)
                {
                    keyParam.Context = string.Format("{0}", param.Context);
                    keyParam.Name = string.Format("{0}", param.Name);
                }
                //灯光按键单击时无法使用，不是锁定按键
                if (keyParam.FunctionId == 10
                    && keyParam.Data[0] == 64)
                {
                    // Same Fn-layer disable as in GetFunctionParam, applied only to base entries
                    // rebuilt in this pass.
                    ObscFnKeyButtons[i_key].IsEnabled = false;
                    if (keyParam.KeyId != 107)
                        ObscFnKeyButtons[i_key].IsCustom = true;
                }
                ObscKeyButtons[i_key] = keyParam;
                i_key++;
            }
        }

        //其他按键
        public virtual void SetKeyLabelParam(KeyTravelLabelParam keyLabelParam, int id, int keyId, HyKeyParam keyParam, int pageIndex)
        {
            // id serves both as the name lookup in KEY_ID_STRING_ARRAY and as the KeyUnit Id for
            // the outline. KeyTravelToLabelParam passes the unit's array position here.
            keyLabelParam.SetKeyLabelParam(id, GetKeyString(id), this, 0, 2, keyParam, pageIndex, GetKeyPosition(id));
        }

        public virtual void SetKeyLabelParam(List<KeyButtonParamBase> listButtons, KeyLabelParam keyLabelParam, int id, int keyId)
        {
            // The label takes the button at list position id, but takes its name and outline from
            // keyId.
            keyLabelParam.SetKeyLabelParam(id, listButtons[id], GetKeyString(keyId), this, 0, 3, GetKeyPosition(keyId));
        }

        public virtual List<LabelParamBase> KeyParamToKeyLabelParam(List<KeyButtonParamBase> listButtons)
        {
            // Builds one label per button in listButtons order, copying the function id and the
            // first five data bytes. SetUneditableKey runs on the source button before the label
            // is filled, so its IsEnabled change is already in place when SetKeyLabelParam reads
            // listButtons[i].
            List<LabelParamBase> keyLabelParams = new List<LabelParamBase>();
            int count = listButtons.Count;
            for (int i = 0; i < count; i++)
            {
                KeyLabelParam keyLabel = new KeyLabelParam();
                keyLabel.FunctionId = listButtons[i].FunctionId;
                keyLabel.Data = new byte[5];
                Buffer.BlockCopy(listButtons[i].Data, 0, keyLabel.Data, 0, 5);
                keyLabel.ToolTipUnstorability = GetLanguageString(0xA6);
                keyLabel.KeyId = listButtons[i].KeyId;
                int keyId = listButtons[i].KeyId;
                SetUneditableKey(keyId, listButtons[i]);

                SetKeyLabelParam(listButtons, keyLabel, i, keyId);
                // Unstorable is judged against CurrentProfile, whichever list the buttons came
                // from.
                keyLabel.Unstorable = IsUnstorability(listButtons[i].ToKeyButtonParam(), CurrentProfile);
                keyLabelParams.Add(keyLabel);
            }
            return keyLabelParams;
        }

        public virtual void SetUneditableKey(int keyId, KeyButtonParamBase keyButton)
        {
            // Only ever clears IsEnabled and never sets it back to true. The Fn key (id 107) and a
            // fixed set of function ids are always locked. Functions 30, 53, 54 and 55 are locked
            // only when the key's factory Fn-layer default has the same function; otherwise the
            // key is left unchanged. Every other function falls through to the usage checks in the
            // last branch.
            if (keyId == 107 || 
                keyButton.FunctionId == 39 || 
                keyButton.FunctionId == 40 || 
                keyButton.FunctionId == 41 || 
                keyButton.FunctionId == 42 || 
                keyButton.FunctionId == 51 || 
                keyButton.FunctionId == 52 ||
                keyButton.FunctionId == 49 || 
                keyButton.FunctionId == 43 || 
                keyButton.FunctionId == 50 || 
                keyButton.FunctionId == 48 ||
                keyButton.FunctionId == 47 ||
                keyButton.FunctionId == 44 ||
                keyButton.FunctionId == 45 ||
                keyButton.FunctionId == 46 ||
                keyButton.FunctionId == 213 ||
                keyButton.FunctionId == 56)
            {
                keyButton.IsEnabled = false;
                return;
            }
            // The key stays editable when its Fn-layer factory default is a different function,
            // for example a key now set to 30 whose default was a plain key code.
            if (keyButton.FunctionId == 30)
            {
                KeyButtonUnit unit = GetKeyDefaultFunction(keyButton.KeyId, 1);
                if (unit != null && unit.FunctionId == 30)
                {
                    keyButton.IsEnabled = false;
                    return;
                }
            }
            else if (keyButton.FunctionId == 53)
            {
                KeyButtonUnit unit = GetKeyDefaultFunction(keyButton.KeyId, 1);
                if (unit != null && unit.FunctionId == 53)
                {
                    keyButton.IsEnabled = false;
                    return;
                }
            }
            else if (keyButton.FunctionId == 55)
            {
                KeyButtonUnit unit = GetKeyDefaultFunction(keyButton.KeyId, 1);
                if (unit != null && unit.FunctionId == 55)
                {
                    keyButton.IsEnabled = false;
                    return;
                }
            }
            else if (keyButton.FunctionId == 54)
            {
                KeyButtonUnit unit = GetKeyDefaultFunction(keyButton.KeyId, 1);
                if (unit != null && unit.FunctionId == 54)
                {
                    keyButton.IsEnabled = false;
                    return;
                }
            }
            else
            {
                // KeyIdToKeyUsageId indexes KeyUnitArray directly with KeyId, so KeyId must be a
                // valid array position here.
                int usageId = KeyIdToKeyUsageId(keyButton.KeyId);
                if (usageId >= 0x3A && usageId <= 0x45) //F1~F12
                {
                    keyButton.IsEnabled = false;
                    return;
                }
                // These usages are locked only on keyboards that report IsSupportSwitchLayout.
                if ((usageId >= 30 && usageId <= 39) || usageId == 53 || usageId == 45 || usageId == 46 || usageId == 41)
                {
                    if (IsSupportSwitchLayout)
                    {
                        keyButton.IsEnabled = false;
                        return;
                    }
                }
                // The usage pairs 226/230, 227/231 and 228/232 are always locked. 226 and 227 are
                // the usages this class calls alt and win in GetFunctionParam.
                if (usageId == 226 ||
                    usageId == 230)
                {
                    keyButton.IsEnabled = false;
                    return;
                }
                if (usageId == 227 ||
                    usageId == 231)
                {
                    keyButton.IsEnabled = false;
                    return;
                }
                if (usageId == 228 ||
                    usageId == 232)
                {
                    keyButton.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Defaults to true. GetHardWare reads win-lock and Mac state from the device, and
        /// CopyHardWare copies it, only when this is true.
        /// </summary>
        public virtual bool IsSuportWinLock { get { return true; } }

        public bool IsWinLock
        {
            get { return _isWinLock; }
            set
            {
                // PropertyChanged is raised only on a real change, so reading the same state twice
                // notifies only once.
                if (value != _isWinLock)
                {
                    _isWinLock = value;
                    NotifyPropertyChanged("IsWinLock");
                }
            }
        }

        public bool IsMacMode
        {
            get { return _isMacMode; }
            set
            {
                if (value != _isMacMode)
                {
                    _isMacMode = value;
                    NotifyPropertyChanged("IsMacMode");
                }
            }
        }

        /// <summary>
        /// GetHardWare indexes LedRegionType, RegionNameLangId and LedEffects at the same positions
        /// as this list. An override must keep those tables at least this long.
        /// </summary>
        public virtual byte[] RegionIds { get { return _regionIds; } }
        public virtual byte[][] LedEffects { get; }

        public override bool GetHardWare()
        {
            bool ret = true;
            // Always returns true. The key count comes from the default profile's base buttons.
            // KeyButtonIdList holds one usage per button from KeyDataToUsageId: a plain key code
            // gives its usage, the Fn function gives 1 and anything else gives 0. These ids are
            // what every chunked layout read and write sends to the device.
            KeyButtonCount = (uint)ProfileDefalut.ButtonsParam.Count;
            KeyButtonIdList = new byte[KeyButtonCount];
            for (int i = 0; i < KeyButtonCount; i++)
            {
                KeyButtonIdList[i] = KeyDataToUsageId(
                    ProfileDefalut.ButtonsParam[i].FunctionId, ProfileDefalut.ButtonsParam[i].Data);
            }
            ///////灯光区域列表
            if (this is ILed)
            {
                // Only ILed keyboards rebuild RegionList. The list is cleared first, so repeated
                // calls do not append duplicates.
                int count = RegionIds.Length;
                RegionList.Clear();
                for (int i = 0; i < count; i++)
                {
                    TgLedRegion region = new TgLedRegion();
                    region.LedId = RegionIds[i];
                    region.LedType = LedRegionType[i];
                    region.ID = i;
                    region.NameId = RegionNameLangId[i];
                    region.EffectList = new List<byte>(LedEffects[i]);
                    RegionList.Add(region);
                }
            }
            if (IsSuportWinLock)//获取是否支持win锁
            {
                // Win lock and Mac mode are read together, on the same condition.
                bool locked = false;
                bool isMac = false;
                GetWinLockStatus(ref locked);
                GetWinMacStatus(ref isMac);

                IsWinLock = locked;
                IsMacMode = isMac;
            }
            if (IsSupportSwitchLayout)
            {
                bool mode = false;

                // IsLockFnMode changes only when the layout-mode read succeeds.
                if(HidDevice.GetLayoutMode(ref mode))
                {
                    IsLockFnMode = mode;
                }
                
            }
            // Travel keyboards also load sensitivity and travel mode.
            if (this is ITravel)
            {
                GetTravelInformation();
            }
            return ret;
        }

        public override bool CopyHardWare(DeviceBase device)
        {
            // Takes layout data from another keyboard object instead of asking the device. It
            // returns true only for an LED device whose source has at least one region. A keyboard
            // without LEDs still gets the key ids and win/Mac state copied, but the method returns
            // false.
            bool ret = false;
            HyKeyboard other = device as HyKeyboard;
            if (other != null)
            {

                KeyButtonCount = other.KeyButtonCount;
                if (KeyButtonCount > 0)
                {
                    KeyButtonIdList = new byte[KeyButtonCount];
                    // Copies exactly KeyButtonCount bytes, so the source's KeyButtonIdList must be
                    // at least that long.
                    Buffer.BlockCopy(other.KeyButtonIdList, 0, KeyButtonIdList, 0, (int)KeyButtonCount);
                    if (IsLedDevice)
                    {
                        ret = other.RegionList.Count > 0;
                        // RegionList is replaced only when the source has regions; otherwise the
                        // current list is kept.
                        if (ret) RegionList = new List<TgLedRegion>(other.RegionList);
                    }
                    if (IsSuportWinLock)
                    {
                        IsWinLock = other.IsWinLock;
                        IsMacMode = other.IsMacMode;
                    }
                    if (this is ITravel)
                    {
                        GetTravelInformation();
                    }
                }
            }
            return ret;
        }

        public override bool GetMemorryProfile(int selId, out ProfileBase profile)
        {
            // Ids below MAX_MEMORY_PROFILE map to profile id selId + 1 and are recorded. Any other
            // id reads device profile 1 without recording. For example, selId 0 reads device
            // profile 1 named "Profile 1", and selId 2 reads profile 3.
            bool needRecord = selId < MAX_MEMORY_PROFILE;
            byte profileId = (byte)(needRecord ? selId + 1 : 1);
            string name = string.Format("Profile {0}", profileId);
            profile = CreateProfile(selId, profileId, name, needRecord);

            ReadLayoutInfo(out HyKeyParams);

            if (HyTravelProfileParam.SingleTravelKeys.Count != 0 || HyTravelProfileParam.QuickTravelList.Count != 0)//把保存的profile文件传入固件中
            {                                                                                                       
                // A stored travel profile with single or quick keys is pushed to the device first.
                // The layout is then read again, so HyKeyParams reflects the modes just written.
                SaveTravelProfileToDevice();
                ReadLayoutInfo(out HyKeyParams);
            }
            // Fills both button lists from HyKeyParams. LED settings are read only after that
            // succeeds.
            bool ret = GetKeyFunctionParamList(profileId, HyKeyParams, KeyButtonIdList, ref profile.ButtonsParam, ref profile.FnButtonsParam);
            if (ret && IsSupportLed)
            {
                LedInterface.GetLedParam(this, profileId, ref profile.LedParams);
            }
            return ret;
        }

        public override bool SetAllConfigByProfile(ProfileBase profile)
        {
            // Writes a profile to the device key by key, then the LEDs and travel, then saves. For
            // each key it decodes what the device holds now and sends only the layers that differ
            // from the profile. Keys are matched to profile entries by position i, which requires
            // HyKeyParams and both lists to share the order of KeyButtonIdList.
            bool ret = false;
            if (profile != null)
            {
                ret = true;
                {
                    List<ProfileKeyButtonParam> paramList = profile.ButtonsParam;
                    List<ProfileKeyButtonParam> fnParamList = profile.FnButtonsParam;
                    for (int i = 0; i < KeyButtonCount; i++)
                    {
                        byte functionId = 0;
                        byte[] data = new byte[5];
                        HyKeyParam param = HyKeyParams[i];
                        // In Mac mode, the entries for usages 227 and 226 are swapped. Profile
                        // entry i for the 227 key is therefore compared with and written to the
                        // 226 key, and the other way round.
                        if (IsMacMode)
                        {
                            if (HyKeyParams[i].KeyId == 227)
                            {
                                int altIndex = GetKeyIndex(226);
                                param = HyKeyParams[altIndex];
                            }
                            else if (HyKeyParams[i].KeyId == 226)
                            {
                                int winIndex = GetKeyIndex(227);
                                param = HyKeyParams[winIndex];
                            }
                        }
                        //设置按键功能
                        KeyCodeToKeyData(param, 0, ref functionId, ref data);
                        // The device's current layer-0 data is compared with the profile entry,
                        // and an equal key is skipped.
                        if (functionId != paramList[i].FunctionId || !data.SequenceEqual(paramList[i].Data))
                        {
                            // Profile function 0x0C stores a macro index in Data[0]. It is bound
                            // with SetKeyFunctionToMacro, and the local param is marked MACRO.
                            if (paramList[i].FunctionId == 0x0C)
                            {
                                ret = SetKeyFunctionToMacro(param.KeyId, paramList[i].Data[0]);
                                param.FunctionId = HyKeyTravelFunctionIndex.MACRO;

                            }
                            else
                            {
                                // Every other function is encoded with KeyDataToKeyCode and
                                // assigned on layer 0 of sel_profile.
                                short code = KeyDataToKeyCode(paramList[i].FunctionId, paramList[i].Data);
                                ret = HidDevice.SetKeyAssign(sel_profile, param.KeyId, 0, code);
                            }
                        }
                        // The Fn layer is decoded from the same param, so the Mac swap above
                        // applies to it as well.
                        KeyCodeToKeyData(param, 1, ref functionId, ref data);
                        if (functionId != fnParamList[i].FunctionId || !data.SequenceEqual(fnParamList[i].Data))
                        {
                            // Fn-layer macros are skipped; only non-macro Fn functions are
                            // written, to layer 1.
                            if (fnParamList[i].FunctionId != 0x0C)
                            {
                                short code = KeyDataToKeyCode(fnParamList[i].FunctionId, fnParamList[i].Data);
                                ret = HidDevice.SetKeyAssign(sel_profile, param.KeyId, 1, code);
                            }
                        }

                    }
                }
                // LEDs are written only when ret is still true after the key loop.
                if (ret && IsSupportLed)
                {
                    //设置灯光
                    foreach (ProfileLedParam param in profile.LedParams)
                    {
                        // effectId comes from the copy. From here on, ControlByte is changed only
                        // on ledParamCopy, never on param.
                        ProfileLedParam ledParamCopy = Clone(param);
                        byte effectId = ledParamCopy.ActiveEffect;
                        // A bad colour list is replaced on the original param and on the clone
                        // ledParamCopy taken above, which the other effects send.
                        if (IsErrorColorList(param.HyLed.Colors))
                        {
                            param.HyLed.Colors = DefaultColorList.ToArray();
                            ledParamCopy.HyLed.Colors = param.HyLed.Colors;
                        }
                        // For effect 0x0C, if bit 0 of ControlByte is clear it is set and the
                        // effect is sent once. The static colour id is then read into param, and
                        // the effect is sent again. Brightness, sleep time, back colour and
                        // colours in these calls come from param; region, control byte and speed
                        // come from the copy.
                        if (effectId == 0x0C)
                        {
                            if ((ledParamCopy.HyLed.ControlByte & 0x01) == 0)
                            {
                                ledParamCopy.HyLed.ControlByte |= 0x01;//bit0默认启用静态色
                                ret = HidDevice.SetLedEffect(sel_profile, ledParamCopy.RegionId, effectId,
                                    ledParamCopy.HyLed.ControlByte, param.Brightness, ledParamCopy.Speed, param.HyLed.SleepTime,
                                    param.HyLed.BackColor, param.HyLed.Colors);
                            }
                            // 设置自定义色
                            ret = HidDevice.GetStaticColor(ref param.HyLed.ColorId);
                            ret = HidDevice.SetLedEffect(sel_profile, ledParamCopy.RegionId, effectId,
                                ledParamCopy.HyLed.ControlByte, param.Brightness, ledParamCopy.Speed, param.HyLed.SleepTime,
                                param.HyLed.BackColor, param.HyLed.Colors);
                        }
                        else if (effectId == 0xFE)
                        {
                            // Effect 0xFE goes through SetSideLedEffect for every region except
                            // region 1, which is left unchanged.
                            if (ledParamCopy.RegionId != 1)
                            {
                                ret = HidDevice.SetSideLedEffect(sel_profile, ledParamCopy.RegionId, effectId);
                            }
                        }
                        else
                        {
                            ret = HidDevice.SetLedEffect(sel_profile, ledParamCopy.RegionId, effectId,
                                ledParamCopy.HyLed.ControlByte, ledParamCopy.Brightness, ledParamCopy.Speed, ledParamCopy.HyLed.SleepTime,
                                ledParamCopy.HyLed.BackColor, ledParamCopy.HyLed.Colors);
                        }

                        // The result of the last device call in each branch decides whether the
                        // loop goes on to the next region.
                        if (!ret) break;
                    }
                }
                //磁轴设置
                if (HyTravelProfileParam != null)
                {
                    // Travel settings are pushed whenever a travel profile exists, regardless of
                    // ret, and their outcome does not change ret.
                    SaveTravelProfileToDevice();
                }

                // SaveProfiles runs only when ret is still true.
                if (ret) ret = SaveProfiles();
            }
            return ret;
        }

        /// <summary>
        /// 转化为通用型按键配置
        /// </summary>
        /// <param name="profileId"></param>
        /// <param name="keyParams"></param>
        /// <param name="idList"></param>
        /// <param name="_listKeyParam"></param>
        /// <param name="_lisFnKeyParam"></param>
        /// <returns></returns>
        public bool GetKeyFunctionParamList(byte profileId, List<HyKeyParam> keyParams, byte[] idList,
            ref List<ProfileKeyButtonParam> _listKeyParam, ref List<ProfileKeyButtonParam> _lisFnKeyParam)
        {
            // Rebuilds both lists from scratch, with one entry per id in idList, reading keyParams
            // at the same position. keyParams must have at least idList.Length entries. The method
            // always returns true.
            _listKeyParam.Clear();
            _lisFnKeyParam.Clear();
            bool ret = true;
            int g_usKeyCount = idList.Length;
            for (int i = 0; i < g_usKeyCount; i++)
            {
                // Profile entries carry the KeyUnit Id, or -1 for a usage with no KeyUnit.
                int keyId = KeyUsageIdToKeyId(idList[i]);
                byte functionId = 0;
                byte[] data = new byte[5];
                KeyCodeToKeyData(keyParams[i], 0, ref functionId, ref data);
                ProfileKeyButtonParam param = new ProfileKeyButtonParam(keyId, functionId, data);
                _listKeyParam.Add(param);
                // KeyCodeToKeyData assigns a new array through ref. Reusing data for the Fn layer
                // therefore cannot alter the bytes already handed to the layer-0 param.
                KeyCodeToKeyData(keyParams[i], 1, ref functionId, ref data);
                ProfileKeyButtonParam fnParam = new ProfileKeyButtonParam(keyId, functionId, data);
                _lisFnKeyParam.Add(fnParam);
            }

            return ret;
        }

        /// <summary>
        /// 由按键id转化为按键的keyusage值
        /// </summary>
        /// <param name="keyId"></param>
        /// <returns></returns>
        protected override byte KeyIdToKeyUsageId(int keyId)
        {
            // The key id is used as a direct index into KeyUnitArray, unlike GetKeyValue, which
            // searches by Id. The result matches only when each unit sits at the position equal to
            // its Id, and an id outside the array throws.
            return KeyUnitArray[keyId].Value;
        }

        /// <summary>
        /// 获取按键显示器中的ID(序列id 在keyparam数组中的第几位)
        /// 不同于通用按键方法返回keyid
        /// </summary>
        /// <param name="usageId"></param>
        /// <returns></returns>
        public int KeyUsageIdToKeyId(short usageId)
        {
            // Reverse of the usage lookup: the first unit whose Value equals usageId gives its Id,
            // and -1 is returned when there is none.
            int keyId = -1;
            foreach (KeyUnit unit in KeyUnitArray)
            {
                if (unit.Value == usageId)
                {
                    keyId = unit.Id;
                    break;
                }
            }
            return keyId;
        }
        //根据功能id和具体功能获取键值
        protected override short KeyDataToKeyCode(byte functionId, byte[] data)
        {
            // Encodes a profile function into the device's 16-bit key code. Any function or data
            // combination not handled below gives 0. KeyCodeToKeyData reverses most of the
            // branches.
            short code = 0;
            if (functionId == 1)//鼠标左击 右击 ,系统表示鼠标的功能：extended 按键=0x7 functionid=1
            {
                if (data[0] == 1)
                {
                    code = (short)HyDeviceBase.HID_MOUSE_BT_LEFT;
                }
                else if (data[0] == 2)
                {
                    code = (short)HyDeviceBase.HID_MOUSE_BT_RIGHT;
                }
                else if (data[0] == 3)
                {
                    code = (short)HyDeviceBase.HID_MOUSE_BT_MIDDLE;
                }
                else if (data[0] == 4)
                {
                    code = (short)HyDeviceBase.HID_MOUSE_BT_BACK;
                }
                else if (data[0] == 5)
                {
                    code = (short)HyDeviceBase.HID_MOUSE_BT_FORWARD;
                }
            }
            else if (functionId == 0x06)
            {
                // For function 6, a data[0] of 0 means a plain usage in data[1]. Otherwise data[0]
                // must be exactly one bit, which maps to 224–231 by its position. For example,
                // 0x04 gives 226, while a mask with two bits such as 0x05 gives 0.
                if (data[0] == 0)
                {
                    code = (short)(data[1] & 0xFF);
                }
                else
                {
                    if (data[0] == 0x01)
                        code = 224;
                    else if (data[0] == 0x02)
                        code = 225;
                    else if (data[0] == 0x04)
                        code = 226;
                    else if (data[0] == 0x08)
                        code = 227;
                    else if (data[0] == 0x10)
                        code = 228;
                    else if (data[0] == 0x20)
                        code = 229;
                    else if (data[0] == 0x40)
                        code = 230;
                    else if (data[0] == 0x80)
                        code = 231;
                    else code = 0;
                }
            }
            else if (functionId == 7)
            {
                // Function 7 puts data[0] in the high byte and ORs in 0x1100. For example, data
                // {0x02, 0x04} gives 0x1304. KeyCodeToKeyData has no function 7 branch, so unless
                // that code matches the mouse range or a named constant, it reads back as function
                // 8 with data[0] 0x13 & 0xEF = 0x03.
                code = (short)((data[1]) | (data[0] << 8) | 0x1100);
            }
            else if (functionId == 8)
            {
                // Function 8 sets bit 0x10 of the high byte. For example, data {0x02, 0x04} gives
                // 0x1204. KeyCodeToKeyData's 0x1000 branch clears that bit again and returns data
                // {0x02, 0x04}.
                code = (short)((data[1]) | ((data[0] | 0x10) << 8));
            }
            else if (functionId == 30)
            {
                code = (short)HID_FK_RGB;
            }
            else if (functionId == 4)
            {
                // Wheel direction: data[0] 0xFF selects one direction, and any other value selects
                // the other. Function 34 uses the same rule for its pair of codes.
                if (data[0] == 0xff)
                {
                    code = (short)HyDeviceBase.HID_MOUSE_BT_ZVL;
                }
                else
                {
                    code = (short)HyDeviceBase.HID_MOUSE_BT_ZVR;
                }
            }
            else if (functionId == 34)
            {
                if (data[0] == 0xff)
                {
                    code = (short)HyDeviceBase.HID_MOUSE_BT_ZHL;
                }
                else
                {
                    code = (short)HyDeviceBase.HID_MOUSE_BT_ZHR;
                }
            }
            else if (functionId == 42)
            {
                if (data[0] == 1)
                {
                    code = (short)HyDeviceBase.HID_FK_MODE_USB;
                }
                else
                {
                    code = (short)HyDeviceBase.HID_FK_MODE_PAIR_RF;
                }
            }
            else if (functionId == 41)
            {
                if (data[0] == 0)
                {
                    code = (short)HyDeviceBase.HID_FK_MODE_PAIR_BLE1;
                }
                else if (data[0] == 1)
                {
                    code = (short)HyDeviceBase.HID_FK_MODE_PAIR_BLE2;
                }
                else if (data[0] == 2)
                {
                    code = (short)HyDeviceBase.HID_FK_MODE_PAIR_BLE3;
                }
            }
            else if (functionId == 48)
            {
                // Function 48 reads data[1], not data[0]: 1 selects one speed code, and anything
                // else selects the other.
                if (data[1] == 1)
                {
                    code = (short)HyDeviceBase.HID_FK_RGB_SPEEDH;
                }
                else
                {
                    code = (short)HyDeviceBase.HID_FK_RGB_SPEEDL;
                }
            }
            else if (functionId == 54)
            {
                // Function 54 first splits on whether data[0] is 1. It then picks a code by
                // data[1] being 1 (only when data[0] is 1), then by data[2] being 1.
                // KeyCodeToKeyData writes data[0] 4 for the side codes, which lands in the outer
                // else branch here.
                if (data[0] == 1)
                {
                    if (data[1] == 1)
                    {
                        code = (short)HyDeviceBase.HID_FK_RGB_LIGHT_LOOP;
                    }
                    else if (data[2] == 1)
                    {
                        code = (short)HyDeviceBase.HID_FK_RGB_LIGHTH;
                    }
                    else
                    {
                        code = (short)HyDeviceBase.HID_FK_RGB_LIGHTL;
                    }
                }
                else if (data[2] == 1)
                {
                    code = (short)HyDeviceBase.HID_FK_RGB_SIDE_LIGHTH;
                }
                else
                {
                    code = (short)HyDeviceBase.HID_FK_RGB_SIDE_LIGHTL;
                }
            }
            else if (functionId == 55)
            {
                // Function 55 with data[0] other than 0 or 1 leaves the code at 0.
                if (data[0] == 1)
                {
                    if (data[1] == 255)
                    {
                        code = (short)HyDeviceBase.HID_FK_RGB_ALL_WRITE;
                    }
                    else
                    {
                        code = (short)HyDeviceBase.HID_FK_RGB_COLOR;
                    }
                }
                else if (data[0] == 0)
                {
                    code = (short)HyDeviceBase.HID_FK_RGB_SIDE_COLOR;
                }
            }
            else if (functionId == 10)
            {
                if (data[0] == 64)
                {
                    code = (short)HyDeviceBase.HID_FK_FN1;
                }
            }
            else if (functionId == 213)
            {
                if (data[0] == 1)
                {
                    if (data[2] == 0)
                    {
                        code = (short)HyDeviceBase.HID_FK_SWITCH_WIN;
                    }
                    else if (data[2] == 1)
                    {
                        code = (short)HyDeviceBase.HID_FK_SWITCH_MAC;
                    }
                    else if (data[2] == 2)
                    {
                        code = (short)HyDeviceBase.HID_FK_SWITCH_LAYOUT;
                    }
                }
            }
            else if (functionId == 214)
            {
                code = (short)HyDeviceBase.HID_FK_CHECK_RGB;
            }
            return code;
        }
        //将具体功能值转化为键值
        protected void KeyCodeToKeyData(HyKeyParam param, byte layer, ref byte functionId, ref byte[] data)
        {
            // Decodes one layer of a device key into a function id and five data bytes, always
            // replacing data with a new array. Layer 0 reads Key_Id_F0 and layer 1 reads
            // Key_Id_F1. Any other layer leaves the code at 0, which decodes as function 6 with
            // empty data.
            functionId = 0;
            data = new byte[5];
            // Work mode 6 is reported as function 0x0C for either layer, with the macro index
            // derived from MacroAddress in data[0].
            if (param.WorkMode == 6)
            {
                functionId = 0x0C;
                data[0] = MacroAdreesToIndex(param.MacroAddress);
                return;
            }
            short code=0;
            if (layer == 0)
            {
                // A layer-0 value of 1 stands for the Fn key and becomes HID_FK_FN1, so it decodes
                // below as function 10 with data 64.
                code = param.Key_Id_F0 == 1 ? (short)HyDeviceBase.HID_FK_FN1 : param.Key_Id_F0;
            }
            if (layer == 1)
            {
                // A layer-1 value of 1 falls back to the layer-0 code, so the Fn layer reports the
                // base function for such keys. For example, F0 0x04 with F1 1 decodes layer 1 as
                // function 6 with usage 0x04 in data[1].
                code = param.Key_Id_F1 == 1 ? param.Key_Id_F0 : param.Key_Id_F1;
            }
            // Codes whose top four bits equal HID_UT_ID_MOUSE are mouse actions. A mouse code not
            // matched below leaves function 0.
            if ((code & 0xF000) == HID_UT_ID_MOUSE)
            {
                if (code == (short)HyDeviceBase.HID_MOUSE_BT_LEFT)
                {
                    functionId = 1;
                    data[0] = 0x01;
                }
                else if (code == (short)HyDeviceBase.HID_MOUSE_BT_RIGHT)
                {
                    functionId = 1;
                    data[0] = 0x02;
                }
                else if (code == (short)HyDeviceBase.HID_MOUSE_BT_MIDDLE)
                {
                    functionId = 1;
                    data[0] = 0x03;
                }
                else if (code == (short)HyDeviceBase.HID_MOUSE_BT_FORWARD)
                {
                    functionId = 1;
                    data[0] = 0x05;
                }
                else if (code == (short)HyDeviceBase.HID_MOUSE_BT_BACK)
                {
                    functionId = 1;
                    data[0] = 0x04;
                }
                else if (code == (short)HyDeviceBase.HID_MOUSE_BT_ZVR)
                {
                    functionId = 4;
                    data[0] = 0x01;
                }
                else if (code == (short)HyDeviceBase.HID_MOUSE_BT_ZVL)
                {
                    functionId = 4;
                    data[0] = 0xFF;
                }
                else if (code == (short)HyDeviceBase.HID_MOUSE_BT_ZHR)
                {
                    functionId = 34;
                    data[0] = 0x01;
                }
                else if (code == (short)HyDeviceBase.HID_MOUSE_BT_ZHL)
                {
                    functionId = 34;
                    data[0] = 0xFF;
                }
            }
            else
            {
                // Named function-key codes are checked before the generic 0x1000 test below. A
                // named code that has bit 12 set therefore still decodes to its own function.
                if (code == (short)HyDeviceBase.HID_FK_SYS_FACTORY)
                {
                    functionId = 44;
                    data[1] = 0x03;
                }
                else if (code == (short)HyDeviceBase.HID_FK_SYS_WIN ||
                    code == (short)HyDeviceBase.HID_FK_LOCK_WIN)
                {
                    functionId = 47;
                }
                else if (code == (short)HyDeviceBase.HID_FK_WIN_C_ALT)
                {
                    functionId = 45;
                    data[1] = 0x03;
                }
                else if (code == (short)HyDeviceBase.HID_FK_RGB)
                {
                    functionId = 30;
                }
                else if (code == (short)HyDeviceBase.HID_FK_RGB_LIGHTH)
                {
                    functionId = 54;
                    data[0] = 1;
                    data[2] = 1;
                }
                else if (code == (short)HyDeviceBase.HID_FK_RGB_LIGHTL)
                {
                    functionId = 54;
                    data[0] = 1;
                    data[2] = 0;
                }
                else if (code == (short)HyDeviceBase.HID_FK_RGB_SPEEDH)//速度调节
                {
                    functionId = 48;
                    data[1] = 1;
                }
                else if (code == (short)HyDeviceBase.HID_FK_RGB_SPEEDL)
                {
                    functionId = 48;
                }
                else if (code == (short)HyDeviceBase.HID_FK_RGB_COLOR)
                {
                    functionId = 49;
                }
                else if (code == (short)HyDeviceBase.HID_FK_RGB_LIGHT_LOOP)//循环切换灯光
                {
                    functionId = 54;
                    data[0] = 1;
                    data[1] = 1;
                    data[2] = 1;
                }
                else if (code == (short)HyDeviceBase.HID_FK_RGB_SIDE)
                {
                    functionId = 53;
                    data[0] = 4;
                    data[1] = 1;
                }
                else if (code == (short)HyDeviceBase.HID_FK_RGB_SIDE_LIGHTH)
                {
                    functionId = 54;
                    data[0] = 4;//侧灯光
                    data[2] = 1;
                }
                else if (code == (short)HyDeviceBase.HID_FK_RGB_SIDE_LIGHTL)
                {
                    functionId = 54;
                    data[0] = 4;
                    data[2] = 0;
                }
                else if (code == (short)HyDeviceBase.HID_FK_RGB_SIDE_COLOR)
                {
                    functionId = 55;
                    data[0] = 1;
                    data[1] = 1;
                }
                else if (code == (short)HyDeviceBase.HID_FK_RGB_ALL_WRITE)
                {
                    functionId = 55;
                    data[0] = 1;
                    data[1] = 0xff;
                }
                else if ((code == (short)HyDeviceBase.HID_FK_FN0) || (code == (short)HyDeviceBase.HID_FK_FN1))
                {
                    functionId = 10;
                    data[0] = 64;
                }
                else if (code == (short)HyDeviceBase.HID_FK_MODE_USB)
                {
                    functionId = 42;
                    data[0] = 1;
                }
                else if (code == (short)HyDeviceBase.HID_FK_MODE_PAIR_RF)
                {
                    functionId = 42;
                    data[0] = 0;
                }
                else if (code == (short)HyDeviceBase.HID_FK_MODE_PAIR_BLE1)
                {
                    functionId = 41;
                    data[0] = 0;
                }
                else if (code == (short)HyDeviceBase.HID_FK_MODE_PAIR_BLE2)
                {
                    functionId = 41;
                    data[0] = 1;
                }
                else if (code == (short)HyDeviceBase.HID_FK_MODE_PAIR_BLE3)
                {
                    functionId = 41;
                    data[0] = 2;
                }
                else if (code == (short)HyDeviceBase.HID_FK_SWITCH_MAC)
                {
                    functionId = 213;
                    data[0] = 1;
                    data[2] = 1;
                }
                else if (code == (short)HyDeviceBase.HID_FK_SWITCH_WIN)
                {
                    functionId = 213;
                    data[0] = 1;
                    data[2] = 0;
                }
                else if (code == (short)HyDeviceBase.HID_FK_SWITCH_LAYOUT)
                {
                    functionId = 213;
                    data[0] = 1;
                    data[2] = 2;
                }
                else if (code == (short)HyDeviceBase.HID_FK_CHECK_RGB)
                {
                    functionId = 214;
                }
                else if ((code & 0x1000) == 0x1000)
                {
                    // Any remaining code with bit 12 set is function 8. The 0xEF mask clears bit 4
                    // of the high byte, which is the bit KeyDataToKeyCode sets for function 8.
                    functionId = 8;
                    data[0] = (byte)((code >> 8) & 0xEF);
                    data[1] = (byte)(code & 0xFF);
                }
                else
                {
                    // Everything else is a plain key. 0xE0–0xE7 become one-bit masks in data[0],
                    // the inverse of function 6 in KeyDataToKeyCode. Other codes keep their low
                    // byte in data[1].
                    functionId = 6;
                    if (code == 0xE0) data[0] = 0x01;
                    else if (code == 0xE1) data[0] = 0x02;
                    else if (code == 0xE2) data[0] = 0x04;
                    else if (code == 0xE3) data[0] = 0x08;
                    else if (code == 0xE4) data[0] = 0x10;
                    else if (code == 0xE5) data[0] = 0x20;
                    else if (code == 0xE6) data[0] = 0x40;
                    else if (code == 0xE7) data[0] = 0x80;
                    else data[1] = (byte)(code & 0xFF);
                }
            }
        }

        //根据每个功能id,进行单独设置
        //按键设置和profile设置调用
        public override bool SetKeyButtonFunction(KeyButtonParamBase Param, bool saveImmediately = false)
        {
            // Edits the current profile on the selected layer. The button at Param.ID is
            // rewritten, and the profile is backed up in memory and on disk. Only an on-board
            // profile is also written to the device. Param.ID indexes the profile list and
            // HyKeyParams alike. The method returns false only when there is no current profile or
            // a device write fails.
            bool ret = false;
            if (CurrentProfile != null)
            {
                List<ProfileKeyButtonParam> btns = sel_fn_layer == 0 ? CurrentProfile.ButtonsParam : CurrentProfile.FnButtonsParam;
                int index = Param.ID;
                //将修改后的功能信息转存
                btns[index].FunctionId = Param.FunctionId;
                btns[index].KeyId = Param.KeyId;
                btns[index].Context = string.Format("{0}", Param.Context);  // 键值
                btns[index].Name = string.Format("{0}", Param.Name); // 按键内名， 案件外名
                btns[index].CopyParam(Param.Data);

                //备份
                ObscProfileBackup[sel_profile_id] = Clone(CurrentProfile);
                //硬盘备份
                BackupHarddiskProfile(sel_profile_id, CurrentProfile);//obsckeybutton保存到相应的配置文件中
                ret = true;
                if (CurrentProfile.IsOnBoard)//与记录的配置文件相同
                {
                    // The device addresses keys by usage value, not by UI key id.
                    byte keyValue = KeyIdToKeyUsageId(Param.KeyId);
                    //宏按键的设置
                    if (Param.FunctionId >= 12 && Param.FunctionId <= 15)
                    {
                        // Functions 12–15 bind a macro by the index in Data[0].
                        ret = SetKeyFunctionToMacro(keyValue, Param.Data[0]);
                    }
                    else
                    {
                        // A key whose travel function is None or MACRO is first sent
                        // SetKeyFunction with bytes {8, 0} and marked None before its code is
                        // assigned. Keys with any other travel function skip this step and go
                        // straight to the assignment. If that write fails, the assignment is not
                        // attempted.
                        if (HyKeyParams[Param.ID].FunctionId == HyKeyTravelFunctionIndex.None || HyKeyParams[Param.ID].FunctionId == HyKeyTravelFunctionIndex.MACRO)
                        {
                            byte[] buffer = new byte[2];
                            buffer[0] = 8;
                            buffer[1] = 0;
                            ret = HidDevice.SetKeyFunction(keyValue, buffer);
                            HyKeyParams[Param.ID].FunctionId = HyKeyTravelFunctionIndex.None;
                        }
                        if (ret)
                        {
                            // The code is assigned on sel_fn_layer of sel_profile, the same layer
                            // whose list was edited above.
                            short code = KeyDataToKeyCode(Param.FunctionId, Param.Data);//获取按键设置的键值
                            ret = HidDevice.SetKeyAssign(sel_profile, keyValue, sel_fn_layer, code);
                        }

                    }
                    // & on two bools evaluates both sides but gives the same result as &&.
                    // Profiles are saved only when the writes succeeded and saving was requested.
                    if (ret & saveImmediately)
                    {
                        ret = SaveProfiles();
                    }
                }
            }
            return ret;
        }

        public override bool SetKeyButtonFunction(KeyButtonParamBase Param, ProfileBase profile, byte layer, bool saveImmediately = false)
        {

            // Same as the other overload, but for an explicit profile and layer. The backup goes
            // under profile.ID, and the assignment uses profile.ProfileId instead of the current
            // selection.
            List<ProfileKeyButtonParam> btns = (layer == 0) ? profile.ButtonsParam : profile.FnButtonsParam;
            int index = Param.ID;
            //将修改后的功能信息转存
            btns[index].FunctionId = Param.FunctionId;
            btns[index].KeyId = Param.KeyId;
            btns[index].Context = string.Format("{0}", Param.Context);  // 键值
            btns[index].Name = string.Format("{0}", Param.Name); // 按键内名， 案件外名
            btns[index].CopyParam(Param.Data);

            //备份
            ObscProfileBackup[profile.ID] = Clone(profile);
            //硬盘备份
            BackupHarddiskProfile(profile.ID, profile);//obsckeybutton保存到相应的配置文件中
            bool ret = true;
            if (profile.IsOnBoard)//与记录的配置文件相同
            {
                byte keyValue = KeyIdToKeyUsageId(Param.KeyId);
                //宏按键的设置
                if (Param.FunctionId >= 12 && Param.FunctionId <= 15)
                {
                    ret = SetKeyFunctionToMacro(keyValue, Param.Data[0]);
                }
                else
                {
                    if (HyKeyParams[Param.ID].FunctionId == HyKeyTravelFunctionIndex.None || HyKeyParams[Param.ID].FunctionId == HyKeyTravelFunctionIndex.MACRO)
                    {
                        byte[] buffer = new byte[2];
                        buffer[0] = 8;
                        buffer[1] = 0;
                        ret = HidDevice.SetKeyFunction(keyValue, buffer);
                        HyKeyParams[Param.ID].FunctionId = HyKeyTravelFunctionIndex.None;
                    }
                    if (ret)
                    {
                        short code = KeyDataToKeyCode(Param.FunctionId, Param.Data);//获取按键设置的键值
                        // The layer argument, not sel_fn_layer, picks the device layer for the
                        // assignment.
                        ret = HidDevice.SetKeyAssign(profile.ProfileId, keyValue, layer, code);
                    }

                }
                if (ret & saveImmediately)
                {
                    ret = SaveProfiles();
                }
            }
            return ret;
        }

        public bool SaveKeyButtonFunction(KeyButtonParamBase Param, ProfileBase profile, byte layer)
        {
            // Stores and backs up the change without touching the device, and always returns true.
            List<ProfileKeyButtonParam> btns = (layer == 0) ? profile.ButtonsParam : profile.FnButtonsParam;
            int index = Param.ID;
            //将修改后的功能信息转存
            btns[index].FunctionId = Param.FunctionId;
            btns[index].KeyId = Param.KeyId;
            btns[index].Context = string.Format("{0}", Param.Context);  // 键值
            btns[index].Name = string.Format("{0}", Param.Name); // 按键内名， 案件外名
            btns[index].CopyParam(Param.Data);

            //备份
            ObscProfileBackup[profile.ID] = Clone(profile);
            //硬盘备份
            BackupHarddiskProfile(profile.ID, profile);//obsckeybutton保存到相应的配置文件中
            return true;
        }

        public virtual bool GetWinMacStatus(ref bool isMac)
        {
            bool ret = false;
            byte mode = 0;
            // Only mode 1 counts as Mac.
            ret = HidDevice.GetWinMacStatus(ref mode);
            isMac = (mode == 1);
            return ret;
        }

        public virtual void SetWinMacStatus(bool isLock, bool isMac, ref ProfileBase profile)
        {
            // Re-reads win lock and Mac mode from the device, then reads the whole layout again.
            // Both button lists of the given profile are then rebuilt from the fresh HyKeyParams.
            bool mode = false;
            bool winLock = false;
            GetWinLockStatus(ref winLock);
            GetWinMacStatus(ref mode);
            IsWinLock = winLock;
            IsMacMode = mode;
            ReadLayoutInfo(out HyKeyParams);
            GetKeyFunctionParamList(profile.ProfileId, HyKeyParams, KeyButtonIdList, ref profile.ButtonsParam, ref profile.FnButtonsParam);
        }

        public virtual bool GetWinLockStatus(ref bool isLock)
        {
            bool ret = false;
            byte state = 0;
            // Only state 1 counts as locked.
            ret = HidDevice.GetWinLockStatus(ref state);
            isLock = (state == 1);
            return ret;
        }
        public override HidKeyParameter GetHidKeyParam(byte[] values)
        {
            // A first byte of 0x4D returns key -1 without touching PreHidButtonFlag. The next
            // report is therefore compared with the state before this one.
            if (0x4D == values[0])
            {
                return new HidKeyParameter(-1, false, 0); // 睡眠模式的键值不上传
                                                          // 用于快捷切换模式用
            }
            int value = 0;
            bool isPressed = false;
            int packed = 0;
            // Packs the report bytes little-endian into one int, byte i going to bits i*8. For
            // example, {0x40, 0x04} gives packed = 0x0440. Each report is compared with the previous
            // packed value to find which single key changed.
            for (int i = 0; i < values.Length; i++)
            {
                packed |= (values[i]<<(i*8));
            }
            // A first byte of 0x40 is treated as a held key, with any other key bytes following
            // it.
            if (0x40 == values[0])
            {
                if (values[1] == 0)
                {
                    // With only 0x40 down, coming from an empty state means 0x40 was just pressed.
                    // Coming from any other state means another key was released. That key is
                    // found by removing 0x40 and shifting down: a previous 0x0440 gives 0x0400,
                    // then 0x04, reported as released.
                    if (PreHidButtonFlag == 0)
                    {
                        isPressed = true;
                        value = 0x40;
                    }
                    else
                    {
                        isPressed = false;
                        value = PreHidButtonFlag ^ 0x40;
                        while ((value & 0xFF00) != 0) value >>= 8;
                    }
                }
                else
                {
                    // If 0x40 was not alone before, value stays 0 and the report names no key.
                    if (PreHidButtonFlag == 0x40)
                    {
                        isPressed = true;
                        // The XOR keeps only the new key's byte, and the loop shifts it down to
                        // the low byte. For example, packed 0x0440 with previous 0x40 gives 0x0400,
                        // then 0x04.
                        value = packed ^ PreHidButtonFlag;
                        while ((value & 0xFF) == 0) value >>= 8;
                    }
                }
                
            }
            else if (0 != values[0])
            {
                // A single key arriving from an empty state is reported as its press. A report
                // that adds a key while another non-0x40 key is held matches no shift below and
                // leaves value 0.
                if (PreHidButtonFlag == 0)
                {
                    isPressed = true;
                    value = values[0];
                }
                else
                {
                    // Two keys were down and one remains. The loop finds the shift at which the
                    // remaining state lines up with the previous state. The XOR then yields the
                    // released key, and isPressed stays false. For example, previous 0x0504 and packed
                    // 0x05 match at i = 1, and (0x05 << 8) ^ 0x0504 = 0x04.
                    for (int i = 0; i < 4; i++)
                    {
                        if (packed == (PreHidButtonFlag >> (i * 8)))
                        {
                            value = (packed<< (i*8))^PreHidButtonFlag;
                            break;
                        }
                    }
                }
            }
            else 
            {
                // An all-zero report releases whatever was down: 0x40 directly, otherwise the
                // previous state shifted until bits 8–15 are clear. For example, 0x0504 becomes
                // 0x05. isPressed stays false.
                if (PreHidButtonFlag == 0x40)
                {
                    isPressed = false;
                    value = 0x40;
                }
                else
                {
                    value = PreHidButtonFlag;
                    while ((value & 0xFF00) != 0) value >>= 8;
                }
            }
            // The packed state is stored for every report except 0x4D.
            PreHidButtonFlag = packed;
            return new HidKeyParameter(HidValueToKeyId(value), isPressed, value);
        }

        public override bool CheckHidData(byte[] values)
        {
            // The answer depends only on the previous report being 0x40 alone and on
            // IsFnButtonPressed.
            return PreHidButtonFlag == 0x40 && IsFnButtonPressed;
        }

        //将传入的自定义格式的按键位置格式(上面是第几个按键，下面是所在位置的具体坐标)，转化为字符串列表的格式
        public static List<string[,]> GetPathData(List<SavePathParam> savePathParams, int matrix_x, int matrix_y)
        {
            // Lays the path strings row by row into one grid of matrix_y rows and matrix_x
            // columns, and returns it as the only list entry. For example, matrix_x 3 with 7 items
            // puts items 0–2 in row 0, items 3–5 in row 1 and item 6 in row 2, column 0. matrix_x
            // must be above zero and matrix_y at least the number of rows needed, or the indexing
            // throws.
            List<string[,]> strPath = new List<string[,]>();
            string[,] values = new string[matrix_y, matrix_x];
            int y = 0;
            for (int i = 0; i < savePathParams.Count; i++)
            {
                // The row advances whenever a new multiple of matrix_x starts, except at item 0.
                if (i % matrix_x == 0 && i != 0)
                {
                    y++;
                }
                values[y, i % matrix_x] = savePathParams[i].PathData;
            }
            strPath.Add(values);
            return strPath;
        }
        //从keyparam数组转化为keylabel数组，主要解析成键盘显示上的按键内容，如果为单键程、dks之类的，需要额外加载文本框
        public virtual List<KeyTravelLabelParam> KeyTravelToLabelParam(int pageIndex)
        {
            // Only units with a non-zero Id and exactly two position points become labels. A
            // label's KeyId is the unit's usage value, and that value is how HyKeyParams are
            // matched. A label with no matching HyKeyParam is still added, without
            // SetKeyLabelParam being called.
            List<KeyTravelLabelParam> keyLabelParams = new List<KeyTravelLabelParam>();
            int count = KeyUnitArray.Length;
            for (int i = 0; i < count; i++)
            {
                KeyTravelLabelParam keyLabel = new KeyTravelLabelParam();
                if (KeyUnitArray[i].Id != 0 && KeyUnitArray[i].PositionPoints.Count == 2)
                {
                    keyLabel.KeyId =  KeyUnitArray[i].Value;

                    foreach (HyKeyParam param in HyKeyParams)
                    {
                        if (param.KeyId == keyLabel.KeyId)
                        {
                            SetKeyLabelParam(keyLabel, i, keyLabel.KeyId, param, pageIndex);
                            break;
                        }
                    }
                    keyLabelParams.Add(keyLabel);
                }
            }

            return keyLabelParams;
        }
        /// <summary>
        /// 必须将第一个参数传入为第一个位模式的第一个按键id等
        /// 将第二三个参数传入具体值，第一个参数传入键值对应的byte数组
        /// 获取当前密度对应的key parameter数组
        /// </summary>
        /// <param name="keyInputIds"></param>
        /// <param name="hyKeyParams"></param>
        public void GetKeyParamFromLayout(byte[] keyInputIds,ref List<HyKeyParam> hyKeyParams)
        {
            HyKeyParam hyKeyParam;
            // Five layout tables are read for the same id chunk and indexed in parallel with
            // keyInputIds: both layer codes, the mode word, the macro address and the macro
            // length. Zero ids, which pad the last chunk in ReadLayoutInfo, produce no entry.
            // KeySensitivities must already be loaded, since the normal and quick modes copy from
            // it.
            short[] keyIds0 = GetKeyParam((byte)UsbHidDevice.HyUsbHidDevice.LayoutIndex.LAYOUT_FN0, keyInputIds);
            short[] keyIds1 = GetKeyParam((byte)UsbHidDevice.HyUsbHidDevice.LayoutIndex.LAYOUT_FN1, keyInputIds);
            short[] keyModes = GetKeyParam((byte)UsbHidDevice.HyUsbHidDevice.LayoutIndex.LAYOUT_MODE, keyInputIds);
            short[] keyMacros = GetKeyParam((byte)UsbHidDevice.HyUsbHidDevice.LayoutIndex.LAYOUT_MACROA, keyInputIds);
            short[] keyMacrosLen = GetKeyParam((byte)UsbHidDevice.HyUsbHidDevice.LayoutIndex.LAYOUT_MACROL, keyInputIds);
            for (int i = 0; i < keyInputIds.Length; i++)
            {
                if (keyInputIds[i] != 0)
                {
                    hyKeyParam = new HyKeyParam();
                    hyKeyParam.KeyId = keyInputIds[i];
                    // The low byte of the mode word is the work mode. For single-travel keys, the
                    // high byte is the travel; for example, a mode word of 0x28 in the high byte
                    // gives SingleTriggerTravel 40.
                    hyKeyParam.WorkMode = (byte)(keyModes[i] & 0xFF);
                    hyKeyParam.Key_Id_F0 = keyIds0[i];
                    hyKeyParam.Key_Id_F1 = keyIds1[i];
                    DebugString(string.Format("KeyId ={1}, Mode={0}", hyKeyParam.WorkMode, hyKeyParam.KeyId));
                    switch ((KEY_WORK_MODE)hyKeyParam.WorkMode)
                    {
                        case KEY_WORK_MODE.KB_MODE_NORMAL:
                            hyKeyParam.Global_Travel = KeySensitivities.Dbi;
                            hyKeyParam.FunctionId = HyKeyTravelFunctionIndex.None;
                            break;
                        case KEY_WORK_MODE.KB_MODE_NORMAL_SINGLE:
                            hyKeyParam.SingleTriggerTravel = (byte)((keyModes[i] >> 8) & 0xFF);
                            hyKeyParam.FunctionId = HyKeyTravelFunctionIndex.None;
                            break;
                        case KEY_WORK_MODE.KB_MODE_NORMAL_DT:
                            // Quick-trigger keys take the keyboard-wide press and release values.
                            // FunctionId is left as the new HyKeyParam has it.
                            hyKeyParam.QuickTriggerPressTravel = KeySensitivities.Dt_dB;
                            hyKeyParam.QuickTriggerReleaseTravel = KeySensitivities.Dt_RdB;
                            break;
                        case KEY_WORK_MODE.KB_MODE_MT:
                            hyKeyParam.FunctionId = HyKeyTravelFunctionIndex.MT;
                            break;
                        case KEY_WORK_MODE.KB_MODE_TGL:
                            hyKeyParam.FunctionId = HyKeyTravelFunctionIndex.TGL;
                            break;
                        case KEY_WORK_MODE.KB_MODE_TDKS:
                            hyKeyParam.FunctionId = HyKeyTravelFunctionIndex.DKS;
                            break;
                        case KEY_WORK_MODE.KB_MODE_DDKS:
                            hyKeyParam.FunctionId = HyKeyTravelFunctionIndex.DKS;
                            break;
                        case KEY_WORK_MODE.KB_MODE_MACRO:
                            // Macro keys keep the raw address and length, and their index and name
                            // are derived from the address.
                            hyKeyParam.MacroAddress = keyMacros[i];
                            hyKeyParam.MacroLen = keyMacrosLen[i];
                            hyKeyParam.MacroId = MacroAdreesToIndex(hyKeyParam.MacroAddress);
                            hyKeyParam.MacroName = MacroAdreesToName(hyKeyParam.MacroAddress);
                            hyKeyParam.FunctionId = HyKeyTravelFunctionIndex.MACRO;
                            break;
                        default:
                            hyKeyParam.FunctionId = HyKeyTravelFunctionIndex.None;
                            break;

                    }

                    hyKeyParams.Add(hyKeyParam);
                }
            }
        }
        public override void UpdateHyKeyMacroParam()
        {
            // Refreshes macros and repairs keys bound to them. tempMarcos keeps the list from
            // before SaveMacros, and equal counts with equal data per entry mean nothing changed.
            // On a change, each macro key is re-identified by its address in the old list. If the
            // macro with that index now has another address or length, the key is updated locally
            // and on the device. If only names changed, names are updated by address.
            List<HyDeviceBase.HyFwMarco> tempMarcos = Clone(_finalMacros);
            SaveMacros();
            bool compare = tempMarcos.Count == _finalMacros.Count;
            bool renameFlg = false;
            if (compare)
            {
                for (int i = 0; i < tempMarcos.Count; i++)
                {
                    compare = _finalMacros[i].ComparerData(tempMarcos[i]);
                    if (!compare) break;
                    // A name difference is recorded, but the loop continues, so later entries
                    // still have their data compared.
                    if (_finalMacros[i].Name.CompareTo(tempMarcos[i].Name) != 0)
                    {
                        renameFlg = true;
                    }
                }
            }
            if (!compare) // 宏有变化,更新默认配置的宏IDX
            {

                // i holds the count and j walks the positions, so HyKeyParams is visited once.
                for (int i = HyKeyParams.Count, j = 0; j < i; j++)
                {
                    if (HyKeyParams[j].FunctionId == HyKeyTravelFunctionIndex.MACRO)
                    {
                        // The old list is searched because MacroAddress still points into the old
                        // layout.
                        HyKeyParams[j].MacroId = MacroAdreesToIndex(HyKeyParams[j].MacroAddress, tempMarcos);
                        //自动更新宏原来Idx的宏
                        foreach (HyDeviceBase.HyFwMarco marco in _finalMacros)
                        {
                            if (marco.MacroId == HyKeyParams[j].MacroId)
                            {
                                if (marco.MacroLen != HyKeyParams[j].MacroLen ||
                                    marco.StartAddress != HyKeyParams[j].MacroAddress)
                                {
                                    HyKeyParams[j].MacroLen = marco.MacroLen;
                                    HyKeyParams[j].MacroAddress = (short)marco.StartAddress;
                                    // Mode, address and length of the one key go out in a single
                                    // SetSingleKey call, with the key id repeated once per layout
                                    // table.
                                    byte[] keyids = { HyKeyParams[j].KeyId,HyKeyParams[j].KeyId,HyKeyParams[j].KeyId };
                                    byte[] layoutIndex = { (byte)UsbHidDevice.HyUsbHidDevice.LayoutIndex.LAYOUT_MODE,
                                                       (byte)UsbHidDevice.HyUsbHidDevice.LayoutIndex.LAYOUT_MACROA,
                                                       (byte)UsbHidDevice.HyUsbHidDevice.LayoutIndex.LAYOUT_MACROL};
                                    short[] values = { (short)KEY_WORK_MODE.KB_MODE_MACRO, (short)marco.StartAddress, marco.MacroLen };
                                    HidDevice.SetSingleKey(keyids, layoutIndex, values);
                                }


                                break;
                            }
                        }
                    }
                }
            }
            else if (renameFlg) // 宏名改变 更新宏名
            {

                for (int i = HyKeyParams.Count, j = 0; j < i; j++)
                {
                    if (HyKeyParams[j].FunctionId == HyKeyTravelFunctionIndex.MACRO)
                    {

                        foreach (HyDeviceBase.HyFwMarco marco in _finalMacros)
                        {
                            if (marco.StartAddress == HyKeyParams[j].MacroAddress)
                            {

                                HyKeyParams[j].MacroName = marco.Name;
                                break;
                            }

                        }
                    }
                }
            }
        }
        /// <summary>
        /// 数据是按照键ipd排序的，拿到数据后，修改对应xml格式为78的ipd input值。
        /// </summary>
        /// <param name="modeIndex"></param>
        public void GetKeyParamByLayoutId(UsbHidDevice.HyUsbHidDevice.LayoutIndex modeIndex)
        {
            // Reads one layout table for all keys and merges it into the existing HyKeyParams by
            // position. HyKeyParams must already hold one entry per KeyButtonIdList id, in the
            // same order. For example, 87 keys give 6 full requests of 14 and a last request of 3,
            // written to positions 84–86.
            _hyTravelProfile = new HyTravelProfile();
            int times = (int)KeyButtonCount / MAX_WRITE_LEN;
            int remain = (int)KeyButtonCount % MAX_WRITE_LEN;
            byte[] keyInputIds;
            for (int i = 0; i < times; i++)
            {
                keyInputIds = new byte[MAX_WRITE_LEN];
                for (int j = 0; j < MAX_WRITE_LEN; j++)
                {
                    keyInputIds[j] = KeyButtonIdList[i * MAX_WRITE_LEN + j];
                }
                short[] getDatas = GetKeyParam((byte)modeIndex, keyInputIds);
                GetayoutInfo(modeIndex, keyInputIds, getDatas, i);

            }
            if (remain > 0)
            {
                keyInputIds = new byte[remain];
                for (int i = 0; i < remain; i++)
                {
                    keyInputIds[i] = KeyButtonIdList[times * MAX_WRITE_LEN + i];
                }
                short[] getDatas = GetKeyParam((byte)modeIndex, keyInputIds);
                GetayoutInfo(modeIndex, keyInputIds, getDatas, times);
            }
            // Only the Normal profile type takes the single and quick keys just read from the
            // device and saves them.
            if (HyTravelProfileParam.GmType == ProfileType.Normal)
            {
                HyTravelProfileParam.SingleTravelKeys = _hyTravelProfile.SingleTravelKeys;
                HyTravelProfileParam.SingleTravels = _hyTravelProfile.SingleTravels;
                HyTravelProfileParam.QuickTravelList = _hyTravelProfile.QuickTravelList;
                HyTravelProfileParam.QuickTPressedTravel = _hyTravelProfile.QuickTPressedTravel;
                HyTravelProfileParam.QuickTReleaseTravel = _hyTravelProfile.QuickTReleaseTravel;
                SaveTravelProfile();
            }
        }
        /// <summary>
        /// 按键布局信息
        /// </summary>
        /// <param name="id"></param>
        /// <param name="keyInputIds"></param>
        /// <param name="getDatas"></param>
        /// <param name="loopIndex"></param>
        public void GetayoutInfo(UsbHidDevice.HyUsbHidDevice.LayoutIndex id, byte[] keyInputIds, short[] getDatas, int loopIndex)
        {
            // Only the two layer tables and the mode table are handled; any other layout index
            // changes nothing. The position in HyKeyParams is loopIndex × MAX_WRITE_LEN + i.
            switch (id)
            {
                case UsbHidDevice.HyUsbHidDevice.LayoutIndex.LAYOUT_FN0:
                    for (int i = 0; i < keyInputIds.Length; i++)
                    {
                        // The 0xFFFF mask leaves the short unchanged, so the value is stored as
                        // read.
                        HyKeyParams[loopIndex * MAX_WRITE_LEN + i].Key_Id_F0 = (short)(getDatas[i] & 0xFFFF);
                    }
                    break;
                case UsbHidDevice.HyUsbHidDevice.LayoutIndex.LAYOUT_FN1:
                    for (int i = 0; i < keyInputIds.Length; i++)
                    {
                        HyKeyParams[loopIndex * MAX_WRITE_LEN + i].Key_Id_F1 = (short)(getDatas[i] & 0xFFFF);
                    }
                    break;
                case UsbHidDevice.HyUsbHidDevice.LayoutIndex.LAYOUT_MODE:
                    for (int i = 0; i < keyInputIds.Length; i++)
                    {
                        //把所有按键设置成赋值的模式，从flash中获取的值
                        HyKeyParams[loopIndex * MAX_WRITE_LEN + i].WorkMode = (byte)(getDatas[i] & 0xFF);
                        HyKeyParam param = HyKeyParams[loopIndex * MAX_WRITE_LEN + i];
                        switch ((KEY_WORK_MODE)param.WorkMode)
                        {
                            case KEY_WORK_MODE.KB_MODE_NORMAL:
                                param.Global_Travel = KeySensitivities.Dbi;
                                break;
                            case KEY_WORK_MODE.KB_MODE_NORMAL_SINGLE:
                                // For the Normal type, single-travel keys are collected into the
                                // scratch profile, with the travel taken from the high byte.
                                param.SingleTriggerTravel = (byte)((getDatas[i] >> 8) & 0xFF);
                                if (HyTravelProfileParam.GmType == ProfileType.Normal)
                                {
                                    _hyTravelProfile.SingleTravelKeys.Add(param.KeyId);
                                    _hyTravelProfile.SingleTravels.Add(param.SingleTriggerTravel);
                                }
                                DebugString(string.Format("single KeyId ={0}", param.KeyId));
                                break;
                            case KEY_WORK_MODE.KB_MODE_NORMAL_DT:

                                // The quick values are set on the scratch profile for every type,
                                // but the key itself is collected only for Normal.
                                param.QuickTriggerPressTravel = _hyTravelProfile.QuickTPressedTravel =KeySensitivities.Dt_dB;
                                param.QuickTriggerReleaseTravel = _hyTravelProfile.QuickTReleaseTravel = KeySensitivities.Dt_RdB;
                                DebugString(string.Format("quick KeyId ={0}", param.KeyId));
                                if (HyTravelProfileParam.GmType == ProfileType.Normal)
                                {
                                    _hyTravelProfile.QuickTravelList.Add(param.KeyId);
                                }
                                break;
                        }
                    }
                    break;
            }
        }

        public void GetTravelInformation()
        {
            // Sensitivity is read before the travel mode, and both come from the device.
            GetDeviceSensitivity();
            GetTravelMode();
        }
        /// <summary>
        /// key模式下将功能值，按键程序下的数值转为usage值
        /// </summary>
        /// <param name="functionId"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        private byte KeyDataToUsageId(byte functionId, byte[] data)
        {
            // Gives the usage value used for KeyButtonIdList. Function 6 follows the same mapping
            // as KeyDataToKeyCode: the usage in data[1], or a one-bit modifier mask mapped to
            // 224–231. The Fn function (10 with data 64) gives 1, and anything else gives 0. An id
            // of 0 is later dropped by GetKeyParamFromLayout.
            byte usageId = 0;
            if (functionId == 6)
            {
                if (data[0] == 0) usageId = data[1];
                else if (data[0] == 1) usageId = 224;
                else if (data[0] == 2) usageId = 225;
                else if (data[0] == 4) usageId = 226;
                else if (data[0] == 8) usageId = 227;
                else if (data[0] == 16) usageId = 228;
                else if (data[0] == 32) usageId = 229;
                else if (data[0] == 64) usageId = 230;
                else if (data[0] == 128) usageId = 231;
            }
            else if (functionId == 10 && data[0] == 64)
            {
                usageId = 1;
            }
            return usageId;
        }

        public override void ReadLayoutInfo(out List<HyKeyParam> hyKeyParams)
        {
            // Builds a new list from the device, one chunk of MAX_WRITE_LEN ids at a time.
            hyKeyParams = new List<HyKeyParam>();
            // Rounds up; for example, 87 ids give 87 / 14 = 6 with remainder 3, so 7 chunks.
            int times = (KeyButtonIdList.Length % MAX_WRITE_LEN == 0) ? KeyButtonIdList.Length / MAX_WRITE_LEN : KeyButtonIdList.Length / MAX_WRITE_LEN + 1;
            for (int i = 0; i < times; i++)
            {
                byte[] keyInputIds = new byte[MAX_WRITE_LEN];

                for (int j = 0; j < MAX_WRITE_LEN; j++)
                {
                    keyInputIds[j] = KeyButtonIdList[i * MAX_WRITE_LEN + j];
                    // Copying stops after the last id. In the example, the seventh chunk holds ids
                    // 84–86 and eleven zero slots, which are sent but produce no HyKeyParam.
                    if (i * MAX_WRITE_LEN + j == KeyButtonIdList.Length - 1) break;
                }
                GetKeyParamFromLayout(keyInputIds,ref hyKeyParams);
            }
        }

        //保存单键程磁轴
        public void SaveSingleKeyTriggerParam(List<byte> checkIds, List<byte> travels)
        {
            // Writes single-travel mode for each key in checkIds, MAX_WRITE_LEN keys per call.
            // travels must have an entry for each key at the same position. SetSingleKey takes key
            // ids, layout table ids and values in that order, as in UpdateHyKeyMacroParam, so
            // keyInputIds here holds the table id and checkId holds the keys.
            int times = checkIds.Count / MAX_WRITE_LEN;
            int remain = checkIds.Count % MAX_WRITE_LEN;
            for (int i = 0; i < times; i++)
            {
                byte[] keyInputIds = new byte[MAX_WRITE_LEN];
                byte[] mode = new byte[MAX_WRITE_LEN];
                short[] values = new short[MAX_WRITE_LEN];
                byte[] checkId = new byte[MAX_WRITE_LEN];
                for (int j = 0; j < MAX_WRITE_LEN; j++)
                {
                    keyInputIds[j] = (byte)UsbHidDevice.HyUsbHidDevice.LayoutIndex.LAYOUT_MODE;
                    mode[j] = (byte)KEY_WORK_MODE.KB_MODE_NORMAL_SINGLE;
                    // The travel goes in the high byte and the mode in the low byte. For example,
                    // travel 40 gives 0x2800 plus the mode value.
                    values[j] = (short)((travels[j + i * MAX_WRITE_LEN] << 8) | mode[j]);
                    checkId[j] = checkIds[j + i * MAX_WRITE_LEN];

                }
                HidDevice.SetSingleKey(checkId, keyInputIds, values);
            }
            if (remain != 0)
            {
                byte[] keyInputIds = new byte[remain];
                byte[] mode = new byte[remain];
                short[] values = new short[remain];
                byte[] checkId = new byte[remain];
                for (int j = 0; j < remain; j++)
                {
                    keyInputIds[j] = (byte)UsbHidDevice.HyUsbHidDevice.LayoutIndex.LAYOUT_MODE;
                    mode[j] = (byte)KEY_WORK_MODE.KB_MODE_NORMAL_SINGLE;
                    values[j] = (short)((travels[j + times * MAX_WRITE_LEN] << 8) | mode[j]);
                    checkId[j] = checkIds[j + times * MAX_WRITE_LEN];
                }
                HidDevice.SetSingleKey(checkId, keyInputIds, values);
            }
        }

        public void ResetAllSingKeyTriggerParam()
        {
            // Puts every key now in single-travel mode back to normal mode, with the global Dbi in
            // the high byte. HyKeyParams itself is not changed, so it still lists these keys as
            // single until the layout is read again.
            List<byte> checkIds = new List<byte>();
            foreach (HyKeyParam param in HyKeyParams)
            {
                if (param.WorkMode == (byte)KEY_WORK_MODE.KB_MODE_NORMAL_SINGLE)
                {
                    checkIds.Add(param.KeyId);
                }
            }
            int times = checkIds.Count / MAX_WRITE_LEN;
            int remain = checkIds.Count % MAX_WRITE_LEN;
            for (int i = 0; i < times; i++)
            {
                byte[] keyInputIds = new byte[MAX_WRITE_LEN];
                byte[] mode = new byte[MAX_WRITE_LEN];
                short[] values = new short[MAX_WRITE_LEN];
                byte[] checkId = new byte[MAX_WRITE_LEN];
                for (int j = 0; j < MAX_WRITE_LEN; j++)
                {
                    keyInputIds[j] = (byte)UsbHidDevice.HyUsbHidDevice.LayoutIndex.LAYOUT_MODE;
                    mode[j] = (byte)KEY_WORK_MODE.KB_MODE_NORMAL;
                    // For example, a Dbi of 20 gives 0x1400 plus the normal mode value.
                    values[j] = (short)((KeySensitivities.Dbi << 8) | mode[j]);
                    checkId[j] = checkIds[j + i * MAX_WRITE_LEN];
                }
                HidDevice.SetSingleKey(checkId, keyInputIds, values);
            }
            if (remain != 0)
            {
                byte[] keyInputIds = new byte[remain];
                byte[] mode = new byte[remain];
                short[] values = new short[remain];
                byte[] checkId = new byte[remain];
                for (int j = 0; j < remain; j++)
                {
                    keyInputIds[j] = (byte)UsbHidDevice.HyUsbHidDevice.LayoutIndex.LAYOUT_MODE;
                    mode[j] = (byte)KEY_WORK_MODE.KB_MODE_NORMAL;
                    values[j] = (short)((KeySensitivities.Dbi << 8) | mode[j]);
                    checkId[j] = checkIds[j + times * MAX_WRITE_LEN];
                }
                HidDevice.SetSingleKey(checkId, keyInputIds, values);
            }
        }

        public void GetDeviceSensitivity()
        {
            // A new sensitivity object is created before the read, so earlier edits to
            // KeySensitivities are dropped.
            KeySensitivities = new HyKeySensitivity();
            HidDevice.GetDbFunction(ref KeySensitivities.Ticks, ref KeySensitivities.Dbi, ref KeySensitivities.Dt_dB, ref KeySensitivities.Dt_RdB, ref KeySensitivities.DB1, ref KeySensitivities.DB2, ref KeySensitivities.DB3);
        }

        public void SetDeviceSensitivity()
        {
            // Only after a successful write are all keys' Global_Travel values updated to Dbi and
            // the travel profile saved.
            if (HidDevice.SetDbFunction(KeySensitivities.Ticks, KeySensitivities.Dbi, KeySensitivities.Dt_dB, KeySensitivities.Dt_RdB, KeySensitivities.DB1, KeySensitivities.DB2, KeySensitivities.DB3))
            {
                foreach (HyKeyParam p in HyKeyParams)
                {
                    p.Global_Travel = KeySensitivities.Dbi; // 更改键盘全局行程
                }
                SaveTravelProfile();
            }
        }

        public bool GetTdksFunction(byte key, out byte[] data)
        {
            // Thin pass-throughs to HidDevice for the per-key travel functions, keyed by the
            // device key value.
            return HidDevice.GetTdksFunction(key, out data);
        }

        public bool SetTdksFunction(byte key, byte[] data)
        {
            return HidDevice.SetTdksFunction(key, data);
        }

        public bool GetMtFunction(byte key, out byte[] data)
        {
            return HidDevice.GetMtFunction(key, out data);
        }

        public bool SetMtFunction(byte key, byte[] data)
        {
            return HidDevice.SetMtFunction(key, data);
        }

        public bool GetTglFunction(byte key, out byte[] data)
        {
            return HidDevice.GetTglFunction(key, out data);
        }

        public bool SetTglFunction(byte key, byte[] data)
        {
            return HidDevice.SetTglFunction(key, data);
        }

        public bool SetKeyFunction(byte key, byte[] data)
        {
            return HidDevice.SetKeyFunction(key, data);
        }

        public void ReloadModeLayout()
        {
            // Re-reads only the mode table. This refreshes work modes and, for the Normal type,
            // the stored single and quick key lists.
            GetKeyParamByLayoutId(UsbHidDevice.HyUsbHidDevice.LayoutIndex.LAYOUT_MODE);
        }
        //保存支持的单键快捷键程
        public void SaveSingleKeyQuickTrigger(List<byte> checkIds)
        {
            // Sets quick-trigger mode for each key, with a zero high byte. This call sends no
            // press or release values; SetQuickTriggerValue sets those for the whole keyboard.
            int times = checkIds.Count / MAX_WRITE_LEN;
            int remain = checkIds.Count % MAX_WRITE_LEN;
            for (int i = 0; i < times; i++)
            {
                byte[] keyInputIds = new byte[MAX_WRITE_LEN];
                byte[] mode = new byte[MAX_WRITE_LEN];
                short[] values = new short[MAX_WRITE_LEN];
                byte[] checkId = new byte[MAX_WRITE_LEN];
                for (int j = 0; j < MAX_WRITE_LEN; j++)
                {
                    keyInputIds[j] = (byte)UsbHidDevice.HyUsbHidDevice.LayoutIndex.LAYOUT_MODE;
                    mode[j] = (byte)KEY_WORK_MODE.KB_MODE_NORMAL_DT;
                    values[j] = (short)((0x00 << 8) | mode[j]);
                    checkId[j] = checkIds[j + i * MAX_WRITE_LEN];
                }
                HidDevice.SetSingleKey(checkId, keyInputIds, values);
            }
            if (remain != 0)
            {
                byte[] keyInputIds = new byte[remain];
                byte[] mode = new byte[remain];
                short[] values = new short[remain];
                byte[] checkId = new byte[remain];
                for (int j = 0; j < remain; j++)
                {
                    keyInputIds[j] = (byte)UsbHidDevice.HyUsbHidDevice.LayoutIndex.LAYOUT_MODE;
                    mode[j] = (byte)KEY_WORK_MODE.KB_MODE_NORMAL_DT;
                    values[j] = (short)((0x00 << 8) | mode[j]);
                    checkId[j] = checkIds[j + times * MAX_WRITE_LEN];
                }
                HidDevice.SetSingleKey(checkId, keyInputIds, values);
            }
        }
        //获取keylable标签
        public List<string> GetAllChangeKeyString()
        {
            // Collects the names of all keys in single or quick mode. A usage shared by several
            // units adds each unit's name.
            List<string> keyStrs = new List<string>();
            foreach (HyKeyParam param in HyKeyParams)
            {
                if (param.WorkMode == (byte)KEY_WORK_MODE.KB_MODE_NORMAL_SINGLE ||
                      param.WorkMode == (byte)KEY_WORK_MODE.KB_MODE_NORMAL_DT)
                {
                    foreach (KeyUnit unit in KeyUnitArray)
                    {
                        if (unit.Value == param.KeyId)
                        {
                            keyStrs.Add(unit.KeyString);
                        }
                    }
                }
            }
            return keyStrs;
        }
        //保存普通需求磁轴
        public void SaveKeysNormalTrigger(List<byte> checkIds)
        {
            // Sets normal mode with a zero high byte for each key, unlike
            // ResetAllSingKeyTriggerParam, which puts Dbi there.
            int times = checkIds.Count / MAX_WRITE_LEN;
            int remain = checkIds.Count % MAX_WRITE_LEN;
            for (int i = 0; i < times; i++)
            {
                byte[] keyInputIds = new byte[MAX_WRITE_LEN];
                byte[] mode = new byte[MAX_WRITE_LEN];
                short[] values = new short[MAX_WRITE_LEN];
                byte[] checkId = new byte[MAX_WRITE_LEN];
                for (int j = 0; j < MAX_WRITE_LEN; j++)
                {
                    keyInputIds[j] = (byte)UsbHidDevice.HyUsbHidDevice.LayoutIndex.LAYOUT_MODE;
                    mode[j] = (byte)KEY_WORK_MODE.KB_MODE_NORMAL;
                    values[j] = (short)((0x00 << 8) | mode[j]);
                    checkId[j] = checkIds[j + i * MAX_WRITE_LEN];
                }
                HidDevice.SetSingleKey(checkId, keyInputIds, values);
            }
            if (remain != 0)
            {
                byte[] keyInputIds = new byte[remain];
                byte[] mode = new byte[remain];
                short[] values = new short[remain];
                byte[] checkId = new byte[remain];
                for (int j = 0; j < remain; j++)
                {
                    keyInputIds[j] = (byte)UsbHidDevice.HyUsbHidDevice.LayoutIndex.LAYOUT_MODE;
                    mode[j] = (byte)KEY_WORK_MODE.KB_MODE_NORMAL;
                    values[j] = (short)((0x00 << 8) | mode[j]);
                    checkId[j] = checkIds[j + times * MAX_WRITE_LEN];
                }
                HidDevice.SetSingleKey(checkId, keyInputIds, values);
            }
        }

        public void GetTravelMode()
        {
            // Only byte 7 of the report is examined.
            byte[] data = new byte[MAX_REPORT_LEN];
            if (HidDevice.GetTravelMode(ref data))
            {
                if (data[0x07] == 1)
                {
                    TravelMode = 1;
                }
                else
                {
                    TravelMode = 0;
                }
            }
        }

        public void SetDynamicTravelStatues(bool open, byte delay)
        {
            // open maps to 1 and closed to 0, and delay is sent unchanged.
            byte mode = (byte)(open ? 0x01 : 0x00);
            HidDevice.SetKeyMonitor(mode, delay);
        }

        public bool GetDynamicTravel(ref byte[] data)
        {
            return HidDevice.GetKeyTravel(ref data);
        }


        public virtual void SetGameMode(ProfileType type)
        {
            // Rewrites per-key travel for a profile type. Keys now in single or quick mode are
            // first returned to normal, so none keeps a mode the new settings do not list. Then
            // the quick press and release values, the single keys with their travels, and the
            // quick keys are written. Normal uses HyTravelProfileParam, and other types use the
            // preset from GetGameProfile. HyKeyParams is not refreshed here.
            if (type == ProfileType.Normal)
            {
                List<byte> checkIds = new List<byte>();
                foreach (HyKeyParam p in HyKeyParams)
                {
                    if (p.WorkMode == (byte)KEY_WORK_MODE.KB_MODE_NORMAL_SINGLE ||
                      p.WorkMode == (byte)KEY_WORK_MODE.KB_MODE_NORMAL_DT)
                    {
                        checkIds.Add(p.KeyId);
                    }
                }
                SaveKeysNormalTrigger(checkIds);
                // SetQuickTriggerValue writes the whole sensitivity block and saves the travel
                // profile before the key modes are sent.
                SetQuickTriggerValue(HyTravelProfileParam);
                SaveSingleKeyTriggerParam(HyTravelProfileParam.SingleTravelKeys, HyTravelProfileParam.SingleTravels);
                SaveSingleKeyQuickTrigger(HyTravelProfileParam.QuickTravelList);
            }
            else
            {
                HyTravelProfile game = new HyTravelProfile();
                game = game.GetGameProfile(type);
                // The clone is only scanned for key ids.
                List<HyKeyParam> param = Clone(HyKeyParams);
                List<byte> checkIds = new List<byte>();
                foreach (HyKeyParam p in param)
                {
                    if (p.WorkMode == (byte)KEY_WORK_MODE.KB_MODE_NORMAL_SINGLE ||
                      p.WorkMode == (byte)KEY_WORK_MODE.KB_MODE_NORMAL_DT)
                    {
                        checkIds.Add(p.KeyId);
                    }
                }
                SaveKeysNormalTrigger(checkIds);

                SetQuickTriggerValue(game);
                SaveSingleKeyTriggerParam(game.SingleTravelKeys, game.SingleTravels);
                SaveSingleKeyQuickTrigger(game.QuickTravelList);
            }
            SaveTravelProfile();//保存在统一的磁轴寄存器中
        }

        public override void SaveTravelProfileToDevice()
        {
            // Both paths call SetGameMode with the stored type.
            if (HyTravelProfileParam.GmType == ProfileType.Normal)
            {
                SetGameMode(ProfileType.Normal);
                return;
            }
            SetGameMode(HyTravelProfileParam.GmType);
        }

       

        public override void ResetTravel()
        {
            // Does nothing when no travel profile exists.
            if (HyTravelProfileParam != null)
            {
                HyTravelProfileParam.Reset();
                SaveTravelProfile();
            }
        }

        public void SetQuickTriggerValue(HyTravelProfile HyTravelProfileParam)
        {
            // The parameter hides the member of the same name, so the values come from the
            // argument, which may be a game preset rather than the stored profile.
            KeySensitivities.Dt_dB = HyTravelProfileParam.QuickTPressedTravel;
            KeySensitivities.Dt_RdB = HyTravelProfileParam.QuickTReleaseTravel;
            SetDeviceSensitivity();
        }

        public void RecordSensitivities(byte dt_db, byte dt_rdb)
        {
            // Only the stored profile changes here; SetQuickTriggerValue is what sends these
            // values to the device.
            HyTravelProfileParam.QuickTPressedTravel = dt_db;
            HyTravelProfileParam.QuickTReleaseTravel = dt_rdb;
        }

        //扩充区
        public virtual bool IsSupportSwitchLayout { get { return false; } }

        public void GetLayoutMode(ref ProfileBase profile)
        {
            // After the layout mode is read, the layout and both button lists of the profile are
            // rebuilt. ProfileSelectedChanged is then raised with zeros when a handler is
            // attached.
            bool mode = false;
            HidDevice.GetLayoutMode(ref mode);
            IsLockFnMode = mode;
            ReadLayoutInfo(out HyKeyParams);
            GetKeyFunctionParamList(profile.ProfileId, HyKeyParams, KeyButtonIdList, ref profile.ButtonsParam, ref profile.FnButtonsParam);
            if (ProfileSelectedChanged!= null) ProfileSelectedChanged(0, 0, 0);
        }

        public virtual void ReflashLayout()
        {
        }
        //重写基类方法
        public override void SaveTravelProfile2Device()
        {
            // Does nothing until a layout has been read into HyKeyParams. Sensitivity is written
            // first, then each key's mode.
            if(HyKeyParams!=null)
            {
                SetDeviceSensitivity();
                //将按键设置为对应模式
                SaveButtonTraveFunc();
            }
        }
        //磁轴功能按键切换(根据按键切换对应的功能)
        public void SaveButtonTraveFunc()
        {
            // Sends the modes recorded in HyKeyParams: single keys with their own travel, and
            // quick keys with the quick mode. Keys in other modes are not sent.
            List<byte> buttons = new List<byte>();
            List<byte> travels = new List<byte>();
            List<byte> quickbuttons = new List<byte>();
            foreach (HyKeyParam param in HyKeyParams)
            {
                switch ((KEY_WORK_MODE)param.WorkMode)
                {
                    case KEY_WORK_MODE.KB_MODE_NORMAL_SINGLE://单键
                        {
                            buttons.Add(param.KeyId);
                            travels.Add(param.SingleTriggerTravel);
                            break;
                        }
                    case KEY_WORK_MODE.KB_MODE_NORMAL_DT://快捷键模式
                        {
                            quickbuttons.Add(param.KeyId);
                            break;
                        }
                }
            }
            // The collected single-travel keys are written back with their single travel.
            if (buttons.Count != 0)
            {
                SaveSingleKeyTriggerParam(buttons, travels);
            }
            // Quick keys are sent only when there is at least one.
            if (quickbuttons.Count != 0)
            {
                SaveSingleKeyQuickTrigger(quickbuttons);
            }
        }
    }
}
