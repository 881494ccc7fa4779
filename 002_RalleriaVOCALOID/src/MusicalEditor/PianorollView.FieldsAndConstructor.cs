/*
 * Holds the state and setup for a WPF piano-roll view: the public properties read and write
 * dependency-property values, and the fields keep rendering brushes and pens, transforms, and
 * note-edit state. The constructor loads the XAML and then gives sixteen layered canvases the same
 * ScaleTransform, so one zoom change rescales every layer together. It then binds the context
 * menu's placement rectangle to this view's own property, and defers any further setup to the
 * Loaded event.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.MusicalEditor
{
    /// <summary>
    /// PianorollView.xaml の相互作用ロジック
    /// </summary>
    public partial class PianorollView : ViewBase
    {
        #region View 部分
        /// <summary>
        /// Wraps a dependency property through GetValue and SetValue, so values set by bindings,
        /// styles or animation are what the getter returns.
        /// </summary>
        public double ViewCanvasHorizontalZoom
        {
            get { return (double)this.GetValue(ViewCanvasHorizontalZoomProperty); }
            set { this.SetValue(ViewCanvasHorizontalZoomProperty, value); }
        }

        public double ViewCanvasVerticalZoom
        {
            get { return (double)this.GetValue(ViewCanvasVerticalZoomProperty); }
            set { this.SetValue(ViewCanvasVerticalZoomProperty, value); }
        }

        /// <summary>
        /// Scroll position and viewport size are held as dependency properties, so they can be
        /// bound two ways to a scrolling host instead of being computed here.
        /// </summary>
        public double HorizontalOffset
        {
            get { return (double)this.GetValue(HorizontalOffsetProperty); }
            set { this.SetValue(HorizontalOffsetProperty, value); }
        }

        public double VerticalOffset
        {
            get { return (double)this.GetValue(VerticalOffsetProperty); }
            set { this.SetValue(VerticalOffsetProperty, value); }
        }

        public double ViewportWidth
        {
            get { return (double)this.GetValue(ViewportWidthProperty); }
            set { this.SetValue(ViewportWidthProperty, value); }
        }

        public double ViewportHeight
        {
            get { return (double)this.GetValue(ViewportHeightProperty); }
            set { this.SetValue(ViewportHeightProperty, value); }
        }

        /// <summary>
        /// The constructor binds this value one-way into the context menu's PlacementRectangle, so
        /// assigning it changes where the menu opens next.
        /// </summary>
        public Rect ContextMenuPlacementRectangle
        {
            get { return (Rect)this.GetValue(ContextMenuPlacementRectangleProperty); }
            set { this.SetValue(ContextMenuPlacementRectangleProperty, value); }
        }
        #endregion

        #region EditMode
        /// <summary>
        /// Current edit mode for the view; the brush and pen groups below carry one variant for
        /// each mode family.
        /// </summary>
        public EditModeME EditMode
        {
            get { return (EditModeME)this.GetValue(EditModeProperty); }
            set { this.SetValue(EditModeProperty, value); }
        }
        #endregion

        #region LastGuideSoundNumber
        /// <summary>
        /// Plain auto-property, unlike its neighbours: it raises no change notification and cannot
        /// be the target of a binding.
        /// </summary>
        public int LastGuideSoundNumber { get; set; }
        #endregion

        #region SongPosition
        /// <summary>
        /// Playback position in absolute ticks; songPosTranslate and pathSongPos are the fields
        /// kept for drawing it.
        /// </summary>
        public VSMAbsTick SongPosition
        {
            get { return (VSMAbsTick)this.GetValue(SongPositionProperty); }
            set { this.SetValue(SongPositionProperty, value); }
        }
        #endregion

        #region 静的変数
        /// <summary>
        /// Each accessor in this chain uses null-conditional access, so with no running
        /// Application, no main window, or a main window of another type, MainWin, MainVM and
        /// TrackEditorVM all yield null instead of throwing.
        /// </summary>
        private static MainWindow MainWin { get { return Application.Current?.MainWindow as MainWindow; } }
        private static MainViewModel MainVM { get { return MainWin?.DataContext as MainViewModel; } }
        /// <summary>
        /// Instance accessor that depends on the DataContext at the moment it is read, so it is
        /// null before a MusicalEditorViewModel has been assigned.
        /// </summary>
        private MusicalEditorViewModel MusicalEditorVM { get { return this.DataContext as MusicalEditorViewModel; } }
        private static Ralleria.VOCALOID.TrackEditor.TrackEditorViewModel TrackEditorVM { get { return MainVM?.TrackEditorVM; } }
        /// <summary>
        /// Returns the same fixed 5.0 on every read; it is a getter rather than a const, so it is
        /// evaluated at each use.
        /// </summary>
        private static double RangeNearFindNote { get { return 5.0; } }


        /// <summary>
        /// 音程線を表示するときの太さ
        /// </summary>
        private static double PitchThickness { get { return 2.0; } }


        /// <summary>
        /// 強調中の音程線の色の変更に使う値
        /// </summary>
        private static float HoldingPitchBrighteningAddValue { get { return -0.1f; } }
        #endregion

        #region メンバ変数
        // Toolbarの状態を ToolBoxエリアに表示できるようにするため
        public event PianorollViewHideToolGroupListEvent HideToolGroupList;

        /// <summary>
        /// None of these fields is set by an initializer or the constructor, so each starts at its
        /// default (0.0, false, the first enum value, a zero Thickness).
        /// </summary>
        private double drawHeight;
        private bool isMoveNotePrepared;
        private QuantizeTypeEnum quantizeForMoveNote;
        private Thickness tmpMargin;
        /// <summary>
        /// Readonly and never assigned here, so it always holds the default Point (0,0).
        /// </summary>
        private readonly Point zeroPoint;

        /// <summary>
        /// One instance shared by every canvas in the constructor; it is readonly so the reference
        /// cannot be replaced, which would break that sharing, while ScaleX and ScaleY stay free to
        /// change.
        /// </summary>
        private readonly ScaleTransform scaleTransform = new ScaleTransform(1.0, 1.0);
        /// <summary>
        /// Starts with no offset; moving it changes where pathSongPos is drawn without rebuilding
        /// the path geometry.
        /// </summary>
        private readonly TranslateTransform songPosTranslate = new TranslateTransform(0.0, 0.0);
        private readonly Path pathSongPos = new Path();
        /// <summary>
        /// Readonly only fixes the list reference; its contents can still be added to and cleared.
        /// </summary>
        private readonly List<VSMAbsTick> noteSnapPositionList = new List<VSMAbsTick>();

        /// <summary>
        /// Note
        /// </summary>
        private Brush brushBackground;
        /// <summary>
        /// The brushes and pens from here on have no initializer and are not touched by the
        /// constructor, so they are null right after construction.
        /// </summary>
        private Brush brushBlackKeyBackground;
        private Brush brushKeyBorder;
        private Brush brushMeasure;
        private Brush brushBeat;
        private Brush brushQuantize;
        private Brush brushNoteFrame;
        private Brush brushNoteFill;
        private Brush brushLyricFontWhenLetterMode;
        private Brush brushLyricFontWhenPhoneticSymbolMode;
        private Brush brushPhonemeFontWhenLetterMode;
        private Brush brushPhonemeFontWhenPhoneticSymbolMode;
        private Pen penNoteFrame;
        private Pen penBrokenSelectedNoteFrame;

        /// <summary>
        /// Vibrato
        /// </summary>
        private BrushBox vibratoPitchCurveVibratoModeNormalBrushBox;
        /// <summary>
        /// BrushBox and PenBox fields come in matching pairs, one per mode variant, so each brush
        /// below has a pen counterpart with the same suffix.
        /// </summary>
        private BrushBox vibratoPitchCurveVibratoModeInactiveBrushBox;
        private BrushBox vibratoPitchCurvePitchModeNormalBrushBox;
        private BrushBox vibratoPitchCurvePitchModeInactiveBrushBox;
        private BrushBox vibratoPitchCurvePitchPencilOrPitchEraserModeBrushBox;
        private BrushBox vibratoPitchCurveOtherModeBrushBox;
        private PenBox vibratoPitchCurveVibratoModeNormalPenBox;
        private PenBox vibratoPitchCurveVibratoModeInactivePenBox;
        private PenBox vibratoPitchCurvePitchModeNormalPenBox;
        private PenBox vibratoPitchCurvePitchModeInactivePenBox;
        private PenBox vibratoPitchCurvePitchPencilOrPitchEraserModePenBox;
        private PenBox vibratoPitchCurveOtherModePenBox;

        /// <summary>
        /// PitchBend
        /// </summary>
        private BrushBox pitchBendPitchCurvePitchModeNormalBrushBox;
        private BrushBox pitchBendPitchCurvePitchModeInactiveBrushBox;
        private BrushBox pitchBendPitchCurveVibratoModeNormalBrushBox;
        private BrushBox pitchBendPitchCurveVibratoModeInactiveBrushBox;
        private BrushBox pitchBendPitchCurvePitchPencilOrPitchEraserModeBrushBox;
        private BrushBox pitchBendPitchCurveOtherModeBrushBox;
        private PenBox pitchBendPitchCurvePitchModeNormalPenBox;
        private PenBox pitchBendPitchCurvePitchModeInactivePenBox;
        private PenBox pitchBendPitchCurveVibratoModeNormalPenBox;
        private PenBox pitchBendPitchCurveVibratoModeInactivePenBox;
        private PenBox pitchBendPitchCurvePitchPencilOrPitchEraserModePenBox;
        private PenBox pitchBendPitchCurveOtherModePenBox;

        /// <summary>
        /// EditedPitchCurve
        /// </summary>
        private BrushBox highlightPitchCurveBrushBox;
        private BrushBox editedPitchCurvePitchPencilOrPitchEraserModeBrushBox;
        private BrushBox editedPitchCurveOtherModeBrushBox;
        private PenBox highlightPitchCurvePenBox;
        private PenBox editedPitchCurvePitchPencilOrPitchEraserModePenBox;
        private PenBox editedPitchCurveOtherModePenBox;
        private Brush brushEditingPitchCurve;
        private Pen penEditingPitchCurve;

        /// <summary>
        /// Amplitude
        /// </summary>
        private Brush brushAmplitudeCurve;
        private Pen penAmplitudeCurve;
        private Brush brushAmplitudeCurveHighlight;
        private Pen penAmplitudeCurveHighlight;

        /// <summary>
        /// Emotion
        /// </summary>
        private Brush brushEmotionNoteFrame;
        private Pen penEmotionNoteFrame;
        private Brush brushEmotionNoteFill;
        private Pen penEmotionNoteSelectedFrame;

        /// <summary>
        /// RenderedWaveSummary
        /// </summary>
        private Brush brushRenderedWave;
        private Pen penRenderedWave;

        /// <summary>
        /// Dotted quarter note highlight
        /// </summary>
        private Brush brushDottedNoteHighlight;

        /// <summary>
        /// PhonemeTiming
        /// </summary>
        private Brush brushPhonemeTimingNormalLine;
        private Brush brushPhonemeTimingDraggingLine;
        private Brush brushPhonemeTimingHighlightLine;
        private Brush brushPhonemeTimingHighlightFill;
        private Pen penPhonemeTimingNormalLine;
        private Pen penPhonemeTimingDraggingLine;
        private Pen penPhonemeTimingHighlightLine;
        private Pen penPhonemeTimingDisabledLine;

        /// <summary>
        /// EditHandle
        /// </summary>
        private Brush brushMouseOverEditHandleFrame;
        private Brush brushDraggingHandleFrame;
        private Brush brushTransparentEditHandleFrame;
        private Brush brushEditHandleFill;
        private Brush brushMouseOverEditHandleFill;
        private Brush brushDraggingHandleFill;
        private Brush brushTransparentEditHandleFill;
        private Pen penMouseOverEditHandleFrame;
        private Pen penDraggingHandleFrame;
        private Pen penSpeechBubbleFrame;
        private Pen penTransparentEditHandleFrame;

        /// <summary>
        /// 選択中ノート枠
        /// </summary>
        private Brush brushNoteSelectedFrame;

        /// <summary>
        /// 長さ調整中のノートパラメータ
        /// </summary>
        private InsertNoteParameter insertNoteParameter;
        /// <summary>
        /// Like insertNoteParameter, null until an insert or resize operation stores its state
        /// here.
        /// </summary>
        private ResizeNoteParameter resizeNoteParameter;
        #endregion

        /// <summary>
        /// Runs InitializeComponent first; every x-prefixed element used below is created by it, so
        /// touching them earlier would throw a NullReferenceException.
        /// </summary>
        public PianorollView()
        {
            InitializeComponent();

            // All sixteen layers get the same transform object instead of copies, so with ScaleX =
            // 2 every layer doubles in width together and the layers stay aligned.
            this.xTempObjectCanvas.RenderTransform = this.scaleTransform;
            this.xNomineeCanvas.RenderTransform = this.scaleTransform;
            this.xPartNameCanvas.RenderTransform = this.scaleTransform;
            this.xGuideCanvas.RenderTransform = this.scaleTransform;
            this.xOutsideActivePartCanvas.RenderTransform = this.scaleTransform;
            this.xPhonemeTimingBoundaryLineCanvas.RenderTransform = this.scaleTransform;
            this.xPhonemeCanvas.RenderTransform = this.scaleTransform;
            this.xLyricCanvas.RenderTransform = this.scaleTransform;
            this.xVibratoPitchCurveCanvas.RenderTransform = this.scaleTransform;
            this.xPitchBendPitchCurveCanvas.RenderTransform = this.scaleTransform;
            this.xEditedPitchCurveCanvas.RenderTransform = this.scaleTransform;
            this.xAmplitudeCurveCanvas.RenderTransform = this.scaleTransform;
            this.xRenderedWaveCanvas.RenderTransform = this.scaleTransform;
            this.xNoteInsideActiveTrackCanvas.RenderTransform = this.scaleTransform;
            this.xNoteOutsideActiveTrackCanvas.RenderTransform = this.scaleTransform;
            this.xBaseCanvas.RenderTransform = this.scaleTransform;

            // Source is the view itself rather than the DataContext, so the binding works even
            // while no view model is assigned.
            Binding binding = new Binding("ContextMenuPlacementRectangle")
            {
                Source = this,
                Mode = BindingMode.OneWay
            };
            // OneWay means changes flow only from the view property to the menu; the menu's own
            // placement changes are not written back.
            BindingOperations.SetBinding(this.xContextMenu,
                                         ContextMenu.PlacementRectangleProperty,
                                         binding);


            // Work that needs the visual tree to be fully loaded is deferred to OnLoaded rather
            // than done in the constructor.
            this.Loaded += OnLoaded;
        }
    }
}
