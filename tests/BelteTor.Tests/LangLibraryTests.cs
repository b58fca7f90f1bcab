/*
 * Checks the static Language lookups against the shipped pack: every defined LangKey member
 * resolves without throwing, the value 0xD2 has its own text, −1 gives an empty string, and the
 * undefined value 999 throws KeyNotFoundException.
 */
using System;
using System.Collections.Generic;
using LangLibrary;
using Xunit;

namespace BelteTor.Tests {
    public class LangLibraryTests {
        [Fact]
        public void TextsComeFromTheShippedPackByKeyName() {
            Assert.Equal("Left Button", Language.GetText(LangKey.GlobalMouseLeft));
            Assert.Equal("Does not exist", Language.GetText((LangKey)0xD2));
            Assert.Equal("Key Travel", Language.GetText(LangKey.键程));
            Assert.Equal("Press A, then D", Language.GetKeyString(LangKey.A_D));
            Assert.Equal("", Language.GetText((LangKey)(-1)));
            foreach (LangKey key in Enum.GetValues(typeof(LangKey))) Language.GetText(key);
            Assert.Throws<KeyNotFoundException>(() => Language.GetText((LangKey)999));
        }
    }
}
