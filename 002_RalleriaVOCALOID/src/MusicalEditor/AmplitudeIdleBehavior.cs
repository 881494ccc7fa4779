/*
 * Handles mouse and keys on the piano roll in amplitude mode while Mode is Idle. A mouse move
 * hit-tests the point, highlights the note under it, chooses a cursor and recolours the hovered
 * amplitude handle. A left press captures the mouse, stores the hit results (point, hit type,
 * handle type, note) and sets Mode to the state the hit calls for: song position jump, note
 * select, resize or move wait, double click, or AmplitudeEdit for a handle, which is the mode the
 * amplitude edit handlers require. A right press switches to NoteSingleSelect, and Escape while
 * capture is held clears the highlight and releases capture.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.MusicalEditor
{
    /// <summary>
    /// 振幅編集の待機時の処理を行うビヘイビアです。
    /// マウスカーソルによるハイライト表示の処理などが含まれます。
    /// </summary>
    public class AmplitudeIdleBehavior : PianorollViewIdleBehaviorBase
    {
        // ------------------------------------------------------------
        //  Constructors
        // ------------------------------------------------------------
        #region Constructors

        #endregion Constructors

        // ------------------------------------------------------------
        //  Event handlers and overrides
        // ------------------------------------------------------------
        #region Event handlers and overrides

        /// <summary>
        /// アタッチ時の処理
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.MouseMove += OnMouseMove;
            AssociatedObject.MouseLeftButtonDown += OnMouseLeftButtonDown;
            AssociatedObject.MouseRightButtonDown += OnMouseRightButtonDown;
            AssociatedObject.KeyDown += OnKeyDown;
            // Called after the handlers are attached, so any mouse-move event it raises is already
            // handled by OnMouseMove and the highlight and cursor match the pointer at once.
            InvokeMouseMove();
        }

        /// <summary>
        /// デタッチ時の処理
        /// </summary>
        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.MouseMove -= OnMouseMove;
            AssociatedObject.MouseLeftButtonDown -= OnMouseLeftButtonDown;
            AssociatedObject.MouseRightButtonDown -= OnMouseRightButtonDown;
            AssociatedObject.KeyDown -= OnKeyDown;
        }

        /// <summary>
        /// マウス移動時の処理
        /// </summary>
        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            // ビヘイビアのモードが IDLE でない場合は無視
            if (Mode != BehaviorMode.Idle) return;

            // 各種情報の取得
            if (MusicalEditorVM is not MusicalEditorViewModel mvm) return;

            // マウスのX,Y位置変数
            Point mousePosition = e.GetPosition(AssociatedObject);

            // 現在マウスのある位置のノート情報を取得
            PianorollView.AmplitudeModeSearchResults amplitudeObject = AssociatedObject.SearchAmplitudeObject(mousePosition);

            // ノートのハイライト
            bool hasHighlightedNoteChanged;
            if (amplitudeObject.Note is null)
            {
                // True only when a note was highlighted before; e.g. leaving a note for empty
                // space gives true, moving within empty space gives false.
                hasHighlightedNoteChanged = mvm.HighlightedNote is not null;
                mvm.HighlightedNote = null;
            }
            else
            {
                // False only when the same note stays highlighted; a first highlight or a switch
                // to another note gives true.
                hasHighlightedNoteChanged = !(mvm.HighlightedNote?.Equals(amplitudeObject.Note) ?? false);
                mvm.HighlightedNote = amplitudeObject.Note;
            }

            // マウスカーソルの種類を変更する
            if (amplitudeObject.HitAmplitudeHandleType == AmplitudeHandleType.None)
            {
                // Cursor order: any handle hit gives SizeNS; otherwise empty space gives Arrow, a
                // note edge SizeWE, a note body Hand, and any other hit Arrow.
                if (amplitudeObject.Note is null)
                {
                    AssociatedObject.Cursor = Cursors.Arrow;
                }
                else if (amplitudeObject.IsEdgeLeft || amplitudeObject.IsEdgeRight)
                {
                    AssociatedObject.Cursor = Cursors.SizeWE;   // ←→
                }
                else if (amplitudeObject.HitObjectType == PianorollView.HitObjectTypeEnum.Note)
                {
                    AssociatedObject.Cursor = Cursors.Hand;
                }
                else
                {
                    AssociatedObject.Cursor = Cursors.Arrow;
                }
            }
            else
            {
                AssociatedObject.Cursor = Cursors.SizeNS;  // ↑↓
            }

            // 振幅曲線の再描画
            if (hasHighlightedNoteChanged)
            {
                // The curve is redrawn only when the highlighted note changed, not on every mouse
                // move.
                AssociatedObject.UpdateAmplitudeCurve();
            }

            // 選択された振幅ハンドルの色を変更する
            AssociatedObject.UpdateAmplitudeHandle(amplitudeObject.HitAmplitudeHandleType, mousePosition);
        }

        /// <summary>
        /// マウス左ボタン押下時の処理
        /// </summary>
        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // ビヘイビアのモードが IDLE でない場合は無視
            if (Mode != BehaviorMode.Idle) return;

            // 各種情報の取得
            if (MusicalEditorVM is not MusicalEditorViewModel mvm) return;
            if (mvm.Sequence is not Sequence sequence) return;

            // マウスイベントキャプチャー開始
            if (!AssociatedObject.CaptureMouse())
            {
                // If capture fails the press is ignored and Mode stays Idle.
                return;
            }

            // 選択状態通知の管理
            using (SelectionNotifier selectionNotifier = new(sequence))
            {
                // マウス左ボタンのダウンを保持
                MouseDownPoint = e.GetPosition(AssociatedObject);

                // 検索結果の保存
                PianorollView.AmplitudeModeSearchResults amplitudeObject = AssociatedObject.SearchAmplitudeObject(MouseDownPoint);
                HitObjectType = amplitudeObject.HitObjectType;
                HitAmplitudeHandleType = amplitudeObject.HitAmplitudeHandleType;

                // 操作対象のノートを保存
                MouseDownNote = (amplitudeObject.HitObjectType == PianorollView.HitObjectTypeEnum.Note) ? amplitudeObject.Note : null;
                // MouseDownNote is set only for a note-body hit and HandleNote only for a handle
                // hit, so at most one of them is non-null.
                HandleNote = (amplitudeObject.HitObjectType == PianorollView.HitObjectTypeEnum.Handle) ? amplitudeObject.Note : null;

                switch (HitObjectType)
                {
                    // 左クリック位置のオブジェクトに応じてモード変更
                    case PianorollView.HitObjectTypeEnum.None:
                        // Without Ctrl, a click on empty space clears the control parameter
                        // selection; with Ctrl that selection is kept.
                        if ((Keyboard.Modifiers & ModifierKeys.Control) == 0)
                        {
                            mvm.SelectAllControlParametersInActiveTrack(false);
                            mvm.DoUpdateView(this, UpdateViewTypeFlag.ControlParameterSelectionChanged);
                        }

                        // アクティブパートも変更できるように、編集モードに入る前にアクティブパートを変更しておく
                        mvm.ChangeActivePart(MouseDownPoint);

                        // モードをSongPositionJumpにする
                        Mode = BehaviorMode.SongPositionJump;
                        break;

                    case PianorollView.HitObjectTypeEnum.Note:
                        // Returns with Mode still Idle when the note has no MIDI part.
                        if (MouseDownNote?.Parent is not WIVSMMidiPart part) return;

                        // 左端右端データ取得
                        IsNoteEdgeLeft = amplitudeObject.IsEdgeLeft;
                        IsNoteEdgeRight = amplitudeObject.IsEdgeRight;

                        // 選択状態の保存
                        OrgIsSelected = MouseDownNote.IsSelected;

                        // 操作対象ノートの設定
                        sequence.SetPreferableNote(MouseDownNote);

                        // Ctrl+左クリックは Ctrl 選択モードにする
                        if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
                        {
                            // Ctrl+click plays the guide sound and enters Ctrl-select without
                            // clearing the control parameter selection or changing the active
                            // part.
                            mvm.PlaybackGuideSound(part, MouseDownNote.NoteNumber, MouseDownNote.Phonemes, MouseDownNote.LangID);
                            Mode = BehaviorMode.NoteCtrlSelect;
                            AssociatedObject.Cursor = null;
                            break;
                        }

                        // 保存済みのコントロールパラメータ選択を解除する
                        mvm.SelectAllControlParametersInActiveTrack(false);
                        mvm.DoUpdateView(this, UpdateViewTypeFlag.ControlParameterSelectionChanged);

                        // 操作対象ノートのパートがアクティブパートでない場合は、アクティブパートを変更する
                        if (!part.Equals(mvm.ActivePart))
                        {
                            // The active part is switched before selection changes, so the select
                            // call below works on the track that holds the clicked note.
                            mvm.ChangeActivePart(part);
                        }

                        // 未選択状態の場合は、PreferableNote以外のノートを非選択状態に設定
                        if (!MouseDownNote.IsSelected)
                        {
                            // An unselected note becomes the only selection; clicking a note that
                            // is already selected keeps the existing multi-selection.
                            sequence.SelectNoteAndDeselectOtherNotesInActiveTrack(MouseDownNote);
                            mvm.DoUpdateView(this, UpdateViewTypeFlag.NoteSelectionChanged);
                        }

                        // ダブルクリックを優先処理する
                        if (e.ClickCount == 2)
                        {
                            // A double click sets IsDoubleClick before the guide sound and edge
                            // checks, so neither runs for the second click.
                            Mode = BehaviorMode.IsDoubleClick;
                            break;
                        }

                        // ガイド再生を行う
                        mvm.PlaybackGuideSound(part, MouseDownNote.NoteNumber, MouseDownNote.Phonemes, MouseDownNote.LangID);

                        // 左右のエッジは優先処理する
                        if (IsNoteEdgeRight)
                        {
                            // When both edges are reported the right edge wins.
                            Mode = BehaviorMode.NoteResizeRightWait;
                        }
                        else if (IsNoteEdgeLeft)
                        {
                            Mode = BehaviorMode.NoteResizeLeftWait;
                        }
                        else
                        {
                            Mode = BehaviorMode.NoteMoveWait;
                        }
                        break;

                    case PianorollView.HitObjectTypeEnum.Handle:
                        // A handle hit whose note has no MIDI part returns with Mode still Idle.
                        if (HandleNote?.Parent is not WIVSMMidiPart wpart) return;

                        // 操作対象ノートのパートがアクティブパートでない場合は、アクティブパートを変更する
                        if (!wpart.Equals(mvm.ActivePart))
                        {
                            mvm.ChangeActivePart(wpart);
                        }

                        // 操作対象ノートの設定
                        sequence.SetPreferableNote(HandleNote);

                        // 未選択状態の場合は、PreferableNote以外のノートを非選択状態に設定
                        if (!HandleNote.IsSelected)
                        {
                            // An unselected handle note becomes the only selection, so the
                            // amplitude edit changes it alone; a selected one keeps the whole
                            // selection, whose notes the edit behavior all update together.
                            sequence.SelectNoteAndDeselectOtherNotesInActiveTrack(HandleNote);
                            mvm.DoUpdateView(this, UpdateViewTypeFlag.NoteSelectionChanged);
                        }

                        // ガイド再生を行う
                        mvm.PlaybackGuideSound(wpart, HandleNote.NoteNumber, HandleNote.Phonemes, HandleNote.LangID);

                        // 振幅ハンドルドラッグ開始
                        AssociatedObject.BeginMoveAmplitudeHandle(HandleNote, HitAmplitudeHandleType, MouseDownPoint);
                        // Capture is already held, so the moves and release of this drag reach the
                        // view, where the amplitude edit handlers act on the AmplitudeEdit mode.
                        Mode = BehaviorMode.AmplitudeEdit;
                        break;
                }

                // 直前のガイド再生音のノート番号を記録する
                if (HitObjectType == PianorollView.HitObjectTypeEnum.Note && MouseDownNote != null)
                {
                    // Recorded only for note-body hits; a handle hit plays the guide sound without
                    // updating this number.
                    AssociatedObject.LastGuideSoundNumber = MouseDownNote.NoteNumber;
                }
            }
        }

        /// <summary>
        /// マウス右ボタン押下時の処理
        /// </summary>
        private void OnMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // ビヘイビアのモードが IDLE でない場合は無視
            if (Mode != BehaviorMode.Idle) return;

            // モードをNoteSingleSelectにする
            Mode = BehaviorMode.NoteSingleSelect;
        }

        /// <summary>
        /// キー押下時の処理
        /// </summary>
        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            // While capture is held, every key is marked handled so it does not travel on; only
            // Escape acts, clearing the highlight and releasing capture, which raises
            // LostMouseCapture on the view.
            if (AssociatedObject.IsMouseCaptured)
            {
                if (e.Key == Key.Escape)
                {
                    if (MusicalEditorVM != null)
                    {
                        MusicalEditorVM.HighlightedNote = null;
                    }
                    AssociatedObject.ReleaseMouseCapture();
                }
                e.Handled = true;
            }
        }
        #endregion
    }
}
