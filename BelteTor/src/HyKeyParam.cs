using System;

namespace BelteTor
{
    /// <summary>
    /// One key of a Hy or HyOHID magnetic keyboard as read from the device layout: its usage id,
    /// work mode, the key codes of both layers, the travel values of its trigger mode, its macro
    /// binding and its DKS settings. Travels are in device steps.
    /// </summary>
    [Serializable]
    public class HyKeyParam
    {
        public byte KeyId;
        /// <summary>
        /// KEY_WORK_MODE (Hy) or OHIDWorkModeParam (HyOHID) byte.
        /// </summary>
        public byte WorkMode;
        public HyKeyTravelFunctionIndex FunctionId;
        /// <summary>
        /// Key codes of layer 0 and of the Fn layer.
        /// </summary>
        public short Key_Id_F0;
        public short Key_Id_F1;

        public byte Global_Travel;
        public byte SingleTriggerTravel;
        public byte SingleReleaseTravel;
        public byte QuickTriggerPressTravel;
        public byte QuickTriggerReleaseTravel;
        public byte InitTriggerTravel;

        public short MacroAddress;
        public short MacroLen;
        public byte MacroId;
        public string MacroName;

        public byte DKS_Key1;
        public byte DKS_Key2;
        public byte DKS_Key3;
        public byte DKS_Key4;
        public byte TriggerCondition1;
        public byte TriggerCondition2;
        public byte TriggerCondition3;
        public byte TriggerCondition4;
        public byte Sensitivity_DKS;
    }

    /// <summary>
    /// The device-wide travel sensitivity registers, filled and sent field by field through ref
    /// arguments of GetDbFunction / SetDbFunction.
    /// </summary>
    [Serializable]
    public struct HyKeySensitivity
    {
        public short Ticks;
        /// <summary>
        /// Global trigger travel.
        /// </summary>
        public byte Dbi;
        /// <summary>
        /// Quick-trigger press and release travel.
        /// </summary>
        public byte Dt_dB;
        public byte Dt_RdB;
        public byte DB1;
        public byte DB2;
        public byte DB3;
    }
}
