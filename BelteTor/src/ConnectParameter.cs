/*
 * Mutable value type for one wireless link entry; TgRTDongle fills Status, Vid and Pid from each
 * entry of a connect-status report.
 */
namespace BelteTor
{
    public struct ConnectParameter
    {
        private int _status;
        private int _vid;
        private int _pid;

        public int Status { get { return _status; } set { _status = value; } }
        public int Vid { get { return _vid; } set { _vid = value; } }
        public int Pid { get { return _pid; } set { _pid = value; } }
    }
}
