/*
 * Defines serializable keyboard profile data: a key-function profile with extra Mac-layer button
 * lists, a holder for raw per-key data, per-key travel settings, and a travel profile that builds
 * game presets. GetGameProfile holds the main logic. It picks a fixed KeyTravelParam table by
 * profile type. It then rescales every entry's press and release travel in place according to
 * RTType, and derives InitTrigger for trigger-type 0x01 keys. Reset returns a travel profile to
 * the Normal type with no entries.
 */
using System;
using System.Collections.Generic;

namespace BelteTor
{
    [Serializable]
    public class HyOHIDKeyboardProfile : TgLedKeyboardProfile
    {
        /// <summary>
        /// Read by GetDefaultKeyButtonParam when Mac mode is requested; serialized under the
        /// element name given here rather than the field name.
        /// </summary>
        [System.Xml.Serialization.XmlElement("MacKeyFunctionParameters")]
        public List<ProfileKeyButtonParam> MacButtonsParam = new List<ProfileKeyButtonParam>();

        [System.Xml.Serialization.XmlElement("MacFnLayerFunctionParameters")]
        public List<ProfileKeyButtonParam> MacFnButtonsParam = new List<ProfileKeyButtonParam>();

        public HyOHIDKeyboardProfile() : base()
        {

        }

        public HyOHIDKeyboardProfile(System.Reflection.Assembly assembly)
            : base(assembly)
        {

        }
        public HyOHIDKeyboardProfile(int id, byte profileId, string name, bool isOnBoard)
            : base(id, profileId, name, isOnBoard)
        {

        }
        public HyOHIDKeyboardProfile(ProfileBase profile):base()
        {
            Copy(profile);
        }

        /// <summary>
        /// Returns the list element itself, not a copy, so changes to the result change the
        /// profile. In Mac mode an id outside MacButtonsParam's range throws
        /// ArgumentOutOfRangeException from the List indexer.
        /// </summary>
        public override ProfileKeyButtonParam GetDefaultKeyButtonParam(int id, bool isMacMode)
        {
            ProfileKeyButtonParam buttonParam;
            if (isMacMode==true)
            {
                buttonParam = MacButtonsParam[id];
            }
            else
            {
                buttonParam = ButtonsParam[id];
            }
            return buttonParam;
        }

        public override void SetWinMacStatus()
        {
        }
    }

    [Serializable]
    public class KeyTravelInfo
    {
        public byte KeyIndex;
        public byte KeyFunctionIndex;
        public byte[] KeyData;
        /// <summary>
        /// Keeps the caller's array reference, so later changes to that array show through KeyData.
        /// </summary>
        public KeyTravelInfo(byte keyId, byte functionId, byte[] data)
        {
            KeyIndex = keyId; KeyFunctionIndex = functionId; KeyData = data;
        }
    }

    [Serializable]
    [System.Xml.Serialization.XmlInclude(typeof(KeyTravelParam))]
    public class KeyTravelParam
    {
        /// <summary>
        /// Travel values are raw table units until GetGameProfile rescales them. GetGameProfile
        /// derives InitTrigger only for TriggerType 0x01; other types keep the value given to the
        /// constructor.
        /// </summary>
        public byte KeyId;
        public byte PressTravel;
        public byte ReleaseTravel;
        public byte TriggerType;
        public byte InitTrigger;
        /// <summary>
        /// Needed by XML serialization, which creates the object empty and then sets the public
        /// fields.
        /// </summary>
        public KeyTravelParam()
        {
        }
        /// <summary>
        /// The argument order is key, trigger type, press, release, which differs from the field
        /// order; the preset tables below depend on this order.
        /// </summary>
        public KeyTravelParam(byte keyId, byte triggerType, byte pressTravel, byte releaseTravel, byte initTrigger = 0)
        {
            KeyId = keyId;
            PressTravel = pressTravel;
            ReleaseTravel = releaseTravel;
            TriggerType = triggerType;
            InitTrigger = initTrigger;
        }
    }

    [Serializable]
    [System.Xml.Serialization.XmlInclude(typeof(ProfileType))]
    public class HyOHIDTravelProfile
    {
        [System.Xml.Serialization.XmlElement("GmType")]
        public ProfileType GmType;
        [System.Xml.Serialization.XmlElement("KeyTravelParams")]
        public List<KeyTravelParam> KeyTravelParams = new List<KeyTravelParam>();
        /// <summary>
        /// GetGameProfile never sets this, so a generated preset carries 0 here.
        /// </summary>
        public byte GlobalTravel = 0;

        /// <summary>
        /// Builds a fresh profile and neither reads nor changes this instance's fields. A type with
        /// no table below keeps an empty list, so the loop does nothing and only GmType is set.
        /// </summary>
        public HyOHIDTravelProfile GetGameProfile(ProfileType type,byte RTType)
        {
            HyOHIDTravelProfile gameProfile = new HyOHIDTravelProfile();
            gameProfile.GmType = type; 
            if (type == ProfileType.Game_WLDL)
            {
                // In every table W, A, S and D use trigger type 0x01 and all other keys use type
                // 2. Values are raw units before the scaling loop, e.g. 5 * 2 = 10.
                gameProfile.KeyTravelParams = new List<KeyTravelParam>() {
               // key      type   press       release
                new KeyTravelParam(26, 0x01, 5, 5),   //w
                new KeyTravelParam(4, 0x01, 5, 5),   //a
                new KeyTravelParam(22, 0x01, 5, 5),   //s
                new KeyTravelParam(7, 0x01, 5, 5),   //d
                new KeyTravelParam(30, 2, 5 * 2, 5 * 2),// 1
                new KeyTravelParam(31, 2, 5 * 2, 5 * 2),// 2
                new KeyTravelParam(32, 2, 5 * 2, 5 * 2),// 3
                new KeyTravelParam(33, 2, 5 * 2, 5 * 2),// 4
                new KeyTravelParam(20, 2, 5 * 2, 5 * 2),// Q
                new KeyTravelParam(8, 2, 5 * 2, 5 * 2),// E
                new KeyTravelParam(10, 2, 5 * 2, 5 * 2),// G
                new KeyTravelParam(225, 2, 5 * 2, 5 * 2),// lshift
                new KeyTravelParam(227, 2, 3*5*2, 3*5*2),// lwin
                new KeyTravelParam(44, 2, 5 * 2, 5 * 2),// space
                new KeyTravelParam(27, 2, 5 * 2, 5 * 2),// x
                new KeyTravelParam(6, 2, 5 * 2, 5 * 2),// c
                new KeyTravelParam(224, 2, 5 * 2, 5 * 2),// lctrl
                };
            }
            else if (type == ProfileType.Game_WLLT_BASIC)
            {
                // Besides WASD this table has only the two Ctrl keys and Lwin. Lwin uses 7*5 = 35,
                // the largest raw value in any table.
                gameProfile.KeyTravelParams = new List<KeyTravelParam>() {
               // key      type   press       release
                new KeyTravelParam(26, 0x01, 5, 5),   //w
                new KeyTravelParam(4, 0x01, 5, 5),   //a
                new KeyTravelParam(22, 0x01, 5, 5),   //s
                new KeyTravelParam(7, 0x01, 5, 5),   //d
                new KeyTravelParam(224, 2, 5 * 2, 5 * 2),// lctrl
                new KeyTravelParam(228, 2, 5 * 2, 5 * 2),// rctrl
                new KeyTravelParam(227, 2, 7*5, 7*5)     // Lwin
                };
            }
            else if (type == ProfileType.Game_CSGO_BASIC)
            {
                // Same keys as the WLLT basic table plus key 33, but WASD use 8 instead of 5. That
                // gives 40 with InitTrigger 20 in the RT branch, or 80 with InitTrigger 40 in the
                // DKS branch.
                gameProfile.KeyTravelParams = new List<KeyTravelParam>() {
               // key      type   press       release
                new KeyTravelParam(26, 0x01, 8, 8),   //w
                new KeyTravelParam(4, 0x01, 8, 8),   //a
                new KeyTravelParam(22, 0x01, 8, 8),   //s
                new KeyTravelParam(7, 0x01, 8, 8),   //d
                new KeyTravelParam(224, 2, 5 * 2, 5 * 2),// lctrl
                new KeyTravelParam(228, 2, 5 * 2, 5 * 2),// rctrl
                new KeyTravelParam(227, 2, 7*5, 7*5),     // Lwin
                new KeyTravelParam(33, 2, 5 * 2, 5 * 2),    // 4
                };
            }
            else if (type == ProfileType.Game_CSGO)
            {
                // Keys 4 and 5 use 4*2 while the other digits use 6*2.
                gameProfile.KeyTravelParams = new List<KeyTravelParam>() {
               // key      type   press       release
                new KeyTravelParam(26, 0x01, 5, 5),   //w
                new KeyTravelParam(4, 0x01, 5, 5),   //a
                new KeyTravelParam(22, 0x01, 5, 5),   //s
                new KeyTravelParam(7, 0x01, 5, 5),   //d
                new KeyTravelParam(30, 2, 6*2, 6*2),// 1
                new KeyTravelParam(31, 2, 6*2, 6*2),// 2
                new KeyTravelParam(32, 2, 6*2, 6*2),// 3
                new KeyTravelParam(33, 2, 4*2, 4*2),// 4
                new KeyTravelParam(34, 2, 4*2, 4*2),// 5
                new KeyTravelParam(35, 2, 6*2, 6*2),// 6
                new KeyTravelParam(36, 2, 6*2, 6*2),// 7
                new KeyTravelParam(37, 2, 6*2, 6*2),// 8
                new KeyTravelParam(38, 2, 6*2, 6*2),// 9
                new KeyTravelParam(39, 2, 6*2, 6*2),// 0
                new KeyTravelParam(20, 2, 5 * 2, 5 * 2),// Q
                new KeyTravelParam(8, 2, 5 * 2, 5 * 2),// E
                new KeyTravelParam(21, 2, 5 * 2, 5 * 2),// R
                new KeyTravelParam(10, 2, 5 * 2, 5 * 2),// G
                new KeyTravelParam(225, 2, 5 * 2, 5 * 2),// lshift
                new KeyTravelParam(227, 2, 3*5*2, 3*5*2),// lwin
                new KeyTravelParam(44, 2, 6*2, 6*2),// space
                new KeyTravelParam(27, 2, 5 * 2, 5 * 2),// x
                new KeyTravelParam(224, 2, 5 * 2, 5 * 2),// lctrl
                };
            }
            else if (type == ProfileType.Game_APEX)
            {
                // Key c is the one entry here kept at 5 rather than 5 * 2, so it scales to 25
                // instead of 50 in either branch.
                gameProfile.KeyTravelParams = new List<KeyTravelParam>() {
               // key      type   press       release
                new KeyTravelParam(26, 0x01, 5, 5),   //w
                new KeyTravelParam(4, 0x01, 5, 5),   //a
                new KeyTravelParam(22, 0x01, 5, 5),   //s
                new KeyTravelParam(7, 0x01, 5, 5),   //d
                new KeyTravelParam(30, 2, 6*2, 6*2),// 1
                new KeyTravelParam(31, 2, 6*2, 6*2),// 2
                new KeyTravelParam(32, 2, 6*2, 6*2),// 3
                new KeyTravelParam(33, 2, 4*2, 4*2),// 4
                new KeyTravelParam(43, 2, 5 * 2, 5 * 2),// tab

                new KeyTravelParam(20, 2, 5 * 2, 5 * 2),// Q
                new KeyTravelParam(8, 2, 5 * 2, 5 * 2),// E
                new KeyTravelParam(21, 2, 5 * 2, 5 * 2),// R
                new KeyTravelParam(28, 2, 5 * 2, 5 * 2),// Y
                new KeyTravelParam(9, 2, 5 * 2, 5 * 2),// F
                new KeyTravelParam(10, 2, 5 * 2, 5 * 2),// G
                new KeyTravelParam(11, 2, 5 * 2, 5 * 2),// H
                new KeyTravelParam(225, 2, 5 * 2, 5 * 2),// lshift
                new KeyTravelParam(29, 2, 5 * 2, 5 * 2),// z
                new KeyTravelParam(27, 2, 5 * 2, 5 * 2),// x
                new KeyTravelParam(6, 2, 5, 5),// c
                new KeyTravelParam(25, 2, 5 * 2, 5 * 2),// v
                new KeyTravelParam(16, 2, 5 * 2, 5 * 2),// m
                new KeyTravelParam(224, 2, 5 * 2, 5 * 2),// lctrl
                new KeyTravelParam(227, 2, 3*5*2, 3*5*2),// lwin
                new KeyTravelParam(44, 2, 4*2, 4*2),// space
                };
            }
            else if (type == ProfileType.Game_Rainbow)
            {
                gameProfile.KeyTravelParams = new List<KeyTravelParam>() {
               // key      type   press       release
                new KeyTravelParam(26, 0x01, 5, 5),   //w
                new KeyTravelParam(4, 0x01, 5, 5),   //a
                new KeyTravelParam(22, 0x01, 5, 5),   //s
                new KeyTravelParam(7, 0x01, 5, 5),   //d
                new KeyTravelParam(30, 2, 6*2, 6*2),// 1
                new KeyTravelParam(31, 2, 6*2, 6*2),// 2
                new KeyTravelParam(32, 2, 4*2, 4*2),// 3
                new KeyTravelParam(34, 2, 6*2, 6*2),// 5
                new KeyTravelParam(35, 2, 6*2, 6*2),// 6

                new KeyTravelParam(20, 2, 5 * 2, 5 * 2),// Q
                new KeyTravelParam(8, 2, 5 * 2, 5 * 2),// E
                new KeyTravelParam(21, 2, 5 * 2, 5 * 2),// R
                new KeyTravelParam(9, 2, 5 * 2, 5 * 2),// F
                new KeyTravelParam(10, 2, 5 * 2, 5 * 2),// G
                new KeyTravelParam(225, 2, 5 * 2, 5 * 2),// lshift
                new KeyTravelParam(6, 2, 5 * 2, 5 * 2),// c
                new KeyTravelParam(25, 2, 5 * 2, 5 * 2),// v
                new KeyTravelParam(224, 2, 5 * 2, 5 * 2),// lctrl
                new KeyTravelParam(227, 2, 3*5*2, 3*5*2),// lwin
                new KeyTravelParam(226, 2, 5 * 2, 5 * 2),// lalt
                new KeyTravelParam(44, 2, 6*2, 6*2),// space
                };
            }

            // Entries are rescaled in place. That works here only because each table was just
            // created in this call; running the loop again on the same list would scale it twice.
            foreach (var item in gameProfile.KeyTravelParams)
            {
                // RTType 0 multiplies both travels of every key by 5 by dividing by 0.2, and the
                // byte cast truncates; e.g. 5 becomes 25 and 30 becomes 150. Type 0x01 keys then
                // get InitTrigger as half the scaled press by integer division, so 25 gives 12.
                if (RTType == 0) //RT
                {
                    item.PressTravel = (byte)(item.PressTravel / 0.2);
                    item.ReleaseTravel = (byte)(item.ReleaseTravel / 0.2);
                    if(item.TriggerType==0x01)
                        item.InitTrigger = (byte)(item.PressTravel / 2);
                }
                else//DKS
                {
                    // Any nonzero RTType lands here. Type 0x01 keys are multiplied by 10 and get
                    // InitTrigger as half the result, e.g. 5 becomes 50 with InitTrigger 25. Other
                    // keys are multiplied by 5 and keep InitTrigger 0.
                    if (item.TriggerType == 0x01)
                    {
                        item.PressTravel = (byte)(item.PressTravel / 0.1);
                        item.ReleaseTravel = (byte)(item.ReleaseTravel / 0.1);
                        item.InitTrigger = (byte)(item.PressTravel / 2);
                    }
                    else
                    {
                        // The largest type-2 raw value, 35, scales to 175, and the largest
                        // type-0x01 value, 8, scales to 80, so every result fits in a byte.
                        item.PressTravel = (byte)(item.PressTravel / 0.2);
                        item.ReleaseTravel = (byte)(item.ReleaseTravel / 0.2);
                    }
                }
            }
            return gameProfile;
        }
        public void GetKeyParamValueParam()
        {

        }

        /// <summary>
        /// Assigns a new empty list rather than clearing the old one, so a caller still holding the
        /// previous KeyTravelParams list keeps its entries.
        /// </summary>
        public void Reset()
        {
            GmType = ProfileType.Normal;
            KeyTravelParams = new List<KeyTravelParam>();
            GlobalTravel = 0;
        }
    }
}
