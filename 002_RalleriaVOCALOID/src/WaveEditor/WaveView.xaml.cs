/*
 * Renders the wave editor's view of the active audio part: measure and beat grid lines, the part
 * block, its waveform split into tiles, a name label, dark layers outside the part and a song
 * position line. The view model's UpdateViewEvent drives UpdateView, which picks the layers to
 * redraw for each kind of change. Model notices for tracks, parts and effect values are acted on
 * only when they touch the active track or part. The canvases share one ScaleTransform, so an
 * interim horizontal zoom stretches them together until a redraw at the new WidthPerTick resets
 * it. PitchShift and Reverse work in both directions: model updates set them, and a changed value
 * runs an offline process on the active part inside a transaction, restoring the model value if
 * that fails. Two helpers derive horizontal zoom slider values so that the whole song, or the
 * selected parts, fit the viewport width.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Globalization;
using System.Windows.Media;
using System.Windows.Shapes;
using Microsoft.Xaml.Behaviors;

using VSM = Ralleria.VOCALOID.VSM;
using VEM = Ralleria.VOCALOID.VEM;
using Ralleria.VOCALOID.Design;
using Ralleria.VOCALOID.Design.UI;
using Ralleria.VOCALOID.Properties;

namespace Ralleria.VOCALOID.WaveEditor
{
    /// <summary>
    /// Interaction logic for WaveView.xaml
    /// </summary>
    public partial class WaveView : ViewBase
    {
        /// <summary>
        /// Shares the view model's zoom property. A change stretches every canvas at once through
        /// the shared scaleTransform without redrawing any element, and the default of 1.0 means no
        /// stretch.
        /// </summary>
        public static readonly DependencyProperty ViewCanvasHorizontalZoomProperty =
            WaveEditorViewModel.ViewCanvasHorizontalZoomProperty.AddOwner(
                typeof(WaveView),
                new PropertyMetadata(1.0, new PropertyChangedCallback((d, e) =>
                {
                    if (d is WaveView waveView)
                        waveView.scaleTransform.ScaleX = (double)e.NewValue;
                }))
            );

        public double ViewCanvasHorizontalZoom
        {
            get { return (double)GetValue(ViewCanvasHorizontalZoomProperty); }
            set { SetValue(ViewCanvasHorizontalZoomProperty, value); }
        }

        /// <summary>
        /// Semitone shift shown for the active part. Setting it, from a binding or from
        /// UpdatePitchShift, reaches PitchShiftPropertyChanged, which writes the value back to the
        /// model; WPF only calls back when the value actually changes.
        /// </summary>
        public static readonly DependencyProperty PitchShiftProperty =
            DependencyProperty.Register(
                "PitchShift",
                typeof(double),
                typeof(WaveView),
                new PropertyMetadata(0.0, new PropertyChangedCallback((d, e) =>
                {
                    if (d is WaveView waveView)
                        waveView.PitchShiftPropertyChanged(e);
                }))
            );

        /// <summary>
        /// Reverse flag of the active part, kept in step with the model in both directions like
        /// PitchShift; a change runs ReversePropertyChanged.
        /// </summary>
        public static readonly DependencyProperty ReverseProperty =
            DependencyProperty.Register(
                "Reverse",
                typeof(bool),
                typeof(WaveView),
                new PropertyMetadata(false,
                    new PropertyChangedCallback((d, e) =>
                    {
                        if (d is WaveView waveView)
                            waveView.ReversePropertyChanged(e);
                    }))
            );

        public static readonly DependencyProperty HorizontalOffsetProperty =
            DependencyProperty.Register("HorizontalOffset", typeof(double), typeof(WaveView));

        public double HorizontalOffset
        {
            get { return (double)GetValue(HorizontalOffsetProperty); }
            set { SetValue(HorizontalOffsetProperty, value); }
        }

        /// <summary>
        /// Dependency property of song position.
        /// </summary>
        public static readonly DependencyProperty SongPositionProperty =
            MainViewModel.SongPositionProperty.AddOwner(
                typeof(WaveView),
                new PropertyMetadata(
                    (VSM.VSMAbsTick)(-1L),
                    new PropertyChangedCallback((d, e) =>
                    {
                        // A new position only shifts the existing line through its translation;
                        // the line geometry is left as it is.
                        if (d is WaveView waveView)
                            waveView.SongPositionPropertyChanged();
                    })
                ));

        public VSM.VSMAbsTick SongPosition
        {
            get { return (VSM.VSMAbsTick)GetValue(SongPositionProperty); }
            set { SetValue(SongPositionProperty, value); }
        }

        public double PitchShift
        {
            get { return (double)GetValue(PitchShiftProperty); }
            set { SetValue(PitchShiftProperty, value); }
        }

        public bool Reverse
        {
            get { return (bool)GetValue(ReverseProperty); }
            set { SetValue(ReverseProperty, value); }
        }

        /// <summary>
        /// Reused scratch value for the dark layers' margins. Thickness is a struct, so each
        /// assignment to Margin copies the fields as they are at that moment.
        /// </summary>
        private Thickness tmpMargin;
        /// <summary>
        /// Bounds for the semitone value written to the model; PitchShiftPropertyChanged clamps to
        /// them.
        /// </summary>
        private const int pitchShiftLowerBound = -12;
        private const int pitchShiftUpperBound = 12;

        /// <summary>
        /// One transform instance is shared by all six canvases, so a single ScaleX change
        /// stretches grid, names, part, wave and dark layers by the same factor.
        /// </summary>
        private readonly ScaleTransform scaleTransform = new ScaleTransform(1.0, 1.0);
        /// <summary>
        /// Moves the song position line horizontally; only X changes, so the line itself need not
        /// be rebuilt when the position moves.
        /// </summary>
        private readonly TranslateTransform songPosTranslate = new TranslateTransform(0.0, 0.0);

        /// <summary>
        /// Song position line, added to the guide canvas once in OnLoaded.
        /// </summary>
        private readonly Path pathSongPos = new Path();
        /// <summary>
        /// Grid line height, taken from the panel's actual height on each size change; it stays 0
        /// until the first one.
        /// </summary>
        private double drawHeight = 0;
        /// <summary>
        /// Frozen brushes fetched once on load and handed to the grid lines and wave tiles.
        /// </summary>
        private Brush brushMeasure;
        private Brush brushBeat;
        private Brush brushStereoSeparator;

        public WaveView()
        {
            InitializeComponent();
            // Assigning the same instance here is what lets one ScaleX change affect all of these
            // canvases.
            xGuideCanvas.RenderTransform = scaleTransform;
            xPartNameCanvas.RenderTransform = scaleTransform;
            xWaveCanvas.RenderTransform = scaleTransform;
            xAudioPartCanvas.RenderTransform = scaleTransform;
            xOutsideActivePartCanvas.RenderTransform = scaleTransform;
            xBaseCanvas.RenderTransform = scaleTransform;
            // Work that needs resources and the data context waits until the control is loaded.
            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // The update subscription is only made if the data context is already the wave editor
            // view model when the control loads.
            if (DataContext is WaveEditorViewModel vm)
                vm.UpdateViewEvent += UpdateView;

            // Placeholder geometry; DrawSongPosition replaces it with a line as tall as the guide
            // canvas.
            pathSongPos.Data = new LineGeometry();
            pathSongPos.Style = FindResource("SongPositionStyle") as System.Windows.Style;
            pathSongPos.RenderTransform = songPosTranslate;
            pathSongPos.Name = "SongPos";
            xGuideCanvas.Children.Add(pathSongPos);

            brushMeasure = this.GetFreezedBrush("Brush_MeasureLine");
            brushBeat = this.GetFreezedBrush("Brush_BeatLine");
            brushStereoSeparator = this.GetFreezedBrush("BrushFF575757");

            BehaviorCollection behaviors = Interaction.GetBehaviors(this);
            behaviors.Add(new WaveViewIdleBehavior());
            behaviors.Add(new WaveViewSongPositionJumpBehavior());

            // Loaded fires again each time the control re-enters the visual tree. Unhooking here
            // keeps the line, behaviors and subscription from being added a second time.
            Loaded -= OnLoaded;
        }

        /// <summary>
        /// Grid size, song line height, part tiles and dark layers all depend on the actual size,
        /// so they are rebuilt after every resize.
        /// </summary>
        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (!(DataContext is WaveEditorViewModel vm))
                return;

            xGridLine.Width = Width;
            xGridLine.Height = Height;
            // Stored for the next DrawBaseCanvas call, which passes it to the grid as its canvas
            // height.
            drawHeight = xPanel.ActualHeight;

            DrawSongPosition();
            DrawPartAndWave(vm);
            UpdateOutsideActivePartLayer(vm);
        }

        /// <summary>
        /// Maps each update kind to the set of redraws it needs, and most branches end with
        /// vm.UpdateViewport after the content has been changed.
        /// </summary>
        protected override void UpdateView(
            object sender,
            UpdateViewTypeFlag typeFlags,
            VSM.UpdateObserverNotifyEventArgs observer = null,
            object addition = null
        )
        {
            if (typeFlags == UpdateViewTypeFlag.Null)
                return;

            if (!(DataContext is WaveEditorViewModel vm))
                return;

            switch (typeFlags)
            {
                // Track changes, part changes and showing the editor all rebuild every layer from
                // scratch.
                case UpdateViewTypeFlag.ActiveTrackChanged:
                    DrawBaseCanvas(vm);
                    DrawPartAndWave(vm);
                    DrawPartName(vm);
                    DrawSongPosition();
                    UpdateOutsideActivePartLayer(vm);
                    vm.UpdateViewport();
                    break;
                case UpdateViewTypeFlag.ActivePartChanged:
                    DrawBaseCanvas(vm);
                    DrawPartAndWave(vm);
                    DrawPartName(vm);
                    DrawSongPosition();
                    UpdateOutsideActivePartLayer(vm);
                    vm.UpdateViewport();
                    // The lowest allowed zoom is recomputed from the song length and the current
                    // viewport width.
                    OptimizeHorizontalZoomIndexMinimum(vm);

                    // Pitch and reverse values are reloaded from the part; these calls only change
                    // the properties while exactly one audio part is selected.
                    if (WaveEditorViewModel.ActivePart is {} audioPartWithActiveChanged)
                    {
                        UpdatePitchShift(audioPartWithActiveChanged);
                        UpdateReverse(audioPartWithActiveChanged);
                    }
                    break;
                case UpdateViewTypeFlag.ShowWaveEditor:
                    DrawBaseCanvas(vm);
                    DrawPartAndWave(vm);
                    DrawPartName(vm);
                    DrawSongPosition();
                    UpdateOutsideActivePartLayer(vm);
                    vm.UpdateViewport();
                    break;
                // Zoom changes WidthPerTick, so grid, part and wave are redrawn at the new scale,
                // while names and the song line are only repositioned from their stored ticks.
                case UpdateViewTypeFlag.HorizontalZoomed:
                    DrawBaseCanvas(vm);
                    DrawPartAndWave(vm);
                    RedrawPartName(vm);
                    MoveSongPosition();
                    UpdateOutsideActivePartLayer(vm);
                    vm.UpdateViewport();

                    // The interim stretch from ViewCanvasHorizontalZoom is dropped once content is
                    // drawn at the new scale; otherwise the zoom would be applied twice.
                    if (scaleTransform.ScaleX != 1.0)
                        scaleTransform.ScaleX = 1.0;

                    break;
                // A selection change affects the part drawing and the pitch and reverse values
                // shown, but not the grid.
                case UpdateViewTypeFlag.PartSelectionChanged:
                    DrawPartAndWave(vm);
                    DrawPartName(vm);
                    vm.UpdateViewport();

                    if (WaveEditorViewModel.ActivePart is {} audioPartWithSelectionChanged)
                    {
                        UpdatePitchShift(audioPartWithSelectionChanged);
                        UpdateReverse(audioPartWithSelectionChanged);
                    }
                    break;
                case UpdateViewTypeFlag.TrackColorChanged:
                    DrawPartAndWave(vm);
                    vm.UpdateViewport();
                    break;
                // Update kinds with empty branches need no redraw in this view.
                case UpdateViewTypeFlag.VerticalZoomed:
                    break;
                case UpdateViewTypeFlag.TimeSigSectionInfosChanged:
                    DrawBaseCanvas(vm);
                    vm.UpdateViewport();
                    break;
                case UpdateViewTypeFlag.TempoSectionInfosChanged:
                    vm.UpdateViewport();
                    break;
                case UpdateViewTypeFlag.TrackPosChanged:
                    break;
                case UpdateViewTypeFlag.RepeatMarkerChanged:
                    break;
                case UpdateViewTypeFlag.RefreshAudioPartInspector:
                    break;
                case UpdateViewTypeFlag.AudioEffectSelectorChanged:
                    break;
                case UpdateViewTypeFlag.ForceDrawWave:
                    DrawPartAndWave(vm);
                    vm.UpdateViewport();
                    break;
                case UpdateViewTypeFlag.MeasureOffsetChanged:
                    break;
                case UpdateViewTypeFlag.PartNameChanged:
                    DrawPartName(vm);
                    break;
                // Model notices carry the changed objects and what happened to them; only those
                // touching the active track or active part lead to any work.
                case UpdateViewTypeFlag.ModelChanged:
                    if (observer is not null)
                    {
                        var type = observer.ObjectsType;
                        var notifyType = observer.NotifyType;

                        if (type == typeof(VSM.WIVSMAudioTrack))
                        {
                            var updateTrack = WaveEditorViewModel.ActiveTrack;
                            // With no active track, no track notice matters to this view, so the
                            // whole update ends here.
                            if (updateTrack is null)
                                return;

                            // A color change redraws the part and wave only if it hit the active
                            // track itself and a part is active.
                            if (notifyType == VSM.VSMNotifyType.DidUpdateColor)
                            {
                                foreach (var track in observer.Objects.OfType<VSM.WIVSMAudioTrack>())
                                {
                                    if (track.Equals(updateTrack))
                                    {
                                        if (WaveEditorViewModel.ActivePart is not null)
                                            DrawPartAndWave(vm);

                                        break;
                                    }
                                }
                            }
                            else if (notifyType == VSM.VSMNotifyType.DidRemove)
                            {
                                foreach (var track in observer.Objects.OfType<VSM.WIVSMAudioTrack>())
                                {
                                    if (track.Equals(updateTrack))
                                    {
                                        // Removal of the active track is passed to
                                        // vm.UpdateActivePartChanged instead of being redrawn
                                        // here.
                                        vm.UpdateActivePartChanged();

                                        break;
                                    }
                                }
                            }
                        }
                        else if (type == typeof(VSM.WIVSMAudioPart))
                        {
                            switch (notifyType)
                            {
                                // Value and color updates of parts are ignored by this view.
                                case VSM.VSMNotifyType.DidUpdateValue:
                                case VSM.VSMNotifyType.DidUpdateColor:
                                    break;
                                // Inserting or removing parts only refreshes the view model's
                                // selection.
                                case VSM.VSMNotifyType.DidInsert:
                                case VSM.VSMNotifyType.DidRemove:
                                    vm.UpdateSelection();
                                    break;
                                // A moved part changes where the grid, part, label and dark layers
                                // sit, so every layer except the song line is rebuilt and the zoom
                                // minimum is recomputed.
                                case VSM.VSMNotifyType.DidUpdatePos:
                                    DrawBaseCanvas(vm);
                                    DrawPartAndWave(vm);
                                    DrawPartName(vm);
                                    UpdateOutsideActivePartLayer(vm);
                                    vm.UpdateViewport();
                                    OptimizeHorizontalZoomIndexMinimum(vm);
                                    break;
                                // A length change leaves the grid alone but resizes the part,
                                // label and dark layers and recomputes the zoom minimum.
                                case VSM.VSMNotifyType.DidUpdateDuration:
                                    DrawPartAndWave(vm);
                                    DrawPartName(vm);
                                    UpdateOutsideActivePartLayer(vm);
                                    vm.UpdateViewport();
                                    OptimizeHorizontalZoomIndexMinimum(vm);
                                    break;
                                case VSM.VSMNotifyType.DidUpdateName:
                                case VSM.VSMNotifyType.DidUpdateSinger:
                                    DrawPartName(vm);
                                    break;
                                // A new wave file needs new wave tiles; the label stays as it is.
                                case VSM.VSMNotifyType.DidUpdateWaveFile:
                                    DrawPartAndWave(vm);
                                    vm.UpdateViewport();
                                    break;
                            }
                        }
                        else if (type == typeof(VSM.WIVSMEffectValue))
                        {
                            // Only effect values whose parent effect has an Id and an owning
                            // manager are considered, and only while a part is active.
                            foreach (var effectValue in observer.Objects.OfType<VSM.WIVSMEffectValue>())
                            {
                                if (effectValue.Parent is not VSM.WIVSMAudioEffect { Id: not null, Parent: not null} effectWithValueUpdated)
                                    continue;
                                if (WaveEditorViewModel.ActivePart is not { } targetPart)
                                    continue;

                                // Each case guard compares the value's name with a parameter name.
                                // The shown value is then refreshed only if the effect belongs to
                                // the active part's effect manager, carries the matching effect
                                // id, and the notice is an insert, remove or value update.
                                switch (effectValue.Name)
                                {
                                    case var _ when effectValue.Name == VEM.WEffectController.ReverseParamName:
                                    {
                                        if (effectWithValueUpdated.Parent.Equals(targetPart.EffectManager) &&
                                            effectWithValueUpdated.Id == VEM.WEffectController.ReverseGUID &&
                                            (notifyType is VSM.VSMNotifyType.DidInsert or VSM.VSMNotifyType.DidRemove or VSM.VSMNotifyType.DidUpdateValue
                                        ))
                                        {
                                            UpdateReverse(targetPart);
                                        }
                                        break;
                                    }

                                    case var _ when effectValue.Name == VEM.WEffectController.PitchShiftParamName:
                                    {
                                        if (effectWithValueUpdated.Parent.Equals(targetPart.EffectManager) &&
                                            effectWithValueUpdated.Id == VEM.WEffectController.PitchShiftGUID &&
                                            (notifyType is VSM.VSMNotifyType.DidInsert or VSM.VSMNotifyType.DidRemove or VSM.VSMNotifyType.DidUpdateValue
                                        ))
                                        {
                                            UpdatePitchShift(targetPart);
                                        }
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    break;
                case UpdateViewTypeFlag.AudioPartAddedToTargetTrack:
                    break;
            }
        }

        /// <summary>
        /// Hands the grid control what it needs to draw measure and beat lines across the song;
        /// nothing changes without a sequence and a main view model.
        /// </summary>
        private void DrawBaseCanvas(WaveEditorViewModel vm)
        {
            if (vm is null)
                return;
            if (WaveEditorViewModel.VSMSequence is not { } sequence)
                return;
            if (WaveEditorViewModel.MainVM is not { } mainVM)
                return;

            // drawHeight comes from the last size change and is 0 before one has happened.
            xGridLine.CanvasHeight = drawHeight;
            xGridLine.Width = Width;
            xGridLine.DefaultTimeSig = sequence.DefaultTimeSigValue;
            xGridLine.VSMSequence = sequence;
            xGridLine.MainVM = mainVM;
            xGridLine.WaveEditorVM = vm;
            xGridLine.SongEnd = vm.SongEndTick;
            xGridLine.WidthPerTick = vm.WidthPerTick;
            xGridLine.BrushMeasure = brushMeasure;
            xGridLine.BrushBeat = brushBeat;
            // Makes the grid re-render with the values just set.
            xGridLine.InvalidateVisual();
        }

        /// <summary>
        /// If active track exists, and itself is in this active track,
        /// render dark layer on left side and right side that each of width is same to the position of part minus layer width.
        /// If not, render dark layer on this WaveView across to its corner.
        /// </summary>
        private void UpdateOutsideActivePartLayer(WaveEditorViewModel vm)
        {
            var activeTrack = WaveEditorViewModel.ActiveTrack;
            var activePart = WaveEditorViewModel.ActivePart;
            if (activeTrack is null || activePart is null || !activeTrack.Equals(activePart.Parent)) // dark layer over the whole view
            {
                if (xOutsideActivePartLeftDarkLayer.Visibility != Visibility.Visible)
                    xOutsideActivePartLeftDarkLayer.Visibility = Visibility.Visible;
                tmpMargin.Left = 0.0;
                tmpMargin.Top = 0.0;
                tmpMargin.Right = 0.0;
                tmpMargin.Bottom = 0.0;
                xOutsideActivePartLeftDarkLayer.Margin = tmpMargin;
                // setting of DP based position is not used here because this region occupies logically full(parent) track line.
                xOutsideActivePartLeftDarkLayer.Width = xOutsideActivePartCanvas.ActualWidth;
                xOutsideActivePartLeftDarkLayer.Height = xOutsideActivePartCanvas.ActualHeight;

                if (xOutsideActivePartRightDarkLayer.Visibility == Visibility.Visible)
                    xOutsideActivePartRightDarkLayer.Visibility = Visibility.Collapsed;
            }
            else // dark layer for left and right sides
            {
                // update left sided dark layer
                double leftPosition = activePart.AbsBeginTick.Value * vm.WidthPerTick;
                if (xOutsideActivePartLeftDarkLayer.Visibility != Visibility.Visible)
                    xOutsideActivePartLeftDarkLayer.Visibility = Visibility.Visible;
                tmpMargin.Left = 0.0;
                tmpMargin.Top = 0.0;
                tmpMargin.Right = 0.0;
                tmpMargin.Bottom = 0.0;
                xOutsideActivePartLeftDarkLayer.Margin = tmpMargin;
                // The left layer runs from 0 to the part start. A part starting before tick 0
                // gives a negative position, so the width is clamped to 0; begin tick 480 at 0.1
                // pixels per tick gives a 48 pixel layer.
                xOutsideActivePartLeftDarkLayer.Width = leftPosition < 0.0 ? 0.0 : leftPosition;
                xOutsideActivePartLeftDarkLayer.Height = xOutsideActivePartCanvas.ActualHeight;

                // update right sided dark layer
                double rightPosition = activePart.AbsEndTick.Value * vm.WidthPerTick;
                if (xOutsideActivePartRightDarkLayer.Visibility != Visibility.Visible)
                    xOutsideActivePartRightDarkLayer.Visibility = Visibility.Visible;
                // The right layer starts at the part's end pixel, the same product as
                // rightPosition.
                tmpMargin.Left = activePart.AbsEndTick.Value * vm.WidthPerTick;
                tmpMargin.Top = 0.0;
                tmpMargin.Right = 0.0;
                tmpMargin.Bottom = 0.0;
                xOutsideActivePartRightDarkLayer.Margin = tmpMargin;
                // It then spans to the song width, and a part ending past the song end gives width
                // 0. With end tick 1920, 0.1 pixels per tick and song width 400, the layer starts
                // at 192 and is 208 wide.
                xOutsideActivePartRightDarkLayer.Width = vm.SongWidth < rightPosition ? 0.0 : (vm.SongWidth - rightPosition);
                xOutsideActivePartRightDarkLayer.Height = xOutsideActivePartCanvas.ActualHeight;
            }
        }

        /// <summary>
        /// Builds a vertical line at x 0 spanning the guide canvas height. The height can change on
        /// resize, so the line is rebuilt there; its horizontal place comes only from
        /// songPosTranslate.
        /// </summary>
        private void DrawSongPosition()
        {
            pathSongPos.Data = new LineGeometry
            {
                StartPoint = new Point(0.0, 0.0),
                EndPoint = new Point(0.0, xGuideCanvas.ActualHeight)
            };
        }

        private void SongPositionPropertyChanged()
        {
            MoveSongPosition();
        }

        private void MoveSongPosition()
        {
            if (!(DataContext is WaveEditorViewModel vm))
                return;

            // Pixel position is tick times WidthPerTick, so tick 960 at 0.1 pixels per tick puts
            // the line at x 96.
            songPosTranslate.X = (int)(long)SongPosition * vm.WidthPerTick;
        }

        /// <summary>
        /// Both canvases are cleared first, so without an active part the view ends up empty rather
        /// than showing the previous part.
        /// </summary>
        private void DrawPartAndWave(WaveEditorViewModel vm)
        {
            xAudioPartCanvas.Children.Clear();
            xWaveCanvas.ClearElement();

            if (vm is null)
                return;
            if (WaveEditorViewModel.ActivePart is not {} currentAudioPart)
                return;

            // The part must be added before the wave, because InsertUIWave looks up the
            // UIAudioPart on the part canvas and returns without drawing when it is missing.
            InsertUIAudioPart(vm, currentAudioPart);
            InsertUIWave(currentAudioPart);
        }

        private void InsertUIAudioPart(WaveEditorViewModel vm, VSM.WIVSMAudioPart audioPart)
        {
            // A part that starts before tick 0 is drawn from tick 0.
            VSM.VSMAbsTick beginTick = VSM.VSMAbsTick.Max(audioPart.AbsBeginTick, VSM.VSMAbsTick.Zero);
            VSM.VSMRelTick durationTick = audioPart.Region.DurationTick;
            double width = durationTick.Value * vm.WidthPerTick;
            double left = vm.CalcTickToViewPosition(beginTick);
            // The gap at the part's right edge is a tenth of its width, capped at one pixel: a 5
            // pixel part loses 0.5 pixels and a 300 pixel part loses 1.
            double gapWidth = Math.Min(width / 10.0, 1.0);

            var part = new UIAudioPart(audioPart)
            {
                AbsPosTick = beginTick,
                Width = width - gapWidth,
                Height = ActualHeight,
                SnapsToDevicePixels = false
            };

            Canvas.SetLeft(part, left);
            Canvas.SetTop(part, 0);

            xAudioPartCanvas.Children.Add(part);
        }

        /// <summary>
        /// Splits the part's pixel span into tiles of at most 512 pixels, each a separate UIWave
        /// drawing only its own rectangle.
        /// </summary>
        private void InsertUIWave(VSM.WIVSMAudioPart targetAudioPart)
        {
            if (DataContext is not WaveEditorViewModel vm)
                return;

            var targetUIAudioPart = GetUIAudioPart(targetAudioPart);
            if (targetUIAudioPart?.AudioPart is not {} audioPart)
                return;
            if (WaveEditorViewModel.Sequence is not {} sequence)
                return;

            double height = ActualHeight;
            // Edges are rounded to one decimal with halves away from zero, so 12.25 becomes 12.3.
            double left = Math.Round(vm.CalcTickToViewPosition(audioPart.AbsBeginTick), 1, MidpointRounding.AwayFromZero);
            double right = Math.Round(vm.CalcTickToViewPosition(audioPart.AbsBeginTick + audioPart.Region.DurationTick), 1, MidpointRounding.AwayFromZero);
            
            const int partitionWidth = 512;
            double position = left;
            while (position < right)
            {
                double partitionRight = Math.Min(position + partitionWidth, right);
                var targetRect = new Rect(position, 0, partitionRight - position, height);
                // Each tile receives its own rectangle plus the part's left edge and the shared
                // wave resolution.
                var wave = new UIWave(audioPart, targetRect, left, sequence, vm, VOCALOID.Design.UI.Track.WavePixelResolution, brushStereoSeparator);

                Canvas.SetLeft(wave, position);
                Canvas.SetRight(wave, partitionRight);
                Canvas.SetTop(wave, 0);
                Canvas.SetBottom(wave, height);

                xWaveCanvas.AddElement(wave);
                // The next tile starts one PixelResolution after the previous tile's right edge.
                // With a resolution of 1 and a span from 0 to 1100, the tiles cover 0 to 512, 513
                // to 1025 and 1026 to 1100.
                position = partitionRight + wave.PixelResolution;
            }
        }

        /// <summary>
        /// Linear search of the part canvas for the element that wraps the given model part;
        /// returns null when none matches.
        /// </summary>
        private UIAudioPart GetUIAudioPart(VSM.WIVSMAudioPart targetAudioPart)
        {
            foreach (var child in xAudioPartCanvas.Children)
            {
                if (!(child is UIAudioPart uiAudioPart))
                    continue;
                var currentPart = uiAudioPart.AudioPart;
                if (currentPart is not null && currentPart.Equals(targetAudioPart))
                    return uiAudioPart;
            }

            return null;
        }

        /// <summary>
        /// Rebuilds the single name label for the active part at the part's clamped start, using
        /// the same gap rule as the part block so label and block have the same width.
        /// </summary>
        private void DrawPartName(WaveEditorViewModel vm)
        {
            xPartNameCanvas.Children.Clear();

            if (vm is null)
                return;
            if (WaveEditorViewModel.ActivePart is not { } currentAudioPart)
                return;

            VSM.VSMAbsTick beginTick = VSM.VSMAbsTick.Max(currentAudioPart.AbsBeginTick, VSM.VSMAbsTick.Zero);
            double left = beginTick.Value * vm.WidthPerTick;

            VSM.VSMRelTick durationTick = currentAudioPart.Region.DurationTick;
            double durationWidth = durationTick.Value * vm.WidthPerTick;
            double gapWidth = Math.Min(durationWidth / 10.0, 1.0);

            // The text uses the control's font settings and the current pixels per dip, so its
            // layout matches the display's DPI.
            var typeface = new Typeface(FontFamily, FontStyle, FontWeight, FontStretch);
            var fixedPartName = new UIPartName()
            {
                AbsPosTick = beginTick,
                DurationTick = durationTick,
                Width = durationWidth - gapWidth,
                FormattedName = new FormattedText(currentAudioPart.DisplayPartName(),
                    CultureInfo.CurrentCulture,
                    FlowDirection.LeftToRight,
                    typeface,
                    Part.partNameFontSizeInLowerZone,
                    Brushes.White,
                    VisualTreeHelper.GetDpi(this).PixelsPerDip),
                PartNameFontSize = Part.partNameFontSizeInLowerZone
            };

            Canvas.SetLeft(fixedPartName, left);
            Canvas.SetTop(fixedPartName, 0);
            xPartNameCanvas.Children.Add(fixedPartName);
        }

        /// <summary>
        /// Used on zoom: it moves and resizes the existing labels from their stored ticks instead
        /// of building new formatted text.
        /// </summary>
        private void RedrawPartName(WaveEditorViewModel vm)
        {
            if (vm is null)
                return;

            foreach (var child in xPartNameCanvas.Children)
            {
                if (!(child is UIPartName partName))
                    continue;

                // Width here is the full duration width, without the gap that DrawPartName
                // subtracts.
                double width = partName.DurationTick.Value * vm.WidthPerTick;
                double left = partName.AbsPosTick.Value * vm.WidthPerTick;

                partName.Width = width;
                partName.Height = 0;
                Canvas.SetLeft(partName, left);
                Canvas.SetTop(partName, 0);
            }
        }

        /// <summary>
        /// Copies the model's reverse state into Reverse only while exactly one audio part is
        /// selected; with none or several selected, the shown value stays as it was.
        /// </summary>
        private void UpdateReverse(VSM.WIVSMAudioPart part)
        {
            if (part is not null && WaveEditorViewModel.VSMSequence is not null && WaveEditorViewModel.VSMSequence.SelectedAudioParts is{} selections)
            {
                if (selections.Count == 1)
                    Reverse = part.IsReversed();
            }
        }

        private void UpdatePitchShift(VSM.WIVSMAudioPart part)
        {
            if (!(part is not null && WaveEditorViewModel.VSMSequence is not null &&
                  WaveEditorViewModel.VSMSequence.SelectedAudioParts is { } selections))
                return;

            if (selections.Count != 1)
                return;

            // Setting the property runs PitchShiftPropertyChanged, whose executor then leaves the
            // part alone because it already holds this value.
            PitchShift = part.GetPitchShiftValue();
        }

        /// <summary>
        /// Writes a new semitone value to the active part through the offline controller, inside a
        /// temporary transaction that the completion callback disposes.
        /// </summary>
        private void PitchShiftPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            if (DataContext is not WaveEditorViewModel vm)
                return;
            if (WaveEditorViewModel.ActivePart is not {} activePart)
                return;
            if (WaveEditorViewModel.VSMSequence is not {} sequence)
                return;

            var mainWindow = Application.Current?.MainWindow as MainWindow;
            // Nothing is applied unless the main window hosts the wave editor division.
            if (mainWindow?.xWaveEditorDiv == null)
                return;

            var targetParts = new List<VSM.WIVSMAudioPart>() { activePart };

            // The value is truncated toward zero and then clamped to -12..12, so 13.7 becomes 12
            // and -2.9 becomes -2.
            int pitchShiftValue = Math.Clamp((int)(double)e.NewValue, pitchShiftLowerBound, pitchShiftUpperBound);

            var tempTrans = new Transaction(sequence);

            var controller = new OfflineController();

            controller.ApplyVoiceChangeAndPitchShiftWithOriginalProcess(tempTrans, targetParts,
            // executer
            (VSM.WIVSMAudioPart part) =>
            {
                // Returns null without touching the part when it already holds the value, which is
                // the case whenever the property was set from the model.
                if (pitchShiftValue == part.GetPitchShiftValue())
                    return null;

                return part.SetPitchShiftValue(pitchShiftValue);
            },
            // fnOnCompleted
            (trans, result) =>
            {
                // The transaction is disposed whatever the outcome, and the error message is shown
                // only when the result calls for it.
                trans.Dispose();
                OfflineController.ShowErrorMessageIfNeeded(Properties.Resources.MsgBox_Wave_PitchShift_Error ?? "", result);

                if (!result.IsSuccess)
                {
                    // On failure the property goes back to the model's value; the callback run by
                    // that reset finds the values equal and changes nothing.
                    PitchShift = activePart.GetPitchShiftValue();
                }
            });
        }

        /// <summary>
        /// Same flow as PitchShiftPropertyChanged for the reverse flag, but without the main window
        /// check.
        /// </summary>
        private void ReversePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            if (WaveEditorViewModel.VSMSequence is not {} sequence)
                return;
            if (WaveEditorViewModel.ActivePart is not {} activePart)
                return;

            bool newIsReversed = (bool)e.NewValue;
            var targetParts = new List<VSM.WIVSMAudioPart>() { activePart };

            var tempTransaction = new Transaction(sequence);

            var controller = new OfflineController();

            controller.ApplyVoiceChangeAndPitchShiftWithOriginalProcess(tempTransaction, targetParts,
            // executer
            (VSM.WIVSMAudioPart part) =>
            {
                if (part.IsReversed() == newIsReversed)
                    return null;

                // The executor reports only the success flag of ApplyReverse.
                var result = OfflineProcessor.ApplyReverse(sequence, part, newIsReversed);
                return result.IsSuccess;
            },
            // fnOnCompleted
            (trans, result) =>
            {
                trans.Dispose();
                OfflineController.ShowErrorMessageIfNeeded(Properties.Resources.MsgBox_Wave_Reverse_Error ?? "", result);

                if (!result.IsSuccess)
                {
                    // On failure the property is reset to the model's state, and the resulting
                    // callback again finds nothing to change.
                    Reverse = activePart.IsReversed();
                }
            });
        }

        /// <summary>
        /// This method stands on the exsisting horizontal zoom setting
        /// </summary>
        public void OptimizeHorizontalZoomIndexMinimum()
        {
            // Entry point for callers that hold only the view; the data context supplies the view
            // model.
            if (!(DataContext is WaveEditorViewModel vm))
                return;

            OptimizeHorizontalZoomIndexMinimum(vm);
        }

        /// <summary>
        /// Finds the lowest zoom slider index at which the whole song still fits the viewport and
        /// makes it the slider's lower bound.
        /// </summary>
        private static void OptimizeHorizontalZoomIndexMinimum(WaveEditorViewModel vm)
        {
            if (vm is null)
                return;
            if (WaveEditorViewModel.VSMSequence is not { } sequence)
                return;
            if (WaveEditorViewModel.WaveViewer is not { } scrollViewer)
                return;

            // Song length counts from tick 0 to the sequence end and is clamped between a minimum
            // bar count and the maximum bar count. A very short song is therefore treated as the
            // minimum length, which keeps the lower limit at or below the index that fits that
            // length.
            long songStartTick = VSM.VSMAbsTick.Zero.Value;
            long songEndTick = sequence.AbsTickRange.End.Value;
            int minSongLength = VOCALOID.Design.Sequence.DefaultBarDuration *
                                VOCALOID.Design.UI.Wave.MinBarCountInMinHorizontalZoom;
            long maxSongLength = sequence.GetTickFromBar(VOCALOID.Design.Sequence.MaxBarCount).Value;
            long songLength = Math.Clamp(songEndTick - songStartTick, minSongLength, maxSongLength);
            double viewWidth = scrollViewer.ViewportWidth;

            // The search starts one step below the top of the range and steps down; the first
            // index whose visible tick span exceeds the song length ends it.
            double horizontalMaxZoomIndex = VOCALOID.Design.UI.Wave.MaxHorizontalZoomRange
                                            - VOCALOID.Design.UI.Wave.horizontalZoomStep;
            for (;
                 horizontalMaxZoomIndex >= VOCALOID.Design.UI.Wave.minAllowableHorizontalZoomMinimum;
                 horizontalMaxZoomIndex -= VOCALOID.Design.UI.Wave.horizontalZoomStep)
            {
                double maxZoom = EditorViewModelBase.ZoomSliderValueToMagnitude(
                    horizontalMaxZoomIndex,
                    VOCALOID.Design.UI.Wave.horizontalZoomRate,
                    VOCALOID.Design.UI.Wave.minHorizontalZoomRange,
                    VOCALOID.Design.UI.Wave.horizontalZoomStep,
                    0.0);
                double maxPixelPerBeat = VOCALOID.Design.UI.General.BeatBaseWidth * maxZoom;

                // Ticks visible at this zoom are whole beats times the resolution plus the
                // leftover pixels converted to ticks. A 1000 pixel view at 300 pixels per beat and
                // 480 ticks per beat shows 3 beats and 100 pixels, giving 1440 + 160 = 1600 ticks.
                int advancedBeats = (int)(viewWidth / maxPixelPerBeat);
                int remainedPixels = (int)((int)(viewWidth % maxPixelPerBeat) * Design.Sequence.resolution / maxPixelPerBeat);
                int maxShowTick = advancedBeats * Design.Sequence.resolution + remainedPixels;

                if (songLength < maxShowTick)
                {
                    break;
                }
            }

            // If the loop ran out without a fit, the index sits one step below the allowed
            // minimum. The clamp brings it back into range and also caps it at
            // minHorizontalZoomRange.
            horizontalMaxZoomIndex = Math.Clamp(
                horizontalMaxZoomIndex,
                VOCALOID.Design.UI.Wave.minAllowableHorizontalZoomMinimum,
                VOCALOID.Design.UI.Wave.minHorizontalZoomRange);
            // Only a real change is pushed to the view model and both sliders.
            if (vm.HorizontalZoomMinimum != horizontalMaxZoomIndex)
            {
                vm.HorizontalZoomMinimum = horizontalMaxZoomIndex;
                scrollViewer.SetHorizontalSliderMinimum(horizontalMaxZoomIndex);
                // The division's zoom slider is the one shown; its Minimum binding is not told of the change.
                WaveEditorViewModel.WaveEditorDivision?.xHorizontalZoomSlider.SetCurrentValue(System.Windows.Controls.Primitives.RangeBase.MinimumProperty, horizontalMaxZoomIndex);
            }
        }

        /// <summary>
        /// Optimizes the horizontal zoom index to a value that fits the selected index, given the current editor horizontal zoom limits.
        /// </summary>
        public static void OptimizeHorizontalZoomIndexToFitSelectedParts(WaveEditorViewModel vm)
        {
            // Picks the highest zoom index at which the selected parts' combined span fits the
            // viewport. It then scrolls so the selection starts ScrollPartLeftMargin pixels from
            // the left edge.
            if (vm is null)
                return;
            if (WaveEditorViewModel.WaveViewer is not {} scrollViewer)
                return;
            if (WaveEditorViewModel.VSMSequence is not {} sequence)
                return;
            // Returns when nothing is selected, so Min and Max below always have elements.
            if (sequence.SelectedParts?.OfType<VSM.WIVSMPart>().ToList() is not { Count: > 0 } selectedParts)
                return;

            long selectedBeginTick = selectedParts.Min(x => x.AbsBeginTick.Value);
            long selectedEndTick = selectedParts.Max(x => x.AbsEndTick.Value);
            // The span runs from the earliest start to the latest end, with any gaps between parts
            // included.
            long selectedLength = selectedEndTick - selectedBeginTick;
            double viewWidth = scrollViewer.ViewportWidth;

            // Unlike the minimum search, this starts at the very top of the range and stops at the
            // view model's current minimum.
            double horizontalZoomIndex = VOCALOID.Design.UI.Wave.MaxHorizontalZoomRange;
            while (horizontalZoomIndex >= vm.HorizontalZoomMinimum)
            {
                double maxZoom = EditorViewModelBase.ZoomSliderValueToMagnitude(
                    horizontalZoomIndex,
                    VOCALOID.Design.UI.Wave.horizontalZoomRate,
                    VOCALOID.Design.UI.Wave.minHorizontalZoomRange,
                    VOCALOID.Design.UI.Wave.horizontalZoomStep,
                    0.0);
                double maxPixelPerBeat = VOCALOID.Design.UI.General.BeatBaseWidth * maxZoom;

                int advancedBeats = (int)(viewWidth / maxPixelPerBeat);
                int remainedPixels = (int)((int)(viewWidth % maxPixelPerBeat) * Design.Sequence.resolution / maxPixelPerBeat);
                int maxShowTick = advancedBeats * Design.Sequence.resolution + remainedPixels;

                if (selectedLength < maxShowTick)
                    break;

                horizontalZoomIndex -= VOCALOID.Design.UI.Wave.horizontalZoomStep;
            }

            // When no index fits, the loop leaves the index one step below the minimum, and
            // Math.Max lifts it back.
            vm.SliderHorizontalZoom = Math.Max(horizontalZoomIndex, vm.HorizontalZoomMinimum);

            // The selection start is converted to view pixels and the margin is subtracted before
            // scrolling.
            scrollViewer.ScrollToHorizontalOffset(vm.CalcTickToViewPosition(
                (VSM.VSMAbsTick)selectedBeginTick) - VOCALOID.Design.UI.Wave.ScrollPartLeftMargin);
        } 
    }
}
