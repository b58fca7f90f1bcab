/*
 * Shared definitions for the device tool: numeric enums for work modes, key-travel functions,
 * sensors, axis types, profiles, vendor key codes, LED effects and notification events, plus plain
 * data structs for LED effect parameters and raw mouse, keyboard and HID input. It holds no logic.
 * Several enums are pinned to each other's values so that a plain cast converts between them. The
 * unsafe structs carry fixed-size inline buffers, so they can only be read inside unsafe code.
 */
using HidControl;
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using ToolLibrary;

namespace BelteTor
{
    public delegate void SetVirtualLedEffectEvent(DeviceBase device);

    /// <summary>
    /// Each member copies its OHIDWorkModeParam value, so STMode1 through STMode4 are 11 through
    /// 14. For example, (OHIDWorkModeParam)STModeIndex.STMode3 gives STMode3 (13) without a lookup
    /// table.
    /// </summary>
    public enum STModeIndex
    {
        STMode1 = (int)OHIDWorkModeParam.STMode1,
        STMode2 = (int)OHIDWorkModeParam.STMode2,
        STMode3 = (int)OHIDWorkModeParam.STMode3,
        STMode4 = (int)OHIDWorkModeParam.STMode4
    }
    /// <summary>
    /// This is the zero-based counterpart of STModeIndex, running from STMode1 = 0 to STMode4 = 3.
    /// Every member sits 11 below its STModeIndex twin, so 13 maps to 2.
    /// </summary>
    public enum TGSTModeIndex
    {
        STMode1 = 0,
        STMode2,
        STMode3,
        STMode4
    }
    /// <summary>
    /// Because Global and NormalTrigger share the value 0, a switch cannot list them as separate
    /// cases, and comparing against either name matches the same keys.
    /// </summary>
    public enum TgKeyTravelFunctionIndex
    {
        //逻辑编号0-99
        NormalTrigger = 0,
        SingleTrigger = 1,
        RapidTrigger = 2,
        //特殊模式
        MTFunction = 3,
        TGLFunction = 4,
        DKSFunction = 5,
        STFunction = 6,
        MacroFunction = 7,
        /// <summary>
        /// A normal-trigger key uses the global travel, so the key labels call it Global.
        /// </summary>
        Global = NormalTrigger
    }
    /// <summary>
    /// The implicit values 0 through 5 follow declaration order, so inserting a member shifts every
    /// later value.
    /// </summary>
    public enum SensorIndex
    {
        Sensor_3311,
        Sensor_3104,
        Sensor_3395,
        Sensor_3950,
        Sensor_3955,
        Sensor_3315
    }
    /// <summary>
    /// Invalid is 0, so an unassigned field of this type reads as Invalid.
    /// </summary>
    public enum LiftedDistanceIndex
    {
        Invalid = 0,
        Low = 1,
        Middle = 2,
        High = 3
    }
    /// <summary>
    /// None is -1, so default(MagneticAxisType) is WCW (0), not None; an unset field has to be set
    /// to None explicitly.
    /// </summary>
    public enum MagneticAxisType
    {
        None = -1,
        WCW = 0,
        CYZ_PRO = 1,
        HY_BRCZ = 2,
        WCW_RGB = 3,
        WCW_TW = 4,
        CYZ_MAX = 5,
        CYZ_Gaming = 6,
        HY_HLCZ = 7,
        FRCZ = 8,
        ZYCZ = 9
    }
    /// <summary>
    /// The implicit values run from 0 for Normal to 10 for Game_AdvanceFPS, and reordering the
    /// members changes them.
    /// </summary>
    [Serializable]
    public enum ProfileType
    {
        Normal,
        Game_WLLT_BASIC,
        Game_CSGO_BASIC,
        Game_WLDL,
        Game_CSGO,
        Game_APEX,
        Game_Rainbow,
        Game_Config1,
        Game_Config2,
        Game_FPS,
        Game_AdvanceFPS
    }
    /// <summary>
    /// Codes are grouped by range: 0x40 for keyboard function keys, 0x60 for mouse buttons and
    /// gestures, 0x80 for audio, and 0xA0 for UI and media keys. NaBreak is 0, the default value.
    /// </summary>
    public enum VendorKeyIndex
    {
        NaBreak = 0,
        FnPrimary = 0x40,
        FnSecondary = 0x41,
        GameModeKey = 0x42,
        MacroModeKey = 0x43,
        KeyboardBrigntnessUp = 0x44,
        KeyboardBrigntnessDown = 0x45,
        ProfileKey = 0x46,
        EncoderClick = 0x47,
        EncoderUp = 0x48,
        EncoderDown = 0x49,
        BrightnessCycleUp = 0x4A,
        SettingResetKey = 0x4B,
        WinMacSwitch = 0x4C,
        FnMouseOnly = 0x4D,

        ButtonDpiUp = 0x60,
        ButtonDpiDown = 0x61,
        RightBackwardButton = 0x62,
        RightForwardButton = 0x63,
        LightModeSwitchButton = 0x64,
        WheelLeftButton = 0x65,
        WheelRightButton = 0x66,
        GestureMoveLeft = 0x67,
        GestureMoveRight = 0x68,
        GestureMoveUp = 0x69,
        GestureMoveDown = 0x6A,
        LayoutSwitch = 0x6B,

        ButtonSpeakerMute = 0x80,
        ButtonSpeakerVolUp = 0x81,
        ButtonSpeakerVolDown = 0x82,
        ButtonMicMute = 0x83,
        ButtonMicVolUp = 0x84,
        ButtonMicVolDown = 0x85,

        UiNext = 0xA0,
        UiPrevious = 0xA1,
        UiUp = 0xA2,
        UiDown = 0xA3,
        UiLeft = 0xA4,
        UiRight = 0xA5,
        Calculator = 0xA6,
        Player = 0xA7,
        Play_Pause = 0xA8,
        Button_AI = 0x09,
    }
    /// <summary>
    /// The byte-backed hardware effects run from 0 to 32. The Sw members start at 128, so they have
    /// the high bit set, and the list continues through 0x99 (153).
    /// </summary>
    public enum LedEffectIndex : byte
    {
        Off = 0,
        Static = 1,
        Breathing = 2,
        Neon = 3,
        Reactive = 4,
        Wave = 5,
        Raindrop = 6,
        Gather = 7,
        Ripple = 8,
        RunnningLight = 9,
        Diffusion = 10,
        Starlit = 11,
        Heatup = 12,
        CustomFrame1 = 13,
        CustomFrame2 = 14,
        CustomFrame3 = 15,
        CustomFrame4 = 16,
        CustomFrame5 = 17,
        StreamingFrame = 18,
        Lap = 19,
        RainbowW = 20,
        LightWave = 21,
        SteadyStream = 22,
        StartUp = 23,
        AreaReactive = 24,
        LineReactive = 25,
        Waterfall = 26,
        Scanning = 27,
        Heartbeat = 28,
        Fluxay = 29,
        HeartBreath = 30,
        MoonBreath = 31,
        StarBreath = 32,
        SwAudioVisualizer = 128,
        SwEnvironment = 129,
        SwWaterfall = 130,
        SwRainScene = 131,
        SwScanning = 132,
        SwFireworks = 133,
        SwCollision = 134,
        SwSingleLightUp = 135,
        SwLineReactive = 136,
        SwSnake = 137,
        SwCartoon = 138,
        SwFlowersBloom = 139,
        SwVortex = 140,
        SwWindowShades = 141,
        SwFluctuate = 142,
        SwRainbow = 143,
        SwAreaReactive = 144,
        SwHeartbeat = 145,
        SwFluxay = 146,
        SwAudioBloom = 147,
        SwAudioRisingGlow = 148,
        SwAudioSiege = 149,
        SwAudioFieldExpand = 150,
        GamingGather = 0x0097,//获得特效列表中兼容
        SWAudioDiffusion = 0x0098,
        Other = 0x0099,
        /// <summary>
        /// Region types (LedRegionType, TgLedRegion.LedType) rather than effects: 3 is the
        /// multi-LED matrix region every family lists first, 1 the single-LED region.
        /// </summary>
        MULTIMEDIA_REGION = 3,
        /// <summary>
        /// ACTIVE_REGION equals Static (1) and MULTIMEDIA_REGION equals Neon (3), so an equality
        /// test cannot tell a region type from those effects, and a switch cannot hold both as
        /// cases.
        /// </summary>
        ACTIVE_REGION = 1,
    }
    /// <summary>
    /// These are byte codes grouped by range: key modes 0x00 to 0x04, mouse buttons 0x05 to 0x09,
    /// ST modes 11 to 14 written in decimal (0x0B to 0x0E), trigger modes 0x10 to 0x12, and DKS and
    /// AKS at 0x20 and 0x21.
    /// </summary>
    public enum OHIDWorkModeParam : byte
    {
        NORMAL = 0x00,
        MT = 0x01,
        TGL = 0x02,
        MACRO = 0x03,
        APPEND = 0x04,

        MOUSEL = 0x05,
        MOUSEM = 0x06,
        MOUSER = 0x07,
        MOUSE4 = 0x08,
        MOUSE5 = 0x09,

        STMode1 = 11,
        STMode2 = 12,
        STMode3 = 13,
        STMode4 = 14,

        SINGLE = 0x10,
        RT = 0x11,
        DT = 0x12,

        DKS = 0x20,
        AKS = 0x21,

    }
    /// <summary>
    /// The implicit values run from None = 0 through Gif = 14 and SwitchLightingMod = 15 through
    /// Gloass_Surface = 20. SOCD_Mode is pinned at 23 and TravelCalibration at 34, so inserting a
    /// member before Gloass_Surface shifts only the implicit ones.
    /// </summary>
    public enum NotificationEvent
    {
        None,
        Dpi,
        Profile,
        Backlit,
        LightMode,
        Lifted,
        Power,
        Wireless,
        Calibration,
        ReplaceableModules,
        ReportRate,
        VirtualZ,
        WinLock,
        BtConnectStatus, //蓝牙连接状态
        Gif,

        SwitchLightingMod,
        ResetLightingMode,
        HighPerformanceStatus,
        Lcd_Status,
        Led_Status,
        Gloass_Surface,

        SOCD_Mode = 23,

        TravelCalibration = 34,
    }

    public struct LedWaveParam
    {
        public int StartId, Flag, Idx;
        /// <summary>
        /// Arrays are reference types, so copying this struct shares the same WaveColors array
        /// between the copies.
        /// </summary>
        public System.Windows.Media.Color[] WaveColors;
    }

    public struct LedStaticParam
    {
        public System.Windows.Media.Color Colour;
    }

    public struct LedNeonParam
    {
        public int Step, LoopId;
        public System.Windows.Media.Color LoopColor;
    }

    /// <summary>
    /// The implicit values run from 0 for Static to 11 for Roc.
    /// </summary>
    public enum OHIDSideStripEffectIndex
    {
        Static,
        Breathing,
        Ripple,
        Wave,
        Rain,
        Running,
        Sine,
        Spiral,
        Fill,
        Stacks,
        Swap,
        Roc
    }

    /// <summary>
    /// 当前设备类型
    /// </summary>
    public enum RIDeviceType : uint
    {
        /// <summary>
        /// The values 0, 1 and 2 come from declaration order, and the type is backed by uint.
        /// </summary>
        Mouse,
        Keyboard,
        Hid
    }

    /// <summary>
    /// Each member is a single bit, so several can be set at once, such as MoveAbsolute |
    /// VirtualDesktop = 3.
    /// </summary>
    public enum RIMouseFlags : ushort
    {
        None = 0,
        MoveAbsolute = 1,
        VirtualDesktop = 2,
        AttributesChanged = 4
    }
    /// <summary>
    /// Each value is a power of two, so one report can combine them, for example LeftButtonDown |
    /// RightButtonUp = 9. Without a [Flags] attribute, ToString prints a combination like that as
    /// "9".
    /// </summary>
    public enum RIMouseButtonFlags : ushort
    {
        None = 0,
        LeftButtonDown = 1,
        LeftButtonUp = 2,
        RightButtonDown = 4,
        RightButtonUp = 8,
        MiddleButtonDown = 16,
        MiddleButtonUp = 32,
        Button4Down = 64,
        Button4Up = 128,
        Button5Down = 256,
        Button5Up = 512,
        MouseWheel = 1024,
        MouseHorizontalWheel = 2048
    }

    /// <summary>
    /// 鼠标热键
    /// </summary>
    public struct RIMouseData
    {
        /// <summary>
        /// 触发标志
        /// </summary>
        public RIMouseFlags Flags;
        /// <summary>
        /// 触发类型
        /// </summary>
        public RIMouseButtonFlags Buttons;
        /// <summary>
        /// 滚轮触发值
        /// </summary>
        public short ButtonData;

        /// <summary>
        /// 触发键值
        /// </summary>
        public uint RawButtons;
        /// <summary>
        /// 横坐标相对值
        /// </summary>
        public int LastX;
        /// <summary>
        /// 纵坐标相对值
        /// </summary>
        public int LastY;
        /// <summary>
        /// 设备额外值
        /// </summary>
        public uint ExtraInformation;
    }

    /// <summary>
    /// 获取物理设备层按键通道值
    /// 用于物理按键设置
    /// </summary>
    public struct MOUSE_INPUT_DATA
    {
        public ushort UnitId;

        public ushort Flags;

        public ushort ButtonFlags;
        /// <summary>
        /// 数据内容
        /// </summary>
        public short ButtonData;

        /// <summary>
        /// RawButtons and ExtraInformation are int here but uint in RIMouseData, so copying between
        /// the two needs a cast. In an unchecked cast, values above int.MaxValue turn negative.
        /// </summary>
        public int RawButtons;

        public int LastX;

        public int LastY;

        public int ExtraInformation;
    };
    /// <summary>
    /// These are bit values, so a key release carrying the E0 marker has Flags = Up | KeyE0 = 3.
    /// </summary>
    public enum RIKeyboardFlags : ushort
    {
        None = 0,
        Up = 1,
        KeyE0 = 2,
        KeyE1 = 4
    }

    /// <summary>
    /// 键盘热键
    /// </summary>
    public struct RIKeyboardData
    {
        /// <summary>
        /// 扫描码
        /// </summary>
        public int ScanCode;
        /// <summary>
        /// 标记(包括虚拟键在内)
        /// </summary>
        public RIKeyboardFlags Flags;

        /// <summary>
        /// 虚拟键(独立于扫描码)
        /// </summary>
        public int VirutalKey; // Multi-use variable

        public uint WindowMessage;
        public uint ExtraInformation;
    }

    /// <summary>
    /// Every member has the same name and value as in RIMouseButtonFlags, so a cast between the two
    /// keeps each flag's meaning.
    /// </summary>
    public enum RIHidButtonFlags : ushort
    {
        None = 0,
        LeftButtonDown = 1,
        LeftButtonUp = 2,
        RightButtonDown = 4,
        RightButtonUp = 8,
        MiddleButtonDown = 16,
        MiddleButtonUp = 32,
        Button4Down = 64,
        Button4Up = 128,
        Button5Down = 256,
        Button5Up = 512,
        MouseWheel = 1024,
        MouseHorizontalWheel = 2048
    }

    /// <summary>
    /// HID数据
    /// </summary>
    public unsafe struct RIHidData
    {
        /// <summary>
        /// 数据数量
        /// </summary>
        public uint count;

        /// <summary>
        /// 数据块
        /// </summary>
        public fixed byte data[256];
    }
    /// <summary>
    /// 虚拟按键功能入参结构
    /// </summary>
    public unsafe struct VirtualFunctionParam
    {
        public int keyId;  //键值
        public int keyParam;//键参数

        public uint Vid;     //VID
        public uint Pid;     //PID
        /// <summary>
        /// A nonzero devId together with Vid and Pid selects a device other than the local one.
        /// </summary>
        public int devId;    //设备Id 若为0 则为本机设备

        public byte isFn;       //独立键修饰键
        public byte functionId;      //功能ID
        /// <summary>
        /// Both fixed buffers are stored inline, which puts more than 520 bytes in the struct
        /// itself. Passing it by value copies all of them, and indexing them requires an unsafe
        /// context.
        /// </summary>
        public fixed byte param[6];//参数6字节
        public fixed byte context[514];
        /// <summary>
        /// The field holds only a raw address. Nothing in the struct keeps the target of that
        /// address alive.
        /// </summary>
        public IntPtr callbackFunc; //回调函数地址
    }
    /// <summary>
    /// The payload is typed as object, so each handler has to cast obj to the parameter struct that
    /// the effect for regionId uses.
    /// </summary>
    public delegate void VirtualLedEffectFrame(int regionId, object obj);
}
