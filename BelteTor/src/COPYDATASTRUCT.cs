/*
 * Mirrors the Win32 COPYDATASTRUCT: a tag value, a byte count and a data pointer.
 */
using System;

namespace BelteTor
{
    public struct COPYDATASTRUCT
    {
        public IntPtr dwData;
        public int cbData;
        public IntPtr lpData;
    }
}
