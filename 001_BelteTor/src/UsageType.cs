namespace BelteTor
{
    /// <summary>
    /// Function ids of the usage-based key assignment that KeyButtonParamBase names (a key's
    /// FunctionId for these devices). Counting starts at 1 so that a zero FunctionId names none of
    /// them.
    /// </summary>
    public enum UsageType : byte
    {
        SendKeys = 1,
        Consumer,
        GeneralDeviceControl,
        AssistFunction,
        AdaptiveKey,
        Mouse,
        ClickPostion,
        WheelRotation,
        WheelRotationKbmouse,
        Horizontalwheelrolling,
        HorizontalSlcroll,
        GestureEvent,
        GestureEventStandardBoard,
        DisableForwheelRotatiion,
        DisableMouseButton,
        Dpi,
        AutoDpiAdjust,
        PrevDpi,
        NextDpi,
        MouseResolutionCircle,
        DpiValueCircle,
        NextConfig,
        PrevConfig,
        FixedPrevConfig,
        FixedNextConfig,
        SwitchConfig,
        ProductInfo,
        ProductMode,
        ResetOtherLight,
        ControlMarsMode,
        ControlFourDirectionMode,
        LiftOffDistance,
        ChangeMice,
        KaKaMode,
        CloseDeepSleep,
    }
}
