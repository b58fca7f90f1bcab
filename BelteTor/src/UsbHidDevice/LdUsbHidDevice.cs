/*
 * Drives a HID mouse or dongle interface by building fixed-size command reports, sending them
 * through an LdHidUsb controller and reading the reply from the same buffer. Each command uses a
 * Package: the method sets funcId, data_len and classId, GetData or GetDongleData writes the
 * header, and arguments follow from byte 9. SetCommand takes the buffer by ref, so reply bytes are
 * read from it afterwards. InitHidUsbController must run before any command, since most methods
 * call the controller without a null check. ModeId should be set first because it fills the
 * classId byte. Copies share the controller, and only the object copied frees it.
 */
using HidControl;
using LangLibrary;
using System;
using System.Collections.Generic;
using UiLibrary;
using ToolLibrary;
using System.Windows;
using System.Windows.Controls;

namespace UsbHidDevice {
    public class LdUsbHidDevice : UsbHidDeviceBase {
        /// <summary>
        /// Created by InitHidUsbController or shared from the object copied. Only
        /// SetNotificationAction, Pause and Free check it for null.
        /// </summary>
        private LdHidUsb _hidUsbControl;
        /// <summary>
        /// True only for objects built by the copy constructor, so that Free leaves the shared
        /// controller to the original.
        /// </summary>
        private bool _isCopy;
        /// <summary>
        /// Written into the classId byte of each request. SetDevicePollingRate sends 0 instead when
        /// it is Wireless.
        /// </summary>
        public DeviceReportModeID ModeId;

        /// <summary>
        /// Length of every Package buffer, also handed to the controller as its report size.
        /// </summary>
        public static readonly uint REPORT_SIZE = 62;
        public static int USAGE { get { return 0x01; } }
        public static int USAGE_PAGE { get { return 0xFF13; } }
        public LdUsbHidDevice() {
            // -1 means no open handle. CloseDeviceHandle tests for it, and IsHandleValid needs a
            // positive value.
            Handle = -1;
            Manufacturer = "";
            ProductName = "";
            FilePath = "";
        }
        /// <summary>
        /// Copies the identity fields and path lists, but shares the same controller instance, so
        /// Pause on either copy affects both. A copy does not free it: the object copied does.
        /// </summary>
        public LdUsbHidDevice(LdUsbHidDevice hidDevice) {
            Handle = hidDevice.Handle;
            Vid = hidDevice.Vid;
            Pid = hidDevice.Pid;
            Ver = hidDevice.Ver;
            Manufacturer = hidDevice.Manufacturer;
            ProductName = hidDevice.ProductName;
            // New lists, so adding or removing paths on the copy leaves the original's lists
            // unchanged.
            Paths = new List<string>(hidDevice.Paths);
            phNames = new List<string>(hidDevice.phNames);
            ParentPath = hidDevice.ParentPath;
            FilePath = hidDevice.FilePath;
            _hidUsbControl = hidDevice._hidUsbControl;
            _isCopy = true;
        }
        public void InitHidUsbController(Action<Byte[]>action) {
            // Handle and InputReportLength are passed in, so both must be set before this call.
            // The other numeric arguments go to LdHidUsb unchanged.
            _hidUsbControl = new LdHidUsb(Handle,REPORT_SIZE,action,500,7,InputReportLength);
        }
        public void SetNotificationAction(Action<Byte[]> action) {
            // Returns quietly when no controller exists yet, as Pause does.
            if (_hidUsbControl == null) return;
            _hidUsbControl.SetNotificationAction(action);
        }
        public void Free() {
            // A copy shares the controller, so only the original frees it. This keeps a copy from
            // releasing it while the original still uses it.
            if (_hidUsbControl == null || _isCopy) return;
            _hidUsbControl.Free();
        }
        public void Pause(bool isPause) {
            if (_hidUsbControl == null) return;
            _hidUsbControl.Pause(isPause);
        }
        public override void CloseDeviceHandle() {
            // Resetting to -1 turns a second call into a no-op.
            if (Handle != -1) {
                Win32API.UsbHidCtrl.CloseHandle(Handle);
                Handle = -1;
            }
        }
        /// <summary>
        /// Both 0 and -1 count as invalid here.
        /// </summary>
        public bool IsHandleValid { get { return Handle > 0; } }
        /// <summary>
        /// One request buffer. Callers set funcId, data_len and classId, call GetData or
        /// GetDongleData, and then write arguments from index 9. The returned array is ReportData
        /// itself, so assigning it back changes nothing.
        /// </summary>
        public class Package {
            public Package() {
                ReportData = new byte[LdUsbHidDevice.REPORT_SIZE];
            }
            public byte id_0;
            public byte report_len;
            public byte classId;
            public byte funcId;
            public byte data_len;
            public byte[] ReportData;
            public int set_report_id = 0x5a;
            /// <summary>
            /// Clears the buffer so that no bytes from an earlier use remain, then writes a 9-byte
            /// header. Byte 1 is 4 + data_len, byte 2 is classId, byte 5 is data_len and byte 7 is
            /// funcId. For example, data_len 3 with GET_KEY_FUNC gives byte 1 = 7 and byte 7 =
            /// 0xC3.
            /// </summary>
            public byte[] GetData() {
                Array.Clear(ReportData, 0, ReportData.Length);
                ReportData[0] = 0x06;
                ReportData[1] = (byte)(4 + data_len);
                ReportData[2] = classId;
                ReportData[3] = 0x5;
                ReportData[4] = (byte)set_report_id;
                ReportData[5] = data_len;
                ReportData[6] = 0;
                ReportData[7] = funcId;
                ReportData[8] = 0x30;
                return ReportData;
            }
            /// <summary>
            /// Same layout as GetData, except that byte 2 is always 0 rather than classId and byte
            /// 8 holds a different constant.
            /// </summary>
            public byte[] GetDongleData() {
                Array.Clear(ReportData, 0, ReportData.Length);
                ReportData[0] = 0x06;
                ReportData[1] = (byte)(4 + data_len);
                ReportData[2] = 0;
                ReportData[3] = 0x5;
                ReportData[4] = (byte)set_report_id;
                ReportData[5] = data_len;
                ReportData[6] = 0;
                ReportData[7] = funcId;
                ReportData[8] = 0x2C;
                return ReportData;
            }
        }
        public enum DeviceReportModeID { //使用classId组成
            Wired = 0x90,
            Wireless = 0x80,
        }
        /// <summary>
        /// Adds every byte but the last, wrapping at 256, then maps the sum. Below 0x37 the result
        /// is 85 minus the sum, otherwise 341 minus the sum truncated to a byte. For example, sum
        /// 16 gives 69 and sum 64 gives 277, which is stored as 21.
        /// </summary>
        public static byte CheckSum(byte[] buffer) {
            byte _chechSum = 0;
            for (int i = 0; i < buffer.Length-1; i++) {
                _chechSum += buffer[i];
            }
            if (_chechSum < 0x37) {
                _chechSum = (byte)(55 - _chechSum + 30);
            } else {
                _chechSum = (byte)(341 - _chechSum);
            }
            return _chechSum;
        }
        /// <summary>
        /// Sums len-1 bytes from offset, leaving out the last byte of the range, and returns 0x55
        /// minus that sum modulo 256. For example, with len 3 over bytes 0x10 and 0x20, the sum is
        /// 0x30 and the result is 0x25.
        /// </summary>
        public static byte CheckSum(byte[]buffer,int offset,int len) {
            byte _chechSum = 0;
            for (int i = 0; i < len-1; i++) {
                _chechSum += buffer[offset+i];
            }
            _chechSum = (byte)(0x55 - (_chechSum & 0xFF));
            return _chechSum;
        }
        /// <summary>
        /// Sends two dongle requests in order: GET_DEVICE_STATE with argument 6, then DONGLE_CHECK
        /// only if the first succeeded. The device counts as active when byte 17 of the second
        /// reply is not 0xFF.
        /// </summary>
        public bool CheckDeviceActive() {
            Package package = new Package();
            package.funcId = (byte)MS_FUNC.GET_DEVICE_STATE;
            package.data_len = 3;
            package.ReportData = package.GetDongleData();
            package.ReportData[9] = 0x6;

            bool ret = _hidUsbControl.SetCommand(ref package.ReportData);
            if (ret) {
                package.funcId = (byte)MS_FUNC.DONGLE_CHECK;
                package.ReportData = package.GetDongleData();
                package.ReportData[9] = 0;
                ret = _hidUsbControl.SetCommand(ref package.ReportData);
                if (ret) {
                    ret = package.ReportData[17] != 0xff;
                }
            }
            return ret;
        }
        private enum CommandAddress : byte {
            ReportRate= 0x00,
            SetLed = 0xA0,
            SetLedColor=0xA7,
            MoveLedOff=0xB3,
            StopLedOff=0xAD,
        }
        public bool GetDeviceInfo(ref byte cid, ref byte mid, ref byte type) {
            return false;
        }

        public bool GetFirmwareVer(ref byte[] ver) {
            return GetDongleFirmwareVer(ref ver);
        }

        public bool GetDongleFirmwareVer(ref byte[] ver) {
            // Sends nothing and splits the cached Ver into high byte then low byte. For example,
            // 0x0102 gives ver[0] = 1 and ver[1] = 2. The caller must pass an array of at least
            // two bytes.
            ver[0] = (byte)((Ver>>8)&0xff);
            ver[1] = (byte)(Ver & 0xff);
            return true;
        }

        public bool SetDeviceReset() {
            return true;
        }

        /// <summary>
        /// profileId and usb_speed are not sent. The reply's byte 7 must echo 0x11. The rate is
        /// read little-endian from bytes 10 and 11, so 0xE8, 0x03 gives 1000.
        /// </summary>
        public bool GetDevicePollingRate(byte profileId, byte usb_speed, ref int rate) {
            Package package = new Package();
            package.funcId = (byte)MS_FUNC.GET_REPORT_RATE;
            package.data_len = 2;
            package.classId = (byte)ModeId;
            package.ReportData = package.GetData();

            bool ret = _hidUsbControl.SetCommand(ref package.ReportData);
            if (ret) {
                if(package.ReportData[7]==0x11) {
                    rate = package.ReportData[10] | package.ReportData[11] << 8;
                } else {
                    ret = false;
                }
            }
            return ret;
        }

        /// <summary>
        /// The rate goes little-endian into bytes 9 and 10, so 500 is sent as 0xF4, 0x01. classId
        /// is 0 in wireless mode and the mode value otherwise. profileId and usb_speed are not
        /// sent.
        /// </summary>
        public bool SetDevicePollingRate(byte profileId, byte usb_speed, int rate) {
            Package package = new Package();
            package.funcId = (byte)MS_FUNC.SET_REPORT_RATE;
            package.data_len = 4;
            package.classId = (byte)(ModeId==DeviceReportModeID.Wireless ? 0 : (int)ModeId);
            package.ReportData = package.GetData();
            package.ReportData[9] = (byte)(rate & 0xff);
            package.ReportData[10] = (byte)((rate >> 8) & 0xff);
            return _hidUsbControl.SetCommand(ref package.ReportData);
        }
        
        /// <summary>
        /// Button ids 4 and 5 are swapped before sending, and the function code in data[0] is
        /// swapped back, so callers use the opposite numbering from the device. The 19 bytes come
        /// from reply byte 11 onward. If the command fails, data stays all zero.
        /// </summary>
        public bool GetButtonAssign(byte profileId, int buttonId, out byte[] data) {
            data = new byte[19];
            if (buttonId == 4) {
                buttonId = 5;
            } else if (buttonId == 5) {
                buttonId = 4;
            }
            Package package = new Package();
            package.funcId = (byte)MS_FUNC.GET_KEY_FUNC;
            package.data_len = 3;
            package.classId = (byte)ModeId;
            package.ReportData = package.GetData();
            package.ReportData[9] = (byte)buttonId;

            if (_hidUsbControl.SetCommand(ref package.ReportData)) {
                Buffer.BlockCopy(package.ReportData, 11, data, 0, 19);
                if (data[0] == 4) {
                    data[0] = 5;
                } else if (data[0] == 5) {
                    data[0] = 4;
                }
            }
            return true;
        }

        /// <summary>
        /// Swaps ids 4 and 5 as GetButtonAssign does. It also swaps data[0] inside the caller's own
        /// array, so the caller sees that change after the call returns.
        /// </summary>
        public bool SetButtonAssign(byte profileId, int buttonId, byte[] data) {
            Package package = new Package();
            if (buttonId == 4) {
                buttonId = 5;
            } else if (buttonId == 5) {
                buttonId = 4;
            }

            if (data[0] == 4) {
                data[0] = 5;
            } else if (data[0] == 5) {
                data[0] = 4;
            }
            package.funcId = (byte)MS_FUNC.SET_KEY_FUNC;
            // data_len is 4 plus the extra argument bytes: 4 for a keyboard combo, 3 for DPI
            // switching, 2 for the fire key and none for any other function.
            if (data[0] == (byte)KEY_FUNC.KEYBOARD_COMBO) {
                package.data_len = 4 + 4;
            } else if (data[0] == (byte)KEY_FUNC.SWITCH_DPI) {
                package.data_len = 3 + 4;
            } else if (data[0] == (byte)KEY_FUNC.FIRE_KEY) {
                package.data_len = 2 + 4;
            } else {
                package.data_len = 4;
            }
            package.classId = (byte)ModeId;
            package.ReportData = package.GetData();
            package.ReportData[9] = (byte)buttonId;
            // Always copies five bytes into request bytes 10 to 14, whatever data_len says, so
            // data needs at least five bytes.
            Buffer.BlockCopy(data, 0, package.ReportData, 10, 5);

            return _hidUsbControl.SetCommand(ref package.ReportData);
        }
        /// <summary>
        /// The first three bytes of data are skipped. Data shorter than 55 bytes goes in one
        /// request from byte 10. Longer data is split: a first request carries data bytes 3 to 54
        /// and waits for a reply, then raw follow-up reports carry up to 59 bytes each.
        /// </summary>
        public bool SetButtonAssignMacro(byte profileId, int buttonId, byte[] data) {
            bool ret = false;
            Package package = new Package();
            if (buttonId == 4) {
                buttonId = 5;
            } else if (buttonId == 5) {
                buttonId = 4;
            }
            package.funcId = (byte)MS_FUNC.SET_KEY_FUNC;
            int length = data.Length;
            if (length < 55) {
                package.data_len = (byte)length;
                package.classId = (byte)ModeId;
                package.ReportData = package.GetData();
                package.ReportData[9] = (byte)buttonId;
                Buffer.BlockCopy(data, 3, package.ReportData, 10, length - 3);
                ret = _hidUsbControl.SetCommand(ref package.ReportData);
            } else {
                int state = 0;
                for (int i = 3; i < length;) {
                    // In the first chunk, byte 1 is overwritten with 59, and byte 5 holds the
                    // whole length cast to a byte.
                    if (state == 0) {
                        package.data_len = (byte)length;
                        package.classId = (byte)ModeId;
                        package.ReportData = package.GetData();
                        package.ReportData[1] = 3 + 56;
                        package.ReportData[9] = (byte)buttonId;
                        Buffer.BlockCopy(data, i, package.ReportData, 10, 52);
                        _hidUsbControl.SetCommand(ref package.ReportData);
                        // The next chunk starts at index 55, just after the 52 bytes sent from
                        // index 3.
                        i = 55;
                    } else {
                        package.ReportData = new Byte[REPORT_SIZE];
                        package.ReportData[0] = 0x06;
                        // For example, 130 bytes of data send 52 bytes first, then chunks of 59
                        // bytes (indexes 55 to 113) and 16 bytes (114 to 129).
                        int left = ((length - i) > 59) ? 59 : (length - i);
                        package.ReportData[1] = (byte)left;
                        package.ReportData[2] = (byte)ModeId;
                        Buffer.BlockCopy(data, i, package.ReportData, 3, left);
                        // Its byte 7 is payload, which no reply echoes: it waits for none.
                        _hidUsbControl.SetCommandOnly(package.ReportData);
                        i += left;
                    }
                    state++;
                }
                ret = true;
            }
            return ret;
        }


        /// <summary>
        /// The reply must echo ALL_DPI_STAGE in byte 7. Byte 10 is the stage count and byte 11 is
        /// the zero-based active stage, returned plus one. Each value is added twice, so stageList
        /// holds one pair per stage; SetSensorDpiConfig reads it in that paired layout.
        /// </summary>
        public bool GetSensorDpiConfig(byte profileId, byte sensorId, ref byte activeStage, ref List<int> stageList) {
            Package package = new Package();
            package.funcId = (byte)MS_FUNC.ALL_DPI_STAGE;
            package.data_len = 2;
            package.classId = (byte)ModeId;
            package.ReportData = package.GetData();

            bool ret = _hidUsbControl.SetCommand(ref package.ReportData);
            if (ret) {
                if(package.ReportData[7] == (byte)MS_FUNC.ALL_DPI_STAGE) {
                    activeStage = (byte)(package.ReportData[11] + 1);
                    stageList = new List<int>();
                    int stage_num = package.ReportData[10];
                    for (int i=0;i< stage_num; i++) {
                        // Each stage has two little-endian bytes from byte 12. Stage 1 uses bytes
                        // 14 and 15, so 0x20, 0x03 gives 800.
                        int stageValue = package.ReportData[12 + 2 * i] | package.ReportData[12 + 2 * i + 1]<<8;
                        stageList.Add(stageValue);
                        stageList.Add(stageValue);
                    }
                } else {
                    ret = false;
                }
            }
            return ret;
        }
        /// <summary>
        /// stageIndex is one-based and is sent zero-based. The value goes little-endian into bytes
        /// 10 and 11.
        /// </summary>
        public bool SetDpiStageValue(int stageIndex,int stageValue) {
            Package package = new Package();
            package.funcId = (byte)MS_FUNC.SET_SINGLE_STAGE_DPI;
            package.data_len = 5;
            package.classId = (byte)ModeId;
            package.ReportData = package.GetData();
            package.ReportData[9] = (byte)(stageIndex-1);
            package.ReportData[10] = (byte)(stageValue & 0xFF);
            package.ReportData[11] = (byte)((stageValue >> 8) & 0xFF);
            return _hidUsbControl.SetCommand(ref package.ReportData);
        }
        /// <summary>
        /// activeDpiId is one-based, so 1 is sent as 0 in byte 9.
        /// </summary>
        public bool SetDpiActive(int activeDpiId) {
            Package package = new Package();
            package.funcId = (byte)MS_FUNC.SET_ACTIVE_DPI_ID;
            package.data_len = 3;
            package.classId = (byte)ModeId;
            package.ReportData = package.GetData();
            package.ReportData[9] = (byte)(activeDpiId-1);
            return _hidUsbControl.SetCommand(ref package.ReportData);

        }
        /// <summary>
        /// Sends the count unchanged, unlike the index setters, which subtract one.
        /// </summary>
        public bool SetDpiStageNum(int stageNum) {
            Package package = new Package();
            package.funcId = (byte)MS_FUNC.SET_STAGE_NUM;
            package.data_len = 3;
            package.classId = (byte)ModeId;
            package.ReportData = package.GetData();
            package.ReportData[9] = (byte)stageNum;
            return _hidUsbControl.SetCommand(ref package.ReportData);
        }
        /// <summary>
        /// Writes only the active stage's value, read at index (activeStage-1)*2 because of the
        /// paired layout, then the stage count as half the list length, then the active stage. Each
        /// step runs only if the one before succeeded. For example, activeStage 2 with 8 entries
        /// sends the value at index 2 and a count of 4.
        /// </summary>
        public bool SetSensorDpiConfig(byte profileId, byte sensorId, byte activeStage, List<int> stageList) {
            int value = stageList[(activeStage - 1) * 2];
            bool ret = SetDpiStageValue(activeStage, value);
            if (ret) {
                ret = SetDpiStageNum(stageList.Count / 2);
            }
            if (ret) {
                ret = SetDpiActive(activeStage);
            }
            return ret;
        }

        /// <summary>
        /// Uses the same request as GetSensorDpiConfig but keeps only the active stage, made
        /// one-based.
        /// </summary>
        public bool GetSensorDpiActive(byte profileId, byte sensorId, ref byte active) {
            Package package = new Package();
            package.funcId = (byte)MS_FUNC.ALL_DPI_STAGE;
            package.data_len = 2;
            package.classId = (byte)ModeId;
            package.ReportData = package.GetData();

            bool ret = _hidUsbControl.SetCommand(ref package.ReportData);
            if (ret) {
                if (package.ReportData[7] == (byte)MS_FUNC.ALL_DPI_STAGE) {
                   active = (byte)(package.ReportData[11] + 1);
                } else {
                    ret = false;
                }
            }
            return ret;
        }

        /// <summary>
        /// Takes the value from reply byte 10 without checking the echoed function byte.
        /// </summary>
        public bool GetSensorLiftedSetting(byte profileId, byte sensorId, ref byte distance) {
            Package package = new Package();
            package.funcId = (byte)MS_FUNC.GET_LOD_HIGHT;
            package.data_len = 2;
            package.classId = (byte)ModeId;
            package.ReportData = package.GetData();

            bool ret = _hidUsbControl.SetCommand(ref package.ReportData);
            if (ret) {
                distance = package.ReportData[10];
            }
            return ret;
        }

        public bool SetSensorLiftedSetting(byte profileId, byte sensorId, byte distance) {
            Package package = new Package();
            package.funcId = (byte)MS_FUNC.SET_LOD_HIGHT;
            package.data_len = 3;
            package.classId = (byte)ModeId;
            package.ReportData = package.GetData();
            package.ReportData[9] = distance;
            return _hidUsbControl.SetCommand(ref package.ReportData);

        }

        /// <summary>
        /// Boolean settings send 1 for on and 0 for off in byte 9, as SetSensorAngleSnapping and
        /// SetSensorMotionSync also do.
        /// </summary>
        public bool SetSensorRippleControl(byte profileId, byte sensorId, bool on) {
            Package package = new Package();
            package.funcId = (byte)MS_FUNC.SET_RIPPLE_CTRL;
            package.data_len = 3;
            package.classId = (byte)ModeId;
            package.ReportData = package.GetData();
            package.ReportData[9] = (byte)(on == true ? 0x01 : 0x00);
            return _hidUsbControl.SetCommand(ref package.ReportData);
        }

        public bool SetSensorAngleSnapping(byte profileId, byte sensorId, bool on) {
            Package package = new Package();
            package.funcId = (byte)MS_FUNC.SET_ANGLE_SNAPPING;
            package.data_len = 3;
            package.classId = (byte)ModeId;
            package.ReportData = package.GetData();
            package.ReportData[9] = (byte)(on == true ? 0x01 : 0x00);
            return _hidUsbControl.SetCommand(ref package.ReportData);
        }

        /// <summary>
        /// on becomes true only when reply byte 10 is exactly 1.
        /// </summary>
        public bool GetSensorMotionSync(byte profileId, byte sensorId, ref bool on) {
            Package package = new Package();
            package.funcId = (byte)MS_FUNC.GET_MOTION_SYNC;
            package.data_len = 2;
            package.classId = (byte)ModeId;
            package.ReportData = package.GetData();

            bool ret = _hidUsbControl.SetCommand(ref package.ReportData);
            if (ret) {
                on = package.ReportData[10] == 0x01;
            }
            return ret;
        }

        public bool SetSensorMotionSync(byte profileId, byte sensorId, bool on) {
            Package package = new Package();
            package.funcId = (byte)MS_FUNC.SET_MOTION_SYNC;
            package.data_len = 3;
            package.classId = (byte)ModeId;
            package.ReportData = package.GetData();
            package.ReportData[9] = (byte)(on == true ? 0x01 : 0x00);
            return _hidUsbControl.SetCommand(ref package.ReportData);
        }

        /// <summary>
        /// Returns reply byte 10 unscaled, and SetKeyResponseTime sends its byte the same way.
        /// </summary>
        public bool GetKeyResponseTime(byte profileId, ref byte time) {
            Package package = new Package();
            package.funcId = (byte)MS_FUNC.GET_DEBOUNCE;
            package.data_len = 2;
            package.classId = (byte)ModeId;
            package.ReportData = package.GetData();

            bool ret = _hidUsbControl.SetCommand(ref package.ReportData);
            if (ret) {
                time = package.ReportData[10];
            }
            return ret;
        }

        public bool SetKeyResponseTime(byte profileId, byte time) {
            Package package = new Package();
            package.funcId = (byte)MS_FUNC.SET_DEBOUNCE;
            package.data_len = 3;
            package.classId = (byte)ModeId;
            package.ReportData = package.GetData();
            package.ReportData[9] = time;
            return _hidUsbControl.SetCommand(ref package.ReportData);
        }
        /// <summary>
        /// Profile ids are one-based for callers and zero-based on the wire. After the echo check,
        /// reply byte 10 is returned plus one.
        /// </summary>
        public override bool GetProfileActive(ref byte profileId) {
            Package package = new Package();
            package.funcId = (byte)MS_FUNC.GET_ACTIVE_PROFILE;
            package.data_len = 3;
            package.classId = (byte)ModeId;
            package.ReportData = package.GetData();

            bool ret = _hidUsbControl.SetCommand(ref package.ReportData);
            if (ret) {
                if(package.ReportData[7] == (byte)MS_FUNC.GET_ACTIVE_PROFILE) {
                    profileId = (byte)(package.ReportData[10] + 1);
                } else {
                    ret = false;
                }
            }
            return ret;
        }

        /// <summary>
        /// profileId 1 is sent as 0, and a profileId of 0 wraps to 255.
        /// </summary>
        public override bool SetProfileActive(byte profileId) {
            Package package = new Package();
            package.funcId = (byte)MS_FUNC.SET_ACTIVE_PROFILE;
            package.data_len = 3;
            package.classId = (byte)ModeId;
            package.ReportData = package.GetData();
            package.ReportData[9] = (byte)(profileId-1);

            return _hidUsbControl.SetCommand(ref package.ReportData);

            
        }

        public bool SetProfileReset(byte profileId) {
            return true;
        }

        public uint GetMacroIdList(ref byte[] buf, int size) {
            return 0;
        }

        public override bool SetMacroName(byte keyId, byte[] buf, byte name_size) {
            return false;
        }

        public override bool SetMacroName(byte keyId, string name) {
            return false;
        }

        public override bool CreatMacro(byte macroId, ref byte[] name, byte nameLen, ref byte[] buf, uint size) {
            return true;
        }
        public bool WriteMacroData(byte keyId, byte[] buf) {
            return false;
        }

        public override bool DeleteMacro(byte macroId) {
            return true;
        }

        public override byte[] ReadMacroData(byte macroId, ref uint size) {
            return null;
        }

        /// <summary>
        /// Only status and currLevel are filled, from reply bytes 10 and 11. maxLevel and
        /// critialLevel keep the caller's values.
        /// </summary>
        public bool GetBatteryStatus(ref byte status, ref byte currLevel, ref byte maxLevel, ref byte critialLevel) {
            Package package = new Package();
            package.funcId = (byte)MS_FUNC.BATTERY;
            package.data_len = 2;
            package.classId = (byte)ModeId;
            package.ReportData = package.GetData();

            bool ret = _hidUsbControl.SetCommand(ref package.ReportData);
            if (ret) {
                status = package.ReportData[10];
                currLevel = package.ReportData[11];
            }
            return ret;
        }
        /// <summary>
        /// The device value is 24-bit little-endian in bytes 14 to 16 and is divided by 1000 with
        /// integer division. For example, 0x30, 0x75, 0x00 is 30000 and yields 30.
        /// </summary>
        public bool GetBatteryTimeToSleep(byte profileId, ref int time2sleep) {
            Package package = new Package();
            package.funcId = (byte)MS_FUNC.GET_SLEEP_TIME;
            package.data_len = 2;
            package.classId = (byte)ModeId;
            package.ReportData = package.GetData();

            bool ret = _hidUsbControl.SetCommand(ref package.ReportData);
            if (ret) {
                time2sleep = package.ReportData[14] | package.ReportData[15] << 8 | package.ReportData[16] << 16;
                time2sleep = time2sleep / 1000;
            }
            return ret;
        }

        /// <summary>
        /// Multiplies by 1000 and writes the low 24 bits little-endian into bytes 13 to 15, so 30
        /// is sent as 0x30, 0x75, 0x00.
        /// </summary>
        public bool SetBatteryTimeToSleep(byte profileId, int time2sleep) {
            Package package = new Package();
            package.funcId = (byte)MS_FUNC.SET_SLEEP_TIME;
            package.data_len = (4+10);
            package.classId = (byte)ModeId;
            package.ReportData = package.GetData();
            package.ReportData[13] = (byte)(time2sleep * 1000 & 0xFF);
            package.ReportData[14] = (byte)(time2sleep * 1000 >> 8 & 0xFF);
            package.ReportData[15] = (byte)(time2sleep * 1000 >> 16);
            return _hidUsbControl.SetCommand(ref package.ReportData);
        }


        /// <summary>
        /// Function codes go into request byte 7, and the getters that validate replies expect the
        /// same code back in that byte.
        /// </summary>
        public enum MS_FUNC : int {
            SET_REPORT_RATE=0x10,
            GET_REPORT_RATE = 0x11,
            SET_SLEEP_TIME=0x12,
            GET_SLEEP_TIME = 0x13,
            DONGLE_CHECK=0x96,
            GET_DEVICE_STATE=0xB2,
            SET_KEY_FUNC=0xC2,
            GET_KEY_FUNC = 0xC3,   
            SET_SINGLE_STAGE_DPI=0xC4,
            ALL_DPI_STAGE=0xC5,
            SET_STAGE_NUM=0xC6,
            SET_ACTIVE_DPI_ID=0xC7,
            SET_ACTIVE_PROFILE=0xC8,
            GET_ACTIVE_PROFILE=0xC9,
            SET_DEBOUNCE=0xCA,
            GET_DEBOUNCE=0xCB,
            SET_LOD_HIGHT=0xCC,
            GET_LOD_HIGHT = 0xCD,
            BATTERY =0xCF,
            SET_MOTION_SYNC =0xD2,
            GET_MOTION_SYNC =0xD3,
            SET_ANGLE_SNAPPING =0xD4,
            GET_ANGLE_SNAPPING=0xD5,
            SET_RIPPLE_CTRL =0xD6,
            GET_RIPPLE_CTRL=0xD7,
        }
        /// <summary>
        /// Codes held in the first byte of a button assignment. SetButtonAssign sizes its request
        /// from them and swaps codes 4 and 5.
        /// </summary>
        public enum KEY_FUNC : int {
            DISACLED = 0x0,
            LEFT_BUTTON = 0x01,
            RIGHT_BUTTON = 0x02,
            MIDDLE_BUTTON = 0x03,
            FORWORD_BUTTON = 0x04,
            BACKWORD_BUTTON = 0x05,
            KEYBOARD_COMBO = 0x06,
            SWITCH_REPORT_RATE = 0x07,
            MACRO = 0x08,
            FIRE_KEY = 0x09,
            SWITCH_DPI = 0x0B
        }

    }
}
