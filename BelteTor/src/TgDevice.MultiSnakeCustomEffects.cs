/*
 * Generates animation frames for LED matrix regions: a snake that chases random targets, a stored
 * custom pattern, pulsing emoji shapes, area-reactive blocks and a flowing gradient. Each method
 * is called repeatedly for one region, keeps its progress in region.LedDynamic between calls, and
 * writes colours into region.LedFramMatrix[x, y] from a flat array indexed x * MatrixY + y.
 * LedTimer == 0 marks a first or restarted run and triggers setup. The snake, emoji and
 * area-reactive effects add interval to LedTimer and redraw only once it reaches a threshold taken
 * from ledParam.Speed, returning false when they skip a call and true when they write a frame.
 */
using HidControl;
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using ToolLibrary;
using System.Windows.Media;
using System.Security.Cryptography;
using System.Windows.Media.Animation;
using static BelteTor.LedInterface;

namespace BelteTor
{
    public partial class TgDevice : TgDeviceBase
    {
        /// <summary>
        /// Moves a snake head over the grid toward a random target LED, leaving a fading trail, and
        /// picks a new target on each arrival. Ids are row * MatrixY + column. Direction codes: 1
        /// lowers the column (HeadId - 1), 2 lowers the row (HeadId - MatrixY), 3 raises the column
        /// and 4 raises the row. A route to the target is a list of legs in SnakeParam.Direction,
        /// each with a code and a step count, and the legs are followed in order.
        /// </summary>
        public virtual bool MultiLedEffectSnake(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam, int interval)
        {
            // Maps Speed to a timer threshold: 1 gives 100, 3 gives 40 and any other value 80.
            // Speed 3 therefore redraws most often.
            var speed = 0;
            if (ledParam.Speed == 1)
            {
                speed = 100;
            }
            else if (ledParam.Speed == 3)
            {
                speed = 40;
            }
            else
            {
                speed = 80;
            }

            // Setup builds ColorList, the trail palette that each lit LED indexes with its
            // ColorId.
            if (region.LedDynamic.LedTimer == 0)
            {
                var colorList = LedInterface.DataToColorArray(ledParam.ColorList);
                if (colorList.Count > 0)
                {
                    // With a configured colour, index 0 is black and indices 1 to 7 scale the
                    // first colour by 7/7 down to 1/7. For example, a red channel of 210 gives
                    // 210, 180 and 150 at indices 1, 2 and 3.
                    region.LedDynamic.SnakeParam.ColorList = new List<Color>();
                    region.LedDynamic.SnakeParam.SingleColor = colorList[0];
                    region.LedDynamic.SnakeParam.IsSingleColor = true;

                    var initialColor = Color.FromArgb(0xff,0,0,0);
                    region.LedDynamic.SnakeParam.ColorList.Add(initialColor);
                    
                    for (int i = 0; i < 7; ++i)
                    {
                        var opacity = (7 - i) / 7.0;
                        initialColor = Color.FromArgb(0xff, (byte)(region.LedDynamic.SnakeParam.SingleColor.R * opacity), (byte)(region.LedDynamic.SnakeParam.SingleColor.G * opacity), (byte)(region.LedDynamic.SnakeParam.SingleColor.B * opacity));
                        region.LedDynamic.SnakeParam.ColorList.Add(initialColor);
                    }
                }
                else
                {
                    // Without configured colours, all seven entries come from RAINDROP_COLOR,
                    // picked by a random 16-bit value modulo the table length. Index 0 is then a
                    // random colour rather than black.
                    region.LedDynamic.LineFingerParam.IsSingleColor = false;
                    region.LedDynamic.SnakeParam.ColorList = new List<Color>();
                    region.LedDynamic.SnakeParam.SingleColor = Color.FromArgb(0xff, 0, 0, 0);
                    for (int i = 0; i < 7; ++i)
                    {
                        byte[] randBytes = new byte[2];
                        new RNGCryptoServiceProvider().GetBytes(randBytes);
                        var rand = BitConverter.ToUInt16(randBytes, 0);
                        region.LedDynamic.SnakeParam.ColorList.Add(MatrixYParam.RAINDROP_COLOR[rand % MatrixYParam.RAINDROP_COLOR.Length]);
                    }
                }
            }

            // Accumulates elapsed time and skips the frame until the threshold is reached. With
            // interval 30 and speed 80, the timer goes 30, 60, 90; the third call draws, and the
            // loop brings the timer down to 10.
            region.LedDynamic.LedTimer += interval;
            if (region.LedDynamic.LedTimer < speed)
            {
                return false;
            }
            while (region.LedDynamic.LedTimer >= interval)
                region.LedDynamic.LedTimer -= speed;

            // Holds one colour per LED at row * MatrixY + column. Entries that are never assigned
            // keep the default Color, with all channels zero.
            Color[] keycolor = new Color[region.MatrixX * region.MatrixY];

            // Flag 0 means there is no target yet. This block picks a target and plans the route
            // to it.
            if (region.LedDynamic.SnakeParam.Flag == 0)
            {
                // Collects the ids of LEDs whose Flag is -1, which are neither lit nor trail. If
                // there are none, the modulo by freeKeys.Count throws DivideByZeroException.
                var freeKeys = new List<int>();
                var keyId = 0;
                foreach (var item in region.LedDynamic.LedAllIdsParams)
                {
                    if (item.Flag == -1)
                    {
                        freeKeys.Add(keyId);
                    }
                    keyId++;
                }
                
                Random random = new Random();
                region.LedDynamic.SnakeParam.PointId = freeKeys[random.Next(0, 10000) % freeKeys.Count];
                // isNextPoint marks the target LED. It is cleared again when the snake arrives
                // there.
                region.LedDynamic.LedAllIdsParams[region.LedDynamic.SnakeParam.PointId].isNextPoint = true;
                region.LedDynamic.SnakeParam.PointColor = GetRandColor();

                var Distance = 0;

                // Same-row case: row is id / MatrixY and column is id % MatrixY. Because the rows
                // match, the raw id difference equals the column difference.
                if (region.LedDynamic.SnakeParam.PointId / region.MatrixY == region.LedDynamic.SnakeParam.HeadId / region.MatrixY)
                {
                    if (region.LedDynamic.SnakeParam.PointId % region.MatrixY > region.LedDynamic.SnakeParam.HeadId % region.MatrixY)
                    {
                        Distance = region.LedDynamic.SnakeParam.PointId - region.LedDynamic.SnakeParam.HeadId;
                        // Heading 1 while the target needs 3 would be a reversal. The route
                        // instead steps one row aside, runs Distance columns, and steps back. The
                        // side is chosen so the detour row stays inside the grid: with MatrixX 6,
                        // a target in row 5 detours through row 4 (code 2 first) and one in row 0
                        // through row 1 (code 4 first).
                        if (region.LedDynamic.SnakeParam.DirectionCurrent == 1)
                        {
                            region.LedDynamic.SnakeParam.Direction = new LedSnakeParam.DirectionParam[3];
                            if (region.LedDynamic.SnakeParam.PointId / region.MatrixY > region.MatrixX / 2)
                            {
                                region.LedDynamic.SnakeParam.Direction[0].Direction = 2;
                                region.LedDynamic.SnakeParam.Direction[0].Length = 1;

                                region.LedDynamic.SnakeParam.Direction[1].Direction = 3;
                                region.LedDynamic.SnakeParam.Direction[1].Length = Distance;

                                region.LedDynamic.SnakeParam.Direction[2].Direction = 4;
                                region.LedDynamic.SnakeParam.Direction[2].Length = 1;
                            }
                            else
                            {
                                region.LedDynamic.SnakeParam.Direction[0].Direction = 4;
                                region.LedDynamic.SnakeParam.Direction[0].Length = 1;

                                region.LedDynamic.SnakeParam.Direction[1].Direction = 3;
                                region.LedDynamic.SnakeParam.Direction[1].Length = Distance;

                                region.LedDynamic.SnakeParam.Direction[2].Direction = 2;
                                region.LedDynamic.SnakeParam.Direction[2].Length = 1;
                            }
                        }
                        else
                        {
                            // If no reversal is needed, a single leg of Distance steps in
                            // direction 3 reaches the target.
                            region.LedDynamic.SnakeParam.Direction = new LedSnakeParam.DirectionParam[1];
                            region.LedDynamic.SnakeParam.Direction[0].Direction = 3;
                            region.LedDynamic.SnakeParam.Direction[0].Length = Distance;
                        }
                        // Restarts leg tracking so the move phase begins with the first leg of the
                        // new route.
                        region.LedDynamic.SnakeParam.DirectionIndex = 0;
                    }
                    else
                    {
                        // Mirror of the case above. The target lies at a lower column, the run
                        // uses code 1, and the U-turn is needed when the current heading is 3.
                        Distance = region.LedDynamic.SnakeParam.HeadId - region.LedDynamic.SnakeParam.PointId;
                        if (region.LedDynamic.SnakeParam.DirectionCurrent == 3)
                        {
                            region.LedDynamic.SnakeParam.Direction = new LedSnakeParam.DirectionParam[3];
                            if (region.LedDynamic.SnakeParam.PointId / region.MatrixY > region.MatrixX / 2)
                            {
                                region.LedDynamic.SnakeParam.Direction[0].Direction = 2;
                                region.LedDynamic.SnakeParam.Direction[0].Length = 1;

                                region.LedDynamic.SnakeParam.Direction[1].Direction = 1;
                                region.LedDynamic.SnakeParam.Direction[1].Length = Distance;

                                region.LedDynamic.SnakeParam.Direction[2].Direction = 4;
                                region.LedDynamic.SnakeParam.Direction[2].Length = 1;
                            }
                            else
                            {
                                region.LedDynamic.SnakeParam.Direction[0].Direction = 4;
                                region.LedDynamic.SnakeParam.Direction[0].Length = 1;

                                region.LedDynamic.SnakeParam.Direction[1].Direction = 1;
                                region.LedDynamic.SnakeParam.Direction[1].Length = Distance;

                                region.LedDynamic.SnakeParam.Direction[2].Direction = 2;
                                region.LedDynamic.SnakeParam.Direction[2].Length = 1;
                            }
                        }
                        else
                        {
                            region.LedDynamic.SnakeParam.Direction = new LedSnakeParam.DirectionParam[1];
                            region.LedDynamic.SnakeParam.Direction[0].Direction = 1;
                            region.LedDynamic.SnakeParam.Direction[0].Length = Distance;
                        }
                        region.LedDynamic.SnakeParam.DirectionIndex = 0;
                    }
                }
                else if (region.LedDynamic.SnakeParam.PointId % region.MatrixY == region.LedDynamic.SnakeParam.HeadId % region.MatrixY)
                {
                    if (region.LedDynamic.SnakeParam.PointId / region.MatrixY > region.LedDynamic.SnakeParam.HeadId / region.MatrixY)
                    {
                        // Same-column case: Distance counts rows, and the run uses code 4 because
                        // the target row is greater.
                        Distance = region.LedDynamic.SnakeParam.PointId / region.MatrixY - region.LedDynamic.SnakeParam.HeadId / region.MatrixY;
                        // Heading 2 would reverse. The sidestep uses code 1 or 3, chosen by
                        // comparing the target column with MatrixY / 2 so the detour column stays
                        // in range.
                        if (region.LedDynamic.SnakeParam.DirectionCurrent == 2)
                        {
                            region.LedDynamic.SnakeParam.Direction = new LedSnakeParam.DirectionParam[3];
                            if (region.LedDynamic.SnakeParam.PointId % region.MatrixY > region.MatrixY / 2)
                            {
                                region.LedDynamic.SnakeParam.Direction[0].Direction = 1;
                                region.LedDynamic.SnakeParam.Direction[0].Length = 1;

                                region.LedDynamic.SnakeParam.Direction[1].Direction = 4;
                                region.LedDynamic.SnakeParam.Direction[1].Length = Distance;

                                region.LedDynamic.SnakeParam.Direction[2].Direction = 3;
                                region.LedDynamic.SnakeParam.Direction[2].Length = 1;
                            }
                            else
                            {
                                region.LedDynamic.SnakeParam.Direction[0].Direction = 3;
                                region.LedDynamic.SnakeParam.Direction[0].Length = 1;

                                region.LedDynamic.SnakeParam.Direction[1].Direction = 4;
                                region.LedDynamic.SnakeParam.Direction[1].Length = Distance;

                                region.LedDynamic.SnakeParam.Direction[2].Direction = 1;
                                region.LedDynamic.SnakeParam.Direction[2].Length = 1;
                            }
                        }
                        else
                        {
                            region.LedDynamic.SnakeParam.Direction = new LedSnakeParam.DirectionParam[1];
                            region.LedDynamic.SnakeParam.Direction[0].Direction = 4;
                            region.LedDynamic.SnakeParam.Direction[0].Length = Distance;
                        }
                        region.LedDynamic.SnakeParam.DirectionIndex = 0;
                    }
                    else
                    {
                        // Target row is lower, so the run uses code 2, and the U-turn applies when
                        // the current heading is 4.
                        Distance = region.LedDynamic.SnakeParam.HeadId / region.MatrixY - region.LedDynamic.SnakeParam.PointId / region.MatrixY;
                        if (region.LedDynamic.SnakeParam.DirectionCurrent == 4)
                        {
                            region.LedDynamic.SnakeParam.Direction = new LedSnakeParam.DirectionParam[3];
                            if (region.LedDynamic.SnakeParam.PointId % region.MatrixY > region.MatrixY / 2)
                            {
                                region.LedDynamic.SnakeParam.Direction[0].Direction = 1;
                                region.LedDynamic.SnakeParam.Direction[0].Length = 1;

                                region.LedDynamic.SnakeParam.Direction[1].Direction = 2;
                                region.LedDynamic.SnakeParam.Direction[1].Length = Distance;

                                region.LedDynamic.SnakeParam.Direction[2].Direction = 3;
                                region.LedDynamic.SnakeParam.Direction[2].Length = 1;
                            }
                            else
                            {
                                region.LedDynamic.SnakeParam.Direction[0].Direction = 3;
                                region.LedDynamic.SnakeParam.Direction[0].Length = 1;

                                region.LedDynamic.SnakeParam.Direction[1].Direction = 2;
                                region.LedDynamic.SnakeParam.Direction[1].Length = Distance;

                                region.LedDynamic.SnakeParam.Direction[2].Direction = 1;
                                region.LedDynamic.SnakeParam.Direction[2].Length = 1;
                            }
                        }
                        else
                        {
                            region.LedDynamic.SnakeParam.Direction = new LedSnakeParam.DirectionParam[1];
                            region.LedDynamic.SnakeParam.Direction[0].Direction = 2;
                            region.LedDynamic.SnakeParam.Direction[0].Length = Distance;
                        }
                        region.LedDynamic.SnakeParam.DirectionIndex = 0;
                    }
                }
                else
                {
                    // Row and column both differ here. x is the column difference and y the row
                    // difference, which is the reverse of the x/y naming in the frame loops.
                    var x = region.LedDynamic.SnakeParam.PointId % region.MatrixY - 
                        region.LedDynamic.SnakeParam.HeadId % region.MatrixY;
                    var y = region.LedDynamic.SnakeParam.PointId / region.MatrixY - 
                        region.LedDynamic.SnakeParam.HeadId / region.MatrixY;
                    // Two legs form an L-shaped route. The axis taken first is chosen so the first
                    // leg never reverses the current heading. For example, with x = 2 and y = 3
                    // while heading 1, the route goes 4 for 3 steps, then 3 for 2 steps; while
                    // heading 3 it takes the column leg first.
                    region.LedDynamic.SnakeParam.Direction = new LedSnakeParam.DirectionParam[2];

                    if (x > 0)
                    {
                        if (y > 0)
                        {
                            // If DirectionCurrent is not one of the listed codes, no branch
                            // assigns the legs and they keep their default values.
                            if (region.LedDynamic.SnakeParam.DirectionCurrent == 1 || region.LedDynamic.SnakeParam.DirectionCurrent == 4)
                            {
                                region.LedDynamic.SnakeParam.Direction[0].Direction = 4;
                                region.LedDynamic.SnakeParam.Direction[0].Length = y;

                                region.LedDynamic.SnakeParam.Direction[1].Direction = 3;
                                region.LedDynamic.SnakeParam.Direction[1].Length = x;
                            }
                            else if (region.LedDynamic.SnakeParam.DirectionCurrent == 2 || region.LedDynamic.SnakeParam.DirectionCurrent == 3)
                            {
                                region.LedDynamic.SnakeParam.Direction[0].Direction = 3;
                                region.LedDynamic.SnakeParam.Direction[0].Length = x;

                                region.LedDynamic.SnakeParam.Direction[1].Direction = 4;
                                region.LedDynamic.SnakeParam.Direction[1].Length = y;
                            }
                        }
                        else
                        {
                            // Since y cannot be 0 in this case, y here is negative, and the length
                            // is negated to give a positive step count.
                            if (region.LedDynamic.SnakeParam.DirectionCurrent == 1 || region.LedDynamic.SnakeParam.DirectionCurrent == 2)
                            {
                                region.LedDynamic.SnakeParam.Direction[0].Direction = 2;
                                region.LedDynamic.SnakeParam.Direction[0].Length = -y;

                                region.LedDynamic.SnakeParam.Direction[1].Direction = 3;
                                region.LedDynamic.SnakeParam.Direction[1].Length = x;
                            }
                            else if (region.LedDynamic.SnakeParam.DirectionCurrent == 3 || region.LedDynamic.SnakeParam.DirectionCurrent == 4)
                            {
                                region.LedDynamic.SnakeParam.Direction[0].Direction = 3;
                                region.LedDynamic.SnakeParam.Direction[0].Length = x;

                                region.LedDynamic.SnakeParam.Direction[1].Direction = 2;
                                region.LedDynamic.SnakeParam.Direction[1].Length = -y;
                            }
                        }
                    }
                    else
                    {
                        // Likewise x is negative in this branch, so -x is the number of column
                        // steps in direction 1.
                        if (y > 0)
                        {
                            if (region.LedDynamic.SnakeParam.DirectionCurrent == 1 || region.LedDynamic.SnakeParam.DirectionCurrent == 2)
                            {
                                region.LedDynamic.SnakeParam.Direction[0].Direction = 1;
                                region.LedDynamic.SnakeParam.Direction[0].Length = -x;

                                region.LedDynamic.SnakeParam.Direction[1].Direction = 4;
                                region.LedDynamic.SnakeParam.Direction[1].Length = y;
                            }
                            else if (region.LedDynamic.SnakeParam.DirectionCurrent == 3 || region.LedDynamic.SnakeParam.DirectionCurrent == 4)
                            {
                                region.LedDynamic.SnakeParam.Direction[0].Direction = 4;
                                region.LedDynamic.SnakeParam.Direction[0].Length = y;

                                region.LedDynamic.SnakeParam.Direction[1].Direction = 1;
                                region.LedDynamic.SnakeParam.Direction[1].Length = -x;
                            }
                        }
                        else
                        {
                            if (region.LedDynamic.SnakeParam.DirectionCurrent == 1 || region.LedDynamic.SnakeParam.DirectionCurrent == 4)
                            {
                                region.LedDynamic.SnakeParam.Direction[0].Direction = 1;
                                region.LedDynamic.SnakeParam.Direction[0].Length = -x;

                                region.LedDynamic.SnakeParam.Direction[1].Direction = 2;
                                region.LedDynamic.SnakeParam.Direction[1].Length = -y;
                            }
                            else if (region.LedDynamic.SnakeParam.DirectionCurrent == 2 || region.LedDynamic.SnakeParam.DirectionCurrent == 3)
                            {
                                region.LedDynamic.SnakeParam.Direction[0].Direction = 2;
                                region.LedDynamic.SnakeParam.Direction[0].Length = -y;

                                region.LedDynamic.SnakeParam.Direction[1].Direction = 1;
                                region.LedDynamic.SnakeParam.Direction[1].Length = -x;
                            }
                        }
                    }
                    region.LedDynamic.SnakeParam.DirectionIndex = 0;
                }
                // Setting Flag to 1 lets the move phase below run in this same call. Planning and
                // the first step therefore share a frame.
                region.LedDynamic.SnakeParam.Flag = 1;
            }
            if (region.LedDynamic.SnakeParam.Flag == 1)
            {
                // offset counts the steps already taken on the current leg.
                if (region.LedDynamic.SnakeParam.offset < region.LedDynamic.SnakeParam.Direction[region.LedDynamic.SnakeParam.DirectionIndex].Length)
                {
                    var i = 0;
                    // Ages the trail before the head moves. The LED under the head is lit with
                    // ColorId 0, then every lit LED, including that one, advances ColorId by one.
                    // An LED already at 5 goes dark (Flag -1). Each LED therefore shows
                    // ColorList[1] to ColorList[5] over five frames.
                    foreach (var item in region.LedDynamic.LedAllIdsParams)
                    {
                        if (i == region.LedDynamic.SnakeParam.HeadId)
                        {
                            item.Flag = 1;
                            item.ColorId = 0;
                        }
                        
                        if (item.Flag == 1)
                        {
                            if (item.ColorId >= 5)
                            {
                                item.Flag = -1;
                                item.ColorId = 0;
                            }
                            else
                            {
                                item.ColorId += 1;
                            }
                        }
                        i++;
                    }

                    // Moves the head one step along the current leg. The planned routes keep
                    // column moves inside one row, so plus or minus 1 never crosses into a
                    // neighbouring row.
                    switch (region.LedDynamic.SnakeParam.Direction[region.LedDynamic.SnakeParam.DirectionIndex].Direction)
                    {
                        case 1:
                            region.LedDynamic.SnakeParam.HeadId -= 1;
                            break;
                        case 2:
                            region.LedDynamic.SnakeParam.HeadId -= region.MatrixY;
                            if (region.LedDynamic.SnakeParam.HeadId < 0)
                            {
                                region.LedDynamic.SnakeParam.HeadId = region.LedDynamic.SnakeParam.HeadId;
                            }
                            break;
                        case 3:
                            region.LedDynamic.SnakeParam.HeadId += 1;
                            break;
                        case 4:
                            region.LedDynamic.SnakeParam.HeadId += region.MatrixY;
                            if (region.LedDynamic.SnakeParam.HeadId > region.MatrixX * region.MatrixY)
                            {
                                region.LedDynamic.SnakeParam.HeadId = region.LedDynamic.SnakeParam.HeadId;
                            }
                            break;
                    }
                    region.LedDynamic.SnakeParam.offset += 1;
                }
                else if (region.LedDynamic.SnakeParam.offset == region.LedDynamic.SnakeParam.Direction[region.LedDynamic.SnakeParam.DirectionIndex].Length)
                {
                    // When the leg is complete, this frame makes no move. It either finishes the
                    // route or switches to the next leg, which starts on the next call.
                    if (region.LedDynamic.SnakeParam.DirectionIndex == region.LedDynamic.SnakeParam.Direction.Length - 1)
                    {
                        // Storing the last leg's code lets the next plan avoid reversing. Flag 0
                        // makes the next call pick a new target, and the target's colour is
                        // appended to ColorList.
                        region.LedDynamic.SnakeParam.DirectionCurrent = region.LedDynamic.SnakeParam.Direction[region.LedDynamic.SnakeParam.DirectionIndex].Direction;
                        region.LedDynamic.SnakeParam.DirectionIndex = 0;
                        region.LedDynamic.SnakeParam.Flag = 0;
                        region.LedDynamic.SnakeParam.offset = 0;
                        region.LedDynamic.SnakeParam.Length++;
                        region.LedDynamic.SnakeParam.ColorList.Add(region.LedDynamic.SnakeParam.PointColor);
                        region.LedDynamic.LedAllIdsParams[region.LedDynamic.SnakeParam.PointId].isNextPoint = false;
                    }
                    else
                    {
                        region.LedDynamic.SnakeParam.offset = 0;
                        region.LedDynamic.SnakeParam.DirectionIndex += 1;
                    }
                }

                {
                    // Renders the frame. Lit LEDs take their trail colour, and dark LEDs are black
                    // except the target.
                    var i = 0;
                    foreach (var item in region.LedDynamic.LedAllIdsParams)
                    {
                        if (item.Flag == 1)
                        {
                            if (item.ColorId < 0)
                            {
                                keycolor[i] = Colors.Black;
                            }
                            else
                            {
                                // ColorId is 1 to 5 for lit LEDs here, and ColorList holds at
                                // least seven entries from setup, so the index stays in range.
                                keycolor[i] = region.LedDynamic.SnakeParam.ColorList[item.ColorId];
                            }
                        }
                        else if (item.Flag == -1)
                        {
                            if (i == region.LedDynamic.SnakeParam.PointId)
                            {
                                keycolor[i] = region.LedDynamic.SnakeParam.PointColor;
                            }
                            else
                            {
                                keycolor[i] = Colors.Black;
                            }

                        }
                        i++;
                    }
                }
            }

            // Copies the flat array into the matrix. For example, with MatrixY 20, keycolor[45]
            // lands at LedFramMatrix[2, 5].
            for (int x = 0; x < region.MatrixX; x++)
            {
                for (int y = 0; y < region.MatrixY; y++)
                {
                    region.LedFramMatrix[x, y] = keycolor[x * region.MatrixY + y];
                }
            }
            return true;
        }
        /// <summary>
        /// Writes nothing to the region and always returns true.
        /// </summary>
        public virtual bool MultiLedEffectRefresh(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam, int interval)
        {
            return true;
        }

        /// <summary>
        /// Shows a stored per-LED pattern and, on a timed schedule, signals full resets and saves
        /// the pattern to the device. LedTimer counts calls here, not elapsed time.
        /// </summary>
        public virtual bool MultiLedEffectCustom(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam,byte profileId)
        {
            var isFullLedReset = false;
            // On the first call, loads the whole frame from CustomColorList. That list must hold
            // at least MatrixX * MatrixY * 3 bytes.
            if (region.LedDynamic.LedTimer == 0)
            {
                for (int x = 0; x < region.MatrixX; x++)
                {
                    for (int y = 0; y < region.MatrixY; y++)
                    {
                        // Uses three bytes per LED, in R, G, B order, at the LED's flat index. For
                        // example, with MatrixY 20, LED x = 1, y = 2 reads bytes 66, 67 and 68.
                        int i = (x * region.MatrixY + y) * 3;
                        region.LedFramMatrix[x, y] = Color.FromRgb(ledParam.CustomColorList[i], ledParam.CustomColorList[(i + 1)], ledParam.CustomColorList[(i + 2)]);
                    }
                }
            }
            // The counter rises to 31 and returns true when it reaches 10, 20 and 30. From 31 to
            // 41 it only counts, and once it passes 41 every call returns false.
            if (region.LedDynamic.LedTimer <= 30)
            {
                region.LedDynamic.LedTimer++;
                if (region.LedDynamic.LedTimer % 10 == 0)
                {
                    isFullLedReset = true;
                }
            }
            else if (region.LedDynamic.LedTimer <= 40)
            {
                region.LedDynamic.LedTimer++;
                // SaveCustomLed runs once, when the counter reaches 40. The cast requires device
                // to be a TgDevice, otherwise it throws InvalidCastException.
                if (region.LedDynamic.LedTimer % 10 == 0)
                {
                   ((TgDevice)device).HidDevice.SaveCustomLed(profileId,region.LedId);
                }
            }

            return isFullLedReset;
        }

        /// <summary>
        /// LED id lists (row * MatrixY + column) for the three emoji shapes. The one matching
        /// emojiId must be assigned before the emoji effect first runs with that id, or iterating
        /// Points throws.
        /// </summary>
        public virtual List<int> LedLoveMatrix { get; set; }
        public virtual List<int> LedStarMatrix { get; set; }
        public virtual List<int> LedMoonMatrix { get; set; }

        /// <summary>
        /// Pulses the LEDs of one emoji shape in a fixed colour over a background colour. The speed
        /// threshold gates frames the same way as in the snake effect.
        /// </summary>
        public virtual bool MultiLedEffectEmoji(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam,int interval, int emojiId)
        {
            var speed = 0;
            if (ledParam.Speed == 1)
            {
                speed = 100;
            }
            else if (ledParam.Speed == 3)
            {
                speed = 40;
            }
            else
            {
                speed = 80;
            }

            // One-time setup keyed on LoveParam.Flag. This method never sets Flag back to 0, so
            // emojiId only takes effect on a call that finds Flag at 0.
            if (region.LedDynamic.LoveParam.Flag == 0)
            {
                
                var colorList = DataToColorArray(ledParam.ColorList);
                if (colorList.Count > 0)
                {
                    region.LedDynamic.LoveParam.BgColour = colorList[0];
                }
                else
                {
                    region.LedDynamic.LoveParam.BgColour = Color.FromArgb(0xff, 0, 0, 255);
                }

                
                region.LedDynamic.LoveParam.Points = new List<int>();

                // 0 selects the love shape in red, 1 the star in orange, 2 the moon in blue. Any
                // other id leaves Points empty and Colour unchanged, so nothing pulses.
                switch (emojiId)
                {
                    case 0:
                        region.LedDynamic.LoveParam.Points = LedLoveMatrix;
                        region.LedDynamic.LoveParam.Colour = Color.FromArgb(0xff, 0xff, 0, 0);
                        break;
                    case 1:
                        region.LedDynamic.LoveParam.Points = LedStarMatrix;
                        region.LedDynamic.LoveParam.Colour = Color.FromArgb(0xff, 0xff, 0x80, 0);
                        break;
                    case 2:
                        region.LedDynamic.LoveParam.Points = LedMoonMatrix;
                        region.LedDynamic.LoveParam.Colour = Color.FromArgb(0xff, 0x00, 0x00, 0xff);
                        break;
                }

                // Step 2 starts a fade-in for every shape LED. Each listed id must be a valid
                // index into LedLoveKeyParams.
                foreach (var item in region.LedDynamic.LoveParam.Points)
                {
                    region.LedDynamic.LedLoveKeyParams[item].Step = 2;
                }
                region.LedDynamic.LoveParam.Flag = 1;
            }

            // Re-reads the background colour whenever LedTimer is back at 0, so colour changes
            // apply without redoing the shape setup.
            if (region.LedDynamic.LedTimer == 0)
            {
                var colorList = DataToColorArray(ledParam.ColorList);
                if (colorList.Count > 0)
                {
                    region.LedDynamic.LoveParam.BgColour = colorList[0];
                }
                else
                {
                    region.LedDynamic.LoveParam.BgColour = Color.FromArgb(0xff, 0, 0, 255);
                }
            }

            region.LedDynamic.LedTimer += interval;
            if (region.LedDynamic.LedTimer < speed)
            {
                return false;
            }
            while (region.LedDynamic.LedTimer >= interval)
                region.LedDynamic.LedTimer -= speed;

            var i = 0;
            Color[] keycolor = new Color[region.MatrixX * region.MatrixY];
            // Shape LEDs ramp opacity by 0.05 per drawn frame, roughly twenty frames up (Step 2)
            // and twenty down (Step 3), clamped at 1 and 0. Step -1 LEDs show the background. Any
            // other step keeps the default all-zero colour.
            foreach (var item in region.LedDynamic.LedLoveKeyParams)
            {
                if (item.Step == 2)
                {
                    if (item.Opacity < 1.0)
                    {
                        item.Opacity += 0.05;
                    }
                    if (item.Opacity >= 1.0)
                    {
                        item.Opacity = 1.0;
                        item.Step = 3;
                    }
                    // Scales each channel by opacity and truncates to a byte. For example, red 255
                    // at opacity 0.5 gives 127.
                    keycolor[i] = Color.FromArgb(0xff, (byte)(item.Opacity * region.LedDynamic.LoveParam.Colour.R), (byte)(item.Opacity * region.LedDynamic.LoveParam.Colour.G), (byte)(item.Opacity * region.LedDynamic.LoveParam.Colour.B));
                }
                else if (item.Step == 3)
                {
                    if (item.Opacity > 0.0)
                    {
                        item.Opacity -= 0.05;
                    }
                    if (item.Opacity <= 0.0)
                    {
                        item.Opacity = 0.0;
                        item.Step = 2;
                    }
                    keycolor[i] = Color.FromArgb(0xff, (byte)(item.Opacity * region.LedDynamic.LoveParam.Colour.R), (byte)(item.Opacity * region.LedDynamic.LoveParam.Colour.G), (byte)(item.Opacity * region.LedDynamic.LoveParam.Colour.B));
                }
                else if (item.Step == -1)
                {
                    keycolor[i] = region.LedDynamic.LoveParam.BgColour;
                }
                i++;
            }

            for (int x = 0; x < region.MatrixX; x++)
            {
                for (int y = 0; y < region.MatrixY; y++)
                {
                    region.LedFramMatrix[x, y] = keycolor[x * region.MatrixY + y];
                }
            }
            return true;
        }
        /// <summary>
        /// Lights blocks selected from AreaReactiveParams by their step value and fades others out,
        /// using a threshold gate like the other timed effects.
        /// </summary>
        public virtual bool MultiLedEffectAreaReactive(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam, int interval)
        {
            // Uses its own speed mapping: 1 gives 80, 3 gives 40 and any other value 60.
            var speed = 0;
            if (ledParam.Speed == 1)
            {
                speed = 80;
            }
            else if (ledParam.Speed == 3)
            {
                speed = 40;
            }
            else
            {
                speed = 60;
            }
            if (region.LedDynamic.LedTimer == 0)
            {
                var colorList = LedInterface.DataToColorArray(ledParam.ColorList);
                if (colorList.Count > 0)
                {
                    region.LedDynamic.AreaReactive.Colour = colorList[0];
                }
                else
                {
                    // Without a configured colour, picks one RAINDROP_COLOR entry with a random
                    // 16-bit value modulo the table length.
                    byte[] randBytes = new byte[2];
                    new RNGCryptoServiceProvider().GetBytes(randBytes);
                    var rand = BitConverter.ToUInt16(randBytes, 0);
                    region.LedDynamic.AreaReactive.Colour = MatrixYParam.RAINDROP_COLOR[rand % MatrixYParam.RAINDROP_COLOR.Length];
                }
            }

            region.LedDynamic.LedTimer += interval;
            if (region.LedDynamic.LedTimer < speed)
            {
                return false;
            }
            while (region.LedDynamic.LedTimer >= interval)
                region.LedDynamic.LedTimer -= speed;

            // Splits entry indices by step: 0 marks blocks to light, and 1 marks blocks to start
            // fading.
            var index = 0;
            var zeroBlockIndex = new List<int>();
            var otherBlockIndex = new List<int>();
            foreach (var item in region.LedDynamic.AreaReactiveParams)
            {
                if (item.Step == 0)
                {
                    zeroBlockIndex.Add(index);
                }
                if (item.Step == 1)
                {
                    otherBlockIndex.Add(index);
                }
                index++;
            }

            Color[] keycolor = new Color[region.MatrixX * region.MatrixY];
            // Pre-fills with opaque black so LEDs with no active step show black, unlike the
            // default zero colour used in the other effects.
            for (int i = 0; i < keycolor.Length; i++)
            {
                keycolor[i] = Color.FromArgb(255, 0, 0, 0);
            }

            // GetAreaReactiveIds turns each index list into the LED ids to update, and those ids
            // index AreaReactiveParams again below.
            var zeroIdB = GetAreaReactiveIds(region, zeroBlockIndex);
            var zeroIdA = GetAreaReactiveIds(region, otherBlockIndex);

            // Ids derived from step-0 entries take the region colour at full opacity and are held
            // by Step 2.
            foreach (var idB in zeroIdB)
            {
                region.LedDynamic.AreaReactiveParams[idB].Colour = region.LedDynamic.AreaReactive.Colour;
                region.LedDynamic.AreaReactiveParams[idB].Opacity = 100;
                region.LedDynamic.AreaReactiveParams[idB].Step = 2;
            }
            // Ids derived from step-1 entries start a fade (Step 4) at full opacity and keep their
            // existing Colour.
            foreach (var idA in zeroIdA)
            {
                region.LedDynamic.AreaReactiveParams[idA].Opacity = 100;
                region.LedDynamic.AreaReactiveParams[idA].Step = 4;
            }

            index = 0;
            foreach (var item in region.LedDynamic.AreaReactiveParams)
            {
                // Draws first, then lowers opacity by 5. For example, Colour R 200 at opacity 40
                // draws 80. From 100 it draws 21 frames down to 0, then resets to Step -1, opacity
                // 100 and black.
                if (item.Step == 4)
                {
                    Color colorAttenuation = default(Color);
                    colorAttenuation.A = 255;
                    colorAttenuation.R = (byte)(item.Colour.R * (float)(item.Opacity / 100));
                    colorAttenuation.G = (byte)(item.Colour.G * (float)(item.Opacity / 100));
                    colorAttenuation.B = (byte)(item.Colour.B * (float)(item.Opacity / 100));
                    item.Opacity -= 5.0;
                    keycolor[index] = colorAttenuation;
                    if (item.Opacity < 0.0)
                    {
                        item.Opacity = 100;
                        item.Step = -1;
                        item.Colour = Color.FromArgb(255, 0,0,0);
                    }
                }

                // Held blocks draw at their current opacity, which is 100 when set above. An entry
                // that just left Step 4 has Step -1 and is not drawn here.
                if (item.Step == 2)
                {
                    Color colorAttenuation = default(Color);
                    colorAttenuation.A = 255;
                    colorAttenuation.R = (byte)(item.Colour.R * (float)(item.Opacity / 100));
                    colorAttenuation.G = (byte)(item.Colour.G * (float)(item.Opacity / 100));
                    colorAttenuation.B = (byte)(item.Colour.B * (float)(item.Opacity / 100));
                    keycolor[index] = colorAttenuation;
                }
                index++;
            }

            for (int x = 0; x < region.MatrixX; x++)
            {
                for (int y = 0; y < region.MatrixY; y++)
                {
                    region.LedFramMatrix[x, y] = keycolor[x * region.MatrixY + y];
                }
            }
            return true;
        }
        /// <summary>
        /// Draws a gradient that scrolls across the grid on every call, with no threshold gate, and
        /// always returns true.
        /// </summary>
        public virtual bool MultiLedEffectFluxay(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam, int interval)
        {
            // DelayTmr drops by a fixed 140 per call, while Speed sets GradientValue, the cycle
            // length. Speed 1 (12000) repeats after about 86 calls, and Speed 3 (3000) after about
            // 21.
            var gradientSpeed = 140;
            if (ledParam.Speed == 1)
            {
                region.LedDynamic.FluxayParam.GradientValue = 12000;
            }
            else if (ledParam.Speed == 3)
            {
                region.LedDynamic.FluxayParam.GradientValue = 3000;
            }
            else
            {
                region.LedDynamic.FluxayParam.GradientValue = 8000;
            }

            // Restarting the timer restarts the scroll position.
            if (region.LedDynamic.LedTimer == 0)
            {
                region.LedDynamic.FluxayParam.DelayTmr = 0;
            }

            region.LedDynamic.LedTimer += interval;
            region.LedDynamic.FluxayParam.DelayTmr -= gradientSpeed;
            Color[] keycolor = new Color[region.MatrixX * region.MatrixY];
            // center is the middle column, for example 10 when MatrixY is 21. phase gives each row
            // an extra offset of 6, 4, 2, 0, 2, 4 and is indexed by row, so MatrixX above 6 throws
            // IndexOutOfRangeException.
            var center = region.MatrixY / 2;
            var phase = new int[6] { 6, 4, 2, 0, 2, 4 };

            for (int x = 0; x < region.MatrixX; x++)
            {
                for (int y = 0; y < region.MatrixY; y++)
                {
                    // Columns equidistant from center share a value, which mirrors the pattern
                    // left and right, and the phase offset staggers the rows.
                    var offValue = Math.Abs(y - center) + phase[x];

                    // Each unit of offValue shifts the position by GradientValue / 12. In C#, %
                    // keeps the sign of the dividend, so the argument turns negative once DelayTmr
                    // outweighs the offset. For example, with GradientValue 8000 and offValue 3:
                    // DelayTmr -140 gives (2000 - 140) * 3 = 5580, and DelayTmr -2140 gives -140 *
                    // 3 = -420.
                    keycolor[x * region.MatrixY + y] = Calculate_rgb(
                        region.LedDynamic.FluxayParam.GradientValue,
                        ((offValue * region.LedDynamic.FluxayParam.GradientValue / 12 + region.LedDynamic.FluxayParam.DelayTmr) % region.LedDynamic.FluxayParam.GradientValue) * 3);
                }
            }
            // Copies the flat array into the matrix with the same x * MatrixY + y layout used to
            // fill it.
            for (int x = 0; x < region.MatrixX; x++)
            {
                for (int y = 0; y < region.MatrixY; y++)
                {
                    region.LedFramMatrix[x, y] = keycolor[x * region.MatrixY + y];
                }
            }
            return true;
        }
    }
}
