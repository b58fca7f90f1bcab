/*
 * Wraps Win32 INI file reads and writes, defines small value types for HID keys, string lists and
 * button bindings, and implements an LED keyboard and a DPI mouse on top of base device classes.
 * The keyboard's GetHardWare must run first: it fills the key-id and LED-region lists and
 * allocates the LED frame buffer, and the profile readers and LED routines use those lists and
 * that buffer. Reading profiles from the device walks its profile ids, decodes each name, and
 * fills key or button bindings plus LED or DPI settings. LED setters send to the device first and
 * copy the change into backup profiles only when the write succeeds.
 */
#define UseKeyCmd

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using UsbHidDevice;

#region  VID/PID list
namespace UsbHidDevice
{
    /// <summary>
    /// Pairs a USB vendor id and product id with the isTgDev flag; the constructor copies the three
    /// arguments unchanged.
    /// </summary>
    public struct IDs
    {
        public UInt16 vid;
        public UInt16 pid;
        public bool isTgDev;
        public IDs(UInt16 _vid, UInt16 _pid,bool _isTgDev)
        {
            vid = _vid;
            pid = _pid;
            isTgDev = _isTgDev;
        }
    }
#endregion
}
namespace BelteTor
{
    using System.Data;
    using System.Drawing.Text;
    using System.Xml.Serialization;
    using Color = System.Windows.Media.Color;
#region function

    /// <summary>
    /// Each instance is bound to one INI path given at construction, and the public GetValue,
    /// SetValue and DeleteSection calls all use it; getCategories instead takes the path as an
    /// argument.
    /// </summary>
    public class CIniFileHandler
    {
        private const int NULL_COUNT = 2;           // null count
        /// <summary>
        /// GetPrivateProfileString truncates a value to fit the buffer, so values of 1024 or more
        /// characters come back cut to 1023.
        /// </summary>
        private const int GET_VALSTR_LENGTH = 1024;   // value(string) get buffer size
        /// <summary>
        /// Listing keys or sections returns every name in one buffer, so these buffers are much
        /// larger than the single-value one.
        /// </summary>
        private const int GET_KEYSTR_LENGTH = 32768; // key(string) get buffer size
        private const int GET_CATSTR_LENGTH = 65536; // category(string) get buffer size

        /// <summary>
        /// Path passed to every kernel32 call; a relative path is resolved by the Windows profile
        /// API, not by the process working directory.
        /// </summary>
        private string iniFile;

        [DllImport("KERNEL32.DLL", EntryPoint = "GetPrivateProfileStringW", ExactSpelling = true, CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        private static extern int GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault, string lpReturnString, int nSize, string lpFilename);

        [DllImport("KERNEL32.DLL", EntryPoint = "WritePrivateProfileStringW", ExactSpelling = true, CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        private static extern int WritePrivateProfileString(string lpAppName, string lpKeyName, string lpString, string lpFilename);

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="filename">ini file name</param>
        public CIniFileHandler(string filename)
        {
            iniFile = filename;
        }

        /// <summary>
        /// get the value string to the ini file
        /// </summary>
        /// <param name="iniFile">ini file path</param>
        /// <param name="category">category sting</param>
        /// <param name="key">key string</param>
        /// <returns>value string</returns>
        private string getIniFileString(string iniFile, string category, string key)
        {
            // The space-filled string serves as the output buffer of the requested length; the API
            // writes a NUL-terminated result into it.
            string sTmp = new string(' ', GET_VALSTR_LENGTH);
            GetPrivateProfileString(category, key, "", sTmp, GET_VALSTR_LENGTH, iniFile);

            // Only the text before the first NUL is returned, which drops the terminator and the
            // leftover padding spaces; a missing key yields the default, here "".
            return sTmp.Split('\0')[0];
        }
        /// <summary>
        /// get the value string to the ini file
        /// </summary>
        /// <param name="iniFile">ini file path</param>
        /// <param name="category">category sting</param>
        /// <param name="key">key string</param>
        /// <param name="sDefault">default string</param>
        /// <returns>value string</returns>
        private string getIniFileString(string iniFile, string category, string key, string sDefault)
        {
            string sTmp = new string(' ', GET_VALSTR_LENGTH);
            GetPrivateProfileString(category, key, sDefault, sTmp, GET_VALSTR_LENGTH, iniFile);

            return sTmp.Split('\0')[0];
        }
        /// <summary>
        /// get the key string list
        /// </summary>
        /// <param name="iniFile">ini file path</param>
        /// <param name="category">category sting</param>
        /// <returns>key string list</returns>
        private List<string> getKeys(string iniFile, string category)
        {
            // With a null key name the API writes every key of the section as NUL-separated names,
            // followed by an extra NUL.
            string sTmp = new string(' ', GET_KEYSTR_LENGTH);
            GetPrivateProfileString(category, null, null, sTmp, GET_KEYSTR_LENGTH, iniFile);

            List<string> sKeyList = new List<string>(sTmp.Split('\0'));
            // For keys "a" and "b" the buffer is "a\0b\0\0" plus padding, so Split gives
            // ["a","b","","   ..."]; removing the last two entries leaves ["a","b"].
            sKeyList.RemoveRange(sKeyList.Count - NULL_COUNT, NULL_COUNT);

            return sKeyList;
        }

        /// <summary>
        /// get the category string list
        /// </summary>
        /// <param name="iniFile">ini file path</param>
        /// <returns>category string list</returns>
        public List<string> getCategories(string iniFile)
        {
            string sTmp = new string(' ', GET_CATSTR_LENGTH);
            // A null section name makes the API list all section names, which are parsed the same
            // way as the key list in getKeys.
            GetPrivateProfileString(null, null, null, sTmp, GET_CATSTR_LENGTH, iniFile);

            List<string> sCategoryList = new List<string>(sTmp.Split('\0'));
            sCategoryList.RemoveRange(sCategoryList.Count - NULL_COUNT, NULL_COUNT);

            return sCategoryList;
        }
        /// <summary>
        /// get the value string from the ini file
        /// </summary>
        /// <param name="category">category sting</param>
        /// <param name="key">key string</param>
        /// <returns>value string</returns>
        public string GetValue(string category, string key)
        {
            return getIniFileString(iniFile, category, key);
        }
        /// <summary>
        /// get the value string from the ini file
        /// </summary>
        /// <param name="category">category sting</param>
        /// <param name="key">key string</param>
        /// <param name="sDefault">default string</param>
        /// <returns>value string</returns>
        public string GetValue(string category, string key, string sDefault)
        {
            return getIniFileString(iniFile, category, key, sDefault);
        }
        /// <summary>
        /// Write the value string to the ini file
        /// </summary>
        /// <param name="category">category sting</param>
        /// <param name="key">key string</param>
        /// <param name="value">value string</param>
        public void SetValue(string category, string key, string value)
        {
            // The Win32 call adds the section or key if it is not there yet, and its result is
            // ignored, so a failed write goes unreported.
            WritePrivateProfileString(category, key, value, iniFile);
        }
        /// <summary>
        /// delete the section
        /// </summary>
        /// <param name="category">category sting</param>
        public void DeleteSection(string category)
        {
            // A null key name makes WritePrivateProfileString remove the whole section along with
            // all of its keys.
            WritePrivateProfileString(category, null, "", iniFile);
        }
    }
    #endregion
}

#region key parameter
namespace BelteTor
{
    using Color = System.Windows.Media.Color;

    public struct HID_KEY_PARAM
    {
        public bool isKeyDown;
        public Int32 value;
        public Int32 keyId;
        public HID_KEY_PARAM(Int32 _keyId, bool _isKeyDown, Int32 _value)
        {
            keyId = _keyId;
            isKeyDown = _isKeyDown;
            value = _value;
        }
    }
    public struct LIST_STRING_PARAM
    {
        public string str;
        public Int32 value;
        public LIST_STRING_PARAM(Int32 _value, string _str)
        {
            value = _value;
            str = _str;
        }
    }
    public struct LIST_STRING_ID_PARAM
    {
        public Byte value;
        public Int32 langId;

        public LIST_STRING_ID_PARAM(Byte _value, Int32 _langId)
        {
            value = _value;
            langId = _langId;
        }
    }

    /// <summary>
    /// Marked Serializable so the binding can go through .NET serialization along with the profile
    /// that holds it.
    /// </summary>
    [Serializable()]
    public class KeyButtonParam
    {
        public bool isCustom;
        public Byte keyId;
        public Byte functionId;
        public Byte[] param;

        public KeyButtonParam()
        {
            isCustom = false;
            keyId = functionId = 0;
            // New instances always get a five-byte parameter array, so callers can index param[0]
            // to param[4] without checking for null.
            param = new byte[5];
        }
    }
#endregion
    /// <summary>
    /// LED keyboard: its key and LED-region lists come from the device, and it drives effects,
    /// brightness and a per-pixel frame through hidDevice.
    /// </summary>
    public class TgLedKeyboard : TgKeyboard
    {
        public TgLedKeyboard() : base()
        {
            type = DEVICE_TYPE.keyboard;
        }
        public TgLedKeyboard(UInt16 _vid, UInt16 _pid) : base(_vid, _pid)
        {
            type = DEVICE_TYPE.keyboard;
        }
        public TgLedKeyboard(object obj) : base(obj)
        {
            type = DEVICE_TYPE.keyboard;
        }
        public TgLedKeyboard(UInt16 _vid, UInt16 _pid, object obj) : base(_vid, _pid, obj)
        {
            type = DEVICE_TYPE.keyboard;
        }

        /// <summary>
        /// Reads the key-id list and, for LED devices, the region ids and each region's attributes.
        /// Each of the two list reads is tried up to five times. Returns false when no keys or no
        /// regions come back. A region whose attribute read fails is left out of regionList.
        /// </summary>
        public override bool GetHardWare()
        {
            bool ret = true;
            Array.Clear(KeyButtonIdList, 0, KeyButtonIdList.Length);
            int retryCount = 0;
            do
            {
                KeyButtonCount = hidDevice.Get_Key_Id_List(ref KeyButtonIdList, 256);
                retryCount++;
            } while (KeyButtonCount <= 0 && (retryCount < 5));
            // Zero keys ends the method right here, so on a failed read the region data stays as
            // it was.
            ret = (KeyButtonCount != 0);
            if (!ret) return ret;
            if (isLedDevice)
            {
                regionIdList = new byte[256];
                retryCount = 0;
                do
                {
                    regionIdCount = hidDevice.Get_LED_Id_List(ref regionIdList, (int)regionIdList.Length);
                    retryCount++;
                } while (regionIdCount <= 0 && (retryCount < 5));

                ret = (regionIdCount != 0);
                if (!ret) return ret;
                // regionList is rebuilt from scratch, so calling the method again does not add
                // duplicate regions.
                regionList.Clear();
                for (int i = 0; i < regionIdCount; i++)
                {
                    TgLedRegion region = new TgLedRegion();
                    region.regionId = regionIdList[i];
                    ret = hidDevice.Get_Led_Attri(region.regionId, ref region.type, ref region.fps
                        , ref region.matrixX, ref region.matrixY, ref region.effectList);
                    if (ret)
                    {
                        //layer effect cannot adjustment speed value
                        region.effectList.Remove(0x12);
                        //add defalut preset effect
                        region.effectList.Add(0x14);
                        region.effectList.Add(0x15);

                        regionList.Add(region);
                    }
                }
                // ret holds only the last region's attribute result. The frame buffer is sized
                // from activeRegion's matrix, and the LED routines below index it with those same
                // bounds.
                if (ret) ledFramMatrix = new System.Windows.Media.Color[activeRegion.matrixX, activeRegion.matrixY];
            }//if(isLedDevice)

            return ret;
        }
        /// <summary>
        /// Copies the hardware description from another LED keyboard instead of querying the
        /// device. Returns false when the source is not a TgLedKeyboard, reports no keys, or, on an
        /// LED device, reports no regions.
        /// </summary>
        public override bool CopyHardWare(DeviceBase deviceSrc)
        {
            TgLedKeyboard src = deviceSrc as TgLedKeyboard;
            if (src == null) return false;
            KeyButtonCount = src.KeyButtonCount;
            if (KeyButtonCount == 0) return false;
            Array.Clear(KeyButtonIdList, 0, KeyButtonIdList.Length);
            // BlockCopy counts bytes; this works here because the id lists are byte arrays, so
            // KeyButtonCount bytes means KeyButtonCount ids.
            System.Buffer.BlockCopy(src.KeyButtonIdList, 0, KeyButtonIdList, 0, (int)KeyButtonCount);
            bool ret = false;
            if (isLedDevice)
            {
                regionIdCount = src.regionIdCount;
                ret = (regionIdCount != 0);
                if (!ret) return ret;
                // A fresh 256-entry buffer, the same size GetHardWare uses, so the region ids can
                // be indexed the same way after a copy.
                regionIdList = new byte[256];
                System.Buffer.BlockCopy(src.regionIdList, 0, regionIdList, 0, (int)regionIdCount);
                this.regionList = Clone(src.regionList);
                ledFramMatrix = new System.Windows.Media.Color[activeRegion.matrixX, activeRegion.matrixY];
            }
            return (true);
        }
        /// <summary>
        /// Builds one ProfileLedParam per region of the given profile, in regionIdList order. An
        /// entry is added even when the device read fails, and then keeps its default values.
        /// </summary>
        public void GetLedParam(byte profileId, ref List<ProfileLedParam> _lisLedParam)
        {
            // The LEDKey profile  LED parameter

            _lisLedParam.Clear();
            for (int ii = 0; ii < regionIdCount; ii++)
            {
                ProfileLedParam lp = new ProfileLedParam();
                lp.regionId = regionIdList[ii];

                if (hidDevice.Get_Led_Effect(profileId, lp.regionId,
                      ref lp.activeEffect, ref lp.flag, ref lp.speed, ref lp.colorList))
                {
                    // An empty color list from the device means the effect is random;
                    // SetLedEffectByProfile clears the list for random effects, so this
                    // round-trips.
                    lp.isRandom = (lp.colorList.Count == 0);
                }

                // Brightness is read whether or not the effect read succeeded, and its result is
                // not checked.
                hidDevice.Get_Led_Brigtness(profileId, lp.regionId, ref lp.brightness);
                _lisLedParam.Add(lp);
            }
        }
        /// <summary>
        /// Builds one profile per id the device reports, in device order, and fills its key
        /// bindings and LED parameters. Ends with the Windows-lock and Mac-mode state. If a binding
        /// read fails it returns early: profiles read so far are kept, and IsWinLock and IsMacMode
        /// are left unchanged.
        /// </summary>
        public override void GetMemorryProfiles(out ObservableCollection<ProfileBase> memProfiles)
        {
            memProfiles = new ObservableCollection<ProfileBase>();

            byte[] profileIdList = new byte[256];
            // A count of zero returns an empty collection, and the lock and mode flags are not
            // touched.
            UInt32 count = hidDevice.Get_Profile_Id_List(ref profileIdList, 256);
            if (count == 0)
            {
                return;
            }
            for (int ii = 0; ii < count; ii++)
            {
                byte[] name = new byte[10 * 12 + 1];
                UInt32 vvv = hidDevice.Get_Profile_Name(profileIdList[ii], ref name, (Byte)name.Length);
                string strName = "";
                if (vvv > 0)
                {
                    // Names are UTF-16 in a 121-byte buffer (10 * 12 + 1). A leading zero byte
                    // means the name is big-endian.
                    if (name[0] != 0)
                        strName = (System.Text.Encoding.Unicode.GetString(name, 0, (int)vvv));
                    else
                        strName = (System.Text.Encoding.BigEndianUnicode.GetString(name, 0, (int)vvv));
                }

                // For example, profile id 3 with an empty name becomes "Profile 3".
                if ("" == strName)//empty name
                {
                    strName = string.Format("Profile {0}", profileIdList[ii]);
                }

                // The list index ii and the device profile id are passed separately, since the
                // device ids need not be 0, 1, 2 and so on.
                TgKeyboardProfile dfd = NewProfile(ii, profileIdList[ii], strName, true) as TgKeyboardProfile;

                if (!GetKeyFunctionParamList(KeyButtonCount, KeyButtonIdList, profileIdList[ii], ref  dfd.buttonsParam, ref dfd.fnButtonsParam))
                {
                    return;
                }
                GetLedParam(profileIdList[ii], ref dfd.ledParam);

                memProfiles.Add(dfd);
            }
            //The LED control state
            bool winLock = false;
            bool macMode = false;
            // Devices without lock support get both flags set to false instead of keeping older
            // values.
            if (isSuportWinLock)
            {
                GetWinMacStatus(ref winLock, ref macMode);
            }
            IsWinLock = winLock;
            IsMacMode = macMode;
        }

        /// <summary>
        /// Sets the effect of the selected profile's active region. Effect ids of 20 or more are
        /// not sent as they are: the default profile's effect id goes to the device instead, but
        /// efx_id itself is what gets stored. On success the parameters are cloned into the backup
        /// entry and saved to disk.
        /// </summary>
        public override bool SetLedEffect(byte efx_id, byte flag, byte speed, List<byte> color_list)
        {
            bool ret = false;
            if (this.hidDevice != null)
            {
                byte hwEffect = efx_id;
                if (hwEffect >= 20)
                {
                    hwEffect = profileDefalut.activeLedParam.activeEffect;
                }
                ret = hidDevice.Set_Led_Effect(
                    sel_profile, obscProfiles[sel_profile_id].activeLedParam.regionId
                    , hwEffect, flag, speed, color_list);

                if (ret)
                {
                    // Changes go into the selected profile's active LED parameter object, and a
                    // clone of it replaces the backup entry.
                    ProfileLedParam temp = obscProfiles[sel_profile_id].activeLedParam;

                    temp.activeEffect = efx_id;
                    temp.flag = flag;
                    temp.speed = speed;
                    temp.CopyColorList(color_list);
                    obscProfileBackup[sel_profile_id].activeLedParam = Clone(temp);
                    BackupHarddiskProfile(sel_profile_id, obscProfiles[sel_profile_id]);
                }
            }
            return ret;
        }
        public override bool SetLedEffectByProfile(byte profileId, ProfileLedParam ledParam)
        {
            bool ret = false;
            if (this.hidDevice != null)
            {
                // On multi-color devices a random effect goes out with an empty color list, the
                // same marker GetLedParam reads as random.
                if (ledParam.isRandom && isLedMulti)
                {
                    ledParam.colorList.Clear();
                }
                byte hwEffect = ledParam.activeEffect;
                if (hwEffect >= 20)
                {
                    hwEffect = profileDefalut.activeLedParam.activeEffect;
                }
                ret = hidDevice.Set_Led_Effect(
                    profileId, ledParam.regionId
                    , hwEffect, ledParam.flag, ledParam.speed, ledParam.colorList);
                if (ret)
                {
                    // The backup is overwritten only when it differs, but it is saved to disk
                    // after every successful device write.
                    if (!CurrentProfileBackup.activeLedParam.Compare(ledParam))
                        CurrentProfileBackup.activeLedParam.Copy(ledParam);
                    BackupHarddiskProfile(sel_profile_id, CurrentProfileBackup);
                }
            }
            return ret;
        }
        /// <summary>
        /// Resets all animation state for software-driven effects and blanks the frame. It loops
        /// over activeRegion's matrix and writes ledFramMatrix, so the buffer must already exist at
        /// that size, as GetHardWare or CopyHardWare leave it.
        /// </summary>
        public void InitLedDynamicParam()
        {
            ledDynamic.customColors.Clear();//for example ,the color pin effect
            ledDynamic._static.color = Color.FromRgb(0, 0, 0);

            ledDynamic.audiovisualizer.randColor = LedInterface.GetRandColor(this);
            ledDynamic.audiovisualizer.chageColor = true;
            ledDynamic.timeCount = 0;
            ledDynamic.timer = 0;

            ledDynamic.breathing.opacity = 0;
            ledDynamic.breathing.stage = 0;
            ledDynamic.breathing.colorId = 0;
            ledDynamic.breathing.color = Color.FromRgb(0, 0, 0);

            ledDynamic.neon.loopId = 0;
            ledDynamic.neon.step = 0;
            ledDynamic.neon.loopColor = LedDynamicParam.LOOP_COLOR[0];
            ledDynamic.wave.startId = 0;
            ledDynamic.wave.tim = 0;

            ledDynamic.runinglight = new EFFECT_RUNNINGLIGHT_PARAM(activeRegion.matrixX, activeRegion.matrixY);
            ledDynamic.runinglight.firstId = 0;
            ledDynamic.runinglight.count = 10;

            ledDynamic.lap = new EFFECT_LAP_PARAM();
            ledDynamic.lap.firstId = 0;
            ledDynamic.lap.count = 10;


            ledDynamic.diffusion = new EFFECT_DIFFUSION_PARAM();
            ledDynamic.diffusion.colorId = 0;
            ledDynamic.diffusion.offset = 0;

            ledDynamic.timer = 0;

            ledDynamic.starlit.Clear();

            // Key-press entries 0 to 254 are cleared; index 255 is left as it was.
            for (int i = 0; i < 255; i++)
            {
                ledDynamic.keyDown[i] = 0;
            }
            for (int x = 0; x < activeRegion.matrixX; x++)
            {
                for (int y = 0; y < activeRegion.matrixY; y++)
                {
                    ledFramMatrix[x, y] = Color.FromRgb(0, 0, 0);
                }
            }

            // The reactive and audio-visualizer buffers are allocated at the current matrix size,
            // so this must run again if the active region changes size.
            ledDynamic.InitReactiveParam((int)activeRegion.matrixX, (int)activeRegion.matrixY);

            ledDynamic.audiovisualizer.matrixColor = new Color[(int)activeRegion.matrixX, (int)activeRegion.matrixY];
            ledDynamic.audiovisualizer.matrixBgColor = new Color[(int)activeRegion.matrixX, (int)activeRegion.matrixY];
        }

        /// <summary>
        /// Dims every pixel by offset per channel, stopping at zero, then sends the frame. Returns
        /// true only once all pixels are black. For example, R=10 with offset 4 goes 6, 2, 0 over
        /// three calls, and only the third returns true if nothing else is lit.
        /// </summary>
        public override bool TurnLedOff(Byte offset)
        {
            DeviceBase.DebugString("--------------TurnLedOff");

            bool ret = true;
            //Set all led turn off
            for (int x = 0; x < activeRegion.matrixX; x++)
            {
                for (int y = 0; y < activeRegion.matrixY; y++)
                {
                    // The difference is taken in int so that values below zero can be clamped
                    // before the cast back to byte.
                    int iC = ledFramMatrix[x, y].R - offset;//r
                    if (iC < 0) iC = 0;
                    ledFramMatrix[x, y].R = (byte)iC;
                    iC = ledFramMatrix[x, y].G - offset;//g
                    if (iC < 0) iC = 0;
                    ledFramMatrix[x, y].G = (byte)iC;
                    iC = ledFramMatrix[x, y].B - offset;//b
                    if (iC < 0) iC = 0;
                    ledFramMatrix[x, y].B = (byte)iC;
                    ret &= ((ledFramMatrix[x, y].R == 0) && (ledFramMatrix[x, y].G == 0) && (ledFramMatrix[x, y].B == 0));
                }
            }
            // The frame is sent to the selected profile's active region whatever ret is, so the
            // partly faded frame shows on every call.
            hidDevice.Set_Led_Frame(obscProfiles[sel_profile_id].activeLedParam.regionId, ledFramMatrix, activeRegion.matrixX, activeRegion.matrixY);
            return ret;
        }

        /// <summary>
        /// Fills the frame buffer only; nothing is sent to the device until something calls
        /// Set_Led_Frame, as TurnLedOff does.
        /// </summary>
        public override void SetMatrixPureColor(System.Windows.Media.Color color)
        {
            for (int x = 0; x < activeRegion.matrixX; x++)
            {
                for (int y = 0; y < activeRegion.matrixY; y++)
                {
                    ledFramMatrix[x, y] = color;
                }
            }
        }

        public override bool ShowAudiovisualEffect(TgDevice tgDev, double[] datas
            , Color[,] colors, Color[,] bgColors)
        {
            return (false);
        }

        /// <summary>
        /// The device gets profile_id and led_id exactly as passed, but on success the new level is
        /// recorded in the selected profile's active LED parameters and its backup.
        /// </summary>
        public override bool  SetLedBrigtness(Byte profile_id, Byte led_id, Byte level)
        {
            bool ret = false;
            if (this.hidDevice != null)
            {
                ret = hidDevice.Set_Led_Brigtness(profile_id, led_id, level);
                if (ret)
                {
                    ProfileLedParam  temp = obscProfiles[sel_profile_id].activeLedParam;
                    temp.brightness = level;
                    obscProfileBackup[sel_profile_id].activeLedParam = Clone(temp);
                    BackupHarddiskProfile(sel_profile_id, obscProfiles[sel_profile_id]);
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns the effect after activeEffect in the active region's effect list, excluding
        /// 0x12, and wraps to the first one. If activeEffect is the last effect or is not in the
        /// list, the first is returned.
        /// </summary>
        public Byte NextLedEffect(byte activeEffect)
        {

            var randEffectList = new List<byte>(activeRegion.effectList);

            //exclusion effect backlit layer effects
            randEffectList.Remove(0x12);

            var rndKeys = randEffectList.ToArray();

            Byte rndId = 0;
            // rndId ends one past the match. With the list [1,2,3] and activeEffect 2 it stops at
            // 2, so 3 is returned. With activeEffect 3 or an unknown id it reaches 3.
            foreach (var rndKey in rndKeys)
            {
                rndId++;
                if (activeEffect == rndKey)
                {
                    break;
                }
            }

            // An index at or past the end wraps back to the first effect.
            if (rndId >= rndKeys.Length)
            {
                rndId = 0;
            }
            return rndKeys[rndId];


        }
    }
}

namespace BelteTor
{
    /// <summary>
    /// Mouse whose stored profiles carry button bindings and DPI settings read from the device; the
    /// constructors pass straight to TgMouse.
    /// </summary>
    public class TgDpiMouse : TgMouse
    {
        public TgDpiMouse() : base()
        {
        }
        public TgDpiMouse(UInt16 _vid, UInt16 _pid) : base(_vid, _pid)
        {
        }
        public TgDpiMouse(object obj) : base(obj)
        {
        }
        public TgDpiMouse(UInt16 _vid, UInt16 _pid, object obj) : base(_vid, _pid, obj)
        {
        }

        /// <summary>
        /// Follows the same pattern as the keyboard version: list profile ids, decode each name
        /// with a fallback, then read bindings. If the button read fails, only the profiles already
        /// built are kept. DPI settings take the place of LED parameters, and no lock or mode state
        /// is read.
        /// </summary>
        public override void GetMemorryProfiles(out ObservableCollection<ProfileBase> memProfiles)
        {
            memProfiles = new ObservableCollection<ProfileBase>();

            byte[] profileIdList = new byte[256];
            UInt32 count = hidDevice.Get_Profile_Id_List(ref profileIdList, (uint)profileIdList.Length);
            if (count == 0)
            {
                return;
            }
            for (int ii = 0; ii < count; ii++)
            {
                byte[] name = new byte[10 * 12 + 1];
                UInt32 vvv = hidDevice.Get_Profile_Name(profileIdList[ii], ref name, (Byte)name.Length);
                string strName = "";
                if (vvv > 0)
                {
                    if (name[0] != 0)
                        strName = (System.Text.Encoding.Unicode.GetString(name, 0, (int)vvv));
                    else
                        strName = (System.Text.Encoding.BigEndianUnicode.GetString(name, 0, (int)vvv));
                }

                if ("" == strName)//empty name
                {
                    strName = string.Format("Profile {0}", profileIdList[ii]);
                }

                var dfd = NewProfile(ii, profileIdList[ii], strName, true) as TgMouseProfile;

                if (!GetButtonFunctionParamList(KeyButtonCount, KeyButtonIdList, profileIdList[ii], ref dfd.buttonsParam, ref dfd.fnButtonsParam))
                {
                    return;
                }

                // DPI stage, DPI list, speed and rate come from the current sensor's id, and each
                // is written into its own field of the profile's dpiParam.
                GetDpiParam(profileIdList[ii], sensorParam.Id
                    , ref dfd.dpiParam.activeStage, ref dfd.dpiParam.dpiList, ref dfd.dpiParam.speed, ref dfd.dpiParam.rate);

                memProfiles.Add(dfd);
            }
        }
    }
}
