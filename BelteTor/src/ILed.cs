/*
 * Declares light interfaces: a single-colour light exposes one colour and a level byte array, a
 * multi-colour light a list of colour arrays.
 */
using System.Collections.Generic;
using System.Windows.Media;

namespace BelteTor
{
    /// <summary>
    /// 单色灯光接口
    /// </summary>
	public interface ILedSingle : ILed
    {
        Color LedColor { get; }
        byte[] WaveLevelList { get; }
    }
	///<summary>
	///多色灯光接口
	///</summary>
    public interface ILedMulti : ILed
    {
        List<Color[]> WaveColorTabel { get; }
    }
}
