/*
 * Declares mutable state holders for the software-drawn LED effects, each a small class of public
 * fields read and changed in place. MatrixYParam gathers one holder or one per-cell list per
 * effect, plus shared colour palettes, a 256-entry key table and two counters. The per-cell lists
 * start empty, so InitReactiveParam must run before they are indexed. The (x, y) overload rebuilds
 * them with one fresh entry per grid cell, in cell order. Many holders start Step or Flag at -1
 * and set colours explicitly, so a fresh entry is distinct from a zeroed one.
 */
using System;
using System.Collections.Generic;
using System.Security.AccessControl;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using ToolLibrary;
using UiLibrary;

namespace BelteTor
{
    /// <summary>
    /// LED灯效参数（软件画图时使用）。
    /// </summary>
    public class LedLapParam
    {
        /// <summary>
        /// 第一个灯的索引编号。
        /// </summary>
        public int FirstId;

        /// <summary>
        /// 计数。
        /// </summary>
        public int Count;

        /// <summary>
        /// 颜色。
        /// </summary>
        public Color Colour;
    }
    /// <summary>
    /// Holds the state of one star in the starlit effect. The instances live in
    /// MatrixYParam.StarlitParams, which neither InitReactiveParam overload clears or fills.
    /// </summary>
    public class LedStarlitParam
    {
        public int Step;
        public int Row;
        public int Col;
        public double Interval;
        public double MaxOpacity;
        public double Opacity;
        public Color Colour;

        /// <summary>
        /// Step and Opacity always start at 0. The row, column, interval, maximum opacity and
        /// colour are copied exactly as passed, with no range check.
        /// </summary>
        public LedStarlitParam(int row, int col, double interval, double maxOpacity, Color _color)
        {
            this.Step = 0;
            this.Opacity = 0;
            this.Row = row;
            this.Col = col;
            this.Interval = interval;
            this.MaxOpacity = maxOpacity;
            Colour = _color;
        }
    }
    /// <summary>
    /// 控件动作灯参数。
    /// </summary>
    public class LedReactiveParam
    {
        /// <summary>
        /// 步数：用于控制透明度的变化，范围[0, 255]，单步数值 12，在按下时向后切换，停止按下时向后切换。
        /// </summary>
        public int Step;

        /// <summary>
        /// 拟合到最终渲染时的透明度，范围[0, 1]，用于避免突变。
        /// </summary>
        public double Opacity;

        /// <summary>
        /// 颜色。
        /// </summary>
        public Color Colour;

        /// <summary>
        /// Step starts at -1, one below the documented [0, 255] range, so a fresh entry differs
        /// from one at step 0. Opacity starts at 0 and Colour at opaque black.
        /// </summary>
        public LedReactiveParam()
        {
            this.Step = -1;
            this.Opacity = 0;
            this.Colour = Color.FromRgb(0, 0, 0);
        }
    }
    /// <summary>
    /// 弥漫参数。
    /// </summary>
    public class LedDisffusionParam
    {
        /// <summary>
        /// 标记。
        /// </summary>
        public int Flag;

        /// <summary>
        /// 偏移量。
        /// </summary>
        public int Offset;

        /// <summary>
        /// 颜色索引编号。
        /// </summary>
        public int ColorId;
    }
    /// <summary>
    /// Unlike LedDisffusionParam, this holds an array of per-entry offsets. No constructor sets it,
    /// so IdOffset is null and Idx is 0 until assigned, and IdOffset must be set before it is
    /// indexed.
    /// </summary>
    public class LedDisffusion2Param
    {
        /// <summary>
        /// 标记。
        /// </summary>
        public int Flag;

        public int Idx;

        public int[] IdOffset;
    }
    /// <summary>
    /// 雨滴参数。
    /// </summary>
    public class LedRaindropParam
    {
        /// <summary>
        /// 步数：用于控制透明度的变化，范围[0, 63]，单步数值 4。
        /// </summary>
        public int Step;

        /// <summary>
        /// 标记。
        /// </summary>
        public int Flag;

        /// <summary>
        /// 偏移量：此次会在当前按键灯光的基础上继续向后滴落几行灯。
        /// </summary>
        public int Offset;

        /// <summary>
        /// 颜色索引编号。
        /// </summary>
        public int ColorId;

        /// <summary>
        /// 用于显示时的透明度。
        /// </summary>
        public double Opacity;

        /// <summary>
        /// Only Step gets an explicit start value, -1, which is below its documented [0, 63] range.
        /// Flag, Offset and ColorId default to 0 and Opacity to 0.0. InitReactiveParam(x, y)
        /// creates one of these per grid cell.
        /// </summary>
        public LedRaindropParam()
        {
            this.Step = -1;
        }
    }

    /// <summary>
    /// 彩虹W模式参数。
    /// </summary>
    public class LedRainbowWParam
    {
        /// <summary>
        /// 标记。
        /// </summary>
        public int Flag;

        /// <summary>
        /// 偏移量。
        /// </summary>
        public int Offset = 0;

        /// <summary>
        /// 颜色列表。
        /// </summary>
        public Color[] RandColor;
    }

    /// <summary>
    /// 流光溢彩模式参数。
    /// </summary>
    public class LedLightwaveParam
    {
        /// <summary>
        /// 标记。
        /// </summary>
        public int Flag;

        /// <summary>
        /// 偏移量。
        /// </summary>
        public int Offset = 0;

        /// <summary>
        /// 颜色列表。
        /// </summary>
        public Color[] RandColor;

        /// <summary>
        /// Gives each instance its own copy of LedInterface.RAND_COLOR_ARRAY, sized to that array.
        /// Color is a value type, so changing an entry of RandColor leaves the shared array and
        /// other instances untouched. LedRainbowWParam, by contrast, leaves its RandColor null.
        /// </summary>
        public LedLightwaveParam()
        {
            RandColor = new Color[LedInterface.RAND_COLOR_ARRAY.Length];

            Array.Copy(LedInterface.RAND_COLOR_ARRAY, RandColor, LedInterface.RAND_COLOR_ARRAY.Length);
        }
    }

    /// <summary>
    /// 稳流参数。
    /// </summary>
    public class LedSteadystreamParam
    {
        /// <summary>
        /// 标记。
        /// </summary>
        public int Flag;

        /// <summary>
        /// 偏移量：灯的偏移量（列号）。
        /// </summary>
        public int Offset;

        /// <summary>
        /// 颜色。
        /// </summary>
        public Color Colour;

        /// <summary>
        /// Colour starts as opaque white instead of the all-zero default of Color. Flag and Offset
        /// start at 0.
        /// </summary>
        public LedSteadystreamParam()
        {
            this.Colour = Color.FromRgb(255, 255, 255);
        }
    }

    /// <summary>
    /// 扫描参数。
    /// </summary>
    public class LedScanParam
    {
        /// <summary>
        /// 标记。
        /// </summary>
        public int Flag;

        /// <summary>
        /// index of first band.
        /// </summary>
        public int FirstId;

        /// <summary>
        /// True 右往左。
        /// </summary>
        public bool IsBackward;

        /// <summary>
        /// true 单色，false 多色。
        /// </summary>
        public bool IsSingleColor;

        /// <summary>
        /// 颜色索引偏移值。
        /// </summary>
        public int RandOffset;

        /// <summary>
        /// 单色颜色值。
        /// </summary>
        public Color SingleColor;

        /// <summary>
        /// 颜色值。
        /// </summary>
        public Color[] MultiColours;
    }

    /// <summary>
    /// 烟花参数。
    /// </summary>
    public class LedFireworksParam
    {
        /// <summary>
        /// 标记。
        /// </summary>
        public int Flag = 0;

        /// <summary>
        /// 第一行数组
        /// </summary>
        public int FirstId;

        /// <summary>
        /// true 单色，false 多色。
        /// </summary>
        public bool IsSingleColor;

        /// <summary>
        /// 单色颜色值。
        /// </summary>
        public Color SingleColor;

        /// <summary>
        /// 多色颜色值。
        /// </summary>
        public Color[] MultiColors;

        /// <summary>
        /// 单个发射的灯偏移
        /// </summary>
        public int SendOffset;
        /// <summary>
        /// 用来控制发射方向
        /// </summary>
        public int SendDirection;

        /// <summary>
        /// 爆炸偏移
        /// </summary>
        public int Offset;
        /// <summary>
        /// 爆炸时间
        /// </summary>
        public int timer;

        /// <summary>
        /// 用于表示最大爆炸范围
        /// </summary>
        public int maxOffset;

        /// <summary>
        /// 用于表示最大发射偏移量
        /// </summary>
        public int MaxSendOffset;

        /// <summary>
        /// 用于区分上下烟花
        /// </summary>
        public int FireFlag;

        /// <summary>
        /// 烟花发射移动灯
        /// </summary>
        public int SendId;
        /// <summary>
        /// 烟花点位索引
        /// </summary>
        public int[] FirstIdArray;
        /// <summary>
        /// true双XY面
        /// </summary>
        public bool DoubleY = false;
        /// <summary>
        /// 发射线索引
        /// </summary>
        public int LineId;
        /// <summary>
        /// 烟花爆炸起始等待时间
        /// </summary>
        public int WaitTime;
        /// <summary>
        /// Plain integer X/Y pair nested in LedFireworksParam. Being a struct, it is copied on
        /// assignment, so editing a copy leaves the original unchanged.
        /// </summary>
        public struct MatixPoint
        {
            public int X;
            public int Y;

            public MatixPoint(int x, int y)
            {
                X = x;
                Y = y;
            }
        }
    }

    /// <summary>
    /// 碰撞参数。
    /// </summary>
    public class LedCollisionParam
    {
        /// <summary>
        /// 标记。
        /// </summary>
        public int Flag;

        /// <summary>
        /// 第一行数组
        /// </summary>
        public int FirstId;

        /// <summary>
        /// 起始等待时间
        /// </summary>
        public int WaitTime;

        /// <summary>
        /// true 单色，false 多色。
        /// </summary>
        public bool IsSingleColor;

        /// <summary>
        /// 单色颜色值。
        /// </summary>
        public Color SingleColor;

        /// <summary>
        /// 多色颜色值。
        /// </summary>
        public Color[] MultiColors;

        /// <summary>
        /// 运行偏移
        /// </summary>
        public int RunDirection;

        /// <summary>
        /// This class has no constructor, so OutLineArray and RunLedIds start null and every other
        /// field holds its type's default until assigned.
        /// </summary>
        public int[] OutLineArray;

        public int RunDirectionType;

        public int[] RunLedIds;

        public Color Colour;

        public int Timer;
    }

    /// <summary>
    /// 线手指参数。
    /// </summary>
    public class LedLineFingerParam
    {
        /// <summary>
        /// 颜色Id。
        /// </summary>
        public int ColorId;

        /// <summary>
        /// 偏移量。
        /// </summary>
        public int Offset;

        /// <summary>
        /// 步数：用于控制透明度的变化，范围[0, 255]，单步数值 12，在按下时向后切换，停止按下时向后切换。
        /// </summary>
        public int Step;

        /// <summary>
        /// 标记。
        /// </summary>
        public int Flag;

        /// <summary>
        /// 颜色值。
        /// </summary>
        public Color[] MultiColours = new Color[6];

        /// <summary>
        /// 单色值。
        /// </summary>
        public Color SingleColor;

        /// <summary>
        /// true 单色，false 多色。
        /// </summary>
        public bool IsSingleColor;

        /// <summary>
        /// ColorId starts at 0 while Offset, Step and Flag start at -1. MultiColours is
        /// preallocated with six all-zero colours. SingleColor and IsSingleColor keep their
        /// defaults (all-zero colour, false).
        /// </summary>
        public LedLineFingerParam()
        {
            this.ColorId = 0;
            this.Offset = -1;
            this.Step = -1;
            this.Flag = -1;
        }
    }

    /// <summary>
    /// 全键单点参数。
    /// </summary>
    public class LedSingleLightUpParam
    {
        /// <summary>
        /// 灯光颜色。
        /// </summary>
        public Color Colour;

        /// <summary>
        /// 灯光展示妆台 0 正常 1 幅度增大 -1 逐渐暗下去。
        /// </summary>
        public int Flag;

        /// <summary>
        /// 记录上一个状态。
        /// </summary>
        public int LastFlag;

        /// <summary>
        /// Every field starts neutral: Colour is opaque black, and Flag and LastFlag are 0, the
        /// documented normal state.
        /// </summary>
        public LedSingleLightUpParam()
        {
            this.Colour = Color.FromRgb(0, 0, 0);
            this.Flag = 0;
            this.LastFlag = 0;
        }
    }

    /// <summary>
    /// 卡通参数。
    /// </summary>
    public class LedCartoonParam
    {
        /// <summary>
        /// 中间点。
        /// </summary>
        public int MidIds;

        /// <summary>
        /// 标记。
        /// </summary>
        public int Flag;

        /// <summary>
        /// 颜色索引编号。
        /// </summary>
        public int ColorId;

        /// <summary>
        /// 偏移值。
        /// </summary>
        public int Offset;

        /// <summary>
        /// 颜色列表。
        /// </summary>
        public Color[] colors;

        /// <summary>
        /// AllMidIds starts null, and the constructor does not set SingleColor or IsSingleColor.
        /// </summary>
        public List<int> AllMidIds;
        public Color SingleColor;
        public bool IsSingleColor;

        public LedCartoonParam()
        {
            // The chained assignment runs right to left and leaves Offset, ColorId, Flag and
            // MidIds all at 0. colors gets five all-zero entries.
            this.MidIds = this.Flag = this.ColorId = this.Offset = 0;
            this.colors = new Color[5];
        }
    }

    /// <summary>
    /// 车灯参数。
    /// </summary>
    public class LedCarParam
    {
        /// <summary>
        /// 标记。
        /// </summary>
        public int Flag;

        /// <summary>
        /// 偏移量。
        /// </summary>
        public int Offset;

        /// <summary>
        /// 步数：用于控制透明度的变化，范围[0, 255]，单步数值 12，在按下时向后切换，停止按下时向后切换。
        /// </summary>
        public int Step;

        /// <summary>
        /// 颜色索引编号
        /// </summary>
        public int ColorId;

        /// <summary>
        /// 颜色列表。
        /// </summary>
        public Color[] colors;

        /// <summary>
        /// Offset and Step start at -1 while Flag and ColorId start at 0. colors is left null.
        /// </summary>
        public LedCarParam()
        {
            this.Flag = 0;
            this.Offset = -1;
            this.Step = -1;
            this.ColorId = 0;
        }
    }

    /// <summary>
    /// 贪吃蛇参数。
    /// </summary>
    public class LedSnakeParam
    {
        /// <summary>
        /// 点索引。
        /// </summary>
        public int PointId;

        /// <summary>
        /// 方向索引。
        /// </summary>
        public int DirectionIndex;

        /// <summary>
        /// 方向列表。
        /// </summary>
        public DirectionParam[] Direction;

        /// <summary>
        /// Pairs a direction code with a length. LedSnakeParam.Direction is an array of these, and
        /// the constructor leaves it null.
        /// </summary>
        public struct DirectionParam
        {
            public int Direction;
            public int Length;

            public DirectionParam(int direction, int len)
            {
                Direction = direction;
                Length = len;
            }
        }

        /// <summary>
        /// 长度。
        /// </summary>
        public int Length;

        /// <summary>
        /// 标记。
        /// </summary>
        public int Flag;

        /// <summary>
        /// 头的索引编号。
        /// </summary>
        public int HeadId;

        /// <summary>
        /// 方向。
        /// </summary>
        public int DirectionCurrent;

        /// <summary>
        /// 偏移量。
        /// </summary>
        public int offset;

        /// <summary>
        /// 颜色列表。
        /// </summary>
        public List<Color> ColorList;

        /// <summary>
        /// 点的颜色。
        /// </summary>
        public Color PointColor;

        /// <summary>
        /// 运行灯的索引集。
        /// </summary>
        public List<int> RunIds;
        public Color SingleColor;
        public bool IsSingleColor;

        /// <summary>
        /// A fresh snake is one segment long: Length is 1, HeadId is 0 and RunIds holds only index
        /// 0, so at construction RunIds.Count equals Length. ColorList holds one opaque colour and
        /// DirectionCurrent starts at 3.
        /// </summary>
        public LedSnakeParam()
        {
            this.PointId = 0;
            this.Length = 1;
            this.HeadId = 0;
            this.ColorList = new List<Color>() { Color.FromArgb(255, 32, 48, 0) };
            this.RunIds = new List<int>() { 0 };

            DirectionCurrent = 3;
        }
    }

    /// <summary>
    /// Second snake state holder. It keeps its segment data as int lists, RunIds and RunColors, and
    /// its heading as a single Direction int.
    /// </summary>
    public class LedSnakeParam1
    {
        /// <summary>
        /// 点索引。
        /// </summary>
        public int PointId;

        /// <summary>
        /// 偏移量。
        /// </summary>
        public int Offset;

        /// <summary>
        /// 长度。
        /// </summary>
        public int Length;

        /// <summary>
        /// 运行灯的id
        /// </summary>
        public List<int> RunIds;

        /// <summary>
        /// 标志
        /// </summary>
        public int Flag;

        /// <summary>
        /// 运行灯的颜色
        /// </summary>
        public List<int> RunColors;

        /// <summary>
        /// 蛇头id
        /// </summary>
        public int HeadId;
        /// <summary>
        /// 方向
        /// </summary>
        public int Direction;

        /// <summary>
        /// Starts empty: Length is 0, RunIds and RunColors are empty but not null, Offset, Flag and
        /// HeadId are 0, and Direction starts at 2.
        /// </summary>
        public LedSnakeParam1()
        {
            PointId = 0;
            Offset = 0;
            Length = 0;

            this.RunIds = new List<int>();
            this.RunColors = new List<int>();

            HeadId = 0;
            Flag = 0;

            Direction = 2;
        }
    }

    /// <summary>
    /// 多灯一起闪的参数。
    /// </summary>
    public class LedAllIdsParam
    {
        /// <summary>
        /// 步数：用于控制透明度的变化，范围[0, 255]，单步数值 12，在按下时向后切换，停止按下时向后切换。
        /// </summary>
        public int Step;
        /// <summary>
        /// 标记。
        /// </summary>
        public int Flag;
        /// <summary>
        /// 颜色索引编号。
        /// </summary>
        public int ColorId;
        /// <summary>
        /// 记录所有颜色数量
        /// </summary>
        public int ColorCount;
        /// <summary>
        /// true 一次性渲染所有点亮灯，false 循环渲染单独的点亮灯。
        /// </summary>
        public bool isNextPoint;

        /// <summary>
        /// Step and Flag start at -1 and ColorId at 0. ColorCount and isNextPoint keep their
        /// defaults (0, false).
        /// </summary>
        public LedAllIdsParam()
        {
            this.Step = -1;
            this.Flag = -1;
            this.ColorId = 0;
        }
    }

    /// <summary>
    /// 爱心参数。
    /// </summary>
    public class LedLoveParam
    {
        /// <summary>
        /// 索引集合。
        /// </summary>
        public List<int> Points;

        /// <summary>
        /// 步数：用于控制透明度的变化，范围[0, 255]，单步数值 12，在按下时向后切换，停止按下时向后切换。
        /// </summary>
        public int Step;

        /// <summary>
        /// 标记。
        /// </summary>
        public int Flag;

        /// <summary>
        /// 颜色值。
        /// </summary>
        public Color Colour;

        /// <summary>
        /// 背景颜色值。
        /// </summary>
        public Color BgColour;

        /// <summary>
        /// Points starts as an empty list, not null, so entries can be added at once. Both colours
        /// start opaque black, and Step and Flag start at 0.
        /// </summary>
        public LedLoveParam()
        {
            this.Points = new List<int>();
            this.Step = 0;
            this.Flag = 0;
            this.Colour = Color.FromRgb(0, 0, 0);
            this.BgColour = Color.FromRgb(0, 0, 0);
        }
    }

    /// <summary>
    /// Area-reactive state. InitReactiveParam(x, y) gives each grid cell its own entry, and the
    /// parameterless overload keeps a single entry.
    /// </summary>
    public class LedAreaReactive
    {
        public int Flag;
        public Color Colour;
        public int Step;
        public double Opacity;

        /// <summary>
        /// Flag and Step start at -1. Opacity starts at 100, unlike the 0 used by LedReactiveParam
        /// and LedLoveKeyParam. Colour keeps its all-zero default.
        /// </summary>
        public LedAreaReactive()
        {
            Flag = -1;
            Step = -1;
            Opacity = 100;
        }
    }


    public class LedFluxayParam
    {
        public int DelayTmr;
        public int GradientValue;

        /// <summary>
        /// DelayTmr starts at 0 and GradientValue at 6000.
        /// </summary>
        public LedFluxayParam()
        {
            DelayTmr = 0;
            GradientValue = 6000;
        }
    }



    public class LedHeartBeat
    {
        public List<int> RunIds;
        public List<int> LoveIds;
        public int Step;
        public int Flag;

        /// <summary>
        /// Both id lists start empty and non-null, and Step and Flag start at 0. MatrixYParam holds
        /// one of these, separate from its per-cell LedHeartBeatKeyParam list.
        /// </summary>
        public LedHeartBeat()
        {
            RunIds = new List<int>();
            LoveIds = new List<int>();
            Step = 0;
            Flag = 0;
        }
    }

    public class LedHeartBeatKeyParam
    {
        public Color Colour;
        public int Flag;
        public int Step;

        /// <summary>
        /// Colour starts opaque black, and Flag and Step start at 0.
        /// </summary>
        public LedHeartBeatKeyParam()
        {
            this.Colour = Color.FromRgb(0, 0, 0);
            Flag = 0;
            Step = 0;
        }
    }

    /// <summary>
    /// 爱心参数。
    /// </summary>
    public class LedLoveKeyParam
    {
        /// <summary>
        /// 步数：用于控制透明度的变化，范围[0, 255]，单步数值 12，在按下时向后切换，停止按下时向后切换。
        /// </summary>
        public int Step;

        /// <summary>
        /// 用于显示时的半透明度。
        /// </summary>
        public double Opacity;

        /// <summary>
        /// 颜色值。
        /// </summary>
        public Color Colour;

        /// <summary>
        /// Step starts at -1, below the documented range, with Opacity 0 and Colour opaque black.
        /// These match the start values of LedReactiveParam.
        /// </summary>
        public LedLoveKeyParam()
        {
            this.Step = -1;
            this.Opacity = 0;
            this.Colour = Color.FromRgb(0, 0, 0);
        }
    }

    public class AudioWaveRunParam
    {
        public int StartId;
        public double CurrentRadius;
        public double MaxRadius;

        public Color Color;
        public int Stage;
        public bool[,] LitPixels;
        public int[,] FadeProgress;
        public double Stage2MaxRadius;

        /// <summary>
        /// LitPixels and FadeProgress start as 0-by-0 arrays, not null, so their lengths read 0
        /// until sized arrays replace them. StartId starts at -1, Color at red, and both radii and
        /// Stage at 0.
        /// </summary>
        public AudioWaveRunParam()
        {
            StartId = -1;
            CurrentRadius = 0;
            Color = Colors.Red;
            MaxRadius = 0;
            Stage = 0;
            LitPixels = new bool[0, 0];
            FadeProgress = new int[0, 0];
            Stage2MaxRadius = 0;
        }
    }

    /// <summary>
    /// 矩阵 Y 轴参数。
    /// </summary>
    public class MatrixYParam
    {
        /// <summary>
        /// Ten colours in ARGB order (alpha first), several with alpha below 255. LOOP_COLOR_MAX is
        /// a separate constant, not taken from the array length, so adding or removing an entry
        /// needs matching changes there and in LOOP_COLOR_STEP.
        /// </summary>
        public static readonly Color[] LOOP_COLOR = new Color[]
        {
            Color.FromArgb(239, 255, 16, 16),
            Color.FromArgb(223, 255, 128,  0),
            Color.FromArgb(215, 239, 255,  0),
            Color.FromArgb(215, 223, 255,  0),

            Color.FromArgb(207,   0, 255,  0),
            Color.FromArgb(207,   0, 255,  0),
            Color.FromArgb(223,   0, 255, 255),
            Color.FromArgb(255,  24,  88, 255),

            Color.FromArgb(255, 192,  56, 255),
            Color.FromArgb(255, 255,  24, 255),
        };

        /// <summary>
        /// Number of entries in LOOP_COLOR (and LOOP_COLOR_STEP).
        /// </summary>
        public const int LOOP_COLOR_MAX = 10;

        /// <summary>
        /// One integer per LOOP_COLOR entry, ten values, in the same order as the colours.
        /// </summary>
        public static readonly int[] LOOP_COLOR_STEP = new int[]
        {
            17, 15, 10, 10,

            10, 5, 17, 20,
            34, 10,
        };

        /// <summary>
        /// Six colours, all given with alpha 255.
        /// </summary>
        public static readonly Color[] DIFFUSION_COLOR = new Color[]
        {
            Color.FromArgb(255, 255,   0, 0),
            Color.FromArgb(255, 255, 64, 0),
            Color.FromArgb(255, 239, 255,  0),

            Color.FromArgb(255,   0, 255,  0),
            Color.FromArgb(255,   0, 255, 255),
            Color.FromArgb(255,  24,  88, 255),
        };

        /// <summary>
        /// Twenty-eight colours built with FromRgb, which sets alpha to 255.
        /// </summary>
        public static readonly Color[] RAINDROP_COLOR = new Color[]
        {
            Color.FromRgb(255, 0, 0),
            Color.FromRgb(255, 80, 0),
            Color.FromRgb(255, 160, 0),
            Color.FromRgb(255, 255, 0),
            Color.FromRgb(255, 0, 80),
            Color.FromRgb(255, 0, 160),
            Color.FromRgb(255, 0, 255),
            Color.FromRgb(0, 255, 255),
            Color.FromRgb(0, 255, 160),
            Color.FromRgb(0, 255, 80),
            Color.FromRgb(80, 255, 0),
            Color.FromRgb(160, 255, 0),
            Color.FromRgb(80, 0, 255),
            Color.FromRgb(160, 0, 255),
            Color.FromRgb(0, 80, 255),
            Color.FromRgb(0, 160, 255),
            Color.FromRgb(80, 160, 255),
            Color.FromRgb(160, 80, 255),
            Color.FromRgb(80, 255, 160),
            Color.FromRgb(160, 255, 80),
            Color.FromRgb(255, 160, 80),
            Color.FromRgb(255, 80, 160),
            Color.FromRgb(80, 160, 0),
            Color.FromRgb(160, 80, 0),
            Color.FromRgb(80, 0, 160),
            Color.FromRgb(160, 0, 80),
            Color.FromRgb(0, 160, 80),
            Color.FromRgb(0, 80, 160),
        };

        /// <summary>
        /// Thirty-six opaque colours. Consecutive entries change one channel by at most 40,
        /// stepping from red through yellow, green, cyan and blue toward magenta.
        /// </summary>
        public static readonly Color[] SIDEAUDIO_COLOR = new Color[]
       {
            Color.FromRgb(255, 0, 0),
            Color.FromRgb(255, 40, 0),
            Color.FromRgb(255,80, 0),
            Color.FromRgb(255,120, 0),
            Color.FromRgb(255, 160, 0),
            Color.FromRgb(255, 200, 0),
            Color.FromRgb(255, 240, 0),
            Color.FromRgb(255, 255, 0),
            Color.FromRgb(200, 255, 0),
            Color.FromRgb(160, 255, 0),
            Color.FromRgb(120, 255, 0),
            Color.FromRgb(80, 255, 0),
            Color.FromRgb(40, 255, 0),
            Color.FromRgb(0, 255, 0),
            Color.FromRgb(0, 255, 40),
            Color.FromRgb(0, 255, 80),
            Color.FromRgb(0, 255, 120),
            Color.FromRgb(0, 255, 160),
            Color.FromRgb(0, 255, 200),
            Color.FromRgb(0, 255, 240),
            Color.FromRgb(0, 255, 255),
            Color.FromRgb(0, 200, 255),
            Color.FromRgb(0, 160, 255),
            Color.FromRgb(0, 120, 255),
            Color.FromRgb(0, 80, 255),
            Color.FromRgb(0, 40, 255),
            Color.FromRgb(0, 0, 255),
            Color.FromRgb(40, 0, 255),
            Color.FromRgb(80, 0, 255),
            Color.FromRgb(120, 0, 255),
            Color.FromRgb(160, 0, 255),
            Color.FromRgb(200, 0, 255),
            Color.FromRgb(240, 0, 255),
            Color.FromRgb(255, 0, 240),
            Color.FromRgb(255, 0, 200),
            Color.FromRgb(255, 0, 160),
        };

        /// <summary>
        /// Ten opaque colours, the first being black.
        /// </summary>
        public static readonly Color[] FINGER_COLOR = new Color[]
        {
            Color.FromArgb(255,   0,   0,   0),
            Color.FromArgb(255, 255,   0,   0),
            Color.FromArgb(255, 255, 128,   0),
            Color.FromArgb(255, 255,   0, 255),
            Color.FromArgb(255, 255, 128, 128),
            Color.FromArgb(255,   0, 255, 255),
            Color.FromArgb(255,   0, 255, 128),
            Color.FromArgb(255,   0, 255,   0),
            Color.FromArgb(255,   0, 128, 255),
            Color.FromArgb(255,   0,   0, 255),
        };

        /// <summary>
        /// These three holders are created with the object. The other single-effect fields start
        /// null and must be assigned before use. Most List fields start empty and are filled by
        /// InitReactiveParam.
        /// </summary>
        public LedRainbowWParam RainbowWParam = new LedRainbowWParam();
        public LedLightwaveParam LightWaveParam = new LedLightwaveParam();
        public LedSteadystreamParam SteadystreamParam = new LedSteadystreamParam();
        public LedLapParam LapParam;
        public LedStaticParam StaticParam;
        public LedBreathingParam BreathingParam;
        public LedWaveParam WaveParam;
        /// <summary>
        /// WaterfallParam reuses the LedWaveParam type.
        /// </summary>
        public LedWaveParam WaterfallParam;
        public LedNeonParam NeonParam;
        public LedRunninglightParam RuninglightParam;
        /// <summary>
        /// After InitReactiveParam(x, y) this holds one entry per grid cell, indexed by cell
        /// number. The parameterless overload cuts it to a single entry.
        /// </summary>
        public List<LedReactiveParam> ReactiveParams = new List<LedReactiveParam>();
        public List<LedRaindropParam> RaindropParams = new List<LedRaindropParam>();

        /// <summary>
        /// 弥漫.
        /// </summary>
        public LedDisffusionParam DiffusionParam;
        public LedDisffusion2Param Diffusion2Param;
        /// <summary>
        /// Neither InitReactiveParam overload clears or fills this list.
        /// </summary>
        public List<LedStarlitParam> StarlitParams = new List<LedStarlitParam>();
        public LedAudioVisualizerParam AudiovisualizerParam;

        /// <summary>
        /// 扫描参数。
        /// </summary>
        public LedScanParam ScanParam;

        public LedFireworksParam FireworksParam;
        public LedCollisionParam CollisionParam;
        public LedLineFingerParam LineFingerParam;
        /// <summary>
        /// LineFingerParam is a single holder, while LineFingerParams is the per-cell list rebuilt
        /// by InitReactiveParam(x, y).
        /// </summary>
        public List<LedLineFingerParam> LineFingerParams = new List<LedLineFingerParam>();

        public List<LedSingleLightUpParam> singleLightUpParams = new List<LedSingleLightUpParam>();

        public LedCartoonParam CartoonParam;
        public LedSnakeParam SnakeParam;

        public LedSnakeParam1 SnakeParam1;

        public List<LedCarParam> LedCarParams = new List<LedCarParam>();

        public List<LedAllIdsParam> LedAllIdsParams = new List<LedAllIdsParam>();
        public LedLoveParam LoveParam;
        public List<LedLoveKeyParam> LedLoveKeyParams = new List<LedLoveKeyParam>();
        public List<LedAreaReactive> AreaReactiveParams = new List<LedAreaReactive>();
        /// <summary>
        /// A single holder, separate from the per-cell AreaReactiveParams list.
        /// </summary>
        public LedAreaReactive AreaReactive;
        public LedFluxayParam FluxayParam;
        public LedHeartBeat HeartBeatParam;
        public List<LedHeartBeatKeyParam> LedHeartBeatParams = new List<LedHeartBeatKeyParam>();
        /// <summary>
        /// InitReactiveParam(x, y) clears this and leaves it empty. The parameterless overload
        /// refills it with one entry.
        /// </summary>
        public List<AudioWaveRunParam> AudioWaveKeys = new List<AudioWaveRunParam>();

        /// <summary>
        /// 时间计数。
        /// </summary>
        public int TimeCount;

        public int LedTimer;

        /// <summary>
        /// One byte per possible byte value, 0 to 255, so any byte is a valid index.
        /// </summary>
        public byte[] KeyDown = new byte[256];

        /// <summary>
        /// 初始化控件动作灯的参数。
        /// </summary>
        /// <param name="x">控件 X 轴的数量.</param>
        /// <param name="y">控件 Y 轴的数量.</param>
        public void InitReactiveParam(int x, int y)
        {
            // All ten lists are cleared first, so repeated calls replace entries instead of
            // appending.
            this.ReactiveParams.Clear();
            this.LineFingerParams.Clear();
            this.singleLightUpParams.Clear();
            this.LedCarParams.Clear();
            this.LedAllIdsParams.Clear();
            this.LedLoveKeyParams.Clear();
            this.AreaReactiveParams.Clear();
            this.LedHeartBeatParams.Clear();
            this.RaindropParams.Clear();
            this.AudioWaveKeys.Clear();
            // Adds x*y fresh entries to nine lists, so entry i of each belongs to cell i. For
            // example, x=4 and y=6 gives 24 entries in each. AudioWaveKeys gets none, and an x*y
            // of zero or less leaves every list empty.
            for (int i = 0; i < x * y; i++)
            {
                this.ReactiveParams.Add(new LedReactiveParam());
                this.LineFingerParams.Add(new LedLineFingerParam());
                this.singleLightUpParams.Add(new LedSingleLightUpParam());
                this.LedCarParams.Add(new LedCarParam());
                this.LedAllIdsParams.Add(new LedAllIdsParam());
                this.LedLoveKeyParams.Add(new LedLoveKeyParam());
                this.AreaReactiveParams.Add(new LedAreaReactive());
                this.LedHeartBeatParams.Add(new LedHeartBeatKeyParam());
                this.RaindropParams.Add(new LedRaindropParam());
            }
        }

        /// <summary>
        /// 初始化控件动作灯的参数。
        /// </summary>
        public void InitReactiveParam()
        {
            // Resets only ReactiveParams, AreaReactiveParams and AudioWaveKeys, each to exactly
            // one fresh entry. The other per-cell lists keep whatever an earlier call left in
            // them.
            this.ReactiveParams.Clear();
            this.AreaReactiveParams.Clear();

            this.ReactiveParams.Add(new LedReactiveParam());
            this.AreaReactiveParams.Add(new LedAreaReactive());

            this.AudioWaveKeys.Clear();
            this.AudioWaveKeys.Add(new AudioWaveRunParam());
        }
    }
}
