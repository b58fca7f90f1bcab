/*
 * Packs one macro step, made of a key code, a flag and a delay, into a single 32-bit word held in
 * ComboData. The value constructor packs right away with GetComboData. The parameterless
 * constructor and any later property change leave ComboData as it was until GetComboData or
 * GetComboDataOHID is called again.
 */
using ToolLibrary;

namespace BelteTor
{
    /// <summary>
    /// Hy109宏脚本类
    /// </summary>
    public class HyMacroInfo
    {
        private short _keyCode = 0;

        private byte _keyFlag = 0;

        private short _delayValue = 0;

        private int _comboData = 0;

        #region 构造函数
        /// <summary>
        /// 初始化宏，
        /// </summary>
        /// <param name="keyCode"></param>
        /// <param name="keyFlag"></param>
        /// <param name="delay"></param>
        public HyMacroInfo(byte keyCode, byte keyFlag, short delay)
        {
            this.KeyCode = keyCode;
            this.KeyFlag = keyFlag;
            this.DelayValue = delay;
            GetComboData();
        }
        public HyMacroInfo() { }
        #endregion

        #region 属性
        public short KeyCode
        {
            set { _keyCode = value; }
            get { return _keyCode; }
        }

        public byte KeyFlag
        {
            set { _keyFlag = value; }
            get { return _keyFlag; }
        }
 
        public short DelayValue
        {
            set { _delayValue = value; }
            get { return _delayValue; }
        }

        public int ComboData
        {
            get { return _comboData; }
        }
        #endregion

        #region UI层公共方法

        public void GetComboData()
        {
            // Top nibble holds the flag's low 4 bits, bits 16-27 hold the delay's low 12 bits and
            // the low 16 bits hold the key code; e.g. flag 1, delay 10, key 4 gives 0x100A0004.
            _comboData = ((int)((KeyFlag << 28) & 0xF0000000)) |
                           ((DelayValue << 16) & 0xFFF0000) |
                           (KeyCode & 0xFFFF);
        }

        public void GetComboDataOHID()
        {
            // Alternate layout with the flag's low 2 bits in bits 30-31 and 14 delay bits in bits
            // 16-29; e.g. flag 1, delay 10, key 4 gives 0x400A0004.
            _comboData = ((int)((KeyFlag << 30) & 0xF0000000)) |
                           ((DelayValue << 16) & 0x3FFF0000) |
                           (KeyCode & 0xFFFF);
        }
        #endregion
    }
}
