/*
 * Declares the shared vocabulary of the device layer: enums whose numeric values act as ids, a few
 * plain value structs, and the capability interfaces that device classes combine. Nothing here
 * runs, so each enum member's number matters more than its name, and several enums give one value
 * two names. IDevice holds identity and transport; IInputDevice, IKeyboard and IMouse build on it;
 * LED, DPI, battery, sensor, LCD, travel and SOCD interfaces are separate capabilities a device
 * class can add beside them. Many members return a bool and pass data back through ref or out
 * parameters.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using ToolLibrary;
using LangLibrary;
using System.IO;
using System.Collections;
using System.Windows;
using UsbHidDevice;
using System.Windows.Input;
using UiLibrary;
using System.Collections.Concurrent;
using System.Windows.Controls;
using System.Windows.Forms;

namespace BelteTor
{
    /// <summary>
    /// The stored value of each mode is its position here, from Normal = 0 to Advanced = 7, so add
    /// new modes only at the end.
    /// </summary>
    public enum DeviceMode { Normal, Driver, Dfu, Test, Sleep, Off, RfPair, Advanced }
    /// <summary>
    /// Button function ids. A member with no initializer is one more than the member before it. So
    /// Off to MediaKeys are 0 to 8, 9 has no name, VendorKey restarts at 10, and the run goes on to
    /// TempLedStatic = 61. USBSpeed jumps to 63, AIButton to 95 and Program to 208, ending with
    /// SpecialFunction = 228. Inserting a member inside a run shifts every later value in that run,
    /// so add new members only at a run's end or with an explicit value.
    /// </summary>
    public enum FunctionIndex
    {
        Off,
        MouseButton,
        DoubleClick,
        TurboButton,
        Wheel,
        TurboWheel,
        CombineKey,
        PowerKeys,
        MediaKeys,
        /// <summary>
        /// The explicit 10 leaves 9 unnamed; casting 9 still gives a FunctionIndex, but one that
        /// matches no member.
        /// </summary>
        VendorKey = 10,
        TurboKey,
        MacroType1,
        MacroType2,
        MacroType3,
        MacroType4,
        /// <summary>
        /// Worked count: TurboKey is 11 and MacroType1 to MacroType4 are 12 to 15, so DpiStageUp
        /// lands on 16, DpiStageDown on 17, DpiStageN on 18 and DpiStageCycleUp on 19.
        /// </summary>
        DpiStageUp,
        DpiStageDown,
        DpiStageN,
        DpiStageCycleUp,
        DpiStageCycleDown,
        DpiOTF1,
        DpiOTF2,
        ProfileUp,
        ProfileDown,
        ProfileN,
        ProfileCycleUp,
        ProfileCycleDown,
        BrightnessUp,
        BrightnessDown,
        LightingMode,
        Cursor,
        TurboCursor,
        CursorLineMode,
        HorizontalWheel,
        CursorWheelMode,
        CursorGestureMode,
        CombineMouseKey,
        TurboHorizontalWheel,
        DialRotation,
        DialButton,
        BlueToothPair,
        WirelessPair,
        BrightnessCycleUp,
        SettingReset,
        WinMacSwitch,
        ShowBatteryLevel,
        LockWin,
        LightingSpeed,
        LightingDirection,
        BrightnessCycleDown,
        BrightnessStageUp,
        BrightnessStageDown,
        LightingModeV2,
        BrightnessAdjust,
        LightingColorAdjustV2,
        HighPerformanceStatus,
        SnapShot,
        GamingMode,
        PollingRateSwitch,
        WhiteLedTest,
        TempLedStatic,
        /// <summary>
        /// 0x3f is 63, so 62 is unused after TempLedStatic = 61; Controller, SOCDSwicth and
        /// MechanicalShaftSOCD follow as 64, 65 and 66.
        /// </summary>
        USBSpeed = 0x3f,
        Controller,
        SOCDSwicth,
        MechanicalShaftSOCD,
        /// <summary>
        /// 0x5f is 95, and Digitizer follows as 96.
        /// </summary>
        AIButton = 0x5f,
        Digitizer,
        /// <summary>
        /// 0xd0 is 208. Website (209) through SpecialFunction (228) depend on this base and on the
        /// order of the names below it.
        /// </summary>
        Program = 0xd0,
        Website,
        Text,
        Focus,
        ReportRateChange,
        SwitchLayout,
        CheckRGB,
        StripMode,
        SwitchParam,
        RFTest,
        MACKeyDefine,
        QuickScan,
        GameMode,
        QueryBattery,
        LockFn,
        LcdBrightnessDown,
        LcdBrightnessUp,
        LcdSwitch,
        LcdOperate,
        MapleStoryGameMode,
        SpecialFunction,
        /// <summary>
        /// The names the Ld family writes (LdDeviceBase.TogranButtonToLd) for the ids its reverse,
        /// LdButtonToTogran, produces; they share the values above. AIMING has no reverse there;
        /// its 20 is DpiStageCycleDown's value.
        /// </summary>
        NONE = 0,
        /// <summary>
        /// These names reuse values from above, so a switch over FunctionIndex cannot list both a
        /// member and its twin: the compiler rejects duplicate case values. ToString on a shared
        /// value may also return either name. For example, STANDARD_KEY and MouseButton are both 1,
        /// and CONSUMER and CombineKey are both 6.
        /// </summary>
        STANDARD_KEY = 1,
        WHEEL_UP = 2,
        WHEEL_DPI_FORWARD = 3,
        CONSUMER = 6,
        SHORTCUT_KEY = 8,
        /// <summary>
        /// MACROPM_STANDARD_KEY through MACROPM_SEQUENCE_KEY (12 to 15) coincide with MacroType1
        /// through MacroType4. DPI_LOOP and DPI_UP (16, 17) coincide with DpiStageUp and
        /// DpiStageDown.
        /// </summary>
        MACROPM_STANDARD_KEY = 12,
        MACROPM_ONCE = 13,
        MACROPM_LOOP = 14,
        MACROPM_SEQUENCE_KEY = 15,
        DPI_LOOP = 16,
        DPI_UP = 17,
        /// <summary>
        /// 19 is DpiStageCycleUp's value; 18, DpiStageN, has no Ld name here.
        /// </summary>
        DPI_SWITCH = 19,
        AIMING = 20,
    }
    /// <summary>
    /// Function categories. None = -1 sits outside the run. DefaultMode is 0 and the implicit count
    /// reaches Text = 12, so the explicit DigitizerTouch = 13 through ReportRate = 17 continue the
    /// same count without gaps.
    /// </summary>
    public enum FunctionItem
    {
        /// <summary>
        /// -1 differs from every category id, which all start at 0.
        /// </summary>
        None = -1,
        DefaultMode = 0,
        Keboard,
        Mouse,
        Dpi,
        Macro,
        Led,
        Profile,
        Media,
        Shortcut,
        Disable,
        Fn,
        Program,
        Text,
        DigitizerTouch = 13,
        Advance = 14,
        MechanicalShaftSOCD = 15,
        AIButton = 16,
        ReportRate = 17,
    }
    /// <summary>
    /// The byte base type keeps every value within 0 to 255. The device kinds count up from Mouse =
    /// 0 (Keyboard 1, Dongle 2, Headsets 3, Gamecontroller 4, RTDongle 5), while Unknown and Dfu
    /// take 254 and 255. New kinds can therefore follow RTDongle without meeting those two.
    /// </summary>
    public enum DeviceType : byte { Unknown = 254, Dfu = 255, Mouse = 0, Keyboard, Dongle, Headsets, Gamecontroller, RTDongle }
    /// <summary>
    /// Values are positional, from Common = 0 to JmKeyboard = 11, so inserting a family anywhere
    /// but the end renumbers every family after it.
    /// </summary>
    public enum FirmwareType { Common, Togran, Jm, Lch, Hfd, Qf , Airoha, Hy, Alexsa, HyOHID, TgOHID, JmKeyboard}
    /// <summary>
    /// Alexsa effect ids 0 to 15. The eleven named effects come first (Diffusion 0 to Off 10), then
    /// CustomFrame1 to CustomFrame5 take 11 to 15.
    /// </summary>
    public enum AlexsaLedEffectIndex
    {
        Diffusion,
        Wave,
        Rotate,
        Raindrop,
        RunnningLight,
        Single,
        Reactive,
        Breathing,
        Neon,
        Record,
        Off,
        CustomFrame1,
        CustomFrame2,
        CustomFrame3,
        CustomFrame4,
        CustomFrame5,
    }
    /// <summary>
    /// Directions 0 to 7 in declaration order. Default = 0 is also what a zero-initialized field of
    /// this type holds.
    /// </summary>
    public enum EffectDirction : int { Default, LeftToRight, RightToLeft, UpToDown, DownToUp, Clockwise, AntiClockwise,MiddleToLR }
    /// <summary>
    /// USB HID keyboard usage ids (usage page 0x07), such as KEY_a = 0x04 to KEY_z = 0x1d and the
    /// modifiers KEY_LCTRL to KEY_RWIN at 0xE0 to 0xE7. Several names share a value. The Alt and
    /// Win keys also have Mac names (KEY_LOPT, KEY_LCMD, KEY_ROPT, KEY_RCMD), PAD_CLR equals
    /// PAD_NUM, KEY_EU1 equals KEY_NUP, KEY_US1 equals KEY_BSL, and KEY_JP2 equals KEY_BZ1. A
    /// value-to-name lookup therefore returns only one name of each pair.
    /// </summary>
    public enum HidScanKeys : int
    {
        KEY_a = 0x04, KEY_b = 0x05, KEY_c = 0x06, KEY_d = 0x07, KEY_e = 0x08,
        KEY_f = 0x09, KEY_g = 0x0a, KEY_h = 0x0b, KEY_i = 0x0c, KEY_j = 0x0d,
        KEY_k = 0x0e, KEY_l = 0x0f, KEY_m = 0x10, KEY_n = 0x11, KEY_o = 0x12,
        KEY_p = 0x13, KEY_q = 0x14, KEY_r = 0x15, KEY_s = 0x16, KEY_t = 0x17,
        KEY_u = 0x18, KEY_v = 0x19, KEY_w = 0x1a, KEY_x = 0x1b, KEY_y = 0x1c,
        KEY_z = 0x1d, KEY_1 = 0x1e, KEY_2 = 0x1f, KEY_3 = 0x20, KEY_4 = 0x21,
        KEY_5 = 0x22, KEY_6 = 0x23, KEY_7 = 0x24, KEY_8 = 0x25, KEY_9 = 0x26,
        KEY_0 = 0x27, KEY_RTN = 0x28, KEY_ESC = 0x29, KEY_BSP = 0x2a, KEY_TAB = 0x2b,
        KEY_SPC = 0x2c, KEY_MIS = 0x2d, KEY_EQU = 0x2e, KEY_OQO = 0x2f, KEY_EQO = 0x30,
        KEY_BSL = 0x31, KEY_NUP = 0x32, KEY_COL = 0x33, KEY_CC = 0x34, KEY_TIL = 0x35,
        KEY_CMA = 0x36, KEY_DOT = 0x37, KEY_SL = 0x38, KEY_CAP = 0x39, KEY_F1 = 0x3a,
        KEY_F2 = 0x3b, KEY_F3 = 0x3c, KEY_F4 = 0x3d, KEY_F5 = 0x3e, KEY_F6 = 0x3f,
        KEY_F7 = 0x40, KEY_F8 = 0x41, KEY_F9 = 0x42, KEY_F10 = 0x43, KEY_F11 = 0x44,
        /// <summary>
        /// F13 to F24 sit at 0x68 to 0x73, not next to F12 (0x45), so a range test for function
        /// keys needs two spans.
        /// </summary>
        KEY_F12 = 0x45, KEY_F13 = 0x68, KEY_F14 = 0x69, KEY_F15 = 0x6a, KEY_F16 = 0x6b,
        KEY_F17 = 0x6c, KEY_F18 = 0x6d, KEY_F19 = 0x6e, KEY_F20 = 0x6f,
        KEY_F21 = 0x70, KEY_F22 = 0x71, KEY_F23 = 0x72, KEY_F24 = 0x73,
        KEY_PSC = 0x46, KEY_SLK = 0x47, KEY_PSE = 0x48, KEY_INS = 0x49, KEY_HOME = 0x4a,
        /// <summary>
        /// These are listed out of value order (KEY_PUP 0x4b, KEY_DEL 0x4c, KEY_END 0x4d, KEY_PDN
        /// 0x4e); only the values matter.
        /// </summary>
        KEY_PUP = 0x4b, KEY_PDN = 0x4e, KEY_DEL = 0x4c, KEY_END = 0x4d, KEY_RA = 0x4F,
        KEY_LA = 0x50, KEY_DA = 0x51, KEY_UA = 0x52, KEY_APP = 0x65, KEY_LCTRL = 0xE0,
        KEY_LSHFT = 0xE1, KEY_LALT = 0xE2, KEY_LOPT = 0xE2, KEY_LWIN = 0xE3,
        KEY_LCMD = 0xE3, KEY_RCTRL = 0xE4, KEY_RSHFT = 0xE5, KEY_RALT = 0xE6,
        KEY_ROPT = 0xE6, KEY_RWIN = 0xE7, KEY_RCMD = 0xE7,

        /// <summary>
        /// 0x7F to 0x84 are the keyboard page's own mute, volume and locking keys. They are
        /// separate from the consumer-page volume codes in HidConsumerKeys.
        /// </summary>
        KEY_SOUND_OFF = 0x7F, KEY_VOLUME_UP = 0x80, KEY_VOLUME_DOWN = 0x81,
        KEY_LOCKING_CAPS = 0x82, KEY_LOCKING_NUM = 0x83, KEY_LOCKING_SCRL = 0x84,

        /// <summary>
        /// Keypad usages run from 0x53 to 0x63, with PAD_EQU at 0x67; PAD_CLR shares 0x53 with
        /// PAD_NUM.
        /// </summary>
        PAD_NUM = 0x53, PAD_CLR = 0x53, PAD_SL = 0x54, PAD_MUL = 0x55,
        PAD_SUB = 0x56, PAD_PLUS = 0x57, PAD_ENT = 0x58, PAD_1 = 0x59, PAD_2 = 0x5a,
        PAD_3 = 0x5b, PAD_4 = 0x5c, PAD_5 = 0x5d, PAD_6 = 0x5e, PAD_7 = 0x5f,
        PAD_8 = 0x60, PAD_9 = 0x61, PAD_0 = 0x62, PAD_DEL = 0x63, PAD_EQU = 0x67,

        /// <summary>
        /// NOKEY = 0 is the value an unset key field holds. The names after it label
        /// international-layout usages, and KEY_BZ1 and KEY_JP2 are both 0x87.
        /// </summary>
        NOKEY = 0, KEY_BZ1 = 0x87, KEY_BZ2 = 0x85, KEY_EU1 = 0x32,
        KEY_EU2 = 0x64, KEY_JP1 = 0x89, KEY_JP2 = 0x87, KEY_JP3 = 0x8B, KEY_JP4 = 0x8A,
        KEY_JP5 = 0x88, KEY_P9800 = 0x8c, KEY_KR1 = 0x90, KEY_KR2 = 0x91,
        KEY_KATAKANA = 0x92, KEY_HIRGANA = 0x93, KEY_US1 = 0x31
    }
    /// <summary>
    /// USB HID consumer-page usage ids. They reach 0x022A, which is wider than a byte, so any
    /// packing of these values must keep at least 16 bits.
    /// </summary>
    public enum HidConsumerKeys
    {
        SCREEN_BRIGHT = 0x006F,
        SCREEN_DIM = 0x0070,
        NEXT_TRACK = 0x00B5,
        PREV_TRACK = 0x00B6,
        MEDIA_STOP = 0x00B7,
        MEDIA_EJECT = 0x00B8,
        PLAY_PAUSE = 0x00CD,
        MEDIA_MUTE = 0x00E2,
        VOL_UP = 0x00E9,
        VOL_DOWN = 0x00EA,
        BASS_BOOST = 0x00E5,
        LOUDNESS = 0x00E7,
        BASS_UP = 0x0152,
        BASS_DOWN = 0x0153,
        TREBLE_UP = 0x0154,
        TREBLE_DOWN = 0x0155,
        MEDIA_SELECT = 0x0183,
        MAIL = 0x018A,
        CALCULATOR = 0x0192,
        MY_COMPUTER = 0x0194,
        WWW_SEARCH = 0x0221,
        WWW_HOME = 0x0223,
        WWW_BACK = 0x0224,
        WWW_FORWARD = 0x0225,
        WWW_STOP = 0x0226,
        WWW_REFRESH = 0x0227,
        WWW_FAVORITES = 0x022A,
    }
    /// <summary>
    /// Physical button ids. None = 0, then LeftButton through CursorDown count 1 to 19. 20 to 31
    /// are unassigned, SPadNumb01 to SPadNumb08 take 32 to 39, and Keyboard and FireButton are 48
    /// and 49.
    /// </summary>
    public enum ButtonIndex
    {
        None,
        LeftButton, RightButton, MiddleButton, BackwardL, ForwardL, BackwardR, ForwardR,
        DpiDown, DpiUp, ScrollUp, ScrollDown, ScrollLeft, ScrollRight, FnFunction,BottomButton,
        CursorLeft, CursorRight, CursorUp, CursorDown,
        SPadNumb01 = 32, SPadNumb02, SPadNumb03, SPadNumb04, SPadNumb05, SPadNumb06, SPadNumb07, SPadNumb08,
        Keyboard = 48, FireButton
    }
    /// <summary>
    /// Macro event kinds count from NA = 0 to BUTTON_BREAK = 16, with END set apart at 0xfe (254).
    /// </summary>
    public enum EventIndex
    {
        /// <summary>
        /// Each make and break pair sits on adjacent values, e.g. KEY_MAKE 4 and KEY_BREAK 5, or
        /// MEDIA_MAKE 8 and MEDIA_BREAK 9; DELAY_1 to DELAY_3 are 10 to 12.
        /// </summary>
        NA, BUTTON, WHEEL, CURSOR, KEY_MAKE, KEY_BREAK, POWER_MAKE, POWER_BREAK, MEDIA_MAKE, MEDIA_BREAK, DELAY_1, DELAY_2, DELAY_3,
        /// <summary>
        /// END is 254, far from the run, so new kinds can follow BUTTON_BREAK without reaching it.
        /// </summary>
        DELAY_RND, DIGITIZER, BUTTON_MAKE, BUTTON_BREAK, END = 0xfe,
        /// <summary>
        /// The Ld family's names for the three delay events (LdDeviceBase.MacroPackageToLdMacro),
        /// which the Jm and Qf twins handle as DELAY_1, DELAY_2 and DELAY_3.
        /// </summary>
        DELAY = DELAY_1, KEY_TIME_MAKE = DELAY_2, KEY_TIME_BREAK = DELAY_3
    }
    /// <summary>
    /// Hy effect ids. Off = 0, 1 to 6 are unnamed, then Ripple = 7 and each later effect is one
    /// higher, up to Magnetic = 52 (Static is 12, Breathing 41). The same names carry other numbers
    /// in HyOHIDLedEffectIndex (Static is 9 there), so converting between the two enums must go by
    /// name, not by casting the number.
    /// </summary>
    public enum HyLedEffectIndex
    {
        Off,
        Ripple = 7,
        Spread,
        Wave,
        Wave_2,
        SingleLightup,
        Static,
        Traceless ,
        ElasticBall,
        Bubble ,
        SineCurve,
        SingleSine,
        DoubleSine ,
        GradientWave,
        MovePane,
        Raindrop,
        Smoothflicker,
        Spiral,
        Windmill,
        StarrySky,
        VortexCircle,
        WaveForm,
        ZShaped,
        CrossBeam,
        RotatingBeam,
        ColorWheel,
        DoubleRotatingRainbow,
        Hypoload,
        NoiseMap,
        RainbowWave,
        RadialRainbow,
        RotatingRainbow,
        SpectralCycling,
        Flower,
        Lightning,
        Breathing,
        BreathingLoop,
        Comet ,
        Full,
        Marquee,
        Mosaic,
        MotionPoint,
        MotionPoint2,
        Heap,
        Exchange,
        SunVisor,
        Magnetic
    }

    /// <summary>
    /// HyOHID effect ids: Direct 0, White 1, Record 2, and User1 to User5 as 3 to 7. The explicit
    /// SingleUp = 8 and DoubleSine = 21 equal what the implicit count gives anyway, so they only
    /// pin those positions.
    /// </summary>
    public enum HyOHIDLedEffectIndex
    {
        Direct = 0,
        White, // The color is (r=255,g=255,b=255)
        Record,
        User1, // 用户自定义效果 1
        User2,
        User3,
        User4,
        User5,
        SingleUp = 8,
        Static,
        Traceless,
        Breathing,
        Ripple,
        Wave,
        Raindrop,
        Running,
        Sine,
        Spiral,
        Full,
        Stacks,
        Swap,

        DoubleSine = 21,
        ElasticBall,
        Bubble,
        SineCurve,
        GradientWave,
        MovePane,
        Smoothflicker,
        Windmill,
        StarrySky,
        VortexCircle,
        WaveForm,
        CrossBeam,
        RotatingBeam,
        ColorWheel,
        DoubleRotatingRainbow,
        Hypoload,
        NoiseMap,
        RainbowWave,
        RadialRainbow,
        RotatingRainbow,
        SpectralCycling,
        Flower,
        Lightning,
        BreathingLoop,
        Comet,
        Marquee,
        Mosaic,
        MotionPoint,
        MotionPoint2,
        SunVisor,
        Magnetic,
        /// <summary>
        /// The two side entries sit at 160 and 161, apart from the main run, which ends at Magnetic
        /// = 51.
        /// </summary>
        Side_Off = 160,
        Roc = 161
    }
    /// <summary>
    /// Each member is a single bit, from 0x1 up to 0x8000, so one notification value can carry
    /// several events, tested with a bitwise AND. For example, 0x0003 means LightModeChanged plus
    /// BrightIncrease.
    /// </summary>
    public enum HyNotificationEvent
    {
        LightModeChanged = 0x00000001 , // 灯光模式变化
        BrightIncrease = 0x00000002 , // 灯光亮度调高
        BrightDecrease = 0x00000004 , // 灯光亮度调低
        SpeedIncrease = 0x00000008 , // 灯光速度调高
        SpeedDecrease = 0x00000010 , // 灯光速度调低
        WinMacMode = 0x00000020 , // Win-Mac 模式变化
        ResetFactory = 0x00000040 , // 按键恢复出厂设置
        TrpsModeChanged = 0x00000080 , // 按键段落模式变化

        LightDirctionChanged = 0x00000100 , // 灯光方向变化
        LockWin = 0x00000200 , // 禁用 Win 键变化
        SideLedModeChange = 0x00000400 , // 灯效值发生改变
        SideBrightnessIncrease = 0x00000800 , // 灯效亮度调高
        SideBrightnessDecrease = 0x00001000 , // 灯效亮度调低

        /// <summary>
        /// The bits below 0x2000 match HyOHIDNotificationEvent name for name. From 0x2000 up the
        /// two enums differ (SwitchWinMode here, ReportRateSwitch there), so a value cast from one
        /// enum to the other keeps its meaning only below 0x2000.
        /// </summary>
        SwitchWinMode = 0x00002000,//switch win mode
        SwitchMacMode = 0x00004000,//switch mac mode
        SwitchLayout = 0x00008000, //switch layout
    }
    /// <summary>
    /// Uses the same one-bit-per-event layout as HyNotificationEvent; bits 0x2000 to 0x8000 hold
    /// this family's own events.
    /// </summary>
    public enum HyOHIDNotificationEvent
    {
        LightModeChanged = 0x00000001, // 灯光模式变化
        BrightIncrease = 0x00000002, // 灯光亮度调高
        BrightDecrease = 0x00000004, // 灯光亮度调低
        SpeedIncrease = 0x00000008, // 灯光速度调高
        SpeedDecrease = 0x00000010, // 灯光速度调低
        WinMacMode = 0x00000020, // Win-Mac 模式变化
        ResetFactory = 0x00000040, // 按键恢复出厂设置
        TrpsModeChanged = 0x00000080, // 按键段落模式变化
        LightDirctionChanged = 0x00000100, // 灯光方向变化
        LockWin = 0x00000200, // 禁用 Win 键变化
        SideLedModeChange = 0x00000400, // 灯效值发生改变
        SideBrightnessIncrease = 0x00000800, // 灯效亮度调高
        SideBrightnessDecrease = 0x00001000, // 灯效亮度调低
        /// <summary>
        /// Bits 0x2000 to 0x8000 of this enum carry other events than the same bits of
        /// HyNotificationEvent.
        /// </summary>
        ReportRateSwitch = 0x00002000, //report rate switch
        SwitchParamProfile = 0x00004000,
        PhysicalBtnChanged = 0x00008000,
    }
    /// <summary>
    /// Plain value record: six int fields, then an inline 24-byte buffer, 48 bytes in all under the
    /// default sequential layout. The fixed buffer lives inside the struct, so copying the struct
    /// copies those bytes, and stoke can only be read in an unsafe context.
    /// </summary>
    public struct InterceptionData
    {
        public int type;
        public int id;
        public int tgId, vid, pid;
        public int keyParam;
        public unsafe fixed byte stoke[24];
    }
    /// <summary>
    /// Key work modes 0 to 6 count in declaration order; KB_MODE_TDKS jumps to 0x20 (32) and
    /// KB_MODE_DDKS follows as 33.
    /// </summary>
    public enum KEY_WORK_MODE : int
    {
        KB_MODE_NORMAL = 0,
        KB_MODE_NORMAL_SINGLE,
        KB_MODE_NORMAL_DT,
        KB_MODE_MT,
        KB_MODE_TGL,
        KB_MODE_END,
        KB_MODE_MACRO,
        KB_MODE_TDKS = 0x20,
        KB_MODE_DDKS,
    }
    /// <summary>
    /// Values 0 to 5 are set explicitly, so they stay equal to the codes named beside them even if
    /// the members are reordered. DEFAULT is a second name for 0.
    /// </summary>
    public enum HyKeyTravelFunctionIndex
    {
        None = 0,                 //KB_FUNC_CODE_NESS_INVALID
        MT=1,    //KB_FUNC_CODE_MT

        DKS=2,   //KB_FUNC_CODE_MT_DKS

        TGL=3,   //KB_FUNC_CODE_MT_TGL

        MACRO=4, //KB_FUNC_CODE_MACRO

        ST=5,   //KB_FUNC_CODE_MT_SST

        DEFAULT = None, //nothing bound (KeyTravelLabelParam.BindingType)
    }

    public struct LedBreathingParam
    {
        public double Opacity;
        public int Stage;
        public int ColorId;
        public System.Windows.Media.Color Colour;
    }
    /// <summary>
    /// Both matrix fields are array references. Copying this struct copies only the references, so
    /// both copies then write into the same color grids.
    /// </summary>
    public struct LedAudioVisualizerParam
    {
        public bool IsColorChanged;
        public System.Windows.Media.Color RandColor;
        public System.Windows.Media.Color[,] MatrixColor;
        public System.Windows.Media.Color[,] MatrixBgColor;
    }
    /// <summary>
    /// Field order and widths follow the Windows KEYBOARD_INPUT_DATA record: four 16-bit fields and
    /// one 32-bit field, 12 bytes. Reordering or resizing a field breaks any byte-for-byte exchange
    /// with that layout.
    /// </summary>
    public struct KEYBOARD_INPUT_DATA
    {
        public ushort UnitId;
        public ushort MakeCode;
        public ushort Flags;
        public ushort Reserved;
        public int ExtraInformation;
    }

    #region IDevice

    /// <summary>
    /// 设备接口
    /// </summary>
    public interface IDevice
    {
        //VID
        ushort Vid { get; set; }
        //PID
        ushort Pid { get; set; }
        //设备类型
        DeviceType DevType { get; set; }
        //固件类型
        FirmwareType FwType { get; set; }
        //某个接口的路径
        string DevicePath { get; set; }
        //设备接口路径
        List<string> DevicePaths { get; set; }
        //物理名
        List<string> PhysicalNames { get; set; }
        //是否是新插入的设备
        bool IsNewPlug { get; set; }
        //产品图片
        BitmapImage ProductImage { get; set; }
        //产品名称
        string ProductName { get; set; }
        //产品信息
        string ProductInfo { get; set; }
        //固件版本
        int FwVersion { get; set; }
        //软件版本
        int SwVersion { get; }
        //序列号
        string SerialNumber { get; set; }
        //Ini操作
        CaldeLor.CIniFileHandler Ini { get; set; }
        // HID 设备接口
        UsbHidDeviceBase HidDevice { get; set; }
        // 是否使用新的通知机制
        bool IsSupportNotification { get; set; }
    }

    /// <summary>
    /// 接口设备
    /// </summary>
    public interface IDongle
    {
        //无线设备参数
        List<ConnectParameter> ConnectParam { get; set; }
        //无线设备可连接 PID
        ushort[] ConnectablePid { get; }

        /// <summary>
        /// devices is passed by ref, so an implementation may assign a new list and the caller's
        /// variable then refers to it. DeviceArrival and DeviceRemove also take their target by
        /// ref.
        /// </summary>
        void ScanDevice(ref List<DeviceBase> devices, List<Type> types, bool isFirst);
        //设备插入
        void DeviceArrival(ref DeviceBase device, Type type);
        //设备移除
        void DeviceRemove(ref ObservableCollection<DeviceBase> devices, Type type);
    }

    /// <summary>
    /// 无线接口设备
    /// </summary>
    public interface IWireless
    {
        //关联的无线设备名
        string DongleName { get; set; }
        //关联的无线设备路径
        string DonglePath { get; set; }
    }

    #endregion

    #region ILed

    /// <summary>
    ///灯光接口
    /// </summary> 
    public interface ILed
    {
        /// <summary>
        /// Treigger 切换虚拟灯效的回调函数
        /// </summary>
        VirtualLedEffectFrame VirtualLedEffectFrameFunc { get; set; }
        ///亮度等级
        byte[] BrightnessLevel { get; }
        //灯光坐标点
        List<string[,]> LedPathData { get; }
        //前侧灯光坐标点
        List<string[,]> LedPathDataSide { get; }
        //区域对应的阴影
        List<Effect> PathEffect { get; }
        //区域列表
        List<TgLedRegion> RegionList { get;set; }
        //灯光类型列表
        List<byte> LedRegionType { get; set; }
        //主区域
        TgLedRegion MainRegion { get; }
        //区域名称字符表的索引
        int[] RegionNameLangId { get; }

        // 灯光遮罩图片
        BitmapImage ImgMask { get; set; }
        // 未亮灯图片
        BitmapImage ImgLedOff { get; set; }
        // 前侧灯光遮罩图片
        BitmapImage ImgSideMask { get; set; }
        // 前侧灯光正面未亮灯图片
        BitmapImage ImgSideLedOff { get; set; }
        // 预留灯光遮罩图片
        BitmapImage ImgReserved { get; set; }
        //灯光效果映射表
        List<byte[]> LedEffectOrder { get; }

        /// <summary>
        /// 设置灯光效果
        /// </summary>
        /// <param name="regionId">区域Id</param>
        /// <param name="effectId">效果Id</param>
        /// <param name="flag">附加属性 决定某些效果的变化细节</param>
        /// <param name="speed">速度</param>
        /// <param name="colorList">颜色列表</param>
        /// <returns></returns>
        bool SetLedEffect(byte regionId, byte effectId, byte flag, byte speed, List<byte> colorList, bool setCmd = true);

        /// <summary>
        /// 设置灯光效果
        /// </summary>
        /// <param name="regionId">区域Id</param>
        /// <param name="effectId">效果Id</param>
        /// <param name="flag">附加属性 决定某些效果的变化细节</param>
        /// <param name="speed">速度</param>
        /// <param name="colorList">颜色列表</param>
        /// <param name="isRandow">是否开启随机颜色</param>
        /// <returns></returns>
        bool SetLedEffect(byte regionId, byte effectId, byte flag, byte speed, List<byte> colorList, bool isRandow, bool setCmd = true);
        /// <summary>
        /// 设置灯光效果
        /// </summary>
        /// <param name="selectedId">配置信息的灯光区域选中ID</param>
        /// <returns></returns>
        bool SetLedEffectByProfile(int selectedId);
        /// <summary>
        /// 设置灯光亮度
        /// </summary>
        /// <param name="profileId">配置ID</param>
        /// <param name="ledId">灯光区域ID</param>
        /// <param name="level">亮度等级</param>
        /// <returns></returns>
        bool SetLedBrigtness(byte profileId, byte ledId, byte level);
        /// <summary>
        /// 保存灯光亮度
        /// </summary>
        /// <param name="ledId">灯光区域ID</param>
        /// <param name="level">亮度等级</param>
        /// <returns></returns>
        bool SaveBrightnessParam(byte profileId, byte ledId, byte level);

        /// <summary>
        /// 灯光区域ID 转 配置信息的灯光区域选中ID
        /// </summary>
        /// <param name="regionId"></param>
        /// <returns></returns>
        int RegionIdToSelectedId(byte regionId);
        /// <summary>
        /// 配置信息的灯光区域选中ID 转 灯光区域ID
        /// </summary>
        /// <param name="selectedId"></param>
        /// <returns></returns>
        byte SelectedIdToRegionId(int selectedId);
    }

    #endregion

    #region IKeyboard

    /// <summary>
    /// 键盘功能接口
    /// </summary> 
    public interface IKeyboard : IInputDevice, IDevice
    {
        //首次按下标志
        bool[] KeyFirstDown { get; set; }
        //Win 锁
        bool IsWinLock { get; set; }
        //MAC 模式
        bool IsMacMode { get; set; }
        //是否支持Win 锁
        bool IsSuportWinLock { get; }
        ///获取Key 在矩阵中的位置
        int GetMatrixId(int keyId);
        /// <summary>
        /// 获取指定按键 的 HID 按键码值
        /// </summary>
        /// <param name="keyId"></param>
        /// <returns></returns>
        byte GetKeyValue(int keyId);
        /// <summary>
        /// 功能参数转换成按键说明参数
        /// </summary>
        /// <param name="listButtons"></param>
        /// <returns></returns>
        List<LabelParamBase> KeyParamToKeyLabelParam(List<KeyButtonParamBase> listButtons);
    }

    #endregion

    #region IMouse

    /// <summary>
    /// 鼠标功能接口
    /// </summary> 
    public interface IMouse : IInputDevice, IDevice 
    {
        /// <summary>
        /// 功能参数转换成按键说明参数
        /// </summary>
        /// <param name="listButtons"></param>
        /// <returns></returns>
        List<ButtonLabelParam> ButtonParamToButtonLabelParam(List<KeyButtonParamBase> listButtons);
        //检测同步按键状态
        void CheckButtonLabelParams();
        /// <summary>
        /// 满速
        /// </summary>
        Dictionary<int, int> DictFullSpeed { get; }
        /// <summary>
        /// 高速
        /// </summary>
        Dictionary<int, int> DictHighSpeed { get; }
    }

    #endregion

    #region IDpi

    /// <summary>
    /// DPI接口
    /// </summary>
    public interface IDpi
    {
        //DPI 档位队列缓存处理 T 临时档位 F 默认档位
        Queue<bool> IsTemporaryDpi { get; set; }
        //传感器参数
        SensorParameter SensorParam { get; set; }
        /// <summary>
        /// 获取DPI
        /// </summary>
        /// <param name="profileId"></param>
        /// <param name="sensorId"></param>
        /// <param name="activeStage"></param>
        /// <param name="dpiList"></param>
        /// <returns></returns>
        bool GetSensorDpi(byte profileId, byte sensorId, ref byte activeStage, ref List<int> dpiList);
        /// <summary>
        /// 获取report rate
        /// </summary>
        /// <param name="profileId"></param>
        /// <param name="speed"></param>
        /// <param name="rate"></param>
        /// <returns></returns>
        bool GetReportRate(byte profileId, ref byte speed, ref byte rate);
        /// <summary>
        /// 设置DPI
        /// </summary>
        /// <param name="profileId"></param>
        /// <param name="activeStage"></param>
        /// <param name="dpiLlist"></param>
        /// <param name="dpiCount"></param>
        /// <returns></returns>
        bool SetSensorDpi(byte profileId, byte activeStage, List<int> dpiLlist, int dpiCount, bool isCustom = true);
        /// <summary>
        /// 设置report rate
        /// </summary>
        /// <param name="profileId"></param>
        /// <param name="usb_speed"></param>
        /// <param name="rate"></param>
        /// <returns></returns>
        bool SetReportrate(byte profileId, byte usb_speed, byte rate, bool isCustom = true);
        /// <summary>
        /// DPI 生效档位
        /// </summary>
        /// <returns></returns>
        bool SetSensorDpiActive(byte profileId, int dpiX, int dpiY);
        /// <summary>
        /// 保存DPI
        /// </summary>
        /// <param name="activeStage"></param>
        /// <param name="dpiList"></param>
        /// <param name="dpiCount"></param>
        /// <returns></returns>
        bool SaveSensorDpiParam(byte activeStage, List<int> dpiList, int dpiCount);
        /// <summary>
        /// 保存report rate
        /// </summary>
        /// <param name="usb_speed"></param>
        /// <param name="rate"></param>
        /// <returns></returns>
        bool SaveReportrateParam(byte usb_speed, byte rate);
        /// <summary>
        /// Unlike the profileId-based calls above, these three take the whole ProfileBase plus a
        /// sensor index and an on/off switch, and return a bool.
        /// </summary>
        bool SetSensorMotionSync(ProfileBase profile,byte sensorId, bool on);
        bool SetSensorRippleControl(ProfileBase profile, byte sensorId, bool on);
        bool SetSensorAngleSnapping(ProfileBase profile, byte sensorId, bool on);

    }

    /// <summary>
    /// 带有DPI灯效的设置接口
    /// </summary>
    public interface IDpiLed : IDpi
    {
        //DPI灯效
        LedEffectIndex[] DpiLedEffect { get;}
    }
    #endregion

    /// <summary>
    /// 输入设备接口，包括鼠标和键盘
    /// </summary>
    public interface IInputDevice : IDevice
    {
        //是否按下 Fn 键
        bool IsFnButtonPressed { get; set; }
        // 前视图图片宽
        int PicWidthFront { get; set; }
        // 前视图图片高
        int PicHeightFront { get; set; }
        // 侧视图图片宽
        int PicWidthSide { get; set; }
        // 侧视图图片高
        int PicHeightSide { get; set; }
        //设备按键数目
        uint KeyButtonCount { get; set; }
        //按键ID列表
        byte[] KeyButtonIdList { get; set; }

        //按键对应的Fn功能状态 True 启用对应按键的FN功能 False 启用默认功能
        bool[] KeyFnState { get; set; }
        //按键是否按下状态
        bool[] IsPressed { get; set; }
        /// <summary>
        /// 获取功能参数
        /// </summary>
        void GetFunctionParam();
        /// <summary>
        /// 刷新功能参数
        /// </summary>
        void RefreshFunctionParam();
        /// <summary>
        /// 获取按键字符串
        /// </summary>
        /// <returns></returns>
        string GetKeyString(int keyId);
        /// <summary>
        /// 获取键值与按键的索引关系
        /// </summary>
        /// <param name="value">键值</param>
        /// <returns></returns>
        int GetKeyIndex(int value);
        /// <summary>
        /// 鼠标按下的键值 转 按键ID
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        int HidValueToKeyId(int value);
        /// <summary>
        /// 获取按键默认功能参数
        /// </summary>
        /// <param name="keyId"></param>
        /// <param name="layer"></param>
        /// <returns></returns>
        KeyButtonUnit GetKeyDefaultFunction(int keyId, byte layer);
    }

    #region ISensorAlgo

    /// <summary>
    /// 传感器算法设置接口
    /// </summary>
    public interface ISensor
    {
        // 传感器参数文件路径
        string SensorParameterPath { get; set; }
    }

    #endregion

    #region IBattery
    /// <summary>
    /// 电池接口
    /// </summary>
    public interface IBattery
    {
        //电池的低电量值
        byte LowLevel { get; }
        //电量等级
        byte BatteryLevel { get; set; }
        //充电状态
        byte BatteryStatus { get; set; }
        /// <summary>
        /// Get-only bounds for a sleep time, held as doubles.
        /// </summary>
        double MinSleepTime { get; }
        double MaxSleepTime { get; }
    }

    #endregion

    #region IPerformaceInterface
    /// <summary>
    /// 性能接口
    /// </summary>
    public interface IPerformaceInterface
    {
        //性能状态
        byte PerformaceStatus { get; set; }
    }

    #endregion

    #region ILifted
    /// <summary>
    /// 起降高度接口
    /// </summary>
    public interface ILifted : ISensor
    {
        /// <summary>
        /// DistanceRange is declared here and again in ISensorCalibrate with the same byte type. A
        /// class that implements both can satisfy the two with one public property, unless it
        /// implements them explicitly.
        /// </summary>
        LiftedDistanceParam DistanceParam { get; set; }
        byte DistanceRange { get; }
    }
    #endregion

    #region ISensorCalibrate
    /// <summary>
    /// 传感器校准设置接口
    /// </summary>
    public interface ISensorCalibrate : ISensor
    {
        //功能参数所占数据字节长度
        int ParamLength { get; }
        //参数选择Id
        int SensorCalibritionSelectedId { get; set; }
        byte DistanceRange { get; }
        //校准参数集合
        List<CalibrationParam> CalibrationParams { get; set; }
    }
    /// <summary>
    /// ISensor already comes in through ISensorCalibrate, so the only member this interface adds is
    /// GlassFlag.
    /// </summary>
    public interface ISensorCalibrateV2 : ISensorCalibrate, ISensor
    {
        byte GlassFlag { get; set; }
    }
    #endregion

    #region ISupportLedDelayAdiust
    /// <summary>
    /// 支持其它调灯延时的时间
    /// </summary>
    public interface ISupportLedDelayAdiust
    {
        //调灯延时间隔
        int Interval { get; }
    }
    #endregion

    #region 传统 LED 部分

    /// <summary>
    /// 传统 TG System Led 部分主要实现
    /// </summary>
    public interface ILedTg : ILed
    {
        //动态背光阴影颜色
        List<System.Windows.Media.Color[]> RaindropColorTabel { get; }
        //关键颜色
        List<Color[]> LedShowColor { get; }

        List<Color> LedColor { get; }

        /// <summary>
        /// The color tables and level lists are get-only, so callers can read or change their
        /// contents but cannot replace the collections themselves.
        /// </summary>
        List<Color[]> WaveColorTabel { get; }
        List<Color[]> WaterfallColorTabel { get; }
        List<byte[]> WaveLevelList { get; }
        List<byte[]> WaterfalllList { get; }
        Color[] DiffusionColorTabel { get; }
        uint[,] RainbowArray { get; }
        uint[] LightWaveArray { get; }
        int MaxStarlitCount { get; }
        int[] LapMatrix { get; }
        /// <summary>
        /// 音频灯光相关参数
        /// </summary>
        AudiovisualDataParam AudioParam { get; }
        /// <summary>
        /// 音频灯光效果
        /// </summary>
        LedEffectIndex[] AvsEffect { get; }
        /// <summary>
        /// ILedJm declares these five methods with identical signatures. A class implementing both
        /// interfaces gets one implementation of each, unless it implements them explicitly.
        /// </summary>
        void InitLedDynamicParam();
        bool TurnAllLedOff();
        bool TurnLedOff(TgLedRegion region);
        /// <summary>
        /// obj is untyped, so each implementation decides what object it expects and how to read
        /// it.
        /// </summary>
        bool SetLedFrame(DeviceBase device, int regionSortId, int interval, object obj);
        void SetAudiovisualizerParam(int profile_sel, int regionSelId, byte asvMode, bool avsSyncedBg);
    }

    //Led Jm System
    public interface ILedJm : ILed
    {
        /// <summary>
        /// 音频灯光相关参数
        /// </summary>
        AudiovisualDataParam AudioParam { get; }
        /// <summary>
        /// 音频灯光效果
        /// </summary>
        LedEffectIndex[] AvsEffect { get; }
        /// <summary>
        /// Repeats ILedTg's audio parameters and five methods, without the Tg color tables; the two
        /// interfaces do not inherit from each other.
        /// </summary>
        void InitLedDynamicParam();
        bool TurnAllLedOff();
        bool TurnLedOff(TgLedRegion region);
        bool SetLedFrame(DeviceBase device, int regionSortId, int interval, object obj);
        void SetAudiovisualizerParam(int profile_sel, int regionSelId, byte asvMode, bool avsSyncedBg);
    }

    /// <summary>
    /// 用于兼容老鼠标的接口设置灯效的ID
    /// </summary>
    public interface IOldLedTg : ILedTg, ILed
    {
        /// <summary>
        /// These form a pair of translations between old and new effect ids; GetNewLedIndex goes
        /// the opposite direction to GetOldLedIndex.
        /// </summary>
        byte GetOldLedIndex(byte newIndex);
        byte GetNewLedIndex(byte oldIndex);
    }
    #endregion

    #region  Hy Led
    /// <summary>
    /// LCD capability. IJmLcd repeats these members but does not inherit from ILcd, so code written
    /// against ILcd does not accept an IJmLcd.
    /// </summary>
    public interface ILcd
    {
        int PixWidth { get; }//像素宽
        int PixHeight { get; }//像素高
        
        int FrameAddressUnit { get; } //地址增长单元 单位为byte 
        //转换后的流
        List<Stream> GifOrginalStreams { set; get; }
        //文件数据表 涉及编程部分与当前图片数
        TgUsbHidDevice.FlashTable FlashTable { set; get; }
        //产品默认文件数据表
        TgUsbHidDevice.FlashTable DefaultFlashTable { set; get; }
    }

    #endregion
    #region Jm Lcd
    /// <summary>
    /// Adds an image limit, per-image start addresses and CurrentLcdInfor to ILcd's member set.
    /// FlashTable and DefaultFlashTable use the same TgUsbHidDevice.FlashTable type as ILcd, while
    /// CurrentLcdInfor is a JmUsbHidDevice.LcdAttr.
    /// </summary>
    public interface IJmLcd
    {
        int MaxImageCnt { get; }
        List<uint> ImageAddressStartPoints { get; }

        int PixWidth { get; }//像素宽
        int PixHeight { get; }//像素高
        
        int FrameAddressUnit { get; } //地址增长单元 单位为byte 
        //转换后的流
        List<Stream> GifOrginalStreams { set; get; }
        //文件数据表 涉及编程部分与当前图片数
        TgUsbHidDevice.FlashTable FlashTable { set; get; }
        //产品默认文件数据表
        TgUsbHidDevice.FlashTable DefaultFlashTable { set; get; }
        JmUsbHidDevice.LcdAttr CurrentLcdInfor { set; get; }
    }
    #endregion
    #region 射频部分

    /// <summary>
    /// Get-only capability switches, each telling whether the device offers one feature.
    /// </summary>
    public interface IJmKbdMulitiHighFunction
    {
        //是否支持按键连发
        bool IsSupportKeyTurbo { get; }
        //是否支持 App 启动
        bool IsSupportAppLink { get; }
        //是否支持随机延迟
        bool IsSupportRandomDelay { get; }
        //是否支持 App 切换配置
        bool IsSupportSwitchProfile { get; }
    }

    /// <summary>
    /// RT 自适应
    /// </summary>
    public interface IRTAdaptive
    {
        /// <summary>
        /// 设置RT自适应
        /// </summary>
        /// <returns></returns>
        bool SetRTAdapative(bool open);

        /// <summary>
        /// 查询RT自适应
        /// </summary>
        /// <returns></returns>
        bool GetRTAdapative(ref bool open);
    }
    #endregion
    #region IProKeyboard
    public interface ISOCD
    {
        List<int> SettingSOCDNums { get; set; }

    }
    /// <summary>
    /// SetSOCDMode and GetSOCDMode return a bool, and the state that GetSOCDMode reads comes back
    /// through its ref argument. SocdStatus is a separate settable property.
    /// </summary>
    public interface ISOCDSingle
    {
        bool SocdStatus { get; set; }
        bool SetSOCDMode(bool open);
        bool GetSOCDMode(ref bool open);
    }
   /// <summary>
   /// The bounds and the current value are exposed as doubles, while the set and get calls move a
   /// single byte.
   /// </summary>
   public interface IDeadZoneAdjust
    {
        //动作轴的最小值
        double MinValue { get; }
        //动作轴的最大值
        double MaxValue { get; }
        double CurrentValue { get; }
        //设置死区指
        bool SetDeadZoneValue(byte value);
        //获取实时死区
        byte GetDeadZoneValue();
    }
    /// <summary>
    /// 多轨盘
    /// </summary>
    public interface IMultiAxisAdjust
    {
        byte[] SupportAxisTypes { get; }
        /// <summary>
        /// types is passed by ref, so the implementation may replace the array rather than fill the
        /// one passed in.
        /// </summary>
        bool GetAxisType(byte[] keys, ref byte[] types);
        /// <summary>
        /// One type value is given for the whole keys array.
        /// </summary>
        bool SetAxisType(byte[] keys, byte type);
    }
    #endregion
    #region IOReversal
    /// <summary>
    /// 磁轨校准统一接口
    /// </summary>
    public interface ITravelAdjust
    {
        // 输出灵敏度的可调范围
        byte[] TravelArea { get; set; }
        // 当前设值
        byte CurrentTravel { get; set; }
        /// <summary>
        /// 关键死区调整
        /// </summary>
        /// <returns></returns>
        bool SetDeadzoneAdjust();
        /// <summary>
        /// 获取电流值
        /// </summary>
        /// <param name="travel">轨道值</param>
        /// <returns></returns>
        bool GetCurrentAdjust(ref byte travel);
    }
    /// <summary>
    /// 多行程校准
    /// </summary>
    public interface ITravelCalibration
    {
        /// <summary>
        /// 进入校准模式
        /// </summary>
        /// <returns></returns>
        bool EntryTravelCalibrationMode();
        /// <summary>
        /// 退出校准模式
        /// </summary>
        /// <returns></returns>
        bool ExitTravelCalibrationMode();
    }
    /// <summary>
    /// 多轨道
    /// </summary>
    public interface IMultiTrigger
    {
        List<double> TriggerTravel { get; set; }
    }
    /// <summary>
    /// C# requires every implementation to assign the out parameters of GetTravelMode and
    /// ReadTravelData before returning, even when it returns false.
    /// </summary>
    public interface ITravelAlexsa : ITravel
    {
        bool GetTravelMode(byte profileId, out byte mode);
        bool SetTravelMode(byte profileId, byte mode);
        /// <summary>
        /// data is an out parameter, so the implementation creates the array and decides its
        /// length.
        /// </summary>
        bool ReadTravelData(out byte[] data);
        bool WriteTravelData(byte[] data);
    }
    #endregion
}
