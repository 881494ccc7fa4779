/*
 * Defines the singer editor's view-update callback and the flag naming what changed.
 */
using System;

using Ralleria.VOCALOID.VSM;


namespace Ralleria.VOCALOID.SingerEditor
{
  // SingerEditorのview更新通知
  public delegate void UpdateViewCallback(
      Object sender,
      UpdateViewTypeFlag typeFlags,
      UpdateObserverNotifyEventArgs observer = null,
      object addition = null
  );

  /// <summary>
  /// SingerEditor側で行われたView更新に関するイベントの種別
  /// </summary>
  public enum UpdateViewTypeFlag
  {
    /// <summary>
    /// This enum's zero member is None, not Null as in the other editors; values 0 to 5 are
    /// explicit.
    /// </summary>
    None = 0,
    SequenceChanged = 1,
    RefreshMidiPartInspector = 2,
    ModelChanged = 3,
    /// <summary>
    /// 選択状態の設定/解除
    /// </summary>
    SelectionSetClearPerDivision = 4,
    /// <summary>
    /// 選択状態以外の変更
    /// </summary>
    UnstatusedChangedPerDivision = 5
  };
}
