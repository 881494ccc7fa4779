/*
 * Hosts the vertical stack of per-track header controls beside the track editor and keeps it in
 * step with the sequence held by the TrackEditorViewModel. Once the view is loaded with that view
 * model, it subscribes to the view model's update event and attaches the mouse-interaction
 * behaviors. A SequenceChanged update rebuilds the whole stack, while model notifications about
 * MIDI or audio tracks insert, remove or reorder single headers, and each of these paths finishes
 * by renumbering. The stack also holds non-header Border spacers for the bottom margin, so code
 * that walks the children filters by header type. Four scroll and viewport dependency properties
 * are folded into one rectangle that is bound to the context menu's placement area, and public
 * hit-test and rectangle-selection methods expose the stack to callers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Ralleria.VOCALOID.Mixer;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor
{
    // ヘッダー部
    public partial class HeaderView : HeaderViewBase
    {
        /// <summary>
        /// Reused scratch value: Thickness is a struct, so each assignment to xDragRectangle.Margin
        /// copies the fields as they are at that moment, and one field can serve every selection
        /// update without allocating.
        /// </summary>
        private Thickness tmpThickness;         // 使い回し用
        /// <summary>
        /// Frozen brushes loaded from resources in OnHeaderViewLoaded; they stay null until that
        /// handler succeeds, and RedrawAllTrackHeader leaves the background alone when the brush it
        /// picks is null.
        /// </summary>
        private Brush brushHeaderDeselected;
        private Brush brushHeaderSelected;

        /// <summary>
        /// スクロール量をトラックエディタ-ビューにて設定する際に使うプロパティ
        /// </summary>
        public static readonly DependencyProperty HorizontalOffsetProperty = DependencyProperty.Register("HorizontalOffset", typeof(double), typeof(HeaderView), new PropertyMetadata(0.0, (d, e) => {
            HeaderView obj = d as HeaderView;
            if (obj != null) {
                // Each of the four offset and size callbacks rebuilds
                // ContextMenuPlacementRectangle from its own new value plus the other three
                // current values, so the bound menu placement area follows scrolling and resizing;
                // e.g. HorizontalOffset 120 with VerticalOffset 40 and a 300 by 200 viewport gives
                // Rect(120, 40, 300, 200).
                obj.ContextMenuPlacementRectangle = new Rect((double)e.NewValue, obj.VerticalOffset, obj.ViewportWidth, obj.ViewportHeight);
            }
        }
       ));
        public double HorizontalOffset
        {
            get { return (double)GetValue(HorizontalOffsetProperty); }
            set { SetValue(HorizontalOffsetProperty, value); }
        }

        /// <summary>
        /// スクロール量をトラックエディタ-ビューにて設定する際に使うプロパティ
        /// </summary>
        public static readonly DependencyProperty VerticalOffsetProperty = DependencyProperty.Register("VerticalOffset", typeof(double), typeof(HeaderView), new PropertyMetadata(0.0, (d, e) => {
            HeaderView obj = d as HeaderView;
            if (obj != null) {
                obj.ContextMenuPlacementRectangle = new Rect(obj.HorizontalOffset, (double)e.NewValue, obj.ViewportWidth, obj.ViewportHeight);
            }
        }
       ));
        public double VerticalOffset
        {
            get { return (double)GetValue(VerticalOffsetProperty); }
            set { SetValue(VerticalOffsetProperty, value); }
        }

        /// <summary>
        /// ビュー幅をトラックエディタ-ビューにて設定する際に使うプロパティ
        /// </summary>
        public static readonly DependencyProperty ViewportWidthProperty = DependencyProperty.Register("ViewportWidth", typeof(double), typeof(HeaderView), new PropertyMetadata(0.0, (d, e) => {
            HeaderView obj = d as HeaderView;
            if (obj != null) {
                obj.ContextMenuPlacementRectangle = new Rect(obj.HorizontalOffset, obj.VerticalOffset, (double)e.NewValue, obj.ViewportHeight);
            }
        }
       ));
        public double ViewportWidth
        {
            get { return (double)GetValue(ViewportWidthProperty); }
            set { SetValue(ViewportWidthProperty, value); }
        }

        /// <summary>
        /// ビュー高さをトラックエディタ-ビューにて設定する際に使うプロパティ
        /// </summary>
        public static readonly DependencyProperty ViewportHeightProperty = DependencyProperty.Register("ViewportHeight", typeof(double), typeof(HeaderView), new PropertyMetadata(0.0, (d, e) => {
            HeaderView obj = d as HeaderView;
            if (obj != null) {
                obj.ContextMenuPlacementRectangle = new Rect(obj.HorizontalOffset, obj.VerticalOffset, obj.ViewportWidth, (double)e.NewValue);
            }
        }
       ));
        public double ViewportHeight
        {
            get { return (double)GetValue(ViewportHeightProperty); }
            set { SetValue(ViewportHeightProperty, value); }
        }

        /// <summary>
        /// コンテキストメニュー表示位置をトラックエディタ-ビューにて設定する際に使うプロパティ
        /// </summary>
        public static readonly DependencyProperty ContextMenuPlacementRectangleProperty = DependencyProperty.Register("ContextMenuPlacementRectangle", typeof(Rect), typeof(HeaderView));
        /// <summary>
        /// Has no change callback of its own; it is written only by the four callbacks above and
        /// read by the one-way binding set up in the constructor.
        /// </summary>
        public Rect ContextMenuPlacementRectangle
        {
            get { return (Rect)GetValue(ContextMenuPlacementRectangleProperty); }
            set { SetValue(ContextMenuPlacementRectangleProperty, value); }
        }

        public HeaderView()
        {
            InitializeComponent();
			// Bind ContextMenuPlacementRectangle to ContextMenu.PlacementRectangle dynamically
			var contextMenuPlacementRectangleBinding = new Binding("ContextMenuPlacementRectangle")
			{
				Source = this,
				Mode = BindingMode.OneWay
			};
			// Source is set to this view explicitly, so the path resolves against the view itself
			// rather than against the menu's DataContext; OneWay means the menu only reads the
			// rectangle and nothing flows back.
			BindingOperations.SetBinding(xContextMenu, ContextMenu.PlacementRectangleProperty, contextMenuPlacementRectangleBinding);

			// Setup that needs the DataContext waits for Loaded; the handler removes itself only
			// after a successful setup, so it completes at most once per instance.
			this.Loaded += new RoutedEventHandler(OnHeaderViewLoaded);
        }

        /// <summary>
        /// Result of FindHeaderControl: the header found at the point (null if none), whether the
        /// point lies in that header's lower half, and whether the hit-test walk reached the header
        /// StackPanel at all.
        /// </summary>
        public struct FindHeaderControlArgs
        {
            public HeaderControlBase HeaderControl { get; set; }
            public bool IsLowerHalfOfHeaderControl { get; set; }
            public bool IsInsideView { get; set; }
            public FindHeaderControlArgs()
            {
                this.HeaderControl = null;
                this.IsLowerHalfOfHeaderControl = false;
                this.IsInsideView = false;
            }
        }
        /// <summary>
        /// 指定ポイント上の、トラックヘッダー部を取得
        /// </summary>
        /// <param name="pt">判定ポイント</param>
        /// <returns></returns>
        public FindHeaderControlArgs FindHeaderControl(Point pt)
        {
            // The filter decides the walk below xHeaderStackPanel: an exact StackPanel marks the
            // point as inside the view and is descended into, a MIDI or audio header met during
            // the walk is recorded and its subtree skipped, and any other visual is skipped with
            // its children. The result callback stops at the first reported hit.
            FindHeaderControlArgs hitTestArgs = new FindHeaderControlArgs();
            VisualTreeHelper.HitTest(xHeaderStackPanel, (o) => {
                if (o.GetType() == typeof(StackPanel))
                {
                    hitTestArgs.IsInsideView = true;
                    return HitTestFilterBehavior.ContinueSkipSelf;
                }
                else if (o.GetType() == typeof(MidiHeaderControl))
                {
                    hitTestArgs.HeaderControl = o as HeaderControlBase;
                    return HitTestFilterBehavior.ContinueSkipSelfAndChildren;
                }
                else if (o.GetType() == typeof(AudioHeaderControl))
                {
                    hitTestArgs.HeaderControl = o as HeaderControlBase;
                    return HitTestFilterBehavior.ContinueSkipSelfAndChildren;
                }
                return HitTestFilterBehavior.ContinueSkipSelfAndChildren;
            }, (r) => {
                return HitTestResultBehavior.Stop;
            }, new PointHitTestParameters(pt));
            if (hitTestArgs.HeaderControl != null)
            {
                // Without a TrackEditorViewModel the found header is returned with
                // IsLowerHalfOfHeaderControl left false.
                if (this.DataContext as TrackEditorViewModel == null)
                {
                    return hitTestArgs;
                }
                // The header's offset inside the panel is the difference of their screen
                // positions, scaled by App.DpiScaleFactor.Y to match pt. E.g. a header 60 high
                // whose top is at 120 has an upper half from 120 up to but not including 150, so
                // pt.Y 140 is upper and 155 is lower; a point above the top also counts as lower.
                Point ptOffset = (Point)(hitTestArgs.HeaderControl.PointToScreen(new Point(0, 0)) - xHeaderStackPanel.PointToScreen(new Point(0, 0)));
                double offsetY = ptOffset.Y * App.DpiScaleFactor.Y;
                bool isUpperHalf = (pt.Y >= offsetY) && (pt.Y < offsetY + hitTestArgs.HeaderControl.ActualHeight / 2);
                hitTestArgs.IsLowerHalfOfHeaderControl = !isUpperHalf;
            }
            return hitTestArgs;
        }

        /// <summary>
        /// 指定した矩形内の、トラックヘッダー部リストを取得
        /// </summary>
        /// <param name="rc">判定矩形</param>
        /// <returns></returns>
        public List<HeaderControlBase> FindHeaderControls(Rect rc)
        {
            // Geometry hit test with the rectangle: the filter adds each MIDI or audio header it
            // reaches and skips that header's subtree, and the result callback always continues,
            // so several headers can be collected, listed in the order the walk visits them. An
            // empty list means none was reached.
            List<HeaderControlBase> hitCtrls = new();

            VisualTreeHelper.HitTest(xHeaderStackPanel, (obj) => {
                if (obj.GetType() == typeof(StackPanel))
                {
                    return HitTestFilterBehavior.ContinueSkipSelf;
                }
                if (obj.GetType() == typeof(MidiHeaderControl))
                {
                    if (obj as HeaderControlBase is { } midiHc)
                    {
                        hitCtrls.Add(midiHc);
                        return HitTestFilterBehavior.ContinueSkipSelfAndChildren;
                    }
                }
                if (obj.GetType() == typeof(AudioHeaderControl))
                {
                    if (obj as HeaderControlBase is { } audioHc)
                    {
                        hitCtrls.Add(audioHc);
                        return HitTestFilterBehavior.ContinueSkipSelfAndChildren;
                    }
                }
                return HitTestFilterBehavior.ContinueSkipSelfAndChildren;
            }, (r) => {
                return HitTestResultBehavior.Continue;
            }, new GeometryHitTestParameters(new RectangleGeometry(rc)));

            return hitCtrls;
        }

        /// <summary>
        /// 指定したVSMTrackのHeaderControl取得
        /// </summary>
        /// <param name="track">検索VSMTrack</param>
        /// <returns>見つかった場合はHeaderControl(MidiHeaderControl, AudioHeaderControl), 無い場合はnull</returns>
        public HeaderControlBase GetHeaderControl(WIVSMTrack track)
        {
            if (track == null)
            {
                return null;
            }
            // Linear search over a snapshot of the header children. Matching relies on
            // WIVSMTrack.Equals, because each header holds a new wrapper built in
            // InsertHeaderControl rather than the sequence's own track object.
            foreach (var ctrl in xHeaderStackPanel.Children.OfType<HeaderControlBase>().ToArray())
            {
                if (track.Equals(ctrl.Track))
                {
                    return ctrl;
                }
            }
            return null;
        }

        private void OnHeaderViewLoaded(object sender, RoutedEventArgs e)
        {
            // If the DataContext is not yet a TrackEditorViewModel the handler returns without
            // removing itself, so setup is tried again on a later Loaded.
            var vm = this.DataContext as TrackEditorViewModel;
            if (vm == null)
            {
                return;
            }
            // 背景用ブラシの生成
            this.brushHeaderSelected = FrameworkElementExtension.GetFreezedBrush(this, "Brush_TrackEditorHeaderSelectedBackgroud");
            this.brushHeaderDeselected = FrameworkElementExtension.GetFreezedBrush(this, "Brush_TrackEditorHeaderDeselectedBackgroud");

            // 更新イベントをActiveにする
            vm.UpdateViewEvent += new UpdateViewCallback(this.UpdateView);

            // 操作のビヘイビアを付ける (ビュー・モデルが分かってから)
            var behaviors = Microsoft.Xaml.Behaviors.Interaction.GetBehaviors(this);
            // Behaviors are added only on the successful path, before the handler removes itself,
            // so an early Loaded without a view model adds none and the later successful one adds
            // the ten of them once.
            behaviors.Add(new HeaderViewIdleBehavior());
            behaviors.Add(new HeaderViewIsDoubleClickSpaceBehavior());
            behaviors.Add(new HeaderViewIsDoubleClickBottomEdgeBehavior());
            behaviors.Add(new HeaderViewSpaceDragWaitBehavior());
            behaviors.Add(new HeaderViewRectangleSelectBehavior());
            behaviors.Add(new HeaderViewTrackDragWaitBehavior());
            behaviors.Add(new HeaderViewTracksDragBehavior());
            behaviors.Add(new HeaderViewTrackLaneHeightChangeBehavior());
            behaviors.Add(new HeaderViewVolumeLaneHeightChangeBehavior());
            behaviors.Add(new HeaderViewPanpotLaneHeightChangeBehavior());
            // 読み込みイベントを更新イベントの登録後にする
            // Remove EventHandler for Bug#1168
            this.Loaded -= new RoutedEventHandler(OnHeaderViewLoaded);
        }

        /// <summary>
        /// 更新イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="typeFlags">更新種類</param>
        /// <param name="observer">級数オブザーバー情報</param>
        /// <param name="addition">追加情報</param>
        protected override void UpdateView(object sender, UpdateViewTypeFlag typeFlags, UpdateObserverNotifyEventArgs observer = null, object addition = null)
        {
            // typeFlags is compared against single exact values in the switch below; any value not
            // listed reaches default and does nothing.
            if (typeFlags == UpdateViewTypeFlag.Null)
            {
                return;
            }
            var vm = this.DataContext as TrackEditorViewModel;
            if (vm == null)
            {
                return;
            }

            switch (typeFlags)
            {
                case UpdateViewTypeFlag.SequenceChanged:
                    // シーケンス初期化
                    {
                        // Order matters: rebuild, number, then hook the mixer's mute/solo and
                        // recording events and refresh mute/solo so the new headers show the
                        // current mixer state. The mixer view model is reached through
                        // MainWindow.xMixerDiv; if any link of that chain is null, the hooks are
                        // skipped but the refresh still runs.
                        this.BuildHeaderStackPanel(vm);
                        this.UpdateHeaderControlTrackNumber();
						var mixerVm = (System.Windows.Application.Current?.MainWindow as MainWindow)?.xMixerDiv?.DataContext as MixerViewModel;
                        if (mixerVm != null)
                        {
                            mixerVm.TrackMuteSoloDidChangeEvent += new TrackMuteSoloDidChangeCallback(this.OnTrackMuteSoloDidChange);
                            mixerVm.TrackRecordingDidChangeEvent += new TrackRecordingDidChangeCallback(this.OnTrackRecordingDidChange);
                        }
                        this.RefreshMuteSoloControl();
                    }
                    break;
                case UpdateViewTypeFlag.TrackSelectionChanged:
                    // トラック選択状態が変わった
                    this.RedrawAllTrackHeader();
                    break;

                case UpdateViewTypeFlag.ModelChanged:
                    // VSMの変更通知があった
                    if (observer == null)
                    {
                        break;
                    }
                    {
                        Type tp = observer.ObjectsType;
                        // Only notifications about MIDI or audio track objects concern the
                        // headers; all other model changes leave the stack as it is.
                        if ((tp != typeof(WIVSMMidiTrack)) && (tp != typeof(WIVSMAudioTrack)))
                        {
                            break;
                        }
                        VSMNotifyType notifyType = observer.NotifyType;
                        switch (notifyType)
                        {
                            case VSMNotifyType.Unknown:
                                break;
                            case VSMNotifyType.DidInsert:
                                {
                                    // Headers are inserted first and the same track list is then
                                    // passed to the TrackView so it builds its rows for those
                                    // tracks; if the TrackView cannot be reached from MainWindow,
                                    // only the headers are added.
                                    var tracks = observer.Objects.OfType<WIVSMTrack>().ToList();
                                    // 挿入により発生するトラック追加
                                    this.InsertHeaderControls(vm, tracks);
                                    // HeaderControlの追加を再度行う
                                    TrackView trackViewControl = (System.Windows.Application.Current?.MainWindow as MainWindow)?.xTrackEditorDiv?.xTrackView;
                                    if (trackViewControl == null)
                                    {
                                        break;
                                    }
                                    trackViewControl.InsertTrackControls(vm, tracks);
                                }
                                break;
                            case VSMNotifyType.DidRemove:
                                {
                                    // Unlike insertion, removal passes nothing on to the TrackView
                                    // from here.
                                    var tracks = observer.Objects.OfType<WIVSMTrack>().ToList();
                                    // 削除により発生するトラック削除
                                    this.RemoveHeaderControls(vm, tracks);
                                }
                                break;
                            case VSMNotifyType.DidUpdatePos:
                                // トラック順序モデルが更新された。
                                this.SortHeaderControls(vm);
                                UpdateHeaderControlTrackNumber();
                                break;
							default:
                                break;
                        }
                    }
                    break;
                case UpdateViewTypeFlag.AudioEffectSelectorChanged:
                    // オーディオエフェクトセレクタダイアログの開閉通知があった
                    WIVSMTrack effectSelectorTargetTrack = addition as WIVSMTrack;
                    // EffectBtnのオンオフを更新する
                    foreach (var child in this.xHeaderStackPanel.Children)
                    {
                        MidiHeaderControl midiHeaderControl = child as MidiHeaderControl;
                        if (midiHeaderControl != null)
                        {
                            WIVSMMidiTrack midiHeaderTrack = midiHeaderControl.Track;
                            if (midiHeaderTrack != null)
                            {
                                midiHeaderControl.xEffectButton.IsChecked = (
                                    (effectSelectorTargetTrack != null) && (effectSelectorTargetTrack.Equals(midiHeaderTrack))
                                );
                            }
                        }
                        else
                        {
                            AudioHeaderControl audioHeaderControl = child as AudioHeaderControl;
                            if (audioHeaderControl != null)
                            {
                                WIVSMAudioTrack audioHeaderTrack = audioHeaderControl.Track;
                                if (audioHeaderTrack != null)
                                {
                                    audioHeaderControl.xEffectButton.IsChecked = (
                                        (effectSelectorTargetTrack != null) && (effectSelectorTargetTrack.Equals(audioHeaderTrack))
                                    );
                                }
                            }
                        }
                    }
                    break;
				default:
                    break;
            }
        }

        /// <summary>
        ///  HeaderControlの追加を行う
        /// </summary>
        private void BuildHeaderStackPanel(TrackEditorViewModel vm)
        {
            // Every existing header is first detached: its track is cleared, bindings on it and on
            // its volume and panpot controls are removed, its level-meter handler is taken off
            // MainWindow and its update event unhooked, so a discarded header stops receiving
            // notifications before the panel is cleared.
            MainWindow mainWindow = System.Windows.Application.Current?.MainWindow as MainWindow;
            // 子供を全て更新通知から外す
            foreach (var child in this.xHeaderStackPanel.Children)
            {
                HeaderControlBase headerControl = child as HeaderControlBase;
                if (headerControl != null)
                {
                    headerControl.Track = null;
                    BindingOperations.ClearAllBindings(headerControl);
                    BindingOperations.ClearAllBindings(headerControl.TrackVolumeControl);
                    BindingOperations.ClearAllBindings(headerControl.TrackPanpotControl);
                    mainWindow?.RemoveRefreshLevelMeterEventHandler(new MainWindow.RefreshLevelMeterEventHandler(headerControl.OnRefreshLevelMeter));
                    headerControl.RemoveUpdateViewEvent();
                }
            }
            this.xHeaderStackPanel.Children.Clear();

            if (vm != null)
            {
                var sq = vm.VSMSequence;
                if (sq != null)
                {
                    // 新たにHeaderControlを追加
                    this.InsertHeaderControls(vm, sq.Tracks);
                }
            }

            //エディタビュー下端余白用Borderのふたたび追加処理
            Border bd = new Border() {
                Style = FindResource("TrackEditorViewBttomMarginStyle") as Style,
            };
            // The spacer is not a HeaderControlBase, so numbering, lookups and header refreshes
            // pass over it.
            this.xHeaderStackPanel.Children.Add(bd);
        }
        /// <summary>
        /// HeaderControlの挿入を行う
        /// </summary>
        private void InsertHeaderControls(TrackEditorViewModel vm, List<WIVSMTrack> tracks)
        {
            // The outer loop runs in sequence order and the inner one over the requested tracks,
            // so inserts follow sequence order and requested tracks absent from the sequence are
            // ignored; e.g. sequence A, B, C with tracks [C, A] inserts A and then C.
            // InsertHeaderControl appends at the end of the panel, which is why the sort and
            // renumbering follow.
            if ((vm == null) || (vm.VSMSequence == null) || (tracks == null))
            {
                return;
            }
            // HeaderControl挿入位置がシーケンスと同じ順序になるため、再度なめ直して挿入する
            foreach (var seqtrack in vm.VSMSequence.Tracks)
            {
                foreach (var track in tracks)
                {
                    if (seqtrack.Equals(track))
                    {
                        this.InsertHeaderControl(vm, track);
                        break;
                    }
                }
            }
            // 一応sortしておく
            SortHeaderControls(vm);
            UpdateHeaderControlTrackNumber();
        }
        /// <summary>
        /// HeaderControlの挿入を行う
        /// </summary>
        private void InsertHeaderControl(TrackEditorViewModel vm, WIVSMTrack insertTrack)
        {
            if ((vm == null) || (vm.VSMSequence == null) || (insertTrack == null))
            {
                return;
            }
            MainWindow mainWindow = System.Windows.Application.Current?.MainWindow as MainWindow;

			// HeaderControl生成
			HeaderControlBase headerControl = null;
            // Midi and MidiAi tracks both get a MidiHeaderControl and Audio an AudioHeaderControl,
            // each holding a new wrapper built from insertTrack; any other type leaves
            // headerControl null.
            switch (insertTrack.Type)
            {
                case VSMTrackType.Midi:
                case VSMTrackType.MidiAi:
                    {
                        headerControl = new MidiHeaderControl
                        {
                            Track = new WIVSMMidiTrack(insertTrack)
                        };
                    }
                    break;

                case VSMTrackType.Audio:
                    {
                        headerControl = new AudioHeaderControl
                        {
                            Track = new WIVSMAudioTrack(insertTrack)
                        };
                    }
                    break;
            }
            if (headerControl == null)
            {
                // 対応していないトラック種別
                return;
            }

            // 背景色初期化
            headerControl.Background = new SolidColorBrush(System.Windows.Media.Colors.Transparent);
            // はみ出たコントロールをクリッピングする
            headerControl.ClipToBounds = true;
            // 画面ドットスナップ
            headerControl.SnapsToDevicePixels = true;
            // トラックカラー
            headerControl.TrackColorBrush = insertTrack.GetSelectedStrokeBrush();
            // トラック名
            headerControl.TrackNameEditControl.Text = insertTrack.Name;
            // トラック選択状態によって背景色を設定
            headerControl.SetTrackPanelBackground(insertTrack.IsSelected ? brushHeaderSelected : brushHeaderDeselected);
            headerControl.SetTrackSelectBackgroundFrame(insertTrack.IsSelected);
            // レベルメーター
            headerControl.LevelMeterView.Track = insertTrack;

            // コントロール追加
            xHeaderStackPanel.Children.Add(headerControl);

            // 必要なViewModelプロパティをバインド
            Binding tempBinding = new Binding("SliderVerticalZoom") {
                Mode = BindingMode.OneWay,
            };
            // The bindings have no Source, so they resolve through the DataContext the header
            // inherits from this view once it sits in the panel.
            headerControl.SetBinding(TrackEditorViewModel.SliderVerticalZoomProperty, tempBinding);
            // 更新イベントを有効化
            headerControl.AddUpdateViewEvent();
            tempBinding = new Binding("ViewCanvasVerticalZoom") {
                Mode = BindingMode.OneWay,
            };
            headerControl.SetBinding(TrackEditorViewModel.ViewCanvasVerticalZoomProperty, tempBinding);

            // Mixerの更新イベント追加
            mainWindow?.AddRefreshLevelMeterEventHandler(new MainWindow.RefreshLevelMeterEventHandler(headerControl.OnRefreshLevelMeter));

            // 最後にHeaderControlの画面初期化を行う
            headerControl.UpdateHeader();
        }
        /// <summary>
        /// HeaderControlの削除を行う
        /// </summary>
        private void RemoveHeaderControls(TrackEditorViewModel vm, List<WIVSMTrack> tracks)
        {
            // For each track, the first header whose track equals it is detached exactly as in
            // BuildHeaderStackPanel and removed; the inner loop breaks right after Remove, so
            // enumeration does not continue over a collection that has just changed. Tracks
            // without a header are passed over.
            MainWindow mainWindow = System.Windows.Application.Current?.MainWindow as MainWindow;
            if ((vm == null) || (vm.VSMSequence == null) || (tracks == null))
            {
                return;
            }
            for (int i = 0; i < tracks.Count; i++)
            {
                WIVSMTrack track = tracks[i];
                foreach (var child in this.xHeaderStackPanel.Children)
                {
                    HeaderControlBase headerControl = child as HeaderControlBase;
                    if ((headerControl != null) && (headerControl.Track != null) && (headerControl.Track.Equals(track)))
                    {
                        headerControl.Track = null;
                        BindingOperations.ClearAllBindings(headerControl);
                        BindingOperations.ClearAllBindings(headerControl.TrackVolumeControl);
                        BindingOperations.ClearAllBindings(headerControl.TrackPanpotControl);
                        mainWindow?.RemoveRefreshLevelMeterEventHandler(new MainWindow.RefreshLevelMeterEventHandler(headerControl.OnRefreshLevelMeter));
                        headerControl.RemoveUpdateViewEvent();
                        xHeaderStackPanel.Children.Remove(headerControl);
                        break;
                    }
                }
            }
            // Renumbering closes the gap left by removed headers; e.g. removing the second of
            // headers 1, 2, 3 leaves 1, 2.
            UpdateHeaderControlTrackNumber();
        }
        /// <summary>
        /// VSMのシーケンスの順番にあわせて並び替え
        /// </summary>
        private void SortHeaderControls(TrackEditorViewModel vm)
        {
            if ((vm == null) || (vm.VSMSequence == null))
            {
                return;
            }
            // The new order comes from the sequence: for each track, the first header whose track
            // equals it is picked. Headers whose track is no longer in the sequence, and the
            // existing Borders, are dropped from the panel by the Clear below and not re-added; a
            // fresh bottom-margin Border is appended at the end.
            List<HeaderControlBase> newTrackHeaders = new();
            List<WIVSMTrack> vsmTracks = vm.VSMSequence.Tracks;
            foreach (var track in vm.VSMSequence.Tracks)
            {
                foreach (var vsmTrack in vsmTracks)
                {
                    if (track.Equals(vsmTrack))
                    {
                        foreach (var child in this.xHeaderStackPanel.Children)
                        {
                            HeaderControlBase headerControl = child as HeaderControlBase;
                            if (headerControl?.Track?.Equals(vsmTrack) == true)
                            {
                                newTrackHeaders.Add(headerControl);
                                break;
                            }
                        }
                    }
                }
            }

            // 子供を全て更新通知から外す
            this.xHeaderStackPanel.Children.Clear();
            foreach (var child in newTrackHeaders)
            {
                this.xHeaderStackPanel.Children.Add(child);
            }

            //エディタビュー下端余白用Borderのふたたび追加処理
            Border bd = new Border() {
                Style = FindResource("TrackEditorViewBttomMarginStyle") as Style,
            };
            this.xHeaderStackPanel.Children.Add(bd);
        }
        /// <summary>
        /// 各HeaderControlのトラック番号をリフレッシュ
        /// </summary>
        private void UpdateHeaderControlTrackNumber()
        {
            // Numbers start at 1 and follow panel order, counting only HeaderControlBase children,
            // so spacers take no number; e.g. three headers get 1, 2 and 3.
            ulong trackNumber = 1;
            foreach (var header in xHeaderStackPanel.Children.OfType<HeaderControlBase>())
            {
                header.TrackNumber = trackNumber++;
            }
        }

        /// <summary>
        /// シーケンスから、全てのトラック情報を取得して、画面表示を更新する
        /// </summary>
        private void RedrawAllTrackHeader()
        {
            // Works on a snapshot; headers whose Track is null are left unchanged, and a null
            // brush keeps the old background while the selection frame is still updated.
            foreach (var p in xHeaderStackPanel.Children.OfType<HeaderControlBase>().ToArray())
            {
                if (p.Track != null)
                {
                    // 選択状態に応じて表示色を変更
                    Brush br = p.Track.IsSelected ? brushHeaderSelected : brushHeaderDeselected;
                    if (br != null)
                    {
                        p.SetTrackPanelBackground(br);
                    }
                    //選択枠線非表示 true:表示、false：非表示
                    p.SetTrackSelectBackgroundFrame(p.Track.IsSelected);
                }
            }
        }

        /// <summary>
        /// トラックのソロ、ミュートコントロール表示状態を更新
        /// </summary>
        private void RefreshMuteSoloControl()
        {
            // Only MIDI and audio headers are refreshed; any other child, such as the spacer
            // Border, is passed over.
            foreach (var child in this.xHeaderStackPanel.Children)
            {
                MidiHeaderControl midiHeaderControl = child as MidiHeaderControl;
                if (midiHeaderControl != null)
                {
                    midiHeaderControl.RefreshControllers();
                }
                else
                {
                    AudioHeaderControl audioHeaderControl = child as AudioHeaderControl;
                    if (audioHeaderControl != null)
                    {
                        audioHeaderControl.RefreshControllers();
                    }
                }
            }
        }
        /// <summary>
        /// Hooked to the mixer view model on SequenceChanged; it refreshes every header's mute and
        /// solo controls together.
        /// </summary>
        private void OnTrackMuteSoloDidChange()
        {
            this.RefreshMuteSoloControl();
        }

        /// <summary>
        /// トラックのボタンコントロール表示状態を更新
        /// </summary>
        private void OnTrackRecordingDidChange()
        {
            // Only MIDI headers have their recording state refreshed; audio headers are left as
            // they are.
            foreach (var child in this.xHeaderStackPanel.Children)
            {
                MidiHeaderControl midiHeaderControl = child as MidiHeaderControl;
                if (midiHeaderControl != null)
                {
                    midiHeaderControl.RefreshRecordingState();
                }
            }
        }

        /// <summary>
        /// 矩形選択モードを開始させる
        /// </summary>
        /// <param name="pt"></param>
        public void BeginRectangleSelection(Point pt)
        {
            // The drag rectangle is placed through its Margin's Left and Top and starts as a
            // visible zero-size box at pt.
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
        /// 矩形選択状況を更新する
        /// </summary>
        /// <param name="pt"></param>
        /// <param name="ptStart"></param>
        public void UpdateRectangleSelection(Point pt, Point ptStart)
        {
            // The four branches take the top-left corner as the smaller X and smaller Y of pt and
            // ptStart, with width and height as the absolute differences, since an element's size
            // cannot be negative. E.g. start (100, 50) and current (40, 80) take the second
            // branch: Left 40, Top 50, Width 60, Height 30. Nothing changes while the rectangle is
            // hidden.
            if (xDragRectangle.Visibility == Visibility.Visible)
            {
                if ((0 <= pt.X - ptStart.X) && (0 <= pt.Y - ptStart.Y))
                {
                    tmpThickness.Left = ptStart.X;
                    tmpThickness.Top = ptStart.Y;
                    tmpThickness.Right = 0;
                    tmpThickness.Bottom = 0;
                    xDragRectangle.Margin = tmpThickness;
                    xDragRectangle.Width = pt.X - ptStart.X;
                    xDragRectangle.Height = pt.Y - ptStart.Y;
                }
                else if (((pt.X - ptStart.X) < 0) && (0 <= pt.Y - ptStart.Y))
                {
                    tmpThickness.Left = pt.X;
                    tmpThickness.Top = ptStart.Y;
                    tmpThickness.Right = 0;
                    tmpThickness.Bottom = 0;
                    xDragRectangle.Margin = tmpThickness;
                    xDragRectangle.Width = ptStart.X - pt.X;
                    xDragRectangle.Height = pt.Y - ptStart.Y;
                }
                else if ((0 <= pt.X - ptStart.X) && ((pt.Y - ptStart.Y) < 0))
                {
                    tmpThickness.Left = ptStart.X;
                    tmpThickness.Top = pt.Y;
                    tmpThickness.Right = 0;
                    tmpThickness.Bottom = 0;
                    xDragRectangle.Margin = tmpThickness;
                    xDragRectangle.Width = pt.X - ptStart.X;
                    xDragRectangle.Height = ptStart.Y - pt.Y;
                }
                else
                {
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
        /// <summary>
        /// 矩形選択モードを終了させる
        /// </summary>
        public void EndRectangleSelection()
        {
            // Size goes back to zero and the rectangle is hidden; its Margin stays until the next
            // BeginRectangleSelection sets it.
            xDragRectangle.Width = 0;
            xDragRectangle.Height = 0;
            xDragRectangle.Visibility = Visibility.Hidden;
        }
    }
}
