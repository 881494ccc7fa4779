namespace Ralleria.VOCALOID.MusicalEditor
{
  /// <summary>
  /// スピーチバブル種類
  /// </summary>
  public enum SpeechBubbleType
  {
    /// <summary>
    /// The values are implicit (Top is 0, Right is 7), so reordering the members changes them.
    /// </summary>
    Top,
    TopLeft,
    TopRight,
    Bottom,
    BottomLeft,
    BottomRight,
    Left,
    Right
  }

  /// <summary>
  /// DragStatusEnumの種別です.
  /// </summary>
  public enum DragStatusEnum:int
  {
    /// <summary>
    /// アイドル状態です.
    /// </summary>
    Idle=0,
    /// <summary>
    /// 範囲選択します.
    /// </summary>
    RangeSelection=1,
    /// <summary>
    /// オブジェクトを移動します.
    /// </summary>
    MoveObject=2,
    /// <summary>
    /// オブジェクトを追加します.
    /// </summary>
    DragInsert=3,
  }

  /// <summary>
  /// 振幅ハンドルの種別です.
  /// </summary>
  public enum AmplitudeHandleType
  {
    /// <summary>
    /// None is 0, so the default value means no handle is grabbed.
    /// </summary>
    None = 0,
    Whole = 1,
    Start = 2,
    End = 3,
  }

  /// <summary>
  /// ノート作成時のパートの扱いです.
  /// </summary>
  public enum CreateNoteRule
  {
    /// <summary>
    /// NotCreate is 0, so an unset rule creates no part.
    /// </summary>
    NotCreate = 0,
    ExtendNearbyPart = 1,
    ExtendPreviousPart = 2,
  }

  /// <summary>
  /// 編集ツールの候補です.
  /// </summary>
  public enum NomineeEditToolType
  {
    /// <summary>
    /// This has the same names and numbers as TrackEditor.NomineeEditToolType, but it is a distinct
    /// type. Moving a value between the two needs an explicit cast, which holds only while the
    /// numbers stay equal.
    /// </summary>
    Pencil = 0,
    Line = 1,
    Other = 2,
  }

  /// <summary>
  /// パラメータビューのツールグループ一覧を隠します.
  /// </summary>
  public delegate void ParameterViewHideToolGroupListEvent();

  /// <summary>
  /// パートの伸縮方法です.
  /// </summary>
  public enum PartStretchType
  {
    Bar = 0,
    UpperBoundEndTick = 1,
  }

  /// <summary>
  /// ピアノロールビューのツールグループ一覧を隠します.
  /// </summary>
  public delegate void PianorollViewHideToolGroupListEvent();

  /// <summary>
  /// ピッチハンドルの種別です.
  /// </summary>
  public enum PitchHandleType
  {
    /// <summary>
    /// None is 0, so the default value means no pitch handle is grabbed.
    /// </summary>
    None = 0,
    Fine = 1,
    DriftStart = 2,
    DriftEnd = 3,
    ScalingOrigin = 4,
    TransitionStart = 5,
    TransitionEnd = 6,
  }

  /// <summary>
  /// ビブラートハンドルの種別です.
  /// </summary>
  public enum VibratoHandleType
  {
    /// <summary>
    /// None is 0, so the default value means no vibrato handle is grabbed.
    /// </summary>
    None = 0,
    Rate = 1,
    Duration = 2,
    Depth = 3,
    LeadingDepth = 4,
    FollowingDepth = 5,
  }
}
