/*
 * Declares the VDM enums: one integer voice-parameter kind, seventeen vibrato templates (None plus
 * four variants each of Normal, Extreme, Fast and Slight) and the DSE/DNN voice-bank kinds.
 */
namespace Ralleria.VOCALOID.VDM
{
    // 声質テンプレートタイプ.
    [System.CLSCompliant(false)]
    public enum VDMVoiceParameterType
    {
        // 数値.
        Int
    }

    // ビブラートテンプレートタイプ.
    [System.CLSCompliant(false)]
    public enum VDMVibratoTemplateType
    {
        /// <summary>
        /// None is pinned to 0, so Normal1 is 1 and Slight4 is 16.
        /// </summary>
        None = 0,
        Normal1,
        Normal2,
        Normal3,
        Normal4,
        Extreme1,
        Extreme2,
        Extreme3,
        Extreme4,
        Fast1,
        Fast2,
        Fast3,
        Fast4,
        Slight1,
        Slight2,
        Slight3,
        Slight4
    }

    [System.CLSCompliant(false)]
    public enum VDMVoiceBankType
    {
        // DSE.
        Dse,

        // DNN.
        Dnn,
    }
}
