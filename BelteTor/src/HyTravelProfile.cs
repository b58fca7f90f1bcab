/*
 * Holds key travel settings for one game profile type: a set of quick-travel keys with press,
 * release and initial travels, a global travel, and per-key travels. GetGameProfile builds a fresh
 * preset for a given ProfileType. Per-key travels are edited in a dictionary that XML
 * serialization skips, so they are stored as two parallel lists of keys and travels matched by
 * index. GetKeyParamValueParam copies the dictionary into those lists, and Reset clears the type
 * and the lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;

namespace BelteTor
{
    [Serializable]
    [XmlInclude(typeof(ProfileType))]
    public class HyTravelProfile
    {
        [XmlElement("GmType")]
        public ProfileType GmType;
        /// <summary>
        /// Ignored by XML serialization, so after loading it is empty even when the saved lists
        /// hold entries; the lists are what persist.
        /// </summary>
        [NonSerialized]
        [XmlIgnore]
        public Dictionary<byte, byte> SingleTravelDict = new Dictionary<byte, byte>();
        /// <summary>
        /// Parallel to SingleTravels: the key at index i has the travel at index i, so both lists
        /// must keep the same length and order.
        /// </summary>
        public List<byte> SingleTravelKeys = new List<byte>();
        public List<byte> SingleTravels = new List<byte>();//单键程

        public List<byte> QuickTravelList = new List<byte>();//快速键程列表

        public byte QuickTPressedTravel;//按下快速键程
        public byte QuickTReleaseTravel;//弹起快速键程
        public byte QuickInitTravel;//初始快速键程
        public byte GlobalTravel;//全局键程

        /// <summary>
        /// Ignores the current instance and returns a new profile; a type with no matching branch
        /// yields empty lists and all travels zero.
        /// </summary>
        public HyTravelProfile GetGameProfile(ProfileType type)
        {
            var profile = new HyTravelProfile();
            if (type == ProfileType.Game_WLDL)
            {
                profile.QuickTravelList = new List<byte>() { 0x1A, 0x04, 0x16, 0x07 };//WASD
                profile.SingleTravelDict = new Dictionary<byte, byte>()
                {
                    { 0x1E,10 },//1
                    { 0x1F,10 },//2
                    { 0x20,10 },//3
                    { 0x21,10 },//4
                    { 0x14,10 },//Q
                    { 0x08,10 },//E
                    { 0x0A,10 },//G
                    { 0xE1,10 },//Lshift
                    { 0x1B,10 },//x
                    { 0x06,10 },//c
                    { 0xE0,10 },//LCtrl
                    { 0xE3,30 },//LGui
                    { 0x2C,10 },//Space
                };
                // Each pair is appended to both lists together, so keys and travels stay aligned;
                // the WLDL preset gives 13 entries in each.
                foreach (var kvp in profile.SingleTravelDict)
                {
                    profile.SingleTravelKeys.Add(kvp.Key);
                    profile.SingleTravels.Add(kvp.Value);
                }
                profile.QuickTPressedTravel = 5;
                profile.QuickTReleaseTravel = 5;
            }
            else if (type == ProfileType.Game_WLLT_BASIC)
            {
                profile.QuickTravelList = new List<byte>() { 0x1A, 0x04, 0x16, 0x07 };//WASD
                profile.SingleTravelDict = new Dictionary<byte, byte>() {
                        { 0xE0, 10},//左Ctrl
                        { 0xE4, 10 },//右Ctrl
                        { 0xE3, 35}//左Gui
                };
                // Written out by hand instead of copied from the dictionary, so these lists must
                // match the dictionary above; here the key 0xE3 at index 2 pairs with travel 35.
                profile.SingleTravelKeys = new List<byte>() { 0xE0, 0xE4, 0xE3 };
                profile.SingleTravels = new List<byte>() { 10, 10, 35 };
                profile.QuickTPressedTravel = 8;
                profile.QuickTReleaseTravel = 8;
            }
            else if (type == ProfileType.Game_CSGO_BASIC)
            {
                profile.QuickTravelList = new List<byte>() { 0x1A, 0x04, 0x16, 0x07 };//WASD
                profile.SingleTravelDict = new Dictionary<byte, byte>() {
                        { 0xE0, 10},//左Ctrl
                        { 0xE4, 10 },//右Ctrl
                        { 0xE3, 35},//左Gui

                        { 0x21,10 },//4
                };
                // Same hand-written pairing as the WLLT preset plus a fourth entry, the key 0x21
                // with travel 10.
                profile.SingleTravelKeys = new List<byte>() { 0xE0, 0xE4, 0xE3,0x21 };
                profile.SingleTravels = new List<byte>() { 10, 10, 35, 10 };
                profile.QuickTPressedTravel = 8;
                profile.QuickTReleaseTravel = 8;
            }
            else if (type == ProfileType.Game_CSGO)
            {
                profile.QuickTravelList = new List<byte>() { 0x1A, 0x04, 0x16, 0x07 };//WASD
                profile.SingleTravelDict = new Dictionary<byte, byte>()
                {
                    { 0x1E,12 },//1
                    { 0x1F,12 },//2
                    { 0x20,12 },//3
                    { 0x21,8},//4
                    { 0x22,8},//5
                    { 0x23,12 },//6
                    { 0x24,12 },//7
                    { 0x25,12 },//8
                    { 0x26,12 },//9
                    { 0x27,12 },//0

                    { 0x14,10 },//Q
                    { 0x08,10 },//E

                    { 0x15,10 },//R

                    { 0x0A,10 },//G
                    { 0xE1,10 },//Lshift
                    { 0xE0,10 },//LCtrl
                    { 0xE3,30 },//LGui
                    { 0x2C,12},//Space
                };
                foreach (var kvp in profile.SingleTravelDict)
                {
                    profile.SingleTravelKeys.Add(kvp.Key);
                    profile.SingleTravels.Add(kvp.Value);
                }
                profile.QuickTPressedTravel = 5;
                profile.QuickTReleaseTravel = 5;
            }
            else if (type == ProfileType.Game_APEX)
            {
                profile.QuickTravelList = new List<byte>() { 0x1A, 0x04, 0x16, 0x07 };//WASD
                profile.SingleTravelDict = new Dictionary<byte, byte>()
                {
                    { 0x1E,12 },//1
                    { 0x1F,12 },//2
                    { 0x20,12 },//3
                    { 0x21,8},//4
                    { 0x2B,10},//Tab
                    { 0x14,10 },//Q
                    { 0x08,10 },//E
                    { 0x15,10 },//R
                    { 0x1C,10 },//Y
                    { 0x09,10 },//F
                    { 0x0A,10 },//G
                    { 0x0B,10 },//H

                    { 0xE1,10 },//Lshift
                    { 0x1D,10 },//Z
                    { 0x1B,10 },//X
                    { 0x06,5 },//C
                    { 0x19,10 },//V
                    { 0x10,10 },//M

                    { 0xE0,10 },//LCtrl
                    { 0xE3,30 },//LGui
                    { 0x2C,8},//Space
                };
                foreach (var kvp in profile.SingleTravelDict)
                {
                    profile.SingleTravelKeys.Add(kvp.Key);
                    profile.SingleTravels.Add(kvp.Value);
                }
                profile.QuickTPressedTravel = 5;
                profile.QuickTReleaseTravel = 5;
            }
            else if (type == ProfileType.Game_Rainbow)
            {
                profile.QuickTravelList = new List<byte>() { 0x1A, 0x04, 0x16, 0x07 };//WASD
                profile.SingleTravelDict = new Dictionary<byte, byte>()
                {
                    { 0x1E,12 },//1
                    { 0x1F,12 },//2
                    { 0x20,8 },//3
                    { 0x22,12 },
                    { 0x23,12 },
                    { 0x14,10 },//Q
                    { 0x08,10 },//E
                    { 0x15,10 },
                    { 0x09,10 },//F
                    { 0x0A,10 },//G
                    { 0xE1,10 },//Lshift
                    { 0x06,10 },//C
                    { 0x19,10 },
                    { 0xE0,10 },//LCtrl
                    { 0xE3,30 },//LGui
                    { 0xE2,10 },//LAlt
                    { 0x2C,12},//Space
                };
                foreach (var kvp in profile.SingleTravelDict)
                {
                    profile.SingleTravelKeys.Add(kvp.Key);
                    profile.SingleTravels.Add(kvp.Value);
                }
                profile.QuickTPressedTravel = 5;
                profile.QuickTReleaseTravel = 5;
            }
            else if (type == ProfileType.Game_Config1)
            {
                // Config1 and Config2 set only the WASD quick-travel keys and equal press and
                // release travels, 3 and 5, and leave the per-key lists empty.
                profile.QuickTravelList = new List<byte>() { 0x1A, 0x04, 0x16, 0x07 };//WASD
                profile.QuickTPressedTravel = 3;
                profile.QuickTReleaseTravel = 3;
            }
            else if (type == ProfileType.Game_Config2)
            {
                profile.QuickTravelList = new List<byte>() { 0x1A, 0x04, 0x16, 0x07 };//WASD
                profile.QuickTPressedTravel = 5;
                profile.QuickTReleaseTravel = 5;
            }
            else if (type == ProfileType.Game_FPS)
            {
                // The FPS presets are the only ones that set GlobalTravel and QuickInitTravel;
                // AdvanceFPS also uses different press and release travels, 2 and 4.
                profile.GlobalTravel = 100;
                profile.QuickTravelList = new List<byte>() { 0x1A, 0x04, 0x16, 0x07 };//WASD
                profile.QuickInitTravel = 30;
                profile.QuickTPressedTravel = 10;
                profile.QuickTReleaseTravel = 10;
            }
            else if (type == ProfileType.Game_AdvanceFPS)
            {
                profile.GlobalTravel = 100;
                profile.QuickTravelList = new List<byte>() { 0x1A, 0x04, 0x16, 0x07 };//WASD
                profile.QuickInitTravel = 10;
                profile.QuickTPressedTravel = 2;
                profile.QuickTReleaseTravel = 4;
            }
            // The preset's GmType is not set here and stays at its default value.
            return profile;
        }
        public void GetKeyParamValueParam()
        {
            // Rebuilds both lists from the dictionary; Keys and Values enumerate in the same
            // order, so index i in each list still refers to one entry. Changes made in the
            // dictionary reach the serialized lists only after this call.
            SingleTravelKeys = SingleTravelDict.Keys.ToList();
            SingleTravels = SingleTravelDict.Values.ToList();
        }
        public void Reset()
        {
            // Clears only the type and the three lists; the dictionary and the byte travel values
            // keep their current values.
            GmType = ProfileType.Normal;
            SingleTravelKeys = new List<byte>();
            SingleTravels = new List<byte>();
            QuickTravelList = new List<byte>();
        }


    }
}
