namespace ToolLibrary
{
    public static class DataConvert
    {
        /// <summary>
        /// Joins two bytes into a signed 16-bit value, high byte first, the byte order of the key
        /// data (for example 0xFF, 0xF6 give -10).
        /// </summary>
        public static short ByteToShort(byte high, byte low)
        {
            return (short)((high << 8) | low);
        }
    }
}
