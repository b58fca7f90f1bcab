using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace BelteTor.Tests {
    /// <summary>
    /// A HID device for the tests, behind the Win32 calls of Win32API.UsbHidCtrl (through
    /// libfakehid.so): it keeps every report written to it and answers with what Reply makes of
    /// it; Input queues reports the device sends of itself.
    /// </summary>
    public sealed class FakeHidDevice : IDisposable {
        public const int Handle = 0x100;
        private const int WRITE = 0, READ = 1, SET_FEATURE = 2, GET_FEATURE = 3, LATE = 4;

        private delegate int TransferFn(int kind, IntPtr handle, IntPtr buffer, uint size, out uint done);

        [DllImport("libfakehid.so")]
        private static extern void fakehid_register(TransferFn fn);

        private static readonly object s_lock = new object();
        private static readonly List<FakeHidDevice> s_devices = new List<FakeHidDevice>();
        private static readonly TransferFn s_transfer = Transfer;

        /// <summary>Every report written (output or feature), in order.</summary>
        public readonly List<byte[]> Written = new List<byte[]>();
        /// <summary>The report read back for a written one; null answers nothing.</summary>
        public Func<byte[], byte[]> Reply = report => null;
        public readonly BlockingCollection<byte[]> Input = new BlockingCollection<byte[]>();
        /// <summary>Reports that arrive only as a pending read times out and is cancelled.</summary>
        public readonly BlockingCollection<byte[]> Late = new BlockingCollection<byte[]>();

        private readonly int _handle;

        /// <param name="handle">The handle it answers on: another collection has another one.</param>
        public FakeHidDevice(int handle = Handle) {
            lock (s_lock) {
                fakehid_register(s_transfer);
                _handle = handle;
                s_devices.Add(this);
            }
        }

        public void Dispose() {
            lock (s_lock) {
                s_devices.Remove(this);
            }
        }

        private static int Transfer(int kind, IntPtr handle, IntPtr buffer, uint size, out uint done) {
            done = 0;
            FakeHidDevice dev;
            lock (s_lock) dev = s_devices.FindLast(d => d._handle == handle.ToInt64());
            if (dev == null) return 0;
            byte[] report;
            switch (kind) {
                case WRITE:
                case SET_FEATURE:
                    report = new byte[size];
                    Marshal.Copy(buffer, report, 0, (int)size);
                    lock (dev.Written) dev.Written.Add(report);
                    byte[] reply = dev.Reply(report);
                    if (reply != null) dev.Input.Add(reply);
                    done = size;
                    return 1;
                case READ:
                case GET_FEATURE:
                case LATE:
                    // A buffer shorter than the report fails, as on Windows (shorter than InputReportByteLength).
                    if (!(kind == LATE ? dev.Late : dev.Input).TryTake(out report, kind == READ ? 20 : 0) || report.Length > size) return 0;
                    Marshal.Copy(report, 0, buffer, (int)Math.Min(size, (uint)report.Length));
                    done = size;
                    return 1;
            }
            return 0;
        }
    }
}
