/*
 * Names the kinds of change that a wave editor view can be updated for, as enum members with
 * consecutive integer values.
 */
namespace Ralleria.VOCALOID.WaveEditor
{
    public enum UpdateViewTypeFlag
    {
        /// <summary>
        /// Zero is the default value of any unset field of this enum, so Null means no update.
        /// </summary>
        Null = 0,
        /// <summary>
        /// Each later member is one more than the one before it, so this is 1 and
        /// AudioPartAddedToTargetTrack is 24, and inserting a member renumbers all members after
        /// it.
        /// </summary>
        SequenceChanged,
        ActiveTrackChanged,                 // アクティブトラック切替
        ActivePartChanged,                  // アクティブパート切替
        ShowWaveEditor,
        HorizontalZoomed,                   // 横ズーム変更
        VerticalZoomed,
        ModelChanged,
        TrackColorChanged,
        TrackPosChanged,
        RepeatMarkerChanged,                // リピートマーカーの更新
        TempoSectionInfosChanged,
        TimeSigSectionInfosChanged,
        ForceDrawWave,
        RefreshAudioPartInspector,
        AudioEffectSelectorChanged,
        MeasureOffsetChanged,               //  基準小節オフセットの変更
        PartNameChanged,                    // パート名の変更
        PartSelectionChanged,
        VoiceChanged,
        VoiceChangedToExpiredVoice,
        VoiceChangedToEmpty,
        SongPositionChanged,
        ARAConnectionChanged,
        AudioPartAddedToTargetTrack,
    }
}
