/*
 * Draws one audio track lane of the track editor and keeps it in step with the model. For each
 * audio part of the track it puts a rectangle on xAudioCanvas, a name label on xPartNameCanvas and
 * a row of wave strips on xWaveCanvas, placing them in view pixels that the TrackEditorViewModel
 * found in DataContext computes from ticks. UpdateView takes change notifications and either
 * rebuilds the whole lane through DrawTrackCanvas or touches only the parts named in the
 * notification. The three canvases are linked only by part equality, so every per-part change
 * finds its elements through GetUIAudioPart and GetUIPartName. InsertWave removes a part's old
 * strips before it adds new ones. Without a TrackEditorViewModel in DataContext, drawing and
 * updates return early.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Collections.Generic;
using System.Globalization;
using DesignUITrack = Ralleria.VOCALOID.Design.UI.Track;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor {
    /// <summary>
    /// AudioTrackControl.xaml の相互作用ロジック
    /// </summary>
    public partial class AudioTrackControl : TrackControlBase {
        #region フィールド

        /// <summary>
        /// Frame brush for selected parts, taken frozen once in the constructor and shared by every
        /// selected part's pen, while unselected colours come from the parent track.
        /// </summary>
        private readonly Brush partSelectedFrameBrush;

        #endregion

        #region プロパティ
        /// <summary>
        /// Typed view of base.Track: the getter casts, so a base Track of any other non-null type
        /// throws InvalidCastException, and a null track reads as null.
        /// </summary>
        public WIVSMAudioTrack Track {
            get {
                return (WIVSMAudioTrack)base.Track;
            }
            set {
                base.Track = value;
            }
        }

        /// <summary>
        /// Exposes the XAML grid to the base class; its left margin is set from the view model once
        /// the control has loaded.
        /// </summary>
        public override Grid CanvasGrid {
            get { return this.xCanvasGrid; }
        }


        #endregion

        #region メソッド

        public AudioTrackControl() {
            this.InitializeComponent();

            // ビュー変更（拡大）用TransformをxBaseCanvasにセットする
            xBaseCanvas.RenderTransform = _scaleTransform;
            // All these canvases share the one _scaleTransform instance, so a single zoom change
            // scales them together.
            xWaveCanvas.RenderTransform = _scaleTransform;
            xAudioCanvas.RenderTransform = _scaleTransform;
            xGuideCanvas.RenderTransform = _scaleTransform;

            // Fetched once here so that InsertUIPart and the recolouring code can build frame pens
            // without looking the resource up again.
            this.partSelectedFrameBrush = this.GetFreezedBrush("Brush_TrackEditorHeaderSelectBorder");

            // TrackControlを初期化
            this.Loaded += this.OnAudioTrackControlLoaded;

            this.InitializeTrackControl();
        }

        /// <summary>
        /// Hit-tests xAudioCanvas at pt and returns the first UIAudioPart found, or args with a
        /// null UIPart when nothing is hit. With isCheckEdge it also flags whether pt.X is within
        /// rangeNearFindPart of the part's left or right edge, and a very narrow part can get both
        /// flags.
        /// </summary>
        public FindPartArgs FindPart(Point pt, bool isCheckEdge = false) {
            FindPartArgs result = new(null, false, false);

            UIAudioPart hitPart = null;
            // The filter tests UIAudioPart elements and skips their children, while other elements
            // skip only themselves, so the result callback sees nothing but parts and stops at the
            // first one.
            VisualTreeHelper.HitTest(xAudioCanvas,
                    o => o.GetType() == typeof(UIAudioPart) ? HitTestFilterBehavior.ContinueSkipChildren : HitTestFilterBehavior.ContinueSkipSelf,
                    r => {
                        hitPart = r.VisualHit as UIAudioPart;
                        if (hitPart != null) {
                            return HitTestResultBehavior.Stop;
                        } else {
                            return HitTestResultBehavior.Continue;
                        }
                    }, new PointHitTestParameters(pt));

            if (hitPart != null) {
                result.UIPart = hitPart;

                if (isCheckEdge) {
                    // Edge flags need the view model; without it the hit part is still returned,
                    // with both flags false.
                    if (DataContext is not TrackEditorViewModel) {
                        return result;
                    }

                    // The part's left edge relative to the canvas, taken as the difference of the
                    // two screen origins and then multiplied by App.DpiScaleFactor.X before being
                    // compared with pt.X.
                    Point offset = (Point)(hitPart.PointToScreen(new Point(0, 0)) - xAudioCanvas.PointToScreen(new Point(0, 0)));
                    double partLeft = offset.X * App.DpiScaleFactor.X;

                    // The test is strict: with a range of 4, a part whose left edge is at 100
                    // gives a left-edge hit for pt.X 97 to 103 but not for 96 or 104.
                    if (Math.Abs(pt.X - partLeft) < TrackControlBase.rangeNearFindPart) {
                        result.IsEdgeLeft = true;
                    }
                    if (Math.Abs(pt.X - (partLeft + hitPart.ActualWidth)) < TrackControlBase.rangeNearFindPart) {
                        result.IsEdgeRight = true;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Recolours one part in place, touching only brushes and never geometry. A selected part
        /// gets the track's selected fill, the shared selected frame brush and the selected stroke
        /// for its wave, and an unselected part gets the unselected fill and the unselected stroke
        /// for both frame and wave. A part that is null or has no parent is ignored.
        /// </summary>
        public void RedrawSelectChangedColorChangedPart(WIVSMAudioPart audioPart) {
            if (audioPart?.Parent == null) {
                return;
            }

            WIVSMAudioTrack parentTrack = audioPart.Parent;
            Brush fillBrush = audioPart.IsSelected ? parentTrack.GetSelectedFillBrush() : parentTrack.GetUnselectedFillBrush();
            Brush frameBrush = audioPart.IsSelected ? this.partSelectedFrameBrush : parentTrack.GetUnselectedStrokeBrush();
            Brush waveBrush = audioPart.IsSelected ? parentTrack.GetSelectedStrokeBrush() : parentTrack.GetUnselectedStrokeBrush();
            // Builds a new frozen pen on each call, because the frame brush depends on the
            // selection state.
            Pen framePen = new Pen(frameBrush, partFrameThickness).SafeFreeze();

            UIAudioPart uiAudioPart = this.GetUIAudioPart(audioPart);
            if (uiAudioPart != null) {
                uiAudioPart.Background = fillBrush;
                uiAudioPart.FramePen = framePen;
                uiAudioPart.InvalidateVisual();
            }

            // A part owns several wave strips, so the loop checks every child instead of stopping
            // at the first match.
            foreach (UIControl elem in xWaveCanvas.VirtualChildren) {
                if (elem is UIWave uiWave) {
                    var audioPartValue = uiWave.AudioPart;
                    if (audioPartValue != null && audioPartValue.Equals(audioPart)) {
                        uiWave.MainBrush = waveBrush;
                        uiWave.InvalidateVisual();
                    }
                }
            }

            // Only the foreground of the existing text changes here; new name text is built by
            // RedrawNameUpdatedPart.
            UIPartName uiPartName = this.GetUIPartName(audioPart);
            if (uiPartName != null) {
                var partNameBrush = PartNameBrush(audioPart.IsSelected);
                uiPartName.FormattedName?.SetForegroundBrush(partNameBrush);

                uiPartName.InvalidateVisual();
            }
        }

        #endregion

        #region イベントハンドラ

        /// <summary>
        /// Runs the base load logic first, then sets the canvas margin and adds the divide-part
        /// line to the guide canvas. If DataContext is not the view model, the method returns
        /// before unsubscribing, so it runs again on the next Loaded.
        /// </summary>
        private void OnAudioTrackControlLoaded(object sender, RoutedEventArgs args) {
            this.OnTrackControlLoaded(sender, args);
            if (DataContext is not TrackEditorViewModel vm) {
                return;
            }

            // Shifts the whole canvas grid right by the view model's left margin.
            xCanvasGrid.Margin = new Thickness(vm.ViewLeftMargin, 0, 0, 0);

            xGuideCanvas.Children.Add(this.PathDividePartLine);

            //---------- ロード完了

            // イベントハンドラを削除する
            this.Loaded -= this.OnAudioTrackControlLoaded;
        }

        #endregion

        #region AudioTrackModel変更通知受信

        protected override void UpdateView(object sender, UpdateViewTypeFlag typeFlags, UpdateObserverNotifyEventArgs observer = null, object addition = null) {
            // TrackEditorViewModel vmと変数が競合しないように注意。
            if (typeFlags == UpdateViewTypeFlag.Null) {
                return;
            }

            if (DataContext is not TrackEditorViewModel vmModel) {
                return;
            }

            switch (typeFlags) {
                case UpdateViewTypeFlag.SequenceChanged:
                case UpdateViewTypeFlag.HorizontalZoomed:
                    // トラックエディタの大きさ変更、設定集.Optionの変更ではすべてここに来る。
                    // WidthPerTickの変更などもあるので、フルスキャンで再描画
                    this.DrawTrackCanvas(vmModel);
                    break;
                // DrawHeight is the lane height times the vertical zoom slider, normalised by the
                // view model; parts and wave strips take their heights from it, so the lane is
                // rebuilt after it changes.
                case UpdateViewTypeFlag.VerticalZoomed:
                    if (Track != null) {
                        DrawHeight = TrackEditorViewModel.NormalizeTrackHeight(Track.HeightTrackLane * vmModel.SliderVerticalZoom);
                        this.DrawTrackCanvas(vmModel);
                    }
                    break;
                // These notifications do no work in this lane.
                case UpdateViewTypeFlag.Scrolled:
                case UpdateViewTypeFlag.MeasureOffsetChanged:
                case UpdateViewTypeFlag.RepeatMarkerChanged:
                case UpdateViewTypeFlag.TimeSigSectionInfosChanged:
                    break;
                case UpdateViewTypeFlag.TempoSectionInfosChanged:
                    // テンポの変更はパートの位置や幅に影響を与えるため、
                    // ビューとしてはフルスキャンで再描画
                    this.DrawTrackCanvas(vmModel);
                    break;
                // Only the lane whose track arrives in addition is resized and redrawn; every
                // other lane ignores the notification.
                case UpdateViewTypeFlag.TrackLaneHeightChanged:
                    if (addition is not WIVSMTrack sourceTrack) {
                        break;
                    }
                    if (Track != null && Track.Equals(sourceTrack)) {
                        DrawHeight = TrackEditorViewModel.NormalizeTrackHeight(Track.HeightTrackLane * vmModel.SliderVerticalZoom);
                        this.DrawTrackCanvas(vmModel);
                    }
                    break;
                // Selection changes rebuild the whole lane so that every part is created again
                // with its current IsSelected colours.
                case UpdateViewTypeFlag.ActivePartChanged:
                case UpdateViewTypeFlag.PartSelectionChanged:
                case UpdateViewTypeFlag.AllParameterSelectionChanged:
                    this.DrawTrackCanvas(vmModel);
                    break;
                case UpdateViewTypeFlag.ModelChanged:
                    // モデルの変更は最もわかりにくいので個別に調べる（高速化）。
                    if (observer == null) {
                        break;
                    }
                    // Track-level notifications: an insert rebuilds the lane and a colour change
                    // only recolours the existing parts.
                    if (observer.ObjectsType == typeof(WIVSMAudioTrack)) {
                        foreach (WIVSMAudioTrack track in observer.Objects.OfType<WIVSMAudioTrack>()) {
                            if (Track != null && Track.Equals(track)) {
                                switch (observer.NotifyType) {
                                    case VSMNotifyType.DidInsert:
                                        this.DrawTrackCanvas(vmModel);
                                        break;
                                    case VSMNotifyType.DidUpdateColor:
                                        this.RedrawColorChangedTrackCanvas();
                                        break;
                                    default:
                                        break;
                                }
                            }
                        }
                    } else if (observer.ObjectsType == typeof(WIVSMAudioPart)) {
                        // Each part-level case acts only on parts whose Parent equals this lane's
                        // Track, so parts of other tracks are skipped.
                        switch (observer.NotifyType) {
                            case VSMNotifyType.DidUpdateValue:
                            case VSMNotifyType.DidUpdateColor:
                                // 選択状態の変更や削除は、ActivePartChangedで処理が行われるのでここでは行わなくても良い。
                                break;
                            case VSMNotifyType.DidInsert:
                                foreach (WIVSMAudioPart audioPart in observer.Objects.OfType<WIVSMAudioPart>()) {
                                    if (Track != null && Track.Equals(audioPart.Parent)) {
                                        InsertPartAndWave(vmModel, audioPart);
                                    }
                                }
                                break;
                            case VSMNotifyType.DidRemove:
                                foreach (WIVSMAudioPart audioPart in observer.Objects.OfType<WIVSMAudioPart>()) {
                                    if (Track != null && Track.Equals(audioPart.Parent)) {
                                        RemovePart(audioPart);
                                    }
                                }
                                break;
                            case VSMNotifyType.DidUpdateDuration:
                                foreach (WIVSMAudioPart audioPart in observer.Objects.OfType<WIVSMAudioPart>()) {
                                    if (Track != null && Track.Equals(audioPart.Parent)) {
                                        this.RedrawDurationChangedPart(vmModel, audioPart);
                                    }
                                }
                                break;
                            // A moved part that still belongs to this track is moved, or inserted
                            // if it is not yet shown. A part whose parent is now another track is
                            // removed from this lane, which covers a part moving between tracks.
                            // RemovePart does nothing for a part that was never shown here.
                            case VSMNotifyType.DidUpdatePos: {
                                var objs = observer.Objects;
                                foreach (var audioPart in objs.OfType<WIVSMAudioPart>()) {
                                    if (Track != null && Track.Equals(audioPart.Parent)) {
                                        this.MovePart(vmModel, audioPart);
                                    } else {
                                        this.RemovePart(audioPart);
                                    }
                                }
                                break;
                            }

                            // A new wave file changes only the strips, so they are rebuilt from
                            // the model part held by the existing rectangle.
                            case VSMNotifyType.DidUpdateWaveFile:
                                foreach (WIVSMAudioPart audioPart in observer.Objects.OfType<WIVSMAudioPart>()) {
                                    if (Track != null && Track.Equals(audioPart.Parent)) {
                                        UIAudioPart uiAudioPart = this.GetUIAudioPart(audioPart);
                                        if (uiAudioPart?.Part != null) {
                                            this.InsertWave(uiAudioPart.Part);
                                        }
                                    }
                                }
                                break;

                            case VSMNotifyType.DidUpdateName:
                            case VSMNotifyType.DidUpdateSinger:
                                foreach (WIVSMAudioPart audioPart in observer.Objects.OfType<WIVSMAudioPart>()) {
                                    if (Track != null && Track.Equals(audioPart.Parent)) {
                                        this.RedrawNameUpdatedPart(audioPart);
                                    }
                                }
                                break;
                        }
                    } else if (observer.ObjectsType == typeof(WIVSMTempo)) {
                        DrawTrackCanvas(vmModel);
                    } else if (observer.ObjectsType == typeof(WIVSMSequence)) {
                        switch (observer.NotifyType) {
                            case VSMNotifyType.DidInsert:
                            case VSMNotifyType.DidRemove:
                            case VSMNotifyType.DidUpdateValue:
                                DrawTrackCanvas(vmModel);
                                break;
                            default:
                                break;
                        }
                    }
                    break;
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Computes DrawHeight and does a full draw; nothing happens without a view model or a
        /// track.
        /// </summary>
        public override void InitDrawCanvas() {
            if (DataContext is not TrackEditorViewModel vmModel) {
                return;
            }

            if (Track != null) {
                DrawHeight = TrackEditorViewModel.NormalizeTrackHeight(Track.HeightTrackLane * vmModel.SliderVerticalZoom);
                this.DrawTrackCanvas(vmModel);
            }
        }

        /// <summary>
        /// Clears all three part canvases and rebuilds every audio part. xGuideCanvas is not
        /// cleared, so the divide-part line survives a redraw.
        /// </summary>
        private void DrawTrackCanvas(TrackEditorViewModel vm) {
            this.xAudioCanvas.Children.Clear();
            this.xWaveCanvas.ClearElement();
            this.xPartNameCanvas.Children.Clear();

            if (Track != null) {
                foreach (WIVSMAudioPart audioPart in Track.Parts.OfType<WIVSMAudioPart>()) {
                    // Rectangles are inserted before waves because InsertWave looks up the part's
                    // rectangle and draws nothing without it.
                    this.InsertPartAndWave(vm, audioPart);
                }
            }
        }

        /// <summary>
        /// Recolours every part of the track in place, with no rebuild of geometry.
        /// </summary>
        private void RedrawColorChangedTrackCanvas() {
            if (Track != null) {
                foreach (WIVSMAudioPart part in Track.Parts) {
                    this.RedrawSelectChangedColorChangedPart(part);
                }
            }
        }

        /// <summary>
        /// Resizes one part after its duration changed. The begin tick is clamped at zero, so a
        /// part starting at -480 is drawn from x 0, and x is that tick times WidthPerTick. The
        /// label gets the rectangle's tick, width and x so the two stay aligned, and the waves are
        /// rebuilt even when no rectangle was found, in which case InsertWave only removes old
        /// strips.
        /// </summary>
        private void RedrawDurationChangedPart(TrackEditorViewModel vm, WIVSMAudioPart part) {
            UIAudioPart uiPart = this.GetUIAudioPart(part);
            if (uiPart != null) {
                uiPart.AbsPosTick = VSMAbsTick.Max(part.AbsBeginTick, VSMAbsTick.Zero);
                var absPosX = uiPart.AbsPosTick.Value * vm.WidthPerTick;

                var partRegion = part.Region;
                VSMRelTick newTick = partRegion.DurationTick;
                double newWidth = vm.CalcTickDurationToViewWidth(newTick.Value);
                uiPart.DurationTick = newTick;
                uiPart.Width = GetClearanceWidth(newWidth);
                Canvas.SetLeft(uiPart, absPosX);
                uiPart.InvalidateVisual();

                // パート名更新
                UIPartName uiName = this.GetUIPartName(part);
                if (uiName != null) {
                    uiName.AbsPosTick = uiPart.AbsPosTick;
                    uiName.DurationTick = uiPart.DurationTick;
                    uiName.Width = uiPart.Width;
                    Canvas.SetLeft(uiName, absPosX);
                    uiName.InvalidateVisual();
                }
            }

            this.InsertWave(part);
        }

        /// <summary>
        /// Rebuilds the label text with the control's current font, the DPI and the selection
        /// colour, because FormattedText holds its text fixed.
        /// </summary>
        private void RedrawNameUpdatedPart(WIVSMAudioPart audioPart) {
            UIPartName uiName = this.GetUIPartName(audioPart);
            if (uiName == null) {
                return;
            }

            var partNameBrush = PartNameBrush(audioPart.IsSelected);

            Typeface typeface = new Typeface(this.FontFamily, this.FontStyle, this.FontWeight, this.FontStretch);
            uiName.FormattedName = new FormattedText(
                audioPart.DisplayPartName(),
                CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                typeface,
                partFontSize,
                partNameBrush,
                VisualTreeHelper.GetDpi(this).PixelsPerDip);
            uiName.InvalidateVisual();
        }
        /// <summary>
        /// Moves a part that is already shown, or inserts it fully when it has no rectangle yet.
        /// Unlike InsertUIPart, the begin tick is not clamped at zero here, and x comes from
        /// CalcTickToViewPosition. The label follows the rectangle, and the waves are rebuilt at
        /// the new place.
        /// </summary>
        private void MovePart(TrackEditorViewModel vm, WIVSMAudioPart audioPart) {
            if (!this.ContainsUIAudioPart(audioPart)) {
                this.InsertPartAndWave(vm, audioPart);
                return;
            }

            UIAudioPart uiPart = this.GetUIAudioPart(audioPart);
            if (uiPart?.Part != null) {
                uiPart.AbsPosTick = audioPart.AbsBeginTick;
                VSMRelTick newTick = uiPart.Part.Region.DurationTick;
                double newWidth = vm.CalcTickDurationToViewWidth(newTick.Value);
                double newX = vm.CalcTickToViewPosition(uiPart.AbsPosTick);
                uiPart.DurationTick = newTick;
                uiPart.Width = GetClearanceWidth(newWidth);
                Canvas.SetLeft(uiPart, newX);
                uiPart.InvalidateVisual();

                UIPartName uiName = this.GetUIPartName(audioPart);
                if (uiName != null) {
                    uiName.AbsPosTick = uiPart.AbsPosTick;
                    uiName.DurationTick = uiPart.DurationTick;
                    uiName.Width = uiPart.Width;
                    Canvas.SetLeft(uiName, newX);
                    uiName.InvalidateVisual();
                }
            }

            this.InsertWave(audioPart);
        }

        /// <summary>
        /// Skips parts without a parent as well as null inputs, so detached parts never reach the
        /// canvases.
        /// </summary>
        private void InsertPartAndWave(TrackEditorViewModel vm, WIVSMAudioPart audioPart) {
            if (vm == null || audioPart == null || audioPart.Parent == null) {
                return;
            }

            this.InsertUIPart(vm, audioPart);
            this.InsertWave(audioPart);
        }

        /// <summary>
        /// Shrinks a width by the smaller of one tenth of it and one pixel, leaving a visible gap
        /// between neighbouring parts: 50 gives 49, 5 gives 4.5 and 0 stays 0.
        /// </summary>
        public static double GetClearanceWidth(double width) {
            const int clearance = 1;
            return width - Math.Min(width / 10, clearance);
        }

        /// <summary>
        /// Creates a part's rectangle and label from the view model's tick-to-pixel mapping, with
        /// colours chosen by selection state as in RedrawSelectChangedColorChangedPart.
        /// </summary>
        private void InsertUIPart(TrackEditorViewModel vm, WIVSMAudioPart audioPart) {
            WIVSMAudioTrack parentTrack = audioPart.Parent;
            if (parentTrack == null) {
                return;
            }

            Brush fillBrush = audioPart.IsSelected ? parentTrack.GetSelectedFillBrush() : parentTrack.GetUnselectedFillBrush();
            Pen framePen = new Pen(audioPart.IsSelected ? this.partSelectedFrameBrush : parentTrack.GetUnselectedStrokeBrush(), partFrameThickness).SafeFreeze();

            var partNameBrush = PartNameBrush(audioPart.IsSelected);

            // Parts that begin before tick zero are drawn from zero.
            VSMAbsTick absPos = VSMAbsTick.Max(audioPart.AbsBeginTick, VSMAbsTick.Zero);
            double partX = vm.CalcTickToViewPosition(absPos);
            VSMRelTick tick = audioPart.Region.DurationTick;
            double width = GetClearanceWidth(vm.CalcTickDurationToViewWidth(tick.Value));

            //UIパーツの作成
            UIAudioPart uiPart = new UIAudioPart(audioPart) {
                AbsPosTick = absPos,
                DurationTick = tick,
                IsSelected = audioPart.IsSelected,
                Width = width,
                Height = DrawHeight - partYMargin - partYMargin - 1,
                Background = fillBrush,
                FramePen = framePen,
                SnapsToDevicePixels = false,
            };
            Canvas.SetLeft(uiPart, partX);
            Canvas.SetTop(uiPart, partYMargin);
            xAudioCanvas.Children.Add(uiPart);

            //パート名の作成
            Typeface typeface = new Typeface(this.FontFamily, this.FontStyle, this.FontWeight, this.FontStretch);
            var formattedName = new FormattedText(
                audioPart.DisplayPartName(),
                CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                typeface,
                partFontSize,
                partNameBrush,
                VisualTreeHelper.GetDpi(this).PixelsPerDip);
            UIPartName uiName = new UIPartName() {
                Part = audioPart,
                AbsPosTick = absPos,
                DurationTick = tick,
                Width = width,
                FormattedName = formattedName,
                PartNameFontSize = partFontSize,
            };
            // The label shares the rectangle's x, top and width, so it lies over the part.
            Canvas.SetLeft(uiName, partX);
            Canvas.SetTop(uiName, partYMargin);
            xPartNameCanvas.Children.Add(uiName);
        }

        /// <summary>
        /// Rebuilds a part's waves as strips at most 512 pixels wide between the inner edges of its
        /// frame. Each strip gets the whole span's startX as its origin. The next strip starts
        /// PixelResolution pixels after the previous one ends. A span of zero or negative width
        /// adds no strip.
        /// </summary>
        private void InsertWave(WIVSMAudioPart targetAudioPart) {
            // Waveを作成する。描画処理は裏でUIWaveが行う。
            // 矩形1つ当たりの最大描画幅（ピクセル）
            const int MaxWidthPerRectangle = 512;

            // 以前入れた同一パートのwaveを削除
            this.RemoveWave(targetAudioPart);

            if (base.DataContext is not TrackEditorViewModel vm) {
                return;
            }
            UIAudioPart uiPart = this.GetUIAudioPart(targetAudioPart);
            Sequence sequence;
            // The rectangle's frame pen is required because its thickness sets how far the strips
            // are inset.
            if (uiPart == null || uiPart.Part == null ||  (sequence = vm.Sequence) == null || uiPart.FramePen == null) {
                return;
            }

            double height = DrawHeight;

            // Part矩形の左端から幅Widthをピクセル座標表示する。
            double startX = Math.Round(vm.CalcTickToViewPosition(uiPart.Part.AbsBeginTick)) + uiPart.FramePen.Thickness;
            // Both ends are rounded to whole pixels and pulled inward by the frame thickness, so
            // the wave stays inside the frame.
            double endX = Math.Round(vm.CalcTickToViewPosition(uiPart.Part.AbsBeginTick + uiPart.Part.Region.DurationTick)) - uiPart.FramePen.Thickness;
            double width = (endX - startX);

            double widthClearance = AudioTrackControl.GetClearanceWidth(width);
            // Example: startX 101 and endX 1099 give width 998, clearance width 997 and endClearX
            // 1098. The first strip covers 101 to 613, and the second starts at 613 plus
            // PixelResolution and is cut off at 1098.
            double endClearX = Math.Ceiling(startX + widthClearance);

            double x = startX;
            while (x < endClearX) {
                double imageWidth = Math.Min(x + MaxWidthPerRectangle, endClearX);
                Rect rect = new Rect(x, 0, imageWidth - x, height);

                UIWave wave = new(uiPart.Part, rect, startX, sequence, vm, DesignUITrack.WavePixelResolution, null);
                Canvas.SetLeft(wave, x);
                Canvas.SetRight(wave, imageWidth);
                Canvas.SetTop(wave, 0);
                Canvas.SetBottom(wave, height);

                this.xWaveCanvas.AddElement(wave);

                // 次のwave描画範囲の開始を決める
                x = imageWidth + wave.PixelResolution;
            }

            // Called after the strips are placed, and only when the early returns above were not
            // taken.
            vm.UpdateAudioWaveViewport();
        }


        /// <summary>
        /// Removes a part's waves, rectangle and label; each lookup is separate, so a missing
        /// element is just skipped.
        /// </summary>
        private void RemovePart(WIVSMAudioPart audioPart) {
            UIAudioPart uiPart = this.GetUIAudioPart(audioPart);
            if (uiPart?.Part != null) {
                this.RemoveWave(uiPart.Part);
                this.xAudioCanvas.Children.Remove(uiPart);
            }

            UIPartName uiName = this.GetUIPartName(audioPart);
            if (uiName != null) {
                this.xPartNameCanvas.Children.Remove(uiName);
            }
        }

        /// <summary>
        /// Matches are gathered first and removed in a second pass, so the canvas children are not
        /// changed while being enumerated.
        /// </summary>
        private void RemoveWave(WIVSMAudioPart audioPart) {
            var removeList = new List<UIWave>();

            foreach (UIControl child in xWaveCanvas.VirtualChildren) {
                if (child is UIWave elem) {
                    var audioPartValue = elem.AudioPart;
                    if (audioPartValue != null && audioPartValue.Equals(audioPart)) {
                        removeList.Add(elem);
                    }
                }
            }

            foreach (UIWave elem in removeList) {
                this.xWaveCanvas.RemoveElement(elem);
            }
        }

        /// <summary>
        /// Linear scan that returns the first rectangle whose Part equals audioPart, or null when
        /// the part is not shown.
        /// </summary>
        public UIAudioPart GetUIAudioPart(WIVSMAudioPart audioPart) {
            foreach (object elem in this.xAudioCanvas.Children) {
                if (elem is UIAudioPart uiPart) {
                    WIVSMAudioPart partValue = uiPart.Part;
                    if (partValue != null && partValue.Equals(audioPart)) {
                        return uiPart;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Same match as GetUIAudioPart, reporting only whether a rectangle exists.
        /// </summary>
        private bool ContainsUIAudioPart(WIVSMAudioPart audioPart) {
            foreach (object elem in this.xAudioCanvas.Children) {
                if (elem is UIAudioPart uiPart) {
                    WIVSMAudioPart partValue = uiPart.Part;
                    if (partValue != null && partValue.Equals(audioPart)) {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Finds a part's label by the same equality; labels with a null Part never match.
        /// </summary>
        private UIPartName GetUIPartName(WIVSMAudioPart audioPart) {
            foreach (object elem in this.xPartNameCanvas.Children) {
                if (elem is UIPartName uiPartName) {
                    if (uiPartName.Part?.Equals(audioPart) ?? false) {
                        return uiPartName;
                    }
                }
            }
            return null;
        }

        #endregion

        #region 内部型

        /// <summary>
        /// Result of FindPart: the hit rectangle, or null, with flags for nearness to its left and
        /// right edges.
        /// </summary>
        public struct FindPartArgs {
            public UIAudioPart UIPart { get; set; }
            public bool IsEdgeLeft { get; set; }
            public bool IsEdgeRight { get; set; }

            public FindPartArgs(UIAudioPart uiPart, bool isEdgeLeft, bool isEdgeRight) {
                UIPart = uiPart;
                IsEdgeLeft = isEdgeLeft;
                IsEdgeRight = isEdgeRight;
            }
        }

        #endregion
    }
}
