/*
 * Provides the LED, DPI-colour and mouse calls of a device on top of JmDeviceBase, forwarding
 * hardware work to HidDevice. LED setters turn a hardware region id into a position in RegionList
 * and send the effect. On success they copy the values into CurrentProfile, into a cloned entry of
 * CurrentProfileBackup written through BackupHarddiskProfile, and into the matching TgLedRegion.
 * Effect ids of 0x80 and above are never sent; the default profile's effect for that position goes
 * to the hardware instead. Software animation starts with InitLedDynamicParam, then each frame
 * runs SetLedFrame, SetMultiLedFrame, MultiLedEffectAudioVisualizer and SetHidLedFrame over the
 * region's colour matrices.
 */
using HidControl;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using LangLibrary;
namespace BelteTor
{
    public class JmDevice : JmDeviceBase
    {
        /// <summary>
        /// Regions in selection order: the position in this list is the index used for
        /// CurrentProfile.LedParams and the backup profile, so the two must stay aligned.
        /// </summary>
        private List<TgLedRegion> _regionList = new List<TgLedRegion>();

        /// <summary>
        /// The default has one region type, the multimedia region; subclasses can replace it
        /// through the virtual LedRegionType property.
        /// </summary>
        private List<byte> _ledRegionType = new List<byte>()
        {
            (byte)LedEffectIndex.MULTIMEDIA_REGION,
        };

        /// <summary>
        /// One language id per region name, matching the single default region.
        /// </summary>
        private int[] _regionNameLangId = new int[]
        {
            (int)LangIdMonitor.General.LED
        };
        /// <summary>
        /// Five brightness steps from off (0x00) to full (0xFF), spaced 0x40 apart except the last
        /// step.
        /// </summary>
        private byte[] _brightnessLevel = new byte[]
        {
            0x00, 0x40, 0x80, 0xC0, 0xFF
        };

        /// <summary>
        /// Default music-effect palette of six colours: red, green, blue, cyan, magenta and yellow.
        /// </summary>
        private List<Color> _colorList = new List<Color>() {
             Color.FromRgb(255,0,0),
             Color.FromRgb(0,255,0),
             Color.FromRgb(0,0,255),
             Color.FromRgb(0,255,255),
             Color.FromRgb(255,0,255),
             Color.FromRgb(255,255,0),
        };

        public JmDevice()
            : base()
        {
        }

        public JmDevice(UInt16 vid, UInt16 pid)
            : base(vid, pid)
        {
        }

        public JmDevice(UInt16 vid, UInt16 pid, Object deviceObject)
            : base(vid, pid, deviceObject)
        {
        }

        #region  Led Jmstyle

        // 公共参数

        public VirtualLedEffectFrame VirtualLedEffectFrameFunc { get; set; }

        public BitmapImage ImgMask { get; set; }//区域外图片
        public BitmapImage ImgLedOff { get; set; }//led关图片

        public BitmapImage ImgSideMask { get; set; }//区域外图片
        public BitmapImage ImgSideLedOff { get; set; }//led关图片

        public BitmapImage ImgReserved { get; set; }

        /// <summary>
        /// The setter swaps the whole list, so indexes already handed out by RegionIdToSelectedId
        /// refer to the new list afterwards.
        /// </summary>
        public List<TgLedRegion> RegionList
        {
            get { return _regionList; }
            set { _regionList = value; }
        }
        public virtual List<byte> LedRegionType
        {
            get
            {
                return _ledRegionType;
            }
            set { _ledRegionType = value; }
        }

        /// <summary>
        /// Needs at least one region: reading it on an empty list makes the List indexer throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public TgLedRegion MainRegion
        {
            get { return RegionList[0]; }
        }

        // 键盘独有参数
        public virtual int[] RegionNameLangId
        {
            get { return _regionNameLangId; }
        }
        /// <summary>
        /// Get-only auto-properties with no initializer, so these four read null in this class
        /// unless a subclass overrides them.
        /// </summary>
        public virtual List<string[,]> LedPathData { get; }
        public virtual List<string[,]> LedPathDataSide { get; }
        public virtual List<System.Windows.Media.Effects.Effect> PathEffect { get; }
        public virtual List<byte[]> LedEffectOrder { get; }

        // 亮度
        public virtual byte[] BrightnessLevel
        {
            get { return _brightnessLevel; }
        }

        // 音律
        public virtual List<Color> MusicEffectColors
        {
            get { return _colorList; }
        }

        /// <summary>
        /// Picks the base colour for the audio visualizer from MusicEffectColors, or a random
        /// colour when the palette is empty. An id past the end falls back to 0; with the six
        /// default colours, id 7 gives colors[0].
        /// </summary>
        private Color GetOneColorByProfile(ProfileLedParam ledParam, int id = 0)
        {
            List<Color> colors = MusicEffectColors;
            Color color;
            if (colors.Count == 0)
            {
                color = LedInterface.GetRandColor();
            }
            else
            {
                if (id >= colors.Count)
                {
                    id = 0;
                }

                color = colors[id];
            }

            return color;
        }

        /// <summary>
        /// Reads the colours from the profile's own ColorList and advances id through ref, so
        /// repeated calls walk the list. With three colours and id 2, it returns colors[2] and
        /// leaves id at 3; the next call wraps to colors[0] and leaves id at 1.
        /// </summary>
        private static Color GetOneColorByProfile(ProfileLedParam ledParam, ref int id)
        {
            List<Color> colors = LedInterface.DataToColorArray(ledParam.ColorList); ;
            Color color;
            if (colors.Count == 0)
            {
                color = LedInterface.GetRandColor();
            }
            else
            {
                if (id >= colors.Count)
                {
                    id = 0;
                }

                color = colors[id];
                id++;
            }


            return color;
        }
        /// <summary>
        /// Linear search for the first region whose LedId matches, returning that region's ID.
        /// Callers use the result as an index into LedParams and RegionList, so ID must equal the
        /// region's position. An unknown regionId yields 0, the first region.
        /// </summary>
        public int RegionIdToSelectedId(byte regionId)
        {
            int selectedId = 0;
            for (int i = 0; i < RegionList.Count; i++)
            {
                if (RegionList[i].LedId == regionId)
                {
                    selectedId = RegionList[i].ID;
                    break;
                }
            }
            return selectedId;
        }
        /// <summary>
        /// Inverse lookup by position; a selectedId outside RegionList throws.
        /// </summary>
        public byte SelectedIdToRegionId(int selectedId)
        {
            return RegionList[selectedId].LedId;
        }

        /// <summary>
        /// Sends an effect for one region and mirrors it locally only when the send succeeds. The
        /// brightness is not a parameter; the one already stored in CurrentProfile is resent.
        /// </summary>
        public virtual bool SetLedEffect(byte regionId, byte effectId, byte flag, byte speed, List<byte> colorList, bool setCmd = true)
        {
            // 设置硬件
            int index = RegionIdToSelectedId(regionId);
            byte activedEffectId = effectId;
            // The hardware gets the default profile's effect for this region, while the caller's
            // effectId (0x80 or above) is still the value stored below.
            if (activedEffectId >= 0x80)//上一次为跑马灯
            {
                activedEffectId = ProfileDefalut.LedParams[index].ActiveEffect;
            }
            ProfileLedParam ledParam = CurrentProfile.LedParams[index];
            bool result = true;
            // With setCmd false nothing goes to the device and result stays true, so only the
            // local copies are updated.
            if (setCmd)
            {
                result = HidDevice.SetLedEffect(sel_profile, regionId, activedEffectId, ledParam.Brightness, flag, speed, colorList);
            }
            if (result)
            {
                ledParam.ActiveEffect = effectId;
                ledParam.Flag = flag;
                ledParam.Speed = speed;
                ledParam.CopyColorList(colorList);

                // The backup slot gets a Clone rather than the same object, then the whole backup
                // is written to disk under the selected profile id.
                CurrentProfileBackup.LedParams[index] = this.Clone<ProfileLedParam>(ledParam);
                BackupHarddiskProfile(sel_profile_id, CurrentProfileBackup);

                RegionList[index].ActiveEffect = effectId;
                RegionList[index].Flag = flag;
                RegionList[index].Speed = speed;
                RegionList[index].CopyColorList(colorList);
                // A LedTimer of 0 makes MultiLedEffectAudioVisualizer pick a new base colour on
                // its next frame.
                RegionList[index].LedDynamic.LedTimer = 0;
            }
            return result;
        }

        public bool SetLedEffect(byte regionId, byte effectId, byte flag, byte speed, List<byte> colorList, bool isRandow, bool setCmd = true)
        {
            return false;
        }

        // 设置当前配置文件下的所有区域灯效
        public bool SetLedEffectByProfile(int selectedId)
        {
            // Sends every region's stored parameters of profile selectedId to the device in list
            // order. The return value is that of the last region's send only; a profile with no
            // LedParams returns false.
            bool result = false;
            ProfileBase profile = ObscProfiles[selectedId];

            // Collects changes so the backup is written to disk at most once, after the loop.
            bool backupUnchanged = true;
            // Position of ledParam in LedParams, used for the default profile and for the backup
            // slot.
            int sortId = 0;
            foreach (ProfileLedParam ledParam in profile.LedParams)
            {
                byte activedEffectId = ledParam.ActiveEffect;
                if (activedEffectId >= 0x80)//上一次为跑马灯
                {
                    activedEffectId = ProfileDefalut.LedParams[sortId].ActiveEffect;
                }
                // A keyboard region with Flag 0 and no colours is given a single red colour and
                // Flag 1 before sending. This edits the profile entry itself, not a copy.
                if (this is JmKeyboard && ledParam.Flag == 0)
                {
                    if (ledParam.ColorList == null || ledParam.ColorList.Count == 0)
                    {
                        ledParam.ColorList = new List<byte>();
                        ledParam.ColorList.Add(0xFF);
                        ledParam.ColorList.Add(0x00);
                        ledParam.ColorList.Add(0x00);

                        ledParam.Flag = 1;
                    }
                }
                // Uses the chosen profile's own ProfileId, not the currently selected profile.
                result = HidDevice.SetLedEffect(ObscProfiles[selectedId].ProfileId, ledParam.RegionId, activedEffectId, ledParam.Brightness, ledParam.Flag, ledParam.Speed, ledParam.ColorList);
                // The backup entry is overwritten only when the send succeeded and the stored copy
                // differs, which also marks the disk copy for rewriting.
                if (result && !CurrentProfileBackup.LedParams[sortId].Compare(ledParam))
                {
                    CurrentProfileBackup.LedParams[sortId].Copy(ledParam);
                    backupUnchanged = false;
                }
                sortId++;
            }
            if (!backupUnchanged)
            {
                BackupHarddiskProfile(selectedId, CurrentProfileBackup);
            }
            return result;
        }

        /// <summary>
        /// Resends the region's current effect, flag, speed and colours with a new brightness
        /// level. The device gets the caller's profileId, while the disk backup is saved under
        /// sel_profile_id.
        /// </summary>
        public bool SetLedBrigtness(byte profileId, byte ledId, byte level)
        {
            int index = RegionIdToSelectedId(ledId);
            ProfileLedParam ledParam = CurrentProfile.LedParams[index];
            byte activedEffectId = ledParam.ActiveEffect;
            if (activedEffectId >= 0x80)//上一次为跑马灯
            {
                activedEffectId = ProfileDefalut.LedParams[index].ActiveEffect;
            }
            // Like SetLedEffect, an effect id of 0x80 or above is swapped for the default
            // profile's effect only in what goes to the device.
            bool result = HidDevice.SetLedEffect(profileId, ledId, activedEffectId, level, ledParam.Flag, ledParam.Speed, ledParam.ColorList);
            if (result)
            {
                ledParam.Brightness = level;

                CurrentProfileBackup.LedParams[index] = this.Clone<ProfileLedParam>(ledParam);
                BackupHarddiskProfile(sel_profile_id, CurrentProfileBackup);

                RegionList[index].Brightness = level;
            }
            return result;
        }

        /// <summary>
        /// Stores a brightness level for the selected profile without talking to the device, so
        /// this always returns true. The ObscProfiles entry is edited in place, a clone goes into
        /// ObscProfileBackup, and the ObscProfiles entry is what gets written to disk.
        /// </summary>
        public virtual bool SaveBrightnessParam(byte profileId, byte ledId, byte level)
        {
            int index = RegionIdToSelectedId(ledId);
            ProfileLedParam ledParam = ObscProfiles[sel_profile_id].LedParams[index];
            ledParam.Brightness = level;

            ObscProfileBackup[sel_profile_id].LedParams[index] = this.Clone<ProfileLedParam>(ledParam);
            BackupHarddiskProfile(sel_profile_id, ObscProfiles[sel_profile_id]);

            return true;
        }

        /// <summary>
        /// The HidDevice call takes only a profile id, so sleep time is per profile and regionId
        /// plays no part.
        /// </summary>
        public virtual bool GetLedSleepTime(byte profileId, byte regionId, ref byte sleepTime)
        {
            return HidDevice.GetLedTimeToSleep(profileId, ref sleepTime);
        }
        public virtual bool SetLedSleepTime(byte profileId, byte regionId, byte sleepTime)
        {
            return HidDevice.SetLedTimeToSleep(profileId, sleepTime);
        }

        #endregion

        #region Dpi颜色
        public virtual bool SetDPIStageColor(Color color, int stageId)
        {
            return HidDevice.SetDPIStageColor(color, stageId);
        }
        /// <summary>
        /// Decodes the device's flat byte list as consecutive R, G, B triples; six bytes give two
        /// colours. New colours are appended to the caller's list without clearing it.
        /// </summary>
        public virtual bool GetDPIStageColors(ref List<Color> colors)
        {
            List<byte> byteList = new List<byte>();
            bool result = HidDevice.GetDPIStageColors(ref byteList);
            if (result)
            {
                for (int i = 0; i < byteList.Count; i += 3)
                {
                    Color c = new Color();
                    c.R = byteList[i];
                    c.G = byteList[i + 1];
                    c.B = byteList[i + 2];
                    colors.Add(c);
                }
            }
            return result;
        }
        /// <summary>
        /// Same decoding as the overload above, asking the device for stageNum stages.
        /// </summary>
        public virtual bool GetDPIStageColors(ref List<Color> colors, int stageNum)
        {
            List<byte> byteList = new List<byte>();
            bool result = HidDevice.GetDPIStageColors(ref byteList, stageNum);
            if (result)
            {
                for (int i = 0; i < byteList.Count; i += 3)
                {
                    Color c = new Color();
                    c.R = byteList[i];
                    c.G = byteList[i + 1];
                    c.B = byteList[i + 2];
                    colors.Add(c);
                }
            }
            return result;
        }
        #endregion

        #region 鼠标
        public bool SetMouseRecord(bool open)
        {
            return HidDevice.SetRecordMouseLifted(open);
        }

        public bool GetMouseLifedCount(out int count)
        {
            // The out parameter has to be assigned before it can be passed on by ref, so it starts
            // at 0.
            count = 0;
            return HidDevice.GetRecordMouseCount(ref count);
        }

        public bool SetXYSensitivity(int type, float value)
        {
            return HidDevice.SetXYSensitivity(type, value);
        }

        public bool GetXYSensitivity(out float[] value)
        {
            value = null;
            return HidDevice.GetXYSensitivity(out value);
        }

        public bool SetAngleAdjustment(bool open)
        {
            return HidDevice.SetAngleAdjustment(open);
        }

        public bool GetAngleAdjustment(out bool open)
        {
            return HidDevice.GetAngleAdjustment(out open);
        }

        public bool GetAngle(out byte index)
        {
            return HidDevice.GetAngle(out index);
        }

        public bool SetAngle(byte index)
        {
            return HidDevice.SetAngle(index);
        }

        #endregion

        #region 动态灯光控制

        // 初使化动效TGLedRegion参数
        public virtual void InitLedDynamicParam()
        {
            // Resets every region's animation state before frames are drawn. The colour matrices
            // are sized from MatrixX and MatrixY, so those must already hold the region's size.
            for (int i = 0; i < RegionList.Count; i++)
            {
                TgLedRegion region = RegionList[i];
                region.InitLedDynamicParam();

                // 清空TGLedRegion中LedDynamic动效参数
                region.LedDynamic.TimeCount = 0;
                region.LedDynamic.LedTimer = 0;
                region.LedDynamic.KeyDown = new byte[MAX_REGION];
                region.LedDynamic.AudiovisualizerParam.IsColorChanged = true;
                region.LedDynamic.AudiovisualizerParam.MatrixColor = new Color[region.MatrixX, region.MatrixY];
                region.LedDynamic.AudiovisualizerParam.MatrixBgColor = new Color[region.MatrixX, region.MatrixY];

                // 情景灯
                if (region.LedType == (byte)LedEffectIndex.ACTIVE_REGION)
                {
                    // Situation-light regions take their colour from ILedTg.LedColor at the same
                    // position, so this cast requires the device to implement ILedTg.
                    region.LedDynamic.AudiovisualizerParam.RandColor = ((ILedTg)this).LedColor[i];
                }
                // 音律灯
                else if (region.LedType == (byte)LedEffectIndex.MULTIMEDIA_REGION)
                {
                    region.LedDynamic.AudiovisualizerParam.RandColor = LedInterface.GetRandColor();
                }
            }
        }

        /// <summary>
        /// Draws one animation frame for the region at regionSortId. When the performance status
        /// reads CPI_STATUS_INVALID, the frame is blacked out and true is returned with nothing
        /// sent. Otherwise only multimedia regions are drawn; other region types return false.
        /// </summary>
        public virtual bool SetLedFrame(DeviceBase device, int regionSortId, int interval, object obj)
        {
            TgLedRegion region = ((ILed)this).RegionList[regionSortId];
            IPerformaceInterface func = this as IPerformaceInterface;
            bool result;
            if (func != null && func.PerformaceStatus == MouseStatusParam.CPI_STATUS_INVALID)
            {
                for (int wTemp = 0; wTemp < region.MatrixX; wTemp++)
                {
                    for (int lTemp = 0; lTemp < region.MatrixY; lTemp++)
                    {
                        region.LedFramMatrix[wTemp, lTemp] = Color.FromRgb(0, 0, 0);
                    }
                }
                return true;
            }
            result = false;
            if (region.LedType == (byte)LedEffectIndex.MULTIMEDIA_REGION)
            {
                result = SetMultiLedFrame(device, regionSortId, interval, obj);
            }

            return result;
        }

        /// <summary>
        /// Fills MatrixColor with the effect chosen by AvsEffect[AvsMode], builds the background
        /// matrix, and writes the result into LedFramMatrix. A false return tells SetMultiLedFrame
        /// to skip sending this frame.
        /// </summary>
        public virtual bool MultiLedEffectAudioVisualizer(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam, int interval, object obj)
        {
            // A LedTimer of 0 marks a fresh start: a base colour is picked with the default id 0
            // (red with the default palette), and the timer moves to 1 so the pick is not
            // repeated.
            if (region.LedDynamic.LedTimer == 0)
            {
                region.LedDynamic.AudiovisualizerParam.RandColor = GetOneColorByProfile(ledParam);
                region.LedDynamic.LedTimer++;
            }

            // Obtained with as, so the effect lookups below require the device to implement
            // ILedTg.
            ILedTg led = this as ILedTg;
            // 静态
            if (led.AvsEffect[ledParam.AvsMode] == LedEffectIndex.Static)
            {
                for (int x = 0; x < region.MatrixX; x++)
                {
                    for (int y = 0; y < region.MatrixY; y++)
                    {
                        region.LedDynamic.AudiovisualizerParam.MatrixColor[x, y] = region.LedDynamic.AudiovisualizerParam.RandColor;
                    }
                }
            }
            // 流沙
            else if (led.AvsEffect[ledParam.AvsMode] == LedEffectIndex.Wave)
            {
                // Scales the frame interval by speed. With an interval of 30, FASTEST adds
                // (int)(60 / 3) = 20, FASTER adds (int)(90 / 2) = 45, and any other speed adds 30.
                int waveTemp;
                if (ledParam.Speed == SpeedParam.FASTEST)
                {
                    waveTemp = (int)((double)interval * 2 / 3);
                }
                else if (ledParam.Speed == SpeedParam.FASTER)
                {
                    waveTemp = (int)((double)interval * 3 / 2);
                }
                else
                {
                    waveTemp = interval;
                }

                // WaveParam.Flag builds up elapsed time and is passed by ref, so GetGradient can
                // advance the gradient and take time back out of it.
                region.LedDynamic.WaveParam.Flag += waveTemp;

                // REVERSE and CLOCKWISE both produce a CLOCKWISE gradient; every other flag value
                // uses REVERSE.
                if (region.Flag == FlagParam.REVERSE || region.Flag == FlagParam.CLOCKWISE)
                {
                    LedInterface.GetGradient(region.MatrixY, ref region.LedDynamic.WaveParam.Flag, FlagParam.CLOCKWISE, ref region.LedDynamic.WaveParam.Idx, ref region.LedDynamic.WaveParam.WaveColors, led.WaveColorTabel[region.ID]);
                }
                else
                {
                    LedInterface.GetGradient(region.MatrixY, ref region.LedDynamic.WaveParam.Flag, FlagParam.REVERSE, ref region.LedDynamic.WaveParam.Idx, ref region.LedDynamic.WaveParam.WaveColors, led.WaveColorTabel[region.ID]);
                }

                // Row y takes WaveColors[y] for every x, so the gradient runs along Y and
                // WaveColors needs at least MatrixY entries.
                for (int y = 0; y < region.MatrixY; y++)
                {
                    int waveIndex = y;
                    for (int x = 0; x < region.MatrixX; x++)
                    {
                        region.LedDynamic.AudiovisualizerParam.MatrixColor[x, y] = region.LedDynamic.WaveParam.WaveColors[waveIndex];
                    }
                }
            }
            // 霓虹
            else if (led.AvsEffect[ledParam.AvsMode] == LedEffectIndex.Neon)
            {
                // The current LoopColor is painted first; the blend below only prepares the colour
                // for a later frame.
                for (int x = 0; x < region.MatrixX; x++)
                {
                    for (int y = 0; y < region.MatrixY; y++)
                    {
                        region.LedDynamic.AudiovisualizerParam.MatrixColor[x, y] = region.LedDynamic.NeonParam.LoopColor;
                    }
                }

                // 当DeviceBase不是其本身时,是保存的临时颜色,不触发颜色改变
                if (device == this)
                {
                    // LedTimer counts frames only when device is this device. Returning false
                    // skips the send. A reset to 0 also triggers the base-colour pick at the top
                    // of the next call, which sets the timer to 1, so the colour moves on every
                    // second such call.
                    region.LedDynamic.LedTimer++;
                    if (region.LedDynamic.LedTimer >= 3)
                    {
                        region.LedDynamic.LedTimer = 0;
                    }
                    else
                    {
                        return false;
                    }

                    // LoopId returns to 0 once it reaches LOOP_COLOR_MAX, and nextLoopId wraps as
                    // well, so the last palette colour blends back into the first.
                    int nextLoopId = region.LedDynamic.NeonParam.LoopId + 1;
                    // LoopId wraps back to 0 at LOOP_COLOR_MAX, and the target nextLoopId wraps
                    // too. The last colour therefore blends back into the first.
                    if (region.LedDynamic.NeonParam.LoopId >= MatrixYParam.LOOP_COLOR_MAX)
                    {
                        region.LedDynamic.NeonParam.LoopId = 0;
                        nextLoopId = region.LedDynamic.NeonParam.LoopId + 1;
                    }
                    if (nextLoopId >= MatrixYParam.LOOP_COLOR_MAX)
                    {
                        nextLoopId = 0;
                    }
                    // Each channel blends linearly from LOOP_COLOR[LoopId] toward
                    // LOOP_COLOR[nextLoopId] over LOOP_COLOR_STEP[LoopId] steps. Rising from 0 to
                    // 200 over 10 steps gives 100 at Step 5; falling from 200 to 0 also gives 100.
                    double loopColordatumA = MatrixYParam.LOOP_COLOR[region.LedDynamic.NeonParam.LoopId].A;
                    double loopColorA = MatrixYParam.LOOP_COLOR[nextLoopId].A;
                    double loopColordatumR = MatrixYParam.LOOP_COLOR[region.LedDynamic.NeonParam.LoopId].R;
                    double loopColorR = MatrixYParam.LOOP_COLOR[nextLoopId].R;
                    double loopColordatumG = MatrixYParam.LOOP_COLOR[region.LedDynamic.NeonParam.LoopId].G;
                    double loopColorG = MatrixYParam.LOOP_COLOR[nextLoopId].G;
                    double loopColordatumB = MatrixYParam.LOOP_COLOR[region.LedDynamic.NeonParam.LoopId].B;
                    double loopColorB = MatrixYParam.LOOP_COLOR[nextLoopId].B;

                    // 某两种颜色在色彩空间中的坐标
                    byte loopColorResultA;
                    // The rising and falling branches keep the difference positive, so the value
                    // stays between the two endpoints before the byte cast.
                    if (loopColorA > loopColordatumA)
                    {
                        loopColorResultA = (byte)((double)(loopColorA - loopColordatumA) / MatrixYParam.LOOP_COLOR_STEP[region.LedDynamic.NeonParam.LoopId] * region.LedDynamic.NeonParam.Step + loopColordatumA);
                    }
                    else
                    {
                        loopColorResultA = (byte)((double)(loopColordatumA) - (loopColordatumA - loopColorA) / MatrixYParam.LOOP_COLOR_STEP[region.LedDynamic.NeonParam.LoopId] * region.LedDynamic.NeonParam.Step);
                    }
                    byte loopColorResultR;
                    if (loopColorR > loopColordatumR)
                    {
                        loopColorResultR = (byte)((double)(loopColorR - loopColordatumR) / MatrixYParam.LOOP_COLOR_STEP[region.LedDynamic.NeonParam.LoopId] * region.LedDynamic.NeonParam.Step + loopColordatumR);
                    }
                    else
                    {
                        loopColorResultR = (byte)((double)(loopColordatumR) - (loopColordatumR - loopColorR) / MatrixYParam.LOOP_COLOR_STEP[region.LedDynamic.NeonParam.LoopId] * region.LedDynamic.NeonParam.Step);
                    }
                    byte loopColorResultG;
                    if (loopColorG > loopColordatumG)
                    {
                        loopColorResultG = (byte)((double)(loopColorG - loopColordatumG) / MatrixYParam.LOOP_COLOR_STEP[region.LedDynamic.NeonParam.LoopId] * region.LedDynamic.NeonParam.Step + loopColordatumG);
                    }
                    else
                    {
                        loopColorResultG = (byte)((double)(loopColordatumG) - (loopColordatumG - loopColorG) / MatrixYParam.LOOP_COLOR_STEP[region.LedDynamic.NeonParam.LoopId] * region.LedDynamic.NeonParam.Step);
                    }
                    byte loopColorResultB;
                    if (loopColorB > loopColordatumB)
                    {
                        loopColorResultB = (byte)((double)(loopColorB - loopColordatumB) / MatrixYParam.LOOP_COLOR_STEP[region.LedDynamic.NeonParam.LoopId] * region.LedDynamic.NeonParam.Step + loopColordatumB);
                    }
                    else
                    {
                        loopColorResultB = (byte)((double)(loopColordatumB) - (loopColordatumB - loopColorB) / MatrixYParam.LOOP_COLOR_STEP[region.LedDynamic.NeonParam.LoopId] * region.LedDynamic.NeonParam.Step);
                    }

                    // next color
                    region.LedDynamic.NeonParam.LoopColor = Color.FromArgb(loopColorResultA, loopColorResultR, loopColorResultG, loopColorResultB);
                    // Once Step reaches the segment's step count, the next segment begins. Step is
                    // reset to 0 and then raised to 1, so the new segment's first blended colour
                    // uses Step 1.
                    if (region.LedDynamic.NeonParam.Step >= MatrixYParam.LOOP_COLOR_STEP[region.LedDynamic.NeonParam.LoopId])
                    {
                        region.LedDynamic.NeonParam.LoopId++;
                        region.LedDynamic.NeonParam.Step = 0;
                    }
                    region.LedDynamic.NeonParam.Step++;
                }
            }

            // 是否改变背景光
            if (ledParam.IsAvsBgSynced)
            {
                // The synced background is 30% of the foreground per channel, stored in both
                // MatrixBgColor and LedFramMatrix; a red of 200 becomes 60.
                for (int x = 0; x < region.MatrixX; x++)
                {
                    for (int y = 0; y < region.MatrixY; y++)
                    {
                        region.LedFramMatrix[x, y].R = region.LedDynamic.AudiovisualizerParam.MatrixBgColor[x, y].R = (byte)(region.LedDynamic.AudiovisualizerParam.MatrixColor[x, y].R * 0.3);
                        region.LedFramMatrix[x, y].G = region.LedDynamic.AudiovisualizerParam.MatrixBgColor[x, y].G = (byte)(region.LedDynamic.AudiovisualizerParam.MatrixColor[x, y].G * 0.3);
                        region.LedFramMatrix[x, y].B = region.LedDynamic.AudiovisualizerParam.MatrixBgColor[x, y].B = (byte)(region.LedDynamic.AudiovisualizerParam.MatrixColor[x, y].B * 0.3);
                    }
                }
            }
            else
            {
                // Without sync, the background and the frame start out black.
                Color c = Color.FromRgb(0, 0, 0);
                for (int x = 0; x < region.MatrixX; x++)
                {
                    for (int y = 0; y < region.MatrixY; y++)
                    {
                        region.LedFramMatrix[x, y] = region.LedDynamic.AudiovisualizerParam.MatrixBgColor[x, y] = c;
                    }
                }
            }

            // obj carries RMS levels as double[], and only keyboards turn them into bars over the
            // matrices just built.
            if (obj != null)
            {
                double[] rmsArray = obj as double[];
                if (this is IKeyboard)
                {
                    ParseKeyboardAudiovisualData(region, rmsArray, region.LedDynamic.AudiovisualizerParam.MatrixColor, region.LedDynamic.AudiovisualizerParam.MatrixBgColor);
                }
            }

            return true;
        }

        /// <summary>
        /// Expression-bodied, so every read creates a new AudiovisualDataParam with these three
        /// values.
        /// </summary>
        private AudiovisualDataParam _audioParam => new AudiovisualDataParam(8, 20, 0.85f);

        public virtual AudiovisualDataParam AudioParam => _audioParam;
        /// <summary>
        /// Draws one level bar per column. Column j reads datas[count - j - Offset], so datas needs
        /// at least MatrixY - 1 + Offset entries. The height is that level divided by Count plus
        /// Compense, cut to an int. Cell i is lit when MatrixX - i is at most the height, so bars
        /// fill from the top index down: with MatrixX 6 and height 2, cells 4 and 5 take colors and
        /// the rest take bgColors.
        /// </summary>
        public virtual bool ParseKeyboardAudiovisualData(TgLedRegion region, double[] datas, Color[,] colors, Color[,] bgColors)
        {
            bool hasChange = false;
            int count = datas.Length;
            if (count > 0)
            {
                //处理每一列
                for (int j = 0; j < region.MatrixY; j++)
                {
                    for (int i = 0; i < region.MatrixX; i++)
                    {
                        region.LedFramMatrix[i, j] = (region.MatrixX - i) <= ((int)(datas[count - j - AudioParam.Offset] / AudioParam.Count + AudioParam.Compense)) ? colors[i, j] : bgColors[i, j];
                    }
                }
            }

            return hasChange;
        }

        /// <summary>
        /// The region and its LedParams entry are both looked up by regionSortId, so the two lists
        /// must share order. A missing parameter entry returns false before any drawing.
        /// </summary>
        public bool SetMultiLedFrame(DeviceBase device, int regionSortId, int interval, object obj)
        {
            TgLedRegion region = ((ILed)this).RegionList[regionSortId];

            bool result = false;

            ProfileLedParam ledParam = CurrentProfile.LedParams[regionSortId];
            if (ledParam == null)
            {
                return false;
            }

            // 音律灯
            result = MultiLedEffectAudioVisualizer(device, region, ledParam, interval, obj);

            // 批量发数据
            if (result)
            {
                // Only a frame that the visualizer marked as ready is sent to the device.
                result = SetHidLedFrame(region.LedId, region.LedFramMatrix, region.MatrixX, region.MatrixY);
            }

            return result;
        }

        /// <summary>
        /// Keys a dictionary by the MusicEffectColors palette. Dictionary.Add throws
        /// ArgumentException on a repeated key, so overrides of MusicEffectColors must keep their
        /// colours distinct.
        /// </summary>
        public virtual bool SetHidLedFrame(byte regionId, Color[,] matrix, byte mX, byte mY)
        {
            Dictionary<Color, byte[]> colorDict = new Dictionary<Color, byte[]>();
            foreach (Color c in MusicEffectColors)
            {
                colorDict.Add(c, null);
            }

            for (int y = 0; y < mX; y++)
            {
                for (int x = 0; x < mY; x++)
                {
                }
            }

            return false;
        }
        #endregion
    }
}
