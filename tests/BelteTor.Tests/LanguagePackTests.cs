/*
 * Builds language packs in memory and checks how Language reads them: the constructor takes the
 * pack's key and the index passed to it, and GetString finds a text by its LANG_INDEX member's
 * name.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using CaldeLor;
using Xunit;

namespace BelteTor.Tests {
    public class LanguagePackTests {
        // A pack as Language reads it: key and name, a 4-byte count, then length-prefixed UTF-16 pairs.
        internal static MemoryStream Pack(string key, string name, params string[] pairs) {
            var ms = new MemoryStream();
            // Each string goes out as UTF-16 bytes after a one-byte count of them, so it must stay
            // within 127 characters.
            void Put(string s) {
                byte[] b = Encoding.Unicode.GetBytes(s);
                ms.WriteByte((byte)b.Length);
                ms.Write(b, 0, b.Length);
            }
            Put(key);
            Put(name);
            // The pair count, pairs.Length / 2, goes in BitConverter's byte order, followed by
            // each name and then its text.
            ms.Write(System.BitConverter.GetBytes(pairs.Length / 2), 0, 4);
            foreach (string s in pairs) Put(s);
            // Rewound so Language reads from the first byte.
            ms.Position = 0;
            return ms;
        }

        [Fact]
        public void PackTextsAreLookedUpByEnumNameAndJoined() {
            var lang = new Language(Pack("en", "English", "Left_Button", "Left Button", "Right_Button", "Right Button"), 3);

            Assert.Equal("en", lang.langKey);
            Assert.Equal(3, lang.index);
            Assert.Equal("Left Button", lang.GetString(LANG_INDEX.Left_Button));
            // None has no pack entry and gives an empty string; MergeString joins two texts with "
            // & ".
            Assert.Equal("", lang.GetString(LANG_INDEX.None));
            Assert.Equal("Left Button & Right Button", lang.MergeString(LANG_INDEX.Left_Button, LANG_INDEX.Right_Button));
        }

        [Fact]
        public void KeyMissingFromPackThrows() {
            var lang = new Language(Pack("de", "Deutsch", "Left_Button", "Linke Taste"), 0);

            Assert.Throws<KeyNotFoundException>(() => lang.GetString(LANG_INDEX.Right_Button));
        }
    }
}
