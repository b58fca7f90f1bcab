/*
 * Builds an audio-driven animation for one LED region as one frame per column, where frame k
 * lights the k + 1 rightmost columns. The lit columns take either one profile colour or a per-row
 * gradient, depending on the effect that the profile's AvsMode maps to. State in region.LedDynamic
 * persists between calls: LedTimer and RandColor fix the colour on the first call, and the wave
 * phase values advance on every call. After the frames are built, the unlit background becomes
 * either a 30 percent tint of each cell's base colour or black, and that background is also
 * written to the region's frame matrix. When audio data is supplied and the device is a keyboard
 * but not a mouse, the frames and background are passed to ParseKeyboardAudioRisingGlow.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace BelteTor
{
    public partial class TgDevice : TgDeviceBase
    {

   
        #region 根据配置文件中AvsMode生成LedEffect


        /// <summary>
        /// 绘制光效：音频律动光效
        /// </summary>
        /// <param name="device">设备信息</param>
        /// <param name="region">选中的区域</param>
        /// <param name="ledParam">设备的LED参数</param>
        /// <param name="interval">定时器的时间间隔，一般都是传的10ms，但是如果界面配置用到了动态调节，传入的是界面设置的动态值</param>
        /// <returns>执行成功返回true,失败返回false</returns>
        public virtual bool MultiLedEffectAudioRisingGlow(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam, int interval, Object obj)
        {
            // 音频律动光效
            #region

            if (region.LedDynamic.LedTimer == 0)
            {
                // Runs only on the first call for this region, while LedTimer is still zero. The
                // first profile colour (index 0) becomes RandColor, which later calls reuse for
                // the static columns and the background tint.
                region.LedDynamic.AudiovisualizerParam.RandColor = GetOneColorByProfile(ledParam, 0);

                // Moving LedTimer off zero stops the colour from being picked again. Without it,
                // the colour would be re-read from the profile on every call.
                region.LedDynamic.LedTimer++;

            }
            #region
            // The effect table AvsEffect and the wave colour tables are read through the ILedTg
            // view of this device.
            ILedTg iLedTg = this as ILedTg;


            // There is one frame per column, so MatrixX = 8 gives eight frames, indexed 0 to 7.
            // The inner grids are created only by the Static or Wave branch below, and the
            // background pass and the keyboard hand-off then read them.
            Color[][,] frames = new Color[region.MatrixX][,];


            for (int j = 0; j < region.MatrixX; j++)
            {
                for (int i = 0; i < region.MatrixY; i++)
                {
                    // Resets every cell's base colour to RandColor on each call. The Wave branch
                    // overwrites it with the row gradient, and the synced background later takes
                    // 30 percent of it.
                    region.LedDynamic.AudiovisualizerParam.MatrixColor[j, i] = region.LedDynamic.AudiovisualizerParam.RandColor;
                }
            }

            // AvsMode selects an entry of AvsEffect, and only the Static and Wave entries build
            // frames in this method.
            if (iLedTg.AvsEffect[ledParam.AvsMode] == LedEffectIndex.Static)
            {
                // Frame frameI lights the frameI + 1 rightmost columns, so stepping through the
                // frames makes the lit block grow leftward from column MatrixX - 1.
                for (int frameI = 0; frameI < frames.Length; frameI++)
                {
                    // Each frame gets its own new grid, so frames share no cells and later
                    // per-frame edits stay local.
                    Color[,] colors = new Color[region.MatrixX, region.MatrixY];
                    //背景颜色
                    Color bgColor = Color.FromRgb(0, 0, 0);

                    for (int j = 0; j < region.MatrixX; j++)
                    {
                        for (int i = 0; i < region.MatrixY; i++)
                        {
                            // Every cell starts as opaque black. FromRgb sets alpha to 255, and
                            // the later #FF000000 comparison relies on that to find unlit cells.
                            colors[j, i] = bgColor;
                        }
                    }

                    // With an even column count, frames 0 to 5 get one to six lit columns, and any
                    // frame from 6 upward stays fully black. Example with MatrixX = 8: frame 3
                    // lights columns 7, 6, 5 and 4, while frames 6 and 7 are dark.
                    if (region.MatrixX % 2 == 0)
                    {
                        if (frameI == 0)
                        {
                            for (int row = 0; row < region.MatrixY; row++)
                            {
                                // Every row of the rightmost column gets the same colour, so the
                                // static effect is uniform from top to bottom.
                                colors[region.MatrixX - 1, row] = region.LedDynamic.AudiovisualizerParam.RandColor;
                            }
                        }
                        // Column MatrixX - 1 - frameI never drops below zero, because frameI only
                        // runs up to MatrixX - 1. For example, with MatrixX = 2 only frames 0 and
                        // 1 exist.
                        if(frameI == 1)
                        {
                            for (int row = 0; row < region.MatrixY; row++)
                            {
                                colors[region.MatrixX - 1, row] = region.LedDynamic.AudiovisualizerParam.RandColor;
                                colors[region.MatrixX - 1 - 1, row] = region.LedDynamic.AudiovisualizerParam.RandColor;
                            }
                        }
                        if (frameI == 2)
                        {
                            for (int row = 0; row < region.MatrixY; row++)
                            {
                                colors[region.MatrixX - 1, row] = region.LedDynamic.AudiovisualizerParam.RandColor;
                                colors[region.MatrixX - 1 - 1, row] = region.LedDynamic.AudiovisualizerParam.RandColor;
                                colors[region.MatrixX - 1 - 1 - 1, row] = region.LedDynamic.AudiovisualizerParam.RandColor;
                            }
                        }
                        if (frameI == 3)
                        {
                            for (int row = 0; row < region.MatrixY; row++)
                            {
                                colors[region.MatrixX - 1, row] = region.LedDynamic.AudiovisualizerParam.RandColor;
                                colors[region.MatrixX - 1 - 1, row] = region.LedDynamic.AudiovisualizerParam.RandColor;
                                colors[region.MatrixX - 1 - 1 - 1, row] = region.LedDynamic.AudiovisualizerParam.RandColor;
                                colors[region.MatrixX - 1 - 1 - 1 - 1, row] = region.LedDynamic.AudiovisualizerParam.RandColor;
                            }
                        }
                        if (frameI == 4)
                        {
                            for (int row = 0; row < region.MatrixY; row++)
                            {
                                colors[region.MatrixX - 1, row] = region.LedDynamic.AudiovisualizerParam.RandColor;
                                colors[region.MatrixX - 1 - 1, row] = region.LedDynamic.AudiovisualizerParam.RandColor;
                                colors[region.MatrixX - 1 - 1 - 1, row] = region.LedDynamic.AudiovisualizerParam.RandColor;
                                colors[region.MatrixX - 1 - 1 - 1 - 1, row] = region.LedDynamic.AudiovisualizerParam.RandColor;
                                colors[region.MatrixX - 1 - 1 - 1 - 1 - 1, row] = region.LedDynamic.AudiovisualizerParam.RandColor;
                            }
                        }
                        if (frameI == 5)
                        {
                            for (int row = 0; row < region.MatrixY; row++)
                            {
                                colors[region.MatrixX - 1, row] = region.LedDynamic.AudiovisualizerParam.RandColor;
                                colors[region.MatrixX - 1 - 1, row] = region.LedDynamic.AudiovisualizerParam.RandColor;
                                colors[region.MatrixX - 1 - 1 - 1, row] = region.LedDynamic.AudiovisualizerParam.RandColor;
                                colors[region.MatrixX - 1 - 1 - 1 - 1, row] = region.LedDynamic.AudiovisualizerParam.RandColor;
                                colors[region.MatrixX - 1 - 1 - 1 - 1 - 1, row] = region.LedDynamic.AudiovisualizerParam.RandColor;
                                colors[region.MatrixX - 1 - 1 - 1 - 1 - 1 - 1, row] = region.LedDynamic.AudiovisualizerParam.RandColor;
                            }
                        }

                    }

                    // With an odd column count, frames 0 to 4 get one to five lit columns and
                    // higher frames stay black. With MatrixX = 5 that covers every frame, and
                    // frame 4 lights all five columns.
                    if (region.MatrixX % 2 != 0)
                    {
                        if (frameI == 0)
                        {
                            for (int row = 0; row < region.MatrixY; row++)
                            {
                                colors[region.MatrixX - 1, row] = region.LedDynamic.AudiovisualizerParam.RandColor;
                            }
                        }
                        if (frameI == 1)
                        {
                            for (int row = 0; row < region.MatrixY; row++)
                            {
                                colors[region.MatrixX - 1, row] = region.LedDynamic.AudiovisualizerParam.RandColor;
                                colors[region.MatrixX - 1 - 1, row] = region.LedDynamic.AudiovisualizerParam.RandColor;
                            }
                        }
                        if (frameI == 2)
                        {
                            for (int row = 0; row < region.MatrixY; row++)
                            {
                                colors[region.MatrixX - 1, row] = region.LedDynamic.AudiovisualizerParam.RandColor;
                                colors[region.MatrixX - 1 - 1, row] = region.LedDynamic.AudiovisualizerParam.RandColor;
                                colors[region.MatrixX - 1 - 1 - 1, row] = region.LedDynamic.AudiovisualizerParam.RandColor;
                            }
                        }
                        if (frameI == 3)
                        {
                            for (int row = 0; row < region.MatrixY; row++)
                            {
                                colors[region.MatrixX - 1, row] = region.LedDynamic.AudiovisualizerParam.RandColor;
                                colors[region.MatrixX - 1 - 1, row] = region.LedDynamic.AudiovisualizerParam.RandColor;
                                colors[region.MatrixX - 1 - 1 - 1, row] = region.LedDynamic.AudiovisualizerParam.RandColor;
                                colors[region.MatrixX - 1 - 1 - 1 - 1, row] = region.LedDynamic.AudiovisualizerParam.RandColor;
                            }
                        }
                        if (frameI == 4)
                        {
                            for (int row = 0; row < region.MatrixY; row++)
                            {
                                colors[region.MatrixX - 1, row] = region.LedDynamic.AudiovisualizerParam.RandColor;
                                colors[region.MatrixX - 1 - 1, row] = region.LedDynamic.AudiovisualizerParam.RandColor;
                                colors[region.MatrixX - 1 - 1 - 1, row] = region.LedDynamic.AudiovisualizerParam.RandColor;
                                colors[region.MatrixX - 1 - 1 - 1 - 1, row] = region.LedDynamic.AudiovisualizerParam.RandColor;
                                colors[region.MatrixX - 1 - 1 - 1 - 1 - 1, row] = region.LedDynamic.AudiovisualizerParam.RandColor;
                            }
                        }
                    }
                    // This branch assigns every frame from 0 to MatrixX - 1, including the
                    // all-black ones.
                    frames[frameI] = colors;
                }
            }
            else if (iLedTg.AvsEffect[ledParam.AvsMode] == LedEffectIndex.Wave)
            {
                // runTime is how far the wave phase advances on this call, scaled from interval by
                // the Speed setting.
                int runTime;
                if (ledParam.Speed == 1)
                {
                    // For Speed 1 with interval 10, 20 / 3.0 = 6.67, which is truncated to 6.
                    runTime = (int)(interval * 2 / 3.0);
                }
                else if (ledParam.Speed == 3)
                {
                    // For Speed 3 with interval 10, the step is 15. Any other Speed value uses
                    // interval unchanged.
                    runTime = (int)(interval * (3 / 2.0));
                }
                else
                {
                    runTime = interval;
                }

                // WaveParam.Flag keeps accumulating across calls, so the gradient phase depends on
                // every earlier call for this region, not just this one.
                region.LedDynamic.WaveParam.Flag += runTime;

                // A region Flag of 0 or 1 passes 0 as the third GetGradient argument, and any
                // other value passes 1. That is the only difference between the two calls.
                if (region.Flag == 1 || region.Flag == 0)
                {
                    // Flag, Idx and WaveColors are passed by ref, so GetGradient can write updated
                    // values back into the region's wave state. It also receives MatrixY and this
                    // region's entry in WaveColorTabel, and the frame code below reads
                    // WaveColors[0] through WaveColors[MatrixY - 1].
                    LedInterface.GetGradient(region.MatrixY, ref region.LedDynamic.WaveParam.Flag, 0, ref region.LedDynamic.WaveParam.Idx, ref region.LedDynamic.WaveParam.WaveColors, iLedTg.WaveColorTabel[region.ID]);
                }
                else
                {
                    LedInterface.GetGradient(region.MatrixY, ref region.LedDynamic.WaveParam.Flag, 1, ref region.LedDynamic.WaveParam.Idx, ref region.LedDynamic.WaveParam.WaveColors, iLedTg.WaveColorTabel[region.ID]);
                }

                // Uses the same growing-column pattern as the Static branch, but each lit cell
                // takes the WaveColors entry for its row instead of a single colour.
                for (int frameI = 0; frameI < frames.Length; frameI++)
                {
                    Color[,] colors = new Color[region.MatrixX, region.MatrixY];
                    //背景颜色
                    Color bgColor = Color.FromRgb(0, 0, 0);



                    for (int j = 0; j < region.MatrixX; j++)
                    {
                        for (int i = 0; i < region.MatrixY; i++)
                        {
                            colors[j, i] = bgColor;
                        }
                    }

                    // The i and j loops visit every cell to set its MatrixColor to the row
                    // gradient. The column painting inside them writes the same values on each
                    // pass, so the frame ends up the same as after one pass. As in the Static
                    // branch, even MatrixX allows at most six lit columns.
                    if (region.MatrixX % 2 == 0)
                    {
                        for (int i = 0; i < region.MatrixY; i++)
                        {
                            for (int j = 0; j < region.MatrixX; j++)
                            {
                                if (frameI == 0)
                                {
                                    for (int row = 0; row < region.MatrixY; row++)
                                    {
                                        // Each row takes gradient entry row, so the colour varies
                                        // down each lit column while staying the same across the
                                        // lit columns.
                                        colors[region.MatrixX - 1, row] = region.LedDynamic.WaveParam.WaveColors[row];
                                    }
                                }
                                if (frameI == 1)
                                {
                                    for (int row = 0; row < region.MatrixY; row++)
                                    {
                                        colors[region.MatrixX - 1, row] = region.LedDynamic.WaveParam.WaveColors[row];
                                        colors[region.MatrixX - 1 - 1, row] = region.LedDynamic.WaveParam.WaveColors[row];
                                    }
                                }
                                if (frameI == 2)
                                {
                                    for (int row = 0; row < region.MatrixY; row++)
                                    {
                                        colors[region.MatrixX - 1, row] = region.LedDynamic.WaveParam.WaveColors[row];
                                        colors[region.MatrixX - 1 - 1, row] = region.LedDynamic.WaveParam.WaveColors[row];
                                        colors[region.MatrixX - 1 - 1 - 1, row] = region.LedDynamic.WaveParam.WaveColors[row];
                                    }
                                }
                                if (frameI == 3)
                                {
                                    for (int row = 0; row < region.MatrixY; row++)
                                    {
                                        colors[region.MatrixX - 1, row] = region.LedDynamic.WaveParam.WaveColors[row];
                                        colors[region.MatrixX - 1 - 1, row] = region.LedDynamic.WaveParam.WaveColors[row];
                                        colors[region.MatrixX - 1 - 1 - 1, row] = region.LedDynamic.WaveParam.WaveColors[row];
                                        colors[region.MatrixX - 1 - 1 - 1 - 1, row] = region.LedDynamic.WaveParam.WaveColors[row];
                                    }
                                }
                                if (frameI == 4)
                                {
                                    for (int row = 0; row < region.MatrixY; row++)
                                    {
                                        colors[region.MatrixX - 1, row] = region.LedDynamic.WaveParam.WaveColors[row];
                                        colors[region.MatrixX - 1 - 1, row] = region.LedDynamic.WaveParam.WaveColors[row];
                                        colors[region.MatrixX - 1 - 1 - 1, row] = region.LedDynamic.WaveParam.WaveColors[row];
                                        colors[region.MatrixX - 1 - 1 - 1 - 1, row] = region.LedDynamic.WaveParam.WaveColors[row];
                                        colors[region.MatrixX - 1 - 1 - 1 - 1 - 1, row] = region.LedDynamic.WaveParam.WaveColors[row];
                                    }
                                }
                                if (frameI == 5)
                                {
                                    for (int row = 0; row < region.MatrixY; row++)
                                    {
                                        colors[region.MatrixX - 1, row] = region.LedDynamic.WaveParam.WaveColors[row];
                                        colors[region.MatrixX - 1 - 1, row] = region.LedDynamic.WaveParam.WaveColors[row];
                                        colors[region.MatrixX - 1 - 1 - 1, row] = region.LedDynamic.WaveParam.WaveColors[row];
                                        colors[region.MatrixX - 1 - 1 - 1 - 1, row] = region.LedDynamic.WaveParam.WaveColors[row];
                                        colors[region.MatrixX - 1 - 1 - 1 - 1 - 1, row] = region.LedDynamic.WaveParam.WaveColors[row];
                                        colors[region.MatrixX - 1 - 1 - 1 - 1 - 1 - 1, row] = region.LedDynamic.WaveParam.WaveColors[row];
                                    }
                                }
                                // MatrixColor now follows the gradient row by row, replacing the
                                // RandColor set earlier. A synced background in Wave mode is
                                // therefore a dimmed copy of the gradient.
                                region.LedDynamic.AudiovisualizerParam.MatrixColor[j, i] = region.LedDynamic.WaveParam.WaveColors[i];
                            }
                        }

                    }

                    // As in the Static branch, odd column counts stop at five lit columns.
                    if (region.MatrixX % 2 != 0)
                    {
                        for (int i = 0; i < region.MatrixY; i++)
                        {
                            for (int j = 0; j < region.MatrixX; j++)
                            {
                                if (frameI == 0)
                                {
                                    for (int row = 0; row < region.MatrixY; row++)
                                    {
                                        colors[region.MatrixX - 1, row] = region.LedDynamic.WaveParam.WaveColors[row];
                                    }
                                }
                                if (frameI == 1)
                                {
                                    for (int row = 0; row < region.MatrixY; row++)
                                    {
                                        colors[region.MatrixX - 1, row] = region.LedDynamic.WaveParam.WaveColors[row];
                                        colors[region.MatrixX - 1 - 1, row] = region.LedDynamic.WaveParam.WaveColors[row];
                                    }
                                }
                                if (frameI == 2)
                                {
                                    for (int row = 0; row < region.MatrixY; row++)
                                    {
                                        colors[region.MatrixX - 1, row] = region.LedDynamic.WaveParam.WaveColors[row];
                                        colors[region.MatrixX - 1 - 1, row] = region.LedDynamic.WaveParam.WaveColors[row];
                                        colors[region.MatrixX - 1 - 1 - 1, row] = region.LedDynamic.WaveParam.WaveColors[row];
                                    }
                                }
                                if (frameI == 3)
                                {
                                    for (int row = 0; row < region.MatrixY; row++)
                                    {
                                        colors[region.MatrixX - 1, row] = region.LedDynamic.WaveParam.WaveColors[row];
                                        colors[region.MatrixX - 1 - 1, row] = region.LedDynamic.WaveParam.WaveColors[row];
                                        colors[region.MatrixX - 1 - 1 - 1, row] = region.LedDynamic.WaveParam.WaveColors[row];
                                        colors[region.MatrixX - 1 - 1 - 1 - 1, row] = region.LedDynamic.WaveParam.WaveColors[row];
                                    }
                                }
                                if (frameI == 4)
                                {
                                    for (int row = 0; row < region.MatrixY; row++)
                                    {
                                        colors[region.MatrixX - 1, row] = region.LedDynamic.WaveParam.WaveColors[row];
                                        colors[region.MatrixX - 1 - 1, row] = region.LedDynamic.WaveParam.WaveColors[row];
                                        colors[region.MatrixX - 1 - 1 - 1, row] = region.LedDynamic.WaveParam.WaveColors[row];
                                        colors[region.MatrixX - 1 - 1 - 1 - 1, row] = region.LedDynamic.WaveParam.WaveColors[row];
                                        colors[region.MatrixX - 1 - 1 - 1 - 1 - 1, row] = region.LedDynamic.WaveParam.WaveColors[row];
                                    }
                                }
                                region.LedDynamic.AudiovisualizerParam.MatrixColor[j, i] = region.LedDynamic.WaveParam.WaveColors[i];
                            }
                        }

                    }

                    // Every frame index is filled here too, and frames past the lit-column limit
                    // stay all black.
                    frames[frameI] = colors;
                }


            }
            #endregion

            // With background sync, unlit cells are tinted to 30 percent of their cell's
            // MatrixColor instead of staying black. Example: MatrixColor (200, 100, 50) gives (60,
            // 30, 15), with each channel truncated by the byte cast.
            if (ledParam.IsAvsBgSynced)
            {
                for (int j = 0; j < region.MatrixX; j++)
                {
                    for (int i = 0; i < region.MatrixY; i++)
                    {
                        for (int frameI = 0; frameI < frames.Length; frameI++)
                        {
                            // A cell counts as unlit only if it equals opaque black exactly, so a
                            // lit cell whose colour is itself opaque black is tinted too. Alpha
                            // stays at 255 because only R, G and B are assigned.
                            if (frames[frameI][j, i] == (Color)ColorConverter.ConvertFromString("#FF000000"))
                            {
                                // Assigning through the array element changes the stored Color in
                                // place, because an element of a multidimensional array is a
                                // variable, not a copy.
                                frames[frameI][j, i].R = (byte)(region.LedDynamic.AudiovisualizerParam.MatrixColor[j, i].R * 0.3);
                                frames[frameI][j, i].G = (byte)(region.LedDynamic.AudiovisualizerParam.MatrixColor[j, i].G * 0.3);
                                frames[frameI][j, i].B = (byte)(region.LedDynamic.AudiovisualizerParam.MatrixColor[j, i].B * 0.3);
                            }

                            // LedFramMatrix and MatrixBgColor receive the same dimmed colour. The
                            // value does not depend on frameI, so repeating this for every frame
                            // gives the same result.
                            region.LedFramMatrix[j, i].R = region.LedDynamic.AudiovisualizerParam.MatrixBgColor[j, i].R = (byte)(region.LedDynamic.AudiovisualizerParam.MatrixColor[j, i].R * 0.3);
                            region.LedFramMatrix[j, i].G = region.LedDynamic.AudiovisualizerParam.MatrixBgColor[j, i].G = (byte)(region.LedDynamic.AudiovisualizerParam.MatrixColor[j, i].G * 0.3);
                            region.LedFramMatrix[j, i].B = region.LedDynamic.AudiovisualizerParam.MatrixBgColor[j, i].B = (byte)(region.LedDynamic.AudiovisualizerParam.MatrixColor[j, i].B * 0.3);
                        }
                    }

                }
            }
            else
            {
                // Without sync, the stored background and the region's frame matrix are reset to
                // opaque black, which matches the unlit cells of the frames.
                Color bgColor = Color.FromRgb(0, 0, 0);
                for (int j = 0; j < region.MatrixX; j++)
                {
                    for (int i = 0; i < region.MatrixY; i++)
                    {
                        region.LedFramMatrix[j, i] = region.LedDynamic.AudiovisualizerParam.MatrixBgColor[j, i] = bgColor;
                    }
                }
            }

            #region 键盘画背景灯
            // obj carries the audio data. When it is null, the frames and background are still
            // built, but nothing is passed on.
            if (obj != null)
            {
                // The as cast yields null when obj is not a double array, and that null is passed
                // on unchanged.
                double[] audioDatas = obj as double[];

                // Only devices that are keyboards and not mice receive the frames. For any other
                // device, the frames are dropped once the background update is done.
                if (!(this is IMouse) && this is IKeyboard)
                {
                    // The keyboard routine receives all frames plus MatrixBgColor, which now holds
                    // either the 30 percent tint or black, depending on IsAvsBgSynced.
                    ParseKeyboardAudioRisingGlow(region, audioDatas, frames, region.LedDynamic.AudiovisualizerParam.MatrixBgColor);
                }
            }
            #endregion

            #endregion
            // This is the method's only return statement, and it yields true.
            return true;
        }
        #endregion
    }
}
