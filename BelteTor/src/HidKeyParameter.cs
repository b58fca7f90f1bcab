/*
 * Value type grouping a key id, a pressed flag and an integer value, all set by its constructor.
 */
namespace BelteTor
{
    public struct HidKeyParameter
    {
        public bool IsKeyDown;
        public int Value;
        public int KeyId;
        public HidKeyParameter(int keyId, bool isKeyDown, int value)
        {
            KeyId = keyId;
            IsKeyDown = isKeyDown;
            Value = value;
        }
    }
}
