/*
 * Defines two mouse profile types that differ only in which parameter groups they carry: one
 * copies and compares key-button and DPI settings, and the other adds LED settings. Copy transfers
 * the identity fields and then each parameter group through the shared helpers. CopyFunctionParam
 * transfers only the parameter groups and leaves identity untouched. CompareProfileParam joins the
 * group comparisons with short-circuit AND, so a failing early group skips the later ones.
 */
using System;
using System.Xml.Serialization;

namespace BelteTor
{
    [Serializable]
    public class TgDpiMouseProfile : TgMouseProfile
    {
        public TgDpiMouseProfile() { }
        public TgDpiMouseProfile(System.Reflection.Assembly assembly) : base(assembly) { }
        public TgDpiMouseProfile(int _id, byte _profileId, string _name, bool _isOnBoard) : base(_id, _profileId, _name, _isOnBoard) { }
        public TgDpiMouseProfile(ProfileBase profile)
        {
            Copy(profile);
        }

        /// <summary>
        /// IsMacMode is not copied here. KeyResponseTime still arrives through CopyKeyButtonParam,
        /// which sets it whenever the source is not null.
        /// </summary>
        public override void Copy(ProfileBase profile)
        {
            this.ID = profile.ID;
            this.ProfileId = profile.ProfileId;
            this.Name = profile.Name;
            this.IsOnBoard = profile.IsOnBoard;
            this.LinkPath = profile.LinkPath;
            this.IsLink = profile.IsLink;
            CopyKeyButtonParam(profile);
            CopyDpiParam(profile);
        }

        public override void CopyFunctionParam(ProfileBase profile)
        {
            CopyKeyButtonParam(profile);
            CopyDpiParam(profile);
        }

        /// <summary>
        /// Key buttons are checked first, and that check includes KeyResponseTime, so two profiles
        /// that differ only in response time compare unequal.
        /// </summary>
        public override bool CompareProfileParam(ProfileBase profile)
        {
            return CompareKeyButtonParam(profile) && CompareDpiParam(profile);
        }

        public bool CompareDpiParam(ProfileBase profile)
        {
            return this.DpiParam.Compare(profile.DpiParam);
        }
    }

    [Serializable]
    public class TgLedDpiMouseProfile : TgMouseProfile
    {
        public TgLedDpiMouseProfile() { }
        public TgLedDpiMouseProfile(System.Reflection.Assembly assembly) : base(assembly) { }
        public TgLedDpiMouseProfile(int id, byte profileId, string name, bool isOnBoard) : base(id, profileId, name, isOnBoard) { }
        public TgLedDpiMouseProfile(ProfileBase profile)
        {
            Copy(profile);
        }

        /// <summary>
        /// Works like the DPI-only variant, plus CopyLedParam, which replaces this profile's LED
        /// list with copies of the source entries.
        /// </summary>
        public override void Copy(ProfileBase profile)
        {
            this.ID = profile.ID;
            this.ProfileId = profile.ProfileId;
            this.Name = profile.Name;
            this.IsOnBoard = profile.IsOnBoard;
            this.LinkPath = profile.LinkPath;
            this.IsLink = profile.IsLink;
            CopyKeyButtonParam(profile);
            CopyDpiParam(profile);
            CopyLedParam(profile);
        }

        public override void CopyFunctionParam(ProfileBase profile)
        {
            CopyKeyButtonParam(profile);
            CopyDpiParam(profile);
            CopyLedParam(profile);
        }

        public override bool CompareProfileParam(ProfileBase profile)
        {
            // LED entries are compared before DPI, so an LED mismatch returns false without
            // running the DPI comparison.
            return CompareKeyButtonParam(profile) && CompareLedParam(profile) && CompareDpiParam(profile);
        }

        /// <summary>
        /// Calls Compare on the source's DpiParam with this profile's DpiParam as the argument, the
        /// reverse direction of the DPI-only class.
        /// </summary>
        public bool CompareDpiParam(ProfileBase profile)
        {
            return profile.DpiParam.Compare(this.DpiParam);
        }
    }
}
