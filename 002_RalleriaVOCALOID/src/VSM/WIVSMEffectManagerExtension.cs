using System.Collections.ObjectModel;

using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID;

/// <summary>
/// WIVSMEffectManager と スタイルのエフェクトをつなぐための定義。
/// </summary>
public static partial class WIVSMEffectManagerExtension
{
    /// <summary>
    /// スタイルのエフェクトとして扱わない MIDI エフェクトの ID。
    /// テイクはパートごとに選ぶレーンで、スタイルでは切り替えない。
    /// </summary>
    public static ReadOnlyCollection<string> IgnoringMidiEffectIds => Array.AsReadOnly(new[]
    {
        VSMMidiEffectType.Take.GetMidiEffectID()
    });
}
