/*
 * Backs the piano-roll editor of a MIDI track. It turns zoom slider values into pixel geometry and
 * converts between view x/y and ticks or note numbers. It edits notes, lyrics and control
 * parameters of the active track and part, fills the part info combo lists, and picks the score
 * and sample sources the views draw from. Zoom, grid and mode values are WPF dependency
 * properties; their change callbacks recompute derived widths and heights and raise
 * UpdateViewEvent with a flag naming what changed. Model changes arrive through the sequence's
 * update observer and renderer observer, which are hooked only after ConnectUpdateViewModel
 * subscribes to the main view model and that view model reports the observers changed. Edits run
 * inside using-scoped Transaction objects, often with a SelectionNotifier; each sets the
 * transaction's Result from every model call and returns at the first failure.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Ralleria.VOCALOID.Design;
using Ralleria.VOCALOID.Design.UI;
using Ralleria.VOCALOID.G2PA;
using Ralleria.VOCALOID.VDM;
using Ralleria.VOCALOID.VSM;
using Ralleria.VOCALOID.VSStyle;
using Ralleria.VOCALOID.TrackEditor;
using Ralleria.VOCALOID.Properties;

namespace Ralleria.VOCALOID.MusicalEditor
{
    using static Ralleria.VOCALOID.Design.UI.Musical;
    using BarList = List<Bar>;
    using MidiCtrlList = List<WIVSMMidiController>;
    using NoteList = List<WIVSMNote>;
    using RelPosTickCtrlTuple = Tuple<WIVSMMidiController, VSMRelTick>;
    using PhonemeRuleTuple = Tuple<int, string, string>;
    using NormalizingNoteTuple = Tuple<WIVSMNote, VSMRelTick>;
    using RobotVoiceComboItems = ObservableCollection<RobotVoiceComboBoxItem>;
    using BreathComboItems = ObservableCollection<BreathComboBoxItem>;
    using TakeComboItems = ObservableCollection<TakeComboBoxItem>;
    using XSynthesizableVoiceBanks = ObservableCollection<KeyValuePair<string, string>>;
    /// <summary>
    /// Derives from EditorViewModelBase, which supplies the zoom range and initial zoom properties
    /// that the constructor fills from Musical constants and user settings.
    /// </summary>
    public class MusicalEditorViewModel : EditorViewModelBase
    {
        #region attribution

        /// <summary>
        /// Height of the scroll bar under the parameter area. The closed area is exactly this tall,
        /// and ViewHeight subtracts it, so a closed area leaves 0 px for drawing parameters.
        /// </summary>
        private const double scrollBarHeight = 19.0;

        /// <summary>
        /// Width of a tool button that is shown; both tool button width properties below default to
        /// it. Setting one of them to editToolButtonHiddenWidth (0) collapses the button.
        /// </summary>
        public static readonly double editToolButtonShownWidth = 38.0;
        public static readonly double editToolButtonHiddenWidth = 0.0;

        /// <summary>
        /// Reuses TrackEditorViewModel's song-end property definition; this class only reads it,
        /// through SongEndTick.
        /// </summary>
        private static readonly DependencyProperty SongEndProperty =
        TrackEditorViewModel.SongEndProperty.AddOwner (typeof (MusicalEditorViewModel));

        /// <summary>
        /// Scrollable width of the whole song in pixels. Only the horizontal zoom callback writes
        /// it, as MeasureWidth times General.MeasureCount.
        /// </summary>
        private static readonly DependencyProperty SongWidthProperty =
        DependencyProperty.Register (
            nameof (SongWidth),
            typeof (double),
            typeof (MusicalEditorViewModel)
            );

        /// <summary>
        /// Height of the full keyboard in pixels, written only by the vertical zoom callback as
        /// OneKeyHeight times MainViewModel.MaxKeyCount.
        /// </summary>
        private static readonly DependencyProperty AllKeyHeightProperty =
        DependencyProperty.Register (
            nameof (AllKeyHeight),
            typeof (double),
            typeof (MusicalEditorViewModel)
            );

        /// <summary>
        /// Horizontal zoom slider value. Its change callback is where WholeNoteWidth, BeatWidth,
        /// MeasureWidth and SongWidth are recomputed, so every tick-to-pixel conversion in this
        /// class follows the last value set here.
        /// </summary>
        private static readonly DependencyProperty SliderHorizontalZoomProperty =
        DependencyProperty.Register (
            nameof (SliderHorizontalZoom),
            typeof (double),
            typeof (MusicalEditorViewModel),
            new PropertyMetadata (
                0.0,
                (d, e) =>
                {
                    if (d is not MusicalEditorViewModel vm)
                    {
                        return;
                    }
                    // When no zoom anchor is pending and the song position's x lies within the
                    // parameter viewer's visible span, both edges included, that x is stored in
                    // HorizontalZoomCenter. A pending anchor is kept as it is, and without a
                    // parameter viewer nothing is stored.
                    ZoomScrollViewer? paramViewer = vm.ParameterViewer;
                    if (paramViewer is not null)
                    {
                        if (!vm.HorizontalZoomCenter.HasValue)
                        {
                            double songPosX = vm.CalcTickToViewPosition (vm.SongPosition);
                            if (paramViewer.HorizontalOffset <= songPosX &&
                                songPosX <= paramViewer.HorizontalOffset + paramViewer.ViewportWidth)
                            {
                                vm.HorizontalZoomCenter = songPosX;
                            }
                        }
                    }
                    // The slider value becomes a magnitude through the shared Musical conversion,
                    // using the horizontal rate, minimum range and step constants.
                    vm.HorizontalZoomMagnitude = ZoomSliderValueToMagnitude (
                        (double) e.NewValue, horizontalZoomRate, minHorizontalZoomRange, horizontalZoomStep);
                    // The canvas factor is the new magnitude divided by the magnitude of
                    // ViewDrawHorizontalZoom; e.g. 2.0 over 1.6 gives 1.25, and the factor is 1
                    // when both values match.
                    double mag = ZoomSliderValueToMagnitude (
                    vm.ViewDrawHorizontalZoom, horizontalZoomRate, minHorizontalZoomRange, horizontalZoomStep);
                    vm.ViewCanvasHorizontalZoom = vm.HorizontalZoomMagnitude / mag;

                    // Every width scales linearly with the magnitude: doubling it doubles
                    // WholeNoteWidth, BeatWidth, MeasureWidth and SongWidth, and with them
                    // WidthPerTick and WidthPerQuantize.
                    vm.WholeNoteWidth = General.WholeNoteBaseWidth * vm.HorizontalZoomMagnitude;
                    vm.BeatWidth = General.BeatBaseWidth * vm.HorizontalZoomMagnitude;
                    vm.MeasureWidth = vm.BeatWidth * General.BeatCount;
                    vm.SongWidth = vm.MeasureWidth * General.MeasureCount;
                })
            );
        /// <summary>
        /// Vertical zoom slider value; its callback recomputes OneKeyHeight, AllKeyHeight and the
        /// vertical canvas factor.
        /// </summary>
        private static readonly DependencyProperty SliderVerticalZoomProperty =
        DependencyProperty.Register (
            nameof (SliderVerticalZoom),
            typeof (double),
            typeof (MusicalEditorViewModel),
            new PropertyMetadata (
                0.0,
                (d, e) =>
                {
                    if (d is not MusicalEditorViewModel vm)
                    {
                        return;
                    }
                    // Both values are rounded to one decimal with halves away from zero (2.25
                    // becomes 2.3, -2.25 becomes -2.3) before conversion. The horizontal callback
                    // does no such rounding.
                    double viewZoom = Math.Round ((double) e.NewValue, 1, MidpointRounding.AwayFromZero);
                    double viewDrawZoom = Math.Round (vm.ViewDrawVerticalZoom, 1, MidpointRounding.AwayFromZero);
                    vm.VerticalZoomMagnitude = ZoomSliderValueToMagnitude (
                        viewZoom, verticalZoomRate, minVerticalZoomRange, verticalZoomStep);
                    double mag = ZoomSliderValueToMagnitude (
                    viewDrawZoom, verticalZoomRate, minVerticalZoomRange, verticalZoomStep);
                    // Vertical canvas factor: the slider's magnitude over the magnitude of the
                    // rounded ViewDrawVerticalZoom, computed the same way as the horizontal one.
                    vm.ViewCanvasVerticalZoom = vm.VerticalZoomMagnitude / mag;
                    // Row height scales with the magnitude, and AllKeyHeight covers MaxKeyCount
                    // rows; e.g. 10 px rows over 128 keys give 1280 px.
                    vm.OneKeyHeight = General.KeyBaseHeight * vm.VerticalZoomMagnitude;
                    vm.AllKeyHeight = vm.OneKeyHeight * MainViewModel.MaxKeyCount;
                })
            );
        /// <summary>
        /// Scale factor applied on top of the drawn content, written by the zoom callbacks as
        /// slider magnitude over the magnitude of the paired ViewDraw value.
        /// </summary>
        public static readonly DependencyProperty ViewCanvasHorizontalZoomProperty =
        DependencyProperty.Register (
            nameof (ViewCanvasHorizontalZoom),
            typeof (double),
            typeof (MusicalEditorViewModel)
            );
        public static readonly DependencyProperty ViewCanvasVerticalZoomProperty =
        DependencyProperty.Register (
            nameof (ViewCanvasVerticalZoom),
            typeof (double),
            typeof (MusicalEditorViewModel)
            );
        /// <summary>
        /// Second horizontal zoom value paired with the slider. A change only recomputes the
        /// horizontal canvas factor against the current slider magnitude; the widths are left as
        /// they are.
        /// </summary>
        private static readonly DependencyProperty ViewDrawHorizontalZoomProperty =
        DependencyProperty.Register (
            nameof (ViewDrawHorizontalZoom),
            typeof (double),
            typeof (MusicalEditorViewModel),
            new PropertyMetadata (
                0.0,
                (d, e) =>
                {
                    if (d is not MusicalEditorViewModel vm)
                    {
                        return;
                    }
                    double mag = ZoomSliderValueToMagnitude (
                        (double) e.NewValue, horizontalZoomRate, minHorizontalZoomRange, horizontalZoomStep);
                    vm.ViewCanvasHorizontalZoom = vm.HorizontalZoomMagnitude / mag;
                })
            );
        /// <summary>
        /// Rounded like the slider value in the vertical slider callback, so both sides of the
        /// vertical ratio use one-decimal values.
        /// </summary>
        private static readonly DependencyProperty ViewDrawVerticalZoomProperty =
        DependencyProperty.Register (
            nameof (ViewDrawVerticalZoom),
            typeof (double),
            typeof (MusicalEditorViewModel),
            new PropertyMetadata (
                0.0,
                (d, e) =>
                {
                    if (d is not MusicalEditorViewModel vm)
                    {
                        return;
                    }
                    double viewDrawZoom = Math.Round ((double) e.NewValue, 1, MidpointRounding.AwayFromZero);
                    double mag = ZoomSliderValueToMagnitude (
                        viewDrawZoom, verticalZoomRate, minVerticalZoomRange, verticalZoomStep);
                    vm.ViewCanvasVerticalZoom = vm.VerticalZoomMagnitude / mag;
                })
            );
        /// <summary>
        /// Both tool button widths start at the shown width.
        /// </summary>
        private static readonly DependencyProperty MidiAIOnlyEditToolButtonWidthProperty =
        DependencyProperty.Register (
            "MidiAIEditToolButtonWidth",
            typeof (double),
            typeof (MusicalEditorViewModel),
            new PropertyMetadata (
                editToolButtonShownWidth
                )
            );
        private static readonly DependencyProperty MidiOnlyEditToolButtonWidthProperty =
        DependencyProperty.Register (
            "MidiEditToolButtonWidth",
            typeof (double),
            typeof (MusicalEditorViewModel),
            new PropertyMetadata (
                editToolButtonShownWidth
                )
            );
        /// <summary>
        /// Snap grid. A change raises QuantizeChanged with no extra data; the value also feeds
        /// TickPerQuantize, WidthPerQuantize and the default snapping of CalcViewPositionToTick.
        /// </summary>
        private static readonly DependencyProperty QuantizeProperty =
        DependencyProperty.Register (
            nameof (Quantize),
            typeof (QuantizeTypeEnum),
            typeof (MusicalEditorViewModel),
            new PropertyMetadata (
                QuantizeTypeEnum.Off,
                (d, e) =>
                {
                    if (d is not MusicalEditorViewModel vm)
                    {
                        return;
                    }
                    vm.UpdateViewEvent?.Invoke (vm, UpdateViewTypeFlag.QuantizeChanged, null, null);
                })
            );

        /// <summary>
        /// Item source for the voice bank combo box; UpdatePartInfoVoiceBankList clears and refills
        /// this collection in place rather than replacing it.
        /// </summary>
        private static readonly DependencyProperty PartInfoVoiceBanksProperty =
        DependencyProperty.Register (
            nameof (PartInfoVoiceBanks),
            typeof (ObservableCollection<VoiceBank>),
            typeof (MusicalEditorViewModel),
            new PropertyMetadata (
                new ObservableCollection<VoiceBank>()
                )
            );
        /// <summary>
        /// Style combo items; UpdatePartInfoStyleList refills them together with the
        /// partInfoVSStyles list that holds the matching style objects.
        /// </summary>
        private static readonly DependencyProperty PartInfoStylesProperty =
        DependencyProperty.Register (
            nameof (PartInfoStyles),
            typeof (ObservableCollection<StyleComboBoxItem>),
            typeof (MusicalEditorViewModel),
            new PropertyMetadata (
                new ObservableCollection<StyleComboBoxItem>()
                )
            );
        /// <summary>
        /// Robot voice combo items, one per VSMRobotVoiceMode value while a part is active and none
        /// otherwise.
        /// </summary>
        private static readonly DependencyProperty PartInfoRobotVoicesProperty =
        DependencyProperty.Register (
            nameof (PartInfoRobotVoices),
            typeof (RobotVoiceComboItems),
            typeof (MusicalEditorViewModel),
            new PropertyMetadata (
                new RobotVoiceComboItems()
                )
            );
        /// <summary>
        /// Breath combo items, copied from the active part's AvailableBreathItems.
        /// </summary>
        private static readonly DependencyProperty PartInfoBreathsProperty =
        DependencyProperty.Register (
            nameof (PartInfoBreaths),
            typeof (BreathComboItems),
            typeof (MusicalEditorViewModel),
            new PropertyMetadata (
                new BreathComboItems()
                )
            );
        /// <summary>
        /// Take combo items, one per lane of the active part's take effect; refilled only while the
        /// active track is of type MidiAi.
        /// </summary>
        private static readonly DependencyProperty PartInfoTakesProperty =
        DependencyProperty.Register (
            nameof (PartInfoTakes),
            typeof (TakeComboItems),
            typeof (MusicalEditorViewModel),
            new PropertyMetadata (
                new TakeComboItems()
                )
            );
        /// <summary>
        /// Name of the active part's primary voice bank with one space added on each side, or empty
        /// unless the active track is of type Midi; set by UpdateXSynthPrimaryVoiceName.
        /// </summary>
        private static readonly DependencyProperty XSynthPrimaryVoiceNameProperty =
        DependencyProperty.Register (
            nameof (XSynthPrimaryVoiceName),
            typeof (string),
            typeof (MusicalEditorViewModel),
            new PropertyMetadata (
                string.Empty
                )
            );
        /// <summary>
        /// Secondary voice bank name in the same format, set by UpdateXSynthSecondaryVoiceName.
        /// </summary>
        private static readonly DependencyProperty XSynthSecondaryVoiceNameProperty =
        DependencyProperty.Register (
            nameof (XSynthSecondaryVoiceName),
            typeof (string),
            typeof (MusicalEditorViewModel),
            new PropertyMetadata (
                string.Empty
                )
            );
        /// <summary>
        /// Display name and component ID pairs for the voice banks the database reports as
        /// combinable with the primary one; filled by UpdateXSynthesizableVoiceBanks.
        /// </summary>
        private static readonly DependencyProperty XSynthesizableVoiceBanksProperty =
        DependencyProperty.Register (
            nameof (XSynthesizableVoiceBanks),
            typeof (XSynthesizableVoiceBanks),
            typeof (MusicalEditorViewModel),
            new PropertyMetadata (
                new XSynthesizableVoiceBanks()
                )
            );
        /// <summary>
        /// Lyric input mode; each change raises LyricInputModeChanged with no extra data.
        /// </summary>
        private static readonly DependencyProperty LyricInputModeProperty =
        DependencyProperty.Register (
            nameof (LyricInputMode),
            typeof (LyricInputModeEnum),
            typeof (MusicalEditorViewModel),
            new PropertyMetadata (
                LyricInputModeEnum.Letter,
                (d, e) =>
                {
                    if (d is not MusicalEditorViewModel vm)
                    {
                        return;
                    }
                    vm.UpdateViewEvent?.Invoke (vm, UpdateViewTypeFlag.LyricInputModeChanged, null, null);
                })
            );
        /// <summary>
        /// Plain flag with no change callback; nothing in this class reads it other than its
        /// wrapper.
        /// </summary>
        private static readonly DependencyProperty AttackReleaseEffectModeProperty =
        DependencyProperty.Register (
            nameof (AttackReleaseEffectMode),
            typeof (bool),
            typeof (MusicalEditorViewModel)
            );
        /// <summary>
        /// Reuses MainViewModel's auto-scroll property definition; the wrapper here only reads it.
        /// </summary>
        private static readonly DependencyProperty AutoScrollModeProperty =
        MainViewModel.AutoScrollModeProperty.AddOwner (typeof (MusicalEditorViewModel));

        /// <summary>
        /// Commands are static, so all instances of this view model expose the same command
        /// objects.
        /// </summary>
        public static DelegateCommand SetArrowEditModeCommand { get; private set; } = new SetArrowEditModeCommand();

        public static DelegateCommand SetPencilEditModeCommand { get; private set; } = new SetPencilEditModeCommand();

        public static DelegateCommand SetLineEditModeCommand { get; private set; } = new SetLineEditModeCommand();

        public static DelegateCommand SetScissorsEditModeCommand { get; private set; } = new SetScissorsEditModeCommand();

        public static DelegateCommand EditCutCommand { get; private set; } = new EditCutCommand();

        public static DelegateCommand EditCopyCommand { get; private set; } = new EditCopyCommand();

        public static DelegateCommand EditPasteCommand { get; private set; } = new EditPasteCommand();

        public static DelegateCommand EditRemoveCommand { get; private set; } = new EditRemoveCommand();

        public static DelegateCommand EditDuplicateCommand { get; private set; } = new EditDuplicateCommand();

        public static DelegateCommand ZoomToSelectedPartsCommand { get; private set; } = new ZoomToSelectedPartsCommand();

        public static DelegateCommand SetMarkersToSelectedPartsCommand { get; private set; } = new SetMarkersToSelectedPartsCommand();

        public static DelegateCommand SelectAllNotesCommand { get; private set; } = new SelectAllNotesCommand();

        public static DelegateCommand SelectAllControlParametersCommand { get; private set; } = new SelectAllControlParametersCommand();

        public static DelegateCommand EditSelectAllCommand { get; private set; } = new EditSelectAllCommand();

        public static DelegateCommand InsertLyricsCommand { get; private set; } = new InsertLyricsCommand();

        /// <summary>
        /// Full and half quantize share one command class and differ only in the QuantizeNotesType
        /// passed in.
        /// </summary>
        public static DelegateCommand FullQuantizeNotesCommand { get; private set; } = new QuantizeNotesCommand (QuantizeNotesCommand.QuantizeNotesType.Full);

        public static DelegateCommand HalfQuantizeNotesCommand { get; private set; } = new QuantizeNotesCommand (QuantizeNotesCommand.QuantizeNotesType.Half);

        public static DelegateCommand ResetControlParametersToDefaultCommand { get; private set; } = new ResetControlParametersToDefaultCommand();

        public static DelegateCommand ChangeInputtingModeCommand { get; private set; } = new ChangeInputtingModeCommand();

        public static DelegateCommand LyricInputModeLetterCommand { get; private set; } = new SetLyricInputModeLetterCommand();

        public static DelegateCommand LyricInputModePhoneticSymbolCommand { get; private set; } = new SetLyricInputModePhoneticSymbolCommand();

        public static DelegateCommand ConvertPhoneticSymbolsCommand { get; private set; } = new ConvertPhoneticSymbolsCommand();

        public static DelegateCommand TogglePhonemeLockCommand { get; private set; } = new TogglePhonemeLockCommand();

        public static DelegateCommand TogglePlaybackGuideSoundCommand { get; private set; } = new TogglePlaybackGuideSoundCommand();

        public static DelegateCommand ShiftLyricsLeftCommand { get; private set; } = new ShiftLyricsLeftCommand();

        public static DelegateCommand ShiftLyricsRightCommand { get; private set; } = new ShiftLyricsRightCommand();

        public static DelegateCommand ResetLyricsCommand { get; private set; } = new ResetLyricsCommand();

        public static DelegateCommand InsertRestCommand { get; private set; } = new InsertRestCommand();

        public static DelegateCommand TransposeNoteCommand { get; private set; } = new TransposeNoteCommand();

        public static DelegateCommand StaccatoNoteCommand { get; private set; } = new StaccatoNoteCommand();

        public static DelegateCommand DivideNoteCommand { get; private set; } = new DivideNoteCommand();

        public static DelegateCommand JoinNotesCommand { get; private set; } = new JoinNotesCommand();

        public static DelegateCommand ExtractLyricsCommand { get; private set; } = new ExtractLyricsCommand();

        public static DelegateCommand NormalizeNoteCommand { get; private set; } = new NormalizeNoteCommand();

        public static DelegateCommand PasteNotePropertyCommand { get; private set; } = new PasteNotePropertyCommand();

        public static DelegateCommand SplitNoteCommand { get; private set; } = new SplitNoteCommand();

        public static DelegateCommand SetEmotionEditModeCommand { get; private set; } = new SetEmotionEditModeCommand();

        public static DelegateCommand SetPitchEditModeCommand { get; private set; } = new SetPitchEditModeCommand();

        public static DelegateCommand SetPitchPencilEditModeCommand { get; private set; } = new SetPitchPencilEditModeCommand();

        public static DelegateCommand SetPitchEraserEditModeCommand { get; private set; } = new SetPitchEraserEditModeCommand();

        public static DelegateCommand SetVibratoEditModeCommand { get; private set; } = new SetVibratoEditModeCommand();

        public static DelegateCommand SetExpressionEditModeCommand { get; private set; } = new SetExpressionModeCommand();

        public static DelegateCommand SetTimingEditModeCommand { get; private set; } = new SetTimingEditModeCommand();

        public static DelegateCommand SetPaintToolGroupCommand { get; private set; } = new SetPaintToolGroupCommand();

        public static DelegateCommand SelectPaintToolGroupCommand { get; private set; } = new SelectPaintToolGroupCommand();

        public static DelegateCommand SetPitchToolGroupCommand { get; private set; } = new SetPitchToolGroupCommand();

        public static DelegateCommand SelectPitchToolGroupCommand { get; private set; } = new SelectPitchToolGroupCommand();

        public static DelegateCommand CloseControlParameterAreaCommand { get; private set; } = new CloseControlParameterAreaCommand();

        public static DelegateCommand ToggleRobotVoiceBypassCommand { get; private set; } = new ToggleRobotVoiceBypassCommand();

        public static DelegateCommand ToggleBreathBypassCommand { get; private set; } = new ToggleBreathBypassCommand();

        /// <summary>
        /// All grid commands are ChangeQuantizeCommand instances; the QuantizeChange argument picks
        /// stepping to the next or previous grid, a fixed grid, the triplet toggle or off.
        /// </summary>
        public static DelegateCommand QuantizeNextCommand { get; private set; } = new ChangeQuantizeCommand (ChangeQuantizeCommand.QuantizeChange.Next);

        public static DelegateCommand QuantizePreviousCommand { get; private set; } = new ChangeQuantizeCommand (ChangeQuantizeCommand.QuantizeChange.Previous);

        public static DelegateCommand Quantize1Command { get; private set; } = new ChangeQuantizeCommand (ChangeQuantizeCommand.QuantizeChange.One);

        public static DelegateCommand Quantize2Command { get; private set; } = new ChangeQuantizeCommand (ChangeQuantizeCommand.QuantizeChange.Half);

        public static DelegateCommand Quantize4Command { get; private set; } = new ChangeQuantizeCommand (ChangeQuantizeCommand.QuantizeChange.Quarter);

        public static DelegateCommand Quantize8Command { get; private set; } = new ChangeQuantizeCommand (ChangeQuantizeCommand.QuantizeChange.Eighth);

        public static DelegateCommand Quantize16Command { get; private set; } = new ChangeQuantizeCommand (ChangeQuantizeCommand.QuantizeChange.Sixteenth);

        public static DelegateCommand Quantize32Command { get; private set; } = new ChangeQuantizeCommand (ChangeQuantizeCommand.QuantizeChange.ThirtySecond);

        public static DelegateCommand Quantize64Command { get; private set; } = new ChangeQuantizeCommand (ChangeQuantizeCommand.QuantizeChange.SixtyFourth);

        public static DelegateCommand QuantizeTripletCommand { get; private set; } = new ChangeQuantizeCommand (ChangeQuantizeCommand.QuantizeChange.ToggleTriplet);

        public static DelegateCommand QuantizeOffCommand { get; private set; } = new ChangeQuantizeCommand (ChangeQuantizeCommand.QuantizeChange.Off);

        /// <summary>
        /// One command class serves both directions: false here, true for ForwardByGridCommand.
        /// </summary>
        public static DelegateCommand RewindByGridCommand { get; private set; } = new MoveSongPositionByGridCommand (false);

        public static DelegateCommand ForwardByGridCommand { get; private set; } = new MoveSongPositionByGridCommand (true);

        /// <summary>
        /// Reuses MainViewModel's song-position property with metadata for this type: a default of
        /// VSMAbsTick.Zero and a callback that raises SongPositionChanged on each change.
        /// </summary>
        private static readonly DependencyProperty SongPositionProperty =
        MainViewModel.SongPositionProperty.AddOwner (typeof (MusicalEditorViewModel),
        new PropertyMetadata (VSMAbsTick.Zero,
        (d, e) =>
        {
            if (d is MusicalEditorViewModel vm)
            {
                vm.UpdateViewEvent?.Invoke (vm, UpdateViewTypeFlag.SongPositionChanged, null, null);
            }
        })
        );
        private static readonly DependencyProperty IsRepeatPlaybackProperty =
        MainViewModel.IsRepeatPlaybackProperty.AddOwner (typeof (MusicalEditorViewModel));

        /// <summary>
        /// Drag-scroll amounts exposed for binding; in this class only their wrappers touch them.
        /// </summary>
        public static readonly DependencyProperty HorizontalDragScrollProperty =
        DependencyProperty.Register (nameof (HorizontalDragScroll), typeof (double), typeof (MusicalEditorViewModel));

        public static readonly DependencyProperty VerticalDragScrollProperty =
        DependencyProperty.Register (nameof (VerticalDragScroll), typeof (double), typeof (MusicalEditorViewModel));

        /// <summary>
        /// Which parameter lane is shown. A change raises DisplayControlParameterChanged with the
        /// new type as the addition argument; the type also selects the controller used by
        /// GetNumSelectedControlParameter, RemoveControlParameter and the other lane-based calls.
        /// </summary>
        public static readonly DependencyProperty ControlParameterTypeProperty =
        DependencyProperty.Register (nameof (ControlParameterType), typeof (ControlParameterTypeEnum), typeof (MusicalEditorViewModel),
        new PropertyMetadata (ControlParameterTypeEnum.Velocity, (d, e) =>
        {
            if (d is not MusicalEditorViewModel vm)
            {
                return;
            }
            vm.UpdateViewEvent?.Invoke (vm, UpdateViewTypeFlag.DisplayControlParameterChanged, null, (ControlParameterTypeEnum) e.NewValue);
        })
        );
        /// <summary>
        /// The parameter area starts closed, at the scroll bar's height.
        /// </summary>
        private static readonly DependencyProperty ControlParameterAreaHeightProperty =
        DependencyProperty.Register (nameof (ControlParameterAreaHeight), typeof (GridLength), typeof (MusicalEditorViewModel),
        new PropertyMetadata (CloseControlParameterAreaHeight));

        /// <summary>
        /// Gate checked by PlaybackGuideSound; the constructor loads it from user settings.
        /// </summary>
        public static readonly DependencyProperty IsPlaybackGuideSoundEnabledProperty =
        DependencyProperty.Register (nameof (IsPlaybackGuideSoundEnabled), typeof (bool), typeof (MusicalEditorViewModel));

        #endregion
        #region parameters

        /// <summary>
        /// Closed parameter area: only the scroll bar's height remains.
        /// </summary>
        public static GridLength CloseControlParameterAreaHeight
        {
            get
            {
                return new (scrollBarHeight);
            }
        }
        /// <summary>
        /// Height OpenParameterView uses when the saved height is below
        /// MinControlParameterAreaHeight.
        /// </summary>
        public static GridLength DefaultControlParameterAreaHeight
        {
            get
            {
                return new (200.0);
            }
        }
        /// <summary>
        /// Lower bound a saved parameter area height must reach to be reused by OpenParameterView.
        /// </summary>
        public static GridLength MinControlParameterAreaHeight
        {
            get
            {
                return new (85.0);
            }
        }
        /// <summary>
        /// Active track from the main view model, or null when there is none or it is not a
        /// WIVSMMidiTrack.
        /// </summary>
        public WIVSMMidiTrack? ActiveTrack
        {
            get
            {
                return this.MainVM?.ActiveTrack as WIVSMMidiTrack;
            }
        }
        /// <summary>
        /// Active part from the main view model, or null when there is none or it is not a
        /// WIVSMMidiPart.
        /// </summary>
        public WIVSMMidiPart? ActivePart
        {
            get
            {
                return this.MainVM?.ActivePart as WIVSMMidiPart;
            }
        }
        /// <summary>
        /// Pixels per resolution ticks, the unit CalcViewPositionToTick divides by; set only by the
        /// horizontal zoom callback.
        /// </summary>
        public double BeatWidth { private set; get; }

        public double WholeNoteWidth { private set; get; }

        /// <summary>
        /// WholeNoteWidth / 4 is one quarter's width and 120 / 60 is integer division giving 2, so
        /// the result is two quarters per second, i.e. a fixed 120 quarters a minute; the song's
        /// tempo is not read.
        /// </summary>
        public double WidthPerSecond
        {
            get
            {
                return (WholeNoteWidth / 4) * (120 / 60);
            }
        }
        /// <summary>
        /// A whole note spans resolution * 4 ticks; e.g. WholeNoteWidth 960 with a resolution of
        /// 480 gives 0.5 px per tick.
        /// </summary>
        public double WidthPerTick
        {
            get
            {
                return WholeNoteWidth / (Design.Sequence.resolution * 4);
            }
        }
        /// <summary>
        /// BeatWidth times the fixed General.BeatCount, set by the horizontal zoom callback; the
        /// song's time signatures are not consulted.
        /// </summary>
        public double MeasureWidth { private set; get; }

        /// <summary>
        /// Read from the shared song-end property; there is no setter here.
        /// </summary>
        public VSMAbsTick SongEndTick
        {
            get
            {
                return (VSMAbsTick) this.GetValue ( SongEndProperty );
            }
        }
        /// <summary>
        /// Private setter: only the horizontal zoom callback writes the song width.
        /// </summary>
        public double SongWidth
        {
            get
            {
                return (double) this.GetValue ( SongWidthProperty );
            }
            private set
            {
                this.SetValue ( SongWidthProperty, value );
            }
        }
        /// <summary>
        /// Height of one key row, set by the vertical zoom callback; all y and note-number
        /// conversions in this class use it.
        /// </summary>
        public double OneKeyHeight { private set; get; }

        /// <summary>
        /// Black key rows are exactly as tall as any other row.
        /// </summary>
        public double BlackKeyHeight
        {
            get
            {
                return OneKeyHeight;
            }
        }
        /// <summary>
        /// Private setter: only the vertical zoom callback writes the keyboard height.
        /// </summary>
        public double AllKeyHeight
        {
            get
            {
                return (double) this.GetValue ( AllKeyHeightProperty );
            }
            private set
            {
                this.SetValue ( AllKeyHeightProperty, value );
            }
        }
        /// <summary>
        /// Current height of the parameter area; ViewHeight and DrawHeight derive from it.
        /// </summary>
        public GridLength ControlParameterAreaHeight
        {
            get
            {
                return (GridLength) this.GetValue ( ControlParameterAreaHeightProperty );
            }
            set
            {
                this.SetValue ( ControlParameterAreaHeightProperty, value );
            }
        }
        public double SliderHorizontalZoom
        {
            get
            {
                return (double) this.GetValue ( SliderHorizontalZoomProperty );
            }
            set
            {
                this.SetValue ( SliderHorizontalZoomProperty, value );
            }
        }
        /// <summary>
        /// Horizontal zoom anchor in view x. The slider callback fills it only while it is null, so
        /// it must be set back to null before a later zoom can pick a new anchor.
        /// </summary>
        public double? HorizontalZoomCenter { set; get; }

        public double HorizontalScrollAfterZoom { set; get; }

        public double SliderVerticalZoom
        {
            get
            {
                return (double) this.GetValue ( SliderVerticalZoomProperty );
            }
            set
            {
                this.SetValue ( SliderVerticalZoomProperty, value );
            }
        }
        public double? VerticalZoomCenter { set; get; }

        public double VerticalScrollAfterZoom { set; get; }

        public double ViewCanvasHorizontalZoom
        {
            get
            {
                return (double) this.GetValue ( ViewCanvasHorizontalZoomProperty );
            }
            set
            {
                this.SetValue ( ViewCanvasHorizontalZoomProperty, value );
            }
        }
        public double ViewCanvasVerticalZoom
        {
            get
            {
                return (double) this.GetValue ( ViewCanvasVerticalZoomProperty );
            }
            set
            {
                this.SetValue ( ViewCanvasVerticalZoomProperty, value );
            }
        }
        public double ViewDrawHorizontalZoom
        {
            get
            {
                return (double) this.GetValue ( ViewDrawHorizontalZoomProperty );
            }
            set
            {
                this.SetValue ( ViewDrawHorizontalZoomProperty, value );
            }
        }
        public double ViewDrawVerticalZoom
        {
            get
            {
                return (double) this.GetValue ( ViewDrawVerticalZoomProperty );
            }
            set
            {
                this.SetValue ( ViewDrawVerticalZoomProperty, value );
            }
        }
        /// <summary>
        /// Plain flag, false by default; nothing in this class reads it other than its wrapper.
        /// </summary>
        public bool ShouldHoldViewCenterPositionOnZoom { set; get; } = false;

        public double MidiAIOnlyEditToolButtonWidth
        {
            get
            {
                return (double) this.GetValue ( MidiAIOnlyEditToolButtonWidthProperty );
            }
            set
            {
                this.SetValue ( MidiAIOnlyEditToolButtonWidthProperty, value );
            }
        }
        public double MidiOnlyEditToolButtonWidth
        {
            get
            {
                return (double) this.GetValue ( MidiOnlyEditToolButtonWidthProperty );
            }
            set
            {
                this.SetValue ( MidiOnlyEditToolButtonWidthProperty, value );
            }
        }
        /// <summary>
        /// Width of one grid cell: WholeNoteWidth divided by the grid's denominator, floored at
        /// 0.1. While a temporary grid is active the denominator comes from PrevQuantizeType; e.g.
        /// a 960 px whole note on a sixteenth grid gives 60.
        /// </summary>
        public double WidthPerQuantize
        {
            get
            {
                return Math.Max (WholeNoteWidth /
                (this.IsTemporaryQuantize ?
                EnumExtension.GetDenom (this.PrevQuantizeType) :
                EnumExtension.GetDenom (this.Quantize)),
                0.1);
            }
        }
        /// <summary>
        /// Ticks per grid step for the current Quantize, computed by MainViewModel with 1920 as the
        /// second argument. Unlike WidthPerQuantize it does not switch to PrevQuantizeType while a
        /// temporary grid is active.
        /// </summary>
        public int TickPerQuantize
        {
            get
            {
                return MainViewModel.GetTickPerQuantize (this.Quantize, 1920);
            }
        }
        public QuantizeTypeEnum Quantize
        {
            get
            {
                return (QuantizeTypeEnum) this.GetValue ( QuantizeProperty );
            }
            set
            {
                this.SetValue ( QuantizeProperty, value );
            }
        }
        public ObservableCollection<VoiceBank> PartInfoVoiceBanks
        {
            get
            {
                return (ObservableCollection<VoiceBank>) this.GetValue ( PartInfoVoiceBanksProperty );
            }
            private set
            {
                this.SetValue ( PartInfoVoiceBanksProperty, value );
            }
        }
        public ObservableCollection<StyleComboBoxItem> PartInfoStyles
        {
            get
            {
                return (ObservableCollection<StyleComboBoxItem>) this.GetValue ( PartInfoStylesProperty );
            }
            private set
            {
                this.SetValue ( PartInfoStylesProperty, value );
            }
        }
        public RobotVoiceComboItems PartInfoRobotVoices
        {
            get
            {
                return (RobotVoiceComboItems) this.GetValue ( PartInfoRobotVoicesProperty );
            }
            private set
            {
                this.SetValue ( PartInfoRobotVoicesProperty, value );
            }
        }
        public BreathComboItems PartInfoBreaths
        {
            get
            {
                return (BreathComboItems) this.GetValue ( PartInfoBreathsProperty );
            }
            private set
            {
                this.SetValue ( PartInfoBreathsProperty, value );
            }
        }
        public TakeComboItems PartInfoTakes
        {
            get
            {
                return (TakeComboItems) this.GetValue ( PartInfoTakesProperty );
            }
            private set
            {
                this.SetValue ( PartInfoTakesProperty, value );
            }
        }
        public string XSynthPrimaryVoiceName
        {
            get
            {
                return (string) this.GetValue ( XSynthPrimaryVoiceNameProperty );
            }
            set
            {
                this.SetValue ( XSynthPrimaryVoiceNameProperty, value );
            }
        }
        public string XSynthSecondaryVoiceName
        {
            get
            {
                return (string) this.GetValue ( XSynthSecondaryVoiceNameProperty );
            }
            set
            {
                this.SetValue ( XSynthSecondaryVoiceNameProperty, value );
            }
        }
        public XSynthesizableVoiceBanks XSynthesizableVoiceBanks
        {
            get
            {
                return (XSynthesizableVoiceBanks) this.GetValue ( XSynthesizableVoiceBanksProperty );
            }
            private set
            {
                this.SetValue ( XSynthesizableVoiceBanksProperty, value );
            }
        }
        public LyricInputModeEnum LyricInputMode
        {
            get
            {
                return (LyricInputModeEnum) this.GetValue ( LyricInputModeProperty );
            }
            set
            {
                this.SetValue ( LyricInputModeProperty, value );
            }
        }
        public bool AttackReleaseEffectMode
        {
            get
            {
                return (bool) this.GetValue ( AttackReleaseEffectModeProperty );
            }
            set
            {
                this.SetValue ( AttackReleaseEffectModeProperty, value );
            }
        }
        public AutoScrollMode AutoScrollMode
        {
            get
        {
                return (AutoScrollMode) this.GetValue ( AutoScrollModeProperty );
            }
        }
        public bool IsRepeatPlayback
        {
            get
            {
                return (bool) this.GetValue ( IsRepeatPlaybackProperty );
            }
            set
            {
                this.SetValue ( IsRepeatPlaybackProperty, value );
            }
        }
        /// <summary>
        /// Current edit tool mode; the Set*Mode methods below switch it, and SequenceChanged
        /// reinitializes it.
        /// </summary>
        public EditorModeME EditorMode { set; get; } = new();

        /// <summary>
        /// Anchor for keyboard selection changes; the non-extending left and right moves set it to
        /// the note they land on.
        /// </summary>
        public WIVSMNote? LastFocusedNote { set; get; }

        /// <summary>
        /// While true, Quantize holds a temporary grid and PrevQuantizeType the grid to restore;
        /// ClearTemporaryQuantizeSettings switches back.
        /// </summary>
        public bool IsTemporaryQuantize { set; get; }

        public QuantizeTypeEnum PrevQuantizeType { set; get; } = QuantizeTypeEnum.Off;

        public double HorizontalDragScroll
        {
            get
            {
                return (double) this.GetValue ( HorizontalDragScrollProperty );
            }
            set
            {
                this.SetValue ( HorizontalDragScrollProperty, value );
            }
        }
        public double VerticalDragScroll
        {
            get
            {
                return (double) this.GetValue ( VerticalDragScrollProperty );
            }
            set
            {
                this.SetValue ( VerticalDragScrollProperty, value );
            }
        }
        public VSMAbsTick SongPosition
        {
            get
            {
                return (VSMAbsTick) this.GetValue ( SongPositionProperty );
            }
            set
            {
                this.SetValue ( SongPositionProperty, value );
            }
        }
        public ControlParameterTypeEnum ControlParameterType
        {
            get
            {
                return (ControlParameterTypeEnum) this.GetValue ( ControlParameterTypeProperty );
            }
            set
            {
                this.SetValue ( ControlParameterTypeProperty, value );
            }
        }
        public bool IsPlaybackGuideSoundEnabled
        {
            get
            {
                return (bool) this.GetValue ( IsPlaybackGuideSoundEnabledProperty );
            }
            set
            {
                this.SetValue ( IsPlaybackGuideSoundEnabledProperty, value );
            }
        }
        /// <summary>
        /// Drawable parameter height: the area height minus the scroll bar, floored at 0; e.g. 200
        /// gives 181 and the closed height of 19 gives 0.
        /// </summary>
        public double ViewHeight
        {
            get
            {
                double viewHeight = this.ControlParameterAreaHeight.Value - scrollBarHeight;
                return viewHeight >= 0.0 ? viewHeight : 0.0;
            }
        }
        /// <summary>
        /// ViewHeight minus the space kept below the lowest and above the highest value line,
        /// floored at 0.
        /// </summary>
        public double DrawHeight
        {
            get
            {
                double height = this.ViewHeight - (Design.UI.ControlParamter.minLineBottomOffset + Design.UI.ControlParamter.maxLineTopOffset);
                return height >= 0.0 ? height : 0.0;
            }
        }
        /// <summary>
        /// Score lists registered per part by AppendEditingScoreList. GetScoreEnumerator prefers
        /// them over every other source, and ClearEditingScoreList disposes them when the sequence
        /// closes.
        /// </summary>
        private readonly Dictionary<WIVSMMidiPart, VSMScoreList> editingScoreListDictionary = new();

        /// <summary>
        /// Cache of rendered score files; cleared when the sequence changes or closes.
        /// </summary>
        private readonly ScoreCache scoreCache = new();

        /// <summary>
        /// Cache of rendered waves read by GetSampleEnumerator; cleared when the sequence changes
        /// or closes.
        /// </summary>
        private readonly RenderedWaveCacheManager renderedWaveCacheManager = new();

        /// <summary>
        /// Audio of parts while they render: replaced on each rendered block and disposed and
        /// dropped when rendering starts, completes or is canceled. Every value is disposed here
        /// before it is removed or replaced.
        /// </summary>
        private readonly Dictionary<WIVSMMidiPart, VSMAudioSource> audioSourceDictionary = new();

        public WIVSMNote? HighlightedNote { set; get; }
        /// <summary>
        /// Looked up on every access through Application.Current, so it is null without a running
        /// application or when the main window is another type.
        /// </summary>
        public MainWindow? MainWindow
        {
            get
            {
                return Application.Current?.MainWindow as MainWindow;
            }
        }
        /// <summary>
        /// Main view model taken from the main window's DataContext; null when either is missing.
        /// </summary>
        public MainViewModel? MainVM
        {
            get
            {
                return this.MainWindow?.DataContext as MainViewModel;
            }
        }
        /// <summary>
        /// The view lookups below go through MainWindow and this division, so each returns null
        /// until both exist and callers must check every time.
        /// </summary>
        public MusicalEditorDivision? MusicalEditorDivision
        {
            get
            {
                return this.MainWindow?.xMusicalEditorDiv;
            }
        }
        public TrackEditorViewModel? TrackEditorVM
        {
            get
            {
                return this.MainVM?.TrackEditorVM;
            }
        }
        /// <summary>
        /// Sequence of the current document in App.Shared; VSMSequence and Clipboard are read from
        /// it.
        /// </summary>
        public Sequence? Sequence
        {
            get
            {
                return App.Shared?.Document?.Sequence;
            }
        }
        public WIVSMSequence? VSMSequence
        {
            get
            {
                return this.Sequence?.VSMSequence;
            }
        }
        public WIVSMClipboard? Clipboard
        {
            get
            {
                return this.Sequence?.Clipboard;
            }
        }
        public bool IsRecording
        {
            get
            {
                return this.MainVM?.IsRecording ?? false;
            }
        }
        public ScrollViewer? RulerViewer
        {
            get
            {
                return this.MusicalEditorDivision?.xRulerViewer;
            }
        }
        public PianorollHeaderView? PianorollHeaderView
        {
            get
            {
                return this.MusicalEditorDivision?.xPianorollHeaderView;
            }
        }
        public ZoomScrollViewer? PianorollViewer
        {
            get
            {
                return this.MusicalEditorDivision?.xPianorollViewer;
            }
        }
        public PianorollView? PianorollView
        {
            get
            {
                return this.MusicalEditorDivision?.xPianorollView;
            }
        }
        public ZoomScrollViewer? ParameterViewer
        {
            get
            {
                return this.MusicalEditorDivision?.xParameterViewer;
            }
        }
        public ParameterView? ParameterView
        {
            get
            {
                return this.MusicalEditorDivision?.xParameterView;
            }
        }
        /// <summary>
        /// Helper whose DuplicateNote PasteParameter uses to copy clipboard notes into the target
        /// part.
        /// </summary>
        public MusicalEditor MusicalEditor { get; } = new MusicalEditor();

        public AttackReleaseEffectManager AttackReleaseEffectManager { set; get; } = new();

        #endregion
        #region event

        /// <summary>
        /// Re-raised from the sequence's renderer observer once a RendererObserverChanged
        /// notification has hooked the On* handlers below.
        /// </summary>
        public event EventHandler<RendererObserverStartEventArgs>? RendererStarted;

        public event EventHandler<RendererObserverBlockRenderingEventArgs>? RendererBlockRendered;

        public event EventHandler<RendererObserverCompleteEventArgs>? RendererCompleted;

        public event EventHandler<RendererObserverCancelEventArgs>? RendererCanceled;

        /// <summary>
        /// Channel for redraw requests: the flag says what changed, with optional observer event
        /// args and an extra value.
        /// </summary>
        public event UpdateViewCallback? UpdateViewEvent;

        #endregion

        /// <summary>
        /// Result of CheckNotePositionKind: where a new note falls relative to a hyphenated word,
        /// which decides whether it gets the given lyric or "-".
        /// </summary>
        private enum NotePositionKind
        {
            Normal,
            BeforeEndSyllable,
            AfterEndSyllable
        }
        /// <summary>
        /// Lyric classes used by CheckNotePositionKind: exactly "-", containing "-" elsewhere, or
        /// containing no "-".
        /// </summary>
        private enum SyllableType
        {
            Syllable,
            EndSyllable,
            Melisma
        }

        /// <summary>
        /// Loads zoom, grid and guide-sound settings and fills the robot voice, breath and take
        /// lists, which stay empty while no part is active.
        /// </summary>
        public MusicalEditorViewModel()
        {
            double value;
            // Assignment chains run right to left: SliderHorizontalZoom is set first and its
            // callback computes the magnitude and widths; then ViewDrawHorizontalZoom gets the
            // same value and its callback replaces the canvas factor with magnitude over itself,
            // normally 1. The vertical pair is set the same way.
            this.ViewDrawHorizontalZoom = value = this.SliderHorizontalZoom = UserSettings.Instance.MusicalHorizontalZoom;
            this.InitialHorizontalZoom = value;
            this.ViewDrawVerticalZoom = value = this.SliderVerticalZoom = UserSettings.Instance.MusicalVerticalZoom;
            this.InitialVerticalZoom = value;
            // Slider ranges come from the Musical zoom constants brought in by the using static
            // directive.
            this.HorizontalZoomMinimum = minHorizontalZoomRange;
            this.HorizontalZoomMaximum = MaxHorizontalZoomRange;
            this.VerticalZoomMinimum = minVerticalZoomRange;
            this.VerticalZoomMaximum = maxVerticalZoomRange;
            // The stored setting is cast to QuantizeTypeEnum; setting it raises QuantizeChanged.
            this.Quantize = (QuantizeTypeEnum) UserSettings.Instance.MusicalQuantize;
            this.IsPlaybackGuideSoundEnabled = UserSettings.Instance.PlaybackGuideSound;
            this.UpdatePartInfoRobotVoice();
            this.UpdatePartInfoBreath();
            this.UpdatePartInfoTake();
        }

        /// <summary>
        /// Takes the main view model's UpdateViewModel callback and subscribes to its
        /// UpdateViewModelEvent. Without this call none of the observer hooks in
        /// UpdateViewModelChanged are made; a null argument leaves everything unhooked.
        /// </summary>
        public void ConnectUpdateViewModel (MainViewModel? mainVM)
        {
            if (mainVM is null)
            {
                return;
            }
            this.UpdateViewModel = mainVM.UpdateViewModel;
            mainVM.UpdateViewModelEvent += this.UpdateViewModelChanged;
        }
        public UpdateViewModelCallback? UpdateViewModel { set; get; }

        /// <summary>
        /// Goes through MainVM's callback on each call rather than the UpdateViewModel property
        /// stored by ConnectUpdateViewModel.
        /// </summary>
        public void DoUpdateViewModel (UpdateViewModelKind kind, object? addition = null)
        {
            this.MainVM?.UpdateViewModel?.Invoke (kind, addition);
        }
        public void DoUpdateView (
            object sender, UpdateViewTypeFlag typeFlags, UpdateObserverNotifyEventArgs? observer = null, object? addition = null)
        {
            this.UpdateViewEvent?.Invoke (sender, typeFlags, observer, addition);
        }
        /// <summary>
        /// Reacts to main view model notifications: hooks observers when they are replaced, resets
        /// caches when the sequence changes or closes, and forwards most kinds to the views as the
        /// matching UpdateViewTypeFlag.
        /// </summary>
        private void UpdateViewModelChanged (UpdateViewModelKind kind, object? addition = null)
        {
            switch (kind)
            {
                case UpdateViewModelKind.UpdateObserverChanged:
                    // Routes the sequence's update observer to OnUpdateObserverNotified; with no
                    // sequence or observer nothing is hooked.
                    if (this.Sequence?.UpdateObserver is not null)
                    {
                        this.Sequence.UpdateObserver.Notified += this.OnUpdateObserverNotified;
                    }
                    break;
                case UpdateViewModelKind.RendererObserverChanged:
                    // Only a WIVSMRendererObserver gets its four rendering events routed into this
                    // view model.
                    if (this.Sequence?.RendererObserver is WIVSMRendererObserver renderObserver)
                    {
                        renderObserver.Started += this.OnRendererStarted;
                        renderObserver.BlockRendered += this.OnRendererBlockRendered;
                        renderObserver.Completed += this.OnRendererCompleted;
                        renderObserver.Canceled += this.OnRendererCanceled;
                    }
                    break;
                // Order matters: the scroll reset and cache clearing come before SequenceChanged
                // is raised, so views redrawing for it find nothing cached from the previous
                // sequence; the edit mode is reset and the part lists rebuilt afterwards.
                case UpdateViewModelKind.SequenceChanged:
                    this.MusicalEditorDivision?.InitializePianorollViewerScroll();
                    this.scoreCache.Clear();
                    this.renderedWaveCacheManager.Clear();
                    this.UpdateViewEvent?.Invoke (this, UpdateViewTypeFlag.SequenceChanged);
                    this.EditorMode.Initialize();
                    this.UpdatePartViews();
                    break;
                // Disposes editing score lists and audio sources and clears both caches, without
                // raising any view flag.
                case UpdateViewModelKind.ClosingSequence:
                    this.ClearEditingScoreList();
                    this.scoreCache.Clear();
                    this.ClearAudioSource();
                    this.renderedWaveCacheManager.Clear();
                    break;
                case UpdateViewModelKind.RepeatMarkerChanged:
                    this.UpdateViewEvent?.Invoke (this, UpdateViewTypeFlag.RepeatMarkerChanged);
                    break;
                case UpdateViewModelKind.ActiveTrackChanged:
                    this.UpdateViewEvent?.Invoke (this, UpdateViewTypeFlag.ActiveTrackChanged);
                    // The toolbar shows the tools of the new track's kind (AI or standard MIDI).
                    this.UpdateViewEvent?.Invoke (this, UpdateViewTypeFlag.EditToolButtonChanged, null, this.ActiveTrack?.Type);
                    break;
                case UpdateViewModelKind.ActivePartChanged:
                    this.UpdatePartViews();
                    // Part info lists are refreshed for any active part, but the ActivePartChanged
                    // flag goes out only when the addition is not a part at all or is a part of
                    // type Midi.
                    if (addition is not WIVSMPart part || part.Type == VSMPartType.Midi)
                    {
                        this.UpdateViewEvent?.Invoke (this, UpdateViewTypeFlag.ActivePartChanged);
                    }
                    break;
                case UpdateViewModelKind.PartSelectionChanged:
                    this.UpdateViewEvent?.Invoke (this, UpdateViewTypeFlag.PartSelectionChanged);
                    break;
                case UpdateViewModelKind.SelectionStateChanged:
                    // Posted, so the main window has first switched to the inspector that fits the
                    // new selection; the note and part inspectors then show the newly selected
                    // notes and part.
                    Application.Current?.Dispatcher.BeginInvoke (() =>
                    {
                        this.UpdateViewEvent?.Invoke (this, UpdateViewTypeFlag.RefreshNoteInspector);
                        this.UpdateViewEvent?.Invoke (this, UpdateViewTypeFlag.RefreshMidiPartInspector);
                    });
                    break;
                case UpdateViewModelKind.TimeSigsChanged:
                    this.UpdateViewEvent?.Invoke (this, UpdateViewTypeFlag.TimeSigSectionInfosChanged);
                    break;
                case UpdateViewModelKind.MeasureOffsetChanged:
                    this.UpdateViewEvent?.Invoke (this, UpdateViewTypeFlag.MeasureOffsetChanged);
                    break;
                case UpdateViewModelKind.PartNameChanged:
                    this.UpdateViewEvent?.Invoke (this, UpdateViewTypeFlag.PartNameChanged);
                    break;
                case UpdateViewModelKind.ARAConnectionChanged:
                    this.UpdateViewEvent?.Invoke (this, UpdateViewTypeFlag.ARAConnectionChanged);
                    break;
                case UpdateViewModelKind.StyleAndSingingSkillChanged:
                    // Only the style-dependent lists are rebuilt here; the voice bank list is left
                    // as it is.
                    this.UpdatePartInfoStyle();
                    this.UpdatePartInfoRobotVoice();
                    this.UpdatePartInfoBreath();
                    this.UpdatePartInfoTake();
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Maps a lane type to its controller type. Velocity, Mouth and any type not listed come
        /// back as (VSMControllerType)(-1), which callers compare against before using the result.
        /// </summary>
        public static VSMControllerType CtrlParamTypeToVSMControllerType (ControlParameterTypeEnum fromType)
        {
            VSMControllerType toType = (VSMControllerType) (-1);

            switch (fromType)
            {
                case ControlParameterTypeEnum.Dynamics:
                    toType = VSMControllerType.Dynamics;
                    break;
                case ControlParameterTypeEnum.PitchBend:
                    toType = VSMControllerType.PitchBend;
                    break;
                case ControlParameterTypeEnum.PitchBendSensitivity:
                    toType = VSMControllerType.PitchBendSens;
                    break;
                case ControlParameterTypeEnum.Exciter:
                    toType = VSMControllerType.Exciter;
                    break;
                case ControlParameterTypeEnum.Growl:
                    toType = VSMControllerType.Growl;
                    break;
                case ControlParameterTypeEnum.Breathiness:
                    toType = VSMControllerType.Breathiness;
                    break;
                case ControlParameterTypeEnum.Air:
                    toType = VSMControllerType.Air;
                    break;
                case ControlParameterTypeEnum.Character:
                    toType = VSMControllerType.Character;
                    break;
                case ControlParameterTypeEnum.Brightness:
                    toType = VSMControllerType.Brightness;
                    break;
                case ControlParameterTypeEnum.Clearness:
                    toType = VSMControllerType.Clearness;
                    break;
                case ControlParameterTypeEnum.PortamentoTiming:
                    toType = VSMControllerType.Portamento;
                    break;
                case ControlParameterTypeEnum.XSynth:
                    toType = VSMControllerType.XSynth;
                    break;
                case ControlParameterTypeEnum.Expression:
                    toType = VSMControllerType.Expression;
                    break;
                case ControlParameterTypeEnum.S5Air:
                    toType = VSMControllerType.S5Air;
                    break;
                case ControlParameterTypeEnum.S5Character:
                    toType = VSMControllerType.S5Character;
                    break;
                default:
                    break;
            }
            return toType;
        }
        /// <summary>
        /// True for note numbers 0 to 127 whose pitch class is 0, 2, 4, 5, 7, 9 or 11; e.g. 60
        /// gives true, 61 gives false, and 128 or -1 give false.
        /// </summary>
        public static bool IsWhiteKey (int keyNo)
        {
            bool isWhiteKey = false;
            if (0 <= keyNo && keyNo < 128)
            {
                switch (keyNo % 12)
                {
                    case 0:
                    case 2:
                    case 4:
                    case 5:
                    case 7:
                    case 9:
                    case 11:
                        isWhiteKey = true;
                        break;
                    default:
                        break;
                }
            }
            return isWhiteKey;
        }
        /// <summary>
        /// Default lyric, phonemes and language for new notes in the part, taken from the user's
        /// per-language setting. When the language is unknown or has no setting, both strings are
        /// empty and langID is -1.
        /// </summary>
        public void GetLyrics (WIVSMMidiPart part, out string lyric, out string phoneme, out int langID)
        {
            VSMLanguageID langIDValue = GetLanguageID (part);
            if ((langIDValue != (VSMLanguageID) (-1)) &&
                DefaultLyricManager.GetUserSettingDefaultLyric (langIDValue, out string userSettingLyric, out string userSettingPhoneme))
            {
                lyric = userSettingLyric;
                phoneme = userSettingPhoneme;
                langID = (int) langIDValue;
            }
            else
            {
                lyric = string.Empty;
                phoneme = string.Empty;
                langID = -1;
            }
        }
        /// <summary>
        /// Language of the part's voice bank: standard banks are looked up by VoiceBankID as Dse,
        /// AI banks by AiVoiceBankID as Dnn. English is the fallback when the bank is not found or
        /// the track is of another type; (VSMLanguageID)(-1) comes back when part, database or
        /// track is missing.
        /// </summary>
        private static VSMLanguageID GetLanguageID (WIVSMMidiPart? part)
        {
            if ((part is not null) && (App.DatabaseManager is not null))
            {
                WIVSMTrack? track = part.Parent;
                if (track is not null)
                {
                    VSMLanguageID langID = VSMLanguageID.English;
                    switch (track.Type)
                    {
                        case VSMTrackType.Midi:
                            {
                                VoiceBank? voiceBank = App.DatabaseManager.GetVoiceBankByCompID (part.VoiceBankID, VDMVoiceBankType.Dse);
                                if (voiceBank is not null)
                                {
                                    langID = (VSMLanguageID) voiceBank.NativeLangID;
                                }
                            }
                            break;
                        case VSMTrackType.MidiAi:
                            {
                                VoiceBank? aiVoiceBank = App.DatabaseManager.GetVoiceBankByCompID (part.AiVoiceBankID, VDMVoiceBankType.Dnn);
                                if (aiVoiceBank is not null)
                                {
                                    langID = (VSMLanguageID) aiVoiceBank.NativeLangID;
                                }
                            }
                            break;
                        default:
                            break;
                    }
                    return langID;
                }
            }
            return (VSMLanguageID) (-1);
        }
        /// <summary>
        /// Whole BeatWidth steps count resolution ticks each and the remainder is scaled into
        /// ticks, then the sum is snapped. E.g. BeatWidth 120, resolution 480, x 300: 2 steps give
        /// 960, the 60 px remainder gives 60 * 480 / 120 = 240, so 1200 before snapping. Both parts
        /// truncate toward zero.
        /// </summary>
        public VSMAbsTick CalcViewPositionToTick (double x, QuantizeStrategy strategy, QuantizeTypeEnum quantize)
        {
            int measure = (int) (x / this.BeatWidth);
            int offset = (int) ((x - (measure * this.BeatWidth)) * Design.Sequence.resolution / this.BeatWidth);
            VSMAbsTick absTick = (VSMAbsTick) (measure * Design.Sequence.resolution + offset);
            // Snapping is left to the sequence with the given strategy and grid; without a
            // sequence the unsnapped tick is returned.
            return this.VSMSequence?.GetQuantizedTick (absTick, strategy, quantize) ?? absTick;
        }
        /// <summary>
        /// Position in BeatWidth units, unsnapped; GetViewPositionFromQuarter is its inverse.
        /// </summary>
        public double GetQuarterFromViewPosition (double x)
        {
            return x / this.BeatWidth;
        }
        public double GetViewPositionFromQuarter (double quarter)
        {
            return quarter * this.BeatWidth;
        }
        /// <summary>
        /// Uses the current Quantize grid.
        /// </summary>
        public VSMAbsTick CalcViewPositionToTick (double x, QuantizeStrategy strategy)
        {
            return this.CalcViewPositionToTick (x, strategy, this.Quantize);
        }
        /// <summary>
        /// Round trip through a snapped tick, so the result lies on whatever grid line the
        /// sequence's quantizer chose.
        /// </summary>
        public double CalcQuantizedViewPosition (double x, QuantizeStrategy strategy)
        {
            VSMAbsTick absTick = this.CalcViewPositionToTick (x, strategy);
            return this.CalcTickToViewPosition (absTick);
        }
        /// <summary>
        /// Linear with no offset: tick 0 is x 0.
        /// </summary>
        public double CalcTickToViewPosition (VSMAbsTick absTick)
        {
            return absTick.Value * this.WidthPerTick;
        }
        /// <summary>
        /// A null note yields 0.
        /// </summary>
        public double CalcNoteTopPosition (WIVSMNote? note)
        {
            if (note is null)
            {
                return 0.0;
            }
            return this.CalcNoteNumberTopPosition (note.NoteNumber);
        }
        /// <summary>
        /// Top y of a key row, counting rows down from the highest key; the key numbered
        /// MinKeyNumber + MaxKeyCount - 1 sits at row 0 and MinKeyNumber at the bottom row.
        /// </summary>
        public double CalcNoteNumberTopPosition (int noteNumber)
        {
            return (MainViewModel.MaxKeyCount - 1 - (noteNumber - MainViewModel.MinKeyNumber)) * this.OneKeyHeight;
        }
        /// <summary>
        /// Shortest length for a note created by a click: the distance up to the next grid line, or
        /// one full step when the click is already on a line. Without a sequence it is zero.
        /// </summary>
        public VSMRelTick GetMinCreatingNoteDuration (VSMAbsTick mouseDownPosition, QuantizeTypeEnum quantize)
        {
            if (this.VSMSequence is null)
            {
                return VSMRelTick.Zero;
            }
            // Snapping Up gives the next line at or after the click; e.g. a 480-tick grid and a
            // click at 1000 give 1440 - 1000 = 440.
            VSMRelTick ticks = this.VSMSequence.GetQuantizedTick (mouseDownPosition, QuantizeStrategy.Up, quantize) - mouseDownPosition;
            if (ticks == 0)
            {
                // An on-grid click gives zero, so one full step is used instead; with the grid
                // off, the step of SixtyFourth_Triplet is used.
                quantize = quantize == QuantizeTypeEnum.Off ? QuantizeTypeEnum.SixtyFourth_Triplet : quantize;
                ticks = (VSMRelTick) MainViewModel.GetTickPerQuantize (quantize, 1920);
            }
            return ticks;
        }
        /// <summary>
        /// Range of a note being drawn: it starts at the click and ends at the larger of click plus
        /// minimum and the pointer's Nearest-snapped tick.
        /// </summary>
        public (VSMAbsTick, VSMAbsTick) GetCreatingNoteRange (VSMAbsTick mouseDownPosTick, double x, VSMRelTick minNoteDurationTick)
        {
            VSMAbsTick mouseMovePosTick = this.CalcViewPositionToTick (x, QuantizeStrategy.Nearest);
            // End = max(down + minimum, max(down, pointer)), so dragging left of the click cannot
            // go below the minimum; e.g. down 960, minimum 240, pointer 600 gives an end of 1200,
            // while pointer 1500 gives 1500.
            VSMRelTick noteDurationTick = VSMAbsTick.Max (mouseDownPosTick + minNoteDurationTick, VSMAbsTick.Max (mouseDownPosTick, mouseMovePosTick)) - mouseDownPosTick;
            if (this.Quantize != QuantizeTypeEnum.Off)
            {
                noteDurationTick = VSMRelTick.Max (minNoteDurationTick, noteDurationTick);
                // With a grid on, the length is also at least one grid step from TickPerQuantize.
                noteDurationTick = VSMRelTick.Max (noteDurationTick, (VSMRelTick) MainViewModel.GetTickPerQuantize (this.Quantize, 1920));
            }
            return (mouseDownPosTick, mouseDownPosTick+noteDurationTick);
        }
        /// <summary>
        /// True only when the main view model reports the element inside the musical editor tab;
        /// false without a main view model.
        /// </summary>
        public bool MusicalEditorTabHasFocus (System.Windows.IInputElement? element)
        {
            return this.MainVM?.MusicalEditorTabHasFocus (element as DependencyObject) ?? false;
        }
        /// <summary>
        /// Pitch-class name plus octave; numbers whose remainder is negative fall to the default
        /// branch and give an empty string.
        /// </summary>
        public string NoteNumberToName (int noteNumber)
        {
            string noteName;

            switch (noteNumber % 12)
            {
                case 0:
                    noteName = "C";
                    break;
                case 1:
                    noteName = "C♯";
                    break;
                case 2:
                    noteName = "D";
                    break;
                case 3:
                    noteName = "E♭";
                    break;
                case 4:
                    noteName = "E";
                    break;
                case 5:
                    noteName = "F";
                    break;
                case 6:
                    noteName = "F♯";
                    break;
                case 7:
                    noteName = "G";
                    break;
                case 8:
                    noteName = "G♯";
                    break;
                case 9:
                    noteName = "A";
                    break;
                case 10:
                    noteName = "B♭";
                    break;
                case 11:
                    noteName = "B";
                    break;
                default:
                    return string.Empty;
            }

            // Octave is noteNumber / 12 - 2 with integer division, so 60 gives "C3", 70 gives
            // "B♭3" and 0 gives "C-2".
            noteName += (noteNumber / 12 - 2).ToString (CultureInfo.InvariantCulture);
            return noteName;
        }
        /// <summary>
        /// Default value for a lane: note constants for Velocity and Mouth, controller defaults for
        /// all other lanes. The minimum and maximum functions below use the same split.
        /// </summary>
        public static int GetDefaultControllerValue (ControlParameterTypeEnum type)
        {
            switch (type)
            {
                case ControlParameterTypeEnum.Velocity:
                    return WIVSMNote.DefaultVelocity;
                case ControlParameterTypeEnum.Mouth:
                    return WIVSMNote.DefaultMouth;
                default:
                    return WIVSMMidiController.GetDefaultValue (CtrlParamTypeToVSMControllerType (type));
            }
        }
        public static int GetMinControllerValue (ControlParameterTypeEnum type)
        {
            switch (type)
            {
                case ControlParameterTypeEnum.Velocity:
                    return WIVSMNote.MinVelocity;
                case ControlParameterTypeEnum.Mouth:
                    return WIVSMNote.MinMouth;
                default:
                    return WIVSMMidiController.GetMinValue (CtrlParamTypeToVSMControllerType (type));
            }
        }
        public static int GetMaxControllerValue (ControlParameterTypeEnum type)
        {
            switch (type)
            {
                case ControlParameterTypeEnum.Velocity:
                    return WIVSMNote.MaxVelocity;
                case ControlParameterTypeEnum.Mouth:
                    return WIVSMNote.MaxMouth;
                default:
                    return WIVSMMidiController.GetMaxValue (CtrlParamTypeToVSMControllerType (type));
            }
        }
        /// <summary>
        /// The song position is made relative to the active part's start before the lookup; null
        /// without an active part.
        /// </summary>
        public WIVSMNote? GetNoteImmediatelyBeforeSongPosition()
        {
            return this.ActivePart?.GetNote (this.SongPosition - this.ActivePart.AbsBeginTick, true, false);
        }
        /// <summary>
        /// Same lookup for the shown lane's controller; Velocity and Mouth have no controller type
        /// and give null.
        /// </summary>
        public WIVSMMidiController? GetControllerImmediatelyBeforeSongPosition()
        {
            VSMControllerType ctrlType = MusicalEditorViewModel.CtrlParamTypeToVSMControllerType (this.ControlParameterType);
            if (ctrlType == (VSMControllerType) (-1))
            {
                return null;
            }
            return this.ActivePart?.GetController (ctrlType, this.SongPosition - this.ActivePart.AbsBeginTick, true, false);
        }
        public void ScrollToHorizontalOffset (double offset)
        {
            this.PianorollViewer?.ScrollToHorizontalOffset (offset);
        }
        public void ScrollToVerticalOffset (double offset)
        {
            this.PianorollViewer?.ScrollToVerticalOffset (offset);
        }
        public void UpdateViewport()
        {
            this.MainWindow?.xMusicalEditorDiv?.UpdateViewport();
        }
        /// <summary>
        /// Dispatches on the requested scroll style; any other style does nothing.
        /// </summary>
        public void ScrollToPart (WIVSMPart part, PartScrollType partScrollType, VSMAbsTick absPosTick)
        {
            switch (partScrollType)
            {
                case PartScrollType.PartHeadLeft:
                    this.ScrollToPartHead (part, false);
                    break;
                case PartScrollType.ExactPartHeadLeft:
                    this.ScrollToPartHead (part, true);
                    break;
                case PartScrollType.ViewCenter:
                    this.ScrollToCenter (part, absPosTick);
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Brings a MIDI part's start into view and restores the track's saved vertical position.
        /// Nothing happens unless the target is a part of type Midi, the musical editor is shown
        /// and the piano roll viewer exists.
        /// </summary>
        private void ScrollToPartHead (WIVSMPart? targetPart, bool exactScroll)
        {
            if (targetPart is not WIVSMMidiPart { Type: VSMPartType.Midi } midiPart
                || this.MainVM is not { IsMusicalEditorShown: true }
                || this.PianorollViewer is not ZoomScrollViewer scrollViewer)
            {
                return;
            }
            // An exact scroll always moves; otherwise the view may stay where it is.
            bool shouldScroll = true;
            if (!exactScroll)
            {
                // スクロールビューに現在のパートの出だしが完全に表示されている場合は水平スクロールしない
                VSMAbsTick viewLeft = this.CalcViewPositionToTick (scrollViewer.HorizontalOffset, QuantizeStrategy.Down);
                VSMAbsTick viewRight = this.CalcViewPositionToTick (
                    scrollViewer.HorizontalOffset + scrollViewer.ViewportWidth,
                    QuantizeStrategy.Down
                );
                // Visible span in ticks and a mark three quarters of the way across it; e.g. a
                // view showing ticks 0 to 3840 puts the mark at 2880.
                VSMRelTick viewWidth = viewRight - viewLeft;
                VSMAbsTick viewPadding = viewLeft + (long)(viewWidth.Value * 0.75);
                // The view stays when the part starts between the left edge and the mark, or
                // starts and ends inside the view; with the span above, a part at 3000 to 3500
                // also stays.
                if (
                    viewLeft <= midiPart.AbsPosTick.Value && midiPart.AbsPosTick.Value <= viewPadding
                    || viewLeft <= midiPart.AbsPosTick.Value && midiPart.AbsEndTick.Value <= viewRight
                )
                {
                    shouldScroll = false;
                }
            }
            if (shouldScroll)
            {
                // Places the part start ScrollPartLeftMargin px right of the view's left edge.
                this.ScrollToHorizontalOffset (this.CalcTickToViewPosition (midiPart.AbsPosTick) - ScrollPartLeftMargin);
            }
            // The vertical position is restored whether or not the horizontal scroll moved.
            this.ScrollToLastScrollPositionNoteNumber (midiPart);
        }
        /// <summary>
        /// Centers absPosTick horizontally and restores the track's saved vertical position; unlike
        /// ScrollToPartHead it does not require the part to be of type Midi.
        /// </summary>
        private void ScrollToCenter (WIVSMPart? part, VSMAbsTick absPosTick)
        {
            if (part is not WIVSMMidiPart midiPart
                || this.MainVM is not { IsMusicalEditorShown: true }
            )
            {
                return;
            }
            ZoomScrollViewer? scrollViewer = this.MusicalEditorDivision?.xPianorollViewer;
            if (scrollViewer is not null)
            {
                // Half the viewer's actual width is subtracted to center the tick, and the result
                // is floored at 0 so early ticks scroll to the start.
                double x = this.CalcTickToViewPosition (absPosTick) - scrollViewer.ActualWidth / 2;
                x = Math.Max (x, 0);
                this.ScrollToHorizontalOffset (x);
            }
            this.ScrollToLastScrollPositionNoteNumber (midiPart);
        }
        /// <summary>
        /// Scrolls vertically to the note number the track last saved; does nothing while the
        /// musical editor is hidden or the part has no track.
        /// </summary>
        private void ScrollToLastScrollPositionNoteNumber (WIVSMMidiPart? part)
        {
            if (this.MainVM is not { IsMusicalEditorShown: true })
            {
                return;
            }
            WIVSMMidiTrack? track = part?.Parent;
            if (track is null)
            {
                return;
            }
            // Offset = OneKeyHeight * (MaxKeyCount - (saved + 1)); e.g. 10 px rows, 128 keys and a
            // saved 67 give 600.
            int lastScrollPositionNoteNumber = track.GetLastScrollPositionNoteNumber();
            double lastScrollPositionNoteNumberOffset =
                this.OneKeyHeight * (MainViewModel.MaxKeyCount - (lastScrollPositionNoteNumber + 1));
            this.ScrollToVerticalOffset (lastScrollPositionNoteNumberOffset);
        }
        /// <summary>
        /// Scrolls the piano roll just enough to bring the note's start and row into view; a null
        /// note or missing viewer does nothing.
        /// </summary>
        public void ScrollTo (WIVSMNote? note)
        {
            if (note is null || this.PianorollViewer is null)
            {
                return;
            }
            double notePosition = this.CalcTickToViewPosition (note.AbsPosTick);
            // Reference y for the note's row: AllKeyHeight minus OneKeyHeight times the note
            // number; the checks below keep one row of margin around it.
            double baseOffset = this.AllKeyHeight - this.OneKeyHeight * note.NoteNumber;
            if (notePosition < this.PianorollViewer.HorizontalOffset)
            {
                this.ScrollToHorizontalOffset (notePosition);
            }
            // A 100 px margin is kept on the right; e.g. viewport 800 at offset 0 and a note at
            // 750: 750 + 100 exceeds 800, so the offset becomes 750 - 800 + 100 = 50.
            if (this.PianorollViewer.HorizontalOffset + this.PianorollViewer.ViewportWidth < notePosition + 100)
            {
                double viewpointOffset = notePosition - this.PianorollViewer.ViewportWidth + 100;
                this.ScrollToHorizontalOffset (viewpointOffset);
            }
            // If the row is at or above the view's top, the view scrolls so that row becomes the
            // top.
            if (baseOffset - this.OneKeyHeight <= this.PianorollViewer.VerticalOffset)
            {
                double viewpointOffset = baseOffset - this.OneKeyHeight;
                this.ScrollToVerticalOffset (viewpointOffset);
            }
            // If the row reaches the view's bottom, the view scrolls so the row sits at the
            // bottom.
            if (this.PianorollViewer.VerticalOffset + this.PianorollViewer.ViewportHeight <= baseOffset + this.OneKeyHeight)
            {
                double viewpointOffset = baseOffset - this.PianorollViewer.ViewportHeight + this.OneKeyHeight;
                this.ScrollToVerticalOffset (viewpointOffset);
            }
        }
        /// <summary>
        /// Stores on the active track the note number at the view's top, for
        /// ScrollToLastScrollPositionNoteNumber to restore later.
        /// </summary>
        public void SaveScrollPositionNoteNumber()
        {
            if (this.ActiveTrack is null
                || this.PianorollViewer is null
                || this.PianorollView is null
            )
            {
                return;
            }
            // E.g. a 1280 px tall view scrolled to 600 with 10 px rows: (1280 - 600) / 10 - 0.5 =
            // 67.5, truncated to 67; restoring 67 with 128 keys gives 10 * (128 - 68) = 600 again.
            int noteNumber =
                (int) (((this.PianorollView.ActualHeight - this.PianorollViewer.VerticalOffset) / this.OneKeyHeight) - 0.5);
            this.ActiveTrack.SetLastScrollPositionNoteNumber (noteNumber);
        }
        /// <summary>
        /// Makes a part active; a null part, a missing sequence or a part without a track does
        /// nothing.
        /// </summary>
        public void ChangeActivePart (WIVSMMidiPart? part)
        {
            if (part is null)
            {
                return;
            }
            Sequence? sequence = this.MainVM?.Sequence;
            if (sequence is null || part.Parent is null)
            {
                return;
            }
            
            WIVSMMidiTrack track = new (part.Parent);
            // Selection is reduced to just this part only when it was not already selected, so a
            // click inside a multi-part selection keeps that selection.
            if (!part.IsSelected)
            {
                sequence.SelectAllParts (track, false);
                sequence.SelectPart (part, true);
            }
            // The part and its track become active whether or not the selection changed.
            sequence.SetActivePartAndTrack (part);
        }
        /// <summary>
        /// Switches the active part to the one under an x position in the active track.
        /// </summary>
        public void ChangeActivePart (Point pt)
        {
            if (this.ActiveTrack is null)
            {
                return;
            }
            if (this.ActivePart is null)
            {
                // Without an active part, the first part in list order whose tick range contains
                // the point, ends included, becomes active; a point on a shared boundary goes to
                // the earlier part.
                VSMAbsTick tick = this.CalcViewPositionToTick (pt.X, QuantizeStrategy.None);
                foreach (WIVSMMidiPart midiPart in this.ActiveTrack.MidiParts)
                {
                    if (midiPart.AbsBeginTick.Value <= tick.Value)
                    {
                        if (tick.Value <= midiPart.AbsEndTick.Value)
                        {
                            this.ChangeActivePart (midiPart);
                            return;
                        }
                    }
                }
            }
            else
            {
                // With an active part nothing changes while the point is within its pixel span;
                // outside it, the first other part whose span contains x becomes active.
                double left = this.CalcTickToViewPosition (this.ActivePart.AbsPosTick);
                double right = left + this.CalcTickToViewPosition (
                    new VSMAbsTick (this.ActivePart.DurationTick.Value));
                if (pt.X < left || right < pt.X)
                {
                    foreach (WIVSMMidiPart midiPart in this.ActiveTrack.MidiParts)
                    {
                        // Null entries and the active part itself are skipped.
                        if (!(midiPart?.Equals (this.ActivePart) ?? true))
                        {
                            double mLeft = this.CalcTickToViewPosition (midiPart.AbsPosTick);
                            double mRight = mLeft + this.CalcTickToViewPosition (
                                new VSMAbsTick (midiPart.DurationTick.Value));
                            if (mLeft <= pt.X && pt.X <= mRight)
                            {
                                this.ChangeActivePart (midiPart);
                                return;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Asks the parameter view for selected velocity or mouth bars; false without a view.
        /// </summary>
        public bool HasSelectedBar()
        {
            return this.ParameterView?.HasSelectedBar() ?? false;
        }
        /// <summary>
        /// True at the first part of the active track holding a selected breakpoint of any lane
        /// type other than Velocity and Mouth.
        /// </summary>
        public bool HasSelectedBreakPoint()
        {
            List<WIVSMMidiPart>? midiPartList = this.ActiveTrack?.MidiParts;
            if ((midiPartList is null) || (midiPartList.Count == 0))
            {
                return false;
            }
            foreach (ControlParameterTypeEnum paramType in Enum.GetValues (typeof (ControlParameterTypeEnum)))
            {
                if ((paramType == ControlParameterTypeEnum.Velocity) || (paramType == ControlParameterTypeEnum.Mouth))
                {
                    continue;
                }
                VSMControllerType controllerType = CtrlParamTypeToVSMControllerType (paramType);
                for (var i = 0; i < midiPartList.Count; i++)
                {
                    WIVSMMidiPart? midiPart = midiPartList[i];
                    if (midiPart?.HasSelectedBreakPoint (controllerType) ?? false)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Same check for one lane's controller type only.
        /// </summary>
        public bool HasSelectedBreakPoint (ControlParameterTypeEnum type)
        {
            List<WIVSMMidiPart>? midiPartList = this.ActiveTrack?.MidiParts;
            if ((midiPartList is null) || (midiPartList.Count == 0))
            {
                return false;
            }
            VSMControllerType vsmParamType = CtrlParamTypeToVSMControllerType (type);
            for (var i = 0; i < midiPartList.Count; i++)
            {
                WIVSMMidiPart? midiPart = midiPartList[i];
                if (midiPart?.HasSelectedBreakPoint (vsmParamType) ?? false)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Deletes selected notes, resets selected bars to defaults and deletes selected
        /// breakpoints in the active track. Returns false at the first failed step, with earlier
        /// deletions already done, and returns false without change when there are no parts or the
        /// lyric input field is open.
        /// </summary>
        public bool RemoveSelectedParameter()
        {
            List<WIVSMMidiPart>? midiPartList = this.ActiveTrack?.MidiParts;
            // The != false test also returns false when the piano roll view is missing, because a
            // null result is not equal to false.
            if (midiPartList is null || midiPartList.Count == 0 ||
                this.PianorollView?.IsVisibleLyricInputField() != false)
            {
                return false;
            }
            // ノートの削除
            if (this.ActiveTrack!.HasSelectedNote)
            {
                for (var i = 0; i < midiPartList.Count; i++)
                {
                    WIVSMMidiPart? midiPart = midiPartList[i];
                    if (midiPart is not null)
                    {
                        // 後で歌詞を修正するために削除したノートの一つ前のノートを保持しておく
                        WIVSMNote? prevNote = null;
                        WIVSMNote? nextNode = null;
                        bool isPrevSearchCompleted = false;
                        bool isNextSearchCompleted = false;
                        // Notes are visited from the last index down, so deleting one does not
                        // shift the indices still to be visited.
                        for (ulong j = midiPart.NumNotes; 0 < j; j--)
                        {
                            WIVSMNote? note = midiPart.GetNote (j - 1);
                            if (note is null || !note.IsSelected)
                            {
                                continue;
                            }
                            // prevNote ends as the earliest Prev of the selected notes and
                            // nextNode as the latest Next, bounding the stretch whose phonemes are
                            // rebuilt. Once a selected note without Prev (or Next) is met, that
                            // side is marked done and stays null for the rest of the part.
                            if ((prevNote is not null) && (note.Prev is not null))
                            {
                                if (note.Prev.RelPosTick < prevNote.RelPosTick)
                                {
                                    prevNote = note.Prev;
                                }
                            }
                            else if (!isPrevSearchCompleted)
                            {
                                prevNote = note.Prev;
                                if (prevNote is null)
                                {
                                    isPrevSearchCompleted = true;
                                }
                            }
                            if ((nextNode is not null) && (note.Next is not null))
                            {
                                if (nextNode.RelPosTick <= note.Next.RelPosTick)
                                {
                                    nextNode = note.Next;
                                }
                            }
                            else if (!isNextSearchCompleted)
                            {
                                nextNode = note.Next;
                                if (nextNode is null)
                                {
                                    isNextSearchCompleted = true;
                                }
                            }
                            if (!RemoveNote (note))
                            {
                                return false;
                            }
                        }
                        // When the earliest selected note had no predecessor, the rebuild starts
                        // from the part's first remaining note.
                        if (prevNote is null && 0 < midiPart.Notes.Count)
                        {
                            prevNote = midiPart.Notes[0];
                        }
                        if (prevNote is not null)
                        {
                            // If start and end coincide, the end moves one note further so the
                            // range reaches past the start note.
                            if (prevNote.Equals (nextNode))
                            {
                                nextNode = prevNote.Next;
                            }
                            // Phonemes are rebuilt from prevNote up to nextNode, so neighbors of
                            // the deleted notes get their phonemes recomputed.
                            if (!prevNote.ResetPhonemes (nextNode))
                            {
                                return false;
                            }
                        }
                    }
                }
            }
            // バーの削除
            if (this.HasSelectedBar())
            {
                // With a bool? the ! binds first: a missing view gives null, which ?? turns into
                // true, so the method returns false both without a view and when the reset fails.
                if (!this.ParameterView?.SetDefaultBarParameter() ?? true)
                {
                    return false;
                }
            }
            if (this.HasSelectedBreakPoint())
            {
                foreach (ControlParameterTypeEnum paramType in Enum.GetValues (typeof (ControlParameterTypeEnum)))
                {
                    if ((paramType == ControlParameterTypeEnum.Velocity) || (paramType == ControlParameterTypeEnum.Mouth))
                    {
                        continue;
                    }
                    VSMControllerType type = CtrlParamTypeToVSMControllerType (paramType);
                    for (var i = 0; i < midiPartList.Count; i++)
                    {
                        WIVSMMidiPart? midiPart = midiPartList[i];
                        if (midiPart is null)
                        {
                            continue;
                        }
                        // Controllers are also visited from the last index down so removals don't
                        // shift the indices still to visit.
                        for (ulong j = midiPart.GetNumController (type); 0 < j; j--)
                        {
                            WIVSMMidiController? controller = midiPart.GetController (type, j - 1);
                            if (controller is null)
                            {
                                continue;
                            }
                            if (controller.Selected)
                            {
                                if (!midiPart.RemoveController (controller))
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
        /// Pushes selected notes, then selected breakpoints of the active track, into the clipboard
        /// in forward order. Returns false at the first failed push, with earlier items already
        /// pushed; velocity and mouth bars are not copied here.
        /// </summary>
        public bool CopySelectedParameter (WIVSMClipboard clipboard)
        {
            if (clipboard is null)
            {
                return false;
            }
            List<WIVSMMidiPart>? midiPartList = this.ActiveTrack?.MidiParts;
            if (midiPartList is null || midiPartList.Count == 0)
            {
                return false;
            }
            if (this.ActiveTrack!.HasSelectedNote)
            {
                for (var i = 0; i < midiPartList.Count; i++)
                {
                    WIVSMMidiPart? midiPart = midiPartList[i];
                    if (midiPart is null)
                    {
                        continue;
                    }
                    for (ulong j = 0; j < midiPart.NumNotes; j++)
                    {
                        WIVSMNote? note = midiPart.GetNote (j);
                        if (note is null)
                        {
                            continue;
                        }
                        if (note.IsSelected)
                        {
                            if (clipboard.PushNote (note) is null)
                            {
                                return false;
                            }
                        }
                    }
                }
            }
            if (this.HasSelectedBreakPoint())
            {
                foreach (ControlParameterTypeEnum paramType in Enum.GetValues (typeof (ControlParameterTypeEnum)))
                {
                    if ((paramType == ControlParameterTypeEnum.Velocity) || (paramType == ControlParameterTypeEnum.Mouth))
                    {
                        continue;
                    }
                    VSMControllerType type = CtrlParamTypeToVSMControllerType (paramType);
                    for (var i = 0; i < midiPartList.Count; i++)
                    {
                        WIVSMMidiPart? midiPart = midiPartList[i];
                        if (midiPart is null)
                        {
                            continue;
                        }
                        ulong ctrlCount = midiPart.GetNumController (type);
                        for (ulong j = 0; j < ctrlCount; j++)
                        {
                            WIVSMMidiController? ctrl = midiPart.GetController (type, j);
                            if (ctrl is null)
                            {
                                continue;
                            }
                            if (ctrl.Selected)
                            {
                                if (clipboard.PushMidiPartController (type, ctrl) is null)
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
        /// Empty when no parameter view exists.
        /// </summary>
        public List<Bar> GetSelectedBars (ControlParameterTypeEnum type)
        {
            if (this.ParameterView is null)
            {
                return new();
            }
            return this.ParameterView.GetSelectedBars (type);
        }
        /// <summary>
        /// Selected controllers of one lane in the part; empty for a null part and for Velocity or
        /// Mouth, which have no controller type.
        /// </summary>
        public List<WIVSMMidiController> GetSelectedMidiController (WIVSMMidiPart? part, ControlParameterTypeEnum type)
        {
            if (part is null)
            {
                return new ();
            }
            VSMControllerType ctrlType = CtrlParamTypeToVSMControllerType (type);
            if (ctrlType == (VSMControllerType) (-1))
            {
                return new();
            }
            return part.SelectedMidiController (ctrlType);
        }
        /// <summary>
        /// Selects every note in the active part and, after clearing the rest of the track, every
        /// parameter of the active part; no view flag is raised here.
        /// </summary>
        public void SelectAllInActivePart()
        {
            if (this.Sequence is null)
            {
                return;
            }
            this.Sequence.SelectAllNotesInActivePart (true);
            this.SelectAllControlParametersInActivePart (true);
        }
        /// <summary>
        /// Selects or clears all notes and parameters in every part of the active track, then
        /// raises AllParameterSelectionChanged.
        /// </summary>
        public void SelectAllInActiveTrack (bool selected)
        {
            if (this.Sequence is null)
            {
                return;
            }
            this.Sequence.SelectAllNotesInActiveTrack (selected);
            this.SelectAllControlParametersInActiveTrack (selected);
            this.DoUpdateView (this, UpdateViewTypeFlag.AllParameterSelectionChanged);
        }
        public void SelectAllNotesAndControlParameters (WIVSMMidiPart? part, bool selected)
        {
            if (part is null)
            {
                return;
            }
            if (this.Sequence is null)
            {
                return;
            }
            this.Sequence.SelectAllNotes (part, selected);
            // Every lane type is visited, including Velocity and Mouth, whose bars live in the
            // parameter view.
            foreach (ControlParameterTypeEnum controlParameterType in Enum.GetValues (typeof (ControlParameterTypeEnum)))
            {
                this.SelectAllControlParameters (part, controlParameterType, selected);
            }
            this.DoUpdateView (this, UpdateViewTypeFlag.AllParameterSelectionChanged);
        }
        /// <summary>
        /// Applies the selection to every lane of every part in the active track; raises no view
        /// flag.
        /// </summary>
        public void SelectAllControlParametersInActiveTrack (bool selected)
        {
            List<WIVSMMidiPart>? midiPartList = this.ActiveTrack?.MidiParts;
            if ((midiPartList is null) || (midiPartList.Count == 0))
            {
                return;
            }
            for (var i = 0; i < midiPartList.Count; i++)
            {
                foreach (ControlParameterTypeEnum controlParameterType in Enum.GetValues (typeof (ControlParameterTypeEnum)))
                {
                    this.SelectAllControlParameters (midiPartList[i], controlParameterType, selected);
                }
            }
        }
        /// <summary>
        /// Clears parameter selection across the whole track first, so afterwards only the active
        /// part can hold selected parameters.
        /// </summary>
        public void SelectAllControlParametersInActivePart (bool status)
        {
            this.SelectAllControlParametersInActiveTrack (false);
            if (this.ActivePart is not null)
            {
                foreach (ControlParameterTypeEnum controlParameterType in Enum.GetValues (typeof (ControlParameterTypeEnum)))
                {
                    this.SelectAllControlParameters (this.ActivePart, controlParameterType, status);
                }
            }
        }
        /// <summary>
        /// Velocity and Mouth selection lives on the parameter view's bars; every other lane's
        /// selection lives on the part's controllers.
        /// </summary>
        public void SelectAllControlParameters (WIVSMMidiPart? part, ControlParameterTypeEnum type, bool selected)
        {
            if (part is null)
            {
                return;
            }
            if ((ControlParameterTypeEnum.Velocity == type) || (ControlParameterTypeEnum.Mouth == type))
            {
                // Bars come from the part's UI entry in the parameter view, so without the view or
                // that entry nothing is selected.
                List<ControlParameter>? ctrlList = this.ParameterView?.FindUIControlParameter (part)?.Ctrls;
                if ((ctrlList is null) || (ctrlList.Count == 0))
                {
                    return;
                }
                for (var i = 0; i < ctrlList.Count; i++)
                {
                    // Entries that are not bars or have no note are skipped.
                    if (ctrlList[i] is not Bar bar || bar.Note is null)
                    {
                        continue;
                    }
                    // Writes only when the flag differs.
                    if (bar.IsSelected != selected)
                    {
                        bar.IsSelected = selected;
                    }
                }
            }
            else
            {
                VSMControllerType vsmControllerType = CtrlParamTypeToVSMControllerType (type);
                // Walks the part's controllers of this type by index, changing only those whose
                // flag differs.
                ulong ctrlCount = part.GetNumController (vsmControllerType);
                for (ulong j = 0; j < ctrlCount; j++)
                {
                    WIVSMMidiController? controller = part.GetController (vsmControllerType, j);
                    if (controller is null)
                    {
                        continue;
                    }
                    if (controller.Selected != selected)
                    {
                        controller.Selected = selected;
                    }
                }
            }
        }
        /// <summary>
        /// In the active part, each run of consecutive selected controllers collapses to its first
        /// controller set to the type's default. E.g. a selected run of three: the first takes the
        /// default value and the other two are removed; runs are found by
        /// GetSelectedContinuousControllers.
        /// </summary>
        public void ResetControlParametersToDefault()
        {
            if (this.VSMSequence is null || this.ActivePart is null)
            {
                return;
            }
            using var transaction = new Transaction (this.VSMSequence);
            // DynamicsHmm, PitchBendHmm and WeightHmm are skipped; every other controller type is
            // processed.
            foreach (VSMControllerType type in Enum.GetValues (typeof (VSMControllerType)))
            {
                switch (type)
                {                   
                    case VSMControllerType.DynamicsHmm:
                    case VSMControllerType.PitchBendHmm:
                    case VSMControllerType.WeightHmm:
                        continue;
                    default:
                        break;
                }
                List<List<WIVSMMidiController>> selectedControllerChunks = this.GetSelectedContinuousControllers (type);
                foreach (var controllerChunk in selectedControllerChunks)
                {
                    for (var i = 0; i < controllerChunk.Count; i++)
                    {
                        if (i == 0)
                        {
                            // Setting a value does not touch the transaction's Result; only
                            // removals set it.
                            controllerChunk[i].Value = WIVSMMidiController.GetDefaultValue (type);
                        }
                        else
                        {
                            // A failed removal returns at once with Result false, leaving later
                            // types unprocessed.
                            transaction.Result = this.ActivePart.RemoveController (controllerChunk[i]);
                            if (!transaction.Result)
                            {
                                return;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Groups selected controllers of one type in the active part into runs: an unselected
        /// controller closes the current run, while null entries neither extend nor close it. E.g.
        /// the pattern S S U S U U S gives runs of 2, 1 and 1.
        /// </summary>
        private List<List<WIVSMMidiController>> GetSelectedContinuousControllers (VSMControllerType type)
        {
            var result = new List<List<WIVSMMidiController>>();
            WIVSMMidiPart? part = this.ActivePart;
            if (part is null)
            {
                return result;
            }
            List<WIVSMMidiController> chunk = new();
            ulong ctrlCount = part.GetNumController (type);
            for (ulong i = 0; i < ctrlCount; i++)
            {
                WIVSMMidiController? controller = part.GetController (type, i);
                if (controller is not null)
                {
                    if (controller.Selected)
                    {
                        chunk.Add (controller);
                    }
                    else if (0 < chunk.Count)
                    {
                        result.Add (chunk);
                        chunk = new();
                    }
                }
            }
            if (0 < chunk.Count)
            {
                result.Add (chunk);
            }
            return result;
        }
        /// <summary>
        /// Joins the lyrics of the active part's selected notes in note order, separated by single
        /// spaces. Fewer than two selected notes gives an empty string.
        /// </summary>
        public string ExtractInsertLyricsString()
        {
            if (this.ActivePart is null || this.ActivePart.NumNotes == 0)
            {
                return string.Empty;
            }
            string insertLyrics = string.Empty;
            int selectedNoteCounter = 0;
            WIVSMNote? currNode = this.ActivePart.GetNote (0); // 先頭ノートを取得
            while (currNode is not null)
            {
                if (currNode.IsSelected)
                {
                    if(!string.IsNullOrEmpty (insertLyrics))
                    {
                        insertLyrics += " ";
                    }
                    insertLyrics += currNode.Lyric;
                    ++selectedNoteCounter;
                }
                currNode = currNode.Next;
            }
            // E.g. three selected notes with lyrics "la", "li" and "lu" give "la li lu"; one
            // selected note gives "".
            return (selectedNoteCounter <= 1) ? string.Empty : insertLyrics;
        }
        /// <summary>
        /// Picks the part of the active track that a note at absPosTick should go into, creating
        /// one when none fits and createNewPart is true. The scan relies on MidiParts being in
        /// position order.
        /// </summary>
        public WIVSMMidiPart? DeterminePartForCreatingNote (VSMAbsTick absPosTick, bool createNewPart = true)
        {
            if (this.ActiveTrack is null || this.VSMSequence is null || this.Sequence is null)
            {
                return null;
            }
            // The rule is fixed here, so only the ExtendNearbyPart branches take effect.
            CreateNoteRule creationRule = CreateNoteRule.ExtendNearbyPart;
            WIVSMMidiPart? targetPart = null;
            WIVSMMidiPart? previousPart = null;
            foreach (WIVSMMidiPart? midiPart in this.ActiveTrack.MidiParts)
            {
                // Parts ending at or before the tick become the fallback previousPart and the scan
                // goes on; the first part containing the tick, ends included, wins.
                if (midiPart.AbsEndTick <= absPosTick)
                {
                    previousPart = midiPart;
                }
                else if (midiPart.AbsPosTick <= absPosTick && absPosTick <= midiPart.AbsEndTick)
                {
                    targetPart = midiPart;
                    break;
                }
                else if (absPosTick < midiPart.AbsPosTick)
                {
                    switch (creationRule)
                    {
                        case CreateNoteRule.NotCreate:
                            break;
                        case CreateNoteRule.ExtendPreviousPart:
                            if (previousPart is not null)
                            {
                                targetPart = previousPart;
                                break;
                            }
                            else
                            {
                                break;
                            }
                        case CreateNoteRule.ExtendNearbyPart:
                            if (previousPart is not null)
                            {
                                // At the first part starting after the tick, the nearer neighbor
                                // wins and a tie goes to the later part; e.g. previous ends at
                                // 960, next starts at 1920, tick 1500: 540 against 420 picks the
                                // later part.
                                VSMRelTick distPrevPart = absPosTick - previousPart.AbsEndTick;
                                VSMRelTick distNextPart = midiPart.AbsPosTick - absPosTick;
                                if (distPrevPart < distNextPart)
                                {
                                    targetPart = previousPart;
                                    break;
                                }
                                else
                                {
                                    targetPart = midiPart;
                                    break;
                                }
                            }
                            else
                            {
                                targetPart = midiPart;
                                break;
                            }
                        default:
                            break;
                    }
                    break;
                }
            }
            // A tick after the last part falls back to the part just before it.
            if (targetPart is null)
            {
                switch (creationRule)
                {
                    case CreateNoteRule.NotCreate:
                        return null;
                    case CreateNoteRule.ExtendPreviousPart:
                    case CreateNoteRule.ExtendNearbyPart:
                        if (previousPart is not null)
                        {
                            targetPart = previousPart;
                        }
                        break;
                    default:
                        break;
                }
            }
            // A new part is needed only when the track has no parts to choose from.
            if (targetPart is null && createNewPart)
            {
                VSMAbsTick posTick = absPosTick;
                // The part starts at the tick and ends at the bar line at or after one grid step
                // past it; e.g. tick 1000 with a 480 grid snaps 1480 up to the next bar line, say
                // 1920, giving 920 ticks.
                VSMRelTick duration = this.VSMSequence.GetBarQuantizedTick
                    (absPosTick + this.TickPerQuantize, QuantizeStrategy.Up) - posTick;
                targetPart = this.ActiveTrack.InsertPart (posTick, duration, string.Empty);
                if (targetPart is not null)
                {
                    // A new part inherits both voice bank IDs from the part before it, or takes
                    // the database defaults when it is the first.
                    string voiceBankID = targetPart.Prev is null
                        ? App.DatabaseManager?.DefaultVoiceBank?.CompID ?? string.Empty
                        : targetPart.Prev.VoiceBankID;
                    targetPart.SetVoiceBankID (voiceBankID);
                    string aiVoiceBankID = targetPart.Prev is null
                        ? App.DatabaseManager?.DefaultAiVoiceBank?.CompID ?? string.Empty
                        : targetPart.Prev.AiVoiceBankID;
                    targetPart.SetAiVoiceBankID (aiVoiceBankID);
                    // The AI or standard voice bank, matching the part, decides the default style
                    // name, preset ID and style effects.
                    VoiceBank? voiceBank = targetPart.IsAi ?
                        App.DatabaseManager?.GetVoiceBankByCompID (targetPart.AiVoiceBankID, VDMVoiceBankType.Dnn) :
                        App.DatabaseManager?.GetVoiceBankByCompID (targetPart.VoiceBankID, VDMVoiceBankType.Dse);
                    if (voiceBank is not null)
                    {
                        if (targetPart.EffectManager?.GetVoiceDefaultStyle (voiceBank) is VSStyle.Style defaultStyle)
                        {
                            targetPart.SetStyleName (defaultStyle.Name);
                            targetPart.SetStylePresetID (defaultStyle.Id);
                        }
                        targetPart.EffectManager?.InsertVoiceDefaultStyleEffects (voiceBank);
                    }
                    // The new part is added to the part selection.
                    this.Sequence.SelectPart (targetPart, true);
                }
            }
            return targetPart;
        }
        /// <summary>
        /// Inserts a note whose lyric depends on the neighboring lyrics, then rebuilds its phonemes
        /// up to the following note. Null when the part, its track, g2pa or a string is missing, or
        /// when the insert or rebuild fails.
        /// </summary>
        public WIVSMNote? InsertNote (WIVSMMidiPart? targetPart,
                                     G2PAManager g2pa,
                                     VSMRelTick relPosTick,
                                     VSMNoteEvent noteEvent,
                                     VSMNoteExpression noteExpression,
                                     VSMAiNoteExpression aiNoteExpression,
                                     string lyric,
                                     string phonemes,
                                     bool isValidPhonemes,
                                     int langID
                                     )
        {
            if ((targetPart is null) || (targetPart.Parent is null) ||
                g2pa is null || lyric is null || phonemes is null)
            {
                return null;
            }
            string insertLyric = string.Empty;
            NotePositionKind kind = CheckNotePositionKind (targetPart, (targetPart.AbsPosTick.Value + relPosTick.Value));
            switch (kind)
            {
                case NotePositionKind.Normal:
                case NotePositionKind.AfterEndSyllable:
                    // Between the syllables of a hyphenated word the new note gets "-" instead of
                    // the given lyric.
                    insertLyric = lyric;
                    break;
                case NotePositionKind.BeforeEndSyllable:
                    insertLyric = "-";
                    break;
                default:
                    break;
            }
            WIVSMNote? retNewNote = targetPart.InsertNote (relPosTick, noteEvent, noteExpression, aiNoteExpression,
                                                           insertLyric, phonemes, isValidPhonemes, langID);
            if (retNewNote is null)
            {
                return null;
            }
            // Phonemes are rebuilt from the new note up to its Next.
            if (!retNewNote.ResetPhonemes (retNewNote.Next))
            {
                return null;
            }
            return retNewNote;
        }
        /// <summary>
        /// Same lyric choice as the overload above, but without the track and g2pa checks and
        /// without the phoneme rebuild.
        /// </summary>
        public WIVSMNote? InsertNote (WIVSMMidiPart? targetPart,
                                              VSMRelTick relPosTick,
                                              VSMNoteEvent noteEvent,
                                              VSMNoteExpression noteExpression,
                                              VSMAiNoteExpression aiNoteExpression,
                                              string lyric,
                                              string phonemes,
                                              bool isValidPhonemes,
                                              int langID)
        {
            if ((targetPart is null) || (lyric is null) || (phonemes is null))
            {
                return null;
            }
            string insertLyric = string.Empty;
            NotePositionKind kind = CheckNotePositionKind (targetPart, (targetPart.AbsPosTick.Value + relPosTick.Value));
            switch (kind)
            {
                case NotePositionKind.Normal:
                case NotePositionKind.AfterEndSyllable:
                    insertLyric = lyric;
                    break;
                case NotePositionKind.BeforeEndSyllable:
                    insertLyric = "-";
                    break;
                default:
                    break;
            }
            return targetPart.InsertNote (relPosTick,  noteEvent, noteExpression, aiNoteExpression,
                                                insertLyric, phonemes, isValidPhonemes, langID);
        }
        /// <summary>
        /// Deletes through the note itself; a null note counts as a failure.
        /// </summary>
        private static bool RemoveNote (WIVSMNote? note)
        {
            if (note is null)
            {
                return false;
            }
            return note.DeleteNote();
        }
        /// <summary>
        /// Moves a note to a position relative to the target part; false for null arguments or a
        /// failed move.
        /// </summary>
        public bool MoveNote (WIVSMMidiPart targetPart, VSMRelTick relPosTick, WIVSMNote note)
        {
            if (targetPart is null || note is null)
            {
                return false;
            }
            return targetPart.MoveNote (relPosTick, note);
        }
        /// <summary>
        /// Moves the keyboard selection left within the active part. With isAdd the selection grows
        /// or shrinks around LastFocusedNote; without it, the selection jumps to the note before
        /// the first selected one. Ends by raising NoteSelectionChanged and scrolling to the note
        /// the move landed on.
        /// </summary>
        public void ChangeSelectedNoteToLeft (bool isAdd)
        {
            if (this.Sequence is null || this.ActivePart is null)
            {
                return;
            }
            WIVSMNote? targetNote = null;
            // Snapshots taken before any selection change below; every branch decides from these
            // lists.
            List<WIVSMNote> notes = this.ActivePart.NotesInPart.ToList();
            List<WIVSMNote> selectedNotes = notes.Where (static note => note.IsSelected).ToList();
            if (isAdd)
            {
                // 選択範囲を左方向に拡張する
                WIVSMNote? lastFocusedNote = this.LastFocusedNote;
                if (lastFocusedNote is null)
                {
                    // 最後のフォーカス対象ノートを取得できん！ってこと
                    if (selectedNotes.Count == 0 && 0 < notes.Count)
                    {
                        // フォーカス対象も選択対象もないので
                        // 最後に出現するノートを選択する
                        targetNote = notes.LastOrDefault();
                        if (targetNote is not null)
                        {
                            this.Sequence.SelectNote (targetNote, true);
                        }
                    }
                }
                else
                {
                    // Selected notes that are not in one unbroken run with the focused note are
                    // deselected first; selectedNotes still holds the selection from before this
                    // call.
                    this.Sequence.DeselectOutOfStraightSelection (lastFocusedNote);
                    if (0 < selectedNotes.Count)
                    {
                        // フォーカス対象と選択対象があるので
                        // 直前のノートを選択に含める
                        if (selectedNotes.Count == 1)
                        {
                            // ※残りの選択対象がひとつなら直前ノートを選択対象として必ずにする
                            WIVSMNote? prevNote = notes.FirstOrDefault (note => note.Equals (lastFocusedNote.Prev));
                            if (prevNote is not null)
                            {
                                targetNote = prevNote;
                                this.Sequence.SelectNote (prevNote, true);
                            }
                        }
                        else
                        {
                            // Focus at the run's right end grows the run leftward by one; focus
                            // elsewhere drops the run's rightmost note instead, so a left move
                            // after right moves first undoes them.
                            if (lastFocusedNote.Equals (selectedNotes.LastOrDefault()))
                            {
                                targetNote = selectedNotes.FirstOrDefault();
                                WIVSMNote? prevNote = notes.FirstOrDefault (note => note.Equals (targetNote?.Prev));
                                if (prevNote is not null)
                                {
                                    // 選択範囲の先頭の直前になるノートを
                                    // 対象から探して見つかったら選択する
                                    this.Sequence.SelectNote (prevNote, true);
                                    targetNote = prevNote;
                                }
                            }
                            else
                            {
                                // 最後のノートを取得し除外する
                                targetNote = selectedNotes.LastOrDefault();
                                if (targetNote is not null)
                                {
                                    this.Sequence.SelectNote (targetNote, false);
                                    targetNote = targetNote.Prev;
                                }
                            }
                        }
                    }
                    else
                    {
                        // 選択対象がないので
                        // フォーカス対象を選択し
                        // その前のノートを選択に含める
                        targetNote = lastFocusedNote;
                        this.Sequence.SelectNote (targetNote, true);
                        WIVSMNote? prevNote = notes.FirstOrDefault (note => note.Equals (targetNote.Prev));
                        if (prevNote is not null)
                        {
                            this.Sequence.SelectNote (prevNote, true);
                            targetNote = prevNote;
                        }
                    }
                }
            }
            else
            {
                if (0 < selectedNotes.Count)
                {
                    // 左にズラしつつ最後のノートを非選択状態にする
                    // targetNoteは、非選択にして左にズラしたノートが入る
                    targetNote = selectedNotes.FirstOrDefault();
                    WIVSMNote? prevNote = notes.FirstOrDefault (note => note.Equals (targetNote?.Prev));
                    if (prevNote is not null)
                    {
                        // Selects only the previous note in the active part and moves the focus
                        // anchor to it; at the first note nothing changes.
                        this.Sequence.SelectNoteAndDeselectOtherNotesInActivePart (prevNote);
                        targetNote = prevNote;
                        this.LastFocusedNote = targetNote;
                    }
                }
                else
                {
                    if (0 < notes.Count)
                    {
                        // 最後のノートを選択状態にする
                        targetNote = notes.LastOrDefault();
                        if (targetNote is not null)
                        {
                            this.Sequence.SelectNote (targetNote, true);
                        }
                    }
                }
            }
            // Raised on every path, even when nothing changed; ScrollTo ignores a null target.
            this.DoUpdateView (this, UpdateViewTypeFlag.NoteSelectionChanged);
            this.ScrollTo (targetNote);
        }
        /// <summary>
        /// Mirror image of ChangeSelectedNoteToLeft: it extends, shrinks or moves the selection
        /// rightward around LastFocusedNote and starts from the first note when nothing is
        /// selected.
        /// </summary>
        public void ChangeSelectedNoteToRight (bool isAdd)
        {
            if (this.Sequence is null || this.ActivePart is null)
            {
                return;
            }
            WIVSMNote? targetNote = null;
            List<WIVSMNote> notes = this.ActivePart.NotesInPart.ToList();
            List<WIVSMNote> selectedNotes = notes.Where (static note => note.IsSelected).ToList();
            if (isAdd)
            {
                // 選択範囲を右方向に拡張する
                WIVSMNote? lastFocusedNote = this.LastFocusedNote;
                if (lastFocusedNote is null)
                {
                    // 最後のフォーカス対象ノートを取得できん！ってこと
                    if (selectedNotes.Count == 0 && 0 < notes.Count)
                    {
                        // フォーカス対象も選択対象もないので
                        // 最初に出現するノートを選択する
                        targetNote = notes.FirstOrDefault();
                        if (targetNote is not null)
                        {
                            this.Sequence.SelectNote (targetNote, true);
                        }
                    }
                }
                else
                {
                    this.Sequence.DeselectOutOfStraightSelection (lastFocusedNote);
                    if (0 < selectedNotes.Count)
                    {
                        // フォーカス対象と選択対象があるので
                        // 直後のノートを選択に含める
                        if (selectedNotes.Count == 1)
                        {
                            // ※残りの選択対象がひとつなら直後ノートを選択対象として必ずにする
                            WIVSMNote? nextNote = notes.FirstOrDefault (note => note.Equals (lastFocusedNote.Next));
                            if (nextNote is not null)
                            {
                                targetNote = nextNote;
                                this.Sequence.SelectNote (nextNote, true);
                            }
                        }
                        else
                        {
                            // Focus at the run's left end grows the run rightward by one; focus
                            // elsewhere drops the run's leftmost note instead.
                            if (lastFocusedNote.Equals (selectedNotes.FirstOrDefault()))
                            {
                                targetNote = selectedNotes.LastOrDefault();
                                WIVSMNote? nextNote = notes.FirstOrDefault (note => note.Equals (targetNote?.Next));
                                if (nextNote is not null)
                                {
                                    // 選択範囲の末尾の直後になるノートを
                                    // 対象から探して見つかったら選択する
                                    this.Sequence.SelectNote (nextNote, true);
                                    targetNote = nextNote;
                                }
                            }
                            else
                            {
                                // 最初のノートを取得し除外する
                                targetNote = selectedNotes.FirstOrDefault();
                                if (targetNote is not null)
                                {
                                    this.Sequence.SelectNote (targetNote, false);
                                    targetNote = targetNote.Next;
                                }
                            }
                        }
                    }
                    else
                    {
                        // 選択対象がないので
                        // フォーカス対象を選択し
                        // その後のノートを選択に含める
                        targetNote = lastFocusedNote;
                        this.Sequence.SelectNote (targetNote, true);
                        WIVSMNote? nextNote = notes.FirstOrDefault (note => note.Equals (targetNote.Next));
                        if (nextNote is not null)
                        {
                            this.Sequence.SelectNote (nextNote, true);
                            targetNote = nextNote;
                        }
                    }
                }
            }
            else
            {
                if (0 < selectedNotes.Count)
                {
                    // 右にズラしつつ最初のノートを非選択状態にする
                    // targetNoteは、非選択にして右にズラしたノートが入る
                    targetNote = selectedNotes.LastOrDefault();
                    WIVSMNote? nextNote = notes.FirstOrDefault (note => note.Equals (targetNote?.Next));
                    if (nextNote is not null)
                    {
                        // Selects only the next note and moves the focus anchor to it; at the last
                        // note nothing changes.
                        this.Sequence.SelectNoteAndDeselectOtherNotesInActivePart (nextNote);
                        targetNote = nextNote;
                        this.LastFocusedNote = targetNote;
                    }
                }
                else
                {
                    if (0 < notes.Count)
                    {
                        // 最初のノートを選択状態にする
                        targetNote = notes.FirstOrDefault();
                        if (targetNote is not null)
                        {
                            this.Sequence.SelectNote (targetNote, true);
                        }
                    }
                }
            }
            this.DoUpdateView (this, UpdateViewTypeFlag.NoteSelectionChanged);
            this.ScrollTo (targetNote);
        }
        /// <summary>
        /// Shifts every selected note of the active track by offset semitones, plays the first one
        /// and scrolls to the highest moved note that starts in view.
        /// </summary>
        public void ChangeNoteNumberOfSelectedNote (int offset)
        {
            NoteList? selectedNotes = this.ActiveTrack?.SelectedNotes;
            if (selectedNotes is null || selectedNotes.Count == 0)
            {
                return;
            }
            using var transaction = new Transaction (this.VSMSequence);
            WIVSMNote? topOuterNote = null;
            for (var i = 0; i < selectedNotes.Count; i++)
            {
                WIVSMNote? note = selectedNotes[i];
                if (note is null)
                {
                    continue;
                }
                // Clamped to the key range; e.g. a note one below MaxKeyNumber moved up by 5 lands
                // on MaxKeyNumber.
                int noteNo = Math.Max (MainViewModel.MinKeyNumber, Math.Min (MainViewModel.MaxKeyNumber, note.NoteNumber + offset));
                transaction.Result = note.SetNoteNumber (noteNo);
                if (!transaction.Result)
                {
                    // The first failing note stops the loop with the transaction's Result false.
                    break;
                }
                // ビューポート内にあるノートを処理する
                if (this.IsInsideViewport (note))
                {
                    // Among moved notes whose start is in view, the highest-pitched becomes the
                    // scroll target.
                    if (topOuterNote is null)
                    {
                        topOuterNote = note;
                    }
                    else
                    {
                        if (topOuterNote.NoteNumber < note.NoteNumber)
                        {
                            topOuterNote = note;
                        }
                    }
                }
            }
            // Sounds the first selected note's new pitch with its phonemes and language when guide
            // sound is on.
            this.PlaybackGuideSound (selectedNotes[0]?.Parent, selectedNotes[0].NoteNumber, selectedNotes[0].Phonemes, selectedNotes[0].LangID);
            // When no moved note started inside the view the target is null and ScrollTo does
            // nothing.
            this.ScrollTo (topOuterNote);
        }
        /// <summary>
        /// For each part of the active track with selected notes, gives those notes the language's
        /// default lyric and phonemes, unprotects them, and rebuilds phonemes over the changed
        /// stretch; a failure ends the method.
        /// </summary>
        public void ResetLyrics()
        {
            List<WIVSMMidiPart>? midiPartList = this.ActiveTrack?.MidiParts;
            if ((midiPartList is null) || (midiPartList.Count == 0))
            {
                return;
            }
            using var transaction = new Transaction (this.VSMSequence);
            foreach (WIVSMMidiPart? part in midiPartList)
            {
                if (!part.HasSelectedNote)
                {
                    continue;
                }
                // Defaults depend on the part's voice bank language, so parts with different voice
                // banks can get different lyrics.
                this.GetLyrics (part, out string userSettingLyric, out string userSettingPhoneme, out int userSettingLangID);
                WIVSMNote? firstSelectedNote = null;
                WIVSMNote? lastSelectedNote = null;
                foreach (WIVSMNote? selectedNote in part.SelectedNotes)
                {
                    // Unprotected first so the new phonemes are not blocked by a protection flag.
                    selectedNote.IsProtected = false;
                    selectedNote.Lyric = userSettingLyric;
                    transaction.Result = selectedNote.SetPhonemes (userSettingPhoneme, true, userSettingLangID);
                    if (!transaction.Result)
                    {
                        return;
                    }
                    // First and last selected by position; ties keep the earlier first and the
                    // later last.
                    if (firstSelectedNote is null || (selectedNote.RelPosTick < firstSelectedNote.RelPosTick))
                    {
                        firstSelectedNote = selectedNote;
                    }
                    if (lastSelectedNote is null || (lastSelectedNote.RelPosTick <= selectedNote.RelPosTick))
                    {
                        lastSelectedNote = selectedNote;
                    }
                }
                if (firstSelectedNote is null && 0 < part.Notes.Count)
                {
                    firstSelectedNote = part.Notes[0];
                }
                // A part with selected notes always yields a first note, so this branch fails the
                // transaction only if that reasoning breaks.
                if (firstSelectedNote is null)
                {
                    transaction.Result = false;
                    return;
                }
                // Rebuild runs from the first selected note up to the note after the last, or to
                // the part's end.
                transaction.Result = firstSelectedNote.ResetPhonemes (lastSelectedNote?.Next);
                if (!transaction.Result)
                {
                    return;
                }
            }
        }
        /// <summary>
        /// Shifts lyrics one note to the left over the straight selection of the active part,
        /// moving the selection along with them, then rebuilds phonemes over the changed stretch.
        /// </summary>
        public void LyricMoveLeft()
        {
            WIVSMMidiPart? midiPart = this.ActivePart;
            if(midiPart is null || midiPart.NumNotes == 0)
            {
                return;
            }
            // StraightSelectedNote is the part's run of adjacent selected notes; nothing is done
            // when it is empty.
            List<WIVSMNote> selectedNotes = midiPart.StraightSelectedNote;
            if (selectedNotes.Count == 0)
            {
                return;
            }
            var sequence = this.Sequence;
            WIVSMSequence? vsmSequence = this.VSMSequence;
            if (sequence is null || vsmSequence is null)
            {
                return;
            }
            // using declarations are disposed in reverse order, so the transaction ends before the
            // selection notifier.
            using var sn = new SelectionNotifier (sequence);
            using var t = new Transaction (vsmSequence);
            WIVSMNote? firstNode = null;
            WIVSMNote? lastNode = null;
            // One selected note: every lyric from it to the part's end moves one step left. E.g. a
            // b c d with b selected: a's slot gets b, then b gets c, c gets d and d gets "-",
            // giving b c d -.
            if (selectedNotes.Count == 1)
            {
                // 左先頭のノートのみ重複なく選択されている
                // 左隣のノートに選択しているノートの歌詞をコピーしてから選択状態にする
                // 以降のノートの歌詞が右から左にシフトする
                WIVSMNote? midiNote = selectedNotes[0];
                WIVSMNote? prevNote = midiNote.Prev;
                if (prevNote is not null)
                {
                    firstNode = prevNote;
                    lastNode = prevNote;
                    if (prevNote.IsProtected)
                    {
                        prevNote.IsProtected = false;
                    }
                    // The predecessor takes the lyric, phonemes, language, protection and
                    // selection, so the selection moves left together with the lyric.
                    prevNote.Lyric = midiNote.Lyric;
                    prevNote.SetPhonemes (midiNote.Phonemes, true, midiNote.LangID);
                    prevNote.IsProtected = midiNote.IsProtected;
                    sequence.SelectNote (prevNote, midiNote.IsSelected);
                }
                // Walks to the part's end, each note copying from its Next, while firstNode and
                // lastNode widen to cover every changed note.
                while (midiNote is not null)
                {
                    if (firstNode is not null)
                    {
                        if (midiNote.RelPosTick < firstNode.RelPosTick)
                        {
                            firstNode = midiNote;
                        }
                    }
                    else
                    {
                        firstNode = midiNote;
                    }
                    if (lastNode is not null)
                    {
                        if (lastNode.RelPosTick <= midiNote.RelPosTick)
                        {
                            lastNode = midiNote;
                        }
                    }
                    else
                    {
                        lastNode = midiNote;
                    }
                    if (midiNote.IsProtected)
                    {
                        midiNote.IsProtected = false;
                    }
                    // The last note has no Next to copy from, so it gets "-" as lyric and phonemes
                    // and is deselected.
                    if (midiNote.Next is null)
                    {
                        midiNote.Lyric = "-";
                        sequence.SelectNote (midiNote, false);
                        midiNote.SetPhonemes ("-", true, midiNote.LangID);
                    }
                    else
                    {
                        midiNote.Lyric = midiNote.Next.Lyric;
                        midiNote.SetPhonemes (midiNote.Next.Phonemes, true, midiNote.Next.LangID);
                        midiNote.IsProtected = midiNote.Next.IsProtected;
                        sequence.SelectNote (midiNote, midiNote.Next.IsSelected);
                    }
                    midiNote = midiNote.Next;
                }
            }
            else
            {
                // 重複なく選択されているノートが複数ある
                // 選択領域において左のノートから順に左隣のノートへ歌詞をコピーして、ノートの歌詞を右から左にシフトする
                foreach (WIVSMNote? selectedNote in selectedNotes)
                {
                    // Several selected notes: each hands its lyric to its predecessor and the last
                    // one becomes "-". E.g. a [b c] d gives b c - d, with the selection on the
                    // first two notes.
                    if (firstNode is not null && selectedNote.Prev is not null)
                    {
                        if (selectedNote.Prev.RelPosTick < firstNode.RelPosTick)
                        {
                            firstNode = selectedNote.Prev;
                        }
                    }
                    else
                    {
                        firstNode = selectedNote.Prev;
                    }
                    if (lastNode is not null && selectedNote is not null)
                    {
                        if (lastNode.RelPosTick <= selectedNote.RelPosTick)
                        {
                            lastNode = selectedNote;
                        }
                    }
                    else
                    {
                        lastNode = selectedNote;
                    }
                    if ((selectedNote is not null) && (selectedNote.Prev is not null))
                    {
                        if (selectedNote.Prev.IsProtected)
                        {
                            selectedNote.Prev.IsProtected = false;
                        }
                        selectedNote.Prev.Lyric = selectedNote.Lyric;
                        selectedNote.Prev.SetPhonemes (selectedNote.Phonemes, true, selectedNote.LangID);
                        selectedNote.Prev.IsProtected = selectedNote.IsProtected;
                        sequence.SelectNote (selectedNote.Prev, selectedNote.IsSelected);
                    }
                    if (selectedNotes[selectedNotes.Count - 1].Equals (selectedNote))
                    {
                        // 最後のノートを歌詞なしにして非選択状態にする
                        if (selectedNote.IsProtected)
                        {
                            selectedNote.IsProtected = false;
                        }
                        selectedNote.Lyric = "-";
                        sequence.SelectNote (selectedNote, false);
                        selectedNote.SetPhonemes ("-", true, selectedNote.LangID);
                        break;
                    }
                }
            }
            // When no predecessor was touched, the rebuild starts from the part's first note.
            if (firstNode is null && 0 < midiPart.Notes.Count)
            {
                firstNode = midiPart.Notes[0];
            }
            if (firstNode is null)
            {
                t.Result = false;
                return;
            }
            // Phonemes are rebuilt from firstNode up to the note after lastNode, and the result
            // commits or fails the transaction.
            t.Result = firstNode.ResetPhonemes (lastNode?.Next);
        }
        /// <summary>
        /// Shifts lyrics one note to the right over the straight selection of the active part,
        /// moving the selection with them, then rebuilds phonemes over the changed stretch.
        /// </summary>
        public void LyricMoveRight()
        {
            WIVSMMidiPart? midiPart = this.ActivePart;
            if(midiPart is null || midiPart.NumNotes == 0)
            {
                return;
            }
            List<WIVSMNote> selectedNotes = midiPart.StraightSelectedNote;
            if (selectedNotes.Count == 0)
            {
                return;
            }
            var sequence = this.Sequence;
            WIVSMSequence? vsmSequence = this.VSMSequence;
            if (sequence is null || vsmSequence is null)
            {
                return;
            }
            using var sn = new SelectionNotifier (sequence);
            using var t = new Transaction (vsmSequence);
            WIVSMNote? firstNode = null;
            WIVSMNote? lastNode = null;
            if (selectedNotes.Count == 1)
            {
                // 選択しているノート以降の歌詞を、末尾のノートから順に左隣のノートの歌詞で置き換え、
                // ノートの歌詞が左から右にシフトする
                WIVSMNote? midiNote = midiPart.Notes[midiPart.Notes.Count - 1];
                while (midiNote is not null)
                {
                    if (firstNode is not null)
                    {
                        if (midiNote.RelPosTick < firstNode.RelPosTick)
                        {
                            firstNode = midiNote;
                        }
                    }
                    else
                    {
                        firstNode = midiNote;
                    }
                    if (lastNode is not null)
                    {
                        if (lastNode.RelPosTick <= midiNote.RelPosTick)
                        {
                            lastNode = midiNote;
                        }
                    }
                    else
                    {
                        lastNode = midiNote;
                    }
                    if (midiNote.Equals (selectedNotes[0]))
                    {
                        if (midiNote.IsProtected)
                        {
                            midiNote.IsProtected = false;
                        }
                        midiNote.Lyric = "-";
                        sequence.SelectNote (midiNote, false);
                        midiNote.SetPhonemes ("-", true, midiNote.LangID);
                        break;
                    }
                    else
                    {
                        if (midiNote.IsProtected)
                        {
                            midiNote.IsProtected = false;
                        }
                        if (midiNote.Prev is not null)
                        {
                            midiNote.Lyric = midiNote.Prev.Lyric;
                            midiNote.SetPhonemes (midiNote.Prev.Phonemes, true, midiNote.Prev.LangID);
                            midiNote.IsProtected = midiNote.Prev.IsProtected;
                            sequence.SelectNote (midiNote, midiNote.Prev.IsSelected);
                        }
                    }
                    midiNote = midiNote.Prev;
                }
            }
            else
            {
                // 重複なく選択されているノートが複数ある
                // 選択領域において右のノートから順に右隣のノートへ歌詞をコピーして、ノートの歌詞を左から右にシフトする
                for (var i = selectedNotes.Count - 1; 0 <= i; --i)
                {
                    // From the last selected note backward, each hands its lyric to its Next and
                    // the first one becomes "-"; e.g. a [b c] d gives a - b c.
                    WIVSMNote? selectedNote = selectedNotes[i];
                    if (firstNode is not null)
                    {
                        if (selectedNote.RelPosTick < firstNode.RelPosTick)
                        {
                            firstNode = selectedNote;
                        }
                    }
                    else
                    {
                        firstNode = selectedNotes[i];
                    }
                    // The note after each selected note receives its lyric and extends lastNode;
                    // the first selected note has no such successor step left.
                    WIVSMNote? selectedNextNote = selectedNote.Next;
                    if (selectedNextNote is not null)
                    {
                        if (lastNode is not null)
                        {
                            if (lastNode.RelPosTick <= selectedNextNote.RelPosTick)
                            {
                                lastNode = selectedNextNote;
                            }
                        }
                        else
                        {
                            lastNode = selectedNextNote;
                        }
                        if (selectedNextNote.IsProtected)
                        {
                            selectedNextNote.IsProtected = false;
                        }
                        selectedNextNote.Lyric = selectedNote.Lyric;
                        selectedNextNote.SetPhonemes (selectedNote.Phonemes, true, selectedNote.LangID);
                        selectedNextNote.IsProtected = selectedNote.IsProtected;
                        sequence.SelectNote (selectedNextNote, selectedNote.IsSelected);
                    }
                    if (selectedNotes[0].Equals (selectedNote))
                    {
                        // 先頭のノートを歌詞なしにして非選択状態にする
                        if (selectedNote.IsProtected)
                        {
                            selectedNote.IsProtected = false;
                        }
                        selectedNote.Lyric = "-";
                        sequence.SelectNote (selectedNote, false);
                        selectedNote.SetPhonemes ("-", true, selectedNote.LangID);
                        break;
                    }
                }
            }
            // When no note was recorded, the rebuild starts from the part's first note.
            if (firstNode is null && 0 < midiPart.Notes.Count)
            {
                firstNode = midiPart.Notes[0];
            }
            if (firstNode is null)
            {
                t.Result = false;
                return;
            }
            t.Result = firstNode.ResetPhonemes (lastNode?.Next);
        }
        /// <summary>
        /// Opens a gap of lengthTick at absPosTick in the active part by moving every note and
        /// controller starting at or after it right; the part is stretched to fit before each note
        /// moves.
        /// </summary>
        public void InsertRest (VSMAbsTick absPosTick, VSMRelTick lengthTick)
        {
            if (this.VSMSequence is null || this.ActivePart is null || lengthTick == 0)
            {
                return;
            }
            NoteList? noteList = this.ActivePart.Notes;
            if (noteList is null || noteList.Count == 0)
            {
                return;
            }
            using var transaction = new Transaction (this.VSMSequence);
            // Starts false so that, when no note is moved, the transaction's Result stays false.
            transaction.Result = false;
            // Reversed to walk from the last note backward, so each moved note lands where no
            // unmoved note still sits; the break relies on notes being in position order.
            noteList.Reverse();
            foreach (WIVSMNote? note in noteList)
            {
                if (note.AbsPosTick < absPosTick)
                {
                    break;
                }
                // The part is stretched in bar units to cover the note's new range before the note
                // moves.
                transaction.Result = this.ActivePart.AdjustDurationForRange (new VSMAbsTickRange (
                                                                                    note.AbsPosTick + lengthTick,
                                                                                    note.AbsEndTick + lengthTick),
                                                                         PartStretchType.Bar);
                if (!transaction.Result)
                {
                    return;
                }
                transaction.Result = this.ActivePart.MoveNote (note.RelPosTick + lengthTick, note);
                if (!transaction.Result)
                {
                    return;
                }
            }
            // Controllers of every type except the three Hmm types get the same shift, also from
            // last to first.
            foreach (VSMControllerType controllerType in Enum.GetValues (typeof (VSMControllerType)))
            {
                switch (controllerType)
                {
                    case VSMControllerType.DynamicsHmm:
                    case VSMControllerType.PitchBendHmm:
                    case VSMControllerType.WeightHmm:
                        continue;
                    default:
                        break;
                }
                List<WIVSMMidiController> controllerList = this.ActivePart.GetControlParametersEnumerator (controllerType).ToList();
                controllerList.Reverse();
                foreach (WIVSMMidiController? controllerParam in controllerList)
                {
                    if (controllerParam.AbsPosTick < absPosTick)
                    {
                        break;
                    }
                    transaction.Result = this.ActivePart.MoveController (controllerParam.RelPosTick + lengthTick, controllerParam);
                    if (!transaction.Result)
                    {
                        return;
                    }
                }
            }
        }
        /// <summary>
        /// Transposes the active part's selected notes, or all of its notes when none is selected,
        /// by offsetNoteNumber semitones, clamped to the key range.
        /// </summary>
        public void TransposeNote (int offsetNoteNumber)
        {
            if (this.VSMSequence is null || this.ActivePart is null || offsetNoteNumber == 0)
            {
                return;
            }
            NoteList? noteList = this.ActivePart.HasSelectedNote ? this.ActivePart.SelectedNotes : this.ActivePart.Notes;
            if (noteList is null || noteList.Count == 0)
            {
                return;
            }
            using var transaction = new Transaction (this.VSMSequence);
            transaction.Result = false;
            foreach (WIVSMNote? note in noteList)
            {
                int noteNumber = Math.Clamp (note.NoteNumber + offsetNoteNumber,
                                             MainViewModel.MinKeyNumber,
                                             MainViewModel.MaxKeyNumber);
                // Notes already at the clamp limit are left alone; if none changes, Result stays
                // false.
                if (note.NoteNumber != noteNumber)
                {
                    transaction.Result = note.SetNoteNumber (noteNumber);
                    if (!transaction.Result)
                    {
                        return;
                    }
                }
            }
        }
        /// <summary>
        /// Makes the selected notes of the active part, or all of them when none is selected, short
        /// and detached: lengths above 120 ticks become 120, and loudness comes from StaccatoInfo
        /// for the given type.
        /// </summary>
        public void StaccatoNote (StaccatoInfo.Type staccatoType)
        {
            if (this.VSMSequence is null || this.ActivePart is null)
            {
                return;
            }
            NoteList? noteList = this.ActivePart.HasSelectedNote ? this.ActivePart.SelectedNotes : this.ActivePart.Notes;
            if (noteList is null || noteList.Count == 0)
            {
                return;
            }
            using var transaction = new Transaction (this.VSMSequence);
            transaction.Result = false;
            foreach (WIVSMNote? note in noteList)
            {
                // Notes of 120 ticks or less keep their length; shortened notes drop the direct
                // pitch points left beyond the new end.
                if (note.DurationTick > 120)
                {
                    transaction.Result = note.SetDuration (new VSMRelTick (120));
                    if (!transaction.Result)
                    {
                        return;
                    }
                    transaction.Result = note.ClearOutsideDirectPitches();
                    if (!transaction.Result)
                    {
                        return;
                    }
                }
                // AI notes get the amplitude start, whole and end values; other notes only get
                // their velocity.
                if (note.IsAi)
                {
                    VSMAiNoteExpression aiNoteExpression = note.GetAiNoteExpression();
                    aiNoteExpression.AmplitudeStart = StaccatoInfo.GetAmplitudeStart (staccatoType);
                    aiNoteExpression.AmplitudeWhole = StaccatoInfo.GetAmplitudeWhole (staccatoType);
                    aiNoteExpression.AmplitudeEnd = StaccatoInfo.GetAmplitudeEnd (staccatoType);
                    transaction.Result = note.SetAiNoteExpression (aiNoteExpression);
                    if (!transaction.Result)
                    {
                        return;
                    }
                }
                else
                {
                    note.NoteVelocity = StaccatoInfo.GetVelocity (staccatoType);
                    transaction.Result = true;
                }
            }
        }
        /// <summary>
        /// Joins the selected notes of the active part into one, inside a selection notifier and
        /// transaction.
        /// </summary>
        public void JointNote()
        {
            if (this.VSMSequence is null || this.Sequence is null || this.ActivePart is null)
            {
                return;
            }
            NoteList? noteList = this.ActivePart.SelectedNotes;
            if (noteList is null || noteList.Count == 0)
            {
                return;
            }
            using var sn = new SelectionNotifier(this.Sequence);
            using var t = new Transaction (this.VSMSequence);
            t.Result = this.ActivePart.JoinNotes (noteList);
        }
        /// <summary>
        /// Applies a prepared normalization to one part: listed notes are removed first, then each
        /// tuple sets its note's length and clears direct pitch points beyond it. The first failure
        /// ends the method with Result false.
        /// </summary>
        public void NormalizeNote (WIVSMMidiPart? midiPart, List<WIVSMNote>? removingNotes, List<NormalizingNoteTuple>? durationChangingNotes)
        {
            if (this.VSMSequence is null || midiPart is null || removingNotes is null || durationChangingNotes is null)
            {
                return;
            }
            using var transaction = new Transaction (this.VSMSequence);
            foreach (WIVSMNote? note in removingNotes)
            {
                if (note is not null)
                {
                    transaction.Result = midiPart.RemoveNote (note);
                    if (!transaction.Result)
                    {
                        return;
                    }
                }
            }
            foreach (NormalizingNoteTuple noteDurTuple in durationChangingNotes)
            {
                (WIVSMNote? note, VSMRelTick dur) = noteDurTuple;
                if (note is not null)
                {
                    transaction.Result = note.SetDuration (dur);
                    if (!transaction.Result)
                    {
                        return;
                    }
                    transaction.Result = note.ClearOutsideDirectPitches();
                    if (!transaction.Result)
                    {
                        return;
                    }
                }
            }
        }
        /// <summary>
        /// Protection state of the selected notes in the active track: true when all are protected,
        /// false when all are unprotected, null when they are mixed.
        /// </summary>
        public bool? GetPhoneticSymbolProtectState()
        {
            bool? states = null;
            List<WIVSMMidiPart>? midiPartList = this.ActiveTrack?.MidiParts;
            if ((midiPartList is null) || (midiPartList.Count == 0))
            {
                // No parts gives false, while parts with no selected note give null, the same as a
                // mixed selection.
                return false;
            }
            for (var i = 0; i < midiPartList.Count; i++)
            {
                WIVSMMidiPart? midiPart = midiPartList[i];
                if (midiPart is null)
                {
                    continue;
                }
                for (ulong j = 0; j < midiPart.NumNotes; j++)
                {
                    WIVSMNote? note = midiPart.GetNote (j);
                    if (note is null || !note.IsSelected)
                    {
                        continue;
                    }
                    if (note.IsProtected)
                    {
                        // A protected note seen after unprotected ones makes the state mixed. The
                        // scan then stops.
                        if (!states.HasValue)
                        {
                            states = true;
                        }
                        else if (states.GetValueOrDefault (false))
                        {
                            continue;
                        }
                        else
                        {
                            // 選択ノートで保護状態が混在している
                            states = null;
                            return states;
                        }
                    }
                    else
                    {
                        if (!states.HasValue)
                        {
                            states = false;
                        }
                        else if (states.GetValueOrDefault (false))
                        {
                            // 選択ノートで保護状態が混在している
                            states = null;
                            return states;
                        }
                        else
                        {
                            continue;
                        }
                    }
                }
            }
            return states;
        }
        /// <summary>
        /// Flips phoneme protection of the selected notes: all protected becomes unprotected;
        /// otherwise, including mixed, everything is protected. Unprotected notes get their
        /// phonemes rebuilt from the lyric.
        /// </summary>
        public void ChangePhoneticSymbolProtect()
        {
            List<WIVSMMidiPart>? midiPartList = this.ActiveTrack?.MidiParts;
            if ((midiPartList is null) || (midiPartList.Count == 0))
            {
                return;
            }
            // The target is true unless every selected note is already protected.
            bool state = false;
            if (!this.GetPhoneticSymbolProtectState().GetValueOrDefault (false))
            {
                state = true;
            }
            using (var transaction = new Transaction (this.VSMSequence))
            {
                for (var i = 0; i < midiPartList.Count; i++)
                {
                    WIVSMMidiPart? midiPart = midiPartList[i];
                    if (midiPart is null)
                    {
                        continue;
                    }
                    for (ulong j = 0; j < midiPart.NumNotes; j++)
                    {
                        WIVSMNote? note = midiPart.GetNote (j);
                        if (note is null || !note.IsSelected)
                        {
                            continue;
                        }
                        if (note.IsProtected == state)
                        {
                            continue;
                        }
                        note.IsProtected = state;
                        if (!note.IsProtected)
                        {
                            string lyric = note.Lyric;
                            // For a chain note that is not a melisma, the lyric's last character
                            // is dropped before the phonemes are rebuilt; e.g. a five-character
                            // lyric keeps its first four.
                            if (!note.IsMelismaNote && note.IsChainNote)
                            {
                                lyric = note.Lyric[0..(note.Lyric.Length - 1)];
                            }
                            transaction.Result = note.SetLyricsAndResetPhonemes (lyric, note.LangID);
                            if (!transaction.Result)
                            {
                                return;
                            }
                        }
                    }
                }
                // Marked successful once every note was handled; an early return leaves Result as
                // the failing call set it and skips the view flag below.
                transaction.Result = true;
            }
            // Raised only after the transaction scope has ended.
            this.UpdateViewEvent?.Invoke (this, UpdateViewTypeFlag.PhoneticSymbolProtectChanged);
        }
        /// <summary>
        /// The languages the active part's voice bank can convert lyrics into: the list of an AI
        /// voice bank, or the one language of a standard voice bank (none when it has none).
        /// </summary>
        public List<G2PAManagerLangID> GetConvertibleLangIDs ()
        {
            if (this.ActivePart is not { } part)
            {
                return new List<G2PAManagerLangID>();
            }
            if (part.IsAi)
            {
                return string.IsNullOrEmpty (part.AiVoiceBankID) ? new List<G2PAManagerLangID>() : this.GetG2PALangIDs (part.AiVoiceBankID);
            }
            // A missing ID or unknown voice bank gives the (G2PAManagerLangID)(-1) marker, which
            // the next line turns into an empty list.
            G2PAManagerLangID langID = string.IsNullOrEmpty (part.VoiceBankID) ? (G2PAManagerLangID) (-1) : this.GetG2PALangID (part.VoiceBankID);
            return (int) langID < 0 ? new List<G2PAManagerLangID>() : new List<G2PAManagerLangID> { langID };
        }
        /// <summary>
        /// The notes a note job works on: the selected notes of the active part, or all of its
        /// notes when none is selected.
        /// </summary>
        public NoteList? GetTargetNotes ()
        {
            if (this.ActivePart is not { } part)
            {
                return null;
            }
            return part.HasSelectedNote ? part.SelectedNotes : part.Notes;
        }
        /// <summary>
        /// Converts the phonetic symbols of the target notes into the given language: each
        /// unlocked note keeps its lyric and gets its phonemes rebuilt in that language. Locked
        /// notes keep their phonemes.
        /// </summary>
        public void ConvertPhoneticSymbols (int langID)
        {
            // Does nothing without a sequence, for a negative langID, or when no target notes
            // exist.
            if (this.VSMSequence is null || langID < 0 || this.GetTargetNotes () is not { Count: > 0 } noteList)
            {
                return;
            }
            using var transaction = new Transaction (this.VSMSequence);
            transaction.Result = false;
            foreach (WIVSMNote note in noteList)
            {
                if (note.IsProtected)
                {
                    continue;
                }
                string lyric = note.Lyric;
                // Chain notes that are not melismas drop their lyric's last character before
                // conversion, as in ChangePhoneticSymbolProtect.
                if (!note.IsMelismaNote && note.IsChainNote)
                {
                    lyric = note.Lyric[0..(note.Lyric.Length - 1)];
                }
                transaction.Result = note.SetLyricsAndResetPhonemes (lyric, langID);
                if (!transaction.Result)
                {
                    return;
                }
            }
        }
        /// <summary>
        /// Row index counted up from the bottom of the given height, clamped to 0 through
        /// MaxKeyCount - 1; e.g. height 1280, y 1275 and 10 px rows give 0, and y 0 gives 127
        /// (clamped to the top row). The result is not offset by MinKeyNumber.
        /// </summary>
        public int GetNoteNumber (double height, double y)
        {
            return Math.Clamp((int) ((height - y) / this.OneKeyHeight), 0, MainViewModel.MaxKeyCount - 1);
        }
        /// <summary>
        /// True when the note's start x lies within the piano roll's visible span, edges included;
        /// the note's end is not checked.
        /// </summary>
        public bool IsInsideViewport (WIVSMNote? note)
        {
            if (this.PianorollViewer is not ZoomScrollViewer pianorollViewer || note is null)
            {
                return false;
            }
            double viewLeft = pianorollViewer.HorizontalOffset;
            double viewRight = viewLeft + pianorollViewer.ViewportWidth;
            double noteOffsetX = this.CalcTickToViewPosition (note.AbsPosTick);
            return viewLeft <= noteOffsetX && noteOffsetX <= viewRight;
        }
        /// <summary>
        /// Passes highlighting on to the piano roll header; nothing happens when it doesn't exist.
        /// </summary>
        public void KeyboardHighlight (int number)
        {
            this.PianorollHeaderView?.KeyboardHighlight (number);
        }
        public void ClearKeyboardHighlight()
        {
            this.PianorollHeaderView?.ClearKeyboardHighlight();
        }
        /// <summary>
        /// Tells whether a note placed at tick would fall inside a hyphenated word, using the note
        /// before and the note after that tick.
        /// </summary>
        private static NotePositionKind CheckNotePositionKind (WIVSMMidiPart? part, long tick)
        {
            // Exactly "-" is a melisma, any other lyric containing "-" is a non-final syllable,
            // and a lyric without "-" ends a word.
            static SyllableType checkSyllableType (string lyric)
            {
                if (lyric.Equals ("-", StringComparison.Ordinal))
                {
                    return SyllableType.Melisma;
                }
                else if (lyric.Contains ("-", StringComparison.InvariantCulture))
                {
                    return SyllableType.Syllable;
                }
                else
                {
                    return SyllableType.EndSyllable;
                }
            }
            // The part must not be null.
            List<WIVSMNote> notes = part!.Notes;
            if (notes.Count == 0)
            {
                return NotePositionKind.Normal;
            }
            WIVSMNote? currNote = null;
            WIVSMNote? nextNote = null;
            // currNote becomes the last note starting at or before the tick and nextNote the first
            // starting after it.
            foreach (WIVSMNote? note in notes)
            {
                if (tick < note.AbsPosTick.Value)
                {
                    nextNote = note;
                    break;
                }
                currNote = note;
            }
            // With no note before or no note after, the position is Normal.
            if (currNote is null)
            {
                return NotePositionKind.Normal;
            }
            if (nextNote is null)
            {
                return NotePositionKind.Normal;
            }
            NotePositionKind notePositionKind = NotePositionKind.Normal;
            switch (checkSyllableType (currNote.Lyric))
            {
                case SyllableType.Syllable:
                    notePositionKind = NotePositionKind.BeforeEndSyllable;
                    break;
                case SyllableType.EndSyllable:
                    notePositionKind = NotePositionKind.Normal;
                    break;
                // A melisma is traced back through earlier "-" notes to the lyric that started it;
                // e.g. "hel-", "-", then a tick after the "-" walks back to "hel-" and gives
                // BeforeEndSyllable. If only "-" notes precede, the result stays Normal.
                case SyllableType.Melisma:
                    bool isBreak = false;
                    currNote = currNote.Prev;
                    while (currNote is not null)
                    {
                        switch (checkSyllableType (currNote.Lyric))
                        {
                            case SyllableType.Syllable:
                                notePositionKind = NotePositionKind.BeforeEndSyllable;
                                isBreak = true;
                                break;
                            case SyllableType.EndSyllable:
                                notePositionKind = NotePositionKind.Normal;
                                isBreak = true;
                                break;
                            default:
                                break;
                        }
                        if (isBreak)
                        {
                            break;
                        }
                        currNote = currNote.Prev;
                    }
                    break;
                default:
                    break;
            }
            return notePositionKind;
        }

        /// <summary>
        /// Shows the splitter and gives the parameter area its saved height, or the default when
        /// the saved one is below the minimum, then raises OpenParameterView.
        /// </summary>
        public void OpenParameterView()
        {
            VerticalGridSplitter? gridSplitter = this.MusicalEditorDivision?.xSplitter;
            if (gridSplitter is null)
            {
                return;
            }
            // The splitter height is read from the application's style dictionary on each call.
            double splitterHeight = (double) new ResourceDictionary
            {
                Source = new Uri("/002_RalleriaVOCALOID/src/Styles.xaml", UriKind.RelativeOrAbsolute)
            }["xHorizontalGridSplitterHeight"];
            gridSplitter.Visibility = Visibility.Visible;
            gridSplitter.Height = splitterHeight;
            // E.g. a saved 60 is below 85 and gives 200; a saved 150 is used as is.
            if (UserSettings.Instance.ControlParameterAreaHeight < MinControlParameterAreaHeight.Value)
            {
                this.ControlParameterAreaHeight = MusicalEditorViewModel.DefaultControlParameterAreaHeight;
            }
            else
            {
                this.ControlParameterAreaHeight = new GridLength (UserSettings.Instance.ControlParameterAreaHeight);
            }
            this.UpdateViewEvent?.Invoke (this, UpdateViewTypeFlag.OpenParameterView);
        }
        /// <summary>
        /// Hides the splitter, shrinks the area to the scroll bar's height and records the folded
        /// state in user settings.
        /// </summary>
        public void CloseParameterView()
        {
            VerticalGridSplitter? gridSplitter = this.MusicalEditorDivision?.xSplitter;
            if (gridSplitter is null)
            {
                return;
            }
            gridSplitter.Visibility = Visibility.Hidden;
            gridSplitter.Height = 0.0;
            this.ControlParameterAreaHeight = MusicalEditorViewModel.CloseControlParameterAreaHeight;
            UserSettings.Instance.RegisterControlParameterAreaFolded (true);
        }
        /// <summary>
        /// Count of selected controllers of the shown lane across the active track's parts; 0 for
        /// Velocity, Mouth or an empty track.
        /// </summary>
        public int GetNumSelectedControlParameter()
        {
            List<WIVSMMidiPart>? midiPartList = this.ActiveTrack?.MidiParts;
            if ((midiPartList is null) || (midiPartList.Count == 0))
            {
                return 0;
            }
            VSMControllerType ctrlType = CtrlParamTypeToVSMControllerType (this.ControlParameterType);
            if (ctrlType == (VSMControllerType) (-1))
            {
                return 0;
            }
            int selNum = 0;
            for (var i = 0; i < midiPartList.Count; i++)
            {
                WIVSMMidiPart? midiPart = midiPartList[i];
                if (midiPart is not null)
                {
                    selNum += midiPart.NumSelectedControlParameter (ctrlType);
                }
            }
            return selNum;
        }
        /// <summary>
        /// First selected controller of the shown lane in the active part, as the part reports it;
        /// null for Velocity, Mouth or no active part.
        /// </summary>
        public WIVSMMidiController? GetHeadSelectedControlParameter()
        {
            if (this.ActivePart is null)
            {
                return null;
            }
            VSMControllerType ctrlType = CtrlParamTypeToVSMControllerType (this.ControlParameterType);
            if (ctrlType == (VSMControllerType) (-1))
            {
                return null;
            }
            return this.ActivePart.HeadSelectedControlParameter (ctrlType);
        }
        /// <summary>
        /// Removes controllers of the shown lane whose relative position lies in start through end,
        /// both ends included, walking from the last index down. Without isAllDelete, selected
        /// controllers in the range are kept.
        /// </summary>
        public bool RemoveControlParameter (WIVSMMidiPart? part, VSMRelTick start, VSMRelTick end, bool isAllDelete = false)
        {
            if (part is null)
            {
                return false;
            }
            VSMControllerType ctrlType = MusicalEditorViewModel.CtrlParamTypeToVSMControllerType (this.ControlParameterType);
            for (ulong i = part.GetNumController (ctrlType); 0 < i; i--)
            {
                WIVSMMidiController? ctrl = part.GetController (ctrlType, i - 1);
                if (ctrl is null)
                {
                    continue;
                }
                if ((start <= ctrl.RelPosTick) && (ctrl.RelPosTick <= end))
                {
                    if (isAllDelete)
                    {
                        if (!part.RemoveController (ctrl))
                        {
                            return false;
                        }
                    }
                    else
                    {
                        // 選択状態でないコントロールパラメータだけを削除対象にする
                        if ((!ctrl.Selected) && (!part.RemoveController (ctrl)))
                        {
                            return false;
                        }
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Linear scan of the standard voice banks for one with an ordinal-equal component ID,
        /// returning its native language, or the -1 marker when none matches or there is no
        /// database.
        /// </summary>
        public G2PAManagerLangID GetG2PALangID (string voiceBankID)
        {
            if (App.DatabaseManager is null)
            {
                return (G2PAManagerLangID) (-1);
            }
            G2PAManagerLangID langID = (G2PAManagerLangID) (-1);
            for (ulong i = 0; i < App.DatabaseManager.NumVoiceBanks; i++)
            {
                VoiceBank? voiceBank = App.DatabaseManager.GetVoiceBankByIndex (i, VDMVoiceBankType.Dse);
                if (voiceBank is not null && string.Equals (voiceBank.CompID, voiceBankID, StringComparison.Ordinal))
                {
                    langID = (G2PAManagerLangID) voiceBank.NativeLangID;
                    break;
                }
            }
            return langID;
        }
        /// <summary>
        /// All language IDs of the first AI voice bank that matches the ID and is available in
        /// sequences; empty when none matches.
        /// </summary>
        public List<G2PAManagerLangID> GetG2PALangIDs (string aiVoiceBankID)
        {
            if (App.DatabaseManager is null)
            {
                return new List<G2PAManagerLangID>();
            }
            var langIDs = new List<G2PAManagerLangID>();
            for (ulong i = 0; i < App.DatabaseManager.NumAiVoiceBanks; i++)
            {
                VoiceBank? aiVoiceBank = App.DatabaseManager.GetVoiceBankByIndex (i, VDMVoiceBankType.Dnn);
                if (aiVoiceBank is not null && aiVoiceBank.IsAvailableInSequence &&
                    string.Equals (aiVoiceBank.CompID, aiVoiceBankID, StringComparison.Ordinal))
                {
                    for (ulong j = 0; j < aiVoiceBank.LangIDSize; j++)
                    {
                        langIDs.Add ((G2PAManagerLangID) aiVoiceBank.LangIDByIndex (j));
                    }
                    break;
                }
            }
            return langIDs;
        }
        /// <summary>
        /// Applies an attack or release effect to every selected note of the active track. The
        /// first failure stops the loop and shows a general edit error; notes without the matching
        /// effect object are skipped.
        /// </summary>
        public void SetAttackReleaseEffect (AttackReleaseEffectIcon? icon, float factor)
        {
            if (icon is null || this.ActiveTrack is null)
            {
                return;
            }
            List<WIVSMNote> selectedNotes = this.ActiveTrack.SelectedNotes;
            if (selectedNotes.Count == 0)
            {
                return;
            }
            using (var transaction = new Transaction (this.VSMSequence))
            {
                for (var i = 0; i < selectedNotes.Count; i++)
                {
                    WIVSMNote? note = selectedNotes[i];
                    if (note is null)
                    {
                        continue;
                    }
                    // icon.IsAttack picks the attack or release object of the note.
                    WIVSMDvqm? dvqm = note.GetDvqm (icon.IsAttack);
                    if (dvqm is null)
                    {
                        continue;
                    }
                    transaction.Result = dvqm.SetDBID (icon.DBID);
                    if (!transaction.Result)
                    {
                        break;
                    }
                    transaction.Result = dvqm.SetNameID (icon.NameID);
                    if (!transaction.Result)
                    {
                        break;
                    }
                    transaction.Result = dvqm.SetTopFactor (factor);
                    if (!transaction.Result)
                    {
                        break;
                    }
                    // Speed is always set to 50, whatever the icon.
                    transaction.Result = dvqm.SetSpeed (50);
                    if (!transaction.Result)
                    {
                        break;
                    }
                    // For a release the note's vibrato is cleared, and when the icon has vibrato,
                    // depth and rate events of 64 are inserted at the note's start.
                    if (!icon.IsAttack)
                    {
                        transaction.Result = note.ClearVibrato();
                        if (!transaction.Result)
                        {
                            break;
                        }
                        if (icon.HasVibrato)
                        {
                            WIVSMVibratoEvent? newDepth = note.InsertVibratoEvent (
                                VSMRelTick.Zero,
                                VSMVibratoEventType.Depth,
                                64);
                            WIVSMVibratoEvent? newRate = note.InsertVibratoEvent (
                                VSMRelTick.Zero,
                                VSMVibratoEventType.Rate,
                                64);
                            if (newDepth is null || newRate is null)
                            {
                                transaction.Result = false;
                                break;
                            }
                        }
                    }
                    // Weight duration goes back to the note's default for its length and the
                    // weight to 0, 0.
                    transaction.Result = note.SetHmmWeightDuration (note.GetDefaultHmmWeightDuration (note.DurationTick));
                    if (!transaction.Result)
                    {
                        break;
                    }
                    transaction.Result = note.SetHmmWeight (0, 0);
                    if (!transaction.Result)
                    {
                        break;
                    }
                    // The effect object is protected afterwards; ResetAttackReleaseEffect lifts
                    // that protection.
                    note.GetDvqm (icon.IsAttack)?.SetProtect (true);
                }
                if (!transaction.Result)
                {
                    MessageBoxDeliverer.GeneralError (Resources.MsgBox_Edit_Note_Error);
                }
            }
        }
        /// <summary>
        /// Removes the attack or release effect from every selected note of the active track,
        /// showing an error on the first failure.
        /// </summary>
        public void ResetAttackReleaseEffect (bool isAttack)
        {
            List<WIVSMMidiPart>? midiPartList = this.ActiveTrack?.MidiParts;
            if (midiPartList is null || midiPartList.Count == 0)
            {
                return;
            }
            // Selected notes are collected from all parts of the track first.
            var selectedNotes = new NoteList();
            for (var i = 0; i < midiPartList.Count; i++)
            {
                WIVSMMidiPart? midiPart = midiPartList[i];
                if (midiPart is not null)
                {
                    selectedNotes.AddRange (midiPart.SelectedNotes);
                }
            }
            if (selectedNotes.Count == 0)
            {
                return;
            }
            using (var transaction = new Transaction (this.VSMSequence))
            {
                transaction.Result = false;
                for (var i = 0; i < selectedNotes.Count; i++)
                {
                    WIVSMNote? note = selectedNotes[i];
                    if (note is null)
                    {
                        continue;
                    }
                    WIVSMDvqm? dvqm = note.GetDvqm (isAttack);
                    if (dvqm is null)
                    {
                        continue;
                    }
                    // Protection is lifted before the reset.
                    dvqm.SetProtect (false);
                    transaction.Result = dvqm.Reset();
                    if (!transaction.Result)
                    {
                        break;
                    }
                    if (!isAttack)
                    {
                        transaction.Result = note.ClearVibrato();
                        if (!transaction.Result)
                        {
                            break;
                        }
                    }
                    // The weight goes back to its default only when the opposite side has no
                    // effect object left.
                    if (isAttack)
                    {
                        if (!note.HasDvqm (false))
                        {
                            transaction.Result = note.ResetHmmWeightDefault();
                            if (!transaction.Result)
                            {
                                break;
                            }
                        }
                    }
                    else
                    {
                        if (!note.HasDvqm (true))
                        {
                            transaction.Result = note.ResetHmmWeightDefault();
                            if (!transaction.Result)
                            {
                                break;
                            }
                        }
                    }
                }
                if (!transaction.Result)
                {
                    MessageBoxDeliverer.GeneralError (Resources.MsgBox_Edit_Note_Error);
                }
            }
        }
        /// <summary>
        /// Restores the grid saved before a temporary one; does nothing otherwise.
        /// </summary>
        public void ClearTemporaryQuantizeSettings()
        {
            if (this.IsTemporaryQuantize)
            {
                this.IsTemporaryQuantize = false;
                this.Quantize = this.PrevQuantizeType;
            }
        }
        /// <summary>
        /// True when the song position's x lies within the piano roll's visible span, edges
        /// included.
        /// </summary>
        public bool IsInsideSongPosition()
        {
            if (this.PianorollViewer is not ZoomScrollViewer pianorollViewer)
            {
                return false;
            }
            double viewLeft = pianorollViewer.HorizontalOffset;
            double viewRight = viewLeft + pianorollViewer.ViewportWidth;
            double pos = this.CalcTickToViewPosition (this.SongPosition);
            return viewLeft <= pos && pos <= viewRight;
        }
        /// <summary>
        /// Scrolls only when the song position is out of view, placing it ScrollPartLeftMargin px
        /// from the left edge.
        /// </summary>
        public void HorizontalScrollWithSongPosition()
        {
            if (this.IsInsideSongPosition())
            {
                return;
            }
            this.ScrollToHorizontalOffset (this.CalcTickToViewPosition (this.SongPosition) - ScrollPartLeftMargin);

        }
        /// <summary>
        /// Turns one model notification into view flags or list refreshes, dispatching on the type
        /// of the changed objects and the kind of change.
        /// </summary>
        private void OnUpdateObserverNotified (UpdateObserverNotifyEventArgs e)
        {
            Type objsType = e.ObjectsType;
            VSMNotifyType notifyType = e.NotifyType;
            if (objsType == typeof (WIVSMMidiTrack))
            {
                switch (notifyType)
                {
                    case VSMNotifyType.DidInsert:   // same as case VSMNotifyType.DidAdd:
                    case VSMNotifyType.DidRemove:   // same as case VSMNotifyType.DidDelete:
                        this.UpdateViewEvent?.Invoke (this, UpdateViewTypeFlag.TrackPosChanged, e);
                        break;
                    case VSMNotifyType.DidUpdateColor:
                        this.UpdateViewEvent?.Invoke (this, UpdateViewTypeFlag.TrackColorChanged, e);
                        break;
                    default:
                        break;
                }
            }
            else if (objsType == typeof (WIVSMAudioTrack))
            {
                switch (notifyType)
                {
                    case VSMNotifyType.DidInsert:
                    case VSMNotifyType.DidRemove:
                        this.UpdateViewEvent?.Invoke (this, UpdateViewTypeFlag.TrackPosChanged, e);
                        break;
                    default:
                        break;
                }
            }
            else if (objsType == typeof (WIVSMMidiPart))
            {
                // Every part notification passes the observer arguments on as ModelChanged before
                // the kind-specific work below.
                this.UpdateViewEvent?.Invoke (this, UpdateViewTypeFlag.ModelChanged, e);
                switch (notifyType)
                {
                    case VSMNotifyType.DidUpdatePos:            // 位置が変化
                        this.UpdatePartViews();
                        break;
                    case VSMNotifyType.DidUpdateSinger:         // 歌声ライブラリの変更
                        this.UpdatePartInfoVoiceBank();
                        break;
                    case VSMNotifyType.DidUpdateStylePresetID:  // スタイルプリセットIDの変更
                    case VSMNotifyType.DidUpdateStyleName:   // スタイル名称の変更
                        this.UpdatePartInfoStyle();
                        this.UpdatePartInfoRobotVoice();
                        this.UpdatePartInfoBreath();
                        this.UpdatePartInfoTake();
                        break;
                    default:
                        break;
                }
            }
            else if (objsType == typeof (WIVSMNote))
            {
                // Note changes count only for notes in the active track; without an active track
                // nothing is raised.
                WIVSMMidiTrack? track = this.ActiveTrack;
                if (track is null)
                {
                    return;
                }
                foreach (WIVSMNote note in e.Objects.OfType<WIVSMNote>())
                {
                    if (note.Parent is not WIVSMMidiPart midiPart)
                    {
                        continue;
                    }
                    // Notes whose part or track is missing or whose track isn't the active one are
                    // skipped.
                    if (midiPart.Parent is not WIVSMMidiTrack midiTrack || !track.Equals (midiTrack))
                    {
                        continue;
                    }
                    switch (notifyType)
                    {
                        // ★ 下記いずれかの事象が発生した場合
                        case VSMNotifyType.DidInsert:
                        case VSMNotifyType.DidRemove:
                        case VSMNotifyType.DidUpdatePos:
                        case VSMNotifyType.DidUpdateDuration:
                        case VSMNotifyType.DidUpdateNoteNumber:
                        case VSMNotifyType.DidUpdateNoteProtection:
                        case VSMNotifyType.DidUpdateLyric:
                        case VSMNotifyType.DidUpdatePhonemes:
                        case VSMNotifyType.DidUpdatePhonemePosition:
                        case VSMNotifyType.DidUpdateDirectPitch:
                        case VSMNotifyType.DidUpdateLangID:
                            this.UpdateViewEvent?.Invoke (this, UpdateViewTypeFlag.NoteChanged);
                            break;
                        case VSMNotifyType.DidUpdateNoteVelocity:   // ベロシティが変化
                            this.UpdateViewEvent?.Invoke (this, UpdateViewTypeFlag.NoteVelocityChanged);
                            break;
                        case VSMNotifyType.DidUpdateNoteExpression: // 歌唱エクスプレッションが変化
                            this.UpdateViewEvent?.Invoke (this, UpdateViewTypeFlag.NoteExpressionChanged);
                            break;
                        case VSMNotifyType.DidUpdateAiNoteExpression:   // AI歌唱エクスプレッションが変化
                            this.UpdateViewEvent?.Invoke (this, UpdateViewTypeFlag.AiNoteExpressionChanged);
                            break;
                        case VSMNotifyType.DidUpdateHmmWeightDuration:
                        case VSMNotifyType.DidUpdateHmmWeight:
                        case VSMNotifyType.DidUpdateVibratoType:
                        case VSMNotifyType.DidUpdateVibratoDuration:
                            this.UpdateViewEvent?.Invoke (this, UpdateViewTypeFlag.NoteAttackReleaseEffectChanged);
                            break;
                        default:
                            break;
                    }
                    // The loop stops after the first note of the active track, so one notification
                    // raises at most one flag.
                    break;
                }
            }
            else if (objsType == typeof (WIVSMMidiController))
            {
                switch (notifyType)
                {
                    case VSMNotifyType.DidInsert:
                    case VSMNotifyType.DidRemove:
                    case VSMNotifyType.DidUpdatePos:    // 位置が変化
                    case VSMNotifyType.DidUpdateValue:  // 値が変化
                        this.UpdateViewEvent?.Invoke (this, UpdateViewTypeFlag.ControlParameterChanged);
                        break;
                    default:
                        break;
                }
            }
            else if (objsType == typeof (WIVSMEffectValue))
            {
                // Only value updates of effects under the active part refresh lists; the list
                // refreshed follows the parent effect's type.
                if (notifyType == VSMNotifyType.DidUpdateValue)
                {
                    if (this.ActivePart is WIVSMMidiPart midiPart)
                    {
                        foreach (WIVSMEffectValue effectValue in e.Objects)
                        {
                            if (effectValue.Parent is WIVSMMidiEffect parentMidiEffect && parentMidiEffect.IsChildOfMidiPart ( midiPart ))
                            {
                                VSMMidiEffectType effectType = parentMidiEffect.MidiEffectType;
                                switch (effectType)
                                {
                                    case VSMMidiEffectType.RobotVoice:
                                        this.UpdatePartInfoRobotVoice();
                                        break;
                                    case VSMMidiEffectType.Breath:
                                        this.UpdatePartInfoBreath();
                                        break;
                                    case VSMMidiEffectType.Take:
                                        this.UpdatePartInfoTake();
                                        break;
                                    default:
                                        break;
                                }
                                // The style list is refreshed for every matching effect value,
                                // since a changed value can make the part's style dirty.
                                this.UpdatePartInfoStyle ();
                            }
                            else if (effectValue.Parent is WIVSMAudioEffect parentAudioEffect && parentAudioEffect.IsChildOfMidiPart (midiPart))
                            {
                                this.UpdatePartInfoStyle ();
                            }
                        }
                        // Raised once per notification whenever a part is active, even when none
                        // of the values belonged to it.
                        this.UpdateViewEvent?.Invoke (this, UpdateViewTypeFlag.AudioEffectValueChanged);
                    }
                }
            }
            else if (e.IsMidiEffectType)
            {
                // Effect bypass changes refresh the robot voice or breath list and the style list
                // for effects under the active part.
                if (notifyType == VSMNotifyType.DidUpdateEffectBypass)
                {
                    if (this.ActivePart is WIVSMMidiPart midiPart)
                    {
                        foreach (WIVSMMidiEffect midiEffect in e.Objects.OfType<WIVSMMidiEffect>())
                        {
                            if (midiEffect.IsChildOfMidiPart (midiPart))
                            {
                                switch (midiEffect.MidiEffectType)
                                {
                                    case VSMMidiEffectType.RobotVoice:
                                        this.UpdatePartInfoRobotVoice();
                                        break;
                                    case VSMMidiEffectType.Breath:
                                        this.UpdatePartInfoBreath();
                                        break;
                                    default:
                                        break;
                                }
                                this.UpdatePartInfoStyle ();
                            }
                        }
                    }
                }
            }
            else if (objsType == typeof (WIVSMAudioEffect))
            {
                // Audio effect insertions, moves and bypass changes under the active part refresh
                // the style list and raise a flag for each matching effect.
                switch (notifyType)
                {
                    case VSMNotifyType.DidInsert:
                    case VSMNotifyType.DidRemove:
                        {
                            if (this.ActivePart is WIVSMMidiPart midiPart)
                            {
                                foreach (WIVSMAudioEffect audioEffect in e.Objects.OfType<WIVSMAudioEffect>())
                                {
                                    if (audioEffect.IsChildOfMidiPart (midiPart))
                                    {
                                        this.UpdatePartInfoStyle ();
                                        this.UpdateViewEvent?.Invoke (this, UpdateViewTypeFlag.AudioEffectInsertionChanged);
                                    }
                                }
                            }
                        }
                        break;
                    case VSMNotifyType.DidUpdatePos:
                        {
                            if (this.ActivePart is WIVSMMidiPart midiPart)
                            {
                                foreach (WIVSMAudioEffect audioEffect in e.Objects.OfType<WIVSMAudioEffect>())
                                {
                                    if (audioEffect.IsChildOfMidiPart (midiPart))
                                    {
                                        this.UpdatePartInfoStyle ();
                                        this.UpdateViewEvent?.Invoke (this, UpdateViewTypeFlag.AudioEffectPositionChanged);
                                    }
                                }
                            }
                        }
                        break;
                    case VSMNotifyType.DidUpdateEffectBypass:
                        {
                            if (this.ActivePart is WIVSMMidiPart midiPart)
                            {
                                foreach (WIVSMAudioEffect audioEffect in e.Objects.OfType<WIVSMAudioEffect>())
                                {
                                    if (audioEffect.IsChildOfMidiPart (midiPart))
                                    {
                                        this.UpdatePartInfoStyle ();
                                        this.UpdateViewEvent?.Invoke (this, UpdateViewTypeFlag.AudioEffectBypassChanged);
                                    }
                                }
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
            else if (objsType == typeof (WIVSMDvqm))
            {
                // Changes of the effect object's fields share one redraw flag.
                switch (notifyType)
                {
                    case VSMNotifyType.DidUpdateDvqmDBID:           // DBIDが変更
                    case VSMNotifyType.DidUpdateDvqmNameID:         // NameIDが変更
                    case VSMNotifyType.DidUpdateDvqmTopFactor:      // TopFactorが変更
                    case VSMNotifyType.DidUpdateDvqmSpeed:          // Speedが変更
                        this.UpdateViewEvent?.Invoke (this, UpdateViewTypeFlag.DvqmAttackReleaseEffectChanged);
                        break;
                    default:
                        break;
                }
            }
            else if (objsType == typeof (WIVSMTempo))
            {
                this.UpdateViewEvent?.Invoke (this, UpdateViewTypeFlag.TempoSectionInfosChanged);
            }
            else if (objsType == typeof (WIVSMTimeSig))
            {
                this.UpdateViewEvent?.Invoke (this, UpdateViewTypeFlag.TimeSigSectionInfosChanged);
            }
            else if (objsType == typeof (WIVSMVibratoEvent))
            {
                this.UpdateViewEvent?.Invoke (this, UpdateViewTypeFlag.VibratoChanged);
            }
            else
            {
                // Any other object type is passed on as ModelChanged with the observer arguments.
                this.UpdateViewEvent?.Invoke (this, UpdateViewTypeFlag.ModelChanged, e);
            }
        }

        #region RendererObserver(Player)

        /// <summary>
        /// Forwards the start first, then drops any audio source left over for this part.
        /// </summary>
        private void OnRendererStarted (object? sender, RendererObserverStartEventArgs e)
        {
            this.RendererStarted?.Invoke (sender, e);
            if (this.audioSourceDictionary.ContainsKey (e.MidiPart))
            {
                this.audioSourceDictionary[e.MidiPart].Dispose();
                this.audioSourceDictionary.Remove (e.MidiPart);
            }
        }

        /// <summary>
        /// Each rendered block replaces the part's audio source, and the old one is disposed first.
        /// </summary>
        private void OnRendererBlockRendered (object? sender, RendererObserverBlockRenderingEventArgs e)
        {
            try
            {
                if (this.audioSourceDictionary.ContainsKey (e.MidiPart))
                {
                    this.audioSourceDictionary[e.MidiPart].Dispose();
                }
                // The new source is built from the block's audio buffers before
                // RendererBlockRendered is raised.
                this.audioSourceDictionary[e.MidiPart] = new VSMAudioSource (e.AudioBufferList);
                this.RendererBlockRendered?.Invoke (sender, e);
            }
            catch (OutOfMemoryException)
            {
                // If building the source runs out of memory, the entry is dropped; the old source
                // was already disposed, so none remains for this part.
                this.audioSourceDictionary.Remove (e.MidiPart);
            }
        }

        /// <summary>
        /// The in-progress source is disposed and dropped before RendererCompleted is raised, so
        /// later sample lookups fall back to the rendered wave cache.
        /// </summary>
        private void OnRendererCompleted (object? sender, RendererObserverCompleteEventArgs e)
        {
            if (this.audioSourceDictionary.ContainsKey (e.MidiPart))
            {
                this.audioSourceDictionary[e.MidiPart].Dispose();
                this.audioSourceDictionary.Remove (e.MidiPart);
            }
            this.RendererCompleted?.Invoke (sender, e);
        }

        /// <summary>
        /// Same cleanup as completion, followed by RendererCanceled.
        /// </summary>
        private void OnRendererCanceled (object? sender, RendererObserverCancelEventArgs e)
        {
            if (this.audioSourceDictionary.ContainsKey (e.MidiPart))
            {
                this.audioSourceDictionary[e.MidiPart].Dispose();
                this.audioSourceDictionary.Remove (e.MidiPart);
            }
            this.RendererCanceled?.Invoke (sender, e);
        }

        #endregion

        /// <summary>
        /// Pastes clipboard notes and breakpoints at the song position, keeping their spacing. The
        /// anchor is the clipboard's first note, or without notes the earliest first breakpoint of
        /// any type; each item lands at song position + (its tick - anchor). E.g. anchor 1920, a
        /// note at 2400 and song position 3840 put the note at 4320.
        /// </summary>
        public void PasteParameter()
        {
            if (this.Clipboard is null || this.VSMSequence is null || this.Sequence is null || this.MusicalEditor is null)
            {
                return;
            }
            bool isPastable = false;
            VSMAbsTick oldParamAtBegin = VSMAbsTick.Zero;
            WIVSMMidiPart? oldFirstMidiPart = null;
            if (0 < this.Clipboard.NumNote)
            {
                WIVSMNote? firstNote = this.Clipboard.GetNote (0);
                if (firstNote is null)
                {
                    return;
                }
                oldParamAtBegin = firstNote.AbsPosTick;
                oldFirstMidiPart = firstNote.Parent;
                isPastable = true;
            }
            else if (this.Clipboard.HasCopyMidiController())
            {
                // Breakpoint types are searched the same way, skipping the three Hmm types.
                foreach (VSMControllerType ctrlType in Enum.GetValues (typeof (VSMControllerType)))
                {
                    switch (ctrlType)
                    {
                        case VSMControllerType.DynamicsHmm:
                        case VSMControllerType.PitchBendHmm:
                        case VSMControllerType.WeightHmm:
                            continue;
                        default:
                            break;
                    }
                    if (0 < this.Clipboard.GetNumMidiPartController (ctrlType))
                    {
                        WIVSMMidiController? firstCtrl = this.Clipboard.GetMidiPartController (ctrlType, 0);
                        if (firstCtrl is null)
                        {
                            continue;
                        }
                        if (!isPastable)
                        {
                            oldParamAtBegin = firstCtrl.AbsPosTick;
                            oldFirstMidiPart = firstCtrl.Parent;
                            isPastable = true;
                        }
                        else
                        {
                            VSMAbsTick tick = firstCtrl.AbsPosTick;
                            // Only each type's first controller is compared, and the earliest of
                            // those becomes the anchor.
                            if (tick.Value < oldParamAtBegin)
                            {
                                oldParamAtBegin = firstCtrl.AbsPosTick;
                                oldFirstMidiPart = firstCtrl.Parent;
                            }
                        }
                    }
                }
            }
            if (!isPastable)
            {
                return;
            }
            using var selNotifier = new SelectionNotifier (this.Sequence);
            bool isNotePastable = 0 < this.Clipboard.NumNote;
            // A new part may be created only when notes are pasted; breakpoints alone need an
            // existing part.
            WIVSMMidiPart? newFirstMidiPart = this.DeterminePartForCreatingNote (this.SongPosition, isNotePastable);
            if (newFirstMidiPart is null)
            {
                return;
            }
            using var transaction = new Transaction (this.VSMSequence);
            VSMRelTick offsetParamTick = VSMRelTick.Zero;
            if (0 < this.Clipboard.NumNote)
            {
                // Pasted note ranges are gathered first so the part can be stretched once to cover
                // all of them.
                VSMAbsTick barBegin = newFirstMidiPart.AbsPosTick;
                VSMAbsTick barEnd = newFirstMidiPart.AbsEndTick;
                for (ulong i = 0; i < this.Clipboard.NumNote; i++)
                {
                    WIVSMNote? note = this.Clipboard.GetNote (i);
                    if (note is null)
                    {
                        continue;
                    }
                    VSMAbsTick noteTickBegin = this.SongPosition + (note.AbsPosTick - oldParamAtBegin);
                    if (noteTickBegin < barBegin)
                    {
                        barBegin = noteTickBegin;
                    }
                    VSMAbsTick noteTickEnd = this.SongPosition + (note.AbsEndTick - oldParamAtBegin);
                    if (barEnd < noteTickEnd)
                    {
                        barEnd = noteTickEnd;
                    }
                }
                VSMAbsTick oldAbsPosTickAtBegin = newFirstMidiPart.AbsPosTick;
                // The part is stretched in bar units to cover every pasted note; a failure ends
                // the paste with Result false.
                if (!newFirstMidiPart.AdjustDurationForRange (new VSMAbsTickRange (barBegin, barEnd),
                                                                  PartStretchType.Bar))
                {
                    transaction.Result = false;
                    return;
                }
                // How far the part's start moved left during the stretch.
                offsetParamTick = (oldAbsPosTickAtBegin - newFirstMidiPart.AbsPosTick);
                // Existing note selection in the track is cleared so only pasted notes end up
                // selected.
                this.Sequence.SelectAllNotesInActiveTrack (false);
                WIVSMNote? firstNode = null;
                WIVSMNote? lastNode = null;
                for (ulong i = 0; i < this.Clipboard.NumNote; i++)
                {
                    WIVSMNote? clipNote = this.Clipboard.GetNote (i);
                    if (clipNote is null)
                    {
                        continue;
                    }
                    VSMAbsTick tick = this.SongPosition + (clipNote.AbsPosTick - oldParamAtBegin);
                    // When pasting back into the part the items came from, that distance is added
                    // to keep them aligned with the anchor read before the stretch.
                    if (newFirstMidiPart.Equals (oldFirstMidiPart)
                        && newFirstMidiPart.Equals (clipNote.Parent))
                    {
                        tick += offsetParamTick;
                    }
                    // Positions passed to DuplicateNote are relative to the part's new start.
                    WIVSMNote? newNote = this.MusicalEditor.DuplicateNote (newFirstMidiPart,
                                                                           tick - newFirstMidiPart.AbsPosTick,
                                                                           clipNote);
                    if (newNote is null)
                    {
                        transaction.Result = false;
                        return;
                    }
                    this.Sequence.SelectNote (newNote, true);
                    if (firstNode is not null)
                    {
                        if (newNote.RelPosTick < firstNode.RelPosTick)
                        {
                            firstNode = newNote;
                        }
                    }
                    else
                    {
                        firstNode = newNote;
                    }
                    if (lastNode is not null && newNote is not null)
                    {
                        if (lastNode.RelPosTick <= newNote.RelPosTick)
                        {
                            lastNode = newNote;
                        }
                    }
                    else
                    {
                        lastNode = newNote;
                    }
                }
                // Phonemes are rebuilt from the first pasted note to the note after the last, so
                // lyric chains across the pasted stretch are recomputed.
                if (firstNode is null && 0 < newFirstMidiPart.Notes.Count)
                {
                    firstNode = newFirstMidiPart.Notes[0];
                }
                if (firstNode is not null)
                {
                    firstNode.ResetPhonemes (lastNode?.Next);
                }
            }
            if (this.Clipboard.HasCopyMidiController())
            {
                // Breakpoint selection in the track is cleared so only pasted breakpoints end up
                // selected.
                this.SelectAllControlParametersInActiveTrack (false);
                foreach (ControlParameterTypeEnum ctrlParam in Enum.GetValues (typeof (ControlParameterTypeEnum)))
                {
                    if ((ControlParameterTypeEnum.Velocity == ctrlParam) || (ControlParameterTypeEnum.Mouth == ctrlParam))
                    {
                        continue;
                    }
                    VSMControllerType ctrlType = CtrlParamTypeToVSMControllerType (ctrlParam);
                    List<WIVSMMidiController>? clipCtrlList = this.Clipboard.GetMidiPartControllers (ctrlType);
                    if (clipCtrlList.Count == 0)
                    {
                        continue;
                    }
                    // The pasted span of each type runs from its first to its last clipboard
                    // breakpoint, shifted like the notes.
                    VSMRelTick firstControllerTick
                        = this.SongPosition + (clipCtrlList[0].AbsPosTick - oldParamAtBegin) - newFirstMidiPart.AbsPosTick;
                    if (newFirstMidiPart.Equals (oldFirstMidiPart) && newFirstMidiPart.Equals (clipCtrlList[0].Parent))
                    {
                        firstControllerTick += offsetParamTick;
                    }
                    VSMRelTick lastControllerTick
                        = this.SongPosition + (clipCtrlList[^1].AbsPosTick - oldParamAtBegin) - newFirstMidiPart.AbsPosTick;
                    if (newFirstMidiPart.Equals (oldFirstMidiPart) && newFirstMidiPart.Equals (clipCtrlList[^1].Parent))
                    {
                        lastControllerTick += offsetParamTick;
                    }
                    // Existing breakpoints of the type inside that span, both ends included, are
                    // removed before the copies go in.
                    List<WIVSMMidiController> filter = newFirstMidiPart.GetControlParametersEnumerator (ctrlType).Where(controller =>
                                                                                               firstControllerTick <= controller.RelPosTick &&
                                                                                               controller.RelPosTick <= lastControllerTick)
                                                                                               .ToList();
                    foreach (WIVSMMidiController? eraseCtrl in filter)
                    {
                        if (!newFirstMidiPart.RemoveController (eraseCtrl))
                        {
                            transaction.Result = false;
                            return;
                        }
                    }
                    foreach (WIVSMMidiController? clipCtrl in clipCtrlList)
                    {
                        VSMRelTick tick = this.SongPosition + (clipCtrl.AbsPosTick - oldParamAtBegin) - newFirstMidiPart.AbsPosTick;
                        if (newFirstMidiPart.Equals (oldFirstMidiPart) && newFirstMidiPart.Equals (clipCtrl.Parent))
                        {
                            tick += offsetParamTick;
                        }
                        WIVSMMidiController? newCtrl = newFirstMidiPart.DuplicateController (tick, clipCtrl);
                        if (newCtrl is null)
                        {
                            transaction.Result = false;
                            return;
                        }
                        // Each copied breakpoint is selected.
                        newCtrl.Selected = true;
                    }
                }
            }
            // The part pasted into becomes active when it wasn't.
            if (!newFirstMidiPart.Equals (this.ActivePart))
            {
                this.ChangeActivePart (newFirstMidiPart);
            }
            this.UpdateViewEvent?.Invoke (this, UpdateViewTypeFlag.AllParameterSelectionChanged);
            this.PianorollView?.Focus();
        }
        /// <summary>
        /// Copies the chosen property from the clipboard onto the active part's selected notes
        /// inside a transaction.
        /// </summary>
        public void PasteNoteProperty (NoteProperty property)
        {
            if (this.Clipboard is null || this.VSMSequence is null || this.ActivePart is null)
            {
                return;
            }
            using var transaction = new Transaction (this.VSMSequence);
            transaction.Result = this.Clipboard.CopyNotePropertyTo (this.ActivePart.SelectedNotes, property);
        }
        /// <summary>
        /// Copies the selected notes and breakpoints of each part in the active track by the offset
        /// the main view model computes, moving the selection to the copies and scrolling to them
        /// in the active part.
        /// </summary>
        public void Duplicate()
        {
            if (this.VSMSequence is null || this.Sequence is null ||
                this.PianorollViewer is null || this.ActiveTrack?.MidiParts is not List<WIVSMMidiPart> midiPartList || this.MainVM is null)
            {
                return;
            }
            using var sn = new SelectionNotifier (this.Sequence);
            using var t = new Transaction (this.VSMSequence);
            // 複製するアクティブトラックのパート群のノートの複製操作
            for (var i = 0; i < midiPartList.Count; i++)
            {
                WIVSMMidiPart? midiPart = midiPartList[i];
                if (midiPart is null)
                {
                    continue;
                }
                List<WIVSMNote> selNotes = midiPart.SelectedNotes;
                if (selNotes.Count == 0)
                {
                    continue;
                }
                // 選択されたノート群のオフセットを計算する
                VSMAbsTick areaBeg = new (long.MaxValue);
                VSMAbsTick areaEnd = new (long.MinValue);
                // Span of the selected notes, from the earliest start to the latest end.
                foreach (WIVSMNote selNote in selNotes)
                {
                    areaBeg = VSMAbsTick.Min (areaBeg, selNote.AbsPosTick);
                    areaEnd = VSMAbsTick.Max (areaEnd, selNote.AbsEndTick);
                }
                // Offset of the copies, computed by the main view model from that span.
                VSMRelTick offset = this.MainVM.CalcDuplicateOffset (areaBeg, areaEnd);
                VSMAbsTick songEnd = this.VSMSequence.GetTickFromBar (General.MeasureCount);
                // A copy that would start at or after the end of the last bar stops the whole
                // method, including parts not yet handled.
                if (songEnd <= areaBeg + offset)
                {
                    return;
                }
                // ノートのオフセット複製を反映する
                VSMAbsTick selPosTick = (VSMAbsTick) long.MaxValue;
                VSMAbsTick selEndTick = (VSMAbsTick) long.MinValue;
                // Tracks the start of the earliest copy and the end of the latest one for
                // scrolling.
                for (var j = 0; j < selNotes.Count; j++)
                {
                    WIVSMNote? note = selNotes[j];
                    if (note is null || note.Parent is null)
                    {
                        continue;
                    }
                    // 複製先の範囲に合わせてパート長を調整する
                    VSMAbsTick targetOffsetAbsDur = note.AbsPosTick + offset.Value;
                    // The note's part is stretched in bar units to cover the copy before
                    // duplicating.
                    t.Result = note.Parent.AdjustDurationForRange (
                        new VSMAbsTickRange (targetOffsetAbsDur, targetOffsetAbsDur + note.DurationTick),
                        PartStretchType.Bar);
                    if (!t.Result)
                    {
                        return;
                    }
                    // 対象ノートを複製する
                    WIVSMNote? newMidiNote = midiPart.DuplicateNote (note.RelPosTick + offset.Value, note);
                    // The copy is created in the part being processed at the note's offset
                    // position.
                    if (newMidiNote is null)
                    {
                        t.Result = false;
                        return;
                    }
                    // 複製元ノートの選択を解除する
                    this.Sequence.SelectNote (note, false);
                    if (newMidiNote.AbsPosTick < selPosTick)
                    {
                        selPosTick = newMidiNote.AbsPosTick;
                    }
                    if (selEndTick < newMidiNote.AbsEndTick)
                    {
                        selEndTick = newMidiNote.AbsEndTick;
                    }
                }
                // Breakpoints of each lane with a selection anywhere in the track are copied, last
                // to first, by the same offset.
                foreach (ControlParameterTypeEnum paramType in Enum.GetValues (typeof (ControlParameterTypeEnum)))
                {
                    if (!this.HasSelectedBreakPoint ( paramType ))
                    {
                        continue;
                    }
                    List<WIVSMMidiController> breakPoints = this.GetSelectedMidiController (midiPart, paramType);
                    if (breakPoints.Count == 0)
                    {
                        continue;
                    }
                    for (var j = breakPoints.Count - 1; 0 <= j; j--)
                    {
                        WIVSMMidiController? breakPoint = breakPoints[j];
                        if (breakPoint is null)
                        {
                            continue;
                        }
                        WIVSMMidiController? controller = midiPart.DuplicateController (breakPoint.RelPosTick + offset.Value, breakPoint);
                        if (controller is null)
                        {
                            t.Result = false;
                            return;
                        }
                        // 複製前のブレイクポイントの選択を解除、複製されたブレイクポイントを選択中にする
                        breakPoint.Selected = false;
                        // The original breakpoint loses its selection and the copy takes it.
                        controller.Selected = true;
                    }
                }
                // ピアノロールビュー編集領域のスクロールを調整する
                if (midiPart.Equals (this.ActivePart))
                {
                    // Visible-range check for the copies, with the left bound pushed in by
                    // minDisplayWidthForDuplicateNote.
                    double winMin = this.CalcTickToViewPosition (selPosTick) + Design.UI.Note.minDisplayWidthForDuplicateNote;
                    double winMax = this.CalcTickToViewPosition (selEndTick);
                    if (winMin <= this.PianorollViewer.HorizontalOffset || this.PianorollViewer.HorizontalOffset + this.PianorollViewer.ViewportWidth <= winMax)
                    {
                        // Scroll so the copies' end meets the right edge, floored at 0, but never
                        // past the copies' start, and not beyond the last bar. E.g. viewport 800,
                        // copies at 1000 to 1600 give 800; copies at 1000 to 3000 give 2200,
                        // pulled back to the start.
                        double scrollX = winMax - this.PianorollViewer.ViewportWidth;
                        if (scrollX < 0.0)
                        {
                            scrollX = 0.0;
                        }
                        if (winMin <= scrollX)
                        {
                            scrollX = winMin;
                        }
                        double bar = this.CalcTickToViewPosition (songEnd);
                        if (bar < scrollX + this.PianorollViewer.ViewportWidth)
                        {
                            scrollX = bar - this.PianorollViewer.ViewportWidth;
                        }
                        this.PianorollViewer.ScrollToHorizontalOffset (scrollX);
                    }
                }
            }
        }
        /// <summary>
        /// Chooses what a part's score is drawn from, in order: an editing score list, the cached
        /// rendered score file, the combined rendering list, the part's holding list, or null.
        /// RawState marks which kind was returned.
        /// </summary>
        public IVSMScoreEnumerator? GetScoreEnumerator (WIVSMMidiPart? part)
        {
            if (part is null)
            {
                return null;
            }
            if (this.editingScoreListDictionary.ContainsKey (part))
            {
                VSMScoreList editingScoreList = this.editingScoreListDictionary[part];
                editingScoreList.RawState = (int) RawState.EditingScoreList;
                return editingScoreList;
            }
            // A valid rendered score is trusted even when the cache has no file for it, in which
            // case null is returned.
            if (part.HasValidRenderedScore)
            {
                VSMScoreFile? scoreFile = this.scoreCache.GetScoreFile (part);
                if (scoreFile is not null)
                {
                    scoreFile.RawState = (int) RawState.DefinitiveScoreFile;
                }
                return scoreFile;
            }
            // The combined list is returned without setting RawState.
            VSMCombinedScore? combinedScore = ScoreCache.GetCombinedRenderingScoreList (part);
            if (combinedScore is not null)
            {
                return combinedScore;
            }
            VSMScoreList? interimScore = part.HoldingScoreList;
            if (interimScore is not null)
            {
                interimScore.RawState = (int) RawState.InterimScore;
                return interimScore;
            }
            return null;
        }
        /// <summary>
        /// Rendered wave cache when the part's wave is valid, else the audio source built from
        /// rendered blocks, else null.
        /// </summary>
        public IVSMSampleEnumerator? GetSampleEnumerator (WIVSMMidiPart? part)
        {
            if (part is null)
            {
                return null;
            }
            if (part.HasValidRenderedWave)
            {
                return this.renderedWaveCacheManager.GetSampleEnumerator (part);
            }
            if (this.audioSourceDictionary.ContainsKey (part))
            {
                return this.audioSourceDictionary[part];
            }
            return null;
        }
        // Footer
        public void UpdatePartViews()
        {
            // Rebuilds every part info list and its combo box for the current active part.
            this.UpdatePartInfoVoiceBank();
            this.UpdatePartInfoStyle();
            this.UpdatePartInfoRobotVoice();
            this.UpdatePartInfoBreath();
            this.UpdatePartInfoTake();
        }
        /// <summary>
        /// Refills the voice bank list, then has the division update its combo box.
        /// </summary>
        private void UpdatePartInfoVoiceBank()
        {
            this.UpdatePartInfoVoiceBankList();
            this.MusicalEditorDivision?.UpdateVoiceBankComboBox();
        }
        /// <summary>
        /// With no active part the style list is emptied and the combo box disabled.
        /// </summary>
        public void UpdatePartInfoStyle()
        {
            bool isEnabled = this.ActivePart is not null;
            this.UpdatePartInfoStyleList (isEnabled);
            this.MusicalEditorDivision?.UpdateStyleComboBox (isEnabled);
        }
        /// <summary>
        /// Voice banks offered for the active part: AI banks available in sequences for AI tracks,
        /// every standard bank otherwise, sorted by name without regard to case.
        /// </summary>
        private void UpdatePartInfoVoiceBankList()
        {
            this.PartInfoVoiceBanks.Clear();
            DatabaseManager? dbManager = App.DatabaseManager;
            WIVSMMidiPart? midiPart = this.ActivePart;
            WIVSMMidiTrack? midiTrack = midiPart?.Parent;
            if (dbManager is null || midiPart is null || midiTrack is null)
            {
                return;
            }
            List<VoiceBank> availableVoiceBanks = new ();
            if (midiTrack.Type == VSMTrackType.MidiAi)
            {
                for (ulong i = 0; i < dbManager.NumAiVoiceBanks; i++)
                {
                    VoiceBank? aiVoiceBank = dbManager.GetVoiceBankByIndex (i, VDMVoiceBankType.Dnn);
                    if (aiVoiceBank is not null && aiVoiceBank.IsAvailableInSequence)
                    {
                        availableVoiceBanks.Add (aiVoiceBank);
                    }
                }
            }
            else
            {
                for (ulong i = 0; i < dbManager.NumVoiceBanks; i++)
                {
                    VoiceBank? voiceBank = dbManager.GetVoiceBankByIndex (i, VDMVoiceBankType.Dse);
                    if (voiceBank is not null)
                    {
                        availableVoiceBanks.Add (voiceBank);
                    }
                }
            }
            // Sorted before adding so the collection fills in display order.
            availableVoiceBanks.Sort ((x, y) => String.Compare (x.Name, y.Name, StringComparison.OrdinalIgnoreCase));
            foreach (VoiceBank? voiceBank in availableVoiceBanks)
            {
                this.PartInfoVoiceBanks.Add (voiceBank);
            }
        }
        /// <summary>
        /// Style objects behind the current combo items, in the same order minus the separator;
        /// GetStyleFromItem and GetStyleFromId search it.
        /// </summary>
        private readonly List<VSStyle.Style> partInfoVSStyles = new ();
        /// <summary>
        /// Rebuilds the style combo items with the no-effect style first, then a separator, then
        /// the sorted styles. A modified current style appears as an extra dirty entry right after
        /// it, and a preset missing from the manager appears as a dangling dirty entry; either
        /// becomes the selected item.
        /// </summary>
        private void UpdatePartInfoStyleList (bool isEnabled)
        {
            this.partInfoVSStyles.Clear();
            this.PartInfoStyles.Clear();
            VSStyle.Style? targetStyle = null;
            StyleComboBoxItem? selectedStyle = null;
            if (isEnabled)
            {
                StyleManager? styleManager = App.StyleManager;
                WIVSMMidiPart? midiPart = this.ActivePart;
                if (styleManager is not null && midiPart is not null)
                {
                    var styleList = styleManager.AllStyles;
                    // An empty style list or a failed reordering returns before the combo
                    // selection is updated.
                    if (styleList.Count == 0)
                    {
                        return;
                    }
                    styleList = StyleManager.SortStyle (styleList, true);
                    try
                    {
                        // 「なし」をリストの先頭に持ってくる
                        VSStyle.Style? noneStyle = styleList.FirstOrDefault (style => style.Id == Design.Style.NoEffectID);
                        // The no-effect style is moved to the front when found.
                        if (noneStyle is not null && styleList.Remove (noneStyle))
                        {
                            styleList.Insert (0, noneStyle);
                        }
                    }
                    catch (Exception ex) when (ex is ArgumentNullException || ex is ArgumentOutOfRangeException)
                    {
                        // スタイル一覧を正しく並べ替えられない場合は、スタイルをコンボボックスに適用しない
                        return;
                    }
                    var currentStyle = styleList.FirstOrDefault (style => style.Id == midiPart.StylePresetID);
                    if (currentStyle is not null)
                    {
                        if (midiPart.IsDirtyStyle())
                        {
                            // The dirty copy's name is the current style's name plus the dirty
                            // suffix.
                            DirtyStyle modStyle = new (currentStyle) { Name = currentStyle.Name + Design.UI.Style.dirtyStyleNameSuffix };
                            // The current style was found, so its index is at least 0 and the
                            // insertion point at least 1.
                            int dirtyStyleInsertionPosition = styleList.FindIndex (x => x.Id == currentStyle.Id) + 1;
                            if (0 <= dirtyStyleInsertionPosition && dirtyStyleInsertionPosition < styleList.Count)
                            {
                                // 現在のスタイル直後の位置に、現在値で修正済みのダーティスタイルを挿入する
                                styleList.Insert (dirtyStyleInsertionPosition, modStyle);
                            }
                            else if (dirtyStyleInsertionPosition == styleList.Count)
                            {
                                // 現在のスタイルがスタイル管理リスト末尾に届いている場合は、
                                // スタイルを追加して並びを組み立てる処理をシンプルにする
                                styleList.Add (modStyle);
                            }
                            else
                            {
                                // ありえない
                                styleList.Add (modStyle);
                                styleList = StyleManager.SortStyle (styleList, true);
                            }
                            targetStyle = modStyle;
                        }
                        else
                        {
                            VSStyle.Style? existingStyle = styleList.FirstOrDefault (style => style.Id == midiPart.StylePresetID);
                            if (existingStyle is not null)
                            {
                                targetStyle = existingStyle;
                            }
                        }
                    }
                    else
                    {
                        // A preset ID unknown to the manager yields a dirty entry named after the
                        // part's style, sorted into the list.
                        DirtyStyle danglingStyle = new (midiPart.StyleName + Design.UI.Style.dirtyStyleNameSuffix);
                        styleList.Add (danglingStyle);
                        styleList = StyleManager.SortStyle (styleList, true);
                        targetStyle = danglingStyle;
                    }
                    foreach (VSStyle.Style style in styleList)
                    {
                        this.partInfoVSStyles.Add (style);
                        var styleComboItem = new StyleComboBoxItem()
                        {
                            Id = style.Id,
                            Name = style is DirtyStyle dirtyStyle ? dirtyStyle.Name : style.Name,
                            IsDirty = style is DirtyStyle
                        };
                        this.PartInfoStyles.Add (styleComboItem);
                        // Only a clean no-effect item is followed by a separator.
                        if ((styleComboItem.Id == Design.Style.NoEffectID) && !styleComboItem.IsDirty)
                        {
                            var separator = StyleComboBoxItem.CreateSeparator();
                            this.PartInfoStyles.Add (separator);
                        }
                        // Matched by reference, so the dirty copy is selected rather than the
                        // style it was made from.
                        if (ReferenceEquals (style, targetStyle))
                        {
                            selectedStyle = styleComboItem;
                        }
                    }
                }
            }
            // Also called when no style is selected, clearing the combo's selection.
            this.MusicalEditorDivision?.UpdateStyleComboBoxSelectedItem (selectedStyle);
        }
        /// <summary>
        /// First style whose ID equals the item's; null for a null item or no match.
        /// </summary>
        public VSStyle.Style? GetStyleFromItem (StyleComboBoxItem? item)
        {
            if (item is null)
            {
                return null;
            }
            foreach (VSStyle.Style style in this.partInfoVSStyles)
            {
                if (style.Id == item.Id)
                {
                    return style;
                }
            }
            return null;
        }
        /// <summary>
        /// First combo item with the ID; null for a null or empty ID.
        /// </summary>
        public StyleComboBoxItem? GetStyleComboBoxItemFromId (string? id)
        {
            if (string.IsNullOrEmpty (id))
            {
                return null;
            }
            foreach (StyleComboBoxItem item in this.PartInfoStyles)
            {
                if (item.Id == id)
                {
                    return item;
                }
            }
            return null;
        }
        public VSStyle.Style? GetStyleFromId (string? id)
        {
            if (string.IsNullOrEmpty (id))
            {
                return null;
            }
            return this.partInfoVSStyles.FirstOrDefault (style => style.Id == id);
        }
        private void UpdatePartInfoRobotVoice()
        {
            this.UpdatePartInfoRobotVoiceList();
            this.MusicalEditorDivision?.UpdateRobotVoiceComboBox();
        }
        /// <summary>
        /// One combo item per robot voice mode, only while a part is active.
        /// </summary>
        private void UpdatePartInfoRobotVoiceList()
        {
            this.PartInfoRobotVoices.Clear();
            if (this.ActivePart is not null)
            {
                foreach (VSMRobotVoiceMode mode in Enum.GetValues (typeof (VSMRobotVoiceMode)))
                {
                    this.PartInfoRobotVoices.Add (new RobotVoiceComboBoxItem() { Mode = mode });
                }
            }
        }
        private void UpdatePartInfoBreath()
        {
            this.UpdatePartInfoBreathList();
            this.MusicalEditorDivision?.UpdateBreathComboBox();
        }
        /// <summary>
        /// Breath items are copied from the active part.
        /// </summary>
        private void UpdatePartInfoBreathList()
        {
            this.PartInfoBreaths.Clear();
            if (this.ActivePart is WIVSMMidiPart activePart)
            {
                foreach (BreathComboBoxItem item in activePart.AvailableBreathItems)
                {
                    this.PartInfoBreaths.Add (item);
                }
            }
        }
        /// <summary>
        /// Take lists are refreshed only for AI tracks; for other tracks the list keeps its last
        /// content.
        /// </summary>
        private void UpdatePartInfoTake()
        {
            if (this.ActiveTrack?.Type != VSMTrackType.MidiAi)
            {
                return;
            }
            this.UpdatePartInfoTakeList();
            this.MusicalEditorDivision?.UpdateTakeComboBox();
        }
        private void UpdatePartInfoTakeList()
        {
            this.PartInfoTakes.Clear();
            if (this.ActivePart is WIVSMMidiPart activePart)
            {
                WIVSMTakeEffect? takeEffect = activePart.EffectManager?.TakeEffect;
                if (takeEffect is not null)
                {
                    // One item per lane from the lower bound through the upper bound, both
                    // included.
                    for (int i = takeEffect.LaneSetting.LowerBoundValue; i <= takeEffect.LaneSetting.UpperBoundValue; ++i)
                    {
                        this.PartInfoTakes.Add (new TakeComboBoxItem() { Lane = i });
                    }
                }
            }
        }
        /// <summary>
        /// Cleared first, so any track other than a standard Midi track or a part without a voice
        /// bank leaves the name empty.
        /// </summary>
        public void UpdateXSynthPrimaryVoiceName()
        {
            this.XSynthPrimaryVoiceName = string.Empty;
            if (this.ActiveTrack?.Type == VSMTrackType.Midi && this.ActivePart is WIVSMMidiPart activePart &&
                activePart.VoiceBank()?.Name is string voiceBankName)
            {
                this.XSynthPrimaryVoiceName = $" {voiceBankName} ";
            }
        }
        public void UpdateXSynthSecondaryVoiceName()
        {
            this.XSynthSecondaryVoiceName = string.Empty;
            if (this.ActiveTrack?.Type == VSMTrackType.Midi && this.ActivePart is WIVSMMidiPart activePart &&
                activePart.SecondaryVoiceBank()?.Name is string voiceBankName)
            {
                this.XSynthSecondaryVoiceName = $" {voiceBankName} ";
            }
        }
        /// <summary>
        /// The list is rebuilt only for standard Midi tracks with a primary voice bank; otherwise
        /// it stays empty.
        /// </summary>
        public void UpdateXSynthesizableVoiceBanks()
        {
            this.XSynthesizableVoiceBanks.Clear();
            if (this.ActiveTrack?.Type == VSMTrackType.Midi && this.ActivePart is WIVSMMidiPart activePart &&
                App.DatabaseManager is {} dbManager && activePart.VoiceBank() is {} primaryVoiceBank)
            {
                List<VoiceBank>? xSynthesizableVoiceBanks = dbManager.GetXSynthesizableVoiceBanks (primaryVoiceBank);
                if (xSynthesizableVoiceBanks.Count > 0)
                {
                    // A " --- " entry with an empty ID comes first whenever at least one bank is
                    // combinable.
                    this.XSynthesizableVoiceBanks.Add (new KeyValuePair<string, string> (" --- ", string.Empty));
                    foreach (VoiceBank? xSynthVoiceBank in xSynthesizableVoiceBanks)
                    {
                        string voiceName = $" {xSynthVoiceBank.Name} ";
                        this.XSynthesizableVoiceBanks.Add (new KeyValuePair<string, string> (voiceName, xSynthVoiceBank.CompID));
                    }
                }
            }
        }
        /// <summary>
        /// Switching to the mode already active is skipped; the methods below do the same for their
        /// modes.
        /// </summary>
        public void SetPencilMode()
        {
            if (this.EditorMode.Mode == EditModeME.Pencil)
            {
                return;
            }
            this.EditorMode.ChangeMode (EditModeME.Pencil);
        }
        public void SetLineMode()
        {
            if (this.EditorMode.Mode == EditModeME.Line)
            {
                return;
            }
            this.EditorMode.ChangeMode (EditModeME.Line);
        }
        public void SetPitchMode()
        {
            if (this.EditorMode.Mode == EditModeME.Pitch)
            {
                return;
            }
            this.EditorMode.ChangeMode (EditModeME.Pitch);
        }
        public void SetPitchPencilMode()
        {
            if (this.EditorMode.Mode == EditModeME.PitchPencil)
            {
                return;
            }
            this.EditorMode.ChangeMode (EditModeME.PitchPencil);
        }
        public void SetPitchEraserMode()
        {
            if (this.EditorMode.Mode == EditModeME.PitchEraser)
            {
                return;
            }
            this.EditorMode.ChangeMode (EditModeME.PitchEraser);
        }
        /// <summary>
        /// State of a note drag: the press point, the latest pointer point and the dragged note.
        /// </summary>
        private class MoveNoteParameter
        {
            public Point StartPoint { set; get; }
            
            public Point CurrentPoint { set; get; }
            
            public WIVSMNote? TargetNote { set; get; }
        }
        /// <summary>
        /// Non-null only between BeginMoveNote and EndMoveNote.
        /// </summary>
        private MoveNoteParameter? moveNoteParameter = null;
        /// <summary>
        /// Starts a drag with both points at the press position and prepares the drag previews.
        /// </summary>
        public void BeginMoveNote (Point pt, WIVSMNote mouseDownNote)
        {
            this.moveNoteParameter = new MoveNoteParameter()
            {
                StartPoint = pt,
                CurrentPoint = pt,
                TargetNote = mouseDownNote
            };
            this.PrepareNoteAndControlParameterDrag (mouseDownNote);
        }
        /// <summary>
        /// Records the new pointer position and refreshes the previews; ignored when no drag is
        /// active.
        /// </summary>
        public void UpdateMoveNote (Point pt)
        {
            if (this.moveNoteParameter is not null)
            {
                this.moveNoteParameter.CurrentPoint = pt;
                this.UpdateMoveNote();
            }
        }
        /// <summary>
        /// Recomputes the previews from the stored points, so offsets are always measured from the
        /// press point rather than step by step.
        /// </summary>
        public void UpdateMoveNote()
        {
            if (this.moveNoteParameter is { TargetNote: WIVSMNote targetNote })
            {
                this.UpdateDragNominee (this.moveNoteParameter.CurrentPoint, this.moveNoteParameter.StartPoint, targetNote);
            }
        }
        /// <summary>
        /// Ends the drag; later updates are ignored.
        /// </summary>
        public void EndMoveNote()
        {
            this.moveNoteParameter = null;
        }
        /// <summary>
        /// Prepares drag previews in the piano roll and the parameter view; does nothing unless
        /// both views exist.
        /// </summary>
        public void PrepareNoteAndControlParameterDrag (WIVSMNote mouseDownNote)
        {
            if (this.PianorollView is not PianorollView pianorollView ||
                this.ParameterView is not ParameterView parameterView)
            {
                return;
            }
            pianorollView.PrepareNoteDrag (mouseDownNote);
            pianorollView.CreateDragNominee();
            parameterView.CreateDragNomineeWithNote();
        }
        /// <summary>
        /// Converts the pointer movement into a tick and note-number offset and applies it to both
        /// previews; the parameter view gets only the tick offset.
        /// </summary>
        public void UpdateDragNominee (Point pt, Point ptStart, WIVSMNote targetNote)
        {
            if (this.PianorollView is not PianorollView pianorollView ||
                this.ParameterView is not ParameterView parameterView)
            {
                return;
            }
            pianorollView.CalcNotePositionOffset (this, pt, ptStart, targetNote, out VSMRelTick dTick, out int dNoteNumber);
            pianorollView.UpdateDragNominee (targetNote, dTick, dNoteNumber);
            parameterView.UpdateDragNomineeWithNote (dTick);
        }
        #region RenderedCache
        /// <summary>
        /// Registers the part's editing score list so GetScoreEnumerator prefers it; a later call
        /// for the same part replaces the entry.
        /// </summary>
        public void AppendEditingScoreList (WIVSMMidiPart? part)
        {
            if (part is null || part.EditingScoreList is null)
            {
                return;
            }
            this.editingScoreListDictionary[part] = part.EditingScoreList;
        }
        /// <summary>
        /// Disposes every registered score list and empties the dictionary.
        /// </summary>
        public void ClearEditingScoreList()
        {
            foreach (VSMScoreList editingScoreList in this.editingScoreListDictionary.Values)
            {
                editingScoreList?.Dispose();
            }
            this.editingScoreListDictionary.Clear();
        }
        #endregion

        #region AudioSource
        /// <summary>
        /// Disposes every in-progress audio source and empties the dictionary.
        /// </summary>
        private void ClearAudioSource()
        {
            foreach (VSMAudioSource? audioSource in this.audioSourceDictionary.Values)
            {
                audioSource?.Dispose();
            }
            this.audioSourceDictionary.Clear();
        }
        #endregion

        #region PhonemeGuideSound
        /// <summary>
        /// Plays the part's guide sound only when guide sound is enabled.
        /// </summary>
        public void PlaybackGuideSound (WIVSMMidiPart? part, int noteNumber, string phonemes, int langID)
        {
            if (part is null)
            {
                return;
            }
            if (!this.IsPlaybackGuideSoundEnabled)
            {
                return;
            }
            part.PlaybackGuideSound (noteNumber, phonemes, langID);
        }
        #endregion
        /// <summary>
        /// Value of the shown lane over startTick through endTick: the lane default, replaced by
        /// the controller the first lookup finds at startTick, then by each controller the second
        /// lookup yields while at or before endTick. The last one reached wins; null only for a
        /// null part.
        /// </summary>
        public int? GetControllerValueForV2Compatibility (WIVSMMidiPart? part, VSMRelTick startTick, VSMRelTick endTick)
        {
            if (part is null)
            {
                return null;
            }
            VSMControllerType type = MusicalEditorViewModel.CtrlParamTypeToVSMControllerType (this.ControlParameterType);
            int value = MusicalEditorViewModel.GetDefaultControllerValue (this.ControlParameterType);
            WIVSMMidiController? controllerAtStart = part.GetController (type, startTick, false, false);
            if (controllerAtStart is not null)
            {
                value = controllerAtStart.Value;
            }
            WIVSMMidiController? controllerInRange = part.GetController (type, startTick, true, true);
            // Follows Next from the second lookup's result until a controller lies past endTick.
            while (controllerInRange is not null && controllerInRange.RelPosTick <= endTick)
            {
                value = controllerInRange.Value;
                controllerInRange = controllerInRange.Next;
            }
            return value;
        }
    }
}
