/*
 * Abstract base for one connected HID peripheral, plus the static code that finds such devices.
 * ScanDevice loads each assembly listed in ProductDllPaths and collects the DeviceBase subclasses
 * it finds. It hands the wired types to UsbHidDeviceBase for enumeration and the wireless types to
 * every dongle; DeviceArrival and DeviceRemove repeat the same type matching for a single vid/pid
 * on hot-plug. Each instance keeps its profiles in ObscProfiles, with a deep copy in
 * ObscProfileBackup, mirrors them to numbered XML files under profileDirectory, and tracks the
 * selected list index in sel_profile_id. Changing that index saves it to the ini file, applies the
 * profile's sensor and LED settings, makes the matching profile active on the hardware and raises
 * ProfileSelectedChanged. A background worker polls the foreground process every half second,
 * switches to a profile linked to it, and later returns to the index last chosen by other code.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Media;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using ToolLibrary;

using LangLibrary;
using UsbHidDevice;
using System.IO;
using System.Windows.Documents;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Reflection;
using UiLibrary;
// 增加V2.0.21回车功能，请勿删除
// 增加V2.0.21 光耦统计，请勿删除
using System.Diagnostics;


namespace BelteTor
{
    /// <summary>
    /// Serializable abstract base that product classes extend in two ways: with hardware access
    /// through the abstract members, and with marker interfaces such as IDpi, ILed or IWireless.
    /// The Is.../Has... capability properties below are derived from those interfaces by type
    /// tests, not from stored flags.
    /// </summary>
    [Serializable]
    public abstract class DeviceBase : NotificationBase
    {
        // Properties of class.
        private ushort _vid;
        private ushort _pid;
        private string _devicePath;
        private List<string> _devicePaths;
        private List<string> _physicalNames;
        private bool _isFnButtonPressed;
        private bool _isNewPlug;
        private BitmapImage _productImage;
        private string _productName;
        private string _productInfo;
        private int _fwVersion;
        private string _serialNumber = "";
        private DeviceType _deviceType;
        private FirmwareType _fwType;
        /// <summary>
        /// Ini handler; CopyDataDirectory builds it on configFilePath, and
        /// ProfileSelectedChangedFunc writes the selected index into it whenever there was a
        /// previous selection, so it must be set before such a selection change.
        /// </summary>
        private CaldeLor.CIniFileHandler _ini;
        private UsbHidDeviceBase _hidDevice;
        private int _picWidthFront;
        private int _picHeightFront;
        private int _picWidthSide;
        private int _picHeightSide;
        private bool _isSupportNotification;
        private bool _isSupportResponseTime;
        private string _productLink = "https://www.lanberio.com/";
        public List<string> LiftedModels = new List<string>();
        /// <summary>
        /// Milliseconds slept before each JmDevice active check in DeviceArrival, so the total wait
        /// grows with the number of such devices in the list.
        /// </summary>
        private const int ScanDelayTime = 300;

        /// <summary>
        /// Directory and config paths; CopyDataDirectory copies them from another device, and
        /// profileDirectory is where the numbered profile XML files are read, written and deleted.
        /// </summary>
        public string dataDirectory;
        public string profileDirectory;
        public string macroDirectory;
        public string configFilePath;

        private KeyButtonParamBase _currentButton;

        private bool _isActive = true;

        /// <summary>
        /// Holds the backup profile displaced by SetFunctionDefault so that one SetFunctionBackup
        /// call can put it back; it is null when nothing is pending.
        /// </summary>
        protected ProfileBase _profileTemp;

        // 记录切换图的层数：0-SFN；1-单击FN+FN；2-长按FN
        public byte sel_fn_layer = 0;

        // 增加V2.0.21回车功能，请勿删除
        protected int _proactiveSelProfileId;
        /// <summary>
        /// _sel_profile_id is an index into ObscProfiles, not the device's ProfileId.
        /// _proactiveSelProfileId above keeps the last index set by anything other than the profile
        /// monitor, and the monitor returns to it once no linked application is in front.
        /// </summary>
        protected int _sel_profile_id;

        // Variables used by class.
        // Config Parameters List.

        public static List<string> ProductDllPaths { get => s_productDllPaths; set => s_productDllPaths = value; }

        // Arrays to store param.
        public ObservableCollection<KeyButtonParamBase> ObscKeyButtons = new ObservableCollection<KeyButtonParamBase>();
        public ObservableCollection<KeyButtonParamBase> ObscFnKeyButtons = new ObservableCollection<KeyButtonParamBase>();

        public List<LabelParamBase> ListLabelParams = new List<LabelParamBase>();
        public List<LabelParamBase> ListFnLabelParams = new List<LabelParamBase>();
        public List<KeyTravelLabelParam> ListTravelParams = new List<KeyTravelLabelParam>();

        /// <summary>
        /// Cleared by the monitor's progress handler just before it sets sel_profile_id, so that
        /// change leaves _proactiveSelProfileId alone; the setter turns the flag back on right
        /// afterwards.
        /// </summary>
        private bool _isProactive = true;

        public ObservableCollection<ProfileBase> _obscProfiles = new ObservableCollection<ProfileBase>();
        /// <summary>
        /// Kept as a deep copy of ObscProfiles made through Clone, indexed by the same selected
        /// index, so edits to the live profiles can be rolled back to it or compared with it.
        /// </summary>
        public ObservableCollection<ProfileBase> ObscProfileBackup = new ObservableCollection<ProfileBase>();

        private ObservableCollection<ProfileInfomation> _obscProfileInfo = new ObservableCollection<ProfileInfomation>();
        private ObservableCollection<FrameSubPage> _obscPages = new ObservableCollection<FrameSubPage>();
        /// <summary>
        /// Static, so all device instances share the same text, macro package and macro lists, and
        /// the Binding counters on their items.
        /// </summary>
        public static ObservableCollection<TextBase> ObscTexts = new ObservableCollection<TextBase>();
        public static ObservableCollection<MacroPackage> ObscMacroPkg = new ObservableCollection<MacroPackage>();
        public static ObservableCollection<MacroInfo> ObscMacroInfo = new ObservableCollection<MacroInfo>();

        /* Stores the product dll path. */
        private static List<string> s_productDllPaths = new List<string>();

        /* Delegate functions. */
        public delegate void JmKeyboardRemoveEvent();
        public static JmKeyboardRemoveEvent JmKeyboardRemove;
        // 增加V2.0.21回车功能，请勿删除
        public delegate void ProfileSelectedChangedEvent(byte profileID, int selectedId, int oldId);
        /// <summary>
        /// Raised at the end of ProfileSelectedChangedFunc with three values: the device profile
        /// number, the new index and the previous index, which is negative when _sel_profile_id
        /// held a negative value.
        /// </summary>
        public ProfileSelectedChangedEvent ProfileSelectedChanged;
        // 增加V2.0.21，支持切换配置通知协议开关，请勿删除
        public delegate void SwicthProfilesNotifyEvent();
        public SwicthProfilesNotifyEvent SwicthProfilesNotifty;
        /// <summary>
        /// SetProfileActive sets IsManualSetProfile to true just before it writes a new active
        /// profile to the hardware; nothing in this class clears it.
        /// </summary>
        public bool IsManualSetProfile = false;
        public bool IsManualSetDpi = false;
        public bool IsManualSetLed = false;

        /// <summary>
        /// DeviceArrival keeps any HyOHIDDevice whose IsSupportDriverFunc is false in the list
        /// without running the duplicate test on it.
        /// </summary>
        public bool IsSupportDriverFunc = true;
        public bool IsFirstInSupportDriver = true;

        #region Abstract functions.

        /// <summary>
        /// Hardware operations each product class must supply. The profile helpers here call
        /// SetKeyButtonFunction with a profile, a layer (0 for normal keys, 1 for Fn keys) and
        /// saveImmediately false.
        /// </summary>
        public abstract void SetDeviceMode(DeviceMode mode);
        public abstract void GetDeviceMode(ref byte mode);
        public abstract bool GetHardWare();
        public abstract bool CopyHardWare(DeviceBase device);
        public abstract bool SetKeyButtonFunction(KeyButtonParamBase Param, bool saveImmediately = false);
        public abstract bool SetKeyButtonFunction(KeyButtonParamBase Param, ProfileBase profile, byte layer, bool saveImmediately = false);
        public abstract bool GetProfiles();
        public abstract bool CopyProfiles(DeviceBase device);
        public abstract bool SaveProfiles();
        public abstract bool ResetProfile(byte profileId);
        public abstract bool NoticeResetProfile(byte profileId);
        public abstract bool IsUnstorability(KeyButtonUnit Param, ProfileBase profile);

        #endregion

        #region Constructor and destructor.

        /// <summary>
        /// Parameterless constructor used by Activator.CreateInstance in ScanDevice, DeviceArrival
        /// and DeviceRemove to read a type's Vid, Pid and dongle data before any hardware is
        /// opened.
        /// </summary>
        public DeviceBase() { }
        public DeviceBase(UInt16 vid, UInt16 pid)
        {
            Vid = vid;
            Pid = pid;
        }
        /// <summary>
        /// Wraps an already opened HID device. deviceObject must be a UsbHidDeviceBase, because the
        /// result of the as-cast is dereferenced at once; the path and interface-name lists are
        /// copied, so later changes to the device's own lists do not show here.
        /// </summary>
        public DeviceBase(UInt16 vid, UInt16 pid, object deviceObject)
        {
            Vid = vid;
            Pid = pid;
            UsbHidDeviceBase device = deviceObject as UsbHidDeviceBase;
            HidDevice = device;
            DevicePath = device.FilePath;
            DevicePaths = new List<string>(device.Paths);
            PhysicalNames = new List<string>(device.phNames);
            IsFnButtonPressed = IsNewPlug = false;
        }
        ~DeviceBase() { }

        #endregion
        #region Properties

        /// <summary>
        /// Vendor ID.
        /// </summary>
        public UInt16 Vid
        {
            get { return _vid; }
            set { _vid = value; }
        }

        /// <summary>
        /// Product ID.
        /// </summary>
        public UInt16 Pid
        {
            get { return _pid; }
            set { _pid = value; }
        }

        /// <summary>
        /// Physical Name.
        /// </summary>
        public string DevicePath
        {
            get { return _devicePath; }
            set { _devicePath = value; }
        }

        /// <summary>
        /// Physical Device Path List.
        /// </summary>
        public List<string> DevicePaths
        {
            get { return _devicePaths; }
            set { _devicePaths = value; }
        }

        /// <summary>
        /// Physical Interface Name List.
        /// </summary>
        public List<string> PhysicalNames
        {
            get { return _physicalNames; }
            set { _physicalNames = value; }
        }

        /// <summary>
        /// Indicate whether Fn button is Pressed.
        /// </summary>
        public bool IsFnButtonPressed
        {
            get { return _isFnButtonPressed; }
            set { _isFnButtonPressed = value; }
        }

        /// <summary>
        /// Indicate whether device is new plug.
        /// </summary>
        public bool IsNewPlug
        {
            get { return _isNewPlug; }
            set { _isNewPlug = value; }
        }

        /// <summary>
        /// Product image.
        /// </summary>
        public BitmapImage ProductImage
        {
            get { return _productImage; }
            set { _productImage = value; }
        }

        /// <summary>
        /// Device name.
        /// </summary>
        public virtual string ProductName
        {
            get { return _productName; }
            set { _productName = value; }
        }

        public virtual string FwProductName
        {
            // Returns ProductName unless a product overrides it.
            get { return this.ProductName; }
        }

        /// <summary>
        /// Device information.
        /// </summary>
        public string ProductInfo
        {
            get { return _productInfo; }
            set { _productInfo = value; }
        }
        
        /// <summary>
        /// Firmware version embedded in USB device.
        /// </summary>
        public Int32 FwVersion
        {
            get { return _fwVersion; }
            set { _fwVersion = value; }
        }

        /// <summary>
        /// Support firmware update tool
        /// </summary>
        public virtual string FwUpdateTool
        {
            get { return "LANBERIO_Device_FirmwareUpdater.exe"; }
        }

        /// <summary>
        /// Driver version.
        /// </summary>
        public virtual int SwVersion
        {
            // Get-only auto-property, so it stays 0 unless a product overrides it.
            get;
        }

        /// <summary>
        /// Device serial num.
        /// </summary>
        public string SerialNumber
        {
            get { return _serialNumber; }
            set { _serialNumber = value; }
        }

        public DeviceType DevType
        {
            get { return _deviceType; }
            set { _deviceType = value; }
        }

        public FirmwareType FwType
        {
            get { return this._fwType; }
            set { this._fwType = value; }
        }

        public CaldeLor.CIniFileHandler Ini
        {
            get { return _ini; }
            set { _ini = value; }
        }

        public UsbHidDeviceBase HidDevice
        {
            get { return _hidDevice; }
            set { _hidDevice = value; }
        }

        /// <summary>
        /// Front picture width.
        /// </summary>
        public int PicWidthFront
        {
            get { return _picWidthFront; }
            set { _picWidthFront = value; }
        }

        /// <summary>
        /// Front picture height.
        /// </summary>
        public int PicHeightFront
        {
            get { return _picHeightFront; }
            set { _picHeightFront = value; }
        }

        /// <summary>
        /// Side picture width.
        /// </summary>
        public int PicWidthSide
        {
            get { return _picWidthSide; }
            set { _picWidthSide = value; }
        }

        /// <summary>
        /// Side picture height.
        /// </summary>
        public int PicHeightSide
        {
            get { return _picHeightSide; }
            set { _picHeightSide = value; }
        }

        /// <summary>
        /// To check product is supported Welveren function or not.
        /// </summary>
        public bool IsWelverenDevice
        {
            get
            {
                // True only for TgDeviceBase subclasses.
                if (this is TgDeviceBase)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// To check whether product supports DPI function.
        /// If product is a DPI device, the IsDpiDevice will be true, otherwise the IsDpiDevice will be false.
        /// </summary>
        public bool IsSupportDpi
        {
            get
            {
                if (this is IDpi)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// To check whether product supports LED function.
        /// </summary>
        public bool IsSupportLed
        {
            get 
            {
                // Bluetooth devices report no LED support here even when they implement ILed,
                // whereas IsLedDevice below ignores the Bluetooth case.
                if (this is ILed && !(this is IBluetooth))
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// To check whether product has LED.
        /// </summary>
        public bool IsLedDevice
        {
            get
            {
                if (this is ILed)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// To check whether product supports LCD function.
        /// </summary>
        public bool HasLcd
        {
            get
            {
                // Either of the two LCD interfaces counts.
                if (this is ILcd || this is IJmLcd)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// To check whether product is wireless device.
        /// </summary>
        public bool IsWirelessDevice
        {
            get
            {
                if (this is IWireless)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// To check whether product is bluetooth device.
        /// </summary>
        public bool IsBtDevice
        {
            get
            {
                if (this is IBluetooth)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// To check whether product has battery level.
        /// </summary>
        public bool HasBattery
        {
            get
            {
                if (this is IBattery)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// To check whether product sensor parameters is adjustable.
        /// </summary>
        public bool IsSupportSensor
        {
            get
            {
                if (this is ISensor)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// To check whether product supports DPI Led function.
        /// </summary>
        public bool IsSupportDpiLed
        {
            get
            {
                if (this is IDpiLed)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// To check whether product supports lifted function.
        /// </summary>
        public bool IsSupportLifted
        {
            get
            {
                // Either of the two lifted interfaces counts.
                if (this is ILifted || this is ILiftedJm)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// To check whether product supports Angle snapping.
        /// </summary>
        public bool IsSupportAngleSnapping
        {
            get
            {
                if (this is IAngleSnapping)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// To check whether product supports ripple control.
        /// </summary>
        public bool IsSupportRippleControl
        {
            get
            {
                if (this is IRippleControl)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// To check whether product supports sensor calibration.
        /// </summary>
        public bool IsSupportSensorCalibrate
        {
            get
            {
                if (this is ISensorCalibrate)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// To check whether product supports long range mode.
        /// </summary>
        public virtual bool IsSupprotLongDistanceMode { get; set; }

        /// <summary>
        /// To check whether product supports notification mode.
        /// </summary>
        public bool IsSupportNotification
        {
            get { return _isSupportNotification; }
            set { _isSupportNotification = value; }
        }

        /// <summary>
        /// To check whether product supports report rate setting.
        /// </summary>
        public virtual bool IsEnableReportRateEdit
        {
            // By default report rate editing is allowed; products override this to turn it off.
            get { return true; }
        }

        /// <summary>
        /// To check whether product supports response time setting.
        /// </summary>
        public virtual bool IsSupportResponseTime
        {
            get { return _isSupportResponseTime; }
            set { _isSupportResponseTime = value; }
        }

        /// <summary>
        /// To check whether product supports miss program setting.
        /// </summary>
        public virtual bool IsSupportThree
        {
            get { return false; }
        }

        /// <summary>
        /// To check whether product supports jx firmware.
        /// If no, UI will hide some func.
        /// </summary>
        public virtual bool IsJxFirmware
        {
            // Defaults to true; products override it.
            get { return true; }
        }

        public string ProductLink
        {
            // Read-only; its value comes from the field initializer.
            get { return _productLink; }
        }

        /// <summary>
        /// To check whether product supports lcd open switch.
        /// </summary>
        public virtual bool IsSupportLcdOpenSwitch
        {
            get { return false; }
        }

        /// <summary>
        /// DeviceArrival uses IsActive together with SerialNumber to recognise duplicates: two
        /// entries with the same serial number and the same IsActive value are treated as one
        /// device.
        /// </summary>
        public bool IsActive
        {
            get { return _isActive; }
            set { _isActive = value; }
        }

        #endregion

        #region Functions

        /// <summary>
        /// Debug string.
        /// </summary>
        /// <param name="value">output message.</param> 
        public static void DebugString(string value)
        {
            // Every message is tagged with the TgDeviceBase type name, whichever class makes the
            // call.
            DebugEx.DebugString(typeof(TgDeviceBase).Name, value);
        }

        /// <summary>
        /// Is Two bytes array equal.
        /// </summary>
        /// <param name="obj">obj.</param> 
        /// <param name="target">target.</param> 
        public static bool EqualsBytes(byte[] obj, byte[] target)
        {
            // Both arrays must be non-null. One null and two nulls both give false, and two arrays
            // give true only with equal length and identical bytes. For example {1,2} against
            // {1,3} fails at index 1.
            if (obj == null && target != null)
            {
                return false;
            }

            if (obj != null && target == null)
            {
                return false;
            }

            if (obj == null && target == null)
            {
                return false;
            }

            if (obj.Length != target.Length)
            {
                return false;
            }

            for (int i = 0; i < obj.Length; i++)
            {
                if (obj[i] != target[i])
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Sets the path to find dlls.
        /// </summary>
        /// <param name="dllPaths">Dll path list.</param> 
        public static void SetDllPath(List<string> dllPaths)
        {
            // Stores a copy, so later changes to the caller's list do not change the paths
            // ScanDevice loads.
            ProductDllPaths = new List<string>(dllPaths);
        }

        /// <summary>
        /// Rebuilds the wired-device and dongle lists from scratch. vidPids, types and wlTypes are
        /// cleared and refilled, and DeviceArrival and DeviceRemove take their type lists from the
        /// caller. listNotSupport is passed through to the HID enumeration.
        /// </summary>
        public static void ScanDevice(ref ObservableCollection<DeviceBase> devices,
                                      ref ObservableCollection<DeviceBase> dongles,
                                      ref List<uint> vidPids,
                                      ref List<Type> types,
                                      ref List<Type> wlTypes,
                                      ref List<int> listNotSupport)
        {
            // Dongle count taken before the lists are cleared; it is passed to each dongle's
            // ScanDevice below as the flag dongleNum == 0.
            int dongleNum = dongles.Count();
            foreach (DeviceBase dev in devices)
            {
                // Every previous entry is closed before the lists are emptied, so no handle from
                // an earlier scan stays open.
                dev.CloseDevice();
            }
            devices.Clear();

            foreach (DeviceBase dongle in dongles)
            {
                dongle.CloseDevice();
            }
            dongles.Clear();

            List<DeviceBase> devList = new List<DeviceBase>();

            vidPids.Clear();
            types.Clear();
            wlTypes.Clear();

            // A DLL that fails to load or to reflect is logged with its path and skipped; the
            // remaining DLLs are still scanned.
            foreach (string s in ProductDllPaths)
            {
                try
                {
                    Assembly assm = Assembly.LoadFrom(s);

                    if (null != assm)
                    {
                        foreach (Type type in assm.GetTypes())
                        {
                            if (type.IsSubclassOf(typeof(DeviceBase)))
                            {
                                // Wireless types are only recorded, not instantiated here; they
                                // are found through the dongles' ScanDevice call further down.
                                if (typeof(IWireless).IsAssignableFrom(type))
                                {
                                    //Don't need call CreateInstance function.
                                    wlTypes.Add(type);
                                    continue;
                                }
                                else if (!typeof(IWireless).IsAssignableFrom(type))
                                {
                                    DeviceBase dev = Activator.CreateInstance(type) as DeviceBase;
                                    /* Removes dongle device. */
                                    if ((dev is IDongle) && (((IDongle)dev).ConnectablePid.Length == 1 && ((IDongle)dev).ConnectablePid[0] == 0))
                                    {
                                        continue;
                                    }
                                    else
                                    {
                                        types.Add(type);
                                        string name = type.FullName;
                                        // A second instance is created by full name so GetVidPid
                                        // can be called through reflection; its packed result is
                                        // added to vidPids, one entry per type added to types.
                                        object instance = assm.CreateInstance(name);
                                        object vidPid = type.GetMethod("GetVidPid").Invoke(instance, null);
                                        vidPids.Add((UInt32)vidPid);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    DeviceBase.DebugString(string.Format("{0}, dll path ={1}", ex.Message, s));
                }
            }

            // The HID enumeration receives the recorded types and fills devList with instances for
            // matching devices.
            UsbHidDeviceBase.ScanDevice(ref devList, types, ref listNotSupport);

            List<DeviceBase> result = new List<DeviceBase>();

            // Found devices that implement IDongle go into the caller's dongles collection in
            // place; all others go into the new device list.
            foreach (DeviceBase dev in devList)
            {
                if (dev is IDongle)
                {
                    dongles.Add(dev);
                }
                else
                {
                    result.Add(dev);
                }
            }

            // Each dongle adds the wireless devices behind it to result, matching them against
            // wlTypes.
            foreach (IDongle d in dongles)
            {
                d.ScanDevice(ref result, wlTypes, dongleNum == 0);
            }

            // The ref parameter receives a new collection, so the caller's variable now points to
            // a different object; anything still bound to the old collection does not see the new
            // devices.
            devices = new ObservableCollection<DeviceBase>(result);
        }

        /// <summary>
        /// Handles one hot-plugged device. The type argument 0 matches against the wired types and
        /// 1 against the wireless types; any other value returns at once. newDevice is filled
        /// either by a dongle or by the HID layer.
        /// </summary>
        public static void DeviceArrival(ref ObservableCollection<DeviceBase> devices,
                                         ref ObservableCollection<DeviceBase> dongles,
                                         List<Type> devTypes,
                                         List<Type> wlTypes,
                                         ref DeviceBase newDevice,
                                         UInt32 vid,
                                         UInt32 pid,
                                         int type)
        {
            List<Type> findTypes = new List<Type>();
            List<Type>  types;
            if (0 == type)
            {
                types = devTypes;
            }
            else if (1 == type)
            {
                types = wlTypes;
            }
            else
            {
                return;
            }

            foreach (Type t in types)
            {
                // Walks up the base types and stops at DeviceBase itself or at the first type that
                // implements IWireless or IBluetooth, inherited interfaces included. A type
                // stopped by IBluetooth alone matches neither branch below.
                Type tParent = t;

                while ((null != tParent.BaseType) &&
                        (tParent != typeof(DeviceBase)) &&
                        (null == tParent.GetInterface("IWireless")) &&
                        (null == tParent.GetInterface("IBluetooth")))
                {
                    tParent = tParent.BaseType;
                }
                // Wired types: every type with a matching vid/pid is collected, since there is no
                // break here. The exception is dongle classes whose ConnectablePid is the single
                // value 0.
                if (tParent == typeof(DeviceBase))
                {
                    DeviceBase tempDevice = Activator.CreateInstance(t) as DeviceBase;

                    if (tempDevice.Vid == vid &&
                        tempDevice.Pid == pid && 
                        /* Removes dongle device. */
                        !((tempDevice is IDongle) && (((IDongle)tempDevice).ConnectablePid.Length == 1 && ((IDongle)tempDevice).ConnectablePid[0] == 0)))
                    {
                        findTypes.Add(t);
                    }
                }
                else
                {
                    // Wireless types: the first one with a matching vid/pid is taken and the loop
                    // ends, whether or not a JmDongle with the same JmDevType that lists its Pid
                    // was found.
                    if (null != tParent.GetInterface("IWireless"))
                    {
                        DeviceBase tempDevice = Activator.CreateInstance(t) as DeviceBase;
                        if (tempDevice.Vid == vid && tempDevice.Pid == pid)
                        {
                            bool isConnenct = false;
                            foreach (var item in dongles)
                            {
                                // The cast to JmDeviceBase requires every wireless type that
                                // reaches this test to derive from it whenever a JmDongle is in
                                // the list.
                                if (item is JmDongle && ((JmDongle)item).ConnectablePid.Contains(tempDevice.Pid) && ((JmDeviceBase)tempDevice).JmDevType == ((JmDongle)item).JmDevType)
                                {
                                    findTypes.Add(t);
                                    isConnenct = true;
                                    break;
                                }
                            }

                            if (isConnenct)
                            {
                                break;
                            }

                            findTypes.Add(t);
                            break;
                        }
                    }
                }
            }

            if (findTypes.Count > 0)
            {
                // A single wireless match is handed to every dongle. Any other result, a lone
                // wired match included, goes to the HID layer.
                if (1 == findTypes.Count && (null != findTypes[0].GetInterface("IWireless")))
                {
                    foreach (IDongle dongle in dongles)
                    {
                        if (null != dongle)
                        {
                            dongle.DeviceArrival(ref newDevice, findTypes[0]);

                            // After a dongle delivers a device, other wireless entries with the
                            // same serial number and the same IsActive value are dropped as
                            // duplicates. Everything else, newDevice included, goes into a fresh
                            // collection.
                            if (null != newDevice)
                            {
                                List <DeviceBase> tempDeves = new List<DeviceBase>();

                                foreach (DeviceBase dev in devices)
                                {
                                    if (dev is JmDevice)
                                    {
                                        (dev as JmDevice).CheckActive();
                                    }

                                    if ((true == dev.IsWirelessDevice) &&
                                        (dev != newDevice) &&  
                                        (0 == dev.SerialNumber.CompareTo(newDevice.SerialNumber)) &&
                                        (dev.IsActive == newDevice.IsActive))
                                    {
                                        DebugString("------------------------------------>Pos1 : device=" + dev);
                                    }
                                    else
                                    {
                                        tempDeves.Add(dev);
                                    }
                                }
                                // Replaces the caller's collection object, as ScanDevice does.
                                devices = new ObservableCollection<DeviceBase>(tempDeves);
                            }
                        }
                    }
                }
                else
                {
                    // UsbHidDeviceBase.DeviceArrival receives the collection and the candidate
                    // types and sets newDevice; the value 300 is passed straight through to it.
                    UsbHidDeviceBase.DeviceArrival(devices, findTypes, ref newDevice, 300);

                    if (null != newDevice)
                    {
                        List<DeviceBase> tempDeves= new List<DeviceBase>();

                        foreach (DeviceBase dev in devices)
                        {
                            // HyOHIDDevice entries without driver support are always kept and skip
                            // the duplicate test.
                            if (dev is HyOHIDDevice && !(dev as HyOHIDDevice).IsSupportDriverFunc)
                            {
                                tempDeves.Add(dev);
                            }
                            else
                            {
                                if (dev is JmDevice)
                                {
                                    // Each JmDevice waits ScanDelayTime before its active state is
                                    // read again. The fresh IsActive value is then used in the
                                    // comparison below.
                                    HighPrecisionTimer.Sleep(ScanDelayTime);
                                    (dev as JmDevice).IsActive = (dev as JmDevice).CheckActive();
                                }

                                // An entry stays if it is newDevice itself, has a different serial
                                // number, or differs in IsActive. For example, an older entry with
                                // newDevice's serial number and the same active state is removed.
                                if ((dev == newDevice) ||  
                                    (0 != dev.SerialNumber.CompareTo(newDevice.SerialNumber)) ||
                                    (dev.IsActive != newDevice.IsActive))
                                {
                                    tempDeves.Add(dev);
                                }
                            }
                        }

                        devices = new ObservableCollection<DeviceBase>(tempDeves);
                    }
                }
            }
        }

        /// <summary>
        /// Counterpart of DeviceArrival for unplugging. The same type argument and the same
        /// base-type walk decide whether the removal goes to the dongles or to the HID layer.
        /// </summary>
        public static void DeviceRemove(ref ObservableCollection<DeviceBase> devices,
                                        ref ObservableCollection<DeviceBase> dongles,
                                        List<Type> devTypes,
                                        List<Type> wlTypes,
                                        UInt32 vid,
                                        UInt32 pid,
                                        int type)
        {
            List<Type> findTypes = new List<Type>();
            List<Type> types;

            if (0 == type)
            {
                types = devTypes;
            }
            else if (1 == type)
            {
                types = wlTypes;
            }
            else
            {
                return;
            }

            foreach (Type t in types)
            {
                Type tParent = t;

                while ((null != tParent.BaseType) &&
                        (tParent != typeof(DeviceBase)) &&
                        (null == tParent.GetInterface("IWireless")) &&
                        (null == tParent.GetInterface("IBluetooth")))
                {
                    tParent = tParent.BaseType;
                }

                // A wired non-dongle match ends the search. Dongle types are all collected and the
                // search goes on, except those whose ConnectablePid is the single value 0, which
                // are skipped.
                if (tParent == typeof(DeviceBase))
                {
                    DeviceBase tempDevice = Activator.CreateInstance(t) as DeviceBase;
                    if (tempDevice.Vid == vid && tempDevice.Pid == pid)
                    {
                        /* If is dongle device, remove dongle receiver. */
                        if (tempDevice is IDongle)
                        {
                            if(((IDongle)tempDevice).ConnectablePid.Length == 1 && ((IDongle)tempDevice).ConnectablePid[0] == 0)
                            {
                                continue;
                            }
                            else
                            {
                                findTypes.Add(t);
                            }
                        }
                        else
                        {
                            findTypes.Add(t);
                            break;
                        }
                    }
                }
                else
                {
                    if (null != tParent.GetInterface("IWireless"))
                    {
                        DeviceBase tempDevice = Activator.CreateInstance(t) as DeviceBase;
                        if (tempDevice.Vid == vid && tempDevice.Pid == pid)
                        {
                            findTypes.Add(t);
                            break;
                        }
                    }
                }
            }

            if (findTypes.Count > 0)
            {
                // With a single wireless match, each dongle removes its own devices of that type
                // from the list.
                if ((1 == findTypes.Count) && (null != findTypes[0].GetInterface("IWireless")))
                {
                    foreach (IDongle dongle in dongles)
                    {
                        dongle.DeviceRemove(ref devices, findTypes[0]);
                    }
                }
                else
                {
                    foreach (var findType in findTypes)
                    {
                        if (typeof(IDongle).IsAssignableFrom(findType))
                        {
                            // The dongles list is iterated through a copy because
                            // UsbHidDeviceBase.DeviceRemove receives it by ref and may change or
                            // replace it.
                            List<DeviceBase> donglesCopy = new List<DeviceBase>(dongles);

                            foreach (IDongle dongle in donglesCopy)
                            {
                                if (findType == dongle.GetType())
                                {
                                    // Snapshot taken before pruning. Comparing it by reference
                                    // with the dongles that remain gives the unplugged ones, which
                                    // are closed and gathered in removeList.
                                    List<DeviceBase> donglesBefore = new List<DeviceBase>(dongles);
                                    UsbHidDeviceBase.DeviceRemove(ref dongles);
                                    List<DeviceBase> removeList = new List<DeviceBase>();
                                    foreach (DeviceBase dev in donglesBefore)
                                    {
                                        bool isExit = false;
                                        foreach(DeviceBase remaining in dongles)
                                        {
                                            if(dev == remaining)
                                            {
                                                isExit = true;
                                            }
                                        }
                                        if(!isExit)
                                        {
                                            dev.CloseDevice();
                                            removeList.Add(dev);
                                        }
                                    }

                                    {
                                        // Removes from devices every entry whose DevicePath equals
                                        // that of a removed dongle, but only for dongles carrying
                                        // this event's vid/pid. devList is a copy, so the removals
                                        // do not disturb the loop.
                                        List<DeviceBase> devList = new List<DeviceBase>(devices);
                                        foreach (DeviceBase removeDevs in removeList)
                                        {
                                            if (null != removeDevs && removeDevs.Vid == vid && removeDevs.Pid == pid)
                                            {
                                                foreach (DeviceBase dev in devList)
                                                {
                                                    if (0 == dev.DevicePath.CompareTo(removeDevs.DevicePath))
                                                    {
                                                        devices.Remove(dev);
                                                    }
                                                }
                                            }
                                        }
                                        // Stops after the first dongle instance of this type,
                                        // because one pruning pass already covers the whole
                                        // dongles list.
                                        break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // A non-dongle match lets the HID layer prune devices once and ends
                            // the loop.
                            UsbHidDeviceBase.DeviceRemove(ref devices);
                            break;
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Creates program directory, such as xml, profile and driver directory.
        /// </summary>
        public virtual bool CreateDataDirectory(string homeDirectiory)
        {
            // Default does nothing and returns true.
            return true;
        }

        /// <summary>
        /// Copies data directory.
        /// </summary>
        public virtual bool CopyDataDirectory(DeviceBase device)
        {
            // Takes over another device's directories and opens a new Ini handler on the same
            // config path, so both devices read and write the same files.
            dataDirectory = device.dataDirectory;
            profileDirectory = device.profileDirectory;
            macroDirectory = device.macroDirectory;
            configFilePath = device.configFilePath;
            Ini = new CaldeLor.CIniFileHandler(configFilePath);
            return true;
        }

        public KeyButtonParamBase CurrentButton
        {
            get { return _currentButton; }
            // Set through the base class's SetValue, unlike most properties here, which use plain
            // setters.
            set { SetValue(ref _currentButton, value); }
        }

        /// <summary>
        /// These defaults return true without touching time, so callers keep the value they passed
        /// in.
        /// </summary>
        public virtual bool GetKeyResponseTime(ProfileBase profile, ref byte time) { return true; }

        public virtual bool SetKeyResponseTime(ProfileBase profile, byte time) { return true; }

        public virtual bool SetFunctionDefault()
        {
            // Order matters. The current backup is parked in _profileTemp first; then the backup
            // is replaced with a deep copy of the live profile and written to its numbered file.
            // SetFunctionBackup can undo only the in-memory step, so the file keeps the new
            // content.
            _profileTemp = Clone(ObscProfileBackup[sel_profile_id]);
            ObscProfileBackup[sel_profile_id] = Clone(ObscProfiles[sel_profile_id]);
            BackupHarddiskProfile(sel_profile_id, ObscProfileBackup[sel_profile_id]);
            return true;
        }

        public virtual bool SetFunctionBackup()
        {
            // Restores the backup parked by the last SetFunctionDefault and then clears it. A
            // second call without a new SetFunctionDefault changes nothing.
            if (null != _profileTemp)
            {
                ObscProfileBackup[sel_profile_id] = Clone(_profileTemp);
                _profileTemp = null;
            }
            return true;
        }

        /// <summary>
        /// Default is 6; products can override it.
        /// </summary>
        public virtual uint MAX_MEMORY_PROFILE { get { return 6; } }

        // V2.0.21 新增，兼容配置枚举和下标
        public virtual byte sel_profile
        {
            get
            {
                int value;
                // Device profile number for the selected entry: the current profile's ProfileId
                // when it is above 0, otherwise 1. For example, an empty list and a ProfileId of 0
                // both give 1.
                if (null != CurrentProfile && CurrentProfile.ProfileId > 0)
                {
                    value = CurrentProfile.ProfileId;
                }
                else
                {
                    value = 1;
                }

                return (byte)value;
            }
        }

        public virtual int sel_profile_id
        {
            get { return _sel_profile_id; }
            set
            {
                // Setting the current value does nothing. A negative value is stored silently,
                // with no notification, ini write or hardware change.
                if (_sel_profile_id != value)
                {
                    if (value >= 0)
                    {
                        int oldId = _sel_profile_id;
                        _sel_profile_id = value;

                        // Only changes that do not come from the profile monitor update
                        // _proactiveSelProfileId. Resetting _isProactive makes the next change
                        // count as proactive again.
                        if (_isProactive)
                        {
                            _proactiveSelProfileId = value;
                        }

                        _isProactive = true;

                        DebugEx.DebugString($"sleProfile ={this.sel_profile} _sel_profile_id={value}");

                        // The notification and the change handler run after the field is updated,
                        // so handlers that read sel_profile_id, CurrentProfile or sel_profile see
                        // the new selection.
                        NotifyPropertyChanged(nameof(sel_profile_id));

                        ProfileSelectedChangedFunc(this.sel_profile, value, oldId);
                    }
                    else
                    {
                        _sel_profile_id = value;
                    }
                }
            }
        }

        public ProfileBase CurrentProfile
        {
            get
            {
                {
                    // Returns null instead of throwing when the list is missing or empty, or when
                    // the index is negative or past the end.
                    if (null == ObscProfiles || ObscProfiles.Count == 0)
                    {
                        return null;
                    }
                    if (sel_profile_id < 0 || sel_profile_id >= ObscProfiles.Count)
                    {
                        return null;
                    }

                    return ObscProfiles[sel_profile_id];
                }
            }
        }

        public ProfileBase CurrentProfileBackup
        {
            // Unlike CurrentProfile there is no range check, so sel_profile_id must be a valid
            // index into ObscProfileBackup.
            get => ObscProfileBackup[sel_profile_id];
        }

        public byte SelectedIdToProfileId(int selectedId)
        {
            // Maps a list index to the device profile number; selectedId must be a valid index
            // into ObscProfiles.
            return ObscProfiles[selectedId].ProfileId;
        }

        // 增加V2.0.21回车功能，请勿删除
        protected virtual void ProfileSelectedChangedFunc(byte profileId, int selectedId, int oldSelId)
        {
            // A negative new index is ignored. Every accepted change resets the Fn layer to 0.
            if (selectedId >= 0)
            {
                sel_fn_layer = 0;
                byte oldId = 0;
                // Only when there was a previous selection are the index saved to the ini and the
                // old ProfileId looked up. Otherwise oldId stays 0, so SetProfileActive compares
                // the new profile number with 0.
                if (oldSelId >= 0)
                {
                    // 增加V2.0.21，修复重启或切换设备后，未切换前后的配置和硬件的图片一样时，未弹窗的问题
                    Ini.SetValue("Profile", "ID", selectedId.ToString());

                    if (selectedId != oldSelId)
                    {
                        // Sensor and LED settings of the newly selected profile are applied only
                        // when the index actually changed.
                        CheckAndSetSensor(ObscProfiles[selectedId]);

                        CheckAndSetLed(ObscProfiles[selectedId]);
                    }

                    // If the old index is past the end of the list, oldId stays 0 instead of being
                    // read.
                    if (ObscProfiles.Count > oldSelId)
                    {
                        oldId = ObscProfiles[oldSelId].ProfileId;
                    }
                }

                SetProfileActive(profileId, oldId);

                if (null != ProfileSelectedChanged)
                {
                    ProfileSelectedChanged(profileId, selectedId, oldSelId);
                }
            }
        }

        protected virtual bool SetProfileActive(byte profileId, byte oldId)
        {
            bool retValue = true;

            // Nothing is sent when the new and old profile numbers match. Otherwise the device's
            // active profile is read first and written only when it differs; a failed read or
            // write is returned as false.
            if (profileId != oldId)
            {
                byte activeId = 0;
                retValue = HidDevice.GetProfileActive(ref activeId);
                if (true == retValue)
                {
                    if (activeId != profileId)
                    {
                        IsManualSetProfile = true;
                        retValue = HidDevice.SetProfileActive(profileId);
                    }
                }
            }
            else
            {
                /* Do nothing. */
            }

            return retValue;
        }

        public virtual ProfileBase ProfileDefalut
        {
            get { return _profileDefault; }
            set { _profileDefault = value; }
        }

        ProfileBase _profileDefault;

        protected ProfileBase GetDefaultParam(Assembly assm)
        {
            // The first resource whose name contains DefaultProfile.xml and yields a stream is
            // decoded. When there is none, an empty ProfileBase comes back.
            ProfileBase profileDefalut = new ProfileBase();

            foreach (var item in assm.GetManifestResourceNames())
            {
                if (item.Contains("DefaultProfile.xml"))
                {
                    Stream manifestResourceStream = assm.GetManifestResourceStream(item);
                    if (manifestResourceStream != null)
                    {
                        profileDefalut = XmlHelper.DecodeXmlFromResource<ProfileBase>(manifestResourceStream);
                        break;
                    }
                }
            }
            return profileDefalut;
        }

        /// <summary>
        /// Profiles stored in array.
        /// </summary>
        public ObservableCollection<ProfileBase> ObscProfiles
        {
            get { return _obscProfiles; }
            set 
            {
                // Replacing the collection raises the ObscProfiles notification; changes to its
                // items rely on the collection's own events.
                _obscProfiles = value;
                NotifyPropertyChanged("ObscProfiles");
            }
        }

        /// <summary>
        /// ProfileInfos stored in array.
        /// </summary>
        public ObservableCollection<ProfileInfomation> ObscProfileInfo
        {
            get { return _obscProfileInfo; }
            set 
            {
                _obscProfileInfo = value;
                NotifyPropertyChanged("ObscProfileInfo");
            }
        }

        public ObservableCollection<FrameSubPage> ObscPages
        {
            get { return _obscPages; }
            // Plain setter without a notification, unlike the two collections above.
            set { _obscPages = value; }
        }

        /// <summary>
        /// Reads profile from Harddisk.
        /// </summary>
        /// <param name="hdProfiles">Profiles output from harddisk.</param>
        protected void GetHardDiskProfile(out ObservableCollection<ProfileBase> hdProfiles)
        {
            hdProfiles = new ObservableCollection<ProfileBase>();
            List<string> filePaths;
            // Reads every profile file in profileDirectory, pausing briefly between files. A file
            // that fails to parse is deleted and replaced in the result by a profile built from
            // ProfileDefalut, which is then written back to the same path, so one bad file does
            // not stop the load.
            FileOperator.FindFiles(out filePaths, profileDirectory, ProfileBase.FILE_EXT, true, true, false);

            foreach (string filePath in filePaths)
            {
                try
                {
                    ProfileBase p = XmlHelper.DecodeXml<ProfileBase>(filePath);
                    ProfileBase profile = new ProfileBase();
                    CreateProfile(p);
                    hdProfiles.Add(CreateProfile(p));
                    HighPrecisionTimer.Delay2(1);
                }
                catch (Exception)
                {
                    File.Delete(filePath);
                    ProfileBase p = CreateProfile(ProfileDefalut);
                    hdProfiles.Add(p);
                    XmlHelper.SaveObjectAsXml(p.Standardization(), filePath);
                } 
            }
        }

        public virtual bool CheckAndSetSensor(ProfileBase Param) { return true; }
        public virtual bool CheckAndSetLed(ProfileBase Param) { return true; }

        /// <summary>
        /// Back up one profile to harddisk.
        /// </summary>
        /// <param name="selectedId">Profile index used in file name.</param>
        /// <param name="profile">Profile which will be written into file.</param>
        public void BackupHarddiskProfile(int selectedId, ProfileBase profile)
        {
            // The file name is the index with at least two digits plus the extension: index 3
            // becomes 03, and 12 stays 12.
            string filePath = string.Format(@"{0}\{1:D2}.{2}", profileDirectory, selectedId, ProfileBase.FILE_EXT);

            XmlHelper.SaveObjectAsXml(profile.Standardization(), filePath);
        }

        /// <summary>
        /// Back up all profile to harddisk.
        /// </summary>
        /// <param name="profiles">Profiles which will be written into files.</param>
        public void BackupHarddiskProfiles(ObservableCollection<ProfileBase> profiles)
        {
            foreach (ProfileBase profile in profiles)
            {
                // Names each file after the profile's ID, not after its position in the
                // collection.
                string filePath = string.Format(@"{0}\{1:D2}.{2}", profileDirectory, profile.ID, ProfileBase.FILE_EXT);

                XmlHelper.SaveObjectAsXml(profile.Standardization(), filePath);
            }
        }

        /// <summary>
        /// Deletes one harddisk configuration.
        /// </summary>
        /// <param name="id">Profile id.</param>
        public void DeleteHarddiskProfile(int id)
        {
            string filePath = string.Format(@"{0}\{1:D2}.{2}", profileDirectory, id, ProfileBase.FILE_EXT);

            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
        }

        /// <summary>
        /// Deletes all harddisk configuration.
        /// </summary>
        public void DeleteAllHarddiskProfile(string dirPath)
        {
            List<string> filePaths;
            // Works on the directory passed in, which need not be profileDirectory.
            FileOperator.FindFiles(out filePaths, dirPath, ProfileBase.FILE_EXT, true, true, false);

            foreach (string filePath in filePaths)
            {
                File.Delete(filePath);
            }
        }

        /// <summary>
        /// Creates one Profile structure.
        /// </summary>
        /// <param name="id">Profile ID.</param>
        /// <param name="profileId">Profile ID.</param>
        /// <param name="name">Profile name.</param>
        /// <param name="isOnBoard">Profile is onboard or not.</param>
        /// <return>Profile</return>
        public virtual ProfileBase CreateProfile(int id, byte profileId, string name, bool isOnBoard)
        {
            // The base versions build nothing and return null, so the loading and fallback paths
            // above depend on a product override.
            return null;
        }

        /// <summary>
        /// Creates one Profile structure.
        /// </summary>
        /// <param name="profile">all confg.</param>
        /// <return>profile</return>
        public virtual ProfileBase CreateProfile(ProfileBase profile)
        {
            return null;
        }

        public void CheckTextFunction()
        {
            // Counts are reset first, so afterwards each text's Binding equals the number of keys
            // on this device that refer to it.
            ClearTextBindingCount();

            foreach (ProfileBase profile in ObscProfiles)
            {
                int i = 0;
                foreach (ProfileKeyButtonParam param in profile.ButtonsParam)
                {
                    // Keys with function ID 210 refer to a text entry by the ID in Data[0]. A
                    // match copies the text and name into the key and counts one binding.
                    if (210 == param.FunctionId)
                    {
                        bool findText = false;

                        foreach (TextBase text in ObscTexts)
                        {
                            if (text.ID == param.Data[0])
                            {
                                findText = true;
                                param.Context = text.Text;
                                param.Name = text.Name;
                                // Data[1] becomes 1 when the text has SendText set, otherwise 0.
                                param.Data[1] = (byte)(text.SendText ? 1 : 0);
                                text.Binding++;
                                break;
                            }
                        }

                        if (!findText)
                        {
                            // The default function is taken from the default profile at the same
                            // index: ButtonsParam with layer 0 here, FnButtonsParam with layer 1
                            // in the Fn loop below.
                            param.Copy(ProfileDefalut.ButtonsParam[i]);
                            SetKeyButtonFunction(param.ToKeyButtonParamBase(i, this), profile, 0, false);
                        }
                    }
                    i++;
                }

                i = 0;
                foreach (ProfileKeyButtonParam param in profile.FnButtonsParam)
                {
                    if (210 == param.FunctionId)
                    {
                        bool findText = false;

                        foreach (TextBase text in ObscTexts)
                        {
                            if (text.ID == param.Data[0])
                            {
                                findText = true;
                                param.Context = text.Text;
                                param.Name = text.Name;
                                param.Data[1] = (byte)(text.SendText ? 1 : 0);
                                text.Binding++;
                                break;
                            }
                        }

                        if (!findText)
                        {
                            param.Copy(ProfileDefalut.FnButtonsParam[i]);
                            SetKeyButtonFunction(param.ToKeyButtonParamBase(i,this), profile, 1, false);
                        }
                    }
                    i++;
                }
            }

            // The backup is rebuilt as a deep copy of all profiles, so the repaired keys become
            // the new baseline.
            ObscProfileBackup = Clone(_obscProfiles);
        }

        public static void ClearTextBindingCount()
        {
            foreach (TextBase tb in ObscTexts)
            {
                tb.Binding = 0;
            }
        }

        public virtual void CheckMacroFunction()
        {
            foreach (ProfileBase profile in ObscProfiles)
            {
                int i = 0;
                foreach (ProfileKeyButtonParam param in profile.ButtonsParam)
                {
                    // Key functions from EnRecord to EnUser3 inclusive, compared by enum value,
                    // refer to a macro by Data[0]. A macro counts only if it has at least one
                    // item, so a key pointing to an empty macro is reset to its default.
                    if ((KeyFunType.EnRecord.GetHashCode() <= param.FunctionId) && (KeyFunType.EnUser3.GetHashCode() >= param.FunctionId))
                    {
                        bool findMacro = false;
                        foreach (MacroInfo macro in ObscMacroInfo)
                        {
                            if (macro.TheId == param.Data[0] && macro.ItemCount > 0)
                            {
                                findMacro = true;
                                param.Name = string.Format("{0}", macro.Name);
                                // Binding is only incremented here. ClearMacroBindingCount resets
                                // it, and this method does not call that first.
                                macro.Binding++;
                                break;
                            }
                        }

                        if (!findMacro)
                        {
                            param.Copy(ProfileDefalut.ButtonsParam[i]);
                            SetKeyButtonFunction(param.ToKeyButtonParamBase(i, this), profile, 0, false);
                        }
                    }
                    i++;
                }

                i = 0;
                foreach (ProfileKeyButtonParam param in profile.FnButtonsParam)
                {
                    if ((KeyFunType.EnRecord.GetHashCode() <= param.FunctionId) && (KeyFunType.EnUser3.GetHashCode() >= param.FunctionId))
                    {
                        bool findMacro = false;
                        foreach (MacroInfo macro in ObscMacroInfo)
                        {
                            if (macro.TheId == param.Data[0] && macro.ItemCount > 0)
                            {
                                findMacro = true;
                                param.Name = string.Format("{0}", macro.Name);
                                macro.Binding++;
                                break;
                            }
                        }

                        if (!findMacro)
                        {
                            param.Copy(ProfileDefalut.FnButtonsParam[i]);
                            SetKeyButtonFunction(param.ToKeyButtonParamBase(i,this), profile, 1, false);
                        }
                    }
                    i++;
                }
            }

            ObscProfileBackup = Clone(_obscProfiles);
        }

        public static void ClearMacroBindingCount()
        {
            foreach (MacroInfo pf in ObscMacroInfo)
            {
                pf.Binding = 0;
            }
        }

        /// <summary>
        /// Initialize profile background worker.
        /// </summary>
        public virtual void InitProfileMonitor()
        {
            // An existing worker is reused: it is restarted if it has stopped and left alone if it
            // is still running, so repeated calls do not start a second loop.
            if (null != _profileMonitor)
            {
                if (!_profileMonitor.IsBusy)
                {
                    _profileMonitor.RunWorkerAsync();
                }
                return;
            }

            // Progress reports carry the new profile index in ProgressPercentage. Cancellation
            // support is what StopProfileMonitor uses.
            _profileMonitor = new BackgroundWorker();
            _profileMonitor.WorkerSupportsCancellation = true;
            _profileMonitor.WorkerReportsProgress = true;

            _profileMonitor.DoWork += new DoWorkEventHandler(ProfileMonitorBgWorker_DoWork);
            _profileMonitor.ProgressChanged += new ProgressChangedEventHandler(ProfileMonitorBgWorker_ProgressChanged);
            _profileMonitor.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ProfileMonitorBgWorker_RunWorkerCompleted);
            _profileMonitor.RunWorkerAsync();

        }

        /// <summary>
        /// Cancel profile monitor worker.
        /// </summary>
        public void StopProfileMonitor()
        {
            // This blocks until the worker has actually stopped; HighPrecisionTimer.Delay2 is called
            // between the checks of IsBusy and lets the dispatcher run the completion handler.
            if (null != _profileMonitor && _profileMonitor.IsBusy)
            {
                _profileMonitor.CancelAsync();
                while (_profileMonitor.IsBusy)
                {
                    HighPrecisionTimer.Delay2(100);
                }
            }
        }

        /// <summary>
        /// Profile monitor worker.
        /// </summary>
        private void ProfileMonitorBgWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;

            while (!worker.CancellationPending)
            {
                // Each pass starts from the current index and clears _linkApp, then checks the
                // linked profiles in list order.
                if (null != ObscProfiles)
                {
                    int newId = sel_profile_id;

                    _linkApp = false;
                    foreach (ProfileBase profile in ObscProfiles)
                    {
                        if (profile.IsLink)
                        {
                            // The 256-byte buffer is allocated again for each linked profile on
                            // every pass and is freed once the path has been read.
                            IntPtr p = Marshal.AllocHGlobal(256);
                            int pID = 0;
                            // The first linked profile whose LinkPath matches the foreground
                            // process path supplies the new index and ends the search. The match
                            // ignores case under the invariant culture; a linked profile with no
                            // path or a different path is skipped.
                            if (TgFunction.GetForgroundProcessPath(ref p, ref pID))
                            {
                                string fp = Marshal.PtrToStringUni(p);
                                Marshal.FreeHGlobal(p);

                                if (null == profile.LinkPath || (0 != (fp.ToLower(CultureInfo.InvariantCulture)).CompareTo(profile.LinkPath.ToLower(CultureInfo.InvariantCulture))))
                                {
                                    continue;
                                }
                                else
                                {
                                    newId = profile.ID;
                                    _linkApp = true;
                                }
                                break;
                            }
                            else
                            {
                                // When the foreground path cannot be read, _linkApp is still set,
                                // which keeps the restore step below from running in this pass.
                                Marshal.FreeHGlobal(p);
                                _linkApp = true;
                            }
                        }
                    }

                    //增加V2.0.21，解决设备配置界面起动慢或消失情况
                    if (sel_profile_id != newId)
                    {
                        // Worked case: the user picks index 2, so _proactiveSelProfileId is 2. A
                        // linked program comes to the front and its profile's ID 4 is reported,
                        // which moves the selection to 4 without touching _proactiveSelProfileId.
                        // When the program leaves the front, newId stays 4 and _linkApp is false,
                        // so 2 is reported back.
                        worker.ReportProgress(newId);
                    }
                    // 增加V2.0.21，切换用户，配置和硬件回连
                    else if ((ObscProfiles.Count > 0)
                        && (sel_profile_id != _proactiveSelProfileId)
                        && (false == _linkApp))
                    {
                        // The restore runs only when the list is not empty and no linked profile
                        // matched or failed to read in this pass.
                        worker.ReportProgress(_proactiveSelProfileId);
                    }
                }

                if (worker.CancellationPending)
                {
                    break;
                }
                // Polls every 500 ms, checking for cancellation both before and after the sleep.
                Thread.Sleep(500);
            }
        }

        /// <summary>
        /// Applies the profile index reported by the monitor.
        /// </summary>
        private void ProfileMonitorBgWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Raised through the synchronization context captured by RunWorkerAsync, so it runs on
            // the UI thread when the worker was started there. Clearing _isProactive marks the
            // selection change that follows as coming from the monitor.
            _isProactive = false;
            sel_profile_id = e.ProgressPercentage;
        }

        /// <summary>
        /// Occurs when the background operation has completed, has been canceled, or has raised an exception.
        /// </summary>
        private void ProfileMonitorBgWorker_RunWorkerCompleted(Object sender, RunWorkerCompletedEventArgs e)
        {
        }

        private BackgroundWorker _profileMonitor;

        /// <summary>
        /// V2.0.6增加AB键，用于解决44U的兼容问题
        /// </summary>
        public virtual HidKeyParameter GetHidKeyParam(byte[] values)
        {
            // Default result for products that have no key decoding of their own.
            return new HidKeyParameter(-1, false, -1);
        }

        public virtual bool CheckHidData(byte[] values)
        {
            // Default returns false for any input.
            return false;
        }

        public virtual int BootAnimationTime => 0;

        public virtual void CloseDevice()
        {
            // Only non-wireless devices that have a HidDevice close its handle here.
            if (null != HidDevice && !IsWirelessDevice)
            {
                HidDevice.CloseDeviceHandle();
            }
        }

        protected virtual void Release() { }
        public virtual void Free()
        {
            // Free only closes the device; Release is empty in the base.
            CloseDevice();
        }

        private bool _linkApp;

        public UInt32 GetVidPid()
        {
            // Packs Vid into the high 16 bits and Pid into the low 16 bits. For example, Vid
            // 0x1234 and Pid 0x5678 give 0x12345678, the value ScanDevice stores in vidPids.
            return ((UInt32)Vid << 16) | Pid;
        }

        public string GetProductName()
        {
            return ProductName;
        }

        /// <summary>
        /// to make a copy of the object. 
        /// </summary>
        public T Clone<T>(T realObject)
        {
            // Makes a deep copy by serializing into memory and reading it back, so every type in
            // the object graph must be serializable. The binder is set after serializing and
            // therefore affects only the read.
            using (Stream objectStream = new MemoryStream())
            {
                IFormatter formatter = new BinaryFormatter();
                formatter.Serialize(objectStream, realObject);
                formatter.Binder = newBinder();
                objectStream.Seek(0, SeekOrigin.Begin);
                return (T)formatter.Deserialize(objectStream);
            }
        }

        public byte[] ObjectToBytes(object obj)
        {
            try
            {
                using (MemoryStream ms = new MemoryStream())
                {
                    IFormatter iFormatter = new BinaryFormatter();
                    iFormatter.Binder = newBinder();
                    // A serialization failure is shown in a message box and returns null;
                    // BytesToObject below handles a failed read the same way.
                    iFormatter.Serialize(ms, obj);

                    return ms.GetBuffer();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return null;
            }
        }

        public object BytesToObject(Byte[] Bytes)
        {
            try
            {
                using (MemoryStream ms = new MemoryStream(Bytes))
                {
                    IFormatter iFormatter = new BinaryFormatter();
                    iFormatter.Binder = newBinder();
                    return iFormatter.Deserialize(ms);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return null;
            }
        }

        public string GetLanguageString(int langKey)
        {
            // Casts the int directly to LangKey for the lookup.
            return Language.GetText((LangKey)langKey);
        }

        public virtual System.Runtime.Serialization.SerializationBinder newBinder()
        {
            // Binder that Clone, ObjectToBytes and BytesToObject use when reading; products can
            // override it.
            return new UBinder();
        }

        public virtual bool IsSupportMouseVirtualLed
        {
            get => true;
        }

        #endregion

        #region Ai聊天
        private string DEEPSEEK_LINK = "www.deepseek.com";
        public virtual string Ai_Website => DEEPSEEK_LINK;
        #endregion Ai聊天

        #region S90 点击图片位置微调
        private Thickness _rtProductMargin = new Thickness(0);
        /// <summary>
        /// Zero thickness unless a product overrides it.
        /// </summary>
        public virtual Thickness RTProductMargin => _rtProductMargin;
        #endregion S90 点击图片位置微调

        #region T70  鼠标提示图片距离左边界
        private Thickness _rtSelectTipsMargin = new Thickness(0);
        public virtual Thickness RtSelectTipsMargin => _rtSelectTipsMargin;
        #endregion T70  鼠标提示图片距离左边界

        #region S90-FP  轮询率优化,开启0ms支持设置
        public virtual bool IsSupport0Ms => false;
        #endregion S90-FP  轮询率优化,开启0ms支持设置


        #region 增加V2.0.21回车功能，请勿删除
        public int PreHidButtonFlag;
        #endregion

        public virtual int TravelFontSize => 8;
        public virtual int NameSize => 140;

        private bool _isSwicthProfilesEnabel = true;
        public virtual bool IsSwicthProfilesEnabel
        {
            get => _isSwicthProfilesEnabel;
            set => _isSwicthProfilesEnabel = value;
        }

        public bool IsSwitchProfileFinished = true;

        public virtual List<Brush> DpiIndicatorColors
        {
            get
            {
                // Builds new brushes on every read, so changes to the returned list are not kept.
                // The six defaults are red, blue, green, yellow, magenta and cyan.
                return new List<Brush>
                {
                    new SolidColorBrush(System.Windows.Media.Color.FromRgb(0xff, 0x00, 0x00)),
                    new SolidColorBrush(System.Windows.Media.Color.FromRgb(0x00, 0x00, 0xff)),
                    new SolidColorBrush(System.Windows.Media.Color.FromRgb(0x00, 0xff, 0x00)),
                    new SolidColorBrush(System.Windows.Media.Color.FromRgb(0xff, 0xff, 0x00)),
                    new SolidColorBrush(System.Windows.Media.Color.FromRgb(0xff, 0x00, 0xff)),
                    new SolidColorBrush(System.Windows.Media.Color.FromRgb(0x00, 0xff, 0xff))
                };
            }
        }
    }
}
