/*
 * Holds a device profile's serializable state and the rules for copying and comparing it.
 * ProfileBase keeps identity fields (ID, slot, name, on-board and link flags) plus parameter
 * groups: key buttons, Fn-layer buttons, LED regions, DPI and magnetic-key data. It is filled by
 * constructors, by XML deserialization, or by decoding an embedded XML resource into a temporary
 * ProfileBase and passing that to the virtual Copy. Copy and CopyFunctionParam delegate to
 * per-group helpers, and the Compare methods pair list entries by position, with the other
 * profile's list driving the loop. SetToolTip and SetIcon derive display-only text, colors and
 * images that are kept out of XML. The smaller classes are the per-key, per-LED-region, summary,
 * save-path and magnetic-key records those groups hold.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using System.IO;
using ToolLibrary;
using System.Windows;
using UiLibrary;
using LangLibrary;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using HidControl;

namespace BelteTor
{
    #region Profile
    /// <summary>
    /// XmlInclude lets an XmlSerializer built for ProfileBase read and write TgMouseProfile and
    /// TgKeyboardProfile instances, which it marks with an xsi:type attribute.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(TgMouseProfile))]
    [XmlInclude(typeof(TgKeyboardProfile))]
    public class ProfileBase : NotificationBase
    {
        [XmlIgnore]
        public static readonly string FILE_EXT = "tgprofile";

        private int _id;
        private byte _profileId;
        private string _name;
        private bool _isOnBoard;
        private bool _isLink;
        private string _linkPath;
        private bool _isMacMode;
        private byte _keyResponseTime;
        private byte _globalTravel;

        /// <summary>
        /// Display-only state: NonSerialized keeps it out of binary serialization, and the
        /// XmlIgnore on the matching properties keeps it out of XML.
        /// </summary>
        [NonSerialized] private string _toolTip;
        [NonSerialized] private Visibility _smallIcon;
        [NonSerialized] private ImageSource _linkImage;
        [NonSerialized] private ImageSource _memoryImage;
        [XmlElement("Type")]
        public virtual DeviceType DevType { get; set; }
        [XmlElement("FW")]
        public virtual FirmwareType FwType { get; set; }
        /// <summary>
        /// With XmlElement on a list, XmlSerializer writes each entry as a repeated element with
        /// the given tag and no wrapping element. The tag names are fixed here, so renaming the
        /// fields does not change saved files. LedParams, DpiParam and MAInformation use their
        /// field names as tags.
        /// </summary>
        [XmlElement("KeyFunctionParameters")]
        public List<ProfileKeyButtonParam> ButtonsParam = new List<ProfileKeyButtonParam>();
        [XmlElement("FnLayerFunctionParameters")]
        public List<ProfileKeyButtonParam> FnButtonsParam = new List<ProfileKeyButtonParam>();
        public List<ProfileLedParam> LedParams = new List<ProfileLedParam>();
        public ProfileDpiParam DpiParam = new ProfileDpiParam();
        public List<MagneticInformation> MAInformation = new List<MagneticInformation>();

        /// <summary>
        /// These initial colors match the Dark branch of SetIcon, so a profile shows dark-theme
        /// colors until SetIcon is called.
        /// </summary>
        [NonSerialized] private string _selectedColorString = CustomColor.COLOR_THEME.ToString();
        [NonSerialized] private string _hoverColorString = CustomColor.COLOR_SECONDARY.ToString();
        [NonSerialized] private string _borderColorString = "#2B2B2B";
        [NonSerialized] private string _tooltipBgColorString = "#313131";

        public int ID
        {
            get { return this._id; }
            set { this.SetValue(ref this._id, value, true, nameof(this.ID)); }
        }
        public byte ProfileId
        {
            get { return this._profileId; }
            set { this.SetValue(ref this._profileId, value, true, nameof(this.ProfileId)); }
        }
        public string Name
        {
            get { return this._name; }
            set { this.SetValue(ref this._name, value, true, nameof(this.Name)); }
        }
        public bool IsOnBoard
        {
            get { return this._isOnBoard; }
            set { this.SetValue(ref this._isOnBoard, value, true, nameof(this.IsOnBoard)); }
        }

        public bool IsLink
        {
            get { return this._isLink; }
            set { this.SetValue(ref this._isLink, value, true, nameof(this.IsLink)); }
        }
        public string LinkPath
        {
            get { return this._linkPath; }
            set { this.SetValue(ref this._linkPath, value, true, nameof(this.LinkPath)); }
        }
        public bool IsMacMode
        {
            get { return this._isMacMode; }
            set { this.SetValue(ref this._isMacMode, value, true, nameof(this.IsMacMode)); }
        }
        public byte KeyResponseTime
        {
            get { return this._keyResponseTime; }
            set { this.SetValue(ref this._keyResponseTime, value, true, nameof(this.KeyResponseTime)); }
        }
        [XmlIgnore]
        public string ToolTip
        {
            get { return this._toolTip; }
            set { this.SetValue(ref this._toolTip, value, true, nameof(this.ToolTip)); }
        }
        [XmlIgnore]
        public Visibility SmallIcon
        {
            get { return this._smallIcon; }
            set { this.SetValue(ref this._smallIcon, value, true, nameof(this.SmallIcon)); }
        }
        [XmlIgnore]
        public ImageSource LinkImage
        {
            get { return this._linkImage; }
            set { this.SetValue(ref this._linkImage, value, true, nameof(this.LinkImage)); }
        }
        [XmlIgnore]
        public ImageSource MemoryImage
        {
            get { return this._memoryImage; }
            set { this.SetValue(ref this._memoryImage, value, true, nameof(this.MemoryImage)); }
        }
        [XmlIgnore]
        public string SelectedColorString
        {
            get { return this._selectedColorString; }
            set { this.SetValue(ref this._selectedColorString, value, false, nameof(this.SelectedColorString)); }
        }
        [XmlIgnore]
        public string HoverColorString
        {
            get { return this._hoverColorString; }
            set { this.SetValue(ref this._hoverColorString, value, false, nameof(this.HoverColorString)); }
        }
        [XmlIgnore]
        public string BorderColorString
        {
            get { return this._borderColorString; }
            set { this.SetValue(ref this._borderColorString, value, false, nameof(this.BorderColorString)); }
        }
        [XmlIgnore]
        public string TooltipBgColorString
        {
            get { return this._tooltipBgColorString; }
            set { this.SetValue(ref this._tooltipBgColorString, value, false, nameof(this.TooltipBgColorString)); }
        }

        /// <summary>
        /// Unlike the other properties, GlobalTravel bypasses SetValue, and none of Copy,
        /// CopyFunctionParam or Standardization carries it over. Because it is a public read/write
        /// property, it is still written to XML.
        /// </summary>
        public byte GlobalTravel
        {
            get { return _globalTravel; }
            set { _globalTravel = value; }
        }



        #region Default


        /// <summary>
        /// Virtual defaults describe one LED region with ID 1. Subclasses with more regions
        /// override both members, and XmlIgnore keeps them out of saved files.
        /// </summary>
        [XmlIgnore]
        public virtual int DEFAULT_LED_REGION_COUNT { get { return 1; } }
        private byte[] _defaultLedIds = new byte[] { 1 };
        [XmlIgnore]
        public virtual byte[] DEFAULT_LED_REGION_ID { get { return _defaultLedIds; } }
        #endregion

        /// <summary>
        /// IsLink is forced to false, and LinkPath stays null until it is assigned.
        /// </summary>
        public ProfileBase(int id, byte profileId, string name, bool isOnBoard = false)
        {
            this.ID = id;
            this.ProfileId = profileId;
            this.Name = name;
            this.IsOnBoard = isOnBoard;
            this.IsLink = false;
        }

        /// <summary>
        /// XmlSerializer needs this parameterless constructor. Deserialization starts from
        /// ProfileId 1 and the name "default" and overwrites them with any values present in the
        /// XML.
        /// </summary>
        public ProfileBase() { this.ProfileId = 1; this.Name = "default"; }

        /// <summary>
        /// If no embedded resource name contains DefaultProfile.xml, nothing is copied and the
        /// profile keeps its field defaults, so ProfileId is 0 here rather than the 1 set by the
        /// parameterless constructor.
        /// </summary>
        public ProfileBase(Assembly assembly)
        {
            GetDefaultParam(assembly);
        }

        public ProfileBase(Assembly assembly, string profileName)
        {
            GetDefaultParam(assembly, profileName);
        }

        /// <summary>
        /// Example: an on-board profile with ProfileId 2 and Name "Game" gets the localized
        /// on-board label, then "2 :", a line break and "Game". Any other profile gets the
        /// localized settings label, ": " and the name.
        /// </summary>
        public void SetToolTip()
        {
            if (this.IsOnBoard)
            {
                this.ToolTip = string.Format("{0}{1} :\n{2}", Language.GetText(LangKey.login_functionName_onboardProfile), this.ProfileId, this.Name);
            }
            else
            {
                this.ToolTip = string.Format("{0}: {1}", Language.GetText(LangKey.createProfile_isSettings), this.Name);
            }
        }

        /// <summary>
        /// Any theme other than Dark gets the light palette, with hover and selected colors swapped
        /// relative to Dark. Icons then follow four cases. On-board and linked: the small icon is
        /// shown, LinkImage comes from the linked file and MemoryImage is the themed memory
        /// picture. On-board and unlinked: the memory picture goes into LinkImage. Linked but not
        /// on-board: the file's icon is used. Everything else gets the themed document picture.
        /// </summary>
        public void SetIcon(ThemeColorIndex theme)
        {
            if (theme == ThemeColorIndex.Dark)
            {
                this.HoverColorString = CustomColor.COLOR_SECONDARY.ToString();
                this.SelectedColorString = CustomColor.COLOR_THEME.ToString();
                this.BorderColorString = "#2B2B2B";
                this.TooltipBgColorString = "#313131";
            }
            else
            {
                this.HoverColorString = CustomColor.COLOR_THEME.ToString();
                this.SelectedColorString = CustomColor.COLOR_SECONDARY.ToString();
                this.BorderColorString = "#E0E0E0";
                this.TooltipBgColorString = "#F0F0F0";
            }

            if (this.IsOnBoard)
            {
                if (this.IsLink)
                {
                    this.SmallIcon = Visibility.Visible;
                    // When the linked file is missing, LinkImage is left as it was rather than
                    // cleared.
                    if (File.Exists(this.LinkPath)) this.LinkImage = FileOperator.GetIcon(this.LinkPath, false, false);
                    if (theme == ThemeColorIndex.Dark)
                    {
                        // MemoryImage is assigned only in this branch; in every other case it
                        // keeps whatever value it had.
                        this.MemoryImage = new BitmapImage(new Uri(string.Format("{0};component/Images/Memory_Normal.png", DriverAssembly.AssemblyPack)));
                    }
                    else
                    {
                        this.MemoryImage = new BitmapImage(new Uri(string.Format("{0};component/Images/Memory_Light.png", DriverAssembly.AssemblyPack)));
                    }
                }
                else
                {
                    this.SmallIcon = Visibility.Hidden;
                    if (theme == ThemeColorIndex.Dark)
                    {
                        this.LinkImage = new BitmapImage(new Uri(string.Format("{0};component/Images/Memory_Normal.png", DriverAssembly.AssemblyPack)));
                    }
                    else
                    {
                        this.LinkImage = new BitmapImage(new Uri(string.Format("{0};component/Images/Memory_Light.png", DriverAssembly.AssemblyPack)));
                    }
                }
            }
            else
            {
                this.SmallIcon = Visibility.Hidden;
                if (this.IsLink)
                {
                    if (File.Exists(this.LinkPath)) this.LinkImage = FileOperator.GetIcon(this.LinkPath, false, false);
                }
                else
                {
                    if (theme == ThemeColorIndex.Dark)
                    {
                        this.LinkImage = new BitmapImage(new Uri(string.Format("{0};component/Images/Document_Normal.png", DriverAssembly.AssemblyPack)));
                    }
                    else
                    {
                        this.LinkImage = new BitmapImage(new Uri(string.Format("{0};component/Images/Document_Light.png", DriverAssembly.AssemblyPack)));
                    }
                }
            }

        }

        /// <summary>
        /// 取回預設參數
        /// </summary>
        protected void GetDefaultParam(Assembly assm)
        {
            // Resource names are scanned in the assembly's order, and the first one containing
            // DefaultProfile.xml whose stream opens is used. The decoded profile goes through the
            // virtual Copy, so a subclass override decides which fields are taken. Key buttons are
            // taken only when this instance's DevType equals the decoded Type element, because
            // CopyKeyButtonParam checks that.
            foreach (String name in assm.GetManifestResourceNames())
            {
                if (name.Contains("DefaultProfile.xml"))
                {
                    System.IO.Stream str = assm.GetManifestResourceStream(name);
                    if (str != null)
                    {
                        Copy(XmlHelper.DecodeXmlFromResource<ProfileBase>(str));
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Matching is a substring test, so a profileName such as "Profile.xml" would also match a
        /// resource called DefaultProfile.xml. The first hit in resource order wins.
        /// </summary>
        protected void GetDefaultParam(Assembly assm, string profileName)
        {
            foreach (String name in assm.GetManifestResourceNames())
            {
                if (name.Contains(profileName))
                {
                    System.IO.Stream str = assm.GetManifestResourceStream(name);
                    if (str != null)
                    {
                        Copy(XmlHelper.DecodeXmlFromResource<ProfileBase>(str));
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// SetDefaultParam, GetDefaultKeyButtonParam and SetWinMacStatus are hooks for subclasses.
        /// The base versions do nothing, or return a new key entry with every field at its default.
        /// </summary>
        public virtual void SetDefaultParam() { }

        public virtual ProfileKeyButtonParam GetDefaultKeyButtonParam(int Id, bool fnLayer) { return new ProfileKeyButtonParam(); }

        /// <summary>
        /// 複製全部參數
        /// </summary>
        public virtual void Copy(ProfileBase profile)
        {
            // DevType, FwType, MAInformation, GlobalTravel and the display fields are not copied.
            // KeyResponseTime is set here and then set again inside CopyKeyButtonParam from the
            // same source.
            this.ID = profile.ID;
            this.ProfileId = profile.ProfileId;
            this.Name = profile.Name;
            this.IsOnBoard = profile.IsOnBoard;
            this.LinkPath = profile.LinkPath;
            this.IsLink = profile.IsLink;
            this.IsMacMode = profile.IsMacMode;
            this.KeyResponseTime = profile.KeyResponseTime;
            // DevType is not copied, so the key-button step only changes lists when both profiles
            // already share a DevType. DPI and LED are copied regardless.
            CopyKeyButtonParam(profile);
            CopyDpiParam(profile);
            CopyLedParam(profile);
        }
        /// <summary>
        /// Transfers the three parameter groups and leaves the identity fields and IsMacMode
        /// unchanged.
        /// </summary>
        public virtual void CopyFunctionParam(ProfileBase profile)
        {
            CopyKeyButtonParam(profile);
            CopyDpiParam(profile);
            CopyLedParam(profile);
        }

        public virtual void SetWinMacStatus() { }

        #region DPI Function
        /// <summary>
        /// A null source changes nothing. KeyResponseTime is copied even when the device types
        /// differ, but the button lists are touched only when DevType matches.
        /// </summary>
        public void CopyKeyButtonParam(ProfileBase profile)
        {
            if (profile != null)
            {
                this.KeyResponseTime = profile.KeyResponseTime;
                if (this.DevType == profile.DevType)
                {
                    // An empty own list is replaced wholesale by clones of both source lists, Fn
                    // layer included. Otherwise entries are merged by KeyId and list sizes never
                    // change. Example: with own keys 1,2,3 and source keys 2,3,4, keys 2 and 3 are
                    // overwritten, key 1 keeps its values and key 4 is dropped. Only
                    // ButtonsParam's count is checked, so an empty own Fn list stays empty on the
                    // merge path.
                    if (this.ButtonsParam.Count == 0)
                    {
                        this.ButtonsParam = ObjectOperator.Clone(profile.ButtonsParam);
                        this.FnButtonsParam = ObjectOperator.Clone(profile.FnButtonsParam);
                    }
                    else
                    {
                        foreach (ProfileKeyButtonParam ownParam in this.ButtonsParam)
                        {
                            foreach (ProfileKeyButtonParam otherParam in profile.ButtonsParam)
                            {

                                if (ownParam.KeyId == otherParam.KeyId)
                                {
                                    ownParam.Copy(otherParam);
                                    // Stops at the first source entry with this KeyId, so any
                                    // later source entries with the same KeyId are ignored.
                                    break;
                                }
                            }
                        }
                        foreach (ProfileKeyButtonParam ownParam in this.FnButtonsParam)
                        {
                            foreach (ProfileKeyButtonParam otherParam in profile.FnButtonsParam)
                            {

                                if (ownParam.KeyId == otherParam.KeyId)
                                {
                                    ownParam.Copy(otherParam);
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Unlike CopyKeyButtonParam, this ignores DevType and rebuilds both lists to the source's
        /// exact order and count. The existing list objects are cleared and refilled rather than
        /// replaced, and each entry is a new ProfileKeyButtonParam made by its copy constructor.
        /// </summary>
        public void CloneKeyButtonParam(ProfileBase profile)
        {
            if (profile != null)
            {
                this.ButtonsParam.Clear();
                foreach (ProfileKeyButtonParam param in profile.ButtonsParam)
                {
                    this.ButtonsParam.Add(new ProfileKeyButtonParam(param));
                }
                this.FnButtonsParam.Clear();
                foreach (ProfileKeyButtonParam param in profile.FnButtonsParam)
                {
                    this.FnButtonsParam.Add(new ProfileKeyButtonParam(param));
                }
                this.KeyResponseTime = profile.KeyResponseTime;
            }
        }

        /// <summary>
        /// There is no null check, so the source must not be null. Copies come from
        /// ProfileLedParam.Copy, which skips ID and ControlCode, so every copied entry has ID 0 and
        /// ControlCode 0.
        /// </summary>
        public void CopyLedParam(ProfileBase profile)
        {
            this.LedParams.Clear();
            foreach (ProfileLedParam param in profile.LedParams)
            {
                this.LedParams.Add(new ProfileLedParam(param));
            }
        }

        /// <summary>
        /// Keeps the existing DpiParam object and calls its Copy instead of reassigning the
        /// reference.
        /// </summary>
        public void CopyDpiParam(ProfileBase profile)
        {
            this.DpiParam.Copy(profile.DpiParam);
        }

        /// <summary>
        /// The base version reports every comparison as unequal; subclasses override it to combine
        /// the group comparisons they support.
        /// </summary>
        public virtual bool CompareProfileParam(ProfileBase profile) { return false; }


        public bool CompareLedParam(ProfileBase profile)
        {
            // result starts false, so a source profile with no LED entries compares unequal even
            // when this profile also has none. Entries in this list past the source's count are
            // not examined.
            bool result = false;
            int i = 0;
            foreach (ProfileLedParam param in profile.LedParams)
            {
                // Entries are paired by position, not by ID, because ID is XmlIgnore and is 0
                // after loading from XML. This list needs at least as many entries as the other
                // profile, or the lookup throws.
                result = param.Compare(this.LedParams[i]);
                i++;
                if (!result)
                {
                    break;
                }
            }

            return result;
        }

        public bool CompareKeyButtonParam(ProfileBase profile)
        {
            // Entries are paired by index, with the source list driving the loop. This profile
            // needs at least as many entries in each list or the indexer throws, and its extra
            // trailing entries are ignored. Empty source lists count as equal, so the result then
            // depends only on KeyResponseTime. A pair matches on KeyId, FunctionId and Data; Name
            // and Context are not compared.
            bool b = true;
            int i = 0;
            foreach (ProfileKeyButtonParam param in profile.ButtonsParam)
            {
                if (!param.Compare(this.ButtonsParam[i]))
                {
                    b = false;
                    break;
                }
                i++;
            }
            if (b)
            {
                i = 0;
                foreach (ProfileKeyButtonParam param in profile.FnButtonsParam)
                {
                    if (!param.Compare(this.FnButtonsParam[i]))
                    {
                        b = false;
                        break;
                    }
                    i++;
                }
            }
            if (b)
            {
                b = (this.KeyResponseTime == profile.KeyResponseTime);
            }
            return b;
        }

        /// <summary>
        /// Runs the same positional check as CompareKeyButtonParam but skips the final
        /// KeyResponseTime test, so profiles that differ only in response time compare equal here.
        /// </summary>
        public bool CompareKeyButtonParamWithoutResponseTime(ProfileBase profile)
        {
            bool b = true;
            int i = 0;
            foreach (ProfileKeyButtonParam param in profile.ButtonsParam)
            {
                if (!param.Compare(this.ButtonsParam[i]))
                {
                    b = false;
                    break;
                }
                i++;
            }
            if (b)
            {
                i = 0;
                foreach (ProfileKeyButtonParam param in profile.FnButtonsParam)
                {
                    if (!param.Compare(this.FnButtonsParam[i]))
                    {
                        b = false;
                        break;
                    }
                    i++;
                }
            }
            return b;
        }

        #endregion

        /// <summary>
        /// Produces a plain ProfileBase snapshot whatever this instance's subclass is, so
        /// serializing it emits no derived-type marker. The initializer overwrites the
        /// parameterless constructor's ProfileId 1 and name "default". Key lists are rebuilt with
        /// CloneKeyButtonParam to mirror this profile's order and count, while MAInformation and
        /// GlobalTravel stay at their defaults.
        /// </summary>
        public ProfileBase Standardization()
        {
            ProfileBase standard = new ProfileBase()
            {
                FwType = FwType,
                DevType = DevType,
                ID = this.ID,
                ProfileId = this.ProfileId,
                Name = this.Name,
                IsOnBoard = this.IsOnBoard,
                LinkPath = this.LinkPath,
                IsLink = this.IsLink,
                IsMacMode = this.IsMacMode,
                KeyResponseTime = this.KeyResponseTime,
            };

            standard.CloneKeyButtonParam(this);
            standard.CopyDpiParam(this);
            standard.CopyLedParam(this);

            return standard;
        }

        /// <summary>
        /// Pairs magnetic entries by index, with the source list driving the loop. An empty source
        /// list gives true, and this list must be at least as long as the source. Each pair must
        /// match KeyId, KeyFunctionIndex and every KeyData byte.
        /// </summary>
        public virtual bool CompareMagneticAxisParam(ProfileBase profileBase)
        {
            bool b = true;

            int i = 0;
            foreach (MagneticInformation param in profileBase.MAInformation)
            {
                if (!param.Compare(this.MAInformation[i]))
                {
                    b = false;
                    break;
                }
                i++;
            }

            return b;
        }



    }
    #endregion

    #region Profile KeyButton Param
    /// <summary>
    /// Holds one key's assignment: a key, a function code and a five-byte payload. Every copy path
    /// moves exactly five bytes with Buffer.BlockCopy, so both arrays must be at least five bytes
    /// long or an ArgumentException is thrown.
    /// </summary>
    [Serializable]
    public class ProfileKeyButtonParam
    {
        private int _keyId;
        private byte _functionId;
        private string _context;
        private string _name;

        public byte[] Data = new byte[5] { 0, 0, 0, 0, 0 };
        public ProfileKeyButtonParam(ProfileKeyButtonParam param)
        {
            this.Copy(param);
        }
        public ProfileKeyButtonParam() { }

        /// <summary>
        /// Only the first five bytes of data are taken; any remaining bytes of a longer array are
        /// ignored.
        /// </summary>
        public ProfileKeyButtonParam(int keyId, byte functionId, byte[] data)
        {
            this.KeyId = keyId;
            Buffer.BlockCopy(data, 0, this.Data, 0, 5);
            this.FunctionId = functionId;
        }

        public int KeyId { get { return this._keyId; } set { this._keyId = value; } }
        public byte FunctionId { get { return this._functionId; } set { this._functionId = value; } }
        public string Context { get { return this._context; } set { this._context = value; } }
        public string Name { get { return this._name; } set { this._name = value; } }


        public void Copy(ProfileKeyButtonParam param)
        {
            this.KeyId = param.KeyId;
            this.FunctionId = param.FunctionId;
            // Formatting through "{0}" turns a null Context or Name into an empty string, so a
            // copied entry never holds null in these two fields.
            this.Context = string.Format("{0}", param.Context);
            this.Name = string.Format("{0}", param.Name);
            CopyParam(param.Data);
        }

        public void CopyParam(byte[] data)
        {
            Buffer.BlockCopy(data, 0, this.Data, 0, 5);
        }

        /// <summary>
        /// Equality needs the same FunctionId and KeyId and identical Data, including its length.
        /// Name and Context are ignored.
        /// </summary>
        public bool Compare(ProfileKeyButtonParam param)
        {
            bool b = false;
            if (FunctionId == param.FunctionId && KeyId == param.KeyId)
            {
                b = this.Data.SequenceEqual(param.Data);
            }

            return b;
        }

        public bool CompareParam(byte[] data)
        {
            return this.Data.SequenceEqual(data);
        }

        public KeyButtonUnit ToKeyButtonParam()
        {
            KeyButtonUnit result = new KeyButtonUnit();
            // KeyId is narrowed to a byte without a range check; for example, 300 becomes 44.
            result.KeyId = (byte)KeyId;
            result.FunctionId = FunctionId;
            Buffer.BlockCopy(Data, 0, result.Data, 0, 5);
            return result;
        }

        public KeyButtonParamBase ToKeyButtonParamBase(int id, DeviceBase device)
        {
            return new KeyButtonParamBase(id, KeyId, _functionId, Data, device, false, false);
        }
    }
    #endregion

    #region Profile Led Param
    /// <summary>
    /// Holds the settings for one LED region. Copy does not carry ID over, so copied entries also
    /// have ID 0.
    /// </summary>
    [Serializable]
    public class ProfileLedParam
    {
        [XmlIgnore]
        public int ID;
        public byte RegionId;
        public byte ActiveEffect;
        public byte Flag;
        public byte Speed;
        public byte Brightness;
        public byte AvsMode;
        public bool IsAvsBgSynced = false;
        public byte ControlCode = 0;
        public byte SleepTime = 0;
        public byte SleepOn = 0;
        public byte LedOn = 0;

        public List<byte> ColorList = new List<byte>();
        public List<byte> CustomColorList = new List<byte>();
        public HyLedParam HyLed = new HyLedParam();

        public ProfileLedParam() { }

        public ProfileLedParam(ProfileLedParam param)
        {
            this.Copy(param);
        }

        [XmlIgnore]
        public bool IsRandom
        {
            get
            {
                // An empty ColorList is what marks the random-color state; there is no separate
                // flag.
                return (this.ColorList.Count == 0);
            }
        }

        public bool Compare(ProfileLedParam param)
        {
            // RegionId, Brightness, ControlCode, SleepTime, SleepOn and LedOn take no part, so
            // entries that differ only in those compare equal. Both color lists must match in
            // length and order.
            return this.ColorList.SequenceEqual(param.ColorList)
                && CustomColorList.SequenceEqual(param.CustomColorList)
                && this.ActiveEffect == param.ActiveEffect
                && this.Flag == param.Flag
                && this.Speed == param.Speed
                && this.AvsMode == param.AvsMode
                && this.IsAvsBgSynced == param.IsAvsBgSynced
                && this.HyLed.Compare(param.HyLed);
        }

        /// <summary>
        /// ControlCode and ID are not copied. The color lists are replaced with new lists, so later
        /// changes to the source lists do not reach this entry, while HyLed is copied into the
        /// existing instance.
        /// </summary>
        public void Copy(ProfileLedParam param)
        {
            this.RegionId = param.RegionId;
            this.ActiveEffect = param.ActiveEffect;
            this.Flag = param.Flag;
            this.Speed = param.Speed;
            this.Brightness = param.Brightness;
            this.AvsMode = param.AvsMode;
            this.IsAvsBgSynced = param.IsAvsBgSynced;
            this.SleepTime = param.SleepTime;
            this.SleepOn = param.SleepOn;
            this.LedOn = param.LedOn;
            this.HyLed.Copy(param.HyLed);
            this.CopyColorList(param.ColorList);
            CopyCustomColorList(param.CustomColorList);
        }

        public void CopyColorList(List<byte> colorList)
        {
            this.ColorList = new List<byte>(colorList);
        }
        public void CopyCustomColorList(List<byte> colorList)
        {
            this.CustomColorList = new List<byte>(colorList);
        }
    }
    #endregion

    #region ProfileInfomation
    /// <summary>
    /// Summary record of a profile's ID, ProfileId and Name. It has no parameterless constructor,
    /// so it is always built with all three values.
    /// </summary>
    [Serializable]
    public class ProfileInfomation : NotificationBase
    {
        private byte _profileId;
        private string _name;
        private int _id;

        public ProfileInfomation(int id, byte profileid, string name)
        {
            this.ID = id;
            this.ProfileId = profileid;
            this.Name = name;
        }
        public byte ProfileId
        {
            get { return this._profileId; }
            set { this.SetValue(ref this._profileId, value, false, nameof(this.ProfileId)); }

        }
        public string Name
        {
            get { return this._name; }
            set { this.SetValue(ref this._name, value, false, nameof(this.Name)); }

        }
        public int ID
        {
            get { return this._id; }
            set { this.SetValue(ref this._id, value, false, nameof(this.ID)); }
        }

    }
    #endregion

    #region SavePathParam

    /// <summary>
    /// 存放 Profile and Button Function High Path Data
    /// </summary>
    [Serializable]
    public class SavePathParam : NotificationBase
    {
        private int _pathType;
        private int _saveIndex;
        private int _keyIdIndex;
        private string _pathData;

        /// <summary>
        /// Only the Assembly constructors fill this list; the other constructors leave it empty.
        /// </summary>
        [NonSerialized]
        public List<SavePathParam> LedPathParams = new List<SavePathParam>();

        public SavePathParam(Assembly assembly)
        {
            LedPathParams = GetLedPathParam(assembly);
        }
        public SavePathParam(Assembly assembly, string fileName)
        {
            LedPathParams = GetLedPathParam(assembly, fileName);
        }
        public SavePathParam() { }

        public SavePathParam(int pathType, int saveIndex, int keyIdIndex, string pathData)
        {
            this.PathType = pathType;
            this.SaveIndex = saveIndex;
            this.KeyIdIndex = keyIdIndex;
            this.PathData = pathData;
        }

        public int PathType { get { return _pathType; } set { _pathType = value; } }
        public int SaveIndex { get { return _saveIndex; } set { _saveIndex = value; } }
        public int KeyIdIndex { get { return _keyIdIndex; } set { _keyIdIndex = value; } }
        public string PathData
        {
            get { return this._pathData; }
            set { this._pathData = value; }
        }

        /// <summary>
        /// Returns an empty list when no resource name contains LightDataProfile.xml or none of the
        /// matching streams opens. Otherwise it returns the decoded list of the first match in
        /// resource order.
        /// </summary>
        protected List<SavePathParam> GetLedPathParam(Assembly assm)
        {
            List<SavePathParam> LedPathParams = new List<SavePathParam>();
            foreach (String name in assm.GetManifestResourceNames())
            {
                if (name.Contains("LightDataProfile.xml"))
                {
                    System.IO.Stream str = assm.GetManifestResourceStream(name);
                    if (str != null)
                    {
                        LedPathParams = XmlHelper.DecodeXmlFromResource<List<SavePathParam>>(str);
                        break;
                    }
                }
            }
            return LedPathParams;
        }

        protected List<SavePathParam> GetLedPathParam(Assembly assm, string fileName)
        {
            List<SavePathParam> LedPathParams = new List<SavePathParam>();
            foreach (String name in assm.GetManifestResourceNames())
            {
                if (name.Contains(fileName))
                {
                    System.IO.Stream str = assm.GetManifestResourceStream(name);
                    if (str != null)
                    {
                        LedPathParams = XmlHelper.DecodeXmlFromResource<List<SavePathParam>>(str);
                        break;
                    }
                }
            }
            return LedPathParams;
        }

        /// <summary>
        /// Each resource name is tested against fileNames in order, and the first name it contains
        /// is decoded. The result therefore follows resource order rather than fileNames order: a
        /// name matching several resources adds several lists, and an unmatched name adds none.
        /// Indexes in the result need not line up with fileNames.
        /// </summary>
        protected List<List<SavePathParam>> GetLedPathParam(Assembly assm, string[] fileNames)
        {
            List<List<SavePathParam>> LedPathParams = new List<List<SavePathParam>>();
            foreach (String name in assm.GetManifestResourceNames())
            {
                for (var i = 0; i < fileNames.Length; i++)
                {
                    if (name.Contains(fileNames[i]))
                    {
                        System.IO.Stream str = assm.GetManifestResourceStream(name);
                        if (str != null)
                        {
                            List<SavePathParam> LedPathParam = XmlHelper.DecodeXmlFromResource<List<SavePathParam>>(str);
                            LedPathParams.Add(LedPathParam);
                            break;
                        }
                    }
                }
            }
            return LedPathParams;
        }
    }
    #endregion

    #region Magnetic 

    /// <summary>
    /// Plain field record with no behaviour. Its GlobalTravel is an int, whereas
    /// ProfileBase.GlobalTravel is a byte.
    /// </summary>
    [Serializable]
    public class MagneticAxisInformation
    {
        public byte KeyId;
        public byte KeyFunctionIndex;
        public int GlobalTravel;
        public byte KeyTrigger1;
        public byte KryTrigger2;
        public byte KeyTrigger3;
        public byte KryTrigger4;
        public byte TriggerCondition1;
        public byte TriggerCondition2;
        public byte TriggerCondition3;
        public byte TriggerCondition4;
        public byte SingleTriggerTravel;
        public byte RTInitTriggerTravel;
        public byte RTPressedTravel;
        public byte RTReleaseTravel;
    }

    [Serializable]
    public class MagneticInformation
    {
        public byte KeyId;
        public byte KeyFunctionIndex;
        public byte[] KeyData;

        /// <summary>
        /// Equal only when KeyId and KeyFunctionIndex match and KeyData holds the same bytes in the
        /// same order.
        /// </summary>
        public bool Compare(MagneticInformation information)
        {
            bool b = false;
            if (this.KeyId == information.KeyId && this.KeyFunctionIndex == information.KeyFunctionIndex)
            {
                b = this.KeyData.SequenceEqual(information.KeyData);
            }

            return b;
        }
    }

    #endregion
}
