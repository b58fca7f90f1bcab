/*
 * Builds a snake-order list of LED indices for a running-light effect on an x-by-y grid. The list
 * is stored in Ids, next to the effect's flag, start index, count and colour.
 */
using System.Collections.Generic;
using System.Windows.Media;

namespace BelteTor
{
    /// <summary>
    /// 跑马灯参数。
    /// </summary>
    public class LedRunninglightParam
    {
        /// <summary>
        /// 标记。
        /// </summary>
        public int Flag;

        /// <summary>
        /// 第一个灯的索引编号
        /// </summary>
        public int FirstId;

        /// <summary>
        /// 计数
        /// </summary>
        public int Count;

        /// <summary>
        /// 颜色
        /// </summary>
        public Color Colour;

        /// <summary>
        /// 运行灯的id集合
        /// </summary>
        public List<int> Ids;

        /// <summary>
        /// Even rows run forward and odd rows run backward, because (i+1)*y-1 is the last index of
        /// row i. For example, x=2 and y=3 gives Ids 0,1,2,5,4,3. If x or y is zero, Ids stays
        /// empty.
        /// </summary>
        public LedRunninglightParam(int x, int y)
        {
            this.Ids = new List<int>(x * y);

            for (int i = 0; i < x; i++)
            {
                if (i % 2 == 0)
                {
                    for (int j = 0; j < y; j++)
                    {
                        this.Ids.Add(i * y + j);
                    }
                }
                else
                {
                    for (int j = 0; j < y; j++)
                    {
                        this.Ids.Add((i + 1) * y - j - 1);
                    }
                }
            }
        }
    }
}
