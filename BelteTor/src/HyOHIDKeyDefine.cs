namespace BelteTor
{
    /// <summary>
    /// Key function ids of the HyOHID keyboard (ProfileKeyButtonParam.FunctionId). They are the
    /// FunctionIndex numbers HyKeyboard uses for the same functions (see its KeyDataToKeyCode,
    /// KeyCodeToKeyData, GetFunctionParam and SetUneditableKey), so KeyLabelParam names them.
    /// </summary>
    public enum HyOHIDKeyWorkMode
    {
        HY_OHID_OFF = 0,
        HY_OHID_MOUSE = 1,
        HY_OHID_SCROLL_WHEEL_VERTICAL = 4,
        HY_OHID_KEY = 6,
        HY_OHID_CONSUMER = 7,
        HY_OHID_SPECIAL = 10,
        /// <summary>
        /// 0x0C to 0x0F are the macro functions (SetFunctionDefault skips that range).
        /// </summary>
        HY_OHID_MACRO = 12,
        HY_OHID_MACRO_START = 13,
        HY_OHID_MACRO_TIGGER = 14,
        HY_OHID_MACRO_CIRCLE = 15,
        HY_OHID_PROFILE = 25,
        HY_OHID_RGB = 30,
        HY_OHID_SCROLL_WHEEL_HORIZONTAL = 34,
        HY_OHID_OBSC_MODE_DPI = 39,
        HY_OHID_OBSC_MOUSE_RATE = 40,
        HY_OHID_OBSC_BLE_PAIR = 41,
        HY_OHID_OBSC_RF_PAIR = 42,
        HY_OHID_OBSC_ADJUST_DPI = 43,
        HY_OHID_SYSTEM = 44,
        HY_OHID_WIN_C_ALT = 45,
        HY_OHID_OBSC_ADJUST_RATE = 46,
        HY_OHID_OS_INFO = 47,
        HY_OHID_RGB_SPEED = 48,
        HY_OHID_RGB_MODE = 49,
        HY_OHID_DIALS = 50,
        HY_OHID_RGB_BRIGHTNESS_UP = 51,
        HY_OHID_RGB_BRIGHTNESS_DOWN = 52,
        HY_OHID_RGB_SIDE = 53,
        HY_OHID_RGB_BRIGHTNESS = 54,
        HY_OHID_RGB_COLOR = 55,
        HY_OHID_DRAGON_JOYSTICK = 0x40,
        HY_OHID_OPEN_FILE = 0xD0,
        HY_OHID_OPEN_MULTIFILE = 0xD1,
        HY_OHID_WEB = 0xD2,
        HY_OHID_RPOLLING_RATE = 0xD4,
        HY_OHID_LED = 0xD5,
        HY_OHID_RGB_STRIP_MODE = 0xD7,
        HY_OHID_PARAM = 0xD8,
        HY_OHID_RF_TEST = 0xD9,
        HY_OHID_QUICK_CHARGE = 0xDB,
        HY_OHID_GAMING_MODE_SWITCH = 0xDC,
        HY_OHID_BATTERY = 0xDD,
        HY_OHID_FN_LOCK = 0xDE,
    }

    /// <summary>
    /// Data[0] codes of the HyOHID key functions. Several sub-modes reuse the same numbers.
    /// </summary>
    public enum HyOHIDKeyWorkModeCode
    {
        /// <summary>
        /// HY_OHID_KEY: 0 is a plain key in Data[1], the others are the HID modifier bits.
        /// </summary>
        HY_OHID_MODE_KEY_STAND = 0x00,
        HY_OHID_MODE_KEY_CTRL = 0x01,
        HY_OHID_MODE_KEY_SHIFT = 0x02,
        HY_OHID_MODE_KEY_ALT = 0x04,
        HY_OHID_MODE_KEY_GUI = 0x08,
        HY_OHID_MODE_KEY_RIGHT_CTRL = 0x10,
        HY_OHID_MODE_KEY_RIGHT_SHIFT = 0x20,
        HY_OHID_MODE_KEY_RIGHT_ALT = 0x40,
        HY_OHID_MODE_KEY_RIGHT_GUI = 0x80,

        /// <summary>
        /// HY_OHID_MOUSE: button numbers.
        /// </summary>
        HY_OHID_MODE_MOUSE_LEFT = 1,
        HY_OHID_MODE_MOUSE_RIGHT = 2,
        HY_OHID_MODE_MOUSE_MIDDLE = 3,
        HY_OHID_MODE_MOUSE_BACK = 4,
        HY_OHID_MODE_MOUSE_FORWARD = 5,

        /// <summary>
        /// HY_OHID_PARAM: start calibration, end calibration, switch layout, version query.
        /// </summary>
        HY_OHID_MODE_PARAM_1 = 1,
        HY_OHID_MODE_PARAM_2 = 2,
        HY_OHID_MODE_PARAM_3 = 3,
        HY_OHID_MODE_PARAM_4 = 4,

        /// <summary>
        /// HY_OHID_SPECIAL: the Fn key.
        /// </summary>
        HY_OHID_MODE_SPEC_FN = 64,
    }

    /// <summary>
    /// Key codes and layout key ids: USB HID keyboard usage ids (0x01 is the layout's Fn key).
    /// </summary>
    public enum HyOHIDKeyCode
    {
        HY_KEY_CODE_LEFT_CTRL = 0xE0,
        HY_KEY_CODE_LEFT_SHIFT = 0xE1,
        HY_KEY_CODE_LEFT_ALT = 0xE2,
        HY_KEY_CODE_LEFT_GUI = 0xE3,
        HY_KEY_CODE_RIGHT_CTRL = 0xE4,
        HY_KEY_CODE_RIGHT_SHIFT = 0xE5,
        HY_KEY_CODE_RIGHT_ALT = 0xE6,
        HY_KEY_CODE_RIGHT_GUI = 0xE7,

        PARAM_LAYOUT_KEY_ID_FN = 0x01,
        PARAM_LAYOUT_KEY_ID_F1 = 0x3A,
        PARAM_LAYOUT_KEY_ID_F12 = 0x45,
        /// <summary>
        /// The layout names LEFT_CTRL the key that shows Alt in Win mode and GUI in Mac mode and
        /// swaps with LEFT_GUI in Mac mode (HyOHIDKeyboard.GetFunctionParam, SetAllConfigByProfile),
        /// which HyKeyboard does with usage 226: so LEFT_CTRL is 0xE2 and LEFT_ALT the 0xE0 key.
        /// </summary>
        PARAM_LAYOUT_KEY_ID_LEFT_CTRL = 0xE2,
        PARAM_LAYOUT_KEY_ID_LEFT_ALT = 0xE0,
        PARAM_LAYOUT_KEY_ID_LEFT_GUI = 0xE3,
        PARAM_LAYOUT_KEY_ID_RIGHT_CTRL = 0xE4,
        /// <summary>
        /// The Mac names of the LEFT_CTRL key (Cmd in Mac mode) and the LEFT_GUI key (Option).
        /// </summary>
        PARAM_LAYOUT_KEY_ID_CMD = 0xE2,
        PARAM_LAYOUT_KEY_ID_LEFT_OPTION = 0xE3,
    }

    /// <summary>
    /// Report-rate ids, in the order of HyOHIDKeyboard's rate table (8000 Hz down to 125 Hz).
    /// </summary>
    public enum HyOHIDRateSpeed
    {
        HY_OHID_RATE_SPEED_LL,
        HY_OHID_RATE_SPEED_L,
        HY_OHID_RATE_SPEED_NORMAL,
        HY_OHID_RATE_SPEED_H,
        HY_OHID_RATE_SPEED_HH,
        HY_OHID_RATE_SPEED_HHH,
        HY_OHID_RATE_SPEED_HHHH,
    }

    /// <summary>
    /// Data[0] of the scroll-wheel functions: one step up, or 0xFF for one step down.
    /// </summary>
    public enum HyOHIDScrollWheelValue
    {
        HY_OHID_SCROLL_WHEEL_ADD = 0x01,
        HY_OHID_SCROLL_WHEEL_REDUCE = 0xFF,
    }

    /// <summary>
    /// Data[0] of HY_OHID_OBSC_RF_PAIR: 1 is the USB mode, 0 the 2.4G pairing.
    /// </summary>
    public enum HyOHIDParameter
    {
        HY_OHID_PARAM_PAIR_USB = 0x01,
    }

    /// <summary>
    /// Data[0] of HY_OHID_OBSC_BLE_PAIR: the zero-based Bluetooth channel.
    /// </summary>
    public enum HyOHIDBleappCode
    {
        HY_OHID_BLE_INDEX_1 = 0,
        HY_OHID_BLE_INDEX_2 = 1,
        HY_OHID_BLE_INDEX_3 = 2,
    }
}
