/*
 * Adds LED-region handling to QfDeviceBase. It keeps a list of regions, the images and per-device
 * tables that subclasses can override, and maps between hardware LED ids and positions in
 * RegionList. The effect, brightness and sleep-time setters send commands through HidDevice. The
 * effect and brightness setters follow one pattern: find the region's position, swap an effect id
 * of 0x80 or more for the default profile's effect before sending, and only when the device call
 * succeeds write the new values into CurrentProfile, a cloned CurrentProfileBackup entry, the
 * saved profile and the live region object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ToolLibrary;
using System.Windows.Media.Effects;
using HidControl;
using System.Windows;


namespace BelteTor
{
    public class QfDevice : QfDeviceBase
    {
        public VirtualLedEffectFrame VirtualLedEffectFrameFunc
        {
            get;
            set;
        }

        
        /// <summary>
        /// Converts the stored colour data with LedInterface.DataToColorArray and picks entry id.
        /// An id past the end falls back to entry 0 rather than wrapping, so with 3 colours id 5
        /// gives colour 0. With no stored colours a random colour comes from
        /// LedInterface.GetRandColor.
        /// </summary>
        private static Color GetOneColorByProfile(ProfileLedParam ledParam, int id = 0)
        {
            Color one_color;
            List<Color> color_list = LedInterface.DataToColorArray(ledParam.ColorList);
            if (color_list.Count != 0)
            {
                if (id >= color_list.Count)
                {
                    id = 0;
                }
                one_color = color_list[id];
            }
            else
            {
                one_color = LedInterface.GetRandColor();
            }
            return one_color;
        }
        /// <summary>
        /// Same choice as the overload above, but it advances the caller's id so that repeated
        /// calls step through the list. With 3 colours and id starting at 0, the calls return
        /// colours 0, 1 and 2 and leave id at 3. The next call resets id to 0, returns colour 0 and
        /// leaves id at 1. With an empty list id is left unchanged.
        /// </summary>
        private static Color GetOneColorByProfile(ProfileLedParam ledParam, ref int id)
        {
            Color one_color;
            List<Color> color_list = LedInterface.DataToColorArray(ledParam.ColorList);
            if (color_list.Count != 0)
            {
                if (id >= color_list.Count)
                {
                    id = 0;
                }
                one_color = color_list[id];
                 id++;
            }
            else
            {
                one_color = LedInterface.GetRandColor();
            }
            return one_color;
        }

        /// <summary>
        /// Starts empty and is replaced wholesale through RegionList. MainRegion reads index 0, so
        /// it throws until at least one region has been added.
        /// </summary>
        private List<TgLedRegion> _regionList = new List<TgLedRegion>();
        /// <summary>
        /// Get active led  region
        /// </summary>
        public BitmapImage ImgMask
        {
            get;
            set;
        }
        /// <summary>
        /// Get led off background picture
        /// </summary>
        public BitmapImage ImgLedOff
        {
            get;
            set;
        }
        /// <summary>
        /// Get side led active background picutre
        /// </summary>
        public BitmapImage ImgSideMask
        {
            get;
            set;
        }
        /// <summary>
        /// Get side led background picture
        /// </summary>
        public BitmapImage ImgSideLedOff
        {
            get;
            set;
        }
        public BitmapImage ImgReserved
        {
            get;
            set;
        }
    
        public List<TgLedRegion> RegionList 
        { 
            get 
            { 
                return _regionList; 
            } 
            set 
            { 
                _regionList = value; 
            }
        }
        /// <summary>
        /// Defaults to a one-entry list holding 3; subclasses can override it with their own
        /// per-region table.
        /// </summary>
        public virtual List<byte> LedRegionType
        {
            get
            {
                return _ledRegionType;
            }
            set
            {
                _ledRegionType = value;
            }
        }
        private List<byte> _ledRegionType = new List<byte> { 3 };
        /// <summary>
        /// Get back default active led
        /// </summary>
        public TgLedRegion MainRegion { get { return RegionList[0]; } }


        private int[] _regionNameLangId = new int[] { 535 };
        /// <summary>
        /// Default one-entry table; subclasses can override it.
        /// </summary>
        public virtual int[] RegionNameLangId { get { return _regionNameLangId; } }

        /// <summary>
        /// These get-only auto-properties are never assigned here, so they return null unless a
        /// subclass overrides them.
        /// </summary>
        public virtual List<string[,]> LedPathData { get; }
        public virtual List<string[,]> LedPathDataSide { get; }
        public virtual List<Effect> PathEffect { get; }
        public virtual List<byte[]> LedEffectOrder { get; }
        /// <summary>
        /// Five brightness steps rising by 0x40, with the top step held at 0xff instead of 0x100.
        /// </summary>
        private byte[] _brightnessLevel = new byte[] { 0x00, 0x40, 0x80, 0xc0, 0xff };
        public virtual byte[] BrightnessLevel { get { return _brightnessLevel; } }
        public QfDevice() : base() {}
        public QfDevice(ushort vid, ushort pid) : base(vid,pid) { }
        public QfDevice(ushort vid, ushort pid, object deviceObject) : base(vid, pid, deviceObject) { }
        /// <summary>
        /// Convert HardList Selected Id to RegionList Id by LedId
        /// </summary>
        /// <param name="regionId"></param>
        /// <returns></returns>
        public int RegionIdToSelectedId(byte regionId)
        {
            // Linear search that returns the ID of the first region whose LedId matches. If
            // nothing matches the result is 0, so callers act on the first entry. The ID is then
            // used as an index into RegionList and LedParams, which relies on each region's ID
            // equalling its position. Example: regions with LedIds {1, 2} and IDs {0, 1} map
            // regionId 2 to 1.
            int selId = 0;
            for (int i = 0; i < RegionList.Count; i++)
            {
                if (RegionList[i].LedId == regionId)
                {
                    selId = RegionList[i].ID;
                    break;
                }
            }
            return selId;
        }
        /// <summary>
        /// Convert HardList Region Id to RegionArray Id by SelectedId
        /// </summary>
        /// <param name="selectedId"></param>
        /// <returns></returns>
        public byte SelectedIdToRegionId(int selectedId)
        {
            // Inverse lookup by position; a selectedId outside RegionList throws.
            return RegionList[selectedId].LedId;
        }
        public bool SetLedEffect(byte regionId, byte effectId, byte flag, byte speed, List<byte> colorList,bool setCmd = true)
        {
            int selectId = RegionIdToSelectedId(regionId);
            // An effect id of 0x80 or more is not sent as is: the device gets the default
            // profile's effect for the region. The stored ActiveEffect still keeps the original
            // id, so 0x81 is recorded while the default effect runs.
            byte eff = effectId;
            if (eff >= 0x80)
            {
                eff = ProfileDefalut.LedParams[selectId].ActiveEffect;
            }
            ProfileLedParam param_ = CurrentProfile.LedParams[selectId];
            bool res = true;
            // With setCmd false no command goes out and res stays true, so only the stored state
            // is updated.
            if (setCmd)
            {
                res = HidDevice.SetLedEffect(sel_profile, regionId, eff, param_.Brightness, flag, speed, colorList);
            }
            if (res)
            {
                // param_ is the entry held in CurrentProfile, so these writes change the live
                // profile. The backup receives a clone so that later edits do not reach it.
                param_.ActiveEffect = effectId;
                param_.Flag = flag;
                param_.Speed = speed;
                param_.CopyColorList(colorList);
                CurrentProfileBackup.LedParams[selectId] = this.Clone<ProfileLedParam>(param_);
                BackupHarddiskProfile(sel_profile_id, CurrentProfileBackup);
                RegionList[selectId].ActiveEffect = effectId;
                RegionList[selectId].Flag = flag;
                RegionList[selectId].Speed = speed;
                RegionList[selectId].CopyColorList(colorList);
                // Resets the region's LedDynamic.LedTimer to 0 after its effect settings change.
                RegionList[selectId].LedDynamic.LedTimer = 0;
            }
            return res;
        }
        /// <summary>
        /// set led region light effect
        /// </summary>
        /// <param name="regionId">region id</param>
        /// <param name="effectId"> led effect Id</param>
        /// <param name="flag">counter clock/ rondom color</param>
        /// <param name="speed">effect speed</param>
        /// <param name="colorList">effect color list</param>
        /// <param name="isRandom">random colors flag</param>
        /// <param name="setCmd"></param>
        /// <returns></returns>
        public bool SetLedEffect(byte regionId, byte effectId, byte flag, byte speed, List<byte> colorList,bool isRandom, bool setCmd = true)
        {
            int selectId = RegionIdToSelectedId(regionId);
            byte eff = effectId;
            if (eff >= 0x80)
            {
                eff = ProfileDefalut.LedParams[selectId].ActiveEffect;
            }
            ProfileLedParam param_ = CurrentProfile.LedParams[selectId];
            bool res = true;
            if (setCmd)
            {
                // The device gets the new flag, speed and colours, but unlike the other overload
                // they are not written into param_ or RegionList. The backup only receives a clone
                // of the existing CurrentProfile entry.
                res = HidDevice.SetLedEffect(sel_profile, regionId, eff, param_.Brightness, flag, speed, colorList);
            }
            if (res)
            {
                CurrentProfileBackup.LedParams[selectId] = this.Clone<ProfileLedParam>(param_);
                BackupHarddiskProfile(sel_profile_id, CurrentProfileBackup);
            }
            return res;
        }

        /// <summary>
        /// deliver color list to device;
        /// </summary>
        /// <param name="selectedId">profile id</param>
        /// <returns>supcess or fail</returns>
        public bool SetLedEffectByProfile(int selectedId)
        {
            // Sends every region of the chosen profile in LedParams order; index is that position
            // and is used for the default and backup lookups. A backup entry is copied in place
            // only when Compare reports a difference, and the profile is written out once at the
            // end if any entry changed. The result is that of the last region's call only, and a
            // profile with no regions returns false.
            ProfileBase profileCurrentIndex = ObscProfiles[selectedId];
            bool res = false;
            bool sameFlag = true;
            int index = 0;
            foreach (ProfileLedParam param in profileCurrentIndex.LedParams)
            {
                byte eff = param.ActiveEffect;
                if (eff >= 0x80)
                {
                    eff = ProfileDefalut.LedParams[index].ActiveEffect;
                }
                res = HidDevice.SetLedEffect(ObscProfiles[selectedId].ProfileId, param.RegionId, eff, param.Brightness, param.Flag, param.Speed, param.ColorList);
                if (res)
                {
                    if (!CurrentProfileBackup.LedParams[index].Compare(param))
                    {
                        CurrentProfileBackup.LedParams[index].Copy(param);
                        sameFlag = false;
                    }
                }
                index++;
            }
            if (!sameFlag)
            {
                BackupHarddiskProfile(selectedId, CurrentProfileBackup);
            }
            return res;
        }

        /// <summary>
        /// deliver led region brightness to device
        /// </summary>
        /// <param name="profileId">profile id</param>
        /// <param name="ledId">led region id,start from 1</param>
        /// <param name="level">brightness level</param>
        /// <returns></returns>
        public bool SetLedBrigtness(byte profileId, byte ledId, byte level)
        {
            int selId = RegionIdToSelectedId(ledId);
            ProfileLedParam param_ = CurrentProfile.LedParams[selId];
            byte eff = param_.ActiveEffect;
            if (eff >= 0x80)
            {
                eff = ProfileDefalut.LedParams[selId].ActiveEffect;
            }
            // Brightness travels inside the effect command, so the region's current effect, flag,
            // speed and colours are resent along with the new level. The stored level changes only
            // if the device accepts it.
            bool flag = HidDevice.SetLedEffect(profileId, ledId, eff, level, param_.Flag, param_.Speed, param_.ColorList);
            if (flag)
            {
                param_.Brightness = level;
                CurrentProfileBackup.LedParams[selId] = this.Clone<ProfileLedParam>(param_);
                // The command uses the profileId argument, but the backup is saved under
                // sel_profile_id.
                BackupHarddiskProfile(sel_profile_id, CurrentProfileBackup);
                RegionList[selId].Brightness = level;
            }
            return flag;
        }

        /// <summary>
        /// Save led region brightness
        /// </summary>
        /// <param name="profileId">profile id,0x00~0x03</param>
        /// <param name="ledId">led region id,start from 1</param>
        /// <param name="level">brightness level</param>
        /// <returns></returns>
        public virtual bool SaveBrightnessParam(byte profileId, byte ledId, byte level)
        {
            int selId = RegionIdToSelectedId(ledId);
            // No device command is sent here: the profile at sel_profile_id gets the new level,
            // ObscProfileBackup receives a clone of it, and the profile is saved. The method
            // returns true in every case.
            ProfileLedParam param_ = ObscProfiles[sel_profile_id].LedParams[selId];
            param_.Brightness = level;
            ObscProfileBackup[sel_profile_id].LedParams[selId] = this.Clone<ProfileLedParam>(param_);
            BackupHarddiskProfile(sel_profile_id, ObscProfiles[sel_profile_id]);
            return true;
        }

        /// <summary>
        /// get active selected region time to sleep
        /// </summary>
        /// <param name="profileId">profile id,0x00~0x03</param>
        /// <param name="regionId">not use</param>
        /// <param name="sleepTime">get data</param>
        /// <returns></returns>
        public virtual bool GetLedSleepTime(byte profileId, byte regionId, ref byte sleepTime)
        {
            // Passes straight to HidDevice; regionId is not forwarded.
            return HidDevice.GetLedTimeToSleep(profileId, ref sleepTime);
        }

        /// <summary>
        /// set active selected region time to sleep
        /// </summary>
        /// <param name="profileId">profile id,0x00~0x03</param>
        /// <param name="regionId">not use</param>
        /// <param name="sleepTime">set data</param>
        /// <returns></returns>
        public virtual bool SetLedSleepTime(byte profileId, byte regionId, byte sleepTime)
        {
            // Passes straight to HidDevice; regionId is not forwarded.
            return HidDevice.SetLedTimeToSleep(profileId, sleepTime);
        }
    }
}
