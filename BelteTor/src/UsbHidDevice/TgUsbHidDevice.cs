using System;
using System.Collections.Generic;
using System.Linq;
using Win32API;
using HidControl;
using System.Threading;
using BelteTor;

namespace UsbHidDevice
{
    /// <summary>
    /// Every command method follows the same pattern: zero the packet, write the header bytes, add
    /// the payload, exchange, then test the low nibble of byte 1 before reading fields out of the
    /// reply at fixed offsets.
    /// </summary>
    public class TgUsbHidDevice : UsbHidDeviceBase
    {
        /// <summary>
        /// Enum for Protocol Command Class List
        /// </summary>
        private enum PROTOCOL_CMD_CLASS_LIST
        {
            /// <summary>
            /// Class ids count up from 0, so CLASS_DEVICE is 0, CLASS_KEY 1, CLASS_LIGHTING 3,
            /// CLASS_SENSOR 4, CLASS_PROFILE 5, CLASS_MACRO 6, CLASS_POWER 7, CLASS_TEST 10 and
            /// CLASS_FLASH 12. The chosen value is written to byte 3 of each request.
            /// </summary>
            CLASS_DEVICE,
            CLASS_KEY,
            CLASS_BUTTON,
            CLASS_LIGHTING,
            CLASS_SENSOR,
            CLASS_PROFILE,
            CLASS_MACRO,
            CLASS_POWER,
            CLASS_AUDIO,
            CLASS_DFU,
            CLASS_TEST,
            CLASS_LCD,
            CLASS_FLASH,
            /// <summary>
            /// The magnetic-axis class is pinned to 13, which is also the next implicit value after
            /// CLASS_FLASH (12), so the explicit number keeps it at 13 even if members are inserted
            /// above.
            /// </summary>
            CLASS_MAGNETIC_AXIS = 13,
            /// <summary>
            /// CLASS_END equals CLASS_TEST, so the LCD and FLASH classes fall after it.
            /// </summary>
            CLASS_END = CLASS_TEST,
        }

        /// <summary>
        /// Enum for Device Command Id List
        /// </summary>
        private enum CLASS_DEVICE_CMD_LIST
        {
            /// <summary>
            /// Device command ids count from 0 to 8 (firmware version 0, serial number 2, edition
            /// 5, MID 6, name 7, reset 8). They go into byte 4, ORed with GET_CMD for reads, so a
            /// firmware-version read sends 0x80.
            /// </summary>
            DEV_CMD_FW_VER,
            DEV_CMD_HW_VER,
            DEV_CMD_SN,
            DEV_CMD_DEVICE_MODE,
            DEV_CMD_POLLING_PERIOD,
            DEV_CMD_EDITION,
            DEV_CMD_MID,
            DEV_CMD_NAME,
            DEV_CMD_RESET,
            /// <summary>
            /// Dock commands start at 0x10 and wireless commands at 0x20, which leaves gaps in the
            /// id space.
            /// </summary>
            DEV_CMD_DOCK_FW_VER = 0x10,
            DEV_CMD_DOCK_SN,
            DEV_CMD_DOCK_EDITION,
            DEV_CMD_DOCK_MID,
            /// <summary>
            /// The wireless block continues implicitly from 0x20: RSSI is 0x21, the RF protocol
            /// version 0x22 and pairing 0x23. That is why SetRFPair can send the literal 35.
            /// </summary>
            DEV_CMD_WIRELESS_CONNECT_STATUS = 0x20,
            DEV_CMD_WIRELESS_RSSI,
            DEV_CMD_RF_PROTOCOL_VER,
            DEV_CMD_WIRELESS_PAIR,
            /// <summary>
            /// The device colour command is pinned to 0x27, so a colour read sends 0x27 | 0x80 =
            /// 0xA7 in byte 4.
            /// </summary>
            DEV_CMD_DEVICE_COLOR = 0x27,
        };

        /// <summary>
        /// Enum for Key Command Id List
        /// </summary>
        private enum CLASS_KEY_CMD_LIST
        {
            /// <summary>
            /// Key command ids run from 0 to 7 in order; KEY_WIN_LOCK_MAC_STATUS is 6 and
            /// KEY_PERFORMACE is 7, which makes KEY_CMD_ASSIGN_MULTI equal to 8.
            /// </summary>
            KEY_CMD_ID_LIST,
            KEY_CMD_ATTRIBUTE,
            KEY_CMD_DEBOUNCE,
            KEY_CMD_ASSIGN,
            KEY_CMD_ANALOG_ACTUATION_POINT,
            KEY_CMD_FN_LOCK,
            KEY_WIN_LOCK_MAC_STATUS,
            KEY_PERFORMACE,
            /// <summary>
            /// No id for the multi-key assignment read shows in the code; it takes the next free
            /// id of the key class.
            /// </summary>
            KEY_CMD_ASSIGN_MULTI,
        };

        /// <summary>
        /// Enum for Button Command Id List
        /// </summary>
        private enum CLASS_BTN_CMD_LIST
        {
            /// <summary>
            /// Button ids repeat the first four key ids (list 0, attribute 1, debounce 2, assign
            /// 3); the class byte alone separates a button request from a key request.
            /// </summary>
            BTN_CMD_ID_LIST,
            BTN_CMD_ATTRIBUTE,
            BTN_CMD_DEBOUNCE,
            BTN_CMD_ASSIGN,
        };

        /// <summary>
        /// Enum for Lighting Command Id List
        /// </summary>
        private enum CLASS_LIGHTING_CMD_LIST
        {
            /// <summary>
            /// Lighting ids run from 0 to 6, and LED_CMD_CUSTOM is pinned to 8, so id 7 has no name
            /// in this list.
            /// </summary>
            LED_CMD_ID_LIST,
            LED_CMD_ATTRIBUTE,
            LED_CMD_EFFECT,
            LED_CMD_BRIGHTNESS,
            LED_CMD_FRAME,
            LED_CMD_CAL_DATA,
            LED_CMD_CHARGE_CTRL,
            LED_CMD_CUSTOM = 0x08,
        };

        /// <summary>
        /// Enum for Magnetic Axis (key travel) Command Id List
        /// </summary>
        private enum CLASS_MA_CMD_LIST
        {
            /// <summary>
            /// Magnetic-axis ids run from 0 to 10 in the order listed, which puts MA_CMD_ST at 11.
            /// MaCmdHeader ORs one of these with GET_CMD or SET_CMD into byte 4.
            /// </summary>
            MA_CMD_KEY_FUNCTION,
            MA_CMD_NORMAL_TRIGGER,
            MA_CMD_SINGLE_TRIGGER,
            MA_CMD_RAPID_TRIGGER,
            MA_CMD_MT,
            MA_CMD_TGL,
            MA_CMD_DKS,
            MA_CMD_GLOBAL,
            MA_CMD_ADC_TEST,
            MA_CMD_TRAVEL_TEST,
            MA_CMD_TRAVEL_CALIBRATION,
            /// <summary>
            /// No id for the per-key ST (SOCD) mode shows in the code; it takes the next free id.
            /// </summary>
            MA_CMD_ST,
        };

        /// <summary>
        /// Enum for Sensor Command Id List
        /// </summary>
        private enum CLASS_SENSOR_CMD_LIST
        {
            /// <summary>
            /// Sensor ids run from 0 (attribute) to 9 (temporary DPI). For example, a DPI
            /// configuration read sends 3 | 0x80 = 0x83.
            /// </summary>
            SNR_CMD_ATTRIBUTE,
            SNR_CMD_STATUS,
            SNR_CMD_LIFTED_INDCATOR_CTRL,
            SNR_CMD_DPI_CFG,
            SNR_CMD_DPI_ACTIVE,
            SNR_CMD_MODE,
            SNR_CMD_LIFTED_SETTING,
            SNR_CMD_MANUAL_CALIBRATION,
            SNR_CMD_LIFTED_SETTING_V2,
            SNR_CMD_DPI_TEMPORARY
        };

        /// <summary>
        /// Enum for Profile Command Id List
        /// </summary>
        private enum CLASS_PROFILE_CMD_LIST
        {
            /// <summary>
            /// Profile ids run from 0 to 5. The create, delete, active and reset requests carry the
            /// profile id in byte 5 and no payload.
            /// </summary>
            PFL_CMD_ID_LIST,
            PFL_CMD_CREATE,
            PFL_CMD_DELETE,	    // 2
            PFL_CMD_ACTIVE,
            PFL_CMD_NAME,
            PFL_CMD_RESET,
        };

        /// <summary>
        /// Enum for Marco Command Id List
        /// </summary>
        private enum CLASS_MACRO_CMD_LIST
        {
            MCO_CMD_SOTRAGE_INFO,	//Class 6 / Command 0
            MCO_CMD_ID_LIST,
            MCO_CMD_CREATE,
            MCO_CMD_DELETE,
            MCO_CMD_NAME,
            MCO_CMD_MEMORY,
            MCO_CMD_MINI_DELAY,     //class 6 / Command 6
        };

        /// <summary>
        /// Enum for Power Command Id List
        /// </summary>
        private enum CLASS_POWER_CMD_LIST
        {
            /// <summary>
            /// Power ids run from 0 (battery status) to 5 (ADC). For example, an ADC read sends
            /// 0x85 in byte 4.
            /// </summary>
            PWR_CMD_BAT_STATUS,
            PWR_CMD_TIME_2_DIM,
            PWR_CMD_TIME_2_SLEEP,
            PWR_CMD_LOW_INDICATOR_CTRL,
            PWR_CMD_MAX_LED_BRIGHTNESS,
            PWR_CMD_ADC,
        };

        /// <summary>
        /// Enum for Audio Command Id List
        /// </summary>
        private enum CLASS_AUDIO_CMD_LIST
        {
            AUD_CMD_ATTRIBUTE,
            AUD_CMD_SPK_VOL,
            AUD_CMD_SPK_MUTE_STATUS,
            AUD_CMD_SPK_EQ,
            AUD_CMD_MIC_VOL,
            AUD_CMD_MIC_MUTE_STATUS,
            AUD_CMD_MIC_EQ,
            AUD_CMD_BOOST_GAIN,
            AUD_CMD_PLAYBACK,
        };

        /// <summary>
        /// Enum for DFU Command Id List
        /// </summary>
        private enum CLASS_DFU_CMD_LIST
        {
            /// <summary>
            /// DFU ids start at 0, so GetDFUAttribute sends 0 | 0x80 = 0x80 in byte 4 with class
            /// byte 9.
            /// </summary>
            DFU_CMD_ATTRIBU,
            DFU_CMD_PREPARE,
            DFU_CMD_FILE,
            DFU_CMD_CRC,
            DFU_CMD_EXIT,
            DFU_CMD_ENTRY,
        };

        /// <summary>
        /// Enum for Test Command Id List
        /// </summary>
        private enum CLASS_TEST_CMD_LIST
        {
            /// <summary>
            /// Test ids 0 to 4 are implicit, while the later groups are pinned (0x10, 0x20, 0x30,
            /// 0x31, 0x40, 0x41). For example, a timestamp read sends 0x41 | 0x80 = 0xC1.
            /// </summary>
            TEST_CMD_USB_VID_PID,
            TEST_CMD_MANUFACTURER_STRING,
            TEST_CMD_PRODUCT_STRING,
            TEST_CMD_USB_RESET,
            TEST_CMD_USB_REPORT,
            TEST_CMD_KB = 0x10,
            TEST_CMD_MOUSE = 0x20,
            TEST_CMD_SIGNAL_GENERATOR = 0x30,
            TEST_CMD_RF_TEST = 0x31,
            TEST_CMD_FACTORY_DEFAULT_SETTING = 0x40,
            TEST_CMD_PRODUCT_TIMESTAMP = 0x41,
        };

        /// <summary>
        /// Status values run from 0 to 5. Methods that check status accept only CMD_S_READY, which
        /// is 2; busy, error, timeout and not-supported replies all count as failure.
        /// </summary>
        private enum CMD_STATUS
        {
            /// <summary>
            /// Only the low nibble of byte 1 in a reply is compared against these values.
            /// </summary>
            CMD_S_EMPTY,
            CMD_S_BUSY,			/* firmware is processing*/
            CMD_S_READY,		/* firmware completed the command successfully */
            CMD_S_ERROR,		/* firmware try command failed */
            CMD_S_TIMEOUT,		/* firmware process timeout */
            CMD_S_NOTSUPPORT,	/* this cmd not support by target device */
        };

        /// <summary>
        /// Enum for Flash Command Id List
        /// </summary>
        private enum CLASS_FLASH_CMD_LIST
        {
            /// <summary>
            /// Flash ids run from 0 to 2. Memory access (2) uses byte 7 as a sub-operation to
            /// choose read, erase or program.
            /// </summary>
            FLASH_CMD_ATTRIBUTE,
            FLASH_CMD_TABLE_ACCESS,
            FLASH_CMD_MEMORY_ACCESS,
        };

        /// <summary>
        /// Filled by GetFlashAttribute from reply bytes 8 to 17: id, purpose, a 32-bit storage
        /// size, then 16-bit erase and program sizes, all big-endian.
        /// </summary>
        public struct FlashAttribute
        {
            public byte id;
            public byte purpose;
            public uint storageSize;
            public ushort eraseSize;
            public ushort programSize;
        }

        /// <summary>
        /// One entry of the flash video table: the frame count stored, the frame capacity of the
        /// slot, and the slot's start address.
        /// </summary>
        public struct VideoParam
        {
            public ushort Count;
            public ushort MaxCount;
            public uint Address;
            public VideoParam(ushort count, ushort maxCount, uint address)
            {
                Count = count;
                MaxCount = maxCount;
                Address = address;
            }
        }

        /// <summary>
        /// Flash video table as read by GetFlashTableAccess and written by SetFlashTableAccess.
        /// VideoNumb gives how many VideoList entries the device reports.
        /// </summary>
        public struct FlashTable
        {
            public uint FreamSize;
            public byte MaxVideoNumb;
            public byte ActiveId;
            public byte VideoNumb;
            public List<VideoParam> VideoList;
            public FlashTable(uint freamSize, byte maxVideoNumb, byte activeId, byte videoNumb, List<VideoParam> videoList)
            {
                FreamSize = freamSize;
                MaxVideoNumb = maxVideoNumb;
                ActiveId = activeId;
                VideoNumb = videoNumb;
                // The constructor copies the entries into a new list, so later changes to the
                // caller's list do not reach the table. A null videoList makes the List
                // constructor throw ArgumentNullException.
                VideoList = new List<VideoParam>(videoList);
            }
        }

        /// <summary>
        /// Every report is 65 bytes, the report id and 64 data bytes: byte 0 is the report id, byte 1
        /// the target and status (the low nibble is status), byte 2 the length, byte 3 the class,
        /// byte 4 the command id, byte 5 the profile, bytes 7 to 63 the payload (57 bytes, one
        /// key id each in the largest key-travel batch) and byte 64 the checksum slot.
        /// </summary>
        public static readonly uint REPORT_SIZE = 0x41;   // 65

        /// <summary>
        /// Shared packet used by most command methods. Each of them clears it, builds a request in
        /// it, and then reads the reply that CmdProcess copied back over the same bytes.
        /// </summary>
        private volatile byte[] _pkt;

        /// <summary>
        /// Written into byte 1 of each request built on _pkt. In a reply the same byte carries the
        /// status in its low nibble.
        /// </summary>
        private byte _selTargetDev;

        /// <summary>
        /// The top bit of the command byte selects a read. For example, DEV_CMD_SN (2) | 0x80 gives
        /// 0x82.
        /// </summary>
        private const byte GET_CMD = 0x80;
        /// <summary>
        /// OR-ing with zero leaves the command id unchanged, so a request marked SET_CMD has the
        /// top bit of byte 4 clear and is treated as a write.
        /// </summary>
        private const byte SET_CMD = 0x00;

        /// <summary>
        /// Byte offsets of the request header. Byte 6 has no name, and the requests that clear the
        /// buffer leave it at zero.
        /// </summary>
        private const byte IDX_REPORT_ID = 0;
        private const byte IDX_HDR_STATUS = 1;
        private const byte IDX_HDR_SIZE = 2;
        private const byte IDX_HDR_CLASS = 3;
        private const byte IDX_HDR_ID = 4;
        private const byte IDX_HDR_PROFILE = 5;
        private const byte IDX_PAYLOAD_BASE = 7;

        /// <summary>
        /// Held around a single exchange in CmdProcess and CmdSet, so one write and its matching
        /// read are not split by another call on this object. A Mutex is owned by a thread and can
        /// be re-entered by that same thread.
        /// </summary>
        private Mutex _mutex = new Mutex();

        /// <summary>
        /// Feature-report exchange over the open handle, built by InitHidUsbController.
        /// </summary>
        private TgHidUsb _hidUsbControl;

        /// <summary>
        /// Set for devices that check a checksum in the last report byte (ICheckCRC).
        /// </summary>
        public bool IsCheckCRC;

        /// <summary>
        /// Rows per packet in SetLedFrame. Sixteen LEDs at 3 bytes each fill bytes 12 to 59, and
        /// the length byte comes to 6 + 48 = 54.
        /// </summary>
        private readonly int BLOCK_SIZE = 16;

        /// <summary>
        /// Holds one request. It performs either a write followed by a read, or a write only,
        /// against the owning device's handle.
        /// </summary>
        private class CommandParameter
        {
            /// <summary>
            /// Must equal REPORT_SIZE. Both Cmd_Process and CmdSet refuse any other size without
            /// writing.
            /// </summary>
            private uint _size;     // the report size

            /// <summary>
            /// Milliseconds passed in by the caller. When it is above zero, Cmd_Process sleeps for
            /// this value plus 10 between the write and the read.
            /// </summary>
            private int _waitTime;  // recv thread wait time

            /// <summary>
            /// Supplies the handle that the raw WriteFile and ReadFile calls use.
            /// </summary>
            private TgUsbHidDevice _jmDevice;

            /// <summary>
            /// Starts as a copy of the caller's request. After a read it is replaced by the reply
            /// array, which CmdProcess then copies back to the caller.
            /// </summary>
            public byte[] Report;

            /// <summary>
            /// Outcome of the transfer only. The firmware status in byte 1 is checked by the
            /// command methods, not here.
            /// </summary>
            public bool Result;
            
            // the construct handler
            public CommandParameter(TgUsbHidDevice device, byte[] report, uint size, int waitTime)
            {
                _jmDevice = device;
                _size = size;
                _waitTime = waitTime;
                Report = new byte[size];
                // Copies size bytes, so the caller's report must be at least size bytes long, or
                // BlockCopy throws ArgumentException.
                Buffer.BlockCopy(report, 0, Report, 0, (int)size);
            }

            private string CommandInfo(byte classId, byte cmd)
            {
                // Returns the same text for every class and command, so the log lines that use it
                // differ only in the status byte.
                return "Unknow";
            }

            // send the output report and recv the input report
            public void Cmd_Process()
            {
                // Only full REPORT_SIZE reports are sent; any other size fails without touching the
                // device.
                if (_size != REPORT_SIZE)
                {
                    Result = false;
                    return;
                }

                // Backup the report content
                byte[] backup_report = new byte[Report.Length];
                // The copy is the request as built, with header and checksum. Each pass of the
                // loop restores Report from it, because a read replaces Report with the reply.
                Buffer.BlockCopy(Report, 0, backup_report, 0, Report.Length);
                // Counts attempts. It is incremented right after each write, before the result is
                // examined.
                int retry = 0;

                // The shown condition allows one pass only, because retry is already 1 when it is
                // tested. Raising the bound gives further attempts, each starting again from the
                // saved request.
                do
                {
                    // Restore backup
                    Buffer.BlockCopy(backup_report, 0, Report, 0, Report.Length);
                    // The command byte is captured before Report is replaced by the reply, so the
                    // log line after a failed read can still describe the request.
                    byte cmd = this.Report[4];

                    // Receives the byte count from each call. The code does not inspect it; only
                    // the returned bool is used.
                    uint transfer = 0;

                    // The whole 65-byte report is written to the device handle, report id
                    // included.
                    Result = UsbHidCtrl.WriteFile(_jmDevice.Handle, Report, REPORT_SIZE, ref transfer, IntPtr.Zero);
                    retry++;
                    if (Result)
                    {
                        if (_waitTime > 0)
                        {
                            // The extra 10 ms is added on top of the caller's wait before the
                            // input report is read.
                            HighPrecisionTimer.Sleep(_waitTime + 10);
                        }

                        // The reply is read into a fresh buffer so that no bytes of the request
                        // survive into the answer.
                        Report = new byte[REPORT_SIZE];

                        // The read asks for a full 65-byte report into the fresh array; on success
                        // that array becomes the reply that CmdProcess hands back.
                        Result = UsbHidCtrl.ReadFile(_jmDevice.Handle, Report, REPORT_SIZE, ref transfer, IntPtr.Zero);

                        if (!Result)
                        {
                            // backup_report is used for the class byte, because Report now holds
                            // whatever the failed read left.
                            DeviceBase.DebugString($"===> ReadFile Fail, Status=0x{Report[1]:X2}, Command Info: {CommandInfo(backup_report[3], cmd)}\n");
                        }
                    }
                    else
                    {
                        // A failed write returns at once without a read, and Report still holds
                        // the restored request.
                        DeviceBase.DebugString($"<=============> Write Fail!!!, Status=0x{Report[1]:X2}, Command Info: {CommandInfo(Report[3], cmd)}\n");
                        return;
                    }
                } while (retry <= 0 && !Result);
            }

            // send the output report only
            public void CmdSet()
            {
                if (_size != REPORT_SIZE)
                {
                    Result = false;
                    return;
                }

                uint transfer = 0;

                // Only the write is performed. Result therefore says the bytes went out, not that
                // the device processed them.
                Result = UsbHidCtrl.WriteFile(_jmDevice.Handle, Report, REPORT_SIZE, ref transfer, IntPtr.Zero);
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public TgUsbHidDevice()
        {
            // -1 marks that no device handle is open yet.
            Handle = -1;
            Manufacturer = "";
            ProductName = "";
            // Every report this class builds is 65 bytes, so the base class is told the same size.
            ReportSize = (ushort)TgUsbHidDevice.REPORT_SIZE;
            FilePath = "";
            _pkt = new byte[REPORT_SIZE];
            // Both report buffers are allocated at full report size at construction.
            SetReportData = new byte[REPORT_SIZE];
            GetReportData = new byte[REPORT_SIZE];
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="hidDevice"></param>
        public TgUsbHidDevice(TgUsbHidDevice hidDevice)
        {
            // The copy reuses the same handle value, so both objects address the same open device.
            Handle = hidDevice.Handle;
            Vid = hidDevice.Vid;
            Pid = hidDevice.Pid;
            Manufacturer = hidDevice.Manufacturer;
            ProductName = hidDevice.ProductName;
            Usage = hidDevice.Usage;
            UsagePage = hidDevice.UsagePage;
            // The path lists are copied into new lists, so adding paths to one object does not
            // change the other. A null list in the source throws in the List constructor.
            Paths = new List<string>(hidDevice.Paths);
            phNames = new List<string>(hidDevice.phNames);
            ParentPath = hidDevice.ParentPath;
            ReportSize = (ushort)TgUsbHidDevice.REPORT_SIZE;
            FilePath = hidDevice.FilePath;
            // A fresh packet buffer is allocated, so the two objects never build requests in the
            // same array.
            _pkt = new byte[REPORT_SIZE];
            // The packet contents are copied, but this copy gets its own mutex, so it does not
            // serialize with the source object.
            Buffer.BlockCopy(hidDevice._pkt, 0, _pkt, 0, (int)REPORT_SIZE);
            SetReportData = new byte[REPORT_SIZE];
            GetReportData = new byte[REPORT_SIZE];
        }

        /// <summary>
        /// Builds the feature-report exchange over the open handle: TgHidUsb(handle, size,
        /// timeout, delay, busy polls, sends), as the twin HyUsbHidDeviceOHID builds it. Dongles
        /// pass their counts; other wired devices only the delay, with TgDeviceBase's default
        /// counts (SetCounts 1, BusyGetCounts 30).
        /// </summary>
        public void InitHidUsbController(int setCounts, int busyGetCounts, int cmdDelay)
        {
            // The controller receives Handle as it stands at this call, so the handle has to be
            // open first; a call made while Handle is still -1 hands -1 to the controller. The
            // 2000 is passed as the timeout argument.
            _hidUsbControl = new TgHidUsb(Handle, REPORT_SIZE, 2000, cmdDelay, busyGetCounts, setCounts);
        }

        public void InitHidUsbController(int cmdDelay)
        {
            // The wired default: one send and up to 30 busy polls, with only the command delay
            // chosen by the caller.
            InitHidUsbController(1, 30, cmdDelay);
        }

        public void Free()
        {
            if (_hidUsbControl != null)
            {
                // Only the feature-report controller is released here. The Handle value and the
                // fields of the base class are left as they were.
                _hidUsbControl.Free();
            }
        }

        /// <summary>
        /// Byte 0 takes the report id the device class sets (ReportId) unless the request names
        /// its own, and ICheckCRC devices get the checksum in the last byte.
        /// </summary>
        private void FillReportHeader(byte[] report)
        {
            // A zeroed byte 0, as left by every method that clears its buffer, means the request
            // takes the class-wide report id.
            if (report[IDX_REPORT_ID] == 0)
            {
                report[IDX_REPORT_ID] = (byte)ReportId;
            }
            if (IsCheckCRC)
            {
                // The report id is filled in first, so the checksum covers it. Any change to the
                // report after this point would make the checksum stale.
                report[REPORT_SIZE - 1] = CheckSum(report);
            }
        }

        /// <summary>
        /// Sends one request and replaces its contents with the reply. waitTime is used only on the
        /// output/input path; the feature-report controller receives the report without it.
        /// </summary>
        public bool CmdProcess(ref byte[] report, uint size, int waitTime)
        {
            // Acquire the mutex
            _mutex.WaitOne();

            // The header is completed before the CommandParameter copy is made, so the bytes sent
            // carry the report id and checksum.
            FillReportHeader(report);
            CommandParameter process = new CommandParameter(this, report, size, waitTime);

            // Once InitHidUsbController has run, the exchange goes through its feature reports;
            // without it (wireless devices) through output and input reports.
            if (_hidUsbControl != null)
            {
                // The controller gets the report by reference, and its reply ends up in
                // process.Report, which is copied back below.
                process.Result = _hidUsbControl.SetCommand(ref process.Report);
            }
            else
            {
                // Without a controller, the request goes through a raw write followed by a read on
                // Handle, with the caller's wait in between.
                process.Cmd_Process();
            }

            // The reply is copied back into the caller's array, so the request bytes in it are
            // replaced by the device's answer.
            Buffer.BlockCopy(process.Report, 0, report, 0, (int)size);

            // Release the mutex
            _mutex.ReleaseMutex();

            // True means the transfer worked. Callers still have to test the status nibble in byte
            // 1 of the returned bytes.
            return process.Result;
        }

        /// <summary>
        /// This sends the report only, with no read. Its result reports only that the write
        /// succeeded, not any firmware status.
        /// </summary>
        public bool CmdSet(ref byte[] report, uint size, int waitTime)
        {
            // Acquire the mutex
            _mutex.WaitOne();

            // As in CmdProcess, the report id and checksum are added to the caller's array before
            // it is copied.
            FillReportHeader(report);
            CommandParameter process = new CommandParameter(this, report, size, waitTime);

            // Once InitHidUsbController has run, the report goes out as a feature report.
            if (_hidUsbControl != null)
            {
                // The feature-report path sends without a reply. The caller's array is not
                // overwritten here, unlike CmdProcess.
                process.Result = _hidUsbControl.SetCommandOnly(process.Report);
            }
            else
            {
                // The raw path writes once and does not read, so the caller's array still holds
                // the request afterwards.
                process.CmdSet();
            }
            // Release the mutex
            _mutex.ReleaseMutex();
            // waitTime is copied into the CommandParameter but neither send path waits on it.
            return process.Result;
        }

        ///////////////////////////////////////////////////////////////////////////////////////////////
        /// Device command function.
        /// 

        public bool GetFirmwareVer(ref byte[] ver)
        {
            //Clear packet buffer.
            for (int j = 0; j < REPORT_SIZE; j++)
            {
                // Zeroing all 65 bytes, report id included, lets FillReportHeader insert the
                // class-wide report id and keeps bytes from the previous reply out of this
                // request. The methods below begin the same way.
                _pkt[j] = 0;
            }

            // Byte 1 names the target. In the reply the same byte returns the status in its low
            // nibble.
            _pkt[1] = this._selTargetDev;
            // The length byte is the number of payload bytes expected, here the three version
            // bytes.
            _pkt[2] = 3;
            _pkt[3] = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_DEVICE;
            // DEV_CMD_FW_VER is 0, so byte 4 becomes 0x80, a read of command 0 in class 0.
            _pkt[4] = (byte)CLASS_DEVICE_CMD_LIST.DEV_CMD_FW_VER | GET_CMD;

            // Three BCD bytes from the payload start.
            if (CmdProcess(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0) && (_pkt[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
            {
                for (int i = 0; i < 3; i++)
                {
                    // ver must hold at least 3 bytes. On failure it is left untouched.
                    ver[i] = _pkt[7 + i];
                }
                return true;
            }
            return false;
        }

        public bool GetHardwareVer(ref byte[] ver)
        {
            // Always false: no request is built or sent, and ver is not written.
            return false;
        }

        public bool GetDFUAttribute(ref byte[] attr)
        {
            //Clear packet buffer.
            for (int j = 0; j < REPORT_SIZE; j++)
            {
                _pkt[j] = 0;
            }

            _pkt[1] = this._selTargetDev;
            // Fourteen attribute bytes are expected, and class 9 is the DFU class.
            _pkt[2] = 14;
            _pkt[3] = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_DFU;
            _pkt[4] = (byte)CLASS_DFU_CMD_LIST.DFU_CMD_ATTRIBU | GET_CMD;

            if (CmdProcess(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0))
            {
                if ((_pkt[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                {
                    // attr.Length decides how many bytes are copied from offset 7. It can be at
                    // most 58, because index 7 + 57 = 64 is the last byte of the report.
                    for (int i = 0; i < attr.Length; i++)
                    {
                        attr[i] = _pkt[7 + i];
                    }
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        public bool GetSN(ref byte[] sn)
        {
            //Clear packet buffer.
            for (int j = 0; j < REPORT_SIZE; j++)
            {
                _pkt[j] = 0;
            }

            _pkt[1] = this._selTargetDev;
            // 0x10 is the 16-byte serial number length.
            _pkt[2] = 0x10;
            _pkt[3] = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_DEVICE;
            _pkt[4] = (byte)CLASS_DEVICE_CMD_LIST.DEV_CMD_SN | GET_CMD;

            if (CmdProcess(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0))
            {
                if ((_pkt[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                {
                    for (int i = 0; i < 16; i++)
                    {
                        // sn must hold at least 16 bytes. All 16 are copied, including any
                        // trailing zeros.
                        sn[i] = _pkt[7 + i];
                    }
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        public bool GetSN(ref string sn_str)
        {
            //Clear packet buffer.
            for (int j = 0; j < REPORT_SIZE; j++)
            {
                _pkt[j] = 0;
            }

            _pkt[1] = this._selTargetDev;
            _pkt[2] = 0x10;
            _pkt[3] = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_DEVICE;
            _pkt[4] = (byte)CLASS_DEVICE_CMD_LIST.DEV_CMD_SN | GET_CMD;

            if (CmdProcess(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0))
            {
                // The string is cleared only after a successful transfer. If the transfer fails,
                // the caller's previous value is kept.
                sn_str = "";
                if ((_pkt[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                {
                    for (int i = 0; i < 16; i++)
                    {
                        // Each byte maps to the char with the same code, and zero bytes are kept
                        // as '\0' characters, so the string always has 16 characters on success.
                        sn_str += ((char)_pkt[7 + i]).ToString();
                    }
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        public bool SetSN(byte[] sn)
        {
            //Clear packet buffer.
            for (int j = 0; j < REPORT_SIZE; j++)
            {
                _pkt[j] = 0;
            }

            _pkt[1] = this._selTargetDev;
            _pkt[2] = 0x10;
            _pkt[3] = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_DEVICE;
            // Without GET_CMD, byte 4 is 2, the write form of the serial-number command.
            _pkt[4] = (byte)(CLASS_DEVICE_CMD_LIST.DEV_CMD_SN | 0);

            for (int i = 0; i < 16; i++)
            {
                // Exactly 16 bytes are taken from sn, so a shorter array throws
                // IndexOutOfRangeException.
                _pkt[7 + i] = sn[i];
            }

            if (CmdProcess(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0))
            {
                if ((_pkt[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        public bool SetSN(string sn_str)
        {
            //Clear packet buffer.
            for (int j = 0; j < REPORT_SIZE; j++)
            {
                _pkt[j] = 0;
            }

            _pkt[1] = this._selTargetDev;
            _pkt[2] = 0x10;
            _pkt[3] = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_DEVICE;
            _pkt[4] = (byte)(CLASS_DEVICE_CMD_LIST.DEV_CMD_SN | 0);

            // Each char contributes its low 8 bits. A string shorter than 16 leaves the remaining
            // serial bytes at zero from the clear above.
            for (int i = 0; i < sn_str.Length; i++)
            {
                _pkt[7 + i] = (byte)sn_str[i];
            }

            if (CmdProcess(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0))
            {
                if ((_pkt[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        public bool GetEdition(ref byte sku, ref byte edtion, ref byte vendor_id)
        {
            //Clear packet buffer.
            for (int j = 0; j < REPORT_SIZE; j++)
            {
                _pkt[j] = 0;
            }

            _pkt[1] = this._selTargetDev;
            // Three payload bytes: edition, SKU and vendor id.
            _pkt[2] = 0x03;
            _pkt[3] = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_DEVICE;
            _pkt[4] = (byte)CLASS_DEVICE_CMD_LIST.DEV_CMD_EDITION | GET_CMD;

            if (CmdProcess(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0))
            {
                if ((_pkt[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                {
                    // The reply order is edition, SKU, vendor id, which differs from the parameter
                    // order of this method.
                    edtion = _pkt[7];
                    sku = _pkt[8];
                    vendor_id = _pkt[9];

                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        public bool SetEdition(byte sku, byte edtion, byte vendor_id)
        {
            //Clear packet buffer.
            for (int j = 0; j < REPORT_SIZE; j++)
            {
                _pkt[j] = 0;
            }

            _pkt[1] = this._selTargetDev;
            _pkt[2] = 0x03;
            _pkt[3] = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_DEVICE;
            _pkt[4] = (byte)(CLASS_DEVICE_CMD_LIST.DEV_CMD_EDITION | 0);

            // The same edition, SKU, vendor order is used on write, so values read by GetEdition
            // can be passed straight back.
            _pkt[7] = edtion;
            _pkt[8] = sku;
            _pkt[9] = vendor_id;

            if (CmdProcess(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0))
            {
                if ((_pkt[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        public bool GetDeviceMode(ref byte device_mode)
        {
            //Clear packet buffer.
            for (int j = 0; j < REPORT_SIZE; j++)
            {
                _pkt[j] = 0;
            }

            _pkt[1] = this._selTargetDev;
            // One payload byte carries the mode.
            _pkt[2] = 0x01;
            _pkt[3] = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_DEVICE;
            _pkt[4] = (byte)CLASS_DEVICE_CMD_LIST.DEV_CMD_DEVICE_MODE | GET_CMD;

            if (CmdProcess(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0))
            {
                if ((_pkt[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                {
                    device_mode = _pkt[7];
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        public bool SetDeviceMode(byte device_mode)
        {
            //Clear packet buffer.
            for (int j = 0; j < REPORT_SIZE; j++)
            {
                _pkt[j] = 0;
            }

            _pkt[1] = this._selTargetDev;
            _pkt[2] = 0x01;
            _pkt[3] = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_DEVICE;
            // DEV_CMD_DEVICE_MODE is 3, sent here with the read bit clear.
            _pkt[4] = (byte)(CLASS_DEVICE_CMD_LIST.DEV_CMD_DEVICE_MODE | 0);

            _pkt[7] = device_mode;

            if (CmdProcess(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0))
            {
                if ((_pkt[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }


        public bool SetDeviceReset(byte reset_type)
        {
            //Clear packet buffer.
            for (int j = 0; j < REPORT_SIZE; j++)
            {
                _pkt[j] = 0;
            }

            _pkt[1] = this._selTargetDev;
            _pkt[2] = 0x01;
            _pkt[3] = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_DEVICE;
            // DEV_CMD_RESET is 8. There is no read form; the reset type goes in byte 7.
            _pkt[4] = (byte)(CLASS_DEVICE_CMD_LIST.DEV_CMD_RESET);

            _pkt[7] = reset_type;

            if (CmdProcess(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0))
            {
                if ((_pkt[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        public bool GetDevicePollingRate(ref byte usb_speed, ref byte rate)
        {
            //Clear packet buffer.
            for (int j = 0; j < REPORT_SIZE; j++)
            {
                _pkt[j] = 0;
            }

            _pkt[1] = this._selTargetDev;
            // Two payload bytes: the USB speed and the rate value.
            _pkt[2] = 0x02;
            _pkt[3] = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_DEVICE;
            _pkt[4] = (byte)CLASS_DEVICE_CMD_LIST.DEV_CMD_POLLING_PERIOD | GET_CMD;

            if (CmdProcess(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0))
            {
                if ((_pkt[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                {
                    // Speed and rate come back in bytes 7 and 8, in the same order in which
                    // SetDevicePollingRate writes them.
                    usb_speed = _pkt[7];
                    rate = _pkt[8];
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        public bool SetDevicePollingRate(byte usb_speed, byte rate)
        {
            //Clear packet buffer.
            for (int j = 0; j < REPORT_SIZE; j++)
            {
                _pkt[j] = 0;
            }

            _pkt[1] = this._selTargetDev;
            _pkt[2] = 0x02;
            _pkt[3] = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_DEVICE;
            _pkt[4] = (byte)(CLASS_DEVICE_CMD_LIST.DEV_CMD_POLLING_PERIOD | 0);

            // These bytes use the layout that GetDevicePollingRate reads back.
            _pkt[7] = usb_speed;
            _pkt[8] = rate;

            if (CmdProcess(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0))
            {
                if ((_pkt[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        public bool GetDeviceMID(ref byte[] buf, int buf_size)
        {
            // At least 6 bytes are needed, because the MID is copied as 6 bytes from offset 7.
            if (buf_size < 6)
                return false;

            //Clear packet buffer.
            for (int j = 0; j < REPORT_SIZE; j++)
            {
                _pkt[j] = 0;
            }

            _pkt[1] = this._selTargetDev;
            // Six payload bytes, matching the 6-byte copy on success.
            _pkt[2] = 0x06;
            _pkt[3] = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_DEVICE;
            _pkt[4] = (byte)CLASS_DEVICE_CMD_LIST.DEV_CMD_MID | GET_CMD;

            if (CmdProcess(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0))
            {
                if ((_pkt[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                {
                    // Exactly 6 bytes are copied, whatever buf_size is above 6.
                    for (int i = 0; i < 6; i++)
                        buf[i] = _pkt[7 + i];
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        public uint GetDeviceName(ref byte[] buf, int buf_size)
        {
            byte total = 0;
            byte cmd_class = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_DEVICE;
            byte cmd_id = (byte)CLASS_DEVICE_CMD_LIST.DEV_CMD_NAME;

            // The returned count is the total the device announced in the first exchange of
            // GetMultiPktCmd. A zero means no name, or no reply to that exchange.
            GetMultiPktCmd(0, cmd_class, cmd_id, ref total, ref buf, buf_size);

            return total;
        }

        public bool GetDeviceName(ref string name_str)
        {
            byte total = 0;
            byte cmd_class = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_DEVICE;
            byte cmd_id = (byte)CLASS_DEVICE_CMD_LIST.DEV_CMD_NAME;
            // The total is a single byte, so no announced name is longer than 255 bytes.
            byte[] buf = new byte[255];

            // A 255-byte buffer covers any length that fits in the single total byte.
            if (GetMultiPktCmd(0, cmd_class, cmd_id, ref total, ref buf, buf.Length))
            {
                // On success the string is rebuilt from the first total bytes, one char per byte.
                name_str = "";
                for (int i = 0; i < total; i++)
                {
                    name_str += ((char)buf[i]).ToString();
                }

                return true;
            }

            // False only when GetMultiPktCmd fails, for example when a chunk is not ready. A
            // successful call with total 0 returns true and an empty string.
            return false;
        }

        public bool SetDeviceName(ref byte[] buf, byte name_size)
        {
            byte cmd_class = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_DEVICE;
            byte cmd_id = (byte)CLASS_DEVICE_CMD_LIST.DEV_CMD_NAME;

            // name_size is the total length; SetMultiPktCmd splits it into 48-byte chunks.
            return SetMultiPktCmd(0, cmd_class, cmd_id, name_size, ref buf);
        }

        public bool SetDeviceName(string name_str)
        {
            byte cmd_class = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_DEVICE;
            byte cmd_id = (byte)CLASS_DEVICE_CMD_LIST.DEV_CMD_NAME;
            // Each char is cut to its low byte before sending.
            byte[] buf = new byte[name_str.Length];

            for (int i = 0; i < name_str.Length; i++)
            {
                buf[i] = (byte)name_str[i];
            }

            // The int length is passed straight to SetMultiPktCmd, which refuses an empty string.
            return SetMultiPktCmd(0, cmd_class, cmd_id, name_str.Length, ref buf);
        }

        public bool GetDockSN(ref byte[] sn)
        {
            //Clear packet buffer.
            for (int j = 0; j < REPORT_SIZE; j++)
            {
                _pkt[j] = 0;
            }

            _pkt[1] = this._selTargetDev;
            _pkt[2] = 0x10;
            _pkt[3] = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_DEVICE;
            // DEV_CMD_DOCK_SN is 0x11, so byte 4 becomes 0x91. The request and reply layouts match
            // GetSN.
            _pkt[4] = (byte)CLASS_DEVICE_CMD_LIST.DEV_CMD_DOCK_SN | GET_CMD;

            if (CmdProcess(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0))
            {
                if ((_pkt[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                {
                    for (int i = 0; i < 16; i++)
                    {
                        sn[i] = _pkt[7 + i];
                    }
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        public bool SetDockSN(byte[] sn)
        {
            //Clear packet buffer.
            for (int j = 0; j < REPORT_SIZE; j++)
            {
                _pkt[j] = 0;
            }

            _pkt[1] = this._selTargetDev;
            _pkt[2] = 0x10;
            _pkt[3] = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_DEVICE;
            // The write form of the dock serial number, 0x11, again carrying 16 bytes from offset
            // 7.
            _pkt[4] = (byte)(CLASS_DEVICE_CMD_LIST.DEV_CMD_DOCK_SN | 0);

            for (int i = 0; i < 16; i++)
            {
                // sn must hold 16 bytes, as in SetSN.
                _pkt[7 + i] = sn[i];
            }

            if (CmdProcess(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0))
            {
                if ((_pkt[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }


        public bool GetDockMID(ref byte[] buf, int buf_size)
        {
            if (buf_size < 6)
                return false;

            //Clear packet buffer.
            for (int j = 0; j < REPORT_SIZE; j++)
            {
                _pkt[j] = 0;
            }

            _pkt[1] = this._selTargetDev;
            _pkt[2] = 0x06;
            _pkt[3] = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_DEVICE;
            // DEV_CMD_DOCK_MID is 0x13, so byte 4 is 0x93. The reply layout matches GetDeviceMID.
            _pkt[4] = (byte)CLASS_DEVICE_CMD_LIST.DEV_CMD_DOCK_MID | GET_CMD;

            if (CmdProcess(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0))
            {
                if ((_pkt[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                {
                    for (int i = 0; i < 6; i++)
                        buf[i] = _pkt[7 + i];
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        public bool GetDockEdition(ref byte sku, ref byte edtion, ref byte vendor_id)
        {
            //Clear packet buffer.
            for (int j = 0; j < REPORT_SIZE; j++)
            {
                _pkt[j] = 0;
            }

            _pkt[1] = this._selTargetDev;
            _pkt[2] = 0x03;
            _pkt[3] = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_DEVICE;
            // DEV_CMD_DOCK_EDITION is 0x12 (read 0x92), with the same edition, SKU, vendor order
            // as GetEdition.
            _pkt[4] = (byte)CLASS_DEVICE_CMD_LIST.DEV_CMD_DOCK_EDITION | GET_CMD;

            if (CmdProcess(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0))
            {
                if ((_pkt[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                {
                    edtion = _pkt[7];
                    sku = _pkt[8];
                    vendor_id = _pkt[9];

                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        public bool SetDockEdition(byte sku, byte edtion, byte vendor_id)
        {
            //Clear packet buffer.
            for (int j = 0; j < REPORT_SIZE; j++)
            {
                _pkt[j] = 0;
            }

            _pkt[1] = this._selTargetDev;
            _pkt[2] = 0x03;
            _pkt[3] = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_DEVICE;
            // Writes the dock edition with the same three-byte layout as SetEdition.
            _pkt[4] = (byte)(CLASS_DEVICE_CMD_LIST.DEV_CMD_DOCK_EDITION | 0);

            _pkt[7] = edtion;
            _pkt[8] = sku;
            _pkt[9] = vendor_id;

            if (CmdProcess(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0))
            {
                if ((_pkt[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        public bool GetWirelessConnectStatus(ref byte[] buf, int buf_size)
        {
            //Clear packet buffer.
            for (int j = 0; j < REPORT_SIZE; j++)
            {
                _pkt[j] = 0;
            }

            _pkt[1] = this._selTargetDev;
            _pkt[2] = 0x06;
            _pkt[3] = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_DEVICE;
            // DEV_CMD_WIRELESS_CONNECT_STATUS is 0x20, so byte 4 is 0xA0.
            _pkt[4] = (byte)CLASS_DEVICE_CMD_LIST.DEV_CMD_WIRELESS_CONNECT_STATUS | GET_CMD;

            if (CmdProcess(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0))
            {
                if ((_pkt[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                {
                    // Byte 2 of the reply gives the number of status bytes. Nothing is copied
                    // unless buf_size holds that count.
                    for (int i = 0; i < _pkt[2]; i++)
                    {
                        if (buf_size < _pkt[2]) break;

                        buf[i] = _pkt[7 + i];
                    }
                    // True as long as the status is ready, even when buf was too small and nothing
                    // was copied.
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        public bool GetWirelessRSSI(ref byte rssi)
        {
            //Clear packet buffer.
            for (int j = 0; j < REPORT_SIZE; j++)
            {
                _pkt[j] = 0;
            }

            _pkt[1] = this._selTargetDev;
            _pkt[2] = 0x06;
            _pkt[3] = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_DEVICE;
            // DEV_CMD_WIRELESS_RSSI is 0x21, so byte 4 is 0xA1. The reply carries one byte at
            // offset 7.
            _pkt[4] = (byte)CLASS_DEVICE_CMD_LIST.DEV_CMD_WIRELESS_RSSI | GET_CMD;

            if (CmdProcess(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0))
            {
                if ((_pkt[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                {
                    rssi = _pkt[7];
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        public bool SetRFPair(byte op_code, byte slot)
        {
            //Clear packet buffer.
            for (int j = 0; j < REPORT_SIZE; j++)
            {
                _pkt[j] = 0;
            }

            _pkt[1] = this._selTargetDev;
            _pkt[2] = 0x02;
            _pkt[3] = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_DEVICE;
            // Id 35 is the value of DEV_CMD_WIRELESS_PAIR (0x20 + 3).
            _pkt[4] = 35;

            // 0 removes a pairing and 1 starts pairing, for the given slot.
            _pkt[7] = op_code;  /* 0 : un-pair, 1 : pairing */
            // The slot number follows the operation code in byte 8.
            _pkt[8] = slot;

            if (CmdProcess(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0))
            {
                if ((_pkt[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }


        ///////////////////////////////////////////////////////////////////////////////////////////////
        /// Key command function.
        /// 

        public uint GetKeyIdList(ref byte[] buf, int buf_size)
        {
            byte total = 0;
            byte cmd_class = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_KEY;
            byte cmd_id = (byte)CLASS_KEY_CMD_LIST.KEY_CMD_ID_LIST;

            // Key ids come back one per byte, in the order the device lists them.
            GetMultiPktCmd(0, cmd_class, cmd_id, ref total, ref buf, buf_size);

            // revised data if need 
            if (total > 0 && buf[0] == 0)
            {
                // may be not fuefaux protocol and only return 0 for get id list
                total = 0;
            }

            // Zero also covers a failed exchange, because total keeps its initial 0 when
            // GetMultiPktCmd's first reply is not ready.
            return total;
        }

        public bool GetKeyAttribute(byte key_id, ref byte type, ref byte purpose, ref byte programable)
        {
            //Clear packet buffer.
            for (int j = 0; j < REPORT_SIZE; j++)
            {
                _pkt[j] = 0;
            }

            _pkt[1] = this._selTargetDev;
            _pkt[2] = 0x04;
            _pkt[3] = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_KEY;
            // Class 1 with command 1 | 0x80, so byte 4 is 0x81.
            _pkt[4] = (byte)CLASS_KEY_CMD_LIST.KEY_CMD_ATTRIBUTE | GET_CMD;

            // The key being asked about goes in the first payload byte.
            _pkt[7] = key_id;

            if (CmdProcess(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0))
            {
                if ((_pkt[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                {
                    // The reply echoes the key id in byte 7, and the three attributes follow in
                    // bytes 8 to 10.
                    type = _pkt[8];
                    purpose = _pkt[9];
                    programable = _pkt[10];

                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        public bool GetKeyDeboucne(ref byte make_time, ref byte make_mask, ref byte break_time, ref byte break_mask)
        {
            //Clear packet buffer.
            for (int j = 0; j < REPORT_SIZE; j++)
            {
                _pkt[j] = 0;
            }

            _pkt[1] = this._selTargetDev;
            _pkt[2] = 0x04;
            _pkt[3] = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_KEY;
            // KEY_CMD_DEBOUNCE is 2, so byte 4 is 0x82.
            _pkt[4] = (byte)CLASS_KEY_CMD_LIST.KEY_CMD_DEBOUNCE | GET_CMD;

            if (CmdProcess(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0))
            {
                if ((_pkt[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                {
                    // The reply order is make time, break time, make mask, break mask, which is
                    // not the parameter order.
                    make_time = _pkt[7];
                    break_time = _pkt[8];
                    make_mask = _pkt[9];
                    break_mask = _pkt[10];

                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        public bool SetKeyDeboucne(byte make_time, byte make_mask, byte break_time, byte break_mask)
        {
            //Clear packet buffer.
            for (int j = 0; j < REPORT_SIZE; j++)
            {
                _pkt[j] = 0;
            }

            _pkt[1] = this._selTargetDev;
            _pkt[2] = 0x04;
            _pkt[3] = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_KEY;
            _pkt[4] = (byte)(CLASS_KEY_CMD_LIST.KEY_CMD_DEBOUNCE | 0);

            // Written in the same time, time, mask, mask order that GetKeyDeboucne reads.
            _pkt[7] = make_time;
            _pkt[8] = break_time;
            _pkt[9] = make_mask;
            _pkt[10] = break_mask;

            if (CmdProcess(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0))
            {
                if ((_pkt[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        public bool GetKeyAssign(byte profile_id, byte key_id, byte fn, ref byte func_id, ref byte[] buf, int buf_size)
        {
            // Five assignment bytes are copied from offsets 10-14, so buf must hold at least 5.
            if (buf_size < 5)
                return false;

            //Clear packet buffer.
            for (int j = 0; j < REPORT_SIZE; j++)
            {
                _pkt[j] = 0;
            }

            _pkt[1] = this._selTargetDev;
            // Eight payload bytes: key id, fn layer, function id and five data bytes.
            _pkt[2] = 0x08;
            _pkt[3] = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_KEY;
            _pkt[4] = (byte)CLASS_KEY_CMD_LIST.KEY_CMD_ASSIGN | GET_CMD;

            // The profile goes in header byte 5, not in the payload.
            _pkt[5] = profile_id;
            _pkt[7] = key_id;
            _pkt[8] = fn;

            if (CmdProcess(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0))
            {
                if ((_pkt[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                {
                    // The reply echoes the key and fn layer in bytes 7 and 8; the function id is
                    // byte 9 and its five parameters are bytes 10 to 14.
                    func_id = _pkt[9];

                    buf[0] = _pkt[10];
                    buf[1] = _pkt[11];
                    buf[2] = _pkt[12];
                    buf[3] = _pkt[13];
                    buf[4] = _pkt[14];

                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        public bool SetKeyAssign(byte profile_id, byte key_id, byte fn, byte func_id, byte[] buf, int buf_size)
        {
            // Profile 0 is sent as profile 1.
            if (profile_id == 0 )
            {
                profile_id = 0x01;
            }
            if (buf_size < 5)
                return false;

            //Clear packet buffer.
            for (int j = 0; j < REPORT_SIZE; j++)
            {
                _pkt[j] = 0;
            }

            _pkt[1] = this._selTargetDev;
            _pkt[2] = 0x08;
            _pkt[3] = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_KEY;
            _pkt[4] = (byte)(CLASS_KEY_CMD_LIST.KEY_CMD_ASSIGN | 0);

            // Because of the check above, this byte is at least 1.
            _pkt[5] = profile_id;
            _pkt[7] = key_id;
            _pkt[8] = fn;
            _pkt[9] = func_id;
            _pkt[10] = buf[0];
            _pkt[11] = buf[1];
            _pkt[12] = buf[2];
            _pkt[13] = buf[3];
            // The five assignment bytes are written to the same offsets that GetKeyAssign reads
            // them from.
            _pkt[14] = buf[4];

            if (CmdProcess(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0))
            {
                if ((_pkt[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        public bool GetKeyFnStatus(ref byte fn_status)
        {
            //Clear packet buffer.
            for (int j = 0; j < REPORT_SIZE; j++)
            {
                _pkt[j] = 0;
            }

            _pkt[1] = this._selTargetDev;
            _pkt[2] = 0x01;
            _pkt[3] = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_KEY;
            // KEY_CMD_FN_LOCK is 5, so byte 4 is 0x85 for the read.
            _pkt[4] = (byte)CLASS_KEY_CMD_LIST.KEY_CMD_FN_LOCK | GET_CMD;

            if (CmdProcess(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0))
            {
                if ((_pkt[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                {
                    fn_status = _pkt[7];

                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        public bool SetKeyFnStatus(byte fn_status)
        {
            //Clear packet buffer.
            for (int j = 0; j < REPORT_SIZE; j++)
            {
                _pkt[j] = 0;
            }

            _pkt[1] = this._selTargetDev;
            _pkt[2] = 0x01;
            _pkt[3] = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_KEY;
            // Write form of the fn-lock command, with the new state in byte 7.
            _pkt[4] = (byte)(CLASS_KEY_CMD_LIST.KEY_CMD_FN_LOCK );

            _pkt[7] = fn_status;

            if (CmdProcess(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0))
            {
                if ((_pkt[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                {
                    fn_status = _pkt[7];

                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }
        ///////////////////////////////////////////////////////////////////////////////////////////////
        // Private function zone
        // 
        private byte CheckSum(byte[] buffer)
        {
            // Byte addition wraps modulo 256, so the sum needs no masking while it accumulates.
            byte checksum = 0;

            // The last byte is skipped because it is the slot that receives the checksum itself.
            for (int i = 0; i < (buffer.Length - 1); i++)
            {
                // The compound assignment on a byte truncates each partial sum to 8 bits.
                checksum += buffer[i];
            }
            // The checksum byte makes the sum of all bytes except the last one come out to 0x55
            // modulo 256. For example, with bytes 0x08 and 0x12 the sum is 0x1A, so the checksum
            // is 0x55 - 0x1A = 0x3B.
            checksum = (byte)(0x55 - (checksum & 0x0FF));

            return checksum;
        }
        ///////////////////////////////////////////////////////////////////////////////////////////////
        /// Button command function.
        /// 
        /// The buf for return the id list. the max buffer size is 255.
        /// The caller need to check it.
        /// Returns the total number for current button id.
        public uint GetButtonIdList(ref byte[] buf, int buf_size)
        {
            byte total = 0;
            byte cmd_class = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_BUTTON;
            byte cmd_id = (byte)CLASS_BTN_CMD_LIST.BTN_CMD_ID_LIST;

            // Button ids use the same multi-packet read as key ids, with class 2 in byte 3.
            GetMultiPktCmd(0, cmd_class, cmd_id, ref total, ref buf, buf_size);

            // Unlike GetKeyIdList, the count is returned as announced, even when the first id byte
            // is zero.
            return total;
        }

        public bool GetButtonAttribute(byte key_id, ref byte type, ref byte purpose, ref byte programable)
        {
            //Clear packet buffer.
            for (int j = 0; j < REPORT_SIZE; j++)
            {
                _pkt[j] = 0;
            }

            _pkt[1] = this._selTargetDev;
            _pkt[2] = 0x04;
            _pkt[3] = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_BUTTON;
            // Class 2 with command 0x81; the layout matches GetKeyAttribute.
            _pkt[4] = (byte)CLASS_BTN_CMD_LIST.BTN_CMD_ATTRIBUTE | GET_CMD;

            _pkt[7] = key_id;

            if (CmdProcess(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0))
            {
                if ((_pkt[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                {
                    type = _pkt[8];
                    purpose = _pkt[9];
                    // As for keys, the reply echoes the id in byte 7 and puts the attributes in
                    // bytes 8 to 10.
                    programable = _pkt[10];

                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        public bool GetButtonDeboucne(ref byte make_time, ref byte make_mask, ref byte break_time, ref byte break_mask)
        {
            //Clear packet buffer.
            for (int j = 0; j < REPORT_SIZE; j++)
            {
                _pkt[j] = 0;
            }

            _pkt[1] = this._selTargetDev;
            _pkt[2] = 0x04;
            _pkt[3] = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_BUTTON;
            _pkt[4] = (byte)CLASS_BTN_CMD_LIST.BTN_CMD_DEBOUNCE | GET_CMD;

            if (CmdProcess(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0))
            {
                if ((_pkt[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                {
                    // Same field order as GetKeyDeboucne: make time, break time, make mask, break
                    // mask.
                    make_time = _pkt[7];
                    break_time = _pkt[8];
                    make_mask = _pkt[9];
                    break_mask = _pkt[10];

                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        public bool SetButtonDeboucne(byte make_time, byte make_mask, byte break_time, byte break_mask)
        {
            //Clear packet buffer.
            for (int j = 0; j < REPORT_SIZE; j++)
            {
                _pkt[j] = 0;
            }

            _pkt[1] = this._selTargetDev;
            _pkt[2] = 0x04;
            _pkt[3] = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_BUTTON;
            _pkt[4] = (byte)(CLASS_BTN_CMD_LIST.BTN_CMD_DEBOUNCE | 0);

            // Sent in the order GetButtonDeboucne reads it back.
            _pkt[7] = make_time;
            _pkt[8] = break_time;
            _pkt[9] = make_mask;
            _pkt[10] = break_mask;

            if (CmdProcess(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0))
            {
                if ((_pkt[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        public bool GetButtonAssign(byte profile_id, byte btn_id, byte fn, ref byte func_id, ref byte[] buf, int buf_size)
        {
            if (buf_size < 5)
                return false;

            //Clear packet buffer.
            for (int j = 0; j < REPORT_SIZE; j++)
            {
                _pkt[j] = 0;
            }

            _pkt[1] = this._selTargetDev;
            _pkt[2] = 0x08;
            _pkt[3] = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_BUTTON;
            _pkt[4] = (byte)CLASS_BTN_CMD_LIST.BTN_CMD_ASSIGN | GET_CMD;

            // Profile, button id and fn layer sit where GetKeyAssign places them.
            _pkt[5] = profile_id;
            _pkt[7] = btn_id;
            _pkt[8] = fn;

            if (CmdProcess(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0))
            {
                if ((_pkt[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                {
                    // Function id in byte 9 and five data bytes in 10 to 14, as for keys.
                    func_id = _pkt[9];

                    buf[0] = _pkt[10];
                    buf[1] = _pkt[11];
                    buf[2] = _pkt[12];
                    buf[3] = _pkt[13];
                    buf[4] = _pkt[14];

                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        public bool SetButtonAssign(byte profile_id, byte button_id, byte fn, byte func_id, byte[] buf, int buf_size)
        {
            if (buf_size < 5)
                return false;

            // The buffer is cleared before the profile check, so a profile-0 call still zeroes
            // _pkt.
            for (int j = 0; j < REPORT_SIZE; j++)
            {
                _pkt[j] = 0;
            }

            // Profile 0 returns true at once, and nothing is sent to the device.
            if (profile_id < 1)
            {
                return true;
            }

            _pkt[1] = this._selTargetDev;
            _pkt[2] = 0x08;
            _pkt[3] = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_BUTTON;
            _pkt[4] = (byte)(CLASS_BTN_CMD_LIST.BTN_CMD_ASSIGN | 0);

            // Only profiles 1 and up reach this point.
            _pkt[5] = profile_id;
            _pkt[7] = button_id;
            _pkt[8] = fn;
            _pkt[9] = func_id;
            _pkt[10] = buf[0];
            _pkt[11] = buf[1];
            _pkt[12] = buf[2];
            _pkt[13] = buf[3];
            // Same five parameter offsets as SetKeyAssign.
            _pkt[14] = buf[4];

            // A 20 ms wait (30 ms in total, with the fixed extra) comes before the reply is read.
            if (CmdProcess(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 20))
            {
                if ((_pkt[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        ///////////////////////////////////////////////////////////////////////////////////////////////
        /// Lighting command function.
        /// 
        /// The buf for return the id list. the max buffer size is 255.
        /// The caller need to check it.
        /// Returns the total number for current LED id.
        public uint GetLedIdList(ref byte[] buf, int buf_size)
        {
            byte total = 0;
            byte cmd_class = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_LIGHTING;
            byte cmd_id = (byte)CLASS_LIGHTING_CMD_LIST.LED_CMD_ID_LIST;

            // Region ids come back one per byte through the multi-packet read, with class 3 in
            // byte 3.
            GetMultiPktCmd(0, cmd_class, cmd_id, ref total, ref buf, buf_size);

            return total;
        }

        public bool GetLedAttribute(byte led_id, out byte type, out byte fps, out byte matrix_x, out byte matrix_y, out List<byte> eff_list)
        {
            // The out values are set before any exchange, so every failure path returns zeros and
            // an empty effect list.
            type = fps = matrix_x = matrix_y = 0;
            eff_list = new List<byte>();
            //Clear packet buffer.
            for (int j = 0; j < REPORT_SIZE; j++)
            {
                _pkt[j] = 0;
            }

            _pkt[1] = this._selTargetDev;
            // The request carries only the LED id; the reply is longer than this length byte.
            _pkt[2] = 0x01;
            _pkt[3] = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_LIGHTING;
            _pkt[4] = (byte)CLASS_LIGHTING_CMD_LIST.LED_CMD_ATTRIBUTE | GET_CMD;

            _pkt[7] = led_id;

            if (CmdProcess(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0))
            {
                if ((_pkt[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                {
                    // Region type, frame rate and the matrix width and height follow the echoed
                    // LED id.
                    type = _pkt[8];
                    fps = _pkt[9];
                    matrix_x = _pkt[10];
                    matrix_y = _pkt[11];
                    eff_list.Clear();
                    // Byte 12 is the number of effect ids, and they follow from byte 13.
                    for (int i = 0; i < _pkt[12]; i++)
                    {
                        // The effect ids are read from byte 13 onward, so a count above 52 would
                        // index past byte 64.
                        eff_list.Add(_pkt[13 + i]);
                    }


                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        public bool GetLedEffect(byte profile_id, byte led_id, ref byte efx_id, ref byte flag, ref byte speed, ref List<byte> color_list)
        {
            //Clear packet buffer.
            for (int j = 0; j < REPORT_SIZE; j++)
            {
                _pkt[j] = 0;
            }

            _pkt[1] = this._selTargetDev;
            _pkt[2] = 0x01;
            _pkt[3] = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_LIGHTING;
            // Class 3 with LED_CMD_EFFECT (2), so byte 4 is 0x82.
            _pkt[4] = (byte)CLASS_LIGHTING_CMD_LIST.LED_CMD_EFFECT | GET_CMD;

            // The effect is looked up per profile and per LED region.
            _pkt[5] = profile_id;
            _pkt[7] = led_id;

            if (CmdProcess(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0))
            {
                if ((_pkt[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                {
                    // Effect id, flag and speed come back in bytes 8 to 10, after the echoed LED
                    // id.
                    efx_id = _pkt[8];
                    flag = _pkt[9];
                    speed = _pkt[10];
                    // The list is cleared only on a ready reply, so on failure it keeps its
                    // earlier contents.
                    color_list.Clear();
                    // Byte 11 is the color count. Each color occupies 3 bytes, R, G and B,
                    // starting at byte 12.
                    for (int i = 0; i < _pkt[11]; i++)
                    {
                        // The list is flat, R, G, B, R, G, B, so n colours give 3n entries, the
                        // form SetLedEffect takes back.
                        color_list.Add(_pkt[12 + i * 3]);
                        color_list.Add(_pkt[12 + i * 3 + 1]);
                        color_list.Add(_pkt[12 + i * 3 + 2]);
                    }
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }            
        }

        public bool SetLedEffect(byte profile_id, byte led_id, byte efx_id, byte flag, byte speed, List<byte> color_list)
        {
            // The color list is taken as R,G,B triples. Any count that is not a multiple of 3 is
            // truncated in len but still copied whole.
            byte len = (byte)(color_list.Count / 3);

            // At most 5 colors of 3 bytes each are allowed. The request length is 5 header bytes
            // plus the color bytes, for example 5 + 15 = 20 for five colors.
            if (len > 5)    // max = 5
                return false;

            for (int j = 0; j < REPORT_SIZE; j++)
            {
                _pkt[j] = 0;
            }

            _pkt[1] = this._selTargetDev;
            // The length byte is written once the colour count is known, further down.
            _pkt[3] = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_LIGHTING;
            _pkt[4] = (byte)(CLASS_LIGHTING_CMD_LIST.LED_CMD_EFFECT | 0);

            _pkt[5] = profile_id;
            _pkt[7] = led_id;
            _pkt[8] = efx_id;
            _pkt[9] = flag;
            _pkt[10] = speed;
            // The colour count, not the byte count, goes in byte 11.
            _pkt[11] = len;

            for (int i = 0; i < color_list.Count; i++)
            {
                // Colour bytes start at offset 12 in the flat R, G, B order GetLedEffect reads.
                _pkt[12 + i] = color_list[i];
            }

            _pkt[2] = (byte)(5 + color_list.Count);             // expected bRequest

            if (CmdProcess(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0))
            {
                if ((_pkt[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        public bool GetLedBrigtness(byte profile_id, byte led_id, ref byte lvl)
        {
            //Clear packet buffer.
            for (int j = 0; j < REPORT_SIZE; j++)
            {
                _pkt[j] = 0;
            }

            _pkt[1] = this._selTargetDev;
            _pkt[2] = 0x02;
            _pkt[3] = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_LIGHTING;
            // LED_CMD_BRIGHTNESS is 3, so byte 4 is 0x83.
            _pkt[4] = (byte)CLASS_LIGHTING_CMD_LIST.LED_CMD_BRIGHTNESS | GET_CMD;

            _pkt[5] = profile_id;
            _pkt[7] = led_id;

            if (CmdProcess(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0))
            {
                if ((_pkt[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                {
                    // The level follows the echoed LED id.
                    lvl = _pkt[8];
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        public bool SetLedBrigtness(byte profile_id, byte led_id, byte lvl)
        {
            //Clear packet buffer.
            for (int j = 0; j < REPORT_SIZE; j++)
            {
                _pkt[j] = 0;
            }

            _pkt[1] = this._selTargetDev;
            _pkt[2] = 0x02;
            _pkt[3] = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_LIGHTING;
            // Write form (3) of the brightness command.
            _pkt[4] = (byte)(CLASS_LIGHTING_CMD_LIST.LED_CMD_BRIGHTNESS);

            _pkt[5] = profile_id;
            _pkt[7] = led_id;
            // The level goes in byte 8, where GetLedBrigtness reads it back.
            _pkt[8] = lvl;

            if (CmdProcess(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0))
            {
                if ((_pkt[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        public bool SetLedFrame(ref byte[] buf, int buf_size)
        {
            // too large for one report
            if(buf_size > (REPORT_SIZE - (6 + 1)))
            {
                // At most 58 bytes fit from offset 7: 65 - (6 + 1) = 58, so buf_size 58 passes and
                // 59 is refused.
                return false;
            }

            for (int j = 0; j < REPORT_SIZE; j++)
            {
                _pkt[j] = 0;
            }

            _pkt[1] = this._selTargetDev;
            // The length byte equals buf_size, so the caller's buffer carries the whole frame
            // payload as is.
            _pkt[2] = (byte)buf_size;
            _pkt[3] = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_LIGHTING;
            _pkt[4] = (byte)(CLASS_LIGHTING_CMD_LIST.LED_CMD_FRAME | 0);

            for (int i = 0; i < buf_size; i++)
            {
                // buf is copied byte for byte from offset 7, with no colour layout imposed here.
                _pkt[7 + i] = buf[i];
            }

            // The frame goes out with CmdSet, so no reply is read and no status is checked.
            if (CmdSet(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0))
            {
                return true;
            }
            return false;
        }

        /// <param name="region_id"></param>
        /// <param name="matrix">set target LED's RGB matrix</param>
        /// <param name="m_X">matrix x axis</param>
        /// <param name="m_Y">matrix y axis</param>
        public bool SetLedFrameByRow(byte region_id, System.Windows.Media.Color[,] matrix, byte m_X, byte m_Y)
        {
            // An empty matrix or a zero dimension is refused before anything is sent.
            if (matrix.Length == 0 || m_X == 0 || m_Y == 0)
                return false;
            
            int x_pos;
            int size;
            // Sixteen LEDs per packet put the colours in bytes 12 to 59.
            int MAX_SIZE = 16;
            int length;
            byte flag = 0x01;   //bFlag, for set color

            // Columns are sent in order of x, and each column in ascending runs of rows.
            for (x_pos = 0; x_pos < m_X; x_pos++)
            {
                
                // Each column starts again at row 0.
                size = 0;
                // Each column is sent in runs of at most 16 rows. For example, m_Y = 20 gives rows
                // 0-15 and then rows 16-19. The length byte is 6 plus 3 bytes per LED.
                while (size < m_Y)
                {
                    if ((m_Y - size) > MAX_SIZE)
                    {
                        length = MAX_SIZE;
                    }
                    else
                    {
                        length = m_Y - size;

                        // Bit 0x80 marks the final run of the last column. Because flag is never
                        // reset, it stays set for any later packets.
                        if ((m_X - 1) == x_pos)
                        {
                            flag |= 0x80; // last flag
                        }
                    }

                    //Clear packet buffer.
                    for (int j = 0; j < REPORT_SIZE; j++)
                    {
                        _pkt[j] = 0;
                    }

                    // The header is rebuilt on each pass because the packet was cleared.
                    _pkt[1] = this._selTargetDev;
                    _pkt[3] = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_LIGHTING;
                    _pkt[4] = (byte)(CLASS_LIGHTING_CMD_LIST.LED_CMD_FRAME | 0);

                    // Byte 7 names the region; bytes 9 to 11 say which column and which inclusive
                    // row range this packet covers.
                    _pkt[7] = region_id;
                    _pkt[8] = flag;
                    _pkt[9] = (byte)x_pos;          // x index (position)
                    _pkt[10] = (byte)size;          // y start
                    // The end row is inclusive: start 16 with length 4 gives 19.
                    _pkt[11] = (byte)(size + length - 1);     // y end

                    for (int i = 0; i < length; i++)
                    {
                        // Three bytes per LED, in R, G, B order. With 16 LEDs the last byte lands
                        // at index 59.
                        _pkt[12 + i * 3] = matrix[x_pos, size + i].R;
                        _pkt[12 + i * 3 + 1] = matrix[x_pos, size + i].G;
                        _pkt[12 + i * 3 + 2] = matrix[x_pos, size + i].B;
                    }

                    // For a full run of 16 the length is 6 + 48 = 54. The 6 counts the bytes from
                    // 7 to 11 plus the count byte position.
                    _pkt[2] = (byte)(6 + length * 3);     // expected bRequest

                    // A failing packet ends the call; packets already sent for earlier columns
                    // stay sent.
                    if (!CmdSet(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0))
                    {
                        return false;
                    }
                    // Moves to the next run of the same column.
                    size += length;
                }
            }

            return true;
        }


        /// <param name="region_id"></param>
        /// <param name="matrix">set target LED's RGB matrix</param>
        /// <param name="m_X">matrix x axis</param>
        /// <param name="m_Y">matrix y axis</param>
        public bool SetLedFrame(byte region_id, System.Windows.Media.Color[,] matrix, byte m_X, byte m_Y)
        {
            // Same guard as SetLedFrameByRow: nothing is sent for an empty matrix.
            if (matrix.Length == 0 || m_X == 0 || m_Y == 0)
                return false;
            int size, length;   // m_Y 可能 > 16of MAX_SIZE
            // Starts at 1, and the final run of the last column adds 0x80.
            byte flag = 1;      // bFlag
            // The loops mirror SetLedFrameByRow, with BLOCK_SIZE in place of the local 16.
            for (int x_pos = 0; x_pos < m_X; x_pos++)
            {
                size = 0;
                while (size < m_Y)
                {
                    // This splits each column into runs of BLOCK_SIZE rows, in the same way as the
                    // row-based sender.
                    if ((m_Y - size) > BLOCK_SIZE)
                    {
                        length = BLOCK_SIZE;
                    }
                    else
                    {
                        length = m_Y - size;

                        if ((m_X - 1) == x_pos)
                        {
                            flag |= 0x80; // last flag
                        }
                    }

                    // A fresh buffer is used for each packet, so the shared _pkt is left
                    // untouched.
                    byte[] buf = new byte[REPORT_SIZE];
                    // Byte 0 stays zero so FillReportHeader inserts the class-wide report id.
                    buf[1] = this._selTargetDev;
                    buf[3] = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_LIGHTING;
                    buf[4] = (byte)(CLASS_LIGHTING_CMD_LIST.LED_CMD_FRAME | 0);
                    buf[7] = region_id;
                    buf[8] = flag;
                    buf[9] = (byte)x_pos;               // x index (position)
                    buf[10] = (byte)size;                // y start
                    // Inclusive end row, as in SetLedFrameByRow.
                    buf[11] = (byte)(size + length - 1); // y end

                    for (int i = 0; i < length; i++)
                    {
                        buf[12 + i * 3] = matrix[x_pos, size + i].R;
                        buf[12 + i * 3 + 1] = matrix[x_pos, size + i].G;
                        buf[12 + i * 3 + 2] = matrix[x_pos, size + i].B;
                    }

                    // Same length formula as the row-based sender: 6 plus 3 bytes per LED.
                    buf[2] = (byte)(6 + length * 3); // byte bReqLeorgth

                    // Each packet is written without a reply. The first failure returns false and
                    // leaves the rest of the frame unsent.
                    if (!CmdSet(ref buf, TgUsbHidDevice.REPORT_SIZE, 0))
                    {
                        return false;
                    }
                    // Advances to the next run of rows in this column.
                    size += length;
                }
            }
            return true;
        }


        /// <param name="region_id"></param>
        /// <param name="matrix">set target LED's RGB matrix</param>
        /// <param name="m_X">matrix x axis</param>
        /// <param name="m_Y">matrix y axis</param>
        public bool SetLedFrameSingle(byte region_id, System.Windows.Media.Color[,] matrix, byte m_X, byte m_Y)
        {
            // Same guard and packet loop as SetLedFrameByRow.
            if (matrix.Length == 0 || m_X == 0 || m_Y == 0)
                return false;
            
            int x_pos;
            int size;
            int MAX_SIZE = 16;
            int length;
            byte flag = 0x01;   //bFlag, for set color

            // Columns and runs of rows are walked exactly as in the row-based sender.
            for (x_pos = 0; x_pos < m_X; x_pos++)
            {
                
                size = 0;
                while (size < m_Y)
                {
                    if ((m_Y - size) > MAX_SIZE)
                    {
                        length = MAX_SIZE;
                    }
                    else
                    {
                        length = m_Y - size;

                        if ((m_X - 1) == x_pos)
                        {
                            flag |= 0x80; // last flag
                        }
                    }

                    //Clear packet buffer.
                    for (int j = 0; j < REPORT_SIZE; j++)
                    {
                        _pkt[j] = 0;
                    }

                    _pkt[1] = this._selTargetDev;
                    _pkt[3] = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_LIGHTING;
                    _pkt[4] = (byte)(CLASS_LIGHTING_CMD_LIST.LED_CMD_FRAME | 0);

                    _pkt[7] = region_id;
                    _pkt[8] = flag;
                    _pkt[9] = (byte)x_pos;          // x index (position)
                    _pkt[10] = (byte)size;          // y start
                    // Same inclusive row range as the other frame senders.
                    _pkt[11] = (byte)(size + length - 1);     // y end

                    for (int i = 0; i < length; i++)
                    {
                        // Only the red value of each LED is placed here, one byte per LED, while
                        // the length byte still counts 3 bytes per LED.
                        _pkt[12 + i] = matrix[x_pos, size + i].R;
                    }

                    _pkt[2] = (byte)(6 + length * 3);     // expected bRequest

                    // Write only; the first failed packet ends the frame.
                    if (!CmdSet(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0))
                    {
                        return false;
                    }
                    size += length;
                }
            }

            return true;
        }


        /// <param name="region_id"></param>
        /// <param name="matrix">set target LED's RGB matrix</param>
        /// <param name="m_X">matrix x axis</param>
        /// <param name="m_Y">matrix y axis</param>
        public bool SetLedFrameAll(byte region_id, System.Windows.Media.Color[,] matrix, byte m_X, byte m_Y, int delay = 0)
        {
            if (matrix.Length == 0 || m_X == 0 || m_Y == 0)
                return false;

            // The mode value 0x03 selects a single fill color, the color of the first cell.
            byte fd_value = 0x03;
            //Clear packet buffer.
            for (int j = 0; j < REPORT_SIZE; j++)
            {
                // A single packet is built, so this clear runs once per call.
                _pkt[j] = 0;
            }

            _pkt[1] = this._selTargetDev;
            _pkt[3] = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_LIGHTING;
            _pkt[4] = (byte)(CLASS_LIGHTING_CMD_LIST.LED_CMD_FRAME | 0);

            _pkt[7] = region_id;
            // Bytes 9 to 11 carry one colour for the whole region, in place of the column and row
            // fields used by the other frame senders.
            _pkt[8] = fd_value;

            //color
            _pkt[9] = matrix[0, 0].R;
            // Only cell [0, 0] is read; the rest of the matrix does not affect what is sent.
            _pkt[10] = matrix[0, 0].G;
            _pkt[11] = matrix[0, 0].B;

            if (!CmdSet(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0))
            {
                return false;
            }

            // Reaching here means only that the write succeeded; no reply is read.
            return true;
        }

        public bool GetLedCal(byte led_id, ref byte cal_r, ref byte cal_g, ref byte cal_b)
        {
            //Clear packet buffer.
            for (int j = 0; j < REPORT_SIZE; j++)
            {
                _pkt[j] = 0;
            }

            _pkt[1] = this._selTargetDev;
            _pkt[2] = 0x04;
            _pkt[3] = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_LIGHTING;
            // LED_CMD_CAL_DATA is 5, so byte 4 is 0x85. Calibration is per LED and has no profile.
            _pkt[4] = (byte)CLASS_LIGHTING_CMD_LIST.LED_CMD_CAL_DATA | GET_CMD;

            _pkt[7] = led_id;

            if (CmdProcess(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0))
            {
                if ((_pkt[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                {
                    // The three calibration bytes follow the echoed LED id in R, G, B order.
                    cal_r = _pkt[8];
                    cal_g = _pkt[9];
                    cal_b = _pkt[10];

                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        public bool SetLedCal(byte led_id, byte cal_r, byte cal_g, byte cal_b)
        {
            //Clear packet buffer.
            for (int j = 0; j < REPORT_SIZE; j++)
            {
                _pkt[j] = 0;
            }

            _pkt[1] = this._selTargetDev;
            _pkt[2] = 0x04;
            _pkt[3] = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_LIGHTING;
            _pkt[4] = (byte)(CLASS_LIGHTING_CMD_LIST.LED_CMD_CAL_DATA | 0);

            _pkt[7] = led_id;
            // Written in the same R, G, B order that GetLedCal reads.
            _pkt[8] = cal_r;
            _pkt[9] = cal_g;
            _pkt[10] = cal_b;

            if (CmdProcess(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0))
            {
                if ((_pkt[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        public bool GetLedChargeIndicatorCtrl(byte profile_id, byte led_id, ref byte charge_indicator)
        {
            //Clear packet buffer.
            for (int j = 0; j < REPORT_SIZE; j++)
            {
                _pkt[j] = 0;
            }

            _pkt[1] = this._selTargetDev;
            _pkt[2] = 0x02;
            _pkt[3] = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_LIGHTING;
            // LED_CMD_CHARGE_CTRL is 6, so byte 4 is 0x86. This value is stored per profile and
            // per LED.
            _pkt[4] = (byte)CLASS_LIGHTING_CMD_LIST.LED_CMD_CHARGE_CTRL | GET_CMD;

            _pkt[5] = profile_id;
            _pkt[7] = led_id;

            if (CmdProcess(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0))
            {
                if ((_pkt[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                {
                    // The indicator setting follows the echoed LED id.
                    charge_indicator = _pkt[8];

                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        public bool SetLedChargeIndicatorCtrl(byte profile_id, byte led_id, byte charge_indicator)
        {
            //Clear packet buffer.
            for (int j = 0; j < REPORT_SIZE; j++)
            {
                _pkt[j] = 0;
            }

            _pkt[1] = this._selTargetDev;
            _pkt[2] = 0x02;
            _pkt[3] = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_LIGHTING;
            _pkt[4] = (byte)(CLASS_LIGHTING_CMD_LIST.LED_CMD_CHARGE_CTRL);

            _pkt[5] = profile_id;
            _pkt[7] = led_id;
            // The setting goes in byte 8, where GetLedChargeIndicatorCtrl finds it.
            _pkt[8] = charge_indicator;


            if (CmdProcess(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0))
            {
                if ((_pkt[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        ////////////////////////////////////////////////////////////////////////////////////////////////
        // Sensor command function.
        // 
        public bool GetSensorAttribute(ref byte sensor_id, ref byte mode_id, ref uint dpi_max, ref byte dpi_step, ref bool support_lfited)
        {
            //Clear packet buffer.
            for (int j = 0; j < REPORT_SIZE; j++)
            {
                _pkt[j] = 0;
            }

            _pkt[1] = this._selTargetDev;
            _pkt[2] = 0x06;
            _pkt[3] = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_SENSOR;
            // Class 4 with command 0, so byte 4 is 0x80.
            _pkt[4] = (byte)CLASS_SENSOR_CMD_LIST.SNR_CMD_ATTRIBUTE | GET_CMD;

            if (CmdProcess(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0))
            {
                if ((_pkt[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                {
                    // The reply starts with the sensor id and its mode id; the sensor id is what
                    // the DPI and lifted commands take next.
                    sensor_id = _pkt[7];
                    mode_id = _pkt[8];
                    // Values are big-endian 16-bit. For example, 0x0C,0x80 gives 3200.
                    dpi_max = (uint)((_pkt[9] << 8) | _pkt[10]);
                    // The DPI step is a single byte after the 16-bit maximum.
                    dpi_step = _pkt[11];
                    // Any non-zero byte counts as lift-off support.
                    support_lfited = (_pkt[12] == 0) ? false : true;

                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        public bool GetSensorStatus(byte sensor_id, ref byte lifted_status)
        {
            //Clear packet buffer.
            for (int j = 0; j < REPORT_SIZE; j++)
            {
                _pkt[j] = 0;
            }

            _pkt[1] = this._selTargetDev;
            _pkt[2] = 0x02;
            _pkt[3] = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_SENSOR;
            // SNR_CMD_STATUS is 1, so byte 4 is 0x81.
            _pkt[4] = (byte)CLASS_SENSOR_CMD_LIST.SNR_CMD_STATUS | GET_CMD;

            _pkt[7] = sensor_id;

            if (CmdProcess(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0))
            {
                if ((_pkt[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                {
                    // The lift status follows the echoed sensor id.
                    lifted_status = _pkt[8];

                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        public bool GetSensorLiftedIndicatorCtrl(byte profile_id, byte sensor_id, ref byte lifted_indicator_ctrl)
        {
            //Clear packet buffer.
            for (int j = 0; j < REPORT_SIZE; j++)
            {
                _pkt[j] = 0;
            }

            _pkt[1] = this._selTargetDev;
            _pkt[2] = 0x02;
            _pkt[3] = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_SENSOR;
            // SNR_CMD_LIFTED_INDCATOR_CTRL is 2, so byte 4 is 0x82; the value is per profile.
            _pkt[4] = (byte)CLASS_SENSOR_CMD_LIST.SNR_CMD_LIFTED_INDCATOR_CTRL | GET_CMD;

            _pkt[5] = profile_id;
            _pkt[7] = sensor_id;

            if (CmdProcess(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0))
            {
                if ((_pkt[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                {
                    // The setting follows the echoed sensor id in byte 7.
                    lifted_indicator_ctrl = _pkt[8];

                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        public bool SetSensorLiftedIndicatorCtrl(byte profile_id, byte sensor_id, byte lifted_indicator_ctrl)
        {
            //Clear packet buffer.
            for (int j = 0; j < REPORT_SIZE; j++)
            {
                _pkt[j] = 0;
            }

            _pkt[1] = this._selTargetDev;
            _pkt[2] = 0x02;
            _pkt[3] = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_SENSOR;
            _pkt[4] = (byte)(CLASS_SENSOR_CMD_LIST.SNR_CMD_LIFTED_INDCATOR_CTRL | 0);

            _pkt[5] = profile_id;
            _pkt[7] = sensor_id;
            // Byte 8 is where the matching read takes the value back.
            _pkt[8] = lifted_indicator_ctrl;

            if (CmdProcess(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0))
            {
                if ((_pkt[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        public bool GetSensorLiftedSetting(byte profile_id, byte sensor_id, ref byte distance)
        {
            //Clear packet buffer.
            for (int j = 0; j < REPORT_SIZE; j++)
            {
                _pkt[j] = 0;
            }

            _pkt[1] = this._selTargetDev;
            _pkt[2] = 0x02;
            _pkt[3] = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_SENSOR;
            // SNR_CMD_LIFTED_SETTING is 6, so byte 4 is 0x86.
            _pkt[4] = (byte)CLASS_SENSOR_CMD_LIST.SNR_CMD_LIFTED_SETTING | GET_CMD;

            _pkt[5] = profile_id;
            _pkt[7] = sensor_id;

            if (CmdProcess(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0))
            {
                if ((_pkt[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                {
                    // The distance follows the echoed sensor id.
                    distance = _pkt[8];

                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        public bool SetSensorLiftedSetting(byte profile_id, byte sensor_id, byte distance)
        {
            //Clear packet buffer.
            for (int j = 0; j < REPORT_SIZE; j++)
            {
                _pkt[j] = 0;
            }

            _pkt[1] = this._selTargetDev;
            _pkt[2] = 0x02;
            _pkt[3] = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_SENSOR;
            _pkt[4] = (byte)(CLASS_SENSOR_CMD_LIST.SNR_CMD_LIFTED_SETTING | 0);

            _pkt[5] = profile_id;
            _pkt[7] = sensor_id;
            // Same offset as the read, so the two methods mirror each other.
            _pkt[8] = distance;

            if (CmdProcess(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0))
            {
                if ((_pkt[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        public bool GetSensorLiftedSettingV2(byte sensor_id, byte mode, ref byte distanceL, ref byte distanceH, ref byte[] data)
        {
            //Clear packet buffer.
            for (int j = 0; j < REPORT_SIZE; j++)
            {
                _pkt[j] = 0;
            }

            _pkt[1] = this._selTargetDev;
            // Four fixed bytes (sensor, mode, low and high distance) plus the caller's extra data.
            // For example, 8 data bytes give a length of 12.
            _pkt[2] = (byte)(data.Length + 4);
            _pkt[3] = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_SENSOR;
            // SNR_CMD_LIFTED_SETTING_V2 is 8, so byte 4 is 0x88.
            _pkt[4] = (byte)CLASS_SENSOR_CMD_LIST.SNR_CMD_LIFTED_SETTING_V2 | GET_CMD;

            _pkt[7] = sensor_id;
            _pkt[8] = mode;

            if (CmdProcess(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0))
            {
                if ((_pkt[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                {
                    // The low and high distance bytes come back separately; no combined value is
                    // formed here.
                    distanceL = _pkt[9];
                    distanceH = _pkt[10];

                    // Any reply bytes from offset 11 onward fill data. An empty data array reads
                    // only the two distance bytes.
                    if(data.Length > 0)
                        Buffer.BlockCopy(_pkt, 11, data, 0, data.Length);

                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        public bool SetSensorLiftedSettingV2(byte sensor_id, byte mode, byte distanceL, byte distanceH, byte[] data)
        {
            //Clear packet buffer.
            for (int j = 0; j < REPORT_SIZE; j++)
            {
                _pkt[j] = 0;
            }

            _pkt[1] = this._selTargetDev;
            _pkt[2] = (byte)(data.Length + 4);
            _pkt[3] = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_SENSOR;
            // Write form (8) of the V2 lift setting.
            _pkt[4] = (byte)(CLASS_SENSOR_CMD_LIST.SNR_CMD_LIFTED_SETTING_V2 );

            _pkt[7] = sensor_id;
            _pkt[8] = mode;
            _pkt[9] = distanceL;
            _pkt[10] = distanceH;

            // Mode 0 sends only the distances, and any extra data is left out.
            if (mode != 0 && data.Length > 0)
            {
                // The extra data starts at byte 11, right after the two distance bytes, and must
                // fit within byte 64.
                System.Buffer.BlockCopy(data, 0, _pkt, 11, data.Length);
            }

            if (CmdProcess(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0))
            {
                if ((_pkt[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        public bool GetSensorManualCalibration(byte sensor_id, byte stage, ref byte[] data)
        {
            //Clear packet buffer.
            for (int j = 0; j < REPORT_SIZE; j++)
            {
                _pkt[j] = 0;
            }

            _pkt[1] = this._selTargetDev;
            // Two fixed bytes (sensor and stage) plus the calibration data.
            _pkt[2] = (byte)(data.Length + 2);
            _pkt[3] = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_SENSOR;
            // SNR_CMD_MANUAL_CALIBRATION is 7, so byte 4 is 0x87.
            _pkt[4] = (byte)CLASS_SENSOR_CMD_LIST.SNR_CMD_MANUAL_CALIBRATION | GET_CMD;

            _pkt[7] = sensor_id;
            _pkt[8] = stage;

            if (CmdProcess(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0))
            {
                if ((_pkt[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                {
                    // The calibration data starts at byte 9, so data can be at most 56 bytes long;
                    // a longer array makes BlockCopy throw.
                    Buffer.BlockCopy(_pkt, 9, data, 0, data.Length);

                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        public bool SetSensorManualCalibration(byte sensor_id, byte stage, byte[] data)
        {
            //Clear packet buffer.
            for (int j = 0; j < REPORT_SIZE; j++)
            {
                _pkt[j] = 0;
            }

            _pkt[1] = this._selTargetDev;
            _pkt[2] = (byte)(data.Length + 2);
            _pkt[3] = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_SENSOR;
            _pkt[4] = (byte)(CLASS_SENSOR_CMD_LIST.SNR_CMD_MANUAL_CALIBRATION);

            _pkt[7] = sensor_id;
            _pkt[8] = stage;

            // The same 56-byte limit holds on write, with the data placed at byte 9.
            Buffer.BlockCopy(data, 0, _pkt, 9, data.Length);

            if (CmdProcess(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0))
            {
                if ((_pkt[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        public bool GetSensorDpiCfg(byte profile_id, byte sensor_id, ref byte active_stage, ref List<int> stage_list)
        {
            //Clear packet buffer.
            for (int j = 0; j < REPORT_SIZE; j++)
            {
                _pkt[j] = 0;
            }

            _pkt[1] = this._selTargetDev;
            // The length byte is a fixed 29 whatever the stage count.
            _pkt[2] = 29;
            _pkt[3] = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_SENSOR;
            // SNR_CMD_DPI_CFG is 3, so byte 4 is 0x83; the configuration is per profile and
            // sensor.
            _pkt[4] = (byte)CLASS_SENSOR_CMD_LIST.SNR_CMD_DPI_CFG | GET_CMD;

            _pkt[5] = profile_id;
            _pkt[7] = sensor_id;

            if (CmdProcess(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0))
            {
                if ((_pkt[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                {
                    // The reply has the stage count in byte 8 and the active stage in byte 9,
                    // before the stage values.
                    active_stage = _pkt[9];

                    // The list is cleared only after a ready reply, so failures keep the caller's
                    // old stages.
                    stage_list.Clear();

                    // Byte 8 is the stage count. Each stage is 4 bytes, X high, X low, Y high and
                    // Y low, so stage_list holds X and Y alternately.
                    for (int i = 0; i < _pkt[8]; i++)
                    {
                        // Each axis is big-endian, for example 0x03, 0x20 gives 800.
                        int dpi_x = (_pkt[10 + i * 4] << 8) | _pkt[10 + i * 4 + 1];
                        int dpi_y = (_pkt[10 + i * 4 + 2] << 8) | _pkt[10 + i * 4 + 3];

                        stage_list.Add(dpi_x);
                        stage_list.Add(dpi_y);
                    }

                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        public bool SetSensorDpiCfg(byte profile_id, byte sensor_id, byte active_stage, List<int> stage_list)
        {
            // stage_list holds X,Y pairs, with at most 7 stages. Each value is written as 2
            // big-endian bytes, starting at byte 10.
            int len = stage_list.Count / 2;
            
            if (len > 7)
                return false;
            //Clear packet buffer.
            for (int j = 0; j < REPORT_SIZE; j++)
            {
                _pkt[j] = 0;
            }

            _pkt[1] = this._selTargetDev;
            _pkt[2] = 29;
            _pkt[3] = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_SENSOR;
            _pkt[4] = (byte)(CLASS_SENSOR_CMD_LIST.SNR_CMD_DPI_CFG | 0);

            _pkt[5] = profile_id;
            _pkt[7] = sensor_id;
            // The stage count written is Count / 2, so an odd trailing entry is not counted but is
            // still written by the loop below.
            _pkt[8] = (byte)len;
            _pkt[9] = active_stage;

            for (int i = 0; i < stage_list.Count; i++)
            {
                // Each value takes two big-endian bytes, for example 1600 is 0x06, 0x40. Fourteen
                // entries end at byte 37.
                _pkt[10 + i * 2] = (byte)(stage_list[i] >> 8);
                _pkt[10 + i * 2 + 1] = (byte)(stage_list[i]);
            }

            if (CmdProcess(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0))
            {
                if ((_pkt[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        public bool GetSensorDpiActive(byte profile_id, byte sensor_id, ref int dpi_x, ref int dpi_y)
        {
            //Clear packet buffer.
            for (int j = 0; j < REPORT_SIZE; j++)
            {
                _pkt[j] = 0;
            }

            _pkt[1] = this._selTargetDev;
            _pkt[2] = 0x05;
            _pkt[3] = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_SENSOR;
            // SNR_CMD_DPI_ACTIVE is 4, so byte 4 is 0x84.
            _pkt[4] = (byte)CLASS_SENSOR_CMD_LIST.SNR_CMD_DPI_ACTIVE | GET_CMD;

            _pkt[5] = profile_id;
            _pkt[7] = sensor_id;

            if (CmdProcess(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0))
            {
                if ((_pkt[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                {
                    // The active DPI comes back as two big-endian 16-bit values, X then Y.
                    dpi_x = (_pkt[8] << 8) | _pkt[9];
                    dpi_y = (_pkt[10] << 8) | _pkt[11];
                }
            
                return true;
                
            }

            return false;

        }
       
        /// <summary>
        /// Same request as SetSensorDpiActive, but sent through CmdProcess, so the reply is read
        /// and the READY status is required.
        /// </summary>
        public bool SetGetSensorDpiActive(byte profile_id, byte sensor_id, int dpi_x, int dpi_y)
        {
            //Clear packet buffer.
            for (int j = 0; j < REPORT_SIZE; j++)
            {
                _pkt[j] = 0;
            }

            _pkt[1] = this._selTargetDev;
            _pkt[2] = 0x05;
            _pkt[3] = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_SENSOR;
            _pkt[4] = (byte)(CLASS_SENSOR_CMD_LIST.SNR_CMD_DPI_ACTIVE );

            _pkt[5] = profile_id;
            _pkt[7] = sensor_id;
            // Each axis is split big-endian, for example 1600 becomes 0x06, 0x40.
            _pkt[8] = (byte)(dpi_x >> 8);
            _pkt[9] = (byte)(dpi_x);
            _pkt[10] = (byte)(dpi_y >> 8);
            _pkt[11] = (byte)(dpi_y);

            if (CmdProcess(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0))
            {
                if ((_pkt[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        public bool SetSensorDpiActive(byte profile_id, byte sensor_id, int dpi_x, int dpi_y)
        {
            //Clear packet buffer.
            for (int j = 0; j < REPORT_SIZE; j++)
            {
                _pkt[j] = 0;
            }

            _pkt[1] = this._selTargetDev;
            _pkt[2] = 0x05;
            _pkt[3] = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_SENSOR;
            _pkt[4] = (byte)(CLASS_SENSOR_CMD_LIST.SNR_CMD_DPI_ACTIVE );

            _pkt[5] = profile_id;
            _pkt[7] = sensor_id;
            // The same big-endian X, Y layout as the read.
            _pkt[8] = (byte)(dpi_x >> 8);
            _pkt[9] = (byte)(dpi_x);
            _pkt[10] = (byte)(dpi_y >> 8);
            _pkt[11] = (byte)(dpi_y);

            // This is sent without reading a reply, so no firmware status is checked.
            if (CmdSet(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0))
            {
                return true;
            }

            return false;
        }

        public bool SetSensorDpiTemporary(byte profile_id, byte sensor_id, int dpi_x, int dpi_y)
        {
            //Clear packet buffer.
            for (int j = 0; j < REPORT_SIZE; j++)
            {
                _pkt[j] = 0;
            }

            _pkt[1] = this._selTargetDev;
            _pkt[2] = 0x05;
            _pkt[3] = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_SENSOR;
            // SNR_CMD_DPI_TEMPORARY is 9; the payload layout matches the active-DPI write.
            _pkt[4] = (byte)(CLASS_SENSOR_CMD_LIST.SNR_CMD_DPI_TEMPORARY);

            _pkt[5] = profile_id;
            _pkt[7] = sensor_id;
            _pkt[8] = (byte)(dpi_x >> 8);
            _pkt[9] = (byte)(dpi_x);
            _pkt[10] = (byte)(dpi_y >> 8);
            _pkt[11] = (byte)(dpi_y);

            // This is write-only, like SetSensorDpiActive, and uses the temporary-DPI command
            // id.
            if (CmdSet(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0))
            {
                return true;
            }

            return false;
        }

        public bool GetSensorFnMode(ref byte mode)
        {
            //Clear packet buffer.
            for (int j = 0; j < REPORT_SIZE; j++)
            {
                _pkt[j] = 0;
            }

            _pkt[1] = this._selTargetDev;
            _pkt[2] = 0x01;
            _pkt[3] = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_SENSOR;
            // SNR_CMD_MODE is 5, so byte 4 is 0x85. There is no profile or sensor id in this
            // request.
            _pkt[4] = (byte)CLASS_SENSOR_CMD_LIST.SNR_CMD_MODE | GET_CMD;

            if (CmdProcess(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0))
            {
                if ((_pkt[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                {
                    // The mode is the only reply field.
                    mode = _pkt[7];

                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        public bool SetSensorFnMode(byte mode)
        {
            //Clear packet buffer.
            for (int j = 0; j < REPORT_SIZE; j++)
            {
                _pkt[j] = 0;
            }

            _pkt[1] = this._selTargetDev;
            _pkt[2] = 0x01;
            _pkt[3] = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_SENSOR;
            _pkt[4] = (byte)(CLASS_SENSOR_CMD_LIST.SNR_CMD_MODE | 0);

            // The same single byte that GetSensorFnMode reads back.
            _pkt[7] = mode;

            if (CmdProcess(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0))
            {
                if ((_pkt[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// The buf for return the id list. the max buffer size is 255.
        /// The caller need to check it.
        public uint GetProfileIdList(ref byte[] buf, uint buf_size)
        {
            byte total = 0;
            byte cmd_class = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_PROFILE;
            byte cmd_id = (byte)CLASS_PROFILE_CMD_LIST.PFL_CMD_ID_LIST;

            // Profile ids are read with profile 0 in byte 5, so the list is not tied to one
            // profile.
            GetMultiPktCmd(0, cmd_class, cmd_id, ref total, ref buf, (int)buf_size);

            return total;
        }


        public uint GetProfileName(byte profile, ref byte[] buf, int buf_size)
        {
            byte total = 0;
            
            byte cmd_class = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_PROFILE;
            byte cmd_id = (byte)CLASS_PROFILE_CMD_LIST.PFL_CMD_NAME;

            // The profile id goes in byte 5 of the first exchange, the one that announces the name
            // length.
            GetMultiPktCmd(profile, cmd_class, cmd_id, ref total, ref buf, buf_size);

            return total;
        }

        public bool SetProfileName(byte profile_id, ref byte[] buf, byte name_size)
        {
            
            byte cmd_class = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_PROFILE;
            byte cmd_id = (byte)CLASS_PROFILE_CMD_LIST.PFL_CMD_NAME;

            // name_size is the byte count, which SetMultiPktCmd splits into 48-byte chunks.
            return SetMultiPktCmd(profile_id, cmd_class, cmd_id, name_size, ref buf);
        }

        /// <param name="profile_id">The profile id of target</param>
        public bool SetProfileCreat(byte profile_id)
        {
            //Clear packet buffer.
            for (int j = 0; j < REPORT_SIZE; j++)
            {
                _pkt[j] = 0;
            }

            _pkt[1] = this._selTargetDev;
            // No payload; the profile id in byte 5 is the whole request. PFL_CMD_CREATE is 1.
            _pkt[2] = 0x00;
            _pkt[3] = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_PROFILE;
            _pkt[4] = (byte)(CLASS_PROFILE_CMD_LIST.PFL_CMD_CREATE);

            _pkt[5] = profile_id;

            if (CmdProcess(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0))
            {
                if ((_pkt[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                {
                    return true;
                }
                else
                {
                    return false;
                }

            }
            else
            {
                return false;
            }
        }

        /// <param name="profile_id">The profile id of target</param>
        public bool SetProfileDelete(byte profile_id)
        {
            //Clear packet buffer.
            for (int j = 0; j < REPORT_SIZE; j++)
            {
                _pkt[j] = 0;
            }

            _pkt[1] = this._selTargetDev;
            _pkt[2] = 0x00;
            _pkt[3] = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_PROFILE;
            // PFL_CMD_DELETE is 2, again with only the profile id in byte 5.
            _pkt[4] = (byte)(CLASS_PROFILE_CMD_LIST.PFL_CMD_DELETE);

            _pkt[5] = profile_id;

            if (CmdProcess(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0))
            {
                if ((_pkt[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                {
                    return true;
                }
                else
                {
                    return false;
                }

            }
            else
            {
                return false;
            }             
        }

        /// <param name="profile_id">Buffer for return the profile id</param>
        public override bool GetProfileActive(ref byte profile_id)
        {
            //Clear packet buffer.
            for (int j = 0; j < REPORT_SIZE; j++)
            {
                _pkt[j] = 0;
            }

            _pkt[1] = this._selTargetDev;
            _pkt[2] = 0x00;
            _pkt[3] = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_PROFILE;
            // PFL_CMD_ACTIVE is 3, so byte 4 is 0x83.
            _pkt[4] = (byte)CLASS_PROFILE_CMD_LIST.PFL_CMD_ACTIVE | GET_CMD;

            _pkt[5] = 0;

            if (CmdProcess(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0))
            {
                if ((_pkt[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                {
                    // The reply carries the active profile in header byte 5, not in the payload.
                    profile_id = _pkt[5];
                    return true;
                }
                else
                {
                    return false;
                }

            }
            else
            {
                return false;
            }
        }

        /// <param name="profile_id">The profile id of target</param>
        public override bool SetProfileActive(byte profile_id)
        {
            // Profile 0 is raised to 1 before it is sent.
            if (profile_id < 1) profile_id = 1;
            //Clear packet buffer.
            for (int j = 0; j < REPORT_SIZE; j++)
            {
                _pkt[j] = 0;
            }

            _pkt[1] = this._selTargetDev;
            _pkt[2] = 0x00;
            _pkt[3] = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_PROFILE;
            _pkt[4] = (byte)(CLASS_PROFILE_CMD_LIST.PFL_CMD_ACTIVE);

            // The raised id goes in byte 5.
            _pkt[5] = profile_id;

            if (CmdProcess(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0))
            {
                if ((_pkt[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }
        public bool SetProfileReset(byte profile_id)
        {
            //Clear packet buffer.
            for (int j = 0; j < REPORT_SIZE; j++)
            {
                _pkt[j] = 0;
            }

            _pkt[1] = this._selTargetDev;
            _pkt[2] = 0x00;
            _pkt[3] = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_PROFILE;
            // PFL_CMD_RESET is 5. The profile id is sent as given, with no raising of 0.
            _pkt[4] = (byte)(CLASS_PROFILE_CMD_LIST.PFL_CMD_RESET);

            _pkt[5] = profile_id;

            if (CmdProcess(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0))
            {
                if ((_pkt[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                {
                    return true;
                }
                else
                {
                    return false;
                }

            }
            else
            {
                return false;
            }
        }

        public uint GetMacroStorageInfo(ref int maxMemorry, ref int availableMemory, ref int recyclableMemory)
        {
            // The return value is the byte from offset 7 of a ready reply, and 0 on failure; the
            // out figures are written only on a ready reply.
            byte total = 0;

            for (int j = 0; j < REPORT_SIZE; j++)
            {
                _pkt[j] = 0;
            }

            byte cmd_class = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_MACRO;
            byte cmd_id = (byte)CLASS_MACRO_CMD_LIST.MCO_CMD_SOTRAGE_INFO;

            _pkt[1] = this._selTargetDev;
            // 0x0d is 13 bytes: one count byte and three 32-bit memory figures (1 + 12).
            _pkt[2] = 0x0d;
            _pkt[3] = cmd_class;
            // MCO_CMD_SOTRAGE_INFO is 0, so byte 4 is 0x80.
            _pkt[4] = (byte)(cmd_id | GET_CMD | 0);
            _pkt[5] = 0;
           
            if (CmdProcess(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0))
            {
                if ((_pkt[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                {
                    // This byte is what the method returns.
                    total = _pkt[7];
                    // Each memory figure is a big-endian 32-bit value. For example, 00 00 10 00
                    // gives 4096.
                    maxMemorry = _pkt[8] << 24 | _pkt[9] << 16 | _pkt[10] << 8 | _pkt[11];
                    // Same big-endian layout as maxMemorry, at bytes 12 to 15.
                    availableMemory = _pkt[12] << 24 | _pkt[13] << 16 | _pkt[14] << 8 | _pkt[15];
                    recyclableMemory = _pkt[16] << 24 | _pkt[17] << 16 | _pkt[18] << 8 | _pkt[19];
                }
               
            }
            
            return total;
        }

        /// The buf for return the id list. the max buffer size is 255.
        /// The caller need to check it.
        public uint GetMacroIdList(ref byte[] buf, uint buf_size)
        {
            byte total = 0;
            byte cmd_class = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_MACRO;
            byte cmd_id = (byte)CLASS_MACRO_CMD_LIST.MCO_CMD_ID_LIST;

            // Macro ids come back one per byte through the multi-packet read.
            GetMultiPktCmd(0, cmd_class, cmd_id, ref total, ref buf, (int)buf_size);

            return total;
        }


        public byte GetMacroName(byte macro_id, ref byte[] buf, uint buf_size)
        {
            // A zero-sized buffer returns 0 without sending anything.
            if (buf_size < 1)
                return 0;

            //Clear packet buffer.
            for (int j = 0; j < REPORT_SIZE; j++)
            {
                _pkt[j] = 0;
            }

            byte cmd_class = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_MACRO;
            byte cmd_id = (byte)CLASS_MACRO_CMD_LIST.MCO_CMD_NAME;


            byte mcoNameLength = 0;

            _pkt[1] = this._selTargetDev;
            // The first request's length covers the macro id and one more byte.
            _pkt[2] = 0x02;
            _pkt[3] = cmd_class;
            // MCO_CMD_NAME is 4, so byte 4 is 0x84 for every request of this read.
            _pkt[4] = (byte)(cmd_id | GET_CMD | 0);
            _pkt[5] = 0;
            _pkt[7] = macro_id;

            if (CmdProcess(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0))
            {
                if ((_pkt[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                {
                    // A first request reads the name length. If it fails, the length stays 0 and
                    // the method returns 0.
                    mcoNameLength = _pkt[8];
                }
            }

            // Nothing is fetched when the length is 0, so the method then returns 0 and buf is
            // untouched.
            uint toread = mcoNameLength;
            uint index = 0;


            // The name is read in chunks of up to 48 bytes. Byte 8 repeats the full length, byte 9
            // carries the offset, and the text starts at byte 10.
            while (toread > 0)
            {
                uint readlength;

                // For example, a 100-byte name is read as 48, 48 and 4.
                if (toread > 48)
                    readlength = 48;
                else
                    readlength = toread;

                // The chunk is cut at buf_size and the read ends with it; the returned length is
                // still the full name length from the device.
                if (index + readlength >= buf_size)
                {
                    readlength = buf_size - index;
                    // For example, buf_size 10 with a 20-byte name reads 10 bytes and still
                    // returns 20.
                    toread = readlength;
                }

                _pkt[1] = this._selTargetDev;
                _pkt[7] = macro_id;
                _pkt[8] = mcoNameLength;
                _pkt[9] = (byte)index;
                // Three bytes precede the text: macro id, length and offset.
                _pkt[2] = (byte)(readlength + 3);

                if (CmdProcess(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0))
                {
                    if ((_pkt[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                    {
                        for (int i = 0; i < readlength; i++)
                        {
                            // buf receives the text at its running offset, starting from reply
                            // byte 10.
                            buf[index + i] = _pkt[10 + i];
                        }

                        index += readlength;
                        toread -= readlength;
                    }
                    else
                    {
                        return 0;
                    }
                }
                else
                {
                    return 0;
                }

                // A 1 ms pause separates chunk requests.
                HighPrecisionTimer.Sleep(1);
            }

            // This is the length the device reported, not the number of bytes placed in buf.
            return mcoNameLength;
        }


        public byte GetMacroName(byte macro_id, ref string name_str)
        {
            // The string is emptied first, so failure paths return an empty name.
            name_str = "";

            //Clear packet buffer.
            for (int j = 0; j < REPORT_SIZE; j++)
            {
                _pkt[j] = 0;
            }

            byte cmd_class = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_MACRO;
            byte cmd_id = (byte)CLASS_MACRO_CMD_LIST.MCO_CMD_NAME;


            byte mcoNameLength = 0;

            _pkt[1] = this._selTargetDev;
            _pkt[2] = 0x02;
            _pkt[3] = cmd_class;
            _pkt[4] = (byte)(cmd_id | GET_CMD | 0);
            _pkt[5] = 0;
            _pkt[7] = macro_id;

            if (CmdProcess(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0))
            {
                if ((_pkt[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                {
                    mcoNameLength = _pkt[8];
                }
            }

            uint toread = mcoNameLength;
            uint index = 0;



            // Unlike the buffer overload, this loop has no size clamp and no pause between chunks.
            while (toread > 0)
            {
                uint readlength;
                if (toread > 48)
                    readlength = 48;
                else
                    readlength = toread;

                _pkt[1] = this._selTargetDev;
                _pkt[7] = macro_id;
                _pkt[8] = mcoNameLength;
                _pkt[9] = (byte)index;
                _pkt[2] = (byte)(readlength + 3);

                if (CmdProcess(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0))
                {
                    if ((_pkt[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                    {
                        for (int i = 0; i < readlength; i++)
                        {
                            // Each byte becomes the char with the same code.
                            name_str += ((char)_pkt[10 + i]).ToString();
                        }

                        index += readlength;
                        toread -= readlength;
                    }
                    else
                    {
                        return 0;
                    }
                }
                else
                {
                    return 0;
                }
            }

            // On success the string length equals the returned length.
            return mcoNameLength;
        }

        public override bool SetMacroName(byte macro_id, byte[] buf, byte name_size)
        {
            byte cmd_class = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_MACRO;
            byte cmd_id = (byte)CLASS_MACRO_CMD_LIST.MCO_CMD_NAME;


            byte mcoNameLength = name_size;

            // An empty name is refused, and nothing is sent.
            if (mcoNameLength < 1)
                return false;

            //Clear packet buffer.
            for (int j = 0; j < REPORT_SIZE; j++)
            {
                _pkt[j] = 0;
            }

            // This length byte is replaced inside the loop before the first request goes out.
            _pkt[2] = 0x01;
            _pkt[3] = cmd_class;
            // MCO_CMD_NAME (4) with the read bit clear.
            _pkt[4] = (byte)(cmd_id | 0x00);
            _pkt[5] = 0;


            uint toread = mcoNameLength;
            uint index = 0;

            while (toread > 0)
            {
                uint readlength;
                if (toread > 48)
                    readlength = 48;
                else
                    readlength = toread;

                _pkt[1] = this._selTargetDev;
                _pkt[7] = macro_id;
                // Here byte 8 carries the bytes still to send, whereas the string overload sends
                // the full length every time.
                _pkt[8] = (byte)(toread);
                _pkt[9] = (byte)index;

                for (int i = 0; i < readlength; i++)
                {
                    // The chunk's bytes come from buf at the running offset and go from byte 10.
                    _pkt[10 + i] = buf[index + i];
                }

                // Chunk size plus 3 for the macro id, length and offset bytes.
                _pkt[2] = (byte)(readlength + 3);

                if (CmdProcess(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0))
                {
                    if ((_pkt[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                    {
                        // The offset advances only after a ready reply; any other status ends the
                        // write.
                        index += readlength;
                        toread -= readlength;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }

            return true;
        }


        public override bool SetMacroName(byte macro_id, string name)
        {
            byte cmd_class = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_MACRO;
            byte cmd_id = (byte)CLASS_MACRO_CMD_LIST.MCO_CMD_NAME;


            // The cast happens before the length check below, but names over 120 characters are
            // refused anyway.
            byte mcoNameLength = (byte)name.Length;

            // Names longer than 120 characters are refused. Each char is cast to a byte, so only
            // its low 8 bits are sent.
            if (name.Length > 120)
            {
                return false;
            }
            // An empty name is refused, as in the byte-array overload.
            if (mcoNameLength < 1)
                return false;

            //Clear packet buffer.
            for (int j = 0; j < REPORT_SIZE; j++)
            {
                _pkt[j] = 0;
            }

            _pkt[2] = 0x01;
            _pkt[3] = cmd_class;
            _pkt[4] = (byte)(cmd_id | 0x00);
            _pkt[5] = 0;

            uint toread = mcoNameLength;
            uint index = 0;

            while (toread > 0)
            {
                uint readlength;
                if (toread > 48)
                    readlength = 48;
                else
                    readlength = toread;

                _pkt[1] = this._selTargetDev;
                _pkt[7] = macro_id;
                // The full length goes in byte 8 on every chunk.
                _pkt[8] = mcoNameLength;
                _pkt[9] = (byte)index;

                for (int i = 0; i < readlength; i++)
                {
                    // Each character is cut to its low byte before being placed from byte 10.
                    _pkt[10 + i] = (byte)name[(int)(index + i)];
                }

                _pkt[2] = (byte)(readlength + 3);

                if (CmdProcess(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0))
                {
                    if ((_pkt[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                    {
                        index += readlength;
                        toread -= readlength;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }

            return true;
        }

        public override bool CreatMacro(byte macro_id, ref byte[] name, byte name_size, ref byte[] buf, uint buf_size)
        {
            byte cmd_class = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_MACRO;
            byte cmd_id = (byte)CLASS_MACRO_CMD_LIST.MCO_CMD_CREATE;


            // buf_size, not buf.Length, sets how many bytes are written.
            uint total = buf_size;

            // Names over 128 bytes and empty data are refused before anything is sent.
            if (total < 1 || name.Length > 128)
            {
                DeviceBase.DebugString($"error : total={total}, name={name}, name len={name.Length}");
                return false;
            }

            //Clear packet buffer.
            for (int j = 0; j < REPORT_SIZE; j++)
            {
                _pkt[j] = 0;
            }

            _pkt[1] = this._selTargetDev;
            // Three payload bytes: macro id and the 16-bit size.
            _pkt[2] = 3;
            _pkt[3] = cmd_class;
            // MCO_CMD_CREATE is 2 with the read bit clear.
            _pkt[4] = (byte)(cmd_id | 0x00);
            _pkt[5] = 0;
            _pkt[7] = macro_id;
            // The macro size is sent as a big-endian 16-bit value in bytes 8 and 9.
            _pkt[8] = (byte)(total >> 8);
            _pkt[9] = (byte)(total);


            CmdProcess(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0);


            //Clear packet buffer.
            for (int j = 0; j < REPORT_SIZE; j++)
            {
                _pkt[j] = 0;
            }

            // The name is written after the create request and before the data. SetMacroName
            // clears _pkt itself, so the header bytes are set again below.
            SetMacroName(macro_id, name, name_size);

            cmd_class = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_MACRO;
            cmd_id = (byte)CLASS_MACRO_CMD_LIST.MCO_CMD_MEMORY;

            _pkt[3] = cmd_class;
            _pkt[4] = (byte)(cmd_id | 0x00);
            _pkt[5] = 0;

            // The return value reflects only the data chunks sent in this loop.
            uint toread = total;
            uint index = 0;

            // Data goes in chunks of up to 48 bytes. Bytes 8-9 hold the total and bytes 10-11 hold
            // the offset, both big-endian. The length byte is the chunk size plus 5.
            while (toread > 0)
            {
                uint readlength;
                if (toread > 48)
                    readlength = 48;
                else
                    readlength = toread;

                _pkt[1] = this._selTargetDev;
                _pkt[7] = macro_id;
                _pkt[8] = (byte)(total >> 8);
                _pkt[9] = (byte)(total);
                // The offset is big-endian too, for example 96 becomes 0x00, 0x60.
                _pkt[10] = (byte)(index >> 8);
                _pkt[11] = (byte)(index);

                for (int i = 0; i < readlength; i++)
                {
                    // Data starts at byte 12, so a 48-byte chunk ends at byte 59.
                    _pkt[12 + i] = buf[index + i];
                }

                // Five bytes precede the data: macro id, 2-byte total and 2-byte offset.
                _pkt[2] = (byte)(readlength + 5);

                if (CmdProcess(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0))
                {
                    if ((_pkt[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                    {
                        index += readlength;
                        toread -= readlength;
                    }
                    else
                    {
                        DeviceBase.DebugString("create macro pos3 Fail!!!");
                        return false;
                    }
                }
                else
                {
                    DeviceBase.DebugString("create macro pos4 Fail!!!");
                    return false;
                }
            }
            return true;
        }

        public bool WriteMacroData(byte macro_id, ref byte[] buf, uint buf_size)
        {
            byte cmd_class = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_MACRO;
            byte cmd_id = (byte)CLASS_MACRO_CMD_LIST.MCO_CMD_MEMORY;


            // As in CreatMacro, buf_size rather than buf.Length sets the amount sent.
            uint total = buf_size;

            // Empty data is refused. As in CreatMacro, any chunk that is not ready ends the
            // write with false.
            if (total < 1)
                return false;

            //Clear packet buffer.
            for (int j = 0; j < REPORT_SIZE; j++)
            {
                _pkt[j] = 0;
            }

            cmd_class = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_MACRO;
            cmd_id = (byte)CLASS_MACRO_CMD_LIST.MCO_CMD_MEMORY;

            // Only the header bytes that do not change are set here; target, ids, total and offset
            // are refreshed per chunk.
            _pkt[3] = cmd_class;
            _pkt[4] = (byte)(cmd_id | 0x00);
            _pkt[5] = 0;

            uint toread = total;
            uint index = 0;

            // For example, 100 bytes go as 48, 48 and 4, at offsets 0, 48 and 96.
            while (toread > 0)
            {
                uint readlength;
                if (toread > 48)
                    readlength = 48;
                else
                    readlength = toread;

                _pkt[1] = this._selTargetDev;
                _pkt[7] = macro_id;
                _pkt[8] = (byte)(total >> 8);
                _pkt[9] = (byte)(total);
                _pkt[10] = (byte)(index >> 8);
                _pkt[11] = (byte)(index);

                for (int i = 0; i < readlength; i++)
                {
                    // The same layout as CreatMacro's data loop.
                    _pkt[12 + i] = buf[index + i];
                }

                _pkt[2] = (byte)(readlength + 5);

                if (CmdProcess(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0))
                {
                    if ((_pkt[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                    {
                        index += readlength;
                        toread -= readlength;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }

            return true;
        }

        public override bool DeleteMacro(byte macro_id)
        {
            // MCO_CMD_DELETE is 3, and the request carries only the macro id.
            byte cmd_class = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_MACRO;
            byte cmd_id = (byte)CLASS_MACRO_CMD_LIST.MCO_CMD_DELETE;

            //Clear packet buffer.
            for (int j = 0; j < REPORT_SIZE; j++)
            {
                _pkt[j] = 0;
            }

            _pkt[1] = this._selTargetDev;
            _pkt[2] = 0x01;
            _pkt[3] = cmd_class;
            _pkt[4] = (byte)(cmd_id | 0x00);
            _pkt[5] = 0;
            _pkt[7] = macro_id;

            if (CmdProcess(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0))
            {
                if ((_pkt[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                {
                    return true;
                }
            }

            // Any failed transfer or non-ready status returns false.
            return false;
        }

        /// <param name="macro_id"></param>
        /// <param name="size">The size of return data</param>
        public override byte[] ReadMacroData(byte macro_id, ref uint size)
        {

            //Clear packet buffer.
            for (int j = 0; j < REPORT_SIZE; j++)
            {
                _pkt[j] = 0;
            }

            byte cmd_class = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_MACRO;
            byte cmd_id = (byte)CLASS_MACRO_CMD_LIST.MCO_CMD_MEMORY;

            _pkt[1] = this._selTargetDev;
            // Three bytes: the macro id and the 16-bit size slot.
            _pkt[2] = 3;
            _pkt[3] = cmd_class;
            // MCO_CMD_MEMORY is 5, so 0x85; the same id is used for writing in CreatMacro and
            // WriteMacroData.
            _pkt[4] = (byte)(cmd_id | 0x80);
            _pkt[5] = 0;
            _pkt[7] = macro_id;

            // This returns null when the transfer fails. The status byte of this first reply is
            // not checked.
            if (!CmdProcess(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0))
            {
                return null;
            }

            // The first reply gives the macro size in bytes 8-9, big-endian. A size of 0 yields an
            // empty array.
            uint total = ((uint)_pkt[8] << 8) | _pkt[9];
            size = total;
            // The array is sized from the reply, so its length equals size.
            byte[] data = new byte[size];

            for (int j = 0; j < REPORT_SIZE; j++)
            {
                _pkt[j] = 0;
            }

            // The clear also removed the class and command, so they are set again for the chunk
            // requests.
            _pkt[3] = cmd_class;
            _pkt[4] = (byte)(cmd_id | 0x80);
            _pkt[5] = 0;

            uint toread = total;
            uint index = 0;

            while (toread > 0)
            {

                uint readlength;

                if (toread > 48)
                    readlength = 48;
                else
                    readlength = toread;

                _pkt[1] = this._selTargetDev;
                _pkt[7] = macro_id;
                _pkt[8] = (byte)(total >> 8);
                _pkt[9] = (byte)(total);
                _pkt[10] = (byte)(index >> 8);
                _pkt[11] = (byte)(index);
                // Chunk size plus 5, the same header count used when writing.
                _pkt[2] = (byte)(readlength + 5);

                if (CmdProcess(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0))
                {
                    if ((_pkt[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                    {
                        for (int i = 0; i < readlength; i++)
                        {
                            // Chunk data comes from reply byte 12, the same offset the writers
                            // use.
                            data[index + i] = _pkt[12 + i];
                        }

                        index += readlength;
                        toread -= readlength;
                    }
                    else
                    {
                        // A non-ready chunk drops the partial data; size still holds the total
                        // from the first reply.
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }

            return data;
        }

        public bool GetMacroMiniDelay(ref byte mini_delay)
        {
            //Clear packet buffer.
            for (int j = 0; j < REPORT_SIZE; j++)
            {
                _pkt[j] = 0;
            }

            byte cmd_class = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_MACRO;
            byte cmd_id = (byte)CLASS_MACRO_CMD_LIST.MCO_CMD_MINI_DELAY;

            _pkt[1] = this._selTargetDev;
            _pkt[2] = 1;
            _pkt[3] = cmd_class;
            // MCO_CMD_MINI_DELAY is 6, so byte 4 is 0x86.
            _pkt[4] = (byte)(cmd_id | 0x80);

            if (CmdProcess(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0))
            {
                if ((_pkt[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                {
                    mini_delay = _pkt[7];

                    return true;
                }
            }

            return false;
        }

        public bool GetBatStatus(ref byte status, ref byte curr_lvl, ref byte max_lvl, ref byte critial_lvl)
        {
            //Clear packet buffer.
            for (int j = 0; j < REPORT_SIZE; j++)
            {
                _pkt[j] = 0;
            }

            _pkt[1] = this._selTargetDev;
            _pkt[2] = 0x04;
            _pkt[3] = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_POWER;
            // Class 7, command 0, so byte 4 is 0x80.
            _pkt[4] = (byte)CLASS_POWER_CMD_LIST.PWR_CMD_BAT_STATUS | GET_CMD;

            if (CmdProcess(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0))
            {
                if ((_pkt[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                {
                    // The four battery bytes come back in the parameter order: status, current,
                    // maximum, critical.
                    status = _pkt[7];
                    curr_lvl = _pkt[8];
                    max_lvl = _pkt[9];
                    critial_lvl = _pkt[10];
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        public bool GetBatTime2Dim(byte profile_id, ref int time2dim)
        {
            //Clear packet buffer.
            for (int j = 0; j < REPORT_SIZE; j++)
            {
                _pkt[j] = 0;
            }

            _pkt[1] = this._selTargetDev;
            _pkt[2] = 0x02;
            _pkt[3] = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_POWER;
            _pkt[4] = (byte)CLASS_POWER_CMD_LIST.PWR_CMD_TIME_2_DIM | GET_CMD;

            // The dim time is stored per profile.
            _pkt[5] = profile_id;

            if (CmdProcess(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0))
            {
                if ((_pkt[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                {
                    // Big-endian 16 bits, for example 0x01, 0x2C gives 300.
                    time2dim = (_pkt[7] << 8) | _pkt[8];

                    return true;
                }
                else
                {
                    return false;
                }

            }
            else
            {
                return false;
            }
        }

        public bool SetBatTime2Dim(byte profile_id, int time2dim)
        {
            //Clear packet buffer.
            for (int j = 0; j < REPORT_SIZE; j++)
            {
                _pkt[j] = 0;
            }

            _pkt[1] = this._selTargetDev;
            _pkt[2] = 0x02;
            _pkt[3] = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_POWER;
            _pkt[4] = (byte)(CLASS_POWER_CMD_LIST.PWR_CMD_TIME_2_DIM | 0);

            _pkt[5] = profile_id;
            // Split big-endian, mirroring the read.
            _pkt[7] = (byte)(time2dim >> 8);
            _pkt[8] = (byte)(time2dim);


            if (CmdProcess(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0))
            {
                if ((_pkt[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }

            return false;
        }

        public bool GetBatTime2Sleep(byte profile_id, ref int time2sleep)
        {
            //Clear packet buffer.
            for (int j = 0; j < REPORT_SIZE; j++)
            {
                _pkt[j] = 0;
            }

            _pkt[1] = this._selTargetDev;
            // Three bytes: a leading byte at 7 and the 16-bit time at 8 and 9.
            _pkt[2] = 0x03;
            _pkt[3] = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_POWER;
            _pkt[4] = (byte)CLASS_POWER_CMD_LIST.PWR_CMD_TIME_2_SLEEP | GET_CMD;

            _pkt[5] = profile_id;

            // With retry set to 1, the loop body runs once.
            int retry = 1;
            bool res = false;

            for (int i = 0; !res && i < retry; i++)
            {
                res = CmdProcess(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0);

                // The reply must echo this class and command id; a report answering some other
                // command is treated as a failure rather than read as a sleep time.
                if (_pkt[3] != (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_POWER || _pkt[4] != ((byte)CLASS_POWER_CMD_LIST.PWR_CMD_TIME_2_SLEEP | GET_CMD))
                {
                    res = false;
                    DeviceBase.DebugString($"Get Wrong Sleep Time Data, Class=0x{_pkt[3]:X2}, Command=0x{_pkt[4]:X2}, retry...");
                    continue;
                }

                if ((_pkt[1] & 0x0F) != (byte)CMD_STATUS.CMD_S_READY)
                {
                    res = false;
                    continue;
                }

                // The sleep time is big-endian in bytes 8-9. Byte 7 of a set request carries the
                // fixed value 0x01.
                time2sleep = (_pkt[8] << 8) | _pkt[9];
                res = true;
            }

            return res;
        }

        public bool SetBatTime2Sleep(byte profile_id, int time2sleep)
        {
            //Clear packet buffer.
            for (int j = 0; j < REPORT_SIZE; j++)
            {
                _pkt[j] = 0;
            }

            _pkt[1] = this._selTargetDev;
            _pkt[2] = 0x03;
            _pkt[3] = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_POWER;
            _pkt[4] = (byte)(CLASS_POWER_CMD_LIST.PWR_CMD_TIME_2_SLEEP | 0);

            _pkt[5] = profile_id;
            _pkt[7] = 0x01;
            // Split big-endian into bytes 8 and 9, for example 300 becomes 0x01, 0x2C.
            _pkt[8] = (byte)(time2sleep >> 8);
            _pkt[9] = (byte)(time2sleep);

            if (CmdProcess(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0))
            {
                if ((_pkt[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }

            return false;
        }

        public bool GetBatLowIndicatorCtrl(byte profile_id, ref byte low_bat_indicator_ctrl)
        {
            //Clear packet buffer.
            for (int j = 0; j < REPORT_SIZE; j++)
            {
                _pkt[j] = 0;
            }

            _pkt[1] = this._selTargetDev;
            _pkt[2] = 0x01;
            _pkt[3] = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_POWER;
            // PWR_CMD_LOW_INDICATOR_CTRL is 3, so byte 4 is 0x83.
            _pkt[4] = (byte)CLASS_POWER_CMD_LIST.PWR_CMD_LOW_INDICATOR_CTRL | GET_CMD;

            _pkt[5] = profile_id;

            if (CmdProcess(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0))
            {
                if ((_pkt[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                {
                    // One reply byte holds the setting.
                    low_bat_indicator_ctrl = _pkt[7];
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }


        public bool SetBatLowIndicatorCtrl(byte profile_id, byte low_bat_indicator_ctrl)
        {
            //Clear packet buffer.
            for (int j = 0; j < REPORT_SIZE; j++)
            {
                _pkt[j] = 0;
            }

            _pkt[1] = this._selTargetDev;
            _pkt[2] = 0x01;
            _pkt[3] = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_POWER;
            _pkt[4] = (byte)(CLASS_POWER_CMD_LIST.PWR_CMD_LOW_INDICATOR_CTRL | 0);

            _pkt[5] = profile_id;
            // The setting goes in byte 7, where the read finds it.
            _pkt[7] = low_bat_indicator_ctrl;

            if (CmdProcess(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0))
            {
                if ((_pkt[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        public bool GetBatMaxLedLvl(ref byte max_lvl)
        {
            //Clear packet buffer.
            for (int j = 0; j < REPORT_SIZE; j++)
            {
                _pkt[j] = 0;
            }

            _pkt[1] = this._selTargetDev;
            _pkt[2] = 0x01;
            _pkt[3] = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_POWER;
            // PWR_CMD_MAX_LED_BRIGHTNESS is 4, so byte 4 is 0x84.
            _pkt[4] = (byte)CLASS_POWER_CMD_LIST.PWR_CMD_MAX_LED_BRIGHTNESS | GET_CMD;

            if (CmdProcess(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0))
            {
                if ((_pkt[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                {
                    max_lvl = _pkt[7];
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        public bool SetBatMaxLedLvl(byte max_lvl)
        {
            //Clear packet buffer.
            for (int j = 0; j < REPORT_SIZE; j++)
            {
                _pkt[j] = 0;
            }

            _pkt[1] = this._selTargetDev;
            _pkt[2] = 0x01;
            _pkt[3] = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_POWER;
            _pkt[4] = (byte)(CLASS_POWER_CMD_LIST.PWR_CMD_MAX_LED_BRIGHTNESS | 0);

            // The level goes in the only payload byte.
            _pkt[7] = max_lvl;

            // Success here means only that the transfer worked, because the status byte is not
            // checked.
            if (CmdProcess(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0))
            {
                return true;
            }

            return false;
        }

        public bool GetBatADC(ref uint adc)
        {
            //Clear packet buffer.
            for (int j = 0; j < REPORT_SIZE; j++)
            {
                _pkt[j] = 0;
            }

            _pkt[1] = this._selTargetDev;
            _pkt[2] = 0x02;
            _pkt[3] = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_POWER;
            // PWR_CMD_ADC is 5, so byte 4 is 0x85.
            _pkt[4] = (byte)CLASS_POWER_CMD_LIST.PWR_CMD_ADC | GET_CMD;

            if (CmdProcess(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0))
            {
                if ((_pkt[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                {
                    // The ADC reading is big-endian. For example, 0x0F,0xA0 gives 4000.
                    adc = ((uint)_pkt[7] << 8) | _pkt[8];

                    return true;
                }
            }

            // A non-ready status also returns false, and adc is left as it was.
            return false;

        }

        public bool GetTestVIDPID(ref int vid, ref int pid)
        {
            //Clear packet buffer.
            for (int j = 0; j < REPORT_SIZE; j++)
            {
                _pkt[j] = 0;
            }

            _pkt[1] = this._selTargetDev;
            _pkt[2] = 0x04;
            _pkt[3] = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_TEST;
            // Class 10 with command 0, so byte 4 is 0x80.
            _pkt[4] = (byte)CLASS_TEST_CMD_LIST.TEST_CMD_USB_VID_PID | GET_CMD;

            if (CmdProcess(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0))
            {
                if ((_pkt[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                {
                    // Both ids are big-endian 16-bit values, VID first.
                    vid = (_pkt[7] << 8) | _pkt[8];
                    pid = (_pkt[9] << 8) | _pkt[10];
            
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        public bool SetTestVIDPID(int vid, int pid)
        {
            //Clear packet buffer.
            for (int j = 0; j < REPORT_SIZE; j++)
            {
                _pkt[j] = 0;
            }

            _pkt[1] = this._selTargetDev;
            _pkt[2] = 0x04;
            _pkt[3] = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_TEST;
            _pkt[4] = (byte)(CLASS_TEST_CMD_LIST.TEST_CMD_USB_VID_PID | 0);

            // Written big-endian in the order GetTestVIDPID reads.
            _pkt[7] = (byte)(vid >> 8);
            _pkt[8] = (byte)(vid);
            _pkt[9] = (byte)(pid >> 8);
            _pkt[10] = (byte)(pid);

            if (CmdProcess(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0))
            {
                if ((_pkt[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        public uint GetManufacturerName(ref byte[] buf, int buf_size)
        {
            byte total = 0;
            byte cmd_class = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_TEST;
            byte cmd_id = (byte)CLASS_TEST_CMD_LIST.TEST_CMD_MANUFACTURER_STRING;

            // Uses the multi-packet read of class 10 with command 1.
            GetMultiPktCmd(0, cmd_class, cmd_id, ref total, ref buf, buf_size);

            return total;
        }

        public bool GetManufacturerName(ref string name)
        {
            byte total = 0;
            byte cmd_class = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_TEST;
            byte cmd_id = (byte)CLASS_TEST_CMD_LIST.TEST_CMD_MANUFACTURER_STRING;

            byte[] buf = new byte[255];

            // The bool result is not used; total alone decides the outcome below.
            GetMultiPktCmd(0, cmd_class, cmd_id, ref total, ref buf, buf.Length);

            name = "";
            // One char per byte, for the first total bytes.
            for (int i = 0; i < total; i++)
            {
                name += ((char)buf[i]).ToString();
            }

            // The result is true only when a non-empty string came back.
            return (total != 0);
        }

        public bool SetManufacturerName(ref byte[] buf, byte name_size)
        {
            byte cmd_class = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_TEST;
            byte cmd_id = (byte)CLASS_TEST_CMD_LIST.TEST_CMD_MANUFACTURER_STRING;

            // name_size is the byte count passed through to the chunked write.
            return SetMultiPktCmd(0, cmd_class, cmd_id, name_size, ref buf);
        }

        public bool SetManufacturerName(string name)
        {
            byte cmd_class = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_TEST;
            byte cmd_id = (byte)CLASS_TEST_CMD_LIST.TEST_CMD_MANUFACTURER_STRING;
            // The buffer holds one byte per character, each cut to its low 8 bits.
            byte[] buf = new byte[name.Length];

            for (int i = 0; i < name.Length; i++)
            {
                buf[i] = (byte)name[i];
            }

            return SetMultiPktCmd(0, cmd_class, cmd_id, (byte)buf.Length, ref buf);
        }

        public uint GetProductName(ref byte[] buf, int buf_size)
        {
            byte total = 0;
            byte cmd_class = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_TEST;
            byte cmd_id = (byte)CLASS_TEST_CMD_LIST.TEST_CMD_PRODUCT_STRING;

            // Class 10 with command 2, otherwise the same as the manufacturer read.
            GetMultiPktCmd(0, cmd_class, cmd_id, ref total, ref buf, buf_size);

            return total;
        }

        public bool GetProductName(ref string name)
        {
            byte total = 0;
            byte cmd_class = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_TEST;
            byte cmd_id = (byte)CLASS_TEST_CMD_LIST.TEST_CMD_PRODUCT_STRING;

            byte[] buf = new byte[255];

            // Any failure leaves total at 0, so the method returns false with an empty name.
            GetMultiPktCmd(0, cmd_class, cmd_id, ref total, ref buf, buf.Length);

            name = "";
            for (int i = 0; i < total; i++)
            {
                name += ((char)buf[i]).ToString();
            }

            return (total != 0);
        }

        public bool SetProductName(ref byte[] buf, byte name_size)
        {
            byte cmd_class = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_TEST;
            byte cmd_id = (byte)CLASS_TEST_CMD_LIST.TEST_CMD_PRODUCT_STRING;

            return SetMultiPktCmd(0, cmd_class, cmd_id, name_size, ref buf);
        }

        public bool SetProductName(string name)
        {
            byte cmd_class = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_TEST;
            byte cmd_id = (byte)CLASS_TEST_CMD_LIST.TEST_CMD_PRODUCT_STRING;
            byte[] buf = new byte[name.Length];

            for (int i = 0; i < name.Length; i++)
            {
                buf[i] = (byte)name[i];
            }

            // The same chunked write as SetManufacturerName, under the product-string command.
            return SetMultiPktCmd(0, cmd_class, cmd_id, (byte)buf.Length, ref buf);
        }

        public bool GetTestProductionTimeStamp(ref byte year, ref byte month, ref byte day, ref byte hour, ref byte min)
        {
            //Clear packet buffer.
            for (int j = 0; j < REPORT_SIZE; j++)
            {
                _pkt[j] = 0;
            }

            _pkt[1] = this._selTargetDev;
            _pkt[2] = 0x05;
            _pkt[3] = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_TEST;
            // TEST_CMD_PRODUCT_TIMESTAMP is 0x41, so byte 4 is 0xC1.
            _pkt[4] = (byte)CLASS_TEST_CMD_LIST.TEST_CMD_PRODUCT_TIMESTAMP | GET_CMD;

            if (CmdProcess(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0))
            {
                if ((_pkt[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                {
                    // Five raw bytes, returned exactly as the device sent them.
                    year = _pkt[7];
                    month = _pkt[8];
                    day = _pkt[9];
                    hour = _pkt[10];
                    min = _pkt[11];

                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }
        public bool GetTestProductionTimeStamp(ref DateTime time)
        {
            //Clear packet buffer.
            for (int j = 0; j < REPORT_SIZE; j++)
            {
                _pkt[j] = 0;
            }

            _pkt[1] = _selTargetDev;
            _pkt[2] = 0x05;
            _pkt[3] = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_TEST;
            _pkt[4] = (byte)CLASS_TEST_CMD_LIST.TEST_CMD_PRODUCT_TIMESTAMP | GET_CMD;

            if (CmdProcess(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0))
            {
                if ((_pkt[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                {
                    // Year, month, day, hour and minute come from bytes 7 to 11.
                    byte year = _pkt[7];
                    int month = _pkt[8];
                    int day = _pkt[9];
                    int hour = _pkt[10];
                    int minute = _pkt[11];

                    // Any zero among year, month, day or hour gives the placeholder 0001-01-01
                    // 01:00 instead of a date.
                    if (year == 0 || month == 0 || day == 0 || hour == 0)
                    {
                        time = new DateTime(1, 1, 1, 1, 0, 0);
                    }
                    else
                    {
                        // the year is stored as its low byte
                        time = new DateTime(0x700 + _pkt[7], _pkt[8], _pkt[9], _pkt[10], _pkt[11], 0);
                    }
                    // A month above 12 or a day past the month's end makes the DateTime
                    // constructor throw ArgumentOutOfRangeException.
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        public bool SetTestProductionTimeStamp(ref byte year, ref byte month, ref byte day, ref byte hour, ref byte min)
        {
            for (int j = 0; j < REPORT_SIZE; j++)
            {
                _pkt[j] = 0;
            }
            _pkt[1] = _selTargetDev;
            _pkt[2] = 0x05;
            _pkt[3] = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_TEST;
            // Write form (0x41) of the timestamp command.
            _pkt[4] = (byte)(CLASS_TEST_CMD_LIST.TEST_CMD_PRODUCT_TIMESTAMP );

            // The raw bytes go in the same order that the byte overload of
            // GetTestProductionTimeStamp reads them.
            _pkt[7] = year;
            _pkt[8] = month;
            _pkt[9] = day;
            _pkt[10] = hour;
            _pkt[11] = min;

            if (CmdProcess(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0))
            {
                if ((_pkt[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        public bool SetTestProductionTimeStamp(DateTime time)
        {
            for (int j = 0; j < REPORT_SIZE; j++)
            {
                _pkt[j] = 0;
            }
            _pkt[1] = _selTargetDev;
            _pkt[2] = 0x05;
            _pkt[3] = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_TEST;
            _pkt[4] = (byte)(CLASS_TEST_CMD_LIST.TEST_CMD_PRODUCT_TIMESTAMP);

            // Only the low byte of the year is stored, which matches the 0x700 base added when
            // reading.
            _pkt[7] = (byte)(time.Year);
            // Month, day, hour and minute are sent as single bytes; seconds are dropped.
            _pkt[8] = (byte)(time.Month);
            _pkt[9] = (byte)(time.Day);
            _pkt[10] = (byte)(time.Hour);
            _pkt[11] = (byte)(time.Minute);

            if (CmdProcess(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0))
            {
                if ((_pkt[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        private bool GetMultiPktCmd(byte profile, byte cmd_class, byte cmd_id, ref byte total, ref byte[] buf, int buf_size, int delay = 10)
        {
            // A buffer size below 1 fails without contacting the device.
            if (buf_size < 1)
                return false;

            //Clear packet buffer.
            for (int j = 0; j < REPORT_SIZE; j++)
            {
                _pkt[j] = 0;
            }

            _pkt[1] = this._selTargetDev;
            // The first request's length is 1, and its reply announces the total.
            _pkt[2] = 0x01;
            _pkt[3] = cmd_class;
            // The command is always sent as a read here, whatever cmd_id the caller passes.
            _pkt[4] = (byte)(cmd_id | 0x80);
            _pkt[5] = profile;

            // The default delay of 10 gives a 20 ms pause on the output/input path, because 10
            // more is added on top.
            if (CmdProcess(ref _pkt, REPORT_SIZE, delay))
            {
                if ((_pkt[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                {
                    // If the first exchange fails or is not ready, total stays 0 and the loop
                    // below is skipped, yet the method still returns true.
                    total = _pkt[7];
                }
            }

            // After the first exchange returns the total length, the data is fetched in chunks of
            // at most 48 bytes. For example, a total of 100 is read as 48, 48 and 4. Byte 8
            // carries the running offset, and the length byte is the chunk size plus 2.
            int toread = total;
            int index = 0;

            while (toread > 0)
            {
                int readlength;

                if (toread > 48)
                    readlength = 48;
                else
                    readlength = toread;

                // The chunk is cut so it never writes past buf_size, and the read ends once the
                // buffer is full.
                if (index + readlength >= buf_size)
                {
                    readlength = buf_size - index;
                    toread = readlength;
                }

                // The payload is cleared before each chunk so that no data from the previous reply
                // is sent back as part of the request.
                Array.Clear(_pkt, 7, (int)REPORT_SIZE - 7);

                _pkt[1] = _selTargetDev;
                // The total and the offset are single bytes, so a read cannot go past offset 255.
                _pkt[7] = total;
                _pkt[8] = (byte)index;
                _pkt[2] = (byte)(readlength + 2);

                if (CmdProcess(ref _pkt, REPORT_SIZE, 0))
                {
                    if ((_pkt[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                    {
                        for (int i = 0; i < readlength; i++)
                        {
                            // Each chunk's data starts at reply byte 9, after the echoed total and
                            // offset.
                            buf[index + i] = _pkt[9 + i];
                        }

                        index += readlength;
                        toread -= readlength;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }

            // True is also returned when no chunk was read at all.
            return true;
        }

        private bool SetMultiPktCmd(byte profile, byte cmd_class, byte cmd_id, int total, ref byte[] buf)
        {
            // Zero or negative lengths are rejected before anything is sent.
            if (total < 1)
                return false;

            //Clear packet buffer.
            for (int j = 0; j < REPORT_SIZE; j++)
            {
                _pkt[j] = 0;
            }

            // The length byte is replaced for each chunk in the loop below.
            _pkt[1] = this._selTargetDev;
            _pkt[2] = 0x01;
            _pkt[3] = cmd_class;
            _pkt[4] = (byte)(cmd_id | 0x00);
            _pkt[5] = profile;

            // The data is sent in chunks of at most 48 bytes. Byte 7 holds the full length and
            // byte 8 holds the offset of this chunk. Both are single bytes, so lengths above 255
            // wrap.
            int toread = total;
            int index = 0;

            while (toread > 0)
            {
                int readlength;
                if (toread > 48)
                    readlength = 48;
                else
                    readlength = toread;

                // The same total and offset bytes that GetMultiPktCmd uses on the read side.
                _pkt[7] = (byte)total;
                _pkt[8] = (byte)index;

                for (int i = 0; i < readlength; i++)
                {
                    // Data bytes go from offset 9, so a 48-byte chunk ends at byte 56.
                    _pkt[9 + i] = buf[index + i];
                }

                // The chunk size plus 2 for the total and offset bytes.
                _pkt[2] = (byte)(readlength + 2);

                if (CmdProcess(ref _pkt, REPORT_SIZE, 0))
                {
                    if ((_pkt[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                    {
                        // The offset advances only after a ready reply; any other status stops the
                        // write.
                        index += readlength;
                        toread -= readlength;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }

            return true;
        }

        public bool GetWinLockAndMacStatus(ref byte win_lock, ref byte win_mac_status)
        {
            //Clear packet buffer.
            for (int j = 0; j < REPORT_SIZE; j++)
            {
                _pkt[j] = 0;
            }

            _pkt[1] = this._selTargetDev;
            _pkt[2] = 0x02;
            _pkt[3] = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_KEY;
            // KEY_WIN_LOCK_MAC_STATUS is 6, so byte 4 is 0x86.
            _pkt[4] = (byte)CLASS_KEY_CMD_LIST.KEY_WIN_LOCK_MAC_STATUS | GET_CMD;

            if (CmdProcess(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0))
            {
                if ((_pkt[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                {
                    // Win-lock state in byte 7, and the Mac mode in byte 8.
                    win_lock = _pkt[7];
                    win_mac_status = _pkt[8];

                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        public bool SetWinLockAndMacStatus(byte win_lock, byte win_mac_status)
        {
            //Clear packet buffer.
            for (int j = 0; j < REPORT_SIZE; j++)
            {
                _pkt[j] = 0;
            }

            _pkt[1] = this._selTargetDev;
            _pkt[2] = 0x02;
            _pkt[3] = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_KEY;
            _pkt[4] = (byte)(CLASS_KEY_CMD_LIST.KEY_WIN_LOCK_MAC_STATUS);

            _pkt[7] = win_lock;
            // The two values go where the read finds them.
            _pkt[8] = win_mac_status;

            if (CmdProcess(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0))
            {
                if ((_pkt[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        public bool GetFlashAttribute(ref FlashAttribute attr)
        {
            // A local buffer is used here, so the shared _pkt is not disturbed by flash commands.
            var cmd = new byte[REPORT_SIZE];

            // Byte 1 is zero here rather than _selTargetDev; the flash methods all start this way.
            cmd[1] = 0x0;
            cmd[2] = 0x01;
            cmd[3] = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_FLASH;
            // Class 12, command 0, so byte 4 is 0x80.
            cmd[4] = (byte)CLASS_FLASH_CMD_LIST.FLASH_CMD_ATTRIBUTE | GET_CMD;

            if (CmdProcess(ref cmd, TgUsbHidDevice.REPORT_SIZE, 0))
            {
                if ((cmd[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                {
                    // Byte 7 counts the attribute entries.
                    var length = cmd[7];
                    // The fields are decoded from fixed offsets, so every pass of this loop writes
                    // the same values. A length of 0 leaves attr unchanged.
                    for(int i = 0; i < length;i++)
                    {
                        attr.id = cmd[8];
                        attr.purpose = cmd[9];
                        // 32-bit big-endian, for example 00 10 00 00 gives 1048576.
                        attr.storageSize = (uint)((cmd[10] << 24) | (cmd[11] << 16) | (cmd[12] << 8) | (cmd[13]));
                        attr.eraseSize = (ushort)((cmd[14] << 8) | (cmd[15]));
                        attr.programSize = (ushort)((cmd[16] << 8) | (cmd[17]));
                    }

                    return true;
                }
            }
            else
            {
                return false;
            }

            // Reached when the transfer worked but the status was not ready.
            return false;
        }

        public bool GetFlashTableAccess(byte targetId, ref FlashTable table, int freamSize = 0x8000)
        {
            var cmd = new byte[REPORT_SIZE];

            cmd[1] = 0x0;
            cmd[2] = 0x01;
            cmd[3] = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_FLASH;
            cmd[4] = (byte)CLASS_FLASH_CMD_LIST.FLASH_CMD_TABLE_ACCESS | GET_CMD;
            // The target id goes in profile byte 5.
            cmd[5] = targetId;

            if (CmdProcess(ref cmd, TgUsbHidDevice.REPORT_SIZE, 0))
            {
                if ((cmd[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                {
                    // The frame size is read from the reply; the freamSize parameter, not this
                    // value, divides the gaps below.
                    table.FreamSize = (uint)((cmd[7] << 24) | (cmd[8] << 16) | (cmd[9] << 8) | (cmd[10]));
                    table.MaxVideoNumb = cmd[11];
                    table.ActiveId = cmd[12];
                    table.VideoNumb = cmd[13];

                    // A first pass collects raw entries; the second works out each slot's capacity
                    // from the next address.
                    var list = new List<VideoParam>();
                    for (int i = 0; i < table.VideoNumb; i++)
                    {
                        // Each entry is 6 bytes, a 16-bit count and a 32-bit address, both
                        // big-endian and starting at byte 14.
                        int j = 14 + i * 6;
                        ushort count = (ushort)((cmd[j] << 8) | (cmd[j + 1]));
                        uint address = (uint)((cmd[j + 2] << 24) | (cmd[j + 3] << 16) | (cmd[j + 4] << 8) | (cmd[j + 5]));
                        // A provisional capacity; the second loop computes the value that is
                        // actually stored.
                        ushort maxCount = 32;
                        list.Add(new VideoParam(count, maxCount, address));
                    }

                    for (int i = 0; i < table.VideoNumb; i++)
                    {
                        // The last slot has no next address, so it is measured against the fixed
                        // end.
                        ushort maxCount = 32;
                        if (i < (table.VideoNumb - 1))
                        {
                            // Capacity in frames is the gap to the next entry's address divided by
                            // the frame size. For example, a gap from 0x100000 to 0x200000 with a
                            // frame size of 0x8000 gives 32.
                            maxCount = (ushort)((list[i + 1].Address - list[i].Address)/freamSize);
                        }
                        else
                        {
                            // The last entry is measured up to address 0x500000.
                            maxCount = (ushort)((0x500000 - list[i].Address) / freamSize);
                        }

                        // This appends to table.VideoList, which must already be non-null, and
                        // existing entries are kept.
                        table.VideoList.Add(new VideoParam(list[i].Count, maxCount, list[i].Address));
                    }
                    // True on a ready reply, even when VideoNumb is 0 and nothing is appended.
                    return true;
                }
            }
            else
            {
                return false;
            }

            return false;
        }

        public bool SetFlashTableAccess(byte targetId, FlashTable table, int activeId)
        {
            var cmd = new byte[REPORT_SIZE];

            cmd[1] = 0x0;
            cmd[2] = 0x01;
            cmd[3] = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_FLASH;
            cmd[4] = (byte)CLASS_FLASH_CMD_LIST.FLASH_CMD_TABLE_ACCESS;
            // Byte 9 always carries 0x80 in place of a value derived from FreamSize.
            cmd[7] = (byte)((table.FreamSize << 24) & 0xff);
            cmd[8] = (byte)((table.FreamSize << 16) & 0xff);
            cmd[9] = 0x80;
            cmd[10] = (byte)(table.FreamSize & 0xff);
            cmd[11] = table.MaxVideoNumb;
            // activeId comes from the parameter, not from table.ActiveId.
            cmd[12] = (byte)activeId;
            cmd[13] = table.VideoNumb;

            // Each entry is 6 bytes from byte 14: a 16-bit count and a 32-bit address, the layout
            // GetFlashTableAccess reads.
            for (int i = 0; i < table.VideoList.Count; i++)
            {
                int j = 14 + i * 6;
                cmd[j] = (byte)((table.VideoList[i].Count >> 8) & 0xff);
                cmd[j + 1] = (byte)((table.VideoList[i].Count) & 0xff);
                cmd[j + 2] = (byte)((table.VideoList[i].Address >> 24) & 0xff);
                cmd[j + 3] = (byte)((table.VideoList[i].Address >> 16) & 0xff);
                cmd[j + 4] = (byte)((table.VideoList[i].Address >> 8) & 0xff);
                cmd[j + 5] = (byte)((table.VideoList[i].Address) & 0xff);
            }

            // The target id is set after the entries, in header byte 5.
            cmd[5] = targetId;

            if (CmdProcess(ref cmd, TgUsbHidDevice.REPORT_SIZE, 0))
            {
                if ((cmd[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                {
                    return true;
                }
            }
            else
            {
                return false;
            }

            return false;
        }
        public bool GetVideoData(byte[] addr, ref byte[] data)
        {
            var cmd = new byte[REPORT_SIZE];

            cmd[1] = 0x0;
            // The data length plus 5 for the op byte and 4 address bytes.
            cmd[2] = (byte)(data.Length + 5);
            cmd[3] = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_FLASH;
            cmd[4] = (byte)CLASS_FLASH_CMD_LIST.FLASH_CMD_MEMORY_ACCESS | GET_CMD;
            // The sub-op in byte 7 is 3 here, 1 for erase and 2 for program. Bytes 8-11 hold the
            // address in the order the caller supplies.
            cmd[7] = 0x3;
            cmd[8] = addr[0];
            cmd[9] = addr[1];
            cmd[10] = addr[2];
            cmd[11] = addr[3];

            if (CmdProcess(ref cmd, TgUsbHidDevice.REPORT_SIZE, 0))
            {
                if ((cmd[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                {
                    // The read data starts at reply byte 12, so data can be at most 53 bytes long.
                    Buffer.BlockCopy(cmd, 12, data, 0, data.Length);
                    return true;
                }
            }
            else
            {
                return false;
            }

            return false;
        }

        public bool EraseMemoryAccess(byte[] addr)
        {
            var cmd = new byte[REPORT_SIZE];

            cmd[1] = 0x0;
            cmd[2] = 0x01;
            cmd[3] = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_FLASH;
            cmd[4] = (byte)(CLASS_FLASH_CMD_LIST.FLASH_CMD_MEMORY_ACCESS);
            // Sub-op 1 selects erase at the given address; no data follows.
            cmd[7] = 0x1;
            cmd[8] = addr[0];
            cmd[9] = addr[1];
            cmd[10] = addr[2];
            cmd[11] = addr[3];

            if (CmdProcess(ref cmd, TgUsbHidDevice.REPORT_SIZE, 0))
            {
                if ((cmd[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                {
                    return true;
                }
            }
            else
            {
                return false;
            }

            return false;
        }

        public bool ProgramMemoryAccess(byte[] addr, byte[] data)
        {
            var cmd = new byte[REPORT_SIZE];

            cmd[1] = 0x0;
            // The length is 5 address and op bytes plus the data. The data must fit after byte 12
            // of the 65-byte report.
            cmd[2] = (byte)(data.Length + 5);
            cmd[3] = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_FLASH;
            cmd[4] = (byte)(CLASS_FLASH_CMD_LIST.FLASH_CMD_MEMORY_ACCESS);
            cmd[7] = 0x2;
            cmd[8] = addr[0];
            cmd[9] = addr[1];
            cmd[10] = addr[2];
            cmd[11] = addr[3];
            // The data goes in right after the address bytes; 53 bytes fill it to byte 64.
            Buffer.BlockCopy(data, 0, cmd, 12, data.Length);

            if (CmdProcess(ref cmd, TgUsbHidDevice.REPORT_SIZE, 0))
            {
                if ((cmd[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                {
                    return true;
                }
            }
            else
            {
                return false;
            }

            return false;
        }

        public bool SetFlashMemoryAccess(bool isApp)
        {
            var cmd = new byte[REPORT_SIZE];

            cmd[1] = 0x0;
            cmd[2] = 0x02;
            cmd[3] = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_FLASH;
            cmd[4] = (byte)(CLASS_FLASH_CMD_LIST.FLASH_CMD_MEMORY_ACCESS);

            // Byte 8 is 1 for isApp and 0 otherwise. Byte 7 stays 0.
            cmd[8] = (byte)(isApp?1:0);

            // A ready status is required, as for the other flash commands.
            if (CmdProcess(ref cmd, TgUsbHidDevice.REPORT_SIZE, 0))
            {
                if ((cmd[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                {
                    return true;
                }
            }
            else
            {
                return false;
            }

            return false;
        }

        public bool GetDeviceColor(ref byte color)
        {
            //Clear packet buffer.
            for (int j = 0; j < REPORT_SIZE; j++)
            {
                _pkt[j] = 0;
            }

            _pkt[1] = this._selTargetDev;
            _pkt[2] = 0x01;
            _pkt[3] = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_DEVICE;
            // DEV_CMD_DEVICE_COLOR is 0x27, so byte 4 is 0xA7.
            _pkt[4] = (byte)CLASS_DEVICE_CMD_LIST.DEV_CMD_DEVICE_COLOR | GET_CMD;

            if (CmdProcess(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0))
            {
                if ((_pkt[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                {
                    color = _pkt[7];
                    return true;
                }
            }

            return false;
        }

        public bool GetPerformaceStatus(ref byte status)
        {
            //Clear packet buffer.
            for (int j = 0; j < REPORT_SIZE; j++)
            {
                _pkt[j] = 0;
            }

            _pkt[1] = this._selTargetDev;
            _pkt[2] = 0x01;
            _pkt[3] = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_KEY;
            // KEY_PERFORMACE is 7, so byte 4 is 0x87.
            _pkt[4] = (byte)CLASS_KEY_CMD_LIST.KEY_PERFORMACE | GET_CMD;

            if (CmdProcess(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0))
            {
                if ((_pkt[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                {
                    status = _pkt[7];
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// GetKeyAssign for several keys in one request: from byte 7 one 8-byte record per key,
        /// laid out as GetKeyAssign's payload (key id, fn layer, function id, 5 data bytes). The
        /// function ids come back in func_ids and the data, 5 bytes a key, in buf. At most 7 keys
        /// fit in a report.
        /// </summary>
        public bool GetKeyAssignMulti(byte profile_id, byte[] key_ids, byte fn, ref byte[] func_ids, ref byte[] buf)
        {
            // too large for one report
            if (key_ids.Length * 8 > REPORT_SIZE - (IDX_PAYLOAD_BASE + 1))
                return false;

            //Clear packet buffer.
            for (int j = 0; j < REPORT_SIZE; j++)
            {
                _pkt[j] = 0;
            }

            _pkt[1] = this._selTargetDev;
            // Eight bytes per key, for example 7 keys give 56.
            _pkt[2] = (byte)(key_ids.Length * 8);
            _pkt[3] = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_KEY;
            _pkt[4] = (byte)CLASS_KEY_CMD_LIST.KEY_CMD_ASSIGN_MULTI | GET_CMD;

            _pkt[5] = profile_id;
            for (int i = 0; i < key_ids.Length; i++)
            {
                // Only the key id and fn layer of each record are filled; the remaining 6 bytes
                // are zero for the reply.
                _pkt[7 + i * 8] = key_ids[i];
                _pkt[8 + i * 8] = fn;
            }

            if (CmdProcess(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0))
            {
                if ((_pkt[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                {
                    for (int i = 0; i < key_ids.Length; i++)
                    {
                        // func_ids needs one slot per key, and buf 5 bytes per key.
                        func_ids[i] = _pkt[9 + i * 8];
                        Buffer.BlockCopy(_pkt, 10 + i * 8, buf, i * 5, 5);
                    }
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Stores the custom frame last sent to the LED region into the profile.
        /// </summary>
        public bool SaveCustomLed(byte profile_id, byte led_id)
        {
            //Clear packet buffer.
            for (int j = 0; j < REPORT_SIZE; j++)
            {
                _pkt[j] = 0;
            }

            _pkt[1] = this._selTargetDev;
            _pkt[2] = 0x01;
            _pkt[3] = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_LIGHTING;
            // LED_CMD_CUSTOM is 8, sent in write form.
            _pkt[4] = (byte)(CLASS_LIGHTING_CMD_LIST.LED_CMD_CUSTOM);

            _pkt[5] = profile_id;
            _pkt[7] = led_id;

            if (CmdProcess(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0))
            {
                if ((_pkt[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY)
                {
                    return true;
                }
            }

            return false;
        }

        ///////////////////////////////////////////////////////////////////////////////////////////////
        /// Magnetic axis (key travel) command function.
        /// 
        /// A request lists its keys from byte 7 as records: the key id followed by the key's value
        /// bytes (left zero in a read and filled by the reply), the way GetKeyAttribute and
        /// GetKeyAssign follow the key id with its values. Byte 2 is the records' length, 57 bytes
        /// at most. Travels and delays are single bytes on the first travel firmware (ITgTravel)
        /// and big-endian 16-bit values on the later ones (ITgTravelV2/V3, the ...V2 methods).

        private bool MaCmdHeader(CLASS_MA_CMD_LIST cmd_id, byte cmd_type, int size)
        {
            // too large for one report
            if (size > REPORT_SIZE - (IDX_PAYLOAD_BASE + 1))
                return false;

            //Clear packet buffer.
            for (int j = 0; j < REPORT_SIZE; j++)
            {
                // Every magnetic-axis request starts from a zeroed packet, so the value bytes in a
                // read are zero.
                _pkt[j] = 0;
            }

            _pkt[1] = this._selTargetDev;
            // The length is the combined size of the records.
            _pkt[2] = (byte)size;
            _pkt[3] = (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_MAGNETIC_AXIS;
            // cmd_type is GET_CMD or SET_CMD, so byte 4 becomes the read or write form.
            _pkt[4] = (byte)((byte)cmd_id | cmd_type);

            return true;
        }

        private bool MaCmdProcess()
        {
            if (CmdProcess(ref _pkt, TgUsbHidDevice.REPORT_SIZE, 0))
            {
                // The command succeeds only when the status nibble reads READY.
                return ((_pkt[1] & 0x0F) == (byte)CMD_STATUS.CMD_S_READY);
            }

            return false;
        }

        private bool MaGetRecords(CLASS_MA_CMD_LIST cmd_id, byte[] keys, int value_size, byte[] values)
        {
            // A record is the key id plus its values, for example 3 bytes with 2-byte values,
            // which allows 57 / 3 = 19 keys.
            int rec = value_size + 1;
            // A request that would not fit is refused before anything is sent.
            if (!MaCmdHeader(cmd_id, GET_CMD, keys.Length * rec))
                return false;

            for (int i = 0; i < keys.Length; i++)
            {
                // Each record begins with its key id; the value bytes stay zero in the request.
                _pkt[IDX_PAYLOAD_BASE + i * rec] = keys[i];
            }

            if (!MaCmdProcess())
                return false;

            for (int i = 0; i < keys.Length; i++)
            {
                // values must hold keys.Length * value_size bytes, filled in key order.
                Buffer.BlockCopy(_pkt, IDX_PAYLOAD_BASE + i * rec + 1, values, i * value_size, value_size);
            }
            return true;
        }

        private bool MaSetRecords(CLASS_MA_CMD_LIST cmd_id, byte[] keys, int value_size, byte[] values)
        {
            int rec = value_size + 1;
            if (!MaCmdHeader(cmd_id, SET_CMD, keys.Length * rec))
                return false;

            for (int i = 0; i < keys.Length; i++)
            {
                _pkt[IDX_PAYLOAD_BASE + i * rec] = keys[i];
                // values is read in the same key order that MaGetRecords writes it.
                Buffer.BlockCopy(values, i * value_size, _pkt, IDX_PAYLOAD_BASE + i * rec + 1, value_size);
            }

            return MaCmdProcess();
        }

        private static void PutWord(byte[] buf, int index, int value)
        {
            // Big-endian: for example 300 becomes 0x01, 0x2C.
            buf[index] = (byte)(value >> 8);
            buf[index + 1] = (byte)(value);
        }

        private static ushort GetWord(byte[] buf, int index)
        {
            // The inverse of PutWord: 0x01, 0x2C reads as 300.
            return (ushort)((buf[index] << 8) | buf[index + 1]);
        }

        /// <summary>
        /// The travel function of each key (TgKeyTravelFunctionIndex).
        /// </summary>
        public bool GetKeyFunction_MA(byte[] keys, ref byte[] functions)
        {
            // One byte per key; functions needs one slot per key.
            return MaGetRecords(CLASS_MA_CMD_LIST.MA_CMD_KEY_FUNCTION, keys, 1, functions);
        }

        public bool GetKeyFunction_MA(byte key, ref byte function)
        {
            // A one-key wrapper around the array form.
            byte[] functions = new byte[1];
            bool result = GetKeyFunction_MA(new byte[] { key }, ref functions);
            function = functions[0];
            return result;
        }

        /// <summary>
        /// Puts the keys back to the global trigger travel.
        /// </summary>
        public bool SetKeyNoramlTrigger(byte[] keys)
        {
            // With zero value bytes each record is just the key id, so up to 57 keys fit.
            return MaSetRecords(CLASS_MA_CMD_LIST.MA_CMD_NORMAL_TRIGGER, keys, 0, new byte[0]);
        }

        public bool GetSingleTrigger(byte[] keys, ref byte[] travels)
        {
            // Single-byte travel per key, for the first travel firmware.
            return MaGetRecords(CLASS_MA_CMD_LIST.MA_CMD_SINGLE_TRIGGER, keys, 1, travels);
        }

        public bool GetSingleTrigger(byte[] keys, ref ushort[] travels)
        {
            // Two bytes per key, so records are 3 bytes and at most 19 keys fit.
            byte[] data = new byte[keys.Length * 2];
            if (!MaGetRecords(CLASS_MA_CMD_LIST.MA_CMD_SINGLE_TRIGGER, keys, 2, data))
                return false;

            for (int i = 0; i < keys.Length; i++)
            {
                // Each travel is read big-endian from its two-byte slot.
                travels[i] = GetWord(data, i * 2);
            }
            return true;
        }

        public bool SetSingleTrigger(byte[] keys, byte[] travels)
        {
            // travels must hold one byte per key.
            return MaSetRecords(CLASS_MA_CMD_LIST.MA_CMD_SINGLE_TRIGGER, keys, 1, travels);
        }

        public bool SetSingleTrigger(byte[] keys, byte travel)
        {
            // The same travel is repeated for every key.
            byte[] travels = new byte[keys.Length];
            for (int i = 0; i < keys.Length; i++)
            {
                travels[i] = travel;
            }
            return SetSingleTrigger(keys, travels);
        }

        public bool SetSingleTrigger(byte[] keys, ushort[] travels)
        {
            byte[] data = new byte[keys.Length * 2];
            for (int i = 0; i < keys.Length; i++)
            {
                // Each travel is split big-endian into its key's slot.
                PutWord(data, i * 2, travels[i]);
            }
            return MaSetRecords(CLASS_MA_CMD_LIST.MA_CMD_SINGLE_TRIGGER, keys, 2, data);
        }

        public bool SetSingleTrigger(byte[] keys, ushort travel)
        {
            // The same 16-bit travel is repeated for every key.
            ushort[] travels = new ushort[keys.Length];
            for (int i = 0; i < keys.Length; i++)
            {
                travels[i] = travel;
            }
            return SetSingleTrigger(keys, travels);
        }

        /// <summary>
        /// First travel firmware: 3 bytes a key, initial, press and release travel, packed into
        /// one int as byte 0, 1 and 2.
        /// </summary>
        public bool GetRTTrigger(byte[] keys, ref int[] travels)
        {
            // Four-byte records allow 57 / 4 = 14 keys.
            byte[] data = new byte[keys.Length * 3];
            if (!MaGetRecords(CLASS_MA_CMD_LIST.MA_CMD_RAPID_TRIGGER, keys, 3, data))
                return false;

            for (int i = 0; i < keys.Length; i++)
            {
                // Byte 0 is the low part: 10, 20, 30 pack into 10 + 20 × 256 + 30 × 65536 =
                // 1971210.
                travels[i] = data[i * 3] | (data[i * 3 + 1] << 8) | (data[i * 3 + 2] << 16);
            }
            return true;
        }

        /// <summary>
        /// Later firmware: initial, press and release travel as three 16-bit values a key, in
        /// travels[3 * i] to travels[3 * i + 2].
        /// </summary>
        public bool GetRTTrigger(byte[] keys, ref ushort[] travels)
        {
            // Seven-byte records allow 57 / 7 = 8 keys.
            byte[] data = new byte[keys.Length * 6];
            if (!MaGetRecords(CLASS_MA_CMD_LIST.MA_CMD_RAPID_TRIGGER, keys, 6, data))
                return false;

            for (int i = 0; i < keys.Length * 3; i++)
            {
                // travels must hold 3 entries per key.
                travels[i] = GetWord(data, i * 2);
            }
            return true;
        }

        public bool SetRTTrigger(byte[] keys, int[] travels)
        {
            byte[] data = new byte[keys.Length * 3];
            for (int i = 0; i < keys.Length; i++)
            {
                // The inverse of the int read: each travel is unpacked low byte first.
                data[i * 3] = (byte)(travels[i]);
                data[i * 3 + 1] = (byte)(travels[i] >> 8);
                data[i * 3 + 2] = (byte)(travels[i] >> 16);
            }
            return MaSetRecords(CLASS_MA_CMD_LIST.MA_CMD_RAPID_TRIGGER, keys, 3, data);
        }

        public bool SetRTTrigger(byte[] keys, int travel)
        {
            // The same packed travel is used for every key.
            int[] travels = new int[keys.Length];
            for (int i = 0; i < keys.Length; i++)
            {
                travels[i] = travel;
            }
            return SetRTTrigger(keys, travels);
        }

        /// <summary>
        /// Later firmware: the one travel triple (initial, press, release) for every key.
        /// </summary>
        public bool SetRTTrigger(byte[] keys, ushort[] travel)
        {
            byte[] data = new byte[keys.Length * 6];
            for (int i = 0; i < keys.Length; i++)
            {
                // Initial, press and release each take two big-endian bytes in the key's 6-byte
                // slot.
                PutWord(data, i * 6, travel[0]);
                PutWord(data, i * 6 + 2, travel[1]);
                PutWord(data, i * 6 + 4, travel[2]);
            }
            return MaSetRecords(CLASS_MA_CMD_LIST.MA_CMD_RAPID_TRIGGER, keys, 6, data);
        }

        public bool GetGlobalTriggerTravel(ref byte travel)
        {
            if (!MaCmdHeader(CLASS_MA_CMD_LIST.MA_CMD_GLOBAL, GET_CMD, 1) || !MaCmdProcess())
                return false;

            // The single travel byte comes back at byte 7.
            travel = _pkt[7];
            return true;
        }

        public bool GetGlobalTriggerTravel(ref ushort travel)
        {
            if (!MaCmdHeader(CLASS_MA_CMD_LIST.MA_CMD_GLOBAL, GET_CMD, 2) || !MaCmdProcess())
                return false;

            // The two-byte form reads big-endian from bytes 7 and 8.
            travel = GetWord(_pkt, 7);
            return true;
        }

        public bool SetGlobalTriggerTravel(byte travel)
        {
            if (!MaCmdHeader(CLASS_MA_CMD_LIST.MA_CMD_GLOBAL, SET_CMD, 1))
                return false;

            // The global travel takes the one payload byte.
            _pkt[7] = travel;
            return MaCmdProcess();
        }

        public bool SetGlobalTriggerTravel(ushort travel)
        {
            if (!MaCmdHeader(CLASS_MA_CMD_LIST.MA_CMD_GLOBAL, SET_CMD, 2))
                return false;

            // Written big-endian into bytes 7 and 8.
            PutWord(_pkt, 7, travel);
            return MaCmdProcess();
        }

        /// <summary>
        /// MT record: key id, the two keys and the delay (1 byte; 2 bytes in the V2 form).
        /// </summary>
        public bool GetMTFunction(byte key, ref byte key1, ref byte key2, ref short delay)
        {
            byte[] data = new byte[3];
            if (!MaGetRecords(CLASS_MA_CMD_LIST.MA_CMD_MT, new byte[] { key }, 3, data))
                return false;

            // The three values follow the key id in the reply record.
            key1 = data[0];
            key2 = data[1];
            delay = data[2];
            return true;
        }

        public bool GetMTFunctionV2(byte key, ref byte key1, ref byte key2, ref short delay)
        {
            byte[] data = new byte[4];
            if (!MaGetRecords(CLASS_MA_CMD_LIST.MA_CMD_MT, new byte[] { key }, 4, data))
                return false;

            key1 = data[0];
            key2 = data[1];
            // The delay is 16-bit big-endian; values above 32767 turn negative in the short.
            delay = (short)GetWord(data, 2);
            return true;
        }

        public bool SetMTFunction(byte key, byte key1, byte key2, int delay)
        {
            // The delay is cut to its low byte.
            byte[] data = new byte[] { key1, key2, (byte)delay };
            return MaSetRecords(CLASS_MA_CMD_LIST.MA_CMD_MT, new byte[] { key }, 3, data);
        }

        public bool SetMTFunctionV2(byte key, byte key1, byte key2, int delay)
        {
            byte[] data = new byte[] { key1, key2, 0, 0 };
            // The delay goes big-endian into the last two bytes.
            PutWord(data, 2, delay);
            return MaSetRecords(CLASS_MA_CMD_LIST.MA_CMD_MT, new byte[] { key }, 4, data);
        }

        /// <summary>
        /// TGL record: key id, the toggled key and the delay (1 byte; 2 bytes in the V2 form).
        /// </summary>
        public bool GetTGLFunction(byte key, ref byte key1, ref short delay)
        {
            byte[] data = new byte[2];
            if (!MaGetRecords(CLASS_MA_CMD_LIST.MA_CMD_TGL, new byte[] { key }, 2, data))
                return false;

            key1 = data[0];
            // The one-byte delay is widened to short, so it ranges from 0 to 255.
            delay = data[1];
            return true;
        }

        public bool GetTGLFunctionV2(byte key, ref byte key1, ref short delay)
        {
            byte[] data = new byte[3];
            if (!MaGetRecords(CLASS_MA_CMD_LIST.MA_CMD_TGL, new byte[] { key }, 3, data))
                return false;

            key1 = data[0];
            // The 16-bit delay follows the toggled key.
            delay = (short)GetWord(data, 1);
            return true;
        }

        public bool SetTGLFunction(byte key, byte key1, int delay)
        {
            // The delay is cut to its low byte.
            byte[] data = new byte[] { key1, (byte)delay };
            return MaSetRecords(CLASS_MA_CMD_LIST.MA_CMD_TGL, new byte[] { key }, 2, data);
        }

        public bool SetTGLFunctionV2(byte key, byte key1, int delay)
        {
            byte[] data = new byte[] { key1, 0, 0 };
            // The delay is written big-endian after the toggled key.
            PutWord(data, 1, delay);
            return MaSetRecords(CLASS_MA_CMD_LIST.MA_CMD_TGL, new byte[] { key }, 3, data);
        }

        /// <summary>
        /// DKS record: key id, the four keys, then their four trigger conditions.
        /// </summary>
        public bool GetDKSFunction(byte key, ref byte key1, ref byte key2, ref byte key3, ref byte key4, ref byte trigger1, ref byte trigger2, ref byte trigger3, ref byte trigger4)
        {
            // Nine-byte records: the key id plus eight values.
            byte[] data = new byte[8];
            if (!MaGetRecords(CLASS_MA_CMD_LIST.MA_CMD_DKS, new byte[] { key }, 8, data))
                return false;

            key1 = data[0];
            key2 = data[1];
            key3 = data[2];
            key4 = data[3];
            trigger1 = data[4];
            trigger2 = data[5];
            trigger3 = data[6];
            trigger4 = data[7];
            return true;
        }

        public bool SetDKSFunction(byte key, byte key1, byte key2, byte key3, byte key4, byte trigger1, byte trigger2, byte trigger3, byte trigger4)
        {
            // The keys are listed first, then the four triggers, the order GetDKSFunction reads.
            byte[] data = new byte[] { key1, key2, key3, key4, trigger1, trigger2, trigger3, trigger4 };
            return MaSetRecords(CLASS_MA_CMD_LIST.MA_CMD_DKS, new byte[] { key }, 8, data);
        }

        /// <summary>
        /// ST record: key id and its ST mode; mode 0xFF clears the key's ST.
        /// </summary>
        public bool GetSTFunction(byte key, ref byte mode)
        {
            byte[] modes = new byte[1];
            // A one-key wrapper around the multi-key read.
            bool result = GetSTFunctionMulti(new byte[] { key }, ref modes);
            mode = modes[0];
            return result;
        }

        public bool GetSTFunctionMulti(byte[] keys, ref byte[] modes)
        {
            // One mode byte per key; modes needs one slot per key.
            return MaGetRecords(CLASS_MA_CMD_LIST.MA_CMD_ST, keys, 1, modes);
        }

        public bool SetSTFunction(byte key, byte mode)
        {
            // One key and one mode byte.
            return MaSetRecords(CLASS_MA_CMD_LIST.MA_CMD_ST, new byte[] { key }, 1, new byte[] { mode });
        }
    }
}
