/*
 * Turns a button's assigned function and its payload bytes into an integer code through
 * GetSelectedFunctionItem. That method switches on the function id and either returns a fixed code
 * or calls a per-function Parse method. Each Parse method is virtual, so a subclass can change one
 * function's rule without touching the dispatch. The checks use the button's KeyId, FnLayer, Data,
 * the payload argument, and whether the device in s_device implements IMutiAppShortCut. Function
 * ids with no case, and some payloads, give -1.
 */
using System;
using ToolLibrary;

namespace BelteTor
{
    /// <summary>
    /// Both constructors only forward to KeyButtonParamBase; everything this class adds is the code
    /// mapping below.
    /// </summary>
    [Serializable]
    public class ButtonParam : KeyButtonParamBase
    {

        public ButtonParam(DeviceBase device) : base(device) { }

        public ButtonParam(int id, int keyId, Byte functionId, Byte[] data, DeviceBase device, bool isCustom=false , bool fnLayer = false)
            : base(id, keyId, functionId, data, device, isCustom,fnLayer) { }


        /// <summary>
        /// Gives 0 when the first payload byte equals this button's KeyId and 2 otherwise. For
        /// KeyId 3, data {3} gives 0 and data {4} gives 2. An empty array throws
        /// IndexOutOfRangeException.
        /// </summary>
        protected virtual int ParseMouseButtonFunction(Byte[] data)
        {
            int disableReason;
            if (KeyId == data[0])
                disableReason = 0;
            else
                disableReason = 2;

            return disableReason;
        }

        protected virtual int ParseWheelFunction(Byte[] data)
        {
            int disableReason;
            // && binds tighter than ||, so this is two alternatives: KeyId 10 with first byte 1,
            // or KeyId 11 with first byte 255, each only off the Fn layer. It reads Data, not the
            // data argument. KeyId 11 with Data[0] 255 gives 0 off the Fn layer and 2 on it.
            if (KeyId == 10 && Data[0] == 1 && !FnLayer || KeyId == 11 && Data[0] == 255 && !FnLayer)
                disableReason = 0;
            else
                disableReason = 2;
            return disableReason;
        }

        protected virtual int ParseDpiOTFFunction(Byte[] data)
        {
            int disableReason;
            // Gives 0 only for KeyId 14 whose Data starts with the bytes 1 and 144; any other key
            // or payload gives 3. As in the wheel check, Data is read rather than the data
            // argument.
            if (KeyId == 14 && Data[0] == 1 && Data[1] == 144)
                disableReason = 0;
            else
                disableReason = 3;

            return disableReason;
        }

        /// <summary>
        /// Reads data[0] and data[2] first and data[1] in most branches, so the payload must hold
        /// at least three bytes; data[3] is read only for the 23, 21 case at the end. The starting
        /// -1 survives only when data[0] is 9 and data[1] is not listed, because that branch has no
        /// default.
        /// </summary>
        protected virtual int ParseCombineKeyFunction(Byte[] data)
        {
            int disableReason = -1;
            // First byte 1 or 16 with a zero third byte: the listed second bytes give 8 and the
            // rest give 1.
            if ((data[0] == 1 || data[0] == 16) && data[2] == 0)
            {
                if (data[1] == 27 || data[1] == 6 || data[1] == 25 || data[1] == 22 || data[1] == 19
                    || data[1] == 29 || data[1] == 28 || data[1] == 4 || data[1] == 46 || data[1] == 45)
                    disableReason = 8;
                else
                    disableReason = 1;

                // On a device implementing IMutiAppShortCut, this second list can only raise the
                // result to 8 and never lower it back to 1. Data {1, 7, 0} gives 1 on other
                // devices and 8 here.
                if (s_device is IMutiAppShortCut)
                {
                    switch (data[1])
                    {
                        case 4:
                        case 19:
                        case 7:
                        case 23:
                        case 29:
                        case 8:
                        case 14:
                            disableReason = 8;
                            break;
                    }
                }
            }
            else if ((data[0] == 8 || data[0] == 128) && (data[2] == 0x00))
            {
                switch (data[1])
                {
                    case 22:
                    case 82:
                    case 16:
                    case 21:
                    case 7:
                    case 15:
                    case 55:
                    case 43:
                    case 19:
                    case 54:
                    case 27:
                    case 10:
                    case 46:
                    case 11:
                    case 41:
                    case 8:
                        disableReason = 8;
                        break;
                    default:
                        disableReason = 1;
                        break;
                }
            }
            else if (data[0] == 9 && (data[2] == 0x00))
            {
                switch (data[1])
                {
                    case 18:
                    case 7:
                    case 80:
                    case 79:
                    case 61:
                        disableReason = 8;
                        break;
                }
            }
            else if (data[0] == 3 && (data[2] == 0x00))
            {
                if (data[1] == 41)
                    disableReason = 8;
                else
                    disableReason = 1;
            }
            else if (data[0] == 10 && (data[2] == 0x00))
            {
                if (data[1] == 22)
                    disableReason = 8;
                else
                    disableReason = 1;
            }
            else if ((data[0] == 4 || data[0] == 64) && (data[2] == 0x00))
            {
                if (data[1] == 43 || data[1] == 61)
                    disableReason = 8;
                else
                    disableReason = 1;
            }
            else
            {
                disableReason = 1;
            }
            // Runs after every branch, so on an IMutiAppShortCut device these pairs override
            // whatever the branches chose. Data {0, 15, 44} gets 1 from the else branch and
            // becomes 8 here. The first byte is not checked.
            if (s_device is IMutiAppShortCut)
            {
                if (data[2] != 0 && data[1] != 0 && (
                                (data[1] == 15 && data[2] == 44) ||
                                (data[1] == 16 && data[2] == 44) ||
                                (data[1] == 6 && data[2] == 44) ||
                                (data[1] == 8 && data[2] == 44) ||
                                (data[1] == 23 && data[2] == 21 && data[3] == 44)
                            ))
                            disableReason = 8;
            }

            return disableReason;
        }

        protected virtual int ParsePowerKeysFunction(Byte[] data)
        {
            int disableReason;
            // Gives 8 when either of the first two bytes is 130 and -1 otherwise. Because ||
            // short-circuits, data[1] is read only when data[0] does not match.
            if (130 == data[0] || 130 == data[1])
                disableReason = 8;
            else 
                disableReason = -1;

            return disableReason;
        }

        protected virtual int ParseMediaKeysFunction(Byte[] data)
        {
            int disableReason;
            // Packs the first two bytes big-endian into one number: {1, 148} gives 256 + 148 =
            // 404, which returns 8. Any value other than 404, 545 and 547 returns 7.
            int mumber = data[0] << 8 | data[1];
            if (404 == mumber)
                disableReason = 8;
            else if (547 == mumber)
                disableReason = 8;
            else if (545 == mumber)
                disableReason = 8;
            else
                disableReason = 7;

            return disableReason;
        }

        /// <summary>
        /// Returns -1 for any payload, but data[0] is still read, so an empty array throws.
        /// </summary>
        protected virtual int ParseVendorKeysFunction(Byte[] data)
        {
            int disableReason = -1;
            int i = data[0];

            return disableReason;
        }

        protected virtual int ParseDpiUpFunction(Byte[] data)
        {
            int disableReason;
            // Gives 0 only for KeyId 9 and 3 otherwise; the payload is ignored.
            if (KeyId == 9)
                disableReason = 0;
            else
                disableReason = 3;

            return disableReason;
        }

        protected virtual int ParseDpiDownFunction(Byte[] data)
        {
            int disableReason;
            // Same rule as the DPI up check, with KeyId 8.
            if (KeyId == 8)
                disableReason = 0;
            else
                disableReason = 3;

            return disableReason;
        }

        protected virtual int ParseLightingModeFunction(Byte[] data)
        {
            int disableReason;
            // Gives 0 only for KeyId 15 and 5 otherwise; shared by brightness up, brightness down
            // and both lighting mode ids.
            if (KeyId == 15)
                disableReason = 0;
            else
                disableReason = 5;

            return disableReason;
        }

        /// <summary>
        /// The int id is cast to FunctionIndex; an id with no case, including a value outside the
        /// enum, falls through and returns -1. Data is passed only to the Parse methods, so
        /// fixed-code functions accept any payload, even null.
        /// </summary>
        public override int GetSelectedFunctionItem(int functionId, Byte[] data)
        {
            int value = -1;
            switch ((FunctionIndex)functionId)
            {
                case FunctionIndex.Off:
                    value = 9;
                    break;
                case FunctionIndex.MouseButton:                
                    value = ParseMouseButtonFunction(data);
                    break;
                case FunctionIndex.DoubleClick:
                    value = 2;
                    break;
                case FunctionIndex.TurboButton:
                    value = 2;
                    break;
                case FunctionIndex.Wheel:
                    value = ParseWheelFunction(data);
                    break;
                case FunctionIndex.TurboWheel:
                    value = 2;
                    break;
                case FunctionIndex.CombineKey:
                    value = ParseCombineKeyFunction(data);
                    break;
                case FunctionIndex.PowerKeys:
                    value = ParsePowerKeysFunction(data);
                    break;
                case FunctionIndex.MediaKeys:
                    value = ParseMediaKeysFunction(data);
                    break;
                case FunctionIndex.VendorKey:
                    value = ParseVendorKeysFunction(data);
                    break;
                case FunctionIndex.TurboKey:
                    value = 1;
                    break;
                case FunctionIndex.MacroType1:
                case FunctionIndex.MacroType2:
                case FunctionIndex.MacroType3:
                case FunctionIndex.MacroType4:
                    value = 4;
                    break;
                case FunctionIndex.DpiStageUp:
                    value = ParseDpiUpFunction(data);
                    break;
                case FunctionIndex.DpiStageDown:
                    value = ParseDpiDownFunction(data);
                    break;
                case FunctionIndex.DpiStageN:
                case FunctionIndex.DpiStageCycleUp:
                case FunctionIndex.DpiStageCycleDown:
                    value = 3;
                    break;
                case FunctionIndex.DpiOTF1:
                case FunctionIndex.DpiOTF2:
                    value = ParseDpiOTFFunction(data);
                    break;
                case FunctionIndex.ProfileUp:
                case FunctionIndex.ProfileDown:
                case FunctionIndex.ProfileN:
                case FunctionIndex.ProfileCycleUp:
                case FunctionIndex.ProfileCycleDown:
                    value = 6;
                    break;
                case FunctionIndex.BrightnessUp:
                case FunctionIndex.BrightnessDown:
                case FunctionIndex.LightingMode:
                    value = ParseLightingModeFunction(data);
                    break;
                case FunctionIndex.LightingModeV2:
                    value = ParseLightingModeFunction(data);
                    break;
                case FunctionIndex.Cursor:
                    value = 2;
                    break;
                case FunctionIndex.TurboCursor:
                    value = 2;
                    break;
                case FunctionIndex.HorizontalWheel:
                    value = 2;
                    break;
                case FunctionIndex.Program:                
                    value = 11;
                    break;
                case FunctionIndex.Website:
                    value = 11;
                    break;
                case FunctionIndex.Text:
                    value = 12;
                    break;
                case FunctionIndex.Digitizer:
                    value = 13;
                    break;
                case FunctionIndex.Focus:
                    value = 8;
                    break;
                case FunctionIndex.SnapShot:
                    value = 2;
                    break;
                case FunctionIndex.AIButton:
                    value = 16;
                    break;
                case FunctionIndex.ReportRateChange:
                    value = 17;
                    break;
            }
            return value;
        }
    }
}
