using System;
using System.Threading;
using Win32API;

namespace HidControl
{
    /// <summary>
    /// Report exchange over an open HID handle (opened for overlapped I/O). A reader thread reads
    /// every input report: while a command waits, the first report whose function-code byte
    /// (byte 7 for Ld, another for a family that puts its command elsewhere) matches the
    /// command's is its reply; a report sent without waiting takes the next other report as its
    /// answer; every other report goes to the notification action, unless the controller is
    /// paused. One command is in flight at a time.
    /// </summary>
    public class LdHidUsb
    {
        private readonly int _funcIndex;
        private const int READ_TIMEOUT = 100;

        private readonly int _handle;
        private readonly uint _reportSize;
        private readonly uint _inputSize;
        private readonly int _waitTime;
        private readonly object _commandLock = new object();
        private readonly object _replyLock = new object();
        private readonly AutoResetEvent _replyEvent = new AutoResetEvent(false);
        private Action<byte[]> _notification;
        private Thread _reader;
        private volatile bool _isRunning;
        private volatile bool _isPaused;
        private bool _isWaiting;
        private byte _waitFunc;
        private byte[] _reply;
        private int _unanswered;

        /// <param name="handle">Open handle of the collection.</param>
        /// <param name="reportSize">Size of every report sent.</param>
        /// <param name="notification">Receives the reports that answer no command.</param>
        /// <param name="waitTime">How long a command waits for its reply, in ms.</param>
        /// <param name="funcIndex">The byte a reply shares with its command.</param>
        /// <param name="inputSize">Size of every report read, the collection's input report length (0: reportSize).</param>
        public LdHidUsb(int handle, uint reportSize, Action<byte[]> notification, int waitTime, int funcIndex = 7, uint inputSize = 0)
        {
            _funcIndex = funcIndex;
            _handle = handle;
            _reportSize = reportSize;
            _inputSize = (inputSize > 0) ? inputSize : reportSize;
            _notification = notification;
            _waitTime = waitTime;
            _isRunning = true;
            _reader = new Thread(ReadLoop);
            _reader.IsBackground = true;
            _reader.Name = "LdHidUsb reader";
            _reader.Start();
        }

        public void SetNotificationAction(Action<byte[]> action)
        {
            _notification = action;
        }

        /// <summary>
        /// While paused, reports that answer no command are dropped instead of handed on.
        /// </summary>
        public void Pause(bool isPause)
        {
            _isPaused = isPause;
        }

        /// <summary>
        /// Stops the reader thread; the handle stays open.
        /// </summary>
        public void Free()
        {
            _isRunning = false;
            if (_reader != null && _reader.IsAlive && _reader != Thread.CurrentThread)
            {
                _reader.Join(READ_TIMEOUT * 5);
            }
            _reader = null;
        }

        /// <summary>
        /// Sends report and waits for its reply, which is copied back into report. False when the
        /// write fails or no reply comes in time.
        /// </summary>
        public bool SetCommand(ref byte[] report)
        {
            if (!_isRunning)
            {
                return false;
            }

            lock (_commandLock)
            {
                lock (_replyLock)
                {
                    _waitFunc = report[_funcIndex];
                    _reply = null;
                    _isWaiting = true;
                    _replyEvent.Reset();
                }

                uint written = 0;
                bool result = UsbHidCtrl.WriteFileAsync(_handle, report, _reportSize, ref written, _waitTime)
                              && _replyEvent.WaitOne(_waitTime);

                lock (_replyLock)
                {
                    _isWaiting = false;
                    if (result && _reply != null)
                    {
                        Buffer.BlockCopy(_reply, 0, report, 0, Math.Min(_reply.Length, report.Length));
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Sends report without waiting for a reply; the next report that answers no command is
        /// taken as its answer and dropped, not handed on. False when the write fails.
        /// </summary>
        public bool SetCommandOnly(byte[] report)
        {
            if (!_isRunning)
            {
                return false;
            }

            lock (_commandLock)
            {
                lock (_replyLock)
                {
                    _unanswered++;
                }
                uint written = 0;
                return UsbHidCtrl.WriteFileAsync(_handle, report, _reportSize, ref written, _waitTime);
            }
        }

        private void ReadLoop()
        {
            while (_isRunning)
            {
                byte[] buffer = new byte[_inputSize];
                uint read = 0;
                UsbHidCtrl.ReadWriteResult rv = UsbHidCtrl.ReadFileAsync(_handle, buffer, _inputSize, ref read, READ_TIMEOUT);
                if (rv == UsbHidCtrl.ReadWriteResult.OK)
                {
                    Dispatch(buffer);
                }
                else if (rv == UsbHidCtrl.ReadWriteResult.Error)
                {
                    // A failing handle (device gone) would otherwise spin; wait until Free.
                    Thread.Sleep(READ_TIMEOUT);
                }
            }
        }

        private void Dispatch(byte[] report)
        {
            lock (_replyLock)
            {
                if (_isWaiting && report[_funcIndex] == _waitFunc)
                {
                    _reply = report;
                    _isWaiting = false;
                    _replyEvent.Set();
                    return;
                }
                if (_unanswered > 0)
                {
                    _unanswered--;
                    return;
                }
            }

            // Handed on from the thread pool, so a handler that sends a command does not block
            // the reader that must read its reply.
            Action<byte[]> notification = _notification;
            if (!_isPaused && notification != null)
            {
                ThreadPool.QueueUserWorkItem(state => notification(report));
            }
        }
    }
}
