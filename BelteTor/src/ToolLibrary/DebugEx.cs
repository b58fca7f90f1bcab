using System;
using System.Diagnostics;
using System.Threading;

namespace ToolLibrary
{
    /// <summary>
    /// Small logger for the device layer: one line per call, with time and thread, written to the
    /// trace listeners (the debugger output by default, plus any listener the driver adds).
    /// </summary>
    public static class DebugEx
    {
        public static void DebugString(string value)
        {
            DebugString(null, value);
        }

        public static void DebugString(string tag, string value)
        {
            string line = string.IsNullOrEmpty(tag)
                ? string.Format("{0:HH:mm:ss.fff} [{1}] {2}", DateTime.Now, Thread.CurrentThread.ManagedThreadId, value)
                : string.Format("{0:HH:mm:ss.fff} [{1}] {2}: {3}", DateTime.Now, Thread.CurrentThread.ManagedThreadId, tag, value);
            Trace.WriteLine(line);
        }
    }
}
