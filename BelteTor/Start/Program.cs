using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

namespace BelteTor.Start
{
    /// <summary>
    /// The program's start: hands the product DLLs to the device layer, scans the HID bus, and for
    /// each device found reads its hardware and its profiles and lists it on the console.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            string home = AppDomain.CurrentDomain.BaseDirectory;
            string productDirectory = args.Length > 0 ? args[0] : Path.Combine(home, "Products");
            List<string> dllPaths = Directory.Exists(productDirectory)
                ? Directory.GetFiles(productDirectory, "*.dll").ToList()
                : new List<string>();
            DeviceBase.SetDllPath(dllPaths);

            ObservableCollection<DeviceBase> devices = new ObservableCollection<DeviceBase>();
            ObservableCollection<DeviceBase> dongles = new ObservableCollection<DeviceBase>();
            List<uint> vidPids = new List<uint>();
            List<Type> types = new List<Type>();
            List<Type> wirelessTypes = new List<Type>();
            List<int> notSupported = new List<int>();
            DeviceBase.ScanDevice(ref devices, ref dongles, ref vidPids, ref types, ref wirelessTypes, ref notSupported);
            Console.WriteLine("{0} product DLL(s), {1} device(s) found.", dllPaths.Count, devices.Count);

            foreach (DeviceBase device in devices)
            {
                device.GetHardWare();
                bool hasDataDirectory = device.CreateDataDirectory(Path.Combine(home, "Data"));
                Console.WriteLine("{0}  VID {1:X4}  PID {2:X4}  firmware {3:X}", device.ProductName, device.Vid, device.Pid, device.FwVersion);
                if (!hasDataDirectory)
                {
                    // No serial number was read, so the device has no profile or macro folder.
                    Console.WriteLine("    no data folder: closed");
                    device.CloseDevice();
                    continue;
                }
                device.GetProfiles();
                foreach (ProfileBase profile in device.ObscProfiles)
                {
                    Console.WriteLine("    profile: {0}", profile.Name);
                }
                device.Free();
            }
            foreach (DeviceBase dongle in dongles)
            {
                dongle.Free();
            }
        }
    }
}
