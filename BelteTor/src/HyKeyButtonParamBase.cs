/*
 * Adds a UsageId value to the key-button parameters; built only from a device, so a new instance
 * starts with UsageId zero and device-only base defaults.
 */
using System;
using ToolLibrary;
using LangLibrary;

namespace BelteTor
{
    [Serializable]
    public class HyKeyButtonParamBase : KeyButtonParamBase
    {
        public HyKeyButtonParamBase(DeviceBase device)
            : base(device)
        {
        }

        private int _usageId;
        public int UsageId
        {
            get { return this._usageId; }
            set
            {
                base.SetValue(ref this._usageId, value, true, "UsageId");
            }
        }

    }
}
