/*
 * Maps effect byte codes to an image and a language key for an LED region, overriding
 * TgLedRegion's lookups. GetEffcetImage indexes the inherited LED_EFFECT_IMAGES table by the code,
 * with one code redirected. GetLanguageId casts the code to LedEffectIndex and picks a LangKey in
 * one switch. Neither method changes state, so they can be called in any order.
 */
using LangLibrary;
using ToolLibrary;

namespace BelteTor
{
    public class TgLedRegionOld : TgLedRegion
    {
        /// <summary>
        /// Adds no state of its own; all setup is done by the base constructor.
        /// </summary>
        public TgLedRegionOld()
            : base()
        {

        }

        /// <summary>
        /// Uses the effect code directly as an index into LED_EFFECT_IMAGES, so any code other than
        /// 9 must be a valid index there. For example, effect 4 returns LED_EFFECT_IMAGES[4].
        /// </summary>
        public override string GetEffcetImage(byte effect)
        {
            string Result;

            // Code 9 is redirected to entry 3, so it shares the image of code 3.
            if (effect == 9)
            {
                Result = LED_EFFECT_IMAGES[3];
            }
            else
            {
                Result = LED_EFFECT_IMAGES[effect];
            }

            return Result;
        }

        public override LangKey GetLanguageId(byte effect)
        {
            // Result starts as LangKey.Off, so any byte that matches no case, including values
            // with no named LedEffectIndex member, comes back as Off.
            LangKey Result = LangKey.Off;

            switch ((LedEffectIndex)effect)
            {
                case LedEffectIndex.Off: { Result = LangKey.Off; break; }
                case LedEffectIndex.Static: { Result = LangKey.Led_Static; break; }
                case LedEffectIndex.Breathing: { Result = LangKey.Led_Breathing; break; }
                case LedEffectIndex.Neon: { Result = LangKey.Led_Neon; break; }
                case LedEffectIndex.Reactive: { Result = LangKey.Led_Reactive; break; }

                case LedEffectIndex.Wave: { Result = LangKey.Led_Wave; break; }
                case LedEffectIndex.Raindrop: { Result = LangKey.Led_Raindrop; break; }
                case LedEffectIndex.Gather: { Result = LangKey.Led_Gather; break; }
                case LedEffectIndex.Ripple: { Result = LangKey.Led_Ripple; break; }
                // RunnningLight returns the Neon key, so both effects get the same text.
                case LedEffectIndex.RunnningLight: { Result = LangKey.Led_Neon; break; }
                case LedEffectIndex.Diffusion: { Result = LangKey.Led_Diffusion; break; }
                case LedEffectIndex.Starlit: { Result = LangKey.Led_Starlit; break; }
                case LedEffectIndex.Heatup: { Result = LangKey.Led_HeatUp; break; }
                case LedEffectIndex.CustomFrame1: { Result = LangKey.Led_CustomFrame1; break; }
                case LedEffectIndex.CustomFrame2: { Result = LangKey.Led_CustomFrame2; break; }
                case LedEffectIndex.CustomFrame3: { Result = LangKey.Led_CustomFrame3; break; }
                case LedEffectIndex.CustomFrame4: { Result = LangKey.Led_CustomFrame4; break; }
                case LedEffectIndex.CustomFrame5: { Result = LangKey.Led_CustomFrame5; break; }
                case LedEffectIndex.StreamingFrame: { Result = LangKey.Led_StreamingFrame; break; }

                case LedEffectIndex.Lap: { Result = LangKey.Led_Lap; break; }
                case LedEffectIndex.RainbowW: { Result = LangKey.Led_RainbowW; break; }
                case LedEffectIndex.LightWave: { Result = LangKey.Led_LightWave; break; }
                case LedEffectIndex.SteadyStream: { Result = LangKey.Led_SteadyStream; break; }

                // StartUp, AreaReactive, Heartbeat, Fluxay, HeartBreath, MoonBreath, StarBreath
                // and Other all return LangKey.Settings. Their Sw-prefixed counterparts, such as
                // SwAreaReactive, SwHeartbeat and SwFluxay, have keys of their own.
                case LedEffectIndex.StartUp: { Result = LangKey.Settings; break; }
                case LedEffectIndex.AreaReactive: { Result = LangKey.Settings; break; }
                case LedEffectIndex.LineReactive: { Result = LangKey.Led_LineReactive; break; }
                // Waterfall and SwWaterfall share Led_Waterfall, Scanning and SwScanning share
                // Led_TronScan, and LineReactive and SwLineReactive share Led_LineReactive.
                case LedEffectIndex.Waterfall: { Result = LangKey.Led_Waterfall; break; }
                case LedEffectIndex.Scanning: { Result = LangKey.Led_TronScan; break; }
                case LedEffectIndex.Heartbeat: { Result = LangKey.Settings; break; }
                case LedEffectIndex.Fluxay: { Result = LangKey.Settings; break; }
                case LedEffectIndex.HeartBreath: { Result = LangKey.Settings; break; }
                case LedEffectIndex.MoonBreath: { Result = LangKey.Settings; break; }
                case LedEffectIndex.StarBreath: { Result = LangKey.Settings; break; }
                case LedEffectIndex.SwAudioVisualizer: { Result = LangKey.Led_AudioSpectrum; break; }
                case LedEffectIndex.SwEnvironment: { Result = LangKey.Led_Environment; break; }
                case LedEffectIndex.SwWaterfall: { Result = LangKey.Led_Waterfall; break; }
                case LedEffectIndex.SwRainScene: { Result = LangKey.Led_RainScene; break; }
                case LedEffectIndex.SwScanning: { Result = LangKey.Led_TronScan; break; }
                case LedEffectIndex.SwFireworks: { Result = LangKey.Led_Fireworks; break; }
                case LedEffectIndex.SwCollision: { Result = LangKey.Led_Collision; break; }
                case LedEffectIndex.SwSingleLightUp: { Result = LangKey.Led_SingleLightUp; break; }
                case LedEffectIndex.SwLineReactive: { Result = LangKey.Led_LineReactive; break; }
                case LedEffectIndex.SwSnake: { Result = LangKey.Led_Snake; break; }
                case LedEffectIndex.SwCartoon: { Result = LangKey.Led_Cartoon; break; }
                case LedEffectIndex.SwFlowersBloom: { Result = LangKey.Lbl_Aw_Flowers; break; }
                case LedEffectIndex.SwVortex: { Result = LangKey.Lbl_Aw_Vortex; break; }
                case LedEffectIndex.SwWindowShades: { Result = LangKey.Lbl_Aw_Window; break; }
                case LedEffectIndex.SwFluctuate: { Result = LangKey.Lbl_Aw_FluctuateBackground; break; }
                case LedEffectIndex.SwRainbow: { Result = LangKey.Lbl_Aw_Rainbow; break; }
                case LedEffectIndex.SwAreaReactive: { Result = LangKey.Led_SensitiveAreaReactive; break; }
                case LedEffectIndex.SwHeartbeat: { Result = LangKey.Led_Heartbeat; break; }
                case LedEffectIndex.SwFluxay: { Result = LangKey.Led_Fluxay; break; }
                case LedEffectIndex.SwAudioBloom: { Result = LangKey.Lbl_Aw_MusicBlossom; break; }
                case LedEffectIndex.SwAudioRisingGlow: { Result = LangKey.Lbl_Aw_NotePulseBoost; break; }
                case LedEffectIndex.SwAudioSiege: { Result = LangKey.Lbl_Aw_MusicCastle; break; }
                case LedEffectIndex.SwAudioFieldExpand: { Result = LangKey.Lbl_Aw_WaveStretch; break; }
                case LedEffectIndex.SWAudioDiffusion: { Result = LangKey.Lbl_Aw_NoteDiffusion; break; }
                case LedEffectIndex.Other: { Result = LangKey.Settings; break; }
                // GamingGather leaves Result unchanged, so it also yields LangKey.Off.
                case LedEffectIndex.GamingGather: { break; }
            }

            return Result;
        }
    }
}
