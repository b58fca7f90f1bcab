/*
 * Wraps a HID device with the Hy firmware type on top of DeviceBase, talking to it through
 * HidDevice. Only the three-argument constructor sets HidDevice: Initialize reads the device
 * information block to fill SerialNumber and FwVersion, and CreateDataDirectory then builds
 * per-device folders and config.dat from that serial number. GetProfiles first calls SaveMacros,
 * which reads macros from device memory and from the macro files on disk, rewrites any device
 * macro that differs, and rebuilds _finalMacros. The macro address, id and name lookups and
 * SetKeyFunctionToMacro all search _finalMacros. It then syncs profile 0 between disk and device
 * memory and snapshots ObscProfileBackup, which SetFunctionBackup later restores from. Macro files
 * pass through WelverenMacroData2HyMacroData into 4-byte units, get a head in WriteMemorryMacro,
 * and are parsed back by GetOneHyMacro and CheckMacroHead.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;

using HidControl;
using UsbHidDevice;
using ToolLibrary;
using System.Windows;
using System.Text.RegularExpressions;

namespace BelteTor
{
    /// <summary>
    /// Several virtual members below return an empty list, false or 0, or do nothing. Because the
    /// base GetMemorryProfile returns false, GetProfiles and CopyProfiles report failure until a
    /// derived class overrides it.
    /// </summary>
    public class HyDeviceBase : DeviceBase
    {
        /// <summary>
        /// MAX_KEY sizes the three per-key arrays below and the profile id buffer handed to the
        /// device in GetProfileIdList.
        /// </summary>
        protected const int MAX_KEY = 256, MAX_REGION = 256;
        /// <summary>
        /// ReadMemorryMacros_Backup gives up after this many failed packet reads in a row. Any
        /// successful read resets that count to zero.
        /// </summary>
        protected const int RETRY_TIME = 5;

        #region FunctionMoudle-HID FN Key DEFINE
        //////////////////////////////FN Key DEFINE///////////////////////////////////////
        protected static int HID_FK_ID_FN = 0x00;
        /// <summary>
        /// Group ids sit in bits 8 to 11, and HID_FK_CODE keeps only those bits through the 0xF00
        /// mask. For example, HID_FK_ID_MODE is 0x300.
        /// </summary>
        protected static int HID_FK_ID_SYS = 0x01 << 8;
        protected static int HID_FK_ID_RGB = 0x02 << 8;
        protected static int HID_FK_ID_MODE = 0x03 << 8;

        /// <summary>
        /// Builds a function-key code: the type nibble from HID_UT_ID_FK in bits 12 to 15, the
        /// group in bits 8 to 11, and the code in the low byte. Example: HID_FK_MODE_USB = 0xF000 |
        /// 0x300 | 0x01 = 0xF301. HID_UT_ID_FK is declared below this method, but it is a static
        /// field read only when a property getter runs, which is after static initialization.
        /// </summary>
        protected static int HID_FK_CODE(int hidFkId, int code) { return (HID_UT_ID_FK | (hidFkId & 0xF00) | (code & 0xFF)); }

        /// <summary>
        /// This is 0xF000, the type nibble shared by every code that HID_FK_CODE builds. It is a
        /// mutable static field, so a change to it shifts all those codes at once.
        /// </summary>
        protected static int HID_UT_ID_FK = 0xF << 12;
        /// <summary>
        /// FN0 is 0xF000 and FN1 is 0xF001, because the FN group id is zero.
        /// </summary>
        protected static int HID_FK_FN0 { get { return HID_FK_CODE(HID_FK_ID_FN, 0x00); } }
        protected static int HID_FK_FN1 { get { return HID_FK_CODE(HID_FK_ID_FN, 0x01); } }

        //SYS
        protected static int HID_FK_SYS_FACTORY { get { return HID_FK_CODE(HID_FK_ID_SYS, 0x00); } }
        /// <summary>
        /// The SYS group gives 0xF100 for the factory code and 0xF101 for this one.
        /// </summary>
        protected static int HID_FK_SYS_WIN { get { return HID_FK_CODE(HID_FK_ID_SYS, 0x01); } }

        //COMBINE KEY FUNCTION
        protected static int HID_FK_FACTORY { get { return HID_FK_CODE(HID_FK_ID_MODE, 0x00); } }
        /// <summary>
        /// The mode group codes run as 0xF3xx. Example: BLE is 0xF302, RF is 0xF303, and the four
        /// BLE pairing codes are 0xF305 to 0xF308.
        /// </summary>
        protected static int HID_FK_MODE_USB { get { return HID_FK_CODE(HID_FK_ID_MODE, 0x01); } }
        protected static int HID_FK_MODE_BLE { get { return HID_FK_CODE(HID_FK_ID_MODE, 0x02); } }
        protected static int HID_FK_MODE_RF { get { return HID_FK_CODE(HID_FK_ID_MODE, 0x03); } }
        protected static int HID_FK_MODE_PAIR_RF { get { return HID_FK_CODE(HID_FK_ID_MODE, 0x04); } }
        protected static int HID_FK_MODE_PAIR_BLE1 { get { return HID_FK_CODE(HID_FK_ID_MODE, 0x05); } }
        protected static int HID_FK_MODE_PAIR_BLE2 { get { return HID_FK_CODE(HID_FK_ID_MODE, 0x06); } }
        protected static int HID_FK_MODE_PAIR_BLE3 { get { return HID_FK_CODE(HID_FK_ID_MODE, 0x07); } }
        protected static int HID_FK_MODE_PAIR_BLE4 { get { return HID_FK_CODE(HID_FK_ID_MODE, 0x08); } }
        protected static int HID_FK_LOCK_WIN { get { return HID_FK_CODE(HID_FK_ID_MODE, 0x09); } }
        protected static int HID_FK_WIN_C_ALT { get { return HID_FK_CODE(HID_FK_ID_MODE, 0x0C); } }

        //for Lunar 
        protected static int HID_FK_RGB { get { return HID_FK_CODE(HID_FK_ID_MODE, 0x10); } }
        /// <summary>
        /// The RGB codes in this block run from 0xF310 to 0xF326, all inside the mode group.
        /// </summary>
        protected static int HID_FK_RGB_COLOR { get { return HID_FK_CODE(HID_FK_ID_MODE, 0x11); } }
        protected static int HID_FK_RGB_LIGHTH { get { return HID_FK_CODE(HID_FK_ID_MODE, 0x12); } }
        protected static int HID_FK_RGB_LIGHTL { get { return HID_FK_CODE(HID_FK_ID_MODE, 0x13); } }
        protected static int HID_FK_RGB_SPEEDH { get { return HID_FK_CODE(HID_FK_ID_MODE, 0x14); } }
        protected static int HID_FK_RGB_SPEEDL { get { return HID_FK_CODE(HID_FK_ID_MODE, 0x15); } }
        protected static int HID_FK_RGB_PREVIEW { get { return HID_FK_CODE(HID_FK_ID_MODE, 0x16); } }
        protected static int HID_FK_RGB_TURN_ON { get { return HID_FK_CODE(HID_FK_ID_MODE, 0x17); } }
        protected static int HID_FK_BATT_QUERY { get { return HID_FK_CODE(HID_FK_ID_MODE, 0x1E); } }
        protected static int HID_FK_RGB_LIGHT { get { return HID_FK_CODE(HID_FK_ID_MODE, 0x1F); } }
        /// <summary>
        /// Both this code and HID_FK_RGB_LIGHT evaluate to 0xF31F, so a comparison by value cannot
        /// tell them apart.
        /// </summary>
        protected static int HID_FK_RGB_LIGHT_LOOP { get { return HID_FK_CODE(HID_FK_ID_MODE, 0x1F); } }
        protected static int HID_FK_RGB_SIDE { get { return HID_FK_CODE(HID_FK_ID_MODE, 0x20); } }
        protected static int HID_FK_RGB_SIDE_LIGHTH { get { return HID_FK_CODE(HID_FK_ID_MODE, 0x21); } }//0x21
        protected static int HID_FK_RGB_SIDE_LIGHTL { get { return HID_FK_CODE(HID_FK_ID_MODE, 0x22); } }//0x22
        protected static int HID_FK_RGB_SIDE_COLOR { get { return HID_FK_CODE(HID_FK_ID_MODE, 0x23); } }//0x23
        protected static int HID_FK_RGB_ALL_WRITE { get { return HID_FK_CODE(HID_FK_ID_MODE, 0x24); } }
        protected static int HID_FK_SWITCH_LAYOUT { get { return HID_FK_CODE(HID_FK_ID_MODE, 0x25); } }
        protected static int HID_FK_CHECK_RGB { get { return HID_FK_CODE(HID_FK_ID_MODE, 0x26); } }

        /// <summary>
        /// These give 0xF328 and 0xF329.
        /// </summary>
        protected static int HID_FK_SWITCH_WIN { get { return HID_FK_CODE(HID_FK_ID_MODE, 0x28); } }
        protected static int HID_FK_SWITCH_MAC { get { return HID_FK_CODE(HID_FK_ID_MODE, 0x29); } }

        //HID MAC FUNCTION
        protected static int HID_MAC_TASK_CENTER { get { return 0x029F; } }
        protected static int HID_MAC_STARTUP_CONSOLE { get { return 0x02A2; } }

        #endregion

        #region FunctionMoudle-HID MOUSE BUTTON DEFINE

        /// <summary>
        /// 0x7000 is the type nibble for mouse codes, used by HID_MOUSE_CODE the same way
        /// HID_UT_ID_FK is used for function keys.
        /// </summary>
        protected static int HID_UT_ID_MOUSE { get { return 0x7 << 12; } }

        protected static int HID_MOUSE_ID_FREE { get { return 0x00 << 8; } }
        protected static int HID_MOUSE_ID_BT1L { get { return 0x01 << 8; } }
        protected static int HID_MOUSE_ID_BT2R { get { return 0x02 << 8; } }
        protected static int HID_MOUSE_ID_BT3M { get { return 0x03 << 8; } }
        protected static int HID_MOUSE_ID_BT4 { get { return 0x04 << 8; } }
        protected static int HID_MOUSE_ID_BT5 { get { return 0x05 << 8; } }
        protected static int HID_MOUSE_ID_WHEELV { get { return 0xE << 8; } }
        protected static int HID_MOUSE_ID_WHEELH { get { return 0xF << 8; } }

        /// <summary>
        /// Example: HID_MOUSE_BT_LEFT = 0x7000 | 0x100 | 0x00 = 0x7100, and HID_MOUSE_BT_BACK =
        /// 0x7500. WelverenMacroData2HyMacroData casts these values to short for the macro entries.
        /// </summary>
        protected static int HID_MOUSE_CODE(int hidMouseId, int code) { return (HID_UT_ID_MOUSE | (hidMouseId & 0xF00) | (code & 0xFF)); }

        protected static int HID_MOUSE_BT_FREE { get { return HID_MOUSE_CODE(HID_MOUSE_ID_FREE, 0x00); } }
        public static int HID_MOUSE_BT_LEFT { get { return HID_MOUSE_CODE(HID_MOUSE_ID_BT1L, 0x00); } }
        public static int HID_MOUSE_BT_RIGHT { get { return HID_MOUSE_CODE(HID_MOUSE_ID_BT2R, 0x00); } }
        public static int HID_MOUSE_BT_MIDDLE { get { return HID_MOUSE_CODE(HID_MOUSE_ID_BT3M, 0x00); } }
        public static int HID_MOUSE_BT_FORWARD { get { return HID_MOUSE_CODE(HID_MOUSE_ID_BT4, 0x00); } }
        public static int HID_MOUSE_BT_BACK { get { return HID_MOUSE_CODE(HID_MOUSE_ID_BT5, 0x00); } }
        /// <summary>
        /// The horizontal wheel codes are 0x7F0A and 0x7FF6. The low byte is read as a signed step.
        /// </summary>
        protected static int HID_MOUSE_BT_ZHR { get { return HID_MOUSE_CODE(HID_MOUSE_ID_WHEELH, 0x0A); } }// value:10
        protected static int HID_MOUSE_BT_ZHL { get { return HID_MOUSE_CODE(HID_MOUSE_ID_WHEELH, 0xF6); } }// value:-10
        /// <summary>
        /// The vertical wheel codes are 0x7E0A and 0x7EF6. Only these vertical codes are chosen for
        /// wheel events in WelverenMacroData2HyMacroData.
        /// </summary>
        protected static int HID_MOUSE_BT_ZVR { get { return HID_MOUSE_CODE(HID_MOUSE_ID_WHEELV, 0x0A); } }// value:10
        protected static int HID_MOUSE_BT_ZVL { get { return HID_MOUSE_CODE(HID_MOUSE_ID_WHEELV, 0xF6); } }// value:-10

        #endregion

        #region FunctionMoudle-HYDEV INFORMATION DEFINE
        //HYDEV information offsets
        private const int INFO_ID_LAYOUT = 1;
        private const int INFO_ID_TYPE = 2;
        private const int INFO_ID_INDEX = 3;
        private const int INFO_ID_FW_SIZE = 5;
        private const int INFO_ID_RUN_MODE = 7;
        /// <summary>
        /// Initialize reads the serial number length from the byte before this offset, which is
        /// offset 8.
        /// </summary>
        private const int INFO_ID_SN = 9;// 9 ~16 (8byte)
        /// <summary>
        /// The firmware version text length is read from offset 25, the byte just before this
        /// field.
        /// </summary>
        private const int INFO_ID_FW_VER = 26;//title: "SPI V1.0.0","RF V1.0.0 BLE V1.0.0"

        private const int INFO_ID_TIME = 43;// [It is reserved for mouses, and used for keyboards] 
        #endregion

        #region FunctionMoudle-HyDevice DIAGNOSTIC DEFINE

        /// <summary>
        /// Counted in 4-byte units, so one full packet is 56 bytes. That matches the 56-byte chunks
        /// in WriteMemorryMacro and the 56-byte buffer in ReadMemorryMacros_Backup.
        /// </summary>
        public const int MAX_READ_LEN = 14;
        #endregion


        #region HyDevice Base PROPERTIES

        /// <summary>
        /// The per-key state starts at MAX_KEY (256) entries. The setters below replace whole
        /// arrays, so a caller can change their length.
        /// </summary>
        private uint _keyButtonCount = 0;
        private byte[] _keyButtonIdList = new byte[MAX_KEY];
        private bool[] _keyFnState = new bool[MAX_KEY];
        private bool[] _isPressed = new bool[MAX_KEY];

        /// <summary>
        /// Filled from TravelProfile.xml by GetTravelProfile during GetProfiles, replaced by a
        /// clone of another device's value in CopyProfiles, and written back by the parameterless
        /// SaveTravelProfile.
        /// </summary>
        public HyTravelProfile HyTravelProfileParam;
        /// <summary>
        /// Refilled by ReadLayoutInfo on every profile reset. The base ReadLayoutInfo leaves it as
        /// an empty list.
        /// </summary>
        public List<HyKeyParam> HyKeyParams;

        #endregion

        /// <summary>
        /// This constructor and the next one leave HidDevice null. ResetProfile, SaveProfiles,
        /// GetProfileIdList, WriteMemorryMacro and SetKeyFunctionToMacro call HidDevice without a
        /// null check, so they need the three-argument constructor.
        /// </summary>
        public HyDeviceBase()
        {
            FwType = FirmwareType.Hy;
        }

        public HyDeviceBase(ushort vid, ushort pid) : base(vid, pid)
        {
            FwType = FirmwareType.Hy;
        }

        /// <summary>
        /// FwType is set inside Initialize, not here.
        /// </summary>
        public HyDeviceBase(ushort vid, ushort pid, object deviceObject)
            : base(vid, pid, deviceObject)
        {

            // deviceObject must be a HyUsbHidDevice. Otherwise the as-cast gives null and the
            // first HidDevice call in Initialize throws NullReferenceException.
            Initialize(deviceObject);
        }

        public uint KeyButtonCount { get => _keyButtonCount; set => _keyButtonCount = value; }
        public byte[] KeyButtonIdList { get => _keyButtonIdList; set => _keyButtonIdList = value; }
        public bool[] KeyFnState { get => _keyFnState; set => _keyFnState = value; }
        /// <summary>
        /// The state of keys pressed(used only when macro playedback)
        /// </summary>
        public bool[] IsPressed { get => _isPressed; set => _isPressed = value; }

        /// <summary>
        /// Names the external updater executable that the base class uses for this firmware type.
        /// </summary>
        public override string FwUpdateTool => "LANBERIO_Device_FirmwareUpdater_Hy.exe";


        /// <summary>
        /// Set only by Initialize from the device information read. CreateDataDirectory does
        /// nothing while it is false and returns it as its result.
        /// </summary>
        private bool _isSNReady = false;
        public UsbHidDevice.HyUsbHidDevice HidDevice = null;

        #region Construction

        private void Initialize(object deviceObject)
        {
            FwType = FirmwareType.Hy;
            // HidDevice is kept for the life of the object, and every later device call goes
            // through it.
            HidDevice = deviceObject as UsbHidDevice.HyUsbHidDevice;
            byte[] devInfo;

            // On failure, SerialNumber and FwVersion are left as they were and only a debug line
            // is written.
            _isSNReady = HidDevice.GetDeviceInformation(out devInfo);
            if (_isSNReady)
            {
                // The byte just before each field holds that field's length. The serial number and
                // version strings are read from the field offset using that length.
                int len = devInfo[INFO_ID_SN - 1];
                // The length byte is read as a value from 0 to 255. If offset plus length runs
                // past devInfo, GetString throws.
                SerialNumber = Encoding.ASCII.GetString(devInfo, INFO_ID_SN, len);
                // Serial numbers that are not plain alphanumeric are replaced with VID and PID as
                // 4-digit hex each, because the serial number becomes a folder name in
                // CreateDataDirectory.
                bool isint = Regex.IsMatch(SerialNumber, "^[A-Za-z0-9]+$");
                // An empty serial also fails this pattern, because + needs at least one character.
                // Example of the replacement: VID 0x1234 and PID 0x0ABC give "12340ABC".
                if (!isint)
                {
                    SerialNumber = string.Format("{0:X4}{1:X4}", HidDevice.Vid, HidDevice.Pid);
                }
                // Eight bytes, because GetFirmwareVer fills this buffer by ref. Only the first
                // three bytes are packed into FwVersion.
                byte[] fwVersion = new byte[8];
                bool result = false;
                //get fw version from string
                len = devInfo[INFO_ID_FW_VER - 1];
                // The version text is NUL-separated. Two or three parts means a single "X Va.b.c"
                // title, and the number after the only 'V' is used. Five parts means a two-part
                // title, and the number after the second 'V' is used. Other shapes fall back to
                // GetFirmwareVer. Convert.ToByte throws on non-numeric parts or values above 255.
                string[] versionStr = Encoding.ASCII.GetString(devInfo, INFO_ID_FW_VER, len).Split('\0');
                // Example: "X V1.2.3\0" splits on NUL into ["X V1.2.3", ""], which has two parts.
                // Splitting the first part on 'V' gives ["X ", "1.2.3"], and splitting "1.2.3" on
                // '.' gives the bytes 1, 2 and 3.
                if (versionStr.Length == 2 || versionStr.Length == 3)
                {
                    versionStr = versionStr[0].Split('V');
                    if (versionStr.Length == 2)
                    {
                        versionStr = versionStr[1].Split('.');
                        if (versionStr.Length == 3)
                        {
                            fwVersion[0] = Convert.ToByte(versionStr[0]);
                            fwVersion[1] = Convert.ToByte(versionStr[1]);
                            fwVersion[2] = Convert.ToByte(versionStr[2]);
                            result = true;
                        }
                    }
                }
                else if (versionStr.Length == 5)
                {
                    // Any capital V elsewhere in the title changes the part count, so this check
                    // fails and the code falls back to GetFirmwareVer.
                    versionStr = versionStr[0].Split('V');
                    if (versionStr.Length == 3)
                    {
                        versionStr = versionStr[2].Split('.');
                        if (versionStr.Length == 3)
                        {
                            fwVersion[0] = Convert.ToByte(versionStr[0]);
                            fwVersion[1] = Convert.ToByte(versionStr[1]);
                            fwVersion[2] = Convert.ToByte(versionStr[2]);
                            result = true;
                        }
                    }
                }

                if (!result)
                {
                    // The fallback asks the device directly and writes into fwVersion by ref.
                    result = HidDevice.GetFirmwareVer(ref fwVersion);
                }

                if (result)
                {
                    // Packed as major << 16 | minor << 8 | patch, so 1.2.3 becomes 0x010203.
                    // FwVersion is left unchanged if both sources fail.
                    FwVersion = (fwVersion[0] << 16) | (fwVersion[1] << 8) | fwVersion[2];
                }
            }
            else
            {
                DebugString(string.Format("XXXXXXXXX Get SN Fail!!! Device={0}", this));
            }

        }

        #endregion

        #region Configruation
        /// <summary>
        /// The device folder is &lt;home&gt;\&lt;serial&gt;&lt;PID as 4 hex digits&gt;. Example:
        /// serial "AB12" and PID 0x0ABC give "AB120ABC". macroDirectory sits directly under the
        /// home directory, so every device that uses the same home directory reads the same macro
        /// files.
        /// </summary>
        public override bool CreateDataDirectory(string homeDirectiory)
        {
            if ((HidDevice != null) && _isSNReady)
            {
                string pipeName;
                // Initialize already swaps an empty serial for VID and PID, and this branch does
                // the same thing here. In that case the folder name holds the PID twice, for
                // example "12340ABC0ABC".
                if (SerialNumber.CompareTo("") != 0)
                {
                    //当前VIP值修改成用设备SN号和PID号，防止切换平台出现异常
                    pipeName = string.Format("{0}{1:X4}", SerialNumber, Pid);
                }
                else
                {
                    SerialNumber = string.Format("{0:X4}{1:X4}", HidDevice.Vid, HidDevice.Pid);
                    pipeName = string.Format("{0}{1:X4}", SerialNumber, Pid);
                }
                //if no exist, Create selected data diractory
                dataDirectory = string.Format("{0}\\{1}", homeDirectiory, pipeName);
                if (Directory.Exists(dataDirectory) == false)
                {
                    Directory.CreateDirectory(dataDirectory);
                }

                //if no exist, Create selected data diractory
                profileDirectory = string.Format("{0}\\Profile", dataDirectory);
                if (Directory.Exists(profileDirectory) == false)
                {
                    Directory.CreateDirectory(profileDirectory);
                }

                //if no exist, Create macros data diractory
                macroDirectory = string.Format("{0}\\Macro", homeDirectiory);
                if (Directory.Exists(macroDirectory) == false)
                {
                    Directory.CreateDirectory(macroDirectory);
                }
                // Called after the device folders exist and before Ini is created, so config.dat
                // sits in the data directory.
                base.CreateDataDirectory(homeDirectiory);


                //Create configuration file path
                configFilePath = string.Format("{0}\\config.dat", dataDirectory);
                // Ini writes to config.dat inside the device folder that was just created.
                Ini = new CaldeLor.CIniFileHandler(configFilePath);

                //Create sensor data diractory
                if (IsSupportSensor)
                {
                    // Sensor folders are made only for devices whose IsSupportSensor is true. VID
                    // and PID are passed along for the folder layout.
                    SensorInterface.CreateDataDirecty<ISensor>(this as ISensor, homeDirectiory, Vid, Pid);
                }
            }
            return _isSNReady;
        }

        /// <summary>
        /// The base version hands back an empty list. ResetProfile and NoticeResetProfile use this
        /// result to replace HyKeyParams.
        /// </summary>
        public virtual void ReadLayoutInfo(out List<HyKeyParam> hyKeyParams)
        {
            hyKeyParams = new List<HyKeyParam>();
        }
        /// <summary>
        /// After the device reset succeeds, the device config is saved, then layout, travel and
        /// macros are refreshed in that order. SaveMacros then writes the disk macros back into
        /// device memory, which the reset may have cleared. The result of SaveMemorryConfig is not
        /// checked.
        /// </summary>
        public override bool ResetProfile(byte profileId)
        {
            bool result = HidDevice.SetProfileReset(profileId);
            if (result)
            {
                HidDevice.SaveMemorryConfig();
                ReadLayoutInfo(out HyKeyParams);
                ResetTravel();
                SaveMacros();
            }
            return result;
        }

        /// <summary>
        /// Runs the same refresh as ResetProfile but sends nothing to the device first, and always
        /// returns true.
        /// </summary>
        public override bool NoticeResetProfile(byte profileId)
        {
            ReadLayoutInfo(out HyKeyParams);
            ResetTravel();
            SaveMacros();
            return true;
        }

        /// <summary>
        /// This class has no hardware copy, so CopyHardWare also returns false.
        /// </summary>
        public override bool GetHardWare()
        {
            return false;
        }

        public override bool CopyHardWare(DeviceBase device)
        {
            return GetHardWare();
        }
        /// <summary>
        /// Only wired devices have their handle closed here.
        /// </summary>
        public override void CloseDevice()
        {
            // Wireless device handles are left open here.
            if ((HidDevice != null) && (!IsWirelessDevice))
            {
                HidDevice.CloseDeviceHandle();
            }
        }

        /// <summary>
        /// Saves before closing, because SaveProfiles sends SaveMemorryConfig through the handle
        /// that CloseDevice releases.
        /// </summary>
        public override void Free()
        {
            SaveProfiles();
            CloseDevice();
        }

        /// <summary>
        /// Passes a 256-byte buffer and returns whatever count HidDevice.GetProfileIdList returns.
        /// Bytes past that count are left at zero.
        /// </summary>
        public uint GetProfileIdList(out byte[] id_list)
        {
            id_list = new byte[MAX_KEY];
            return HidDevice.GetProfileIdList(ref id_list, MAX_KEY);
        }

        public virtual void SaveTravelProfileToDevice()
        {

        }

        /// <summary>
        /// Fills _obscProfiles from disk and HyTravelProfileParam from TravelProfile.xml, then
        /// compares disk profile 0 with device memory profile 0. Only profile 0 is compared and
        /// selected.
        /// </summary>
        public override bool GetProfiles()
        {
            
            // Macros are synced before the profiles are read, so key functions see up-to-date
            // macro addresses.
            SaveMacros();

            //get profiles
            ProfileBase profile;
            // This needs profileDirectory and the other paths set by CreateDataDirectory.
            GetHardDiskProfile(out _obscProfiles);
            GetTravelProfile(out HyTravelProfileParam);
            bool result;
            // The base GetMemorryProfile returns false, so nothing below runs and GetProfiles
            // returns false.
            result = GetMemorryProfile(0, out profile);
            if (result)
            {
                if (_obscProfiles.Count == 0)
                {
                    _obscProfiles.Add(Clone(profile));
                    BackupHarddiskProfile(0, profile);
                }
                else
                {
                    ProfileBase harddiskProfile = _obscProfiles[0];
                    // When the disk profile differs from memory, the disk copy is pushed to the
                    // device. On an empty disk, the memory profile seeds it instead.
                    if (!(harddiskProfile.CompareProfileParam(profile)))
                    {
                        // If SetAllConfigByProfile fails, the profile list below is still built,
                        // and only the return value reports the failure.
                        result = SetAllConfigByProfile(harddiskProfile);
                        BackupHarddiskProfile(0, harddiskProfile);
                    }
                }
                // This snapshot is what SetFunctionBackup restores key functions from.
                ObscProfileBackup = this.Clone(ObscProfiles);

                _sel_profile_id = _proactiveSelProfileId = 0;
                CheckMacroFunction();

                // ID is rewritten to each profile's list position, so ProfileInfomation index i
                // and ObscProfiles[i] always match.
                ObservableCollection<ProfileInfomation> prolist = new ObservableCollection<ProfileInfomation>();
                for (int i = 0; i < ObscProfiles.Count; i++)
                {
                    ObscProfiles[i].ID = i;
                    ProfileInfomation profileInfo = new ProfileInfomation(i, ObscProfiles[i].ProfileId, ObscProfiles[i].Name);
                    prolist.Add(profileInfo);
                }
                ObscProfileInfo = prolist;
            }
            return result;
        }

        public virtual bool SetAllConfigByProfile(ProfileBase profile)
        {
            return false;
        }

        /// <summary>
        /// device must be a HyDeviceBase, or the cast throws InvalidCastException. The other
        /// device's travel profile is cloned before the memory check, so it is replaced even when
        /// the check fails. Profiles are copied only when this device's memory profile 0 can be
        /// read.
        /// </summary>
        public override bool CopyProfiles(DeviceBase device)
        {
            HyTravelProfileParam = Clone(((HyDeviceBase)device).HyTravelProfileParam);
            //get profiles
            ProfileBase profile;
            bool result;
            result = GetMemorryProfile(0, out profile);
            if (result)
            {
                ObscProfiles = Clone(device.ObscProfiles);
                ObscProfileBackup = Clone(_obscProfiles);
                _sel_profile_id = _proactiveSelProfileId = 0;
                CheckMacroFunction();

                ObservableCollection<ProfileInfomation> prolist = new ObservableCollection<ProfileInfomation>();
                for (int i = 0; i < ObscProfiles.Count; i++)
                {
                    ObscProfiles[i].ID = i;
                    ProfileInfomation profileInfo = new ProfileInfomation(i, ObscProfiles[i].ProfileId, ObscProfiles[i].Name);
                    prolist.Add(profileInfo);
                }
                ObscProfileInfo = prolist;
            }
            return result;
        }

        /// <summary>
        /// Any effect other than Off, Static or Breathing maps to 0x00, the same value as Off.
        /// </summary>
        public static byte HyLedEffectConvertToHySideLedEffect(byte effectId)
        {
            byte specIndex = 0;
            switch ((HyLedEffectIndex)effectId)
            {
                case HyLedEffectIndex.Off:
                    specIndex = 0x00;
                    break;
                case HyLedEffectIndex.Static:
                    specIndex = 0x01;
                    break;
                case HyLedEffectIndex.Breathing:
                    specIndex = 0x02;
                    break;
            }
            return specIndex;
        }

        /// <summary>
        /// The reverse of HyLedEffectConvertToHySideLedEffect: 0 stays 0, 1 becomes 0x0C and 2
        /// becomes 0x29. Any other side value also becomes 0. 0x0C is the effect that
        /// CheckAndSetLed handles on its own path.
        /// </summary>
        public static byte HySideLedEffectConvertToHyLedEffect(byte effectId)
        {
            byte specIndex = 0;
            switch (effectId)
            {
                case 0x00:
                    specIndex = 0x00;
                    break;
                case 0x01:
                    specIndex = 0x0C;
                    break;
                case 0x02:
                    specIndex = 0x29;
                    break;
            }
            return specIndex;
        }

        /// <summary>
        /// Colors are 4-byte entries, and bytes 1-3 of each entry are checked for being all zero.
        /// More than one all-zero entry marks the list as an error. The array length must be a
        /// multiple of 4, or the indexing past the last full entry throws.
        /// </summary>
        public static bool IsErrorColorList(byte[] colors)
        {
            // Byte 0 of each entry is never checked. Example: the 12-byte list [9,0,0,0, 9,0,0,0,
            // 9,1,2,3] has two all-zero entries, so it returns true. A null array throws.
            bool result = false;
            int i = 0;
            int zeroCount = 0;
            foreach (byte item in colors)
            {
                if (i % 4 == 0)
                {
                    if ((colors[i + 1] == 0x00) &&
                        (colors[i + 2] == 0x00) &&
                        (colors[i + 3] == 0x00))
                    {
                        zeroCount++;
                    }
                }
                i++;
            }

            if (zeroCount > 1)
                result = true;
            return result;
        }
        /// <summary>
        /// Check and update all device RGB effect info. 
        /// </summary>
        /// <returns>Returns true when check have sunscessed</returns>
        public override bool CheckAndSetLed(ProfileBase profile)
        {
            bool result = true;
            if ((HidDevice != null) && IsLedDevice)
            {
                foreach (ProfileLedParam item in profile.LedParams)
                {
                    // Two clones are made: ledOnDisk receives the device's current values through
                    // the ref arguments below, and ledSetTarget keeps the profile values to
                    // compare against. The profile item itself changes only when its colors are
                    // reset to the default list.
                    ProfileLedParam ledOnDisk = Clone(item);
                    ProfileLedParam ledSetTarget = Clone(item);
                    byte effectId = 0;
                    result = HidDevice.GetLedEffect(sel_profile,
                                                                ledOnDisk.RegionId,
                                                                ref effectId,
                                                                    ref ledOnDisk.HyLed.ControlByte,
                                                                    ref ledOnDisk.Brightness,
                                                                    ref ledOnDisk.Speed,
                                                                    ref ledOnDisk.HyLed.SleepTime,
                                                                    ref ledOnDisk.HyLed.BackColor,
                                                                    ref ledOnDisk.HyLed.Colors);
                    // Runs whether or not the read succeeded, and replaces the profile's own color
                    // list in place with a new copy of DefaultColorList.
                    if (IsErrorColorList(item.HyLed.Colors))
                    {
                        item.HyLed.Colors = DefaultColorList.ToArray();
                    }
                    //Change and comparing info with software profile info
                    if (result)
                    {
                        // Regions 0 and 1 use the full effect command. Other regions use the side
                        // LED command, which only knows Off, Static and Breathing, converted
                        // through HyLedEffectConvertToHySideLedEffect.
                        if (ledSetTarget.RegionId <= 1)
                        {
                            // The device's effect id is copied in before Compare, so a region that
                            // differs only in effect still counts as different.
                            ledOnDisk.ActiveEffect = effectId;
                            if (!ledOnDisk.Compare(ledSetTarget))
                            {
                                effectId = ledSetTarget.ActiveEffect;
                                if (IsErrorColorList(item.HyLed.Colors))
                                {
                                    item.HyLed.Colors = DefaultColorList.ToArray();
                                }
                                // For effect 0x0C, bit 0 of ControlByte is set and written first
                                // if it is clear, and then the static color is read back and
                                // written again. Effect 0xFE is never written.
                                if (effectId == 0x0C)
                                {
                                    if ((ledSetTarget.HyLed.ControlByte & 0x01) == 0x00)
                                    {
                                        ledSetTarget.HyLed.ControlByte |= 0x01;
                                        // In both 0x0C writes, region, control byte and speed come
                                        // from ledSetTarget, while brightness, sleep time, back
                                        // color and colors come from item.
                                        result = HidDevice.SetLedEffect(sel_profile,
                                        ledSetTarget.RegionId,
                                        effectId,
                                        ledSetTarget.HyLed.ControlByte,
                                        item.Brightness,
                                        ledSetTarget.Speed,
                                        item.HyLed.SleepTime,
                                        item.HyLed.BackColor,
                                        item.HyLed.Colors);
                                    }

                                    // GetStaticColor fills item.HyLed.ColorId. Its result is
                                    // overwritten by the SetLedEffect call that follows, so a
                                    // failure here is not reported.
                                    result = HidDevice.GetStaticColor(ref item.HyLed.ColorId);
                                    result = HidDevice.SetLedEffect(sel_profile,
                                        ledSetTarget.RegionId,
                                        effectId,
                                        ledSetTarget.HyLed.ControlByte,
                                        item.Brightness,
                                        ledSetTarget.Speed,
                                        item.HyLed.SleepTime,
                                        item.HyLed.BackColor,
                                        item.HyLed.Colors);
                                }
                                else if (effectId != 0xFE)
                                {
                                    result = HidDevice.SetLedEffect(sel_profile,
                                        ledSetTarget.RegionId,
                                        effectId,
                                        ledSetTarget.HyLed.ControlByte,
                                        ledSetTarget.Brightness,
                                        ledSetTarget.Speed,
                                        ledSetTarget.HyLed.SleepTime,
                                        ledSetTarget.HyLed.BackColor,
                                        ledSetTarget.HyLed.Colors);
                                }

                            }
                        }
                        else
                        {
                            ledOnDisk.ActiveEffect = effectId;
                            if (!ledOnDisk.Compare(ledSetTarget))
                            {
                                // Only the effect id is sent for side regions. Brightness, speed
                                // and colors are not part of this command.
                                effectId = HyLedEffectConvertToHySideLedEffect(ledSetTarget.ActiveEffect);
                                result = HidDevice.SetSideLedEffect(sel_profile, ledSetTarget.RegionId, effectId);
                            }
                        }

                    }
                    //Save profile
                    if (result)
                    {
                        // The device config is saved after each region, not once at the end.
                        result = SaveProfiles();
                    }

                    if (!result)
                    {
                        break;
                    }
                }
            }

            return result;
        }


        public virtual bool GetMemorryProfile(int selId, out ProfileBase profile)
        {
            profile = null;
            return false;
        }


        /// <summary>
        /// Persists the device's working config. It throws if HidDevice is null.
        /// </summary>
        public override bool SaveProfiles()
        {
            return HidDevice.SaveMemorryConfig();
        }
        #endregion

        #region HyDevice BASE FUNCTIONS

        #region ConfigurationAPI
        /// <summary>
        /// Returns true in three cases: function 0x08 with data FF followed by 01, 02 or 03; any
        /// function id of 0xD0 or more; or function 0x19. For 0x19, a profile whose ProfileId
        /// equals Data[0] decides the result as !IsOnBoard. Example: Data[0] = 2 and profile 2 is
        /// on board gives false. If no profile matches, the result stays true.
        /// </summary>
        public override bool IsUnstorability(KeyButtonUnit Param, ProfileBase profile)
        {
            bool result = false;

            //Macro and fkey support storing eg: media and win lock
            if ((Param.FunctionId == 0x08) && (Param.Data[0] == 0xFF) && ((Param.Data[1] == 0x01) || (Param.Data[1] == 0x02) || (Param.Data[1] == 0x03)))
            {
                result = true;
            }
            else if (Param.FunctionId >= 0xD0)
            {
                result = true;
            }
            else if (Param.FunctionId == 0x19)
            {
                result = true;
                foreach (ProfileBase item in ObscProfiles)
                {
                    if (item.ProfileId == Param.Data[0])
                    {
                        result = (!item.IsOnBoard);
                        break;
                    }
                }
            }
            return result;
        }

        public override bool SetKeyButtonFunction(KeyButtonParamBase Param, bool saveImmediately = false)
        {
            return false;
        }

        public override bool SetKeyButtonFunction(KeyButtonParamBase Param, ProfileBase profile, byte layer, bool saveImmediately = false)
        {
            return false;
        }

        /// <summary>
        /// The default cast keeps only the low 8 bits, so key id 300 becomes 44. Derived keyboards
        /// can override this with a real usage mapping.
        /// </summary>
        protected virtual byte KeyIdToKeyUsageId(int keyId)
        {
            return (byte)keyId;
        }

        /// <summary>
        /// The default always sends key code 0. Derived keyboards override this to encode
        /// FunctionId and Data.
        /// </summary>
        protected virtual short KeyDataToKeyCode(byte functionId, byte[] data)
        {
            return 0;
        }

        /// <summary>
        /// Restores the selected profile's keys from ProfileDefalut by position, and sends to
        /// hardware only the keys that differ. The result is that of the last hardware write, so it
        /// is false when nothing differs or when every difference has a function id from 12 to 15.
        /// The profile lists are read before the HidDevice check, so sel_profile_id must be a valid
        /// index even when HidDevice is null.
        /// </summary>
        public override bool SetFunctionDefault()
        {
            bool result = false;
            // The default and backup lists must be at least as long as the current lists, because
            // they are walked by position.
            List<ProfileKeyButtonParam> paramList = ObscProfiles[sel_profile_id].ButtonsParam;
            List<ProfileKeyButtonParam> paramFnList = ObscProfiles[sel_profile_id].FnButtonsParam;
            int i = 0;
            if (HidDevice != null)
            {
                foreach (ProfileKeyButtonParam item in ProfileDefalut.ButtonsParam)
                {
                    //Set hardware
                    if (!item.Compare(paramList[i]))
                    {
                        if (this is IKeyboard)
                        {
                            // Keyboards send a usage id and a packed key code. Mice send the raw
                            // key id and the whole data array, with its length.
                            byte keyId = KeyIdToKeyUsageId(item.KeyId);
                            // Function ids 12 to 15 are not written to keyboard hardware but are
                            // still copied into the software list.
                            if ((item.FunctionId < 12) || ((item.FunctionId > 15)))
                            {
                                short keyData = KeyDataToKeyCode(item.FunctionId, item.Data);
                                result = HidDevice.SetKeyAssign(sel_profile,
                                                                keyId,
                                                                sel_fn_layer,
                                                                keyData);
                            }
                        }
                        else if (this is IMouse)
                        {
                            result = HidDevice.SetButtonAssign(sel_profile, (byte)item.KeyId, sel_fn_layer, item.FunctionId, item.Data, item.Data.Length);
                        }

                        //Set software
                        paramList[i].FunctionId = item.FunctionId;
                        paramList[i].KeyId = item.KeyId;
                        // string.Format("{0}", x) returns an empty string for a null x, so Context
                        // and Name are never null after this copy.
                        paramList[i].Context = string.Format("{0}", item.Context);
                        paramList[i].Name = string.Format("{0}", item.Name);
                        paramList[i].CopyParam(item.Data);
                    }
                    i++;
                }

                i = 0;
                // Fn-layer entries are updated only in software. No hardware call is made for them
                // here.
                foreach (ProfileKeyButtonParam item in ProfileDefalut.FnButtonsParam)
                {
                    //Set software
                    if (!item.Compare(paramFnList[i]))
                    {
                        paramFnList[i].FunctionId = item.FunctionId;
                        paramFnList[i].KeyId = item.KeyId;
                        paramFnList[i].Context = string.Format("{0}", item.Context);
                        paramFnList[i].Name = string.Format("{0}", item.Name);
                        paramFnList[i].CopyParam(item.Data);
                    }
                    i++;
                }
                // The base restore runs after this class's key writes. In SetFunctionBackup the
                // base restore runs first.
                base.SetFunctionDefault();

            }
            return result;
        }

        /// <summary>
        /// Mirrors SetFunctionDefault but takes its values from ObscProfileBackup, the snapshot
        /// made in GetProfiles or CopyProfiles. The backup lists are walked by position and must
        /// not be longer than the current lists.
        /// </summary>
        public override bool SetFunctionBackup()
        {
            bool result = false;
            if (HidDevice != null)
            {
                base.SetFunctionBackup();
                int i = 0;
                List<ProfileKeyButtonParam> paramList = ObscProfiles[sel_profile_id].ButtonsParam;
                List<ProfileKeyButtonParam> paramFnList = ObscProfiles[sel_profile_id].FnButtonsParam;
                List<ProfileKeyButtonParam> birefButtonParam = this.ObscProfileBackup[sel_profile_id].ButtonsParam;
                List<ProfileKeyButtonParam> brifeFnButtonParam = ObscProfileBackup[sel_profile_id].FnButtonsParam;
                foreach (ProfileKeyButtonParam item in birefButtonParam)
                {
                    //Set hardware
                    if (!item.Compare(paramList[i]))
                    {
                        if (this is IKeyboard)
                        {
                            byte keyId = KeyIdToKeyUsageId(item.KeyId);
                            if ((item.FunctionId < 12) || ((item.FunctionId > 15)))
                            {
                                short keyData = KeyDataToKeyCode(item.FunctionId, item.Data);
                                result = HidDevice.SetKeyAssign(sel_profile,
                                                                keyId,
                                                                sel_fn_layer,
                                                                keyData);
                            }
                        }
                        else if (this is IMouse)
                        {
                            result = HidDevice.SetButtonAssign(sel_profile, (byte)item.KeyId, sel_fn_layer, item.FunctionId, item.Data, item.Data.Length);
                        }
                        //Set software
                        paramList[i].FunctionId = item.FunctionId;
                        paramList[i].KeyId = item.KeyId;
                        paramList[i].Context = string.Format("{0}", item.Context);
                        paramList[i].Name = string.Format("{0}", item.Name);
                        paramList[i].CopyParam(item.Data);
                    }
                    i++;
                }

                i = 0;
                foreach (ProfileKeyButtonParam item in brifeFnButtonParam)
                {
                    //Set software
                    if (!item.Compare(paramFnList[i]))
                    {
                        paramFnList[i].FunctionId = item.FunctionId;
                        paramFnList[i].KeyId = item.KeyId;
                        paramFnList[i].Context = string.Format("{0}", item.Context);
                        paramFnList[i].Name = string.Format("{0}", item.Name);
                        paramFnList[i].CopyParam(item.Data);
                    }
                    i++;
                }
            }
            return result;
        }

        #endregion

        #region MACRO SAVE and READ FUNCTION



        /// <summary>
        /// Holds one macro in device layout: MacroLen counts 4-byte units in MacroData, and
        /// StartAddress is the unit right after the 4-byte head. Example: a head at unit 4 gives
        /// StartAddress 5.
        /// </summary>
        [Serializable]
        public class HyFwMarco
        {
            private short _macroId = 0;
            private short _macroLen = 0;
            private int _startAddress = 0;
            private List<byte> _macroData;
            private string _name;

            /// <summary>
            /// A null data list is replaced with an empty one, so MacroData is never null after
            /// construction.
            /// </summary>
            public HyFwMarco(short marcoId, short marcoLen, int startAddress, List<byte> marcoData)
            {
                MacroId = marcoId;
                MacroLen = marcoLen;
                MacroData = marcoData;
                StartAddress = startAddress;
                if (MacroData == null)
                    MacroData = new List<byte>();
            }
            public HyFwMarco()
            {
                MacroData = new List<byte>();
            }
            public short MacroId { get => _macroId; set => _macroId = value; }
            public short MacroLen { get => _macroLen; set => _macroLen = value; }
            public List<byte> MacroData { get => _macroData; set => _macroData = value; }
            public int StartAddress { get => _startAddress; set => _startAddress = value; }
            public string Name { get => _name; set => _name = value; }

            /// <summary>
            /// MacroId and Name are not part of the comparison, so two macros with different ids
            /// but the same address and body compare equal.
            /// </summary>
            public bool ComparerData(HyFwMarco macro)
            {
                return ((StartAddress == macro.StartAddress)
                    && (MacroLen == macro.MacroLen)
                    && (MacroData.SequenceEqual(macro.MacroData)));
            }
        }

        /// <summary>
        /// Rebuilt from the disk macros on every SaveMacros call. It stays empty until SaveMacros
        /// first runs.
        /// </summary>
        protected List<HyFwMarco> _finalMacros = new List<HyFwMarco>();
        private Dictionary<int, int> _macroKeys = new Dictionary<int, int>();

        public Dictionary<int, int> MacroKeys
        {
            get { return _macroKeys; }
            set { _macroKeys = value; }
        }

        private bool CheckMacroHead(byte[] data, out short macroId, out short len)
        {
            macroId = 0;
            len = 0;
            // A macro head is exactly 4 bytes: 0xFF 0xFF, then a byte holding the low 6 bits of
            // the id in bits 0-5 and the low 2 bits of the length in bits 6-7, then a byte holding
            // the length shifted right by 2. Example: id 5, length 9 gives byte 2 = (1 << 6) | 5 =
            // 0x45 and byte 3 = 2.
            bool result = ((data != null) && (data.Length == 4) && (((data[0] == 0xFF) && (data[1] == 0xFF))));
            if (result)
            {
                macroId = (byte)(data[2] & 0x3F);
                // The length is rebuilt as (data[3] << 2) | (data[2] >> 6), so it is 10 bits wide
                // (0 to 1023). The id is at most 63. A zero id or a zero length counts as no
                // macro, and that stops the read loop in ReadMemorryMacros.
                len = (short)((data[3] << 2) | ((data[2] & 0xC0) >> 6));
                result = ((macroId > 0) && (len > 0));
            }
            return result;
        }

        /// <summary>
        /// Reads the head unit at address and returns null if that read fails or CheckMacroHead
        /// rejects it. address is advanced by ref, so after a full read it points at the next
        /// macro's head. If a body read fails partway, the macro is still returned, with fewer than
        /// MacroLen units of data.
        /// </summary>
        private HyFwMarco GetOneHyMacro(ref short address)
        {
            byte[] hyRecvData = null;
            // 0x01 asks for one 4-byte unit, which is the head.
            bool result = HidDevice.ReadMarco(address, 0x01, ref hyRecvData);
            HyFwMarco firmwareMacro = null;
            if (result)
            {
                // The head takes one address unit, so the body starts at the next one, and that
                // address is stored as StartAddress.
                address++;
                if (CheckMacroHead(hyRecvData, out short macroId, out short macroLen))
                {
                    firmwareMacro = new HyFwMarco();
                    firmwareMacro.MacroId = macroId;
                    firmwareMacro.MacroLen = macroLen;
                    firmwareMacro.StartAddress = address;
                    // Lengths are in 4-byte units. The body is read in full packets of
                    // MAX_READ_LEN units, then a final partial packet. Example: length 30 gives 2
                    // reads of 14 units and one read of 2 units.
                    byte residueLen = (byte)(macroLen % MAX_READ_LEN);
                    int fullPackge = macroLen / MAX_READ_LEN;
                    for (int i = 0; i < fullPackge; i++)
                    {
                        result = HidDevice.ReadMarco(address, MAX_READ_LEN, ref hyRecvData);
                        if (!result)
                        {
                            // The remaining body packets and the residue are still attempted only
                            // if this read succeeds. After this break, the residue read below
                            // still runs from the current address.
                            break;
                        }
                        else
                        {
                            foreach (var item in hyRecvData)
                            {
                                firmwareMacro.MacroData.Add(item);
                            }
                            address += MAX_READ_LEN;
                        }
                    }
                    if (residueLen != 0)
                    {
                        result = HidDevice.ReadMarco(address, residueLen, ref hyRecvData);
                        if (result)
                        {
                            foreach (var item in hyRecvData)
                            {
                                firmwareMacro.MacroData.Add(item);
                            }
                            address += residueLen;
                        }
                    }
                }
            }

            return firmwareMacro;
        }

        /// <summary>
        /// Read Macros on device memmory
        /// </summary>
        /// <param name="menMacros">Macros collection</param>
        public void ReadMemorryMacros(out List<HyFwMarco> menMacros)
        {
            menMacros = new List<HyFwMarco>();
            if (HidDevice != null)
            {
                short address = 0;
                while (true)
                {
                    //Get one macro frim memorry
                    HyFwMarco firmwareMacro = GetOneHyMacro(ref address);
                    if (firmwareMacro != null)
                    {
                        firmwareMacro.Name = string.Format("Macro {0}", menMacros.Count);
                        menMacros.Add(firmwareMacro);
                    }
                    else
                    {
                        break;
                    }
                }
            }
        }


        /// <summary>
        /// A separate scanner that reads fixed 14-unit packets from unit 0 and splits them into
        /// 4-byte units. FF FF starts a macro, 00 00 ends the scan, and a unit whose fourth byte is
        /// 0xFF ends it too. It returns null if 00 00 comes before any macro head.
        /// </summary>
        public List<HyFwMarco> ReadMemorryMacros_Backup()
        {
            List<HyFwMarco> hyMacros = new List<HyFwMarco>();
            if (HidDevice != null)
            {
                short address = 0x00;
                byte[] hyRecvData = new byte[56];
                bool result;
                bool isReadCompleted = false;
                int readIndex = 0;
                HyFwMarco macroItem = null;
                int failCount = 0;
                do
                {
                    result = HidDevice.ReadMarco(address, MAX_READ_LEN, ref hyRecvData);
                    if (result)
                    {
                        // readIndex walks the 56-byte packet in 4-byte steps. After 14 units it
                        // reaches 56, resets, and leaves the loop for the next packet.
                        for (int i = 0; i < (hyRecvData.Length - 4); i++)
                        {
                            if (readIndex >= hyRecvData.Length)
                            {
                                readIndex = 0;
                                break;
                            }
                            else
                            {
                                byte[] macroUnit = new byte[4];
                                Array.Copy(hyRecvData, readIndex, macroUnit, 0, 4);
                                if (macroUnit[0] == 0x00 && macroUnit[1] == 0x00)
                                {
                                    isReadCompleted = true;
                                    if (macroItem != null)
                                    {
                                        hyMacros.Add(macroItem);
                                        break;
                                    }
                                    else
                                    {
                                        hyMacros = null;
                                        break;
                                    }
                                }
                                else if (macroUnit[0] == 0xFF && macroUnit[1] == 0xFF)
                                {
                                    if (macroItem != null)
                                    {
                                        hyMacros.Add(macroItem);
                                    }
                                    macroItem = new HyFwMarco();
                                    // The (byte) cast keeps only the low 8 bits of this 12-bit
                                    // value, which is macroUnit[2].
                                    macroItem.MacroId = (byte)(((macroUnit[3] & 0x0F) << 8) | macroUnit[2]);
                                }
                                else
                                {
                                    if (macroUnit[3] == 0xFF)
                                    {
                                        isReadCompleted = true;
                                        hyMacros.Add(macroItem);
                                        break;
                                    }
                                    else
                                    {
                                        for (int j = 0; j < 4; j++)
                                        {
                                            macroItem.MacroData.Add(macroUnit[j]);
                                        }
                                    }
                                }
                                readIndex += 4;
                                // The head unit is counted too, so MacroLen here is one more than
                                // the number of data units. That differs from GetOneHyMacro, where
                                // MacroLen counts only the body.
                                macroItem.MacroLen++;
                            }
                        }
                        // Each packet moves the address by 14 units. Because address is a short,
                        // the address >= 0 condition ends the loop once it passes 32767 and
                        // becomes negative.
                        address += MAX_READ_LEN;
                        failCount = 0;
                    }
                    else if (++failCount >= RETRY_TIME)
                    {
                        break;
                    }
                } while ((!result || !isReadCompleted) && address >= 0);
            }
            return hyMacros;
        }

        /// <summary>
        /// Conver welveren macro to Hy mecro
        /// </summary>
        /// <param name="tgMacro">The value of welveren macro</param>
        /// <param name="hyMacro">The value of HY Macro</param>
        /// <param name="address">Start address of the macro</param>
        public void WelverenMacroToHyMacro(MacroBase tgMacro, out HyFwMarco hyMacro, int address)
        {
            hyMacro = null;
            if (tgMacro != null)
            {
                List<HyMacroInfo> hyMacroDatas = WelverenMacroData2HyMacroData(tgMacro.Data);
                if (hyMacroDatas != null)
                {
                    hyMacro = new HyFwMarco();
                    hyMacro.MacroId = tgMacro.ID;
                    // The file's macro name is decoded as UTF-16, and MacroAdreesToName returns
                    // this name.
                    hyMacro.Name = Encoding.Unicode.GetString(tgMacro.Name);
                    foreach (var item in hyMacroDatas)
                    {
                        hyMacro.MacroData.Add((byte)((item.ComboData & 0xFF)));
                        hyMacro.MacroData.Add((byte)((item.ComboData >> 8) & 0xFF));
                        hyMacro.MacroData.Add((byte)((item.ComboData >> 16) & 0xFF));
                        hyMacro.MacroData.Add((byte)((item.ComboData >> 24) & 0xFF));
                    }
                    hyMacro.MacroLen = (short)hyMacroDatas.Count;
                    // The +1 skips the head unit, which keeps the value consistent with
                    // StartAddress in GetOneHyMacro.
                    hyMacro.StartAddress = address + 1;//head offset
                }
            }
        }

        /// <summary>
        /// Write marco on device memmory
        /// </summary>
        /// <param name="hyFwMarco">The maro for write to device memmory</param>
        public void WriteMemorryMacro(HyFwMarco hyFwMarco)
        {
            if (hyFwMarco != null)//IMPORTANT
            {
                int index = 0;
                //Copy to byte array
                int byteArrayLen = hyFwMarco.MacroData.Count + 4;
                byte[] macroBytes = new byte[byteArrayLen];
                macroBytes[0] = 0xFF;
                macroBytes[1] = 0xFF;
                // This must mirror CheckMacroHead: the low 2 bits of MacroLen go to bits 6-7 of
                // byte 2 and the id is masked to 6 bits. Ids above 63 wrap, and lengths above 1023
                // lose their upper bits once they are cut to a byte.
                macroBytes[2] = (byte)((((byte)hyFwMarco.MacroLen & 0x03) << 6) | (hyFwMarco.MacroId & 0x3F));
                // The length is shifted right by 2 and cut to a byte, so only bits 2 to 9 of
                // MacroLen are kept here.
                macroBytes[3] = (byte)((hyFwMarco.MacroLen & 0x3FFFF) >> 2);
                System.Buffer.BlockCopy(hyFwMarco.MacroData.ToArray(), 0, macroBytes, 4, hyFwMarco.MacroData.Count);

                //write macro
                int startIndex = hyFwMarco.StartAddress - 1;
                byte[] temp;
                while (index < byteArrayLen)
                {
                    // Chunks are at most 56 bytes, which is 14 units of 4 bytes and matches
                    // MAX_READ_LEN. The device counts addresses in 4-byte units, so startIndex
                    // advances by len / 4.
                    int len = ((byteArrayLen - index) > 56) ? 56 : (byteArrayLen - index);
                    temp = new byte[len];
                    Buffer.BlockCopy(macroBytes, index, temp, 0, len);

                    // len is always a multiple of 4 here because the head is 4 bytes and every
                    // entry adds 4 bytes. A leftover that is not a multiple of 4 would be cut off
                    // by this division.
                    int sendlen = len / 4;
                    // startIndex is cast to short, so addresses above 32767 wrap.
                    bool res = HidDevice.WriteMarco((short)startIndex, (byte)sendlen, temp);
                    if (!res)
                    {
                        DebugString("fail ========== Save macro!");
                        return;
                    }
                    index += len;
                    startIndex += sendlen;
                }

            }
        }


        /// <summary>
        /// Read all macros on hard disk
        /// </summary>
        public void ReadHardiskMacro(out List<HyFwMarco> hdMacros)
        {
            //get macro file list
            hdMacros = new List<HyFwMarco>();
            List<string> list;
            FileOperator.FindFiles(out list, macroDirectory, MacroBase.FILE_EXT, true, true, false);

            //foreach macro file read file and convert it
            int address = 0;//Default address 0
            foreach (var item in list)
            {
                string fileName = FileOperator.GetFileBaseName(item);

                using (FileStream fs = new FileStream(item, FileMode.Open))
                {
                    byte[] fileDatas = new byte[fs.Length];
                    fs.Read(fileDatas, 0, fileDatas.Length);
                    fs.Close();
                    MacroPackage macroPackage = new MacroPackage();
                    uint result = MacroPackage.ByteToMacroPackage(fileDatas, ref macroPackage, null);
                    if (result == 0)
                    {
                        // The whole file has already been read into fileDatas and the stream
                        // closed, so only the decoded package is used from here on.
                        MacroBase tgMacroBase = MacroBase.MacroPakege2MacroBase(macroPackage, true);
                        WelverenMacroToHyMacro(tgMacroBase, out HyFwMarco hyFwMarco, address);
                        if (hyFwMarco != null)
                        {
                            // Macros are packed one after another: each takes its length plus one
                            // unit for the head. Example: lengths 3 and 5 give start addresses 1
                            // and 5, and the next free unit is 10. File order therefore decides
                            // every address.
                            address += hyFwMarco.MacroLen + 1;
                            hdMacros.Add(hyFwMarco);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copy macros from hardisk and update device macro,especially marco's index and address
        /// </summary>
        public void SaveMacros()
        {
            ReadMemorryMacros(out List<HyFwMarco> menMacros);

            ReadHardiskMacro(out List<HyFwMarco> hdMacros);

            // _finalMacros is rebuilt from the disk macros only. The address, index and name
            // lookups below search this list, so they return 0 or "" until SaveMacros has run.
            _finalMacros.Clear();
            foreach (var hdMacro in hdMacros)
            {
                _finalMacros.Add(hdMacro);
                bool saveFlag = false;
                // If the id is missing from memory, or its data or address differs, the disk copy
                // is written. Disk macros always win, and memory macros with no disk match are
                // left in place.
                if (menMacros != null)//when the profile is new, the memory macors is empty.
                {
                    foreach (var ememMacro in menMacros)
                    {
                        // The inner loop does not stop at the first match, so an id that appears
                        // twice in memory can cause the disk macro to be written twice.
                        if (ememMacro.MacroId == hdMacro.MacroId)
                        {
                            saveFlag = true;
                            if (!((ememMacro.MacroData.SequenceEqual(hdMacro.MacroData))
                                && (ememMacro.StartAddress == hdMacro.StartAddress)))
                            {
                                WriteMemorryMacro(hdMacro);
                            }
                        }
                    }
                }
                if (!saveFlag)
                {
                    WriteMemorryMacro(hdMacro);
                }
            }
        }

        public virtual void UpdateHyKeyMacroParam()
        {
        }

        /// <summary>
        /// Returns the id of the macro whose body starts at address, cast to byte, or 0 if none
        /// does. With lengths 3 and 5 on disk, address 5 returns the second file's id.
        /// </summary>
        public byte MacroAdreesToIndex(short address)
        {
            byte index = 0;
            foreach (var item in _finalMacros)
            {
                if (address == item.StartAddress)
                {
                    index = (byte)item.MacroId;
                    break;
                }
            }
            return index;
        }

        /// <summary>
        /// Same search as above, but over a list the caller passes in, for example the list from
        /// ReadMemorryMacros.
        /// </summary>
        public byte MacroAdreesToIndex(short address, List<HyFwMarco> macroList)
        {
            byte index = 0;
            foreach (var item in macroList)
            {
                if (address == item.StartAddress)
                {
                    index = (byte)item.MacroId;
                    break;
                }
            }
            return index;
        }

        /// <summary>
        /// Returns an empty string when no macro in _finalMacros starts at address.
        /// </summary>
        public string MacroAdreesToName(short address)
        {
            string result = "";
            foreach (var item in _finalMacros)
            {
                if (address == item.StartAddress)
                {
                    result = item.Name;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Returns 0 when the id is not found. A real start address is always at least 1, because
        /// WelverenMacroToHyMacro adds one unit for the head.
        /// </summary>
        public int MacroIndexToAddress(int id)
        {
            int result = 0;
            foreach (var item in _finalMacros)
            {
                if (id == item.MacroId)
                {
                    result = item.StartAddress;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Only the first macro with a matching id is used. The result stays false when no match
        /// exists or before SaveMacros has filled _finalMacros.
        /// </summary>
        public bool SetKeyFunctionToMacro(byte usageId, short macroId)
        {
            bool result = false;
            foreach (var item in _finalMacros)
            {
                if (macroId == item.MacroId)
                {
                    // The same usage id is sent three times, each with a function code and a
                    // value: 6 with code 0x08, the macro start address with 0x11, and the macro
                    // length with 0x12. Nothing is sent if no macro with that id is in
                    // _finalMacros.
                    byte[] usageIndex = new byte[] { usageId, usageId, usageId };
                    byte[] fcoeds = new byte[] { 0x08, 0x11, 0x12 };
                    short[] datas = new short[3] { 6, (short)item.StartAddress, item.MacroLen };
                    result = HidDevice.SetSingleKey(usageIndex, fcoeds, datas);
                    break;
                }
            }
            return result;
        }

        #endregion

        #endregion

        #region HyDevice Action

        #region HyDevice UTILLITY
        public override void SetDeviceMode(DeviceMode mode)
        {
        }

        public override void GetDeviceMode(ref byte mode)
        {
        }


        /// <summary>
        /// Get the lowest level of battery value
        /// </summary>
        public virtual byte LowLevel { get { return 20; } }
        #endregion

        public byte BatteryLevel { get; set; } = 0;
        public byte BatteryStatus { get; set; } = 0;

        #region TransformWelverenMacroData2HyMacroData
        /// <summary>
        /// Reads the delay event that follows a key or mouse event. 0x0A carries a 1-byte delay,
        /// 0x0B carries 2 bytes, 0x0C carries 3 bytes, and 0x0D takes 200. With no delay event the
        /// value is 10. id is moved past both events, and pos always grows by 4. A delay is held
        /// within the 12 bits GetComboData packs (at most 0xFFF).
        /// </summary>
        private short CheckMacroDelay(short newData, byte[] orgData, ref int pos, ref int id)
        {
            int size = orgData.Length;
            if ((id + 2) < size)
            {
                if (orgData[id + 2] == 0x0A)
                {
                    newData = orgData[id + 3];
                    pos += 4;
                    id = id + 4;
                }
                else if (orgData[id + 2] == 0x0B)
                {
                    int delayTemp = ((orgData[id + 3] << 8) | orgData[id + 4]);
                    // The two delay bytes are big-endian. Example: 0B 13 88 gives 5000, which is
                    // capped to 4095.
                    newData = (short)Math.Min(delayTemp, 0xFFF);
                    pos += 4;
                    id = id + 5;
                }
                else if (orgData[id + 2] == 0x0C)
                {
                    // Three big-endian bytes, for example 0C 01 00 00, give 65536, which is also
                    // capped to 4095.
                    int delayTemp = ((orgData[id + 3] << 16) | orgData[id + 4] << 8 | (orgData[id + 5]));
                    newData = (short)Math.Min(delayTemp, 0xFFF);
                    pos += 4;
                    id = id + 6;
                }
                else if (orgData[id + 2] == 0x0D)
                {
                    int delayTemp = 200;
                    newData = (short)(((byte)(delayTemp & 0xFF)) | ((byte)((delayTemp >> 8) & 0xFF)));
                    pos += 4;
                    id = id + 7;
                }
                else
                {
                    newData = 10;
                    pos += 4;
                    id += 2;
                }
            }
            else
            {
                pos += 4;
                id += 2;
            }
            return newData;
        }
        /// <summary>
        /// Conver macro data.
        /// </summary>
        /// <param name="orgData">source macro data</param>
        /// <returns>macro data for the device</returns>
        public List<HyMacroInfo> WelverenMacroData2HyMacroData(byte[] orgData)
        {
            List<HyMacroInfo> result = new List<HyMacroInfo>();

            //set default delay
            if ((orgData == null) || (orgData.Length == 0))
            {
                return null;
            }

            if ((orgData.Length == 1) && (orgData[0] == 0))
            {
                return null;
            }
            HyMacroInfo macroInfo;
            int daValuePos = 0;
            int orgLen = orgData.Length;
            // Mouse releases reuse the last pressed button code, which starts at 0. A release
            // before any press therefore gets code 0.
            short lastMouseData = 0;
            for (int i = 0; i < orgLen;)
            {
                macroInfo = new HyMacroInfo();
                if (orgData[i] == 0)
                {
                    break;
                }
                
                else if (orgData[i] == 0x01)
                {
                    //mouse
                    macroInfo.KeyFlag = (byte)((orgData[i + 1] == 0x00) ? 0x08 : 0x01);
                    if (orgData[i + 1] == 0)
                    {
                        macroInfo.KeyCode = lastMouseData;
                    }
                    else if (orgData[i + 1] == 1)
                    {
                        macroInfo.KeyCode = lastMouseData = (short)HID_MOUSE_BT_LEFT;
                    }
                    else if (orgData[i + 1] == 2)
                    {
                        macroInfo.KeyCode = lastMouseData = (short)HID_MOUSE_BT_RIGHT;
                    }
                    else if (orgData[i + 1] == 4)
                    {
                        macroInfo.KeyCode = lastMouseData = (short)HID_MOUSE_BT_MIDDLE;
                    }
                    else if (orgData[i + 1] == 16)
                    {
                        macroInfo.KeyCode = lastMouseData = (short)HID_MOUSE_BT_BACK;
                    }
                    else if (orgData[i + 1] == 8)
                    {
                        macroInfo.KeyCode = lastMouseData = (short)HID_MOUSE_BT_FORWARD;
                    }
                    macroInfo.DelayValue = CheckMacroDelay(macroInfo.DelayValue, orgData, ref daValuePos, ref i);
                }
                else if (orgData[i] == 0x04)
                {
                    //key
                    macroInfo.KeyFlag = 0x01;
                    macroInfo.KeyCode = orgData[i + 1];
                    macroInfo.DelayValue = CheckMacroDelay(macroInfo.DelayValue, orgData, ref daValuePos, ref i);
                }
                else if (orgData[i] == 0x05)
                {
                    //key
                    macroInfo.KeyFlag = 0x08;
                    macroInfo.KeyCode = orgData[i + 1];
                    macroInfo.DelayValue = CheckMacroDelay(macroInfo.DelayValue, orgData, ref daValuePos, ref i);
                }
                else if (orgData[i] == 0x0F || orgData[i] == 0x10)
                {
                    // These events are skipped, but an empty entry is still added to the result
                    // for each one.
                    i += 2;
                }
                else if (orgData[i] == 0x02)
                {
                    //wheel
                    macroInfo.KeyCode = (orgData[i + 1] == 0xFF) ? ((short)HID_MOUSE_BT_ZVR) : ((short)HID_MOUSE_BT_ZVL);
                    macroInfo.DelayValue = CheckMacroDelay(macroInfo.DelayValue, orgData, ref daValuePos, ref i);
                }
                else
                {
                    // Events not handled above are skipped by their fixed size, and an empty entry
                    // is still added for each.
                    switch ((EventIndex)orgData[i])
                    {
                        case EventIndex.BUTTON:
                            i += 2;
                            break;
                        case EventIndex.WHEEL:
                            i += 2;
                            break;
                        case EventIndex.CURSOR:
                            //move or cursor
                            i += 5;
                            break;
                        case EventIndex.POWER_MAKE:
                            i += 2;
                            break;
                        case EventIndex.POWER_BREAK:
                            i += 2;
                            break;
                        case EventIndex.MEDIA_MAKE:
                            i += 2;
                            break;
                        case EventIndex.MEDIA_BREAK:
                            i += 2;
                            break;
                        case EventIndex.DELAY_1:
                            i += 2;
                            break;
                        case EventIndex.DELAY_2:
                            i += 3;
                            break;
                        case EventIndex.DELAY_3:
                            i += 4;
                            break;
                        case EventIndex.DELAY_RND:
                            i += 5;
                            break;
                        case EventIndex.DIGITIZER:
                            i += 6;
                            break;
                        default:
                            i++;
                            break;
                    }
                }

                // Every pass adds an entry, including the skipped event types, so the entry count,
                // and with it MacroLen, counts every event processed.
                macroInfo.GetComboData();
                result.Add(macroInfo);
            }

            return result;
        }

        #endregion

        #region Save and Get TRAVEL PROFILE
        /// <summary>
        /// A failed XML save is only logged, and the caller gets no result.
        /// </summary>
        public void SaveTravelProfile(HyTravelProfile hyTravelProfile, string path)
        {
            if (!XmlHelper.SaveObjectAsXml(hyTravelProfile, path))
            {
                DeviceBase.DebugString("XXXXX_Save Travel XML Failed!!!!!");
            }
        }

        /// <summary>
        /// Returns null when the file is missing. Otherwise the result of XmlHelper.DecodeXml is
        /// returned as is.
        /// </summary>
        public HyTravelProfile DecodeTravelProfile(string path)
        {
            if (!File.Exists(path))
            {
                DeviceBase.DebugString("XXXXX_Read Travel XML Failed!!!!!");
                return null;
            }
            return XmlHelper.DecodeXml<HyTravelProfile>(path);
        }

        /// <summary>
        /// Falls back to a new default profile when TravelProfile.xml does not exist in
        /// profileDirectory. That folder is set by CreateDataDirectory, which must run first.
        /// </summary>
        public void GetTravelProfile(out HyTravelProfile travelProfile)
        {
            travelProfile = new HyTravelProfile();
            string filePath = string.Format("{0}\\TravelProfile.{1}", profileDirectory, "xml");
            if (File.Exists(filePath))
            {
                travelProfile = DecodeTravelProfile(filePath);
                HighPrecisionTimer.Delay2(1);
            }
        }

        /// <summary>
        /// Writes HyTravelProfileParam to the same TravelProfile.xml path that GetTravelProfile
        /// reads.
        /// </summary>
        public void SaveTravelProfile()
        {
            string filePath = string.Format("{0}\\TravelProfile.{1}", profileDirectory, "xml");
            SaveTravelProfile(HyTravelProfileParam, filePath);
            HighPrecisionTimer.Delay2(1);
        }
        #endregion

        #region TRAVEL READ AND WRITE

        public virtual void ResetTravel()
        {

        }

        public virtual void SaveTravelProfile2Device()
        {

        }

        /// <summary>
        /// Eight 4-byte color entries. The last entry is all zero, so IsErrorColorList counts only
        /// one zero entry here and accepts this default list.
        /// </summary>
        public static List<byte> DefaultColorList = new List<byte>(32) { 0x00, 0x00, 0xFF, 0xFF, 0x31, 0xc9, 0xfb, 0xFF,
                                        0x00, 0x7F, 0x7F, 0xFF, 0xFF, 0x00, 0x00, 0xFF,
                                        0x7F, 0x00, 0x7F, 0xFF, 0x7F, 0x7F, 0x00, 0xFF,
                                        0x55, 0x55, 0x55, 0xFF, 0x00, 0x00, 0x00, 0x00, };
        #endregion
        #endregion

    }
}
