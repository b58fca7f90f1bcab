/*
 * Extends the LED keyboard profile with two XML-serialized lists of Mac-mode key parameters and
 * returns a key's default parameter from the Mac or the standard list, depending on the mode.
 * Constructors forward to the base profile or copy an existing one.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml.Serialization;

namespace BelteTor
{
    [Serializable]
    public class HyKeyboardProfile : TgLedKeyboardProfile
    {
        #region XML序列化字段
        [XmlElement("MacKeyFunctionParameters")]
        //Mac模式按键参数
        public List<ProfileKeyButtonParam> MacButtonsParam = new List<ProfileKeyButtonParam>();

        [XmlElement("MacFnLayerFunctionParameters")]
        //Mac模式FN层按键参数
        public List<ProfileKeyButtonParam> MacFnButtonsParam = new List<ProfileKeyButtonParam>();
        #endregion

        #region 构造函数
        public HyKeyboardProfile()
            : base() { }
        public HyKeyboardProfile(Assembly assembly)
            : base(assembly) { }
        public HyKeyboardProfile(int id, byte profileId, string name, bool isOnBoard)
            : base(id, profileId, name, isOnBoard) { }
        public HyKeyboardProfile(ProfileBase profile)
        {
            this.Copy(profile);
        }
        #endregion

        #region 重写
        // 获取相应模式下按键默认参数
        public override ProfileKeyButtonParam GetDefaultKeyButtonParam(int id, bool isMacMode)
        {
            // The id is a list index into MacButtonsParam or ButtonsParam; the Mac lists start
            // empty, so an id outside the chosen list throws.
            ProfileKeyButtonParam param;
            if (isMacMode)
            {
                param = this.MacButtonsParam[id];
            }
            else
            {
                param = this.ButtonsParam[id];
            }
            return param;
        }

        /// <summary>
        /// Overrides the base behaviour with an empty body, so a call on this profile changes
        /// nothing.
        /// </summary>
        public override void SetWinMacStatus()
        {
        }
        #endregion
    }
}
