namespace BelteTor
{
    /// <summary>
    /// The key functions that play a macro: EnRecord to EnUser3 are FunctionIndex.MacroType1 to
    /// MacroType4.
    /// </summary>
    public enum KeyFunType
    {
        EnRecord = (int)FunctionIndex.MacroType1,
        EnUser3 = (int)FunctionIndex.MacroType4,
    }
}
