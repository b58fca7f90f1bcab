/*
 * Drives one Togran-firmware HID keyboard or mouse over its USB link. It reads the serial number
 * and firmware version, keeps profiles in step between device memory and per-device files on disk,
 * and pushes key assignments, LED effects and macros. It also reads and writes per-key travel
 * settings. The three-argument constructor runs Initialize, which sets HidDevice, SerialNumber and
 * _isSNReady; CreateDataDirectory then depends on those and sets the folders and Ini that
 * GetProfiles, ProfileSelectedChangedFunc and SaveMacros later read. Which commands and value
 * widths are used is decided at run time by testing the interfaces the concrete instance
 * implements: ITgTravel works with byte travel values, ITgTravelV2 and ITgTravelV3 with ushort
 * ones. Travel state lives in one TgTravelInformation object; ReadTravelInformation rebuilds it
 * from the device and the batch setters update it after each successful write, while Free saves
 * profiles and macros before closing the link.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Media.Imaging;
using UsbHidDevice;
#pragma warning disable 1591

namespace BelteTor
{
    /// <summary>
    /// Togran设备
    /// </summary>
    public class TgDeviceBase : DeviceBase
    {
        /// <summary>
        /// 最大按键数量
        /// </summary>
        protected const int MAX_KEY = 256;
        /// <summary>
        /// Key的数量
        /// </summary>
        uint _keyButtonCount;
        /// <summary>
        /// 最大区域个数
        /// </summary>
        protected const int MAX_REGION = 256;
        /// <summary>
        /// 默认失败重试次数
        /// </summary>
        protected const int RETRY_TIME = 10;
        /// <summary>
        /// SN初始化
        /// </summary>
        bool _isSNReady = false;
        /// <summary>
        /// Hid设备接口
        /// </summary>
        public TgUsbHidDevice HidDevice;
        /// <summary>
        /// 行程图元
        /// </summary>
        BitmapImage _imgTravel;
        /// <summary>
        /// 行程参数
        /// </summary>
        TgTravelInformation _tgTravelInformation;
        /// <summary>
        /// 最大TRIGGER个数
        /// </summary>
        private const int MAX_MA_FUNC_COUNT = 8;
        /// <summary>
        /// 最大SINGLE个数
        /// </summary>
        private const int MAX_MA_SINGLE_COUNT = 8;
        /// <summary>
        /// 最大RT个数
        /// </summary>
        private const int MAX_MA_RT_COUNT = 8;
        /// <summary>
        /// 最大GLOBAL个数
        /// </summary>
        private const int MAX_MA_GLOBAL_COUNT = 57;
        /// <summary>
        /// SOCD最大单次个数
        /// </summary>
        public const int SOCD_MAX_LEN = 27;
        /// <summary>
        /// 至臻最大RT个数
        /// </summary>
        private const int MAX_SHORT_RT_COUNT = 6;
        /// <summary>
        /// 至臻最大SINGLE个数
        /// </summary>
        private const int MAX_SHORT_SINGLE_COUNT = 14;
        /// <summary>
        /// 按键ID列表
        /// </summary>
        byte[] _keyButtonIdList = new byte[MAX_KEY];
        /// <summary>
        /// 虚拟按键列表
        /// </summary>
        bool[] _isVirtual = new bool[MAX_KEY];
        /// <summary>
        /// Per-key-slot flags sized to MAX_KEY, like _keyButtonIdList and _isVirtual, so an index
        /// is a key slot from 0 to 255; this class only hands the array out through KeyFnState.
        /// </summary>
        bool[] _keyFnState = new bool[MAX_KEY];
        public bool IsWaveDirectionAdjust = true;
        /// <summary>
        /// 清除状态
        /// </summary>
        bool[] _isPressed= new bool[MAX_KEY];

        /// <summary>
        /// Leaves HidDevice null and reads nothing from hardware; only the three-argument
        /// constructor runs Initialize. Members that call HidDevice without a null check, such as
        /// GetProfiles, SaveProfiles and ResetProfile, throw NullReferenceException on an instance
        /// built this way.
        /// </summary>
        public TgDeviceBase()
        {
            FwType = FirmwareType.Togran;
        }
        /// <summary>
        /// Passes the ids to the base class but, like the parameterless constructor, opens no link
        /// and leaves HidDevice null.
        /// </summary>
        public TgDeviceBase(ushort vid, ushort pid)
            : base(vid, pid)
        {
            FwType = FirmwareType.Togran;
        }
        /// <summary>
        /// Runs Initialize inside the constructor. Every virtual member Initialize reads (ReportId,
        /// SetCounts, BusyGetCounts, CmdDelay, the InitTgTravelInformation methods,
        /// IsSupportDeviceColor) therefore executes a subclass override before that subclass's own
        /// constructor body has run. Such overrides must return constants or use only fields set by
        /// field initializers.
        /// </summary>
        public TgDeviceBase(ushort vid, ushort pid, object deviceObject)
            : base(vid, pid, deviceObject)
        {
            Initialize(deviceObject);
        }

        /// <summary>
        /// 按键数量
        /// </summary>
        public uint KeyButtonCount
        {
            get { return _keyButtonCount; }
            set { _keyButtonCount = value; }
        }
        /// <summary>
        /// 按键ID
        /// </summary>
        public byte[] KeyButtonIdList
        {
            // The getter returns the live array rather than a copy, and the setter installs the
            // caller's array as is. Writes through either side change this device's key id table;
            // IsVirtual, KeyFnState and IsPressed behave the same way.
            get { return _keyButtonIdList; }
            set { _keyButtonIdList = value; }
        }
     
        /// <summary>
        /// 虚拟按键列表
        /// </summary>
        public bool[] IsVirtual
        {
            get { return _isVirtual; }
            set { _isVirtual = value; }
        }

        public bool[] KeyFnState
        {
            get { return _keyFnState; }
            set { _keyFnState = value; }
        }


        public bool[] IsPressed
        {
            get { return _isPressed; }
            set { _isPressed = value; }
        }

        /// <summary>
        /// ReportId默认为0
        /// </summary>
        public virtual int ReportId
        {
            // Copied once into HidDevice.ReportId during Initialize, so a subclass override fixes
            // the report id for the whole session.
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// 设置重试次数默认为1
        /// </summary>
        public virtual int SetCounts
        {
            // Used only on IDongle devices, where Initialize passes it together with BusyGetCounts
            // and CmdDelay to InitHidUsbController.
            get
            {
                return 1;
            }
        }

        /// <summary>
        /// 忙碌状态重试次数
        /// </summary>
        public virtual int BusyGetCounts
        {
            get
            {
                return 30;
            }
        }
        /// <summary>
        /// 行程图片
        /// </summary>
        public BitmapImage ImgTravel
        {
            get
            {
                return _imgTravel;
            }
            set
            {
                _imgTravel = value;
            }
        }
        /// <summary>
        /// 命令延迟为0
        /// </summary>
        public virtual int CmdDelay
        {
            // Handed to InitHidUsbController on dongles and on devices without IWireless. A device
            // that implements IWireless but not IDongle skips controller setup and never uses this
            // delay.
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// 初始化Togran设备
        /// </summary>
        /// <param name="deviceObject">通讯设备接口</param>
        private void Initialize(object deviceObject)
        {
            FwType = FirmwareType.Togran;
            // deviceObject must be a TgUsbHidDevice. For any other type the as-cast yields null
            // and the next line throws NullReferenceException before anything else is set up.
            HidDevice = deviceObject as TgUsbHidDevice;
            HidDevice.ReportId = this.ReportId;
            HidDevice.IsCheckCRC = (this is ICheckCRC) ? true : false;
            // Controller setup depends on the link type. IDongle is tested first and gets retry
            // and busy counts plus the delay; a device without IWireless gets the delay alone; a
            // wireless device that is not a dongle gets no setup call.
            if (this is IDongle)
            {
                HidDevice.InitHidUsbController(this.SetCounts, this.BusyGetCounts, this.CmdDelay);
            }
            else if (!(this is IWireless))
            {
                HidDevice.InitHidUsbController(this.CmdDelay);
            }

            //行程管理工具
            if (this is ITgTravel)
                _tgTravelInformation = InitTgTravelInformation();
            else if (this is ITgTravelV2)
                _tgTravelInformation = InitTgTravelInformationV2();
            else if (this is ITgTravelV3)
                _tgTravelInformation = InitTgTravelInformationV3();

            // The travel chain just before this point tests ITgTravel, then ITgTravelV2, then
            // ITgTravelV3, so the first match picks the ranges; a device with none of them keeps a
            // null _tgTravelInformation. SerialNumber is cleared first so that a failed read
            // leaves it empty rather than holding an earlier value.
            SerialNumber = "";
            byte[] serialIdx = new byte[128];

            //初始化序列号
            _isSNReady = false;
            // Tries GetSN up to four times. Each failure sleeps 500 ms and bumps times_retry, and
            // the loop ends once times_retry reaches 4, so a device that never answers costs about
            // two seconds here. A success breaks out at once.
            int times_retry = 0;
            do
            {
                _isSNReady = HidDevice.GetSN(ref serialIdx);
                if (!_isSNReady)
                {
                    System.Threading.Thread.Sleep(500);
                    times_retry++;
                }
                else
                {
                    break;
                }

            } while (times_retry <= 3);
            // Without a serial number the firmware version is not read either, FwVersion keeps its
            // prior value, and _isSNReady stays false. CreateDataDirectory then skips all
            // directory setup and returns false.
            if (_isSNReady)
            {
                bool name_valid = false;
                // A first byte of 0xFF is not decoded: name_valid stays false and a generated
                // serial replaces it.
                if (serialIdx[0] != 0xFF)
                {
                    // Counts bytes up to the first zero, so the buffer is read as a
                    // zero-terminated ASCII string. A buffer with no zero in its 128 bytes yields
                    // a 128-character serial.
                    int sn_length = 0;
                    for (int i = 0; i < 128; i++)
                    {
                        if (serialIdx[i] == 0)
                        {
                            break;
                        }
                        sn_length++;
                    }
                    SerialNumber = string.Format("{0}", UnicodeEncoding.ASCII.GetString(serialIdx, 0, sn_length));
                    // Accepts only one or more ASCII letters or digits. An empty string, or one
                    // with a space or a dash such as AB-12, fails and leads to a generated serial.
                    name_valid = Regex.IsMatch(SerialNumber, @"^[A-Za-z0-9]+$");
                }

                if (!name_valid)
                {
                    // Builds a 16-character upper-case hex serial from the clock: four digits of
                    // millisecond, then two each for second, minute, hour, day, month and year
                    // minus 2000. For example, millisecond 123 and second 9 start it with 007B09.
                    // The result is then written to the device with SetSN.
                    SerialNumber = string.Format("{0:X4}{1:X2}{2:X2}{3:X2}{4:X2}{5:X2}{6:X2}", DateTime.Now.Millisecond, DateTime.Now.Second, DateTime.Now.Minute, DateTime.Now.Hour, DateTime.Now.Day, DateTime.Now.Month, DateTime.Now.Year - 2000);
                    HidDevice.SetSN(UnicodeEncoding.ASCII.GetBytes(SerialNumber));
                }


                byte[] fw_version = new byte[8];
                // name_valid is reused to hold the version read result; FwVersion is updated only
                // when that read succeeds.
                name_valid = HidDevice.GetFirmwareVer(ref fw_version);
                if (name_valid)
                {
                    // Packs the first three version bytes big-endian into one int: bytes 1, 2, 3
                    // give 0x010203, which is 66051. The other five bytes of the buffer are
                    // ignored.
                    FwVersion = fw_version[0] << 16 | fw_version[1] << 8 | fw_version[2];
                }

                bool suppport = this.IsSupportDeviceColor;
            }
            else
            {
                // The failure is only logged; the constructor still completes without throwing.
                DeviceBase.DebugString(string.Format("XXXXXXXXX Get SN Fail!!! Device={0}", this));
            }
        }

        /// <summary>
        /// 是否新创建的目录
        /// </summary>
        /// <param name="homeDirectiory">创建目录</param>
        public override bool CreateDataDirectory(string homeDirectiory)
        {
            // All directory and Ini setup needs the serial number read in Initialize. Without it
            // nothing is created, dataDirectory and Ini keep their previous values, and the method
            // returns false.
            if (HidDevice != null && _isSNReady)
            {
                string serial = "";
                // An empty serial is replaced by a generated one in the same clock-based format
                // Initialize uses, and it is written to the device before being used for the
                // folder name.
                if (SerialNumber.CompareTo("") != 0)
                {
                    // The folder name is the serial followed by the product id as four hex digits.
                    // Serial ABC123 with Pid 0x1A2B gives ABC1231A2B, so two products with the
                    // same serial still get separate folders.
                    serial = string.Format("{0}{1:X4}", SerialNumber, Pid);
                }
                else
                {
                    SerialNumber = string.Format("{0:X4}{1:X2}{2:X2}{3:X2}{4:X2}{5:X2}{6:X2}", DateTime.Now.Millisecond, DateTime.Now.Second, DateTime.Now.Minute, DateTime.Now.Hour, DateTime.Now.Day, DateTime.Now.Month, DateTime.Now.Year - 2000);
                    HidDevice.SetSN(UnicodeEncoding.ASCII.GetBytes(SerialNumber));
                    serial = string.Format("{0}{1:X4}", SerialNumber, Pid);
                }
                // Layout under homeDirectiory: the per-device folder holds a Profile folder and
                // config.dat, while the Macro folder sits directly under homeDirectiory and is
                // shared by every device using the same home. Each folder is created only if
                // missing, so repeat calls leave existing folders and files as they are.
                dataDirectory = string.Format(@"{0}\{1}", homeDirectiory, serial);
                if (!Directory.Exists(dataDirectory))
                {
                    Directory.CreateDirectory(dataDirectory);
                }
                profileDirectory = string.Format(@"{0}\Profile", dataDirectory);
                if (!Directory.Exists(profileDirectory))
                {
                    Directory.CreateDirectory(profileDirectory);
                }
                macroDirectory = string.Format("{0}\\Macro", homeDirectiory);
                if (!Directory.Exists(macroDirectory))
                {
                    Directory.CreateDirectory(macroDirectory);
                }
                configFilePath = string.Format(@"{0}\config.dat", dataDirectory);
                // Ini is bound to this device's config.dat here. GetProfiles, GetProfiles_Backup
                // and ProfileSelectedChangedFunc read and write the selected profile index through
                // it, so they need this method to have run first.
                Ini = new CaldeLor.CIniFileHandler(configFilePath);


                // Sensor devices get their own directories from SensorInterface, keyed by Vid and
                // Pid rather than by serial number.
                if (IsSupportSensor)
                {
                    SensorInterface.CreateDataDirecty<ISensor>(this as ISensor, homeDirectiory, Vid, Pid);
                }
            }
            return _isSNReady;
        }
        /// <summary>
        /// 重置单个配置文件
        /// </summary>
        /// <param name="profileId">配置文件ID</param>
        public override bool ResetProfile(byte profileId)
        {
            // For travel-capable devices the device reset result is overwritten, so for them the
            // return value reflects only ResetTravelProfile.
            bool result = HidDevice.SetProfileReset(profileId);
            if (this is ITgTravel || this is ITgTravelV2 || this is ITgTravelV3)
            {
                result = ResetTravelProfile();
            }
            return result;
        }
        /// <summary>
        /// 通知重置单个配置文件
        /// </summary>
        /// <param name="profileId">配置文件ID</param>
        public override bool NoticeResetProfile(byte profileId)
        {
            // The base version reports success without contacting the device.
            return true;
        }
        /// <summary>
        /// 获取设备硬件信息
        /// </summary>
        public override bool GetHardWare()
        {
            // The base version reads nothing and reports failure. CopyHardWare forwards to it, so
            // copying hardware settings from another device also fails unless a subclass overrides
            // GetHardWare.
            return false;
        }
        /// <summary>
        /// 添加虚拟按键
        /// </summary>
        public virtual void AddVirtualKey()
        {
        }

        public override bool CopyHardWare(DeviceBase device)
        {
            return GetHardWare();
        }

        /// <summary>
        /// 获取FN状态
        /// </summary>
        public bool GetKeyFnStatus(ref byte status)
        {
            return HidDevice.GetKeyFnStatus(ref status);
        }
        /// <summary>
        /// 设置FN状态
        /// </summary>
        public bool SetKeyFnStatus(byte status)
        {
            return HidDevice.SetKeyFnStatus(status);
        }

        /// <summary>
        /// 关闭设备通讯接口
        /// </summary>
        public override void CloseDevice()
        {
            // When IsWirelessDevice is true the link is left open; otherwise it is freed and its
            // handle closed.
            if (HidDevice != null && IsWirelessDevice == false)
            {
                HidDevice.Free();
                HidDevice.CloseDeviceHandle();
            }
        }
        /// <summary>
        /// 关闭设备
        /// </summary>
        public override void Free()
        {
            // Order matters: releasing the Fn lock, switching back to normal mode and both saves
            // all talk to the device, so CloseDevice must come last. SaveProfiles calls HidDevice
            // without a null check, so Free expects an initialised device.
            UnlokFnKey();

            SetDeviceMode(DeviceMode.Normal);
            SaveProfiles();
            SaveMacros();
            CloseDevice();
        }

        public uint GetProfileIdList(out byte[] id_list)
        {
            // The buffer holds up to MAX_KEY (256) ids, but a count above 40 is treated as a bad
            // read. A modal message box reports it and the list is read once more, and the second
            // count is returned without any further check.
            id_list = new byte[MAX_KEY];
            uint VALUE = HidDevice.GetProfileIdList(ref id_list, MAX_KEY);
            if (VALUE > 40)
            {
                MessageBox.Show(string.Format("Get_Profile_Id_List Error, count={0}", VALUE));
                VALUE = 1;
                id_list[0] = 1;
                VALUE = HidDevice.GetProfileIdList(ref id_list, MAX_KEY);
            }
            return VALUE;
        }

        /// <summary>
        /// Builds ObscProfiles from disk files and fills gaps from device memory. For each profile
        /// id the device lists, a disk profile with that ProfileId and the expected button counts
        /// is reused; otherwise the profile is read from the device and saved to disk, and the disk
        /// set is reloaded. Any profile that cannot be read aborts the whole load with false. It
        /// then restores the selected index from Ini, makes the device's active slot match it,
        /// syncs Win/Mac state on keyboards, renumbers IDs and reads travel settings.
        /// </summary>
        public override bool GetProfiles()
        {
            #region
            bool result = false;
            byte[] id_list;
            int id_count = (int)this.GetProfileIdList(out id_list);
            if (id_count == 0)
            {
                return false;
            }
            // sel_profile receives the device's active slot; it is compared with the chosen
            // profile further down to avoid a needless SetProfileActive.
            byte sel_profile = 1;
            result = HidDevice.GetProfileActive(ref sel_profile);
            if (!result)
            {
                return false;
            }
            // Disk profiles are loaded into _obscProfiles before any device read, so when every
            // listed id has a usable disk file no profile data is read from the device.
            GetHardDiskProfile(out _obscProfiles);
            bool new_backup = false;
            for (int j = 0; j < id_count; j++)
            {
                ProfileBase profile_backup = null;
                foreach (ProfileBase profile in _obscProfiles)
                {
                    if (profile.ProfileId == id_list[j])
                    {
                        // A disk profile whose ButtonsParam or FnButtonsParam count differs from
                        // ProfileDefalut is ignored and profile_backup stays null. A file saved
                        // for a different key layout is therefore replaced by a fresh read from
                        // the device.
                        if (profile.ButtonsParam.Count != ProfileDefalut.ButtonsParam.Count ||
                             profile.FnButtonsParam.Count != ProfileDefalut.FnButtonsParam.Count)
                        {
                            break;
                        }
                        else
                        {
                            profile_backup = profile;
                            break;
                        }
                    }
                }
                if (profile_backup == null)
                {
                    int index = 0;
                    do
                    {
                        // Passes the list position j, not id_list[j], as the profile selector, and
                        // makes at most two attempts. A failed read returns false with a null
                        // profile; the && short-circuits before ButtonsParam is touched, so the
                        // null is never dereferenced.
                        result = GetMemorryProfile(j, out profile_backup);
                        result = result && profile_backup.ButtonsParam.Count == ProfileDefalut.ButtonsParam.Count &&
                                            profile_backup.FnButtonsParam.Count == ProfileDefalut.FnButtonsParam.Count;
                        if (result)
                        {
                            break;
                        }
                        index++;
                    }
                    while (index < 2);

                    // One unreadable profile ends the loop, and the false result makes the method
                    // return false below, even if other profiles loaded.
                    if (!result)
                    {
                        break;
                    }
                    else
                    {
                        // The device copy is saved to disk under index j. new_backup forces the
                        // disk set to be reloaded afterwards so that _obscProfiles includes it.
                        BackupHarddiskProfile(j, profile_backup);
                        new_backup = true;
                    }
                }
            }
            if (!result)
            {
                return false;
            }
            if (new_backup)
            {
                GetHardDiskProfile(out _obscProfiles);
            }

            if (_obscProfiles.Count == 0)
            {
                return false;
            }
            // ObscProfileBackup is a separate clone taken after all loading. Later edits to
            // ObscProfiles can be compared against it, and SetFunctionBackup restores key
            // assignments from it.
            ObscProfileBackup = Clone(ObscProfiles);

            // The Ini value is matched against each profile's ID, not used as a list position. A
            // missing key reads as 0, and Convert.ToInt32 throws FormatException on a non-numeric
            // value.
            int id = Convert.ToInt32(Ini.GetValue("Profile", "ID", "0"));

            _sel_profile_id = id;
            _proactiveSelProfileId = id;
            ProfileBase profile_selected = null;
            foreach (ProfileBase profilex in ObscProfiles)
            {
                if (profilex.ID == id)
                {
                    profile_selected = profilex;
                    break;
                }
            }
            // An ID not present in the list falls back to the first profile; ObscProfiles has at
            // least one entry here because of the Count check above.
            if (profile_selected == null)
            {
                id = 0;
                profile_selected = ObscProfiles[0];
            }

            // A profile whose ProfileId is 0 is treated as device slot 1, matching SaveProfiles:
            // when the device already reports slot 1 and the chosen ProfileId is 0, nothing is
            // sent. Otherwise SetProfileActive runs only when the slots differ; for example,
            // device slot 2 with a chosen ProfileId of 3 sends 3.
            if (sel_profile != 1 || profile_selected.ProfileId != 0)
            {
                if (sel_profile != profile_selected.ProfileId)
                {
                    HidDevice.SetProfileActive(profile_selected.ProfileId);
                }
            }
            // Assigned again because the fallback above may have changed id to 0.
            _sel_profile_id = id;
            _proactiveSelProfileId = id;

            // On keyboards with Win lock support, the device's current Win lock and Mac mode are
            // read into the keyboard object. Every profile whose IsMacMode disagrees is rewritten
            // through SetWinMacStatus on a clone and then copied back with Copy, so the profile
            // objects already in the list are kept.
            if (this is TgKeyboard)
            {
                TgKeyboard device_keyboard = this as TgKeyboard;
                if (device_keyboard != null && device_keyboard.IsSuportWinLock)
                {
                    bool is_winLock = false;
                    bool is_MacMode = false;
                    if (device_keyboard.IsSuportWinLock)
                    {
                        device_keyboard.GetWinMacStatus(ref is_winLock, ref is_MacMode);
                    }
                    device_keyboard.IsWinLock = is_winLock;
                    device_keyboard.IsMacMode = is_MacMode;

                    bool isUpdate = false;
                    int count = ObscProfiles.Count;
                    for (int jj = 0; jj < count; jj++)
                    {
                        ProfileBase profileTemp = Clone(ObscProfiles[jj]);
                        if (profileTemp != null && device_keyboard.IsMacMode != profileTemp.IsMacMode)
                        {
                            device_keyboard.SetWinMacStatus(device_keyboard.IsWinLock, device_keyboard.IsMacMode, ref profileTemp);
                            ObscProfiles[jj].Copy(profileTemp);
                            isUpdate = true;
                        }
                    }
                    // The backup is cloned again only if some profile changed, so that it also
                    // carries the corrected Mac mode.
                    if (isUpdate)
                    {
                        ObscProfileBackup = Clone(ObscProfiles);
                    }
                }
            }
            #endregion

            #region 刷新Text和Macro关联key的方法信息（后期在配置文件中实现，这里是为了兼容已保存的配置文件）
            CheckTextFunction();
            CheckMacroFunction();
            #endregion

            ObservableCollection<ProfileInfomation> profileInfo = new ObservableCollection<ProfileInfomation>();
            // ID is reset to the list position for every profile, so after loading ID and index
            // agree and the ProfileInfomation entries carry the same numbering.
            for (int i = 0; i < ObscProfiles.Count; i++)
            {
                ObscProfiles[i].ID = i;
                ProfileInfomation item = new ProfileInfomation(i, ObscProfiles[i].ProfileId, ObscProfiles[i].Name);
                profileInfo.Add(item);
            }

            ObscProfileInfo = profileInfo;

            // Travel settings are read last, after profiles, and the return value does not depend
            // on whether that read succeeded.
            if (this is ITgTravel || this is ITgTravelV2 || this is ITgTravelV3)
            {
                ReadTravelInformation();
            }

            return result;
        }
        #region Backup
        /// <summary>
        /// 获取所有的配置文件
        /// </summary>
        public bool GetProfiles_Backup()
        {
            #region
            // Alternative load that starts from device memory instead of disk. Device profiles
            // come first; a disk profile with the same ProfileId overwrites its device copy and is
            // marked IsOnBoard; disk-only profiles are appended with IsOnBoard false. After
            // sel_profile is activated, all disk files are rewritten from the merged list.
            ObservableCollection<ProfileBase> memProfiles;
            GetMemorryProfiles(out memProfiles);
            // An empty result is retried once before the method gives up with false.
            if (memProfiles.Count == 0)
            {
                DebugString(string.Format("<iiiii> Get Memorry Profile Fail!, device={0}, retry...", this));
                GetMemorryProfiles(out memProfiles);
            }
            if (memProfiles.Count == 0)
            {
                DebugString(string.Format("<!!!!!> Get Memorry Profile Fail!, device={0}", this));
                return false;
            }

            ObservableCollection<ProfileBase> hddProfiles;
            GetHardDiskProfile(out hddProfiles);
            // ObscProfiles is cleared and refilled with the same objects as memProfiles, so the
            // Copy calls below change those shared instances.
            ObscProfiles.Clear();
            foreach (ProfileBase profileTem in memProfiles)
            {
                ObscProfiles.Add(profileTem);
            }
            // Matching is by ProfileId, and indexMataire tracks the position in memProfiles. That
            // position equals the position in ObscProfiles because the device profiles were added
            // first and in the same order.
            if (hddProfiles.Count != 0)
            {
                foreach (ProfileBase profileHDD in hddProfiles)
                {
                    bool isMatch = false;
                    int indexMataire = 0;
                    foreach (ProfileBase profileMatarise in memProfiles)
                    {
                        //以物理上载到设备上的为主持同步
                        if (profileMatarise.ProfileId == profileHDD.ProfileId)
                        {
                            isMatch = true;
                            ObscProfiles[indexMataire].Copy(profileHDD);
                            ObscProfiles[indexMataire].IsOnBoard = true;
                            break;
                        }
                        indexMataire++;
                    }
                    if (!isMatch)
                    {
                        profileHDD.IsOnBoard = false;
                        ObscProfiles.Add(profileHDD);
                    }
                }
            }
            ObscProfileBackup = Clone(ObscProfiles);

            if (this is TgKeyboard)
            {
                TgKeyboard device_keyboard = this as TgKeyboard;
                if (device_keyboard != null && device_keyboard.IsSuportWinLock)
                {
                    bool isUpdate = false;
                    int count = ObscProfiles.Count;
                    for (int jj = 0; jj < count; jj++)
                    {
                        ProfileBase profileTemp = Clone(ObscProfiles[jj]);
                        if (profileTemp != null && device_keyboard.IsMacMode != profileTemp.IsMacMode)
                        {
                            device_keyboard.SetWinMacStatus(device_keyboard.IsWinLock, device_keyboard.IsMacMode, ref profileTemp);
                            ObscProfiles[jj].Copy(profileTemp);
                            isUpdate = true;
                        }
                    }
                    if (isUpdate)
                    {
                        ObscProfileBackup = Clone(ObscProfiles);
                    }
                }
            }
            #endregion

            #region 刷新Text和Macro关联key的方法信息（后期在配置文件中实现，这里是为了兼容已保存的配置文件）
            CheckTextFunction();
            CheckMacroFunction();
            #endregion

            ObservableCollection<ProfileInfomation> profileInfo = new ObservableCollection<ProfileInfomation>();
            for (int i = 0; i < ObscProfiles.Count; i++)
            {
                ObscProfiles[i].ID = i;
                ProfileInfomation item = new ProfileInfomation(i, ObscProfiles[i].ProfileId, ObscProfiles[i].Name);
                profileInfo.Add(item);
            }

            ObscProfileInfo = profileInfo;

            var hid_result = HidDevice.SetProfileActive(sel_profile);
            if (hid_result)
            {
                int sel_profile_id = Convert.ToInt32(Ini.GetValue("Profile", "ID", "0"));
                // Here the Ini index is treated as a list position. An index past the end resets
                // the selection to 0 without syncing sensor or LED settings, while a valid index
                // pushes that profile's sensor and LED values to the device.
                if (sel_profile_id >= ObscProfiles.Count)
                {
                    this.sel_profile_id = 0;
                }
                else
                {
                    this.sel_profile_id = sel_profile_id;
                    CheckAndSetSensor(ObscProfiles[this.sel_profile_id]);
                    CheckAndSetLed(ObscProfiles[this.sel_profile_id]);
                }

                // All disk profiles are deleted and rewritten from the merged list.
                // HighPrecisionTimer.Delay2(1) spaces out the writes.
                DeleteAllHarddiskProfile(profileDirectory);
                foreach (ProfileBase profile in ObscProfiles)
                {
                    BackupHarddiskProfile(profile.ID, profile);
                    HighPrecisionTimer.Delay2(1);
                }
            }
            if (this is ITgTravel || this is ITgTravelV2 || this is ITgTravelV3)
            {
                ReadTravelInformation();
            }
            // Returns the SetProfileActive result. When it fails, disk files are left unchanged,
            // but travel information is still read.
            return hid_result;
        }
        #endregion
        /// <summary>
        /// 拷贝配置文件
        /// </summary>
        public override bool CopyProfiles(DeviceBase deviceSrc)
        {
            // Takes clones of the source device's profiles and makes a second clone as the backup.
            // Apart from reading the Win/Mac state, this method sends nothing to the device.
            ObscProfiles = Clone(deviceSrc.ObscProfiles);
            ObscProfileBackup = Clone(_obscProfiles);

            if (this is TgKeyboard)
            {
                TgKeyboard device_keyboard = this as TgKeyboard;
                if (device_keyboard != null && device_keyboard.IsSuportWinLock)
                {
                    bool is_winLock = false;
                    bool is_MacMode = false;
                    device_keyboard.GetWinMacStatus(ref is_winLock, ref is_MacMode);
                    device_keyboard.IsWinLock = is_winLock;
                    device_keyboard.IsMacMode = is_MacMode;

                    bool isUpdate = false;
                    int count = ObscProfiles.Count;
                    for (int jj = 0; jj < count; jj++)
                    {
                        ProfileBase profileTemp = Clone(ObscProfiles[jj]);
                        if (profileTemp != null && device_keyboard.IsMacMode != profileTemp.IsMacMode)
                        {
                            device_keyboard.SetWinMacStatus(device_keyboard.IsWinLock, device_keyboard.IsMacMode, ref profileTemp);
                            ObscProfiles[jj].Copy(profileTemp);
                            isUpdate = true;
                        }
                    }
                    if (isUpdate)
                    {
                        ObscProfileBackup = Clone(ObscProfiles);
                    }
                }
            }

            #region 刷新Text和Macro关联key的方法信息（后期在配置文件中实现，这里是为了兼容已保存的配置文件）

            CheckTextFunction();
            CheckMacroFunction();
            #endregion

            int temp_index = 0;
            ObservableCollection<ProfileInfomation> profileInfo = new ObservableCollection<ProfileInfomation>();
            foreach (ProfileBase item in ObscProfiles)
            {
                item.ID = temp_index;
                ProfileInfomation nameItem = new ProfileInfomation(temp_index, item.ProfileId, item.Name);
                profileInfo.Add(nameItem);
                temp_index++;
            }

            ObscProfileInfo = profileInfo;

            // The selected index is copied as is; it stays valid because the cloned list has the
            // source's length.
            this.sel_profile_id = deviceSrc.sel_profile_id;
            return true;
        }

        /// <summary>
        /// 检测和设置LED灯效
        /// </summary>
        public override bool CheckAndSetLed(ProfileBase profile)
        {
            bool result = true;
            // Makes the device's LED settings match the profile for the current sel_profile. For
            // each region the effect is read back and rewritten only if it differs, then
            // brightness likewise. The loop stops at the first failed command and returns false; a
            // non-LED device returns true without any traffic.
            if (HidDevice != null && IsLedDevice)
            {
                foreach (ProfileLedParam param in profile.LedParams)
                {
                    // Two independent clones: onBoard is overwritten by the device read, while
                    // hardDisk keeps the profile values. Comparing them shows whether a write is
                    // needed without altering the profile itself.
                    ProfileLedParam onBoard = Clone(param);
                    ProfileLedParam hardDisk = Clone(param);
                    result = HidDevice.GetLedEffect(this.sel_profile, onBoard.RegionId, ref onBoard.ActiveEffect, ref onBoard.Flag, ref onBoard.Speed, ref onBoard.ColorList);
                    // A failed read is retried once; if the retry also fails, the region is not
                    // written and the loop ends.
                    if (!result)
                    {
                        result = HidDevice.GetLedEffect(this.sel_profile, onBoard.RegionId, ref onBoard.ActiveEffect, ref onBoard.Flag, ref onBoard.Speed, ref onBoard.ColorList);
                        DebugString(string.Format("=======> Retry Get LED Effect ,result={0}", result));
                    }

                    // An ActiveEffect of 128 or more in the profile is not sent. The effect at the
                    // same region index in ProfileDefalut is used instead, for both the comparison
                    // and the write.
                    if (hardDisk.ActiveEffect >= 128)
                    {
                        hardDisk.ActiveEffect = ProfileDefalut.LedParams[profile.LedParams.IndexOf(param)].ActiveEffect;
                    }

                    // When the effects match, no write is made and result stays true from the
                    // read.
                    if (result && !onBoard.Compare(hardDisk))
                    {
                        result = HidDevice.SetLedEffect(this.sel_profile, hardDisk.RegionId, hardDisk.ActiveEffect, hardDisk.Flag, hardDisk.Speed, hardDisk.ColorList);
                    }
                    if (result)
                    {
                        // Brightness is compared and written separately from the effect, so a
                        // region whose effect already matches can still get a brightness update.
                        result = HidDevice.GetLedBrigtness(this.sel_profile, onBoard.RegionId, ref onBoard.Brightness);
                        if (onBoard.Brightness != hardDisk.Brightness)
                        {
                            result = HidDevice.SetLedBrigtness(this.sel_profile, hardDisk.RegionId, hardDisk.Brightness);
                        }
                    }
                    if (!result)
                    {
                        break;
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// 获取设备内存储的配置文件
        /// </summary>
        /// <param name="memProfiles">内存中获取的配置</param>
        public virtual void GetMemorryProfiles(out ObservableCollection<ProfileBase> memProfiles)
        {
            // The base version yields an empty collection. GetProfiles_Backup and
            // SaveProfiles_Backup treat an empty result as failure and return false.
            memProfiles = new ObservableCollection<ProfileBase>();
        }
        /// <summary>
        /// 获取单个配置参数
        /// </summary>
        /// <param name="selId">配置文件ID</param>
        /// <param name="profile">获取的配置文件</param>
        public virtual bool GetMemorryProfile(int selId, out ProfileBase profile)
        {
            // The base version fails and returns a null profile, so GetProfiles can load only
            // profiles already on disk unless a subclass overrides this.
            profile = null;
            return false;
        }
        /// <summary>
        /// 保存配置文件
        /// </summary>
        public virtual bool SaveMemorryProfileFunction(ProfileBase Param)
        {
            // The base versions write nothing and return false; SaveProfiles and
            // SaveProfiles_Backup ignore that return value.
            return false;
        }
        /// <summary>
        /// 保存配置文件
        /// </summary>
        public virtual bool SaveMemorryProfileFunction(ProfileBase Param, ProfileBase ParamOnboard)
        {
            return false;
        }
        #region 选择的配置文件改变
        /// <summary>
        /// 选择的配置文件改变处理
        /// </summary>
        /// <param name="profileId">配置文件ID</param>
        /// <param name="selectedId">选择的ID</param>
        /// <param name="oldSelId">之前的ID</param>
        protected override void ProfileSelectedChangedFunc(byte profileId, int selectedId, int oldSelId)
        {
            // A negative selectedId is ignored entirely. A negative oldSelId marks the first
            // selection: the Ini value is not written, no sensor or LED sync happens, and activeId
            // stays 0.
            if (selectedId >= 0)
            {
                // The Fn layer selection is reset to 0 whenever a profile is selected.
                sel_fn_layer = 0;
                byte activeId = 0;
                if (oldSelId >= 0)
                {
                    // Persists the list index, not the device ProfileId; GetProfiles matches it
                    // against profile IDs on the next load.
                    Ini.SetValue("Profile", "ID", selectedId.ToString());
                    if (selectedId != oldSelId)
                    {
                        // Sensor and LED settings are pushed only on a real change. Selecting the
                        // same index again only rewrites the Ini value and requests the active
                        // slot again.
                        CheckAndSetSensor(ObscProfiles[selectedId]);
                        CheckAndSetLed(ObscProfiles[selectedId]);
                    }
                    // activeId is the previous profile's device ID, passed so the implementation
                    // can tell the old slot from the new one. It stays 0 when the list no longer
                    // holds the old selection.
                    if (ObscProfiles.Count > oldSelId)
                    {
                        activeId = ObscProfiles[oldSelId].ProfileId;
                    }
                }
                // Subscribers of ProfileSelectedChanged are notified after the device slot switch
                // has been requested, whatever its result.
                SetProfileActive(profileId, activeId);
                if (ProfileSelectedChanged != null)
                {
                    ProfileSelectedChanged(profileId, selectedId, oldSelId);
                }
            }
        }
        #endregion
        /// <summary>
        /// 保存配置文件
        /// </summary>
        public override bool SaveProfiles()
        {
            bool result = true;

            // Only the current profile backup is written; other profiles are left as they are on
            // the device. active starts at 1 and is compared with the target slot so that
            // redundant SetProfileActive calls are skipped.
            byte active = 1;
            HidDevice.GetProfileActive(ref active);
            // ProfileId 0 gets no memory write and maps to slot 1, the same mapping GetProfiles
            // uses.
            if (this.CurrentProfileBackup.ProfileId == 0)
            {
                if (1 != active)
                {
                    result = HidDevice.SetProfileActive(1);
                }
            }
            else
            {
                // The write result is not checked. The return value reflects only the slot switch
                // and stays true when no switch is needed.
                SaveMemorryProfileFunction(this.CurrentProfileBackup);
                if (CurrentProfileBackup.ProfileId != active)
                {
                    result = HidDevice.SetProfileActive(this.CurrentProfileBackup.ProfileId);
                }
            }
            return result;
        }

        #region Backup
        /// <summary>
        /// 保存配置文件
        /// </summary>
        public bool SaveProfiles_Backup()
        {
            #region
            // Writes every on-board profile from ObscProfileBackup to the device in one of three
            // ways. It does a full write when the device has no profile with the same ID, a diff
            // write against the device copy when they differ, and only LED effects and brightness
            // when they match. Every profile, on board or not, is then saved to disk, and finally
            // the selected profile is activated. It returns false only when device memory reads as
            // empty.
            ObservableCollection<ProfileBase> memProfiles;
            GetMemorryProfiles(out memProfiles);
            if (memProfiles.Count == 0)
            {
                return false;
            }
            foreach (ProfileBase profileBackup in ObscProfileBackup)
            {
                if (profileBackup.IsOnBoard)
                {
                    ProfileBase profileOnBoard = null;
                    bool isMarterIdentical = true;
                    if (memProfiles != null)
                    {
                        foreach (ProfileBase profileInMemorry in memProfiles)
                        {
                            // The match is by ID, which is the list position, not by ProfileId.
                            if (profileInMemorry.ID == profileBackup.ID)
                            {
                                isMarterIdentical = profileInMemorry.CompareProfileParam(profileBackup);
                                profileOnBoard = profileInMemorry;
                                break;
                            }
                        }
                    }
                    if (profileOnBoard == null)
                    {
                        SaveMemorryProfileFunction(profileBackup);
                        if (profileBackup.Name != null)
                        {
                            // The name is sent as UTF-16 bytes with the length cast to byte, so a
                            // 130-character name is 260 bytes and the cast gives 4.
                            byte[] profilename = System.Text.UnicodeEncoding.Unicode.GetBytes(profileBackup.Name);
                            HidDevice.SetProfileName(profileBackup.ProfileId, ref profilename, (byte)profilename.Length);
                        }
                        else
                        {
                            DebugString(string.Format("Error! ProfileName=null, profile id={0}", profileBackup.ProfileId));
                        }
                    }
                    else
                    {
                        if (!isMarterIdentical)
                        {
                            SaveMemorryProfileFunction(profileBackup, profileOnBoard);
                            if (profileBackup.Name != null)
                            {
                                byte[] profilename = System.Text.UnicodeEncoding.Unicode.GetBytes(profileBackup.Name);
                                HidDevice.SetProfileName(profileBackup.ProfileId, ref profilename, (byte)profilename.Length);
                            }
                            else
                            {
                                DebugString(string.Format("Error! ProfileName=null, profile id={0}", profileBackup.ProfileId));
                            }
                        }
                        else
                        {
                            // LED设置文件
                            if (IsLedDevice)
                            {
                                foreach (ProfileLedParam item in profileBackup.LedParams)
                                {
                                    byte ledMode = item.ActiveEffect;
                                    // Same rule as CheckAndSetLed: an effect of 128 or more is
                                    // replaced by the default at the same index. The LED loop
                                    // stops at the first failed command, but the profile is still
                                    // saved to disk below.
                                    if (ledMode >= 128)
                                    {
                                        ledMode = ProfileDefalut.LedParams[profileBackup.LedParams.IndexOf(item)].ActiveEffect;
                                    }

                                    bool state = HidDevice.SetLedEffect(profileBackup.ProfileId, item.RegionId, ledMode, item.Flag, item.Speed, item.ColorList);
                                    if (state)
                                    {
                                        state = HidDevice.SetLedBrigtness(profileBackup.ProfileId, item.RegionId, item.Brightness);
                                    }
                                    if (!state)
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                // Keyboards stamp their current Mac mode into each profile before it goes to disk.
                if (this is TgKeyboard)
                {
                    profileBackup.IsMacMode = ((TgKeyboard)this).IsMacMode;
                }
                // Every profile in the backup is written to disk, including ones not on board.
                BackupHarddiskProfile(profileBackup.ID, profileBackup);
            }
            // Activates the profile at sel_profile_id in ObscProfiles; the list must hold that
            // index, or the indexer throws ArgumentOutOfRangeException.
            this.HidDevice.SetProfileActive(this.ObscProfiles[this.sel_profile_id].ProfileId);
            #endregion
            return true;
        }
        #endregion

        /// <summary>
        /// 某个功能是否为不稳定功能
        /// </summary>
        /// <param name="Param">KEY param</param>
        /// <param name="profile">配置文件</param>
        public override bool IsUnstorability(KeyButtonUnit Param, ProfileBase profile)
        {
            // Classifies a key assignment by FunctionId and data bytes. The first test can only
            // set the flag. The else-if chain after it runs regardless, and only its MACRO branch
            // can set the flag back to false.
            bool isUnstorability = false;
            // FunctionId 8 counts only when Data[0] is 0xFF and Data[1] is the UP, DOWN or CLICK
            // macro event index; any other Data[1] leaves the flag as it was.
            if (Param.FunctionId == 8 && Param.Data[0] == 0xFF)
            {
                if (Param.Data[1] == (byte)Parse_Macro_Event_Index.UP ||
                    Param.Data[1] == (byte)Parse_Macro_Event_Index.DOWN ||
                    Param.Data[1] == (byte)Parse_Macro_Event_Index.CLICK)
                {
                    isUnstorability = true;
                }
            }

            if (Param.FunctionId == 95)
            {
                isUnstorability = true;
            }
            else if (Param.FunctionId >= 208)//Color相关
            {
                isUnstorability = true;
            }
            else if (Param.FunctionId == (byte)KeyFunctionIndex.MACRO)
            {
                // A MACRO assignment starts as true and becomes false only when a profile whose
                // ProfileId equals Data[0] is on board; with no such profile it stays true.
                isUnstorability = true;
                foreach (ProfileBase profileTemp in ObscProfiles)
                {
                    if (profileTemp.ProfileId == Param.Data[0])
                    {
                        isUnstorability = !profileTemp.IsOnBoard;
                        break;
                    }
                }
            }

            return isUnstorability;
        }
        /// <summary>
        /// 设置某个按键功能
        /// </summary>
        /// <param name="Param">KEY参数</param>
        public override bool SetKeyButtonFunction(KeyButtonParamBase Param, bool saveImmediately = false)
        {
            // The base versions send nothing and report failure; device subclasses provide the
            // real key write.
            return false;
        }

        public override bool SetKeyButtonFunction(KeyButtonParamBase Param, ProfileBase profile, byte layer, bool saveImmediately = false)
        {
            return false;
        }

        /// <summary>
        /// 恢复成默认按键设置
        /// </summary>
        public override bool SetFunctionDefault()
        {
            // result holds only the last write's outcome and stays false when every key already
            // matches the defaults, so false does not by itself mean a write failed.
            bool result = false;
            // The selected profile must have at least as many ButtonsParam and FnButtonsParam
            // entries as ProfileDefalut, because they are indexed by the default list's position;
            // a shorter list throws ArgumentOutOfRangeException.
            List<ProfileKeyButtonParam> param = ObscProfiles[this.sel_profile_id].ButtonsParam;
            List<ProfileKeyButtonParam> fnParam = ObscProfiles[this.sel_profile_id].FnButtonsParam;

            int index = 0;
            if (HidDevice != null)
            {
                foreach (ProfileKeyButtonParam item in ProfileDefalut.ButtonsParam)
                {
                    if (!item.Compare(param[index]))
                    {
                        // Keyboards use SetKeyAssign and mice use SetButtonAssign. A device that
                        // is neither sends nothing, but its profile entry is still overwritten
                        // with the default.
                        if (this is IKeyboard)
                        {
                            result = HidDevice.SetKeyAssign(this.sel_profile, (byte)item.KeyId, 0, item.FunctionId, item.Data, item.Data.Length);
                        }
                        else if (this is IMouse)
                        {
                            result = HidDevice.SetButtonAssign(this.sel_profile, (byte)item.KeyId, 0, item.FunctionId, item.Data, item.Data.Length);
                        }
                        // The profile entry is updated in place from the default, so ObscProfiles
                        // reflects what was sent even when the send itself failed.
                        param[index].FunctionId = item.FunctionId;
                        param[index].KeyId = item.KeyId;
                        param[index].Context = string.Format("{0}", item.Context);
                        param[index].Name = string.Format("{0}", item.Name);
                        param[index].CopyParam(item.Data);
                    }
                    index++;
                }

                index = 0;
                foreach (ProfileKeyButtonParam item in ProfileDefalut.FnButtonsParam)
                {
                    // Fn-layer keys that differ from the default are sent on layer 1.
                    if (!item.Compare(fnParam[index]))
                    {
                        if (this is IKeyboard)
                        {
                            result = HidDevice.SetKeyAssign(this.sel_profile, (byte)item.KeyId, 1, item.FunctionId, item.Data, item.Data.Length);
                        }
                        else if (this is IMouse)
                        {
                            result = HidDevice.SetButtonAssign(this.sel_profile, (byte)item.KeyId, 1, item.FunctionId, item.Data, item.Data.Length);
                        }
                        fnParam[index].FunctionId = item.FunctionId;
                        fnParam[index].KeyId = item.KeyId;
                        fnParam[index].Context = string.Format("{0}", item.Context); ;
                        fnParam[index].Name = string.Format("{0}", item.Name);
                        fnParam[index].CopyParam(item.Data);
                    }
                    index++;
                }

                // Only ITgTravel devices reset travel here; ITgTravelV2 and ITgTravelV3 devices
                // keep their travel settings.
                if (this is ITgTravel)
                {
                    ResetTravelProfile();
                }

                base.SetFunctionDefault();
            }
            return result;
        }

        #region Backup
        /// <summary>
        /// 读取原始的硬盘备份数据
        /// </summary>
        /// <returns>恢复是否成功</returns>
        public override bool SetFunctionBackup()
        {
            bool result = false;
            if (HidDevice != null)
            {
                // Restores the selected profile's key and Fn-layer assignments from
                // ObscProfileBackup. Only entries that differ from the current profile are sent,
                // and the current entries are updated to match. Both current lists must line up
                // index for index with the backup lists.
                base.SetFunctionBackup();
                int index = 0;
                List<ProfileKeyButtonParam> param = ObscProfiles[this.sel_profile_id].ButtonsParam;
                List<ProfileKeyButtonParam> fnParam = ObscProfiles[this.sel_profile_id].FnButtonsParam;
                List<ProfileKeyButtonParam> paramBackup = ObscProfileBackup[this.sel_profile_id].ButtonsParam;
                List<ProfileKeyButtonParam> fnParamBackup = ObscProfileBackup[this.sel_profile_id].FnButtonsParam;

                foreach (ProfileKeyButtonParam item in paramBackup)
                {
                    if (!item.Compare(param[index]))
                    {
                        if (this is IKeyboard)
                        {
                            result = HidDevice.SetKeyAssign(this.sel_profile, (byte)item.KeyId, 0, item.FunctionId, item.Data, item.Data.Length);
                        }
                        else if (this is IMouse)
                        {
                            result = HidDevice.SetButtonAssign(this.sel_profile, (byte)item.KeyId, 0, item.FunctionId, item.Data, item.Data.Length);
                        }

                        param[index].FunctionId = item.FunctionId;
                        param[index].KeyId = item.KeyId;
                        param[index].Context = string.Format("{0}", item.Context);
                        param[index].Name = string.Format("{0}", item.Name);
                        param[index].CopyParam(item.Data);
                    }
                    index++;
                }

                index = 0;
                foreach (ProfileKeyButtonParam item in fnParamBackup)
                {
                    if (!item.Compare(fnParam[index]))
                    {
                        if (this is IKeyboard)
                        {
                            result = HidDevice.SetKeyAssign(this.sel_profile, (byte)item.KeyId, 1, item.FunctionId, item.Data, item.Data.Length);
                        }
                        else if (this is IMouse)
                        {
                            result = HidDevice.SetButtonAssign(this.sel_profile, (byte)item.KeyId, 1, item.FunctionId, item.Data, item.Data.Length);
                        }
                        fnParam[index].FunctionId = item.FunctionId;
                        fnParam[index].KeyId = item.KeyId;
                        fnParam[index].Context = string.Format("{0}", item.Context);
                        fnParam[index].Name = string.Format("{0}", item.Name);
                        fnParam[index].CopyParam(item.Data);
                    }
                    index++;
                }
                base.SetFunctionDefault();
            }
            return result;
        }
        #endregion
        /// <summary>
        /// 从内存中获取宏
        /// </summary>
        /// <returns>返回宏数据列表</returns>
        public ObservableCollection<MacroBase> ReadMemorryMacros()
        {
            ObservableCollection<MacroBase> macros = new ObservableCollection<MacroBase>();
            if (HidDevice != null)
            {
                byte[] idList = new byte[256];
                HighPrecisionTimer.Sleep(20);
                // Reads up to 256 macro ids; the returned count drives the loop below and indexes
                // idList.
                uint counts = HidDevice.GetMacroIdList(ref idList, 256);
                for (int i = 0; i < counts; i++)
                {
                    byte macroID = idList[i];
                    MacroBase macro = new MacroBase();
                    byte[] macroName = new byte[128];
                    int retryCounts = 0, result = 0;
                    // Makes at most two name reads; a 0 result counts as failure.
                    do
                    {
                        result = HidDevice.GetMacroName(macroID, ref macroName, (uint)macroName.Length);
                        retryCounts++;
                    }
                    while (result == 0 && retryCounts <= 1);

                    // A macro whose name could not be read is still added, with whatever the name
                    // buffer holds.
                    if (result == 0)
                    {
                        DeviceBase.DebugString(string.Format("!!! Get Macro {0} Name Fail !!!, Thread id={1}", macroID, Thread.CurrentThread.ManagedThreadId));
                    }
    
                    uint size = 0;
                    byte[] macroData = HidDevice.ReadMacroData(macroID, ref size);
                    macro.Size = size;
                    macro.Name = macroName;
                    macro.ID = macroID;
                    // Data is kept only for a non-null buffer with a positive size. Otherwise
                    // macro.Data keeps MacroBase's default, while Size still records what the
                    // device reported.
                    if (macroData != null && size > 0)
                    {
                        macro.Data = macroData;
                    }
                    macros.Add(macro);
                }
            }
            return macros;
        }
        /// <summary>
        /// 从编辑器中缓存的数据保存到设备内存
        /// </summary>
        /// <param name="the_macro">宏数据</param>
        /// <param name="newMacro">是否新宏</param>
        public void WriteMemorryMacro(MacroBase the_macro, bool newMacro = false)
        {
            var result = true;
            // An existing macro is deleted before being recreated under the same ID. If that
            // delete fails, nothing is created and the failure is only logged.
            if (!newMacro)
            {
                result = HidDevice.DeleteMacro(the_macro.ID);
                if (!result)
                {
                    DebugString(string.Format("<xxxxx> Delete Macro {0} Result={1}", the_macro.ID, result));
                }
            }
            if (result)
            {
                string macroRawName = System.Text.Encoding.Unicode.GetString(the_macro.Name);
                int nameLen = 0;
                if (macroRawName != null)
                {
                    // Splitting on the zero character takes the name up to its first terminator.
                    string[] subString = macroRawName.Split(new char[1]);
                    if (subString != null && subString.Length > 0)
                    {
                        // The byte length is twice the character count, capped at 23: Fire gives
                        // 8, and a 15-character name gives 30, which is cut to 23.
                        nameLen = (subString[0].Length * 2) > 23 ? 23 : subString[0].Length * 2;
                    }
                }
                // A name whose first character is zero falls back to the raw buffer length, also
                // capped at 23.
                if (nameLen == 0)
                {
                    nameLen = the_macro.Name.Length > 23 ? 23 : the_macro.Name.Length;
                }

                // The create result is logged but not returned, so callers cannot see whether the
                // write worked.
                result = HidDevice.CreatMacro(the_macro.ID, ref the_macro.Name, (byte)nameLen, ref the_macro.Data, the_macro.Size);
                DebugString(string.Format("<----> Creat Macro {0} Result={1}", the_macro.ID, result));
            }
        }

        public bool SetMacroName(byte the_id, byte[] name, int len)
        {
            return HidDevice.SetMacroName(the_id, name, (byte)len);
        }
        /// <summary>
        /// 保存宏数据
        /// </summary>
        public bool SaveMacros()
        {
            // Wireless devices other than INearLink skip macro sync and report success.
            if (this.IsWirelessDevice && !(this is INearLink))
            {
                return true;
            }
            // Each macro file in the shared Macro folder is compared with the device macro of the
            // same ID. Changed events trigger a delete and recreate, a changed name alone triggers
            // only a rename, and a macro missing on the device is created. Device macros without a
            // file are left alone, and the method returns true on every path.
            ObservableCollection<MacroBase> macroBoard = ReadMemorryMacros();
            List<string> files;
            BelteTor.FileOperator.FindFiles(out files, this.macroDirectory, MacroBase.FILE_EXT, true, true, false);
            foreach (string filename in files)
            {
                string id = BelteTor.FileOperator.GetFileBaseName(filename);
                using (FileStream fileStream = new FileStream(filename, FileMode.Open))
                {
                    byte[] macroDate = new byte[fileStream.Length];
                    fileStream.Read(macroDate, 0, macroDate.Length);
                    fileStream.Close();
                    MacroPackage package = new MacroPackage();
                    // Only a 0 result is used; files that fail to parse are skipped without a log
                    // entry.
                    uint value = MacroPackage.ByteToMacroPackage(macroDate, ref package, null);
                    if (value == 0)
                    {
                        MacroBase the_macro = MacroBase.MacroPakege2MacroBase(package, true);
                        byte[] macroName = UnicodeEncoding.Unicode.GetBytes(package.macroInfo.Name);
                        // The encoded name must fit into the_macro.Name. A longer one makes
                        // Array.ConstrainedCopy throw ArgumentException, which nothing here
                        // catches.
                        Array.ConstrainedCopy(macroName, 0, the_macro.Name, 0, macroName.Length);
  
                        bool isExit = false;
                        foreach (MacroBase itemem in macroBoard)
                        {
                            if (itemem.ID == the_macro.ID)
                            {
                                isExit = true;
                                try
                                {
                                    // Parse errors are logged, and the comparison still goes ahead
                                    // with whatever EventList the device copy holds.
                                    itemem.parse_macro_data();
                                }
                                catch (Exception ex)
                                {
                                    DebugString(ex.Message);
                                }
                                if (!itemem.EventList.SequenceEqual(the_macro.EventList))
                                {
                                    WriteMemorryMacro(the_macro, false);
                                }
                                else if (!the_macro.Name.AsEnumerable().SequenceEqual(itemem.Name.AsEnumerable()))
                                {
                                    // The name comparison covers the whole buffers, so a
                                    // difference in length alone also triggers a rename; the
                                    // length sent is capped at 23 bytes.
                                    int len = the_macro.Name.Length > 23 ? 23 : the_macro.Name.Length;
                                    SetMacroName(the_macro.ID, the_macro.Name, (byte)len);
                                }
                            }
                        }
                        if (!isExit)
                        {
                            WriteMemorryMacro(the_macro, true);
                        }
                    }
                }
            }
            return true;
        }




       
        /// <summary>
        /// 设备模式
        /// </summary>
        /// <param name="mode">设备模式</param>
        public override void SetDeviceMode(DeviceMode mode)
        {
            if (HidDevice != null)
            {
                byte mode_backup = 0;
                HidDevice.GetDeviceMode(ref mode_backup);
                // Asking an IMutiKeyAssign device for Advanced mode when it is already in Advanced
                // makes it go through Normal with a 100 ms pause, so it re-enters Advanced.
                // Afterwards mode equals mode_backup, and the plain write below is skipped.
                if ((int)mode == mode_backup && mode_backup == (byte)DeviceMode.Advanced && this is IMutiKeyAssign)
                {
                    HidDevice.SetDeviceMode((byte)DeviceMode.Normal);
                    HighPrecisionTimer.Sleep(100);
                    HidDevice.SetDeviceMode((byte)DeviceMode.Advanced);
                }

                // Otherwise the mode is written only when it differs from what the device
                // reported.
                if ((byte)mode != mode_backup)
                {
                    HidDevice.SetDeviceMode((byte)mode);
                }
            }
        }
        /// <summary>
        /// 解锁FN
        /// </summary>
        public void UnlokFnKey()
        {
            if (HidDevice != null)
            {
                byte status = 0;
                if (GetKeyFnStatus(ref status))
                {
                    DeviceBase.DebugString(string.Format("Fn Key Lock Status = {0}", status));
                    // Status 1 is the locked state. Any other value, or a failed read, leaves the
                    // device unchanged.
                    if (status == 1)
                    {
                        SetKeyFnStatus(0);
                    }
                }
            }
        }
        /// <summary>
        /// 获取设备模式
        /// </summary>
        /// <param name="mode">设备模式</param>
        public override void GetDeviceMode(ref byte mode)
        {
            // Leaves mode untouched when there is no link.
            if (HidDevice != null)
            {
                HidDevice.GetDeviceMode(ref mode);
            }
        }

        #region 无线部分
        /// <summary>
        /// 防止睡眠的电量等级
        /// </summary>
        public virtual byte LowLevel
        {
            get { return 20; }
        }
        /// <summary>
        /// 电池电量
        /// </summary>
        public byte BatteryLevel { get; set; }
        /// <summary>
        /// 电池状态
        /// </summary>
        public byte BatteryStatus { get; set; }

        /// <summary>
        /// Read in Initialize after a successful serial read, so a subclass override of this getter
        /// runs during construction.
        /// </summary>
        public virtual bool IsSupportDeviceColor
        {
            get { return false; }
        }
        /// <summary>
        /// 获取设备颜色
        /// </summary>
        /// <returns>设备颜色</returns>
        public virtual byte GetDeviceColor()
        {
            // ret starts at 0 and is returned as the device call leaves it. The read's success is
            // not checked, and HidDevice must be set.
            byte ret = 0;
            HidDevice.GetDeviceColor(ref ret);
            return ret;
        }
        #endregion
        #region Togran行程自定义

        /// <summary>
        /// 初始化行程信息
        /// </summary>
        public virtual TgTravelInformation InitTgTravelInformationV2()
        {
            // V2 ranges use a 0.01 step, so the 3.4 maximum is 340 steps, more than a byte holds;
            // V2 and V3 devices therefore exchange ushort travel values. RT starts at 0.01, below
            // the 0.2 minimum for global and single travel.
            return new TgTravelInformation
            {
                Global_Min = 0.2,
                Global_Max = 3.4,
                Single_Min = 0.2,
                Single_Max = 3.4,
                RT_Min = 0.01,
                RT_Max = 2.8,
                Global_Step = 0.01,
                Single_Step = 0.01,
                RT_Step = 0.01,
                //不同型号区分，默认值
                DefaultRtTravel_Pressed = 0.3,
                DefaultRtTravel_Release = 0.3,
                DefaultGlobalTravel = 1.20
            };
        }

        /// <summary>
        /// V3 halves the step to 0.005, so its 3.3 maximum is 660 steps; the defaults match V2.
        /// </summary>
        public virtual TgTravelInformation InitTgTravelInformationV3()
        {
            return new TgTravelInformation
            {
                Global_Min = 0.1,
                Global_Max = 3.3,
                Single_Min = 0.1,
                Single_Max = 3.3,
                RT_Min = 0.005,
                RT_Max = 2.8,
                Global_Step = 0.005,
                Single_Step = 0.005,
                RT_Step = 0.005,
                //不同型号区分，默认值
                DefaultRtTravel_Pressed = 0.3,
                DefaultRtTravel_Release = 0.3,
                DefaultGlobalTravel = 1.20
            };
        }

        /// <summary>
        /// Original ranges with a 0.02 step: the 3.8 maximum is 190 steps, which fits in a byte and
        /// matches the byte travel values ITgTravel devices use. Global, single and RT share one
        /// range and the default 1.50.
        /// </summary>
        public virtual TgTravelInformation InitTgTravelInformation()
        {
            return new TgTravelInformation
            {
                Global_Min = 0.3,
                Single_Min = 0.3,
                RT_Min = 0.3,
                Global_Max = 3.8,
                Single_Max = 3.8,
                RT_Max = 3.8,
                Global_Step = 0.02,
                Single_Step = 0.02,
                RT_Step = 0.02,
                //不同型号区分，默认值
                DefaultRtTravel_Pressed = 1.50,
                DefaultRtTravel_Release = 1.50,
                DefaultGlobalTravel = 1.50
            };
        }

        /// <summary>
        /// Virtual so subclasses can supply their own object; the travel methods in this class read
        /// and update travel state through this getter.
        /// </summary>
        public virtual TgTravelInformation TgTravelParam
        {
            get
            {
                return _tgTravelInformation;
            }
        }

        /// <summary>
        /// 读取行程信息
        /// </summary>
        public virtual void ReadTravelInformation()
        {
            // Every call starts from fresh ranges, which drops all previously read per-key travel
            // data before the device is queried again.
            if (this is ITgTravel)
                _tgTravelInformation = InitTgTravelInformation();
            else if (this is ITgTravelV2)
                _tgTravelInformation = InitTgTravelInformationV2();
            else if (this is ITgTravelV3)
                _tgTravelInformation = InitTgTravelInformationV3();

            // Requires a travel interface: without one, TgTravelParam is null and this line throws
            // NullReferenceException. GetProfiles and GetProfiles_Backup check the interfaces
            // before calling.
            TgTravelParam.TgTravelKeyParams = new List<TgTravelKeyParam>();
            if (this is ITgTravel)
            {
                byte global = 0;
                int times_retry = 0;
                bool result = false;
                // IMultiTrigger devices skip the global read, so GlobalTravel stays 0 for them
                // while the per-key read still runs.
                if (this is IMultiTrigger)
                {
                    result = true;
                }
                else
                {
                    // At most two global reads. A second failure skips the per-key read and leaves
                    // TgTravelKeyParams empty.
                    do
                    {
                        result = GetGlobalTravel(ref global);
                        if (!result) times_retry++;
                    } while (!result && times_retry <= 1);
                }
                if (result)
                {
                    // ITgTravel devices store the global value as a byte in GlobalTravel; V2 and
                    // V3 use the ushort Short_GlobalTravel in the branch below.
                    TgTravelParam.GlobalTravel = global;
                    List<TgTravelKeyParam> travelParams;
                    result = GetMAFunction(out travelParams);
                    if (result)
                    {
                        foreach (TgTravelKeyParam param in travelParams)
                        {
                            TgTravelParam.TgTravelKeyParams.Add(param);
                        }
                    }
                }
            }
            else if (this is ITgTravelV2 || this is ITgTravelV3)
            {
                ushort global = 0;
                int times_retry = 0;
                bool result = false;
                if (this is IMultiTrigger)
                {
                    result = true;
                }
                else
                {
                    do
                    {
                        result = GetGlobalTravel(ref global);
                        if (!result) times_retry++;
                    } while (!result && times_retry <= 1);
                }
                if (result)
                {
                    TgTravelParam.Short_GlobalTravel = global;
                    List<TgTravelKeyParam> travelParams;
                    result = GetMAFunction(out travelParams);
                    if (result)
                    {
                        foreach (TgTravelKeyParam param in travelParams)
                        {
                            TgTravelParam.TgTravelKeyParams.Add(param);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 获取MA功能
        /// </summary>
        /// <param name="tgTravelParams"></param>
        /// <returns></returns>
        public virtual bool GetMAFunction_Old(out List<TgTravelKeyParam> tgTravelParams)
        {
            // Older read path. Keys are queried in groups of MAX_MA_FUNC_COUNT (8) for their
            // function, then each key's details are fetched through GetMAAllKeyInformation_Old
            // with one request per key, so single and RT keys also cost one round trip each.
            bool result = true;
            tgTravelParams = new List<TgTravelKeyParam>();
            byte[] keyId = new byte[MAX_MA_FUNC_COUNT];
            byte[] functionIndex = new byte[MAX_MA_FUNC_COUNT];

            int loop_200 = ProfileDefalut.ButtonsParam.Count / MAX_MA_FUNC_COUNT;
            int loop_less200 = ProfileDefalut.ButtonsParam.Count % MAX_MA_FUNC_COUNT;
            List<byte> keys = new List<byte>();
            foreach (ProfileKeyButtonParam param in ProfileDefalut.ButtonsParam)
            {
                keys.Add((byte)param.KeyId);
            }
            for (int i = 0; i < loop_200; i++)
            {
                Array.Copy(keys.ToArray(), i * MAX_MA_FUNC_COUNT, keyId, 0, MAX_MA_FUNC_COUNT);
                result = HidDevice.GetKeyFunction_MA(keyId, ref functionIndex);
                if (!result)
                {
                    break;
                }
                for (int j = 0; j < MAX_MA_FUNC_COUNT; j++)
                {
                    TgTravelKeyParam param = new TgTravelKeyParam();
                    param.KeyId = keyId[j];
                    param.TgFunctionIndex = (TgKeyTravelFunctionIndex)functionIndex[j];
                    GetMAAllKeyInformation_Old(ref param);
                    tgTravelParams.Add(param);
                }
            }
            if (loop_less200 != 0)
            {
                keyId = new byte[loop_less200];
                functionIndex = new byte[loop_less200];
                Array.Copy(keys.ToArray(), loop_200 * MAX_MA_FUNC_COUNT, keyId, 0, loop_less200);
                result = HidDevice.GetKeyFunction_MA(keyId, ref functionIndex);
                if (result)
                {
                    for (int j = 0; j < loop_less200; j++)
                    {
                        TgTravelKeyParam param = new TgTravelKeyParam();
                        param.KeyId = keyId[j];
                        param.TgFunctionIndex = (TgKeyTravelFunctionIndex)functionIndex[j];
                        GetMAAllKeyInformation_Old(ref param);
                        tgTravelParams.Add(param);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// 获取MA功能
        /// </summary>
        /// <param name="tgTravelParams"></param>
        /// <returns></returns>
        public virtual bool GetMAFunction(out List<TgTravelKeyParam> tgTravelParams)
        {
            // Reads each key's function in groups of MAX_MA_FUNC_COUNT (8). Within a group, MT,
            // DKS, TGL, ST and normal keys are resolved one by one, while single-trigger and
            // rapid-trigger keys are collected and fetched with one bulk call each. Results are
            // then put back into ProfileDefalut key order, and IRTSOCDCoexist devices get ST state
            // added on top.
            bool result = true;
            tgTravelParams = new List<TgTravelKeyParam>();
            List<TgTravelKeyParam> TgTravelParams = new List<TgTravelKeyParam>();
            byte[] keyId = new byte[MAX_MA_FUNC_COUNT];
            byte[] functionIndex = new byte[MAX_MA_FUNC_COUNT];

            // Full groups and leftovers: 61 default keys give 7 full groups of 8 (56 keys) and a
            // final group of 5.
            int loop_200 = ProfileDefalut.ButtonsParam.Count / MAX_MA_FUNC_COUNT;
            int loop_less200 = ProfileDefalut.ButtonsParam.Count % MAX_MA_FUNC_COUNT;
            List<byte> keys = new List<byte>();
            foreach (ProfileKeyButtonParam param in ProfileDefalut.ButtonsParam)
            {
                keys.Add((byte)param.KeyId);
            }
            // Reused per group and cleared at the start of each one. The bulk overload returns
            // singleParams itself with RT entries appended, so the AddRange copy into
            // TgTravelParams is made before the next Clear.
            List<TgTravelKeyParam> singleParams = new List<TgTravelKeyParam>();
            List<TgTravelKeyParam> rtParams = new List<TgTravelKeyParam>();
            for (int i = 0; i < loop_200; i++)
            {
                singleParams.Clear();
                rtParams.Clear();
                Array.Copy(keys.ToArray(), i * MAX_MA_FUNC_COUNT, keyId, 0, MAX_MA_FUNC_COUNT);
                result = HidDevice.GetKeyFunction_MA(keyId, ref functionIndex);
                if (!result)
                {
                    break;
                }
                for (int j = 0; j < MAX_MA_FUNC_COUNT; j++)
                {
                    TgTravelKeyParam param = new TgTravelKeyParam();
                    param.KeyId = keyId[j];
                    param.TgFunctionIndex = (TgKeyTravelFunctionIndex)functionIndex[j];
                    GetMAAllKeyInformation(ref param);
                    if (param.TgFunctionIndex == TgKeyTravelFunctionIndex.SingleTrigger)
                    {
                        singleParams.Add(param);
                    }
                    else if (param.TgFunctionIndex == TgKeyTravelFunctionIndex.RapidTrigger)
                    {
                        rtParams.Add(param);
                    }
                    else
                    {
                        TgTravelParams.Add(param);
                    }
                }
                List<TgTravelKeyParam> allTravelParams;
                GetMAAllKeyInformation(ref singleParams, ref rtParams, out allTravelParams);
                TgTravelParams.AddRange(allTravelParams);
            }
            // Leftover keys use exactly sized arrays so that only real key ids are sent; when the
            // key count is a multiple of 8, this block is skipped.
            if (loop_less200 != 0)
            {
                singleParams.Clear();
                rtParams.Clear();
                keyId = new byte[loop_less200];
                functionIndex = new byte[loop_less200];
                Array.Copy(keys.ToArray(), loop_200 * MAX_MA_FUNC_COUNT, keyId, 0, loop_less200);
                result = HidDevice.GetKeyFunction_MA(keyId, ref functionIndex);
                if (result)
                {
                    for (int j = 0; j < loop_less200; j++)
                    {
                        TgTravelKeyParam param = new TgTravelKeyParam();
                        param.KeyId = keyId[j];
                        param.TgFunctionIndex = (TgKeyTravelFunctionIndex)functionIndex[j];
                        GetMAAllKeyInformation(ref param);
                        if (param.TgFunctionIndex == TgKeyTravelFunctionIndex.SingleTrigger)
                        {
                            singleParams.Add(param);
                        }
                        else if (param.TgFunctionIndex == TgKeyTravelFunctionIndex.RapidTrigger)
                        {
                            rtParams.Add(param);
                        }
                        else
                        {
                            TgTravelParams.Add(param);
                        }
                    }
                    List<TgTravelKeyParam> allTravelParams;
                    GetMAAllKeyInformation(ref singleParams, ref rtParams, out allTravelParams);
                    TgTravelParams.AddRange(allTravelParams);
                }
            }
            // Restores ProfileDefalut order, since within each group the non-single, non-RT keys
            // were added before the bulk results. A default key with no read result is left out,
            // so the list can be shorter than the key count after a failed group.
            foreach (ProfileKeyButtonParam param in ProfileDefalut.ButtonsParam)
            {
                foreach (TgTravelKeyParam travelParam in TgTravelParams)
                {
                    if (travelParam.KeyId == param.KeyId)
                    {
                        tgTravelParams.Add(travelParam);
                        break;
                    }
                }
            }
            // ST state is layered on top of the functions just read and may set FunctionId to ST
            // for keys whose TgFunctionIndex is something else.
            if (this is IRTSOCDCoexist)
            {
                GetMultiSTInformation(ref tgTravelParams);
            }
            return result;
        }
        
        /// <summary>
        /// 读取多ST模式信息
        /// </summary>
        /// <param name="parms"></param>
        public void GetMultiSTInformation(ref List<TgTravelKeyParam> parms)
        {
            // Queries ST state in groups of SOCD_MAX_LEN (27) ids: 61 keys give two full groups
            // and a last group of 7. In a returned group, 0xFF means no ST and clears IsRTSOCD;
            // any other value becomes STMode, sets IsRTSOCD and sets FunctionId to ST. A failed
            // group read leaves its keys unchanged.
            byte[] keys_buf = new byte[SOCD_MAX_LEN];
            int loop_cnt = parms.Count / SOCD_MAX_LEN;
            int rem_cnt = parms.Count % SOCD_MAX_LEN;
            byte[] st_buf = new byte[SOCD_MAX_LEN];

            List<byte> keys = new List<byte>();
            foreach (TgTravelKeyParam param in parms)
            {
                keys.Add(param.KeyId);
            }

            for (int i = 0; i < loop_cnt; i++)
            {
                Array.Copy(keys.ToArray(), i * SOCD_MAX_LEN, keys_buf, 0, SOCD_MAX_LEN);
                if (HidDevice.GetSTFunctionMulti(keys_buf, ref st_buf))
                {
                    // Every param is checked against every id in the group, so matching does not
                    // depend on the order of parms.
                    foreach (TgTravelKeyParam param in parms)
                    {
                        for (int j = 0; j < keys_buf.Length; j++)
                        {
                            if (param.KeyId == keys_buf[j])
                            {
                                if (st_buf[j] != 0xFF)
                                {
                                    param.IsRTSOCD = true;
                                    param.STMode = st_buf[j];
                                    param.FunctionId = HyKeyTravelFunctionIndex.ST;
                                }else
                                {
                                    param.IsRTSOCD = false;                                    
                                }                                
                            }
                        }
                    }
                }
            }

            if (rem_cnt != 0)
            {
                // The last group's key buffer is exactly sized, while st_buf keeps its 27-byte
                // length; only its first rem_cnt entries are read.
                keys_buf = new byte[rem_cnt];
                Array.Copy(keys.ToArray(), loop_cnt * SOCD_MAX_LEN, keys_buf, 0, rem_cnt);
                if (HidDevice.GetSTFunctionMulti(keys_buf, ref st_buf))
                {                    
                    foreach (TgTravelKeyParam param in parms)
                    {
                        for (int j = 0; j < keys_buf.Length; j++)
                        {
                            if (param.KeyId == keys_buf[j])
                            {
                                if (st_buf[j] != 0xFF)
                                {
                                    param.IsRTSOCD = true;
                                    param.STMode = st_buf[j];
                                    param.FunctionId = HyKeyTravelFunctionIndex.ST;
                                }
                                else
                                {
                                    param.IsRTSOCD = false;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 获取KEY的行程信息
        /// </summary>
        /// <param name="tgTravelParam">KEY功能参数</param>
        public virtual void GetMAAllKeyInformation_Old(ref TgTravelKeyParam tgTravelParam)
        {
            // Fills one key's details according to its TgFunctionIndex, choosing byte or ushort
            // commands by travel interface. A failure is logged and leaves the fields at their
            // previous values.
            byte[] key = new byte[] { tgTravelParam.KeyId };
            byte[] data = new byte[1];
            ushort[] data_new = new ushort[1];
            switch (tgTravelParam.TgFunctionIndex)
            {
                case TgKeyTravelFunctionIndex.SingleTrigger:
                    {
                        if (this is ITgTravel)
                        {
                            if (HidDevice.GetSingleTrigger(key, ref data))
                            {
                                // Press and release travel both get the single value read from the
                                // device.
                                tgTravelParam.SingleReleaseTravel = tgTravelParam.SingleTriggerTravel = data[0];
                            }
                            else
                            {
                                DebugStringMAFunction(TgMADebugStringErrorIndex.SingleError, false);
                            }
                        }
                        else if (this is ITgTravelV2 || this is ITgTravelV3)
                        {
                            if (HidDevice.GetSingleTrigger(key, ref data_new))
                            {
                                tgTravelParam.Short_SingleReleaseTravel = tgTravelParam.Short_SingleTriggerTravel = data_new[0];
                            }
                            else
                            {
                                DebugStringMAFunction(TgMADebugStringErrorIndex.SingleError, false);
                            }
                        }
                        break;
                    }
                case TgKeyTravelFunctionIndex.RapidTrigger:
                    {
                        if (this is ITgTravel)
                        {
                            int[] temp = new int[1];
                            if (HidDevice.GetRTTrigger(key, ref temp))
                            {
                                // The device packs RT travel into one int, low byte first:
                                // 0x00140A05 gives initial 5, press 10 and release 20. Bits above
                                // 23 are ignored.
                                tgTravelParam.InitTriggerTravel = (byte)(temp[0] & 0xFF);
                                tgTravelParam.QuickTriggerPressTravel = (byte)((temp[0] >> 8) & 0xFF);
                                tgTravelParam.QuickTriggerReleaseTravel = (byte)((temp[0] >> 16) & 0xFF);
                            }
                            else
                            {
                                DebugStringMAFunction(TgMADebugStringErrorIndex.RTError, false);
                            }
                        }
                        else if (this is ITgTravelV2 || this is ITgTravelV3)
                        {
                            // V2 and V3 return three ushort values for the key, in the order
                            // initial, press, release.
                            ushort[] temp = new ushort[3];
                            if (HidDevice.GetRTTrigger(key, ref temp))
                            {
                                tgTravelParam.Short_InitTriggerTravel = temp[0];
                                tgTravelParam.Short_QuickTriggerPressTravel = temp[1];
                                tgTravelParam.Short_QuickTriggerReleaseTravel = temp[2];
                            }
                            else
                            {
                                DebugStringMAFunction(TgMADebugStringErrorIndex.RTError, false);
                            }
                        }
                        break;
                    }
                case TgKeyTravelFunctionIndex.MTFunction:
                    {
                        byte dks_key1 = 0, dks_key2 = 0;
                        short delay = 0;
                        bool result = false;
                        if (this is ITgTravel)
                        {
                            result = HidDevice.GetMTFunction(tgTravelParam.KeyId, ref dks_key1, ref dks_key2, ref delay);
                        }
                        else if (this is ITgTravelV2 || this is ITgTravelV3)
                        {
                            result = HidDevice.GetMTFunctionV2(tgTravelParam.KeyId, ref dks_key1, ref dks_key2, ref delay);
                        }
                        if (result)
                        {
                            tgTravelParam.FunctionId = HyKeyTravelFunctionIndex.MT;
                            tgTravelParam.DKS_Key1 = dks_key1;
                            tgTravelParam.DKS_Key2 = dks_key2;
                            tgTravelParam.Delay_MT = delay;
                        }
                        else
                        {
                            DebugStringMAFunction(TgMADebugStringErrorIndex.MTError, false);
                        }
                        break;
                    }
                case TgKeyTravelFunctionIndex.DKSFunction:
                    {
                        byte dks_key1 = 0, dks_key2 = 0, dks_key3 = 0, dks_key4 = 0;
                        byte trigger1 = 0, trigger2 = 0, trigger3 = 0, trigger4 = 0;
                        if (HidDevice.GetDKSFunction(tgTravelParam.KeyId, ref dks_key1, ref dks_key2, ref dks_key3, ref dks_key4, ref trigger1, ref trigger2, ref trigger3, ref trigger4))
                        {
                            tgTravelParam.FunctionId = HyKeyTravelFunctionIndex.DKS;
                            tgTravelParam.DKS_Key1 = dks_key1;
                            tgTravelParam.DKS_Key2 = dks_key2;
                            tgTravelParam.DKS_Key3 = dks_key3;
                            tgTravelParam.DKS_Key4 = dks_key4;
                            tgTravelParam.TriggerCondition1 = trigger1;
                            tgTravelParam.TriggerCondition2 = trigger2;
                            tgTravelParam.TriggerCondition3 = trigger3;
                            tgTravelParam.TriggerCondition4 = trigger4;
                            DebugStringMAFunction_SUCCESS(tgTravelParam);
                        }
                        else
                        {
                            DebugStringMAFunction(TgMADebugStringErrorIndex.DKSError, false);
                        }
                        break;
                    }
                case TgKeyTravelFunctionIndex.TGLFunction:
                    {
                        byte dks_key1 = 0;
                        short delay = 0;
                        bool result = false;
                        if (this is ITgTravel)
                        {
                            result = HidDevice.GetTGLFunction(tgTravelParam.KeyId, ref dks_key1, ref delay);
                        }
                        else if (this is ITgTravelV2 || this is ITgTravelV3)
                        {
                            result = HidDevice.GetTGLFunctionV2(tgTravelParam.KeyId, ref dks_key1, ref delay);
                        }
                        if (result)
                        {
                            tgTravelParam.FunctionId = HyKeyTravelFunctionIndex.TGL;
                            tgTravelParam.DKS_Key1 = dks_key1;
                            tgTravelParam.Delay_TGL = delay;
                        }
                        else
                        {
                            DebugStringMAFunction(TgMADebugStringErrorIndex.TGLError, false);
                        }
                        break;
                    }
                case TgKeyTravelFunctionIndex.STFunction:
                    {
                        byte mode = 0;
                        if (HidDevice.GetSTFunction(tgTravelParam.KeyId, ref mode))
                        {
                            tgTravelParam.FunctionId = HyKeyTravelFunctionIndex.ST;
                            tgTravelParam.STKey = tgTravelParam.KeyId;
                            tgTravelParam.STMode = mode;
                        }
                        else
                        {
                            DebugStringMAFunction(TgMADebugStringErrorIndex.STError, false);
                        }
                        break;
                    }
                // Normal keys carry a copy of the global travel in both widths, taken from the
                // last global read; a later SetGlobalTravel updates these copies for keys still on
                // NormalTrigger.
                case TgKeyTravelFunctionIndex.NormalTrigger:
                    {
                        tgTravelParam.Global_Travel = TgTravelParam.GlobalTravel;
                        tgTravelParam.Short_Global_Travel = TgTravelParam.Short_GlobalTravel;
                        break;
                    }
                default: break;
            }
        }
        /// <summary>
        /// 获取KEY的行程信息
        /// </summary>
        /// <param name="tgTravelParam">KEY功能参数</param>
        public virtual void GetMAAllKeyInformation(ref TgTravelKeyParam tgTravelParam)
        {
            // Same per-key handling as GetMAAllKeyInformation_Old, but without the single and
            // rapid trigger cases; GetMAFunction reads those in bulk through the list overload.
            switch (tgTravelParam.TgFunctionIndex)
            {
                case TgKeyTravelFunctionIndex.MTFunction:
                    {
                        byte dks_key1 = 0, dks_key2 = 0;
                        short delay = 0;
                        bool result = false;
                        if (this is ITgTravel)
                        {
                            result = HidDevice.GetMTFunction(tgTravelParam.KeyId, ref dks_key1, ref dks_key2, ref delay);
                        }
                        else if (this is ITgTravelV2 || this is ITgTravelV3)
                        {
                            result = HidDevice.GetMTFunctionV2(tgTravelParam.KeyId, ref dks_key1, ref dks_key2, ref delay);
                        }
                        if (result)
                        {
                            tgTravelParam.FunctionId = HyKeyTravelFunctionIndex.MT;
                            tgTravelParam.DKS_Key1 = dks_key1;
                            tgTravelParam.DKS_Key2 = dks_key2;
                            tgTravelParam.Delay_MT = delay;
                        }
                        else
                        {
                            DebugStringMAFunction(TgMADebugStringErrorIndex.MTError, false);
                        }
                        break;
                    }
                case TgKeyTravelFunctionIndex.DKSFunction:
                    {
                        byte dks_key1 = 0, dks_key2 = 0, dks_key3 = 0, dks_key4 = 0;
                        byte trigger1 = 0, trigger2 = 0, trigger3 = 0, trigger4 = 0;
                        if (HidDevice.GetDKSFunction(tgTravelParam.KeyId, ref dks_key1, ref dks_key2, ref dks_key3, ref dks_key4, ref trigger1, ref trigger2, ref trigger3, ref trigger4))
                        {
                            tgTravelParam.FunctionId = HyKeyTravelFunctionIndex.DKS;
                            tgTravelParam.DKS_Key1 = dks_key1;
                            tgTravelParam.DKS_Key2 = dks_key2;
                            tgTravelParam.DKS_Key3 = dks_key3;
                            tgTravelParam.DKS_Key4 = dks_key4;
                            tgTravelParam.TriggerCondition1 = trigger1;
                            tgTravelParam.TriggerCondition2 = trigger2;
                            tgTravelParam.TriggerCondition3 = trigger3;
                            tgTravelParam.TriggerCondition4 = trigger4;
                            DebugStringMAFunction_SUCCESS(tgTravelParam);
                        }
                        else
                        {
                            DebugStringMAFunction(TgMADebugStringErrorIndex.DKSError, false);
                        }
                        break;
                    }
                case TgKeyTravelFunctionIndex.TGLFunction:
                    {
                        byte dks_key1 = 0;
                        short delay = 0;
                        bool result = false;
                        if (this is ITgTravel)
                        {
                            result = HidDevice.GetTGLFunction(tgTravelParam.KeyId, ref dks_key1, ref delay);
                        }
                        else if (this is ITgTravelV2 || this is ITgTravelV3)
                        {
                            result = HidDevice.GetTGLFunctionV2(tgTravelParam.KeyId, ref dks_key1, ref delay);
                        }
                        if (result)
                        {
                            tgTravelParam.FunctionId = HyKeyTravelFunctionIndex.TGL;
                            tgTravelParam.DKS_Key1 = dks_key1;
                            tgTravelParam.Delay_TGL = delay;
                        }
                        else
                        {
                            DebugStringMAFunction(TgMADebugStringErrorIndex.TGLError, false);
                        }
                        break;
                    }
                case TgKeyTravelFunctionIndex.STFunction:
                    {
                        byte mode = 0;
                        if (HidDevice.GetSTFunction(tgTravelParam.KeyId, ref mode))
                        {
                            tgTravelParam.FunctionId = HyKeyTravelFunctionIndex.ST;
                            tgTravelParam.STKey = tgTravelParam.KeyId;
                            tgTravelParam.STMode = mode;
                        }
                        else
                        {
                            DebugStringMAFunction(TgMADebugStringErrorIndex.STError, false);
                        }
                        break;
                    }
                case TgKeyTravelFunctionIndex.NormalTrigger:
                    {
                        tgTravelParam.Global_Travel = TgTravelParam.GlobalTravel;
                        tgTravelParam.Short_Global_Travel = TgTravelParam.Short_GlobalTravel;
                        break;
                    }
                default: break;
            }
        }

        /// <summary>
        /// Bulk read of the single and RT keys collected from one group. singleTgTravelParams is
        /// modified: RT entries are appended to it, and that same list is returned as
        /// TgTravelParams, so the caller sees singles first, then RT keys.
        /// </summary>
        public virtual void GetMAAllKeyInformation(ref List<TgTravelKeyParam> singleTgTravelParams, ref List<TgTravelKeyParam> rtTgTravelParams, out List<TgTravelKeyParam> TgTravelParams)
        {
            TgTravelParams = new List<TgTravelKeyParam>();
            int singleCount = singleTgTravelParams.Count;
            int rtCount = rtTgTravelParams.Count;
            if (singleCount > 0)
            {
                // Ids are taken in list order and the device answer is mapped back by position, so
                // reply index i belongs to singleTgTravelParams[i].
                byte[] singleKeyIds = singleTgTravelParams.Select(obj => obj.KeyId).ToArray();
                byte[] singleKeyTravels = new byte[singleCount];
                if (this is ITgTravel)
                {
                    if (HidDevice.GetSingleTrigger(singleKeyIds, ref singleKeyTravels))
                    {
                        for (int i = 0; i < singleCount; i++)
                        {
                            singleTgTravelParams[i].SingleReleaseTravel = singleTgTravelParams[i].SingleTriggerTravel = singleKeyTravels[i];
                        }
                    }
                    else
                    {
                        DebugStringMAFunction(TgMADebugStringErrorIndex.SingleError, false);
                    }
                }
                else if (this is ITgTravelV2 || this is ITgTravelV3)
                {
                    ushort[] singleKeyTravels_short = new ushort[singleCount];
                    if (HidDevice.GetSingleTrigger(singleKeyIds, ref singleKeyTravels_short))
                    {
                        for (int i = 0; i < singleCount; i++)
                        {
                            singleTgTravelParams[i].Short_SingleReleaseTravel = singleTgTravelParams[i].Short_SingleTriggerTravel = singleKeyTravels_short[i];
                        }
                    }
                    else
                    {
                        DebugStringMAFunction(TgMADebugStringErrorIndex.SingleError, false);
                    }
                }
            }
            if (rtCount > 0)
            {
                byte[] rtKeyIds = rtTgTravelParams.Select(obj=>obj.KeyId).ToArray();
                if (this is ITgTravel)
                {
                    // ITgTravel replies with one packed int per key, decoded byte by byte as in
                    // the per-key path.
                    int[] rtKeyTravels = new int[rtCount];
                    if (HidDevice.GetRTTrigger(rtKeyIds, ref rtKeyTravels))
                    {
                        for (int i = 0; i < rtCount; i++)
                        {
                            rtTgTravelParams[i].InitTriggerTravel = (byte)(rtKeyTravels[i] & 0xFF);
                            rtTgTravelParams[i].QuickTriggerPressTravel = (byte)((rtKeyTravels[i] >> 8) & 0xFF);
                            rtTgTravelParams[i].QuickTriggerReleaseTravel = (byte)((rtKeyTravels[i] >> 16) & 0xFF);
                        }
                    }
                    else
                    {
                        DebugStringMAFunction(TgMADebugStringErrorIndex.RTError, false);
                    }
                }
                else if (this is ITgTravelV2 || this is ITgTravelV3)
                {
                    // V2 and V3 reply with three ushorts per key laid end to end; with two keys,
                    // the second key's initial, press and release values are at positions 3, 4 and
                    // 5.
                    ushort[] rtKeyTravels = new ushort[3 * rtCount];
                    if (HidDevice.GetRTTrigger(rtKeyIds, ref rtKeyTravels))
                    {
                        for (int i = 0; i < rtCount; i++)
                        {
                            rtTgTravelParams[i].Short_InitTriggerTravel = rtKeyTravels[3 * i];
                            rtTgTravelParams[i].Short_QuickTriggerPressTravel = rtKeyTravels[3 * i + 1];
                            rtTgTravelParams[i].Short_QuickTriggerReleaseTravel = rtKeyTravels[3 * i + 2];
                        }
                    }
                    else
                    {
                        DebugStringMAFunction(TgMADebugStringErrorIndex.RTError, false);
                    }
                }
            }
            singleTgTravelParams.AddRange(rtTgTravelParams);
            TgTravelParams = singleTgTravelParams;
        }
         /// <summary>
        /// 设置行程单独的按键功能
        /// </summary>
        /// <param name="param">行程参数</param>
        public virtual bool SetKeyMAFunction(TgTravelKeyParam param)
        {
            bool result = false;

            // Sends one key's travel function, chosen by FunctionId, using the V1 or V2 command
            // according to the interface. Functions other than MT, DKS, TGL, ST and None send
            // nothing and return false. A false result is logged as a set failure.
            switch (param.FunctionId)
            {
                case HyKeyTravelFunctionIndex.MT:
                    {
                        if (this is ITgTravel)
                        {
                            result = HidDevice.SetMTFunction(param.KeyId, param.DKS_Key1, param.DKS_Key2, param.Delay_MT);
                        }
                        else if (this is ITgTravelV2 || this is ITgTravelV3)
                        {
                            result = HidDevice.SetMTFunctionV2(param.KeyId, param.DKS_Key1, param.DKS_Key2, param.Delay_MT);
                        }
                        if (!result)
                        {
                            DebugStringMAFunction(TgMADebugStringErrorIndex.MTError, true);
                        }
                        break;
                    }
                case HyKeyTravelFunctionIndex.DKS:
                    {
                        result = HidDevice.SetDKSFunction(param.KeyId, param.DKS_Key1, param.DKS_Key2, param.DKS_Key3, param.DKS_Key4, param.TriggerCondition1, param.TriggerCondition2, param.TriggerCondition3, param.TriggerCondition4);
                        if (!result)
                        {
                            DebugStringMAFunction(TgMADebugStringErrorIndex.DKSError, true);
                        }
                        break;
                    }
                case HyKeyTravelFunctionIndex.TGL:
                    {
                        if (this is ITgTravel)
                        {
                            result = HidDevice.SetTGLFunction(param.KeyId, param.DKS_Key1, param.Delay_TGL);
                        }
                        else if (this is ITgTravelV2 || this is ITgTravelV3)
                        {
                            result = HidDevice.SetTGLFunctionV2(param.KeyId, param.DKS_Key1, param.Delay_TGL);
                        }
                        if (!result)
                        {
                            DebugStringMAFunction(TgMADebugStringErrorIndex.TGLError, true);
                        }
                        break;
                    }
                case HyKeyTravelFunctionIndex.ST:
                    {
                        result = HidDevice.SetSTFunction(param.KeyId, param.STMode);
                        if (!result)
                        {
                            DebugStringMAFunction(TgMADebugStringErrorIndex.STError, true);
                        }
                        break;
                    }
                // None puts the key back on its base trigger. IMultiTrigger devices get a single
                // trigger at the first TriggerTravel value instead of a normal trigger. Other
                // devices get a normal trigger, or, for a key in RT-SOCD state, only have their ST
                // cleared.
                case HyKeyTravelFunctionIndex.None:
                    {
                        byte[] keys = new byte[] { param.KeyId };
                        if (this is IMultiTrigger)
                        {
                            // On IRTSOCDCoexist devices ST is cleared first by sending 0xFF, the
                            // value GetMultiSTInformation reads as no ST; that result is
                            // overwritten by the single trigger write below.
                            if (this is IRTSOCDCoexist)
                            {
                                result = HidDevice.SetSTFunction(param.KeyId, 0xFF);
                            }
                            if (this is ITgTravel)
                            {
                                // TriggerTravel[0] is turned into steps by dividing by the step
                                // and dropping the fraction, so 1.0 / 0.02 gives 50 for ITgTravel.
                                // Every other device divides by 0.01 here.
                                byte RtTravel = (byte)((this as IMultiTrigger).TriggerTravel[0] / (0.02));
                                byte[] RtTravels = new byte[] { RtTravel };
                                result = HidDevice.SetSingleTrigger(keys, RtTravels);
                            }
                            else
                            {
                                ushort RtTravel = (ushort)((this as IMultiTrigger).TriggerTravel[0] / (0.01));
                                ushort[] RtTravels = new ushort[] { RtTravel };
                                result = HidDevice.SetSingleTrigger(keys, RtTravels);
                            }


                        }
                        else
                        {
                            // A key in RT-SOCD state is released by clearing its ST rather than by
                            // sending a normal trigger. Its TgFunctionIndex is first refreshed
                            // from the device so the cached param shows the function underneath,
                            // and IsRTSOCD is cleared only if the ST clear succeeds.
                            if (this is IRTSOCDCoexist && param.IsRTSOCD == true)
                            {
                                byte functionIndex = 0;
                                result = HidDevice.GetKeyFunction_MA(param.KeyId, ref functionIndex);
                                if (result)
                                {
                                    param.TgFunctionIndex = (TgKeyTravelFunctionIndex)functionIndex;
                                }
                                result = HidDevice.SetSTFunction(param.KeyId, 0xFF);
                                if (result)
                                {
                                    param.IsRTSOCD = false;
                                }
                            }
                            else
                            {
                                result = HidDevice.SetKeyNoramlTrigger(keys);
                            }                            
                        }
                        if (!result)
                        {
                            DebugStringMAFunction(TgMADebugStringErrorIndex.NormarTriggerError, true);
                        }
                        break;
                    }
                default: break;
            }
            return result;
        }

        /// <summary>
        /// 设置多个KEY功能
        /// </summary>
        /// <param name="keyIds"></param>
        /// <param name="travel"></param>
        public virtual bool SetMultiKeySingleFunction(byte[] keyIds, byte travel)
        {
            // Sends keys in groups of MAX_MA_SINGLE_COUNT (8), all at the same travel: 19 ids give
            // two groups of 8, then 3 ids starting at index 16. After each successful group, the
            // cached params of those keys switch to SingleTrigger with press and release both set
            // to travel. The first failure stops further groups and returns false.
            int count = (keyIds.Length / MAX_MA_SINGLE_COUNT);
            int remainder = (keyIds.Length % MAX_MA_SINGLE_COUNT);
            byte[] keys = new byte[MAX_MA_SINGLE_COUNT];
            bool result = true;
            for (int i = 0; i < count; i++)
            {
                Array.Copy(keyIds, i * MAX_MA_SINGLE_COUNT, keys, 0, MAX_MA_SINGLE_COUNT);
                result = HidDevice.SetSingleTrigger(keys, travel);
                if (result)
                {
                    for (int j = 0; j < keys.Length; j++)
                    {
                        // Keys without a cached param are still sent to the device; only the cache
                        // update is skipped.
                        TgTravelKeyParam param = TgTravelParam.TgTravelKeyParams.FirstOrDefault(p => p.KeyId == keys[j]);
                        if (param != null)
                        {
                            param.TgFunctionIndex = TgKeyTravelFunctionIndex.SingleTrigger;
                            param.SingleReleaseTravel = param.SingleTriggerTravel = travel;
                        }
                    }
                }
                else
                {
                    DebugStringMAFunction(TgMADebugStringErrorIndex.SingleError, true);
                    break;
                }
            }
            // The leftover call is made whenever all groups succeeded, with an array of length
            // remainder, which is zero when the id count is a multiple of 8.
            if (result)
            {
                keys = new byte[remainder];
                // Both arms of the test give count * MAX_MA_SINGLE_COUNT, the index of the first
                // leftover id.
                int offSet = count == 0 ? 0 : count * MAX_MA_SINGLE_COUNT;
                Array.Copy(keyIds, offSet, keys, 0, remainder);

                result = HidDevice.SetSingleTrigger(keys, travel);
                if (result)
                {
                    for (int j = 0; j < keys.Length; j++)
                    {
                        TgTravelKeyParam param = TgTravelParam.TgTravelKeyParams.FirstOrDefault(p => p.KeyId == keys[j]);
                        if (param != null)
                        {
                            param.TgFunctionIndex = TgKeyTravelFunctionIndex.SingleTrigger;
                            param.SingleReleaseTravel = param.SingleTriggerTravel = travel;
                        }
                    }
                }
                else
                {
                    DebugStringMAFunction(TgMADebugStringErrorIndex.SingleError, true);
                }
            }
            return result;
        }

        /// <summary>
        /// 设置多个KEY功能
        /// </summary>
        /// <param name="keyIds"></param>
        /// <param name="travel"></param>
        public virtual bool SetMultiKeySingleFunction(byte[] keyIds, ushort travel)
        {
            // ushort version for V2 and V3 devices, grouped by MAX_SHORT_SINGLE_COUNT (14): 19 ids
            // give one group of 14 and then 5 ids from index 14. The cached Short_ travel fields
            // are updated instead of the byte ones.
            int count = (keyIds.Length / MAX_SHORT_SINGLE_COUNT);
            int remainder = (keyIds.Length % MAX_SHORT_SINGLE_COUNT);
            byte[] keys = new byte[MAX_SHORT_SINGLE_COUNT];
            bool result = true;
            for (int i = 0; i < count; i++)
            {
                Array.Copy(keyIds, i * MAX_SHORT_SINGLE_COUNT, keys, 0, MAX_SHORT_SINGLE_COUNT);
                result = HidDevice.SetSingleTrigger(keys, travel);
                if (result)
                {
                    for (int j = 0; j < keys.Length; j++)
                    {
                        TgTravelKeyParam param = TgTravelParam.TgTravelKeyParams.FirstOrDefault(p => p.KeyId == keys[j]);
                        if (param != null)
                        {
                            param.TgFunctionIndex = TgKeyTravelFunctionIndex.SingleTrigger;
                            param.Short_SingleReleaseTravel = param.Short_SingleTriggerTravel = travel;
                        }
                    }
                }
                else
                {
                    DebugStringMAFunction(TgMADebugStringErrorIndex.SingleError, true);
                    break;
                }
            }
            if (result)
            {
                keys = new byte[remainder];
                int offSet = count == 0 ? 0 : count * MAX_SHORT_SINGLE_COUNT;
                Array.Copy(keyIds, offSet, keys, 0, remainder);

                result = HidDevice.SetSingleTrigger(keys, travel);
                if (result)
                {
                    for (int j = 0; j < keys.Length; j++)
                    {
                        TgTravelKeyParam param = TgTravelParam.TgTravelKeyParams.FirstOrDefault(p => p.KeyId == keys[j]);
                        if (param != null)
                        {
                            param.TgFunctionIndex = TgKeyTravelFunctionIndex.SingleTrigger;
                            param.Short_SingleReleaseTravel = param.Short_SingleTriggerTravel = travel;
                        }
                    }
                }
                else
                {
                    DebugStringMAFunction(TgMADebugStringErrorIndex.SingleError, true);
                }
            }
            return result;
        }

        /// <summary>
        /// 设置多个KEY功能
        /// </summary>
        /// <param name="keyIds"></param>
        /// <param name="travels"></param>
        public virtual bool SetMultiKeySingleFunction(byte[] keyIds, byte[] travels)
        {
            // Per-key travel variant: travels must hold at least as many entries as keyIds, and
            // entry i goes with key i. Each group of 8 keys is sent with the matching 8 travels
            // copied alongside.
            int count = keyIds.Length / MAX_MA_SINGLE_COUNT;
            int remainder = keyIds.Length % MAX_MA_SINGLE_COUNT;
            byte[] keys = new byte[MAX_MA_SINGLE_COUNT];
            byte[] travel = new byte[MAX_MA_SINGLE_COUNT];
            bool result = true;
            for (int i = 0; i < count; i++)
            {
                Array.Copy(keyIds, i * MAX_MA_SINGLE_COUNT, keys, 0, MAX_MA_SINGLE_COUNT);
                Array.Copy(travels, i * MAX_MA_SINGLE_COUNT, travel, 0, MAX_MA_SINGLE_COUNT);
                result = HidDevice.SetSingleTrigger(keys, travel);
                if (result)
                {
                    for (int j = 0; j < keys.Length; j++)
                    {
                        TgTravelKeyParam param = TgTravelParam.TgTravelKeyParams.FirstOrDefault(p => p.KeyId == keys[j]);
                        if (param != null)
                        {
                            param.TgFunctionIndex = TgKeyTravelFunctionIndex.SingleTrigger;
                            param.SingleReleaseTravel = param.SingleTriggerTravel = travel[j];
                        }
                    }
                }
                else
                {
                    DebugStringMAFunction(TgMADebugStringErrorIndex.SingleError, true);
                    break;
                }
            }
            if (result)
            {
                keys = new byte[remainder];
                travel = new byte[remainder];
                int offSet = count == 0 ? 0 : count * MAX_MA_SINGLE_COUNT;
                Array.Copy(keyIds, offSet, keys, 0, remainder);
                Array.Copy(travels, offSet, travel, 0, remainder);

                result = HidDevice.SetSingleTrigger(keys, travel);
                if (result)
                {
                    for (int j = 0; j < keys.Length; j++)
                    {
                        TgTravelKeyParam param = TgTravelParam.TgTravelKeyParams.FirstOrDefault(p => p.KeyId == keys[j]);
                        if (param != null)
                        {
                            param.TgFunctionIndex = TgKeyTravelFunctionIndex.SingleTrigger;
                            param.SingleReleaseTravel = param.SingleTriggerTravel = travel[j];
                        }
                    }
                }
                else
                {
                    DebugStringMAFunction(TgMADebugStringErrorIndex.SingleError, true);
                }
            }
            return result;
        }

        /// <summary>
        /// 设置多个KEY功能
        /// </summary>
        /// <param name="keyIds"></param>
        /// <param name="travels"></param>
        public virtual bool SetMultiKeySingleFunction(byte[] keyIds, ushort[] travels)
        {
            // ushort per-key variant. Its groups use MAX_MA_SINGLE_COUNT (8), not the 14 of the
            // single-value ushort overload, and it updates the Short_ fields.
            int count = keyIds.Length / MAX_MA_SINGLE_COUNT;
            int remainder = keyIds.Length % MAX_MA_SINGLE_COUNT;
            byte[] keys = new byte[MAX_MA_SINGLE_COUNT];
            ushort[] travel = new ushort[MAX_MA_SINGLE_COUNT];
            bool result = true;
            for (int i = 0; i < count; i++)
            {
                Array.Copy(keyIds, i * MAX_MA_SINGLE_COUNT, keys, 0, MAX_MA_SINGLE_COUNT);
                Array.Copy(travels, i * MAX_MA_SINGLE_COUNT, travel, 0, MAX_MA_SINGLE_COUNT);
                result = HidDevice.SetSingleTrigger(keys, travel);
                if (result)
                {
                    for (int j = 0; j < keys.Length; j++)
                    {
                        TgTravelKeyParam param = TgTravelParam.TgTravelKeyParams.FirstOrDefault(p => p.KeyId == keys[j]);
                        if (param != null)
                        {
                            param.TgFunctionIndex = TgKeyTravelFunctionIndex.SingleTrigger;
                            param.Short_SingleReleaseTravel = param.Short_SingleTriggerTravel = travel[j];
                        }
                    }
                }
                else
                {
                    DebugStringMAFunction(TgMADebugStringErrorIndex.SingleError, true);
                    break;
                }
            }
            if (result)
            {
                keys = new byte[remainder];
                travel = new ushort[remainder];
                int offSet = count == 0 ? 0 : count * MAX_MA_SINGLE_COUNT;
                Array.Copy(keyIds, offSet, keys, 0, remainder);
                Array.Copy(travels, offSet, travel, 0, remainder);

                result = HidDevice.SetSingleTrigger(keys, travel);
                if (result)
                {
                    for (int j = 0; j < keys.Length; j++)
                    {
                        TgTravelKeyParam param = TgTravelParam.TgTravelKeyParams.FirstOrDefault(p => p.KeyId == keys[j]);
                        if (param != null)
                        {
                            param.TgFunctionIndex = TgKeyTravelFunctionIndex.SingleTrigger;
                            param.Short_SingleReleaseTravel = param.Short_SingleTriggerTravel = travel[j];
                        }
                    }
                }
                else
                {
                    DebugStringMAFunction(TgMADebugStringErrorIndex.SingleError, true);
                }
            }
            return result;
        }

        /// <summary>
        /// 设置多个KEY功能
        /// </summary>
        /// <param name="keyIds"></param>
        /// <param name="travel"></param>
        public virtual bool SetMultiKeyRTFunction(byte[] keyIds, int travel)
        {
            // Sets RT for many keys with one packed int shared by every key, grouped by
            // MAX_MA_RT_COUNT (8). The cache is updated by unpacking that same int: low byte
            // initial, next byte press, third byte release.
            int count = keyIds.Length / MAX_MA_RT_COUNT;
            int remainder = keyIds.Length % MAX_MA_RT_COUNT;
            byte[] keys = new byte[MAX_MA_RT_COUNT];
            bool result = true;
            for (int i = 0; i < count; i++)
            {
                Array.Copy(keyIds, i * MAX_MA_RT_COUNT, keys, 0, MAX_MA_RT_COUNT);
                result = HidDevice.SetRTTrigger(keys, travel);
                if (result)
                {
                    for (int j = 0; j < keys.Length; j++)
                    {
                        TgTravelKeyParam param = TgTravelParam.TgTravelKeyParams.FirstOrDefault(p => p.KeyId == keys[j]);
                        if (param != null)
                        {
                            param.TgFunctionIndex = TgKeyTravelFunctionIndex.RapidTrigger;
                            param.InitTriggerTravel = (byte)(travel & 0xFF);
                            param.QuickTriggerPressTravel = (byte)((travel >> 8) & 0xFF);
                            param.QuickTriggerReleaseTravel = (byte)((travel >> 16) & 0xFF);
                        }
                    }
                }
                else
                {
                    DebugStringMAFunction(TgMADebugStringErrorIndex.RTError, true);
                    break;
                }
            }
            if (result)
            {
                keys = new byte[remainder];
                int offSet = count == 0 ? 0 : count * MAX_MA_RT_COUNT;
                Array.Copy(keyIds, offSet, keys, 0, remainder);

                result = HidDevice.SetRTTrigger(keys, travel);
                if (result)
                {
                    for (int j = 0; j < keys.Length; j++)
                    {
                        TgTravelKeyParam param = TgTravelParam.TgTravelKeyParams.FirstOrDefault(p => p.KeyId == keys[j]);
                        if (param != null)
                        {
                            param.TgFunctionIndex = TgKeyTravelFunctionIndex.RapidTrigger;
                            param.InitTriggerTravel = (byte)(travel & 0xFF);
                            param.QuickTriggerPressTravel = (byte)((travel >> 8) & 0xFF);
                            param.QuickTriggerReleaseTravel = (byte)((travel >> 16) & 0xFF);
                        }
                    }
                }
                else
                {
                    DebugStringMAFunction(TgMADebugStringErrorIndex.RTError, true);
                }
            }
            return result;
        }

        /// <summary>
        /// 设置多个KEY功能
        /// </summary>
        /// <param name="keyIds"></param>
        /// <param name="travel"></param>
        public virtual bool SetMultiKeyRTFunction(byte[] keyIds, ushort[] travel)
        {
            // V2/V3 RT: the same three ushorts (initial, press, release) are sent with every group
            // of MAX_SHORT_RT_COUNT (6) keys, so 14 ids give two groups of 6 and then 2 ids from
            // index 12.
            int count = keyIds.Length / MAX_SHORT_RT_COUNT;
            int remainder = keyIds.Length % MAX_SHORT_RT_COUNT;
            byte[] keys = new byte[MAX_SHORT_RT_COUNT];
            bool result = true;
            for (int i = 0; i < count; i++)
            {
                Array.Copy(keyIds, i * MAX_SHORT_RT_COUNT, keys, 0, MAX_SHORT_RT_COUNT);
                result = HidDevice.SetRTTrigger(keys, travel);
                if (result)
                {
                    for (int j = 0; j < keys.Length; j++)
                    {
                        TgTravelKeyParam param = TgTravelParam.TgTravelKeyParams.FirstOrDefault(p => p.KeyId == keys[j]);
                        if (param != null)
                        {
                            param.TgFunctionIndex = TgKeyTravelFunctionIndex.RapidTrigger;
                            param.Short_InitTriggerTravel = travel[0];
                            param.Short_QuickTriggerPressTravel = travel[1];
                            param.Short_QuickTriggerReleaseTravel = travel[2];
                        }
                    }
                }
                else
                {
                    DebugStringMAFunction(TgMADebugStringErrorIndex.RTError, true);
                    break;
                }
            }
            if (result)
            {
                keys = new byte[remainder];
                int offSet = count == 0 ? 0 : count * MAX_SHORT_RT_COUNT;
                Array.Copy(keyIds, offSet, keys, 0, remainder);

                result = HidDevice.SetRTTrigger(keys, travel);
                if (result)
                {
                    for (int j = 0; j < keys.Length; j++)
                    {
                        TgTravelKeyParam param = TgTravelParam.TgTravelKeyParams.FirstOrDefault(p => p.KeyId == keys[j]);
                        if (param != null)
                        {
                            param.TgFunctionIndex = TgKeyTravelFunctionIndex.RapidTrigger;
                            param.Short_InitTriggerTravel = travel[0];
                            param.Short_QuickTriggerPressTravel = travel[1];
                            param.Short_QuickTriggerReleaseTravel = travel[2];
                        }
                    }
                }
                else
                {
                    DebugStringMAFunction(TgMADebugStringErrorIndex.RTError, true);
                }
            }
            return result;
        }

        /// <summary>
        /// 设置多个KEY功能
        /// </summary>
        /// <param name="keyIds"></param>
        /// <param name="travels"></param>
        public virtual bool SetMultiKeyRTFunction(byte[] keyIds, int[] travels)
        {
            // Per-key packed RT values, 8 keys per group with the matching 8 ints; travels must be
            // at least as long as keyIds.
            int count = keyIds.Length / MAX_MA_RT_COUNT;
            int remainder = keyIds.Length % MAX_MA_RT_COUNT;
            byte[] keys = new byte[MAX_MA_RT_COUNT];
            int[] travel = new int[MAX_MA_RT_COUNT];
            bool result = true;
            for (int i = 0; i < count; i++)
            {
                Array.Copy(keyIds, i * MAX_MA_RT_COUNT, keys, 0, MAX_MA_RT_COUNT);
                Array.Copy(travels, i * MAX_MA_RT_COUNT, travel, 0, MAX_MA_RT_COUNT);
                result = HidDevice.SetRTTrigger(keys, travel);
                if (result)
                {
                    for (int j = 0; j < keys.Length; j++)
                    {
                        TgTravelKeyParam param = TgTravelParam.TgTravelKeyParams.FirstOrDefault(p => p.KeyId == keys[j]);
                        if (param != null)
                        {
                            param.TgFunctionIndex = TgKeyTravelFunctionIndex.RapidTrigger;
                            param.InitTriggerTravel = (byte)(travel[j] & 0xFF);
                            param.QuickTriggerPressTravel = (byte)((travel[j] >> 8) & 0xFF);
                            param.QuickTriggerReleaseTravel = (byte)((travel[j] >> 16) & 0xFF);
                        }
                    }
                }
                else
                {
                    DebugStringMAFunction(TgMADebugStringErrorIndex.RTError, true);
                    break;
                }
            }
            if (result)
            {
                keys = new byte[remainder];
                travel = new int[remainder];
                int offSet = count == 0 ? 0 : count * MAX_MA_RT_COUNT;
                Array.Copy(keyIds, offSet, keys, 0, remainder);
                Array.Copy(travels, offSet, travel, 0, remainder);

                result = HidDevice.SetRTTrigger(keys, travel);
                if (result)
                {
                    for (int j = 0; j < keys.Length; j++)
                    {
                        TgTravelKeyParam param = TgTravelParam.TgTravelKeyParams.FirstOrDefault(p => p.KeyId == keys[j]);
                        if (param != null)
                        {
                            param.TgFunctionIndex = TgKeyTravelFunctionIndex.RapidTrigger;
                            param.InitTriggerTravel = (byte)(travel[j] & 0xFF);
                            param.QuickTriggerPressTravel = (byte)((travel[j] >> 8) & 0xFF);
                            param.QuickTriggerReleaseTravel = (byte)((travel[j] >> 16) & 0xFF);
                        }
                    }
                }
                else
                {
                    DebugStringMAFunction(TgMADebugStringErrorIndex.RTError, true);
                }
            }
            return result;
        }
        /// <summary>
        /// 全键常规Trigger
        /// </summary>
        /// <param name="travel">设定值</param>
        public virtual bool SetGlobalTravel(byte travel)
        {
            // A travel of 0 is raised to 1 before sending. On success, every cached key on
            // NormalTrigger gets the new global value, while keys on other functions keep theirs.
            travel = (byte)((travel == 0) ? 1 : travel);
            bool result = HidDevice.SetGlobalTriggerTravel(travel);
            if (!result)
            {
                DebugStringMAFunction(TgMADebugStringErrorIndex.GlobalError, true);
            }
            else
            {
                foreach (var param in TgTravelParam.TgTravelKeyParams)
                {
                    if (param.TgFunctionIndex == TgKeyTravelFunctionIndex.NormalTrigger)
                    {
                        param.Global_Travel = travel;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// 全键常规Trigger
        /// </summary>
        /// <param name="travel">设定值</param>
        public virtual bool SetGlobalTravel(ushort travel)
        {
            // ushort form for V2 and V3, with the same 0-to-1 rule, updating Short_Global_Travel.
            travel = (ushort)((travel == 0) ? 1 : travel);
            bool result = HidDevice.SetGlobalTriggerTravel(travel);
            if (!result)
            {
                DebugStringMAFunction(TgMADebugStringErrorIndex.GlobalError, true);
            }
            else
            {
                foreach (var param in TgTravelParam.TgTravelKeyParams)
                {
                    if (param.TgFunctionIndex == TgKeyTravelFunctionIndex.NormalTrigger)
                    {
                        param.Short_Global_Travel = travel;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// 获取全键常规Trigger
        /// </summary>
        /// <param name="travel">设定值</param>
        public virtual bool GetGlobalTravel(ref byte travel)
        {
            // A failure is logged as a global read error; travel keeps whatever the device call
            // left in it.
            bool bstate = HidDevice.GetGlobalTriggerTravel(ref travel);
            if (!bstate)
            {
                DebugStringMAFunction(TgMADebugStringErrorIndex.GlobalError, false);
            }
            return bstate;
        }
        /// <summary>
        /// 获取全键常规Trigger
        /// </summary>
        /// <param name="travel">设定值</param>
        public virtual bool GetGlobalTravel(ref ushort travel)
        {
            bool bstate = HidDevice.GetGlobalTriggerTravel(ref travel);
            if (!bstate)
            {
                DebugStringMAFunction(TgMADebugStringErrorIndex.GlobalError, false);
            }
            return bstate;
        }
        /// <summary>
        /// 恢复KEY全键Trigger
        /// </summary>
        public virtual bool SetAllKeyGlobalTrigger()
        {
            bool result = true;
            // Only keys not already on NormalTrigger are sent, in groups of MAX_MA_GLOBAL_COUNT
            // (57): 60 such keys give one group of 57 and one of 3. For each successful group, the
            // cached keys are marked NormalTrigger and given the cached global travel of the
            // matching width.
            List<TgTravelKeyParam> hyTravelParams = new List<TgTravelKeyParam>();
            for (int i = 0; i < TgTravelParam.TgTravelKeyParams.Count; i++)
            {
                if (TgTravelParam.TgTravelKeyParams[i].TgFunctionIndex != TgKeyTravelFunctionIndex.NormalTrigger)
                {
                    hyTravelParams.Add(TgTravelParam.TgTravelKeyParams[i]);
                }
            }
            int count = hyTravelParams.Count / MAX_MA_GLOBAL_COUNT;
            int remainder = hyTravelParams.Count % MAX_MA_GLOBAL_COUNT;
            byte[] keys = new byte[MAX_MA_GLOBAL_COUNT];
            for (int i = 0; i < count; i++)
            {
                for (int j = 0; j < MAX_MA_GLOBAL_COUNT; j++)
                {
                    keys[j] = hyTravelParams[i * MAX_MA_GLOBAL_COUNT + j].KeyId;
                }
                result = HidDevice.SetKeyNoramlTrigger(keys);
                if (result)
                {
                    for (int j = 0; j < keys.Length; j++)
                    {
                        TgTravelKeyParam param = TgTravelParam.TgTravelKeyParams.FirstOrDefault(p => p.KeyId == keys[j]);
                        if (param != null)
                        {
                            param.TgFunctionIndex = TgKeyTravelFunctionIndex.NormalTrigger;
                            if (this is ITgTravel)
                            {
                                param.Global_Travel = TgTravelParam.GlobalTravel;
                            }
                            else if (this is ITgTravelV2 || this is ITgTravelV3)
                            {
                                param.Short_Global_Travel = TgTravelParam.Short_GlobalTravel;
                            }
                        }
                    }
                }
                else
                {
                    DebugStringMAFunction(TgMADebugStringErrorIndex.RTError, true);
                    break;
                }
            }
            if (result)
            {
                keys = new byte[remainder];
                for (int j = 0; j < remainder; j++)
                {
                    keys[j] = hyTravelParams[j + count * MAX_MA_GLOBAL_COUNT].KeyId;
                }
                result = HidDevice.SetKeyNoramlTrigger(keys);
                if (result)
                {
                    for (int j = 0; j < keys.Length; j++)
                    {
                        TgTravelKeyParam param = TgTravelParam.TgTravelKeyParams.FirstOrDefault(p => p.KeyId == keys[j]);
                        if (param != null)
                        {
                            param.TgFunctionIndex = TgKeyTravelFunctionIndex.NormalTrigger;
                            if (this is ITgTravel)
                            {
                                param.Global_Travel = TgTravelParam.GlobalTravel;
                            }
                            else if (this is ITgTravelV2 || this is ITgTravelV3)
                            {
                                param.Short_Global_Travel = TgTravelParam.Short_GlobalTravel;
                            }
                        }
                    }
                }
                else
                {
                    DebugStringMAFunction(TgMADebugStringErrorIndex.RTError, true);
                }
            }
            return result;
        }

        /// <summary>
        /// 恢复KEY全键Trigger
        /// </summary>
        public virtual bool SetAllKeyGlobalTrigger(HyTravelProfile hyTravelProfile)
        {
            bool result = true;
            List<TgTravelKeyParam> hyTravelParams = new List<TgTravelKeyParam>();
            for (int i = 0; i < TgTravelParam.TgTravelKeyParams.Count; i++)
            {
                if (TgTravelParam.TgTravelKeyParams[i].TgFunctionIndex != TgKeyTravelFunctionIndex.NormalTrigger)
                {
                    hyTravelParams.Add(TgTravelParam.TgTravelKeyParams[i]);
                }
            }
            int count = hyTravelParams.Count / MAX_MA_GLOBAL_COUNT;
            int remainder = hyTravelParams.Count % MAX_MA_GLOBAL_COUNT;
            byte[] keys = new byte[MAX_MA_GLOBAL_COUNT];
            for (int i = 0; i < count; i++)
            {
                for (int j = 0; j < MAX_MA_GLOBAL_COUNT; j++)
                {
                    keys[j] = hyTravelParams[i * MAX_MA_GLOBAL_COUNT + j].KeyId;
                }
                result = HidDevice.SetKeyNoramlTrigger(keys);
                if (result)
                {
                    for (int j = 0; j < keys.Length; j++)
                    {
                        TgTravelKeyParam param = TgTravelParam.TgTravelKeyParams.FirstOrDefault(p => p.KeyId == keys[j]);
                        if (param != null)
                        {
                            param.TgFunctionIndex = TgKeyTravelFunctionIndex.NormalTrigger;
                            if (this is ITgTravel)
                            {
                                param.Global_Travel = TgTravelParam.GlobalTravel;
                            }
                            else if (this is ITgTravelV2 || this is ITgTravelV3)
                            {
                                param.Short_Global_Travel = TgTravelParam.Short_GlobalTravel;
                            }
                        }
                    }
                }
                else
                {
                    DebugStringMAFunction(TgMADebugStringErrorIndex.RTError, true);
                    break;
                }
            }
            if (result)
            {
                keys = new byte[remainder];
                for (int j = 0; j < remainder; j++)
                {
                    keys[j] = hyTravelParams[j + count * MAX_MA_GLOBAL_COUNT].KeyId;
                }
                result = HidDevice.SetKeyNoramlTrigger(keys);
                if (result)
                {
                    for (int j = 0; j < keys.Length; j++)
                    {
                        TgTravelKeyParam param = TgTravelParam.TgTravelKeyParams.FirstOrDefault(p => p.KeyId == keys[j]);
                        if (param != null)
                        {
                            param.TgFunctionIndex = TgKeyTravelFunctionIndex.NormalTrigger;
                            if (this is ITgTravel)
                            {
                                param.Global_Travel = TgTravelParam.GlobalTravel;
                            }
                            else if (this is ITgTravelV2 || this is ITgTravelV3)
                            {
                                param.Short_Global_Travel = TgTravelParam.Short_GlobalTravel;
                            }
                        }
                    }
                }
                else
                {
                    DebugStringMAFunction(TgMADebugStringErrorIndex.RTError, true);
                }
            }
            return result;
        }
        /// <summary>
        /// 错误信息筛选Debug
        /// </summary>
        /// <param name="index">错误信息</param>
        /// <param name="isSet">是否为设置</param>
        public void DebugStringMAFunction(TgMADebugStringErrorIndex index, bool isSet)
        {
            // Maps an error kind and direction to a fixed text. An unknown kind produces an empty
            // string, which is still logged.
            string output = "";
            switch (index)
            {
                case TgMADebugStringErrorIndex.SingleError:
                    {
                        if (isSet)
                        {
                            output = "MA Single Trigger Set Fail !!!";
                        }
                        else
                        {
                            output = "MA Single Trigger Get Fail !!!";
                        }
                        break;
                    }
                case TgMADebugStringErrorIndex.RTError:
                    {
                        if (isSet)
                        {
                            output = "MA RT Trigger Set Fail !!!";
                        }
                        else
                        {
                            output = "MA RT Trigger Get Fail !!!";
                        }
                        break;
                    }
                case TgMADebugStringErrorIndex.GlobalError:
                    {
                        if (isSet)
                        {
                            output = "MA Global Trigger Set Fail !!!";
                        }
                        else
                        {
                            output = "MA Global Trigger Get Fail !!!";
                        }
                        break;
                    }
                case TgMADebugStringErrorIndex.MTError:
                    {
                        if (isSet)
                        {
                            output = "MA MT Set Fail !!!";
                        }
                        else
                        {
                            output = "MA MT Get Fail !!!";
                        }
                        break;
                    }
                case TgMADebugStringErrorIndex.TGLError:
                    {
                        if (isSet)
                        {
                            output = "MA TGL Set Fail !!!";
                        }
                        else
                        {
                            output = "MA TGL Get Fail !!!";
                        }
                        break;
                    }
                case TgMADebugStringErrorIndex.DKSError:
                    {
                        if (isSet)
                        {
                            output = "MA DKS Set Fail !!!";
                        }
                        else
                        {
                            output = "MA DKS Get Fail !!!";
                        }
                        break;
                    }
                case TgMADebugStringErrorIndex.STError:
                    {
                        if (isSet)
                        {
                            output = "MA ST Set Fail !!!";
                        }
                        else
                        {
                            output = "MA ST Get Fail !!!";
                        }
                        break;
                    }
                case TgMADebugStringErrorIndex.NormarTriggerError:
                    {
                        if (isSet)
                        {
                            output = "MA NormalTrigger Set Fail !!!";
                        }
                        else
                        {
                            output = "MA NormalTrigger Get Fail !!!";
                        }
                        break;
                    }
                default: break;
            }
            ToolLibrary.DebugEx.DebugString(output);
        }

        /// <summary>
        /// 成功的返回值信息
        /// </summary>
        /// <param name="param">KEY信息</param>
        public void DebugStringMAFunction_SUCCESS(TgTravelKeyParam param)
        {
            switch (param.TgFunctionIndex)
            {
                case TgKeyTravelFunctionIndex.SingleTrigger:
                    {
                        string output = string.Format("SingleTrigger KeyId = {0},TriggerTravel = {1}", param.KeyId, param.SingleTriggerTravel);
                        break;
                    }
                case TgKeyTravelFunctionIndex.RapidTrigger:
                    {
                        string output = string.Format("RTTrigger KeyId = {0},InitTriggerTravel = {1},PressTriggerTravel = {2},ReleaseTriggerTravel = {3}",
                            param.KeyId, param.InitTriggerTravel, param.QuickTriggerPressTravel, param.QuickTriggerReleaseTravel);
                        break;
                    }
                default: break;
            }
            if (param.FunctionId == HyKeyTravelFunctionIndex.DKS)
            {
                string output = string.Format("DKS KeyId = {0},KeyId ={1},DKS_Keys=[0x{2:X2},0x{3:X2}，0x{4:X2}，0x{5:X2}],Trigger=[0x{6:X2},0x{7:X2},0x{8:X2},0x{9:X2}]",
                            param.KeyId, param.KeyId,
                            param.DKS_Key1, param.DKS_Key2, param.DKS_Key3, param.DKS_Key4,
                            param.TriggerCondition1, param.TriggerCondition2, param.TriggerCondition3, param.TriggerCondition4);
            }
        }
        /// <summary>
        /// 动态行程还原
        /// </summary>
        public void ResetAllTravelInformation()
        {
            // The default global travel divided by the global step gives the value in steps; the
            // ITgTravel defaults 1.50 / 0.02 give 75. The cast drops any fraction, and for
            // ITgTravel devices the value is narrowed to a byte.
            ushort global = (ushort)(TgTravelParam.DefaultGlobalTravel / TgTravelParam.Global_Step);
            bool result = false;
            if (this is ITgTravel)
            {
                result = SetGlobalTravel((byte)global);
            }
            else if (this is ITgTravelV2 || this is ITgTravelV3)
            {
                result = SetGlobalTravel(global);
            }
            // Keys are moved to NormalTrigger only when the global write succeeded. The method
            // returns nothing, so failures are visible only in the log.
            if (result)
            {
                // Same grouping by 57 as SetAllKeyGlobalTrigger, but the cache gets the new
                // default global value instead of the previously cached one.
                List<TgTravelKeyParam> hyTravelParams = new List<TgTravelKeyParam>();
                for (int i = 0; i < TgTravelParam.TgTravelKeyParams.Count; i++)
                {
                    if (TgTravelParam.TgTravelKeyParams[i].TgFunctionIndex != TgKeyTravelFunctionIndex.NormalTrigger)
                    {
                        hyTravelParams.Add(TgTravelParam.TgTravelKeyParams[i]);
                    }
                }
                int count = hyTravelParams.Count / MAX_MA_GLOBAL_COUNT;
                int remainder = hyTravelParams.Count % MAX_MA_GLOBAL_COUNT;
                byte[] keys = new byte[MAX_MA_GLOBAL_COUNT];
                for (int i = 0; i < count; i++)
                {
                    for (int j = 0; j < MAX_MA_GLOBAL_COUNT; j++)
                    {
                        keys[j] = hyTravelParams[i * MAX_MA_GLOBAL_COUNT + j].KeyId;
                    }
                    result = HidDevice.SetKeyNoramlTrigger(keys);
                    if (result)
                    {
                        for (int j = 0; j < keys.Length; j++)
                        {
                            TgTravelKeyParam param = TgTravelParam.TgTravelKeyParams.FirstOrDefault(p => p.KeyId == keys[j]);
                            if (param != null)
                            {
                                param.TgFunctionIndex = TgKeyTravelFunctionIndex.NormalTrigger;
                                if (this is ITgTravel)
                                {
                                    param.Global_Travel = (byte)global;
                                }
                                else if (this is ITgTravelV2 || this is ITgTravelV3)
                                {
                                    param.Short_Global_Travel = global;
                                }
                            }
                        }
                    }
                    else
                    {
                        DebugStringMAFunction(TgMADebugStringErrorIndex.RTError, true);
                        break;
                    }
                }
                if (result)
                {
                    keys = new byte[remainder];
                    for (int j = 0; j < remainder; j++)
                    {
                        keys[j] = hyTravelParams[j + count * MAX_MA_GLOBAL_COUNT].KeyId;
                    }
                    result = HidDevice.SetKeyNoramlTrigger(keys);
                    if (result)
                    {
                        for (int j = 0; j < keys.Length; j++)
                        {
                            TgTravelKeyParam param = TgTravelParam.TgTravelKeyParams.FirstOrDefault(p => p.KeyId == keys[j]);
                            if (param != null)
                            {
                                param.TgFunctionIndex = TgKeyTravelFunctionIndex.NormalTrigger;
                                if (this is ITgTravel)
                                {
                                    param.Global_Travel = (byte)global;
                                }
                                else if (this is ITgTravelV2 || this is ITgTravelV3)
                                {
                                    param.Short_Global_Travel = global;
                                }
                            }
                        }
                    }
                    else
                    {
                        DebugStringMAFunction(TgMADebugStringErrorIndex.RTError, true);
                    }
                }
            }
        }

        /// <summary>
        /// Requires IMultiTrigger: TriggerTravel[0] is read through an as-cast, which yields null
        /// otherwise and throws. All cached keys are set to a single trigger at that travel,
        /// converted with the step of the device's travel kind (0.02, 0.01 or 0.005), so 1.0
        /// becomes 50, 100 or 200 steps. The result is not returned.
        /// </summary>
        public void ResetAllSingelTravelInformation()
        {
            bool result = false;
            // Ids come from the cached travel list, so only keys read by ReadTravelInformation are
            // reset.
            byte[] keyIDs = new byte[TgTravelParam.TgTravelKeyParams.Count];
            for (int i = 0; i < TgTravelParam.TgTravelKeyParams.Count; i++)
            {
                keyIDs[i] = TgTravelParam.TgTravelKeyParams[i].KeyId;
            }

            if (this is ITgTravel)
            {
                byte RtTravel = (byte)((this as IMultiTrigger).TriggerTravel[0] / (0.02));
                result = this.SetMultiKeySingleFunction(keyIDs, RtTravel);
            }
            else if (this is ITgTravelV2)
            {
                ushort RtTravel = (ushort)((this as IMultiTrigger).TriggerTravel[0] / (0.01));
                result = this.SetMultiKeySingleFunction(keyIDs, RtTravel);
            }
            else if (this is ITgTravelV3)
            {
                ushort RtTravel = (ushort)((this as IMultiTrigger).TriggerTravel[0] / (0.005));
                result = this.SetMultiKeySingleFunction(keyIDs, RtTravel);
            }
        }
        /// <summary>
        /// 设置动态行程推荐设置
        /// </summary>
        public bool SetRecomendTravel(ProfileType type)
        {
            bool result = true;
            // Loads a preset HyTravelProfile for type and applies it: all keys go back to the
            // global trigger, then the preset's single-trigger keys and rapid-trigger keys are
            // set. Preset key entries are usage ids, mapped to device ids through
            // GetTgKeyIdByUsageId. A null preset leaves the device untouched and returns true.
            HyTravelProfile profile = new HyTravelProfile();
            profile = profile.GetGameProfile(type);
            if (profile != null)
            {
                if (this is ITgTravel)
                {
                    this.SetAllKeyGlobalTrigger();
                    byte[] singleKeyIds = new byte[profile.SingleTravelKeys.Count];
                    byte[] singleTravels = new byte[profile.SingleTravelKeys.Count];
                    for (int i = 0; i < profile.SingleTravelKeys.Count; i++)
                    {
                        singleKeyIds[i] = GetTgKeyIdByUsageId(profile.SingleTravelKeys[i]);
                        // Preset travel is divided by ten times RT_Step, which is 0.2 for
                        // ITgTravel ranges, and truncated to a byte.
                        singleTravels[i] = (byte)(profile.SingleTravels[i] / (TgTravelParam.RT_Step * 10d));
                    }
                    result = SetMultiKeySingleFunction(singleKeyIds, singleTravels);
                    if (!result) return false;
                    byte[] rtKeyIds = new byte[profile.QuickTravelList.Count];
                    int[] rtTravels = new int[profile.QuickTravelList.Count];
                    for (int i = 0; i < profile.QuickTravelList.Count; i++)
                    {
                        rtKeyIds[i] = GetTgKeyIdByUsageId(profile.QuickTravelList[i]);
                        // Packed as release | pressed << 8 | release << 16, so the low byte, which
                        // GetMAAllKeyInformation reads back as initial travel, carries the release
                        // value: release 5 and pressed 3 give 0x050305.
                        rtTravels[i] = (int)(profile.QuickTReleaseTravel / (TgTravelParam.RT_Step * 10d)) |
                                        (int)(profile.QuickTPressedTravel / (TgTravelParam.RT_Step * 10d)) << 8 |
                                        (int)(profile.QuickTReleaseTravel / (TgTravelParam.RT_Step * 10d)) << 16;
                    }
                    result = SetMultiKeyRTFunction(rtKeyIds, rtTravels);
                }
                else if (this is ITgTravelV2 || this is ITgTravelV3)
                {
                    // V2/V3 divide by a hundred times the global step, which is 1.0 for V2 and 0.5
                    // for V3. A preset global of 0 falls back to the current Short_GlobalTravel.
                    ushort global = (ushort)((profile.GlobalTravel == 0 ? TgTravelParam.Short_GlobalTravel : profile.GlobalTravel) / (TgTravelParam.Global_Step * 100d));
                    result = this.SetGlobalTravel(global);
                    this.SetAllKeyGlobalTrigger();
                    byte[] singleKeyIds = new byte[profile.SingleTravelKeys.Count];
                    ushort[] singleTravels = new ushort[profile.SingleTravelKeys.Count];
                    for (int i = 0; i < profile.SingleTravelKeys.Count; i++)
                    {
                        singleKeyIds[i] = this.GetTgKeyIdByUsageId(profile.SingleTravelKeys[i]);
                        singleTravels[i] = (ushort)(profile.SingleTravels[i] / (TgTravelParam.RT_Step * 100d));
                    }
                    result = this.SetMultiKeySingleFunction(singleKeyIds, singleTravels);
                    if (!result) return false;
                    singleKeyIds = new byte[profile.QuickTravelList.Count];
                    ushort[] rtTravels = new ushort[3];
                    // RT keys are sent one per SetRTTrigger call with the same three values, and
                    // result keeps only the last call's outcome.
                    for (int i = 0; i < profile.QuickTravelList.Count; i++)
                    {
                        byte[] rtKeyIds = new byte[1];
                        rtKeyIds[0] = this.GetTgKeyIdByUsageId(profile.QuickTravelList[i]);
                        rtTravels[0] = (ushort)(profile.QuickInitTravel / (TgTravelParam.RT_Step * 100d));
                        rtTravels[1] = (ushort)(profile.QuickTPressedTravel / (TgTravelParam.RT_Step * 100d));
                        rtTravels[2] = (ushort)(profile.QuickTReleaseTravel / (TgTravelParam.RT_Step * 100d));
                        result = this.HidDevice.SetRTTrigger(rtKeyIds, rtTravels);
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// The base version returns 0 for every usage id; unless a subclass overrides it, every
        /// preset key in SetRecomendTravel resolves to id 0.
        /// </summary>
        public virtual byte GetTgKeyIdByUsageId(byte usageId)
        {
            return 0;
        }

        /// <summary>
        /// 预设DKS方案的边距
        /// </summary>
        public virtual System.Windows.Thickness PresetDksMargin
        {
            get
            {
                return new Thickness(0, 0, 0, 0);
            }
        }

        public virtual bool IsSupportAddProfile
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Restores travel defaults, then applies a preset for profile indexes 1 to 3.
        /// IMultiTrigger devices get only the single-trigger reset; result is not set on that path,
        /// so the preset step is skipped and false is returned. Other devices reset all keys to the
        /// default global trigger and write the global default again, and that write decides
        /// whether presets follow.
        /// </summary>
        public virtual bool ResetTravelProfile()
        {
            bool result = false;
            if (this is ITgTravel)
            {
                if (this is IMultiTrigger)
                {
                    ResetAllSingelTravelInformation();
                }
                else
                {
                    ResetAllTravelInformation();
                    byte global = (byte)(TgTravelParam.DefaultGlobalTravel / TgTravelParam.Global_Step);
                    result = SetGlobalTravel(global);
                }
            }
            else if (this is ITgTravelV2 || this is ITgTravelV3)
            {
                if (this is IMultiTrigger)
                {
                    ResetAllSingelTravelInformation();
                }
                else
                {
                    ResetAllTravelInformation();
                    ushort global = (ushort)(TgTravelParam.DefaultGlobalTravel / TgTravelParam.Global_Step);
                    result = SetGlobalTravel(global);
                }
            }
            if (result)
            {
                // sel_profile_id picks the preset: 1, 2 and 3 each map to a ProfileType per travel
                // kind, and index 3 has a preset only on ITgTravel devices. Index 0 and anything
                // above 3 keep plain defaults.
                if (sel_profile_id == 1)
                {
                    if (this is ITgTravel)
                    {
                        result = SetRecomendTravel(ProfileType.Game_WLDL);
                    }
                    else if (this is ITgTravelV2 || this is ITgTravelV3)
                    {
                        result = SetRecomendTravel(ProfileType.Game_FPS);
                    }
                }
                else if (sel_profile_id == 2)
                {

                    if (this is ITgTravel)
                    {
                        result = SetRecomendTravel(ProfileType.Game_CSGO);
                    }
                    else if (this is ITgTravelV2 || this is ITgTravelV3)
                    {
                        result = SetRecomendTravel(ProfileType.Game_AdvanceFPS);
                    }

                }
                else if (sel_profile_id == 3)
                {
                    if (this is ITgTravel)
                    {
                        result = SetRecomendTravel(ProfileType.Game_Rainbow);
                    }
                }
            }

            return result;
        }

        public virtual bool IsSupportAiFunction
        {
            get { return false; }
        }

        /// <summary>
        /// 打开官网Ai设计页面
        /// </summary>
        /// <returns>是否成功打开</returns>
        public virtual bool OpenAiWebSite()
        {   
            // Ai_Website is handed to Process.Start, which returns null when no new process is
            // started, for example when an already running program takes the address. A false
            // result therefore does not by itself mean the page failed to open.
            return System.Diagnostics.Process.Start(Ai_Website)!= null;
        }

        /// <summary>
        /// 是否支持多ST
        /// </summary>
        public virtual bool IsSupportSTFunction
        {
            get { return false; }
        }

        /// <summary>
        /// Holds the UI ranges and step sizes for one travel kind, together with the last global
        /// travel read and the per-key state. The Min, Max, Step and Default fields share one unit,
        /// while GlobalTravel and Short_GlobalTravel hold device step counts derived by dividing by
        /// the step.
        /// </summary>
        public class TgTravelInformation
        {
            public double Global_Min;
            public double Global_Max;
            public double Single_Max;
            public double Single_Min;
            public double RT_Max;
            public double RT_Min;
            public double Global_Step;
            public double Single_Step;
            public double RT_Step;
            /// <summary>
            /// Byte global for ITgTravel devices; V2 and V3 fill Short_GlobalTravel instead, and
            /// each kind leaves the other field at 0.
            /// </summary>
            public byte GlobalTravel;
            public ushort Short_GlobalTravel;
            public double DefaultRtTravel_Pressed;
            public double DefaultRtTravel_Release;
            public double DefaultGlobalTravel;
            List<TgTravelKeyParam> _tgTraverKeyParams;

            /// <summary>
            /// The key list starts empty rather than null; ReadTravelInformation replaces it with a
            /// new list on each read.
            /// </summary>
            public TgTravelInformation()
            {
                TgTravelKeyParams = new List<TgTravelKeyParam>();
            }
            public List<TgTravelKeyParam> TgTravelKeyParams
            {
                get { return _tgTraverKeyParams; }
                set { _tgTraverKeyParams = value; }
            }
        }
        public enum TgMADebugStringErrorIndex
        {
            SingleError,
            RTError,
            GlobalError,
            MTError,
            TGLError,
            DKSError,
            NormarTriggerError,
            STError,
        }

        public virtual bool IsSupportAudioCustom
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// 是否支持链接按键切换连模式
        /// </summary>
        public virtual bool IsSupportLink
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// 是否支持修改关机时间
        /// </summary>
        public virtual bool IsSuppportAdjustSleepTime
        {
            get { return true; }
        }

        /// <summary>
        /// 是否支持设置FN功能
        /// </summary>
        public virtual bool IsSuppportSetFnKey
        {
            get { return true; }
        }
        #endregion
    }
}
