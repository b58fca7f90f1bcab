/*
 * Holds one macro as an id, a name and an ordered list of items, each pairing a key id with
 * unsigned 16-bit delays before and after it. It is a plain serializable container with no logic.
 */
using System;
using System.Collections.Generic;

namespace BelteTor
{
    #region 宏数据的数据结构

    [Serializable]
    public class LdFwMarco
    {
        #region 数据结构
        public class LdMacroItem
        {
            public LdMacroItem(int id, int keyId, UInt16 preDelay = 0, UInt16 postDelay = 0)
            {
                ID = id;
                KeyId = keyId;
                PreDelay = preDelay;
                PostDelay = postDelay;
            }
            public int ID;
            public int KeyId;
            public UInt16 PreDelay;
            public UInt16 PostDelay;
        }
        #endregion

        #region 公开接口
        public LdFwMarco()
        {
            // The list starts empty so callers can add items without a null check; the setter can
            // still replace it.
            MacroItems = new List<LdMacroItem>();
        }

        public Int16 MacroId
        {
            set { _macroId = value; }
            get { return _macroId; }
        }

        public List<LdMacroItem> MacroItems
        {
            set { _macroItems = value; }
            get { return _macroItems; }
        }

        public string Name
        {
            set { _name = value; }
            get { return _name; }
        }
        #endregion

        #region 私有变量
        private Int16 _macroId = 0;
        private List<LdMacroItem> _macroItems;
        private string _name = null;
        #endregion
    }
    #endregion
}
