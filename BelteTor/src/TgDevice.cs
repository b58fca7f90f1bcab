/*
 * Keeps the lighting tables and LED settings for one device and turns audio spectrum data into LED
 * frames. The setters map a hardware region id to a list index with RegionIdToSelectedId, send the
 * change through HidDevice, and, when the send succeeds, update CurrentProfile and
 * CurrentProfileBackup, pass the backup to BackupHarddiskProfile and copy the values into
 * RegionList. That index is also used for profile LedParams, ProfileDefalut.LedParams and
 * RegionList, so those lists have to stay in the same order. The audio parse methods read rows of
 * spectrum values and write region.LedFramMatrix from caller-supplied foreground, background or
 * preset frames. Every one of them returns false.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows;
using ToolLibrary;
using System.Windows.Media.Effects;

namespace BelteTor
{
    public partial class TgDevice : TgDeviceBase
    {
        #region 鼠标
        /// <summary>
        /// Backing list for RegionList. Entry k describes the same region as LedParams[k] in each
        /// profile, and MainRegion reads entry 0, so it needs at least one element.
        /// </summary>
        private List<TgLedRegion> _regionList = new List<TgLedRegion>();
        #region led部位
        /// <summary>
        /// Region type bytes returned by LedRegionType. The setter on that property can swap in
        /// another list.
        /// </summary>
        private List<byte> _ledRegionType = new List<byte>
        {
            3, 1
        };
        /// <summary>
        /// Language ids returned by RegionNameLangId, which subclasses can override.
        /// </summary>
        private int[] _regionNameLangId = new int[] { 535 };
        #endregion

        #region 亮度
        /// <summary>
        /// Brightness steps returned by BrightnessLevel. Each step is 64 higher than the last,
        /// except the top step, which is 255 because 256 does not fit in a byte.
        /// </summary>
        private byte[] _brightnessLevel = new byte[] { 0, 64, 128, 192, 255 };
        #endregion

        #region LED颜色
        /// <summary>
        /// Fixed colours returned by LedColor. In this class the list holds only white.
        /// </summary>
        private List<Color> _ledColor = new List<Color>
        {
            Color.FromRgb(255, 255, 255)
        };
        #endregion
        #endregion

        #region 键盘
        /// <summary>
        /// Backing field for ImgMask. It stays null until a caller assigns an image, and the same
        /// holds for the two fields below.
        /// </summary>
        private BitmapImage _imgMask = null;
        private BitmapImage _imgLedOff = null;
        private BitmapImage _imgSideMask = null;

        #region 键盘Effect效果列表
        /// <summary>
        /// This property has no initializer and no backing field, so it reads as null unless a
        /// subclass overrides it.
        /// </summary>
        public virtual List<Color[]> LedShowColor { get; }
        #endregion

        #region 符合波等
        /// <summary>
        /// A single 15-step level curve returned by WaveLevelList. It rises to 225 at index 7 and
        /// mirrors back down to 5.
        /// </summary>
        private readonly List<byte[]> _waveLevelList = new List<byte[]>
        {
            new byte[]{5, 10, 25, 45, 80, 125, 170, 225, 170, 125, 80, 45, 25,10, 5},
        };

        /// <summary>
        /// Holds the same values as the wave curve, but as a separate list object. It is returned
        /// by WaterfalllList.
        /// </summary>
        private readonly List<byte[]> _waterfallList = new List<byte[]>
        {
            new byte[]{5, 10, 25, 45, 80, 125, 170, 225, 170, 125, 80, 45, 25,10, 5},
        };
        /// <summary>
        /// One palette of 19 colours that runs red, yellow, green, cyan, blue, magenta and then
        /// back toward red.
        /// </summary>
        private List<Color[]> _waveColorTabel = new List<Color[]>
        {
            new Color[]{
                Color.FromRgb(255, 0,  0), Color.FromRgb(255, 20,  0), Color.FromRgb(255, 150, 0),
                Color.FromRgb(255, 255, 0), Color.FromRgb(150, 255, 0), Color.FromRgb(20,  255, 0),
                Color.FromRgb(0,  255, 0), Color.FromRgb(0,  255, 20), Color.FromRgb(0,  255, 150),
                Color.FromRgb(0,  255, 255), Color.FromRgb(0,  150, 255),Color.FromRgb(0,  20,  255),
                Color.FromRgb(0,  0,  255), Color.FromRgb(20,  0,  255),Color.FromRgb(150, 0,  255),
                Color.FromRgb(255, 0,  255), Color.FromRgb(255, 0,  150),Color.FromRgb(255, 0,  85),Color.FromRgb(255, 0,  20),
            },
        };
        public virtual List<Color[]> WaveColorTabel => _waveColorTabel;
        /// <summary>
        /// Returns the same list instance as WaveColorTabel, so a change made through either
        /// property shows up in both.
        /// </summary>
        public virtual List<Color[]> WaterfallColorTabel => _waveColorTabel;

        /// <summary>
        /// Reads a field that is declared below it. Field initializers run before any constructor
        /// body, so the list is already filled when this getter is first called.
        /// </summary>
        public virtual List<Color[]> RaindropColorTabel
        {
            get
            {
                return _raindropColorTabel;
            }
        }
        /// <summary>
        /// One palette of 28 colours built from the channel values 0, 80, 160 and 255.
        /// </summary>
        private List<Color[]> _raindropColorTabel = new List<Color[]>
        {
            new Color[]{
                Color.FromRgb(255, 0,  0), Color.FromRgb(255, 80,  0), Color.FromRgb(255, 160, 0),
                Color.FromRgb(255, 255, 0), Color.FromRgb(255, 0,  80),  Color.FromRgb(255, 0, 160),
                Color.FromRgb(255,  0,  255), Color.FromRgb(0,  255,  255),Color.FromRgb(0,  255, 160),
                Color.FromRgb(0,  255, 80), Color.FromRgb(80, 255,  0), Color.FromRgb(160, 255, 0),
                Color.FromRgb(80,  0,  255), Color.FromRgb(160, 0,  255),Color.FromRgb(0,  80,  255),
                Color.FromRgb(0,  160, 255), Color.FromRgb(80,  160, 255),Color.FromRgb(160, 80, 255),
                Color.FromRgb(80,  255,160), Color.FromRgb(160, 255, 80),Color.FromRgb(255, 160, 80),
                Color.FromRgb(255, 80, 160), Color.FromRgb(80, 160, 0), Color.FromRgb(160, 80, 0),
                Color.FromRgb(80, 0, 160), Color.FromRgb(160,  0,  80), Color.FromRgb(0, 160,  80),
                Color.FromRgb(0, 80, 160),
            },
        };
        /**********************************************************************
         *    s_diffusion_color_tabel = 渐变 色彩查找表
         *********************************************************************/
        private readonly Color[] _diffusionColorTable = new Color[]
        {
            Color.FromRgb(255, 0,  0), Color.FromRgb(255, 32,  0),
            Color.FromRgb(255, 64, 0), Color.FromRgb(255, 96,  0),
            Color.FromRgb(255, 128, 0),Color.FromRgb(255, 160, 0),
            Color.FromRgb(255, 192,   0),Color.FromRgb(255, 255,   0),
            Color.FromRgb(192, 255, 0), Color.FromRgb(160, 255, 0),
            Color.FromRgb(128, 255, 0), Color.FromRgb(96,  255, 0),
            Color.FromRgb(64,  255, 0),Color.FromRgb(32,  255, 0),
            Color.FromRgb(0,  255, 0), Color.FromRgb(0,  255, 32),
            Color.FromRgb(0,  255, 64), Color.FromRgb(0,  255, 96),
            Color.FromRgb(0,  255, 128), Color.FromRgb(0,  255, 160),
            Color.FromRgb(0,  255, 192), Color.FromRgb(0,  255, 255),
            Color.FromRgb(0,  192, 255), Color.FromRgb(0,  160, 255),
            Color.FromRgb(0,  128, 255), Color.FromRgb(0,  96,  255),
            Color.FromRgb(0,  64,  255), Color.FromRgb(0,  32,  255),
            Color.FromRgb(0,  0,  255), Color.FromRgb(32,  0,  255),
            Color.FromRgb(64,  0,  255), Color.FromRgb(96,  0,  255),
            Color.FromRgb(128, 0,  255), Color.FromRgb(160, 0,  255),
            Color.FromRgb(192, 0,  255), Color.FromRgb(255, 0,  255),
            Color.FromRgb(255, 0,  192)
        };
        /// <summary>
        /// Returns the 37-entry gradient above. Most neighbouring entries differ by 32 in one
        /// channel, for example green going 0, 32, ..., 192 and then 255 on the way from red to
        /// yellow.
        /// </summary>
        public virtual Color[] DiffusionColorTabel => _diffusionColorTable;
        /// <summary>
        /// A 20-by-2 table whose values range from 0 to 4. Row k equals row 19 minus k, so the
        /// table reads the same from either end.
        /// </summary>
        private readonly uint[,] _rainbowArray = new uint[,]
        {
            // 色相本来应该是0~359,因为RGB算法的特殊性,这里选取0~179
            {0,1}, {0,2}, {0,3}, {1,3}, {2,3},
            {2,4}, {2,3}, {1,3}, {1,3}, {1,3},
            {1,3}, {1,3}, {1,3}, {2,3}, {2,4},
            {2,3}, {1,3}, {0,3}, {0,2}, {0,1},
        };

        /// <summary>
        /// Virtual, so a subclass can supply a different table.
        /// </summary>
        public virtual uint[,] RainbowArray => _rainbowArray;
        /// <summary>
        /// Twelve values that climb from 0 to 5 and fall back, mirrored around the middle pair.
        /// </summary>
        private readonly uint[] _lightWaveArray = new uint[]
        {
            0, 1, 2, 3, 4, 5, 5, 4, 3, 2, 1, 0,
        };
        public virtual uint[] LightWaveArray => _lightWaveArray;
        #endregion
        #endregion

        #region 音频变量
        int _recordStopTime = 0;
        private static int s_raindropTempId;
        private System.Drawing.Bitmap _bmpCaptureResize;
        /// <summary>
        /// 音频感应最大值
        /// </summary>
        double _maxAudioData = 400.0f;
        /// <summary>
        /// 上一次的颜色
        /// </summary>
        byte[] _preLedEffect = new byte[256];
        /// <summary>
        /// 音频频谱数据
        /// </summary>
        double[] _audioDatas = new double[0];
        /// <summary>
        /// 突变规律值
        /// </summary>
        double _maxAudioDataValue = 10;
        /// <summary>
        /// 竖线指压数
        /// </summary>
        readonly int MAX_LINEFINGER_LED = 6;
        #endregion

        #region 音频参数
        /// <summary>
        /// 常减偏后*Arg
        /// </summary>
        const int VA1 = 20;
        const int VA2 = 150;
        /// <summary>
        /// Each read of this property constructs a new AudiovisualDataParam from 8, VA1 (20) and
        /// 0.85f. The parse methods read AudioParam on every row, so each row gets a new object
        /// with the same values.
        /// </summary>
        private AudiovisualDataParam _audioParam { get { return new AudiovisualDataParam(8, VA1, 0.85f); } }
        /// <summary>
        /// 视频条状灯数据时的 偏移、补偿、系数
        /// </summary>
        public virtual AudiovisualDataParam AudioParam { get { return _audioParam; } }
        #endregion
        /// <summary>
        /// The constructors only pass their arguments to TgDeviceBase. All the lighting tables in
        /// this class come from field initializers.
        /// </summary>
        public TgDevice() : base()
        {
        }
        public TgDevice(ushort vid, ushort pid) : base(vid, pid)
        {
        }
        /// <summary>
        /// 通过设备类型和路径构造
        /// </summary>
        /// <param name="vid"></param>
        /// <param name="pid"></param>
        /// <param name="deviceObject"></param>
        public TgDevice(ushort vid, ushort pid, object deviceObject) : base(vid, pid, deviceObject)
        {

        }
        /// <summary>
        /// Converts ledParam.ColorList to colours and picks one. An id at or past the end is reset
        /// to 0, so with three colours an id of 5 returns the first colour. An empty list gives a
        /// random colour from LedInterface.GetRandColor.
        /// </summary>
        protected static Color GetOneColorByProfile(ProfileLedParam ledParam, int id = 0)
        {
            Color color;
            var colorArr = LedInterface.DataToColorArray(ledParam.ColorList);
            if (colorArr.Count > 0)
            {
                if (id >= colorArr.Count) { id = 0; }
                color = colorArr[id];
            }
            else
                color = LedInterface.GetRandColor();
            return color;
        }
        /// <summary>
        /// 获取一个颜色
        /// 1配置文件中的颜色
        /// 2随机颜色
        /// </summary>
        /// <param name="ledParam"></param>
        /// <returns></returns>
        protected static Color GetOneColorByProfile(ProfileLedParam ledParam, ref int id)
        {
            Color color;
            var colorArr = LedInterface.DataToColorArray(ledParam.ColorList);
            if (colorArr.Count > 0)
            {
                if (id >= colorArr.Count) { id = 0; }
                color = colorArr[id];
                // Advancing the caller's id makes repeated calls cycle through the list. With
                // three colours and id starting at 0, the calls return entries 0, 1 and 2. The
                // fourth call finds id 3, resets it to 0, returns entry 0 and leaves id at 1. A
                // random pick leaves id unchanged.
                id++;
            }
            else
                color = LedInterface.GetRandColor();
            return color;
        }
        #region 配置
        #region 灯光设置
        /// <summary>
        /// Linear search for the region whose LedId matches. It returns that region's ID rather
        /// than the loop position, and callers use the result as an index into RegionList and
        /// LedParams, so each region's ID must equal its position. An unknown regionId returns 0
        /// and so addresses the first region.
        /// </summary>
        public int RegionIdToSelectedId(byte regionId)
        {
            int id = 0;
            for (int i = 0; i < RegionList.Count; i++)
            {
                if (RegionList[i].LedId == regionId)
                {
                    id = RegionList[i].ID;
                    break;
                }
            }
            return id;
        }
        /// <summary>
        /// Indexes RegionList directly. A selectedId outside 0 to Count minus 1 throws
        /// ArgumentOutOfRangeException from the List indexer.
        /// </summary>
        public byte SelectedIdToRegionId(int selectedId)
        {
            return RegionList[selectedId].LedId;
        }
        /// <summary>
        /// 设置部位灯效
        /// </summary>
        /// <param name="regionId">部位Id</param>
        /// <param name="effectId">特效Id</param>
        /// <param name="flag">阵列方式</param>
        /// <param name="speed">速度</param>
        /// <param name="colorList">颜色列表</param>
        public bool SetLedEffect(byte regionId, byte effectId, byte flag, byte speed, List<byte> colorList, bool setCmd = true)
        {
            int selectedId = RegionIdToSelectedId(regionId);
            byte id = effectId;
            // Effect ids of 128 or more are replaced by the default profile's effect for this
            // region before sending. The profile and the region still store the original effectId
            // (see below). For example, a call with 130 sends ProfileDefalut's effect but records
            // 130.
            if (id >= 128)
            {
                id = ProfileDefalut.LedParams[selectedId].ActiveEffect;
            }
            bool result = true;
            // When setCmd is false, nothing is sent and result stays true, so only the in-memory
            // profile, the backup and the region are updated.
            if (setCmd)
            {
                // For effect id 26 the flag is forced to 0 before sending. The profile below keeps
                // its old Flag for id 26, while RegionList still receives the flag value as it
                // stands at that point.
                if (id == 26) { flag = 0; }
                // The manual-set marker is raised before the HID write and stays raised even if
                // the write fails.
                IsManualSetLed = true;
                result = HidDevice.SetLedEffect(sel_profile, regionId, id, flag, speed, colorList);
            }
            if (result)
            {
                // param is the object held in CurrentProfile, so these assignments change the
                // current profile in place. The backup slot is then replaced with the result of
                // Clone.
                ProfileLedParam param = CurrentProfile.LedParams[selectedId];
                param.ActiveEffect = effectId;
                if (id != 26)
                    param.Flag = flag;
                param.Speed = speed;
                param.CopyColorList(colorList);

                CurrentProfileBackup.LedParams[selectedId] = this.Clone<ProfileLedParam>(param);
                // The disk backup is written under sel_profile_id, while the HID command above
                // used sel_profile.
                BackupHarddiskProfile(sel_profile_id, CurrentProfileBackup);

                // The region mirror receives the same values. Setting LedDynamic.LedTimer to 0
                // restarts that region's timer.
                RegionList[selectedId].ActiveEffect = effectId;
                RegionList[selectedId].Flag = flag;
                RegionList[selectedId].Speed = speed;
                RegionList[selectedId].CopyColorList(colorList);
                RegionList[selectedId].LedDynamic.LedTimer = 0;
            }
            return result;
        }
        /// <summary>
        /// 设置部位灯效
        /// </summary>
        /// <param name="regionId">部位Id</param>
        /// <param name="effectId">特效Id</param>
        /// <param name="flag">阵列方式</param>
        /// <param name="speed">速度</param>
        /// <param name="colorList">颜色列表</param>
        public bool SetLedEffect(byte regionId, byte effectId, byte flag, byte speed, List<byte> colorList, bool isRandow, bool setCmd = true)
        {
            return false;
        }
        /// <summary>
        /// 设置配置文件灯光
        /// </summary>
        /// <param name="selectedId">配置文件index id</param>
        /// <returns>true 成功</returns>
        public bool SetLedEffectByProfile(int selectedId)
        {
            // Walks the profile's LedParams in order and uses the running index i for
            // ProfileDefalut, RegionList and CurrentProfileBackup, so all four must line up by
            // position.
            ProfileBase profile = ObscProfiles[selectedId];
            bool sendSuccess = false;
            bool allSame = true;
            int i = 0;
            foreach (ProfileLedParam param in profile.LedParams)
            {
                byte type = param.ActiveEffect;
                // Effects of 128 or more are resolved through ProfileDefalut, as in SetLedEffect,
                // and param itself keeps the original value.
                if (type >= 128)
                {
                    type = ProfileDefalut.LedParams[i].ActiveEffect;
                }
                IsManualSetLed = true;
                // The region's Flag is updated before the send, whatever the send's outcome.
                RegionList[i].Flag = param.Flag;
                sendSuccess = HidDevice.SetLedEffect(ObscProfiles[selectedId].ProfileId, param.RegionId, type, param.Flag, param.Speed, param.ColorList);

                if (sendSuccess)
                {
                    // The backup slot is overwritten only after a successful send and only when it
                    // differs. allSame records whether any slot changed, so the disk write after
                    // the loop happens at most once.
                    if (!CurrentProfileBackup.LedParams[i].Compare(param))
                    {
                        CurrentProfileBackup.LedParams[i].Copy(param);
                        allSame = false;
                    }
                }
                i++;
            }
            if (!allSame)
            {
                BackupHarddiskProfile(selectedId, CurrentProfileBackup);
            }
            // Only the last region's send result is returned, and an empty LedParams list returns
            // false without writing anything.
            return sendSuccess;
        }

        #endregion

        #region 音频

        /// <summary>
        /// 设置音频可视化参数
        /// </summary>
        /// <param name="profile_sel">配置文件子键id</param>
        /// <param name="regionSelId">灯光子健id</param>
        /// <param name="asvMode">可视化模式</param>
        /// <param name="avsSyncedBg">可视化是否同步背景</param>
        public void SetAudiovisualizerParam(int profile_sel, int regionSelId, byte asvMode, bool avsSyncedBg)
        {
            // Both parameters are taken by reference from the live profile and its backup. The
            // mode and sync flag go into the live one, and the backup copies them only when it
            // differs, but the backup is written to disk on every call.
            ProfileLedParam profileLedParam = ObscProfiles[profile_sel].LedParams[regionSelId];
            ProfileLedParam profileLedBackup = ObscProfileBackup[profile_sel].LedParams[regionSelId];
            profileLedParam.AvsMode = asvMode;
            profileLedParam.IsAvsBgSynced = avsSyncedBg;
            if (!profileLedBackup.Compare(profileLedParam))
            {
                profileLedBackup.Copy(profileLedParam);
            }
            BackupHarddiskProfile(profile_sel, ObscProfileBackup[profile_sel]);
        }

        /// <summary>
        /// 解析频谱数据的条状视频灯
        /// </summary>
        /// <param name="datas"></param>
        /// <returns></returns>
        public virtual bool ParseKeyboardAudiovisualData(TgLedRegion region, double[] datas, Color[,] colors, Color[,] bgColors)
        {
            // For row j the value datas[dataCount - j - Offset] is divided by Count and Compense
            // is added, giving a bar length counted in columns from the right edge. With MatrixX
            // 10 and a bar of 3, columns 7, 8 and 9 (MatrixX - i = 3, 2, 1) take colors and the
            // rest take bgColors. The index stays inside the array only when dataCount is at least
            // MatrixY - 1 + Offset and Offset is at least 1.
            int dataCount = datas.Length;
            if (dataCount > 0)
            {
                for (int j = 0; j < region.MatrixY; j++)
                {
                    for (int i = 0; i < region.MatrixX; i++)
                    {
                        region.LedFramMatrix[i, j] = (region.MatrixX - i) <= (int)((datas[dataCount - j - AudioParam.Offset] / AudioParam.Count) + AudioParam.Compense) ? colors[i, j] : bgColors[i, j];
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// 解析频谱数据的条状视频灯
        /// </summary>
        /// <param name="datas"></param>
        /// <returns></returns>
        public virtual bool ParseKeyboardAudiovisualData_Side(TgLedRegion region, double[] datas, Color[,] colors, Color[,] bgColors)
        {
            int dataCount = datas.Length;
            // maxValue comes from FindMaxValue over the whole spectrum, so one bar height drives
            // every column of the side region.
            var maxValue = FindMaxValue(datas);

            // A Flag of 0 is replaced with the second profile region's Flag, or with 1 if that is
            // also 0. The value is written back to region.Flag, so it holds for later frames.
            if (region.Flag == 0)
            {
                region.Flag = (byte)(CurrentProfile.LedParams[1].Flag == 0 ? 1 : CurrentProfile.LedParams[1].Flag);
            }
            int barHeight = 0;
            if ((region.Flag == 1) || (region.Flag == 2))
            {
                // The bar height is the peak value relative to _maxAudioData, times the row count.
                // Example: a peak of 200 on 8 rows gives (int)(200 / 400 * 8) = 4. In Flag 1 the
                // rows at or above barHeight get background, and in Flag 2 the rows at or below
                // barHeight do. This writes into the caller's colors array.
                barHeight = (int)(maxValue / _maxAudioData * region.MatrixY);
                // A peak above _maxAudioData gives a bar taller than the matrix. For example, 600
                // on 8 rows gives 12, so in Flag 1 no row gets background and in Flag 2 every row
                // does.
                for (int i = 0; i < region.MatrixY; i++)
                {
                    for (int j = 0; j < region.MatrixX; j++)
                    {
                        if ((region.Flag == 1) && (barHeight <= i))
                            colors[j, i] = bgColors[j, i];
                        else if ((region.Flag == 2) && (barHeight >= i))
                            colors[j, i] = bgColors[j, i];
                    }
                }
            }
            else if (region.Flag == 7)
            {
                // Flag 7 grows symmetrically from the middle row. With 8 rows and a peak of 200,
                // barHeight = (int)(0.5 * 4) = 2, so rows at or below 2 and at or above 6 get
                // background and rows 3 to 5 stay lit.
                barHeight = (int)(maxValue / _maxAudioData * (region.MatrixY / 2));
                for (int i = 0; i < region.MatrixY; i++)
                {
                    for (int j = 0; j < region.MatrixX; j++)
                    {
                        if (i <= region.MatrixY / 2 - barHeight)
                            colors[j, i] = bgColors[j, i];
                        else if (i >= region.MatrixY / 2 + barHeight)
                            colors[j, i] = bgColors[j, i];
                    }
                }
            }
            // Flags other than 1, 2 and 7 leave colors as passed in, so the full foreground frame
            // is shown. An empty spectrum leaves LedFramMatrix unchanged.
            if (dataCount > 0)
            {
                for (int j = 0; j < region.MatrixY; j++)
                {
                    for (int i = 0; i < region.MatrixX; i++)
                    {
                        region.LedFramMatrix[i, j] = colors[i, j];
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// 解析频谱数据
        /// 条状视频灯
        /// </summary>
        /// <param name="datas"></param>
        /// <returns></returns>
        public virtual bool ParseMouseAudiovisualData(TgLedRegion region, double[] datas, Color[,] colors, Color[,] bgColors)
        {
            // Each row y is scaled by datas[y] / 50, capped at 1, and the method needs at least
            // MatrixY values.
            int dataCount = datas.Length;
            if (dataCount > 0)
            {
                for (int y = 0; y < region.MatrixY; y++)
                {
                    for (int x = 0; x < region.MatrixX; x++)
                    {
                        // Each channel is (foreground + background) times level, capped at 255.
                        // With datas[y] = 25 the level is 0.5, so an R of 200 and a background R
                        // of 100 give 150. With datas[y] = 100 the level is capped at 1 and the
                        // sum 300 becomes 255.
                        var level = datas[y] / 50.0;
                        level = level > 1d ? 1d : level;
                        // Setting R directly works because indexing a Color[,] element gives the
                        // array slot itself, not a copy of the struct.
                        region.LedFramMatrix[x, y].R = (byte)Math.Min(255d, colors[x, y].R * level + bgColors[x, y].R * level);
                        region.LedFramMatrix[x, y].G = (byte)Math.Min(255d, colors[x, y].G * level + bgColors[x, y].G * level);
                        region.LedFramMatrix[x, y].B = (byte)Math.Min(255d, colors[x, y].B * level + bgColors[x, y].B * level);
                        region.LedFramMatrix[x, y].A = 0xFF;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// 解析频谱数据
        /// 键盘部分灯效
        /// 光.呼吸
        /// </summary>
        /// <param name="datas"></param>
        /// <returns></returns>
        public virtual bool ParseKeyboardAudioBloomData(TgLedRegion region, double[] datas, Color[][,] colors, Color[,] bgColors)
        {
            // Each row's bar height picks one whole preset frame, which is copied over
            // LedFramMatrix as one flat row-major sequence. Because every row overwrites the
            // entire matrix, the last row with a bar height of 1 or more decides the output, and
            // rows below 1 leave the previous content.
            int dataCount = datas.Length;
            if (dataCount > 0)
            {
                for (int j = 0; j < region.MatrixY; j++)
                {
                    int barHeight = (int)((datas[dataCount - j - AudioParam.Offset] / AudioParam.Count) + AudioParam.Compense);
                    // Odd widths use three levels (colors[0] to colors[2]) and even widths use
                    // four, so an even-width region needs colors.Length to be at least 4. A bar
                    // height of 5 gives colors[2] on an odd width and colors[3] on an even width.
                    if (region.MatrixX % 2 != 0)
                    {
                        if (barHeight >= 1 && barHeight < 2)
                            Array.Copy(colors[0], region.LedFramMatrix, region.LedFramMatrix.Length);
                        else if (barHeight >= 2 && barHeight < 3)
                            Array.Copy(colors[1], region.LedFramMatrix, region.LedFramMatrix.Length);
                        else if (barHeight >= 3)
                            Array.Copy(colors[2], region.LedFramMatrix, region.LedFramMatrix.Length);
                    }
                    else
                    {
                        if (barHeight >= 1 && barHeight < 2)
                            Array.Copy(colors[0], region.LedFramMatrix, region.LedFramMatrix.Length);
                        else if (barHeight >= 2 && barHeight < 3)
                            Array.Copy(colors[1], region.LedFramMatrix, region.LedFramMatrix.Length);
                        else if (barHeight >= 3 && barHeight < 4)
                            Array.Copy(colors[2], region.LedFramMatrix, region.LedFramMatrix.Length);
                        else if (barHeight >= 4)
                            Array.Copy(colors[3], region.LedFramMatrix, region.LedFramMatrix.Length);
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// 解析频谱数据
        /// 键盘部分灯效
        /// 光的升腾
        /// </summary>
        /// <param name="datas"></param>
        /// <returns></returns>
        public virtual bool ParseKeyboardAudioRisingGlow(TgLedRegion region, double[] datas, Color[][,] colors, Color[,] bgColors)
        {
            int dataCount = datas.Length;
            if (dataCount > 0)
            {
                for (int j = 0; j < region.MatrixY; j++)
                {
                    // Works like the bloom mapping above: each row copies a whole preset frame, so
                    // the last row with a bar height of 1 or more wins.
                    int barHeight = (int)((datas[dataCount - j - AudioParam.Offset] / AudioParam.Count) + AudioParam.Compense);
                    // Odd widths use five levels (colors[0] to colors[4]) and even widths use six,
                    // so a bar height of 5 selects colors[4] for either width, and 6 selects
                    // colors[5] only when the width is even.
                    if (region.MatrixX % 2 != 0)
                    {
                        if (barHeight >= 1 && barHeight < 2)
                            Array.Copy(colors[0], region.LedFramMatrix, region.LedFramMatrix.Length);
                        else if (barHeight >= 2 && barHeight < 3)
                            Array.Copy(colors[1], region.LedFramMatrix, region.LedFramMatrix.Length);
                        else if (barHeight >= 3 && barHeight < 4)
                            Array.Copy(colors[2], region.LedFramMatrix, region.LedFramMatrix.Length);
                        else if (barHeight >= 4 && barHeight < 5)
                            Array.Copy(colors[3], region.LedFramMatrix, region.LedFramMatrix.Length);
                        else if (barHeight >= 5)
                            Array.Copy(colors[4], region.LedFramMatrix, region.LedFramMatrix.Length);
                    }
                    else
                    {
                        if (barHeight >= 1 && barHeight < 2)
                            Array.Copy(colors[0], region.LedFramMatrix, region.LedFramMatrix.Length);
                        else if (barHeight >= 2 && barHeight < 3)
                            Array.Copy(colors[1], region.LedFramMatrix, region.LedFramMatrix.Length);
                        else if (barHeight >= 3 && barHeight < 4)
                            Array.Copy(colors[2], region.LedFramMatrix, region.LedFramMatrix.Length);
                        else if (barHeight >= 4 && barHeight < 5)
                            Array.Copy(colors[3], region.LedFramMatrix, region.LedFramMatrix.Length);
                        else if (barHeight >= 5 && barHeight < 6)
                            Array.Copy(colors[4], region.LedFramMatrix, region.LedFramMatrix.Length);
                        else if (barHeight >= 6)
                            Array.Copy(colors[5], region.LedFramMatrix, region.LedFramMatrix.Length);
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// 解析频谱数据
        /// 键盘部分灯效
        /// 能量+扩散
        /// </summary>
        /// <param name="datas"></param>
        /// <returns></returns>
        public virtual bool ParseKeyboardAudioSiege(TgLedRegion region, double[] datas, Color[][,] colors, Color[,] bgColors)
        {
            int dataCount = datas.Length;
            if (dataCount > 0)
            {
                for (int j = 0; j < region.MatrixY; j++)
                {
                    // The width is not considered here. Bar heights from 1 to 5 pick colors[0] to
                    // colors[4], and anything from 6 up picks colors[5], so colors must hold six
                    // frames of LedFramMatrix's size. As in the methods above, the last row with a
                    // bar height of 1 or more decides the frame.
                    int barHeight = (int)((datas[dataCount - j - AudioParam.Offset] / AudioParam.Count) + AudioParam.Compense);
                    if (barHeight >= 1 && barHeight < 2)
                        Array.Copy(colors[0], region.LedFramMatrix, region.LedFramMatrix.Length);
                    else if (barHeight >= 2 && barHeight < 3)
                        Array.Copy(colors[1], region.LedFramMatrix, region.LedFramMatrix.Length);
                    else if (barHeight >= 3 && barHeight < 4)
                        Array.Copy(colors[2], region.LedFramMatrix, region.LedFramMatrix.Length);
                    else if (barHeight >= 4 && barHeight < 5)
                        Array.Copy(colors[3], region.LedFramMatrix, region.LedFramMatrix.Length);
                    else if (barHeight >= 5 && barHeight < 6)
                        Array.Copy(colors[4], region.LedFramMatrix, region.LedFramMatrix.Length);
                    else if (barHeight >= 6)
                        Array.Copy(colors[5], region.LedFramMatrix, region.LedFramMatrix.Length);
                }
            }
            return false;
        }

        /// <summary>
        /// 解析频谱数据
        /// 键盘部分灯效
        /// 场的扩张
        /// </summary>
        /// <param name="datas"></param>
        /// <returns></returns>
        public virtual bool ParseKeyboardAudioFieldExpand(TgLedRegion region, double[] datas, Color[][,] colors, Color[,] bgColors)
        {
            int dataCount = datas.Length;
            if (dataCount > 0)
            {
                for (int j = 0; j < region.MatrixY; j++)
                {
                    // Four levels regardless of width: a bar height of 4 or more picks colors[3],
                    // and a bar height below 1 copies nothing, so the previous frame stays.
                    int barHeight = (int)((datas[dataCount - j - AudioParam.Offset] / AudioParam.Count) + AudioParam.Compense);
                    if (barHeight >= 1 && barHeight < 2)
                        Array.Copy(colors[0], region.LedFramMatrix, region.LedFramMatrix.Length);
                    else if (barHeight >= 2 && barHeight < 3)
                        Array.Copy(colors[1], region.LedFramMatrix, region.LedFramMatrix.Length);
                    else if (barHeight >= 3 && barHeight < 4)
                        Array.Copy(colors[2], region.LedFramMatrix, region.LedFramMatrix.Length);
                    else if (barHeight >= 4)
                        Array.Copy(colors[3], region.LedFramMatrix, region.LedFramMatrix.Length);
                }
            }
            return false;
        }

        #endregion
        #endregion
        public bool SetLedBrigtness(byte profileId, byte ledId, byte level)
        {
            // The region index is looked up before the send, so an unknown ledId still sends to
            // the hardware but then updates region 0's entries.
            int selectedId = RegionIdToSelectedId(ledId);
            bool res = HidDevice.SetLedBrigtness(profileId, ledId, level);
            if (res)
            {
                // On success the live profile is changed in place, the backup slot is replaced
                // with its Clone and written under sel_profile_id, and the region mirror gets the
                // same level.
                ProfileLedParam param = CurrentProfile.LedParams[selectedId];
                param.Brightness = level;
                CurrentProfileBackup.LedParams[selectedId] = this.Clone<ProfileLedParam>(param);
                BackupHarddiskProfile(sel_profile_id, CurrentProfileBackup);
                RegionList[selectedId].Brightness = level;
            }
            return res;
        }

        /// <summary>
        /// 更新亮度配置文件
        /// </summary>
        /// <param name="profileId"></param>
        /// <param name="ledId"></param>
        /// <param name="level"></param>
        /// <returns></returns>
        public virtual bool SaveBrightnessParam(byte profileId, byte ledId, byte level)
        {
            // Nothing is sent to the device here. The selected profile in ObscProfiles is edited
            // in place, the backup slot gets a Clone of it, and the live profile object is the one
            // passed to BackupHarddiskProfile. The method returns true in every case.
            int selectedId = RegionIdToSelectedId(ledId);
            ProfileLedParam param = ObscProfiles[sel_profile_id].LedParams[selectedId];
            param.Brightness = level;
            ObscProfileBackup[sel_profile_id].LedParams[selectedId] = this.Clone<ProfileLedParam>(param);
            BackupHarddiskProfile(sel_profile_id, ObscProfiles[sel_profile_id]);
            return true;
        }

        /// <summary>
        /// Stores a Clone of param in the backup slot and writes the live selected profile to disk.
        /// It then restarts the region's LedTimer from 0.
        /// </summary>
        public virtual bool SaveCustomLed(ProfileLedParam param)
        {
            //保存
            int selectedId = RegionIdToSelectedId(param.RegionId);
            ObscProfileBackup[sel_profile_id].LedParams[selectedId] = this.Clone<ProfileLedParam>(param);
            BackupHarddiskProfile(sel_profile_id, ObscProfiles[sel_profile_id]);
            RegionList[selectedId].LedDynamic.LedTimer = 0;
            return true;
        }

        #region 自定义
        /// <summary>
        /// A settable delegate of type VirtualLedEffectFrame that the shown code never invokes.
        /// </summary>
        public VirtualLedEffectFrame VirtualLedEffectFrameFunc { get; set; } 
        /// <summary>
        /// Does nothing in this class. Subclasses can override it.
        /// </summary>
        public virtual void SetVirtualLedEffectFrame(int regionId, object obj)
        {

        }
        /// <summary>
        /// Plain wrappers around _imgMask, _imgLedOff and _imgSideMask with no checks. The images
        /// are null until assigned.
        /// </summary>
        public BitmapImage ImgMask
        {
            get
            {
                return _imgMask;
            }
            set
            {
                _imgMask = value;
            }
        }
        public BitmapImage ImgLedOff
        {
            get
            {
                return _imgLedOff;
            }
            set
            {
                _imgLedOff = value;
            }
        }
        public BitmapImage ImgSideMask
        {
            get
            {
                return _imgSideMask;
            }
            set
            {
                _imgSideMask = value;
            }
        }
        /// <summary>
        /// Auto-properties that start as null.
        /// </summary>
        public BitmapImage ImgSideLedOff { get; set; } = null;
        /// <summary>
        /// 预留灯
        /// </summary>
        public BitmapImage ImgReserved { get; set; } = null;
        #endregion

        #region 区域灯
        /// <summary>
        /// 获取led部件列表，一般情况下只有主部位，剩下的由存在的部位补充
        /// </summary>
        public List<TgLedRegion> RegionList { get { return _regionList; } set { _regionList = value; } }
        /// <summary>
        /// Virtual, with a setter that replaces the whole list, so a subclass or caller can supply
        /// different region types.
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
        /// <summary>
        /// 主要led部位，默认第一个
        /// </summary>
        public TgLedRegion MainRegion { get { return RegionList[0]; } }
        /// <summary>
        /// Virtual. A subclass can supply names for more regions.
        /// </summary>
        public virtual int[] RegionNameLangId => _regionNameLangId;
        /// <summary>
        /// 灯光矩阵模板文件，用xcode工具导出
        /// </summary>
        public virtual List<string[,]> LedPathData { get; } = null;
        /// <summary>
        /// 灯光侧面矩阵模板文件，用xcode工具导出
        /// </summary>
        public virtual List<string[,]> LedPathDataSide { get; } = null;
        /// <summary>
        /// This property and the ones below that are initialized to null stay null unless a
        /// subclass overrides them, so readers must allow for null.
        /// </summary>
        public virtual List<Effect> PathEffect { get; } = null;
        /// <summary>
        /// 特效灯效排序
        /// 用于设置灯光特效
        /// </summary>
        public virtual List<byte[]> LedEffectOrder { get; } = null;
        /// <summary>
        /// Avs特效排序
        /// </summary>
        public virtual LedEffectIndex[] AvsEffect { get; } = null;
        /// <summary>
        /// 可供选择的亮度等级（后续亮度从高到低）
        /// </summary>
        public virtual byte[] BrightnessLevel { get { return _brightnessLevel; } }
        /// <summary>
        /// 固定颜色
        /// </summary>
        public virtual List<Color> LedColor { get { return _ledColor; } }
        /// <summary>
        /// Both return the shared readonly lists directly, so callers can still change the arrays
        /// inside them.
        /// </summary>
        public virtual List<byte[]> WaveLevelList => _waveLevelList;
        public virtual List<byte[]> WaterfalllList => _waterfallList;
        /// <summary>
        /// Virtual and null in this class.
        /// </summary>
        public virtual int[] LapMatrix { get; } = null;

        /// <summary>
        /// A public Random created once per device instance and shared by any caller that uses it.
        /// </summary>
        public Random rd = new Random();
        #endregion
    }
}
