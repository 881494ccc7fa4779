/*
 * Draws the musical editor's ruler strip: a grid of measure and beat lines, the loop range as a
 * bar with start and end markers, one block per MIDI part of the active track, and a song-position
 * needle. The view model's UpdateViewEvent drives redraws; it is subscribed once when the control
 * loads. Each update flag picks which canvases are rebuilt from scratch (Draw*) or only
 * repositioned (Redraw*). Every horizontal position is a tick count multiplied by WidthPerTick,
 * while a single shared ScaleTransform stretches the canvases during a zoom. FindObject serves hit
 * testing, and a resize preview rectangle is shown by Begin, moved by Update and hidden by End.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Shapes;
using Microsoft.Xaml.Behaviors;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.MusicalEditor
{
    /// <summary>
    /// MusicalRulerView.xaml の相互作用ロジック
    /// </summary>
    public partial class RulerView : ViewBase
    {
        /// <summary>
        /// Height in pixels of the part blocks and of the resize preview rectangle;
        /// DrawSongPosition also uses it to place the needle below the part row.
        /// </summary>
        private static double PartResizeHeight
        {
            get { return 12.0; }
        }

        /// <summary>
        /// Height of the loop range bar; the marker width is derived from it.
        /// </summary>
        private static double RepeatMarkerBarHeight
        {
            get { return 6.0; }
        }

        /// <summary>
        /// 6 + 1 = 7 pixels. The end marker is shifted left by this amount so that its right edge
        /// lands exactly on the loop end.
        /// </summary>
        private static double RepeatMarkerWidth
        {
            get { return RepeatMarkerBarHeight + 1.0; }
        }

        private static double RepeatMarkerHeight
        {
            get { return 18.0; }
        }

        /// <summary>ルーラ領域のズーム倍率</summary>
        public double ViewCanvasHorizontalZoom
        {
            get { return (double)GetValue(ViewCanvasHorizontalZoomProperty); }
            set { SetValue(ViewCanvasHorizontalZoomProperty, value); }
        }
        /// <summary>
        /// Shares the property identity of the view model's zoom via AddOwner, with a default of
        /// 1.0. Each change only stretches the five canvases through the shared scaleTransform and
        /// draws nothing; a later HorizontalZoomed update puts the scale back to 1.0.
        /// </summary>
        public static readonly DependencyProperty ViewCanvasHorizontalZoomProperty =
            MusicalEditorViewModel.ViewCanvasHorizontalZoomProperty.AddOwner(typeof(RulerView),
            new PropertyMetadata(
                (double)1.0,
                (d, e) =>
                {
                    RulerView view = d as RulerView;
                    if (null != view)
                    {
                        view.scaleTransform.ScaleX = (double)e.NewValue;
                    }
                }));


        /// <summary>再生位置(絶対ゲートタイム単位)</summary>
        public VSMAbsTick SongPosition
        {
            get { return (VSMAbsTick)GetValue(SongPositionProperty); }
            set { SetValue(SongPositionProperty, value); }
        }
        /// <summary>
        /// Shares the main view model's song position, with a default of tick -1. Every change
        /// moves the needle through SongPositionPropertyChanged.
        /// </summary>
        public static readonly DependencyProperty SongPositionProperty =
            MainViewModel.SongPositionProperty.AddOwner(typeof(RulerView),
            new PropertyMetadata((VSMAbsTick)(-1L), (d, e) =>
            {
                RulerView view = d as RulerView;
                if (null != view)
                {
                    view.SongPositionPropertyChanged();
                }
            }));

        /// <summary>
        /// The constructor assigns this one instance to all five canvases, so a single ScaleX write
        /// scales the whole ruler together.
        /// </summary>
        private readonly ScaleTransform scaleTransform = new ScaleTransform(1.0, 1.0);
        /// <summary>
        /// Carries the needle's horizontal position. The needle geometry is built at X 0, so a
        /// position change only updates this X and never rebuilds the path.
        /// </summary>
        private readonly TranslateTransform songPosTranslate = new TranslateTransform(0.0, 0.0);

        // 再生位置アイコン
        private readonly Path pathSongPos = new Path();

        /// <summary>
        /// Thickness is a struct: this scratch value is edited field by field and then copied into
        /// the rectangle's Margin. Right and Bottom keep the 0 written by BeginPartResizeRectangle,
        /// because the left-edge update only rewrites Left and Top.
        /// </summary>
        private Thickness tmpThickness;
        /// <summary>
        /// UpdateRepeatAndLoopUIControl picks this brush from CanEditLoop. It only takes effect
        /// when DrawMarkerCanvas creates new markers.
        /// </summary>
        private Brush repeatMarkerNormalBrush;
        private Brush repeatBarBrush;
        private Brush brushMeasureNumber;
        private Brush brushMeasure;
        private Brush brushBeat;

        public RulerView()
        {
            InitializeComponent();

            // All canvases share scaleTransform. Setup that needs resources and the DataContext is
            // deferred to OnLoaded.
            xNomineeCanvas.RenderTransform = scaleTransform;
            xGuideCanvas.RenderTransform = scaleTransform;
            xMarkerCanvas.RenderTransform = scaleTransform;
            xTrackCanvas.RenderTransform = scaleTransform;
            xBaseCanvas.RenderTransform = scaleTransform;

            Loaded += OnLoaded;
            ContextMenuOpening += OnContextMenuOpening;
        }

        /// <summary>
        /// One-time setup: subscribes to view updates, builds the needle, resolves brushes, picks
        /// the marker brush and attaches the mouse behaviors. It removes itself at the end, so a
        /// later Loaded (WPF raises it again when the control re-enters the visual tree) cannot
        /// subscribe twice or add duplicate behaviors.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The subscription happens only here. If the DataContext is not a
            // MusicalEditorViewModel at this moment, the ruler never receives updates.
            var viewModel = DataContext as MusicalEditorViewModel;
            if (null != viewModel)
            {
                viewModel.UpdateViewEvent += UpdateView;
            }

            // Placeholder geometry; DrawSongPosition replaces it with the real needle shape.
            pathSongPos.Data = new LineGeometry();
            pathSongPos.Style = FindResource("SongPositionStyle") as Style;
            pathSongPos.RenderTransform = songPosTranslate;
            pathSongPos.Name = "SongPos";

            // 再生位置アイコン
            xGuideCanvas.Children.Add(pathSongPos);

            // Brushes are looked up once here and passed to the grid on every DrawBaseCanvas.
            repeatBarBrush = this.GetFreezedBrush("Brush_RepeatBar");

            brushMeasureNumber = this.GetFreezedBrush("Brush_MeasureNumberText");
            brushMeasure = this.GetFreezedBrush("Brush_Ruler_MeasureLine");
            brushBeat = this.GetFreezedBrush("Brush_BeatLine");

            // Runs before any marker is drawn, so the first DrawMarkerCanvas already has a marker
            // brush.
            UpdateRepeatAndLoopUIControl();

            // The behaviors are attached to this control in this order, all in one pass.
            BehaviorCollection behaviors = Interaction.GetBehaviors(this);
            behaviors.Add(new RulerViewIdleBehavior());
            behaviors.Add(new RulerViewStartEndMarkerJumpBehavior());
            behaviors.Add(new RulerViewStartEndMarkerMoveWaitBehavior());
            behaviors.Add(new RulerViewStartEndMarkerMoveBehavior());
            behaviors.Add(new RulerViewPartResizeLeftWaitBehavior());
            behaviors.Add(new RulerViewPartResizeLeftBehavior());
            behaviors.Add(new RulerViewPartResizeRightWaitBehavior());
            behaviors.Add(new RulerViewPartResizeRightBehavior());
            behaviors.Add(new RulerViewSongPositionJumpBehavior());

            Loaded -= OnLoaded;
        }

        /// <summary>
        /// When the loop cannot be edited, marking the opening event handled stops the context menu
        /// from appearing at all.
        /// </summary>
        private void OnContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            if (!CanEditLoop)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Without an App.AudioPlayer the null-coalescing falls back to true, so loop editing is
        /// allowed by default.
        /// </summary>
        private static bool CanEditLoop
        {
            get
            {
                return App.AudioPlayer?.CanEditLoop ?? true;
            }
        }

        /// <summary>
        /// ポイントにあるオブジェクトを取得
        /// </summary>
        /// <param name="pt"></param>
        /// <returns></returns>
        public FindObjectArgs FindObject(Point pt)
        {
            // Empty result: no part, no marker and both edge flags false. It is returned unchanged
            // when there is no view model or nothing is hit.
            FindObjectArgs result = new FindObjectArgs(null, false, false, null);

            var viewModel = DataContext as MusicalEditorViewModel;
            if (null == viewModel)
            {
                return result;
            }

            // Markers are tested first and win over parts. When loop editing is disabled they are
            // not hit-testable at all, so the point falls through to the parts.
            if (CanEditLoop)
            {
                foreach (UIElement element in xMarkerCanvas.Children)
                {
                    UIRepeatMarker marker = element as UIRepeatMarker;
                    if (null != marker && marker.IsHit(viewModel, pt))
                    {
                        result.TargetMarker = marker;
                        return result;
                    }
                }
            }

            // For each part the body is tested, then the left edge, then the right edge. The left
            // edge is checked first, so a narrow part hit on both edges only sets IsEdgeLeft. The
            // first part with any hit ends the loop, so among overlapping blocks the one earlier
            // in Children wins.
            foreach (UIElement element in xTrackCanvas.Children)
            {
                UIPart part = element as UIPart;
                if (null != part)
                {
                    if (part.IsHit(viewModel, pt))
                    {
                        result.TargetUIPart = part;
                    }

                    if (part.IsHitEdge(viewModel, pt, true))
                    {
                        result.TargetUIPart = part;
                        result.IsEdgeLeft = true;
                    }
                    else if (part.IsHitEdge(viewModel, pt, false))
                    {
                        result.TargetUIPart = part;
                        result.IsEdgeRight = true;
                    }

                    if (null != result.TargetUIPart)
                    {
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Shows the resize preview: left is posTick as a view X, width is duration × WidthPerTick,
        /// height is the part height, and fill is the track's overlay brush. It must run before
        /// UpdatePartResizeRectangle, which ignores calls while the rectangle is collapsed.
        /// </summary>
        public void BeginPartResizeRectangle(WIVSMTrack track, long posTick, double duration)
        {
            var viewModel = DataContext as MusicalEditorViewModel;
            if (null == viewModel)
            {
                return;
            }

            tmpThickness.Left = viewModel.CalcTickToViewPosition((VSMAbsTick)posTick);
            tmpThickness.Top = 0.0;
            tmpThickness.Right = 0.0;
            tmpThickness.Bottom = 0.0;

            xPartResizeRectangle.Fill = track.GetOverlayFillBrush();
            xPartResizeRectangle.Margin = tmpThickness;
            xPartResizeRectangle.Width = duration * viewModel.WidthPerTick;
            xPartResizeRectangle.Height = PartResizeHeight;
            xPartResizeRectangle.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Recomputes the preview from the current pointer pt and the drag start ptStart. Both are
        /// converted to ticks snapped to the nearest quantize step.
        /// </summary>
        public void UpdatePartResizeRectangle(Point pt, Point ptStart, UIPart uiPart, bool isLeft)
        {
            WIVSMMidiPart part = uiPart?.Part;
            if (null == part)
            {
                return;
            }

            // Only the Visible state set by Begin lets updates through; after End, calls are
            // ignored.
            if (xPartResizeRectangle.Visibility == Visibility.Visible)
            {
                var viewModel = DataContext as MusicalEditorViewModel;
                if (null == viewModel)
                {
                    return;
                }

                if (isLeft)
                {
                    VSMAbsTick tickLeft = viewModel.CalcViewPositionToTick(pt.X, QuantizeStrategy.Nearest);
                    // Keeps the new left edge at least one quantize step before the part end. For
                    // example, with end 1920 and quantize 240, a pointer snapped to 2000 gives a
                    // left edge at 1680.
                    if (part.AbsEndTick <= tickLeft)
                    {
                        tickLeft = part.AbsEndTick - viewModel.TickPerQuantize;
                    }

                    tmpThickness.Left = viewModel.CalcTickToViewPosition(tickLeft);
                    tmpThickness.Top = 0.0;

                    xPartResizeRectangle.Margin = tmpThickness;

                    // 左エッジ開始Pt1の小節線スナップ位置ティックPt2が、
                    // 左エッジ開始Pt0の小節線スナップ位置ティックPt3からどれだけ離れているか↓
                    VSMRelTick moveTime = viewModel.CalcViewPositionToTick(pt.X, QuantizeStrategy.Nearest) - viewModel.CalcViewPositionToTick(ptStart.X, QuantizeStrategy.Nearest);

                    // オーディオの長さの更新
                    VSMRelTick durationTime = part.DurationTick - moveTime;
                    // The width is the original duration minus the snapped pointer travel. For
                    // example, with duration 960, start snapped to 480 and pointer snapped to 720,
                    // moveTime is 240 and the width is 720 ticks. Dragging further right shrinks
                    // it down to the minimum of one quantize step.
                    if (durationTime < viewModel.TickPerQuantize)
                    {
                        durationTime = viewModel.TickPerQuantize;
                    }

                    xPartResizeRectangle.Width = durationTime.Value * viewModel.WidthPerTick;
                }
                else
                {
                    // The right edge keeps the part start and measures from it. For example, start
                    // 960 with the pointer snapped to 1680 gives 720 ticks; a pointer at or before
                    // the start gives one quantize step.
                    VSMRelTick tickRight = viewModel.CalcViewPositionToTick(pt.X, QuantizeStrategy.Nearest) - part.AbsPosTick;
                    if (tickRight < viewModel.TickPerQuantize)
                    {
                        tickRight = viewModel.TickPerQuantize;
                    }

                    xPartResizeRectangle.Width = tickRight.Value * viewModel.WidthPerTick;
                }
            }
        }

        /// <summary>
        /// Zero-sizes and collapses the preview; Update calls then do nothing until the next Begin.
        /// </summary>
        public void EndPartResizeRectangle()
        {
            xPartResizeRectangle.Width = 0.0;
            xPartResizeRectangle.Height = 0.0;
            xPartResizeRectangle.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// typeFlags is matched by exact value, so only the single listed values cause drawing.
        /// Draw* methods clear and rebuild their canvas, while Redraw* methods only move and resize
        /// the elements already present.
        /// </summary>
        void UpdateView(object sender, UpdateViewTypeFlag typeFlags, UpdateObserverNotifyEventArgs observer = null, object addition = null)
        {
            // Null means there is nothing to update.
            if (UpdateViewTypeFlag.Null == typeFlags)
            {
                return;
            }

            var viewModel = DataContext as MusicalEditorViewModel;
            if (null == viewModel)
            {
                return;
            }

            switch (typeFlags)
            {
                // A sequence change rebuilds the grid and the loop markers; part blocks stay as
                // they are.
                case UpdateViewTypeFlag.SequenceChanged:
                    DrawBaseCanvas(viewModel);
                    DrawMarkerCanvas(viewModel);
                    DrawSongPosition();
                    break;
                // A new active track or part brings a different set of parts, so the part row is
                // rebuilt from the active track.
                case UpdateViewTypeFlag.ActiveTrackChanged:
                    DrawBaseCanvas(viewModel);
                    DrawTrackCanvas(viewModel);
                    DrawSongPosition();
                    break;
                case UpdateViewTypeFlag.ActivePartChanged:
                    DrawBaseCanvas(viewModel);
                    DrawTrackCanvas(viewModel);
                    DrawSongPosition();
                    break;
                case UpdateViewTypeFlag.ShowMusicalEditor:
                    DrawBaseCanvas(viewModel);
                    DrawMarkerCanvas(viewModel);
                    DrawTrackCanvas(viewModel);
                    DrawSongPosition();
                    break;
                // On zoom the existing elements are re-laid out for the new WidthPerTick instead
                // of being recreated.
                case UpdateViewTypeFlag.HorizontalZoomed:
                // 次の case と同じ
                case UpdateViewTypeFlag.VerticalZoomed:
                    DrawBaseCanvas(viewModel);
                    RedrawMarkerCanvas(viewModel);
                    RedrawTrackCanvas(viewModel);
                    MoveSongPosition();
                    // Positions now include the new WidthPerTick, so the stretch left by the
                    // ViewCanvasHorizontalZoom callback is cleared and not applied on top of them.
                    if (1.0 != scaleTransform.ScaleX)
                    {
                        scaleTransform.ScaleX = 1.0;
                    }
                    break;
                case UpdateViewTypeFlag.TrackColorChanged:
                    RedrawTrackCanvas(viewModel);
                    break;
                case UpdateViewTypeFlag.MeasureOffsetChanged:
                    DrawBaseCanvas(viewModel);
                    break;
                case UpdateViewTypeFlag.RepeatMarkerChanged:
                    RedrawMarkerCanvas(viewModel);
                    break;
                case UpdateViewTypeFlag.TimeSigSectionInfosChanged:
                    DrawBaseCanvas(viewModel);
                    break;
                // Incremental update: only parts of the active track named in the notification are
                // inserted, removed or repositioned. Parts of other tracks are skipped.
                case UpdateViewTypeFlag.ModelChanged:
                    if (null == viewModel.ActiveTrack)
                    {
                        break;
                    }

                    // Only notifications whose objects are MIDI parts are handled here.
                    if (null != observer && typeof(WIVSMMidiPart) == observer.ObjectsType)
                    {
                        foreach (WIVSMMidiPart part in observer.Objects.OfType<WIVSMMidiPart>())
                        {
                            if (!viewModel.ActiveTrack.Equals(part.Parent))
                            {
                                continue;
                            }

                            switch (observer.NotifyType)
                            {
                                case VSMNotifyType.DidInsert:
                                    InsertUIPart(viewModel, part);
                                    break;
                                case VSMNotifyType.DidRemove:
                                    RemoveUIPart(part);
                                    break;
                                case VSMNotifyType.DidUpdatePos:
                                // 次の case と同じ
                                case VSMNotifyType.DidUpdateDuration:
                                    UpdateUIPart(viewModel, part);
                                    break;
                            }
                        }
                    }
                    break;
                // A connection change can flip CanEditLoop. The brush is picked first, then the
                // markers are rebuilt so that they use it.
                case UpdateViewTypeFlag.ARAConnectionChanged:
                    UpdateRepeatAndLoopUIControl();
                    DrawMarkerCanvas(viewModel);
                    break;
                // Scrolling needs no redraw in this view.
                case UpdateViewTypeFlag.Scrolled:
                    break;
            }
        }

        /// <summary>
        /// Chooses the normal or disabled marker brush from CanEditLoop. It also closes any open
        /// context menu, since OnContextMenuOpening blocks opening it when editing is disabled.
        /// </summary>
        private void UpdateRepeatAndLoopUIControl()
        {
            if (CanEditLoop)
            {
                repeatMarkerNormalBrush = this.GetFreezedBrush("Brush_RepeatMarkerNormal");
            }
            else
            {
                repeatMarkerNormalBrush = this.GetFreezedBrush("Brush_RepeatMarkerDisable");
            }
            xContextMenu.IsOpen = false;
        }

        /// <summary>
        /// Hands the grid element everything it draws from and invalidates it; the lines are
        /// rendered by xGridLine itself. Nothing changes if the sequence or the main view model is
        /// missing.
        /// </summary>
        private void DrawBaseCanvas(MusicalEditorViewModel vm)
        {
            WIVSMSequence sequence = vm?.VSMSequence;
            MainViewModel mainViewModel = vm?.MainVM;

            if (null == sequence || null == mainViewModel)
            {
                return;
            }

            // ActualHeight is the laid-out height, so before the first layout pass it is 0.
            xGridLine.CanvasHeight = xBaseCanvas.ActualHeight;

            // 小節補正
            xGridLine.MeasureOffset = UserSettings.Instance.MeasureOffset;

            // 基準拍子
            xGridLine.DefaultTimeSig = sequence.DefaultTimeSigValue;
            xGridLine.VSMSequence = sequence;
            xGridLine.MainVM = mainViewModel;
            xGridLine.MusicalEditorVM = vm;
            xGridLine.SongEndTick = vm.SongEndTick;
            xGridLine.WidthPerTick = vm.WidthPerTick;

            xGridLine.BrushMeasureNumber = brushMeasureNumber;
            xGridLine.BrushMeasure = brushMeasure;
            xGridLine.BrushBeat = brushBeat;

            xGridLine.InvalidateVisual();
        }

        /// <summary>
        /// Clears the row and rebuilds it. Without a midiTrack the active track is used, and with
        /// no active track the row stays empty.
        /// </summary>
        private void DrawTrackCanvas(MusicalEditorViewModel vm, WIVSMMidiTrack midiTrack = null)
        {
            xTrackCanvas.Children.Clear();

            if (null == midiTrack)
            {
                if (null == vm?.ActiveTrack)
                {
                    return;
                }

                foreach (WIVSMMidiPart part in vm.ActiveTrack.MidiParts)
                {
                    InsertUIPart(vm, part);
                }
            }
            else
            {
                foreach (WIVSMMidiPart part in midiTrack.MidiParts)
                {
                    InsertUIPart(vm, part);
                }
            }
        }

        /// <summary>
        /// Moves and resizes the existing blocks for the current WidthPerTick and refreshes their
        /// colour from the parent track. It never adds or removes blocks.
        /// </summary>
        private void RedrawTrackCanvas(MusicalEditorViewModel vm)
        {
            foreach (UIElement element in xTrackCanvas.Children)
            {
                UIPart part = element as UIPart;
                if (null != part)
                {
                    double width = part.DurationTick.Value * vm.WidthPerTick;
                    // A small gap separates neighbouring blocks. A 40 px part gets min(4, 1) = 1
                    // and is drawn 39 px wide; a 5 px part gets 0.5 and is drawn 4.5 px wide.
                    double widthSpace = Math.Min(width / 10, 1.0);
                    double left = part.AbsPosTick.Value * vm.WidthPerTick;

                    part.Width = width - widthSpace;
                    Canvas.SetLeft(part, left);

                    WIVSMMidiTrack track = part.Part?.Parent;
                    if (null != track)
                    {
                        part.Background = track.GetSelectedFillBrush();
                    }

                    part.InvalidateVisual();
                }
            }
        }

        /// <summary>
        /// Adds one block. Parts with no parent track are skipped, and so are parts that already
        /// have a block, so a repeated DidInsert does not stack blocks.
        /// </summary>
        private void InsertUIPart(MusicalEditorViewModel vm, WIVSMMidiPart midiPart)
        {
            if (null == vm || null == midiPart?.Parent)
            {
                return;
            }

            if (null != FindUIPart(midiPart))
            {
                return;
            }

            // These ticks are stored on the block, and RedrawTrackCanvas lays out from the stored
            // copies. UpdateUIPart therefore refreshes them whenever the model part moves or
            // changes length.
            VSMAbsTick posTick = midiPart.AbsPosTick;
            VSMRelTick durationTick = midiPart.DurationTick;

            double left = posTick.Value * vm.WidthPerTick;
            double width = durationTick.Value * vm.WidthPerTick;
            double widthSpace = Math.Min(width / 10, 1.0);

            UIPart uiPart = new UIPart()
            {
                Part = midiPart,
                AbsPosTick = posTick,
                DurationTick = durationTick,
                Width = width - widthSpace,
                Height = PartResizeHeight,
                Background = midiPart.Parent.GetSelectedFillBrush(),
                SnapsToDevicePixels = false
            };
            Canvas.SetLeft(uiPart, left);
            Canvas.SetTop(uiPart, 0.0);

            xTrackCanvas.Children.Add(uiPart);
        }

        /// <summary>
        /// Removes the block shown for this part; does nothing if there is none.
        /// </summary>
        private void RemoveUIPart(WIVSMMidiPart midiPart)
        {
            if (null == midiPart)
            {
                return;
            }

            UIPart uiPart = FindUIPart(midiPart);
            if (null == uiPart)
            {
                return;
            }

            xTrackCanvas.Children.Remove(uiPart);
        }

        /// <summary>
        /// Copies the model part's position and duration into its block and re-lays it out. It does
        /// nothing if the part has no block.
        /// </summary>
        private void UpdateUIPart(MusicalEditorViewModel vm, WIVSMMidiPart midiPart)
        {
            if (null == vm || null == midiPart)
            {
                return;
            }

            UIPart uiPart = FindUIPart(midiPart);
            if (null == uiPart)
            {
                return;
            }

            uiPart.AbsPosTick = midiPart.AbsPosTick;
            uiPart.DurationTick = midiPart.DurationTick;
            uiPart.Width = midiPart.DurationTick.Value * vm.WidthPerTick;

            double left = midiPart.AbsPosTick.Value * vm.WidthPerTick;
            Canvas.SetLeft(uiPart, left);
        }

        /// <summary>
        /// Linear search comparing each block's Part with Equals; the first match is returned.
        /// Callers check midiPart for null before calling.
        /// </summary>
        private UIPart FindUIPart(WIVSMMidiPart midiPart)
        {
            foreach (UIElement element in xTrackCanvas.Children)
            {
                UIPart uiPart = element as UIPart;
                if (null != uiPart && midiPart.Equals(uiPart.Part))
                {
                    return uiPart;
                }
            }

            return null;
        }

        /// <summary>
        /// Rebuilds the marker canvas from sequence.LoopRange as three children in this order: bar,
        /// start marker, end marker. RedrawMarkerCanvas later finds them by type and IsStartMarker.
        /// </summary>
        private void DrawMarkerCanvas(MusicalEditorViewModel vm)
        {
            xMarkerCanvas.Children.Clear();

            WIVSMSequence sequence = vm?.VSMSequence;
            if (null == sequence)
            {
                return;
            }

            VSMTickRange tickRange = sequence.LoopRange;

            {
                // The bar spans the loop. For example, Begin 480 and duration 1440 at WidthPerTick
                // 0.1 give left 48 and width 144.
                UIRepeatBar repeatBar = new UIRepeatBar()
                {
                    IsRepeatPlayback = vm.IsRepeatPlayback,
                    AbsPosTick = (VSMAbsTick)((long)tickRange.Begin),
                    DurationTick = tickRange.DurationTick,
                    Width = tickRange.DurationTick.Value * vm.WidthPerTick,
                    Height = RepeatMarkerBarHeight,
                    Background = repeatBarBrush
                };

                double left = tickRange.Begin * vm.WidthPerTick;
                double top = 0.0;

                Canvas.SetLeft(repeatBar, left);
                Canvas.SetTop(repeatBar, top);
                xMarkerCanvas.Children.Add(repeatBar);
            }

            {
                // The start marker's left edge sits on the loop begin, so it covers the first 7 px
                // inside the loop.
                UIRepeatMarker marker = new UIRepeatMarker()
                {
                    IsStartMarker = true,
                    AbsPosTick = (VSMAbsTick)((long)tickRange.Begin),
                    Width = RepeatMarkerWidth,
                    Height = RepeatMarkerHeight,
                    Background = repeatMarkerNormalBrush
                };

                double left = tickRange.Begin * vm.WidthPerTick;
                double top = 0.0;

                Canvas.SetLeft(marker, left);
                Canvas.SetTop(marker, top);
                xMarkerCanvas.Children.Add(marker);
            }

            {
                UIRepeatMarker marker = new UIRepeatMarker()
                {
                    IsStartMarker = false,
                    AbsPosTick = (VSMAbsTick)((long)tickRange.End),
                    Width = RepeatMarkerWidth,
                    Height = RepeatMarkerHeight,
                    Background = repeatMarkerNormalBrush
                };

                // Right-aligned to the loop end. For example, End 1920 × 0.1 = 192, minus 7 gives
                // 185, so the marker spans 185 to 192 inside the loop.
                double left = tickRange.End * vm.WidthPerTick - RepeatMarkerWidth;
                double top = 0.0;

                Canvas.SetLeft(marker, left);
                Canvas.SetTop(marker, top);
                xMarkerCanvas.Children.Add(marker);
            }
        }

        /// <summary>
        /// Updates the existing bar and markers in place. If an element is missing, the method
        /// returns early and skips the ones after it, so it relies on an earlier DrawMarkerCanvas.
        /// </summary>
        private void RedrawMarkerCanvas(MusicalEditorViewModel vm)
        {
            WIVSMSequence sequence = vm?.VSMSequence;
            if (null == sequence)
            {
                return;
            }

            VSMTickRange tickRange = sequence.LoopRange;

            {
                UIRepeatBar repeatBar = xMarkerCanvas.Children.OfType<UIRepeatBar>().FirstOrDefault();
                if (null == repeatBar)
                {
                    return;
                }

                repeatBar.IsRepeatPlayback = vm.IsRepeatPlayback;
                repeatBar.AbsPosTick = (VSMAbsTick)((long)tickRange.Begin);
                repeatBar.DurationTick = tickRange.DurationTick;
                repeatBar.Width = tickRange.DurationTick.Value * vm.WidthPerTick;

                double left = tickRange.Begin * vm.WidthPerTick;
                double top = 0.0;

                Canvas.SetLeft(repeatBar, left);
                Canvas.SetTop(repeatBar, top);
                repeatBar.InvalidateVisual();
            }

            {
                // The start marker is told apart from the end marker only by IsStartMarker.
                UIRepeatMarker marker = xMarkerCanvas.Children.OfType<UIRepeatMarker>().Where((ui) => ui.IsStartMarker).FirstOrDefault();
                if (null == marker)
                {
                    return;
                }

                marker.AbsPosTick = (VSMAbsTick)((long)tickRange.Begin);

                double left = tickRange.Begin * vm.WidthPerTick;
                double top = 0.0;

                Canvas.SetLeft(marker, left);
                Canvas.SetTop(marker, top);
                marker.InvalidateVisual();
            }

            {
                UIRepeatMarker marker = xMarkerCanvas.Children.OfType<UIRepeatMarker>().Where((ui) => !ui.IsStartMarker).FirstOrDefault();
                if (null == marker)
                {
                    return;
                }

                marker.AbsPosTick = (VSMAbsTick)((long)tickRange.End);

                double left = tickRange.End * vm.WidthPerTick - RepeatMarkerWidth;
                double top = 0.0;

                Canvas.SetLeft(marker, left);
                Canvas.SetTop(marker, top);
                marker.InvalidateVisual();
            }
        }

        /// <summary>
        /// Called from the SongPosition property callback; only the needle is moved.
        /// </summary>
        private void SongPositionPropertyChanged()
        {
            MoveSongPosition();
        }

        /// <summary>
        /// Builds the needle at X 0 in local coordinates: a vertical line from bottom up to y 6,
        /// then a triangle head spanning X -3 to 3 between y 6 and y 0. InvariantCulture keeps '.'
        /// as the decimal mark, so Geometry.Parse reads the markup under any UI culture.
        /// </summary>
        private void DrawSongPosition()
        {
            // With the canvas top offset of 14 set below, the line's lower end lands at
            // ActualHeight + 1 in canvas coordinates.
            double bottom = xBaseCanvas.ActualHeight - (PartResizeHeight + 1.0);
            int height = 6;
            double width = height * 1.0;

            string data = string.Format(System.Globalization.CultureInfo.InvariantCulture,
                "M {0},{1} L {2},{3} L {4},{5} L {6},{7} L {8},{9}",
                0.0, bottom,
                0.0, height,
                0 - width / 2, 0,
                0 + width / 2, 0,
                0.0, height
            );

            pathSongPos.Data = Geometry.Parse(data);

            Canvas.SetTop(pathSongPos, PartResizeHeight + 2);
        }

        /// <summary>
        /// Places the needle at tick × WidthPerTick through the translate only. At the default
        /// SongPosition of -1 this is -WidthPerTick, just left of the origin.
        /// </summary>
        private void MoveSongPosition()
        {
            var vm = DataContext as MusicalEditorViewModel;
            if (null == vm)
            {
                return;
            }

            songPosTranslate.X = (int)SongPosition * vm.WidthPerTick;
        }

        /// <summary>
        /// 見つかったオブジェクトの引数
        /// </summary>
        public struct FindObjectArgs
        {
            /// <summary>
            /// The part whose body or edge was hit; null when none was hit or when a marker was
            /// hit.
            /// </summary>
            public UIPart TargetUIPart
            {
                get;
                set;
            }

            /// <summary>
            /// At most one of IsEdgeLeft and IsEdgeRight is set, with the left edge taking
            /// priority.
            /// </summary>
            public bool IsEdgeLeft
            {
                get;
                set;
            }

            public bool IsEdgeRight
            {
                get;
                set;
            }

            /// <summary>
            /// When this is set, FindObject has returned before testing parts, so the part fields
            /// keep their defaults.
            /// </summary>
            public UIRepeatMarker TargetMarker
            {
                get;
                set;
            }

            public FindObjectArgs(UIPart uiPart, bool isEdgeLeft, bool isEdgeRight, UIRepeatMarker uiMarker)
            {
                TargetUIPart = uiPart;
                IsEdgeLeft = isEdgeLeft;
                IsEdgeRight = isEdgeRight;
                TargetMarker = uiMarker;
            }
        }
    }
}
