using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Media;

namespace BelteTor
{
    /// <summary>
    /// Software LED frames and colour helpers for the device effect bodies. The Run methods fill a
    /// flat row-major frame: cell (row, column) of a MatrixX-by-MatrixY region is index
    /// row * MatrixY + column, rows 0..MatrixX-1, columns 0..MatrixY-1, as the callers copy it into
    /// LedFramMatrix. Their animation state lives in the Led*Param fields of MatrixYParam and is
    /// passed by ref. Cells a Run leaves dark are opaque black.
    /// </summary>
    public static class LedInterface
    {
        private static readonly Random s_random = new Random();
        private static readonly Color s_off = Color.FromRgb(0, 0, 0);

        /// <summary>
        /// Colours taken when a profile names none: the rainbow, one colour per band.
        /// </summary>
        public static readonly Color[] RAND_COLOR_ARRAY = new Color[]
        {
            Color.FromRgb(255,   0,   0),
            Color.FromRgb(255, 128,   0),
            Color.FromRgb(255, 255,   0),
            Color.FromRgb(  0, 255,   0),
            Color.FromRgb(  0, 255, 255),
            Color.FromRgb(  0,   0, 255),
            Color.FromRgb(255,   0, 255),
        };

        /// <summary>
        /// Scaled time (the callers add their speed-scaled interval to the flag) per step of a
        /// horizontal gradient, and of a vertical one, which has fewer rows to run through.
        /// </summary>
        private const int GRADIENT_STEP = 60;
        private const int GRADIENT_VERTICAL_STEP = 100;

        /// <summary>
        /// Diffusion: frames per ring step, and rings a ring takes to fade out behind the front.
        /// </summary>
        private const int DIFFUSION_FRAMES = 2;
        private const int DIFFUSION_FADE = 4;

        /// <summary>
        /// Length of the fading tail behind the steady stream's lit column.
        /// </summary>
        private const int STEADY_STREAM_TAIL = 5;

        /// <summary>
        /// Raindrop: LedRaindropParam.Step runs 0..63 in steps of 4 while a drop fades; a drop
        /// falls on to the next row once it has faded RAINDROP_FALL_STEP, and a drop starts at the
        /// top at a random column every RAINDROP_SPAWN_FRAMES frames.
        /// </summary>
        private const int RAINDROP_STEP = 4;
        private const int RAINDROP_MAX_STEP = 64;
        private const int RAINDROP_FALL_STEP = 8;
        private const int RAINDROP_SPAWN_FRAMES = 6;
        private static int s_raindropFrames = 0;

        /// <summary>
        /// Time already waited per device while its own boot animation plays.
        /// </summary>
        private static readonly ConditionalWeakTable<ILed, StrongBox<int>> s_bootElapsed = new ConditionalWeakTable<ILed, StrongBox<int>>();

        #region 颜色
        /// <summary>
        /// A random fully saturated colour (random hue, full brightness), so it is never dark or
        /// grey.
        /// </summary>
        public static Color GetRandColor()
        {
            int hue;
            lock (s_random)
            {
                hue = s_random.Next(0, 360);
            }
            return HueToColor(hue);
        }

        /// <summary>
        /// One of the given colours at random; a random colour when none is given.
        /// </summary>
        public static Color GetRandColor(Color[] colors)
        {
            if (colors == null || colors.Length == 0)
            {
                return GetRandColor();
            }
            int id;
            lock (s_random)
            {
                id = s_random.Next(0, colors.Length);
            }
            return colors[id];
        }

        /// <summary>
        /// Profile colour bytes (R, G, B per colour) as colours; a trailing partial triple is
        /// left out and a null list gives none.
        /// </summary>
        public static List<Color> DataToColorArray(List<byte> data)
        {
            List<Color> colors = new List<Color>();
            if (data != null)
            {
                for (int i = 0; i + 2 < data.Count; i += 3)
                {
                    colors.Add(Color.FromRgb(data[i], data[i + 1], data[i + 2]));
                }
            }
            return colors;
        }

        private static Color HueToColor(int hue)
        {
            double f = (hue % 60) / 60.0;
            byte up = (byte)(255 * f);
            byte down = (byte)(255 * (1 - f));
            switch (hue / 60)
            {
                case 0: return Color.FromRgb(255, up, 0);
                case 1: return Color.FromRgb(down, 255, 0);
                case 2: return Color.FromRgb(0, 255, up);
                case 3: return Color.FromRgb(0, down, 255);
                case 4: return Color.FromRgb(up, 0, 255);
                default: return Color.FromRgb(255, 0, down);
            }
        }

        private static Color Dim(Color color, double factor)
        {
            return Color.FromRgb((byte)(color.R * factor), (byte)(color.G * factor), (byte)(color.B * factor));
        }

        private static int Mod(int value, int length)
        {
            return ((value % length) + length) % length;
        }

        private static void ClearFrame(ref Color[] matrix, int cells)
        {
            if (matrix == null || matrix.Length < cells)
            {
                matrix = new Color[cells];
            }
            for (int i = 0; i < matrix.Length; i++)
            {
                matrix[i] = s_off;
            }
        }
        #endregion

        #region 渐变
        /// <summary>
        /// Wave colours: colours[i] for position i (column or row) out of the colour table. Each
        /// time flag has gathered a step, it gives the step back and idx moves one colour on, so
        /// the colours flow towards higher positions for direction 0 and towards lower ones for
        /// direction 1. colours is made at least count and table long.
        /// </summary>
        public static void GetGradient(int count, ref int flag, int direction, ref int idx, ref Color[] colors, Color[] table)
        {
            StepGradient(count, table.Length, GRADIENT_STEP, ref flag, ref idx, ref colors);
            for (int i = 0; i < colors.Length; i++)
            {
                colors[i] = table[GradientIndex(i, direction, idx, table.Length)];
            }
        }

        /// <summary>
        /// GetGradient for colours laid out by row (the waterfalls): the same flow, one colour per
        /// row, at the slower vertical step.
        /// </summary>
        public static void GetGradientVertical(int count, ref int flag, int direction, ref int idx, ref Color[] colors, Color[] table)
        {
            StepGradient(count, table.Length, GRADIENT_VERTICAL_STEP, ref flag, ref idx, ref colors);
            for (int i = 0; i < colors.Length; i++)
            {
                colors[i] = table[GradientIndex(i, direction, idx, table.Length)];
            }
        }

        /// <summary>
        /// GetGradient for a single-colour light: the table holds brightness levels, given as grey
        /// so that every channel carries the level.
        /// </summary>
        public static void GetGradientSingle(int count, ref int flag, int direction, ref int idx, ref Color[] colors, byte[] levels)
        {
            StepGradient(count, levels.Length, GRADIENT_STEP, ref flag, ref idx, ref colors);
            for (int i = 0; i < colors.Length; i++)
            {
                byte level = levels[GradientIndex(i, direction, idx, levels.Length)];
                colors[i] = Color.FromRgb(level, level, level);
            }
        }

        private static void StepGradient(int count, int length, int step, ref int flag, ref int idx, ref Color[] colors)
        {
            while (flag >= step)
            {
                flag -= step;
                idx = (idx + 1) % length;
            }
            if (colors == null || colors.Length < count || colors.Length < length)
            {
                colors = new Color[Math.Max(count, length)];
            }
        }

        private static int GradientIndex(int position, int direction, int idx, int length)
        {
            return Mod(direction == 0 ? idx - position : idx + position, length);
        }
        #endregion

        #region 弥漫
        /// <summary>
        /// Diffusion: a ring of color spreads from the middle of the region to its edge (to the
        /// middle when isInward), fading out behind its front. Rows count as wide as the region
        /// is, so the rings fit its shape. offset is the front's distance, flag counts the frames
        /// of a step; when a ring has left the region the next starts and colorId moves on to the
        /// next of the MatrixYParam.DIFFUSION_COLOR colours.
        /// </summary>
        public static void DiffusionRun(ref int offset, ref Color[] matrix, Color color, int x, int y, ref int flag, ref int colorId, bool isInward)
        {
            ClearFrame(ref matrix, x * y);
            double midRow = (x - 1) / 2.0;
            double midCol = (y - 1) / 2.0;
            double rowScale = (x > 0) ? (double)y / x : 1;
            int maxRadius = (int)Math.Ceiling(Math.Max(midCol, midRow * rowScale));
            for (int r = 0; r < x; r++)
            {
                for (int c = 0; c < y; c++)
                {
                    int distance = (int)Math.Round(Math.Max(Math.Abs(c - midCol), Math.Abs(r - midRow) * rowScale));
                    if (isInward)
                    {
                        distance = maxRadius - distance;
                    }
                    int behind = offset - distance;
                    if (behind >= 0 && behind < DIFFUSION_FADE)
                    {
                        matrix[r * y + c] = Dim(color, (DIFFUSION_FADE - behind) / (double)DIFFUSION_FADE);
                    }
                }
            }

            flag++;
            if (flag >= DIFFUSION_FRAMES)
            {
                flag = 0;
                offset++;
                if (offset > maxRadius + DIFFUSION_FADE)
                {
                    offset = 0;
                    colorId = (colorId + 1) % MatrixYParam.DIFFUSION_COLOR.Length;
                }
            }
        }

        /// <summary>
        /// Colour diffusion from the middle column of every row: the cells at distance d from the
        /// middle take table[idx + d], so as the caller counts idx down the colours run outwards
        /// (inwards when it counts up). idOffset holds the row starts in [0, MatrixX) and, mirrored
        /// in [MatrixX, 2 * MatrixX), the row middles (row start + yCount); yCount cells lie left
        /// of the middle and yMax from it on.
        /// </summary>
        public static void DiffusionColorRun2(Color[] table, ref Color[] matrix, int x, int y, uint yCount, uint yMax, int idx, int[] idOffset)
        {
            ClearFrame(ref matrix, x * y);
            for (int r = 0; r < x; r++)
            {
                int left = idOffset[r];
                int middle = idOffset[x * 2 - r - 1];
                // The left half mirrors the right: its cell next to the middle has distance 0 for
                // an even width and 1 for an odd one.
                for (int k = 0; k < yCount; k++)
                {
                    matrix[left + k] = table[Mod(idx + (int)yMax - 1 - k, table.Length)];
                }
                for (int k = 0; k < yMax; k++)
                {
                    matrix[middle + k] = table[Mod(idx + k, table.Length)];
                }
            }
        }
        #endregion

        #region 彩虹/流光/稳流
        /// <summary>
        /// Rainbow W: rainbowArray gives for each column of its pattern the first and last row to
        /// light; the pattern repeats across the region and scrolls one column per call. Each
        /// repeat takes the next of the colours; offset is the scroll position and flag the colour
        /// the first repeat starts with, moved on each time the pattern has scrolled through.
        /// </summary>
        public static void RainbowWRun(uint[,] rainbowArray, Color[] colors, ref Color[] matrix, int x, int y, ref int flag, ref int offset)
        {
            ClearFrame(ref matrix, x * y);
            int period = rainbowArray.GetLength(0);
            for (int c = 0; c < y; c++)
            {
                int position = c + offset;
                int p = position % period;
                Color color = colors[(position / period + flag) % colors.Length];
                for (int r = (int)rainbowArray[p, 0]; r <= (int)rainbowArray[p, 1] && r < x; r++)
                {
                    matrix[r * y + c] = color;
                }
            }
            offset++;
            if (offset >= period)
            {
                offset = 0;
                flag = (flag + 1) % colors.Length;
            }
        }

        /// <summary>
        /// Light wave: lightWaveArray gives for each column of its pattern the row the wave line
        /// runs through; the rows next to it glow at 40 %. The wave scrolls and changes colour as
        /// in RainbowWRun.
        /// </summary>
        public static void LightWaveRun(uint[] lightWaveArray, Color[] colors, ref Color[] matrix, int x, int y, ref int flag, ref int offset)
        {
            ClearFrame(ref matrix, x * y);
            int period = lightWaveArray.Length;
            for (int c = 0; c < y; c++)
            {
                int position = c + offset;
                int level = (int)lightWaveArray[position % period];
                Color color = colors[(position / period + flag) % colors.Length];
                for (int r = 0; r < x; r++)
                {
                    int distance = Math.Abs(r - level);
                    if (distance == 0)
                    {
                        matrix[r * y + c] = color;
                    }
                    else if (distance == 1)
                    {
                        matrix[r * y + c] = Dim(color, 0.4);
                    }
                }
            }
            offset++;
            if (offset >= period)
            {
                offset = 0;
                flag = (flag + 1) % colors.Length;
            }
        }

        /// <summary>
        /// Steady stream: column offset is lit in every row with a fading tail behind it, and the
        /// stream moves one column per call, starting over once its tail has left the region.
        /// </summary>
        public static void SteadyStreamRun(Color colour, ref Color[] matrix, int x, int y, ref int offset)
        {
            ClearFrame(ref matrix, x * y);
            for (int c = 0; c < y; c++)
            {
                int behind = offset - c;
                if (behind >= 0 && behind < STEADY_STREAM_TAIL)
                {
                    Color color = Dim(colour, (STEADY_STREAM_TAIL - behind) / (double)STEADY_STREAM_TAIL);
                    for (int r = 0; r < x; r++)
                    {
                        matrix[r * y + c] = color;
                    }
                }
            }
            offset++;
            if (offset >= y + STEADY_STREAM_TAIL)
            {
                offset = 0;
            }
        }
        #endregion

        #region 雨滴
        /// <summary>
        /// Raindrops, one LedRaindropParam per cell in info (made to fit the region): a drop lights
        /// its cell in its table colour and fades over 16 calls; once it has faded a little it
        /// falls on to the cell below while Offset rows are left. Every few calls a drop starts
        /// at the top in colour tempId, which moves on to the next table colour.
        /// </summary>
        public static void RaindropRun(ref LedRaindropParam[] info, ref Color[] colors, Color[] table, int x, int y, ref int tempId)
        {
            FitRaindrops(ref info, x * y);
            ClearFrame(ref colors, x * y);

            s_raindropFrames++;
            if (s_raindropFrames >= RAINDROP_SPAWN_FRAMES && x > 0 && y > 0)
            {
                s_raindropFrames = 0;
                int col;
                lock (s_random)
                {
                    col = s_random.Next(0, y);
                }
                StartDrop(info, 0, col, x, y, tempId % table.Length);
                tempId = (tempId + 1) % table.Length;
            }

            // Top to bottom, so a drop that falls this call is drawn in its new cell at once.
            for (int r = 0; r < x; r++)
            {
                for (int c = 0; c < y; c++)
                {
                    int id = r * y + c;
                    LedRaindropParam drop = info[id];
                    if (drop.Step < 0)
                    {
                        continue;
                    }
                    drop.Opacity = 1.0 - drop.Step / (double)RAINDROP_MAX_STEP;
                    colors[id] = Dim(table[drop.ColorId % table.Length], drop.Opacity);
                    if (drop.Flag == 0 && drop.Step >= RAINDROP_FALL_STEP && drop.Offset > 0 && r + 1 < x)
                    {
                        drop.Flag = 1;
                        LedRaindropParam below = info[id + y];
                        below.Step = 0;
                        below.Flag = 0;
                        below.Offset = drop.Offset - 1;
                        below.ColorId = drop.ColorId;
                    }
                    drop.Step += RAINDROP_STEP;
                    if (drop.Step >= RAINDROP_MAX_STEP)
                    {
                        drop.Step = -1;
                        drop.Flag = 0;
                        drop.Opacity = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Starts a drop at (row, col), for a pressed key: it takes table colour colorId, falls
        /// to the bottom row, and colorId moves on to the next colour for the next drop.
        /// </summary>
        public static void RaindropTrigger(ref LedRaindropParam[] info, ref Color[] colors, Color[] table, int row, int col, int x, int y, ref int colorId)
        {
            FitRaindrops(ref info, x * y);
            if (colors == null || colors.Length < x * y)
            {
                ClearFrame(ref colors, x * y);
            }
            int color = Mod(colorId, table.Length);
            StartDrop(info, row, col, x, y, color);
            colors[row * y + col] = table[color];
            colorId = (color + 1) % table.Length;
        }

        private static void FitRaindrops(ref LedRaindropParam[] info, int cells)
        {
            if (info == null || info.Length != cells)
            {
                info = new LedRaindropParam[cells];
                for (int i = 0; i < cells; i++)
                {
                    info[i] = new LedRaindropParam();
                }
            }
        }

        private static void StartDrop(LedRaindropParam[] info, int row, int col, int x, int y, int colorId)
        {
            LedRaindropParam drop = info[row * y + col];
            drop.Step = 0;
            drop.Flag = 0;
            drop.Offset = x - 1 - row;
            drop.ColorId = colorId;
            drop.Opacity = 1.0;
        }
        #endregion

        #region 烟花/碰撞
        /// <summary>
        /// One frame of a firework, in the stage fireFlag gives: 0 the shell flies along the launch
        /// row from sendId towards firstId (sendOffset cells so far, from the row start for
        /// sendDirection 0 or the row end for 1) with a short fading trail; 1 it bursts, a diamond
        /// of radius offset around firstId, brightest at its edge; 2 it is over and the region
        /// stays dark. With doubleY the launch line is two rows thick: the row below firstId's for
        /// lineId 0 (the upper middle row), the row above for lineId 1. timer counts the calls of
        /// the flight and the burst; after the burst the caller steps it itself.
        /// </summary>
        public static void FireworksRun(Color color, ref Color[] matrix, int fireFlag, int matrixY, int matrixX, ref int timer,
            int offset, int sendOffset, int sendDirection, int firstId, int sendId, int lineId, bool doubleY)
        {
            ClearFrame(ref matrix, matrixX * matrixY);
            if (fireFlag != 2)
            {
                timer++;
            }

            int row = firstId / matrixY;
            int col = firstId % matrixY;
            int row2 = row;
            if (doubleY)
            {
                row2 = (lineId == 0) ? row + 1 : row - 1;
                if (row2 < 0 || row2 >= matrixX)
                {
                    row2 = row;
                }
            }

            if (fireFlag == 0)
            {
                int step = (sendDirection == 0) ? 1 : -1;
                int head = sendId % matrixY + step * sendOffset;
                for (int t = 0; t < 3; t++)
                {
                    int c = head - step * t;
                    if (c < 0 || c >= matrixY)
                    {
                        continue;
                    }
                    Color shade = Dim(color, (3 - t) / 3.0);
                    matrix[row * matrixY + c] = shade;
                    matrix[row2 * matrixY + c] = shade;
                }
            }
            else if (fireFlag == 1)
            {
                for (int r = 0; r < matrixX; r++)
                {
                    int rowDistance = Math.Min(Math.Abs(r - row), Math.Abs(r - row2));
                    for (int c = 0; c < matrixY; c++)
                    {
                        int distance = Math.Abs(c - col) + rowDistance;
                        if (distance <= offset)
                        {
                            matrix[r * matrixY + c] = Dim(color, (distance + 1) / (double)(offset + 1));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A light that runs diagonally through the region and bounces off its border, with a
        /// fading trail. runDirection: 0 up-left, 1 up-right, 2 down-right, 3 down-left (rows
        /// counting down); a corner start takes the direction away from its corner. firstId is the
        /// light's cell; on a cell of outLineArray (the border) the direction turns back from the
        /// sides it would leave by. runLedIds holds the trail, newest first. runDirectionType (the
        /// diagonal a start inside the border drew) is not needed for the bounce.
        /// </summary>
        public static void CollisionRun(Color colour, ref Color[] matrix, ref int[] runLedIds, int matrixY, int matrixX, int[] outLineArray,
            ref int runDirection, int runDirectionType, ref int firstId)
        {
            ClearFrame(ref matrix, matrixX * matrixY);

            // A new trail starts on the light's own cell.
            bool isNew = true;
            foreach (int id in runLedIds)
            {
                if (id != 0)
                {
                    isNew = false;
                    break;
                }
            }
            if (isNew)
            {
                for (int i = 0; i < runLedIds.Length; i++)
                {
                    runLedIds[i] = firstId;
                }
            }

            int row = firstId / matrixY;
            int col = firstId % matrixY;
            int rowStep = (runDirection == 2 || runDirection == 3) ? 1 : -1;
            int colStep = (runDirection == 1 || runDirection == 2) ? 1 : -1;
            if (Array.IndexOf(outLineArray, firstId) >= 0)
            {
                if (row + rowStep < 0 || row + rowStep >= matrixX)
                {
                    rowStep = -rowStep;
                }
                if (col + colStep < 0 || col + colStep >= matrixY)
                {
                    colStep = -colStep;
                }
            }
            // A region one row or one column wide gives no room on that axis.
            if (row + rowStep >= 0 && row + rowStep < matrixX)
            {
                row += rowStep;
            }
            if (col + colStep >= 0 && col + colStep < matrixY)
            {
                col += colStep;
            }
            if (rowStep < 0)
            {
                runDirection = (colStep < 0) ? 0 : 1;
            }
            else
            {
                runDirection = (colStep > 0) ? 2 : 3;
            }
            firstId = row * matrixY + col;

            for (int i = runLedIds.Length - 1; i > 0; i--)
            {
                runLedIds[i] = runLedIds[i - 1];
            }
            runLedIds[0] = firstId;
            // The oldest cells first, so the head wins where the trail crosses itself.
            for (int i = runLedIds.Length - 1; i >= 0; i--)
            {
                matrix[runLedIds[i]] = Dim(colour, (runLedIds.Length - i) / (double)runLedIds.Length);
            }
        }
        #endregion

        #region 设备
        /// <summary>
        /// False while the device plays its own boot animation (DeviceBase.BootAnimationTime, in the
        /// units of interval, counted from the first frame asked for), so no frame is drawn over
        /// it; true from then on and for devices without one.
        /// </summary>
        public static bool WaitforBootAnimation(ILed led, int interval)
        {
            DeviceBase device = led as DeviceBase;
            int bootTime = (device == null) ? 0 : device.BootAnimationTime;
            if (bootTime <= 0)
            {
                return true;
            }
            StrongBox<int> elapsed = s_bootElapsed.GetValue(led, key => new StrongBox<int>(0));
            if (elapsed.Value >= bootTime)
            {
                return true;
            }
            elapsed.Value += interval;
            return false;
        }

        /// <summary>
        /// Puts a region's effects in the order of led.LedEffectOrder[regionIndex]; effects that
        /// list does not name follow in their own order. Without an order list the effects stay
        /// as they are.
        /// </summary>
        public static void SortLedEffect(ILed led, int regionIndex, ref List<byte> effectList)
        {
            List<byte[]> order = led.LedEffectOrder;
            if (order == null || regionIndex >= order.Count || order[regionIndex] == null)
            {
                return;
            }
            List<byte> sorted = new List<byte>();
            foreach (byte effect in order[regionIndex])
            {
                if (effectList.Contains(effect) && !sorted.Contains(effect))
                {
                    sorted.Add(effect);
                }
            }
            foreach (byte effect in effectList)
            {
                if (!sorted.Contains(effect))
                {
                    sorted.Add(effect);
                }
            }
            effectList = sorted;
        }

        /// <summary>
        /// Reads the LED settings of device profile profileId into ledParams: one entry per LED
        /// region, in region order, starting from the default profile's entry and filled with
        /// what the device reports (effect, flag, speed, colours and brightness; the Hy families'
        /// own LED fields). Side regions of the Hy families (region id above 1) report only
        /// effect and brightness, in side-effect numbering.
        /// </summary>
        public static void GetLedParam<T>(T device, byte profileId, ref List<ProfileLedParam> ledParams) where T : DeviceBase
        {
            List<TgLedRegion> regions = null;
            TgDevice tg = device as TgDevice;
            HyDevice hy = device as HyDevice;
            HyOHIDDevice hyOHID = device as HyOHIDDevice;
            JmKeyboard jm = device as JmKeyboard;
            if (tg != null)
            {
                regions = tg.RegionList;
            }
            else if (hy != null)
            {
                regions = hy.RegionList;
            }
            else if (hyOHID != null)
            {
                regions = hyOHID.RegionList;
            }
            else if (jm != null)
            {
                regions = jm.RegionList;
            }
            if (regions == null)
            {
                return;
            }

            ledParams.Clear();
            for (int i = 0; i < regions.Count; i++)
            {
                ProfileLedParam ledParam;
                if (device.ProfileDefalut != null && i < device.ProfileDefalut.LedParams.Count)
                {
                    ledParam = new ProfileLedParam(device.ProfileDefalut.LedParams[i]);
                }
                else
                {
                    ledParam = new ProfileLedParam();
                }
                ledParam.ID = i;
                ledParam.RegionId = regions[i].LedId;

                if (tg != null)
                {
                    tg.HidDevice.GetLedEffect(profileId, ledParam.RegionId, ref ledParam.ActiveEffect, ref ledParam.Flag, ref ledParam.Speed, ref ledParam.ColorList);
                    tg.HidDevice.GetLedBrigtness(profileId, ledParam.RegionId, ref ledParam.Brightness);
                }
                else if (hy != null)
                {
                    byte effect = ledParam.ActiveEffect;
                    if (ledParam.RegionId <= 1)
                    {
                        if (hy.HidDevice.GetLedEffect(profileId, ledParam.RegionId, ref effect, ref ledParam.HyLed.ControlByte, ref ledParam.Brightness,
                            ref ledParam.Speed, ref ledParam.HyLed.SleepTime, ref ledParam.HyLed.BackColor, ref ledParam.HyLed.Colors))
                        {
                            ledParam.ActiveEffect = effect;
                        }
                    }
                    else if (hy.GetSideLedEffce(profileId, ledParam.RegionId, ref effect, ref ledParam.Brightness))
                    {
                        ledParam.ActiveEffect = HyDeviceBase.HySideLedEffectConvertToHyLedEffect(effect);
                    }
                }
                else if (hyOHID != null)
                {
                    byte effect = ledParam.ActiveEffect;
                    if (ledParam.RegionId <= 1)
                    {
                        if (hyOHID.HidDevice.GetLedEffect(profileId, ledParam.RegionId, ref effect, ref ledParam.Brightness, ref ledParam.Speed,
                            ref ledParam.HyLed.SleepTime, ref ledParam.HyLed.LedOn, ref ledParam.HyLed.SleepOn, ref ledParam.HyLed.BackColor, ref ledParam.HyLed.Colors))
                        {
                            ledParam.ActiveEffect = effect;
                        }
                    }
                    else if (hyOHID.GetSideLedEffce(profileId, ledParam.RegionId, ref effect, ref ledParam.Brightness))
                    {
                        // Strip LEDs number their effects as the V2 table the writes use.
                        ledParam.ActiveEffect = hyOHID.IsStripLed
                            ? HyOHIDDeviceBase.HyOHIDSideLedEffectConvertToHyLedEffectV2(effect)
                            : HyOHIDDeviceBase.HySideLedEffectConvertToHyLedEffect(effect);
                    }
                }
                else
                {
                    jm.GetLedEffect(profileId, ledParam.RegionId, ref ledParam.ActiveEffect, ref ledParam.Brightness, ref ledParam.Flag, ref ledParam.Speed, ref ledParam.ColorList);
                }
                ledParams.Add(ledParam);
            }
        }
        #endregion
    }
}
