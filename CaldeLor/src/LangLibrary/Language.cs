using System.Collections.Generic;
using System.IO;

namespace LangLibrary {

    /// <summary>
    /// The texts of the device layer by LangKey, from the language pack that CaldeLor embeds
    /// (src/LangLibrary/English.txt, read by CaldeLor.Language). The pack stores each text under the
    /// key's name; a key the pack lacks raises KeyNotFoundException, as CaldeLor.Language does.
    /// </summary>
    public static class Language {
        private static readonly CaldeLor.Language pack = Load();

        private static CaldeLor.Language Load() {
            List<Stream> streams;
            CaldeLor.Language.GetLangResource(out streams);
            // CaldeLor ships one pack; with none, the pack stays empty and every lookup fails.
            return new CaldeLor.Language(streams.Count > 0 ? streams[0] : null, 0);
        }

        /// <summary>
        /// The text of a key that names a key or key pair (the DKS presets' explanations).
        /// </summary>
        public static string GetKeyString(LangKey key) {
            return GetText(key);
        }

        /// <summary>
        /// The text of the key in the pack. None ((LangKey)(-1)) has no text and gives "", as
        /// LANG_INDEX.None does in CaldeLor.Language.GetString.
        /// </summary>
        public static string GetText(LangKey key) {
            if (key == LangKey.None) return "";
            return pack.GetString(key.ToString());
        }
    }
}
