using BelteTor;

namespace config
{
    /// <summary>
    /// Function ids of the common (profile-on-disk) mice and keyboards, CommonMouse and
    /// CommonKeyboard, in the FunctionIndex numbering that their button parameters
    /// (CommonMouseButtonParam, ButtonParam) and DeviceBase.CheckMacroFunction apply to the same
    /// ids. MOUSE_LEFT_CLICK to MOUSE_SCROLL_RIGHT is the range of the mouse's click and scroll
    /// functions, MouseButton to Wheel (the button or the direction is in Data). FunctionIndex has
    /// no macro turbo: the four TURBO_ names take the four turbo functions that the twin
    /// LdMouse.SetLabelParam marks.
    /// </summary>
    public static class FunctionCode
    {
        public const byte FUNC_OFF = (byte)FunctionIndex.Off;
        public const byte MOUSE_LEFT_CLICK = (byte)FunctionIndex.MouseButton;
        public const byte MOUSE_SCROLL_RIGHT = (byte)FunctionIndex.Wheel;
        public const byte KEYBOARD = (byte)FunctionIndex.CombineKey;
        public const byte MACRO = (byte)FunctionIndex.MacroType1;
        public const byte PROFILE = (byte)FunctionIndex.ProfileN;
        public const byte SPECIAL = (byte)FunctionIndex.SpecialFunction;
        public const byte WHEEL = (byte)FunctionIndex.Wheel;
        public const byte TURBO_CLICK = (byte)FunctionIndex.TurboButton;
        public const byte TURBO_KEYBOARD_KEY = (byte)FunctionIndex.TurboKey;
        public const byte TURBO_MACRO = (byte)FunctionIndex.TurboWheel;
        public const byte TURBO_MOUSE_KEY = (byte)FunctionIndex.TurboCursor;
    }

    /// <summary>
    /// Data[0] of a WHEEL function: 0x01 and 0xFF scroll one notch either way; these two make the
    /// wheel step the DPI instead (once through the stages, or round and round).
    /// </summary>
    public static class WheelParam
    {
        public const byte SWITCH_DPI = 0x02;
        public const byte SWITCH_DPI_LOOP = 0x03;
    }
}

namespace BelteTor.Helpers
{
    /// <summary>
    /// Key ids of the common mouse's wheel, as in its button table (10 wheel up, 11 wheel down).
    /// </summary>
    public static class ButtonId
    {
        public const int ID_WHEEL_CW = 10;
        public const int ID_WHEEL_CCW = 11;
    }
}
