using System;

using Ralleria.VOCALOID.VSM;


namespace Ralleria.VOCALOID.Mixer
{
    // MixerのView更新通知
    public delegate void UpdateViewCallback(
        Object sender,
        UpdateViewTypeFlag typeFlags,
        UpdateObserverNotifyEventArgs observer = null,
        object addition = null
    );

    /// <summary>
    /// Mixer側で行われたView更新に関するイベントの種別
    /// </summary>
    public enum UpdateViewTypeFlag
    {
        /// <summary>
        /// 更新なし
        /// </summary>
        Null = 0,

        /// <summary>
        /// シーケンス(楽譜)の入れ替わり
        /// </summary>
        SequenceChanged = 1,

        /// <summary>
        /// modelの変更 MixerIOを経由する
        /// </summary>
        ModelChanged = 2,

        /// <summary>
        /// 再生位置(時間的な位置)の変更 MixerIOを経由する
        /// </summary>
        SongPositionChanged = 3,

        /// <summary>
        /// AudioEffectSelector(Track, MasterTrack, Aux bus, and Insert)
        /// </summary>
        AudioEffectSelectorChanged = 4,
    };

    /// <summary>
    /// Trackのミュート/ソロの状態が変化したことを伝える通知コールバック
    /// </summary>
    public delegate void TrackMuteSoloDidChangeCallback();

    /// <summary>
    /// Trackのレコーディングの状態が変化したことを伝える通知コールバック
    /// </summary>
    public delegate void TrackRecordingDidChangeCallback();

}
