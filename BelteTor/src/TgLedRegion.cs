/*
 * Describes one LED region of a device: its ids, the effect codes it offers, the active effect
 * with its speed, brightness and colour bytes, and an x-by-y colour matrix for per-cell frames.
 * Three static tables map effect codes to preview image names, and four switches map codes to
 * translation keys. A caller picks the pair that fits the device family: the LedEffectIndex pair,
 * the Hy pair or the HyOHID pair. The image lookups throw on an unknown code, while every language
 * switch falls back to LangKey.Off. The frame matrix exists only once InitLedDynamicParam has run
 * after MatrixX and MatrixY are set.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using LangLibrary;

namespace BelteTor
{
    /// <summary>
    /// All six lookup methods are virtual, so a subclass can replace a table or a switch without
    /// changing callers; EffectLanguageId is static and cannot be replaced. The tables are readonly
    /// only as references. The dictionaries themselves can still be changed, and any change would
    /// reach every region at once. The fields are plain public fields with no checks, so nothing
    /// here keeps ActiveEffect inside EffectList or makes it a key of any table.
    /// </summary>
    public class TgLedRegion
    {
        /// <summary>
        /// This table is keyed by LedEffectIndex codes cast to byte. Several codes reuse one image:
        /// all five custom frames use "LED_Custom", and each Sw variant uses the same image as its
        /// plain counterpart. The keys must stay distinct after the cast, or the initializer throws
        /// the first time the class is touched.
        /// </summary>
        protected static readonly Dictionary<byte,string> LED_EFFECT_IMAGES= new Dictionary<byte, string>()
        {
        { (byte)LedEffectIndex.Off ,   "LED_OFF" },
        { (byte)LedEffectIndex.Static  ,   "LED_Static" },
        { (byte)LedEffectIndex.Breathing ,   "LED_Breathing" },
        { (byte)LedEffectIndex.Neon   ,   "LED_Neon" },
        { (byte)LedEffectIndex.Reactive  ,   "LED_Reactive" },
        { (byte)LedEffectIndex.Wave   ,   "LED_Wave" },
        { (byte)LedEffectIndex.Raindrop,   "LED_Raindrop" },
        { (byte)LedEffectIndex.Gather   ,   "LED_Gather" },
        { (byte)LedEffectIndex.Ripple   ,   "LED_Ripple" },
        { (byte)LedEffectIndex.RunnningLight ,   "LED_RunningLight" },
        { (byte)LedEffectIndex.Diffusion  ,   "LED_Diffusion" },
        { (byte)LedEffectIndex.Starlit   ,   "LED_Starlit" },
        { (byte)LedEffectIndex.Heatup   ,   "LED_Heatup" },
        { (byte)LedEffectIndex.CustomFrame1   ,   "LED_Custom" },
        { (byte)LedEffectIndex.CustomFrame2     ,   "LED_Custom" },
        { (byte)LedEffectIndex.CustomFrame3   ,   "LED_Custom" },
        { (byte)LedEffectIndex.CustomFrame4   ,   "LED_Custom" },
        { (byte)LedEffectIndex.CustomFrame5   ,   "LED_Custom" },
        { (byte)LedEffectIndex.StreamingFrame    ,   "LED_StreamingFrame" },
        { (byte)LedEffectIndex.Lap   ,   "LED_Lap" },
        { (byte)LedEffectIndex.RainbowW    ,   "LED_RainbowW" },
        { (byte)LedEffectIndex.LightWave,   "LED_LightWave" },
        { (byte)LedEffectIndex.SteadyStream  ,   "LED_SteadyStream" },
        { (byte)LedEffectIndex.StartUp   ,   "LED_StartUp" },
        { (byte)LedEffectIndex.AreaReactive  ,   "LED_AreaReactive" },
        { (byte)LedEffectIndex.LineReactive  ,   "LED_LineReactive" },
        { (byte)LedEffectIndex.Waterfall   ,   "LED_Waterfall" },
        { (byte)LedEffectIndex.Scanning   ,   "LED_Scanning" },
        { (byte)LedEffectIndex.Heartbeat   ,   "LED_Heartbeat" },
        { (byte)LedEffectIndex.Fluxay   ,   "LED_Fluxay" },
        { (byte)LedEffectIndex.HeartBreath   ,   "LED_HeartBreath" },
        { (byte)LedEffectIndex.MoonBreath ,   "LED_MoonBreath" },
        { (byte)LedEffectIndex.StarBreath  ,   "LED_StarBreath" },

        { (byte)LedEffectIndex.SwAudioVisualizer   ,   "LED_Audiovisualizer" },
        { (byte)LedEffectIndex.SwEnvironment   ,   "LED_Environment" },
        { (byte)LedEffectIndex.SwWaterfall   ,   "LED_Waterfall" },
        { (byte)LedEffectIndex.SwRainScene   ,   "LED_RainScene" },
        { (byte)LedEffectIndex.SwScanning   ,   "LED_Scanning" },
        { (byte)LedEffectIndex.SwFireworks   ,   "LED_Fireworks" },
        { (byte)LedEffectIndex.SwCollision   ,   "LED_Collision" },
        { (byte)LedEffectIndex.SwSingleLightUp   ,   "LED_SingleLightUp" },
        { (byte)LedEffectIndex.SwLineReactive  ,   "LED_LineReactive" },
        { (byte)LedEffectIndex.SwSnake   ,   "LED_Snake" },
        { (byte)LedEffectIndex.SwCartoon   ,   "LED_Cartoon" },
        { (byte)LedEffectIndex.SwFlowersBloom    ,   "LED_FlowersBloom" },
        { (byte)LedEffectIndex.SwVortex   ,   "LED_Vortex" },
        { (byte)LedEffectIndex.SwWindowShades   ,   "LED_WindowShades" },
        { (byte)LedEffectIndex.SwFluctuate   ,   "LED_Fluctuate" },
        { (byte)LedEffectIndex.SwRainbow    ,   "LED_Rainbow" },
        { (byte)LedEffectIndex.SwAreaReactive    ,   "LED_AreaReactive" },
        { (byte)LedEffectIndex.SwHeartbeat   ,   "LED_Heartbeat" },
        { (byte)LedEffectIndex.SwFluxay  ,   "LED_Fluxay" },
        { (byte)LedEffectIndex.SwAudioBloom    ,   "LED_AudioBloom" },
        { (byte)LedEffectIndex.SwAudioRisingGlow   ,   "LED_AudioRisingGlow" },
        { (byte)LedEffectIndex.SwAudioSiege   ,   "LED_AudioSiege" },
        { (byte)LedEffectIndex.SwAudioFieldExpand    ,   "LED_AudioFieldExpand"  },
        { (byte)LedEffectIndex.GamingGather    ,   "LED_Other"  },
        { (byte)LedEffectIndex.SWAudioDiffusion    ,   "LED_AudioFieldExpand"  },
      
       { (byte)LedEffectIndex.Other,   "LED_Other" }
        
        };


        /// <summary>
        /// This table is keyed by HyLedEffectIndex codes, but some entries use bare numbers (2, 19)
        /// instead of members. Every key must be distinct after the cast to byte, because a
        /// duplicate throws during type initialization and makes the whole class unusable. Several
        /// effects share one preview image, and "LED_Other" serves as a generic image.
        /// </summary>
        protected static readonly Dictionary<byte,string>  HY_LED_EFFECT_IMAGES= new Dictionary<byte, string>()
        {
        { (byte) HyLedEffectIndex.Off  ,"LED_OFF" },
        { (byte) HyLedEffectIndex.Static  ,"LED_Static" },
        {  2  ,"LED_Breathing" },
        { (byte) HyLedEffectIndex.Ripple  ,"LED_Raindrop" },
        { (byte) HyLedEffectIndex.Spread  ,"LED_Other"},
        { (byte) HyLedEffectIndex.Wave  ,"LED_Wave" },
        { (byte) HyLedEffectIndex.Wave_2  ,"LED_Waterfall" },
        { (byte) HyLedEffectIndex.SingleLightup  ,"LED_SingleLightUp"},
        { (byte) HyLedEffectIndex.Traceless  ,"LED_Static" },
        { (byte) HyLedEffectIndex.ElasticBall ,"LED_Other"},
        { (byte) HyLedEffectIndex.Bubble ,  "LED_Collision" },
        { (byte) HyLedEffectIndex.SineCurve ,  "LED_Ripple"},
        { (byte) HyLedEffectIndex.SingleSine ,"LED_Other" },
        { (byte) HyLedEffectIndex.DoubleSine,  "LED_LightWave" },
        {  19 , "LED_Other"},
        { (byte) HyLedEffectIndex.MovePane , "LED_WindowShades" },
        { (byte) HyLedEffectIndex.Raindrop, "LED_RainScene"  },
        { (byte) HyLedEffectIndex.Smoothflicker , "LED_Neon" },
        { (byte) HyLedEffectIndex.Spiral, "LED_Vortex"},
        { (byte) HyLedEffectIndex.Windmill , "LED_Other" },
        { (byte) HyLedEffectIndex.StarrySky , "LED_Starlit" },
        { (byte) HyLedEffectIndex.VortexCircle ,"LED_Other"},
        { (byte) HyLedEffectIndex.WaveForm ,"LED_Other" },
        { (byte) HyLedEffectIndex.ZShaped  , "LED_RunningLight" },
        { (byte) HyLedEffectIndex.CrossBeam ,"LED_Other" },
        { (byte) HyLedEffectIndex.RotatingBeam ,"LED_Other" },
        { (byte) HyLedEffectIndex.ColorWheel, "LED_Diffusion"  },
        { (byte) HyLedEffectIndex.DoubleRotatingRainbow  , "LED_Fluctuate" },
        { (byte) HyLedEffectIndex.Hypoload  , "LED_Other"},
        { (byte) HyLedEffectIndex.NoiseMap,   "LED_Other" },
        { (byte) HyLedEffectIndex.RainbowWave ,"LED_Rainbow" },
        { (byte) HyLedEffectIndex.RadialRainbow , "LED_Other"},
        { (byte) HyLedEffectIndex.RotatingRainbow ,  "LED_Other" },
        { (byte) HyLedEffectIndex.SpectralCycling , "LED_Other" },
        { (byte) HyLedEffectIndex.Flower ,"LED_FlowersBloom"},
        { (byte) HyLedEffectIndex.Lightning ,"LED_Other"},
        { (byte) HyLedEffectIndex.Breathing,"LED_Breathing" },
        { (byte) HyLedEffectIndex.BreathingLoop , "LED_Other" },
        { (byte) HyLedEffectIndex.Comet , "LED_Other" },
        { (byte) HyLedEffectIndex.Full ,"LED_Other" },
        { (byte) HyLedEffectIndex.Marquee , "LED_SteadyStream" },
        { (byte) HyLedEffectIndex.Mosaic ,"LED_Other" },
        { (byte) HyLedEffectIndex.MotionPoint ,"LED_Other" },
        { (byte) HyLedEffectIndex.MotionPoint2 , "LED_Other" },
        { (byte) HyLedEffectIndex.Heap  , "LED_Other" },
        { (byte) HyLedEffectIndex.Exchange , "LED_Scanning" },
        { (byte) HyLedEffectIndex.SunVisor ,"LED_Other" },
        { (byte) HyLedEffectIndex.Magnetic ,"LED_Other" }
        };


       
        /// <summary>
        /// This table is keyed by raw numbers and not by enum members. Keys run from 8 to 51, plus
        /// 160 and 161; a code outside that set makes GetHyOHIDEffcetImage throw
        /// KeyNotFoundException. Each key may appear only once, because a repeated key in a
        /// collection initializer throws when the class is first used.
        /// </summary>
        protected static readonly Dictionary<byte,string>  HY_OHID_LED_EFFECT_IMAGES= new Dictionary<byte, string>()
        {
        {  160,   "LED_OFF" },
        {  9,   "LED_Static" },
        {  11,   "LED_Breathing" },
        {  14,   "LED_Raindrop" },
        {  13,   "LED_Wave" },
        {  10,   "LED_Other" },
        {  8,   "LED_SingleLightUp" },
        {  12,  "LED_Ripple" },
        {  15,  "LED_RunningLight" },
        {  16,   "LED_LightWave" },
        {  17,   "LED_Diffusion" },
        {  18,   "LED_Other" },
        {  19,   "LED_Other" },
        {  20,   "LED_Scanning" },
        {  21,   "LED_Other" },
        {  22,   "LED_Collision" },
        {  23,   "LED_Other" },
        {  24,   "LED_Other" },
        {  25,   "LED_Other" },
        {  26,   "LED_WindowShades" },
        {  27,   "LED_Neon" },
        {  28,   "LED_Other" },
        {  29,   "LED_Starlit" },
        {  30,   "LED_Other" },
        {  31,   "LED_Other" },
        {  32,   "LED_Other" },
        {  33,   "LED_Other" },
        {  34,   "LED_Diffusion" },
        {  35,   "LED_Fluctuate" },
        {  36,   "LED_Other" },
        {  37,   "LED_Other" },
        {  38,   "LED_Rainbow" },
        {  39,   "LED_Other" },
        {  40,   "LED_Other" },
        {  41,   "LED_Other" },
        {  42,   "LED_FlowersBloom" },
        {  43,   "LED_Other" },
        {  44,   "LED_Breathing" },
        {  45,   "LED_Other" },
        {  46,   "LED_SteadyStream" },
        {  47,   "LED_Other" },
        {  48,   "LED_Other" },
        {  49,   "LED_Other" },
        {  50,   "LED_Other" },
        {  51,   "LED_Other" },
        {  161,   "LED_Other" }
        };



        /// <summary>
        /// No method in this class reads LedId, ID or NameId; they keep whatever values the code
        /// that builds the region gives them.
        /// </summary>
        public byte LedId;
        /// <summary>
        /// These are the effect codes this region offers. Each one is expected to be a key in the
        /// image table for its family, or the image lookup will throw.
        /// </summary>
        public List<byte> EffectList = new List<byte>();
        /// <summary>
        /// These are raw colour bytes. CopyColorList replaces this list instead of filling it, so
        /// any outside reference to the old list goes stale.
        /// </summary>
        public List<byte> ColorList = new List<byte>();
        /// <summary>
        /// ID is an int and kept apart from the byte LedId; nothing here keeps the two in step or
        /// checks that either is unique across regions.
        /// </summary>
        public int ID;
        /// <summary>
        /// This is a plain int, not a LangKey. The effect names come from the language switches
        /// below, not from this value.
        /// </summary>
        public int NameId;

        /// <summary>
        /// This holds the current effect code. How it is read depends on the device family: it is
        /// looked up in the LedEffectIndex, HyLedEffectIndex or HyOHID tables, so the same byte can
        /// name different effects.
        /// </summary>
        public byte ActiveEffect;
        /// <summary>
        /// Flag is stored as given; no method here reads or checks it.
        /// </summary>
        public byte Flag;
        /// <summary>
        /// No range is enforced here, so any byte from 0 to 255 is kept. Whether a value is valid
        /// depends on the code that sends it to a device.
        /// </summary>
        public byte Speed;
        /// <summary>
        /// Like Speed, Brightness is taken as it is. The class does no scaling or clamping, so 0
        /// and 255 pass through unchanged.
        /// </summary>
        public byte Brightness;
        /// <summary>
        /// When LedType holds a TgLedType number, Single (1) and Rgb (3) equal
        /// MatrixRegionParam.SUPPORT_MATRIX_TYPE SINGLE_LED and MULTI_LED. The byte therefore
        /// compares correctly against either enum after a cast; the enums are int-based, so a cast
        /// is needed both ways.
        /// </summary>
        public byte LedType;
        /// <summary>
        /// Fps is never read in this class, and no timing is derived from it here.
        /// </summary>
        public byte Fps;
        /// <summary>
        /// MatrixX and MatrixY are the dimensions read by InitLedDynamicParam. Both are bytes, so
        /// neither can exceed 255.
        /// </summary>
        public byte MatrixX;
        /// <summary>
        /// In the array built by InitLedDynamicParam, MatrixX is the first index and MatrixY the
        /// second, so GetLength(0) gives MatrixX and GetLength(1) gives MatrixY. Example: MatrixX
        /// 21 and MatrixY 6 make the last cell [20, 5].
        /// </summary>
        public byte MatrixY;
        /// <summary>
        /// This stays null after construction, and only InitLedDynamicParam assigns it. Each new
        /// assignment drops the old array. A caller that kept the old array from LedFramMatrix goes
        /// on writing to an array the region no longer exposes.
        /// </summary>
        private Color[,] _ledMatrix;
        

        /// <summary>
        /// A fresh instance is created for every region, so LedDynamic is never null unless a
        /// caller assigns null.
        /// </summary>
        private MatrixYParam _ledDynamic=new MatrixYParam();
        /// <summary>
        /// This enum lists the kinds of light this region can drive; Default is 0.
        /// </summary>
        public enum TgLedType
        {
            /// <summary>
            /// The members take implicit values 0 to 4 in order, and LedType stores these numbers
            /// as bytes. Inserting a member anywhere but the end would renumber the later ones and
            /// change what already stored LedType bytes mean.
            /// </summary>
            Default,
            /// <summary>
            /// Single is 1, the same number as SUPPORT_MATRIX_TYPE.SINGLE_LED.
            /// </summary>
            Single,
            /// <summary>
            /// SinglePwm is 2 and RgbPwm is 4. No SUPPORT_MATRIX_TYPE member has either number, so
            /// a test against that enum alone matches neither.
            /// </summary>
            SinglePwm,
            /// <summary>
            /// Rgb is 3, the same number as SUPPORT_MATRIX_TYPE.MULTI_LED.
            /// </summary>
            Rgb,
            RgbPwm,
        }

        
        /// <summary>
        /// Only the field initializers run here. EffectList and ColorList start empty, LedDynamic
        /// gets a new MatrixYParam, every byte and int field is 0, and the colour matrix stays null
        /// until InitLedDynamicParam is called.
        /// </summary>
        public TgLedRegion()
        {
        }

        /// <summary>
        /// This does a direct dictionary lookup, so an effect code that is not in LED_EFFECT_IMAGES
        /// throws KeyNotFoundException instead of returning a fallback. Check with ContainsKey
        /// first if the code comes from a device.
        /// </summary>
        public virtual string GetEffcetImage(byte effect)
        {
            // The returned name is not unique. CustomFrame1 to CustomFrame5 all give "LED_Custom",
            // so the image cannot tell them apart, but GetLanguageId can.
            return LED_EFFECT_IMAGES[effect];
        }
        /// <summary>
        /// This does a direct lookup in HY_LED_EFFECT_IMAGES, so an unlisted code throws
        /// KeyNotFoundException.
        /// </summary>
        public virtual string GetHyEffcetImage(byte effect)
        {
            // An image and a language key for the same code can disagree. ElasticBall gives image
            // "LED_Other" but key Collision, and Bubble gives image "LED_Collision" but key
            // Ripple. A caller that needs both must call both methods and cannot derive one from
            // the other.
            return HY_LED_EFFECT_IMAGES[effect];
        }
        /// <summary>
        /// This does a direct lookup in HY_OHID_LED_EFFECT_IMAGES, so an unlisted code throws
        /// KeyNotFoundException.
        /// </summary>
        public virtual string GetHyOHIDEffcetImage(byte effect)
        {
            // Example: code 9 gives "LED_Static" and 160 gives "LED_OFF" here. Whether
            // GetHyOHIDLanguageId also gives Static for 9 depends on the value of
            // HyOHIDLedEffectIndex.Static, which this table never mentions.
            return HY_OHID_LED_EFFECT_IMAGES[effect];
        }

        /// <summary>
        /// This maps an effect code from the LedEffectIndex family to its translation key. Any code
        /// without a case keeps the starting value and returns LangKey.Off, so a new effect shows
        /// as "Off" until a case is added here. Some codes share a key; for example, Waterfall and
        /// SwWaterfall both return LangKey.Waterfall.
        /// </summary>
        public  virtual LangKey GetLanguageId(byte effect)
        {
            // The starting value is also the fallback: a code that matches no case, including one
            // outside the enum's defined values, leaves it as LangKey.Off.
            var langId = LangKey.Off;
            // Casting a byte to an enum never throws, even when the value is not a defined member.
            // An undefined value simply matches no case and takes the default above.
            switch ((LedEffectIndex)effect)
            {
                case LedEffectIndex.Off: langId = LangKey.Off;
                    break;

                case LedEffectIndex.Static:
                    langId = LangKey.Static;
                    break;


                case LedEffectIndex.Breathing:
                    langId = LangKey.Breathing;
                    break;

                case LedEffectIndex.Neon:
                    langId = LangKey.Neon;
                    break;


                case LedEffectIndex.Reactive:
                    langId = LangKey.Reactive;
                    break;

                case LedEffectIndex.Wave:
                    // The key name differs from the effect name, so a search for LangKey.Wave
                    // would not find this mapping.
                    langId = LangKey.Wavee;
                    break;


                case LedEffectIndex.Raindrop:
                    langId = LangKey.Raindrop;
                    break;

                case LedEffectIndex.Gather:
                    langId = LangKey.Gather;
                    break;

                case LedEffectIndex.Ripple:
                    langId = LangKey.Ripple;
                    break;


                case LedEffectIndex.RunnningLight:
                    langId = LangKey.RunnningLight;
                    break;

                case LedEffectIndex.Diffusion:
                    langId = LangKey.Diffusion;
                    break;


                case LedEffectIndex.Starlit:
                    langId = LangKey.Starlit;
                    break;

                case LedEffectIndex.Heatup:
                    langId = LangKey.HeatUp;
                    break;


                // Unlike the image table, which gives all five custom frames one picture, each
                // CustomFrame code gets its own key, so lists can still label them one to five.
                case LedEffectIndex.CustomFrame1:
                    langId = LangKey.CustomFrame1;
                    break;


                case LedEffectIndex.CustomFrame2:
                    langId = LangKey.CustomFrame2;
                    break;


                case LedEffectIndex.CustomFrame3:
                    langId = LangKey.CustomFrame3;
                    break;


                case LedEffectIndex.CustomFrame4:
                    langId = LangKey.CustomFrame4;
                    break;


                case LedEffectIndex.CustomFrame5:
                    langId = LangKey.CustomFrame5;
                    break;


                case LedEffectIndex.StreamingFrame:
                    // StreamingFrame maps to LangKey.Stream, although its image is
                    // "LED_StreamingFrame", so the two lookups use different names for it.
                    langId = LangKey.Stream;
                    break;


                case LedEffectIndex.Lap:
                    langId = LangKey.Lap;
                    break;


                case LedEffectIndex.RainbowW:
                    langId = LangKey.RainbowWww;
                    break;


                case LedEffectIndex.LightWave:
                    langId = LangKey.LightWave;
                    break;


                case LedEffectIndex.SteadyStream:
                    langId = LangKey.SteadyStream;
                    break;


                case LedEffectIndex.StartUp:
                    langId = LangKey.StartUp;
                    break;


                case LedEffectIndex.AreaReactive:
                    langId = LangKey.AreaReactive;
                    break;


                case LedEffectIndex.LineReactive:
                    langId = LangKey.LineReactive;
                    break;


                case LedEffectIndex.Waterfall:
                    langId = LangKey.Waterfall;
                    break;


                case LedEffectIndex.Scanning:
                    langId = LangKey.Scanning;
                    break;


                case LedEffectIndex.Heartbeat:
                    langId = LangKey.Heartbeat;
                    break;


                case LedEffectIndex.Fluxay:
                    // Fluxay and SwFluxay both end at LangKey.Fluxuay222 and so show the same
                    // text.
                    langId = LangKey.Fluxuay222;
                    break;


                case LedEffectIndex.HeartBreath:
                    langId = LangKey.HeartBreath;
                    break;


                case LedEffectIndex.MoonBreath:
                    langId = LangKey.MoonBreath;
                    break;


                case LedEffectIndex.StarBreath:
                    langId = LangKey.StarBreath;
                    break;


                case LedEffectIndex.SwAudioVisualizer:
                    langId = LangKey.AudioVisualizer;
                    break;


                case LedEffectIndex.SwEnvironment:
                    langId = LangKey.Environment;
                    break;


                case LedEffectIndex.SwWaterfall:
                    langId = LangKey.Waterfall;
                    break;


                case LedEffectIndex.SwRainScene:
                    langId = LangKey.RainScene;
                    break;


                // SwScanning shares the Scanning key, just as it shares the "LED_Scanning" image,
                // so both codes look identical in a list.
                case LedEffectIndex.SwScanning:
                    langId = LangKey.Scanning;
                    break;


                case LedEffectIndex.SwFireworks:
                    langId = LangKey.Fireworks;
                    break;


                case LedEffectIndex.SwCollision:
                    langId = LangKey.Collision;
                    break;


                case LedEffectIndex.SwSingleLightUp:
                    langId = LangKey.SingleLightUp;
                    break;


                // SwLineReactive, SwAreaReactive and SwHeartbeat each reuse the key of their plain
                // counterparts, so the text alone does not show which of the two codes is active.
                case LedEffectIndex.SwLineReactive:
                    langId = LangKey.LineReactive;
                    break;


                case LedEffectIndex.SwSnake:
                    langId = LangKey.Snake;
                    break;


                case LedEffectIndex.SwCartoon:
                    langId = LangKey.Cartoon;
                    break;


                case LedEffectIndex.SwFlowersBloom:
                    langId = LangKey.FlowersBloom;
                    break;


                case LedEffectIndex.SwVortex:
                    langId = LangKey.Vortex;
                    break;


                case LedEffectIndex.SwWindowShades:
                    langId = LangKey.WindowShades;
                    break;


                case LedEffectIndex.SwFluctuate:
                    langId = LangKey.Fluctuate;
                    break;


                case LedEffectIndex.SwRainbow:
                    langId = LangKey.Rainbow;
                    break;


                case LedEffectIndex.SwAreaReactive:
                    langId = LangKey.AreaReactive;
                    break;


                case LedEffectIndex.SwHeartbeat:
                    langId = LangKey.Heartbeat;
                    break;


                case LedEffectIndex.SwFluxay:
                    langId = LangKey.Fluxuay222;
                    break;

                // These four audio cases and the two after them are where this method and
                // EffectLanguageId give different answers for the same code. An edit meant to
                // reach both must be made in both.
                case LedEffectIndex.SwAudioBloom:
                    langId = LangKey.AudioBloom;
                    break;

                case LedEffectIndex.SwAudioRisingGlow:
                    langId = LangKey.AudioRisingGlow;
                    break;

                case LedEffectIndex.SwAudioSiege:
                    langId = LangKey.AudioSiege;
                    break;
                case LedEffectIndex.SwAudioFieldExpand:
                    langId = LangKey.AudioFieldExpand;
                    break;

                // GamingGather gets its own key here, but its image is the generic "LED_Other".
                case LedEffectIndex.GamingGather:
                    langId = LangKey.GamingGather;
                    break;
                // SWAudioDiffusion has its own key, but its image entry is "LED_AudioFieldExpand",
                // the same picture as SwAudioFieldExpand, so only the text tells these two codes
                // apart.
                case LedEffectIndex.SWAudioDiffusion:
                    langId = LangKey.SWAudioDiffusion;
                    break;

                // Other maps to its own key, LangKey.Other, not to the Off fallback.
                case LedEffectIndex.Other:
                    langId = LangKey.Other;
                    break;
            }

            // Each case ends with break and none returns early, so this line is the only exit and
            // the result is always either a case's key or LangKey.Off.
            return langId;
        }


        /// <summary>
        /// This is the HyLedEffectIndex counterpart. There is no Off case, so the off code and
        /// every unlisted code both return LangKey.Off. Several entries deliberately share a key
        /// with other effects; for example, Ripple returns Raindrop and Exchange returns Scanning.
        /// Those keys match the preview images in HY_LED_EFFECT_IMAGES.
        /// </summary>
        public virtual LangKey GetHyLanguageId(byte effect)
        {
            // As in GetLanguageId, the start value is the answer for every code that no case below
            // names.
            var langId = LangKey.Off;
            // The byte is read in HyLedEffectIndex numbering here, so the same byte passed to
            // GetLanguageId can name a different effect.
            switch ((HyLedEffectIndex)effect)
            {
                // Codes 2 and 19, which the image table keys as bare numbers, get a key here only
                // if they equal one of the members named below; otherwise they return LangKey.Off.
                case HyLedEffectIndex.Static:
                    langId = LangKey.Static;
                    break;
                // The names shift by one step across the two families. Hy Ripple gives the
                // Raindrop key, while Hy Raindrop further down gives RainScene.
                case HyLedEffectIndex.Ripple:
                    langId = LangKey.Raindrop;
                    break;
                case HyLedEffectIndex.Spread:
                    langId = LangKey.HygatherSpread;
                    break;
                case HyLedEffectIndex.Wave:
                    langId = LangKey.Wavee;
                    break;
                // Wave_2 gives Waterfall, the same name as its image "LED_Waterfall".
                case HyLedEffectIndex.Wave_2:
                    langId = LangKey.Waterfall;
                    break;
                case HyLedEffectIndex.SingleLightup:
                    langId = LangKey.SingleLightUp;
                    break;
                // Traceless has its own key, but its image is "LED_Static", so previews show it
                // like Static.
                case HyLedEffectIndex.Traceless:
                    langId = LangKey.Traceless;
                    break;
                // ElasticBall shows the Collision text but the generic "LED_Other" image.
                case HyLedEffectIndex.ElasticBall:
                    langId = LangKey.Collision;
                    break;
                // Bubble gives the Ripple key, while its image is "LED_Collision".
                case HyLedEffectIndex.Bubble:
                    langId = LangKey.Ripple;
                    break;
                // SineCurve keeps its own key, while its image is "LED_Ripple".
                case HyLedEffectIndex.SineCurve:
                    langId = LangKey.SineCurve;
                    break;
                case HyLedEffectIndex.SingleSine:
                    langId = LangKey.SingleSine;
                    break;
                case HyLedEffectIndex.DoubleSine:
                    langId = LangKey.DoubleSine;
                    break;
                // GradientWave has a case here but no named entry in HY_LED_EFFECT_IMAGES.
                // GetHyEffcetImage finds an image for it only if its value equals one of the
                // table's keys, such as the bare 2 or 19.
                case HyLedEffectIndex.GradientWave:
                    langId = LangKey.GradientWave;
                    break;
                case HyLedEffectIndex.MovePane:
                    langId = LangKey.WindowShades;
                    break;
                case HyLedEffectIndex.Raindrop:
                    langId = LangKey.RainScene;
                    break;
                case HyLedEffectIndex.Smoothflicker:
                    langId = LangKey.Neon;
                    break;
                case HyLedEffectIndex.Spiral:
                    langId = LangKey.Vortex;
                    break;
                case HyLedEffectIndex.Windmill:
                    langId = LangKey.Windmill;
                    break;
                case HyLedEffectIndex.StarrySky:
                    langId = LangKey.Starlit;
                    break;
                case HyLedEffectIndex.VortexCircle:
                    langId = LangKey.VortexCircle;
                    break;
                case HyLedEffectIndex.WaveForm:
                    langId = LangKey.WaveForm;
                    break;
                // ZShaped gives RunnningLight, which matches its "LED_RunningLight" image.
                case HyLedEffectIndex.ZShaped:
                    langId = LangKey.RunnningLight;
                    break;
                case HyLedEffectIndex.CrossBeam:
                    langId = LangKey.CrossBeam;
                    break;
                case HyLedEffectIndex.RotatingBeam:
                    langId = LangKey.RotatingBeam;
                    break;
                // ColorWheel gives Diffusion, which matches its "LED_Diffusion" image.
                case HyLedEffectIndex.ColorWheel:
                    langId = LangKey.Diffusion;
                    break;
                case HyLedEffectIndex.DoubleRotatingRainbow:
                    langId = LangKey.Fluctuate;
                    break;
                case HyLedEffectIndex.Hypoload:
                    langId = LangKey.Hypoload;
                    break;
                case HyLedEffectIndex.NoiseMap:
                    langId = LangKey.NoiseMap;
                    break;
                case HyLedEffectIndex.RainbowWave:
                    langId = LangKey.Rainbow;
                    break;
                case HyLedEffectIndex.RadialRainbow:
                    langId = LangKey.RadialRainbow;
                    break;
                case HyLedEffectIndex.RotatingRainbow:
                    langId = LangKey.RotatingRainbow;
                    break;
                case HyLedEffectIndex.SpectralCycling:
                    langId = LangKey.SpectralCycling;
                    break;
                case HyLedEffectIndex.Flower:
                    langId = LangKey.FlowersBloom;
                    break;
                case HyLedEffectIndex.Lightning:
                    langId = LangKey.Lightning;
                    break;
                case HyLedEffectIndex.Breathing:
                    langId = LangKey.Breathing;
                    break;
                case HyLedEffectIndex.BreathingLoop:
                    langId = LangKey.BreathingLoop;
                    break;
                case HyLedEffectIndex.Comet:
                    langId = LangKey.Comet;
                    break;
                case HyLedEffectIndex.Full:
                    langId = LangKey.Full;
                    break;
                // Marquee gives SteadyStream, in step with its "LED_SteadyStream" image.
                case HyLedEffectIndex.Marquee:
                    langId = LangKey.SteadyStream;
                    break;
                case HyLedEffectIndex.Mosaic:
                    langId = LangKey.Mosaic;
                    break;
                case HyLedEffectIndex.MotionPoint:
                    langId = LangKey.MotionPoint;
                    break;
                case HyLedEffectIndex.MotionPoint2:
                    langId = LangKey.MotionPoint2;
                    break;
                // Heap gives the Stacks key. The HyOHID family uses a member named Stacks for the
                // same key.
                case HyLedEffectIndex.Heap:
                    langId = LangKey.Stacks;
                    break;
                case HyLedEffectIndex.Exchange:
                    langId = LangKey.Scanning;
                    break;
                // SunVisor and Magnetic take keys whose names differ from the member names,
                // VisorLamp and MagneticField, and the HyOHID switch uses the same pair.
                case HyLedEffectIndex.SunVisor:
                    langId = LangKey.VisorLamp;
                    break;
                case HyLedEffectIndex.Magnetic:
                    langId = LangKey.MagneticField;
                    break;
            }
            // This is the only exit; no case returns early.
            return langId;
        }

        /// <summary>
        /// This is the HyOHIDLedEffectIndex counterpart. Like the other switches, any code without
        /// a case returns LangKey.Off. The byte is cast straight to the enum, so the code values
        /// depend on how HyOHIDLedEffectIndex is numbered, not on the keys in
        /// HY_OHID_LED_EFFECT_IMAGES.
        /// </summary>
        public virtual LangKey GetHyOHIDLanguageId(byte effect)
        {
            // The start value serves as the fallback here too, and also as the Off answer, since
            // this switch has no Off case.
            var langId = LangKey.Off;
            // The cast uses HyOHIDLedEffectIndex values, while the image table uses raw numbers. A
            // new effect therefore needs both a case here and a raw key there before both lookups
            // work for it.
            switch ((HyOHIDLedEffectIndex)effect)
            {
                case HyOHIDLedEffectIndex.Static:
                    langId = LangKey.Static;
                    break;
                // Ripple gives Raindrop in this family as well, so Hy and HyOHID keyboards show
                // the same text for it.
                case HyOHIDLedEffectIndex.Ripple:
                    langId = LangKey.Raindrop;
                    break;
                case HyOHIDLedEffectIndex.Wave:
                    langId = LangKey.Wavee;
                    break;
                // This family's member is SingleUp, not SingleLightup as in the Hy family, yet
                // both give the SingleLightUp key.
                case HyOHIDLedEffectIndex.SingleUp:
                    langId = LangKey.SingleLightUp;
                    break;
                case HyOHIDLedEffectIndex.Traceless:
                    langId = LangKey.Traceless;
                    break;


                case HyOHIDLedEffectIndex.Raindrop:
                    langId = LangKey.RainScene;
                    break;
                case HyOHIDLedEffectIndex.Spiral:
                    langId = LangKey.Vortex;
                    break;
                case HyOHIDLedEffectIndex.Full:
                    langId = LangKey.Full;
                    break;
                // Stacks here gives the same key as Heap in the Hy switch.
                case HyOHIDLedEffectIndex.Stacks:
                    langId = LangKey.Stacks;
                    break;
                // Swap gives Scanning, the key that Exchange gives in the Hy switch.
                case HyOHIDLedEffectIndex.Swap:
                    langId = LangKey.Scanning;
                    break;
                // Running gives RunnningLight, the key that ZShaped gives in the Hy switch.
                case HyOHIDLedEffectIndex.Running:
                    langId = LangKey.RunnningLight;
                    break;
                // Sine gives LightWave. The Hy switch has no member with this name; its nearest
                // cases are SineCurve, SingleSine and DoubleSine.
                case HyOHIDLedEffectIndex.Sine:
                    langId = LangKey.LightWave;
                    break;
                // Breathing and BreathingLoop get separate keys, so the two stay distinct in
                // lists.
                case HyOHIDLedEffectIndex.Breathing:
                    langId = LangKey.Breathing;
                    break;
                case HyOHIDLedEffectIndex.GradientWave:
                    langId = LangKey.GradientWave;
                    break;
                case HyOHIDLedEffectIndex.ElasticBall:
                    langId = LangKey.Collision;
                    break;
                case HyOHIDLedEffectIndex.Bubble:
                    langId = LangKey.Ripple;
                    break;
                case HyOHIDLedEffectIndex.SineCurve:
                    langId = LangKey.SineCurve;
                    break;
                case HyOHIDLedEffectIndex.Windmill:
                    langId = LangKey.Windmill;
                    break;
                case HyOHIDLedEffectIndex.StarrySky:
                    langId = LangKey.Starlit;
                    break;
                case HyOHIDLedEffectIndex.VortexCircle:
                    langId = LangKey.VortexCircle;
                    break;
                case HyOHIDLedEffectIndex.WaveForm:
                    langId = LangKey.WaveForm;
                    break;
                case HyOHIDLedEffectIndex.CrossBeam:
                    langId = LangKey.CrossBeam;
                    break;
                case HyOHIDLedEffectIndex.RotatingBeam:
                    langId = LangKey.RotatingBeam;
                    break;
                case HyOHIDLedEffectIndex.ColorWheel:
                    langId = LangKey.Diffusion;
                    break;
                case HyOHIDLedEffectIndex.DoubleRotatingRainbow:
                    langId = LangKey.Fluctuate;
                    break;
                case HyOHIDLedEffectIndex.Hypoload:
                    langId = LangKey.Hypoload;
                    break;
                case HyOHIDLedEffectIndex.NoiseMap:
                    langId = LangKey.NoiseMap;
                    break;
                case HyOHIDLedEffectIndex.RainbowWave:
                    langId = LangKey.Rainbow;
                    break;
                case HyOHIDLedEffectIndex.RadialRainbow:
                    langId = LangKey.RadialRainbow;
                    break;
                case HyOHIDLedEffectIndex.RotatingRainbow:
                    langId = LangKey.RotatingRainbow;
                    break;
                case HyOHIDLedEffectIndex.SpectralCycling:
                    langId = LangKey.SpectralCycling;
                    break;
                case HyOHIDLedEffectIndex.Flower:
                    langId = LangKey.FlowersBloom;
                    break;
                case HyOHIDLedEffectIndex.Lightning:
                    langId = LangKey.Lightning;
                    break;

                case HyOHIDLedEffectIndex.BreathingLoop:
                    langId = LangKey.BreathingLoop;
                    break;
                case HyOHIDLedEffectIndex.Comet:
                    langId = LangKey.Comet;
                    break;
                case HyOHIDLedEffectIndex.Marquee:
                    langId = LangKey.SteadyStream;
                    break;
                case HyOHIDLedEffectIndex.Mosaic:
                    langId = LangKey.Mosaic;
                    break;
                case HyOHIDLedEffectIndex.MotionPoint:
                    langId = LangKey.MotionPoint;
                    break;
                case HyOHIDLedEffectIndex.MotionPoint2:
                    langId = LangKey.MotionPoint2;
                    break;
                case HyOHIDLedEffectIndex.SunVisor:
                    langId = LangKey.VisorLamp;
                    break;
                case HyOHIDLedEffectIndex.Magnetic:
                    langId = LangKey.MagneticField;
                    break;

                case HyOHIDLedEffectIndex.Smoothflicker:
                    langId = LangKey.Neon;
                    break;
                case HyOHIDLedEffectIndex.MovePane:
                    langId = LangKey.WindowShades;
                    break;
                case HyOHIDLedEffectIndex.DoubleSine:
                    langId = LangKey.DoubleSine;
                    break;
                // Roc is found only in this switch; neither the Hy switch nor GetLanguageId has a
                // case that gives RocLightEffect.
                case HyOHIDLedEffectIndex.Roc:
                    langId = LangKey.RocLightEffect;
                    break;
                    
            }
            // As in the other switches, every path ends here with either a case's key or
            // LangKey.Off.
            return langId;
        }

        /// <summary>
        /// This is a static version for callers that have no region instance. It is not virtual, so
        /// overrides of GetLanguageId do not affect it. Codes that fall into the empty group near
        /// the end, and any code not listed, return LangKey.Off.
        /// </summary>
        public static LangKey EffectLanguageId(byte effect)
        {
            // Like the instance switches, this falls back to LangKey.Off for any code no case
            // names.
            var langId = LangKey.Off;
            switch ((LedEffectIndex)effect)
            {
                // These cases copy GetLanguageId one for one up to SwFluxay. Changing a key in one
                // method does not change the other, so a text change must be made in both to keep
                // them in step.
                case LedEffectIndex.Off: langId = LangKey.Off;
                    break;
                case LedEffectIndex.Static:
                    langId = LangKey.Static;
                    break;
                case LedEffectIndex.Breathing:
                    langId = LangKey.Breathing;
                    break;
                case LedEffectIndex.Neon:
                    langId = LangKey.Neon;
                    break;
                case LedEffectIndex.Reactive:
                    langId = LangKey.Reactive;
                    break;
                case LedEffectIndex.Wave:
                    langId = LangKey.Wavee;
                    break;
                case LedEffectIndex.Raindrop:
                    langId = LangKey.Raindrop;
                    break;
                case LedEffectIndex.Gather:
                    langId = LangKey.Gather;
                    break;
                case LedEffectIndex.Ripple:
                    langId = LangKey.Ripple;
                    break;
                case LedEffectIndex.RunnningLight:
                    langId = LangKey.RunnningLight;
                    break;
                case LedEffectIndex.Diffusion:
                    langId = LangKey.Diffusion;
                    break;
                case LedEffectIndex.Starlit:
                    langId = LangKey.Starlit;
                    break;
                case LedEffectIndex.Heatup:
                    langId = LangKey.HeatUp;
                    break;
                case LedEffectIndex.CustomFrame1:
                    langId = LangKey.CustomFrame1;
                    break;
                case LedEffectIndex.CustomFrame2:
                    langId = LangKey.CustomFrame2;
                    break;
                case LedEffectIndex.CustomFrame3:
                    langId = LangKey.CustomFrame3;
                    break;
                case LedEffectIndex.CustomFrame4:
                    langId = LangKey.CustomFrame4;
                    break;
                case LedEffectIndex.CustomFrame5:
                    langId = LangKey.CustomFrame5;
                    break;
                case LedEffectIndex.StreamingFrame:
                    langId = LangKey.Stream;
                    break;
                case LedEffectIndex.Lap:
                    langId = LangKey.Lap;
                    break;
                case LedEffectIndex.RainbowW:
                    langId = LangKey.RainbowWww;
                    break;
                case LedEffectIndex.LightWave:
                    langId = LangKey.LightWave;
                    break;
                case LedEffectIndex.SteadyStream:
                    langId = LangKey.SteadyStream;
                    break;
                case LedEffectIndex.StartUp:
                    langId = LangKey.StartUp;
                    break;
                case LedEffectIndex.AreaReactive:
                    langId = LangKey.AreaReactive;
                    break;
                case LedEffectIndex.LineReactive:
                    langId = LangKey.LineReactive;
                    break;
                case LedEffectIndex.Waterfall:
                    langId = LangKey.Waterfall;
                    break;
                case LedEffectIndex.Scanning:
                    langId = LangKey.Scanning;
                    break;
                case LedEffectIndex.Heartbeat:
                    langId = LangKey.Heartbeat;
                    break;
                case LedEffectIndex.Fluxay:
                    langId = LangKey.Fluxuay222;
                    break;
                case LedEffectIndex.HeartBreath:
                    langId = LangKey.HeartBreath;
                    break;
                case LedEffectIndex.MoonBreath:
                    langId = LangKey.MoonBreath;
                    break;
                case LedEffectIndex.StarBreath:
                    langId = LangKey.StarBreath;
                    break;
                case LedEffectIndex.SwAudioVisualizer:
                    langId = LangKey.AudioVisualizer;
                    break;
                case LedEffectIndex.SwEnvironment:
                    langId = LangKey.Environment;
                    break;
                case LedEffectIndex.SwWaterfall:
                    langId = LangKey.Waterfall;
                    break;
                case LedEffectIndex.SwRainScene:
                    langId = LangKey.RainScene;
                    break;
                case LedEffectIndex.SwScanning:
                    langId = LangKey.Scanning;
                    break;
                case LedEffectIndex.SwFireworks:
                    langId = LangKey.Fireworks;
                    break;
                case LedEffectIndex.SwCollision:
                    langId = LangKey.Collision;
                    break;
                case LedEffectIndex.SwSingleLightUp:
                    langId = LangKey.SingleLightUp;
                    break;
                case LedEffectIndex.SwLineReactive:
                    langId = LangKey.LineReactive;
                    break;
                case LedEffectIndex.SwSnake:
                    langId = LangKey.Snake;
                    break;
                case LedEffectIndex.SwCartoon:
                    langId = LangKey.Cartoon;
                    break;
                case LedEffectIndex.SwFlowersBloom:
                    langId = LangKey.FlowersBloom;
                    break;
                case LedEffectIndex.SwVortex:
                    langId = LangKey.Vortex;
                    break;
                case LedEffectIndex.SwWindowShades:
                    langId = LangKey.WindowShades;
                    break;
                case LedEffectIndex.SwFluctuate:
                    langId = LangKey.Fluctuate;
                    break;
                case LedEffectIndex.SwRainbow:
                    langId = LangKey.Rainbow;
                    break;
                case LedEffectIndex.SwAreaReactive:
                    langId = LangKey.AreaReactive;
                    break;
                case LedEffectIndex.SwHeartbeat:
                    langId = LangKey.Heartbeat;
                    break;
                case LedEffectIndex.SwFluxay:
                    langId = LangKey.Fluxuay222;
                    break;
                // Other is handled the same as in GetLanguageId.
                case LedEffectIndex.Other:
                    langId = LangKey.Other;
                    break;
                // These codes leave langId unchanged, so they return LangKey.Off from this method.
                // GetLanguageId gives them their own keys instead.
                case LedEffectIndex.SwAudioBloom:
                case LedEffectIndex.SwAudioRisingGlow:
                case LedEffectIndex.SwAudioSiege:
                case LedEffectIndex.SwAudioFieldExpand:
                case LedEffectIndex.GamingGather:
                case LedEffectIndex.SWAudioDiffusion:
                    break;
            }

            // For the six grouped codes above, this returns Off, not the names that GetLanguageId
            // returns for them.
            return langId;
        }


        /// <summary>
        /// Returns the live array itself, so writes through this property change the region's
        /// matrix directly. It is indexed as [x, y], within 0..MatrixX-1 and 0..MatrixY-1; for
        /// example, with MatrixX 21 and MatrixY 6 it holds 126 cells.
        /// </summary>
        public Color[,] LedFramMatrix => _ledMatrix;

        /// <summary>
        /// Only the colour matrix is rebuilt here; LedDynamic, EffectList, ColorList and every byte
        /// field keep their values. Calling it again after MatrixX or MatrixY changes is the only
        /// way to bring the matrix size in line with them.
        /// </summary>
        public void InitLedDynamicParam()
        {
            // The matrix takes its size from MatrixX and MatrixY as they are at the moment of the
            // call, so set both before calling this. Changing them afterwards does not resize it;
            // call again to rebuild. Each call replaces the previous matrix with one in which
            // every cell is a default Color value. If either dimension is zero the array is empty,
            // and until the first call LedFramMatrix returns null.
            _ledMatrix = new Color[MatrixX, MatrixY];
        }

        /// <summary>
        /// Passing the region's own ColorList works: the new list is built from the old one before
        /// the field is reassigned, so the result is an equal but separate list.
        /// </summary>
        public void CopyColorList(List<byte> colorList)
        {
            // The list is copied, so later changes to the caller's list do not reach ColorList,
            // and changes here do not reach the caller. A null argument makes the List constructor
            // throw ArgumentNullException.
            ColorList = new List<byte>(colorList);
        }

        /// <summary>
        /// The setter stores the given reference without copying it, so the caller and the region
        /// then share one object. Assigning null is accepted.
        /// </summary>
        public MatrixYParam LedDynamic
        {
            // Returns whatever was last assigned, including null, so a caller reading members of
            // the result needs a null check once any code may have assigned null.
            get { return _ledDynamic; }
            // The previous MatrixYParam is simply dropped from this region. Other holders of it
            // keep an object the region no longer uses, and changes made through them are no
            // longer seen here.
            set { _ledDynamic = value; }
        }

       
    }
}
