using Xunit;

namespace BelteTor.Tests {
    // Key and button names with the shipped English pack. KeyButtonParamBase.RefreshIconAndName
    // names HyOHIDDevice, so it does not compile under Mono; its static GetShortcutName and the
    // tables it builds names from (KeysOperator, MouseBase) do.
    public class KeyNameTests {
        static string Shortcut(FunctionIndex function, params byte[] data) {
            var full = new byte[5];
            data.CopyTo(full, 0);
            return KeyButtonParamBase.GetShortcutName((byte)function, full);
        }

        [Fact]
        public void ShortcutNamesFollowTheKeyFunction() {
            Assert.Equal("Paste", Shortcut(FunctionIndex.CombineKey, 0x01, 25));
            Assert.Equal("!", Shortcut(FunctionIndex.TurboKey, 0x02, 0x1E));
            Assert.Equal("My Computer", Shortcut(FunctionIndex.PowerKeys, 130, 0));
            Assert.Equal("Excel Sum", Shortcut(FunctionIndex.MediaKeys, 0x02, 0x21));
            // No named shortcut: the callers build the name from the keys.
            Assert.Equal("", Shortcut(FunctionIndex.CombineKey, 0x05, 0x4C));
        }

        [Fact]
        public void KeysAreNamedByHidUsage() {
            Assert.Equal("Left Ctrl", KeysOperator.GetKeyString((byte)KeysOperator.KeyName.LeftControl));
            Assert.Equal("Right Win", KeysOperator.GetKeyString((byte)KeysOperator.KeyName.RightGui));
            Assert.Equal("Delete", KeysOperator.GetKeyString(0x4C));
            Assert.Equal("Z", KeysOperator.GetKeyString(0x1D));
            Assert.Equal("", KeysOperator.GetKeyString(0));
        }

        [Fact]
        public void MouseButtonsAreNamedByButtonId() {
            Assert.Equal("Right Button", MouseBase.GetMouseButtonString((byte)ButtonIndex.RightButton));
            Assert.Equal("Middle Button", MouseBase.GetMouseButtonString((byte)ButtonIndex.MiddleButton));
            Assert.Equal("Unknown", MouseBase.GetMouseButtonString(0x50));
        }
    }
}
