namespace BelteTor
{
    /// <summary>
    /// LED speed codes JmDevice compares with ProfileLedParam.Speed. The values are those of the
    /// Tg twin of the same audio-visualizer wave code (TgDevice.MultiPatternEffects.cs), which
    /// tests Speed 1 and 3.
    /// </summary>
    public static class SpeedParam
    {
        public const byte FASTEST = 1;
        public const byte FASTER = 3;
    }

    /// <summary>
    /// LED direction flags. The Tg twin draws the gradient with direction 0 for flags 0 and 1 and
    /// with direction 1 otherwise; JmDevice does the same with CLOCKWISE and REVERSE.
    /// </summary>
    public static class FlagParam
    {
        public const byte CLOCKWISE = 0;
        public const byte REVERSE = 1;
    }

    /// <summary>
    /// Values of IPerformaceInterface.PerformaceStatus on Jm devices. While the status is invalid
    /// (the performance mode is on) the LED frame is drawn black, as the Tg twin does for
    /// PERFORMANCE_ON. No code shows the number: 1 is the plainest pick (0 is the normal state).
    /// </summary>
    public static class MouseStatusParam
    {
        public const byte CPI_STATUS_INVALID = 1;
    }
}
