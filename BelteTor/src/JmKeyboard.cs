/*
 * Translates profile key assignments (a function id plus five data bytes) to and from the
 * four-byte records a keyboard keeps for each key. The normal layer sits at the table address, the
 * Fn layer at that address with 512 set, and SOCD and turbo extras at the address with 0x4000 set.
 * WelverenButtonToJm encodes writes and JmKeyToWelveren decodes reads, and the profile load, save,
 * reset and single-key paths walk both layers through them. GetProfilesJm fills ObscProfiles, and
 * then GetFunctionParam builds the Fn key list before the normal one. Macro packing, lighting,
 * report rate and HID report decoding share sel_profile_id, sel_fn_layer, PreHidButtonFlag,
 * KeyUnitArray and KeyBoardAddressArray.
 */
#region Using Directives

using System;
using UsbHidDevice;
using ToolLibrary;
using System.IO.Ports;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Windows.Media;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Text;
using System.Windows.Media.Animation;
using System.IO;
using System.Windows.Threading;

#endregion

namespace BelteTor
{
    /// <summary>
    /// Key lookups go through tables that a concrete keyboard supplies. KeyUnitArray pairs each key
    /// id with a usage value, outline and shape. KeyBoardAddressArray maps usage values to record
    /// addresses. HidKeyMap maps report values to key ids. The getters for MatrixIds, KeyMap,
    /// FnKeyMap and HidKeyMap are get-only auto properties, so they stay null unless a subclass
    /// overrides them. The flags IsSupportSOCD and IsSupportReportRate default to false here.
    /// </summary>
    public class JmKeyboard : JmDevice, IKeyboard, IInputDevice, IDevice
	{
        #region 成员变量

        /// <summary>
        /// Backing field for IsWinLock. GetHardWare, CopyHardWare and SetWinMacStatus fill it from
        /// the device or from another instance. While it is set, GetFunctionParam and
        /// RefreshFunctionParam mark the Win key slot as custom.
        /// </summary>
        private bool _isWinLock = false;
        /// <summary>
        /// Backing field for IsMacMode. It decides whether GetKeyDefaultFunction and the
        /// custom-flag comparisons use the Mac default lists. It also decides whether the slot of
        /// usage 226 or of usage 227 counts as the locked Win key.
        /// </summary>
        private bool _isMacMode = false;
		/// <summary>
		/// Length of KeyButtonIdList. GetHardWare and both GetMemorryProfile overloads set it to
		/// the profile's ButtonsParam count. CopyHardWare copies it from another instance before
		/// copying that many bytes.
		/// </summary>
		private uint _keyButtonCount = 0;
		/// <summary>
		/// Holds 256 flags, one for each possible byte value, and is exposed through KeyFirstDown.
		/// </summary>
		private bool[] _keyFirstDown = new bool[256];
        /// <summary>
        /// GetHardWare fills it with usage ids through KeyDataToUsageId, but GetMemorryProfile
        /// fills it with key ids. Its content therefore depends on which of them ran last.
        /// </summary>
        private byte[] _keyButtonIdList = new byte[256];
		/// <summary>
		/// Holds 256 flags, one for each possible byte value, and is exposed through KeyFnState.
		/// </summary>
		private bool[] _keyFnState = new bool[256];

        /// <summary>
        /// Type byte that SetKeySOCDBack writes into the normal key record of each key in a SOCD
        /// pair.
        /// </summary>
        private const byte SOCD_FUNC = 50;
        /// <summary>
        /// Byte count of one color. The color lists built in SaveMemorryProfileFunction and
        /// SetLedEffect add one color as three bytes.
        /// </summary>
        private const int COLOR_LEN = 3;

        /// <summary>
        /// This keyboard has one lighting region, with LED id 1. GetHardWare creates one
        /// TgLedRegion per entry and numbers the regions from 0 in array order.
        /// </summary>
        private byte[] _regionIds = new byte[] { 1 };
        /// <summary>
        /// This is the effect list given to every region. GetLedEffect maps device indexes onto
        /// these ids.
        /// </summary>
        private byte[] _ledEffects = new byte[] { 29, 1, 3, 2, 5, 26, 9, 4, 21, 25, 8, 151 };
        /// <summary>
        /// The keys are the device report-rate codes and the values are rates in Hz. The insertion
        /// order sets the id used by Get/SetReportRate.
        /// </summary>
        private Dictionary<int, int> _dictHighSpeed = new Dictionary<int, int>()
        {
            { 8, 125 }, { 4, 250 }, { 2, 500 }, { 1, 1000 }, { 16, 2000 }, { 32, 4000 }, { 64, 8000 }
        };
        /// <summary>
        /// This delay is inserted between macro events that have no explicit delay.
        /// </summary>
        private byte _defalueDelay = 10;

        /// <summary>
        /// Signature for FreshLabel: the callback takes no arguments and returns nothing.
        /// </summary>
        public delegate void NeedRefreshLabel();

        /// <summary>
        /// The field is static, so one handler is shared by every keyboard instance.
        /// SetKeyButtonFunction calls it after it resets a SOCD partner key, and only when a
        /// handler is set.
        /// </summary>
        public static NeedRefreshLabel FreshLabel;

        #endregion

        /// <summary>
        /// This constructor does not call Initialize. Only the overload that takes a device object
        /// runs it.
        /// </summary>
        public JmKeyboard(ushort vid, ushort pid) : base(vid, pid)
        {
            FwType = FirmwareType.JmKeyboard;
            DevType = DeviceType.Keyboard;
        }

        public JmKeyboard(ushort vid, ushort pid, object deviceObject) : base(vid, pid, deviceObject)
        {
            FwType = FirmwareType.JmKeyboard;
            DevType = DeviceType.Keyboard;
            // Initialize runs after FwType and DevType are set, so an override can rely on both.
            Initialize();
        }

        /// <summary>
        /// Empty hook for subclasses. Only the three-argument constructor calls it.
        /// </summary>
        protected virtual void Initialize()
        {
        }

        #region 成员属性

        #region
		/// <summary>
		/// Holds 256 flags, one for each possible byte value, and is exposed through IsPressed.
		/// </summary>
		private bool[] _isPressed = new bool[256];
        /// <summary>
        /// Display names by key id. The ids are not contiguous: 115 to 129, 148, 149 and 166 to 169
        /// are absent. GetKeyString therefore searches by Value instead of indexing the array.
        /// </summary>
        public readonly KeyIdString[] KEY_ID_STRING_ARRAY = new KeyIdString[]
        {
             new KeyIdString( 0, "NUL"),
            new KeyIdString( 1,"ESC"),
            new KeyIdString( 2,"F1"),
            new KeyIdString( 3,"F2"),
            new KeyIdString( 4,"F3"),
            new KeyIdString( 5,"F4"),
            new KeyIdString( 6,"F5"),
            new KeyIdString( 7,"F6"),
            new KeyIdString( 8,"F7"),
            new KeyIdString( 9,"F8"),
            new KeyIdString( 10,"F9"),
            new KeyIdString( 11,"F10"),
            new KeyIdString( 12,"F11"),
            new KeyIdString( 13,"F12"),
            new KeyIdString( 14,"PrintScreen"),
            new KeyIdString( 15,"Scroll Lock"),
            new KeyIdString( 16,"Pause Break"),
            new KeyIdString( 17,"`"),
            new KeyIdString( 18,"1"),
            new KeyIdString( 19,"2"),
            new KeyIdString( 20,"3"),
            new KeyIdString( 21,"4"),
            new KeyIdString( 22,"5"),
            new KeyIdString( 23,"6"),
            new KeyIdString( 24,"7"),
            new KeyIdString( 25,"8"),
            new KeyIdString( 26,"9"),
            new KeyIdString( 27,"0"),
            new KeyIdString( 28,"-"),
            new KeyIdString( 29,"="),
            new KeyIdString( 30,"JP1"),
            new KeyIdString( 31,"Backspace"),
            new KeyIdString( 32,"Insert"),
            new KeyIdString( 33,"Home"),
            new KeyIdString( 34,"Page Up"),
            new KeyIdString( 35,"Num Lock"),
            new KeyIdString( 36,"Num /"),
            new KeyIdString( 37,"Num *"),
            new KeyIdString( 38,"Num -"),
            new KeyIdString( 39,"Tab"),
            new KeyIdString( 40,"Q"),
            new KeyIdString( 41,"W"),
            new KeyIdString( 42,"E"),
            new KeyIdString( 43,"R"),
            new KeyIdString( 44,"T"),
            new KeyIdString( 45,"Y"),
            new KeyIdString( 46,"U"),
            new KeyIdString( 47,"I"),
            new KeyIdString( 48,"O"),
            new KeyIdString( 49,"P"),
            new KeyIdString( 50,"["),
            new KeyIdString( 51,"]"),
            new KeyIdString( 52,"\\"),
            new KeyIdString( 53,"Delete"),
            new KeyIdString( 54,"End"),
            new KeyIdString( 55,"Page Down"),
            new KeyIdString( 56,"Num 7"),
            new KeyIdString( 57,"Num 8"),
            new KeyIdString( 58,"Num 9"),
            new KeyIdString( 59,"Num +"),
            new KeyIdString( 60,"Caps Lock"),
            new KeyIdString( 61,"A"),
            new KeyIdString( 62,"S"),
            new KeyIdString( 63,"D"),
            new KeyIdString( 64,"F"),
            new KeyIdString( 65,"G"),
            new KeyIdString( 66,"H"),
            new KeyIdString( 67,"J"),
            new KeyIdString( 68,"K"),
            new KeyIdString( 69,"L"),
            new KeyIdString( 70,";"),
            new KeyIdString( 71,"'"),
            new KeyIdString( 72,"EU1"),
            new KeyIdString( 73,"Enter"),
            new KeyIdString( 74,"Num 4"),
            new KeyIdString( 75,"Num 5"),
            new KeyIdString( 76,"Num 6"),
            new KeyIdString( 77,"BZ2"),
            new KeyIdString( 78,"Left Shift"),
            new KeyIdString( 79,"EU2"),
            new KeyIdString( 80,"Z"),
            new KeyIdString( 81,"X"),
            new KeyIdString( 82,"C"),
            new KeyIdString( 83,"V"),
            new KeyIdString( 84,"B"),
            new KeyIdString( 85,"N"),
            new KeyIdString( 86,"M"),
            new KeyIdString( 87,","),
            new KeyIdString( 88,"."),
            new KeyIdString( 89,"/"),
            new KeyIdString( 90,"JP2"),
            new KeyIdString( 91,"Right Shift"),
            new KeyIdString( 92,"Up Arrow"),
            new KeyIdString( 93,"Num 1"),
            new KeyIdString( 94,"Num 2"),
            new KeyIdString( 95,"Num 3"),
            new KeyIdString( 96,"Num Enter"),
            new KeyIdString( 97,"Left Ctrl"),
            new KeyIdString( 98,"Left Win"),
            new KeyIdString( 99,"Left Alt"),
            new KeyIdString( 100,"KR2"),
            new KeyIdString( 101,"JP3"),
            new KeyIdString( 102,"Space"),
            new KeyIdString( 103,"JP4"),
            new KeyIdString( 104,"KR1"),
            new KeyIdString( 105,"JP5"),
            new KeyIdString( 106,"Right Alt"),
            new KeyIdString( 107, "Fn" ),
            new KeyIdString( 108,"Menu"),
            new KeyIdString( 109,"Right Ctrl"),
            new KeyIdString( 110,"Left Arrow"),
            new KeyIdString( 111,"Down Arrow"),
            new KeyIdString( 112,"Right Arrow"),
            new KeyIdString( 113,"Num 0"),
            new KeyIdString( 114,"Num Delete"),
            new KeyIdString( 130,"V01 Vendor Key 01"),
            new KeyIdString( 131,"V02 Vendor Key 02"),
            new KeyIdString( 132,"V03 Vendor Key 03"),
            new KeyIdString( 133,"V04 Vendor Key 04"),
            new KeyIdString( 134,"V05 Vendor Key 05"),
            new KeyIdString( 135,"V06 Vendor Key 06"),
            new KeyIdString( 136,"V07 Vendor Key 07"),
            new KeyIdString( 137,"V08 Vendor Key 08"),
            new KeyIdString( 138,"V09 Vendor Key 09"),
            new KeyIdString( 139,"V10 Vendor Key 10"),
            new KeyIdString( 140,"V11 Vendor Key 11"),
            new KeyIdString( 141,"V12 Vendor Key 12"),
            new KeyIdString( 142,"V13 Vendor Key 13"),
            new KeyIdString( 143,"V14 Vendor Key 14"),
            new KeyIdString( 144,"V15 Vendor Key 15"),
            new KeyIdString( 145,"V16 Vendor Key 16"),
            new KeyIdString( 146,"V17 Vendor Key 17"),
            new KeyIdString( 147,"V18 Vendor Key 18"),
            new KeyIdString( 150,"M01 Macro Key 01"),
            new KeyIdString( 151,"M02 Macro Key 02"),
            new KeyIdString( 152,"M03 Macro Key 03"),
            new KeyIdString( 153,"M04 Macro Key 04"),
            new KeyIdString( 154,"M05 Macro Key 05"),
            new KeyIdString( 155,"M06 Macro Key 06"),
            new KeyIdString( 156,"M07 Macro Key 07"),
            new KeyIdString( 157,"M08 Macro Key 08"),
            new KeyIdString( 158,"M09 Macro Key 09"),
            new KeyIdString( 159,"M10 Macro Key 10"),
            new KeyIdString( 160,"M11 Macro Key 11"),
            new KeyIdString( 161,"M12 Macro Key 12"),
            new KeyIdString( 162,"M13 Macro Key 13"),
            new KeyIdString( 163,"M14 Macro Key 14"),
            new KeyIdString( 164,"M15 Macro Key 15"),
            new KeyIdString( 165,"M16 Macro Key 16"),
            new KeyIdString( 170,"Mute"),
            new KeyIdString( 171,"Vol +"),
            new KeyIdString( 172,"Vol -")
        };
		/// <summary>
		/// The getter returns the array itself, so callers change this instance's flags directly.
		/// The setter swaps in another array without checking its length.
		/// </summary>
		public bool[] KeyFirstDown
		{
            get { return _keyFirstDown; }
            set { _keyFirstDown = value; }
		}

        /// <summary>
        /// The getter returns the array itself. The methods that rebuild the array keep its length
        /// equal to KeyButtonCount.
        /// </summary>
        public byte[] KeyButtonIdList
		{
            get { return _keyButtonIdList; }
            set { _keyButtonIdList = value; }
		}
        /// <summary>
        /// Same pattern as KeyFirstDown: the getter returns the array itself and the setter
        /// replaces it.
        /// </summary>
        public bool[] KeyFnState
		{
            get { return _keyFnState; }
            set { _keyFnState = value; }
		}
		/// <summary>
		/// Exposes _isPressed directly, so writes through the returned array change this instance.
		/// </summary>
		public bool[] IsPressed
		{
            get { return _isPressed; }
            set { _isPressed = value; }
		}
        /// <summary>
        /// Linear search of KEY_ID_STRING_ARRAY by Value. The cost grows with the table, which
        /// holds well over a hundred entries.
        /// </summary>
        public virtual string GetKeyString(int keyId)
        {
            // An id that is not found falls back to entry 0, so unknown ids give the first entry
            // instead of failing.
            int index = 0;
            for (int i = 0; i < KEY_ID_STRING_ARRAY.Length; i++)
            {
                if (KEY_ID_STRING_ARRAY[i].Value == keyId)
                {
                    index = i;
                    break;
                }
            }
            // For example, id 120 is not in the table, so the result is "NUL", the name of entry
            // 0.
            return KEY_ID_STRING_ARRAY[index].KeyString;
        }
        /// <summary>
        /// Subclasses supply this table. The lookups that take a key id match KeyUnit.Id, and those
        /// that take a usage match KeyUnit.Value. With no table set, each of those lookups throws.
        /// </summary>
        public virtual KeyUnit[] KeyUnitArray
        {
            get;
            set;
        }
        /// <summary>
        /// A get-only auto property with no initializer, so it is null unless a subclass overrides
        /// it. GetMatrixId reads it.
        /// </summary>
        public virtual int[] MatrixIds
        {
            get;
        }
        /// <summary>
        /// Returns 50 unless a subclass overrides it.
        /// </summary>
        public virtual int MaxStarlitCount
        {
            get { return 50; }
        }
        /// <summary>
        /// Maps a key id to its usage value through KeyUnitArray. SetKeyboardKeyAssign, for
        /// example, uses such a usage to find the record address.
        /// </summary>
        public virtual byte GetKeyValue(int keyId)
        {
            int index = 0;
            // An id that is not found returns the first unit's value. An empty KeyUnitArray
            // throws.
            for (int i = 0; i < KeyUnitArray.Length; i++)
            {
                if (KeyUnitArray[i].Id == keyId)
                {
                    index = i;
                    break;
                }
            }
            return KeyUnitArray[index].Value;
        }
        /// <summary>
        /// Returns the outline points of the key whose Id matches. An unknown id returns the first
        /// key's points.
        /// </summary>
        public virtual PointCollection GetKeyPosition(int keyId)
        {
            int index = 0;
            for (int i = 0; i < KeyUnitArray.Length; i++)
            {
                if (KeyUnitArray[i].Id == keyId)
                {
                    index = i;
                    break;
                }
            }
            return KeyUnitArray[index].PositionPoints;
        }
        /// <summary>
        /// Same as GetKeyPosition, but it matches the usage Value instead of the key Id, so callers
        /// pass a usage here.
        /// </summary>
        public virtual PointCollection GetKeyPosition1(int keyId)
        {
            int index = 0;
            for (int i = 0; i < KeyUnitArray.Length; i++)
            {
                if (KeyUnitArray[i].Value == keyId)
                {
                    index = i;
                    break;
                }
            }
            return KeyUnitArray[index].PositionPoints;
        }
        /// <summary>
        /// Returns the PathData string of the key whose Id matches, or the first key's string when
        /// none matches.
        /// </summary>
        public string GetKeyShapesData(int keyId)
        {
            int index = 0;
            for (int i = 0; i < KeyUnitArray.Length; i++)
            {
                if (KeyUnitArray[i].Id == keyId)
                {
                    index = i;
                    break;
                }
            }
            return KeyUnitArray[index].PathData;
        }
        /// <summary>
        /// Returns the position of keyId within MatrixIds. Subclasses that call this method must
        /// supply MatrixIds.
        /// </summary>
        public virtual int GetMatrixId(int keyId)
        {
            // An unmatched id returns 0, the same as the first matrix id.
            int id = 0;
            for (int i = 0; i < MatrixIds.Length; i++)
            {
                if (keyId == MatrixIds[i])
                {
                    id = i;
                    break;
                }
            }
            return id;
        }

        /// <summary>
        /// KeyMap and FnKeyMap are get-only auto properties that stay null unless a subclass
        /// overrides them.
        /// </summary>
        public virtual ProfileKeyButtonParam[] KeyMap
        {
            get;
        }

        public virtual ProfileKeyButtonParam[] FnKeyMap
        {
            get;
        }

        /// <summary>
        /// Example: GetKeyIndex(227) finds the KeyUnit whose Value is 227, takes its Id, and
        /// returns the position of that Id in ProfileDefalut.ButtonsParam. GetFunctionParam uses
        /// this to find the Win key slot.
        /// </summary>
        public virtual int GetKeyIndex(int value)
        {
            int index = -1;
            for (int i = 0; i < KeyUnitArray.Length; i++)
            {
                if (KeyUnitArray[i].Value == value)
                {
                    index = i;
                    break;
                }
            }
            // An index of -1 here means no KeyUnit has the usage, and -1 is returned unchanged.
            if (index >= 0)
            {
                // The search goes on with the key id, because the default list is keyed by id and
                // not by usage.
                int keyId = KeyUnitArray[index].Id;
                int defaultIndex = 0;
                // This maps a usage value to the index of its key in the default button list. It
                // returns -1 when the value is not a key, and otherwise the KeyUnitArray index
                // when the key id is not in the defaults.
                foreach (ProfileKeyButtonParam param in ProfileDefalut.ButtonsParam)
                {
                    if (keyId == param.KeyId)
                    {
                        index = defaultIndex;
                        break;
                    }
                    defaultIndex++;
                }
            }
            return index;
        }

        /// <summary>
        /// Callers use this method to write a key's default whenever its own assignment cannot be
        /// stored or its macro has no events. The result is never null, even for an unknown key.
        /// </summary>
        public KeyButtonUnit GetKeyDefaultFunction(int keyId, byte layer)
        {
            KeyButtonUnit keyButtonUnit = new KeyButtonUnit();
            // The key id is cast to byte, so ids above 255 lose their high bits in the unit.
            keyButtonUnit.KeyId = (byte)keyId;
            List<ProfileKeyButtonParam> obBtnParams = null;

            // Layer 0 reads the normal list and any other layer reads the Fn list. Mac mode uses
            // the Mac lists, which require the default profile to be a HyKeyboardProfile. A key
            // that is not found returns function 0 with zero data.
            if (layer == 0)
            {
                if (IsMacMode)
                {
                    obBtnParams = Clone(((HyKeyboardProfile)ProfileDefalut).MacButtonsParam);
                }
                else
                {
                    obBtnParams = Clone(ProfileDefalut.ButtonsParam);
                }
            }
            else
            {
                if (IsMacMode)
                {
                    obBtnParams = Clone(((HyKeyboardProfile)ProfileDefalut).MacFnButtonsParam);
                }
                else
                {
                    obBtnParams = Clone(ProfileDefalut.FnButtonsParam);
                }
            }
            // The first entry with a matching KeyId wins, and any later duplicate is ignored.
            foreach (ProfileKeyButtonParam param in obBtnParams)
            {
                if (param.KeyId == keyId)
                {
                    keyButtonUnit.FunctionId = param.FunctionId;
                    // Only the first 5 data bytes are copied. The unit's Data must be at least
                    // that long.
                    Buffer.BlockCopy(param.Data, 0, keyButtonUnit.Data, 0, 5);
                    break;
                }
            }
            return keyButtonUnit;
        }
        /// <summary>
        /// Null unless a subclass overrides it. HidValueToKeyId scans it for each decoded report.
        /// </summary>
        public virtual HidKeyParameter[] HidKeyMap
        {
            get;
        }
        /// <summary>
        /// Returns -1 when no entry has the value, and GetHidKeyParam passes that on as the key id.
        /// </summary>
        public int HidValueToKeyId(int value)
        {
            int usageId = -1;
            for (int i = 0; i < HidKeyMap.Length; i++)
            {
                if (HidKeyMap[i].Value == value)
                {
                    usageId = HidKeyMap[i].KeyId;
                    break;
                }
            }
            return usageId;
        }
        /// <summary>
        /// Because this method is virtual, a subclass can return a derived KeyParam.
        /// GetFunctionParam and RefreshFunctionParam create every list entry through it.
        /// </summary>
        public virtual KeyParam NewKeyParam(int id, int keyId, byte functionId, byte[] data, DeviceBase device, bool isCustom = false, bool fnLayer = false)
        {
            return new KeyParam(id, keyId, functionId, data, device, isCustom, fnLayer);
        }

        /// <summary>
        /// Rebuilds ObscFnKeyButtons and ObscKeyButtons from the two layers of the selected
        /// profile, one KeyParam per entry, with the list position as its id. The Fn list is built
        /// first because the normal-layer pass writes into it by index. That id comes back later as
        /// Param.ID in SetKeyButtonFunction, so the list positions must match the profile lists.
        /// </summary>
        public void GetFunctionParam()
        {
            // Positions of usages 227 and 226 in the default list, or -1 when the keyboard has no
            // such key. They are computed once for the loop below.
            int winLockId_Jm = GetKeyIndex(227);
            int winLockId_Mac = GetKeyIndex(226);
            ObscFnKeyButtons.Clear();
            #region 获取FN层按键信息放入Fn按键集合
            // sel_profile_id must be a valid index into ObscProfiles. Otherwise the indexer throws
            // before any list is filled.
            List<ProfileKeyButtonParam> keyParams = ObscProfiles[sel_profile_id].FnButtonsParam;
            int keyindex = 0;
            foreach (ProfileKeyButtonParam param in keyParams)
            {
                // A key counts as custom when it differs from the default at the same index for
                // the current Win/Mac mode.
                var isCustom = !param.Compare(ProfileDefalut.GetDefaultKeyButtonParam(keyindex, IsMacMode));
                // The final true marks the entry as a Fn-layer item, and keyindex becomes its id.
                KeyParam keyParam = NewKeyParam(keyindex, param.KeyId, param.FunctionId, param.Data, this, isCustom, true);
                // For a profile-switch key (25), the label is the name of the target profile, or a
                // generic string when that profile is gone.
                if (25 == param.FunctionId)
                {
                    // Data[0] of a profile-switch key holds the ProfileId of the target profile,
                    // which is matched against ObscProfileInfo.
                    bool isFind = false;
                    foreach (ProfileInfomation proinfo in ObscProfileInfo)
                    {
                        if (param.Data[0] == proinfo.ProfileId)
                        {
                            keyParam.Name = keyParam.Context = proinfo.Name;
                            isFind = true;
                            break;
                        }
                    }
                    if (!isFind)
                    {
                        // The fallback label is language entry 210, used for both Name and
                        // Context.
                        keyParam.Context = keyParam.Name = GetLanguageString(210);
                    }
                }
                else if (12 == param.FunctionId || 13 == param.FunctionId || 14 == param.FunctionId || 15 == param.FunctionId)
                {
                    // For functions 12 to 15, which this class handles as macros, a saved name
                    // replaces the label. A null or empty name keeps whatever NewKeyParam set.
                    if (null != param.Name && param.Name.Length != 0)
                    {
                        keyParam.Name = string.Format("{0}", param.Name);
                    }
                }
                else if (208 == param.FunctionId)
                {
                    // string.Format with "{0}" turns a null Context into an empty string, so the
                    // Context label is never null. Name is copied as it is and may stay null.
                    keyParam.Context = string.Format("{0}", param.Context);
                    keyParam.Name = param.Name;
                }
                else if (209 == param.FunctionId)
                {
                    // For function 209, both Name and Context take the Context text.
                    keyParam.Name = keyParam.Context = string.Format("{0}", param.Context);
                }
                else if (210 == param.FunctionId)
                {
                    keyParam.Context = string.Format("{0}", param.Context);
                    keyParam.Name = string.Format("{0}", param.Name);
                }
                else if (11 == param.FunctionId)
                {
                    keyParam.Context = string.Format("{0}", param.Context);
                    keyParam.Name = string.Format("{0}", param.Name);
                }
                // Items are added in profile order, so ObscFnKeyButtons[i] lines up with
                // FnButtonsParam[i] and with ButtonsParam[i] in the pass below.
                ObscFnKeyButtons.Add(keyParam);
                keyindex++;
            }
            #endregion
            // The normal list is cleared only after the Fn list is complete, because the pass
            // below writes into the Fn entries.
            ObscKeyButtons.Clear();
            #region 获取按键层按键信息放入普通按键集合
            List<ProfileKeyButtonParam> buttonParams = ObscProfiles[sel_profile_id].ButtonsParam;
            keyindex = 0;
            foreach (ProfileKeyButtonParam param in buttonParams)
            {
                // A key is custom when it differs from the default entry at the same position for
                // the current Win/Mac mode.
                var isCustom = !param.Compare(ProfileDefalut.GetDefaultKeyButtonParam(keyindex, IsMacMode));
                // When Win lock is on, the Win key slot (227 on Win, 226 on Mac) is shown as
                // custom even if it matches the default.
                bool isWinWac = false;
                if (IsWinLock)
                {
                    if (IsMacMode)
                    {
                        isWinWac = keyindex == winLockId_Mac;
                    }
                    else
                    {
                        isWinWac = keyindex == winLockId_Jm;
                    }
                }
                // The single | is a plain boolean OR of the two flags already computed.
                KeyParam keyParam = NewKeyParam(keyindex, param.KeyId, param.FunctionId, param.Data, this, isCustom | isWinWac, false);
                if (25 == param.FunctionId)
                {
                    bool isFind = false;
                    foreach (ProfileInfomation proinfo in ObscProfileInfo)
                    {
                        if (param.Data[0] == proinfo.ProfileId)
                        {
                            keyParam.Context = proinfo.Name;
                            keyParam.Name = proinfo.Name;
                            isFind = true;
                            break;
                        }
                    }
                    if (!isFind)
                    {
                        keyParam.Context = keyParam.Name = GetLanguageString(210);
                    }
                }
                else if (12 == param.FunctionId || 13 == param.FunctionId || 14 == param.FunctionId || 15 == param.FunctionId)
                {
                    if (null != param.Name && param.Name.Length != 0)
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
                // A normal-layer key set to Fn (10 with 0x40) disables the Fn-layer entry at the
                // same index. The Fn key itself (107) is not marked custom. ObscFnKeyButtons must
                // already be filled at this point.
                if (keyParam.FunctionId == 10 && keyParam.Data[0] == 64)//FB
                {
                    ObscFnKeyButtons[keyindex].IsEnabled = false;
                    if (keyParam.KeyId != 107)
                    {
                        ObscFnKeyButtons[keyindex].IsCustom = true;
                    }
                }
                ObscKeyButtons.Add(keyParam);
                keyindex++;
            }
            #endregion
        }

        /// <summary>
        /// Brings ObscFnKeyButtons and ObscKeyButtons up to date with the selected profile without
        /// clearing them. Only entries whose function or data changed are replaced. Both lists are
        /// indexed by position, so GetFunctionParam must already have built them with the same
        /// lengths as the profile lists.
        /// </summary>
        public void RefreshFunctionParam()
        {
            int winLockId_Jm = GetKeyIndex(227);
            int winLockId_Mac = GetKeyIndex(226);

            #region 获取FN层按键信息放入Fn按键集合
            List<ProfileKeyButtonParam> keyParams = ObscProfiles[sel_profile_id].FnButtonsParam;
            int keyindex = 0;
            foreach (ProfileKeyButtonParam param in keyParams)
            {
                // Entries whose function and data have not changed are left alone, so the
                // observable items the UI is bound to stay the same.
                if (param.FunctionId == ObscFnKeyButtons[keyindex].FunctionId &&
                    EqualsBytes(param.Data, ObscFnKeyButtons[keyindex].Data))
                {
                    keyindex++;
                    continue;
                }
                var isCustom = !param.Compare(ProfileDefalut.GetDefaultKeyButtonParam(keyindex, IsMacMode));
                KeyParam keyParam = NewKeyParam(keyindex, param.KeyId, param.FunctionId, param.Data, this, isCustom, true);
                if (25 == param.FunctionId)
                {
                    bool isFind = false;
                    foreach (ProfileInfomation proinfo in ObscProfileInfo)
                    {
                        if (param.Data[0] == proinfo.ProfileId)
                        {
                            keyParam.Context = keyParam.Name = proinfo.Name;
                            isFind = true;
                            break;
                        }
                    }
                    if (!isFind)
                    {
                        keyParam.Name = keyParam.Context = GetLanguageString(210);
                    }
                }
                else if (12 == param.FunctionId || 13 == param.FunctionId || 14 == param.FunctionId || 15 == param.FunctionId)
                {
                    if (null != param.Name && param.Name.Length != 0)
                    {
                        keyParam.Name = string.Format("{0}", param.Name);
                    }
                    else
                    {
                        // When a macro key has no saved name, the macro's name is looked up and
                        // written back into the profile entry as well.
                        foreach (MacroInfo macroInfo in ObscMacroInfo)
                        {
                            // Data[0] of a macro key holds the TheId of its macro.
                            if (macroInfo.TheId == keyParam.Data[0])
                            {
                                // The chained assignment also sets param.Name, so the entry in the
                                // selected profile changes here, not only the list item.
                                keyParam.Name = param.Name = macroInfo.Name;
                                break;
                            }
                        }
                    }
                }
                else if (208 == param.FunctionId)
                {
                    keyParam.Context = string.Format("{0}", param.Context);
                    keyParam.Name = param.Name;
                }
                else if (209 == param.FunctionId)
                {
                    keyParam.Context = keyParam.Name = string.Format("{0}", param.Context);
                }
                else if (210 == param.FunctionId)
                {
                    keyParam.Context = string.Format("{0}", param.Context);
                    keyParam.Name = string.Format("{0}", param.Name);
                }
                // Assigning by index swaps in the new KeyParam at this position only. Unchanged
                // entries keep their existing objects.
                ObscFnKeyButtons[keyindex] = keyParam;
                keyindex++;
            }
            #endregion

            #region 获取按键层按键信息放入普通按键集合
            List<ProfileKeyButtonParam> buttonParams = ObscProfiles[sel_profile_id].ButtonsParam;
            keyindex = 0;
            foreach (ProfileKeyButtonParam param in buttonParams)
            {
                if (param.FunctionId == ObscKeyButtons[keyindex].FunctionId &&
                    EqualsBytes(param.Data, ObscKeyButtons[keyindex].Data))
                {
                    // The Win-lock key slots are always rebuilt, because their custom flag depends
                    // on IsWinLock and not on the data.
                    if (winLockId_Jm != keyindex && winLockId_Mac != keyindex)
                    {
                        keyindex++;
                        continue;
                    }    
                }
                var isCustom = !param.Compare(ProfileDefalut.GetDefaultKeyButtonParam(keyindex, IsMacMode));
                bool isWinWac = false;
                if (IsWinLock)
                {
                    if (IsMacMode)
                    {
                        isWinWac = keyindex == winLockId_Mac;
                    }
                    else
                    {
                        isWinWac = keyindex == winLockId_Jm;
                    }
                }
                KeyParam keyParam = NewKeyParam(keyindex, param.KeyId, param.FunctionId, param.Data, this, isCustom | isWinWac, false);
                if (25 == param.FunctionId)
                {
                    bool isFind = false;
                    foreach (ProfileInfomation proinfo in ObscProfileInfo)
                    {
                        if (param.Data[0] == proinfo.ProfileId)
                        {
                            keyParam.Context = proinfo.Name;
                            keyParam.Name = proinfo.Name;
                            isFind = true;
                            break;
                        }
                    }
                    if (!isFind)
                    {
                        keyParam.Context = keyParam.Name = GetLanguageString(210);
                    }
                }
                else if (12 == param.FunctionId || 13 == param.FunctionId || 14 == param.FunctionId || 15 == param.FunctionId)
                {
                    if (null != param.Name && param.Name.Length != 0)
                    {
                        keyParam.Name = string.Format("{0}", param.Name);
                    }
                    else
                    {
                        foreach (MacroInfo macroInfo in ObscMacroInfo)
                        {
                            if (macroInfo.TheId == keyParam.Data[0])
                            {
                                keyParam.Name = param.Name = macroInfo.Name;
                                break;
                            }
                        }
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
                if (keyParam.FunctionId == 10 && keyParam.Data[0] == 64)//FB
                {
                    // The Fn entry changed here may be one the Fn pass left untouched, so an
                    // existing object is changed in place.
                    ObscFnKeyButtons[keyindex].IsEnabled = false;
                    if (keyParam.KeyId != 107)
                    {
                        ObscFnKeyButtons[keyindex].IsCustom = true;
                    }
                }
                ObscKeyButtons[keyindex] = keyParam;
                keyindex++;
            }
            #endregion
        }
        /// <summary>
        /// Fills a travel label from the key's name and outline. id serves as the key id for both
        /// lookups, and 0 and 2 are passed through unchanged.
        /// </summary>
        public virtual void SetKeyLabelParam(KeyTravelLabelParam keyLabelParam, int id, int keyId, HyKeyParam keyParam, int pageIndex)
        {
            keyLabelParam.SetKeyLabelParam(id, GetKeyString(id), this, 0, 2, keyParam, pageIndex, GetKeyPosition(id));
        }

        /// <summary>
        /// id picks the button from the list, while keyId picks the name and outline, so the two
        /// ids may differ.
        /// </summary>
        public virtual void SetKeyLabelParam(List<KeyButtonParamBase> listButtons, KeyLabelParam keyLabelParam, int id, int keyId)
        {
            keyLabelParam.SetKeyLabelParam(id, listButtons[id], GetKeyString(keyId), this, 0, 3, GetKeyPosition(keyId));
        }

        /// <summary>
        /// Builds one KeyLabelParam per button, in list order, for display. Each button's Data must
        /// hold at least five bytes. Storability is judged against CurrentProfile, not against the
        /// list's own profile.
        /// </summary>
        public virtual List<LabelParamBase> KeyParamToKeyLabelParam(List<KeyButtonParamBase> listButtons)
        {
            List<LabelParamBase> keyLabelList = new List<LabelParamBase>();
            for (int i = 0, k = listButtons.Count; i < k; i++)
            {
                KeyLabelParam keyLabelParam = new KeyLabelParam();
                keyLabelParam.FunctionId = listButtons[i].FunctionId;
                // The label gets its own five-byte array, so later edits to the button's Data do
                // not reach the label.
                keyLabelParam.Data = new byte[5];
                Buffer.BlockCopy(listButtons[i].Data, 0, keyLabelParam.Data, 0, 5);
                // The tooltip text is language entry 166.
                keyLabelParam.ToolTipUnstorability = GetLanguageString(166);
                keyLabelParam.KeyId = listButtons[i].KeyId;
                int keyId = listButtons[i].KeyId;
                // This runs before SetKeyLabelParam, so SetKeyLabelParam receives the button with
                // its enabled flag already adjusted.
                SetUneditableKey(keyId, listButtons[i]);
                SetKeyLabelParam(listButtons, keyLabelParam, i, keyId);
                // ToKeyButtonParam gives the KeyButtonUnit form that IsUnstorability takes.
                keyLabelParam.Unstorable = IsUnstorability(listButtons[i].ToKeyButtonParam(), CurrentProfile);
                keyLabelList.Add(keyLabelParam);
            }
            return keyLabelList;
        }
        /// <summary>
        /// 是否能存储该参数
        /// 能存储为false
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public override bool IsUnstorability(KeyButtonUnit param, ProfileBase profile)
        {
            // Returns true when an assignment cannot be kept on the device as it is.
            // SaveMemorryProfileFunction and SetParamReset then write the key's default instead,
            // and KeyParamToKeyLabelParam marks the label. A function that no branch marks stays
            // storable, for example 0, 6, 7, 10, 12 to 15 and 66.
            bool unstorable = false;
            // Function 3 is storable only when Data[0] is 1.
            if (param.FunctionId == 3)
            {
                if (param.Data[0] != 1)
                {
                    unstorable = true;
                }
            }
            else if (param.FunctionId == 5)
            {
                // Function 5 is always unstorable.
                unstorable = true;
            }
            else if (param.FunctionId == 6)
            {
            }
            else if (param.FunctionId == 8)
            {
                // Media entries with 255 and sub-ids 1 to 3, and the two sub-ids 0x6F and 0x70,
                // cannot be stored on the device.
                if (param.Data[0] == 255 && (param.Data[1] == 1 || param.Data[1] == 2 || param.Data[1] == 3))
                {
                    unstorable = true;
                }
                else if (param.Data[1] == 0x6f || param.Data[1] == 0x70)
                {
                    unstorable = true;
                }
            }
            else if (param.FunctionId == 7)
            {
            }
            else if (param.FunctionId == 10)
            {
            }
            else if (param.FunctionId == 11)
            {
                unstorable = true;
                // Turbo (11) can be stored only when the device implements
                // IJmKbdMulitiHighFunction and reports turbo support.
                if (this is IJmKbdMulitiHighFunction)
                {
                    IJmKbdMulitiHighFunction kb = this as IJmKbdMulitiHighFunction;
                    if (kb != null)
                    {
                        unstorable = !kb.IsSupportKeyTurbo;
                    }
                }
            }
            else if (param.FunctionId >= 23 && param.FunctionId <= 27)
            {
                unstorable = true;
            }
            else if (param.FunctionId == 27 || param.FunctionId == 26)
            {
                unstorable = true;
            }
            else if (param.FunctionId == 31 || param.FunctionId == 32)
            {
                unstorable = true;
            }
            else if (param.FunctionId == 96)
            {
                unstorable = true;
            }
            else if (param.FunctionId == 25)
            {
                // A profile-switch key can be stored only when its target profile is onboard. An
                // unknown target counts as not storable.
                unstorable = true;
                foreach (ProfileBase pro in ObscProfiles)
                {
                    if (pro.ProfileId == param.Data[0])
                    {
                        unstorable = !pro.IsOnBoard;
                        break;
                    }
                }
            }
            else if (param.FunctionId == 223 || param.FunctionId == 224
                     || param.FunctionId == 225 || param.FunctionId == 227)
            {

            }
            else if (param.FunctionId >= 208)
            {
                // Only ids from 208 up other than 223, 224, 225 and 227 reach this line. Those
                // four are matched just above and stay storable.
                unstorable = true;
            }
            return unstorable;
        }
        /// <summary>
        /// Turns IsEnabled off for the Fn key and for a fixed set of device functions, so the UI
        /// shows them as not editable. Functions 30 and 53 to 55 depend on the key's Fn-layer
        /// default: 30 is enabled, and 53 to 55 are disabled, only when that default has the same
        /// function. A button matched by no branch keeps its current flag.
        /// </summary>
        public virtual void SetUneditableKey(int keyId, KeyButtonParamBase keyButton)
        {
            // The Fn key (107) and the listed device functions are fixed. Their labels are shown
            // disabled.
            if (keyId == 107
                || keyButton.FunctionId == 39 || keyButton.FunctionId == 40
                || keyButton.FunctionId == 41 || keyButton.FunctionId == 42
                || keyButton.FunctionId == 51 || keyButton.FunctionId == 52
                || keyButton.FunctionId == 49 || keyButton.FunctionId == 43
                || keyButton.FunctionId == 50 || keyButton.FunctionId == 48
                || keyButton.FunctionId == 47 || keyButton.FunctionId == 44
                || keyButton.FunctionId == 45 || keyButton.FunctionId == 46
                || keyButton.FunctionId == 213 || keyButton.FunctionId == 56
                || keyButton.FunctionId == 226)
            {
                keyButton.IsEnabled = false;
            }
            else if (keyButton.FunctionId == 30)
            {
                // Layer 1 searches the Fn default list, so the check is against the key's Fn-layer
                // default.
                KeyButtonUnit keyUnit = GetKeyDefaultFunction(keyButton.KeyId, 1);
                if (keyUnit != null)
                {
                    if (keyUnit.FunctionId == 30)
                    {
                        keyButton.IsEnabled = true;
                    }
                }
            }
            else if (keyButton.FunctionId == 53)
            {
                KeyButtonUnit keyUnit = GetKeyDefaultFunction(keyButton.KeyId, 1);
                if (keyUnit != null)
                {
                    if (keyUnit.FunctionId == 53)
                    {
                        keyButton.IsEnabled = false;
                    }
                }
            }
            else if (keyButton.FunctionId == 55)
            {
                KeyButtonUnit keyUnit = GetKeyDefaultFunction(keyButton.KeyId, 1);
                if (keyUnit != null)
                {
                    if (keyUnit.FunctionId == 55)
                    {
                        keyButton.IsEnabled = false;
                    }
                }
            }
            else if (keyButton.FunctionId == 54)
            {
                KeyButtonUnit keyUnit = GetKeyDefaultFunction(keyButton.KeyId, 1);
                if (keyUnit != null)
                {
                    if (keyUnit.FunctionId == 54)
                    {
                        keyButton.IsEnabled = false;
                    }
                }
            }
            else if (keyButton.FunctionId == 223 || keyButton.FunctionId == 224 || keyButton.FunctionId == 225)
            {
                keyButton.IsEnabled = false;
            }
            else if (keyButton.FunctionId == 227)
            {
                keyButton.IsEnabled = false;
            }
            else
            {
                // k is always 0 here, so none of these branches runs.
                int k = 0;
                if (k >= 58 && k <= 69)//f1-f10
                {
                    keyButton.IsEnabled = false;
                    return;
                }
                if ((k >= 30 && k <= 39) || k == 53 || k == 45 || k == 46 || k == 41)//1-0 delete c v w
                {
                    keyButton.IsEnabled = false;
                    return;
                }
                if (k == 226 || k == 230)//alt
                {
                    keyButton.IsEnabled = false;
                    return;
                }
                if (k == 227 || k == 231)//win
                {
                    keyButton.IsEnabled = false;
                    return;
                }
                if (k == 228 || k == 232)
                {
                    keyButton.IsEnabled = false;
                    return;
                }
            }
        }
        /// <summary>
        /// 判断硬件版本是否支持Win锁
        /// </summary>
        public virtual bool IsSuportWinLock { get { return true; } }
        /// <summary>
        /// The setter raises a change notification only when the value actually changes, so setting
        /// the same value again stays silent.
        /// </summary>
        public bool IsWinLock
        {
            get { return _isWinLock; }
            set
            {
                if (value != _isWinLock)
                {
                    _isWinLock = value;
                    this.NotifyPropertyChanged("IsWinLock");
                }
            }
        }
        /// <summary>
        /// Follows the same notify-on-change rule as IsWinLock.
        /// </summary>
        public bool IsMacMode
        {
            get { return _isMacMode; }
            set
            {
                if (value != _isMacMode)
                {
                    _isMacMode = value;
                    this.NotifyPropertyChanged("IsMacMode");
                }
            }
        }
        /// <summary>
        /// 获取此键盘支持的背光区域序号数组
        /// </summary>
        public byte[] RegionIds { get { return _regionIds; } }

        /// <summary>
        /// 获取支持的灯效列表
        /// </summary>
        public byte[] LedEffects { get { return _ledEffects; } }
        public uint KeyButtonCount
        {
            get { return _keyButtonCount; }
            set { _keyButtonCount = value; }
        }
        #endregion
        #endregion

        #region 成员方法

        /// <summary>
        /// Prepares the keyboard after connection. It fills KeyButtonIdList from the default
        /// profile, builds the lighting regions when this instance is ILed, and reads the Win lock
        /// and Mac mode when supported. The result is always true.
        /// </summary>
        public override bool GetHardWare()
        {
            bool bResult = true;
            // The usage list is built from the default normal layer. A non-key function gives 0.
            KeyButtonCount = (uint)ProfileDefalut.ButtonsParam.Count;
            KeyButtonIdList = new byte[KeyButtonCount];
            for (int i = 0; i < KeyButtonCount; i++)
            {
                // Example: a default entry with function 6 and Data[0] 0x04 gives usage 0xE2. One
                // with Data[0] 0 and Data[1] 0x1E gives 0x1E.
                KeyButtonIdList[i] = KeyDataToUsageId(ProfileDefalut.ButtonsParam[i].FunctionId, ProfileDefalut.ButtonsParam[i].Data);
            }

            // Lighting regions are built only when this device implements ILed. Each region gets
            // the full effect list.
            if (this is ILed)
            {

                int regionCount = RegionIds.Length;
                // The list is cleared first, so calling this method again does not add the regions
                // twice.
                RegionList.Clear();
                for (int i = 0; i < regionCount; i++)
                {
                    TgLedRegion Region = new TgLedRegion();
                    Region.LedId = RegionIds[i];
                    // LedType and RegionNameLangId must have at least as many entries as
                    // RegionIds.
                    Region.LedType = LedRegionType[i];
                    // ID is the region's position in RegionIds. With RegionIds {1}, the only
                    // region has ID 0 and LedId 1.
                    Region.ID = i;
                    Region.NameId = RegionNameLangId[i];
                    // Each region gets its own List built from LedEffects, so a change to one
                    // region's list leaves the others unchanged.
                    Region.EffectList = new List<byte>(LedEffects);
                    RegionList.Add(Region);
                }
            }

            // The Win lock and Mac mode are read from the device. The base methods return false
            // and leave both flags false.
            if (IsSuportWinLock)
            {
                bool isLock = false;
                bool isMac = false;
                // Both reads go into local variables, and the values reach the properties only
                // through their setters, which notify when a value differs.
                GetWinLockStatus(ref isLock);
                GetWinMacStatus(ref isMac);
                IsWinLock = isLock;
                IsMacMode = isMac;
            }

            return bResult;
        }
        /// <summary>
        /// Copies keyboard state from another JmKeyboard. It returns true only when this instance
        /// is ILed and the source has lighting regions, so a keyboard without LED support returns
        /// false even after copying keys and Win/Mac state. A device of any other type is ignored
        /// and false is returned.
        /// </summary>
        public override bool CopyHardWare(DeviceBase device)
        {
            bool bResult = false;
            JmKeyboard kJmkeyboard = device as JmKeyboard;
            if (null != kJmkeyboard)
            {
                // The count is copied before the zero check, so a source with no keys still sets
                // this count to 0.
                KeyButtonCount = kJmkeyboard.KeyButtonCount;
                // With a zero key count nothing is copied and the method returns false.
                if (KeyButtonCount != 0)
                {
                    KeyButtonIdList = new byte[KeyButtonCount];
                    // The source's KeyButtonIdList must hold at least KeyButtonCount bytes, or
                    // BlockCopy throws.
                    Buffer.BlockCopy(kJmkeyboard.KeyButtonIdList, 0, KeyButtonIdList, 0, (int)KeyButtonCount);


                    if (this is ILed)
                    {
                        // bResult also decides the return value. Regions are copied only when the
                        // source has at least one.
                        bResult = kJmkeyboard.RegionList.Count > 0;
                        if (bResult)
                        {
                            // The region list is a new list holding the same region objects, so
                            // changes to a region affect both devices.
                            RegionList = new List<TgLedRegion>(kJmkeyboard.RegionList);
                        }
                    }

                    if (IsSuportWinLock)
                    {
                        // The flags go through the setters, so a change raises the usual
                        // notifications.
                        IsWinLock = kJmkeyboard.IsWinLock;
                        IsMacMode = kJmkeyboard.IsMacMode;
                    }
                }
            }
            return bResult;
        }

        /// <summary>
        /// 转换键盘参数
        /// </summary>
        /// <param name="paramData">原始参数</param>
        /// <param name="buttonParam">ProfileKeyButtonParam</param>
        public void ParseButtonParam(byte[] paramData, ref ProfileKeyButtonParam buttonParam)
        {
            // Decodes a four-byte key record into buttonParam through JmKeyToWelveren. A new entry
            // is built, and only KeyId is carried over from the old one, so the old Name and
            // Context are replaced by those of the new entry.
            ProfileKeyButtonParam tempBtnPam = new ProfileKeyButtonParam();
            tempBtnPam.KeyId = buttonParam.KeyId;
            byte functionId;
            byte[] param;
            this.JmKeyToWelveren(paramData, out functionId, out param);
            tempBtnPam.FunctionId = functionId;
            tempBtnPam.Data = param;
            buttonParam = Clone(tempBtnPam);
        }

        /// <summary>
        /// Same as ParseButtonParam, but the record comes from the SOCD area and is decoded by
        /// JmSOCDKeyToWelveren.
        /// </summary>
        public void ParseSOCDButtonParam(byte[] paramData, ref ProfileKeyButtonParam buttonParam)
        {
            ProfileKeyButtonParam tempBtnPam = new ProfileKeyButtonParam();
            tempBtnPam.KeyId = buttonParam.KeyId;
            byte functionId;
            byte[] param;
            this.JmSOCDKeyToWelveren(paramData, out functionId, out param);
            tempBtnPam.FunctionId = functionId;
            tempBtnPam.Data = param;
            buttonParam = Clone(tempBtnPam);
        }

        /// <summary>
        /// The old entry is passed to JmTurboKeyToWelveren so that its Data[1] survives the decode.
        /// Apart from that, the result keeps only KeyId, FunctionId and Data.
        /// </summary>
        public void ParseTurboButtonParam(byte[] paramData, ref ProfileKeyButtonParam buttonParam)
        {
            ProfileKeyButtonParam tempBtnPam = new ProfileKeyButtonParam();
            tempBtnPam.KeyId = buttonParam.KeyId;
            byte functionId;
            byte[] param;
            this.JmTurboKeyToWelveren(buttonParam, paramData, out functionId, out param);
            tempBtnPam.FunctionId = functionId;
            tempBtnPam.Data = param;
            buttonParam = Clone(tempBtnPam);
        }

        /// <summary>
        /// Looks up the record address of a usage in KeyBoardAddressArray. An absent usage returns
        /// 0.
        /// </summary>
        public short GetKeyAdress(int usageId, bool isFnLayer)
        {
            short addr = 0;
            foreach (JmDeviceBase.JmKeyboardAddressParam param in KeyBoardAddressArray)
            {
                if (usageId == param.KeyId)
                {
                    // The assignment also ORs 512 into the stored table entry, so the table's
                    // address changes. The calls shown here all pass false.
                    addr = isFnLayer ? param.KeyAddress = (short)(param.KeyAddress | 512) : param.KeyAddress;
                    break;
                }
            }
            return addr;
        }

        public short GetHighKeyAdress(int usageId)
        {
            // An unmatched usage returns 0 and leaves the table unchanged.
            short addr = 0;
            foreach (JmDeviceBase.JmKeyboardAddressParam param in KeyBoardAddressArray)
            {
                if (usageId == param.KeyId)
                {
                    // This permanently ORs 0x4000 into the table entry. A second lookup of the
                    // same key returns the already-flagged address.
                    addr = param.KeyAddress = (short)(param.KeyAddress | 0x4000);
                    break;
                }
            }
            return addr;
        }

        /// <summary>
        /// The first three selection ids are onboard profiles.
        /// </summary>
        public override uint MAX_MEMORY_PROFILE 
        { 
            get { return 3; } 
        }

        /// <summary>
        /// Reads one profile from the device. The normal layer and the Fn layer come in two bulk
        /// transfers, and then each key's four-byte record is decoded into a newly created profile.
        /// SOCD and turbo keys need one more read each, from the 0x4000 area. When the device is
        /// not active, it returns false with a null profile; otherwise it returns the last read's
        /// result.
        /// </summary>
        public override bool GetMemorryProfile(int selId, out ProfileBase profile)
        {
            // The normal layer spans addresses 0 to 447. The Fn layer is the same layout offset by
            // 512.
            const int nAddrMax = 447;

            // GetBuffer's end address is inclusive, so 0 to 447 reads 448 bytes, room for 112
            // four-byte records. The Fn read covers 512 to 959.
            const int nFnAddrMin = 512;
            const int nFnAddrMax = 512 + nAddrMax;

            // When CheckActive(1) fails, nothing is read and the out profile is null.
            bool rt = HidDevice.CheckActive(1);
            if (!rt)
            {
                profile = null;
                return false;
            }

            // Only selId values below MAX_MEMORY_PROFILE (3) count as onboard profiles, and their
            // device profile ids are one-based.
            bool isMemory = selId < MAX_MEMORY_PROFILE;

            byte profileId = 1;
            if (isMemory)
            {
                // Example: selId 2 gives device profile id 3. A selId of 3 or more keeps id 1.
                profileId = (byte)(selId + 1);
            }
            byte mcuProfileId = 0;
            HidDevice.GetProfileActive(ref mcuProfileId);
            // CreateProfile supplies the key list. Its ButtonsParam count decides how many records
            // are decoded below.
            profile = CreateProfile(selId, profileId, string.Format("Profile {0}", selId), isMemory);
            byte[] allAddrData;
            byte[] fnAddrData = new byte[0];
            byte[] tempData = new byte[4];

            rt = HidDevice.GetBuffer(0, nAddrMax, out allAddrData);
            if (rt)
            {
                rt = HidDevice.GetBuffer(nFnAddrMin, nFnAddrMax, out fnAddrData);
            }
            if (rt)
            {
                KeyButtonCount = (uint)profile.ButtonsParam.Count;
                KeyButtonIdList = new byte[KeyButtonCount];

                for (var i = 0; i < KeyButtonCount; ++i)
                {

                    KeyButtonIdList[i] = (byte)profile.ButtonsParam[i].KeyId;
                    int value = -1;
                    tempData = new byte[4];
                    try
                    {
                        // A key id that is missing from KeyUnitArray throws inside First. The
                        // throw is caught so that the key is skipped with value -1.
                        value = KeyUnitArray.First(p => p.Id == KeyButtonIdList[i]).Value;
                    }
                    catch (System.Exception ex)
                    {
                        ex.ToString();
                    }
                    if (value != -1)
                    {
                        // value is the key's usage, which is the key KeyBoardAddressArray is
                        // searched by.
                        var keyAddr = (ushort)GetKeyAdress(value, false);
                        // Each key record is 4 bytes at its address within the bulk read. The
                        // address must fall inside allAddrData.
                        Array.Copy(allAddrData, keyAddr, tempData, 0, 4);
                        var param = new ProfileKeyButtonParam();
                        // Starting from a copy keeps the KeyId of the created entry, which
                        // ParseButtonParam carries over.
                        param = Clone(profile.ButtonsParam[i]);
                        ParseButtonParam(tempData, ref param);
                        profile.ButtonsParam[i] = Clone(param);

                        keyAddr = (ushort)GetKeyAdress(value, false);
                        // The Fn buffer was read starting at 512, so the Fn record uses the
                        // unflagged address as an offset into it.
                        Array.Copy(fnAddrData, keyAddr, tempData, 0, 4);
                        param = new ProfileKeyButtonParam();
                        param = Clone(profile.FnButtonsParam[i]);
                        ParseButtonParam(tempData, ref param);
                        profile.FnButtonsParam[i] = Clone(param);


                        if (IsSupportSOCD && profile.ButtonsParam[i].FunctionId == 66)
                        {
                            // SOCD and turbo parameters are held at the key address with 0x4000
                            // set, and each needs its own 4-byte read.
                            keyAddr = (ushort)(keyAddr | 0x4000);
                            // rt takes this read's result, so a failed SOCD or turbo read makes
                            // the method return false even when both bulk reads worked.
                            rt = HidDevice.GetBuffer(keyAddr, keyAddr + 3, out tempData);
                            param = Clone(profile.ButtonsParam[i]);
                            ParseSOCDButtonParam(tempData, ref param);
                            profile.ButtonsParam[i] = Clone(param);
                        }
                        else if (this is IJmKbdMulitiHighFunction && profile.ButtonsParam[i].FunctionId == 11)
                        {
                            keyAddr = (ushort)(keyAddr | 0x4000);
                            rt = HidDevice.GetBuffer(keyAddr, keyAddr + 3, out tempData);
                            param = Clone(profile.ButtonsParam[i]);
                            ParseTurboButtonParam(tempData, ref param);
                            profile.ButtonsParam[i] = Clone(param);
                        }
                    }
                }

                if (this is ILed)
                {
                    LedInterface.GetLedParam<JmKeyboard>(this, profile.ProfileId, ref profile.LedParams);
                }
            }

            if (this is ILed)
            {
                LedInterface.GetLedParam<JmKeyboard>(this, profile.ProfileId, ref profile.LedParams);
            }

            return rt;
        }

        /// <summary>
        /// Reads a profile the same way as the overload above, except that the profile id is selId
        /// itself and the device's active profile is not queried. LED parameters are read only when
        /// both bulk reads succeed.
        /// </summary>
        public override bool GetMemorryProfile(int selId, byte memoryId, out ProfileBase profile)
        {
            const int nAddrMax = 447;

            const int nFnAddrMin = 512;
            const int nFnAddrMax = 512 + nAddrMax;

            bool rt = HidDevice.CheckActive(1);
            if (!rt)
            {
                profile = null;
                return false;
            }

            bool isMemory = selId < MAX_MEMORY_PROFILE;

            // In this overload the profile id is selId itself, not selId+1.
            byte profileId = (byte)selId;
            profile = CreateProfile(selId, profileId, string.Format("Profile {0}", selId), isMemory);
            byte[] allAddrData;
            // fnAddrData starts as a one-byte array, and the Fn bulk read replaces it.
            byte[] fnAddrData = new byte[1];
            byte[] tempData = new byte[4];

            rt = HidDevice.GetBuffer(0, nAddrMax, out allAddrData);
            if (rt)
            {
                rt = HidDevice.GetBuffer(nFnAddrMin, nFnAddrMax, out fnAddrData);
            }
            if (rt)
            {
                KeyButtonCount = (uint)profile.ButtonsParam.Count;
                KeyButtonIdList = new byte[KeyButtonCount];

                for (var i = 0; i < KeyButtonCount; ++i)
                {

                    // The key id is cast to byte for the id list, so ids above 255 lose their high
                    // bits there.
                    KeyButtonIdList[i] = (byte)profile.ButtonsParam[i].KeyId;
                    int value = -1;
                    tempData = new byte[4];
                    // Unlike the overload above, a missing key id throws InvalidOperationException
                    // here.
                    value = KeyUnitArray.First(p => p.Id == KeyButtonIdList[i]).Value;
                    if (value != -1)
                    {
                        var keyAddr = (ushort)GetKeyAdress(value, false);
                        Array.Copy(allAddrData, keyAddr, tempData, 0, 4);
                        var param = new ProfileKeyButtonParam();
                        param = Clone(profile.ButtonsParam[i]);
                        ParseButtonParam(tempData, ref param);
                        profile.ButtonsParam[i] = Clone(param);

                        keyAddr = (ushort)GetKeyAdress(value, false);
                        Array.Copy(fnAddrData, keyAddr, tempData, 0, 4);
                        param = new ProfileKeyButtonParam();
                        param = Clone(profile.FnButtonsParam[i]);
                        ParseButtonParam(tempData, ref param);
                        profile.FnButtonsParam[i] = Clone(param);


                        if (IsSupportSOCD && profile.ButtonsParam[i].FunctionId == 66)
                        {
                            keyAddr = (ushort)(keyAddr | 0x4000);
                            rt = HidDevice.GetBuffer(keyAddr, keyAddr + 3, out tempData);
                            param = Clone(profile.ButtonsParam[i]);
                            ParseSOCDButtonParam(tempData, ref param);
                            profile.ButtonsParam[i] = Clone(param);
                        }
                        else if (this is IJmKbdMulitiHighFunction && profile.ButtonsParam[i].FunctionId == 11)
                        {
                            keyAddr = (ushort)(keyAddr | 0x4000);
                            rt = HidDevice.GetBuffer(keyAddr, keyAddr + 3, out tempData);
                            param = Clone(profile.ButtonsParam[i]);
                            ParseTurboButtonParam(tempData, ref param);
                            profile.ButtonsParam[i] = Clone(param);
                        }
                    }
                }

                // This is the only LED read in this overload, and it runs only after both layers
                // were read.
                if (this is ILed)
                {
                    LedInterface.GetLedParam<JmKeyboard>(this, profile.ProfileId, ref profile.LedParams);
                }
            }
            return rt;
        }

        /// <summary>
        /// Loads every profile from the disk backups and brings the device in line with the
        /// selected one. When the selected profile has no backup, it is read from the device. The
        /// method also writes the chosen id to the ini file, makes sure each onboard slot has a
        /// backup, reloads ObscProfiles and rebuilds ObscProfileInfo.
        /// </summary>
        public bool GetProfilesJmBack()
        {
            ObservableCollection<ProfileBase> liProfiles;
            // liProfiles holds what the disk backups contain before any device read.
            GetHardDiskProfile(out liProfiles);
            bool rt = false;
            // When no profile id is saved in the ini file, the device's active profile is used and
            // written back to the file.
            int selId = Convert.ToInt32(Ini.GetValue("Profile", "ID", "-1"));
            byte mcuProfileActiveId = 0;
            // rt keeps this read's result. When a stored id exists, a failed read does not stop
            // the method at this point.
            rt = HidDevice.GetProfileActive(ref mcuProfileActiveId);

            if (selId == -1)
            {
                if (!rt)
                {
                    return false;
                }
                selId = mcuProfileActiveId;
                _sel_profile_id = mcuProfileActiveId;
                _proactiveSelProfileId = mcuProfileActiveId;
                Ini.SetValue("Profile", "ID", mcuProfileActiveId.ToString());
            }
            else
            {
                // When the stored id differs from the device's active profile, the device is
                // switched to the stored id.
                if (selId != mcuProfileActiveId)
                {
                    // Dongles use the SetProfileActive overload that takes the extra argument 500.
                    if (DevType == DeviceType.Dongle)
                    {
                        rt = HidDevice.SetProfileActive((byte)selId, 500);
                    }
                    else
                    {
                        rt = HidDevice.SetProfileActive((byte)selId);
                    }
                }
                // Both selection fields are set even when the switch failed. rt carries the
                // failure to the check below.
                _sel_profile_id = selId;
                _proactiveSelProfileId = selId;
            }
            ProfileBase profile = null;
            foreach (ProfileBase pro in liProfiles)
            {
                if (pro.ID == selId)
                {
                    profile = pro;
                    break;
                }
            }
            // A profile that has no disk backup is read from the device and backed up. Otherwise
            // the backup is applied to the device without key buttons.
            if (null == profile)
            {
                // The two-argument overload uses selId directly as the profile id.
                rt = GetMemorryProfile(selId, mcuProfileActiveId, out profile);
                if (rt)
                {
                    // The profile is added to the local list, so the slot loop below finds it and
                    // does not create a default for it.
                    BackupHarddiskProfile(selId, profile);
                    liProfiles.Add(profile);
                }
            }
            else
            {
                // Device active id 1 together with profile id 0 is treated as the same profile, so
                // no switch is sent.
                if (!(mcuProfileActiveId == 1 && profile.ProfileId == 0)
                 && mcuProfileActiveId != profile.ProfileId)
                {
                    if (DevType == DeviceType.Dongle)
                    {
                        rt = HidDevice.SetProfileActive(profile.ProfileId, 500);
                    }
                    else
                    {
                        rt = HidDevice.SetProfileActive(profile.ProfileId);
                    }
                }
                // SetParamWithoutKeyButton writes the stored profile to the device through
                // SaveMemorryProfileFunction and then sends its 208/209 records again.
                SetParamWithoutKeyButton(profile);
            }
            // A failed device read or profile switch stops the load before any missing profile
            // files are created.
            if (!rt)
            {
                return false;
            }
            // Every onboard slot must have a backup file. Default profiles are created for missing
            // slots before the whole list is reloaded from disk.
            for (int i = 0; i < MAX_MEMORY_PROFILE; i++)
            {
                ProfileBase profileBase = null;
                foreach (ProfileBase pro in liProfiles)
                {
                    if (pro.ID == i)
                    {
                        profileBase = pro;
                        break;
                    }
                }
                if (null == profileBase)
                {
                    // A missing slot i gets device profile id i and is marked onboard.
                    profileBase = CreateProfile(i, (byte)i, string.Format("Profile {0}", i), true);
                    BackupHarddiskProfile(i, profileBase);
                }
            }

            // Reading from disk again picks up every backup written above.
            GetHardDiskProfile(out _obscProfiles);
            ObscProfileBackup = Clone(ObscProfiles);
            // These check text and macro assignments again against the reloaded profiles.
            // CheckMacroFunction recounts the macro bindings for CurrentProfile.
            CheckTextFunction();
            CheckMacroFunction();
            ObservableCollection<ProfileInfomation> proinfo = new ObservableCollection<ProfileInfomation>();
            for (int i = 0; i < ObscProfiles.Count; i++)
            {
                // IDs are renumbered to the position in the reloaded list, so ID and index stay
                // the same.
                ObscProfiles[i].ID = i;
                ProfileInfomation p = new ProfileInfomation(i, ObscProfiles[i].ProfileId, ObscProfiles[i].Name);
                proinfo.Add(p);
            }

            // ObscProfileInfo supplies the names that GetFunctionParam shows on profile-switch
            // keys.
            ObscProfileInfo = proinfo;

            return rt;
        }
        /// <summary>
        /// The subdirectories are deleted first, then the directory itself, including its files. A
        /// missing path is ignored.
        /// </summary>
        public void DeleteConfigDirectory(string path)
        {
            DirectoryInfo info = new DirectoryInfo(path);
            if (info.Exists)
            {
                DirectoryInfo[] fileinfo = info.GetDirectories();
                foreach (DirectoryInfo file in fileinfo)
                {
                    file.Delete(true);
                }
                info.Delete(true);
            }
        }

        /// <summary>
        /// Runs the same steps as GetProfilesJmBack. It picks the selected id from the ini file or
        /// the device, brings the device to it, reads the profile from the device when no backup
        /// exists, creates backups for missing onboard slots, and then reloads ObscProfiles and
        /// rebuilds ObscProfileInfo. It returns false when there is no stored id and the active
        /// profile cannot be read, or when a switch or a read fails.
        /// </summary>
        public override bool GetProfilesJm()
        {
            ObservableCollection<ProfileBase> liProfiles;
            GetHardDiskProfile(out liProfiles);
            bool rt = false;
            int selId = Convert.ToInt32(Ini.GetValue("Profile", "ID", "-1"));
            byte mcuProfileActiveId = 0;
            rt = HidDevice.GetProfileActive(ref mcuProfileActiveId);

            if (selId == -1)
            {
                if (!rt)
                {
                    return false;
                }
                selId = mcuProfileActiveId;
                _sel_profile_id = mcuProfileActiveId;
                _proactiveSelProfileId = mcuProfileActiveId;
                // The device's active profile becomes the remembered selection for the next start.
                Ini.SetValue("Profile", "ID", mcuProfileActiveId.ToString());
            }
            else
            {
                if (selId != mcuProfileActiveId)
                {
                    if (DevType == DeviceType.Dongle)
                    {
                        rt = HidDevice.SetProfileActive((byte)selId, 500);
                    }
                    else
                    {
                        rt = HidDevice.SetProfileActive((byte)selId);
                    }
                }
                _sel_profile_id = selId;
                _proactiveSelProfileId = selId;
            }
            ProfileBase profile = null;
            foreach (ProfileBase pro in liProfiles)
            {
                if (pro.ID == selId)
                {
                    profile = pro;
                    break;
                }
            }
            if (null == profile)
            {
                // As in GetProfilesJmBack, a profile with no backup is read through the
                // two-argument overload and then saved to disk.
                rt = GetMemorryProfile(selId, mcuProfileActiveId, out profile);
                if (rt)
                {
                    BackupHarddiskProfile(selId, profile);
                    liProfiles.Add(profile);
                }
            }
            else
            {
                if (!(mcuProfileActiveId == 1 && profile.ProfileId == 0)
                 && mcuProfileActiveId != profile.ProfileId)
                {
                    if (DevType == DeviceType.Dongle)
                    {
                        rt = HidDevice.SetProfileActive(profile.ProfileId, 500);
                    }
                    else
                    {
                        rt = HidDevice.SetProfileActive(profile.ProfileId);
                    }
                }
                SetParamWithoutKeyButton(profile);
            }
            if (!rt)
            {
                return false;
            }
            // The cast makes the comparison with the unsigned MAX_MEMORY_PROFILE an int
            // comparison.
            for (int i = 0; i < (int)MAX_MEMORY_PROFILE; i++)
            {
                ProfileBase profileBase = null;
                foreach (ProfileBase pro in liProfiles)
                {
                    if (pro.ID == i)
                    {
                        profileBase = pro;
                        break;
                    }
                }
                if (null == profileBase)
                {
                    profileBase = CreateProfile(i, (byte)i, string.Format("Profile {0}", i), true);
                    BackupHarddiskProfile(i, profileBase);
                }

            }

            // The out argument writes straight into the backing field _obscProfiles.
            GetHardDiskProfile(out _obscProfiles);
            ObscProfileBackup = Clone(ObscProfiles);
            CheckTextFunction();
            CheckMacroFunction();
            ObservableCollection<ProfileInfomation> proinfo = new ObservableCollection<ProfileInfomation>();
            for (int i = 0; i < ObscProfiles.Count; i++)
            {
                ObscProfiles[i].ID = i;
                ProfileInfomation p = new ProfileInfomation(i, ObscProfiles[i].ProfileId, ObscProfiles[i].Name);
                proinfo.Add(p);
            }

            ObscProfileInfo = proinfo;

            return rt;
        }
        /// <summary>
        /// Handles a profile change from the UI. When there was a previous selection, it stores the
        /// new id, switches the device, reads the new profile into ObscProfiles, refreshes the key
        /// lists and then waits 100 ms. Without a previous selection, it calls SetProfileActive.
        /// ProfileSelectedChanged is raised last. Because the method is async void, callers can
        /// neither await it nor catch its exceptions.
        /// </summary>
        protected override async void ProfileSelectedChangedFunc(byte profileId, int selectedId, int oldSelId)
        {
            if (selectedId >= 0)
            {
                // After a switch, edits start on the normal layer.
                sel_fn_layer = 0;
                byte oldProfileId = 0;
                if (oldSelId >= 0)
                {
                    // The previous id is read before the ini value is overwritten.
                    int oldId = Convert.ToInt32(Ini.GetValue("Profile", "ID", "0"));
                    // The new id is stored even if the device switch below fails.
                    Ini.SetValue("Profile", "ID", selectedId.ToString());
                    // Both ids must index into ObscProfiles before the old profile is read. The
                    // new profile is then switched to on the device and read back.
                    if (selectedId != oldId && ObscProfiles.Count > selectedId && ObscProfiles.Count > oldId)
                    {
                        bool isOld = ObscProfiles[oldId].IsOnBoard;
                        bool rt = false;
                        if (DevType == DeviceType.Dongle)
                        {
                            rt = HidDevice.SetProfileActive((byte)selectedId, 500);
                        }
                        else
                        {
                            rt = HidDevice.SetProfileActive((byte)selectedId);
                        }
                        if (rt)
                        {
                            ProfileBase profile;
                            // The two-argument overload reads the profile with a profile id equal
                            // to selectedId.
                            rt = GetMemorryProfile(selectedId, (byte)selectedId, out profile);
                            if (rt)
                            {
                                bool isFind = false;
                                int Profilesindex = 0;
                                foreach (ProfileBase pro in ObscProfiles)
                                {
                                    // Profiles are matched by ProfileId, not by their position in
                                    // the list.
                                    if (pro.ProfileId == profile.ProfileId)
                                    {
                                        isFind = true;
                                        break;
                                    }
                                    Profilesindex++;
                                }
                                if (isFind)
                                {
                                    // An existing entry is replaced by a copy, and
                                    // CheckCurrentMacroFunction writes that profile's macro keys
                                    // to the device again.
                                    ObscProfiles[Profilesindex] = Clone(profile);
                                    CheckCurrentMacroFunction(ObscProfiles[Profilesindex]);
                                }
                                else
                                {
                                    CheckCurrentMacroFunction(profile);
                                    ObscProfiles.Add(profile);
                                }
                                // RefreshFunctionParam replaces only the key list entries that
                                // changed.
                                RefreshFunctionParam();
                            }
                        }
                        // This short pause lets the device settle after the switch. Being awaited,
                        // it runs off the UI thread.
                        await Task.Run(() =>
                        {
                            Thread.Sleep(100);
                        });
                    }

                    // oldProfileId is taken from the old selection only when that index exists in
                    // the list.
                    if (ObscProfiles.Count > oldSelId)
                    {
                        oldProfileId = ObscProfiles[oldSelId].ProfileId;
                    }
                }
                else
                {
                    SetProfileActive(profileId, oldProfileId);
                }
                if (ProfileSelectedChanged != null)
                {
                    ProfileSelectedChanged(profileId, selectedId, oldSelId);
                }
            }
        }

        /// <summary>
        /// 设置无按键参数
        /// 可默认实现
        /// </summary>
        public override void SetParamWithoutKeyButton(ProfileBase profile)
        {
            // Writes the whole profile to the device through SaveMemorryProfileFunction, then
            // sends the 208/209 records of both layers once more.
            SaveMemorryProfileFunction(profile);
            foreach (ProfileKeyButtonParam keyParam in profile.ButtonsParam)
            {
                if (keyParam.FunctionId == 208 || keyParam.FunctionId == 209)
                {
                    byte[] param = new byte[4];
                    param[0] = 0x0B;
                    // Byte 1 is the low eight bits of the key id.
                    param[1] = (byte)(keyParam.KeyId & 0xFF);
                    // The 208/209 records are sent again on every apply, using the same packing as
                    // WelverenButtonToJm, with the checksum in byte 3.
                    param[2] = (byte)(((keyParam.KeyId >> 8) & 0x0F) | (keyParam.FunctionId == 208 ? 0 : 1) << 4);
                    // Byte 3 is still 0 when the checksum is computed over all four bytes.
                    param[3] = JmUsbHidDevice.CheckSum(param, 0, 4);
                    SetKeyboardKeyAssign((short)keyParam.KeyId, param, sel_fn_layer == 1);
                }
            }
            foreach (ProfileKeyButtonParam keyParam in profile.FnButtonsParam)
            {
                if (keyParam.FunctionId == 208 || keyParam.FunctionId == 209)
                {
                    byte[] param = new byte[4];
                    param[0] = 0x0B;
                    param[1] = (byte)(keyParam.KeyId & 0xFF);
                    param[2] = (byte)(((keyParam.KeyId >> 8) & 0x0F) | (keyParam.FunctionId == 208 ? 0 : 1) << 4);
                    param[3] = JmUsbHidDevice.CheckSum(param, 0, 4);
                    SetKeyboardKeyAssign((short)keyParam.KeyId, param, sel_fn_layer == 1);
                }
            }
        }

        /// <summary>
        /// 转换键盘参数
        /// </summary>
        /// <param name="keyData">原始参数</param>
        /// <param name="functionId">FunctionId</param>
        /// <param name="param">Data</param>
        public virtual void JmKeyToWelveren(byte[] keyData, out byte functionId, out byte[] param)
        {
            // Unknown action types fall back to function 6 with all-zero data.
            functionId = 6;
            // Decodes a four-byte device record into a function id and five data bytes, the
            // direction opposite to WelverenButtonToJm. Byte 3, the checksum, is not checked.
            param = new byte[5] { 0, 0, 0, 0, 0 };
            // The low nibble of byte 0 selects the action type. The high nibble carries flags: 3
            // means SOCD and 5 means turbo (see case 2).
            int action = keyData[0] & 0x0F;/* 解析动作类型变量*/
            switch (action)
            {
                case 0:  /*无功能键*/
                    functionId = 0;
                    break;
                // Action 1 is a single modifier. Byte 1 is copied to param[0] only when it is one
                // of the eight single-bit values, so 0x03 leaves param[0] at 0.
                case 1:/* 普通按键 */
                    functionId = 6;
                    byte thirdByte = keyData[1];
                    switch (thirdByte)
                    {
                        case 1:
                            param[0] = 0x01;
                            break;
                        case 2:
                            param[0] = 0x02;
                            break;
                        case 4:
                            param[0] = 0x04;
                            break;
                        case 8:
                            param[0] = 0x08;
                            break;
                        case 0x10:
                            param[0] = 0x10;
                            break;
                        case 0x20:
                            param[0] = 0x20;
                            break;
                        case 0x40:
                            param[0] = 0x40;
                            break;
                        case 0x80:
                            param[0] = 0x80;
                            break;
                        default:
                            break;
                    }
                    break;
                // A plain key keeps its usage in param[1], where WelverenButtonToJm's type 2
                // record holds it in byte 1.
                case 2:/* 组合按键 */
                    functionId = 6;
                    param[1] = keyData[1];
                    // A combination key whose high nibble is 3 is read back as SOCD (66), and one
                    // whose high nibble is 5 as turbo (11). Their extra data is read separately
                    // from the 0x4000 area.
                    if (((keyData[0] >> 4) & 0x0F) == 3)
                    {
                        functionId = 66;
                    }
                    else if (((keyData[0] >> 4) & 0x0F) == 5)
                    {
                        functionId = 11;
                    }
                    break;
                // Media records hold the two bytes in the opposite order to the profile data: byte
                // 2 goes to param[0] and byte 1 to param[1].
                case 3:/* 媒体按键 */
                    functionId = 8;
                    param[0] = keyData[2];
                    param[1] = keyData[1];
                    break;
                // The values 1, 2 and 4 in byte 1 map to 0x81, 0x82 and 0x83, the same pairs
                // WelverenButtonToJm uses for function 7.
                case 4:/* 组合媒体按键 */
                    functionId = 7;
                    if (keyData[1] == 1)
                    {
                        param[0] = 0x81;
                    }
                    else if (keyData[1] == 2)
                    {
                        param[0] = 0x82;
                    }
                    else if (keyData[1] == 4)
                    {
                        param[0] = 0x83;
                    }
                    break;
                // Action 5 carries a sub-code in byte 1 that picks the function. An unlisted
                // sub-code leaves function 6 with zero data, and sub-codes 0 to 2 keep the code in
                // param[0].
                case 5:/* 鼠标键 */
                    byte ku = keyData[1];
                    switch (ku)
                    {
                        case 0:
                        case 1:
                        case 2:
                            functionId = 41;
                            param[0] = keyData[1];
                            break;
                        case 3:
                            functionId = 42;
                            break;
                        case 4:
                            functionId = 30;
                            break;
                        case 7:
                            functionId = 55;
                            param[0] = 1;
                            param[1] = 1;
                            break;
                        case 12:
                            functionId = 48;
                            param[1] = 0;
                            break;
                        case 13:
                            functionId = 48;
                            param[1] = 1;
                            break;
                        case 14:
                            functionId = 54;
                            param[0] = 1;
                            param[1] = 1;
                            param[2] = 1;
                            break;
                        case 15:
                            functionId = 51;
                            break;
                        case 16:
                            functionId = 52;
                            break;
                        case 23:
                            functionId = 44;
                            param[1] = 3;
                            break;
                        case 0xF0:
                            functionId = 45;
                            break;
                        case 0xF1:
                            functionId = 48;
                            param[1] = 0;
                            break;
                        case 0xF2:
                            functionId = 48;
                            param[1] = 1;
                            break;
                        case 243:
                            functionId = 47;
                            break;
                        case 245:
                            functionId = 223;
                            break;
                        case 246:
                            functionId = 224;
                            break;
                        case 247:
                            functionId = 225;
                            break;
                        case 0xFC:
                            functionId = 227;
                            break;
                        default:
                            break;
                    }
                    break;
                // Action 6 reads back as function 10 with 0x40, the form that GetFunctionParam
                // treats as the Fn key.
                case 6:  /*Fn按键*/
                    functionId = 10;
                    param[0] = 0x40;
                    break;
                // Action 7 is a modifier with a key: byte 1 is the modifier mask and byte 2 is the
                // usage, the layout of WelverenButtonToJm's type 7 record.
                case 7:
                    functionId = 6;
                    param[0] = keyData[1];
                    param[1] = keyData[2];
                    break;
                case 8:
                    // The device stores macro slots zero-based. One is added here to get back the
                    // profile's macro id, which reverses WelverenButtonToJm.
                    param[0] = (byte)(keyData[1] + 1);
                    // The values 254 and 255 in byte 2 mark repeat modes 13 and 14. Any other
                    // value is a repeat count for function 12.
                    if (keyData[2] == 254)
                    {
                        functionId = 13;
                    }
                    else if (keyData[2] == 255)
                    {
                        functionId = 14;
                    }
                    else
                    {
                        functionId = 12;
                        param[2] = keyData[2];
                        param[0] = (byte)(keyData[1] + 1);
                    }
                    break;
                case 9:  /*程序指令*/
                    functionId = 27;
                    break;
                // Action 10 reads back as function 1, and byte 1 chooses param[0] from the table
                // below.
                case 10:
                    functionId = 1;
                    if (keyData[1] == 1)
                    {
                        param[0] = 1;
                    }
                    else if (keyData[1] == 2)
                    {
                        param[0] = 3;
                    }
                    else if (keyData[1] == 4)
                    {
                        param[0] = 2;
                    }
                    else if (keyData[1] == 8)
                    {
                        param[0] = 5;
                    }
                    else if (keyData[1] == 0x10)
                    {
                        param[0] = 4;
                    }
                    break;
                case 11:
                    // If the 0x10 bit of byte 2 is set, the function is 209, otherwise 208.
                    // This matches the encoding in WelverenButtonToJm.
                    functionId = (byte)(((keyData[2] & 0x10) == 0) ? 208 : 209);
                    param[0] = keyData[0];
                    param[1] = (byte)(keyData[1] & 0x0F);
                    break;
                // Action 12 keeps the defaults, function 6 with zero data.
                case 12:
                    break;
                // Action 13 reads back as function 2 when byte 2 is 0x02, and otherwise as
                // function 3 with byte 1 in param[2].
                case 13:
                    param[0] = 1;
                    if (keyData[2] == 0x02)
                    {
                        functionId = 2;
                    }
                    else
                    {
                        functionId = 3;
                        param[2] = keyData[1];
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Decodes a record read from a key's SOCD area. Byte 0 is copied unchanged;
        /// ParseJmSOCDKeyParam writes 1 there when it builds the record.
        /// </summary>
        public virtual void JmSOCDKeyToWelveren(byte[] keyData, out byte functionId, out byte[] param)
        {
            functionId = 66;
            param = new byte[5] { 0, 0, 0, 0, 0 };
            param[0] = keyData[0];
            // SOCD partner keys are stored as matrix indexes, and GetUsageIdByIndex maps them back
            // to usage ids.
            param[1] = (byte)GetUsageIdByIndex(keyData[1]);
            param[2] = (byte)GetUsageIdByIndex(keyData[2]);
        }

        public virtual void JmTurboKeyToWelveren(ProfileKeyButtonParam btnParam, byte[] keyData, out byte functionId, out byte[] param)
        {
            functionId = 11;
            param = new byte[5] { 0, 0, 0, 0, 0 };
            param[0] = keyData[0];
            // Turbo read-back keeps data[1] from the existing profile entry, because the turbo
            // record on the device does not carry it.
            param[1] = btnParam.Data[1];
            // Byte 2 is the turbo rate that SetKeyTurbo writes.
            param[2] = keyData[2];
        }

        /// <summary>
        /// The reverse of GetKeyValue: returns the Id of the first KeyUnit whose Value is usageId,
        /// or -1 when there is none.
        /// </summary>
        public int KeyUsageIdToKeyId(short usageId)
        {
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

        /// <summary>
        /// 外部设置键盘按键数据接口
        /// 可默认实现
        /// </summary>
        public override bool SetKeyButtonFunction(KeyButtonParamBase Param, bool saveImmediately = false)
        {
            // Applies one key assignment to the selected profile and layer and, when that profile
            // is onboard, writes it to the device. Param.ID is the position in the layer list. The
            // profile, ObscProfileBackup and the disk backup are updated first. The device write
            // then depends on the function: macros write a key record and macro data, SOCD and
            // turbo write a key record and an extra record, and other functions are written only
            // when they differ from the device.
            bool res = HidDevice.CheckActive(1);
            if (!res)
            {
                return (res);
            }
            if (CurrentProfile != null)
            {
                // Writes go to the layer chosen by sel_fn_layer. The profile and its disk backup
                // are updated before the device write, so a failed write still leaves the new
                // value saved.
                List<ProfileKeyButtonParam> keyParams = sel_fn_layer == 0 ? CurrentProfile.ButtonsParam : CurrentProfile.FnButtonsParam;
                // Param.ID must be a valid index into the chosen layer list.
                int index = Param.ID;
                // The old function and a copy of the old entry are kept, so that a key leaving
                // SOCD can release its partner below.
                var oldFunctId = keyParams[index].FunctionId;
                ProfileKeyButtonParam oldKeyParamBase = Clone(keyParams[index]);
                keyParams[index].FunctionId = Param.FunctionId;
                keyParams[index].KeyId = Param.KeyId;
                keyParams[index].Context = string.Format("{0}", Param.Context);
                keyParams[index].Name = string.Format("{0}", Param.Name);
                // CopyParam takes the data bytes. The function, key id, Context and Name are set
                // just above.
                keyParams[index].CopyParam(Param.Data);
                // The backup copy is made from the updated profile, so SetFunctionBackup later
                // restores to this state.
                ObscProfileBackup[sel_profile_id] = Clone(CurrentProfile);
                BackupHarddiskProfile(sel_profile_id, CurrentProfile);
                // The device code works on a copy, so later edits to btnParam do not reach the
                // saved entry.
                ProfileKeyButtonParam btnParam = Clone(keyParams[index]);
                res = true;
                byte[] paramData, keyData;
                int dataKeyId;
                // A profile that is not onboard is only saved, and res stays true.
                if (CurrentProfile.IsOnBoard)
                {
                    // WelverenButtonToJm returns true for every function, and dataKeyId comes back
                    // equal to btnParam.KeyId.
                    bool rt = WelverenButtonToJm(btnParam.FunctionId, btnParam.Data, btnParam.KeyId, out paramData, out keyData, out dataKeyId);
                    if (rt)
                    {
                        // When a key leaves SOCD, its partner key (the other id in
                        // Data[1]/Data[2]) is returned to its default normal-layer function on the
                        // device and in the lists.
                        if (IsSupportSOCD && oldFunctId == 66)
                        {
                            byte[] oldSocdData = new byte[2] { oldKeyParamBase.Data[1], oldKeyParamBase.Data[2] };
                            byte secondId = 0;
                            // The partner is the KeyUnit whose Value matches Data[1] or Data[2]
                            // and which is not the key itself. Example: key 40 paired through
                            // usage X, its own, and usage Y gives the id of the unit whose Value
                            // is Y.
                            foreach (KeyUnit unit in KeyUnitArray)
                            {
                                if (unit.Value == oldKeyParamBase.Data[1])
                                {
                                    if (oldKeyParamBase.KeyId == unit.Id)
                                    {
                                        continue;
                                    }
                                    secondId = unit.Id;
                                    break;
                                }
                                if (unit.Value == oldKeyParamBase.Data[2] && oldKeyParamBase.KeyId != unit.Id)
                                {
                                    secondId = unit.Id;
                                    break;
                                }
                            }
                            // First throws when the partner is not in the default list, so the
                            // null check that follows never sees null.
                            var velocityParam = ProfileDefalut.ButtonsParam.First(p => p.KeyId == secondId);
                            if (velocityParam != null)
                            {
                                byte[] velocityData, velocityKeyData;
                                int velocityKeyId;
                                rt = WelverenButtonToJm(velocityParam.FunctionId, velocityParam.Data, velocityParam.KeyId, out velocityData, out velocityKeyData, out velocityKeyId);
                                if (rt)
                                {
                                    // The partner's record is addressed by its key id and written
                                    // to the layer that sel_fn_layer selects.
                                    res = SetKeyboardKeyAssign((short)velocityParam.KeyId, velocityData, sel_fn_layer == 1);
                                    if (res)
                                    {
                                        var keyParamBase = keyParams.First(p => p.KeyId == secondId);
                                        // ObscKeyButtons is updated directly, so the normal-layer
                                        // list shows the partner's default even before the
                                        // refresh.
                                        var keyParam = ObscKeyButtons.First(p => p.KeyId == secondId);
                                        if (keyParamBase != null && keyParam != null)
                                        {
                                            // Both the profile entry and the list item take the
                                            // partner's default function, id, text and data.
                                            keyParam.FunctionId = keyParamBase.FunctionId = velocityParam.FunctionId;
                                            keyParamBase.KeyId = keyParam.KeyId = velocityParam.KeyId;
                                            keyParam.Context = keyParamBase.Context = string.Format("{0}", velocityParam.Context);
                                            keyParam.Name = keyParamBase.Name = string.Format("{0}", velocityParam.Name);
                                            Buffer.BlockCopy(velocityParam.Data, 0, keyParamBase.Data, 0, 5);
                                            keyParamBase.CopyParam(velocityParam.Data);
                                            // The backup copy and the disk file are written again
                                            // so that they include the partner's reset.
                                            ObscProfileBackup[sel_profile_id] = Clone(CurrentProfile);
                                            BackupHarddiskProfile(sel_profile_id, CurrentProfile);
                                            if (this is IInputDevice)
                                            {
                                                IInputDevice input = this;
                                                if (input != null)
                                                {
                                                    // RefreshFunctionParam replaces the list entries
                                                    // that changed. FreshLabel, when set, tells the UI
                                                    // to redraw its labels.
                                                    input.RefreshFunctionParam();
                                                    if (null != FreshLabel)
                                                        FreshLabel();
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        if (btnParam.FunctionId >= 12
                            && btnParam.FunctionId <= 15)
                        {
                            byte[] buf = null;
                            byte[] macName = null;
                            // DeviceBase.ObscMacroPkg is static, so all devices share the macros.
                            // The package is matched by Data[0], the macro id.
                            foreach (MacroPackage pkg in DeviceBase.ObscMacroPkg)
                            {
                                if (pkg.macroInfo.TheId == btnParam.Data[0])
                                {
                                    // Encoding.Default is the system's default code page, so the
                                    // header length is a byte count and can differ from the number
                                    // of characters.
                                    macName = System.Text.Encoding.Default.GetBytes(pkg.macroInfo.Name);
                                    int count;
                                    this.StandarJmMacro(pkg.macroData, out buf, out count);
                                    break;
                                }
                            }
                            if (buf != null)
                            {
                                //保证宏有数据，才进行后面的操作
                                paramData = GetSpecialKeyData(btnParam.KeyId, paramData);
                                // The macro data is written only after the device accepts the key
                                // record.
                                res = SetKeyboardKeyAssign((short)dataKeyId, paramData, sel_fn_layer == 1);
                                if (res)
                                {
                                    // The macro block is a 31-byte header followed by the encoded
                                    // events. Header byte 0 is the name length and the name starts
                                    // at byte 1. Unused header bytes stay 0xFF. A name longer than
                                    // 30 bytes would not fit the header.
                                    byte[] macData = new byte[buf.Length + 31];
                                    for (int i = 0; i < 31; i++)
                                    {
                                        macData[i] = 0xFF;
                                    }
                                    macData[0] = (byte)macName.Length;
                                    Buffer.BlockCopy(macName, 0, macData, 1, macName.Length);
                                    Buffer.BlockCopy(buf, 0, macData, 31, buf.Length);
                                    // The macro slot is taken from paramData[1], which
                                    // WelverenButtonToJm sets to the macro id minus one.
                                    res = HidDevice.WriteMacroData(paramData[1], macData);
                                }
                            }
                            else
                            {
                                // A macro with no event data is not written. The key gets its
                                // default function instead.
                                KeyButtonUnit keyUnit = GetKeyDefaultFunction(btnParam.KeyId, sel_fn_layer);
                                if (WelverenButtonToJm(keyUnit.FunctionId, keyUnit.Data, keyUnit.KeyId, out paramData, out keyData, out dataKeyId))
                                {
                                    res = SetKeyboardKeyAssign((short)dataKeyId, paramData, sel_fn_layer == 1);
                                }
                            }
                        }
                        else if (btnParam.FunctionId == 66)
                        {
                            byte[] setJmData, setSocdData;
                            // The key record comes from the key's default with the SOCD flag set.
                            // The SOCD record comes from the partner usages in paramData.
                            ParseJmSOCDKeyParam(btnParam.KeyId, paramData, out setJmData, out setSocdData);
                            if (setJmData != null)
                            {
                                res = SetKeyboardKeyAssign((short)dataKeyId, setJmData, sel_fn_layer == 1);
                            }
                            if (res && setSocdData != null)
                            {

                                // The key id is cast to byte before SetKeySOCD looks it up in
                                // KeyUnitArray, so ids above 255 lose their high bits.
                                res = SetKeySOCD((byte)dataKeyId, setSocdData);
                            }
                        }
                        else if (btnParam.FunctionId == 11)
                        {
                            // A copy is changed, so paramData still holds the rate in byte 2 when
                            // it is passed to SetKeyTurbo.
                            byte[] tempData = new byte[4];
                            Array.Copy(paramData, tempData, 4);
                            // A turbo key is a combination record with the 0x50 flag and byte 2
                            // cleared. The turbo rate is written separately to the 0x4000 area.
                            tempData[0] = (byte)((paramData[0] | 0x50));
                            tempData[2] = 0;
                            tempData[3] = JmUsbHidDevice.CheckSum(tempData);
                            tempData = GetSpecialKeyData(btnParam.KeyId, tempData);
                            res = SetKeyboardKeyAssign((short)dataKeyId, tempData, sel_fn_layer == 1);
                            // The result of SetKeyTurbo is not assigned to res, so the return
                            // value reflects only the key record write.
                            SetKeyTurbo((byte)dataKeyId, paramData);
                        }
                        else if (btnParam.FunctionId == 208 || btnParam.FunctionId == 209)
                        {
                            byte[] getdata;
                            // The current record is read first, so an identical record is not
                            // written again.
                            res = GetKeyboardKeyAssign((short)btnParam.KeyId, out getdata, sel_fn_layer == 1);
                            if (!res)
                            {
                                // A failed read returns false, but the profile and its backups
                                // already hold the new value.
                                return false;
                            }
                            // The write is skipped when the device already holds an equal record.
                            // EqualsBytes_Jm ignores the checksum.
                            if (!EqualsBytes_Jm(getdata, paramData))
                            {
                                paramData = GetSpecialKeyData(btnParam.KeyId, paramData);
                                res = SetKeyboardKeyAssign((short)dataKeyId, paramData, sel_fn_layer == 1);
                            }
                        }
                        else
                        {
                            byte[] getdata;
                            res = GetKeyboardKeyAssign((short)btnParam.KeyId, out getdata, sel_fn_layer == 1);
                            if (!res)
                            {
                                return false;
                            }
                            if (!EqualsBytes_Jm(getdata, paramData))
                            {
                                paramData = GetSpecialKeyData(btnParam.KeyId, paramData);
                                res = SetKeyboardKeyAssign((short)dataKeyId, paramData, sel_fn_layer == 1);
                            }
                        }
                    }
                }
            }
            return (res);
        }

        /// <summary>
        /// 外部设置键盘按键数据接口
        /// 可默认实现
        /// </summary>
        public override bool SetKeyButtonFunction(KeyButtonParamBase Param, ProfileBase profile, byte layer, bool saveImmediately = false)
        {
            // This overload takes its layer and profile explicitly, but some branches still use
            // sel_fn_layer for the layer.
            List<ProfileKeyButtonParam> keyParams = layer == 0 ? profile.ButtonsParam : profile.FnButtonsParam;
            // Applies an assignment to the given profile and layer instead of the selected ones,
            // and writes it to the device when that profile is onboard. Unlike the overload above,
            // it does not check that the device is active, and profile must not be null.
            int index = Param.ID;
            var oldFunctId = keyParams[index].FunctionId;
            ProfileKeyButtonParam oldKeyParamBase = Clone(keyParams[index]);
            keyParams[index].FunctionId = Param.FunctionId;
            keyParams[index].KeyId = Param.KeyId;
            keyParams[index].Context = string.Format("{0}", Param.Context);
            keyParams[index].Name = string.Format("{0}", Param.Name);
            keyParams[index].CopyParam(Param.Data);
            // profile.ID must be a valid index into ObscProfileBackup.
            ObscProfileBackup[profile.ID] = Clone(profile);
            BackupHarddiskProfile(profile.ID, profile);

            ProfileKeyButtonParam btnParam = Clone(keyParams[index]);
            bool res = true;
            byte[] paramData, keyData;
            int dataKeyId;
            // A profile that is not onboard is only saved, and res stays true.
            if (profile.IsOnBoard)
            {
                // 启用了参数设备，会立即写入数据
                bool rt = WelverenButtonToJm(btnParam.FunctionId, btnParam.Data, btnParam.KeyId, out paramData, out keyData, out dataKeyId);
                if (rt)
                {
                    if (IsSupportSOCD && oldFunctId == 66)
                    {
                        byte[] oldSocdData = new byte[2] { oldKeyParamBase.Data[1], oldKeyParamBase.Data[2] };
                        byte secondId = 0;
                        foreach (KeyUnit unit in KeyUnitArray)
                        {
                            if (unit.Value == oldKeyParamBase.Data[1])
                            {
                                if (oldKeyParamBase.KeyId == unit.Id)
                                {
                                    continue;
                                }
                                secondId = unit.Id;
                                break;
                            }
                            if (unit.Value == oldKeyParamBase.Data[2] && oldKeyParamBase.KeyId != unit.Id)
                            {
                                secondId = unit.Id;
                                break;
                            }
                        }
                        var velocityParam = ProfileDefalut.ButtonsParam.First(p => p.KeyId == secondId);
                        if (velocityParam != null)
                        {
                            byte[] velocityData, velocityKeyData;
                            int velocityKeyId;
                            rt = WelverenButtonToJm(velocityParam.FunctionId, velocityParam.Data, velocityParam.KeyId, out velocityData, out velocityKeyData, out velocityKeyId);
                            if (rt)
                            {
                                res = SetKeyboardKeyAssign((short)velocityParam.KeyId, velocityData, sel_fn_layer == 1);
                                if (res)
                                {
                                    var keyParamBase = keyParams.First(p => p.KeyId == secondId);
                                    if (keyParamBase != null)
                                    {
                                        keyParamBase.FunctionId = velocityParam.FunctionId;
                                        keyParamBase.KeyId = velocityParam.KeyId;
                                        keyParamBase.Context = string.Format("{0}", velocityParam.Context);
                                        keyParamBase.Name = string.Format("{0}", velocityParam.Name);
                                        keyParamBase.CopyParam(velocityParam.Data);
                                        ObscProfileBackup[sel_profile_id] = Clone(CurrentProfile);
                                        BackupHarddiskProfile(sel_profile_id, CurrentProfile);
                                        if (this is IInputDevice)
                                        {
                                            IInputDevice input = this;
                                            if (input != null)
                                            {
                                                input.RefreshFunctionParam();
                                                if (null != FreshLabel)
                                                    FreshLabel();
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    if (btnParam.FunctionId >= 12
                        && btnParam.FunctionId <= 15)
                    {
                        byte[] buf = null;
                        byte[] macName = null;
                        foreach (MacroPackage pkg in DeviceBase.ObscMacroPkg)
                        {
                            if (pkg.macroInfo.TheId == btnParam.Data[0])
                            {
                                macName = System.Text.Encoding.Default.GetBytes(pkg.macroInfo.Name);
                                int count;
                                this.StandarJmMacro(pkg.macroData, out buf, out count);
                                break;
                            }
                        }
                        if (buf != null)
                        {
                            //保证宏有数据，才进行后面的操作
                            paramData = GetSpecialKeyData(btnParam.KeyId, paramData);
                            // The macro's key record goes to the layer given by the layer
                            // argument.
                            res = SetKeyboardKeyAssign((short)dataKeyId, paramData, layer == 1);

                            if (res)
                            {
                                byte[] macData = new byte[buf.Length + 31];
                                for (int i = 0; i < 31; i++)
                                {
                                    macData[i] = 0xFF;
                                }
                                macData[0] = (byte)macName.Length;
                                Buffer.BlockCopy(macName, 0, macData, 1, macName.Length);
                                Buffer.BlockCopy(buf, 0, macData, 31, buf.Length);
                                res = HidDevice.WriteMacroData(paramData[1], macData);
                            }
                        }
                        else
                        {
                            KeyButtonUnit keyUnit = GetKeyDefaultFunction(btnParam.KeyId, 1);
                            if (WelverenButtonToJm(keyUnit.FunctionId, keyUnit.Data, keyUnit.KeyId, out paramData, out keyData, out dataKeyId))
                            {
                                res = SetKeyboardKeyAssign((short)dataKeyId, paramData, layer == 1);
                            }
                        }
                    }
                    else if (btnParam.FunctionId == 66)
                    {
                        byte[] setJmData, setSocdData;
                        ParseJmSOCDKeyParam(btnParam.KeyId, paramData, out setJmData, out setSocdData);
                        if (setJmData != null)
                        {
                            res = SetKeyboardKeyAssign((short)dataKeyId, setJmData, sel_fn_layer == 1);
                        }
                        if (res && setSocdData != null)
                        {

                            res = SetKeySOCD((byte)dataKeyId, setSocdData);
                        }
                    }
                    else if (btnParam.FunctionId == 11)
                    {
                        byte[] tempData = new byte[4];
                        Array.Copy(paramData, tempData, 4);
                        tempData[0] = (byte)((paramData[0] | 0x50));
                        tempData[2] = 0;
                        tempData[3] = JmUsbHidDevice.CheckSum(tempData);
                        tempData = GetSpecialKeyData(btnParam.KeyId, tempData);
                        res = SetKeyboardKeyAssign((short)dataKeyId, tempData, sel_fn_layer == 1);
                        SetKeyTurbo((byte)dataKeyId, paramData);
                    }
                    else if (btnParam.FunctionId == 208 || btnParam.FunctionId == 209)
                    {
                        byte[] getdata;
                        res = GetKeyboardKeyAssign((short)btnParam.KeyId, out getdata, sel_fn_layer == 1);
                        if (!res)
                        {
                            return false;
                        }
                        if (!EqualsBytes_Jm(getdata, paramData))
                        {
                            paramData = GetSpecialKeyData(btnParam.KeyId, paramData);
                            res = SetKeyboardKeyAssign((short)dataKeyId, paramData, sel_fn_layer == 1);
                        }
                    }
                    else
                    {
                        byte[] getdata;
                        // Both the compare-before-write read and the write below use the layer
                        // argument.
                        res = GetKeyboardKeyAssign((short)btnParam.KeyId, out getdata, layer == 1);
                        if (!res)
                        {
                            return false;
                        }
                        if (!EqualsBytes_Jm(getdata, paramData))
                        {
                            paramData = GetSpecialKeyData(btnParam.KeyId, paramData);
                            res = SetKeyboardKeyAssign((short)dataKeyId, paramData, layer == 1);
                        }
                    }
                }
            }
            return (res);
        }
        /// <summary>
        /// Builds the two records of a SOCD key. jmData is the key's default record with 0x30 OR'd
        /// into byte 0, and socdData holds the enable byte and the two partner matrix indexes.
        /// Example: a key whose default is a plain key with usage 0x04 encodes as 0x02, 0x04, 0 and
        /// then becomes 0x32, 0x04, 0 with a new checksum.
        /// </summary>
        public void ParseJmSOCDKeyParam(int keyId, byte[] postData, out byte[] jmData, out byte[] socdData)
        {
            jmData = new byte[4];
            socdData = new byte[4];

            // The default comes from the layer that sel_fn_layer selects.
            KeyButtonUnit keyUnit = GetKeyDefaultFunction(keyId, sel_fn_layer);
            byte[] paramData, keyData;
            int dataKeyId;
            if (WelverenButtonToJm(keyUnit.FunctionId, keyUnit.Data, keyUnit.KeyId, out paramData, out keyData, out dataKeyId))
            {
                // The key keeps its default function, with 0x30 OR'd into the type byte to mark
                // SOCD. The checksum is recomputed below.
                paramData[0] = (byte)(paramData[0] | 0x30);
                // jmData now refers to the paramData array itself, so the checksum set below is
                // stored in that array.
                jmData = paramData;
            }
            if (postData != null)
            {
                socdData[0] = 0x01;
                // Partner usages are converted to matrix indexes for the SOCD record. Byte 0 value
                // 1 marks it enabled.
                socdData[1] = (byte)GetAddressMatrixId(postData[1]);
                socdData[2] = (byte)GetAddressMatrixId(postData[2]);
            }
            // With no postData, the SOCD record is all zero apart from its checksum.
            socdData[3] = JmUsbHidDevice.CheckSum(socdData);
            jmData[3] = JmUsbHidDevice.CheckSum(jmData);
        }

        public bool SaveKeyButtonFunction(KeyButtonParamBase Param, ProfileBase profile, byte layer)
        {
            // This only saves the assignment to the profile and its disk backup. Nothing is sent
            // to the device.
            List<ProfileKeyButtonParam> keyParams = layer == 0 ? profile.ButtonsParam : profile.FnButtonsParam;
            int index = Param.ID;
            keyParams[index].FunctionId = Param.FunctionId;
            keyParams[index].KeyId = Param.KeyId;
            keyParams[index].Context = string.Format("{0}", Param.Context);
            keyParams[index].Name = string.Format("{0}", Param.Name);
            keyParams[index].CopyParam(Param.Data);
            ObscProfileBackup[profile.ID] = Clone(profile);
            BackupHarddiskProfile(profile.ID, profile);
            // Returns true in every case, and nothing is sent to the device.
            return true;
        }

        /// <summary>
        /// 获取Win/Mac模式,需要硬件支持
        /// </summary>
        public virtual bool GetWinMacStatus(ref bool isMac) { return false; }
        /// <summary>
        /// The arguments are not sent. The current lock and mode are only read back from the
        /// device.
        /// </summary>
        public virtual void SetWinMacStatus(bool isLock, bool isMac, ref ProfileBase profile)
        {
            // The lock flag and the mode are read into locals and applied through the properties,
            // so notifications fire only on change. The profile argument is left untouched.
            bool Block = false;
            bool isaM = false;
            GetWinLockStatus(ref Block);
            GetWinMacStatus(ref isaM);
            IsWinLock = Block;
            IsMacMode = isaM;
        }
        /// <summary>
        /// Here the method returns false and leaves isLock as passed. Subclasses can override it.
        /// </summary>
        public virtual bool GetWinLockStatus(ref bool isLock) { return false; }
        /// <summary>
        /// Turns a raw key report into a key id, a pressed flag and the changed value by comparing
        /// it with the previous report in PreHidButtonFlag. It then stores the current report for
        /// the next call, so calls must arrive in report order.
        /// </summary>
        public override HidKeyParameter GetHidKeyParam(byte[] values)
        {
            // A first byte of 77 means no key event. It returns key id -1 and leaves
            // PreHidButtonFlag unchanged.
            if (77 == values[0])
            {
                return new HidKeyParameter(-1, false, 0);
            }
            int value = 0;
            bool isPressed = false;
            int packed = 0;
            // Bytes past the fourth wrap around, because C# masks an int shift count to its low
            // five bits: byte 4 shifts by 32, which acts as a shift by 0, and is OR'd onto byte 0.
            for (int i = 0; i < values.Length; i++)
            {
                // The report bytes are packed little-endian into one int, so that it can be
                // compared with the previous report.
                packed |= (values[i] << (i * 8));
            }
            // 64 in the first byte is the Fn flag. This branch tells Fn press, Fn release and a
            // key pressed while Fn is held apart, by comparing with the previous report.
            if (64 == values[0])
            {
                if (values[1] == 0)
                {
                    if (PreHidButtonFlag == 0)
                    {
                        isPressed = true;
                        value = 64;
                    }
                    else
                    {
                        isPressed = false;
                        value = (PreHidButtonFlag ^ 64);
                        // The value is shifted down until only its lowest nonzero byte is left.
                        // For example, 0x4000 becomes 0x40.
                        for (; (value & 0xFF00) != 0; value >>= 8) ;
                    }
                }
                else
                {
                    // Example: with Fn held (previous report 64) and a report of 64, 0x1E, packed
                    // is 0x1E40. XOR with 64 leaves 0x1E00, which shifts down to 0x1E and is
                    // reported as pressed.
                    if (PreHidButtonFlag == 64)
                    {
                        isPressed = true;
                        value = packed ^ PreHidButtonFlag;
                        for (; (value & 0x0FF) == 0; value >>= 8) ;
                    }
                }
            }
            else if (values[0] != 0)
            {
                // With no keys in the previous report, the first byte is taken as the newly
                // pressed key.
                if (PreHidButtonFlag == 0)
                {
                    isPressed = true;
                    value = values[0];
                }
                else
                {
                    // Example: previous report 0x04, 0x05 (packed 0x0504) and a new report of 0x05
                    // match at i = 1. (0x05 << 8) ^ 0x0504 gives 4, the released key, with
                    // isPressed false. When nothing matches, value stays 0.
                    for (int i = 0; i < 4; i++)
                    {
                        // When the new report equals the previous one shifted down by i bytes,
                        // XOR-ing the realigned bits gives the byte that changed.
                        if (packed == (PreHidButtonFlag >> (i * 8)))
                        {
                            value = (packed << (i * 8)) ^ PreHidButtonFlag;
                            break;
                        }
                    }
                }
            }
            else
            {
                // All keys have been released. In the else branch the loop shifts while bits 8 to
                // 15 are set, so a previous report of 0x0504 gives 0x05.
                if (PreHidButtonFlag == 64)
                {
                    isPressed = false;
                    value = 64;
                }
                else
                {
                    value = (PreHidButtonFlag);
                    for (; (value & 0xFF00) != 0; value >>= 8) ;
                }
            }
            // The current report is saved for comparison with the next one.
            PreHidButtonFlag = packed;
            // HidValueToKeyId turns the changed value into a key id, or -1 when HidKeyMap has no
            // entry for it.
            return new HidKeyParameter(HidValueToKeyId(value), isPressed, value);
        }
        public override bool CheckHidData(byte[] values)
        {
            // The data counts only while Fn was the last reported state and Fn is held.
            return ((PreHidButtonFlag == 64) && IsFnButtonPressed);
        }

        #endregion

        #region
        /// <summary>
        /// Path strings are laid out row by row into a matrix_y by matrix_x grid. For example, with
        /// matrix_x 3, item 4 goes to row 1, column 1. There must be no more than matrix_x*matrix_y
        /// items.
        /// </summary>
        public static List<string[,]> GetPathData(List<SavePathParam> savePathParams, int matrix_x, int matrix_y)
        {
            List<string[,]> localList = new List<string[,]>();
            string[,] Data = new string[matrix_y, matrix_x];
            {
                for (int i = 0, jY = 0; i < savePathParams.Count; i++)
                {
                    // jY moves to the next row every matrix_x items. With matrix_x 4, item 9 goes
                    // to row 2, column 1.
                    if ((i % matrix_x) == 0 && i != 0)
                    {
                        jY++;
                    }
                    Data[jY, i % matrix_x] = savePathParams[i].PathData;
                }
            }
            // The result always holds exactly one grid, and cells that get no item stay null.
            localList.Add(Data);
            return localList;
        }
        private byte KeyDataToUsageId(byte functionId, byte[] data)
        {
            byte keyId = 0;
            // The reverse lookup covers only plain keys and modifiers. A single modifier bit maps
            // to 0xE0 to 0xE7, the Fn key maps to 1, and everything else gives 0.
            if (functionId == 6)
            {
                if (data[0] == 0)
                {
                    // A plain key returns its usage, so Data 0, 0x2C gives 0x2C.
                    keyId = data[1];
                }
                else if (data[0] == 0x01)
                {
                    keyId = 0xE0;
                }
                else if (data[0] == 0x02)
                {
                    keyId = 0xE1;
                }
                else if (data[0] == 0x04)
                {
                    keyId = 0xE2;
                }
                else if (data[0] == 0x08)
                {
                    keyId = 0xE3;
                }
                else if (data[0] == 0x10)
                {
                    keyId = 0xE4;
                }
                else if (data[0] == 0x20)
                {
                    keyId = 0xE5;
                }
                else if (data[0] == 0x40)
                {
                    keyId = 0xE6;
                }
                else if (data[0] == 0x80)
                {
                    keyId = 0xE7;
                }
            }
            else if (functionId == 10 && data[0] == 0x40)
            {
                keyId = 0x01;
            }
            return keyId;
        }
        /// <summary>
        /// Encodes a function id and five data bytes into the four-byte record the device stores,
        /// with byte 3 as checksum. keyData stays null, and newKeyId always equals keyId.
        /// </summary>
        protected override bool WelverenButtonToJm(byte functionId, byte[] data, int keyId, out byte[] paramData, out byte[] keyData, out int newKeyId)
        {
            paramData = new byte[4] { 0, 0, 0, 0 };
            keyData = null;
            newKeyId = keyId;
            switch (functionId)
            {
                case 0:
                    {
                        break;
                    }
                // Function 1 maps Data[0] values 1, 2, 3, 5 and 4 to the single bits 1, 2, 4, 0x10
                // and 8 in byte 1. Any other value leaves byte 1 at 0.
                case 1:
                    {
                        paramData[0] = 0xA;
                        if (data[0] == 0x01)
                        {
                            paramData[1] = 1;
                        }
                        else if (data[0] == 0x02)
                        {
                            paramData[1] = 2;
                        }
                        else if (data[0] == 0x03)
                        {
                            paramData[1] = 4;
                        }
                        else if (data[0] == 0x05)
                        {
                            paramData[1] = 0x10;
                        }
                        else if (data[0] == 0x04)
                        {
                            paramData[1] = 0x8;
                        }
                        break;
                    }
                // Function 2 is always the fixed record 0x0B, 0x0A, 0x02.
                case 2:
                    {
                        paramData[0] = 0xB;
                        paramData[1] = 0xA;
                        paramData[2] = 0x2;
                        break;
                    }
                // Function 3 is stored with 0x50 in byte 0, 1 in byte 1 and Data[2] in byte 2.
                case 3:
                    {
                        paramData[0] = 0x50;
                        paramData[1] = 0x01;
                        paramData[2] = data[2];
                        break;
                    }
                // Function 4 writes 2 in byte 1 when Data[0] is 255 and 1 otherwise.
                case 4:
                    {
                        paramData[0] = 0x0B;
                        paramData[1] = (byte)(data[0] == 255 ? 2 : 1);
                        break;
                    }
                // Function 6 with a modifier and no key keeps only one modifier bit, the highest
                // one set, because each later test overwrites byte 1. For example, Data[0] 0x05
                // gives byte 1 = 0x04.
                case 6:
                    {
                        if (data[0] != 0)
                        {
                            if (data[1] == 0)
                            {
                                paramData[0] = 0x01;
                                if ((data[0] & 0x01) == 0x01)
                                {
                                    paramData[1] = 0x01;
                                }
                                if ((data[0] & 0x02) == 0x02)
                                {
                                    paramData[1] = 0x02;
                                }
                                if ((data[0] & 0x04) == 0x04)
                                {
                                    paramData[1] = 0x04;
                                }
                                if ((data[0] & 0x08) == 0x08)
                                {
                                    paramData[1] = 0x08;
                                }
                                if ((data[0] & 0x10) == 0x10)
                                {
                                    paramData[1] = 0x10;
                                }
                                if ((data[0] & 0x20) == 0x20)
                                {
                                    paramData[1] = 0x20;
                                }
                                if ((data[0] & 0x40) == 0x40)
                                {
                                    paramData[1] = 0x40;
                                }
                                if ((data[0] & 0x80) == 0x80)
                                {
                                    paramData[1] = 0x80;
                                }
                            }
                            else
                            {
                                // A modifier together with a key becomes type 7, carrying the
                                // modifier mask and the usage.
                                paramData[0] = 0x07;
                                paramData[1] = data[0];
                                paramData[2] = data[1];
                            }
                        }
                        else
                        {
                            // A plain key with no modifier is type 2 followed by its usage.
                            paramData[0] = 0x02;
                            paramData[1] = data[1];
                        }
                        break;
                    }
                // Function 7 maps 0x81, 0x82 and 0x83 to 1, 2 and 4. Other values leave byte 1 at
                // 0.
                case 7:
                    {
                        paramData[0] = 0x4;
                        if (data[0] == 0x81)
                        {
                            paramData[1] = 1;
                        }
                        else if (data[0] == 0x82)
                        {
                            paramData[1] = 2;
                        }
                        else if (data[0] == 0x83)
                        {
                            paramData[1] = 4;
                        }
                        break;
                    }
                // Media data is swapped: Data[1] goes to byte 1 and Data[0] to byte 2, the order
                // that JmKeyToWelveren undoes.
                case 8:
                    {
                        paramData[0] = 0x3;
                        paramData[1] = data[1];
                        paramData[2] = data[0];
                        break;
                    }
                case 12:
                    {
                        paramData[0] = 0x08;
                        paramData[1] = (byte)(data[0] - 1);
                        // The repeat count is a 16-bit big-endian value taken from data[1..2] and
                        // capped at 250, because the device holds it in one byte. For example,
                        // 0x01,0x2C (300) becomes 250.
                        int repeat = data[1] << 8 | data[2];
                        repeat = repeat > 250 ? 250 : repeat;
                        paramData[2] = (byte)repeat;
                        break;
                    }
                case 13:
                    {
                        paramData[0] = 0x08;
                        // The macro id is stored zero-based and floored at 0, so id 0 and id 1
                        // both map to slot 0.
                        paramData[1] = (byte)(data[0] - 1 < 0 ? 0 : data[0] - 1);
                        paramData[2] = 254;
                        break;
                    }
                case 14:
                    {
                        paramData[0] = 0x08;
                        paramData[1] = (byte)(data[0] - 1 < 0 ? 0 : data[0] - 1);
                        paramData[2] = 255;
                        break;
                    }
                // Function 15 is encoded exactly like 14, so it reads back from the device as 14.
                case 15:
                    {
                        paramData[0] = 0x08;
                        paramData[1] = (byte)(data[0] - 1 < 0 ? 0 : data[0] - 1);
                        paramData[2] = 255;
                        break;
                    }
                // Functions 30, 55, 212, 44, 223 to 225, 51, 52, 54, 48, 45, 47, 41, 42 and 227
                // are all action 5 records that differ only in the sub-code in byte 1.
                case 30:
                    {
                        paramData[0] = 0x5;
                        paramData[1] = 0x4;
                        break;
                    }
                case 55:
                    {
                        paramData[0] = 0x5;
                        paramData[1] = 0x7;
                        break;
                    }
                case 212:
                    {
                        paramData[0] = 0x5;
                        break;
                    }
                case 44:
                    {
                        paramData[0] = 0x5;
                        paramData[1] = 0x17;
                        break;
                    }
                // Only Data[0] 0x40 gives the Fn record. Any other data leaves an all-zero record
                // apart from the checksum.
                case 10:
                    {
                        if (data[0] == 0x40)
                        {
                            paramData[0] = 0x06;
                            paramData[1] = 0x01;
                        }
                        break;
                    }
                case 223:
                    {
                        paramData[0] = 0x5;
                        paramData[1] = 0xF5;
                        break;
                    }
                case 224:
                    {
                        paramData[0] = 0x5;
                        paramData[1] = 0xF6;
                        break;
                    }
                case 225:
                    {
                        paramData[0] = 0x5;
                        paramData[1] = 0xF7;
                        break;
                    }
                case 51:
                    {
                        paramData[0] = 0x5;
                        paramData[1] = 0x0F;
                        break;
                    }
                case 52:
                    {
                        paramData[0] = 0x5;
                        paramData[1] = 0x10;
                        break;
                    }
                case 54:
                    {
                        paramData[0] = 0x5;
                        paramData[1] = 0x0E;
                        break;
                    }
                // Function 48 uses sub-code 0x0C when Data[1] is 0 and 0x0D otherwise.
                case 48:
                    {
                        paramData[0] = 0x5;
                        paramData[1] = (byte)(data[1] == 0 ? 0x0C : 0x0D);
                        break;
                    }
                case 45:
                    {
                        paramData[0] = 0x5;
                        paramData[1] = 0xF0;
                        break;
                    }
                case 47:
                    {
                        paramData[0] = 0x5;
                        paramData[1] = 0xF3;
                        break;
                    }
                // Function 41 copies Data[0] into byte 1 as the sub-code.
                case 41:
                    {
                        paramData[0] = 0x5;
                        paramData[1] = data[0];
                        break;
                    }
                case 42:
                    {
                        paramData[0] = 0x5;
                        paramData[1] = 0x3;
                        break;
                    }
                case 66:
                    {
                        // SOCD data passes through unchanged. ParseJmSOCDKeyParam later adds the
                        // 0x30 type flag.
                        paramData[0] = data[0];
                        paramData[1] = data[1];
                        paramData[2] = data[2];
                        break;
                    }
                case 227:
                    {
                        paramData[0] = 0x5;
                        paramData[1] = 0xFC;
                        break;
                    }
                case 208:
                case 209:
                    {
                        paramData[0] = 0x0B;
                        paramData[1] = (byte)(newKeyId & 0xFF);
                        // The key id is packed into 12 bits, low byte first. The 0x10 bit of byte
                        // 2 tells 209 apart from 208. For example, key 0x123 as 209 gives 0x23,
                        // 0x11.
                        paramData[2] = (byte)(((newKeyId >> 8) & 0x0F) | (functionId == 208 ? 0 : 1) << 4);
                        break;
                    }
                // Turbo uses the same modifier and key layout as function 6, with Data[2] added in
                // byte 2. With no modifier, byte 0 is 0x02.
                case 11:
                    {
                        paramData[0] = 0x00;
                        if (data[0] != 0)
                        {
                            if (data[1] == 0)
                            {
                                paramData[0] = 0x01;
                                if ((data[0] & 0x01) == 0x01)
                                {
                                    paramData[1] = 0x01;
                                }
                                if ((data[0] & 0x02) == 0x02)
                                {
                                    paramData[1] = 0x02;
                                }
                                if ((data[0] & 0x04) == 0x04)
                                {
                                    paramData[1] = 0x04;
                                }
                                if ((data[0] & 0x08) == 0x08)
                                {
                                    paramData[1] = 0x08;
                                }
                                if ((data[0] & 0x10) == 0x10)
                                {
                                    paramData[1] = 0x10;
                                }
                                if ((data[0] & 0x20) == 0x20)
                                {
                                    paramData[1] = 0x20;
                                }
                                if ((data[0] & 0x40) == 0x40)
                                {
                                    paramData[1] = 0x40;
                                }
                                if ((data[0] & 0x80) == 0x80)
                                {
                                    paramData[1] = 0x80;
                                }
                            }
                            // For turbo, byte 2 is copied unchanged. The caller later ORs 0x50
                            // into byte 0 and clears byte 2 for the key record.
                            paramData[2] = data[2];
                        }
                        else
                        {
                            paramData[0] = 0x02;
                            paramData[1] = data[1];
                            paramData[2] = data[2];
                        }
                        break;
                    }
                default:
                    break;
            }
            // Byte 3 is always the checksum of bytes 0 to 2. An unlisted function id gives an
            // all-zero record with its checksum. The method returns true in every case.
            paramData[3] = JmUsbHidDevice.CheckSum(paramData, 0, 4);

            return true;
        }
        /// <summary>
        /// Writes a whole profile to the device. It switches the device to the profile, writes
        /// every normal-layer and Fn-layer key record, and then every lighting region. Storable
        /// keys are encoded from the profile and unstorable ones from their defaults. It returns rt
        /// as the last step left it.
        /// </summary>
        public override bool SaveMemorryProfileFunction(ProfileBase profile)
        {
            bool rt = HidDevice.CheckActive(1);
            if (HidDevice != null && rt)
            {
                // Dongles pass the extra argument 500, as elsewhere in this class.
                if (DevType == DeviceType.Dongle)
                {
                    rt = HidDevice.SetProfileActive(profile.ProfileId, 500);
                }
                else
                {
                    rt = HidDevice.SetProfileActive(profile.ProfileId);
                }

                
                // Keys that cannot be stored are written with their default function. A failed
                // write stops the layer loop with break.
                foreach (ProfileKeyButtonParam keyParam in profile.ButtonsParam)
                {
                    if (IsUnstorability(keyParam.ToKeyButtonParam(), profile))
                    {
                        // Layer 0 gives the default from the normal-layer list.
                        KeyButtonUnit btnParam = GetKeyDefaultFunction(keyParam.KeyId, 0);

                        byte[] paramData, keyData;
                        int dataKeyId;
                        if (WelverenButtonToJm(btnParam.FunctionId, btnParam.Data, btnParam.KeyId, out paramData, out keyData, out dataKeyId))
                        {
                            rt = SetKeyboardKeyAssign((short)dataKeyId, paramData, false);
                        }
                    }
                    else
                    {
                        byte[] paramData, keyData;
                        int dataKeyId;
                        if (WelverenButtonToJm(keyParam.FunctionId, keyParam.Data, keyParam.KeyId, out paramData, out keyData, out dataKeyId))
                        {
                            if (keyParam.FunctionId >= 12
                                && keyParam.FunctionId <= 15)
                            {
                                byte[] buf = null;
                                byte[] macName = null;
                                foreach (MacroPackage pkg in DeviceBase.ObscMacroPkg)
                                {
                                    if (pkg.macroInfo.TheId == keyParam.Data[0])
                                    {
                                        macName = System.Text.Encoding.Default.GetBytes(pkg.macroInfo.Name);
                                        int count;
                                        this.StandarJmMacro(pkg.macroData, out buf, out count);
                                        break;
                                    }
                                }
                                if (buf != null)
                                {
                                    //保证宏有数据，才进行后面的操作
                                    paramData = GetSpecialKeyData(keyParam.KeyId, paramData);
                                    // Every write in the normal-layer loop uses isFnLayer false.
                                    rt = SetKeyboardKeyAssign((short)dataKeyId, paramData, false);

                                    if (rt)
                                    {
                                        byte[] macData = new byte[buf.Length + 31];
                                        for (int i = 0; i < 31; i++)
                                        {
                                            macData[i] = 0xFF;
                                        }
                                        macData[0] = (byte)macName.Length;
                                        Buffer.BlockCopy(macName, 0, macData, 1, macName.Length);
                                        Buffer.BlockCopy(buf, 0, macData, 31, buf.Length);
                                        rt = HidDevice.WriteMacroData(paramData[1], macData);
                                    }
                                }
                                else
                                {
                                    KeyButtonUnit keyUnit = GetKeyDefaultFunction(keyParam.KeyId, 0);
                                    if (WelverenButtonToJm(keyUnit.FunctionId, keyUnit.Data, keyUnit.KeyId, out paramData, out keyData, out dataKeyId))
                                    {
                                        // For a macro with no event data, the default is written
                                        // to the Fn layer, including from the normal-layer loop.
                                        rt = SetKeyboardKeyAssign((short)dataKeyId, paramData, true);
                                    }
                                }
                            }
                            else if (keyParam.FunctionId == 66)
                            {
                                byte[] setJmData, setSocdData;
                                // SOCD is split as in SetKeyButtonFunction: a key record with the
                                // SOCD flag, then the SOCD area record.
                                ParseJmSOCDKeyParam(keyParam.KeyId, paramData, out setJmData, out setSocdData);
                                if (setJmData != null)
                                {
                                    rt = SetKeyboardKeyAssign((short)dataKeyId, setJmData, sel_fn_layer == 1);
                                }
                                if (rt && setSocdData != null)
                                {

                                    rt = SetKeySOCD((byte)dataKeyId, setSocdData);
                                }
                            }
                            else if (keyParam.FunctionId == 11)
                            {
                                // Turbo is handled as in SetKeyButtonFunction: a flagged key
                                // record, then the rate record in the 0x4000 area.
                                byte[] tempData = new byte[4];
                                Array.Copy(paramData, tempData, 4);
                                tempData[0] = (byte)((paramData[0] | 0x50));
                                tempData[2] = 0;
                                tempData[3] = JmUsbHidDevice.CheckSum(tempData);
                                tempData = GetSpecialKeyData(keyParam.KeyId, tempData);
                                rt = SetKeyboardKeyAssign((short)dataKeyId, tempData, sel_fn_layer == 1);
                                SetKeyTurbo((byte)dataKeyId, paramData);
                            }
                            else if (keyParam.FunctionId == 208 || keyParam.FunctionId == 209)
                            {
                                byte[] getdata;
                                rt = GetKeyboardKeyAssign((short)keyParam.KeyId, out getdata, sel_fn_layer == 1);
                                if (!rt)
                                {
                                    // A failed read here returns false at once and skips the Fn
                                    // layer and the lighting.
                                    return false;
                                }
                                if (!EqualsBytes_Jm(getdata, paramData))
                                {
                                    paramData = GetSpecialKeyData(keyParam.KeyId, paramData);
                                    rt = SetKeyboardKeyAssign((short)dataKeyId, paramData, sel_fn_layer == 1);
                                }
                            }
                            else
                            {
                                byte[] getdata = null;
                                // Reading the device record first lets records that are already
                                // equal under EqualsBytes_Jm be skipped.
                                rt = GetKeyboardKeyAssign((short)keyParam.KeyId, out getdata, false);
                                if (!rt)
                                {
                                    // A failed read ends the normal-layer loop, but the Fn loop
                                    // below still runs.
                                    break;
                                }
                                if (!EqualsBytes_Jm(getdata, paramData))
                                {
                                    paramData = GetSpecialKeyData(keyParam.KeyId, paramData);
                                    rt = SetKeyboardKeyAssign((short)dataKeyId, paramData, false);
                                }
                            }
                        }
                    }
                    if (!rt)
                    {
                        break;
                    }
                }
                foreach (ProfileKeyButtonParam keyParam in profile.FnButtonsParam)
                {
                    if (IsUnstorability(keyParam.ToKeyButtonParam(), profile))
                    {
                        // The Fn loop takes its defaults from layer 1 and writes every record with
                        // isFnLayer true.
                        KeyButtonUnit btnParam = GetKeyDefaultFunction(keyParam.KeyId, 1);

                        byte[] paramData, keyData;
                        int dataKeyId;
                        if (WelverenButtonToJm(btnParam.FunctionId, btnParam.Data, btnParam.KeyId, out paramData, out keyData, out dataKeyId))
                        {
                            rt = SetKeyboardKeyAssign((short)dataKeyId, paramData, true);
                        }
                    }
                    else
                    {
                        byte[] paramData, keyData;
                        int dataKeyId;
                        if (WelverenButtonToJm(keyParam.FunctionId, keyParam.Data, keyParam.KeyId, out paramData, out keyData, out dataKeyId))
                        {
                            if (keyParam.FunctionId >= 12
                                && keyParam.FunctionId <= 15)
                            {
                                byte[] buf = null;
                                byte[] macName = null;
                                foreach (MacroPackage pkg in DeviceBase.ObscMacroPkg)
                                {
                                    if (pkg.macroInfo.TheId == keyParam.Data[0])
                                    {
                                        macName = System.Text.Encoding.Default.GetBytes(pkg.macroInfo.Name);
                                        int count;
                                        this.StandarJmMacro(pkg.macroData, out buf, out count);
                                        break;
                                    }
                                }
                                if (buf != null)
                                {
                                    //保证宏有数据，才进行后面的操作
                                    paramData = GetSpecialKeyData(keyParam.KeyId, paramData);
                                    rt = SetKeyboardKeyAssign((short)dataKeyId, paramData, true);

                                    if (rt)
                                    {
                                        byte[] macData = new byte[buf.Length + 31];
                                        for (int i = 0; i < 31; i++)
                                        {
                                            macData[i] = 0xFF;
                                        }
                                        macData[0] = (byte)macName.Length;
                                        Buffer.BlockCopy(macName, 0, macData, 1, macName.Length);
                                        Buffer.BlockCopy(buf, 0, macData, 31, buf.Length);
                                        rt = HidDevice.WriteMacroData(paramData[1], macData);
                                    }
                                }
                                else
                                {
                                    KeyButtonUnit keyUnit = GetKeyDefaultFunction(keyParam.KeyId, 1);
                                    if (WelverenButtonToJm(keyUnit.FunctionId, keyUnit.Data, keyUnit.KeyId, out paramData, out keyData, out dataKeyId))
                                    {
                                        rt = SetKeyboardKeyAssign((short)dataKeyId, paramData, true);
                                    }
                                }
                            }
                            else
                            {
                                byte[] getdata = null;
                                // The Fn-layer read uses dataKeyId, while the normal-layer read
                                // uses KeyId. The two are equal because WelverenButtonToJm returns
                                // keyId unchanged.
                                rt = GetKeyboardKeyAssign((short)dataKeyId, out getdata, true);
                                if (!rt)
                                {
                                    // As in the normal-layer loop, a failed read ends only this
                                    // loop.
                                    break;
                                }
                                if (!EqualsBytes_Jm(getdata, paramData))
                                {
                                    paramData = GetSpecialKeyData(keyParam.KeyId, paramData);
                                    rt = SetKeyboardKeyAssign((short)dataKeyId, paramData, true);
                                }
                            }
                        }
                    }
                    if (!rt)
                    {
                        break;
                    }
                }
                // The LED loop runs even when a key loop stopped early, and rt ends up with the
                // last region's result.
                for (int i = 0; i < profile.LedParams.Count; i++)
                {
                    ProfileLedParam lp = profile.LedParams[i];
                    // An effect with flag 0 and no colors is given one red color and flag 1.
                    // ColorList must not be null here.
                    if (lp.Flag == 0)
                    {
                        if (lp.ColorList == null || lp.ColorList.Count == 0)
                        {
                            lp.ColorList.Add(0xFF);
                            lp.ColorList.Add(0);
                            lp.ColorList.Add(0);
                            lp.Flag = 1;
                        }
                    }
                    // The region index is the position in LedParams, written to the selected
                    // profile.
                    rt = HidDevice.SetLedEffect((byte)(sel_profile_id), (byte)i, lp.ActiveEffect,
                    lp.Brightness, lp.Flag, lp.Speed, lp.ColorList);
                }
            }
            return rt;
        }

        /// <summary>
        /// Writes a four-byte record for a key id to the normal or the Fn layer. The key id becomes
        /// a usage through KeyUnitArray, and the usage becomes an address through GetKeyAdress.
        /// Example: table address 0x24 on the Fn layer becomes 0x224.
        /// </summary>
        public virtual bool SetKeyboardKeyAssign(short keyId, byte[] data, bool isFnLayer)
        {
            bool rt = HidDevice.CheckActive(1);
            if (!rt)
            {
                return rt;
            }
            rt = false;
            int addr = 0;
            foreach (KeyUnit key in KeyUnitArray)
            {
                if (key.Id == keyId)
                {
                    addr = key.Value;
                    break;
                }
            }
            // The Fn layer is the same address with bit 512 set. An unknown key id falls back to
            // addr 0.
            short keyAddress = isFnLayer ? (short)(GetKeyAdress(addr, false) | 512) : GetKeyAdress(addr, false);
            // A negative short address is not written, and the method returns false.
            if (keyAddress >= 0)
            {
                rt = HidDevice.SetBuffer(keyAddress, data, 0, 4);
            }
            return rt;
        }

        /// <summary>
        /// Reads the four-byte record of a key id on the chosen layer, with the same address lookup
        /// as SetKeyboardKeyAssign. It does not check that the device is active. When the read is
        /// skipped, data is four zero bytes and the result is false.
        /// </summary>
        public virtual bool GetKeyboardKeyAssign(short keyId, out byte[] data, bool isFnLayer)
        {
            bool rt = false;
            data = new byte[4];
            int addr = 0;
            foreach (KeyUnit key in KeyUnitArray)
            {
                if (key.Id == keyId)
                {
                    addr = key.Value;
                    break;
                }
            }
            short keyAddress = isFnLayer ? (short)(GetKeyAdress(addr, false) | 512) : GetKeyAdress(addr, false);
            if (keyAddress >= 0)
            {
                // Reads return the 4-byte record, from keyAddress to keyAddress+3 inclusive.
                rt = HidDevice.GetBuffer(keyAddress, keyAddress + 3, out data);
            }
            return rt;
        }
        /// <summary>
        /// Compares two key records and ignores the checksum and every high-nibble flag except SOCD
        /// and turbo. Example: 0x82, 0x04, 0 equals 0x02, 0x04, 0, so a record flagged by
        /// GetSpecialKeyData still matches the unflagged encoding, while 0x32 and 0x02 differ.
        /// </summary>
        public bool EqualsBytes_Jm(byte[] obj, byte[] target)
        {
            if (obj == null && target != null)
            {
                return false;
            }
            if (obj != null && target == null)
            {
                return false;
            }
            // Two null arrays count as unequal.
            if (obj == null && target == null)
            {
                return false;
            }
            if (obj.Length != target.Length)
            {
                return false;
            }
            // The last byte (the checksum) is not compared.
            for (int i = 0; i < obj.Length - 1; ++i)
            {
                if (i == 0)//第一位比较case和红闪属性
                {
                    // In byte 0 only the action nibble has to match. The high-nibble flags are
                    // compared only when either side carries SOCD (0x30) or turbo (0x50).
                    if ((obj[0] & 0x0F) != (target[0] & 0x0F))
                    {
                        return false;
                    }
                    if (((obj[0] & 0xF0) == 0x30) || ((target[0] & 0xF0) == 0x30))
                    {
                        if ((obj[0] & 0xF0) != (target[0] & 0xF0))
                        {
                            return false;
                        }
                    }
                    if (((obj[0] & 0xF0) == 0x50 || (target[0] & 0xF0) == 0x50))
                    {
                        if ((obj[0] & 0xF0) != (target[0] & 0xF0))
                        {
                            return false;
                        }
                    }
                    continue;
                }

                if (obj[i] != target[i])
                {
                    return false;
                }
            }
            return true;
        }
        public byte[] GetDifferentKeyData(byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                return null;
            }
            // The 0x80 flag is set and the checksum recomputed in place. A null or empty array
            // gives null.
            data[0] = (byte)(data[0] | 0x80);
            data[3] = 0;
            data[3] = JmUsbHidDevice.CheckSum(data);
            return data;
        }
        public byte[] GetSpecialKeyData(int keyId, byte[] data)
        {
            // Only key ids 2 through 13 get the 0x80 flag. All other data is returned unchanged.
            // The array is changed in place.
            if (keyId >= 2 && keyId <= 13)
            {
                data[0] = (byte)(data[0] | 0x80);
                // The checksum byte is cleared before CheckSum runs over all four bytes, so the
                // old checksum does not feed into the new one.
                data[3] = 0;
                data[3] = JmUsbHidDevice.CheckSum(data);
            }
            return data;
        }
        /// <summary>
        /// The changes are made in place on ObscProfiles[sel_profile_id], so the UI lists need
        /// RefreshFunctionParam or GetFunctionParam to show them.
        /// </summary>
        public override bool SetFunctionDefault()
        {
            bool rt = false;
            // Resets the selected profile's key assignments to the defaults, writing only the keys
            // that differ.
            List<ProfileKeyButtonParam> keyParams = ObscProfiles[sel_profile_id].ButtonsParam;
            // Both lists are indexed by positions in the default lists, so they must be at least
            // as long as those lists.
            List<ProfileKeyButtonParam> fnKeyParams = ObscProfiles[sel_profile_id].FnButtonsParam;
            int keyindex = 0;
            foreach (ProfileKeyButtonParam param in ProfileDefalut.ButtonsParam)
            {
                // Only entries that differ from the source are changed and written. For the normal
                // layer, rt is true when any key differed. The last write decides the final
                // result.
                if (!param.Compare(keyParams[keyindex]))
                {
                    rt = true;
                    keyParams[keyindex].FunctionId = param.FunctionId;
                    keyParams[keyindex].KeyId = param.KeyId;
                    keyParams[keyindex].Context = string.Format("{0}", param.Context);
                    keyParams[keyindex].Name = string.Format("{0}", param.Name);
                    keyParams[keyindex].CopyParam(param.Data);
                    byte[] paramData, keyData;
                    int dataKeyId;
                    if (WelverenButtonToJm(param.FunctionId, param.Data, param.KeyId, out paramData, out keyData, out dataKeyId))
                    {
                        paramData = GetSpecialKeyData(param.KeyId, paramData);
                        rt = SetKeyboardKeyAssign((short)dataKeyId, paramData, false);
                    }
                }
                keyindex++;
            }
            keyindex = 0;
            // In the Fn pass rt is not set to true before the write, so it takes only the write
            // results.
            foreach (ProfileKeyButtonParam param in ProfileDefalut.FnButtonsParam)
            {
                if (!param.Compare(fnKeyParams[keyindex]))
                {
                    fnKeyParams[keyindex].FunctionId = param.FunctionId;
                    fnKeyParams[keyindex].KeyId = param.KeyId;
                    fnKeyParams[keyindex].Context = string.Format("{0}", param.Context);
                    fnKeyParams[keyindex].Name = string.Format("{0}", param.Name);
                    fnKeyParams[keyindex].CopyParam(param.Data);
                    byte[] paramData, keyData;
                    int dataKeyId;
                    if (WelverenButtonToJm(param.FunctionId, param.Data, param.KeyId, out paramData, out keyData, out dataKeyId))
                    {
                        paramData = GetSpecialKeyData(param.KeyId, paramData);
                        rt = SetKeyboardKeyAssign((short)dataKeyId, paramData, true);
                    }
                }
                keyindex++;
            }
            return rt;
        }
        /// <summary>
        /// Restores the selected profile's keys from the backup copy made at load or last save.
        /// </summary>
        public override bool SetFunctionBackup()
        {
            bool rt = false;
            int keyindex = 0;
            List<ProfileKeyButtonParam> keyParams = ObscProfiles[sel_profile_id].ButtonsParam;
            List<ProfileKeyButtonParam> fnKeyParams = ObscProfiles[sel_profile_id].FnButtonsParam;
            List<ProfileKeyButtonParam> keyParamBks = ObscProfileBackup[sel_profile_id].ButtonsParam;
            List<ProfileKeyButtonParam> fnKeyParamBks = ObscProfileBackup[sel_profile_id].FnButtonsParam;
            // Each entry that differs from the backup is copied back and written. Entries that
            // match are not sent.
            foreach (ProfileKeyButtonParam param in keyParamBks)
            {
                if (!param.Compare(keyParams[keyindex]))
                {
                    rt = true;
                    keyParams[keyindex].FunctionId = param.FunctionId;
                    keyParams[keyindex].KeyId = param.KeyId;
                    keyParams[keyindex].Context = string.Format("{0}", param.Context);
                    keyParams[keyindex].Name = string.Format("{0}", param.Name);
                    keyParams[keyindex].CopyParam(param.Data);
                    byte[] paramData, keyData;
                    int dataKeyId;
                    if (WelverenButtonToJm(param.FunctionId, param.Data, param.KeyId, out paramData, out keyData, out dataKeyId))
                    {
                        paramData = GetSpecialKeyData(param.KeyId, paramData);
                        rt = SetKeyboardKeyAssign((short)dataKeyId, paramData, false);
                    }
                }
                keyindex++;
            }
            keyindex = 0;
            foreach (ProfileKeyButtonParam param in fnKeyParamBks)
            {
                if (!param.Compare(fnKeyParams[keyindex]))
                {
                    fnKeyParams[keyindex].FunctionId = param.FunctionId;
                    fnKeyParams[keyindex].KeyId = param.KeyId;
                    fnKeyParams[keyindex].Context = string.Format("{0}", param.Context);
                    fnKeyParams[keyindex].Name = string.Format("{0}", param.Name);
                    fnKeyParams[keyindex].CopyParam(param.Data);
                    byte[] paramData, keyData;
                    int dataKeyId;
                    if (WelverenButtonToJm(param.FunctionId, param.Data, param.KeyId, out paramData, out keyData, out dataKeyId))
                    {
                        paramData = GetSpecialKeyData(param.KeyId, paramData);
                        rt = SetKeyboardKeyAssign((short)dataKeyId, paramData, true);
                    }
                }
                keyindex++;
            }
            return rt;
        }
        /// <summary>
        /// Reads the active lighting effect. It reads the device effect index, then the flag, speed
        /// and brightness from that effect's block, and a color only for flag 7.
        /// </summary>
        public bool GetLedEffect(byte profileId, byte ledId, ref byte efxId, ref byte brightness, ref byte flag, ref byte speed, ref List<byte> colorList)
        {
            bool rt = HidDevice.CheckActive(1);
            if (!rt)
            {
                return false;
            }
            byte[] indexData;

            // Byte 0 at 0x2130 is the device effect index. It selects a 32-byte effect block: the
            // flag, speed and brightness are at 0x2160+32*n, and the color at 0x2164+32*n.
            rt = HidDevice.GetBuffer(0x2130, 0x2135, out indexData);
            if (rt)
            {
                // The caller's list is cleared, so it ends up empty unless flag 7 supplies a
                // color.
                colorList.Clear();
                byte[] colorData = new byte[4];
                byte[] effectData = new byte[4];
                short colorAddress = 0x2164;
                short effectAddress = 0x2160;
                // An index with no case leaves efxId as it was passed. Example: index 2 gives
                // effect 29 and the block at 0x2160 + 64 = 0x21A0.
                switch (indexData[0])
                {
                    case 0x00:
                        efxId = 5;
                        break;
                    case 0x01:
                        efxId = 26;
                        break;
                    case 0x02:
                        efxId = 29;
                        break;
                    case 0x03:
                        efxId = 3;
                        break;
                    case 0x04:
                        efxId = 4;
                        break;
                    case 0x05:
                        efxId = 2;
                        break;
                    case 0x06:
                        efxId = 21;
                        break;
                    case 0x07:
                        efxId = 25;
                        break;
                    case 0x08:
                        efxId = 8;
                        break;
                    case 0x09:
                        efxId = 9;
                        break;
                    case 0x0A:
                        efxId = 1;
                        break;
                    case 0x0B:
                        efxId = 151;
                        break;
                    default:
                        break;
                }
                // The first three bytes of the block are, in order, flag, speed and brightness.
                if (HidDevice.GetBuffer(effectAddress + (32 * indexData[0]), effectAddress + (32 * indexData[0]) + 3, out effectData))
                {
                    flag = effectData[0];
                    speed = effectData[1];
                    brightness = effectData[2];
                }
                // The color is read whatever the flag, but its bytes are kept only for flag 7.
                if (HidDevice.GetBuffer(colorAddress + indexData[0] * 32, colorAddress + indexData[0] * 32 + 3, out colorData))
                {
                    // Colors are read only for flag 7, which means a single fixed color.
                    if (flag == 7)
                    {
                        // A new list is assigned to the ref parameter, so the caller's variable
                        // then points to it instead of the list it passed.
                        colorList = new List<byte> { colorData[0], colorData[1], colorData[2] };
                    }
                }
            }
            return rt;
        }

        /// <summary>
        /// Virtual, so a subclass can supply other rate codes. GetReportRate and SetReportRate rely
        /// on the order of its keys.
        /// </summary>
        public virtual Dictionary<int, int> DictHighSpeed
        {
            get { return _dictHighSpeed; }
        }

        public virtual bool IsSupportReportRate
        {
            get { return false; }
        }

        /// <summary>
        /// Reads two bytes at 0x24C0 and turns the first one into a list position. A value that is
        /// not one of the keys leaves id as it was passed.
        /// </summary>
        public bool GetReportRate(ref byte id)
        {
            byte[] values;
            bool ret = HidDevice.GetBuffer(0x24C0, 0x24C1, out values);
            if (ret)
            {

                // The report-rate id is the position of the device value among the dictionary's
                // keys in insertion order. For example, device value 2 gives id 2 (500 Hz).
                List<int> keys = DictHighSpeed.Keys.ToList();
                {
                    int index = 0;
                    foreach (var key in keys)
                    {
                        if (key == values[0])
                        {
                            id = (byte)index;
                            break;
                        }
                        index++;
                    }
                }
            }
            return ret;
        }
        /// <summary>
        /// Example: id 3 selects the fourth key, 1, which the dictionary pairs with 1000 Hz.
        /// </summary>
        public bool SetReportRate(byte id)
        {
            List<int> keys = DictHighSpeed.Keys.ToList();
            byte usbInv = 0;
            {
                int index = 0;
                foreach (var key in keys)
                {
                    // This is the reverse of GetReportRate. An id past the end sends 0.
                    if (index == id)
                    {
                        usbInv = (byte)key;
                        break;
                    }
                    index++;
                }
            }
            // The dictionary key itself is sent as the device code.
            return HidDevice.SetReportRate_KB(usbInv);
        }
        public byte[] TgColorData2Jm(Color[] colors)
        {
            byte[] data = new byte[1];

            if (null == colors || 0 == colors.Length)
            {
                return null;
            }

            return data;
        }

        protected static Color GetOneColorByProfile(ProfileLedParam ledParam, int id = 0)
        {
            Color color;
            // LedInterface.DataToColorArray turns the ColorList bytes into colors.
            List<Color> clr = LedInterface.DataToColorArray(ledParam.ColorList);
            if (clr.Count != 0)
            {
                // An out-of-range index uses the first color. An empty list gives a random color.
                if (id >= clr.Count)
                {
                    id = 0;
                }
                color = clr[id];
            }
            else
            {
                color = LedInterface.GetRandColor();
            }
            return color;
        }
        /// <summary>
        /// Applies an effect to one region. RegionIdToSelectedId maps regionId to the index used
        /// for LedParams and RegionList, so both must have an entry at that index.
        /// </summary>
        public override bool SetLedEffect(byte regionId, byte effectId, byte flag, byte speed, List<byte> colorList, bool setCmd = true)
        {
            int id = RegionIdToSelectedId(regionId);
            byte efxId = effectId;
            bool rt = false;
            // Effect 128 is sent as device effect 0x0C through a separate command and is not saved
            // to the profile.
            if (efxId == 128)
            {
                efxId = 0x0C;
                rt = HidDevice.SetLedEffectKeyboard(efxId);
            }
            else
            {
                ProfileLedParam ledParam = CurrentProfile.LedParams[id];
                if (setCmd)
                {
                    // A flag of 0 with no colors is sent as flag 1 with the single color 0xFF, 0,
                    // 0, and that is also what gets saved.
                    if (flag == 0)
                    {
                        if (colorList == null || colorList.Count == 0)
                        {
                            if (colorList == null)
                            {
                                colorList = new List<byte>();
                            }
                            colorList.Add(0xFF);
                            colorList.Add(0);
                            colorList.Add(0);
                            flag = 1;
                        }
                    }
                    // The brightness comes from the stored profile, not from the arguments.
                    rt = HidDevice.SetLedEffect(sel_profile, regionId, efxId, ledParam.Brightness, flag, speed, colorList);
                }
                if (rt)
                {
                    // ActiveEffect stores effectId as it was given, not the converted efxId.
                    ledParam.ActiveEffect = effectId;
                    ledParam.Flag = flag;
                    ledParam.Speed = speed;
                    ledParam.CopyColorList(colorList);
                    // The profile, its disk backup and the region view are updated only after the
                    // device accepts the effect. When setCmd is false, nothing is sent and nothing
                    // is updated.
                    CurrentProfileBackup.LedParams[id] = Clone(ledParam);
                    BackupHarddiskProfile(sel_profile_id, CurrentProfileBackup);
                    RegionList[id].ActiveEffect = effectId;
                    RegionList[id].Flag = flag;
                    RegionList[id].Speed = speed;
                    RegionList[id].CopyColorList(colorList);
                    RegionList[id].LedDynamic.LedTimer = 0;
                }
            }
            return rt;
        }
        public bool SetMusicLedEffect()
        {
            return false;
        }

        public virtual int LCDImageCnt
        {
            get { return 2; }
        }


        public void UpdateMacroKeyMemory(ObservableCollection<MacroPackage> oldMacPkg, ObservableCollection<MacroPackage> newMacPkg)
        {
            // This records for each macro id whether its event data is unchanged. A new macro with
            // no old counterpart is not added. A repeated id in the new list makes Add throw.
            Dictionary<MacroPackage, bool> dicRes = new Dictionary<MacroPackage, bool>();
            for (int i = 0; i < oldMacPkg.Count; i++)
            {
                for (int j = 0; j < newMacPkg.Count; j++)
                {
                    if (oldMacPkg[i].macroInfo.TheId == newMacPkg[j].macroInfo.TheId)
                    {
                        // SequenceEqual compares the two event lists element by element, using
                        // each element's Equals.
                        bool result = oldMacPkg[i].macroData.SequenceEqual(newMacPkg[j].macroData);
                        dicRes.Add(newMacPkg[j], result);
                    }
                }
            }
            // This pass checks only the macro keys on the normal layer of CurrentProfile.
            for (int i = 0; i < CurrentProfile.ButtonsParam.Count; i++)
            {
                if (CurrentProfile.ButtonsParam[i].FunctionId >= 12
                                && CurrentProfile.ButtonsParam[i].FunctionId <= 15)
                {
                    byte[] paraData, keyData;
                    int newkeyId;
                    // paraData[1] holds the macro slot, one less than the macro id, and newkeyId
                    // is the key id.
                    WelverenButtonToJm(CurrentProfile.ButtonsParam[i].FunctionId, CurrentProfile.ButtonsParam[i].Data, CurrentProfile.ButtonsParam[i].KeyId, out paraData, out keyData, out newkeyId);
                    var isFind = false;
                    foreach (var dic in dicRes)
                    {
                        if (dic.Key.macroInfo.TheId == CurrentProfile.ButtonsParam[i].Data[0])
                        {
                            isFind = true;
                            // Only macros whose events changed are written to the device again.
                            if (!dic.Value)
                            {
                                byte[] buf = null;
                                byte[] macName = System.Text.Encoding.Default.GetBytes(dic.Key.macroInfo.Name);
                                int count;
                                this.StandarJmMacro(dic.Key.macroData, out buf, out count);
                                paraData = GetSpecialKeyData(newkeyId, paraData);
                                // A macro with no button or key events has no data to write.
                                if (buf != null && SetKeyboardKeyAssign((short)newkeyId, paraData, false))
                                {
                                    byte[] macData = new byte[buf.Length + 31];
                                    for (int i2 = 0; i2 < 31; i2++)
                                    {
                                        macData[i2] = 0xFF;
                                    }
                                    macData[0] = (byte)macName.Length;
                                    Buffer.BlockCopy(macName, 0, macData, 1, macName.Length);
                                    Buffer.BlockCopy(buf, 0, macData, 31, buf.Length);
                                    HidDevice.WriteMacroData(paraData[1], macData);
                                }
                            }

                        }
                    }
                    // A key whose macro is no longer present is reset to its default and written
                    // through SetKeyButtonFunction.
                    if (!isFind)
                    {
                        // The key takes the default entry at the same position, so the profile
                        // lists and the default lists must line up.
                        CurrentProfile.ButtonsParam[i].Copy(ProfileDefalut.ButtonsParam[i]);
                        SetKeyButtonFunction(CurrentProfile.ButtonsParam[i].ToKeyButtonParamBase(i, this), true);
                    }
                }
            }
            // The Fn pass does the same against FnButtonsParam and writes with isFnLayer true.
            for (int i = 0; i < CurrentProfile.FnButtonsParam.Count; i++)
            {
                if (CurrentProfile.FnButtonsParam[i].FunctionId >= 12
                                && CurrentProfile.FnButtonsParam[i].FunctionId <= 15)
                {
                    byte[] paraData, keyData;
                    int newkeyId;
                    WelverenButtonToJm(CurrentProfile.FnButtonsParam[i].FunctionId, CurrentProfile.FnButtonsParam[i].Data, CurrentProfile.FnButtonsParam[i].KeyId, out paraData, out keyData, out newkeyId);
                    var isFind = false;
                    foreach (var dic in dicRes)
                    {
                        if (dic.Key.macroInfo.TheId == CurrentProfile.FnButtonsParam[i].Data[0])
                        {
                            isFind = true;
                            if (!dic.Value)
                            {
                                byte[] buf = null;
                                byte[] macName = System.Text.Encoding.Default.GetBytes(dic.Key.macroInfo.Name);
                                int count;
                                this.StandarJmMacro(dic.Key.macroData, out buf, out count);
                                paraData = GetSpecialKeyData(newkeyId, paraData);
                                if (buf != null && SetKeyboardKeyAssign((short)newkeyId, paraData, true))
                                {
                                    byte[] macData = new byte[buf.Length + 31];
                                    for (int i2 = 0; i2 < 31; i2++)
                                    {
                                        macData[i2] = 0xFF;
                                    }
                                    macData[0] = (byte)macName.Length;
                                    Buffer.BlockCopy(macName, 0, macData, 1, macName.Length);
                                    Buffer.BlockCopy(buf, 0, macData, 31, buf.Length);
                                    HidDevice.WriteMacroData(paraData[1], macData);
                                }
                            }

                        }
                    }
                    if (!isFind)
                    {
                        CurrentProfile.FnButtonsParam[i].Copy(ProfileDefalut.FnButtonsParam[i]);
                        SetKeyButtonFunction(CurrentProfile.FnButtonsParam[i].ToKeyButtonParamBase(i, this), true);
                    }
                }
            }
        }


        // 设置休眠时间
        public override bool SetLedSleepTime(byte profileId, byte regionId, byte sleepTime)
        {
            // Sends the sleep time for profileId. Only on success does it store the time in the
            // region's LED parameters and in the disk backup.
            int id = RegionIdToSelectedId(regionId);
            ProfileLedParam ledParam = CurrentProfile.LedParams[id];
            bool rt = HidDevice.SetLedTimeToSleep(profileId, sleepTime);
            if (rt)
            {
                ledParam.SleepTime = sleepTime;
                CurrentProfileBackup.LedParams[id] = Clone(ledParam);
                BackupHarddiskProfile(sel_profile_id, CurrentProfileBackup);
                RegionList[id].LedDynamic.LedTimer = 0;
            }
            return rt;
        }
        /// <summary>
        /// Applies the default profile through SetParamReset and returns true whatever the writes
        /// did.
        /// </summary>
        public override bool ResetProfile(byte profileId)
        {
            SetParamReset(ProfileDefalut);
            return true;
        }

        /// <summary>
        /// This report rate is sent when a profile is reset.
        /// </summary>
        public virtual byte DefaultReportId
        {
            get { return 1; }
        }

        /// <summary>
        /// Writes a profile, normally the default, to the device without switching profiles: first
        /// the lighting, then both key layers, then the report rate. It returns at once when the
        /// device is not active.
        /// </summary>
        public void SetParamReset(ProfileBase profile)
        {
            bool rt = HidDevice.CheckActive(1);
            if (!rt)
            {
                return;
            }
            // LED regions are reset first, then both key layers, then the report rate. The key
            // loops stop at the first failed write.
            for (int i = 0; i < profile.DEFAULT_LED_REGION_ID.Length; i++)
            {
                ProfileLedParam lp = profile.LedParams[i];
                // On success, SetLedEffect saves into CurrentProfile, so a reset also changes the
                // current profile's lighting and its backup.
                rt = SetLedEffect((byte)i, lp.ActiveEffect, lp.Flag, lp.Speed, lp.ColorList);
            }
            // The key loops and the report-rate write run only when HidDevice is set.
            if (HidDevice != null)
            {
                foreach (ProfileKeyButtonParam keyParam in profile.ButtonsParam)
                {
                    // Unstorable assignments are written as the normal-layer default.
                    if (IsUnstorability(keyParam.ToKeyButtonParam(), profile))
                    {
                        KeyButtonUnit btnParam = GetKeyDefaultFunction(keyParam.KeyId, 0);

                        byte[] paramData, keyData;
                        int dataKeyId;
                        if (WelverenButtonToJm(btnParam.FunctionId, btnParam.Data, btnParam.KeyId, out paramData, out keyData, out dataKeyId))
                        {
                            rt = SetKeyboardKeyAssign((short)dataKeyId, paramData, false);
                        }
                    }
                    else
                    {
                        byte[] paramData, keyData;
                        int dataKeyId;
                        if (WelverenButtonToJm(keyParam.FunctionId, keyParam.Data, keyParam.KeyId, out paramData, out keyData, out dataKeyId))
                        {
                            if (keyParam.FunctionId >= 12
                                && keyParam.FunctionId <= 15)
                            {
                                byte[] buf = null;
                                byte[] macName = null;
                                foreach (MacroPackage pkg in DeviceBase.ObscMacroPkg)
                                {
                                    if (pkg.macroInfo.TheId == keyParam.Data[0])
                                    {
                                        macName = System.Text.Encoding.Default.GetBytes(pkg.macroInfo.Name);
                                        int count;
                                        this.StandarJmMacro(pkg.macroData, out buf, out count);
                                        break;
                                    }
                                }
                                if (buf != null)
                                {
                                    paramData = GetSpecialKeyData(keyParam.KeyId, paramData);
                                    rt = SetKeyboardKeyAssign((short)dataKeyId, paramData, false);

                                    if (rt)
                                    {
                                        byte[] macData = new byte[buf.Length + 31];
                                        for (int i = 0; i < 31; i++)
                                        {
                                            macData[i] = 0xFF;
                                        }
                                        macData[0] = (byte)macName.Length;
                                        Buffer.BlockCopy(macName, 0, macData, 1, macName.Length);
                                        Buffer.BlockCopy(buf, 0, macData, 31, buf.Length);
                                        rt = HidDevice.WriteMacroData(paramData[1], macData);
                                    }
                                }
                                else
                                {
                                    // For a macro with no events, the Fn-layer default is written
                                    // to the Fn layer, even from the normal-layer loop.
                                    KeyButtonUnit keyUnit = GetKeyDefaultFunction(keyParam.KeyId, 1);
                                    if (WelverenButtonToJm(keyUnit.FunctionId, keyUnit.Data, keyUnit.KeyId, out paramData, out keyData, out dataKeyId))
                                    {
                                        rt = SetKeyboardKeyAssign((short)dataKeyId, paramData, true);
                                    }
                                }
                            }
                            else
                            {
                                byte[] getdata = null;
                                // Records that already equal the device's are not written again.
                                rt = GetKeyboardKeyAssign((short)keyParam.KeyId, out getdata, false);
                                if (!rt)
                                {
                                    // A failed read stops the normal-layer loop, but the Fn loop
                                    // still runs.
                                    break;
                                }
                                if (!EqualsBytes_Jm(getdata, paramData))
                                {
                                    paramData = GetSpecialKeyData(keyParam.KeyId, paramData);
                                    rt = SetKeyboardKeyAssign((short)dataKeyId, paramData, false);
                                }
                            }
                        }
                    }
                    if (!rt)
                    {
                        break;
                    }
                }
                foreach (ProfileKeyButtonParam keyParam in profile.FnButtonsParam)
                {
                    if (IsUnstorability(keyParam.ToKeyButtonParam(), profile))
                    {
                        KeyButtonUnit btnParam = GetKeyDefaultFunction(keyParam.KeyId, 1);

                        byte[] paramData, keyData;
                        int dataKeyId;
                        if (WelverenButtonToJm(btnParam.FunctionId, btnParam.Data, btnParam.KeyId, out paramData, out keyData, out dataKeyId))
                        {
                            rt = SetKeyboardKeyAssign((short)dataKeyId, paramData, true);
                        }
                    }
                    else
                    {
                        byte[] paramData, keyData;
                        int dataKeyId;
                        if (WelverenButtonToJm(keyParam.FunctionId, keyParam.Data, keyParam.KeyId, out paramData, out keyData, out dataKeyId))
                        {
                            if (keyParam.FunctionId >= 12
                                && keyParam.FunctionId <= 15)
                            {
                                byte[] buf = null;
                                byte[] macName = null;
                                foreach (MacroPackage pkg in DeviceBase.ObscMacroPkg)
                                {
                                    if (pkg.macroInfo.TheId == keyParam.Data[0])
                                    {
                                        macName = System.Text.Encoding.Default.GetBytes(pkg.macroInfo.Name);
                                        int count;
                                        this.StandarJmMacro(pkg.macroData, out buf, out count);
                                        break;
                                    }
                                }
                                if (buf != null)
                                {
                                    paramData = GetSpecialKeyData(keyParam.KeyId, paramData);
                                    rt = SetKeyboardKeyAssign((short)dataKeyId, paramData, true);

                                    if (rt)
                                    {
                                        byte[] macData = new byte[buf.Length + 31];
                                        for (int i = 0; i < 31; i++)
                                        {
                                            macData[i] = 0xFF;
                                        }
                                        macData[0] = (byte)macName.Length;
                                        Buffer.BlockCopy(macName, 0, macData, 1, macName.Length);
                                        Buffer.BlockCopy(buf, 0, macData, 31, buf.Length);
                                        rt = HidDevice.WriteMacroData(paramData[1], macData);
                                    }
                                }
                                else
                                {
                                    KeyButtonUnit keyUnit = GetKeyDefaultFunction(keyParam.KeyId, 1);
                                    if (WelverenButtonToJm(keyUnit.FunctionId, keyUnit.Data, keyUnit.KeyId, out paramData, out keyData, out dataKeyId))
                                    {
                                        rt = SetKeyboardKeyAssign((short)dataKeyId, paramData, true);
                                    }
                                }
                            }
                            else
                            {
                                byte[] getdata = null;
                                rt = GetKeyboardKeyAssign((short)dataKeyId, out getdata, true);
                                if (!rt)
                                {
                                    break;
                                }
                                if (!EqualsBytes_Jm(getdata, paramData))
                                {
                                    paramData = GetSpecialKeyData(keyParam.KeyId, paramData);
                                    rt = SetKeyboardKeyAssign((short)dataKeyId, paramData, true);
                                }
                            }
                        }
                    }
                    if (!rt)
                    {
                        break;
                    }
                }
                
                // DefaultReportId goes to the device as a raw code, not as a SetReportRate
                // position. In _dictHighSpeed, code 1 is 1000 Hz.
                HidDevice.SetReportRate_KB(DefaultReportId);
            }
        }

        public override void CloseDevice()
        {
            // Wireless devices keep their handle open.
            if (HidDevice != null && !IsWirelessDevice)
            {
                HidDevice.Free();
                HidDevice.CloseDeviceHandle();
            }
        }
        public override void CheckMacroFunction()
        {
            if (CurrentProfile == null)
            {
                return;
            }
            // Binding counts are rebuilt from scratch for the current profile, both layers
            // together.
            DeviceBase.ClearMacroBindingCount();
            // Example: a macro bound to one key on each layer ends with Binding 2.
            foreach (ProfileKeyButtonParam keyBtnParam in CurrentProfile.ButtonsParam)
            {
                byte[] paramData, keyData;
                int newkeyId;
                bool retB = WelverenButtonToJm(keyBtnParam.FunctionId, keyBtnParam.Data, keyBtnParam.KeyId, out paramData, out keyData, out newkeyId);
                if (retB && keyBtnParam.FunctionId >= 12 && keyBtnParam.FunctionId <= 15)
                {
                    foreach (MacroInfo info in DeviceBase.ObscMacroInfo)
                    {
                        if (info.TheId == keyBtnParam.Data[0])
                        {
                            info.Binding++;
                            break;
                        }
                    }
                }
            }
            foreach (ProfileKeyButtonParam keyBtnParam in CurrentProfile.FnButtonsParam)
            {
                byte[] paramData, keyData;
                int newkeyId;
                bool retB = WelverenButtonToJm(keyBtnParam.FunctionId, keyBtnParam.Data, keyBtnParam.KeyId, out paramData, out keyData, out newkeyId);
                if (retB && keyBtnParam.FunctionId >= 12 && keyBtnParam.FunctionId <= 15)
                {
                    foreach (MacroInfo info in DeviceBase.ObscMacroInfo)
                    {
                        if (info.TheId == keyBtnParam.Data[0])
                        {
                            info.Binding++;
                            break;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Writes a profile's macro keys and macro data to the device and adds to their binding
        /// counts. Unlike CheckMacroFunction, it does not clear the counts first. A key whose macro
        /// no longer exists is reset through SetKeyButtonFunction.
        /// </summary>
        public void CheckCurrentMacroFunction(ProfileBase profile)
        {
            // The loop runs over a copy, because the profile's entries may be reset while it runs.
            ProfileBase copyProfiles = Clone(profile);
            int index = 0;
            foreach (ProfileKeyButtonParam keyBtnParam in copyProfiles.ButtonsParam)
            {
                byte[] paramData, keyData;
                int newkeyId;
                bool retB = WelverenButtonToJm(keyBtnParam.FunctionId, keyBtnParam.Data, keyBtnParam.KeyId, out paramData, out keyData, out newkeyId);
                if (retB && keyBtnParam.FunctionId >= 12 && keyBtnParam.FunctionId <= 15)
                {
                    byte[] buf = null;
                    byte[] macName = null;
                    bool isFind = false;
                    foreach (MacroPackage pkg in DeviceBase.ObscMacroPkg)
                    {
                        if (pkg.macroInfo.TheId == keyBtnParam.Data[0])
                        {
                            isFind = true;
                            macName = System.Text.Encoding.Default.GetBytes(pkg.macroInfo.Name);
                            int count;
                            this.StandarJmMacro(pkg.macroData, out buf, out count);
                            break;
                        }
                    }
                    // A macro counts as missing when no package in ObscMacroPkg has its TheId.
                    if (!isFind)
                    {
                        // The reset works on the real profile, not on the copy the loop runs over.
                        profile.ButtonsParam[index].Copy(ProfileDefalut.ButtonsParam[index]);
                        SetKeyButtonFunction(profile.ButtonsParam[index].ToKeyButtonParamBase(index, this), true);
                        index++;
                        // On the normal layer, a missing macro resets that key and ends the
                        // normal-layer pass. On the Fn layer, a missing macro ends the whole
                        // method with return.
                        break;
                    }
                    foreach (MacroInfo info in DeviceBase.ObscMacroInfo)
                    {
                        if (info.TheId == keyBtnParam.Data[0])
                        {
                            info.Binding++;
                            break;
                        }
                    }
                    if (buf != null)
                    {
                        // A macro with events is written again: first the key record, then the
                        // macro block with the same 31-byte header as in SetKeyButtonFunction.
                        paramData = GetSpecialKeyData(newkeyId, paramData);
                        if (SetKeyboardKeyAssign((short)newkeyId, paramData, false))
                        {
                            byte[] macData = new byte[buf.Length + 31];
                            for (int i = 0; i < 31; i++)
                            {
                                macData[i] = 0xFF;
                            }
                            macData[0] = (byte)macName.Length;
                            Buffer.BlockCopy(macName, 0, macData, 1, macName.Length);
                            Buffer.BlockCopy(buf, 0, macData, 31, buf.Length);
                            HidDevice.WriteMacroData(paramData[1], macData);
                        }
                    }
                }
                index++;
            }
            // index starts again at 0 for the Fn layer.
            index = 0;
            foreach (ProfileKeyButtonParam keyBtnParam in copyProfiles.FnButtonsParam)
            {
                byte[] paramData, keyData;
                int newkeyId;
                if (WelverenButtonToJm(keyBtnParam.FunctionId, keyBtnParam.Data, keyBtnParam.KeyId, out paramData, out keyData, out newkeyId))
                {
                    if (keyBtnParam.FunctionId >= 12 && keyBtnParam.FunctionId <= 15)
                    {
                        byte[] buf = null;
                        byte[] macName = null;
                        bool isFind = false;
                        foreach (MacroPackage pkg in DeviceBase.ObscMacroPkg)
                        {
                            if (pkg.macroInfo.TheId == keyBtnParam.Data[0])
                            {
                                isFind = true;
                                macName = System.Text.Encoding.Default.GetBytes(pkg.macroInfo.Name);
                                int count;
                                this.StandarJmMacro(pkg.macroData, out buf, out count);
                                break;
                            }
                        }
                        if (!isFind)
                        {
                            profile.FnButtonsParam[index].Copy(ProfileDefalut.FnButtonsParam[index]);
                            SetKeyButtonFunction(profile.FnButtonsParam[index].ToKeyButtonParamBase(index, this), true);
                            index++;
                            return;
                        }
                        foreach (MacroInfo info in DeviceBase.ObscMacroInfo)
                        {
                            if (info.TheId == keyBtnParam.Data[0])
                            {
                                info.Binding++;
                                break;
                            }
                        }
                        if (buf != null)
                        {
                            paramData = GetSpecialKeyData(newkeyId, paramData);
                            if (SetKeyboardKeyAssign((short)newkeyId, paramData, true))
                            {
                                byte[] macData = new byte[buf.Length + 31];
                                for (int i = 0; i < 31; i++)
                                {
                                    macData[i] = 0xFF;
                                }
                                macData[0] = (byte)macName.Length;
                                Buffer.BlockCopy(macName, 0, macData, 1, macName.Length);
                                Buffer.BlockCopy(buf, 0, macData, 31, buf.Length);
                                HidDevice.WriteMacroData(paramData[1], macData);
                            }
                        }
                    }
                    index++;
                }
            }
        }

        /// <summary>
        /// 转换宏数据
        /// </summary>
        /// <param name="macroDatas">宏数据</param>
        /// <param name="buf">宏数据</param>
        /// <param name="count">宏数据条数</param>
        public override void StandarJmMacro(ObservableCollection<MacroData> macroDatas, out byte[] buf, out int count)
        {
            // Packs the shown macro events into the device format: a count byte, five bytes for
            // each button or key event with the delay after it, and a final checksum. Example: a
            // key make followed directly by its break gives count 2 and 12 bytes. The make record
            // at 1 to 5 gets the default delay 10 in byte 5, and the break record at 6 to 10 ends
            // with delay 0.
            count = 0;
            foreach (MacroData param in macroDatas)
            {

                // Hidden events are skipped in both passes, so they neither count nor get a
                // record.
                if (param.Show)
                {
                    switch ((EventIndex)(param.EventId))
                    {
                        case EventIndex.BUTTON:
                        case EventIndex.KEY_MAKE:
                        case EventIndex.KEY_BREAK:
                            {
                                count++;
                                break;
                            }
                    }
                }
            }
            // A macro with no button or key events yields a null buffer. Callers treat null as "no
            // macro data" and fall back to the key's default function.
            if (count == 0)
            {
                buf = null;
                return;
            }
            // The device stores at most 70 events. Later events are dropped, and the second loop
            // stops at the same limit.
            if (count > 70)
            {
                count = 70;
            }
            // The buffer is one count byte, then five bytes per event, then one checksum byte. For
            // example, 3 events give 3*5+2 = 17 bytes, with the checksum at index 16.
            buf = new byte[count * 5 + 2];
            // Byte 0 is the event count after the cap at 70.
            buf[0] = (byte)(count);
            int index = 0;
            MacroData previous = null;
            foreach (MacroData param in macroDatas)
            {
                if (index >= 70)
                {
                    break;
                }
                if (param.Show)
                {
                    switch ((EventIndex)(param.EventId))
                    {
                        case EventIndex.BUTTON:
                            {
                                if (previous != null)
                                {
                                    if ((previous.EventId < 10) || (previous.EventId > 13))
                                    {
                                        // When the event before this one was not a delay event
                                        // (ids 10 to 13), the previous record gets the default
                                        // delay so that back-to-back events are still spaced.
                                        buf[(index - 1) * 5 + 5] = _defalueDelay;
                                    }
                                }
                                // Each event record starts at index*5+1. Byte 1 is the event type,
                                // byte 2 is the code, and bytes 4 and 5 hold the delay that
                                // follows the event.
                                buf[index * 5 + 1] = (byte)(param.KeyState == 0 ? 0x44 : 0x84);
                                // The button code is a bit position counted from MAX_REGION. For
                                // example, Keycode MAX_REGION+2 gives the mask 4.
                                buf[index * 5 + 2] = (byte)Math.Pow(2, param.Keycode - MAX_REGION);
                                index++;
                                break;
                            }
                        case EventIndex.KEY_MAKE:
                            {
                                if (previous != null)
                                {
                                    if ((previous.EventId < 10) || (previous.EventId > 13))
                                    {
                                        buf[(index - 1) * 5 + 5] = _defalueDelay;
                                    }
                                }
                                // 0x81 marks a key make and 0x41 a key break, with the usage in
                                // the next byte.
                                buf[index * 5 + 1] = Convert.ToByte(0x81);
                                buf[index * 5 + 2] = (byte)param.Keycode;
                                index++;
                                break;
                            }
                        case EventIndex.KEY_BREAK:
                            {
                                if (previous != null)
                                {
                                    if ((previous.EventId < 10) || (previous.EventId > 13))
                                    {
                                        buf[(index - 1) * 5 + 5] = _defalueDelay;
                                    }
                                }
                                buf[index * 5 + 1] = Convert.ToByte(0x41);
                                buf[index * 5 + 2] = (byte)param.Keycode;
                                index++;
                                break;
                            }
                        case EventIndex.DELAY_1://延迟1
                            {
                                // A zero delay is replaced by 10 and written back into the
                                // MacroData, so the stored macro also changes.
                                param.DelayValue = param.DelayValue == 0 ? 10 : param.DelayValue;
                                // A delay that comes before any event has no record to attach to
                                // and is ignored.
                                if (index > 0)
                                    buf[(index - 1) * 5 + 5] = (byte)param.DelayValue;
                                break;
                            }
                        case EventIndex.DELAY_2:
                            {
                                if (index > 0)
                                {
                                    // A long delay is split big-endian across bytes 4 and 5 of the
                                    // previous record. For example, 1000 gives 0x03 and 0xE8.
                                    buf[(index - 1) * 5 + 4] = (byte)((int)param.DelayValue >> 8);
                                    buf[(index - 1) * 5 + 5] = (byte)((int)param.DelayValue & 0xFF);
                                }
                                break;
                            }
                        case EventIndex.DELAY_3:
                            {
                                if (index > 0)
                                {
                                    // DELAY_3 writes 0xFF into both delay bytes of the previous
                                    // record.
                                    buf[(index - 1) * 5 + 4] = 0xFF;
                                    buf[(index - 1) * 5 + 5] = 0xFF;
                                }
                                break;
                            }
                        case EventIndex.DELAY_RND:
                            {
                                if (index > 0)
                                {
                                    // A random delay is stored as a code in byte 5, picked by the
                                    // (min, max) pair. A pair not listed leaves the byte
                                    // unchanged.
                                    if (param.DelayValue == 10)
                                    {
                                        if (param.DelayValue2 == 100)
                                        {
                                            buf[(index - 1) * 5 + 5] = 0x00;
                                        }
                                        else if (param.DelayValue2 == 200)
                                        {
                                            buf[(index - 1) * 5 + 5] = 0x05;
                                        }
                                        else if (param.DelayValue2 == 300)
                                        {
                                            buf[(index - 1) * 5 + 5] = 0x06;
                                        }
                                        else if (param.DelayValue2 == 400)
                                        {
                                            buf[(index - 1) * 5 + 5] = 0x07;
                                        }
                                        else if (param.DelayValue2 == 500)
                                        {
                                            buf[(index - 1) * 5 + 5] = 0x08;
                                        }
                                        else if (param.DelayValue2 == 1000)
                                        {
                                            buf[(index - 1) * 5 + 5] = 0x09;
                                        }
                                    }
                                    else if (param.DelayValue == 100)
                                    {
                                        // Example: a range of 100 to 500 gives code 0x03, the same
                                        // code as a range of 300 to 500.
                                        if (param.DelayValue2 == 200)
                                        {
                                            buf[(index - 1) * 5 + 5] = 0x01;
                                        }
                                        else if (param.DelayValue2 == 300)
                                        {
                                            buf[(index - 1) * 5 + 5] = 0x02;
                                        }
                                        else if (param.DelayValue2 == 500)
                                        {
                                            buf[(index - 1) * 5 + 5] = 0x03;
                                        }
                                        else if (param.DelayValue2 == 1000)
                                        {
                                            buf[(index - 1) * 5 + 5] = 0x04;
                                        }
                                    }
                                    else if (param.DelayValue == 200)
                                    {
                                        if (param.DelayValue2 == 300)
                                        {
                                            buf[(index - 1) * 5 + 5] = 0x02;
                                        }
                                    }
                                    else if (param.DelayValue == 300)
                                    {
                                        if (param.DelayValue2 == 500)
                                        {
                                            buf[(index - 1) * 5 + 5] = 0x03;
                                        }
                                    }
                                    else if (param.DelayValue == 500)
                                    {
                                        if (param.DelayValue2 == 1000)
                                        {
                                            buf[(index - 1) * 5 + 5] = 0x04;
                                        }
                                    }
                                }
                                break;
                            }
                        default:
                            break;
                    }
                    previous = param;
                }
            }
            // The checksum goes in the last byte, after all records are filled.
            buf[count * 5 + 1] = JmUsbHidDevice.CheckSum(buf);
        }

        /// <summary>
        /// Returns false unless a subclass overrides it. GetMemorryProfile then never reads the
        /// SOCD area, and SetKeyButtonFunction never releases a partner.
        /// </summary>
        public virtual bool IsSupportSOCD
        {
            get { return false; }
        }

        public virtual bool SetKeySOCDBack(byte keyId_1, byte keyId_2)
        {
            bool rt = HidDevice.CheckActive(1);
            if (!rt)
            {
                return rt;
            }
            rt = false;
            int validAddr_1 = 0, validAddr_2 = 0;
            // The loop has no break, so it checks every unit. When both ids are equal, only
            // validAddr_1 is set.
            foreach (KeyUnit key in KeyUnitArray)
            {
                if (key.Id == keyId_1)
                {
                    validAddr_1 = key.Value;
                }
                else if (key.Id == keyId_2)
                {
                    validAddr_2 = key.Value;
                }
            }
            // Both keys of the pair get the SOCD record on the selected layer. The pair's table
            // indexes are then written to both keys' 0x4000 areas.
            short keyAddress_1 = sel_fn_layer == 1 ? (short)(GetKeyAdress(validAddr_1, false) | 512) : GetKeyAdress(validAddr_1, false);
            short keyAddress_2 = sel_fn_layer == 1 ? (short)(GetKeyAdress(validAddr_2, false) | 512) : GetKeyAdress(validAddr_2, false);
            byte[] data = new byte[4];
            if (keyAddress_1 >= 0)
            {
                data[0] = SOCD_FUNC;
                // Bytes 1 and 2 hold the key's usage, low byte first.
                data[1] = (byte)(validAddr_1 & 0xFF);
                data[2] = (byte)((validAddr_1 >> 8) & 0xFF);
                data[3] = JmUsbHidDevice.CheckSum(data);
                rt = HidDevice.SetBuffer(keyAddress_1, data, 0, 4);
            }
            if (keyAddress_2 >= 0)
            {
                data[0] = SOCD_FUNC;
                data[1] = (byte)(validAddr_2 & 0xFF);
                data[2] = (byte)((validAddr_2 >> 8) & 0xFF);
                data[3] = JmUsbHidDevice.CheckSum(data);
                rt = HidDevice.SetBuffer(keyAddress_2, data, 0, 4);
            }
            ushort socdAddr_1 = (ushort)(keyAddress_1 | 0x4000);
            ushort socdAddr_2 = (ushort)(keyAddress_2 | 0x4000);
            // index1 and index2 are positions in KeyBoardAddressArray, and each is 0 when its
            // usage is absent.
            int index = 0, index1 = 0, index2 = 0;
            foreach (JmDeviceBase.JmKeyboardAddressParam param in KeyBoardAddressArray)
            {
                if (validAddr_1 == param.KeyId)
                {
                    index1 = index;
                }
                else if (validAddr_2 == param.KeyId)
                {
                    index2 = index;
                }
                index++;
            }
            data[0] = 1;
            data[1] = (byte)index1;
            data[2] = (byte)index2;
            data[3] = JmUsbHidDevice.CheckSum(data);
            // The second SOCD area is written only after the first write succeeds.
            rt = HidDevice.SetBuffer(socdAddr_1, data);
            if (rt)
            {
                rt = HidDevice.SetBuffer(socdAddr_2, data);
            }
            return rt;
        }

        /// <summary>
        /// Writes the SOCD area record of a key. The KeyUnitArray loop has no break, so the last
        /// unit with the id wins.
        /// </summary>
        public virtual bool SetKeySOCD(byte keyId, byte[] data)
        {
            bool rt = HidDevice.CheckActive(1);
            if (!rt)
            {
                return rt;
            }
            rt = false;
            int validAddr = 0;
            foreach (KeyUnit key in KeyUnitArray)
            {
                if (key.Id == keyId)
                {
                    validAddr = key.Value;
                }
            }
            // The SOCD area of the key is its address with 0x4000 set. The data passed in is
            // written as given.
            short keyAddress = (short)(GetKeyAdress(validAddr, false) | 0x4000);
            byte[] jmData = new byte[4];
            if (keyAddress >= 0)
            {
                jmData[0] = 0x01;
                jmData[1] = data[1];
                jmData[2] = data[2];
                jmData[3] = JmUsbHidDevice.CheckSum(jmData);
                rt = HidDevice.SetBuffer(keyAddress, data, 0, 4);
            }
            return rt;
        }

        /// <summary>
        /// Writes the turbo area record of a key. JmTurboKeyToWelveren reads it back, taking byte 0
        /// and the rate in byte 2.
        /// </summary>
        public virtual bool SetKeyTurbo(byte keyId, byte[] data)
        {
            bool rt = HidDevice.CheckActive(1);
            if (!rt)
            {
                return rt;
            }
            rt = false;
            int validAddr = 0;
            foreach (KeyUnit key in KeyUnitArray)
            {
                if (key.Id == keyId)
                {
                    validAddr = key.Value;
                    break;
                }
            }
            short keyAddress = (short)(GetKeyAdress(validAddr, false) | 0x4000);
            byte[] jmData = new byte[4];
            if (keyAddress >= 0)
            {
                // The turbo record is 0, 1, then the rate from data[2], followed by its checksum.
                jmData[0] = 0x00;
                jmData[1] = 1;
                jmData[2] = data[2];
                jmData[3] = JmUsbHidDevice.CheckSum(jmData);
                rt = HidDevice.SetBuffer(keyAddress, jmData, 0, 4);
            }
            return rt;
        }

        #endregion
    }
}
