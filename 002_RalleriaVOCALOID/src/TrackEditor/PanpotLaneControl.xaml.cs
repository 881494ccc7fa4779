/*
 * Draws and edits the panpot lane of one track: each of Track's panpots becomes a LaneBreakPoint
 * on Lane, placed horizontally at its tick times the view model's WidthPerTick and drawn at
 * DrawHeight. DrawHeight is zero while the lane is folded and is otherwise the lane height scaled
 * by the vertical zoom. OnLoaded does the first draw. UpdateView then picks a full rebuild
 * (DrawBreakPointCanvas), a base-class redraw or a plain invalidate, depending on the flag it
 * receives. CreateMoveNominee fills NomineeLane with copies of the selected panpots near the
 * viewport, so a drag can be shown against their original ticks and values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor
{
    public partial class PanpotLaneControl : LaneControlBase
    {
        /// <summary>
        /// Hands the named XAML elements to the base class, which draws through these properties.
        /// </summary>
        public override Grid CanvasGrid => xCanvasGrid;
        protected override Canvas BaseCanvas => xBaseCanvas;
        protected override Canvas BreakPointCanvas => xBreakPointCanvas;
        protected override Canvas NomineeCanvas => xNomineeCanvas;
        protected override UIBaseLine BaseLine => xBaseLine;
        protected override UILane Lane => xLane;
        protected override UINomineeLane NomineeLane => xNomineeLane;

        /// <summary>
        /// With no track, the lane reads as unfolded with zero height.
        /// </summary>
        protected override bool IsFoldedLane => Track?.IsFoldedPanpotLane ?? false;
        protected override double HeightLane => Track?.HeightPanpotLane ?? 0;

        /// <summary>
        /// Break point values are limited to the panpot range declared on WIVSMPanpot.
        /// </summary>
        protected override int MinValueBreakPoint => WIVSMPanpot.MinValue;
        protected override int MaxValueBreakPoint => WIVSMPanpot.MaxValue;
        protected override int DefaultValueBreakPoint => WIVSMPanpot.DefaultValue;

        public PanpotLaneControl()
        {
            InitializeComponent();
            // All three canvases share one scale transform, so a single ScaleY change stretches
            // the base line, break points and nominees together.
            this.BaseCanvas.RenderTransform = this._scaleTransform;
            this.BreakPointCanvas.RenderTransform = this._scaleTransform;
            this.NomineeCanvas.RenderTransform = this._scaleTransform;
            this.Loaded += new RoutedEventHandler(OnLoaded);
        }

        private void OnLoaded(object sender, RoutedEventArgs args)
        {
            // Without a TrackEditorViewModel nothing is drawn and the handler stays attached, so a
            // later Loaded event tries again.
            if (!(this.DataContext is TrackEditorViewModel vm))
            {
                return;
            }

            this.xLane.GetYHandler = new GetY(this.GetY);
            this.InvertPanpotYHandler = new InvertPanpotY(this.InvertPanpotY);
            // Folded lanes draw at height zero and clip to their bounds; otherwise the lane height
            // is multiplied by the vertical zoom and normalized.
            this.DrawHeight = IsFoldedLane ? 0 : TrackEditorViewModel.NormalizeTrackHeight(this.HeightLane * vm.SliderVerticalZoom);
            this.ClipToBounds = IsFoldedLane;

            this.DrawBaseCanvas();
            this.DrawBreakPointCanvas(vm);

            // Detaching here makes the first full draw happen only once per control.
            this.Loaded -= new RoutedEventHandler(OnLoaded);
        }

        protected override void DelayDrawingTimerTick(EventArgs args)
        {
            // Stopping the timer inside its own tick means one redraw follows each Start, however
            // often it was restarted before.
            delayDrawingTimer.Stop();
            if (!(this.DataContext is TrackEditorViewModel vm))
            {
                return;
            }
            this.RedrawBreakPointCanvas(vm);
        }


        /// <summary>
        /// Only panpots on Track are examined. targetNomineeBp is set only when targetBp's break
        /// point matches one of the nominees built here, and is otherwise left as passed in.
        /// </summary>
        public override void CreateMoveNominee(LaneBreakPoint targetBp, ref NomineeLaneBreakPoint targetNomineeBp)
        {
            if (!(this.DataContext is TrackEditorViewModel vm) ||
                vm.VSMSequence == null ||
                !(Application.Current?.MainWindow is MainWindow mainWin) ||
                !(mainWin.xTrackEditorDiv?.xTrackViewer is ZoomScrollViewer track) ||
                this.Track == null ||
                targetBp == null)
            {
                return;
            }

            // The window spans one extra viewport width on each side of the visible area: with
            // HorizontalOffset 1000 and ViewportWidth 500 it covers pixels 500 to 2000, converted
            // to ticks rounded down.
            VSMAbsTick startTickClipped = vm.CalcViewPositionToTick(track.HorizontalOffset - track.ViewportWidth, QuantizeStrategy.Down);
            VSMAbsTick endTickClipped = vm.CalcViewPositionToTick(track.HorizontalOffset + track.ViewportWidth * 2, QuantizeStrategy.Down);

            double height = this.DrawHeight;

            LaneBreakPoint bp = targetBp;
            if (bp?.BreakPoint == null)
            {
                return;
            }

            bool first = true;
            bool tailMaybeUnselected = false;
            WIVSMPanpot tailSelPanpot = null;
            NomineeLaneBreakPoint tailNomineeBp = null;

            int minValue = WIVSMPanpot.MinValue;
            int maxValue = WIVSMPanpot.MaxValue;

            for (ulong i = 0; i < Track.NumPanpots; i++)
            {
                WIVSMPanpot panpot = Track.GetPanpot(i);
                if (panpot == null)
                {
                    continue;
                }

                // Panpots left of the window are skipped, but the last one seen is kept so it can
                // anchor the moved selection at its left edge.
                if (panpot.RelPosTick.Value < startTickClipped.Value)
                {
                    tailSelPanpot = panpot;
                    continue;
                }
                else if (endTickClipped.Value < panpot.RelPosTick.Value)
                {
                    // The first panpot past the window ends the scan. If it is selected, its
                    // nominee is held back and added after the loop, so the moved section keeps
                    // its right neighbour.
                    if (!panpot.IsSelected)
                    {
                        break;
                    }
                    tailNomineeBp = new NomineeLaneBreakPoint { GetPanpotYHandler = this.GetPanpotY, BreakPoint = panpot, RelPosTick = panpot.RelPosTick, OriginalRelPosTick = panpot.RelPosTick, Value = panpot.Value, OriginalValue = panpot.Value, Minimum = minValue, Maximum = maxValue, ViewHeight = height };
                    tailMaybeUnselected = true;
                    if (!bp.BreakPoint.Equals(panpot))
                    {
                        break;
                    }
                    targetNomineeBp = tailNomineeBp;
                    break;
                }

                // Inside the window only selected panpots get nominees.
                if (!panpot.IsSelected)
                {
                    continue;
                }

                NomineeLaneBreakPoint nomineeBp = null;
                if (first)
                {
                    first = false;
                    ulong selectedCount = Track.NumSelectedPanpot;
                    // For the first selected panpot in the window, the panpot just before the
                    // window also gets a nominee, but only when it is selected and more than one
                    // panpot is selected in total.
                    if (tailSelPanpot?.IsSelected == true && 1 < selectedCount)
                    {
                        nomineeBp = new NomineeLaneBreakPoint { GetPanpotYHandler = this.GetPanpotY, BreakPoint = tailSelPanpot, RelPosTick = tailSelPanpot.RelPosTick, OriginalRelPosTick = tailSelPanpot.RelPosTick, Value = tailSelPanpot.Value, OriginalValue = tailSelPanpot.Value, Minimum = minValue, Maximum = maxValue, ViewHeight = height };
                        this.xNomineeLane.Bps.Add(nomineeBp);
                    }
                }
                nomineeBp = new NomineeLaneBreakPoint { GetPanpotYHandler = this.GetPanpotY, BreakPoint = panpot, RelPosTick = panpot.RelPosTick, OriginalRelPosTick = panpot.RelPosTick, Value = panpot.Value, OriginalValue = panpot.Value, Minimum = minValue, Maximum = maxValue, ViewHeight = height };
                this.xNomineeLane.Bps.Add(nomineeBp);
                tailNomineeBp = nomineeBp;
                if (bp.BreakPoint.Equals(panpot))
                {
                    targetNomineeBp = nomineeBp;
                }
            }

            // tailMaybeUnselected is set only in the past-the-window branch, so this adds that one
            // held-back nominee last.
            if (tailMaybeUnselected && tailNomineeBp != null)
            {
                this.xNomineeLane.Bps.Add(tailNomineeBp);
            }
        }

        protected override void UpdateView(object sender, UpdateViewTypeFlag typeFlags, UpdateObserverNotifyEventArgs observer = null, object addition = null)
        {
            // A Null flag, or a data context that is not the view model, leaves the view
            // untouched.
            if (typeFlags == UpdateViewTypeFlag.Null)
            {
                return;
            }
            if (!(this.DataContext is TrackEditorViewModel vm))
            {
                return;
            }

            switch (typeFlags)
            {
                // A new sequence needs a full rebuild of the break points, while a horizontal zoom
                // goes through the base redraw instead.
                case UpdateViewTypeFlag.SequenceChanged:
                    this.DrawBreakPointCanvas(vm);
                    break;
                case UpdateViewTypeFlag.HorizontalZoomed:
                    this.RedrawBreakPointCanvas(vm);
                    break;
                case UpdateViewTypeFlag.VerticalZoomed:
                    this.DrawHeight = IsFoldedLane ? 0 : TrackEditorViewModel.NormalizeTrackHeight(this.HeightLane * vm.SliderVerticalZoom);
                    this.DrawBaseCanvas();
                    this.RedrawBreakPointCanvas(vm);
                    break;
                // Scrolling changes nothing in the lane's own items, so a repaint is enough.
                case UpdateViewTypeFlag.Scrolled:
                    this.Lane.InvalidateVisual();
                    break;

                // Fold changes and panpot lane height changes carry the affected track in addition
                // and are ignored for any other track.
                case UpdateViewTypeFlag.LaneFoldChanged:
                    if (!(addition is WIVSMTrack track) ||
                        this.Track == null || !(this.Track.Equals(track)))
                    {
                        break;
                    }
                    if (this.IsFoldedLane)
                    {
                        this.DrawHeight = 0;
                        this.DrawBaseCanvas();
                        this.DrawBreakPointCanvas(vm);
                        this.ClipToBounds = true;
                    }
                    else
                    {
                        this.DrawHeight = TrackEditorViewModel.NormalizeTrackHeight(this.HeightLane * vm.SliderVerticalZoom);
                        this.DrawBaseCanvas();
                        this.DrawBreakPointCanvas(vm);
                        this.ClipToBounds = false;
                    }
                    break;
                case UpdateViewTypeFlag.PanpotLaneHeightChanged:
                    if (!(addition is WIVSMTrack track3) ||
                        this.Track == null || !(this.Track.Equals(track3)))
                    {
                        break;
                    }
                    this.DrawHeight = IsFoldedLane ? 0 : TrackEditorViewModel.NormalizeTrackHeight(this.HeightLane * vm.SliderVerticalZoom);
                    this._scaleTransform.ScaleY = (this.ActualHeight / drawnActualHeight);
                    DrawBaseCanvas();
                    DrawBreakPointCanvas(vm);
                    // Restarting the timer on each height change puts off the final redraw until
                    // the changes stop arriving.
                    this.delayDrawingTimer.Stop();
                    this.delayDrawingTimer.Start();
                    break;
                case UpdateViewTypeFlag.AllParameterSelectionChanged:
                case UpdateViewTypeFlag.PanpotSelectionChanged:
                    this.RedrawBreakPointCanvas(vm);
                    break;

                case UpdateViewTypeFlag.ModelChanged:
                    if (observer != null)
                    {
                        Type objectsType = observer.ObjectsType;
                        VSMNotifyType notifyType = observer.NotifyType;
                        // For a track notification, only an insert of this control's own track
                        // rebuilds; any other notify type about that track returns at once.
                        if (objectsType == typeof(WIVSMMidiTrack) || objectsType == typeof(WIVSMAudioTrack))
                        {
                            foreach (var targetTrack in observer.Objects.OfType<WIVSMTrack>())
                            {
                                if (this.Track != null && this.Track.Equals(targetTrack))
                                {
                                    if (notifyType != VSMNotifyType.DidInsert)
                                    {
                                        return;
                                    }
                                    this.DrawBreakPointCanvas(vm);
                                    return;
                                }
                            }
                        }
                        else if (objectsType == typeof(WIVSMPanpot))
                        {
                            // Panpot insert, remove, move and value changes rebuild the whole
                            // lane; the notification is not checked against this track.
                            switch (notifyType)
                            {
                                case VSMNotifyType.DidInsert:
                                case VSMNotifyType.DidRemove:
                                case VSMNotifyType.DidUpdatePos:
                                case VSMNotifyType.DidUpdateValue:
                                    this.DrawBreakPointCanvas(vm);
                                    break;
                            }
                        }
                    }
                    break;

                case UpdateViewTypeFlag.TrackLaneHeightChanged:
                // * v6.9.2 からは別途 Track lane, Volume Lane, PanpotLane の高さを変更できるため、
                //   Track lane の高さに対する反応をやめています。
                case UpdateViewTypeFlag.VolumeLaneHeightChanged:
                case UpdateViewTypeFlag.PartNameChanged:
                // Other flags, including the volume lane height, belong to other lanes and change
                // nothing here.
                default:
                    break;
            }
        }

        protected void DrawBreakPointCanvas(TrackEditorViewModel vm)
        {
            // The stretch is reset before the checks, so it is cleared even when nothing can be
            // drawn.
            this._scaleTransform.ScaleY = 1;

            if (vm == null || this.Track == null)
            {
                return;
            }
            // Clearing first matters because InsertBreakPoints only appends; without it each
            // rebuild would duplicate every item.
            this.Lane.Bps.Clear();
            this.Lane.WidthPerTick = vm.WidthPerTick;
            this.NomineeLane.WidthPerTick = vm.WidthPerTick;
            InsertBreakPoints(vm, this.Track.Panpots);

            // drawnActualHeight records the height these break points were built for, which the
            // panpot lane height path divides ActualHeight by.
            drawnActualHeight = this.DrawHeight;
            this.Lane.ViewHeight = drawnActualHeight;
            this.NomineeLane.ViewHeight = drawnActualHeight;
            this.Lane.InvalidateVisual();
        }

        protected void InsertBreakPoints(TrackEditorViewModel vm, List<WIVSMPanpot> panpots)
        {
            if (vm == null || panpots == null)
            {
                return;
            }
            for (int i = 0; i < panpots.Count; i++)
            {
                WIVSMPanpot panpot = panpots[i];
                if (panpot == null)
                {
                    continue;
                }
                // Each item keeps a reference to its panpot plus copies of its selection, tick and
                // value as they are at this moment.
                LaneBreakPoint bp = new LaneBreakPoint
                {
                    GetPanpotYHandler = this.GetPanpotY,
                    BreakPoint = panpot,
                    IsSelected = panpot.IsSelected,
                    RelPosTick = panpot.RelPosTick,
                    Value = panpot.Value,
                    Minimum = this.MinValueBreakPoint,
                    Maximum = this.MaxValueBreakPoint,
                    ViewHeight = this.DrawHeight,
                    SnapsToDevicePixels = false,
                };
                // Only the horizontal position is set here, as tick times WidthPerTick: tick 480
                // at 0.1 pixels per tick sits 48 pixels from the left.
                Canvas.SetLeft(bp, bp.RelPosTick.Value * vm.WidthPerTick);
                Canvas.SetTop(bp, 0);
                this.Lane.Bps.Add(bp);
            }
            // Bps ends up sorted by ascending tick, whatever order the panpots arrived in.
            this.Lane.Bps.Sort(delegate (LaneBreakPoint a, LaneBreakPoint b)
            {
                return (int)(a.RelPosTick.Value - b.RelPosTick.Value);
            });
        }

        protected void InsertBreakPoints(TrackEditorViewModel vm, WIVSMTrack track, List<WIVSMBreakPoint> bps)
        {
            if (vm == null || track == null || bps == null)
            {
                return;
            }
            for (int i = 0; i < bps.Count; i++)
            {
                // Entries that are not panpots, or that belong to another track, give a null or
                // different Parent and are skipped. Bps is appended to here, not cleared.
                WIVSMPanpot panpot = bps[i] as WIVSMPanpot;
                if (!(track.Equals(panpot?.Parent)))
                {
                    continue;
                }
                LaneBreakPoint bp = new LaneBreakPoint
                {
                    GetPanpotYHandler = this.GetPanpotY,
                    BreakPoint = panpot,
                    IsSelected = panpot.IsSelected,
                    RelPosTick = panpot.RelPosTick,
                    Value = panpot.Value,
                    Minimum = this.MinValueBreakPoint,
                    Maximum = this.MaxValueBreakPoint,
                    ViewHeight = this.DrawHeight,
                    SnapsToDevicePixels = false,
                };
                Canvas.SetLeft(bp, bp.RelPosTick.Value * vm.WidthPerTick);
                Canvas.SetTop(bp, 0);
                this.Lane.Bps.Add(bp);
            }
            this.Lane.Bps.Sort(delegate (LaneBreakPoint a, LaneBreakPoint b)
            {
                return (int)(a.RelPosTick.Value - b.RelPosTick.Value);
            });
        }
        /// <summary>
        /// Removes the panpots of track whose tick lies in [start, end], both ends included. With
        /// isAllDelete every panpot in range goes; otherwise the selected ones are kept. Returns
        /// false at the first failed removal, leaving earlier removals in place.
        /// </summary>
        public bool RemovePanpot(WIVSMTrack track, VSMRelTick start, VSMRelTick end, bool isAllDelete)
        {
            if (track == null)
            {
                return false;
            }
            // Walking indices from last to first means a removal never shifts an index still to be
            // visited; with three panpots the indices read are 2, 1, 0.
            for (ulong idx = track.NumPanpots; 0 < idx; idx--)
            {
                WIVSMPanpot pan = track.GetPanpot(idx - 1);
                if (pan == null || !(start <= pan.RelPosTick && pan.RelPosTick <= end))
                {
                    continue;
                }
                if (isAllDelete)
                {
                    if (!track.RemovePanpot(pan))
                    {
                        return false;
                    }
                    continue;
                }
                if (!pan.IsSelected && !track.RemovePanpot(pan))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// For each panpot of track in bps, the first LaneBreakPoint that refers to it is taken out
        /// of Lane.Bps, and the list is then sorted by tick again.
        /// </summary>
        protected void RemoveBreakPoints(TrackEditorViewModel vm, WIVSMTrack track, List<WIVSMBreakPoint> bps)
        {
            if (vm == null || track == null || bps == null || Lane?.Bps == null)
            {
                return;
            }
            for (int i = 0; i < bps.Count; i++)
            {
                WIVSMPanpot panpot = bps[i] as WIVSMPanpot;
                if (!(track.Equals(panpot?.Parent)))
                {
                    continue;
                }
                // v6.8.0 から VolumeBreakPoint は C# で作る物だから WIVSM での動きに合わなくなってしまった。
                // 1) WIVSM では remove して IsSelected=false にすると C# の BreakPoint 変更で IsSelected=true に戻る。
                // 2) Remove すると C# と同期されずに表示上に残ってしまう。
                for (int j = 0; j < Lane.Bps.Count; j++)
                {
                    LaneBreakPoint breakPoint = Lane.Bps[j];
                    if (panpot.Equals(breakPoint?.BreakPoint))
                    {
                        this.Lane.Bps.Remove(breakPoint);
                        break;
                    }
                }
            }
            this.Lane.Bps.Sort(delegate (LaneBreakPoint a, LaneBreakPoint b)
            {
                return (int)(a.RelPosTick.Value - b.RelPosTick.Value);
            });
        }


        /// <summary>
        /// Since minimum cancels out, this is (maximum - value) * height / (maximum - minimum), so
        /// maximum maps to 0 and minimum to height. With range 0 to 128 and height 64, value 32
        /// gives 96 * 0.5 = 48.
        /// </summary>
        public double GetY(int value, double height, int minimum, int maximum)
        {
            return ((maximum - (value - minimum)) - minimum) * (height / (maximum - minimum));
        }
        /// <summary>
        /// This reduces to height * (value - minimum) / (maximum - minimum), the reverse of GetY:
        /// minimum maps to 0 and maximum to height. With range 0 to 128 and height 64, value 32
        /// gives 64 - 0.5 * 96 = 16.
        /// </summary>
        public double GetPanpotY(int value, double height, int minimum, int maximum)
        {
            int reverse = (maximum - (value - minimum));
            return (height - (height / (maximum - minimum) * (reverse - minimum)));
        }
        /// <summary>
        /// Mirrors value inside the range as minimum + maximum - value. With range 0 to 128, 32
        /// becomes 96, and applying it twice gives back the original value.
        /// </summary>
        public int InvertPanpotY(int value, int minimum, int maximum)
        {
            return (maximum - (value - minimum));
        }
    }
}
