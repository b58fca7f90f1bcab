/*
 * Holds the lighting tables, key-travel ranges and LED region list for a HID device, and turns
 * lighting, key and profile requests into HidDevice calls. The LED setters follow one path. First,
 * RegionIdToSelectedId maps the hardware region id to an index and the device command is sent.
 * Only on success are the values copied into CurrentProfile, cloned into CurrentProfileBackup and
 * written to disk. The matching RegionList entry is then refreshed, its LedTimer is reset and the
 * profiles are saved. Regions 0 and 1 take the full effect command, higher ids the side-light
 * commands. Most table getters are virtual, so a subclass can replace any of them.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Imaging;
using LangLibrary;

namespace BelteTor
{
    public class HyOHIDDevice : HyOHIDDeviceBase
    {
        /// <summary>
        /// Backing field for ImgMask; the property only stores and returns it.
        /// </summary>
        private BitmapImage _imgMask;
        private BitmapImage _imgLedOff;
        private BitmapImage _imgSideMask;

        private BitmapImage _imgTravel;

        public VirtualLedEffectFrame VirtualLedEffectFrameFunc { get; set; }

        public virtual void SetVirtualLedEffectFrame(int regionId, object obj)
        {
        }
        public BitmapImage ImgMask { get { return this._imgMask; } set { this._imgMask = value; } }
        public BitmapImage ImgLedOff { get { return this._imgLedOff; } set { this._imgLedOff = value; } }
        public BitmapImage ImgSideMask { get { return this._imgSideMask; } set { this._imgSideMask = value; } }


        public BitmapImage ImgTravel { get { return this._imgTravel; } set { this._imgTravel = value; } }

        public BitmapImage ImgSideLedOff { get; set; }
        public BitmapImage ImgReserved { get; set; }

        /// <summary>
        /// Indexed by the selection index from RegionIdToSelectedId, in step with
        /// CurrentProfile.LedParams, so both lists must stay aligned position by position.
        /// </summary>
        private List<TgLedRegion> _regionList = new List<TgLedRegion>();
        private List<byte> _ledRegionType = new List<byte>() { 3 };
        private int[] _regionNameLangId = new int[] { (int)LangIndex.UX_KB_FULLKEYBOARD_NAME };
        /// <summary>
        /// Five brightness steps from fully off (0x00) to full (0xff); index 0 is off.
        /// </summary>
        private byte[] _brightnessLevel = new byte[] { 0x00, 0x40, 0x80, 0xc0, 0xff };
        private List<System.Windows.Media.Color> _ledColor = new List<System.Windows.Media.Color>()
        {
            System.Windows.Media.Color.FromRgb(255, 255, 255),
        };

        /// <summary>
        /// One 15-byte pattern that rises to its peak 0xE1 at index 7 and mirrors back down
        /// symmetrically.
        /// </summary>
        private readonly List<byte[]> _waveLevelList = new List<byte[]>
        {
            new byte[] {0x05, 0x0A, 0x19, 0x2D, 0x50, 0x7D, 0xAA, 0xE1, 0xAA, 0x7D, 0x50, 0x2D, 0x19, 0x0A, 0x05}, //彩虹
        };

        private readonly List<byte[]> _waterfallList = new List<byte[]>
        {
            new byte[] {0x05, 0x0A, 0x19, 0x2D, 0x50, 0x7D, 0xAA, 0xE1, 0xAA, 0x7D, 0x50, 0x2D, 0x19, 0x0A, 0x05}, //彩虹
        };
        /// <summary>
        /// One palette of 19 colours. WaveColorTabel and WaterfallColorTabel both return this same
        /// list.
        /// </summary>
        private List<Color[]> _waveColorTabel = new List<Color[]>()
        {
            new[]//彩虹
            {
                Color.FromRgb (0xff, 0, 0x00),//红
                Color.FromRgb(0xff,0x14,0x00),//红-橙渐变
                Color.FromRgb(0xff,0x96,0x00),//橙
                Color.FromRgb(0xff,0xff,0x00),//橙-黄渐变
                Color.FromRgb(0x96,0xff,0x00),//黄
                Color.FromRgb(0x14,0xff,0x00),//黄-绿渐变
                Color.FromRgb(0,0xff,0x00),//绿
                Color.FromRgb(0,0xff,0x14),//绿-青渐变
                Color.FromRgb(0,0xff,0x96),//青
                Color.FromRgb(0,0xff,0xff),//青-蓝渐变
                Color.FromRgb(0,0x96,0xff),//蓝
                Color.FromRgb(0,0x14,0xff),//蓝-深蓝渐变
                Color.FromRgb(0,0,0xff),//深蓝
                Color.FromRgb(0x14,0,0xff),//深蓝-紫渐变
                Color.FromRgb(0x96,0,0xff),//紫
                Color.FromRgb(0xff,0,0xff),//紫-紫红渐变
                Color.FromRgb(0xff,0,0x96),//紫红
                Color.FromRgb(0xff,0,0x55),//紫红-红渐变
                Color.FromRgb(0xff,0,0x14),//红
            },
         };
        /// <summary>
        /// One palette of 28 colours, returned by RaindropColorTabel.
        /// </summary>
        private List<Color[]> _raindropColorTabel = new List<Color[]>()
        {
            new[]//雨滴
            {
                
                Color.FromRgb(255,0,0),
                Color.FromRgb(255,0x50,0),
                Color.FromRgb(255,0xa0,0),
                Color.FromRgb(255,255,0),
                Color.FromRgb(255,0,0x50),
                Color.FromRgb(255,0,0xa0),
                Color.FromRgb(255,0,255),
                Color.FromRgb(0,255,255),
                Color.FromRgb(0,255,0xa0),
                Color.FromRgb(0,255,0x50),
                Color.FromRgb(0x50,255,0),
                Color.FromRgb(0xa0,255,0),
                Color.FromRgb(0x50,0,255),
                Color.FromRgb(0xa0,0,255),
                Color.FromRgb(0,0x50,255),
                Color.FromRgb(0,0xa0,255),
                Color.FromRgb(0x50,0xa0,255),
                Color.FromRgb(0xa0,0x50,255),
                Color.FromRgb(0x50,255,0xa0),
                Color.FromRgb(0xa0,255,0x50),
                Color.FromRgb(255,0xa0,0x50),
                Color.FromRgb(255,0x50,0xa0),
                Color.FromRgb(0x50,0xa0,0),
                Color.FromRgb(0xa0,0x50,0),
                Color.FromRgb(0x50,0,0xa0),
                Color.FromRgb(0xa0,0,0x50),
                Color.FromRgb(0,0xa0,0x50),
                Color.FromRgb(0,0x50,0xa0),
            }
        };

        //扩散颜色渐变，12种颜色
        private readonly Color[] _diffusionColorTable = new[]
        {
            Color.FromRgb(0xff,0,0),
            Color.FromRgb(0xff,0x40,0),
            Color.FromRgb(0xff,0xff,0),
            Color.FromRgb(0xc0,0xff,0),
            Color.FromRgb(0,0xff,0),
            Color.FromRgb(0,0xff,0x40),
            Color.FromRgb(0,0xff,0xff),
            Color.FromRgb(0,0xc0,0xff),
            Color.FromRgb(0,0,0xff),
            Color.FromRgb(0x40,0,0xff),

            Color.FromRgb(0xff,0,0xff),
            Color.FromRgb(0xff,0,0xc0)
        };

        

        /// <summary>
        /// Twenty rows of two values each, read through RainbowArray.
        /// </summary>
        private readonly uint[,] _rainbowArray =
        {
            {0,1},
            {0,2},
            {0,3},
            {1,3},
            {2,3},
            {2,4},
            {2,3},
            {1,3},
            {1,3},
            {1,3},
            {1,3},
            {1,3},
            {1,3},
            {2,3},
            {2,4},
            {2,3},
            {1,3},
            {0,3},
            {0,2},
            {0,1},
        };

        /// <summary>
        /// Twelve steps that climb 0 to 5 and mirror back, so the sequence repeats without a jump
        /// when cycled.
        /// </summary>
        private readonly uint[] _lightWaveArray = { 0, 1, 2, 3, 4, 5, 5, 4, 3, 2, 1, 0 };

        public List<TgLedRegion> RegionList
        {
            get { return _regionList; }
            set { _regionList = value; }
        }

        public virtual List<byte> LedRegionType
        {
            get { return _ledRegionType; }
            set { _ledRegionType = value; }
        }

        /// <summary>
        /// Always the first region; indexing throws ArgumentOutOfRangeException while RegionList is
        /// empty.
        /// </summary>
        public TgLedRegion MainRegion
        {
            get
            {
                return RegionList[0];
            }
        }

        public virtual int[] RegionNameLangId
        {
            get { return _regionNameLangId; }
        }

        /// <summary>
        /// Auto-properties without setters here, so they stay null unless a subclass overrides
        /// them.
        /// </summary>
        public virtual List<string[,]> LedPathData { get; }
        public virtual List<string[,]> LedPathDataSide { get; }
        public virtual List<Effect> PathEffect { get; }
        public virtual List<byte[]> LedEffectOrder { get; }
        public virtual LedEffectIndex[] AvsEffect { get; }

        public virtual byte[] BrightnessLevel
        {
            get { return _brightnessLevel; }
        }

        public virtual List<System.Windows.Media.Color> LedColor
        {
            get { return _ledColor; }
        }

        public virtual List<System.Windows.Media.Color[]> LedShowColor { get; }

        public virtual List<byte[]> WaveLevelList
        {
            get { return _waveLevelList; }
        }

        public virtual List<byte[]> WaterfalllList
        {
            get { return _waterfallList; }
        }

        public virtual List<System.Windows.Media.Color[]> WaveColorTabel
        {
            get { return _waveColorTabel; }
        }

        public virtual List<System.Windows.Media.Color[]> WaterfallColorTabel
        {
            get { return _waveColorTabel; }
        }

        public virtual List<System.Windows.Media.Color[]> RaindropColorTabel
        {
            get { return _raindropColorTabel; }
        }

        public virtual System.Windows.Media.Color[] DiffusionColorTabel
        {
            get { return _diffusionColorTable; }
        }

        public virtual uint[,] RainbowArray
        {
            get { return _rainbowArray; }
        }

        public virtual uint[] LightWaveArray
        {
            get { return _lightWaveArray; }
        }

        public virtual int[] LapMatrix { get; }

        /// <summary>
        /// Every read builds a fresh AudiovisualDataParam(8, 20, 0.85f), so callers can change the
        /// returned object without affecting later reads.
        /// </summary>
        private AudiovisualDataParam _audioParam
        {
            get { return new AudiovisualDataParam(8, VA1, 0.85f); }
        }
        public virtual AudiovisualDataParam AudioParam
        {
            get { return _audioParam; }
        }

        private const int VA1 = 20;
        private const int VA2 = 150;
        public bool IsCompetitiveModeOn;
        public int Matrix_X;
        public int Matrix_Y;


        /// <summary>
        /// Linear search for the region whose LedId matches. An unknown id falls back to 0, the
        /// first region. The returned ID is then used as a position in both LedParams and
        /// RegionList, so callers rely on each region's ID equalling its index.
        /// </summary>
        public int RegionIdToSelectedId(byte regionId)
        {
            int iRet = 0;
            for (int i = 0; i < RegionList.Count; i++)
            {
                if (RegionList[i].LedId == regionId)
                {
                    iRet = RegionList[i].ID;
                    break;
                }
            }
            return iRet;
        }

        /// <summary>
        /// Direct index with no range check; an index outside RegionList throws.
        /// </summary>
        public byte SelectedIdToRegionId(int selectedId)
        {
            return RegionList[selectedId].LedId;
        }

        /// <summary>
        /// Regions 0 and 1 send the full effect command, larger ids the side-light command. With
        /// setCmd false nothing reaches the device, isSuccess stays true and only stored state is
        /// updated. On success, CurrentProfile, the backup copy on disk and RegionList are updated,
        /// then ThreadSaveProfile runs.
        /// </summary>
        public bool SetLedEffect(byte regionId, byte effectId, byte flag, byte speed, List<byte> colorList, bool setCmd = true)
        {
            int selectId = RegionIdToSelectedId(regionId);
            ProfileLedParam pfLed = CurrentProfile.LedParams[selectId];
            bool isSuccess = true;
            byte effect_id = effectId;
            // Effect 0xff clears LedOn entirely; any other effect sets bit 0 of LedOn and keeps
            // its other bits.
            if (regionId <= 1)
            {
                // ControlByte is captured before the command and written back afterwards, so the
                // call never leaves it changed.
                byte controllor = pfLed.HyLed.ControlByte;
                if (effect_id == 0xff)
                {
                    pfLed.HyLed.LedOn = 0x00;
                }
                else
                {
                    pfLed.HyLed.LedOn |= 1;
                }
                if (setCmd)//模拟器专用，模拟器只需要设置到临时数据中
                {
                    IsManualSetLed = true;
                    byte staticColorIndex = 0;
                    // The device reports which colour slot is active, and each slot spans four
                    // bytes in Colors.
                    this.HidDevice.GetStaticColor(ref staticColorIndex);
                    // The first three list entries are written in reverse order into the first
                    // three bytes of the slot, and the fourth byte is left as it was. For example,
                    // slot 2 writes colorList[2], [1] and [0] into Colors[8], [9] and [10].
                    if (colorList.Count >= 3)
                    {
                        pfLed.HyLed.Colors[staticColorIndex * 4 + 0] = colorList[2];
                        pfLed.HyLed.Colors[staticColorIndex * 4 + 1] = colorList[1];
                        pfLed.HyLed.Colors[staticColorIndex * 4 + 2] = colorList[0];
                    }
                    isSuccess = HidDevice.SetLedEffect(sel_profile, regionId, effect_id, pfLed.Brightness, speed,
                       pfLed.HyLed.SleepTime, pfLed.HyLed.LedOn, pfLed.HyLed.SleepOn, flag, pfLed.HyLed.BackColor, pfLed.HyLed.Colors);
                }
                pfLed.Flag = flag;
                pfLed.Speed = speed;
                pfLed.ActiveEffect = effect_id;
                pfLed.HyLed.ControlByte = controllor;
            }
            else if (setCmd)//纯侧灯设置侧灯
            {
                // Side lights use their own effect numbering, so the id is converted first; strip
                // LEDs use the V2 conversion.
                if (this.IsStripLed)
                    effect_id = HyOHIDLedEffectConvertToHyOHIDSideLedEffectV2(effectId);
                else
                    effect_id = HyOHIDLedEffectConvertToHyOHIDSideLedEffect(effectId);
                isSuccess = HidDevice.SetSideLedEffect(sel_profile, regionId, effect_id);
            }
            if (isSuccess)
            {
                // Stores the caller's original effectId, not the converted side-light id.
                pfLed.ActiveEffect = effectId;
                pfLed.CopyColorList(colorList);
                // A clone is stored, so later edits to pfLed do not reach the backup until the
                // next successful call.
                CurrentProfileBackup.LedParams[selectId] = this.Clone<ProfileLedParam>(pfLed);
                BackupHarddiskProfile(sel_profile_id, CurrentProfileBackup);
                RegionList[selectId].ActiveEffect = effectId;
                RegionList[selectId].Flag = flag;
                RegionList[selectId].Speed = speed;
                RegionList[selectId].CopyColorList(pfLed.ColorList);
                // Resetting the timer forces the region's dynamic display to refresh.
                RegionList[selectId].LedDynamic.LedTimer = 0;
            }
            if (isSuccess)
            {
                ThreadSaveProfile();
            }

            return isSuccess;
        }

        public bool SetLedEffect(byte regionId, byte effectId, byte flag, byte speed, List<byte> colorList, bool isRandow, bool setCmd = true)
        {
            return false;
        }

        public bool GetSideLedEffce(byte profileId, byte ledId, ref byte efxId, ref byte brightness)
        {
            return HidDevice.GetSideLedEffect(profileId, ledId, ref efxId, ref brightness);
        }

        public virtual bool SetLedFrame(DeviceBase device, int regionSortId, int interval, object obj)
        {
            return true;
        }

        public bool SetLedEffectByProfile(int selectedId)
        {
            return true;
        }

        /// <summary>
        /// For regions 0 and 1 the whole effect command is resent with the current effect, speed,
        /// flag and colours and only the brightness replaced. The command targets sel_profile; the
        /// profileId argument is not read. State is updated, then SaveProfiles runs synchronously,
        /// and its result decides the return value.
        /// </summary>
        public virtual bool SetLedBrigtness(byte profileId, byte regionId, byte brightness)
        {
            int selectId = RegionIdToSelectedId(regionId);
            ProfileLedParam pfLed = CurrentProfile.LedParams[selectId];
            bool isSuccess;
            if (regionId <= 1)
            {
                byte currEfxId = pfLed.ActiveEffect;
                isSuccess = HidDevice.SetLedEffect(sel_profile, regionId, currEfxId, brightness, pfLed.Speed,
                          pfLed.HyLed.SleepTime, pfLed.HyLed.LedOn, pfLed.HyLed.SleepOn, pfLed.Flag, pfLed.HyLed.BackColor, pfLed.HyLed.Colors);
            }
            else
            {
                isSuccess = HidDevice.SetSideLedBright(sel_profile, regionId, brightness);
            }
            if (isSuccess)
            {
                pfLed.Brightness = brightness;
                CurrentProfileBackup.LedParams[selectId] = this.Clone<ProfileLedParam>(pfLed);
                BackupHarddiskProfile(sel_profile_id, CurrentProfileBackup);
                RegionList[selectId].Brightness = brightness;
                RegionList[selectId].LedDynamic.LedTimer = 0;           //临时变量，强制做下更新
            }
            if (isSuccess)
            {
                isSuccess = SaveProfiles();
            }
            return isSuccess;
        }

        /// <summary>
        /// The new sleep time goes to the device together with the stored effect parameters.
        /// SaveProfiles runs before pfLed.HyLed.SleepTime is assigned, and the in-memory update
        /// happens only when both the command and the save succeed.
        /// </summary>
        public virtual bool SetLedSleepTime(byte profileId, byte regionId, byte sleepTime)
        {
            int selectId = RegionIdToSelectedId(regionId);
            ProfileLedParam pfLed = CurrentProfile.LedParams[selectId];
            byte efxId = pfLed.ActiveEffect;
            bool isSuccess;
            isSuccess = HidDevice.SetLedEffect(sel_profile, regionId, efxId, pfLed.Brightness, pfLed.Speed,
                      sleepTime, pfLed.HyLed.LedOn, pfLed.HyLed.SleepOn, pfLed.Flag, pfLed.HyLed.BackColor, pfLed.HyLed.Colors);

            if (isSuccess)
            {
                isSuccess = SaveProfiles();
            }
            if (isSuccess)
            {
                pfLed.HyLed.SleepTime = sleepTime;
                CurrentProfileBackup.LedParams[selectId] = this.Clone<ProfileLedParam>(pfLed);
                BackupHarddiskProfile(sel_profile_id, CurrentProfileBackup);
                RegionList[selectId].LedDynamic.LedTimer = 0;           //临时变量，强制做下更新
            }
            return isSuccess;
        }

        public virtual bool SaveBrightnessParam(byte profileId, byte ledId, byte brightness)
        {
            return true;
        }

        /// <summary>
        /// IsCompetitiveModeOn changes only after the device accepts the flag. The result then
        /// depends on SaveProfiles as well.
        /// </summary>
        public virtual bool SetCompetitiveFlag(bool flag)
        {
            bool isSuccess = this.HidDevice.SetCompetitiveFlag(flag);
            if (isSuccess)
            {
                this.IsCompetitiveModeOn = flag;
                isSuccess = SaveProfiles();
            }
            return isSuccess;
        }

        /// <summary>
        /// If the query fails, the method returns false and leaves IsCompetitiveModeOn unchanged.
        /// </summary>
        public bool GetCompetitiveFlag()
        {
            bool flag = false;
            if (this.HidDevice.GetCompetitiveFlag(ref flag))
            {
                this.IsCompetitiveModeOn = flag;
            }
            return flag;
        }

        /// <summary>
        /// Builds a 12-slot request with every layout slot set to layoutId. Each key id goes
        /// through VirtualUsageId2KeyCode, and a mapped value of 0 falls back to the raw id.
        /// Returns the 12 key codes, or null when the device read fails.
        /// </summary>
        public short[] GetKeyParam(byte layoutId, byte[] keyIds)
        {
            short[] keyCode = new short[12];
            byte[] layoutIds = new byte[12];
            short[] swtichKeyID = new short[keyIds.Length];
            for (int j = 0; j < layoutIds.Length; j++)
            {
                layoutIds[j] = layoutId;
            }

            for (int i = 0; i < keyIds.Length; i++)
            {
                int id = VirtualUsageId2KeyCode(keyIds[i]);
                if (id != 0)
                {
                    swtichKeyID[i] = (short)id;
                }
                else
                {
                    swtichKeyID[i] = keyIds[i];
                }
            }

            if (this.HidDevice.GetSingleKey(swtichKeyID, layoutIds, ref keyCode))
            {
                return keyCode;
            }
            return null;
        }

        /// <summary>
        /// Key ids are passed as given, without the VirtualUsageId2KeyCode mapping that GetKeyParam
        /// applies. The 12 layout slots are all filled with layoutId.
        /// </summary>
        public bool SetKeyParam(byte layoutId, byte[] keyIds, short[] keyCode)
        {
            short[] keyCodeTemp = new short[12];
            byte[] layoutIds = new byte[12];
            for (int j = 0; j < layoutIds.Length; j++)
            {
                layoutIds[j] = layoutId;
            }
            return this.HidDevice.SetSingleKey(keyIds, layoutIds, keyCode);
        }

        /// <summary>
        /// 行程列表
        /// </summary>
        public virtual double[] TravelArray
        {
            get { return this._travelArray; }
        }

        /// <summary>
        /// Two elements: the first is the lower travel bound and the second the upper bound.
        /// </summary>
        private double[] _travelArray = new double[] { 0.1, 4.0 };

        /// <summary>
        /// 默认灵敏度数组
        /// </summary>
        public virtual double[] DefaultSensitivities
        {
            get { return this._defaultSensitivities; }
        }

        private double[] _defaultSensitivities = new double[] { 1.0, 1.0, 1.0 };

        /// <summary>
        /// 单键触发可调节行程范围
        /// </summary>
        public virtual double[] SingleTriggerTravel
        {
            get { return this._singleTriggerTravel; }
        }

        private double[] _singleTriggerTravel = new double[] { 0.1, 4.0 };

        /// <summary>
        /// 按下触发可调节行程范围
        /// </summary>
        public virtual double[] PressTravel
        {
            get { return this._pressTravel; }
        }

        private double[] _pressTravel = new double[] { 0.1, 4.0 };

        /// <summary>
        /// 松开触发可调节行程范围
        /// </summary>
        public virtual double[] ReleaseTravel
        {
            get { return this._releaseTravel; }
        }

        private double[] _releaseTravel = new double[] { 0.1, 4.0 };

        /// <summary>
        /// 行程调节步进值
        /// </summary>
        public virtual double TravelStep
        {
            get { return this._travelStep; }
        }

        /// <summary>
        /// With the 0.1 to 4.0 range this step gives (4.0 − 0.1) / 0.1 + 1 = 40 selectable
        /// positions.
        /// </summary>
        private double _travelStep = 0.1;

        public virtual double RTTravelStep
        {
            get { return this._rtTravelStep; }
        }

        /// <summary>
        /// Paired with RTTravel, 0.01 to 2.50 in steps of 0.01 gives 250 positions.
        /// </summary>
        private double _rtTravelStep = 0.01;

        public virtual double[] RTTravel
        {
            get { return this._rtTravel; }
        }

        private double[] _rtTravel = new double[] { 0.01, 2.50 };


        public HyOHIDDevice() { }

        public HyOHIDDevice(ushort vid, ushort pid)
            : base(vid, pid) { }

        public HyOHIDDevice(ushort vid, ushort pid, Object deviceObject)
            : base(vid, pid, deviceObject) { }

        /// <summary>
        /// Starts at 0xff and returns that value unchanged if GetProfileId leaves it untouched. The
        /// call's own return value is not checked.
        /// </summary>
        public byte GetCurrentProfileId()
        {
            byte profId = 0xff;
            this.HidDevice.GetProfileId(ref profId);
            return profId;
        }

        /// <summary>
        /// The result of HidDevice.SetProfileId is discarded, so callers get no feedback on
        /// failure.
        /// </summary>
        public void SetProfileId(byte id)
        {
            this.HidDevice.SetProfileId(id);
        }


    }
}
