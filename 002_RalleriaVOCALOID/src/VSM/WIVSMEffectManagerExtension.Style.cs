using Ralleria.VOCALOID.VDM;
using Ralleria.VOCALOID.VEM;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID;

/// <summary>
/// パートやトラックの VSM エフェクトとスタイルの間の写し取り・比較。
/// </summary>
public static partial class WIVSMEffectManagerExtension
{
    /// <summary>
    /// 歌声のデフォルトスタイル。歌声に指定が無い、または見つからなければプレーンスタイル。
    /// </summary>
    public static VSStyle.Style? GetVoiceDefaultStyle(this WIVSMEffectManager effectManager, VoiceBank voiceBank)
    {
        // effectManager is only checked for null here; the result depends only on the voice bank.
        if (effectManager == null || voiceBank == null)
        {
            return null;
        }
        // An empty or unknown default style ID falls back to the plain style. Without a style
        // manager, the result is null.
        return WIVSMMidiPartExtension.FindStyle(voiceBank.DefaultStyleID) ?? App.StyleManager?.PlainStyle;
    }

    /// <summary>
    /// 歌声のデフォルトスタイルの AUDIO エフェクトを末尾に足す。
    /// </summary>
    public static bool InsertVoiceDefaultStyleEffects(this WIVSMEffectManager effectManager, VoiceBank voiceBank)
    {
        // Returns false both when no style is found and when inserting its effects fails.
        return effectManager.GetVoiceDefaultStyle(voiceBank) is VSStyle.Style style && effectManager.InsertStyleAudioEffects(style);
    }

    /// <summary>
    /// スタイルの AUDIO エフェクトを値とバイパスごと末尾に足し、発音エンジンにも反映する。
    /// </summary>
    public static bool InsertStyleAudioEffects(this WIVSMEffectManager effectManager, VSStyle.Style style)
    {
        if (effectManager == null || style == null)
        {
            return false;
        }
        // Each effect is appended at index NumAudioEffect, so the style's order is kept after any
        // effects already present.
        foreach (var styleEffect in style.GetEffectsInStyle(VSStyle.VSStyleEffectType.Audio))
        {
            WIVSMAudioEffect? vsmEffect = effectManager.InsertAudioEffect(effectManager.NumAudioEffect, styleEffect.Id);
            // The method stops at the first failure, and effects inserted before it stay in the
            // manager.
            if (vsmEffect == null || !CopyParameters(styleEffect, vsmEffect))
            {
                return false;
            }
            // The engine is synchronized only when the part's parent already has an effect block.
            // Otherwise, only the VSM data changes.
            if (App.EffectEngine is WEffectEngine engine && engine.EffectBlockOf(effectManager.Parent) != null && !engine.SynchronizeAudioEffect(vsmEffect))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// 仮想エフェクト(リバース、ピッチシフト)以外の AUDIO エフェクトを全て取り除く。
    /// </summary>
    public static bool RemoveNonVirtualAudioEffects(this WIVSMEffectManager effectManager)
    {
        if (effectManager == null)
        {
            return false;
        }
        // Matches are copied to a list first, so removing effects does not change the sequence
        // being enumerated.
        foreach (var effect in effectManager.AudioEffects.Where(effect => !WEffectController.IsVirtualEffect(effect.Id)).ToList())
        {
            // The ID is read before removal, because it is needed to unload the effect from the
            // engine afterwards.
            string id = effect.Id;
            if (!effectManager.RemoveAudioEffect(effect))
            {
                return false;
            }
            // A missing engine or block skips the unload; the VSM removal has already happened.
            App.EffectEngine?.EffectBlockOf(effectManager.Parent)?.UnloadEffect(id);
        }
        return true;
    }

    /// <summary>
    /// 仮想エフェクト以外の AUDIO エフェクトの ID(並びはエフェクトの順)。
    /// </summary>
    public static List<string> GetNonVirtualAudioEffectIDs(this WIVSMEffectManager effectManager)
    {
        return effectManager.AudioEffectIDs.Where(id => !WEffectController.IsVirtualEffect(id)).ToList();
    }

    /// <summary>
    /// スタイルのエフェクトのパラメーターを VSM のエフェクトの値に写す(バイパスはバイパスとして)。
    /// </summary>
    internal static bool CopyParameters(VSStyle.Effect styleEffect, WIVSMEffect vsmEffect)
    {
        // AUDIO エフェクトの整数値は、SynchronizeAudioEffect と同じくブロックで正規化値にして持つ
        string id = vsmEffect.Id;
        // A block is used, and created if absent, only for non-virtual AUDIO effects. MIDI and
        // virtual effects get null, so their Int parameters are stored as ints.
        WEffectBlock? block = vsmEffect is WIVSMAudioEffect && !WEffectController.IsVirtualEffect(id) ? App.EffectEngine?.AddEffectBlockIfNoExist(vsmEffect.Parent?.Parent) : null;
        // The effect must be loaded in the block before values are converted below; if loading
        // fails, nothing is copied.
        if (block != null && block.EffectController(id) == null && block.AddLoadEffect(id) == null)
        {
            return false;
        }
        for (ulong i = 0; i < styleEffect.NumParameter; i++)
        {
            var parameter = styleEffect.Parameter(i);
            if (parameter == null || string.IsNullOrEmpty(parameter.Name))
            {
                return false;
            }
            // Bypass is not stored as a named value. A value of 1 means bypassed; any other value
            // means active.
            if (parameter.Name == WEffectBypass.Name)
            {
                if (!vsmEffect.SetBypass(parameter.ValueInt == 1))
                {
                    return false;
                }
                continue;
            }
            // An existing value is replaced; otherwise the value is added.
            bool exists = vsmEffect.GetValueByName(parameter.Name) != null;
            // With a block, Int parameters are stored as normalized floats. Parameter types not
            // listed are skipped as success.
            bool result = parameter.Type switch
            {
                VSStyle.VSStyleEffectParameterType.Int when block != null => exists ? vsmEffect.ReplaceValueFloat(parameter.Name, block.ToNormalized(id, parameter.Name, parameter.ValueInt)) : vsmEffect.AddValueFloat(parameter.Name, block.ToNormalized(id, parameter.Name, parameter.ValueInt)) != null,
                VSStyle.VSStyleEffectParameterType.Int => exists ? vsmEffect.ReplaceValueInt(parameter.Name, parameter.ValueInt) : vsmEffect.AddValueInt(parameter.Name, parameter.ValueInt) != null,
                VSStyle.VSStyleEffectParameterType.Float => exists ? vsmEffect.ReplaceValueFloat(parameter.Name, parameter.ValueFloat) : vsmEffect.AddValueFloat(parameter.Name, parameter.ValueFloat) != null,
                VSStyle.VSStyleEffectParameterType.String => exists ? vsmEffect.ReplaceValueString(parameter.Name, parameter.ValueString) : vsmEffect.AddValueString(parameter.Name, parameter.ValueString) != null,
                _ => true,
            };
            // The method stops at the first failed write, and values written before it remain.
            if (!result)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// スタイルのエフェクトの全パラメーターが VSM のエフェクトの値と同じか。
    /// </summary>
    internal static bool IsEqualParameters(VSStyle.Effect styleEffect, WIVSMEffect vsmEffect, WEffectBlock? block)
    {
        // The controller is null when there is no block, and parameters are then compared without
        // it.
        WEffectController? controller = block?.EffectController(styleEffect.Id);
        for (ulong i = 0; i < styleEffect.NumParameter; i++)
        {
            var parameter = styleEffect.Parameter(i);
            if (parameter == null || !parameter.IsEqualParameterValue(vsmEffect, block, controller))
            {
                return false;
            }
        }
        return true;
    }
}
