/*
 * Computes per-frame LED colours for a device's lighting regions, with one method per multi-zone
 * effect: an audio visualiser, screen-capture ambience and several animated patterns. Each method
 * is called repeatedly with a region and its profile settings, and writes its frame into
 * region.LedFramMatrix, indexed [row, column] with MatrixX rows and MatrixY columns. Most methods
 * keep their animation state in region.LedDynamic between calls, and do first-call setup when a
 * counter or Flag reads 0. Speed settings 1 and 3 either scale the elapsed interval or choose a
 * longer or shorter step time, and other values use a middle default. Gradients, fireworks and
 * collision motion are computed by LedInterface helpers, while the audio effect builds four
 * candidate frames and hands them to ParseKeyboardAudioFieldExpand.
 */
using HidControl;
using ToolLibrary;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using System.Windows.Media;
using TS = System.Threading;
using Microsoft.Win32;
using UiLibrary;
using LangLibrary;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows.Interop;
using Color = System.Windows.Media.Color;
using ColorConverter = System.Windows.Media.ColorConverter;

namespace BelteTor
{
    public partial class TgDevice : TgDeviceBase
    {
        /// <summary>
        /// 音频可视化
        /// </summary>
        /// <param name="interval">刷新间隔</param>
        /// <param name="obj">额外数据</param>
        public virtual bool MultiLedEffectAudioFieldExpand(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam, int interval, object obj)
        {
            // The device is cast to TgKeyboard, so any other device type throws
            // InvalidCastException here. The list must hold at least one key, because its last
            // entry anchors the offset scans below and every entry marks where a bar is drawn in
            // the frames.
            List<TgKeyboard.KeyPosition> MidRowKeyPosition = ((TgKeyboard)device).middleKeypositions;

            // Four frames are built side by side, each covering more of the matrix than the one
            // before. In Static mode k 0 lights only the key cells and k 3 lights every cell. They
            // are later passed together with the background matrix to
            // ParseKeyboardAudioFieldExpand.
            Color[][,] matrixs = new Color[4][,];
            // LedTimer at 0 marks the first call for this region. The colour is picked from the
            // profile once and then kept, because LedTimer no longer reads 0 on later calls.
            if (region.LedDynamic.LedTimer == 0)
            {
                region.LedDynamic.AudiovisualizerParam.RandColor = GetOneColorByProfile(ledParam, 0);

                region.LedDynamic.LedTimer += 1;
            }
            ILedTg led = this as ILedTg;
            // MatrixColor starts out filled with the chosen colour everywhere. The Wave branch
            // overwrites it with the gradient, and the background step scales it down.
            for (int i = 0; i < region.MatrixX; i++)
            {
                for (int j = 0; j < region.MatrixY; j++)
                {
                    region.LedDynamic.AudiovisualizerParam.MatrixColor[i, j] = region.LedDynamic.AudiovisualizerParam.RandColor;
                }
            }

            // These are the distances from the last mid-row key to the nearest cell with a nonzero
            // matrix id, scanning right for lastOffset and left for firstOffset. Either one stays
            // 0 when no such cell is found within the scanned range.
            int firstOffset = 0;
            int lastOffset = 0;

            for (int i = 1; i < region.MatrixY - MidRowKeyPosition[MidRowKeyPosition.Count - 1].Column; i++)
            {
                // MatrixIds is read row-major with MatrixY cells per row. Example: with the last
                // key at row 3, column 10 and MatrixY 21, the scan checks index 74, then 75 and so
                // on. A first nonzero hit at i = 2 makes lastOffset 2.
                if (((TgKeyboard)device).MatrixIds[(MidRowKeyPosition[MidRowKeyPosition.Count - 1].Row) * region.MatrixY + MidRowKeyPosition[MidRowKeyPosition.Count - 1].Column + i] != 0)
                {
                    lastOffset = i;
                    break;
                }
            }
            // The limit i < Column stops the left scan before column 0 is reached.
            for (int i = 1; i < MidRowKeyPosition[MidRowKeyPosition.Count - 1].Column; i++)
            {
                if (((TgKeyboard)device).MatrixIds[(MidRowKeyPosition[MidRowKeyPosition.Count - 1].Row) * region.MatrixY + MidRowKeyPosition[MidRowKeyPosition.Count - 1].Column - i] != 0)
                {
                    firstOffset = i;
                    break;
                }
            }
            // AvsMode selects the entry of AvsEffect, and only the Static and Wave styles fill the
            // four frames here.
            if (led.AvsEffect[ledParam.AvsMode] == LedEffectIndex.Static)
            {
                for (int k = 0; k < matrixs.Length; k++)
                {
                    Color[,] frame = new Color[region.MatrixX, region.MatrixY];
                    Color cOFF = Color.FromRgb(0, 0, 0);
                    for (int i = 0; i < region.MatrixX; i++)
                    {
                        for (int j = 0; j < region.MatrixY; j++)
                        {
                            frame[i, j] = cOFF;
                        }
                    }
                    // k 0 lights only the cells of the mid-row keys themselves.
                    if (k == 0)
                    {
                        for (int j = 0; j < MidRowKeyPosition.Count; j++)
                        {
                            frame[MidRowKeyPosition[j].Row, MidRowKeyPosition[j].Column] = region.LedDynamic.AudiovisualizerParam.RandColor;
                        }
                    }
                    // k 1 lights each key cell plus two cells on either side, which is five cells
                    // per key. Each key therefore needs at least two columns on both sides of it
                    // inside the frame.
                    if (k == 1)
                    {
                        for (int j = 0; j < MidRowKeyPosition.Count; j++)
                        {
                            frame[MidRowKeyPosition[j].Row, MidRowKeyPosition[j].Column] = region.LedDynamic.AudiovisualizerParam.RandColor;
                            for (int i = 1; i <= 2; i++)
                            {
                                frame[MidRowKeyPosition[j].Row, MidRowKeyPosition[j].Column - i] = region.LedDynamic.AudiovisualizerParam.RandColor;
                                frame[MidRowKeyPosition[j].Row, MidRowKeyPosition[j].Column + i] = region.LedDynamic.AudiovisualizerParam.RandColor;
                            }
                        }
                    }
                    if (k == 2)//环绕色
                    {
                        for (int j = 0; j < MidRowKeyPosition.Count; j++)
                        {
                            frame[MidRowKeyPosition[j].Row, MidRowKeyPosition[j].Column] = region.LedDynamic.AudiovisualizerParam.RandColor;

                            // firstOffset and lastOffset widen the band to the left and right. The
                            // same distances, measured from the last key, are used for every key.
                            for (int i = 1; i <= firstOffset; i++)
                            {
                                frame[MidRowKeyPosition[j].Row, MidRowKeyPosition[j].Column - i] = region.LedDynamic.AudiovisualizerParam.RandColor;
                            }
                            for (int i = 1; i <= lastOffset; i++)
                            {
                                frame[MidRowKeyPosition[j].Row, MidRowKeyPosition[j].Column + i] = region.LedDynamic.AudiovisualizerParam.RandColor;
                            }

                        }
                    }
                    // k 3 writes all MatrixX rows of every column, which fills the whole frame.
                    if (k == 3)
                    {
                        for (int z = 0; z < region.MatrixY; z++)
                        {
                            for (int j = 1; j <= region.MatrixX; j++)
                            {
                                frame[region.MatrixX - j, z] = region.LedDynamic.AudiovisualizerParam.RandColor;
                            }
                        }
                    }
                    matrixs[k] = frame;
                }
            }
            else if (led.AvsEffect[ledParam.AvsMode] == LedEffectIndex.Wave)
            {
                // Speed 1 advances the gradient by two thirds of the interval and Speed 3 by one
                // and a half times it. For interval 30 that is 20 or 45, and any other speed uses
                // 30.
                int runIntverval;

                if (ledParam.Speed == 1)
                {
                    runIntverval = (int)(interval * 2 / 3.0);
                }
                else if (ledParam.Speed == 3)
                {
                    runIntverval = (int)(interval * 3 / 2.0);
                }
                else
                {
                    runIntverval = interval;
                }

                // Flag accumulates elapsed time. GetGradient receives it by reference together
                // with Idx and WaveColors, which carry the gradient position from call to call.
                region.LedDynamic.WaveParam.Flag += runIntverval;
                // A region.Flag of 0 or 1 passes 0 as the direction argument, and any other value
                // passes 1.
                if (region.Flag == 1 || region.Flag == 0)
                {
                    LedInterface.GetGradient(
                        region.MatrixY, ref (region.LedDynamic.WaveParam.Flag),
                        0, ref (region.LedDynamic.WaveParam.Idx),
                        ref (region.LedDynamic.WaveParam.WaveColors), led.WaveColorTabel[region.ID]
                        );
                }
                else
                {
                    LedInterface.GetGradient(
                        region.MatrixY, ref (region.LedDynamic.WaveParam.Flag),
                        1, ref (region.LedDynamic.WaveParam.Idx),
                        ref (region.LedDynamic.WaveParam.WaveColors), led.WaveColorTabel[region.ID]
                        );
                }
                for (int k = 0; k < matrixs.Length; k++)
                {
                    Color[,] frame = new Color[region.MatrixX, region.MatrixY];
                    Color cOFF = Color.FromRgb(0, 0, 0);
                    // Each frame is cleared to black. MatrixColor is set per column from
                    // WaveColors, so every row of a column shares the same background colour.
                    for (int i = 0; i < region.MatrixX; i++)
                    {
                        for (int j = 0; j < region.MatrixY; j++)
                        {
                            frame[i, j] = cOFF;
                            region.LedDynamic.AudiovisualizerParam.MatrixColor[i, j] = region.LedDynamic.WaveParam.WaveColors[j];
                        }
                    }
                    // The body below does not depend on i, so each pass over the rows writes the
                    // same cells with the same colours.
                    for (int i = 0; i < region.MatrixX; i++)
                    {
                        if (k == 0)
                        {
                            for (int j = 0; j < MidRowKeyPosition.Count; j++)
                            {
                                frame[MidRowKeyPosition[j].Row, MidRowKeyPosition[j].Column] = region.LedDynamic.WaveParam.WaveColors[MidRowKeyPosition[j].Column];
                            }
                        }
                        if (k == 1)
                        {
                            // k 1 leaves out the last key. It extends each remaining key by
                            // offsets from 0 up to the smaller of firstOffset and lastOffset minus
                            // one, equally on both sides. Offset 0 rewrites the key cell itself.
                            for (int j = 0; j < MidRowKeyPosition.Count - 1; j++)
                            {
                                frame[MidRowKeyPosition[j].Row, MidRowKeyPosition[j].Column] = region.LedDynamic.WaveParam.WaveColors[MidRowKeyPosition[j].Column];
                                int minOffset = firstOffset > lastOffset ? lastOffset : firstOffset;
                                for (int offset = 0; offset < minOffset; offset++)
                                {
                                    frame[MidRowKeyPosition[j].Row, MidRowKeyPosition[j].Column - offset] = region.LedDynamic.WaveParam.WaveColors[MidRowKeyPosition[j].Column - offset];
                                    frame[MidRowKeyPosition[j].Row, MidRowKeyPosition[j].Column + offset] = region.LedDynamic.WaveParam.WaveColors[MidRowKeyPosition[j].Column + offset];
                                }
                            }
                        }
                        if (k == 2)
                        {
                            for (int j = 0; j < MidRowKeyPosition.Count; j++)
                            {
                                // Each lit cell takes the gradient colour of its own column, so
                                // the band shows the same moving gradient as the background.
                                frame[MidRowKeyPosition[j].Row, MidRowKeyPosition[j].Column] = region.LedDynamic.WaveParam.WaveColors[MidRowKeyPosition[j].Column];
                                for (int offset = 1; offset <= firstOffset; offset++)
                                {
                                    frame[MidRowKeyPosition[j].Row, MidRowKeyPosition[j].Column - offset] = region.LedDynamic.WaveParam.WaveColors[MidRowKeyPosition[j].Column - offset];
                                }
                                for (int offset = 1; offset <= lastOffset; offset++)
                                {
                                    frame[MidRowKeyPosition[j].Row, MidRowKeyPosition[j].Column + offset] = region.LedDynamic.WaveParam.WaveColors[MidRowKeyPosition[j].Column + offset];
                                }
                            }
                        }
                        // k 3 fills every cell with the gradient colour of its column.
                        if (k == 3)
                        {
                            for (int j = 0; j < region.MatrixY; j++)
                            {
                                for (int x = 1; x <= region.MatrixX; x++)
                                {
                                    frame[region.MatrixX - x, j] = region.LedDynamic.WaveParam.WaveColors[j];
                                }
                            }
                        }
                    }
                    matrixs[k] = frame;
                }
            }

            // With background sync on, cells still black in any frame become 30% of the
            // MatrixColor brightness, and LedFramMatrix and MatrixBgColor receive the same dimmed
            // colour. Example: a MatrixColor of (200, 100, 50) gives (60, 30, 15).
            if (ledParam.IsAvsBgSynced)
            {
                for (int i = 0; i < region.MatrixX; i++)
                {
                    for (int j = 0; j < region.MatrixY; j++)
                    {
                        for (int k = 0; k < matrixs.Length; k++)
                        {
                            // #FF000000 is opaque black, the same value as the cOFF fill used
                            // while building the frames, so only cells that no branch lit are
                            // replaced. The alpha channel is left unchanged.
                            if (matrixs[k][i, j] == (Color)ColorConverter.ConvertFromString("#FF000000"))
                            {
                                matrixs[k][i, j].R = (byte)(region.LedDynamic.AudiovisualizerParam.MatrixColor[i, j].R * 0.3);
                                matrixs[k][i, j].G = (byte)(region.LedDynamic.AudiovisualizerParam.MatrixColor[i, j].G * 0.3);
                                matrixs[k][i, j].B = (byte)(region.LedDynamic.AudiovisualizerParam.MatrixColor[i, j].B * 0.3);
                            }
                            // These assignments sit inside the k loop, so they repeat with
                            // identical values once for each frame.
                            region.LedFramMatrix[i, j].R = region.LedDynamic.AudiovisualizerParam.MatrixBgColor[i, j].R = (byte)(region.LedDynamic.AudiovisualizerParam.MatrixColor[i, j].R * 0.3);
                            region.LedFramMatrix[i, j].G = region.LedDynamic.AudiovisualizerParam.MatrixBgColor[i, j].G = (byte)(region.LedDynamic.AudiovisualizerParam.MatrixColor[i, j].G * 0.3);
                            region.LedFramMatrix[i, j].B = region.LedDynamic.AudiovisualizerParam.MatrixBgColor[i, j].B = (byte)(region.LedDynamic.AudiovisualizerParam.MatrixColor[i, j].B * 0.3);
                        }
                    }
                }
            }
            else
            {
                // With sync off, both the visible frame and the background matrix are set to
                // black.
                Color cOFF = Color.FromRgb(0, 0, 0);
                for (int i = 0; i < region.MatrixX; i++)
                {
                    for (int j = 0; j < region.MatrixY; j++)
                    {
                        region.LedFramMatrix[i, j] = region.LedDynamic.AudiovisualizerParam.MatrixBgColor[i, j] = cOFF;
                    }
                }
            }
            // Audio data is forwarded only for devices that implement IKeyboard and not IMouse.
            // Otherwise the frames are built but not used here, and the method returns true either
            // way.
            if (obj != null)
            {
                double[] audioDatas = obj as double[];
                // audioDatas is null when obj is not a double[]. It is passed on as is.
                if (!(this is IMouse) && this is IKeyboard)
                {
                    ParseKeyboardAudioFieldExpand(region, audioDatas, matrixs, region.LedDynamic.AudiovisualizerParam.MatrixBgColor);
                }
            }
            return true;
        }
        /// <summary>
        /// The lock is static, so one lock object guards two steps across all TgDevice instances:
        /// the swap of _bmpCaptureResize by the resize thread and the pixel read below.
        /// </summary>
        private static readonly object s_bmpCaptureResizeLock = new object();
        /// <summary>
        /// 效果，环绕
        /// </summary>
        /// <param name="interval">刷新间隔</param>
        /// <param name="obj">额外数据</param>
        public virtual bool MultiLedEffectEnvironment(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam, int interval, object obj)
        {
            // A null obj returns false and draws nothing. A non-null obj that is not a Bitmap
            // still returns true.
            if (obj != null)
            {
                Bitmap bmp = obj as Bitmap;
                if (bmp != null)
                {
                    // Resizing runs on a background thread, and this call draws whatever
                    // _bmpCaptureResize held before. The frame therefore shows the previous
                    // capture, and nothing is drawn until a first resize has finished.
                    var task = new TS.Thread(new TS.ThreadStart(() =>
                    {
                        // The width is MatrixY and the height MatrixX, so one pixel maps to one
                        // LED. Pixels are read back as GetPixel(column, row).
                        var resized = GdiPlus.ResizeImage(bmp, region.MatrixY, region.MatrixX, 0);
                        if (resized != null)
                            lock (s_bmpCaptureResizeLock)
                            {
                                // The old bitmap is disposed only inside the lock. The drawing
                                // loop also holds the lock, so it never reads a bitmap after it
                                // has been disposed.
                                var previous = _bmpCaptureResize;
                                _bmpCaptureResize = resized;
                                if (previous != null)
                                    previous.Dispose();
                            }
                    }));
                    // A background thread does not keep the process alive at exit. A new thread is
                    // started on every call that receives a Bitmap.
                    task.IsBackground = true;
                    task.Start();

                    lock (s_bmpCaptureResizeLock)
                    if (_bmpCaptureResize != null)
                    {
                        for (int i = 0; i < region.MatrixX; i++)
                        {
                            for (int j = 0; j < region.MatrixY; j++)
                            {
                                // Only the RGB channels are copied, and the pixel alpha is
                                // dropped.
                                System.Drawing.Color pixel = _bmpCaptureResize.GetPixel(j, i);
                                region.LedFramMatrix[i, j] = Color.FromRgb(pixel.R, pixel.G, pixel.B);
                            }
                        }
                    }
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// 效果，水晶
        /// </summary>
        /// <param name="interval">刷新间隔</param>
        public virtual bool MultiLedEffectSwWaterfall(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam, int interval)
        {
            ILedTg led = this as ILedTg;
            // Speed 1 uses two thirds of the interval and Speed 3 doubles it. For interval 30 that
            // gives 20 or 60, and other speeds use 30.
            int runIntverval = 0;
            if (ledParam.Speed == 1)
            {
                runIntverval = (int)(interval * 2 / 3.0);
            }
            else if (ledParam.Speed == 3)
            {
                runIntverval = (int)(interval * 4 / 2.0);
            }
            else
            {
                runIntverval = interval;
            }

            // Flag keeps the accumulated time between calls. From it, GetGradientVertical advances
            // Idx and WaveColors by reference.
            region.LedDynamic.WaterfallParam.Flag += runIntverval;
            // The direction here comes from ledParam.Flag, not region.Flag. A value of 0, 1 or 3
            // passes 0, and any other value passes 1.
            if (ledParam.Flag == 3 || ledParam.Flag == 1 || ledParam.Flag == 0)
            {
                LedInterface.GetGradientVertical(
                  region.MatrixY, ref (region.LedDynamic.WaterfallParam.Flag),
                  0, ref (region.LedDynamic.WaterfallParam.Idx),
                  ref (region.LedDynamic.WaterfallParam.WaveColors),
                  led.WaterfallColorTabel[region.ID]);
            }
            else
            {
                LedInterface.GetGradientVertical(
                  region.MatrixY, ref (region.LedDynamic.WaterfallParam.Flag),
                  1, ref (region.LedDynamic.WaterfallParam.Idx),
                  ref (region.LedDynamic.WaterfallParam.WaveColors),
                  led.WaterfallColorTabel[region.ID]);
            }
            // Colours are indexed by row, so each row is one solid colour and the gradient moves
            // vertically.
            for (int i = 0; i < region.MatrixX; i++)
            {
                for (int j = 0; j < region.MatrixY; j++)
                {
                    region.LedFramMatrix[i, j] = region.LedDynamic.WaterfallParam.WaveColors[i];
                }
            }

            return true;
        }
        /// <summary>
        /// 效果，冰川
        /// </summary>
        /// <param name="interval">刷新间隔</param>
        public virtual bool MultiLedEffectWaterfall(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam, int interval)
        {
            // Timing matches MultiLedEffectSwWaterfall, including the doubled step for Speed 3.
            // Unlike that method, 0 is passed as the direction on every call.
            ILedTg led = this as ILedTg;
            int runIntverval = 0;
            if (ledParam.Speed == 1)
            {
                runIntverval = (int)(interval * 2 / 3.0);
            }
            else if (ledParam.Speed == 3)
            {
                runIntverval = (int)(interval * 4 / 2.0);
            }
            else
            {
                runIntverval = interval;
            }

            region.LedDynamic.WaterfallParam.Flag += runIntverval;
            LedInterface.GetGradientVertical(
                region.MatrixY, ref (region.LedDynamic.WaterfallParam.Flag),
                0, ref (region.LedDynamic.WaterfallParam.Idx),
                ref (region.LedDynamic.WaterfallParam.WaveColors),
                led.WaterfallColorTabel[region.ID]);
            // Colours are again indexed by row, so each row is drawn as one solid colour.
            for (int i = 0; i < region.MatrixX; i++)
            {
                for (int j = 0; j < region.MatrixY; j++)
                {
                    region.LedFramMatrix[i, j] = region.LedDynamic.WaterfallParam.WaveColors[i];
                }
            }
            return true;
        }

        /// <summary>
        /// 效果，星辰
        /// </summary>
        public virtual bool MultiLedEffectRainScene(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam)
        {
            // LedTimer counts calls, not milliseconds, and a frame is drawn only once the count
            // reaches lightFlag. Speed 0 waits for 2 calls, Speed 1 for 3, Speed 2 for 2 and Speed
            // 3 for 1, after which the counter resets.
            region.LedDynamic.LedTimer++;

            int lightFlag;
            if (ledParam.Speed == 0)
            {
                lightFlag = 2;
            }
            else
            {
                lightFlag = 4 - ledParam.Speed;
            }

            if (region.LedDynamic.LedTimer < lightFlag)
            {
                return false;
            }
            region.LedDynamic.LedTimer = 0;

            // The loop iterates a copy because it adds and removes entries of StarlitParams.
            // Changing a List during a foreach over that same list throws
            // InvalidOperationException.
            List<LedStarlitParam> starlitParamTmp = new List<LedStarlitParam>(region.LedDynamic.StarlitParams);
            foreach (var starlitParam in starlitParamTmp)
            {
                // A drop in the fading step (Step 1) adds a copy one row lower, with the same
                // column, interval, peak opacity and colour, unless it is on the last row. This
                // happens on every drawn frame the drop spends in Step 1, so one fading drop can
                // add more than one drop below it.
                if (starlitParam.Step == 1)
                {
                    if (starlitParam.Row < region.MatrixX - 1)
                    {
                        LedStarlitParam rainParam = new LedStarlitParam(starlitParam.Row + 1, starlitParam.Col, starlitParam.Interval, starlitParam.MaxOpacity, starlitParam.Colour);

                        region.LedDynamic.StarlitParams.Add(rainParam);
                    }
                }
                else if (starlitParam.Step == -1)
                {
                    // Step -1 marks a finished drop, which is removed here before drawing.
                    region.LedDynamic.StarlitParams.Remove(starlitParam);
                }
            }
            // At most one new drop is added per drawn frame, and only while fewer than three times
            // the cell count exist. For a 6 × 21 region that cap is 378.
            if (region.LedDynamic.StarlitParams.Count < region.MatrixY * region.MatrixX * 3)
            {
                Random random = new Random();
                int row = 0;
                // New drops always start on row 0 in a random column.
                int col = random.Next(0, 10000) % region.MatrixY;
                double interval = 0.3;
                // Random.Next(128, 255) returns 128 to 254, so the peak opacity lies between about
                // 0.48 and 0.95.
                double maxOpacity = random.Next(128, 255) / 255.0 * (0.95);
                Color color;
                // Colours come from the profile list when it has any entries, and otherwise from
                // an unrestricted random colour.
                List<Color> profile = LedInterface.DataToColorArray(ledParam.ColorList);
                if (profile.Count != 0)
                {
                    color = LedInterface.GetRandColor(profile.ToArray());
                }
                else
                {
                    color = LedInterface.GetRandColor();
                }

                var starlitParamNew = new LedStarlitParam(row, col, interval, maxOpacity, color);
                region.LedDynamic.StarlitParams.Add(starlitParamNew);
            }

            // Each drop is drawn with its current opacity before its state advances. Drops added
            // in this call are drawn in the same pass, and cells with no drop keep whatever
            // LedFramMatrix already held.
            foreach (var starlitParam in region.LedDynamic.StarlitParams)
            {
                region.LedFramMatrix[starlitParam.Row, starlitParam.Col].R = (byte)(starlitParam.Colour.R * starlitParam.Opacity);
                region.LedFramMatrix[starlitParam.Row, starlitParam.Col].G = (byte)(starlitParam.Colour.G * starlitParam.Opacity);
                region.LedFramMatrix[starlitParam.Row, starlitParam.Col].B = (byte)(starlitParam.Colour.B * starlitParam.Opacity);

                // Step 0 fades in by Interval per frame until the opacity reaches MaxOpacity /
                // 1.5, then jumps to MaxOpacity. Example: MaxOpacity 0.9 gives a threshold of 0.6,
                // which a drop starting at 0 reaches after two steps of 0.3.
                if (starlitParam.Step == 0)
                {
                    starlitParam.Opacity += starlitParam.Interval;
                    if (starlitParam.Opacity >= starlitParam.MaxOpacity / 1.5)
                    {
                        starlitParam.Opacity = starlitParam.MaxOpacity;
                        starlitParam.Step = 1;
                    }
                }
                else if (starlitParam.Step == 1)
                {
                    // Step 1 fades out at twice that rate. From 0.9 the opacity drops to 0.3, then
                    // stops at 0 on the second frame.
                    starlitParam.Opacity -= starlitParam.Interval * 2;
                    if (starlitParam.Opacity <= 0)
                    {
                        starlitParam.Opacity = 0;
                        starlitParam.Step = 2;
                    }
                }
                else if (starlitParam.Step == 2)
                {
                    // Step 2 holds the drop at 0 for one more frame before it is marked for
                    // removal.
                    starlitParam.Step = -1;
                }
            }

            return true;
        }
        /// <summary>
        /// 效果，扫描
        /// </summary>
        /// <param name="interval">刷新间隔</param>
        public virtual bool MultiLedEffectScan(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam, int interval)
        {
            // LedTimer 0 marks the first call. FirstId restarts the sweep, which begins at column
            // 0 of the bottom row.
            if (region.LedDynamic.LedTimer == 0)
            {
                region.LedDynamic.ScanParam.FirstId = 0;
                region.LedDynamic.LedTimer += 1;
            }
            // FirstId 0 while moving forward is the start of each new sweep, where colours are
            // chosen again. The first profile colour is used if the profile has any; otherwise
            // MultiColours is used with a random starting offset.
            if (region.LedDynamic.ScanParam.FirstId == 0 && !region.LedDynamic.ScanParam.IsBackward)
            {
                List<Color> profile = LedInterface.DataToColorArray(ledParam.ColorList);
                if (profile.Count > 0)
                {
                    region.LedDynamic.ScanParam.SingleColor = profile[0];
                    region.LedDynamic.ScanParam.IsSingleColor = true;
                }
                else
                {
                    region.LedDynamic.ScanParam.IsSingleColor = false;
                }

                Random random = new Random();
                region.LedDynamic.ScanParam.RandOffset = random.Next(0, 10000) % region.MatrixY;
            }
            int milliSecs;
            // The step time is 80 ms for Speed 1, 40 ms for Speed 3 and 60 ms otherwise.
            if (ledParam.Speed == 1)
            {
                milliSecs = 80;
            }
            else if (ledParam.Speed == 3)
            {
                milliSecs = 40;
            }
            else
            {
                milliSecs = 60;
            }
            // Flag accumulates elapsed milliseconds. The method returns false without drawing
            // until Flag reaches the step time.
            region.LedDynamic.ScanParam.Flag += interval;
            while (region.LedDynamic.ScanParam.Flag < milliSecs)
                return false;

            while (region.LedDynamic.ScanParam.Flag >= interval)
                region.LedDynamic.ScanParam.Flag -= milliSecs;

            // FirstId walks the anti-diagonals. A cell is lit when FirstId − column − row lies
            // between 0 and MatrixX − 1, so the band is MatrixX diagonals wide. The sweep turns
            // back once FirstId reaches MatrixX + MatrixY.
            int maxFirstId = region.MatrixX + region.MatrixY;

            // Backward sweeps scale brightness by colOffset / MatrixX. Cells at colOffset 0 are
            // therefore black, and brightness rises toward the far edge of the band.
            if (region.LedDynamic.ScanParam.IsBackward)
            {
                for (int row = 0; row < region.MatrixX; row++)
                {
                    for (int col = 0; col < region.MatrixY; col++)
                    {
                        // The row is flipped on write, so computed row 0 lands on the bottom row,
                        // MatrixX − 1.
                        int colOffset = region.LedDynamic.ScanParam.FirstId - col - row;
                        if (colOffset >= 0 && colOffset < region.MatrixX)
                        {
                            Color colorSelect;
                            if (region.LedDynamic.ScanParam.IsSingleColor)
                                colorSelect = region.LedDynamic.ScanParam.SingleColor;
                            else
                            {
                                // The index mixes colOffset, row and RandOffset modulo the palette
                                // length, so MultiColours must not be empty.
                                int index = (colOffset + row * region.MatrixX + region.LedDynamic.ScanParam.RandOffset) % region.LedDynamic.ScanParam.MultiColours.Length;
                                colorSelect = region.LedDynamic.ScanParam.MultiColours[index];
                            }

                            int value;
                            // Example: MatrixX 6, colOffset 2 and R 240 give 240 × 2 / 6 = 80
                            // here.
                            value = colorSelect.R * colOffset / region.MatrixX;
                            region.LedFramMatrix[region.MatrixX - row - 1, col].R = (byte)(value > 255 ? 255 : value);
                            value = colorSelect.G * colOffset / region.MatrixX;
                            region.LedFramMatrix[region.MatrixX - row - 1, col].G = (byte)(value > 255 ? 255 : value);
                            value = colorSelect.B * colOffset / region.MatrixX;
                            region.LedFramMatrix[region.MatrixX - row - 1, col].B = (byte)(value > 255 ? 255 : value);
                        }
                        else
                        {
                            region.LedFramMatrix[region.MatrixX - row - 1, col] = Color.FromRgb(0, 0, 0);
                        }
                    }
                }
                // Once FirstId falls below 0, the direction flips and FirstId returns to 0, which
                // triggers a new colour choice on the next drawn frame.
                if (region.LedDynamic.ScanParam.FirstId < 0)
                {
                    region.LedDynamic.ScanParam.IsBackward = false;
                    region.LedDynamic.ScanParam.FirstId += 1;
                }
                else
                    region.LedDynamic.ScanParam.FirstId -= 1;
            }
            else
            {
                for (int row = 0; row < region.MatrixX; row++)
                {
                    for (int col = 0; col < region.MatrixY; col++)
                    {
                        int colOffset = region.LedDynamic.ScanParam.FirstId - col - row;
                        if (colOffset >= 0 && colOffset < region.MatrixX)
                        {
                            Color colorSelect;
                            if (region.LedDynamic.ScanParam.IsSingleColor)
                                colorSelect = region.LedDynamic.ScanParam.SingleColor;
                            else
                            {
                                int index = (colOffset + row * region.MatrixX + region.LedDynamic.ScanParam.RandOffset) % region.LedDynamic.ScanParam.MultiColours.Length;
                                colorSelect = region.LedDynamic.ScanParam.MultiColours[index];
                            }

                            int value;
                            // Forward sweeps reverse the scale, so the leading diagonal at
                            // colOffset 0 is at full brightness. Example: MatrixX 6, colOffset 2
                            // and R 240 give 240 × 4 / 6 = 160.
                            value = colorSelect.R * (region.MatrixX - colOffset) / region.MatrixX;
                            region.LedFramMatrix[region.MatrixX - row - 1, col].R = (byte)(value > 255 ? 255 : value);
                            value = colorSelect.G * (region.MatrixX - colOffset) / region.MatrixX;
                            region.LedFramMatrix[region.MatrixX - row - 1, col].G = (byte)(value > 255 ? 255 : value);
                            value = colorSelect.B * (region.MatrixX - colOffset) / region.MatrixX;
                            region.LedFramMatrix[region.MatrixX - row - 1, col].B = (byte)(value > 255 ? 255 : value);
                        }
                        else
                        {
                            region.LedFramMatrix[region.MatrixX - row - 1, col] = Color.FromRgb(0, 0, 0);
                        }
                    }
                }
                // Reaching maxFirstId flips the sweep to backward and steps back by one, so the
                // sweep retraces its path.
                if (region.LedDynamic.ScanParam.FirstId >= maxFirstId)
                {
                    region.LedDynamic.ScanParam.IsBackward = true;
                    region.LedDynamic.ScanParam.FirstId -= 1;
                }
                else
                    region.LedDynamic.ScanParam.FirstId += 1;
            }

            return true;
        }
        /// <summary>
        /// 效果，火花
        /// </summary>
        /// <param name="interval">刷新间隔</param>
        public virtual bool MultiLedEffectFireworks(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam, int interval)
        {
            int sendTimer = 0;
            // sendTimer is the number of timer ticks per launch or burst step: 4 for Speed 1, 2
            // for Speed 3 and 3 otherwise.
            if (ledParam.Speed == 1)
            {
                sendTimer = 4;
            }
            else if (ledParam.Speed == 3)
            {
                sendTimer = 2;
            }
            else
            {
                sendTimer = 3;
            }

            Random random = new Random();
            // Flag 0 sets up a new firework. Setup chooses the candidate burst cells, the burst
            // cell itself, how far the burst reaches and the side the launch comes from.
            if (region.LedDynamic.FireworksParam.Flag == 0)
            {
                // Even row counts use both middle rows. Example: MatrixX 6 and MatrixY 21 give
                // lastRowId 3, with candidates in rows 2 and 3 at columns 5 to 15. They are stored
                // in pairs as flat row × MatrixY + column ids, 22 entries in all.
                if (region.MatrixX % 2 == 0)
                {
                    int lastRowId = region.MatrixX / 2;
                    region.LedDynamic.FireworksParam.DoubleY = true;
                    region.LedDynamic.FireworksParam.FirstIdArray = new int[Math.Max(region.MatrixY - (lastRowId + 2) * 2, 0) * 2];
                    int k = 0;
                    for (int i = 0; i < region.MatrixY - (lastRowId + 2) * 2; i++)
                    {
                        region.LedDynamic.FireworksParam.FirstIdArray[k] = (lastRowId - 1) * region.MatrixY + (lastRowId + 2) + i;
                        region.LedDynamic.FireworksParam.FirstIdArray[k + 1] = lastRowId * region.MatrixY + (lastRowId + 2) + i;
                        k = k + 2;
                    }
                }
                else
                {
                    // With an odd number of rows, only the single middle row is used. The array is
                    // empty, and no firework is launched, when MatrixY is not greater than twice
                    // lastRowId.
                    int lastRowId = region.MatrixX / 2 + 1;
                    region.LedDynamic.FireworksParam.DoubleY = false;
                    region.LedDynamic.FireworksParam.FirstIdArray = new int[Math.Max(region.MatrixY - lastRowId * 2, 0)];
                    int k = 0;
                    for (int i = 0; i < region.MatrixY - lastRowId * 2; i++)
                    {
                        // Example: MatrixX 5 and MatrixY 21 give lastRowId 3, so the candidates
                        // are row 2, columns 2 to 16.
                        region.LedDynamic.FireworksParam.FirstIdArray[k] = (lastRowId - 1) * region.MatrixY + lastRowId + i - 1;
                        k++;
                    }
                }
                // With no candidates, Flag stays 0 and nothing is drawn, so setup is tried again
                // on the next call.
                if (region.LedDynamic.FireworksParam.FirstIdArray.Length == 0)
                    return true;
                int firstIdOffset = random.Next(0, 10000) % region.LedDynamic.FireworksParam.FirstIdArray.Length;
                region.LedDynamic.FireworksParam.FirstId = region.LedDynamic.FireworksParam.FirstIdArray[firstIdOffset];
                // maxOffset is the smaller distance from the burst column to the left or right
                // edge. FirstId % MatrixY is the column c, and the second term works out to
                // MatrixY − 1 − c. Example: column 5 in 21 columns gives min(5, 15) = 5.
                region.LedDynamic.FireworksParam.maxOffset = (region.LedDynamic.FireworksParam.FirstId % region.MatrixY) < (region.MatrixY * ((region.LedDynamic.FireworksParam.FirstId / region.MatrixY) + 1) - 1 - region.LedDynamic.FireworksParam.FirstId) ? (region.LedDynamic.FireworksParam.FirstId % region.MatrixY) : (region.MatrixY * ((region.LedDynamic.FireworksParam.FirstId / region.MatrixY) + 1) - 1 - region.LedDynamic.FireworksParam.FirstId);
                region.LedDynamic.FireworksParam.Flag = 1;
                region.LedDynamic.FireworksParam.FireFlag = 0;
                region.LedDynamic.FireworksParam.WaitTime = 10;

                // LineId is 1 when FirstId lies in the second half of the flat index range, and 0
                // otherwise.
                if (region.LedDynamic.FireworksParam.FirstId > (region.MatrixY * region.MatrixX / 2 - 1))
                {
                    region.LedDynamic.FireworksParam.LineId = 1;
                }
                else
                {
                    region.LedDynamic.FireworksParam.LineId = 0;
                }
                random = new Random();
                // Direction 0 launches from the left end of the row, with MaxSendOffset equal to
                // the column. Direction 1 launches from the right end, with MaxSendOffset equal to
                // MatrixY − 1 − column. Column 5 in 21 columns gives 5 or 15 steps.
                int sendDirection = random.Next(0, 10000) % 2;
                switch (sendDirection)
                {
                    case 0:
                        region.LedDynamic.FireworksParam.SendId = (region.LedDynamic.FireworksParam.FirstId / region.MatrixY) * region.MatrixY;  //上左
                        region.LedDynamic.FireworksParam.MaxSendOffset = region.LedDynamic.FireworksParam.FirstId - region.LedDynamic.FireworksParam.SendId;
                        break;
                    case 1:
                        region.LedDynamic.FireworksParam.SendId = ((region.LedDynamic.FireworksParam.FirstId / region.MatrixY) + 1) * region.MatrixY - 1; //下右
                        region.LedDynamic.FireworksParam.MaxSendOffset = region.LedDynamic.FireworksParam.SendId - region.LedDynamic.FireworksParam.FirstId;
                        break;
                    default:
                        break;
                }
                region.LedDynamic.FireworksParam.SendDirection = sendDirection;

                region.LedDynamic.FireworksParam.SingleColor = LedInterface.GetRandColor();
            }

            // FireworksRun fills a flat row-major buffer, which is copied into LedFramMatrix
            // below. This method only ever sets Flag to 0 or 1, so every call after setup draws.
            // FireFlag is passed by value, so changes made further down take effect on the next
            // call.
            Color[] matrixOut = new Color[region.MatrixX * region.MatrixY];
            if (region.LedDynamic.FireworksParam.Flag < 2)
            {
                LedInterface.FireworksRun(region.LedDynamic.FireworksParam.SingleColor, ref matrixOut, region.LedDynamic.FireworksParam.FireFlag, region.MatrixY, region.MatrixX, ref (region.LedDynamic.FireworksParam.timer)
                    , region.LedDynamic.FireworksParam.Offset, region.LedDynamic.FireworksParam.SendOffset, region.LedDynamic.FireworksParam.SendDirection, region.LedDynamic.FireworksParam.FirstId, region.LedDynamic.FireworksParam.SendId, region.LedDynamic.FireworksParam.LineId, region.LedDynamic.FireworksParam.DoubleY);
                for (int i = 0; i < region.MatrixX; i++)
                {
                    for (int j = 0; j < region.MatrixY; j++)
                    {
                        region.LedFramMatrix[i, j] = matrixOut[i * region.MatrixY + j];
                    }
                }
            }
            //发射
            if (region.LedDynamic.FireworksParam.SendOffset <= region.LedDynamic.FireworksParam.MaxSendOffset - 1)
            {
                // SendOffset grows by one on each timer value divisible by sendTimer until it
                // reaches MaxSendOffset; FireFlag 1 then marks the launch as done. timer is passed
                // by reference to FireworksRun, and these checks read its value after that call.
                if (region.LedDynamic.FireworksParam.timer % sendTimer == 0)
                {
                    region.LedDynamic.FireworksParam.SendOffset++;
                }
            }
            else
            {
                region.LedDynamic.FireworksParam.FireFlag = 1;
            }
            //爆炸
            if (region.LedDynamic.FireworksParam.Offset <= region.LedDynamic.FireworksParam.maxOffset)
            {
                // The burst spreads only after timer passes (SendOffset + 1) × sendTimer, again
                // one step per multiple of sendTimer. Once Offset exceeds maxOffset, FireFlag
                // becomes 2.
                if (region.LedDynamic.FireworksParam.timer > ((region.LedDynamic.FireworksParam.SendOffset + 1) * sendTimer) && region.LedDynamic.FireworksParam.timer % sendTimer == 0)
                {
                    region.LedDynamic.FireworksParam.Offset++;
                }
            }
            else
            {
                region.LedDynamic.FireworksParam.FireFlag = 2;
            }
            //结束
            if (region.LedDynamic.FireworksParam.FireFlag == 2)
            {
                // After the burst, WaitTime drops by one on each multiple of 5 of timer. Starting
                // from 10, ten such drops replace the whole parameter object with a fresh one at
                // Flag 0, so the next call sets up a new firework.
                region.LedDynamic.FireworksParam.timer++;
                if (region.LedDynamic.FireworksParam.timer % 5 == 0)
                {
                    region.LedDynamic.FireworksParam.WaitTime--;
                    if (region.LedDynamic.FireworksParam.WaitTime == 0)//wait time reach , restart
                    {
                        region.LedDynamic.FireworksParam = new LedFireworksParam();
                        region.LedDynamic.FireworksParam.Flag = 0;
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Moves a lit dot around the region using LedInterface.CollisionRun. A start cell and
        /// direction are chosen once, and CollisionRun then receives the dot state, direction and
        /// FirstId by reference on each step.
        /// </summary>
        public virtual bool MultiLedEffectCollision(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam, int interval)
        {
            int milliSecs = 0;
            // The step time is 100 ms for Speed 1, 40 ms for Speed 3 and 80 ms otherwise. LedTimer
            // accumulates interval, and the method returns false until it reaches the step time.
            if (ledParam.Speed == 1)
            {
                milliSecs = 100;
            }
            else if (ledParam.Speed == 3)
            {
                milliSecs = 40;
            }
            else
            {
                milliSecs = 80;
            }
            region.LedDynamic.LedTimer += interval;
            while (region.LedDynamic.LedTimer < milliSecs)
                return false;

            while (region.LedDynamic.LedTimer >= interval)
                region.LedDynamic.LedTimer -= milliSecs;

            if (region.LedDynamic.CollisionParam.Flag == 0)
            {
                Random random = new Random();
                // FirstId is a random flat cell index from 0 to MatrixX × MatrixY − 1.
                region.LedDynamic.CollisionParam.FirstId = random.Next(0, 10000) % (region.MatrixY * region.MatrixX);
                // OutLineArray lists every border cell once, in (MatrixY + MatrixX − 2) × 2 slots.
                // Slots 0 to MatrixY − 1 hold the top row and the next MatrixY slots the bottom
                // row. Then come MatrixX − 2 left-edge cells and MatrixX − 2 right-edge cells,
                // with the corners left out of the side edges.
                region.LedDynamic.CollisionParam.OutLineArray = new int[(region.MatrixY + region.MatrixX - 2) * 2];
                region.LedDynamic.CollisionParam.RunLedIds = new int[MAX_COLL_RUN_LED];
                region.LedDynamic.CollisionParam.Colour = LedInterface.GetRandColor();
                int k = 0;
                // k advances by 2 per column and ends at 2 × MatrixY, where the side edges start.
                // Example: MatrixX 6 and MatrixY 21 put left-edge ids 21, 42, 63, 84 in slots 42
                // to 45 and right-edge ids 41, 62, 83, 104 in slots 46 to 49.
                for (int i = 0; i < region.MatrixY; i++)
                {
                    region.LedDynamic.CollisionParam.OutLineArray[i] = i;
                    region.LedDynamic.CollisionParam.OutLineArray[i + region.MatrixY] = region.MatrixY * (region.MatrixX - 1) + i;
                    k += 2;
                }
                for (int i = 1; i < region.MatrixX - 1; i++)
                {
                    region.LedDynamic.CollisionParam.OutLineArray[k] = i * region.MatrixY;
                    region.LedDynamic.CollisionParam.OutLineArray[k + region.MatrixX - 2] = (i + 1) * region.MatrixY - 1;
                    k += 1;
                }
                bool onBorder = false;
                for (int i = 0; i < region.LedDynamic.CollisionParam.OutLineArray.Length; i++)
                {
                    if (region.LedDynamic.CollisionParam.FirstId == region.LedDynamic.CollisionParam.OutLineArray[i])
                    {
                        onBorder = true;
                        // Corners fix the direction: top-left slot 0 gives 2, top-right gives 3,
                        // bottom-left slot MatrixY gives 1 and bottom-right gives 0. Other top and
                        // bottom edge cells match no branch, so RunDirection keeps the value it
                        // already had.
                        if (i == 0)
                        {
                            region.LedDynamic.CollisionParam.RunDirection = 2;//左上
                        }
                        if (i == (region.MatrixY - 1))
                        {
                            region.LedDynamic.CollisionParam.RunDirection = 3;//右上
                        }
                        if (i == (region.MatrixY))
                        {
                            region.LedDynamic.CollisionParam.RunDirection = 1;//左下
                        }
                        if (i == (region.MatrixY * 2 - 1))
                        {
                            region.LedDynamic.CollisionParam.RunDirection = 0;//右下
                        }
                        // Edge slots between 2 × MatrixY and 2 × MatrixY + MatrixX − 2 (the left
                        // edge) choose between 1 and 2. Later slots choose between 0 and 3.
                        if (i > region.MatrixY * 2 - 1 && i < region.MatrixY * 2 + region.MatrixX - 2)
                        {
                            random = new Random();
                            if (random.Next(0, 10000) % 2 == 0)
                            {
                                region.LedDynamic.CollisionParam.RunDirection = 1;//左下
                            }
                            else
                            {
                                region.LedDynamic.CollisionParam.RunDirection = 2;//左上
                            }
                        }
                        if (i >= region.MatrixY * 2 + region.MatrixX - 2)
                        {
                            random = new Random();
                            if (random.Next(0, 10000) % 2 == 0)
                            {
                                region.LedDynamic.CollisionParam.RunDirection = 0;//右下
                            }
                            else
                            {
                                region.LedDynamic.CollisionParam.RunDirection = 3;//右上
                            }
                        }
                    }
                }
                // Off the border, any of the four directions can be picked. RunDirectionType
                // becomes 0 for directions 1 and 3, and 1 for directions 0 and 2. A start cell on
                // the border leaves RunDirectionType as it was.
                if (!onBorder)
                {
                    random = new Random();
                    region.LedDynamic.CollisionParam.RunDirection = random.Next(0, 10000) % 4;
                    if (region.LedDynamic.CollisionParam.RunDirection == 3 || region.LedDynamic.CollisionParam.RunDirection == 1)
                        region.LedDynamic.CollisionParam.RunDirectionType = 0;
                    else
                        region.LedDynamic.CollisionParam.RunDirectionType = 1;
                }
                region.LedDynamic.CollisionParam.Flag = 1;
            }

            Color[] matrixOut = new Color[region.MatrixX * region.MatrixY];
            // CollisionRun draws into a flat row-major buffer and receives RunLedIds, RunDirection
            // and FirstId by reference, which carries the motion from one call to the next. The
            // buffer is then copied into LedFramMatrix row by row.
            LedInterface.CollisionRun(region.LedDynamic.CollisionParam.Colour, ref matrixOut, ref (region.LedDynamic.CollisionParam.RunLedIds), region.MatrixY, region.MatrixX, region.LedDynamic.CollisionParam.OutLineArray, ref (region.LedDynamic.CollisionParam.RunDirection), region.LedDynamic.CollisionParam.RunDirectionType, ref (region.LedDynamic.CollisionParam.FirstId));
            for (int i = 0; i < region.MatrixX; i++)
            {
                for (int j = 0; j < region.MatrixY; j++)
                {
                    region.LedFramMatrix[i, j] = matrixOut[i * region.MatrixY + j];
                }
            }

            return true;
        }
    }
}
