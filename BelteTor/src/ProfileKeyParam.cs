/*
 * Two serializable subclasses of ProfileKeyButtonParam that add only constructors: empty, copying
 * another parameter, or built from key id, function id and data bytes.
 */
using System;

namespace BelteTor
{
    [Serializable]
    public class ProfileKeyParam : ProfileKeyButtonParam
    {
        public ProfileKeyParam()
        {

        }
        public ProfileKeyParam(ProfileKeyParam param)
            : base(param)
        { }
        /// <summary>
        /// Runs the parameterless base constructor and then fills fields through Copy, so any
        /// ProfileKeyButtonParam is accepted, not only a ProfileKeyParam as at 41.
        /// </summary>
        public ProfileKeyParam(ProfileKeyButtonParam param)
        {
            Copy(param);
        }
        public ProfileKeyParam(int keyId, byte functionId, byte[] data)
            : base(keyId, functionId, data)
        { }
    }
    [Serializable]
    public class ProfileButtonParam : ProfileKeyButtonParam
    {
        public ProfileButtonParam()
        { }
        public ProfileButtonParam(ProfileKeyButtonParam param) { Copy(param); }
        public ProfileButtonParam(int keyId, byte functionId, byte[] param)
            : base(keyId, functionId, param)
        {
        }
    }
}
