using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml.Serialization;

namespace BelteTor
{
    /// <summary>
    /// Profile of a Tg keyboard: the key and Fn-layer assignments, the Mac mode flag and the key
    /// response time. XmlInclude lets the LED subclasses be read and written through this type.
    /// </summary>
    [XmlInclude(typeof(TgLedKeyboardProfile))]
    [Serializable]
    public class TgKeyboardProfile : ProfileBase
    {
        public TgKeyboardProfile() : base() { }
        public TgKeyboardProfile(Assembly assembly) : base(assembly) { }
        public TgKeyboardProfile(int id, byte profileId, string name, bool isOnBoard) : base(id, profileId, name, isOnBoard) { }
        public TgKeyboardProfile(ProfileBase profile)
        {
            Copy(profile);
        }

        #region 属性

        public override FirmwareType FwType
        {
            get { return FirmwareType.Togran; }
        }

        public override DeviceType DevType
        {
            get { return DeviceType.Keyboard; }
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
            IsMacMode = profile.IsMacMode;
            // Also copies KeyResponseTime.
            CopyKeyButtonParam(profile);
            // The Mac-mode lists, when both profiles have them (the Hy keyboard profiles).
            List<ProfileKeyButtonParam>[] source = MacButtonsParams(profile);
            List<ProfileKeyButtonParam>[] target = MacButtonsParams(this);
            if (source != null && target != null)
            {
                for (int i = 0; i < target.Length; i++)
                {
                    target[i].Clear();
                    target[i].AddRange(ObjectOperator.Clone(source[i]));
                }
            }
        }

        /// <summary>
        /// MacButtonsParam and MacFnButtonsParam of a Hy or HyOHID keyboard profile; null for a
        /// profile without Mac-mode lists.
        /// </summary>
        private static List<ProfileKeyButtonParam>[] MacButtonsParams(ProfileBase profile)
        {
            HyKeyboardProfile hy = profile as HyKeyboardProfile;
            if (hy != null)
            {
                return new[] { hy.MacButtonsParam, hy.MacFnButtonsParam };
            }
            HyOHIDKeyboardProfile hyOHID = profile as HyOHIDKeyboardProfile;
            if (hyOHID != null)
            {
                return new[] { hyOHID.MacButtonsParam, hyOHID.MacFnButtonsParam };
            }
            return null;
        }

        public override void CopyFunctionParam(ProfileBase profile)
        {
            CopyKeyButtonParam(profile);
        }

        public override bool CompareProfileParam(ProfileBase profile)
        {
            return CompareKeyButtonParam(profile);
        }

        /// <summary>
        /// id indexes the chosen layer's list directly, so an out-of-range id throws.
        /// </summary>
        public override ProfileKeyButtonParam GetDefaultKeyButtonParam(int id, bool isFnLayer)
        {
            if (isFnLayer == false)
            {
                return this.ButtonsParam[id];
            }
            return this.FnButtonsParam[id];
        }
        #endregion
    }

    /// <summary>
    /// Profile of a Tg keyboard with LED regions: the keyboard profile plus one ProfileLedParam
    /// per region. The Hy keyboard profiles build on it.
    /// </summary>
    [XmlInclude(typeof(HyKeyboardProfile))]
    [XmlInclude(typeof(HyOHIDKeyboardProfile))]
    [Serializable]
    public class TgLedKeyboardProfile : TgKeyboardProfile
    {
        public TgLedKeyboardProfile() : base() { }
        public TgLedKeyboardProfile(Assembly assembly) : base(assembly) { }
        public TgLedKeyboardProfile(int id, byte profileId, string name, bool isOnBoard) : base(id, profileId, name, isOnBoard) { }
        public TgLedKeyboardProfile(ProfileBase profile)
        {
            Copy(profile);
        }

        public override void Copy(ProfileBase profile)
        {
            base.Copy(profile);
            CopyLedParam(profile);
        }

        public override void CopyFunctionParam(ProfileBase profile)
        {
            CopyKeyButtonParam(profile);
            CopyLedParam(profile);
        }

        public override bool CompareProfileParam(ProfileBase profile)
        {
            return CompareKeyButtonParam(profile) && CompareLedParam(profile);
        }
    }
}
