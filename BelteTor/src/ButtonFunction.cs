/*
 * Two small value types each pair a key identifier with a second number: a language identifier in
 * one, an identifier in the other.
 */
namespace BelteTor
{
    public struct ButtonIdString
    {
        public byte KeyId;
        public int LangId;
        public ButtonIdString(byte keyId, int langId)
        {
            KeyId = keyId;
            LangId = langId;
        }
    }

    public struct ButtonKeyIndex
    {
        public int Id;
        /// <summary>
        /// KeyId is an int here but a byte in ButtonIdString.
        /// </summary>
        public int KeyId;
        public ButtonKeyIndex(int id, int keyId)
        {
            Id = id;
            KeyId = keyId;
        }
    }
}
