/*
 * Backs the track editor by turning the horizontal and vertical zoom slider values into the pixel
 * widths that map ticks to screen positions. It passes notifications from the main view model, the
 * sequence's update observer and the renderer observer on to the views through UpdateViewEvent,
 * and it carries out the track-level editing commands. Those commands share one pattern: they
 * fetch Sequence and VSMSequence afresh, open a SelectionNotifier and a Transaction on the
 * sequence, record success in the transaction's Result, and raise UpdateViewEvent so the views
 * redraw. Tick/pixel conversion rests on WholeNoteWidth and BeatWidth, which only the
 * SliderHorizontalZoom callback assigns. ConnectUpdateViewModel must be called with the main view
 * model before UpdateViewModelChanged can run at all. Copy and cut push objects in a fixed order
 * and save their track order, which PasteObjects later uses to map copied tracks onto the first
 * selected track and the tracks below it.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Reactive.Linq;

using Ralleria.VOCALOID.VDM;
using Ralleria.VOCALOID.VEM;
using Ralleria.VOCALOID.VMM;
using Ralleria.VOCALOID.VSM;
using Ralleria.VOCALOID.VSStyle;
using Ralleria.VOCALOID.VAE;
using Ralleria.VOCALOID.WOR;
using Ralleria.VOCALOID.Design;
using Ralleria.VOCALOID.Design.UI;
using UI = Ralleria.VOCALOID.Design.UI;
using System.Windows.Controls;
using Ralleria.VOCALOID.MusicalEditor;
using Ralleria.VOCALOID.Mixer;

namespace Ralleria.VOCALOID.TrackEditor
{
    /// <summary>
    /// Implements IQuarterViewPositionConverter with the conversions in the region below, so views
    /// can turn pixel offsets into ticks and back using this editor's current horizontal zoom.
    /// </summary>
    public class TrackEditorViewModel : EditorViewModelBase, IQuarterViewPositionConverter
    {
        private const double wholeNoteBaseWidth = 8.0;
        private const double viewLeftMargin = 2.0;

        public UpdateViewModelCallback UpdateViewModel { get; set; }
        /// <summary>
        /// These accessors look everything up again on each read, through the main window, its data
        /// context or the application document, and give null whenever a link in that chain is
        /// missing; the methods below guard each one with a pattern such as "is not { } x" before
        /// using it.
        /// </summary>
        public MainWindow MainWindow { get { return Application.Current?.MainWindow as MainWindow; } }
        public MainViewModel MainVM { get { return MainWindow?.DataContext as MainViewModel; } }
        public ZoomScrollViewer TrackViewer { get { return MainWindow?.xTrackEditorDiv?.xTrackViewer; } }
        public MusicalEditorViewModel MusicalEditorVM { get { return MainWindow?.xMusicalEditorDiv?.DataContext as MusicalEditorViewModel; } }
        public Sequence Sequence { get { return App.Shared?.Document?.Sequence; } }
        public WIVSMSequence VSMSequence { get { return Sequence?.VSMSequence; } }
        public WIVSMClipboard Clipboard { get { return Sequence?.Clipboard; } }
        /// <summary>
        /// ActiveTrack and the two part accessors mirror MainVM's active track and part;
        /// ActiveMidiPart is null when the active part is an audio part, and ActiveAudioPart is
        /// null when it is a MIDI part.
        /// </summary>
        public WIVSMTrack ActiveTrack { get { return MainVM?.ActiveTrack; } }
        public WIVSMMidiPart ActiveMidiPart { get { return MainVM?.ActivePart as WIVSMMidiPart; } }
        public WIVSMAudioPart ActiveAudioPart { get { return MainVM?.ActivePart as WIVSMAudioPart; } }
        public TrackView TrackView { get { return MainWindow?.xTrackEditorDiv?.xTrackView; } }
        /// <summary>
        /// Fixed drawing constants: a 2-pixel margin left of the song, and base widths of 8 pixels
        /// per whole note and 2 pixels per beat at zoom magnitude 1, which the horizontal zoom
        /// callback multiplies by the current magnitude.
        /// </summary>
        public double ViewLeftMargin { get { return 2.0; } }
        public double WholeNoteBaseWidth { get { return 8.0; } }
        public double BeatBaseWidth { get { return 2.0; } }
        /// <summary>
        /// BeatWidth, WholeNoteWidth and MeasureWidth have private setters and are assigned only in
        /// the SliderHorizontalZoom callback, so they stay 0 until the slider value first changes;
        /// MeasureWidth is always four beats here, whatever the time signature.
        /// </summary>
        public double BeatWidth { get; private set; }
        public double WholeNoteWidth { get; private set; }
        /// <summary>
        /// Pixels per tick: a whole note spans resolution * 4 ticks, so with WholeNoteWidth 24 each
        /// tick takes 24 / (resolution * 4) pixels and a quarter note of resolution ticks takes 6
        /// pixels, the same as BeatWidth at that zoom.
        /// </summary>
        public double WidthPerTick { get { return WholeNoteWidth / (Design.Sequence.resolution * 4.0); } }
        public double MeasureWidth { get; private set; }                        // EditorModeVisibilityConverterで使用するためpublicにしている。

        #region Public Dependency Properties

        /// <summary>
        /// ViewWidth has a private setter and is written only by the SongWidth callback, so it
        /// follows SongWidth plus the left margin.
        /// </summary>
        public double ViewWidth
        {
            get { return (double)GetValue(ViewWidthProperty); }
            private set { SetValue(ViewWidthProperty, value); }
        }

        public double SongWidth
        {
            get { return (double)GetValue(SongWidthProperty); }
            private set { SetValue(SongWidthProperty, value); }
        }

        // TrackEditorViewTemplateのスライダーと紐づいているプロパティ。
        public double SliderHorizontalZoom
        {
            get { return (double)GetValue(SliderHorizontalZoomProperty); }
            set { SetValue(SliderHorizontalZoomProperty, value); }
        }

        // スライダー操作時のみ変化するズームの中心となるSongPosition（Pixel値）。
        public double? HorizontalZoomCenter { set; get; } = null;

        // ズーム後のスクロールバーの位置。
        public double HorizontalScrollAfterZoom { set; get; } = 0;

        // TrackEditorViewTemplateのスライダーと紐づいているプロパティ。
        public double SliderVerticalZoom
        {
            get { return (double)GetValue(SliderVerticalZoomProperty); }
            set { SetValue(SliderVerticalZoomProperty, value); }
        }

        // ズーム後のスクロールバーの位置。
        public double VerticalScrollAfterZoom { set; get; } = 0;

        // 横方向のズーム時の拡大縮小の相対値。
        public double ViewCanvasHorizontalZoom
        {
            get { return (double)GetValue(ViewCanvasHorizontalZoomProperty); }
            set { SetValue(ViewCanvasHorizontalZoomProperty, value); }
        }

        // 縦方向のズーム時の拡大縮小の相対値。
        public double ViewCanvasVerticalZoom
        {
            get { return (double)GetValue(ViewCanvasVerticalZoomProperty); }
            set { SetValue(ViewCanvasVerticalZoomProperty, value); }
        }

        // TrackView.ViewCanvasのLayoutTransformScaleXのBaseValueに対応するプロパティで、現在の横方向のズーム（インデックス値）。
        public double ViewDrawHorizontalZoom
        {
            get { return (double)GetValue(ViewDrawHorizontalZoomProperty); }
            set { SetValue(ViewDrawHorizontalZoomProperty, value); }
        }

        // TrackView.ViewCanvasのLayoutTransformScaleYのBaseValueに対応するプロパティで、現在の縦方向のズーム（インデックス値）。
        public double ViewDrawVerticalZoom
        {
            get { return (double)GetValue(ViewDrawVerticalZoomProperty); }
            set { SetValue(ViewDrawVerticalZoomProperty, value); }
        }

        public VSMAbsTick SongPosition
        {
            get { return (VSMAbsTick)GetValue(SongPositionProperty); }
            set { SetValue(SongPositionProperty, value); }
        }

        public EditorMode EditorMode
        {
            get { return (EditorMode)GetValue(EditorModeProperty); }
            set { SetValue(EditorModeProperty, value); }
        }

        /// <summary>
        /// TempoMode true stands for the sequence's global tempo (or ARA tempo, under an ARA
        /// connection) being off; its change callback writes the inverse back to the sequence.
        /// Assigning the value it already holds does not run the callback.
        /// </summary>
        public bool TempoMode
        {
            get { return (bool)GetValue(TempoModeProperty); }
            set { SetValue(TempoModeProperty, value); }
        }

        public int TempoValue
        {
            get { return (int)GetValue(TempoValueProperty); }
            set { SetValue(TempoValueProperty, value); }
        }

        public bool ShouldHoldViewCenterPositionOnZoom { get; set; }

        #endregion

        #region Properties

        /// <summary>
        /// Pixels per quantize step: WholeNoteWidth divided by the quantize's GetDenom value,
        /// floored at 0.1 so callers never get a zero width; with WholeNoteWidth 24 and a
        /// denominator of 8 the step is 3 pixels.
        /// </summary>
        public double WidthPerQuantize
        {
            get
            {
                return Math.Max(WholeNoteWidth / Quantize.GetDenom(), 0.1);
            }
        }

        public QuantizeTypeEnum Quantize
        {
            // Falls back to quarter-note quantize while no main view model is reachable.
            get { return MainVM?.Quantize ?? QuantizeTypeEnum.Quarter; }
        }

        /// <summary>
        /// SongEndTick has no setter here; it reads the SongEnd property, whose default is
        /// AbsSongEnd, and LimitOfDropPosition clamps dropped parts against it.
        /// </summary>
        public VSMAbsTick SongEndTick
        {
            get { return (VSMAbsTick)GetValue(SongEndProperty); }
        }

        public bool IsShowTimeSigTrack
        {
            get { return (bool)GetValue(IsShowTimeSigTrackProperty); }
            set { SetValue(IsShowTimeSigTrackProperty, value); }
        }

        public bool IsShowTempoTrack
        {
            get { return (bool)GetValue(IsShowTempoTrackProperty); }
            set { SetValue(IsShowTempoTrackProperty, value); }
        }

        public bool IsShowMasterTrack
        {
            get { return (bool)GetValue(IsShowMasterTrackProperty); }
            set { SetValue(IsShowMasterTrackProperty, value); }
        }

        public AutoScrollMode AutoScrollMode
        {
            get { return (AutoScrollMode)GetValue(AutoScrollModeProperty); }
        }

        public StartModeEnum StartMode
        {
            get { return (StartModeEnum)GetValue(StartModeProperty); }
            set { SetValue(StartModeProperty, value); }
        }

        public bool IsRepeatPlayback
        {
            get { return (bool)GetValue(IsRepeatPlaybackProperty); }
            set { SetValue(IsRepeatPlaybackProperty, value); }
        }

        public bool IsRepeatEnabled
        {
            get { return (bool)GetValue(IsRepeatEnabledProperty); }
            set { SetValue(IsRepeatEnabledProperty, value); }
        }

        public bool IsEditorShown
        {
            get { return (bool)GetValue(IsEditorShownProperty); }
            set { SetValue(IsEditorShownProperty, value); }
        }

        public bool IsMixerBrowserShown
        {
            get { return (bool)GetValue(IsMixerBrowserShownProperty); }
            set { SetValue(IsMixerBrowserShownProperty, value); }
        }

        public bool IsMediaBrowserShown
        {
            get { return (bool)GetValue(IsMediaBrowserShownProperty); }
            set { SetValue(IsMediaBrowserShownProperty, value); }
        }

        public bool IsInspectorShown
        {
            get { return (bool)GetValue(IsInspectorShownProperty); }
            set { SetValue(IsInspectorShownProperty, value); }
        }

        /// <summary>
        /// Index of the last selected track: reset to 0 on a sequence change, set when a single
        /// track is added, and pulled back inside the track count after tracks are removed.
        /// </summary>
        public ulong LastSelectedTrackIndex { get; set; } = 0;

        public LevelMeterInfo LevelMeterValue
        {
            get { return (LevelMeterInfo)GetValue(LevelMeterValueProperty); }
            set { SetValue(LevelMeterValueProperty, value); }
        }

        public double HorizontalDragScroll
        {
            get { return (double)GetValue(HorizontalDragScrollProperty); }
            set { SetValue(HorizontalDragScrollProperty, value); }
        }

        public double VerticalDragScroll
        {
            get { return (double)GetValue(VerticalDragScrollProperty); }
            set { SetValue(VerticalDragScrollProperty, value); }
        }

        public int GlobalTempoValue
        {
            // Falls through the chain whenever a link gives null, so with no sequence at all the
            // Design default tempo is returned.
            get { return VSMSequence?.GlobalTempo ?? VSMSequence?.GetDefaultTempoValue() ?? Ralleria.VOCALOID.Design.Sequence.DefaultTempoValue; }
        }

        public bool IsVSTGlobalTempoEnabled
        {
            get { return Sequence?.IsVSTGlobalTempoEnabled ?? false; }
        }

        public Visibility VSTiVisibility
        {
            get { return (Visibility)GetValue(VSTiVisibilityProperty); }
            set { SetValue(VSTiVisibilityProperty, value); }
        }

        public bool IsEnabledGlobalMuteButton
        {
            get { return (bool)GetValue(IsEnabledGlobalMuteButtonProperty); }
            set { SetValue(IsEnabledGlobalMuteButtonProperty, value); }
        }

        public bool IsEnabledGlobalSoloButton
        {
            get { return (bool)GetValue(IsEnabledGlobalSoloButtonProperty); }
            set { SetValue(IsEnabledGlobalSoloButtonProperty, value); }
        }

        /// <summary>
        /// True while no main view model is reachable, so tempo editing counts as allowed by
        /// default; PasteObjects leaves copied tempos out when it is false.
        /// </summary>
        public bool CanEditTempo
        {
            get { return MainVM?.CanEditTempo ?? true; }
        }

        public AutomationCalculator AutomationUI => MainVM?.AutomationUI;

        /// <summary>
        /// Coefficients passed to PartDoubleHalfTempo and applied to every tick position and
        /// length: doubling the tempo halves them (0.5) and halving it doubles them (2.0).
        /// PartDoubleHalfTempo compares its argument with DoubleTempoCoef exactly to pick the order
        /// in which controllers are moved.
        /// </summary>
        public static double DoubleTempoCoef { get { return 0.5; } }

        public static double HalfTempoCoef { get { return 2.0; } }

        /// <summary>
        /// Fields are enable, trackNo and y; the vertical zoom callback fills them with whether a
        /// center track was found, its index, and the fraction of that track's height to hold in
        /// place (0.5 for its middle). While enable is true the callback does not search again.
        /// </summary>
        public (bool enable, int trackNo, double y) VerticalZoomCenterTrackParam { get; set; } = (false, 0, 0.0);

        #region Static Properties

        /// <summary>
        /// The command objects are static, so every TrackEditorViewModel shares the same instances;
        /// the quantize commands differ only in their ChangeQuantizeCommand argument, and
        /// RewindByGrid and ForwardByGrid only in the direction flag.
        /// </summary>
        public static DelegateCommand ShowAddTrackDialogCommand { get; private set; } = new ShowAddTrackDialogCommand();
        public static DelegateCommand AddMidiAiTrackCommand { get; private set; } = new AddMidiAiTrackCommand();
        public static DelegateCommand AddMidiTrackCommand { get; private set; } = new AddMidiTrackCommand();
        public static DelegateCommand AddAudioTrackCommand { get; private set; } = new AddAudioTrackCommand();
        public static DelegateCommand DuplicateTrackCommand { get; private set; } = new DuplicateTrackCommand();
        public static DelegateCommand AddTimeSigCommand { get; private set; } = new AddTimeSigCommand();
        public static DelegateCommand AddMIDIPartCommand { get; private set; } = new AddMIDIPartCommand();
        public static DelegateCommand JoinPartsCommand { get; private set; } = new JoinPartsCommand();
        public static DelegateCommand PartAudioMixdownCommand { get; private set; } = new PartAudioMixdownCommand();
        public static DelegateCommand PartRenameCommand { get; private set; } = new PartRenameCommand();
        public static DelegateCommand FoldVolumeLaneCommand { get; private set; } = new FoldVolumeLaneCommand();
        public static DelegateCommand FoldPanpotLaneCommand { get; private set; } = new FoldPanpotLaneCommand();
        public static DelegateCommand PartDoubleTempoCommand { get; private set; } = new PartDoubleTempoCommand();
        public static DelegateCommand PartHalfTempoCommand { get; private set; } = new PartHalfTempoCommand();
        public static DelegateCommand InsertSilenceCommand { get; private set; } = new InsertSilenceCommand();
        public static DelegateCommand DeleteTimeCommand { get; private set; } = new DeleteTimeCommand();
        public static DelegateCommand ToggleEditorDivisionCommand { get; private set; } = new ToggleEditorDivisionCommand();
        public static DelegateCommand ToggleInspectorCommand { get; private set; } = new ToggleInspectorDivisionCommand();
        public static DelegateCommand ToggleMediaBrowserCommand { get; private set; } = new ToggleMediaBrowserCommand();
        public static DelegateCommand ToggleMixerDivisionCommand { get; private set; } = new ToggleMixerDivisionCommand();
        public static DelegateCommand SetArrowEditModeCommand { get; private set; } = new SetArrowEditModeCommand();
        public static DelegateCommand SetPencilEditModeCommand { get; private set; } = new SetPencilEditModeCommand();
        public static DelegateCommand SetLineEditModeCommand { get; private set; } = new SetLineEditModeCommand();
        public static DelegateCommand SetScissorsEditModeCommand { get; private set; } = new SetScissorsEditModeCommand();
        public static DelegateCommand SetPaintToolGroupCommand { get; private set; } = new SetPaintToolGroupCommand();
        public static DelegateCommand StartPlayCommand { get; private set; } = new StartPlaybackCommand();
        public static DelegateCommand StopPlayCommand { get; private set; } = new StopPlaybackCommand();
        public static DelegateCommand RecordPlayCommand { get; private set; } = new RecordCommand();
        public static DelegateCommand EditCutHeaderCommand { get; private set; } = new EditCutHeaderCommand();
        public static DelegateCommand EditCutViewCommand { get; private set; } = new EditCutViewCommand();
        public static DelegateCommand EditCopyHeaderCommand { get; private set; } = new EditCopyHeaderCommand();
        public static DelegateCommand EditCopyViewCommand { get; private set; } = new EditCopyViewCommand();
        public static DelegateCommand EditPasteCommand { get; private set; } = new EditPasteCommand();
        public static DelegateCommand EditRemoveHeaderCommand { get; private set; } = new EditRemoveHeaderCommand();
        public static DelegateCommand EditRemoveViewCommand { get; private set; } = new EditRemoveViewCommand();
        public static DelegateCommand EditDuplicateCommand { get; private set; } = new EditDuplicateCommand();
        public static DelegateCommand ZoomFullCommand { get; private set; } = new ZoomFullCommand();
        public static DelegateCommand ZoomToSelectedPartsCommand { get; private set; } = new ZoomToSelectedPartsCommand();
        public static DelegateCommand SetMarkersToSelectedPartsCommand { get; private set; } = new SetMarkersToSelectedPartsCommand();
        public static DelegateCommand EditSelectAllHeaderCommand { get; private set; } = new EditSelectAllHeaderCommand();
        public static DelegateCommand EditSelectAllViewCommand { get; private set; } = new EditSelectAllViewCommand();
        public static DelegateCommand EditSelectAllMasterVolumesCommand { get; private set; } = new EditSelectAllMasterVolumesCommand();
        public static DelegateCommand EditSelectAllTemposCommand { get; private set; } = new EditSelectAllTemposCommand();
        public static DelegateCommand EditSelectAllTimeSigsCommand { get; private set; } = new EditSelectAllTimeSigsCommand();
        public static DelegateCommand QuantizeNextCommand { get; private set; } = new ChangeQuantizeCommand(ChangeQuantizeCommand.QuantizeChange.Next);
        public static DelegateCommand QuantizePreviousCommand { get; private set; } = new ChangeQuantizeCommand(ChangeQuantizeCommand.QuantizeChange.Previous);
        public static DelegateCommand Quantize1Command { get; private set; } = new ChangeQuantizeCommand(ChangeQuantizeCommand.QuantizeChange.One);
        public static DelegateCommand Quantize2Command { get; private set; } = new ChangeQuantizeCommand(ChangeQuantizeCommand.QuantizeChange.Half);
        public static DelegateCommand Quantize4Command { get; private set; } = new ChangeQuantizeCommand(ChangeQuantizeCommand.QuantizeChange.Quarter);
        public static DelegateCommand Quantize8Command { get; private set; } = new ChangeQuantizeCommand(ChangeQuantizeCommand.QuantizeChange.Eighth);
        public static DelegateCommand Quantize16Command { get; private set; } = new ChangeQuantizeCommand(ChangeQuantizeCommand.QuantizeChange.Sixteenth);
        public static DelegateCommand Quantize32Command { get; private set; } = new ChangeQuantizeCommand(ChangeQuantizeCommand.QuantizeChange.ThirtySecond);
        public static DelegateCommand Quantize64Command { get; private set; } = new ChangeQuantizeCommand(ChangeQuantizeCommand.QuantizeChange.SixtyFourth);
        public static DelegateCommand QuantizeTripletCommand { get; private set; } = new ChangeQuantizeCommand(ChangeQuantizeCommand.QuantizeChange.ToggleTriplet);
        public static DelegateCommand QuantizeOffCommand { get; private set; } = new ChangeQuantizeCommand(ChangeQuantizeCommand.QuantizeChange.Off);
        public static DelegateCommand RewindByGridCommand { get; private set; } = new MoveSongPositionByGridCommand(false);
        public static DelegateCommand ForwardByGridCommand { get; private set; } = new MoveSongPositionByGridCommand(true);
        public static DelegateCommand PastePartPropertyCommand { get; private set; } = new Design.PastePartPropertyCommand();

        #endregion

        /// <summary>
        /// Bundle built by CreatePasteObjects for one copied track: its parts, track volumes and
        /// panpots plus its track type, which PasteObjects compares with the target track's type.
        /// Track is left null by CreatePasteObjects.
        /// </summary>
        private class PasteObjectsToTrack
        {
            public VSMTrackType TrackType { get; set; }
            public WIVSMTrack Track { get; set; }
            public List<WIVSMPart> Parts { get; set; } = new List<WIVSMPart>();
            public List<WIVSMTrackVolume> Volumes { get; set; } = new List<WIVSMTrackVolume>();
            public List<WIVSMPanpot> Panpots { get; set; } = new List<WIVSMPanpot>();
        }

        #endregion

        /// <summary>
        /// Re-raised from the sequence's renderer observer once UpdateViewModelChanged has hooked
        /// it on RendererObserverChanged; the sender passed on is the observer's, not this view
        /// model.
        /// </summary>
        public event EventHandler<RendererObserverStartEventArgs> RendererStarted;
        public event EventHandler<RendererObserverProgressEventArgs> RendererProgressed;
        public event EventHandler<RendererObserverCompleteEventArgs> RendererCompleted;
        /// <summary>
        /// Main channel to the views: raised with an UpdateViewTypeFlag telling what changed,
        /// optionally the observer notification, and an extra value such as the new song position
        /// or an EditableTimeSig.
        /// </summary>
        public event UpdateViewCallback UpdateViewEvent;

        /// <summary>
        /// Default song end in ticks: MeasureCount bars of four beats with resolution ticks each;
        /// SongEndProperty uses it as its default value.
        /// </summary>
        private static readonly VSMAbsTick AbsSongEnd = new VSMAbsTick(Design.Sequence.resolution * 4 * MainViewModel.MeasureCount);
        public static readonly DependencyProperty SongEndProperty =
            DependencyProperty.Register("SongEnd", typeof(VSMAbsTick), typeof(TrackEditorViewModel), new PropertyMetadata(AbsSongEnd));

        public static readonly DependencyProperty ViewWidthProperty =
            DependencyProperty.Register("ViewWidth", typeof(double), typeof(TrackEditorViewModel));

        /// <summary>
        /// Keeps ViewWidth equal to SongWidth plus ViewLeftMargin, so a song 2400 pixels wide gives
        /// a view 2402 pixels wide.
        /// </summary>
        public static readonly DependencyProperty SongWidthProperty =
            DependencyProperty.Register("SongWidth", typeof(double), typeof(TrackEditorViewModel), new PropertyMetadata(0.0, (d, e) =>
            {
                if (d is not TrackEditorViewModel tevm) { return; }
                tevm.ViewWidth = (double)e.NewValue + tevm.ViewLeftMargin;
            }));

        public static readonly DependencyProperty SliderHorizontalZoomProperty =
            DependencyProperty.Register("SliderHorizontalZoom", typeof(double), typeof(TrackEditorViewModel), new PropertyMetadata(0.0, (d, e) =>
            {
                if (d is not TrackEditorViewModel tevm) { return; }

                // スライダー操作している場合はズームの中心位置を設定。
                if (tevm.TrackViewer is { } trackviewer)
                {
                    // A zoom center is recorded only when none is pending and the song position is
                    // inside the visible range: with HorizontalOffset 1000 and ViewportWidth 800,
                    // a position at pixel 1500 becomes the center while one at pixel 2000 sets
                    // nothing. The pixel comes from the widths before this change, since they are
                    // updated further down.
                    if (!tevm.HorizontalZoomCenter.HasValue)
                    {
                        double songposition = tevm.CalcTickToViewPosition(tevm.SongPosition);
                        if (trackviewer.HorizontalOffset <= songposition && songposition <= (trackviewer.HorizontalOffset + trackviewer.ViewportWidth))
                        {
                            tevm.HorizontalZoomCenter = songposition;
                        }
                        else
                        {
                            // 表示範囲を超えている場合は中心を設定しない。
                        }
                    }
                }

                // HorizontalZoomMagnitude, a base class member, gets the magnitude of the new
                // slider value; ViewCanvasHorizontalZoom is its ratio to the magnitude of the zoom
                // the canvas was last drawn at, so a slider magnitude of 4 over a drawn magnitude
                // of 2 gives a canvas ratio of 2.
                tevm.HorizontalZoomMagnitude = ZoomSliderValueToMagnitude((double)e.NewValue, UI.Track.horizontalZoomRate, UI.Track.minHorizontalZoomRange, UI.Track.horizontalZoomStep, UI.Track.offsetHorizontalZoom);
                double viewwidth = ZoomSliderValueToMagnitude(tevm.ViewDrawHorizontalZoom, UI.Track.horizontalZoomRate, UI.Track.minHorizontalZoomRange, UI.Track.horizontalZoomStep, UI.Track.offsetHorizontalZoom);
                tevm.ViewCanvasHorizontalZoom = tevm.HorizontalZoomMagnitude / viewwidth;
                
                // Every width scales from its base width by the new magnitude: with magnitude 3,
                // WholeNoteWidth is 24, BeatWidth 6, MeasureWidth 24 and SongWidth 24 times
                // MeasureCount. Assigning SongWidth last also updates ViewWidth through its
                // callback.
                tevm.WholeNoteWidth = tevm.WholeNoteBaseWidth * tevm.HorizontalZoomMagnitude;
                tevm.BeatWidth = tevm.BeatBaseWidth * tevm.HorizontalZoomMagnitude;
                tevm.MeasureWidth = tevm.BeatWidth * 4;
                tevm.SongWidth = tevm.MeasureWidth * MainViewModel.MeasureCount;
            }));

        public static readonly DependencyProperty SliderVerticalZoomProperty =
            DependencyProperty.Register("SliderVerticalZoom", typeof(double), typeof(TrackEditorViewModel), new PropertyMetadata(0.0, (d, e) =>
            {
                if (d is not TrackEditorViewModel tevm) { return; }

                if (tevm.VSMSequence is { } vSMSequence)
                {
                    if (tevm.TrackViewer is { } trackviewer)
                    {
                        var view = tevm.TrackView;
                        // The center track is searched only when TrackView exists and no center is
                        // fixed yet, so later slider changes keep the anchor found first until
                        // enable is cleared.
                        if (view is not null && !tevm.VerticalZoomCenterTrackParam.Item1)
                        {
                            // Height a track occupies in the list: its track control plus its
                            // volume and panpot lanes when they are unfolded and their controls
                            // exist. A track whose controls are not found counts as 0 pixels and
                            // is passed over by both searches.
                            double GetTrackControlHeight(WIVSMTrack targetTrack)
                            {
                                var trackControl = view.FindTrackControl(targetTrack);
                                var volumeLaneControl = view.FindVolumeLaneControl(targetTrack);
                                var panpotLaneControl = view.FindPanpotLaneControl(targetTrack);
                                double controlHeight = 0;
                                if (trackControl is not null)
                                {
                                    controlHeight += trackControl.ActualHeight;
                                }
                                if (!targetTrack.IsFoldedVolumeLane && volumeLaneControl is not null)
                                {
                                    controlHeight += volumeLaneControl.ActualHeight;
                                }
                                if (!targetTrack.IsFoldedPanpotLane && panpotLaneControl is not null)
                                {
                                    controlHeight += panpotLaneControl.ActualHeight;
                                }
                                return controlHeight;
                            }

                            // mouseVPos is the vertical middle of the viewport, not a mouse
                            // position; both searches walk the tracks from the top, adding heights
                            // into heightSum so that it holds each track's top edge.
                            double mouseVPos = trackviewer.VerticalOffset + trackviewer.ViewportHeight / 2.0;
                            (bool isFixed, int index, double offset, double baseline) tmp = (false, 0, 0, 0);
                            double heightSum = 0;
                            foreach (var (track, index) in vSMSequence.Tracks.Select((track, index) => (track, index)))
                            {
                                var height = GetTrackControlHeight(track);
                                // First choice: among the selected tracks at least partly visible,
                                // the one whose middle is nearest the viewport middle, anchored at
                                // its middle (baseline 0.5). On equal distances the upper track is
                                // kept because the comparison is strict.
                                if (track.IsSelected && height > 0 && heightSum + height >= trackviewer.VerticalOffset && heightSum < trackviewer.VerticalOffset + trackviewer.ViewportHeight)
                                {
                                    var center = heightSum + height / 2.0;
                                    if(!tmp.isFixed)
                                    {
                                        tmp = (true, index, center, 0.5);
                                    }
                                    else
                                    {
                                        if (Math.Abs(tmp.offset - mouseVPos) > Math.Abs(center - mouseVPos))
                                        {
                                            tmp = (true, index, center, 0.5);
                                        }
                                    }
                                }
                                heightSum += height;
                            }
                            
                            // 選択されてるトラックがない場合は、トラックエリアの最初の方を表示しているトラックを基準にする
                            if (!tmp.isFixed)
                            {
                                heightSum = 0;
                                foreach (var (track, index) in vSMSequence.Tracks.Select((track, index) => (track, index)))
                                {
                                    var height = GetTrackControlHeight(track);
                                    // Fallback when no selected track qualifies: the visible track
                                    // containing the viewport middle, anchored at the same
                                    // fraction of its height. With VerticalOffset 100 and
                                    // ViewportHeight 200 the middle is 200, so a track starting at
                                    // 150 with height 100 gets baseline (200 - 150) / 100 = 0.5.
                                    if (height > 0 && heightSum + height >= trackviewer.VerticalOffset && heightSum < trackviewer.VerticalOffset + trackviewer.ViewportHeight && heightSum <= mouseVPos && mouseVPos < heightSum + height)
                                    {
                                        tmp = (true, index, 0, (mouseVPos - heightSum) / height);
                                        break;
                                    }
                                    heightSum += height;
                                }
                            }
                            // Only isFixed, index and baseline are stored; offset served only to
                            // compare distances. If neither search found a track, enable stays
                            // false and the next slider change searches again.
                            tevm.VerticalZoomCenterTrackParam = (tmp.isFixed, tmp.index, tmp.baseline);
                        }
                    }
                }

                // Unlike the horizontal case, the vertical canvas ratio divides the raw slider
                // values themselves, with no conversion to a magnitude.
                tevm.ViewCanvasVerticalZoom = (double)e.NewValue / tevm.ViewDrawVerticalZoom;
            }));

        public static readonly DependencyProperty ViewCanvasHorizontalZoomProperty =
            DependencyProperty.Register("ViewCanvasHorizontalZoom", typeof(double), typeof(TrackEditorViewModel));

        public static readonly DependencyProperty ViewCanvasVerticalZoomProperty =
            DependencyProperty.Register("ViewCanvasVerticalZoom", typeof(double), typeof(TrackEditorViewModel));

        public static readonly DependencyProperty ViewDrawHorizontalZoomProperty =
            DependencyProperty.Register("ViewDrawHorizontalZoom", typeof(double), typeof(TrackEditorViewModel), new PropertyMetadata(0.0, (d, e) =>
            {
                if (d is not TrackEditorViewModel tevm) { return; }
                double viewwidth = ZoomSliderValueToMagnitude((double)e.NewValue, UI.Track.horizontalZoomRate, UI.Track.minHorizontalZoomRange, UI.Track.horizontalZoomStep, UI.Track.offsetHorizontalZoom);
                // Recomputes only the horizontal canvas ratio against the new drawn zoom, leaving
                // the widths alone; once the drawn zoom equals the slider value the ratio is 1.
                tevm.ViewCanvasHorizontalZoom = tevm.HorizontalZoomMagnitude / viewwidth;
            }));

        public static readonly DependencyProperty ViewDrawVerticalZoomProperty =
            DependencyProperty.Register("ViewDrawVerticalZoom", typeof(double), typeof(TrackEditorViewModel), new PropertyMetadata(0.0, (d, e) =>
            {
                if (d is not TrackEditorViewModel tevm) { return; }
                // Same for the vertical axis: slider value over drawn value, which is 1 once they
                // are equal.
                tevm.ViewCanvasVerticalZoom = tevm.SliderVerticalZoom / (double)e.NewValue;
            }));

        public static readonly DependencyProperty IsShowTimeSigTrackProperty =
            DependencyProperty.Register("IsShowTimeSigTrack", typeof(bool), typeof(TrackEditorViewModel));

        public static readonly DependencyProperty IsShowTempoTrackProperty =
            DependencyProperty.Register("IsShowTempoTrack", typeof(bool), typeof(TrackEditorViewModel));

        public static readonly DependencyProperty IsShowMasterTrackProperty =
            DependencyProperty.Register("IsShowMasterTrack", typeof(bool), typeof(TrackEditorViewModel));

        /// <summary>
        /// AddOwner makes this class another owner of MainViewModel's existing property instead of
        /// registering a new one; values are still kept per object, and the metadata comes from the
        /// original registration unless new metadata is passed, as SongPositionProperty does.
        /// </summary>
        public static readonly DependencyProperty AutoScrollModeProperty =
            MainViewModel.AutoScrollModeProperty.AddOwner(typeof(TrackEditorViewModel));

        public static readonly DependencyProperty StartModeProperty =
            MainViewModel.StartModeProperty.AddOwner(typeof(TrackEditorViewModel));

        public static readonly DependencyProperty IsRepeatPlaybackProperty =
            MainViewModel.IsRepeatPlaybackProperty.AddOwner(typeof(TrackEditorViewModel));

        public static readonly DependencyProperty IsRepeatEnabledProperty =
            MainViewModel.IsRepeatEnabledProperty.AddOwner(typeof(TrackEditorViewModel));

        public static readonly DependencyProperty IsEditorShownProperty =
            DependencyProperty.Register("IsEditorShown", typeof(bool), typeof(TrackEditorViewModel));

        public static readonly DependencyProperty IsMixerBrowserShownProperty =
            DependencyProperty.Register("IsMixerBrowserShown", typeof(bool), typeof(TrackEditorViewModel));

        public static readonly DependencyProperty IsMediaBrowserShownProperty =
            DependencyProperty.Register("IsMediaBrowserShown", typeof(bool), typeof(TrackEditorViewModel));

        public static readonly DependencyProperty IsInspectorShownProperty =
            DependencyProperty.Register("IsInspectorShown", typeof(bool), typeof(TrackEditorViewModel));

        public static readonly DependencyProperty LevelMeterValueProperty =
            DependencyProperty.Register("LevelMeterValue", typeof(LevelMeterInfo), typeof(TrackEditorViewModel));

        public static readonly DependencyProperty HorizontalDragScrollProperty =
            DependencyProperty.Register("HorizontalDragScroll", typeof(double), typeof(TrackEditorViewModel));

        public static readonly DependencyProperty VerticalDragScrollProperty =
            DependencyProperty.Register("VerticalDragScroll", typeof(double), typeof(TrackEditorViewModel));

        /// <summary>
        /// A change of the song position is told to the views (the headers show the automation
        /// there) and, while recording, to the track controls that draw the take.
        /// </summary>
        public static readonly DependencyProperty SongPositionProperty =
            MainViewModel.SongPositionProperty.AddOwner(typeof(TrackEditorViewModel),
                new PropertyMetadata(VSMAbsTick.Zero, (d, e) =>
                {
                    if (d is not TrackEditorViewModel vm) { return; }
                    vm.UpdateViewEvent?.Invoke(vm, UpdateViewTypeFlag.SongPositionChanged, null, (VSMAbsTick)e.NewValue);
                    // The recording update is sent in addition to, and after, the ordinary
                    // position update, and only while the main view model reports recording.
                    if (vm.MainVM?.IsRecording == true)
                    {
                        vm.UpdateViewEvent?.Invoke(vm, UpdateViewTypeFlag.RecordingPositionChanged, null, (VSMAbsTick)e.NewValue);
                    }
                }));

        public static readonly DependencyProperty EditorModeProperty =
            MainViewModel.EditorModeProperty.AddOwner(typeof(TrackEditorViewModel));

        public static readonly DependencyProperty TempoModeProperty =
            DependencyProperty.Register("TempoMode", typeof(bool), typeof(TrackEditorViewModel), new PropertyMetadata(true, (d, e) =>
            {
                if (!(d is TrackEditorViewModel tevm)) { return; }

                var sequence = tevm.Sequence;
                if (sequence is null) { return; }
                var vsmSeq = tevm.VSMSequence;
                if (vsmSeq is null) { return; }
                if (App.AudioPlayer is not { } audioPlayer) { return; }
                // Only the VST, VST-with-ReWire and VST-with-ARA connection modes act on the flag;
                // in any other connect mode a TempoMode change leaves the sequence untouched.
                switch (audioPlayer.ConnectMode)
                {
                    case VEConnectMode.VST:
                    case VEConnectMode.VSTWithReWire:
                        {
                            bool b = !(bool)e.NewValue;
                            if (vsmSeq.IsGlobalTempoEnabled != b)
                            {
                                // The flag is written inside a transaction only when it actually
                                // differs, all tempos are deselected with it, and the views get
                                // TempoSelectionChanged; syncing TempoMode from the sequence, as
                                // UpdateTempoMode does, therefore opens no transaction.
                                using (new Transaction(vsmSeq))
                                {
                                    vsmSeq.IsGlobalTempoEnabled = b;
                                    sequence.SelectAllTempos(false);
                                    tevm.DoUpdateView(tevm, UpdateViewTypeFlag.TempoSelectionChanged);
                                }
                            }
                        }
                        break;

                    case VEConnectMode.VSTWithARA:
                        {
                            bool b = !(bool)e.NewValue;
                            if (vsmSeq.IsARATempoEnabled != b)
                            {
                                using (new Transaction(vsmSeq))
                                {
                                    vsmSeq.IsARATempoEnabled = b;
                                    sequence.SelectAllTempos(false);
                                    tevm.DoUpdateView(tevm, UpdateViewTypeFlag.TempoSelectionChanged);
                                }
                            }
                        }
                        break;
                }
            }));

        public static readonly DependencyProperty TempoValueProperty =
            DependencyProperty.Register("TempoValue", typeof(int), typeof(TrackEditorViewModel));

        public static readonly DependencyProperty VSTiVisibilityProperty =
            DependencyProperty.Register("VSTiVisibility", typeof(Visibility), typeof(TrackEditorViewModel), new PropertyMetadata(Visibility.Hidden));

        public static readonly DependencyProperty IsEnabledGlobalMuteButtonProperty =
            DependencyProperty.Register("IsEnabledGlobalMuteButton", typeof(bool), typeof(TrackEditorViewModel), new PropertyMetadata(false, (d, e) =>
            {
                MainWindow mw = Application.Current?.MainWindow as MainWindow;
                if (mw is null) { return; }
                if (mw.xTrackEditorDiv?.xRulerHeaderView is not { } xRulerHeaderView) { return; }
                // Enabling the global mute button collapses its disable layer in the ruler header
                // and disabling it shows the layer again; the callback reads the main window
                // directly, so it does nothing until the window and its track editor exist.
                xRulerHeaderView.xGlobalMuteButtonDisableLayer.Visibility = (bool)e.NewValue ? Visibility.Collapsed : Visibility.Visible;
            }));

        /// <summary>
        /// Counterpart of the mute button handling for the global solo button's disable layer.
        /// </summary>
        public static readonly DependencyProperty IsEnabledGlobalSoloButtonProperty =
            DependencyProperty.Register("IsEnabledGlobalSoloButton", typeof(bool), typeof(TrackEditorViewModel), new PropertyMetadata(false, (d, e) =>
            {
                MainWindow mw = Application.Current?.MainWindow as MainWindow;
                if (mw is null) { return; }
                if (mw.xTrackEditorDiv?.xRulerHeaderView is not { } xRulerHeaderView) { return; }
                xRulerHeaderView.xGlobalSoloButtonDisableLayer.Visibility = (bool)e.NewValue ? Visibility.Collapsed : Visibility.Visible;
            }));

        public TrackEditorViewModel()
        {
            VSTiVisibility = Visibility.Visible;
            // The chained assignment runs right to left: SliderHorizontalZoom is set first and its
            // callback computes the widths, then ViewDrawHorizontalZoom, whose callback recomputes
            // the canvas ratio against an equal drawn zoom, giving 1. Callbacks run only when the
            // stored value differs from the 0.0 default.
            InitialHorizontalZoom = ViewDrawHorizontalZoom = SliderHorizontalZoom = UserSettings.Instance.TrackHorizontalZoom;
            // Vertical zoom is set up the same way; ViewDrawVerticalZoom's callback then leaves
            // ViewCanvasVerticalZoom as slider over drawn, which is 1 for equal values.
            InitialVerticalZoom = ViewDrawVerticalZoom = SliderVerticalZoom = UserSettings.Instance.TrackVerticalZoom;
            // The horizontal minimum starts at the design minimum;
            // OptimizeHorizontalZoomIndexMinimum may later replace it with a value no higher than
            // this one.
            HorizontalZoomMinimum = UI.Track.minHorizontalZoomRange;
            HorizontalZoomMaximum = UI.Track.maxHorizontalZoomRange;
            VerticalZoomMinimum = UI.Track.minVerticalZoomRange;
            VerticalZoomMaximum = UI.Track.maxVerticalZoomRange;
        }

        /// <summary>
        /// Stores the main view model's UpdateViewModel callback and subscribes to its
        /// UpdateViewModelEvent; a null argument changes nothing. Each call adds one more
        /// subscription.
        /// </summary>
        public void ConnectUpdateViewModel(MainViewModel mainvm)
        {
            if (mainvm is null) { return; }
            UpdateViewModel = mainvm.UpdateViewModel;
            mainvm.UpdateViewModelEvent += UpdateViewModelChanged;
        }

        /// <summary>
        /// Routes each main view model notification: some kinds hook event sources (level meter,
        /// update observer, renderer observer), most are turned into the matching
        /// UpdateViewTypeFlag on UpdateViewEvent, and kinds not listed are ignored.
        /// </summary>
        private void UpdateViewModelChanged(UpdateViewModelKind kind, object addition = null)
        {
            switch (kind)
            {
                case UpdateViewModelKind.InitializeViewModel:
                    {
                        MainWindow?.AddRefreshLevelMeterEventHandler(OnRefreshLevelMeter);
                    }
                    break;

                case UpdateViewModelKind.UpdateObserverChanged:
                    {
                        // Each UpdateObserverChanged notification attaches the handler to the
                        // sequence's current update observer; the renderer case below does the
                        // same for the observer's four events.
                        if (Sequence?.UpdateObserver is { } updateObserver)
                        {
                            updateObserver.Notified += OnUpdateObserverNotified;
                        }
                    }
                    break;

                case UpdateViewModelKind.RendererObserverChanged:
                    {
                        if (Sequence?.RendererObserver is { } rendererObserver)
                        {
                            rendererObserver.Started += OnRendererStarted;
                            rendererObserver.Progressed += OnRendererProgressed;
                            rendererObserver.Completed += OnRendererCompleted;
                            rendererObserver.Canceled += OnRendererCanceled;
                        }
                    }
                    break;

                case UpdateViewModelKind.SequenceChanged:
                    {
                        if (VSMSequence is not null)
                        {
                            // On a new sequence the repeat flag and the show-track flags are
                            // copied from it, the show flags as the inverse of its folded flags,
                            // before the views are told; the remembered track index then goes back
                            // to 0.
                            IsRepeatPlayback = VSMSequence.IsLoopOn;
                            IsShowTimeSigTrack = !VSMSequence.IsTimeSigTrackFolded;
                            IsShowTempoTrack = !VSMSequence.IsTempoTrackFolded;
                            IsShowMasterTrack = !VSMSequence.IsMasterVolumeTrackFolded;
                        }
                        UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.SequenceChanged);
                        LastSelectedTrackIndex = 0;
                    }
                    break;

                case UpdateViewModelKind.RepeatMarkerChanged:
                    {
                        UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.RepeatMarkerChanged);
                    }
                    break;

                case UpdateViewModelKind.TimeSigsChanged:
                    {
                        UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.TimeSigSectionInfosChanged);
                    }
                    break;

                case UpdateViewModelKind.ActivePartChanged:
                    {
                        if (addition is WIVSMPart part)
                        {
                            // Views are redrawn only when the newly active part is a MIDI part and
                            // an active MIDI part is present; activating an audio part raises
                            // nothing here.
                            if (part.Type == VSMPartType.Midi && ActiveMidiPart is not null)
                            {
                                UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.ActivePartChanged);
                            }
                        }
                    }
                    break;

                case UpdateViewModelKind.TrackVolumeSelectionChanged:
                    {
                        UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.TrackVolumeSelectionChanged);
                    }
                    break;

                case UpdateViewModelKind.TrackPanpotSelectionChanged:
                    {
                        UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.PanpotSelectionChanged);
                    }
                    break;

                case UpdateViewModelKind.PartSelectionChanged:
                    {
                        UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.PartSelectionChanged);
                    }
                    break;

                case UpdateViewModelKind.MeasureOffsetChanged:
                    {
                        UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.MeasureOffsetChanged);
                    }
                    break;

                case UpdateViewModelKind.PartNameChanged:
                    {
                        UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.PartNameChanged);
                    }
                    break;

                case UpdateViewModelKind.EditedTrackControl:
                    {
                        // EditedTrackControl carries the observer notification as addition; any
                        // other object arrives as null through the as cast.
                        UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.ModelChanged, addition as UpdateObserverNotifyEventArgs);
                    }
                    break;

                case UpdateViewModelKind.ARAConnectionChanged:
                    {
                        UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.ARAConnectionChanged);
                    }
                    break;
            }
        }

        /// <summary>
        /// Runs on each level meter refresh from the main window and stores the mixer output level
        /// for binding; skipped while App.AudioPlayer is null.
        /// </summary>
        private void OnRefreshLevelMeter()
        {
            if (App.AudioPlayer is null) { return; }
            LevelMeterValue = AudioPlayer.GetMixerOutputLevel();
        }

        /// <summary>
        /// Adjusts the active part and track for removals and moves first, then passes every
        /// notification on to the views as ModelChanged, whatever its type.
        /// </summary>
        private void OnUpdateObserverNotified(UpdateObserverNotifyEventArgs e)
        {
            if (Sequence is not { } seq) { return; }
            switch (e.NotifyType)
            {
                case VSMNotifyType.DidRemove:
                    {
                        foreach (var item in e.Objects)
                        {
                            // For removals, a removed object equal to the active part clears the
                            // active part, and one equal to the active track clears both active
                            // part and track; the loop stops at the first match.
                            if (e.ObjectsType == typeof(WIVSMMidiPart))
                            {
                                if ((item as WIVSMMidiPart)?.Equals(ActiveMidiPart) == true)
                                {
                                    seq.ActivePart = null;
                                    break;
                                }
                            }
                            else if (e.ObjectsType == typeof(WIVSMAudioPart))
                            {
                                if ((item as WIVSMAudioPart)?.Equals(ActiveAudioPart) == true)
                                {
                                    seq.ActivePart = null;
                                    break;
                                }
                            }
                            else if (e.ObjectsType == typeof(WIVSMMidiTrack))
                            {
                                if ((item as WIVSMMidiTrack)?.Equals(ActiveTrack) == true)
                                {
                                    seq.ClearActivePartAndTrack();
                                    break;
                                }
                            }
                            else if (e.ObjectsType == typeof(WIVSMAudioTrack))
                            {
                                if ((item as WIVSMAudioTrack)?.Equals(ActiveTrack) == true)
                                {
                                    seq.ClearActivePartAndTrack();
                                    break;
                                }
                            }
                        }

                        if (VSMSequence is not null)
                        {
                            if (e.ObjectsType == typeof(WIVSMMidiTrack) || e.ObjectsType == typeof(WIVSMAudioTrack))
                            {
                                var count = VSMSequence.NumTrack;
                                if (LastSelectedTrackIndex >= count)
                                {
                                    // After tracks are removed, LastSelectedTrackIndex is pulled
                                    // inside the new range: with 3 tracks left an index of 5
                                    // becomes 2, and with none left it becomes 0.
                                    LastSelectedTrackIndex = 0 < count ? count - 1 : 0;
                                }
                            }
                        }
                    }
                    break;

                case VSMNotifyType.DidUpdatePos:
                    // A moved part that is still the active part but whose parent is no longer the
                    // active track has been moved to another track; making it active again brings
                    // the active track along. A part with a null parent is not matched, since
                    // null?.Equals gives null, not false.
                    var currPart = e.Objects.OfType<WIVSMPart>().Where(x => x.Equals(seq.ActivePart)).Where(x => x.Parent?.Equals(seq.ActiveTrack) == false).FirstOrDefault();
                    if (currPart is not null)
                    {
                        WIVSMPart part = currPart;
                        seq.SetActivePartAndTrack(part);
                    }
                    break;
            }

            UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.ModelChanged, e);
        }

        private void OnRendererStarted(object sender, RendererObserverStartEventArgs args)
        {
            RendererStarted?.Invoke(sender, args);
        }

        private void OnRendererProgressed(object sender, RendererObserverProgressEventArgs args)
        {
            RendererProgressed?.Invoke(sender, args);
        }

        private void OnRendererCompleted(object sender, RendererObserverCompleteEventArgs args)
        {
            RendererCompleted?.Invoke(sender, args);
        }

        private void OnRendererCanceled(object sender, RendererObserverCancelEventArgs args)
        {

        }

        #region IQuarterViewPositionConverter interface Methods

        /// <summary>
        /// Maps pixel x to a tick: whole beats (named measure) times resolution, plus the leftover
        /// pixels scaled to ticks, both truncated. With BeatWidth 6 and x 15, measure is 2 and the
        /// remaining 3 pixels give resolution / 2 ticks, so the raw tick is 2.5 times resolution. A
        /// negative result is clamped to tick 0 before quantizing.
        /// </summary>
        public VSMAbsTick CalcViewPositionToTick(double x, QuantizeStrategy strategy)
        {
            int measure = (int)(x / BeatWidth);
            int x_frac = (int)((x - measure * BeatWidth) * Design.Sequence.resolution / BeatWidth);

            var absTick = (VSMAbsTick)(long)(measure * Design.Sequence.resolution + x_frac);

            absTick = VSMAbsTick.Max(absTick, VSMAbsTick.Zero);

            return GetQuantizedTick(absTick, strategy);
        }

        /// <summary>
        /// Inverse of CalcViewPositionToTick without quantizing; no left margin is added, so tick 0
        /// maps to pixel 0.
        /// </summary>
        public double CalcTickToViewPosition(VSMAbsTick absTick)
        {
            return absTick.Value * WidthPerTick;
        }

        public double CalcTickDurationToViewWidth(long tickDuration)
        {
            return tickDuration * WidthPerTick;
        }

        /// <summary>
        /// Position in beats as a fraction, e.g. 15 pixels at BeatWidth 6 gives 2.5.
        /// </summary>
        public double GetQuarterFromViewPosition(double x)
        {
            return x / BeatWidth;
        }

        /// <summary>
        /// Snaps x to the grid by converting it to a quantized tick and back to pixels with the
        /// same widths.
        /// </summary>
        public double CalcQuantizedViewPosition(double x, QuantizeStrategy strategy)
        {
            var absTick = CalcViewPositionToTick(x, strategy);
            return CalcTickToViewPosition(absTick);
        }

        #endregion

        public VSMAbsTick GetQuantizedTick(VSMAbsTick absTick, QuantizeStrategy strategy)
        {
            var sequence = VSMSequence;
            // Without a sequence the tick comes back unquantized; otherwise the sequence applies
            // the strategy with the current Quantize setting.
            if (sequence is null) { return absTick; }
            return sequence.GetQuantizedTick(absTick, strategy, Quantize);
        }

        /// <summary>
        /// Shortest length for a part being drawn from mouseDownPosition: the distance up to the
        /// next grid tick. When the press is already on a grid tick that distance is 0, so one full
        /// quantize step is used instead.
        /// </summary>
        public VSMRelTick GetMinCreatingPartDuration(VSMAbsTick mouseDownPosition, QuantizeTypeEnum quantize)
        {
            var sequence = VSMSequence;
            if (sequence is null) { return VSMRelTick.Zero; }

            var minPartDuration = sequence.GetQuantizedTick(mouseDownPosition, QuantizeStrategy.Up, quantize) - mouseDownPosition;
            if (minPartDuration == 0)
            {
                minPartDuration = (VSMRelTick)(long)MainViewModel.GetTickPerQuantize(quantize);
            }

            return minPartDuration;
        }

        public (VSMAbsTick left, VSMAbsTick right) GetCreatingPartRange(VSMAbsTick mouseDownPosition, double x, VSMRelTick minPartDuration)
        {
            var curAbsTick = this.CalcViewPositionToTick(x, QuantizeStrategy.Nearest);
            // The part runs from the press to the nearest grid tick under the pointer and is never
            // shorter than minPartTick, so dragging left of the press still gives minPartTick;
            // with quantize on it is also at least minPartDuration.
            var partDuration = VSMAbsTick.Max(mouseDownPosition + (long)Design.Sequence.minPartTick, VSMAbsTick.Max(mouseDownPosition, curAbsTick)) - mouseDownPosition;

            if (Quantize != QuantizeTypeEnum.Off)
            {
                partDuration = VSMRelTick.Max(minPartDuration, partDuration);
            }

            return (mouseDownPosition, mouseDownPosition + partDuration);
        }

        public int RoundTempoValue(int value)
        {
            // Rounds to the nearest multiple of 100 with halves away from zero: 12050 becomes
            // 12100, 12049 becomes 12000 and -150 becomes -200.
            return (int)(Math.Round((double)value / 100, MidpointRounding.AwayFromZero) * 100);
        }

        /// <summary>
        /// Forwards to the main view model's UpdateViewModel callback; nothing happens when either
        /// is missing.
        /// </summary>
        public void DoUpdateViewModel(UpdateViewModelKind kind, object addition = null)
        {
            MainVM?.UpdateViewModel?.Invoke(kind, addition);
        }

        /// <summary>
        /// Lets other classes raise UpdateViewEvent, as the TempoMode callback does for the tempo
        /// selection change.
        /// </summary>
        public void DoUpdateView(object sender, UpdateViewTypeFlag typeFlags, UpdateObserverNotifyEventArgs observer = null, object addition = null)
        {
            UpdateViewEvent?.Invoke(sender, typeFlags, observer, addition);
        }

        /// <summary>
        /// Clamps a height into the range a track allows, so a value below MinTrackHeight returns
        /// MinTrackHeight and one above MaxTrackHeight returns MaxTrackHeight.
        /// </summary>
        public static double NormalizeTrackHeight(double laneHeight)
        {
            return Math.Clamp(laneHeight, WIVSMTrack.MinTrackHeight, WIVSMTrack.MaxTrackHeight);
        }

        /// <summary>
        /// Default name (and, below, color) for a new track by type; any other type gives null,
        /// which AddTrackByIndex reports as InitializeError.
        /// </summary>
        private static string GetDefaultTrackName(VSMTrackType trackType)
        {
            switch (trackType)
            {
                case VSMTrackType.MidiAi:
                    return UI.Track.defaultMidiAiTrackName;
                case VSMTrackType.Midi:
                    return UI.Track.defaultMidiTrackName;
                case VSMTrackType.Audio:
                    return UI.Track.defaultAudioTrackName;
            }

            return null;
        }

        private static int? GetDefaultTrackColor(VSMTrackType trackType)
        {
            switch (trackType)
            {
                case VSMTrackType.MidiAi:
                    return UserSettings.Instance.VocaloidAiTrackColor;
                case VSMTrackType.Midi:
                    return UserSettings.Instance.VocaloidTrackColor;
                case VSMTrackType.Audio:
                    return UserSettings.Instance.AudioTrackColor;
            }

            return null;
        }

        /// <summary>
        /// Adds one track at the sequence's insert index for isAddLast; with no sequence, or when
        /// no index can be found, InitializeError comes back and nothing is added.
        /// </summary>
        public (WIVSMTrack vsmTrack, AddTrackResult result) AddTrack(VSMTrackType trackType, bool isAddLast)
        {
            if (VSMSequence is null || !VSMSequence.GetTrackInsertIndex(isAddLast, out ulong trackIndex)) { return (null, AddTrackResult.InitializeError); }
            return AddTrackByIndex(trackType, trackIndex);
        }

        /// <summary>
        /// Both defaults must exist and the name must not be empty, otherwise the result is
        /// InitializeError and the sequence is untouched.
        /// </summary>
        private (WIVSMTrack, AddTrackResult) AddTrackByIndex(VSMTrackType trackType, ulong trackIndex)
        {
            if (VSMSequence is not { } sequence) { return (null, AddTrackResult.InitializeError); }
            if (GetDefaultTrackName(trackType) is not { } defaultTrackName || string.IsNullOrEmpty(defaultTrackName)) { return (null, AddTrackResult.InitializeError); }
            if (GetDefaultTrackColor(trackType) is not { } color) { return (null, AddTrackResult.InitializeError); }

            // When App.Yvs equals YVS.E9413638C757, MIDI and MIDI AI tracks share the
            // MaxNumMidiTrack cap and every other type counts against MaxNumAudioTrack; at the cap
            // LiteLimit is returned before the sequence changes.
            if (App.Yvs == YVS.E9413638C757)
            {
                if (trackType == VSMTrackType.Midi || trackType == VSMTrackType.MidiAi)
                {
                    if (MainViewModel.MaxNumMidiTrack <= sequence.NumMidiTrack)
                    {
                        return (null, AddTrackResult.LiteLimit);
                    }
                }
                else
                {
                    if (MainViewModel.MaxNumAudioTrack <= sequence.NumAudioTrack)
                    {
                        return (null, AddTrackResult.LiteLimit);
                    }
                }
            }

            // A null result from InsertTrackEx is reported as FailedToAddTrack; otherwise the new
            // track gets the type's default color.
            var track = sequence.InsertTrackEx(trackIndex, trackType, defaultTrackName ?? "");
            if (track is null) { return (null, AddTrackResult.FailedToAddTrack); }
            track.Color = color;

            return (track, AddTrackResult.NoError);
        }

        /// <summary>
        /// Runs the private AddMultiTrack inside a selection notifier and a transaction whose
        /// Result records its outcome; when isNew is false the views are also told that track
        /// selection changed.
        /// </summary>
        public void AddMultiTrack(bool isNew, MultiTrackAdditionParam param)
        {
            if (VSMSequence is not { } vsmSequence || Sequence is not { } sequence || param is null) { return; }
            using (new SelectionNotifier(sequence))
            {
                using (Transaction transaction = new Transaction(vsmSequence))
                {
                    transaction.Result = AddMultiTrack(param);
                    if (!isNew)
                    {
                        UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.TrackSelectionChanged);
                    }
                }
            }
        }

        /// <summary>
        /// Appends the 1-based number and trims the base name one character at a time from its end
        /// until the whole fits maxTrackNameLength; index 2 of "Vocal" gives "Vocal 3". The number
        /// itself is never shortened.
        /// </summary>
        private static string GetTrackNameWithNumber(string trackName, ulong trackIndex)
        {
            string name = $"{trackName} {trackIndex + 1}";
            while (name.Length > Design.Sequence.maxTrackNameLength)
            {
                trackName = trackName[..^1];
                name = $"{trackName} {trackIndex + 1}";
            }
            return name;
        }

        /// <summary>
        /// Adds param.TrackCount tracks of one type at consecutive indexes from the default insert
        /// index, naming each and giving it an effect block. The first failure returns false at
        /// once, some after showing an error and some without a message.
        /// </summary>
        private bool AddMultiTrack(MultiTrackAdditionParam param)
        {
            if (App.DatabaseManager is not { } dbManager) { return false; }
            if (VSMSequence is not { } vsmSequence || Sequence is not { } sequence) { return false; }

            // The parameter normalizes its own track name first; a false result stops before
            // anything is added.
            var normalized = param.NormalizeTrackName();
            if (!normalized) { return false; }

            if (!vsmSequence.GetTrackInsertIndex(false, out ulong trackIndex)) {
                MessageBoxDeliverer.GeneralError(Ralleria.VOCALOID.Properties.Resources.MsgBox_Add_Track_Error);
                return false;
            }

            WIVSMTrack firstDuplTrack = null;

            if (param.TrackType == VSMTrackType.Audio)
            {
                for (ulong loopTrackIndex = 0; loopTrackIndex < param.TrackCount; loopTrackIndex++)
                {
                    (var track, var addResult) = AddTrackByIndex(param.TrackType, trackIndex + loopTrackIndex);
                    if (track is not WIVSMAudioTrack audioTrack || addResult != AddTrackResult.NoError)
                    {
                        if (addResult != AddTrackResult.LiteLimit)
                        {
                            MessageBoxDeliverer.GeneralError(Ralleria.VOCALOID.Properties.Resources.MsgBox_Add_Track_Error);
                        }
                        else
                        {
                            MessageBoxDeliverer.GeneralWarning(Ralleria.VOCALOID.Properties.Resources.MsgBox_TrackCouldNotBeAdded);
                        }
                        return false;
                    }

                    // A single track takes the name as given, null becoming empty; several are
                    // numbered from 1 through GetTrackNameWithNumber, e.g. "Vocal 1" and "Vocal
                    // 2".
                    audioTrack.Name = param.TrackCount is 1 ? param.TrackName ?? "" : GetTrackNameWithNumber(param.TrackName, loopTrackIndex);
                    if (App.EffectEngine?.AddEffectBlockIfNoExist(audioTrack) is null)
                    {
                        MessageBoxDeliverer.GeneralError(Ralleria.VOCALOID.Properties.Resources.MsgBox_Add_Track_Error);
                        return false;
                    }

                    // Remembers the first track created; only the MIDI branch uses it to change
                    // the selection.
                    firstDuplTrack ??= audioTrack;
                }
            }
            else
            {
                // The chosen voice bank must exist in the database with the engine type matching
                // the track, Dnn for MIDI AI and Dse for plain MIDI; otherwise false is returned
                // with nothing added.
                if (param.VoiceBank is not { } voiceBank) { return false; }
                if (param.TrackType == VSMTrackType.MidiAi)
                {
                    if (dbManager.GetVoiceBankByCompID(voiceBank.CompID, VDMVoiceBankType.Dnn) is null) { return false; }
                }
                else
                {
                    if (dbManager.GetVoiceBankByCompID(voiceBank.CompID, VDMVoiceBankType.Dse) is null) { return false; }
                }

                for (ulong loopTrackIndex = 0; loopTrackIndex < param.TrackCount; loopTrackIndex++)
                {
                    WIVSMTrack track;
                    AddTrackResult addResult;
                    (track, addResult) = AddTrackByIndex(param.TrackType, trackIndex + loopTrackIndex);
                    if (track is not WIVSMMidiTrack midiTrack || addResult != AddTrackResult.NoError)
                    {
                        if (addResult != AddTrackResult.LiteLimit)
                        {
                            MessageBoxDeliverer.GeneralError(Ralleria.VOCALOID.Properties.Resources.MsgBox_Add_Track_Error);
                        }
                        else
                        {
                            MessageBoxDeliverer.GeneralWarning(Ralleria.VOCALOID.Properties.Resources.MsgBox_TrackCouldNotBeAdded);
                        }
                        return false;
                    }

                    midiTrack.Name = param.TrackCount is 1 ? param.TrackName ?? "" : GetTrackNameWithNumber(param.TrackName, loopTrackIndex);
                    if (App.EffectEngine?.AddEffectBlockIfNoExist(midiTrack) is null)
                    {
                        MessageBoxDeliverer.GeneralError(Ralleria.VOCALOID.Properties.Resources.MsgBox_Add_Track_Error);
                        return false;
                    }

                    if (param.PartDuration > 0)
                    {
                        // With a positive PartDuration, counted in bars, each new track gets one
                        // part from tick 0 lasting that many bars, converted through the
                        // sequence's bar-to-tick mapping.
                        var duration = vsmSequence.GetTickFromBar((int)param.PartDuration);
                        var part = midiTrack.InsertPart(VSMAbsTick.Zero, new VSMRelTick(duration.Value), string.Empty);
                        if (part is null || part.EffectManager is not { } effectManager)
                        {
                            MessageBoxDeliverer.GeneralError(Ralleria.VOCALOID.Properties.Resources.MsgBox_Add_MidiPart_Error);
                            return false;
                        }

                        // A part holds both an AI and a regular voice bank ID: the chosen bank
                        // fills the one matching the track type, and the other comes from the
                        // previous part on the track or, for the first part, from the database
                        // default, empty when there is none.
                        if (param.TrackType == VSMTrackType.MidiAi)
                        {
                            if (!part.SetAiVoiceBankID(voiceBank.CompID ?? string.Empty))
                            {
                                MessageBoxDeliverer.GeneralError(Ralleria.VOCALOID.Properties.Resources.MsgBox_Add_MidiPart_Error);
                                return false;
                            }
                            if (!part.SetVoiceBankID(part.Prev is null ? (dbManager.DefaultVoiceBank?.CompID ?? string.Empty) : part.Prev.VoiceBankID))
                            {
                                MessageBoxDeliverer.GeneralError(Ralleria.VOCALOID.Properties.Resources.MsgBox_Add_MidiPart_Error);
                                return false;
                            }
                        }
                        else
                        {
                            if (!part.SetAiVoiceBankID(part.Prev is null ? (dbManager.DefaultAiVoiceBank?.CompID ?? string.Empty) : part.Prev.AiVoiceBankID))
                            {
                                MessageBoxDeliverer.GeneralError(Ralleria.VOCALOID.Properties.Resources.MsgBox_Add_MidiPart_Error);
                                return false;
                            }
                            if (!part.SetVoiceBankID(voiceBank.CompID ?? string.Empty))
                            {
                                MessageBoxDeliverer.GeneralError(Ralleria.VOCALOID.Properties.Resources.MsgBox_Add_MidiPart_Error);
                                return false;
                            }
                        }

                        // The voice's default style, when there is one, sets the part's style name
                        // and preset ID, and its default style effects are inserted; an exception
                        // there makes the method return false without a message.
                        var styleInfo = effectManager.GetVoiceDefaultStyle(voiceBank);
                        if (styleInfo is not null)
                        {
                            part.SetStyleName(styleInfo.Name);
                            part.SetStylePresetID(styleInfo.Id);
                        }

                        try
                        {
                            effectManager.InsertVoiceDefaultStyleEffects(voiceBank);
                        }
                        catch
                        {
                            return false;
                        }

                        // The new part needs its own effect block as well; failing that returns
                        // false without a message.
                        if (App.EffectEngine?.AddEffectBlockIfNoExist(part) is null)
                        {
                            return false;
                        }
                    }

                    firstDuplTrack ??= midiTrack;
                }

                // After all MIDI tracks are made, the track selection is replaced by just the
                // first new one.
                if (firstDuplTrack is not null)
                {
                    sequence.SelectAllTracks(false);
                    sequence.SelectTrack(firstDuplTrack, true);
                }
            }
            return true;
        }

        /// <summary>
        /// Adds one track of the given type at the default insert index and makes it the only
        /// selected track. LiteLimit warns and returns before the views are notified; any other
        /// failure leaves Result false and shows a message.
        /// </summary>
        public void ExecuteAddTrack(VSMTrackType type)
        {
            if (Sequence is not { } sequence || VSMSequence is not { } vsmSequence) { return; }

            using (new SelectionNotifier(sequence))
            {
                using (Transaction transaction = new Transaction(vsmSequence))
                {
                    (WIVSMTrack track, var addResult) = AddTrack(type, false);
                    if (addResult == AddTrackResult.LiteLimit)
                    {
                        MessageBoxDeliverer.GeneralWarning(Ralleria.VOCALOID.Properties.Resources.MsgBox_TrackCouldNotBeAdded);
                        transaction.Result = false;
                        return;
                    }
                    transaction.Result = track is not null;
                    if (transaction.Result && track is not null)
                    {
                        sequence.SelectAllTracks(false);
                        sequence.SelectTrack(track, true);

                        if (type == VSMTrackType.Midi || type == VSMTrackType.MidiAi)
                        {
                            // トラックの録音状態を初期化。
                            if (track is WIVSMMidiTrack midiTrack)
                            {
                                // A new MIDI or MIDI AI track starts with MIDI recording disabled.
                                midiTrack.IsEnabledMidiRecording = false;
                            }
                        }

                        if (vsmSequence.IndexOf(track) is { } index)
                        {
                            LastSelectedTrackIndex = index;
                        }
                    }
                    else
                    {
                        // If the sequence reports MaxNumTrack the user gets the capacity warning;
                        // any other failure gets an error text chosen by track type, empty for any
                        // other type.
                        if (vsmSequence.LastError == VSMResult.MaxNumTrack)
                        {
                            MessageBoxDeliverer.GeneralWarning(Ralleria.VOCALOID.Properties.Resources.MsgBox_TrackCouldNotBeAdded);
                        }
                        else
                        {
                            var message = string.Empty;
                            switch (type)
                            {
                                case VSMTrackType.MidiAi:
                                    message = Ralleria.VOCALOID.Properties.Resources.MsgBox_Add_MidiAiTrack_Error;
                                    break;
                                case VSMTrackType.Midi:
                                    message = Ralleria.VOCALOID.Properties.Resources.MsgBox_Add_MidiTrack_Error;
                                    break;
                                case VSMTrackType.Audio:
                                    message = Ralleria.VOCALOID.Properties.Resources.MsgBox_Add_AudioTrack_Error;
                                    break;
                            }
                            MessageBoxDeliverer.GeneralError(message);
                        }
                    }
                }

                // The views are told of the selection change even after a failed add, as long as a
                // sequence is still present.
                if (VSMSequence is not null)
                {
                    UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.TrackSelectionChanged);
                }
            }
        }

        /// <summary>
        /// The dialog gets the remaining capacities from the current counts, e.g. a maximum of 16
        /// with 10 tracks gives MaxAddTrackCount 6, uses this view model as its data context and
        /// AddMultiTrack to add the tracks; ShowDialog blocks until it closes.
        /// </summary>
        public void ShowAddTrackDialog()
        {
            if (VSMSequence is not { } vsmSequence) { return; }

            var numTrack = vsmSequence.NumTrack;
            var maxNumTrack = vsmSequence.MaxNumTrack;

            var dlg = new AddTrackDlg
            {
                Owner = MainWindow,
                DataContext = this,
                MaxAddTrackCount = maxNumTrack - numTrack,
                MaxAddMidiTrackCount = MainViewModel.MaxNumMidiTrack - vsmSequence.NumMidiTrack,
                MaxAddAudioTrackCount = MainViewModel.MaxNumAudioTrack - vsmSequence.NumAudioTrack,
                AddMultiTrack = AddMultiTrack,
                NumMidiTrack = vsmSequence.NumMidiTrack,
                NumAudioTrack = vsmSequence.NumAudioTrack,
            };
            dlg.ShowDialog();
        }

        public void ExecuteDuplicateTrack()
        {
            if (Sequence is not { } sequence || VSMSequence is not { } vsmSequence) { return; }
            if (vsmSequence.SelectedTracks.Count <= 0) { return; }

            // Copies go into consecutive slots starting at the default insert index, so they keep
            // the order of the selected tracks.
            if (!vsmSequence.GetTrackInsertIndex(false, out ulong baseTrackIndex)) { return; }

            using (new SelectionNotifier(sequence))
            {
                List<WIVSMTrack> duplicatedTracks = [];

                using (Transaction transaction = new Transaction(VSMSequence))
                {
                    foreach (var (i, sourceTrack) in vsmSequence.SelectedTracks.Select((sourceTrack, i) => (i, sourceTrack)))
                    {
                        string expetedNewName;
                        var resultTrack = vsmSequence.DuplicateTrack(baseTrackIndex + (ulong)i, sourceTrack, out expetedNewName);

                        if (resultTrack is not null)
                        {
                            duplicatedTracks.Add(resultTrack);
                        }
                        else
                        {
                            // Hitting the track limit warns and stops the loop, keeping the copies
                            // made so far; any other failure shows an error, marks the transaction
                            // failed and returns without changing the selection or notifying the
                            // views.
                            if (vsmSequence.LastError == VSMResult.MaxNumTrack)
                            {
                                MessageBoxDeliverer.GeneralWarning(Ralleria.VOCALOID.Properties.Resources.MsgBox_TrackCouldNotBeAdded);
                                break;
                            }
                            else
                            {
                                MessageBoxDeliverer.GeneralError(Ralleria.VOCALOID.Properties.Resources.MsgBox_Duplicate_Error);
                                transaction.Result = false;
                                return;
                            }
                        }
                    }

                    // 複製が終わったら複製したトラックのみを選択状態にする
                    sequence.SelectAllTracks(false);
                    // Afterwards only the copies are selected, with MIDI recording off, every part
                    // in the sequence is deselected together with its notes and control
                    // parameters, and no part stays active.
                    foreach (var track in duplicatedTracks)
                    {
                        sequence.SelectTrack(track, true);
                        if (track is WIVSMMidiTrack midiTrack)
                        {
                            midiTrack.IsEnabledMidiRecording = false;
                        }
                    }

                    foreach (var allTrack in vsmSequence.Tracks)
                    {
                        foreach (var allPart in allTrack.Parts)
                        {
                            sequence.SelectPart(allPart, false);
                            if (allPart is WIVSMMidiPart midiPart)
                            {
                                this.MusicalEditorVM?.SelectAllNotesAndControlParameters(midiPart, false);    // 内部でUIの更新が行われる。
                            }
                        }
                    }

                    // 編集対象のパートもクリアする。
                    sequence.ClearActivePart();
                }

                // Both notifications go out after the transaction block has ended, and only while
                // a sequence is present.
                if (VSMSequence is not null)
                {
                    UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.TrackSelectionChanged);
                    UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.ActivePartChanged);
                }
            }
        }

        // posbarオブジェクト内部に配置されているtimesigを返す。無ければnullを返す。
        public WIVSMTimeSig GetTimeSigFromPosBar(int posbar)
        {
            // Linear search returning the first time signature placed exactly on bar posbar, or
            // null.
            if (VSMSequence is not { } vsmSequence) { return null; }

            foreach (var timeSig in vsmSequence.TimeSigs)
            {
                if (timeSig.PosBar == posbar)
                {
                    return timeSig;
                }
            }

            return null;
        }

        /// <summary>
        /// Opens an edit of the time signature on the bar holding the song position: the one
        /// already there, or a new one copying the signature in force before it or the sequence
        /// default. Nothing is written to the sequence here; the views get TimeSigBeginEdit with
        /// the EditableTimeSig.
        /// </summary>
        public void AddTimeSig()
        {
            if (MainVM is null || Sequence is null) { return; }
            if (VSMSequence is not { } vsmSequence) { return; }

            var absTick = MainVM.SongPosition;
            var bt = vsmSequence.GetBeatTimeFromTick(absTick);

            int posbar = bt.Bar;
            WIVSMTimeSig currTimeSig = null;
            // The scan relies on TimeSigs being ordered by bar, since it stops at the first
            // signature past posbar.
            foreach (var timeSig in vsmSequence.TimeSigs)
            {
                // 現在位置と同じposbarにtimesigがあった場合は編集。無ければ新規作成。
                if (posbar == timeSig.PosBar)
                {
                    currTimeSig = timeSig;
                }

                // 現在位置を超えたら探索を終了する
                if (posbar < timeSig.PosBar)
                {
                    break;
                }
            }

            EditableTimeSig editTimeSig;
            if (currTimeSig is null)
            {
                // 現在位置が、timesigがない場所だった場合は、1小節前のtimesigをコピーして、新規作成する（1小節前になければ、シーケンスの初期値）。
                var prevTimeSig = MainVM.GetTimeSigBeforePosBar(posbar);
                editTimeSig = new EditableTimeSig { PosBar = posbar };
                if (prevTimeSig is not null)
                {
                    editTimeSig.Numer = prevTimeSig.Value.Numer;
                    editTimeSig.Denom = prevTimeSig.Value.Denom;
                }
                else
                {
                    editTimeSig.Numer = vsmSequence.DefaultTimeSigValue.Numer;
                    editTimeSig.Denom = vsmSequence.DefaultTimeSigValue.Denom;
                }
            }
            else
            {
                // 現在位置に、timesigがあった場合はそれを編集。
                editTimeSig = new EditableTimeSig(currTimeSig);
            }

            UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.TimeSigBeginEdit, null, editTimeSig);
        }

        /// <summary>
        /// Replaces the clipboard contents with the selected tracks; a failed push shows an error
        /// and empties the clipboard again so no partial copy remains.
        /// </summary>
        public void CopySelectedTracksOnHeaderView()
        {
            if(VSMSequence is null || Clipboard is null) { return; }
            Clipboard.ClearAll();
            if(!Clipboard.PushTracks(VSMSequence.SelectedTracks))
            {
                MessageBoxDeliverer.GeneralError(Ralleria.VOCALOID.Properties.Resources.MsgBox_Copy_Error);
                Clipboard.ClearAll();
            }
        }

        /// <summary>
        /// Copies the selected track view objects in the fixed order time signatures, tempos,
        /// master volumes, parts, track volumes, panpots; the first failed push shows an error and
        /// empties the clipboard. The track order is saved only after every push has succeeded, and
        /// PasteObjects relies on it.
        /// </summary>
        public void CopySelectedObjectsOnAllTrackViews()
        {
            void error()
            {
                MessageBoxDeliverer.GeneralError(Ralleria.VOCALOID.Properties.Resources.MsgBox_Copy_Error);
                Clipboard.ClearAll();
            }
            if(VSMSequence is null || Clipboard is null) { return; }
            Clipboard.ClearAll();
            if(!Clipboard.PushTimeSigs(VSMSequence.SelectedTimeSigs))
            {
                error();
                return;
            }

            if(!Clipboard.PushTempos(VSMSequence.SelectedTempos))
            {
                error();
                return;
            }

            if(!Clipboard.PushMasterVolumes(VSMSequence.SelectedMasterVolumes))
            {
                error();
                return;
            }

            if(!Clipboard.PushParts(VSMSequence.SelectedParts))
            {
                error();
                return;
            }

            if(!Clipboard.PushTrackVolumes(VSMSequence.SelectedTrackVolumes))
            {
                error();
                return;
            }

            if(!Clipboard.PushPanpots(VSMSequence.SelectedPanpots))
            {
                error();
                return;
            }

            Clipboard.SaveTrackOrderPasteObjects();
        }

        /// <summary>
        /// Pushes the selected tracks to the clipboard, then removes them one by one; the first
        /// failed removal stops the loop, shows the cut error and empties the clipboard.
        /// </summary>
        public void CutSelectedTracksOnHeaderView()
        {
            if(Sequence is not { } sequence || VSMSequence is not { } vsmSequence || Clipboard is null) { return; }
            Clipboard.ClearAll();
            using (new SelectionNotifier(sequence))
            {
                using (Transaction transaction = new Transaction(vsmSequence))
                {
                    transaction.Result = Clipboard.PushTracks(vsmSequence.SelectedTracks);
                    if(transaction.Result)
                    {
                        foreach (var track in vsmSequence.SelectedTracks)
                        {
                            // The active part and track are cleared first whenever a track being
                            // cut contains the active MIDI part.
                            if (ActiveMidiPart is not null && track.HasPart(ActiveMidiPart)) { ClearActivePartAndTrack(); }
                            transaction.Result = RemoveTrack(track);
                            if (!transaction.Result) { break; }
                        }
                    }
                    if(!transaction.Result)
                    {
                        MessageBoxDeliverer.GeneralError(Ralleria.VOCALOID.Properties.Resources.MsgBox_Cut_Error);
                        Clipboard.ClearAll();
                    }
                }
            }
        }

        /// <summary>
        /// Same pushes and track-order save as CopySelectedObjectsOnAllTrackViews, all inside one
        /// transaction, then removal of the same six kinds of selection in the same order; any
        /// failure shows the cut error, empties the clipboard and leaves Result false.
        /// </summary>
        public void CutSelectedObjectsOnAllTrackViews()
        {
            void error()
            {
                MessageBoxDeliverer.GeneralError(Ralleria.VOCALOID.Properties.Resources.MsgBox_Cut_Error);
                Clipboard.ClearAll();
            }
            if(Sequence is not { } sequence || VSMSequence is not { } vsmSequence || Clipboard is null) { return; }
            Clipboard.ClearAll();
            using(new SelectionNotifier(sequence))
            {
                using (Transaction transaction = new Transaction(vsmSequence))
                {
                    transaction.Result = Clipboard.PushTimeSigs(vsmSequence.SelectedTimeSigs);
                    if(!transaction.Result)
                    {
                        error();
                        return;
                    }

                    transaction.Result = Clipboard.PushTempos(vsmSequence.SelectedTempos);
                    if(!transaction.Result)
                    {
                        error();
                        return;
                    }

                    transaction.Result = Clipboard.PushMasterVolumes(vsmSequence.SelectedMasterVolumes);
                    if(!transaction.Result)
                    {
                        error();
                        return;
                    }

                    transaction.Result = Clipboard.PushParts(vsmSequence.SelectedParts);
                    if (!transaction.Result)
                    {
                        error();
                        return;
                    }

                    transaction.Result = Clipboard.PushTrackVolumes(vsmSequence.SelectedTrackVolumes);
                    if (!transaction.Result)
                    {
                        error();
                        return;
                    }

                    transaction.Result = Clipboard.PushPanpots(vsmSequence.SelectedPanpots);
                    if (!transaction.Result)
                    {
                        error();
                        return;
                    }

                    Clipboard.SaveTrackOrderPasteObjects();

                    // Removal begins only once every push and the track-order save have succeeded.
                    transaction.Result = vsmSequence.RemoveTimeSigsEx(vsmSequence.SelectedTimeSigs);
                    if (!transaction.Result)
                    {
                        error();
                        return;
                    }

                    transaction.Result = vsmSequence.RemoveTempos(vsmSequence.SelectedTempos);
                    if (!transaction.Result)
                    {
                        error();
                        return;
                    }

                    transaction.Result = vsmSequence.RemoveMasterVolumes(vsmSequence.SelectedMasterVolumes);
                    if (!transaction.Result)
                    {
                        error();
                        return;
                    }

                    transaction.Result = vsmSequence.RemoveParts(vsmSequence.SelectedParts);
                    if (!transaction.Result)
                    {
                        error();
                        return;
                    }

                    transaction.Result = vsmSequence.RemoveTrackVolumes(vsmSequence.SelectedTrackVolumes);
                    if (!transaction.Result)
                    {
                        error();
                        return;
                    }

                    transaction.Result = vsmSequence.RemovePanpots(vsmSequence.SelectedPanpots);
                    if (!transaction.Result)
                    {
                        error();
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Pastes the clipboard's tracks as new tracks at the default insert index, each one
        /// selected as it is created.
        /// </summary>
        public void PasteTracksOnHeaderView()
        {
            if (Clipboard is null || Clipboard.NumTrack == 0 || Sequence is not { } sequence || VSMSequence is not { } vsmSequence) { return; }

            // Refuses at once, before anything changes, when the sequence already holds its
            // maximum number of tracks.
            if (vsmSequence.NumTrack == vsmSequence.MaxNumTrack)
            {
                MessageBoxDeliverer.GeneralWarning(Ralleria.VOCALOID.Properties.Resources.MsgBox_TrackCouldNotBeAdded);
                return;
            }

            if (!vsmSequence.GetTrackInsertIndex(false, out ulong trackIndex)) { return; }

            bool isSkipped = false;
            using (new SelectionNotifier(sequence))
            {
                // The track selection is cleared outside the transaction, so only the pasted
                // tracks end up selected.
                sequence.SelectAllTracks(false);
                using (Transaction transaction = new Transaction(vsmSequence))
                {
                    for (ulong i = 0; i < Clipboard.NumTrack; i++)
                    {
                        var sourceTrack = Clipboard.GetTrack(i);
                        if (sourceTrack is null) { continue; }

                        // With App.Yvs equal to YVS.E9413638C757, a clipboard track whose kind can
                        // no longer be added is skipped instead of ending the paste; one warning
                        // is shown after the whole paste.
                        if (App.Yvs == YVS.E9413638C757)
                        {
                            bool isMidiTrack = sourceTrack.Type == VSMTrackType.Midi || sourceTrack.Type == VSMTrackType.MidiAi;
                            if (isMidiTrack && !vsmSequence.CanAddMidiTrack)
                            {
                                isSkipped = true;
                                continue;
                            }
                            if (sourceTrack.Type == VSMTrackType.Audio && !VSMSequence.CanAddAudioTrack)
                            {
                                isSkipped = true;
                                continue;
                            }
                        }

                        // Each copy goes into trackIndex, which then advances, so pasted tracks
                        // keep the clipboard order; the track limit ends the loop with a warning
                        // and keeps what was pasted, while any other failure marks the transaction
                        // failed and returns.
                        var newTrack = vsmSequence.DuplicateTrack(trackIndex, sourceTrack, out string _);
                        if (newTrack is null)
                        {
                            if (vsmSequence.LastError == VSMResult.MaxNumTrack)
                            {
                                MessageBoxDeliverer.GeneralWarning(Ralleria.VOCALOID.Properties.Resources.MsgBox_TrackCouldNotBeAdded);
                                break;
                            }

                            MessageBoxDeliverer.GeneralError(Ralleria.VOCALOID.Properties.Resources.MsgBox_Paste_Error);
                            transaction.Result = false;
                            return;
                        }

                        sequence.SelectTrack(newTrack, true);
                        if (newTrack.Type == VSMTrackType.Midi || newTrack.Type == VSMTrackType.MidiAi)
                        {
                            // The new MIDI or MIDI AI track is wrapped as a WIVSMMidiTrack to
                            // switch its MIDI recording off.
                            var midiTrack = new WIVSMMidiTrack(newTrack);
                            midiTrack.IsEnabledMidiRecording = false;
                        }
                        trackIndex++;
                    }
                }

                if (VSMSequence is not null)
                {
                    UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.TrackSelectionChanged);
                }
            }

            if (isSkipped)
            {
                MessageBoxDeliverer.GeneralWarning(Ralleria.VOCALOID.Properties.Resources.MsgBox_TrackCouldNotBeAdded);
            }
        }

        /// <summary>
        /// Pastes the clipboard at the song position, keeping the distances between the copied
        /// objects: time signatures, tempos (only while tempo may be edited) and master volumes go
        /// to the sequence; the parts, volumes and panpots of each copied track go, in the saved
        /// track order, to the first selected track and the ones below it. A copied track whose
        /// target is missing or of another track type is left out. The pasted objects become the
        /// selection.
        /// </summary>
        public void PasteObjects()
        {
            if (Clipboard is null || Sequence is not { } sequence || VSMSequence is not { } vsmSequence || MainVM is not { } mainVM) { return; }

            // The earliest position among all pushed objects, parts included, becomes the anchor,
            // and offset moves it to the song position: with the first copied object at tick 960
            // and the song position at 3840, everything is pasted 2880 ticks later, keeping the
            // gaps between objects.
            var firstPosition = VSMAbsTick.Min(Clipboard.GetFirstPositionPushedParts(), GetFirstPositionOfPushedObjects(vsmSequence));
            // long.MaxValue means nothing was pushed.
            if (firstPosition.Value == long.MaxValue) { return; }
            VSMRelTick offset = mainVM.SongPosition - firstPosition;

            // The copied objects per track and the target tracks are built before anything
            // changes; the two lists are paired by index below.
            var pasteObjects = CreatePasteObjects();
            var targetTracks = CreatePasteTargetTracks();

            using (new SelectionNotifier(sequence))
            {
                // Every track editor object is deselected first, so the pasted objects end up as
                // the whole selection.
                sequence.SelectAllTrackEditorEvents(false);
                using (Transaction transaction = new Transaction(vsmSequence))
                {
                    void error()
                    {
                        MessageBoxDeliverer.GeneralError(Ralleria.VOCALOID.Properties.Resources.MsgBox_Paste_Error);
                        transaction.Result = false;
                    }

                    for (ulong i = 0; i < Clipboard.NumTimeSig; i++)
                    {
                        if (Clipboard.GetTimeSig(i) is not { } timeSig) { continue; }
                        // A time signature is moved by ticks and then turned back into a bar: its
                        // bar start plus offset is converted with GetMostRecentBarFromTick.
                        int bar = vsmSequence.GetMostRecentBarFromTick(vsmSequence.GetTickFromBar(timeSig.PosBar) + offset);
                        if (vsmSequence.DuplicateTimeSig(bar, timeSig) is not { } newTimeSig) { error(); return; }
                        newTimeSig.IsSelected = true;
                    }

                    // Tempos are pasted only while CanEditTempo holds; otherwise the copied tempos
                    // are left out without a message.
                    if (CanEditTempo)
                    {
                        for (ulong i = 0; i < Clipboard.NumTempo; i++)
                        {
                            if (Clipboard.GetTempo(i) is not { } tempo) { continue; }
                            if (vsmSequence.DuplicateTempo(tempo.RelPosTick + offset, tempo) is not { } newTempo) { error(); return; }
                            newTempo.IsSelected = true;
                        }
                    }

                    for (ulong i = 0; i < Clipboard.NumMasterVolume; i++)
                    {
                        if (Clipboard.GetMasterVolume(i) is not { } masterVolume) { continue; }
                        if (vsmSequence.DuplicateMasterVolume(masterVolume.RelPosTick + offset, masterVolume) is not { } newMasterVolume) { error(); return; }
                        newMasterVolume.IsSelected = true;
                    }

                    // The i-th copied track pastes into the i-th target track; copies beyond the
                    // last target are dropped, and a pair whose track types differ is skipped
                    // whole.
                    for (int i = 0; i < pasteObjects.Count && i < targetTracks.Count; i++)
                    {
                        var pasteObject = pasteObjects[i];
                        var track = targetTracks[i];
                        if (track.Type != pasteObject.TrackType) { continue; }

                        foreach (var part in pasteObject.Parts)
                        {
                            // Audio parts go through GetAudioPartPosition so a trimmed part keeps
                            // its lead-in in time; other parts move by offset. The first failed
                            // duplicate shows the paste error and returns.
                            var absTick = part is WIVSMAudioPart audioPart ? GetAudioPartPosition(audioPart, offset) : part.AbsPosTick + offset;
                            if (track.DuplicatePart(absTick, part) is not { } newPart) { error(); return; }
                            sequence.SelectPart(newPart, true);
                        }
                        foreach (var volume in pasteObject.Volumes)
                        {
                            if (track.DuplicateVolume(volume.RelPosTick + offset, volume) is not { } newVolume) { error(); return; }
                            newVolume.IsSelected = true;
                        }
                        foreach (var panpot in pasteObject.Panpots)
                        {
                            if (track.DuplicatePanpot(panpot.RelPosTick + offset, panpot) is not { } newPanpot) { error(); return; }
                            newPanpot.IsSelected = true;
                        }
                    }
                }
                // Both selection notifications go out after the transaction block, also when the
                // paste failed partway.
                UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.AllParameterSelectionChanged);
                UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.PartSelectionChanged);
            }
        }

        /// <summary>
        /// Turns the clipboard's saved track order into one bundle per copied track, in that order,
        /// with MIDI parts before audio parts in each Parts list and null entries dropped. A
        /// missing or empty saved order gives an empty list, so PasteObjects pastes no parts,
        /// volumes or panpots.
        /// </summary>
        private List<PasteObjectsToTrack> CreatePasteObjects()
        {
            if (Clipboard is null) { return []; }
            List<PasteObjectsToTrack> objectsPerTracks = new List<PasteObjectsToTrack>();
            var trackOrderPasteObjects = Clipboard.GetTrackOrderPasteObjects();
            if (trackOrderPasteObjects is null || !trackOrderPasteObjects.Any()) { return new List<PasteObjectsToTrack>(); }
            foreach (var trackOrderPasteObject in trackOrderPasteObjects)
            {
                var pasteObjectsToTrack = new PasteObjectsToTrack()
                {
                    Track = null,
                    TrackType = trackOrderPasteObject.TrackType
                };
                if (trackOrderPasteObject.NumMidiPart != 0)
                {
                    for (ulong i = 0; i < trackOrderPasteObject.NumMidiPart; i++)
                    {
                        var midiPart = trackOrderPasteObject.GetMidiPart(i);
                        if (midiPart is not null)
                        {
                            pasteObjectsToTrack.Parts.Add(midiPart);
                        }
                    }
                }
                if (trackOrderPasteObject.NumAudioPart != 0)
                {
                    for (ulong j = 0; j < trackOrderPasteObject.NumAudioPart; j++)
                    {
                        var audioPart = trackOrderPasteObject.GetAudioPart(j);
                        if (audioPart is not null)
                        {
                            pasteObjectsToTrack.Parts.Add(audioPart);
                        }
                    }
                }
                if (trackOrderPasteObject.NumTrackVolume != 0)
                {
                    for (ulong k = 0; k < trackOrderPasteObject.NumTrackVolume; k++)
                    {
                        var trackVolume = trackOrderPasteObject.GetTrackVolume(k);
                        if (trackVolume is not null)
                        {
                            pasteObjectsToTrack.Volumes.Add(trackVolume);
                        }
                    }
                }
                if (trackOrderPasteObject.NumPanpot != 0)
                {
                    for (ulong l = 0; l < trackOrderPasteObject.NumPanpot; l++)
                    {
                        var panpot = trackOrderPasteObject.GetPanpot(l);
                        if (panpot is not null)
                        {
                            pasteObjectsToTrack.Panpots.Add(panpot);
                        }
                    }
                }
                objectsPerTracks.Add(pasteObjectsToTrack);
            }
            return objectsPerTracks;
        }

        /// <summary>
        /// Target tracks are the first selected track and every track after it in sequence order,
        /// selected or not: with tracks A, B, C, D and C selected the result is C, D. With no
        /// selected track the list is empty.
        /// </summary>
        private List<WIVSMTrack> CreatePasteTargetTracks()
        {
            var sequenceTracks = VSMSequence?.Tracks;
            if (sequenceTracks is null || VSMSequence.SelectedTracks?.FirstOrDefault() is not { } firstSelectedTrack) { return new List<WIVSMTrack>(); }

            List<WIVSMTrack> targetTracks = [];
            for (int i = 0; i < sequenceTracks.Count; i++)
            {
                var track = sequenceTracks[i];
                if (track is not null)
                {
                    if (!targetTracks.Any())
                    {
                        if (track.Equals(firstSelectedTrack))
                        {
                            targetTracks.Add(track);
                        }
                    }
                    else
                    {
                        targetTracks.Add(track);
                    }
                }
            }
            return targetTracks;
        }

        /// <summary>
        /// Starts from long.MaxValue and keeps the minimum of the first positions reported for each
        /// pushed kind, parts excluded; the start value survives only when none of these kinds
        /// reports anything earlier.
        /// </summary>
        private VSMAbsTick GetFirstPositionOfPushedObjects(WIVSMSequence vsmSequence)
        {
            var position = new VSMAbsTick(long.MaxValue);
            position = VSMAbsTick.Min(position, Clipboard.GetFirstPositionPushedTimeSigs(vsmSequence));
            position = VSMAbsTick.Min(position, Clipboard.GetFirstPositionPushedTempos());
            position = VSMAbsTick.Min(position, Clipboard.GetFirstPositionPushedMasterVolumes());
            position = VSMAbsTick.Min(position, Clipboard.GetFirstPositionPushedTrackVolumes());
            return VSMAbsTick.Min(position, Clipboard.GetFirstPositionPushedPanpots());
        }

        /// <summary>
        /// Computes the same minimum as GetFirstPositionOfPushedObjects for the given sequence.
        /// </summary>
        private VSMAbsTick GetFirstPositionOfPushedObjectsInSequence(WIVSMSequence seq)
        {
            var position = new VSMAbsTick(long.MaxValue);
            position = VSMAbsTick.Min(position, Clipboard.GetFirstPositionPushedTimeSigs(seq));
            position = VSMAbsTick.Min(position, Clipboard.GetFirstPositionPushedTempos());
            position = VSMAbsTick.Min(position, Clipboard.GetFirstPositionPushedMasterVolumes());
            position = VSMAbsTick.Min(position, Clipboard.GetFirstPositionPushedTrackVolumes());
            return VSMAbsTick.Min(position, Clipboard.GetFirstPositionPushedPanpots());
        }

        /// <summary>
        /// Copies the chosen property from the clipboard to every selected part, then its
        /// audio-specific side; the audio step runs only when the first copy succeeded, and a
        /// failed first copy disposes the transaction.
        /// </summary>
        public void PastePartProperty(PartProperty property)
        {
            if (Clipboard is null || VSMSequence is not { } vsmSequence) { return; }

            Transaction transaction = new Transaction(vsmSequence);
            transaction.Result = Clipboard.CopyPartPropertyTo(vsmSequence.SelectedParts, property);
            if (transaction.Result)
            {
                transaction.Result = Clipboard.CopyAudioPartPropertyTo(vsmSequence, transaction, vsmSequence.SelectedParts, property);
            }
            else
            {
                transaction.Dispose();
            }
        }

        /// <summary>
        /// Start tick for a copy of an audio part whose content moves by tickDiff; a part whose
        /// region begins at tick 0 or below, that is untrimmed, is simply shifted.
        /// </summary>
        public VSMAbsTick GetAudioPartPosition(WIVSMAudioPart part, VSMRelTick tickDiff)
        {
            if (part is null || VSMSequence is null) { return VSMAbsTick.Zero; }

            // REGIONの開始位置が0以下、つまりトリムされていない場合。
            if (part.Region.TickBegin <= 0)
            {
                return part.AbsPosTick + tickDiff;
            }

            // パートの先頭に位置するノートのabsTickと、パートの位置のabsTickの時間差を求める。
            var timeDiff = VSMSequence.GetTimeFromTick(part.AbsPosTick, part.AbsBeginTick);

            // パートの先頭に位置するノートのabsTickが、タイル表記だと何小節目の何拍目に位置するかを計算し、
            // 拡大率を考慮して移動する事で算出する。
            var absTick = part.AbsBeginTick + tickDiff;
            // For a trimmed part, the time between its position and its begin tick is measured
            // with the source tempo map, the begin tick is shifted by tickDiff, and the new
            // position lies that same time before the new begin tick; under a different tempo the
            // lead-in keeps its length in time rather than in ticks.
            return VSMSequence.GetTickFromTime(absTick, timeDiff * -1);
        }

        /// <summary>
        /// Removes each selected track in turn; the first failure stops the loop, leaves Result
        /// false and shows the delete error.
        /// </summary>
        public void RemoveSelectedTracks()
        {
            if (VSMSequence is not { } vsmSequence || Sequence is not { } sequence) { return; }
            using (new SelectionNotifier(sequence))
            {
                using (Transaction transaction = new Transaction(vsmSequence))
                {
                    foreach (var track in vsmSequence.SelectedTracks)
                    {
                        transaction.Result = RemoveTrack(track);
                        if (!transaction.Result) { break; }
                    }
                    if (!transaction.Result)
                    {
                        MessageBoxDeliverer.GeneralError(Ralleria.VOCALOID.Properties.Resources.MsgBox_Delete_Error);
                    }
                }
            }
        }

        /// <summary>
        /// Removes the six kinds of selected track view objects in the same order as the cut; the
        /// first failure shows the delete error and returns, and the clipboard is not touched.
        /// </summary>
        public void RemoveSelectedObjectsOnAllTrackViews()
        {
            void error()
            {
                MessageBoxDeliverer.GeneralError(Ralleria.VOCALOID.Properties.Resources.MsgBox_Delete_Error);
            }
            if (VSMSequence is not { } vsmSequence || Sequence is not { } sequence) { return; }
            using (new SelectionNotifier(sequence))
            {
                using (Transaction transaction = new Transaction(vsmSequence))
                {
                    transaction.Result = vsmSequence.RemoveTimeSigsEx(vsmSequence.SelectedTimeSigs);
                    if(!transaction.Result)
                    {
                        error();
                        return;
                    }

                    transaction.Result = vsmSequence.RemoveTempos(vsmSequence.SelectedTempos);
                    if (!transaction.Result)
                    {
                        error();
                        return;
                    }

                    transaction.Result = vsmSequence.RemoveMasterVolumes(vsmSequence.SelectedMasterVolumes);
                    if (!transaction.Result)
                    {
                        error();
                        return;
                    }

                    transaction.Result = vsmSequence.RemoveParts(vsmSequence.SelectedParts);
                    if (!transaction.Result)
                    {
                        error();
                        return;
                    }

                    transaction.Result = vsmSequence.RemoveTrackVolumes(vsmSequence.SelectedTrackVolumes);
                    if (!transaction.Result)
                    {
                        error();
                        return;
                    }

                    transaction.Result = vsmSequence.RemovePanpots(vsmSequence.SelectedPanpots);
                    if(!transaction.Result)
                    {
                        error();
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// While recording, a MIDI or MIDI AI track is also taken out of the recorder's TrackPairs
        /// before removal, matched through a WIVSMMidiTrack wrapper of it. Without a main view
        /// model or sequence the removal reports false.
        /// </summary>
        private bool RemoveTrack(WIVSMTrack track)
        {
            if(MainVM is not { } mainVM || VSMSequence is not { } vsmSequence) { return false; }
            if(track.Type == VSMTrackType.Midi || track.Type == VSMTrackType.MidiAi)
            {
                if (mainVM.IsRecording)
                {
                    var recorder = mainVM.Recorder;
                    if (recorder is not null)
                    {
                        var midiTrack = new WIVSMMidiTrack(track);
                        if (recorder.TrackPairs.ContainsKey(midiTrack))
                        {
                            recorder.TrackPairs.Remove(midiTrack);
                        }
                    }
                }
            }

            return vsmSequence.RemoveTrack(track);
        }

        /// <summary>
        /// Active part and track handling lives in MainVM; these wrappers do nothing, or return
        /// false, while it is unavailable.
        /// </summary>
        public void ClearActivePartAndTrack()
        {
            MainVM?.ClearActivePartAndTrack();
        }

        public bool ChangeActivePartAndTrack()
        {
            return MainVM?.ChangeActivePartAndTrack() ?? false;
        }

        public bool ChangeActivePartAndTrack(WIVSMPart part)
        {
            return MainVM?.ChangeActivePartAndTrack(part) ?? false;
        }

        /// <summary>
        /// Mute, solo and recording toggles are forwarded to the mixer's view model and do nothing
        /// while the mixer division or its data context is missing.
        /// </summary>
        public void ToggleMute(WIVSMTrack track)
        {
            (MainWindow?.xMixerDiv?.DataContext as MixerViewModel)?.ToggleMute(track);
        }

        public void ToggleSolo(WIVSMTrack track)
        {
            (MainWindow?.xMixerDiv?.DataContext as MixerViewModel)?.ToggleSolo(track);
        }

        public void ToggleRecording(WIVSMTrack track)
        {
            (MainWindow?.xMixerDiv?.DataContext as MixerViewModel)?.ToggleRecording(track);
        }

        /// <summary>
        /// Returns the recording track paired with the given track, taking the first pair whose key
        /// equals it, or null when there is no recorder, no track or no matching pair.
        /// </summary>
        public RecTrack FindRecTrack(WIVSMTrack track)
        {
            if (MainVM?.Recorder is null || track is null) { return null; }

            RecTrack recTrack = null;
            foreach (var entry in MainVM.Recorder.TrackPairs.Where(entry => entry.Key.Equals(track)))
            {
                recTrack = entry.Value;
                break;
            }

            return recTrack;
        }

        /// <summary>
        /// Uses the viewer's current viewport width; does nothing while the track viewer is
        /// unavailable.
        /// </summary>
        public void OptimizeHorizontalZoomIndexMinimum()
        {
            if (TrackViewer is { } trackViewer)
            {
                OptimizeHorizontalZoomIndexMinimum(trackViewer.ViewportWidth);
            }
        }

        /// <summary>
        /// Finds the lowest horizontal zoom worth offering for a width: stepping down from one step
        /// below the maximum, it stops at the first slider value at which the fixed song length of
        /// DefaultBarDuration times MaxBarCount ticks fits in the width less the margin. The result
        /// is clamped and passed to this view model, the viewer and the slider.
        /// </summary>
        public void OptimizeHorizontalZoomIndexMinimum(double width)
        {
            if (TrackViewer is not { } trackViewer) { return; }

            // 表示すべきシーケンスの小節数があらかじめ決められているが、Sequence.MaxBarCountをインクリメントしても、横軸のスクロールバーが表示されないことを回避するため、
            // 本来ならば、常に xTrackEditorBarGrid.ActualWidth を描画領域の幅として参照するに越したことはないが、その描画が終わるのが遅いことや、
            // 描画が終わらない場合があるため、直接指定している。
            long absTickStart = VSMAbsTick.Zero.Value;
            long absTickEnd = Design.Sequence.DefaultBarDuration * Design.Sequence.MaxBarCount;
            long absTickLen = absTickEnd - absTickStart;

            double descisionSpace = width - UI.Track.TotalWidthMarginForOptimizingHorizontalZoom;

            // 横ズーム比を変化させる。
            double horizontalZoom = Design.UI.Track.maxHorizontalZoomRange;
            horizontalZoom -= Design.UI.Track.horizontalZoomStep;
            while (UI.Track.MinAllowableHorizontalZoomMinimum <= horizontalZoom)
            {
                // descisionSpaceのsecondsをpixelsに変換する。
                double zoomMagnitude = EditorViewModelBase.ZoomSliderValueToMagnitude(horizontalZoom, UI.Track.horizontalZoomRate, UI.Track.minHorizontalZoomRange, UI.Track.horizontalZoomStep, UI.Track.offsetHorizontalZoom);
                double beatWidth = BeatBaseWidth * zoomMagnitude;
                // Same pixel-to-tick step as CalcViewPositionToTick for a trial beat width: a
                // space of 1000 pixels at beatWidth 6 holds 166 whole beats, and the remainder is
                // truncated to 4 whole pixels before being scaled to 4 * resolution / 6 ticks.
                int measure = (int)(descisionSpace / beatWidth);
                int x_frac = (int)(((int)(descisionSpace % beatWidth)) * Design.Sequence.resolution / beatWidth);

                int viewTick = (measure * Design.Sequence.resolution + x_frac);

                // 現在のSequenceの最大Barよりもスクロール領域が大きくなる、つまり、Sequenceの最大Barが画面内にすべて表示されるかどうかを見る。
                if (absTickLen < viewTick) { break; }

                horizontalZoom -= Design.UI.Track.horizontalZoomStep;
            }

            // If no value fitted, the loop ends below MinAllowableHorizontalZoomMinimum and the
            // clamp raises it to that floor; it also never goes above minHorizontalZoomRange.
            horizontalZoom = Math.Clamp(horizontalZoom, UI.Track.MinAllowableHorizontalZoomMinimum, UI.Track.minHorizontalZoomRange);

            HorizontalZoomMinimum = horizontalZoom;
            trackViewer.SetHorizontalSliderMinimum(horizontalZoom);
            MainWindow?.xTrackEditorDiv?.xHorizontalZoomSlider.SetCurrentValue(System.Windows.Controls.Primitives.RangeBase.MinimumProperty, horizontalZoom);
        }

        /// <summary>
        /// Zooms so the sequence's whole tick range fits the viewport, then scrolls to its
        /// beginning; an empty range or a missing viewer leaves everything as it is.
        /// </summary>
        public void OptimizeHorizontalZoomIndexToFitAllParts()
        {
            if (TrackViewer is not { } trackViewer) { return; }
            if (VSMSequence?.AbsTickRange is not { } range || range.IsEmpty) { return; }

            double descisionSpace = trackViewer.ViewportWidth - UI.Track.TotalWidthMarginForOptimizingHorizontalZoom;

            // 横ズーム比を変化させる。
            double horizontalZoom = UI.Track.maxHorizontalZoomRange;
            // Trial values run down from the maximum one step at a time, and the first at which
            // the range's duration fits wins; the floor is the current HorizontalZoomMinimum.
            while (horizontalZoom >= this.HorizontalZoomMinimum)
            {
                // descisionSpaceのsecondsをpixelsに変換する。
                double zoomMagnitude = EditorViewModelBase.ZoomSliderValueToMagnitude(horizontalZoom, UI.Track.horizontalZoomRate, UI.Track.minHorizontalZoomRange, UI.Track.horizontalZoomStep, UI.Track.offsetHorizontalZoom);
                double beatWidth = BeatBaseWidth * zoomMagnitude;
                int measure = (int)(descisionSpace / beatWidth);
                int x_frac = (int)(((int)(descisionSpace % beatWidth)) * Design.Sequence.resolution / beatWidth);

                int viewTick = (measure * Design.Sequence.resolution + x_frac);

                if (range.Duration.Value < viewTick) 
                { 
                    break; 
                }

                horizontalZoom -= Design.UI.Track.horizontalZoomStep;
            }

            // Setting SliderHorizontalZoom runs its callback, which updates WidthPerTick at once,
            // so the scroll offset computed next already uses the new zoom. If nothing fitted, the
            // minimum is used.
            SliderHorizontalZoom = Math.Max(horizontalZoom, HorizontalZoomMinimum);
            trackViewer.ScrollToHorizontalOffset(CalcTickToViewPosition(range.Begin));
        }

        public void OptimizeHorizontalZoomIndexToFitSelectedParts()
        {
            if (TrackViewer is not { } trackViewer) { return; }
            var selectedParts = VSMSequence?.SelectedParts.OfType<WIVSMPart>().ToList();
            if ((selectedParts is null) || (!selectedParts.Any())) { return; }

            // Same fitting for the span from the earliest begin to the latest end of the selected
            // parts, e.g. parts at ticks 1000 to 2000 and 5000 to 6000 give a span of 5000 ticks;
            // the view then scrolls to the earliest begin.
            var startTick = selectedParts.Min(x => x.AbsBeginTick.Value);
            var endTick = selectedParts.Max(x => x.AbsEndTick.Value);
            long delta = endTick - startTick;
            double descisionSpace = trackViewer.ViewportWidth - Design.UI.Track.TotalWidthMarginForOptimizingHorizontalZoom;
            double horizontalZoom = Design.UI.Track.maxHorizontalZoomRange;
            while (horizontalZoom >= this.HorizontalZoomMinimum)
            {
                // descisionSpaceのsecondsをpixelsに変換する。
                double zoomMagnitude = EditorViewModelBase.ZoomSliderValueToMagnitude(horizontalZoom, UI.Track.horizontalZoomRate, UI.Track.minHorizontalZoomRange, UI.Track.horizontalZoomStep, UI.Track.offsetHorizontalZoom);
                double beatWidth = BeatBaseWidth * zoomMagnitude;
                int measure = (int)(descisionSpace / beatWidth);
                int x_frac = (int)((int)(descisionSpace % beatWidth) * Design.Sequence.resolution / beatWidth);

                var viewTick = (measure * Design.Sequence.resolution + x_frac);

                if (delta < viewTick) 
                {
                    break;
                }

                horizontalZoom -= Design.UI.Track.horizontalZoomStep;
            }

            SliderHorizontalZoom = Math.Max(horizontalZoom, HorizontalZoomMinimum);
            trackViewer.ScrollToHorizontalOffset(CalcTickToViewPosition((VSMAbsTick)startTick));
        }

        public void UpdateAudioWaveViewport()
        {
            MainWindow?.xTrackEditorDiv?.UpdateAudioWaveViewport();
        }

        public void UpdateNomineeAudioWaveViewport()
        {
            MainWindow?.xTrackEditorDiv?.UpdateNomineeAudioWaveViewport();
        }

        public void AddMidiPart()
        {
            if (MainVM is not { } mainVM || VSMSequence is not { } vsmSequence || Sequence is not { } sequence) { return; }

            var tick = mainVM.SongPosition;
            // Each selected MIDI track gets a new part at the song position lasting 16 * 4 *
            // resolution ticks, that is 16 whole notes, a whole note being resolution * 4 ticks as
            // in WidthPerTick.
            var resolution = (VSMRelTick)(long)(Ralleria.VOCALOID.Design.Sequence.resolution * 4 * 16);
            using (new SelectionNotifier(sequence))
            {
                using (Transaction transaction = new Transaction(vsmSequence))
                {
                    foreach (var track in VSMSequence.SelectedMidiTracks)
                    {
                        var part = track.InsertPart(tick, resolution, string.Empty);
                        if (part is not null)
                        {
                            // Voice bank IDs come from the previous part on the track when there
                            // is one, else from the database defaults, empty when missing; a
                            // failed set shows the error and returns with Result false.
                            transaction.Result = part.SetVoiceBankID(part.Prev is null ? (App.DatabaseManager?.DefaultVoiceBank?.CompID ?? string.Empty) : part.Prev.VoiceBankID);
                            if (!transaction.Result)
                            {
                                MessageBoxDeliverer.GeneralError(Ralleria.VOCALOID.Properties.Resources.MsgBox_Add_MidiPart_Error);
                                return;
                            }
                            transaction.Result = part.SetAiVoiceBankID(part.Prev is null ? (App.DatabaseManager?.DefaultAiVoiceBank?.CompID ?? string.Empty) : part.Prev.AiVoiceBankID);
                            if (!transaction.Result)
                            {
                                MessageBoxDeliverer.GeneralError(Ralleria.VOCALOID.Properties.Resources.MsgBox_Add_MidiPart_Error);
                                return;
                            }

                            // The track type decides which bank ID is looked up and in which
                            // engine database, Dnn for MIDI AI and Dse otherwise; with a bank
                            // found, its default style and style effects are applied as in
                            // AddMultiTrack.
                            var voiceBank = track.Type == VSMTrackType.MidiAi ? App.DatabaseManager?.GetVoiceBankByCompID(part.AiVoiceBankID, VDMVoiceBankType.Dnn) : App.DatabaseManager?.GetVoiceBankByCompID(part.VoiceBankID, VDMVoiceBankType.Dse);
                            if (voiceBank is not null)
                            {
                                var effectManager = part.EffectManager;
                                if (effectManager is not null)
                                {
                                    var styleInfo = effectManager.GetVoiceDefaultStyle(voiceBank);
                                    if (styleInfo is not null)
                                    {
                                        part.SetStyleName(styleInfo.Name);
                                        part.SetStylePresetID(styleInfo.Id);
                                    }

                                    effectManager.InsertVoiceDefaultStyleEffects(voiceBank);
                                }
                            }

                            sequence.SelectPart(part, true);
                        }
                        else
                        {
                            // A part that could not be inserted ends the loop; the error is then
                            // shown once, after it.
                            transaction.Result = false;
                            break;
                        }
                    }

                    if (!transaction.Result)
                    {
                        MessageBoxDeliverer.GeneralError(Ralleria.VOCALOID.Properties.Resources.MsgBox_Add_MidiPart_Error);
                    }
                }
            }
        }

        /// <summary>
        /// Joins the selected MIDI parts of every track with two or more of them selected; nothing
        /// happens while rendering is unfinished or when no track qualifies.
        /// </summary>
        public void JoinMidiParts()
        {
            if (MainVM is not { } mainVM || Sequence is not { } sequence || VSMSequence is not { } vsmSequence) { return; }
            if (!vsmSequence.IsFinishedRendering || vsmSequence.MidiTracks.FirstOrDefault(midiTrack => midiTrack.SelectedMidiParts.Count >= 2) is null) { return; }

            using (Transaction transaction = new Transaction(vsmSequence))
            {
                WIVSMMidiPart activeMidiPart = null;

                foreach (var midiTrack in vsmSequence.MidiTracks)
                {
                    WIVSMMidiPart[] selectedMidiParts = midiTrack.SelectedMidiParts.ToArray();
                    if (selectedMidiParts.Length >= 2)
                    {
                        // Whether this track held the active part is read before joining; if so
                        // the joined part becomes active afterwards and the musical editor scrolls
                        // to its head.
                        bool backToModelProc = midiTrack.Equals(mainVM.ActivePart?.Parent);
                        var resultMidiPart = midiTrack.JoinParts(selectedMidiParts);
                        if (resultMidiPart is null)
                        {
                            transaction.Result = false;
                            return;
                        }
                        else
                        {
                            // The joined part's phonemes are reset; a failure marks the
                            // transaction failed and stops.
                            transaction.Result = resultMidiPart.ResetPhonemes();
                            if (!transaction.Result) { return; }

                            if (backToModelProc)
                            {
                                activeMidiPart = resultMidiPart;
                            }
                        }
                    }
                }

                if (activeMidiPart is not null)
                {
                    sequence.SetActivePartAndTrack(activeMidiPart);
                    MusicalEditorVM?.ScrollToPart(activeMidiPart, PartScrollType.PartHeadLeft, VSMAbsTick.Zero);
                }

            }
        }

        // (アクティブ)選択パートを左隣のパートに移動
        public void ChangeSelectedPartToLeft()
        {
            if (VSMSequence is not { } vsmSequence || Sequence is not { } sequence || TrackViewer is not { } trackViewer) { return; }

            // アクティブパートの左側に存在するパートを選択。同じトラックで左側にパートが全くなければ何もしない。
            WIVSMPart leftPart = null;
            // The left neighbour is the active part's Prev on the same track; with no active part
            // or no neighbour nothing changes.
            if (sequence.ActivePart is WIVSMMidiPart activeMidiPart)
            {
                leftPart = activeMidiPart.Prev;
            }
            else if (sequence.ActivePart is WIVSMAudioPart activeAudioPart)
            {
                leftPart = activeAudioPart.Prev;
            }
            if (leftPart is not null)
            {
                var part = leftPart;

                // The neighbour becomes the only selected part and the active part and track, then
                // the main window scrolls to it with its head at the left.
                sequence.SelectPartsAndDeselectOtherParts([part]);
                sequence.SetActivePartAndTrack(part);

                // チェンジ後のアクティブトラックのトラックヘッダーが見えるようにスクロールする
                MainWindow?.ScrollToPart(part, PartScrollType.PartHeadLeft);

                // 1回のスクロールでは現在のアクティブのパートを表示するには足りない場合があるため
                // PartScrollType でしていされた通りにスクロールできるまでスクロールを行う。
                var pstartv = CalcTickToViewPosition(part.AbsBeginTick);
                // If the part is still wholly outside the viewport, the view scrolls to its start,
                // but not so far that it passes the song end at MeasureCount bars: with the song
                // end at 5000 pixels, a viewport of 800 and the part starting at 4500, the offset
                // becomes 4200.
                if (CalcTickToViewPosition(part.AbsEndTick) <= trackViewer.HorizontalOffset || (trackViewer.HorizontalOffset + trackViewer.ViewportWidth) <= pstartv)
                {
                    var offset = pstartv;

                    // 現在位置 = 最後なら現在位置が最右に来るように微調整しない。
                    var origin_pendv = CalcTickToViewPosition(vsmSequence.GetTickFromBar(MainViewModel.MeasureCount));
                    if (origin_pendv < offset + trackViewer.ViewportWidth)
                    {
                        offset = origin_pendv - trackViewer.ViewportWidth;
                    }

                    trackViewer.ScrollToHorizontalOffset(offset);
                }
            }
        }

        // (アクティブ)選択パートを右隣のパートに移動
        public void ChangeSelectedPartToRight()
        {
            if (VSMSequence is not { } vsmSequence || Sequence is not { } sequence || TrackViewer is not { } trackViewer) { return; }

            // アクティブパートの右側に存在するパートを選択。同じトラックで右側にパートが全くなければ何もしない。
            WIVSMPart rightPart = null;
            // The right neighbour is the active part's Next on the same track.
            if (sequence.ActivePart is WIVSMMidiPart activeMidiPart)
            {
                rightPart = activeMidiPart.Next;
            }
            else if (sequence.ActivePart is WIVSMAudioPart activeAudioPart)
            {
                rightPart = activeAudioPart.Next;
            }
            if (rightPart is not null)
            {
                var part = rightPart;

                sequence.SelectPartsAndDeselectOtherParts([part]);
                sequence.SetActivePartAndTrack(part);

                // チェンジ後のアクティブトラックのトラックヘッダーが見えるようにスクロールする
                MainWindow?.ScrollToPart(part, PartScrollType.PartHeadLeft);

                // 1回のスクロールでは現在のアクティブのパートを表示するには足りない場合があるため
                // PartScrollType でしていされた通りにスクロールできるまでスクロールを行う。
                var pstartv = CalcTickToViewPosition(part.AbsBeginTick);
                var pendv = CalcTickToViewPosition(part.AbsEndTick);
                if (pendv <= trackViewer.HorizontalOffset || (trackViewer.HorizontalOffset + trackViewer.ViewportWidth) <= pstartv)
                {
                    // Scrolls so the part's end sits at the right edge, not below 0, but to its
                    // start when the part is wider than the viewport: a part from 3000 to 3500
                    // pixels in an 800-pixel viewport gives 2700, one from 3000 to 4000 gives
                    // 3000. The song end then limits it as above.
                    var offset = pendv - trackViewer.ViewportWidth;
                    if(offset < 0)
                    {
                        offset = 0;
                    }

                    if (pstartv <= offset)
                    {
                        offset = pstartv;
                    }

                    // 現在位置 = 最後なら現在位置が最右に来るように微調整しない。
                    var origin_pendv = CalcTickToViewPosition(vsmSequence.GetTickFromBar(MainViewModel.MeasureCount));
                    if (origin_pendv < offset + trackViewer.ViewportWidth)
                    {
                        offset = origin_pendv - trackViewer.ViewportWidth;
                    }

                    trackViewer.ScrollToHorizontalOffset(offset);
                }
            }
        }

        // アクティブトラックの縦移動でアクティブパートを変更する。
        public void ChangeSelectedPartToUpDown(bool isUp)
        {
            if (VSMSequence is not { } vsmSequence || Sequence is not { } sequence || TrackViewer is not { } trackViewer) { return; }

            WIVSMPart nearestPart = null;
            WIVSMTrack activetrack = sequence.ActiveTrack;
            if (activetrack is not null)
            {
                var currPart = sequence.ActivePart;
                if (currPart is not null)
                {
                    var tmpidx = vsmSequence.IndexOf(activetrack);
                    if (tmpidx != null)
                    {
                        var trackIdx = tmpidx.Value;
                        // From the active track, steps one track up or down at a time until a
                        // track with parts is found; there the part whose position is closest to
                        // the active part's position wins, the earlier one on ties. Running out of
                        // tracks ends the search with no change.
                        while (nearestPart is null)
                        {
                            trackIdx = isUp ? trackIdx - 1 : trackIdx + 1;
                            var nexttrack = vsmSequence.GetTrack(trackIdx);
                            if (nexttrack is null)
                            {
                                break;
                            }
                            long closedDiff = VSMRelTick.MaxValue.Value;
                            foreach (var part in nexttrack.Parts)
                            {
                                var currDiff = Math.Abs(currPart.AbsPosTick.Value - part.AbsPosTick.Value);
                                if (currDiff < closedDiff)
                                {
                                    closedDiff = currDiff;
                                    nearestPart = part;
                                }
                            }
                        }
                    }
                }
            }

            if (nearestPart is not null)
            {
                sequence.SelectPartsAndDeselectOtherParts([nearestPart]);
                sequence.SetActivePartAndTrack(nearestPart);

                // チェンジ後のアクティブトラックのトラックヘッダーが見えるようにスクロールする
                MainWindow?.ScrollToPart(nearestPart, PartScrollType.PartHeadLeft);

                // Scrolled into view by the same rule as ChangeSelectedPartToLeft.
                var pstartv = CalcTickToViewPosition(nearestPart.AbsBeginTick);
                if (CalcTickToViewPosition(nearestPart.AbsEndTick) <= trackViewer.HorizontalOffset || (trackViewer.HorizontalOffset + trackViewer.ViewportWidth) <= pstartv)
                {
                    var offset = pstartv;

                    // 現在位置 = 最後なら現在位置が最右に来るように微調整しない。
                    var origin_pendv = CalcTickToViewPosition(vsmSequence.GetTickFromBar(MainViewModel.MeasureCount));
                    if (origin_pendv < offset + trackViewer.ViewportWidth)
                    {
                        offset = origin_pendv - trackViewer.ViewportWidth;
                    }

                    trackViewer.ScrollToHorizontalOffset(offset);
                }
            }
        }

        /// <summary>
        /// Reads the sequence's global or ARA tempo flag, by connection mode, into TempoMode; since
        /// the value then matches, the TempoMode callback writes nothing back.
        /// </summary>
        public void UpdateTempoMode()
        {
            if (VSMSequence is not { } vsmSequence || App.AudioPlayer is not { } audioPlayer) { return; }

            switch (audioPlayer.ConnectMode)
            {
                case VEConnectMode.VST:
                case VEConnectMode.VSTWithReWire:
                    TempoMode = !vsmSequence.IsGlobalTempoEnabled;
                    break;

                case VEConnectMode.VSTWithARA:
                    TempoMode = !vsmSequence.IsARATempoEnabled;
                    break;
            }
        }

        public bool PartDoubleHalfTempo(double coef)
        {
            if (VSMSequence is not { } vsmSequence) { return false; }

            WIVSMMidiPart midiPart;
            // Scales one MIDI part's contents by coef; exactly one selected MIDI part is needed,
            // and none or several return false.
            if (vsmSequence.SelectedMidiParts.Count < 2)
            {
                midiPart = vsmSequence.SelectedMidiParts.FirstOrDefault();
                if (midiPart is null)
                {
                    return false;
                }
            }
            else
            {
                return false;
            }

            var midiCtrlHash = new Dictionary<VSMControllerType, List<WIVSMMidiController>>();

            // Controllers are gathered by type before anything moves. For double tempo (coef 0.5)
            // they are listed first to last, otherwise last to first, so a controller at a
            // positive position never lands on one not yet moved; those before the part start
            // (negative position) go to the head of the list.
            foreach (var nt in Enum.GetValues(typeof(VSMControllerType)))
            {
                var type = (VSMControllerType)nt;
                var midiCtrlList = new List<WIVSMMidiController>();

                void collect(ulong j)
                {
                    var midiCtrl = midiPart.GetController(type, j);
                    if (midiCtrl is not null)
                    {
                        if (midiCtrl.RelPosTick < 0)
                        {
                            midiCtrlList.Insert(0, midiCtrl);
                        }
                        else
                        {
                            midiCtrlList.Add(midiCtrl);
                        }
                    }
                }

                ulong count = midiPart.GetNumController(type);
                if (0 < count)
                {
                    if (coef == DoubleTempoCoef)
                    {
                        for (ulong j = 0; j < count; j++)
                        {
                            collect(j);
                        }
                    }
                    else
                    {
                        for (ulong j = count; 0 < j; j--)
                        {
                            collect(j - 1);
                        }
                    }
                    midiCtrlHash.Add(type, midiCtrlList);
                }
            }

            using (var tran = new Transaction(vsmSequence))
            {
                foreach (var note in midiPart.Notes)
                {
                    // Each note's position and length are multiplied by coef, the length floored
                    // at minNoteTick: a 480-tick note at coef 0.5 becomes 240 ticks unless that is
                    // below the floor.
                    var relPos = note.RelPosTick * coef;
                    tran.Result = midiPart.MoveNote(relPos, note);
                    if (!tran.Result) { return false; }
                    var dur = note.DurationTick * coef;
                    if (dur < (long)Design.Sequence.minNoteTick)
                    {
                        dur = (VSMRelTick)(long)Design.Sequence.minNoteTick;
                    }
                    tran.Result = note.SetDuration(dur);
                    if (!tran.Result) { return false; }
                    // Direct pitch points are copied, cleared over the clearing range, set again
                    // at scaled ticks, and any now lying outside the note are cleared afterwards.
                    var pits = note.DirectPitches.ToList();
                    tran.Result = note.ClearDirectPitches(WIVSMNote.DirectPitchClearingBeginTick, WIVSMNote.DirectPitchClearingEndTick);
                    if (!tran.Result) { return false; }
                    foreach (var pitch in pits)
                    {
                        tran.Result = note.SetDirectPitch((VSMRelTick)(long)pitch.Tick * coef, pitch.Value);
                        if (!tran.Result) { return false; }
                    }
                    tran.Result = note.ClearOutsideDirectPitches();
                    if (!tran.Result) { return false; }
                }

                foreach (var key in midiCtrlHash.Keys)
                {
                    foreach (var midiCtrl in midiCtrlHash[key])
                    {
                        // Controllers move in the gathered order; the first failed move ends the
                        // method with false.
                        var relPos = midiCtrl.RelPosTick * coef;
                        tran.Result = midiPart.MoveController(relPos, midiCtrl);
                        if (!tran.Result) { return false; }
                    }
                }

                {
                    // The part's own length scales last, floored at minPartTick.
                    var dur = midiPart.DurationTick * coef;
                    if (dur < (long)Design.Sequence.minPartTick)
                    {
                        dur = (VSMRelTick)(long)Design.Sequence.minPartTick;
                    }
                    tran.Result = midiPart.SetDuration(dur);
                    if (!tran.Result) { return false; }
                }
            }

            return true;
        }

        public void RendererObserverTimerEnabled(bool enabled)
        {
            Sequence?.RendererObserverTimerEnabled(enabled);
        }

        public void PasteClipToTrack(Clip clip)
        {
            if (VSMSequence is not { } vsmSequence || MainVM is not { } mainvm || clip is null) { return; }

            WIVSMTrack selectedTrack = null;
            // The clip goes to the first selected track whose type accepts the clip's part type,
            // or null when none does; MediaImporter then inserts it at the song position.
            foreach (var track in vsmSequence.Tracks)
            {
                if (track.IsSelected && track.IsEqualType(clip.PartType))
                {
                    selectedTrack = track;
                    break;
                }
            }
            MediaImporter.InsertClip(this, clip, selectedTrack, mainvm.SongPosition);
        }

        public void Duplicate()
        {
            if (VSMSequence is not { } vsmSequence || Sequence is not { } sequence || MainVM is not { } mainVM || TrackViewer is not { } trackViewer || MusicalEditorVM is not { } mevm) { return; }
            // Copies the selected parts, plus the selected volumes and panpots on their tracks, by
            // an offset from MainVM.CalcDuplicateOffset over the selection's span; the copies
            // replace the originals in the selection.
            if (!vsmSequence.HasSelectedPart) { return; }

            var selectedParts = vsmSequence.SelectedParts;
            var start = new VSMAbsTick(long.MaxValue);
            var end = new VSMAbsTick(long.MinValue);
            foreach (var part in selectedParts)
            {
                start = VSMAbsTick.Min(start, part.AbsBeginTick);
                end = VSMAbsTick.Max(end, part.AbsEndTick);
            }
            // The span runs from the earliest begin to the latest end of the selected parts, and
            // CalcDuplicateOffset derives the shift from it.
            var offset = mainVM.CalcDuplicateOffset(start, end);

            // アプリケーション側のMAX小節数。VSMSeqence.MaxBarsと別。
            var origin_pstartv = vsmSequence.GetTickFromBar(0);
            // The application's song end, MeasureCount bars in ticks; a duplicate that would start
            // at or after it is abandoned before anything changes.
            var origin_pendv = vsmSequence.GetTickFromBar(MainViewModel.MeasureCount);

            // MAX小節数を超える場合は何もしない。
            if (origin_pendv <= start + offset) { return; }

            using (new SelectionNotifier(sequence))
            {
                using (Transaction transaction = new Transaction(vsmSequence))
                {
                    var newparts = new List<WIVSMPart>();
                    var newtracks = new List<WIVSMTrack>();
                    // START : Itarate loop for Duplicated Parts
                    foreach (var part in selectedParts)
                    {
                        var track = part.Parent;
                        if (track is not null)
                        {
                            // 複製の場合、オーディオパートのみ先頭ノートが先行する場合がある。
                            var absTick = new Func<VSMAbsTick>(() =>
                            {
                                // Audio parts use GetAudioPartPosition so a trimmed lead-in keeps
                                // its time length, other parts shift by offset; the first failed
                                // duplicate marks the transaction failed and returns.
                                if (part is WIVSMAudioPart audiopart)
                                {
                                    return GetAudioPartPosition(audiopart, offset);
                                }
                                else
                                {
                                    return part.AbsPosTick + offset;
                                }
                            })();
                            var newpart = track.DuplicatePart(absTick, part);
                            if (newpart is null)
                            {
                                transaction.Result = false;
                                return;
                            }

                            newparts.Add(newpart);

                            // Selection moves from the original to its copy, and the copy's notes
                            // and control parameters are deselected.
                            sequence.SelectPart(part, false);
                            sequence.SelectPart(newpart, true);

                            // 音程・音量・パン位置等の選択ノートやコントローラーの選択ステータスを解除する
                            var newMidiPart = newpart as WIVSMMidiPart;
                            if (newMidiPart is not null) { MusicalEditorVM?.SelectAllNotesAndControlParameters(newMidiPart, false); }

                            // Each source track is recorded once; only these tracks have their
                            // selected volumes and panpots duplicated below.
                            if (!newtracks.Contains(track))
                            {
                                newtracks.Add(track);
                            }
                        }
                    }

                    // トラック単位で複製を行う
                    for (int ti = 0; ti < newtracks.Count; ti++)
                    {
                        var track = newtracks[ti];
                        if (track is null) { continue; }
                        // Volumes and panpots move by the same offset, the original deselected and
                        // the copy selected; the first failure ends the method with Result false.
                        var volumes = track.SelectedVolumes;
                        for (int j = 0; j < volumes.Count; j++)
                        {
                            var volume = volumes[j];
                            if (volume is null) { continue; }
                            var newVolume = track.DuplicateVolume(volume.RelPosTick + offset, volume);
                            if (newVolume is null)
                            {
                                transaction.Result = false;
                                return;
                            }
                            volume.IsSelected = false;
                            newVolume.IsSelected = true;
                        }
                        var panpots = track.SelectedPanpots;
                        for (int j = 0; j < panpots.Count; j++)
                        {
                            var panpot = panpots[j];
                            if (panpot is null) { continue; }
                            var newPanpot = track.DuplicatePanpot(panpot.RelPosTick + offset, panpot);
                            if (newPanpot is null)
                            {
                                transaction.Result = false;
                                return;
                            }
                            panpot.IsSelected = false;
                            newPanpot.IsSelected = true;
                        }
                    }

                    // 最後に、最も前にある選択パートをアクティブにする。
                    var selectedPart = vsmSequence.ForemostSelectedPart;
                    // The foremost part of the current selection becomes active, and for a MIDI
                    // part the musical editor scrolls to its head.
                    if (selectedPart is not null)
                    {
                        sequence.SetActivePartAndTrack(selectedPart);
                        if (selectedPart is WIVSMMidiPart midiPart)
                        {
                            mevm.ScrollToPart(midiPart, PartScrollType.PartHeadLeft, VSMAbsTick.Zero);
                        }
                    }

                    // アクティブなトラックの改変
                    if (newparts.Any())
                    {
                        long rangeStart = long.MaxValue, rangeEnd = long.MinValue;
                        double actvStartPos, actvEndPos;
                        try
                        {
                            rangeStart = newparts.Min(part => part.AbsBeginTick.Value);
                            rangeEnd = newparts.Max(part => part.AbsEndTick.Value);
                        }
                        catch (Exception ex) when (ex is ArgumentNullException || ex is InvalidOperationException)
                        {
                            transaction.Result = false;
                            return;
                        }
                        // The copies' pixel range, with the left edge moved right by
                        // minDisplayWidthForDuplicatePart before the visibility test and the
                        // offset choice below.
                        actvStartPos = CalcTickToViewPosition((VSMAbsTick)rangeStart) + UI.Part.minDisplayWidthForDuplicatePart;
                        actvEndPos = CalcTickToViewPosition((VSMAbsTick)rangeEnd);

                        // ActivePartを含む領域外に表示位置が存在する場合は下記判定に従い、最小限のスクロールを実施する。
                        //
                        // ・ActivePartの終端位置が、画面左端より左側に存在する場合は、ActivePartの先頭位置を表示できる位置までスクロールする
                        // ・ActivePartの先頭位置が、画面右端より右側に存在する場合は、ActivePartの終端位置が表示できる位置までスクロールする
                        // ・上記以外（ActivePart部分が画面内に存在している場合）は、ActivePartがスクロールされない
                        if (actvEndPos <= trackViewer.HorizontalOffset || (trackViewer.HorizontalOffset + trackViewer.ViewportWidth) <= actvStartPos)
                        {
                            // Same offset rule as ChangeSelectedPartToRight: the copies' end at
                            // the right edge, not below 0, their start when wider than the
                            // viewport, and the song end as the right limit.
                            var offset_x = actvEndPos - trackViewer.ViewportWidth;

                            // 0より小さなスクロール位置にならないようにする
                            if (offset_x < 0)
                            {
                                offset_x = 0;
                            }

                            // ActivePartの開始位置に複製開始位置が移動するようにスクロールする
                            if (actvStartPos <= offset_x)
                            {
                                offset_x = actvStartPos;
                            }

                            // 現在位置 = 最後なら現在位置が最右に来るように微調整しない。
                            var origin_pendv_x = CalcTickToViewPosition(origin_pendv);
                            if (origin_pendv_x < offset_x + trackViewer.ViewportWidth)
                            {
                                offset_x = origin_pendv_x - trackViewer.ViewportWidth;
                            }
                            trackViewer.ScrollToHorizontalOffset(offset_x);
                        }
                    }

                    // Deselect all notes and parameters on the MEV
                    foreach (var track in vsmSequence.Tracks)
                    {
                        // Every MIDI part of every track has its notes and control parameters
                        // deselected, then the volume and panpot selection changes are announced
                        // through the main view model.
                        if (track is WIVSMMidiTrack midiTrack)
                        {
                            foreach (var part in midiTrack.MidiParts)
                            {
                                mevm.SelectAllNotesAndControlParameters(part, false);
                            }
                        }
                    }
                    DoUpdateViewModel(UpdateViewModelKind.TrackVolumeSelectionChanged);
                    DoUpdateViewModel(UpdateViewModelKind.TrackPanpotSelectionChanged);
                    // END : Itarate loop for Duplicated Parts
                }
            }
        }

        /// <summary>
        /// Imports the files one after another onto a single audio track: the parameter's track
        /// when it is an audio track, otherwise a new audio track added at the end.
        /// </summary>
        public void ImportWaveFilesOnOneTrack(IReadOnlyList<string> filePaths, AudioImportParam audioImportParam)
        {
            if (audioImportParam is null) { return; }
            if (Sequence is not { } sequence || sequence.VSMSequence is not { } vsmSequence) { return; }
            if (filePaths is null || !filePaths.Any()) { return; }

            List<WIVSMPart> constructedParts = [];

            using (Transaction transaction = new Transaction(vsmSequence))
            {
                WIVSMAudioTrack newSoundTrack;
                if (audioImportParam.Track is WIVSMAudioTrack audioTrack)
                {
                    newSoundTrack = new WIVSMAudioTrack(audioTrack);
                }
                else
                {
                    // With the sequence full, the user is warned and the transaction closes with
                    // Result true, nothing imported.
                    if (vsmSequence.NumTrack == vsmSequence.MaxNumTrack)
                    {
                        MessageBoxDeliverer.GeneralWarning(Ralleria.VOCALOID.Properties.Resources.MsgBox_TrackCouldNotBeAdded);
                        transaction.Result = true;
                        return;
                    }
                    (var newUnknownTrack, var addResult) = AddTrack(VSMTrackType.Audio, isAddLast: true);
                    if (newUnknownTrack is WIVSMAudioTrack newAudioTrack && addResult == AddTrackResult.NoError)
                    {
                        newSoundTrack = newAudioTrack;
                    }
                    else
                    {
                        if (addResult != AddTrackResult.LiteLimit)
                        {
                            MessageBoxDeliverer.GeneralError(Ralleria.VOCALOID.Properties.Resources.MsgBox_Add_AudioTrack_Error);
                        }
                        else
                        {
                            MessageBoxDeliverer.GeneralWarning(Ralleria.VOCALOID.Properties.Resources.MsgBox_TrackCouldNotBeAdded);
                        }

                        transaction.Result = false;
                        return;
                    }
                }

                var absTick = audioImportParam.AbsTick;
                foreach (var filePath in filePaths)
                {
                    WIVSMAudioPart constructedPart = ImportWaveFile(newSoundTrack, absTick, filePath);
                    if (constructedPart is null)
                    {
                        transaction.Result = false;
                        return;
                    }

                    constructedParts.Add(constructedPart);
                    // Files are placed back to back, each starting where the previous one ends: a
                    // first part from tick 0 lasting 1920 ticks puts the second at 1920. A failed
                    // import marks the transaction failed and returns before any selection change.
                    absTick = absTick + constructedPart.DurationTick;
                }
            }

            // Only after the transaction block are the new parts made the sole selection and the
            // first of them active, with the view scrolled to it.
            using (new SelectionNotifier(sequence))
            {
                if (constructedParts.Count > 0)
                {
                    sequence.SelectPartsAndDeselectOtherParts(constructedParts);
                }
            }

            // Change ActivePart/ActiveTrack to FirstOrDefault in constructed Parts
            if (constructedParts.FirstOrDefault() is { } activePart)
            {
                sequence.SetActivePartAndTrack(activePart);

                MainWindow?.ScrollToPart(activePart, PartScrollType.PartHeadLeft);
            }
        }

        /// <summary>
        /// Imports each file onto its own audio track, all starting at the parameter's tick.
        /// </summary>
        public void ImportWaveFilesOnDifferentTrack(IReadOnlyList<string> filePaths, AudioImportParam audioImportParam)
        {
            if (audioImportParam is null) { return; }
            if (Sequence is not { } sequence || sequence.VSMSequence is not { } vsmSequence) { return; }
            if (filePaths is null || !filePaths.Any()) { return; }

            List<WIVSMPart> constructedParts = [];

            using (Transaction transaction = new Transaction(vsmSequence))
            {
                List<WIVSMAudioTrack> audioTrackList = [];
                var selectTracks = vsmSequence.Tracks;
                for (int i = 0; i < selectTracks.Count; i++)
                {
                    var track = selectTracks[i];
                    if (track is not null)
                    {
                        // Collects consecutive tracks starting at the parameter's track, one per
                        // file; a non-audio track anywhere in that run empties the list, so every
                        // file then gets a new track. With three files, an audio target and a MIDI
                        // track below it, all three go to new tracks.
                        if (audioTrackList.Any() || track.Equals(audioImportParam.Track))
                        {
                            if (track is not WIVSMAudioTrack audioTrack)
                            {
                                audioTrackList.Clear();
                                break;
                            }

                            audioTrackList.Add(audioTrack);

                            if (audioTrackList.Count == filePaths.Count) { break; }
                        }
                    }
                }

                // 不足分は増設する
                audioTrackList.AddRange(Enumerable.Repeat((WIVSMAudioTrack)null, filePaths.Count - audioTrackList.Count));

                // Files are zipped with the collected tracks, padded with nulls, and each null
                // adds a new audio track at the end; a full sequence warns and stops the loop,
                // keeping the files already imported.
                foreach ((var filePath, var audioTrack) in filePaths.Zip(audioTrackList))
                {
                    WIVSMAudioTrack workAudioTrack;
                    if (audioTrack is not null)
                    {
                        workAudioTrack = new WIVSMAudioTrack(audioTrack);
                    }
                    else
                    {
                        if (vsmSequence.NumTrack == vsmSequence.MaxNumTrack)
                        {
                            MessageBoxDeliverer.GeneralWarning(Ralleria.VOCALOID.Properties.Resources.MsgBox_TrackCouldNotBeAdded);
                            transaction.Result = true;
                            break;
                        }
                        (var newUnknownTrack, var addResult) = AddTrack(VSMTrackType.Audio, isAddLast: true);
                        if (newUnknownTrack is WIVSMAudioTrack newAudioTrack && addResult == AddTrackResult.NoError)
                        {
                            workAudioTrack = newAudioTrack;
                        }
                        else
                        {
                            if (addResult != AddTrackResult.LiteLimit)
                            {
                                MessageBoxDeliverer.GeneralError(Ralleria.VOCALOID.Properties.Resources.MsgBox_Add_AudioTrack_Error);
                            }
                            else
                            {
                                MessageBoxDeliverer.GeneralWarning(Ralleria.VOCALOID.Properties.Resources.MsgBox_TrackCouldNotBeAdded);
                            }

                            transaction.Result = false;
                            return;
                        }
                    }

                    // A failed import marks the transaction failed and returns before any
                    // selection change.
                    WIVSMAudioPart constructedPart = ImportWaveFile(workAudioTrack, audioImportParam.AbsTick, filePath);
                    if (constructedPart is null)
                    {
                        transaction.Result = false;
                        return;
                    }

                    constructedParts.Add(constructedPart);
                }
            }

            using (new SelectionNotifier(sequence))
            {
                if (constructedParts.Count > 0)
                {
                    sequence.SelectPartsAndDeselectOtherParts(constructedParts);
                }
            }

            // Change ActivePart/ActiveTrack to FirstOrDefault in constructed Parts
            if (constructedParts.FirstOrDefault() is { } activePart)
            {
                sequence.SetActivePartAndTrack(activePart);

                MainWindow?.ScrollToPart(activePart, PartScrollType.PartHeadLeft);
            }
        }

        private WIVSMAudioPart ImportWaveFile(WIVSMAudioTrack audioTrack, VSMAbsTick posTick, string filePath)
        {
            if (VSMSequence is not { } vsmSequence) { return null; }

            // Inserts a part named after the file at the drop position, clamped to the song with a
            // zero length, then attaches the audio file and sets the part's region to the file's
            // length.
            var absTick = LimitOfDropPosition(posTick, VSMRelTick.Zero);
            var partName = Path.GetFileNameWithoutExtension(filePath);
            var workPart = audioTrack.InsertPart(absTick, partName);
            if (workPart is null) { return null; }

            string tempFolderPath = Path.GetTempPath();
            string fileName = Path.GetFileName(filePath);
            string tempFilePath = Path.Combine(tempFolderPath, fileName);

            // Picks a free name in the temp folder by putting a counter before the extension:
            // take.wav, then take1.wav, take2.wav and so on while each exists.
            int num = 1;
            while (File.Exists(tempFilePath))
            {
                var fileNameOnly = Path.GetFileNameWithoutExtension(fileName);
                var extension = Path.GetExtension(fileName);
                var newTempFileName = fileNameOnly + num.ToString(CultureInfo.InvariantCulture) + extension;
                tempFilePath = Path.Combine(tempFolderPath, newTempFileName);
                num++;
            }

            using (var renderer = new ResampleRenderer())
            {
                var resultRender = renderer.RenderAudioFile(filePath, tempFilePath);
                // The file is rendered into the temp path; HaveNoUseRenderer means no rendering
                // was done and the source file itself is used, while any other error shows the
                // load error and returns null.
                if (resultRender == WORError.HaveNoUseRenderer)
                {
                    tempFilePath = filePath;
                }
                else if (resultRender != WORError.None)
                {
                    MessageBoxDeliverer.GeneralError(Ralleria.VOCALOID.Properties.Resources.MsgBox_Load_WavFile_Error);
                    return null;
                }
            }

            // The wave file is read only to get its play time in seconds; a read error shows the
            // load error and returns null.
            WaveFile waveFile = new WaveFile();
            if (waveFile.ReadWave(tempFilePath, true) != WaveFileError.None)
            {
                MessageBoxDeliverer.GeneralError(Ralleria.VOCALOID.Properties.Resources.MsgBox_Load_WavFile_Error);
                return null;
            }

            var timeLength = waveFile.PlayTimeSec;

            // The length in ticks comes from the sequence's time-to-tick mapping starting at the
            // part's position, so the same file spans more or fewer ticks depending on the tempo
            // there; the region then runs from 0 to that many ticks.
            var absEndTick = vsmSequence.GetTickFromTime(absTick, timeLength);
            var regionLimit = absEndTick - absTick;
            workPart.Region = new VSMAudioPartRegion(0, (int)regionLimit.Value);

            // The part keeps the temp path, or the source path when nothing was rendered, as its
            // original wave file; failure returns null.
            if (!workPart.SetOriginalWaveFile(tempFilePath, ""))
            {
                return null;
            }

            return workPart;
        }

        /// <summary>
        /// Keeps a drop inside the song: a negative tick becomes 0, and a drop whose end would pass
        /// SongEndTick is pulled back so it ends exactly there; with the song end at S, a drop at S
        /// - 100 lasting 300 ticks starts at S - 300.
        /// </summary>
        public VSMAbsTick LimitOfDropPosition(VSMAbsTick dropPosTick, VSMRelTick durationTick)
        {
            if (dropPosTick < 0)
            {
                return VSMAbsTick.Zero;
            }
            else if (SongEndTick < (dropPosTick + durationTick))
            {
                return (SongEndTick - durationTick);
            }
            else
            {
                return dropPosTick;
            }
        }
    }
}
