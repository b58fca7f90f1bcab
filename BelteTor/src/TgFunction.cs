using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace BelteTor
{
    /// <summary>
    /// Win32 helpers for the profile monitor.
    /// </summary>
    public static class TgFunction
    {
        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        private static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint processId);

        /// <summary>
        /// Size of the buffer the profile monitor hands in (Marshal.AllocHGlobal(256)).
        /// </summary>
        private const int BUFFER_SIZE = 256;

        /// <summary>
        /// Writes the main-module path of the foreground window's process into path as a
        /// NUL-terminated UTF-16 string and its id into processId. A path longer than the 256-byte
        /// buffer gets a larger one (ReAllocHGlobal), handed back through path. Returns false when
        /// there is no foreground window or its process cannot be read (for example an elevated or
        /// 64-bit process seen from a 32-bit driver).
        /// </summary>
        public static bool GetForgroundProcessPath(ref IntPtr path, ref int processId)
        {
            IntPtr hwnd = GetForegroundWindow();
            if (hwnd == IntPtr.Zero)
            {
                return false;
            }
            uint pid;
            GetWindowThreadProcessId(hwnd, out pid);
            if (pid == 0)
            {
                return false;
            }

            string fileName;
            try
            {
                using (Process process = Process.GetProcessById((int)pid))
                {
                    fileName = process.MainModule.FileName;
                }
            }
            catch (Exception)
            {
                return false;
            }

            byte[] bytes = System.Text.Encoding.Unicode.GetBytes(fileName + "\0");
            if (bytes.Length > BUFFER_SIZE)
            {
                path = Marshal.ReAllocHGlobal(path, (IntPtr)bytes.Length);
            }
            Marshal.Copy(bytes, 0, path, bytes.Length);
            processId = (int)pid;
            return true;
        }
    }
}
