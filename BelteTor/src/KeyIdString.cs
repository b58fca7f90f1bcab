/*
 * Mutable pair linking an integer value to a key string, both set at construction.
 */
namespace BelteTor
{
    public class KeyIdString
    {
        public string       KeyString;
        public int          Value;
        public KeyIdString(int value, string keyString)
        {
            Value = value;
            KeyString = keyString;
        }
    }
}
