/*
 * Timing helpers built on the Win32 high-resolution performance counter and the multimedia timer.
 * timerFrequence caches the counter frequency in ticks per second; InitialFrequence fills it, or
 * Delay and GetTimeCost fill it on first use. GetCurrentTime and GetTimeCost work as a pair: take
 * a start count first, then convert the elapsed ticks to milliseconds. Delay spins, Delay2 pumps
 * dispatcher events or sleeps depending on the thread, and Sleep raises the system timer
 * resolution around Thread.Sleep.
 */
using System;
using System.Threading;
using System.Runtime.InteropServices;
using System.Windows;

namespace BelteTor
{
    public class HighPrecisionTimer
    {
        /// <summary>
        /// Counter ticks per second, shared by every caller. Zero means the frequency has not been
        /// queried yet.
        /// </summary>
        public static long timerFrequence;
        [DllImport("kernel32.dll", EntryPoint = "QueryPerformanceCounter")]
        public extern static bool QueryPerformanceCounter(ref long lpPerformanceCount);
        [DllImport("kernel32", EntryPoint = "QueryPerformanceFrequency")]
        public extern static bool QueryPerformanceFrequency(ref long PerformanceFrequency);
        [DllImport("winmm.dll")]
        internal static extern uint timeBeginPeriod(uint period);
        [DllImport("winmm.dll")]
        internal static extern uint timeEndPeriod(uint period);
        /// <summary>
        /// Busy-waits on the counter, so the thread runs at full load for the whole delay. Example:
        /// at 10,000,000 ticks per second, 50,000 elapsed ticks give 50,000 / 10,000,000 * 1000 = 5
        /// ms.
        /// </summary>
        public static void Delay(int mm)
        {
            if (mm <= 0)
            {
                return;
            }
            if (timerFrequence <= 0)
            {
                HighPrecisionTimer.QueryPerformanceFrequency(ref timerFrequence);
            }
            long timeStart = 0;
            long timeNow = 0;
            decimal cost = 0;
            HighPrecisionTimer.QueryPerformanceCounter(ref timeStart);
            do
            {
                HighPrecisionTimer.QueryPerformanceCounter(ref timeNow);
                cost = (decimal)(timeNow - timeStart) / timerFrequence * 1000;
            }
            while (cost < mm);
            // Reads the counter again to log the time actually spent, which can be slightly more
            // than mm.
            HighPrecisionTimer.QueryPerformanceCounter(ref timeNow);
            cost = (decimal)(timeNow - timeStart) / timerFrequence * 1000;
            DeviceBase.DebugString("****delay cost time=" + cost + ", time=" + mm);
        }

        public static void Delay2(int mm)
        {
            // On the thread whose managed id is 1, the wait keeps calling
            // DispatcherHelper.DoEvents until a DateTime.Now deadline passes. Any other thread
            // simply sleeps.
            if (System.Threading.Thread.CurrentThread.ManagedThreadId == 1)
            {
                if (mm <= 0)
                {
                    // A delay of zero or less still pumps events once.
                    DispatcherHelper.DoEvents();
                    return;
                }
                DateTime start = System.DateTime.Now;
                while (start.AddMilliseconds(mm) > System.DateTime.Now)
                {
                    DispatcherHelper.DoEvents();
                }

                return;
            }
            if (mm > 0)
            {
                System.Threading.Thread.Sleep(mm);
            }
        }

        public static void Sleep(int mm)
        {
            if (mm > 0)
            {
                // timeBeginPeriod(1) requests 1 ms timer resolution so Sleep wakes closer to mm.
                // The matching timeEndPeriod(1) must use the same value to restore it.
                timeBeginPeriod(1);
                System.Threading.Thread.Sleep(mm);
                timeEndPeriod(1);
            }

            
        }


        public static void InitialFrequence()
        {
            HighPrecisionTimer.QueryPerformanceFrequency(ref timerFrequence);
        }

        public static void GetCurrentTime(out long time)
        {
            time = 0;
            HighPrecisionTimer.QueryPerformanceCounter(ref time);
        }

        public static void GetTimeCost(long timeStart, out int cost)
        {
            if (timerFrequence <= 0)
            {
                HighPrecisionTimer.QueryPerformanceFrequency(ref timerFrequence);
            }
            long timeNow = 0;
            HighPrecisionTimer.QueryPerformanceCounter(ref timeNow);
            decimal rt = (decimal)(timeNow - timeStart) / timerFrequence * 1000;
            // Truncates to whole milliseconds, e.g. 12.9 ms becomes 12.
            cost = (int)rt;
            DeviceBase.DebugString(string.Format("**** delay cost time={0} mm, timeStart={1}, timeNow={2}, timerFrequence={3}\n",
                rt, timeStart, timeNow, timerFrequence));
        }
    }
}
