using System;

namespace BelteTor
{
    /// <summary>
    /// A keyboard key's assignment; ButtonParam is the mouse twin.
    /// </summary>
    [Serializable]
    public class KeyParam : KeyButtonParamBase
    {
        public KeyParam(int id, int keyId, byte functionId, byte[] data, DeviceBase device, bool isCustom = false, bool fnLayer = false)
            : base(id, keyId, functionId, data, device, isCustom, fnLayer)
        {
        }
    }
}
