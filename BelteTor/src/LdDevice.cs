/*
 * Holds a device's LED regions, with the first region treated as the main one, along with images
 * and the per-model tables used to draw and drive the lighting. The table properties are virtual
 * and getter-only and are never assigned here, so they stay null unless a subclass overrides them.
 * Effect colours come from a profile's colour list, with a random colour when that list is empty.
 * Region IDs are converted to and from positions in the region list.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using ToolLibrary;

namespace BelteTor
{
   public class LdDevice : LdDeviceBase
    {
        private List<TgLedRegion> _regionList = new List<TgLedRegion>();
        /// <summary>
        /// The default region type list has a single entry; subclasses can override LedRegionType
        /// to describe more regions.
        /// </summary>
        private List<byte> _ledRegionType = new List<byte>() { 0x03 };
        private int[] _regionNameLangId = new int[] { 535 };
        /// <summary>
        /// Five brightness steps rising by 0x40: 0, 64, 128, 192, then 255 rather than 256, so the
        /// top step still fits in a byte.
        /// </summary>
        private byte[] _brightnessLevel = new byte[] { 0, 0x40, 128, 0xC0, 0xff };
        public VirtualLedEffectFrame VirtualLedEffectFrameFunc { get; set; }

        public BitmapImage ImgMask { get; set; }
        public BitmapImage ImgLedOff { get; set; }
        public BitmapImage ImgSideMask { get; set; }
        public BitmapImage ImgSideLedOff { get; set; }
        public BitmapImage ImgReserved { get; set; }

        public List<TgLedRegion> RegionList
        {
            get { return _regionList; }
            set { _regionList = value; }
        }

        public virtual List<byte> LedRegionType
        {
            get { return _ledRegionType; }
            set { _ledRegionType = value; }
        }

        /// <summary>
        /// Indexes the first entry directly, so it throws while RegionList is empty.
        /// </summary>
        public TgLedRegion MainRegion
        {
            get { return RegionList[0]; }
        }

        public virtual int[] RegionNameLangId
        {
            get { return _regionNameLangId; }
        }

        public virtual List<string[,]> LedPathData { get; }
        public virtual List<string[,]> LedPathDataSide { get; }
        public virtual List<Effect> PathEffect { get; }
        public virtual List<byte[]> LedEffectOrder { get; }
        public virtual byte[] BrightnessLevel { get { return _brightnessLevel; } }

        public LdDevice() : base() { }
        public LdDevice(ushort vid, ushort pid) : base(vid, pid) { }
        public LdDevice(ushort vid, ushort pid, object deviceObject) : base(vid, pid, deviceObject) { }

        /// <summary>
        /// An id past the end of the colour list wraps to the first colour: with three colours, id
        /// 5 returns colour 0. An empty list gives a random colour instead.
        /// </summary>
        private static Color GetOneColorByProfile(ProfileLedParam ledParam, int id = 0) 
        { 
        
            Color color;
            List<Color> colorList = LedInterface.DataToColorArray(ledParam.ColorList);

            if (colorList.Count != 0) 
            {
                if (id >= colorList.Count) 
                {
                    id = 0; 
                }
                color = colorList[id];
            } 
            else { color = LedInterface.GetRandColor(); }  
            return color; 
        }

        /// <summary>
        /// Picks a colour the same way as the overload above, but advances id past the colour it
        /// used so that repeated calls walk the list. With three colours, id 2 returns colour 2 and
        /// leaves id at 3; the next call wraps to colour 0 and leaves id at 1. With an empty list,
        /// id is left unchanged.
        /// </summary>
        private static Color GetOneColorByProfile(ProfileLedParam ledParam, ref int id) 
        {
            Color color;
            List<Color> colorList = LedInterface.DataToColorArray(ledParam.ColorList);

            if (colorList.Count != 0) 
            {
                if (id >= colorList.Count)
                {
                    id = 0; 
                }
                color = colorList[id];
                id++;
            } 
            else 
            { 
                color = LedInterface.GetRandColor();
            }
            return color;
        }
        /// <summary>
        /// Searches the list in order and returns the ID of the first region whose LedId matches,
        /// or 0 when none matches.
        /// </summary>
        public int RegionIdToSelectedId(byte regionId)
        {
            int selectedId = 0;
            for (int i = 0; i < RegionList.Count; i++)
            {
                if (RegionList[i].LedId == regionId)
                {
                    selectedId = RegionList[i].ID;
                    break;
                }
            }
            return selectedId;
        }

        /// <summary>
        /// Treats selectedId as an index into RegionList, not as a region's ID, so it is the
        /// reverse of RegionIdToSelectedId only while each region's ID equals its position.
        /// </summary>
        public byte SelectedIdToRegionId(int selectedId)
        {
            return RegionList[selectedId].LedId;
        }
    }
}
