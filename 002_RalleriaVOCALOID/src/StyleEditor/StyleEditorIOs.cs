using System;

using Ralleria.VOCALOID.VSM;


namespace Ralleria.VOCALOID.StyleEditor
{
    // StyleEditorのView更新通知
    public delegate void UpdateViewCallback(
        Object sender,
        UpdateViewTypeFlag typeFlags,
        UpdateObserverNotifyEventArgs observer = null,
        object addition = null
    );

    /// <summary>
    /// StyleEditor側で行われたView更新に関するイベントの種別
    /// </summary>
    public enum UpdateViewTypeFlag
    {
        /// <summary>
        /// 更新なし
        /// </summary>
        None = 0,

        /// <summary>
        /// スタイル及び歌唱スキルの変更
        /// </summary>
        StyleAndSingingSkillChanged = 1,

        /// <summary>
        /// MidiPartInspectorの更新
        /// </summary>
        RefreshMidiPartInspector = 2,

        /// <summary>
        /// modelの変更
        /// </summary>
        ModelChanged = 3,

        /// <summary>
        /// 選択状態の変更
        /// </summary>
        SelectionChanged = 4,

        /// <summary>
        /// 再生位置の変更
        /// </summary>
        CurrentTickChanged = 5,

        /// <summary>
        /// Undoの実行
        /// </summary>
        Undone = 6,

        /// <summary>
        /// Redoの実行
        /// </summary>
        Redone = 7,
    };
}
