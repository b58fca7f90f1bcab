/*
 * Builds the six frames of a keyboard audio-visualizer lighting effect for one LED region and
 * passes them, with a background color matrix, to ParseKeyboardAudioSiege. The stages start as a
 * short bar on the row of the last entry in the keyboard's middleKeypositions. They then light the
 * last row, climb cells up the row-edge columns, and finally light row 0. In Static mode every lit
 * cell uses one color picked for the region; in Wave mode each lit cell takes the gradient color
 * of its column. Region state carries across calls: LedTimer guards the one-time color pick,
 * WaveParam holds the gradient progress, and MatrixColor, MatrixBgColor and LedFramMatrix receive
 * the background. The background is either MatrixColor dimmed to 30 percent, which also fills
 * unlit frame cells, or black.
 */
using System.Collections.Generic;
using static BelteTor.TgKeyboard;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ToolLibrary;
using System.Runtime.CompilerServices;

namespace BelteTor
{
    public partial class TgDevice : TgDeviceBase
    {
        /// <summary>
        /// Takes the keyboard as DeviceBase and the region whose LedDynamic state persists between
        /// calls. ledParam supplies the color, AvsMode, Speed and IsAvsBgSynced. interval is a
        /// per-call step used only by the Wave branch; it is a value parameter, so the speed
        /// scaling below changes only the local copy. obj carries the audio samples. The frames
        /// reach the device only through ParseKeyboardAudioSiege at the end.
        /// </summary>
        public virtual bool MultiLedEffectAudioSiege(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam,int interval, object obj)
        {
            // The cast assumes device is a TgKeyboard; for any other type, as yields null and
            // reading middleKeypositions throws. Every stage 0 to 2 shape is centred on the last
            // element, list[list.Count - 1], so the list must be non-empty and its Row and Column
            // must lie inside the region matrix.
            List<TgKeyboard.KeyPosition> list = (device as TgKeyboard).middleKeypositions;
            // LedTimer acts as a first-call flag here. At 0 a color is picked and the counter is
            // bumped, so later calls skip this block and keep the same RandColor for as long as
            // LedTimer stays nonzero.
            if (region.LedDynamic.LedTimer == 0)
            {
                // RandColor is the one color for every lit cell in Static mode and also fills row
                // 0 in the even-height Wave stages 4 and 5, so it must be set before either branch
                // runs.
                region.LedDynamic.AudiovisualizerParam.RandColor = GetOneColorByProfile(ledParam);
                region.LedDynamic.LedTimer++;
            }
            // If this object does not implement ILedTg, the as cast gives null and the AvsEffect
            // lookup below throws. AvsEffect maps ledParam.AvsMode to the effect kind that selects
            // the Static or Wave branch.
            ILedTg led = this as ILedTg;
            // There is one matrix per stage, six in all. The later loops rely on frames.Length for
            // the number of stages.
            Color[][,] frames = new Color[6][,];
            // MatrixColor is first filled flat with RandColor over MatrixX rows by MatrixY
            // columns, so it must be at least that size. In Static mode this flat fill is what
            // background sync dims to 30 percent; the Wave branch overwrites every cell with its
            // column's gradient color.
            for (int i = 0; i < region.MatrixX; i++)
            {
                for (int j = 0; j < region.MatrixY; j++)
                {
                    region.LedDynamic.AudiovisualizerParam.MatrixColor[i, j] = region.LedDynamic.AudiovisualizerParam.RandColor;
                }

            }


            // Static mode: each stage frame starts all black and has its shape painted in
            // RandColor. Background sync later treats the black cells as unlit.
            if (led.AvsEffect[ledParam.AvsMode] == LedEffectIndex.Static)
            {
                for (int effectcount = 0; effectcount < frames.Length; effectcount++)
                {
                    // Each stage gets a fresh array, so no stage inherits lit cells from the one
                    // before. Each shape below is complete on its own, which is why later stages
                    // repeat the last row and edge cells of earlier ones.
                    Color[,] frame = new Color[region.MatrixX, region.MatrixY];
                    // Color.FromRgb sets alpha to 255, so this is opaque black, the exact value
                    // the IsAvsBgSynced pass compares against.
                    var defaultColor = Color.FromRgb(0, 0, 0);
                    for (int i = 0; i < region.MatrixX; i++)
                    {
                        for (int j = 0; j < region.MatrixY; j++)
                        {
                            frame[i, j] = defaultColor;
                        }
                    }
                    // The parity of MatrixX picks between two stage layouts. Stages 0 and 1 are
                    // the same in both. From stage 2 on, the even layout searches for keys beside
                    // the anchor and climbs the edge columns further: three rows in stage 3 and
                    // five in stage 4, against two and four in the odd layout. The even layout
                    // reaches row MatrixX - 6, so it needs MatrixX of at least 6; the odd one
                    // reaches MatrixX - 5 and needs at least 5.
                    if (region.MatrixX % 2 == 0)
                    {

                        // Stage 0 lights three cells on the anchor's row: its column and one on
                        // either side. With the anchor at column 10 that is columns 9, 10 and 11,
                        // so the anchor column must be between 1 and MatrixY - 2.
                        if (effectcount == 0)
                        {
                            // Every write here re-reads list[list.Count - 1], and the list is not
                            // changed within the call, so all cells in stages 0 to 2 share one
                            // anchor.
                            frame[list[list.Count - 1].Row, list[list.Count - 1].Column + 1] = region.LedDynamic.AudiovisualizerParam.RandColor;
                            frame[list[list.Count - 1].Row, list[list.Count - 1].Column] = region.LedDynamic.AudiovisualizerParam.RandColor;
                            frame[list[list.Count - 1].Row, list[list.Count - 1].Column - 1] = region.LedDynamic.AudiovisualizerParam.RandColor;
                        }
                        // Stage 1 widens the bar to five cells, Column - 2 through Column + 2,
                        // which needs two spare columns on each side of the anchor.
                        if (effectcount == 1)
                        {
                            frame[list[list.Count - 1].Row, list[list.Count - 1].Column + 1 + 1] = region.LedDynamic.AudiovisualizerParam.RandColor;
                            frame[list[list.Count - 1].Row, list[list.Count - 1].Column + 1] = region.LedDynamic.AudiovisualizerParam.RandColor;
                            frame[list[list.Count - 1].Row, list[list.Count - 1].Column] = region.LedDynamic.AudiovisualizerParam.RandColor;
                            frame[list[list.Count - 1].Row, list[list.Count - 1].Column - 1] = region.LedDynamic.AudiovisualizerParam.RandColor;
                            frame[list[list.Count - 1].Row, list[list.Count - 1].Column - 1 - 1] = region.LedDynamic.AudiovisualizerParam.RandColor;
                        }
                        // In the even layout, stage 2 has no fixed width. It lights the anchor
                        // plus, on each side, the nearest cell whose MatrixIds entry is nonzero.
                        // If a side has no such cell, nothing is lit on that side, so the shape
                        // follows the key layout of the anchor's row.
                        if (effectcount == 2)
                        {
                            // i runs from 1 to MatrixY - Column - 1, so Column + i stops at the
                            // last column, MatrixY - 1, and the flat index never leaves the row.
                            for (int i = 1; i < region.MatrixY - list[list.Count - 1].Column; i++)
                            {
                                // MatrixIds is read as a row-major flat array, Row * MatrixY +
                                // column. For example, Row 4, MatrixY 21, Column 10 and i = 1 give
                                // 84 + 11 = 95. The break keeps only the nearest nonzero cell.
                                if ((device as TgKeyboard).MatrixIds[list[list.Count - 1].Row * region.MatrixY + list[list.Count - 1].Column + i] != 0)
                                {
                                    frame[list[list.Count - 1].Row, list[list.Count - 1].Column + i] = region.LedDynamic.AudiovisualizerParam.RandColor;
                                    break;
                                }
                            }
                            frame[list[list.Count - 1].Row, list[list.Count - 1].Column] = region.LedDynamic.AudiovisualizerParam.RandColor;
                            // i stops below Column, so this leftward scan covers columns Column -
                            // 1 down to 1.
                            for (int i = 1; i < list[list.Count - 1].Column; i++)
                            {

                                if ((device as TgKeyboard).MatrixIds[list[list.Count - 1].Row * region.MatrixY + list[list.Count - 1].Column - i] != 0)
                                {
                                    frame[list[list.Count - 1].Row, list[list.Count - 1].Column - i] = region.LedDynamic.AudiovisualizerParam.RandColor;
                                    break;
                                }
                            }

                        }
                        // Stage 3 moves away from the anchor. It lights the whole last row, row
                        // MatrixX - 1, plus one cell at the left edge and one at the right edge in
                        // each of the three rows above it. With MatrixX 6 those are rows 4, 3 and
                        // 2.
                        if (effectcount == 3)
                        {
                            for (int i = 0; i < region.MatrixY; i++)
                            {
                                // Every column of the last row is lit, whether or not a key sits
                                // there.
                                frame[region.MatrixX - 1, i] = region.LedDynamic.AudiovisualizerParam.RandColor;
                            }
                            // firstColumnKeypositions and lastColumnKeypositions are indexed by
                            // row number, and each entry's Column gives the cell lit in that row.
                            // Each list therefore needs an entry for every row the stages climb
                            // to.
                            frame[(region.MatrixX - 1) - 1, (device as TgKeyboard).firstColumnKeypositions[(region.MatrixX - 1) - 1].Column] = region.LedDynamic.AudiovisualizerParam.RandColor;
                            frame[(region.MatrixX - 1) - 1 - 1, (device as TgKeyboard).firstColumnKeypositions[(region.MatrixX - 1) - 1 - 1].Column] = region.LedDynamic.AudiovisualizerParam.RandColor;
                            frame[(region.MatrixX - 1) - 1 - 1 - 1, (device as TgKeyboard).firstColumnKeypositions[(region.MatrixX - 1) - 1 - 1 - 1].Column] = region.LedDynamic.AudiovisualizerParam.RandColor;
                            frame[(region.MatrixX - 1) - 1, (device as TgKeyboard).lastColumnKeypositions[(region.MatrixX - 1) - 1].Column] = region.LedDynamic.AudiovisualizerParam.RandColor;
                            frame[(region.MatrixX - 1) - 1 - 1, (device as TgKeyboard).lastColumnKeypositions[(region.MatrixX - 1) - 1 - 1].Column] = region.LedDynamic.AudiovisualizerParam.RandColor;
                            frame[(region.MatrixX - 1) - 1 - 1 - 1, (device as TgKeyboard).lastColumnKeypositions[(region.MatrixX - 1) - 1 - 1 - 1].Column] = region.LedDynamic.AudiovisualizerParam.RandColor;

                        }
                        // Stage 4 repeats the last row and extends both edge columns to five rows
                        // above it, down to row MatrixX - 6, which is row 0 when MatrixX is 6. It
                        // also lights the outer thirds of row 0.
                        if (effectcount == 4)
                        {
                            for (int i = 0; i < region.MatrixY; i++)
                            {
                                frame[region.MatrixX - 1, i] = region.LedDynamic.AudiovisualizerParam.RandColor;
                            }
                            frame[(region.MatrixX - 1) - 1, (device as TgKeyboard).firstColumnKeypositions[(region.MatrixX - 1) - 1].Column] = region.LedDynamic.AudiovisualizerParam.RandColor;
                            frame[(region.MatrixX - 1) - 1 - 1, (device as TgKeyboard).firstColumnKeypositions[(region.MatrixX - 1) - 1 - 1].Column] = region.LedDynamic.AudiovisualizerParam.RandColor;
                            frame[(region.MatrixX - 1) - 1 - 1 - 1, (device as TgKeyboard).firstColumnKeypositions[(region.MatrixX - 1) - 1 - 1 - 1].Column] = region.LedDynamic.AudiovisualizerParam.RandColor;
                            // The climb continues by one row per line; the row index and the list
                            // index are always the same value.
                            frame[(region.MatrixX - 1) - 1 - 1 - 1 - 1, (device as TgKeyboard).firstColumnKeypositions[(region.MatrixX - 1) - 1 - 1 - 1 - 1].Column] = region.LedDynamic.AudiovisualizerParam.RandColor;
                            frame[(region.MatrixX - 1) - 1 - 1 - 1 - 1 - 1, (device as TgKeyboard).firstColumnKeypositions[(region.MatrixX - 1) - 1 - 1 - 1 - 1 - 1].Column] = region.LedDynamic.AudiovisualizerParam.RandColor;
                            // MatrixY / 3 is integer division. With MatrixY 21 this loop lights
                            // columns 0 to 6 and the loop below lights columns 20 down to 14,
                            // leaving 7 to 13 dark until stage 5. With MatrixY below 3, neither
                            // loop runs.
                            for (int i = 0; i < region.MatrixY / 3; i++)
                            {
                                frame[0, i] = region.LedDynamic.AudiovisualizerParam.RandColor;
                            }
                            frame[(region.MatrixX - 1) - 1, (device as TgKeyboard).lastColumnKeypositions[(region.MatrixX - 1) - 1].Column] = region.LedDynamic.AudiovisualizerParam.RandColor;
                            frame[(region.MatrixX - 1) - 1 - 1, (device as TgKeyboard).lastColumnKeypositions[(region.MatrixX - 1) - 1 - 1].Column] = region.LedDynamic.AudiovisualizerParam.RandColor;
                            frame[(region.MatrixX - 1) - 1 - 1 - 1, (device as TgKeyboard).lastColumnKeypositions[(region.MatrixX - 1) - 1 - 1 - 1].Column] = region.LedDynamic.AudiovisualizerParam.RandColor;
                            frame[(region.MatrixX - 1) - 1 - 1 - 1 - 1, (device as TgKeyboard).lastColumnKeypositions[(region.MatrixX - 1) - 1 - 1 - 1 - 1].Column] = region.LedDynamic.AudiovisualizerParam.RandColor;
                            frame[(region.MatrixX - 1) - 1 - 1 - 1 - 1 - 1, (device as TgKeyboard).lastColumnKeypositions[(region.MatrixX - 1) - 1 - 1 - 1 - 1 - 1].Column] = region.LedDynamic.AudiovisualizerParam.RandColor;
                            // Indexing from MatrixY - 1 - i fills the right third from the last
                            // column inward, mirroring the left-hand loop.
                            for (int i = 0; i < region.MatrixY / 3; i++)
                            {
                                frame[0, region.MatrixY - 1 - i] = region.LedDynamic.AudiovisualizerParam.RandColor;
                            }
                        }
                        // Stage 5, the last frame, is stage 4 with all of row 0 lit instead of its
                        // outer thirds.
                        if (effectcount == 5)
                        {
                            for (int i = 0; i < region.MatrixY; i++)
                            {
                                frame[region.MatrixX - 1, i] = region.LedDynamic.AudiovisualizerParam.RandColor;
                            }
                            frame[(region.MatrixX - 1) - 1, (device as TgKeyboard).firstColumnKeypositions[(region.MatrixX - 1) - 1].Column] = region.LedDynamic.AudiovisualizerParam.RandColor;
                            frame[(region.MatrixX - 1) - 1 - 1, (device as TgKeyboard).firstColumnKeypositions[(region.MatrixX - 1) - 1 - 1].Column] = region.LedDynamic.AudiovisualizerParam.RandColor;
                            frame[(region.MatrixX - 1) - 1 - 1 - 1, (device as TgKeyboard).firstColumnKeypositions[(region.MatrixX - 1) - 1 - 1 - 1].Column] = region.LedDynamic.AudiovisualizerParam.RandColor;
                            frame[(region.MatrixX - 1) - 1 - 1 - 1 - 1, (device as TgKeyboard).firstColumnKeypositions[(region.MatrixX - 1) - 1 - 1 - 1 - 1].Column] = region.LedDynamic.AudiovisualizerParam.RandColor;
                            frame[(region.MatrixX - 1) - 1 - 1 - 1 - 1 - 1, (device as TgKeyboard).firstColumnKeypositions[(region.MatrixX - 1) - 1 - 1 - 1 - 1 - 1].Column] = region.LedDynamic.AudiovisualizerParam.RandColor;
                            // Row 0 is lit across every column, as the last row is at the start of
                            // this stage.
                            for (int i = 0; i < region.MatrixY; i++)
                            {
                                frame[0, i] = region.LedDynamic.AudiovisualizerParam.RandColor;
                            }
                            frame[(region.MatrixX - 1) - 1, (device as TgKeyboard).lastColumnKeypositions[(region.MatrixX - 1) - 1].Column] = region.LedDynamic.AudiovisualizerParam.RandColor;
                            frame[(region.MatrixX - 1) - 1 - 1, (device as TgKeyboard).lastColumnKeypositions[(region.MatrixX - 1) - 1 - 1].Column] = region.LedDynamic.AudiovisualizerParam.RandColor;
                            frame[(region.MatrixX - 1) - 1 - 1 - 1, (device as TgKeyboard).lastColumnKeypositions[(region.MatrixX - 1) - 1 - 1 - 1].Column] = region.LedDynamic.AudiovisualizerParam.RandColor;
                            frame[(region.MatrixX - 1) - 1 - 1 - 1 - 1, (device as TgKeyboard).lastColumnKeypositions[(region.MatrixX - 1) - 1 - 1 - 1 - 1].Column] = region.LedDynamic.AudiovisualizerParam.RandColor;
                            frame[(region.MatrixX - 1) - 1 - 1 - 1 - 1 - 1, (device as TgKeyboard).lastColumnKeypositions[(region.MatrixX - 1) - 1 - 1 - 1 - 1 - 1].Column] = region.LedDynamic.AudiovisualizerParam.RandColor;
                        }
                    }
                    // In the odd layout, stages 0 and 1 match the even layout. Stage 2 is a fixed
                    // bar, and the edge columns climb one row less in stages 3 to 5. The two
                    // parity tests exclude each other, so exactly one block paints each frame.
                    if (region.MatrixX % 2 != 0)
                    {
                        if (effectcount == 0)
                        {
                            frame[list[list.Count - 1].Row, list[list.Count - 1].Column + 1] = region.LedDynamic.AudiovisualizerParam.RandColor;
                            frame[list[list.Count - 1].Row, list[list.Count - 1].Column] = region.LedDynamic.AudiovisualizerParam.RandColor;
                            frame[list[list.Count - 1].Row, list[list.Count - 1].Column - 1] = region.LedDynamic.AudiovisualizerParam.RandColor;
                        }
                        if (effectcount == 1)
                        {
                            frame[list[list.Count - 1].Row, list[list.Count - 1].Column + 1 + 1] = region.LedDynamic.AudiovisualizerParam.RandColor;
                            frame[list[list.Count - 1].Row, list[list.Count - 1].Column + 1] = region.LedDynamic.AudiovisualizerParam.RandColor;
                            frame[list[list.Count - 1].Row, list[list.Count - 1].Column] = region.LedDynamic.AudiovisualizerParam.RandColor;
                            frame[list[list.Count - 1].Row, list[list.Count - 1].Column - 1] = region.LedDynamic.AudiovisualizerParam.RandColor;
                            frame[list[list.Count - 1].Row, list[list.Count - 1].Column - 1 - 1] = region.LedDynamic.AudiovisualizerParam.RandColor;
                        }
                        // Stage 2 here is a seven-cell bar, Column - 3 through Column + 3,
                        // regardless of which cells hold keys, so the anchor needs three spare
                        // columns on each side. With the anchor at column 10 this lights columns 7
                        // to 13.
                        if (effectcount == 2)
                        {
                            frame[list[list.Count - 1].Row, list[list.Count - 1].Column + 1 + 1 + 1] = region.LedDynamic.AudiovisualizerParam.RandColor;
                            frame[list[list.Count - 1].Row, list[list.Count - 1].Column + 1 + 1] = region.LedDynamic.AudiovisualizerParam.RandColor;
                            frame[list[list.Count - 1].Row, list[list.Count - 1].Column + 1] = region.LedDynamic.AudiovisualizerParam.RandColor;
                            frame[list[list.Count - 1].Row, list[list.Count - 1].Column] = region.LedDynamic.AudiovisualizerParam.RandColor;
                            frame[list[list.Count - 1].Row, list[list.Count - 1].Column - 1] = region.LedDynamic.AudiovisualizerParam.RandColor;
                            frame[list[list.Count - 1].Row, list[list.Count - 1].Column - 1 - 1] = region.LedDynamic.AudiovisualizerParam.RandColor;
                            frame[list[list.Count - 1].Row, list[list.Count - 1].Column - 1 - 1 - 1] = region.LedDynamic.AudiovisualizerParam.RandColor;
                        }
                        // Only two rows above the last row get edge cells in this layout; with
                        // MatrixX 5 those are rows 3 and 2.
                        if (effectcount == 3)
                        {
                            for (int i = 0; i < region.MatrixY; i++)
                            {
                                frame[region.MatrixX - 1, i] = region.LedDynamic.AudiovisualizerParam.RandColor;
                            }
                            frame[(region.MatrixX - 1) - 1, (device as TgKeyboard).firstColumnKeypositions[(region.MatrixX - 1) - 1].Column] = region.LedDynamic.AudiovisualizerParam.RandColor;
                            frame[(region.MatrixX - 1) - 1 - 1, (device as TgKeyboard).firstColumnKeypositions[(region.MatrixX - 1) - 1 - 1].Column] = region.LedDynamic.AudiovisualizerParam.RandColor;
                            frame[(region.MatrixX - 1) - 1, (device as TgKeyboard).lastColumnKeypositions[(region.MatrixX - 1) - 1].Column] = region.LedDynamic.AudiovisualizerParam.RandColor;
                            frame[(region.MatrixX - 1) - 1 - 1, (device as TgKeyboard).lastColumnKeypositions[(region.MatrixX - 1) - 1 - 1].Column] = region.LedDynamic.AudiovisualizerParam.RandColor;

                        }
                        // The edge columns reach four rows above the last row, down to MatrixX -
                        // 5, which is row 0 when MatrixX is 5. The same MatrixY / 3 thirds of row
                        // 0 are lit.
                        if (effectcount == 4)
                        {
                            for (int i = 0; i < region.MatrixY; i++)
                            {
                                frame[region.MatrixX - 1, i] = region.LedDynamic.AudiovisualizerParam.RandColor;
                            }
                            frame[(region.MatrixX - 1) - 1, (device as TgKeyboard).firstColumnKeypositions[(region.MatrixX - 1) - 1].Column] = region.LedDynamic.AudiovisualizerParam.RandColor;
                            frame[(region.MatrixX - 1) - 1 - 1, (device as TgKeyboard).firstColumnKeypositions[(region.MatrixX - 1) - 1 - 1].Column] = region.LedDynamic.AudiovisualizerParam.RandColor;
                            frame[(region.MatrixX - 1) - 1 - 1 - 1, (device as TgKeyboard).firstColumnKeypositions[(region.MatrixX - 1) - 1 - 1 - 1].Column] = region.LedDynamic.AudiovisualizerParam.RandColor;
                            frame[(region.MatrixX - 1) - 1 - 1 - 1 - 1, (device as TgKeyboard).firstColumnKeypositions[(region.MatrixX - 1) - 1 - 1 - 1 - 1].Column] = region.LedDynamic.AudiovisualizerParam.RandColor;
                            // Same integer-division third as in the even layout: with MatrixY 21,
                            // columns 0 to 6 here and 14 to 20 below.
                            for (int i = 0; i < region.MatrixY / 3; i++)
                            {
                                frame[0, i] = region.LedDynamic.AudiovisualizerParam.RandColor;
                            }
                            frame[(region.MatrixX - 1) - 1, (device as TgKeyboard).lastColumnKeypositions[(region.MatrixX - 1) - 1].Column] = region.LedDynamic.AudiovisualizerParam.RandColor;
                            frame[(region.MatrixX - 1) - 1 - 1, (device as TgKeyboard).lastColumnKeypositions[(region.MatrixX - 1) - 1 - 1].Column] = region.LedDynamic.AudiovisualizerParam.RandColor;
                            frame[(region.MatrixX - 1) - 1 - 1 - 1, (device as TgKeyboard).lastColumnKeypositions[(region.MatrixX - 1) - 1 - 1 - 1].Column] = region.LedDynamic.AudiovisualizerParam.RandColor;
                            frame[(region.MatrixX - 1) - 1 - 1 - 1 - 1, (device as TgKeyboard).lastColumnKeypositions[(region.MatrixX - 1) - 1 - 1 - 1 - 1].Column] = region.LedDynamic.AudiovisualizerParam.RandColor;
                            for (int i = 0; i < region.MatrixY / 3; i++)
                            {
                                frame[0, region.MatrixY - 1 - i] = region.LedDynamic.AudiovisualizerParam.RandColor;
                            }
                        }
                        // As in the even layout, the final stage lights all of row 0 on top of the
                        // stage 4 edge cells.
                        if (effectcount == 5)
                        {
                            for (int i = 0; i < region.MatrixY; i++)
                            {
                                frame[region.MatrixX - 1, i] = region.LedDynamic.AudiovisualizerParam.RandColor;
                            }
                            frame[(region.MatrixX - 1) - 1, (device as TgKeyboard).firstColumnKeypositions[(region.MatrixX - 1) - 1].Column] = region.LedDynamic.AudiovisualizerParam.RandColor;
                            frame[(region.MatrixX - 1) - 1 - 1, (device as TgKeyboard).firstColumnKeypositions[(region.MatrixX - 1) - 1 - 1].Column] = region.LedDynamic.AudiovisualizerParam.RandColor;
                            frame[(region.MatrixX - 1) - 1 - 1 - 1, (device as TgKeyboard).firstColumnKeypositions[(region.MatrixX - 1) - 1 - 1 - 1].Column] = region.LedDynamic.AudiovisualizerParam.RandColor;
                            frame[(region.MatrixX - 1) - 1 - 1 - 1 - 1, (device as TgKeyboard).firstColumnKeypositions[(region.MatrixX - 1) - 1 - 1 - 1 - 1].Column] = region.LedDynamic.AudiovisualizerParam.RandColor;
                            for (int i = 0; i < region.MatrixY; i++)
                            {
                                frame[0, i] = region.LedDynamic.AudiovisualizerParam.RandColor;
                            }
                            frame[(region.MatrixX - 1) - 1, (device as TgKeyboard).lastColumnKeypositions[(region.MatrixX - 1) - 1].Column] = region.LedDynamic.AudiovisualizerParam.RandColor;
                            frame[(region.MatrixX - 1) - 1 - 1, (device as TgKeyboard).lastColumnKeypositions[(region.MatrixX - 1) - 1 - 1].Column] = region.LedDynamic.AudiovisualizerParam.RandColor;
                            frame[(region.MatrixX - 1) - 1 - 1 - 1, (device as TgKeyboard).lastColumnKeypositions[(region.MatrixX - 1) - 1 - 1 - 1].Column] = region.LedDynamic.AudiovisualizerParam.RandColor;
                            frame[(region.MatrixX - 1) - 1 - 1 - 1 - 1, (device as TgKeyboard).lastColumnKeypositions[(region.MatrixX - 1) - 1 - 1 - 1 - 1].Column] = region.LedDynamic.AudiovisualizerParam.RandColor;
                        }
                    }

                    // Storing each frame at its stage index keeps frames in order 0 to 5 for the
                    // sync pass and for ParseKeyboardAudioSiege.
                    frames[effectcount] = frame;
                }
            }
            else if (led.AvsEffect[ledParam.AvsMode] == LedEffectIndex.Wave)
            {
                // Wave mode: Speed 1 shrinks the step and Speed 3 enlarges it; any other Speed
                // leaves interval as passed.
                if (ledParam.Speed == 1)
                {
                    // Integer arithmetic multiplies first. For Speed 1, 30 becomes 60 / 3 = 20,
                    // and an interval of 1 becomes 0. For Speed 3 on the next branch, 30 becomes
                    // 90 / 2 = 45.
                    interval = interval * 2 / 3;
                }
                else if (ledParam.Speed == 3)
                {
                    interval = interval * 3 / 2;
                }
                // WaveParam.Flag accumulates the scaled step across calls. It is passed by ref to
                // GetGradient together with Idx and WaveColors, so all three live in the region's
                // state and can be updated by that call.
                region.LedDynamic.WaveParam.Flag += interval;
                // region.Flag, a different field from WaveParam.Flag, selects the third argument
                // of GetGradient: 0 when region.Flag is 0 or 1, and 1 for any other value. The two
                // calls are otherwise identical.
                if (region.Flag == 1 || region.Flag == 0)
                {
                    // The gradient length passed is MatrixY, and the palette comes from
                    // WaveColorTabel for this region's ID. Every lookup below indexes WaveColors
                    // by a column number from 0 to MatrixY - 1, so after this call it must hold at
                    // least MatrixY entries.
                    LedInterface.GetGradient(region.MatrixY, ref region.LedDynamic.WaveParam.Flag, 0, ref region.LedDynamic.WaveParam.Idx, ref region.LedDynamic.WaveParam.WaveColors, led.WaveColorTabel[region.ID]);
                }
                else
                {
                    LedInterface.GetGradient(region.MatrixY, ref region.LedDynamic.WaveParam.Flag, 1, ref region.LedDynamic.WaveParam.Idx, ref region.LedDynamic.WaveParam.WaveColors, led.WaveColorTabel[region.ID]);
                }
                // Wave frames use the Static stage shapes, but a lit cell at column c takes
                // WaveColors[c]. Each shape therefore shows the gradient slice of the columns it
                // covers instead of one flat color.
                for (int effectcount = 0; effectcount < frames.Length; effectcount++)
                {
                    Color[,] frame = new Color[region.MatrixX, region.MatrixY];
                    // Opaque black again, so unlit cells match the color the sync pass looks for.
                    var defaultColor = Color.FromRgb(0, 0, 0);
                    for (int i = 0; i < region.MatrixX; i++)
                    {
                        for (int j = 0; j < region.MatrixY; j++)
                        {
                            frame[i, j] = defaultColor;

                        }
                    }
                    if (region.MatrixX % 2 == 0)
                    {

                        // The stage writes inside these loops do not depend on i or j, so every
                        // pass paints the same cells with the same colors and the frame ends as if
                        // painted once. The loops do matter for the MatrixColor write at their
                        // end, which reaches every cell.
                        for (int j = 0; j < region.MatrixY; j++)
                        {
                            for (int i = 0; i < region.MatrixX; i++)
                            {
                                // Stage 0 lights three cells around the anchor, colored from
                                // WaveColors at Column - 1, Column and Column + 1.
                                if (effectcount == 0)
                                {
                                    frame[list[list.Count - 1].Row, list[list.Count - 1].Column + 1] = region.LedDynamic.WaveParam.WaveColors[list[list.Count - 1].Column + 1];
                                    frame[list[list.Count - 1].Row, list[list.Count - 1].Column] = region.LedDynamic.WaveParam.WaveColors[list[list.Count - 1].Column];
                                    frame[list[list.Count - 1].Row, list[list.Count - 1].Column - 1] = region.LedDynamic.WaveParam.WaveColors[list[list.Count - 1].Column - 1];
                                }
                                // Stage 1 lights five cells, each with the gradient entry of its
                                // own column.
                                if (effectcount == 1)
                                {
                                    frame[list[list.Count - 1].Row, list[list.Count - 1].Column + 1 + 1] = region.LedDynamic.WaveParam.WaveColors[list[list.Count - 1].Column + 1 + 1];
                                    frame[list[list.Count - 1].Row, list[list.Count - 1].Column + 1] = region.LedDynamic.WaveParam.WaveColors[list[list.Count - 1].Column + 1];
                                    frame[list[list.Count - 1].Row, list[list.Count - 1].Column] = region.LedDynamic.WaveParam.WaveColors[list[list.Count - 1].Column];
                                    frame[list[list.Count - 1].Row, list[list.Count - 1].Column - 1] = region.LedDynamic.WaveParam.WaveColors[list[list.Count - 1].Column - 1];
                                    frame[list[list.Count - 1].Row, list[list.Count - 1].Column - 1 - 1] = region.LedDynamic.WaveParam.WaveColors[list[list.Count - 1].Column - 1 - 1];
                                }
                                if (effectcount == 2)
                                {
                                    // This is the same nonzero-MatrixIds search as in Static stage
                                    // 2, using k because i is the enclosing row loop variable.
                                    // Each found cell takes the gradient color of its own column.
                                    for (int k = 1; k < region.MatrixY - list[list.Count - 1].Column; k++)
                                    {
                                        if ((device as TgKeyboard).MatrixIds[list[list.Count - 1].Row * region.MatrixY + list[list.Count - 1].Column + k] != 0)
                                        {
                                            frame[list[list.Count - 1].Row, list[list.Count - 1].Column + k] = region.LedDynamic.WaveParam.WaveColors[list[list.Count - 1].Column + k];
                                            break;
                                        }
                                    }
                                    frame[list[list.Count - 1].Row, list[list.Count - 1].Column] = region.LedDynamic.WaveParam.WaveColors[list[list.Count - 1].Column];
                                    for (int k = 1; k < list[list.Count - 1].Column; k++)
                                    {

                                        if ((device as TgKeyboard).MatrixIds[list[list.Count - 1].Row * region.MatrixY + list[list.Count - 1].Column - k] != 0)
                                        {
                                            frame[list[list.Count - 1].Row, list[list.Count - 1].Column - k] = region.LedDynamic.WaveParam.WaveColors[list[list.Count - 1].Column - k];
                                            break;
                                        }
                                    }

                                }
                                if (effectcount == 3)
                                {
                                    // In the even layout the whole last row gets one color: the
                                    // WaveColors entry at the column of firstColumnKeypositions
                                    // for that row. So firstColumnKeypositions must also have an
                                    // entry for row MatrixX - 1.
                                    for (int k = 0; k < region.MatrixY; k++)
                                    {
                                        frame[region.MatrixX - 1, k] = region.LedDynamic.WaveParam.WaveColors[(device as TgKeyboard).firstColumnKeypositions[region.MatrixX - 1].Column];
                                    }
                                    // Cells climbing the edges take the gradient color of the
                                    // column they sit in, so the left and right climbs show the
                                    // colors of their own columns.
                                    frame[(region.MatrixX - 1) - 1, (device as TgKeyboard).firstColumnKeypositions[(region.MatrixX - 1) - 1].Column] = region.LedDynamic.WaveParam.WaveColors[(device as TgKeyboard).firstColumnKeypositions[(region.MatrixX - 1) - 1].Column];
                                    frame[(region.MatrixX - 1) - 1 - 1, (device as TgKeyboard).firstColumnKeypositions[(region.MatrixX - 1) - 1 - 1].Column] = region.LedDynamic.WaveParam.WaveColors[(device as TgKeyboard).firstColumnKeypositions[(region.MatrixX - 1) - 1 - 1].Column];
                                    frame[(region.MatrixX - 1) - 1 - 1 - 1, (device as TgKeyboard).firstColumnKeypositions[(region.MatrixX - 1) - 1 - 1 - 1].Column] = region.LedDynamic.WaveParam.WaveColors[(device as TgKeyboard).firstColumnKeypositions[(region.MatrixX - 1) - 1 - 1 - 1].Column];
                                    frame[(region.MatrixX - 1) - 1, (device as TgKeyboard).lastColumnKeypositions[(region.MatrixX - 1) - 1].Column] = region.LedDynamic.WaveParam.WaveColors[(device as TgKeyboard).lastColumnKeypositions[(region.MatrixX - 1) - 1].Column];
                                    frame[(region.MatrixX - 1) - 1 - 1, (device as TgKeyboard).lastColumnKeypositions[(region.MatrixX - 1) - 1 - 1].Column] = region.LedDynamic.WaveParam.WaveColors[(device as TgKeyboard).lastColumnKeypositions[(region.MatrixX - 1) - 1 - 1].Column];
                                    frame[(region.MatrixX - 1) - 1 - 1 - 1, (device as TgKeyboard).lastColumnKeypositions[(region.MatrixX - 1) - 1 - 1 - 1].Column] = region.LedDynamic.WaveParam.WaveColors[(device as TgKeyboard).lastColumnKeypositions[(region.MatrixX - 1) - 1 - 1 - 1].Column];

                                }
                                if (effectcount == 4)
                                {
                                    for (int k = 0; k < region.MatrixY; k++)
                                    {
                                        frame[region.MatrixX - 1, k] = region.LedDynamic.WaveParam.WaveColors[(device as TgKeyboard).firstColumnKeypositions[region.MatrixX - 1].Column];
                                    }
                                    frame[(region.MatrixX - 1) - 1, (device as TgKeyboard).firstColumnKeypositions[(region.MatrixX - 1) - 1].Column] = region.LedDynamic.WaveParam.WaveColors[(device as TgKeyboard).firstColumnKeypositions[(region.MatrixX - 1) - 1].Column];
                                    frame[(region.MatrixX - 1) - 1 - 1, (device as TgKeyboard).firstColumnKeypositions[(region.MatrixX - 1) - 1 - 1].Column] = region.LedDynamic.WaveParam.WaveColors[(device as TgKeyboard).firstColumnKeypositions[(region.MatrixX - 1) - 1 - 1].Column];
                                    frame[(region.MatrixX - 1) - 1 - 1 - 1, (device as TgKeyboard).firstColumnKeypositions[(region.MatrixX - 1) - 1 - 1 - 1].Column] = region.LedDynamic.WaveParam.WaveColors[(device as TgKeyboard).firstColumnKeypositions[(region.MatrixX - 1) - 1 - 1 - 1].Column];
                                    frame[(region.MatrixX - 1) - 1 - 1 - 1 - 1, (device as TgKeyboard).firstColumnKeypositions[(region.MatrixX - 1) - 1 - 1 - 1 - 1].Column] = region.LedDynamic.WaveParam.WaveColors[(device as TgKeyboard).firstColumnKeypositions[(region.MatrixX - 1) - 1 - 1 - 1 - 1].Column];
                                    frame[(region.MatrixX - 1) - 1 - 1 - 1 - 1 - 1, (device as TgKeyboard).firstColumnKeypositions[(region.MatrixX - 1) - 1 - 1 - 1 - 1 - 1].Column] = region.LedDynamic.WaveParam.WaveColors[(device as TgKeyboard).firstColumnKeypositions[(region.MatrixX - 1) - 1 - 1 - 1 - 1 - 1].Column];
                                    // The outer thirds of row 0 use RandColor, not a WaveColors
                                    // entry, so in this layout they keep the color picked on the
                                    // first call and do not follow the gradient.
                                    for (int k = 0; k < region.MatrixY / 3; k++)
                                    {
                                        frame[0, k] = region.LedDynamic.AudiovisualizerParam.RandColor;
                                    }
                                    frame[(region.MatrixX - 1) - 1, (device as TgKeyboard).lastColumnKeypositions[(region.MatrixX - 1) - 1].Column] = region.LedDynamic.WaveParam.WaveColors[(device as TgKeyboard).lastColumnKeypositions[(region.MatrixX - 1) - 1].Column];
                                    frame[(region.MatrixX - 1) - 1 - 1, (device as TgKeyboard).lastColumnKeypositions[(region.MatrixX - 1) - 1 - 1].Column] = region.LedDynamic.WaveParam.WaveColors[(device as TgKeyboard).lastColumnKeypositions[(region.MatrixX - 1) - 1 - 1].Column];
                                    frame[(region.MatrixX - 1) - 1 - 1 - 1, (device as TgKeyboard).lastColumnKeypositions[(region.MatrixX - 1) - 1 - 1 - 1].Column] = region.LedDynamic.WaveParam.WaveColors[(device as TgKeyboard).lastColumnKeypositions[(region.MatrixX - 1) - 1 - 1 - 1].Column];
                                    frame[(region.MatrixX - 1) - 1 - 1 - 1 - 1, (device as TgKeyboard).lastColumnKeypositions[(region.MatrixX - 1) - 1 - 1 - 1 - 1].Column] = region.LedDynamic.WaveParam.WaveColors[(device as TgKeyboard).lastColumnKeypositions[(region.MatrixX - 1) - 1 - 1 - 1 - 1].Column];
                                    frame[(region.MatrixX - 1) - 1 - 1 - 1 - 1 - 1, (device as TgKeyboard).lastColumnKeypositions[(region.MatrixX - 1) - 1 - 1 - 1 - 1 - 1].Column] = region.LedDynamic.WaveParam.WaveColors[(device as TgKeyboard).lastColumnKeypositions[(region.MatrixX - 1) - 1 - 1 - 1 - 1 - 1].Column];
                                    for (int k = 0; k < region.MatrixY / 3; k++)
                                    {
                                        frame[0, region.MatrixY - 1 - k] = region.LedDynamic.AudiovisualizerParam.RandColor;
                                    }
                                }
                                if (effectcount == 5)
                                {
                                    // In this stage the edge cells reach rows MatrixX - 2 to
                                    // MatrixX - 5 on each side, and all of row 0 takes RandColor.
                                    for (int k = 0; k < region.MatrixY; k++)
                                    {
                                        frame[region.MatrixX - 1, k] = region.LedDynamic.WaveParam.WaveColors[(device as TgKeyboard).firstColumnKeypositions[region.MatrixX - 1].Column];
                                    }
                                    frame[(region.MatrixX - 1) - 1, (device as TgKeyboard).firstColumnKeypositions[(region.MatrixX - 1) - 1].Column] = region.LedDynamic.WaveParam.WaveColors[(device as TgKeyboard).firstColumnKeypositions[(region.MatrixX - 1) - 1].Column];
                                    frame[(region.MatrixX - 1) - 1 - 1, (device as TgKeyboard).firstColumnKeypositions[(region.MatrixX - 1) - 1 - 1].Column] = region.LedDynamic.WaveParam.WaveColors[(device as TgKeyboard).firstColumnKeypositions[(region.MatrixX - 1) - 1 - 1].Column];
                                    frame[(region.MatrixX - 1) - 1 - 1 - 1, (device as TgKeyboard).firstColumnKeypositions[(region.MatrixX - 1) - 1 - 1 - 1].Column] = region.LedDynamic.WaveParam.WaveColors[(device as TgKeyboard).firstColumnKeypositions[(region.MatrixX - 1) - 1 - 1 - 1].Column];
                                    frame[(region.MatrixX - 1) - 1 - 1 - 1 - 1, (device as TgKeyboard).firstColumnKeypositions[(region.MatrixX - 1) - 1 - 1 - 1 - 1].Column] = region.LedDynamic.WaveParam.WaveColors[(device as TgKeyboard).firstColumnKeypositions[(region.MatrixX - 1) - 1 - 1 - 1 - 1].Column];
                                    for (int k = 0; k < region.MatrixY; k++)
                                    {
                                        frame[0, k] = region.LedDynamic.AudiovisualizerParam.RandColor;
                                    }
                                    frame[(region.MatrixX - 1) - 1, (device as TgKeyboard).lastColumnKeypositions[(region.MatrixX - 1) - 1].Column] = region.LedDynamic.WaveParam.WaveColors[(device as TgKeyboard).lastColumnKeypositions[(region.MatrixX - 1) - 1].Column];
                                    frame[(region.MatrixX - 1) - 1 - 1, (device as TgKeyboard).lastColumnKeypositions[(region.MatrixX - 1) - 1 - 1].Column] = region.LedDynamic.WaveParam.WaveColors[(device as TgKeyboard).lastColumnKeypositions[(region.MatrixX - 1) - 1 - 1].Column];
                                    frame[(region.MatrixX - 1) - 1 - 1 - 1, (device as TgKeyboard).lastColumnKeypositions[(region.MatrixX - 1) - 1 - 1 - 1].Column] = region.LedDynamic.WaveParam.WaveColors[(device as TgKeyboard).lastColumnKeypositions[(region.MatrixX - 1) - 1 - 1 - 1].Column];
                                    frame[(region.MatrixX - 1) - 1 - 1 - 1 - 1, (device as TgKeyboard).lastColumnKeypositions[(region.MatrixX - 1) - 1 - 1 - 1 - 1].Column] = region.LedDynamic.WaveParam.WaveColors[(device as TgKeyboard).lastColumnKeypositions[(region.MatrixX - 1) - 1 - 1 - 1 - 1].Column];
                                }
                                // Each MatrixColor cell takes the gradient color of its column, so
                                // all rows match. This replaces the flat RandColor fill from the
                                // start of the method and is what the sync pass dims into the
                                // background. The same value is written in all six stage passes,
                                // so the result does not depend on the stage.
                                region.LedDynamic.AudiovisualizerParam.MatrixColor[i, j] = region.LedDynamic.WaveParam.WaveColors[j];
                            }

                        }
                    }
                    // Odd layout for Wave mode, with the stage shapes of the odd Static layout.
                    // Here the last row and row 0 take a per-column gradient.
                    if (region.MatrixX % 2 != 0)
                    {
                        for (int j = 0; j < region.MatrixY; j++)
                        {
                            for (int i = 0; i < region.MatrixX; i++)
                            {
                                if (effectcount == 0)
                                {
                                    frame[list[list.Count - 1].Row, list[list.Count - 1].Column + 1] = region.LedDynamic.WaveParam.WaveColors[list[list.Count - 1].Column + 1];
                                    frame[list[list.Count - 1].Row, list[list.Count - 1].Column] = region.LedDynamic.WaveParam.WaveColors[list[list.Count - 1].Column];
                                    frame[list[list.Count - 1].Row, list[list.Count - 1].Column - 1] = region.LedDynamic.WaveParam.WaveColors[list[list.Count - 1].Column - 1];
                                }
                                if (effectcount == 1)
                                {
                                    frame[list[list.Count - 1].Row, list[list.Count - 1].Column + 1 + 1] = region.LedDynamic.WaveParam.WaveColors[list[list.Count - 1].Column + 1 + 1];
                                    frame[list[list.Count - 1].Row, list[list.Count - 1].Column + 1] = region.LedDynamic.WaveParam.WaveColors[list[list.Count - 1].Column + 1];
                                    frame[list[list.Count - 1].Row, list[list.Count - 1].Column] = region.LedDynamic.WaveParam.WaveColors[list[list.Count - 1].Column];
                                    frame[list[list.Count - 1].Row, list[list.Count - 1].Column - 1] = region.LedDynamic.WaveParam.WaveColors[list[list.Count - 1].Column - 1];
                                    frame[list[list.Count - 1].Row, list[list.Count - 1].Column - 1 - 1] = region.LedDynamic.WaveParam.WaveColors[list[list.Count - 1].Column - 1 - 1];
                                }
                                // A fixed seven-cell bar, each cell colored by its own column,
                                // from Column - 3 to Column + 3.
                                if (effectcount == 2)
                                {
                                    frame[list[list.Count - 1].Row, list[list.Count - 1].Column + 1 + 1 + 1] = region.LedDynamic.WaveParam.WaveColors[list[list.Count - 1].Column + 1 + 1 + 1];
                                    frame[list[list.Count - 1].Row, list[list.Count - 1].Column + 1 + 1] = region.LedDynamic.WaveParam.WaveColors[list[list.Count - 1].Column + 1 + 1];
                                    frame[list[list.Count - 1].Row, list[list.Count - 1].Column + 1] = region.LedDynamic.WaveParam.WaveColors[list[list.Count - 1].Column + 1];
                                    frame[list[list.Count - 1].Row, list[list.Count - 1].Column] = region.LedDynamic.WaveParam.WaveColors[list[list.Count - 1].Column];
                                    frame[list[list.Count - 1].Row, list[list.Count - 1].Column - 1] = region.LedDynamic.WaveParam.WaveColors[list[list.Count - 1].Column - 1];
                                    frame[list[list.Count - 1].Row, list[list.Count - 1].Column - 1 - 1] = region.LedDynamic.WaveParam.WaveColors[list[list.Count - 1].Column - 1 - 1];
                                    frame[list[list.Count - 1].Row, list[list.Count - 1].Column - 1 - 1 - 1] = region.LedDynamic.WaveParam.WaveColors[list[list.Count - 1].Column - 1 - 1 - 1];
                                }
                                if (effectcount == 3)
                                {
                                    for (int k = 0; k < region.MatrixY; k++)
                                    {
                                        // Column k of the last row gets WaveColors[k], so the
                                        // whole row shows the gradient across its columns.
                                        frame[region.MatrixX - 1, k] = region.LedDynamic.WaveParam.WaveColors[k];
                                    }
                                    frame[(region.MatrixX - 1) - 1, (device as TgKeyboard).firstColumnKeypositions[(region.MatrixX - 1) - 1].Column] = region.LedDynamic.WaveParam.WaveColors[(device as TgKeyboard).firstColumnKeypositions[(region.MatrixX - 1) - 1].Column];
                                    frame[(region.MatrixX - 1) - 1 - 1, (device as TgKeyboard).firstColumnKeypositions[(region.MatrixX - 1) - 1 - 1].Column] = region.LedDynamic.WaveParam.WaveColors[(device as TgKeyboard).firstColumnKeypositions[(region.MatrixX - 1) - 1 - 1].Column];
                                    frame[(region.MatrixX - 1) - 1, (device as TgKeyboard).lastColumnKeypositions[(region.MatrixX - 1) - 1].Column] = region.LedDynamic.WaveParam.WaveColors[(device as TgKeyboard).lastColumnKeypositions[(region.MatrixX - 1) - 1].Column];
                                    frame[(region.MatrixX - 1) - 1 - 1, (device as TgKeyboard).lastColumnKeypositions[(region.MatrixX - 1) - 1 - 1].Column] = region.LedDynamic.WaveParam.WaveColors[(device as TgKeyboard).lastColumnKeypositions[(region.MatrixX - 1) - 1 - 1].Column];

                                }
                                if (effectcount == 4)
                                {
                                    for (int k = 0; k < region.MatrixY; k++)
                                    {
                                        frame[region.MatrixX - 1, k] = region.LedDynamic.WaveParam.WaveColors[k];
                                    }
                                    frame[(region.MatrixX - 1) - 1, (device as TgKeyboard).firstColumnKeypositions[(region.MatrixX - 1) - 1].Column] = region.LedDynamic.WaveParam.WaveColors[(device as TgKeyboard).firstColumnKeypositions[(region.MatrixX - 1) - 1].Column];
                                    frame[(region.MatrixX - 1) - 1 - 1, (device as TgKeyboard).firstColumnKeypositions[(region.MatrixX - 1) - 1 - 1].Column] = region.LedDynamic.WaveParam.WaveColors[(device as TgKeyboard).firstColumnKeypositions[(region.MatrixX - 1) - 1 - 1].Column];
                                    frame[(region.MatrixX - 1) - 1 - 1 - 1, (device as TgKeyboard).firstColumnKeypositions[(region.MatrixX - 1) - 1 - 1 - 1].Column] = region.LedDynamic.WaveParam.WaveColors[(device as TgKeyboard).firstColumnKeypositions[(region.MatrixX - 1) - 1 - 1 - 1].Column];
                                    frame[(region.MatrixX - 1) - 1 - 1 - 1 - 1, (device as TgKeyboard).firstColumnKeypositions[(region.MatrixX - 1) - 1 - 1 - 1 - 1].Column] = region.LedDynamic.WaveParam.WaveColors[(device as TgKeyboard).firstColumnKeypositions[(region.MatrixX - 1) - 1 - 1 - 1 - 1].Column];

                                    // The left third of row 0 takes WaveColors[0] through
                                    // WaveColors[MatrixY / 3 - 1] in order.
                                    for (int k = 0; k < region.MatrixY / 3; k++)
                                    {
                                        frame[0, k] = region.LedDynamic.WaveParam.WaveColors[k];
                                    }
                                    frame[(region.MatrixX - 1) - 1, (device as TgKeyboard).lastColumnKeypositions[(region.MatrixX - 1) - 1].Column] = region.LedDynamic.WaveParam.WaveColors[(device as TgKeyboard).firstColumnKeypositions[(region.MatrixX - 1) - 1].Column];
                                    frame[(region.MatrixX - 1) - 1 - 1, (device as TgKeyboard).lastColumnKeypositions[(region.MatrixX - 1) - 1 - 1].Column] = region.LedDynamic.WaveParam.WaveColors[(device as TgKeyboard).firstColumnKeypositions[(region.MatrixX - 1) - 1 - 1].Column];
                                    frame[(region.MatrixX - 1) - 1 - 1 - 1, (device as TgKeyboard).lastColumnKeypositions[(region.MatrixX - 1) - 1 - 1 - 1].Column] = region.LedDynamic.WaveParam.WaveColors[(device as TgKeyboard).firstColumnKeypositions[(region.MatrixX - 1) - 1 - 1 - 1].Column];
                                    frame[(region.MatrixX - 1) - 1 - 1 - 1 - 1, (device as TgKeyboard).lastColumnKeypositions[(region.MatrixX - 1) - 1 - 1 - 1 - 1].Column] = region.LedDynamic.WaveParam.WaveColors[(device as TgKeyboard).firstColumnKeypositions[(region.MatrixX - 1) - 1 - 1 - 1 - 1].Column];
                                    for (int k = 0; k < region.MatrixY / 3; k++)
                                    {
                                        // The right third reuses the same entries, mirrored:
                                        // column MatrixY - 1 - k gets WaveColors[k]. With MatrixY
                                        // 21, column 20 gets entry 0 and column 14 gets entry 6,
                                        // so both ends of row 0 start from the same colors.
                                        frame[0, region.MatrixY - 1 - k] = region.LedDynamic.WaveParam.WaveColors[k];
                                    }
                                }
                                if (effectcount == 5)
                                {
                                    for (int k = 0; k < region.MatrixY; k++)
                                    {
                                        frame[region.MatrixX - 1, k] = region.LedDynamic.WaveParam.WaveColors[k];
                                    }
                                    frame[(region.MatrixX - 1) - 1, (device as TgKeyboard).firstColumnKeypositions[(region.MatrixX - 1) - 1].Column] = region.LedDynamic.WaveParam.WaveColors[(device as TgKeyboard).firstColumnKeypositions[(region.MatrixX - 1) - 1].Column];
                                    frame[(region.MatrixX - 1) - 1 - 1, (device as TgKeyboard).firstColumnKeypositions[(region.MatrixX - 1) - 1 - 1].Column] = region.LedDynamic.WaveParam.WaveColors[(device as TgKeyboard).firstColumnKeypositions[(region.MatrixX - 1) - 1 - 1].Column];
                                    frame[(region.MatrixX - 1) - 1 - 1 - 1, (device as TgKeyboard).firstColumnKeypositions[(region.MatrixX - 1) - 1 - 1 - 1].Column] = region.LedDynamic.WaveParam.WaveColors[(device as TgKeyboard).firstColumnKeypositions[(region.MatrixX - 1) - 1 - 1 - 1].Column];
                                    frame[(region.MatrixX - 1) - 1 - 1 - 1 - 1, (device as TgKeyboard).firstColumnKeypositions[(region.MatrixX - 1) - 1 - 1 - 1 - 1].Column] = region.LedDynamic.WaveParam.WaveColors[(device as TgKeyboard).firstColumnKeypositions[(region.MatrixX - 1) - 1 - 1 - 1 - 1].Column];
                               
                                    // Row 0 is filled across every column with the gradient, as
                                    // the last row is at the start of this stage.
                                    for (int k = 0; k < region.MatrixY; k++)
                                    {
                                        frame[0, k] = region.LedDynamic.WaveParam.WaveColors[k];
                                    }
                                    frame[(region.MatrixX - 1) - 1, (device as TgKeyboard).lastColumnKeypositions[(region.MatrixX - 1) - 1].Column] = region.LedDynamic.WaveParam.WaveColors[(device as TgKeyboard).firstColumnKeypositions[(region.MatrixX - 1) - 1].Column];
                                    frame[(region.MatrixX - 1) - 1 - 1, (device as TgKeyboard).lastColumnKeypositions[(region.MatrixX - 1) - 1 - 1].Column] = region.LedDynamic.WaveParam.WaveColors[(device as TgKeyboard).firstColumnKeypositions[(region.MatrixX - 1) - 1 - 1].Column];
                                    frame[(region.MatrixX - 1) - 1 - 1 - 1, (device as TgKeyboard).lastColumnKeypositions[(region.MatrixX - 1) - 1 - 1 - 1].Column] = region.LedDynamic.WaveParam.WaveColors[(device as TgKeyboard).firstColumnKeypositions[(region.MatrixX - 1) - 1 - 1 - 1].Column];
                                    frame[(region.MatrixX - 1) - 1 - 1 - 1 - 1, (device as TgKeyboard).lastColumnKeypositions[(region.MatrixX - 1) - 1 - 1 - 1 - 1].Column] = region.LedDynamic.WaveParam.WaveColors[(device as TgKeyboard).firstColumnKeypositions[(region.MatrixX - 1) - 1 - 1 - 1 - 1].Column];
                                }
                                // As in the even layout, MatrixColor[i, j] ends as WaveColors[j]
                                // for every cell.
                                region.LedDynamic.AudiovisualizerParam.MatrixColor[i, j] = region.LedDynamic.WaveParam.WaveColors[j];
                            }

                        }
                    }
                    // Stored in stage order, like the Static frames.
                    frames[effectcount] = frame;
                }
            }
            // Background handling covers every cell of every frame. With IsAvsBgSynced set, the
            // background is MatrixColor dimmed to 30 percent; otherwise it is black. In both cases
            // MatrixBgColor and LedFramMatrix receive it.
            if (ledParam.IsAvsBgSynced)
            {
                for (int X = 0; X < region.MatrixX; X++)
                {
                    for (int Y = 0; Y < region.MatrixY; Y++)
                    {
                        // All six frames are visited for each cell. The background writes below
                        // sit inside this loop, so they repeat the same value once per frame.
                        for (int i = 0; i < frames.Length; i++)
                        {
                            // The parsed string is opaque black, equal to the defaultColor every
                            // frame was cleared with, so this matches cells no stage lit. Those
                            // cells take the dimmed background, and lit cells keep their stage
                            // color.
                            if (frames[i][X, Y] == (Color)ColorConverter.ConvertFromString("#FF000000"))
                            {
                                // frames[i][X, Y] is an array element, so setting R, G and B
                                // changes the stored Color struct in place, and alpha stays 255
                                // from the black fill. The byte cast truncates: a channel of 255
                                // gives 76.5, stored as 76, and (200, 100, 50) becomes (60, 30,
                                // 15).
                                frames[i][X, Y].R = (byte)(region.LedDynamic.AudiovisualizerParam.MatrixColor[X, Y].R * 0.3);
                                frames[i][X, Y].G = (byte)(region.LedDynamic.AudiovisualizerParam.MatrixColor[X, Y].G * 0.3);
                                frames[i][X, Y].B = (byte)(region.LedDynamic.AudiovisualizerParam.MatrixColor[X, Y].B * 0.3);
                            }
                            // The chained assignment writes the dimmed channel to MatrixBgColor
                            // first and then copies it into LedFramMatrix, so both hold the same
                            // background. MatrixBgColor is the matrix ParseKeyboardAudioSiege
                            // receives. Only R, G and B are set here; the alpha of these matrices
                            // keeps whatever it had.
                            region.LedFramMatrix[X, Y].R = region.LedDynamic.AudiovisualizerParam.MatrixBgColor[X, Y].R = (byte)(region.LedDynamic.AudiovisualizerParam.MatrixColor[X, Y].R * 0.3);
                            region.LedFramMatrix[X, Y].G = region.LedDynamic.AudiovisualizerParam.MatrixBgColor[X, Y].G = (byte)(region.LedDynamic.AudiovisualizerParam.MatrixColor[X, Y].G * 0.3);
                            region.LedFramMatrix[X, Y].B = region.LedDynamic.AudiovisualizerParam.MatrixBgColor[X, Y].B = (byte)(region.LedDynamic.AudiovisualizerParam.MatrixColor[X, Y].B * 0.3);
                        }
                    }
                }

            }
            else
            {
                // Without sync the background is opaque black, and frame cells no stage lit stay
                // black too.
                var defaultColor = Color.FromRgb(0, 0, 0);
                for (int i = 0; i < region.MatrixX; i++)
                {
                    for (int j = 0; j < region.MatrixY; j++)
                    {
                        // MatrixBgColor is set first and LedFramMatrix takes the same value. This
                        // overwrites any dimmed background a previous synced call left in either
                        // matrix.
                        region.LedFramMatrix[i, j] = region.LedDynamic.AudiovisualizerParam.MatrixBgColor[i, j] = defaultColor;
                    }
                }
            }

            // Without audio data, the frames and backgrounds are still built and the region state
            // updated, but nothing is passed on.
            if (obj != null)
            {
                // as yields null when obj is not a double array, and that null is passed on
                // unchanged.
                double[] audioDatas = obj as double[];
                 // Only an object that implements IKeyboard and not IMouse hands the frames on.
                 // For any other object, the frames built above are dropped when the method
                 // returns.
                 if (!(this is IMouse) && (this is IKeyboard))
                {
                    // ParseKeyboardAudioSiege receives the audio samples, the six stage frames in
                    // order, and the background matrix set above.
                    this.ParseKeyboardAudioSiege(region, audioDatas, frames, region.LedDynamic.AudiovisualizerParam.MatrixBgColor);
                }
            }
            // Every path that reaches this line returns true, whichever branch ran and whether or
            // not audio arrived.
            return true;
        }
    

    }
}
