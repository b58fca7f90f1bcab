/*
 * Animates LED regions one frame at a time. InitLedDynamicParam rebuilds each region's LedDynamic
 * state and seeds colours by LED type. SetLedFrame sends each frame to the single- or multi-LED
 * renderer, or blanks the region while performance mode is on. LedEffectTransition watches for a
 * change of active effect per region and resets that region when one is seen. Each MultiLedEffect*
 * method is called once per tick, advances counters kept in region.LedDynamic and writes colours
 * into region.LedFramMatrix, indexed [x, y] with x below MatrixX and y below MatrixY. Audio
 * diffusion also keeps state shared by all regions: _audioDatas, _recordStopTime and
 * _regionAudioDatas.
 */
using HidControl;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using ToolLibrary;

namespace BelteTor
{
    public partial class TgDevice : TgDeviceBase
    {
        /// <summary>
        /// 灯光设置
        /// </summary>
        public virtual void InitLedDynamicParam()
        {
            // The index i picks the region and also indexes the parallel tables WaveColorTabel,
            // LedColor and RaindropColorTabel. Each of those tables therefore needs at least
            // RegionList.Count entries, in the same order as RegionList.
            for (int i = 0; i < RegionList.Count; i++)
            {
                TgLedRegion region = RegionList[i];
                // The region's own reset runs first. Every assignment below then overrides
                // whatever that reset left in the same fields.
                region.InitLedDynamicParam();
                region.LedDynamic.TimeCount = 0;//时间参数
                region.LedDynamic.LedTimer = 0;
                // Holds one byte for each possible byte-sized index, 0 to 255.
                region.LedDynamic.KeyDown = new byte[256];

                // Opacity 0 together with Stage 0 makes breathing start from dark.
                // MultiLedEffectBreathing picks a new colour only when Stage and LedTimer are both
                // 0.
                region.LedDynamic.BreathingParam.Opacity = 0f;
                region.LedDynamic.BreathingParam.Stage = 0;//呼吸上半部分
                region.LedDynamic.BreathingParam.ColorId = 0;//呼吸当前颜色id

                region.LedDynamic.NeonParam.LoopId = 0;
                region.LedDynamic.NeonParam.Step = 0;
                // The start colour matches LoopId 0 and Step 0. The first neon interpolation
                // therefore begins exactly at LOOP_COLOR[0].
                region.LedDynamic.NeonParam.LoopColor = MatrixYParam.LOOP_COLOR[0];

                // The reactive effects read ReactiveParams in row-major order. Entry n maps to x =
                // n / MatrixY and y = n % MatrixY, so the list covers the MatrixX by MatrixY grid.
                region.LedDynamic.InitReactiveParam(region.MatrixX, region.MatrixY);

                region.LedDynamic.WaveParam.StartId = 0;
                region.LedDynamic.WaveParam.Flag = 0;
                // The array is sized from this region's wave colour table. MultiLedEffectWave
                // later reads WaveColors[y] for every y below MatrixY.
                region.LedDynamic.WaveParam.WaveColors = new Color[WaveColorTabel[i].Length];

                region.LedDynamic.RuninglightParam = new LedRunninglightParam(region.MatrixX, region.MatrixY);
                region.LedDynamic.RuninglightParam.Count = 10;

                region.LedDynamic.DiffusionParam = new LedDisffusionParam();

                region.LedDynamic.Diffusion2Param = new LedDisffusion2Param();
                region.LedDynamic.Diffusion2Param.IdOffset = new int[region.MatrixX * 2];

                // The existing starlit list is emptied in place rather than replaced.
                region.LedDynamic.StarlitParams.Clear();

                region.LedDynamic.LapParam = new LedLapParam();
                region.LedDynamic.LapParam.Count = 10;

                region.LedDynamic.RainbowWParam.Flag = 0;
                region.LedDynamic.RainbowWParam.Offset = 0;

                region.LedDynamic.LightWaveParam.Flag = 0;
                region.LedDynamic.LightWaveParam.Offset = 0;

                region.LedDynamic.SteadystreamParam.Flag = 0;
                region.LedDynamic.SteadystreamParam.Offset = 0;

                region.LedDynamic.AudiovisualizerParam.IsColorChanged = true;
                // Both grids match the region size. MultiLedEffectAudioDiffusion fills
                // MatrixColor[x, y] over the whole region before handing both grids to a parser.
                region.LedDynamic.AudiovisualizerParam.MatrixColor = new Color[region.MatrixX, region.MatrixY];
                region.LedDynamic.AudiovisualizerParam.MatrixBgColor = new Color[region.MatrixX, region.MatrixY];
                

                region.LedDynamic.WaterfallParam.StartId = 0;
                region.LedDynamic.WaterfallParam.Flag = 0;
                region.LedDynamic.WaterfallParam.WaveColors = new Color[WaveColorTabel[i].Length];

                region.LedDynamic.ScanParam = new LedScanParam();

                // 烟花
                region.LedDynamic.FireworksParam = new LedFireworksParam();

                // 碰撞
                region.LedDynamic.CollisionParam = new LedCollisionParam();

                // 线手
                region.LedDynamic.LineFingerParam = new LedLineFingerParam();

                // 卡通
                region.LedDynamic.CartoonParam = new LedCartoonParam();

                region.LedDynamic.SnakeParam = new LedSnakeParam();

                region.LedDynamic.SnakeParam1 = new LedSnakeParam1();

                region.LedDynamic.LoveParam = new LedLoveParam();

                region.LedDynamic.AreaReactive = new LedAreaReactive();

                region.LedDynamic.FluxayParam = new LedFluxayParam();

                region.LedDynamic.HeartBeatParam = new LedHeartBeat();

                // LedType chooses how colours are seeded. Single-LED regions take the device's
                // colour for index i in every single-colour field. Multi-LED regions start black,
                // with random or palette colours. Any other type keeps only the resets above.
                if (region.LedType == (int)MatrixRegionParam.SUPPORT_MATRIX_TYPE.SINGLE_LED)
                {
                    region.LedDynamic.StaticParam.Colour =
                        region.LedDynamic.BreathingParam.Colour =
                        region.LedDynamic.SteadystreamParam.Colour =
                        region.LedDynamic.RuninglightParam.Colour =
                        region.LedDynamic.LapParam.Colour =
                        region.LedDynamic.AudiovisualizerParam.RandColor =
                        region.LedDynamic.SteadystreamParam.Colour =
                        region.LedDynamic.AudiovisualizerParam.RandColor =
                        region.LedDynamic.ScanParam.SingleColor = ((ILedTg)this).LedColor[i];
                    // A one-entry array, so the rainbow-wave colour set holds only the device
                    // colour.
                    region.LedDynamic.RainbowWParam.RandColor = new Color[]
                    {
                        ((ILedTg)this).LedColor[i],
                    };

                    // The raindrop colour table for this index is replaced with a single colour.
                    // Raindrops in a single-LED region then use only the device colour.
                    RaindropColorTabel[i] = new Color[]
                    {
                        ((ILedTg)this).LedColor[i],
                    };

                    // Every reactive cell gets the same colour, so a triggered key lights in the
                    // device colour.
                    foreach (var item in region.LedDynamic.ReactiveParams)
                    {
                        item.Colour = ((ILedTg)this).LedColor[i];
                    }
                }
                else if (region.LedType == (int)MatrixRegionParam.SUPPORT_MATRIX_TYPE.MULTI_LED)
                {

                    // Multi-LED regions start black here. Static, breathing and the reactive
                    // effects load their colour from the profile on their first frame after a
                    // reset.
                    region.LedDynamic.StaticParam.Colour =
                        region.LedDynamic.BreathingParam.Colour =
                        region.LedDynamic.SteadystreamParam.Colour =
                        region.LedDynamic.RuninglightParam.Colour =
                        region.LedDynamic.LapParam.Colour =
                        region.LedDynamic.SteadystreamParam.Colour
                        = Color.FromRgb(0, 0, 0);
                    region.LedDynamic.AudiovisualizerParam.RandColor = LedInterface.GetRandColor();
                    // Color is a struct, so Array.Copy gives the region its own palette. Changing
                    // MultiColours later does not alter the shared RAND_COLOR_ARRAY.
                    region.LedDynamic.ScanParam.MultiColours = new Color[LedInterface.RAND_COLOR_ARRAY.Length];
                    Array.Copy(LedInterface.RAND_COLOR_ARRAY, region.LedDynamic.ScanParam.MultiColours, LedInterface.RAND_COLOR_ARRAY.Length);
                }

            }
        }

        /// <summary>关闭全部灯光</summary>
        public virtual bool TurnAllLedOff()
        {
            // Nothing assigns ret after this line, so callers get false whatever the loop does.
            bool ret = false;
            ILed dev = this as ILed;
            for (int i = 0; i < dev.RegionList.Count; i++)
            {
                // Resets the dynamic state of every region. It uses the same region reset as
                // TurnLedOff.
                dev.RegionList[i].InitLedDynamicParam();
            }
            
            return ret;
        }

        /// <summary>仅关闭单个灯区(专门用在单个灯区打开时)</summary>
        public virtual bool TurnLedOff(TgLedRegion region)
        {
            // Resets only this region's dynamic state, then always reports true.
            region.InitLedDynamicParam();
            return true;
        }

        /// <summary>设置灯光帧</summary>
        public virtual bool SetLedFrame(DeviceBase device, int regionSortId, int interval, object obj)
        {
            // regionSortId indexes the list directly. A value outside 0..Count-1 makes the List
            // indexer throw ArgumentOutOfRangeException.
            TgLedRegion region = (this as ILed).RegionList[regionSortId];

            IPerformaceInterface perf = this as IPerformaceInterface;
            // While performance mode is on, the whole region is painted black and true is
            // returned. No effect runs, so effect counters do not advance during that time.
            if (perf != null && perf.PerformaceStatus == (int)PERFORMANCE_STATUS.PERFORMANCE_ON)
            {
                for (int i = 0; i < region.MatrixX; i++)
                {
                    for (int j = 0; j < region.MatrixY; j++)
                    {
                        region.LedFramMatrix[i, j] = Color.FromRgb(0, 0, 0);
                    }
                }
                return true;
            }

            bool success = false;
            // Dispatch depends only on LedType. A region of any other type falls through and the
            // method returns false.
            if (region.LedType == (int)MatrixRegionParam.SUPPORT_MATRIX_TYPE.SINGLE_LED)
            {
                success = SetSingleLedFrame(device, regionSortId, interval, obj);
            }
            else if (region.LedType == (int)MatrixRegionParam.SUPPORT_MATRIX_TYPE.MULTI_LED)
            {
                success = SetMultiLedFrame(device, regionSortId, interval, obj);
            }
            return success;
        }

        /// <summary>特效状态转化设置</summary>
        public virtual bool LedEffectTransition(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam)
        {
            // _preLedEffect remembers the last active effect for each LedId. On the first frame
            // with a different effect, the timer is cleared, the new effect is recorded, the
            // region is reset and false is returned. Later frames with the same effect return
            // true.
            if (_preLedEffect[region.LedId] != ledParam.ActiveEffect)
            {
                region.LedDynamic.LedTimer = 0;//initialize
                _preLedEffect[region.LedId] = ledParam.ActiveEffect;
                TurnLedOff(region);
                return false;
            }
            return true;
        }

        /// <summary>
        /// A one-shot signal: it returns true only on the first call after LedTimer was reset to 0.
        /// The increment makes every later call return false until the next reset.
        /// </summary>
        public bool LedEffectOff(TgLedRegion region)
        {
            bool ret = false;
            if (region.LedDynamic.LedTimer == 0)
            {
                region.LedDynamic.LedTimer++;
                ret = true;
            }
            return ret;
        }

        /// <summary>静态灯</summary>
        public virtual bool MultiLedEffectStatic(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam)
        {
            bool ret = false;
            // Runs only on the first frame after a reset. It loads the colour from the profile and
            // floods the whole region with it.
            if (region.LedDynamic.LedTimer == 0)
            {
                region.LedDynamic.StaticParam.Colour = GetOneColorByProfile(ledParam, 0);
                for (int j = 0; j < region.MatrixX; j++)
                    for (int k = 0; k < region.MatrixY; k++)
                    {
                        region.LedFramMatrix[j, k] = region.LedDynamic.StaticParam.Colour;
                    }
            }
            // LedTimer counts from 1 up to 41 and then stops. True is returned when it reaches 10,
            // 20, 30 and 40. That gives four true frames after a reset, then false on every later
            // call while the static colour stays in the matrix.
            if (region.LedDynamic.LedTimer <= 40)
            {
                region.LedDynamic.LedTimer++;
                if (region.LedDynamic.LedTimer % 10 == 0) ret = true;
            }
            return ret;
        }

        /// <summary>呼吸灯</summary>
        public virtual bool MultiLedEffectBreathing(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam, int interval)
        {
            // A new colour is taken only at the start of a cycle, when Stage is 0 and LedTimer is
            // 0. TimeCount is passed by reference, so the helper may update it from one cycle to
            // the next.
            if ((region.LedDynamic.BreathingParam.Stage == 0) && (region.LedDynamic.LedTimer == 0))
            {
                region.LedDynamic.BreathingParam.Colour = GetOneColorByProfile(ledParam, ref region.LedDynamic.TimeCount);
            }
            double value = 0;
            // Speed scales how much time each call adds. With interval 30, slow adds 20, normal 30
            // and fast 45. At normal speed, stage 0 then lasts 1500 / 30 = 50 calls.
            if (ledParam.Speed == (byte)PROFILE_SPEED.SLOW)
            {
                value = (interval * 2 / 3.0);
            }
            else if (ledParam.Speed == (byte)PROFILE_SPEED.FAST)
            {
                value = (interval * 3 / 2.0);
            }
            else
            {
                value = (interval);
            }
            region.LedDynamic.LedTimer += (int)(value);

            // Cycle stages: 0 holds dark for 1500 time units, 1 fades in linearly over 1500, 2
            // holds full for 200, 3 fades out over 1900, and 4 takes off 0.01 per call until dark.
            // Stage 4 then goes back to Stage 0 with LedTimer 0, which triggers a new colour.
            switch (region.LedDynamic.BreathingParam.Stage)
            {
                case 0:
                    if (region.LedDynamic.LedTimer >= 1500)
                    {
                        region.LedDynamic.LedTimer = 0;
                        region.LedDynamic.BreathingParam.Stage = 1;
                    }
                    break;
                case 1:
                    // Opacity is LedTimer / 1500. For example, 750 gives 0.5. Once the timer
                    // passes 1500, opacity is pinned to exactly 1 in the branch below.
                    region.LedDynamic.BreathingParam.Opacity = (region.LedDynamic.LedTimer / 1500.0);
                    if (region.LedDynamic.LedTimer >= 1500)
                    {
                        region.LedDynamic.LedTimer = 0;
                        region.LedDynamic.BreathingParam.Stage = 2;
                        region.LedDynamic.BreathingParam.Opacity = 1;
                    }
                    break;
                case 2:
                    if (region.LedDynamic.LedTimer >= 200)
                    {
                        region.LedDynamic.LedTimer = 0;
                        region.LedDynamic.BreathingParam.Stage = 3;
                    }
                    break;
                case 3:
                    // The fade runs from 1 toward 0.05, because stage 3 stops at 1900 of 2000.
                    // With interval 30 it ends near 0.04, and stage 4 then needs about four more
                    // calls to reach 0.
                    region.LedDynamic.BreathingParam.Opacity = ((2000 - region.LedDynamic.LedTimer) / 2000.0);
                    if (region.LedDynamic.LedTimer >= 1900)
                    {
                        region.LedDynamic.LedTimer = 0;
                        region.LedDynamic.BreathingParam.Stage = 4;
                    }
                    break;
                case 4:
                    // Subtracting in steps can make Opacity dip slightly below 0. The check below
                    // then clamps it back to 0.0 and restarts the cycle.
                    region.LedDynamic.BreathingParam.Opacity -= 0.01;
                    if (region.LedDynamic.BreathingParam.Opacity <= 0)
                    {
                        region.LedDynamic.LedTimer = 0;
                        region.LedDynamic.BreathingParam.Stage = 0;
                        region.LedDynamic.BreathingParam.Opacity = 0.0;
                    }
                    break;
                default:
                    break;
            }

            for (int j = 0; j < region.MatrixX; j++)
                for (int k = 0; k < region.MatrixY; k++)
                {
                    // Only R, G and B are written in place through the array element, so each
                    // cell's alpha keeps its previous value. Opacity stays between 0 and 1, which
                    // keeps every channel inside 0 to 255.
                    region.LedFramMatrix[j, k].R = (byte)(region.LedDynamic.BreathingParam.Colour.R * (float)region.LedDynamic.BreathingParam.Opacity);
                    region.LedFramMatrix[j, k].G = (byte)(region.LedDynamic.BreathingParam.Colour.G * (float)region.LedDynamic.BreathingParam.Opacity);
                    region.LedFramMatrix[j, k].B = (byte)(region.LedDynamic.BreathingParam.Colour.B * (float)region.LedDynamic.BreathingParam.Opacity);
                }

            return true;
        }

        /// <summary>霓虹灯</summary>
        public virtual bool MultiLedEffectNeon(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam, int interval)
        {
            // The current LoopColor is drawn before it is advanced. Each frame therefore shows the
            // colour computed on the previous advancing frame.
            for (int i = 0; i < region.MatrixX; i++)
            {
                for (int j = 0; j < region.MatrixY; j++)
                {
                    region.LedFramMatrix[i, j] = region.LedDynamic.NeonParam.LoopColor;
                }
            }

            // Only calls whose device argument is this device advance the colour. Calls for
            // another device just repaint the current colour and return true.
            if (device == this)
            {
                // The colour advances once every third call. The two calls in between return false
                // even though the matrix was repainted.
                region.LedDynamic.LedTimer++;
                if (region.LedDynamic.LedTimer >= 3)
                {
                    region.LedDynamic.LedTimer = 0;
                }
                else
                {
                    return false;
                }

                //计算下一个颜色的ID
                int nextLoopId = region.LedDynamic.NeonParam.LoopId + 1;

                // LoopId and nextLoopId both wrap at 10. The loop therefore cycles through the
                // first ten LOOP_COLOR entries, and LOOP_COLOR_STEP needs at least ten entries
                // too.
                if (region.LedDynamic.NeonParam.LoopId >= 10)
                {
                    region.LedDynamic.NeonParam.LoopId = 0;
                    nextLoopId = region.LedDynamic.NeonParam.LoopId + 1;
                }

                if (nextLoopId >= 10)
                {
                    nextLoopId = 0;
                }
                double ALoopId, RLoopId, GLoopId, BLoopId;
                double ANext, RNext, GNext, BNext;
                byte ALoop, RLoop, GLoop, BLoop;

                ALoopId = MatrixYParam.LOOP_COLOR[region.LedDynamic.NeonParam.LoopId].A;

                RLoopId = MatrixYParam.LOOP_COLOR[region.LedDynamic.NeonParam.LoopId].R;

                GLoopId = MatrixYParam.LOOP_COLOR[region.LedDynamic.NeonParam.LoopId].G;

                BLoopId = MatrixYParam.LOOP_COLOR[region.LedDynamic.NeonParam.LoopId].B;

                ANext = MatrixYParam.LOOP_COLOR[nextLoopId].A;

                RNext = MatrixYParam.LOOP_COLOR[nextLoopId].R;

                GNext = MatrixYParam.LOOP_COLOR[nextLoopId].G;

                BNext = MatrixYParam.LOOP_COLOR[nextLoopId].B;

                // Each channel is interpolated as from + (to - from) / steps * Step. The two
                // branches give the same value for rising and falling channels. For example, going
                // from R 0 to R 200 with a step count of 50, Step 10 gives 40.
                if (ANext > ALoopId)
                {
                    ALoop = (byte)((ANext - ALoopId) / MatrixYParam.LOOP_COLOR_STEP[region.LedDynamic.NeonParam.LoopId] * region.LedDynamic.NeonParam.Step + ALoopId);
                }
                else
                {
                    ALoop = (byte)((ALoopId - (ALoopId - ANext) / MatrixYParam.LOOP_COLOR_STEP[region.LedDynamic.NeonParam.LoopId] * region.LedDynamic.NeonParam.Step));
                }
                if (RNext > RLoopId)
                {
                    RLoop = (byte)((RNext - RLoopId) / MatrixYParam.LOOP_COLOR_STEP[region.LedDynamic.NeonParam.LoopId] * region.LedDynamic.NeonParam.Step + RLoopId);
                }
                else
                {
                    RLoop = (byte)((RLoopId - (RLoopId - RNext) / MatrixYParam.LOOP_COLOR_STEP[region.LedDynamic.NeonParam.LoopId] * region.LedDynamic.NeonParam.Step));
                }
                if (GNext > GLoopId)
                {
                    GLoop = (byte)((GNext - GLoopId) / MatrixYParam.LOOP_COLOR_STEP[region.LedDynamic.NeonParam.LoopId] * region.LedDynamic.NeonParam.Step + GLoopId);
                }
                else
                {
                    GLoop = (byte)((GLoopId - (GLoopId - GNext) / MatrixYParam.LOOP_COLOR_STEP[region.LedDynamic.NeonParam.LoopId] * region.LedDynamic.NeonParam.Step));
                }
                if (BNext > BLoopId)
                {
                    BLoop = (byte)((BNext - BLoopId) / MatrixYParam.LOOP_COLOR_STEP[region.LedDynamic.NeonParam.LoopId] * region.LedDynamic.NeonParam.Step + BLoopId);
                }
                else
                {
                    BLoop = (byte)((BLoopId - (BLoopId - BNext) / MatrixYParam.LOOP_COLOR_STEP[region.LedDynamic.NeonParam.LoopId] * region.LedDynamic.NeonParam.Step));
                }
                // The interpolated channels, alpha included, become the colour drawn on the next
                // frame.
                region.LedDynamic.NeonParam.LoopColor = Color.FromArgb(ALoop, RLoop, GLoop, BLoop);
                // Reaching the step count for this segment moves to the next colour. Step is reset
                // to 0 and then incremented, so every segment after the first starts at Step 1.
                // The target colour is not repeated as the next segment's first frame.
                if (region.LedDynamic.NeonParam.Step >= MatrixYParam.LOOP_COLOR_STEP[region.LedDynamic.NeonParam.LoopId])
                {
                    region.LedDynamic.NeonParam.LoopId++;
                    region.LedDynamic.NeonParam.Step = 0;
                }
                region.LedDynamic.NeonParam.Step++;
            }
            return true;
        }

        /// <summary>键盘反应灯</summary>
        public virtual bool MultiLedEffectKeyboardReactive(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam)
        {
            // The first call after a reset only loads the profile colour into every reactive cell
            // and returns true. Fading starts from the next call.
            if (region.LedDynamic.LedTimer == 0)
            {
                region.LedDynamic.LedTimer++;
                Color color = GetOneColorByProfile(ledParam, 0);
                foreach (var item in region.LedDynamic.ReactiveParams)
                {
                    item.Colour = color;
                }
            }
            else
            {
                // STEP is the opacity lost per frame while a key fades. From full brightness that
                // takes 40 frames at slow, 20 at normal and 15 at fast (1 / 0.07 rounds up to 15).
                double STEP;
                if (ledParam.Speed == (byte)PROFILE_SPEED.SLOW)
                {
                    STEP = 0.025;
                }
                else if (ledParam.Speed == (byte)PROFILE_SPEED.FAST)
                {
                    STEP = 0.070;
                }
                else
                {
                    STEP = 0.05;
                }

                bool HasEffect = false;
                int id = 0;
                foreach (var item in region.LedDynamic.ReactiveParams)
                {
                    // Step -1 and any Step below -1 (such as the -2 set after a fade ends) skip
                    // the cell and do not count as activity. In both cases id still moves on, so
                    // the cell mapping stays aligned.
                    if (item.Step != -1)
                    {
                        if (item.Step < -1)
                        {
                            id++;
                            continue;
                        }

                        HasEffect = true;
                        // Row-major mapping. With MatrixY 6, id 14 gives x 2 and y 2.
                        int x = id / region.MatrixY;
                        int y = id % region.MatrixY;

                        // The cell is drawn with the opacity from the previous frame, before its
                        // step updates. A state change therefore shows one frame later.
                        region.LedFramMatrix[x, y].R = (byte)(item.Colour.R * (float)item.Opacity);
                        region.LedFramMatrix[x, y].G = (byte)(item.Colour.G * (float)item.Opacity);
                        region.LedFramMatrix[x, y].B = (byte)(item.Colour.B * (float)item.Opacity);

                        // Per-key state: 0 means just triggered and jumps to full. 1 holds at full
                        // until something outside this method sets Step 2. 2 fades by STEP per
                        // frame. 3 blanks the key and parks it at -2.
                        if (item.Step == 0)
                        {
                            item.Opacity = 1.0;
                            item.Step = 1;
                        }
                        else if (item.Step == 1)
                        {
                            item.Opacity += 0.5;
                            if (item.Opacity >= 1.0) item.Opacity = 1.0;
                        }
                        else if (item.Step == 2)
                        {
                            item.Opacity -= STEP;
                            if (item.Opacity <= 0)
                            {
                                item.Opacity = 0.0;
                                item.Step = 3;
                            }
                        }
                        else if (item.Step == 3)
                        {
                            item.Opacity = 0.0;
                            item.Step = -2;
                        }
                    }
                    id++;
                }

                // When no cell is in an active step, false is returned. The frame is left as it
                // was.
                if (!HasEffect)
                {
                    return HasEffect;
                }
            }

            return true;
        }

        /// <summary>鼠标反应灯</summary>
        public virtual bool MultiLedEffectMouseReactive(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam)
        {
            if (region.LedDynamic.LedTimer == 0)
            {
                region.LedDynamic.LedTimer++;
                Color color = GetOneColorByProfile(ledParam, 0);
                foreach (var item in region.LedDynamic.ReactiveParams)
                {
                    item.Colour = color;
                }
            }
            else
            {
                double STEP;
                if (ledParam.Speed == (byte)PROFILE_SPEED.SLOW)
                {
                    STEP = 0.025;
                }
                else if (ledParam.Speed == (byte)PROFILE_SPEED.FAST)
                {
                    STEP = 0.070;
                }
                else
                {
                    STEP = 0.05;
                }

                bool HasEffect = false;
                // The mouse effect drives the whole region from the first reactive entry only.
                // Here both -1 and -2 count as idle, because the test is Step > -1.
                var item = region.LedDynamic.ReactiveParams[0];
                if (item.Step > -1)
                {
                    HasEffect = true;
                    int lenX = region.MatrixX;
                    int lenY = region.MatrixY;
                    for (int i = 0; i < lenX; i++)
                    {
                        for (int j = 0; j < lenY; j++)
                        {

                            region.LedFramMatrix[i, j].R = (byte)(item.Colour.R * (float)item.Opacity);
                            region.LedFramMatrix[i, j].G = (byte)(item.Colour.G * (float)item.Opacity);
                            region.LedFramMatrix[i, j].B = (byte)(item.Colour.B * (float)item.Opacity);
                        }
                    }

                    // Same step sequence as the keyboard effect: trigger to full, hold, fade by
                    // STEP, then park at -2. The only difference is that the opacity is applied to
                    // every cell.
                    if (item.Step == 0)
                    {
                        item.Opacity = 1.0;
                        item.Step = 1;
                    }
                    else if (item.Step == 1)
                    {
                        item.Opacity += 0.5;
                        if (item.Opacity >= 1.0) item.Opacity = 1.0;
                    }
                    else if (item.Step == 2)
                    {
                        item.Opacity -= STEP;
                        if (item.Opacity <= 0)
                        {
                            item.Opacity = 0.0;
                            item.Step = 3;
                        }
                    }
                    else if (item.Step == 3)
                    {
                        item.Opacity = 0.0;
                        item.Step = -2;
                    }
                }

                if (!HasEffect)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>水波灯</summary>
        public virtual bool MultiLedEffectWave(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam, int interval)
        {
            ILedTg led = this as ILedTg;
            int value = 0;
            // Integer time added per call. With interval 30, slow adds 20, normal 30 and fast 60.
            // The fast factor here is 2, not the 1.5 used by breathing.
            if (ledParam.Speed == (byte)PROFILE_SPEED.SLOW)
            {
                value = (int)(interval * 2 / 3.0);
            }
            else if (ledParam.Speed == (byte)PROFILE_SPEED.FAST)
            {
                value = (int)(interval * 4 / 2.0);
            }
            else
            {
                value = interval;
            }
            // Flag accumulates time and is passed by reference to GetGradient, which may consume
            // it while producing the colours.
            region.LedDynamic.WaveParam.Flag += value;

            // Region Flag 0 or 1 selects gradient mode 0, and any other value selects mode 1. This
            // wave reads its colour table by region.ID, while InitLedDynamicParam sizes WaveColors
            // by list position.
            if ((region.Flag == 1) || (region.Flag == 0))
            {
                LedInterface.GetGradient(region.MatrixY, ref region.LedDynamic.WaveParam.Flag, 0,
                    ref region.LedDynamic.WaveParam.Idx,
                   ref region.LedDynamic.WaveParam.WaveColors, led.WaveColorTabel[region.ID]);
            }
            else
            {
                LedInterface.GetGradient(region.MatrixY, ref region.LedDynamic.WaveParam.Flag, 1, ref region.LedDynamic.WaveParam.Idx,
                    ref region.LedDynamic.WaveParam.WaveColors, led.WaveColorTabel[region.ID]);
            }
            for (int y = 0; y < region.MatrixY; y++)
            {
                for (int x = 0; x < region.MatrixX; x++)
                {
                    // Every x in the same row y gets WaveColors[y]. The colour therefore varies
                    // only along the Y axis.
                    region.LedFramMatrix[x, y] = region.LedDynamic.WaveParam.WaveColors[y];
                }
            }
            return true;
        }

        /// <summary>音频扩散</summary>
        public virtual bool MultiLedEffectAudioDiffusion(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam, int interval, object obj)
        {
            int value = 0;
            // Speed bytes scale the time added: 0x01 gives the interval as is, 0x03 doubles it,
            // and any other value gives 1.5 times. With interval 40 that is 40, 80 or 60.
            switch (ledParam.Speed)
            {
                case 0x01:
                    value = (int)(interval * 1.0);
                    break;
                case 0x03:
                    value = (int)(interval * 2.0);
                    break;
                default:
                    value = (int)(interval * 1.5);
                    break;
            }

            // On the first frame after a reset, the audio colour is taken from the profile.
            if (region.LedDynamic.LedTimer == 0)
            {
                region.LedDynamic.LedTimer++;
                region.LedDynamic.AudiovisualizerParam.RandColor = GetOneColorByProfile(ledParam, 0);
            }
            if (obj != null)
            {
                // The colour grid is refilled with the single audio colour before each parse. The
                // parser therefore always starts from a uniform grid.
                for (int x = 0; x < region.MatrixX; x++)
                {
                    for (int y = 0; y < region.MatrixY; y++)
                    {
                        region.LedDynamic.AudiovisualizerParam.MatrixColor[x, y] = region.LedDynamic.AudiovisualizerParam.RandColor;
                    }
                }
                // obj is expected to hold a double array of audio samples.
                double[] datas = (obj as double[]);
                double[] prevDatas;
                // A region with no stored samples gets null here. AreArraysEqual then reports a
                // difference, so the first samples for a region always count as changed.
                _regionAudioDatas.TryGetValue(region, out prevDatas);
                if (!AreArraysEqual(datas, prevDatas))
                {
                    // _recordStopTime counts changed frames whose peak is not above
                    // _maxAudioDataValue, once per frame however many regions draw it (_audioDatas
                    // holds the last samples of any region). FindMaxValue returns NaN for empty or
                    // all-NaN data, and NaN <= x is false, so such data resets the count.
                    if (!AreArraysEqual(datas, _audioDatas))
                    {
                        if (FindMaxValue(datas) <= _maxAudioDataValue)
                            _recordStopTime++;
                        else
                            _recordStopTime = 0;
                    }

                    // While the count of changed low-peak frames is at most 5, audio drives the
                    // frame. Any running ripples are cleared, the samples are parsed into the
                    // colour grids, a copy is stored, and the method returns true before the
                    // ripple code. Above 5, control falls through to the ripple animation.
                    if (_recordStopTime <= 5)
                    {
                        if (region.LedDynamic.AudioWaveKeys.Count != 0)
                        {
                            region.LedDynamic.AudioWaveKeys.Clear();
                            region.LedDynamic.Diffusion2Param.Flag = 0;
                        }

                        // IMouse is tested first, so a device that implements both interfaces uses
                        // the mouse parser.
                        if (this is IMouse)
                        {
                            ParseMouseAudiovisualData(region, datas, region.LedDynamic.AudiovisualizerParam.MatrixColor, region.LedDynamic.AudiovisualizerParam.MatrixBgColor);

                        }
                        else if (this is IKeyboard)
                        {
                            ParseKeyboardAudiovisualData(region, datas, region.LedDynamic.AudiovisualizerParam.MatrixColor, region.LedDynamic.AudiovisualizerParam.MatrixBgColor);
                        }
                        // Buffer.BlockCopy counts bytes, so the length is multiplied by
                        // sizeof(double), which is 8. The copy keeps the stored samples unchanged
                        // if the caller reuses its array. The same copy serves as both the shared
                        // and the per-region reference.
                        _audioDatas = new double[datas.Length];
                        Buffer.BlockCopy(datas, 0, _audioDatas, 0, datas.Length * sizeof(double));
                        _regionAudioDatas[region] = _audioDatas;
                        
                        return true;
                    }
                }
                // Unchanged samples, and changed ones past the low-peak limit, are stored the same
                // way. Control then continues into the ripple animation.
                _audioDatas = new double[datas.Length];
                Buffer.BlockCopy(datas, 0, _audioDatas, 0, datas.Length * sizeof(double));
                _regionAudioDatas[region] = _audioDatas;
            }

            // Flag collects time, and each 80 units runs one ripple step. With 60 added per call,
            // the totals go 60, 120→40, 100→20, 80→0, 60: three steps for every four calls.
            region.LedDynamic.Diffusion2Param.Flag += value;

            var DIFFUSION_SPEED = 80;

            if (region.LedDynamic.Diffusion2Param.Flag >= DIFFUSION_SPEED)
            {
                region.LedDynamic.Diffusion2Param.Flag -= DIFFUSION_SPEED;
                // 从队列ReactiveParams里找出所有step为0的单元，添加到一个列表中，将ReactiveParam里对应的单元step设为-1, 并创建相应的实体添加到AudioWaveKeys中
                for (int i = 0; i < region.LedDynamic.ReactiveParams.Count; i++)
                {
                    // Each reactive cell triggered with Step 0 becomes a new ripple. Setting Step
                    // to -1 makes sure the same trigger does not start a second ripple.
                    if (region.LedDynamic.ReactiveParams[i].Step == 0)
                    {
                        region.LedDynamic.ReactiveParams[i].Step = -1;
                        // The start index is clamped to the last cell, so a reactive list longer
                        // than the grid cannot point outside it.
                        int startId = Math.Min(i, region.MatrixX * region.MatrixY - 1);
                        var newRunParam = new AudioWaveRunParam
                        {
                            StartId = startId,
                            CurrentRadius = 0d,
                            MaxRadius = CalculateMaxRadius(startId, region.MatrixX, region.MatrixY),
                            Color = GetOneColorByProfile(ledParam, 0),
                            Stage = 1,
                            LitPixels = new bool[region.MatrixX, region.MatrixY],
                            FadeProgress = new int[region.MatrixX, region.MatrixY]
                        };
                        // In this block startY holds the row (the first matrix index, below
                        // MatrixX) and startX holds the column. With MatrixY 6, start id 15 lights
                        // cell [2, 3] at once.
                        int startX = newRunParam.StartId % region.MatrixY;
                        int startY = newRunParam.StartId / region.MatrixY;
                        startY = Math.Max(0, Math.Min(startY, region.MatrixX - 1));
                        startX = Math.Max(0, Math.Min(startX, region.MatrixY - 1));
                        newRunParam.LitPixels[startY, startX] = true;
                        newRunParam.FadeProgress[startY, startX] = 0;
                        region.LedFramMatrix[startY, startX] = newRunParam.Color;

                        region.LedDynamic.AudioWaveKeys.Add(newRunParam);
                    }

                }

                // 遍历AudioWaveKeys处理每一个添加进来的实体
                foreach (var waveKeys in region.LedDynamic.AudioWaveKeys.ToList())
                {
                    // 添加点亮键位逻辑
                    int startX = waveKeys.StartId % region.MatrixY;
                    // Same row and column split as at creation: startY is the first index, startX
                    // the second.
                    int startY = waveKeys.StartId / region.MatrixY;
                    startY = Math.Max(0, Math.Min(startY, region.MatrixX - 1));
                    startX = Math.Max(0, Math.Min(startX, region.MatrixY - 1));
                    bool StateCompletelyExited = true;
                    // Stage 1 grows a diamond by Manhattan distance, adding 2 to the radius per
                    // step and lighting each newly reached cell once. Every cell's distance is at
                    // most twice MaxRadius, so the cap guarantees every cell is lit before the
                    // stage ends.
                    if (waveKeys.Stage == 1)
                    {
                        // 逐键点亮
                        for (int key_y = 0; key_y < region.MatrixY; key_y++)
                        {
                            for (int key_x = 0; key_x < region.MatrixX; key_x++)
                            {
                                if (Math.Abs(key_x - startY) + Math.Abs(key_y - startX) <= waveKeys.CurrentRadius)
                                {
                                    if (!waveKeys.LitPixels[key_x, key_y])
                                    {
                                        waveKeys.LitPixels[key_x, key_y] = true;
                                        waveKeys.FadeProgress[key_x, key_y] = 0;
                                        region.LedFramMatrix[key_x, key_y] = waveKeys.Color;
                                    }
                                }
                                if (!waveKeys.LitPixels[key_x, key_y])
                                {
                                    StateCompletelyExited = false;
                                }
                            }
                        }
                        // For example, in a 4 by 6 region starting at id 0, MaxRadius is 5 and the
                        // farthest cell is at distance 8. Radii 0, 2, 4, 6 and 8 light everything,
                        // and then stage 2 begins.
                        waveKeys.CurrentRadius = Math.Min(waveKeys.CurrentRadius + 2d, waveKeys.MaxRadius * 2);
                        if (StateCompletelyExited || waveKeys.CurrentRadius >= waveKeys.MaxRadius * 2)
                        {
                            waveKeys.Stage = 2;
                            waveKeys.CurrentRadius = 0.0;
                            // The fade radius is 1.5 times the largest distance from the start
                            // cell to an edge. The start cell gets FadeProgress 3 so it begins
                            // dimming on the first stage-2 step.
                            waveKeys.Stage2MaxRadius = CalculateStage2MaxRadius(startY, startX, region.MatrixX, region.MatrixY);

                            //处理中心键
                            waveKeys.FadeProgress[startY, startX] = 3;
                        }
                    }

                    // second stage
                    else if (waveKeys.Stage == 2)
                    {
                        // The ring grows by 1 per step. The radius is raised before the ring test,
                        // so the first step marks distance 1, since the centre was already marked.
                        waveKeys.CurrentRadius = Math.Min(waveKeys.CurrentRadius + 1d, waveKeys.Stage2MaxRadius);
                        StateCompletelyExited = true;

                        for (int key_y = 0; key_y < region.MatrixY; key_y++)
                        {
                            for (int key_x = 0; key_x < region.MatrixX; key_x++)
                            {

                                //从内往外渐变
                                if (Math.Abs(key_x - startY) + Math.Abs(key_y - startX) == waveKeys.CurrentRadius)
                                {
                                    if (waveKeys.LitPixels[key_x, key_y])
                                    {
                                        waveKeys.FadeProgress[key_x, key_y] = 3;
                                    }

                                }

                                // A marked cell dims over three steps. FadeProgress falls 3→2→1→0,
                                // drawn with alpha 170, then 85, then black and unlit. Cells not
                                // yet reached stay at full colour.
                                if (waveKeys.FadeProgress[key_x, key_y] > 0)
                                {
                                    //渐暗直到熄灭
                                    waveKeys.FadeProgress[key_x, key_y]--;
                                    if (waveKeys.FadeProgress[key_x, key_y] > 0)
                                    {
                                        byte opacity = (byte)(waveKeys.FadeProgress[key_x, key_y] * 85);
                                        region.LedFramMatrix[key_x, key_y] = Color.FromArgb(opacity, waveKeys.Color.R, waveKeys.Color.G, waveKeys.Color.B);
                                        StateCompletelyExited = false;
                                    }
                                    else
                                    {
                                        waveKeys.LitPixels[key_x, key_y] = false;
                                        region.LedFramMatrix[key_x, key_y] = Colors.Black;
                                    }
                                }
                                else if (waveKeys.LitPixels[key_x, key_y])
                                {
                                    region.LedFramMatrix[key_x, key_y] = waveKeys.Color;
                                    StateCompletelyExited = false;
                                }
                            }
                        }

                        // The ripple ends when nothing is lit or the radius hits its limit. The
                        // limit can be fractional, for example 7.5, and cells beyond it are never
                        // faded. This final sweep blacks them out and unlights them.
                        if (StateCompletelyExited || waveKeys.CurrentRadius >= waveKeys.Stage2MaxRadius)
                        {
                            for (int key_y = 0; key_y < region.MatrixY; key_y++)
                            {
                                for (int key_x = 0; key_x < region.MatrixX; key_x++)
                                {
                                    if (waveKeys.LitPixels[key_x, key_y])
                                    {
                                        region.LedFramMatrix[key_x, key_y] = Colors.Black;
                                        waveKeys.LitPixels[key_x, key_y] = false;
                                    }
                                }
                            }
                            // Removing is allowed during the loop because the loop walks a ToList
                            // snapshot of AudioWaveKeys.
                            region.LedDynamic.AudioWaveKeys.Remove(waveKeys);
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// centerX is the row and centerY the column. For a 4 by 6 region centred at [2, 2], the
        /// edge distances are 2, 3, 2 and 1, giving 1.5 × 3 = 4.5.
        /// </summary>
        private double CalculateStage2MaxRadius(int centerX, int centerY, int matrixX, int matrixY)
        {
            int maxDistLeft = centerY;
            int maxDistRight = matrixY - 1 - centerY;
            int maxDistTop = centerX;
            int maxDistBottom = matrixX - 1 - centerX;
            return 1.5 * Math.Max(Math.Max(maxDistLeft, maxDistRight), Math.Max(maxDistTop, maxDistBottom));

        }

        /// <summary>
        /// Returns the largest straight distance from the start cell to any edge. Row = id /
        /// matrixY and column = id % matrixY. With 4 by 6 and id 14: row 2, column 2, edge
        /// distances 2, 3, 2, 1, result 3.
        /// </summary>
        private double CalculateMaxRadius(int startId, int matrixX, int matrixY)
        {
            //id是从左往右从上往下 
            if (startId < 0)
                startId = 0;
            if (startId >= matrixX * matrixY)
                startId = matrixX * matrixY - 1;
            int x = startId / matrixY;
            int y = startId % matrixY;

            int maxDistLeft = y; // 到左边界的距离
            int maxDistRight = matrixY - 1 - y; //到右边界的距离
            int maxDistTop = x; // 到上边界的距离
            int maxDistBottom = matrixX - 1 - x; //到下边界的距离

            return Math.Max(Math.Max(maxDistLeft, maxDistRight), Math.Max(maxDistTop, maxDistBottom));
        }
        /// <summary>
        /// Last samples seen by each region, keyed by the region object. They let
        /// MultiLedEffectAudioDiffusion tell new data from a repeat.
        /// </summary>
        private readonly Dictionary<TgLedRegion, double[]> _regionAudioDatas = new Dictionary<TgLedRegion, double[]>();

        /// <summary>
        /// Each channel is drawn independently from 0 to 255. FromRgb makes the colour fully
        /// opaque.
        /// </summary>
        private Color GetRandomColor()
        {
            Random random = new Random();

            byte r = (byte)random.Next(256);
            byte g = (byte)random.Next(256);
            byte b = (byte)random.Next(256);

            return Color.FromRgb(r, g, b);
        }
        /// <summary>
        /// Elements match when they differ by at most the tolerance. A NaN in either array never
        /// fails the test, because comparing NaN with &gt; is always false.
        /// </summary>
        public static bool AreArraysEqual(double[] arr1, double[] arr2, double tolerance = 1e-9)
        {
            // 1. 如果是同一个引用（或都是null），直接返回true
            if (arr1 == arr2) return true;
            // 2. 如果其中一个为null（另一个不为null），返回false
            if (arr1 == null || arr2 == null) return false;
            // 3. 长度不同，直接返回false
            if (arr1.Length != arr2.Length) return false;

            // 4. 带误差比较每个元素
            for (int i = 0; i < arr1.Length; i++)
            {
                if (Math.Abs(arr1[i] - arr2[i]) > tolerance)
                    return false;
            }
            return true;
        }
        /// <summary>
        /// Null and empty arrays count as all zero. NaN elements also pass, since Math.Abs(NaN)
        /// &gt; epsilon is false.
        /// </summary>
        private static bool IsAllZero(double[] array, double epsilon = 1e-15)
        {
            if (array == null || array.Length == 0)
                return true;
            foreach (double value in array)
            {
                if (Math.Abs(value) > epsilon)  // 处理浮点数精度误差
                    return false;
            }
            return true;
        }
        /// <summary>
        /// NaN values are skipped and the first other value seeds the maximum. Positive infinity
        /// returns at once, and an all-NaN array returns NaN. For example, [NaN, 2, 5, -1] gives 5.
        /// </summary>
        public static double FindMaxValue(double[] array)
        {
            if (array == null || array.Length == 0)
                return double.NaN;

            double max = array[0];
            bool hasMax = false;

            foreach (double value in array)
            {
                if (double.IsNaN(value)) continue; // 跳过 NaN

                if (!hasMax)
                {
                    max = value;
                    hasMax = true;
                    continue;
                }

                if (double.IsPositiveInfinity(value))
                    return double.PositiveInfinity; // 发现正无穷直接返回

                if (value > max || double.IsNegativeInfinity(max))
                    max = value;
            }

            return hasMax ? max : double.NaN;
        }
        /// <summary>雨滴灯</summary>
        public virtual bool MultiLedEffectRaindrop(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam)
        {
            // The raindrop state s_randropInfo and the colour id s_raindropTempId are not kept per
            // region. Every region drawn through this method advances the same state.
            ILedTg led = this as ILedTg;

            int id = 0;
            Color[] ledColors = new Color[region.MatrixX * region.MatrixY];
            // RaindropRun advances existing drops into ledColors, a row-major buffer where index x
            // * MatrixY + y holds cell [x, y].
            LedInterface.RaindropRun(ref s_randropInfo, ref ledColors, led.RaindropColorTabel[region.ID], region.MatrixX, region.MatrixY, ref s_raindropTempId);
            foreach (var item in region.LedDynamic.RaindropParams)
            {
                // Each pending drop entry starts a drop at its own cell. The colour id is threaded
                // through s_raindropTempId, so consecutive drops continue the colour sequence.
                // Setting Step to -1 makes each entry fire only once.
                if (item.Step != -1)
                {
                    int x = id / region.MatrixY;
                    int y = id % region.MatrixY;

                    item.ColorId = s_raindropTempId;
                    LedInterface.RaindropTrigger(ref s_randropInfo, ref ledColors, led.RaindropColorTabel[region.ID], x, y, region.MatrixX, region.MatrixY, ref item.ColorId);
                    s_raindropTempId = item.ColorId;
                    item.Step = -1;
                }
                id++;
            }
            for (int i = 0; i < region.MatrixX; i++)
            {
                for (int j = 0; j < region.MatrixY; j++)
                {
                    // Copies the row-major buffer back into the grid, using the same index as the
                    // drop mapping above.
                    region.LedFramMatrix[i, j] = ledColors[i * region.MatrixY + j];
                }
            }
            return true;
        }
    }
}
