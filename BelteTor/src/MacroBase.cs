using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using System.Windows;
using LangLibrary;

namespace BelteTor
{
    /// <summary>
    /// Data[1] of a function-8 key whose Data[0] is 0xFF: which part of a press the key sends.
    /// </summary>
    public enum Parse_Macro_Event_Index : byte
    {
        UP = 1,
        DOWN,
        CLICK,
    }

    /// <summary>
    /// A macro as the device stores it and as the macro files carry it (MacroPackage):
    /// ID, Name (UTF-16), and Data, a run of events, each an EventIndex byte followed by its
    /// payload, ended by a 0 (EventIndex.NA) byte:
    /// BUTTON  mask of the buttons held (1 left, 2 right, 4 middle, 8 forward, 16 back; 0 none),
    /// WHEEL   signed notches (1 up, 0xFF down), CURSOR  x and y, signed 16-bit, high byte first,
    /// KEY_MAKE / KEY_BREAK  HID usage, POWER_ / MEDIA_ / BUTTON_MAKE / _BREAK  a one-byte code,
    /// DELAY_1 / DELAY_2 / DELAY_3  a 1, 2 or 3-byte delay, high byte first,
    /// DELAY_RND  two 16-bit bounds, DIGITIZER  state byte, x and y 16-bit, END  no payload.
    /// In the editor model (MacroData) each event is one item: a button's Keycode is 0x100 plus
    /// its bit number, a key's Keycode its usage, KeyState 1 for a press and 0 for a release, and
    /// a press and its release are linked through LinkId.
    /// </summary>
    public class MacroBase
    {
        public static readonly string FILE_EXT = "tgmacro";

        /// <summary>
        /// Name buffer size of the device's macro names (TgDeviceBase.ReadMemorryMacros); names
        /// built here are padded to it so the two compare equal.
        /// </summary>
        private const int NAME_SIZE = 128;
        private const int BUTTON_CODE_BASE = 0x100;

        public byte ID;
        public byte[] Name = new byte[0];
        public uint Size;
        public byte[] Data = new byte[0];
        public List<MacroItem> EventList = new List<MacroItem>();

        /// <summary>
        /// One event of Data; equal when id and payload are equal.
        /// </summary>
        public class MacroItem : IEquatable<MacroItem>
        {
            public byte evt_id;
            public byte[] data;

            public MacroItem(byte evtId, byte[] data)
            {
                this.evt_id = evtId;
                this.data = data;
            }

            public bool Equals(MacroItem other)
            {
                if (other == null || other.evt_id != evt_id || other.data.Length != data.Length)
                {
                    return false;
                }
                for (int i = 0; i < data.Length; i++)
                {
                    if (other.data[i] != data[i])
                    {
                        return false;
                    }
                }
                return true;
            }

            public override bool Equals(object obj)
            {
                return Equals(obj as MacroItem);
            }

            public override int GetHashCode()
            {
                int hash = evt_id;
                foreach (byte b in data)
                {
                    hash = hash * 31 + b;
                }
                return hash;
            }
        }

        /// <summary>
        /// Payload length of an event, -1 for an id that is no event.
        /// </summary>
        private static int PayloadSize(byte evtId)
        {
            switch ((EventIndex)evtId)
            {
                case EventIndex.BUTTON:
                case EventIndex.WHEEL:
                case EventIndex.KEY_MAKE:
                case EventIndex.KEY_BREAK:
                case EventIndex.POWER_MAKE:
                case EventIndex.POWER_BREAK:
                case EventIndex.MEDIA_MAKE:
                case EventIndex.MEDIA_BREAK:
                case EventIndex.DELAY_1:
                case EventIndex.BUTTON_MAKE:
                case EventIndex.BUTTON_BREAK:
                    return 1;
                case EventIndex.DELAY_2:
                    return 2;
                case EventIndex.DELAY_3:
                    return 3;
                case EventIndex.CURSOR:
                case EventIndex.DELAY_RND:
                    return 4;
                case EventIndex.DIGITIZER:
                    return 5;
                case EventIndex.END:
                    return 0;
                default:
                    return -1;
            }
        }

        /// <summary>
        /// Splits Data (its first Size bytes when Size is set) into EventList, up to the 0 byte.
        /// An unknown event id or a cut-off event throws InvalidDataException.
        /// </summary>
        public void parse_macro_data()
        {
            EventList = new List<MacroItem>();
            int limit = Data.Length;
            if (Size > 0 && Size < limit)
            {
                limit = (int)Size;
            }
            int pos = 0;
            while (pos < limit && Data[pos] != (byte)EventIndex.NA)
            {
                byte evtId = Data[pos];
                int size = PayloadSize(evtId);
                if (size < 0)
                {
                    throw new InvalidDataException(string.Format("Macro {0}: unknown event 0x{1:X2} at {2}", ID, evtId, pos));
                }
                if (pos + 1 + size > limit)
                {
                    throw new InvalidDataException(string.Format("Macro {0}: event 0x{1:X2} at {2} is cut off", ID, evtId, pos));
                }
                byte[] payload = new byte[size];
                Buffer.BlockCopy(Data, pos + 1, payload, 0, size);
                EventList.Add(new MacroItem(evtId, payload));
                pos += 1 + size;
            }
        }

        /// <summary>
        /// Builds the macro of an editor package. With onlyShown (what goes to a device) the hidden
        /// items are left out; without it (the macro file, whose visibility flags follow the data
        /// item by item) every item is kept.
        /// </summary>
        public static MacroBase MacroPakege2MacroBase(MacroPackage pkg, bool onlyShown = true)
        {
            MacroBase macro = new MacroBase();
            macro.ID = pkg.macroInfo.TheId;
            byte[] name = Encoding.Unicode.GetBytes(pkg.macroInfo.Name ?? "");
            macro.Name = new byte[Math.Max(NAME_SIZE, name.Length)];
            Buffer.BlockCopy(name, 0, macro.Name, 0, name.Length);

            List<byte> data = new List<byte>();
            int buttons = 0;
            foreach (MacroData item in pkg.macroData)
            {
                if (onlyShown && !item.Show)
                {
                    continue;
                }
                AppendEvent(data, item, ref buttons);
            }
            data.Add((byte)EventIndex.NA);

            macro.Data = data.ToArray();
            macro.Size = (uint)macro.Data.Length;
            macro.parse_macro_data();
            return macro;
        }

        private static void AppendEvent(List<byte> data, MacroData item, ref int buttons)
        {
            byte evtId = (byte)item.EventId;
            switch ((EventIndex)item.EventId)
            {
                case EventIndex.BUTTON:
                    {
                        // The event carries every button still held, so a release clears only its
                        // own bit.
                        int bit = 1 << ((item.Keycode - BUTTON_CODE_BASE) & 0x07);
                        buttons = item.KeyState != 0 ? (buttons | bit) : (buttons & ~bit);
                        data.Add(evtId);
                        data.Add((byte)buttons);
                    }
                    break;
                case EventIndex.WHEEL:
                    {
                        int notches = (sbyte)item.Keycode;
                        if (notches == 0)
                        {
                            notches = item.Keydown ? -1 : 1;
                        }
                        data.Add(evtId);
                        data.Add((byte)notches);
                    }
                    break;
                case EventIndex.CURSOR:
                    {
                        System.Drawing.Point p = item.listPoint.Count > 0 ? item.listPoint[0] : System.Drawing.Point.Empty;
                        data.Add(evtId);
                        AddBigEndian(data, (ushort)(short)p.X, 2);
                        AddBigEndian(data, (ushort)(short)p.Y, 2);
                    }
                    break;
                case EventIndex.KEY_MAKE:
                case EventIndex.KEY_BREAK:
                case EventIndex.POWER_MAKE:
                case EventIndex.POWER_BREAK:
                case EventIndex.MEDIA_MAKE:
                case EventIndex.MEDIA_BREAK:
                case EventIndex.BUTTON_MAKE:
                case EventIndex.BUTTON_BREAK:
                    data.Add(evtId);
                    data.Add((byte)item.Keycode);
                    break;
                case EventIndex.DELAY_1:
                case EventIndex.DELAY_2:
                case EventIndex.DELAY_3:
                    {
                        // The item's own width, widened when the value needs more bytes.
                        uint value = ToDelay(item.DelayValue, 0xFFFFFF);
                        int size = item.EventId - (int)EventIndex.DELAY_1 + 1;
                        while (size < 3 && value > (1u << (8 * size)) - 1)
                        {
                            size++;
                        }
                        data.Add((byte)((int)EventIndex.DELAY_1 + size - 1));
                        AddBigEndian(data, value, size);
                    }
                    break;
                case EventIndex.DELAY_RND:
                    data.Add(evtId);
                    AddBigEndian(data, ToDelay(item.DelayValue, 0xFFFF), 2);
                    AddBigEndian(data, ToDelay(item.DelayValue2, 0xFFFF), 2);
                    break;
                case EventIndex.DIGITIZER:
                    {
                        System.Drawing.Point p = item.listPoint.Count > 0 ? item.listPoint[0] : System.Drawing.Point.Empty;
                        data.Add(evtId);
                        data.Add((byte)item.KeyState);
                        AddBigEndian(data, (ushort)(short)p.X, 2);
                        AddBigEndian(data, (ushort)(short)p.Y, 2);
                    }
                    break;
                case EventIndex.END:
                    data.Add(evtId);
                    break;
            }
        }

        private static uint ToDelay(float value, uint max)
        {
            if (value <= 0)
            {
                return 0;
            }
            double rounded = Math.Round(value);
            return rounded >= max ? max : (uint)rounded;
        }

        private static void AddBigEndian(List<byte> data, uint value, int size)
        {
            for (int i = size - 1; i >= 0; i--)
            {
                data.Add((byte)(value >> (8 * i)));
            }
        }

        private static uint ReadBigEndian(byte[] data, int offset, int size)
        {
            uint value = 0;
            for (int i = 0; i < size; i++)
            {
                value = (value << 8) | data[offset + i];
            }
            return value;
        }

        private static int LowestBit(int mask)
        {
            for (int i = 0; i < 8; i++)
            {
                if ((mask & (1 << i)) != 0)
                {
                    return i;
                }
            }
            return 0;
        }

        /// <summary>
        /// ButtonIndex of a button bit (bit n is ButtonIndex n + 1: 8 is back, 16 forward), for the
        /// button's name.
        /// </summary>
        private static readonly ButtonIndex[] s_bitButtons =
        {
            ButtonIndex.LeftButton, ButtonIndex.RightButton, ButtonIndex.MiddleButton, ButtonIndex.BackwardL, ButtonIndex.ForwardL,
        };

        /// <summary>
        /// Makes the editor item of one event; null for the end byte. index is the position the item
        /// will take in macroDatas (its ID). buttons carries the held-button mask from one BUTTON
        /// event to the next. A press is remembered in pressed until its release comes, and the
        /// pair goes into links (press index to release index) for the caller to link. nextEvent,
        /// the id of the following event, is not needed: every event here is read on its own.
        /// A null theme leaves the item's colours unset (conversions for a device).
        /// </summary>
        public static MacroData MacroItem2MacroData(MacroItem item, int nextEvent, ObservableCollection<MacroData> macroDatas, int index,
                                                    ref int buttons, ref Dictionary<int, int> links, ref Dictionary<int, int> pressed,
                                                    UiLibrary.Theme theme)
        {
            EventIndex evt = (EventIndex)item.evt_id;
            if (evt == EventIndex.NA)
            {
                return null;
            }
            MacroData md = theme != null ? new MacroData(theme, item.evt_id, "") : new MacroData(item.evt_id, "");
            md.ID = index;
            if (item.data.Length > 0)
            {
                md.RawData = item.data[0];
            }

            switch (evt)
            {
                case EventIndex.BUTTON:
                    {
                        int mask = item.data[0];
                        int changed = mask ^ buttons;
                        bool press;
                        int bit;
                        if ((changed & mask) != 0)
                        {
                            press = true;
                            bit = LowestBit(changed & mask);
                        }
                        else if (changed != 0)
                        {
                            press = false;
                            bit = LowestBit(changed);
                        }
                        else
                        {
                            // No change: a repeated report of the held buttons, or a release with
                            // nothing held.
                            press = mask != 0;
                            bit = LowestBit(mask);
                        }
                        buttons = mask;
                        md.Keycode = BUTTON_CODE_BASE + bit;
                        md.KeyState = press ? 1 : 0;
                        md.Keydown = press;
                        md.Name = bit < s_bitButtons.Length ? MouseBase.GetMouseButtonString((byte)s_bitButtons[bit]) : md.Keycode.ToString();
                        Link(index, press, ((int)EventIndex.BUTTON << 8) | bit, links, pressed);
                    }
                    break;
                case EventIndex.KEY_MAKE:
                case EventIndex.KEY_BREAK:
                    {
                        bool make = evt == EventIndex.KEY_MAKE;
                        md.Keycode = item.data[0];
                        md.KeyState = make ? 1 : 0;
                        md.Keydown = make;
                        md.Name = KeysOperator.GetKeyString(item.data[0]);
                        Link(index, make, ((int)EventIndex.KEY_MAKE << 8) | item.data[0], links, pressed);
                    }
                    break;
                case EventIndex.POWER_MAKE:
                case EventIndex.POWER_BREAK:
                case EventIndex.MEDIA_MAKE:
                case EventIndex.MEDIA_BREAK:
                case EventIndex.BUTTON_MAKE:
                case EventIndex.BUTTON_BREAK:
                    {
                        // The make ids are POWER_MAKE, MEDIA_MAKE and BUTTON_MAKE; each break id is
                        // its make id plus one.
                        bool make = evt == EventIndex.POWER_MAKE || evt == EventIndex.MEDIA_MAKE || evt == EventIndex.BUTTON_MAKE;
                        int makeId = make ? item.evt_id : item.evt_id - 1;
                        md.Keycode = item.data[0];
                        md.KeyState = make ? 1 : 0;
                        md.Keydown = make;
                        md.Name = string.Format("0x{0:X2}", item.data[0]);
                        Link(index, make, (makeId << 8) | item.data[0], links, pressed);
                    }
                    break;
                case EventIndex.WHEEL:
                    {
                        int notches = (sbyte)item.data[0];
                        md.Keycode = notches;
                        md.Keydown = notches < 0;
                        md.Name = Language.GetText(notches < 0 ? LangKey.MouseWheelDown : LangKey.MouseWheelUp);
                    }
                    break;
                case EventIndex.CURSOR:
                    {
                        int x = (short)ReadBigEndian(item.data, 0, 2);
                        int y = (short)ReadBigEndian(item.data, 2, 2);
                        md.listPoint.Add(new System.Drawing.Point(x, y));
                        md.Name = string.Format("({0}, {1})", x, y);
                    }
                    break;
                case EventIndex.DELAY_1:
                case EventIndex.DELAY_2:
                case EventIndex.DELAY_3:
                    md.DelayValue = ReadBigEndian(item.data, 0, item.data.Length);
                    md.DelayVisible = Visibility.Visible;
                    break;
                case EventIndex.DELAY_RND:
                    md.DelayValue = ReadBigEndian(item.data, 0, 2);
                    md.DelayValue2 = ReadBigEndian(item.data, 2, 2);
                    md.DelayVisible = Visibility.Visible;
                    break;
                case EventIndex.DIGITIZER:
                    {
                        int x = (short)ReadBigEndian(item.data, 1, 2);
                        int y = (short)ReadBigEndian(item.data, 3, 2);
                        md.KeyState = item.data[0];
                        md.listPoint.Add(new System.Drawing.Point(x, y));
                        md.Name = string.Format("({0}, {1})", x, y);
                    }
                    break;
            }
            // The images were set by the constructor before Keydown was known.
            md.SetImages(md.Show);
            return md;
        }

        private static void Link(int index, bool make, int key, Dictionary<int, int> links, Dictionary<int, int> pressed)
        {
            int makeIndex;
            if (make)
            {
                pressed[key] = index;
            }
            else if (pressed.TryGetValue(key, out makeIndex))
            {
                links[makeIndex] = index;
                pressed.Remove(key);
            }
        }
    }
}
