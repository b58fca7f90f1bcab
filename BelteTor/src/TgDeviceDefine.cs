namespace BelteTor
{
    /// <summary>
    /// ProfileLedParam.Speed codes of the Tg LED effects: 1 is the slow step, 3 the fast one, any
    /// other value the normal one (the effect bodies scale by 2/3, 1 and 3/2 or 2).
    /// </summary>
    public enum PROFILE_SPEED : byte
    {
        SLOW = 1,
        FAST = 3,
    }

    /// <summary>
    /// The same speed codes under the names the single-colour effect bodies use.
    /// </summary>
    public enum LedEffectSpeed : byte
    {
        Slow = 1,
        Quick = 3,
    }

    /// <summary>
    /// IPerformaceInterface.PerformaceStatus as GetPerformaceStatus reads it: while it is on, the
    /// LED frames are drawn black. 0 is the normal state, as the Jm twin reads it.
    /// </summary>
    public enum PERFORMANCE_STATUS : byte
    {
        PERFORMANCE_ON = 1,
    }

    /// <summary>
    /// Key function codes the Tg key checks test by name. MACRO is the code whose Data[0] names a
    /// profile: it is storable only when that profile is on board, the test the Hy, HyOHID and Ld
    /// twins make on code 0x19.
    /// </summary>
    public enum KeyFunctionIndex : byte
    {
        MACRO = 0x19,
    }

    /// <summary>
    /// Kinds of LED region TgLedRegion.LedType holds (TgLedRegion.TgLedType numbering): one
    /// single-colour light, or an RGB matrix. TgDevice picks the single-colour or the multi-colour
    /// effect bodies by it.
    /// </summary>
    public class MatrixRegionParam
    {
        public enum SUPPORT_MATRIX_TYPE
        {
            SINGLE_LED = 1,
            MULTI_LED = 3,
        }
    }

    /// <summary>
    /// How the audio spectrum becomes bar heights: band datas[count - row - Offset] divided by
    /// Count, plus Compense, is the number of lit cells.
    /// </summary>
    public class AudiovisualDataParam
    {
        public int Offset;
        public int Count;
        public float Compense;

        public AudiovisualDataParam(int offset, int count, float compense)
        {
            Offset = offset;
            Count = count;
            Compense = compense;
        }
    }
}
