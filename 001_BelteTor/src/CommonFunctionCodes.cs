namespace config
{
    /// <summary>
    /// Function ids of the common (profile-on-disk) mice and keyboards, CommonMouse and
    /// CommonKeyboard. MOUSE_LEFT_CLICK to MOUSE_SCROLL_RIGHT is a range: left, right, middle,
    /// back and forward click, then scroll up, down, left and right.
    /// </summary>
    public static class FunctionCode
    {
        public const byte FUNC_OFF = 0x00;
        public const byte MOUSE_LEFT_CLICK = 0x01;
        public const byte MOUSE_SCROLL_RIGHT = 0x09;
        public const byte KEYBOARD = 0x10;
        public const byte MACRO = 0x11;
        public const byte PROFILE = 0x12;
        public const byte SPECIAL = 0x13;
        public const byte WHEEL = 0x14;
        public const byte TURBO_CLICK = 0x20;
        public const byte TURBO_KEYBOARD_KEY = 0x21;
        public const byte TURBO_MACRO = 0x22;
        public const byte TURBO_MOUSE_KEY = 0x23;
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
