using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace BelteTor.Tests {
    // The macro image as the Tg device stores it and the macro file carries it: each event an
    // EventIndex byte and its payload, ended by 0 (HyDeviceBase/HyOHIDDeviceBase step over the
    // same payload sizes). MacroPackage and MacroData use WPF types, so only MacroBase loads here.
    public class MacroTests {
        static MacroBase Parse(params byte[] data) {
            var macro = new MacroBase { ID = 3, Data = data, Size = (uint)data.Length };
            macro.parse_macro_data();
            return macro;
        }

        static MacroBase.MacroItem Item(EventIndex evt, params byte[] payload) {
            return new MacroBase.MacroItem((byte)evt, payload);
        }

        [Fact]
        public void DeviceImageSplitsIntoItsEventsUpToTheEndByte() {
            MacroBase macro = Parse(
                4, 0x04,                    // A down
                0x0B, 0x01, 0x2C,           // 300 ms
                5, 0x04,                    // A up
                1, 0x01, 0x0A, 10, 1, 0x00, // left button, 10 ms, released
                2, 0xFF,                    // wheel down
                3, 0xFF, 0xF6, 0x00, 0x05,  // cursor -10, 5
                0x0D, 0, 10, 0, 100,        // random 10..100 ms
                0x0E, 1, 0, 0x10, 0, 0x20,  // digitizer
                0xFE,                       // end
                0,                          // terminator
                4, 0x04);                   // left over in the device's buffer
            var expected = new List<MacroBase.MacroItem> {
                Item(EventIndex.KEY_MAKE, 0x04), Item(EventIndex.DELAY_2, 0x01, 0x2C), Item(EventIndex.KEY_BREAK, 0x04),
                Item(EventIndex.BUTTON, 0x01), Item(EventIndex.DELAY_1, 10), Item(EventIndex.BUTTON, 0x00),
                Item(EventIndex.WHEEL, 0xFF), Item(EventIndex.CURSOR, 0xFF, 0xF6, 0x00, 0x05),
                Item(EventIndex.DELAY_RND, 0, 10, 0, 100), Item(EventIndex.DIGITIZER, 1, 0, 0x10, 0, 0x20),
                Item(EventIndex.END),
            };
            Assert.Equal(expected, macro.EventList);
        }

        [Fact]
        public void OnBoardMacroMatchesItsFileByEventsNotByBufferBytes() {
            // TgDeviceBase.SaveMacros rewrites a macro only when the event lists differ.
            MacroBase onBoard = Parse(4, 0x16, 0x0A, 20, 5, 0x16, 0, 0xAA, 0xAA);
            MacroBase file = Parse(4, 0x16, 0x0A, 20, 5, 0x16, 0);
            MacroBase edited = Parse(4, 0x16, 0x0A, 30, 5, 0x16, 0);
            Assert.True(onBoard.EventList.SequenceEqual(file.EventList));
            Assert.False(onBoard.EventList.SequenceEqual(edited.EventList));
        }

        [Fact]
        public void UnknownOrCutOffEventsAreRejected() {
            Assert.Throws<InvalidDataException>(() => Parse(4, 0x04, 0x20, 1, 0));
            Assert.Throws<InvalidDataException>(() => Parse(4, 0x04, 0x0B, 0x01));
        }
    }
}
