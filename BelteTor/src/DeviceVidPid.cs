/*
 * Mutable value type that carries a Vid and Pid pair as plain integers.
 */
namespace BelteTor
{
    public struct DeviceVidPid
    {
        private int _vid;
        private int _pid;

        public int Vid { get { return _vid; } set { _vid = value; } }
        public int Pid { get { return _pid; } set { _pid = value; } }
    }
}
