/*
 * Draws one frame for a single-colour LED region on each timer tick and sends it to the device.
 * SetSingleLedFrame looks up the region and its profile settings by the same regionSortId. It
 * returns early while the boot animation or an effect transition holds the tick, then dispatches
 * on the active effect to one SingleLedEffect body. Bodies such as SingleLedEffectLineFinger
 * rewrite region.LedFramMatrix as MatrixX rows of MatrixY keys and keep their counters in
 * region.LedDynamic between calls. The matrix is pushed out through SetHidLedFrame only when the
 * body returns true.
 */
namespace BelteTor
{
    /// <summary>
    /// TgDevice carries every member of ILedTg; a product class with LEDs declares ILed or ILedTg,
    /// and the effect code reaches it through them.
    /// </summary>
    public partial class TgDevice : TgDeviceBase
    {
        /// <summary>
        /// Length of the collision light's trail (LedCollisionParam.RunLedIds).
        /// </summary>
        protected const int MAX_COLL_RUN_LED = 5;

        /// <summary>
        /// Raindrop state of every cell, kept by LedInterface.RaindropRun. Static like
        /// s_raindropTempId, so it is shared by all regions and instances and refitted when a
        /// region of another size draws.
        /// </summary>
        private static LedRaindropParam[] s_randropInfo;

        /// <summary>
        /// Most twinkling points the starlit effects keep at once.
        /// </summary>
        public virtual int MaxStarlitCount => 50;

        /// <summary>
        /// 单区灯效
        /// Frame of a single-colour region: the twin of SetMultiLedFrame over the SingleLedEffect
        /// bodies. Effects without a single-colour body draw nothing, and the current frame is
        /// sent again.
        /// </summary>
        public bool SetSingleLedFrame(DeviceBase device, int regionSortId, int interval, object obj)
        {
            // The instance must implement ILed; otherwise thisTg is null and reading RegionList on
            // the next line throws NullReferenceException.
            var thisTg = this as ILed;
            // regionSortId indexes both RegionList here and CurrentProfile.LedParams below, so the
            // two must list regions in the same order.
            var region = thisTg.RegionList[regionSortId];

            // While the boot animation runs, this returns false and the tick draws nothing.
            bool result = LedInterface.WaitforBootAnimation(thisTg, interval);
            if (!result)
            {
                return result;
            }

            // A region with no profile settings draws nothing and reports false, the same result
            // the caller sees for a tick the boot animation skipped.
            ProfileLedParam ledParam = CurrentProfile.LedParams[regionSortId];
            if (ledParam == null)
            {
                return false;
            }
            // LedEffectTransition runs before any effect body; when it returns false, no body runs
            // and nothing is sent.
            result = LedEffectTransition(device, region, ledParam);
            if (!result)
            {
                return result;
            }

            // ActiveEffect is cast straight to LedEffectIndex. A value with no case here falls to
            // default, and result still holds the true left by LedEffectTransition, which is why
            // the unchanged matrix goes out again.
            switch ((LedEffectIndex)ledParam.ActiveEffect)
            {
                case LedEffectIndex.Off:
                    result = LedEffectOff(region);
                    break;
                case LedEffectIndex.Static:
                    result = SingleLedEffectStatic(device, region);
                    break;
                case LedEffectIndex.Breathing:
                    result = SingleLedEffectBreathing(device, region, ledParam, interval);
                    break;
                case LedEffectIndex.Neon:
                    result = SingleLedEffectNeon(device, region, ledParam, interval);
                    break;
                case LedEffectIndex.Reactive:
                    // Reactive has separate keyboard and mouse bodies. On any other DevType
                    // neither runs, and result keeps the true from the transition step.
                    if (DevType == DeviceType.Keyboard)
                    {
                        result = SingleLedEffectKeyboardReactive(device, region, ledParam);
                    }
                    else if (DevType == DeviceType.Mouse)
                    {
                        result = SingleLedEffectMouseReactive(device, region, ledParam);
                    }
                    break;
                case LedEffectIndex.Wave:
                    result = SingleLedEffectWave(device, region, ledParam, interval);
                    break;
                case LedEffectIndex.Raindrop:
                    result = SingleLedEffectRaindrop(device, region);
                    break;
                case LedEffectIndex.RunnningLight:
                    if (DevType == DeviceType.Keyboard)
                    {
                        result = SingleLedEffectKeyboardRunningLight(device, region, ledParam, interval);
                    }
                    else if (DevType == DeviceType.Mouse)
                    {
                        result = SingleLedEffectMouseRunningLight(device, region, ledParam, interval);
                    }
                    break;
                case LedEffectIndex.Diffusion:
                    result = SingleLedEffectDiffusion(device, region, ledParam, interval);
                    break;
                case LedEffectIndex.Starlit:
                    result = SingleLedEffectStarlit(device, region, ledParam);
                    break;
                case LedEffectIndex.Lap:
                    result = SingleLedEffectLap(device, region, ledParam, interval);
                    break;
                case LedEffectIndex.RainbowW:
                    result = SingleLedEffectRainbowW(device, region, ledParam, interval);
                    break;
                case LedEffectIndex.LightWave:
                    result = SingleLedEffectLightWave(device, region, ledParam, interval);
                    break;
                case LedEffectIndex.SteadyStream:
                    result = SingleLedEffectSteadyStream(device, region, ledParam, interval);
                    break;
                // The plain and Sw-prefixed indexes of line reactive, waterfall and scanning share
                // one body, so both draw the same way here.
                case LedEffectIndex.LineReactive:
                case LedEffectIndex.SwLineReactive:
                    result = SingleLedEffectLineFinger(device, region, ledParam, interval);
                    break;
                case LedEffectIndex.Waterfall:
                case LedEffectIndex.SwWaterfall:
                    result = SingleLedEffectLightWaterfall(device, region, ledParam, interval);
                    break;
                case LedEffectIndex.Scanning:
                case LedEffectIndex.SwScanning:
                    result = SingleLedEffectScan(device, region, ledParam, interval);
                    break;
                // Only the audio visualizer and environment bodies receive obj, the extra data
                // passed into SetSingleLedFrame.
                case LedEffectIndex.SwAudioVisualizer:
                    result = SingleLedEffectAudioVisualizer(device, region, ledParam, interval, obj);
                    break;
                case LedEffectIndex.SwEnvironment:
                    result = SingleLedEffectEnvironment(device, region, ledParam, interval, obj);
                    break;
                case LedEffectIndex.SwRainScene:
                    result = SingleLedEffectRainScene(device, region, ledParam);
                    break;
                case LedEffectIndex.SwFireworks:
                    result = SingleLedEffectFireworks(device, region, ledParam, interval);
                    break;
                case LedEffectIndex.SwCollision:
                    result = SingleLedEffectCollision(device, region, ledParam, interval);
                    break;
                case LedEffectIndex.SwSingleLightUp:
                    result = SingleLedEffectSingleLightUp(device, region, ledParam);
                    break;
                case LedEffectIndex.SwCartoon:
                    result = SingleLedEffectCartoon(device, region, ledParam, interval);
                    break;
                case LedEffectIndex.SwSnake:
                    result = SingleLedEffectSnake(device, region, ledParam, interval);
                    break;
                default:
                    break;
            }
            // Only a successful draw reaches the HID device.
            if (result)
            {
                // Timed bodies such as SingleLedEffectLineFinger return false on ticks where their
                // timer has not yet reached a frame period, so no write is made on those ticks.
                // The matrix is sent with its dimensions, MatrixX rows by MatrixY columns.
                result = SetHidLedFrame(region.LedId, region.LedFramMatrix, region.MatrixX, region.MatrixY);
            }

            // This is the HID send result when a frame was drawn, and otherwise the first false
            // from the steps above.
            return result;
        }
    }
}
