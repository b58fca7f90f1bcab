/*
 * Holds a profile's DPI settings, sensor options and DPI light effect as serializable data, with
 * Compare and Copy on each class for change detection and value copying. ProfileDpiParam hands its
 * parts to SensorFeature and DpiLedEffect. It refills its own lists element by element, so the
 * target keeps its own list objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using ToolLibrary;

namespace BelteTor
{
    /// <summary>
    /// 传感器功能参数
    /// </summary>
    [Serializable]
    public class SensorFeature
    {
        public byte LiftedDistance;
        public bool IsRippleControlOn;
        public bool IsAngleSnappingOn;
        public bool IsMotionSyncOn;
        public bool IsLpMode;

        public SensorFeature() { }

        public bool Compare(SensorFeature feature)
        {
            // Compares all five fields; feature must not be null.
            return LiftedDistance == feature.LiftedDistance
                && IsRippleControlOn == feature.IsRippleControlOn
                && IsAngleSnappingOn == feature.IsAngleSnappingOn
                && IsMotionSyncOn == feature.IsMotionSyncOn
                && IsLpMode == feature.IsLpMode;
        }

        public void Copy(SensorFeature feature)
        {
            LiftedDistance = feature.LiftedDistance;
            IsRippleControlOn = feature.IsRippleControlOn;
            IsAngleSnappingOn = feature.IsAngleSnappingOn;
            IsMotionSyncOn = feature.IsMotionSyncOn;
            IsLpMode = feature.IsLpMode;
        }
    }

    /// <summary>
    /// DPI灯效参数
    /// </summary>
    [Serializable]
    public class DpiLedEffect
    {
        public byte Effect;
        public byte Speed;
        public byte Brightness;

        public DpiLedEffect() { }

        public bool Compare(DpiLedEffect effect)
        {
            return Effect == effect.Effect && Speed == effect.Speed && Brightness == effect.Brightness;
        }

        public void Copy(DpiLedEffect effect)
        {
            Effect = effect.Effect;
            Speed = effect.Speed;
            Brightness = effect.Brightness;
        }
    }

    /// <summary>
    /// 配置文件DPI参数
    /// </summary>
    [Serializable]
    public class ProfileDpiParam
    {
        public byte ActiveStage;
        public byte Speed;
        public byte Rate;
        public int LevelCount;
        /// <summary>
        /// Runtime-only flag: XmlIgnore on its property keeps it out of XML serialization, and
        /// neither Compare nor Copy touches it.
        /// </summary>
        private bool _isTemporary;
        public List<int> DpiValueList = new List<int>();
        public SensorFeature SensorParam = new SensorFeature();
        public DpiLedEffect DpiLed = new DpiLedEffect();
        public List<string> dpiColor = new List<string>();

        public ProfileDpiParam() { }

        [XmlIgnore]
        public bool IsTemporary
        {
            set { _isTemporary = value; }
            get { return _isTemporary; }
        }

        public bool Compare(ProfileDpiParam param)
        {
            // Rate, dpiColor and IsTemporary are not compared, and lists compare in order, so
            // [400, 800] and [800, 400] differ.
            return DpiValueList.SequenceEqual(param.DpiValueList)
                && LevelCount == param.LevelCount
                && ActiveStage == param.ActiveStage
                && Speed == param.Speed
                && SensorParam.Compare(param.SensorParam)
                && DpiLed.Compare(param.DpiLed);
        }

        public bool CompareDpiList(List<int> _dpiList)
        {
            return DpiValueList.SequenceEqual(_dpiList);
        }

        public void Copy(ProfileDpiParam param)
        {
            // Unlike Compare, this also copies Rate and the colours; lists are refilled in place
            // rather than replaced.
            ActiveStage = param.ActiveStage;
            Speed = param.Speed;
            Rate = param.Rate;
            LevelCount = param.LevelCount;
            SensorParam.Copy(param.SensorParam);
            DpiLed.Copy(param.DpiLed);
            CopyDpiList(param.DpiValueList);
            CopyDpiColor(param.dpiColor);
        }

        public void CopyDpiList(List<int> _dpiList)
        {
            // Copying a list onto itself would clear the source before reading it, so the same
            // instance returns early.
            if (DpiValueList == _dpiList)
            {
                return;
            }
            DpiValueList.Clear();
            foreach (int dpi in _dpiList)
            {
                DpiValueList.Add(dpi);
            }
        }

        public void CopyDpiColor(List<string> _dpiColor)
        {
            // The target list is cleared and refilled, so its contents end up equal to the
            // source's.
            dpiColor.Clear();
            foreach (string color in _dpiColor)
            {
                dpiColor.Add(color);
            }
        }
    }
}
