namespace BelteTor
{
    /// <summary>
    /// Generic (Tren) button function ids that QfDeviceBase converts to and from the device
    /// records. The values are those the literal twin code in JmDeviceBase (JmButtonToTogran,
    /// TogranButtonToJm, IsUnstorability) writes as numbers.
    /// </summary>
    public enum TrenFunctionType : byte
    {
        MOUSE = 0x01,
        BUTTON = 0x02,
        ROLLER = 0x03,
        LED_MODE = 0x04,
        KEY_VALUE = 0x06,
        PROGRESS = 0x07,
        SNIPE = 0x08,
        MACRO = 0x0C,
        MACRO_STOP_PROGRESS = 0x0D,
        MACRO_PAUSH = 0x0E,
        MACRO_DISABLE = 0x0F,
        MEDIA_CONTROL = 0x10,
        MIDDLE_BUTTON = 0x11,
        MEDIA_KEY = 0x13,
        ON_BOARD_PROFILE = 0x16,
        DISABLE = 0x1B,
        DPI_CYCLE = 0x1E,
        DPI = 0x22,
    }

    /// <summary>
    /// Type byte of a 4-byte Qf/Jm button record (byte 0 of the record).
    /// </summary>
    public enum QfFunctionType : byte
    {
        MOUSE = 0x01,
        MULTIMEDIA = 0x02,
        DPI = 0x03,
        BUTTON = 0x04,
        KEY_VALUE = 0x05,
        MACRO = 0x06,
        DPI_CYCLE = 0x08,
        DISABLE = 0x09,
        PROFILE_SWITCH = 0x0A,
        LED_MODE = 0x0B,
    }

    /// <summary>
    /// Status byte of a key entry in the 32-byte key data block. A release entry keeps the low
    /// nibble and sets 0x40 in place of the high bits.
    /// </summary>
    public enum QfKeyStatusValue : byte
    {
        MAKE_MANY = 0x80,
        MAKE_SINGLE = 0x81,
        MAKE_OR = 0x82,
    }

    /// <summary>
    /// Parameter byte of a MULTIMEDIA record.
    /// </summary>
    public enum QfMediaFunction : byte
    {
        MEDIA_KEY = 0x01,
        MEDIA_CONTROL = 0x02,
        MIDDLE_BUTTON = 0x03,
    }

    /// <summary>
    /// Offsets inside a 4-byte button record: type, then parameters; byte 3 is the checksum.
    /// </summary>
    public enum ProfileSetOffset : byte
    {
        TYPE = 0,
        PARAM = 1,
    }
}
