/*
 * Base class for mouse devices that keeps a cache of button, DPI, polling-rate and sensor settings
 * for each profile and moves them to and from the hardware through HidDevice. GetMemorryProfile
 * reads the button assignments and then the DPI stages, polling rate, lift, motion sync and
 * response time, each step running only while the result so far is true. GetFunctionParam builds
 * the UI collections ObscKeyButtons and ObscFnKeyButtons from the selected profile's main and Fn
 * lists, and RefreshFunctionParam later patches them in place. The sensor and rate setters write
 * to the device first and touch the cached profile, its backup and the disk copy only on success,
 * while SetKeyButtonFunction and the Save...Param methods change only the cache and backups.
 * GetHardWare has to run before any button label is built, because it has the derived class fill
 * LabelPositions.
 */
using LangLibrary;

using System;
using System.Collections.Generic;
using System.Windows;
using System.Xml.Serialization;

namespace BelteTor
{
    /**
    * The mouse device base.
    * ; LD
    */
    public abstract class LdMouse : LdDevice, IMouse
    {
        /// <summary>
        /// The attribute on the property keeps this queue out of XML serialization. The getter
        /// returns the stored queue itself, so anything a caller enqueues changes this object's
        /// state.
        /// </summary>
        private Queue<bool> _isTemporaryDpi = new Queue<bool>();

        [XmlIgnore]
        public Queue<bool> IsTemporaryDpi
        {
            get { return _isTemporaryDpi; }
            set { _isTemporaryDpi = value; }
        }

        /**
        * Initialize object of mouse member.
        */
        public LdMouse(ushort vid, ushort pid) : base(vid, pid)
        {
            // Unlike the three-argument constructor, this one does not set the picture sizes and
            // does not call Initialize.
            DevType = DeviceType.Mouse;
        }
        public LdMouse(ushort vid, ushort pid, object deviceObject) : base(vid, pid, deviceObject)
        {
            this.DevType = DeviceType.Mouse;
            if (this.IsSupportLed)
            {
                // The chained assignment sets all four picture dimensions to 450, and only for
                // devices that report LED support. Other devices keep whatever the base
                // constructor left.
                PicHeightSide = PicHeightFront = PicWidthFront = PicWidthSide = 450;
            }
            // Initialize is virtual and is called from the constructor, so a derived override runs
            // before the derived constructor's own body and sees its fields only as their
            // initializers set them.
            Initialize();
        }
        /**
        * Initialize object of mouse member.
        */
        protected virtual void Initialize()
        {
        }
        /// <summary>
        /// Stays zero until GetMemorryProfile sets it to the button count of the profile it reads.
        /// </summary>
        private uint _keyButtonCount = 0;
        /**
        * The amount of mouse buttons.
        * ; XML
        */
        public uint KeyButtonCount
        {
            get { return _keyButtonCount; }
            set { _keyButtonCount = value; }
        }
        /// <summary>
        /// Starts with 256 entries, so any byte key id fits. GetMemorryProfile replaces the array
        /// with one sized to the profile's button count, so after a read its length equals
        /// KeyButtonCount, not 256.
        /// </summary>
        private byte[] _keyButtonIdList = new byte[0x100];
        /**
        * The id of mouse buttons.
        * ; XML
        */
        public byte[] KeyButtonIdList
        {
            get { return _keyButtonIdList; }
            set { _keyButtonIdList = value; }
        }
        /// <summary>
        /// Holds one flag per possible byte value. The setter swaps in the caller's whole array
        /// rather than copying into the existing one.
        /// </summary>
        private bool[] _keyFnState = new bool[0x100];
        /**
        * The state of FN in current buttonss.
        * ; XML
        */
        public bool[] KeyFnState
        {
            get { return _keyFnState; }
            set { _keyFnState = value; }
        }
        /// <summary>
        /// Uses the same 256-slot layout as KeyFnState. The getter exposes the array itself, so
        /// writes by callers change this object's state directly.
        /// </summary>
        private bool[] _isPressed = new bool[0x100];

        public bool[] IsPressed
        {
            get { return _isPressed; }
            set { _isPressed = value; }
        }

        /// <summary>
        /// Holds the shared sensor description. GetHardWare fills its support flags through
        /// GetSensorAttribute, and its Id is the sensor id sent by SetParamWithoutKeyButton,
        /// GetSensorDpiStage and SetSensorDpi.
        /// </summary>
        private SensorParameter _sensorParam = new SensorParameter();
        public SensorParameter SensorParam
        {
            get { return _sensorParam; }
            set { _sensorParam = value; }
        }

        /// <summary>
        /// Maps a rate key to the value the device reports or accepts: key 1 gives 1000 and key 2
        /// gives 500. GetMemorryProfile and GetReportRate search it by value to find a key.
        /// SetParamWithoutKeyButton and SetReportrate look it up by key to get the value they send.
        /// </summary>
        private Dictionary<int, int> _dictFullSpeed = new Dictionary<int, int>() {
            { 1, 1000 }, { 2, 500 }
        };
        /**
        * The support rate.
        * ; XML
        */
        public virtual Dictionary<int, int> DictFullSpeed
        {
            get { return _dictFullSpeed; }
        }

        /// <summary>
        /// This getter-only auto-property has no initializer, so it is null in this class unless a
        /// derived class overrides it.
        /// </summary>
        public virtual Dictionary<int, int> DictHighSpeed
        {
            get;
        }
        /**
        * The position and label of button.
        * ; XML
        */
        protected ButtonLablePosition[] LabelPositions;
        /// <summary>
        /// The override must fill LabelPositions. GetHardWare calls it, and GetButtonLableParam
        /// iterates that array, so GetHardWare has to run before any label is built.
        /// </summary>
        protected abstract void InitButtonLabelPosition();

        /// <summary>
        /// Copies the display fields of one button into a label. The unstorability marker comes
        /// from IsUnstorability checked against CurrentProfile, so the same button can show
        /// differently when the selected profile changes. The turbo marker shows only for function
        /// ids 3, 5, 11 and 32. Both tool tips are set whether or not their marker is visible.
        /// </summary>
        public void SetLabelParam(KeyButtonParamBase btnParam, ref ButtonLabelParam labelParam)
        {
            labelParam.ImgNormal = btnParam.ImgNormal;
            labelParam.ShowUnstorability = IsUnstorability(btnParam.ToKeyButtonParam(), CurrentProfile) ? Visibility.Visible : Visibility.Hidden;
            labelParam.ShowTurbo = (btnParam.FunctionId == 3 || btnParam.FunctionId == 32 || btnParam.FunctionId == 11 || btnParam.FunctionId == 5) ? Visibility.Visible : Visibility.Hidden;
            labelParam.ToolTipUnstorability = GetLanguageString((int)LangKey.Key_166);
            labelParam.ToolTipTurbo = GetLanguageString((int)LangKey.Key_297);
            labelParam.KeyId = btnParam.KeyId;
            labelParam.IsEnabled = btnParam.IsEnabled;
            labelParam.Content = btnParam.Name;
            labelParam.IsCustom = btnParam.IsCustom;
        }

        /**
        * The memory id.
        */
        private byte[] _regionIds = new byte[] { 0x01 };

        /// <summary>
        /// Returns the array field itself, not a copy, so a caller that changes its elements
        /// changes what every later caller sees.
        /// </summary>
        public byte[] RegionIds
        {
            get { return _regionIds; }
        }

        private byte[] _ledEffects = new byte[]
        {
            0x00, 0x05, 0x01, 0x02, 0x03
        };

        /// <summary>
        /// Returned without copying, like RegionIds.
        /// </summary>
        public byte[] LedEffects
        {
            get { return _ledEffects; }
        }

        /// <summary>
        /// Derived classes can override this limit of 50.
        /// </summary>
        public virtual int MaxStarlitCount
        {
            get { return 50; }
        }

        /// <summary>
        /// Default table from button key id to language key, used by GetKeyString. SetKeyString
        /// replaces entries in place, so a change lasts for the life of this object and affects
        /// every later lookup. Key ids are unique in the table, so each lookup finds at most one
        /// entry.
        /// </summary>
        private ButtonIdString[] _standarButtonLanguageIds = new ButtonIdString[] {
                    new ButtonIdString(0x00, (int)LangKey.Key_179),
                    new ButtonIdString(0x01, (int)LangKey.Key_283),
                    new ButtonIdString(0x02, (int)LangKey.Key_284),
                    new ButtonIdString(0x03, (int)LangKey.Key_285),
                    new ButtonIdString(0x04, (int)LangKey.Key_731),
                    new ButtonIdString(0x05, (int)LangKey.Key_730),
                    new ButtonIdString(0x06, (int)LangKey.Key_731),
                    new ButtonIdString(0x07, (int)LangKey.Key_730),
                    new ButtonIdString(0x08, (int)LangKey.Key_216),
                    new ButtonIdString(0x09, (int)LangKey.Key_215),
                    new ButtonIdString(0x0A, (int)LangKey.Key_289),
                    new ButtonIdString(0x0B, (int)LangKey.Key_290),
                    new ButtonIdString(0x0C, (int)LangKey.Key_291),
                    new ButtonIdString(0x0D, (int)LangKey.Key_292),
                    new ButtonIdString(0x0E, (int)LangKey.Key_180),
                    new ButtonIdString(0x0F, (int)LangKey.Key_221),
                    new ButtonIdString(0x10, (int)LangKey.Key_223),
                    new ButtonIdString(0x11, (int)LangKey.Key_224),
                    new ButtonIdString(0x12, (int)LangKey.Key_225),
                    new ButtonIdString(0x13, (int)LangKey.Key_226),
                    new ButtonIdString(0x20, (int)LangKey.Key_179),
                    new ButtonIdString(0x21, (int)LangKey.Key_179),
                    new ButtonIdString(0x22, (int)LangKey.Key_179),
                    new ButtonIdString(0x23, (int)LangKey.Key_179),
                    new ButtonIdString(0x24, (int)LangKey.Key_179),
                    new ButtonIdString(0x25, (int)LangKey.Key_179),
                    new ButtonIdString(0x26, (int)LangKey.Key_179),
                    new ButtonIdString(0x27, (int)LangKey.Key_179)
                };
        /// <summary>
        /// Replaces the first entry with a matching key id by a new pair. A key id not already in
        /// the table is ignored, so this method cannot add buttons.
        /// </summary>
        public void SetKeyString(byte keyid, int langId)
        {
            for (int i = 0; i < _standarButtonLanguageIds.Length; i++)
            {
                if (_standarButtonLanguageIds[i].KeyId == keyid)
                {
                    _standarButtonLanguageIds[i] = new ButtonIdString(keyid, langId);
                    break;
                }
            }
        }

        /// <summary>
        /// Searches the table in order. For a key id not in it, for example 0x15, langKey stays
        /// Key_179, so unknown buttons get the same text as key 0x00 and keys 0x20 to 0x27.
        /// </summary>
        public virtual string GetKeyString(int keyId)
        {
            LangKey langKey = LangKey.Key_179;
            for (int i = 0; i < _standarButtonLanguageIds.Length; i++)
            {
                if (_standarButtonLanguageIds[i].KeyId == keyId)
                {
                    langKey = (LangKey)_standarButtonLanguageIds[i].LangId;
                    break;
                }
            }
            return Language.GetText(langKey);
        }
        /// <summary>
        /// This getter-only property is uninitialized here, so it is null unless overridden.
        /// GetKeyIndex reads its Length directly.
        /// </summary>
        public virtual ButtonKeyIndex[] ButtonKeyIdArray
        {
            get;
        }
        /// <summary>
        /// Returns the position of the first entry whose KeyId matches, or -1 when none does. For
        /// entries with KeyIds 1, 2 and 4, keyId 4 gives 2 and keyId 3 gives -1.
        /// </summary>
        public int GetKeyIndex(int keyId)
        {
            int index = -1;
            int length = ButtonKeyIdArray.Length;
            for (int i = 0; i < length; i++)
            {
                if (ButtonKeyIdArray[i].KeyId == keyId)
                {
                    index = i;
                    break;
                }
            }
            return index;
        }
        /// <summary>
        /// The base version returns -1 for any input value.
        /// </summary>
        public virtual int HidValueToKeyId(int value)
        {
            return -1;
        }
        /**
        * Get and parse the mouse memory profile by the memory id.
        */
        public override bool GetMemorryProfile(int selId, out ProfileBase profile)
        {
            // A selId below MAX_MEMORY_PROFILE names a memory slot whose device id is selId + 1,
            // so selId 0 gives profile 1 and selId 2 gives profile 3. Any higher selId builds a
            // non-memory profile that is read from device slot 1.
            bool isMemoryProfile = selId < MAX_MEMORY_PROFILE;
            byte profileId = (byte)(isMemoryProfile ? (selId + 1) : 1);
            profile = CreateProfile(selId, profileId, string.Format("Profile {0}", selId), isMemoryProfile);
            bool blResult = false;
            // KeyButtonCount and KeyButtonIdList are rebuilt from the new profile, so reading any
            // profile resets these shared fields to that profile's buttons.
            KeyButtonCount = (uint)profile.ButtonsParam.Count;
            KeyButtonIdList = new byte[KeyButtonCount];
            // Get key button function
            for (int j = 0; j < KeyButtonCount; j++)
            {
                KeyButtonIdList[j] = (byte)profile.ButtonsParam[j].KeyId;
                // Only key ids 0 to 5 are read from the device; other buttons keep what
                // CreateProfile gave them. blResult holds the outcome of the last read only. If no
                // button has a key id of 5 or less it stays false, so none of the sensor steps
                // below run and the method returns false.
                if (KeyButtonIdList[j] <= 5)
                {
                    byte[] data;
                    blResult = HidDevice.GetButtonAssign(profileId, KeyButtonIdList[j], out data);
                    if (blResult)
                    {
                        byte funId;
                        byte[] funData;
                        // Decodes the raw assignment bytes into a function id and its data. No key
                        // or macro tables are passed on this path.
                        LdButtonToTogran(KeyButtonIdList[j], data, null/*keyData*/, null/*macroData*/, out funId, out funData);
                        // For function ids 0x0C to 0x0F the button name comes from the raw data:
                        // 16 ASCII bytes from offset 1, with trailing NUL bytes removed. data must
                        // therefore hold at least 17 bytes, or GetString throws.
                        if (funId >= 0x0C && funId <= 0x0F)
                        {
                            string st = System.Text.Encoding.ASCII.GetString(data, 1, 16);
                            st = st.TrimEnd('\0');
                            profile.ButtonsParam[j].Name = st;
                        }
                        profile.ButtonsParam[j].FunctionId = funId;
                        profile.ButtonsParam[j].Data = funData;
                    }
                }
            }
            // Get sensor infomation
            if (blResult && IsSupportDpi)
            {
                Byte activeStage = 0;
                List<int> listDpi = new List<int>();
                // The device fills listDpi with two values per DPI level, which is why LevelCount
                // is half its length: 8 values give 4 levels.
                blResult = HidDevice.GetSensorDpiConfig(profileId, 0/*sensor id*/, ref activeStage, ref listDpi);
                if (blResult)
                {
                    profile.DpiParam.ActiveStage = activeStage;
                    profile.DpiParam.LevelCount = listDpi.Count / 2;
                    profile.DpiParam.CopyDpiList(listDpi);
                    int usbSpeed = 0;
                    blResult = HidDevice.GetDevicePollingRate(profileId, 0, ref usbSpeed);
                    if (blResult)
                    {
                        // Rate starts at key 1 and becomes the DictFullSpeed key whose value
                        // equals the reported speed. With the base table, a report of 500 gives
                        // Rate 2, and an unlisted report such as 250 leaves Rate 1.
                        profile.DpiParam.Rate = 1;
                        foreach (KeyValuePair<int, int> item in DictFullSpeed)
                        {
                            if (item.Value == usbSpeed)
                            {
                                profile.DpiParam.Rate = (byte)item.Key;
                                break;
                            }
                        }
                    }
                }
            }
            // Lift, motion sync and response time are each read only if every earlier step left
            // blResult true. The first failure skips all later reads and becomes the return value.
            if (blResult && IsSupportLifted)
            {
                byte value = 0;
                blResult = HidDevice.GetSensorLiftedSetting(profileId, 0/*sensor id*/, ref value);
                // LiftedDistance is assigned even when the read fails. In that case it gets the
                // initial 0.
                profile.DpiParam.SensorParam.LiftedDistance = value;
            }
            if (blResult && SensorParam.IsSupportSensorAdjust)
            {
                // IsMotionSyncOn is passed by ref straight into the profile's sensor object, so
                // the device call writes the cached flag itself.
                blResult = HidDevice.GetSensorMotionSync(profileId, 0/*sensor id*/, ref profile.DpiParam.SensorParam.IsMotionSyncOn);
            }
            if (blResult && IsSupportResponseTime)
            {
                byte time = 0;
                blResult = HidDevice.GetKeyResponseTime(profileId, ref time);
                // As with the lift distance, KeyResponseTime becomes 0 when the read fails.
                profile.KeyResponseTime = time;
            }
            return blResult;
        }
        /**
        * Get and parse the mouse memory profile by the memory id.
        */
        public override bool GetMemorryProfile(int selId, byte curMemorryId, out ProfileBase profile)
        {
            // Follows the same reading steps as the two-argument overload, but first asks the
            // device to make profileId the active profile. When curMemorryId already equals that
            // id, no switch is sent.
            bool isMemoryProfile = selId < MAX_MEMORY_PROFILE;
            byte profileId = (byte)(isMemoryProfile ? (selId + 1) : 1);
            bool blResult = false;
            if (profileId != curMemorryId)
            {
                blResult = HidDevice.SetProfileActive(profileId);
            }
            profile = CreateProfile(selId, profileId, string.Format("Profile {0}", selId), isMemoryProfile);
            KeyButtonCount = (uint)profile.ButtonsParam.Count;
            KeyButtonIdList = new byte[KeyButtonCount];
            // Get key button function
            for (int j = 0; j < KeyButtonCount; j++)
            {
                KeyButtonIdList[j] = (byte)profile.ButtonsParam[j].KeyId;
                // Follows the same rule as the other overload: only key ids 0 to 5 are read, and
                // blResult reflects the last read only.
                if (KeyButtonIdList[j] <= 5)
                {
                    byte[] data;
                    blResult = HidDevice.GetButtonAssign(profileId, KeyButtonIdList[j], out data);
                    if (blResult)
                    {
                        byte funId;
                        byte[] funData;
                        LdButtonToTogran(KeyButtonIdList[j], data, null/*keyData*/, null/*macroData*/, out funId, out funData);
                        if (funId >= 0x0C && funId <= 0x0F)
                        {
                            // The name is bytes 1 to 16 of the raw data with NUL padding trimmed,
                            // so data needs at least 17 bytes.
                            string st = System.Text.Encoding.ASCII.GetString(data, 1, 16);
                            profile.ButtonsParam[j].Name = st.TrimEnd('\0');
                        }
                        profile.ButtonsParam[j].FunctionId = funId;
                        profile.ButtonsParam[j].Data = funData;
                    }
                }
            }
            // Get sensor infomation
            if (blResult && IsSupportDpi)
            {
                Byte activeStage = 0;
                List<int> listDpi = new List<int>();
                blResult = HidDevice.GetSensorDpiConfig(profileId, 0/*sensor id*/, ref activeStage, ref listDpi);
                if (blResult)
                {
                    profile.DpiParam.ActiveStage = activeStage;
                    // The list holds two values per level, as in the other overload.
                    profile.DpiParam.LevelCount = listDpi.Count / 2;
                    profile.DpiParam.CopyDpiList(listDpi);
                    int usbSpeed = 0;
                    blResult = HidDevice.GetDevicePollingRate(profileId, 0, ref usbSpeed);
                    if (blResult)
                    {
                        // Unlisted speeds leave Rate at key 1. A listed one picks its
                        // DictFullSpeed key.
                        profile.DpiParam.Rate = 1;
                        foreach (KeyValuePair<int, int> item in DictFullSpeed)
                        {
                            if (item.Value == usbSpeed)
                            {
                                profile.DpiParam.Rate = (byte)item.Key;
                                break;
                            }
                        }
                    }
                }
            }
            // Each of the three optional reads is gated on every earlier step succeeding.
            if (blResult && IsSupportLifted)
            {
                byte value = 0;
                blResult = HidDevice.GetSensorLiftedSetting(profileId, 0/*sensor id*/, ref value);
                profile.DpiParam.SensorParam.LiftedDistance = value;
            }
            if (blResult && SensorParam.IsSupportSensorAdjust)
            {
                blResult = HidDevice.GetSensorMotionSync(profileId, 0/*sensor id*/, ref profile.DpiParam.SensorParam.IsMotionSyncOn);
            }
            if (blResult && IsSupportResponseTime)
            {
                byte time = 0;
                blResult = HidDevice.GetKeyResponseTime(profileId, ref time);
                profile.KeyResponseTime = time;
            }
            return blResult;
        }
        /**
        * Load and parse the parameter of button function.
        */
        public void ParseButtonParam(byte[] paramData, byte[] keyData, byte[] macroData, ref ProfileBase profile)
        {
            // Decodes one shared parameter block, with its key and macro tables, into every button
            // of the profile. Key ids that CorrectKeyId maps to 0x0a or 0x0b are left untouched.
            // Each other entry is replaced by a clone of a new parameter built from the original,
            // uncorrected key id and the decoded function id and data, so fields such as Name or
            // Context are not copied from the old entry.
            int cnt = profile.ButtonsParam.Count;
            for (int i = 0; i < cnt; i++)
            {
                int keyId = CorrectKeyId(profile.ButtonsParam[i].KeyId);
                if (keyId != 0x0a && keyId != 0x0b)
                {
                    byte funId;
                    byte[] funData;
                    LdButtonToTogran(keyId, paramData, keyData, macroData, out funId, out funData);
                    ProfileKeyButtonParam param = new ProfileKeyButtonParam(profile.ButtonsParam[i].KeyId, funId, funData);
                    profile.ButtonsParam[i] = this.Clone<ProfileKeyButtonParam>(param);
                }
            }
        }
        /**
        * Load the hardware parameter.
        */
        public override bool GetHardWare()
        {
            // InitButtonLabelPosition runs first so that LabelPositions exists before any label is
            // built. Sensor support is queried only for DPI-capable devices, and the method
            // returns true either way.
            InitButtonLabelPosition();
            if (IsSupportDpi)
            {
                // The flags are passed by ref into SensorParam, so the derived GetSensorAttribute
                // writes straight into the shared sensor object. Its IsSupportSensorAdjust flag
                // gates the motion sync read and write elsewhere in this class.
                GetSensorAttribute(ref SensorParam.IsSupportLifted, ref SensorParam.IsSupportSensorAdjust);
            }
            return true;
        }
        /**
        * Get the mouse hardware attribute.
        */
        protected virtual void GetSensorAttribute(ref bool isSupportLifted, ref bool isSupportSensorFeature)
        {
            // The base version reports neither feature, so without an override the motion sync
            // steps are skipped.
            isSupportLifted = isSupportSensorFeature = false;
        }
        /**
        * Loading the function paramter.
        */
        public void GetFunctionParam()
        {
            // Rebuilds both UI button collections from the profile at sel_profile_id. Each
            // main-layer button and then each Fn-layer button becomes one item at the same index
            // as its source, and a final pass copies the DPI up and down buttons onto the Fn
            // layer. RefreshFunctionParam later depends on these collections and their order.
            ObscKeyButtons.Clear();
            //Component Default Button On UI
            List<ProfileKeyButtonParam> buttonsParam = ObscProfiles[sel_profile_id].ButtonsParam;
            int idx = 0;
            foreach (ProfileKeyButtonParam keyButtonParam in buttonsParam)
            {
                LdCommonMouseButtonParam item = null;
                // isDefault receives the negation of Compare against the default button at the
                // same index, so it is true when Compare returns false.
                bool isDefault = !keyButtonParam.Compare(ProfileDefalut.GetDefaultKeyButtonParam(idx, false));
                item = new LdCommonMouseButtonParam(idx, keyButtonParam.KeyId, keyButtonParam.FunctionId, keyButtonParam.Data, this, isDefault);
                // Function 25 takes its label from a profile entry. When Data[0] is 0, entries are
                // matched on ID against Data[1] and the loop goes on, so the last match wins.
                // Otherwise Data[0] is matched against ProfileId and the first match wins. With no
                // match, the Key_210 text is used for both Name and Context.
                if (25 == keyButtonParam.FunctionId)
                {
                    bool existDeviceProfile = false;
                    foreach (ProfileInfomation info in ObscProfileInfo)
                    {
                        if (keyButtonParam.Data[0] == 0) // switch fixed layer
                        {
                            if (keyButtonParam.Data[1] == info.ID)
                            {
                                item.Name = item.Context = info.Name;
                                existDeviceProfile = true;
                            }
                        }
                        else//Switch user defined layer
                        {
                            if (keyButtonParam.Data[0] == info.ProfileId)
                            {
                                item.Name = item.Context = info.Name;
                                existDeviceProfile = true;
                                break;
                            }
                        }
                    }
                    if (!existDeviceProfile)
                    {
                        item.Name = item.Context = Language.GetText(LangKey.Key_210);
                    }
                }
                else if (12 <= keyButtonParam.FunctionId && 15 >= keyButtonParam.FunctionId)
                {
                    item.Name = string.Format("{0}", keyButtonParam.Name);
                }
                else if (208 == keyButtonParam.FunctionId)
                {
                    // string.Format turns a null Context into an empty string, while Name here is
                    // copied as it is.
                    item.Context = string.Format("{0}", keyButtonParam.Context);
                    item.Name = keyButtonParam.Name;
                }
                else if (209 == keyButtonParam.FunctionId)
                {
                    item.Name = item.Context = string.Format("{0}", keyButtonParam.Context);
                }
                else if (210 == keyButtonParam.FunctionId)
                {
                    item.Context = string.Format("{0}", keyButtonParam.Context);
                    item.Name = string.Format("{0}", keyButtonParam.Name);
                }
                // Key ids 8, 9 and 15 are always shown disabled, for the reason given in
                // GetButtonLableParam.
                if (item.KeyId == 9 || item.KeyId == 8 || item.KeyId == 15)
                {
                    item.IsEnabled = false;
                }
                ObscKeyButtons.Add(item);
                idx++;
            }

            //Component Default FN Button On UI
            ObscFnKeyButtons.Clear();
            // The Fn list uses its own index, starting again from 0. Its defaults come from the
            // Fn-layer table, as the true argument below selects.
            List<ProfileKeyButtonParam> fnButtonsParam = ObscProfiles[sel_profile_id].FnButtonsParam;
            idx = 0;
            foreach (ProfileKeyButtonParam Fnparam in fnButtonsParam)
            {
                bool isDefault = !Fnparam.Compare(ProfileDefalut.GetDefaultKeyButtonParam(idx, true));

                LdCommonMouseButtonParam Fnitem = null;
                Fnitem = new LdCommonMouseButtonParam(idx, Fnparam.KeyId, Fnparam.FunctionId, Fnparam.Data, this, isDefault, true);
                if (25 == Fnparam.FunctionId)
                {
                    bool existDeviceProfile = false;
                    foreach (ProfileInfomation info in ObscProfileInfo)
                    {
                        if (Fnparam.Data[0] == 0) // switch fixed layer
                        {
                            if (Fnparam.Data[1] == info.ID)
                            {
                                Fnitem.Name = Fnitem.Context = info.Name;
                                existDeviceProfile = true;
                            }
                        }
                        else//Switch user defined layer
                        {
                            if (Fnparam.Data[0] == info.ProfileId)
                            {
                                Fnitem.Name = Fnitem.Context = info.Name;
                                existDeviceProfile = true;
                                break;
                            }
                        }
                    }
                    if (!existDeviceProfile)
                    {
                        Fnitem.Name = Fnitem.Context = Language.GetText(LangKey.Key_210);
                    }
                }
                else if (12 <= Fnparam.FunctionId && 15 >= Fnparam.FunctionId)
                {
                    Fnitem.Name = string.Format("{0}", Fnparam.Name);
                }
                else if (208 == Fnparam.FunctionId)
                {
                    Fnitem.Context = string.Format("{0}", Fnparam.Context);
                    Fnitem.Name = Fnparam.Name;
                }
                else if (209 == Fnparam.FunctionId)
                {
                    // For function 209 the Fn item copies Context into Name without formatting,
                    // unlike the main layer.
                    Fnitem.Context = string.Format("{0}", Fnparam.Context);
                    Fnitem.Name = Fnparam.Context;
                }
                else if (210 == Fnparam.FunctionId)
                {
                    Fnitem.Context = string.Format("{0}", Fnparam.Context);
                    Fnitem.Name = string.Format("{0}", Fnparam.Name);
                }
                // Every Fn item's Context is reset from the stored Context after the branches. For
                // function 25 only Name therefore keeps the profile name.
                Fnitem.Context = string.Format("{0}", Fnparam.Context);
                if (Fnitem.KeyId == 9 || Fnitem.KeyId == 8 || Fnitem.KeyId == 15)
                {
                    Fnitem.IsEnabled = false;
                }
                ObscFnKeyButtons.Add(Fnitem);
                idx++;
            }

            // A second pass over the main buttons handles function 10 buttons whose first data
            // byte is 0x40 or 0x4D. The Fn counterpart at the same index takes their Name and
            // IconID and ends up disabled and marked custom. Because ObscFnKeyButtons is indexed
            // by the main list's position, the Fn list must be at least as long as the main list.
            idx = 0;
            foreach (ButtonParam param in ObscKeyButtons)
            {
                if (param.FunctionId == 10) // DPI Adjustment
                {
                    if (param.Data[0] == 0x40 || param.Data[0] == 0x4D)   // Down || Up
                    {
                        ObscFnKeyButtons[idx].IsEnabled = true;
                        ObscFnKeyButtons[idx].Name = param.Name;
                        ObscFnKeyButtons[idx].IconID = param.IconID;
                        ObscFnKeyButtons[idx].IsEnabled = false;
                        ObscFnKeyButtons[idx].IsCustom = true;
                    }
                }
                idx++;
            }
        }
        /**
        * Loading the function paramter.
        */
        public void RefreshFunctionParam()
        {
            //Component Default Button On UI
            List<ProfileKeyButtonParam> buttonsParam = ObscProfiles[sel_profile_id].ButtonsParam;
            // Updates the UI collections in place instead of rebuilding them. An entry is replaced
            // only when its FunctionId or Data differ from the cached profile. The method indexes
            // by position and never adds, so GetFunctionParam must first have built the
            // collections from a profile with at least as many buttons.
            int idx = 0;
            foreach (ProfileKeyButtonParam keyButtonParam in buttonsParam)
            {
                // When the function id matches and EqualsBytes returns true for the data, the
                // existing item is kept as it is, including its Name and flags.
                if (keyButtonParam.FunctionId == ObscKeyButtons[idx].FunctionId && DeviceBase.EqualsBytes(keyButtonParam.Data, ObscKeyButtons[idx].Data))
                {
                    idx++;
                    continue;
                }
                LdCommonMouseButtonParam item = null;
                bool isDefault = !keyButtonParam.Compare(ProfileDefalut.GetDefaultKeyButtonParam(idx, false));
                item = new LdCommonMouseButtonParam(idx, keyButtonParam.KeyId, keyButtonParam.FunctionId, keyButtonParam.Data, this, isDefault);
                if (25 == keyButtonParam.FunctionId)
                {
                    bool existDeviceProfile = false;
                    foreach (ProfileInfomation info in ObscProfileInfo)
                    {
                        if (keyButtonParam.Data[0] == 0) // switch fixed layer
                        {
                            if (keyButtonParam.Data[1] == info.ID)
                            {
                                item.Name = item.Context = info.Name;
                                existDeviceProfile = true;
                            }
                        }
                        else//Switch user defined layer
                        {
                            if (keyButtonParam.Data[0] == info.ProfileId)
                            {
                                item.Name = item.Context = info.Name;
                                existDeviceProfile = true;
                                break;
                            }
                        }
                    }
                    if (!existDeviceProfile)
                    {
                        item.Name = item.Context = Language.GetText(LangKey.Key_210);
                    }
                }
                else if (12 <= keyButtonParam.FunctionId && 15 >= keyButtonParam.FunctionId)
                {
                    item.Name = string.Format("{0}", keyButtonParam.Name);
                }
                else if (208 == keyButtonParam.FunctionId)
                {
                    item.Context = string.Format("{0}", keyButtonParam.Context);
                    item.Name = keyButtonParam.Name;
                }
                else if (209 == keyButtonParam.FunctionId)
                {
                    item.Name = item.Context = string.Format("{0}", keyButtonParam.Context);
                }
                else if (210 == keyButtonParam.FunctionId)
                {
                    item.Context = string.Format("{0}", keyButtonParam.Context);
                    item.Name = string.Format("{0}", keyButtonParam.Name);
                }
                if (item.KeyId == 9 || item.KeyId == 8 || item.KeyId == 15)
                {
                    item.IsEnabled = false;
                }
                // Assigning by index instead of adding keeps each position aligned with the
                // profile's button list.
                ObscKeyButtons[idx] = item;
                idx++;
            }

            //Component Default FN Button On UI
            List<ProfileKeyButtonParam> fnButtonsParam = ObscProfiles[sel_profile_id].FnButtonsParam;
            idx = 0;
            foreach (ProfileKeyButtonParam Fnparam in fnButtonsParam)
            {
                // The Fn layer uses the same skip test: unchanged function id and data leave the
                // existing Fn item in place.
                if (Fnparam.FunctionId == ObscFnKeyButtons[idx].FunctionId && DeviceBase.EqualsBytes(Fnparam.Data, ObscFnKeyButtons[idx].Data))
                {
                    idx++;
                    continue;
                }
                bool isDefault = !Fnparam.Compare(ProfileDefalut.GetDefaultKeyButtonParam(idx, true));
                LdCommonMouseButtonParam Fnitem = null;
                Fnitem = new LdCommonMouseButtonParam(idx, Fnparam.KeyId, Fnparam.FunctionId, Fnparam.Data, this, isDefault, true);
                if (25 == Fnparam.FunctionId)
                {
                    bool existDeviceProfile = false;
                    foreach (ProfileInfomation info in ObscProfileInfo)
                    {
                        if (Fnparam.Data[0] == 0) // switch fixed layer
                        {
                            if (Fnparam.Data[1] == info.ID)
                            {
                                Fnitem.Name = Fnitem.Context = info.Name;
                                existDeviceProfile = true;
                            }
                        }
                        else//Switch user defined layer
                        {
                            if (Fnparam.Data[0] == info.ProfileId)
                            {
                                Fnitem.Name = Fnitem.Context = info.Name;
                                existDeviceProfile = true;
                                break;
                            }
                        }
                    }
                    if (!existDeviceProfile)
                    {
                        Fnitem.Name = Fnitem.Context = Language.GetText(LangKey.Key_210);
                    }
                }
                else if (12 <= Fnparam.FunctionId && 15 >= Fnparam.FunctionId)
                {
                    Fnitem.Name = string.Format("{0}", Fnparam.Name);
                }
                else if (208 == Fnparam.FunctionId)
                {
                    Fnitem.Context = string.Format("{0}", Fnparam.Context);
                    Fnitem.Name = Fnparam.Name;
                }
                else if (209 == Fnparam.FunctionId)
                {
                    Fnitem.Context = string.Format("{0}", Fnparam.Context);
                    Fnitem.Name = Fnparam.Context;
                }
                else if (210 == Fnparam.FunctionId)
                {
                    Fnitem.Context = string.Format("{0}", Fnparam.Context);
                    Fnitem.Name = string.Format("{0}", Fnparam.Name);
                }
                // As in GetFunctionParam, Context is reset from the stored value after the
                // branches.
                Fnitem.Context = string.Format("{0}", Fnparam.Context);
                if (Fnitem.KeyId == 9 || Fnitem.KeyId == 8 || Fnitem.KeyId == 15)
                {
                    Fnitem.IsEnabled = false;
                }
                ObscFnKeyButtons[idx] = Fnitem;
                idx++;
            }

            // The DPI copy pass runs over every main button again, including unchanged ones, so
            // their Fn counterparts are set again even when the loops above skipped them.
            idx = 0;
            foreach (ButtonParam param in ObscKeyButtons)
            {
                if (param.FunctionId == 10) // DPI Adjustment
                {
                    if (param.Data[0] == 0x40 || param.Data[0] == 0x4D)   // Down || Up
                    {
                        ObscFnKeyButtons[idx].IsEnabled = true;
                        ObscFnKeyButtons[idx].Name = param.Name;
                        ObscFnKeyButtons[idx].IconID = param.IconID;
                        ObscFnKeyButtons[idx].IsEnabled = false;
                        ObscFnKeyButtons[idx].IsCustom = true;
                    }
                }
                idx++;
            }
        }
        /**
        * Get default function of key of mouse.
        * @param keyId	button id.
        * @param layer	FN layer, 0 - default layer, 1 - FN layer.
        * @return		button function.
        */
        public KeyButtonUnit GetKeyDefaultFunction(int keyId, byte layer)
        {
            // Returns a unit holding keyId. If the chosen default table has a button with that key
            // id, the unit also gets its function id and first 5 data bytes; otherwise FunctionId
            // and Data stay as KeyButtonUnit's constructor left them. layer 0 selects the main
            // table and any other value the Fn table, and the table is cloned before the search.
            KeyButtonUnit btnParam = new KeyButtonUnit();
            btnParam.KeyId = (byte)keyId;
            List<ProfileKeyButtonParam> keyButtons;
            if (layer == 0)
            {
                keyButtons = this.Clone<List<ProfileKeyButtonParam>>(ProfileDefalut.ButtonsParam);
            }
            else
            {
                keyButtons = this.Clone<List<ProfileKeyButtonParam>>(ProfileDefalut.FnButtonsParam);
            }
            foreach (ProfileKeyButtonParam btn in keyButtons)
            {
                if (btn.KeyId == keyId)
                {
                    btnParam.FunctionId = btn.FunctionId;
                    // Buffer.BlockCopy throws if either array is shorter than 5 bytes, so both the
                    // default data and btnParam.Data must hold at least 5.
                    Buffer.BlockCopy(btn.Data, 0, btnParam.Data, 0, 5);
                    break;
                }
            }
            return btnParam;
        }
        /// <summary>
        /// Looks up the button's key id in LabelPositions, which GetHardWare fills, and uses the
        /// first matching position. A match gives the label the display fields, the position ID and
        /// the geometry; with no match, only KeyId is set.
        /// </summary>
        public virtual ButtonLabelParam GetButtonLableParam(KeyButtonParamBase btnParam)
        {
            ButtonLabelParam label = new ButtonLabelParam();
            label.KeyId = btnParam.KeyId;
            foreach (ButtonLablePosition pos in LabelPositions)
            {
                if (pos.ButtonId == btnParam.KeyId)
                {
                    SetLabelParam(btnParam, ref label);
                    label.ID = pos.ID;
                    label.SetButtonlParam(pos);

                    // In hardware, it will be received as the left and right key, and does not have a user define operation, so the two key of the mouse holding-hand  is not supported.
                    if (pos.ButtonId == 9 || pos.ButtonId == 8 || pos.ButtonId == 15)
                    {
                        label.IsEnabled = false;
                    }
                    break;
                }
            }
            return label;
        }
        /// <summary>
        /// Builds one label per input button, in the same order. The output always has the input's
        /// count, including unmatched buttons that carry only KeyId.
        /// </summary>
        public List<ButtonLabelParam> ButtonParamToButtonLabelParam(List<KeyButtonParamBase> listButtons)
        {
            List<ButtonLabelParam> btnLablesParam = new List<ButtonLabelParam>();
            int size = listButtons.Count;
            for (int i = 0; i < size; i++)
            {
                ButtonLabelParam label = GetButtonLableParam(listButtons[i]);
                btnLablesParam.Add(label);
            }
            return btnLablesParam;
        }
        public void CheckButtonLabelParams()
        {
        }
        /**
        * Set the function of a mouse button.
        */
        public override bool SetKeyButtonFunction(KeyButtonParamBase Param, bool saveImmediately = false)
        {
            // Changes only the cached profile, not the device. sel_fn_layer 0 selects the main
            // list and any other value the Fn list, and Param.ID is the index into that list, so
            // it must be in range. The whole CurrentProfile is then cloned into the backup slot
            // and written to disk, and the method returns true.
            List<ProfileKeyButtonParam> buttonsParam = ((sel_fn_layer == 0) ? CurrentProfile.ButtonsParam : CurrentProfile.FnButtonsParam);
            int id = Param.ID;
            buttonsParam[id].FunctionId = Param.FunctionId;
            buttonsParam[id].KeyId = Param.KeyId;
            // string.Format stores an empty string when Context or Name is null.
            buttonsParam[id].Context = string.Format("{0}", Param.Context);
            buttonsParam[id].Name = string.Format("{0}", Param.Name);
            buttonsParam[id].CopyParam(Param.Data);
            //For Restore Function without saving Dpi and other paramter
            ObscProfileBackup[sel_profile_id] = this.Clone<ProfileBase>(CurrentProfile);
            BackupHarddiskProfile(sel_profile_id, CurrentProfile);
            return true;
        }
        public override bool SetKeyButtonDefault(ProfileBase profile)
        {
            // Restores hardware defaults for key ids 1 to 5 only. Each default function is
            // translated to device form, the current assignment is read, and a write is sent only
            // when the bytes differ. The first failed read or write stops the loop and is
            // returned; result stays false if no button is translated.
            bool result = false;
            foreach (ProfileKeyButtonParam param in ProfileDefalut.ButtonsParam)
            {
                if (param.KeyId >= 1 && param.KeyId <= 5)//6-15 hid not assign button
                {
                    KeyButtonUnit keyButton = GetKeyDefaultFunction(param.KeyId, 0/*main layer*/);
                    byte[] protoData;
                    int action;
                    if (TogranButtonToLd(keyButton.FunctionId, keyButton.Data, keyButton.KeyId, out protoData, out action))
                    {
                        byte[] data;
                        // The device button id is action from the translation, not param.KeyId.
                        result = HidDevice.GetButtonAssign(profile.ProfileId, action/*button id*/, out data);
                        if (!result)
                        {
                            break;
                        }
                        if (!DeviceBase.EqualsBytes(data, protoData))
                        {
                            result = HidDevice.SetButtonAssign(profile.ProfileId, action/*button id*/, protoData);
                            if (!result)
                            {
                                break;
                            }
                        }
                    }
                }
            }
            return result;
        }
        /**
        * Turn on and off of Sensor ripple control.
        * @param profile	memory profile.
        * @param sensorId	Sensor id.
        * @param on			turn on - true, turn off - false	.
        * @return			true - success, false - failure.
        */
        public bool SetSensorRippleControl(ProfileBase profile, byte sensorId, bool on)
        {
            // Writes to the device first. The cache and both backups change only if the device
            // accepted the setting. profile.ID indexes the backup collection, while
            // profile.ProfileId is the id sent to the device.
            bool result = HidDevice.SetSensorRippleControl(profile.ProfileId, sensorId, on);
            if (result)
            {
                profile.DpiParam.SensorParam.IsRippleControlOn = on;
                ObscProfileBackup[profile.ID] = this.Clone<ProfileBase>(profile);
                BackupHarddiskProfile(profile.ID, profile);
            }
            return result;
        }
        /**
        * Turn on and off of Sensor angle snapping.
        * @param profile	memory profile.
        * @param sensorId	Sensor id.
        * @param on			on - true, off - false
        * @return			true - success, false - failure
        */
        public bool SetSensorAngleSnapping(ProfileBase profile, byte sensorId, bool on)
        {
            // Uses the same order as SetSensorRippleControl: device first, then cache and backups
            // on success.
            bool result = HidDevice.SetSensorAngleSnapping(profile.ProfileId, sensorId, on);
            if (result)
            {
                profile.DpiParam.SensorParam.IsAngleSnappingOn = on;
                ObscProfileBackup[profile.ID] = this.Clone<ProfileBase>(profile);
                BackupHarddiskProfile(profile.ID, profile);
            }
            return result;
        }
        /**
        * Turn on and off of Sensor motion sync.
        * @param profile	memory profile.
        * @param sensorId	Sensor id.
        * @param on			on - true, off - false
        * @return			true - success, false - failure
        */
        public bool SetSensorMotionSync(ProfileBase profile, byte sensorId, bool on)
        {
            // Uses the same device-then-backup order. The flag cached here is the one
            // GetMemorryProfile reads back.
            bool result = HidDevice.SetSensorMotionSync(profile.ProfileId, sensorId, on);
            if (result)
            {
                profile.DpiParam.SensorParam.IsMotionSyncOn = on;
                ObscProfileBackup[profile.ID] = this.Clone<ProfileBase>(profile);
                BackupHarddiskProfile(profile.ID, profile);
            }
            return result;
        }
        /**
        * Get key response time.
        * @param profile	memory profile.
        * @param time		response time.
        * @return			true - success, false - failure
        */
        public override bool GetKeyResponseTime(ProfileBase profile, ref byte time)
        {
            // Reads straight from the device. Unlike GetMemorryProfile, it does not store the time
            // in the profile.
            return HidDevice.GetKeyResponseTime(profile.ProfileId, ref time);
        }
        /**
        * Set key response time.
        * @param profile	memory profile.
        * @param time		response time.
        * @return			true - success, false - failure
        */
        public override bool SetKeyResponseTime(ProfileBase profile, byte time)
        {
            // Writes to the device, then updates the cache and backups only on success.
            bool result = HidDevice.SetKeyResponseTime(profile.ProfileId, time);
            if (result)
            {
                profile.KeyResponseTime = time;
                ObscProfileBackup[profile.ID] = this.Clone<ProfileBase>(profile);
                BackupHarddiskProfile(profile.ID, profile);
            }
            return result;
        }
        /**
        * Load all the parameter of mouse to device with disable key.
        * @param profile	mouse memory profile
        */
        public override void SetParamWithoutKeyButton(ProfileBase profile)
        {
            //Set sensor param.
            ProfileDpiParam sensPar = profile.DpiParam;
            // Sends the DPI stages, the polling rate, and then the optional lift, motion sync and
            // response time settings. Every return value is ignored, so a failed step does not
            // stop later ones and nothing is reported to the caller. The sensor id comes from
            // SensorParam.Id here, where GetMemorryProfile uses 0.
            HidDevice.SetSensorDpiConfig(profile.ProfileId, SensorParam.Id, sensPar.ActiveStage, sensPar.DpiValueList);
            int rate = 0;
            // Unknown Rate keys fall back to key 1. With the base table, Rate 2 sends 500 and Rate
            // 7 sends 1000.
            if (DictFullSpeed.ContainsKey(sensPar.Rate))
            {
                rate = DictFullSpeed[sensPar.Rate];
            }
            else
            {
                rate = DictFullSpeed[1];
            }
            HidDevice.SetDevicePollingRate(profile.ProfileId, sensPar.Speed, rate);
            //Set sensor motin sync.
            if (IsSupportLifted)
            {
                HidDevice.SetSensorLiftedSetting(profile.ProfileId, SensorParam.Id, profile.DpiParam.SensorParam.LiftedDistance);
            }
            if (SensorParam.IsSupportSensorAdjust)
            {
                HidDevice.SetSensorMotionSync(profile.ProfileId, SensorParam.Id, profile.DpiParam.SensorParam.IsMotionSyncOn);
            }
            //Set response time.
            if (IsSupportResponseTime)
            {
                HidDevice.SetKeyResponseTime(profile.ProfileId, profile.KeyResponseTime);
            }
        }
        /**
        * Refresh all the function of key and sensor setting to device.
        */
        public override bool SaveMemorryProfileFunction(ProfileBase profile)
        {
            // Pushes a cached profile's buttons and then its sensor settings to the device. With
            // no HidDevice nothing is sent and true is returned. Only key ids 0 to 5 are written,
            // and the loop stops at the first failure. The sensor settings are still sent after
            // such a stop, and the returned value covers the buttons only.
            bool result = true;
            // Set key button parameters.
            if (HidDevice != null)
            {
                // Set key button function.
                foreach (ProfileKeyButtonParam btn in profile.ButtonsParam)
                {
                    if (btn.KeyId <= 5)//0-5 ;6-13unused
                    {
                        // A button that IsUnstorability flags for this profile is written with its
                        // main-layer default instead of its own function.
                        if (IsUnstorability(btn.ToKeyButtonParam(), profile))
                        {
                            KeyButtonUnit keyButton = GetKeyDefaultFunction(btn.KeyId, 0/*main layer*/);
                            byte[] protoData;
                            int action;
                            if (TogranButtonToLd(keyButton.FunctionId, keyButton.Data, keyButton.KeyId, out protoData, out action))
                            {
                                result = HidDevice.SetButtonAssign(profile.ProfileId, action/*button id*/, protoData);
                            }
                        }
                        else
                        {
                            // Send macro to device
                            byte[] protoData;
                            int action;
                            // If the translation fails, nothing is sent for this button and result
                            // keeps its previous value.
                            if (TogranButtonToLd(btn.FunctionId, btn.Data, btn.KeyId, out protoData, out action))
                            {
                                // mâcro code
                                if ((btn.FunctionId >= 12) && (btn.FunctionId <= 15))
                                {
                                    // The macro package is found by matching its id to the
                                    // button's first data byte, and the first match is converted
                                    // to the device macro form.
                                    LdFwMarco ldMacro = null;
                                    foreach (MacroPackage pPackage in ObscMacroPkg)
                                    {
                                        if (pPackage.macroInfo.TheId == btn.Data[0])
                                        {
                                            MacroPackageToLdMacro(pPackage, out ldMacro);
                                            break;
                                        }
                                    }

                                    // A null ldMacro, whether because no package matched or
                                    // because conversion gave none, makes the button fall back to
                                    // its main-layer default.
                                    if (ldMacro != null)
                                    {
                                        byte[] macroarray;
                                        LdMacroToDataArray(ldMacro, out macroarray);
                                        result = (macroarray != null);
                                        // SetButtonAssign
                                        if (result)
                                        {
                                            // The send buffer holds 3 bytes, then protoData, then
                                            // the macro bytes. With a 4-byte protoData and a
                                            // 20-byte macro it is 27 bytes long: protoData sits at
                                            // offsets 3 to 6 and the macro at 7 to 26.
                                            byte[] sendData = new byte[3 + protoData.Length + macroarray.Length];

                                            Buffer.BlockCopy(protoData, 0, sendData, 3, protoData.Length);//top 3 bytes is macroId,macroMode,REV

                                            Buffer.BlockCopy(macroarray, 0, sendData, protoData.Length + 3, macroarray.Length);
                                            result = HidDevice.SetButtonAssignMacro(profile.ProfileId, action/*button id*/, sendData);

                                            // Blocks the calling thread for 200 ms after each
                                            // macro upload, before the next button is handled.
                                            System.Threading.Thread.Sleep(200);
                                        }
                                    }
                                    else
                                    {
                                        KeyButtonUnit keyButton = GetKeyDefaultFunction(btn.KeyId, 0/*main layer*/);
                                        if (TogranButtonToLd(keyButton.FunctionId, keyButton.Data, keyButton.KeyId, out protoData, out action))
                                        {
                                            result = HidDevice.SetButtonAssign(profile.ProfileId, action/*button id*/, protoData);
                                        }
                                    }
                                }
                                else
                                {
                                    // Non-macro functions are read back first and written only
                                    // when the device bytes differ. A failed read leaves the loop
                                    // at once.
                                    byte[] data;
                                    result = HidDevice.GetButtonAssign(profile.ProfileId, action/*button id*/, out data);

                                    if (!result)
                                    {
                                        break;
                                    }
                                    if (!DeviceBase.EqualsBytes(data, protoData))
                                    {
                                        result = HidDevice.SetButtonAssign(profile.ProfileId, action/*button id*/, protoData);
                                    }
                                }
                            }
                        }
                        // Any failure ends the button loop, so buttons after it keep whatever the
                        // device already had.
                        if (!result)
                        {
                            break;
                        }
                    }
                }
                // Set sensor param.
                SetParamWithoutKeyButton(profile);
            }
            return result;
        }
        /// <summary>
        /// Thin wrapper. Unlike GetMemorryProfile, the sensor id comes from the caller and nothing
        /// is cached.
        /// </summary>
        public bool GetSensorDpi(byte profileId, byte sensorId, ref byte activeStage, ref List<int> dpiList)
        {
            return HidDevice.GetSensorDpiConfig(profileId, sensorId, ref activeStage, ref dpiList);
        }
        /// <summary>
        /// Reads only the active stage, using SensorParam.Id as the sensor.
        /// </summary>
        public bool GetSensorDpiStage(byte profileId, ref byte activeStage)
        {
            return HidDevice.GetSensorDpiActive(profileId, SensorParam.Id/*sensor id*/, ref activeStage);
        }
        /// <summary>
        /// Returns the device call's result. rate is changed only when that call succeeds.
        /// </summary>
        public bool GetReportRate(byte profileId, ref byte speed, ref byte rate)
        {
            int usbSpeed = 0;
            bool result = HidDevice.GetDevicePollingRate(profileId, speed, ref usbSpeed);
            if (result)
            {
                // The rate goes back as its DictFullSpeed key, key 1 when none matches, as
                // GetMemorryProfile reads it; speed is left as given.
                rate = 1;
                foreach (KeyValuePair<int, int> item in DictFullSpeed)
                {
                    if (item.Value == usbSpeed)
                    {
                        rate = (byte)item.Key;
                        break;
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Sends at most dpiCount levels, two values each: with dpiCount 3 and 10 values in
        /// dpiLlist, the first 6 are sent. On success with isCustom, the cached DpiParam gets the
        /// stage, the level count and the full list as given, and the backup and disk copy are
        /// refreshed. With isCustom false only the device changes, and with no HidDevice false is
        /// returned.
        /// </summary>
        public bool SetSensorDpi(byte profileId, byte activeStage, List<int> dpiLlist, int dpiCount, bool isCustom = true)
        {
            bool result = false;
            // Set dpi value.
            if (HidDevice != null)
            {
                List<int> listDpi = new List<int>();
                int index = 0;
                foreach (int dpi in dpiLlist)
                {
                    if (index >= dpiCount * 2)
                    {
                        break;
                    }
                    listDpi.Add(dpi);
                    index++;
                }
                result = HidDevice.SetSensorDpiConfig(profileId, SensorParam.Id/*sensor id*/, activeStage/*active stage*/, listDpi);
                if (result & isCustom)
                {
                    ProfileDpiParam param = CurrentProfile.DpiParam;
                    // A null DpiParam skips caching, but the result stays true because the device
                    // call succeeded.
                    if (param != null)
                    {
                        param.ActiveStage = activeStage;
                        param.LevelCount = dpiCount;
                        param.CopyDpiList(dpiLlist);
                        // Only the DpiParam part of the backup is replaced, so the backup's button
                        // settings stay as they were.
                        ObscProfileBackup[sel_profile_id].DpiParam = this.Clone<ProfileDpiParam>(param);
                        BackupHarddiskProfile(sel_profile_id, ObscProfiles[sel_profile_id]);
                    }
                }
            }
            return result;
        }
        /**
        * Set acitve state.
        * @param profileId		Profile id.
        * @param activeStage	active state of value  in current device.
        * @param isCustom		cache operation flag; true - save, otherwise - not save.
        * @return				true - success, otherwise - failure.
        */
        public bool SetDpiActive(byte profileId, byte activeStage, bool isCustom = true)
        {
            // The device call receives only activeStage. On success with isCustom, only
            // ActiveStage is cached and backed up.
            bool result = false;
            if (HidDevice != null)
            {
                result = HidDevice.SetDpiActive(activeStage);
                if (result & isCustom)
                {
                    ProfileDpiParam param = CurrentProfile.DpiParam;
                    if (param != null)
                    {
                        param.ActiveStage = activeStage;
                        ObscProfileBackup[sel_profile_id].DpiParam = this.Clone<ProfileDpiParam>(param);
                        BackupHarddiskProfile(sel_profile_id, ObscProfiles[sel_profile_id]);
                    }
                }
            }
            return result;
        }
        /**
        * 
        * @param value		Dpi value, unit: cpi
        * @param isCustom		cache operation flag; true - save, otherwise - not save.
        * @return				true - success, otherwise - failure.
        */
        public bool SetDpiStageValue(byte profileId, byte activeStage, int value, bool isCustom = true)
        {
            // activeStage is one-based here, and both values of that stage's pair are set to
            // value. Stage 1 updates entries 0 and 1, stage 3 updates entries 4 and 5, and stage 0
            // gives index -2, which throws. The device call receives only the stage and the value.
            bool result = false;
            if (HidDevice != null)
            {
                result = HidDevice.SetDpiStageValue(activeStage, value);
                if (result & isCustom)
                {
                    ProfileDpiParam param = CurrentProfile.DpiParam;
                    if (param != null)
                    {
                        param.DpiValueList[(activeStage - 1) * 2] = param.DpiValueList[(activeStage - 1) * 2 + 1] = value;
                        ObscProfileBackup[sel_profile_id].DpiParam = this.Clone<ProfileDpiParam>(param);
                        BackupHarddiskProfile(sel_profile_id, ObscProfiles[sel_profile_id]);
                    }
                }
            }
            return result;
        }
        /**
        * 
        * @param usb_speed		USB speed.
        * @param rate		USB rate of speed.
        * @param isCustom		cache operation flag; true - save, otherwise - not save.
        * @return				true - success, otherwise - failure.
        */
        public bool SetReportrate(byte profileId, byte usb_speed, byte rate, bool isCustom = true)
        {
            // rate must be a key of DictFullSpeed, because the indexer throws KeyNotFoundException
            // for any other value. SetParamWithoutKeyButton instead falls back to key 1. With the
            // base table, rate 2 sends 500.
            bool result = false;
            if (HidDevice != null)
            {
                result = HidDevice.SetDevicePollingRate(profileId, usb_speed, DictFullSpeed[rate]);
                if (result & isCustom)
                {
                    ProfileDpiParam param = CurrentProfile.DpiParam;
                    if (param != null)
                    {
                        param.Speed = usb_speed;
                        param.Rate = rate;
                        ObscProfileBackup[sel_profile_id].DpiParam = this.Clone<ProfileDpiParam>(param);
                        BackupHarddiskProfile(sel_profile_id, ObscProfiles[sel_profile_id]);
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Always returns false and sends nothing in this class.
        /// </summary>
        public bool SetSensorDpiActive(byte profileId, int dpiX, int dpiY)
        {
            return false;
        }
        /**
        * Save the dpi stage parameter to cache.
        * @param activeStage	active state of value  in current device.
        * @param dpiList		dpi level.
        * @param dpiCount		value count of dpi.
        * @return				true - success, otherwise - failure.
        */
        public bool SaveSensorDpiParam(byte activeStage, List<int> dpiList, int dpiCount)
        {
            // Cache-only counterpart of SetSensorDpi: nothing goes to the device. It returns false
            // only when CurrentProfile has no DpiParam. The clone goes into CurrentProfileBackup
            // rather than the ObscProfileBackup slot the device setters use, and the disk copy is
            // written from ObscProfiles[sel_profile_id].
            ProfileDpiParam param = CurrentProfile.DpiParam;
            bool result = (param != null);
            if (param != null)
            {
                param.ActiveStage = activeStage;
                param.LevelCount = dpiCount;
                param.CopyDpiList(dpiList);
                CurrentProfileBackup.DpiParam = this.Clone<ProfileDpiParam>(param);
                BackupHarddiskProfile(sel_profile_id, ObscProfiles[sel_profile_id]);
            }
            return result;
        }
        /**
        * Save device speed and rate of speed to cache.
        * @param usb_speed	USB speed.
        * @param rate		USB rate of speed.
        * @return			true - success, otherwise - failure.
        */
        public bool SaveReportrateParam(byte usb_speed, byte rate)
        {
            // Cache-only counterpart of SetReportrate. Speed and Rate are stored without checking
            // rate against DictFullSpeed, so an unknown key surfaces only later, when
            // SetParamWithoutKeyButton falls back to key 1.
            ProfileDpiParam param = CurrentProfile.DpiParam;
            bool result = (param != null);
            if (param != null)
            {
                param.Speed = usb_speed;
                param.Rate = rate;
                CurrentProfileBackup.DpiParam = this.Clone<ProfileDpiParam>(param);
                BackupHarddiskProfile(sel_profile_id, ObscProfiles[sel_profile_id]);
            }
            return result;
        }
    }
}
