using System.Collections.Generic;

namespace BelteTor
{
    /// <summary>
    /// Names for the HID keyboard usages (usage page 0x07) that key data carries: Data[0] is the
    /// modifier mask and Data[1], Data[2] are usage ids.
    /// </summary>
    public static class KeysOperator
    {
        /// <summary>
        /// Bits of the HID modifier byte.
        /// </summary>
        public enum KeyBoardMask : byte
        {
            LeftCtrl = 0x01,
            LeftShift = 0x02,
            RightShift = 0x20,
        }

        /// <summary>
        /// Key ids: the modifiers are their HID usages (mask bit i is usage 0xE0 + i). The last two
        /// are device key ids above the HID modifier range.
        /// </summary>
        public enum KeyName
        {
            LeftControl = 0xE0,
            LeftShift = 0xE1,
            LeftAlt = 0xE2,
            LeftGui = 0xE3,
            RightControl = 0xE4,
            RightShift = 0xE5,
            RightAlt = 0xE6,
            RightGui = 0xE7,
            KB_KEYNAME_ID_OFFICE_POWERPOINT_POWERPLAY = 0xE8,
            KEY_DPI_CYCLE = 0xE9,
        }

        public class UsageIdString
        {
            public byte usageId;
            public string str;

            public UsageIdString(byte usageId, string str)
            {
                this.usageId = usageId;
                this.str = str;
            }
        }

        /// <summary>
        /// The character a key gives with Shift held, for the keys where it is not the key's own
        /// (US layout).
        /// </summary>
        public static readonly List<UsageIdString> usage_id_str_list_shift = new List<UsageIdString>()
        {
            new UsageIdString(0x1E, "!"), new UsageIdString(0x1F, "@"), new UsageIdString(0x20, "#"),
            new UsageIdString(0x21, "$"), new UsageIdString(0x22, "%"), new UsageIdString(0x23, "^"),
            new UsageIdString(0x24, "&"), new UsageIdString(0x25, "*"), new UsageIdString(0x26, "("),
            new UsageIdString(0x27, ")"), new UsageIdString(0x2D, "_"), new UsageIdString(0x2E, "+"),
            new UsageIdString(0x2F, "{"), new UsageIdString(0x30, "}"), new UsageIdString(0x31, "|"),
            new UsageIdString(0x33, ":"), new UsageIdString(0x34, "\""), new UsageIdString(0x35, "~"),
            new UsageIdString(0x36, "<"), new UsageIdString(0x37, ">"), new UsageIdString(0x38, "?"),
        };

        private static readonly Dictionary<byte, string> s_usageNames = BuildUsageNames();

        private static Dictionary<byte, string> BuildUsageNames()
        {
            var names = new Dictionary<byte, string>();
            for (int i = 0; i < 26; i++)
            {
                names[(byte)(0x04 + i)] = ((char)('A' + i)).ToString();
            }
            for (int i = 0; i < 9; i++)
            {
                names[(byte)(0x1E + i)] = ((char)('1' + i)).ToString();
            }
            names[0x27] = "0";
            string[] row = { "Enter", "Esc", "Backspace", "Tab", "Space", "-", "=", "[", "]", "\\", "#", ";", "'", "`", ",", ".", "/", "Caps Lock" };
            for (int i = 0; i < row.Length; i++)
            {
                names[(byte)(0x28 + i)] = row[i];
            }
            for (int i = 0; i < 12; i++)
            {
                names[(byte)(0x3A + i)] = string.Format("F{0}", i + 1);
            }
            string[] nav = { "Print Screen", "Scroll Lock", "Pause Break", "Insert", "Home", "Page Up", "Delete", "End", "Page Down",
                             "Right", "Left", "Down", "Up", "Num Lock", "Num /", "Num *", "Num -", "Num +", "Num Enter" };
            for (int i = 0; i < nav.Length; i++)
            {
                names[(byte)(0x46 + i)] = nav[i];
            }
            for (int i = 0; i < 9; i++)
            {
                names[(byte)(0x59 + i)] = string.Format("Num {0}", i + 1);
            }
            names[0x62] = "Num 0";
            names[0x63] = "Num .";
            names[0x64] = "\\";
            names[0x65] = "Menu";
            for (int i = 0; i < 12; i++)
            {
                names[(byte)(0x68 + i)] = string.Format("F{0}", i + 13);
            }
            string[] mods = { "Left Ctrl", "Left Shift", "Left Alt", "Left Win", "Right Ctrl", "Right Shift", "Right Alt", "Right Win" };
            for (int i = 0; i < mods.Length; i++)
            {
                names[(byte)(0xE0 + i)] = mods[i];
            }
            return names;
        }

        /// <summary>
        /// The name of a HID keyboard usage; an empty string for 0 and for usages with no name.
        /// </summary>
        public static string GetKeyString(byte usageId)
        {
            string name;
            return s_usageNames.TryGetValue(usageId, out name) ? name : "";
        }
    }
}
