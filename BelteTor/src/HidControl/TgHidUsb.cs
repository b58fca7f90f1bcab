using System;
using System.Diagnostics;
using System.Threading;
using UsbHidDevice;
using Win32API;

namespace HidControl
{
    /// <summary>
    /// Feature-report exchange over an open HID handle. A command is sent with SetFeature and its
    /// reply polled with GetFeature until the status nibble (low 4 bits of byte 1) reads READY.
    /// EMPTY and BUSY are polled again, up to busyGetCounts polls within the time limit; ERROR,
    /// TIMEOUT or no answer sends the command again, up to setCounts sends; NOTSUPPORT fails at
    /// once. Byte 0 is the report ID and stays as the caller set it. One command at a time.
    /// </summary>
    public class TgHidUsb
    {
        private const int POLL_INTERVAL = 10;

        private readonly int _handle;
        private readonly uint _reportSize;
        private readonly int _timeout;
        private readonly int _cmdDelay;
        private readonly int _busyGetCounts;
        private readonly int _setCounts;
        private readonly object _lock = new object();
        private volatile bool _isFreed;

        /// <param name="handle">Open handle of the collection.</param>
        /// <param name="reportSize">Feature report size, report ID included.</param>
        /// <param name="timeout">Longest time one send polls for its reply, in ms.</param>
        /// <param name="cmdDelay">Pause after each send before the first poll, in ms.</param>
        /// <param name="busyGetCounts">Polls allowed while the device reports EMPTY or BUSY.</param>
        /// <param name="setCounts">Sends allowed for one command.</param>
        public TgHidUsb(int handle, uint reportSize, int timeout, int cmdDelay, int busyGetCounts, int setCounts)
        {
            _handle = handle;
            _reportSize = reportSize;
            _timeout = timeout;
            _cmdDelay = cmdDelay;
            _busyGetCounts = busyGetCounts;
            _setCounts = Math.Max(1, setCounts);
        }

        /// <summary>
        /// Sends report and copies the READY reply back into it.
        /// </summary>
        public bool SetCommand(ref byte[] report)
        {
            lock (_lock)
            {
                if (_isFreed)
                {
                    return false;
                }

                byte[] reply = new byte[_reportSize];
                for (int set = 0; set < _setCounts; set++)
                {
                    if (!Send(report))
                    {
                        continue;
                    }

                    Stopwatch watch = Stopwatch.StartNew();
                    int polls = 0;
                    while (true)
                    {
                        Buffer.BlockCopy(report, 0, reply, 0, (int)_reportSize);
                        if (!UsbHidCtrl.HidD_GetFeature(_handle, ref reply[0], _reportSize))
                        {
                            break;
                        }

                        int status = reply[1] & 0x0F;
                        if (status == (int)CMD_STATUS.CMD_S_READY)
                        {
                            Buffer.BlockCopy(reply, 0, report, 0, (int)_reportSize);
                            return true;
                        }
                        if (status == (int)CMD_STATUS.CMD_S_NOTSUPPORT)
                        {
                            return false;
                        }
                        bool isPending = (status == (int)CMD_STATUS.CMD_S_EMPTY) || (status == (int)CMD_STATUS.CMD_S_BUSY);
                        if (!isPending || ++polls >= _busyGetCounts || watch.ElapsedMilliseconds >= _timeout)
                        {
                            break;
                        }
                        Thread.Sleep(POLL_INTERVAL);
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Sends report without reading a reply.
        /// </summary>
        public bool SetCommandOnly(byte[] report)
        {
            lock (_lock)
            {
                return !_isFreed && Send(report);
            }
        }

        /// <summary>
        /// Ends the exchange: later commands fail. The handle stays open.
        /// </summary>
        public void Free()
        {
            _isFreed = true;
        }

        private bool Send(byte[] report)
        {
            bool result = UsbHidCtrl.HidD_SetFeature(_handle, ref report[0], _reportSize);
            if (result && _cmdDelay > 0)
            {
                Thread.Sleep(_cmdDelay);
            }
            return result;
        }
    }
}
