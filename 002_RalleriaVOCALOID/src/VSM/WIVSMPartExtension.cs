using System;
using System.Collections.Generic;
using System.Linq;
using Ralleria.VOCALOID.G2PA;
using Ralleria.VOCALOID.MusicalEditor;
using Ralleria.VOCALOID.VDM;
using Ralleria.VOCALOID.VEM;

using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID;

/// <summary>
/// MIDI パートの歌声・スタイル・歌詞まわりの操作。歌声はデータベース(App.DatabaseManager)から、
/// スタイルはスタイルマネージャー(App.StyleManager)から引く。
/// </summary>
public static class WIVSMMidiPartExtension
{
    /// <summary>
    /// パートが使う歌声の種類(AI パートなら Dnn、それ以外は Dse)。
    /// </summary>
    public static VDMVoiceBankType VoiceBankType(this WIVSMMidiPart part)
        => part.IsAi ? VDMVoiceBankType.Dnn : VDMVoiceBankType.Dse;

    /// <summary>
    /// パートが使う歌声。未設定またはデータベースに無ければ null。
    /// </summary>
    public static VoiceBank? VoiceBank(this WIVSMMidiPart part)
    {
        if (part == null)
        {
            return null;
        }
        // IsAi decides which of the two stored IDs is looked up, and in which database type.
        string compID = part.IsAi ? part.AiVoiceBankID : part.VoiceBankID;
        if (string.IsNullOrEmpty(compID))
        {
            return null;
        }
        // Returns null when no database manager exists.
        return App.DatabaseManager?.GetVoiceBankByCompID(compID, part.VoiceBankType());
    }

    /// <summary>
    /// XSynth の 2 つ目の歌声(AI パートなら AI 歌声)。未設定またはデータベースに無ければ null。
    /// </summary>
    public static VoiceBank? SecondaryVoiceBank(this WIVSMMidiPart part)
    {
        if (part == null)
        {
            return null;
        }
        string compID = part.IsAi ? part.SecondaryAiVoiceBankID : part.SecondaryVoiceBankID;
        if (string.IsNullOrEmpty(compID))
        {
            return null;
        }
        return App.DatabaseManager?.GetVoiceBankByCompID(compID, part.VoiceBankType());
    }

    /// <summary>
    /// 表示するスタイル名: 設定中のスタイルが見つかればその名前、無ければパートに保存された名前。
    /// </summary>
    public static string DisplayStyleName(this WIVSMMidiPart part)
    {
        if (part == null)
        {
            return string.Empty;
        }
        // Lookup order: the found style's name, then the name saved in the part, then an empty
        // string.
        return FindStyle(part.StylePresetID)?.Name ?? part.StyleName ?? string.Empty;
    }

    /// <summary>
    /// 表示するパート名。名前の無い MIDI パートは歌声名 (AI トラックは AI 歌声名)。
    /// </summary>
    public static string DisplayPartName(this WIVSMPart part)
        => !string.IsNullOrEmpty(part?.Name) || part is not WIVSMMidiPart midiPart ? part?.Name ?? string.Empty
            : midiPart.Parent?.Type == VSMTrackType.MidiAi ? midiPart.AiVoiceName : midiPart.VoiceName;

    /// <summary>
    /// Dse 歌声の母語。歌声が無ければ -1。
    /// </summary>
    public static int NativeLangIDFromVoiceBank(WIVSMMidiPart part)
    {
        // Unlike its neighbours, this is not an extension method; a null part yields -1.
        string compID = part?.VoiceBankID ?? string.Empty;
        if (string.IsNullOrEmpty(compID))
        {
            return -1;
        }
        return App.DatabaseManager?.GetVoiceBankByCompID(compID, VDMVoiceBankType.Dse)?.NativeLangID ?? -1;
    }

    /// <summary>
    /// AI 歌声の母語。歌声が無ければ -1。
    /// </summary>
    public static int NativeLangIDFromAiVoiceBank(WIVSMMidiPart part)
    {
        string compID = part?.AiVoiceBankID ?? string.Empty;
        if (string.IsNullOrEmpty(compID))
        {
            return -1;
        }
        return App.DatabaseManager?.GetVoiceBankByCompID(compID, VDMVoiceBankType.Dnn)?.NativeLangID ?? -1;
    }

    /// <summary>
    /// Dse 歌声の言語(AI 歌声の代わりを探すときの条件)。歌声が無ければパートの言語。
    /// </summary>
    public static int LangIDFromVoiceBank(this WIVSMMidiPart part)
    {
        int langID = NativeLangIDFromVoiceBank(part);
        // -1 is the "no voice bank" result of NativeLangIDFromVoiceBank.
        return langID != -1 ? langID : part.LangID;
    }

    /// <summary>
    /// AI 歌声が歌える言語(Dse 歌声の代わりを探すときの条件)。歌声が無ければパートの AI 言語。
    /// </summary>
    public static List<int> LangIDsFromAiVoiceBank(this WIVSMMidiPart part)
    {
        string compID = part.AiVoiceBankID ?? string.Empty;
        VoiceBank? aiVoiceBank = string.IsNullOrEmpty(compID) ? null : App.DatabaseManager?.GetVoiceBankByCompID(compID, VDMVoiceBankType.Dnn);
        // An empty or unknown AI voice bank ID falls back to the part's AiLangIDs.
        return aiVoiceBank?.LangIDs ?? part.AiLangIDs;
    }

    /// <summary>
    /// 歌声を設定する(種類に応じて AI/Dse 歌声の ID)。ノートのアタック・リリースは新しい歌声のデータベースに付け替え、
    /// スタイル名は設定中のスタイルの名前に揃える。
    /// </summary>
    public static bool SetVoiceBank(this WIVSMMidiPart part, VoiceBank voiceBank)
    {
        if (part == null || voiceBank == null || string.IsNullOrEmpty(voiceBank.CompID))
        {
            return false;
        }
        // The ID is set before the notes are retargeted. If retargeting fails, the new ID stays
        // set.
        bool result = part.IsAi ? part.SetAiVoiceBankID(voiceBank.CompID) : part.SetVoiceBankID(voiceBank.CompID);
        if (!result || !part.SetDvqmToAllNotes(true))
        {
            return false;
        }
        // The style name is rewritten only when the preset is found and its name differs.
        if (FindStyle(part.StylePresetID) is VSStyle.Style style && part.StyleName != style.Name)
        {
            return part.SetStyleName(style.Name);
        }
        return true;
    }

    /// <summary>
    /// 全ノートのアタック・リリースをパートの歌声のデータベースに付け替える。
    /// onlyExisting が true なら、エフェクトが付いているものだけを付け替える。
    /// </summary>
    public static bool SetDvqmToAllNotes(this WIVSMMidiPart part, bool onlyExisting)
    {
        if (part == null)
        {
            return false;
        }
        string compID = part.IsAi ? part.AiVoiceBankID : part.VoiceBankID;
        if (string.IsNullOrEmpty(compID))
        {
            // A part without a voice bank has nothing to retarget, and this counts as success.
            return true;
        }
        foreach (var note in part.NotesEnumerator)
        {
            // Attack first, then release, for every note.
            foreach (bool isAttack in new[] { true, false })
            {
                if (onlyExisting && !note.HasDvqm(isAttack))
                {
                    continue;
                }
                WIVSMDvqm dvqm = note.GetDvqm(isAttack);
                if (dvqm == null || !dvqm.SetDBIDByCompID(compID))
                {
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// 全ノートの歌詞を設定し直す(歌詞の品詞情報を作り直す)。
    /// </summary>
    public static bool ResetLyrics(this WIVSMMidiPart part)
    {
        if (part == null)
        {
            return false;
        }
        foreach (var note in part.Notes)
        {
            (bool result, _) = G2PAMultiLingualManager.SetLyrics(note, note.Lyric, note.LangID);
            // The method stops at the first note whose lyric cannot be set; earlier notes keep
            // their new lyrics.
            if (!result)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// パートの長さを range が収まるまで伸ばす(縮めはしない)。Bar なら小節境界まで伸ばし、
    /// UpperBoundEndTick なら終端を range の終端にする(upperBoundEndTick が正ならそこを超えない)。
    /// </summary>
    public static bool AdjustDurationForRange(this WIVSMMidiPart part, VSMAbsTickRange range, PartStretchType stretchType, long upperBoundEndTick = 0)
    {
        WIVSMSequence? sequence = part?.Sequence;
        if (part == null || sequence == null)
        {
            return false;
        }
        // The part only grows to the left; a range starting inside the part leaves Begin
        // untouched.
        if (range.Begin < part.AbsPosTick)
        {
            VSMAbsTick newBegin = stretchType == PartStretchType.Bar
                ? sequence.GetTickFromBar(sequence.GetMostRecentBarFromTick(range.Begin))
                : range.Begin;
            // The new start is clamped at tick 0, even if the bar lookup or the range lies before
            // it.
            if (!part.ResizeLeft(VSMAbsTick.Max(VSMAbsTick.Zero, newBegin)))
            {
                return false;
            }
        }
        if (part.AbsEndTick < range.End)
        {
            VSMAbsTick newEnd;
            if (stretchType == PartStretchType.Bar)
            {
                // Using End - 1 keeps an end that falls exactly on a bar start from adding one
                // more bar. With 1920-tick bars, End 3840 stays 3840, while End 3841 becomes 5760.
                newEnd = sequence.GetTickFromBar(sequence.GetMostRecentBarFromTick(range.End - 1) + 1);
            }
            else
            {
                // An upperBoundEndTick of 0 or less means no limit; Bar mode ignores it.
                newEnd = (0 < upperBoundEndTick) ? VSMAbsTick.Min(range.End, new VSMAbsTick(upperBoundEndTick)) : range.End;
            }
            // The length is measured from AbsPosTick as it is after any left resize above.
            if (!part.SetDuration(newEnd - part.AbsPosTick))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// スタイルを設定する: 名前と ID、MIDI エフェクトの値とバイパス、needsSetAudioEffect なら AUDIO エフェクト
    /// (仮想エフェクト以外を入れ替え)。AUDIO エフェクトは発音エンジンにも反映する。
    /// </summary>
    public static bool SetStyle(this WIVSMMidiPart part, VSStyle.Style style, bool needsSetAudioEffect)
    {
        if (part == null || style == null)
        {
            return false;
        }
        WIVSMEffectManager? effectManager = part.EffectManager;
        // This must be read before SetStylePresetID, or it would always be false.
        bool presetChanged = part.StylePresetID != style.Id;
        if (effectManager == null || !part.SetStyleName(style.Name) || !part.SetStylePresetID(style.Id))
        {
            return false;
        }
        // Style MIDI effects with an unknown type are skipped, but a known type missing from the
        // part makes the call fail.
        foreach (var styleEffect in style.MidiEffects)
        {
            if (WIVSMMidiEffectTypeExtension.GetMidiEffectType(styleEffect.Id) is not VSMMidiEffectType type)
            {
                continue;
            }
            if (effectManager.GetMidiEffectByType(type) is not WIVSMMidiEffect vsmEffect || !WIVSMEffectManagerExtension.CopyParameters(styleEffect, vsmEffect))
            {
                return false;
            }
        }
        if (needsSetAudioEffect)
        {
            // Non-virtual AUDIO effects are removed first, so the style's effects replace them
            // instead of accumulating; reverse and pitch shift are kept.
            if (!effectManager.RemoveNonVirtualAudioEffects())
            {
                return false;
            }
            if (!effectManager.InsertStyleAudioEffects(style))
            {
                return false;
            }
        }
        // Re-applying the same preset records no event.
        if (presetChanged)
        {
            Analytics.ScopedEventTracker.Instance.MarkEvent(new Analytics.ChangeStylePresetEvent(style.Id));
        }
        return true;
    }

    /// <summary>
    /// 設定中のスタイルから値が変わっている(またはスタイルが見つからない)か。
    /// </summary>
    public static bool IsDirtyStyle(this WIVSMMidiPart part)
    {
        // A missing effect manager or an unknown style counts as dirty.
        if (part?.EffectManager is not WIVSMEffectManager effectManager || FindStyle(part.StylePresetID) is not VSStyle.Style style)
        {
            return true;
        }
        WEffectBlock? block = App.EffectEngine?.EffectBlockOf(part);
        foreach (var styleEffect in style.MidiEffects)
        {
            if (WIVSMMidiEffectTypeExtension.GetMidiEffectType(styleEffect.Id) is not VSMMidiEffectType type || effectManager.GetMidiEffectByType(type) is not WIVSMMidiEffect vsmEffect)
            {
                return true;
            }
            if (!WIVSMEffectManagerExtension.IsEqualParameters(styleEffect, vsmEffect, block))
            {
                return true;
            }
        }
        var styleAudioEffects = style.GetEffectsInStyle(VSStyle.VSStyleEffectType.Audio);
        // The IDs are sorted so that effect order does not matter, while count does: {A, B}
        // matches {B, A}, but {A} does not match {A, A}.
        var styleAudioIDs = styleAudioEffects.Select(effect => effect.Id).OrderBy(id => id, StringComparer.Ordinal);
        var partAudioIDs = effectManager.GetNonVirtualAudioEffectIDs().OrderBy(id => id, StringComparer.Ordinal);
        if (!styleAudioIDs.SequenceEqual(partAudioIDs))
        {
            return true;
        }
        foreach (var styleEffect in styleAudioEffects)
        {
            if (effectManager.GetAudioEffect(styleEffect.Id) is not WIVSMAudioEffect vsmEffect || !WIVSMEffectManagerExtension.IsEqualParameters(styleEffect, vsmEffect, block))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// 歌声のデフォルトスタイルから変えられているか(別のスタイル、または値の変更)。
    /// </summary>
    public static bool IsChangedStyle(this WIVSMMidiPart part)
    {
        if (part?.VoiceBank() is not VoiceBank voiceBank)
        {
            // Without a voice bank there is no default to compare against, so only value changes
            // count.
            return part?.IsDirtyStyle() ?? false;
        }
        // A different preset counts as changed even if all its values equal the default style's.
        return part.StylePresetID != voiceBank.DefaultStyleID || part.IsDirtyStyle();
    }

    public static bool S5ExpressionIsDifferentFromDefaultStyleByVoiceColor(this WIVSMMidiPart part)
        => IsDifferentFromDefaultStyleByVoiceColor(part, VSMVoiceColor.S5Expression);

    public static bool S5AirIsDifferentFromDefaultStyleByVoiceColor(this WIVSMMidiPart part)
        => IsDifferentFromDefaultStyleByVoiceColor(part, VSMVoiceColor.S5Air);

    public static bool S5CharacterIsDifferentFromDefaultStyleByVoiceColor(this WIVSMMidiPart part)
        => IsDifferentFromDefaultStyleByVoiceColor(part, VSMVoiceColor.S5Character);

    /// <summary>
    /// 声質の値が歌声のデフォルトスタイルの値と違うか。デフォルトスタイルに値が無ければ false。
    /// スタイルのパラメーター名は声質の名前(VSMVoiceColor の名前)。
    /// </summary>
    private static bool IsDifferentFromDefaultStyleByVoiceColor(WIVSMMidiPart part, VSMVoiceColor voiceColor)
    {
        if (part?.GetMidiEffect(VSMMidiEffectType.VoiceColor) is not WIVSMVoiceColorEffect effect
            || part.VoiceBank() is not VoiceBank voiceBank
            || FindStyle(voiceBank.DefaultStyleID)?.MidiEffectByType(VSMMidiEffectType.VoiceColor) is not VSStyle.MidiEffect styleEffect)
        {
            return false;
        }
        // The style parameter is matched by the enum member's name.
        string name = voiceColor.ToString();
        for (ulong i = 0; i < styleEffect.NumParameter; i++)
        {
            var parameter = styleEffect.Parameter(i);
            // Only an Int parameter with that name is compared; the first match decides.
            if (parameter != null && parameter.Name == name && parameter.Type == VSStyle.VSStyleEffectParameterType.Int)
            {
                return effect.VoiceColorValue(voiceColor) != parameter.ValueInt;
            }
        }
        return false;
    }

    /// <summary>
    /// ID でスタイルを探す。無ければ null。
    /// </summary>
    internal static VSStyle.Style? FindStyle(string styleID)
    {
        if (string.IsNullOrEmpty(styleID))
        {
            return null;
        }
        // IDs are compared case-sensitively, and the first matching style wins.
        return App.StyleManager?.AllStylesEnumerator.FirstOrDefault(style => style.Id == styleID);
    }
}

/// <summary>
/// オーディオパートの波形編集(仮想エフェクト)まわりの操作。リバースとピッチシフトは
/// パートの AUDIO エフェクト(WEffectController.ReverseGUID / PitchShiftGUID)の値として保存される。
/// </summary>
public static class WIVSMAudioPartExtension
{
    /// <summary>
    /// ピッチシフト量(半音)。設定されていなければ 0。
    /// </summary>
    public static int GetPitchShiftValue(this WIVSMAudioPart part)
        => GetVirtualEffectValue(part, WEffectController.PitchShiftGUID, WEffectController.PitchShiftParamName);

    public static bool SetPitchShiftValue(this WIVSMAudioPart part, int value)
        => SetVirtualEffectValue(part, WEffectController.PitchShiftGUID, WEffectController.PitchShiftParamName, value);

    /// <summary>
    /// 逆再生しているか。
    /// </summary>
    public static bool IsReversed(this WIVSMAudioPart part)
        => GetVirtualEffectValue(part, WEffectController.ReverseGUID, WEffectController.ReverseParamName) != 0;

    /// <summary>
    /// Stored as 1 or 0; IsReversed treats any nonzero value as reversed.
    /// </summary>
    public static bool SetReverse(this WIVSMAudioPart part, bool isReversed)
        => SetVirtualEffectValue(part, WEffectController.ReverseGUID, WEffectController.ReverseParamName, isReversed ? 1 : 0);

    /// <summary>
    /// ボイスチェンジャーの変換先(パートに設定された AI 歌声)。未設定なら null。
    /// </summary>
    public static VoiceBank? VoiceChangerTarget(this WIVSMAudioPart part)
    {
        string compID = part?.AiVoiceBankID ?? string.Empty;
        if (string.IsNullOrEmpty(compID))
        {
            return null;
        }
        return App.DatabaseManager?.GetVoiceBankByCompID(compID, VDMVoiceBankType.Dnn);
    }

    private static int GetVirtualEffectValue(WIVSMAudioPart part, string guid, string name)
    {
        WIVSMEffectValue? value = part?.EffectManager?.GetAudioEffect(guid)?.GetValueByName(name);
        // A missing effect, a missing value, or a non-Int value all read as 0.
        return (value != null && value.Type == VSMEffectValueType.Int) ? value.RawInt : 0;
    }

    /// <summary>
    /// 仮想エフェクトが無ければ末尾に足し、値を設定する。
    /// </summary>
    private static bool SetVirtualEffectValue(WIVSMAudioPart part, string guid, string name, int value)
    {
        WIVSMEffectManager? effectManager = part?.EffectManager;
        if (effectManager == null || string.IsNullOrEmpty(guid) || string.IsNullOrEmpty(name))
        {
            return false;
        }
        // The virtual effect is appended after all existing AUDIO effects when it is absent.
        WIVSMAudioEffect? effect = effectManager.GetAudioEffect(guid) ?? effectManager.InsertAudioEffect(effectManager.NumAudioEffect, guid);
        if (effect == null)
        {
            return false;
        }
        // An existing value is replaced; otherwise a new Int value is added.
        if (effect.GetValueByName(name) != null)
        {
            return effect.ReplaceValueInt(name, value);
        }
        return effect.AddValueInt(name, value) != null;
    }
}
