/*
 * Animates a region of key LEDs frame by frame in four ways: a fading wave that spreads along the
 * row of each newly pressed key, keys that turn white once pressed, a looping multi-phase show
 * over the outer rows and the middle, and a snake that walks to random target keys. Every method
 * reads and updates state kept in region.LedDynamic, so progress carries from one call to the
 * next. The timed methods add the elapsed interval to the shared LedDynamic.LedTimer and return
 * false until a period chosen by Speed has passed. Each drawing call builds a flat array with
 * MatrixY cells per row, copies it into LedFramMatrix[row, column] and returns true.
 */
namespace BelteTor
{
    public partial class TgDevice : TgDeviceBase
    {
        /// <summary>
        /// Each drawn frame, a key's Offset counts down to the frame on which it lights, and the
        /// key then fades through five grey levels to black. Reactive entries are matched to
        /// LineFingerParams by position, so both lists must be in the same key order.
        /// </summary>
        public virtual bool SingleLedEffectLineFinger(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam, int interval) {
            // Speed 1 gives the longest period, 80, and any Speed other than 1 or 3 gives 60.
            int framePeriod = 0;
            if (ledParam.Speed == 1) {
                framePeriod = 80;
            }
            else if (ledParam.Speed == 3) {
                framePeriod = VA1;
            }
            else {
                framePeriod = 60;
            }
            // Time builds up across calls. Until it reaches framePeriod the method returns false
            // and leaves LedFramMatrix and every key state untouched, so presses wait for the next
            // drawn frame.
            region.LedDynamic.LedTimer += interval;
            if (region.LedDynamic.LedTimer < framePeriod) {
                return false;
            }
            // Takes whole periods off the timer while it is at least interval. With interval 20
            // and framePeriod 60, a timer of 60 becomes 0. With interval 30 and a timer of 80, one
            // pass leaves 20, which carries into the next call.
            while (region.LedDynamic.LedTimer >= interval) {
                region.LedDynamic.LedTimer -= framePeriod;
            }
            int keyId = 0;
            // A reactive entry with Step 0 is a press not yet handled, and keyId, its position, is
            // the pressed key's index in row-major order.
            foreach (LedReactiveParam ledReactiveParam in region.LedDynamic.ReactiveParams) {
                if (ledReactiveParam.Step == 0) {
                    // Setting Step to -1 consumes the press, so the same press starts no second
                    // wave on a later frame.
                    ledReactiveParam.Step = -1;
                    // leftCount counts keys from the row start up to the pressed key, and
                    // rightCount the keys after it. With MatrixY = 6 and key 8 (row 1, column 2),
                    // leftCount = 3 writes keys 8, 7, 6 with offsets 0, 1, 2. rightCount = 3 then
                    // writes keys 8..11 with offsets 0..3, so the whole row 6..11 is covered.
                    int leftCount = keyId % region.MatrixY + 1;
                    int rightCount = region.MatrixY - keyId % region.MatrixY - 1;
                    for (int i = 0; i < leftCount; i++) {
                        region.LedDynamic.LineFingerParams[keyId - i].Offset = i;
                        region.LedDynamic.LineFingerParams[keyId - i].ColorId = 0;
                    }
                    // Both loops write the pressed key, each time with Offset 0. A key that is
                    // already fading starts over, because its ColorId goes back to 0.
                    for (int j = 0; j <= rightCount; j++) {
                        region.LedDynamic.LineFingerParams[keyId + j].Offset = j;
                        region.LedDynamic.LineFingerParams[keyId + j].ColorId = 0;
                    }
                }
                keyId++;
            }
            // The array is filled by the running cellId, so LineFingerParams may hold at most
            // MatrixX * MatrixY entries or the store throws IndexOutOfRangeException.
            System.Windows.Media.Color[] frame = new System.Windows.Media.Color[region.MatrixX * region.MatrixY];
            int cellId = 0;
            // Offset -1 means the key has no countdown pending.
            foreach (LedLineFingerParam ledLineFingerParam in region.LedDynamic.LineFingerParams) {
                if (ledLineFingerParam.Offset != -1) {
                    // Step 1 marks a key whose countdown has just run out, and it is what lets the
                    // fade below begin.
                    if (ledLineFingerParam.Offset == 0) {
                        ledLineFingerParam.Step = 1;
                    }
                    ledLineFingerParam.Offset--;
                    // The clamp holds keys at -1 rather than letting them go further negative.
                    ledLineFingerParam.Offset = ((ledLineFingerParam.Offset < -1) ? (-1) : ledLineFingerParam.Offset);
                }
                // Fade trace for the pressed key: Offset 0 sets Step 1 and drops to -1, so ColorId
                // becomes 1 in the same frame. The next frames give ColorId 2 to 5, and at 6 the
                // key resets to black with Step -1. A key d places away starts d frames later.
                if (ledLineFingerParam.Offset == -1 && ledLineFingerParam.Step == 1) {
                    ledLineFingerParam.ColorId++;
                    if (ledLineFingerParam.ColorId >= 6) {
                        ledLineFingerParam.Step = -1;
                        ledLineFingerParam.Offset = -1;
                        ledLineFingerParam.ColorId = 0;
                    }
                }
                System.Windows.Media.Color color = default(System.Windows.Media.Color);
                if (ledLineFingerParam.ColorId == 0) {
                    color = System.Windows.Media.Colors.Black;
                }
                else {
                    // The grey level is 255 * (6 - ColorId) / 5, so ColorId 1 to 5 give 255, 204,
                    // 153, 102 and 51. Only R, G and B are set, so alpha keeps the 0 of
                    // default(Color).
                    color.B = (color.G = (color.R = (byte)(System.Windows.Media.Colors.White.R * (6 - ledLineFingerParam.ColorId) / 5.0)));
                }
                frame[cellId] = color;
                cellId++;
            }
            // Cell k * MatrixY + l goes to row k, column l, so key index 8 with MatrixY 6 lands at
            // [1, 2].
            for (int k = 0; k < region.MatrixX; k++) {
                for (int l = 0; l < region.MatrixY; l++) {
                    region.LedFramMatrix[k, l] = frame[k * region.MatrixY + l];
                }
            }
            return true;
        }
        /// <summary>
        /// This effect has no timer. Every call consumes pending presses, redraws the whole region
        /// and returns true.
        /// </summary>
        public virtual bool SingleLedEffectSingleLightUp(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam) {
            int keyId = 0;
            foreach (LedReactiveParam ledReactiveParam in region.LedDynamic.ReactiveParams) {
                if (ledReactiveParam.Step == 0) {
                    ledReactiveParam.Step = -1;
                    // LastFlag marks a press consumed in this call, and Flag counts presses for
                    // the key.
                    region.LedDynamic.singleLightUpParams[keyId].LastFlag = 1;
                    region.LedDynamic.singleLightUpParams[keyId].Flag++;
                }
                else {
                    // LastFlag is cleared for every key not pressed now, so only this call's
                    // presses can pass the test below.
                    region.LedDynamic.singleLightUpParams[keyId].LastFlag = 0;
                }
                keyId++;
            }
            System.Windows.Media.Color[] frame = new System.Windows.Media.Color[region.MatrixX * region.MatrixY];
            int cellId = 0;
            foreach (LedSingleLightUpParam ledSingleLightUpParam in region.LedDynamic.singleLightUpParams) {
                // A key goes white on the call that consumes its press, as long as its press
                // counter Flag is not 0 after the increment.
                if (ledSingleLightUpParam.Flag != 0 && ledSingleLightUpParam.LastFlag == 1) {
                    ledSingleLightUpParam.Colour = System.Windows.Media.Colors.White;
                }
                // Colour stays on the param object, so a key set to White shows white on every
                // later call, and nothing in this method darkens it again. Keys never pressed show
                // whatever Colour they started with.
                frame[cellId] = ledSingleLightUpParam.Colour;
                cellId++;
            }
            for (int i = 0; i < region.MatrixX; i++) {
                for (int j = 0; j < region.MatrixY; j++) {
                    region.LedFramMatrix[i, j] = frame[i * region.MatrixY + j];
                }
            }
            return true;
        }
        /// <summary>
        /// Runs a looping show driven by CartoonParam.Flag. Phase 0 sets up, 1 fades the outer rows
        /// inward, 2 blinks the middle block, 3 sweeps pairs outward from column MidIds, and 4
        /// waits with blank frames before going back to 0. The phase checks are separate ifs, so a
        /// phase that finishes falls through and the next phase draws in the same call.
        /// </summary>
        public virtual bool SingleLedEffectCartoon(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam, int interval) {
            // Speed 1 gives 80, Speed 3 gives 40 and any other value gives 60.
            int framePeriod = 0;
            if (ledParam.Speed == 1) {
                framePeriod = 80;
            }
            else if (ledParam.Speed == 3) {
                framePeriod = 40;
            }
            else {
                framePeriod = 60;
            }
            // Same timer gate as the line-finger effect.
            region.LedDynamic.LedTimer += interval;
            if (region.LedDynamic.LedTimer < framePeriod) {
                return false;
            }
            while (region.LedDynamic.LedTimer >= interval) {
                region.LedDynamic.LedTimer -= framePeriod;
            }
            // The frame is new on each call, so cells that no phase writes stay default(Color),
            // with all channels 0.
            System.Windows.Media.Color[] frame = new System.Windows.Media.Color[region.MatrixX * region.MatrixY];
            // Setup builds the shade table, the list of middle-block keys and the countdowns for
            // the outer-row keys.
            if (region.LedDynamic.CartoonParam.Flag == 0) {
                // Index 0 is transparent black and means off. Indices 1 to MatrixX are greys that
                // get darker as the index grows.
                region.LedDynamic.CartoonParam.colors = new System.Windows.Media.Color[region.MatrixX + 1];
                region.LedDynamic.CartoonParam.MidIds = region.MatrixY / 2;
                region.LedDynamic.CartoonParam.AllMidIds = new System.Collections.Generic.List<int>();
                for (int i = 0; i < region.MatrixX + 1; i++) {
                    if (i == 0) {
                        region.LedDynamic.CartoonParam.colors[i] = System.Windows.Media.Color.FromArgb(0, 0, 0, 0);
                    }
                    else {
                        // The integer division runs before the * 1.0, so shades are truncated.
                        // With MatrixX 6, indices 1 to 6 give 255, 212, 170, 127, 85 and 42. Alpha
                        // is not set, so it stays 0.
                        region.LedDynamic.CartoonParam.colors[i] = new System.Windows.Media.Color {
                            B = (byte)(System.Windows.Media.Colors.White.R * (region.MatrixX - i + 1) / region.MatrixX * 1.0),
                            G = (byte)(System.Windows.Media.Colors.White.R * (region.MatrixX - i + 1) / region.MatrixX * 1.0),
                            R = (byte)(System.Windows.Media.Colors.White.R * (region.MatrixX - i + 1) / region.MatrixX * 1.0)
                        };
                    }
                }
                // For rows 1 to MatrixX - 2, adds four keys starting one column left of MidIds.
                // With MatrixY 6 (MidIds 3), row 1 adds keys 8, 9, 10 and 11. With MatrixX below 3
                // the list stays empty.
                for (int j = 0; j < region.MatrixX - 2; j++) {
                    region.LedDynamic.CartoonParam.AllMidIds.Add(region.MatrixY * (j + 1) - 1 + region.LedDynamic.CartoonParam.MidIds);
                    region.LedDynamic.CartoonParam.AllMidIds.Add(region.MatrixY * (j + 1) + region.LedDynamic.CartoonParam.MidIds);
                    region.LedDynamic.CartoonParam.AllMidIds.Add(region.MatrixY * (j + 1) + 1 + region.LedDynamic.CartoonParam.MidIds);
                    region.LedDynamic.CartoonParam.AllMidIds.Add(region.MatrixY * (j + 1) + 2 + region.LedDynamic.CartoonParam.MidIds);
                }
                int keyId = 0;
                foreach (LedCarParam ledCarParam in region.LedDynamic.LedCarParams) {
                    // In a 6 by 6 region (MidIds 3), keys 0, 1, 2 and 6, 7, 8 get Offsets 0, 1, 2,
                    // which light the left halves of the top two rows from column 0 inward. Keys
                    // 35, 34, 33 and 29, 28, 27 get 0, 1, 2, which light the bottom two rows from
                    // the last column inward. Other keys are not touched here.
                    for (int k = 0; k < region.LedDynamic.CartoonParam.MidIds; k++) {
                        if (keyId == k || keyId == region.MatrixY + k) {
                            ledCarParam.Flag = 1;
                            ledCarParam.Offset = k;
                        }
                        if (keyId == region.MatrixY * region.MatrixX - 1 - k || keyId == region.MatrixY * region.MatrixX - 1 - k - region.MatrixY) {
                            ledCarParam.Flag = 1;
                            ledCarParam.Offset = k;
                        }
                    }
                    keyId++;
                }
                region.LedDynamic.CartoonParam.Flag = 1;
            }
            // The countdown-then-fade rule matches the line-finger effect, but here the fade walks
            // the shade table.
            if (region.LedDynamic.CartoonParam.Flag == 1) {
                int cellId = 0;
                int idleCount = 0;
                foreach (LedCarParam ledCarParam in region.LedDynamic.LedCarParams) {
                    if (ledCarParam.Offset != -1) {
                        if (ledCarParam.Offset == 0) {
                            ledCarParam.Step = 1;
                        }
                        ledCarParam.Offset--;
                        ledCarParam.Offset = ((ledCarParam.Offset < -1) ? (-1) : ledCarParam.Offset);
                    }
                    if (ledCarParam.Offset == -1) {
                        idleCount++;
                        if (ledCarParam.Step == 1) {
                            ledCarParam.ColorId++;
                            // The fade shows ColorId 1 up to MatrixX - 2 and resets at MatrixX -
                            // 1. With MatrixX 6 that gives 255, 212, 170, 127, then off.
                            if (ledCarParam.ColorId >= region.MatrixX - 1) {
                                ledCarParam.Step = -1;
                                ledCarParam.Offset = -1;
                                ledCarParam.ColorId = 0;
                            }
                        }
                    }
                    frame[cellId] = region.LedDynamic.CartoonParam.colors[ledCarParam.ColorId];
                    cellId++;
                }
                // idleCount counts keys with no countdown left this frame, so the switch happens
                // only once no key is waiting. This relies on LedCarParams holding one entry per
                // key.
                if (idleCount == region.MatrixX * region.MatrixY) {
                    region.LedDynamic.CartoonParam.Flag = 2;
                    // Each listed middle key gets Step 2, which phase 2 animates, and its Flag is
                    // reused as a frame counter that starts at 0. The starting shade is midId %
                    // MatrixX + 1, so with MatrixX 6 keys 8 to 11 start at 3, 4, 5 and 6 and
                    // neighbouring keys differ.
                    int keyId = 0;
                    foreach (LedCarParam ledCarParam in region.LedDynamic.LedCarParams) {
                        foreach (int midId in region.LedDynamic.CartoonParam.AllMidIds) {
                            if (keyId == midId) {
                                ledCarParam.Step = 2;
                                ledCarParam.ColorId = midId % (region.LedDynamic.CartoonParam.colors.Length - 1) + 1;
                                ledCarParam.Flag = 0;
                            }
                        }
                        keyId++;
                    }
                }
            }
            // Blink: only Step 2 keys are lit, and every other key is forced off.
            if (region.LedDynamic.CartoonParam.Flag == 2) {
                int cellId = 0;
                foreach (LedCarParam ledCarParam in region.LedDynamic.LedCarParams) {
                    if (ledCarParam.Step == 2) {
                        ledCarParam.Flag++;
                        // Every third count, ColorId moves on by two within 1 to MatrixX. With
                        // MatrixX 6, 3 becomes 5, 5 becomes 1, and 1 becomes 3.
                        if (ledCarParam.Flag % 3 == 0) {
                            ledCarParam.ColorId++;
                            ledCarParam.ColorId = ledCarParam.ColorId % (region.LedDynamic.CartoonParam.colors.Length - 1) + 1;
                        }
                        // All middle keys start counting in the same call, so they reach 39
                        // together. The first to get there switches to phase 3 with Offset 0, and
                        // the rest of the loop still draws this frame.
                        if (ledCarParam.Flag == 39) {
                            region.LedDynamic.CartoonParam.Flag = 3;
                            region.LedDynamic.CartoonParam.Offset = 0;
                        }
                    }
                    else {
                        ledCarParam.ColorId = 0;
                    }
                    frame[cellId] = region.LedDynamic.CartoonParam.colors[ledCarParam.ColorId];
                    cellId++;
                }
            }
            // Sweep: each row lights two cells moving away from column MidIds, with a darker shade
            // for each lower row. On the call that enters from phase 2, the frame still holds the
            // blink picture under the first pair.
            if (region.LedDynamic.CartoonParam.Flag == 3) {
                for (int l = 0; l < region.MatrixX; l++) {
                    // leftOffset stops growing once Offset reaches MidIds, which holds the left key
                    // at column 0. Each row uses its own shade colors[l + 1]. The frame is new
                    // every call, so only the current pair in each row is lit, not a trail.
                    int leftOffset = (region.LedDynamic.CartoonParam.MidIds - region.LedDynamic.CartoonParam.Offset > 0) ? region.LedDynamic.CartoonParam.Offset : region.LedDynamic.CartoonParam.MidIds;
                    // The right cell stops at the last column. With MatrixY 6 (MidIds 3), Offset 0
                    // to 4 light the column pairs (3,3), (2,4), (1,5), (0,5) and (0,5).
                    int rightOffset = (region.LedDynamic.CartoonParam.MidIds + region.LedDynamic.CartoonParam.Offset >= region.MatrixY) ? (region.MatrixY - 1 - region.LedDynamic.CartoonParam.MidIds) : region.LedDynamic.CartoonParam.Offset;
                    frame[region.MatrixY * l + region.LedDynamic.CartoonParam.MidIds - leftOffset] = region.LedDynamic.CartoonParam.colors[l + 1];
                    frame[region.MatrixY * l + region.LedDynamic.CartoonParam.MidIds + rightOffset] = region.LedDynamic.CartoonParam.colors[l + 1];
                }
                // The end test runs after drawing, so the frame for Offset MidIds + 1 is drawn and
                // then overwritten.
                if (region.LedDynamic.CartoonParam.Offset > region.LedDynamic.CartoonParam.MidIds) {
                    region.LedDynamic.CartoonParam.Flag = 4;
                    int cellId = 0;
                    foreach (LedCarParam ledCarParam in region.LedDynamic.LedCarParams) {
                        // Every key goes back to idle (Offset -1, Step -1), so the next setup
                        // counts down only the keys it picks, and the whole frame is turned off.
                        ledCarParam.Offset = -1;
                        ledCarParam.Flag = -1;
                        ledCarParam.ColorId = 0;
                        ledCarParam.Step = -1;
                        frame[cellId] = region.LedDynamic.CartoonParam.colors[ledCarParam.ColorId];
                        cellId++;
                    }
                }
                // Offset also advances on the call that leaves this phase, and phase 4 below adds
                // one more in that same call.
                region.LedDynamic.CartoonParam.Offset++;
            }
            // Pause: frames stay blank while Offset climbs past 2 * MidIds. With MidIds 3, phase 3
            // ends with Offset 5 and this call makes it 6. The next call makes it 7 and sets Flag
            // 0, so setup runs on the call after that.
            if (region.LedDynamic.CartoonParam.Flag == 4) {
                region.LedDynamic.CartoonParam.Offset++;
                if (region.LedDynamic.CartoonParam.Offset > region.LedDynamic.CartoonParam.MidIds * 2) {
                    region.LedDynamic.CartoonParam.Flag = 0;
                }
            }
            // This row-major copy also runs for the blank frames of phase 4.
            for (int m = 0; m < region.MatrixX; m++) {
                for (int n = 0; n < region.MatrixY; n++) {
                    region.LedFramMatrix[m, n] = frame[m * region.MatrixY + n];
                }
            }
            return true;
        }
        /// <summary>
        /// Moves a snake head toward a randomly chosen free key. State lives in SnakeParam (head,
        /// target, planned legs, current heading) and in LedAllIdsParams, where Flag 1 marks trail
        /// keys and ColorId holds their age. Flag 0 plans a route and Flag 1 takes one step per
        /// drawn frame.
        /// </summary>
        public virtual bool SingleLedEffectSnake(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam, int interval) {
            // Speed 1 gives 100, Speed 3 gives 40 and any other value gives 80.
            int framePeriod = 0;
            if (ledParam.Speed == 1) {
                framePeriod = 100;
            }
            else if (ledParam.Speed == 3) {
                framePeriod = 40;
            }
            else {
                framePeriod = 80;
            }
            region.LedDynamic.LedTimer += interval;
            if (region.LedDynamic.LedTimer < framePeriod) {
                return false;
            }
            while (region.LedDynamic.LedTimer >= interval) {
                region.LedDynamic.LedTimer -= framePeriod;
            }
            System.Windows.Media.Color[] frame = new System.Windows.Media.Color[region.MatrixX * region.MatrixY];
            if (region.LedDynamic.SnakeParam.Flag == 0) {
                System.Collections.Generic.List<int> freeKeys = new System.Collections.Generic.List<int>();
                int keyId = 0;
                // Free keys are those with Flag -1, i.e. not in the trail. If none is free,
                // freeKeys.Count is zero and the modulo throws DivideByZeroException.
                foreach (LedAllIdsParam ledAllIdsParam in region.LedDynamic.LedAllIdsParams) {
                    if (ledAllIdsParam.Flag == -1) {
                        freeKeys.Add(keyId);
                    }
                    keyId++;
                }
                // A new Random is made on each planning call, and Next(0, 10000) % Count picks an
                // index from 0 to Count - 1.
                System.Random random = new System.Random();
                region.LedDynamic.SnakeParam.PointId = freeKeys[random.Next(0, 10000) % freeKeys.Count];
                // isNextPoint marks the target on its param and is cleared when the last leg ends.
                region.LedDynamic.LedAllIdsParams[region.LedDynamic.SnakeParam.PointId].isNextPoint = true;
                region.LedDynamic.SnakeParam.PointColor = System.Windows.Media.Colors.White;
                int legLength = 0;
                // Same row: a single leg along the row. If the snake is heading the opposite way,
                // it instead steps one row aside, runs along that row and steps back, so the first
                // move never reverses the current heading.
                if (region.LedDynamic.SnakeParam.PointId / region.MatrixY == region.LedDynamic.SnakeParam.HeadId / region.MatrixY) {
                    if (region.LedDynamic.SnakeParam.PointId % region.MatrixY > region.LedDynamic.SnakeParam.HeadId % region.MatrixY) {
                        legLength = region.LedDynamic.SnakeParam.PointId - region.LedDynamic.SnakeParam.HeadId;
                        // With MatrixX 6 and MatrixY 6, head 8 and target 11 give legLength 3.
                        // Heading 1 with target row 1 not above 6 / 2 = 3 gives legs 4, 3, 2 of
                        // lengths 1, 3, 1, moving 8 to 14, then to 17, then back to 11.
                        if (region.LedDynamic.SnakeParam.DirectionCurrent == 1) {
                            region.LedDynamic.SnakeParam.Direction = new LedSnakeParam.DirectionParam[3];
                            // Targets in rows past MatrixX / 2 take the detour toward lower row
                            // numbers first, and all others toward higher ones.
                            if (region.LedDynamic.SnakeParam.PointId / region.MatrixY > region.MatrixX / 2) {
                                region.LedDynamic.SnakeParam.Direction[0].Direction = 2;
                                region.LedDynamic.SnakeParam.Direction[0].Length = 1;
                                region.LedDynamic.SnakeParam.Direction[1].Direction = 3;
                                region.LedDynamic.SnakeParam.Direction[1].Length = legLength;
                                region.LedDynamic.SnakeParam.Direction[2].Direction = 4;
                                region.LedDynamic.SnakeParam.Direction[2].Length = 1;
                            }
                            else {
                                region.LedDynamic.SnakeParam.Direction[0].Direction = 4;
                                region.LedDynamic.SnakeParam.Direction[0].Length = 1;
                                region.LedDynamic.SnakeParam.Direction[1].Direction = 3;
                                region.LedDynamic.SnakeParam.Direction[1].Length = legLength;
                                region.LedDynamic.SnakeParam.Direction[2].Direction = 2;
                                region.LedDynamic.SnakeParam.Direction[2].Length = 1;
                            }
                        }
                        else {
                            region.LedDynamic.SnakeParam.Direction = new LedSnakeParam.DirectionParam[1];
                            region.LedDynamic.SnakeParam.Direction[0].Direction = 3;
                            region.LedDynamic.SnakeParam.Direction[0].Length = legLength;
                        }
                        region.LedDynamic.SnakeParam.DirectionIndex = 0;
                    }
                    else {
                        // Target to the left: the mirror case, with legs toward lower column
                        // numbers and the detour used when heading 3.
                        legLength = region.LedDynamic.SnakeParam.HeadId - region.LedDynamic.SnakeParam.PointId;
                        if (region.LedDynamic.SnakeParam.DirectionCurrent == 3) {
                            region.LedDynamic.SnakeParam.Direction = new LedSnakeParam.DirectionParam[3];
                            if (region.LedDynamic.SnakeParam.PointId / region.MatrixY > region.MatrixX / 2) {
                                region.LedDynamic.SnakeParam.Direction[0].Direction = 2;
                                region.LedDynamic.SnakeParam.Direction[0].Length = 1;
                                region.LedDynamic.SnakeParam.Direction[1].Direction = 1;
                                region.LedDynamic.SnakeParam.Direction[1].Length = legLength;
                                region.LedDynamic.SnakeParam.Direction[2].Direction = 4;
                                region.LedDynamic.SnakeParam.Direction[2].Length = 1;
                            }
                            else {
                                region.LedDynamic.SnakeParam.Direction[0].Direction = 4;
                                region.LedDynamic.SnakeParam.Direction[0].Length = 1;
                                region.LedDynamic.SnakeParam.Direction[1].Direction = 1;
                                region.LedDynamic.SnakeParam.Direction[1].Length = legLength;
                                region.LedDynamic.SnakeParam.Direction[2].Direction = 2;
                                region.LedDynamic.SnakeParam.Direction[2].Length = 1;
                            }
                        }
                        else {
                            region.LedDynamic.SnakeParam.Direction = new LedSnakeParam.DirectionParam[1];
                            region.LedDynamic.SnakeParam.Direction[0].Direction = 1;
                            region.LedDynamic.SnakeParam.Direction[0].Length = legLength;
                        }
                        region.LedDynamic.SnakeParam.DirectionIndex = 0;
                    }
                }
                else if (region.LedDynamic.SnakeParam.PointId % region.MatrixY == region.LedDynamic.SnakeParam.HeadId % region.MatrixY) {
                    if (region.LedDynamic.SnakeParam.PointId / region.MatrixY > region.LedDynamic.SnakeParam.HeadId / region.MatrixY) {
                        legLength = region.LedDynamic.SnakeParam.PointId / region.MatrixY - region.LedDynamic.SnakeParam.HeadId / region.MatrixY;
                        // With MatrixY 6, head 8 and target 26 give legLength 3. Heading 2 with
                        // column 2 not above 3 gives legs 3, 4, 1 of lengths 1, 3, 1, moving 8 to
                        // 9, then to 27, then back to 26.
                        if (region.LedDynamic.SnakeParam.DirectionCurrent == 2) {
                            region.LedDynamic.SnakeParam.Direction = new LedSnakeParam.DirectionParam[3];
                            if (region.LedDynamic.SnakeParam.PointId % region.MatrixY > region.MatrixY / 2) {
                                region.LedDynamic.SnakeParam.Direction[0].Direction = 1;
                                region.LedDynamic.SnakeParam.Direction[0].Length = 1;
                                region.LedDynamic.SnakeParam.Direction[1].Direction = 4;
                                region.LedDynamic.SnakeParam.Direction[1].Length = legLength;
                                region.LedDynamic.SnakeParam.Direction[2].Direction = 3;
                                region.LedDynamic.SnakeParam.Direction[2].Length = 1;
                            }
                            else {
                                region.LedDynamic.SnakeParam.Direction[0].Direction = 3;
                                region.LedDynamic.SnakeParam.Direction[0].Length = 1;
                                region.LedDynamic.SnakeParam.Direction[1].Direction = 4;
                                region.LedDynamic.SnakeParam.Direction[1].Length = legLength;
                                region.LedDynamic.SnakeParam.Direction[2].Direction = 1;
                                region.LedDynamic.SnakeParam.Direction[2].Length = 1;
                            }
                        }
                        else {
                            region.LedDynamic.SnakeParam.Direction = new LedSnakeParam.DirectionParam[1];
                            region.LedDynamic.SnakeParam.Direction[0].Direction = 4;
                            region.LedDynamic.SnakeParam.Direction[0].Length = legLength;
                        }
                        region.LedDynamic.SnakeParam.DirectionIndex = 0;
                    }
                    else {
                        legLength = region.LedDynamic.SnakeParam.HeadId / region.MatrixY - region.LedDynamic.SnakeParam.PointId / region.MatrixY;
                        if (region.LedDynamic.SnakeParam.DirectionCurrent == 4) {
                            region.LedDynamic.SnakeParam.Direction = new LedSnakeParam.DirectionParam[3];
                            if (region.LedDynamic.SnakeParam.PointId % region.MatrixY > region.MatrixY / 2) {
                                region.LedDynamic.SnakeParam.Direction[0].Direction = 1;
                                region.LedDynamic.SnakeParam.Direction[0].Length = 1;
                                region.LedDynamic.SnakeParam.Direction[1].Direction = 2;
                                region.LedDynamic.SnakeParam.Direction[1].Length = legLength;
                                region.LedDynamic.SnakeParam.Direction[2].Direction = 3;
                                region.LedDynamic.SnakeParam.Direction[2].Length = 1;
                            }
                            else {
                                region.LedDynamic.SnakeParam.Direction[0].Direction = 3;
                                region.LedDynamic.SnakeParam.Direction[0].Length = 1;
                                region.LedDynamic.SnakeParam.Direction[1].Direction = 2;
                                region.LedDynamic.SnakeParam.Direction[1].Length = legLength;
                                region.LedDynamic.SnakeParam.Direction[2].Direction = 1;
                                region.LedDynamic.SnakeParam.Direction[2].Length = 1;
                            }
                        }
                        else {
                            region.LedDynamic.SnakeParam.Direction = new LedSnakeParam.DirectionParam[1];
                            region.LedDynamic.SnakeParam.Direction[0].Direction = 2;
                            region.LedDynamic.SnakeParam.Direction[0].Length = legLength;
                        }
                        region.LedDynamic.SnakeParam.DirectionIndex = 0;
                    }
                }
                else {
                    // Different row and column: two legs, using the signed columnOffset and
                    // rowOffset, both non-zero here. The leg order comes from the current heading
                    // so the first leg never reverses it, and negative offsets are negated so each
                    // Length is a positive count. If DirectionCurrent is outside 1..4, the legs
                    // keep their default values.
                    int columnOffset = region.LedDynamic.SnakeParam.PointId % region.MatrixY - region.LedDynamic.SnakeParam.HeadId % region.MatrixY;
                    int rowOffset = region.LedDynamic.SnakeParam.PointId / region.MatrixY - region.LedDynamic.SnakeParam.HeadId / region.MatrixY;
                    // With MatrixY 6, head 8 and target 23 give columnOffset 3 and rowOffset 2.
                    // Heading 1 gives legs 4 for 2, then 3 for 3, moving 8 to 20, then to 23.
                    region.LedDynamic.SnakeParam.Direction = new LedSnakeParam.DirectionParam[2];
                    if (columnOffset > 0) {
                        if (rowOffset > 0) {
                            if (region.LedDynamic.SnakeParam.DirectionCurrent == 1 || region.LedDynamic.SnakeParam.DirectionCurrent == 4) {
                                region.LedDynamic.SnakeParam.Direction[0].Direction = 4;
                                region.LedDynamic.SnakeParam.Direction[0].Length = rowOffset;
                                region.LedDynamic.SnakeParam.Direction[1].Direction = 3;
                                region.LedDynamic.SnakeParam.Direction[1].Length = columnOffset;
                            }
                            else if (region.LedDynamic.SnakeParam.DirectionCurrent == 2 || region.LedDynamic.SnakeParam.DirectionCurrent == 3) {
                                region.LedDynamic.SnakeParam.Direction[0].Direction = 3;
                                region.LedDynamic.SnakeParam.Direction[0].Length = columnOffset;
                                region.LedDynamic.SnakeParam.Direction[1].Direction = 4;
                                region.LedDynamic.SnakeParam.Direction[1].Length = rowOffset;
                            }
                        }
                        else if (region.LedDynamic.SnakeParam.DirectionCurrent == 1 || region.LedDynamic.SnakeParam.DirectionCurrent == 2) {
                            region.LedDynamic.SnakeParam.Direction[0].Direction = 2;
                            region.LedDynamic.SnakeParam.Direction[0].Length = -rowOffset;
                            region.LedDynamic.SnakeParam.Direction[1].Direction = 3;
                            region.LedDynamic.SnakeParam.Direction[1].Length = columnOffset;
                        }
                        else if (region.LedDynamic.SnakeParam.DirectionCurrent == 3 || region.LedDynamic.SnakeParam.DirectionCurrent == 4) {
                            region.LedDynamic.SnakeParam.Direction[0].Direction = 3;
                            region.LedDynamic.SnakeParam.Direction[0].Length = columnOffset;
                            region.LedDynamic.SnakeParam.Direction[1].Direction = 2;
                            region.LedDynamic.SnakeParam.Direction[1].Length = -rowOffset;
                        }
                    }
                    else if (rowOffset > 0) {
                        if (region.LedDynamic.SnakeParam.DirectionCurrent == 1 || region.LedDynamic.SnakeParam.DirectionCurrent == 2) {
                            region.LedDynamic.SnakeParam.Direction[0].Direction = 1;
                            region.LedDynamic.SnakeParam.Direction[0].Length = -columnOffset;
                            region.LedDynamic.SnakeParam.Direction[1].Direction = 4;
                            region.LedDynamic.SnakeParam.Direction[1].Length = rowOffset;
                        }
                        else if (region.LedDynamic.SnakeParam.DirectionCurrent == 3 || region.LedDynamic.SnakeParam.DirectionCurrent == 4) {
                            region.LedDynamic.SnakeParam.Direction[0].Direction = 4;
                            region.LedDynamic.SnakeParam.Direction[0].Length = rowOffset;
                            region.LedDynamic.SnakeParam.Direction[1].Direction = 1;
                            region.LedDynamic.SnakeParam.Direction[1].Length = -columnOffset;
                        }
                    }
                    else if (region.LedDynamic.SnakeParam.DirectionCurrent == 1 || region.LedDynamic.SnakeParam.DirectionCurrent == 4) {
                        region.LedDynamic.SnakeParam.Direction[0].Direction = 1;
                        region.LedDynamic.SnakeParam.Direction[0].Length = -columnOffset;
                        region.LedDynamic.SnakeParam.Direction[1].Direction = 2;
                        region.LedDynamic.SnakeParam.Direction[1].Length = -rowOffset;
                    }
                    else if (region.LedDynamic.SnakeParam.DirectionCurrent == 2 || region.LedDynamic.SnakeParam.DirectionCurrent == 3) {
                        region.LedDynamic.SnakeParam.Direction[0].Direction = 2;
                        region.LedDynamic.SnakeParam.Direction[0].Length = -rowOffset;
                        region.LedDynamic.SnakeParam.Direction[1].Direction = 1;
                        region.LedDynamic.SnakeParam.Direction[1].Length = -columnOffset;
                    }
                    region.LedDynamic.SnakeParam.DirectionIndex = 0;
                }
                // With Flag 1, the moving block below runs in this same call, so planning costs no
                // frame.
                region.LedDynamic.SnakeParam.Flag = 1;
            }
            if (region.LedDynamic.SnakeParam.Flag == 1) {
                // offset counts the steps taken in the current leg. While it is below the leg's
                // Length, one step is taken per drawn frame.
                if (region.LedDynamic.SnakeParam.offset < region.LedDynamic.SnakeParam.Direction[region.LedDynamic.SnakeParam.DirectionIndex].Length) {
                    int keyId = 0;
                    // Before the head moves, the key under it joins the trail with ColorId 0, and
                    // every trail key ages by one.
                    foreach (LedAllIdsParam ledAllIdsParam in region.LedDynamic.LedAllIdsParams) {
                        if (keyId == region.LedDynamic.SnakeParam.HeadId) {
                            ledAllIdsParam.Flag = 1;
                            ledAllIdsParam.ColorId = 0;
                        }
                        if (ledAllIdsParam.Flag == 1) {
                            // A key marked at one step shows ColorId 1 on that step, reaches 5
                            // four steps later and is freed on the fifth. So at most five cells
                            // trail behind the head, and in this method Length and ColorList do
                            // not change that.
                            if (ledAllIdsParam.ColorId >= 5) {
                                ledAllIdsParam.Flag = -1;
                                ledAllIdsParam.ColorId = 0;
                            }
                            else {
                                ledAllIdsParam.ColorId++;
                            }
                        }
                        keyId++;
                    }
                    // Direction codes move the head by index: 1 is one column back, 2 one row up,
                    // 3 one column forward and 4 one row down.
                    switch (region.LedDynamic.SnakeParam.Direction[region.LedDynamic.SnakeParam.DirectionIndex].Direction) {
                        case 1:
                            region.LedDynamic.SnakeParam.HeadId--;
                            break;
                        case 2:
                            region.LedDynamic.SnakeParam.HeadId -= region.MatrixY;
                            if (region.LedDynamic.SnakeParam.HeadId < 0) {
                                region.LedDynamic.SnakeParam.HeadId = region.LedDynamic.SnakeParam.HeadId;
                            }
                            break;
                        case 3:
                            region.LedDynamic.SnakeParam.HeadId++;
                            break;
                        case 4:
                            region.LedDynamic.SnakeParam.HeadId += region.MatrixY;
                            if (region.LedDynamic.SnakeParam.HeadId > region.MatrixX * region.MatrixY) {
                                region.LedDynamic.SnakeParam.HeadId = region.LedDynamic.SnakeParam.HeadId;
                            }
                            break;
                    }
                    region.LedDynamic.SnakeParam.offset++;
                }
                else if (region.LedDynamic.SnakeParam.offset == region.LedDynamic.SnakeParam.Direction[region.LedDynamic.SnakeParam.DirectionIndex].Length) {
                    // After the last leg the head sits on the target. Its direction becomes
                    // DirectionCurrent, which the next plan uses to choose leg order and detours,
                    // and Flag 0 makes the next drawn frame plan a new target.
                    if (region.LedDynamic.SnakeParam.DirectionIndex == region.LedDynamic.SnakeParam.Direction.Length - 1) {
                        region.LedDynamic.SnakeParam.DirectionCurrent = region.LedDynamic.SnakeParam.Direction[region.LedDynamic.SnakeParam.DirectionIndex].Direction;
                        region.LedDynamic.SnakeParam.DirectionIndex = 0;
                        region.LedDynamic.SnakeParam.Flag = 0;
                        region.LedDynamic.SnakeParam.offset = 0;
                        region.LedDynamic.SnakeParam.Length++;
                        // Length and ColorList grow by one for each target reached.
                        region.LedDynamic.SnakeParam.ColorList.Add(region.LedDynamic.SnakeParam.PointColor);
                        region.LedDynamic.LedAllIdsParams[region.LedDynamic.SnakeParam.PointId].isNextPoint = false;
                    }
                    else {
                        region.LedDynamic.SnakeParam.offset = 0;
                        region.LedDynamic.SnakeParam.DirectionIndex++;
                    }
                }
                int cellId = 0;
                // Free keys are black except the target point, and trail keys are white. Keys with
                // any other Flag keep the frame default, transparent black.
                foreach (LedAllIdsParam ledAllIdsParam in region.LedDynamic.LedAllIdsParams) {
                    if (ledAllIdsParam.Flag != 1) {
                        if (ledAllIdsParam.Flag == -1) {
                            if (cellId == region.LedDynamic.SnakeParam.PointId) {
                                frame[cellId] = region.LedDynamic.SnakeParam.PointColor;
                            }
                            else {
                                frame[cellId] = System.Windows.Media.Colors.Black;
                            }
                        }
                    }
                    else if (ledAllIdsParam.ColorId < 0) {
                        frame[cellId] = System.Windows.Media.Colors.Black;
                    }
                    else {
                        frame[cellId] = System.Windows.Media.Colors.White;
                    }
                    cellId++;
                }
            }
            // Row-major copy into LedFramMatrix. The frame holds MatrixX * MatrixY cells, so
            // LedAllIdsParams must hold no more entries than that.
            for (int row = 0; row < region.MatrixX; row++) {
                for (int column = 0; column < region.MatrixY; column++) {
                    region.LedFramMatrix[row, column] = frame[row * region.MatrixY + column];
                }
            }
            return true;
        }
    }
}
