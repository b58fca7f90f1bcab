/*
 * Per-frame animation steps for LED regions laid out as a MatrixX by MatrixY grid. Each method
 * keeps its progress in region.LedDynamic, which persists between calls, and writes colours into
 * region.LedFramMatrix. Most effects add elapsed time or a speed-scaled amount to a counter and
 * only draw once it passes a threshold; some then return false on waiting calls, while others
 * always return true. Several effects hand the pattern maths to LedInterface helpers that fill a
 * flat Color array, which is then copied into the grid row by row. The audio visualiser builds a
 * foreground and a background matrix, then passes FFT data to a mouse or keyboard parser.
 */
using HidControl;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace BelteTor
{
    public partial class TgDevice : TgDeviceBase
    {
        /// <summary>
        /// A trail of Count lit cells walks through the cells in the order held in
        /// RuninglightParam.Ids. The head is brightest and the trail fades linearly toward its
        /// tail. FirstId is the head's position in that order.
        /// </summary>
        public virtual bool MultiLedEffectKeyboardRunningLight(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam, int interval)
        {
            // LedTimer is used here only as a first-call marker: it resets the head and is made
            // nonzero so this block runs once.
            if (region.LedDynamic.LedTimer == 0)
            {
                region.LedDynamic.RuninglightParam.FirstId = 0;
                region.LedDynamic.LedTimer++;
            }

            // A new colour is taken from the profile each time the head is back at position 0, so
            // each pass can use a fresh colour.
            if (region.LedDynamic.RuninglightParam.FirstId == 0)
            {
                region.LedDynamic.RuninglightParam.Colour = GetOneColorByProfile(ledParam);
            }
            int WaveSpeed;
            // Speed picks the step period in the same units as interval: Speed 1 gives 80
            // (slowest), Speed 3 gives 40, and any other value gives 60.
            if (ledParam.Speed == 1)
            {
                WaveSpeed = 80;
            }
            else if (ledParam.Speed == 3)
            {
                WaveSpeed = 40;
            }
            else
            {
                WaveSpeed = 60;
            }

            // Flag accumulates elapsed time. With interval 20 and Speed 1, the first three calls
            // return false at 20, 40 and 60, and the fourth call steps at 80.
            region.LedDynamic.RuninglightParam.Flag += interval;
            if (region.LedDynamic.RuninglightParam.Flag < WaveSpeed)
            {
                return false;
            }
            // Whole WaveSpeed periods are removed until Flag drops below interval; any remainder
            // carries into the next call.
            while (region.LedDynamic.RuninglightParam.Flag >= interval)
            {
                region.LedDynamic.RuninglightParam.Flag -= WaveSpeed;
            }

            // runIds[i] is the cell id i positions behind the head. Positions past the last cell
            // clamp to the final entry of Ids while the trail drains off the end. Negative
            // positions leave the default value in place.
            int[] runIds = new int[region.LedDynamic.RuninglightParam.Count];
            for (int i = 0; i < region.LedDynamic.RuninglightParam.Count; i++)
            {
                if (region.LedDynamic.RuninglightParam.FirstId - i >= region.MatrixX * region.MatrixY)
                {
                    runIds[i] = region.LedDynamic.RuninglightParam.Ids[region.MatrixX * region.MatrixY - 1];
                }
                else if (region.LedDynamic.RuninglightParam.FirstId - i >= 0)
                {
                    runIds[i] = region.LedDynamic.RuninglightParam.Ids[region.LedDynamic.RuninglightParam.FirstId - i];
                }
            }

            // Count is a double so that the fade factor below is computed as a fraction rather
            // than truncated.
            double Count = region.LedDynamic.RuninglightParam.Count;
            // Cells are numbered with i outer and j inner, so cell [i,j] has Id i*MatrixY+j. This
            // is the value matched against runIds.
            int Id = 0x00;
            for (int i = 0; i < region.MatrixX; i++)
            {
                for (int j = 0; j < region.MatrixY; j++)
                {

                    // index is the cell's distance behind the head, and the brightness factor is
                    // (Count-index)/Count. With Count 4, the trail runs at 100%, 75%, 50% and 25%.
                    // IndexOf returns the first match, so a duplicated id gets the brighter share.
                    int index = Array.IndexOf(runIds, Id);
                    if (index >= 0)
                    {
                        int R = (int)(region.LedDynamic.RuninglightParam.Colour.R * (Count - index) / Count);

                        // Each channel is capped at 255 before the byte cast so an out-of-range
                        // product cannot wrap.
                        region.LedFramMatrix[i, j].R = (byte)(R > 255 ? 255 : R);

                        int G = (int)(region.LedDynamic.RuninglightParam.Colour.G * (Count - index) / Count);
                        region.LedFramMatrix[i, j].G = (byte)(G > 255 ? 255 : G);

                        int B = (int)(region.LedDynamic.RuninglightParam.Colour.B * (Count - index) / Count);
                        region.LedFramMatrix[i, j].B = (byte)(B > 255 ? 255 : B);
                    }
                    else
                    {
                        // Every cell outside the trail is blacked out on each drawn frame, so the
                        // previous frame's trail leaves nothing behind.
                        region.LedFramMatrix[i, j] = Color.FromRgb(0, 0, 0);
                    }
                    Id++;
                }
            }

            region.LedDynamic.RuninglightParam.FirstId++;
            // The head runs Count positions past the last cell so the tail can clear off before
            // the trail restarts. In a 3x4 region with Count 4, FirstId runs from 0 to 15 and
            // resets at 16.
            if (region.LedDynamic.RuninglightParam.FirstId >= region.MatrixX * region.MatrixY + region.LedDynamic.RuninglightParam.Count)
                region.LedDynamic.RuninglightParam.FirstId = 0;

            return true;
        }

        /// <summary>
        /// A single lit line (every cell whose j equals FirstId) bounces between j 0 and MatrixY-1.
        /// Here Count serves only as the direction: 0 means moving up and anything else means
        /// moving down.
        /// </summary>
        public virtual bool MultiLedEffectMouseRunningLight(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam, int interval)
        {
            // The colour is re-picked whenever the line is at index 0, which is once per bounce
            // cycle.
            if (region.LedDynamic.RuninglightParam.FirstId == 0)
            {
                region.LedDynamic.RuninglightParam.Colour = GetOneColorByProfile(ledParam);
            }

            int WaveSpeed;
            if (ledParam.Speed == 1)
            {
                WaveSpeed = 80;
            }
            else if (ledParam.Speed == 3)
            {
                WaveSpeed = 40;
            }
            else
            {
                WaveSpeed = 60;
            }

            // In this method LedTimer is the time accumulator, with the same 80/40/60 thresholds
            // as the keyboard running light, not a first-call marker.
            region.LedDynamic.LedTimer += interval;
            if (region.LedDynamic.LedTimer < WaveSpeed)
            {
                return false;
            }
            while (region.LedDynamic.LedTimer >= interval)
            {
                region.LedDynamic.LedTimer -= WaveSpeed;
            }

            for (int i = 0; i < region.MatrixX; i++)
            {
                for (int j = 0; j < region.MatrixY; j++)
                {
                    if (region.LedDynamic.RuninglightParam.FirstId == j)
                    {
                        region.LedFramMatrix[i, j] = region.LedDynamic.RuninglightParam.Colour;
                    }
                    else
                    {
                        region.LedFramMatrix[i, j] = Color.FromRgb(0, 0, 0);
                    }
                }
            }

            // The position moves one step per drawn frame in the direction held in Count.
            if (region.LedDynamic.RuninglightParam.Count == 0)
            {
                region.LedDynamic.RuninglightParam.FirstId++;
            }
            else
            {
                region.LedDynamic.RuninglightParam.FirstId--;
            }

            // At either end the position is clamped back and the direction flipped, so each end is
            // drawn twice. With MatrixY 3, the lit index runs 0,1,2,2,1,0,0,1,…
            if (region.LedDynamic.RuninglightParam.FirstId >= region.MatrixY)
            {
                region.LedDynamic.RuninglightParam.FirstId = region.MatrixY - 1;
                region.LedDynamic.RuninglightParam.Count = 1;
            }
            else if (region.LedDynamic.RuninglightParam.FirstId < 0)
            {
                region.LedDynamic.RuninglightParam.FirstId = 0;
                region.LedDynamic.RuninglightParam.Count = 0;
            }

            return true;
        }

        /// <summary>
        /// The public diffusion entry point forwards to the second variant.
        /// </summary>
        public virtual bool MultiLedEffectDiffusion(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam, int interval)
        {
            return MultiLedEffectDiffusion2(device, region, ledParam, interval);
        }

        /// <summary>
        /// Draws one diffusion step on every call with no timing gate. The colour comes from
        /// DiffusionColorTabel at the current ColorId. DiffusionRun advances Offset, Flag and
        /// ColorId through ref, and ledParam.Flag &gt; 1 is passed as its boolean option.
        /// </summary>
        public virtual bool MultiLedEffectDiffusion1(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam, int interval)
        {
            Color color = (this as ILedTg).DiffusionColorTabel[region.LedDynamic.DiffusionParam.ColorId];
            Color[] matrixColour = new Color[region.MatrixX * region.MatrixY];
            LedInterface.DiffusionRun(ref region.LedDynamic.DiffusionParam.Offset, ref matrixColour, color, region.MatrixX, region.MatrixY, ref region.LedDynamic.DiffusionParam.Flag, ref region.LedDynamic.DiffusionParam.ColorId, (ledParam.Flag > 1));

            // The flat array is row-major with MatrixY entries per row: element i*MatrixY+j goes
            // to [i,j]. Every LedInterface fill helper here uses the same layout.
            for (int i = 0; i < region.MatrixX; i++)
            {
                for (int j = 0; j < region.MatrixY; j++)
                {
                    region.LedFramMatrix[i, j] = matrixColour[i * region.MatrixY + j];
                }
            }
            return true;
        }

        public virtual bool MultiLedEffectDiffusion2(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam, int interval)
        {
            ILedTg led = this as ILedTg;

            // yCount is half of MatrixY rounded down, while yMax below rounds up. For MatrixY 5,
            // yCount is 2 and yMax is 3.
            int yCount = (region.MatrixY) / 2;
            int waveSpeed;
            // On the first call, IdOffset gets 2*MatrixX entries. Entry i is the start of row i,
            // and its mirror entry 2*MatrixX-1-i is that start plus yCount. For MatrixX 3 and
            // MatrixY 6, IdOffset is [0,6,12,15,9,3].
            if (region.LedDynamic.LedTimer == 0)
            {
                region.LedDynamic.LedTimer++;
                for (uint i = 0; i < region.MatrixX; i++)
                {
                    region.LedDynamic.Diffusion2Param.IdOffset[i] = region.MatrixY * (int)i;
                    region.LedDynamic.Diffusion2Param.IdOffset[(region.MatrixX * 2) - i - 1] = region.LedDynamic.Diffusion2Param.IdOffset[i] + yCount;
                }
            }

            // Speed scales the amount added per call rather than the threshold, which is fixed at
            // 100. Speed 1 adds two thirds of interval, Speed 3 adds double, and other values add
            // interval.
            if (ledParam.Speed == 1)
            {
                waveSpeed = (int)(interval * 2.0 / 3);
            }
            else if (ledParam.Speed == 3)
            {
                waveSpeed = (int)(interval * 4.0 / 2);
            }
            else
            {
                waveSpeed = interval;
            }

            // The test is strictly greater than 100. With interval 30 and Speed 1, 20 is added per
            // call, so the sixth call (120) steps and 20 carries over.
            region.LedDynamic.Diffusion2Param.Flag += waveSpeed;
            if (region.LedDynamic.Diffusion2Param.Flag > 100)
            {
                region.LedDynamic.Diffusion2Param.Flag -= 100;
                // Idx is reset to the table length once it has counted down to 0 or below.
                if (region.LedDynamic.Diffusion2Param.Idx <= 0)
                {
                    region.LedDynamic.Diffusion2Param.Idx = led.DiffusionColorTabel.Length;
                }

                Color[] matrixColour = new Color[region.MatrixX * region.MatrixY];
                uint yMax = (uint)(region.MatrixY / 2 + region.MatrixY % 2);

                LedInterface.DiffusionColorRun2(led.DiffusionColorTabel, ref matrixColour, region.MatrixX, region.MatrixY, (uint)yCount, yMax, region.LedDynamic.Diffusion2Param.Idx, region.LedDynamic.Diffusion2Param.IdOffset);
                for (int i = 0; i < region.MatrixX; i++)
                {
                    for (int j = 0; j < region.MatrixY; j++)
                    {
                        region.LedFramMatrix[i, j] = matrixColour[i * region.MatrixY + j];
                    }
                }

                // The direction depends on the device argument, not this. A device implementing
                // INewLedAlgorithm counts Idx up, and any other device counts it down.
                if (device is INewLedAlgorithm)
                {
                    region.LedDynamic.Diffusion2Param.Idx++;
                }
                else
                {
                    region.LedDynamic.Diffusion2Param.Idx--;
                }
            }
            // Returns true even on calls where the threshold was not crossed and nothing was
            // drawn.
            return true;
        }

        /// <summary>
        /// Random stars fade in and out at random cells. There is no interval parameter, so pacing
        /// is by call count alone.
        /// </summary>
        public virtual bool MultiLedEffectStarlit(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam)
        {
            ILedTg led = this as ILedTg;

            region.LedDynamic.LedTimer++;

            int WaveSpeed;
            // Speed 0 draws every 2nd call; otherwise the period is 4-Speed, so Speed 1 draws
            // every 3rd call and Speed 3 draws every call.
            if (ledParam.Speed == 0)
            {
                WaveSpeed = 2;
            }
            else
            {
                WaveSpeed = 4 - ledParam.Speed;
            }
            if (region.LedDynamic.LedTimer >= WaveSpeed)
            {
                region.LedDynamic.LedTimer = 0;
            }
            else
            {
                return false;
            }

            // At most one finished star (Step -1) is removed per drawn frame. The break also
            // leaves the foreach right after the list is modified.
            foreach (var starlit in region.LedDynamic.StarlitParams)
            {
                if (starlit.Step == -1)
                {
                    region.LedDynamic.StarlitParams.Remove(starlit);
                    break;
                }
            }

            // At most one new star is added per drawn frame, until the count reaches
            // MaxStarlitCount.
            if (region.LedDynamic.StarlitParams.Count < led.MaxStarlitCount)
            {
                Random r = new Random();
                int row = r.Next(0, 10000) % region.MatrixX;
                int col = r.Next(0, 10000) % region.MatrixY;
                // Fade steps fall between 0.05 and 0.0999 per frame. Next's upper bound is
                // exclusive, so the opacity value ranges from 128/255*0.95 ≈ 0.477 to 254/255*0.95
                // ≈ 0.946.
                double interval = r.Next(500, 1000) / 10000.0;
                double opacity = r.Next(128, 255) / 255.0 * 0.95;

                Color color;
                // The star colour is drawn at random from the profile colours if there are any,
                // otherwise from LedInterface's own random colour.
                List<Color> colorArray = LedInterface.DataToColorArray(ledParam.ColorList);
                if (colorArray.Count != 0)
                {
                    color = LedInterface.GetRandColor(colorArray.ToArray());
                }
                else
                {
                    color = LedInterface.GetRandColor();
                }

                region.LedDynamic.StarlitParams.Add(new LedStarlitParam(row, col, interval, opacity, color));
            }

            // Only star cells are written; all other cells keep what the frame already held. Each
            // star is drawn before its state advances.
            foreach (var starlit in region.LedDynamic.StarlitParams)
            {
                region.LedFramMatrix[starlit.Row, starlit.Col].R = (byte)(starlit.Colour.R * starlit.Opacity);
                region.LedFramMatrix[starlit.Row, starlit.Col].G = (byte)(starlit.Colour.G * starlit.Opacity);
                region.LedFramMatrix[starlit.Row, starlit.Col].B = (byte)(starlit.Colour.B * starlit.Opacity);

                // Step works as a small state machine. 0 fades in up to MaxOpacity, 1 fades out to
                // 0, and 2 lasts one more frame. At that frame the star is drawn at opacity 0,
                // which blanks its cell. Then it becomes -1 and is removed by the cleanup loop on
                // a later call.
                if (starlit.Step == 0)
                {
                    starlit.Opacity += starlit.Interval;

                    if (starlit.Opacity >= starlit.MaxOpacity)
                    {
                        starlit.Opacity = starlit.MaxOpacity;
                        starlit.Step = 1;
                    }
                }
                else if (starlit.Step == 1)
                {
                    starlit.Opacity -= starlit.Interval;
                    if (starlit.Opacity <= 0)
                    {
                        starlit.Opacity = 0;
                        starlit.Step = 2;
                    }
                }
                else if (starlit.Step == 2)
                {
                    starlit.Step = -1;
                }
            }
            return true;
        }

        public virtual bool MultiLedEffectLap(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam, int interval)
        {
            return true;
        }

        /// <summary>
        /// On the first call the palette is fixed. A full copy of RAND_COLOR_ARRAY is used when the
        /// profile has no colours; otherwise only the first profile colour is used.
        /// </summary>
        public virtual bool MultiLedEffectRainbowW(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam, int interval)
        {
            if (region.LedDynamic.LedTimer == 0)
            {
                List<Color> colorArray = LedInterface.DataToColorArray(ledParam.ColorList);
                if (colorArray.Count == 0)
                {
                    region.LedDynamic.RainbowWParam.RandColor = new Color[LedInterface.RAND_COLOR_ARRAY.Length];
                    Array.Copy(LedInterface.RAND_COLOR_ARRAY, region.LedDynamic.RainbowWParam.RandColor, LedInterface.RAND_COLOR_ARRAY.Length);
                }
                else
                {
                    region.LedDynamic.RainbowWParam.RandColor = new Color[] { colorArray[0] };
                }
                region.LedDynamic.LedTimer++;
            }

            // The speed scaling is the same as in Diffusion2: two thirds, double, or interval
            // itself.
            int RainbowSpeed;
            if (ledParam.Speed == 1)
            {
                RainbowSpeed = (int)(interval * 2.0 / 3);
            }
            else if (ledParam.Speed == 3)
            {
                RainbowSpeed = (int)(interval * 4.0 / 2);
            }
            else
            {
                RainbowSpeed = interval;
            }

            // LedTimer is both the first-call marker and the accumulator. After setup it is at
            // least 1, and it only loses 100 after exceeding 100, so it never returns to 0 and
            // setup does not rerun.
            region.LedDynamic.LedTimer += RainbowSpeed;

            if (region.LedDynamic.LedTimer > 100)
            {
                ILedTg led = this as ILedTg;
                region.LedDynamic.LedTimer -= 100;
                Color[] matrixColour = new Color[region.MatrixX * region.MatrixY];

                // RainbowWRun fills the flat array from led.RainbowArray and the palette,
                // advancing Flag and Offset through ref.
                LedInterface.RainbowWRun(led.RainbowArray, region.LedDynamic.RainbowWParam.RandColor, ref matrixColour, region.MatrixX, region.MatrixY, ref region.LedDynamic.RainbowWParam.Flag, ref region.LedDynamic.RainbowWParam.Offset);

                for (int i = 0; i < region.MatrixX; i++)
                {
                    for (int j = 0; j < region.MatrixY; j++)
                    {
                        region.LedFramMatrix[i, j] = matrixColour[i * region.MatrixY + j];
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Works the same way as RainbowW, but uses LightWaveArray and LightWaveRun and steps at a
        /// threshold of 80 instead of 100.
        /// </summary>
        public virtual bool MultiLedEffectLightWave(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam, int interval)
        {
            if (region.LedDynamic.LedTimer == 0)
            {
                List<Color> colorArray = LedInterface.DataToColorArray(ledParam.ColorList);
                if (colorArray.Count == 0)
                {
                    region.LedDynamic.LightWaveParam.RandColor = new Color[LedInterface.RAND_COLOR_ARRAY.Length];
                    Array.Copy(LedInterface.RAND_COLOR_ARRAY, region.LedDynamic.LightWaveParam.RandColor, LedInterface.RAND_COLOR_ARRAY.Length);
                }
                else
                {
                    region.LedDynamic.LightWaveParam.RandColor = new Color[] { colorArray[0] };
                }
                region.LedDynamic.LedTimer++;
            }

            int RainbowSpeed;
            if (ledParam.Speed == 1)
            {
                RainbowSpeed = (int)(interval * 2.0 / 3);
            }
            else if (ledParam.Speed == 3)
            {
                RainbowSpeed = (int)(interval * 4.0 / 2);
            }
            else
            {
                RainbowSpeed = interval;
            }

            region.LedDynamic.LedTimer += RainbowSpeed;

            // With interval 40 at default speed, LedTimer goes from 1 after setup to 41, then to
            // 81 on the second call, and drops back to 1. So every second call draws.
            if (region.LedDynamic.LedTimer > 80)
            {
                ILedTg led = this as ILedTg;
                region.LedDynamic.LedTimer -= 80;
                Color[] matrixColour = new Color[region.MatrixX * region.MatrixY];

                LedInterface.LightWaveRun(led.LightWaveArray, region.LedDynamic.LightWaveParam.RandColor, ref matrixColour, region.MatrixX, region.MatrixY, ref region.LedDynamic.LightWaveParam.Flag, ref region.LedDynamic.LightWaveParam.Offset);

                for (int i = 0; i < region.MatrixX; i++)
                {
                    for (int j = 0; j < region.MatrixY; j++)
                    {
                        region.LedFramMatrix[i, j] = matrixColour[i * region.MatrixY + j];
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// One colour is chosen on the first call: the first profile colour, or a random one if the
        /// profile has none. Timing uses SteadystreamParam.Flag, so LedTimer stays at 1 and only
        /// marks that setup has happened.
        /// </summary>
        public virtual bool MultiLedEffectSteadyStream(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam, int interval)
        {
            if (region.LedDynamic.LedTimer == 0)
            {
                List<Color> colorArray = LedInterface.DataToColorArray(ledParam.ColorList);
                if (colorArray.Count != 0)
                {
                    region.LedDynamic.SteadystreamParam.Colour = colorArray[0];
                }
                else
                {
                    region.LedDynamic.SteadystreamParam.Colour = LedInterface.GetRandColor();
                }
                region.LedDynamic.LedTimer++;
            }

            int SteadystreamSpeed;
            if (ledParam.Speed == 1)
            {
                SteadystreamSpeed = (int)(interval * 2.0 / 3);
            }
            else if (ledParam.Speed == 3)
            {
                SteadystreamSpeed = (int)(interval * 4.0 / 2);
            }
            else
            {
                SteadystreamSpeed = interval;
            }

            region.LedDynamic.SteadystreamParam.Flag += SteadystreamSpeed;

            // A step happens only when Flag is strictly above 70; the excess carries into the next
            // call.
            if (region.LedDynamic.SteadystreamParam.Flag > 70)
            {
                region.LedDynamic.SteadystreamParam.Flag -= 70;
                Color[] matrixColour = new Color[region.MatrixX * region.MatrixY];
                LedInterface.SteadyStreamRun(region.LedDynamic.SteadystreamParam.Colour, ref matrixColour, region.MatrixX, region.MatrixY, ref region.LedDynamic.SteadystreamParam.Offset);

                for (int i = 0; i < region.MatrixX; i++)
                {
                    for (int j = 0; j < region.MatrixY; j++)
                    {
                        region.LedFramMatrix[i, j] = matrixColour[i * region.MatrixY + j];
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// First fills AudiovisualizerParam.MatrixColor with a foreground chosen by
        /// AvsEffect[AvsMode]: static, wave or neon. Next it writes the background into both the
        /// frame and MatrixBgColor. Finally, if FFT data is given, a device-specific parser draws
        /// the bars from those two matrices.
        /// </summary>
        public virtual bool MultiLedEffectAudioVisualizer(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam, int interval, object obj)
        {
            if (region.LedDynamic.LedTimer == 0)
            {
                region.LedDynamic.AudiovisualizerParam.RandColor = GetOneColorByProfile(ledParam);
                region.LedDynamic.LedTimer++;
            }

            ILedTg led = this as ILedTg;
            // In static mode every cell gets the colour picked from the profile on the first call.
            if (led.AvsEffect[ledParam.AvsMode] == LedEffectIndex.Static)
            {
                for (int i = 0; i < region.MatrixX; i++)
                {
                    for (int j = 0; j < region.MatrixY; j++)
                    {
                        region.LedDynamic.AudiovisualizerParam.MatrixColor[i, j] = region.LedDynamic.AudiovisualizerParam.RandColor;
                    }
                }
            }
            else  if (led.AvsEffect[ledParam.AvsMode] == LedEffectIndex.Wave)
            {
                // In this mode Speed 3 scales interval by 1.5, not by 2 as in the other effects.
                int WaveSpeed;
                if (ledParam.Speed == 1)
                {
                    WaveSpeed = (int)(interval * 2.0 / 3);
                }
                else if (ledParam.Speed == 3)
                {
                    WaveSpeed = (int)(interval * 1.5);
                }
                else
                {
                    WaveSpeed = interval;
                }
                region.LedDynamic.WaveParam.Flag += WaveSpeed;
                // A region Flag of 0 or 1 passes direction 0 to GetGradient, and any other value
                // passes 1. GetGradient fills WaveColors along MatrixY from this region's
                // WaveColorTabel entry.
                if (region.Flag == 1 || region.Flag == 0)
                {
                    LedInterface.GetGradient(region.MatrixY, ref region.LedDynamic.WaveParam.Flag, 0, ref region.LedDynamic.WaveParam.Idx, ref region.LedDynamic.WaveParam.WaveColors, led.WaveColorTabel[region.ID]);
                }
                else
                {
                    LedInterface.GetGradient(region.MatrixY, ref region.LedDynamic.WaveParam.Flag, 1, ref region.LedDynamic.WaveParam.Idx, ref region.LedDynamic.WaveParam.WaveColors, led.WaveColorTabel[region.ID]);
                }

                // Every cell with the same j gets WaveColors[j], so the gradient runs along j.
                for (int j = 0; j < region.MatrixY; j++)
                {
                    for (int i = 0; i < region.MatrixX; i++)
                    {
                        region.LedDynamic.AudiovisualizerParam.MatrixColor[i, j] = region.LedDynamic.WaveParam.WaveColors[j];
                    }
                }
            }
            else if (led.AvsEffect[ledParam.AvsMode] == LedEffectIndex.Neon)
            {
                // The stored LoopColor is painted before it is advanced, so each frame shows the
                // colour from the previous step.
                for (int i = 0; i < region.MatrixX; i++)
                {
                    for (int j = 0; j < region.MatrixY; j++)
                    {
                        region.LedDynamic.AudiovisualizerParam.MatrixColor[i, j] = region.LedDynamic.NeonParam.LoopColor;
                    }
                }
                // The colour only advances when the device argument is this object. For other
                // devices the stored LoopColor is simply repainted.
                if (device == this)
                {
                    // Resetting to 0 also re-triggers the first-call block above, so the cycle is
                    // 1→2 (return false) then 3→0 (advance). The colour therefore steps on every
                    // second call. A false return skips the background and FFT parsing for that
                    // call.
                    region.LedDynamic.LedTimer++;
                    if (region.LedDynamic.LedTimer >= 3)
                    {
                        region.LedDynamic.LedTimer = 0;
                    }
                    else
                    {
                        return false;
                    }

                    // LoopId covers 10 LOOP_COLOR segments, numbered 0 to 9. nextLoopId wraps from
                    // 9 to 0, so the last segment blends back into the first.
                    int nextLoopId = region.LedDynamic.NeonParam.LoopId + 1;
                    if (region.LedDynamic.NeonParam.LoopId >= 10)
                    {
                        region.LedDynamic.NeonParam.LoopId = 0;
                        nextLoopId = region.LedDynamic.NeonParam.LoopId + 1;
                    }
                    if (nextLoopId >= 10)
                    {
                        nextLoopId = 0;
                    }

                    double a1 = MatrixYParam.LOOP_COLOR[region.LedDynamic.NeonParam.LoopId].A;
                    double r1 = MatrixYParam.LOOP_COLOR[region.LedDynamic.NeonParam.LoopId].R;
                    double g1 = MatrixYParam.LOOP_COLOR[region.LedDynamic.NeonParam.LoopId].G;
                    double b1 = MatrixYParam.LOOP_COLOR[region.LedDynamic.NeonParam.LoopId].B;

                    double a2 = MatrixYParam.LOOP_COLOR[nextLoopId].A;
                    double r2 = MatrixYParam.LOOP_COLOR[nextLoopId].R;
                    double g2 = MatrixYParam.LOOP_COLOR[nextLoopId].G;
                    double b2 = MatrixYParam.LOOP_COLOR[nextLoopId].B;

                    byte cha;
                    byte chr;
                    byte chg;
                    byte chb;

                    if (a2 > a1)
                    {
                        // Moves linearly from LOOP_COLOR[LoopId] toward LOOP_COLOR[nextLoopId] over
                        // LOOP_COLOR_STEP[LoopId] steps. Each channel is split by direction so the
                        // difference stays positive. With a1 0, a2 255 and 20 steps, Step 10 gives
                        // 127.
                        cha = (byte)((a2 - a1) / MatrixYParam.LOOP_COLOR_STEP[region.LedDynamic.NeonParam.LoopId] * region.LedDynamic.NeonParam.Step + a1);
                    }
                    else
                    {
                        cha = (byte)(a1 - (a1 - a2) / MatrixYParam.LOOP_COLOR_STEP[region.LedDynamic.NeonParam.LoopId] * region.LedDynamic.NeonParam.Step);
                    }

                    if (r2 > r1)
                    {
                        chr = (byte)((r2 - r1) / MatrixYParam.LOOP_COLOR_STEP[region.LedDynamic.NeonParam.LoopId] * region.LedDynamic.NeonParam.Step + r1);
                    }
                    else
                    {
                        chr = (byte)(r1 - (r1 - r2) / MatrixYParam.LOOP_COLOR_STEP[region.LedDynamic.NeonParam.LoopId] * region.LedDynamic.NeonParam.Step);
                    }

                    if (g2 > g1)
                    {
                        chg = (byte)((g2 - g1) / MatrixYParam.LOOP_COLOR_STEP[region.LedDynamic.NeonParam.LoopId] * region.LedDynamic.NeonParam.Step + g1);
                    }
                    else
                    {
                        chg = (byte)(g1 - (g1 - g2) / MatrixYParam.LOOP_COLOR_STEP[region.LedDynamic.NeonParam.LoopId] * region.LedDynamic.NeonParam.Step);
                    }

                    if (b2 > b1)
                    {
                        chb = (byte)((b2 - b1) / MatrixYParam.LOOP_COLOR_STEP[region.LedDynamic.NeonParam.LoopId] * region.LedDynamic.NeonParam.Step + b1);
                    }
                    else
                    {
                        chb = (byte)(b1 - (b1 - b2) / MatrixYParam.LOOP_COLOR_STEP[region.LedDynamic.NeonParam.LoopId] * region.LedDynamic.NeonParam.Step);
                    }

                    region.LedDynamic.NeonParam.LoopColor = Color.FromArgb(cha, chr, chg, chb);
                    // At the end of a segment, LoopId moves on and Step restarts. Step is
                    // incremented right after the reset, so the new segment is next computed at
                    // Step 1.
                    if (region.LedDynamic.NeonParam.Step >= MatrixYParam.LOOP_COLOR_STEP[region.LedDynamic.NeonParam.LoopId])
                    {
                        region.LedDynamic.NeonParam.LoopId++;
                        region.LedDynamic.NeonParam.Step = 0;
                    }
                    region.LedDynamic.NeonParam.Step++;
                }
            }

            // In synced mode the background is 30% of the foreground in each cell and is written
            // to both the frame and MatrixBgColor. A red channel of 200 becomes 60.
            if (ledParam.IsAvsBgSynced)
            {
                for (int i = 0; i < region.MatrixX; i++)
                {
                    for (int j = 0; j < region.MatrixY; j++)
                    {
                        region.LedFramMatrix[i, j].R = region.LedDynamic.AudiovisualizerParam.MatrixBgColor[i, j].R = (byte)(region.LedDynamic.AudiovisualizerParam.MatrixColor[i, j].R * 0.3);
                        region.LedFramMatrix[i, j].G = region.LedDynamic.AudiovisualizerParam.MatrixBgColor[i, j].G = (byte)(region.LedDynamic.AudiovisualizerParam.MatrixColor[i, j].G * 0.3);
                        region.LedFramMatrix[i, j].B = region.LedDynamic.AudiovisualizerParam.MatrixBgColor[i, j].B = (byte)(region.LedDynamic.AudiovisualizerParam.MatrixColor[i, j].B * 0.3);
                    }
                }
            }
            else
            {
                // Otherwise the background, and the whole frame, starts black.
                Color bgColor = Color.FromRgb(0, 0, 0);
                for (int i = 0; i < region.MatrixX; i++)
                {
                    for (int j = 0; j < region.MatrixY; j++)
                    {
                        region.LedFramMatrix[i, j] = region.LedDynamic.AudiovisualizerParam.MatrixBgColor[i, j] = bgColor;
                    }
                }
            }

            // Bars are only parsed when data is supplied. IMouse is tested first, so a device
            // implementing both interfaces uses the mouse parser.
            if (obj != null)
            {
                double[] fftData = obj as double[];
                if (this is IMouse)
                {
                    ParseMouseAudiovisualData(region, fftData, region.LedDynamic.AudiovisualizerParam.MatrixColor, region.LedDynamic.AudiovisualizerParam.MatrixBgColor);
                }
                else if (this is IKeyboard)
                {
                    ParseKeyboardAudiovisualData(region, fftData, region.LedDynamic.AudiovisualizerParam.MatrixColor, region.LedDynamic.AudiovisualizerParam.MatrixBgColor);
                }
            }
            return true;
        }

        /// <summary>
        /// Has no effect modes. Each call clears the frame and background to black and sets each
        /// cell's foreground to a SIDEAUDIO_COLOR entry, or to the first profile colour if the
        /// profile has any. The keyboard uses the _Side parser, and the mouse uses the same parser
        /// as the main visualiser.
        /// </summary>
        public virtual bool MultiLedEffectAudioVisualizer_Side(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam, int interval, object obj)
        {
            if (region.LedDynamic.LedTimer == 0)
            {
                region.LedDynamic.AudiovisualizerParam.RandColor = GetOneColorByProfile(ledParam);
                region.LedDynamic.LedTimer++;
            }

            Color bgColor = Color.FromRgb(0, 0, 0);
            // The profile colours are converted once per call, before the per-cell loop.
            List<Color> colorArray = LedInterface.DataToColorArray(ledParam.ColorList);
            for (int i = 0; i < region.MatrixX; i++)
            {
                for (int j = 0; j < region.MatrixY; j++)
                {
                    region.LedFramMatrix[i, j] = region.LedDynamic.AudiovisualizerParam.MatrixBgColor[i, j] = bgColor;

                    if (colorArray.Count == 0)
                    {
                        // The entries are cycled by j, so with 4 entries, j 5 uses entry 1.
                        region.LedDynamic.AudiovisualizerParam.MatrixColor[i, j] = MatrixYParam.SIDEAUDIO_COLOR[j % MatrixYParam.SIDEAUDIO_COLOR.Length];
                    }
                    else
                    {
                        region.LedDynamic.AudiovisualizerParam.MatrixColor[i, j] = colorArray[0];
                    }
                }
            }

            if (obj != null)
            {
                double[] fftData = obj as double[];
                if (this is IMouse)
                {
                    ParseMouseAudiovisualData(region, fftData, region.LedDynamic.AudiovisualizerParam.MatrixColor, region.LedDynamic.AudiovisualizerParam.MatrixBgColor);
                }
                else if (this is IKeyboard)
                {
                    ParseKeyboardAudiovisualData_Side(region, fftData, region.LedDynamic.AudiovisualizerParam.MatrixColor, region.LedDynamic.AudiovisualizerParam.MatrixBgColor);
                }
            }
            return true;
        }
    }
}
