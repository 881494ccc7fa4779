/*
 * Draws the ruler strip of the track editor. Measure and beat lines go through xGridLine, the loop
 * range appears as a bar with start and end markers on xMarkerCanvas, and a song-position pointer
 * sits on xGuideCanvas. Setup runs once in OnLoaded, which reads the brushes, attaches the ruler
 * behaviors and subscribes UpdateView to the view model's update event. After that, UpdateView
 * decides for each kind of change whether to rebuild, move or just repaint each canvas. Pixel
 * positions are computed as tick times WidthPerTick, and the behaviors use FindObject to find the
 * marker under the mouse.
 */
namespace Ralleria.VOCALOID.TrackEditor
{
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Media;
    using System.Windows.Shapes;

    using Microsoft.Xaml.Behaviors;

    using VSM;

    /// <summary>
    /// ルーラービュー
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0011:Add braces", Justification = "<保留中>", Scope = "member")]
    public partial class RulerView : TrackViewBase
    {
        #region DependencyProperty

        /// <summary>
        /// Mirrors the view model's horizontal zoom. The change callback copies each new value into
        /// scaleTransform.ScaleX, and the constructor gives that one transform to the guide, marker
        /// and base canvases, so all three scale together.
        /// </summary>
        public double ViewCanvasHorizontalZoom
        {
            get => (double)GetValue(ViewCanvasHorizontalZoomProperty);
            set => SetValue(ViewCanvasHorizontalZoomProperty, value);
        }
        /// <summary>
        /// ViewCanvasの横方向のズーム倍率 依存関係プロパティ
        /// </summary>
        public static readonly DependencyProperty ViewCanvasHorizontalZoomProperty =
            TrackEditorViewModel.ViewCanvasHorizontalZoomProperty.AddOwner(typeof(RulerView),
                new PropertyMetadata(1.0, OnViewCanvasHorizontalZoomPropertyChanged));

        /// <summary>
        /// ViewCanvasHorizontalZoom変更通知
        /// </summary>
        private static void OnViewCanvasHorizontalZoomPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is RulerView view)
                view.scaleTransform.ScaleX = (double)e.NewValue;
        }

        /// <summary>
        /// Playhead tick shared with MainViewModel. The default is -1 cast to VSMAbsTick, and each
        /// change moves the pointer through MoveSongPosition.
        /// </summary>
        public VSMAbsTick SongPosition
        {
            get => (VSMAbsTick)GetValue(SongPositionProperty);
            set => SetValue(SongPositionProperty, value);
        }
        /// <summary>
        /// ソング位置 依存関係プロパティ
        /// </summary>
        public static readonly DependencyProperty SongPositionProperty =
            MainViewModel.SongPositionProperty.AddOwner(typeof(RulerView),
                new PropertyMetadata((VSMAbsTick)(-1), OnSongPositionPropertyChanged));

        /// <summary>
        /// SongPosition変更通知
        /// </summary>
        private static void OnSongPositionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as RulerView)?.SongPositionPropertyChanged();
        }
        #endregion

        #region static
        /// <summary>
        /// リピートマーカー横幅
        /// </summary>
        private const double repeatMarkerWidth = 11;

        /// <summary>
        /// リピートマーカーを収めるバー高さ
        /// </summary>
        private const double repeatMarkerBarHeight = 10;

        /// <summary>
        /// リピートマーカー高さ
        /// </summary>
        private const double repeatMarkerHeight  = 18;

        /// <summary>
        /// ループ編集が可能か
        /// </summary>
        private static bool CanEditLoop => App.AudioPlayer?.CanEditLoop ?? true;
        #endregion
        #region field
        /// <summary>
        /// Frozen brushes looked up in OnLoaded. brushRepeatMarkerNormal is set instead by
        /// UpdateRepeatAndLoopUIControl, which picks a normal or a disabled look from CanEditLoop;
        /// CanEditLoop is true when no audio player exists.
        /// </summary>
        private Brush brushMeasureNumber;
        private Brush brushMeasure;
        private Brush brushBeat;
        private Brush brushRepeatMarkerNormal;
        private Brush brushRepeatBar;

        /// <summary>
        /// ScaleTransform
        /// </summary>
        private readonly ScaleTransform     scaleTransform      = new ScaleTransform(1.0, 1.0);

        /// <summary>
        /// translateTransform
        /// </summary>
        private readonly TranslateTransform songPosTranslate    = new TranslateTransform(0, 0);

        /// <summary>
        /// Pathソング位置
        /// </summary>
        private readonly Path               pathSongPos         = new Path(); // ソング位置
        #endregion

        /// <summary>
        /// InitializeComponent
        /// </summary>
        public RulerView()
        {
            // XAML 初期化
            InitializeComponent();

            // 描画用のTransformの紐づけ
            xGuideCanvas.RenderTransform = scaleTransform;
            xMarkerCanvas.RenderTransform = scaleTransform;
            xBaseCanvas.RenderTransform = scaleTransform;

            // イベントトリガーを使うと、_vm.LeftMarginにバインドできないのでEventをhookする
            Loaded += OnLoaded;
            ContextMenuOpening += OnContextMenuOpening;
        }

        /// <summary>
        /// 初期化完了後に呼ばれるイベント
        /// </summary>
        private void OnLoaded(System.Object sender, RoutedEventArgs e)
        {
            // vm
            var vm = DataContext as TrackEditorViewModel;
            // Without a TrackEditorViewModel the handler returns before removing itself, so setup
            // is tried again on the next Loaded event.
            if (null == vm)
                return;

            // Canvasのマージン
            xCanvasGrid.Margin = new System.Windows.Thickness((double)vm.ViewLeftMargin, 0, 0, 0);

            // 最終拍情報からコンテキストメニューの表示位置を決める
            var placementRectangleBinding = new System.Windows.Data.Binding(nameof(ContextMenuPlacementRectangle)) { Source = this, Mode = BindingMode.OneWay };
            // The menu's PlacementRectangle follows this view's ContextMenuPlacementRectangle one
            // way. The binding source is the view itself, not the DataContext.
            BindingOperations.SetBinding(xContextMenu, ContextMenu.PlacementRectangleProperty, placementRectangleBinding);

            // 小節番号や小節線の色を取得しておく
            brushMeasure       = this.GetFreezedBrush("Brush_Ruler_MeasureLine");
            brushBeat          = this.GetFreezedBrush("Brush_BeatLine");
            brushMeasureNumber = this.GetFreezedBrush("Brush_MeasureNumberText");
            brushRepeatBar = this.GetFreezedBrush("Brush_RepeatBar");
            // Must run before any marker is drawn, because DrawMarkerCanvas paints both markers
            // with the brush this call chooses.
            UpdateRepeatAndLoopUIControl();

            // ソング位置
            pathSongPos.Data = new LineGeometry();
            // The path gets only an empty LineGeometry here. Its pointer shape is built later in
            // DrawSongPosition, and its horizontal offset comes only from songPosTranslate.
            pathSongPos.Style = FindResource("SongPositionStyle") as Style;
            pathSongPos.RenderTransform = songPosTranslate;
            pathSongPos.Name = "SongPos";
            xGuideCanvas.Children.Add(pathSongPos);

            // 動作をAttachする
            var behaviors = Interaction.GetBehaviors(this);
            // Five behaviors go on the same view, and the behavior collection attaches each one as
            // it is added. UpdateView is subscribed only after the brushes and the pointer path
            // exist, since it draws with them. Removing OnLoaded afterwards keeps the behaviors
            // and the subscription from being added twice if the view loads again.
            behaviors.Add(new RulerViewIdleBehavior());

            behaviors.Add(new RulerViewStartEndMarkerJumpBehavior());
            behaviors.Add(new RulerViewStartEndMarkerMoveWaitBehavior());
            behaviors.Add(new RulerViewStartEndMarkerMoveBehavior());
            behaviors.Add(new RulerViewJumpSongPositionBehavior());

            // ビュー更新イベントを通知してもらう
            vm.UpdateViewEvent += UpdateView;

            // off
            Loaded -= OnLoaded;
        }

        /// <summary>
        /// ContextMenuOpeningイベントへの処理
        /// </summary>
        private void OnContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // CanEditLoop is true when there is no audio player, so the menu is blocked only when
            // a player reports that loop editing is off.
            if (!CanEditLoop)
                e.Handled = true;   // 再生中はコンテキストメニューは非表示に
        }

        /// <summary>
        /// 検索結果
        /// </summary>
        public struct FindObjectArgs
        {
            /// <summary>
            /// 見つかったマーカーオブジェクト
            /// </summary>
            public UIRepeatMarker TargetMarker{ get; set; }

            /// <summary>
            /// コンストラクタ
            /// </summary>
            public FindObjectArgs(UIRepeatMarker uiMarker)
            {
                this.TargetMarker = uiMarker;
            }
        }

        /// <summary>
        /// 当たり判定チェックを行う
        /// </summary>
        /// <returns>検知結果</returns>
        public FindObjectArgs FindObject(Point pt)
        {
            // TargetMarker stays null when no marker is hit or there is no view model, so a null
            // TargetMarker means no hit.
            var args = new FindObjectArgs(null);

            var vm = DataContext as TrackEditorViewModel;
            if (null == vm)
                return args;

            // xMarkerCanvas に含まれるオブジェクトに対して
            foreach (UIElement ui in xMarkerCanvas.Children)
            {
                // Children are scanned in the order DrawMarkerCanvas added them: bar, start
                // marker, end marker. The type test skips the bar, and when both markers contain
                // the point the start marker wins because it comes first.
                if (ui is UIRepeatMarker markerUi && markerUi.IsHit(vm, pt))
                {
                    // Markerが含まれていれば結果に格納
                    args.TargetMarker = markerUi;
                    // 検知結果を返す
                    return args;
                }
            }
            // 検知結果を返す
            return args;
        }

        /// <summary>
        /// 親ウィンドウに通知されたビュー更新イベントを各関数でハンドリングする
        /// </summary>
        /// <param name="sender">送信元のインスタンス</param>
        /// <param name="typeFlags">通知イベントの種類</param>
        /// <param name="observer">オブジェクト通知イベントオブジェクト</param>
        protected override void UpdateView(object sender, UpdateViewTypeFlag typeFlags, UpdateObserverNotifyEventArgs observer = null, object addition = null)
        {
            if (typeFlags == UpdateViewTypeFlag.Null)
                return;

            // viewModel
            var vm = DataContext as TrackEditorViewModel;
            if (null == vm)
                return;

            // typeFlagsに含まれる処理を実行
            switch (typeFlags)
            {
                // The switch compares whole values, so a typeFlags value that equals no listed
                // case falls to default and redraws nothing. SequenceChanged rebuilds the markers
                // and the pointer shape from scratch; zoom and loop changes only move the existing
                // markers through RedrawMarkerCanvas.
                case UpdateViewTypeFlag.SequenceChanged:
                    DrawBaseCanvas(vm);
                    DrawMarkerCanvas(vm);
                    DrawSongPosition();
                    break;
                // Zoom changes WidthPerTick, so the grid, the marker positions and the playhead
                // offset are recomputed, but the pointer shape is kept.
                case UpdateViewTypeFlag.HorizontalZoomed:
                    DrawBaseCanvas(vm);
                    RedrawMarkerCanvas(vm);
                    MoveSongPosition();
                    break;
                case UpdateViewTypeFlag.Scrolled:
                    // Scrolling only repaints the grid; the marker canvas and the playhead are
                    // left as they are.
                    xGridLine?.InvalidateVisual();
                    break;
                case UpdateViewTypeFlag.MeasureOffsetChanged:
                    DrawBaseCanvas(vm);
                    break;
                case UpdateViewTypeFlag.RepeatMarkerChanged:
                    RedrawMarkerCanvas(vm);
                    break;
                case UpdateViewTypeFlag.TimeSigSectionInfosChanged:
                    DrawBaseCanvas(vm);
                    break;
                case UpdateViewTypeFlag.ARAConnectionChanged:
                    // The marker brush may switch between normal and disabled here.
                    // RedrawMarkerCanvas never touches Background, so the markers are rebuilt with
                    // DrawMarkerCanvas instead.
                    UpdateRepeatAndLoopUIControl();
                    DrawMarkerCanvas(vm);
                    break;
                case UpdateViewTypeFlag.ModelChanged:
                    {
                        // The grid is redrawn only when the changed objects are time signatures;
                        // every other model change is ignored.
                        if (null != observer && observer.ObjectsType == typeof(WIVSMTimeSig))
                        {
                            DrawBaseCanvas(vm);
                        }
                        break;
                    }
                case UpdateViewTypeFlag.VerticalZoomed:
                case UpdateViewTypeFlag.ActivePartChanged:
                    break;

                default:
                    break;
            }
            return;
        }

        /// <summary>
        /// 再生状態とリピート状態に応じたUI
        /// </summary>
        private void UpdateRepeatAndLoopUIControl()
        {
            // Only the stored brush changes here. Markers already on the canvas keep their old
            // Background until DrawMarkerCanvas runs again.
            if (CanEditLoop)
                brushRepeatMarkerNormal = this.GetFreezedBrush("Brush_RepeatMarkerNormal");
            else
                brushRepeatMarkerNormal = this.GetFreezedBrush("Brush_RepeatMarkerDisable");

            // ループ編集中にコンテキストメニューが開いている場合は閉じる
            xContextMenu.IsOpen = false;
        }

        /// <summary>
        /// BaseCanvas描画
        /// </summary>
        private void DrawBaseCanvas(TrackEditorViewModel vm)
        {
            if (vm?.VSMSequence is null) return;

            // vm
            var mainVm = vm.MainVM;
            if (null == mainVm)
                return;

            // 小節線の高さ
            xGridLine.CanvasHeight  = xBaseCanvas.ActualHeight - repeatMarkerBarHeight;

            // 小節オフセット
            xGridLine.MeasureOffset = UserSettings.Instance.MeasureOffset;

            // 初期拍子
            xGridLine.DefaultTimeSig = vm.VSMSequence.DefaultTimeSigValue;

            // 小節関係
            xGridLine.VSMSequence = vm.VSMSequence;

            // vm関係
            xGridLine.MainVM = mainVm;
            xGridLine.TrackEditorVM = vm;

            // 最終小節線位置
            xGridLine.SongEnd = vm.SongEndTick;

            // 1Tickあたりの幅
            xGridLine.WidthPerTick = vm.WidthPerTick;

            // 色情報
            xGridLine.BrushMeasureNumber = brushMeasureNumber;
            xGridLine.BrushMeasure = brushMeasure;
            xGridLine.BrushBeat = brushBeat;

            // 再描画
            xGridLine.InvalidateVisual();
        }

        /// <summary>
        /// MarkerCanvas描画
        /// </summary>
        private void DrawMarkerCanvas(TrackEditorViewModel vm)
        {
            // Clearing comes before the null check, so a missing sequence leaves the marker canvas
            // empty instead of keeping the previous loop's markers.
            xMarkerCanvas.Children.Clear();
            if (vm?.VSMSequence is null) return;

            // リピート区間の情報
            var repeat = vm.VSMSequence.LoopRange;

            // バーの作成
            var repeatBar = new UIRepeatBar
            {
                IsRepeatPlayback    = vm.IsRepeatPlayback,
                AbsPosTick          = repeat.Begin,
                DurationTick        = repeat.DurationTick,
                Width               = repeat.DurationTick.Value * vm.WidthPerTick,
                Height              = repeatMarkerBarHeight,
                Background          = brushRepeatBar,
            };
            // The bar and the start marker share the same left edge, Begin times WidthPerTick. For
            // example, Begin 960 at 0.05 pixels per tick gives X 48, and a 1920-tick duration
            // gives a bar 96 wide.
            var repeatBarPosX = repeat.Begin * vm.WidthPerTick;
            var repeatBarPosY = 0;
            Canvas.SetLeft(repeatBar, repeatBarPosX);
            Canvas.SetTop(repeatBar, repeatBarPosY);
            xMarkerCanvas.Children.Add(repeatBar);

            // 始点の作成
            var repeatBeg = new UIRepeatMarker
            {
                IsStartMarker   = true,
                AbsPosTick      = (VSMAbsTick)repeat.Begin,
                Width           = repeatMarkerWidth,
                Height          = repeatMarkerHeight,
                Background      = brushRepeatMarkerNormal,
            };
            var repeatBegPosX = repeat.Begin * vm.WidthPerTick;
            var repeatBegPosY = 0;
            Canvas.SetLeft(repeatBeg, repeatBegPosX);
            Canvas.SetTop(repeatBeg, repeatBegPosY);
            xMarkerCanvas.Children.Add(repeatBeg);

            // 終点の作成
            var repeatEnd = new UIRepeatMarker
            {
                IsStartMarker   = false,
                AbsPosTick      = (VSMAbsTick)repeat.End,
                Width           = repeatMarkerWidth,
                Height          = repeatMarkerHeight,
                Background      = brushRepeatMarkerNormal,
            };
            // The end marker is shifted left by its own 11-pixel width so that its right edge
            // lands on the loop end. End 1920 at 0.05 gives 96 - 11 = 85.
            var repeatEndPosX = repeat.End * vm.WidthPerTick - repeatMarkerWidth ;
            var repeatEndPosY = 0;
            Canvas.SetLeft(repeatEnd, repeatEndPosX);
            Canvas.SetTop(repeatEnd, repeatEndPosY);
            xMarkerCanvas.Children.Add(repeatEnd);

        }
        /// <summary>
        /// MarkerCanvas再描画(ズーム、ループポイント変更時のみ)
        /// </summary>
        private void RedrawMarkerCanvas(TrackEditorViewModel vm)
        {
            // Moves the existing bar and markers in place instead of recreating them. If
            // DrawMarkerCanvas has not built them yet, the lookup that finds nothing makes the
            // method return early, leaving the rest unchanged.
            if (vm?.VSMSequence is null) return;

            // リピート区間の情報
            var repeat = vm.VSMSequence.LoopRange;

            // バーの移動
            var bars = xMarkerCanvas.Children.OfType<UIRepeatBar>();
            if (!bars.Any())
                return;
            var repeatBar  = bars.First();
            repeatBar.IsRepeatPlayback = vm.IsRepeatPlayback;
            repeatBar.AbsPosTick   = repeat.Begin;
            repeatBar.DurationTick = repeat.DurationTick;
            repeatBar.Width        = repeat.DurationTick.Value * vm.WidthPerTick;
            var repeatBarPosX     = repeat.Begin * vm.WidthPerTick;
            var repeatBarPosY     = 0;
            Canvas.SetLeft(repeatBar, repeatBarPosX);
            Canvas.SetTop(repeatBar, repeatBarPosY);
            repeatBar.InvalidateVisual();

            // 始点の移動
            var startMarkers = xMarkerCanvas.Children.OfType<UIRepeatMarker>().Where((ui)=>ui.IsStartMarker);
            // Start and end markers are told apart by IsStartMarker, the flag DrawMarkerCanvas
            // sets when it creates them.
            if (!startMarkers.Any())
                return;
            var repeatBeg          = startMarkers.First();
            repeatBeg.AbsPosTick   = repeat.Begin;
            var repeatBegPosX      = repeat.Begin * vm.WidthPerTick;
            var repeatBegPosY      = 0;
            Canvas.SetLeft(repeatBeg, repeatBegPosX);
            Canvas.SetTop(repeatBeg, repeatBegPosY);
            repeatBeg.InvalidateVisual();

            // 終点の移動
            var endMarkers = xMarkerCanvas.Children.OfType<UIRepeatMarker>().Where((ui) => !ui.IsStartMarker);
            if (!endMarkers.Any())
                return;
            var repeatEnd          = endMarkers.First();
            repeatEnd.AbsPosTick   = repeat.End;
            // The same 11-pixel left shift as in DrawMarkerCanvas keeps the end marker's right
            // edge on the loop end.
            var repeatEndPosX      = repeat.End * vm.WidthPerTick - repeatMarkerWidth;
            var repeatEndPosY      = 0;
            Canvas.SetLeft(repeatEnd, repeatEndPosX);
            Canvas.SetTop(repeatEnd, repeatEndPosY);
            repeatEnd.InvalidateVisual();
        }

        /// <summary>
        /// ソング位置
        /// </summary>
        private void SongPositionPropertyChanged()
        {
            MoveSongPosition();
        }

        /// <summary>
        /// ソング位置線の描画
        /// </summary>
        private void DrawSongPosition()
        {
            // With a base canvas ActualHeight of 40, height is 40 - 11 = 29. The path then runs a
            // vertical line from (0,29) up to (0,6) and draws a triangle through (-3,0) and (3,0)
            // back to (0,6), so the triangle's tip meets the top of the line.
            var height = this.xBaseCanvas.ActualHeight - repeatMarkerWidth;

            const double spread = 6.0;
            var l = spread * 1d;
            // InvariantCulture keeps the decimal separator as a point, so Geometry.Parse reads the
            // coordinates the same way in every user locale.
            var pathSongPosData = string.Format(CultureInfo.InvariantCulture,
                                                "M {0},{1} L {2},{3} L {4},{5} L {6},{7} L {8},{9}", 0, height, 0, spread, -l / 2, 0, +l / 2, 0, 0, spread);
            pathSongPos.Data = Geometry.Parse(pathSongPosData);
            Canvas.SetTop(pathSongPos, 12);
        }

        /// <summary>
        /// ソング位置に移動
        /// </summary>
        private void MoveSongPosition()
        {
            // The tick is cast to int and multiplied by WidthPerTick: tick 960 at 0.05 gives X 48,
            // and the default -1 gives -0.05. Without a TrackEditorViewModel the offset keeps its
            // previous value.
            if (DataContext is TrackEditorViewModel vm)
                songPosTranslate.X = (int)this.SongPosition * vm.WidthPerTick;
        }
    }
}
