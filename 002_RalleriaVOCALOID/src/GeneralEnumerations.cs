/*
 * Holds app-wide enums and a view-model callback; explicit numbers keep values stable if members
 * move, and quantize entries carry EnumExtension attributes.
 */
using static Ralleria.VOCALOID.EnumExtension;
using System;


namespace Ralleria.VOCALOID
{
    /// <summary>量子化の種類</summary>
    public enum QuantizeTypeEnum
    {
        /// <summary>
        /// Numer and Denom spell the ItemName fraction, e.g. Sixteenth is 1/16; values 0 to 13 are
        /// explicit.
        /// </summary>
        [ItemName("1/1")][Numer(1)][Denom(1)]           One                 = 0,
        [ItemName("1/2")][Numer(1)][Denom(2)]           Half                = 1,
        [ItemName("1/4")][Numer(1)][Denom(4)]           Quarter             = 2,
        [ItemName("1/8")][Numer(1)][Denom(8)]           Eighth              = 3,
        [ItemName("1/16")][Numer(1)][Denom(16)]         Sixteenth           = 4,
        [ItemName("1/32")][Numer(1)][Denom(32)]         ThirtySecond        = 5,
        [ItemName("1/64")][Numer(1)][Denom(64)]         SixtyFourth         = 6,
        /// <summary>
        /// Triplet denominators are the plain ones times 3/2, since a triplet lasts two thirds as
        /// long: 1/8T is 1/8 × 2/3 = 1/12, so Denom 12.
        /// </summary>
        [ItemName("1/2T")][Numer(1)][Denom(3)]          Half_Triplet        = 7,
        [ItemName("1/4T")][Numer(1)][Denom(6)]          Quarter_Triplet     = 8,
        [ItemName("1/8T")][Numer(1)][Denom(12)]         Eighth_Triplet      = 9,
        [ItemName("1/16T")][Numer(1)][Denom(24)]        Sixteenth_Triplet   = 10,
        [ItemName("1/32T")][Numer(1)][Denom(48)]        ThirtySecond_Triplet= 11,
        [ItemName("1/64T")][Numer(1)][Denom(96)]        SixtyFourth_Triplet = 12,
        /// <summary>
        /// Off sets Denom to double.MaxValue, so Numer/Denom is tiny but positive and no
        /// denominator is zero.
        /// </summary>
        [ItemName("OFF")][Numer(1)][Denom(double.MaxValue)] Off             = 13
    };

    /// <summary>右ゾーンの種類</summary>
    public enum RightZoneTypeEnum
    {
        MediaBrowser = 0,
        MidiPartInspector = 1,
        AudioPartInspector = 2,
        NoteInspector = 3,
        Empty = 4,
    }

    /// <summary>ショートカットキーのプリセット</summary>
    public enum SystemShortcutKeysPreset
    {
        /// <summary>
        /// V6 = 0 is the default value of an unset field of this type.
        /// </summary>
        V6 = 0,
        Cubase = 1,
        StudioOne = 2,
        Live = 3,
        FlStudio = 4,
        Ability = 5,
    }

    /// <summary>更新イベントの対象</summary>
    public enum UpdateEventType
    {
        TimeSig = 0,
        Tempo = 1,
        MasterVolume = 2,
        Track = 3,
        TrackVolume = 4,
        Panpot = 5,
        Part = 6,
        Note = 7,
        ControlParameter = 8,
    }

    // ViewModelの更新通知
    public delegate void UpdateViewModelCallback(UpdateViewModelKind kind, object addition = null);

    /// <summary>ViewModel更新の種別</summary>
    public enum UpdateViewModelKind
    {
        /// <summary>
        /// Null = 0 is the default; the other kinds run 1 to 20 without gaps.
        /// </summary>
        Null = 0,
        InitializeViewModel = 1,
        UpdateObserverChanged = 2,
        RendererObserverChanged = 3,
        SequenceChanged = 4,
        SetupAfterSequenceChange = 5,
        ActiveTrackChanged = 6,
        ActivePartChanged = 7,
        TrackVolumeSelectionChanged = 8,
        TrackPanpotSelectionChanged = 9,
        PartSelectionChanged = 10,
        SelectionStateChanged = 11,
        RepeatMarkerChanged = 12,
        TimeSigsChanged = 13,
        MeasureOffsetChanged = 14,
        PartNameChanged = 15,
        EditedTrackControl = 16,
        ImportedTempoTimeSig = 17,
        ARAConnectionChanged = 18,
        StyleAndSingingSkillChanged = 19,
        ClosingSequence = 20,
    }

    /// <summary>View更新に関するイベントの種別</summary>
    public enum UpdateViewTypeFlag
    {
        /// <summary>
        /// Shares its name with UpdateViewTypeFlag in other namespaces but not its numbers:
        /// SequenceChanged is 1 here and 4 in Media, so never cast between them.
        /// </summary>
        Null = 0,
        SequenceChanged = 1,
        SetupAfterSequenceChange = 2,
        ActiveTrackChanged = 3,
        MeasureOffsetChanged = 4,
        TimeSigSectionInfosChanged = 5,
        EditModeChanged = 6,
        ModelChanged = 7,
        ClosingSequence = 8,
    }

    /// <summary>音声ファイル読み込み時のエラー</summary>
    public enum WaveFileError
    {
        /// <summary>
        /// None = 0 means no error and is the default; 1 to 7 each name one failure.
        /// </summary>
        None = 0,
        FileNotExist = 1,
        InvalidFormat = 2,
        InvalidChannel = 3,
        WaveDataNotExist = 4,
        InvalidWaveData = 5,
        OutOfMemory = 6,
        OtherException = 7,
    }

    /// <summary>音声データのフォーマット</summary>
    public enum WaveFormatType : ushort
    {
        /// <summary>
        /// The ushort base matches the 16-bit format tag of a WAVE fmt chunk, where 1 marks PCM.
        /// </summary>
        Pcm = 1,
    }

    /// <summary>ウィンドウ操作の種類</summary>
    public enum WindowAction
    {
        None = 0,
        Active = 1,
        Close = 2,
        Normalize = 3,
        Maximize = 4,
        Minimize = 5,
        OpenSystemMenu = 6,
    }
}
