/*
 * Shows a header for the musical editor's ruler. It paints the active track's selected stroke
 * brush as the background, swaps in a kind icon, and publishes the track's one-based position in
 * the sequence through TrackNumber. On its first Loaded event it subscribes UpdateView to the view
 * model's UpdateViewEvent, then removes its own Loaded handler so a later load cannot subscribe a
 * second time. UpdateView maps each notification kind to one of two paths. DrawTrackCanvas is the
 * full draw of background, icon and number. RedrawTrackCanvas refreshes only the background and
 * number. Zoom and scroll notifications change nothing here.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.MusicalEditor
{
    /// <summary>
    /// MusicalRulerHeaderView.xaml の相互作用ロジック
    /// </summary>
    public partial class MusicalRulerHeaderView : UserControl
    {
        /// <summary>
        /// Backed by a dependency property whose default is the ulong value 0; that value stays
        /// until a draw finds the active track in the sequence.
        /// </summary>
        public static readonly DependencyProperty TrackNumberProperty =
            DependencyProperty.Register(nameof(TrackNumber), typeof(ulong), typeof(MusicalRulerHeaderView));

        public ulong TrackNumber
        {
            get { return (ulong)GetValue(TrackNumberProperty); }
            set { SetValue(TrackNumberProperty, value); }
        }

        public MusicalRulerHeaderView()
        {
            this.InitializeComponent();
            this.Loaded += OnLoaded;
        }

        #region === EventHandler ===

        /// <summary>
        /// The DataContext must already be a MusicalEditorViewModel when Loaded fires. Otherwise no
        /// subscription is made, and because the handler removes itself, none is tried later.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (this.DataContext is MusicalEditorViewModel vm)
            {
                vm.UpdateViewEvent += UpdateView;
            }
            this.Loaded -= OnLoaded;
        }

        #endregion // === EventHandler ===

        #region === Method ===

        /// <summary>
        /// The switch compares typeFlags as a whole value, so a value made of several flags matches
        /// none of the cases and nothing is drawn. Zero and a missing view model are rejected
        /// before the switch.
        /// </summary>
        private void UpdateView(object? sender, UpdateViewTypeFlag typeFlags, UpdateObserverNotifyEventArgs? observer = null, object? addition = null)
        {
            if (typeFlags == 0) return;
            MusicalEditorViewModel? vm = this.DataContext as MusicalEditorViewModel;
            if (vm == null) return;

            switch (typeFlags)
            {
                case UpdateViewTypeFlag.ActiveTrackChanged:
                    this.DrawTrackCanvas(vm);
                    break;
                case UpdateViewTypeFlag.ActivePartChanged:
                    this.DrawTrackCanvas(vm);
                    break;
                case UpdateViewTypeFlag.ShowMusicalEditor:
                    this.DrawTrackCanvas(vm);
                    break;
                case UpdateViewTypeFlag.TrackColorChanged:
                    this.RedrawTrackCanvas();
                    break;
                case UpdateViewTypeFlag.TrackPosChanged:
                    this.RedrawTrackCanvas();
                    break;
                case UpdateViewTypeFlag.ModelChanged:
                    // Model changes are checked only when there is an active track to compare
                    // parts against.
                    if (vm.ActiveTrack == null)
                    {
                        return;
                    }
                    // Only notifications about MIDI parts are examined. Each part that belongs to
                    // the active track and was inserted, moved or changed in duration triggers a
                    // full draw, so one notification can draw once per matching part. Any other
                    // notify type skips to the next part through continue.
                    if (observer != null && observer.ObjectsType == typeof(WIVSMMidiPart))
                    {
                        foreach (WIVSMMidiPart part in observer.Objects.OfType<WIVSMMidiPart>())
                        {
                            if (vm.ActiveTrack.Equals(part.Parent))
                            {
                                switch (observer.NotifyType)
                                {
                                    case VSMNotifyType.DidInsert:
                                        break;
                                    case VSMNotifyType.DidUpdatePos:
                                        break;
                                    case VSMNotifyType.DidUpdateDuration:
                                        break;
                                    default:
                                        continue;
                                }
                                this.DrawTrackCanvas(vm);
                            }
                        }
                    }
                    break;
                // Zooming and scrolling leave the header unchanged.
                case UpdateViewTypeFlag.HorizontalZoomed:
                    break;
                case UpdateViewTypeFlag.VerticalZoomed:
                    break;
                case UpdateViewTypeFlag.Scrolled:
                    break;
            }
        }

        /// <summary>
        /// Full draw: background colour, kind icon and number. Track types other than Midi and
        /// MidiAi keep the previous icon.
        /// </summary>
        private void DrawTrackCanvas(MusicalEditorViewModel? vm)
        {
            if (vm == null)
            {
                return;
            }

            // Without an active track nothing is touched, so the header keeps what it showed last.
            WIVSMMidiTrack? selectTrack = vm.ActiveTrack;
            if (selectTrack == null)
            {
                return;
            }

            this.xMusicalRulerHeaderView.Background = selectTrack.GetSelectedStrokeBrush();

            switch (selectTrack.Type)
            {
                case VSMTrackType.Midi:
                    this.xMusicalRulerHeaderIconViewbox.Child = this.xMusicalRulerHeaderView.FindResource("TrackKindIconV") as Viewbox;
                    break;
                case VSMTrackType.MidiAi:
                    this.xMusicalRulerHeaderIconViewbox.Child = this.xMusicalRulerHeaderView.FindResource("TrackKindIconAI") as Viewbox;
                    break;
                default:
                    break;
            }

            ulong trackIndex;
            {
                var sequence = vm.VSMSequence;

                // With no sequence, or if the track is not found in it, TrackNumber is left as it
                // was, even though the background and icon above were already updated.
                if (sequence == null || sequence.IndexOf(selectTrack) is not { } index)
                {
                    return;
                }
                trackIndex = index;
            }

            // The index is zero-based and the displayed number is one-based, e.g. index 2 shows 3.
            ulong newValue = trackIndex + 1;

            TrackNumber = newValue;
        }

        /// <summary>
        /// Runs for colour and position changes; unlike DrawTrackCanvas it never swaps the kind
        /// icon.
        /// </summary>
        private void RedrawTrackCanvas()
        {
            // The background changes only when an active track exists; the numbering step below
            // repeats the DataContext check on its own.
            if ((this.DataContext is MusicalEditorViewModel viewModel) && (viewModel.ActiveTrack is { } selectTrack))
            {
                this.xMusicalRulerHeaderView.Background = selectTrack.GetSelectedStrokeBrush();
            }

            ulong trackIndex;
            {
                // Any failed test (no view model, no sequence, or no index for the active track)
                // returns and keeps the old TrackNumber.
                if (this.DataContext is not MusicalEditorViewModel vm ||
                    vm.VSMSequence is not { } sequence ||
                    sequence.IndexOf(vm.ActiveTrack) is not { } index)
                {
                    return;
                }
                trackIndex = index;
            }

            ulong newValue = trackIndex + 1;
            TrackNumber = newValue;
        }

        #endregion // === メソッド ===
    }
}
