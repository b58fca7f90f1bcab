/*
 * Configures a HID device's keys, lighting, macros and trigger travel through 65-byte reports:
 * byte 0 holds a report ID, then head, payload length, command and checksum, then up to 60 payload
 * bytes. Most public methods reset the shared _package with InitCmd, fill Data and Len, set the
 * checksum with GetCheckSum, flatten it with ComboReportData and pass the buffer to CmdProcess.
 * CmdProcess overwrites that buffer with the reply, so callers read fields at fixed offsets.
 * CmdProcess holds a mutex for the exchange and uses CommandParameter: file writes and reads, or
 * feature reports when IsDongle is set. InitCmd must start each request because it replaces
 * _package.
 */
using BelteTor;
using HidControl;
using Microsoft.Win32.SafeHandles;
using System;
using System.Collections.Generic;
using System.Threading;
using ToolLibrary;
using Win32API;

namespace UsbHidDevice
{
    /// <summary>
    /// One instance wraps one opened device handle (Handle and FilePath come from the base class).
    /// CmdProcess, CmdGetProcess and CmdProcessOld all take this instance's mutex, so only one
    /// exchange runs at a time on it.
    /// </summary>
    public class HyUsbHidDeviceOHID : UsbHidDeviceBase
    {
        /// <summary>
        /// Taken and released in the same method, so the thread that waits is the thread that
        /// releases. It covers only the exchange itself, not the building of _package that comes
        /// before it.
        /// </summary>
        private readonly Mutex _mutex = new Mutex();

        /// <summary>
        /// Chooses the transport in CmdProcess. True sends by feature reports through Cmd_Tg; false
        /// writes and reads the handle through Cmd_Process. Set by the constructor and carried over
        /// by the copy constructor.
        /// </summary>
        public bool IsDongle;

        #region About Protocol
        /// <summary>
        /// Offsets of the request package inside a report. ComboReportData writes the report ID at
        /// byte 0, then head, length, command and checksum, with payload from byte 5. Replies come
        /// back in the same layout, so the getters count payload positions from IDX_DATA.
        /// </summary>
        public const byte IDX_HEAD = 1;
        public const byte IDX_LENGTH = 2;
        public const byte IDX_COMMAND = 3;
        public const byte IDX_CHECK_SUM = 4;
        public const byte IDX_DATA = 5;
        /// <summary>
        /// REPORT_SIZE counts the report-ID byte, so 64 bytes follow it. DATA_SIZE (61) is the
        /// capacity InitCmd gives Data. Payload starts at byte 5, so only 60 bytes fit in a report,
        /// and both checksum methods sum data only for lengths 1 to 60.
        /// </summary>
        public static readonly uint REPORT_SIZE = 65;
        public static readonly uint DATA_SIZE = REPORT_SIZE - 4;

        /// <summary>
        /// GET_CMD is the high bit that CmdWrite sets on commands that write settings. Cmd_Process
        /// clears it again before it compares the reply's command byte.
        /// </summary>
        public const byte GET_CMD = 0x80;
        public const byte SET_CMD = 0x00;
        /// <summary>
        /// A second layout built around a status header. GetBatteryStatus, GetWirelessConnectStatus
        /// and the polling in CommandParameterTg use it: the status sits in the low nibble of byte
        /// 1, then size, class ID and command ID, with payload from byte 7.
        /// </summary>
        public const byte IDX_REPORT_ID = 0;
        public const byte IDX_HDR_STATUS = 1;
        public const byte IDX_HDR_SIZE = 2;
        public const byte IDX_HDR_CLASS = 3;
        public const byte IDX_HDR_ID = 4;
        public const byte IDX_HDR_PROFILE = 5;
        public const byte IDX_PAYLOAD_BASE = 7;

        /// <summary>
        /// One request before it is flattened. Len decides how many Data bytes ComboReportData
        /// copies, and it also enters the checksum. So Len must be set before GetCheckSum runs, and
        /// it must not exceed Data.Length or 60.
        /// </summary>
        public class Package
        {
            public byte Head;       //包头
            public byte Len;        //命令参数的长度，低位在前高位在后
            public byte Cmd;        //命令
            public byte CheckSum;   //校验  
            public byte[] Data;     //数据集

            public Package(byte head, byte len, byte cmd, byte checkSum, byte[] data)
            {
                Head = head;
                Len = len;
                Cmd = cmd;
                CheckSum = checkSum;
                Data = data;
            }

            public Package() { }

            /// <summary>
            /// Lays the package into a new 65-byte buffer, and trailing bytes that are not written
            /// stay zero. Array.Copy throws when Len is larger than Data.Length or when 5 + Len
            /// passes 65, so callers keep Len at 60 or below.
            /// </summary>
            public byte[] ComboReportData()
            {
                byte[] buffer = new byte[REPORT_SIZE];
                buffer[0] = 0x05;
                buffer[1] = Head;
                buffer[2] = Len;
                buffer[3] = Cmd;
                buffer[4] = CheckSum;
                Array.Copy(Data, 0, buffer, 5, Len);
                return buffer;
            }
        }

        #region New Protocol
        static public int USAGE
        {
            get { return 0x01; }
        }
        static public int USAGE_PAGE
        {
            get { return 0xFFA0; }
        }

        static public int USAGE_PAGE_DFU
        {
            get { return 0xFF00; }
        }

        /// <summary>
        /// Class IDs carried in header byte 3 of the status-header layout. CommandInfo maps them to
        /// names for log lines.
        /// </summary>
        private enum PROTOCOL_CMD_CLASS_LIST
        {
            CLASS_DEVICE = 0,
            CLASS_KEY = 1,
            CLASS_BUTTON = 2,
            CLASS_LIGHTING = 3,
            CLASS_SENSOR = 4,
            CLASS_PROFILE = 5,
            CLASS_MACRO = 6,
            CLASS_POWER = 7,
            CLASS_AUDIO = 8,
            CLASS_DFU = 9,
            CLASS_TEST = 10,
            CLASS_LCD = 11,
            CLASS_FLASH = 12,
            CLASS_MAGNETIC_AXIS = 13,
            CLASS_END = 10,
        }

        /// <summary>
        /// Values of the low nibble of reply byte 1. GetBatteryStatus and GetWirelessConnectStatus
        /// accept only READY. CommandParameterTg.Cmd_Process keeps polling until one of these
        /// arrives, then waits, resends or gives up depending on the value.
        /// </summary>
        private enum CMD_STATUS
        {
            CMD_S_EMPTY = 0,
            CMD_S_BUSY = 1,
            CMD_S_READY = 2,
            CMD_S_ERROR = 3,
            CMD_S_TIMEOUT = 4,
            CMD_S_NOTSUPPORT = 5,
        }

        public enum PageIndex
        {
            PageFn0 = 0,
            PageFn1 = 1,
            PageFn2 = 2,
            PageFn3 = 3,
            PageMode = 4,
            PageMM = 5,
        }

        enum CLASS_BTN_CMD_LIST
        {
            BTN_CMD_ID_LIST = 0,
            BTN_CMD_ATTRIBUTE = 1,
            BTN_CMD_DEBOUNCE = 2,
            BTN_CMD_ASSIGN = 3,
        };

        /// <summary>
        /// Command IDs for header byte 4 of the device class. CommandInfo names the same values in
        /// its device-class switch, and GetWirelessConnectStatus sends 0x20 with the get bit set.
        /// </summary>
        enum CLASS_DEVICE_CMD_LIST
        {
            DEV_CMD_FW_VER = 0x00,          /* 取得設備SW版本　Format: Raw Data, Num: 3, Unit: BCD */
            DEV_CMD_HW_VER = 0x01,          /* 取得設備HW版本　Format: Raw Data, Num: 3, Unit: BCD */
            DEV_CMD_SN = 0x02,              /* 取得設備SN　　　Format: Raw Data, Num: 17, Unit: ASCII */
            DEV_CMD_DEVICE_MODE = 0x03,     /* 取得設備模式　　Format: Raw Data, Num: 1, Unit: Enum */
            DEV_CMD_POLLING_PERIOD = 0x04,  /* 取得设备帧间隔  Format: Raw Data, Num: 1, Unit: 123 */
            DEV_CMD_EDITION = 0x05,         /* 取得設備版本管理Format: Raw Data, Num: 1, Unit: Uint8 */
            DEV_CMD_MID = 0x06,             /* 取得設備MID　　 Format: Raw Data, Num: 2, Unit: Uint16 */
            DEV_CMD_NAME = 0x07,            /* 取得設備名稱　　 Format: Raw string, */
            DEV_CMD_RESET = 0x08,           /* 復位設備　　　　Format: Raw Data, Num: 3, Unit: 0x00 0x00 0x00 */

            DEV_CMD_DOCK_FW_VER = 0x10,     /* 取得 Dock SW版本 Format: Raw Data, Num: 3, Unit: BCD */
            DEV_CMD_DOCK_SN = 0x11,         /* 取得 Dock SN　　 Format: Raw Data, Num: 17, Unit: ASCII */
            DEV_CMD_DOCK_EDITION = 0x12,    /* 取得 Dock 版本管理Format: Raw Data, Num: 1, Unit: Uint8 */
            DEV_CMD_DOCK_MID = 0x13,        /* 取得 Dock MID　　 Format: Raw Data, Num: 2, Unit: Uint16 */

            DEV_CMD_WIRELESS_CONNECT_STATUS = 0x20,     /* 取得設備連線狀態　Format: Raw Data, Num: 1, Unit: bit[0:2] */
            DEV_CMD_WIRELESS_RSSI = 0x21,               /* 取得設備信號強度  Format: Raw Data, Num: 1, Unit: int8 */
            DEV_CMD_RF_PROTOCOL_VER = 0x22,             /* RF通信協议版本    Format: Raw Data, Num: 2, Unit: Uint16 */
            DEV_CMD_WIRELESS_PAIR = 0x23,               /* 无线配对操作     Format: Raw Data, Num: 2, Unit: Uint8 */

            DEV_CMD_DEVICE_COLOR = 0x27,				/* 设备颜色     Format: Raw Data, Num: 1, Unit: Uint8 */
        };

        enum CLASS_DFU_CMD_LIST
        {
            DFU_CMD_ATTRIBU = 0x00,
            DFU_CMD_PREPARE = 0x01,
            DFU_CMD_FILE = 0x02,
            DFU_CMD_CRC = 0x03,
            DFU_CMD_EXIT = 0x04,
            DFU_CMD_ENTRY = 0x05,
        };

        enum CLASS_FLASH_CMD_LIST
        {
            FLASH_CMD_ATTRIBUTE = 0x00,
            FLASH_CMD_TABLE_ACCESS = 0x01,
            FLASH_CMD_MEMORY_ACCESS = 0x02,
        };

        enum CLASS_KEY_CMD_LIST
        {
            KEY_CMD_ID_LIST = 0,
            KEY_CMD_ATTRIBUTE = 1,
            KEY_CMD_DEBOUNCE = 2,
            KEY_CMD_ASSIGN = 3,
            KEY_CMD_ANALOG_ACTUATION_POINT = 4,
            KEY_CMD_FN_LOCK = 5,
            KEY_WIN_LOCK_MAC_STATUS = 6,
            KEY_PERFORMACE = 7,
        };

        enum CLASS_LCD_CMD_LIST
        {
            LCD_CMD_BRIGHTNESS = 0x01,
            LCD_CMD_LANGUAGE = 0x03,
        };

        enum CLASS_LIGHTING_CMD_LIST
        {
            LED_CMD_ID_LIST = 0x00,
            LED_CMD_ATTRIBUTE = 0x01,
            LED_CMD_EFFECT = 0x02,
            LED_CMD_BRIGHTNESS = 0x03,
            LED_CMD_FRAME = 0x04,
            LED_CMD_CAL_DATA = 0x05,/* 恢复出厂，直接读取七彩校针的数据 */
            LED_CMD_CHARGE_CTRL = 0x06,
            LED_CMD_DPI_STAGE_INDICATOR_COLOR = 0x07,
            LED_CMD_CUSTOM = 0x08,
        };

        enum CLASS_MACRO_CMD_LIST
        {
            MCO_CMD_SOTRAGE_INFO = 0,//GET only
            MCO_CMD_ID_LIST = 1,
            MCO_CMD_CREATE = 2,
            MCO_CMD_DELETE = 3,
            MCO_CMD_NAME = 4,
            MCO_CMD_MEMORY = 5,
            MCO_CMD_MINI_DELAY = 6,
        };

        enum CLASS_MA_CMD_LIST		/* Magnetic Axis Command */
        {
            MA_CMD_KEY_FUNCTION = 0x00,
            MA_CMD_NORMAL_TRIGGER = 0x01,
            MA_CMD_SINGLE_TRIGGER = 0x02,
            MA_CMD_RAPID_TRIGGER = 0x03,
            MA_CMD_MT = 0x04,
            MA_CMD_TGL = 0x05,
            MA_CMD_DKS = 0x06,
            MA_CMD_GLOBAL = 0x07,
            MA_CMD_ADC_TEST = 0x08,
            MA_CMD_TRAVEL_TEST = 0x09,
            MA_CMD_TRAVEL_CALIBRATION = 0x0A,
        };

        enum CLASS_POWER_CMD_LIST
        {
            PWR_CMD_BAT_STATUS = 0x00,      /* 电池状态 */
            PWR_CMD_TIME_2_DIM = 0x01,      /* 多少时间后变暗 0:Never */
            PWR_CMD_TIME_2_SLEEP = 0x02,    /* 多少时间后进入休眠 */
            PWR_CMD_LOW_INDICATOR_CTRL = 0x03, //Battery
            PWR_CMD_MAX_LED_BRIGHTNESS = 0x04,
            PWR_CMD_ADC = 0x05,				 //Battery
        };

        enum CLASS_PROFILE_CMD_LIST
        {
            PFL_CMD_ID_LIST = 0x00,
            PFL_CMD_CREATE = 0x01,
            PFL_CMD_DELETE = 0x02,
            PFL_CMD_ACTIVE = 0x03,
            PFL_CMD_NAME = 0x04,
            PFL_CMD_RESET = 0x05,
        };

        enum CLASS_SENSOR_CMD_LIST
        {
            SNR_CMD_ATTRIBUTE = 0x00,
            SNR_CMD_STATUS = 0x01,
            SNR_CMD_LIFTED_INDCATOR_CTRL = 0x02,
            SNR_CMD_DPI_CFG = 0x03,
            SNR_CMD_DPI_ACTIVE = 0x04,
            SNR_CMD_MODE = 0x05,
            SNR_CMD_LIFTED_SETTING = 0x06,
            SNR_CMD_MANUAL_CALIBRATION = 0x07,
            SNR_CMD_LIFTED_SETTING_V2 = 0x08,
            SNR_CMD_DPI_TEMPORARY = 0x09,
            SNR_CMD_FEATURE_CTRL = 0x0A,
        };

        enum CLASS_TEST_CMD_LIST
        {
            TEST_CMD_USB_VID_PID = 0x00,
            TEST_CMD_MANUFACTURER_STRING = 0x01,
            TEST_CMD_PRODUCT_STRING = 0x02,
            TEST_CMD_USB_RESET = 0x03,
            TEST_CMD_USB_REPORT = 0x04,

            TEST_CMD_KB = 0x10,
            TEST_CMD_MOUSE = 0x20,
            TEST_CMD_SIGNAL_GENERATOR = 0x30,
            TEST_CMD_RF_TEST = 0x31,

            TEST_CMD_FACTORY_DEFAULT_SETTING = 0x40,
            TEST_CMD_PRODUCT_TIMESTAMP = 0x41,
        };

        enum CLASS_AUDIO_CMD_LIST
        {
            AUD_CMD_ATTRIBUTE = 0x00,
            AUD_CMD_SPK_VOL = 0x01,
            AUD_CMD_SPK_MUTE_STATUS = 0x02,
            AUD_CMD_SPK_EQ = 0x03,
            AUD_CMD_MIC_VOL = 0x04,
            AUD_CMD_MIC_MUTE_STATUS = 0x05,
            AUD_CMD_MIC_EQ = 0x06,
            AUD_CMD_BOOST_GAIN = 0x07,
            AUD_CMD_PLAYBACK = 0x08,
        };
        #endregion

        #endregion

        #region Api默认函数
        /// <summary>
        /// Handle -1 marks that no device is open. ReOpen and ReopenDevice act only when Handle is
        /// above zero, so a new instance has to be opened elsewhere before any request can succeed.
        /// </summary>
        public HyUsbHidDeviceOHID(bool isDongle = false)
        {
            Handle = -1;
            Manufacturer = "";
            ProductName = "";
            FilePath = "";
            IsDongle = isDongle;
        }

        /// <summary>
        /// Copies the identity fields. Paths and phNames become new lists, so later edits to one
        /// object's lists do not reach the other. Handle is copied as a value, so both objects use
        /// the same OS handle. Each object still has its own mutex and _package, so requests on the
        /// two do not wait for each other.
        /// </summary>
        public HyUsbHidDeviceOHID(HyUsbHidDeviceOHID hidDevice)
        {
            Handle = hidDevice.Handle;

            Vid = hidDevice.Vid;
            Pid = hidDevice.Pid;
            Manufacturer = hidDevice.Manufacturer;
            ProductName = hidDevice.ProductName;

            Paths = new List<string>(hidDevice.Paths);
            phNames = new List<string>(hidDevice.phNames);

            ParentPath = hidDevice.ParentPath;
            FilePath = hidDevice.FilePath;
            IsDongle = hidDevice.IsDongle;
        }

        /// <summary>
        /// Marks a command as a write by setting bit 7 and keeping the low seven bits. Example:
        /// CMD_KEY 0x10 becomes 0x90 and CMD_ORDER 0x00 becomes 0x80. Read requests send the bare
        /// index without this call.
        /// </summary>
        private byte CmdWrite(byte cmd)
        {
            return (byte)(GET_CMD | (cmd & 0x7F));
        }

        /// <summary>
        /// Checksum over a flat report. It adds head + 1, length + 2 and command + 3, then each
        /// payload byte plus its index plus 4, all modulo 256. Example from GetDeviceInformation,
        /// with head 0xAA, length 0 and command 0x01: 0xAB, then 0xAD, then 0xB1. The payload is
        /// skipped when the length is 0 or above 60.
        /// </summary>
        public byte CheckSum(byte[] data)
        {
            byte checkSum = 0;
            byte dataLen = data[IDX_LENGTH];

            checkSum = (byte)(checkSum + data[IDX_HEAD] + 1);
            checkSum = (byte)(checkSum + dataLen + 2);
            checkSum = (byte)(checkSum + data[IDX_COMMAND] + 3);

            if ((dataLen > 0) && (dataLen <= REPORT_SIZE - IDX_DATA))
            {
                for (byte i = 0; i < dataLen; i++)
                {
                    checkSum = (byte)(checkSum + data[IDX_DATA + i] + i + 4);
                }
            }
            return checkSum;
        }

        /// <summary>
        /// Same formula as CheckSum, but read from a Package. Data is added only when Len is 1 to
        /// 60 and Data is not null. Example for SetOrder(ORDER_SAVE_USER): head 0xAA gives 0xAB,
        /// Len 1 gives 0xAE, command 0x80 gives 0x31 after wrapping, and data 0x02 at index 0 gives
        /// 0x37.
        /// </summary>
        public byte GetCheckSum(Package package)
        {
            byte checkSum = 0;
            int dataLen = package.Len;

            checkSum = (byte)(checkSum + package.Head + 1);
            checkSum = (byte)(checkSum + package.Len + 2);
            checkSum = (byte)(checkSum + package.Cmd + 3);

            if ((dataLen > 0) && (dataLen < DATA_SIZE))
            {
                if (package.Data != null)
                {
                    for (int i = 0; i < dataLen; i++)
                    {
                        checkSum = (byte)(checkSum + package.Data[i] + i + 4);
                    }
                }
            }
            return checkSum;
        }

        /// <summary>
        /// A shared scratch request that every InitCmd call rebuilds. Most builders then assign a
        /// sized array to Data, replacing the 61-byte buffer InitCmd created, and set Len from that
        /// array.
        /// </summary>
        private Package _package = new Package();
        /// <summary>
        /// Starts a request: a new Package with head 0xAA, the given command byte, a zeroed 61-byte
        /// Data and Len 0. SetLedEffect writes into this default buffer directly; the other
        /// builders swap in their own array.
        /// </summary>
        private void InitCmd(byte CmdIndex)
        {
            _package = new Package();
            _package.Head = 0xaa;
            _package.Cmd = CmdIndex;
            _package.Data = new byte[DATA_SIZE];
            _package.Len = 0;
        }

        /// <summary>
        /// Sends one request and gets its reply while holding the mutex. The report is copied into
        /// a CommandParameter, which retries or reopens on its own, and its final Report is copied
        /// back over the first size bytes of report. On success the caller's buffer holds the
        /// reply. On failure it holds the request again (Cmd_Process) or the last feature report
        /// read (Cmd_Tg), so callers read fields only when the result is true.
        /// </summary>
        public bool CmdProcess(ref byte[] report, uint size, int waitTime = 0)
        {
            _mutex.WaitOne();
            // The CommandParameter constructor copies size bytes out of report, so report must be
            // at least size long.
            CommandParameter cp = new CommandParameter(this, report, size, waitTime);
            if (IsDongle)
            {
                cp.Cmd_Tg();
            }
            else
            {
                cp.Cmd_Process();
            }
            Buffer.BlockCopy(cp.Report, 0, report, 0, (int)size);
            _mutex.ReleaseMutex();
            return cp.Result;
        }


        /// <summary>
        /// Parses the 60-byte payload from GetDeviceInformation: mode at 6, a 17-byte serial block
        /// at 7 and a 17-byte ASCII version text at 24. The text is used only when splitting on NUL
        /// gives two or three parts. Then the first part must split on 'V' into two, and the rest
        /// into three dot-separated numbers. Example: "FW V1.20.3" leaves "1.20.3", so fwVer
        /// becomes {1, 20, 3}. Otherwise fwVer stays {0, 0, 0}. A non-numeric part, or one above
        /// 255, makes Convert.ToByte throw.
        /// </summary>
        public void AnalyzeInformationData(byte[] data, out byte[] fwVer, out byte[] sn, out byte mode)
        {
            mode = data[6];

            sn = new byte[17];
            Buffer.BlockCopy(data, 7, sn, 0, 17);

            fwVer = new byte[3];
            // Encoding.ASCII turns bytes above 0x7F into '?', so such bytes can never parse as
            // digits.
            string[] strs = System.Text.Encoding.ASCII.GetString(data, 24, 17).Split('\0');
            if (strs.Length == 2 || strs.Length == 3)
            {
                strs = strs[0].Split('V');
                if (strs.Length == 2)
                {
                    strs = strs[1].Split('.');
                    if (strs.Length == 3)
                    {
                        fwVer[0] = Convert.ToByte(strs[0]);
                        fwVer[1] = Convert.ToByte(strs[1]);
                        fwVer[2] = Convert.ToByte(strs[2]);
                    }
                }
            }
        }

        /// <summary>
        /// Fetches the information block and decodes the serial number. Byte 0 of the 17-byte block
        /// is a length, and the next that many bytes are UTF-8. Example: 05 'A' 'B' 'C' 'D' 'E'
        /// gives "ABCDE". A length above 16 makes BlockCopy throw, and a failed request yields an
        /// empty string.
        /// </summary>
        public string GetSN()
        {
            string strSN = "";

            if (GetDeviceInformation(out byte[] dataInfo))
            {
                AnalyzeInformationData(dataInfo, out byte[] fwVer, out byte[] sn, out byte mode);
                byte[] temp = new byte[sn[0]];
                Buffer.BlockCopy(sn, 1, temp, 0, temp.Length);

                strSN = System.Text.Encoding.UTF8.GetString(temp);
            }
            return strSN;
        }

        /// <summary>
        /// Reads one input report without sending anything, under the same mutex as CmdProcess. The
        /// copy back uses report.Length, so report must be no longer than size.
        /// </summary>
        public bool CmdGetProcess(ref byte[] report, uint size, int waitTime = 0)
        {
            _mutex.WaitOne();
            CommandParameter cp = new CommandParameter(this, report, size, waitTime);
            cp.CmdGet();
            System.Buffer.BlockCopy(cp.Report, 0, report, 0, report.Length);
            _mutex.ReleaseMutex();
            return cp.Result;
        }

        /// <summary>
        /// Builds the report by hand: CMD_SYNC with an empty payload, and a checksum from CheckSum
        /// (0xB1 for these bytes). Byte 0 is left at 0 here, whereas ComboReportData writes 0x05.
        /// The 200 ms wait applies before the first read in Cmd_Process, while Cmd_Tg sleeps a
        /// fixed 10 ms. On success, data gets reply bytes 5 to 64.
        /// </summary>
        public bool GetDeviceInformation(out byte[] data)
        {
            int dataLen = (int)REPORT_SIZE - IDX_DATA;
            data = new byte[dataLen];

            byte[] buffer = new byte[REPORT_SIZE];
            buffer[1] = 0xaa;
            buffer[2] = 0x00;
            buffer[3] = (byte)CommandIndex.CMD_SYNC;
            buffer[4] = CheckSum(buffer);

            bool rv = CmdProcess(ref buffer, REPORT_SIZE, 200);
            if (rv)
            {
                Buffer.BlockCopy(buffer, IDX_DATA, data, 0, dataLen);
            }
            return rv;
        }

        /// <summary>
        /// No device exchange: it splits the base class's Ver into its high and low bytes. Example:
        /// Ver 0x0102 gives {0x01, 0x02}. ver needs at least two elements.
        /// </summary>
        public bool GetFirmwareVer(ref byte[] ver)
        {
            ver[0] = (byte)((Ver >> 8) & 0xff);
            ver[1] = (byte)(Ver & 0xff);
            return true;
        }

        /// <summary>
        /// Uses the status-header layout: size 4, class 7 (CLASS_POWER) and command 0x80, which is
        /// GET_CMD combined with PWR_CMD_BAT_STATUS 0. Success also needs READY in the low nibble
        /// of reply byte 1. The four values come from bytes 7 to 10.
        /// </summary>
        public bool GetBatteryStatus(ref byte status, ref byte currLevel, ref byte maxLevel, ref byte critialLevel)
        {
            byte[] buffer = new byte[REPORT_SIZE];
            buffer[1] = 0x10;
            buffer[2] = 0x04;
            buffer[3] = 0x07;
            buffer[4] = 0x80;

            bool rv = CmdProcess(ref buffer, REPORT_SIZE);
            if (rv)
            {
                rv = ((buffer[IDX_HEAD] & 0x0f) == (byte)CMD_STATUS.CMD_S_READY);
                if (rv)
                {
                    status = buffer[IDX_PAYLOAD_BASE];
                    currLevel = buffer[IDX_PAYLOAD_BASE + 1];
                    maxLevel = buffer[IDX_PAYLOAD_BASE + 2];
                    critialLevel = buffer[IDX_PAYLOAD_BASE + 3];
                }
            }
            return rv;
        }

        /// <summary>
        /// The INFO_ID_ offsets and the 17-byte lengths match the positions AnalyzeInformationData
        /// reads. The chunk limits fill the 60-byte payload exactly: 15 × 4 for single and
        /// dead-zone travel, 12 × 5 for rapid-trigger travel, key assignment and key colour, and 4
        /// × 15 for combo keys.
        /// </summary>
        const int INFO_ID_BOARD_ID = 0;
        const int INFO_ID_FW_SIZE = 4;
        const int INFO_ID_RUN_MODE = 6;
        const int INFO_ID_SN = 7;
        const int INFO_ID_FW_VER = 24;
        const int SN_LENGTH = 17;
        const int FW_LENGTH = 17;
        const int MAX_SINGLE_KEY = 15;
        const int MAX_RT_KEY = 12;
        const int MAX_DT_KEY = 15;
        const int MAX_DKS_KEY = 4;
        const int MAX_MT_KEY = 7;
        const int MAX_ST_KEY = 30;

        const ushort TG_VID = 0x260D;
        const ushort TG_DFU_PID = 0xFFFA;

        /// <summary>
        /// Written into header byte 1 of the request that GetWirelessConnectStatus builds.
        /// </summary>
        private byte _selTargetDev;
        /// <summary>
        /// Created by InitHidUsbController from the current Handle, used by Cmd_Set and released by
        /// Free. Until it is created, Cmd_Set returns false.
        /// </summary>
        private TgHidUsb _hidUsbControl;

        //Protocol
        enum CommandIndex : byte
        {
            /// <summary>
            /// Command bytes for report byte 3. Reads send these values as they are, while writes
            /// pass them through CmdWrite first. A reply whose byte 3 is CMD_FAIL fails the request
            /// at once in Cmd_Process.
            /// </summary>
            CMD_FAIL = 0xFF,            //Fail

            //CLASS_DEVICE
            CMD_ORDER = 0x00,           //命令
            /// <summary>
            /// GetDeviceInformation sends this one with a hand-built report rather than through
            /// _package.
            /// </summary>
            CMD_SYNC = 0x01,            //同步数据
                                        //CLASS_KEY
            CMD_KEY = 0x10,             //普通按键 
            CMD_MT = 0x11,              //多态按键 
            CMD_TGL = 0x12,             //开关按键 
            CMD_DKS = 0x13,             //组合按键 
            CMD_AKS = 0x14,             //模拟开关按键 
            CMD_TRIGGER = 0x15,         //特便磁轴模式
                                        //CLASS_LIGHTING
            CMD_LED_EFFECT = 0x16,      //灯光模式 
            CMD_RGB_KEY = 0x17,         //灯光控制 
            CMD_RGB_MATRIX = 0x18,      //颜色矩阵 

            //CLASS_Macro
            CMD_MACRO_DATA = 0x19,      //宏命令
            CMD_KEY_DATA_REPORT = 0x1A, //按键数据上报
                                        //CLASS_SENSOR
            CMD_CURVE = 0x1B,           //传感器曲线设置
            CMD_NORMAL = 0x1C,          //普通磁轴模式
            CMD_SINGLE = 0x1D,          //独立磁轴模式
            CMD_RT = 0x1E,              //快速触发模式
            CMD_DT = 0x1F,              //死区触发模式
                                        //CLASS_Macro
            CMD_MACRO = 0x20,           //宏命令
            CMD_APPEND = 0x21,          //追加命令
                                        //CLASS_KEY
            CMD_MTP = 0x22,           //多态按键
                                      //CLASS_KEY
            CMD_QUICK = 0x23,
        }

        public enum DKSKeyFlag
        {
            Flag_Press = 0x01,      //触发方向,0x00表示起始方向,0x01目的方向
            Flag_Press_Hold = 0x02, //0x00暂停,0x01保持
            Flag_Bottom = 0x04,     //0x00表示没有到达底部,0x01表示已经到达底部
            /// <summary>
            /// This flag covers two bits (0x18), so testing it needs a mask comparison, not a
            /// single-bit test.
            /// </summary>
            Flag_Bottom_Hold = 0x08 | 0x10,  //微动到底暂停,0x11锁定
            Flag_Up = 0x20,         //0x00没有到达顶部,0x20已经到达顶部
            Flag_Up_Hold = 0x40,    //0x00微动开关松开点没有,0x01已经到达
            Flag_Free = 0x80,       //自由属性,0x01自由使用,0x00用户不能设置
        }

        //Command Index
        private enum OrderIndex
        {
            /// <summary>
            /// Order IDs travel as the first payload byte, report byte 5, of a CMD_ORDER request.
            /// Cmd_Process requires the reply to echo that same byte 5, so query results start at
            /// report byte 6.
            /// </summary>
            ORDER_MANUFACTURER = 0x00,      /* 无意义　Format: Raw Data, Num: -, Unit: - */
            ORDER_BULLD = 0x01,             /* 执行SD Card中指定的FW升级文件 Format: Raw Data, Num: -, Unit: - */
            ORDER_SAVE_USER = 0x02,         /* 铱存 Settings All Format: Raw Data, Num: -, Unit: - */
            ORDER_RELOAD = 0x03,            /* 重新读取数据 Format: Raw Data, Num: -, Unit: - */
            ORDER_RESET = 0x04,             /* 复位１ FW Format: Raw Data, Num: -, Unit: - */
            ORDER_FACTORY = 0x05,           /* 恢复出厂 Format: Raw Data, Num: -, Unit: - */
            ORDER_GRAY_WRITE = 0x06,        /* 强制烧写驱动 Format: HIDR，Num: 3, Unit: - */
            ORDER_QUERY_VERSION_HEX = 0x07, /* 查询固件版本Format: Raw, Num: 3,  Unit: - */
            ORDER_QUERY_VERSION_STR = 0x08, /* 查询固件版本Format: TEXT,Num: 16, Unit: - */
            ORDER_QUERY_SN = 0x09,          /* 查询设备SN Format: TEXT, Num: 16, Unit: - */
            ORDER_QUERY_SNPRODUCT_SN = 0x0A,/* 查询SN_PRODUCT Format: TEXT, Num: 16, Unit: - */

            ORDER_QUICK_MODE = 0x10,        /* 快速模式 Format: Raw , Num: 1, Unit: 0:竞技模式, 1:竞技模式2, 2: C模式 */
            /// <summary>
            /// Setting this order (command byte 0x80, byte 5 equal to 0x11) makes Cmd_Process
            /// return right after the write, without reading a reply.
            /// </summary>
            ORDER_REPORT_RATE = 0x11,       /* 设备回报率  Format: Raw Data, Num: 1, Unit: 123 */
            ORDER_RGB_ON = 0x12,            /* RGB模式 Format: Raw Data, Num: 1, Unit: bit[4]:光效是否开机后默认开关 bit[0:1]:开关机时光效, 0x09,0x1F */
            ORDER_RGB_BACK = 0x13,          /* 背景灯 Format: Raw Data, Num: 1, Unit: bit[0:2]:背景灯 */
            ORDER_RGB_COLOR = 0x14,         /* 自定义彩色模式下的颜色 Format: Raw Data, Num: 10, Unit: Unit Color RBG*10*/
            ORDER_RGB_REVERSE = 0x15,       /* RGB反转 Format: Raw Data, Num: 1, Unit: bit[0]: 左右/上下反转 */
            ORDER_RGB_SUB_GRAY = 0x16,      /* RGB子模式＋亮度＋局部按键反色 Format: Raw Data, Num: 3, Unit: 光效 亮度 局部关闭 */
            ORDER_RGB_SUB_MODE = 0x17,      /* RGB子模式＋亮度 Format: Raw Data, Num: 2, Unit: 光效 亮度 */
            ORDER_RGB_SUB_READ = 0x18,      /* RGB子模式＋亮度 Format: Raw Data, Num: 1/2, Unit: 光效 亮度 */
            ORDER_RGB_IDX = 0x19,

            ORDER_QS_LOCKWIN = 0x20,        /* Win Lock state Query Format: Raw Data, Num: 1, Unit: */
            ORDER_QS_WIN = 0x21,            /* Win Lock state Set Format: Raw Data, Num: 1, Unit: */
            ORDER_QS_MAC = 0x22,            /* Mac state Query Format: Raw Data, Num: 1, Unit: */
            ORDER_QS_BASE = 0x23,           /*  Format: Raw Data, Num: 1, Unit: */
            ORDER_QS_LINEAR = 0x24,         /*  Travel Mode */
            ORDER_QS_SWICTH = 0x26,         /*  Toggle mode */

            ORDER_AUTO_RP_HH = 0x30,
            ORDER_TRIGGER = 0x31,           /* 周期触发形成多态Div长度 Format: 1 Bytes, Num: 1, Unit: Second */
            ORDER_PROFILE_TAB = 0x32,       /* 配置文件切换 Format: Raw Data, Num: 1, Unit: */
            ORDER_AUTO_CALIBRATION = 0x33,  /* Magnetic axis auto calibration */
            ORDER_MANUAL_CALIBRATION = 0x34, /* Magnetic axis manual calibration */

            ORDER_ADJ_DEAD_ZONE = 0xF6,

            /// <summary>
            /// GetTravelAdjustData reads the reply to this order as twelve 32-bit values.
            /// </summary>
            ORDER_ADJ_STATUS = 0xFA,        /* adjutst position status. */
            ORDER_RATE_TEST = 0xFD,
        }

        /// <summary>
        /// Carries one exchange: a private copy of the request in Report, the wait time and the
        /// outcome in Result. After the call, the owning device's CmdProcess, CmdGetProcess or
        /// CmdProcessOld copies Report back to the caller.
        /// </summary>
        private class CommandParameter
        {
            private int _waitTime;
            private HyUsbHidDeviceOHID _hyDevice;
            public byte[] Report;
            public bool Result;

            public CommandParameter(HyUsbHidDeviceOHID device, byte[] report, uint size, int waitTime)
            {
                _hyDevice = device;
                _waitTime = waitTime;
                Report = new byte[size];
                Buffer.BlockCopy(report, 0, Report, 0, (int)size);
            }

            /// <summary>
            /// Builds a log label from a class ID and a command byte. Bit 7 set means Get and is
            /// removed before lookup; otherwise the action is Set. Example: class 7 with 0x80 gives
            /// "Action=Get, Class=Power Management, Command=Battery Status". Classes or commands
            /// that are not listed stay "Unknow".
            /// </summary>
            private string CommandInfo(byte classId, byte cmd)
            {
                string className = "Unknow";
                string cmdName = "Unknow";
                string action = "";

                if ((cmd & 0x80) == 0x80)
                {
                    action = "Get";
                    cmd ^= 0x80;
                }
                else if ((cmd & 0x80) == 0x00)
                {
                    action = "Set";
                }

                if (classId == (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_DEVICE)
                {
                    className = "Device Information";

                    switch (cmd)
                    {
                        case 0x00: cmdName = "Firmware Version"; break;
                        case 0x01: cmdName = "HW version"; break;
                        case 0x02: cmdName = "Serial Number"; break;
                        case 0x03: cmdName = "Device Mode"; break;
                        case 0x04: cmdName = "Device Polling Period"; break;
                        case 0x05: cmdName = "Device Edition"; break;
                        case 0x06: cmdName = "Device MID Code"; break;
                        case 0x07: cmdName = "Device Name"; break;
                        case 0x08: cmdName = "Device Reset"; break;
                        case 0x10: cmdName = "Dock Firmware Version"; break;
                        case 0x11: cmdName = "Dock Serial Number"; break;
                        case 0x12: cmdName = "Dock Edition"; break;
                        case 0x13: cmdName = "Dock MID Code"; break;
                        case 0x20: cmdName = "Device wireless connection Status"; break;
                        case 0x21: cmdName = "Device Wireless RSSI"; break;
                        case 0x22: cmdName = "Device RF Protocol Version"; break;
                        case 0x23: cmdName = "Device Wireless Pairing Operation"; break;
                    }
                }

                if (classId == (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_KEY)
                {
                    className = "Key";
                    switch (cmd)
                    {
                        case 0x00: cmdName = "Key ID List"; break;
                        case 0x01: cmdName = "Key Attribute"; break;
                        case 0x02: cmdName = "Key Debounce Time"; break;
                        case 0x03: cmdName = "Key Assignment"; break;
                        case 0x04: cmdName = "Key Analog Actuation Point"; break;
                        case 0x05: cmdName = "Key Fn Lock"; break;
                        case 0x06: cmdName = "Win Lock and Mac Status"; break;
                    }
                }

                if (classId == (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_BUTTON)
                {
                    className = "Button";

                    switch (cmd)
                    {
                        case 0x00: cmdName = "Button ID List"; break;
                        case 0x01: cmdName = "Button Attribute"; break;
                        case 0x02: cmdName = "Button Debounce Time"; break;
                        case 0x03: cmdName = "Button Assignment"; break;
                    }
                }

                if (classId == (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_LIGHTING)
                {
                    className = "Lighting";

                    switch (cmd)
                    {
                        case 0x00: cmdName = "LED ID List"; break;
                        case 0x01: cmdName = "LED Attribute"; break;
                        case 0x02: cmdName = "LED Effect"; break;
                        case 0x03: cmdName = "LED Brightness"; break;
                        case 0x04: cmdName = "LED Frame"; break;
                        case 0x05: cmdName = "LED Calibration Data"; break;
                        case 0x06: cmdName = "LED Charging Effect Control"; break;
                    }
                }

                if (classId == (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_SENSOR)
                {
                    className = "Sensor";

                    switch (cmd)
                    {
                        case 0x00: cmdName = "Sensor Attribute"; break;
                        case 0x01: cmdName = "Sensor Status"; break;
                        case 0x02: cmdName = "Sensor Lifted LED indicator Control"; break;
                        case 0x03: cmdName = "DPI Configure"; break;
                        case 0x04: cmdName = "DPI Active"; break;
                        case 0x05: cmdName = "Sensor FN Mode"; break;
                        case 0x06: cmdName = "Sensor Lifted Setting"; break;
                        case 0x07: cmdName = "Sensor Manual Calibration"; break;
                        case 0x08: cmdName = "Sensor Lifted Setting V2"; break;
                        case 0x09: cmdName = "DPI Temporary"; break;
                    }
                }

                if (classId == (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_PROFILE)
                {
                    className = "Profile";

                    switch (cmd)
                    {
                        case 0x00: cmdName = "Profile ID List"; break;
                        case 0x01: cmdName = "Profile Create"; break;
                        case 0x02: cmdName = "Profile Delete"; break;
                        case 0x03: cmdName = "Profile Active"; break;
                        case 0x04: cmdName = "Profile Name"; break;
                        case 0x05: cmdName = "Profile Reset"; break;
                    }
                }

                if (classId == (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_MACRO)
                {
                    className = "Macro";

                    switch (cmd)
                    {
                        case 0x00: cmdName = "Macro Storage Information"; break;
                        case 0x01: cmdName = "Macro ID List"; break;
                        case 0x02: cmdName = "Macro Create"; break;
                        case 0x03: cmdName = "Macro Delete"; break;
                        case 0x04: cmdName = "Macro Name"; break;
                        case 0x05: cmdName = "Macro Memory"; break;
                        case 0x06: cmdName = "Macro Minimum Delay"; break;
                    }
                }

                if (classId == (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_POWER)
                {
                    className = "Power Management";

                    switch (cmd)
                    {
                        case 0x00: cmdName = "Battery Status"; break;
                        case 0x01: cmdName = "Time to Dim"; break;
                        case 0x02: cmdName = "Time to Sleep"; break;
                        case 0x03: cmdName = "Battery Low Level Indicator Controle"; break;
                        case 0x04: cmdName = "Battery Mode Max LED Brightness"; break;
                    }
                }

                if (classId == (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_AUDIO)
                {
                    className = "Audio";

                    switch (cmd)
                    {
                        case 0x00: cmdName = "Audio Attribute"; break;
                        case 0x01: cmdName = "Speaker Volume"; break;
                        case 0x02: cmdName = "Speaker Mute Status"; break;
                        case 0x03: cmdName = "Speaker EQ"; break;
                        case 0x04: cmdName = "Mic Volume"; break;
                        case 0x05: cmdName = "Mic Mute State"; break;
                        case 0x06: cmdName = "Mic EQ"; break;
                        case 0x07: cmdName = "Mic Boost Gain"; break;
                        case 0x08: cmdName = "Playback"; break;
                    }
                }

                if (classId == (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_DFU)
                {
                    className = "DFU";

                    switch (cmd)
                    {
                        case 0x00: cmdName = "DFU Attribute"; break;
                        case 0x01: cmdName = "DFU Prepare"; break;
                        case 0x02: cmdName = "DFU File"; break;
                        case 0x03: cmdName = "DFU CRC"; break;
                        case 0x04: cmdName = "DFU Exit"; break;
                        case 0x05: cmdName = "DFU Entry"; break;
                    }
                }

                if (classId == (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_TEST)
                {
                    className = "Test";

                    switch (cmd)
                    {
                        case 0x00: cmdName = "USB VID PID"; break;
                        case 0x01: cmdName = "USB iManufacturer String"; break;
                        case 0x02: cmdName = "USB iProduct String"; break;
                        case 0x03: cmdName = "USB Reset"; break;
                        case 0x04: cmdName = "USB Report"; break;
                        case 0x10: cmdName = "Keyboard"; break;
                        case 0x20: cmdName = "Mouse"; break;
                        case 0x30: cmdName = "Test Signal Generator"; break;
                        case 0x31: cmdName = "RF test"; break;
                        case 0x40: cmdName = "Factory Default Settings"; break;
                        case 0x41: cmdName = "Production Timestamp"; break;
                    }
                }
                return string.Format("Action={0}, Class={1}, Command={2}", action, className, cmdName);
            }

            /// <summary>
            /// Write-then-read exchange on the device handle, with up to three writes. After each
            /// good write it tries up to two reads. It accepts a reply whose byte 3 equals the
            /// request command with bit 7 cleared; for order commands (0), byte 5 must also echo
            /// the order ID. A read timeout or error reopens the handle and falls back to the outer
            /// loop, and a failed write reopens and tries again.
            /// </summary>
            public void Cmd_Process()
            {
                // Each write first restores the request from this backup, so every attempt sends
                // the original bytes.
                byte[] backup = new byte[Report.Length];
                Buffer.BlockCopy(Report, 0, backup, 0, Report.Length);
                int rerun = 0;
                uint sendSize = 0;
                do
                {
                    Buffer.BlockCopy(backup, 0, Report, 0, Report.Length);
                    // WriteFileAsync is always given REPORT_SIZE bytes, so Report must be a full
                    // 65-byte report.
                    Result = UsbHidCtrl.WriteFileAsync(_hyDevice.Handle, Report, REPORT_SIZE, ref sendSize);
                    // rerun counts writes. The loop condition rerun <= 2 allows three writes in
                    // all.
                    rerun++;
                    if (Result)
                    {
                        // A set of ORDER_REPORT_RATE (command 0x80, order 0x11) returns here with
                        // no wait and no read, and Result is just the write's result.
                        if ((Report[3] == 0x80) && (Report[5] == 0x11))
                        {
                            return;
                        }

                        // _waitTime gives the device time before the first read.
                        // GetDeviceInformation passes 200 ms, and the order helpers pass their
                        // time argument.
                        if (_waitTime > 0)
                        {
                            Thread.Sleep(_waitTime);
                        }
                        int tryTime = 0;
                        do
                        {
                            tryTime++;
                            byte[] tempRead = new byte[REPORT_SIZE];
                            var rv = UsbHidCtrl.ReadFileAsync(_hyDevice.Handle, tempRead, REPORT_SIZE, ref sendSize);
                            Result = rv == UsbHidCtrl.ReadWriteResult.OK;
                            if (Result)
                            {
                                // The device refused the command. This ends the reads for the
                                // current write, but the outer loop still writes again while
                                // attempts remain.
                                if (tempRead[3] == (byte)CommandIndex.CMD_FAIL)
                                {
                                    Result = false;
                                    break;
                                }

                                // Example: a write of CMD_KEY goes out as 0x90, and the reply must
                                // carry 0x10. A read of CMD_KEY carries 0x10 both ways. For
                                // orders, a reply for a different order ID is rejected, and the
                                // next read is tried.
                                byte getCmd = Report[3] >= 0x80 ? (byte)(Report[3] & ~0x80) : Report[3];
                                if (getCmd != tempRead[3])
                                {
                                    Result = false;
                                }
                                else if (getCmd == 0 && Report[5] != tempRead[5])
                                {
                                    Result = false;
                                }

                                if (Result)
                                {
                                    // Only an accepted reply replaces Report, so a rejected one
                                    // leaves the request in place for the next write.
                                    Buffer.BlockCopy(tempRead, 0, Report, 0, (int)REPORT_SIZE);
                                }
                            }

                            // On a read timeout or error the handle is reopened, and the outer loop
                            // sends again while it has attempts left.
                            if (rv == UsbHidCtrl.ReadWriteResult.Timeout || rv == UsbHidCtrl.ReadWriteResult.Error)
                            {
                                // The reopen and the 500 ms pause happen before the outer loop's
                                // next write. Because of the break, no second read follows on the
                                // old handle.
                                _hyDevice.ReOpen();
                                Thread.Sleep(500);
                                DebugEx.DebugString(string.Format("===> ReadFile Fail, CMD data=0x{0:X2}, 0x{1:X2}, Command Info: {2}\n", backup[3], backup[5], Thread.CurrentThread.ManagedThreadId));
                                break;
                            }

                            // At most two reads per write. If the second read also brings a
                            // mismatched reply, Result stays false and the outer loop writes
                            // again.
                            if (tryTime >= 2)
                            {
                                break;
                            }
                        } while (!Result);
                    }
                    else
                    {
                        // A failed write reopens the handle before the next attempt. ReOpen does
                        // nothing when Handle is not above zero.
                        _hyDevice.ReOpen();
                    }
                } while ((rerun <= 2) && (!Result));
            }

            /// <summary>
            /// Feature-report exchange: one SetFeature with the request, then up to six GetFeature
            /// polls, each after a delay chosen from the request. A poll whose byte 1 is still
            /// 0xAA, the head of the request, counts as not answered yet and is polled again. A
            /// failed SetFeature leaves Result false with no retry.
            /// </summary>
            public void Cmd_Tg()
            {
                byte[] backup = new byte[Report.Length];
                Buffer.BlockCopy(Report, 0, backup, 0, Report.Length);
                int rerun = 0;
                Buffer.BlockCopy(backup, 0, Report, 0, Report.Length);
                Result = UsbHidCtrl.HidD_SetFeature(_hyDevice.Handle, ref Report[0], REPORT_SIZE);
                if (Result)
                {
                    // With any positive wait time, this sleeps a fixed 10 ms rather than
                    // _waitTime.
                    if (_waitTime > 0)
                    {
                        Thread.Sleep(10);
                    }
                    do
                    {
                        // The poll delay depends on the request. Order writes (byte 3 equal to
                        // 0x80) wait 200 ms for order 0x02 (ORDER_SAVE_USER), 250 ms for 0x05
                        // (ORDER_FACTORY) and 100 ms for 0x03 (ORDER_RELOAD). Every other request
                        // waits 25 ms, so six polls take about 150 ms.
                        if ((Report[3] == 0x80) && (Report[5] == 0x02))
                        {
                            HighPrecisionTimer.Sleep(200);
                        }
                        else if ((Report[3] == 0x80) && (Report[5] == 0x05))
                        {
                            HighPrecisionTimer.Sleep(250);
                        }
                        else if ((Report[3] == 0x80) && (Report[5] == 0x03))
                        {
                            HighPrecisionTimer.Sleep(100);
                        }
                        else
                        {
                            HighPrecisionTimer.Sleep(25);
                        }

                        // rerun counts polls. The condition rerun <= 5 allows six in all.
                        rerun++;
                        // GetFeature reads into Report in place, so from here on Report holds the
                        // device's reply rather than the request.
                        Result = UsbHidCtrl.HidD_GetFeature(_hyDevice.Handle, ref Report[0], REPORT_SIZE);
                        if (Result)
                        {
                            if (Report[1] == 0xaa)
                            {
                                byte cmd = Report[3];
                                byte mixCmdID = Report[5];
                                Result = false;
                                DebugEx.DebugString(string.Format("指令执行成功，但Head不对,cmd={0:X2},混合指令id={1:X2}", cmd, mixCmdID));
                            }
                        }
                        else
                        {
                            // A failed GetFeature is only logged; the loop keeps polling until the
                            // six attempts are used up.
                            byte cmd = Report[3];
                            byte mixCmdID = Report[5];
                            DebugEx.DebugString(string.Format("指令执行不成功，但Head不对,cmd={0:X2},混合指令id={1:X2}", cmd, mixCmdID));
                        }
                    } while ((rerun <= 5) && (!Result));
                }
            }

            /// <summary>
            /// Reads one input report with no request.
            /// </summary>
            public void CmdGet()
            {
                uint cbData = 41;
                byte[] cr = new byte[REPORT_SIZE];
                Result = UsbHidCtrl.ReadFileAsync(_hyDevice.Handle, cr, REPORT_SIZE, ref cbData) == UsbHidCtrl.ReadWriteResult.OK;
                // The read buffer is copied into Report whether or not the read succeeded, so
                // callers must check Result before using the bytes.
                Buffer.BlockCopy(cr, 0, Report, 0, (int)REPORT_SIZE);
            }
        }

        /// <summary>
        /// Feature-report exchange with status polling. It sends the request with the device's
        /// ReportId in byte 0, then reads feature reports until the status nibble in byte 1
        /// settles. It sends the request up to four times and logs through DeviceBase.
        /// </summary>
        private class CommandParameterTg
        {
            private uint _size;
            private int _waitTime;
            private int _reportId;
            private HyUsbHidDeviceOHID _tgDevice;
            public byte[] Report;
            public bool Result;

            /// <summary>
            /// ReportId is captured here as a value, so a later change to the device's ReportId
            /// does not reach this exchange.
            /// </summary>
            public CommandParameterTg(HyUsbHidDeviceOHID device, byte[] report, uint size, int waitTime)
            {
                _tgDevice = device;
                _size = size;
                _waitTime = waitTime;
                _reportId = _tgDevice.ReportId;
                Report = new byte[size];
                Buffer.BlockCopy(report, 0, Report, 0, (int)size);
            }

            /// <summary>
            /// Same labels as CommandParameter.CommandInfo. Callers here pass the class byte from
            /// the backup and the command ID taken from byte 4.
            /// </summary>
            private string CommandInfo(byte classId, byte cmd)
            {
                string className = "Unknow";
                string cmdName = "Unknow";
                string action = "";

                if ((cmd & 0x80) == 0x80)
                {
                    action = "Get";
                    cmd ^= 0x80;
                }
                else if ((cmd & 0x80) == 0x00)
                {
                    action = "Set";
                }

                if (classId == (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_DEVICE)
                {
                    className = "Device Information";

                    switch (cmd)
                    {
                        case 0x00: cmdName = "Firmware Version"; break;
                        case 0x01: cmdName = "HW version"; break;
                        case 0x02: cmdName = "Serial Number"; break;
                        case 0x03: cmdName = "Device Mode"; break;
                        case 0x04: cmdName = "Device Polling Period"; break;
                        case 0x05: cmdName = "Device Edition"; break;
                        case 0x06: cmdName = "Device MID Code"; break;
                        case 0x07: cmdName = "Device Name"; break;
                        case 0x08: cmdName = "Device Reset"; break;
                        case 0x10: cmdName = "Dock Firmware Version"; break;
                        case 0x11: cmdName = "Dock Serial Number"; break;
                        case 0x12: cmdName = "Dock Edition"; break;
                        case 0x13: cmdName = "Dock MID Code"; break;
                        case 0x20: cmdName = "Device wireless connection Status"; break;
                        case 0x21: cmdName = "Device Wireless RSSI"; break;
                        case 0x22: cmdName = "Device RF Protocol Version"; break;
                        case 0x23: cmdName = "Device Wireless Pairing Operation"; break;
                    }
                }

                if (classId == (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_KEY)
                {
                    className = "Key";
                    switch (cmd)
                    {
                        case 0x00: cmdName = "Key ID List"; break;
                        case 0x01: cmdName = "Key Attribute"; break;
                        case 0x02: cmdName = "Key Debounce Time"; break;
                        case 0x03: cmdName = "Key Assignment"; break;
                        case 0x04: cmdName = "Key Analog Actuation Point"; break;
                        case 0x05: cmdName = "Key Fn Lock"; break;
                        case 0x06: cmdName = "Win Lock and Mac Status"; break;
                    }
                }

                if (classId == (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_BUTTON)
                {
                    className = "Button";

                    switch (cmd)
                    {
                        case 0x00: cmdName = "Button ID List"; break;
                        case 0x01: cmdName = "Button Attribute"; break;
                        case 0x02: cmdName = "Button Debounce Time"; break;
                        case 0x03: cmdName = "Button Assignment"; break;
                    }
                }

                if (classId == (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_LIGHTING)
                {
                    className = "Lighting";

                    switch (cmd)
                    {
                        case 0x00: cmdName = "LED ID List"; break;
                        case 0x01: cmdName = "LED Attribute"; break;
                        case 0x02: cmdName = "LED Effect"; break;
                        case 0x03: cmdName = "LED Brightness"; break;
                        case 0x04: cmdName = "LED Frame"; break;
                        case 0x05: cmdName = "LED Calibration Data"; break;
                        case 0x06: cmdName = "LED Charging Effect Control"; break;
                    }
                }

                if (classId == (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_SENSOR)
                {
                    className = "Sensor";

                    switch (cmd)
                    {
                        case 0x00: cmdName = "Sensor Attribute"; break;
                        case 0x01: cmdName = "Sensor Status"; break;
                        case 0x02: cmdName = "Sensor Lifted LED indicator Control"; break;
                        case 0x03: cmdName = "DPI Configure"; break;
                        case 0x04: cmdName = "DPI Active"; break;
                        case 0x05: cmdName = "Sensor FN Mode"; break;
                        case 0x06: cmdName = "Sensor Lifted Setting"; break;
                        case 0x07: cmdName = "Sensor Manual Calibration"; break;
                        case 0x08: cmdName = "Sensor Lifted Setting V2"; break;
                        case 0x09: cmdName = "DPI Temporary"; break;
                    }
                }

                if (classId == (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_PROFILE)
                {
                    className = "Profile";

                    switch (cmd)
                    {
                        case 0x00: cmdName = "Profile ID List"; break;
                        case 0x01: cmdName = "Profile Create"; break;
                        case 0x02: cmdName = "Profile Delete"; break;
                        case 0x03: cmdName = "Profile Active"; break;
                        case 0x04: cmdName = "Profile Name"; break;
                        case 0x05: cmdName = "Profile Reset"; break;
                    }
                }

                if (classId == (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_MACRO)
                {
                    className = "Macro";

                    switch (cmd)
                    {
                        case 0x00: cmdName = "Macro Storage Information"; break;
                        case 0x01: cmdName = "Macro ID List"; break;
                        case 0x02: cmdName = "Macro Create"; break;
                        case 0x03: cmdName = "Macro Delete"; break;
                        case 0x04: cmdName = "Macro Name"; break;
                        case 0x05: cmdName = "Macro Memory"; break;
                        case 0x06: cmdName = "Macro Minimum Delay"; break;
                    }
                }

                if (classId == (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_POWER)
                {
                    className = "Power Management";

                    switch (cmd)
                    {
                        case 0x00: cmdName = "Battery Status"; break;
                        case 0x01: cmdName = "Time to Dim"; break;
                        case 0x02: cmdName = "Time to Sleep"; break;
                        case 0x03: cmdName = "Battery Low Level Indicator Controle"; break;
                        case 0x04: cmdName = "Battery Mode Max LED Brightness"; break;
                    }
                }

                if (classId == (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_AUDIO)
                {
                    className = "Audio";

                    switch (cmd)
                    {
                        case 0x00: cmdName = "Audio Attribute"; break;
                        case 0x01: cmdName = "Speaker Volume"; break;
                        case 0x02: cmdName = "Speaker Mute Status"; break;
                        case 0x03: cmdName = "Speaker EQ"; break;
                        case 0x04: cmdName = "Mic Volume"; break;
                        case 0x05: cmdName = "Mic Mute State"; break;
                        case 0x06: cmdName = "Mic EQ"; break;
                        case 0x07: cmdName = "Mic Boost Gain"; break;
                        case 0x08: cmdName = "Playback"; break;
                    }
                }

                if (classId == (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_DFU)
                {
                    className = "DFU";

                    switch (cmd)
                    {
                        case 0x00: cmdName = "DFU Attribute"; break;
                        case 0x01: cmdName = "DFU Prepare"; break;
                        case 0x02: cmdName = "DFU File"; break;
                        case 0x03: cmdName = "DFU CRC"; break;
                        case 0x04: cmdName = "DFU Exit"; break;
                        case 0x05: cmdName = "DFU Entry"; break;
                    }
                }

                if (classId == (byte)PROTOCOL_CMD_CLASS_LIST.CLASS_TEST)
                {
                    className = "Test";

                    switch (cmd)
                    {
                        case 0x00: cmdName = "USB VID PID"; break;
                        case 0x01: cmdName = "USB iManufacturer String"; break;
                        case 0x02: cmdName = "USB iProduct String"; break;
                        case 0x03: cmdName = "USB Reset"; break;
                        case 0x04: cmdName = "USB Report"; break;
                        case 0x10: cmdName = "Keyboard"; break;
                        case 0x20: cmdName = "Mouse"; break;
                        case 0x30: cmdName = "Test Signal Generator"; break;
                        case 0x31: cmdName = "RF test"; break;
                        case 0x40: cmdName = "Factory Default Settings"; break;
                        case 0x41: cmdName = "Production Timestamp"; break;
                    }
                }
                return string.Format("Action={0}, Class={1}, Command={2}", action, className, cmdName);
            }

            /// <summary>
            /// Accepts only whole 65-byte reports. Each send restores the request, sets byte 0 to
            /// the report ID and polls GetFeature, reading the status from the low nibble of byte
            /// 1. READY succeeds and NOTSUPPORT fails at once. EMPTY, BUSY and unknown values are
            /// polled again within a time budget, and ERROR or 6 triggers a resend during the first
            /// three sends. A failed SetFeature reopens the device once, and a second failure gives
            /// up.
            /// </summary>
            public void Cmd_Process()
            {
                if (_size != REPORT_SIZE)
                {
                    Result = false;
                    return;
                }

                byte[] backup = new byte[Report.Length];
                Buffer.BlockCopy(Report, 0, backup, 0, Report.Length);
                bool reopened = false;
                int setTime = 0;
                int getTime = 0;
                do
                {
                    Buffer.BlockCopy(backup, 0, Report, 0, Report.Length);
                    // The command ID at header byte 4 is saved before sending. GetFeature
                    // overwrites Report, but the log lines still need the request's ID.
                    byte cmdId = Report[4];
                    Report[0] = (byte)_reportId;
                    Result = UsbHidCtrl.HidD_SetFeature(_tgDevice.Handle, ref Report[0], REPORT_SIZE);
                    setTime++;
                    if (Result)
                    {
                        if (_waitTime > 0)
                        {
                            // _waitTime plus 10 ms passes before the first poll.
                            HighPrecisionTimer.Sleep(_waitTime + 10);
                        }

                        // waited is a budget shared by all statuses within one send, and it is
                        // reset for each send. EMPTY adds 20 though it sleeps 10, so the sixth
                        // EMPTY (waited 120 > 100) fails. BUSY adds 10 and keeps polling until
                        // waited passes 300.
                        int waited = 0;
                        getTime = 0;
                        bool getFail = false;
                        while (true)
                        {
                            Result = UsbHidCtrl.HidD_GetFeature(_tgDevice.Handle, ref Report[0], REPORT_SIZE);
                            getTime++;
                            // A failed GetFeature ends polling for this send. The outer loop sends
                            // again while setTime is at most 3.
                            if (!Result)
                            {
                                getFail = true;
                                break;
                            }

                            int status = Report[1] & 0x0F;
                            if (status == (int)CMD_STATUS.CMD_S_EMPTY)
                            {
                                waited += 20;
                                HighPrecisionTimer.Sleep(10);
                                if (waited > 100)
                                {
                                    DeviceBase.DebugString(string.Format("#### Get Feature Status Fail, Status=0x{0:X2}, Command Info: {1} ", Report[1], CommandInfo(backup[3], cmdId)));
                                    Result = false;
                                    break;
                                }
                                DeviceBase.DebugString(string.Format("#### Get Feature Status Fail, Status=0x{0:X2}, Command Info: {1}, retry...", Report[1], CommandInfo(backup[3], cmdId)));
                            }
                            else if (status == (int)CMD_STATUS.CMD_S_BUSY)
                            {
                                waited += 10;
                                HighPrecisionTimer.Sleep(10);
                                if (waited <= 300)
                                {
                                    continue;
                                }
                                Result = false;
                                break;
                            }
                            else if (status == (int)CMD_STATUS.CMD_S_ERROR || status == 0x06)
                            {
                                // Trace: on sends 1 to 3, an error breaks out and the outer loop
                                // sends again. On the fourth send, errors are polled: waited at
                                // 20, 40 and 60 continues, and the fourth error (80 > 60) fails
                                // for good. Then setTime 4 ends the outer loop.
                                Thread.Sleep(20);
                                if (setTime <= 3)
                                {
                                    DeviceBase.DebugString(string.Format("XXX Get Feature Status Fail, Status=0x{0:X2}, Command Info: {1}, , Set Time={2}, Get Time={3}\n", Report[1], CommandInfo(backup[3], cmdId), setTime, getTime));
                                    Result = false;
                                    break;
                                }
                                waited += 20;
                                if (waited > 60)
                                {
                                    DeviceBase.DebugString(string.Format("XXX Get Feature Status Finally Fail!!!, Status=0x{0:X2}, Command Info: {1}, Set Time={2}, Get Time={3}\n", Report[1], CommandInfo(Report[3], cmdId), setTime, getTime));
                                    Result = false;
                                    break;
                                }
                                DeviceBase.DebugString(string.Format("XXX Get Feature Status Fail, Status=0x{0:X2}, Command Info: {1}, Set Time={2}, Get Time={3}, Retry...\n", Report[1], CommandInfo(Report[3], cmdId), setTime, getTime));
                            }
                            else if (status == (int)CMD_STATUS.CMD_S_NOTSUPPORT)
                            {
                                // NOTSUPPORT fails this send, but the outer loop still sends again
                                // while setTime is at most 3, so the device sees the request up to
                                // four times.
                                DeviceBase.DebugString(string.Format("*** Get Feature Status Fail, Status=0x{0:X2}, Command Info: {1}, , Set Time={2}, Get Time={3}", Report[1], CommandInfo(backup[3], cmdId), setTime, getTime));
                                Result = false;
                                break;
                            }
                            else if (status == (int)CMD_STATUS.CMD_S_READY)
                            {
                                // READY leaves the device's reply in Report for the caller.
                                Result = true;
                                break;
                            }
                            else
                            {
                                // Any other status value is logged and polled every 20 ms, and it
                                // fails once waited passes 100.
                                DeviceBase.DebugString(string.Format("@@@ Get Feature Status Fail, Status={0}, Command Info: {1}, Set Time={2}, Get Time={3}", Report[1], CommandInfo(Report[3], cmdId), setTime, getTime));
                                waited += 20;
                                HighPrecisionTimer.Sleep(20);
                                if (waited > 100)
                                {
                                    Result = false;
                                    break;
                                }
                            }
                        }

                        if (getFail)
                        {
                            DeviceBase.DebugString(string.Format("===> Get Feature Status Fail, Status=0x{0:X2}, Command Info: {1}, Set Time={2}, Get Time={3}\n", Report[1], CommandInfo(backup[3], cmdId), setTime, getTime));
                        }
                    }
                    else if (!reopened)
                    {
                        // The first SetFeature failure reopens the device and lets the outer loop
                        // send again. reopened then stays true, so a second failure logs and
                        // returns with Result false.
                        reopened = true;
                        _tgDevice.ReopenDevice();
                        DeviceBase.DebugString(string.Format("<=============> Set Feature Fail!!!, Status=0x{0:X2}, Command Info: {1}, Reopen Device...\n", Report[1], CommandInfo(Report[3], cmdId)));
                    }
                    else
                    {
                        DeviceBase.DebugString(string.Format("<=============> Set Feature Fail!!!, Status=0x{0:X2}, Command Info: {1}, Set Time={2}, Get Time={3}\n", Report[1], CommandInfo(Report[3], cmdId), setTime, getTime));
                        return;
                    }
                } while ((setTime <= 3) && (!Result));
            }

            /// <summary>
            /// Sends the request as a feature report through DeviceIoControl and reads no reply.
            /// Byte 0 takes the report ID, and Result reflects only whether the call succeeded.
            /// </summary>
            public void Cmd_Set()
            {
                Report[0] = (byte)_reportId;
                int bytesReturned = 0;
                Result = UsbHidCtrl.DeviceIoControl(_tgDevice.Handle, UsbHidCtrl.IOCTL_HID_SET_FEATURE, Report, REPORT_SIZE, null, 0, ref bytesReturned, IntPtr.Zero);
            }
        }

        #endregion

        #region 预定义函数

        public bool SaveMemorryConfig()
        {
            // In the dongle path, polls for this order wait 200 ms each, which matches the wait
            // given here.
            return SetOrder(OrderIndex.ORDER_SAVE_USER, 200);
        }

        public bool SetSN(byte[] sn)
        {
            return false;
        }

        /// <summary>
        /// Five bytes per key: the key's low byte, a high byte (0xF0 for key 0x01, otherwise 0),
        /// the mode, and the 16-bit modeData low byte first. Len is keys.Length × 5, so at most 12
        /// keys fit, and modeData needs one entry per key. Example: key 0x04, mode 2 and modeData
        /// 0x0123 give 04 00 02 23 01.
        /// </summary>
        public bool SetLayout(byte[] keys, byte mode, short[] modeData)
        {
            InitCmd(CmdWrite((byte)CommandIndex.CMD_KEY));

            _package.Data = new byte[keys.Length * 5];

            int offset = 0;
            for (int i = 0; i < keys.Length; i++)
            {
                if (keys[i] == 0x01)
                {
                    _package.Data[offset] = keys[i];
                    _package.Data[offset + 1] = 0xF0;
                }
                else
                {
                    _package.Data[offset] = keys[i];
                    _package.Data[offset + 1] = 0x00;
                }
                _package.Data[offset + 2] = mode;
                _package.Data[offset + 3] = (byte)(modeData[i] & 0xff);
                _package.Data[offset + 4] = (byte)((modeData[i] >> 8) & 0xff);
                offset += 5;
            }
            _package.Len = (byte)(keys.Length * 5);
            _package.CheckSum = GetCheckSum(_package);

            byte[] buffer = _package.ComboReportData();
            return CmdProcess(ref buffer, REPORT_SIZE);
        }

        /// <summary>
        /// Sends the same per-key records as SetLayout with zero values and without the write bit.
        /// Each key's 16-bit value is read back from the fourth and fifth bytes of its 5-byte reply
        /// record, report bytes 5 + 5i + 3 and + 4. modeData must hold at least keys.Length
        /// entries.
        /// </summary>
        public bool GetLayout(byte[] keys, byte mode, ref short[] modeData)
        {
            InitCmd((byte)CommandIndex.CMD_KEY);

            _package.Data = new byte[keys.Length * 5];

            int offset = 0;
            for (int i = 0; i < keys.Length; i++)
            {
                if (keys[i] == 0x01)
                {
                    _package.Data[offset] = keys[i];
                    _package.Data[offset + 1] = 0xF0;
                }
                else
                {
                    _package.Data[offset] = keys[i];
                    _package.Data[offset + 1] = 0x00;
                }
                _package.Data[offset + 2] = mode;
                _package.Data[offset + 3] = 0x00;
                _package.Data[offset + 4] = 0x00;
                offset += 5;
            }
            _package.Len = (byte)(keys.Length * 5);
            _package.CheckSum = GetCheckSum(_package);

            byte[] buffer = _package.ComboReportData();
            bool rv = CmdProcess(ref buffer, REPORT_SIZE);
            if (rv)
            {
                for (int i = 0; i < keys.Length; i++)
                {
                    // The short cast keeps the bit pattern, so bytes FF FF come out as −1.
                    modeData[i] = (short)(buffer[IDX_DATA + 5 * i + 3] | (buffer[IDX_DATA + 5 * i + 4] << 8));
                }
            }

            return rv;
        }

        /// <summary>
        /// Like GetLayout, but with full 16-bit key IDs and a layout byte per key. The code comes
        /// back at the same record positions. BitConverter reads it in machine byte order, which on
        /// little-endian hosts matches the low-byte-first layout.
        /// </summary>
        public bool GetSingleKey(short[] keys, byte[] layouts, ref short[] newKeys)
        {
            InitCmd((byte)CommandIndex.CMD_KEY);

            _package.Data = new byte[keys.Length * 5];

            int offset = 0;
            for (int i = 0; i < keys.Length; i++)
            {
                _package.Data[offset] = (byte)(keys[i] & 0xff);
                _package.Data[offset + 1] = (byte)((keys[i] >> 8) & 0xff);
                _package.Data[offset + 2] = layouts[i];
                _package.Data[offset + 3] = 0x00;
                _package.Data[offset + 4] = 0x00;
                offset += 5;
            }
            _package.Len = (byte)_package.Data.Length;
            _package.CheckSum = GetCheckSum(_package);

            byte[] buffer = _package.ComboReportData();
            bool rv = CmdProcess(ref buffer, REPORT_SIZE);
            if (rv)
            {
                for (int i = 0; i < keys.Length; i++)
                {
                    byte[] code = new byte[] { buffer[IDX_DATA + 5 * i + 3], buffer[IDX_DATA + 5 * i + 4] };
                    newKeys[i] = BitConverter.ToInt16(code, 0);
                }
            }

            return rv;
        }

        /// <summary>
        /// Write counterpart of GetSingleKey. Here the keys are single bytes, widened as in
        /// SetLayout, and BitConverter.GetBytes gives each code in machine byte order.
        /// </summary>
        public bool SetSingleKey(byte[] keys, byte[] layouts, short[] newKeys1)
        {
            InitCmd(CmdWrite((byte)CommandIndex.CMD_KEY));

            _package.Data = new byte[keys.Length * 5];

            int offset = 0;
            for (int i = 0; i < keys.Length; i++)
            {
                if (keys[i] == 0x01)
                {
                    _package.Data[offset] = keys[i];
                    _package.Data[offset + 1] = 0xF0;
                }
                else
                {
                    _package.Data[offset] = keys[i];
                    _package.Data[offset + 1] = 0x00;
                }
                _package.Data[offset + 2] = layouts[i];
                byte[] code = BitConverter.GetBytes(newKeys1[i]);
                _package.Data[offset + 3] = code[0];
                _package.Data[offset + 4] = code[1];
                offset += 5;
            }
            _package.Len = (byte)_package.Data.Length;
            _package.CheckSum = GetCheckSum(_package);

            byte[] buffer = _package.ComboReportData();
            return CmdProcess(ref buffer, REPORT_SIZE);
        }

        /// <summary>
        /// Sends a 3-byte request (key, 0, layout) and takes the code from reply bytes 8 and 9, the
        /// place a 5-byte record puts it. Example: bytes 8 = 0x04 and 9 = 0x00 give keyCode 4.
        /// </summary>
        public bool GetKeyAssign(byte profileId, byte layout, byte key, ref short keyCode)
        {
            InitCmd((byte)CommandIndex.CMD_KEY);

            _package.Data = new byte[3];
            _package.Data[0] = key;
            _package.Data[1] = 0x00;
            _package.Data[2] = layout;
            _package.Len = (byte)_package.Data.Length;
            _package.CheckSum = GetCheckSum(_package);

            byte[] buffer = _package.ComboReportData();
            bool rv = CmdProcess(ref buffer, REPORT_SIZE);
            if (rv)
            {
                keyCode = (short)(buffer[8] | (buffer[9] << 8));
            }
            return rv;
        }

        /// <summary>
        /// Fetches one chunk and writes its codes into codeList starting at offset, so the caller
        /// can fill one array across several chunks. keys must have at most 12 entries.
        /// </summary>
        private bool GetKeysAssignUnit(byte profileId, byte layout, byte[] keys, ref short[] codeList, int offset)
        {
            InitCmd((byte)CommandIndex.CMD_KEY);

            _package.Data = new byte[keys.Length * 5];
            for (int i = 0; i < keys.Length; i++)
            {
                _package.Data[i * 5] = keys[i];
                _package.Data[i * 5 + 1] = 0x00;
                _package.Data[i * 5 + 2] = layout;
                _package.Data[i * 5 + 3] = 0x00;
                _package.Data[i * 5 + 4] = 0x00;
            }
            _package.Len = (byte)_package.Data.Length;
            _package.CheckSum = GetCheckSum(_package);
            byte[] buffer = _package.ComboReportData();

            bool rv = CmdProcess(ref buffer, REPORT_SIZE);
            if (rv)
            {
                for (int i = 0; i < keys.Length; i++)
                {
                    codeList[offset + i] = (short)(buffer[8 + i * 5] | (buffer[9 + i * 5] << 8));
                }
            }

            return rv;
        }

        /// <summary>
        /// Splits keys into chunks of up to 12 (MAX_RT_KEY), with a 5 ms delay between requests,
        /// and stops at the first failure. Example: 30 keys go as 12, 12 and 6, filling codeList at
        /// offsets 0, 12 and 24. With no keys, nothing is sent and the result is false.
        /// </summary>
        public bool GetKeysAssign(byte profileId, byte layout, byte[] keys, out short[] codeList)
        {
            bool result = false;
            int total = keys.Length;
            codeList = new short[total];

            int idx = 0;
            while (idx < total)
            {
                // cnt is the smaller of 12 and the number of keys left.
                int cnt = total - idx >= MAX_RT_KEY ? MAX_RT_KEY : total - idx;
                byte[] keyNew = new byte[cnt];
                System.Buffer.BlockCopy(keys, idx, keyNew, 0, cnt);
                result = GetKeysAssignUnit(profileId, layout, keyNew, ref codeList, idx);
                if (!result)
                {
                    break;
                }
                HighPrecisionTimer.Delay2(5);
                idx += cnt;
            }

            return result;
        }

        /// <summary>
        /// Writes one assignment: a 16-bit key, the layout, then a 16-bit code. Both 16-bit values
        /// go low byte first.
        /// </summary>
        public bool SetKeyAssign(byte profileId, short key, byte layout, short keyCode)
        {
            InitCmd(CmdWrite((byte)CommandIndex.CMD_KEY));

            _package.Data = new byte[5];
            _package.Data[0] = (byte)(key & 0xff);
            _package.Data[1] = (byte)((key >> 8) & 0xff);
            _package.Data[2] = layout;
            _package.Data[3] = (byte)(keyCode & 0xff);
            _package.Data[4] = (byte)((keyCode >> 8) & 0xff);
            _package.Len = (byte)_package.Data.Length;
            _package.CheckSum = GetCheckSum(_package);

            byte[] buffer = _package.ComboReportData();
            return CmdProcess(ref buffer, REPORT_SIZE);
        }

        /// <summary>
        /// The 16-bit key is followed by the caller's bytes as they are. paramData must stay within
        /// 58 bytes, so that Len remains at most 60.
        /// </summary>
        public bool SetKeyAssign(byte profileId, short key, byte[] paramData)
        {
            InitCmd(CmdWrite((byte)CommandIndex.CMD_KEY));

            _package.Data = new byte[2 + paramData.Length];
            _package.Data[0] = (byte)(key & 0xff);
            _package.Data[1] = (byte)((key >> 8) & 0xff);
            for (int i = 0; i < paramData.Length; i++)
            {
                _package.Data[2 + i] = paramData[i];
            }
            _package.Len = (byte)_package.Data.Length;
            _package.CheckSum = GetCheckSum(_package);

            byte[] buffer = _package.ComboReportData();
            return CmdProcess(ref buffer, REPORT_SIZE);
        }

        public bool SetButtonAssign(byte profileId, byte button_id, byte fn, byte func_id, byte[] buf, int buf_size)
        {
            return false;
        }


        #region LED LightEffect
        /// <summary>
        /// For LED 0 or 1, this sends CMD_LED_EFFECT with a single zero byte and unpacks the reply.
        /// The back colour is at bytes 5 to 8 and the 32 colour bytes at 9 to 40. Then come
        /// brightness at 41, effect 42, speed 43, sleep time 44, open 45 and rgbSleep 46. backColor
        /// needs 4 elements and colors 32. Other LED IDs go through the side-LED order query.
        /// </summary>
        public bool GetLedEffect(byte profileId, byte ledId, ref byte efxId, ref byte brightness, ref byte speed, ref byte sleepTime,
                                 ref byte open, ref byte rgbSleep, ref byte[] backColor, ref byte[] colors)
        {
            bool rv;
            if (ledId <= 0x01)
            {
                InitCmd((byte)CommandIndex.CMD_LED_EFFECT);

                _package.Len = 1;
                _package.Data = new byte[1];
                _package.Data[0] = 0;
                _package.CheckSum = GetCheckSum(_package);

                byte[] buffer = _package.ComboReportData();
                rv = CmdProcess(ref buffer, REPORT_SIZE);
                if (rv)
                {
                    int idx = IDX_DATA;

                    Buffer.BlockCopy(buffer, idx, backColor, 0, 4);
                    idx += 4;

                    Buffer.BlockCopy(buffer, idx, colors, 0, 32);
                    idx += 32;

                    brightness = buffer[idx++];
                    efxId = buffer[idx++];
                    speed = buffer[idx++];
                    sleepTime = buffer[idx++];
                    open = buffer[idx++];
                    rgbSleep = buffer[idx++];
                }
            }
            else
            {
                rv = GetSideLedEffect(profileId, ledId, ref efxId, ref brightness);
            }

            return rv;
        }

        /// <summary>
        /// For LED 0 or 1, writes a 43-byte payload in the layout GetLedEffect reads: back colour
        /// at 0 to 3 and 32 colour bytes at 4 to 35. Brightness, effect, speed, sleep time, open
        /// and rgbSleep follow at 36 to 41, with a reverse flag at 42. backColor needs 4 bytes and
        /// colors 32. Other IDs only set the side effect through an order.
        /// </summary>
        public bool SetLedEffect(byte profileId, byte ledId, byte efxId, byte brightness, byte speed, byte sleepTime,
                                 byte open, byte rgbSleep, byte reverse, byte[] backColor, byte[] colors)
        {
            string strbackColor = "";
            string strcolors = "";

            for (int i = 0; i < backColor.Length; i++)
            {
                strbackColor += backColor[i] + ",";
            }

            for (int i = 0; i < colors.Length; i++)
            {
                strcolors += colors[i] + ",";
            }

            bool rv;
            if (ledId <= 0x01)
            {
                InitCmd(CmdWrite((byte)CommandIndex.CMD_LED_EFFECT));

                // This writes into the 61-byte Data buffer that InitCmd created, since no new
                // array is assigned here.
                Buffer.BlockCopy(backColor, 0, _package.Data, 0, 4);
                int idx = 4;

                Buffer.BlockCopy(colors, 0, _package.Data, idx, 32);
                idx += 32;

                _package.Data[idx] = brightness;
                _package.Data[idx + 1] = efxId;
                _package.Data[idx + 2] = speed;
                _package.Data[idx + 3] = sleepTime;
                _package.Data[idx + 4] = open;
                _package.Data[idx + 5] = rgbSleep;
                // Any nonzero reverse is sent as 0x02, and 0 stays 0x00.
                _package.Data[idx + 6] = (byte)(reverse == 0x00 ? 0x00 : 0x02);

                // idx is 36 here, so Len is 43.
                _package.Len = (byte)(idx + 6 + 1);
                _package.CheckSum = GetCheckSum(_package);

                byte[] buffer = _package.ComboReportData();

                rv = CmdProcess(ref buffer, REPORT_SIZE);
            }
            else
            {
                rv = SetSideLedEffect(profileId, ledId, efxId);
            }

            return rv;
        }

        public bool SetLedEffect(byte regionId, byte effectId, byte flag, byte speed, List<byte> colorList, bool isRandow, bool setCmd = true)
        {
            return false;
        }

        /// <summary>
        /// Queries ORDER_RGB_SUB_READ. Byte 5 echoes the order, brightness sits at byte 6 and the
        /// effect at byte 7.
        /// </summary>
        public bool GetSideLedEffect(byte profileId, byte ledId, ref byte efxId, ref byte brightness)
        {
            byte[] rp;
            var rv = QueueOrder(OrderIndex.ORDER_RGB_SUB_READ, out rp);
            if (rv)
            {
                brightness = rp[6];
                efxId = rp[7];
            }
            return rv;
        }

        /// <summary>
        /// Sends order ORDER_RGB_SUB_MODE with the effect ID as its single parameter.
        /// </summary>
        public bool SetSideLedEffect(byte profileId, byte ledId, byte efxId)
        {
            InitCmd(CmdWrite((byte)CommandIndex.CMD_ORDER));

            _package.Data = new byte[2];
            _package.Data[0] = (byte)OrderIndex.ORDER_RGB_SUB_MODE;
            _package.Data[1] = efxId;
            _package.Len = 2;
            _package.CheckSum = GetCheckSum(_package);
            byte[] buffer = _package.ComboReportData();

            return CmdProcess(ref buffer, REPORT_SIZE);
        }

        /// <summary>
        /// Three-byte order ORDER_RGB_SUB_GRAY: the order ID, the brightness, and a third byte left
        /// at 0.
        /// </summary>
        public bool SetSideLedBright(byte profileId, byte ledId, byte brightness)
        {
            InitCmd(CmdWrite((byte)CommandIndex.CMD_ORDER));

            _package.Data = new byte[3];
            _package.Data[0] = (byte)OrderIndex.ORDER_RGB_SUB_GRAY;
            _package.Data[1] = brightness;
            _package.Len = 3;
            _package.CheckSum = GetCheckSum(_package);
            byte[] buffer = _package.ComboReportData();
            return CmdProcess(ref buffer, REPORT_SIZE);
        }
        #region Key backlight
        /// <summary>
        /// Five bytes per key: the key, 0, then R, G and B; alpha is not sent. At most 12 keys fit,
        /// and color needs one entry per key.
        /// </summary>
        public bool SetKeyColor(byte profileId, byte ledId, byte[] key, System.Windows.Media.Color[] color)
        {
            InitCmd(CmdWrite((byte)CommandIndex.CMD_RGB_KEY));

            _package.Data = new byte[key.Length * 5];

            for (int i = 0; i < key.Length; i++)
            {
                _package.Data[i * 5] = key[i];
                _package.Data[i * 5 + 1] = 0x00;
                _package.Data[i * 5 + 2] = color[i].R;
                _package.Data[i * 5 + 3] = color[i].G;
                _package.Data[i * 5 + 4] = color[i].B;
            }
            _package.Len = (byte)_package.Data.Length;
            _package.CheckSum = GetCheckSum(_package);

            byte[] buffer = _package.ComboReportData();
            return CmdProcess(ref buffer, REPORT_SIZE);
        }

        //设置所有按键颜色
        public bool SetKeyOneColor(byte profileId, byte ledId, byte[] key, System.Windows.Media.Color color)
        {
            // Same record as SetKeyColor, with one colour for every key. More than 12 keys would
            // overflow the payload, which is why SetAllKeysOneColor splits the list.
            InitCmd(CmdWrite((byte)CommandIndex.CMD_RGB_KEY));

            _package.Data = new byte[key.Length * 5];
            for (int i = 0; i < key.Length; i++)
            {
                _package.Data[i * 5] = key[i];
                _package.Data[i * 5 + 1] = 0x00;
                _package.Data[i * 5 + 2] = color.R;
                _package.Data[i * 5 + 3] = color.G;
                _package.Data[i * 5 + 4] = color.B;
            }
            _package.Len = (byte)_package.Data.Length;
            _package.CheckSum = GetCheckSum(_package);
            byte[] buffer = _package.ComboReportData();
            return CmdProcess(ref buffer, REPORT_SIZE);
        }

        /// <summary>
        /// Sends the same colour in chunks of up to 12 keys (12 × 5 = 60 payload bytes), with a
        /// 5 ms delay between requests, and stops at the first failure. An empty key array sends
        /// nothing and returns false.
        /// </summary>
        public bool SetAllKeysOneColor(byte profileId, byte ledId, byte[] key, System.Windows.Media.Color color)
        {
            bool result = false;
            int total = key.Length;

            int idx = 0;
            while (idx < total)
            {
                // Example: 25 keys go as 12, 12 and 1.
                int cnt = total - idx >= MAX_RT_KEY ? MAX_RT_KEY : total - idx;
                byte[] keyNew = new byte[cnt];
                System.Buffer.BlockCopy(key, idx, keyNew, 0, cnt);
                result = SetKeyOneColor(profileId, ledId, keyNew, color);
                if (!result)
                {
                    break;
                }
                HighPrecisionTimer.Delay2(5);
                idx += cnt;
            }

            return result;
        }
        #endregion

        /// <summary>
        /// Reads colours back into key and color: entry i from report byte 5 + 5i.
        /// </summary>
        public bool GetKeyRgb(ref byte[] key, ref System.Windows.Media.Color[] color)
        {
            // Each request record carries the caller's current colours. color needs at least
            // key.Length entries, and at most 12 keys fit.
            InitCmd((byte)CommandIndex.CMD_RGB_KEY);

            _package.Data = new byte[key.Length * 5];

            for (int i = 0; i < key.Length; i++)
            {
                _package.Data[i * 5] = key[i];
                _package.Data[i * 5 + 1] = 0x00;
                _package.Data[i * 5 + 2] = color[i].R;
                _package.Data[i * 5 + 3] = color[i].G;
                _package.Data[i * 5 + 4] = color[i].B;
            }
            _package.Len = (byte)_package.Data.Length;
            _package.CheckSum = GetCheckSum(_package);

            byte[] buffer = _package.ComboReportData();
            bool rv = CmdProcess(ref buffer, REPORT_SIZE);
            if (rv)
            {
                int offset = IDX_DATA;
                for (int i = 0; i < key.Length; i++)
                {
                    key[i] = buffer[i * 5 + offset];
                    // Color is a struct, so assigning R, G and B through color[i] changes the
                    // array element itself.
                    color[i].R = buffer[i * 5 + offset + 2];
                    color[i].G = buffer[i * 5 + offset + 3];
                    color[i].B = buffer[i * 5 + offset + 4];
                }
            }

            return rv;
        }
        #endregion

        #region Profile and preset
        /// <summary>
        /// Answers without a device exchange: one profile, ID 1, with a count of 1.
        /// </summary>
        public uint GetProfileIdList(ref byte[] buf, int size)
        {
            buf[0] = 0x01;
            return 1;
        }

        /// <summary>
        /// Reports profile 1 without contacting the device.
        /// </summary>
        public override bool GetProfileActive(ref byte profileId)
        {
            profileId = 0x01;
            return true;
        }

        public override bool SetProfileActive(byte profileId)
        {
            return true;
        }

        /// <summary>
        /// Sends ORDER_FACTORY with a 500 ms wait, then reopens the handle whether or not the order
        /// succeeded. It returns the order's result.
        /// </summary>
        public bool SetProfileReset(byte profileId)
        {
            bool result = SetOrder(OrderIndex.ORDER_FACTORY, 500);
            ReOpen();
            return result;
        }
        #endregion

        /// <summary>
        /// Queries ORDER_QS_MAC. The state is the byte after the echoed order ID.
        /// </summary>
        public bool GetWinMacStatus(ref byte status)
        {
            byte[] readData;
            bool rv = QueueOrder(OrderIndex.ORDER_QS_MAC, out readData);
            if (rv)
            {
                status = readData[6];
            }
            return rv;
        }

        /// <summary>
        /// Reads the lock state from report byte 6, after the echoed order ID, like the other order
        /// queries.
        /// </summary>
        public bool GetWinLockStatus(ref byte status)
        {
            byte[] readData;
            bool rv = QueueOrder(OrderIndex.ORDER_QS_LOCKWIN, out readData);
            if (rv)
            {
                status = readData[6];
            }
            return rv;
        }

        /// <summary>
        /// Switches the key data report (live key test) on or off, with its delay.
        /// </summary>
        public bool SetKeyMonitor(byte open, byte delay)
        {
            InitCmd(CmdWrite((byte)CommandIndex.CMD_KEY_DATA_REPORT));

            _package.Data = new byte[2];
            _package.Data[0] = open;
            _package.Data[1] = delay;
            _package.Len = 2;
            _package.CheckSum = GetCheckSum(_package);
            byte[] buffer = _package.ComboReportData();
            return CmdProcess(ref buffer, REPORT_SIZE);
        }

        /// <summary>
        /// 配置设备压感
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool GetKeyTravel(ref byte[] data)
        {
            // data is replaced by a 65-byte array and filled from one input report that nothing
            // was sent for. Success also requires byte 6 to be zero.
            data = new byte[REPORT_SIZE];
            bool rv = CmdGetProcess(ref data, REPORT_SIZE);

            if (rv)
            {
                rv = (data[6] == 0x00);
            }
            return rv;
        }

        /// <summary>
        /// Queries ORDER_RGB_IDX, and the colour index comes back at byte 6. Set_Static_Color
        /// writes the same order with one parameter.
        /// </summary>
        public bool GetStaticColor(ref byte colorId)
        {
            byte[] readData;
            bool rv = QueueOrder(OrderIndex.ORDER_RGB_IDX, out readData);
            if (rv)
            {
                colorId = readData[6];
            }
            return rv;
        }

        public bool Set_Static_Color(byte colorId)
        {
            return SetOrder(OrderIndex.ORDER_RGB_IDX, colorId);
        }

        #region 触发按键
        /// <summary>
        /// Queries ORDER_TRIGGER: press travel at byte 6 and reset travel at byte 7. SetDbFunction
        /// writes both in that order.
        /// </summary>
        public bool GetDbFunction(ref byte pressTravel, ref byte resetTravel)
        {
            byte[] readData;
            bool rv = QueueOrder(OrderIndex.ORDER_TRIGGER, out readData);
            if (rv)
            {
                pressTravel = readData[6];
                resetTravel = readData[7];
            }
            return rv;
        }

        public bool SetDbFunction(byte pressTravel, byte resetTravel)
        {
            byte[] param = new byte[2];
            param[0] = pressTravel;
            param[1] = resetTravel;
            return SetOrder(OrderIndex.ORDER_TRIGGER, param);
        }

        #region 单独独立开关
        /// <summary>
        /// Four bytes per key: a 2-byte key ID and a 16-bit travel slot sent as zero. Byte key IDs
        /// are widened: 0x01 becomes 01 F0, 0xED becomes 92 C1 and 0xEA becomes 83 C1. Any other
        /// value gets a zero high byte. Travels are appended low byte first from each reply record
        /// without clearing the list first, and at most 15 keys fit.
        /// </summary>
        public bool GetSingleTrigger(List<byte> keys, ref List<short> travels)
        {
            InitCmd((byte)CommandIndex.CMD_SINGLE);

            _package.Data = new byte[keys.Count * 4];

            int offset = 0;
            for (int i = 0; i < keys.Count; i++)
            {
                if (keys[i] == 0x01)
                {
                    _package.Data[offset] = keys[i];
                    _package.Data[offset + 1] = 0xF0;
                }
                else if (keys[i] == 0xED)
                {
                    _package.Data[offset] = 0x92;
                    _package.Data[offset + 1] = 0xC1;
                }
                else if (keys[i] == 0xEA)
                {
                    _package.Data[offset] = 0x83;
                    _package.Data[offset + 1] = 0xC1;
                }
                else
                {
                    _package.Data[offset] = keys[i];
                    _package.Data[offset + 1] = 0x00;
                }
                _package.Data[offset + 2] = 0x00;
                _package.Data[offset + 3] = 0x00;
                offset += 4;
            }
            _package.Len = (byte)(keys.Count * 4);
            _package.CheckSum = GetCheckSum(_package);

            byte[] buffer = _package.ComboReportData();
            bool rv = CmdProcess(ref buffer, REPORT_SIZE);
            if (rv)
            {
                offset = IDX_DATA;

                for (int i = 0; i < keys.Count; i++)
                {
                    travels.Add((short)(buffer[offset + 2] | (buffer[offset + 3] << 8)));
                    offset += 4;
                }
            }

            return rv;
        }

        /// <summary>
        /// Same request with 16-bit key IDs sent as given, low byte first, so no widening applies.
        /// </summary>
        public bool GetSingleTrigger(List<short> keys, ref List<short> travels)
        {
            InitCmd((byte)CommandIndex.CMD_SINGLE);

            _package.Data = new byte[keys.Count * 4];

            int offset = 0;
            for (int i = 0; i < keys.Count; i++)
            {
                _package.Data[offset] = (byte)(keys[i] & 0xff);
                _package.Data[offset + 1] = (byte)((keys[i] >> 8) & 0xff);
                _package.Data[offset + 2] = 0x00;
                _package.Data[offset + 3] = 0x00;
                offset += 4;
            }
            _package.Len = (byte)(keys.Count * 4);
            _package.CheckSum = GetCheckSum(_package);

            byte[] buffer = _package.ComboReportData();
            bool rv = CmdProcess(ref buffer, REPORT_SIZE);
            if (rv)
            {
                offset = IDX_DATA;

                for (int i = 0; i < keys.Count; i++)
                {
                    travels.Add((short)(buffer[offset + 2] | (buffer[offset + 3] << 8)));
                    offset += 4;
                }
            }

            return rv;
        }

        /// <summary>
        /// Write form of GetSingleTrigger, where each record carries that key's travel low byte
        /// first. travels needs one entry per key. Example: key 0x1E with travel 150 gives 1E 00 96
        /// 00.
        /// </summary>
        public bool SetSingleTrigger(List<byte> keys, List<short> travels)
        {
            InitCmd(CmdWrite((byte)CommandIndex.CMD_SINGLE));

            _package.Data = new byte[keys.Count * 4];

            int offset = 0;
            for (int i = 0; i < keys.Count; i++)
            {
                if (keys[i] == 0x01)
                {
                    _package.Data[offset] = keys[i];
                    _package.Data[offset + 1] = 0xF0;
                }
                else if (keys[i] == 0xED)
                {
                    _package.Data[offset] = 0x92;
                    _package.Data[offset + 1] = 0xC1;
                }
                else if (keys[i] == 0xEA)
                {
                    _package.Data[offset] = 0x83;
                    _package.Data[offset + 1] = 0xC1;
                }
                else
                {
                    _package.Data[offset] = keys[i];
                    _package.Data[offset + 1] = 0x00;
                }
                _package.Data[offset + 2] = (byte)(travels[i] & 0xff);
                _package.Data[offset + 3] = (byte)((travels[i] >> 8) & 0xff);
                offset += 4;
            }
            _package.Len = (byte)(keys.Count * 4);
            _package.CheckSum = GetCheckSum(_package);

            byte[] buffer = _package.ComboReportData();
            return CmdProcess(ref buffer, REPORT_SIZE);
        }

        /// <summary>
        /// 16-bit key IDs paired with per-key travels, four bytes per record.
        /// </summary>
        public bool SetSingleTrigger(List<short> keys, List<short> travels)
        {
            InitCmd(CmdWrite((byte)CommandIndex.CMD_SINGLE));

            _package.Data = new byte[keys.Count * 4];

            int offset = 0;
            for (int i = 0; i < keys.Count; i++)
            {
                _package.Data[offset] = (byte)(keys[i] & 0xff);
                _package.Data[offset + 1] = (byte)((keys[i] >> 8) & 0xff);
                _package.Data[offset + 2] = (byte)(travels[i] & 0xff);
                _package.Data[offset + 3] = (byte)((travels[i] >> 8) & 0xff);
                offset += 4;
            }
            _package.Len = (byte)(keys.Count * 4);
            _package.CheckSum = GetCheckSum(_package);

            byte[] buffer = _package.ComboReportData();
            return CmdProcess(ref buffer, REPORT_SIZE);
        }

        /// <summary>
        /// One travel value repeated in every key's record.
        /// </summary>
        public bool SetSingleTrigger(List<byte> keys, short travels)
        {
            InitCmd(CmdWrite((byte)CommandIndex.CMD_SINGLE));

            _package.Data = new byte[keys.Count * 4];

            int offset = 0;
            for (int i = 0; i < keys.Count; i++)
            {
                if (keys[i] == 0x01)
                {
                    _package.Data[offset] = keys[i];
                    _package.Data[offset + 1] = 0xF0;
                }
                else if (keys[i] == 0xED)
                {
                    _package.Data[offset] = 0x92;
                    _package.Data[offset + 1] = 0xC1;
                }
                else if (keys[i] == 0xEA)
                {
                    _package.Data[offset] = 0x83;
                    _package.Data[offset + 1] = 0xC1;
                }
                else
                {
                    _package.Data[offset] = keys[i];
                    _package.Data[offset + 1] = 0x00;
                }
                _package.Data[offset + 2] = (byte)(travels & 0xff);
                _package.Data[offset + 3] = (byte)((travels >> 8) & 0xff);
                offset += 4;
            }
            _package.Len = (byte)(keys.Count * 4);
            _package.CheckSum = GetCheckSum(_package);

            byte[] buffer = _package.ComboReportData();
            return CmdProcess(ref buffer, REPORT_SIZE);
        }

        /// <summary>
        /// 16-bit key IDs with one travel value for all of them.
        /// </summary>
        public bool SetSingleTrigger(List<short> keys, short travels)
        {
            InitCmd(CmdWrite((byte)CommandIndex.CMD_SINGLE));

            _package.Data = new byte[keys.Count * 4];

            int offset = 0;
            for (int i = 0; i < keys.Count; i++)
            {
                _package.Data[offset] = (byte)(keys[i] & 0xff);
                _package.Data[offset + 1] = (byte)((keys[i] >> 8) & 0xff);
                _package.Data[offset + 2] = (byte)(travels & 0xff);
                _package.Data[offset + 3] = (byte)((travels >> 8) & 0xff);
                offset += 4;
            }
            _package.Len = (byte)(keys.Count * 4);
            _package.CheckSum = GetCheckSum(_package);

            byte[] buffer = _package.ComboReportData();
            return CmdProcess(ref buffer, REPORT_SIZE);
        }

        /// <summary>
        /// Five bytes per key: a 2-byte key ID, widened as in GetSingleTrigger, and a 24-bit
        /// travel. Replies are read as little-endian 24-bit values, so 10 27 00 gives 10000. At
        /// most 12 keys fit, and results are appended to travels.
        /// </summary>
        public bool GetRtFunction(List<byte> keys, ref List<int> travels)
        {
            InitCmd((byte)CommandIndex.CMD_RT);

            _package.Data = new byte[keys.Count * 5];

            int offset = 0;
            for (int i = 0; i < keys.Count; i++)
            {
                if (keys[i] == 0x01)
                {
                    _package.Data[offset] = keys[i];
                    _package.Data[offset + 1] = 0xF0;
                }
                else if (keys[i] == 0xED)
                {
                    _package.Data[offset] = 0x92;
                    _package.Data[offset + 1] = 0xC1;
                }
                else if (keys[i] == 0xEA)
                {
                    _package.Data[offset] = 0x83;
                    _package.Data[offset + 1] = 0xC1;
                }
                else
                {
                    _package.Data[offset] = keys[i];
                    _package.Data[offset + 1] = 0x00;
                }
                _package.Data[offset + 2] = 0x00;
                _package.Data[offset + 3] = 0x00;
                _package.Data[offset + 4] = 0x00;
                offset += 5;
            }
            _package.Len = (byte)(keys.Count * 5);
            _package.CheckSum = GetCheckSum(_package);
            byte[] buffer = _package.ComboReportData();
            bool rv = CmdProcess(ref buffer, REPORT_SIZE);
            if (rv)
            {
                offset = IDX_DATA;
                for (int i = 0; i < keys.Count; i++)
                {
                    int travel = buffer[offset + 2] | (buffer[offset + 3] << 8) | (buffer[offset + 4] << 16);
                    travels.Add(travel);
                    offset += 5;
                }
            }
            return rv;
        }

        public bool GetRtFunction(List<short> keys, ref List<int> travels)
        {
            InitCmd((byte)CommandIndex.CMD_RT);

            _package.Data = new byte[keys.Count * 5];

            int offset = 0;
            for (int i = 0; i < keys.Count; i++)
            {
                _package.Data[offset] = (byte)(keys[i] & 0xff);
                _package.Data[offset + 1] = (byte)((keys[i] >> 8) & 0xff);
                _package.Data[offset + 2] = 0x00;
                _package.Data[offset + 3] = 0x00;
                _package.Data[offset + 4] = 0x00;
                offset += 5;
            }
            _package.Len = (byte)(keys.Count * 5);
            _package.CheckSum = GetCheckSum(_package);
            byte[] buffer = _package.ComboReportData();
            bool rv = CmdProcess(ref buffer, REPORT_SIZE);
            if (rv)
            {
                offset = IDX_DATA;
                for (int i = 0; i < keys.Count; i++)
                {
                    // The extra parentheses do not change the value, since shifts bind tighter
                    // than OR. It is the same 24-bit low-first read.
                    int travel = buffer[offset + 2] | ((buffer[offset + 3] << 8) | buffer[offset + 4] << 16);
                    travels.Add(travel);
                    offset += 5;
                }
            }
            return rv;
        }

        /// <summary>
        /// Four-byte records with a 16-bit travel, as in GetSingleTrigger but under CMD_DT. At most
        /// 15 keys fit.
        /// </summary>
        public bool GetDtFunction(List<byte> keys, ref List<short> travels)
        {
            InitCmd((byte)CommandIndex.CMD_DT);

            _package.Data = new byte[keys.Count * 4];

            int offset = 0;
            for (int i = 0; i < keys.Count; i++)
            {
                if (keys[i] == 0x01)
                {
                    _package.Data[offset] = keys[i];
                    _package.Data[offset + 1] = 0xF0;
                }
                else if (keys[i] == 0xED)
                {
                    _package.Data[offset] = 0x92;
                    _package.Data[offset + 1] = 0xC1;
                }
                else if (keys[i] == 0xEA)
                {
                    _package.Data[offset] = 0x83;
                    _package.Data[offset + 1] = 0xC1;
                }
                else
                {
                    _package.Data[offset] = keys[i];
                    _package.Data[offset + 1] = 0x00;
                }
                _package.Data[offset + 2] = 0x00;
                _package.Data[offset + 3] = 0x00;
                offset += 4;
            }
            _package.Len = (byte)(keys.Count * 4);
            _package.CheckSum = GetCheckSum(_package);
            byte[] buffer = _package.ComboReportData();
            bool rv = CmdProcess(ref buffer, REPORT_SIZE);
            if (rv)
            {
                offset = IDX_DATA;
                for (int i = 0; i < keys.Count; i++)
                {
                    short travel = (short)(buffer[offset + 2] | (buffer[offset + 3] << 8));
                    travels.Add(travel);
                    offset += 4;
                }
            }
            return rv;
        }

        /// <summary>
        /// Writes each key's travel as three bytes low first, dropping bits above 23. Example:
        /// 70000 (0x011170) goes as 70 11 01.
        /// </summary>
        public bool SetRtFunction(List<byte> keys, List<int> travels)
        {
            InitCmd(CmdWrite((byte)CommandIndex.CMD_RT));

            _package.Data = new byte[keys.Count * 5];

            int offset = 0;
            for (int i = 0; i < keys.Count; i++)
            {
                if (keys[i] == 0x01)
                {
                    _package.Data[offset] = keys[i];
                    _package.Data[offset + 1] = 0xF0;
                }
                else if (keys[i] == 0xED)
                {
                    _package.Data[offset] = 0x92;
                    _package.Data[offset + 1] = 0xC1;
                }
                else if (keys[i] == 0xEA)
                {
                    _package.Data[offset] = 0x83;
                    _package.Data[offset + 1] = 0xC1;
                }
                else
                {
                    _package.Data[offset] = keys[i];
                    _package.Data[offset + 1] = 0x00;
                }
                _package.Data[offset + 2] = (byte)(travels[i] & 0xff);
                _package.Data[offset + 3] = (byte)((travels[i] >> 8) & 0xff);
                _package.Data[offset + 4] = (byte)((travels[i] >> 16) & 0xff);
                offset += 5;
            }
            _package.Len = (byte)(keys.Count * 5);
            _package.CheckSum = GetCheckSum(_package);

            byte[] buffer = _package.ComboReportData();
            return CmdProcess(ref buffer, REPORT_SIZE);
        }

        /// <summary>
        /// One 24-bit travel written for every key.
        /// </summary>
        public bool SetRtFunction(List<byte> keys, int travels)
        {
            InitCmd(CmdWrite((byte)CommandIndex.CMD_RT));

            _package.Data = new byte[keys.Count * 5];

            int offset = 0;
            for (int i = 0; i < keys.Count; i++)
            {
                if (keys[i] == 0x01)
                {
                    _package.Data[offset] = keys[i];
                    _package.Data[offset + 1] = 0xF0;
                }
                else if (keys[i] == 0xED)
                {
                    _package.Data[offset] = 0x92;
                    _package.Data[offset + 1] = 0xC1;
                }
                else if (keys[i] == 0xEA)
                {
                    _package.Data[offset] = 0x83;
                    _package.Data[offset + 1] = 0xC1;
                }
                else
                {
                    _package.Data[offset] = keys[i];
                    _package.Data[offset + 1] = 0x00;
                }
                _package.Data[offset + 2] = (byte)(travels & 0xff);
                _package.Data[offset + 3] = (byte)((travels >> 8) & 0xff);
                _package.Data[offset + 4] = (byte)((travels >> 16) & 0xff);
                offset += 5;
            }
            _package.Len = (byte)(keys.Count * 5);
            _package.CheckSum = GetCheckSum(_package);

            byte[] buffer = _package.ComboReportData();
            return CmdProcess(ref buffer, REPORT_SIZE);
        }

        /// <summary>
        /// 16-bit key IDs with one 24-bit travel for all of them.
        /// </summary>
        public bool SetRtFunction(List<short> keys, int travels)
        {
            InitCmd(CmdWrite((byte)CommandIndex.CMD_RT));

            _package.Data = new byte[keys.Count * 5];

            int offset = 0;
            for (int i = 0; i < keys.Count; i++)
            {
                _package.Data[offset] = (byte)(keys[i] & 0xff);
                _package.Data[offset + 1] = (byte)((keys[i] >> 8) & 0xff);
                _package.Data[offset + 2] = (byte)(travels & 0xff);
                _package.Data[offset + 3] = (byte)((travels >> 8) & 0xff);
                _package.Data[offset + 4] = (byte)((travels >> 16) & 0xff);
                offset += 5;
            }
            _package.Len = (byte)(keys.Count * 5);
            _package.CheckSum = GetCheckSum(_package);

            byte[] buffer = _package.ComboReportData();
            return CmdProcess(ref buffer, REPORT_SIZE);
        }

        /// <summary>
        /// One 16-bit travel for every key, four bytes per record.
        /// </summary>
        public bool SetDtFunction(List<byte> keys, short travels)
        {
            InitCmd(CmdWrite((byte)CommandIndex.CMD_DT));

            _package.Data = new byte[keys.Count * 4];

            int offset = 0;
            for (int i = 0; i < keys.Count; i++)
            {

                if (keys[i] == 0x01)
                {
                    _package.Data[offset] = keys[i];
                    _package.Data[offset + 1] = 0xF0;
                }
                else if (keys[i] == 0xED)
                {
                    _package.Data[offset] = 0x92;
                    _package.Data[offset + 1] = 0xC1;
                }
                else if (keys[i] == 0xEA)
                {
                    _package.Data[offset] = 0x83;
                    _package.Data[offset + 1] = 0xC1;
                }
                else
                {
                    _package.Data[offset] = keys[i];
                    _package.Data[offset + 1] = 0x00;
                }
                _package.Data[offset + 2] = (byte)(travels & 0xff);
                _package.Data[offset + 3] = (byte)((travels >> 8) & 0xff);
                offset += 4;
            }
            _package.Len = (byte)(keys.Count * 4);
            _package.CheckSum = GetCheckSum(_package);

            byte[] buffer = _package.ComboReportData();
            return CmdProcess(ref buffer, REPORT_SIZE);
        }

        /// <summary>
        /// 16-bit key IDs with one 16-bit travel for all of them.
        /// </summary>
        public bool SetDtFunction(List<short> keys, short travels)
        {
            InitCmd(CmdWrite((byte)CommandIndex.CMD_DT));

            _package.Data = new byte[keys.Count * 4];

            int offset = 0;
            for (int i = 0; i < keys.Count; i++)
            {
                _package.Data[offset] = (byte)(keys[i] & 0xff);
                _package.Data[offset + 1] = (byte)((keys[i] >> 8) & 0xff);
                _package.Data[offset + 2] = (byte)(travels & 0xff);
                _package.Data[offset + 3] = (byte)((travels >> 8) & 0xff);
                offset += 4;
            }
            _package.Len = (byte)(keys.Count * 4);
            _package.CheckSum = GetCheckSum(_package);

            byte[] buffer = _package.ComboReportData();
            return CmdProcess(ref buffer, REPORT_SIZE);
        }

        /// <summary>
        /// Per-key travels: the same bytes as the list form of SetSingleTrigger, but sent under
        /// CMD_DT.
        /// </summary>
        public bool SetDtFunctionMulti(List<byte> keys, List<short> travels)
        {
            InitCmd(CmdWrite((byte)CommandIndex.CMD_DT));

            _package.Data = new byte[keys.Count * 4];
            int offset = 0;
            for (int i = 0; i < keys.Count; i++)
            {
                if (keys[i] == 0x01)
                {
                    _package.Data[offset] = keys[i];
                    _package.Data[offset + 1] = 0xF0;
                }
                else if (keys[i] == 0xED)
                {
                    _package.Data[offset] = 0x92;
                    _package.Data[offset + 1] = 0xC1;
                }
                else if (keys[i] == 0xEA)
                {
                    _package.Data[offset] = 0x83;
                    _package.Data[offset + 1] = 0xC1;
                }
                else
                {
                    _package.Data[offset] = keys[i];
                    _package.Data[offset + 1] = 0x00;
                }
                _package.Data[offset + 2] = (byte)(travels[i] & 0xff);
                _package.Data[offset + 3] = (byte)((travels[i] >> 8) & 0xff);
                offset += 4;
            }
            _package.Len = (byte)(keys.Count * 4);
            _package.CheckSum = GetCheckSum(_package);

            byte[] buffer = _package.ComboReportData();
            return CmdProcess(ref buffer, REPORT_SIZE);
        }

        /// <summary>
        /// Same bytes as SetRtFunction(List&lt;byte&gt;, List&lt;int&gt;).
        /// </summary>
        public bool SetRtFunctionMulti(List<byte> keys, List<int> travels)
        {
            InitCmd(CmdWrite((byte)CommandIndex.CMD_RT));

            _package.Data = new byte[keys.Count * 5];
            int offset = 0;
            for (int i = 0; i < keys.Count; i++)
            {
                if (keys[i] == 0x01)
                {
                    _package.Data[offset] = keys[i];
                    _package.Data[offset + 1] = 0xF0;
                }
                else if (keys[i] == 0xED)
                {
                    _package.Data[offset] = 0x92;
                    _package.Data[offset + 1] = 0xC1;
                }
                else if (keys[i] == 0xEA)
                {
                    _package.Data[offset] = 0x83;
                    _package.Data[offset + 1] = 0xC1;
                }
                else
                {
                    _package.Data[offset] = keys[i];
                    _package.Data[offset + 1] = 0x00;
                }
                _package.Data[offset + 2] = (byte)(travels[i] & 0xff);
                _package.Data[offset + 3] = (byte)((travels[i] >> 8) & 0xff);
                _package.Data[offset + 4] = (byte)((travels[i] >> 16) & 0xff);
                offset += 5;
            }
            _package.Len = (byte)(keys.Count * 5);
            _package.CheckSum = GetCheckSum(_package);

            byte[] buffer = _package.ComboReportData();
            return CmdProcess(ref buffer, REPORT_SIZE);
        }

        /// <summary>
        /// Sends only the widened 2-byte key IDs under CMD_NORMAL with the write bit set. Up to 30
        /// keys fit the 60-byte payload.
        /// </summary>
        public bool SetSingleGlobalTrigger(List<byte> keys)
        {
            InitCmd(CmdWrite((byte)CommandIndex.CMD_NORMAL));

            _package.Data = new byte[keys.Count * 2];
            int offset = 0;
            for (int i = 0; i < keys.Count; i++)
            {
                if (keys[i] == 0x01)
                {
                    _package.Data[offset] = keys[i];
                    _package.Data[offset + 1] = 0xF0;
                }
                else if (keys[i] == 0xED)
                {
                    _package.Data[offset] = 0x92;
                    _package.Data[offset + 1] = 0xC1;
                }
                else if (keys[i] == 0xEA)
                {
                    _package.Data[offset] = 0x83;
                    _package.Data[offset + 1] = 0xC1;
                }
                else
                {
                    _package.Data[offset] = keys[i];
                    _package.Data[offset + 1] = 0x00;
                }
                offset += 2;
            }
            _package.Len = (byte)(keys.Count * 2);
            _package.CheckSum = GetCheckSum(_package);

            byte[] buffer = _package.ComboReportData();
            return CmdProcess(ref buffer, REPORT_SIZE);
        }

        /// <summary>
        /// Reads single-trigger travels in chunks of 15, counting num_keys down before each chunk.
        /// Trace for 20 keys: 20 − 15 = 5 is positive, so 15 keys go. Next, 5 − 15 = −10, so 15 −
        /// 10 = 5 keys go and the loop ends. travels is replaced by a new list first. With an empty
        /// list, one request with no keys is still sent.
        /// </summary>
        public void GetSingleTrggerKeysParam(List<byte> keys, ref List<short> travels)
        {
            travels = new List<short>();
            var num_keys = keys.Count;
            int current_key = 0;
            do
            {
                //최대 단독개수인15개만큼 잡는다
                List<byte> keyList = new List<byte>();
                num_keys -= MAX_SINGLE_KEY;
                if (num_keys <= 0)
                {
                    for (int i = 0; i < (MAX_SINGLE_KEY + num_keys); i++)
                    {
                        keyList.Add(keys[current_key + i]);
                    }
                }
                else
                {
                    for (int i = 0; i < MAX_SINGLE_KEY; i++)
                    {
                        keyList.Add(keys[current_key + i]);
                    }
                }
                List<short> tempTravels = new List<short>();
                GetSingleTrigger(keyList, ref tempTravels);

                foreach (short travel in tempTravels)
                {
                    travels.Add(travel);
                }
                current_key += MAX_SINGLE_KEY;
            } while (num_keys > 0);
        }

        /// <summary>
        /// Same chunking with 12 keys per request. Exactly 12 keys give 12 − 12 = 0, so all 12 go
        /// in one request and the loop ends.
        /// </summary>
        public void GetRtKeysParam(List<byte> keys, ref List<int> travels)
        {
            travels = new List<int>();
            var num_keys = keys.Count;
            int current_key = 0;
            do
            {
                //最大快速触发按键数是12个
                List<byte> keyList = new List<byte>();
                num_keys -= MAX_RT_KEY;
                if (num_keys <= 0)
                {
                    for (int i = 0; i < (num_keys + MAX_RT_KEY); i++)
                    {
                        keyList.Add(keys[current_key + i]);
                    }
                }
                else
                {
                    for (int i = 0; i < MAX_RT_KEY; i++)
                    {
                        keyList.Add(keys[current_key + i]);
                    }
                }
                List<int> tempTravels = new List<int>();
                GetRtFunction(keyList, ref tempTravels);

                foreach (int travel in tempTravels)
                {
                    travels.Add(travel);
                }
                current_key += MAX_RT_KEY;
            } while (num_keys > 0);
        }

        /// <summary>
        /// Same chunking with 15 keys per request, which fill 60 bytes at 4 bytes each.
        /// </summary>
        public void GetDtKeysParam(List<byte> keys, ref List<short> travels)
        {
            travels = new List<short>();
            var num_keys = keys.Count;
            int current_key = 0;
            do
            {

                List<byte> keyList = new List<byte>();
                num_keys -= MAX_DT_KEY;
                if (num_keys <= 0)
                {
                    for (int i = 0; i < (num_keys + MAX_DT_KEY); i++)
                    {
                        keyList.Add(keys[current_key + i]);
                    }
                }
                else
                {
                    for (int i = 0; i < MAX_DT_KEY; i++)
                    {
                        keyList.Add(keys[current_key + i]);
                    }
                }
                List<short> tempTravels = new List<short>();
                GetDtFunction(keyList, ref tempTravels);

                foreach (short travel in tempTravels)
                {
                    travels.Add(travel);
                }
                current_key += MAX_DT_KEY;
            } while (num_keys > 0);
        }

        /// <summary>
        /// Reads combo-key settings 4 keys at a time. Each key's reply is a 15-byte record: key ID
        /// at 0, four target keys at 2, 4, 6 and 8, four trigger conditions at 10 to 13, and
        /// sensitivity at 14. The records are handed back in a new list.
        /// </summary>
        public void GetDKSKeysParam(List<byte> keys, ref List<BelteTor.HyKeyParam> hyKeyParams)
        {
            hyKeyParams = new List<BelteTor.HyKeyParam>();
            var num_keys = keys.Count;
            int current_key = 0;
            do
            {
                List<byte> keyList = new List<byte>();
                // Chunks of 4 keys (60 bytes). Example: 10 keys go as 4, 4 and 2.
                num_keys -= MAX_DKS_KEY;
                if (num_keys <= 0)
                {
                    for (int i = 0; i < (num_keys + MAX_DKS_KEY); i++)
                    {
                        keyList.Add(keys[current_key + i]);
                    }
                }
                else
                {
                    for (int i = 0; i < MAX_DKS_KEY; i++)
                    {
                        keyList.Add(keys[current_key + i]);
                    }
                }
                byte[] param;
                GetTdksFunction(keyList, out param);
                

                for(int i=0;i<param.Length;i++)
                {
                    // param holds exactly keys × 15 bytes, so for a full chunk the records start
                    // at 0, 15, 30 and 45.
                    if(i%15==0)
                    {
                        BelteTor.HyKeyParam hyKeyParam = new BelteTor.HyKeyParam();
                        hyKeyParam.KeyId = param[i];
                        hyKeyParam.DKS_Key1 = param[i + 2];
                        hyKeyParam.DKS_Key2 = param[i + 4];
                        hyKeyParam.DKS_Key3 = param[i + 6];
                        hyKeyParam.DKS_Key4 = param[i + 8];
                        hyKeyParam.TriggerCondition1 = param[i + 10];
                        hyKeyParam.TriggerCondition2 = param[i + 11];
                        hyKeyParam.TriggerCondition3 = param[i + 12];
                        hyKeyParam.TriggerCondition4 = param[i + 13];
                        hyKeyParam.Sensitivity_DKS = param[i + 14];
                        hyKeyParams.Add(hyKeyParam);
                    }
                }
                
                current_key += MAX_DKS_KEY;
            } while (num_keys > 0);

        }

        #endregion

        #region 组合按键
        /// <summary>
        /// Fifteen bytes per key, with only the 2-byte key ID filled. The reply is copied from byte
        /// 5, so each record keeps its echoed key ID at offset 0, which GetDKSKeysParam relies on.
        /// At most 4 keys fit.
        /// </summary>
        public bool GetTdksFunction(List<byte> keys, out byte[] paramData)
        {
            paramData = new byte[keys.Count * 15];
            InitCmd((byte)CommandIndex.CMD_DKS);

            _package.Data = new byte[keys.Count * 15];
            for (int i = 0; i < keys.Count; i++)
            {
                if (keys[i] == 0x01)
                {
                    _package.Data[i * 15] = keys[i];
                    _package.Data[i * 15 + 1] = 0xF0;
                }
                else
                {
                    _package.Data[i * 15] = keys[i];
                    _package.Data[i * 15 + 1] = 0x00;
                }
            }
            _package.Len = (byte)_package.Data.Length;
            _package.CheckSum = GetCheckSum(_package);

            byte[] buffer = _package.ComboReportData();
            bool rv = CmdProcess(ref buffer, REPORT_SIZE);
            if (rv)
            {
                Buffer.BlockCopy(buffer, IDX_DATA, paramData, 0, paramData.Length);
            }
            return rv;
        }

        /// <summary>
        /// Sends a 13-byte payload holding only the key ID. The 13 bytes after the echoed ID are
        /// copied from reply byte 7 on.
        /// </summary>
        public bool GetTdksFunction(byte key, out byte[] paramData)
        {
            paramData = new byte[13];
            InitCmd((byte)CommandIndex.CMD_DKS);

            _package.Data = new byte[13];
            if (key == 0x01)
            {
                _package.Data[0] = key;
                _package.Data[1] = 0xF0;
            }
            else
            {
                _package.Data[0] = key;
                _package.Data[1] = 0x00;
            }
            _package.Len = (byte)_package.Data.Length;
            _package.CheckSum = GetCheckSum(_package);

            byte[] buffer = _package.ComboReportData();
            bool rv = CmdProcess(ref buffer, REPORT_SIZE);
            if (rv)
            {
                Buffer.BlockCopy(buffer, IDX_PAYLOAD_BASE, paramData, 0, paramData.Length);
            }
            return rv;
        }

        /// <summary>
        /// The key ID is followed by paramData unchanged, and paramData can be up to 58 bytes.
        /// </summary>
        public bool SetTdksFunction(byte key, byte[] paramData)
        {
            InitCmd(CmdWrite((byte)CommandIndex.CMD_DKS));

            _package.Data = new byte[paramData.Length + 2];
            if (key == 0x01)
            {
                _package.Data[0] = key;
                _package.Data[1] = 0xF0;
            }
            else
            {
                _package.Data[0] = key;
                _package.Data[1] = 0x00;
            }
            Buffer.BlockCopy(paramData, 0, _package.Data, 2, paramData.Length);
            _package.Len = (byte)_package.Data.Length;
            _package.CheckSum = GetCheckSum(_package);

            byte[] buffer = _package.ComboReportData();
            return CmdProcess(ref buffer, REPORT_SIZE);
        }

        /// <summary>
        /// 16-bit key ID form of the single-key combo read, with the same 13-byte request and reply
        /// copy.
        /// </summary>
        public bool GetTdksFunction(short key, out byte[] paramData)
        {
            paramData = new byte[13];
            InitCmd((byte)CommandIndex.CMD_DKS);

            _package.Data = new byte[13];
            _package.Data[0] = (byte)(key & 0xff);
            _package.Data[1] = (byte)((key >> 8) & 0xff);
            _package.Len = (byte)_package.Data.Length;
            _package.CheckSum = GetCheckSum(_package);

            byte[] buffer = _package.ComboReportData();
            bool rv = CmdProcess(ref buffer, REPORT_SIZE);
            if (rv)
            {
                Buffer.BlockCopy(buffer, IDX_PAYLOAD_BASE, paramData, 0, paramData.Length);
            }
            return rv;
        }

        /// <summary>
        /// 16-bit key ID form of SetTdksFunction.
        /// </summary>
        public bool SetTdksFunction(short key, byte[] paramData)
        {
            InitCmd(CmdWrite((byte)CommandIndex.CMD_DKS));

            _package.Data = new byte[paramData.Length + 2];
            _package.Data[0] = (byte)(key & 0xff);
            _package.Data[1] = (byte)((key >> 8) & 0xff);
            Buffer.BlockCopy(paramData, 0, _package.Data, 2, paramData.Length);
            _package.Len = (byte)_package.Data.Length;
            _package.CheckSum = GetCheckSum(_package);

            byte[] buffer = _package.ComboReportData();
            return CmdProcess(ref buffer, REPORT_SIZE);
        }
        #endregion

        #region 多态按键
        /// <summary>
        /// Sends a 2-byte key ID request. Six parameter bytes come back after the echoed ID, from
        /// reply byte 7.
        /// </summary>
        public bool GetMtFunction(byte key, out byte[] paramData)
        {
            paramData = new byte[6];
            InitCmd((byte)CommandIndex.CMD_MT);

            _package.Data = new byte[2];
            if (key == 0x01)
            {
                _package.Data[0] = key;
                _package.Data[1] = 0xF0;
            }
            else
            {
                _package.Data[0] = key;
                _package.Data[1] = 0x00;
            }
            _package.Len = (byte)_package.Data.Length;
            _package.CheckSum = GetCheckSum(_package);

            byte[] buffer = _package.ComboReportData();
            bool rv = CmdProcess(ref buffer, REPORT_SIZE);
            if (rv)
            {
                Buffer.BlockCopy(buffer, IDX_PAYLOAD_BASE, paramData, 0, paramData.Length);
            }
            return rv;
        }


        /// <summary>
        /// Eight bytes per key, with only the ID filled. keys.Count × 8 bytes are copied from reply
        /// byte 7, so 7 keys reach byte 62. With 8 keys, Len would be 64 and ComboReportData would
        /// throw.
        /// </summary>
        public bool GetMtFunction(List<byte> keys, out byte[] paramData)
        {
            paramData = new byte[keys.Count * 8];

            InitCmd((byte)CommandIndex.CMD_MT);//CLASS_KEY

            _package.Data = new byte[keys.Count * 8];
            for (int i = 0; i < keys.Count; i++)
            {
                if (keys[i] == 0x01)
                {
                    _package.Data[i * 8] = keys[i];
                    _package.Data[i * 8 + 1] = 0xF0;
                }
                else
                {
                    _package.Data[i * 8] = keys[i];
                    _package.Data[i * 8 + 1] = 0x00;
                }
            }
            _package.Len = (byte)_package.Data.Length;
            _package.CheckSum = GetCheckSum(_package);

            byte[] buffer = _package.ComboReportData();
            bool rv = CmdProcess(ref buffer, REPORT_SIZE);
            if (rv)
            {
                Buffer.BlockCopy(buffer, IDX_PAYLOAD_BASE, paramData, 0, paramData.Length);
            }
            return rv;
        }

        public bool GetMtFunction(short key, out byte[] paramData)//CLASS_KEY
        {
            paramData = new byte[6];
            InitCmd((byte)CommandIndex.CMD_MT);

            _package.Data = new byte[2];
            _package.Data[0] = (byte)(key & 0xff);
            _package.Data[1] = (byte)((key >> 8) & 0xff);
            _package.Len = (byte)_package.Data.Length;
            _package.CheckSum = GetCheckSum(_package);

            byte[] buffer = _package.ComboReportData();
            bool rv = CmdProcess(ref buffer, REPORT_SIZE);
            if (rv)
            {
                Buffer.BlockCopy(buffer, IDX_PAYLOAD_BASE, paramData, 0, paramData.Length);
            }
            return rv;
        }

        /// <summary>
        /// The key ID is followed by the first six bytes of paramData. A shorter paramData makes
        /// Array.Copy throw.
        /// </summary>
        public bool SetMtFunction(byte key, byte[] paramData)//CLASS_KEY
        {
            InitCmd(CmdWrite((byte)CommandIndex.CMD_MT));

            _package.Data = new byte[8];
            if (key == 0x01)
            {
                _package.Data[0] = key;
                _package.Data[1] = 0xF0;
            }
            else
            {
                _package.Data[0] = key;
                _package.Data[1] = 0x00;
            }

            Array.Copy(paramData, 0, _package.Data, 2, 6);
            _package.Len = (byte)_package.Data.Length;
            _package.CheckSum = GetCheckSum(_package);
            byte[] buffer = _package.ComboReportData();

            return CmdProcess(ref buffer, REPORT_SIZE);
        }

        /// <summary>
        /// 16-bit key ID form of SetMtFunction, with the same six parameter bytes.
        /// </summary>
        public bool SetMtFunction(short key, byte[] paramData)//CLASS_KEY
        {
            InitCmd(CmdWrite((byte)CommandIndex.CMD_MT));

            _package.Data = new byte[8];
            _package.Data[0] = (byte)(key & 0xff);
            _package.Data[1] = (byte)((key >> 8) & 0xff);

            Array.Copy(paramData, 0, _package.Data, 2, 6);
            _package.Len = (byte)_package.Data.Length;
            _package.CheckSum = GetCheckSum(_package);

            byte[] buffer = _package.ComboReportData();
            return CmdProcess(ref buffer, REPORT_SIZE);
        }
        #endregion

        #region 开关按键
        /// <summary>
        /// Four parameter bytes follow the echoed key ID, from reply byte 7.
        /// </summary>
        public bool GetTglFunction(byte key, out byte[] paramData)//CLASS_KEY
        {
            paramData = new byte[4];
            InitCmd((byte)CommandIndex.CMD_TGL);//CLASS_KEY

            _package.Data = new byte[2];
            if (key == 0x01)
            {
                _package.Data[0] = key;
                _package.Data[1] = 0xF0;
            }
            else
            {
                _package.Data[0] = key;
                _package.Data[1] = 0x00;
            }
            _package.Len = (byte)_package.Data.Length;
            _package.CheckSum = GetCheckSum(_package);

            byte[] buffer = _package.ComboReportData();
            bool rv = CmdProcess(ref buffer, REPORT_SIZE);
            if (rv)
            {
                Buffer.BlockCopy(buffer, IDX_PAYLOAD_BASE, paramData, 0, paramData.Length);
            }
            return rv;
        }

        /// <summary>
        /// 16-bit key ID form of the toggle read.
        /// </summary>
        public bool GetTglFunction(short key, out byte[] paramData)//CLASS_KEY
        {
            paramData = new byte[4];
            InitCmd((byte)CommandIndex.CMD_TGL);//CLASS_KEY

            _package.Data = new byte[2];
            _package.Data[0] = (byte)(key & 0xff);
            _package.Data[1] = (byte)((key >> 8) & 0xff);
            _package.Len = (byte)_package.Data.Length;
            _package.CheckSum = GetCheckSum(_package);

            byte[] buffer = _package.ComboReportData();

            bool rv = CmdProcess(ref buffer, REPORT_SIZE);
            if (rv)
            {
                Buffer.BlockCopy(buffer, IDX_PAYLOAD_BASE, paramData, 0, paramData.Length);
            }
            return rv;
        }

        /// <summary>
        /// Six bytes per toggle key: key1, key2 and delay, each a 16-bit value low byte first.
        /// </summary>
        public bool SetTglFunction(short[] key1, short[] key2, short[] delay)
        {
            InitCmd(CmdWrite((byte)CommandIndex.CMD_TGL));

            _package.Data = new byte[key1.Length * 6];
            for (int i = 0; i < key1.Length; i++)
            {
                // Buffer.BlockCopy copies each short's bytes in memory order, which is low byte
                // first on little-endian hosts. key2 and delay need at least key1.Length entries,
                // and at most 10 keys fit in 60 bytes.
                Buffer.BlockCopy(key1, i * 2, _package.Data, i * 6, 2);
                Buffer.BlockCopy(key2, i * 2, _package.Data, i * 6 + 2, 2);
                Buffer.BlockCopy(delay, i * 2, _package.Data, i * 6 + 4, 2);
            }
            _package.Len = (byte)_package.Data.Length;
            _package.CheckSum = GetCheckSum(_package);

            byte[] buffer = _package.ComboReportData();
            return CmdProcess(ref buffer, REPORT_SIZE);
        }

        /// <summary>
        /// The key ID is followed by the first four bytes of paramData.
        /// </summary>
        public bool SetTglFunction(byte key1, byte[] paramData)//CLASS_KEY
        {
            InitCmd(CmdWrite((byte)CommandIndex.CMD_TGL));
            _package.Data = new byte[6];

            if (key1 == 0x01)
            {
                _package.Data[0] = key1;
                _package.Data[1] = 0xF0;
            }
            else
            {
                _package.Data[0] = key1;
                _package.Data[1] = 0x00;
            }

            _package.Data[2] = paramData[0];
            _package.Data[3] = paramData[1];
            _package.Data[4] = paramData[2];
            _package.Data[5] = paramData[3];

            _package.Len = (byte)_package.Data.Length;
            _package.CheckSum = GetCheckSum(_package);

            byte[] buffer = _package.ComboReportData();
            return CmdProcess(ref buffer, REPORT_SIZE);
        }

        public bool SetTglFunction(short key, byte[] paramData)//CLASS_KEY
        {
            InitCmd(CmdWrite((byte)CommandIndex.CMD_TGL));
            _package.Data = new byte[6];
            _package.Data[0] = (byte)(key & 0xff);
            _package.Data[1] = (byte)((key >> 8) & 0xff);

            _package.Data[2] = paramData[0];
            _package.Data[3] = paramData[1];
            _package.Data[4] = paramData[2];
            _package.Data[5] = paramData[3];

            _package.Len = (byte)_package.Data.Length;
            _package.CheckSum = GetCheckSum(_package);

            byte[] buffer = _package.ComboReportData();
            return CmdProcess(ref buffer, REPORT_SIZE);
        }
        #endregion

        /// <summary>
        /// The key ID is widened only for 0x01, and paramData follows it. Len is paramData.Length +
        /// 2, so paramData must stay within 58 bytes.
        /// </summary>
        public bool SetKeyFunction(byte key, byte[] paramData)
        {
            InitCmd(CmdWrite((byte)CommandIndex.CMD_KEY));

            _package.Data = new byte[paramData.Length + 2];//CLASS_KEY
            if (key == 0x01)
            {
                _package.Data[0] = key;
                _package.Data[1] = 0xF0;
            }
            else
            {
                _package.Data[0] = key;
                _package.Data[1] = 0x00;
            }
            Array.Copy(paramData, 0, _package.Data, 2, paramData.Length);
            _package.Len = (byte)_package.Data.Length;
            _package.CheckSum = GetCheckSum(_package);

            byte[] buffer = _package.ComboReportData();
            return CmdProcess(ref buffer, REPORT_SIZE);
        }

        /// <summary>
        /// 16-bit key ID form of SetKeyFunction, with the same 58-byte limit on paramData.
        /// </summary>
        public bool SetKeyFunction(short key, byte[] paramData)
        {
            InitCmd(CmdWrite((byte)CommandIndex.CMD_KEY));

            _package.Data = new byte[paramData.Length + 2];//CLASS_KEY

            _package.Data[0] = (byte)(key & 0xff);
            _package.Data[1] = (byte)((key >> 8) & 0xff);
            Array.Copy(paramData, 0, _package.Data, 2, paramData.Length);

            _package.Len = (byte)_package.Data.Length;
            _package.CheckSum = GetCheckSum(_package);

            byte[] buffer = _package.ComboReportData();
            return CmdProcess(ref buffer, REPORT_SIZE);
        }

        /// <summary>
        /// Writes macro bytes at a 16-bit address: the address low byte first, a count byte clamped
        /// to 14, then all of macroData. The count and the data length are independent. Len is
        /// macroData.Length + 3, so macroData must stay within 57 bytes. Example: len 20 is sent as
        /// 14.
        /// </summary>
        public bool WriteMarco(short address, byte len, byte[] macroData)
        {
            InitCmd(CmdWrite((byte)CommandIndex.CMD_MACRO_DATA));

            _package.Data = new byte[macroData.Length + 3]; //CLASS_MACRO
            _package.Data[0] = (byte)(address & 0xff);
            _package.Data[1] = (byte)((address >> 8) & 0xff);

            if (len > 14)
            {
                len = 14;
            }
            _package.Data[2] = len;
            Array.Copy(macroData, 0, _package.Data, 3, macroData.Length);
            _package.Len = (byte)_package.Data.Length;
            _package.CheckSum = GetCheckSum(_package);

            byte[] buffer = _package.ComboReportData();
            return CmdProcess(ref buffer, REPORT_SIZE);
        }

        /// <summary>
        /// Asks for a count, clamped to 14, at an address. The reply echoes the address in bytes 5
        /// and 6 and the count in byte 7, then count × 4 bytes from byte 8. A count of 14 reads 56
        /// bytes, up to byte 63. A reply count above 14 would run past the report and throw.
        /// </summary>
        public bool ReadMarco(short address, byte len, ref byte[] macroData)
        {
            InitCmd((byte)CommandIndex.CMD_MACRO_DATA);//CLASS_MACRO

            _package.Data = new byte[3];
            _package.Data[0] = (byte)(address & 0xff);
            _package.Data[1] = (byte)((address >> 8) & 0xff);

            if (len > 14)
            {
                len = 14;
            }
            _package.Data[2] = len;
            _package.Len = (byte)_package.Data.Length;
            _package.CheckSum = GetCheckSum(_package);
            byte[] buffer = _package.ComboReportData();
            bool rv = CmdProcess(ref buffer, REPORT_SIZE);
            if (rv)
            {
                address = (byte)((buffer[6] << 8) + buffer[5]);
                len = buffer[7];
               
                macroData = new byte[len * 4];
                Array.Copy(buffer, 8, macroData, 0, len*4);
            }

            return rv;
        }
        #region 设置模式
        /// <summary>
        /// Writes one order byte, with an optional wait before the reply is read. Example:
        /// ReloadProfile passes 500 ms.
        /// </summary>
        private bool SetOrder(OrderIndex orderId, int time = 0)
        {
            InitCmd(CmdWrite((byte)CommandIndex.CMD_ORDER));

            _package.Data = new byte[1];
            _package.Data[0] = (byte)orderId;
            _package.Len = 1;
            _package.CheckSum = GetCheckSum(_package);

            byte[] buffer = _package.ComboReportData();
            return CmdProcess(ref buffer, REPORT_SIZE, time);
        }

        /// <summary>
        /// An order byte followed by one parameter byte, with an optional wait.
        /// </summary>
        private bool SetOrder(OrderIndex orderId, byte param, int time = 0)
        {
            InitCmd(CmdWrite((byte)CommandIndex.CMD_ORDER));

            _package.Data = new byte[2];
            _package.Data[0] = (byte)orderId;
            _package.Data[1] = param;
            _package.Len = 2;
            _package.CheckSum = GetCheckSum(_package);

            byte[] buffer = _package.ComboReportData();
            return CmdProcess(ref buffer, REPORT_SIZE, time);
        }

        /// <summary>
        /// An order byte followed by any number of parameters, with no wait. Len is param.Length +
        /// 1, so param must stay within 59 bytes.
        /// </summary>
        private bool SetOrder(OrderIndex orderId, byte[] param)
        {
            InitCmd(CmdWrite((byte)CommandIndex.CMD_ORDER));

            _package.Data = new byte[param.Length + 1];
            _package.Data[0] = (byte)orderId;
            Buffer.BlockCopy(param, 0, _package.Data, 1, param.Length);
            _package.Len = (byte)(param.Length + 1);
            _package.CheckSum = GetCheckSum(_package);

            byte[] buffer = _package.ComboReportData();
            return CmdProcess(ref buffer, REPORT_SIZE);
        }

        /// <summary>
        /// Reads an order's value by sending a bare CMD_ORDER with the order ID, and copies the
        /// full 65-byte reply into bytes. In the non-dongle path, Cmd_Process has already checked
        /// that reply byte 5 echoes the order, so callers take values from byte 6 on.
        /// </summary>
        private bool QueueOrder(OrderIndex orderId, out byte[] bytes)
        {
            bytes = new byte[REPORT_SIZE];
            InitCmd((byte)CommandIndex.CMD_ORDER);

            _package.Data = new byte[1];
            _package.Data[0] = (byte)orderId;
            _package.Len = 1;
            _package.CheckSum = GetCheckSum(_package);

            byte[] buffer = _package.ComboReportData();
            bool rv = CmdProcess(ref buffer, REPORT_SIZE);
            if (rv)
            {
                Array.Copy(buffer, bytes, buffer.Length);
            }
            return rv;
        }

        /// <summary>
        /// Binds a key to macro memory. The key ID is widened (0xED and 0xEA get fixed pairs,
        /// others a zero high byte, and 0x01 is not widened here), followed by the address and then
        /// the length, each 16-bit low first. Example: key 0x04, address 0x0100 and length 12 give
        /// 04 00 00 01 0C 00.
        /// </summary>
        public bool SetKeyMacro(byte key, short len, short address)
        {
            InitCmd(CmdWrite((byte)CommandIndex.CMD_MACRO));

            _package.Data = new byte[6];
            _package.Data[0] = key;
            _package.Data[1] = 0x00;
            if (key == 0xED)
            {
                _package.Data[0] = 0x92;
                _package.Data[1] = 0xC1;
            }
            else if (key == 0xEA)
            {
                _package.Data[0] = 0x83;
                _package.Data[1] = 0xC1;
            }
            _package.Data[4] = (byte)(len & 0xff);
            _package.Data[5] = (byte)((len >> 8) & 0xff);
            _package.Data[2] = (byte)(address & 0xff);
            _package.Data[3] = (byte)((address >> 8) & 0xff);
            _package.Len = 6;
            _package.CheckSum = GetCheckSum(_package);

            byte[] buffer = _package.ComboReportData();
            return CmdProcess(ref buffer, REPORT_SIZE);
        }

        /// <summary>
        /// Sends only the 2-byte key ID (Len 2), widened as SetKeyMacro widens it. The address and
        /// length are read from report bytes 7 to 8 and 9 to 10.
        /// </summary>
        public bool GetKeyMacro(byte key, ref short len, ref short address)
        {
            InitCmd((byte)CommandIndex.CMD_MACRO);

            // Data has six bytes, but Len 2 means only the key ID is sent and summed into the
            // checksum.
            _package.Data = new byte[6];
            _package.Data[0] = key;
            _package.Data[1] = 0x00;
            if (key == 0xED)
            {
                _package.Data[0] = 0x92;
                _package.Data[1] = 0xC1;
            }
            else if (key == 0xEA)
            {
                _package.Data[0] = 0x83;
                _package.Data[1] = 0xC1;
            }
            _package.Len = 2;
            _package.CheckSum = GetCheckSum(_package);

            byte[] buffer = _package.ComboReportData();
            bool rv = CmdProcess(ref buffer, REPORT_SIZE);
            if (rv)
            {
                address = (short)(buffer[7] | (buffer[8] << 8));
                len = (short)(buffer[9] | (buffer[10] << 8));
            }
            return rv;
        }

        /// <summary>
        /// A nonzero low nibble in byte 6 means on, and the upper nibble is ignored.
        /// </summary>
        public bool GetCompetitiveFlag(ref bool open)
        {
            byte[] readData;
            bool rv = QueueOrder(OrderIndex.ORDER_QUICK_MODE, out readData);
            if (rv)
            {
                open = (readData[6] & 0x0F) != 0;
            }
            return rv;
        }

        public bool SetCompetitiveFlag(bool open)
        {
            return SetOrder(OrderIndex.ORDER_QUICK_MODE, (byte)(open ? 1 : 0));
        }

        public bool SetReportRate(byte rateId)
        {
            // In the non-dongle path, Cmd_Process returns right after writing this order, so
            // neither the 200 ms wait nor a reply read happens.
            return SetOrder(OrderIndex.ORDER_REPORT_RATE, rateId, 200);
        }

        public bool GetReportRate(ref byte rateId)
        {
            byte[] readData;
            bool rv = QueueOrder(OrderIndex.ORDER_REPORT_RATE, out readData);
            if (rv)
            {
                rateId = readData[6];
            }
            return rv;
        }

        /// <summary>
        /// Three raw version bytes from reply bytes 6 to 8, so ver needs at least three elements.
        /// </summary>
        public bool QueryFirmwareVersion(ref byte[] ver)
        {
            byte[] readData;
            bool rv = QueueOrder(OrderIndex.ORDER_QUERY_VERSION_HEX, out readData);
            if (rv)
            {
                ver[0] = readData[6];
                ver[1] = readData[7];
                ver[2] = readData[8];
            }
            return rv;
        }

        /// <summary>
        /// Returns true even when GetSN produced an empty string after a failed request.
        /// </summary>
        public bool QuerySN(ref string SN)
        {
            SN = GetSN();
            return true;
        }

        /// <summary>
        /// Sends ORDER_PROFILE_TAB with the profile ID, the same bytes SetProfileId sends.
        /// GetProfileId reads the active one from byte 6.
        /// </summary>
        public bool SwitchProfile(byte profileId)
        {
            return SetOrder(OrderIndex.ORDER_PROFILE_TAB, profileId);
        }

        public bool GetProfileId(ref byte profileId)
        {
            byte[] readData;
            bool rv = QueueOrder(OrderIndex.ORDER_PROFILE_TAB, out readData);
            if (rv)
            {
                profileId = readData[6];
            }
            return rv;
        }

        public bool SetProfileId(byte profileId)
        {
            return SetOrder(OrderIndex.ORDER_PROFILE_TAB, profileId);
        }

        #endregion

        #region 設置颜色选择

        /// <summary>
        /// Returns the whole reply to ORDER_QS_LINEAR, and data is replaced by a new 65-byte array.
        /// </summary>
        public bool GetTravelMode(ref byte[] data)
        {
            return QueueOrder(OrderIndex.ORDER_QS_LINEAR, out data);
        }

        /// <summary>
        /// Three-byte record: the key, a zero second byte, then the mode. The short overload fills
        /// the second byte with the key's high byte instead.
        /// </summary>
        public bool SetKeyST(byte key, byte mode)
        {
            InitCmd(CmdWrite((byte)CommandIndex.CMD_QUICK));
            _package.Data = new byte[3];
            _package.Data[0] = key;
            _package.Data[2] = mode;

            _package.Len = 3;
            _package.CheckSum = GetCheckSum(_package);

            byte[] buffer = _package.ComboReportData();
            return CmdProcess(ref buffer, REPORT_SIZE);
        }

        /// <summary>
        /// The mode comes back at byte 7, after the echoed 2-byte key ID.
        /// </summary>
        public bool GetKeyST(byte key, ref byte mode)
        {
            InitCmd((byte)CommandIndex.CMD_QUICK);
            _package.Data = new byte[3];
            _package.Data[0] = key;
            _package.Data[2] = 0;

            _package.Len = 3;
            _package.CheckSum = GetCheckSum(_package);

            byte[] buffer = _package.ComboReportData();
            bool rv = CmdProcess(ref buffer, REPORT_SIZE);
            if (rv)
            {
                mode = buffer[7];
            }
            return rv;
        }

        public bool SetKeyST(short key, byte mode)
        {
            InitCmd(CmdWrite((byte)CommandIndex.CMD_QUICK));
            _package.Data = new byte[3];
            _package.Data[0] = (byte)(key & 0xff);
            _package.Data[1] = (byte)((key >> 8) & 0xff);
            _package.Data[2] = mode;

            _package.Len = 3;
            _package.CheckSum = GetCheckSum(_package);
            byte[] buffer = _package.ComboReportData();
            return CmdProcess(ref buffer, REPORT_SIZE);
        }

        /// <summary>
        /// 16-bit key ID form of GetKeyST, which reads the mode from the same byte 7.
        /// </summary>
        public bool GetKeyST(short key, ref byte mode)
        {
            InitCmd((byte)CommandIndex.CMD_QUICK);

            _package.Data = new byte[3];
            _package.Data[0] = (byte)(key & 0xff);
            _package.Data[1] = (byte)((key >> 8) & 0xff);
            _package.Data[2] = 0;

            _package.Len = 3;
            _package.CheckSum = GetCheckSum(_package);

            byte[] buffer = _package.ComboReportData();
            bool rv = CmdProcess(ref buffer, REPORT_SIZE);
            if (rv)
            {
                mode = buffer[7];
            }

            return rv;
        }
        #endregion
        /// <summary>
        /// 重新加载Profile
        /// </summary>
        /// <returns></returns>
        public bool ReloadProfile()
        {
            // A 500 ms wait before reading. In the dongle path, polls for this order wait 100 ms
            // each.
            return SetOrder(OrderIndex.ORDER_RELOAD, 500);
        }

        //设备回报率双击功能变速
        public bool SetRateTest()
        {
            //1：ms级别,232:扫描率,3:秒
            byte[] param = new byte[] { 1, 232, 3 };
            // Goes through the overload of SetOrder that takes an array, so no wait time applies.
            return SetOrder(OrderIndex.ORDER_RATE_TEST, param);
        }

        /// <summary>
        /// Queries ORDER_QS_SWICTH, and the mode is the byte after the echoed order ID.
        /// </summary>
        public bool QueryToggleMode(ref byte mode)
        {
            byte[] readData;
            bool rv = QueueOrder(OrderIndex.ORDER_QS_SWICTH, out readData);
            if (rv)
            {
                mode = readData[6];
            }
            return rv;
        }

        /// <summary>
        /// Sends order ORDER_MANUAL_CALIBRATION with the mode as its single parameter byte.
        /// </summary>
        public bool SetMauslCalibrationMode(byte mode)
        {
            return SetOrder(OrderIndex.ORDER_MANUAL_CALIBRATION, mode);
        }

        /// <summary>
        /// The reply holds twelve 32-bit little-endian values starting at report byte 6: six bottom
        /// values followed by six top values. Example: bytes 10 27 00 00 read as 10000.
        /// </summary>
        public bool GetTravelAdjustData(ref int[] Bottom, ref int[] Top)
        {
            Bottom = new int[6];
            Top = new int[6];
            bool rv;
            byte[] readData;
            rv = QueueOrder(OrderIndex.ORDER_ADJ_STATUS, out readData);
            if (rv)
            {
                int offset = 6;
                for (int i = 0; i < 6; i++)
                {
                    // Bottom values sit at bytes 6 to 29 and top values at 30 to 53, all inside
                    // the 65-byte reply. A value whose top byte is 0x80 or more comes out negative
                    // as an int.
                    Bottom[i] = readData[offset + i * 4] | (readData[offset + i * 4 + 1] << 8) | (readData[offset + i * 4 + 2] << 16) | (readData[offset + i * 4 + 3] << 24);
                    Top[i] = readData[offset + (i + 6) * 4] | (readData[offset + (i + 6) * 4 + 1] << 8) | (readData[offset + (i + 6) * 4 + 2] << 16) | (readData[offset + (i + 6) * 4 + 3] << 24);
                }
            }
            return rv;
        }

        public bool SetDeadZoneValue(byte value)
        {
            // Writes order ORDER_ADJ_DEAD_ZONE with one value byte. GetDeadZoneValue reads it back
            // from byte 6.
            return SetOrder(OrderIndex.ORDER_ADJ_DEAD_ZONE, value);
        }

        public bool GetDeadZoneValue(ref byte value)
        {
            byte[] readData;
            bool rv = QueueOrder(OrderIndex.ORDER_ADJ_DEAD_ZONE, out readData);
            if (rv)
            {
                value = readData[6];
            }
            return rv;
        }

        /// <summary>
        /// Closes and reopens FilePath only when Handle is above zero. It returns false in that
        /// case or when the new handle is −1. It passes 0x40000000 as the flags argument, whereas
        /// ReopenDevice passes 0.
        /// </summary>
        public bool ReOpen()
        {
            bool retValue = false;
            if (Handle > 0)
            {
                UsbHidCtrl.CloseHandle(Handle);
                Handle = UsbHidCtrl.CreateFile(FilePath, 0xC0000000, 0x03,
                        IntPtr.Zero, 0x03, 0x40000000, IntPtr.Zero);
                retValue = Handle != -1;
            }

            return retValue;
        }

        #endregion
        #endregion
        #region TG Dongle
        static public int USAGE_TG
        {
            get { return 0x01; }
        }

        static public int USAGE_PAGE_TG
        {
            get { return 0x0C; }
        }
        /// <summary>
        /// TgHidUsb is given Handle as a value at this moment, so a later reopen does not change
        /// the handle the controller holds.
        /// </summary>
        public  void InitHidUsbController()
        {
            _hidUsbControl = new TgHidUsb(Handle, REPORT_SIZE, 2000, 0, 30, 1);
        }
        /// <summary>
        /// Releases the controller when one was created, and does nothing otherwise.
        /// </summary>
        public void Free()
        {
            if(_hidUsbControl!=null)
            {
                _hidUsbControl.Free();
            }
        }
        /// <summary>
        /// Same close-and-reopen as ReOpen, with 0 as the flags argument. CommandParameterTg uses
        /// it after a failed SetFeature.
        /// </summary>
        public bool ReopenDevice()
        {
            bool ret = false;
            if (Handle > 0)
            {
                UsbHidCtrl.CloseHandle(Handle);
                Handle = UsbHidCtrl.CreateFile(FilePath, 0xC0000000, 0x03,
                        IntPtr.Zero, 0x03, 0, IntPtr.Zero);
                ret = Handle != -1;
            }
            return ret;
        }

        //Order only
        public bool Cmd_Set(ref byte[] report, uint size, int wait_ms)
        {
            // Fire-and-forget send through the controller, with ReportId written into byte 0. It
            // returns false when InitHidUsbController has not run.
            bool ret = false;
            if (_hidUsbControl != null)
            {
                report[0] = (byte)ReportId;
                ret = _hidUsbControl.SetCommandOnly(report);
            }
            return ret;
        }

        /// <summary>
        /// Always uses the feature-report exchange, whatever IsDongle says, under the same mutex as
        /// CmdProcess.
        /// </summary>
        public bool CmdProcessOld(ref byte[] report, uint size, int waitTime)
        {
            _mutex.WaitOne();
            CommandParameter cp = new CommandParameter(this, report, size, waitTime);
            cp.Cmd_Tg();
            System.Buffer.BlockCopy(cp.Report, 0, report, 0, (int)size);
            _mutex.ReleaseMutex();
            return cp.Result;
        }

        /// <summary>
        /// Status-header request for the currently selected target. Reply bytes are copied from
        /// report byte 7 only when size holds the whole reply, so a smaller buffer receives
        /// nothing.
        /// </summary>
        public bool GetWirelessConnectStatus(ref byte[] buf, int size)
        {
            // Header: size 6, class 0 (CLASS_DEVICE) and command 0xA0, which is GET_CMD combined
            // with DEV_CMD_WIRELESS_CONNECT_STATUS 0x20.
            byte[] buffer = new byte[REPORT_SIZE];
            buffer[1] = _selTargetDev;
            buffer[2] = 0x06;
            buffer[3] = 0x00;
            buffer[4] = 0xA0;

            bool rv = CmdProcessOld(ref buffer, REPORT_SIZE, 0);
            if (rv)
            {
                rv = ((buffer[IDX_HEAD] & 0x0f) == (byte)CMD_STATUS.CMD_S_READY);
                if (rv)
                {
                    // The reply length comes from header byte 2. Example: length 3 with size 6
                    // copies bytes 7, 8 and 9 into buf[0] to buf[2].
                    for (int i = 0; i < buffer[IDX_LENGTH]; i++)
                    {
                        if (size < buffer[IDX_LENGTH])
                        {
                            break;
                        }
                        buf[i] = buffer[IDX_PAYLOAD_BASE + i];
                    }
                }
            }
            return rv;
        }
        #endregion
    }
}
