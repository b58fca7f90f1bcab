/*
 * Connects a HID keyboard that has per-key travel settings to the app's device and profile model.
 * A layout read fills HyKeyParams with each key's layer-0 and layer-1 codes and its trigger mode.
 * KeyCodeToKeyData turns those codes into profile function/data pairs, and KeyDataToKeyCode turns
 * edited pairs back into codes for HidDevice.SetKeyAssign. GetProfiles runs the startup sync: it
 * reads each device profile, compares it with the disk copy and pushes the disk copy back when
 * they differ, after which GetFunctionParam builds the UI key lists for the selected profile. The
 * trigger save methods write key lists to the device in fixed-size batches, then mirror the values
 * into HyKeyParams and the travel profile. KeyButtonIdList, built by GetHardWare or CopyHardWare,
 * has to exist before any layout read, because ReadLayoutInfo sizes its reads from it.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Media;
using ToolLibrary;

namespace BelteTor
{
	/// <summary>
	/// Base keyboard class. Subclasses supply the key tables (KeyUnitArray, MatrixIds, KeyMap,
	/// FnKeyMap, HidKeyMap, LedEffects) by overriding virtual members, and every lookup and
	/// conversion below reads them. Until a subclass overrides them the get-only properties return
	/// null, so any lookup would throw.
	/// </summary>
	public class HyOHIDKeyboard : HyOHIDDevice, IKeyboard, IInputDevice, IDevice
	{
		/// <summary>
		/// Backing field for IsWinLock. Write it through the property so bound views receive the
		/// change notification.
		/// </summary>
		bool _isWinLock;
		/// <summary>
		/// Backing field for IsMacMode. GetKeyDefaultFunction, GetFunctionParam and
		/// SetAllConfigByProfile all branch on it, so it has to be read from the device before
		/// those run.
		/// </summary>
		bool _isMacMode;
		/// <summary>
		/// Replaced by a fresh instance on each GetDeviceSensitivity call. Dt_dB is the global
		/// travel value that gets copied into every HyKeyParam.Global_Travel and into the travel
		/// profile.
		/// </summary>
		public HyKeySensitivity KeySensitivities;

		const int MAX_WRITE_LEN               = 12;
		/// <summary>
		/// Batch size for single-trigger and DT writes. For example, 32 key ids go out as three
		/// device calls of 15, 15 and 2 ids.
		/// </summary>
		const int MAX_WRITE_TRIGGER_LEN       = 15;
		/// <summary>
		/// Batch size for RT writes. For example, 30 ids go out as 12, 12 and 6.
		/// </summary>
		const int MAX_WRITE_RT                = 12;
		/// <summary>
		/// Batch size for SaveKeysGlobalTrigger. For example, 65 ids go out as 30, 30 and 5.
		/// </summary>
		public const int MAX_NORMAL_COUNT     = 30;
		public const int MAX_RT_COUNT         = 15;
		public const int MAX_SINGLE_COUNT     = 15;
		/// <summary>
		/// Set by GetTravelMode: 1 when byte 7 of the travel-mode report equals 1, 0 for any other
		/// value. It keeps its previous value when the read fails.
		/// </summary>
		public int TravelMode = 0;
		/// <summary>
		/// Size of the buffer handed to HidDevice.GetTravelMode, which has to reach at least index
		/// 7 for the check in GetTravelMode.
		/// </summary>
		public const int MAX_REPORT_LEN       = 65;

		public List<int> SettingSOCDNums { get; set; } = new List<int>();
		/// <summary>
		/// This constructor does not call Initialize, so subclass setup placed in an Initialize
		/// override runs only when the three-argument constructor is used.
		/// </summary>
		public HyOHIDKeyboard(UInt16 vid, UInt16 pid) : base(vid, pid)
		{
			// Device type is fixed to keyboard, whichever subclass is created.
			DevType = DeviceType.Keyboard;
		}

		/// <summary>
		/// Construction function,Get USB Device Object
		/// </summary>
		/// <param name="vid"></param>
		/// <param name="pid"></param>
		/// <param name="deviceObject"></param>
		public HyOHIDKeyboard(UInt16 vid, UInt16 pid, object deviceObject) : base(vid, pid, deviceObject)
		{
			// DevType is set before Initialize, so overrides can already see the keyboard type.
			DevType = DeviceType.Keyboard;
			// Virtual call from a base constructor: a subclass override runs before the subclass's
			// own constructor body, so it can rely on field initializers but not on anything that
			// body assigns.
			Initialize();
		}

		//Initialize device base parameters
		protected virtual void Initialize()
		{
		}

		//Each key state when mode is DKX
		bool[] _keyFirstDown = new bool[256];
		/// <summary>
		/// One flag per key id from 0 to 255. The setter swaps in the caller's array rather than
		/// copying it, so callers and this object share the same flags afterwards.
		/// </summary>
		public bool[] KeyFirstDown { get => _keyFirstDown; set { _keyFirstDown = value; } }

		//key id and keystring config
		public readonly KeyIdString[] KEY_ID_STRING_ARRAY = new KeyIdString[] {
			new KeyIdString(0,"NUL"),
			new KeyIdString(1,"ESC"),
			new KeyIdString(2,"F1"),
			new KeyIdString(3,"F2"),
			new KeyIdString(4,"F3"),
			new KeyIdString(5,"F4"),
			new KeyIdString(6,"F5"),
			new KeyIdString(7,"F6"),
			new KeyIdString(8,"F7"),
			new KeyIdString(9,"F8"),
			new KeyIdString(10,"F9"),
			new KeyIdString(11,"F10"),
			new KeyIdString(12,"F11"),
			new KeyIdString(13,"F12"),
			new KeyIdString(14,"PrintScreen"),
			new KeyIdString(15,"Scroll Lock"),
			new KeyIdString(16,"Pause Break"),
			new KeyIdString(17,"`"),
			new KeyIdString(18,"1"),
			new KeyIdString(19,"2"),
			new KeyIdString(20,"3"),
			new KeyIdString(21,"4"),
			new KeyIdString(22,"5"),
			new KeyIdString(23,"6"),
			new KeyIdString(24,"7"),
			new KeyIdString(25,"8"),
			new KeyIdString(26,"9"),
			new KeyIdString(27,"0"),
			new KeyIdString(28,"-"),
			new KeyIdString(29,"="),
			new KeyIdString(30,"JP1"),
			new KeyIdString(31,"Backspace"),
			new KeyIdString(32,"Insert"),
			new KeyIdString(33,"Home"),
			new KeyIdString(34,"Page Up"),
			new KeyIdString(35,"Num Lock"),
			new KeyIdString(36,"Num /"),
			new KeyIdString(37,"Num *"),
			new KeyIdString(38,"Num -"),
			new KeyIdString(39,"Tab"),
			new KeyIdString(40,"Q"),
			new KeyIdString(41,"W"),
			new KeyIdString(42,"E"),
			new KeyIdString(43,"R"),
			new KeyIdString(44,"T"),
			new KeyIdString(45,"Y"),
			new KeyIdString(46,"U"),
			new KeyIdString(47,"I"),
			new KeyIdString(48,"O"),
			new KeyIdString(49,"P"),
			new KeyIdString(50,"["),
			new KeyIdString(51,"]"),
			new KeyIdString(52,"\\"),
			new KeyIdString(53,"Delete"),
			new KeyIdString(54,"End"),
			new KeyIdString(55,"Page Down"),
			new KeyIdString(56,"Num 7"),
			new KeyIdString(57,"Num 8"),
			new KeyIdString(58,"Num 9"),
			new KeyIdString(59,"Num +"),
			new KeyIdString(60,"Caps Lock"),
			new KeyIdString(61,"A"),
			new KeyIdString(62,"S"),
			new KeyIdString(63,"D"),
			new KeyIdString(64,"F"),
			new KeyIdString(65,"G"),
			new KeyIdString(66,"H"),
			new KeyIdString(67,"J"),
			new KeyIdString(68,"K"),
			new KeyIdString(69,"L"),
			new KeyIdString(70,";"),
			new KeyIdString(71,"'"),
			new KeyIdString(72,"EU1"),
			new KeyIdString(73,"Enter"),
			new KeyIdString(74,"Num 4"),
			new KeyIdString(75,"Num 5"),
			new KeyIdString(76,"Num 6"),
			new KeyIdString(77,"BZ2"),
			new KeyIdString(78,"Left Shift"),
			new KeyIdString(79,"EU2"),
			new KeyIdString(80,"Z"),
			new KeyIdString(81,"X"),
			new KeyIdString(82,"C"),
			new KeyIdString(83,"V"),
			new KeyIdString(84,"B"),
			new KeyIdString(85,"N"),
			new KeyIdString(86,"M"),
			new KeyIdString(87,","),
			new KeyIdString(88,"."),
			new KeyIdString(89,"/"),
			new KeyIdString(90,"JP2"),
			new KeyIdString(91,"Right Shift"),
			new KeyIdString(92,"Up Arrow"),
			new KeyIdString(93,"Num 1"),
			new KeyIdString(94,"Num 2"),
			new KeyIdString(95,"Num 3"),
			new KeyIdString(96,"Num Enter"),
			new KeyIdString(97,"Left Ctrl"),
			new KeyIdString(98,"Left Win"),
			new KeyIdString(99,"Left Alt"),
			new KeyIdString(100,"KR2"),
			new KeyIdString(101,"JP3"),
			new KeyIdString(102,"Space"),
			new KeyIdString(103,"JP4"),
			new KeyIdString(104,"KR1"),
			new KeyIdString(105,"JP5"),
			new KeyIdString(106,"Right Alt"),
			new KeyIdString(107,"Fn"),
			new KeyIdString(108,"Menu"),
			new KeyIdString(109,"Right Ctrl"),
			new KeyIdString(110,"Left Arrow"),
			new KeyIdString(111,"Down Arrow"),
			new KeyIdString(112,"Right Arrow"),
			new KeyIdString(113,"Num 0"),
			new KeyIdString(114,"Num Delete"),
			new KeyIdString(115,"Vol-"),
			new KeyIdString(116,"Player"),
			new KeyIdString(117,"Play/Pause"),
			new KeyIdString(118,"Vol+"),
			new KeyIdString(119,"Calculator"),
			new KeyIdString(134,"V05 Vendor Key 05"),
            new KeyIdString(135,"V06 Vendor Key 06"),
            new KeyIdString(136,"V07 Vendor Key 07"),
            new KeyIdString(137,"V08 Vendor Key 08"),
            new KeyIdString(138,"V09 Vendor Key 09"),
            new KeyIdString(139,"V10 Vendor Key 10"),
            new KeyIdString(140,"V11 Vendor Key 11"),
            new KeyIdString(141,"V12 Vendor Key 12"),
            new KeyIdString(142,"V13 Vendor Key 13"),
            new KeyIdString(143,"V14 Vendor Key 14"),
            new KeyIdString(144,"V15 Vendor Key 15"),
            new KeyIdString(145,"V16 Vendor Key 16"),
            new KeyIdString(146,"V17 Vendor Key 17"),
            new KeyIdString(147,"V18 Vendor Key 18"),
            new KeyIdString(150,"M01 Macro Key 01"),
            new KeyIdString(151,"M02 Macro Key 02"),
            new KeyIdString(152,"M03 Macro Key 03"),
            new KeyIdString(153,"M04 Macro Key 04"),
            new KeyIdString(154,"M05 Macro Key 05"),
            new KeyIdString(155,"M06 Macro Key 06"),
            new KeyIdString(156,"M07 Macro Key 07"),
            new KeyIdString(157,"M08 Macro Key 08"),
            new KeyIdString(158,"M09 Macro Key 09"),
            new KeyIdString(159,"M10 Macro Key 10"),
            new KeyIdString(160,"M11 Macro Key 11"),
            new KeyIdString(161,"M12 Macro Key 12"),
            new KeyIdString(162,"M13 Macro Key 13"),
            new KeyIdString(163,"M14 Macro Key 14"),
            new KeyIdString(164,"M15 Macro Key 15"),
            new KeyIdString(165,"M16 Macro Key 16"),
            new KeyIdString(170,"Mute"),
			new KeyIdString(171,"Vol +"),
			new KeyIdString(172,"Vol -")};

		/// <summary>
		/// Get key value by key id
		/// </summary>
		/// <param name="keyId"></param>
		/// <returns></returns>
		public virtual string GetKeyString(int keyId)
		{
			// Index 0 is the fallback, so an id that is not in the table gets the first entry's
			// text.
			int index = 0;
			// Linear scan. The first entry whose Value matches wins. For example, keyId 40 ends at
			// i = 40 and returns "Q", while keyId 125 (a gap between 119 and 134) finds nothing
			// and returns "NUL".
			for (int i = 0; i < KEY_ID_STRING_ARRAY.Length; i++)
			{
				if (KEY_ID_STRING_ARRAY[i].Value == keyId)
				{
					index = i;
					break;
				}
			}

			return KEY_ID_STRING_ARRAY[index].KeyString;
		}

		//Key property array of device.
		public virtual KeyUnit[] KeyUnitArray { get; }

		//key Ids
		public virtual int[] MatrixIds { get; }
		/// <summary>
		/// Default upper bound for the starlit count. Subclasses can override it.
		/// </summary>
		public virtual int MaxStarlitCount
		{
			get { return 50; }
		}
		//Get Key Value by Id
		public virtual byte GetKeyValue(int keyId)
		{
			// Search by KeyUnit.Id. A missing id falls back to the first unit's Value, so the
			// caller can't tell "not found" apart from a real match on element 0.
			int index = 0;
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

		//Get Key-position By Id.
		public virtual PointCollection GetKeyPosition(int keyId)
		{
			// Same search as GetKeyValue, returning the polygon points used to place the key. A
			// missing id returns the first unit's points.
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
		public virtual PointCollection GetKeyPosition1(int keyId)
		{
			// Differs from GetKeyPosition only in matching KeyUnit.Value (the usage id) instead of
			// KeyUnit.Id. The fallback to element 0 is the same.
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
		//Get Key Path Data By Id for Virtual Keyboard
		public string GetKeyShapesData(int keyId)
		{
			// Returns the path string for drawing the key on the virtual keyboard. A missing id
			// returns element 0's data.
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
		//Get Key Matrix Id
		public virtual int GetMatrixId(int keyId)
		{
			// Returns the position of keyId within MatrixIds. Both a match at position 0 and no
			// match at all return 0.
			int index = 0;
			for (int i = 0; i < MatrixIds.Length; i++)
			{
				if (keyId == MatrixIds[i])
				{
					index = i;
					break;
				}
			}

			return index;
		}

		/// <summary>
		/// Save Default KeyButtons Data Array
		/// </summary>
		public virtual ProfileKeyButtonParam[] KeyMap { get; }

		/// <summary>
		/// Save Default KeyButtons With FN Data Array
		/// </summary>
		public virtual ProfileKeyButtonParam[] FnKeyMap { get; }

		/// <summary>
		/// Obtain the index by key value
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public virtual int GetKeyIndex(int value)
		{
			// Two-step lookup: usage value to KeyUnit, then that unit's Id to its position in the
			// default ButtonsParam list. It returns -1 only when no unit has this value.
			int sourceIndex = -1;
			for (int i = 0; i < KeyUnitArray.Length; i++)
			{
				if (KeyUnitArray[i].Value == value)
				{
					sourceIndex = i;
					break;
				}
			}

			if (sourceIndex >= 0)
			{
				// For example, if the unit at index 5 has Id 97 and the default button with KeyId
				// 97 sits at position 3, the method returns 3. If no default button has that
				// KeyId, sourceIndex keeps the KeyUnitArray position, 5.
				int KeyId = KeyUnitArray[sourceIndex].Id;
				int j = 0;
				foreach (var param in ProfileDefalut.ButtonsParam)
				{

					if (KeyId == param.KeyId)
					{
						sourceIndex = j;
						break;
					}
					j++;
				}
			}

			return sourceIndex;
		}

        /// <summary>
        /// Get Key Button Default Function Value
        /// </summary>
        /// <param name="keyId"></param>
        /// <param name="layer"></param>
        /// <returns></returns>
        public KeyButtonUnit GetKeyDefaultFunction(int keyId, byte layer)
		{
			// The result starts with only KeyId set. When no default entry matches, the caller
			// gets the unit's initial FunctionId and Data.
			KeyButtonUnit unit = new KeyButtonUnit();
			unit.KeyId = (byte)keyId;
			List<ProfileKeyButtonParam> param = new List<ProfileKeyButtonParam>();
			// Layer 0 reads the base default table and any other layer reads the Fn default table.
			// Mac mode picks the Mac variants, which only the two keyboard profile types carry.
			if (layer == 0)
			{
				if (IsMacMode)
				{
					// In Mac mode, a default profile of any other type leaves param empty, and the
					// loop below then finds nothing.
					if (ProfileDefalut is HyOHIDKeyboardProfile)
					{
						param = Clone<List<ProfileKeyButtonParam>>((ProfileDefalut as HyOHIDKeyboardProfile).MacButtonsParam);
					}
					else if (ProfileDefalut is HyKeyboardProfile)
					{
						param = Clone<List<ProfileKeyButtonParam>>((ProfileDefalut as HyKeyboardProfile).MacButtonsParam);
					}
				}
				else
				{
					// Windows mode reads the tables kept on ProfileBase itself, so no type check
					// is needed.
					param = Clone<List<ProfileKeyButtonParam>>(ProfileDefalut.ButtonsParam);
				}
			}
			else
			{
				if (IsMacMode)
				{
					if (ProfileDefalut is HyOHIDKeyboardProfile)
					{
						param = Clone<List<ProfileKeyButtonParam>>((ProfileDefalut as HyOHIDKeyboardProfile).MacFnButtonsParam);
					}
					else if (ProfileDefalut is HyKeyboardProfile)
					{
						param = Clone<List<ProfileKeyButtonParam>>((ProfileDefalut as HyKeyboardProfile).MacFnButtonsParam);
					}
				}
				else
				{
					param = Clone<List<ProfileKeyButtonParam>>(ProfileDefalut.FnButtonsParam);
				}
			}

			// The first entry whose KeyId matches supplies the function. Later duplicates are
			// ignored.
			foreach (ProfileKeyButtonParam keyButtonParam in param)
			{
				if (keyButtonParam.KeyId == keyId)
				{
					unit.FunctionId = keyButtonParam.FunctionId;
					// Exactly five data bytes are copied, so both keyButtonParam.Data and
					// unit.Data have to hold at least five bytes.
					Buffer.BlockCopy(keyButtonParam.Data, 0, unit.Data, 0, 5);
					break;
				}
			}

			return unit;
		}

		/// <summary>
		/// Hid Data To KeyId Mapping Array
		/// </summary>
		public virtual HidKeyParameter[] HidKeyMap { get; }

		/// <summary>
		/// Convert Hid data to key id
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public int HidValueToKeyId(int value)
		{
			// Returns the KeyId of the first HidKeyMap entry with this raw value, or -1 when there
			// is none. GetHidKeyParam relies on the -1.
			int oldKeyId = -1;
			for (int i = 0; i < HidKeyMap.Length; i++)
			{
				if (HidKeyMap[i].Value == value)
				{
					oldKeyId = HidKeyMap[i].KeyId;
					break;
				}
			}
			return oldKeyId;
		}

		/// <summary>
		/// New KeyParam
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
			// Factory hook. Subclasses can override it to return a KeyParam subtype, and both
			// GetFunctionParam and RefreshFunctionParam create their list entries through it.
			return new KeyParam(id, keyId, functionId, data, device, isCustom, fnLayer);
		}

		/// <summary>
		/// Get Dev Key Param
		/// </summary>
		public void GetFunctionParam()
		{
			// Mac mode is read from the device first, because the default comparison and the
			// Ctrl/GUI handling below depend on IsMacMode.
			bool isMac = false;
			GetWinMacStatus(ref isMac);
			IsMacMode = isMac;

			// Positions of Left Ctrl and Left GUI in the default button list, found through
			// GetKeyIndex. Either can be -1, and then no index matches.
			int LeftCtrlIndex = GetKeyIndex((int)HyOHIDKeyCode.PARAM_LAYOUT_KEY_ID_LEFT_CTRL);
			int LeftMetaIndex = GetKeyIndex((int)HyOHIDKeyCode.PARAM_LAYOUT_KEY_ID_LEFT_GUI);

			// The Fn list is rebuilt before the base list on purpose. The base-layer loop writes
			// into ObscFnKeyButtons[index], so the Fn list has to be complete and at least as long
			// as the base list.
			ObscFnKeyButtons.Clear();
			List<ProfileKeyButtonParam> FnlistButton = ObscProfiles[sel_profile_id].FnButtonsParam;
			int index = 0;
			foreach (ProfileKeyButtonParam param in FnlistButton)
			{
				// A key counts as custom when its stored parameter differs from the default at the
				// same position, for the current Windows/Mac mode.
				bool isCustomValue = !param.Compare(ProfileDefalut.GetDefaultKeyButtonParam(index, IsMacMode));
				// The last argument marks these entries as Fn-layer parameters.
				KeyParam keyParam = NewKeyParam(index, param.KeyId, param.FunctionId, param.Data, this, isCustomValue, true);
				// Profile-switch keys show the name of the profile whose ProfileId equals Data[0].
				if (param.FunctionId == (int)HyOHIDKeyWorkMode.HY_OHID_PROFILE)
				{
					bool ret = false;
					foreach (ProfileInfomation infomation in ObscProfileInfo)
					{
						if (param.Data[0] == infomation.ProfileId)
						{
							keyParam.Name = keyParam.Context = infomation.Name;
							ret = true;
							break;
						}
					}
					if (ret == false)
					{
						// No profile matched Data[0], so name and context fall back to localized
						// string 210.
						keyParam.Context = keyParam.Name = GetLanguageString(210);
					}
				}
				else if (param.FunctionId == (int)HyOHIDKeyWorkMode.HY_OHID_MACRO
					|| param.FunctionId == (int)HyOHIDKeyWorkMode.HY_OHID_MACRO_START
					|| param.FunctionId == (int)HyOHIDKeyWorkMode.HY_OHID_MACRO_TIGGER
					|| param.FunctionId == (int)HyOHIDKeyWorkMode.HY_OHID_MACRO_CIRCLE)
				{
					// Macro keys keep the default name from NewKeyParam unless the stored name is
					// non-empty.
					if (param.Name != null && param.Name.Length != 0)
					{
						keyParam.Name = string.Format("{0}", param.Name);
					}
				}
				else if (param.FunctionId == (int)HyOHIDKeyWorkMode.HY_OHID_OPEN_FILE)
				{
					// string.Format with "{0}" turns a null Context into an empty string. Name, on
					// the other hand, is copied as is and can stay null.
					keyParam.Context = string.Format("{0}", param.Context);
					keyParam.Name = param.Name;
				}
				else if (param.FunctionId == (int)HyOHIDKeyWorkMode.HY_OHID_OPEN_MULTIFILE)
				{
					// Multi-file keys show the context text as their name too.
					keyParam.Context = keyParam.Name = string.Format("{0}", param.Context);
				}
				else if (param.FunctionId == (int)HyOHIDKeyWorkMode.HY_OHID_WEB)
				{
					keyParam.Context = string.Format("{0}", param.Context);
					keyParam.Name = string.Format("{0}", param.Name);
				}

				ObscFnKeyButtons.Add(keyParam);
				index++;
			}

			// Second pass, for the base layer. Positions line up one-to-one with the Fn list built
			// above.
			ObscKeyButtons.Clear();
			List<ProfileKeyButtonParam> listButton = ObscProfiles[sel_profile_id].ButtonsParam;
			index = 0;
			foreach (ProfileKeyButtonParam param in listButton)
			{
				bool isCustomValue = !param.Compare(ProfileDefalut.GetDefaultKeyButtonParam(index, IsMacMode));
				// With the Win lock on, the locked key is also flagged custom: Left Ctrl in Mac
				// mode, Left GUI in Windows mode.
				bool isCaps = false;
				if (IsWinLock)
				{
					if (IsMacMode)
					{
						isCaps = (index == LeftCtrlIndex);
					}
					else
					{
						isCaps = (index == LeftMetaIndex);
					}
				}
				// isCustomValue or isCaps both mark the entry as custom.
				KeyParam keyParam = NewKeyParam(index, param.KeyId, param.FunctionId, param.Data, this, isCustomValue || isCaps);

				// Only the displayed Data[0] of the two left modifier keys is overwritten. Mac
				// mode shows Left Ctrl as GUI and Left GUI as Alt, and Windows mode shows Left
				// Ctrl as Alt and Left GUI as GUI.
				if (IsMacMode)
				{
					if (index == LeftCtrlIndex)
					{
						keyParam.Data[0] = (byte)HyOHIDKeyWorkModeCode.HY_OHID_MODE_KEY_GUI;
					}
					else if (index == LeftMetaIndex)
					{
						keyParam.Data[0] = (byte)HyOHIDKeyWorkModeCode.HY_OHID_MODE_KEY_ALT;
					}
				}
				else
				{
					if (index == LeftCtrlIndex)
					{
						keyParam.Data[0] = (byte)HyOHIDKeyWorkModeCode.HY_OHID_MODE_KEY_ALT;
					}
					else if (index == LeftMetaIndex)
					{
						keyParam.Data[0] = (byte)HyOHIDKeyWorkModeCode.HY_OHID_MODE_KEY_GUI;
					}
				}

				if (param.FunctionId == (int)HyOHIDKeyWorkMode.HY_OHID_PROFILE)
				{
					bool ret = false;
					foreach (ProfileInfomation infomation in ObscProfileInfo)
					{
						if (param.Data[0] == infomation.ProfileId)
						{
							keyParam.Context = infomation.Name;
							keyParam.Name = infomation.Name;
							ret = true;
							break;
						}
					}
					if (ret == false)
					{
						keyParam.Context = keyParam.Name = GetLanguageString(210);
					}
				}
				else if (param.FunctionId == (int)HyOHIDKeyWorkMode.HY_OHID_MACRO
					|| param.FunctionId == (int)HyOHIDKeyWorkMode.HY_OHID_MACRO_START
					|| param.FunctionId == (int)HyOHIDKeyWorkMode.HY_OHID_MACRO_TIGGER
					|| param.FunctionId == (int)HyOHIDKeyWorkMode.HY_OHID_MACRO_CIRCLE)
				{
					if (param.Name != null && param.Name.Length != 0)
					{
						keyParam.Name = string.Format("{0}", param.Name);
					}
				}
				else if (param.FunctionId == (int)HyOHIDKeyWorkMode.HY_OHID_OPEN_FILE)
				{
					keyParam.Context = string.Format("{0}", param.Context);
					keyParam.Name = param.Name;
				}
				else if (param.FunctionId == (int)HyOHIDKeyWorkMode.HY_OHID_OPEN_MULTIFILE)
				{
					keyParam.Name = keyParam.Context = string.Format("{0}", param.Context);
				}
				else if (param.FunctionId == (int)HyOHIDKeyWorkMode.HY_OHID_WEB)
				{
					keyParam.Context = string.Format("{0}", param.Context);
					keyParam.Name = string.Format("{0}", param.Name);
				}

				// When a base-layer key acts as the Fn key, the Fn-layer entry at the same
				// position is disabled. It is also marked custom unless the key is the dedicated
				// Fn key itself.
				if (keyParam.FunctionId == (int)HyOHIDKeyWorkMode.HY_OHID_SPECIAL)
				{
					if (keyParam.Data[0] == (int)HyOHIDKeyWorkModeCode.HY_OHID_MODE_SPEC_FN)
					{
						ObscFnKeyButtons[index].IsEnabled = false;
						if (keyParam.KeyId != (int)HyOHIDKeyCode.PARAM_LAYOUT_KEY_ID_FN)
						{
							ObscFnKeyButtons[index].IsCustom = true;
						}
					}
				}

				// A joystick function with Data[0] = 0 and Data[1] = 2 on the base layer disables
				// the matching Fn-layer entry.
				if (keyParam.FunctionId == (int)HyOHIDKeyWorkMode.HY_OHID_DRAGON_JOYSTICK)
				{
					if (keyParam.Data[0] == 0 && keyParam.Data[1] == 2)
					{
						ObscFnKeyButtons[index].IsEnabled = false;
					}
				}

				// Entries are appended in ButtonsParam order, so an entry's position equals its
				// ID.
				ObscKeyButtons.Add(keyParam);

				index++;
			}
		}

		/// <summary>
		/// Refresh Param by Writelayout parameter collection
		/// </summary>
		public void RefreshFunctionParam()
		{
			// Incremental variant of GetFunctionParam. It assumes both Obsc lists already exist
			// with the same length as the profile lists, and it replaces only entries whose
			// function or data changed.
			int LeftCtrlIndex = GetKeyIndex((int)HyOHIDKeyCode.PARAM_LAYOUT_KEY_ID_LEFT_CTRL);
			int LeftGUIIndex = GetKeyIndex((int)HyOHIDKeyCode.PARAM_LAYOUT_KEY_ID_LEFT_GUI);

			List<ProfileKeyButtonParam> FnlistButton = ObscProfiles[sel_profile_id].FnButtonsParam;
			int index = 0;
			foreach (ProfileKeyButtonParam param in FnlistButton)
			{
				// An unchanged Fn entry keeps its existing KeyParam object, together with any
				// IsEnabled or IsCustom flags set earlier.
				if (param.FunctionId == ObscFnKeyButtons[index].FunctionId
					&& DeviceBase.EqualsBytes(param.Data, ObscFnKeyButtons[index].Data))
				{
					index++;
					continue;
				}

				// Same naming rules as GetFunctionParam, applied only to changed entries.
				bool isCustomValue = !param.Compare(ProfileDefalut.GetDefaultKeyButtonParam(index, IsMacMode));
				KeyParam keyParam = NewKeyParam(index, param.KeyId, param.FunctionId, param.Data, this, isCustomValue, true);
				if (param.FunctionId == (int)HyOHIDKeyWorkMode.HY_OHID_PROFILE)
				{
					bool ret = false;
					foreach (ProfileInfomation infomation in ObscProfileInfo)
					{
						if (param.Data[0] == infomation.ProfileId)
						{
							keyParam.Name = keyParam.Context = infomation.Name;
							ret = true;
							break;
						}
					}
					if (ret == false)
					{
						keyParam.Context = keyParam.Name = GetLanguageString(210);
					}
				}
				else if (param.FunctionId == (int)HyOHIDKeyWorkMode.HY_OHID_MACRO
					|| param.FunctionId == (int)HyOHIDKeyWorkMode.HY_OHID_MACRO_START
					|| param.FunctionId == (int)HyOHIDKeyWorkMode.HY_OHID_MACRO_TIGGER
					|| param.FunctionId == (int)HyOHIDKeyWorkMode.HY_OHID_MACRO_CIRCLE)
				{
					if (param.Name != null && param.Name.Length != 0)
					{
						keyParam.Name = string.Format("{0}", param.Name);
					}
				}
				else if (param.FunctionId == (int)HyOHIDKeyWorkMode.HY_OHID_OPEN_FILE)
				{
					keyParam.Context = string.Format("{0}", param.Context);
					keyParam.Name = param.Name;
				}
				else if (param.FunctionId == (int)HyOHIDKeyWorkMode.HY_OHID_OPEN_MULTIFILE)
				{
					keyParam.Name = keyParam.Context = string.Format("{0}", param.Context);
				}
				else if (param.FunctionId == (int)HyOHIDKeyWorkMode.HY_OHID_WEB)
				{
					keyParam.Context = string.Format("{0}", param.Context);
					keyParam.Name = string.Format("{0}", param.Name);
				}

				// The entry is replaced in place, so the list keeps its order and count.
				ObscFnKeyButtons[index] = keyParam;
				index++;
			}

			List<ProfileKeyButtonParam> listButton = ObscProfiles[sel_profile_id].ButtonsParam;
			index = 0;
			foreach (ProfileKeyButtonParam param in listButton)
			{
				// Left Ctrl and Left GUI are rebuilt even when unchanged, so their custom flag
				// tracks the current Win lock and Mac mode.
				if (param.FunctionId == ObscKeyButtons[index].FunctionId
					&& DeviceBase.EqualsBytes(param.Data, ObscKeyButtons[index].Data))
				{
					if (LeftCtrlIndex != index && LeftGUIIndex != index)
					{
						index++;
						continue;
					}
				}

				bool isCustomValue = !param.Compare(ProfileDefalut.GetDefaultKeyButtonParam(index, IsMacMode));
				bool isCaps = false;
				if (IsWinLock)
				{
					if (IsMacMode)
					{
						isCaps = index == LeftCtrlIndex;
					}
					else
					{
						isCaps = index == LeftGUIIndex;
					}
				}
				// Unlike GetFunctionParam, this pass leaves Data[0] of the left modifier keys as
				// stored in the profile.
				KeyParam keyParam = NewKeyParam(index, param.KeyId, param.FunctionId, param.Data, this, isCustomValue || isCaps);

				if (param.FunctionId == (int)HyOHIDKeyWorkMode.HY_OHID_PROFILE)
				{
					bool ret = false;
					foreach (ProfileInfomation infomation in ObscProfileInfo)
					{
						if (param.Data[0] == infomation.ProfileId)
						{
							keyParam.Context = infomation.Name;
							keyParam.Name = infomation.Name;
							ret = true;
							break;
						}
					}
					if (ret == false)
					{
						keyParam.Context = keyParam.Name = GetLanguageString(210);
					}
				}
				else if (param.FunctionId == (int)HyOHIDKeyWorkMode.HY_OHID_MACRO
					|| param.FunctionId == (int)HyOHIDKeyWorkMode.HY_OHID_MACRO_START
					|| param.FunctionId == (int)HyOHIDKeyWorkMode.HY_OHID_MACRO_TIGGER
					|| param.FunctionId == (int)HyOHIDKeyWorkMode.HY_OHID_MACRO_CIRCLE)
				{
					if (param.Name != null && param.Name.Length != 0)
					{
						keyParam.Name = string.Format("{0}", param.Name);
					}
				}
				else if (param.FunctionId == (int)HyOHIDKeyWorkMode.HY_OHID_OPEN_FILE)
				{
					keyParam.Context = string.Format("{0}", param.Context);
					keyParam.Name = param.Name;
				}
				else if (param.FunctionId == (int)HyOHIDKeyWorkMode.HY_OHID_OPEN_MULTIFILE)
				{
					keyParam.Name = keyParam.Context = string.Format("{0}", param.Context);
				}
				else if (param.FunctionId == (int)HyOHIDKeyWorkMode.HY_OHID_WEB)
				{
					keyParam.Context = string.Format("{0}", param.Context);
					keyParam.Name = string.Format("{0}", param.Name);
				}

				// Same Fn-key and joystick rules as the first pass. They run after the Fn list
				// refresh above, so the flags stick to the new Fn entries.
				if (keyParam.FunctionId == (int)HyOHIDKeyWorkMode.HY_OHID_SPECIAL)
				{
					if (keyParam.Data[0] == (int)HyOHIDKeyWorkModeCode.HY_OHID_MODE_SPEC_FN)
					{
						ObscFnKeyButtons[index].IsEnabled = false;
						if (keyParam.KeyId != (int)HyOHIDKeyCode.PARAM_LAYOUT_KEY_ID_FN)
						{
							ObscFnKeyButtons[index].IsCustom = true;
						}
					}
				}

				if (keyParam.FunctionId == (int)HyOHIDKeyWorkMode.HY_OHID_DRAGON_JOYSTICK)
				{
					if (keyParam.Data[0] == 0 && keyParam.Data[1] == 2)
					{
						ObscFnKeyButtons[index].IsEnabled = false;
					}
				}
				// A rebuilt base entry replaces the old one at the same position.
				ObscKeyButtons[index] = keyParam;
				index++;
			}
		}

		//Set Key Position
		public virtual void SetKeyLabelParam(KeyTravelLabelParam keyLabelParam, int id, int keyId, HyKeyParam keyParam, int pageIndex)
		{
			// The travel label is built from id: it supplies the key text through GetKeyString and
			// the outline through GetKeyPosition. The literals 0 and 2 are passed through
			// unchanged.
			keyLabelParam.SetKeyLabelParamOHID(id, GetKeyString(id), this, 0, 2, keyParam, pageIndex, GetKeyPosition(id));
		}

		/// <summary>
		/// Set Key Button Label Param
		/// </summary>
		/// <param name="listButtons"></param>
		/// <param name="keyLabelParam"></param>
		/// <param name="id"></param>
		/// <param name="keyId"></param>
		public virtual void SetKeyLabelParam(List<KeyButtonParamBase> listButtons, KeyLabelParam keyLabelParam, int id, int keyId)
		{
			// listButtons is indexed by id (the list position), while the key text and outline
			// come from keyId.
			keyLabelParam.SetKeyLabelParam(id, listButtons[id], GetKeyString(keyId), this, 0, 3, GetKeyPosition(keyId));
		}

		/// <summary>
		/// Convert key function param to key label param
		/// </summary>
		/// <param name="listButtons"></param>
		/// <returns></returns>
		public virtual List<LabelParamBase> KeyParamToKeyLabelParam(List<KeyButtonParamBase> listButtons)
		{
			// Builds one label per button, in the same order as listButtons.
			List<LabelParamBase> list = new List<LabelParamBase>();
			int length = listButtons.Count;
			for (int i = 0; i < length; i++)
			{
				KeyLabelParam keyLabelParam = new KeyLabelParam();
				keyLabelParam.FunctionId = listButtons[i].FunctionId;
				// A fresh five-byte copy, so later edits to the label don't change the button's
				// data.
				keyLabelParam.Data = new byte[5];
				Buffer.BlockCopy(listButtons[i].Data, 0, keyLabelParam.Data, 0, 5);
				keyLabelParam.ToolTipUnstorability = GetLanguageString(166);
				keyLabelParam.KeyId = listButtons[i].KeyId;
				int keyId = listButtons[i].KeyId;
				// SetUneditableKey runs before SetKeyLabelParam, so the label reads the button's
				// IsEnabled flag after it has been adjusted.
				SetUneditableKey(keyId, listButtons[i]);
				SetKeyLabelParam(listButtons, keyLabelParam, i, keyId);
				// Unstorable is decided against CurrentProfile using the button converted back to
				// a profile parameter.
				keyLabelParam.Unstorable = IsUnstorability(listButtons[i].ToKeyButtonParam(), CurrentProfile);
				list.Add(keyLabelParam);
			}
			return list;
		}

		/// <summary>
		/// Set uneditable button during key button  function selection
		/// </summary>
		/// <param name="keyId"></param>
		/// <param name="keyButton"></param>
		public virtual void SetUneditableKey(int keyId, KeyButtonParamBase keyButton)
		{
			// The Fn key and any key assigned one of these functions are locked from editing. This
			// branch only turns IsEnabled off and never back on.
			if (keyId == (int)HyOHIDKeyCode.PARAM_LAYOUT_KEY_ID_FN
				|| keyButton.FunctionId == (int)HyOHIDKeyWorkMode.HY_OHID_OBSC_MODE_DPI
				|| keyButton.FunctionId == (int)HyOHIDKeyWorkMode.HY_OHID_OBSC_MOUSE_RATE
				|| keyButton.FunctionId == (int)HyOHIDKeyWorkMode.HY_OHID_OBSC_BLE_PAIR
				|| keyButton.FunctionId == (int)HyOHIDKeyWorkMode.HY_OHID_OBSC_RF_PAIR
				|| keyButton.FunctionId == (int)HyOHIDKeyWorkMode.HY_OHID_RGB_BRIGHTNESS_UP
				|| keyButton.FunctionId == (int)HyOHIDKeyWorkMode.HY_OHID_RGB_BRIGHTNESS_DOWN
				|| keyButton.FunctionId == (int)HyOHIDKeyWorkMode.HY_OHID_RGB_MODE
				|| keyButton.FunctionId == (int)HyOHIDKeyWorkMode.HY_OHID_OBSC_ADJUST_DPI
				|| keyButton.FunctionId == (int)HyOHIDKeyWorkMode.HY_OHID_DIALS
				|| keyButton.FunctionId == (int)HyOHIDKeyWorkMode.HY_OHID_RGB_SPEED
				|| keyButton.FunctionId == (int)HyOHIDKeyWorkMode.HY_OHID_OS_INFO
				|| keyButton.FunctionId == (int)HyOHIDKeyWorkMode.HY_OHID_SYSTEM
				|| keyButton.FunctionId == (int)HyOHIDKeyWorkMode.HY_OHID_WIN_C_ALT
				|| keyButton.FunctionId == (int)HyOHIDKeyWorkMode.HY_OHID_OBSC_ADJUST_RATE
				|| keyButton.FunctionId == (int)HyOHIDKeyWorkMode.HY_OHID_LED
				|| keyButton.FunctionId == (int)HyOHIDKeyWorkMode.HY_OHID_RPOLLING_RATE
				|| keyButton.FunctionId == (int)HyOHIDKeyWorkMode.HY_OHID_RGB_STRIP_MODE
				|| keyButton.FunctionId == (int)HyOHIDKeyWorkMode.HY_OHID_PARAM
				|| keyButton.FunctionId == (int)HyOHIDKeyWorkMode.HY_OHID_RF_TEST
				|| keyButton.FunctionId == (int)HyOHIDKeyWorkMode.HY_OHID_QUICK_CHARGE
				|| keyButton.FunctionId == (int)HyOHIDKeyWorkMode.HY_OHID_GAMING_MODE_SWITCH
				|| keyButton.FunctionId == (int)HyOHIDKeyWorkMode.HY_OHID_BATTERY
				|| keyButton.FunctionId == (int)HyOHIDKeyWorkMode.HY_OHID_FN_LOCK)
			{
				keyButton.IsEnabled = false;
			}
			else if (keyButton.FunctionId == (int)HyOHIDKeyWorkMode.HY_OHID_RGB)
			{
				// An RGB key is locked only when the key's Fn-layer default (layer 1) is also
				// HY_OHID_RGB, that is, when the RGB function sits where it was shipped.
				KeyButtonUnit defaultUnit = GetKeyDefaultFunction(keyButton.KeyId, 1);
				if (defaultUnit != null)
				{
					if (defaultUnit.FunctionId == (int)HyOHIDKeyWorkMode.HY_OHID_RGB)
					{
						keyButton.IsEnabled = false;
					}
				}
			}
			else if (keyButton.FunctionId == (int)HyOHIDKeyWorkMode.HY_OHID_RGB_SIDE)
			{
				KeyButtonUnit defaultUnit = GetKeyDefaultFunction(keyButton.KeyId, 1);
				if (defaultUnit != null)
				{
					if (defaultUnit.FunctionId == (int)HyOHIDKeyWorkMode.HY_OHID_RGB_SIDE)
					{
						keyButton.IsEnabled = false;
					}
				}
			}
			else if (keyButton.FunctionId == (int)HyOHIDKeyWorkMode.HY_OHID_RGB_COLOR)
			{
				KeyButtonUnit defaultUnit = GetKeyDefaultFunction(keyButton.KeyId, 1);
				if (defaultUnit != null)
				{
					if (defaultUnit.FunctionId == (int)HyOHIDKeyWorkMode.HY_OHID_RGB_COLOR)
					{
						keyButton.IsEnabled = false;
					}
				}
			}
			else if (keyButton.FunctionId == (int)HyOHIDKeyWorkMode.HY_OHID_RGB_BRIGHTNESS)
			{
				KeyButtonUnit defaultUnit = GetKeyDefaultFunction(keyButton.KeyId, 1);
				if (defaultUnit != null)
				{
					if (defaultUnit.FunctionId == (int)HyOHIDKeyWorkMode.HY_OHID_RGB_BRIGHTNESS)
					{
						keyButton.IsEnabled = false;
					}
				}
			}
			else
			{
				// The joystick pattern Data[0] = 0, Data[1] = 2 is locked, matching the rule in
				// GetFunctionParam.
				if (keyButton.FunctionId == (int)HyOHIDKeyWorkMode.HY_OHID_DRAGON_JOYSTICK
					&& keyButton.Data[0] == 0 && keyButton.Data[1] == 2)
				{
					keyButton.IsEnabled = false;
				}
				else
				{
					// The remaining rules compare the key's usage value
					// (KeyUnitArray[KeyId].Value), not its id, against the layout key codes.
					var id = KeyIdToKeyUsageId(keyButton.KeyId);
					// F1 to F12 follow IsSupportFBtnEnabled and are explicitly re-enabled when it
					// is true.
					if (id >= (int)HyOHIDKeyCode.PARAM_LAYOUT_KEY_ID_F1 && id <= (int)HyOHIDKeyCode.PARAM_LAYOUT_KEY_ID_F12)
					{
						if (!IsSupportFBtnEnabled)
						{
							keyButton.IsEnabled = false;
						}
						else
							keyButton.IsEnabled = true;
					}
					else if (id == (int)HyOHIDKeyCode.PARAM_LAYOUT_KEY_ID_LEFT_CTRL || id == (int)HyOHIDKeyCode.PARAM_LAYOUT_KEY_ID_CMD)
					{
						// Left Ctrl / Cmd and Left GUI / Option are always locked here.
						keyButton.IsEnabled = false;
					}
					else if (id == (int)HyOHIDKeyCode.PARAM_LAYOUT_KEY_ID_LEFT_GUI || id == (int)HyOHIDKeyCode.PARAM_LAYOUT_KEY_ID_LEFT_OPTION)
					{
						keyButton.IsEnabled = false;
					}
					else if (id == (int)HyOHIDKeyCode.PARAM_LAYOUT_KEY_ID_LEFT_ALT || id == (int)HyOHIDKeyCode.PARAM_LAYOUT_KEY_ID_RIGHT_CTRL)
					{
						// Left Alt and Right Ctrl follow the same support flag as the F-keys.
						if (!IsSupportFBtnEnabled)
						{
							keyButton.IsEnabled = false;
						}
						else
							keyButton.IsEnabled = true;
					}
				}
			}
		}

		/// <summary>
		/// Whether to support win mac lock.(This parameter changes according to device)
		/// </summary>
		public virtual bool IsSuportWinLock
		{
			get
			{
				// Defaults to supported. When a subclass returns false, GetHardWare and
				// CopyHardWare skip the Win lock and Mac mode state.
				return true;
			}
		}

		/// <summary>
		/// Get/Set has win mac mode lock.
		/// </summary>
		public bool IsWinLock
		{
			get
			{
				return _isWinLock;
			}
			set
			{
				// A notification is raised only on a real change, so assigning the same value
				// twice does not refresh bindings.
				if (value != _isWinLock)
				{
					_isWinLock = value;
					NotifyPropertyChanged("IsWinLock");
				}
			}
		}

		/// <summary>
		/// Get/Set is mac mode
		/// </summary>
		public bool IsMacMode
		{
			get
			{
				return _isMacMode;
			}
			set
			{
				// Same change-only notification as IsWinLock.
				if (value != _isMacMode)
				{
					_isMacMode = value;
					NotifyPropertyChanged("IsMacMode");
				}
			}
		}

		// Hardware All leds Ids.( Most of the keyboard are 01).
		private byte[] _regionIds = { 0x01 };
		/// <summary>
		/// One element per LED region. GetHardWare reads LedRegionType, RegionNameLangId and
		/// LedEffects at the same index, so those arrays must be at least as long as this one.
		/// </summary>
		public virtual byte[] RegionIds
		{
			get
			{
				return _regionIds;
			}
		}
		/// <summary>
		/// Effect ids allowed per region, indexed like RegionIds. It is null unless a subclass
		/// overrides it.
		/// </summary>
		public virtual byte[][] LedEffects { get; }

		/// <summary>
		/// Obtain  device  hardware information
		/// </summary>
		/// <returns></returns>
		public override bool GetHardWare()
		{
			// The result is always true. Each step is a side effect whose own success is not
			// checked.
			bool result = true;

			// One usage id per default button, in default-list order. This list drives
			// ReadLayoutInfo and GetKeyFunctionParamList later, so it has to be filled first.
			KeyButtonCount = (uint)(ProfileDefalut.ButtonsParam.Count);
			KeyButtonIdList = new byte[KeyButtonCount];
			for (int i = 0; i < KeyButtonCount; i++)
			{
				KeyButtonIdList[i] = KeyDataToUsageId(ProfileDefalut.ButtonsParam[i].FunctionId, ProfileDefalut.ButtonsParam[i].Data);
			}
			//Initialize led parameters by  the Region Ids.
			if (this is ILed)
			{
				// Rebuilds the region list from scratch, with region.ID set to its position.
				int regionConut = RegionIds.Length;
				RegionList.Clear();
				for (int i = 0; i < regionConut; i++)
				{
					TgLedRegion regin = new TgLedRegion();
					regin.LedId = RegionIds[i];
					regin.LedType = LedRegionType[i];
					regin.ID = i;
					regin.NameId = RegionNameLangId[i];
					regin.EffectList = new List<byte>(LedEffects[i]);
					RegionList.Add(regin);
				}
			}

			// The live lock and OS mode are read from the device and pushed through the notifying
			// properties.
			if (IsSuportWinLock)
			{
				bool winLockStatus = false;
				bool macModelStatus = false;
				GetWinLockStatus(ref winLockStatus);
				GetWinMacStatus(ref macModelStatus);
				IsWinLock = winLockStatus;
				IsMacMode = macModelStatus;
			}

			if (this is ITravel)
			{
				// For travel keyboards this reads sensitivity, then travel mode.
				GetTravelInformation();
			}

			if (this is IBattery)
			{
				IBattery hIBattery = (IBattery)this;
				byte iBatteryType = 0;
				byte iConstBattery = 0;
				byte iBatteryValue = 0;
				byte iIsOnLine = 0;
				// Battery values are read into locals.
				BatteryInterface.GetBattery<IBattery>(hIBattery, ref iBatteryType, ref iConstBattery, ref iBatteryValue, ref iIsOnLine);
			}

			return result;
		}

		//Copy hardware param to this object.
		public override bool CopyHardWare(DeviceBase device)
		{
			// Returns true only when this is an LED device and the source has at least one region.
			// Otherwise the key list and mode flags can still be copied while the method returns
			// false.
			bool result = false;
			// A device that is not an HyOHIDKeyboard is ignored and the method returns false.
			var dev = device as HyOHIDKeyboard;
			if (dev != null)
			{
				KeyButtonCount = dev.KeyButtonCount;
				if (KeyButtonCount != 0)
				{
					KeyButtonIdList = new byte[KeyButtonCount];
					// The source list must hold at least KeyButtonCount bytes.
					Buffer.BlockCopy(dev.KeyButtonIdList, 0, KeyButtonIdList, 0, (int)KeyButtonCount);
					if (IsLedDevice)
					{
						result = (dev.RegionList.Count > 0);
						if (result)
						{
							// A new list holding the same region objects as the source, so changes
							// made through either list's items are visible in both.
							RegionList = new List<TgLedRegion>(dev.RegionList);
						}
					}

					if (IsSuportWinLock)
					{
						IsWinLock = dev.IsWinLock;
						IsMacMode = dev.IsMacMode;
					}

					if (this is ITravel)
					{
						GetTravelInformation();
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Read information of key information, function parameters and parameters by profile.
		/// </summary>
		/// <param name="selId"></param>
		/// <param name="profile"></param>
		/// <returns></returns>
		public override bool GetMemorryProfile(int selId, out ProfileBase profile)
		{
			// result is false when selId is beyond the memory profile count, but the profile is
			// still created and read.
			bool result = (selId < (int)MAX_MEMORY_PROFILE);
			byte idInDevice = 0;
			if (IsSupportMultiProfiles)
				idInDevice = (byte)selId;
			else
			{
				// Without multi-profile support, device ids are one-based: selId 0 becomes 1 and
				// the name becomes "Profile 1". An out-of-range selId maps to 1.
				idInDevice = (byte)(result ? (selId + 1) : 1);
			}
			string name = string.Format("Profile {0}", idInDevice);
			profile = CreateProfile(selId, idInDevice, name, result);

			if (IsSupportMultiProfiles)
			{
				ReadLayoutInfo(out HyKeyParams);
			}
			else
			{
				ReadLayoutInfo(out HyKeyParams);
				// With a non-zero global travel, the travel profile is pushed to the device and
				// the layout is read again, so the key list reflects those travel settings.
				if (HyTravelProfileParam.GlobalTravel != 0)
				{
					SaveTravelProfileToDevice();
					ReadLayoutInfo(out HyKeyParams);
				}
			}
			// No layout data means no profile. In this case the caller's profile has been created
			// but not filled.
			if (HyKeyParams == null || HyKeyParams.Count == 0)
			{
				return false;
			}
			// Fills both button lists from the layout, then LED parameters for the same device id
			// when supported.
			result = GetKeyFunctionParamList(idInDevice, HyKeyParams, KeyButtonIdList, ref profile.ButtonsParam, ref profile.FnButtonsParam);

			//Led Parameter
			if (result && IsSupportLed)
			{
				LedInterface.GetLedParam<HyOHIDKeyboard>(this, idInDevice, ref profile.LedParams);
			}

			return result;
		}

		/// <summary>
		/// Send Profile parameters to dev
		/// </summary>
		/// <param name="profile"></param>
		/// <returns></returns>
		public override bool SetAllConfigByProfile(ProfileBase profile)
		{
			// Pushes a stored profile to the device, writing only the key assignments that differ
			// from what the layout read returned. It returns false for a null profile.
			bool result = false;

			if (profile != null)
			{
				result = true;

				{
					var btns = profile.ButtonsParam;
					var fnbtns = profile.FnButtonsParam;

					// Assumes HyKeyParams, profile.ButtonsParam and profile.FnButtonsParam each
					// have at least KeyButtonCount entries, in the same order.
					for (int index = 0; index < KeyButtonCount; ++index)
					{
						byte functionId = 0;
						byte[] data = new byte[5];
						HyKeyParam param = HyKeyParams[index];

						// In Mac mode the Left GUI and Left Ctrl positions read each other's
						// layout entries, mirroring the swap that GetFunctionParam shows.
						if (IsMacMode)
						{
							if (HyKeyParams[index].KeyId == (int)HyOHIDKeyCode.PARAM_LAYOUT_KEY_ID_LEFT_GUI)
							{
								int LeftCtrlIndex = GetKeyIndex((int)HyOHIDKeyCode.PARAM_LAYOUT_KEY_ID_LEFT_CTRL);
								param = HyKeyParams[LeftCtrlIndex];
							}
							else if (HyKeyParams[index].KeyId == (int)HyOHIDKeyCode.PARAM_LAYOUT_KEY_ID_LEFT_CTRL)
							{
								int LeftMetaIndex = GetKeyIndex((int)HyOHIDKeyCode.PARAM_LAYOUT_KEY_ID_LEFT_GUI);
								param = HyKeyParams[LeftMetaIndex];
							}
						}

						// Layer 0 as the device currently has it, for comparison with the profile.
						KeyCodeToKeyData(param, 0, ref functionId, ref data);
						// The if/else below is the body of this condition, so a key is written
						// only when its function id or any data byte differs.
						if (functionId != btns[index].FunctionId || !btns[index].Data.SequenceEqual(data))
							if (btns[index].FunctionId == (int)HyOHIDKeyWorkMode.HY_OHID_MACRO)
							{
								// Only HY_OHID_MACRO takes the macro path here. The layout entry
								// is marked as a macro so later writes treat it as one.
								result = SetKeyFunctionToMacro(param.KeyId, btns[index].Data[0]);
								param.FunctionId = HyKeyTravelFunctionIndex.MACRO;
							}
							else
							{
								// Converts the profile's function into a key code.
								// VirtualUsageId2KeyCode can remap the target key, and when it
								// returns 0 the raw layout key id is used.
								var modifier = KeyDataToKeyCode(btns[index].FunctionId, btns[index].Data);
								var code = VirtualUsageId2KeyCode(param.KeyId);
								if (code != 0)
								{
									result = HidDevice.SetKeyAssign(sel_profile, (Int16)code, 0, modifier);
								}
								else
								{
									result = HidDevice.SetKeyAssign(sel_profile, param.KeyId, 0, modifier);
								}
							}

						// The same comparison and write for layer 1, the Fn layer.
						KeyCodeToKeyData(param, 1, ref functionId, ref data);
						if (functionId != fnbtns[index].FunctionId || !fnbtns[index].Data.SequenceEqual(data))
							if (fnbtns[index].FunctionId == (int)HyOHIDKeyWorkMode.HY_OHID_MACRO)
							{
								result = SetKeyFunctionToMacro(param.KeyId, fnbtns[index].Data[0]);
								param.FunctionId = HyKeyTravelFunctionIndex.MACRO;
							}
							else
							{
								var modifier = KeyDataToKeyCode(fnbtns[index].FunctionId, fnbtns[index].Data);
								var code = VirtualUsageId2KeyCode(param.KeyId);

								if (code != 0)
								{
									result = HidDevice.SetKeyAssign(sel_profile, (Int16)code, 1, modifier);
								}
								else
								{
									result = HidDevice.SetKeyAssign(sel_profile, param.KeyId, 1, modifier);
								}
							}
					}
				}
				
				if (result && IsSupportLed)
				{
					// LED parameters are sent only when every key write left result true.
					foreach (ProfileLedParam param in profile.LedParams)
					{
						ProfileLedParam profileLedParam = Clone<ProfileLedParam>(param);
						byte effectId = profileLedParam.ActiveEffect;

						// Region ids 0 and 1 take the full effect call with a zeroed four-byte
						// back color. Higher regions only get an effect id converted to the
						// side-LED numbering, through the V2 table for strip LEDs.
						if (profileLedParam.RegionId <= 1)
						{
							profileLedParam.HyLed.BackColor = new byte[4];
							result = HidDevice.SetLedEffect(sel_profile,
															profileLedParam.RegionId,
															effectId,
															profileLedParam.Brightness,
															profileLedParam.Speed,
															profileLedParam.HyLed.SleepTime,
															param.HyLed.LedOn,
															param.HyLed.SleepOn,
															param.Flag,
															profileLedParam.HyLed.BackColor,
															profileLedParam.HyLed.Colors
															);
						}
						else
						{
							byte ledEffectId = 0;

							if (IsStripLed)
							{
								ledEffectId = HyOHIDDeviceBase.HyOHIDLedEffectConvertToHyOHIDSideLedEffectV2(effectId);
							}
							else
							{
								ledEffectId = HyOHIDDeviceBase.HyOHIDLedEffectConvertToHyOHIDSideLedEffect(effectId);
							}
							result = HidDevice.SetSideLedEffect(sel_profile,
																profileLedParam.RegionId,
																ledEffectId
																);

						}
						// The first LED failure stops the loop and skips SaveProfiles.
						if (!result)
						{
							break;
						}

					}
				}
				if (result)
				{
					// Changes are committed only when every step succeeded.
					result = SaveProfiles();
				}
			}

			return result;
		}
		/// <summary>
		/// Rebuilds both layer lists from a layout read. idList[index] gives the key for
		/// keyParams[index], so idList must be at least as long as keyParams. It always returns
		/// true.
		/// </summary>
		public bool GetKeyFunctionParamList(byte profileId, List<HyKeyParam> keyParams, byte[] idList, ref List<ProfileKeyButtonParam> _listKeyParam, ref List<ProfileKeyButtonParam> _lisFnKeyParam)
		{
			_listKeyParam.Clear();
			_lisFnKeyParam.Clear();
			bool result = true;

			int length = keyParams.Count;

			for (int index = 0; index < length; ++index)
			{
				// -1 becomes the key id when the usage id is not in KeyUnitArray.
				var keyId = KeyUsageIdToKeyId(idList[index]);
				byte functionId = 0;
				byte[] data = new byte[5];

				// KeyCodeToKeyData assigns a new data array on each call, so the layer-0 and
				// layer-1 entries never share one buffer.
				KeyCodeToKeyData(keyParams[index], 0, ref functionId, ref data);

				ProfileKeyButtonParam keyParam = new ProfileKeyButtonParam(keyId, functionId, data);
				_listKeyParam.Add(keyParam);

				KeyCodeToKeyData(keyParams[index], 1, ref functionId, ref data);

				ProfileKeyButtonParam fnKeyParam = new ProfileKeyButtonParam(keyId, functionId, data);
				_lisFnKeyParam.Add(fnKeyParam);
			}

			return result;
		}
        /// <summary>
        /// Convert KeyId To UsageId
        /// </summary>
        /// <param name="keyId"></param>
        /// <returns></returns>
        protected override byte KeyIdToKeyUsageId(int keyId)
        {
            // The key id is used directly as an array position, so it must be a valid index and
            // the table must be laid out with Id equal to position.
            return KeyUnitArray[keyId].Value;
        }

        /// <summary>
        /// Convert Writelayout Usage Id To Key Id.
        /// </summary>
        /// <param name="usageId"></param>
        /// <returns></returns>
        public int KeyUsageIdToKeyId(Int16 usageId)
		{
			// Returns -1 when no unit carries this usage value. The first match wins.
			int keyId = -1;
			foreach (var unit in KeyUnitArray)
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
		/// Convert Key Data to key code.
		/// </summary>
		/// <param name="functionId"></param>
		/// <param name="data"></param>
		/// <returns></returns>
		protected override short KeyDataToKeyCode(byte functionId, byte[] data)
		{
			// Returns 0 for any function or data combination without a branch below, including
			// unmatched data[0] values inside a matched function.
			Int16 value = 0;

			if (functionId == (int)HyOHIDKeyWorkMode.HY_OHID_MOUSE)
			{
				if (data[0] == (int)HyOHIDKeyWorkModeCode.HY_OHID_MODE_MOUSE_LEFT)
				{
					value = (Int16)HyOHIDDeviceBase.HID_MOUSE_BT_LEFT;
				}
				else if (data[0] == (int)HyOHIDKeyWorkModeCode.HY_OHID_MODE_MOUSE_RIGHT)
				{
					value = (Int16)HyOHIDDeviceBase.HID_MOUSE_BT_RIGHT;
				}
				else if (data[0] == (int)HyOHIDKeyWorkModeCode.HY_OHID_MODE_MOUSE_MIDDLE)
				{
					value = (Int16)HyOHIDDeviceBase.HID_MOUSE_BT_MIDDLE;
				}
				else if (data[0] == (int)HyOHIDKeyWorkModeCode.HY_OHID_MODE_MOUSE_FORWARD)
				{
					value = (Int16)HyOHIDDeviceBase.HID_MOUSE_BT_FORWARD;
				}
				else if (data[0] == (int)HyOHIDKeyWorkModeCode.HY_OHID_MODE_MOUSE_BACK)
				{
					value = (Int16)HyOHIDDeviceBase.HID_MOUSE_BT_BACK;
				}
			}
			else if (functionId == (int)HyOHIDKeyWorkMode.HY_OHID_KEY)
			{
				if (data[0] == (int)HyOHIDKeyWorkModeCode.HY_OHID_MODE_KEY_STAND)
				{
					// A standard key's code is its usage byte in data[1]. Modifier keys map to the
					// fixed left/right modifier codes instead.
					value = (Int16)(data[1] & 0xFF);
				}
				else if (data[0] == (int)HyOHIDKeyWorkModeCode.HY_OHID_MODE_KEY_CTRL)
				{
					value = (Int16)HyOHIDKeyCode.HY_KEY_CODE_LEFT_CTRL;
				}
				else if (data[0] == (int)HyOHIDKeyWorkModeCode.HY_OHID_MODE_KEY_SHIFT)
				{
					value = (Int16)HyOHIDKeyCode.HY_KEY_CODE_LEFT_SHIFT;
				}
				else if (data[0] == (int)HyOHIDKeyWorkModeCode.HY_OHID_MODE_KEY_ALT)
				{
					value = (Int16)HyOHIDKeyCode.HY_KEY_CODE_LEFT_ALT;
				}
				else if (data[0] == (int)HyOHIDKeyWorkModeCode.HY_OHID_MODE_KEY_GUI)
				{
					value = (Int16)HyOHIDKeyCode.HY_KEY_CODE_LEFT_GUI;
				}
				else if (data[0] == (int)HyOHIDKeyWorkModeCode.HY_OHID_MODE_KEY_RIGHT_CTRL)
				{
					value = (Int16)HyOHIDKeyCode.HY_KEY_CODE_RIGHT_CTRL;
				}
				else if (data[0] == (int)HyOHIDKeyWorkModeCode.HY_OHID_MODE_KEY_RIGHT_SHIFT)
				{
					value = (Int16)HyOHIDKeyCode.HY_KEY_CODE_RIGHT_SHIFT;
				}
				else if (data[0] == (int)HyOHIDKeyWorkModeCode.HY_OHID_MODE_KEY_RIGHT_ALT)
				{
					value = (Int16)HyOHIDKeyCode.HY_KEY_CODE_RIGHT_ALT;
				}
				else if (data[0] == (int)HyOHIDKeyWorkModeCode.HY_OHID_MODE_KEY_RIGHT_GUI)
				{
					value = (Int16)HyOHIDKeyCode.HY_KEY_CODE_RIGHT_GUI;
				}
			}
			else if (functionId == (int)HyOHIDKeyWorkMode.HY_OHID_CONSUMER)
			{
				// data[0] is the high byte and data[1] the low byte, ORed with 0x1100; for example,
				// data[0]=0x00 and data[1]=0x22 give 0x1122.
				value = (Int16)(data[1] | (data[0] << 8) | 0x1100);
			}
			else if (functionId == (int)HyOHIDKeyWorkMode.HY_OHID_DRAGON_JOYSTICK)
			{
				// The high byte gets 0xC0 ORed in. For example, data[0] = 0x02 and data[1] = 0x10
				// give 0xC210. When no earlier branch claims that code, KeyCodeToKeyData sees the
				// 0xC000 bits and recovers data[0] = 0x02 and data[1] = 0x10.
				value = (Int16)((data[1] | ((data[0] | 0xc0) << 8)));
			}
			else if (functionId == (int)HyOHIDKeyWorkMode.HY_OHID_RGB)
			{
				value = (Int16)HyOHIDDeviceBase.HID_FK_RGB;
			}
			else if (functionId == (int)HyOHIDKeyWorkMode.HY_OHID_SCROLL_WHEEL_VERTICAL)
			{
				// Scroll direction: only the REDUCE value gives ZVL (or ZHL). Any other data[0]
				// gives ZVR (or ZHR).
				if (data[0] == (int)HyOHIDScrollWheelValue.HY_OHID_SCROLL_WHEEL_REDUCE)
				{
					value = (Int16)HyOHIDDeviceBase.HID_MOUSE_BT_ZVL;
				}
				else
				{
					value = (Int16)HyOHIDDeviceBase.HID_MOUSE_BT_ZVR;
				}
			}
			else if (functionId == (int)HyOHIDKeyWorkMode.HY_OHID_SCROLL_WHEEL_HORIZONTAL)
			{
				if (data[0] == (int)HyOHIDScrollWheelValue.HY_OHID_SCROLL_WHEEL_REDUCE)
				{
					value = (Int16)HyOHIDDeviceBase.HID_MOUSE_BT_ZHL;
				}
				else
				{
					value = (Int16)HyOHIDDeviceBase.HID_MOUSE_BT_ZHR;
				}
			}
			else if (functionId == (int)HyOHIDKeyWorkMode.HY_OHID_OBSC_RF_PAIR)
			{
				// Only the USB parameter selects USB mode. Every other data[0] selects RF pairing.
				if (data[0] == (int)HyOHIDParameter.HY_OHID_PARAM_PAIR_USB)
				{
					value = (Int16)HyOHIDDeviceBase.HID_FK_MODE_USB;
				}
				else
				{
					value = (Int16)HyOHIDDeviceBase.HID_FK_MODE_PAIR_RF;
				}
			}
			else if (functionId == (int)HyOHIDKeyWorkMode.HY_OHID_OBSC_BLE_PAIR)
			{
				// An unmatched BLE index leaves 0.
				if (data[0] == (int)HyOHIDBleappCode.HY_OHID_BLE_INDEX_1)
				{
					value = (Int16)HyOHIDDeviceBase.HID_FK_MODE_PAIR_BLE1;
				}
				else if (data[0] == (int)HyOHIDBleappCode.HY_OHID_BLE_INDEX_2)
				{
					value = (Int16)HyOHIDDeviceBase.HID_FK_MODE_PAIR_BLE2;
				}
				else if (data[0] == (int)HyOHIDBleappCode.HY_OHID_BLE_INDEX_3)
				{
					value = (Int16)HyOHIDDeviceBase.HID_FK_MODE_PAIR_BLE3;
				}
			}
			else if (functionId == (int)HyOHIDKeyWorkMode.HY_OHID_RGB_SPEED)
			{
				// data[1] = 1 means speed up (SPEEDH). Anything else means down, matching how
				// KeyCodeToKeyData sets data[1].
				if (data[1] == 1)
				{
					value = (Int16)HyOHIDDeviceBase.HID_FK_RGB_SPEEDH;
				}
				else
				{
					value = (Int16)HyOHIDDeviceBase.HID_FK_RGB_SPEEDL;
				}
			}
			else if (functionId == (int)HyOHIDKeyWorkMode.HY_OHID_RGB_BRIGHTNESS)
			{
				// data[0] selects the target: 1 chooses a toggle (data[1] = 1) or up/down through
				// data[2], 2 chooses all-LED up/down through data[2], and any other value is side
				// lighting, where data[2] = 0 means up. KeyCodeToKeyData writes the same bytes
				// back.
				if (data[0] == 1)
				{
					if (data[1] == 1)
					{
						value = (Int16)HyOHIDDeviceBase.HID_FK_RGB_LIGHT;
					}
					else if (data[2] == 1)
					{
						value = (Int16)HyOHIDDeviceBase.HID_FK_RGB_LIGHTH;
					}
					else
					{
						value = (Int16)HyOHIDDeviceBase.HID_FK_RGB_LIGHTL;
					}
				}
				else if (data[0] == 2)
				{
					if (data[2] == 1)
					{
						value = (Int16)HyOHIDDeviceBase.HID_FK_RGB_ALL_LED_BRIGHTNESSH;
					}
					else
					{
						value = (Int16)HyOHIDDeviceBase.HID_FK_RGB_ALL_LED_BRIGHTNESSL;
					}
				}
				else
				{
					if (data[2] == 0)
					{
						value = (Int16)HyOHIDDeviceBase.HID_FK_RGB_SIDE_LIGHTH;
					}
					else
					{
						value = (Int16)HyOHIDDeviceBase.HID_FK_RGB_SIDE_LIGHTL;
					}
				}
			}
			else if (functionId == (int)HyOHIDKeyWorkMode.HY_OHID_RGB_COLOR)
			{
				if (data[0] == 1)
				{
					// data[1] = 255 selects the all-write code. Any other data[1] with data[0] = 1
					// is the plain color code.
					if (data[1] == 255)
					{
						value = (Int16)HyOHIDDeviceBase.HID_FK_RGB_ALL_WRITE;
					}
					else
					{
						value = (Int16)HyOHIDDeviceBase.HID_FK_RGB_COLOR;
					}
				}
				else if (data[0] == 0)
				{
					value = (Int16)HyOHIDDeviceBase.HID_FK_RGB_SIDE_COLOR;
				}
			}
			else if (functionId == (int)HyOHIDKeyWorkMode.HY_OHID_RPOLLING_RATE)
			{
				value = (Int16)HyOHIDDeviceBase.HID_FK_RATE_CHANGE;
			}
			else if (functionId == (int)HyOHIDKeyWorkMode.HY_OHID_BATTERY)
			{
				value = (Int16)HyOHIDDeviceBase.HID_FK_BATT_QUERY;
			}
			else if (functionId == (int)HyOHIDKeyWorkMode.HY_OHID_RGB_STRIP_MODE)
			{
				value = (Int16)HyOHIDDeviceBase.HID_FK_RGB_STRIP_MODE;
			}
			else if (functionId == (int)HyOHIDKeyWorkMode.HY_OHID_PARAM)
			{
				if (data[0] == (int)HyOHIDKeyWorkModeCode.HY_OHID_MODE_PARAM_1)
				{
					value = (Int16)HyOHIDDeviceBase.HID_FK_PARAM_1;
				}
				else if (data[0] == (int)HyOHIDKeyWorkModeCode.HY_OHID_MODE_PARAM_2)
				{
					value = (Int16)HyOHIDDeviceBase.HID_FK_PARAM_2;
				}
				else if (data[0] == (int)HyOHIDKeyWorkModeCode.HY_OHID_MODE_PARAM_3)
				{
					value = (Int16)HyOHIDDeviceBase.HID_FK_PARAM_3;
				}
				else if (data[0] == (int)HyOHIDKeyWorkModeCode.HY_OHID_MODE_PARAM_4)
				{
					value = (Int16)HyOHIDDeviceBase.HID_FK_PARAM_4;
				}
			}
			else if (functionId == (int)HyOHIDKeyWorkMode.HY_OHID_RF_TEST)
			{
				value = (Int16)HyOHIDDeviceBase.HID_FK_RF_TEST;
			}
			else if (functionId == (int)HyOHIDKeyWorkMode.HY_OHID_FN_LOCK)
			{
				value = (Int16)HyOHIDDeviceBase.HID_FK_FN_LOCK;
			}
			else if (functionId == (int)HyOHIDKeyWorkMode.HY_OHID_WIN_C_ALT)
			{
				// data[1] = 1 selects Windows and 2 selects Mac. Other values, such as 3, leave 0.
				if (data[1] == 1)
				{
					value = (Int16)HyOHIDDeviceBase.HID_FK_SWITCH_WIN;
				}
				else if (data[1] == 2)
				{
					value = (Int16)HyOHIDDeviceBase.HID_FK_SWITCH_MAC;
				}
			}
			else if (functionId == (int)HyOHIDKeyWorkMode.HY_OHID_QUICK_CHARGE)
			{
				value = (Int16)HyOHIDDeviceBase.HID_FK_QUICK_SCAN;
			}
			else if (functionId == (int)HyOHIDKeyWorkMode.HY_OHID_GAMING_MODE_SWITCH)
			{
				value = (Int16)HyOHIDDeviceBase.HID_FK_GAME_MODE;
			}
			else if (functionId == (int)HyOHIDKeyWorkMode.HY_OHID_SPECIAL)
			{
				if (data[0] == (int)HyOHIDKeyWorkModeCode.HY_OHID_MODE_SPEC_FN)
				{
					value = (Int16)HyOHIDDeviceBase.HID_FK_FN1;
				}
			}
			else if (functionId == (int)HyOHIDKeyWorkMode.HY_OHID_OFF)
			{
				// OFF maps to the invalid code.
				value = (Int16)HyOHIDDeviceBase.HID_INVALID;
			}
			return value;
		}

		/// <summary>
		/// Conversion key code to key data.
		/// </summary>
		/// <param name="param"></param>
		/// <param name="layer"></param>
		/// <param name="functionId"></param>
		/// <param name="data"></param>
		protected void KeyCodeToKeyData(HyKeyParam param, byte layer, ref byte functionId, ref byte[] data)
		{
			// Starts from OFF with five zero bytes, so any key code no branch recognizes comes
			// back as OFF with empty data.
			functionId = (byte)HyOHIDKeyWorkMode.HY_OHID_OFF;
			data = new byte[5];

			// A macro key ignores the layer. Data[0] is the macro's index, worked out from the
			// stored macro address.
			if (param.WorkMode == (int)OHIDWorkModeParam.MACRO)
			{
				functionId = (byte)HyOHIDKeyWorkMode.HY_OHID_MACRO;
				data[0] = MacroAdreesToIndex(param.MacroAddress);
			}
			else
			{
				Int16 keycode = 0;
				if (layer == 0)
				{
					// On layer 0 a stored code of 1 is reported as the Fn1 function code.
					keycode = param.Key_Id_F0 == 1 ? (Int16)HyOHIDDeviceBase.HID_FK_FN1 : param.Key_Id_F0;
				}
				if (layer == 1)
				{
					// On layer 1 a stored code of 1 means the Fn-layer entry repeats the base
					// code, so Key_Id_F0 is used.
					keycode = param.Key_Id_F1 == 1 ? param.Key_Id_F0 : param.Key_Id_F1;
				}

				// The top four bits select mouse codes. Mouse codes other than the five buttons
				// and four scroll directions stay OFF.
				if ((keycode & 0xF000) == HyOHIDDeviceBase.HID_UT_ID_MOUSE)
				{
					if (keycode == (Int16)HyOHIDDeviceBase.HID_MOUSE_BT_LEFT)
					{
						functionId = (byte)HyOHIDKeyWorkMode.HY_OHID_MOUSE;
						data[0] = (byte)HyOHIDKeyWorkModeCode.HY_OHID_MODE_MOUSE_LEFT;
					}
					else if (keycode == (Int16)HyOHIDDeviceBase.HID_MOUSE_BT_RIGHT)
					{
						functionId = (byte)HyOHIDKeyWorkMode.HY_OHID_MOUSE;
						data[0] = (byte)HyOHIDKeyWorkModeCode.HY_OHID_MODE_MOUSE_RIGHT;
					}
					else if (keycode == (Int16)HyOHIDDeviceBase.HID_MOUSE_BT_MIDDLE)
					{
						functionId = (byte)HyOHIDKeyWorkMode.HY_OHID_MOUSE;
						data[0] = (byte)HyOHIDKeyWorkModeCode.HY_OHID_MODE_MOUSE_MIDDLE;
					}
					else if (keycode == (Int16)HyOHIDDeviceBase.HID_MOUSE_BT_FORWARD)
					{
						functionId = (byte)HyOHIDKeyWorkMode.HY_OHID_MOUSE;
						data[0] = (byte)HyOHIDKeyWorkModeCode.HY_OHID_MODE_MOUSE_FORWARD;
					}
					else if (keycode == (Int16)HyOHIDDeviceBase.HID_MOUSE_BT_BACK)
					{
						functionId = (byte)HyOHIDKeyWorkMode.HY_OHID_MOUSE;
						data[0] = (byte)HyOHIDKeyWorkModeCode.HY_OHID_MODE_MOUSE_BACK;
					}
					else if (keycode == (Int16)HyOHIDDeviceBase.HID_MOUSE_BT_ZVR)
					{
						functionId = (byte)HyOHIDKeyWorkMode.HY_OHID_SCROLL_WHEEL_VERTICAL;
						data[0] = (byte)HyOHIDScrollWheelValue.HY_OHID_SCROLL_WHEEL_ADD;
					}
					else if (keycode == (Int16)HyOHIDDeviceBase.HID_MOUSE_BT_ZVL)
					{
						functionId = (byte)HyOHIDKeyWorkMode.HY_OHID_SCROLL_WHEEL_VERTICAL;
						// 255 is written in place of the REDUCE value. KeyDataToKeyCode's REDUCE
						// check decides how this byte converts back.
						data[0] = 255;
					}
					else if (keycode == (Int16)HyOHIDDeviceBase.HID_MOUSE_BT_ZHR)
					{
						functionId = (byte)HyOHIDKeyWorkMode.HY_OHID_SCROLL_WHEEL_HORIZONTAL;
						data[0] = (byte)HyOHIDScrollWheelValue.HY_OHID_SCROLL_WHEEL_ADD;
					}
					else if (keycode == (Int16)HyOHIDDeviceBase.HID_MOUSE_BT_ZHL)
					{
						functionId = (byte)HyOHIDKeyWorkMode.HY_OHID_SCROLL_WHEEL_HORIZONTAL;
						data[0] = 255;
					}
				}
				else
				{
					// Function-key codes are matched one by one before the joystick and plain-key
					// fallbacks, so any code equal to an HID_FK constant never reaches them.
					if (keycode == (Int16)HyOHIDDeviceBase.HID_FK_SYS_FACTORY)
					{
						functionId = (byte)HyOHIDKeyWorkMode.HY_OHID_SYSTEM;
						data[1] = 3;
					}
					else if (keycode == (Int16)HyOHIDDeviceBase.HID_FK_SYS_WIN || keycode == (Int16)HyOHIDDeviceBase.HID_FK_LOCK_WIN)
					{
						functionId = (byte)HyOHIDKeyWorkMode.HY_OHID_OS_INFO;
					}
					else if (keycode == (Int16)HyOHIDDeviceBase.HID_FK_WIN_C_ALT)
					{
						functionId = (byte)HyOHIDKeyWorkMode.HY_OHID_WIN_C_ALT;
						data[1] = 3;
					}
					else if (keycode == (Int16)HyOHIDDeviceBase.HID_FK_SWITCH_WIN)
					{
						functionId = (byte)HyOHIDKeyWorkMode.HY_OHID_WIN_C_ALT;
						data[1] = 1;
					}
					else if (keycode == (Int16)HyOHIDDeviceBase.HID_FK_SWITCH_MAC)
					{
						functionId = (byte)HyOHIDKeyWorkMode.HY_OHID_WIN_C_ALT;
						data[1] = 2;
					}
					else if (keycode == (Int16)HyOHIDDeviceBase.HID_FK_RGB)
					{
						functionId = (byte)HyOHIDKeyWorkMode.HY_OHID_RGB;
					}
					else if (keycode == (Int16)HyOHIDDeviceBase.HID_FK_RGB_LIGHTH)
					{
						functionId = (byte)HyOHIDKeyWorkMode.HY_OHID_RGB_BRIGHTNESS_UP;
					}
					else if (keycode == (Int16)HyOHIDDeviceBase.HID_FK_RGB_LIGHTL)
					{
						functionId = (byte)HyOHIDKeyWorkMode.HY_OHID_RGB_BRIGHTNESS_DOWN;
					}
					else if (keycode == (Int16)HyOHIDDeviceBase.HID_FK_RGB_SPEEDH)
					{
						functionId = (byte)HyOHIDKeyWorkMode.HY_OHID_RGB_SPEED;
						data[1] = 1;
					}
					else if (keycode == (Int16)HyOHIDDeviceBase.HID_FK_RGB_SPEEDL)
					{
						functionId = (byte)HyOHIDKeyWorkMode.HY_OHID_RGB_SPEED;
					}
					else if (keycode == (Int16)HyOHIDDeviceBase.HID_FK_RGB_COLOR)
					{
						functionId = (byte)HyOHIDKeyWorkMode.HY_OHID_RGB_MODE;
					}
					else if (keycode == (Int16)HyOHIDDeviceBase.HID_FK_RGB_SIDE)
					{
						functionId = (byte)HyOHIDKeyWorkMode.HY_OHID_RGB_SIDE;
						data[0] = 4;
						data[1] = 1;
					}
					else if (keycode == (Int16)HyOHIDDeviceBase.HID_FK_RGB_SIDE_LIGHTH)
					{
						functionId = (byte)HyOHIDKeyWorkMode.HY_OHID_RGB_BRIGHTNESS;
						data[0] = 4;
						data[2] = 0;
					}
					else if (keycode == (Int16)HyOHIDDeviceBase.HID_FK_RGB_SIDE_LIGHTL)
					{
						functionId = (byte)HyOHIDKeyWorkMode.HY_OHID_RGB_BRIGHTNESS;
						data[0] = 4;
						data[2] = 1;
					}
					else if (keycode == (Int16)HyOHIDDeviceBase.HID_FK_RGB_SIDE_COLOR)
					{
						functionId = (byte)HyOHIDKeyWorkMode.HY_OHID_RGB_COLOR;
						data[0] = 1;
						data[1] = 1;
					}
					else if (keycode == (Int16)HyOHIDDeviceBase.HID_FK_RGB_ALL_WRITE)
					{
						functionId = (byte)HyOHIDKeyWorkMode.HY_OHID_RGB_COLOR;
						data[0] = 1;
						data[1] = 255;
					}
					else if (keycode == (Int16)HyOHIDDeviceBase.HID_FK_RGB_ALL_LED_BRIGHTNESSH)
					{
						functionId = (byte)HyOHIDKeyWorkMode.HY_OHID_RGB_BRIGHTNESS;
						data[0] = 2;
						data[2] = 1;
					}
					else if (keycode == (Int16)HyOHIDDeviceBase.HID_FK_RGB_ALL_LED_BRIGHTNESSL)
					{
						functionId = (byte)HyOHIDKeyWorkMode.HY_OHID_RGB_BRIGHTNESS;
						data[0] = 2;
						data[2] = 0;
					}
					else if (keycode == (Int16)HyOHIDDeviceBase.HID_FK_FN0 || keycode == (Int16)HyOHIDDeviceBase.HID_FK_FN1)
					{
						// Both Fn codes become the special Fn function, and GetFunctionParam uses
						// that function to disable the Fn-layer entry at the same position.
						functionId = (byte)HyOHIDKeyWorkMode.HY_OHID_SPECIAL;
						data[0] = (byte)HyOHIDKeyWorkModeCode.HY_OHID_MODE_SPEC_FN;
					}
					else if (keycode == (Int16)HyOHIDDeviceBase.HID_FK_MODE_USB)
					{
						functionId = (byte)HyOHIDKeyWorkMode.HY_OHID_OBSC_RF_PAIR;
						data[0] = (byte)HyOHIDParameter.HY_OHID_PARAM_PAIR_USB;
					}
					else if (keycode == (Int16)HyOHIDDeviceBase.HID_FK_MODE_PAIR_RF)
					{
						functionId = (byte)HyOHIDKeyWorkMode.HY_OHID_OBSC_RF_PAIR;
					}
					else if (keycode == (Int16)HyOHIDDeviceBase.HID_FK_MODE_PAIR_BLE1)
					{
						functionId = (byte)HyOHIDKeyWorkMode.HY_OHID_OBSC_BLE_PAIR;
					}
					else if (keycode == (Int16)HyOHIDDeviceBase.HID_FK_MODE_PAIR_BLE2)
					{
						functionId = (byte)HyOHIDKeyWorkMode.HY_OHID_OBSC_BLE_PAIR;
						data[0] = (byte)HyOHIDBleappCode.HY_OHID_BLE_INDEX_2;
					}
					else if (keycode == (Int16)HyOHIDDeviceBase.HID_FK_MODE_PAIR_BLE3)
					{
						functionId = (byte)HyOHIDKeyWorkMode.HY_OHID_OBSC_BLE_PAIR;
						data[0] = (byte)HyOHIDBleappCode.HY_OHID_BLE_INDEX_3;
					}
					else if ((Int16)(keycode & 0xFFFF) == (Int16)HyOHIDDeviceBase.HID_FK_RATE_CHANGE)
					{
						// The 0xFFFF mask on an Int16 has no effect on the comparison, so these
						// branches match exactly like the others.
						functionId = (byte)HyOHIDKeyWorkMode.HY_OHID_RPOLLING_RATE;
					}
					else if ((Int16)(keycode & 0xFFFF) == (Int16)HyOHIDDeviceBase.HID_FK_BATT_QUERY)
					{
						functionId = (byte)HyOHIDKeyWorkMode.HY_OHID_BATTERY;
					}
					else if ((Int16)(keycode & 0xFFFF) == (Int16)HyOHIDDeviceBase.HID_FK_RGB_LIGHT)
					{
						functionId = (byte)HyOHIDKeyWorkMode.HY_OHID_RGB_BRIGHTNESS;
						data[0] = 1;
						data[1] = 1;
					}
					else if (keycode == (Int16)HyOHIDDeviceBase.HID_FK_RGB_STRIP_MODE)
					{
						functionId = (byte)HyOHIDKeyWorkMode.HY_OHID_RGB_STRIP_MODE;
					}
					else if (keycode == (Int16)HyOHIDDeviceBase.HID_FK_PARAM_1)
					{
						functionId = (byte)HyOHIDKeyWorkMode.HY_OHID_PARAM;
						data[0] = (byte)(HyOHIDKeyWorkModeCode.HY_OHID_MODE_PARAM_1);
					}
					else if (keycode == (Int16)HyOHIDDeviceBase.HID_FK_PARAM_2)
					{
						functionId = (byte)HyOHIDKeyWorkMode.HY_OHID_PARAM;
						data[0] = (byte)(HyOHIDKeyWorkModeCode.HY_OHID_MODE_PARAM_2);
					}
					else if (keycode == (Int16)HyOHIDDeviceBase.HID_FK_PARAM_3)
					{
						functionId = (byte)HyOHIDKeyWorkMode.HY_OHID_PARAM;
						data[0] = (byte)(HyOHIDKeyWorkModeCode.HY_OHID_MODE_PARAM_3);
					}
					else if (keycode == (Int16)HyOHIDDeviceBase.HID_FK_PARAM_4)
					{
						functionId = (byte)HyOHIDKeyWorkMode.HY_OHID_PARAM;
						data[0] = (byte)(HyOHIDKeyWorkModeCode.HY_OHID_MODE_PARAM_4);
					}
					else if (keycode == (Int16)HyOHIDDeviceBase.HID_FK_RF_TEST)
					{
						functionId = (byte)HyOHIDKeyWorkMode.HY_OHID_RF_TEST;
					}
					else if (keycode == (Int16)HyOHIDDeviceBase.HID_FK_QUICK_SCAN)
					{
						functionId = (byte)HyOHIDKeyWorkMode.HY_OHID_QUICK_CHARGE;
					}
					else if (keycode == (Int16)HyOHIDDeviceBase.HID_FK_FN_LOCK)
					{
						functionId = (byte)HyOHIDKeyWorkMode.HY_OHID_FN_LOCK;
					}
					else if (keycode == (Int16)HyOHIDDeviceBase.HID_FK_SWITCH_WIN)
					{
						functionId = (byte)HyOHIDKeyWorkMode.HY_OHID_WIN_C_ALT;
						data[1] = 1;
					}
					else if (keycode == (Int16)HyOHIDDeviceBase.HID_FK_SWITCH_MAC)
					{
						functionId = (byte)HyOHIDKeyWorkMode.HY_OHID_WIN_C_ALT;
						data[1] = 2;
					}
					else if (keycode == (Int16)HyOHIDDeviceBase.HID_FK_GAME_MODE)
					{
						functionId = (byte)HyOHIDKeyWorkMode.HY_OHID_GAMING_MODE_SWITCH;
					}
					else if (keycode == (Int16)HyOHIDDeviceBase.HID_INVALID)
					{
						functionId = (byte)HyOHIDKeyWorkMode.HY_OHID_OFF;
					}
					else if ((keycode & 0xC000) == 0xC000)
					{
						// Any remaining code with both top bits set is a joystick code. data[0]
						// takes the low nibble of the high byte and data[1] the low byte.
						functionId = (byte)HyOHIDKeyWorkMode.HY_OHID_DRAGON_JOYSTICK;
						data[0] = (byte)((keycode >> 8) & 0x0F);
						data[1] = (byte)(keycode & 0xFF);
					}
					else
					{
						// Everything else is a keyboard key. Modifiers get their own mode in
						// data[0], and any other code keeps its low byte in data[1] with data[0]
						// left 0.
						functionId = (byte)HyOHIDKeyWorkMode.HY_OHID_KEY;
						if (keycode == (int)HyOHIDKeyCode.HY_KEY_CODE_LEFT_CTRL)
						{
							data[0] = (byte)HyOHIDKeyWorkModeCode.HY_OHID_MODE_KEY_CTRL;
						}
						else if (keycode == (int)HyOHIDKeyCode.HY_KEY_CODE_LEFT_SHIFT)
						{
							data[0] = (byte)HyOHIDKeyWorkModeCode.HY_OHID_MODE_KEY_SHIFT;
						}
						else if (keycode == (int)HyOHIDKeyCode.HY_KEY_CODE_LEFT_ALT)
						{
							data[0] = (byte)HyOHIDKeyWorkModeCode.HY_OHID_MODE_KEY_ALT;
						}
						else if (keycode == (int)HyOHIDKeyCode.HY_KEY_CODE_LEFT_GUI)
						{
							data[0] = (byte)HyOHIDKeyWorkModeCode.HY_OHID_MODE_KEY_GUI;
						}
						else if (keycode == (int)HyOHIDKeyCode.HY_KEY_CODE_RIGHT_CTRL)
						{
							data[0] = (byte)HyOHIDKeyWorkModeCode.HY_OHID_MODE_KEY_RIGHT_CTRL;
						}
						else if (keycode == (int)HyOHIDKeyCode.HY_KEY_CODE_RIGHT_SHIFT)
						{
							data[0] = (byte)HyOHIDKeyWorkModeCode.HY_OHID_MODE_KEY_RIGHT_SHIFT;
						}
						else if (keycode == (int)HyOHIDKeyCode.HY_KEY_CODE_RIGHT_ALT)
						{
							data[0] = (byte)HyOHIDKeyWorkModeCode.HY_OHID_MODE_KEY_RIGHT_ALT;
						}
						else if (keycode == (int)HyOHIDKeyCode.HY_KEY_CODE_RIGHT_GUI)
						{
							data[0] = (byte)HyOHIDKeyWorkModeCode.HY_OHID_MODE_KEY_RIGHT_GUI;
						}
						else
						{
							data[1] = (byte)(keycode & 0xFF);
						}
					}
				}
			}
		}

		/// <summary>
		/// Save keys function in the dev.
		/// </summary>
		/// <param name="Param"></param>
		/// <param name="saveImmediately"></param>
		/// <returns></returns>
		public override bool SetKeyButtonFunction(KeyButtonParamBase Param,bool saveImmediately=false)
		{
			// Applies one edited key to the current profile. It writes to the device only when the
			// profile is on board, and returns false when there is no current profile.
			bool result = false;
			if (CurrentProfile != null)
			{
				// sel_fn_layer picks the list, and Param.ID is the position in that list.
				List<ProfileKeyButtonParam> listButton = (sel_fn_layer == 0) ? CurrentProfile.ButtonsParam : CurrentProfile.FnButtonsParam;
				int index = Param.ID;
				listButton[index].FunctionId = Param.FunctionId;
				listButton[index].KeyId = Param.KeyId;
				// Formatting through "{0}" stores an empty string instead of null.
				listButton[index].Context = string.Format("{0}", Param.Context);
				listButton[index].Name = string.Format("{0}", Param.Name);
				listButton[index].CopyParam(Param.Data);

				// The in-memory backup and the disk backup are updated before any device write, so
				// a later device failure does not undo them.
				ObscProfileBackup[sel_profile_id] = Clone<ProfileBase>(CurrentProfile);
				BackupHarddiskProfile(sel_profile_id, CurrentProfile);
				result = true;

				if (CurrentProfile.IsOnBoard)
				{
					var usageId = KeyIdToKeyUsageId(Param.KeyId);
					// Every function id from HY_OHID_MACRO through HY_OHID_MACRO_CIRCLE takes the
					// macro path, with the macro index in Data[0].
					if (Param.FunctionId >= (byte)HyOHIDKeyWorkMode.HY_OHID_MACRO && Param.FunctionId <= (byte)HyOHIDKeyWorkMode.HY_OHID_MACRO_CIRCLE)
					{
						result = SetKeyFunctionToMacro(usageId, Param.Data[0]);
					}
					else
					{
						// A key whose layout entry is unset (0) or a macro first gets a fixed
						// three-byte assignment, and its layout entry is cleared to None before
						// the new function is written.
						if (HyKeyParams[Param.ID].FunctionId == 0 ||
							HyKeyParams[Param.ID].FunctionId == HyKeyTravelFunctionIndex.MACRO)
						{
							HyKeyParams[Param.ID].FunctionId = HyKeyTravelFunctionIndex.None;

							byte[] data = { 4, 0, 0 };

							// A non-zero VirtualUsageId2KeyCode result replaces the usage id as
							// the target.
							var code = VirtualUsageId2KeyCode(usageId);
							if (code != 0)
							{
								result = HidDevice.SetKeyAssign(sel_profile, (Int16)code, data);
							}
							else
							{
								result = HidDevice.SetKeyAssign(sel_profile, usageId, data);
							}
						}

						if (result)
						{
							// The new function's code is written on the selected layer only after
							// the reset step succeeded, or when no reset was needed.
							Int16 modifier = KeyDataToKeyCode(Param.FunctionId, Param.Data);
							var code = VirtualUsageId2KeyCode(usageId);
							if (code != 0)
							{
								result = HidDevice.SetKeyAssign(sel_profile, (Int16)code, sel_fn_layer, modifier);
							}
							else
							{
								result = HidDevice.SetKeyAssign(sel_profile, usageId, sel_fn_layer, modifier);
							}
						}
					} 
					// Device changes are committed only when every write succeeded.
					if (result)
					{
						result = SaveProfiles();
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Send function parameters to dev.
		/// </summary>
		/// <param name="Param"></param>
		/// <param name="profile"></param>
		/// <param name="layer"></param>
		/// <param name="saveImmediately"></param>
		/// <returns></returns>
		public override bool SetKeyButtonFunction(KeyButtonParamBase Param, ProfileBase profile, byte layer, bool saveImmediately = false)
		{
			// Same flow as the overload above, but the profile and layer come from the caller and
			// device writes use profile.ProfileId rather than the selected profile.
			bool result = false;
			List<ProfileKeyButtonParam> listButton = (layer == 0) ? profile.ButtonsParam : profile.FnButtonsParam;
			int index = Param.ID;
			listButton[index].FunctionId = Param.FunctionId;
			listButton[index].KeyId = Param.KeyId;
			listButton[index].Context = string.Format("{0}", Param.Context);
			listButton[index].Name = string.Format("{0}", Param.Name);
			listButton[index].CopyParam(Param.Data);

			// profile.ID selects the backup slot.
			ObscProfileBackup[profile.ID] = Clone<ProfileBase>(profile);
			BackupHarddiskProfile(profile.ID, profile);
			result = true;

			if (profile.IsOnBoard)
			{
				var usageId = KeyIdToKeyUsageId(Param.KeyId);
				if (Param.FunctionId >= (byte)HyOHIDKeyWorkMode.HY_OHID_MACRO && Param.FunctionId <= (byte)HyOHIDKeyWorkMode.HY_OHID_MACRO_CIRCLE)
				{
					result = SetKeyFunctionToMacro(usageId, Param.Data[0]);
				}
				else
				{
					// HyKeyParams is indexed by Param.ID, so the layout list has to match the
					// button list position for position.
					if (HyKeyParams[Param.ID].FunctionId == 0 ||
					HyKeyParams[Param.ID].FunctionId == HyKeyTravelFunctionIndex.MACRO)
					{
						HyKeyParams[Param.ID].FunctionId = HyKeyTravelFunctionIndex.None;
						byte[] data = { 4, 0, 0 };

						var code = VirtualUsageId2KeyCode(usageId);
						if (code != 0)
						{
							result = HidDevice.SetKeyAssign(profile.ProfileId, (Int16)code, data);
						}
						else
						{
							result = HidDevice.SetKeyAssign(profile.ProfileId, usageId, data);
						}
					}

					if (result)
					{
						Int16 modifier = KeyDataToKeyCode(Param.FunctionId, Param.Data);
						var code = VirtualUsageId2KeyCode(usageId);
						if (code != 0)
						{
							result = HidDevice.SetKeyAssign(profile.ProfileId, (Int16)code, layer, modifier);
						}
						else
						{
							result = HidDevice.SetKeyAssign(profile.ProfileId, usageId, layer, modifier);
						}
					}
				}
				if (result)
				{
					result = SaveProfiles();
				}
			}

			return result;
		}
	
		/// <summary>
		/// Save  function parameter.
		/// </summary>
		/// <param name="Param"></param>
		/// <param name="profile"></param>
		/// <param name="layer"></param>
		/// <returns></returns>
		public bool SaveKeyButtonFunction(KeyButtonParamBase Param, ProfileBase profile,byte layer)
		{
			// Updates the profile entry and both backups without writing anything to the device.
			// It always returns true.
			bool result = false;
			List<ProfileKeyButtonParam> listButton = (layer == 0) ? profile.ButtonsParam : profile.FnButtonsParam;
			int index = Param.ID;
			listButton[index].FunctionId = Param.FunctionId;
			listButton[index].KeyId = Param.KeyId;
			listButton[index].Context = string.Format("{0}", Param.Context);
			listButton[index].Name = string.Format("{0}", Param.Name);
			listButton[index].CopyParam(Param.Data);

			ObscProfileBackup[profile.ID] = Clone<ProfileBase>(profile);
			BackupHarddiskProfile(profile.ID, profile);
			result = true;

			
			return result;
		}

		/// <summary>
		/// Get Win Mac Status
		/// </summary>
		/// <param name="isMac"></param>
		/// <returns></returns>
		public virtual bool GetWinMacStatus(ref bool isMac)
		{
			// Device mode 1 means Mac. Any other value means Windows. The return value is only the
			// read's success.
			byte modelId = 0;
			bool bRet = HidDevice.GetWinMacStatus(ref modelId);
			isMac = modelId == 1 ? true : false;

			return bRet;
		}

		/// <summary>
		/// Set win mac status
		/// </summary>
		/// <param name="isLock"></param>
		/// <param name="isMac"></param>
		public virtual void SetWinMacStatus(bool isLock, bool isMac, ref ProfileBase profile)
		{
			// The Win lock and Mac mode are read back from the device, and then the layout is
			// re-read, so the profile's button lists match what the device now reports.
			bool curIsLock = false;
			bool curIsMac = false;
			GetWinLockStatus(ref curIsLock);
			GetWinMacStatus(ref curIsMac);
			IsWinLock = curIsLock;
			IsMacMode = curIsMac;
			ReadLayoutInfo(out HyKeyParams);
			// Rebuilds both button lists of the given profile from the fresh layout.
			GetKeyFunctionParamList(profile.ProfileId, HyKeyParams, KeyButtonIdList, ref profile.ButtonsParam, ref profile.FnButtonsParam);
		}

		/// <summary>
		/// Get win mac lock status
		/// </summary>
		/// <param name="isLock"></param>
		/// <returns></returns>
		public virtual bool GetWinLockStatus(ref bool isLock)
		{
			// Status 1 means locked. The return value is the read's success.
			byte lockStatus = 0;
			bool bRet = HidDevice.GetWinLockStatus(ref lockStatus);
			isLock = (lockStatus == 1) ? true : false;
			return bRet;
		}

		/// <summary>
		/// Get HidKeyParameter
		/// </summary>
		/// <param name="values"></param>
		/// <returns></returns>
		public override HidKeyParameter GetHidKeyParam(byte[] values)
		{
			// A first byte of 77 yields key id -1, no press, and a code of 0, and PreHidButtonFlag
			// is left as it was.
			if (77 == values[0])
			{
				return new HidKeyParameter(-1, false, 0);
			}

			int oldKeyId = 0;
			bool isAdd = false;

			// The report is packed little-endian into one int. For example, the bytes {0x04, 0x05,
			// 0, …} give 0x0504.
			int nValue = 0;
			for (int i = 0; i < values.Length; i++)
			{
				nValue |= values[i] << (i * 8);
			}
			// A first byte of 0x40 has its own press and release rules, based on whether the
			// previous state was empty or exactly 0x40.
			if (0x40 == values[0])
			{
				if (values[1] == 0)
				{
					// From an empty state, 0x40 alone is a press of 0x40.
					if (PreHidButtonFlag == 0)
					{
						isAdd = true;
						oldKeyId = 0x40;
					}
					else
					{
						// Release: removing 0x40 from the previous state and shifting down to the
						// lowest non-zero byte gives the key. For example, a previous state of
						// 0x0440 gives 0x0400, then 0x04.
						isAdd = false;
						oldKeyId = PreHidButtonFlag ^ 0x40;
						while ((oldKeyId & 0xFF00) != 0)
						{
							oldKeyId >>= 8;
						}
					}
				}
				else if (PreHidButtonFlag == 0x40)
				{
					// Press after 0x40 alone: for example, {0x40, 0x04} packs to 0x0440, XOR 0x40
					// gives 0x0400, and shifting right by whole zero bytes gives 0x04.
					isAdd = true;
					oldKeyId = nValue ^ PreHidButtonFlag;
					while ((oldKeyId & 0xFF) == 0)
					{
						oldKeyId >>= 8;
					}
				}
			}
			else if (values[0] != 0)
			{
				// From an empty state, the first byte is the pressed key.
				if (PreHidButtonFlag == 0)
				{
					isAdd = true;
					oldKeyId = values[0];
				}
				else
				{
					// Release: the new report equals the previous state shifted down by i bytes.
					// For example, a previous state of 0x0504 and a report of 0x05 match at i = 1,
					// and (0x05 << 8) XOR 0x0504 gives 0x04, with isAdd left false.
					for (int i = 0; i < 4; i++)
					{
						if (nValue == (PreHidButtonFlag >> (i * 8)))
						{
							oldKeyId = (nValue << (i * 8)) ^ PreHidButtonFlag;
							break;
						}
					}
				}
			}
			else
			{
				// An all-zero first byte is a release of the previous key, reduced to its lowest
				// byte.
				if (PreHidButtonFlag == 0x40)
				{
					isAdd = false;
					oldKeyId = 0x40;
				}
				else
				{
					oldKeyId = PreHidButtonFlag;
					while ((oldKeyId & 0xFF00) != 0)
					{
						oldKeyId >>= 8;
					}
				}
			}
			// The packed report becomes the baseline for the next call, so reports must arrive in
			// order.
			PreHidButtonFlag = nValue;

			// The raw code is also mapped to a key id through HidKeyMap. An unmapped code gives
			// -1.
			return new HidKeyParameter(HidValueToKeyId(oldKeyId), isAdd, oldKeyId);
		}

		/// <summary>
		/// Check hid data
		/// </summary>
		/// <param name="values"></param>
		/// <returns></returns>
		public override bool CheckHidData(byte[] values)
		{
			// True when the last report was 0x40 alone and the Fn key is held.
			return PreHidButtonFlag == 0x40 && IsFnButtonPressed;
		}

		/// <summary>
		/// Obtain path data from the keyboard interface
		/// </summary>
		/// <param name="savePathParams"></param>
		/// <returns></returns>
		public static List<string[,]> GetPathData(List<SavePathParam> savePathParams,int matrix_x,int matrix_y)
		{
			// Fills one matrix_y × matrix_x grid row by row. For example, with matrix_x = 3, items
			// 0 to 2 fill row 0 and item 3 starts row 1. The list may hold at most matrix_x ×
			// matrix_y items, or the row index runs past the grid.
			List<string[,]> positionUnits = new List<string[,]>();
			string[,] unitArray = new string[matrix_y, matrix_x];
			int row = 0;
			for (int i = 0; i < savePathParams.Count; i++)
			{
				// The row advances on every multiple of matrix_x except 0.
				if (i % matrix_x == 0 && i != 0)
				{
					row++;
				}
				unitArray[row, i % matrix_x] = savePathParams[i].PathData;
			}

			// The returned list always holds exactly one grid.
			positionUnits.Add(unitArray);
			return positionUnits;
		}

		/// <summary>
		/// Obtain the parameters of key based on the number of travel shaft keys.
		/// </summary>
		/// <param name="pageIndex"></param>
		/// <returns></returns>
		public virtual List<KeyTravelLabelParam> KeyTravelToLabelParam(int pageIndex)
		{
			// Builds one travel label per drawable key. Only units with a non-zero Id and exactly
			// two position points are included.
			List<KeyTravelLabelParam> list = new List<KeyTravelLabelParam>();
			int length = KeyUnitArray.Length;
			for (int i = 0; i < length; i++)
			{
				KeyTravelLabelParam labelParams = new KeyTravelLabelParam();
				if (KeyUnitArray[i].Id != 0 && KeyUnitArray[i].PositionPoints.Count == 2)
				{
					// The label's KeyId is the usage value, which is how HyKeyParams identifies
					// keys.
					labelParams.KeyId = KeyUnitArray[i].Value;
					foreach (var param in HyKeyParams)
					{
						if (param.KeyId == labelParams.KeyId)
						{
							// When no layout entry has this key, the label is still added without
							// having been filled.
							SetKeyLabelParam(labelParams, i, labelParams.KeyId, param, pageIndex);
							break;
						}
					}
					list.Add(labelParams);
				}
			}
			return list;
		}

		/// <summary>
		/// Obtain the value of Key parameter from layout.
		/// </summary>
		/// <param name="keyInputIds"></param>
		/// <param name="hyKeyParams"></param>
		public void GetKeyParamFromLayout(byte[] keyInputIds, ref List<HyKeyParam> hyKeyParams)
		{
			//Get Key Function.
			var Layout_Key_Id_F0 = GetKeyParam(0, keyInputIds);
			var Layout_Key_Id_F1 = GetKeyParam(1, keyInputIds);
			var Layout_Key_Id_F7 = GetKeyParam(4, keyInputIds);
			// GetKeyParam with 0, 1 and 4 supplies the layer-0 codes, the layer-1 codes and the
			// work mode. When any of the three is missing, nothing is added for this batch.
			if (Layout_Key_Id_F0 == null || Layout_Key_Id_F1 == null || null == Layout_Key_Id_F7)
			{
				return;
			}

			// The three arrays are read at the same position as keyInputIds. A zero id is padding
			// left by ReadLayoutInfo and is skipped.
			for (int i = 0; i < keyInputIds.Length; i++)
			{
				if (keyInputIds[i] != 0)
				{
					HyKeyParam param = new HyKeyParam();
					param.KeyId = keyInputIds[i];
					// Only the low byte of the mode value is kept.
					param.WorkMode = (byte)(Layout_Key_Id_F7[i] & 0xFF);

					param.Key_Id_F0 = Layout_Key_Id_F0[i];
					param.Key_Id_F1 = Layout_Key_Id_F1[i];
					hyKeyParams.Add(param);
				}
			}
		}

		/// <summary>
		/// Obtain Key Parameters of mode
		/// </summary>
		/// <param name="hyKeyParams"></param>
		public void GetKeyModeParam(ref List<HyKeyParam> hyKeyParams)
		{
			// Sorts keys by trigger mode into id lists, then reads each list's travel values from
			// the device in one call per list.
			List<byte> stanardCheckIds = new List<byte>();
			List<byte> rtCheckIds = new List<byte>();
			List<byte> dtCheckIds = new List<byte>();
			List<byte> macroCheckIds = new List<byte>();
			foreach (HyKeyParam param in hyKeyParams)
			{
				// Every key first takes the global travel, whatever its mode.
				param.Global_Travel = KeySensitivities.Dt_dB;
				switch ((OHIDWorkModeParam)param.WorkMode)
				{
					case OHIDWorkModeParam.SINGLE:
						stanardCheckIds.Add(param.KeyId);
						break;
					case OHIDWorkModeParam.DT:
						dtCheckIds.Add(param.KeyId);
						break;
					case OHIDWorkModeParam.RT:
						// Devices without RT trigger V2 have RT keys treated and re-labelled as
						// DT, so they are read back with the DT parameters.
						if (IsRTTriggerV2)
						{
							rtCheckIds.Add(param.KeyId);
						}
						else
						{
							dtCheckIds.Add(param.KeyId);
							param.WorkMode = (byte)OHIDWorkModeParam.DT;
						}
						break;
					case OHIDWorkModeParam.MT:
						param.FunctionId = HyKeyTravelFunctionIndex.MT;
						break;
					case OHIDWorkModeParam.TGL:
						param.FunctionId = HyKeyTravelFunctionIndex.TGL;
						break;
					case OHIDWorkModeParam.MACRO:
						param.FunctionId = HyKeyTravelFunctionIndex.MACRO;
						macroCheckIds.Add(param.KeyId);
						break;
					case OHIDWorkModeParam.DKS:
						param.FunctionId = HyKeyTravelFunctionIndex.DKS;
						break;
					case OHIDWorkModeParam.STMode1:
						param.FunctionId = HyKeyTravelFunctionIndex.ST;
						break;
					case OHIDWorkModeParam.STMode2:
						param.FunctionId = HyKeyTravelFunctionIndex.ST;
						break;
					case OHIDWorkModeParam.STMode3:
						param.FunctionId = HyKeyTravelFunctionIndex.ST;
						break;
					case OHIDWorkModeParam.STMode4:
						param.FunctionId = HyKeyTravelFunctionIndex.ST;
						break;
					case OHIDWorkModeParam.NORMAL:
						break;
					case OHIDWorkModeParam.APPEND:
						break;
					case OHIDWorkModeParam.MOUSEL:
						break;
					case OHIDWorkModeParam.MOUSEM:
						break;
					case OHIDWorkModeParam.MOUSER:
						break;
					case OHIDWorkModeParam.MOUSE4:
						break;
					case OHIDWorkModeParam.MOUSE5:
						break;
				}
			}
			// The device is expected to return one packed value per id, in the order of the id
			// list.
			var standardParams = new List<Int16>();
			HidDevice.GetSingleTrggerKeysParam(stanardCheckIds, ref standardParams);
			var rtParams = new List<int>();
			HidDevice.GetRtKeysParam(rtCheckIds, ref rtParams);
			var dtParams = new List<Int16>();
			HidDevice.GetDtKeysParam(dtCheckIds, ref dtParams);
			foreach (HyKeyParam param in hyKeyParams)
			{
				// The counters restart for each key, so each one is that id's position in its
				// list.
				int iRtCount = 0;
				int iDtCount = 0;
				int iStandCount = 0;

				foreach (var id in stanardCheckIds)
				{
					if (param.KeyId == id)
					{
						// Single trigger: low byte is the trigger travel, next byte the release
						// travel. For example, 0x1E14 gives trigger 0x14 and release 0x1E.
						param.SingleTriggerTravel = (byte)(standardParams[iStandCount] & 0xFF);
						param.SingleReleaseTravel = (byte)((standardParams[iStandCount] >> 8) & 0xFF);
					}
					iStandCount++;
				}
				foreach (var id in dtCheckIds)
				{
					if (param.KeyId == id)
					{
						// DT: low byte is the press travel, next byte the release travel.
						param.QuickTriggerPressTravel = (byte)(dtParams[iDtCount] & 0xFF);
						param.QuickTriggerReleaseTravel = (byte)((dtParams[iDtCount] >> 8) & 0xFF);
					}
					iDtCount++;
				}
				foreach (var id in rtCheckIds)
				{
					if (param.KeyId == id)
					{
						// RT packs three bytes: init, press, release. For example, 0x030201 gives
						// init 1, press 2, release 3.
						param.InitTriggerTravel = (byte)(rtParams[iRtCount] & 0xFF);
						param.QuickTriggerPressTravel = (byte)((rtParams[iRtCount] >> 8) & 0xFF);
						param.QuickTriggerReleaseTravel = (byte)((rtParams[iRtCount] >> 16) & 0xFF);
					}
					iRtCount++;
				}
				foreach (var id in macroCheckIds)
				{
					if (param.KeyId == id)
					{
						Int16 macroLen = 0;
						Int16 macroAddress = 0;
						// Macro length and address are read per key and kept only when the read
						// succeeds.
						if (HidDevice.GetKeyMacro(id, ref macroLen, ref macroAddress))
						{
							param.MacroLen = macroLen;
							param.MacroAddress = macroAddress;
						}
					}
				}
			}
		}
        /// <summary>
        /// Update Marco Parameters
        /// </summary>
        public override void UpdateHyKeyMacroParam()
		{
			// The macro list is snapshotted before SaveMacros, and after it _finalMacros is
			// compared with the snapshot.
			List<HyOHIDDeviceBase.HyFwMarco> oldMarcos = Clone<List<HyOHIDDeviceBase.HyFwMarco>>(_finalMacros);
			SaveMacros();
			// Three outcomes: a changed count or changed data re-points the macro keys, an equal
			// list with only name changes renames them, and an identical list returns without
			// writing.
			bool isEqualLen = (oldMarcos.Count == _finalMacros.Count);
			bool isRenameMacro = false;
			if (isEqualLen)
			{
				for (int i = 0; i < oldMarcos.Count; i++)
				{
					isEqualLen = _finalMacros[i].ComparerData(oldMarcos[i]);
					if (!isEqualLen)
					{
						break;
					}
					// A name change is recorded, but the loop keeps checking data for later
					// entries.
					if (_finalMacros[i].Name.CompareTo(oldMarcos[i].Name) != 0)
					{
						isRenameMacro = true;
					}
				}
			}
			if (!isEqualLen)
			{
				for (int j = HyKeyParams.Count, index = 0; index < j; index++)
				{
					// Each macro key's id is recovered from its address in the old list, then
					// matched against the new list by that id.
					if (HyKeyParams[index].FunctionId == HyKeyTravelFunctionIndex.MACRO)
					{
						HyKeyParams[index].MacroId = MacroAdreesToIndex(HyKeyParams[index].MacroAddress, oldMarcos);
						foreach (var fwMarco in _finalMacros)
						{
							if (fwMarco.MacroId == HyKeyParams[index].MacroId)
							{
								// A key whose length and address already match is left alone.
								// Otherwise the layout entry and the device are both updated to
								// the new location.
								if (fwMarco.MacroLen == HyKeyParams[index].MacroLen
									&& fwMarco.StartAddress == HyKeyParams[index].MacroAddress)
								{
									break;
								}
								HyKeyParams[index].MacroLen = fwMarco.MacroLen;
								HyKeyParams[index].MacroAddress = (Int16)fwMarco.StartAddress;
								byte id = HyKeyParams[index].KeyId;
								Int16 len = HyKeyParams[index].MacroLen;
								Int16 address = HyKeyParams[index].MacroAddress;
								HidDevice.SetKeyMacro(id, len, address);
								break;
							}
						}
					}
				}
			}
			else
			{
				if (isRenameMacro == false)
				{
					return;
				}

				// Names are matched by start address only, because the data has not moved.
				for (int j = HyKeyParams.Count, index = 0; index < j; index++)
				{
					if (HyKeyParams[index].FunctionId == HyKeyTravelFunctionIndex.MACRO)
					{
						foreach (var fwMarco in _finalMacros)
						{
							if (fwMarco.StartAddress == HyKeyParams[index].MacroAddress)
							{
								HyKeyParams[index].MacroName = fwMarco.Name;
								break;
							}
						}
					}
				}

			}
		}

		/// <summary>
		/// Get Travel Information.
		/// </summary>
		public void GetTravelInformation()
		{
			// Sensitivity is read before the travel mode.
			GetDeviceSensitivity();
			GetTravelMode();
		}

		/// <summary>
		/// Convert Key Data to usage id.
		/// </summary>
		/// <param name="functionId"></param>
		/// <param name="data"></param>
		/// <returns></returns>
		private byte KeyDataToUsageId(byte functionId, byte[] data)
		{
			// Maps a default function to a one-byte usage id for KeyButtonIdList. Combinations not
			// handled below give 0.
			byte value = 0;
			if (functionId == (int)HyOHIDKeyWorkMode.HY_OHID_KEY)
			{
				if (data[0] == (int)HyOHIDKeyWorkModeCode.HY_OHID_MODE_KEY_STAND)
				{
					value = data[1];
				}
				else if (data[0] == (int)HyOHIDKeyWorkModeCode.HY_OHID_MODE_KEY_CTRL)
				{
					// The modifiers get the standard HID usage ids 0xE0 to 0xE7: left Ctrl, Shift,
					// Alt and GUI, then right Ctrl, Shift, Alt and GUI.
					value = 0xE0;
				}
				else if (data[0] == (int)HyOHIDKeyWorkModeCode.HY_OHID_MODE_KEY_SHIFT)
				{
					value = 0xE1;
				}
				else if (data[0] == (int)HyOHIDKeyWorkModeCode.HY_OHID_MODE_KEY_ALT)
				{
					value = 0xE2;
				}
				else if (data[0] == (int)HyOHIDKeyWorkModeCode.HY_OHID_MODE_KEY_GUI)
				{
					value = 0xE3;
				}
				else if (data[0] == (int)HyOHIDKeyWorkModeCode.HY_OHID_MODE_KEY_RIGHT_CTRL)
				{
					value = 0xE4;
				}
				else if (data[0] == (int)HyOHIDKeyWorkModeCode.HY_OHID_MODE_KEY_RIGHT_SHIFT)
				{
					value = 0xE5;
				}
				else if (data[0] == (int)HyOHIDKeyWorkModeCode.HY_OHID_MODE_KEY_RIGHT_ALT)
				{
					value = 0xE6;
				}
				else if (data[0] == (int)HyOHIDKeyWorkModeCode.HY_OHID_MODE_KEY_RIGHT_GUI)
				{
					value = 0xE7;
				}
			}
			else if (functionId == (int)HyOHIDKeyWorkMode.HY_OHID_SPECIAL)
			{
				if (data[0] == (int)HyOHIDKeyWorkModeCode.HY_OHID_MODE_SPEC_FN)
				{
					value = 0x01;
				}
			}
			else if (functionId == (int)HyOHIDKeyWorkMode.HY_OHID_DRAGON_JOYSTICK)
			{
				// The joystick code here is data[0]:data[1] without the 0xC0 bits, and is looked
				// up among MediaKeyMap's values. Only a non-zero Key is taken.
				UInt16 keyCode = (UInt16)((data[0] << 8) | data[1]);
				var mediaKey = HyOHIDDeviceBase.MediaKeyMap.FirstOrDefault(item => keyCode == item.Value);
				if (mediaKey.Key != 0)
				{
					value = mediaKey.Key;
				}
			}
			return value;
		}

		/// <summary>
		/// Get HyKeyParam
		/// </summary>
		/// <param name="hyKeyParams"></param>
		public override void ReadLayoutInfo(out List<HyKeyParam> hyKeyParams)
		{
			// The layout is rebuilt into a new list after sensitivity is refreshed, because
			// GetKeyModeParam copies Dt_dB into every key.
			hyKeyParams = new List<HyKeyParam>();
			GetDeviceSensitivity();
			hyKeyParams = new List<HyKeyParam>();

			// Ids are read in batches of 12, with the count rounded up. For example, 100 ids need
			// 9 reads, and the last one carries 4 ids followed by zero padding.
			int length = 12;
			int readCount = KeyButtonIdList.Length % length == 0 ? KeyButtonIdList.Length / length : (KeyButtonIdList.Length / length) + 1;
			for (int j = 0; j < readCount; j++)
			{
				byte[] ids = new byte[length];
				for (int k = 0; k < length; k++)
				{
					ids[k] = KeyButtonIdList[j * length + k];
					// The batch stops at the last real id, so it never reads past KeyButtonIdList.
					// The rest of ids stays zero and is skipped later.
					if ((j * length) + k == KeyButtonIdList.Length - 1) break;
				}
				GetKeyParamFromLayout(ids, ref hyKeyParams);
			}
			// Trigger parameters are read after all batches, so every key is already in the list.
			GetKeyModeParam(ref hyKeyParams);
		}
		/// <summary>
		/// Save the standard parameter.
		/// </summary>
		/// <param name="checkIds"></param>
		/// <param name="travels"></param>
		/// <param name="isLoadProfile"></param>
		public void SaveSingleKeyTriggerParam(List<byte> checkIds, List<byte> travels, bool isLoadProfile = true)
		{
			// Travel values are indexed like checkIds, and each id is written with the same byte
			// as both trigger and release.
			int count = checkIds.Count / MAX_WRITE_TRIGGER_LEN;
			int remainder = checkIds.Count % MAX_WRITE_TRIGGER_LEN;
			for (int j = 0; j < count; j++)
			{
				List<byte> ids = new List<byte>();
				List<Int16> batchTravels = new List<Int16>();

				for (int k = 0; k < MAX_WRITE_TRIGGER_LEN; k++)
				{
					ids.Add(checkIds[k + (j * MAX_WRITE_TRIGGER_LEN)]);
					// One travel byte is doubled into both halves. For example, 0x14 becomes
					// 0x1414.
					batchTravels.Add((Int16)((travels[k + (j * MAX_WRITE_TRIGGER_LEN)] << 8) | travels[k + (j * MAX_WRITE_TRIGGER_LEN)]));
				}
				// Local state changes only after the device accepts the batch. Every HyKeyParam
				// whose id appears anywhere in checkIds is updated.
				if (HidDevice.SetSingleTrigger(ids, batchTravels))
				{
					foreach (HyKeyParam param in HyKeyParams)
					{
						int index = 0;
						foreach (var id in checkIds)
						{
							if (id == param.KeyId)
							{
								param.WorkMode = (byte)OHIDWorkModeParam.SINGLE;
								param.SingleTriggerTravel = travels[index];

								// With isLoadProfile set, the travel profile is updated too: an
								// existing entry is overwritten as type 2, and a new entry is
								// added when none exists.
								if (isLoadProfile)
								{
									bool isAdd = false;
									foreach (KeyTravelParam keyTravelParam in HyTravelProfileParam.KeyTravelParams)
									{
										if (keyTravelParam.KeyId == id)
										{
											isAdd = true;
											keyTravelParam.TriggerType = 2;
											keyTravelParam.PressTravel = keyTravelParam.ReleaseTravel = param.SingleTriggerTravel;
										}
									}
									if (!isAdd)
									{
										HyTravelProfileParam.KeyTravelParams.Add(new KeyTravelParam(id, 2, param.SingleTriggerTravel, param.SingleTriggerTravel));
									}
								}
							}
							index++;
						}
					}
				}
			}
			// The leftover ids after the full batches go in one last call.
			if (remainder != 0)
			{
				List<byte> ids = new List<byte>();
				List<Int16> batchTravels = new List<Int16>();
				for (int j = 0; j < remainder; j++)
				{
					ids.Add(checkIds[j + (count * MAX_WRITE_TRIGGER_LEN)]);
					batchTravels.Add((Int16)((travels[j + (count * MAX_WRITE_TRIGGER_LEN)] << 8) | travels[j + (count * MAX_WRITE_TRIGGER_LEN)]));
				}
				if (HidDevice.SetSingleTrigger(ids, batchTravels))
				{
					foreach (HyKeyParam param in HyKeyParams)
					{
						int index = 0;
						foreach (var id in checkIds)
						{
							if (id == param.KeyId)
							{
								param.WorkMode = (byte)OHIDWorkModeParam.SINGLE;
								param.SingleTriggerTravel = travels[index];

								if (isLoadProfile)
								{
									bool isAdd = false;
									foreach (KeyTravelParam keyTravelParam in HyTravelProfileParam.KeyTravelParams)
									{
										if (keyTravelParam.KeyId == id)
										{
											isAdd = true;
											keyTravelParam.TriggerType = 2;
											keyTravelParam.PressTravel = keyTravelParam.ReleaseTravel = param.SingleTriggerTravel;
										}
									}
									if (!isAdd)
									{
										HyTravelProfileParam.KeyTravelParams.Add(new KeyTravelParam(id, 2, param.SingleTriggerTravel, param.SingleTriggerTravel));
									}
								}
							}
							index++;
						}
					}
				}
			}

			// The travel profile and the profiles are saved once, after all batches.
			if (isLoadProfile)
			{
				SaveTravelProfile();
				SaveProfiles();
			}
		}

		/// <summary>
		/// Save Trigger Param
		/// </summary>
		/// <param name="hyOHIDTravel"></param>
		/// <param name="isLoadProfile"></param>
		public void SaveTriggerParam(HyOHIDTravelProfile hyOHIDTravel, bool isLoadProfile = false)
		{
			// Splits the travel profile's keys by type: 2 is single trigger, 1 is RT or DT
			// depending on the device.
			List<byte> singleCheckIds = new List<byte>();
			List<byte> rtCheckIds = new List<byte>();
			List<byte> singleTravels = new List<byte>();
			List<Int16> dtTravels = new List<Int16>();
			List<int> rtTravels = new List<int>();
			foreach (KeyTravelParam param in hyOHIDTravel.KeyTravelParams)
			{
				if (param.TriggerType == 2)
				{
					singleCheckIds.Add(param.KeyId);
					singleTravels.Add(param.PressTravel);
				}
				else if (param.TriggerType == 1)
				{
					rtCheckIds.Add(param.KeyId);
					// DT packs press in the low byte and release in the next byte. RT adds the
					// init travel underneath, as init | press << 8 | release << 16.
					dtTravels.Add((Int16)(param.PressTravel | (param.ReleaseTravel << 8)));
					rtTravels.Add(param.InitTrigger | (param.PressTravel << 8) | (param.ReleaseTravel << 16));
				}
			}
			// Only one of the two type-1 encodings is sent, according to IsRTTriggerV2.
			if (IsRTTriggerV2)
			{
				SaveRTTrigger(rtCheckIds, rtTravels, isLoadProfile);
			}
			else
			{
				SaveDTTrigger(rtCheckIds, dtTravels, isLoadProfile);
			}
			// Single-trigger keys are written after the RT/DT keys.
			SaveSingleKeyTriggerParam(singleCheckIds, singleTravels, isLoadProfile);
		}
		/// <summary>
		/// Save the dts parameter.
		/// </summary>
		/// <param name="checkIds"></param>
		/// <param name="travels"></param>
		/// <param name="isLoadProfile"></param>
		public void SaveDTTrigger(List<byte> checkIds, List<Int16> travels, bool isLoadProfile = true)
		{
			// Same batching as the single-trigger save, but each id has its own packed
			// press/release value.
			int count = checkIds.Count / MAX_WRITE_TRIGGER_LEN;
			int remain = checkIds.Count % MAX_WRITE_TRIGGER_LEN;
			for (int j = 0; j < count; j++)
			{
				List<byte> ids = new List<byte>();
				List<Int16> batchTravels = new List<Int16>();

				for (int k = 0; k < MAX_WRITE_TRIGGER_LEN; k++)
				{
					ids.Add(checkIds[k + (j * MAX_WRITE_TRIGGER_LEN)]);
					batchTravels.Add(travels[k + (j * MAX_WRITE_TRIGGER_LEN)]);
				}
				if (HidDevice.SetDtFunctionMulti(ids, batchTravels))
				{
					foreach (HyKeyParam param in HyKeyParams)
					{
						int index = 0;
						foreach (var id in checkIds)
						{
							if (id == param.KeyId)
							{
								param.WorkMode = (byte)OHIDWorkModeParam.DT;
								param.QuickTriggerPressTravel = (byte)(travels[index] & 0xFF);
								// The index is the id's position in checkIds, so travels is read
								// in step with the ids.
								param.QuickTriggerReleaseTravel = (byte)((travels[index] >> 8) & 0xFF);
								// The travel profile entry becomes type 1 with the press and
								// release bytes that were just written.
								if (isLoadProfile)
								{
									bool isAdd = false;
									foreach (KeyTravelParam keyTravelParam in HyTravelProfileParam.KeyTravelParams)
									{
										if (keyTravelParam.KeyId == id)
										{
											isAdd = true;
											keyTravelParam.TriggerType = 1;
											keyTravelParam.PressTravel = param.QuickTriggerPressTravel;
											keyTravelParam.ReleaseTravel = param.QuickTriggerReleaseTravel;
										}
									}
									if (!isAdd)
									{
										HyTravelProfileParam.KeyTravelParams.Add(new KeyTravelParam(id, 1, param.QuickTriggerPressTravel, param.QuickTriggerReleaseTravel));
									}
								}
							}
							index++;
						}
					}
				}
			}
			if (remain != 0)
			{
				List<byte> ids = new List<byte>();
				List<Int16> batchTravels = new List<Int16>();
				for (int j = 0; j < remain; j++)
				{
					ids.Add(checkIds[j + (count * MAX_WRITE_TRIGGER_LEN)]);
					batchTravels.Add(travels[j + (count * MAX_WRITE_TRIGGER_LEN)]);
				}
				if (HidDevice.SetDtFunctionMulti(ids, batchTravels))
				{
					foreach (HyKeyParam param in HyKeyParams)
					{
						int index = 0;
						foreach (var id in checkIds)
						{
							if (id == param.KeyId)
							{
								param.WorkMode = (byte)OHIDWorkModeParam.DT;
								param.QuickTriggerPressTravel = (byte)(travels[index] & 0xFF);
								param.QuickTriggerReleaseTravel = (byte)((travels[index] >> 8) & 0xFF);
								if (isLoadProfile)
								{
									bool isAdd = false;
									foreach (KeyTravelParam keyTravelParam in HyTravelProfileParam.KeyTravelParams)
									{
										if (keyTravelParam.KeyId == id)
										{
											isAdd = true;
											keyTravelParam.TriggerType = 1;
											keyTravelParam.PressTravel = param.QuickTriggerPressTravel;
											keyTravelParam.ReleaseTravel = param.QuickTriggerReleaseTravel;
										}
									}
									if (!isAdd)
									{
										HyTravelProfileParam.KeyTravelParams.Add(new KeyTravelParam(id, 1, param.QuickTriggerPressTravel, param.QuickTriggerReleaseTravel));
									}
								}
							}
							index++;
						}
					}
				}
			}
			if (isLoadProfile)
			{
				SaveTravelProfile();
				SaveProfiles();
			}
		}

		/// <summary>
		/// Save the rt parameter.
		/// </summary>
		/// <param name="checkIds"></param>
		/// <param name="travels"></param>
		/// <param name="isLoadProfile"></param>
		public void SaveRTTrigger(List<byte> checkIds, List<int> travels, bool isLoadProfile = true)
		{
			// RT batches use MAX_WRITE_RT (12) rather than the trigger batch size.
			int count = checkIds.Count / MAX_WRITE_RT;
			int remainder = checkIds.Count % MAX_WRITE_RT;
			for (int j = 0; j < count; j++)
			{
				List<byte> ids = new List<byte>();
				List<int> batchTravels = new List<int>();
				for (int k = 0; k < MAX_WRITE_RT; k++)
				{
					ids.Add(checkIds[k + (j * MAX_WRITE_RT)]);
					batchTravels.Add(travels[k + (j * MAX_WRITE_RT)]);
				}
				if (HidDevice.SetRtFunctionMulti(ids, batchTravels))
				{
					foreach (HyKeyParam param in HyKeyParams)
					{
						int index = 0;
						foreach (var id in checkIds)
						{
							if (id == param.KeyId)
							{
								param.WorkMode = (byte)OHIDWorkModeParam.RT;
								// The three bytes of the packed value go to init, press and
								// release, in the same layout GetKeyModeParam reads.
								param.InitTriggerTravel = (byte)(travels[index] & 0xFF);
								param.QuickTriggerPressTravel = (byte)((travels[index] >> 8) & 0xFF);
								param.QuickTriggerReleaseTravel = (byte)((travels[index] >> 16) & 0xFF);

								if (isLoadProfile)
								{
									bool isAdd = false;
									foreach (KeyTravelParam keyTravelParam in HyTravelProfileParam.KeyTravelParams)
									{
										if (keyTravelParam.KeyId == id)
										{
											isAdd = true;
											keyTravelParam.TriggerType = 1;
											keyTravelParam.InitTrigger = param.InitTriggerTravel;
											keyTravelParam.PressTravel = param.QuickTriggerPressTravel;
											keyTravelParam.ReleaseTravel = param.QuickTriggerReleaseTravel;
										}
									}
									if (!isAdd)
									{
										// New profile entries carry the init travel as their fifth
										// argument.
										HyTravelProfileParam.KeyTravelParams.Add(new KeyTravelParam(id, 1, param.QuickTriggerPressTravel, param.QuickTriggerReleaseTravel, param.InitTriggerTravel));
									}
								}
							}
							index++;
						}
					}
				}
			}
			if (remainder != 0)
			{
				List<byte> ids = new List<byte>();
				List<int> batchTravels = new List<int>();
				for (int j = 0; j < remainder; j++)
				{
					ids.Add(checkIds[j + (count * MAX_WRITE_RT)]);
					batchTravels.Add(travels[j + (count * MAX_WRITE_RT)]);
				}
				if (HidDevice.SetRtFunctionMulti(ids, batchTravels))
				{
					foreach (HyKeyParam param in HyKeyParams)
					{
						int index = 0;
						foreach (var id in checkIds)
						{
							if (id == param.KeyId)
							{
								param.WorkMode = (byte)OHIDWorkModeParam.RT;
								param.InitTriggerTravel = (byte)(travels[index] & 0xFF);
								param.QuickTriggerPressTravel = (byte)((travels[index] >> 8) & 0xFF);
								param.QuickTriggerReleaseTravel = (byte)((travels[index] >> 16) & 0xFF);
								if (isLoadProfile)
								{
									bool isAdd = false;
									foreach (KeyTravelParam keyTravelParam in HyTravelProfileParam.KeyTravelParams)
									{
										if (keyTravelParam.KeyId == id)
										{
											isAdd = true;
											keyTravelParam.TriggerType = 1;
											keyTravelParam.InitTrigger = param.InitTriggerTravel;
											keyTravelParam.PressTravel = param.QuickTriggerPressTravel;
											keyTravelParam.ReleaseTravel = param.QuickTriggerReleaseTravel;
										}
									}
									if (!isAdd)
									{
										HyTravelProfileParam.KeyTravelParams.Add(new KeyTravelParam(id, 1, param.QuickTriggerPressTravel, param.QuickTriggerReleaseTravel, param.InitTriggerTravel));
									}
								}
							}
							index++;
						}
					}
				}
			}

			if (isLoadProfile)
			{
				SaveTravelProfile();
				SaveProfiles();
			}
		}

		/// <summary>
		/// Save RT trigger.
		/// </summary>
		/// <param name="checkIds"></param>
		/// <param name="travel"></param>
		public void SaveRTTrigger(List<byte> checkIds, int travel)
		{
			// Overload that applies one packed RT value to all ids. It never touches the travel
			// profile, but always calls SaveProfiles at the end.
			int count = checkIds.Count / MAX_WRITE_RT;
			int remainder = checkIds.Count % MAX_WRITE_RT;
			for (int j = 0; j < count; j++)
			{
				List<byte> ids = new List<byte>();
				for (int k = 0; k < MAX_WRITE_RT; k++)
				{
					ids.Add(checkIds[k + (j * MAX_WRITE_RT)]);
				}
				if (HidDevice.SetRtFunction(ids, travel))
				{
					foreach (HyKeyParam param in HyKeyParams)
					{
						foreach (var id in checkIds)
						{
							if (id == param.KeyId)
							{
								param.WorkMode = (byte)OHIDWorkModeParam.RT;
								// The same three-byte layout, taken from the shared travel value.
								param.InitTriggerTravel = (byte)(travel & 0xFF);
								param.QuickTriggerPressTravel = (byte)((travel >> 8) & 0xFF);
								param.QuickTriggerReleaseTravel = (byte)((travel >> 16) & 0xFF);
							}
						}
					}
				}
			}

			if (remainder != 0)
			{
				List<byte> ids = new List<byte>();
				for (int j = 0; j < remainder; j++)
				{
					ids.Add(checkIds[j + (count * MAX_WRITE_RT)]);
				}
				if (HidDevice.SetRtFunction(ids, travel))
				{
					foreach (HyKeyParam param in HyKeyParams)
					{
						foreach (var id in checkIds)
						{
							if (id == param.KeyId)
							{
								param.WorkMode = (byte)OHIDWorkModeParam.RT;
								param.InitTriggerTravel = (byte)(travel & 0xFF);
								param.QuickTriggerPressTravel = (byte)((travel >> 8) & 0xFF);
								param.QuickTriggerReleaseTravel = (byte)((travel >> 16) & 0xFF);
							}
						}
					}
				}
			}
			SaveProfiles();
		}

		/// <summary>
		/// Save DT trigger.
		/// </summary>
		/// <param name="checkIds"></param>
		/// <param name="travel"></param>
		public void SaveDTTrigger(List<byte> checkIds, Int16 travel)
		{
			// Overload that applies one DT value, press in the low byte and release in the high
			// byte, to all ids. It ends with SaveProfiles.
			int count = checkIds.Count / MAX_WRITE_TRIGGER_LEN;
			int remainder = checkIds.Count % MAX_WRITE_TRIGGER_LEN;
			for (int j = 0; j < count; j++)
			{
				List<byte> ids = new List<byte>();
				for (int k = 0; k < MAX_WRITE_TRIGGER_LEN; k++)
				{
					ids.Add(checkIds[k + (j * MAX_WRITE_TRIGGER_LEN)]);
				}
				if (HidDevice.SetDtFunction(ids, travel))
				{
					foreach (HyKeyParam param in HyKeyParams)
					{
						foreach (var id in checkIds)
						{
							if (id == param.KeyId)
							{
								param.WorkMode = (byte)OHIDWorkModeParam.DT;
								param.QuickTriggerPressTravel = (byte)(travel & 0xFF);
								param.QuickTriggerReleaseTravel = (byte)((travel >> 8) & 0xFF);
							}
						}
					}
				}
			}

			if (remainder != 0)
			{
				List<byte> ids = new List<byte>();
				for (int j = 0; j < remainder; j++)
				{
					ids.Add(checkIds[j + (count * MAX_WRITE_TRIGGER_LEN)]);
				}
				if (HidDevice.SetDtFunction(ids, travel))
				{
					foreach (HyKeyParam param in HyKeyParams)
					{
						foreach (var id in checkIds)
						{
							if (id == param.KeyId)
							{
								param.WorkMode = (byte)OHIDWorkModeParam.DT;
								param.QuickTriggerPressTravel = (byte)(travel & 0xFF);
								param.QuickTriggerReleaseTravel = (byte)((travel >> 8) & 0xFF);
							}
						}
					}
				}
			}
			SaveProfiles();
		}

		/// <summary>
		/// Reset all single trigger keys to the global trigger.
		/// </summary>
		public void ResetAllSingKeyTriggerParam()
		{
			// Collects every single-trigger key and hands them to SaveKeysGlobalTrigger, which
			// switches them to NORMAL after a successful write.
			List<byte> ids = new List<byte>();
			foreach (HyKeyParam param in HyKeyParams)
			{
				if (param.WorkMode == (int)OHIDWorkModeParam.SINGLE)
				{
					ids.Add(param.KeyId);
					param.WorkMode = (byte)OHIDWorkModeParam.SINGLE;
				}
			}
			if (ids.Count != 0 && ids != null)
			{
				SaveKeysGlobalTrigger(ids);
			}
		}

		/// <summary>
		/// Reset all single, rt and dt keys to the global trigger.
		/// </summary>
		public void ResetAllKeyTriggerParam()
		{
			// RT and DT keys are included as well. Their mode is set to SINGLE here and becomes
			// NORMAL only once the global-trigger write succeeds.
			List<byte> ids = new List<byte>();
			foreach (HyKeyParam param in HyKeyParams)
			{
				if (param.WorkMode == (int)OHIDWorkModeParam.SINGLE || param.WorkMode == (int)OHIDWorkModeParam.RT
					|| param.WorkMode == (int)OHIDWorkModeParam.DT)
				{
					ids.Add(param.KeyId);
					param.WorkMode = (byte)OHIDWorkModeParam.SINGLE;
				}
			}
			if (ids.Count != 0 && ids != null)
			{
				SaveKeysGlobalTrigger(ids);
			}
		}

		/// <summary>
		/// Get Device Sensitivity
		/// </summary>
		/// <returns></returns>
		public bool GetDeviceSensitivity()
		{
			// A new sensitivity object is created even if the read fails, so its fields then keep
			// their defaults.
			KeySensitivities = new HyKeySensitivity();
			bool result = HidDevice.GetDbFunction(ref KeySensitivities.Dt_dB, ref KeySensitivities.Dt_RdB);
			if (HyTravelProfileParam != null)
			{
				// The travel profile's global value follows the device's Dt_dB whenever a travel
				// profile exists.
				HyTravelProfileParam.GlobalTravel = KeySensitivities.Dt_dB;
			}
			return result;
		}

		/// <summary>
		/// Set Device Sensitivity
		/// </summary>
		public void SetDeviceSensitivity()
		{
			// Local values change only after the device accepts the write. The travel profile is
			// saved only in that case.
			if (HidDevice.SetDbFunction(KeySensitivities.Dt_dB, KeySensitivities.Dt_RdB))
			{
				foreach (HyKeyParam param in HyKeyParams)
				{
					param.Global_Travel = KeySensitivities.Dt_dB;
					HyTravelProfileParam.GlobalTravel = param.Global_Travel;
				}
				SaveTravelProfile();
			}
		}

		/// <summary>
		/// Read key tdks function
		/// </summary>
		/// <param name="key"></param>
		/// <param name="data"></param>
		/// <returns></returns>
		public bool GetTdksFunction(byte key, out byte[] data)
		{
			bool result;
			// This pattern is shared by every per-key accessor below: a non-zero
			// VirtualUsageId2KeyCode result is used as the target key code, and otherwise the
			// usage id itself is sent.
			var code = VirtualUsageId2KeyCode(key);
			if (code != 0)
			{
				result = HidDevice.GetTdksFunction((Int16)code, out data);
			}
			else
			{
				result = HidDevice.GetTdksFunction((Int16)key, out data);
			}
			return result;
		}

		/// <summary>
		/// Set key tdks function
		/// </summary>
		/// <param name="key"></param>
		/// <param name="data"></param>
		/// <returns></returns>
		public bool SetTdksFunction(byte key, byte[] data)
		{
			bool result;
			// Writes the key's tdks data, targeted the same way as GetTdksFunction.
			var code = VirtualUsageId2KeyCode(key);
			if (code != 0)
			{
				result = HidDevice.SetTdksFunction((Int16)code, data);
			}
			else
			{
				result = HidDevice.SetTdksFunction((Int16)key, data);
			}
			return result;
		}

		/// <summary>
		/// Read key MT function
		/// </summary>
		/// <param name="key"></param>
		/// <param name="data"></param>
		/// <returns></returns>
		public bool GetMtFunction(byte key, out byte[] data)
		{
			bool result;
			// Reads the key's MT data. The returned bool is the device call's result.
			var code = VirtualUsageId2KeyCode(key);
			if (code != 0)
			{
				result = HidDevice.GetMtFunction((Int16)code, out data);
			}
			else
			{
				result = HidDevice.GetMtFunction((Int16)key, out data);
			}
			return result;
		}

		/// <summary>
		/// Set key Mt function
		/// </summary>
		/// <param name="key"></param>
		/// <param name="data"></param>
		/// <returns></returns>
		public bool SetMtFunction(byte key, byte[] data)
		{
			bool result;
			// Writes the key's MT data.
			var code = VirtualUsageId2KeyCode(key);
			if (code != 0)
			{
				result = HidDevice.SetMtFunction((Int16)code, data);
			}
			else
			{
				result = HidDevice.SetMtFunction((Int16)key, data);
			}
			return result;
		}

		/// <summary>
		/// Read key tgl function.
		/// </summary>
		/// <param name="key"></param>
		/// <param name="data"></param>
		/// <returns></returns>
		public bool GetTglFunction(byte key, out byte[] data)
		{
			bool result;
			// Reads the key's TGL data.
			var code = VirtualUsageId2KeyCode(key);
			if (code != 0)
			{
				result = HidDevice.GetTglFunction((Int16)code, out data);
			}
			else
			{
				result = HidDevice.GetTglFunction((Int16)key, out data);
			}
			return result;
		}

		/// <summary>
		/// Set key TGL function
		/// </summary>
		/// <param name="key"></param>
		/// <param name="data"></param>
		/// <returns></returns>
		public bool SetTglFunction(byte key, byte[] data)
		{
			bool result;
			// Writes the key's TGL data.
			var code = VirtualUsageId2KeyCode(key);
			if (code != 0)
			{
				result = HidDevice.SetTglFunction((Int16)code, data);
			}
			else
			{
				result = HidDevice.SetTglFunction((Int16)key, data);
			}
			return result;
		}

		/// <summary>
		/// Set ST function
		/// </summary>
		/// <param name="key"></param>
		/// <param name="mode"></param>
		/// <returns></returns>
		public bool SetSTFunction(byte key, byte mode)
		{
			bool result;
			// Writes the ST mode byte for the key.
			var code = VirtualUsageId2KeyCode(key);
			if (code != 0)
			{
				result = HidDevice.SetKeyST((Int16)code, mode);
			}
			else
			{
				result = HidDevice.SetKeyST((Int16)key, mode);
			}
			return result;
		}

		/// <summary>
		/// Read ST function
		/// </summary>
		/// <param name="key"></param>
		/// <param name="mode"></param>
		/// <returns></returns>
		public bool GetSTFunction(byte key, ref byte mode)
		{
			bool result;
			// Reads the ST mode byte into mode.
			var code = VirtualUsageId2KeyCode(key);
			if (code != 0)
			{
				result = HidDevice.GetKeyST((Int16)code, ref mode);

			}
			else
			{
				result = HidDevice.GetKeyST((Int16)key, ref mode);
			}
			return result;
		}
		public bool SetKeyFunction(byte key, byte[] data)
		{
			bool result;
			// Writes raw function data for the key.
			var code = VirtualUsageId2KeyCode(key);
			if (code != 0)
			{
				result = HidDevice.SetKeyFunction((Int16)code, data);
			}
			else
			{
				result = HidDevice.SetKeyFunction((Int16)key, data);
			}
			return result;
		}

		/// <summary>
		/// Reload to read the keys parameter 
		/// </summary>
		public void ReloadModeLayout()
		{
			// Replaces HyKeyParams with a fresh read from the device.
			ReadLayoutInfo(out HyKeyParams);
		}

		/// <summary>
		/// Save key global trigger
		/// </summary>
		/// <param name="checkIds"></param>
		public void SaveKeysGlobalTrigger(List<byte> checkIds)
		{
			// Sends ids in batches of 30. Keys switch to NORMAL with the current global travel
			// only when ret is true after the batches.
			bool ret = false;
			// An empty list sends nothing and leaves ret false, so nothing is saved.
			int count = checkIds.Count / MAX_NORMAL_COUNT;
			int remainder = checkIds.Count % MAX_NORMAL_COUNT;
			for (int j = 0; j < count; j++)
			{
				List<byte> ids = new List<byte>();
				for (int k = 0; k < MAX_NORMAL_COUNT; k++)
				{
					ids.Add(checkIds[(j * MAX_NORMAL_COUNT) + k]);
				}
				ret = HidDevice.SetSingleGlobalTrigger(ids);
			}

			if (remainder != 0)
			{
				List<byte> ids = new List<byte>();
				for (int j = 0; j < remainder; j++)
				{
					ids.Add(checkIds[j + (count * MAX_NORMAL_COUNT)]);
				}
				ret = HidDevice.SetSingleGlobalTrigger(ids);
			}

			if (ret)
			{
				foreach (HyKeyParam param in HyKeyParams)
				{
					foreach (var id in checkIds)
					{
						if (id == param.KeyId)
						{
							param.WorkMode = (byte)OHIDWorkModeParam.NORMAL;
							param.Global_Travel = KeySensitivities.Dt_dB;
						}
					}
				}

				SaveProfiles();
			}
		}

		/// <summary>
		/// Set Keys Single Trigger
		/// </summary>
		/// <param name="checkIds"></param>
		/// <param name="travel"></param>
		public void SaveKeysSingleTrigger(List<byte> checkIds, Int16 travel)
		{
			// Applies one single-trigger travel to all ids in batches of 15. The local low byte is
			// stored and SaveProfiles runs when ret is true.
			bool ret = false;
			int count = checkIds.Count / MAX_WRITE_TRIGGER_LEN;
			int remainder = checkIds.Count % MAX_WRITE_TRIGGER_LEN;
			for (int j = 0; j < count; j++)
			{
				List<byte> ids = new List<byte>();
				for (int k = 0; k < MAX_WRITE_TRIGGER_LEN; k++)
				{
					ids.Add(checkIds[j * MAX_WRITE_TRIGGER_LEN + k]);
				}
				ret = HidDevice.SetSingleTrigger(ids, travel);
			}

			if (remainder != 0)
			{
				List<byte> ids = new List<byte>();
				for (int j = 0; j < remainder; j++)
				{
					ids.Add(checkIds[j + (count * MAX_WRITE_TRIGGER_LEN)]);
				}
				ret = HidDevice.SetSingleTrigger(ids, travel);
			}

			if (ret)
			{
				foreach (HyKeyParam param in HyKeyParams)
				{
					foreach (var id in checkIds)
					{
						if (id == param.KeyId)
						{
							param.WorkMode = (byte)OHIDWorkModeParam.SINGLE;
							param.SingleTriggerTravel = (byte)(travel & 0xFF);
						}
					}
				}

				SaveProfiles();
			}
		}

		/// <summary>
		/// Get All keys which changed.
		/// </summary>
		/// <returns></returns>
		public List<string> GetAllChangeKeyString()
		{
			// Text of every key with its own trigger (single, DT or RT). A key is listed once for
			// each KeyUnit carrying its usage value.
			List<string> ret = new List<string>();
			foreach (HyKeyParam param in HyKeyParams)
			{
				if (param.WorkMode == (int)OHIDWorkModeParam.SINGLE || param.WorkMode == (int)OHIDWorkModeParam.DT
					|| param.WorkMode == (int)OHIDWorkModeParam.RT)
				{
					foreach (var unit in KeyUnitArray)
					{
						if (unit.Value == param.KeyId)
						{
							ret.Add(unit.KeyString);
						}
					}
				}
			}
			return ret;
		}

		/// <summary>
		/// Get Travel Mode
		/// </summary>
		/// <returns></returns>
		public void GetTravelMode()
		{
			// Byte 7 of the report decides the mode, as described on TravelMode.
			byte[] data = new byte[MAX_REPORT_LEN];
			if (HidDevice.GetTravelMode(ref data))
			{
				if (data[7] == 1)
				{
					TravelMode = 1;
				}
				else
				{
					TravelMode = 0;
				}
			}
		}

		/// <summary>
		/// Set Dynamic Travel
		/// </summary>
		/// <param name="open"></param>
		/// <param name="delay"></param>
		public void SetDynamicTravelStatues(bool open, byte delay)
		{
			// The enable flag is sent as 1 or 0 together with the delay byte.
			byte ucOpen = open ? (byte)1 : (byte)(0);
			HidDevice.SetKeyMonitor(ucOpen, delay);
		}

		/// <summary>
		/// Get Dynamic Travel
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public bool GetDynamicTravel(ref byte[] data)
		{
			// Fills data with the live travel readings from the device.
			return HidDevice.GetKeyTravel(ref data);
		}

		/// <summary>
		/// Send data to device by game type
		/// </summary>
		/// <param name="type"></param>
		public virtual void SetGameMode(ProfileType type)
		{
			// Leaving Normal for a game type first saves the current per-key travel into the
			// travel profile, so a later switch back to Normal can restore it.
			if (HyTravelProfileParam.GmType == ProfileType.Normal && type != ProfileType.Normal)
			{
				GetCurrentTravelInfo();
			}
			HyTravelProfileParam.GmType = type;
			if (type != ProfileType.Normal)
			{
				// The game profile comes from the type, with 1 selecting RT-V2 values and 0 the
				// older DT values.
				HyOHIDTravelProfile profile = new HyOHIDTravelProfile();
				if (IsRTTriggerV2)
				{
					profile = profile.GetGameProfile(type, 1);
				}
				else
				{
					profile = profile.GetGameProfile(type, 0);
				}

				// All keys with a per-key trigger go back to the global trigger before the game
				// profile's triggers are applied.
				List<byte> ids = new List<byte>();
				foreach (HyKeyParam param in HyKeyParams)
				{
					if (param.WorkMode == (int)OHIDWorkModeParam.SINGLE || param.WorkMode == (int)OHIDWorkModeParam.DT
						|| param.WorkMode == (int)OHIDWorkModeParam.RT)
					{
						ids.Add(param.KeyId);
					}
				}
				SaveKeysGlobalTrigger(ids);
				// isLoadProfile defaults to false, so the game triggers are not copied into
				// HyTravelProfileParam. That profile keeps the user's own settings.
				SaveTriggerParam(profile);
				SaveProfiles();
			}
			else
			{
				List<byte> ids = new List<byte>();
				foreach (HyKeyParam param in HyKeyParams)
				{
					if (param.WorkMode == (int)OHIDWorkModeParam.SINGLE || param.WorkMode == (int)OHIDWorkModeParam.DT
						|| param.WorkMode == (int)OHIDWorkModeParam.RT)
					{
						ids.Add(param.KeyId);
					}
				}
				SaveKeysGlobalTrigger(ids);
				// In Normal mode the saved per-key triggers are replayed, and the global
				// sensitivity is restored from the profile.
				SaveTriggerParam(HyTravelProfileParam);
				SetDBProfile(HyTravelProfileParam);
			}
			// The game type is persisted in every case.
			SaveTravelProfile();
		}

		/// <summary>
		/// Save TravelProfile  to device.
		/// </summary>
		public override void SaveTravelProfileToDevice()
		{
			// Either branch replays the stored game type through SetGameMode.
			if (HyTravelProfileParam.GmType == ProfileType.Normal)
			{
				SetGameMode(ProfileType.Normal);
			}
			else
			{
				SetGameMode(HyTravelProfileParam.GmType);
			}
		}

		/// <summary>
		/// Reset devive Travel profile to device defalut when profile is not on board.
		/// </summary>
		public override void ResetTravel()
		{
			// A null travel profile is left alone.
			if (HyTravelProfileParam != null)
			{
				HyTravelProfileParam.Reset();
				SaveTravelProfile();
			}
		}

		/// <summary>
		/// Set DB Profile
		/// </summary>
		/// <param name="HyTravelProfileParam"></param>
		public void SetDBProfile(HyOHIDTravelProfile HyTravelProfileParam)
		{
			// The parameter named HyTravelProfileParam hides the member of the same name, so both
			// sensitivity values come from the argument's GlobalTravel.
			KeySensitivities.Dt_dB = HyTravelProfileParam.GlobalTravel;
			KeySensitivities.Dt_RdB = HyTravelProfileParam.GlobalTravel;
			SetDeviceSensitivity();
		}

		/// <summary>
		/// Get Current Travel Information
		/// </summary>
		public void GetCurrentTravelInfo()
		{
			// Does nothing until both the layout and a travel profile exist.
			if (HyKeyParams == null || HyTravelProfileParam == null)
			{
				return;
			}

			// The key list is rebuilt from HyKeyParams: single keys as type 2 with trigger and
			// release, DT keys as type 1, and RT keys as type 1 with their init travel.
			HyTravelProfileParam.KeyTravelParams = new List<KeyTravelParam>();
			HyTravelProfileParam.GlobalTravel = KeySensitivities.Dt_dB;
			foreach (HyKeyParam param in HyKeyParams)
			{
				if (param.WorkMode == (int)OHIDWorkModeParam.SINGLE)
				{
					HyTravelProfileParam.KeyTravelParams.Add(new KeyTravelParam(param.KeyId, 2, param.SingleTriggerTravel, param.SingleReleaseTravel));
				}
				else if (param.WorkMode == (int)OHIDWorkModeParam.DT)
				{
					HyTravelProfileParam.KeyTravelParams.Add(new KeyTravelParam(param.KeyId, 1, param.QuickTriggerPressTravel, param.QuickTriggerReleaseTravel));
				}
				else if (param.WorkMode == (int)OHIDWorkModeParam.RT)
				{
					HyTravelProfileParam.KeyTravelParams.Add(new KeyTravelParam(param.KeyId, 1, param.QuickTriggerPressTravel, param.QuickTriggerReleaseTravel, param.InitTriggerTravel));
				}
			}
			SaveTravelProfile();
		}

		/// <summary>
		/// Maps each report-rate id to a number. Subclasses can supply a different table through
		/// DictHighSpeed.
		/// </summary>
		Dictionary<int, int> _dictHighSpeed = new Dictionary<int, int>
		{
			{(int)HyOHIDRateSpeed.HY_OHID_RATE_SPEED_LL,8000},
			{(int)HyOHIDRateSpeed.HY_OHID_RATE_SPEED_L,4000},
			{(int)HyOHIDRateSpeed.HY_OHID_RATE_SPEED_NORMAL,2000},
			{(int)HyOHIDRateSpeed.HY_OHID_RATE_SPEED_H,1000},
			{(int)HyOHIDRateSpeed.HY_OHID_RATE_SPEED_HH,500},
			{(int)HyOHIDRateSpeed.HY_OHID_RATE_SPEED_HHH,250},
			{(int)HyOHIDRateSpeed.HY_OHID_RATE_SPEED_HHHH,125},
		};

		public virtual Dictionary<int, int> DictHighSpeed
		{
			get
			{
				return _dictHighSpeed;
			}
		}

		/// <summary>
		/// Set report rate
		/// </summary>
		/// <param name="rateId"></param>
		/// <returns></returns>
		public bool SetReportRate(byte rateId)
		{
			// The rate id is passed to the device unchanged.
			return HidDevice.SetReportRate(rateId);
		}

		/// <summary>
		/// Read report rate
		/// </summary>
		/// <param name="rateId"></param>
		/// <returns></returns>
		public bool GetReportRate(ref byte rateId)
		{
			return HidDevice.GetReportRate(ref rateId);
		}

		/// <summary>
		/// Set to report test
		/// </summary>
		/// <returns></returns>
		public bool SetRateTest()
		{
			return HidDevice.SetRateTest();
		}

		public override bool GetProfiles()
		{
			// Startup sync. It loads macros, disk profiles and the travel profile, reads the
			// device's profiles, reconciles the two, then publishes the profile lists and
			// selection.
			bool ret = false;

			byte id = 0;

			SaveMacros();
			GetHardDiskProfile(out _obscProfiles);

			HyTravelProfileParam = new HyOHIDTravelProfile();
			GetTravelProfile(out HyTravelProfileParam);

			List<HyKeyParam> oldKeyParams = new List<HyKeyParam>();
			// This layout read is kept as oldKeyParams and put back at the end, because reading
			// each device profile below replaces HyKeyParams.
			ReadLayoutInfo(out HyKeyParams);
			if (null != HyKeyParams)
			{
				oldKeyParams = HyKeyParams;
			}

			if (IsSupportMultiProfiles)
			{
				// The device's active profile id is remembered so it can be restored after
				// visiting device profiles 0 to 3.
				ret = HidDevice.GetProfileId(ref id);
				for (byte i = 0; i < 4; i++)
				{
					// Each profile is made active and reloaded before GetMemorryProfile, so its
					// layout read reflects that profile.
					ret = HidDevice.SetProfileId(i);
					ret = HidDevice.ReloadProfile();

					ProfileBase profile;
					ret = GetMemorryProfile(i, out profile);
					if (ret)
					{
						bool isHardProfileExit = false;
						foreach (var hardProfile in _obscProfiles)
						{
							if (hardProfile.ID == i)
							{
								isHardProfileExit = true;
								// When the disk copy differs from the device, the disk copy wins:
								// it is written to the device and backed up again.
								if (!hardProfile.CompareProfileParam(profile))
								{
									ret = SetAllConfigByProfile(hardProfile);
									BackupHarddiskProfile(i, hardProfile);
								}
							}
						}

						// A device profile with no disk copy is added to the disk set.
						if (!isHardProfileExit)
						{
							_obscProfiles.Add(Clone<ProfileBase>(profile));
							BackupHarddiskProfile(profile.ID, profile);
						}
					}
				}
				// The original profile is made active again and sensitivity is re-read, followed
				// by HighPrecisionTimer.Delay2(1000).
				ret = HidDevice.SetProfileId(id);
				HidDevice.ReloadProfile();
				GetDeviceSensitivity();
				HighPrecisionTimer.Delay2(1000);
				HyKeyParams = oldKeyParams;
			}
			else
			{
				// Single-profile devices use slot 0. The disk copy is written to the device when
				// it differs, and the device profile seeds the disk set when the set is empty.
				ProfileBase profile;
				ret = GetMemorryProfile(0, out profile);
				if (ret)
				{
					if (_obscProfiles.Count == 0)
					{
						_obscProfiles.Add(Clone<ProfileBase>(profile));
						BackupHarddiskProfile(0, profile);
					}
					else
					{
						ProfileBase hardProfile = _obscProfiles[0];
						if (!hardProfile.CompareProfileParam(profile))
						{
							ret = SetAllConfigByProfile(hardProfile);
							BackupHarddiskProfile(0, hardProfile);
						}
					}
				}
			}
			// Both the working list and its backup are built from _obscProfiles through Clone.
			ObscProfiles = Clone<System.Collections.ObjectModel.ObservableCollection<ProfileBase>>(_obscProfiles);
			ObscProfileBackup = Clone<System.Collections.ObjectModel.ObservableCollection<ProfileBase>>(ObscProfiles);
			// The selection becomes the device's active id in multi-profile mode. In
			// single-profile mode it stays 0.
			_sel_profile_id = _proactiveSelProfileId = id;
			CheckMacroFunction();
			var collection = new System.Collections.ObjectModel.ObservableCollection<ProfileInfomation>();
			// Profile IDs are renumbered to list position, and the info list shown to the user is
			// rebuilt from them.
			for (int i = 0; i < ObscProfiles.Count; i++)
			{
				ObscProfiles[i].ID = i;
				ProfileInfomation infomation = new ProfileInfomation(i, ObscProfiles[i].ProfileId, ObscProfiles[i].Name);
				collection.Add(infomation);
			}
			ObscProfileInfo = collection;

			return ret;
		}

		/// <summary>
		/// Set Travelcalibration Mode
		/// </summary>
		/// <param name="mode"></param>
		/// <returns></returns>
		public bool SetTravelCalibrationMode(byte mode)
		{
			// Passes the calibration mode byte straight to the device.
			return HidDevice.SetMauslCalibrationMode(mode);
		}

		/// <summary>
		/// Get Travel Calibration Data
		/// </summary>
		/// <param name="bottom"></param>
		/// <param name="top"></param>
		/// <returns></returns>
		public bool GetTravelCalibrationData(ref int[] bottom, ref int[] top)
		{
			// Fills the bottom and top arrays with calibration readings from the device.
			return HidDevice.GetTravelAdjustData(ref bottom, ref top);
		}
	}
}
