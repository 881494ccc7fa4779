/*
 * Declares track-editor types: a track-add result, the time-signature drag state, delegates that
 * map an int within a minimum–maximum range to a Y position or invert a panpot value, tool-group
 * hide events, and the view-update callback with its flag.
 */
using System;

using Ralleria.VOCALOID.VSM;


namespace Ralleria.VOCALOID.TrackEditor
{
  /// <summary>
  /// トラック追加の結果
  /// </summary>
  public enum AddTrackResult
  {
    /// <summary>
    /// Results are explicit 0 to 3, with NoError = 0 as the default value.
    /// </summary>
    NoError = 0,
    InitializeError = 1,
    LiteLimit = 2,
    FailedToAddTrack = 3,
  }

  /// <summary>
  /// 拍子のドラッグ状態
  /// </summary>
  public enum DragTimeSigsState
  {
    Idle = 0,
    Drag = 1,
  }

  // パンポットの値からY座標を求める
  public delegate double GetPanpotY(int value, double height, int minimum, int maximum);

  // 値からY座標を求める
  public delegate double GetY(int value, double height, int minimum, int maximum);

  // ヘッダービューのツールグループ一覧を隠す
  public delegate void HeaderViewHideToolGroupListEvent();

  // パンポットのY座標を反転する
  public delegate int InvertPanpotY(int value, int minimum, int maximum);

  /// <summary>
  /// 編集ツールの候補
  /// </summary>
  public enum NomineeEditToolType
  {
    /// <summary>
    /// Same names and numbers as MusicalEditor.NomineeEditToolType, but a distinct type, so
    /// converting between them needs an explicit cast.
    /// </summary>
    Pencil = 0,
    Line = 1,
    Other = 2,
  }

  // トラックビューのツールグループ一覧を隠す
  public delegate void TrackViewHideToolGroupListEvent();

  // TrackEditorのview更新通知
  public delegate void UpdateViewCallback(
      Object sender,
      UpdateViewTypeFlag typeFlags,
      UpdateObserverNotifyEventArgs observer = null,
      object addition = null
  );

  /// <summary>
  /// TrackEditor側で行われたView更新に関するイベントの種別
  /// </summary>
  public enum UpdateViewTypeFlag
  {
    /// <summary>
    /// Flags run 0 to 34 without gaps; they share names with other editors' flags but not numbers,
    /// e.g. ModelChanged is 17 here and 8 in MusicalEditor.
    /// </summary>
    Null = 0,
    SequenceChanged = 1,
    HorizontalZoomed = 2,
    VerticalZoomed = 3,
    Scrolled = 4,
    ActivePartChanged = 5,
    MeasureOffsetChanged = 6,
    RepeatMarkerChanged = 7,
    TimeSigSectionInfosChanged = 8,
    TempoSectionInfosChanged = 9,
    TimeSigTrackHeightChanged = 10,
    TempoTrackHeightChanged = 11,
    MasterTrackHeightChanged = 12,
    LaneFoldChanged = 13,
    TrackLaneHeightChanged = 14,
    VolumeLaneHeightChanged = 15,
    PanpotLaneHeightChanged = 16,
    ModelChanged = 17,
    PartNameChanged = 18,
    AllParameterSelectionChanged = 19,
    TimeSigSelectionChanged = 20,
    TempoSelectionChanged = 21,
    MasterVolumeSelectionChanged = 22,
    TrackSelectionChanged = 23,
    PartSelectionChanged = 24,
    TrackVolumeSelectionChanged = 25,
    PanpotSelectionChanged = 26,
    RecordingStart = 27,
    RecordingPositionChanged = 28,
    RecordingEnd = 29,
    TrackRecordingStateChanged = 30,
    SongPositionChanged = 31,
    TimeSigBeginEdit = 32,
    AudioEffectSelectorChanged = 33,
    ARAConnectionChanged = 34,
  };
}
