/*
 * Converts between VSMMidiEffectType values and string IDs. The enum's integer value is used as an
 * index into a fixed five-entry list, and the reverse lookup compares an ID with each type's
 * entry.
 */
using System.Collections.ObjectModel;

namespace Ralleria.VOCALOID.VSM;

/// <summary>
///     WIVSMMidiEffectType を拡張するクラス。
/// </summary>
public static class WIVSMMidiEffectTypeExtension
{
    /// <summary>
    /// Every read builds a new array and read-only wrapper, and the order must match the enum's
    /// integer values; for example, a type cast to 3 yields "Breath".
    /// </summary>
    public static ReadOnlyCollection<string> MidiEffectIDList => Array.AsReadOnly(new[]
    {
        "SingingSkill", // 歌唱スキル
        "VoiceColor", // 声質エフェクト
        "RobotVoice", // ロボットボイスエフェクト
        "Breath", // ブレスエフェクト
        "Take" // テイクエフェクト
    });

    public static string GetMidiEffectID(this VSMMidiEffectType type)
    {
        // A type whose integer value is outside 0–4 makes the ReadOnlyCollection indexer throw
        // ArgumentOutOfRangeException.
        return MidiEffectIDList[(int)type];
    }

    public static VSMMidiEffectType? GetMidiEffectType(string Id)
    {
        // The match is exact and case-sensitive, and a null, empty or unlisted ID gives null; each
        // comparison rebuilds the list.
        if (string.IsNullOrEmpty(Id)) return null;

        if (Id == GetMidiEffectID(VSMMidiEffectType.Breath))
            return VSMMidiEffectType.Breath;
        if (Id == GetMidiEffectID(VSMMidiEffectType.RobotVoice))
            return VSMMidiEffectType.RobotVoice;
        if (Id == GetMidiEffectID(VSMMidiEffectType.SingingSkill))
            return VSMMidiEffectType.SingingSkill;
        if (Id == GetMidiEffectID(VSMMidiEffectType.VoiceColor))
            return VSMMidiEffectType.VoiceColor;
        if (Id == GetMidiEffectID(VSMMidiEffectType.Take))
            return VSMMidiEffectType.Take;

        return null;
    }
}
