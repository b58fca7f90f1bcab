/*
 * Draws three LED animations for a device region into region.LedFramMatrix, one frame per call.
 * The line-wipe and single-light-up effects turn pending key presses (ReactiveParams entries whose
 * Step is 0) into per-cell state in region.LedDynamic. The cartoon effect ignores presses and runs
 * its own phase machine. Each method builds a flat frame of MatrixX rows by MatrixY columns and
 * copies it into the matrix. The two timed effects add interval to the shared LedDynamic.LedTimer,
 * build their colour tables while that timer is zero, and return false without drawing until a
 * frame period has built up. All state lives on the region, so each call with the same region
 * moves its animation on by one step.
 */
#region

using System;
using System.Collections.Generic;
using System.Timers;
using System.Windows.Media;
using System.Security.Cryptography;

#endregion

namespace BelteTor
{
    public partial class TgDevice : TgDeviceBase
    {
        /// <summary>
        /// Sweeps a wipe along the pressed key's row. Each press gives every cell of that row a
        /// delay equal to its distance from the key. When a cell's delay runs out, it steps through
        /// MultiColours from the brightest entry to the black slot, one entry per drawn frame.
        /// Returns false and leaves LedFramMatrix untouched while the frame period has not elapsed,
        /// and true after drawing.
        /// </summary>
        public virtual bool MultiLedEffectLineFinger(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam,
            int interval)
        {
            // MOUSE SPEED SETTINGS
            int framePeriod = 0;
            // Speed picks the frame period, in the same units as interval: 1 gives 80, 3 gives
            // VA1, and any other value gives 60. A larger period means fewer drawn frames.
            if (ledParam.Speed == 1)
                framePeriod = 80;
            else if (ledParam.Speed == 3)
                framePeriod = VA1;
            else
                framePeriod = 60;

            // init color
            if (region.LedDynamic.LedTimer == 0)
            {
                // Only the first configured colour is read. An empty list leads to random colours
                // below.
                List<Color> colorList = LedInterface.DataToColorArray(ledParam.ColorList);
                if (colorList.Count > 0)
                {
                    // The table has MAX_LINEFINGER_LED entries. Slot 0 is opaque black and is what
                    // a cell shows when its ColorId is 0.
                    region.LedDynamic.LineFingerParam.MultiColours = new Color[MAX_LINEFINGER_LED];
                    region.LedDynamic.LineFingerParam.SingleColor = colorList[0];
                    region.LedDynamic.LineFingerParam.IsSingleColor = true;
                    Color color = Color.FromArgb(255, 0, 0, 0);
                    region.LedDynamic.LineFingerParam.MultiColours[0] = color;
                    for (int n = 0; n < MAX_LINEFINGER_LED - 1; n++)
                    {
                        // Linear fade after the black slot. With MAX_LINEFINGER_LED = 6 and R =
                        // 200, entries 1..5 get R = 200, 160, 120, 80, 40.
                        double opacity = (MAX_LINEFINGER_LED - 1 - n) / ((MAX_LINEFINGER_LED - 1) * 1.0);
                        color = Color.FromArgb(255,
                            (byte)(region.LedDynamic.LineFingerParam.SingleColor.R * opacity),
                            (byte)(region.LedDynamic.LineFingerParam.SingleColor.G * opacity),
                            (byte)(region.LedDynamic.LineFingerParam.SingleColor.B * opacity));
                        region.LedDynamic.LineFingerParam.MultiColours[n + 1] = color;
                    }
                }
                else
                {
                    // Without a configured colour, slot 0 is still black, but each later slot is
                    // filled on its own.
                    region.LedDynamic.LineFingerParam.IsSingleColor = false;
                    region.LedDynamic.LineFingerParam.MultiColours = new Color[MAX_LINEFINGER_LED];
                    region.LedDynamic.LineFingerParam.MultiColours[0] = Color.FromArgb(255, 0, 0, 0);
                    for (int n = 0; n < MAX_LINEFINGER_LED - 1; n++)
                    {
                        // Two random bytes form an unsigned 16-bit value, reduced modulo the
                        // RAINDROP_COLOR length to pick an entry.
                        byte[] randBytes = new byte[2];
                        new RNGCryptoServiceProvider().GetBytes(randBytes);
                        UInt16 rand = BitConverter.ToUInt16(randBytes, 0);
                        region.LedDynamic.LineFingerParam.MultiColours[n + 1] =
                            MatrixYParam.RAINDROP_COLOR[rand % MatrixYParam.RAINDROP_COLOR.Length];
                    }
                }
            }

            // The timer is advanced before the check. With interval 16 and period 60, the first
            // three calls return false and the fourth draws at 64. The loop below then leaves 4,
            // so the next call starts from 20.
            region.LedDynamic.LedTimer += interval;
            if (region.LedDynamic.LedTimer < framePeriod)
                return false;
            // Whole framePeriod steps are drained while at least one interval remains. If the timer
            // lands on exactly zero, the next call re-runs the colour setup above.
            while (region.LedDynamic.LedTimer >= interval)
            { 
                region.LedDynamic.LedTimer -= framePeriod;
            }

            int keyId = 0;
            // keyId is both the position in ReactiveParams and the cell index used in
            // LineFingerParams.
            for (int i = 0; i < region.LedDynamic.ReactiveParams.Count; i++)
            {
                if (region.LedDynamic.ReactiveParams[i].Step == 0)
                {
                    // Setting Step to -1 consumes the press so it starts only one wipe. Pressing a
                    // key again before its wipe ends resets Offset and ColorId on its row,
                    // restarting the sweep.
                    region.LedDynamic.ReactiveParams[i].Step = -1;
                    // The pressed key splits its row into a left run (column + 1 cells, itself
                    // included) and a right run ending at the row's last cell. With MatrixY = 6
                    // and keyId = 8 (column 2), cells 8,7,6 get offsets 0,1,2 and cells 8..11 get
                    // offsets 0..3. Offset is the distance from the key, so the sweep starts later
                    // further out.
                    int leftCount = keyId % region.MatrixY + 1;
                    int rightCount = region.MatrixY - keyId % region.MatrixY - 1;
                    for (int k = 0; k < leftCount; k++)
                    {
                        region.LedDynamic.LineFingerParams[keyId - k].Offset = k;
                        region.LedDynamic.LineFingerParams[keyId - k].ColorId = 0;
                    }

                    for (int k = 0; k <= rightCount; k++)
                    {
                        region.LedDynamic.LineFingerParams[keyId + k].Offset = k;
                        region.LedDynamic.LineFingerParams[keyId + k].ColorId = 0;
                    }
                }

                keyId++;
            }

            Color[] frame = new Color[region.MatrixX * region.MatrixY];

            int cellId = 0;
            foreach (LedLineFingerParam ledLineFingerParam in region.LedDynamic.LineFingerParams)
            {
                if (ledLineFingerParam.Offset != -1)
                {
                    // A cell whose delay reaches zero is armed with Step 1. Its Offset then drops
                    // to -1, so it already advances to colour 1 in this same pass, and the pressed
                    // key (offset 0) lights on the first drawn frame.
                    if (ledLineFingerParam.Offset == 0)
                    {
                        ledLineFingerParam.Step = 1;
                    }

                    // Offset is clamped at -1, the value that means no delay is pending.
                    ledLineFingerParam.Offset--;
                    ledLineFingerParam.Offset = ledLineFingerParam.Offset < -1 ? -1 : ledLineFingerParam.Offset;
                }

                // MOUSE LED LIGHT FILM
                if (ledLineFingerParam.Offset == -1 && ledLineFingerParam.Step == 1)
                {
                    ledLineFingerParam.ColorId++;
                    // With MAX_LINEFINGER_LED = 6, a cell shows entries 1 to 5 on consecutive
                    // frames, then drops back to black entry 0 and stops until the next press.
                    if (ledLineFingerParam.ColorId >= MAX_LINEFINGER_LED)
                    {
                        ledLineFingerParam.Step = -1;
                        ledLineFingerParam.Offset = -1;
                        ledLineFingerParam.ColorId = 0;
                    }
                }

                // Frame positions follow the order of LineFingerParams.
                frame[cellId] = region.LedDynamic.LineFingerParam.MultiColours[ledLineFingerParam.ColorId];
                cellId++;
            }

            // Row i, column j of LedFramMatrix takes frame index i * MatrixY + j. With MatrixY =
            // 6, index 8 lands at [1, 2].
            for (int i = 0; i < region.MatrixX; i++)
            {
                for (int j = 0; j < region.MatrixY; j++)
                {
                    region.LedFramMatrix[i, j] = frame[i * region.MatrixY + j];
                }
            }

            return true;
        }

        /// <summary>
        /// Gives a key a new random colour each time it is pressed and keeps that colour between
        /// presses. No timer is used: every call consumes pending presses, redraws all cells and
        /// returns true.
        /// </summary>
        public virtual bool MultiLedEffectSingleLightUp(DeviceBase device, TgLedRegion region,
            ProfileLedParam ledParam)
        {
            int keyId = 0;
            foreach (LedReactiveParam ledReactiveParam in region.LedDynamic.ReactiveParams)
            {
                // A pending press is consumed, and LastFlag marks it for this call only. Flag
                // counts presses so far.
                if (ledReactiveParam.Step == 0)
                {
                    ledReactiveParam.Step = -1;
                    region.LedDynamic.singleLightUpParams[keyId].LastFlag = 1;
                    region.LedDynamic.singleLightUpParams[keyId].Flag++;
                }
                else
                {
                    // Clearing LastFlag for keys not pressed in this call means a colour is picked
                    // only on the call that saw the press.
                    region.LedDynamic.singleLightUpParams[keyId].LastFlag = 0;
                }

                keyId++;
            }

            Color[] frame = new Color[region.MatrixX * region.MatrixY];

            int cellId = 0;
            foreach (LedSingleLightUpParam ledSingleLightUpParam in region.LedDynamic.singleLightUpParams)
            {
                // A cell that was never pressed, or not pressed now, shows whatever Colour already
                // holds.
                if (ledSingleLightUpParam.Flag != 0 && ledSingleLightUpParam.LastFlag == 1)
                {
                    ledSingleLightUpParam.Colour = LedInterface.GetRandColor();
                }

                frame[cellId] = ledSingleLightUpParam.Colour;
                cellId++;
            }

            // Uses the same row-major copy as the line wipe.
            for (int i = 0; i < region.MatrixX; i++)
            {
                for (int j = 0; j < region.MatrixY; j++)
                {
                    region.LedFramMatrix[i, j] = frame[i * region.MatrixY + j];
                }
            }

            return true;
        }

        /// <summary>
        /// Plays a looping show that presses do not affect, driven by CartoonParam.Flag. Phase 0
        /// sets up delays and burst cells. Phase 1 lights the outer two rows at each end, moving
        /// inward from the edges. Phase 2 flashes a block around the middle column of the inner
        /// rows. Phase 3 spreads one dot per row outward from the middle. Phase 4 is a blank pause
        /// before phase 0. The phase blocks are tested in order within one call, so a phase set by
        /// one block is drawn by the next block in the same call.
        /// </summary>
        public virtual bool MultiLedEffectCartoon(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam,
            int interval)
        {
            // MOUSE SPEED SETTINGS
            int framePeriod = 0;
            // Maps Speed to the period as in the line wipe, except that speed 3 gives 40.
            if (ledParam.Speed == 1)
                framePeriod = 80;
            else if (ledParam.Speed == 3)
                framePeriod = 40;
            else
                framePeriod = 60;

            // init color
            if (region.LedDynamic.LedTimer == 0)
            {
                // The table holds MatrixX + 1 entries: black at 0, then one entry per row.
                region.LedDynamic.CartoonParam.colors = new Color[region.MatrixX + 1];

                List<Color> colorList = LedInterface.DataToColorArray(ledParam.ColorList);
                if (colorList.Count > 0)
                {
                    region.LedDynamic.CartoonParam.SingleColor = colorList[0];
                    region.LedDynamic.CartoonParam.IsSingleColor = true;
                    Color color = Color.FromArgb(255, 0, 0, 0);
                    region.LedDynamic.CartoonParam.colors[0] = color;
                    for (int n = 0; n < region.MatrixX; n++)
                    {
                        // With MatrixX = 4 and R = 200, entries 1 to 4 get R = 200, 150, 100, 50.
                        double opacity = (region.MatrixX - n) / (region.MatrixX * 1.0);
                        color = Color.FromArgb(255,
                            (byte)(region.LedDynamic.CartoonParam.SingleColor.R * opacity),
                            (byte)(region.LedDynamic.CartoonParam.SingleColor.G * opacity),
                            (byte)(region.LedDynamic.CartoonParam.SingleColor.B * opacity));
                        region.LedDynamic.CartoonParam.colors[n + 1] = color;
                    }
                }
                else
                {
                    // Without a configured colour, each row entry is a random RAINDROP_COLOR pick,
                    // made as in the line wipe.
                    region.LedDynamic.CartoonParam.IsSingleColor = false;
                    region.LedDynamic.CartoonParam.colors[0] = Color.FromArgb(255, 0, 0, 0);
                    for (int n = 0; n < region.MatrixX; n++)
                    {
                        byte[] randBytes = new byte[2];
                        new RNGCryptoServiceProvider().GetBytes(randBytes);
                        UInt16 rand = BitConverter.ToUInt16(randBytes, 0);
                        region.LedDynamic.CartoonParam.colors[n + 1] =
                            MatrixYParam.RAINDROP_COLOR[rand % MatrixYParam.RAINDROP_COLOR.Length];
                    }
                }
            }

            // Uses the same timing as the line wipe.
            region.LedDynamic.LedTimer += interval;
            if (region.LedDynamic.LedTimer < framePeriod)
                return false;
            // Whole framePeriod steps are drained, but the loop compares against interval, so the
            // timer can end below zero. If it lands on exactly zero, the next call rebuilds the
            // colour table (re-rolling random colours).
            while (region.LedDynamic.LedTimer >= interval)
            {
                region.LedDynamic.LedTimer -= framePeriod;
            }

            // A new frame is made on every call, so any cell a phase does not write keeps the
            // default Color value, with all channels zero.
            Color[] frame = new Color[region.MatrixX * region.MatrixY];
            // 初始计算中间步进的坐标， 以及最后一步按键爆发中心两向量的值
            if (region.LedDynamic.CartoonParam.Flag == 0)
            {
                // MidIds is the middle column, MatrixY / 2 rounded down. With MatrixY = 6 it is 3.
                region.LedDynamic.CartoonParam.MidIds = region.MatrixY / 2;
                region.LedDynamic.CartoonParam.AllMidIds = new List<int>();
                // For each inner row (rows 1 to MatrixX - 2), the burst list gets the cells at
                // columns MidIds - 1 to MidIds + 2. With MatrixY = 6 and MatrixX = 4, that gives
                // cells 8 to 11 and 14 to 17.
                for (int i = 0; i < region.MatrixX - 2; i++)
                {
                    region.LedDynamic.CartoonParam.AllMidIds.Add(region.MatrixY * (i + 1) - 1 +
                                                                 region.LedDynamic.CartoonParam.MidIds);
                    region.LedDynamic.CartoonParam.AllMidIds.Add(region.MatrixY * (i + 1) +
                                                                 region.LedDynamic.CartoonParam.MidIds);
                    region.LedDynamic.CartoonParam.AllMidIds.Add(region.MatrixY * (i + 1) + 1 +
                                                                 region.LedDynamic.CartoonParam.MidIds);
                    region.LedDynamic.CartoonParam.AllMidIds.Add(region.MatrixY * (i + 1) + 2 +
                                                                 region.LedDynamic.CartoonParam.MidIds);
                }

                int keyId = 0;
                // The first MidIds columns of rows 0 and 1 get an Offset equal to their column.
                // The last MidIds columns of the last two rows get an Offset equal to their
                // distance from the right end. With MatrixY = 6, cells 0, 1, 2 and 6, 7, 8 get
                // offsets 0, 1, 2. Other cells keep the Offset they hold.
                foreach (LedCarParam ledCarParam in region.LedDynamic.LedCarParams)
                {
                    for (int i = 0; i < region.LedDynamic.CartoonParam.MidIds; i++)
                    {
                        if (keyId == 0 + i || keyId == region.MatrixY + i)
                        {
                            ledCarParam.Flag = 1;
                            ledCarParam.Offset = i;
                        }

                        if (keyId == region.MatrixY * region.MatrixX - 1 - i ||
                            keyId == region.MatrixY * region.MatrixX - 1 - i - region.MatrixY)
                        {
                            ledCarParam.Flag = 1;
                            ledCarParam.Offset = i;
                        }
                    }

                    keyId++;
                }

                //计算完毕
                region.LedDynamic.CartoonParam.Flag = 1;
            }

            // 中间步进开始亮
            if (region.LedDynamic.CartoonParam.Flag == 1)
            {
                int cellId = 0;
                int idleCount = 0;
                foreach (LedCarParam ledCarParam in region.LedDynamic.LedCarParams)
                {
                    // The delay countdown works as in the line wipe: a cell reaching zero is armed
                    // and advances one colour in the same pass.
                    if (ledCarParam.Offset != -1)
                    {
                        // 当最后一个step=0 说明下一个颜色生效
                        if (ledCarParam.Offset == 0)
                        {
                            ledCarParam.Step = 1;
                        }

                        ledCarParam.Offset--;
                        ledCarParam.Offset = ledCarParam.Offset < -1 ? -1 : ledCarParam.Offset;
                    }

                    // Only Offset is checked here, so a cell still stepping through its colours
                    // also counts as idle.
                    if (ledCarParam.Offset == -1)
                    {
                        idleCount++;
                        if (ledCarParam.Step == 1)
                        {
                            ledCarParam.ColorId++;
                            // Cells show entries 1 to MatrixX - 2 and then return to black. With
                            // MatrixX = 4, that is entries 1 and 2.
                            if (ledCarParam.ColorId >= region.MatrixX - 1)
                            {
                                ledCarParam.Step = -1;
                                ledCarParam.Offset = -1;
                                ledCarParam.ColorId = 0;
                            }
                        }
                    }

                    frame[cellId] = region.LedDynamic.CartoonParam.colors[ledCarParam.ColorId];
                    cellId++;
                }

                // idleCount counts cells whose delay is over; when it equals every cell, the burst
                // begins.
                if (idleCount == region.MatrixX * region.MatrixY)
                {
                    // Each AllMidIds cell gets Step 2, and its own Flag is reset to 0 to serve as
                    // a tick counter.
                    region.LedDynamic.CartoonParam.Flag = 2;
                    int keyId = 0;
                    foreach (LedCarParam ledCarParam in region.LedDynamic.LedCarParams)
                    {
                        foreach (int midId in region.LedDynamic.CartoonParam.AllMidIds)
                        {
                            if (keyId == midId)
                            {
                                ledCarParam.Step = 2;
                                // The start colour always lies in 1 to MatrixX. With colors.Length
                                // = 5, cell 9 starts at entry 2.
                                ledCarParam.ColorId = midId % (region.LedDynamic.CartoonParam.colors.Length - 1) + 1;
                                ledCarParam.Flag = 0;
                            }
                        }

                        keyId++;
                    }
                }
            }

            // 中间步进结束开始爆炸
            if (region.LedDynamic.CartoonParam.Flag == 2)
            {
                int cellId = 0;
                foreach (LedCarParam ledCarParam in region.LedDynamic.LedCarParams)
                {
                    // Every burst cell starts counting from 0 in the same call. They all reach 39
                    // together after 39 drawn frames, having changed colour 13 times.
                    if (ledCarParam.Step == 2)
                    {
                        ledCarParam.Flag++;
                        // 降爆炸特效的频率为3
                        if (ledCarParam.Flag % 3 == 0)
                        {
                            ledCarParam.ColorId++;
                            // The next colour stays within 1 to colors.Length - 1, so black is
                            // never chosen. With colors.Length = 5, entry 2 becomes 4 and entry 4
                            // becomes 2.
                            ledCarParam.ColorId = ledCarParam.ColorId % (region.LedDynamic.CartoonParam.colors.Length - 1) + 1;
                        }

                        // The loop goes on drawing the remaining cells. The phase 3 block then
                        // runs in this call and writes its first dots over this burst frame.
                        if (ledCarParam.Flag == 39)
                        {
                            region.LedDynamic.CartoonParam.Flag = 3;
                            region.LedDynamic.CartoonParam.Offset = 0;
                        }
                    }
                    else
                    {
                        // Cells outside the burst are drawn black.
                        ledCarParam.ColorId = 0;
                    }

                    frame[cellId] = region.LedDynamic.CartoonParam.colors[ledCarParam.ColorId];
                    cellId++;
                }
            }

            // 开始展开加载
            if (region.LedDynamic.CartoonParam.Flag == 3)
            {
                for (int i = 0; i < region.MatrixX; i++)
                {
                    // leftOffset is Offset capped at MidIds, so the left dot stops at column 0.
                    int leftOffset = region.LedDynamic.CartoonParam.MidIds - region.LedDynamic.CartoonParam.Offset > 0
                        ? region.LedDynamic.CartoonParam.Offset
                        : region.LedDynamic.CartoonParam.MidIds;
                    // rightOffset is capped so the dot stops at the last column. With MatrixY = 6,
                    // Offsets 0, 1, 2, 3 put the dots at columns 3 and 3, 2 and 4, 1 and 5, then 0
                    // and 5.
                    int rightOffset = region.LedDynamic.CartoonParam.MidIds + region.LedDynamic.CartoonParam.Offset >=
                                region.MatrixY
                        ? region.MatrixY - 1 - region.LedDynamic.CartoonParam.MidIds
                        : region.LedDynamic.CartoonParam.Offset;
                    // Row i uses colour entry i + 1, so each row has its own shade.
                    frame[region.MatrixY * i + region.LedDynamic.CartoonParam.MidIds - leftOffset] =
                        region.LedDynamic.CartoonParam.colors[i + 1];
                    if (region.MatrixY * i + region.LedDynamic.CartoonParam.MidIds + rightOffset < frame.Length)
                    {
                        frame[region.MatrixY * i + region.LedDynamic.CartoonParam.MidIds + rightOffset] =
                            region.LedDynamic.CartoonParam.colors[i + 1];
                    }
                }

                // Once Offset passes MidIds, the spread ends. Every cell goes back to idle
                // (Offset, Flag and Step -1, ColorId 0), and the frame is repainted black over the
                // dots drawn just above.
                if (region.LedDynamic.CartoonParam.Offset > region.LedDynamic.CartoonParam.MidIds)
                {
                    region.LedDynamic.CartoonParam.Flag = 4;
                    int cellId = 0;
                    foreach (LedCarParam ledCarParam in region.LedDynamic.LedCarParams)
                    {
                        ledCarParam.Offset = -1;
                        ledCarParam.Flag = -1;
                        ledCarParam.ColorId = 0;
                        ledCarParam.Step = -1;
                        frame[cellId] = region.LedDynamic.CartoonParam.colors[ledCarParam.ColorId];
                        cellId++;
                    }
                }

                // On the call that enters phase 4, Offset also grows in the block below, so it
                // rises by two.
                region.LedDynamic.CartoonParam.Offset++;
            }

            if (region.LedDynamic.CartoonParam.Flag == 4)
            {
                region.LedDynamic.CartoonParam.Offset++;
                // With MidIds = 3, phase 3 ends at Offset 4, and that call leaves Offset at 6. The
                // next call reaches 7, draws a default frame and returns to phase 0, so setup runs
                // on the call after.
                if (region.LedDynamic.CartoonParam.Offset > region.LedDynamic.CartoonParam.MidIds * 2)
                {
                    region.LedDynamic.CartoonParam.Flag = 0;
                }
            }

            // Uses the same row-major copy as the line wipe.
            for (int i = 0; i < region.MatrixX; i++)
            {
                for (int j = 0; j < region.MatrixY; j++)
                {
                    region.LedFramMatrix[i, j] = frame[i * region.MatrixY + j];
                }
            }

            return true;
        }
    }
}
