/*
 * Displays the master volume curve of a sequence as breakpoints on scaled canvases and lets the
 * user edit it, with a song-position line, a value tooltip, a cursor guide and a numeric text box
 * for one breakpoint's value. The view model drives it: its UpdateViewEvent reaches UpdateView,
 * which either rebuilds the breakpoints from the sequence's master volumes or only repositions and
 * rescales the existing ones. Mouse handling lives in behaviors that are swapped in per edit mode.
 * They call the public helpers here to turn view points into tick/value pairs, build preview
 * "nominee" breakpoints in xNomineeMasterVolume through the shared DragPoints and PrevDragPoint
 * state, and remove or offset master volumes. The text box, brushes and event subscription exist
 * only after OnLoaded has run, so most helpers return quietly while a prerequisite is null. Stored
 * breakpoint values are ten times the number shown to the user.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Shapes;
using System.Text.RegularExpressions;
using Microsoft.Xaml.Behaviors;
using Ralleria.VOCALOID.Design.UI;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor
{
    /// <summary>
    /// MasterTrackView.xaml の相互作用ロジック
    /// </summary>
    public partial class MasterTrackView : TrackViewBase
    {
        #region 依存関係プロパティ定義

        /// <summary>
        /// ViewCanvasHorizontalZoomプロパティ
        /// </summary>
        public static readonly DependencyProperty ViewCanvasHorizontalZoomProperty =
            TrackEditorViewModel.ViewCanvasHorizontalZoomProperty.AddOwner(
                typeof(MasterTrackView), new PropertyMetadata(
                    1.0, (DependencyObject d, DependencyPropertyChangedEventArgs e) =>
                    {
                        // The zoom property is shared with TrackEditorViewModel through AddOwner.
                        // Each change copies the new zoom into the X scale of both transforms, so
                        // the guide canvas and the three canvases sharing scaleTransformTrack
                        // stretch horizontally together.
                        if (d is MasterTrackView view)
                        {
                            double value = (double)e.NewValue;
                            // Example: a zoom of 2.0 draws every tick twice as wide on all four
                            // canvases.
                            view.scaleTransformGuide.ScaleX = value;
                            view.scaleTransformTrack.ScaleX = value;
                        }
                    }));

        /// <summary>
        /// トラックの描画高さプロパティ
        /// </summary>
        public static readonly DependencyProperty TrackHeightProperty =
            MasterHeaderView.TrackHeightProperty.AddOwner(
                typeof(MasterTrackView));

        /// <summary>
        /// 編集ツールの種類プロパティ
        /// </summary>
        public static readonly DependencyProperty EditModeProperty =
            TrackView.EditModeProperty.AddOwner(
                typeof(MasterTrackView), new PropertyMetadata(
                    EditMode.Arrow, (DependencyObject d, DependencyPropertyChangedEventArgs e) =>
                    {
                        (d as MasterTrackView)?.EditModePropertyChanged(e);
                    }));

        /// <summary>
        /// ソング・ポジションプロパティ
        /// </summary>
        public static readonly DependencyProperty SongPositionProperty =
            MainViewModel.SongPositionProperty.AddOwner(
                typeof(MasterTrackView), new PropertyMetadata(
                    (VSMAbsTick)(-1L), (DependencyObject d, DependencyPropertyChangedEventArgs e) =>
                    {
                        (d as MasterTrackView)?.SongPositionPropertyChanged();
                    }));

        #endregion 依存関係プロパティ定義

        #region プロパティ宣言

        /// <summary>
        /// ベロシティ BreakPointの半径 (Height == 127) と一致させる
        /// </summary>
        private const double mastervolumeBreakPointRadius = 2.5;

        /// <summary>
        /// Width方向の ToolTip などの表示座標の利き
        /// カーソルからどの程度離れた座標に表示を行うか 
        /// </summary>
        private const double ToolTipHorizontalOffset = 14.0;

        /// <summary>
        /// Height方向の ToolTip などの表示座標の利き
        /// カーソルからどの程度離れた座標に表示を行うか 
        /// </summary>
        private const double ToolTipVerticalOffset = 7.0;

        /// <summary>
        /// レイアウト更新などを行う際のマージン計算用の一時 Thickness
        /// GC 避けのため
        /// </summary>
        private Thickness tmpThickness = new Thickness();

        /// <summary>
        /// 描画を行ったトラックの高さ
        /// </summary>
        private double drawHeight;

        /// <summary>
        /// ドラッグされた座標の配列
        /// 音量を決定するのにも更新時に使用
        /// </summary>
        public List<Point> DragPoints { get; private set; } = new List<Point>();

        /// <summary>
        /// 一つ前のドラッグされた座標
        /// ドラッグ時に使用
        /// </summary>
        public Point PrevDragPoint { get; set; } = new Point(-1.0, -1.0);

        /// <summary>
        /// Gudie Canvasのスケール変換
        /// </summary>
        private readonly ScaleTransform scaleTransformGuide = new ScaleTransform(1.0, 1.0);

        /// <summary>
        /// Track CanvasのスケールTransform
        /// </summary>
        private readonly ScaleTransform scaleTransformTrack = new ScaleTransform(1.0, 1.0);

        /// <summary>
        /// ソングポジション制御用 Translate Transform
        /// </summary>
        private readonly TranslateTransform songPosTranslate = new TranslateTransform(0, 0);

        /// <summary>
        /// ソング・ポジション線図形
        /// </summary>
        private readonly Path pathSongPos = new Path();

        /// <summary>
        /// ベロシティ数値 TextBox
        /// </summary>
        private RegexTextBox volumeTextBox;

        /// <summary>
        /// テキストボックスがフォーカスを失った（Tabキー押下でフォーカスを失った）時に即時隠すかどうか
        /// Tabキーの時はコントローラー変更完了後に表示したい
        /// </summary>
        private bool hideWhenLostFocus = true;

        #endregion プロパティ宣言

        #region プロパティ

        #region 依存関係プロパティ

        /// <summary>
        /// トラック表示のズーム率
        /// </summary>
        public double ViewCanvasHorizontalZoom
        {
            // Reads and writes go through the dependency property, so every set runs the callback
            // above and rescales the canvases.
            get { return (double)GetValue(ViewCanvasHorizontalZoomProperty); }
            set { SetValue(ViewCanvasHorizontalZoomProperty, value); }
        }

        /// <summary>
        /// トラックの描画高さ
        /// </summary>
        private double TrackHeight
        {
            // The setter is private to this view and UpdateTrackHeight is its only writer here.
            // The value is the pixel height used for value conversion, breakpoint ViewHeight, the
            // cursor-guide math and the song-position line.
            get { return (double)GetValue(TrackHeightProperty); }
            set { SetValue(TrackHeightProperty, value); }
        }

        /// <summary>
        /// 編集ツールの種類
        /// </summary>
        public EditMode EditMode
        {
            // The default is Arrow. Each change runs EditModePropertyChanged, which replaces the
            // attached behaviors.
            get { return (EditMode)GetValue(EditModeProperty); }
            set { SetValue(EditModeProperty, value); }
        }

        /// <summary>
        /// ソングポジション
        /// </summary>
        public VSMAbsTick SongPosition
        {
            // The default is tick -1. Each change moves the song-position line through
            // MoveSongPosition.
            get { return (VSMAbsTick)GetValue(SongPositionProperty); }
            set { SetValue(SongPositionProperty, value); }
        }

        #endregion 依存関係プロパティ

        #endregion プロパティ

        #region メソッド

        #region コンストラクタ/デストラクタ

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MasterTrackView()
        {
            InitializeComponent();

            // The guide canvas has its own transform, while the three canvases below share
            // scaleTransformTrack, so one ScaleX or ScaleY change moves temporary objects,
            // nominees and breakpoints in step.
            xGuideCanvas.RenderTransform = scaleTransformGuide;
            xTempObjectCanvas.RenderTransform = scaleTransformTrack;
            xNomineeCanvas.RenderTransform = scaleTransformTrack;
            xBreakPointCanvas.RenderTransform = scaleTransformTrack;

            // The context menu's placement rectangle follows ContextMenuPlacementRectangle one
            // way, so the menu opens wherever that property points at the time.
            Binding bindingPlacementRectangle = new Binding(nameof(ContextMenuPlacementRectangle))
            {
                Source = this,
                Mode = BindingMode.OneWay,
            };
            BindingOperations.SetBinding(xContextMenu, ContextMenu.PlacementRectangleProperty, bindingPlacementRectangle);

            // Setup that needs the DataContext and resources is deferred until Loaded.
            Loaded += OnLoaded;
        }

        #endregion

        #region メソッド

        /// <summary>
        /// Helper関数
        /// 指定した座標がBreakPointかどうか
        /// </summary>
        /// <param name="pt"></param>
        /// <returns></returns>
        public MasterVolumeBreakPoint FindBreakPoint(Point pt)
        {
            // Returns the first breakpoint in list order whose IsHit accepts the view point.
            // InsertMasterVolumes sorts the list by tick, so when hit areas overlap the earliest
            // tick wins. The result is null when there is no view model, no list or no hit.
            TrackEditorViewModel vm = DataContext as TrackEditorViewModel;
            if (vm == null)
            {
                return null;
            }

            var bps = xMasterVolume?.Bps;
            if (bps == null)
            {
                return null;
            }

            for (int i = 0; i < bps.Count; ++i)
            {
                // A null entry counts as a miss through the null-conditional.
                if (bps[i]?.IsHit(vm, pt, TrackHeight) ?? false)
                {
                    return bps[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Helper関数
        /// 指定した矩形内にある BreakPoint を検索・取得する
        /// </summary>
        /// <param name="rc">表示座標系での矩形</param>
        /// <returns></returns>
        public List<MasterVolumeBreakPoint> FindBreakPoints(Rect rc)
        {
            // An empty list, never null, is returned when nothing can be searched.
            List<MasterVolumeBreakPoint> lstBp = new List<MasterVolumeBreakPoint>();
            TrackEditorViewModel vm = DataContext as TrackEditorViewModel;
            if (vm == null)
            {
                return lstBp;
            }

            // Only the horizontal edges are converted from view position to unquantized ticks.
            // Right is read before X is overwritten, because Right is derived from X and Width.
            // The Y range stays in view units, so IsHitInside receives a rectangle measured in
            // ticks across and pixels down.
            double rightTick = vm.CalcViewPositionToTick(rc.Right, QuantizeStrategy.None).Value;
            rc.X = vm.CalcViewPositionToTick(rc.X, QuantizeStrategy.None).Value;
            rc.Width = rightTick - rc.X;

            var bps = xMasterVolume?.Bps;
            if (bps == null)
            {
                return lstBp;
            }

            for (int i = 0; i < bps.Count; ++i)
            {
                if (bps[i]?.IsHitInside(vm, rc, TrackHeight) ?? false)
                {
                    lstBp.Add(bps[i]);
                }
            }

            return lstBp;
        }

        /// <summary>
        /// ロード時 初期化処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Without a view model nothing is set up and this handler stays subscribed, so setup
            // is tried again on the next Loaded.
            TrackEditorViewModel vm = DataContext as TrackEditorViewModel;
            if (vm == null)
            {
                return;
            }

            // Offsets the canvas grid by the view model's ViewLeftMargin on the left side only.
            xCanvasGrid.Margin = new Thickness(vm.ViewLeftMargin, 0.0, 0.0, 0.0);
            // ベースラインの色の更新
            xBaseLine.BrushBase = (this as FrameworkElement).GetFreezedBrush("Brush_Parameter_BaseLine");

            // ベロシティバーの色の更新
            xMasterVolume.BrushControl = (this as FrameworkElement).GetFreezedBrush("Brush_Parameter_Normal");
            // Brushes come from GetFreezedBrush, and each new pen is frozen when it can be. A
            // frozen Freezable cannot change, so it needs no change tracking while it is redrawn.
            xMasterVolume.BrushControlSelected = (this as FrameworkElement).GetFreezedBrush("Brush_Parameter_Selected");
            xMasterVolume.PenControl = new Pen(xMasterVolume.BrushControl, 1.0);
            if (xMasterVolume.PenControl.CanFreeze)
            {
                xMasterVolume.PenControl.Freeze();
            }

            // The nominee bar gets only a normal brush and pen. No selected brush is set for it
            // here.
            xNomineeMasterVolume.BrushControl = (this as FrameworkElement).GetFreezedBrush("Brush_Parameter_Nominee");
            xNomineeMasterVolume.PenControl = new Pen(xNomineeMasterVolume.BrushControl, 1.0);
            if (xNomineeMasterVolume.PenControl.CanFreeze)
            {
                xNomineeMasterVolume.PenControl.Freeze();
            }

            // 数値入力テキストボックスの登録
            volumeTextBox = new RegexTextBox()
            {
                Background = new SolidColorBrush(Colors.White),
                Foreground = new SolidColorBrush(Colors.Black),
                FontSize = ParameterTextBox.fontSize,
                Visibility = Visibility.Collapsed,
                GotFocusHandler = OnTextBoxGotFocus,
                LostKeyboardFocusHandler = OnTextBoxLostKeyboardFocus,
                UseCreateMenu = true,
            };
            // The value text box is a child of the guide canvas. It stays collapsed until
            // SetEditableMasterVolume positions it and shows it.
            xGuideCanvas.Children.Add(volumeTextBox);
            // Opening the box's context menu clears hideWhenLostFocus and closing it sets the flag
            // again, so the focus that moves to the menu neither hides the box nor commits its
            // text.
            volumeTextBox.ContextMenuOpening += OnVolumeContextMenuOpening;
            volumeTextBox.ContextMenuClosing += OnVolumeContextMenuClosing;

            // Input is restricted by the sequence design's regex pattern and maximum text length.
            volumeTextBox.Regex = new Regex(Design.Sequence.volumeTextRegexPattern);
            volumeTextBox.MaxLength = Design.Sequence.maxVolumeTextLength;

            // ソング・ポジション
            pathSongPos.Data = new LineGeometry();
            // The song-position line is a Path. DrawSongPosition sets its geometry, and its
            // horizontal position comes only from songPosTranslate, so moving the position never
            // rebuilds the geometry.
            pathSongPos.Style = base.FindResource("SongPositionStyle") as System.Windows.Style;
            pathSongPos.RenderTransform = songPosTranslate;
            pathSongPos.Name = "SongPos";
            xGuideCanvas.Children.Add(pathSongPos);

            // BreakPointLineの設定
            xBaseLine.Default = WIVSMVolume.DefaultValue;
            // The base line, the real curve and the nominee curve all get the same default,
            // minimum and maximum from WIVSMVolume, which keeps the value-to-height mapping the
            // same across the three.
            xBaseLine.Minimum = WIVSMVolume.MinValue;
            xBaseLine.Maximum = WIVSMVolume.MaxValue;
            xMasterVolume.Default = WIVSMVolume.DefaultValue;
            xMasterVolume.Minimum = WIVSMVolume.MinValue;
            xMasterVolume.Maximum = WIVSMVolume.MaxValue;
            xNomineeMasterVolume.Default = WIVSMVolume.DefaultValue;
            xNomineeMasterVolume.Minimum = WIVSMVolume.MinValue;
            xNomineeMasterVolume.Maximum = WIVSMVolume.MaxValue;

            // From here on, every view model update reaches UpdateView.
            vm.UpdateViewEvent += UpdateView;
            // Unsubscribes so that a later Loaded, for example after the element is re-attached to
            // the tree, does not set things up again.
            // Attaches the behaviors of the edit mode already set, as the property callback only
            // runs when the mode changes.
            EditModePropertyChanged(new DependencyPropertyChangedEventArgs(EditModeProperty, EditMode, EditMode));
            Loaded -= OnLoaded;
        }

        /// <summary>
        /// サイズ変更時 再描画
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Rebuilds the line geometry at the current TrackHeight on every size change.
            DrawSongPosition();
        }

        /// <summary>
        /// テキストボックスがフォーカスを得た時の処理
        /// 全範囲選択を行う
        /// </summary>
        /// <param name="sender"></param>
        private void OnTextBoxGotFocus(object sender)
        {
            // Senders that are not TextBoxes are ignored.
            if (!(sender is TextBox textBox))
            {
                return;
            }

            // The selection is queued on the dispatcher instead of being made at once. It then
            // runs after the current focus and input handling, which could otherwise place the
            // caret and drop the selection.
            Dispatcher.InvokeAsync(new Action(() =>
            {
                Task.Delay(0);
                textBox.SelectAll();
            }));
        }

        /// <summary>
        /// テキストボックスがフォーカスを失った時の処理
        /// BreakPointの数値が変更されていたら変更を反映させてテキストボックスを隠す
        /// </summary>
        /// <param name="sender"></param>
        private void OnTextBoxLostKeyboardFocus(object sender)
        {
            // A view model with a sequence is required, because any new value is written inside a
            // Transaction on vm.VSMSequence.
            if (!(DataContext is TrackEditorViewModel vm) || vm.VSMSequence == null)
            {
                return;
            }
            if (!(sender is TextBox textBox))
            {
                return;
            }

            // When hideWhenLostFocus is false, for example while a context menu is open or the box
            // is being retargeted, the box stays visible and nothing is committed. The flag is
            // only re-armed, so the next loss of focus hides the box.
            if (hideWhenLostFocus)
            {
                textBox.Visibility = Visibility.Collapsed;
                // Only IsCancelled == false commits. A cancelled edit, or a null text box, just
                // hides the box.
                if (volumeTextBox?.IsCancelled == false)
                {
                    // The text is committed only while the box targets a breakpoint tied to a
                    // WIVSMMasterVolume. Otherwise the method returns before hiding the tooltip or
                    // moving focus.
                    if (!(volumeTextBox.Target is MasterVolumeBreakPoint volBp)
                        || !(volBp.MasterVolume is WIVSMMasterVolume vol))
                    {
                        return;
                    }
                    // The text is parsed with the invariant culture, so the decimal separator is
                    // always a dot. Text that fails to parse changes nothing.
                    if (double.TryParse(volumeTextBox.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
                    {
                        // The shown number is a tenth of the stored value, so the typed value is
                        // multiplied by 10, rounded with Math.Round's default to-even rule, then
                        // clamped to the breakpoint's Minimum and Maximum. Example: "3.25" gives
                        // 32.5, which rounds to 32, and "3.26" gives 33.
                        int v = (int)Math.Min(volBp.Maximum, Math.Max(volBp.Minimum, Math.Round(value * 10.0)));
                        // An unchanged value skips the transaction, so leaving the box as it was
                        // writes nothing to the model.
                        if (v != volBp.Value)
                        {
                            using (var trans = new Transaction(vm.VSMSequence))
                            {
                                // The model value is set inside a Transaction scoped by using. A
                                // ModelChanged update with DidUpdateValue for WIVSMMasterVolume
                                // then makes UpdateView rebuild the breakpoints.
                                vol.Value = v;
                            }
                        }
                    }
                }
                // The breakpoint tooltip is hidden as well, and keyboard focus returns to this
                // view.
                xToolTip.Visibility = Visibility.Collapsed;
                Keyboard.Focus(this);
            }
            else
            {
                // Re-arms the default so that only this one loss of focus is ignored.
                hideWhenLostFocus = true;
            }
        }

        /// <summary>
        /// Helper関数
        /// 指定したBreakPointとマウス座標を元に編集用数値TextBoxの設定を行い、表示座標を計算し、表示を行う
        /// </summary>
        /// <param name="bp">指定したBreakPoint</param>
        /// <param name="mousePoint">マウス座標</param>
        public void SetEditableMasterVolume(MasterVolumeBreakPoint bp, Point mousePoint)
        {
            // Requires the view model, the main window's master track scroll viewer (used for
            // clamping) and the text box created in OnLoaded. If any is missing, the call does
            // nothing.
            if (!(DataContext is TrackEditorViewModel vm))
            {
                return;
            }
            if (!((Application.Current?.MainWindow as MainWindow)?.xTrackEditorDiv?.xMasterTrackViewer is ScrollViewerBase viewer))
            {
                return;
            }
            if (volumeTextBox == null)
            {
                return;
            }

            if (bp != null)
            {
                // フォーカスが得られていれば隠さないように切り替え
                if (volumeTextBox.IsFocused)
                {
                    // When the box already has focus and is being pointed at another breakpoint,
                    // the next loss of focus only re-arms hideWhenLostFocus instead of hiding the
                    // box and committing.
                    hideWhenLostFocus = false;
                }
                volumeTextBox.Target = bp;
                // The stored value is shown in tenths with at most one decimal. Example: 325 shows
                // "32.5" and 320 shows "32".
                volumeTextBox.Text = (bp.Value / 10.0).ToString("0.#", CultureInfo.InvariantCulture);
                volumeTextBox.Width = ParameterTextBox.width;
                volumeTextBox.Height = ParameterTextBox.height;

                // Placement starts at the cursor plus the parameter box offsets and is then pulled
                // into the viewer's viewport. Top is clamped to the top edge first and then to the
                // bottom edge, so in a viewport shorter than the box the bottom edge wins.
                double left = mousePoint.X + ParameterTextBox.horizontalOffset;
                double top = mousePoint.Y + ParameterTextBox.verticalOffset;

                var rc = viewer.ViewportRect();
                if (top < rc.Top)
                {
                    top = rc.Top;
                }
                if (rc.Bottom < top + ParameterTextBox.height)
                {
                    top = rc.Bottom - ParameterTextBox.height;
                }
                if (left < rc.Left)
                {
                    left = rc.Left;
                }
                // Running past the right edge flips the box to the left of the cursor instead of
                // clamping it. Example: cursor X 500 puts left at 500 minus the box width minus
                // horizontalOffset.
                if (rc.Right < left + ParameterTextBox.width)
                {
                    left = mousePoint.X - ParameterTextBox.width - ParameterTextBox.horizontalOffset;
                }
                Canvas.SetTop(volumeTextBox, top);
                Canvas.SetLeft(volumeTextBox, left);
                volumeTextBox.Visibility = Visibility.Visible;

                // Focus is requested through BeginInvoke, after the box has been made visible. A
                // collapsed element cannot take keyboard focus.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    _ = volumeTextBox.Focus();
                }));
            }
            else
            {
                // BreakPointが無い場合はフォーカスを解除することで、数値をBreakPointへ反映して表示を隠す
                if (volumeTextBox.IsFocused)
                {
                    // With no breakpoint, clearing focus makes the box lose keyboard focus. That
                    // runs the lost-focus handler given in OnLoaded, which commits and hides the
                    // box when hideWhenLostFocus is set.
                    Keyboard.ClearFocus();
                }
            }
        }

        /// <summary>
        /// BreakPointの値変更用数値テキストボックスがコンテキストメニューを開く時
        /// フォーカスを失っても消えないように、hideWhenLostFocus を false にする
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnVolumeContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // The menu takes focus away from the box, and this flag makes that loss of focus keep
            // the box open.
            hideWhenLostFocus = false;
        }

        /// <summary>
        /// BreakPointの値変更用数値テキストボックスがコンテキストメニューを閉じた時
        /// フォーカスを失ったら消えるように、hideWhenLostFocus を true にする
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnVolumeContextMenuClosing(object sender, ContextMenuEventArgs e)
        {
            // Restores the default, so the next loss of focus hides the box and commits its text.
            hideWhenLostFocus = true;
        }

        /// <summary>
        /// ビュー更新処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="typeFlags">更新タイプ</param>
        /// <param name="observer">変更オブジェクト情報</param>
        /// <param name="addition">追加メッセージ</param>
        protected override void UpdateView(object sender, UpdateViewTypeFlag typeFlags,
            UpdateObserverNotifyEventArgs observer = null, object addition = null)
        {
            // Null updates are dropped before the view model is even checked.
            if (typeFlags == UpdateViewTypeFlag.Null)
            {
                return;
            }
            if (!(DataContext is TrackEditorViewModel vm))
            {
                return;
            }

            // Each update type gets its own redraw. Sequence and model changes rebuild the
            // breakpoints, zoom and height changes reposition the existing ones, scrolling only
            // repaints, and selection changes copy flags. Any other type is ignored.
            switch (typeFlags)
            {
                case UpdateViewTypeFlag.SequenceChanged:
                    // The height must be updated before the rebuild, because DrawBreakPointCanvas
                    // reads TrackHeight into each breakpoint and into drawHeight.
                    UpdateTrackHeight(vm);
                    DrawBreakPointCanvas(vm);
                    break;

                case UpdateViewTypeFlag.HorizontalZoomed:
                    // A zoom changes WidthPerTick, so both the song-position offset and each
                    // breakpoint's Canvas.Left are recomputed from their ticks.
                    MoveSongPosition();
                    RedrawBreakPointCanvas(vm);
                    break;

                case UpdateViewTypeFlag.Scrolled:
                    // Scrolling repaints the base line and the curve without moving any
                    // breakpoint.
                    xBaseLine.InvalidateVisual();
                    xMasterVolume.InvalidateVisual();
                    break;

                case UpdateViewTypeFlag.MasterTrackHeightChanged:
                    UpdateTrackHeight(vm);
                    // drawHeight is the height the breakpoints were last laid out at, so the ratio
                    // is the stretch from that height to the new one. A zero drawHeight, from a
                    // folded or empty track, is skipped to avoid dividing by zero.
                    if (drawHeight > 0)
                    {
                        scaleTransformTrack.ScaleY = TrackHeight / drawHeight;
                    }
                    RedrawBreakPointCanvas(vm);
                    break;

                case UpdateViewTypeFlag.AllParameterSelectionChanged:
                case UpdateViewTypeFlag.MasterVolumeSelectionChanged:
                    // Both selection updates only synchronize IsSelected flags and never move
                    // anything.
                    RedrawSelectChangedBreakPoints();
                    break;

                case UpdateViewTypeFlag.ModelChanged:
                    // Only master volume notifications for insert, remove, position change or
                    // value change rebuild the breakpoints. Other object types and notify types
                    // are ignored.
                    if (observer != null
                        && observer.ObjectsType == typeof(WIVSMMasterVolume))
                    {
                        var type = observer.NotifyType;
                        if (type == VSMNotifyType.DidInsert
                            || type == VSMNotifyType.DidRemove
                            || type == VSMNotifyType.DidUpdatePos
                            || type == VSMNotifyType.DidUpdateValue)
                        {
                            DrawBreakPointCanvas(vm);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Helper関数
        /// Track の高さを決定し、ベロシティ Bar 表示エリア、BreakPoint 表示エリアの高さを一致させる
        /// </summary>
        /// <param name="vm">マスター・トラックビュー データコンテキスト</param>
        private void UpdateTrackHeight(TrackEditorViewModel vm)
        {
            // A missing sequence or a folded master volume track gives a height of 0; otherwise
            // the height is the sequence's HeightMasterVolumeTrack. Clipping is turned on in
            // exactly those zero-height cases.
            WIVSMSequence sequence = vm?.VSMSequence;
            TrackHeight = (sequence == null) ? 0 : (sequence.IsMasterVolumeTrackFolded ? 0 : sequence.HeightMasterVolumeTrack);
            ClipToBounds = (sequence == null) || sequence.IsMasterVolumeTrackFolded;
        }

        /// <summary>
        /// Helper関数
        /// 引数に一致するベロシティBreakPointが存在するかどうか
        /// 存在すれば、そのベロシティ BreakPoint を返す
        /// </summary>
        /// <param name="volume">検索するベロシティ</param>
        /// <returns>該当するBreakPointが存在すれば返す</returns>
        private MasterVolumeBreakPoint FindMasterVolumeBreakPoint(WIVSMMasterVolume volume)
        {
            // Linear search using Equals on each breakpoint's WIVSMMasterVolume. Returns the first
            // match, or null for a null volume, an empty or missing list, or no match.
            if (volume == null)
            {
                return null;
            }

            var bps = xMasterVolume?.Bps;
            if (bps == null || bps.Count == 0)
            {
                return null;
            }

            for (int i = 0; i < bps.Count; ++i)
            {
                if (bps[i]?.MasterVolume?.Equals(volume) == true)
                {
                    return bps[i];
                }
            }
            return null;
        }

        /// <summary>
        /// BreakPointの描画を行う
        /// リセット後の更新を想定する
        /// </summary>
        /// <param name="vm"></param>
        private void DrawBreakPointCanvas(TrackEditorViewModel vm)
        {
            // Y軸方向への変形をリセットする
            scaleTransformTrack.ScaleY = 1.0;

            // Any earlier vertical stretch is dropped first, even when there is no sequence to
            // draw.
            if (vm?.VSMSequence == null)
            {
                return;
            }

            // Full rebuild: every breakpoint is discarded and recreated from the sequence's master
            // volumes. Both bars get the current WidthPerTick, and InsertMasterVolumes places the
            // new breakpoints with the same value.
            xMasterVolume.Bps.Clear();
            xMasterVolume.WidthPerTick = vm.WidthPerTick;
            xNomineeMasterVolume.WidthPerTick = vm.WidthPerTick;
            InsertMasterVolumes(vm, vm.VSMSequence.MasterVolumes);

            // Records the height this layout used, which is the base for the ScaleY ratio in
            // UpdateView.
            drawHeight = TrackHeight;
            xBaseLine.ViewHeight = drawHeight;
            xMasterVolume.ViewHeight = drawHeight;
            xNomineeMasterVolume.ViewHeight = drawHeight;

            xBaseLine.InvalidateVisual();
            xMasterVolume.InvalidateVisual();
        }

        /// <summary>
        /// ベロシティ BreakPointの描画を行う
        /// スクロール・水平方向ズーム・垂直方向ズームの際に、BreakPointの再生成を避ける
        /// 水平方向ズーム 時は X位置を変更し、垂直方向ズーム 時は Y軸方向への拡大縮小を適用するのみ
        /// </summary>
        /// <param name="vm"></param>
        private void RedrawBreakPointCanvas(TrackEditorViewModel vm)
        {
            // Y軸方向への変形をリセットする
            scaleTransformTrack.ScaleY = 1.0;

            // Reuses the existing breakpoints instead of recreating them. With no bar or no list,
            // nothing moves.
            if (xMasterVolume == null)
            {
                return;
            }
            var lstBp = xMasterVolume.Bps;
            if (lstBp == null)
            {
                return;
            }

            xMasterVolume.WidthPerTick = vm.WidthPerTick;
            xNomineeMasterVolume.WidthPerTick = vm.WidthPerTick;
            // Each breakpoint is placed at its tick times WidthPerTick and takes the current
            // TrackHeight, with Top kept at 0. Example: tick 960 at 0.05 px per tick lands at 48.
            // Null entries are skipped.
            for (int i = 0; i < lstBp.Count; ++i)
            {
                var bp = lstBp[i];
                if (bp == null)
                {
                    continue;
                }

                bp.ViewHeight = TrackHeight;
                Canvas.SetLeft(bp, bp.RelPosTick.Value * vm.WidthPerTick);
                Canvas.SetTop(bp, 0.0);
            }

            drawHeight = TrackHeight;
            xBaseLine.ViewHeight = drawHeight;
            xMasterVolume.ViewHeight = drawHeight;
            xNomineeMasterVolume.ViewHeight = drawHeight;

            // All three bars are repainted once after every breakpoint has been moved.
            xBaseLine.InvalidateVisual();
            xMasterVolume.InvalidateVisual();
            xNomineeMasterVolume.InvalidateVisual();
        }

        /// <summary>
        /// 選択状態が更新されたベロシティ BreakPointの再描画を行う
        /// </summary>
        private void RedrawSelectChangedBreakPoints()
        {
            // Nothing to do for a missing or empty list.
            if (xMasterVolume?.Bps == null || xMasterVolume.Bps.Count == 0)
            {
                return;
            }

            foreach (var bp in xMasterVolume.Bps)
            {
                // Flags are copied from the model only where they differ, and the bar is repainted
                // once for all of them.
                if (bp.MasterVolume != null && bp.IsSelected != bp.MasterVolume.IsSelected)
                {
                    bp.IsSelected = bp.MasterVolume.IsSelected;
                }
            }

            xMasterVolume.InvalidateVisual();
        }

        /// <summary>
        /// Helper関数
        /// ベロシティ BreakPointを挿入する
        /// 表示座標の更新は行わないので、呼び出し後に座標を更新すること
        /// </summary>
        /// <param name="vm">マスター・トラックビュー データコンテキスト</param>
        /// <param name="volumes">挿入するベロシティ BreakPoint リスト</param>
        private void InsertMasterVolumes(TrackEditorViewModel vm, List<WIVSMMasterVolume> volumes)
        {
            // Nothing is inserted without a view model, a volume list or the bar's breakpoint
            // list.
            if (vm == null || volumes == null || xMasterVolume?.Bps == null)
            {
                return;
            }

            // Each non-null volume becomes a breakpoint carrying its selection, tick and value,
            // with WIVSMVolume's range and the current TrackHeight. Null entries are skipped.
            for (int i = 0; i < volumes.Count; ++i)
            {
                WIVSMMasterVolume vol = volumes[i];
                if (vol == null)
                {
                    continue;
                }

                MasterVolumeBreakPoint bp = new MasterVolumeBreakPoint()
                {
                    MasterVolume = vol,
                    IsSelected = vol.IsSelected,
                    RelPosTick = vol.RelPosTick,
                    Value = vol.Value,
                    Minimum = WIVSMVolume.MinValue,
                    Maximum = WIVSMVolume.MaxValue,
                    ViewHeight = TrackHeight,
                    SnapsToDevicePixels = false,
                };

                // Left is the tick times vm.WidthPerTick and Top is 0, the same placement
                // RedrawBreakPointCanvas uses.
                Canvas.SetLeft(bp, bp.RelPosTick.Value * vm.WidthPerTick);
                Canvas.SetTop(bp, 0.0);

                // After all the inserts, the list is re-sorted by tick through a comparer that
                // casts the tick difference to int, so FindBreakPoint and the redraw loops see
                // tick order.
                xMasterVolume.Bps.Add(bp);
            }

            // Tickの順に並び替えて終了
            xMasterVolume.Bps.Sort((MasterVolumeBreakPoint a, MasterVolumeBreakPoint b) => (int)(a.RelPosTick.Value - b.RelPosTick.Value));
        }

        /// <summary>
        /// Helper関数
        /// ベロシティ BreakPointを削除する
        /// 表示座標の更新は行わないので、呼び出し後に座標を更新すること
        /// </summary>
        /// <param name="vm">マスター・トラックビュー データコンテキスト</param>
        /// <param name="volumes">削除するベロシティ BreakPoint リスト</param>
        private void RemoveMasterVolumes(TrackEditorViewModel vm, List<WIVSMMasterVolume> volumes)
        {
            if (vm == null || volumes == null || xMasterVolume?.Bps == null)
            {
                return;
            }

            // Entries are matched to breakpoints through FindMasterVolumeBreakPoint. A null entry
            // is skipped, but a volume with no breakpoint ends the method at once, leaving later
            // entries in place and skipping the final sort.
            for (int i = 0; i < volumes.Count; ++i)
            {
                WIVSMMasterVolume vol = volumes[i];
                if (vol == null)
                {
                    continue;
                }
                MasterVolumeBreakPoint bp = FindMasterVolumeBreakPoint(vol);
                if (bp == null)
                {
                    return;
                }
                xMasterVolume.Bps.Remove(bp);
            }

            // Tickの順に並び替えて終了
            xMasterVolume.Bps.Sort((MasterVolumeBreakPoint a, MasterVolumeBreakPoint b) => (int)(a.RelPosTick.Value - b.RelPosTick.Value));
        }

        /// <summary>
        /// 編集ツール種類プロパティ変更時 Behaviorのセット・解除を行う
        /// また、ノミニービューに結合する編集ツールの種類により、結合処理を変更する
        /// </summary>
        /// <param name="args">プロパティ変更イベントの引数</param>
        private void EditModePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            // EditModeが変更されたら、BreakPointマウスカーソル追従ガイド、BreakPoint上に表示するツールチップを消す
            xMouseCursorGuide.Visibility = Visibility.Collapsed;
            xToolTip.Visibility = Visibility.Collapsed;

            var mode = (EditMode)args.NewValue;
            // The behaviors attached to this view are cleared and refilled for the new mode, so
            // only one mode's set is active at a time. A mode not listed below leaves the current
            // set as it is.
            var bhvColl = Interaction.GetBehaviors(this);
            switch (mode)
            {
                // Arrow installs idle, double-click, drag-wait, rectangle-select, breakpoint
                // move-wait, breakpoint move and song-position-jump behaviors, and sets the
                // nominee bar's NomineeType to Other.
                case EditMode.Arrow:
                {
                    bhvColl.Clear();
                    bhvColl.Add(new MasterTrackViewArrowIdleBehavior());
                    bhvColl.Add(new MasterTrackViewIsDoubleClickBehavior());
                    bhvColl.Add(new MasterTrackViewArrowDragWaitBehavior());
                    bhvColl.Add(new MasterTrackViewRectangleSelectBehavior());
                    bhvColl.Add(new MasterTrackViewBreakPointMoveWaitBehavior());
                    bhvColl.Add(new MasterTrackViewBreakPointMoveBehavior());
                    bhvColl.Add(new MasterTrackViewSongPositionJumpBehavior());
                    xNomineeMasterVolume.NomineeType = NomineeEditToolType.Other;
                    break;
                }
                // Pencil and Line each get an idle, an insert-wait and an insert behavior, and the
                // nominee bar's NomineeType is set to match the tool.
                case EditMode.Pencil:
                {
                    bhvColl.Clear();
                    bhvColl.Add(new MasterTrackViewPencilIdleBehavior());
                    bhvColl.Add(new MasterTrackViewBreakPointInsertWaitBehavior());
                    bhvColl.Add(new MasterTrackViewBreakPointInsertBehavior());
                    xNomineeMasterVolume.NomineeType = NomineeEditToolType.Pencil;
                    break;
                }
                case EditMode.Line:
                {
                    bhvColl.Clear();
                    bhvColl.Add(new MasterTrackViewLineIdleBehavior());
                    bhvColl.Add(new MasterTrackViewBreakPointLineInsertWaitBehavior());
                    bhvColl.Add(new MasterTrackViewBreakPointLineInsertBehavior());
                    xNomineeMasterVolume.NomineeType = NomineeEditToolType.Line;
                    break;
                }
                // Scissors installs exactly the same behaviors and NomineeType as Arrow.
                case EditMode.Scissors:
                {
                    bhvColl.Clear();
                    bhvColl.Add(new MasterTrackViewArrowIdleBehavior());
                    bhvColl.Add(new MasterTrackViewIsDoubleClickBehavior());
                    bhvColl.Add(new MasterTrackViewArrowDragWaitBehavior());
                    bhvColl.Add(new MasterTrackViewRectangleSelectBehavior());
                    bhvColl.Add(new MasterTrackViewBreakPointMoveWaitBehavior());
                    bhvColl.Add(new MasterTrackViewBreakPointMoveBehavior());
                    bhvColl.Add(new MasterTrackViewSongPositionJumpBehavior());
                    xNomineeMasterVolume.NomineeType = NomineeEditToolType.Other;
                    break;
                }
            }
        }

        /// <summary>
        /// ソング・ポジションプロパティ変更時 表示位置を変更する
        /// </summary>
        private void SongPositionPropertyChanged()
        {
            // Only the translation changes; the line geometry is kept.
            MoveSongPosition();
        }

        /// <summary>
        /// Helper関数
        /// ソング・ポジションを描画
        /// </summary>
        private void DrawSongPosition()
        {
            // The line runs from the top of the row down to TrackHeight at x 0. Its horizontal
            // position comes only from songPosTranslate.
            pathSongPos.Data = new LineGeometry
            {
                StartPoint = new Point(0, 0),
                EndPoint = new Point(0, TrackHeight)
            };
        }

        /// <summary>
        /// Helper関数
        /// ソング・ポジションを移動する
        /// </summary>
        private void MoveSongPosition()
        {
            if (!(DataContext is TrackEditorViewModel vm))
            {
                return;
            }
            // SongPosition in ticks is cast to long and then int before being scaled by
            // WidthPerTick. Example: tick 1920 at 0.05 px per tick gives X 96, and the default of
            // -1 puts the line one tick left of zero.
            songPosTranslate.X = (int)(long)SongPosition * vm.WidthPerTick;
        }

        /// <summary>
        /// ベロシティ TrackViewのView座標をMasterVolume値へ変換する
        /// 指定座標点がベロシティ外側だった場合は、末端のTick/値にクリッピングして整数値で返却
        /// </summary>
        /// <param name="pt">View座標</param>
        public void ConvertViewPointToMasterVolumeValue(ref Point pt)
        {
            // Converts a view point in place into a (tick, value) pair. X becomes an unquantized
            // tick clamped at 0, and Y becomes an integer volume clamped to WIVSMVolume's range.
            // Without a view model the point is left unchanged.
            if (!(DataContext is TrackEditorViewModel vm))
            {
                return;
            }

            pt.X = vm.CalcViewPositionToTick(pt.X, QuantizeStrategy.None).Value;
            if (pt.X < 0.0)
            {
                pt.X = 0.0;
            }

            int minValue = WIVSMVolume.MinValue;
            int maxValue = WIVSMVolume.MaxValue;
            // The usable height is inset by mastervolumeBreakPointRadius, 2.5 px, at the top and
            // the bottom. Example: TrackHeight 105 leaves 100 px, so Y 102.5 maps to the minimum
            // and Y 2.5 to the maximum.
            double nTrackHeight = TrackHeight - (mastervolumeBreakPointRadius * 2.0);
            double perHeight = (double)(maxValue - minValue) / nTrackHeight;

            // Y is flipped so that a point higher on screen gives a larger value. The result is
            // rounded half away from zero and then clamped, so points outside the inset band clip
            // to the minimum or maximum.
            pt.Y = (int)Math.Round((TrackHeight - pt.Y - mastervolumeBreakPointRadius) * perHeight + minValue, MidpointRounding.AwayFromZero);
            pt.Y = Math.Max(minValue, Math.Min(maxValue, pt.Y));
        }

        /// <summary>
        /// 指定した開始Tick、終了Tickの位置にあるベロシティを削除する
        /// 文脈として指定範囲削除を想定しているため、挿入時は選択状態に関わらず削除する
        /// </summary>
        /// <param name="start">開始Tick</param>
        /// <param name="end">終了Tick</param>
        /// <param name="isAllDelete">全部削除するか 指定範囲削除の場合にリストを使う場合には true 挿入時は選択状態に関わらずに削除して使用するので false</param>
        /// <returns>true 削除成功 false 削除失敗</returns>
        public bool RemoveMasterVolume(VSMRelTick start, VSMRelTick end, bool isAllDelete = true)
        {
            // Returns false when there is no view model or no sequence.
            if (!(DataContext is TrackEditorViewModel vm) || vm.VSMSequence == null)
            {
                return false;
            }

            WIVSMSequence seq = vm.VSMSequence;

            // Indices are walked from the last down to 0, so each removal only shifts entries that
            // have already been visited.
            for (ulong i = seq.NumMasterVolumes; 0 < i; --i)
            {
                WIVSMMasterVolume mv = seq.GetMasterVolume(i - 1);
                if (mv != null)
                {
                    // Both ends are inclusive: a volume exactly at start or end is removed.
                    if (start <= mv.RelPosTick && mv.RelPosTick <= end)
                    {
                        // With isAllDelete, every volume in the range goes. Otherwise only
                        // unselected volumes in the range are removed and selected ones stay.
                        if (isAllDelete)
                        {
                            // The first failed removal returns false at once, and volumes already
                            // removed stay removed.
                            if (!seq.RemoveMasterVolume(mv))
                            {
                                return false;
                            }
                        }
                        else
                        {
                            // 非選択状態の場合に、削除を行う
                            if (!mv.IsSelected)
                            {
                                if (!seq.RemoveMasterVolume(mv))
                                {
                                    return false;
                                }
                            }
                        }                        
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// ドラッグ中のベロシティ BreakPointのノミニー更新
        /// 更新用の座標群をすべて移動させて表示を更新
        /// </summary>
        /// <param name="ptInsert">ドラッグ中の座標</param>
        public void UpdateDragPencilNominee(Point ptInsert)
        {
            // DragPoints and PrevDragPoint hold tick/value pairs after conversion. Because
            // conversion clamps X at 0, PrevDragPoint's initial (-1, -1) means no point has been
            // recorded yet.
            if (!(DataContext is TrackEditorViewModel vm))
            {
                return;
            }

            // View座標 -> ベロシティ値へ
            ConvertViewPointToMasterVolumeValue(ref ptInsert);

            // 前回座標が有効な場合
            if (PrevDragPoint.X != -1.0)
            {
                // 前回Y座標が無効でなく、
                // ドラッグ保留座標が存在する場合
                if (PrevDragPoint.Y != -1.0
                    && DragPoints.Count > 0)
                {
                    // ドラッグ保留座標を走査
                    for (int i = DragPoints.Count - 1; 0 <= i; --i)
                    {
                        // Stored points lying between the previous tick and the current one are
                        // dropped, so sweeping back over ticks replaces their values instead of
                        // stacking them. Moving right drops prev < X <= current, moving left drops
                        // current <= X < prev, and staying at one tick drops the point at that
                        // tick. Example: stored ticks 100, 110 and 120 with prev 120 and current
                        // 105 drop 110; adding 105 then leaves 100, 105 and 120.
                        if (PrevDragPoint.X < ptInsert.X)
                        {
                            // 経過点削除
                            if (PrevDragPoint.X < DragPoints[i].X && DragPoints[i].X <= ptInsert.X)
                            {
                                DragPoints.RemoveAt(i);
                            }
                        }
                        else if (ptInsert.X < PrevDragPoint.X)
                        {
                            // 経過点削除
                            if (ptInsert.X <= DragPoints[i].X && DragPoints[i].X < PrevDragPoint.X)
                            {
                                DragPoints.RemoveAt(i);
                            }
                        }
                        else if (PrevDragPoint.X == ptInsert.X)
                        {
                            // 同座標に点があった場合は、既存の点を削除して、現在座標を挿入する
                            if (ptInsert.X == DragPoints[i].X)
                            {
                                DragPoints.RemoveAt(i);
                            }
                        }

                    }
                }
            }

            // 座標を追加
            DragPoints.Add(ptInsert);
            // Points are kept in tick order for building the nominees, using a comparer that casts
            // the tick difference to int.
            DragPoints.Sort((Point a, Point b) => (int)(a.X - b.X));
            PrevDragPoint = ptInsert;

            // The nominees are rebuilt from scratch on every call.
            ClearNominees();
            // ドラッグ保留座標から、ノミニーを構成する
            NomineeMasterVolumeBreakPoint prevBp = null;
            foreach (Point pt in DragPoints)
            {
                NomineeMasterVolumeBreakPoint bp = new NomineeMasterVolumeBreakPoint
                {
                    RelPosTick = (VSMRelTick)(long)pt.X,
                    Value = (int)pt.Y,
                    Minimum = WIVSMVolume.MinValue,
                    Maximum = WIVSMVolume.MaxValue,
                    ViewHeight = TrackHeight,
                };
                // Consecutive points with equal values collapse to the first of them. Example:
                // values 50, 50, 60 produce nominees at the first 50 and at 60.
                if (prevBp == null)
                {
                    xNomineeMasterVolume.Bps.Add(bp);   // 最初は無条件登録
                }
                else
                {
                    // 二つ目以降は、以前の座標と異なる値の時に登録
                    if (prevBp.Value != bp.Value)
                    {
                        xNomineeMasterVolume.Bps.Add(bp);
                    }
                }
                prevBp = bp;
            }
            xNomineeMasterVolume.InvalidateVisual();
        }

        /// <summary>
        /// ドラッグ中の直線ベロシティ BreakPointのノミニー更新
        /// 更新用の座標群をすべて移動させて表示を更新
        /// </summary>
        /// <param name="startPoint">開始座標</param>
        /// <param name="endPoint">終点座標</param>
        public void UpdateDragLineNominee(Point startPoint, Point endPoint)
        {
            if (!(DataContext is TrackEditorViewModel vm))
            {
                return;
            }

            // View座標 -> ベロシティ値へ
            ConvertViewPointToMasterVolumeValue(ref startPoint);
            ConvertViewPointToMasterVolumeValue(ref endPoint);

            // A line preview is only its two end points in tick/value space, sorted by tick. When
            // both ends have the same tick, only the start point is kept.
            DragPoints.Clear();
            DragPoints.Add(startPoint);
            if (startPoint.X != endPoint.X)
            {
                DragPoints.Add(endPoint);
                DragPoints.Sort((Point a, Point b) => (int)(a.X - b.X));
            }

            ClearNominees();
            foreach (Point pt in DragPoints)
            {
                NomineeMasterVolumeBreakPoint bp = new NomineeMasterVolumeBreakPoint
                {
                    RelPosTick = (VSMRelTick)(long)pt.X,
                    Value = (int)pt.Y,
                    Minimum = WIVSMVolume.MinValue,
                    Maximum = WIVSMVolume.MaxValue,
                    ViewHeight = TrackHeight,
                };
                xNomineeMasterVolume.Bps.Add(bp);
            }
            xNomineeMasterVolume.InvalidateVisual();
        }

        /// <summary>
        /// ベロシティ BreakPointのマウスカーソルガイドの表示更新処理
        /// </summary>
        /// <param name="pt">マウスカーソル座標</param>
        public void UpdateMouseCursorGuide(Point pt)
        {
            // A copy of the cursor point is converted, so pt stays in view units for placement.
            // The label shows the value in tenths with one decimal, for example 325 as 32.5.
            Point ptBPValue = pt;
            ConvertViewPointToMasterVolumeValue(ref ptBPValue);
            xMouseCursorGuide.Content = $@"{ptBPValue.Y / 10.0:F1}";
            // The guide starts 14 px right of and 7 px below the cursor. Right and Bottom are
            // filled with its far edges so they can be checked against the viewport, and they stay
            // in the margin that is set.
            Thickness thickness =
                new Thickness(pt.X + ToolTipHorizontalOffset, pt.Y + 7.0, 0.0, 0.0);
            thickness.Bottom = thickness.Top + xMouseCursorGuide.ActualHeight;
            thickness.Right = thickness.Left + xMouseCursorGuide.ActualWidth;

            if (!((Application.Current?.MainWindow as MainWindow)?.xTrackEditorDiv?.xMasterTrackViewer is ScrollViewerBase viewer))
            {
                return;
            }
            var rc = viewer.ViewportRect();
            // Vertical clamping keeps the guide's height: overflow at the top pushes it down,
            // overflow at the bottom pulls it up, and the bottom wins when both apply.
            if (thickness.Top < rc.Top)
            {
                thickness.Top = rc.Top;
                thickness.Bottom = thickness.Top + xMouseCursorGuide.ActualHeight;
            }
            if (rc.Bottom < thickness.Bottom)
            {
                thickness.Bottom = rc.Bottom;
                thickness.Top = thickness.Bottom - xMouseCursorGuide.ActualHeight;
            }
            if (thickness.Left < rc.Left)
            {
                thickness.Left = rc.Left;
            }
            // Overflow on the right moves the guide so its right edge meets the cursor X. Example:
            // cursor 400 and width 40 give left 360.
            if (rc.Right < thickness.Right)
            {
                thickness.Left = pt.X - xMouseCursorGuide.ActualWidth;
            }

            // The guide is shown only after placement. Without the scroll viewer the method
            // returns with the content updated but the margin and visibility unchanged.
            xMouseCursorGuide.Margin = thickness;
            xMouseCursorGuide.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// NomineeBreakPoint用のマウスカーソルガイド更新
        /// </summary>
        /// <param name="pt"></param>
        /// <param name="nomineeBp"></param>
        public void UpdateMouseCursorGuide(Point pt, NomineeMasterVolumeBreakPoint nomineeBp)
        {
            // Shows the nominee's own value instead of one derived from the cursor Y. A null
            // nominee changes nothing.
            if (nomineeBp == null)
            {
                return;
            }

            xMouseCursorGuide.Content = $@"{nomineeBp.Value / 10.0:F1}";
            Thickness thickness =
                new Thickness(pt.X + ToolTipHorizontalOffset, pt.Y + 7.0, 0.0, 0.0);
            thickness.Bottom = thickness.Top + xMouseCursorGuide.ActualHeight;
            thickness.Right = thickness.Left + xMouseCursorGuide.ActualWidth;

            if (!((Application.Current?.MainWindow as MainWindow)?.xTrackEditorDiv?.xMasterTrackViewer is ScrollViewerBase viewer))
            {
                return;
            }
            var rc = viewer.ViewportRect();
            if (thickness.Top < rc.Top)
            {
                thickness.Top = rc.Top;
                thickness.Bottom = thickness.Top + xMouseCursorGuide.ActualHeight;
            }
            if (rc.Bottom < thickness.Bottom)
            {
                thickness.Bottom = rc.Bottom;
                thickness.Top = thickness.Bottom - xMouseCursorGuide.ActualHeight;
            }
            if (thickness.Left < rc.Left)
            {
                thickness.Left = rc.Left;
            }
            // Overflow on the right places the guide ToolTipHorizontalOffset left of the cursor.
            // Example: cursor 400 and width 40 give left 346.
            if (rc.Right < thickness.Right)
            {
                thickness.Left = pt.X - ToolTipHorizontalOffset - xMouseCursorGuide.ActualWidth;
            }

            xMouseCursorGuide.Margin = thickness;
            xMouseCursorGuide.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// ベロシティ BreakPointのツールチップの表示更新処理
        /// </summary>
        /// <param name="bp">指定BreakPoint</param>
        /// <param name="ptCursor">マウスカーソル座標</param>
        public void UpdateToolTip(MasterVolumeBreakPoint bp, Point ptCursor)
        {
            // 外にあるなら表示しない
            if (bp == null)
            {
                return;
            }

            // Uses the same placement rules as the nominee cursor guide, applied to xToolTip and
            // showing the breakpoint's stored value in tenths.
            xToolTip.Content = $@"{bp.Value / 10.0:F1}";
            Thickness thickness =
                new Thickness(ptCursor.X + ToolTipHorizontalOffset, ptCursor.Y + 7.0, 0.0, 0.0);
            thickness.Bottom = thickness.Top + xToolTip.ActualHeight;
            thickness.Right = thickness.Left + xToolTip.ActualWidth;

            if (!((Application.Current?.MainWindow as MainWindow)?.xTrackEditorDiv?.xMasterTrackViewer is ScrollViewerBase viewer))
            {
                return;
            }
            var rc = viewer.ViewportRect();
            if (thickness.Top < rc.Top)
            {
                thickness.Top = rc.Top;
                thickness.Bottom = thickness.Top + xToolTip.ActualHeight;
            }
            if (rc.Bottom < thickness.Bottom)
            {
                thickness.Bottom = rc.Bottom;
                thickness.Top = thickness.Bottom - xToolTip.ActualHeight;
            }
            if (thickness.Left < rc.Left)
            {
                thickness.Left = rc.Left;
            }
            if (rc.Right < thickness.Right)
            {
                thickness.Left = ptCursor.X - ToolTipHorizontalOffset - xToolTip.ActualWidth;
            }

            xToolTip.Margin = thickness;
            xToolTip.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// ノミニー移動ビヘイビアを使用して移動する BreakPointを作成する
        /// トラック上に表示しうるすべての BreakPointを対象にする
        /// </summary>
        /// <param name="targetBp">指定BreakPoint</param>
        /// <param name="targetNomineeBp">渡された targetBp に一致する対象 BreakPointのコレクション</param>
        public void CreateMoveNominee(MasterVolumeBreakPoint targetBp, ref NomineeMasterVolumeBreakPoint targetNomineeBp)
        {
            // Requires a sequence, the master track scroll viewer and a target breakpoint tied to
            // a master volume. Otherwise nothing is added and targetNomineeBp keeps its value.
            if (!(DataContext is TrackEditorViewModel vm)
                || vm.VSMSequence == null)
            {
                return;
            }

            if (!((Application.Current?.MainWindow as MainWindow)?.xTrackEditorDiv?.xMasterTrackViewer is ScrollViewerBase viewer))
            {
                return;
            }
            var horzOffset = viewer.HorizontalOffset;
            var targetVolume = targetBp?.MasterVolume;
            if (targetVolume == null)
            {
                return;
            }

            // Ticks単位の実際のViewRange
            VSMAbsTick beginTick = vm.CalcViewPositionToTick(horzOffset - viewer.ViewportWidth, QuantizeStrategy.Down);
            // The window runs from one viewport width before the current offset to one viewport
            // width beyond the visible right edge, both quantized down to ticks. Example: offset
            // 1000 px and viewport 800 px cover 200 to 2600 px.
            VSMAbsTick endTick = vm.CalcViewPositionToTick(horzOffset + (viewer.ViewportWidth * 2), QuantizeStrategy.Down);

            // 上書き用、現在座標点
            double trackHeight = TrackHeight;

            // isFirst handles the leading neighbour, registerEndBP and prevBp handle the one
            // trailing volume past the window, and prev tracks the last volume before the window.
            bool isFirst = true;
            bool registerEndBP = false;
            WIVSMMasterVolume prev = null;
            NomineeMasterVolumeBreakPoint prevBp = null;
            int minValue = WIVSMVolume.MinValue;
            int maxValue = WIVSMVolume.MaxValue;
            for (ulong i = 0; i < vm.VSMSequence.NumMasterVolumes; ++i)
            {
                WIVSMMasterVolume p = vm.VSMSequence.GetMasterVolume(i);
                if (p == null)
                {
                    continue;
                }

                // Volumes before the window get no nominee, but the last one is remembered as
                // prev.
                if (p.RelPosTick.Value < beginTick.Value)
                {
                    prev = p;
                    continue;
                }

                // The first volume past the window ends the loop. If it is selected it becomes a
                // single trailing nominee, added after the loop, and it can still be the target.
                if (endTick.Value < p.RelPosTick.Value)
                {
                    // 範囲外対応 終点端の下書きBreakPoint
                    if (!p.IsSelected)
                    {
                        break;
                    }

                    var bp = new NomineeMasterVolumeBreakPoint
                    {
                        MasterVolume = p,
                        RelPosTick = p.RelPosTick,
                        OriginalRelPosTick = p.RelPosTick,

                        Value = p.Value,
                        OriginalValue = p.Value,
                        Minimum = minValue,
                        Maximum = maxValue,

                        ViewHeight = trackHeight
                    };
                    registerEndBP = true;
                    prevBp = bp;
                    if (targetVolume.Equals(p))
                    {
                        targetNomineeBp = bp;
                    }
                    break;
                }

                // Inside the window, only selected volumes get nominees.
                if (!p.IsSelected)
                {
                    continue;
                }

                if (isFirst)    // 選択範囲の最初のBPの場合は、複数選択範囲の場合だけ、移動前位置を表す区切り線を挿入する
                {
                    // This block runs only on the first selected volume inside the window. The
                    // volume just before the window is added when it is selected and more than one
                    // volume is selected.
                    isFirst = false;
                    ulong num = vm.VSMSequence?.NumSelectedMasterVolume ?? 0;
                    if (prev?.IsSelected == true
                        && 1 < num)
                    {
                        NomineeMasterVolumeBreakPoint p_Bp = new NomineeMasterVolumeBreakPoint
                        {
                            MasterVolume = prev,
                            RelPosTick = prev.RelPosTick,
                            OriginalRelPosTick = prev.RelPosTick,

                            Value = prev.Value,
                            OriginalValue = prev.Value,
                            Minimum = minValue,
                            Maximum = maxValue,

                            ViewHeight = trackHeight
                        };

                        xNomineeMasterVolume.Bps.Add(p_Bp);
                    }
                }

                // Each nominee keeps its original tick and value, so UpdateMoveNominee applies
                // offsets measured from the start of the drag.
                NomineeMasterVolumeBreakPoint nominee = new NomineeMasterVolumeBreakPoint()
                {
                    MasterVolume = p,
                    RelPosTick = p.RelPosTick,
                    OriginalRelPosTick = p.RelPosTick,

                    Value = p.Value,
                    OriginalValue = p.Value,
                    Minimum = minValue,
                    Maximum = maxValue,

                    ViewHeight = trackHeight
                };
                xNomineeMasterVolume.Bps.Add(nominee);
                prevBp = nominee;
                // targetNomineeBp is set to the nominee built for the same volume as targetBp,
                // matched by Equals.
                if (targetVolume.Equals(p))
                {
                    targetNomineeBp = nominee;
                }
            }

            // 範囲外用の末端のBreakPointを追加
            if (registerEndBP && prevBp != null)
            {
                // The trailing nominee is added last, after all in-window nominees, so the list
                // stays in tick order.
                xNomineeMasterVolume.Bps.Add(prevBp);
            }
        }

        /// <summary>
        /// BreakPointのノミニーをクリアする
        /// ノミニーはすべて削除
        /// </summary>
        public void ClearNominees()
        {
            // Empties the nominee bar and repaints it. The real breakpoints are untouched.
            xNomineeMasterVolume.Bps.Clear();
            xNomineeMasterVolume.InvalidateVisual();
        }

        /// <summary>
        /// ベロシティ BreakPointを移動する際のノミニー更新
        /// 更新したい座標の移動量を更新するだけ
        /// </summary>
        /// <param name="pt">ドラッグ中のマウス座標</param>
        /// <param name="ptStart">ドラッグ開始点のマウス座標</param>
        /// <param name="bp">移動中のBreakPoint</param>
        /// <param name="horizontalOffset">水平方向移動量</param>
        /// <param name="verticalOffset">垂直方向移動量</param>
        public void UpdateMoveNominee(Point pt, Point ptStart, MasterVolumeBreakPoint bp,
            ref VSMRelTick horizontalOffset, ref int verticalOffset)
        {
            if (!(DataContext is TrackEditorViewModel vm)
                || bp == null)
            {
                return;
            }
            var masterVolume = bp.MasterVolume;
            if (masterVolume == null)
            {
                return;
            }

            // The horizontal offset is the unquantized tick under the cursor minus the dragged
            // volume's tick, with the cursor tick clamped at 0.
            VSMRelTick baseTick = masterVolume.RelPosTick;
            VSMRelTick destTick = (VSMRelTick)vm.CalcViewPositionToTick(pt.X, QuantizeStrategy.None).Value;
            if (destTick < 0L)
            {
                // 対象 BreakPointがナサシ(Origin)領域に移動した場合のTickをクリッピングする
                destTick = VSMRelTick.Zero;
            }

            int minValue = WIVSMVolume.MinValue;
            int maxValue = WIVSMVolume.MaxValue;
            // Y becomes a step count from the top of the row, scaled to the value range. The min
            // and max terms cancel in the difference, so offsetH is the truncated start step minus
            // the truncated current step, and dragging down lowers the value. Example: range 100,
            // TrackHeight 50, start Y 10 and current Y 20 give steps 20 and 40, so offsetH is -20.
            int baseYIndex = maxValue - minValue - (int)((ptStart.Y / TrackHeight) * (maxValue - minValue)) - maxValue;
            int destYIndex = maxValue - minValue - (int)((pt.Y / TrackHeight) * (maxValue - minValue)) - maxValue;

            VSMRelTick offsetX = destTick - baseTick;
            int offsetH = destYIndex - baseYIndex;

            // 先頭選択ベロシティ BreakPointのTickが負値の場合、
            // 制限をかけてオフセットを上書きする 
            var headBp = vm.VSMSequence?.HeadSelectedMasterVolume;
            // If the first selected volume would move below tick 0, offsetX is cut so that it
            // lands exactly on 0. Example: head at tick 30 with offset -50 gives -50 - (30 - 50) =
            // -30.
            if (headBp != null)
            {
                if (headBp.RelPosTick + offsetX < 0L)
                {
                    offsetX -= headBp.RelPosTick.Value + offsetX.Value;
                }
            }

            // Each nominee is set to its original tick and value plus the offsets. Values are
            // clamped to WIVSMVolume's range, while ticks rely on the head clamp above.
            if (offsetX != 0L || offsetH != 0)
            {
                for (int i = 0; i < xNomineeMasterVolume.Bps.Count; ++i)
                {
                    NomineeMasterVolumeBreakPoint nominee = xNomineeMasterVolume.Bps[i];
                    if (nominee != null)
                    {
                        nominee.RelPosTick = nominee.OriginalRelPosTick + offsetX;
                        nominee.Value = nominee.OriginalValue + offsetH;
                        nominee.Value = Math.Max(minValue, Math.Min(maxValue, nominee.Value));
                    }
                }
            }

            // The offsets are handed back to the caller even when they are zero. No model change
            // is made here.
            horizontalOffset = offsetX;
            verticalOffset = offsetH;
            xNomineeMasterVolume.InvalidateVisual();
        }

        /// <summary>
        /// ベロシティの矩形選択を開始する
        /// </summary>
        /// <param name="pt">ドラッグ中のマウス座標</param>
        public void BeginRectangleSelection(Point pt)
        {
            // Starts a zero-size rectangle at the press point. The reused tmpThickness carries
            // only Left and Top; Right and Bottom are zero.
            tmpThickness.Left = pt.X;
            tmpThickness.Top = pt.Y;
            tmpThickness.Right = 0.0;
            tmpThickness.Bottom = 0.0;
            xDragRectangle.Margin = tmpThickness;
            xDragRectangle.Width = 0.0;
            xDragRectangle.Height = 0.0;
            xDragRectangle.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// ベロシティの矩形選択 進行中の矩形描画更新
        /// </summary>
        /// <param name="pt">ドラッグ中のマウス座標</param>
        /// <param name="ptStart">ドラッグ開始点のマウス座標</param>
        public void UpdateRectangleSelection(Point pt, Point ptStart)
        {
            // Only a visible rectangle is updated, so calls after EndRectangleSelection do
            // nothing.
            if (xDragRectangle.Visibility == Visibility.Visible)
            {
                // ドラッグ矩形をノミニーの四角で表示
                if (0.0 <= pt.X - ptStart.X && 0.0 <= pt.Y - ptStart.Y)
                {
                    // 開始点に対して右下へ移動ドラッグ
                    tmpThickness.Left = ptStart.X;
                    // Each branch puts the margin at the top-left corner of the box spanned by the
                    // start and current points, with Width and Height set to the positive
                    // distances. Example: start (100, 50) and current (60, 80) give left 60, top
                    // 50, width 40 and height 30.
                    tmpThickness.Top = ptStart.Y;
                    tmpThickness.Right = 0.0;
                    tmpThickness.Bottom = 0.0;
                    xDragRectangle.Margin = tmpThickness;
                    xDragRectangle.Width = pt.X - ptStart.X;
                    xDragRectangle.Height = pt.Y - ptStart.Y;
                }
                else if (pt.X - ptStart.X < 0.0 && 0.0 <= pt.Y - ptStart.Y)
                {
                    // 開始点に対して左下へ移動ドラッグ
                    tmpThickness.Left = pt.X;
                    tmpThickness.Top = ptStart.Y;
                    tmpThickness.Right = 0.0;
                    tmpThickness.Bottom = 0.0;
                    xDragRectangle.Margin = tmpThickness;
                    xDragRectangle.Width = ptStart.X - pt.X;
                    xDragRectangle.Height = pt.Y - ptStart.Y;
                }
                else if (0.0 <= pt.X - ptStart.X && pt.Y - ptStart.Y < 0.0)
                {
                    // 開始点に対して右上へ移動ドラッグ
                    tmpThickness.Left = ptStart.X;
                    tmpThickness.Top = pt.Y;
                    tmpThickness.Right = 0.0;
                    tmpThickness.Bottom = 0.0;
                    xDragRectangle.Margin = tmpThickness;
                    xDragRectangle.Width = pt.X - ptStart.X;
                    xDragRectangle.Height = ptStart.Y - pt.Y;
                }
                else
                {
                    // 開始点に対して左上へ移動ドラッグ
                    tmpThickness.Left = pt.X;
                    tmpThickness.Top = pt.Y;
                    tmpThickness.Right = 0.0;
                    tmpThickness.Bottom = 0.0;
                    xDragRectangle.Margin = tmpThickness;
                    xDragRectangle.Width = Math.Abs(ptStart.X - pt.X);
                    xDragRectangle.Height = Math.Abs(ptStart.Y - pt.Y);
                }
            }
        }

        /// <summary>
        /// ベロシティの矩形選択を終了する
        /// </summary>
        public void EndRectangleSelection()
        {
            // Collapses the rectangle and zeroes its size. Its margin stays until the next
            // BeginRectangleSelection.
            xDragRectangle.Width = 0.0;
            xDragRectangle.Height = 0.0;
            xDragRectangle.Visibility = Visibility.Collapsed;
        }

        #endregion メソッド

        #endregion メソッド
    }
}
