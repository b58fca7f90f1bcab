/*
 * Reads a keyboard's key list, LED regions and per-profile key assignments over HidDevice, turns
 * them into UI key parameters, and writes edited assignments and LED settings back to the device.
 * GetHardWare (or CopyHardWare) must run first: it fills KeyButtonIdList, KeyButtonCount,
 * IsVirtual and RegionList, which GetMemorryProfile, GetMemorryProfiles and
 * GetKeyFunctionParamList read. GetFunctionParam builds ObscFnKeyButtons before ObscKeyButtons
 * from the selected profile, and RefreshFunctionParam later patches those same lists in place.
 * Edits go through SetKeyButtonFunction or SaveKeyButtonFunction into the profile lists and
 * backups, and reach the device only for onboard profiles. Live HID reports are decoded by
 * GetHidKeyParam, which compares each report with the previous one kept in PreHidButtonFlag.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Collections.ObjectModel;
using System.Text;

using ToolLibrary;
using System.Windows;
using System.Windows.Media;

namespace BelteTor
{
    /// <summary>
    /// Keyboard model on top of TgDevice. Most layout data (KeyUnitArray, MatrixIds, KeyMap,
    /// HidKeyMap) is virtual and has no value here, so the lookup methods below need a subclass
    /// that supplies it.
    /// </summary>
    public class TgKeyboard : TgDevice, IKeyboard
    {
        #region Keyboard::属性

        // 定义每套指令下能分配的按键上限   
        private const int MAX_KEYASSIGN_LEN = 6;

        #region Keyboard::SOCD按键位置
        /// <summary>
        /// Matrix IDs that GetMiddleKeyRowColumn looks up in MatrixIds; an entry's position in this
        /// list becomes the Row of the KeyPosition it produces.
        /// </summary>
        public virtual List<int> MiddleKeyCode { get;  } = new List<int>() { 7, 24, 46, 67, 85, 102 };
        /// <summary>
        /// Filled by GetMiddleKeyRowColumn, which appends without clearing, so each call adds
        /// another set of positions to the ones already here.
        /// </summary>
        public  List<KeyPosition> middleKeypositions = new List<KeyPosition>();


        /// <summary>
        /// Matrix IDs searched by GetFirstLastKeyRowColumn; results go to firstColumnKeypositions,
        /// with the entry's index here used as Row.
        /// </summary>
        public virtual List<int> FirstColumnKeys { get; } = new List<int>() { 1, 17, 39, 60, 78, 97 };
        /// <summary>
        /// Contains 0 twice, and GetFirstLastKeyRowColumn finds Row with IndexOf, so both
        /// occurrences of 0 get Row 0 when 0 is present in MatrixIds.
        /// </summary>
        public virtual List<int> LastColumnKeys { get;  }= new List<int>() { 0, 34, 53, 55, 0, 112 };
        public  List<KeyPosition> firstColumnKeypositions = new List<KeyPosition>();
        public  List<KeyPosition> lastColumnKeypositions = new List<KeyPosition>();

        public  List<Int32> SettingSOCDNums { get; set; } = new List<int>() { 0, 0, 0, 0};
        #endregion

        private bool _isWinLock = false;
        private bool _isMacMode = false;
        private bool _isSocdMode = false;

        /// <summary>
        /// Matrix IDs for the first emoji pattern; GetEmojiMatrixIds turns each into its index
        /// within MatrixIds. The same applies to the star and moon lists below.
        /// </summary>
        private List<int> _ledLoveMatrix = new List<int> { 25, 26, 28, 29, 46, 47, 48, 49, 50,
                                                          51,67, 68, 69, 70, 71, 86, 87, 88, 89, 106};

        private List<int> _ledStarMatrix = new List<int> { 9,26 ,27, 45,46, 47, 48, 49, 50, 51,
                                                67, 68, 69,70, 85,  89 };

        private List<int> _ledMoonMatrix = new List<int> { 3, 4 ,19, 20, 40, 41, 42, 61,62, 63,
                                                81, 82 ,83 };

        /// <summary>
        /// Holds the same IDs as _ledMoonMatrix; GetEmojiMatrixIds selects only ids 0 to 2, which
        /// map to the love, star and moon lists.
        /// </summary>
        private List<int> _ledLeafMatrix = new List<int> { 3, 4  , 19, 20, 40, 41, 42, 61,62, 63,
                                                81, 82  , 83, };

        /// <summary>
        /// GetKeyFunctionParamListBackup adds every key ID of a failed normal-layer batch here; it
        /// is never created in this class, so it must be set before that method can fail.
        /// </summary>
        public List<byte> ListKeyFailureParam;
        /// <summary>
        /// Fn-layer counterpart of ListKeyFailureParam, filled the same way when a Fn batch read
        /// fails.
        /// </summary>
        public List<byte> FnListKeyFailureParam;

        public bool IsLedSpeedAdjust = true;
        public bool IsWaveSpeedAdjust = true;
        public bool IsRainDropSpeedAdjust = true;
        public bool IsNeaoSpeedAdjust = true;
        #endregion

        #region Keyboard::方法/构造函数::TgKeyboard()
        /// <summary>
        /// Builds a keyboard without a device object; unlike the three-argument constructor, it
        /// does not call Initialize.
        /// </summary>
        public TgKeyboard(UInt16 vid, UInt16 pid) : base(vid, pid)
        {
            DevType = DeviceType.Keyboard;
        }

        /// <summary>
        /// Runs Initialize after the base constructor, so an override executes before any derived
        /// constructor body and can only rely on field initializers.
        /// </summary>
        public TgKeyboard(UInt16 vid,  UInt16 pid, object deviceObject) : base(vid, pid, deviceObject)
        {
            DevType = DeviceType.Keyboard;

            Initialize();
        }

        #endregion
        #region Keyboard::属性/第一次五向控制

        /// <summary>
        /// One flag per possible byte key value (256 entries), exposing the array itself so callers
        /// can change entries directly.
        /// </summary>
        public bool[] KeyFirstDown
        {
            get { return _keyFirstDown; }
            set { _keyFirstDown = value; }
        }
        /// <summary>
        /// 是否为第一次按下该按键
        /// </summary>
        private bool[] _keyFirstDown = new bool[256];
        #endregion
        /// <summary>
        /// 根据键ID获取按键字符串
        /// </summary>
        /// <param name="keyId"></param>
        /// <returns></returns>
        public virtual string GetKeyString(int keyId)
        {
            // Starts at 0, so an ID not found in KEY_ID_STRING_ARRAY falls back to the first
            // entry.
            int index = 0;

            //  keyId对应按键ID
            for (int i = 0; i < KEY_ID_STRING_ARRAY.Length; i++)
            {
                if (KEY_ID_STRING_ARRAY[i].Value == keyId)
                {
                    index = i;
                    break;
                }
            }

            // For an unknown keyId this returns "NUL", the string of entry 0; the scan is linear
            // over KEY_ID_STRING_ARRAY, whose IDs jump from 114 to 130 and leave other gaps too.
            return (KEY_ID_STRING_ARRAY[index].KeyString);
        }

        #region Keyboard::属性/键盘布局数据
        /// <summary>
        /// 从该类方法继承关系来看，可以定义键盘布局
        /// 由于效率原因，应该按通常按键使用频度排序
        /// 
        /// </summary>
        /// <returns></returns>
        public virtual KeyUnit[] KeyUnitArray { get; }
        #endregion

        /// <summary>
        /// Matrix position to key ID table; GetMatrixId, GetEmojiMatrixIds and the SOCD position
        /// helpers all search it linearly.
        /// </summary>
        public virtual int[] MatrixIds { get; }
        public override int MaxStarlitCount => 50;

        #region Keyboard::GetKeyValue 根据按键编号 获取Id和Value
        /// <summary>
        /// 根据按键编号 获取 Id和Value
        /// </summary>
        public virtual byte GetKeyValue(int keyId)
        {
            // Falls back to index 0, so an unmatched keyId returns the Value of KeyUnitArray[0]
            // rather than an error.
            int index = 0;//index = 解析出的Id在KeyUnitArray的下标

            // KeyId对应Id, 即根据Id找到的HidKeyValue 即硬件按键编号
            for (int i = 0; i < KeyUnitArray.Length; i++)
                if (KeyUnitArray[i].Id == keyId)
                {
                    index = i;
                    break;
                }


            // KeyUnitArray must be non-empty; an empty array throws here even though the loop
            // never runs.
            return (KeyUnitArray[index].Value);
        }
        #endregion

        #region Keyboard::GetKeyPosition 获取按键显示位置
        /// <summary>
        /// 获取按键位置
        /// </summary>
        public virtual System.Windows.Media.PointCollection GetKeyPosition(int keyId)
        {
            // Same lookup as GetKeyValue; an unknown keyId yields the position points of
            // KeyUnitArray[0].
            int index = 0;

            for (int i = 0; i < KeyUnitArray.Length; i++)
                if (KeyUnitArray[i].Id == keyId)
                {
                    index = i;
                    break;
                }

            return (KeyUnitArray[index].PositionPoints);
        }
        #endregion

        #region Keyboard::GetKeyGeometryPoints 获取按键路径数据
        /// <summary>
        /// 获取按键路径数据
        /// </summary>
        public virtual string GetKeyShapesData(int keyId)
        {
            // Unknown keyId falls back to the path data of the first key unit.
            int index = 0;

            for (int i = 0; i < KeyUnitArray.Length; i++)
            {
                if (KeyUnitArray[i].Id == keyId)
                {
                    index = i;
                    break;
                }

            }

            return (KeyUnitArray[index].PathData);
        }
        #endregion

        #region Keyboard::GetMatrixId 获取矩阵ID
        /// <summary>
        /// 获取矩阵ID
        /// </summary>
        public virtual int GetMatrixId(int keyId)
        {
            // Returns the index of keyId in MatrixIds. The result is 0 both when keyId sits at
            // index 0 and when it is absent, so callers cannot tell the two apart.
            int index = 0;

            for (int i = 0; i < MatrixIds.Length; i++)
                if (keyId == MatrixIds[i])
                {
                    index = i;
                    break;
                }

            return (index);
        }
        #endregion

        /// <summary>
        /// 不同按键的功能映射列表
        /// </summary>
        public virtual ProfileKeyButtonParam[] KeyMap { get; }
        /// <summary>
        /// Fn-layer counterpart of KeyMap; both are virtual with no value here.
        /// </summary>
        public virtual ProfileKeyButtonParam[] FnKeyMap { get; }

        #region Keyboard::GetKeyIndex 根据配置键的值获取 按键序号
        /// <summary>
        /// 根据键值获取键在默认配置按键集合中的索引
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public virtual int GetKeyIndex(int value)
        {
            // value = keyValue

            // 将ID转换Value, 效率更高
            int i = 0;
            // Stays -1 when no key unit has the given HID value, and that -1 is returned
            // unchanged.
            int index = -1;
            for (i = 0; i < KeyUnitArray.Length; i++)
            {
                if (KeyUnitArray[i].Value == value)
                {
                    index = i;
                    break;
                }
            }

            if (index >= 0)
            {
                //  先获取到按键编号
                int Keyid = KeyUnitArray[index].Id;
                // Defaults to the KeyUnitArray index so a key missing from
                // ProfileDefalut.ButtonsParam still gets an index. For example, a value found at
                // unit 12 whose KeyId is at default position 30 returns 30; if that KeyId is
                // absent from the defaults, the result is 12.
                int defaultIndex = index;
                for (i = 0; i < ProfileDefalut.ButtonsParam.Count; i++)
                {
                    if (Keyid == ProfileDefalut.ButtonsParam[i].KeyId)
                    {
                        defaultIndex = i;
                        break;
                    }
                }

                // The result indexes ProfileDefalut.ButtonsParam, the same order as the profile
                // ButtonsParam lists, which is how GetFunctionParam, WinMacSwitch and
                // SetWinMacStatus use it.
                index = defaultIndex;
            }

            return index;
        }
        #endregion

        /// <summary>
        /// 获取默认按键信息
        /// </summary>
        /// <param name="keyId"></param>
        /// <param name="layer"></param>
        /// <returns></returns>
        public KeyButtonUnit GetKeyDefaultFunction(int keyId, byte layer)
        {
            // Returns a unit carrying only KeyId when the key is not in the default list;
            // FunctionId and Data then keep whatever KeyButtonUnit starts with.
            KeyButtonUnit keyButton = new KeyButtonUnit();
            keyButton.KeyId = (byte)keyId;
            int count = ProfileDefalut.ButtonsParam.Count;
            List<ProfileKeyButtonParam> listKeyButton;
            // Layer 0 reads the normal defaults; any other layer value reads the Fn defaults.
            if (layer == 0)
                listKeyButton = this.Clone(ProfileDefalut.ButtonsParam);
            else
                listKeyButton = this.Clone(ProfileDefalut.FnButtonsParam);
            foreach (ProfileKeyButtonParam x in listKeyButton)
            {
                if (x.KeyId == keyId)
                {
                    keyButton.FunctionId = x.FunctionId;
                    // Copies exactly 5 bytes, so each default entry's Data and the new unit's Data
                    // must hold at least 5.
                    Buffer.BlockCopy(x.Data, 0, keyButton.Data, 0, 5);
                    break;
                }
            }

            return keyButton;
        }

        #region Keyboard::HidKeyMap   虚拟方法

        /// <summary>
        /// 重写DeviceButton设备中HidKeyMap的定义
        /// </summary>
        public virtual HidKeyParameter[] HidKeyMap { get; }

        public int HidValueToKeyId(int value)
        {
            // Returns -1 when HidKeyMap has no entry with this value; GetHidKeyParam passes this
            // through as the key ID.
            int result = -1;

            for (int i = 0; i < HidKeyMap.Length; i++)
            {
                if (HidKeyMap[i].Value == value)
                {
                    result = HidKeyMap[i].KeyId;
                    break;
                }

            }

            return result;
        }

        #endregion

        /// <summary>
        /// 编辑请时使用,可根据设备编辑自己的菜单
        /// </summary>
        /// <param name="id"></param>
        /// <param name="keyId"></param>
        /// <param name="functionId"></param>
        /// <param name="data"></param>
        /// <param name="device"></param>
        /// <param name="isCustom"></param>
        /// <param name="fnLayer"></param>
        /// <returns></returns>
        public virtual KeyParam NewKeyParam(int id, int keyId, byte functionId, byte[] data, DeviceBase device, bool isCustom = false, bool fnLayer = false)
        {
            // Factory used by GetFunctionParam and RefreshFunctionParam for every UI key entry; an
            // override can return a KeyParam subtype.
            return new KeyParam(id, keyId, functionId, data, device, isCustom, fnLayer);
        }

        public void GetFunctionParam()
        {
            // Both indexes point into ButtonsParam and are compared with the running id in the
            // normal-layer loop below.
            int macLockId = GetKeyIndex(0xe2); //lalt
            int winLockId = GetKeyIndex(0xe3); //lgui

            bool IsLock = false;
            bool IsMac = false;

            // Reads the lock and Mac flags from the device, but only the lock flag is applied
            // here; IsMacMode keeps its current value.
            GetWinMacStatus(ref IsLock, ref IsMac);
            IsWinLock = IsLock;
            // The Fn list is rebuilt first because the normal-layer loop below writes into
            // ObscFnKeyButtons at matching indexes.
            ObscFnKeyButtons.Clear();
            List<ProfileKeyButtonParam> buttonsParam = ObscProfiles[sel_profile_id].FnButtonsParam;
            int id = 0;

            foreach (ProfileKeyButtonParam x in buttonsParam)
            {
                // An entry counts as custom when it differs from the default at the same index, so
                // the profile list and the default Fn list must share order.
                bool isCustom = !x.Compare(ProfileDefalut.GetDefaultKeyButtonParam(id, true));
                KeyParam key = NewKeyParam(id++, x.KeyId, x.FunctionId, x.Data, this, isCustom, true);

                // For function 0x19, Data[0] holds a profile ID; the label becomes that profile's
                // name, or the localized string 210 when no profile in ObscProfileInfo has that
                // ID.
                if (x.FunctionId == 0x19)
                {
                    bool found = false;
                    foreach (ProfileInfomation info in ObscProfileInfo)
                    {
                        if (x.Data[0] == info.ProfileId)
                        {
                            key.Name = key.Context = info.Name;
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                        key.Context = key.Name = GetLanguageString(210);  // "不存在"
                }
                else if (x.FunctionId == 0x0c || x.FunctionId == 0x0d || x.FunctionId == 0x0e || x.FunctionId == 0x0f)
                {
                    // Functions 0x0c to 0x0f keep the name produced by NewKeyParam unless the
                    // profile entry has a non-empty name of its own.
                    if (x.Name != null && x.Name.Length > 0)
                        key.Name = string.Format("{0}", x.Name);
                }
                else if (x.FunctionId == 0xd0)
                {
                    // Function 0xd0 copies Context as text and Name as given; string.Format turns
                    // a null Context into an empty string, while Name is copied even when null.
                    key.Context = string.Format("{0}", x.Context);
                    key.Name = x.Name;
                }
                else if (x.FunctionId == 0xd1)
                {
                    // Function 0xd1 shows its Context as both name and context; functions not
                    // listed keep the labels from NewKeyParam.
                    key.Name = key.Context = string.Format("{0}", x.Context);
                }
                else if (x.FunctionId == 0x5f)
                {
                    // Function 0x5f is handled exactly like 0xd1.
                    key.Name = key.Context = string.Format("{0}", x.Context);
                }
                else if (x.FunctionId == 0xd2)
                {
                    // Function 0xd2 formats both fields, so a null Name or Context becomes an
                    // empty string.
                    key.Context = string.Format("{0}", x.Context);
                    key.Name = string.Format("{0}", x.Name);
                }

                ObscFnKeyButtons.Add(key);
            }

            // Rebuilt after the Fn list, which must already hold an entry at every index this loop
            // reaches.
            ObscKeyButtons.Clear();
            List<ProfileKeyButtonParam> listButtons = ObscProfiles[sel_profile_id].ButtonsParam;
            id = 0;
            foreach (ProfileKeyButtonParam x in listButtons)
            {
                // Same default comparison as the Fn loop, against the normal-layer defaults.
                bool isCustom = !x.Compare(ProfileDefalut.GetDefaultKeyButtonParam(id, false));
                // With Win lock on, the lock key entry is forced to show as custom: the index of
                // 0xe2 in Mac mode, the index of 0xe3 otherwise.
                bool win = false;
                if (IsWinLock)
                {
                    if (IsMacMode)
                        win = (id == macLockId);
                    else
                        win = (id == winLockId);
                }

                // Debug output only, logging the custom flag of the key at macLockId.
                if (id == macLockId)
                {
                    DebugEx.DebugString($"LwwinStatus = {isCustom || win}");
                }
                // id is incremented here, so the Fn-list updates below use id - 1 to reach this
                // same key.
                KeyParam key = NewKeyParam(id++, x.KeyId, x.FunctionId, x.Data, this, (isCustom || win), false);

                // Same label rules as the Fn loop; profile names and the missing-profile text come
                // from the same sources.
                if (x.FunctionId == 0x19)
                {
                    bool found = false;
                    foreach (ProfileInfomation info in ObscProfileInfo)
                    {
                        if (x.Data[0] == info.ProfileId)
                        {
                            key.Context = info.Name;
                            key.Name = info.Name;
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                        key.Context = key.Name = GetLanguageString(210);  // "不存在"
                }
                else if (x.FunctionId == 0x0c || x.FunctionId == 0x0d || x.FunctionId == 0x0e || x.FunctionId == 0x0f)
                {
                    if (x.Name != null && x.Name.Length > 0)
                        key.Name = string.Format("{0}", x.Name);
                }
                else if (x.FunctionId == 0xd0)
                {
                    key.Context = string.Format("{0}", x.Context);
                    key.Name = x.Name;
                }
                else if (x.FunctionId == 0xd1)
                {
                    key.Name = key.Context = string.Format("{0}", x.Context);
                }
                else if (x.FunctionId == 0x5f)
                {
                    key.Name = key.Context = string.Format("{0}", x.Context);
                }
                else if (x.FunctionId == 0xd2)
                {
                    key.Context = string.Format("{0}", x.Context);
                    key.Name = string.Format("{0}", x.Name);
                }
                // A normal-layer key with function 10 and Data[0] 0x40 locks the Fn-layer entry at
                // the same index, so the key cannot be edited on either layer.
                if (key.FunctionId == 10 && key.Data[0] == 0x40)
                {
                    // 不可更改按键
                    ObscFnKeyButtons[id - 1].IsEnabled = false;
                    // Key 107 is disabled but not flagged custom; every other key with this
                    // function is both disabled and flagged custom on the Fn layer.
                    if (key.KeyId != 107)
                    {
                        ObscFnKeyButtons[id - 1].IsCustom = true;
                       
                    }
                }
                ObscKeyButtons.Add(key);
            }

        }

        public void RefreshFunctionParam()
        {
            // Same indexes as in GetFunctionParam; this method assumes GetFunctionParam has
            // already built both lists with as many entries as the selected profile.
            int macLockId = GetKeyIndex(0xe2); //lalt
            int winLockId = GetKeyIndex(0xe3); //lgui

            List<ProfileKeyButtonParam> buttons = ObscProfiles[sel_profile_id].FnButtonsParam;
            int id = 0;
            foreach (ProfileKeyButtonParam x in buttons)
            {
                // Only Fn entries whose function ID or data bytes differ from the current UI entry
                // are rebuilt; the rest keep their objects and state.
                if (x.FunctionId != ObscFnKeyButtons[id].FunctionId || !EqualsBytes(x.Data, ObscFnKeyButtons[id].Data))
                {
                    bool isCustom = !x.Compare(ProfileDefalut.GetDefaultKeyButtonParam(id, true));
                    KeyParam key = NewKeyParam(id, x.KeyId, x.FunctionId, x.Data, this, isCustom, true);

                    if (x.FunctionId == 0x19)
                    {
                        bool found = false;
                        foreach (ProfileInfomation info in ObscProfileInfo)
                        {
                            if (x.Data[0] == info.ProfileId)
                            {
                                key.Name = key.Context = info.Name;
                                found = true;
                                break;
                            }
                        }
                        if (!found)
                            key.Context = key.Name = GetLanguageString(210);    // "不存在"
                    }
                    else if (x.FunctionId == 0x0c || x.FunctionId == 0x0d ||
                             x.FunctionId == 0x0e || x.FunctionId == 0x0f)
                    {
                        if (x.Name != null && x.Name.Length > 0)
                            key.Name = string.Format("{0}", x.Name);
                    }
                    else if (x.FunctionId == 0xd0)
                    {
                        key.Context = string.Format("{0}", x.Context);
                        key.Name = x.Name;
                    }
                    else if (x.FunctionId == 0xd1)
                    {
                        key.Name = key.Context = string.Format("{0}", x.Context);
                    }
                    else if (x.FunctionId == 0x5f)
                    {
                        key.Name = key.Context = string.Format("{0}", x.Context);
                    }
                    else if (x.FunctionId == 0xd2)
                    {
                        key.Context = string.Format("{0}", x.Context);
                        key.Name = string.Format("{0}", x.Name);
                    }
                    ObscFnKeyButtons[id] = key;
                }
                id++;
            }

            List<ProfileKeyButtonParam> listButtons = ObscProfiles[sel_profile_id].ButtonsParam;
            id = 0;
            foreach (ProfileKeyButtonParam x in listButtons)
            {
                // The two lock key indexes are rebuilt every time, even when unchanged, so their
                // custom flag follows the current IsWinLock and IsMacMode.
                if (x.FunctionId != ObscKeyButtons[id].FunctionId || !EqualsBytes(x.Data, ObscKeyButtons[id].Data) || (macLockId == id || winLockId == id))
                {
                    bool isCustom = !x.Compare(ProfileDefalut.GetDefaultKeyButtonParam(id, false));

                    bool win = false;
                    if (IsWinLock)
                    {
                        if (IsMacMode)
                            win = (id == macLockId);
                        else
                            win = (id == winLockId);
                    }
                    if (id == macLockId)
                    {
                        DebugEx.DebugString($"LwwinStatus = {isCustom || win}");
                    }
                    KeyParam key = NewKeyParam(id, x.KeyId, x.FunctionId, x.Data, this, (isCustom || win), false);

                    if (x.FunctionId == 0x19)
                    {
                        bool found = false;
                        foreach (ProfileInfomation info in ObscProfileInfo)
                        {
                            if (x.Data[0] == info.ProfileId)
                            {
                                key.Context = info.Name;
                                key.Name = info.Name;
                                found = true;
                                break;
                            }
                        }
                        if (!found)
                            key.Context = key.Name = GetLanguageString(210);   // "不存在"
                    }
                    else if (x.FunctionId == 0x0c || x.FunctionId == 0x0d ||
                             x.FunctionId == 0x0e || x.FunctionId == 0x0f)
                    {
                        if (x.Name != null && x.Name.Length > 0)
                            key.Name = string.Format("{0}", x.Name);
                    }
                    else if (x.FunctionId == 0xd0)
                    {
                        key.Context = string.Format("{0}", x.Context);
                        key.Name = x.Name;
                    }
                    else if (x.FunctionId == 0xd1)
                    {
                        key.Name = key.Context = string.Format("{0}", x.Context);
                    }
                    else if (x.FunctionId == 0x5f)
                    {
                        key.Name = key.Context = string.Format("{0}", x.Context);
                    }
                    else if (x.FunctionId == 0xd2)
                    {
                        key.Context = string.Format("{0}", x.Context);
                        key.Name = string.Format("{0}", x.Name);
                    }

                    // Same lock rule as GetFunctionParam, but applied only when this normal entry
                    // was rebuilt, and indexed by id because id is not yet incremented here.
                    if (key.FunctionId == 10 && key.Data[0] == 0x40)
                    {
                        //禁止更改功能
                        ObscFnKeyButtons[id].IsEnabled = false;
                        if (key.KeyId != 107)
                        {
                            ObscFnKeyButtons[id].IsCustom = true;
                        }
                    }
                    ObscKeyButtons[id] = key;
                }
                id++;
            }
        }



        /// <summary>
        /// 设置按键标签参数
        /// </summary>
        public virtual void SetKeyLabelParam(List<KeyButtonParamBase> listButtons, KeyLabelParam keyLabelParam, int id, int keyId)
        {
            // Label text comes from GetKeyString and the position from GetKeyPosition, both looked
            // up by keyId with the first-entry fallback for unknown keys.
            keyLabelParam.SetKeyLabelParam(id, listButtons[id], GetKeyString(keyId), this, 0, 3, GetKeyPosition(keyId));
        }

        public virtual List<LabelParamBase> KeyParamToKeyLabelParam(List<KeyButtonParamBase> listButtons)
        {
            // Builds one label per list entry in list order, so a label's index equals its
            // button's index.
            List<LabelParamBase> listResult = new List<LabelParamBase>();
            {
                //   KeyButtonList  KeyId --> Key.KeyId KeyId
                //
                //  KeyString --> GetKeyString(Key.KeyId)
                //

                int count = listButtons.Count;

                for (int i = 0; i < count; i++)
                {
                    KeyLabelParam key = new KeyLabelParam();

                    key.FunctionId = listButtons[i].FunctionId;
                    key.Data = new byte[5];
                    // Copies 5 bytes into a fresh buffer, so later changes to the label data do
                    // not reach the button.
                    Buffer.BlockCopy(listButtons[i].Data, 0, key.Data, 0, 5);
                    key.ToolTipUnstorability = GetLanguageString(166);
                    key.KeyId = listButtons[i].KeyId;
                    int keyId = listButtons[i].KeyId;
                    // Runs before SetKeyLabelParam, which gets the same list entry, so the label
                    // is built after IsEnabled may have been cleared.
                    SetUneditableKey(keyId, listButtons[i]);
                    SetKeyLabelParam(listButtons, key, i, keyId);

                    // Marks labels whose function cannot be stored in the current profile; the
                    // tooltip text for that case is set above.
                    key.Unstorable = IsUnstorability(listButtons[i].ToKeyButtonParam(), CurrentProfile);

                    listResult.Add(key);
                }
            }
            return listResult;
        }

        /// <summary>
        /// Only ever clears IsEnabled and never sets it back to true. Key 107 ("Fn" in
        /// KEY_ID_STRING_ARRAY), the listed function IDs, and function 10 with Data[0] from 160 to
        /// 165 inclusive are locked.
        /// </summary>
        public virtual void SetUneditableKey(int keyId, KeyButtonParamBase keyButton)
        {
            //将Fn,M1,M2,M3,上下，左右键位置灰
            if (keyId == 107 || keyButton.FunctionId == 39 ||
                   keyButton.FunctionId == 40 ||
                   keyButton.FunctionId == 41 ||
                     keyButton.FunctionId == 42 ||
                     keyButton.FunctionId == 43 ||
                     keyButton.FunctionId == 48 ||
                     keyButton.FunctionId == 47 ||
                      keyButton.FunctionId == 44 ||
                     keyButton.FunctionId == 45 ||
                     keyButton.FunctionId == 46 ||
                     keyButton.FunctionId == 56 ||
                     keyButton.FunctionId == 65
                   || (keyButton.FunctionId == 10 && keyButton.Data[0] >= 160 && keyButton.Data[0] <= 165))
            {
                // 不可更改按键
                keyButton.IsEnabled = false;
            }

        }


        #region Keyboard::IsWinLock 属性/是否Win键锁定
        /// <summary>
        /// 是否Win键锁定
        /// </summary>
        public virtual bool IsSuportWinLock { get; }
        /// <summary>
        /// Raises the property change only on a real change; GetFunctionParam and
        /// GetMemorryProfiles set it from the device status.
        /// </summary>
        public bool IsWinLock
        {
            get { return _isWinLock; }
            set
            {
                // Repeated assignments of the same value raise no notification; IsMacMode and
                // IsSocdMode below follow the same rule.
                if (value != _isWinLock)
                {
                    _isWinLock = value;
                    NotifyPropertyChanged("IsWinLock");
                }
            }
        }
        #endregion

        #region Keyboard::IsMacMode 属性/IsMac键盘
        /// <summary>
        /// 是否Mac键盘
        /// </summary>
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
        #endregion

        /// <summary>
        /// 是否Socd
        /// </summary>
        public bool IsSocdMode
        {
            get { return _isSocdMode; }
            set
            {
                if (value != _isSocdMode)
                {
                    _isSocdMode = value;
                    NotifyPropertyChanged("IsSocdMode");
                }
            }
        }

        #region Keyboard::GetHardWare 方法/连接设备获取硬件参数
        /// <summary>
        /// 获取键盘的硬件参数
        /// </summary>
        public override bool GetHardWare()
        {
            // Clears the old ID list before reading; the do loop below then replaces the array
            // with a new one.
            Array.Clear(KeyButtonIdList, 0, KeyButtonIdList.Length);

            // A fresh IsVirtual array is created on each call; AddVirtualKey fills it later, and
            // it is indexed in parallel with KeyButtonIdList.
            IsVirtual = new bool[256];

            bool ret;
            uint total = 0;

            //-------------------------------------------------------------------------
            //  键列表
            int count_ = 0;

            // Reads the key ID list up to 10 times, stopping once the device reports at least as
            // many keys as the default profile has buttons.
            do
            {
                byte[] KeyButtonList = new byte[256];
                total = HidDevice.GetKeyIdList(ref KeyButtonList, 256);

                // 获取键参数信息
                KeyButtonIdList = KeyButtonList;
                count_++;
            } while (total < ProfileDefalut.ButtonsParam.Count && count_ < 10);

            // KeyButtonCount counts nonzero bytes in the last list read, not the total the device
            // reported, so zero gaps are skipped.
            KeyButtonCount = 0;
            foreach (byte kId in KeyButtonIdList)
            {
                if (kId != 0)
                    KeyButtonCount++;
            }
            // A list with no nonzero IDs fails the call, and the LED, battery and performance
            // steps below are then skipped.
            ret = (KeyButtonCount > 0);

            if (ret)
            {
                //写入通常显示按键到键值
                AddVirtualKey();
            }
            //-------------------------------------------------------------------------
            //  Led灯光列表
            if (ret && IsLedDevice)
            {
                // Up to 10 reads until the device reports at least one LED; zero after 10 tries
                // returns false at once.
                byte[] LedIdList = new byte[256];
                count_ = 0;
                uint totalcount;
                do
                {
                    totalcount = HidDevice.GetLedIdList(ref LedIdList, LedIdList.Length);
                    count_++;

                } while (totalcount <= 0 && count_ < 10);

                ret = (totalcount != 0);
                if (!ret)
                {
                    return ret;
                }

                // RegionList is cleared only after a successful LED ID read, so a failed read
                // leaves the previous regions in place.
                RegionList.Clear();
                for (int i = 0; i < totalcount; i++)
                {
                    TgLedRegion newLed = new TgLedRegion();
                    newLed.LedId = LedIdList[i];
                    newLed.ID = i;
                    // RegionNameLangId is indexed by region position, so it needs an entry for
                    // every LED the device reports.
                    newLed.NameId = RegionNameLangId[i];
                    List<byte> effectList = new List<byte>();
                    // ret is overwritten for each region, so after the loop it reflects only the
                    // last region's attribute read; a region whose read fails is not added to
                    // RegionList.
                    ret = HidDevice.GetLedAttribute(newLed.LedId, out newLed.LedType, out newLed.Fps, out newLed.MatrixX, out newLed.MatrixY, out effectList);
                    if (ret)
                    {
                        newLed.EffectList.Clear();
                        //筛掉硬件上有的，软件不支持
                        foreach (byte e in effectList)
                        {
                            // Keeps hardware effects 0 to 22 and 24 to 32; effect 23 and anything
                            // above 32 are dropped.
                            if (e < 23)
                            {
                                newLed.EffectList.Add(e);
                            }
                            else if (e == 25 || e == 26 || e == 27 || e == 30 || e == 31 || e == 32 || e == 24 || e == 29 || e == 28)
                            {
                                newLed.EffectList.Add(e);
                            }
                        }

                        // Without ILedV2 the device's LED type is replaced with the one from
                        // LedRegionType at the same index.
                        if (!(this is ILedV2))
                        {
                            newLed.LedType = LedRegionType[i];
                        }

                        // Dynamic parameters are set up before sorting and before the extra
                        // software effects are appended.
                        newLed.InitLedDynamicParam();
                        //排序
                        LedInterface.SortLedEffect((ILed)this, i, ref newLed.EffectList);
                        //加一些自己的效果
                        if (i == 0)
                        {
                            // Only region 0 gets the effect IDs from 128 upward, added after
                            // sorting so they stay at the end of the list.
                            newLed.EffectList.Add(128);
                            newLed.EffectList.Add(129);
                            // Some software effects are added only when their hardware counterpart
                            // is missing: 130 without 26, 132 without 27, 136 without 25, 144
                            // without 24, 145 without 28, 146 without 29.
                            if (!newLed.EffectList.Contains(26))
                            {
                                newLed.EffectList.Add(130);
                            }

                            newLed.EffectList.Add(131);
                            if (!newLed.EffectList.Contains(27))
                            {
                                newLed.EffectList.Add(132);
                            }

                            newLed.EffectList.Add(133);
                            newLed.EffectList.Add(134);
                            newLed.EffectList.Add(135);
                            if (!newLed.EffectList.Contains(25))
                            {
                                newLed.EffectList.Add(136);
                            }

                            newLed.EffectList.Add(137);
                            newLed.EffectList.Add(138);
                            if (!newLed.EffectList.Contains(24))
                            {
                                newLed.EffectList.Add(144);
                            }
                            if (!newLed.EffectList.Contains(28))
                            {
                                newLed.EffectList.Add(145);
                            }

                            if (!newLed.EffectList.Contains(29))
                            {
                                newLed.EffectList.Add(146);
                            }
                        }
                        // RegionList order matches the device's LED ID order, and ID is the index
                        // within that order.
                        RegionList.Add(newLed);


                    }
                }
            }
            //-------------------------------------------------------------------------
            //  电池参数
            if (ret && (this is IBattery))
            {
                // Battery values are read into locals and not kept here; only the call to
                // BatteryInterface.GetBattery takes place.
                IBattery device = this as IBattery;
                byte BatteryLevel = 0;
                byte BatteryVoltage = 0;
                byte BatteryState = 0;
                byte BatteryProtect = 0;
                // Runs only when key and LED reads succeeded and the device implements IBattery.
                BatteryInterface.GetBattery(device, ref BatteryLevel, ref BatteryVoltage, ref BatteryState, ref BatteryProtect);
            }


            if (ret && (this is IPerformaceInterface))
            {

                byte PerformaceStatus = 0;

                // The status is read before the cast, and its result is not checked; a failed read
                // still stores 0 on the device object.
                HidDevice.GetPerformaceStatus(ref PerformaceStatus);
                IPerformaceInterface performaceDevice = this as IPerformaceInterface;
                if (performaceDevice != null)
                {
                    performaceDevice.PerformaceStatus = PerformaceStatus;
                }
            }


            // True only when keys were found and, for LED devices, the last region's attributes
            // were read.
            return (ret);
        }
        #endregion

        /// <summary>
        /// Empty here; the three-argument constructor calls it, so subclasses can set up layout
        /// data at construction.
        /// </summary>
        protected virtual void Initialize()
        {

        }

        #region Keyboard::CopyHardWare 方法/被克隆的设备获取硬件参数
        /// <summary>
        /// KeyButtonList,
        /// RegionList
        /// 
        /// 被克隆的设备获取硬件参数
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        public override bool CopyHardWare(DeviceBase device)
        {
            // Only another TgKeyboard can be copied; any other device returns false without
            // changing state.
            TgKeyboard item = device as TgKeyboard;

            if (item == null)
            {
                return (false);
            }

            //-------------------------------------------------------------------------
            //  键列表
            KeyButtonCount = item.KeyButtonCount;
            // KeyButtonCount is already overwritten before this check, so a source with zero keys
            // leaves this device at zero too.
            if (KeyButtonCount == 0)
                return (false);

            Array.Clear(KeyButtonIdList, 0, KeyButtonIdList.Length);

            // Copies KeyButtonCount bytes of both the ID list and IsVirtual; bool elements are one
            // byte each, so the count matches elements. This device's IsVirtual must already be
            // allocated.
            Buffer.BlockCopy(item.KeyButtonIdList, 0, KeyButtonIdList, 0, (int)KeyButtonCount);
            Buffer.BlockCopy(item.IsVirtual, 0, IsVirtual, 0, (int)KeyButtonCount);

            bool ret = true;
            //-------------------------------------------------------------------------
            //  Led灯光列表
            if (IsLedDevice)
            {
                ret = (item.RegionList.Count > 0);
                if (!ret)
                {
                    return ret;
                }

                // The new list holds the same TgLedRegion objects as the source, so changes to one
                // device's regions show on the other.
                RegionList = new List<TgLedRegion>(item.RegionList);
            }
            return (ret);
        }
        #endregion
        #region Keyboard::GetMemorryProfile 方法/获取板载配置
        /// <summary>
        /// 获取板载配置
        /// </summary>
        /// <param name="selId"></param>
        /// <param name="profile"></param>
        /// <returns></returns>
        public override bool GetMemorryProfile(int selId, out ProfileBase profile)
        {
            // Slots below MAX_MEMORY_PROFILE map to device profile selId + 1; any other slot reads
            // device profile 1.
            bool IsOnboard = (selId < MAX_MEMORY_PROFILE);

            // For example, with MAX_MEMORY_PROFILE 3, selId 0 gives profile 1 and selId 2 gives
            // profile 3, while selId 5 gives profile 1 and is marked not onboard.
            byte profileId = (byte)(IsOnboard ? (selId + 1) : 1);
            DebugString($"========================> 配置文件ID:{profileId}");
            //----------------------------------------------------------------------------------------------
            //  读取配置文件名
            //----------------------------------------------------------------------------------------------
            byte[] profileName = new byte[121];
            // The name buffer holds at most 121 bytes; real_len is the number of bytes the device
            // returned and bounds the decode below.
            uint real_len = HidDevice.GetProfileName(profileId, ref profileName, (byte)profileName.Length);

            string name = "";
            if (real_len > 0)
            {
                // A leading zero byte means the UTF-16 name is big-endian.
                if (profileName[0] != 0) //utf16
                    name = Encoding.Unicode.GetString(profileName, 0, (int)real_len);
                else
                    name = Encoding.BigEndianUnicode.GetString(profileName, 0, (int)real_len);

            }

            // An empty or unreadable name becomes "Profile " followed by the device profile
            // number.
            if ("" == name) //utf16
            {
                name = $"Profile {profileId}";
            }

            //----------------------------------------------------------------------------------------------
            //  读取键灯矩阵参数
            //----------------------------------------------------------------------------------------------
            bool ret;
            // The created profile is cast to TgKeyboardProfile; CreateProfile must return that
            // type or the next call fails on a null profile.
            profile = CreateProfile(selId, profileId, name, IsOnboard);
            TgKeyboardProfile profiles = profile as TgKeyboardProfile;

            // Key assignments are read with the hardware list from GetHardWare, so that must have
            // run first.
            ret = GetKeyFunctionParamList(KeyButtonCount, KeyButtonIdList, profileId, ref profiles.ButtonsParam, ref profiles.FnButtonsParam);

            // LED parameters are read only after the key assignments succeeded.
            if (ret && IsSupportLed)
            {
                LedInterface.GetLedParam<TgKeyboard>(this, profileId, ref profiles.LedParams);
            }
            return (ret);

        }



        /// <summary>
        /// 获取所有的板载配置
        /// </summary>
        /// <param name="memProfiles"></param>
        /// <returns></returns>
        public override void GetMemorryProfiles(out ObservableCollection<ProfileBase> memProfiles)
        {
            memProfiles = new ObservableCollection<ProfileBase>();
            uint total;
            byte[] profLids;
            // GetProfileIdList fills profLids; zero profiles leaves an empty collection and skips
            // the Win/Mac status read.
            total = GetProfileIdList(out profLids);
            if (total <= 0)
            {
                return;
            }

            for (int i = 0; i < total; i++)
            {
                byte[] profileName = new byte[121];
                // The name decode and fallback match GetMemorryProfile, but the fallback uses the
                // device profile ID.
                uint real_len = HidDevice.GetProfileName(profLids[i], ref profileName, (byte)profileName.Length);

                string name = "";
                if (real_len > 0)
                {
                    if (profileName[0] != 0) //utf16
                        name = Encoding.Unicode.GetString(profileName, 0, (int)real_len);
                    else
                        name = Encoding.BigEndianUnicode.GetString(profileName, 0, (int)real_len);
                }

                if ("" == name) //utf16
                {
                    name = $"Profile {profLids[i]}";
                }

                // Collection position i becomes the profile's ID, while profLids[i] is the device
                // profile number used for every read.
                TgKeyboardProfile memProfile = CreateProfile(i, profLids[i], name, true) as TgKeyboardProfile;

                // The first failed key read stops the method: the collection keeps only earlier
                // profiles and IsWinLock and IsMacMode are not refreshed.
                if (!GetKeyFunctionParamList(KeyButtonCount, KeyButtonIdList, profLids[i], ref memProfile.ButtonsParam, ref memProfile.FnButtonsParam))
                {
                    return;
                }


                if (IsSupportLed)
                {
                    LedInterface.GetLedParam<TgKeyboard>(this, profLids[i], ref memProfile.LedParams);
                }

                memProfiles.Add(memProfile);
            }

            // Both flags stay false when the device does not support Win lock, so they clear any
            // earlier state.
            bool IsLock = false;
            bool IsMac = false;
            if (IsSuportWinLock)
            {
                GetWinMacStatus(ref IsLock, ref IsMac);
            }

            IsWinLock = IsLock;
            IsMacMode = IsMac;
        }
        #endregion GetMemorryProfile

        #region Keyboard::GetKeyFunctionParamList 获取所有按键功能
        /// <summary>
        /// 获取所有按键参数列表
        /// </summary>
        public virtual bool GetKeyFunctionParamList(uint total, byte[] id_list, byte profileId, ref List<ProfileKeyButtonParam> _listKeyParam, ref List<ProfileKeyButtonParam> _lisFnKeyParam)
        {
            // Both lists are cleared first, so a failed read leaves them shorter than total.
            _listKeyParam.Clear();
            _lisFnKeyParam.Clear();

            bool ret = false;

            // Collects the non-virtual keys for batch reading; virtual keys never go to the
            // device.
            List<byte> NewKeys = new List<byte>();
            //当键盘功能支持组合按键时，增加通用按键功能
            if (this is IMutiKeyAssign)//******此处有分支：ILevel3Key设备，多组合按键功能支持
            {
                // Virtual keys get default functions for both layers in key order; device-read
                // keys are appended after them in batch order.
                for (int i = 0; i < total; i++)
                {
                    // IsVirtual is indexed by the same position as id_list, so both must hold at
                    // least total entries.
                    if (IsVirtual[i])
                    {
                        KeyButtonUnit mouseButton = GetKeyDefaultFunction(id_list[i], 0);
                        ProfileKeyButtonParam pkp = new ProfileKeyButtonParam(id_list[i], mouseButton.FunctionId, mouseButton.Data);
                        _listKeyParam.Add(pkp);

                        KeyButtonUnit FnButton = GetKeyDefaultFunction(id_list[i], 1);
                        ProfileKeyButtonParam fnPkp = new ProfileKeyButtonParam(id_list[i], FnButton.FunctionId, FnButton.Data);
                        _lisFnKeyParam.Add(fnPkp);
                        ret = true;
                    }
                    else
                    {
                        NewKeys.Add(id_list[i]);
                    }
                }

                // The ret set by virtual keys is discarded; the result depends only on the batch
                // reads.
                ret = GetKeyAssignMultiFunc(profileId, NewKeys, 0, ref _listKeyParam);

                // Both layers are read; ret is true only when every batch of both was read.
                ret &= GetKeyAssignMultiFunc(profileId, NewKeys, 1, ref _lisFnKeyParam);
            }
            else
            {
                // Single-key path for devices without IMutiKeyAssign; each key is read for both
                // layers in turn.
                for (int i = 0; i < total; i++)
                {
                    if (IsVirtual[i])
                    {

                        KeyButtonUnit mouseButton = GetKeyDefaultFunction(id_list[i], 0);
                        ProfileKeyButtonParam pkp = new ProfileKeyButtonParam(id_list[i], mouseButton.FunctionId, mouseButton.Data);
                        _listKeyParam.Add(pkp);

                        KeyButtonUnit FnButton = GetKeyDefaultFunction(id_list[i], 1);
                        ProfileKeyButtonParam fnPkp = new ProfileKeyButtonParam(id_list[i], FnButton.FunctionId, FnButton.Data);
                        _lisFnKeyParam.Add(fnPkp);
                        ret = true;
                    }
                    else
                    {
                        //读取Normal 层按键，指向基础层，0:normal 1:FN，且只读取单键配置
                        byte FunctionType = 0;
                        byte[] Data = new byte[5];

                        // Data is reused for both layers and is passed by ref, so each
                        // ProfileKeyButtonParam must take its own copy for the entries to stay
                        // distinct.
                        ret = HidDevice.GetKeyAssign(profileId, id_list[i], 0, ref FunctionType, ref Data, Data.Length);

                        // A failed read stops the whole loop, leaving later keys out of both lists
                        // and returning false.
                        if (!ret)
                        {
                            DebugString(string.Format("Normal Layer Get_Key_Assign Fail!!!, profileId={0}, key id={1}", profileId, id_list[i]));
                            break;
                        }

                        ProfileKeyButtonParam pkp = new ProfileKeyButtonParam(id_list[i], FunctionType, Data);
                        _listKeyParam.Add(pkp);


                        //读取FN层按键，指向基础层，0:normal 1:Fn，且只读取单键配置
                        ret = HidDevice.GetKeyAssign(profileId, id_list[i], 1, ref FunctionType, ref Data, Data.Length);

                        if (!ret)
                        {
                            DebugString(string.Format("Fn Layer Get_Key_Assign Fail!!!, profileId={0}, key id={1}", profileId, id_list[i]));
                            break;
                        }

                        ProfileKeyButtonParam FnPkp = new ProfileKeyButtonParam(id_list[i], FunctionType, Data);
                        _lisFnKeyParam.Add(FnPkp);


                        // A 1-unit pause after each non-virtual key, between device requests.
                        HighPrecisionTimer.Delay2(1);
                    }
                }
            }

            return (ret);
        }

        /// <summary>
        /// Same layout as GetKeyFunctionParamList, but the batch path stops at the first failed
        /// batch and records the failed key IDs in ListKeyFailureParam or FnListKeyFailureParam.
        /// </summary>
        public virtual bool GetKeyFunctionParamListBackup(uint total, byte[] id_list, byte profileId, ref List<ProfileKeyButtonParam> _listKeyParam, ref List<ProfileKeyButtonParam> _lisFnKeyParam)
        {
            _listKeyParam.Clear();
            _lisFnKeyParam.Clear();

            bool ret = false;
            List<byte> NewKeys = new List<byte>();
            //当键盘功能支持组合按键时，增加通用按键功能
            if (this is IMutiKeyAssign)//******此处有分支：ILevel3Key设备，多组合按键功能支持
            {
                for (int i = 0; i < total; i++)
                {
                    if (IsVirtual[i])
                    {

                        KeyButtonUnit mouseButton = GetKeyDefaultFunction(id_list[i], 0);
                        ProfileKeyButtonParam pkp = new ProfileKeyButtonParam(id_list[i], mouseButton.FunctionId, mouseButton.Data);
                        _listKeyParam.Add(pkp);

                        KeyButtonUnit FnButton = GetKeyDefaultFunction(id_list[i], 1);
                        ProfileKeyButtonParam fnPkp = new ProfileKeyButtonParam(id_list[i], FnButton.FunctionId, FnButton.Data);
                        _lisFnKeyParam.Add(fnPkp);
                        ret = true;
                    }
                    else
                    {
                        NewKeys.Add(id_list[i]);
                    }
                }

                // Number of batches, rounding up: 14 keys with a batch size of 6 give 14 / 6 = 2
                // plus 1 for the remainder, so 3 batches.
                int Count = NewKeys.Count % MAX_KEYASSIGN_LEN == 0 ? NewKeys.Count / MAX_KEYASSIGN_LEN : NewKeys.Count / MAX_KEYASSIGN_LEN + 1;
                byte[] KeyIds = new byte[MAX_KEYASSIGN_LEN]; byte[] FunData = new byte[MAX_KEYASSIGN_LEN * 5]; byte[] FunctionTypes = new byte[MAX_KEYASSIGN_LEN];
                // False when the key count is not a multiple of the batch size; only then does the
                // last batch get shorter buffers.
                bool lastBatchFull = (NewKeys.Count % MAX_KEYASSIGN_LEN == 0);
                for (int j = 0; j < Count; j++)
                {
                    // For 14 keys the last batch (j = 2) holds 14 % 6 = 2 keys copied from offset
                    // 12, with buffers of 2 IDs, 2 types and 10 data bytes.
                    if ((j == Count - 1) && !lastBatchFull)
                    {
                        int lastCount = NewKeys.Count % MAX_KEYASSIGN_LEN;
                        KeyIds = new byte[lastCount]; FunData = new byte[lastCount * 5]; FunctionTypes = new byte[lastCount];
                        Array.Copy(NewKeys.ToArray(), j * MAX_KEYASSIGN_LEN, KeyIds, 0, lastCount);
                    }
                    else
                    {
                        Array.Copy(NewKeys.ToArray(), j * MAX_KEYASSIGN_LEN, KeyIds, 0, MAX_KEYASSIGN_LEN);
                    }
                    // Normal layer first; on success each key's 5 data bytes are taken from
                    // FunData at offset p * 5.
                    ret = HidDevice.GetKeyAssignMulti(profileId, KeyIds, 0, ref FunctionTypes, ref FunData);

                    string keyids = "";
                    foreach (byte k in KeyIds) { keyids += string.Format("0x{0:X2} ", k); }

                    DebugEx.DebugString($"Get Assign Multi = {ret}, key id list = {keyids}");
                    if (ret)
                    {
                        for (int p = 0; p < KeyIds.Length; p++)
                        {
                            byte[] data = new byte[5];
                            Array.Copy(FunData, p * 5, data, 0, 5);
                            ProfileKeyButtonParam pkp = new ProfileKeyButtonParam(KeyIds[p], FunctionTypes[p], data);
                            _listKeyParam.Add(pkp);

                            DebugEx.DebugString($"Normal Get Assign Success Keyid= 0x{KeyIds[p]:X2}, Func = 0x{FunctionTypes[p]:X2}, data = 【{data[0]:X2} ,{data[1]:X2} ,{data[2]:X2} ,{data[3]:X2} ,{data[4]:X2}】");
                        }
                    }
                    else
                    {
                        // Every key of the failed batch is recorded, then the loop stops, so later
                        // batches and this batch's Fn layer are not read.
                        foreach (byte keyid in KeyIds)
                        {
                            ListKeyFailureParam.Add(keyid);
                        }

                        if (!ret)
                        {
                            DebugString(string.Format(" Get_Key_Assign Fail!!!, profileId={0}", profileId));
                            break;
                        }
                    }



                    // The Fn layer reuses the same KeyIds, so both lists add keys in the same
                    // order.
                    ret = HidDevice.GetKeyAssignMulti(profileId, KeyIds, 1, ref FunctionTypes, ref FunData);
                    if (ret)
                    {
                        for (int p = 0; p < KeyIds.Length; p++)
                        {
                            byte[] data = new byte[5];
                            Array.Copy(FunData, p * 5, data, 0, 5);
                            ProfileKeyButtonParam FnPkp = new ProfileKeyButtonParam(KeyIds[p], FunctionTypes[p], data);
                            _lisFnKeyParam.Add(FnPkp);

                            DebugEx.DebugString($"FnMode Get Assign Success Keyid= 0x{KeyIds[p]:X2}, Func = 0x{FunctionTypes[p]:X2}, data = 【{data[0]:X2} ,{data[1]:X2} ,{data[2]:X2} ,{data[3]:X2} ,{data[4]:X2}】");
                        }
                    }
                    else
                    {
                        foreach (byte keyid in KeyIds)
                        {
                            FnListKeyFailureParam.Add(keyid);
                        }

                        if (!ret)
                        {
                            DebugString(string.Format(" Get_Key_Assign Fail!!!, profileId={0}", profileId));
                            break;
                        }
                    }

                    // Pauses once per batch, after both layers are read.
                    HighPrecisionTimer.Delay2(1);
                }



            }
            else
            {
                for (int i = 0; i < total; i++)
                {
                    if (IsVirtual[i])
                    {

                        KeyButtonUnit mouseButton = GetKeyDefaultFunction(id_list[i], 0);
                        ProfileKeyButtonParam pkp = new ProfileKeyButtonParam(id_list[i], mouseButton.FunctionId, mouseButton.Data);
                        _listKeyParam.Add(pkp);

                        KeyButtonUnit FnButton = GetKeyDefaultFunction(id_list[i], 1);
                        ProfileKeyButtonParam fnPkp = new ProfileKeyButtonParam(id_list[i], FnButton.FunctionId, FnButton.Data);
                        _lisFnKeyParam.Add(fnPkp);
                        ret = true;
                    }
                    else
                    {
                        //读取Normal 层按键，指向基础层，0:normal 1:FN，且只读取单键配置
                        byte FunctionType = 0;
                        byte[] Data = new byte[5];

                        ret = HidDevice.GetKeyAssign(profileId, id_list[i], 0, ref FunctionType, ref Data, Data.Length);

                        if (!ret)
                        {
                            DebugString(string.Format("Normal Layer Get_Key_Assign Fail!!!, profileId={0}, key id={1}", profileId, id_list[i]));
                            break;
                        }

                        ProfileKeyButtonParam pkp = new ProfileKeyButtonParam(id_list[i], FunctionType, Data);
                        _listKeyParam.Add(pkp);


                        //读取FN层按键，指向基础层，0:normal 1:Fn，且只读取单键配置
                        ret = HidDevice.GetKeyAssign(profileId, id_list[i], 1, ref FunctionType, ref Data, Data.Length);

                        if (!ret)
                        {
                            DebugString(string.Format("Fn Layer Get_Key_Assign Fail!!!, profileId={0}, key id={1}", profileId, id_list[i]));
                            break;
                        }

                        ProfileKeyButtonParam FnPkp = new ProfileKeyButtonParam(id_list[i], FunctionType, Data);
                        _lisFnKeyParam.Add(FnPkp);


                        HighPrecisionTimer.Delay2(1);
                    }
                }
            }

            return (ret);
        }

        /// <summary>
        /// Reads assignments for newKeys on one layer in batches and appends them to listKeyParam.
        /// It returns false when newKeys is empty, since no batch runs and ret stays false.
        /// </summary>
        public bool GetKeyAssignMultiFunc(byte profileId, List<byte> newKeys, byte lawyer, ref List<ProfileKeyButtonParam> listKeyParam)
        {
            bool ret = false;
            bool batchFailed = false;
            // Rounds up; for example 12 keys give 2 full batches and 13 keys give 3, the last
            // holding 1 key.
            int Count = newKeys.Count % MAX_KEYASSIGN_LEN == 0 ? newKeys.Count / MAX_KEYASSIGN_LEN : newKeys.Count / MAX_KEYASSIGN_LEN + 1;
            // Full-size buffers are reused across full batches; only a short last batch gets new
            // buffers sized to its key count.
            byte[] KeyIds = new byte[MAX_KEYASSIGN_LEN]; byte[] FunData = new byte[MAX_KEYASSIGN_LEN * 5]; byte[] FunctionTypes = new byte[MAX_KEYASSIGN_LEN];
            bool lastBatchFull = (newKeys.Count % MAX_KEYASSIGN_LEN == 0);
            for (int j = 0; j < Count; j++)
            {
                // Full batches copy 6 IDs from offset j * 6, overwriting the previous batch's IDs.
                if ((j == Count - 1) && !lastBatchFull)
                {
                    int lastCount = newKeys.Count % MAX_KEYASSIGN_LEN;
                    KeyIds = new byte[lastCount]; FunData = new byte[lastCount * 5]; FunctionTypes = new byte[lastCount];
                    Array.Copy(newKeys.ToArray(), j * MAX_KEYASSIGN_LEN, KeyIds, 0, lastCount);
                }
                else
                {
                    Array.Copy(newKeys.ToArray(), j * MAX_KEYASSIGN_LEN, KeyIds, 0, MAX_KEYASSIGN_LEN);
                }
                // The last argument selects the layer; GetKeyFunctionParamList passes 0 for normal
                // and 1 for Fn.
                ret = HidDevice.GetKeyAssignMulti(profileId, KeyIds, lawyer, ref FunctionTypes, ref FunData);

                // The key name string for the debug line is built from KeyUnitArray; it is not
                // used beyond logging.
                string keyids = "";
                foreach (byte kid in KeyIds)
                {
                    foreach (KeyUnit kul in KeyUnitArray)
                    {
                        if (kid == kul.Id)
                        {
                            keyids += $"{kul.KeyString}, ";
                        }
                    }
                }

                DebugEx.DebugString($"{(lawyer == 1 ? "Fn" : "Normal")} Get Assign Multi = {ret}, key id list = {keyids}");

                // A failed batch adds nothing, so the list is shorter than newKeys, and the
                // result is false. Later batches are still read.
                if (ret)
                {
                    for (int p = 0; p < KeyIds.Length; p++)
                    {
                        byte[] data = new byte[5];
                        Array.Copy(FunData, p * 5, data, 0, 5);
                        ProfileKeyButtonParam pkp = new ProfileKeyButtonParam(KeyIds[p], FunctionTypes[p], data);
                        listKeyParam.Add(pkp);
                        DebugEx.DebugString($" Get Assign Success Keyid= 0x{KeyIds[p]:X2}, Func = 0x{FunctionTypes[p]:X2}, data = 【{data[0]:X2} ,{data[1]:X2} ,{data[2]:X2} ,{data[3]:X2} ,{data[4]:X2}】,FnMode = {(lawyer == 1 ? "Fn" : "Normal")}");
                    }
                }
                else
                {
                    if (!ret)
                    {
                        DebugString(string.Format(" Get_Key_Assign Fail!!!, profileId={0}", profileId));
                    }
                    batchFailed = true;
                }

                HighPrecisionTimer.Delay2(1);
            }

            // ret alone reflects only the last batch, so batchFailed also catches a failure in an
            // earlier batch.
            return (ret && !batchFailed);
        }
        #endregion

        #region Keyboard::SetKeyButtonFunction 方法/储存按键功能到当前配置
        /// <summary>
        /// 储存按键值
        /// </summary>
        public override bool SetKeyButtonFunction(KeyButtonParamBase Param, bool saveImmediately = false)
        {
            // Without a current profile nothing changes and false is returned.
            if (CurrentProfile == null)
            {
                return false;
            }

            // sel_fn_layer picks the list, and Param.ID indexes it, so ID must be a valid position
            // in that list.
            List<ProfileKeyButtonParam> listKeyButtonParam = ((sel_fn_layer == 0) ? (CurrentProfile.ButtonsParam) : (CurrentProfile.FnButtonsParam));
            int id = Param.ID;

            listKeyButtonParam[id].FunctionId = Param.FunctionId;
            listKeyButtonParam[id].KeyId = Param.KeyId;
            listKeyButtonParam[id].Context = string.Format("{0}", Param.Context);
            listKeyButtonParam[id].Name = string.Format("{0}", Param.Name);
            listKeyButtonParam[id].CopyParam(Param.Data);
            // Both backups are refreshed before any device write, so they hold the edit even if
            // the write then fails.
            ObscProfileBackup[sel_profile_id] = this.Clone(CurrentProfile);
            BackupHarddiskProfile(sel_profile_id, CurrentProfile);

            // A profile kept only on disk reports success without touching the device.
            if (!CurrentProfile.IsOnBoard)
            {
                return true;
            }
            bool ret;

            // When the new function cannot be stored, the key's default function for this layer is
            // written to the device instead, while the profile keeps the edited value.
            if (IsUnstorability(Param.ToKeyButtonParam(), CurrentProfile))
            {

                KeyButtonUnit normal_key = GetKeyDefaultFunction(Param.KeyId, sel_fn_layer);
                ret = HidDevice.SetKeyAssign(sel_profile, normal_key.KeyId, sel_fn_layer, normal_key.FunctionId, normal_key.Data, normal_key.Data.Length);//12,13-15
            }
            else
            {

                ret = HidDevice.SetKeyAssign(sel_profile, (byte)Param.KeyId, sel_fn_layer, Param.FunctionId, Param.Data, Param.Data.Length);//12,13-15
            }

            return (ret);
        }

        /// <summary>
        /// Same steps as the overload above, but with an explicit profile and layer instead of
        /// CurrentProfile and sel_fn_layer, and no null check on the profile.
        /// </summary>
        public override bool SetKeyButtonFunction(KeyButtonParamBase Param, ProfileBase profile, byte layer, bool saveImmediately = false)
        {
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
            bool ret;
            
            if (IsUnstorability(Param.ToKeyButtonParam(), profile))
            {
                KeyButtonUnit normal_key = GetKeyDefaultFunction(Param.KeyId, layer);
                ret = HidDevice.SetKeyAssign(profile.ProfileId, normal_key.KeyId, layer, normal_key.FunctionId, normal_key.Data, normal_key.Data.Length);//12,13-15
            }
            else
            {

                ret = HidDevice.SetKeyAssign(profile.ProfileId, (byte)Param.KeyId, layer, Param.FunctionId, Param.Data, Param.Data.Length);//12,13-15
            }

            return (ret);
        }

        /// <summary>
        /// Updates the profile list and both backups like SetKeyButtonFunction, but never writes to
        /// the device and always returns true.
        /// </summary>
        public bool SaveKeyButtonFunction(KeyButtonParamBase Param, ProfileBase profile, byte layer)
        {
            List<ProfileKeyButtonParam> listKeyButtonParam = ((layer == 0) ? (profile.ButtonsParam) : (profile.FnButtonsParam));
            int id = Param.ID;

            listKeyButtonParam[id].FunctionId = Param.FunctionId;
            listKeyButtonParam[id].KeyId = Param.KeyId;
            listKeyButtonParam[id].Context = string.Format("{0}", Param.Context);
            listKeyButtonParam[id].Name = string.Format("{0}", Param.Name);
            listKeyButtonParam[id].CopyParam(Param.Data);
            ObscProfileBackup[profile.ID] = this.Clone(profile);
            BackupHarddiskProfile(profile.ID, profile);

            return true;
        }
        #endregion SetKeyButtonFunction

        #region Keyboard::SaveMemorryProfileFunction 方法/写入指定配置
        /// <summary>
        /// 将配置写入设备
        /// </summary>
        /// <param name="Param"></param>
        public override bool SaveMemorryProfileFunction(ProfileBase Param)
        {
            // Param must be a TgKeyboardProfile; the lists below are read through this cast.
            TgKeyboardProfile device = Param as TgKeyboardProfile;

            bool ret = true;

            if (HidDevice != null)
            {
                // Here macLockId uses 0xe3 and winLockId uses 0xe2, and both indexes feed only the
                // skip rule in the normal-layer loop.
                int macLockId = GetKeyIndex(0xe3); //lgui
                int winLockId = GetKeyIndex(0xe2); //lalt

                byte[] Data = new byte[5];
                byte funId = 0;

                int index_ = 0;
                //写入非Fn层
                foreach (ProfileKeyButtonParam keyParam in device.ButtonsParam)  //row by row
                {
                    // Unstorable functions write the key's default normal-layer function, without
                    // first reading what the device holds.
                    if (IsUnstorability(keyParam.ToKeyButtonParam(), device))
                    {
                        KeyButtonUnit normal_key = GetKeyDefaultFunction(keyParam.KeyId, 0);
                        ret = HidDevice.SetKeyAssign(Param.ProfileId, normal_key.KeyId, 0, normal_key.FunctionId, normal_key.Data, normal_key.Data.Length);//12
                    }
                    else
                    {
                        // Reads the device's current assignment so that only keys whose function
                        // or data differ are written.
                        ret = HidDevice.GetKeyAssign(Param.ProfileId, (byte)keyParam.KeyId, 0, ref funId, ref Data, 5);
                        if (ret)
                        {
                            // A key that already matches the device is left alone and ret keeps
                            // the successful read result.
                            if (funId != keyParam.FunctionId || !EqualsBytes(keyParam.Data, Data))
                            {
                                // When Win lock is supported and Mac mode is on, the two lock key
                                // indexes are not written; in every other case a differing key is
                                // written.
                                if (!(IsSuportWinLock && IsMacMode) || (index_ != macLockId && index_ != winLockId))
                                {
                                    ret = HidDevice.SetKeyAssign(Param.ProfileId, (byte)keyParam.KeyId, 0, keyParam.FunctionId, keyParam.Data, keyParam.Data.Length);//12
                                }
                            }
                        }
                    }
                     
                    index_++;
                    // The first failed read or write ends the normal layer; the Fn loop still
                    // runs, and its first key resets ret.
                    if (!ret)
                    {
                        break;
                    }

                }

                // The Fn layer uses the same read-compare-write steps, but has no lock key
                // exception.
                foreach (ProfileKeyButtonParam keyParam in device.FnButtonsParam)  //row by row
                {
                    if (IsUnstorability(keyParam.ToKeyButtonParam(), device))
                    {
                        KeyButtonUnit fun_key = GetKeyDefaultFunction(keyParam.KeyId, 1);
                        ret = HidDevice.SetKeyAssign(Param.ProfileId, fun_key.KeyId, 1, fun_key.FunctionId, fun_key.Data, fun_key.Data.Length);//12
                    }
                    else
                    {
                        ret = HidDevice.GetKeyAssign(Param.ProfileId, (byte)keyParam.KeyId, 1, ref funId, ref Data, 5);
                        if (ret)
                        {
                            if (funId != keyParam.FunctionId || !EqualsBytes(keyParam.Data, Data))
                            {
                                ret = HidDevice.SetKeyAssign(Param.ProfileId, (byte)keyParam.KeyId, 1, keyParam.FunctionId, keyParam.Data, keyParam.Data.Length);//12
                            }
                        }
                    }

                    if (!ret)
                    {
                        break;
                    }

                }

                if (ret && IsLedDevice)
                {
                    foreach (ProfileLedParam LedParam in device.LedParams)
                    {
                        byte effect = LedParam.ActiveEffect;
                        // Effects from 128 upward exist only in software; the default profile's
                        // effect for the region at the same list position is sent instead.
                        if (effect >= 128)
                        {
                            effect = ProfileDefalut.LedParams[device.LedParams.IndexOf(LedParam)].ActiveEffect;
                        }

                        // Effect 26 always goes out with Flag 0, and the flag is also changed in
                        // the profile.
                        if (effect == 26)
                        {
                            LedParam.Flag = 0x00;
                        }

                        // Brightness is set only after the effect write succeeds; a failure in
                        // either stops the LED loop.
                        ret = HidDevice.SetLedEffect(Param.ProfileId, LedParam.RegionId, effect, LedParam.Flag, LedParam.Speed, LedParam.ColorList);
                        if (ret)
                        {
                            ret = HidDevice.SetLedBrigtness(Param.ProfileId, LedParam.RegionId, LedParam.Brightness);
                        }

                        if (!ret)
                        {
                            break;
                        }
                    }
                }
            }

            return (ret);
        }

        /// <summary>
        /// Writes only entries that differ from profileOnboard, with no device reads; both profiles
        /// must list keys and LED regions in the same order and length.
        /// </summary>
        public override bool SaveMemorryProfileFunction(ProfileBase profile, ProfileBase profileOnboard)
        {
            bool ret = true;

            if (HidDevice != null)
            {
                int index_ = 0;

                //写入非Fn层
                foreach (ProfileKeyButtonParam keyParam in profile.ButtonsParam)  //row by row
                {
                    // Entries equal to the onboard copy are skipped and ret keeps its last value.
                    if (!profileOnboard.ButtonsParam[index_].Compare(keyParam))
                    {
                        if (IsUnstorability(keyParam.ToKeyButtonParam(), profile))
                        {
                            KeyButtonUnit normal_key = GetKeyDefaultFunction(keyParam.KeyId, 0);
                            ret = HidDevice.SetKeyAssign(profile.ProfileId, normal_key.KeyId, 0, normal_key.FunctionId, normal_key.Data, normal_key.Data.Length);//12
                        }
                        else
                        {
                            ret = HidDevice.SetKeyAssign(profile.ProfileId, (byte)keyParam.KeyId, 0, keyParam.FunctionId, keyParam.Data, keyParam.Data.Length);//12
                        }
                    }

                    index_++;
                    if (!ret)
                    {
                        break;
                    }

                }

                // The index is reset because the Fn list is compared against
                // profileOnboard.FnButtonsParam from its start.
                index_ = 0;
                foreach (ProfileKeyButtonParam keyParam in profile.FnButtonsParam)  //row by row
                {
                    if (!profileOnboard.FnButtonsParam[index_].Compare(keyParam))
                    {
                        if (IsUnstorability(keyParam.ToKeyButtonParam(), profile))
                        {
                            KeyButtonUnit fun_key = GetKeyDefaultFunction(keyParam.KeyId, 1);
                            ret = HidDevice.SetKeyAssign(profile.ProfileId, fun_key.KeyId, 1, fun_key.FunctionId, fun_key.Data, fun_key.Data.Length);//12
                        }
                        else
                        {
                            ret = HidDevice.SetKeyAssign(profile.ProfileId, (byte)keyParam.KeyId, 1, keyParam.FunctionId, keyParam.Data, keyParam.Data.Length);//12
                        }
                    }

                    index_++;
                    if (!ret)
                    {
                        break;
                    }

                }

                if (ret && IsLedDevice)
                {
                    foreach (ProfileLedParam ledParam in profile.LedParams)
                    {

                        // The onboard LED entry is found by the region's position, as ID is 0 after
                        // loading from XML, so the onboard LedParams list needs as many entries.
                        ProfileLedParam onboardLedParam = profileOnboard.LedParams[profile.LedParams.IndexOf(ledParam)];

                        // An unchanged region is skipped; a changed one is written with the same
                        // effect mapping and Flag rule as the single-profile overload.
                        if (!ledParam.Compare(onboardLedParam))
                        {
                            byte effect = ledParam.ActiveEffect;
                            if (effect >= 128)
                            {
                                effect = ProfileDefalut.LedParams[profile.LedParams.IndexOf(ledParam)].ActiveEffect;
                            }

                            if (effect == 26)
                            {
                                ledParam.Flag = 0x00;
                            }

                            ret = HidDevice.SetLedEffect(profile.ProfileId, ledParam.RegionId, effect, ledParam.Flag, ledParam.Speed, ledParam.ColorList);
                            if (ret)
                            {
                                ret = HidDevice.SetLedBrigtness(profile.ProfileId, ledParam.RegionId, ledParam.Brightness);
                            }
                        }

                        if (!ret)
                        {
                            break;
                        }
                    }
                }
            }

            return (ret);
        }
        #endregion

        /// <summary>
        /// Swaps the normal-layer functions of the two keys found by GetKeyIndex in the selected
        /// profile and stores them through SetKeyButtonFunction, which writes to the device for
        /// onboard profiles.
        /// </summary>
        public virtual void WinMacSwitch()
        {
            int selId = sel_profile_id;
            int macLockId = GetKeyIndex(0xe3); //lgui
            int winLockId = GetKeyIndex(0xe2); //lalt


            ProfileBase subProfile = ObscProfiles[selId];
            ProfileKeyButtonParam tmp = new ProfileKeyButtonParam();
            // The two entries are taken by reference from the profile list, so the Copy calls
            // below change the profile directly.
            ProfileKeyButtonParam lguiParam = subProfile.ButtonsParam[macLockId];
            ProfileKeyButtonParam laltParam = subProfile.ButtonsParam[winLockId];

            tmp.Copy(lguiParam);
            lguiParam.Copy(laltParam);
            laltParam.Copy(tmp);

            // When Copy carries KeyId along, these two assignments put each slot's original KeyId
            // back, so only the function and data trade places.
            laltParam.KeyId = lguiParam.KeyId;
            lguiParam.KeyId = tmp.KeyId;

            //先交换结构的值在切换模式否则软件无法区分数据

            KeyButtonParamBase key1 = new KeyButtonParamBase(macLockId, lguiParam.KeyId, lguiParam.FunctionId, lguiParam.Data, this, false, false);
            // Each entry is saved under its own list index, so the profile and device assignment
            // follow the swap.
            SetKeyButtonFunction(key1, subProfile, 0);
            KeyButtonParamBase key2 = new KeyButtonParamBase(winLockId, laltParam.KeyId, laltParam.FunctionId, laltParam.Data, this, false, false);
            SetKeyButtonFunction(key2, subProfile, 0);

        }

        /// <summary>
        /// Returns the device call's result; the flags are set even when the call fails, from
        /// whatever the status bytes hold.
        /// </summary>
        public virtual bool GetWinMacStatus(ref bool isLock, ref bool isMac)
        {
            byte LockStatus = 0;
            byte MacState = 0;

            bool ret = HidDevice.GetWinLockAndMacStatus(ref LockStatus, ref MacState);

            // A status byte counts as on only when it equals 0x01; any other value reads as off.
            isLock = LockStatus == 0x01;
            isMac = MacState == 0x01;

            return (ret);
        }

        /// <summary>
        /// Swaps the two keys' functions only when the requested Mac mode differs from the
        /// profile's, and saves through SaveKeyButtonFunction, so the device is never written here.
        /// </summary>
        public virtual void SetWinMacStatus(bool isLock, bool isMac, ref ProfileBase profile)
        {
            //通过切换Mac模式，需要修改右ALT键和左GUI键的值
            int macLockId = GetKeyIndex(0xe3); //lgui
            int winLockId = GetKeyIndex(0xe2); //lalt

            ProfileKeyButtonParam tmp = new ProfileKeyButtonParam();
            ProfileKeyButtonParam lguiParam = profile.ButtonsParam[macLockId];
            ProfileKeyButtonParam laltParam = profile.ButtonsParam[winLockId];
            // Both branches set the profile flag and IsMacMode together, so the UI property
            // follows the profile.
            if (isMac)
            {
                // Switching into Mac mode swaps the entries; asking for Mac mode again only
                // refreshes the backups.
                if (!profile.IsMacMode)
                {
                    profile.IsMacMode = IsMacMode = true;
                    tmp.Copy(lguiParam);
                    lguiParam.Copy(laltParam);
                    laltParam.Copy(tmp);

                    laltParam.KeyId = lguiParam.KeyId;
                    lguiParam.KeyId = tmp.KeyId;
                    KeyButtonParamBase key1 = new KeyButtonParamBase(macLockId, lguiParam.KeyId, lguiParam.FunctionId, lguiParam.Data, this, false, false);
                    // SaveKeyButtonFunction also clones the profile into the backups, so the
                    // second call leaves the backup with both swapped keys.
                    SaveKeyButtonFunction(key1, profile, 0);
                    KeyButtonParamBase key2 = new KeyButtonParamBase(winLockId, laltParam.KeyId, laltParam.FunctionId, laltParam.Data, this, false, false);
                    SaveKeyButtonFunction(key2, profile, 0);
                }
                else
                {
                    // No swap here, so calling with the same mode twice does not undo the first
                    // swap.
                    profile.IsMacMode = IsMacMode = true;
                    ObscProfileBackup[profile.ID] = this.Clone(profile);
                    BackupHarddiskProfile(profile.ID, profile);
                }
            }
            else
            {
                if (profile.IsMacMode)
                {
                    profile.IsMacMode = IsMacMode = false;

                    // The entries are fetched again before swapping back; the result matches the
                    // references taken above.
                    lguiParam = profile.ButtonsParam[macLockId];
                    laltParam = profile.ButtonsParam[winLockId];
                    tmp.Copy(lguiParam);
                    lguiParam.Copy(laltParam);
                    laltParam.Copy(tmp);

                    laltParam.KeyId = lguiParam.KeyId;
                    lguiParam.KeyId = tmp.KeyId;

                    KeyButtonParamBase key1 = new KeyButtonParamBase(macLockId, lguiParam.KeyId, lguiParam.FunctionId, lguiParam.Data, this, false, false);
                    SaveKeyButtonFunction(key1, profile, 0);
                    KeyButtonParamBase key2 = new KeyButtonParamBase(winLockId, laltParam.KeyId, laltParam.FunctionId, laltParam.Data, this, false, false);
                    SaveKeyButtonFunction(key2, profile, 0);
                   
                }
                else
                {
                    profile.IsMacMode = IsMacMode = false;
                    ObscProfileBackup[profile.ID] = this.Clone(profile);
                    BackupHarddiskProfile(profile.ID, profile);
                }
            }

            
        }


        #region Keyboard::LoadKeyboardValue 方法/设置面板键位

        #region Keyboard::得到解析的HID键盘值
        /// <summary>
        /// 得到解析的HID键盘值
        /// </summary>
        public override HidKeyParameter GetHidKeyParam(byte[] values)
        {
            // A first byte of 0x4d is ignored: key ID -1, not pressed, value 0, and
            // PreHidButtonFlag is left unchanged.
            if (values[0] == 0x4d)
            {
                return new HidKeyParameter(-1,  false, 0);
            }

            int id = 0;
            bool pressed = false;
            int inputData = 0;

            // Packs the report little-endian into one int, so bytes {0x04, 0x05} give 0x0504; this
            // packed value is compared with the previous report.
            for(int i=0; i<values.Length;i++)
                inputData |= values[i] << (i * 8);

            // A first byte of 0x40 with second byte 0 means only that key remains held; with a
            // nonzero second byte, another key joined it.
            if (values[0] == 0x40)  // Fn键按键，1 or 2
            { 
                if (values[1] == 0x00) // 1
                {
                    // No earlier report: the 0x40 key itself was pressed.
                    if (PreHidButtonFlag == 0x00)
                    {
                        pressed = true;
                        id = 0x40;
                    }
                    else
                    {
                        
                        pressed = false;
                        // Otherwise the other key was released; for a previous 0x0440, XOR with
                        // 0x40 gives 0x0400, shifted down to 0x04.
                        id = PreHidButtonFlag ^ 0x40;
                        while ((id & 0xff00) != 0)
                        { 
                            id >>= 8;
                        }
                    }
                }
                else if (PreHidButtonFlag == 0x40)  //values[i] = 2 值得到0x0040按键
                {
                    pressed = true;
                    // Previous report was 0x40 alone, so the new key is pressed; for example
                    // 0x0440 XOR 0x40 is 0x0400, and shifting until the low byte is nonzero gives
                    // 0x04.
                    id = inputData ^ PreHidButtonFlag;
                    while ((id & 0xff) == 0)
                    {
                        id >>= 8;
                    }

                }
            }
            else if(values[0] != 0)
            {
                // From an empty previous report, the first byte is a new press.
                if (PreHidButtonFlag == 0x00)
                {
                    pressed = true;
                    id = values[0];
                }
                else
                {
                    // Otherwise it is a release: the report matches the previous one shifted right
                    // by whole bytes; if no shift matches, id stays 0.
                    for (int i = 0; i < 4; ++i)
                    {
                        if (inputData == (PreHidButtonFlag >> i * 8))
                        { 
                            // Previous 0x0504 with report 0x05 matches at one byte: 0x0500 XOR
                            // 0x0504 gives 0x04, the released key.
                            id = inputData << i * 8 ^ PreHidButtonFlag;
                            break;
                        }  
                    }

                }
            }
            else if (PreHidButtonFlag == 0x40)
            {
                // All keys released after the 0x40 key was the only one held.
                pressed = false;
                id = 0x40;
            }
            else
            {
                // An all-zero report releases the last key; for example a previous 0x0504 shifts
                // down to 0x05.
                id = PreHidButtonFlag;
                while ((id & 0xff00) != 0)
                {
                    id >>= 8;
                }
            }

            // The packed report is saved for the next call, so reports must reach this method in
            // order.
            PreHidButtonFlag = inputData;

            
            // The decoded value is mapped to a key ID through HidKeyMap; unmapped values give key
            // ID -1.
            return new HidKeyParameter(HidValueToKeyId(id),  pressed, id);
        }
        #endregion

        /// <summary>
        /// True only while the last report held exactly the 0x40 byte alone and IsFnButtonPressed
        /// is set.
        /// </summary>
        public override bool CheckHidData(byte[] values)
        {
            return (PreHidButtonFlag == 0x40 && IsFnButtonPressed);

        }

        #endregion

        /// <summary>
        /// Lays path strings out row by row in a matrix_y by matrix_x grid and returns a list with
        /// that single grid; more than matrix_x * matrix_y entries runs past the grid and throws.
        /// </summary>
        public static List<string[,]> GetPathData(List<SavePathParam> savePathParams, int matrix_x, int matrix_y)
        {
            List<string[,]> savePathStrings = new List<string[,]>();

            string[,] keyPathData = new string[matrix_y, matrix_x];

            int row = 0;
            for (int i = 0; i < savePathParams.Count; i++)
            {
                // A new row starts every matrix_x entries; with matrix_x = 3, entries 0 to 2 fill
                // row 0 and entry 3 goes to row 1, column 0.
                if (i > 0 && i% matrix_x == 0)
                {
                    row++;
                }

                // Cells with no entry stay null when the list is shorter than the grid.
                keyPathData[row, i % matrix_x] = savePathParams[i].PathData;
            }

            savePathStrings.Add(keyPathData);

            return savePathStrings;
        }

        public virtual bool IsSupportReport => false;

        public virtual Dictionary<int, int> KeyboardReport
        {
            get
            {
                return null;
            }
        }

        #region Keyboard::各灯光类型矩阵
        /// <summary>
        /// 普通灯光效果SOCD模式下的灯光矩阵
        /// </summary>
        public List<int> GetEmojiMatrixIds(int id)
        {
            // Any id other than 0, 1 or 2 leaves listId empty and returns an empty list.
            List<int> result = new List<int>();
            List<Int32> listId = new List<Int32>();

            if (id == 0)
            {
                listId = _ledLoveMatrix;
            }
            else if (id == 1)
            {
                listId = _ledStarMatrix;
            }
            else if (id == 2)
            {
                listId = _ledMoonMatrix;
            }

            // Results follow the pattern list order; a matrix ID found at several positions in
            // MatrixIds adds each position, and one not found adds nothing.
            foreach (int matrixId in listId)
            {
                for (int j = 0; j < MatrixIds.Length; j++)
                {
                    if (matrixId == MatrixIds[j])
                    {
                        result.Add(j);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// 爱心（2心跳）灯光效果SOCD模式下的灯光矩阵
        /// </summary>
        public override List<int> LedLoveMatrix => GetEmojiMatrixIds(0);

        /// <summary>
        /// 星星（星光）灯光效果SOCD模式下的灯光矩阵
        /// </summary>
        public override List<int> LedStarMatrix => GetEmojiMatrixIds(1);

        /// <summary>
        /// 月亮（流光）灯光效果SOCD模式下的灯光矩阵
        /// </summary>
        public override List<int> LedMoonMatrix => GetEmojiMatrixIds(2);
        #endregion

        /// <summary>
        /// TG极速参数设置
        /// </summary>
        /// <param name="keyLabelParam"></param>
        /// <param name="id"></param>
        /// <param name="keyId"></param>
        /// <param name="keyParam"></param>
        /// <param name="pageIndex"></param>
        public virtual void SetKeyLabelParam(KeyTravelLabelParam keyLabelParam, int id, int keyId, TgTravelKeyParam keyParam, int pageIndex)
        {
            // Builds the label of a travel-settings key with its string, screen position and
            // TgTravelKeyParam for the given page.
            keyLabelParam.SetKeyLabelParamTg(keyId, GetKeyString(keyId), this, 0, 2, keyParam,pageIndex, GetKeyPosition(keyId));
        }

        public virtual List<KeyTravelLabelParam> KeyTravelToLabelParam(int pageIndex)
        {
           List<KeyTravelLabelParam> listResult = new List<KeyTravelLabelParam>();
            {
                //   KeyButtonList  KeyId --> Key.KeyId KeyId
                //
                //  KeyString --> GetKeyString(Key.KeyId)
                //

                int count = KeyUnitArray.Length;

                for (int i = 0; i < count; i++)
                {
                    KeyTravelLabelParam key = new KeyTravelLabelParam();
                    // Skips key units with Id 0, Value 0, or a position that is not exactly two
                    // points.
                    if (KeyUnitArray[i].Id == 0 || KeyUnitArray[i].PositionPoints.Count!= 2 || KeyUnitArray[i].Value == 0)
                    {
                        continue;
                    }
                    key.KeyId = KeyUnitArray[i].Id;

                    // Only keys with an entry in TgTravelParam.TgTravelKeyParams get a label; the
                    // first matching entry is used.
                    foreach (TgTravelKeyParam item in TgTravelParam.TgTravelKeyParams)
                    {
                        if (item.KeyId == key.KeyId)
                        {
                            SetKeyLabelParam(key, i, key.KeyId, item, pageIndex);
                            listResult.Add(key);
                            break;
                        }
                    }  
                }
            }
            return listResult;
        }

        /// <summary>
        /// TG专用转换API(传入HID传输的Value值转换为设备端的KeyId)
        /// </summary>
        /// <param name="usageId">设备Hid传输UsageId值</param>
        /// <returns></returns>
        public override byte GetTgKeyIdByUsageId(byte usageId)
        {
            // Returns 0 when no key unit has this usage ID, and for the first match only when
            // several share it.
            byte result = 0;
            foreach (KeyUnit item in KeyUnitArray)
            {
                if (usageId == item.Value)
                {
                    result = item.Id;
                    break;
                }
            }

            return result;
        }

        public byte GetTgUsageIdByKeyId(byte keyId)
        {
            // Inverse of GetTgKeyIdByUsageId; 0 means no key unit has this ID.
            byte result = 0;
            foreach (KeyUnit item in KeyUnitArray)
            {
                if (keyId == item.Id)
                {
                    result = item.Value;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        ///设备是否支持报导率设置
        /// </summary>
        public virtual bool IsSupportReportChange => false;

        //TG键盘针对SOCD参数下标操作
        public virtual int SOCDNums => 13;

        #region 获取TG特殊键下标功能位置   SOCD模式单独处理
        /// <summary>
        /// 6个按键（shift，lctrl，space，alt，1，ralt）
        /// </summary>
        /// <param name="MatrixIds"></param>
        /// <param name="MiddleKeyCode"></param>
        /// <returns></returns>
        public virtual List<KeyPosition> GetMiddleKeyRowColumn(Int32[] MatrixIds, List<Int32> MiddleKeyCode)
        {
            // Works on a list copy of MatrixIds so IndexOf can find positions.
            List<Int32> listTmp = new List<Int32>();
            listTmp = MatrixIds.ToList();
            // Assumes the device implements ILed and has at least one region; region 0's MatrixY
            // sets the column size.
            TgLedRegion ledRegion = (this as ILed).RegionList[0];

            foreach (int item in MiddleKeyCode)//most 6
            {
                foreach (int matrixId in listTmp)//127
                {
                    if (item == matrixId)
                    {
                        KeyPosition position = new KeyPosition();
                        // Row is the code's first position in MiddleKeyCode, so duplicate codes
                        // share a Row.
                        position.Row = MiddleKeyCode.IndexOf(item);//列的下标

                        int matrixIndex = listTmp.IndexOf(matrixId);
                        // For matrixIndex at least MatrixY, matrixIndex % (MatrixY * column) equals matrixIndex %
                        // MatrixY. For example, MatrixY = 6 and matrixIndex = 14 gives column 2.
                        int column = matrixIndex / ledRegion.MatrixY;

                        if (column == 0)
                        {
                            // matrixIndex below MatrixY is used as is; for example MatrixY 6 and
                            // matrixIndex 4 give Column 4.
                            position.Column = matrixIndex;
                        }
                        else
                        {
                            position.Column = matrixIndex % (ledRegion.MatrixY * column);
                        }

                        // Each call appends and returns the shared field, so callers that repeat
                        // it must clear the list first.
                        middleKeypositions.Add(position);
                        break;

                    }
                }
            }
            return middleKeypositions;
        }

        /// <summary>
        /// 首尾列的6个按键（1，z，lctrl，alt，0，rctrl）
        /// </summary>
        /// <param name="MatrixIds"></param>
        /// <param name="FirstColumnKeys"></param>
        /// <param name="LastColumnKeys"></param>
        public virtual void GetFirstLastKeyRowColumn(Int32[] MatrixIds, List<Int32> FirstColumnKeys, List<Int32> LastColumnKeys)
        {
            // Same position rule as GetMiddleKeyRowColumn, applied to both lists and stored in
            // firstColumnKeypositions and lastColumnKeypositions, neither cleared here.
            List<Int32> listTmp = new List<Int32>();
            listTmp = MatrixIds.ToList();
            TgLedRegion ledRegion = (this as ILed).RegionList[0];

            foreach (int item in FirstColumnKeys)//most 6
            {
                foreach (int matrixId in listTmp)//127
                {
                    if (item == matrixId)
                    {
                        KeyPosition position = new KeyPosition();
                        // Row is the key's first position in FirstColumnKeys; Column is
                        // matrixIndex reduced by MatrixY as in the middle-key method.
                        position.Row = FirstColumnKeys.IndexOf(item);//列的下标

                        int matrixIndex = listTmp.IndexOf(matrixId);
                        int column = matrixIndex / ledRegion.MatrixY;

                        if (column == 0)
                        {
                            position.Column = matrixIndex;
                        }
                        else
                        {
                            position.Column = matrixIndex % (ledRegion.MatrixY * column);
                        }

                        firstColumnKeypositions.Add(position);
                        break;

                    }
                }
            }

            // In LastColumnKeys, both entries of 0 get Row 0 through IndexOf, and each adds a
            // position when 0 is in MatrixIds.
            foreach (int item in LastColumnKeys)//most 6
            {
                foreach (int matrixId in listTmp)//127
                {
                    if (item == matrixId)
                    {
                        KeyPosition position = new KeyPosition();
                        position.Row = LastColumnKeys.IndexOf(item);//列的下标

                        int matrixIndex = listTmp.IndexOf(matrixId);
                        int column = matrixIndex / ledRegion.MatrixY;

                        if (column == 0)
                        {
                            position.Column = matrixIndex;
                        }
                        else
                        {
                            position.Column = matrixIndex % (ledRegion.MatrixY * column);
                        }

                        lastColumnKeypositions.Add(position);
                        break;

                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// 键盘键列数据,按灯光矩阵排序
        /// </summary>
        public static KeyIdString[] KEY_ID_STRING_ARRAY = new KeyIdString[]
        {
                new KeyIdString( 0, "NUL"),
                new KeyIdString( 1, "ESC"),
                new KeyIdString( 2, "F1"),
                new KeyIdString( 3, "F2"),
                new KeyIdString( 4, "F3"),
                new KeyIdString( 5, "F4"),
                new KeyIdString( 6, "F5"),
                new KeyIdString( 7, "F6"),
                new KeyIdString( 8, "F7"),
                new KeyIdString( 9, "F8"),
                new KeyIdString( 10, "F9"),
                new KeyIdString( 11, "F10"),
                new KeyIdString( 12, "F11"),
                new KeyIdString( 13, "F12"),
                new KeyIdString( 14, "PrintScreen"),
                new KeyIdString( 15, "Scroll Lock"),
                new KeyIdString( 16, "Pause Break"),
                new KeyIdString( 17, "`"),
                new KeyIdString( 18, "1"),
                new KeyIdString( 19, "2"),
                new KeyIdString( 20, "3"),
                new KeyIdString( 21, "4"),
                new KeyIdString( 22, "5"),
                new KeyIdString( 23, "6"),
                new KeyIdString( 24, "7"),
                new KeyIdString( 25, "8"),
                new KeyIdString( 26, "9"),
                new KeyIdString( 27, "0"),
                new KeyIdString( 28, "-"),
                new KeyIdString( 29, "="),
                new KeyIdString( 30, "JP1"),
                new KeyIdString( 31, "Backspace"),
                new KeyIdString( 32, "Insert"),
                new KeyIdString( 33, "Home"),
                new KeyIdString( 34, "Page Up"),
                new KeyIdString( 35, "Num Lock"),
                new KeyIdString( 36, "Num /"),
                new KeyIdString( 37, "Num *"),
                new KeyIdString( 38, "Num -"),
                new KeyIdString( 39, "Tab"),
                new KeyIdString( 40, "Q"),
                new KeyIdString( 41, "W"),
                new KeyIdString( 42, "E"),
                new KeyIdString( 43, "R"),
                new KeyIdString( 44, "T"),
                new KeyIdString( 45, "Y"),
                new KeyIdString( 46, "U"),
                new KeyIdString( 47, "I"),
                new KeyIdString( 48, "O"),
                new KeyIdString( 49, "P"),
                new KeyIdString( 50, "["),
                new KeyIdString( 51, "]"),
                new KeyIdString( 52, "\\"),
                new KeyIdString( 53, "Delete"),
                new KeyIdString( 54, "End"),
                new KeyIdString( 55, "Page Down"),
                new KeyIdString( 56, "Num 7"),
                new KeyIdString( 57, "Num 8"),
                new KeyIdString( 58, "Num 9"),
                new KeyIdString( 59, "Num +"),
                new KeyIdString( 60, "Caps Lock"),
                new KeyIdString( 61, "A"),
                new KeyIdString( 62, "S"),
                new KeyIdString( 63, "D"),
                new KeyIdString( 64, "F"),
                new KeyIdString( 65, "G"),
                new KeyIdString( 66, "H"),
                new KeyIdString( 67, "J"),
                new KeyIdString( 68, "K"),
                new KeyIdString( 69, "L"),
                new KeyIdString( 70, ";"),
                new KeyIdString( 71, "'"),
                new KeyIdString( 72, "EU1"),
                new KeyIdString( 73, "Enter"),
                new KeyIdString( 74, "Num 4"),
                new KeyIdString( 75, "Num 5"),
                new KeyIdString( 76, "Num 6"),
                new KeyIdString( 77, "BZ2"),
                new KeyIdString( 78, "Left Shift"),
                new KeyIdString( 79, "EU2"),
                new KeyIdString( 80, "Z"),
                new KeyIdString( 81, "X"),
                new KeyIdString( 82, "C"),
                new KeyIdString( 83, "V"),
                new KeyIdString( 84, "B"),
                new KeyIdString( 85, "N"),
                new KeyIdString( 86, "M"),
                new KeyIdString( 87, ","),
                new KeyIdString( 88, "."),
                new KeyIdString( 89, "/"),
                new KeyIdString( 90, "JP2"),
                new KeyIdString( 91, "Right Shift"),
                new KeyIdString( 92, "Up Arrow"),
                new KeyIdString( 93, "Num 1"),
                new KeyIdString( 94, "Num 2"),
                new KeyIdString( 95, "Num 3"),
                new KeyIdString( 96, "Num Enter"),
                new KeyIdString( 97, "Left Ctrl"),
                new KeyIdString( 98, "Left Win"),
                new KeyIdString( 99, "Left Alt"),
                new KeyIdString( 100, "KR2"),
                new KeyIdString( 101, "JP3"),
                new KeyIdString( 102, "Space"),
                new KeyIdString( 103, "JP4"),
                new KeyIdString( 104, "KR1"),
                new KeyIdString( 105, "JP5"),
                new KeyIdString( 106, "Right Alt"),
                new KeyIdString( 107, "Fn"),
                new KeyIdString( 108, "Menu"),
                new KeyIdString( 109, "Right Ctrl"),
                new KeyIdString( 110, "Left Arrow"),
                new KeyIdString( 111, "Down Arrow"),
                new KeyIdString( 112, "Right Arrow"),
                new KeyIdString( 113, "Num 0"),
                new KeyIdString( 114, "Num Delete"),
                //130-147
                new KeyIdString( 130, "V01 Vendor Key 01"),
                new KeyIdString( 131, "V02 Vendor Key 02"),
                new KeyIdString( 132, "V03 Vendor Key 03"),
                new KeyIdString( 133, "V04 Vendor Key 04"),
                new KeyIdString( 134, "V05 Vendor Key 05"),
                new KeyIdString( 135, "V06 Vendor Key 06"),
                new KeyIdString( 136, "V07 Vendor Key 07"),
                new KeyIdString( 137, "V08 Vendor Key 08"),
                new KeyIdString( 138, "V09 Vendor Key 09"),
                new KeyIdString( 139, "V10 Vendor Key 10"),
                new KeyIdString( 140, "V11 Vendor Key 11"),
                new KeyIdString( 141, "V12 Vendor Key 12"),
                new KeyIdString( 142, "V13 Vendor Key 13"),
                new KeyIdString( 143, "V14 Vendor Key 14"),
                new KeyIdString( 144, "V15 Vendor Key 15"),
                new KeyIdString( 145, "V16 Vendor Key 16"),
                new KeyIdString( 146, "V17 Vendor Key 17"),
                new KeyIdString( 147, "V18 Vendor Key 18"),
                new KeyIdString( 150, "M01 Macro Key 01"),
                new KeyIdString( 151, "M02 Macro Key 02"),
                new KeyIdString( 152, "M03 Macro Key 03"),
                new KeyIdString( 153, "M04 Macro Key 04"),
                new KeyIdString( 154, "M05 Macro Key 05"),
                new KeyIdString( 155, "M06 Macro Key 06"),
                new KeyIdString( 156, "M07 Macro Key 07"),
                new KeyIdString( 157, "M08 Macro Key 08"),
                new KeyIdString( 158, "M09 Macro Key 09"),
                new KeyIdString( 159, "M10 Macro Key 10"),
                new KeyIdString( 160, "M11 Macro Key 11"),
                new KeyIdString( 161, "M12 Macro Key 12"),
                new KeyIdString( 162, "M13 Macro Key 13"),
                new KeyIdString( 163, "M14 Macro Key 14"),
                new KeyIdString( 164, "M15 Macro Key 15"),
                new KeyIdString( 165, "M16 Macro Key 16"),
                new KeyIdString( 170, "Mute"),
                new KeyIdString( 171, "Vol +"),
                new KeyIdString( 172, "Vol -"),
                new KeyIdString( 173, "Player"),
                new KeyIdString( 174, "Calculator"),
                new KeyIdString( 189, "Play/Pause")

        };

        /// <summary>
        /// Row and Column of a key, filled by the SOCD position helpers: Row is the key's index in
        /// its code list and Column is derived from its matrix index.
        /// </summary>
        public struct KeyPosition
        {
            public int Row;         //键行块号
            public int Column;      //键列块号
        }
    }
}
