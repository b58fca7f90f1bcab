namespace BelteTor
{
    /// <summary>
    /// Function ids that KeyButtonParamBase names (a key's FunctionId). The first ones are the
    /// FunctionIndex functions that ButtonParam sorts into the same FunctionItem with the same data
    /// checks (CombineKey and TurboKey 11, MouseButton and TurboButton 3, PowerKeys, MediaKeys) or
    /// whose names they bear (DPI stage up/down, profile up/down/N). The others name no function
    /// of the families here; they take ids FunctionIndex leaves free, so they name no other one.
    /// </summary>
    public enum UsageType : byte
    {
        Mouse = (byte)FunctionIndex.MouseButton,
        SendKeys = (byte)FunctionIndex.CombineKey,
        Dpi = (byte)FunctionIndex.PowerKeys,
        Consumer = (byte)FunctionIndex.MediaKeys,
        NextDpi = (byte)FunctionIndex.DpiStageUp,
        PrevDpi = (byte)FunctionIndex.DpiStageDown,
        NextConfig = (byte)FunctionIndex.ProfileUp,
        PrevConfig = (byte)FunctionIndex.ProfileDown,
        SwitchConfig = (byte)FunctionIndex.ProfileN,
        GeneralDeviceControl = 0x70,
        AssistFunction,
        AdaptiveKey,
        ClickPostion,
        WheelRotation,
        WheelRotationKbmouse,
        Horizontalwheelrolling,
        HorizontalSlcroll,
        GestureEvent,
        GestureEventStandardBoard,
        DisableForwheelRotatiion,
        DisableMouseButton,
        AutoDpiAdjust,
        MouseResolutionCircle,
        DpiValueCircle,
        FixedPrevConfig,
        FixedNextConfig,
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
