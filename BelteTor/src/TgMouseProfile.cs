/*
 * Mouse profile for Togran firmware, with fixed firmware and device types. Its copying and
 * comparison cover only profile identity and key button parameters. XmlInclude lets XmlSerializer
 * handle the two derived profile types wherever a TgMouseProfile is expected.
 */
using System;
using System.Reflection;
using System.Xml.Serialization;
using ToolLibrary;

namespace BelteTor
{
    [XmlInclude(typeof(TgDpiMouseProfile))]
    [XmlInclude(typeof(TgLedDpiMouseProfile))]
    [Serializable]
    public class TgMouseProfile : ProfileBase
    {
        public TgMouseProfile() : base() { }
        public TgMouseProfile(Assembly assembly) : base(assembly) { }
        public TgMouseProfile(int id, byte profileId, string name, bool isOnBoard) : base(id, profileId, name, isOnBoard) { }
        public TgMouseProfile(ProfileBase profile)
        {
            // Builds through the base parameterless constructor, then copies fields from the given
            // profile.
            Copy(profile);
        }

        #region 属性

        public override FirmwareType FwType
        {
            get { return FirmwareType.Togran; }
        }

        public override DeviceType DevType
        {
            get { return DeviceType.Mouse; }
        }
        #endregion

        #region 公开接口
        public override void Copy(ProfileBase profile)
        {
            ID = profile.ID;
            ProfileId = profile.ProfileId;
            Name = profile.Name;
            IsOnBoard = profile.IsOnBoard;
            LinkPath = profile.LinkPath;
            IsLink = profile.IsLink;
            // The source is cast with as, so a profile that is not a TgMouseProfile passes null
            // here.
            CopyKeyButtonParam(profile as TgMouseProfile);
        }
        public override void CopyFunctionParam(ProfileBase profile)
        {
            CopyKeyButtonParam(profile);
        }
        public override bool CompareProfileParam(ProfileBase profile)
        {
            return CompareKeyButtonParam(profile);
        }

        public override ProfileKeyButtonParam GetDefaultKeyButtonParam(int id, bool isFnLayer)
        {
            // id is used as an index into ButtonsParam, or into FnButtonsParam when isFnLayer is
            // true.
            if (isFnLayer == false)
            {
                return this.ButtonsParam[id];
            }
            return this.FnButtonsParam[id];
        }
        #endregion
    }
}
