using System;
using Ralleria.VOCALOID.VSM;


namespace Ralleria.VOCALOID.AudioEffect
{
    // AudioEffectのview更新通知
    public delegate void UpdateViewCallback(
       Object sender,
       UpdateViewTypeFlag typeFlags,
       UpdateObserverNotifyEventArgs observer = null,
       object addition = null
    );

    /// <summary>
    /// AudioEffect側で行われたView更新に関するイベントの種別
    /// </summary>
    public enum UpdateViewTypeFlag
    {
        /// <summary>
        /// 更新なし
        /// </summary>
        Null = 0,
        /// <summary>
        /// UITargetEffectManagerに関するView更新であることを示す。
        /// </summary>
        UITargetEffectManagerChanged = 1,
        /// <summary>
        /// ModelChangedNotifyEventを元にView更新が発行されたことを示す。
        /// </summary>
        ModelChanged = 2,
        /// <summary>
        /// シーケンスの入れ替わりを示す。
        /// </summary>
        SequenceChanged = 3,
    };

    /// <summary>
    /// AudioEffectListの追加結果を示す
    /// </summary>
    public enum AddEffectListStatus
    {
        /// <summary>
        /// 初期状態
        /// </summary>
        NULL,

        /// <summary>
        /// 挿入先のトラック選択済み
        /// </summary>
        SELECTED,

        /// <summary>
        /// 挿入済み
        /// </summary>
        ADDED
    };

    /// <summary>
    /// VAEライブラリのイベントから発生したUI更新通知
    /// </summary>
    /// <param name="kind">発生した通知種類</param>
    /// <param name="addition">通知の付加情報が必要ならここを通す</param>
    public delegate void UpdateAudioEffectCallback(UpdateAudioEffectKind kind, object addition = null);

    /// <summary>
    /// This is separate from the UpdateViewTypeFlag in the same namespace, and the numbers differ:
    /// Sequence is 1 here, SequenceChanged is 3 there.
    /// </summary>
    public enum UpdateAudioEffectKind
    {
        /// <summary>
        /// Null is 0, so an unset kind reads as no update.
        /// </summary>
        Null = 0,
        Sequence,
        UpdateObserver,
        UITargetEffectManager,
    }

}
