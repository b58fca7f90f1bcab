using System;

namespace BelteTor
{
    /// <summary>
    /// Travel state of one magnetic-axis key as TgDeviceBase reads and writes it. TgFunctionIndex
    /// is the trigger kind the device reports; FunctionId the advanced function (MT, DKS, TGL, ST)
    /// bound to the key. Travels are device step counts: the byte fields for ITgTravel devices,
    /// the Short_ (ushort) fields for ITgTravelV2 and ITgTravelV3 devices.
    /// </summary>
    [Serializable]
    public class TgTravelKeyParam
    {
        public byte KeyId;
        public TgKeyTravelFunctionIndex TgFunctionIndex;
        public HyKeyTravelFunctionIndex FunctionId;

        // Normal trigger: the global travel the key follows.
        public byte Global_Travel;
        public ushort Short_Global_Travel;

        // Single trigger.
        public byte SingleTriggerTravel;
        public byte SingleReleaseTravel;
        public ushort Short_SingleTriggerTravel;
        public ushort Short_SingleReleaseTravel;

        // Rapid trigger: first trigger point, then press and release distances.
        public byte InitTriggerTravel;
        public byte QuickTriggerPressTravel;
        public byte QuickTriggerReleaseTravel;
        public ushort Short_InitTriggerTravel;
        public ushort Short_QuickTriggerPressTravel;
        public ushort Short_QuickTriggerReleaseTravel;

        // MT, TGL and DKS: bound keys, DKS trigger conditions and the MT and TGL delays.
        public byte DKS_Key1;
        public byte DKS_Key2;
        public byte DKS_Key3;
        public byte DKS_Key4;
        public byte TriggerCondition1;
        public byte TriggerCondition2;
        public byte TriggerCondition3;
        public byte TriggerCondition4;
        public short Delay_MT;
        public short Delay_TGL;

        // ST (SOCD): the key and its mode; IsRTSOCD marks ST kept beside a trigger function.
        public byte STKey;
        public byte STMode;
        public bool IsRTSOCD;
    }
}
