/*
 * Mouse-button parameter variant that overrides how a function index is parsed from raw data, and
 * otherwise hands every argument to CommonMouseButtonParam.
 */
namespace BelteTor
{
    using System;

    [Serializable]
    public class LdCommonMouseButtonParam : CommonMouseButtonParam
    {
        public LdCommonMouseButtonParam(DeviceBase device): base(device) { }

        public LdCommonMouseButtonParam(int id, int keyId, byte functionId, byte[] param, DeviceBase device, 
                                          bool isCustom = false, bool fnLayer = false)
                                          : base(id,keyId,functionId,param,device,isCustom,fnLayer) { }

        /// <summary>
        /// Returns 0 when the first byte of data equals KeyId and 2 for any other byte; data must
        /// hold at least one byte.
        /// </summary>
        protected override int ParseMouseButtonFunction(byte[] data)
        {
            int id;
            if (KeyId == data[0])
            {
                id = 0;
            }
            else
            {
                id = 2;
            }
            return id;
        }
    }
}
