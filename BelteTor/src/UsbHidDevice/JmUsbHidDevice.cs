using HidControl;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Media;

namespace UsbHidDevice
{
    /// <summary>
    /// HID protocol object of the Jm family (mice, keyboards and their dongles); the Qf family
    /// uses it as well. Reports go through HidControl.LdHidUsb, as LdUsbHidDevice does.
    ///
    /// Report layout, that of the receiver's own report below: byte 0 is the report id, byte 1
    /// the command (0x80 set for a read), bytes 2 to 5 stay 0, the parameters follow from byte 6.
    /// A reply carries the same command byte, by which LdHidUsb pairs it with its command, and
    /// its data from byte 6. Button, key and LED
    /// settings live in the device memory, read and written through the MEMORY command with a
    /// 16-bit little-endian address; the callers give the map (keyboard keys at their table
    /// address, the Fn layer at +512, SOCD and turbo at +0x4000, the LED effect index at 0x2130
    /// with 32-byte effect blocks from 0x2160, the report rate at 0x24C0; mouse button records at
    /// 0x60 + 4 * (key - 1)). The memory is that of the active profile.
    ///
    /// Beside the firmware frame (GetFirmwareVer), only report id 0x09 and DEVICE_LIST (3) are
    /// shown by the code: the receiver's own report that QfDeviceBase handles is report 0x09
    /// with EEPROM_DEVICE_LIST (3) in byte 1 and the connection state in byte 6. No code shows
    /// the other command ids: they are numbered in order here.
    /// </summary>
    public class JmUsbHidDevice : UsbHidDeviceBase
    {
        #region 参数
        private enum JmCommand : byte
        {
            DEVICE_INFO = 0x02,
            DEVICE_LIST = 0x03,
            PROFILE = 0x04,
            MEMORY = 0x05,
            KEY_DATA = 0x06,
            MACRO = 0x07,
            PC_DRIVER = 0x08,
            LED_SLEEP = 0x09,
            DPI_COLOR = 0x0A,
            BATTERY_SLEEP = 0x0B,
            LONG_DISTANCE = 0x0C,
            MOVING_LIGHT = 0x0D,
            LIFT_RECORD = 0x0E,
            XY_SENSITIVITY = 0x0F,
            ANGLE_ADJUST = 0x10,
            ANGLE = 0x11,
            LCD_INFO = 0x12,
            LCD_PREPARE = 0x13,
            LCD_MEMORY = 0x14,
            LCD_INDEX = 0x15,
        }
        private const byte GET_CMD = 0x80;
        private const int IDX_CMD = 1;
        private const int IDX_PARAM = 6;
        private const byte DEFAULT_REPORT_ID = 0x09;
        /// <summary>
        /// Report size used when the scan leaves ReportSize at 0.
        /// </summary>
        public static readonly uint REPORT_SIZE = 64;
        private const int WAIT_MS = 500;
        private const int FRAME_SIZE = 17;

        private const int LED_EFFECT_ADDRESS = 0x2130;
        private const int LED_BLOCK_ADDRESS = 0x2160;
        private const int LED_COLOR_ADDRESS = 0x2164;
        private const int LED_BLOCK_SIZE = 32;
        private const int REPORT_RATE_ADDRESS = 0x24C0;
        private const int BUTTON_RECORD_ADDRESS = 0x60;
        /// <summary>
        /// Keyboard effect ids by device effect index (the table JmKeyboard.GetLedEffect reads back).
        /// </summary>
        private static readonly byte[] KEYBOARD_EFFECTS = new byte[] { 5, 26, 29, 3, 4, 2, 21, 25, 8, 9, 1, 151 };

        private LdHidUsb _hidUsbControl;
        private LdHidUsb _hidUsbControl17;
        private Action<byte[]> _notification;
        private bool _isDongle;
        private bool _isCopy;
        private byte _devType;

        /// <summary>
        /// The COL05/COL06 pair of a Jm device, null for the one collection of Qf: Handle42 is
        /// Handle, Handle17 takes the reports of the 17-byte frame.
        /// </summary>
        public JmDeviceInfo DeviceInfo;

        /// <summary>
        /// Screen attributes of an LCD keyboard.
        /// </summary>
        public struct LcdAttr
        {
            public ushort Width;
            public ushort Height;
            public byte ImageCount;
            public byte ImageIndex;
        }
        #endregion

        #region 构造
        public JmUsbHidDevice()
        {
        }
        /// <summary>
        /// A wireless device gets a copy of its dongle's object: same handle and controller, its
        /// own Pid.
        /// </summary>
        public JmUsbHidDevice(JmUsbHidDevice hidDevice)
        {
            Handle = hidDevice.Handle;
            Vid = hidDevice.Vid;
            Pid = hidDevice.Pid;
            Ver = hidDevice.Ver;
            Manufacturer = hidDevice.Manufacturer;
            ProductName = hidDevice.ProductName;
            Usage = hidDevice.Usage;
            UsagePage = hidDevice.UsagePage;
            ReportSize = hidDevice.ReportSize;
            InputReportLength = hidDevice.InputReportLength;
            ReportId = hidDevice.ReportId;
            Paths = new List<string>(hidDevice.Paths);
            phNames = new List<string>(hidDevice.phNames);
            ParentPath = hidDevice.ParentPath;
            FilePath = hidDevice.FilePath;
            DeviceInfo = hidDevice.DeviceInfo;
            _hidUsbControl = hidDevice._hidUsbControl;
            _hidUsbControl17 = hidDevice._hidUsbControl17;
            _notification = hidDevice._notification;
            _isDongle = hidDevice._isDongle;
            _isCopy = true;
        }
        #endregion

        #region 通讯
        /// <summary>
        /// Starts the report exchange on the open handle. Reports the device sends by itself go
        /// to action. isDongle: the commands reach the device through a receiver, so CheckActive
        /// asks the receiver whether the device is linked.
        /// </summary>
        public void InitHidUsbController(Action<byte[]> action, bool isDongle = false)
        {
            _notification = action;
            _isDongle = isDongle;
            _hidUsbControl = new LdHidUsb(Handle, ReportLength, action, WAIT_MS, IDX_CMD, InputReportLength);
            if (DeviceInfo != null && DeviceInfo.Handle17 > 0)
            {
                _hidUsbControl17 = new LdHidUsb(DeviceInfo.Handle17, FRAME_SIZE, action, WAIT_MS, IDX_CMD, (uint)DeviceInfo.InputReportLength_17);
            }
        }
        public void Free()
        {
            if (_hidUsbControl17 != null) _hidUsbControl17.Free();
            if (_hidUsbControl == null) return;
            _hidUsbControl.Free();
        }
        /// <summary>
        /// Stops the reader too: QfDeviceBase closes the handle without calling Free.
        /// </summary>
        public override void CloseDeviceHandle()
        {
            Free();
            if (DeviceInfo != null)
            {
                if (DeviceInfo.Handle17 > 0) Win32API.UsbHidCtrl.CloseHandle(DeviceInfo.Handle17);
                DeviceInfo.Handle17 = DeviceInfo.Handle42 = -1;
            }
            base.CloseDeviceHandle();
        }
        public bool IsHandleValid { get { return Handle > 0; } }
        /// <summary>
        /// Opens the path (and the pair's other collection) again and rebuilds the controllers on
        /// the new handles. A copy neither frees nor replaces the controller it shares: only the
        /// object it was copied from does.
        /// </summary>
        public bool ReOpen()
        {
            bool ret = false;
            if (Handle > 0 && !_isCopy)
            {
                bool isStarted = _hidUsbControl != null;
                CloseDeviceHandle();
                Handle = Win32API.UsbHidCtrl.CreateFile(FilePath, 0xC0000000, 0x03,
                        IntPtr.Zero, 0x03, 0x40000000, IntPtr.Zero);
                if (DeviceInfo != null)
                {
                    DeviceInfo.Handle42 = Handle;
                    DeviceInfo.Handle17 = Win32API.UsbHidCtrl.CreateFile(DeviceInfo.FilePath_17, 0xC0000000, 0x03,
                        IntPtr.Zero, 0x03, 0x40000000, IntPtr.Zero);
                }
                ret = Handle != -1;
                if (ret && isStarted)
                {
                    InitHidUsbController(_notification, _isDongle);
                }
            }
            return ret;
        }
        /// <summary>
        /// 0 for a mouse, 1 for a keyboard. Every type numbers its LED effects by the table of
        /// KEYBOARD_EFFECTS.
        /// </summary>
        public void SetDevType(byte devType)
        {
            _devType = devType;
        }
        private uint ReportLength
        {
            get { return ReportSize > 0 ? ReportSize : REPORT_SIZE; }
        }
        private byte[] NewReport(JmCommand cmd, bool isGet)
        {
            byte[] report = new byte[ReportLength];
            report[0] = (byte)(ReportId != 0 ? ReportId : DEFAULT_REPORT_ID);
            report[IDX_CMD] = (byte)((byte)cmd | (isGet ? GET_CMD : 0));
            return report;
        }
        /// <summary>
        /// Sends the report on the collection whose output length it has (a 17-byte frame on
        /// Handle17 when the device has one); the reply comes back in it from there.
        /// </summary>
        private bool SetCommand(ref byte[] report)
        {
            LdHidUsb control = (_hidUsbControl17 != null && report.Length == FRAME_SIZE) ? _hidUsbControl17 : _hidUsbControl;
            if (control == null) return false;
            return control.SetCommand(ref report);
        }
        private bool SetValue(JmCommand cmd, params byte[] values)
        {
            byte[] report = NewReport(cmd, false);
            Buffer.BlockCopy(values, 0, report, IDX_PARAM, values.Length);
            return SetCommand(ref report);
        }
        /// <summary>
        /// Reads a setting: request goes to byte 6 onward, and so do the reply's values.
        /// </summary>
        private bool GetValue(JmCommand cmd, out byte[] reply, params byte[] request)
        {
            reply = NewReport(cmd, true);
            Buffer.BlockCopy(request, 0, reply, IDX_PARAM, request.Length);
            return SetCommand(ref reply);
        }
        /// <summary>
        /// Room for data after the command and headerSize parameter bytes; a length byte limits it
        /// to 255.
        /// </summary>
        private int MaxPayload(int headerSize)
        {
            return Math.Min((int)ReportLength - IDX_PARAM - headerSize, 255);
        }
        /// <summary>
        /// The checksum of the device records: 0x55 minus the sum of every byte but the last.
        /// </summary>
        public static byte CheckSum(byte[] buffer)
        {
            return LdUsbHidDevice.CheckSum(buffer);
        }
        public static byte CheckSum(byte[] buffer, int offset, int len)
        {
            return LdUsbHidDevice.CheckSum(buffer, offset, len);
        }
        #endregion

        #region 设备
        /// <summary>
        /// The one Jm frame the first version of this code shows: report 0x08, 0x12 in byte 1 and
        /// the checksum in the last byte of a 17-byte report. The version comes in reply bytes 6
        /// and 7, high byte first.
        /// </summary>
        public bool GetFirmwareVer(ref byte[] ver)
        {
            byte[] report = new byte[(_hidUsbControl17 != null) ? FRAME_SIZE : ReportLength];
            report[0] = 0x08;
            report[IDX_CMD] = 0x12;
            report[FRAME_SIZE - 1] = CheckSum(report, 0, FRAME_SIZE);
            bool ret = SetCommand(ref report);
            if (ret)
            {
                ver[0] = report[IDX_PARAM];
                ver[1] = report[IDX_PARAM + 1];
            }
            return ret;
        }
        /// <summary>
        /// The receiver answers the same frame on its own collection.
        /// </summary>
        public bool GetDongleFirmwareVer(ref byte[] ver)
        {
            return GetFirmwareVer(ref ver);
        }
        public bool GetDeviceInfo(ref byte cid, ref byte mid, ref byte type)
        {
            bool ret = GetValue(JmCommand.DEVICE_INFO, out byte[] reply);
            if (ret)
            {
                cid = reply[IDX_PARAM];
                mid = reply[IDX_PARAM + 1];
                type = reply[IDX_PARAM + 2];
            }
            return ret;
        }
        /// <summary>
        /// A wired device is active while its handle is open. Through a receiver, the device list
        /// is asked; the reply's first value is the connection state (0: not linked).
        /// </summary>
        public bool CheckActive(byte type)
        {
            if (!_isDongle)
            {
                return IsHandleValid;
            }
            bool ret = GetValue(JmCommand.DEVICE_LIST, out byte[] reply, type);
            return ret && reply[IDX_PARAM] != 0;
        }
        /// <summary>
        /// CheckActive with one retry, for a receiver that answers late before a long transfer.
        /// </summary>
        public bool CheckActive2(byte type)
        {
            return CheckActive(type) || CheckActive(type);
        }
        public bool SetPcDriverState(bool isOn, bool check = true)
        {
            bool ret = SetValue(JmCommand.PC_DRIVER, (byte)(isOn ? 1 : 0));
            return check ? ret : true;
        }
        #endregion

        #region Profile
        public override bool GetProfileActive(ref byte profileId)
        {
            bool ret = GetValue(JmCommand.PROFILE, out byte[] reply);
            if (ret)
            {
                profileId = reply[IDX_PARAM];
            }
            return ret;
        }
        public override bool SetProfileActive(byte profileId)
        {
            return SetValue(JmCommand.PROFILE, profileId);
        }
        /// <summary>
        /// Waits waitMs after the switch, the time a receiver needs before the next command.
        /// </summary>
        public bool SetProfileActive(byte profileId, int waitMs)
        {
            bool ret = SetProfileActive(profileId);
            if (ret)
            {
                Thread.Sleep(waitMs);
            }
            return ret;
        }
        #endregion

        #region 内存
        /// <summary>
        /// Reads the memory from startAddress to endAddress, both included.
        /// </summary>
        public bool GetBuffer(int startAddress, int endAddress, out byte[] data)
        {
            int length = endAddress - startAddress + 1;
            data = new byte[Math.Max(length, 0)];
            if (length <= 0)
            {
                return false;
            }
            int chunk = MaxPayload(3);
            for (int offset = 0; offset < length; offset += chunk)
            {
                int count = Math.Min(chunk, length - offset);
                int address = startAddress + offset;
                byte[] report = NewReport(JmCommand.MEMORY, true);
                report[IDX_PARAM] = (byte)(address & 0xFF);
                report[IDX_PARAM + 1] = (byte)((address >> 8) & 0xFF);
                report[IDX_PARAM + 2] = (byte)count;
                if (!SetCommand(ref report))
                {
                    return false;
                }
                Buffer.BlockCopy(report, IDX_PARAM + 3, data, offset, count);
            }
            return true;
        }
        public bool SetBuffer(int address, byte[] data)
        {
            return SetBuffer(address, data, 0, data.Length);
        }
        /// <summary>
        /// Writes count bytes of data, from offset, to the memory at address.
        /// </summary>
        public bool SetBuffer(int address, byte[] data, int offset, int count)
        {
            int chunk = MaxPayload(3);
            for (int done = 0; done < count; done += chunk)
            {
                int size = Math.Min(chunk, count - done);
                int addr = address + done;
                byte[] report = NewReport(JmCommand.MEMORY, false);
                report[IDX_PARAM] = (byte)(addr & 0xFF);
                report[IDX_PARAM + 1] = (byte)((addr >> 8) & 0xFF);
                report[IDX_PARAM + 2] = (byte)size;
                Buffer.BlockCopy(data, offset + done, report, IDX_PARAM + 3, size);
                if (!SetCommand(ref report))
                {
                    return false;
                }
            }
            return true;
        }
        #endregion

        #region 按键与宏
        /// <summary>
        /// Writes the 4-byte button record of a mouse key (0x60 + 4 * (key - 1)).
        /// </summary>
        public bool SetButtonAssign(byte profileId, int keyId, byte[] data)
        {
            if (keyId < 1)
            {
                return false;
            }
            return SetBuffer(BUTTON_RECORD_ADDRESS + (keyId - 1) * 4, data, 0, 4);
        }
        /// <summary>
        /// Writes the key combination data of a key (its 32-byte block).
        /// </summary>
        public bool SetKeyButtonData(byte profileId, int keyId, byte[] keyData)
        {
            if (keyData.Length > MaxPayload(2))
            {
                return false;
            }
            byte[] report = NewReport(JmCommand.KEY_DATA, false);
            report[IDX_PARAM] = (byte)keyId;
            report[IDX_PARAM + 1] = (byte)keyData.Length;
            Buffer.BlockCopy(keyData, 0, report, IDX_PARAM + 2, keyData.Length);
            return SetCommand(ref report);
        }
        /// <summary>
        /// Writes a macro (31-byte name header, then the events) to its zero-based slot, in pieces
        /// that carry their offset.
        /// </summary>
        public bool WriteMacroData(byte slot, byte[] data)
        {
            int chunk = MaxPayload(4);
            for (int offset = 0; offset < data.Length; offset += chunk)
            {
                int count = Math.Min(chunk, data.Length - offset);
                byte[] report = NewReport(JmCommand.MACRO, false);
                report[IDX_PARAM] = slot;
                report[IDX_PARAM + 1] = (byte)(offset & 0xFF);
                report[IDX_PARAM + 2] = (byte)((offset >> 8) & 0xFF);
                report[IDX_PARAM + 3] = (byte)count;
                Buffer.BlockCopy(data, offset, report, IDX_PARAM + 4, count);
                if (!SetCommand(ref report))
                {
                    return false;
                }
            }
            return true;
        }
        #endregion

        #region 灯光
        /// <summary>
        /// Writes the effect block (flag, speed, brightness, checksum), the colours after it and
        /// then the effect index, so the device switches to a complete effect. The effect id of
        /// any device type is turned into its device index; an id without one is refused.
        /// </summary>
        public bool SetLedEffect(byte profileId, byte regionId, byte effectId, byte brightness, byte flag, byte speed, List<byte> colorList)
        {
            int index = Array.IndexOf(KEYBOARD_EFFECTS, effectId);
            if (index < 0)
            {
                return false;
            }
            byte[] block = new byte[] { flag, speed, brightness, 0 };
            block[3] = CheckSum(block);
            bool ret = SetBuffer(LED_BLOCK_ADDRESS + index * LED_BLOCK_SIZE, block);
            if (ret && colorList != null && colorList.Count > 0)
            {
                int count = Math.Min(colorList.Count, LED_BLOCK_SIZE - 4);
                ret = SetBuffer(LED_COLOR_ADDRESS + index * LED_BLOCK_SIZE, colorList.ToArray(), 0, count);
            }
            if (ret)
            {
                ret = SetLedEffectKeyboard((byte)index);
            }
            return ret;
        }
        /// <summary>
        /// Selects a device effect index directly.
        /// </summary>
        public bool SetLedEffectKeyboard(byte effectIndex)
        {
            return SetBuffer(LED_EFFECT_ADDRESS, new byte[] { effectIndex });
        }
        public bool GetLedTimeToSleep(byte profileId, ref byte sleepTime)
        {
            bool ret = GetValue(JmCommand.LED_SLEEP, out byte[] reply, profileId);
            if (ret)
            {
                sleepTime = reply[IDX_PARAM + 1];
            }
            return ret;
        }
        public bool SetLedTimeToSleep(byte profileId, byte sleepTime)
        {
            return SetValue(JmCommand.LED_SLEEP, profileId, sleepTime);
        }
        public bool SetMovingMouseLightClose(bool lightingState)
        {
            return SetValue(JmCommand.MOVING_LIGHT, (byte)(lightingState ? 1 : 0));
        }
        public bool GetMovingMouseLightClose()
        {
            return GetValue(JmCommand.MOVING_LIGHT, out byte[] reply) && reply[IDX_PARAM] != 0;
        }
        #endregion

        #region DPI与回报率
        public bool SetDPIStageColor(Color color, int stageId)
        {
            return SetValue(JmCommand.DPI_COLOR, (byte)stageId, color.R, color.G, color.B);
        }
        public bool GetDPIStageColors(ref List<byte> colors)
        {
            return GetDPIStageColors(ref colors, 0);
        }
        /// <summary>
        /// Reads R, G, B of stageNum stages (0: every stage the device has). The reply's first
        /// value is the stage count; the colours follow.
        /// </summary>
        public bool GetDPIStageColors(ref List<byte> colors, int stageNum)
        {
            bool ret = GetValue(JmCommand.DPI_COLOR, out byte[] reply, (byte)stageNum);
            if (ret)
            {
                int count = Math.Min(reply[IDX_PARAM] * 3, reply.Length - IDX_PARAM - 1);
                colors.Clear();
                for (int i = 0; i < count; i++)
                {
                    colors.Add(reply[IDX_PARAM + 1 + i]);
                }
            }
            return ret;
        }
        public bool SetReportRate_KB(byte rate)
        {
            return SetBuffer(REPORT_RATE_ADDRESS, new byte[] { rate });
        }
        #endregion

        #region 电源
        public bool SetBatteryTimeToSleep(byte profileId, int time2sleep)
        {
            return SetValue(JmCommand.BATTERY_SLEEP, profileId, (byte)(time2sleep & 0xFF), (byte)((time2sleep >> 8) & 0xFF),
                (byte)((time2sleep >> 16) & 0xFF), (byte)((time2sleep >> 24) & 0xFF));
        }
        public bool SetLongDistanceMode(byte profileId, bool isOn)
        {
            return SetValue(JmCommand.LONG_DISTANCE, profileId, (byte)(isOn ? 1 : 0));
        }
        public bool GetLongDistanceMode(byte profileId, ref bool isOn)
        {
            bool ret = GetValue(JmCommand.LONG_DISTANCE, out byte[] reply, profileId);
            if (ret)
            {
                isOn = reply[IDX_PARAM + 1] != 0;
            }
            return ret;
        }
        #endregion

        #region 传感器
        public bool SetRecordMouseLifted(bool open)
        {
            return SetValue(JmCommand.LIFT_RECORD, (byte)(open ? 1 : 0));
        }
        /// <summary>
        /// The lift count comes as 32 bits, low byte first.
        /// </summary>
        public bool GetRecordMouseCount(ref int count)
        {
            bool ret = GetValue(JmCommand.LIFT_RECORD, out byte[] reply);
            if (ret)
            {
                count = BitConverter.ToInt32(reply, IDX_PARAM);
            }
            return ret;
        }
        /// <summary>
        /// type selects the axis (0 X, 1 Y); the value goes as a 4-byte float.
        /// </summary>
        public bool SetXYSensitivity(int type, float value)
        {
            byte[] report = NewReport(JmCommand.XY_SENSITIVITY, false);
            report[IDX_PARAM] = (byte)type;
            Buffer.BlockCopy(BitConverter.GetBytes(value), 0, report, IDX_PARAM + 1, 4);
            return SetCommand(ref report);
        }
        public bool GetXYSensitivity(out float[] value)
        {
            value = null;
            bool ret = GetValue(JmCommand.XY_SENSITIVITY, out byte[] reply);
            if (ret)
            {
                value = new float[] { BitConverter.ToSingle(reply, IDX_PARAM), BitConverter.ToSingle(reply, IDX_PARAM + 4) };
            }
            return ret;
        }
        public bool SetAngleAdjustment(bool open)
        {
            return SetValue(JmCommand.ANGLE_ADJUST, (byte)(open ? 1 : 0));
        }
        public bool GetAngleAdjustment(out bool open)
        {
            bool ret = GetValue(JmCommand.ANGLE_ADJUST, out byte[] reply);
            open = ret && reply[IDX_PARAM] != 0;
            return ret;
        }
        public bool GetAngle(out byte index)
        {
            bool ret = GetValue(JmCommand.ANGLE, out byte[] reply);
            index = ret ? reply[IDX_PARAM] : (byte)0;
            return ret;
        }
        public bool SetAngle(byte index)
        {
            return SetValue(JmCommand.ANGLE, index);
        }
        #endregion

        #region LCD
        /// <summary>
        /// Reply: width and height (16 bits, low byte first), image count, shown image.
        /// </summary>
        public bool ReadLcdInformation(ref LcdAttr lcdAttr)
        {
            bool ret = GetValue(JmCommand.LCD_INFO, out byte[] reply);
            if (ret)
            {
                lcdAttr.Width = (ushort)(reply[IDX_PARAM] | reply[IDX_PARAM + 1] << 8);
                lcdAttr.Height = (ushort)(reply[IDX_PARAM + 2] | reply[IDX_PARAM + 3] << 8);
                lcdAttr.ImageCount = reply[IDX_PARAM + 4];
                lcdAttr.ImageIndex = reply[IDX_PARAM + 5];
            }
            return ret;
        }
        /// <summary>
        /// Announces an image before its frames are written with WriteLCDMemory.
        /// </summary>
        public bool WriteLCDPrepare(byte lcdType, byte groudId, UInt16 width, UInt16 height, int gifStartAddress, UInt16 delay, byte frameCnt)
        {
            return SetValue(JmCommand.LCD_PREPARE, lcdType, groudId,
                (byte)(width & 0xFF), (byte)(width >> 8),
                (byte)(height & 0xFF), (byte)(height >> 8),
                (byte)(gifStartAddress & 0xFF), (byte)((gifStartAddress >> 8) & 0xFF),
                (byte)((gifStartAddress >> 16) & 0xFF), (byte)((gifStartAddress >> 24) & 0xFF),
                (byte)(delay & 0xFF), (byte)(delay >> 8),
                frameCnt);
        }
        /// <summary>
        /// One block of image data: address, the block length as the caller declares it, the
        /// progress, then the data.
        /// </summary>
        public bool WriteLCDMemory(int addr, byte len, byte percent, byte[] data)
        {
            if (data.Length > MaxPayload(6))
            {
                return false;
            }
            byte[] report = NewReport(JmCommand.LCD_MEMORY, false);
            report[IDX_PARAM] = (byte)(addr & 0xFF);
            report[IDX_PARAM + 1] = (byte)((addr >> 8) & 0xFF);
            report[IDX_PARAM + 2] = (byte)((addr >> 16) & 0xFF);
            report[IDX_PARAM + 3] = (byte)((addr >> 24) & 0xFF);
            report[IDX_PARAM + 4] = len;
            report[IDX_PARAM + 5] = percent;
            Buffer.BlockCopy(data, 0, report, IDX_PARAM + 6, data.Length);
            return SetCommand(ref report);
        }
        public bool SetLcdIndex(int index)
        {
            return SetValue(JmCommand.LCD_INDEX, (byte)index);
        }
        #endregion
    }
}
