using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using BelteTor;
using Win32API;

namespace UsbHidDevice
{
    /// <summary>
    /// One HID device as the protocol classes see it: its identity, the collection it talks
    /// through (FilePath, opened into Handle, -1 when closed) and the paths of every collection
    /// of the same USB device (Paths, phNames). The statics find the devices on the bus, group
    /// their collections by USB device, open the collection each family talks through and build the
    /// product objects. Paths are kept in upper case, as the collection checks ("COL05") and the
    /// dongle path comparisons expect. Handles are opened for overlapped I/O, except the
    /// feature-report dongle collection of the OHID family, which is reopened without it.
    /// </summary>
    public class UsbHidDeviceBase
    {
        private const uint GENERIC_READ_WRITE = 0xC0000000;
        private const uint FILE_SHARE_READ_WRITE = 0x03;
        private const uint OPEN_EXISTING = 0x03;
        private const uint FILE_FLAG_OVERLAPPED = 0x40000000;

        public UsbHidDeviceBase()
        {
            Handle = -1;
            Manufacturer = "";
            ProductName = "";
            FilePath = "";
            ParentPath = "";
            Paths = new List<string>();
            phNames = new List<string>();
        }

        #region Properties

        /// <summary>
        /// Handle of the opened collection, -1 when closed.
        /// </summary>
        public int Handle { get; set; }
        public ushort Vid { get; set; }
        public ushort Pid { get; set; }
        public ushort Ver { get; set; }
        public ushort Usage { get; set; }
        public ushort UsagePage { get; set; }
        public ushort ReportSize { get; set; }
        /// <summary>
        /// InputReportByteLength of the collection: the size every read must have.
        /// </summary>
        public ushort InputReportLength { get; set; }
        public int ReportId { get; set; }
        public string Manufacturer { get; set; }
        public string ProductName { get; set; }
        /// <summary>
        /// Path of the collection the device talks through.
        /// </summary>
        public string FilePath { get; set; }
        /// <summary>
        /// Device ID of the USB device that the collections of this device share (for a composite
        /// device, the parent of its interface nodes).
        /// </summary>
        public string ParentPath { get; set; }
        /// <summary>
        /// Paths of every collection under ParentPath.
        /// </summary>
        public List<string> Paths { get; set; }
        /// <summary>
        /// Physical device object names of those collections, in the order of Paths.
        /// </summary>
        public List<string> phNames { get; set; }
        public byte[] SetReportData { get; set; }
        public byte[] GetReportData { get; set; }

        #endregion

        #region Device interface

        public virtual void CloseDeviceHandle()
        {
            if (Handle != -1)
            {
                UsbHidCtrl.CloseHandle(Handle);
                Handle = -1;
            }
        }

        /// <summary>
        /// The profile and macro calls below belong to the protocols; a device without one
        /// supports none of them.
        /// </summary>
        public virtual bool GetProfileActive(ref byte profileId)
        {
            return false;
        }

        public virtual bool SetProfileActive(byte profileId)
        {
            return false;
        }

        public virtual bool SetMacroName(byte macroId, byte[] name, byte nameSize)
        {
            return false;
        }

        public virtual bool SetMacroName(byte macroId, string name)
        {
            return false;
        }

        public virtual bool CreatMacro(byte macroId, ref byte[] name, byte nameLen, ref byte[] buf, uint size)
        {
            return false;
        }

        public virtual bool DeleteMacro(byte macroId)
        {
            return false;
        }

        public virtual byte[] ReadMacroData(byte macroId, ref uint size)
        {
            return null;
        }

        #endregion

        #region Scan

        /// <summary>
        /// Builds one product for each device on the bus whose VID/PID a type declares, with the
        /// protocol object of the type's family. A device whose VID is one of the types' but
        /// whose VID/PID no type declares is added to listNotSupport as VID &lt;&lt; 16 | PID.
        /// </summary>
        public static void ScanDevice(ref List<DeviceBase> devices, List<Type> types, ref List<int> listNotSupport)
        {
            List<KeyValuePair<Type, DeviceBase>> candidates = GetCandidates(types);
            foreach (List<UsbHidCtrl.HidInterface> group in GetDeviceGroups())
            {
                UsbHidCtrl.HidInterface first = group[0];
                bool isKnown = false;
                foreach (var candidate in candidates)
                {
                    if (candidate.Value.Vid == first.Vid && candidate.Value.Pid == first.Pid)
                    {
                        isKnown = true;
                        DeviceBase device = CreateDevice(candidate.Key, group);
                        if (device != null)
                        {
                            devices.Add(device);
                            break;
                        }
                    }
                }

                if (!isKnown && candidates.Any(c => c.Value.Vid == first.Vid))
                {
                    int id = (first.Vid << 16) | first.Pid;
                    if (!listNotSupport.Contains(id))
                    {
                        listNotSupport.Add(id);
                    }
                }
            }
        }

        /// <summary>
        /// Waits waitTime ms for the collections of a new device to come up, then builds the
        /// first device of the given types that devices does not hold yet, adds it to devices
        /// and returns it in newDevice.
        /// </summary>
        public static void DeviceArrival(ObservableCollection<DeviceBase> devices, List<Type> types, ref DeviceBase newDevice, int waitTime)
        {
            if (waitTime > 0)
            {
                Thread.Sleep(waitTime);
            }

            List<KeyValuePair<Type, DeviceBase>> candidates = GetCandidates(types);
            foreach (List<UsbHidCtrl.HidInterface> group in GetDeviceGroups())
            {
                bool isOpened = devices.Any(d => d.DevicePath != null &&
                    group.Any(h => string.Equals(h.Path, d.DevicePath, StringComparison.OrdinalIgnoreCase)));
                if (isOpened)
                {
                    continue;
                }

                foreach (var candidate in candidates)
                {
                    if (candidate.Value.Vid == group[0].Vid && candidate.Value.Pid == group[0].Pid)
                    {
                        DeviceBase device = CreateDevice(candidate.Key, group);
                        if (device != null)
                        {
                            devices.Add(device);
                            newDevice = device;
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Closes the devices whose collection is gone from the bus and replaces devices with the
        /// others.
        /// </summary>
        public static void DeviceRemove(ref ObservableCollection<DeviceBase> devices)
        {
            HashSet<string> present = new HashSet<string>(UsbHidCtrl.GetHidInterfaces().Select(h => h.Path),
                                                          StringComparer.OrdinalIgnoreCase);
            List<DeviceBase> gone = devices.Where(d => !string.IsNullOrEmpty(d.DevicePath) && !present.Contains(d.DevicePath)).ToList();
            gone.ForEach(d => d.CloseDevice());
            devices = new ObservableCollection<DeviceBase>(devices.Except(gone));
        }

        /// <summary>
        /// One throwaway instance per type, made with the parameterless constructor, only to read
        /// the VID/PID it declares.
        /// </summary>
        private static List<KeyValuePair<Type, DeviceBase>> GetCandidates(List<Type> types)
        {
            var candidates = new List<KeyValuePair<Type, DeviceBase>>();
            foreach (Type type in types)
            {
                try
                {
                    DeviceBase instance = Activator.CreateInstance(type) as DeviceBase;
                    if (instance != null)
                    {
                        candidates.Add(new KeyValuePair<Type, DeviceBase>(type, instance));
                    }
                }
                catch (Exception ex)
                {
                    DeviceBase.DebugString(string.Format("{0}, type ={1}", ex.Message, type.FullName));
                }
            }
            return candidates;
        }

        /// <summary>
        /// The HID collections on the bus, grouped by USB device: one group per device.
        /// </summary>
        private static List<List<UsbHidCtrl.HidInterface>> GetDeviceGroups()
        {
            return UsbHidCtrl.GetHidInterfaces()
                .GroupBy(h => string.IsNullOrEmpty(h.ParentPath) ? h.Path : h.ParentPath)
                .Select(g => g.ToList())
                .ToList();
        }

        /// <summary>
        /// Opens the collection the family of type talks through and creates the product with
        /// (vid, pid, hidObject), or with (hidObject) for types that only take that. Returns null
        /// when the device lacks the collection, cannot be opened, or the product fails.
        /// </summary>
        private static DeviceBase CreateDevice(Type type, List<UsbHidCtrl.HidInterface> group)
        {
            UsbHidCtrl.HidInterface hid;
            UsbHidDeviceBase hidObject = CreateHidObject(type, group, out hid);
            if (hidObject == null)
            {
                return null;
            }

            hidObject.Vid = hid.Vid;
            hidObject.Pid = hid.Pid;
            hidObject.Ver = hid.Ver;
            hidObject.Usage = hid.Usage;
            hidObject.UsagePage = hid.UsagePage;
            hidObject.ReportSize = (hid.OutputReportLength > 0) ? hid.OutputReportLength : hid.FeatureReportLength;
            hidObject.InputReportLength = hid.InputReportLength;
            hidObject.Manufacturer = hid.Manufacturer;
            hidObject.ProductName = hid.Product;
            hidObject.FilePath = hid.Path;
            hidObject.ParentPath = hid.ParentPath;
            hidObject.Paths = group.Select(h => h.Path).ToList();
            hidObject.phNames = group.Select(h => h.PhysicalName).ToList();

            try
            {
                if (type.GetConstructor(new Type[] { typeof(ushort), typeof(ushort), typeof(object) }) != null)
                {
                    return Activator.CreateInstance(type, hid.Vid, hid.Pid, hidObject) as DeviceBase;
                }
                return Activator.CreateInstance(type, hidObject) as DeviceBase;
            }
            catch (Exception ex)
            {
                Exception inner = ex.InnerException ?? ex;
                DeviceBase.DebugString(string.Format("{0}, type ={1}, path ={2}", inner.Message, type.FullName, hid.Path));
                hidObject.CloseDeviceHandle();
                return null;
            }
        }

        /// <summary>
        /// Builds the protocol object of the type's family and opens the collection it uses:
        /// Tg: the vendor-defined collection carrying feature reports; Hy/HyOHID: the 0xFFA0
        /// collection (0xFF00 in DFU mode, and the consumer collection for the OHID dongle, which
        /// talks in feature reports); Ld: 0xFF13; Jm: both collections of the COL05/COL06 pair
        /// (JmDeviceInfo); Qf: the vendor-defined collection it writes and reads.
        /// Other types (CommonDevice) get a plain object that opens nothing.
        /// </summary>
        private static UsbHidDeviceBase CreateHidObject(Type type, List<UsbHidCtrl.HidInterface> group, out UsbHidCtrl.HidInterface hid)
        {
            UsbHidDeviceBase hidObject;
            uint flags = FILE_FLAG_OVERLAPPED;
            string parent = group[0].ParentPath;

            if (typeof(TgDeviceBase).IsAssignableFrom(type))
            {
                // Its commands go out as feature reports (TgHidUsb), before that as output
                // reports, so a collection with feature reports is needed and one carrying both
                // comes first.
                hid = group.Where(h => h.UsagePage >= 0xFF00 && h.FeatureReportLength > 0)
                           .OrderByDescending(h => h.OutputReportLength > 0 ? 1 : 0)
                           .FirstOrDefault();
                hidObject = new TgUsbHidDevice();
            }
            else if (typeof(HyOHIDDeviceBase).IsAssignableFrom(type))
            {
                if (typeof(IDongle).IsAssignableFrom(type))
                {
                    hid = FindCollection(group, HyUsbHidDeviceOHID.USAGE_PAGE_TG, HyUsbHidDeviceOHID.USAGE_TG);
                    hidObject = new HyUsbHidDeviceOHID(true);
                    flags = 0;
                }
                else if (typeof(HyOHIDDFU).IsAssignableFrom(type))
                {
                    hid = FindCollection(group, HyUsbHidDeviceOHID.USAGE_PAGE_DFU, -1);
                    hidObject = new HyUsbHidDeviceOHID();
                }
                else
                {
                    hid = FindCollection(group, HyUsbHidDeviceOHID.USAGE_PAGE, HyUsbHidDeviceOHID.USAGE);
                    hidObject = new HyUsbHidDeviceOHID();
                }
            }
            else if (typeof(HyDeviceBase).IsAssignableFrom(type))
            {
                hid = typeof(HyDFU).IsAssignableFrom(type)
                    ? FindCollection(group, HyUsbHidDevice.USAGE_PAGE_DFU, -1)
                    : FindCollection(group, HyUsbHidDevice.USAGE_PAGE, HyUsbHidDevice.USAGE);
                hidObject = new HyUsbHidDevice();
            }
            else if (typeof(LdDeviceBase).IsAssignableFrom(type))
            {
                // It writes output reports (LdHidUsb).
                hid = group.FirstOrDefault(h => h.UsagePage == LdUsbHidDevice.USAGE_PAGE && h.Usage == LdUsbHidDevice.USAGE &&
                                                h.OutputReportLength > 0);
                hidObject = new LdUsbHidDevice();
            }
            else if (typeof(JmDeviceBase).IsAssignableFrom(type))
            {
                JmDeviceInfo info = new JmDeviceInfo(parent);
                info.DevicePath.AddRange(group.Select(h => h.Path));
                // Both collections of the pair write output reports (LdHidUsb) and are known by
                // their lengths: the shorter takes the 17-byte frame, the longer (Handle) the others.
                List<UsbHidCtrl.HidInterface> pair = group.Where(h => h.OutputReportLength > 0 &&
                                                                      (h.Path.Contains("COL05") || h.Path.Contains("COL06")))
                                                          .OrderBy(h => h.OutputReportLength).ToList();
                hid = (info.Check() && pair.Count > 1) ? pair.Last() : null;
                if (hid == null)
                {
                    return null;
                }
                info.FilePath_17 = pair[0].Path;
                info.FilePath_42 = hid.Path;
                info.InputReportLength_17 = pair[0].InputReportLength;
                info.Handle17 = Open(info.FilePath_17, flags);
                info.Handle42 = Open(info.FilePath_42, flags);
                JmUsbHidDevice jm = new JmUsbHidDevice { DeviceInfo = info, Handle = info.Handle42 };
                if (info.Handle17 == -1 || info.Handle42 == -1)
                {
                    jm.CloseDeviceHandle();
                    return null;
                }
                return jm;
            }
            else if (typeof(QfDeviceBase).IsAssignableFrom(type))
            {
                // One collection carries both directions: it writes output reports (LdHidUsb)
                // and reads the replies.
                hid = group.FirstOrDefault(h => h.UsagePage >= 0xFF00 && h.InputReportLength > 0 && h.OutputReportLength > 0);
                hidObject = new JmUsbHidDevice();
            }
            else
            {
                // A device without a protocol is known by its generic desktop collection
                // (mouse 0x02, keyboard 0x06) and is not opened.
                int usage = typeof(IMouse).IsAssignableFrom(type) ? 0x02 : typeof(IKeyboard).IsAssignableFrom(type) ? 0x06 : -1;
                hid = (usage < 0) ? group[0] : FindCollection(group, 0x01, usage);
                return (hid == null) ? null : new UsbHidDeviceBase();
            }

            if (hid == null)
            {
                return null;
            }

            hidObject.Handle = Open(hid.Path, flags);
            return (hidObject.Handle == -1) ? null : hidObject;
        }

        /// <summary>
        /// The collection with the given usage page and usage (usage &lt; 0: any usage).
        /// </summary>
        private static UsbHidCtrl.HidInterface FindCollection(List<UsbHidCtrl.HidInterface> group, int usagePage, int usage)
        {
            return group.FirstOrDefault(h => h.UsagePage == usagePage && (usage < 0 || h.Usage == usage));
        }

        private static int Open(string path, uint flags)
        {
            return UsbHidCtrl.CreateFile(path, GENERIC_READ_WRITE, FILE_SHARE_READ_WRITE,
                                         IntPtr.Zero, OPEN_EXISTING, flags, IntPtr.Zero);
        }

        #endregion
    }
}
