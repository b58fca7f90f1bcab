/*
 * Holds LED and key data for a device and turns LED setting changes into HidDevice commands. The
 * LED setters share one order: find the profile slot with RegionIdToSelectedId, send the command
 * through HidDevice, call SaveProfiles, and only when both succeed store a clone in
 * CurrentProfileBackup, write it with BackupHarddiskProfile and reset the region's
 * LedDynamic.LedTimer. In SetLedEffect and SetLedBrigtness, region ids up to 1 resend the whole
 * main-LED effect with its control byte, brightness, sleep time and colors, while higher ids use
 * the side-LED commands. The other members are default color, level and travel tables exposed
 * through virtual properties that subclasses can replace, plus paired row reads of a key layout
 * and per-key reads and writes.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;

namespace BelteTor
{
    public class HyDevice : HyDeviceBase
    {
        private const int VA1 = 20;
        private const int VA2 = 150;
        public int Matrix_X;
        public int Matrix_Y;
        private List<TgLedRegion> _regionList = new List<TgLedRegion>();
        private List<byte> _ledRegionType = new List<byte>() { 3 };
        private BitmapImage _imgMask;
        private BitmapImage _imgLedOff;
        private BitmapImage _imgSideMask;
        private BitmapImage _imgTravel;

        public HyDevice()
        {

        }

        public HyDevice(UInt16 vid, UInt16 pid) : base(vid, pid)
        {

        }
        public HyDevice(UInt16 vid, UInt16 pid, object deviceObject) : base(vid, pid, deviceObject)
        {

        }
        public VirtualLedEffectFrame VirtualLedEffectFrameFunc { get; set; }
        public virtual void SetVirtualLedEffectFrame(int regionId, object obj) { }
        public BitmapImage ImgMask
        {
            get => _imgMask;
            set => _imgMask = value;
        }
        public BitmapImage ImgLedOff
        {
            get => _imgLedOff;
            set => _imgLedOff = value;
        }
        public BitmapImage ImgSideMask
        {
            get => _imgSideMask;
            set => _imgSideMask = value;
        }
        public BitmapImage ImgTravel
        {
            get => _imgTravel;
            set => _imgTravel = value;
        }
        public BitmapImage ImgSideLedOff { get; set; }
        public BitmapImage ImgReserved { get; set; }
        private int[] _regionNameLangId = new int[] { 535 };
        /// <summary>
        /// Five brightness steps from 0 to 255, 64 apart except the last, which stops at 255.
        /// </summary>
        private byte[] _brightnessLevel = new byte[] { 0, 64, 128, 192, 255 };
        private List<Color> _ledColor = new List<Color>() { Color.FromRgb(0xFF, 0xFF, 0xFF) };
        /// <summary>
        /// One 15-entry curve that rises to 225 at index 7 and falls back symmetrically; the
        /// waterfall list below holds an identical curve in its own array.
        /// </summary>
        private readonly List<byte[]> _waveLevelList = new List<byte[]>()
        {
            // wave
            new byte[] { 5, 10, 25, 45, 80, 125, 170, 225, 170, 125, 80, 45, 25, 10, 5 }
        };
        private readonly List<byte[]> _waterfallList = new List<byte[]>()
        {
            // waterfall
            new byte[] { 5, 10, 25, 45, 80, 125, 170, 225, 170, 125, 80, 45, 25, 10, 5}
        };
        /// <summary>
        /// One 19-color ring running from red through yellow, green, cyan, blue and magenta back
        /// toward red; WaterfallColorTabel also returns this same list object.
        /// </summary>
        private List<Color[]> _waveColorTabel = new List<Color[]>()
        {
            new Color[] {
                Color.FromRgb(0xFF, 0, 0), Color.FromRgb(0xFF, 0x14, 0), Color.FromRgb(0xFF, 0x96, 0), Color.FromRgb(0xFF, 0xFF, 0),
                Color.FromRgb(0x96, 0xFF, 0), Color.FromRgb(0x14, 0xFF, 0),Color.FromRgb(0, 0xFF, 0), Color.FromRgb(0, 0xFF, 0x14),
                Color.FromRgb(0, 0xFF, 0x96), Color.FromRgb(0, 0xFF, 0xFF), Color.FromRgb(0, 0x96, 0xFF), Color.FromRgb(0, 0x14, 0xFF),
                Color.FromRgb(0, 0, 0xFF), Color.FromRgb(0x14, 0, 0xFF), Color.FromRgb(0x96, 0, 0xFF), Color.FromRgb(0xFF, 0, 0xFF),
                Color.FromRgb(0xFF, 0, 0x96), Color.FromRgb(0xFF, 0, 0x55), Color.FromRgb(0xFF, 0, 0x14)
            }
        };
        private List<Color[]> _raindropColorTabel = new List<Color[]>()
        {
            // raindrop color array
            new Color[]{
                Color.FromRgb(0xFF, 0, 0),Color.FromRgb(0xFF, 0x50, 0),Color.FromRgb(0xFF, 0xA0, 0),Color.FromRgb(0xFF, 0xFF, 0),
                Color.FromRgb(0xFF, 0, 0x50),Color.FromRgb(0xFF, 0, 0xA0),Color.FromRgb(0xFF, 0, 0xFF),
                Color.FromRgb(0,0xFF, 0xFF),Color.FromRgb(0,0xFF, 0xA0),Color.FromRgb(0,0xFF, 0x50),Color.FromRgb(0x50,0xFF,0),
                Color.FromRgb(0xA0,0xFF,0),Color.FromRgb(0x50,0,0xFF),Color.FromRgb(0xA0,0,0xFF),Color.FromRgb(0,0x50,0xFF),
                Color.FromRgb(0,0xA0,0xFF),Color.FromRgb(0x50,0xA0,0xFF),Color.FromRgb(0xA0,0x50,0xFF),Color.FromRgb(0x50,0xFF,0xA0),
                Color.FromRgb(0xA0,0xFF,0x50),Color.FromRgb(0xFF,0xA0,0x50),Color.FromRgb(0xFF,0x50,0xA0),Color.FromRgb(0x50,0xA0,00),
                Color.FromRgb(0xA0,0x50,0),Color.FromRgb(0x50,00,0xA0),Color.FromRgb(0xA0,00,0x50),Color.FromRgb(00,0xA0,0x50),Color.FromRgb(00,0x50,0xA0)
            }
        };
        /// <summary>
        /// Twenty rows of two values, mirror-symmetric from first row to last.
        /// </summary>
        private readonly uint[,] _rainbowArray = new uint[,]
        {
            {0,1},{0,2},{0,3},{1,3},{2,3},{2,4},{2,3},{1,3},{1,3},{1,3},{1,3},{1,3},{1,3},{2,3},{2,4},{2,3},{1,3},{0,3},{0,2},{0,1}
        };
        /// <summary>
        /// Twelve colors stepping once around the hue wheel from red back to a red-magenta.
        /// </summary>
        private readonly Color[] _diffusionColorTable = new Color[]
        {
            // diffusion color array
            Color.FromRgb(0xFF, 0x0, 0), Color.FromRgb(0xFF, 0x40, 0), Color.FromRgb(0xFF, 0xFF, 0), Color.FromRgb(0xC0, 0xFF, 0),
            Color.FromRgb(0x0, 0xFF, 0), Color.FromRgb(0, 0xFF, 0x40), Color.FromRgb(0, 0xFF, 0xFF), Color.FromRgb(0, 0xC0, 0xFF),
            Color.FromRgb(0, 0, 0xFF), Color.FromRgb(0x40, 0, 0xFF), Color.FromRgb(0xFF, 0, 0xFF), Color.FromRgb(0xFF, 0, 0xC0)
        };
        /// <summary>
        /// Twelve steps that rise from 0 to 5, hold 5 twice, then fall back to 0.
        /// </summary>
        private readonly uint[] _lightWaveArray = new uint[] { 0, 1, 2, 3, 4, 5, 5, 4, 3, 2, 1, 0 };
        /// <summary>
        /// Each travel default is the pair 0.1 and 4.0, kept in separate arrays for the overall,
        /// single-trigger, press and release getters.
        /// </summary>
        private double[] _travelArray = new double[] { 0.1, 4.0 };
        private double[] _defaultSensitivities = new double[] { 2.0, 2.0, 1.7 };
        private double[] _singleTriggerTravel = new double[] { 0.1, 4.0 };
        private double[] _pressTravel = new double[] { 0.1, 4.0 };
        private double[] _releaseTravel = new double[] { 0.1, 4.0 };

        public List<TgLedRegion> RegionList
        {
            get => _regionList;
            set => _regionList = value;
        }
        public virtual List<byte> LedRegionType { get => _ledRegionType; set => _ledRegionType = value; }
        /// <summary>
        /// Indexes RegionList directly, so it throws when the list is empty.
        /// </summary>
        public TgLedRegion MainRegion => RegionList[0];
        public virtual int[] RegionNameLangId => _regionNameLangId;
        /// <summary>
        /// These get-only auto-properties are never assigned here, so they return null unless a
        /// subclass overrides them.
        /// </summary>
        public virtual List<string[,]> LedPathData { get; }
        public virtual List<string[,]> LedPathDataSide { get; }
        public virtual List<Effect> PathEffect { get; }
        public virtual List<byte[]> LedEffectOrder { get; }
        public virtual LedEffectIndex[] AvsEffect { get; }
        public virtual byte[] BrightnessLevel => _brightnessLevel;
        public virtual List<Color> LedColor => _ledColor;
        public virtual List<Color[]> LedShowColor { get; }
        public virtual List<byte[]> WaveLevelList => _waveLevelList;
        public virtual List<byte[]> WaterfalllList => _waterfallList;
        public virtual List<Color[]> WaveColorTabel => _waveColorTabel;
        /// <summary>
        /// Returns _waveColorTabel, not a separate waterfall table.
        /// </summary>
        public virtual List<Color[]> WaterfallColorTabel => _waveColorTabel;
        public virtual List<Color[]> RaindropColorTabel => _raindropColorTabel;
        public virtual Color[] DiffusionColorTabel => _diffusionColorTable;
        public virtual uint[,] RainbowArray => _rainbowArray;
        public virtual uint[] LightWaveArray => _lightWaveArray;
        public virtual int[] LapMatrix { get; }
        /// <summary>
        /// Expression-bodied, so each read builds a new AudiovisualDataParam from 8, VA1 and 0.85.
        /// </summary>
        private AudiovisualDataParam _audioParam => new AudiovisualDataParam(8, VA1, 0.85f);
        public virtual AudiovisualDataParam AudioParam => _audioParam;

        /// <summary>
        /// Scans RegionList for the first region whose LedId matches and returns that region's ID,
        /// or 0 when none matches. The setters use the result directly as an index into RegionList
        /// and CurrentProfile.LedParams, so each region's ID is expected to equal its list
        /// position, and an unknown regionId falls back to the first region.
        /// </summary>
        public int RegionIdToSelectedId(byte regionId)
        {
            int result = 0;
            for (int i = 0; i < RegionList.Count; i++)
            {
                if (RegionList[i].LedId == regionId)
                {
                    result = RegionList[i].ID;
                    break;
                }
            }
            return result;
        }
        /// <summary>
        /// Reads RegionList by position, so a selectedId outside the list throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public byte SelectedIdToRegionId(int selectedId)
        {
            return RegionList[selectedId].LedId;
        }
        /// <summary>
        /// Sends an LED effect for one region, then saves the profiles and mirrors the effect,
        /// flag, speed and colors into the backup profile and RegionList. Regions 0 and 1 build a
        /// control byte and send the full main-LED command; other regions send only a converted
        /// side effect id. Returns false if the device call or the save fails, and in that case the
        /// backup and RegionList keep their old values.
        /// </summary>
        public bool SetLedEffect(byte regionId, byte effectId, byte flag, byte speed, List<byte> colorList, bool setCmd = true)
        {
            int selectedIndex = RegionIdToSelectedId(regionId);
            ProfileLedParam ledParam = CurrentProfile.LedParams[selectedIndex];
            bool result = true;
            if (regionId <= 1)
            {
                byte efx = effectId;
                byte control = ledParam.HyLed.ControlByte;
                // A color buffer that IsErrorColorList rejects is replaced with a fresh array
                // copied from DefaultColorList before any command uses it.
                if (IsErrorColorList(ledParam.HyLed.Colors))
                {
                    ledParam.HyLed.Colors = DefaultColorList.ToArray();
                }
                if (efx == 0x0C)//static color
                {
                    // When bit 0x01 of the control byte is clear, the static effect is first sent
                    // once with the bit set, and the color is written only if that call succeeds.
                    if ((control & 0x01) == 0x00)
                    {
                        control |= 0x01;
                        result = HidDevice.SetLedEffect(sel_profile, regionId, efx, control, ledParam.Brightness, speed, ledParam.HyLed.SleepTime, ledParam.HyLed.BackColor, ledParam.HyLed.Colors);
                    }
                    if (result)
                    {
                        if (regionId <= 1)
                        {
                            // Reads ColorId from the device; ColorId selects a 4-byte slot in
                            // Colors stored as blue, green, red, then 0xFF.
                            result = HidDevice.GetStaticColor(ref ledParam.HyLed.ColorId);
                            // colorList is read in red, green, blue order and written reversed.
                            // Example: colorList {0x10, 0x20, 0x30} with ColorId 2 gives
                            // Colors[8]=0x30, Colors[9]=0x20, Colors[10]=0x10 and Colors[11]=0xFF.
                            if (colorList.Count >= 3)
                            {
                                ledParam.HyLed.Colors[ledParam.HyLed.ColorId * 4] = colorList[2];
                                ledParam.HyLed.Colors[ledParam.HyLed.ColorId * 4 + 1] = colorList[1];
                                ledParam.HyLed.Colors[ledParam.HyLed.ColorId * 4 + 2] = colorList[0];
                                ledParam.HyLed.Colors[ledParam.HyLed.ColorId * 4 + 3] = 0xFF;
                            }
                            else
                            {
                                // With fewer than three color bytes, a random color fills the
                                // slot.
                                var randColor = LedInterface.GetRandColor();
                                ledParam.HyLed.Colors[ledParam.HyLed.ColorId * 4] = randColor.B;
                                ledParam.HyLed.Colors[ledParam.HyLed.ColorId * 4 + 1] = randColor.G;
                                ledParam.HyLed.Colors[ledParam.HyLed.ColorId * 4 + 2] = randColor.R;
                                ledParam.HyLed.Colors[ledParam.HyLed.ColorId * 4 + 3] = 0xFF;
                            }
                            // The static-color path sends this command whatever setCmd is, and it
                            // does not set IsManualSetLed.
                            result = HidDevice.SetLedEffect(sel_profile, regionId, efx, control, ledParam.Brightness, speed, ledParam.HyLed.SleepTime, ledParam.HyLed.BackColor, ledParam.HyLed.Colors);
                        }
                    }
                }
                else if (efx != 0xFE)//not left led off
                {
                    // Turning the LED off clears bit 0x01, and effect 0xFE sends nothing. In both
                    // cases the flag, speed and control byte below are still stored in the
                    // profile.
                    if (efx == 0xFF) //led off
                    {
                        control &= 0xFE;
                    }
                    else
                    {
                        control |= 0x01;
                        // Bit 0x02 follows the flag: flag 0 clears it and any other value sets it.
                        control = flag == 0 ? (byte)(control & 0xFD) : (byte)(control | 0x02);
                    }
                    // With setCmd false nothing is sent and result stays true, so the profile is
                    // still saved and the backup updated.
                    if (setCmd)
                    {
                        IsManualSetLed = true;
                        result = HidDevice.SetLedEffect(sel_profile, regionId, efx, control, ledParam.Brightness, speed, ledParam.HyLed.SleepTime, ledParam.HyLed.BackColor, ledParam.HyLed.Colors);
                    }
                }
                // Save to profile
                ledParam.Flag = flag;
                ledParam.Speed = speed;
                ledParam.HyLed.ControlByte = control;
            }
            else if (setCmd)
            {
                // Side regions take a side-specific effect id converted from effectId. Brightness,
                // speed and colors are not sent with it.
                byte sideEffectId = HyLedEffectConvertToHySideLedEffect(effectId);
                result = HidDevice.SetSideLedEffect(sel_profile, regionId, sideEffectId);
            }
            // Profiles are saved only after the device accepted the command, so a refused command
            // leaves the saved profiles as they were.
            if (result)
            {
                result = SaveProfiles();
            }
            if (result)
            {
                ledParam.ActiveEffect = effectId;
                ledParam.CopyColorList(colorList);
                // The backup entry gets a clone of ledParam, which is then written to disk under
                // sel_profile_id.
                CurrentProfileBackup.LedParams[selectedIndex] = this.Clone(ledParam);
                BackupHarddiskProfile(sel_profile_id, CurrentProfileBackup);
                // RegionList mirrors the stored parameter so the on-screen preview matches the
                // device.
                RegionList[selectedIndex].ActiveEffect = effectId;
                RegionList[selectedIndex].Flag = flag;
                RegionList[selectedIndex].Speed = speed;
                RegionList[selectedIndex].CopyColorList(ledParam.ColorList);
                //Refresh LED and clear LedTimer
                RegionList[selectedIndex].LedDynamic.LedTimer = 0;
            }
            return result;
        }
        public bool SetLedEffect(byte regionId, byte effectId, byte flag, byte speed, List<byte> colorList, bool isRandow, bool setCmd = true)
        {
            return false;
        }
        /// <summary>
        /// Passes profileId straight through, unlike the setters, which always address sel_profile.
        /// </summary>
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
        /// Main regions resend the current effect, control byte, speed, sleep time and colors with
        /// only the brightness changed; side regions use the dedicated side brightness command.
        /// </summary>
        public virtual bool SetLedBrigtness(byte profileId, byte regionId, byte brightness)
        {
            int selectedIndex = RegionIdToSelectedId(regionId);
            ProfileLedParam ledParam = CurrentProfile.LedParams[selectedIndex];
            bool result;
            if (regionId <= 1)
            {
                byte efx = ledParam.ActiveEffect;
                result = HidDevice.SetLedEffect(sel_profile, regionId, efx, ledParam.HyLed.ControlByte, brightness, ledParam.Speed, ledParam.HyLed.SleepTime, ledParam.HyLed.BackColor, ledParam.HyLed.Colors);
            }
            else
            {
                result = HidDevice.SetSideLedBright(sel_profile, regionId, brightness);
            }
            if (result)
            {
                result = SaveProfiles();
            }
            if (result)
            {
                // The new brightness enters the profile only after the device call and the save
                // both succeed.
                ledParam.Brightness = brightness;
                CurrentProfileBackup.LedParams[selectedIndex] = this.Clone(ledParam);
                BackupHarddiskProfile(sel_profile_id, CurrentProfileBackup);
                RegionList[selectedIndex].Brightness = brightness;
                //Refresh LED and clear LedTimer
                RegionList[selectedIndex].LedDynamic.LedTimer = 0;
            }
            return result;
        }
        /// <summary>
        /// Always sends the full main-LED effect command with the new sleep time. It does not
        /// branch on region id as the brightness setter does.
        /// </summary>
        public virtual bool SetLedSleepTime(byte profileId, byte regionId, byte sleepTime)
        {
            int selectedIndex = RegionIdToSelectedId(regionId);
            ProfileLedParam ledParam = CurrentProfile.LedParams[selectedIndex];
            byte efx = ledParam.ActiveEffect;
            bool result = HidDevice.SetLedEffect(sel_profile, regionId, efx, ledParam.HyLed.ControlByte, ledParam.Brightness, ledParam.Speed, sleepTime, ledParam.HyLed.BackColor, ledParam.HyLed.Colors); ;
            if (result)
            {
                result = SaveProfiles();
            }
            if (result)
            {
                // As with brightness, the sleep time is stored only after the device call and the
                // save succeed.
                ledParam.HyLed.SleepTime = sleepTime;
                CurrentProfileBackup.LedParams[selectedIndex] = this.Clone(ledParam);
                BackupHarddiskProfile(sel_profile_id, CurrentProfileBackup);
                //Refresh LED and clear LedTimer
                RegionList[selectedIndex].LedDynamic.LedTimer = 0;
            }
            return result;
        }
        public virtual bool SaveBrightnessParam(byte profileId, byte ledId, byte brightness)
        {
            return true;
        }
        public virtual bool SetCompetitiveFlag(byte profileId, byte regionId, bool flag)
        {
            int selectedIndex = RegionIdToSelectedId(regionId);
            ProfileLedParam ledParam = CurrentProfile.LedParams[selectedIndex];
            byte efx = ledParam.ActiveEffect;
            // Sets or clears bit 0x10 of the control byte, the bit GetCompetitiveFlag reads. The
            // change is made in CurrentProfile before the device call, so it stays there even if
            // the call or save fails; only the backup update is skipped.
            ledParam.HyLed.ControlByte = flag ? (byte)(ledParam.HyLed.ControlByte | 0x10) : (byte)(ledParam.HyLed.ControlByte & 0xef);
            bool result = HidDevice.SetLedEffect(sel_profile, regionId, efx, ledParam.HyLed.ControlByte, ledParam.Brightness, ledParam.Speed, ledParam.HyLed.SleepTime, ledParam.HyLed.BackColor, ledParam.HyLed.Colors);
            if (result)
            {
                result = SaveProfiles();
            }
            if (result)
            {
                CurrentProfileBackup.LedParams[selectedIndex] = this.Clone(ledParam);
                BackupHarddiskProfile(sel_profile_id, CurrentProfileBackup);
                //Refresh LED and clear LedTimer
                RegionList[selectedIndex].LedDynamic.LedTimer = 0;
            }
            return result;
        }
        /// <summary>
        /// Get competitive flag
        /// </summary>
        public bool GetCompetitiveFlag(byte regionId)
        {
            int selectedIndex = RegionIdToSelectedId(regionId);
            // Reads the stored profile only; the device is not queried.
            return ((CurrentProfile.LedParams[selectedIndex].HyLed.ControlByte & 0x10) == 0x10);
        }
        /// <summary>
        /// Get Key Layout Value
        /// </summary>
        public virtual byte[] GetLayoutProfile(byte layoutId, int rowCount, int colCount)
        {
            // isOdd is true when rowCount is even, and the last-row fetch below runs only when it
            // is false.
            bool isOdd = (rowCount % 2) == 0 ? true : false;
            // Row-major buffer, with row r starting at colCount * r. Rows whose fetch fails stay
            // zero-filled.
            byte[] valueArray = new byte[rowCount * colCount];
            // Rows are fetched two per GetLayout call, and the loop stops before a final unpaired
            // row.
            for (int i = 0; i + 1 < rowCount; i += 2)
            {
                byte[] dataBuffer1 = new byte[colCount];
                byte[] dataBuffer2 = new byte[colCount];
                if (HidDevice.GetLayout(layoutId, (byte)(i), ref dataBuffer1, layoutId, (byte)(i + 1), ref dataBuffer2))
                {
                    Array.Copy(dataBuffer1, 0, valueArray, colCount * i, colCount);
                    Array.Copy(dataBuffer2, 0, valueArray, colCount * (i + 1), colCount);
                }
            }
            // Example: rowCount 5 and colCount 21 give pair calls for rows 0–1 and 2–3. 5 % 2 is
            // 1, so row 4 is fetched alone here and copied to offset 84.
            if (!isOdd)
            {
                // The single-row buffer is fixed at 21 bytes while colCount bytes are copied out,
                // so colCount above 21 makes Array.Copy throw. The same buffer is passed for both
                // halves of the paired call.
                byte[] dataBuffer1 = new byte[21];
                if (HidDevice.GetLayout(layoutId, (byte)(rowCount - 1), ref dataBuffer1, layoutId, (byte)(rowCount - 1), ref dataBuffer1))
                {
                    Array.Copy(dataBuffer1, 0, valueArray, colCount * (rowCount - 1), colCount);
                }
            }
            return valueArray;
        }
        /// <summary>
        /// Get Single Key Value
        /// </summary>
        public short[] GetKeyParam(byte layoutId, byte[] keyIds)
        {
            // Fourteen slots per call, and every slot of the layout array carries the same
            // layoutId.
            short[] valueArray = new short[14];
            byte[] layoutArray = new byte[14];
            for (int i = 0; i < layoutArray.Length; i++)
            {
                layoutArray[i] = layoutId;
            }
            // Returns null rather than a partially filled array when the device read fails.
            if (HidDevice.GetSingleKey(keyIds, layoutArray, ref valueArray))
            {
                return valueArray;
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Set Single Key Value
        /// </summary>
        public bool SetKeyParam(byte layoutId, byte[] keyIds, short[] keyCode)
        {
            // Builds the same 14-entry layout array as GetKeyParam and returns the device call's
            // success flag.
            byte[] layoutArray = new byte[14];
            for (int i = 0; i < layoutArray.Length; i++)
            {
                layoutArray[i] = layoutId;
            }
            return HidDevice.SetSingleKey(keyIds, layoutArray, keyCode);
        }
        public virtual double[] TravelArray => _travelArray;
        public virtual double[] DefaultSensitivities => _defaultSensitivities;
        public virtual double[] SingleTriggerTravel => _singleTriggerTravel;
        public virtual double[] PressTravel => _pressTravel;
        public virtual double[] ReleaseTravel => _releaseTravel;
    }
}
