/*
 * Handles hover, button presses, pointer leave and keys on the track view for the arrow tool while
 * nothing else is under way. A left press in Idle captures the mouse and records where the press
 * fell in several coordinate spaces. It then finds the track control under the press and, inside
 * it, a part in a MIDI or audio track, a break point in a lane, or nothing. From that it sets the
 * shared target fields and the next Mode. Selection is cleared first when Ctrl is up and the press
 * hit empty space or an unselected break point. OnMouseMove, OnMouseLeftButtonDown and
 * OnMouseRightButtonDown return at once unless Mode is Idle, while OnMouseLeave and OnKeyDown act
 * in any Mode.
 */
namespace Ralleria.VOCALOID.TrackEditor
{
    using System;
    using System.Windows;
    using System.Windows.Ink;
    using System.Windows.Input;
    using Ralleria.VOCALOID.VSM;

    /// <summary>
    /// Idle behavior for the arrow tool. It only acts while Mode is Idle: a button press picks a
    /// target and moves Mode into a wait state, and the move and button-up handling that follows it
    /// is done outside this file.
    /// </summary>
    public class TrackViewArrowIdleBehavior : TrackViewIdleBehaviorBase
    {
        /// <summary>
        /// Subscribes the same five handlers that OnDetaching removes; the two lists must stay in
        /// step, or a detached behavior would keep reacting to the view's events.
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.MouseMove += OnMouseMove;
            AssociatedObject.MouseLeftButtonDown += OnMouseLeftButtonDown;
            AssociatedObject.MouseRightButtonDown += OnMouseRightButtonDown;
            AssociatedObject.MouseLeave += OnMouseLeave;
            AssociatedObject.KeyDown += OnKeyDown;
            DefaultCursor = null;
            // マウス位置によるカーソルの始動
            InvokeMouseMove();
        }

        /// <summary>
        /// Removes exactly the five handlers added in OnAttached, after the base class has
        /// detached.
        /// </summary>
        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.MouseMove -= OnMouseMove;
            AssociatedObject.MouseLeftButtonDown -= OnMouseLeftButtonDown;
            AssociatedObject.MouseRightButtonDown -= OnMouseRightButtonDown;
            AssociatedObject.MouseLeave -= OnMouseLeave;
            AssociatedObject.KeyDown -= OnKeyDown;
            DefaultCursor = null;
        }

        /// <summary>
        /// マウス移動イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            // While a press has moved Mode into any wait state, hovering does not change the
            // cursor here.
            if (Mode is not BehaviorMode.Idle)
            {
                return;
            }
            ChangeCursorMouseOver(e);
        }

        /// <summary>
        /// マウスの左ボタンが押されたとき
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A press arriving in any non-Idle Mode is ignored, so a second press during a pending
            // drag or double click does not overwrite the targets recorded by the first.
            if (Mode is not BehaviorMode.Idle)
            {
                return;
            }

            // All four must be present before anything is changed; sequence and vsmSequence are
            // used for selection and track indexes below, and leaving here keeps Mode at Idle with
            // the mouse not captured.
            if (MainWindow is null ||
                VM is not TrackEditorViewModel vm ||
                vm.Sequence is not Sequence sequence ||
                vm.VSMSequence is not WIVSMSequence vsmSequence)
            {
                return;
            }
            // ツールチップを非表示
            AssociatedObject.xToolTip.Visibility = Visibility.Hidden;
            // マウスキャプチャ
            if (AssociatedObject.CaptureMouse() is false)
            {
                // If capture fails the press is dropped with Mode still Idle, after the tooltip
                // has already been hidden; no target fields have been written yet.
                return;
            }
            // 選択イベント発行保留オブジェクトの生成
            using var selectionNotifier = new SelectionNotifier(sequence);
            // Ctrlキーの押下状態を退避
            IsPressedCtrlKey = (Keyboard.Modifiers & ModifierKeys.Control) > 0;
            // マウスダウンした余白位置を退避
            PtDownTrackView = e.GetPosition(AssociatedObject);
            // 余白選択矩形の初期化
            var rectAsobi = new Rect(PtDownTrackView.X, PtDownTrackView.Y, 0, 0);
            // Rect is a struct, so the local copy is inflated and then stored. Inflate grows each
            // side by SizeAsobi: a press at (100, 50) with SizeAsobi 4 by 3 gives a rect at (96,
            // 47) of size 8 by 6.
            rectAsobi.Inflate(SizeAsobi);
            RectAsobiTrackView = rectAsobi;
            // マウスダウンした余白位置をガイドキャンバスの座標位置に変換して退避
            PtDownTrackViewGuideCanvas = e.GetPosition(AssociatedObject.xGuideCanvas);
            // マウスダウン位置から、トラックコントロールを検索する
            var tcArgs = AssociatedObject.FindTrackControl(PtDownTrackView);
            // The last branch handles a press outside every track, where TrackControl is null or
            // of some other type.
            var tc = tcArgs.TrackControl;

            // The MIDI and audio branches run the same steps on different control types, so a
            // change to one must be made in the other too.
            if (tc is MidiTrackControl mtc)
            {
                // 操作対象トラックコントロールを保持
                TargetTrackControl = tc;
                // 操作対象トラックのインデックスを保持
                if (vsmSequence.IndexOf(tc.Track) is ulong index)
                {
                    // When IndexOf yields no ulong, TargetTrackIndex keeps whatever value the
                    // previous press left.
                    TargetTrackIndex = index;
                }
                // 操作対象トラックコントロール配下のキャンバスグリッドを保持
                TargetTrackControlCanvasGrid = mtc.xCanvasGrid;
                // トラックコントロールグリッドに対する座標位置を保持
                PtDownTrackControlCanvasGrid = e.GetPosition(mtc.xCanvasGrid);
                // キャンバスグリッド座標位置からパートを検索
                var findPartArgs = mtc.FindPart(PtDownTrackControlCanvasGrid, true);
                // A press on empty canvas inside a track clears the part and break point targets
                // and waits for a drag; the track control, its grid and the grid position stay
                // recorded.
                if (findPartArgs.UIPart is null ||
                    findPartArgs.UIPart.Part is null)
                {
                    // 検索結果がnullの場合、
                    // Ctrlが押下されていない場合は、全選択解除しトラックエディタを再描画する
                    if (IsPressedCtrlKey is false)
                    {
                        // Without Ctrl the current selection is dropped at once and the view
                        // redrawn; with Ctrl the selection is kept as it is.
                        sequence.SelectAllTrackEditorEvents(false);
                        VM.DoUpdateView(this, UpdateViewTypeFlag.AllParameterSelectionChanged);
                    }
                    // 操作対象パートを保持しない
                    TargetUIPart = null;
                    // 操作対象パートの左端はつかんでいない
                    IsEdgeLeft = false;
                    // 操作対象パートの右端はつかんでいない
                    IsEdgeRight = false;
                    // 操作対象ブレークポイントを保持しない
                    TargetBreakPoint = null;
                    // モードは、矢印ドラッグ待ちに移行
                    Mode = BehaviorMode.ArrowDragWait;
                }
                else
                {
                    // 操作対象のパートを保持する
                    TargetUIPart = findPartArgs.UIPart;
                    // 操作対象パートの左端をつかんだかどうかも保持する
                    IsEdgeLeft = findPartArgs.IsEdgeLeft;
                    // 操作対象パートの右端をつかんだかどうかも保持する
                    IsEdgeRight = findPartArgs.IsEdgeRight;
                    // [4.6.2対応] クリック直前のパートの選択状態を保持する
                    TargetUIPart.IsSelected = findPartArgs.UIPart.Part.IsSelected;
                    // 操作対象ブレークポイントを保持しない
                    TargetBreakPoint = null;
                    // 操作対象のパート選択状態が変わるかもしれないので、ここでパートとトラックの選択状態を退避しておく
                    OrgIsSelected = TargetUIPart.IsSelected;
                    // 新選択パートリストの有無は期待してよい（と思われる）が、念のため
                    if (vsmSequence.SelectedParts.Count >= 1)
                    {
                        // 新選択パートリスト末尾から、親トラックのインデックスを取得
                        if (vsmSequence.IndexOf(vsmSequence.SelectedParts[^1].Parent) is ulong idx)
                        {
                            // Reached only when at least one part is selected; it records the
                            // track of the last selected part, and if IndexOf yields nothing the
                            // earlier value is kept.
                            TargetLastTrackIndex = idx;
                        }
                        // else は考えない
                    }
                    // モードをパートダブルクリック待ちに移行
                    Mode = BehaviorMode.IsDoubleClick;
                }
            }
            else if (tc is AudioTrackControl atc)
            {
                // 操作対象トラックコントロールを保持
                TargetTrackControl = tc;
                // 操作対象トラックのインデックスを保持
                if (vsmSequence.IndexOf(tc.Track) is ulong index)
                {
                    TargetTrackIndex = index;
                }
                // 操作対象トラックコントロール配下のキャンバスグリッドを保持
                TargetTrackControlCanvasGrid = atc.xCanvasGrid;
                // トラックコントロールグリッドに対する座標位置を保持
                PtDownTrackControlCanvasGrid = e.GetPosition(atc.xCanvasGrid);
                // キャンバスグリッド座標位置からパートを検索
                var findPartArgs = atc.FindPart(PtDownTrackControlCanvasGrid, true);
                // Same empty-space handling as the MIDI branch: targets cleared, selection dropped
                // only without Ctrl, and Mode set to ArrowDragWait.
                if (findPartArgs.UIPart is null ||
                    findPartArgs.UIPart.Part is null)
                {
                    // 検索結果がnullの場合、
                    // Ctrlが押下されていない場合は、全選択解除しトラックエディタを再描画する
                    if (IsPressedCtrlKey is false)
                    {
                        sequence.SelectAllTrackEditorEvents(false);
                        VM.DoUpdateView(this, UpdateViewTypeFlag.AllParameterSelectionChanged);
                    }
                    // 操作対象パートを保持しない
                    TargetUIPart = null;
                    // 操作対象パートの左端はつかんでいない
                    IsEdgeLeft = false;
                    // 操作対象パートの右端はつかんでいない
                    IsEdgeRight = false;
                    // 操作対象ブレークポイントを保持しない
                    TargetBreakPoint = null;
                    // モードは、矢印ドラッグ待ちに移行
                    Mode = BehaviorMode.ArrowDragWait;
                }
                else
                {
                    // 操作対象のパートを保持する
                    TargetUIPart = findPartArgs.UIPart;
                    // 操作対象パートの左端をつかんだかどうかも保持する
                    IsEdgeLeft = findPartArgs.IsEdgeLeft;
                    // 操作対象パートの右端をつかんだかどうかも保持する
                    IsEdgeRight = findPartArgs.IsEdgeRight;
                    // [4.6.2対応] クリック直前のパートの選択状態を保持する
                    TargetUIPart.IsSelected = findPartArgs.UIPart.Part.IsSelected;
                    // 操作対象ブレークポイントを保持しない
                    TargetBreakPoint = null;
                    // 操作対象のパート選択状態が変わるかもしれないので、ここでパートとトラックの選択状態を退避しておく
                    OrgIsSelected = TargetUIPart.IsSelected;
                    // 新選択パートリストの有無は期待してよい（と思われる）が、念のため
                    if (vsmSequence.SelectedParts.Count >= 1)
                    {
                        // 新選択パートリスト末尾から、親トラックのインデックスを取得
                        if (vsmSequence.IndexOf(vsmSequence.SelectedParts[^1].Parent) is ulong idx)
                        {
                            TargetLastTrackIndex = idx;
                        }
                        // else は考えない
                    }
                    // モードをパートダブルクリック待ちに移行
                    Mode = BehaviorMode.IsDoubleClick;
                }
            }
            else if (tc is LaneControlBase lane)
            {
                // 操作対象トラックコントロールを保持
                TargetTrackControl = tc;
                // 操作対象トラックのインデックスを保持
                if (vsmSequence.IndexOf(tc.Track) is ulong index)
                {
                    // Lanes expose their grid through CanvasGrid rather than xCanvasGrid and are
                    // searched for break points instead of parts, so TargetUIPart, IsEdgeLeft and
                    // IsEdgeRight are cleared on both paths of this branch.
                    TargetTrackIndex = index;
                }
                // 操作対象トラックコントロール配下のキャンバスグリッドを保持
                TargetTrackControlCanvasGrid = lane.CanvasGrid;
                // トラックコントロールグリッドに対する座標位置を保持
                PtDownTrackControlCanvasGrid = e.GetPosition(lane.CanvasGrid);
                // キャンバスグリッド座標位置からブレークポイントを検索
                var findBreakPointArgs = lane.FindBreakPoint(PtDownTrackControlCanvasGrid);
                // Unlike the part searches, the result object itself may be null here, so both it
                // and its BreakPoint are checked.
                if (findBreakPointArgs is null || findBreakPointArgs.BreakPoint is null)
                {
                    // 検索結果がnullの場合、
                    // Ctrlが押下されていない場合は、全選択解除しトラックエディタを再描画する
                    if (IsPressedCtrlKey is false)
                    {
                        sequence.SelectAllTrackEditorEvents(false);
                        VM.DoUpdateView(this, UpdateViewTypeFlag.AllParameterSelectionChanged);
                    }
                    // 操作対象パートを保持しない
                    TargetUIPart = null;
                    // 操作対象パートの左端はつかんでいない
                    IsEdgeLeft = false;
                    // 操作対象パートの右端はつかんでいない
                    IsEdgeRight = false;
                    // 操作対象ブレークポイントを保持しない
                    TargetBreakPoint = null;
                    // モードは、矢印ドラッグ待ちに移行
                    Mode = BehaviorMode.ArrowDragWait;
                }
                else
                {
                    // A hit break point is selected by the time this branch ends, since both the
                    // Ctrl and non-Ctrl paths select it when it was not. Mode then depends on
                    // ClickCount: a second click without Ctrl goes to BreakPointIsDoubleClick, and
                    // any other press goes to BreakPointMoveWait.
                    var breakPoint = findBreakPointArgs.BreakPoint;
                    // Saved before the selection below may change it, so OrgIsSelected holds the
                    // pre-press state, for example false for a break point this press is about to
                    // select.
                    OrgIsSelected = breakPoint.IsSelected;
                    // With Ctrl the break point is added to the selection without touching others,
                    // and only the volume and panpot selection views are redrawn, even when
                    // nothing changed.
                    if (IsPressedCtrlKey)
                    {
                        // 非選択のブレークポイントを選択状態に変更
                        if (breakPoint.IsSelected is false)
                        {
                            breakPoint.IsSelected = true;
                        }
                        VM.DoUpdateView(this, UpdateViewTypeFlag.TrackVolumeSelectionChanged);
                        VM.DoUpdateView(this, UpdateViewTypeFlag.PanpotSelectionChanged);
                    }
                    else
                    {
                        // Without Ctrl, pressing an already selected break point leaves the whole
                        // selection as it is.
                        if (breakPoint.IsSelected is false)
                        {
                            // Ctrlキーが押されていない場合、
                            // 全ての選択イベントを解除し、
                            // ブレークポイントを選択状態にし
                            // トラックエディタを再描画する
                            sequence.SelectAllTrackEditorEvents(false);
                            // Clearing must come before selecting, or
                            // SelectAllTrackEditorEvents(false) would deselect this break point as
                            // well.
                            breakPoint.IsSelected = true;
                            VM.DoUpdateView(this, UpdateViewTypeFlag.AllParameterSelectionChanged);
                            if (sequence.HasActiveTrack)
                            {
                                // Runs only when the sequence reports an active track.
                                VM.ChangeActivePartAndTrack();
                            }
                        }
                    }
                    // 操作対象パートを保持しない
                    TargetUIPart = null;
                    // 操作対象パートの左端はつかんでいない
                    IsEdgeLeft = false;
                    // 操作対象パートの右端はつかんでいない
                    IsEdgeRight = false;
                    // 操作対象ブレークポイントを保持する
                    TargetBreakPoint = findBreakPointArgs;
                    // クリック直前の選択状態を保持する
                    TargetBreakPoint.IsSelected = findBreakPointArgs.BreakPoint.IsSelected;

                    // ダブルクリックに対するモードへの移行は行う
                    if (e.ClickCount == 2 && IsPressedCtrlKey is false)
                    {
                        // モードをブレークポイントダブルクリック待ちに移行
                        Mode = BehaviorMode.BreakPointIsDoubleClick;
                    }
                    else
                    {
                        // モードをブレークポイント移動待ちに移行
                        Mode = BehaviorMode.BreakPointMoveWait;
                    }
                }
            }
            else
            {
                // Ctrlキーが押されていない場合、
                // 全ての選択イベントを解除する
                if (IsPressedCtrlKey is false)
                {
                    // A press outside any track also clears the track control and its grid, and
                    // TargetTrackIndex falls back to 0.
                    sequence.SelectAllTrackEditorEvents(false);
                    VM.DoUpdateView(this, UpdateViewTypeFlag.AllParameterSelectionChanged);
                }
                // 操作対象トラックコントロールを保持しない
                TargetTrackControl = null;
                // 操作対象トラックのインデックスを保持しない
                TargetTrackIndex = 0;
                // 操作対象トラックコントロール配下のキャンバスグリッドを保持しない
                TargetTrackControlCanvasGrid = null;
                // 操作対象パートを保持しない
                TargetUIPart = null;
                // 操作対象パートの左端はつかんでいない
                IsEdgeLeft = false;
                // 操作対象パートの右端はつかんでいない
                IsEdgeRight = false;
                // 操作対象ブレークポイントを保持しない
                TargetBreakPoint = null;
                // モードは、矢印ドラッグ待ちに移行
                Mode = BehaviorMode.ArrowDragWait;
            }
        }

        /// <summary>
        /// マウスの右ボタンが押されたとき
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The right button only hides the tooltip, and only in Idle; OnMouseLeave hides it
            // whatever the Mode.
            if (Mode is not BehaviorMode.Idle)
            {
                return;
            }
            // ツールチップを非表示
            AssociatedObject.xToolTip.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// マウスがメインキャンバスから離れたとき
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnMouseLeave(object sender, MouseEventArgs e)
        {
            // ツールチップを非表示
            AssociatedObject.xToolTip.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// キーが押されたとき
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            // エスケープキーでマウスキャプチャを解放
            if (AssociatedObject.IsMouseCaptured)
            {
                // While the mouse is captured, every key press is marked handled so ordinary
                // handlers further along its route do not see it; only Escape also releases the
                // capture.
                if (e.Key == Key.Escape)
                {
                    AssociatedObject.ReleaseMouseCapture();
                }
                e.Handled = true;
            }
        }
    }
}
