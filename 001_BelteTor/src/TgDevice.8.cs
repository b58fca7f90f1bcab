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
        public virtual bool MultiLedEffectLineFinger(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam,
            int interval)
        {
            // MOUSE SPEED SETTINGS
            int _speed = 0;
            // Speed 1 is the slowest step (80); 3 uses VA1; any other value uses 60.
            if (ledParam.Speed == 1)
                _speed = 80;
            else if (ledParam.Speed == 3)
                _speed = VA1;
            else
                _speed = 60;

            // init color
            if (region.LedDynamic.LedTimer == 0)
            {
                List<Color> _checkColorList = LedInterface.DataToColorArray(ledParam.ColorList);
                if (_checkColorList.Count > 0)
                {
                    region.LedDynamic.LineFingerParam.MultiColours = new Color[MAX_LINEFINGER_LED];
                    region.LedDynamic.LineFingerParam.SingleColor = _checkColorList[0];
                    region.LedDynamic.LineFingerParam.IsSingleColor = true;
                    Color _ColorStart = Color.FromArgb(255, 0, 0, 0);
                    // Index 0 stays opaque black, the colour of an idle cell.
                    region.LedDynamic.LineFingerParam.MultiColours[0] = _ColorStart;
                    for (int n = 0; n < MAX_LINEFINGER_LED - 1; n++)
                    {
                        // Linear fade after the black slot. With MAX_LINEFINGER_LED = 5 and R =
                        // 200, entries 1..4 get R = 200, 150, 100, 50.
                        double _stepR = (MAX_LINEFINGER_LED - 1 - n) / ((MAX_LINEFINGER_LED - 1) * 1.0);
                        _ColorStart = Color.FromArgb(255,
                            (byte)(region.LedDynamic.LineFingerParam.SingleColor.R * _stepR),
                            (byte)(region.LedDynamic.LineFingerParam.SingleColor.G * _stepR),
                            (byte)(region.LedDynamic.LineFingerParam.SingleColor.B * _stepR));
                        region.LedDynamic.LineFingerParam.MultiColours[n + 1] = _ColorStart;
                    }
                }
                else
                {
                    region.LedDynamic.LineFingerParam.IsSingleColor = false;
                    region.LedDynamic.LineFingerParam.MultiColours = new Color[MAX_LINEFINGER_LED];
                    region.LedDynamic.LineFingerParam.MultiColours[0] = Color.FromArgb(255, 0, 0, 0);
                    for (int n = 0; n < MAX_LINEFINGER_LED - 1; n++)
                    {
                        // Each ramp entry is a random pick from RAINDROP_COLOR using a 16-bit
                        // random value modulo its length.
                        byte[] randBytes = new byte[2];
                        new RNGCryptoServiceProvider().GetBytes(randBytes);
                        UInt16 rand = BitConverter.ToUInt16(randBytes, 0);
                        region.LedDynamic.LineFingerParam.MultiColours[n + 1] =
                            MatrixYParam.RAINDROP_COLOR[rand % MatrixYParam.RAINDROP_COLOR.Length];
                    }
                }
            }

            region.LedDynamic.LedTimer += interval;
            // false means no new frame; LedFramMatrix keeps its previous contents.
            if (region.LedDynamic.LedTimer < _speed)
                return false;
            // Whole _speed steps are drained while at least one interval remains. If the timer
            // lands on exactly zero, the next call re-runs the colour setup above.
            while (region.LedDynamic.LedTimer >= interval)
            { 
                region.LedDynamic.LedTimer -= _speed;
            }

            int _c1 = 0;
            // ReactiveParams and LineFingerParams must be indexed the same way, with MatrixX *
            // MatrixY entries in row-major order.
            for (int i = 0; i < region.LedDynamic.ReactiveParams.Count; i++)
            {
                if (region.LedDynamic.ReactiveParams[i].Step == 0)
                {
                    // Step 0 marks a fresh press; -1 consumes it so the sweep is started only once
                    // per press.
                    region.LedDynamic.ReactiveParams[i].Step = -1;
                    // The pressed key splits its row into a left run (column + 1 cells, itself
                    // included) and a right run ending at the row's last cell. With MatrixY = 6
                    // and _c1 = 8 (column 2), cells 8,7,6 get offsets 0,1,2 and cells 8..11 get
                    // offsets 0..3. Offset is the distance from the key, so the sweep starts later
                    // further out.
                    int _temp1 = _c1 % region.MatrixY + 1;
                    int _temp2 = region.MatrixY - _c1 % region.MatrixY - 1;
                    for (int k = 0; k < _temp1; k++)
                    {
                        region.LedDynamic.LineFingerParams[_c1 - k].Offset = k;
                        region.LedDynamic.LineFingerParams[_c1 - k].ColorId = 0;
                    }

                    for (int k = 0; k <= _temp2; k++)
                    {
                        region.LedDynamic.LineFingerParams[_c1 + k].Offset = k;
                        region.LedDynamic.LineFingerParams[_c1 + k].ColorId = 0;
                    }
                }

                _c1++;
            }

            Color[] _LedFrame = new Color[region.MatrixX * region.MatrixY];

            int _c = 0;
            foreach (LedLineFingerParam _Param in region.LedDynamic.LineFingerParams)
            {
                // Offset counts the delay down to -1 and stays there; the tick that passes 0 arms
                // Step = 1.
                if (_Param.Offset != -1)
                {
                    if (_Param.Offset == 0)
                    {
                        _Param.Step = 1;
                    }

                    _Param.Offset--;
                    _Param.Offset = _Param.Offset < -1 ? -1 : _Param.Offset;
                }

                // MOUSE LED LIGHT FILM
                if (_Param.Offset == -1 && _Param.Step == 1)
                {
                    _Param.ColorId++;
                    if (_Param.ColorId >= MAX_LINEFINGER_LED)
                    {
                        _Param.Step = -1;
                        _Param.Offset = -1;
                        _Param.ColorId = 0;
                    }
                }

                _LedFrame[_c] = region.LedDynamic.LineFingerParam.MultiColours[_Param.ColorId];
                _c++;
            }

            for (int i = 0; i < region.MatrixX; i++)
            {
                for (int j = 0; j < region.MatrixY; j++)
                {
                    // Frames are row-major: each of MatrixX rows holds MatrixY cells, index i *
                    // MatrixY + j.
                    region.LedFramMatrix[i, j] = _LedFrame[i * region.MatrixY + j];
                }
            }

            return true;
        }

        /// <summary>
        /// This effect has no timer and produces a new frame on every call.
        /// </summary>
        public virtual bool MultiLedEffectSingleLightUp(DeviceBase device, TgLedRegion region,
            ProfileLedParam ledParam)
        {
            int _i = 0;
            // LastFlag is 1 only on the call where the key was pressed; Flag counts presses.
            foreach (LedReactiveParam _reactiveParam in region.LedDynamic.ReactiveParams)
            {
                if (_reactiveParam.Step == 0)
                {
                    _reactiveParam.Step = -1;
                    region.LedDynamic.singleLightUpParams[_i].LastFlag = 1;
                    region.LedDynamic.singleLightUpParams[_i].Flag++;
                }
                else
                {
                    region.LedDynamic.singleLightUpParams[_i].LastFlag = 0;
                }

                _i++;
            }

            Color[] _LedFrame = new Color[region.MatrixX * region.MatrixY];

            int _c = 0;
            foreach (LedSingleLightUpParam _Param in region.LedDynamic.singleLightUpParams)
            {
                // A new random colour is drawn only on a press, so the key keeps its colour
                // between presses.
                if (_Param.Flag != 0 && _Param.LastFlag == 1)
                {
                    _Param.Colour = LedInterface.GetRandColor();
                }

                _LedFrame[_c] = _Param.Colour;
                _c++;
            }

            for (int i = 0; i < region.MatrixX; i++)
            {
                for (int j = 0; j < region.MatrixY; j++)
                {
                    region.LedFramMatrix[i, j] = _LedFrame[i * region.MatrixY + j];
                }
            }

            return true;
        }

        public virtual bool MultiLedEffectCartoon(DeviceBase device, TgLedRegion region, ProfileLedParam ledParam,
            int interval)
        {
            // MOUSE SPEED SETTINGS
            int _speed = 0;
            if (ledParam.Speed == 1)
                _speed = 80;
            else if (ledParam.Speed == 3)
                _speed = 40;
            else
                _speed = 60;

            // init color
            if (region.LedDynamic.LedTimer == 0)
            {
                region.LedDynamic.CartoonParam.colors = new Color[region.MatrixX + 1];

                List<Color> _checkColorList = LedInterface.DataToColorArray(ledParam.ColorList);
                if (_checkColorList.Count > 0)
                {
                    region.LedDynamic.CartoonParam.SingleColor = _checkColorList[0];
                    region.LedDynamic.CartoonParam.IsSingleColor = true;
                    Color _ColorStart = Color.FromArgb(255, 0, 0, 0);
                    region.LedDynamic.CartoonParam.colors[0] = _ColorStart;
                    for (int n = 0; n < region.MatrixX; n++)
                    {
                        // colors has MatrixX + 1 entries, with black at index 0. With MatrixX = 4
                        // and R = 200, colors[1..4] get R = 200, 150, 100, 50.
                        double _stepR = (region.MatrixX - n) / (region.MatrixX * 1.0);
                        _ColorStart = Color.FromArgb(255,
                            (byte)(region.LedDynamic.CartoonParam.SingleColor.R * _stepR),
                            (byte)(region.LedDynamic.CartoonParam.SingleColor.G * _stepR),
                            (byte)(region.LedDynamic.CartoonParam.SingleColor.B * _stepR));
                        region.LedDynamic.CartoonParam.colors[n + 1] = _ColorStart;
                    }
                }
                else
                {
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

            region.LedDynamic.LedTimer += interval;
            if (region.LedDynamic.LedTimer < _speed)
                return false;
            // Whole _speed steps are drained, but the loop compares against interval, so the timer
            // can end below zero. If it lands on exactly zero, the next call rebuilds the colour
            // table (re-rolling random colours).
            while (region.LedDynamic.LedTimer >= interval)
            {
                region.LedDynamic.LedTimer -= _speed;
            }

            Color[] _LedFrame = new Color[region.MatrixX * region.MatrixY];
            // 初始计算中间步进的坐标， 以及最后一步按键爆发中心两向量的值
            if (region.LedDynamic.CartoonParam.Flag == 0)
            {
                // For MatrixY = 6, MidIds = 3 and inner row 1 adds cells 8, 9, 10, 11 (columns 2
                // to 5). Rows 0 and MatrixX - 1 are left out.
                region.LedDynamic.CartoonParam.MidIds = region.MatrixY / 2;
                region.LedDynamic.CartoonParam.AllMidIds = new List<int>();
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

                int _c = 0;
                foreach (LedCarParam _Param in region.LedDynamic.LedCarParams)
                {
                    // The first MidIds cells of rows 0 and 1 and the last MidIds cells of the
                    // final two rows are delayed by their distance from the edge, so they light up
                    // moving inward.
                    for (int i = 0; i < region.LedDynamic.CartoonParam.MidIds; i++)
                    {
                        if (_c == 0 + i || _c == region.MatrixY + i)
                        {
                            _Param.Flag = 1;
                            _Param.Offset = i;
                        }

                        if (_c == region.MatrixY * region.MatrixX - 1 - i ||
                            _c == region.MatrixY * region.MatrixX - 1 - i - region.MatrixY)
                        {
                            _Param.Flag = 1;
                            _Param.Offset = i;
                        }
                    }

                    _c++;
                }

                //计算完毕
                region.LedDynamic.CartoonParam.Flag = 1;
            }

            // 中间步进开始亮
            if (region.LedDynamic.CartoonParam.Flag == 1)
            {
                int _c = 0;
                int _c1 = 0;
                foreach (LedCarParam _Param in region.LedDynamic.LedCarParams)
                {
                    if (_Param.Offset != -1)
                    {
                        // 当最后一个step=0 说明下一个颜色生效
                        if (_Param.Offset == 0)
                        {
                            _Param.Step = 1;
                        }

                        _Param.Offset--;
                        _Param.Offset = _Param.Offset < -1 ? -1 : _Param.Offset;
                    }

                    if (_Param.Offset == -1)
                    {
                        _c1++;
                        if (_Param.Step == 1)
                        {
                            _Param.ColorId++;
                            // Here ColorId wraps at MatrixX - 1, so the ramp shows at most index
                            // MatrixX - 2.
                            if (_Param.ColorId >= region.MatrixX - 1)
                            {
                                _Param.Step = -1;
                                _Param.Offset = -1;
                                _Param.ColorId = 0;
                            }
                        }
                    }

                    _LedFrame[_c] = region.LedDynamic.CartoonParam.colors[_Param.ColorId];
                    _c++;
                }

                // _c1 counts cells whose delay is over; when it equals every cell, the burst
                // begins.
                if (_c1 == region.MatrixX * region.MatrixY)
                {
                    region.LedDynamic.CartoonParam.Flag = 2;
                    int _c2 = 0;
                    foreach (LedCarParam _Param in region.LedDynamic.LedCarParams)
                    {
                        foreach (int _ids in region.LedDynamic.CartoonParam.AllMidIds)
                        {
                            if (_c2 == _ids)
                            {
                                _Param.Step = 2;
                                // The modulo plus 1 keeps ColorId in 1..colors.Length - 1 so a
                                // burst cell is never black. With 5 colours, id 10 gives 10 % 4 +
                                // 1 = 3.
                                _Param.ColorId = _ids % (region.LedDynamic.CartoonParam.colors.Length - 1) + 1;
                                _Param.Flag = 0;
                            }
                        }

                        _c2++;
                    }
                }
            }

            // 中间步进结束开始爆炸
            if (region.LedDynamic.CartoonParam.Flag == 2)
            {
                int _c = 0;
                foreach (LedCarParam _Param in region.LedDynamic.LedCarParams)
                {
                    if (_Param.Step == 2)
                    {
                        _Param.Flag++;
                        // 降爆炸特效的频率为3
                        if (_Param.Flag % 3 == 0)
                        {
                            _Param.ColorId++;
                            _Param.ColorId = _Param.ColorId % (region.LedDynamic.CartoonParam.colors.Length - 1) + 1;
                        }

                        // Flag starts at 0 from the transition, so 39 ticks equal 13 colour
                        // changes. All burst cells reach 39 on the same tick.
                        if (_Param.Flag == 39)
                        {
                            region.LedDynamic.CartoonParam.Flag = 3;
                            region.LedDynamic.CartoonParam.Offset = 0;
                        }
                    }
                    else
                    {
                        // Cells outside the burst are held black.
                        _Param.ColorId = 0;
                    }

                    _LedFrame[_c] = region.LedDynamic.CartoonParam.colors[_Param.ColorId];
                    _c++;
                }
            }

            // 开始展开加载
            if (region.LedDynamic.CartoonParam.Flag == 3)
            {
                // Each row i spreads outward from MidIds in colors[i + 1]. Only two cells per row
                // are written per tick; the rest keep default(Color), all channels zero.
                for (int i = 0; i < region.MatrixX; i++)
                {
                    // The left arm stops at column 0 once Offset reaches MidIds.
                    int _off1 = region.LedDynamic.CartoonParam.MidIds - region.LedDynamic.CartoonParam.Offset > 0
                        ? region.LedDynamic.CartoonParam.Offset
                        : region.LedDynamic.CartoonParam.MidIds;
                    int _off2 = region.LedDynamic.CartoonParam.MidIds + region.LedDynamic.CartoonParam.Offset >=
                                region.MatrixY
                        ? region.MatrixY - 1 - region.LedDynamic.CartoonParam.MidIds
                        : region.LedDynamic.CartoonParam.Offset;
                    _LedFrame[region.MatrixY * i + region.LedDynamic.CartoonParam.MidIds - _off1] =
                        region.LedDynamic.CartoonParam.colors[i + 1];
                    if (region.MatrixY * i + region.LedDynamic.CartoonParam.MidIds + _off2 < _LedFrame.Length)
                    {
                        _LedFrame[region.MatrixY * i + region.LedDynamic.CartoonParam.MidIds + _off2] =
                            region.LedDynamic.CartoonParam.colors[i + 1];
                    }
                }

                // After the spread passes MidIds, every cell is reset to idle and the frame is
                // drawn opaque black.
                if (region.LedDynamic.CartoonParam.Offset > region.LedDynamic.CartoonParam.MidIds)
                {
                    region.LedDynamic.CartoonParam.Flag = 4;
                    int _c = 0;
                    foreach (LedCarParam _Param in region.LedDynamic.LedCarParams)
                    {
                        _Param.Offset = -1;
                        _Param.Flag = -1;
                        _Param.ColorId = 0;
                        _Param.Step = -1;
                        _LedFrame[_c] = region.LedDynamic.CartoonParam.colors[_Param.ColorId];
                        _c++;
                    }
                }

                region.LedDynamic.CartoonParam.Offset++;
            }

            if (region.LedDynamic.CartoonParam.Flag == 4)
            {
                region.LedDynamic.CartoonParam.Offset++;
                // A pause before restarting. With MidIds = 3, phase 3 ends with Offset 5, this
                // call raises it to 6, and the next call reaches 7 and returns to phase 0.
                if (region.LedDynamic.CartoonParam.Offset > region.LedDynamic.CartoonParam.MidIds * 2)
                {
                    region.LedDynamic.CartoonParam.Flag = 0;
                }
            }

            for (int i = 0; i < region.MatrixX; i++)
            {
                for (int j = 0; j < region.MatrixY; j++)
                {
                    region.LedFramMatrix[i, j] = _LedFrame[i * region.MatrixY + j];
                }
            }

            return true;
        }
    }
}
