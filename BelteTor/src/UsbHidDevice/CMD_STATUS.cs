/*
 * Command states: empty, busy, ready, error, timeout and not supported.
 */
using BelteTor;

namespace UsbHidDevice
{
    public enum CMD_STATUS
    {
        CMD_S_EMPTY = 0,
        CMD_S_BUSY,
        CMD_S_READY,
        CMD_S_ERROR,
        CMD_S_TIMEOUT,
        CMD_S_NOTSUPPORT,
    }
}
