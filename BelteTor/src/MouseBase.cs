using LangLibrary;

namespace BelteTor
{
    /// <summary>
    /// Names of the mouse buttons by button id (the ButtonIndex numbering: 1 left, 2 right,
    /// 3 middle, 4..7 side buttons, 8/9 DPI down/up, 10..13 wheel), the same table as the mouse
    /// families' default key strings.
    /// </summary>
    public static class MouseBase
    {
        private static readonly ButtonIdString[] s_buttonLanguageIds = new ButtonIdString[]
        {
            new ButtonIdString(0, (int)LangKey.Key_179),
            new ButtonIdString(1, (int)LangKey.Key_283),
            new ButtonIdString(2, (int)LangKey.Key_284),
            new ButtonIdString(3, (int)LangKey.Key_285),
            new ButtonIdString(4, (int)LangKey.Key_731),
            new ButtonIdString(5, (int)LangKey.Key_730),
            new ButtonIdString(6, (int)LangKey.Key_731),
            new ButtonIdString(7, (int)LangKey.Key_730),
            new ButtonIdString(8, (int)LangKey.Key_216),
            new ButtonIdString(9, (int)LangKey.Key_215),
            new ButtonIdString(10, (int)LangKey.Key_289),
            new ButtonIdString(11, (int)LangKey.Key_290),
            new ButtonIdString(12, (int)LangKey.Key_291),
            new ButtonIdString(13, (int)LangKey.Key_292),
            new ButtonIdString(14, (int)LangKey.Key_180),
            new ButtonIdString(15, (int)LangKey.Key_221),
            new ButtonIdString(16, (int)LangKey.Key_223),
            new ButtonIdString(17, (int)LangKey.Key_224),
            new ButtonIdString(18, (int)LangKey.Key_225),
            new ButtonIdString(19, (int)LangKey.Key_226),
        };

        /// <summary>
        /// Unknown ids give the Key_179 text, as the mouse families' GetKeyString does.
        /// </summary>
        public static string GetMouseButtonString(byte buttonId)
        {
            LangKey langKey = LangKey.Key_179;
            foreach (ButtonIdString item in s_buttonLanguageIds)
            {
                if (item.KeyId == buttonId)
                {
                    langKey = (LangKey)item.LangId;
                    break;
                }
            }
            return Language.GetText(langKey);
        }
    }
}
