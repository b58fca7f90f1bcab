/*
 * Drives one HID device by exchanging fixed 65-byte reports: byte 0 is the report ID, bytes 1 to 4
 * hold the start flag, payload length, command and checksum, and the payload follows from index 5.
 * Each command method rebuilds the shared _package with InitCmd, fills a payload sized to the
 * command, sets Len, computes the checksum with GetCheckSum and flattens it with ComboReportData
 * before calling CmdProcess. CmdProcess takes the instance mutex and has a CommandParameter write
 * the report, optionally wait, and read back one reply with up to three tries, then copies the
 * reply over the caller's buffer. Callers mostly treat reply byte 5 as a status where 0 means
 * success and take values from fixed offsets after it. A few methods answer from constants or the
 * base class without any device traffic.
 */
using System;
using System.Threading;
using ToolLibrary;
using System.Windows.Media;
using System.Collections.Generic;
using Win32API;

namespace UsbHidDevice
{
    /// <summary>
    /// 此类用于操作HID设备，如果遇到不明白的地方，请参考下面网址文档。
    /// http://msdn.microsoft.com/zh-cn/library/windows/hardware/ff538877(v=vs.85).aspx
    /// </summary>
    public class HyUsbHidDevice : UsbHidDeviceBase
    {
        /// <summary>
        /// 起始标志索引
        /// </summary>
        public const byte IDX_HEAD = 1;

        /// <summary>
        /// 长度索引
        /// </summary>
        public const byte IDX_LENGTH = 2;

        /// <summary>
        /// 命令索引
        /// </summary>
        public const byte IDX_COMMAND = 3;

        /// <summary>
        /// 校验和索引
        /// </summary>
        public const byte IDX_CHECK_SUM = 4;

        /// <summary>
        /// 数据区索引
        /// </summary>
        public const byte IDX_DATA = 5;

        /// <summary>
        /// Byte offsets into the device-information block that AnalyzeInformationData parses. It
        /// reads the run mode at INFO_ID_RUN_MODE. For the serial number and the firmware version,
        /// it takes the byte just before each offset as that field's length.
        /// </summary>
        private const int INFO_ID_LAYOUT = 1;
        private const int INFO_ID_TYPE = 2;
        private const int INFO_ID_INDEX = 3;
        private const int INFO_ID_FW_SIZE = 5;
        private const int INFO_ID_RUN_MODE = 7;
        private const int INFO_ID_SN = 9;
        private const int INFO_ID_FW_VER = 26;
        private const int INFO_ID_TIME = 43;

        /// <summary>
        /// report大小
        /// </summary>
        public static readonly uint REPORT_SIZE = 65;

        /// <summary>
        /// 数据包长度
        /// </summary>
        public static readonly uint DATA_SIZE = REPORT_SIZE - 4;

        /// <summary>
        /// Usage
        /// </summary>
        public static int USAGE => 0x01;

        /// <summary>
        /// Usage Page
        /// </summary>
        public static int USAGE_PAGE => 0xFFA0;

        public static int USAGE_PAGE_DFU => 0xFF00;

        /// <summary>
        /// HID data structure
        /// | index | content  | detail                                             |
        /// | 0     | reportId | default: 0x00, custom: 0x01, ..., 0xFF            |
        /// | 1     | startFlag| default: 0x50, custom: 0x5C "\"                     |
        /// | 2     | length   | Command class and command payload bytes (exclude Check sum bytes) |
        /// | 3     | command  | Command Class and each command ID |
        /// | 4     | checksum | chock sum bytes 整份封包数值的总和, 取 Low Byte (bit0~bit7) 值的16进制HEX值 (注意溢位问题) |
        /// | 5~64  | dataPool | bytes pool: length of 59 |
        /// 备注：仅限mark2使用
        /// </summary>
        public class Package
        {
            /// <summary>
            /// These fields mirror report bytes 1 to 4 and the payload. ComboReportData copies
            /// exactly Len bytes of Data after the header, so Data must hold at least Len bytes.
            /// Len may not exceed 60, the room left in a 65-byte report after the report ID and
            /// four header bytes.
            /// </summary>
            public byte Head;
            public byte Len;
            public byte Cmd;
            public byte CheckSum;
            public byte[] Data;

            /// <summary>
            /// 初始化Package
            /// </summary>
            /// <param name="head">起始标志</param>
            /// <param name="cmd">命令</param>
            /// <param name="data">数据区</param>
            public Package(byte head, byte len, byte cmd, byte checkSum, byte[] data)
            {
                // Stores the fields as given and computes nothing. A caller using this constructor
                // must pass a checksum that already matches head, len, cmd and the last payload
                // byte.
                Head = head; Len = len; Cmd = cmd; CheckSum = checkSum; Data = data;
            }

            /// <summary>
            /// 通用初始化
            /// </summary>
            public Package()
            {

            }

            /// <summary>
            /// 组合为数组
            /// </summary>
            public byte[] ComboReportData()
            {
                // The buffer is REPORT_SIZE (65) bytes, and any payload bytes past Len stay zero.
                byte[] result = new byte[HyUsbHidDevice.REPORT_SIZE];
                // Byte 0 is the HID report ID and is always zero here, whatever the package holds.
                result[0] = 0;
                result[1] = Head;
                result[2] = Len;
                result[3] = Cmd;
                result[4] = CheckSum;
                // Only Len bytes are copied, so anything in Data past Len is not sent. A Data
                // array shorter than Len makes Array.Copy throw. So does a Len above 60, because 5
                // + Len would pass the end of the 65-byte buffer.
                Array.Copy(Data, 0, result, 5, Len);
                return result;
            }
        }

        /// <summary>
        /// 命令参数，多线程处理
        /// </summary>
        private class CommandParameter
        {
            /// <summary>
            /// Extra pause the caller asks for before the reply is read; Cmd_Process uses it only
            /// when it is positive.
            /// </summary>
            private int _waitTime;
            private HyUsbHidDevice _hyDevice;

            /// <summary>
            /// Report is this object's own copy of the request. After a successful read it holds
            /// the device's reply, which CmdProcess and CmdGetProcess copy back to the caller.
            /// Result carries the outcome of the last write or read attempt.
            /// </summary>
            public byte[] Report;
            public bool Result;

            /// <summary>
            /// 构造, 注意重复发送的问题
            /// </summary>
            public CommandParameter(HyUsbHidDevice device, byte[] report, uint size, int waitTime)
            {
                // The first size bytes of the caller's buffer are copied, so report must hold at
                // least size bytes or BlockCopy throws. Cmd_Process and CmdGet later copy 65 bytes
                // into Report, so size must be at least REPORT_SIZE.
                _hyDevice = device;
                _waitTime = waitTime;
                Report = new byte[size];                //持有缓存区，process完成后再赋值
                Buffer.BlockCopy(report, 0, Report, 0, (int)size);     //复制缓存区
            }

            /// <summary>
            /// 命令输出，用于问题分析
            /// </summary>
            /// <param name="classId">类型ID</param>
            /// <param name="cmd">命令</param>
            /// <returns>命令描述</returns>
            private string CommandInfo(byte classId, byte cmd)
            {
                // Builds a log label from a class ID and a command byte. Pairs not found in the
                // tables keep the placeholder text, so an unknown class leaves both module and
                // command at that text.
                string module = "Unknow";
                string command = "Unknow";
                string action = "";
                // Bit 7 of the command byte marks a read. It is reported as Get and then cleared
                // so the lower seven bits select the table entry; for example, 0x82 becomes Get
                // with command 0x02. Without bit 7 the command is labelled Set.
                if ((cmd & 0x80) == 0x80)
                {
                    action = "Get";
                    cmd ^= 0x80;
                }
                else if ((cmd & 0x80) == 0x00)
                {
                    action = "Set";
                }

                // Class 0x00 is tested in its own if, before the chain for 0x01 to 0x0A. Because
                // the class values differ, at most one branch can match.
                if (classId == 0x00)
                {
                    module = "Device Information";
                    switch (cmd)
                    {
                        case 0x00: command = "Firmware Version"; break;
                        case 0x01: command = "HW version"; break;
                        case 0x02: command = "Serial Number"; break;
                        case 0x03: command = "Device Mode"; break;
                        case 0x04: command = "Device Polling Period"; break;
                        case 0x05: command = "Device Edition"; break;
                        case 0x06: command = "Device MID Code"; break;
                        case 0x07: command = "Device Name"; break;
                        case 0x08: command = "Device Reset"; break;

                        case 0x10: command = "Dock Firmware Version"; break;
                        case 0x11: command = "Dock Serial Number"; break;
                        case 0x12: command = "Dock Edition"; break;
                        case 0x13: command = "Dock MID Code"; break;

                        case 0x20: command = "Device wireless connection Status"; break;
                        case 0x21: command = "Device Wireless RSSI"; break;
                        case 0x22: command = "Device RF Protocol Version"; break;
                        case 0x23: command = "Device Wireless Pairing Operation"; break;
                    }
                }
                if (0x01 == classId)
                {
                    module = "Key";
                    switch (cmd)
                    {
                        case 0x00: command = "Key ID List"; break;
                        case 0x01: command = "Key Attribute"; break;
                        case 0x02: command = "Key Debounce Time"; break;
                        case 0x03: command = "Key Assignment"; break;
                        case 0x04: command = "Key Analog Actuation Point"; break;
                        case 0x05: command = "Key Fn Lock"; break;
                        case 0x06: command = "Win Lock and Mac Status"; break;
                    }
                }
                else if (0x02 == classId)
                {
                    module = "Button";
                    switch (cmd)
                    {
                        case 0x00: command = "Button ID List"; break;
                        case 0x01: command = "Button Attribute"; break;
                        case 0x02: command = "Button Debounce Time"; break;
                        case 0x03: command = "Button Assignment"; break;
                    }
                }
                else if (0x03 == classId)
                {
                    module = "Lighting";
                    switch (cmd)
                    {
                        case 0x00: command = "LED ID List"; break;
                        case 0x01: command = "LED Attribute"; break;
                        case 0x02: command = "LED Effect"; break;
                        case 0x03: command = "LED Brightness"; break;
                        case 0x04: command = "LED Frame"; break;
                        case 0x05: command = "LED Calibration Data"; break;
                        case 0x06: command = "LED Charging Effect Control"; break;
                    }
                }
                else if (0x04 == classId)
                {
                    module = "Sensor";
                    switch (cmd)
                    {
                        case 0x00: command = "Sensor Attribute"; break;
                        case 0x01: command = "Sensor Status"; break;
                        case 0x02: command = "Sensor Lifted LED indicator Control"; break;
                        case 0x03: command = "DPI Configure"; break;
                        case 0x04: command = "DPI Active"; break;
                        case 0x05: command = "Sensor FN Mode"; break;
                        case 0x06: command = "Sensor Lifted Setting"; break;
                        case 0x07: command = "Sensor Manual Calibration"; break;
                        case 0x08: command = "Sensor Lifted Setting V2"; break;
                        case 0x09: command = "DPI Temporary"; break;
                    }
                }
                else if (0x05 == classId)
                {
                    module = "Profile";
                    switch (cmd)
                    {
                        case 0x00: command = "Profile ID List"; break;
                        case 0x01: command = "Profile Create"; break;
                        case 0x02: command = "Profile Delete"; break;
                        case 0x03: command = "Profile Active"; break;
                        case 0x04: command = "Profile Name"; break;
                        case 0x05: command = "Profile Reset"; break;
                    }
                }
                else if (0x06 == classId)
                {
                    module = "Macro";
                    switch (cmd)
                    {
                        case 0x00: command = "Macro Storage Information"; break;
                        case 0x01: command = "Macro ID List"; break;
                        case 0x02: command = "Macro Create"; break;
                        case 0x03: command = "Macro Delete"; break;
                        case 0x04: command = "Macro Name"; break;
                        case 0x05: command = "Macro Memory"; break;
                        case 0x06: command = "Macro Minimum Delay"; break;
                    }
                }
                else if (0x07 == classId)
                {
                    module = "Power Management";
                    switch (cmd)
                    {
                        case 0x00: command = "Battery Status"; break;
                        case 0x01: command = "Time to Dim"; break;
                        case 0x02: command = "Time to Sleep"; break;
                        case 0x03: command = "Battery Low Level Indicator Controle"; break;
                        case 0x04: command = "Battery Mode Max LED Brightness"; break;
                    }
                }
                else if (0x08 == classId)
                {
                    module = "Audio";
                    switch (cmd)
                    {
                        case 0x00: command = "Audio Attribute"; break;
                        case 0x01: command = "Speaker Volume"; break;
                        case 0x02: command = "Speaker Mute Status"; break;
                        case 0x03: command = "Speaker EQ"; break;
                        case 0x04: command = "Mic Volume"; break;
                        case 0x05: command = "Mic Mute State"; break;
                        case 0x06: command = "Mic EQ"; break;
                        case 0x07: command = "Mic Boost Gain"; break;
                        case 0x08: command = "Playback"; break;
                    }
                }
                else if (0x09 == classId)
                {
                    module = "DFU";
                    switch (cmd)
                    {
                        case 0x00: command = "DFU Attribute"; break;
                        case 0x01: command = "DFU Prepare"; break;
                        case 0x02: command = "DFU File"; break;
                        case 0x03: command = "DFU CRC"; break;
                        case 0x04: command = "DFU Exit"; break;
                        case 0x05: command = "DFU Entry"; break;
                    }
                }
                else if (0x0A == classId)
                {
                    module = "Test";
                    switch (cmd)
                    {
                        case 0x00: command = "USB VID PID"; break;
                        case 0x01: command = "USB iManufacturer String"; break;
                        case 0x02: command = "USB iProduct String"; break;
                        case 0x03: command = "USB Reset"; break;
                        case 0x04: command = "USB Report"; break;

                        case 0x10: command = "Keyboard"; break;
                        case 0x20: command = "Mouse"; break;

                        case 0x30: command = "Test Signal Generator"; break;
                        case 0x31: command = "RF test"; break;

                        case 0x40: command = "Factory Default Settings"; break;
                        case 0x41: command = "Production Timestamp"; break;
                    }
                }

                // For class 0x00 and command byte 0x82 this returns "Action=Get, Class=Device
                // Information, Command=Serial Number".
                return string.Format("Action={0}, Class={1}, Command={2}", action, module, command);
            }

            /// <summary>
            /// 处理命令
            /// </summary>
            public void Cmd_Process()
            {
                byte[] source = new byte[Report.Length];
                Buffer.BlockCopy(Report, 0, source, 0, Report.Length);

                int errorCount = 0;
                Buffer.BlockCopy(source, 0, Report, 0, Report.Length);
                byte cmd = Report[0];              //命令字缓存
                uint readSize = 0;                 //临时变量

                // All 65 bytes of Report go to the device. When the write fails, Result is false,
                // no read is tried, and Report still holds the request, which the caller then gets
                // back unchanged.
                Result = UsbHidCtrl.WriteFileAsync(_hyDevice.Handle, Report, REPORT_SIZE, ref readSize);     //同一个设备，数据回读操作会出错，报the handle is invalid.

                if (Result)
                {
                    //延时
                    if (_waitTime > 0)
                    {
                        // The pause happens only when waitTime is positive, and it adds 10. A
                        // waitTime of 20 passes 30 to HighPrecisionTimer.Sleep, while a waitTime
                        // of 0 reads at once.
                        BelteTor.HighPrecisionTimer.Sleep(_waitTime + 10);
                    }

                    do
                    {
                        // errorCount counts read attempts and becomes 1, 2 and then 3. The loop
                        // repeats only while the count is at most 2 and the last read failed, so a
                        // reply is tried at most three times.
                        errorCount++;
                        {
                            //检测下HID状态，轮循回读数据

                            byte[] buff = new byte[REPORT_SIZE];
                            // Only ReadWriteResult.OK counts as success; any other result makes
                            // Result false for this attempt.
                            UsbHidCtrl.ReadWriteResult readResult = UsbHidCtrl.ReadFileAsync(_hyDevice.Handle, buff, REPORT_SIZE, ref readSize);
                            Result = readResult == UsbHidCtrl.ReadWriteResult.OK;

                            if (Result)
                            {
                                // A successful reply overwrites all 65 bytes of Report and
                                // replaces the request, so Report must be at least REPORT_SIZE
                                // long.
                                Buffer.BlockCopy(buff, 0, Report, 0, (int)REPORT_SIZE);
                            }

                            if (!Result)
                            {
                                // Each failed attempt writes one debug line, so a command whose
                                // reads all fail logs three lines. The label is always built with
                                // class 0x00.
                                DebugEx.DebugString(string.Format("===> ReadFile Fail, Status=0x{0:X2}, Command Info: {1}\n",
                                                          Report[1], CommandInfo(0x00, cmd)));
                            }
                        }

                    } while (errorCount <= 2 && Result == false);
                }
            }

            /// <summary>
            /// 用于Debug接收主动上报
            /// </summary>
            public void CmdGet()
            {
                // This path only reads and never writes, for data the device sends on its own.
                uint readSize = 41;                 //临时变量
                // Unlike Cmd_Process, this does a single read attempt with no retry and no pause.
                byte[] buff = new byte[REPORT_SIZE];
                Result = UsbHidCtrl.ReadFileAsync(_hyDevice.Handle, buff, REPORT_SIZE, ref readSize) == UsbHidCtrl.ReadWriteResult.OK;
                // The buffer is copied even when the read fails, so Report then holds 65 zero
                // bytes and the caller's buffer is overwritten with them.
                Buffer.BlockCopy(buff, 0, Report, 0, (int)REPORT_SIZE);
            }
        }

        /// <summary>
        /// Report ID，用于标识数据类型，高4位是通道，低四位是数据区ID
        /// </summary>
        private enum CommandIndex : byte
        {
            /// <summary>
            /// InitCmd casts the chosen member to byte and stores it in the command field at
            /// IDX_COMMAND. The byte base type keeps every value within one byte.
            /// </summary>
            CMD_FAIL     = 0xFF, //无效命令
            CMD_ORDER    = 0x00, //WIN与MAC状态
            CMD_SYNC     = 0x01, //新的P2P设备，自动同步
            CMD_BL_SIGN  = 0x08, //OPU IC Flag校验
            CMD_BL_ERASE = 0x09, //OPU IC擦除
            CMD_BL_REBOOT= 0x0A, //OPU启动标志
            CMD_BL_BOOT  = 0x0B, //OPU IC启动
            CMD_BL_WRITE = 0x0C, //写OPU
            CMD_BL_READ  = 0x0D, //读OPU
            CMD_BL_RCRC  = 0x0E, //读OPU CRC
            CMD_RRGB     = 0x14, //读侧边灯效
            CMD_WRGB     = 0x15, //设置侧边灯效
            CMD_RLED     = 0x16, //读键盘灯
            CMD_WLED     = 0x17, //设置键盘灯
            CMD_PRGB     = 0x18, //驱动侧边灯
            CMD_MACRO    = 0x20, //宏定义参数
            CMD_LAYOUT   = 0x22, //布局参数
            CMD_KEY      = 0x23, //单点
            CMD_MT       = 0x24, //MT功能
            CMD_TGL      = 0x25, //TGL功能
            CMD_TDKS     = 0x26, //TDKS功能
            CMD_DDKS     = 0x27, //DDKS功能
            CMD_END      = 0x28, //复位
            CMD_dB       = 0x29, //单点
            CMD_KRGB     = 0x2A, //键盘全键arggb值
            CMD_KEY_TRAVEL = 0x2B, //Setting of Key Travel
            CMD_QUERY_TRAVEL = 0x2C, // Query of Key Travel
        }

        /// <summary>
        /// Layout 分组ID
        /// </summary>
        public enum LayoutIndex
        {
            /// <summary>
            /// Group IDs run from 0 to 19, and LAYOUT_MAX is one past the last of them.
            /// </summary>
            LAYOUT_FN0    =  0, //Fn透明模式
            LAYOUT_FN1    =  1,
            LAYOUT_FN2    =  2,
            LAYOUT_FN3    =  3,

            LAYOUT_DB0    =  4, //双按功能
            LAYOUT_DB1    =  5,
            LAYOUT_DB2    =  6,
            LAYOUT_DB3    =  7,
            LAYOUT_MODE   =  8, //键盘型号名称

            LAYOUT_DKS1   =  9,
            LAYOUT_DKS2   = 10,
            LAYOUT_DKS3   = 11,
            LAYOUT_DKS4   = 12,

            LAYOUT_TRPS1  = 13,
            LAYOUT_TRPS2  = 14,
            LAYOUT_TRPS3  = 15,
            LAYOUT_TRPS4  = 16,

            LAYOUT_MACROA = 17,
            LAYOUT_MACROL = 18,
            LAYOUT_TIME   = 19,

            LAYOUT_MAX    = 20,
        }

        /// <summary>
        /// Layout 类型
        /// </summary>
        public enum LayoutMode
        {
            LAYOUT_K104 = 0x00,
            LAYOUT_K84  = 0x01,
            LAYOUT_K87  = 0x02,
            LAYOUT_K99  = 0x03,
            LAYOUT_K81A = 0x04,
            LAYOUT_K81B = 0x05,
            LAYOUT_K68  = 0x06,
        }

        /// <summary>
        /// RGB控制类型
        /// </summary>
        private enum ControlFlag
        {
            /// <summary>
            /// Each value is a distinct bit (0x01, 0x02, 0x04, 0x10), so values can be OR-ed
            /// together; BITMAP_RGB_ON | BITMAP_QUICK gives 0x11.
            /// </summary>
            BITMAP_NONE   = 0x00,
            BITMAP_RGB_ON = 0x01,
            BITMAP_REVERSE= 0x02,
            BITMAP_MAP_ON = 0x04,
            BITMAP_QUICK  = 0x10,
        }

        /// <summary>
        /// RGB控制类型
        /// </summary>
        private enum ControlFunction
        {
            /// <summary>
            /// Values come in blocks of four: get is 0 to 3, set is 4 to 7, and clear is 8 to 11.
            /// Within each block the order is RGB_ON, REVERSE, MAP_ON, QUICK, so a value is block*4
            /// + position; for example, SET_MAP_ON = 1*4 + 2 = 6.
            /// </summary>
            GET_RGB_ON  = 0,
            GET_REVERSE = 1,
            GET_MAP_ON  = 2,
            GET_QUICK   = 3,

            SET_RGB_ON  = 4,
            SET_REVERSE = 5,
            SET_MAP_ON  = 6,
            SET_QUICK   = 7,

            CLR_RGB_ON  = 8,
            CLR_REVERSE = 9,
            CLR_MAP_ON  = 10,
            CLR_QUICK   = 11,
        }

        /// <summary>
        /// 键盘类型
        /// </summary>
        public enum KEYBOARD_TYPE
        {
            TYPE_MACHINE    = 0,
            TYPE_OPTICAL    = 1,
            TYPE_MAGNETIC   = 2,
        }

        /// <summary>
        /// 指令索引
        /// </summary>
        private enum OrderIndex
        {
            /// <summary>
            /// Each value travels as the first payload byte of a CMD_ORDER package, sent through
            /// SetOrder, QueueOrder or the side-LED setters. The KB2 values are grouped by high
            /// nibble (0x2x, 0x3x, 0x4x), and the 0x2x queries this class sends go through
            /// QueueOrder so the reply can be read.
            /// </summary>
            ORDER_SAVE_USER       = 0x02, //存储参数
            ORDER_RELOAD          = 0x03, //远程复位
            ORDER_CLEAR_CALIBRATE = 0x04, //校准参数
            ORDER_DKS_OPEN        = 0x05,
            ORDER_DKS_CLOSE       = 0x06,
            ORDER_UNDIR           = 0x07, //失效方向标记
            ORDER_REMAP_OPEN      = 0x08, //上电打开映射
            ORDER_REMAP_CLOSE     = 0x09, //上电前关闭映射
            ORDER_RELATIVE_TRIGGER_OPEN  = 0x0A, // 迭加压触发
            ORDER_RELATIVE_TRIGGER_CLOSE = 0x0B, // 禁用相叠加压触发
            ORDER_CALIBRATE_OPEN         = 0x0C, // 启动校准
            ORDER_CALIBRATE_CLOSE        = 0x0D, // 关闭校准
            ORDER_VIEW_OPEN              = 0x0E, //底部24个按键直读按下时的键值
            ORDER_VIEW_CLOSE             = 0x0F, //关闭底部24个按键直读按下时的键值
            ORDER_ERASE_MARCO            = 0x10, //重建MACRO队列
            KB2_ORDER_FACTORY            = 0x11, //恢复出厂参数（保留键值）

            KB2_ORDER_QUERY_LWIN  = 0x20, //获取WIN状态
            KB2_ORDER_QUERY_WIN   = 0x21, //获取锁WIN状态
            KB2_ORDER_QUERY_MAC   = 0x22, //获取MAC状态
            KB2_ORDER_QUERY_BASE  = 0x23, //获取键盘类型
            KB2_ORDER_QUERY_ADJ   = 0x24, //获取校准参数
            KB2_ORDER_QUERY_COLOR = 0x25, //获取记录的前景色

            KB2_ORDER_QUERY_FN_LOCK = 0x26, //获取fn锁定fn模式

            KB2_ORDER_SWITCH_WIN  = 0x30, //锁定WIN
            KB2_ORDER_SWITCH_MAC  = 0x31, //MAC模式
            KB2_ORDER_SWITCH_BASE = 0x32, //键盘类型
            KB2_ORDER_SWITCH_ADJ  = 0x33, //校准模式
            KB2_ORDER_SWITCH_COLOR  = 0x34, //key color 

            KB2_ORDER_GRAY1_WRITE = 0x40, //保存键盘第一级刻度值
            KB2_ORDER_GRAY2_WRITE = 0x41, //保存键盘第二级刻度值
            KB2_ORDER_GRAY3_WRITE = 0x42, //保存键盘第三级刻度值
            KB2_ORDER_GRAY4_WRITE = 0x43, //保存键盘第四级刻度值
            KB2_ORDER_RGB_SUB_GRAY= 0x44, //侧边灯文字灯量度
            KB2_ORDER_RGB_SUB_MODE= 0x45, //侧边动画灯量度
            KB2_ORDER_AUTO_RP_HH  = 0x46, //自动关底参数
            KB2_ORDER_RGB_SUB_READ = 0x47, //获取侧边光效启动参数
        }

        /// <summary>
        /// Scratch request shared by the command methods. Every method that uses it starts with
        /// InitCmd, which replaces it, so no contents carry over from one command to the next.
        /// </summary>
        private Package _package = new Package();
        /// <summary>
        /// The lock is held around each exchange in CmdProcess and CmdGetProcess, so one write/read
        /// pair on this instance finishes before the next one starts.
        /// </summary>
        private Mutex _mutex = new Mutex();

        /// <summary>
        /// 无参数构造函数
        /// </summary>
        public HyUsbHidDevice()
        {
            Handle = -1;  //无效值
            Manufacturer = "";
            ProductName = "";
            FilePath = "";
        }

        /// <summary>
        /// 用一个传入的参数初始化hidDevice
        /// </summary>
        /// <param name="hidDevice"></param>
        public HyUsbHidDevice(HyUsbHidDevice hidDevice)
        {
            // Paths and phNames are copied into new lists, so changing the copy's lists leaves the
            // source untouched; a null list in the source makes the List constructor throw. The
            // copy gets its own _package and _mutex, so its exchanges are not serialized with
            // those of the source object even though both use the same Handle.
            Handle = hidDevice.Handle;
            Vid = hidDevice.Vid;
            Pid = hidDevice.Pid;
            Manufacturer = hidDevice.Manufacturer;
            ProductName = hidDevice.ProductName;
            Paths = new List<string>(hidDevice.Paths);
            phNames = new List<string>(hidDevice.phNames);
            ParentPath = hidDevice.ParentPath;
            FilePath = hidDevice.FilePath;
        }

        /// <summary>
        /// 计算校验和
        /// </summary>
        /// <param name="data">数据</param>
        /// <returns></returns>
        public byte CheckSum(byte[] data)
        {
            // Starts from 0x35 and adds the start flag, length and command bytes, then only the
            // last payload byte, data[5 + length - 1]. Byte addition wraps modulo 256. For the
            // GetDeviceInformation request (0x5C, 0x02, 0x01, last payload byte 0xFF),
            // 0x35+0x5C+0x02+0x01+0xFF = 0x193, which gives 0x93. The checksum slot data[4] is not
            // part of the sum.
            byte result = 0x35;
            byte length = data[2];
            result += data[1];
            result += data[2];
            result += data[3];
            // A payload byte is added only for a length of 1 to 60; a length of 0 leaves the sum
            // over the header alone.
            if (length > 0 && length <= REPORT_SIZE - 5) result += data[5 + length - 1];
            return result;
        }

        public byte GetCheckSum(Package package)
        {
            // Gives the same sum as CheckSum, but reads it from a Package: Data[length - 1] is the
            // byte that lands at report index 5 + length - 1. For SetOrder's package (0x5C, 3,
            // 0x00, last byte 0xFF) the result is again 0x93. Call it only after Len and Data are
            // final, because changing either one afterwards leaves a stale checksum.
            byte result = 0x35;
            byte length = package.Len;
            result += package.Head;
            result += package.Len;
            result += package.Cmd;
            // The payload byte is added only when Len is 1 to 60 and Data is not null; otherwise
            // the header bytes alone make up the sum.
            if (length > 0 && length < DATA_SIZE && package.Data != null) result += package.Data[length - 1];
            return result;
        }

        /// <summary>
        /// 初始化命令包
        /// </summary>
        /// <param name="cmdIndex">命令</param>
        private void InitCmd(CommandIndex cmdIndex)
        {
            // Starts a fresh request with start flag 0x5C, a zeroed 61-byte (DATA_SIZE) payload
            // and Len 0. Most callers then put in a payload array sized to the command. Every
            // caller must set Len and then the checksum itself.
            _package = new Package();
            _package.Head = 0x5C;
            _package.Cmd = (byte)cmdIndex;
            _package.Data = new byte[DATA_SIZE];
            _package.Len = 0;
        }

        #region Base interface

        /// <summary>
        /// 命令处理，保证消息完整性
        /// </summary>
        /// <param name="report">数据高速缓存区</param>
        /// <param name="size">数据长度</param>
        public bool CmdProcess(ref byte[] report, uint size, int waitTime = 0)
        {
            _mutex.WaitOne();                           //阻塞Mutex，保证顺序操作
            // CommandParameter works on its own copy of the first size bytes. Only after the
            // exchange is its buffer copied back, so report ends up holding either the reply (when
            // a read succeeded) or the original request.
            CommandParameter parameter = new CommandParameter(this, report, size, waitTime);
            parameter.Cmd_Process();                                    //调用操作转到了下面的函数
            Buffer.BlockCopy(parameter.Report, 0, report, 0, (int)size); //复制缓存区

            _mutex.ReleaseMutex();                      //释放Mutex
            // True only if the write succeeded and one of up to three reads returned OK. The
            // device's status byte is not checked here; callers test report[IDX_DATA] themselves.
            return parameter.Result;
        }

        /// <summary>
        /// 解析信息数据
        /// </summary>
        /// <param name="data">原始数据</param>
        /// <param name="fwVer">固件版本，格式vVx.y.z</param>
        /// <param name="sn">SN号</param>
        /// <param name="mode">键盘模式</param>
        public void AnalyzeInformationData(byte[] data, out byte[] fwVer, out byte[] sn, out byte mode)
        {
            // Offsets are relative to the array passed in. The serial number's length comes from
            // the byte before INFO_ID_SN, so data[8] = 4 copies data[9] to data[12]. A length that
            // runs past the end of the array makes BlockCopy throw.
            mode = data[INFO_ID_RUN_MODE];

            int len = data[INFO_ID_SN - 1];
            sn = new byte[len];
            Buffer.BlockCopy(data, INFO_ID_SN, sn, 0, len);

            fwVer = new byte[3];
            // The firmware string is ASCII starting at INFO_ID_FW_VER, with its length in the byte
            // before it. Splitting on NUL means the pattern checks below look at the first
            // NUL-terminated piece.
            len = data[INFO_ID_FW_VER - 1];
            string[] strs = System.Text.Encoding.ASCII.GetString(data, INFO_ID_FW_VER, len).Split('\0');
            // With two or three NUL-separated pieces, the first piece must split on 'V' into
            // exactly two parts, and the part after V must split into three dotted numbers. So
            // "V1.2.3" followed by one NUL gives {1, 2, 3}.
            if (strs.Length == 2 || strs.Length == 3)
            {
                strs = strs[0].Split('V');
                if (strs.Length == 2)
                {
                    strs = strs[1].Split('.');
                    if (strs.Length == 3)
                    {
                        // Convert.ToByte throws on text that is not a number or exceeds 255, so a
                        // part such as 300 ends the call with an exception. If no pattern matches,
                        // fwVer stays {0, 0, 0}.
                        fwVer[0] = Convert.ToByte(strs[0]);
                        fwVer[1] = Convert.ToByte(strs[1]);
                        fwVer[2] = Convert.ToByte(strs[2]);
                    }
                }
            }

            // With five NUL-separated pieces the other form applies: the first piece must split on
            // 'V' into three parts, and the third part is parsed. So "V1V2.0.5" gives {2, 0, 5}.
            if (strs.Length == 5)
            {
                strs = strs[0].Split('V');
                if (strs.Length == 3)
                {
                    strs = strs[2].Split('.');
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
        /// 接收处理，保证消息完整性
        /// </summary>
        /// <param name="report">数据高速缓存区</param>
        /// <param name="size">数据长度</param>
        public bool CmdGetProcess(ref byte[] report, uint size, int waitTime = 0)
        {
            // Shares the lock with CmdProcess but sends nothing; it returns whatever single report
            // the device delivers next.
            _mutex.WaitOne();                           //阻塞Mutex，保证顺序操作

            CommandParameter parameter = new CommandParameter(this, report, size, waitTime);
            parameter.CmdGet();                                    //调用操作转到了下面的函数
            // This copies report.Length bytes out of a buffer of size bytes, so size must be at
            // least report.Length. GetKeyTravel passes a 65-byte array with size 65.
            Buffer.BlockCopy(parameter.Report, 0, report, 0, report.Length); //复制缓存区

            _mutex.ReleaseMutex();                      //释放Mutex
            return parameter.Result;
        }


        /// <summary>
        /// 获得设备信息
        /// </summary>
        /// <param name="data">返回设备信息</param>
        /// <returns>获取的结果成功与否</returns>
        public bool GetDeviceInformation(out byte[] data)
        {
            // 60 bytes: the report minus the report ID and the four header bytes.
            int count = (int)(REPORT_SIZE - 5);             //实际数据大小
            data = new byte[count];

            byte[] report = new byte[REPORT_SIZE];
            // The request is built in a raw array instead of _package: start flag 0x5C, length 2,
            // command 0x01 and two 0xFF payload bytes. The checksum is computed last because
            // CheckSum reads the length and the last payload byte.
            report[1] = 0x5C;
            report[2] = 0x02;
            report[3] = 0x01;
            report[5] = 0xFF;
            report[6] = 0xFF;
            report[4] = CheckSum(report);
            bool result = CmdProcess(ref report, REPORT_SIZE);
            if (result)
            {
                // data stays all zeros when the exchange fails. On success it receives report
                // bytes 5 to 64, status byte included, and the device's status is not checked.
                Buffer.BlockCopy(report, 5, data, 0, count);
            }
            return result;
        }

        /// <summary>
        /// 获取固件版本
        /// </summary>
        /// <param name="ver">version</param>
        /// <returns>version</returns>
        public bool GetFirmwareVer(ref byte[] ver)
        {
            // No device traffic: the low 16 bits of the base-class Ver are split high byte first.
            // Ver 0x0102 gives {0x01, 0x02}, and ver must have at least two elements.
            ver[0] = (byte)((Ver >> 8) & 0xFF);
            ver[1] = (byte)(Ver & 0xFF);
            return true;
        }

        public bool SetLayout(byte layout1, byte row1, byte[] data1, byte layout2, byte row2, byte[] data2)
        {
            // The 48-byte payload is a 0x01 (write) flag followed by two blocks. Each block is a
            // layout byte, a row byte and 21 data bytes: the first sits at offsets 1 to 23 and the
            // second at 24 to 46. A 0xFF terminator fills offset 47, since 26 + 21 = 47. data1 and
            // data2 need at least 21 elements each.
            InitCmd(CommandIndex.CMD_LAYOUT);
            _package.Data = new byte[48];
            _package.Data[0] = 0x01;  //参数
            _package.Data[1] = layout1;  //参数
            _package.Data[2] = row1;  //行偏移
            Array.Copy(data1, 0, _package.Data, 3, 21); //设置数据
            _package.Data[24] = layout2;  //参数
            _package.Data[25] = row2;  //行偏移
            Array.Copy(data2, 0, _package.Data, 26, 21); //设置数据
            _package.Data[47] = 0xFF;
            _package.Len = 48;
            _package.CheckSum = GetCheckSum(_package);
            byte[] report = _package.ComboReportData();
            bool result = CmdProcess(ref report, REPORT_SIZE);
            if (result)
            {
                // Only a reply status byte of 0 at IDX_DATA counts as success; a transport success
                // with any other status returns false.
                result= report[IDX_DATA]==0x00;
            }
            return result;

        }

        public bool GetLayout(byte layout1, byte row1, ref byte[] data1, byte layout2, byte row2, ref byte[] data2)
        {
            // The layout is the same as SetLayout, with 0x00 at offset 0 as the read flag. The
            // caller's current data1 and data2 are sent as the row contents too, so both arrays
            // must already hold 21 elements.
            InitCmd(CommandIndex.CMD_LAYOUT);
            _package.Data = new byte[48];
            _package.Data[0] = 0x00;  //参数
            _package.Data[1] = layout1;  //参数
            _package.Data[2] = row1;  //行偏移
            Array.Copy(data1, 0, _package.Data, 3, 21); //设置数据
            _package.Data[24] = layout2;  //参数
            _package.Data[25] = row2;  //行偏移
            Array.Copy(data2, 0, _package.Data, 26, 21); //设置数据
            _package.Data[47] = 0xFF;
            _package.Len = 48;
            _package.CheckSum = GetCheckSum(_package);
            byte[] report = _package.ComboReportData();
            bool result = CmdProcess(ref report, REPORT_SIZE);
            if (result)
            {
                // A nonzero status makes the method return false, yet both arrays are still
                // overwritten from the reply below.
                result = report[IDX_DATA] == 0x00;
                // The reply holds the two rows where the request had them.
                Array.Copy(report, IDX_DATA + 3, data1, 0, 21);
                Array.Copy(report, IDX_DATA + 26, data2, 0, 21);
            }
            return result;
        }


        public bool GetSingleKey(byte[] keys, byte[] layouts, ref short[] newKeys)
        {
            InitCmd(CommandIndex.CMD_KEY);
            // The payload is a 0x00 read flag, then four bytes per key (key, layout, two 0xFF
            // placeholders), then a 0xFF terminator. Three keys give 1 + 12 + 1 = 14 bytes. Since
            // at most 60 payload bytes fit, keys may hold at most 14 entries (58 bytes), and
            // layouts must be at least as long as keys.
            _package.Data = new byte[keys.Length * 4 + 2];
            _package.Data[0] = 0;
            int i = 1;
            for (int index = 0; index < keys.Length; index++)
            {
                _package.Data[i] = keys[index]; //参数
                _package.Data[i + 1] = layouts[index]; //参数
                _package.Data[i + 2] = 0xFF; //expand
                _package.Data[i + 3] = 0xFF; //expand
                i += 4;
            }
            _package.Data[i] = 0xFF;
            _package.Len = (byte)_package.Data.Length;
            _package.CheckSum = GetCheckSum(_package);
            byte[] report = _package.ComboReportData();

            bool result = CmdProcess(ref report, REPORT_SIZE);
            if (result)
            {
                if (report[IDX_DATA] == 0x00) //设置命令
                {
                    for (int j = 0; j < keys.Length; j++)
                    {
                        byte[] param = new byte[2];
                        // Each key code comes back little-endian in the two placeholder slots of
                        // its entry, report index 8 + 4j and 9 + 4j. Bytes 0x04, 0x00 give 0x0004,
                        // and newKeys must have room for every key.
                        param[0] = report[IDX_DATA + 1 + 4 * j + 2];
                        param[1] = report[IDX_DATA + 1 + 4 * j + 3];
                        newKeys[j] = (short)(param[0] | (param[1] << 8));
                    }
                }
                else
                {
                    result = false;
                }
            }
            return result;
        }

        public bool SetSingleKey(byte[] keys, byte[] layouts, short[] newKeys1)
        {
            // Same entry layout as GetSingleKey, with a 0x01 write flag. The placeholder slots
            // carry each new code, so the same 14-key limit applies, and layouts and newKeys1 must
            // match keys in length.
            InitCmd(CommandIndex.CMD_KEY);
            _package.Data = new byte[keys.Length * 4 + 2];
            _package.Data[0] = 0x01;  //设置命令
            int i = 1;
            for (int index = 0; index < keys.Length; index++)
            {
                _package.Data[i] = keys[index]; //参数
                _package.Data[i + 1] = layouts[index]; //参数
                // BitConverter uses the machine's byte order, which is little-endian on the usual
                // Windows targets. That puts the low byte first, as the single-key overload does
                // explicitly.
                byte[] param = BitConverter.GetBytes(newKeys1[index]);
                _package.Data[i + 2] = param[0];
                _package.Data[i + 3] = param[1]; 
                i += 4;
            }
            _package.Data[i] = 0xFF;
            _package.Len = (byte)_package.Data.Length;
            _package.CheckSum = GetCheckSum(_package);
            byte[] report = _package.ComboReportData();

            bool result = CmdProcess(ref report, REPORT_SIZE);
            if (result)
            {
                result = report[IDX_DATA] == 0x00;
            }
            return result;
        }

        public bool SetSingleKey(byte key, byte layout, short newKeys)
        {
            InitCmd(CommandIndex.CMD_KEY);
            // The six payload bytes are write flag, key, layout, code low byte, code high byte and
            // 0xFF. A code of 0x0129 is sent as 0x29 then 0x01.
            _package.Data = new byte[6];
            _package.Data[0] = 0x01;  //设置命令
            int i = 1;
            _package.Data[i] = key; //参数
            _package.Data[i + 1] = layout; //参数
            _package.Data[i + 2] = (byte)(newKeys & 0xFF);
            _package.Data[i + 3] = (byte)((newKeys >> 8) & 0xFF);
            i += 4;
            _package.Data[i] = 0xFF;
            _package.Len = (byte)_package.Data.Length;
            _package.CheckSum = GetCheckSum(_package);
            byte[] report = _package.ComboReportData();

            bool result = CmdProcess(ref report, REPORT_SIZE);
            if (result)
            {
                result = report[IDX_DATA] == 0x00;
            }
            return result;
        }


        public bool SetDbFunction(short ticks, byte dBi, byte dt_dB, byte dt_RdB, byte db1, byte db2, byte db3)
        {
            InitCmd(CommandIndex.CMD_dB);
            // Ten payload bytes: the write flag, ticks little-endian in bytes 1 and 2, the six
            // single-byte settings, and 0xFF. ticks = 300 (0x012C) is sent as 0x2C then 0x01.
            _package.Data = new byte[10];
            _package.Data[0] = 0x01;  //设置命令
            _package.Data[1] = (byte)(ticks & 0xFF);
            _package.Data[2] = (byte)((ticks >> 8) & 0xFF);
            _package.Data[3] = dBi;
            _package.Data[4] = dt_dB;
            _package.Data[5] = dt_RdB;
            _package.Data[6] = db1;
            _package.Data[7] = db2;
            _package.Data[8] = db3;
            _package.Data[9] = 0xFF;
            _package.Len = (byte)_package.Data.Length;
            _package.CheckSum = GetCheckSum(_package);
            byte[] report = _package.ComboReportData();

            bool result = CmdProcess(ref report, REPORT_SIZE);
            if (result)
            {
                result = report[IDX_DATA] == 0x00;
            }
            return result;
        }

        public bool GetDbFunction(ref short ticks, ref byte dBi, ref byte dt_dB, ref byte dt_RdB, ref byte db1, ref byte db2, ref byte db3)
        {
            // Builds the read request with the same ten-byte layout as SetDbFunction. The ref
            // outputs are overwritten only when the reply status is 0.
            InitCmd(CommandIndex.CMD_dB);
            _package.Data = new byte[10];
            _package.Data[0] = 0x00;  //操作命令
            _package.Data[1] = (byte)(ticks & 0xFF00);
            _package.Data[2] = (byte)(ticks & 0x00);
            _package.Data[3] = dBi;
            _package.Data[4] = dt_dB;
            _package.Data[5] = dt_RdB;
            _package.Data[6] = db1;
            _package.Data[7] = db2;
            _package.Data[8] = db3;
            _package.Data[9] = 0xFF;
            _package.Len = (byte)_package.Data.Length;
            _package.CheckSum = GetCheckSum(_package);
            byte[] report = _package.ComboReportData();

            bool result = CmdProcess(ref report, REPORT_SIZE);
            if (result)
            {
                if (report[IDX_DATA] == 0x00) //设置命令
                {
                    // Rebuilds ticks from report bytes 6 (low) and 7 (high), the order
                    // SetDbFunction writes. 0x2C and 0x01 give 300.
                    ticks = (short)((report[IDX_DATA + 2] << 8) + report[IDX_DATA + 1]);
                    dBi=report[IDX_DATA+3];
                    dt_dB=report[IDX_DATA+4];
                    dt_RdB=report[IDX_DATA+5];
                    db1=report[IDX_DATA+6];
                    db2=report[IDX_DATA+7];
                    db3=report[IDX_DATA+8];
                }
                else
                {
                    result = false;
                }
            }
            return result;
        }

        public bool GetTdksFunction(byte key, out byte[] paramData)
        {
            // Only the read flag and the key are set; the other eight payload bytes stay zero and
            // there is no 0xFF terminator. paramData is allocated first, so it is all zeros when
            // the call fails.
            paramData = new byte[10];
            InitCmd(CommandIndex.CMD_TDKS);
            _package.Data = new byte[10];
            _package.Data[0] = 0x00;  //读取参数
            _package.Data[1] = key;
            _package.Len = (byte)_package.Data.Length;
            _package.CheckSum = GetCheckSum(_package);
            byte[] report = _package.ComboReportData();

            bool result = CmdProcess(ref report, REPORT_SIZE);
            if (result)
            {
                if (report[IDX_DATA] == 0x00)
                {
                    // Ten bytes are taken from report index 7 onward, the position just after the
                    // echoed key byte.
                    Buffer.BlockCopy(report,IDX_DATA+2,paramData,0,paramData.Length);
                }
                else
                {
                    result = false;
                }
            }
            return result;
        }

        public bool SetTdksFunction(byte key, byte[] paramData)
        {
            InitCmd(CommandIndex.CMD_TDKS);
            // Eleven payload bytes: write flag, key, then paramData[0] to paramData[8]. paramData
            // must hold at least nine elements or indexing throws.
            _package.Data = new byte[11];
            _package.Data[0] = 0x01;  //设置命令
            _package.Data[1] = key;
            _package.Data[2] = paramData[0];
            _package.Data[3] = paramData[1];
            _package.Data[4] = paramData[2];
            _package.Data[5] = paramData[3];
            _package.Data[6] = paramData[4];
            _package.Data[7] = paramData[5];
            _package.Data[8] = paramData[6];
            _package.Data[9] = paramData[7];
            _package.Data[10] =paramData[8];
            _package.Len = (byte)_package.Data.Length;
            _package.CheckSum = GetCheckSum(_package);
            byte[] report = _package.ComboReportData();
            

            bool result = CmdProcess(ref report, REPORT_SIZE);
             if (result)
            {
                if (report[IDX_DATA] == 0x00) //设置命令
                {
                    result = true;
                }
                else
                {
                    result = false;
                }
            }
            return result;
        }

        public bool GetMtFunction(byte key, out byte[] paramData)
        {
            // Three-byte read request of read flag, key and one zero byte. On status 0, three
            // parameter bytes come back from report index 7; otherwise paramData stays zeros.
            paramData = new byte[3];
            InitCmd(CommandIndex.CMD_MT);
            _package.Data = new byte[3];
            _package.Data[0] = 0x00;  //读取参数
            _package.Data[1] = key;
            _package.Len = (byte)_package.Data.Length;
            _package.CheckSum = GetCheckSum(_package);
            byte[] report = _package.ComboReportData();

            bool result = CmdProcess(ref report, REPORT_SIZE);
            if (result)
            {
                if (report[IDX_DATA] == 0x00)
                {
                    result = true;
                    Buffer.BlockCopy(report,IDX_DATA+2,paramData,0,paramData.Length);
                }
                else
                {
                    result = false;
                }
            }
            return result;
        }


        public bool SetMtFunction(byte key, byte[] paramData)
        {
            InitCmd(CommandIndex.CMD_MT);
            // Five payload bytes: write flag, key and three parameter bytes, so paramData needs at
            // least three elements.
            _package.Data = new byte[5];
            _package.Data[0] = 0x01;  //设置命令
            _package.Data[1] = key;
            _package.Data[2] = paramData[0];
            _package.Data[3] = paramData[1];
            _package.Data[4] = paramData[2];
            _package.Len = (byte)_package.Data.Length;
            _package.CheckSum = GetCheckSum(_package);
            byte[] report = _package.ComboReportData();

            bool result = CmdProcess(ref report, REPORT_SIZE);
            if (result)
            {
                result = report[IDX_DATA] == 0x00;
            }
            return result;
        }

        public bool GetTglFunction(byte key, out byte[] paramData)
        {
            // Two-byte read request of read flag and key. On status 0, two parameter bytes are
            // copied from report index 7.
            paramData = new byte[2];
            InitCmd(CommandIndex.CMD_TGL);
            _package.Data = new byte[2];
            _package.Data[0] = 0x00;  //读取参数
            _package.Data[1] = key;
            _package.Len = (byte)_package.Data.Length;
            _package.CheckSum = GetCheckSum(_package);
            byte[] report = _package.ComboReportData();

            bool result = CmdProcess(ref report, REPORT_SIZE);
            if (result)
            {
                if (report[IDX_DATA] == 0x00)
                {
                    result = true;
                    Buffer.BlockCopy(report, IDX_DATA + 2, paramData, 0, paramData.Length);
                }
                else
                {
                    result = false;
                }
            }
            return result;
        }

        public bool SetTglFunction(byte key, byte[] paramData)
        {
            InitCmd(CommandIndex.CMD_TGL);
            // Four payload bytes: write flag, key and two parameter bytes from paramData.
            _package.Data = new byte[4];
            _package.Data[0] = 0x01;  //设置命令
            _package.Data[1] = key;
            _package.Data[2] = paramData[0];
            _package.Data[3] = paramData[1];
            _package.Len = (byte)_package.Data.Length;
            _package.CheckSum = GetCheckSum(_package);
            byte[] report = _package.ComboReportData();

            bool result = CmdProcess(ref report, REPORT_SIZE);
            if (result)
            {
                result = report[IDX_DATA] == 0x00;
            }
            return result;
        }

        public bool SetKeyFunction(byte key, byte[] paramData)
        {
            InitCmd(CommandIndex.CMD_KEY);
            // Sends CMD_KEY with only write flag, key and two parameter bytes. Unlike
            // SetSingleKey, no layout byte is sent, so the device receives the two bytes right
            // after the key.
            _package.Data = new byte[4];
            _package.Data[0] = 0x01;  //设置命令
            _package.Data[1] = key;
            _package.Data[2] = paramData[0];
            _package.Data[3] = paramData[1];
            _package.Len = (byte)_package.Data.Length;
            _package.CheckSum = GetCheckSum(_package);
            byte[] report = _package.ComboReportData();

            bool result = CmdProcess(ref report, REPORT_SIZE);
            if (result)
            {
                result = report[IDX_DATA] == 0x00;
            }
            return result;
        }

        public bool WriteMarco(short address, byte len, byte[] macroData)
        {
            InitCmd(CommandIndex.CMD_MACRO);
            // The payload is the write flag, the address little-endian in bytes 1 and 2, the count
            // byte and then all of macroData. Its size is macroData.Length + 4, so macroData may
            // hold at most 56 bytes.
            _package.Data = new byte[macroData.Length + 4];
            _package.Data[0] = 0x01;  //设置命令
            _package.Data[1] = (byte)(address & 0xFF);
            _package.Data[2] = (byte)((address >> 8) & 0xFF);
            // The count is capped at 14; 14 four-byte entries fill the payload exactly, since 4 +
            // 14*4 = 60. The cap changes only the count sent, not how much of macroData is copied.
            len = (byte)((len <= 14) ? len : 14);
            _package.Data[3] = len;
            Array.Copy(macroData, 0, _package.Data, 4, macroData.Length);
            _package.Len = (byte)_package.Data.Length;
            _package.CheckSum = GetCheckSum(_package);
            byte[] report = _package.ComboReportData();

            bool result = CmdProcess(ref report, REPORT_SIZE);
            if (result)
            {
                result = report[IDX_DATA] == 0x00;
            }
            return result;
        }

        public bool ReadMarco(short address, byte len, ref byte[] macroData)
        {
            InitCmd(CommandIndex.CMD_MACRO);
            // Four-byte read request: read flag, address low and high, and count.
            _package.Data = new byte[4];
            _package.Data[0] = 0x00;  //读取命令
            _package.Data[1] = (byte)(address & 0xFF);
            _package.Data[2] = (byte)((address >> 8) & 0xFF);
            // Capping at 14 keeps the reply inside the report: entries start at report index 9,
            // and 9 + 14*4 = 65.
            len = (byte)((len <= 14) ? len : 14);
            _package.Data[3] = len;
            _package.Len = (byte)_package.Data.Length;
            _package.CheckSum = GetCheckSum(_package);
            byte[] report = _package.ComboReportData();

            bool result = CmdProcess(ref report, REPORT_SIZE);
            if (result)
            {
                if (report[IDX_DATA] == 0x00)
                {
                    address = (byte)(report[IDX_DATA + 2] << 8 + report[IDX_DATA + 1]);
                    len = report[IDX_DATA + 3];
                    // The reply's own count decides the size: macroData is replaced with len*4
                    // bytes starting at report index 9. A reply count above 14 would run past the
                    // 65-byte report and make Array.Copy throw.
                    macroData = new byte[len * 4];
                    Array.Copy(report, IDX_DATA + 4, macroData, 0, len * 4);
                }
                else
                {
                    result = false;
                }
            }
            return result;
        }



        /// <summary>
        /// Sends a parameterless order as three payload bytes: the order ID and two 0xFF bytes.
        /// With Cmd 0x00 and Len 3, the checksum is 0x93 for every order, because only the last
        /// byte, 0xFF, enters it.
        /// </summary>
        private bool SetOrder(OrderIndex orderId)
        {
            InitCmd(CommandIndex.CMD_ORDER);
            _package.Data = new byte[3];
            _package.Data[0] = (byte)orderId; 
            _package.Data[1] = 0xFF; 
            _package.Data[2] = 0xFF;
            _package.Len = 3;
            _package.CheckSum = GetCheckSum(_package);
            byte[] report = _package.ComboReportData();

            bool result = CmdProcess(ref report, REPORT_SIZE);
            if (result)
            {
                result = report[IDX_DATA] == 0x00;
            }
            return result;
        }

        /// <summary>
        /// Same as the parameterless form, but the second byte carries param. The trailing 0xFF is
        /// still the only payload byte in the checksum, so the checksum is again 0x93.
        /// </summary>
        private bool SetOrder(OrderIndex orderId, byte param)
        {
            InitCmd(CommandIndex.CMD_ORDER);
            _package.Data = new byte[3];
            _package.Data[0] = (byte)orderId;
            _package.Data[1] = param;
            _package.Data[2] = 0xFF;
            _package.Len = 3;
            _package.CheckSum = GetCheckSum(_package);
            byte[] report = _package.ComboReportData();

            bool result = CmdProcess(ref report, REPORT_SIZE);
            if (result)
            {
                result = report[IDX_DATA] == 0x00;
            }
            return result;
        }

        /// <summary>
        /// bytes is allocated before anything is sent, so callers get a zero-filled 65-byte array
        /// on failure. On status 0 they get the full reply, from which they read the value at
        /// report index 7 (IDX_DATA + 2).
        /// </summary>
        private bool QueueOrder(OrderIndex orderId, out byte[] bytes)
        {
            bytes = new byte[HyUsbHidDevice.REPORT_SIZE];
            InitCmd(CommandIndex.CMD_ORDER);
            _package.Data = new byte[3];
            _package.Data[0] = (byte)orderId;
            _package.Data[1] = 0xFF;
            _package.Data[2] = 0xFF;
            _package.Len = 3;
            _package.CheckSum = GetCheckSum(_package);
            byte[] report = _package.ComboReportData();

            bool result = CmdProcess(ref report, HyUsbHidDevice.REPORT_SIZE);
            if (result)
            {
                if (report[IDX_DATA] == 0x00)
                {
                    result = true;
                    Array.Copy(report, bytes, report.Length);
                }
                else
                {
                    result = false;
                }
            }
            return result;
        }

        public bool GetTravelMode(ref byte[] data)
        {
            // The caller's array reference is replaced by the 65-byte reply array that QueueOrder
            // creates, so its length changes to 65 whatever it was before.
            return QueueOrder(OrderIndex.KB2_ORDER_QUERY_ADJ, out data);
        }

        /// <summary>
        /// 擦除宏缓冲区
        /// </summary>
        /// <returns></returns>
        public bool EraseMacroBuffer()
        {
            // True only when the transport succeeds and the reply status is 0.
            return SetOrder(OrderIndex.ORDER_ERASE_MARCO);
        }

        /// <summary>
        /// 保存内存到FLASH
        /// </summary>
        /// <returns></returns>
        public bool SaveMemorryConfig()
        {
            return SetOrder(OrderIndex.ORDER_SAVE_USER);
        }

        /// <summary>
        /// 设置SN  --暂不支持通过写HID设置SN
        /// </summary>
        /// <param name="sn"></param>
        /// <returns></returns>
        public bool SetSN(byte[] sn)
        {
            // Returns false without any device traffic.
            return false;
        }

        #region 按键配置

        /// <summary>
        /// 获取单键键码
        /// </summary>
        /// <param name="profileId">配置ID</param>
        /// <param name="layout">功能层ID</param>
        /// <param name="key">按键ID</param>
        /// <param name="keyCode">键码</param>
        /// <returns></returns>
        public bool GetKeyAssign(byte profileId, byte layout, byte key, ref short keyCode)
        {
            // profileId is not sent. The five-byte request is read flag, key, layout and two zero
            // slots, and the code comes back little-endian in those slots at report index 8 and 9.
            InitCmd(CommandIndex.CMD_KEY);
            _package.Data = new byte[5];
            _package.Data[0] = 0x00;  //读取命令
            _package.Data[1] = key;
            _package.Data[2] = layout;
            _package.Len = (byte)_package.Data.Length;
            _package.CheckSum = GetCheckSum(_package);
            byte[] report = _package.ComboReportData();
            
            bool result = CmdProcess(ref report, REPORT_SIZE);
            if (result)
            {
                result = report[IDX_DATA] == 0x00;
                // keyCode is written whenever the transport succeeded, even when the status byte
                // makes the method return false.
                keyCode = (short)(report[IDX_DATA + 3] | (report[IDX_DATA + 4] << 8));
            }
            return result;
        }

        /// <summary>
        /// 获取键码单元  14个按键
        /// </summary>
        /// <param name="profileId"></param>
        /// <param name="layout"></param>
        /// <param name="keys">按键值数组</param>
        /// <param name="codeList">返回键码数组</param>
        /// <param name="offset">偏移量</param>
        /// <returns></returns>
        private bool GetKeysAssignUnit(byte profileId, byte layout, byte[] keys, ref short[] codeList, int offset)
        {
            // Entry i sits at payload offsets 4i+1 (key) and 4i+2 (layout), followed by two zero
            // slots. The final byte stays zero instead of 0xFF. With at most 14 keys the payload
            // is at most 58 bytes.
            InitCmd(CommandIndex.CMD_KEY);
            _package.Data = new byte[keys.Length * 4 + 2];
            _package.Data[0] = 0x00;  //读取命令
            for (int index = 0; index < keys.Length; index++)
            {
                _package.Data[index * 4 + 1] = keys[index];
                _package.Data[index * 4 + 2] = layout;
            }
            _package.Len = (byte)_package.Data.Length;
            _package.CheckSum = GetCheckSum(_package);
            byte[] report = _package.ComboReportData();

            bool result = CmdProcess(ref report, REPORT_SIZE);
            if (result)
            {
                result = report[IDX_DATA] == 0x00;
                for (int index = 0; index < keys.Length; index++)
                {
                    // The code for entry i comes back at report index 8 + 4i and 9 + 4i, the slots
                    // left zero in the request. For i = 2 that is report[16] and report[17].
                    // codeList is filled even when the status is nonzero.
                    codeList[offset + index] = (short)(report[IDX_DATA + 3 + index * 4] | (report[IDX_DATA + 4 + index * 4] << 8));
                }
            }
            return result;
        }

        /// <summary>
        /// 获取自维护按键集合的所有键码
        /// </summary>
        /// <param name="profileId">配置ID</param>
        /// <param name="layout">功能层ID</param>
        /// <param name="keys">物理按键集合</param>
        /// <param name="codeList">键码集合</param>
        /// <returns></returns>
        public bool GetKeysAssign(byte profileId, byte layout, byte[] keys, out short[] codeList)
        {
            // An empty key array skips the loop and returns false with an empty codeList.
            bool result = false;
            int count = keys.Length;
            codeList = new short[count];

            int offset = 0;
            while (offset < count)
            {
                // Keys are read in chunks of at most 14, the most whose entries fit in one
                // payload. Thirty keys go as 14, 14 and 2, each chunk filling codeList from its
                // offset onward.
                int length = ((count - offset) >= 14) ? 14 : (count - offset);
                byte[] hyKeys = new byte[length];
                Buffer.BlockCopy(keys, offset, hyKeys, 0, length);
                result = GetKeysAssignUnit(profileId, layout, hyKeys, ref codeList, offset);
                if (!result) break;
                // The pause with HighPrecisionTimer.Delay2(5) runs only after a successful chunk;
                // the first failure ends the loop and is returned.
                BelteTor.HighPrecisionTimer.Delay2(5);
                offset += length;
            }
            return result;
        }

        /// <summary>
        /// 设置单键的键码
        /// </summary>
        /// <param name="profileId">配置ID</param>
        /// <param name="key">键值</param>
        /// <param name="layout">功能层</param>
        /// <param name="keyCode">键码</param>
        /// <returns></returns>
        public bool SetKeyAssign(byte profileId, byte key, byte layout, short keyCode)
        {
            // The five payload bytes are write flag, key, layout, and the code little-endian; a
            // code of 0x0104 is sent as 0x04, 0x01. profileId is not sent.
            InitCmd(CommandIndex.CMD_KEY);
            _package.Data = new byte[5];
            _package.Data[0] = 0x01;  //设置命令
            _package.Data[1] = key;
            _package.Data[2] = layout;
            _package.Data[3] = (byte)(keyCode & 0xFF);
            _package.Data[4] = (byte)((keyCode >> 8) & 0xFF);
            _package.Len = (byte)_package.Data.Length;
            _package.CheckSum = GetCheckSum(_package);
            byte[] report = _package.ComboReportData();

            bool result = CmdProcess(ref report, REPORT_SIZE);
            if (result)
            {
                result = report[IDX_DATA] == 0x00;
            }
            return result;
        }

        /// <summary>
        /// 按参数数组设置按键
        /// </summary>
        /// <param name="profileId"></param>
        /// <param name="key"></param>
        /// <param name="paramData"></param>
        /// <returns></returns>
        public bool SetKeyAssign(byte profileId, byte key, byte[] paramData)
        {
            InitCmd(CommandIndex.CMD_KEY);
            // Write flag and key are followed by paramData as given, with no terminator. paramData
            // may hold at most 58 bytes so the payload stays within 60.
            _package.Data = new byte[2 + paramData.Length];
            _package.Data[0] = 0x01;  //设置命令
            _package.Data[1] = key;
            for (int i = 0; i < paramData.Length; i++)
                _package.Data[2 + i] = paramData[i];
            _package.Len = (byte)_package.Data.Length;
            _package.CheckSum = GetCheckSum(_package);
            byte[] report = _package.ComboReportData();

            bool result = CmdProcess(ref report, REPORT_SIZE);
            if (result)
            {
                result = report[IDX_DATA] == 0x00;
            }
            return result;
        }

        /// <summary>
        /// 设置多功能按键，包含映射功能，宏，层等功能（当前设备不支持）
        /// </summary>
        /// <param name="profileId">配置ID</param>
        /// <param name="button_id">按键ID</param>
        /// <param name="fn">功能层ID</param>
        /// <param name="func_id">功能定义ID</param>
        /// <param name="buf">详细参数数据字节区</param>
        /// <param name="buf_size">缓存区长度</param>
        /// <returns></returns>
        public bool SetButtonAssign(byte profileId, byte button_id, byte fn, byte func_id, byte[] buf, int buf_size)
        {
            // Returns false without any device traffic.
            return false;
        }

        #endregion

        #region 灯光配置

        /// <summary>
        /// 获取Sidelight灯光协议
        /// </summary>
        /// <param name="profileId"></param>
        /// <param name="ledId"></param>
        /// <param name="efxId"></param>
        /// <param name="control"></param> 
        /// <param name="brightness"></param>
        /// <param name="speed"></param>
        /// <param name="sleepTime"></param>
        /// <param name="backColor"></param>
        /// <param name="colors"></param>
        /// <returns></returns>
        public bool GetLedEffect(byte profileId, byte ledId,
                                 ref byte efxId, ref byte control, ref byte brightness, ref byte speed, ref byte sleepTime,
                                 ref byte[] backColor, ref byte[] colors)
        {
            bool result;

            // LED IDs 0 and 1 use the CMD_PRGB block read. Any higher ID falls back to the
            // side-light order query, which returns only efxId and brightness and leaves the other
            // outputs untouched.
            if (ledId <= 1)
            {
                InitCmd(CommandIndex.CMD_PRGB);
                // The two-byte request is a 0x00 read flag and 0xFF. Setting Len before replacing
                // Data is harmless, because the checksum is computed after both are set.
                _package.Len = 2;
                _package.Data = new byte[2];
                _package.Data[0] = 0x00;
                _package.Data[1] = 0xFF;
                _package.CheckSum = GetCheckSum(_package);

                byte[] report = _package.ComboReportData();

                result = CmdProcess(ref report, REPORT_SIZE);
                if (result)
                {
                    // The reply uses the positions SetLedEffect writes: background colour at
                    // report 6 to 9, eight four-byte colours at 10 to 41, then control,
                    // brightness, efxId, speed and sleepTime at 42 to 46. backColor needs 4
                    // elements and colors needs 32.
                    int j = IDX_DATA + 1;           //跳过命令字节
                    backColor[0] = report[j];
                    backColor[1] = report[j + 1];
                    backColor[2] = report[j + 2];
                    backColor[3] = report[j + 3];
                    j += 4;
                    for (int i = 0; i < 8; i++)
                    {
                        colors[i * 4] = report[j];
                        colors[i * 4 + 1] = report[j + 1];
                        colors[i * 4 + 2] = report[j + 2];
                        colors[i * 4 + 3] = report[j + 3];
                        j += 4;
                    }

                    // The status byte at IDX_DATA is not checked, so these outputs are written
                    // whenever the transport succeeds.
                    control = report[j++];
                    brightness = report[j++];
                    efxId = report[j++];
                    speed = report[j++];
                    sleepTime = report[j++];
                }
            }
            else
            {
                result = GetSideLedEffect(profileId, ledId, ref efxId, ref brightness);
            }
            return result;
        }

        /// <summary>
        /// 设置LED灯光效果
        /// </summary>
        /// <param name="profileId"></param>
        /// <param name="ledId"></param>
        /// <param name="efxId"></param>
        /// <param name="control"></param>
        /// <param name="brightness"></param>
        /// <param name="speed"></param>
        /// <param name="sleepTime"></param>
        /// <param name="backColor"></param>
        /// <param name="colors"></param>
        /// <returns></returns>
        public bool SetLedEffect(byte profileId, byte ledId, byte efxId, byte control, byte brightness, byte speed, byte sleepTime,
                                 byte[] backColor, byte[] colors)
        {
            bool result;

            // LED IDs 0 and 1 send the full CMD_PRGB block. Higher IDs send only efxId through the
            // side-light order, and control, brightness, speed, sleepTime and the colours are not
            // sent.
            if (ledId <= 1)
            {
                InitCmd(CommandIndex.CMD_PRGB);
                // This writes into the 61-byte payload that InitCmd created. Only the first Len
                // bytes are sent.
                _package.Data[0] = 0x01;
                _package.Data[1] = backColor[0];
                _package.Data[2] = backColor[1];
                _package.Data[3] = backColor[2];
                _package.Data[4] = backColor[3];
                int n = 5;
                for (int i = 0; i < 8; i++)
                {
                    _package.Data[n] = colors[i * 4];
                    _package.Data[n + 1] = colors[i * 4 + 1];
                    _package.Data[n + 2] = colors[i * 4 + 2];
                    _package.Data[n + 3] = colors[i * 4 + 3];
                    n += 4;
                }
                _package.Data[n++] = control;
                _package.Data[n++] = brightness;
                _package.Data[n++] = efxId;
                _package.Data[n++] = speed;
                _package.Data[n++] = sleepTime;
                _package.Data[n++] = 0xFF;
                _package.Data[n++] = 0xFF;
                // n ends at 44: 5 header-colour bytes + 32 colour bytes + 5 settings + 2 0xFF
                // bytes. The last 0xFF is the payload byte that enters the checksum.
                _package.Len = (byte)n;
                _package.CheckSum = GetCheckSum(_package);
                byte[] report = _package.ComboReportData();

                // The result reflects only the transport; the reply status byte is not checked in
                // this branch.
                result = CmdProcess(ref report, REPORT_SIZE);
            }
            else
            {
                result = SetSideLedEffect(profileId, ledId, efxId);
            }
            return result;
        }

        /// <summary>
        /// 设置LED灯光效果
        /// </summary>
        /// <param name="regionId"></param>
        /// <param name="effectId"></param>
        /// <param name="flag"></param>
        /// <param name="speed"></param>
        /// <param name="colorList"></param>
        /// <returns></returns>
        public bool SetLedEffect(byte regionId, byte effectId, byte flag, byte speed,
                                 List<byte> colorList, bool isRandow, bool setCmd = true)
        {

            // Returns false without any device traffic.
            return false;
        }

        /// <summary>
        /// 获取侧边灯光效果主动方式
        /// </summary>
        /// <param name="profileId"></param>
        /// <param name="ledId"></param>
        /// <param name="efxId"></param>
        /// <param name="brightness"></param>
        /// <returns></returns>
        public bool GetSideLedEffect(byte profileId, byte ledId, ref byte efxId, ref byte brightness)
        {
            byte[] report;
            // profileId and ledId are not sent. Brightness and effect come from report bytes 7 and
            // 8 of the reply, and the ref outputs stay unchanged on failure.
            bool result = QueueOrder(OrderIndex.KB2_ORDER_RGB_SUB_READ, out report);
            if (result)
            {
                brightness = report[IDX_DATA + 2];        //实际效果
                efxId = report[IDX_DATA + 3];           //动画模式
            }
            return result;
        }

        /// <summary>
        /// 设置侧边灯光效果
        /// </summary>
        /// <param name="profileId"></param>
        /// <param name="ledId"></param>
        /// <param name="efxId"></param>
        /// <returns></returns>
        public bool SetSideLedEffect(byte profileId, byte ledId, byte efxId)
        {

            // The order payload is the mode order ID, the effect ID and a trailing zero, where
            // SetOrder would use 0xFF; the zero is the byte the checksum adds. The result is the
            // transport outcome only, with no status check.
            InitCmd(CommandIndex.CMD_ORDER);
            _package.Data = new byte[3];
            _package.Data[0] = (byte)OrderIndex.KB2_ORDER_RGB_SUB_MODE;    
            _package.Data[1] = efxId;
            _package.Len = 3;
            _package.CheckSum = GetCheckSum(_package);
            byte[] report = _package.ComboReportData();

            return CmdProcess(ref report, REPORT_SIZE);
        }

        /// <summary>
        /// 设置侧边灯亮度
        /// </summary>
        /// <param name="profileId"></param>
        /// <param name="ledId"></param>
        /// <param name="brightness"></param>
        /// <returns></returns>
        public bool SetSideLedBright(byte profileId, byte ledId, byte brightness)
        {
            // The brightness goes in the second payload byte of a three-byte CMD_ORDER package. As
            // in SetSideLedEffect, the trailing byte is zero and the reply status is not checked.
            InitCmd(CommandIndex.CMD_ORDER);
            _package.Data = new byte[3];
            _package.Data[0] = (byte)OrderIndex.KB2_ORDER_RGB_SUB_GRAY;
            _package.Data[1] = brightness;
            _package.Len = 3;
            _package.CheckSum = GetCheckSum(_package);
            byte[] report = _package.ComboReportData();

            return CmdProcess(ref report, REPORT_SIZE);
        }

        /// <summary>
        /// 设置颜色，最多至16颜色
        /// </summary>
        /// <param name="profileId"></param>
        /// <param name="ledId"></param>
        /// <param name="key"></param>
        /// <param name="color"></param>
        /// <returns></returns>
        public bool SetKeyColor(byte profileId, byte ledId, byte[] key, Color[] color)
        {
            // The payload is a 0x01 write flag, four bytes per key (key, R, G, B) and a final
            // 0xFF. Alpha is not sent. With 14 keys the payload is 58 bytes; a 15th key would make
            // it 62 and ComboReportData's copy would throw. color must be at least as long as key.
            InitCmd(CommandIndex.CMD_KRGB);
            _package.Data = new byte[key.Length * 4 + 2];
            _package.Data[0] = 0x01; //参数   
            for (int index = 0; index < key.Length; index++)
            {
                _package.Data[index * 4 + 1] = key[index];      //键值
                _package.Data[index * 4 + 2] = color[index].R;  //颜色值
                _package.Data[index * 4 + 3] = color[index].G;  //颜色值
                _package.Data[index * 4 + 4] = color[index].B;  //颜色值
            }
            _package.Data[key.Length * 4 + 1] = 0xFF;
            _package.Len = (byte)_package.Data.Length;
            _package.CheckSum = GetCheckSum(_package);
            byte[] report = _package.ComboReportData();

            bool result = CmdProcess(ref report, REPORT_SIZE);
            if (result)
            {
                result = report[IDX_DATA] == 0x00;
            }
            return result;
        }

        /// <summary>
        /// 设置单色，最多至16颜色
        /// </summary>
        /// <param name="profileId"></param>
        /// <param name="ledId"></param>
        /// <param name="key"></param>
        /// <param name="color"></param>
        /// <returns></returns>
        public bool SetKeyOneColor(byte profileId, byte ledId, byte[] key, Color color)
        {
            // Same layout as SetKeyColor, with one colour repeated for every key, so the same
            // 14-key limit applies.
            InitCmd(CommandIndex.CMD_KRGB);
            _package.Data = new byte[key.Length * 4 + 2];
            _package.Data[0] = 0x01; //参数   
            for (int index = 0; index < key.Length; index++)
            {
                _package.Data[index * 4 + 1] = key[index];      //键值
                _package.Data[index * 4 + 2] = color.R;  //颜色值
                _package.Data[index * 4 + 3] = color.G;  //颜色值
                _package.Data[index * 4 + 4] = color.B;  //颜色值
            }
            _package.Data[key.Length * 4 + 1] = 0xFF;
            _package.Len = (byte)_package.Data.Length;
            _package.CheckSum = GetCheckSum(_package);
            byte[] report = _package.ComboReportData();

            bool result = CmdProcess(ref report, REPORT_SIZE);
            if (result)
            {
                result = report[IDX_DATA] == 0x00;
            }
            return result;
        }

        /// <summary>
        /// 设置所有LED灯光效果
        /// </summary>
        /// <param name="profileId"></param>
        /// <param name="ledId"></param>
        /// <param name="key"></param>
        /// <param name="color"></param>
        /// <returns></returns>
        public bool SetAllKeysOneColor(byte profileId, byte ledId, byte[] key, Color color)
        {
            // Sends the keys in chunks of at most 14 so each fits SetKeyOneColor's payload; 30
            // keys go as 14, 14 and 2. An empty array sends nothing and returns false, and the
            // first failing chunk stops the loop.
            bool result = false;
            int count = key.Length;

            int offset = 0;
            while (offset < count)
            {
                int length = ((count - offset) >= 14) ? 14 : (count - offset);
                byte[] hyKeys = new byte[length];
                Buffer.BlockCopy(key, offset, hyKeys, 0, length);
                result = SetKeyOneColor(profileId, ledId, hyKeys, color);
                if (!result) break;
                BelteTor.HighPrecisionTimer.Delay2(5);
                offset += length;
            }
            return result;
        }

        /// <summary>
        /// 获取按键RGB灯光效果
        /// </summary>
        /// <param name="key"></param>
        /// <param name="color"></param>
        /// <returns></returns>
        public bool GetKeyRgb(ref byte[] key, ref Color[] color)
        {
            // Reads per-key colours using the SetKeyColor layout with a 0x00 read flag. The
            // caller's current keys and colours are sent in the request, so color must already
            // have one element per key, and the same 14-key limit applies.
            InitCmd(CommandIndex.CMD_KRGB);
            _package.Data = new byte[key.Length * 4 + 2];
            _package.Data[0] = 0x00; //参数   
            for (int index = 0; index < key.Length; index++)
            {
                _package.Data[index * 4 + 1] = key[index];      //键值
                _package.Data[index * 4 + 2] = color[index].R;  //颜色值
                _package.Data[index * 4 + 3] = color[index].G;  //颜色值
                _package.Data[index * 4 + 4] = color[index].B;  //颜色值
            }
            _package.Data[key.Length * 4 + 1] = 0xFF;
            _package.Len = (byte)_package.Data.Length;
            _package.CheckSum = GetCheckSum(_package);
            byte[] report = _package.ComboReportData();

            bool result = CmdProcess(ref report, REPORT_SIZE);
            if (result)
            {
                if (report[IDX_DATA] == 0x00)
                {
                    int offset = IDX_DATA + 1;
                    for (int index = 0; index < key.Length; index++)
                    {
                        // On status 0 both arrays are overwritten from the reply, at report index
                        // 6 + 4i for the key and the next three bytes for R, G and B.
                        key[index] = report[index * 4 + offset];
                        // Color is a struct. Assigning R on an array element updates the element
                        // stored in the array, which is why the colours reach the caller through
                        // the ref array.
                        color[index].R = report[index * 4 + offset + 1];
                        color[index].G = report[index * 4 + offset + 2];
                        color[index].B = report[index * 4 + offset + 3];
                    }
                }
                else
                {
                    result = false;
                }
            }
            return result;
        }
        #endregion

        #region Profile

        /// <summary>
        /// 获取配置ID列表
        /// </summary>
        /// <param name="buf"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        public uint GetProfileIdList(ref byte[] buf, int size)
        {
            // No device traffic: reports a single profile with ID 1. buf needs at least one
            // element, and size is not consulted.
            buf[0] = 1;
            return 1;
        }

        /// <summary>
        /// 获取当前配置文件ID
        /// </summary>
        /// <param name="profileId"></param>
        /// <returns></returns>
        public override bool GetProfileActive(ref byte profileId)
        {
            // Always reports profile 1 as active, without asking the device.
            profileId = 1;
            return true;
        }

        /// <summary>
        /// 设置当前配置文件ID
        /// </summary>
        /// <param name="profileId"></param>
        /// <returns></returns>
        public override bool SetProfileActive(byte profileId)
        {
            // Accepts any profile ID and reports success without sending anything.
            return true;
        }

        /// <summary>
        /// 重置配置文件
        /// </summary>
        /// <param name="profileId"></param>
        /// <returns></returns>
        public bool SetProfileReset(byte profileId)
        {
            // Sends the factory-reset order whatever profileId is passed; the parameter only
            // matches the method signature.
            return SetOrder(OrderIndex.KB2_ORDER_FACTORY);
        }

        /// <summary>
        /// 获取WIN与MAC键状态数
        /// </summary>
        /// <param name="status"></param>
        /// <returns></returns>
        public bool GetWinMacStatus(ref byte status)
        {
            byte[] report;
            // The state byte is read from report index 7 of the reply; status keeps its old value
            // when the query fails.
            bool result = QueueOrder(OrderIndex.KB2_ORDER_QUERY_MAC, out report);
            if (result)
                status = report[IDX_DATA + 2];
            return result;
        }

        /// <summary>
        /// 获取WIN键状态数
        /// </summary>
        /// <param name="status"></param>
        /// <returns></returns>
        public bool GetWinLockStatus(ref byte status)
        {
            byte[] report;
            // The same query pattern as GetWinMacStatus, with the LWIN order ID; status keeps its
            // old value on failure.
            bool result = QueueOrder(OrderIndex.KB2_ORDER_QUERY_LWIN, out report);
            if (result)
                status = report[IDX_DATA + 2];
            return result;
        }

        #endregion

        /// <summary>
        /// 设置按键监测
        /// </summary>
        /// <param name="open"></param>
        /// <param name="delay"></param>
        /// <returns></returns>
        public bool SetKeyMonitor(byte open, byte delay)
        {
            // Three payload bytes: open, delay and a zero. The zero is the byte the checksum adds.
            // The result is true only when the reply status at IDX_DATA is 0.
            InitCmd(CommandIndex.CMD_KEY_TRAVEL);
            _package.Data = new byte[3];
            _package.Data[0] = open;
            _package.Data[1] = delay;
            _package.Len = 0x03;
            _package.CheckSum = GetCheckSum(_package);
            byte[] report = _package.ComboReportData();

            bool result = CmdProcess(ref report, REPORT_SIZE);
            if (result)
            {
                result = report[IDX_DATA] == 0x00;
            }
            return result;
        }



        public bool GetKeyTravel(ref byte[] data)
        {
            // Sends no request; it only takes the next report the device delivers through
            // CmdGetProcess. data is replaced by a new 65-byte array, so the caller's earlier
            // array is left as it was.
            data = new byte[REPORT_SIZE];
            bool result = CmdGetProcess(ref data, REPORT_SIZE);
            if (result)
            {
                // Index 5 is IDX_DATA, the same status position the command replies use. A failed
                // read leaves zeros there, so a failure caught here would look like success; that
                // is why the transport result is tested first.
                result = data[5] == 0x00;
            }
            return result;
        }

        /// <summary>
        /// 获取静态颜色
        /// </summary>
        /// <param name="colorId"></param>
        /// <returns></returns>
        public bool GetStaticColor(ref byte colorId)
        {
            byte[] report;
            // The colour ID is report byte 7 of the reply. colorId is left unchanged when the
            // query fails.
            bool result = QueueOrder(OrderIndex.KB2_ORDER_QUERY_COLOR, out report);
            if (result)
                colorId = report[IDX_DATA + 2];
            return result;
        }

        /// <summary>
        /// 颜色设置
        /// </summary>
        /// <param name="colorId"></param>
        /// <returns></returns>
        public bool Set_Static_Color(byte colorId)
        {
            // The colour ID goes in the order's second byte, with 0xFF after it. Success needs a
            // reply status of 0.
            return SetOrder((OrderIndex.KB2_ORDER_SWITCH_COLOR), colorId);
        }

        /// <summary>
        /// 获取fn锁定fn模式
        /// </summary>
        /// <param name="isLockFnMode"></param>
        /// <returns></returns>
        public bool GetLayoutMode(ref bool isLockFnMode)
        {
            byte[] report;
            // Only a reply byte 7 equal to 0x01 means the Fn lock is on; any other value means
            // off.
            bool result = QueueOrder(OrderIndex.KB2_ORDER_QUERY_FN_LOCK, out report);
            if (result)
            {
                isLockFnMode = report[IDX_DATA + 2] == 0x01 ? true : false;
                return result;
            }
            // On failure isLockFnMode is not written and false is returned.
            return false;
        }

        #endregion
    }
}
