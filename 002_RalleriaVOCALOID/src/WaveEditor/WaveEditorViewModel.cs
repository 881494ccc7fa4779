/*
 * Holds the wave editor's view state: horizontal zoom, scroll position, conversion between pixels
 * and ticks, and the list of AI voice banks offered for voice change. A change to the zoom slider
 * recomputes a magnitude and the beat, measure and song widths. ViewCanvasHorizontalZoom keeps the
 * ratio between that magnitude and the one last drawn, so the canvas can be stretched before it is
 * redrawn. Model changes arrive from the main view model through UpdateViewModelChanged and from
 * the sequence's update observer through OnUpdateObserverNotified; both become UpdateViewEvent
 * flags for the views and UpdateAudioEffect calls for the effect panel. The window, viewers,
 * sequence and active part are looked up through static properties on every access, so any of them
 * can be null.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Numerics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using Ralleria.VOCALOID.Design;
using Ralleria.VOCALOID.Media;
using Ralleria.VOCALOID.Properties;
using Ralleria.VOCALOID.TrackEditor;
using Ralleria.VOCALOID.VDM;
using Ralleria.VOCALOID.VSM;
using static Ralleria.VOCALOID.MathHelper;

namespace Ralleria.VOCALOID.WaveEditor
{
    /// <summary>
    /// Implements IQuarterViewPositionConverter through GetQuarterFromViewPosition; the pixel
    /// helpers depend on BeatWidth and WholeNoteWidth, which stay zero until the zoom slider
    /// callback has run.
    /// </summary>
    public class WaveEditorViewModel : EditorViewModelBase, IQuarterViewPositionConverter
    {
        /// <summary>
        /// Adds this type as an owner of the track editor's song end property; SongEndTick reads it
        /// here.
        /// </summary>
        private static readonly DependencyProperty SongEndProperty = TrackEditorViewModel.SongEndProperty.AddOwner(typeof(WaveEditorViewModel));
        /// <summary>
        /// Written only by the zoom slider callback, as measure width times the design's measure
        /// count.
        /// </summary>
        private static readonly DependencyProperty SongWidthProperty = DependencyProperty.Register(
            "SongWidth", typeof(double), typeof(WaveEditorViewModel));

        /// <summary>
        /// Every handler in this class reports through this event, so subscribers receive playhead,
        /// selection, tempo, track and part changes as UpdateViewTypeFlag values.
        /// </summary>
        public event UpdateViewCallback UpdateViewEvent;
        /// <summary>
        /// Called with an update kind and an argument that steers the audio effect panel, such as
        /// the single selected part's effect manager, or null to clear the target.
        /// </summary>
        public AudioEffect.UpdateAudioEffectCallback UpdateAudioEffect { get; set; }
        /// <summary>
        /// Set from the main view model in ConnectUpdateViewModel.
        /// </summary>
        public UpdateViewModelCallback UpdateViewModel { get; set; }

        //------------------------------
        // Zoom 関連
        //------------------------------
        public double SliderHorizontalZoom
        {
            get => (double)GetValue(SliderHorizontalZoomProperty);
            set => SetValue(SliderHorizontalZoomProperty, value);
        }
        public static readonly DependencyProperty SliderHorizontalZoomProperty =
            DependencyProperty.Register("SliderHorizontalZoom", typeof(double), typeof(WaveEditorViewModel), new PropertyMetadata(0.0,
                (d, e) =>
                {
                    WaveEditorViewModel vm = d as WaveEditorViewModel;
                    if (vm == null) return;

                    var container = WaveViewer;
                    if (container != null)
                    {
                        // The zoom anchor is filled only while it is null, and only when the
                        // playhead's x lies inside the visible range, edges included; once set, it
                        // stays until something outside this callback clears it.
                        if (!vm.HorizontalZoomCenter.HasValue)
                        {
                            double posX = vm.CalcTickToViewPosition(vm.SongPosition);
                            if (container.HorizontalOffset <= posX && posX <= (container.HorizontalOffset + container.ViewportWidth))
                            {
                                vm.HorizontalZoomCenter = posX;
                            }
                        }
                    }

                    // The slider value becomes a magnitude using the wave editor's rate, minimum
                    // range and step.
                    vm.HorizontalZoomMagnitude = ZoomSliderValueToMagnitude((double)e.NewValue,
                        Design.UI.Wave.horizontalZoomRate,
                        Design.UI.Wave.minHorizontalZoomRange,
                        Design.UI.Wave.horizontalZoomStep);

                    double preHorizontalZoom = ZoomSliderValueToMagnitude(vm.ViewDrawHorizontalZoom,
                        Design.UI.Wave.horizontalZoomRate,
                        Design.UI.Wave.minHorizontalZoomRange,
                        Design.UI.Wave.horizontalZoomStep);
                    // Ratio of the new magnitude to the magnitude last drawn, so the existing
                    // drawing can be stretched until the redraw; a drawn magnitude of 2 and a new
                    // one of 3 give 1.5.
                    vm.ViewCanvasHorizontalZoom = vm.HorizontalZoomMagnitude / preHorizontalZoom;

                    // All widths scale linearly with the magnitude. MeasureWidth derives from
                    // BeatWidth and SongWidth from MeasureWidth, so these assignments must stay in
                    // this order.
                    vm.WholeNoteWidth = Design.UI.General.WholeNoteBaseWidth * vm.HorizontalZoomMagnitude;
                    vm.BeatWidth = Design.UI.General.BeatBaseWidth * vm.HorizontalZoomMagnitude;
                    vm.MeasureWidth = vm.BeatWidth * Design.UI.General.BeatCount;
                    vm.SongWidth = vm.MeasureWidth * Design.UI.General.MeasureCount;
                }));

        public double ViewCanvasHorizontalZoom
        {
            get => (double)GetValue(ViewCanvasHorizontalZoomProperty);
            set => SetValue(ViewCanvasHorizontalZoomProperty, value);
        }
        public static readonly DependencyProperty ViewCanvasHorizontalZoomProperty =
            DependencyProperty.Register("ViewCanvasHorizontalZoom", typeof(double), typeof(WaveEditorViewModel));

        public double ViewDrawHorizontalZoom
        {
            get => (double)GetValue(ViewDrawHorizontalZoomProperty);
            set => SetValue(ViewDrawHorizontalZoomProperty, value);
        }
        public static readonly DependencyProperty ViewDrawHorizontalZoomProperty =
            DependencyProperty.Register("ViewDrawHorizontalZoom", typeof(double), typeof(WaveEditorViewModel), new PropertyMetadata(0.0,
                (d, e) => {
                    WaveEditorViewModel vm = d as WaveEditorViewModel;
                    if (vm == null) return;

                    // When the drawn zoom catches up with the slider, the ratio is recomputed;
                    // equal slider and draw values bring it back to 1.
                    double preHorizontalZoom = ZoomSliderValueToMagnitude((double)e.NewValue,
                        Design.UI.Wave.horizontalZoomRate,
                        Design.UI.Wave.minHorizontalZoomRange,
                        Design.UI.Wave.horizontalZoomStep);
                    vm.ViewCanvasHorizontalZoom = vm.HorizontalZoomMagnitude / preHorizontalZoom;
                }));

        //------------------------------
        // スクロール関連
        //------------------------------
        public double HorizontalDragScroll
        {
            get => (double)GetValue(HorizontalDragScrollProperty);
            set => SetValue(HorizontalDragScrollProperty, value);
        }
        /// <summary>
        /// Registered without metadata, so it defaults to 0.0 and has no change callback.
        /// </summary>
        public static readonly DependencyProperty HorizontalDragScrollProperty =
            DependencyProperty.Register("HorizontalDragScroll", typeof(double), typeof(WaveEditorViewModel));


        //------------------------------
        // 再生関連
        //------------------------------
        private static readonly DependencyProperty AutoScrollModeProperty = MainViewModel.AutoScrollModeProperty.AddOwner(typeof(WaveEditorViewModel));
        /// <summary>
        /// Exposes the shared auto scroll mode as read only; this class has no setter for it.
        /// </summary>
        public AutoScrollMode AutoScrollMode => (AutoScrollMode)GetValue(AutoScrollModeProperty);

        private static readonly DependencyProperty IsRepeatPlaybackProperty = MainViewModel.IsRepeatPlaybackProperty.AddOwner(typeof(WaveEditorViewModel));
        public bool IsRepeatPlayback
        {
            get => (bool)GetValue(IsRepeatPlaybackProperty);
            set => SetValue(IsRepeatPlaybackProperty, value);
        }

        /// <summary>
        /// Gives this owner its own metadata, with tick zero as the default, and a callback that
        /// forwards every change to the views as SongPositionChanged.
        /// </summary>
        private static readonly DependencyProperty SongPositionProperty = MainViewModel.SongPositionProperty.AddOwner(typeof(WaveEditorViewModel), new PropertyMetadata(VSMAbsTick.Zero,
            (d, e) =>
            {
                var vm = d as WaveEditorViewModel;
                if (vm == null) return;

                vm.UpdateViewEvent?.Invoke(vm, UpdateViewTypeFlag.SongPositionChanged);
            }));
        public VSMAbsTick SongPosition
        {
            get => (VSMAbsTick)GetValue(SongPositionProperty);
            set => SetValue(SongPositionProperty, value);
        }
        public VSMAbsTick SongEndTick => (VSMAbsTick)GetValue(SongEndProperty);

        //------------------------------
        // プロジェクトの幅
        //------------------------------
        public double SongWidth
        {
            get => (double)GetValue(SongWidthProperty);
            private set => SetValue(SongWidthProperty, value);
        }


        //------------------------------
        // 小さな子達
        //------------------------------
        public static MainWindow MainWindow => Application.Current?.MainWindow as MainWindow;
        /// <summary>
        /// Each of these reads Application.Current.MainWindow again on every access and yields null
        /// (false for IsRecording) when the window, its data context or a child element is missing.
        /// </summary>
        public static MainViewModel MainVM => MainWindow?.DataContext as MainViewModel;
        public static WaveEditorDivision WaveEditorDivision => MainWindow?.xWaveEditorDiv;
        public static ScrollViewer RulerViewer => MainWindow?.xWaveEditorDiv?.xRulerViewer;
        public static ZoomScrollViewer WaveViewer => MainWindow?.xWaveEditorDiv?.xWaveViewer;
        public static WaveView WaveView => MainWindow?.xWaveEditorDiv?.xWaveView;
        public static WIVSMSequence VSMSequence => MainVM?.VSMSequence;
        public static Sequence Sequence => MainVM?.Sequence;
        public static WIVSMAudioTrack ActiveTrack => MainVM?.ActiveTrack as WIVSMAudioTrack;
        public static WIVSMAudioPart ActivePart => MainVM?.ActivePart as WIVSMAudioPart;
        public static bool IsRecording => MainVM?.IsRecording ?? false;

        //------------------------------
        // オブジェクトチップの大きさ
        //------------------------------
        public double BeatWidth { get; private set; }
        public double WholeNoteWidth { get; private set; }
        /// <summary>
        /// A quarter is WholeNoteWidth / 4, and two quarters pass per second at 120 beats per
        /// minute, so this equals WholeNoteWidth / 2 whatever the sequence's tempo; 800 px per
        /// whole note gives 400 px per second.
        /// </summary>
        public double WidthPerSecond => WholeNoteWidth / 4.0 * 120.0 / 60.0;
        /// <summary>
        /// A whole note spans resolution * 4 ticks; CalcTickToViewPosition multiplies ticks by this
        /// value.
        /// </summary>
        public double WidthPerTick => WholeNoteWidth / (double)(Design.Sequence.resolution * 4);
        public double MeasureWidth { get; private set; }

        /// <summary>
        /// Fixed to Off, so the quantizing helpers here snap only to whole ticks.
        /// </summary>
        private static QuantizeTypeEnum Quantize => QuantizeTypeEnum.Off;
        /// <summary>
        /// Floored at 0.1, so the result is never zero or below a tenth of a pixel.
        /// </summary>
        public double WidthPerQuantize => Math.Max(WholeNoteWidth / Quantize.GetDenom(), 0.1);
        /// <summary>
        /// Quantize is always Off here, so this value comes only from GetTickPerQuantize with Off,
        /// which is 0 ticks; one tick is the step, as CalcQuantizedTick divides by it.
        /// </summary>
        public static int TickPerQuantize => Math.Max(1, MainViewModel.GetTickPerQuantize(Quantize));



        //------------------------------
        // WN 専用
        //------------------------------
        public double? HorizontalZoomCenter { get; set; }
        public double HorizontalScrollAfterZoom { get; set; }
        public bool ShouldHoldViewCenterPositionOnZoom { get; set; }

        /// <summary>AI Voice バンクのリスト</summary>
        public List<KeyValuePair<string, string>> AiVoiceBanks { get; private set; } = new List<KeyValuePair<string, string>>();

        //------------------------------
        // コマンド一覧
        //------------------------------
        public static DelegateCommand ZoomToSelectedPartsCommand { get; private set; } = new ZoomToSelectedPartsCommand();
        /// <summary>
        /// Both commands are static, so every instance shares the same command objects.
        /// </summary>
        public static DelegateCommand SetMarkersToSelectedPartsCommand { get; private set; } = new SetMarkersToSelectedPartsCommand();


        //------------------------------------------------------------
        // 生成・初期化処理
        //------------------------------------------------------------
        public WaveEditorViewModel()
        {
            // The chained assignment sets SliderHorizontalZoom first; its callback computes the
            // widths while ViewDrawHorizontalZoom still holds its 0.0 default.
            // ViewDrawHorizontalZoom is set next, and its callback recomputes the canvas ratio.
            // WPF raises a callback only when the value differs from the current one, so a saved
            // zoom of 0.0 leaves the widths at zero.
            ViewDrawHorizontalZoom = SliderHorizontalZoom = UserSettings.Instance.WaveHorizontalZoom;
            InitialHorizontalZoom = SliderHorizontalZoom;
            InitialVerticalZoom = 1;

            HorizontalZoomMinimum = Design.UI.Wave.minHorizontalZoomRange;
            HorizontalZoomMaximum = Design.UI.Wave.MaxHorizontalZoomRange;
            VerticalZoomMinimum = Design.UI.Wave.minVerticalZoomRange;
            VerticalZoomMaximum = Design.UI.Wave.maxVerticalZoomRange;
        }

        /// <summary>
        /// UpdateViewModel を登録して UpdateViewModel イベントを連結する。
        /// </summary>
        public void ConnectUpdateViewModel(MainViewModel mainVM)
        {
            // Without a main view model nothing is connected, and no model changes reach this
            // instance.
            if (mainVM == null)
            {
                return;
            }

            UpdateViewModel = mainVM.UpdateViewModel;
            // Each call adds another subscription, so calling this twice makes
            // UpdateViewModelChanged run twice per event.
            mainVM.UpdateViewModelEvent += UpdateViewModelChanged;
        }

        /// <summary>
        /// モデルの変更を伝播させる
        /// </summary>
        public void DoUpdateViewModel(UpdateViewModelKind kind, object addition = null)
        {
            // Goes through the main view model found from the window, not through the
            // UpdateViewModel property stored by ConnectUpdateViewModel.
            MainVM?.UpdateViewModel?.Invoke(kind, addition);
        }

        /// <summary>
        /// UpdateViewEvent () のラッパーメソッド
        /// </summary>
        public void DoUpdateView(object sender, UpdateViewTypeFlag typeFlags, UpdateObserverNotifyEventArgs observer = null, object addition = null)
        {
            UpdateViewEvent?.Invoke(sender, typeFlags, observer, addition);
        }

        public VSMAbsTick CalcViewPositionToTick(double x, QuantizeStrategy strategy, int tickPerQuantize)
        {
            // measure holds the whole BeatWidth units passed, and beat holds the ticks into the
            // current one, taking resolution as ticks per unit. With BeatWidth 100 and resolution
            // 480, x = 250 gives measure 2 and beat 240, so 1200 ticks before quantizing. The int
            // casts truncate, so both parts round down for non-negative x.
            int measure = (int)(x / BeatWidth);
            int beat = (int)((x - measure * BeatWidth) * Design.Sequence.resolution / BeatWidth);
            return CalcQuantizedTick(measure * Design.Sequence.resolution + beat, strategy, tickPerQuantize);
        }

        public VSMAbsTick CalcViewPositionToTick(double x, QuantizeStrategy strategy)
        {
            // Uses the class-wide step, which is one tick here.
            return CalcViewPositionToTick(x, strategy, TickPerQuantize);
        }

        public double CalcQuantizedViewPosition(double x, QuantizeStrategy strategy)
        {
            // Snaps a pixel position to the tick grid and back; with a one-tick step this only
            // drops fractions of a tick.
            VSMAbsTick quantizedTick = CalcViewPositionToTick(x, strategy);
            return CalcTickToViewPosition(quantizedTick);
        }

        public double CalcTickToViewPosition(VSMAbsTick absTick)
        {
            return absTick.Value * WidthPerTick;
        }

        /// <summary>
        /// 水平方向のピクセル位置を小節単位に変換する。
        /// </summary>
        /// <param name="viewPosition">水平方向のピクセル位置</param>
        /// <returns></returns>
        public double GetQuarterFromViewPosition(double viewPosition)
        {
            // Counts BeatWidth units: 250 px with a BeatWidth of 100 gives 2.5.
            return viewPosition / BeatWidth;
        }

        public static VSMAbsTick CalcQuantizedTick(long tick, QuantizeStrategy strategy, int tickPerQuantize)
        {
            // Down, Up and Nearest pass tickPerQuantize as the unit to MathHelper's FloorUnit,
            // CeilUnit and RoundUnit; None and any unlisted strategy return the tick unchanged.
            return strategy switch
            {
                QuantizeStrategy.Down => MathHelper.FloorUnit(tick, tickPerQuantize),
                QuantizeStrategy.Up => MathHelper.CeilUnit(tick, tickPerQuantize),
                QuantizeStrategy.Nearest => MathHelper.RoundUnit(tick, tickPerQuantize),
                QuantizeStrategy.None or _ => tick,
            };
        }

        public void ScrollToHorizontalOffset(double offset)
        {
            // Does nothing when the wave viewer is not available.
            WaveViewer?.ScrollToHorizontalOffset(offset);
        }

        public void UpdateViewport()
        {
            MainWindow?.xWaveEditorDiv?.UpdateViewport();
        }

        public void ScrollToPart(WIVSMPart part, PartScrollType partScrollType, VSMAbsTick absPosTick)
        {
            // Unlisted scroll types fall to default and leave the scroll position untouched.
            switch (partScrollType)
            {
                default:
                    break;
                case PartScrollType.PartHeadLeft:
                    ScrollToPartHead(part, false);
                    break;
                case PartScrollType.ExactPartHeadLeft:
                    ScrollToPartHead(part, true);
                    break;
                case PartScrollType.ViewCenter:
                    ScrollToCenter(part, absPosTick);
                    break;
            }
        }

        void ScrollToPartHead(WIVSMPart targetPart, bool exactScroll)
        {
            // Scrolls only for an audio part whose Type is Audio, and only while the wave editor
            // is shown and its viewer exists.
            if (!((targetPart as WIVSMAudioPart is WIVSMAudioPart audioPart) && audioPart.Type == VSMPartType.Audio)
             || !(MainVM?.IsWaveEditorShown ?? false)
             || WaveViewer is not ZoomScrollViewer scrollViewer)
            {
                return;
            }
            // The inline function decides whether to scroll; exact scrolling always does.
            if (new Func<bool>(() => {
                if (exactScroll)
                {
                    return true;
                }

                // The visible range in ticks, with both ends rounded down.
                var translatedBegin = CalcViewPositionToTick(scrollViewer.HorizontalOffset, QuantizeStrategy.Down);
                var translatedEnd = CalcViewPositionToTick(scrollViewer.HorizontalOffset + scrollViewer.ViewportWidth, QuantizeStrategy.Down);

                var translatedLength = translatedEnd - translatedBegin;
                // Scrolling is skipped when the part starts within the first three quarters of the
                // view or lies fully inside it. For a visible range of 0 to 1000 ticks the
                // threshold is 750, so parts from 600, or from 800 to 950, are left alone, while a
                // part from 800 to 1200 scrolls.
                var threshold = translatedBegin + translatedLength * 0.75;

                if ((translatedBegin <= audioPart.AbsBeginTick.Value && audioPart.AbsBeginTick.Value <= threshold)
                 || (translatedBegin <= audioPart.AbsBeginTick.Value && audioPart.AbsEndTick.Value <= translatedEnd))
                {
                    return false;
                }

                return true;
            })())
            {
                // Places the part head ScrollPartLeftMargin pixels from the left edge.
                ScrollToHorizontalOffset(CalcTickToViewPosition(audioPart.AbsBeginTick) - Design.UI.Wave.ScrollPartLeftMargin);
            }
        }

        void ScrollToCenter(WIVSMPart part, VSMAbsTick absPosTick)
        {
            // Unlike ScrollToPartHead, any WIVSMAudioPart qualifies, whatever its Type.
            if (!(part as WIVSMAudioPart is WIVSMAudioPart)
             || !(MainVM?.IsWaveEditorShown ?? false)
             || WaveViewer is not ZoomScrollViewer scrollViewer)
            {
                return;
            }

            // Centres absPosTick using ActualWidth rather than ViewportWidth. A position at 1500
            // px in a 1000 px viewer gives offset 1000; one at 300 px gives -200, which is clamped
            // to 0.
            double center = CalcTickToViewPosition(absPosTick) - scrollViewer.ActualWidth / 2;
            center = Math.Max(center, 0);
            ScrollToHorizontalOffset(center);
        }
        public bool IsInsideSongPosition()
        {
            ZoomScrollViewer scrollViewer = WaveViewer;
            if (scrollViewer == null)
            {
                return false;
            }
            double begin = scrollViewer.HorizontalOffset;
            double end = begin + scrollViewer.ViewportWidth;
            double pos = CalcTickToViewPosition(SongPosition);

            // Both viewport edges count as inside, and a missing viewer counts as outside.
            if (begin <= pos && pos <= end)
            {
                return true;
            }

            return false;
        }
        public void HorizontalScrollWithSongPosition()
        {
            if (IsInsideSongPosition())
            {
                return;
            }
            // Scrolls only when the playhead is out of view, placing it ScrollPartLeftMargin from
            // the left edge.
            ScrollToHorizontalOffset(CalcTickToViewPosition(SongPosition) - Design.UI.Wave.ScrollPartLeftMargin);
        }

        /// <summary>
        /// 指定された各項目が変更されたときに行う処理を記述します。
        /// </summary>
        /// <param name="kind">変更された項目。</param>
        /// <param name="addition">追加情報。</param>
        void UpdateViewModelChanged(UpdateViewModelKind kind, object addition = null)
        {
            switch (kind)
            {
                case UpdateViewModelKind.UpdateObserverChanged:
                    // The handler is added to whichever observer the sequence holds at this
                    // moment.
                    WIVSMUpdateObserver observer = Sequence?.UpdateObserver;
                    if (observer == null)
                    {
                        break;
                    }
                    observer.Notified += OnUpdateObserverNotified;

                    UpdateAudioEffect?.Invoke(AudioEffect.UpdateAudioEffectKind.UpdateObserver, null);
                    break;

                case UpdateViewModelKind.SequenceChanged:
                    // The steps run in this order: reset the scroll, bind the effect panel to the
                    // new sequence, tell the views, then rebuild the voice bank list. Handlers of
                    // SequenceChanged therefore still see the previous list.
                    WaveEditorDivision?.InitializeWaveViewerScroll();
                    UpdateAudioEffect?.Invoke(AudioEffect.UpdateAudioEffectKind.Sequence, VSMSequence);
                    UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.SequenceChanged);

                    UpdateAiVoiceBanks();
                    break;
                case UpdateViewModelKind.ClosingSequence:
                    // Passing null clears the effect panel's target.
                    UpdateAudioEffect?.Invoke(AudioEffect.UpdateAudioEffectKind.UITargetEffectManager, null);
                    break;

                case UpdateViewModelKind.TimeSigsChanged:
                    UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.TimeSigSectionInfosChanged);
                    break;

                case UpdateViewModelKind.MeasureOffsetChanged:
                    UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.MeasureOffsetChanged);
                    break;

                case UpdateViewModelKind.PartNameChanged:
                    UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.PartNameChanged);
                    break;

                case UpdateViewModelKind.RepeatMarkerChanged:
                    UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.RepeatMarkerChanged);
                    break;

                case UpdateViewModelKind.ActivePartChanged:
                    UpdateActivePartChanged();
                    break;

                case UpdateViewModelKind.PartSelectionChanged:
                    UpdateSelection();
                    break;
                case UpdateViewModelKind.ARAConnectionChanged:
                    UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.ARAConnectionChanged);
                    break;
                default:
                    break;
            }
        }

        private void OnUpdateObserverNotified(UpdateObserverNotifyEventArgs e)
        {
            // Dispatches on the exact runtime type of the notified objects; a subtype of a listed
            // type falls to the last branch.
            Type eType = e.ObjectsType;
            VSMNotifyType eNType = e.NotifyType;

            if (eType == typeof(WIVSMAudioTrack))
            {
                // Insert, remove and unset-all change track positions, and a colour update only
                // repaints; other notify types on audio tracks raise nothing.
                switch (eNType)
                {
                    case VSMNotifyType.DidInsert:
                    case VSMNotifyType.DidRemove:
                    case VSMNotifyType.DidUnsetAll:
                        UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.TrackPosChanged, e);
                        break;

                    case VSMNotifyType.DidUpdateColor:
                        UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.TrackColorChanged, e);
                        break;
                }
            }
            else if (eType == typeof(WIVSMMidiTrack))
            {
                // MIDI tracks matter here only for their position among the tracks.
                switch (eNType)
                {
                    case VSMNotifyType.DidInsert:
                    case VSMNotifyType.DidRemove:
                    case VSMNotifyType.DidUnsetAll:
                        UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.TrackPosChanged, e);
                        break;
                }
            }
            else if (eType == typeof(WIVSMAudioPart))
            {
                UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.ModelChanged, e);
            }
            else if (eType == typeof(WIVSMTempo))
            {
                // Tempo and time signature changes are sent without the event arguments.
                UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.TempoSectionInfosChanged);
            }
            else if (eType == typeof(WIVSMTimeSig))
            {
                UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.TimeSigSectionInfosChanged);
            }
            else
            {
                // Any other object type is treated as a general model change and passes its
                // arguments on.
                UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.ModelChanged, e);
            }
        }

        public void UpdateActivePartChanged()
        {
            var selectedAudioParts = VSMSequence?.SelectedAudioParts;
            if (selectedAudioParts == null)
            {
                return;
            }
            WIVSMEffectManager effectManager = null;
            WIVSMAudioPart activePart = ActivePart;
            // An effect manager is targeted only when an active part exists and exactly one audio
            // part is selected; otherwise null clears the target.
            if (activePart != null && selectedAudioParts.Count == 1)
            {
                effectManager = activePart.EffectManager;
            }

            UpdateAudioEffect?.Invoke(AudioEffect.UpdateAudioEffectKind.UITargetEffectManager, effectManager);
            // Differs from UpdateSelection only in the flag it raises and in passing the active
            // part along.
            UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.ActivePartChanged, addition: ActivePart);
        }

        public void UpdateSelection()
        {
            var selectedAudioParts = VSMSequence?.SelectedAudioParts;
            if (selectedAudioParts == null)
            {
                return;
            }
            WIVSMEffectManager effectManager = null;
            WIVSMAudioPart activePart = ActivePart;
            if (activePart != null && selectedAudioParts.Count == 1)
            {
                effectManager = activePart.EffectManager;
            }

            UpdateAudioEffect?.Invoke(AudioEffect.UpdateAudioEffectKind.UITargetEffectManager, effectManager);
            UpdateViewEvent?.Invoke(this, UpdateViewTypeFlag.PartSelectionChanged);
        }

        /// <summary>
        /// 指定された AudioPart にセットされたボイスチェンジ ID から AiVoiceBanks 内にあるボイスバンクの
        /// インデクスを返す。
        /// パートの AiVoiceBankID が null もしくは AiVoiceBanks 内にボイスバンクが存在しない場合、
        /// デフォルトのインデクスとして 0 を返す。
        /// </summary>
        /// <param name="audioPart">音声パート</param>
        public int GetVoiceChangerIndex(WIVSMAudioPart audioPart)
        {
            if (audioPart == null)
            {
                return 0;
            }

            // Returns 0 also when the list is empty, so the result is not always a valid index.
            int index = AiVoiceBanks.FindIndex(x => x.Value == audioPart.AiVoiceBankID);

            if (index == -1)
            {
                index = 0;
            }

            return index;
        }

        /// <summary>
        /// 指定されたボイスバンクから AiVoiceBanks 内にあるボイスバンクのインデクスを返す。
        /// 指定されたボイスバンクが null もしくは AiVoiceBanks 内にボイスバンクが存在しない場合、
        /// デフォルトのインデクスとして 0 を返す。
        /// </summary>
        /// <param name="voiceBank">ボイスバンク</param>
        public int GetVoiceChangerIndex(Ralleria.VOCALOID.VDM.VoiceBank voiceBank)
        {
            if (voiceBank == null)
            {
                return 0;
            }

            // Matched against the bank's CompID, the same value UpdateAiVoiceBanks stores as each
            // entry's Value.
            int index = AiVoiceBanks.FindIndex(x => x.Value == voiceBank.CompID);

            if (index == -1)
            {
                index = 0;
            }

            return index;
        }

        /// <summary>
        /// 利用可能な AI Voice バンクを作成してリストに保持する。
        /// </summary>
        private void UpdateAiVoiceBanks()
        {
            // The list is cleared first, so without a database manager it stays empty, with no
            // placeholder entry either.
            AiVoiceBanks.Clear();

            DatabaseManager databaseManager = App.DatabaseManager;
            if (databaseManager == null)
            {
                return;
            }

            // Placeholder entry; after the sort, its position depends on how its key compares with
            // the bank names.
            AiVoiceBanks.Add(new KeyValuePair<string, string>("---", string.Empty));

            for (ulong i = 0; i < databaseManager.NumAiVoiceBanks; ++i)
            {
                // Lists only DNN-type banks usable for voice change, each keyed by display name
                // with its CompID as the value.
                VoiceBank bank = databaseManager.GetVoiceBankByIndex(i, VDMVoiceBankType.Dnn);
                if (bank != null && bank.IsAvailableForVoiceChanger)
                {
                    AiVoiceBanks.Add(new KeyValuePair<string, string>(bank.GetNameWithUnavailableReason(), bank.CompID));
                }
            }

            // Ordinal, case-insensitive sort by display name.
            AiVoiceBanks.Sort((x, y) => string.Compare(x.Key, y.Key, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// 指定されたパートの AI Voice バンク ID を変更する。
        /// </summary>
        /// <param name="audioParts">音声パート</param>
        /// <param name="compID"> AI Voice バンク ID </param>
        public void VoiceChange(List<WIVSMAudioPart> audioParts, string compID)
        {
            // Nothing happens for a null or empty part list, or when there is no sequence.
            if (audioParts == null || !audioParts.Any())
            {
                return;
            }

            WIVSMSequence sequence = VSMSequence;
            if (sequence == null)
            {
                return;
            }

            if (String.IsNullOrEmpty(compID))
            {
                // Raised before processing starts, whatever the outcome.
                DoUpdateView(this, UpdateViewTypeFlag.VoiceChangedToEmpty);
            }

            // The transaction is disposed in the completion callback, not here.
            var trans = new Transaction(sequence);
            OfflineController controller = new OfflineController();
            controller.ApplyVoiceChangeAndPitchShiftWithOriginalProcess(trans, audioParts,
            (part) =>
            {
                // A null ID counts as empty, so a part already on the requested bank returns null
                // and is left unchanged.
                if ((part.AiVoiceBankID ?? string.Empty) == compID)
                {
                    // 何もする必要がないので何もしない
                    return null;
                }

                return part.SetAiVoiceBankID(compID);
            },
            (trans, result) =>
            {
                // Disposes the transaction it receives, shows an error if the result calls for
                // one, and on failure tells the views, passing the first part as the addition.
                trans.Dispose();
                OfflineController.ShowErrorMessageIfNeeded(Resources.MsgBox_Wave_VoiceChange_Error ?? "", result);
                if (!result.IsSuccess)
                {
                    DoUpdateView(this, UpdateViewTypeFlag.VoiceChanged, null, audioParts[0]);
                }
            });
        }
    }
}
