/*
 * Base class for HID keyboard and mouse devices that talk to hardware through a HyUsbHidDeviceOHID
 * handle. The constructor that takes a device object runs Initialize, which may query the device
 * mode, reads the serial number and firmware version, and decides whether CreateDataDirectory will
 * build per-device folders. CreateDataDirectory sets profileDirectory and macroDirectory, which
 * the travel-profile XML and disk-macro readers later use. GetProfiles reconciles disk profiles
 * with each device memory slot, with the disk copy winning. SaveMacros fills _finalMacros, which
 * the macro id, address and name lookups read. Virtual members with empty or false bodies are
 * meant to be overridden by concrete models.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using ToolLibrary;
using UsbHidDevice;

namespace BelteTor
{
    /// <summary>
    /// Holds the shared state for one attached device: the HID handle, the profile lists inherited
    /// from DeviceBase, the travel profile, the key layout and the macro table taken from disk.
    /// </summary>
    public class HyOHIDDeviceBase : DeviceBase
    {
        #region 构造函数

        /// <summary>
        /// Sets only the firmware type and leaves HidDevice null, so every method that checks
        /// HidDevice skips its device work on such an instance.
        /// </summary>
        public HyOHIDDeviceBase()
        {
            FwType = FirmwareType.HyOHID;
        }

        /// <param name="vid"></param>
        /// <param name="pid"></param>
        public HyOHIDDeviceBase(ushort vid, ushort pid) : base(vid, pid)
        {
            FwType = FirmwareType.HyOHID;
        }
        /// <summary>
        /// Does not set FwType itself; Initialize does, and it also binds HidDevice and talks to
        /// the hardware, so building this object blocks for at least half a second.
        /// </summary>
        public HyOHIDDeviceBase(ushort vid, ushort pid, object deviceObject) : base(vid, pid, deviceObject)
        {
            Initialize(deviceObject);
        }

        #endregion
        #region Properties
        /// <summary>
        /// These accessors expose the per-key arrays below; the arrays are sized to MAX_KEY and
        /// this class never fills them.
        /// </summary>
        public uint KeyButtonCount { get => _keyButtonCount; set => _keyButtonCount = value; }
        public byte[] KeyButtonIdList { get => _keyButtonIdList; set => _keyButtonIdList = value; }
        public bool[] KeyFnState { get => _keyFnState; set => _keyFnState = value; }
        public bool[] IsPressed { get => _isPressed; set => _isPressed = value; }
        private uint _keyButtonCount;
        #endregion

        #region 基础数据
        /// <summary>
        /// MAX_KEY sizes the per-key arrays and the profile id buffer that GetProfileIdList hands
        /// to the device.
        /// </summary>
        protected const int MAX_KEY = 256;
        protected const int MAX_PARAM_COUNT = 4;
        private byte[] _keyButtonIdList = new byte[MAX_KEY];
        private bool[] _keyFnState = new bool[MAX_KEY];
        private bool[] _isPressed = new bool[MAX_KEY];
        public override string FwUpdateTool => "LANBERIO_Device_FirmwareUpdater_OHID.exe";

        private const int INFO_ID_LAYOUT = 1;
        private const int INFO_ID_TYPE = 2;
        private const int INFO_ID_INDEX = 3;
        private const int INFO_ID_FW_SIZE = 5;
        private const int INFO_ID_RUN_MODE = 6;
        private const int INFO_ID_SN = 7;
        private const int INFO_ID_FW_VER = 25;
        private const int INFO_ID_TIME = 43;
        private const int INFO_SIZE = 17;
        public const int MAX_READ_LEN = 12;

        /// <summary>
        /// Created by GetProfiles from TravelProfile.xml, reset to ProfileType.Normal on every
        /// profile switch, and written back by the parameterless SaveTravelProfile.
        /// </summary>
        public HyOHIDTravelProfile HyTravelProfileParam;
        /// <summary>
        /// Rebuilt by ReadLayoutInfo on reset, on profile switch and in GetProfiles; the base
        /// ReadLayoutInfo leaves it as an empty list.
        /// </summary>
        public List<HyKeyParam> HyKeyParams;
        #endregion
        #region OHID Key Data

        protected const int MAX_REGION = 256;
        /// <summary>
        /// Number of consecutive failed block reads that ReadMemorryMacros_Backup tolerates before
        /// it gives up; a successful read resets the count.
        /// </summary>
        protected const int RETRY_TIME = 5;
        /// <summary>
        /// Set only in Initialize; CreateDataDirectory returns it and builds folders only when it
        /// is true.
        /// </summary>
        private bool _isSNReady;
        /// <summary>
        /// Bound by Initialize through an "as" cast, so it stays null when the device object is
        /// another type.
        /// </summary>
        public HyUsbHidDeviceOHID HidDevice;

        protected static int HID_FK_ID_FN = 0 << 8;
        protected static int HID_FK_ID_SYS = 1 << 8;
        protected static int HID_FK_ID_RGB = 2 << 8;
        protected static int HID_FK_ID_MODE = 3 << 8;
        protected static int HID_UT_ID_FK = 0xF000;
        /// <summary>
        /// Packs a function-key code into 16 bits: 0xF000 in the top nibble, the group id in bits 8
        /// to 11, the code in the low byte; for example the RGB group (0x200) with code 0x01 gives
        /// 0xF201.
        /// </summary>
        protected static int HID_FK_CODE(int hidFkId, int code )
        {
            return HID_UT_ID_FK | (hidFkId & 0xF00) | (code & 0xFF);
        }
        /// <summary>
        /// Each of these accessors recomputes its code through HID_FK_CODE on every read;
        /// HID_FK_FN1 is 0xF000 | 0x000 | 0x01 = 0xF001, the same value MediaKeyMap stores for
        /// usage 0x01.
        /// </summary>
        protected static int HID_FK_FN0 => HID_FK_CODE(HID_FK_ID_FN, 0x00);
        protected static int HID_FK_FN1 => HID_FK_CODE(HID_FK_ID_FN, 0x01);

        protected static int HID_FK_SYS_FACTORY => HID_FK_CODE(HID_FK_ID_SYS, 0x00);
        protected static int HID_FK_SYS_WIN => HID_FK_CODE(HID_FK_ID_SYS, 0x01);

        protected static int HID_FK_FACTORY => HID_FK_CODE(HID_FK_ID_MODE, 0x00);
        protected static int HID_FK_MODE_USB => HID_FK_CODE(HID_FK_ID_SYS, 0x06);
        protected static int HID_FK_MODE_BLE => HID_FK_CODE(HID_FK_ID_MODE, 0x02);
        protected static int HID_FK_MODE_RF => HID_FK_CODE(HID_FK_ID_MODE, 0x03);

        protected static int HID_FK_MODE_PAIR_RF => HID_FK_CODE(HID_FK_ID_SYS, 0x07);
        protected static int HID_FK_MODE_PAIR_BLE1 => HID_FK_CODE(HID_FK_ID_SYS, 0x08);
        protected static int HID_FK_MODE_PAIR_BLE2 => HID_FK_CODE(HID_FK_ID_SYS, 0x09);
        protected static int HID_FK_MODE_PAIR_BLE3 => HID_FK_CODE(HID_FK_ID_SYS, 0x0A);
        protected static int HID_FK_MODE_PAIR_BLE4 => HID_FK_CODE(HID_FK_ID_SYS, 0x0B);

        protected static int HID_FK_WIN_C_ALT => HID_FK_CODE(HID_FK_ID_SYS, 0x0D);
        protected static int HID_FK_BATT_QUERY => HID_FK_CODE(HID_FK_ID_SYS, 0x0E);
        protected static int HID_FK_RATE_CHANGE => HID_FK_CODE(HID_FK_ID_SYS, 0x0F);
        protected static int HID_FK_PARAM_1 => HID_FK_CODE(HID_FK_ID_SYS, 0x10);
        protected static int HID_FK_PARAM_2 => HID_FK_CODE(HID_FK_ID_SYS, 0x11);
        protected static int HID_FK_PARAM_3 => HID_FK_CODE(HID_FK_ID_SYS, 0x12);
        protected static int HID_FK_PARAM_4 => HID_FK_CODE(HID_FK_ID_SYS, 0x13);
        protected static int HID_FK_RF_TEST => HID_FK_CODE(HID_FK_ID_SYS, 0x14);
        protected static int HID_FK_QUICK_SCAN => HID_FK_CODE(HID_FK_ID_SYS, 0x15);
        protected static int HID_FK_SWITCH_WIN => HID_FK_CODE(HID_FK_ID_SYS, 0x16);
        protected static int HID_FK_SWITCH_MAC => HID_FK_CODE(HID_FK_ID_SYS, 0x17);

        protected static int HID_FK_FN_LOCK => HID_FK_CODE(HID_FK_ID_SYS, 0x1A);
        protected static int HID_FK_GAME_MODE => HID_FK_CODE(HID_FK_ID_SYS, 0xF9);

        protected static int HID_FK_LOCK_WIN => HID_FK_CODE(HID_FK_ID_MODE, 0x09);

        protected static int HID_FK_RGB => HID_FK_CODE(HID_FK_ID_RGB, 0x00);
        protected static int HID_FK_RGB_COLOR => HID_FK_CODE(HID_FK_ID_RGB, 0x01);
        protected static int HID_FK_RGB_LIGHTH => HID_FK_CODE(HID_FK_ID_RGB, 0x02);
        protected static int HID_FK_RGB_LIGHTL => HID_FK_CODE(HID_FK_ID_RGB, 0x03);
        protected static int HID_FK_RGB_SPEEDH => HID_FK_CODE(HID_FK_ID_RGB, 0x04);
        protected static int HID_FK_RGB_SPEEDL => HID_FK_CODE(HID_FK_ID_RGB, 0x05);
        protected static int HID_FK_RGB_PREVIEW => HID_FK_CODE(HID_FK_ID_RGB, 0x06);
        protected static int HID_FK_RGB_TURN_ON => HID_FK_CODE(HID_FK_ID_RGB, 0x07);
        protected static int HID_FK_RGB_USER1 => HID_FK_CODE(HID_FK_ID_RGB, 0x08);
        protected static int HID_FK_RGB_USER2 => HID_FK_CODE(HID_FK_ID_RGB, 0x09);
        protected static int HID_FK_RGB_USER3 => HID_FK_CODE(HID_FK_ID_RGB, 0x0A);
        protected static int HID_FK_RGB_USER4 => HID_FK_CODE(HID_FK_ID_RGB, 0x0B);
        protected static int HID_FK_RGB_USER5 => HID_FK_CODE(HID_FK_ID_RGB, 0x0C);
        protected static int HID_FK_RGB_USER_RECORD => HID_FK_CODE(HID_FK_ID_RGB, 0x0D);

        protected static int HID_FK_RGB_LIGHT => HID_FK_CODE(HID_FK_ID_RGB, 0x0F);
        protected static int HID_FK_RGB_SIDE => HID_FK_CODE(HID_FK_ID_RGB, 0x10);
        protected static int HID_FK_RGB_SIDE_LIGHTH => HID_FK_CODE(HID_FK_ID_RGB, 0x11);
        protected static int HID_FK_RGB_SIDE_LIGHTL => HID_FK_CODE(HID_FK_ID_RGB, 0x12);
        protected static int HID_FK_RGB_SIDE_COLOR => HID_FK_CODE(HID_FK_ID_RGB, 0x13);
        protected static int HID_FK_RGB_ALL_WRITE => HID_FK_CODE(HID_FK_ID_RGB, 0x14);
        protected static int HID_FK_RGB_STRIP_MODE => HID_FK_CODE(HID_FK_ID_RGB, 0x15);
        protected static int HID_FK_RGB_ALL_LED_BRIGHTNESSH => HID_FK_CODE(HID_FK_ID_RGB, 0x1B);
        protected static int HID_FK_RGB_ALL_LED_BRIGHTNESSL => HID_FK_CODE(HID_FK_ID_RGB, 0x1C);

        /* Mac Vector Pilot keys */
        protected static int HID_MAC_TASK_CENTER => 0x29f;
        protected static int HID_MAC_STARTUP_CONSOLE => 0x2A2;

        #region 鼠标键盘
        /// <summary>
        /// Mouse codes follow the same layout as the function-key codes but with 0x6000 as the top
        /// tag and the button or wheel id in bits 8 to 11.
        /// </summary>
        protected static int HID_UT_ID_MOUSE => 0x6000;
        protected static int HID_MOUSE_ID_FREE => 0x0000;
        protected static int HID_MOUSE_ID_BT1L => 0x0100;
        protected static int HID_MOUSE_ID_BT2R => 0x0200;
        protected static int HID_MOUSE_ID_BT3M => 0x0300;
        protected static int HID_MOUSE_ID_BT4 => 0x0400;
        protected static int HID_MOUSE_ID_BT5 => 0x0500;
        protected static int HID_MOUSE_ID_WHEELV => 0x0E00;
        protected static int HID_MOUSE_ID_WHEELH => 0x0F00;

        /// <summary>
        /// Masks the id to bits 8 to 11 and the code to the low byte; HID_MOUSE_BT_RIGHT is 0x6000
        /// | 0x0200 | 0x00 = 0x6200.
        /// </summary>
        protected static int HID_MOUSE_CODE(int hidMouseId, int code)
        {
            return HID_UT_ID_MOUSE | (hidMouseId & 0xF00) | (code & 0xFF);
        }

        protected static int HID_MOUSE_BT_FREE => HID_MOUSE_CODE(HID_MOUSE_ID_FREE, 0x00);
        public static int HID_MOUSE_BT_LEFT => HID_MOUSE_CODE(HID_MOUSE_ID_BT1L, 0x00);
        public static int HID_MOUSE_BT_RIGHT => HID_MOUSE_CODE(HID_MOUSE_ID_BT2R, 0x00);
        public static int HID_MOUSE_BT_MIDDLE => HID_MOUSE_CODE(HID_MOUSE_ID_BT3M, 0x00);
        public static int HID_MOUSE_BT_FORWARD => HID_MOUSE_CODE(HID_MOUSE_ID_BT4, 0x00);
        public static int HID_MOUSE_BT_BACK => HID_MOUSE_CODE(HID_MOUSE_ID_BT5, 0x00);

        /// <summary>
        /// The wheel codes carry their step in the low byte; HID_MOUSE_BT_ZVL is 0x6000 | 0x0E00 |
        /// 0xF6 = 0x6EF6, and TogranMacroData2HyMacroData picks the vertical pair from the wheel
        /// event byte.
        /// </summary>
        protected static int HID_MOUSE_BT_ZHR => HID_MOUSE_CODE(HID_MOUSE_ID_WHEELH, 0x0A);
        protected static int HID_MOUSE_BT_ZHL => HID_MOUSE_CODE(HID_MOUSE_ID_WHEELH, 0xF6);

        protected static int HID_MOUSE_BT_ZVR => HID_MOUSE_CODE(HID_MOUSE_ID_WHEELV, 0x0A);
        protected static int HID_MOUSE_BT_ZVL => HID_MOUSE_CODE(HID_MOUSE_ID_WHEELV, 0xF6);

        public static int HID_INVALID => 0xFFFF;

        /// <summary>
        /// These key codes follow the USB HID keyboard usage page, where A is 0x04 and the letters,
        /// digits and symbols run upward from there.
        /// </summary>
        public const short KC_A = 0x04;
        public const short KC_B = 0x05;
        public const short KC_C = 0x06;
        public const short KC_D = 0x07;
        public const short KC_E = 0x08;
        public const short KC_F = 0x09;
        public const short KC_G = 0x0A;
        public const short KC_H = 0x0B;
        public const short KC_I = 0x0C;
        public const short KC_J = 0x0D;
        public const short KC_K = 0x0E;
        public const short KC_L = 0x0F;
        public const short KC_M = 0x10;
        public const short KC_N = 0x11;
        public const short KC_O = 0x12;
        public const short KC_P = 0x13;
        public const short KC_Q = 0x14;
        public const short KC_R = 0x15;
        public const short KC_S = 0x16;
        public const short KC_T = 0x17;
        public const short KC_U = 0x18;
        public const short KC_V = 0x19;
        public const short KC_W = 0x1A;
        public const short KC_X = 0x1B;
        public const short KC_Y = 0x1C;
        public const short KC_Z = 0x1D;
        public const short KC_1 = 0x1E;
        public const short KC_2 = 0x1F;
        public const short KC_3 = 0x20;
        public const short KC_4 = 0x21;
        public const short KC_5 = 0x22;
        public const short KC_6 = 0x23;
        public const short KC_7 = 0x24;
        public const short KC_8 = 0x25;
        public const short KC_9 = 0x26;
        public const short KC_0 = 0x27;
        public const short KC_ENTER = 0x28;
        public const short KC_ESCAPE = 0x29;
        public const short KC_BACKSPACE = 0x2A;
        public const short KC_TAB = 0x2B;
        public const short KC_SPACE = 0x2C;
        public const short KC_MINUS = 0x2D;
        public const short KC_EQUAL = 0x2E;
        public const short KC_LEFT_BRACKET = 0x2F;
        public const short KC_RIGHT_BRACKET = 0x30;
        public const short KC_BACKSLASH = 0x31;
        public const short KC_NONUS_HASH = 0x32;
        public const short KC_SEMICOLON = 0x33;
        public const short KC_QUOTE = 0x34;
        public const short KC_GRAVE = 0x35;
        public const short KC_COMMA = 0x36;
        public const short KC_DOT = 0x37;
        public const short KC_SLASH = 0x38;
        public const short KC_CAPS_LOCK = 0x39;
        public const short KC_F1 = 0x3A;
        public const short KC_F2 = 0x3B;
        public const short KC_F3 = 0x3C;
        public const short KC_F4 = 0x3D;
        public const short KC_F5 = 0x3E;
        public const short KC_F6 = 0x3F;
        public const short KC_F7 = 0x40;
        public const short KC_F8 = 0x41;
        public const short KC_F9 = 0x42;
        public const short KC_F10 = 0x43;
        public const short KC_F11 = 0x44;
        public const short KC_F12 = 0x45;
        public const short KC_PRINT_SCREEN = 0x46;
        public const short KC_SCROLL_LOCK = 0x47;
        public const short KC_PAUSE = 0x48;
        public const short KC_INSERT = 0x49;
        public const short KC_HOME = 0x4A;
        public const short KC_PAGE_UP = 0x4B;
        public const short KC_DELETE = 0x4C;
        public const short KC_END = 0x4D;
        public const short KC_PAGE_DOWN = 0x4E;
        public const short KC_RIGHT = 0x4F;
        public const short KC_LEFT = 0x50;
        public const short KC_DOWN = 0x51;
        public const short KC_UP = 0x52;
        public const short KC_NUM_LOCK = 0x53;
        public const short KC_KP_SLASH = 0x54;
        public const short KC_KP_ASTERISK = 0x55;
        public const short KC_KP_MINUS = 0x56;
        public const short KC_KP_PLUS = 0x57;
        public const short KC_KP_ENTER = 0x58;
        public const short KC_KP_1 = 0x59;
        public const short KC_KP_2 = 0x5A;
        public const short KC_KP_3 = 0x5B;
        public const short KC_KP_4 = 0x5C;
        public const short KC_KP_5 = 0x5D;
        public const short KC_KP_6 = 0x5E;
        public const short KC_KP_7 = 0x5F;
        public const short KC_KP_8 = 0x60;
        public const short KC_KP_9 = 0x61;
        public const short KC_KP_0 = 0x62;
        public const short KC_KP_DOT = 0x63;
        public const short KC_NONUS_BACKSLASH = 0x64;
        public const short KC_APPLICATION = 0x65;
        public const short KC_KB_POWER = 0x66;
        public const short KC_KP_EQUAL = 0x67;
        public const short KC_F13 = 0x68;
        public const short KC_F14 = 0x69;
        public const short KC_F15 = 0x6A;
        public const short KC_F16 = 0x6B;
        public const short KC_F17 = 0x6C;
        public const short KC_F18 = 0x6D;
        public const short KC_F19 = 0x6E;
        public const short KC_F20 = 0x6F;
        public const short KC_F21 = 0x70;
        public const short KC_F22 = 0x71;
        public const short KC_F23 = 0x72;
        public const short KC_F24 = 0x73;
        public const short KC_EXECUTE = 0x74;
        public const short KC_HELP = 0x75;
        public const short KC_MENU = 0x76;
        public const short KC_SELECT = 0x77;
        public const short KC_KSTOP = 0x78;
        public const short KC_AGAIN = 0x79;
        public const short KC_UNDO = 0x7A;
        public const short KC_CUT = 0x7B;
        public const short KC_COPY = 0x7C;
        public const short KC_PASTE = 0x7D;
        public const short KC_FIND = 0x7E;
        public const short KC_KB_MUTE = 0x7F;
        public const short KC_KB_VOLUME_UP = 0x80;
        public const short KC_KB_VOLUME_DOWN = 0x81;
        public const short KC_LOCKING_CAPS_LOCK = 0x82;
        public const short KC_LOCKING_NUM_LOCK = 0x83;
        public const short KC_LOCKING_SCROLL_LOCK = 0x84;
        public const short KC_KP_COMMA = 0x85;
        public const short KC_KP_EQUAL_AS400 = 0x86;
        public const short KC_INTERNATIONAL_1 = 0x87;
        public const short KC_INTERNATIONAL_2 = 0x88;
        public const short KC_INTERNATIONAL_3 = 0x89;
        public const short KC_INTERNATIONAL_4 = 0x8A;
        public const short KC_INTERNATIONAL_5 = 0x8B;
        public const short KC_INTERNATIONAL_6 = 0x8C;
        public const short KC_INTERNATIONAL_7 = 0x8D;
        public const short KC_INTERNATIONAL_8 = 0x8E;
        public const short KC_INTERNATIONAL_9 = 0x8F;
        public const short KC_LANGUAGE_1 = 0x90;
        public const short KC_LANGUAGE_2 = 0x91;
        public const short KC_LANGUAGE_3 = 0x92;
        public const short KC_LANGUAGE_4 = 0x93;
        public const short KC_LANGUAGE_5 = 0x94;
        public const short KC_LANGUAGE_6 = 0x95;
        public const short KC_LANGUAGE_7 = 0x96;
        public const short KC_LANGUAGE_8 = 0x97;
        public const short KC_LANGUAGE_9 = 0x98;
        public const short KC_ALTERNATE_ERASE = 0x99;
        public const short KC_SYSTEM_REQUEST = 0x9A;
        public const short KC_CANCEL = 0x9B;
        public const short KC_CLEAR = 0x9C;
        public const short KC_PRIOR = 0x9D;
        public const short KC_RETURN = 0x9E;
        public const short KC_SEPARATOR = 0x9F;
        public const short KC_OUT = 0xA0;
        public const short KC_OPER = 0xA1;
        public const short KC_CLEAR_AGAIN = 0xA2;
        public const short KC_CRSEL = 0xA3;
        public const short KC_EXSEL = 0xA4;

        /* Modifiers */
        public const short KC_LCTL = 0xE0;
        public const short KC_LSFT = 0xE1;
        public const short KC_LALT = 0xE2;
        public const short KC_LGUI = 0xE3;
        public const short KC_RCTL = 0xE4;
        public const short KC_RSFT = 0xE5;
        public const short KC_RALT = 0xE6;
        public const short KC_RGUI = 0xE7;

        /* Fn-Layers Key, For compatible with AIR75 V2 */
        public const short KC_EC = 0xFF;
        /// <summary>
        /// Zero marks an unassigned key.
        /// </summary>
        public const short KC_NO = 0x00;

        /// <summary>
        /// Eight four-byte entries (32 bytes); the last entry is all zero, and IsErrorColorList
        /// counts one such entry as acceptable.
        /// </summary>
        public static List<byte> DefaultColorList = new List<byte> {
            0, 0, 255, 255,
            49, 201, 251, 255,
            0, 127, 127, 255,
            255, 0, 0, 255,
            127, 0, 127, 255,
            127, 127, 0, 255,
            85, 85, 85, 255,
            0, 0, 0, 0,
        };

        /// <summary>
        /// Maps a one-byte usage id to a 16-bit code; VirtualUsageId2KeyCode adds 0xC000 to every
        /// value except 0xF001, so usage 0xE9 becomes 0xC0EA.
        /// </summary>
        protected static Dictionary<byte, ushort> MediaKeyMap = new Dictionary<byte, ushort> {
            { 0xe9, 0x00ea },
            { 0xea, 0x0183 },
            { 0xeb, 0x00cd },
            { 0xec, 0x00e9 },
            { 0xed, 0x0192 },
            { 0x01, 0xF001}, // FN DEC

        };

        #endregion
        #endregion
        /// <summary>
        /// Rebuilt by SaveMacros from the disk macros with their computed start addresses;
        /// MacroAdreesToIndex, MacroAdreesToName, MacroIndexToAddress and SetKeyFunctionToMacro
        /// only find macros after that has run.
        /// </summary>
        protected List<HyFwMarco> _finalMacros = new List<HyFwMarco>();

        #region 构造函数
        /// <summary>
        /// Reads the device identity once at construction; the serial-number result decides whether
        /// the firmware version is read and whether CreateDataDirectory later does anything.
        /// </summary>
        private void Initialize(object deviceObject)
        {
            FwType = FirmwareType.HyOHID;
            HidDevice = deviceObject as HyUsbHidDeviceOHID;
            var sn = "";

            // Waits 500 ms before the first query, so every construction with a device object
            // costs at least this delay.
            HighPrecisionTimer.Sleep(500);
            // When mode query is supported, a device reported as Esport skips the serial-number
            // query and _isSNReady stays false; QueryOHIDDeviceMode also reports Esport when it
            // gets no answer at all.
            if (IsSupportQueryMode)
            {
                if (QueryOHIDDeviceMode() != OHIDDeviceMode.Esport)
                    _isSNReady = HidDevice.QuerySN(ref sn);
            }
            else
            {
                _isSNReady = HidDevice.QuerySN(ref sn);
            }
            if (_isSNReady)
            {
                SerialNumber = sn;
                // A serial containing anything other than ASCII letters and digits is replaced by
                // VID and PID as four hex digits each, so VID 0x1234 with PID 0x5678 gives
                // "12345678"; the value becomes part of a folder name.
                if (!System.Text.RegularExpressions.Regex.IsMatch(SerialNumber, "^[A-Za-z0-9]+$"))
                {
                    SerialNumber = string.Format("{0:X4}{1:X4}", HidDevice.Vid, HidDevice.Pid);
                }
                // The three returned bytes are packed big-endian, so {1, 2, 3} becomes FwVersion
                // 0x010203; a failed read leaves FwVersion unchanged.
                var buffer = new byte[3];
				if (HidDevice.QueryFirmwareVersion(ref buffer))
					FwVersion = buffer[0] << 16 | buffer[1] << 8 | buffer[2];
			}else
            {
                DeviceBase.DebugString($"XXXXXXXXX Get SN Fail!!! Device={this}");
            }
        }
        #endregion

        /// <summary>
        ///     创建设备数据目录
        /// </summary>
        public override bool CreateDataDirectory(string homeDirectiory)
        {
            // Does nothing without a handle or a serial number, and in both cases returns the same
            // _isSNReady flag that callers use to decide whether the device is usable.
            if (HidDevice != null)
            {
                if (_isSNReady)
                {
                    string directory;
					// The folder name is the serial number followed by the PID as four hex digits,
					// so serial "AB12" with PID 0x5678 gives "AB125678" under the home directory.
					if (SerialNumber.CompareTo("") != 0)
					{
						directory = string.Format("{0}{1:X4}", SerialNumber, Pid);
					}
					else
					{			
						SerialNumber = string.Format("{0:X4}{1:X4}", HidDevice.Vid, HidDevice.Pid);
						directory = string.Format("{0}{1:X4}", SerialNumber, Pid);
					}
                    dataDirectory = string.Format(@"{0}\{1}", homeDirectiory, directory);

                    if (!System.IO.Directory.Exists(dataDirectory))
                        System.IO.Directory.CreateDirectory(dataDirectory);

                    profileDirectory = string.Format(@"{0}\Profile", dataDirectory);
                    if (!System.IO.Directory.Exists(profileDirectory))
                        System.IO.Directory.CreateDirectory(profileDirectory);

                    // Macro files live in one folder directly under the home directory, shared by
                    // every device that uses the same home, unlike the per-device data and profile
                    // folders.
                    macroDirectory = $@"{homeDirectiory}\Macro";

                    if (!System.IO.Directory.Exists(macroDirectory))
                        System.IO.Directory.CreateDirectory(macroDirectory);

                    // The base call runs after this class has set its own paths, and config.dat is
                    // opened after that.
                    base.CreateDataDirectory(homeDirectiory);

                    configFilePath = string.Format(@"{0}\config.dat", dataDirectory);
                    // The INI handler points at config.dat in the device folder;
                    // ProfileSelectedChangedFunc writes the selected profile id through it.
                    Ini = new CaldeLor.CIniFileHandler(configFilePath);

                    if (IsSupportSensor)
                    {
                        SensorInterface.CreateDataDirecty(
                            this as ISensor,
                            homeDirectiory,
                            Vid,
                            Pid);
                    }
                }
            }

            return _isSNReady;
        }

        /// <param name="hyKeyParams"></param>
        public virtual void ReadLayoutInfo(out List<HyKeyParam> hyKeyParams)
        {
            // Base version yields an empty list; models override it to read their key layout from
            // the device.
            hyKeyParams = new List<HyKeyParam>();
        }

        /// <summary>
        ///     恢复出厂设置
        /// </summary>
        /// <returns></returns>
        public override bool ResetProfile(byte profileId)
        {
            // Only the reload result counts: if ReloadProfile fails, nothing is saved or refreshed
            // and false is returned, whatever SetProfileReset did.
            HidDevice.SetProfileReset(profileId);
            var b = HidDevice.ReloadProfile();
            if (b)
            {
                // On multi-profile devices the active slot id is read back after the reset and
                // stored in sel_profile_id.
                if (IsSupportMultiProfiles)
                {
                    byte id = 0;
                    HidDevice.GetProfileId(ref id);
                    sel_profile_id = id;
                }
                HidDevice.SaveMemorryConfig(); // 恢复出厂默认值，需要将结果保存在flash

                #region 更新KeyParam数据

                // After the reset is saved, local state is refreshed in a fixed order: key layout,
                // travel data, then macros, so macros removed by the reset are rewritten from
                // disk.
                ReadLayoutInfo(out HyKeyParams);

                #endregion

                #region 更新触发数据

                ResetTravel();
                #endregion
                #region 更新宏

                SaveMacros();

                #endregion
            }

            return b;
        }

        /// <param name="profileId"></param>
        /// <returns></returns>
        public override bool NoticeResetProfile(byte profileId)
        {
            #region 更新KeyParam数据
            // Runs the same local refresh as ResetProfile without sending any command to the
            // device, for a reset the device has already done; it always returns true.
            ReadLayoutInfo(out HyKeyParams);
            #endregion
            #region 更新触发数据
            ResetTravel();
            #endregion
            #region 更新宏
            SaveMacros();
            #endregion

            return true;
        }

        /// <summary>
        ///     从硬件上得到所有属性值
        /// </summary>
        /// <returns></returns>
        public override bool GetHardWare()
        {
            // The base class reads nothing from hardware and always reports failure; CopyHardWare
            // inherits that result.
            return false;
        }

        /// <summary>
        ///     从硬件上得到所有属性值
        /// </summary>
        /// <returns></returns>
        public override bool CopyHardWare(DeviceBase device)
        {
            // Ignores the source device and falls back to reading this device's own hardware.
            return GetHardWare();
        }

        /// <summary>
        ///     关闭USB设备
        /// </summary>
        public override void CloseDevice()
        {
            // Wireless devices keep their handle open here; only wired devices have it closed.
            if (HidDevice != null)
            {
                if (! IsWirelessDevice)
                HidDevice.CloseDeviceHandle();
            }
        }

        /// <summary>
        ///     释放资源
        /// </summary>
        public override void Free()
        {
            // Saves the device memory configuration before closing, so the handle must still be
            // open when Free runs.
            SaveProfiles();
            CloseDevice();
        }

        public uint GetProfileIdList(out byte[] id_list)
        {
            // A fresh 256-byte buffer is handed to the device on each call; the returned count
            // comes straight from the HID call.
            id_list = new byte[MAX_KEY];
            return HidDevice.GetProfileIdList(ref id_list, MAX_KEY);

        }

        /// <summary>
        /// Empty in the base class; models that store travel data on the device override it.
        /// </summary>
        public virtual void SaveTravelProfileToDevice()
        {

        }

        /// <summary>
        ///     读取硬件Profiles
        /// </summary>
        public override bool GetProfiles()
        {
            // b ends up holding the result of the last device step: the final SetProfileId on
            // multi-profile devices, otherwise GetMemorryProfile or SetAllConfigByProfile.
            bool b;
            byte activeId = 0;

            #region 更新没有环境的宏键宏参数

            // Macros are synced first so that the macro addresses are current before any profile
            // is compared or written back.
            SaveMacros();

            #endregion

            #region harddisk config
            // Loads the disk copy of every profile into _obscProfiles; this list is the reference
            // that device slots are corrected toward.
            GetHardDiskProfile(out _obscProfiles);
            #endregion

            #region read travel profile from harddisk
            // The new object is replaced by whatever GetTravelProfile returns, which is a default
            // object when TravelProfile.xml is missing.
            HyTravelProfileParam = new HyOHIDTravelProfile();
            GetTravelProfile(out HyTravelProfileParam);

            #endregion
            // Keeps a reference to the layout read now so it can be put back after the slot loop
            // below has switched the device through every slot.
            List<HyKeyParam> keyParams = new List<HyKeyParam>();
            ReadLayoutInfo(out HyKeyParams);
            keyParams = HyKeyParams;
            if (IsSupportMultiProfiles)
            {
                // Saves the active slot so it can be restored after the loop; activeId stays 0 on
                // single-profile devices.
                b = HidDevice.GetProfileId(ref activeId);
                for (var i = 0; i < 4; i++)
                {
                    // Each of the four slots is made active and reloaded before its memory profile
                    // is read, so the device is left on slot 3 until the restore below.
                    HidDevice.SetProfileId((byte)i);
                    b = HidDevice.ReloadProfile();
                    b = GetMemorryProfile(i, out var profile);
					if (b)
					{
						bool bFind = false;
						foreach (var item in _obscProfiles)
						{
							// Disk profiles are matched to the slot by their ID field; every match
							// is checked, so duplicate IDs cause more than one write.
							if (item.ID == i)
							{
								bFind = true;
								// When the disk and device copies differ, the disk copy is pushed
								// to the device and written back to the disk backup, so disk data
								// wins.
								if (!item.CompareProfileParam(profile))
								{
									b = SetAllConfigByProfile(item);
									BackupHarddiskProfile(i, item);
								}
							}
						}

						// A slot with no disk counterpart is adopted: a clone is added to the list
						// and saved to disk under the profile's own ID.
						if (!bFind)
						{
							_obscProfiles.Add(Clone(profile));
							BackupHarddiskProfile(profile.ID, profile);
						}
					}
				}

                // Puts the originally active slot back and reloads it, then waits a second before
                // the in-memory lists are rebuilt.
                b = HidDevice.SetProfileId(activeId);
                HidDevice.ReloadProfile();
                HighPrecisionTimer.Delay2(1000);
                // Restores the layout list captured before the loop.
                HyKeyParams = keyParams;
            }
            else
            {
                #region 

                // Single-profile devices compare only slot 0 with the first disk profile, or adopt
                // slot 0 when the disk has none.
                b = GetMemorryProfile(0, out var profile);
                if (b)
                {
                    if (_obscProfiles.Count == 0)
                    {
                        _obscProfiles.Add(Clone(profile));
                        BackupHarddiskProfile(0, profile);
                    }
                    else
                    {
                        var item = _obscProfiles[0];
                        if (!item.CompareProfileParam(profile))
                        {
                            b = SetAllConfigByProfile(item);
                            BackupHarddiskProfile(0, item);
                        }
                    }
                }
                #endregion
            }
            // ObscProfiles and ObscProfileBackup are separate clones, so later edits to
            // ObscProfiles can be compared against, or undone from, the backup.
            ObscProfiles = Clone(_obscProfiles);
            ObscProfileBackup = Clone(ObscProfiles);

            // The selected and proactive profile ids both take the slot that was active on the
            // device.
            _sel_profile_id = _proactiveSelProfileId = activeId;
            CheckMacroFunction();

            var obscProfileInfo = new ObservableCollection<ProfileInfomation>();
            // Each profile's ID is rewritten to its list position, and the UI list pairs that
            // position with the ProfileId and Name.
            for (var i = 0; i < ObscProfiles.Count; i++)
            {
                ObscProfiles[i].ID = i;
                var item = new ProfileInfomation(i, ObscProfiles[i].ProfileId, ObscProfiles[i].Name);
                obscProfileInfo.Add(item);
            }

            ObscProfileInfo = obscProfileInfo;

            return b;
        }
        /// <summary>
        /// Same reconciliation as GetProfiles, but slots are matched on ProfileId, each slot is
        /// selected without a reload or a final delay, and the layout is read again after the
        /// active slot is restored.
        /// </summary>
        public bool GetProfilesMuti()
        {
            bool b;
            byte activeId = 0;

            #region 更新没有环境的宏键宏参数

            SaveMacros();

            #endregion

            #region harddisk config
            GetHardDiskProfile(out _obscProfiles);
            #endregion

            #region read travel profile from harddisk
            HyTravelProfileParam = new HyOHIDTravelProfile();
            GetTravelProfile(out HyTravelProfileParam);

            #endregion
            ReadLayoutInfo(out HyKeyParams);
            if (IsSupportMultiProfiles)
            {
                b = HidDevice.GetProfileId(ref activeId);
                for (int i = 0; i < 4; i++)
                {
                    // Unlike GetProfiles, no ReloadProfile follows the slot change before the
                    // memory profile is read.
                    b = HidDevice.SetProfileId((byte)i);
                    b = GetMemorryProfile(i, out var profile);
					if (b)
					{
						bool bFind = false;
						foreach (var item in _obscProfiles)
						{
							// Matching here uses ProfileId, while GetProfiles matches on ID.
							if (item.ProfileId == i)
							{
								bFind = true;
								if(!item.CompareProfileParam(profile))
								{
									b = SetAllConfigByProfile(item);
									BackupHarddiskProfile(i, item);
								}
							}
						}

						if(!bFind)
						{
							_obscProfiles.Add(Clone(profile));
							BackupHarddiskProfile(i, profile);
						}
					}

				}

                b = HidDevice.SetProfileId(activeId);
                // The layout is re-read from the restored slot rather than restored from a saved
                // reference.
                ReadLayoutInfo(out HyKeyParams);
            }
            else
            {
                b = GetMemorryProfile(0, out var profile);
                if (b)
                {
                    if (_obscProfiles.Count == 0)
                    {
                        _obscProfiles.Add(Clone(profile));
                        BackupHarddiskProfile(0, profile);
                    }
					else
					{
						var item = _obscProfiles[0];
						if (!item.CompareProfileParam(profile))
						{
							b = SetAllConfigByProfile(item);
							BackupHarddiskProfile(0, item);
						}
					}

				}
            }
            ObscProfiles = Clone(_obscProfiles);
            ObscProfileBackup = Clone(ObscProfiles);

            _sel_profile_id = _proactiveSelProfileId = activeId;
            CheckMacroFunction();

            var obscProfileInfo = new ObservableCollection<ProfileInfomation>();
            for (var i = 0; i < ObscProfiles.Count; i++)
            {
                ObscProfiles[i].ID = i;
                var item = new ProfileInfomation(i, ObscProfiles[i].ProfileId, ObscProfiles[i].Name);
                obscProfileInfo.Add(item);
            }

            ObscProfileInfo = obscProfileInfo;

            return b;
        }

        /// <summary>
        /// Base version writes nothing and returns false; models override it to push a whole
        /// profile to the device.
        /// </summary>
        public virtual bool SetAllConfigByProfile(ProfileBase profile)
        {
            return false;
        }

        /// <summary>
        ///     Copy硬件Profiles
        /// </summary>
        public override bool CopyProfiles(DeviceBase device)
        {
            // Takes a clone of the source device's travel profile; the cast expects the source to
            // be a HyOHIDDeviceBase.
            HyTravelProfileParam = Clone((device as HyOHIDDeviceBase).HyTravelProfileParam);
            // The profile lists are copied only when reading this device's slot 0 succeeds; the
            // return value is that read's result.
            var b = GetMemorryProfile(0, out var profile);
            if (b)
            {
                #region config
                ObscProfiles = Clone(device.ObscProfiles);
                ObscProfileBackup = Clone(_obscProfiles);
                // Multi-profile devices adopt the source's selected slot; single-profile devices
                // always select slot 0.
                if (IsSupportMultiProfiles)
                {
                    _sel_profile_id = _proactiveSelProfileId = device.sel_profile_id;
                }
                else
                {
                    _sel_profile_id = _proactiveSelProfileId = 0;
                }
                CheckMacroFunction();

                var obscProfileInfo = new ObservableCollection<ProfileInfomation>();
                for (var i = 0; i < ObscProfiles.Count; i++)
                {
                    ObscProfiles[i].ID = i;
                    var item = new ProfileInfomation(i, ObscProfiles[i].ProfileId, ObscProfiles[i].Name);
                    obscProfileInfo.Add(item);
                }

                ObscProfileInfo = obscProfileInfo;
                #endregion
            }
            return b;
        }

        /// <summary>
        ///     切换SelectedProfile
        /// </summary>
        /// <returns></returns>
        protected override void ProfileSelectedChangedFunc(byte profileId, int selectedId, int oldSelId)
        {
            // A negative selection is ignored entirely; every other call resets the Fn layer to 0
            // and raises ProfileSelectedChanged.
            if (selectedId >= 0)
            {

                sel_fn_layer = 0;
                // The device is switched only when there was a valid previous selection that
                // differs; a first selection or a reselection of the same index updates only local
                // state.
                if (oldSelId >= 0 && oldSelId != selectedId)
                {
                    DebugString($"ProfileId= {profileId},selectedId={selectedId},oldSelId={oldSelId}");
                    // The new index is written to config.dat before the hardware switch, so it is
                    // stored even if the switch fails.
                    Ini.SetValue("Profile", "ID", selectedId.ToString());
                    HidDevice.SetProfileId((byte)selectedId);
                    HidDevice.ReloadProfile();

                    // After the slot reload, the LED settings of the selected profile are checked
                    // against the device and corrected, which also saves the device configuration.
                    CheckAndSetLed(ObscProfiles[selectedId]);
				}
                #region 更新KeyParam数据
                ReadLayoutInfo(out HyKeyParams);

                #endregion

                #region 更新触发数据
                // Expects HyTravelProfileParam to exist already, as GetProfiles creates it.
                HyTravelProfileParam.GmType = ProfileType.Normal;

                #endregion
                if (ProfileSelectedChanged != null)
                    ProfileSelectedChanged(profileId, selectedId, oldSelId);
            }
        }


        #region Effect Index Index Convert
        /// <summary>
        /// Maps a main LED effect to a side LED index: Static 1, Breathing 2, Side_Off 0; any other
        /// effect also yields 0.
        /// </summary>
        public static byte HyOHIDLedEffectConvertToHyOHIDSideLedEffect(byte effectId)
        {
            byte hyOIDid = 0;
            var id = (HyOHIDLedEffectIndex)effectId;
            switch (id)
            {
                case HyOHIDLedEffectIndex.Static:
                    hyOIDid = 1;
                    break;
                case HyOHIDLedEffectIndex.Breathing:
                    hyOIDid = 2;
                    break;
                case HyOHIDLedEffectIndex.Side_Off:
                    hyOIDid = 0;
                    break;
            }

            return hyOIDid;
        }

        /// <summary>
        /// Maps side LED index 0, 1 and 2 back to main effect codes 0xA0, 9 and 11; any other index
        /// yields 0.
        /// </summary>
        public static byte HySideLedEffectConvertToHyLedEffect(byte effectId)
        {
            byte hyLedid = 0;
            switch (effectId)
            {
                case 0:
                    hyLedid = 0xa0;
                    break;
                case 1:
                    hyLedid = 9;
                    break;
                case 2:
                    hyLedid = 11;
                    break;
            }
            return hyLedid;
        }

        //Strip  OHID To HY
        public static byte HyOHIDLedEffectConvertToHyOHIDSideLedEffectV2(byte effectId)
        {
            // Used for strip LEDs: Static through Roc map to 0 through 11 in order, and Traceless
            // or any unknown effect falls back to 0, the same as Static.
            byte hyOIDid = 0;
            var id = (HyOHIDLedEffectIndex)effectId;
            switch (id)
            {
                case HyOHIDLedEffectIndex.Static:
                    hyOIDid = 0;
                    break;
                case HyOHIDLedEffectIndex.Breathing:
                    hyOIDid = 1;
                    break;
                case HyOHIDLedEffectIndex.Ripple:
                    hyOIDid = 2;
                    break;
                case HyOHIDLedEffectIndex.Wave:
                    hyOIDid = 3;
                    break;
                case HyOHIDLedEffectIndex.Raindrop:
                    hyOIDid = 4;
                    break;

                case HyOHIDLedEffectIndex.Running:
                    hyOIDid = 5;
                    break;
                case HyOHIDLedEffectIndex.Sine:
                    hyOIDid = 6;
                    break;
                case HyOHIDLedEffectIndex.Spiral:
                    hyOIDid = 7;
                    break;
                case HyOHIDLedEffectIndex.Full:
                    hyOIDid = 8;
                    break;
                case HyOHIDLedEffectIndex.Stacks:
                    hyOIDid = 9;
                    break;
                case HyOHIDLedEffectIndex.Swap:
                    hyOIDid = 10;
                    break;
                case HyOHIDLedEffectIndex.Roc:
                    hyOIDid = 11;
                    break;
                // Traceless has no strip index and shares the default result of 0.
                case HyOHIDLedEffectIndex.Traceless:
                default:
                    break;
            }
            return hyOIDid;
        }

        //Strip Hy To OHID
        public static byte HyOHIDSideLedEffectConvertToHyLedEffectV2(byte effectId)
        {
            // Inverse strip mapping: index 0 gives 9, indexes 1 to 10 give 0x0B to 0x14, and 11
            // gives 0xA1; any other index yields 0.
            byte hyLedid = 0;
            switch (effectId)
            {
                // Index 0 maps to 9 while index 1 starts at 0x0B, so no index produces 0x0A.
                case 0:
                    hyLedid = 9;
                    break;
                case 1:
                    hyLedid = 0x0b;
                    break;
                case 2:
                    hyLedid = 0x0c;
                    break;
                case 3:
                    hyLedid = 0x0d;
                    break;
                case 4:
                    hyLedid = 0x0e;
                    break;
                case 5:
                    hyLedid = 0x0f;
                    break;
                case 6:
                    hyLedid = 0x10;
                    break;
                case 7:
                    hyLedid = 0x11;
                    break;
                case 8:
                    hyLedid = 0x12;
                    break;
                case 9:
                    hyLedid = 0x13;
                    break;
                case 10:
                    hyLedid = 0x14;
                    break;
                case 11://light off
                    hyLedid = 0xa1;
                    break;
            }
            return hyLedid;
        }
        #endregion
        #region Light Led

        /// <summary>
        /// Reports a bad color list when more than one four-byte entry has zeros in its last three
        /// bytes; the first byte of each entry is not checked. DefaultColorList has one such entry,
        /// so it passes.
        /// </summary>
        public static bool IsErrorColorList(byte[] colors)
        {
            bool b = false;
            var index = 0;
            var offCount = 0;
            foreach (var _ in colors)
            {
                // The loop visits every byte but tests only at multiples of four and reads three
                // bytes ahead, so the array length must be a multiple of four.
                if (index % 4 == 0 && colors[index + 1] == 0 && colors[index + 2] == 0 && colors[index + 3] == 0)
                    offCount++;
                index++;
            }

            if (offCount > 1)
                b = true;
            return b;
        }
        /// <summary>
        /// For each LED region in the profile, reads the device's current state, compares it with
        /// the profile and sends the profile's values when they differ, saving the device
        /// configuration after each region. Returns true when there is no handle or the device has
        /// no LEDs.
        /// </summary>
        public override bool CheckAndSetLed(ProfileBase profile)
        {
            var b = true;
            if (HidDevice != null)
            {
                if (IsLedDevice)
                {
                    foreach (var item in profile.LedParams)
                    {
                        // ledOnDisk is filled from the device and ledSetTarget keeps the profile
                        // values, so the Compare call below measures device against profile.
                        var ledOnDisk = Clone(item);
                        var ledSetTarget = Clone(item);

                        byte effectID = 0;
                        // LedOn and SleepOn are read into the profile's own item rather than the
                        // clone, so the device values overwrite those two profile fields.
                        b = HidDevice.GetLedEffect(
                                        sel_profile,
                                        ledOnDisk.RegionId,
                                        ref effectID,
                                        ref ledOnDisk.Brightness,
                                        ref ledOnDisk.Speed,
                                        ref ledOnDisk.HyLed.SleepTime,
                                       ref item.HyLed.LedOn,
                                       ref item.HyLed.SleepOn,
                                        ref ledOnDisk.HyLed.BackColor,
                                       ref ledOnDisk.HyLed.Colors);
                        if (b)
                        {
                            // Regions 0 and 1 use the main LED commands; higher regions are
                            // treated as side or strip LEDs.
                            if (ledSetTarget.RegionId <= 1)
                            {
                                ledOnDisk.ActiveEffect = effectID;
                                if (!ledOnDisk.Compare(ledSetTarget))
                                {
                                    #region An4101不要纠正, 已经更改设置灯效默认颜色为第一个颜色.
                                    //前一次静态灯效设置是选中的灯效颜色,现在切换到静态灯效,保存的颜色还是之前的颜色,应该纠正过来
                                    effectID = ledSetTarget.ActiveEffect;
                                    // The device's static color id is written into the profile
                                    // item before the effect is sent.
                                    b = HidDevice.GetStaticColor(ref item.HyLed.ColorId);
                                    #endregion
                                    // For effect 0, when bit 0 of ControlByte is clear, the bit is
                                    // set on the target clone and the effect is sent one extra
                                    // time before the unconditional send.
                                    if (effectID == 0)
                                    {
                                        if ((ledSetTarget.HyLed.ControlByte & 0x1) == 0)
                                        {
                                            ledSetTarget.HyLed.ControlByte |= 0x1;
                                            b = HidDevice.SetLedEffect(
                                                     sel_profile,
                                                     ledSetTarget.RegionId,
                                                     effectID,
                                                     item.Brightness,
                                                     ledSetTarget.Speed,
                                                     item.HyLed.SleepTime,
                                                     item.HyLed.LedOn,
                                                     item.HyLed.SleepOn,
                                                     item.Flag,
                                                     item.HyLed.BackColor,
                                                     item.HyLed.Colors);

                                        }

                                        b = HidDevice.SetLedEffect(
                                                sel_profile,
                                                ledSetTarget.RegionId,
                                                effectID,
                                                item.Brightness,
                                                ledSetTarget.Speed,
                                                item.HyLed.SleepTime,
                                                item.HyLed.LedOn,
                                                item.HyLed.SleepOn,
                                                item.Flag,
                                                item.HyLed.BackColor,
                                                item.HyLed.Colors);
                                    }
                                    else if (effectID != 0xfe)
                                    {
                                        // Effect 0xFE is never sent; any other nonzero effect is
                                        // sent with the profile's brightness, speed, sleep time
                                        // and colors.
                                        b = HidDevice.SetLedEffect(
                                                sel_profile,
                                                ledSetTarget.RegionId,
                                                effectID,
                                                ledSetTarget.Brightness,
                                                ledSetTarget.Speed,
                                                ledSetTarget.HyLed.SleepTime,
                                                item.HyLed.LedOn,
                                                item.HyLed.SleepOn,
                                                item.Flag,
                                                ledSetTarget.HyLed.BackColor,
                                                ledSetTarget.HyLed.Colors);
                                    }

                                }
                            }
                            else
                            {
                                // Side regions overwrite the effect id and brightness read for the
                                // clone; this call's result is not checked, so b still holds the
                                // main read result.
                                HidDevice.GetSideLedEffect(
                                        sel_profile,
                                        ledOnDisk.RegionId,
                                        ref effectID,
                                        ref ledOnDisk.Brightness);

                                if (!ledOnDisk.Compare(ledSetTarget))
                                {
                                    // Strip LEDs and plain side LEDs use different index tables,
                                    // chosen by IsStripLed.
                                    if (IsStripLed)
                                    {
                                        effectID = HyOHIDLedEffectConvertToHyOHIDSideLedEffectV2(ledSetTarget.ActiveEffect);
                                    }
                                    else
                                    {
                                        effectID = HyOHIDLedEffectConvertToHyOHIDSideLedEffect(ledSetTarget.ActiveEffect);
                                    }
                                    b = HidDevice.SetSideLedEffect(
                                         sel_profile,
                                         ledSetTarget.RegionId,
                                         effectID);
                                }
                            }
                        }
                        // Each region is saved to the device as soon as it is handled, and the
                        // first failure ends the loop with false.
                        if (b)
                            b = SaveProfiles();

                        if (!b)
                            break;
                    }
                }
            }
            return b;
        }

        #endregion

        /// <summary>
        /// Base version has no profile to read and reports failure, which makes GetProfiles skip
        /// every slot.
        /// </summary>
        public virtual bool GetMemorryProfile(int selId, out ProfileBase profile)
        {
            profile = null;
            return false;
        }

        /// <summary>
        ///     保存硬件Profiles
        /// </summary>
        /// <returns></returns>
        public override bool SaveProfiles()
        {
            // Writes the current device memory configuration and returns the HID call's result;
            // ResetProfile and Free depend on this step to keep changes.
            return HidDevice.SaveMemorryConfig();
        }

        public void ThreadSaveProfile()
        {
            // Runs the same save on a background thread that cannot keep the process alive; the
            // caller gets no result and is not told when the save finishes.
            var trSaveConfig = new System.Threading.Thread(() =>
            {
                HidDevice.SaveMemorryConfig();
            })
            {
                IsBackground = true
            };

            trSaveConfig.Start();
        }
        /// <summary>
        /// 检查是否是无需保存的Key
        /// </summary>
        /// <param name="Param"></param>
        /// <returns></returns>
        public override bool IsUnstorability(KeyButtonUnit Param, ProfileBase profile)
        {
            // Decides whether a key function is left out of storage. Function 0x08 with Data[0]
            // 0xFF and Data[1] of 1, 2 or 3, and any function 0xD0 or above, are never stored.
            // Function 0x19 is stored only when a profile whose ProfileId equals Data[0] is on
            // board.
            var b = false;
            // This test reads Data[0] and Data[1], so function 0x08 needs at least two data bytes.
            if (Param.FunctionId == 0x08 && Param.Data[0] == 0xff)
                if ((Param.Data[1] == 0x01) || (Param.Data[1] == 0x02) || (Param.Data[1] == 0x03))
                    return true;

            if (Param.FunctionId >= 0xD0)
                b = true;
            else if (Param.FunctionId == 0x19)
            {
                // Starts as not storable, so a 0x19 key pointing at a profile id absent from
                // ObscProfiles is never stored.
                b = true;
                foreach (var item in ObscProfiles)
                {
                    if (item.ProfileId == Param.Data[0])
                    {
                        b = !item.IsOnBoard;
                        break;
                    }
                }
            }

            return b;
        }
        
        /// <summary>
        ///  修改硬件Profiles某个Key按钮值
        /// </summary>
        /// <param name="Param"></param>
        /// <param name="saveImmediately"></param>
        public override bool SetKeyButtonFunction(KeyButtonParamBase Param, bool saveImmediately = false)
        {
            // Both base overloads write nothing and report failure; models supply the real key
            // assignment.
            return false;
        }


        public override bool SetKeyButtonFunction(KeyButtonParamBase Param, ProfileBase profile, byte layer, bool saveImmediately = false)
        {
            return false;
        }
        #region Elements

        /// <summary>
        ///     生成Code
        /// </summary>
        /// <returns></returns>
        protected virtual byte KeyIdToKeyUsageId(int keyId)
        {
            // Truncates to the low byte, so key id 0x104 becomes usage 0x04.
            return (byte)keyId;
        }

        protected virtual short KeyDataToKeyCode(byte functionId, byte[] data)
        {
            // Base returns 0 for every function; models override it to build the key code sent by
            // SetKeyAssign.
            return 0x00;
        }
        /// <param name="usageId"></param>
        /// <returns></returns>
        public virtual int VirtualUsageId2KeyCode(byte usageId)
        {
            // Dictionary.FirstOrDefault yields a pair with Key 0 when nothing matches, so 0 is the
            // "not found" result. Usage 0x01 returns 0xF001 as stored, and any other mapped usage
            // gets 0xC000 added, so 0xEA gives 0xC183.
            var code = 0;
            var mediaKey = MediaKeyMap.FirstOrDefault(item => item.Key == usageId);
            if (mediaKey.Key != 0)
            {
                if (mediaKey.Value == 0xf001)
                {
                    code = mediaKey.Value;
                }
                else
                {
                    code = mediaKey.Value;
                    code |= 0xC000;
                }
            }
            return code;
        }
        /// <summary>
        ///     恢复出厂默认
        /// </summary>
        public override bool SetFunctionDefault()
        {
            // Pushes every default key assignment that differs from the selected profile and
            // copies it into that profile; the result is the last device write only, so it is
            // false when nothing differed.
            var backupSuccessFlag = false;
            if (HidDevice != null)
            {
                var orgButtonArams = ObscProfiles[sel_profile_id].ButtonsParam;
                var orgFnButtonArams = ObscProfiles[sel_profile_id].FnButtonsParam;
                var i = 0;
                // Default and current lists are paired by position, so the profile's lists must be
                // at least as long as the default lists.
                foreach (var item in ProfileDefalut.ButtonsParam)
                {
                    if (!item.Compare(orgButtonArams[i]))
                    {
                        if (this is IKeyboard)
                        {
                            var usageId = KeyIdToKeyUsageId(item.KeyId);
                            // Keyboard functions 0x0C to 0x0F are not sent to the device but are
                            // still copied into the local profile below.
                            if (item.FunctionId < 0x0c || item.FunctionId > 0x0f)
                            {
                                var keyCode = KeyDataToKeyCode(item.FunctionId, item.Data);
                                // A usage with a MediaKeyMap entry is sent as its 16-bit code; any
                                // other usage is sent as the raw usage byte.
                                var usageCode = VirtualUsageId2KeyCode(usageId);
                                if (usageCode != 0)
                                    backupSuccessFlag = HidDevice.SetKeyAssign(sel_profile,
                                    (short)usageCode,
                                    sel_fn_layer,
                                    keyCode);
                                else
                                    backupSuccessFlag = HidDevice.SetKeyAssign(sel_profile,
                                    usageId,
                                    sel_fn_layer,
                                    keyCode);
                            }
                        }
                        else if (this is IMouse)
                            backupSuccessFlag = HidDevice.SetButtonAssign(sel_profile,
                                (byte)item.KeyId, sel_fn_layer,
                                item.FunctionId, item.Data, item.Data.Length);

                        // The local profile is updated whether or not the device write succeeded.
                        orgButtonArams[i].FunctionId = item.FunctionId;
                        orgButtonArams[i].KeyId = item.KeyId;
                        orgButtonArams[i].Context = $"{item.Context}";
                        orgButtonArams[i].Name = $"{item.Name}";
                        orgButtonArams[i].CopyParam(item.Data);

                    }
                    i++;
                }

                i = 0;
                // Fn-layer keys are always written to layer 1, while the main keys above use the
                // current sel_fn_layer.
                foreach (var item in ProfileDefalut.FnButtonsParam)
                {
                    if (!item.Compare(orgFnButtonArams[i]))
                    {
                        if (this is IKeyboard)
                        {
                            var usageId = KeyIdToKeyUsageId(item.KeyId);
                            if (item.FunctionId < 0x0c || item.FunctionId > 0x0f)
                            {
                                var keyCode = KeyDataToKeyCode(item.FunctionId, item.Data);
                                var usageCode = VirtualUsageId2KeyCode(usageId);
                                if (usageCode != 0)
                                    backupSuccessFlag = HidDevice.SetKeyAssign(sel_profile, (short)usageCode,
                                    1,
                                    keyCode);
                                else
                                    backupSuccessFlag = HidDevice.SetKeyAssign(sel_profile, usageId,
                                    1,
                                    keyCode);
                            }
                        }
                        else if (this is IMouse)
                            backupSuccessFlag = HidDevice.SetButtonAssign(sel_profile,
                                (byte)item.KeyId, 1, item.FunctionId, item.Data, item.Data.Length);

                        orgFnButtonArams[i].FunctionId = item.FunctionId;
                        orgFnButtonArams[i].KeyId = item.KeyId;
                        orgFnButtonArams[i].Context = $"{item.Context}";
                        orgFnButtonArams[i].Name = $"{item.Name}";
                        orgFnButtonArams[i].CopyParam(item.Data);
                    }
                    i++;
                }

                // The device configuration is saved and the base defaults restored after both key
                // lists, and neither result affects the return value.
                SaveProfiles();
                base.SetFunctionDefault();
            }

            return backupSuccessFlag;
        }

        /// <summary>
        ///     恢复上次保存
        /// </summary>
        public override bool SetFunctionBackup()
        {
            // Mirrors SetFunctionDefault, but the target values come from ObscProfileBackup for
            // the selected profile, and the base restore runs first.
            bool backupSuccessFlag = false;
            if (HidDevice != null)
            {
                base.SetFunctionBackup(); // 恢复总置位

                var i = 0;
                var orgButtonArams = ObscProfiles[sel_profile_id].ButtonsParam;
                var orgFnButtonArams = ObscProfiles[sel_profile_id].FnButtonsParam;

                var orgButtonArams_Backup = ObscProfileBackup[sel_profile_id].ButtonsParam;
                var orgFnButtonArams_Backup= ObscProfileBackup[sel_profile_id].FnButtonsParam;

                // Backup and current lists are paired by position, so both must have the same
                // order and the current list must be at least as long.
                foreach (var item in orgButtonArams_Backup)
                {
                    if (!item.Compare(orgButtonArams[i]))
                    {
                        if (this is IKeyboard)
                        {
                            var usageId = KeyIdToKeyUsageId(item.KeyId);
                            if (item.FunctionId < 0x0c || item.FunctionId > 0x0f)
                            {
                                var keyCode = KeyDataToKeyCode(item.FunctionId, item.Data);
                                var usageCode = VirtualUsageId2KeyCode(usageId);
                                if (usageCode != 0)
                                    backupSuccessFlag = HidDevice.SetKeyAssign(sel_profile, 
                                    (short)usageCode,
                                    sel_fn_layer,
                                    keyCode);
                                else
                                    backupSuccessFlag = HidDevice.SetKeyAssign(sel_profile,
                                    usageId,
                                    sel_fn_layer,
                                    keyCode);
                            }
                        }
                        else if (this is IMouse)
                            backupSuccessFlag = HidDevice.SetButtonAssign(sel_profile, 
                                (byte)item.KeyId, sel_fn_layer, 
                                item.FunctionId, item.Data, item.Data.Length);

                        orgButtonArams[i].FunctionId = item.FunctionId;
                        orgButtonArams[i].KeyId = item.KeyId;
                        orgButtonArams[i].Context = $"{item.Context}";
                        orgButtonArams[i].Name = $"{item.Name}";
                        orgButtonArams[i].CopyParam(item.Data);
                    }
                    i++;
                }

                i = 0;
                foreach (var item in orgFnButtonArams_Backup)
                {
                    if (!item.Compare(orgFnButtonArams[i]))
                    {
                        if (this is IKeyboard)
                        {
                            var usageId = KeyIdToKeyUsageId(item.KeyId);
                            if (item.FunctionId < 0x0c || item.FunctionId > 0x0f)
                            {
                                var keyCode = KeyDataToKeyCode(item.FunctionId, item.Data);
                                var usageCode = VirtualUsageId2KeyCode(usageId);
                                if (usageCode != 0)
                                    backupSuccessFlag = HidDevice.SetKeyAssign(sel_profile, (short)usageCode,
                                    1,
                                    keyCode);
                                else
                                    backupSuccessFlag = HidDevice.SetKeyAssign(sel_profile, usageId,
                                    1,
                                    keyCode);
                            }
                        }
                        else if (this is IMouse)
                            backupSuccessFlag = HidDevice.SetButtonAssign(sel_profile,
                                (byte)item.KeyId, 1, item.FunctionId, item.Data, item.Data.Length);
                        orgFnButtonArams[i].FunctionId = item.FunctionId;
                        orgFnButtonArams[i].KeyId = item.KeyId;
                        orgFnButtonArams[i].Context = $"{item.Context}";
                        orgFnButtonArams[i].Name = $"{item.Name}";
                        orgFnButtonArams[i].CopyParam(item.Data);
                    }
                    i++;
                }
            }

            // A pending _profileTemp replaces the backup entry and is then cleared; this and the
            // disk write run even when there is no handle.
            if (_profileTemp != null)
            {
                ObscProfileBackup[sel_profile_id] = Clone(_profileTemp);
                _profileTemp = null;
            }
            // The selected profile's backup is always rewritten to disk.
            BackupHarddiskProfile(sel_profile_id, ObscProfileBackup[sel_profile_id]);

            return backupSuccessFlag;
        }

        #endregion

        #region Macro

        /// <summary>
        ///     硬件宏Id对应内存地址
        /// </summary>
        /// <returns></returns>
        public Dictionary<int, int> MacroKeys { get => _macroKeys; set => _macroKeys = value; }
        private Dictionary<int, int> _macroKeys = new Dictionary<int, int>();

        /// <summary>
        /// A macro header is one four-byte unit FF FF b2 b3. The id is the low six bits of b2, and
        /// the length in units is b3 shifted left two plus the top two bits of b2. For b2 0x85 and
        /// b3 0x03 the id is 5 and the length 14. A zero id or length marks the end.
        /// </summary>
        private bool CheckMacroHead(byte[] data, out short macroId, out short len)
        {
            macroId = 0; len = 0;
            var b = data != null && data.Length == 4 && data[0] == 0xff && data[1] == 0xff;
            if (b)
            {
                // Six bits limit ids to 1 to 63; WriteMemorryMacro packs the header the same way.
                macroId = (byte)(data[2] & 0x3F);
                len = (short)((data[3] << 2) | ((data[2] & 0xC0) >> 6));
                b = macroId > 0x00 && len > 0;
            }
            return b;
        }
        /// <summary>
        ///  读取一个HyMacro
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        private HyFwMarco GetOneHyMacro(ref short address)
        {
            // Reads one macro at a unit address and moves the address past it; device addresses
            // count four-byte units, one for the header and MacroLen for the data. Returns null
            // when the header read fails or the header is not valid.
            byte[] data = null;

            var ret = HidDevice.ReadMarco(address, 1, ref data);
            HyFwMarco hyMacro = null;
            if (ret)
            {
                // StartAddress is the unit right after the header, the value that
                // SetKeyFunctionToMacro passes to the device.
                address = (short)(address + 1);
                if (CheckMacroHead(data, out var macroId, out var macroLen))
                {
                    hyMacro = new HyFwMarco
                    {
                        MacroId = macroId, MacroLen = macroLen,
                        StartAddress = address
                    };

                    #region data
                    // Data is read in blocks of 14 units and then the remainder; a length of 30
                    // gives two 14-unit reads and one 2-unit read, leaving the address 31 units
                    // after the header start.
                    var rest = (byte) (macroLen % 14);
                    var count = macroLen / 14;
                    for (var i = 0; i < count; i++)
                    {
                        // A failed block read ends the block loop early and leaves MacroData
                        // shorter than MacroLen units.
                        if (!HidDevice.ReadMarco(address, 14, ref data))
                            break;
                        foreach (var item in data) hyMacro.MacroData.Add(item);
                        address = (short)(address + 14);
                    }

                    if (rest != 0 && HidDevice.ReadMarco(address, rest, ref data))
                    {
                        foreach (var item in data)
                            hyMacro.MacroData.Add(item);
                        address = (short)(address + rest);
                    }

                    #endregion
                }
            }

            return hyMacro;
        }

        /// <summary>
        ///     读取存储区内的宏
        /// </summary>
        /// <returns></returns>
        public void ReadMemorryMacros(out List<HyFwMarco> menMacros)
        {
            // Walks device memory from address 0, one macro after another, until a header read
            // fails or is invalid; macros are named "Macro 0", "Macro 1" and so on in the order
            // found.
            menMacros = new List<HyFwMarco>();
            if (HidDevice != null)
            {
                short address = 0;
                // The loop stops only when GetOneHyMacro returns null, so it depends on memory
                // ending in an invalid header or a failed read.
                while (true)
                {
                    var macro = GetOneHyMacro(ref address);
                    if (macro == null)
                        break;
                    macro.Name = $"Macro {menMacros.Count}";
                    menMacros.Add(macro);
                }
            }
        }

        /// <summary>
        /// 读取没有环境宏列表,不包含锁存宏和环境宏地址
        /// 稳定的备份方法
        /// </summary>
        /// <returns></returns>
        public List<HyFwMarco> ReadMemorryMacros_Backup()
        {
            // Reads 14-unit (56-byte) blocks and scans them unit by unit. A unit starting 00 00,
            // or any non-header unit whose fourth byte is 0xFF, ends the scan; FF FF starts a new
            // macro.
            var mmList = new List<HyFwMarco>();
            if (HidDevice != null)
            {
                short address = 0;
                var b = false;
                bool is_marcoEnd = false;
                byte[] readMarcoData = new byte[56];
                int startData = 0;
                HyFwMarco hyMacro = null;
                int failCount = 0;
                // The loop ends once a block was read and an end marker found, after RETRY_TIME
                // consecutive failed reads, or when the address goes past the largest short value
                // and turns negative.
                do
                {
                    // Each block request is 14 units, which fills the 56-byte buffer.
                    b = HidDevice.ReadMarco(address, 14, ref readMarcoData);
                    if (b)
                    {
                        // The inner loop can run 52 times, but once startData reaches 56 it is
                        // reset and the loop breaks, so each block contributes 14 units.
                        for (int k = 0; k < readMarcoData.Length - 4; k++)
                        {
                            if (startData >= readMarcoData.Length)
                            {
                                startData = 0;
                                break;
                            }

                            byte[] buf = new byte[4];
                            Array.Copy(readMarcoData, startData, buf, 0, 4);
                            // An end marker before any header sets mmList to null, so the method
                            // then returns null rather than an empty list.
                            if (buf[0] == 0 && buf[1] == 0)
                            {
                                is_marcoEnd = true;
                                if (null != hyMacro)
                                {
                                    mmList.Add(hyMacro);
                                    break;
                                }

                                mmList = null;//手动清掉上一个宏
                                break;
                            }

                            if (buf[0] == 0xff && buf[1] == 0xff)
                            {
                                if (hyMacro != null)
                                    mmList.Add(hyMacro);
                                hyMacro = new HyFwMarco();
                                // The cast to byte keeps only the low eight bits, so the id equals
                                // b2.
                                hyMacro.MacroId = (byte)(((buf[3] & 0xf) << 8) | buf[2]);
                            }
                            else
                            {
                                // A non-header unit with 0xFF in its fourth byte is taken as the
                                // end of the stored macros.
                                if (buf[3] == 0xff)
                                {
                                    is_marcoEnd = true;
                                    mmList.Add(hyMacro);
                                    break;
                                }


                                for (int i = 0; i < 4; i++)
                                {
                                    hyMacro.MacroData.Add(buf[i]);
                                }
                            }

                            startData += 4;
                            // MacroLen counts every unit attached to the macro, including its
                            // header, unlike the length stored in the header.
                            hyMacro.MacroLen = (short)(hyMacro.MacroLen + 1);
                        }
                        address = (short)(address + 14);
                        // A successful block moves on by 14 units and clears the failure count.
                        failCount = 0;
                    }
                    else if (++failCount >= RETRY_TIME)
                        break;

                } while ((!b || !is_marcoEnd) && address >= 0);
            }
            return mmList;
        }

        /// <param name="tgMacro"></param>
        /// <param name="hyMacro"></param>
        public void TogranMacroToHyMacro(MacroBase tgMacro, out HyFwMarco hyMacro, int address)
        {
            // Converts an editor macro into device form placed at the given header address;
            // hyMacro stays null when the input is null or has no convertible events.
            hyMacro = null;
            if (tgMacro != null)
            {
                var macroData = TogranMacroData2HyMacroData(tgMacro.Data);
                if (macroData != null)
                {
                    //MacroEvent
                    hyMacro = new HyFwMarco
                    {
                        MacroId = tgMacro.ID,
                        Name = Encoding.Unicode.GetString(tgMacro.Name),
                    };
                    foreach (var item in macroData)
                    {
                        // Each event's 32-bit ComboData is stored least significant byte first,
                        // making one four-byte unit per event.
                        hyMacro.MacroData.Add((byte)(item.ComboData & 0xff));
                        hyMacro.MacroData.Add((byte)((item.ComboData >> 8) & 0xff));
                        hyMacro.MacroData.Add((byte)((item.ComboData >> 16) & 0xff));
                        hyMacro.MacroData.Add((byte)((item.ComboData >> 24) & 0xff));
                    }
                    // MacroLen counts events, which equals the number of four-byte data units.
                    hyMacro.MacroLen = (short)macroData.Count;
                    // The header takes the unit at address, so the data starts one unit later.
                    hyMacro.StartAddress = address + 1;
                }
            }
        }

        /// <summary>
        ///     向内存中写入宏命令
        ///     必须清除掉所有宏再重新写入
        /// </summary>
        /// <param name="hyFwMarco"></param>
        public void WriteMemorryMacro(HyFwMarco hyFwMarco)
        {
            // Writes header and data at StartAddress minus one in chunks of at most 48 bytes (12
            // units); a failed chunk stops the write and leaves the macro partly written.
            if (hyFwMarco != null)
            {
                int srcData = 0;
                var totalBytes = hyFwMarco.MacroData.Count + 4;
                var marcoData = new byte[totalBytes];
                marcoData[0] = 0xff;
                marcoData[1] = 0xff;
                // Packs the length's low two bits into the top of b2 and the id's low six bits
                // below them, then the length shifted right by two into b3; id 5 with length 14
                // gives b2 0x85 and b3 0x03.
                marcoData[2] = (byte)(((hyFwMarco.MacroLen & 0x03) << 6) | (hyFwMarco.MacroId & 0x3F));
                marcoData[3] = (byte)((((hyFwMarco.MacroLen & 0x3FFFF) >> 2)));
                Buffer.BlockCopy(hyFwMarco.MacroData.ToArray(), 0, marcoData, 4, hyFwMarco.MacroData.Count);
                // Addresses are in four-byte units, so each chunk advances the address by its byte
                // count divided by four.
                var StoreAddress = hyFwMarco.StartAddress - 1;
                while (srcData < totalBytes)
                {
                    // With 30 data units plus the header, 124 bytes are written as 48, 48 and 28
                    // bytes, that is 12, 12 and 7 units.
                    var bytes = totalBytes - srcData > 48 ? 48 : totalBytes - srcData;
                    var buffer = new byte[bytes];
                    Buffer.BlockCopy(marcoData, srcData, buffer, 0, bytes);
                    byte lenW = (byte)(bytes / 4);

                    // The unit count is bytes divided by four, so MacroData must be a multiple of
                    // four bytes, as TogranMacroToHyMacro produces.
                    if (!HidDevice.WriteMarco((short)StoreAddress, lenW, buffer))
                    {
                        DebugString($"fail ========== Save macro!");
                        return;
                    }

                    srcData += bytes;
                    StoreAddress += lenW;
                }
            }
        }
        /// <summary>
        /// 读取硬盘宏
        /// </summary>
        /// <returns></returns>
        public void ReadHardiskMacro(out List<HyFwMarco> hdMacros)
        {
            // Loads every macro file from the shared macro folder and lays the macros out one
            // after another from unit 0, each taking a header unit plus MacroLen units.
            hdMacros = new List<HyFwMarco>();
            List<string> macroPath;
            // The file order returned here decides every macro's address, so adding or removing a
            // file shifts the macros after it.
            FileOperator.FindFiles(out macroPath, macroDirectory, MacroBase.FILE_EXT, true, true, false);
            int address = 0;
            foreach (var filepath in macroPath)
            {
                var name = FileOperator.GetFileBaseName(filepath);
                using (var fs = new System.IO.FileStream(filepath, System.IO.FileMode.Open))
                {
                    var orgData = new byte[fs.Length];
                    fs.Read(orgData, 0, orgData.Length);
                    fs.Close();
                    MacroPackage macroPeakage = new MacroPackage();
                    var ret = MacroPackage.ByteToMacroPackage(orgData, ref macroPeakage, null);
                    // Files that fail to parse, or that yield no events, are skipped and take up
                    // no space.
                    if (ret == 0)
                    {
                        var tgMacro = MacroBase.MacroPakege2MacroBase(macroPeakage);
                        HyFwMarco hyMacro;
                        TogranMacroToHyMacro(tgMacro, out hyMacro, address);
                        if (hyMacro != null)
                        {
                            // With a first macro of 10 events, its header is at 0 and data at 1,
                            // and the next header goes at 11.
                            address += (hyMacro.MacroLen + 1);
                            hdMacros.Add(hyMacro);
                        }
                    }
                }
            }
        }
        /// <summary>
        ///     匹配硬盘宏与硬件宏，匹配成功则按硬盘宏修正硬件宏
        /// </summary>
        public void SaveMacros()
        {
            // Makes device memory match the disk macros: a disk macro is written when the device
            // lacks its id or holds different data or a different start address. Device macros
            // whose ids are not on disk are left untouched.
            List<HyFwMarco> memorryMacros;
            ReadMemorryMacros(out memorryMacros);
            List<HyFwMarco> hdMacros;
            ReadHardiskMacro(out hdMacros);
            // _finalMacros is rebuilt from the disk list only, so lookups see the disk layout even
            // where a write fails.
            _finalMacros.Clear();
            foreach (var hdMacro in hdMacros)
            {
                _finalMacros.Add(hdMacro);
                var b = false;
                if (memorryMacros != null)
                {
                    foreach (var buf in memorryMacros)
                    {
                        if (buf.MacroId == hdMacro.MacroId)
                        {
                            b = true;
                            // Only data bytes and start address are compared; a length-only
                            // difference with equal data is not rewritten.
                            if (!Enumerable.SequenceEqual(buf.MacroData, hdMacro.MacroData) ||
                                buf.StartAddress != hdMacro.StartAddress)
                            {
                                WriteMemorryMacro(hdMacro);
                            }
                        }
                    }
                }
                // No device macro with the same id means a fresh write at the disk-computed
                // address.
                if (!b)
                {
                    WriteMemorryMacro(hdMacro);
                }
			}
        }
        /// <summary>
        /// Empty in the base class; models that cache macro parameters per key override it.
        /// </summary>
        public virtual void UpdateHyKeyMacroParam()
        {

        }
        /// <summary>
        /// 由宏地址得到id
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        public byte MacroAdreesToIndex(short address)
        {
            // Finds the macro whose data starts at the address and returns its id cut to a byte; 0
            // means no match, which no valid macro id can be.
            byte id = 0x00;
            foreach (var marco in _finalMacros)
            {
                if (address == marco.StartAddress)
                {
                    id = (byte)marco.MacroId;
                    break;
                }
            }

            return id;
        }
        public byte MacroAdreesToIndex(short address, List<HyFwMarco> macroList)
        {
            // Same lookup against a caller-supplied list, such as one read straight from device
            // memory.
            byte id = 0x00;
            foreach (var marco in macroList)
            {
                if (address == marco.StartAddress)
                {
                    id = (byte)marco.MacroId;
                    break;
                }
            }

            return id;
        }

        /// <param name="address"></param>
        public string MacroAdreesToName(short address)
        {
            // Returns the name of the macro starting at the address, or an empty string when none
            // does.
            string name = "";
            foreach (var marco in _finalMacros)
            {
                if (address == marco.StartAddress)
                {
                    name = marco.Name;
                    break;
                }
            }

            return name;
        }

        /// <summary>
        ///     通过宏ID获取宏所在内存的地址
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public int MacroIndexToAddress(int id)
        {
            // Returns 0 when the id is unknown; a real start address is at least 1 because the
            // header always comes first.
            var address = 0;
            foreach (var item in _finalMacros)
            {
                if (id == item.MacroId)
                {
                    address = item.StartAddress;
                    break;
                }
            }

            return address;
        }

        /// <summary>
        ///     设置键盘按键宏功能
        /// </summary>
        /// <returns></returns>
        public bool SetKeyFunctionToMacro(byte usageId, short macroId)
        {
            // Binds the key to the macro's start address and length as last computed by
            // SaveMacros; false when the id is not in _finalMacros.
            bool b = false;
            foreach (var marco in _finalMacros)
            {
                if (macroId == marco.MacroId)
                {
                    b = HidDevice.SetKeyMacro(usageId, marco.MacroLen, (short)marco.StartAddress);
                    break;
                }
            }
            return b;
        }

        #region 设备工作模式

        /// <summary>
        /// Both mode members are empty in this class; device mode here is read through
        /// GetOHIDDeviceMode and QueryOHIDDeviceMode instead.
        /// </summary>
        public override void SetDeviceMode(DeviceMode mode)
        {
        }

        public override void GetDeviceMode(ref byte mode)
        {
        }
        #endregion
        #endregion
        #region 电池
        /// <summary>
        /// Default low-battery threshold; models override it.
        /// </summary>
        public virtual byte LowLevel => 20;

        public byte BatteryLevel
        {
            get;
            set;
        }
        public byte BatteryStatus { get; set; }
        #endregion

        #region 触发点

        /// <summary>
        ///     检查宏事件延时
        /// </summary>
        /// <param name="newData"></param>
        /// <param name="orgData"></param>
        /// <param name="pos"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        private short CheckMacroDelay(short newData, byte[] orgData, ref int pos, ref int id)
        {
            // Reads the delay that follows an event and advances id past the event and its delay
            // bytes. When fewer than three bytes remain, the incoming newData is returned
            // unchanged and id moves two bytes on.
            var len = orgData.Length;
            if (id + 2 < len)
            {
                // The byte after an event selects its delay form: 10 is a one-byte delay, 11 a
                // two-byte big-endian delay, 12 a three-byte delay, and 13 is a fixed 200.
                // Anything else falls back to 10 and consumes only the event itself. pos always
                // advances by one four-byte output unit. A delay is held within the 14 bits
                // GetComboDataOHID packs (at most 0x3FFF).
                if (orgData[id + 2] == 10)
                {
                    // For 04 1E 0A 32 the delay is 0x32 = 50 and the next event starts four bytes
                    // on.
                    newData = orgData[id + 3];
                    pos += 4;
                    id += 4;
                }
                else if (orgData[id + 2] == 11)
                {
                    // For 0B 01 2C the delay is 0x012C = 300; two delay bytes must follow the
                    // marker.
                    newData = (short)Math.Min((orgData[id + 3] << 8) | (orgData[id + 4]), 0x3FFF);
                    pos += 4;
                    id += 5;
                }
                else if (orgData[id + 2] == 12)
                {
                    // For 0C 01 00 00 the value 0x10000 is clamped to 0x3FFF.
                    newData = (short)Math.Min((orgData[id + 3] << 16) | (orgData[id + 4] << 8) | (orgData[id + 5]), 0x3FFF);
                    pos += 4;
                    id += 6;
                }
                else if (orgData[id + 2] == 13)
                {
                    newData = 200;
                    pos += 4;
                    id += 7;
                }
                else
                {
                    newData = 10;
                    pos += 4;
                    id += 2;
                }
            }
            else
            {
                pos += 4;
                id += 2;
            }

            return newData;
        }

        public List<HyMacroInfo> TogranMacroData2HyMacroData(byte[] orgData)
        {
            // Turns editor macro bytes into device events: button, key make and key break, and
            // vertical wheel are converted, while other event kinds are skipped by their fixed
            // sizes. Each pass of the loop, including a skip, adds one entry. Returns null for
            // null, empty, or a single zero byte.
            var list = new List<HyMacroInfo>();
            if (orgData == null || orgData.Length == 0)
                return null;
            if (orgData.Length == 1 && orgData[0] == 0)
                return null;
            var hyMacroeve = new HyMacroInfo();
            var pos = 0;
            var count = orgData.Length;
            var tempKeyCode = (short)0;
            var id = 0;
            // Reading stops at a 0x00 event or the end of the data. For 04 04 0A 32 05 04 0A 32 00
            // the result is a press and a release of code 0x04, each with delay 50.
            while (id < count)
            {
                hyMacroeve = new HyMacroInfo();
                if (orgData[id] == 0x00) //EventIndex.EMPTY
                    break;
                if (orgData[id] == 0x01) //EventIndex.BUTTON
                {
                    // A nonzero button mask is a press (flag 0x01); a zero mask is a release (flag
                    // 0x08).
                    if (orgData[id + 1] != 0)
                        hyMacroeve.KeyFlag = 0x01;
                    else
                        hyMacroeve.KeyFlag = 0x08;

                    switch (orgData[id + 1])
                    {
                        case 0x00:
                            // A release carries the code of the last pressed button, kept in
                            // tempKeyCode; masks other than those listed leave KeyCode at its
                            // default.
                            hyMacroeve.KeyCode = tempKeyCode;
                            break;
                        case 0x01:
                            hyMacroeve.KeyCode = tempKeyCode = (short)HID_MOUSE_BT_LEFT;
                            break;
                        case 0x02:
                            hyMacroeve.KeyCode = tempKeyCode = (short)HID_MOUSE_BT_RIGHT;
                            break;
                        case 0x04:
                            hyMacroeve.KeyCode = tempKeyCode = (short)HID_MOUSE_BT_MIDDLE;
                            break;
                        case 0x10:
                            hyMacroeve.KeyCode = tempKeyCode = (short)HID_MOUSE_BT_BACK;
                            break;
                        case 0x08:
                            hyMacroeve.KeyCode = tempKeyCode = (short)HID_MOUSE_BT_FORWARD;
                            break;
                    }

                    // Every converted event takes its delay from the bytes that follow it, which
                    // also moves id to the next event.
                    hyMacroeve.DelayValue = CheckMacroDelay(hyMacroeve.DelayValue, orgData, ref pos, ref id);
                }
                else if (orgData[id] == 0x04) //EventIndex.KEYCODE_MAKE
                {
                    hyMacroeve.KeyFlag = 0x01;
                    // Key make and break use the raw key code byte, with flag 0x01 for make and
                    // 0x00 for break.
                    hyMacroeve.KeyCode = orgData[id + 1];
                    hyMacroeve.DelayValue = CheckMacroDelay(hyMacroeve.DelayValue, orgData, ref pos, ref id);
                }
                else if (orgData[id] == 0x05) //EventIndex.KEYCODE_BREAK
                {
                    hyMacroeve.KeyFlag = 0x00;
                    hyMacroeve.KeyCode = orgData[id + 1];
                    hyMacroeve.DelayValue = CheckMacroDelay(hyMacroeve.DelayValue, orgData, ref pos, ref id);
                }
                else if (orgData[id] != 0x0f && orgData[id] != 0x10)
                {
                    if (orgData[id] == 0x02) //EventIndex.WHEEL
                    {
                        // A wheel byte of 0xFF picks the ZVR code and any other value picks ZVL.
                        hyMacroeve.KeyCode = orgData[id + 1] == 0xff ? (short)HID_MOUSE_BT_ZVR : (short)HID_MOUSE_BT_ZVL;
                        hyMacroeve.DelayValue = CheckMacroDelay(hyMacroeve.DelayValue, orgData, ref pos, ref id);
                    }
                    else
                    {
                        // Skipped event kinds advance id by their fixed byte size; unknown kinds
                        // advance by one byte.
                        switch ((EventIndex)orgData[id])
                        {
                            case EventIndex.BUTTON:
                                id += 2;
                                break;
                            case EventIndex.WHEEL:
                                id += 2;
                                break;
                            case EventIndex.CURSOR:
                                id += 5;
                                break;
                            case EventIndex.POWER_MAKE:
                                id += 2;
                                break;
                            case EventIndex.POWER_BREAK:
                                id += 2;
                                break;
                            case EventIndex.MEDIA_MAKE:
                                id += 2;
                                break;
                            case EventIndex.MEDIA_BREAK:
                                id += 2;
                                break;
                            case EventIndex.DELAY_1:
                                id += 2;
                                break;
                            case EventIndex.DELAY_2:
                                id += 3;
                                break;
                            case EventIndex.DELAY_3:
                                id += 4;
                                break;
                            case EventIndex.DELAY_RND:
                                id += 5;
                                break;
                            case EventIndex.DIGITIZER:
                                id += 6;
                                break;
                            default:
                                id++;
                                break;
                        }
                    }
                }
                else
                {
                    // Events 0x0F and 0x10 are passed over as two-byte events.
                    id += 2;
                }

                // Packs the fields into ComboData, which TogranMacroToHyMacro later writes as one
                // four-byte unit.
                hyMacroeve.GetComboDataOHID();
                list.Add(hyMacroeve);
            }

            return list;
        }
        #endregion

        #region 三星8K光轴
        public void SaveTravelProfile(HyOHIDTravelProfile hyTravelProfile,string path)
        {
            // Writes the object as XML; a failure is only logged.
            if (!XmlHelper.SaveObjectAsXml(hyTravelProfile, path))
                DebugString("XXXXX_Save Travel XML Failed!!!!!");
        }
        public HyOHIDTravelProfile DecodeTravelProfile(string path)
        {
            // A missing file is logged and null is returned.
            if (!System.IO.File.Exists(path))
            {
                DebugString("XXXXX_Read Travel XML Failed!!!!!");
                return null;
            }
            return XmlHelper.DecodeXml<HyOHIDTravelProfile>(path);
        }

        public void GetTravelProfile(out HyOHIDTravelProfile travelProfile)
        {
            // Uses TravelProfile.xml in the profile folder set by CreateDataDirectory; without the
            // file a default object is returned, and after a read there is a 100 ms delay.
            travelProfile = new HyOHIDTravelProfile();
            var path = string.Format(@"{0}\TravelProfile.{1}", profileDirectory, "xml");
			if(System.IO.File.Exists(path))
			{
                travelProfile = DecodeTravelProfile(path);
				HighPrecisionTimer.Delay2(100);
			}
		}

        public void SaveTravelProfile()
        {
            // Saves to the same path that GetTravelProfile reads.
            var path = string.Format(@"{0}\TravelProfile.{1}", profileDirectory, "xml");
            SaveTravelProfile(HyTravelProfileParam,path);
        }

        /// <summary>
        /// Empty in the base class; ResetProfile and NoticeResetProfile call it so models can
        /// rebuild travel data.
        /// </summary>
        public virtual void ResetTravel()
        {

        }
        #endregion

        #region Properties

        /// <summary>
        /// Capability flags read by the shared logic above: IsSupportQueryMode gates the mode query
        /// in Initialize, IsStripLed picks the strip effect tables, and IsSupportMultiProfiles
        /// picks the slot loop in GetProfiles. Most default to false and models override them.
        /// </summary>
        public virtual bool IsSupportQueryMode => false;

        public virtual bool IsLockFnMode => false;

        public virtual bool IsSupportReport => false;
        public virtual bool IsStripLed => false;

        public virtual bool IsSupportMultiProfiles => false;

        public virtual bool IsSupportSTFunc => false;

        public virtual bool IsSupportFBtnEnabled => false;

        public virtual bool IsBigKeyBoard => false;

        public virtual bool IsRTTriggerV2 => false;

        public virtual bool IsSupportSwitchGameMode => false;

        /// <summary>
        /// Unlike most flags, competitive mode and LED sleep default to true.
        /// </summary>
        public virtual bool IsCompetitiveMode => true;

        public virtual bool IsSupportLedSleep => true;

        #region 竞技模式
        /// <summary>
        /// Esport is also the result both mode queries return when the device never answers.
        /// </summary>
        public enum OHIDDeviceMode { Standard, Esport, Turbo, Invalid };

        /// <summary>
        /// Polls the competitive flag up to five times, 50 ms apart after each failure. A reply of
        /// true means Turbo and false means Standard; no reply means Esport.
        /// </summary>
        public virtual OHIDDeviceMode GetOHIDDeviceMode()
        {
            OHIDDeviceMode mode;
            bool b = false;
            bool bSupport = false;
            int i = 0;
            do
            {
                bSupport = HidDevice.GetCompetitiveFlag(ref b);
                if (!bSupport)
                    HighPrecisionTimer.Delay2(50);
                i++;
            } while (!bSupport && i < 5);
            if (bSupport)
            {
                mode = b ? OHIDDeviceMode.Turbo : OHIDDeviceMode.Standard;
            }
            else
                mode = OHIDDeviceMode.Esport;
            return mode;
        }

		/// <summary>
		/// Polls the toggle mode up to six times, sleeping 100 ms after a failure or a zero reply,
		/// and reopens the device after the third failed try. A successful reply ends the loop even
		/// when it is zero.
		/// </summary>
		public virtual OHIDDeviceMode QueryOHIDDeviceMode()
        {
            OHIDDeviceMode mode = OHIDDeviceMode.Standard;
            byte toggleMode = 0;
            bool bSupport = false;
            int i = 0;
            do
            {
                bSupport = HidDevice.QueryToggleMode(ref toggleMode);
                if (!bSupport || toggleMode == 0)
                    HighPrecisionTimer.Delay2(100);
				if (!bSupport && i == 2)
					HidDevice.ReOpen();
				i++;
            } while (!bSupport && i < 6);
            // Reply 0x02 is Turbo, 0x01 Standard and 0xFF Invalid; any other reply, 0 included, is
            // Esport.
            if (bSupport)
            {
                if (toggleMode == 0x02)
                {
                    mode = OHIDDeviceMode.Turbo;
                }
                else if(toggleMode == 0x01)
                {
					mode = OHIDDeviceMode.Standard;
				}
                else if (toggleMode == 0xff)
                {
                    mode = OHIDDeviceMode.Invalid;
                }   
				else
				{
					mode = OHIDDeviceMode.Esport;
				}
			}
			else
                mode = OHIDDeviceMode.Esport;
            return mode;
        }

        /// <summary>
        /// Only holds the value; changing it sends nothing to the device and raises no event.
        /// </summary>
        public OHIDDeviceMode DeviceMode
        {
            get => _deviceMode;
            set
            {
                if (value != _deviceMode)
                    _deviceMode = value;
            }
        }
        private OHIDDeviceMode _deviceMode;
        #endregion
        /// <summary>
        /// The base layout is null; models that expose a key layout override KeyboardLayout.
        /// </summary>
        private short[] _keyboardLayout => null;
        public virtual short[] KeyboardLayout => _keyboardLayout;

        #endregion

        #region HyFwMarco

        /// <summary>
        /// Device-side macro record: an id, a length in four-byte units, the unit address where its
        /// data begins, and the data bytes themselves.
        /// </summary>
        [Serializable]
        public class HyFwMarco
        {
            #region 构造函数

            public HyFwMarco(
                short marcoId,
                short marcoLen,
                int startAddress,
                List<byte> marcoData)
            {
                MacroId = marcoId;
                MacroLen = marcoLen;
                MacroData = marcoData;
                StartAddress = startAddress;

                MacroData = new List<byte>();
            }

            /// <summary>
            /// Starts with an empty data list so bytes can be appended straight away.
            /// </summary>
            public HyFwMarco()
            {
                MacroData = new List<byte>();
            }

            #endregion

            #region Properties

            public short MacroId
            {
                get => _macroId;
                set => _macroId = value;
            }

            /// <summary>
            /// Counts four-byte units; ReadMemorryMacros_Backup also counts the header unit here.
            /// </summary>
            public short MacroLen
            {
                get => _macroLen;
                set => _macroLen = value;
            }

            public List<byte> MacroData
            {
                get => _macroData;
                set => _macroData = value;
            }

            /// <summary>
            /// Unit address of the first data unit; the header sits one unit before it.
            /// </summary>
            public int StartAddress { get => _startAddress; set => _startAddress = value; }

            public string Name
            {
                get => _name;
                set => _name = value;
            }

            /// <summary>
            /// Compares address, length and bytes only; the id and name take no part.
            /// </summary>
            public bool ComparerData(HyFwMarco macro)
            {
                return StartAddress == macro.StartAddress
                       && MacroLen == macro.MacroLen
                       && MacroData.SequenceEqual(macro.MacroData);
            }

            #endregion

            #region private

            private short _macroId;
            private short _macroLen;
            private int _startAddress;
            private List<byte> _macroData;
            private string _name;

            #endregion
        }

        #endregion

    }
}
