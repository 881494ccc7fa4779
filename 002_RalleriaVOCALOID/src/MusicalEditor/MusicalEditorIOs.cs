/*
 * Defines the callback the musical editor uses to signal view updates and the flag naming what
 * changed; the sender, an optional observer event and an optional extra object travel with each
 * flag.
 */
using System;

using Ralleria.VOCALOID.VSM;


namespace Ralleria.VOCALOID.MusicalEditor
{
  // MusicalEditorのview更新通知
  public delegate void UpdateViewCallback(
      Object sender, 
      UpdateViewTypeFlag typeFlags,
      UpdateObserverNotifyEventArgs observer = null, 
      object addition = null
  );

  /// <summary>
  /// MusicalEditor側で行われたView更新に関するイベントの種別
  /// </summary>
  public enum UpdateViewTypeFlag
  {
    /// <summary>
    /// Values run 0 to 47 with no gaps; Null = 0 is also the default of an unset flag.
    /// </summary>
    Null = 0,
    SequenceChanged = 1,
    ActiveTrackChanged = 2,
    ActivePartChanged = 3,
    ShowMusicalEditor = 4,
    HorizontalZoomed = 5,
    VerticalZoomed = 6,
    Scrolled = 7,
    /// <summary>
    /// ModelChanged has a different number in each namespace's UpdateViewTypeFlag, 8 here and 17 in
    /// TrackEditor, so flags must not be cast across editors.
    /// </summary>
    ModelChanged = 8,            
    DisplayControlParameterChanged      = 9,
    ControlParameterAreaSizeChanged     = 10,
    NoteSelectionChanged               = 11,
    ControlParameterSelectionChanged    = 12,
    AllParameterSelectionChanged        = 13,
    /// <summary>
    /// 歌詞入力モードの変更
    /// </summary>
    LyricInputModeChanged               = 14,
    QuantizeChanged                     = 15,
    AttackReleaseEffectManagerChanged   = 16,
    EditModeChanged                     = 17,
    TrackColorChanged                   = 18,
    TrackPosChanged                     = 19,
    RepeatMarkerChanged                 = 20,
    PhoneticSymbolProtectChanged        = 21,
    /// <summary>
    /// パラメータ編集画面を開く要求
    /// </summary>
    OpenParameterView                   = 22,
    TimeSigSectionInfosChanged          = 23,
    TempoSectionInfosChanged            = 24,
    NoteChanged                         = 25,
    NoteVelocityChanged                 = 26,
    NoteExpressionChanged               = 27,
    AiNoteExpressionChanged             = 28,
    ControlParameterChanged             = 29,
    NoteAttackReleaseEffectChanged      = 30,
    DvqmAttackReleaseEffectChanged      = 31,
    MeasureOffsetChanged                = 32,
    PartNameChanged                     = 33,
    PartSelectionChanged                = 34,
    KeyboardHighlight                   = 35,
    SongPositionChanged                 = 36,
    ARAConnectionChanged                = 37,
    RefreshMidiPartInspector            = 38,
    RefreshNoteInspector                = 39,
    /// <summary>
    /// These AudioEffect flags, 40 to 44, are separate from the AudioEffect namespace's own
    /// UpdateViewTypeFlag, whose values stop at 3.
    /// </summary>
    AudioEffectSelectorChanged          = 40,
    AudioEffectBypassChanged            = 41,
    AudioEffectInsertionChanged         = 42,
    AudioEffectValueChanged             = 43,
    AudioEffectPositionChanged          = 44,
    EditToolButtonChanged               = 45,
    // ビブラートの表示状態 ビブラートパラメータの変更
    VibratoChanged                      = 46,
    /// <summary>
    /// ScoreEdited = 47 is the highest value; appending a new flag at 48 leaves every existing
    /// number unchanged.
    /// </summary>
    ScoreEdited                         = 47,
  };
}
