/*
 * Builds the display data for one key label in a key layout view: its size and position,
 * background tint, tooltip offsets, a lock-icon size, and a localized Description/Context pair
 * describing what the key is bound to. A SetKeyLabelParam overload is the entry point. It copies
 * geometry and state from a KeyButtonParamBase, clears Context, calls GetContextDescription to
 * fill the text, and then decides WinLockImageSize from the keyboard's lock and Mac-mode flags.
 * GetContextDescription switches on the key's FunctionId and reads the bytes in keyParam.Data to
 * choose the localized strings. Property setters notify bindings, and a few of them also derive
 * other properties: IsCustom sets BackColor, and Unstorable sets the two tooltip offsets.
 */
using LangLibrary;
using System.Windows;
using System.Windows.Media;
using ToolLibrary;
using UiLibrary;

namespace BelteTor
{
	/// <summary>
	/// Every property raises a change notification by name, so a bound view picks up each value
	/// that the SetKeyLabelParam overloads and GetContextDescription assign.
	/// </summary>
	public class KeyLabelParam : LabelParamBase
	{
		/// <summary>
		/// Second line of label text, filled by GetContextDescription. SetKeyLabelParam sets it to
		/// "" beforehand, so any case that assigns nothing leaves it empty.
		/// </summary>
		private string _context;

		/// <summary>
		/// Localized category text for the key's function. Unlike Context, it is not cleared before
		/// GetContextDescription runs.
		/// </summary>
		private string _description;

		/// <summary>
		/// Color as a string, either "Transparent" or a "#AARRGGBB" value produced by the IsCustom
		/// setter.
		/// </summary>
		private string _backColor;

		private bool _isCustom;

		private double _cornerRadius;

		private double _borderThickness;

		/// <summary>
		/// Set only by the Unstorable setter, to 60 when Unstorable is true and 0 otherwise.
		/// </summary>
		private int _disableTipHigh;

		/// <summary>
		/// Derived in the Unstorable setter from Unstorable and whether PathData is null.
		/// </summary>
		private int _tipVerticalOffset;

		private bool _unstorable;

		private string _pathData;

		/// <summary>
		/// Either 0 or 20, chosen at the end of each SetKeyLabelParam overload when the device is
		/// an IKeyboard.
		/// </summary>
		private int _winLockImageSize;

		private Visibility _checkMarkVisibility;

		public Visibility CheckMarkVisibility
		{
			get
			{
				return _checkMarkVisibility;
			}
			set
			{
				// This is the only setter here that passes recursive: true to the base SetValue.
				SetValue(ref _checkMarkVisibility, value, recursive: true, "CheckMarkVisibility");
			}
		}

		public string Context
		{
			get
			{
				return _context;
			}
			set
			{
				SetValue(ref _context, value, recursive: false, "Context");
			}
		}

		public string Description
		{
			get
			{
				return _description;
			}
			set
			{
				SetValue(ref _description, value, recursive: false, "Description");
			}
		}

		public string BackColor
		{
			get
			{
				return _backColor;
			}
			set
			{
				SetValue(ref _backColor, value, recursive: false, "BackColor");
			}
		}

		public bool IsCustom
		{
			get
			{
				return _isCustom;
			}
			set
			{
				// Notification is raised only on a real change, but the code after this block runs
				// on every assignment.
				if (value != _isCustom)
				{
					_isCustom = value;
					NotifyPropertyChanged("IsCustom");
				}
				// BackColor is recomputed even when IsCustom is unchanged, so a change to the
				// theme color takes effect on the next assignment. The 0x60 alpha gives a partly
				// transparent tint. For example, a theme color of R=255, G=128, B=0 produces
				// "#60FF8000". False gives "Transparent".
				BackColor = (value ? string.Format("#60{0:X2}{1:X2}{2:X2}", CustomColor.COLOR_THEME.R, CustomColor.COLOR_THEME.G, CustomColor.COLOR_THEME.B) : "Transparent");
			}
		}

		public double CornerRadius
		{
			get
			{
				return _cornerRadius;
			}
			set
			{
				// This setter assigns and notifies directly, so a notification is raised even when
				// the value is the same.
				_cornerRadius = value;
				NotifyPropertyChanged("CornerRadius");
			}
		}

		public double BorderThickness
		{
			get
			{
				return _borderThickness;
			}
			set
			{
				SetValue(ref _borderThickness, value, recursive: false, "BorderThickness");
			}
		}

		public int DisableTipHigh
		{
			get
			{
				return _disableTipHigh;
			}
			set
			{
				SetValue(ref _disableTipHigh, value, recursive: false, "DisableTipHigh");
			}
		}

		public int TipVerticalOffset
		{
			get
			{
				return _tipVerticalOffset;
			}
			set
			{
				SetValue(ref _tipVerticalOffset, value, recursive: false, "TipVerticalOffset");
			}
		}

		public bool Unstorable
		{
			get
			{
				return _unstorable;
			}
			set
			{
				// The same pattern as IsCustom: notification only on a change, while the derived
				// values below are rewritten on every assignment.
				if (value != _unstorable)
				{
					_unstorable = value;
					NotifyPropertyChanged("Unstorable");
				}
				// PathData is read here, so it must be set before Unstorable for the offset to
				// reflect it. Both branches move the tip 10 further up when PathData is non-null.
				if (value)
				{
					// Worked values: with PathData null this gives DisableTipHigh 60 and offset
					// -74, and with PathData set it gives -84.
					DisableTipHigh = 60;
					TipVerticalOffset = ((PathData == null) ? (-74) : (-84));
				}
				else
				{
					// Worked values: with PathData null this gives DisableTipHigh 0 and offset
					// -64, and with PathData set it gives -74.
					DisableTipHigh = 0;
					TipVerticalOffset = ((PathData == null) ? (-64) : (-74));
				}
			}
		}

		public string PathData
		{
			get
			{
				return _pathData;
			}
			set
			{
				SetValue(ref _pathData, value, recursive: false, "PathData");
			}
		}

		public int WinLockImageSize
		{
			get
			{
				return _winLockImageSize;
			}
			set
			{
				SetValue(ref _winLockImageSize, value, recursive: false, "WinLockImageSize");
			}
		}

		/// <summary>
		/// Every label starts at 40 by 40 with a transparent background. CornerRadius and
		/// BorderThickness stay at 0 until a SetKeyLabelParam overload supplies nonzero values.
		/// </summary>
		public KeyLabelParam()
		{
			base.Width = 40;
			base.Height = 40;
			BackColor = "Transparent";
		}

		/// <summary>
		/// Configures a rectangular label with an optional corner radius. Geometry comes from
		/// points, text from GetContextDescription, and the lock-icon size from the device.
		/// </summary>
		public void SetKeyLabelParam(int id, KeyButtonParamBase keyParam, string keyStr, DeviceBase device, double radius, double borderThinkness, PointCollection points = null)
		{
			base.ID = id;
			// Exactly two points are needed, as opposite corners. Any other count or null keeps
			// the current Width, Height, Left and Top.
			if (points != null && points.Count == 2 && points.Count == 2)
			{
				// The two-point Rect constructor spans both points whatever their order, so
				// (50,10) and (10,40) give Left 10, Top 10, Width 40, Height 30.
				Rect rect = new Rect(points[0], points[1]);
				// The cast truncates, so a width of 39.7 becomes 39. Left and Top keep their
				// fractional part.
				base.Width = (int)rect.Width;
				base.Height = (int)rect.Height;
				base.Left = rect.Left;
				base.Top = rect.Top;
			}
			// A value of 0 means "keep the current value", so 0 can never be applied through this
			// call.
			if (radius != 0.0)
			{
				CornerRadius = radius;
			}
			if (borderThinkness != 0.0)
			{
				BorderThickness = borderThinkness;
			}
			// Assigning IsCustom also recomputes BackColor in its setter.
			IsCustom = keyParam.IsCustom;
			base.IsEnabled = keyParam.IsEnabled;
			base.Content = keyStr;
			// Context is cleared so that function cases that never set it show empty text.
			// Description is not cleared, so those cases keep whatever it held before.
			Context = "";
			GetContextDescription(keyParam, device);
			// Devices that are not IKeyboard leave WinLockImageSize unchanged. For keyboards the
			// icon is 20 only when IsWinLock is on and KeyId matches the mode: 99 in Mac mode, 98
			// otherwise. Every other case sets it to 0.
			IKeyboard keyboard = device as IKeyboard;
			if (keyboard != null)
			{
				if (!keyboard.IsWinLock)
				{
					WinLockImageSize = 0;
					return;
				}
				if (keyboard.IsMacMode)
				{
					// This tests the base KeyId property, not the id parameter assigned to ID
					// above.
					if (base.KeyId == 99)
					{
						WinLockImageSize = 20;
						return;
					}
					WinLockImageSize = 0;
					return;
				}
				if (base.KeyId == 98)
				{
					WinLockImageSize = 20;
					return;
				}
				WinLockImageSize = 0;
			}
		}

		/// <summary>
		/// Configures a label drawn from pathData instead of a corner radius. The rest follows the
		/// first overload step for step, including the lock-icon decision.
		/// </summary>
		public void SetKeyLabelParam(int id, KeyButtonParamBase keyParam, string keyStr, DeviceBase device, double borderThinkness, string pathData, PointCollection points = null)
		{
			base.ID = id;
			// PathData is assigned before anything else, so a later Unstorable assignment computes
			// its tooltip offset from it.
			PathData = pathData;
			if (points != null && points.Count == 2 && points.Count == 2)
			{
				Rect rect = new Rect(points[0], points[1]);
				base.Width = (int)rect.Width;
				base.Height = (int)rect.Height;
				base.Left = rect.Left;
				base.Top = rect.Top;
			}
			if (borderThinkness != 0.0)
			{
				BorderThickness = borderThinkness;
			}
			IsCustom = keyParam.IsCustom;
			base.IsEnabled = keyParam.IsEnabled;
			base.Content = keyStr;
			Context = "";
			GetContextDescription(keyParam, device);
			IKeyboard keyboard = device as IKeyboard;
			if (keyboard != null)
			{
				if (!keyboard.IsWinLock)
				{
					WinLockImageSize = 0;
					return;
				}
				if (keyboard.IsMacMode)
				{
					if (base.KeyId == 99)
					{
						WinLockImageSize = 20;
						return;
					}
					WinLockImageSize = 0;
					return;
				}
				if (base.KeyId == 98)
				{
					WinLockImageSize = 20;
					return;
				}
				WinLockImageSize = 0;
			}
		}

		/// <summary>
		/// Updates only identity, state, text and lock-icon size. Size, position, radius, border
		/// and PathData keep their current values.
		/// </summary>
		public void SetKeyLabelParam(int id, KeyButtonParamBase keyParam, string keyStr, DeviceBase device)
		{
			base.ID = id;
			IsCustom = keyParam.IsCustom;
			base.IsEnabled = keyParam.IsEnabled;
			base.Content = keyStr;
			Context = "";
			GetContextDescription(keyParam, device);
			IKeyboard keyboard = device as IKeyboard;
			if (keyboard != null)
			{
				if (!keyboard.IsWinLock)
				{
					WinLockImageSize = 0;
					return;
				}
				if (keyboard.IsMacMode)
				{
					if (base.KeyId == 99)
					{
						WinLockImageSize = 20;
						return;
					}
					WinLockImageSize = 0;
					return;
				}
				if (base.KeyId == 98)
				{
					WinLockImageSize = 20;
					return;
				}
				WinLockImageSize = 0;
			}
		}

		/// <summary>
		/// Sets Description and Context from keyParam.FunctionId and the bytes in keyParam.Data.
		/// The callers clear Context first. The Data indexes read here (up to Data[3]) assume the
		/// array is long enough for the chosen function.
		/// </summary>
		public void GetContextDescription(KeyButtonParamBase keyParam, DeviceBase device)
		{
			// FunctionId is converted to int and then to FunctionIndex. Values with no matching
			// case fall to the default branch.
			switch ((FunctionIndex)(int)keyParam.FunctionId)
			{
			case FunctionIndex.Off:
				Context = (Description = Language.GetText(LangKey.KeyOff));
				break;
			case FunctionIndex.MouseButton:
				Description = Language.GetText(LangKey.MouseButton);
				// Data[0] selects which mouse button name MouseBase returns.
				Context = MouseBase.GetMouseButtonString(keyParam.Data[0]);
				break;
			case FunctionIndex.DoubleClick:
				Description = Language.GetText(LangKey.MouseButton);
				Context = Language.GetText(LangKey.DoubleClick);
				break;
			case FunctionIndex.TurboButton:
				Description = Language.GetText(LangKey.TurboButton);
				Context = MouseBase.GetMouseButtonString(keyParam.Data[0]);
				break;
			case FunctionIndex.Wheel:
				Description = Language.GetText(LangKey.KeyWheel);
				// Only 255 means up. Every other byte, including 0, is shown as down.
				if (keyParam.Data[0] == byte.MaxValue)
				{
					Context = Language.GetText(LangKey.WheelUp);
				}
				else
				{
					Context = Language.GetText(LangKey.WheelDown);
				}
				break;
			case FunctionIndex.TurboWheel:
				Description = Language.GetText(LangKey.TurboWheel);
				if (keyParam.Data[0] == byte.MaxValue)
				{
					Context = Language.GetText(LangKey.WheelUp);
				}
				else
				{
					Context = Language.GetText(LangKey.WheelDown);
				}
				break;
			case FunctionIndex.Cursor:
			{
				Description = Language.GetText(LangKey.MouseDown);
				// Data[0..1] and Data[2..3] each form one signed 16-bit offset through
				// DataConvert.ByteToShort.
				int offsetX = DataConvert.ByteToShort(keyParam.Data[0], keyParam.Data[1]);
				int offsetY = DataConvert.ByteToShort(keyParam.Data[2], keyParam.Data[3]);
				// Only moves along one axis get a direction. A diagonal move or a zero offset
				// leaves Context as it was.
				if (offsetX == 0 && offsetY < 0)
				{
					Context = Language.GetText(LangKey.MoveUp);
				}
				else if (offsetX == 0 && offsetY > 0)
				{
					Context = Language.GetText(LangKey.MouseDown);
				}
				else if (offsetX < 0 && offsetY == 0)
				{
					Context = Language.GetText(LangKey.MoveLeft);
				}
				else if (offsetX > 0 && offsetY == 0)
				{
					Context = Language.GetText(LangKey.MoveRight);
				}
				break;
			}
			case FunctionIndex.TurboCursor:
			{
				Description = Language.GetText(LangKey.TurboCursor);
				int offsetX = DataConvert.ByteToShort(keyParam.Data[0], keyParam.Data[1]);
				int offsetY = DataConvert.ByteToShort(keyParam.Data[2], keyParam.Data[3]);
				if (offsetX == 0 && offsetY < 0)
				{
					Context = Language.GetText(LangKey.TurboCursorUp);
				}
				else if (offsetX == 0 && offsetY > 0)
				{
					Context = Language.GetText(LangKey.TurboCursorDown);
				}
				else if (offsetX < 0 && offsetY == 0)
				{
					Context = Language.GetText(LangKey.TurboCursorLeft);
				}
				else if (offsetX > 0 && offsetY == 0)
				{
					Context = Language.GetText(LangKey.TurboCursorRight);
				}
				break;
			}
			case FunctionIndex.CursorLineMode:
				Description = Language.GetText(LangKey.MouseRectifier);
				break;
			case FunctionIndex.HorizontalWheel:
				Description = Language.GetText(LangKey.HorizontalRoll);
				if (keyParam.Data[0] == 1)
				{
					Context = Language.GetText(LangKey.RightRoll);
				}
				else
				{
					Context = Language.GetText(LangKey.LeftRoll);
				}
				break;
			case FunctionIndex.CursorWheelMode:
				Description = Language.GetText(LangKey.MouseArea);
				break;
			case FunctionIndex.CursorGestureMode:
				Description = Language.GetText(LangKey.MouseKeyScenario);
				break;
			case FunctionIndex.CombineMouseKey:
				Description = Language.GetText(LangKey.MouseButton);
				break;
			case FunctionIndex.CombineKey:
			{
				// Data[0] is read as a bitmask of up to eight modifier flags. Data[1] and Data[2]
				// are key codes, where 0 means none.
				Context = "";
				Description = Language.GetText(LangKey.CombineKeys);
				bool showKeyNames = false;
				// With no modifiers and a nonzero Data[2], a shortcut name is tried first. If it
				// is "" or "NULL", the label falls back to the key names of Data[1] and, when
				// present, Data[2].
				if (keyParam.Data[0] == 0)
				{
					if (keyParam.Data[2] != 0)
					{
						Description = Language.GetText(LangKey.CustomApplication);
						Context = KeyButtonParamBase.GetShortcutName(keyParam.FunctionId, keyParam.Data);
					}
					if (Context == "" || Context == "NULL")
					{
						Description = Language.GetText(LangKey.CombineKeys);
						Context = $"{KeysOperator.GetKeyString(keyParam.Data[1])}";
						if (keyParam.Data[2] != 0)
						{
							Context = Context + " + " + $"{KeysOperator.GetKeyString(keyParam.Data[2])}";
						}
					}
				}
				else if (keyParam.Data[1] != 0)
				{
					Description = Language.GetText(LangKey.CustomApplication);
					Context = KeyButtonParamBase.GetShortcutName(keyParam.FunctionId, keyParam.Data);
					if (Context == "" || Context == "NULL")
					{
						showKeyNames = true;
					}
				}
				else
				{
					showKeyNames = true;
				}
				// The shortcut or plain-key text is kept, and the composition below is skipped.
				if (!showKeyNames)
				{
					break;
				}
				Description = Language.GetText(LangKey.CombineKeys);
				int funcID = 0;
				int modifiers = keyParam.Data[0];
				string keyText = "";
				// Each set bit i in the modifier mask adds the name of code 224 + i, in bit order,
				// joined by " + ". For example, a mask of 0x05 with Data[1]=4 and Data[2]=0 gives
				// name(224) + " + " + name(226) + " + " + name(4).
				for (int i = 0; i < 8; i++)
				{
					if ((1 & (modifiers >> i)) != 1)
					{
						continue;
					}
					switch (i)
					{
					case 0:
						funcID = 224;
						break;
					case 1:
						funcID = 225;
						break;
					case 2:
						funcID = 226;
						break;
					case 3:
						funcID = 227;
						break;
					case 4:
						funcID = 228;
						break;
					case 5:
						funcID = 229;
						break;
					case 6:
						funcID = 230;
						break;
					case 7:
						funcID = 231;
						break;
					}
					if (keyText == "")
					{
						keyText = $"{KeysOperator.GetKeyString((byte)funcID)}";
					}
					else
					{
						keyText = keyText + " + " + $"{KeysOperator.GetKeyString((byte)funcID)}";
					}
				}
				// The main keys are appended after the modifiers, so the label always lists
				// modifiers first.
				if (keyParam.Data[1] != 0)
				{
					keyText = keyText + " + " + $"{KeysOperator.GetKeyString(keyParam.Data[1])}";
				}
				if (keyParam.Data[2] != 0)
				{
					keyText = keyText + " + " + $"{KeysOperator.GetKeyString(keyParam.Data[2])}";
				}
				Context = keyText;
				break;
			}
			case FunctionIndex.PowerKeys:
				Description = Language.GetText(LangKey.PowerKeys);
				// The shortcut name is computed from FunctionId together with the whole Data
				// array.
				Context = KeyButtonParamBase.GetShortcutName(keyParam.FunctionId, keyParam.Data);
				break;
			case FunctionIndex.TurboKey:
			{
				// The same byte layout as CombineKey: Data[0] is the modifier mask, and Data[1]
				// and Data[2] are key codes.
				Description = Language.GetText(LangKey.StrAutoPress);
				bool showKeyNames = false;
				// With no modifiers, the label is the name of Data[1]. Composition is used only
				// when that name is empty.
				if (keyParam.Data[0] == 0)
				{
					Context = $"{KeysOperator.GetKeyString(keyParam.Data[1])}";
					if (Context == "")
					{
						showKeyNames = true;
					}
				}
				else if (keyParam.Data[1] != 0)
				{
					Description = Language.GetText(LangKey.CustomApplication);
					Context = KeyButtonParamBase.GetShortcutName(keyParam.FunctionId, keyParam.Data);
					if (Context == "" || Context == "NULL")
					{
						showKeyNames = true;
					}
				}
				else if (device is IJmKbdMulitiHighFunction)
				{
					if ((device as IJmKbdMulitiHighFunction).IsSupportKeyTurbo)
					{
						byte keycode = 0;
						switch (keyParam.Data[0])
						{
						case 1:
							keycode = 224;
							break;
						case 2:
							keycode = 225;
							break;
						case 4:
							keycode = 226;
							break;
						case 8:
							keycode = 227;
							break;
						case 16:
							keycode = 228;
							break;
						case 32:
							keycode = 229;
							break;
						case 64:
							keycode = 230;
							break;
						case 128:
							keycode = 231;
							break;
						}
						Context = $"{KeysOperator.GetKeyString(keycode)}";
					}
				}
				else
				{
					showKeyNames = true;
				}
				// Composition runs only for the fallback cases marked above, and then Description
				// switches to the combine-keys text.
				if (!showKeyNames)
				{
					break;
				}
				Description = Language.GetText(LangKey.CombineKeys);
				int funcID = 0;
				int modifiers = keyParam.Data[0];
				string keyText = "";
				for (int j = 0; j < 8; j++)
				{
					if ((1 & (modifiers >> j)) != 1)
					{
						continue;
					}
					switch (j)
					{
					case 0:
						funcID = 224;
						break;
					case 1:
						funcID = 225;
						break;
					case 2:
						funcID = 226;
						break;
					case 3:
						funcID = 227;
						break;
					case 4:
						funcID = 228;
						break;
					case 5:
						funcID = 229;
						break;
					case 6:
						funcID = 230;
						break;
					case 7:
						funcID = 231;
						break;
					}
					if (keyText == "")
					{
						keyText = $"{KeysOperator.GetKeyString((byte)funcID)}";
					}
					else
					{
						keyText = keyText + " + " + $"{KeysOperator.GetKeyString((byte)funcID)}";
					}
				}
				if (keyParam.Data[1] != 0)
				{
					keyText = keyText + " + " + $"{KeysOperator.GetKeyString(keyParam.Data[1])}";
				}
				if (keyParam.Data[2] != 0)
				{
					keyText = keyText + " + " + $"{KeysOperator.GetKeyString(keyParam.Data[2])}";
				}
				Context = keyText;
				break;
			}
			case FunctionIndex.MediaKeys:
			{
				Description = Language.GetText(LangKey.StrMediaKeys);
				// Two bytes form a big-endian code. For example, Data[0]=0x01 and Data[1]=0x94
				// give 404, and Data[0]=0xFF and Data[1]=0x01 give 65281.
				int mediaCode = (keyParam.Data[0] << 8) | keyParam.Data[1];
				// These first three codes are shown by shortcut name under the custom-application
				// description. All later codes keep the media-keys description unless code 2
				// overrides it.
				if (404 == mediaCode)
				{
					Description = Language.GetText(LangKey.CustomApplication);
					Context = KeyButtonParamBase.GetShortcutName(keyParam.FunctionId, keyParam.Data);
				}
				else if (547 == mediaCode)
				{
					Description = Language.GetText(LangKey.CustomApplication);
					Context = KeyButtonParamBase.GetShortcutName(keyParam.FunctionId, keyParam.Data);
				}
				else if (545 == mediaCode)
				{
					Description = Language.GetText(LangKey.CustomApplication);
					Context = KeyButtonParamBase.GetShortcutName(keyParam.FunctionId, keyParam.Data);
				}
				else if (394 == mediaCode)
				{
					Context = Language.GetText(LangKey.MemCalculator);
				}
				else if (402 == mediaCode)
				{
					Context = Language.GetText(LangKey.ControlPanel);
				}
				else if (233 == mediaCode)
				{
					Context = Language.GetText(LangKey.MemVolumeUp);
				}
				else if (234 == mediaCode)
				{
					Context = Language.GetText(LangKey.MemVolumeDown);
				}
				else if (226 == mediaCode)
				{
					Context = Language.GetText(LangKey.MemMute);
				}
				else if (205 == mediaCode)
				{
					Context = Language.GetText(LangKey.MemPlayPause);
				}
				else if (183 == mediaCode)
				{
					Context = Language.GetText(LangKey.MemStop);
				}
				else if (182 == mediaCode)
				{
					Context = Language.GetText(LangKey.MemPreviousTrack);
				}
				else if (181 == mediaCode)
				{
					Context = Language.GetText(LangKey.MemNextTrack);
				}
				else if (111 == mediaCode)
				{
					Context = Language.GetText(LangKey.MemRefresh);
				}
				else if (112 == mediaCode)
				{
					Context = Language.GetText(LangKey.MemStop2);
				}
				else if (404 == mediaCode)
				{
					Context = Language.GetText(LangKey.EMailClient);
				}
				else if (65281 == mediaCode)
				{
					Context = Language.GetText(LangKey.MemBrowserBack);
				}
				else if (65282 == mediaCode)
				{
					Context = Language.GetText(LangKey.MemBrowserForward);
				}
				else if (65283 == mediaCode)
				{
					Context = Language.GetText(LangKey.MemBrowserHome);
				}
				else if (550 == mediaCode)
				{
					Context = Language.GetText(LangKey.MemNextTrack);
				}
				else if (387 == mediaCode)
				{
					Context = Language.GetText(LangKey.MemComputer);
				}
				else if (671 == mediaCode)
				{
					Context = Language.GetText(LangKey.KeyPageDown);
				}
				else if (674 == mediaCode)
				{
					Context = Language.GetText(LangKey.KeyPageUp);
				}
				else if (2 == mediaCode)
				{
					if (device is HyOHIDDevice)
					{
						Description = Language.GetText(LangKey.StrVendorKey);
						Context = Language.GetText(LangKey.StrVendorKey);
					}
					else
					{
						Context = Language.GetText(LangKey.StrReserved);
					}
				}
				else
				{
					Context = Language.GetText(LangKey.StrReserved);
				}
				break;
			}
			case FunctionIndex.VendorKey:
				// Data[0] alone selects the label. Values 64 and 77 share one label, 163 to 165
				// are phone keys, and anything else is reserved.
				if (keyParam.Data[0] == 64 || keyParam.Data[0] == 77)
				{
					Description = Language.GetText(LangKey.StrVendorKey);
					Context = Language.GetText(LangKey.SnipingKey);
				}
				else if (keyParam.Data[0] == 163)
				{
					Description = Language.GetText(LangKey.PhoneKey);
					Context = Language.GetText(LangKey.PhoneAnswerKey);
				}
				else if (keyParam.Data[0] == 164)
				{
					Description = Language.GetText(LangKey.PhoneKey);
					Context = Language.GetText(LangKey.PhoneHangUpKey);
				}
				else if (keyParam.Data[0] == 165)
				{
					Description = Language.GetText(LangKey.PhoneKey);
					Context = Language.GetText(LangKey.PhoneMuteKey);
				}
				else
				{
					Description = Language.GetText(LangKey.StrVendorKey);
					Context = Language.GetText(LangKey.StrReserved);
				}
				break;
			case FunctionIndex.MacroType1:
			{
				// Big-endian from Data[1] and Data[2], so 0x01 and 0x02 give 258, which is shown
				// in the description's parentheses. The key's Name becomes the Context.
				int macroNumber = (keyParam.Data[1] << 8) | keyParam.Data[2];
				Description = $"{Language.GetText(LangKey.SetMacro)}({Language.GetText(LangKey.AdvancedSettingMacroMode)}:{macroNumber})";
				Context = keyParam.Name;
				break;
			}
			case FunctionIndex.MacroType2:
				Description = $"{Language.GetText(LangKey.SetMacro)}({Language.GetText(LangKey.AdvancedSettingMacroMousePress)})";
				Context = keyParam.Name;
				break;
			case FunctionIndex.MacroType3:
				Description = $"{Language.GetText(LangKey.SetMacro)}({Language.GetText(LangKey.AdvancedSettingMacroMouseClick)})";
				Context = keyParam.Name;
				break;
			case FunctionIndex.MacroType4:
				Description = $"{Language.GetText(LangKey.SetMacro)}({Language.GetText(LangKey.AdvancedSettingMacroMouseRelease)})";
				Context = keyParam.Name;
				break;
			case FunctionIndex.DpiStageUp:
			case FunctionIndex.DpiStageDown:
			case FunctionIndex.DpiStageN:
			case FunctionIndex.DpiStageCycleUp:
			case FunctionIndex.DpiStageCycleDown:
				Description = Language.GetText(LangKey.DpiSwitchStage);
				break;
			case FunctionIndex.DpiOTF1:
			case FunctionIndex.DpiOTF2:
				Description = Language.GetText(LangKey.KeyDpiButton);
				break;
			case FunctionIndex.ProfileUp:
				Description = Language.GetText(LangKey.StrSwitchProfile);
				Context = Language.GetText(LangKey.StrSwitchToUpward);
				break;
			case FunctionIndex.ProfileDown:
				Description = Language.GetText(LangKey.StrSwitchProfile);
				Context = Language.GetText(LangKey.StrSwitchDown);
				break;
			case FunctionIndex.ProfileN:
				Description = Language.GetText(LangKey.StrSwitchProfile);
				// The profile's name is taken from keyParam.Name and wrapped in double quotes
				// after the localized prefix.
				Context = $"{Language.GetText(LangKey.StrSwitchToProfile)}\"{keyParam.Name}\"";
				break;
			case FunctionIndex.ProfileCycleUp:
				Description = Language.GetText(LangKey.StrSwitchProfile);
				Context = Language.GetText(LangKey.StrSwitchUpWithCycle);
				break;
			case FunctionIndex.ProfileCycleDown:
				Description = Language.GetText(LangKey.StrSwitchProfile);
				Context = Language.GetText(LangKey.StrSwitchDownWithCycle);
				break;
			case FunctionIndex.BrightnessUp:
				Context = (Description = Language.GetText(LangKey.BrightnessUp));
				break;
			case FunctionIndex.BrightnessStageUp:
				Context = (Description = Language.GetText(LangKey.BrightnessUp));
				break;
			case FunctionIndex.BrightnessCycleUp:
				Context = (Description = Language.GetText(LangKey.BrightnessUpWithLoop));
				break;
			case FunctionIndex.BrightnessDown:
				Context = (Description = Language.GetText(LangKey.BrightnessDown));
				break;
			case FunctionIndex.BrightnessStageDown:
				Context = (Description = Language.GetText(LangKey.BrightnessDown));
				break;
			case FunctionIndex.BrightnessCycleDown:
				Context = (Description = Language.GetText(LangKey.BrightnessDownWithLoop));
				break;
			case FunctionIndex.LightingMode:
				Description = Language.GetText(LangKey.LightingEffects);
				if (keyParam.Data[0] == 0)
				{
					Context = Language.GetText(LangKey.LightingModeSwitchModesReverse);
				}
				break;
			case FunctionIndex.USBSpeed:
				Context = (Description = Language.GetText(LangKey.PollingRate));
				break;
			case FunctionIndex.Controller:
				Description = "Controller";
				break;
			case FunctionIndex.Digitizer:
				Context = (Description = Language.GetText(LangKey.KeyDigitizer));
				break;
			case FunctionIndex.Program:
				Description = Language.GetText(LangKey.StartApp);
				Context = keyParam.Name;
				break;
			case FunctionIndex.Website:
				Description = Language.GetText(LangKey.OpenWebsite);
				Context = keyParam.Context;
				break;
			case FunctionIndex.AIButton:
				Description = Language.GetText(LangKey.KeyAIFunction);
				Context = keyParam.Context;
				break;
			case FunctionIndex.Text:
				Description = Language.GetText(LangKey.StrInputText);
				Context = keyParam.Name;
				break;
			case FunctionIndex.Focus:
				Description = Language.GetText(LangKey.CustomApplication);
				Context = KeyButtonParamBase.GetShortcutName(keyParam.FunctionId, keyParam.Data);
				break;
			case FunctionIndex.DialRotation:
				Description = Language.GetText(LangKey.StrDialButtonSetting);
				Context = Language.GetText(LangKey.LroDialRotation);
				break;
			case FunctionIndex.DialButton:
				Description = Language.GetText(LangKey.StrDialButtonSetting);
				Context = Language.GetText(LangKey.LroDialPushButton);
				break;
			case FunctionIndex.BlueToothPair:
				Description = Language.GetText(LangKey.BlueToothKeyText);
				// Data[0] is zero-based, so a value of 0 shows as channel 1.
				Context = $"{Language.GetText(LangKey.BlueToothKeyText)}{keyParam.Data[0] + 1}";
				break;
			case FunctionIndex.WirelessPair:
				// Only 0 and 1 are recognised. Any other value leaves Description from before and
				// Context empty.
				if (keyParam.Data[0] == 0)
				{
					Context = (Description = Language.GetText(LangKey.WireKeyText));
				}
				else if (keyParam.Data[0] == 1)
				{
					Context = (Description = Language.GetText(LangKey.WirelessKeyText));
				}
				break;
			case FunctionIndex.SettingReset:
				Context = (Description = Language.GetText(LangKey.RestoreDefaults));
				break;
			case FunctionIndex.WinMacSwitch:
				// Data[1] values 1 and 2 add a lock-key text. Otherwise both fields show the
				// switch text.
				if (keyParam.Data[1] == 1)
				{
					Description = Language.GetText(LangKey.WinMacKeyText);
					Context = Language.GetText(LangKey.StrNumLockKeyText);
				}
				else if (keyParam.Data[1] == 2)
				{
					Description = Language.GetText(LangKey.WinMacKeyText);
					Context = Language.GetText(LangKey.StrCapsLockKeyText);
				}
				else
				{
					Context = (Description = Language.GetText(LangKey.WinMacKeyText));
				}
				break;
			case FunctionIndex.ShowBatteryLevel:
				Context = (Description = Language.GetText(LangKey.StrQueryBatteryLevel));
				break;
			case FunctionIndex.LockWin:
				Context = (Description = Language.GetText(LangKey.StrLockWinRegedit));
				break;
			case FunctionIndex.LightingSpeed:
				Description = Language.GetText(LangKey.LightingEffects);
				// Text is given only when Data[0] is 0, with Data[1] choosing increase (0) or
				// decrease (1). Other combinations leave Context empty.
				if (keyParam.Data[0] == 0)
				{
					if (keyParam.Data[1] == 0)
					{
						Context = Language.GetText(LangKey.SpeedInc);
					}
					else if (1 == keyParam.Data[1])
					{
						Context = Language.GetText(LangKey.SpeedDec);
					}
				}
				break;
			case FunctionIndex.LightingDirection:
				Description = Language.GetText(LangKey.LightingEffects);
				if (keyParam.Data[0] == 0)
				{
					if (keyParam.Data[1] == 0)
					{
						Context = Language.GetText(LangKey.FavorDirection);
					}
					else if (1 == keyParam.Data[1])
					{
						Context = Language.GetText(LangKey.FavorDirection);
					}
				}
				break;
			case FunctionIndex.LightingModeV2:
				// Data[0] equal to 1 selects the lighting-effects description, and any other value
				// selects color mode. Data[1] chooses between stepping (0) and looping, and
				// Data[2] chooses between upward (0) and the other direction.
				Description = ((1 != keyParam.Data[0]) ? Language.GetText(LangKey.ColorMode) : Language.GetText(LangKey.LightingEffects));
				if (keyParam.Data[1] == 0)
				{
					if (keyParam.Data[2] == 0)
					{
						Context = Language.GetText(LangKey.LightingModeSwitchModesUpward);
						break;
					}
					Context = Language.GetText(LangKey.LightingModeSwitchModes);
				}
				else if (keyParam.Data[2] == 0)
				{
					Context = Language.GetText(LangKey.LightingModeSwitchModesUpwardLoop);
				}
				else
				{
					Context = Language.GetText(LangKey.LightingModeSwitchModesLoop);
				}
				break;
			case FunctionIndex.BrightnessAdjust:
				// Data[0] values 1 and 2 pick the lighting description, or lighting plus color
				// mode. Other values mean color mode. Data[1] nonzero means a brightness loop, and
				// otherwise Data[2] picks up (0) or down.
				if (1 == keyParam.Data[0])
				{
					Description = Language.GetText(LangKey.LightingEffects);
				}
				else if (2 == keyParam.Data[0])
				{
					Description = $"{Language.GetText(LangKey.LightingEffects)} + {Language.GetText(LangKey.ColorMode)}";
				}
				else
				{
					Description = Language.GetText(LangKey.ColorMode);
				}
				if (keyParam.Data[1] == 0)
				{
					if (keyParam.Data[2] == 0)
					{
						Context = Language.GetText(LangKey.BrightnessUp);
						break;
					}
					Context = Language.GetText(LangKey.BrightnessDown);
				}
				else
				{
					Context = Language.GetText(LangKey.BrightnessLoop);
				}
				break;
			case FunctionIndex.LightingColorAdjustV2:
				Description = ((1 != keyParam.Data[0]) ? Language.GetText(LangKey.ColorMode) : Language.GetText(LangKey.LightingEffects));
				// Data[1]=0 chooses random color (Data[2]=0) or stepping. 255 means full color,
				// and any other value means looping through colors.
				if (keyParam.Data[1] == 0)
				{
					if (keyParam.Data[2] == 0)
					{
						Context = Language.GetText(LangKey.RandomColor);
						break;
					}
					Context = Language.GetText(LangKey.LightingSwitchColorInc);
				}
				else if (keyParam.Data[1] == 255)
				{
					Context = Language.GetText(LangKey.FullColorMode);
				}
				else
				{
					Context = Language.GetText(LangKey.LightingSwitchColorLoop);
				}
				break;
			case FunctionIndex.HighPerformanceStatus:
				Description = (Context = Language.GetText(LangKey.HighPerformanceEnter));
				break;
			case FunctionIndex.SnapShot:
				Description = (Context = Language.GetText(LangKey.SnapShotDesc));
				break;
			case FunctionIndex.ReportRateChange:
				Description = (Context = Language.GetText(LangKey.StrReportRateChange));
				break;
			case FunctionIndex.QueryBattery:
				Description = (Context = Language.GetText(LangKey.StrBattery));
				break;
			case FunctionIndex.SwitchLayout:
				// Data[2] values 0, 1 and 2 pick a lock-key text. Larger values leave Description
				// unchanged and Context empty.
				if (keyParam.Data[2] == 0)
				{
					Description = (Context = Language.GetText(LangKey.StrNumLockKeyText));
				}
				else if (keyParam.Data[2] == 1)
				{
					Description = (Context = Language.GetText(LangKey.StrCapsLockKeyText));
				}
				else if (keyParam.Data[2] == 2)
				{
					Description = (Context = Language.GetText(LangKey.StrScrollLockKeyText));
				}
				break;
			case FunctionIndex.CheckRGB:
				Description = (Context = Language.GetText(LangKey.StrCheckRGB));
				break;
			case FunctionIndex.StripMode:
				Description = (Context = Language.GetText(LangKey.StrStripMode));
				break;
			case FunctionIndex.SwitchParam:
				// Data[0] from 1 to 4 selects an action text, and anything else shows as
				// undefined.
				if (keyParam.Data[0] == 1)
				{
					Description = (Context = Language.GetText(LangKey.StrStartCalibration));
				}
				else if (keyParam.Data[0] == 2)
				{
					Description = (Context = Language.GetText(LangKey.StrEndCalibration));
				}
				else if (keyParam.Data[0] == 3)
				{
					Description = (Context = Language.GetText(LangKey.StrSwitchToLayout));
				}
				else if (keyParam.Data[0] == 4)
				{
					Description = (Context = Language.GetText(LangKey.StrDeviceVersionQuery));
				}
				else
				{
					Context = (Description = Language.GetText(LangKey.StrUndefined));
				}
				break;
			case FunctionIndex.RFTest:
				Description = (Context = Language.GetText(LangKey.StrRFTest));
				break;
			case FunctionIndex.QuickScan:
				Description = (Context = Language.GetText(LangKey.StrQuickScan));
				break;
			case FunctionIndex.GameMode:
				Description = (Context = Language.GetText(LangKey.StrGameMode));
				break;
			case FunctionIndex.GamingMode:
				Description = (Context = Language.GetText(LangKey.StrGameMode));
				break;
			case FunctionIndex.PollingRateSwitch:
				Description = (Context = Language.GetText(LangKey.StrReportRateChange));
				break;
			case FunctionIndex.WhiteLedTest:
				Description = (Context = Language.GetText(LangKey.FullColorMode));
				break;
			case FunctionIndex.TempLedStatic:
				Description = (Context = Language.GetText(LangKey.TempLedStatic));
				break;
			case FunctionIndex.LockFn:
				Description = (Context = Language.GetText(LangKey.LockFn));
				break;
			case FunctionIndex.LcdBrightnessDown:
				Description = (Context = Language.GetText(LangKey.LcdBrightnessDown));
				break;
			case FunctionIndex.LcdBrightnessUp:
				Description = (Context = Language.GetText(LangKey.LcdBrightnessUp));
				break;
			case FunctionIndex.LcdSwitch:
				Description = (Context = Language.GetText(LangKey.LcdSwitch));
				break;
			case FunctionIndex.LcdOperate:
				Description = Language.GetText(LangKey.LcdOperate);
				// Data[0] from 0 to 4 picks the operation. Other values leave Context empty under
				// the LCD description.
				if (keyParam.Data[0] == 0)
				{
					Context = Language.GetText(LangKey.LcdOperatePlayPause);
				}
				else if (keyParam.Data[0] == 1)
				{
					Context = Language.GetText(LangKey.LcdOperateNext);
				}
				else if (keyParam.Data[0] == 2)
				{
					Context = Language.GetText(LangKey.LcdOperatePre);
				}
				else if (keyParam.Data[0] == 3)
				{
					Context = Language.GetText(LangKey.LcdOperateStop);
				}
				else if (keyParam.Data[0] == 4)
				{
					Context = Language.GetText(LangKey.LcdOperateProgress);
				}
				break;
			case FunctionIndex.SOCDSwicth:
				Context = (Description = Language.GetText(LangKey.StrMouseKeyConflict));
				break;
			case FunctionIndex.MechanicalShaftSOCD:
				// On a JmKeyboard the label lists the two key codes in Data[1] and Data[2]. On
				// other devices Data[0] from 0 to 3 is shown as stage 1 to 4, and other values
				// leave Context empty.
				if (device is JmKeyboard)
				{
					Description = Language.GetText(LangKey.StrMouseKeyConflict);
					Context = Language.GetText(LangKey.MiddleStage1) + "：" + KeysOperator.GetKeyString(keyParam.Data[1]) + " + " + KeysOperator.GetKeyString(keyParam.Data[2]);
				}
				else
				{
					Description = Language.GetText(LangKey.StrMouseKeyConflict);
					if (keyParam.Data[0] == 0)
					{
						Context = Language.GetText(LangKey.MiddleStage1) + "1";
						break;
					}
					if (keyParam.Data[0] == 1)
					{
						Context = Language.GetText(LangKey.MiddleStage1) + "2";
						break;
					}
					if (keyParam.Data[0] == 2)
					{
						Context = Language.GetText(LangKey.MiddleStage1) + "3";
						break;
					}
					if (keyParam.Data[0] == 3)
					{
						Context = Language.GetText(LangKey.MiddleStage1) + "4";
						break;
					}
				}
				break;
			case FunctionIndex.MapleStoryGameMode:
				Description = Language.GetText(LangKey.StrGameMode);
				Context = Language.GetText(LangKey.HighPerformanceMapleStory);
				break;
			case FunctionIndex.SpecialFunction:
				// Only Data[0]=0 with Data[1]=1 is labelled. Any other combination leaves
				// Description from before and Context empty.
				if (keyParam.Data[0] != 0)
				{
					break;
				}
				if (keyParam.Data[1] == 1)
				{
					Description = (Context = Language.GetText(LangKey.StrExtendMouseReport));
				}
				break;
			// Unknown function values set both fields to the undefined text, so the previous
			// Description is overwritten here.
			default:
				Context = (Description = Language.GetText(LangKey.StrUndefined));
				break;
			}
		}
	}
}
