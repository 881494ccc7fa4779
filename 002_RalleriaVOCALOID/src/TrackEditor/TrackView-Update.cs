/*
 * Keeps the stacked track view in line with the view model and draws the temporary overlays used
 * by editing gestures. UpdateView, subscribed in OnLoaded, dispatches on the update flag: a
 * changed sequence rebuilds the panel, model notifications remove or reorder controls, and
 * selection changes repaint parts. Each track is shown as a row, a volume lane and a panpot lane
 * in that order, and the panel ends with one margin Border; BuildTrackStackPanel,
 * InsertTrackControls and SortTrackControls all restore this layout, which the height sums
 * elsewhere depend on. ChangeBehavior swaps the attached behaviors for each edit mode. The Begin,
 * Update and End methods size rectangles for part insertion and rubber-band selection. BeginMove
 * builds nominee copies of the selected parts, notes, waveforms and breakpoints, which the Move
 * methods reposition and ClearNominees discards.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Linq;
using System.Windows.Media;
using Microsoft.Xaml.Behaviors;
using Ralleria.VOCALOID.VSM;
using Ralleria.VOCALOID.MusicalEditor;

namespace Ralleria.VOCALOID.TrackEditor
{
    public partial class TrackView
    {
        protected override void UpdateView(object sender, UpdateViewTypeFlag typeFlags, UpdateObserverNotifyEventArgs observer = null, object addition = null)
        {
            // A Null flag carries no work.
            if (typeFlags == UpdateViewTypeFlag.Null)
                return;

            if (!(DataContext is TrackEditorViewModel viewModel))
                return;

            switch (typeFlags)
            {
                case UpdateViewTypeFlag.SequenceChanged:
                    // A new sequence discards every control and rebuilds the panel from the
                    // sequence's tracks.
                    BuildTrackStackPanel(viewModel);
                    // Only when the view is scrolled away from the origin is the direct scroll
                    // re-sent. It is reset to 0 first, so the second write differs from the first
                    // even when the offset has not changed.
                    if (0 < HorizontalOffset)
                    {
                        HorizontalDirectScroll = 0;
                        HorizontalDirectScroll = -HorizontalOffset;
                    }
                    if (0 < VerticalOffset)
                    {
                        VerticalDirectScroll = 0;
                        VerticalDirectScroll = -VerticalOffset;
                    }
                    // The nominee track draws with its own copy of the horizontal scale, so it is
                    // refreshed after the zoom limits are recomputed.
                    viewModel.OptimizeHorizontalZoomIndexMinimum();
                    xNomineeTrack.WidthPerTick = viewModel.WidthPerTick;
                    break;
                case UpdateViewTypeFlag.HorizontalZoomed:
                    // The song position line's x depends on WidthPerTick, so it is moved on every
                    // horizontal zoom.
                    MoveSongPosition();
                    xNomineeTrack.WidthPerTick = viewModel.WidthPerTick;
                    // In scissors mode a synthetic MouseMove with timestamp 0 is raised on this
                    // view. Handlers listening for mouse moves then run again at the new zoom
                    // without the pointer moving.
                    if (viewModel.EditorMode.Mode == EditMode.Scissors)
                    {
                        var arg = new MouseEventArgs(Mouse.PrimaryDevice, 0);
                        arg.RoutedEvent = Mouse.MouseMoveEvent;
                        this.RaiseEvent(arg);
                    }
                    break;
                case UpdateViewTypeFlag.ActivePartChanged:
                case UpdateViewTypeFlag.AllParameterSelectionChanged:
                case UpdateViewTypeFlag.PartSelectionChanged:
                    // Selection and active part changes only need the parts repainted; the
                    // controls themselves stay.
                    RedrawAllParts();
                    break;
                case UpdateViewTypeFlag.ModelChanged:
                    if (observer != null)
                    {
                        // The type checks are exact, so only notifications about MIDI or audio
                        // tracks reach the insert, remove and reorder handling.
                        if (observer.ObjectsType == typeof(WIVSMMidiTrack) || observer.ObjectsType == typeof(WIVSMAudioTrack))
                        {
                            switch (observer.NotifyType)
                            {
                                // DidInsert makes no change to the panel in this method.
                                case VSMNotifyType.DidInsert:
                                    break;
                                case VSMNotifyType.DidRemove:
                                    // The notification objects are filtered to tracks before their
                                    // controls are removed.
                                    var removedTracks = from object x in observer.Objects where x is WIVSMTrack select (WIVSMTrack)x;
                                    RemoveTrackControls(viewModel, removedTracks.ToList());
                                    break;
                                case VSMNotifyType.DidUpdatePos:
                                    // A position update of tracks means a reorder, so the panel is
                                    // rebuilt in sequence order.
                                    SortTrackControls(viewModel);
                                    break;
                            }
                        }
                        else if (observer.ObjectsType == typeof(WIVSMMidiPart) && observer.NotifyType == VSMNotifyType.DidUpdatePos)
                        {
                            // Only when the musical editor is shown is it scrolled to follow moved
                            // MIDI parts.
                            if (viewModel.MainVM?.IsMusicalEditorShown == true)
                            {
                                // 選択されているパートの中で最も前にあるパートへスクロールする
                                WIVSMMidiPart topPart = null;
                                // Finds the selected moved part with the smallest AbsPosTick; when
                                // ticks are equal the first one found is kept.
                                var selectedParts = observer.Objects.OfType<WIVSMMidiPart>().Where(x => x.IsSelected);
                                foreach (var x in selectedParts)
                                {
                                    if (topPart == null)
                                    {
                                        topPart = x;
                                    }
                                    else
                                    {
                                        if (x.AbsPosTick.Value < topPart.AbsPosTick.Value)
                                        {
                                            topPart = x;
                                        }
                                    }
                                }
                                if (topPart != null)
                                {
                                    var musicalVM = viewModel.MusicalEditorVM;
                                    // This return leaves UpdateView entirely; nothing follows it
                                    // in the method.
                                    if (musicalVM == null)
                                        return;
                                    musicalVM.ScrollToPart(topPart, PartScrollType.PartHeadLeft, VSMAbsTick.Zero);
                                }
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Detaches every existing child before clearing the panel. Clearing Track and calling
        /// RemoveUpdateViewEvent stops rows and lanes from reacting to updates, and
        /// ClearAllBindings releases their zoom bindings.
        /// </summary>
        private void BuildTrackStackPanel(TrackEditorViewModel vm)
        {
            foreach (UIElement child in xTrackStackPanel.Children)
            {
                if (child is TrackControlLaneControlBase traneControl)
                {
                    traneControl.Track = null;
                    traneControl.RemoveUpdateViewEvent();
                }

                BindingOperations.ClearAllBindings(child);
            }
            xTrackStackPanel.Children.Clear();

            if (vm?.VSMSequence is WIVSMSequence vseq)
            {
                // All tracks of the sequence are inserted; InsertTrackControls also sorts them and
                // appends the margin Border.
                InsertTrackControls(vm, vseq.Tracks);
            }

            // 下方向に少し空白を足しておく
            var bottomMargin = new Border();
            bottomMargin.Style = FindResource("TrackEditorViewBttomMarginStyle") as Style;
            xTrackStackPanel.Children.Add(bottomMargin);
        }

        /// <summary>
        /// Creates the row, volume lane and panpot lane for each listed track, walking the sequence
        /// so that tracks not in the sequence are ignored. A track that already has a MIDI or audio
        /// row gets no new controls.
        /// </summary>
        public void InsertTrackControls(TrackEditorViewModel vm, List<WIVSMTrack> insertTracks)
        {
            // The three zoom bindings have no Source, so they resolve against the control's
            // DataContext. DividePartLine is bound to this view and only for track rows.
            void setBinding(TrackControlLaneControlBase ctrl)
            {
                Binding bd = new Binding("SliderVerticalZoom");
                bd.Mode = BindingMode.OneWay;
                ctrl.SetBinding(TrackEditorViewModel.SliderVerticalZoomProperty, bd);
                bd = new Binding("ViewCanvasHorizontalZoom");
                bd.Mode = BindingMode.OneWay;
                ctrl.SetBinding(TrackEditorViewModel.ViewCanvasHorizontalZoomProperty, bd);
                bd = new Binding("ViewCanvasVerticalZoom");
                bd.Mode = BindingMode.OneWay;
                ctrl.SetBinding(TrackEditorViewModel.ViewCanvasVerticalZoomProperty, bd);
                var trackBase = ctrl as TrackControlBase;
                if (trackBase != null)
                {
                    bd = new Binding("DividePartLine");
                    bd.Mode = BindingMode.OneWay;
                    bd.Source = this;
                    trackBase.SetBinding(DividePartLineProperty, bd);
                }
            }

            // With no sequence or no list, nothing is created and no sort takes place.
            if (!(vm?.VSMSequence is WIVSMSequence vseq) || insertTracks == null)
                return;

            foreach (WIVSMTrack t in vseq.Tracks)
            {
                foreach (WIVSMTrack insertTrack in insertTracks)
                {
                    // Only the matching entry of insertTracks is processed for the current
                    // sequence track.
                    if (!t.Equals(insertTrack))
                        continue;

                    // すでに表示されているなら作らない
                    bool exists = false;
                    // Existing rows are recognised only as MidiTrackControl or AudioTrackControl
                    // children; lanes are not checked.
                    foreach (var item in xTrackStackPanel.Children)
                    {
                        var midtrack = item as MidiTrackControl;
                        if (midtrack != null)
                        {
                            var track = midtrack.Track;
                            if (track != null && track.Equals(insertTrack))
                            {
                                exists = true;
                                break;
                            }
                            continue;
                        }
                        var audtrack = item as AudioTrackControl;
                        if (audtrack != null)
                        {
                            var track = audtrack.Track;
                            if (track != null && track.Equals(insertTrack))
                            {
                                exists = true;
                                break;
                            }
                        }
                    }

                    // This break leaves only the inner loop, so the next sequence track is still
                    // processed.
                    if (exists)
                        break;

                    TrackControlBase trackControl = null;
                    // Both Midi and MidiAi tracks get a MidiTrackControl. Each row is given a new
                    // wrapper built from insertTrack, and a track of any other type gets no
                    // controls.
                    switch (insertTrack.Type)
                    {
                        case VSMTrackType.Midi:
                        case VSMTrackType.MidiAi:
                            {
                                trackControl = new MidiTrackControl()
                                {
                                    Track = new WIVSMMidiTrack(insertTrack),
                                };
                                break;
                            }
                        case VSMTrackType.Audio:
                            {
                                trackControl = new AudioTrackControl()
                                {
                                    Track = new WIVSMAudioTrack(insertTrack),
                                };
                                break;
                            }
                    }

                    if (trackControl == null)
                        break;

                    if (trackControl.Track == null)
                        break;

                    trackControl.Background = new SolidColorBrush(Colors.Transparent);
                    trackControl.ClipToBounds = false;
                    trackControl.SnapsToDevicePixels = true;
                    // Row height is the track's stored lane height times the vertical zoom, passed
                    // through NormalizeTrackHeight.
                    trackControl.DrawHeight = TrackEditorViewModel.NormalizeTrackHeight(trackControl.Track.HeightTrackLane * vm.SliderVerticalZoom);

                    // The row is added before its bindings and update subscription.
                    // RemoveTrackControls and BuildTrackStackPanel undo this subscription with
                    // RemoveUpdateViewEvent.
                    xTrackStackPanel.Children.Add(trackControl);

                    setBinding(trackControl);
                    trackControl.AddUpdateViewEvent();

                    // The lane shares the row's wrapper object as its Track. Clipping follows the
                    // fold state, so a folded lane's content does not draw outside its zero
                    // height.
                    var volumeLaneControl = new VolumeLaneControl()
                    {
                        Background = new SolidColorBrush(Colors.Transparent),
                        ClipToBounds = trackControl.Track.IsFoldedVolumeLane,
                        SnapsToDevicePixels = true,
                        Track = trackControl.Track,
                    };
                    // A folded lane gets height 0; FindBreakPoints relies on this to skip it.
                    volumeLaneControl.DrawHeight = volumeLaneControl.Track.IsFoldedVolumeLane ? 0 : TrackEditorViewModel.NormalizeTrackHeight(volumeLaneControl.Track.HeightVolumeLane * vm.SliderVerticalZoom);
                    xTrackStackPanel.Children.Add(volumeLaneControl);

                    setBinding(volumeLaneControl);
                    volumeLaneControl.AddUpdateViewEvent();

                    var panpotLaneControl = new PanpotLaneControl()
                    {
                        Background = new SolidColorBrush(Colors.Transparent),
                        ClipToBounds = trackControl.Track.IsFoldedPanpotLane,
                        SnapsToDevicePixels = true,
                        Track = trackControl.Track,
                    };
                    panpotLaneControl.DrawHeight = panpotLaneControl.Track.IsFoldedPanpotLane ? 0 : TrackEditorViewModel.NormalizeTrackHeight(panpotLaneControl.Track.HeightPanpotLane * vm.SliderVerticalZoom);
                    xTrackStackPanel.Children.Add(panpotLaneControl);

                    setBinding(panpotLaneControl);
                    panpotLaneControl.AddUpdateViewEvent();

                    // The row's canvas is initialised only after both of its lanes are in the
                    // panel.
                    trackControl.InitDrawCanvas();
                    break;
                }
            }

            // New controls were appended after the old margin Border, so sorting is needed to
            // restore sequence order and put the Border back at the end.
            SortTrackControls(vm);
        }

        /// <summary>
        /// Removes every row and lane whose Track equals a removed track, undoing the update
        /// subscription and bindings set up in InsertTrackControls. The margin Border stays in
        /// place.
        /// </summary>
        private void RemoveTrackControls(TrackEditorViewModel vm, List<WIVSMTrack> tracks)
        {
            if (vm.VSMSequence == null)
                return;

            foreach (var track in tracks)
            {
                // ToArray materialises the matches first, so the panel is not modified while the
                // query over it is still being enumerated.
                foreach (var ctrl in xTrackStackPanel.Children.OfType<TrackControlLaneControlBase>().Where(ctrl => track.Equals(ctrl.Track)).ToArray())
                {
                    ctrl.RemoveUpdateViewEvent();
                    BindingOperations.ClearAllBindings(ctrl);
                    xTrackStackPanel.Children.Remove(ctrl);
                }
            }
        }

        /// <summary>
        /// Collects the rows, volume lanes and panpot lanes into three lists in sequence order,
        /// then refills the panel with them interleaved. It finishes with a new margin Border.
        /// </summary>
        private void SortTrackControls(TrackEditorViewModel vm)
        {
            if (!(vm?.VSMSequence is WIVSMSequence vseq))
                return;

            var tctrls = new List<TrackControlLaneControlBase>();
            var vctrls = new List<TrackControlLaneControlBase>();
            var pctrls = new List<TrackControlLaneControlBase>();

            var checker = vseq.Tracks;
            foreach (WIVSMTrack t in vseq.Tracks)
            {
                foreach (var track in checker)
                {
                    if (t.Equals(track))
                    {
                        foreach (var item in xTrackStackPanel.Children)
                        {
                            bool isTrk;
                            // Only MidiTrackControl and AudioTrackControl count as rows; lanes are
                            // sorted into their own lists below.
                            if (item is MidiTrackControl || item is AudioTrackControl)
                            {
                                isTrk = true;
                            }
                            else
                            {
                                isTrk = false;
                            }
                            if (isTrk)
                            {
                                if (!(item is TrackControlBase tcbase))
                                    continue;

                                if (tcbase?.Track?.Equals(track) == true)
                                    tctrls.Add(tcbase);
                            }
                            else if (item is VolumeLaneControl)
                            {
                                if (!(item is VolumeLaneControl vcbase))
                                    continue;
                                if (vcbase?.Track?.Equals(track) == true)
                                    vctrls.Add(vcbase);
                            }
                            else if (item is PanpotLaneControl)
                            {
                                if (!(item is PanpotLaneControl pcbase))
                                    continue;
                                if (pcbase?.Track?.Equals(track) == true)
                                    pctrls.Add(pcbase);
                            }
                        }
                    }
                }
            }

            // Children not collected above, including the old margin Border, are dropped from the
            // panel.
            xTrackStackPanel.Children.Clear();

            // Entry i of each list belongs to the i-th track that has a row. For tracks A and B
            // the order becomes A row, A volume, A panpot, B row, B volume, B panpot, then the
            // Border.
            for (int i = 0; i < tctrls.Count; i++)
            {
                if (i < tctrls.Count)
                    xTrackStackPanel.Children.Add(tctrls[i]);
                if (i < vctrls.Count)
                    xTrackStackPanel.Children.Add(vctrls[i]);
                if (i < pctrls.Count)
                    xTrackStackPanel.Children.Add(pctrls[i]);
            }

            // 下方向に少し空白を足しておく
            var bottomMargin = new Border();
            bottomMargin.Style = FindResource("TrackEditorViewBttomMarginStyle") as Style;
            xTrackStackPanel.Children.Add(bottomMargin);
        }

        /// <summary>
        /// Repaints every part of every row. MIDI rows repaint their MIDI parts, and other rows
        /// repaint audio parts when they are AudioTrackControl.
        /// </summary>
        private void RedrawAllParts()
        {
            foreach (var childAll in xTrackStackPanel.Children.OfType<TrackControlBase>())
            {
                if (childAll is MidiTrackControl)
                {
                    var control = childAll as MidiTrackControl;
                    if (control != null)
                    {
                        var track = control.Track;
                        if (track != null)
                        {
                            foreach (var part in track.Parts.OfType<WIVSMMidiPart>())
                            {
                                control.RedrawSelectChangedColorChangedPart(part);
                            }
                        }
                    }
                }
                else
                {
                    var control = childAll as AudioTrackControl;
                    if (control != null)
                    {
                        var track = control.Track;
                        if (track != null)
                        {
                            foreach (var part in track.Parts.OfType<WIVSMAudioPart>())
                            {
                                control.RedrawSelectChangedColorChangedPart(part);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// EditMode変更時のイベント処理
        /// </summary>
        /// <param name="args">イベントの引数</param>
        private void EditModePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            // The new mode arrives as a boxed value in the change arguments and is applied through
            // ChangeBehavior.
            ChangeBehavior((EditMode)args.NewValue);
        }

        /// <summary>
        /// Behaviorを変更する
        /// </summary>
        /// <param name="editMode">編集モード</param>
        private void ChangeBehavior(EditMode editMode)
        {
            //ツールチップを消去
            xMouseCursorGuide.Visibility = Visibility.Collapsed;
            // Both labels are hidden on every mode change, even when the swap below is skipped.
            xToolTip.Visibility = Visibility.Collapsed;
            BehaviorCollection bhvcol = Interaction.GetBehaviors(this);
            // While a gesture is active (IsIdleMode false) the behavior set is left as it is, and
            // the new mode is not applied by this call.
            if (!TrackViewBehaviorBase.IsIdleMode)
                return;

            // Each mode clears the collection and adds its own set in order; an edit mode not
            // listed here leaves the collection unchanged.
            switch (editMode)
            {
                case EditMode.Arrow:
                    {
                        // The arrow set covers selection by click and rectangle, part moves and
                        // resizes, breakpoint moves and double-clicks, and song position jumps.
                        bhvcol.Clear();

                        //マウスの移動を検出可能にする
                        bhvcol.Add(new TrackViewArrowIdleBehavior());

                        //ダブルクリック検出
                        bhvcol.Add(new TrackViewIsDoubleClickBehavior());

                        //矢印ツール時のイベント
                        bhvcol.Add(new TrackViewArrowDragWaitBehavior());
                        bhvcol.Add(new TrackViewRectangleSelectBehavior());

                        //パートの移動
                        bhvcol.Add(new TrackViewPartMoveWaitBehavior());
                        bhvcol.Add(new TrackViewPartMoveBehavior());

                        //パートの長さ変更
                        bhvcol.Add(new TrackViewPartResizeRightBehavior());
                        bhvcol.Add(new TrackViewPartResizeLeftBehavior());

                        //VolumeLaneControlのポイント移動
                        bhvcol.Add(new TrackViewBreakPointMoveWaitBehavior());
                        bhvcol.Add(new TrackViewTrackVolumeMoveBehavior());
                        bhvcol.Add(new TrackViewPanpotMoveBehavior());

                        //ポイントダブルクリック検出
                        bhvcol.Add(new TrackViewBreakPointIsDoubleClickBehavior());

                        bhvcol.Add(new TrackViewSongPositionJumpBehavior());
                    }
                    break;
                case EditMode.Pencil:
                    {
                        // The pencil set inserts MIDI parts and breakpoints point by point, and
                        // can also move and resize parts.
                        bhvcol.Clear();

                        //マウスの移動を検出可能にする
                        bhvcol.Add(new TrackViewPencilIdleBehavior());

                        //ダブルクリック検出
                        bhvcol.Add(new TrackViewIsDoubleClickBehavior());

                        //パートの追加
                        bhvcol.Add(new TrackViewMidiPartInsertWaitBehavior());
                        bhvcol.Add(new TrackViewMidiPartInsertBehavior());

                        //VolumeLaneControlのポイント追加
                        bhvcol.Add(new TrackViewBreakPointInsertWaitBehavior());
                        bhvcol.Add(new TrackViewTrackVolumeInsertBehavior());
                        bhvcol.Add(new TrackViewPanpotInsertBehavior());

                        //パートの移動
                        bhvcol.Add(new TrackViewPartMoveWaitBehavior());
                        bhvcol.Add(new TrackViewPartMoveBehavior());

                        //パートの長さ変更
                        bhvcol.Add(new TrackViewPartResizeRightBehavior());
                        bhvcol.Add(new TrackViewPartResizeLeftBehavior());

                        bhvcol.Add(new TrackViewSongPositionJumpBehavior());
                    }
                    break;
                case EditMode.Line:
                    {
                        // The line set matches the pencil set except that breakpoints are inserted
                        // through the line variants.
                        bhvcol.Clear();

                        //マウスの移動を検出可能にする
                        bhvcol.Add(new TrackViewLineIdleBehavior());

                        //ダブルクリック検出
                        bhvcol.Add(new TrackViewIsDoubleClickBehavior());

                        //パートの追加
                        bhvcol.Add(new TrackViewMidiPartInsertWaitBehavior());
                        bhvcol.Add(new TrackViewMidiPartInsertBehavior());

                        //VolumeLaneControlのポイント追加
                        bhvcol.Add(new TrackViewBreakPointLineInsertWaitBehavior());
                        bhvcol.Add(new TrackViewTrackVolumeLineInsertBehavior());
                        bhvcol.Add(new TrackViewPanpotLineInsertBehavior());

                        //パートの移動
                        bhvcol.Add(new TrackViewPartMoveWaitBehavior());
                        bhvcol.Add(new TrackViewPartMoveBehavior());

                        //パートの長さ変更
                        bhvcol.Add(new TrackViewPartResizeRightBehavior());
                        bhvcol.Add(new TrackViewPartResizeLeftBehavior());

                        bhvcol.Add(new TrackViewSongPositionJumpBehavior());
                    }
                    break;
                case EditMode.Scissors:
                    {
                        // The scissors set divides MIDI and audio parts and can move breakpoints,
                        // but it has no part move or resize behaviors.
                        bhvcol.Clear();

                        //マウスの移動を検出可能にする
                        bhvcol.Add(new TrackViewScissorsIdleBehavior());

                        //他の操作を検出可能にする
                        bhvcol.Add(new TrackViewMidiPartDivideBehavior());
                        bhvcol.Add(new TrackViewAudioPartDivideBehavior());

                        bhvcol.Add(new TrackViewBreakPointMoveWaitBehavior());
                        bhvcol.Add(new TrackViewTrackVolumeMoveBehavior());
                        bhvcol.Add(new TrackViewPanpotMoveBehavior());

                        //ポイントダブルクリック検出
                        bhvcol.Add(new TrackViewBreakPointIsDoubleClickBehavior());

                        bhvcol.Add(new TrackViewSongPositionJumpBehavior());
                    }
                    break;
            }

        }

        /// <summary>
        /// 歌唱開始タイミングのProperty変更時のイベント処理
        /// </summary>
        private void SongPositionPropertyChanged()
        {
            // Only the horizontal translation changes when the song position changes; the line
            // geometry itself stays.
            MoveSongPosition();
        }

        private void DrawSongPosition()
        {
            // The line runs from the top to the guide canvas height at x 0, and its horizontal
            // place comes from songPosTranslate. It is redrawn on resize, not on every position
            // change.
            pathSongPos.Data = new LineGeometry()
            {
                StartPoint = new Point(0, 0),
                EndPoint = new Point(0, xGuideCanvas.ActualHeight)
            };
        }

        private void MoveSongPosition()
        {
            var viewModel = DataContext as TrackEditorViewModel;
            if (viewModel != null)
                songPosTranslate.X = (int)(long)SongPosition * viewModel.WidthPerTick;
        }

        /// <summary>
        /// Shows the insert rectangle over targetTrack's row, starting at pos quantized down. Its
        /// top is the sum of the heights of all earlier rows and unfolded lanes.
        /// </summary>
        public void BeginInsertPartRectangle(WIVSMTrack targetTrack, double pos)
        {
            var viewModel = DataContext as TrackEditorViewModel;
            var vseq = viewModel?.VSMSequence;
            if (vseq == null)
                return;

            //トラックの縦位置を算出
            double nominalY = 0;
            foreach (var track in vseq.Tracks)
            {
                var trackControl = FindTrackControl(track);
                var volumeLaneControl = FindVolumeLaneControl(track);
                var panpotLaneControl = FindPanpotLaneControl(track);
                if (trackControl != null && track.Equals(targetTrack))
                {
                    // The rectangle takes the target row's height, and the loop stops before that
                    // row's own height is added.
                    xInsertPartRectangle.Height = trackControl.ActualHeight;
                    break;
                }
                if (trackControl != null)
                    nominalY += trackControl.ActualHeight;

                if (!track.IsFoldedVolumeLane && volumeLaneControl != null)
                    nominalY += volumeLaneControl.ActualHeight;

                if (!track.IsFoldedPanpotLane && panpotLaneControl != null)
                    nominalY += panpotLaneControl.ActualHeight;
            }

            // tmpThickness is shared with the other overlay methods, so every field used for the
            // margin is written here.
            tmpThickness.Left = viewModel.CalcQuantizedViewPosition(pos, QuantizeStrategy.Down);
            tmpThickness.Top = nominalY;
            tmpThickness.Right = 0;
            tmpThickness.Bottom = 0;
            xInsertPartRectangle.Fill = targetTrack.GetOverlayFillBrush();
            xInsertPartRectangle.Margin = tmpThickness;
            // Width starts at 0 and is set by UpdateInsertPartRectangle as the drag goes on.
            xInsertPartRectangle.Width = 0;
            xInsertPartRectangle.Visibility = Visibility.Visible;

        }

        public void UpdateInsertPartRectangle(VSMAbsTick absBegin, VSMAbsTick absEnd)
        {
            // Updates only while the rectangle is shown, between Begin and End.
            if (xInsertPartRectangle.Visibility == Visibility.Visible)
            {
                var viewModel = DataContext as TrackEditorViewModel;
                if (viewModel == null)
                    return;
                var nomPosBgn = viewModel.CalcTickToViewPosition(absBegin);
                var nomPosEnd = viewModel.CalcTickToViewPosition(absEnd);

                // Top is not rewritten here; it comes from whichever method last wrote the shared
                // tmpThickness, normally BeginInsertPartRectangle.
                tmpThickness.Left = nomPosBgn;
                tmpThickness.Right = 0;
                xInsertPartRectangle.Margin = tmpThickness;
                // Width is the view distance from begin to end. For view positions 200 and 320,
                // the rectangle is 120 wide.
                xInsertPartRectangle.Width = nomPosEnd - tmpThickness.Left;
            }
        }

        public void EndInsertPartRectangle()
        {
            // Size is reset along with visibility, so the next Begin starts from an empty
            // rectangle.
            xInsertPartRectangle.Width = 0;
            xInsertPartRectangle.Height = 0;
            xInsertPartRectangle.Visibility = Visibility.Collapsed;
        }

        public void BeginRectangleSelection(Point pt)
        {
            // The drag starts as an empty rectangle at the press point.
            tmpThickness.Left = pt.X;
            tmpThickness.Top = pt.Y;
            tmpThickness.Right = 0;
            tmpThickness.Bottom = 0;
            xDragRectangle.Margin = tmpThickness;
            xDragRectangle.Width = 0;
            xDragRectangle.Height = 0;
            xDragRectangle.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Rebuilds the rectangle so that its margin is always the top-left corner and its size is
        /// positive, whichever way the pointer has moved from ptStart. For a start of (100, 100)
        /// and a pointer at (60, 140), Left is 60, Top is 100, and the size is 40 by 40.
        /// </summary>
        public void UpdateRectangleSelection(Point pt, Point ptStart)
        {
            if (xDragRectangle.Visibility == Visibility.Visible)
            {
                if (0 <= pt.X - ptStart.X && 0 <= pt.Y - ptStart.Y)
                {
                    tmpThickness.Left = ptStart.X;
                    tmpThickness.Top = ptStart.Y;
                    tmpThickness.Right = 0;
                    tmpThickness.Bottom = 0;
                    xDragRectangle.Margin = tmpThickness;
                    xDragRectangle.Width = (pt.X - ptStart.X);
                    xDragRectangle.Height = (pt.Y - ptStart.Y);
                }
                else if (pt.X - ptStart.X < 0 && 0 <= pt.Y - ptStart.Y)
                {
                    tmpThickness.Left = pt.X;
                    tmpThickness.Top = ptStart.Y;
                    tmpThickness.Right = 0;
                    tmpThickness.Bottom = 0;
                    xDragRectangle.Margin = tmpThickness;
                    xDragRectangle.Width = (ptStart.X - pt.X);
                    xDragRectangle.Height = (pt.Y - ptStart.Y);
                }
                else if (0 <= pt.X - ptStart.X && pt.Y - ptStart.Y < 0)
                {
                    tmpThickness.Left = ptStart.X;
                    tmpThickness.Top = pt.Y;
                    tmpThickness.Right = 0;
                    tmpThickness.Bottom = 0;
                    xDragRectangle.Margin = tmpThickness;
                    xDragRectangle.Width = (pt.X - ptStart.X);
                    xDragRectangle.Height = (ptStart.Y - pt.Y);
                }
                else
                {
                    // Here the pointer is up and left of the start, so the pointer itself is the
                    // top-left corner.
                    tmpThickness.Left = pt.X;
                    tmpThickness.Top = pt.Y;
                    tmpThickness.Right = 0;
                    tmpThickness.Bottom = 0;
                    xDragRectangle.Margin = tmpThickness;
                    xDragRectangle.Width = Math.Abs(ptStart.X - pt.X);
                    xDragRectangle.Height = Math.Abs(ptStart.Y - pt.Y);
                }
            }
        }

        public void EndRectangleSelection()
        {
            xDragRectangle.Width = 0;
            xDragRectangle.Height = 0;
            xDragRectangle.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Builds nominee overlays for every selected part, plus nominee breakpoints for the volume
        /// and panpot lanes of tracks that have selected parts. Each nominee keeps original copies
        /// of position, value and track index next to the working fields.
        /// </summary>
        public void BeginMove()
        {
            var viewModel = DataContext as TrackEditorViewModel;
            var vseq = viewModel?.VSMSequence;
            if (vseq == null)
                return;

            // Fixed value ranges for volume and panpot are given to each nominee breakpoint.
            var minVol = WIVSMVolume.MinValue;
            var maxVol = WIVSMVolume.MaxValue;
            var minPan = WIVSMPanpot.MinValue;
            var maxPan = WIVSMPanpot.MaxValue;
            //トラック縦位置を算出
            double nomineeYPos = 0;
            foreach (var track in vseq.Tracks)
            {
                var trackIndex = vseq.IndexOf(track);
                // Tracks the sequence cannot index are skipped.
                if (!(trackIndex is ulong index))
                    continue;

                // One frozen brush is shared by every nominee of this track.
                var trackColorB = new SolidColorBrush(TrackColorTable.GetTrackOverlayColor(track.Color));
                if (trackColorB.CanFreeze)
                {
                    trackColorB.Freeze();
                }

                bool onNominated = false;
                //トラック上のすべてのパート
                foreach (var part in track.Parts)
                {
                    // The part lookup returns the row of the part's parent track.
                    var control = FindTrackControl(part);
                    if (control?.Track != null)
                    {
                        if (part.IsSelected)
                        {
                            var nominee = new UINomineePart
                            {
                                Part = part,
                                AbsPosTick = part.AbsBeginTick,
                                OriginalAbsPosTick = part.AbsBeginTick,
                                Y = nomineeYPos,
                                DurationTick = part.DurationTick,
                                OriginalDurationTick = part.DurationTick,
                                TrackIndex = (int)index,
                                OriginalTrackIndex = (int)index,
                                NomineeHeight = control.ActualHeight,
                                Background = trackColorB,
                                WidthPerTick = viewModel.WidthPerTick,
                            };
                            // Nominee parts live on xPartNomineeCanvas, which GetNomineeParts
                            // reads back and ClearNominees empties.
                            xPartNomineeCanvas.Children.Add(nominee);

                            onNominated = true;

                            // MIDI parts get a copy of their notes and audio parts get waveform
                            // segments; both are linked through RelatedControls.
                            if (control is MidiTrackControl midiTrackControl)
                            {
                                InsertNomineeNotesInPart(midiTrackControl, nominee);
                            }
                            else if (control is AudioTrackControl audioTrackControl)
                            {
                                InsertNomineeWaveforms(audioTrackControl, nominee);
                            }
                        }
                    }
                }
                // The row height is added after its parts, so lane nominees below start at the top
                // of the volume lane.
                var rowControl = FindTrackControl(track);
                if (rowControl != null)
                    nomineeYPos += rowControl.ActualHeight;
                // Lane nominees are built only for tracks that contributed a selected part. Each
                // lane then adds one AutomationNominees entry, which may be empty.
                if (onNominated)
                {
                    var volumeLaneControl = FindVolumeLaneControl(track);
                    if (volumeLaneControl != null)
                    {
                        var bps = new List<NomineeLaneBreakPoint>();
                        foreach (var bp in track.Volumes)
                        {
                            if (bp.IsSelected)
                            {
                                NomineeLaneBreakPoint nomineeBP = new NomineeLaneBreakPoint
                                {
                                    BreakPoint = bp,
                                    RelPosTick = bp.RelPosTick,
                                    OriginalRelPosTick = bp.RelPosTick,
                                    Y = nomineeYPos,
                                    Value = bp.Value,
                                    OriginalValue = bp.Value,
                                    TrackIndex = (int)index,
                                    OriginalTrackIndex = (int)index,
                                    Minimum = minVol,
                                    Maximum = maxVol,
                                    ViewHeight = volumeLaneControl.ActualHeight,
                                };
                                bps.Add(nomineeBP);
                            }
                        }
                        nomineeYPos += volumeLaneControl.ActualHeight;
                        // The lane height goes with the list so the nominee track can map values
                        // to y the same way as the lane.
                        xNomineeTrack.Nominees.Add(new AutomationNominees(bps, volumeLaneControl.ActualHeight));
                    }
                    var panpotLaneControl = FindPanpotLaneControl(track);
                    if (panpotLaneControl != null)
                    {
                        var bps = new List<NomineeLaneBreakPoint>();
                        foreach (var bp in track.Panpots)
                        {
                            if (bp.IsSelected)
                            {
                                NomineeLaneBreakPoint nomineeBP = new NomineeLaneBreakPoint
                                {
                                    BreakPoint = bp,
                                    RelPosTick = bp.RelPosTick,
                                    OriginalRelPosTick = bp.RelPosTick,
                                    Y = nomineeYPos,
                                    Value = bp.Value,
                                    OriginalValue = bp.Value,
                                    TrackIndex = (int)index,
                                    OriginalTrackIndex = (int)index,
                                    Minimum = minPan,
                                    Maximum = maxPan,
                                    ViewHeight = panpotLaneControl.ActualHeight,
                                };
                                bps.Add(nomineeBP);
                            }
                        }
                        nomineeYPos += panpotLaneControl.ActualHeight;
                        xNomineeTrack.Nominees.Add(new AutomationNominees(bps, panpotLaneControl.ActualHeight));
                    }
                }
            }
            // The nominee track draws its entries itself, so it is invalidated once after all
            // entries are added.
            xNomineeTrack.InvalidateVisual();
        }

        /// <summary>
        /// Adds a copy of the part's notes at the nominee's y and colour, linked through the
        /// nominee's RelatedControls so that MoveNomineeNotesInPart can follow it.
        /// </summary>
        private void InsertNomineeNotesInPart(MidiTrackControl midiTrackControl, UINomineePart uiNomineePart)
        {
            var viewModel = DataContext as TrackEditorViewModel;
            if (viewModel == null || midiTrackControl == null)
                return;

            var part = uiNomineePart?.Part as WIVSMMidiPart;
            if (part == null)
                return;

            var nominee = new UINomineeNotesInPart
            {
                AbsPosTick = part.AbsBeginTick,
                NotesInPart = part.NotesInPart,
                Y = uiNomineePart.Y,
                Background = uiNomineePart.Background,
                WidthPerTick = viewModel.WidthPerTick,
                ViewHeight = midiTrackControl.ActualHeight,
            };
            xPartNomineeCanvas.Children.Add(nominee);
            uiNomineePart.RelatedControls.Add(nominee);
        }

        public void MoveNomineeNotesInPart(UINomineePart uiNomineePart)
        {
            if (uiNomineePart == null)
                return;

            // Only note overlays are updated here; waveform entries in the same list are handled
            // by MoveNomineeWaveforms.
            foreach (var control in uiNomineePart.RelatedControls)
            {
                var nNotes = control as UINomineeNotesInPart;
                if (nNotes == null)
                    continue;

                nNotes.AbsPosTick = uiNomineePart.AbsPosTick;
                nNotes.Y = uiNomineePart.Y;
                nNotes.ViewHeight = uiNomineePart.NomineeHeight;
                nNotes.InvalidateVisual();
            }
        }

        /// <summary>
        /// Splits the part's waveform into image segments at most 512 px wide, placed on
        /// xWaveNomineeCanvas from the part's start. They are linked in order through
        /// RelatedControls.
        /// </summary>
        public void InsertNomineeWaveforms(AudioTrackControl audioTrackControl, UINomineePart uiNomineePart)
        {
            var audioPart = uiNomineePart?.Part as WIVSMAudioPart;
            if (audioPart == null ||
                audioTrackControl == null)
            {
                return;
            }

            var viewModel = DataContext as TrackEditorViewModel;
            if (viewModel == null)
                return;

            var uiAudioPart = audioTrackControl.GetUIAudioPart(audioPart);
            if (uiAudioPart == null)
                return;

            var partPos = uiAudioPart.Part;
            if (partPos == null || uiAudioPart.FramePen == null)
                return;

            var sequence = viewModel.Sequence;
            if (sequence == null)
                return;

            var height = uiNomineePart.NomineeHeight;
            // Both ends are rounded view positions shifted by the frame pen thickness, so the
            // segments line up with the part frame.
            var beginPt = Math.Round(viewModel.CalcTickToViewPosition(partPos.AbsBeginTick)) + uiAudioPart.FramePen.Thickness;
            var endPt = Math.Round(viewModel.CalcTickToViewPosition(partPos.AbsEndTick)) + uiAudioPart.FramePen.Thickness;
            // viewAbsWidth is the absolute x where the last segment ends: the start plus the
            // clearance width for the part's length, rounded up.
            var viewAbsWidth = Math.Ceiling(beginPt + AudioTrackControl.GetClearanceWidth(endPt - beginPt));
            const int segmentWidth = 512;

            double startPt = beginPt;
            while (startPt < viewAbsWidth)
            {
                var endPx = Math.Min(startPt + segmentWidth, viewAbsWidth);
                var mediaRect = new Rect(startPt, 0, endPx - startPt, height);
                var image = new UIWave(partPos, mediaRect, beginPt, sequence, viewModel, Design.UI.Track.WavePixelResolution, null);

                Canvas.SetLeft(image, startPt);
                Canvas.SetRight(image, endPx);
                Canvas.SetTop(image, uiNomineePart.Y);
                Canvas.SetBottom(image, uiNomineePart.Y + height);
                this.xWaveNomineeCanvas.AddElement(image);
                uiNomineePart.RelatedControls.Add(image);
                // The next segment starts one PixelResolution after the previous end. With a start
                // of 100, an end of 1200 and a resolution of 1, the segments cover 100–612,
                // 613–1125 and 1126–1200.
                startPt = endPx + image.PixelResolution;
            }
            viewModel.UpdateNomineeAudioWaveViewport();
        }

        /// <summary>
        /// Moves the waveform segments by the tick distance the nominee has travelled from its
        /// original position. The segments are laid side by side from the recomputed start, in the
        /// order they were added.
        /// </summary>
        public void MoveNomineeWaveforms(UINomineePart uiNomineePart)
        {
            var audioPart = uiNomineePart?.Part as WIVSMAudioPart;
            if (audioPart == null)
            {
                return;
            }

            var viewModel = DataContext as TrackEditorViewModel;
            if (viewModel == null)
                return;

            if (!(FindTrackControl(audioPart) is AudioTrackControl audioTrackControl))
                return;

            var uiAudioPart = audioTrackControl.GetUIAudioPart(audioPart);
            if (uiAudioPart == null || uiAudioPart.FramePen == null)
                return;

            // diff is the drag offset in ticks, so the start is recomputed from the part's own
            // begin tick rather than from the previous segment positions.
            var diff = uiNomineePart.AbsPosTick - uiNomineePart.OriginalAbsPosTick;
            var startPt = Math.Round(viewModel.CalcTickToViewPosition(audioPart.AbsBeginTick + diff)) + uiAudioPart.FramePen.Thickness;
            foreach (var ctrl in uiNomineePart.RelatedControls)
            {
                var uiWave = ctrl as UIWave;
                if (uiWave == null)
                    continue;

                var nomSize = uiWave.ViewPositionSize;
                // A segment is resized only when the nominee height changed, for example after the
                // part moved to a row of another height.
                if (nomSize.Height != uiNomineePart.NomineeHeight)
                    uiWave.SetViewPositionHeight(uiNomineePart.NomineeHeight);

                Canvas.SetLeft(uiWave, startPt);
                Canvas.SetRight(uiWave, startPt + nomSize.Width - uiWave.PixelResolution);
                Canvas.SetTop(uiWave, uiNomineePart.Y);
                Canvas.SetBottom(uiWave, uiNomineePart.Y + uiNomineePart.NomineeHeight);
                startPt += nomSize.Width;
            }
            viewModel.UpdateNomineeAudioWaveViewport();
        }

        /// <summary>
        /// Clears all three nominee overlays together; anything built by BeginMove lives in one of
        /// them.
        /// </summary>
        public void ClearNominees()
        {
            xPartNomineeCanvas.Children.Clear();
            this.xWaveNomineeCanvas.ClearElement();
            xNomineeTrack.Nominees.Clear();
            xNomineeTrack.InvalidateVisual();
        }

        /// <summary>
        /// Only UINomineePart children are returned; note overlays on the same canvas are filtered
        /// out.
        /// </summary>
        public List<UINomineePart> GetNomineeParts()
        {
            var ret = new List<UINomineePart>();
            foreach (var child in xPartNomineeCanvas.Children)
            {
                UINomineePart nominee = child as UINomineePart;
                if (nominee != null)
                    ret.Add(nominee);
            }
            return ret;
        }
    }
}
