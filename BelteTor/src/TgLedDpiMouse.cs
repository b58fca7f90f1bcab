/*
 * Reads and drives a mouse with DPI settings and LED regions through hidDevice. GetHardWare
 * queries button ids, sensor attributes and LED regions from the device, and CopyHardWare copies
 * them from another instance instead. GetMemorryProfiles reads each stored profile's name,
 * buttons, DPI and lighting. The Set methods send effect and brightness changes and, on success,
 * copy them into the cached and backup profiles. The frame buffer ledFramMatrix is sized from the
 * active region's matrix and shared by InitLedDynamicParam, TurnLedOff and SetMatrixPureColor, so
 * one of the hardware methods must run first. The rest of the file declares per-effect animation
 * state, a key-drawing struct and the enums for buttons, functions, events and key values.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Windows.Media;


namespace BelteTor
{
    /// <summary>
    /// Adds LED region handling to TgMouse. The description it holds (button ids, sensorParam,
    /// regionIdList and regionList) must be filled by GetHardWare or CopyHardWare before the LED
    /// methods that index ledFramMatrix are used.
    /// </summary>
    public class TgLedDpiMouse : TgMouse
    {
        public TgLedDpiMouse() : base() { }
        /// <summary>
        /// Sets the front and side picture sizes to 450 by 450; the parameterless constructor
        /// leaves them as the base class sets them.
        /// </summary>
        public TgLedDpiMouse(Object obj)
            : base(obj)
        {
            picWidthFront = 450;
            picHeightFront = 450;
            picWidthSide = 450;
            picHeightSide = 450;
        }

        /// <summary>
        /// Reads the device description in a fixed order: buttons, sensor attributes, sensor Fn
        /// mode, then LED regions. It returns false at the first step that fails, and later state
        /// is left untouched.
        /// </summary>
        public override bool GetHardWare()
        {
            bool bRes = false;
            Array.Clear(KeyButtonIdList, 0, KeyButtonIdList.Length);
            int nts = 0;
            // Polls up to five times until the device reports at least one button id, sleeping 20
            // ms after every attempt including a successful one, so the worst case is about 100
            // ms.
            do
            {
                KeyButtonCount = hidDevice.Get_Button_Id_List(ref KeyButtonIdList, 256);
                nts++;
                Thread.Sleep(20);
            } while (KeyButtonCount <= 0 && nts < 5);

            bRes = (0 != KeyButtonCount);
            if (false == bRes)
                return bRes;

            // One call fills the sensor id, mode, maximum DPI, DPI step and lifted support into
            // sensorParam.
            bRes = hidDevice.Get_Sensor_Attri(ref sensorParam.Id, ref sensorParam.modeId,
                ref sensorParam.maxDpi, ref sensorParam.stepDpi, ref sensorParam.supportLifted);
            if (false == bRes)
                return bRes;

            bRes = hidDevice.Get_Sensor_Fn_Mode(ref sensorParam.FnMode);
            if (false == bRes)
                return bRes;

            // Runs only after both sensor reads above have filled sensorParam.
            SetSensorSupportLifted();

            // A fresh 256-byte buffer, polled with the same five tries and 20 ms sleeps as the
            // button list.
            regionIdList = new byte[256];
            nts = 0;
            do
            {
                regionIdCount = hidDevice.Get_LED_Id_List(ref regionIdList, regionIdList.Length);
                nts++;
                Thread.Sleep(20);
            } while (regionIdCount <= 0 && nts < 5);

            bRes = (0 != regionIdCount);
            if (false == bRes)
                return bRes;

            regionList.Clear();
            // A region whose attributes cannot be read is skipped, so regionList can hold fewer
            // entries than regionIdCount while regionIdList still keeps every id.
            for (int i = 0; i < regionIdCount; ++i)
            {
                TgLedRegion region = new TgLedRegion();
                region.regionId = regionIdList[i];
                bRes = hidDevice.Get_Led_Attri(region.regionId, ref region.type,
                    ref region.fps, ref region.matrixX, ref region.matrixY, ref region.effectList);
                if (bRes)
                {
                    // Effect ids 20 and 21 are added locally to each region's list. SetLedEffect
                    // and SetLedEffectByProfile replace any id of 20 or more with the default
                    // profile's effect before writing to the device.
                    region.effectList.Add((byte)20);
                    region.effectList.Add((byte)21);
                    regionList.Add(region);
                }
            }
            // bRes holds the result of the last region read only. If that read failed, the method
            // returns false even when earlier regions were added; a zero region count has already
            // returned above.
            if (bRes)
            {
                // One row of matrixX * matrixY colours, for example 12 cells for a 4 by 3 matrix;
                // every frame method here indexes row 0 only.
                ledFramMatrix = new Color[1, activeRegion.matrixX * activeRegion.matrixY];
            }
            else if (false == bRes)
                return bRes;

            // Reached only when every earlier step succeeded.
            InitButtonLabelPosition();

            return bRes;
        }

        /// <summary>
        /// Fills this instance from another TgLedDpiMouse without talking to the device. It returns
        /// false for a source of another type, one with no buttons, or an LED source with no
        /// regions; otherwise it returns true, also when isLedDevice is false and no LED data is
        /// copied.
        /// </summary>
        public override bool CopyHardWare(DeviceBase deviceSrc)
        {
            TgLedDpiMouse m = deviceSrc as TgLedDpiMouse;
            if (m == null)
                return false;

            KeyButtonCount = m.KeyButtonCount;
            if (KeyButtonCount == 0)
                return false;

            Array.Clear(KeyButtonIdList, 0, KeyButtonIdList.Length);
            // The list is zeroed first, so no stale ids remain past the KeyButtonCount bytes
            // copied from the source.
            Buffer.BlockCopy(m.KeyButtonIdList, 0, KeyButtonIdList, 0, (int)KeyButtonCount);

            sensorParam = Clone(m.sensorParam);
            SetSensorSupportLifted();

            bool bRes = false;
            // A zero region count returns false after the button and sensor data have already been
            // overwritten.
            if (isLedDevice)
            {
                regionIdCount = m.regionIdCount;
                bRes = 0 != regionIdCount;
                if (false == bRes)
                    return bRes;

                regionIdList = new byte[256];
                Buffer.BlockCopy(m.regionIdList, 0, regionIdList, 0, (int)regionIdCount);
                regionList = Clone(m.regionList);

                // Allocated anew rather than copied, so every cell starts as the default all-zero
                // Color.
                ledFramMatrix = new Color[1, activeRegion.matrixX * activeRegion.matrixY];
            }

            InitButtonLabelPosition();

            return true;
        }

        /// <summary>
        /// Rebuilds the list with one entry per id in regionIdList, reading each region's effect
        /// and brightness for the given profile. An entry is added even when a read fails and then
        /// keeps whatever defaults ProfileLedParam gives it.
        /// </summary>
        public void GetLedParam(byte profileId, ref List<ProfileLedParam> _lisLedParam)
        {
            _lisLedParam.Clear();
            for (int i = 0; i < regionIdCount; ++i)
            {
                ProfileLedParam ledParam = new ProfileLedParam();
                ledParam.regionId = regionIdList[i];
                bool bRes = hidDevice.Get_Led_Effect(profileId, ledParam.regionId,
                    ref ledParam.activeEffect, ref ledParam.flag, ref ledParam.speed, ref ledParam.colorList);
                if (bRes)
                {
                    // An empty colour list from the device marks the effect as random;
                    // SetLedEffectByProfile follows the same rule when it empties the list before
                    // writing.
                    if (ledParam.colorList.Count == 0)
                        ledParam.isRandom = true;
                    else
                        ledParam.isRandom = false;
                }

                // Read whether or not the effect read succeeded; its result is not checked.
                hidDevice.Get_Led_Brigtness(profileId, ledParam.regionId, ref ledParam.brightness);

                _lisLedParam.Add(ledParam);
            }
        }

        public override void GetMemorryProfiles(out ObservableCollection<ProfileBase> memProfiles)
        {
            // A new collection is always returned, empty when the device reports no profile ids.
            memProfiles = new ObservableCollection<ProfileBase>();

            byte[] obscIds = new byte[256];
            uint obscCount = hidDevice.Get_Profile_Id_List(ref obscIds, 256);
            if (0 == obscCount)
                return;

            for (int i = 0; i < obscCount; ++i)
            {
                // nameCount is the number of bytes the device filled, and it is passed straight to
                // the decoder.
                byte[] nameBytes = new byte[121];
                uint nameCount = hidDevice.Get_Profile_Name(obscIds[i], ref nameBytes, (byte)nameBytes.Length);
                string name = "";
                if (nameCount > 0)
                {
                    // If the first byte is zero the UTF-16 text is read as big-endian.
                    if (nameBytes[0] != 0)
                        name = Encoding.Unicode.GetString(nameBytes, 0, (int)nameCount);
                    else
                        name = Encoding.BigEndianUnicode.GetString(nameBytes, 0, (int)nameCount);
                }
                // Falls back to the device id, so profile id 3 with no name becomes Profile 3.
                if ("" == name)
                    name = String.Format("Profile {0}", obscIds[i]);

                // Passes both the loop index and the device id, which differ when the ids are not
                // 0, 1, 2 and so on.
                TgMouseProfile profile = NewProfile(i, obscIds[i], name, true) as TgMouseProfile;

                // A failed button read stops the whole scan: profiles already added are kept, but
                // the current one and any later ones are not.
                if (false == GetButtonFunctionParamList(KeyButtonCount, KeyButtonIdList,
                    obscIds[i], ref profile.buttonsParam, ref profile.fnButtonsParam))
                {
                    return;
                }

                // The DPI and LED reads are not checked, so the profile is added even if they
                // fail.
                GetDpiParam(obscIds[i], sensorParam.Id, ref profile.dpiParam.activeStage, ref profile.dpiParam.dpiList,
                    ref profile.dpiParam.speed, ref profile.dpiParam.rate);

                GetLedParam(obscIds[i], ref profile.ledParam);

                memProfiles.Add(profile);
            }
        }

        /// <summary>
        /// Writes an effect to the region of the selected profile's active LED parameter and
        /// returns false when there is no hidDevice. On success it updates the cached profile, its
        /// in-memory backup and the copy saved by BackupHarddiskProfile.
        /// </summary>
        public override bool SetLedEffect(byte efx_id, byte flag, byte speed, List<byte> color_list)
        {
            bool result = false;

            if (hidDevice != null)
            {
                byte efx = efx_id;
                // Ids of 20 or more, such as the locally added 20 and 21, are sent as the default
                // profile's active effect.
                if (efx >= 20) efx = profileDefalut.activeLedParam.activeEffect;

                result = hidDevice.Set_Led_Effect(sel_profile,
                    obscProfiles[sel_profile_id].activeLedParam.regionId, efx, flag, speed, color_list);

                if (result)
                {
                    var ledParam = obscProfiles[sel_profile_id].activeLedParam;
                    // The cache stores the requested efx_id, not the substitute: asking for 21
                    // sends the default effect but leaves 21 as activeEffect.
                    ledParam.activeEffect = efx_id;
                    ledParam.flag = flag;
                    ledParam.speed = speed;
                    ledParam.CopyColorList(color_list);

                    // The backup gets a Clone of the updated cache and is then saved with it.
                    obscProfileBackup[sel_profile_id].activeLedParam = Clone(ledParam);
                    BackupHarddiskProfile(sel_profile_id, obscProfiles[sel_profile_id]);
                }
            }

            return result;
        }

        /// <summary>
        /// Writes a full ProfileLedParam to any profile. Unlike SetLedEffect, it updates only
        /// CurrentProfileBackup, not obscProfiles, and does not call BackupHarddiskProfile.
        /// </summary>
        public override bool SetLedEffectByProfile(byte profileId, ProfileLedParam ledParam)
        {
            bool result = false;

            if (hidDevice != null)
            {
                // For a random effect on a multi-colour device, the caller's colour list is
                // emptied in place, so the device receives no colours.
                if (ledParam.isRandom && isLedMulti)
                {
                    ledParam.colorList.Clear();
                }

                byte efx = ledParam.activeEffect;
                if (efx >= 20)
                    efx = profileDefalut.activeLedParam.activeEffect;

                result = hidDevice.Set_Led_Effect(profileId, ledParam.regionId, efx,
                    ledParam.flag, ledParam.speed, ledParam.colorList);

                // CurrentProfileBackup is updated whichever profileId was written, and only when
                // its values differ.
                if (result && false == CurrentProfileBackup.activeLedParam.Compare(ledParam))
                {
                    CurrentProfileBackup.activeLedParam.Copy(ledParam);
                }
            }

            return result;
        }

        /// <summary>
        /// Resets all animation state in ledDynamic and blanks the frame buffer. ledFramMatrix and
        /// activeRegion must already be set up by GetHardWare or CopyHardWare, because the loops
        /// index up to matrixX * matrixY.
        /// </summary>
        public void InitLedDynamicParam()
        {
            ledDynamic.customColors.Clear();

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

            // Rebuilt with the current matrix size so that its id order matches the region; the
            // running light and the lap both start at id 0 with a count of 10.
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

            // Marks all 255 key slots as released.
            for (int i = 0; i < 255; ++i)
            {
                ledDynamic.keyDown[i] = (byte)HID_KEY_VALUE.NA_BREAK;
            }

            for (int m = 0; m < activeRegion.matrixX * activeRegion.matrixY; m++)
            {
                ledFramMatrix[0, m] = Color.FromRgb(0, 0, 0);
            }

            // Creates one reactive and one raindrop state for each matrix cell.
            ledDynamic.InitReactiveParam(activeRegion.matrixX, activeRegion.matrixY);
        }

        /// <summary>
        /// Dims every cell by offset on each channel, clamped at zero, then sends the frame. Called
        /// repeatedly, it fades the region out and returns true once every cell is black; for
        /// example, R 30 with offset 16 becomes 14, then 0 on the next call.
        /// </summary>
        public override bool TurnLedOff(byte offset)
        {
            bool ledOFF = true;
            for (int m = 0; m < activeRegion.matrixX * activeRegion.matrixY; m++)
            {
                int vs = ledFramMatrix[0, m].R - offset;
                if (vs < 0)
                {
                    vs = 0;
                }
                ledFramMatrix[0, m].R = (byte)vs;

                vs = ledFramMatrix[0, m].G - offset;
                if (vs < 0)
                {
                    vs = 0;
                }
                ledFramMatrix[0, m].G = (byte)vs;

                vs = ledFramMatrix[0, m].B - offset;
                if (vs < 0)
                {
                    vs = 0;
                }
                ledFramMatrix[0, m].B = (byte)vs;

                ledOFF &= (ledFramMatrix[0, m].R == 0 && ledFramMatrix[0, m].G == 0 && ledFramMatrix[0, m].B == 0);
            }

            // The frame is sent on every call, even when already black; the cell count is passed
            // as a byte, so it is exact only up to 255 cells.
            hidDevice.Set_Led_Frame(obscProfiles[sel_profile_id].activeLedParam.regionId,
                ledFramMatrix, 0x01, (byte)(activeRegion.matrixX * activeRegion.matrixY));
            return ledOFF;
        }

        /// <summary>
        /// Only fills the frame buffer; nothing is sent to the device here.
        /// </summary>
        public override void SetMatrixPureColor(Color color)
        {
            for (int i = 0; i < activeRegion.matrixX * activeRegion.matrixY; i++)
            {
                ledFramMatrix[0, i] = color;
            }
        }

        /// <summary>
        /// Writes the brightness for the given profile and LED ids. On success it updates the
        /// cached and backed-up parameter of the selected profile, whichever profile_id was passed.
        /// </summary>
        public override bool SetLedBrigtness(byte profile_id, byte led_id, byte level)
        {
            bool result = false;
            if (hidDevice != null)
            {
                result = hidDevice.Set_Led_Brigtness(profile_id, led_id, level);
                if (result)
                {
                    var ledParam = obscProfiles[sel_profile_id].activeLedParam;
                    ledParam.brightness = level;

                    obscProfileBackup[sel_profile_id].activeLedParam = Clone(ledParam);
                    BackupHarddiskProfile(sel_profile_id, obscProfiles[sel_profile_id]);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the effect after activeEffect in the active region's list, with the first entry
        /// of 18 removed. It wraps to the first entry, and an unknown effect also gives the first.
        /// For [1, 2, 5, 20, 21], 5 gives 20 and 21 gives 1. An empty list throws
        /// IndexOutOfRangeException.
        /// </summary>
        public byte NextLedEffect(byte activeEffect)
        {
            List<byte> list = new List<byte>(activeRegion.effectList);
            list.Remove((byte)18);
            byte[] effectList = list.ToArray();

            byte selId = 0;
            foreach (var item in effectList)
            {
                // selId counts up to and including the match, so it ends at the match's index plus
                // one.
                selId++;
                if (activeEffect == item) break;
            }
            if (selId >= effectList.Length)
                selId = 0;

            return effectList[selId];
        }
    }

    /// <summary>
    /// RUNNINGLIGHT effect parama.
    /// </summary>
    public class EFFECT_RUNNINGLIGHT_PARAM
    {
        public int firstId = 0;
        public int count;
        public Color color;
        public List<int> ids = null;

        /// <summary>
        /// Lists the x * y cell indices in snake order: even columns j run upward from j * y and
        /// odd columns run back down. For x = 3 and y = 4 this gives 0 1 2 3, 7 6 5 4, 8 9 10 11.
        /// </summary>
        public EFFECT_RUNNINGLIGHT_PARAM(int x, int y)
        {
            ids = new List<int>(x * y);
            for (int j = 0; j < (x); j++)
            {
                if ((j % 2) == 0)
                {
                    for (int i = 0; i < (y); i++)
                    {
                        ids.Add(j * y + i);
                    }
                }
                else
                {
                    for (int i = 0; i < (y); i++)
                    {
                        ids.Add((j + 1) * y - i - 1);
                    }
                }
            }
        }
    }

    /// <summary>
    /// LAP effect parama.
    /// </summary>
    public class EFFECT_LAP_PARAM
    {
        public int firstId = 0;
        public int count;
        public Color color;
        public List<int> ids = null;

        public EFFECT_LAP_PARAM()
        {
        }

        /// <summary>
        /// Replaces ids with a copy of the given order; ids stays null until this is called.
        /// </summary>
        public void SetLapMatrix(int[] matrix)
        {
            ids = new List<int>();
            foreach (var i in matrix)
            {
                ids.Add(i);
            }
        }
    }

    /// <summary>
    /// STARLIT effect parama.
    /// </summary>
    public class EFFECT_STARLIT_PARAM
    {
        /// <summary>
        /// One instance per star, holding its own cell position, timing, opacity limit and colour.
        /// </summary>
        public int step = 0;
        public int row = 0;
        public int col = 0;
        public double interval;
        public double maxOpacity;
        public double opacity = 0.0;
        public Color color;

        public EFFECT_STARLIT_PARAM(int _row, int _col, double _interval, double _maxOpacity, Color _color)
        {
            step = 0;
            opacity = 0.0;
            row = _row;
            col = _col;
            interval = _interval;
            maxOpacity = _maxOpacity;
            color = _color;
        }
    }

    /// <summary>
    /// REACTIVE effect parama.
    /// </summary>
    public class EFFECT_REACTIVE_PARAM
    {
        /// <summary>
        /// Set to -1 rather than 0 in each new instance; the raindrop state does the same.
        /// </summary>
        public int step;
        public double opacity;
        public Color color;

        public EFFECT_REACTIVE_PARAM()
        {
            step = -1;
            opacity = 0.0;
            color = Color.FromRgb(0x00, 0x00, 0x00);
        }
    }

    /// <summary>
    /// DIFFUSION effect parama.
    /// </summary>
    public class EFFECT_DIFFUSION_PARAM
    {
        public int timer;
        public int offset;
        public int colorId;

        public EFFECT_DIFFUSION_PARAM()
        {

        }
    }

    /// <summary>
    /// RAINDROP effect parama.
    /// </summary>
    public class EFFECT_RAINDROP_PARAM
    {
        public int step;
        public int timer;
        public int offset;
        public int colorId;
        public double opacity;

        /// <summary>
        /// Only step and colorId are set; timer, offset and opacity keep their zero defaults.
        /// </summary>
        public EFFECT_RAINDROP_PARAM()
        {
            step = -1;
            colorId = 0;
        }
    }

    /// <summary>
    /// Holds the running animation state for every effect at once. InitLedDynamicParam resets it,
    /// and InitReactiveParam sizes the per-cell lists.
    /// </summary>
    public class LedDynamicParam
    {
        public int timeCount;
        public int timer;
        public EFFECT_STATIC_PARAM _static;
        public EFFECT_BREATHING_PARAM breathing;
        public EFFECT_WAVE_PARAM wave;
        public EFFECT_NEON_PARAM neon;
        public EFFECT_RUNNINGLIGHT_PARAM runinglight;
        public EFFECT_DIFFUSION_PARAM diffusion;
        public EFFECT_LAP_PARAM lap;
        public EFFECT_AUDIO_VISUALIZER_PARAM audiovisualizer;

        /// <summary>
        /// The key press state.
        /// </summary>
        public byte[] keyDown = new byte[255];

        public List<EFFECT_REACTIVE_PARAM> reactive = new List<EFFECT_REACTIVE_PARAM>();
        public List<EFFECT_RAINDROP_PARAM> raindrop = new List<EFFECT_RAINDROP_PARAM>();
        public List<EFFECT_STARLIT_PARAM> starlit = new List<EFFECT_STARLIT_PARAM>();

        public List<Color> customColors = new List<Color>();

        public LedDynamicParam()
        {

        }

        /// <summary>
        /// Clears both lists, then adds one reactive and one raindrop entry per cell, for example
        /// 12 each for a 4 by 3 matrix.
        /// </summary>
        public void InitReactiveParam(int x, int y)
        {
            reactive.Clear();
            for (int i = 0; i < ((x) * (y)); ++i)
            {
                EFFECT_REACTIVE_PARAM p = new EFFECT_REACTIVE_PARAM();
                reactive.Add(p);
            }
            raindrop.Clear();
            for (int i = 0; i < ((x) * (y)); ++i)
            {
                EFFECT_RAINDROP_PARAM p = new EFFECT_RAINDROP_PARAM();
                raindrop.Add(p);
            }
        }

        /// <summary>
        /// Leaves exactly one reactive entry and does not touch raindrop.
        /// </summary>
        public void InitReactiveParam()
        {
            reactive.Clear();
            EFFECT_REACTIVE_PARAM p = new EFFECT_REACTIVE_PARAM();
            reactive.Add(p);
        }

        /// <summary>
        /// Ten colours, some with alpha below 0xff; LOOP_COLOR_STEP also has ten entries, and
        /// InitLedDynamicParam starts neon at entry 0.
        /// </summary>
        public static Color[] LOOP_COLOR = {
                        Color.FromArgb(0xef, 0xff, 0x10, 0x10),Color.FromArgb(0xdf, 0xff, 0x80, 0),Color.FromArgb(0xd7, 0xef, 0xff, 0),Color.FromArgb(0xd7, 0xdf, 0xff, 0),
                        Color.FromArgb(0xcf, 0x00, 0xff, 0),Color.FromArgb(0xcf, 0x00, 0xff, 0),Color.FromArgb(0xdf, 0x00, 0xff, 0xff),Color.FromArgb(0xff, 0x18, 0x58, 0xff),
                        Color.FromArgb(0xff, 0xc0, 0x38, 0xff),Color.FromArgb(0xff, 0xff, 0x18, 0xff) };

        /// <summary>
        /// Six fully opaque colours.
        /// </summary>
        public static Color[] DIFFUSION_COLOR = {
                        Color.FromArgb(0xff, 0xff, 0x00, 0x00),Color.FromArgb(0xff, 0xff, 0x40, 0x00),Color.FromArgb(0xff, 0xef, 0xff, 0x00),
                        Color.FromArgb(0xff, 0x00, 0xff, 0x00),Color.FromArgb(0xff, 0x00, 0xff, 0xff),Color.FromArgb(0xff, 0x18, 0x58, 0xff) };

        /// <summary>
        /// Twenty-eight colours; FromRgb makes each one fully opaque.
        /// </summary>
        public static Color[] RAINDROP_COLOR = {
                                                Color.FromRgb(255, 0,   0),   Color.FromRgb(255, 80,  0),   Color.FromRgb(255, 160, 0),   Color.FromRgb(255, 255, 0),
                                                Color.FromRgb(255, 0,   80),  Color.FromRgb(255, 0,   160), Color.FromRgb(255, 0,   255), Color.FromRgb(0,   255, 255),
                                                Color.FromRgb(0,   255, 160), Color.FromRgb(0,   255, 80),  Color.FromRgb(80,  255, 0),   Color.FromRgb(160 ,255, 0),
                                                Color.FromRgb(80,  0,   255), Color.FromRgb(160, 0,   255), Color.FromRgb(0,   80,  255), Color.FromRgb(0,   160, 255),
                                                Color.FromRgb(80,  160, 255), Color.FromRgb(160, 80 , 255), Color.FromRgb(80,  255, 160), Color.FromRgb(160 ,255, 80),
                                                Color.FromRgb(255, 160, 80),  Color.FromRgb(255, 80,  160), Color.FromRgb(80,  160, 0),   Color.FromRgb(160, 80 , 0),
                                                Color.FromRgb(80 , 0,   160), Color.FromRgb(160, 0,   80),  Color.FromRgb(0,   160, 80),  Color.FromRgb(0,   80,  160) };

        public static int[] LOOP_COLOR_STEP = {17, 15, 10, 10, 10, 5, 17, 20, 34, 10};
    }

    public struct LIST_KEY_UINT
    {
        public Byte id;
        public Byte value;
        public String str;
        public System.Windows.Media.PointCollection pts;
        public String pathData;
        /// <summary>
        /// Copies the point arguments into a new PointCollection and leaves pathData empty; the
        /// second constructor does the same but stores the given path string.
        /// </summary>
        public LIST_KEY_UINT(Byte _id, Byte _value, String _str, params System.Windows.Point[] _pts)
        {
            id = _id;
            value = _value;
            str = _str;
            pathData = "";
            pts = new System.Windows.Media.PointCollection();
            foreach (System.Windows.Point pt in _pts)
            {
                pts.Add(pt);
            }
        }

        public LIST_KEY_UINT(Byte _id, Byte _value, String _str, String _pathData, params System.Windows.Point[] _pts)
        {
            id = _id;
            value = _value;
            str = _str;
            pathData = _pathData;
            pts = new System.Windows.Media.PointCollection();
            foreach (System.Windows.Point pt in _pts)
            {
                pts.Add(pt);
            }
        }
    }

    /// <summary>
    /// Each button has separate down and up bits, so values combine: LeftButtonDown |
    /// RightButtonDown is 5.
    /// </summary>
    [Flags]
    public enum BUTTON_FLAGS
    {
        None = 0,
        LeftButtonDown = 1,
        LeftButtonUp = 1 << 1,
        RightButtonDown = 1 << 2,
        RightButtonUp = 1 << 3,
        MiddleButtonDown = 1 << 4,
        MiddleButtonUp = 1 << 5,
        Button4Down = 1 << 6,
        Button4Up = 1 << 7,
        Button5Down = 1 << 8,
        Button5Up = 1 << 9,
        MouseWheel = 1 << 10,
        MouseHorizontalWheel = 1 << 11,
    }

    /// <summary>
    /// Implicit values run 1 to 15 from leftButton to bottomButton and 16 to 19 for the cursor
    /// keys, then jump to 0x20 and 0x30.
    /// </summary>
    public enum BUTTON_ID
    {
        none = 0,
        leftButton,
        rightButton,
        middleButton,
        backwardL,
        forwardL,
        backwardR,
        forwardR,
        dpiDown,
        dpiUp,
        scrollUp,
        scrollDown,
        scrollLeft,
        scrollRight,
        fnFunction,
        bottomButton,
        /// <summary>
        /// Special operation keys: cursor up/down/left/right
        /// </summary>
        cursor_left,
        cursor_right,
        cursor_up,
        cursor_down,
        /// <summary>
        /// Special operation keys: S-Pad key x9
        /// </summary>
        S_Pad_numb_01 = 0x20,
        /// <summary>
        /// Keyboard channel
        /// </summary>
        keyboard = 0x30,
    }

    /// <summary>
    /// unknown is -1, outside the zero-based range of the other values.
    /// </summary>
    public enum DEVICE_MODULE
    {
        unknown = -1,
        wired = 0,
        wireless = 1,
        bluetooth = 2
    }

    public enum DEVICE_TYPE
    {
        unknown = -1,
        mouse = 0,
        keyboard = 1,
        dongle = 2,
        headsets = 3,
        gamecontroller = 4,
    }

    public struct EFFECT_AUDIO_VISUALIZER_PARAM
    {
        public bool chageColor;
        public Color randColor;
        public Color[,] matrixColor;
        public Color[,] matrixBgColor;
    }

    public struct EFFECT_BREATHING_PARAM
    {
        public double opacity;
        public int stage;
        public int colorId;
        public Color color;
    }

    public struct EFFECT_NEON_PARAM
    {
        public int step;
        public Color loopColor;
        public int loopId;
    }

    public struct EFFECT_STATIC_PARAM
    {
        public Color color;
    }

    public struct EFFECT_WAVE_PARAM
    {
        public int startId;
        public int tim;
    }

    /// <summary>
    /// Ids run from 0 to 16 without gaps, while END stands apart at 0xFE.
    /// </summary>
    public enum EVT_ID_LIST
    {
        NA = 0,
        BUTTON = 1,
        WHEEL = 2,
        CURSOR = 3,
        KEY_MAKE = 4,
        KEY_BREAK = 5,
        POWER_MAKE = 6,
        POWER_BREAK = 7,
        MEDIA_MAKE = 8,
        MEDIA_BREAK = 9,
        DELAY_1 = 10, //unit:ms//10
        DELAY_2 = 11, //unit:10ms//100
        DELAY_3 = 12, //unit:100ms//1000
        DELAY_RND = 13,
        DIGITIZER = 14,

        BUTTON_MAKE = 15,
        BUTTON_BREAK = 16,

        END = 0xFE,
    }

    /// <summary>
    /// Value 9 has no name because VendorKey restarts at 0x0a. The run from there ends with
    /// LightingSpeed at 48 (0x30), below Controller at 0x40.
    /// </summary>
    public enum FUNCTION_ID
    {
        Off = 0,
        MouseButton,
        DoubleClick,
        TurboButton,
        Wheel,
        TurboWheel,
        CombineKey,
        PowerKeys,
        MediaKeys,
        VendorKey = 0x0a,
        TurboKey,
        MacroType1,
        MacroType2,
        MacroType3,
        MacroType4,
        DpiStageUp,
        DpiStageDown,
        DpiStageN,
        DpiStageCycleUp,
        DpiStageCycleDown,
        DpiOTF1,
        DpiOTF2,
        ProfileUp,
        ProfileDown,
        ProfileN,
        ProfileCycleUp,
        ProfileCycleDown,
        BrightnessUp,
        BrightnessDown,
        LightingMode,
        Cursor,
        TurboCursor,
        CursorLineMode,
        HorizontalWheel,
        CursorWheelMode,
        CursorGestureMode,
        CombineMouseKey,
        TurboHorizontalWheel,
        DialRotation,
        DialButton,
        BlueToothPair,
        WirelessPair,
        BrightnessCycleUp,
        SettingReset,
        WinMacSwitch,
        ShowBatteryLevel,
        LockWin,
        LightingSpeed,
        Controller = 0x40,
        Digitizer = 0x60,
        program = 0x70,
        website = 0x71,
        text = 0x72,
        focus = 0x73
    }

    /// <summary>
    /// none is -1; the others run from 0 to 14.
    /// </summary>
    public enum FUNCTION_ITEM
    {
        none = -1,
        defaultMode = 0,
        keboard,
        mouse,
        dpi,
        macro,
        led,
        profile,
        media,
        shortcut,
        disable,
        fn,
        program,
        text,
        focus,
        advance,
    }

    /// <summary>
    /// NA_BREAK, zero, is the value InitLedDynamicParam writes into every keyDown slot. The groups
    /// run 0x40 to 0x4D, 0x60 to 0x6A, 0x80 to 0x85 and 0xA0 to 0xA2.
    /// </summary>
    public enum HID_KEY_VALUE
    {
        NA_BREAK = 0,
        FN_PRIMARY = 0x40,
        FN_SECONDARY,
        GAME_MODE_KEY,
        MACRO_MODE_KEY,
        KEYBOARD_BRIGNTNESS_UP,
        KEYBOARD_BRIGNTNESS_DOWN,
        PROFILE_KEY,
        ENCODER_CLICK,
        ENCODER_UP,
        ENCODER_DOWN,
        BRIGHTNESS_CYCLE_UP,
        SETTING_RESET_KEY,
        WIN_MAC_SWITCH_KEY,
        FN_MOUSE_ONLY,
        BUTTON_DPI_UP = 0x60,
        BUTTON_DPI_DOWN,
        RIGHT_BACKWARD_BUTTON,
        RIGHT_FORWARD_BUTTON,
        LIGHT_MODE_SWITCH_BUTTON,
        WHEEL_LEFT_BUTTON,
        WHEEL_RIGHT_BUTTON,
        GESTURE_MOVE_LEFT,
        GESTURE_MOVE_RIGHT,
        GESTURE_MOVE_UP,
        GESTURE_MOVE_DOWN,
        BUTTON_SPEAKER_MUTE = 0x80, //Consumer:Mute 
        BUTTON_SPEAKER_VOL_UP,      //Consumer:Volume Increment  
        BUTTON_SPEAKER_VOL_DOWN,    //Consumer:Volume Decrement 
        BUTTON_MIC_MUTE,            //Consumer:Mute 
        BUTTON_VOL_UP,              //Consumer:Volume Increment 
        BUTTON_VOL_DOWN,            //Consumer:Volume Decrement 
        UI_NEXT = 0xA0,//Consumer AN
        UI_PREVIOUS,   //Consumer AN
        UI_UP,
    }

    public enum NOTIFICATION_EVENT
    {
        None = 0,
        Dpi = 1,
        Profile = 2,
        Backlit = 3,
        LightMode = 4,
        Lifted = 5,
        Power = 6,
        Wireless = 7,
        Calibration = 8,
        ReplaceableModules = 9,
        ReportRate = 10,
        VirtualZ = 11,
        WinLock = 12,
    }

    public enum THEME
    {
        Dark = 0,
        Light = 1,
    }
}
