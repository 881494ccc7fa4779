namespace Ralleria.VOCALOID.AudioEffect
{
    /// <summary>
    /// ビューに変更通知を行うコールバック関数
    /// </summary>
    public delegate void UpdateAudioEffectDelegate(UpdateAudioEffectKind kind, object addition = null);
}
