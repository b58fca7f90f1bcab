/*
 * Models a keyboard device on top of CommonDevice and translates between the key identifiers it
 * uses: matrix values in KeyUnitArray, key ids, positions in the default profile's button lists,
 * positions in MatrixIds, and display text from KEY_ID_STRING_ARRAY. Every lookup is a linear scan
 * that stops at the first match. GetKeyIndex returns -1 on a miss, while GetKeyValue, GetKeyString
 * and GetMatrixId fall back to index 0. Per-key state lives in 256-slot arrays indexed directly by
 * a byte key id. Default functions are read from clones of ProfileDefalut's normal or Fn list. The
 * Win lock and Mac mode flags raise PropertyChanged only when their value changes, and
 * CreateProfile produces the CommonKeyboardProfile type declared at the end.
 */
using config;
using BelteTor.Helpers;
using LangLibrary;
using System;
using System.Collections.Generic;
using System.Windows;
using ToolLibrary;

namespace BelteTor
{
    /// <summary>
    /// KeyUnitArray and MatrixIds return empty arrays in this class and are virtual. With this
    /// class alone, GetKeyIndex returns -1 and GetMatrixId returns 0 for any input.
    /// </summary>
    public class CommonKeyboard : CommonDevice, IKeyboard
    {
        /// <summary>
        /// Backing field for KeyButtonCount, which stores and returns the value without any check.
        /// </summary>
        private uint _keyButtonCount;
        /// <summary>
        /// Private and written in this class only by the IsWinLock setter, so each change made
        /// through the class raises a notification.
        /// </summary>
        private bool _isWinLock;
        /// <summary>
        /// Written in this class only by the IsMacMode setter, which raises PropertyChanged on a
        /// real change.
        /// </summary>
        private bool _isMacMode;
        /// <summary>
        /// Has 256 slots, one for each possible byte value, so any key id held in a byte can index
        /// it directly without a range check.
        /// </summary>
        private byte[] _keyButtonIdList = new byte[256];
        /// <summary>
        /// Has one flag per byte key id. For example, the id 0x6B from the name table addresses
        /// slot 107.
        /// </summary>
        private bool[] _keyFnState = new bool[256];
        /// <summary>
        /// Has one pressed flag per byte key id. It is replaced only through the IsPressed setter.
        /// </summary>
        private bool[] _isPressed = new bool[256];
        /// <summary>
        /// Starts empty, and nothing in this class assigns it, so KeyUnitArray stays empty unless
        /// the property is overridden.
        /// </summary>
        private KeyUnit[] _keyUnitArray = new KeyUnit[0];
        /// <summary>
        /// Has one flag per byte key id. It is exposed as the array itself through KeyFirstDown.
        /// </summary>
        private bool[] _keyFirstDown = new bool[256];
        /// <summary>
        /// Holds key ids 0x00 to 0x72, then 0x82 to 0x93, 0x96 to 0xA5 and 0xAA to 0xAC; ids in the
        /// gaps have no entry, and GetKeyString then returns the 0x00 text.
        /// </summary>
        public readonly KeyIdString[] KEY_ID_STRING_ARRAY = new KeyIdString[]{new KeyIdString(0x00 , "NUL"),
                                                                                          new KeyIdString(0x01 , "ESC"),
                                                                                          new KeyIdString(0x02 , "F1"),
                                                                                          new KeyIdString(0x03 , "F2"),
                                                                                          new KeyIdString(0x04 , "F3"),
                                                                                          new KeyIdString(0x05 , "F4"),
                                                                                          new KeyIdString(0x06 , "F5"),
                                                                                          new KeyIdString(0x07 , "F6"),
                                                                                          new KeyIdString(0x08 , "F7"),
                                                                                          new KeyIdString(0x09 , "F8"),
                                                                                          new KeyIdString(0x0A , "F9"),
                                                                                          new KeyIdString(0x0B , "F10"),
                                                                                          new KeyIdString(0x0C , "F11"),
                                                                                          new KeyIdString(0x0D , "F12"),
                                                                                          new KeyIdString(0x0E , "PrintScreen"),
                                                                                          new KeyIdString(0x0F , "Scroll Lock"),
                                                                                          new KeyIdString(0x10 , "Pause Break"),
                                                                                          new KeyIdString(0x11 , "`"),
                                                                                          new KeyIdString(0x12 , "1"),
                                                                                          new KeyIdString(0x13 , "2"),
                                                                                          new KeyIdString(0x14 , "3"),
                                                                                          new KeyIdString(0x15 , "4"),
                                                                                          new KeyIdString(0x16 , "5"),
                                                                                          new KeyIdString(0x17 , "6"),
                                                                                          new KeyIdString(0x18 , "7"),
                                                                                          new KeyIdString(0x19 , "8"),
                                                                                          new KeyIdString(0x1A , "9"),
                                                                                          new KeyIdString(0x1B , "0"),
                                                                                          new KeyIdString(0x1C , "-"),
                                                                                          new KeyIdString(0x1D , "="),
                                                                                          new KeyIdString(0x1E , "JP1"),
                                                                                          new KeyIdString(0x1F , "Backspace"),
                                                                                          new KeyIdString(0x20 , "Insert"),
                                                                                          new KeyIdString(0x21 , "Home"),
                                                                                          new KeyIdString(0x22 , "Page Up"),
                                                                                          new KeyIdString(0x23 , "Num Lock"),
                                                                                          new KeyIdString(0x24 , "Num /"),
                                                                                          new KeyIdString(0x25 , "Num *"),
                                                                                          new KeyIdString(0x26 , "Num -"),
                                                                                          new KeyIdString(0x27 , "Tab"),
                                                                                          new KeyIdString(0x28 , "Q"),
                                                                                          new KeyIdString(0x29 , "W"),
                                                                                          new KeyIdString(0x2A , "E"),
                                                                                          new KeyIdString(0x2B , "R"),
                                                                                          new KeyIdString(0x2C , "T"),
                                                                                          new KeyIdString(0x2D , "Y"),
                                                                                          new KeyIdString(0x2E , "U"),
                                                                                          new KeyIdString(0x2F , "I"),
                                                                                          new KeyIdString(0x30 , "O"),
                                                                                          new KeyIdString(0x31 , "P"),
                                                                                          new KeyIdString(0x32 , "["),
                                                                                          new KeyIdString(0x33 , "]"),
                                                                                          new KeyIdString(0x34 , "\\"),
                                                                                          new KeyIdString(0x35 , "Delete"),
                                                                                          new KeyIdString(0x36 , "End"),
                                                                                          new KeyIdString(0x37 , "Page Down"),
                                                                                          new KeyIdString(0x38 , "Num 7"),
                                                                                          new KeyIdString(0x39 , "Num 8"),
                                                                                          new KeyIdString(0x3A , "Num 9"),
                                                                                          new KeyIdString(0x3B , "Num +"),
                                                                                          new KeyIdString(0x3C , "Caps Lock"),
                                                                                          new KeyIdString(0x3D , "A"),
                                                                                          new KeyIdString(0x3E , "S"),
                                                                                          new KeyIdString(0x3F , "D"),
                                                                                          new KeyIdString(0x40 , "F"),
                                                                                          new KeyIdString(0x41 , "G"),
                                                                                          new KeyIdString(0x42 , "H"),
                                                                                          new KeyIdString(0x43 , "J"),
                                                                                          new KeyIdString(0x44 , "K"),
                                                                                          new KeyIdString(0x45 , "L"),
                                                                                          new KeyIdString(0x46 , ";"),
                                                                                          new KeyIdString(0x47 , "'"),
                                                                                          new KeyIdString(0x48 , "EU1"),
                                                                                          new KeyIdString(0x49 , "Enter"),
                                                                                          new KeyIdString(0x4A , "Num 4"),
                                                                                          new KeyIdString(0x4B , "Num 5"),
                                                                                          new KeyIdString(0x4C , "Num 6"),
                                                                                          new KeyIdString(0x4D , "BZ2"),
                                                                                          new KeyIdString(0x4E , "Left Shift"),
                                                                                          new KeyIdString(0x4F , "EU2"),
                                                                                          new KeyIdString(0x50 , "Z"),
                                                                                          new KeyIdString(0x51 , "X"),
                                                                                          new KeyIdString(0x52 , "C"),
                                                                                          new KeyIdString(0x53 , "V"),
                                                                                          new KeyIdString(0x54 , "B"),
                                                                                          new KeyIdString(0x55 , "N"),
                                                                                          new KeyIdString(0x56 , "M"),
                                                                                          new KeyIdString(0x57 , ","),
                                                                                          new KeyIdString(0x58 , "."),
                                                                                          new KeyIdString(0x59 , "/"),
                                                                                          new KeyIdString(0x5A , "JP2"),
                                                                                          new KeyIdString(0x5B , "Right Shift"),
                                                                                          new KeyIdString(0x5C , "Up Arrow"),
                                                                                          new KeyIdString(0x5D , "Num 1"),
                                                                                          new KeyIdString(0x5E , "Num 2"),
                                                                                          new KeyIdString(0x5F , "Num 3"),
                                                                                          new KeyIdString(0x60 , "Num Enter"),
                                                                                          new KeyIdString(0x61 , "Left Ctrl"),
                                                                                          new KeyIdString(0x62 , "Left Win"),
                                                                                          new KeyIdString(0x63 , "Left Alt"),
                                                                                          new KeyIdString(0x64 , "KR2"),
                                                                                          new KeyIdString(0x65 , "JP3"),
                                                                                          new KeyIdString(0x66 , "Space"),
                                                                                          new KeyIdString(0x67 , "JP4"),
                                                                                          new KeyIdString(0x68 , "KR1"),
                                                                                          new KeyIdString(0x69 , "JP5"),
                                                                                          new KeyIdString(0x6A , "Right Alt"),
                                                                                          new KeyIdString(0x6B , "Fn"),
                                                                                          new KeyIdString(0x6C , "Menu"),
                                                                                          new KeyIdString(0x6D , "Right Ctrl"),
                                                                                          new KeyIdString(0x6E , "Left Arrow"),
                                                                                          new KeyIdString(0x6F , "Down Arrow"),
                                                                                          new KeyIdString(0x70 , "Right Arrow"),
                                                                                          new KeyIdString(0x71 , "Num 0"),
                                                                                          new KeyIdString(0x72 , "Num Delete"),
                                                                                          new KeyIdString(0x82 , "V01 Vendor Key 01"),
                                                                                          new KeyIdString(0x83 , "V02 Vendor Key 02"),
                                                                                          new KeyIdString(0x84 , "V03 Vendor Key 03"),
                                                                                          new KeyIdString(0x85 , "V04 Vendor Key 04"),
                                                                                          new KeyIdString(0x86 , "V05 Vendor Key 05"),
                                                                                          new KeyIdString(0x87 , "V06 Vendor Key 06"),
                                                                                          new KeyIdString(0x88 , "V07 Vendor Key 07"),
                                                                                          new KeyIdString(0x89 , "V08 Vendor Key 08"),
                                                                                          new KeyIdString(0x8A , "V09 Vendor Key 09"),
                                                                                          new KeyIdString(0x8B , "V10 Vendor Key 10"),
                                                                                          new KeyIdString(0x8C , "V11 Vendor Key 11"),
                                                                                          new KeyIdString(0x8D , "V12 Vendor Key 12"),
                                                                                          new KeyIdString(0x8E , "V13 Vendor Key 13"),
                                                                                          new KeyIdString(0x8F , "V14 Vendor Key 14"),
                                                                                          new KeyIdString(0x90 , "V15 Vendor Key 15"),
                                                                                          new KeyIdString(0x91 , "V16 Vendor Key 16"),
                                                                                          new KeyIdString(0x92 , "V17 Vendor Key 17"),
                                                                                          new KeyIdString(0x93 , "V18 Vendor Key 18"),
                                                                                          new KeyIdString(0x96 , "M01 Macro Key 01"),
                                                                                          new KeyIdString(0x97 , "M02 Macro Key 02"),
                                                                                          new KeyIdString(0x98 , "M03 Macro Key 03"),
                                                                                          new KeyIdString(0x99 , "M04 Macro Key 04"),
                                                                                          new KeyIdString(0x9A , "M05 Macro Key 05"),
                                                                                          new KeyIdString(0x9B , "M06 Macro Key 06"),
                                                                                          new KeyIdString(0x9C , "M07 Macro Key 07"),
                                                                                          new KeyIdString(0x9D , "M08 Macro Key 08"),
                                                                                          new KeyIdString(0x9E , "M09 Macro Key 09"),
                                                                                          new KeyIdString(0x9F , "M10 Macro Key 10"),
                                                                                          new KeyIdString(0xA0 , "M11 Macro Key 11"),
                                                                                          new KeyIdString(0xA1 , "M12 Macro Key 12"),
                                                                                          new KeyIdString(0xA2 , "M13 Macro Key 13"),
                                                                                          new KeyIdString(0xA3 , "M14 Macro Key 14"),
                                                                                          new KeyIdString(0xA4 , "M15 Macro Key 15"),
                                                                                          new KeyIdString(0xA5 , "M16 Macro Key 16"),
                                                                                          new KeyIdString(0xAA , "Mute"),
                                                                                          new KeyIdString(0xAB , "Vol +"),
                                                                                          new KeyIdString(0xAC , "Vol -")};
        /// <summary>
        /// Starts empty and is never reassigned here, so MatrixIds yields no entries unless it is
        /// overridden.
        /// </summary>
        private int[] _matrixIds = new int[0];

        /// <summary>
        /// 无参数构造
        /// </summary>
        public CommonKeyboard()
            : base()
        {
            // Runs after base() completes, so it replaces any device type the base constructor
            // set.
            DevType = DeviceType.Keyboard;
        }

        /// <summary>
        /// 按键数量
        /// </summary>
        public uint KeyButtonCount
        {
            // Returns the stored count, which is only as accurate as the last value assigned.
            get { return _keyButtonCount; }
            set { _keyButtonCount = value; }
        }
        /// <summary>
        /// The setter swaps the whole array reference and does not check its length, so a shorter
        /// array makes indexing by a key id above its length throw IndexOutOfRangeException.
        /// </summary>
        public byte[] KeyButtonIdList
        {
            // Returns the array itself rather than a copy, so writes through the result change
            // this keyboard's list.
            get { return _keyButtonIdList; }
            set { _keyButtonIdList = value; }
        }
        /// <summary>
        /// The setter has the same behaviour as KeyButtonIdList: it takes any array without
        /// checking its length.
        /// </summary>
        public bool[] KeyFnState
        {
            // Returns the live array, so setting an element changes this keyboard's Fn state
            // directly.
            get { return _keyFnState; }
            set { _keyFnState = value; }
        }
        /// <summary>
        /// Callers share the returned array with this object, so marking a key pressed needs no
        /// setter call.
        /// </summary>
        public bool[] IsPressed
        {
            get { return _isPressed; }
            set { _isPressed = value; }
        }

        /// <summary>
        /// 按键矩阵值数组
        /// </summary>
        public virtual KeyUnit[] KeyUnitArray
        {
            // Has no setter, so the table can only change by overriding this property.
            get { return _keyUnitArray; }
        }

        /// <summary>
        /// 可以加入Windows锁的产品 true is supported.
        /// </summary>
        public virtual bool IsSuportWinLock
        {
            // Returns false in this class. The IsWinLock setter does not consult this flag, so the
            // lock can still be toggled.
            get { return false; }
        }

        /// <summary>
        /// get keybutton index
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public int GetKeyIndex(int value)
        {
            // Two steps: first find the KeyUnit whose Value matches, then find the default-profile
            // position of that unit's Id.
            int keyButtonIndex = -1;
            // Scans KeyUnitArray in order, so when two units share a Value the lower index wins.
            for (int i = 0; i < KeyUnitArray.Length; i++)
            {
                if (KeyUnitArray[i].Value == value)
                {
                    // At this point keyButtonIndex is a KeyUnitArray position. It becomes a
                    // profile position only if the second search succeeds.
                    keyButtonIndex = i;
                    break;
                }
            }
            // keyIndex holds the unit's Id, not a position. For example, if unit 3 has Value 0x2A
            // and Id 0x28, a value of 0x2A leads to a search for KeyId 0x28.
            var keyIndex = 0;
            // This block is skipped when no unit matched, which keeps the -1 result.
            if (keyButtonIndex >= 0)
            {
                keyIndex = KeyUnitArray[keyButtonIndex].Id;
                // Counts positions in ButtonsParam in enumeration order, so it equals the matching
                // entry's index when the loop breaks.
                int count2 = 0;
                // Enumerates the live default list rather than a clone. This is safe here only
                // because the loop just reads KeyId.
                foreach (var keyData in ProfileDefalut.ButtonsParam)
                {
                    if (keyIndex == keyData.KeyId)
                    {
                        // If the unit's Id is not in the default profile, the KeyUnitArray index
                        // from the first search is returned unchanged, so the result is not always
                        // a profile position.
                        keyButtonIndex = count2;
                        break;
                    }
                    // Increments only on entries that do not match, so on a match count2 is that
                    // entry's zero-based position.
                    count2++;
                }
            }

            // -1 means no KeyUnit has this value.
            return keyButtonIndex;
        }

        /// <summary>
        /// 获取按键指定图层的默认参数
        /// </summary>
        /// <param name="keyId">指定的按键值</param>
        /// <param name="layer">键鼠指定层, 0: normal; 1: fn</param>
        /// <returns></returns>
        public KeyButtonUnit GetKeyDefaultFunction(int keyId, byte layer)
        {
            // A new unit is built for each call, so callers can change the result without touching
            // the default profile.
            KeyButtonUnit kbu = new KeyButtonUnit();
            // The cast keeps only the low byte, while the search below compares the full int
            // keyId. A keyId of 257 therefore stores KeyId 1 but is looked up as 257.
            kbu.KeyId = (byte)keyId;
            List<ProfileKeyButtonParam> defaultKeyButtonParams;
            // Only a layer of 0 selects the normal list; every other value, not only 1, selects
            // the Fn list.
            if (layer == 0)
            {
                // Works on a clone, so reading the defaults cannot change ProfileDefalut.
                defaultKeyButtonParams = this.Clone(ProfileDefalut.ButtonsParam);
            }
            else
            {
                // Clones the Fn-layer defaults for the same reason as the normal layer: the loop
                // must not alias ProfileDefalut's entries.
                defaultKeyButtonParams = this.Clone(ProfileDefalut.FnButtonsParam);
            }
            // If no default entry has this key id, the unit returns with only KeyId set, and
            // FunctionId and Data keep KeyButtonUnit's initial values.
            foreach (var keyButtonParam in defaultKeyButtonParams)
            {
                // The first entry with a matching KeyId supplies the function, so later duplicates
                // are ignored.
                if (keyButtonParam.KeyId == keyId)
                {
                    kbu.FunctionId = keyButtonParam.FunctionId;
                    // Both Data arrays must hold at least 5 bytes or BlockCopy throws
                    // ArgumentException.
                    System.Buffer.BlockCopy(keyButtonParam.Data, 0, kbu.Data, 0, 5);
                    break;
                }
            }
            // The result is a single unit even when the key exists in neither default list.
            return kbu;
        }

        /// <summary>
        /// 转换报告值为KeyId
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public int HidValueToKeyId(int value)
        {
            // Returns -1 for every input value.
            return -1;
        }

        /// <summary>
        /// 取得功能列表資訊
        /// </summary>
        public void GetFunctionParam()
        {
        }

        /// <summary>
        /// 更新功能列表資訊
        /// </summary>
        public void RefreshFunctionParam()
        {
        }

        /// <summary>
        /// 获取按键对应的匹配值
        /// </summary>
        /// <param name="keyId"></param>
        /// <returns></returns>
        public virtual byte GetKeyValue(int keyId)
        {
            // An unmatched keyId falls back to index 0 and returns the first unit's value. If
            // KeyUnitArray is empty, as the base class leaves it, the lookup throws
            // IndexOutOfRangeException.
            int index = 0;
            // Compares Id, the reverse of GetKeyIndex's first search, which compares Value.
            for (int i = 0; i < KeyUnitArray.Length; i++)
            {
                // The first unit with this Id wins, so duplicate Ids after it are never reached.
                if (KeyUnitArray[i].Id == keyId)
                {
                    index = i;
                    break;
                }
            }
            // Returns the unit's byte Value, so the result is always in 0..255.
            return KeyUnitArray[index].Value;
        }

        /// <summary>
        /// win锁
        /// </summary>
        /// <returns></returns>
        public bool IsWinLock
        {
            // Returns the stored flag without consulting IsSuportWinLock.
            get { return _isWinLock; }
            set
            {
                // PropertyChanged fires only on a real change, so setting the same value again
                // never notifies bindings.
                if (value != _isWinLock)
                {
                    _isWinLock = value;
                    NotifyPropertyChanged("IsWinLock");
                }
            }
        }

        /// <summary>
        /// Mac模式
        /// </summary>
        public bool IsMacMode
        {
            // Reads the backing field directly and raises no notification.
            get { return _isMacMode; }
            set
            {
                // Uses the same change-only rule as IsWinLock, so assigning the current value
                // raises nothing.
                if (value != _isMacMode)
                {
                    _isMacMode = value;
                    // The string must match the property name exactly, or bindings listening for
                    // IsMacMode are not refreshed.
                    NotifyPropertyChanged("IsMacMode");
                }
            }
        }

        /// <summary>
        /// 蛇矩阵产生warn后,第一次按下后,驱动返回值
        /// </summary>
        public bool[] KeyFirstDown
        {
            // Returns the live 256-slot array, so elements set by callers are seen by every other
            // reader.
            get { return _keyFirstDown; }
            // Replaces the whole array without checking its length.
            set { _keyFirstDown = value; }
        }

        /// <summary>
        /// 依Profile Instance 列表創立鍵盤記憶體
        /// </summary>
        /// <param name="_id"></param>
        /// <param name="_profileId"></param>
        /// <param name="_name"></param>
        /// <param name="_isOnBoard"></param>
        /// <returns></returns>
        public override ProfileBase CreateProfile(int _id, byte _profileId, string _name, bool _isOnBoard)
        {
            // Passes only the id, profile id and name to the three-argument constructor, which
            // then calls SetDefaultParam on the new profile.
            return new CommonKeyboardProfile(_id, _profileId, _name);
        }

        /// <summary>
        /// 依據來源Profile複製新增Profile
        /// </summary>
        /// <param name="src"></param>
        /// <returns></returns>
        public override ProfileBase CreateProfile(ProfileBase src)
        {
            // Goes through the copy constructor, so the new profile gets its values from Copy(src)
            // and skips SetDefaultParam.
            return new CommonKeyboardProfile(src);
        }
        /// <summary>
        /// 取得功能標籤位置.大小列表
        /// </summary>
        /// <param name="listButtons"></param>
        /// <returns></returns>
        public virtual List<LabelParamBase> KeyParamToKeyLabelParam(List<KeyButtonParamBase> listButtons)
        {
            // A new list is returned on every call, so callers own it.
            List<LabelParamBase> keyLabels = new List<LabelParamBase>();
            // Only the unstorable flag is set on each label; the labels keep the input order.
            int buttoNum = listButtons.Count;
            // Reads Count once before the loop; a null listButtons throws NullReferenceException
            // there.
            for (int i = 0; i < buttoNum; i++)
            {
                KeyLabelParam keyLabel = new KeyLabelParam();
                // Each label is judged against CurrentProfile at the time of the call, so the same
                // button can be marked differently after the current profile changes.
                keyLabel.Unstorable = IsUnstorability(listButtons[i].ToKeyButtonParam(), CurrentProfile);
                var keyId = listButtons[i].KeyId;
                // Every input button adds exactly one label, so the result's count equals
                // listButtons.Count.
                keyLabels.Add(keyLabel);
            }
            return keyLabels;
        }

        /// <summary>
        /// 取得组合键字串
        /// </summary>
        /// <param name="keyId"></param>
        /// <returns></returns>
        public virtual string GetKeyString(int keyId)
        {
            // An unknown keyId falls back to entry 0, so it shows the text of id 0x00 and is never
            // reported as missing.
            int index = 0;
            // Matches on each entry's Value, not its position. Positions equal ids only up to
            // 0x72; after the first gap, id 0x82 sits at position 115. A keyId of 0x75 falls in
            // that gap and finds nothing.
            for (int i = 0; i < KEY_ID_STRING_ARRAY.Length; i++)
            {
                if (KEY_ID_STRING_ARRAY[i].Value == keyId)
                {
                    // With ids unique in the table, the break only saves work; the first match is
                    // also the only one.
                    index = i;
                    break;
                }
            }
            // Returns entry 0's text both for id 0x00 and for every unmatched id.
            return KEY_ID_STRING_ARRAY[index].KeyString;
        }

        /// <summary>
        /// Matrix 代表矩阵ID
        /// </summary>
        public virtual int[] MatrixIds
        {
            // Has no setter, so the matrix table can only be supplied by overriding this property.
            get { return _matrixIds; }
        }

        /// <summary>
        /// 获取矩阵列表对应关系
        /// </summary>
        public virtual int GetMatrixId(int keyId)
        {
            // Returns the position in MatrixIds. A keyId that is not found returns 0, which cannot
            // be told apart from a match at the first entry.
            int index = 0;
            // For example, if MatrixIds were {5, 9, 12}, keyId 12 gives 2 and keyId 7 gives 0.
            for (int i = 0; i < MatrixIds.Length; i++)
            {
                if (keyId == MatrixIds[i])
                {
                    // Stops at the first equal entry, so a value listed twice always maps to its
                    // earlier position.
                    index = i;
                    break;
                }
            }
            return index;
        }
    }

    /// <summary>
    /// 通用键盘配置文件类
    /// </summary>
    [Serializable]
    public class CommonKeyboardProfile : ProfileBase
    {
        /// <summary>
        /// 无参数构造
        /// </summary>
        public CommonKeyboardProfile()
            : base()
        {
            // SetDefaultParam is virtual, so an override in a further derived class runs here,
            // before that class's own constructor body.
            SetDefaultParam();
        }

        /// <summary>
        /// 复制构造
        /// </summary>
        /// <param name="profile"></param>
        public CommonKeyboardProfile(ProfileBase profile)
            : base()
        {
            // Builds the new profile from base() and Copy only, without SetDefaultParam, so every
            // value comes from the source.
            Copy(profile);
        }

        /// <summary>
        /// 初始化参数构造
        /// </summary>
        public CommonKeyboardProfile(int id, byte profileId, string name)
            : base(id, profileId, name)
        {
            // Runs after base(id, profileId, name) has completed. This is the path
            // CommonKeyboard.CreateProfile takes with its first three arguments.
            SetDefaultParam();
        }

        /// <summary>
        /// 设置默认参数
        /// </summary>
        public override void SetDefaultParam()
        {
        }

        /// <summary>
        /// 获取默认Profile参数
        /// </summary>
        /// <param name="id"></param>
        /// <param name="fnLayer"></param>
        /// <returns></returns>
        public override ProfileKeyButtonParam GetDefaultKeyButtonParam(int id, bool fnLayer)
        {
            // The Fn flag selects the Fn-layer list or the normal-layer list;
            // an id out of range throws ArgumentOutOfRangeException.
            return fnLayer ? FnButtonsParam[id] : ButtonsParam[id];
        }
    }
}
