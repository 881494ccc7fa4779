/*
 * Locates the controls that TrackView stacks in xTrackStackPanel, by model object, by point or by
 * rectangle. The lookups by track and by part scan the panel's children in order and return the
 * first control whose Track matches, or null. The point lookup uses WPF hit testing with a filter
 * that records the row or lane reached under the point. GetTrackIndex builds on that lookup and
 * extrapolates positions below the last row with TrackLaneHeight. FindBreakPoints instead walks
 * the children top to bottom and sums their heights, so it depends on the panel order matching the
 * vertical layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor
{
    public partial class TrackView
    {
        /// <summary>
        /// VMMTrackのTrackEditorViewModelと、
        /// VMMVSMTrackのTrackEditorViewModelから
        /// TrackControlを探す
        /// </summary>
        /// <param name="track"></param>
        /// <returns></returns>
        public TrackControlBase FindTrackControl(WIVSMTrack track)
        {
            // Scans the children in panel order and returns the first TrackControlBase whose Track
            // equals track, or null. Lanes are found by the sibling methods below, so each lookup
            // sees only its own control type.
            TrackControlBase ret = null;
            foreach (TrackControlBase child in xTrackStackPanel.Children.OfType<TrackControlBase>())
            {
                // Controls whose Track is null are skipped, so Equals is never called on a null
                // Track.
                if (child.Track != null && child.Track.Equals(track))
                {
                    ret = child;
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// VMMVSMPartのTrackEditorViewModelから
        /// TrackControlを探す
        /// </summary>
        /// <param name="part"></param>
        /// <returns></returns>
        public TrackControlBase FindTrackControl(WIVSMPart part)
        {
            TrackControlBase ret = null;
            foreach (TrackControlBase child in xTrackStackPanel.Children.OfType<TrackControlBase>())
            {
                if (child.Track != null)
                {
                    // Matching against the part's parent track returns the row control that hosts
                    // the part. A null part passes null to Equals.
                    if (child.Track.Equals(part?.Parent))
                    {
                        ret = child;
                        break;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// VMMTrackのTrackEditorViewModelと、
        /// VMMVSMTrackのTrackEditorViewModelから
        /// VolumeLaneControlを探す
        /// </summary>
        /// <param name="track"></param>
        /// <returns></returns>
        public VolumeLaneControl FindVolumeLaneControl(WIVSMTrack track)
        {
            VolumeLaneControl ret = null;
            // Same scan as the track lookup, limited to VolumeLaneControl children.
            foreach (VolumeLaneControl child in xTrackStackPanel.Children.OfType<VolumeLaneControl>())
            {
                if (child.Track != null && child.Track.Equals(track))
                {
                    ret = child;
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// VMMTrackのTrackEditorViewModelと、
        /// VMMVSMTrackのTrackEditorViewModelから
        /// PanpotLaneControlを探す
        /// </summary>
        /// <param name="track"></param>
        /// <returns></returns>
        public PanpotLaneControl FindPanpotLaneControl(WIVSMTrack track)
        {
            PanpotLaneControl ret = null;
            // Same scan as the track lookup, limited to PanpotLaneControl children.
            foreach (PanpotLaneControl child in xTrackStackPanel.Children.OfType<PanpotLaneControl>())
            {
                if (child.Track != null && child.Track.Equals(track))
                {
                    ret = child;
                    break;
                }
            }
            return ret;
        }

        /// <summary>
        /// 指定ポイント下にある、当該TrackViewが表示しているTrackControlを探す。
        /// </summary>
        /// <param name="pt">探す座標</param>
        /// <returns>指定ポイント下にあるTrackControl</returns>
        public FindTrackControlArgs FindTrackControl(Point pt)
        {
            // FindTrackControlArgs is a struct, but the filter lambda captures this local variable
            // itself. The fields it sets are therefore visible in the value returned below.
            FindTrackControlArgs args = new FindTrackControlArgs(null, false);
            VisualTreeHelper.HitTest(xTrackStackPanel,
                        new HitTestFilterCallback((o) =>
                        {
                                // The type check is exact, so only a plain StackPanel such as
                                // xTrackStackPanel marks the point as inside the view. Its own
                                // bounds are not tested, and the search goes on into its children.
                                if (o.GetType() == typeof(StackPanel))
                                {
                                    args.IsInsideView = true;
                                    return HitTestFilterBehavior.ContinueSkipSelf;
                                }

                                // A track row or lane is recorded and its subtree is skipped, so
                                // the result is the row or lane itself rather than a part or
                                // marker inside it.
                                if (o.GetType() == typeof(MidiTrackControl))
                                {
                                    args.TrackControl = o as TrackControlLaneControlBase;
                                    return HitTestFilterBehavior.ContinueSkipSelfAndChildren;
                                }

                                if (o.GetType() == typeof(AudioTrackControl))
                                {
                                    args.TrackControl = o as TrackControlLaneControlBase;
                                    return HitTestFilterBehavior.ContinueSkipSelfAndChildren;
                                }

                                if (o.GetType() == typeof(VolumeLaneControl))
                                {
                                    args.TrackControl = o as TrackControlLaneControlBase;
                                    return HitTestFilterBehavior.ContinueSkipSelfAndChildren;
                                }

                                if (o.GetType() == typeof(PanpotLaneControl))
                                {
                                    args.TrackControl = o as TrackControlLaneControlBase;
                                    return HitTestFilterBehavior.ContinueSkipSelfAndChildren;
                                }

                                // Any other visual, such as the bottom margin Border, is skipped
                                // together with its children. TrackControl stays null when the
                                // point lies only over such elements.
                                return HitTestFilterBehavior.ContinueSkipSelfAndChildren;
                            }),
                        new HitTestResultCallback((r) =>
                            {
                                return HitTestResultBehavior.Stop;
                            }),
                        new PointHitTestParameters(pt));

            // A null TrackControl with IsInsideView true means the point is in the panel but over
            // no row or lane. GetTrackIndex treats a null TrackControl as a position below the
            // last track.
            return args;
        }

        /// <summary>
        /// Only exact UIMidiPart and UIAudioPart visuals are tested themselves, without their
        /// children; every other visual is passed through to its children. The list therefore holds
        /// the parts that intersect rc, and Continue keeps collecting after each hit.
        /// </summary>
        public List<Control> FindUIControls(Rect rc)
        {
            List<Control> hitCtrls = new List<Control>();
            VisualTreeHelper.HitTest(xTrackStackPanel,
                       new HitTestFilterCallback((result) =>
                        {
                            if (result.GetType() == typeof(UIMidiPart))
                                return HitTestFilterBehavior.ContinueSkipChildren;
                            if (result.GetType() == typeof(UIAudioPart))
                                return HitTestFilterBehavior.ContinueSkipChildren;
                            return HitTestFilterBehavior.ContinueSkipSelf;
                        }),
                       new HitTestResultCallback((result) =>
                        {
                            var control = result.VisualHit as Control;
                            if (control != null)
                                hitCtrls.Add(control);
                            return HitTestResultBehavior.Continue;
                        }),
                       new GeometryHitTestParameters(new RectangleGeometry(rc)));
            return hitCtrls;
        }

        /// <summary>
        /// Maps a y coordinate in panel space to a sequence track index. It returns -1 when the
        /// panel has no children, the point is above it, or no view model or sequence is set.
        /// </summary>
        public int GetTrackIndex(double ptY)
        {
            if (xTrackStackPanel.Children.Count <= 0)
                return -1;

            // リストの位置より高ければ無視
            if (ptY < 0)
                return -1;

            if (!(DataContext is TrackEditorViewModel vm))
                return -1;

            if (!(vm.VSMSequence is WIVSMSequence vseq))
                return -1;

            // リストの位置のトラックを返す
            var result = FindTrackControl(new Point(0, ptY));
            if (result.TrackControl != null && result.TrackControl.Track != null)
            {
                // IndexOf gives a nullable result, so a track the sequence no longer contains
                // yields -1.
                if (vseq.IndexOf(result.TrackControl.Track) is ulong utmp)
                    return (int)utmp;
                return -1;
            }

            // リストの位置よりトラックが少なければ、最終要素から下にあると判定する
            var lastTrackCtrl = xTrackStackPanel.Children.OfType<TrackControlLaneControlBase>().LastOrDefault();
            if (lastTrackCtrl == null)
                return -1;

            // The last control's top relative to the panel is the difference of their screen
            // positions, scaled by App.DpiScaleFactor.Y. Adding its height gives the panel y of
            // the bottom of the last row.
            var p = (Point)(lastTrackCtrl.PointToScreen(zeroPoint) - xTrackStackPanel.PointToScreen(zeroPoint));
            double maxPosY = (p.Y * App.DpiScaleFactor.Y) + lastTrackCtrl.ActualHeight;
            // Each full TrackLaneHeight below that bottom adds one index past the existing tracks,
            // and the distance is truncated before dividing. With maxPosY 300 and three tracks,
            // ptY 420 gives (int)120 / 50 = 2, so the result is 5. ptY 320 gives 0 + 3 = 3, the
            // first index after the last track.
            return ((int)(ptY - maxPosY) / (int)TrackLaneHeight) + (int)vseq.NumTrack;
        }

        /// <summary>
        /// Returns breakpoints of volume and panpot lanes whose hit box intersects rc. rc is
        /// converted to ticks horizontally but stays in panel pixels vertically. Lane tops come
        /// from summing the heights of the children in panel order. Rect is a struct, so the
        /// caller's rectangle is not changed.
        /// </summary>
        public List<LaneBreakPoint> FindBreakPoints(Rect rc)
        {
            var ret = new List<LaneBreakPoint>();

            var vm = DataContext as TrackEditorViewModel;
            if (vm == null)
                return ret;

            // The right edge is converted before rc.X is overwritten, because changing X would
            // shift Right. For example, if 100 px maps to tick 480 and 300 px to tick 1440, rc
            // becomes X 480 with width 960.
            double rightTick = (double)vm.CalcViewPositionToTick(rc.Right, QuantizeStrategy.None).Value;
            rc.X = (double)vm.CalcViewPositionToTick(rc.X, QuantizeStrategy.None).Value;
            rc.Width = rightTick - rc.X;

            // nominalHeight is the running top of the current child, because the order of the
            // panel's children is their vertical order.
            double nominalHeight = 0;
            var bpRect = new Rect();

            foreach (var child in xTrackStackPanel.Children)
            {
                if (child is TrackControlBase)
                {
                    var tc = child as TrackControlBase;
                    // Track rows add only their height here; parts under a rectangle are found by
                    // FindUIControls instead.
                    nominalHeight += tc?.ActualHeight ?? 0;
                }
                else if (child is VolumeLaneControl)
                {
                    var vl = child as VolumeLaneControl;
                    // Lanes with zero height, as folded lanes are sized, hold no visible markers
                    // and add nothing to the running top.
                    if (vl == null || vl.ActualHeight == 0)
                        continue;
                    var bps = vl.xLane?.Bps;
                    if (bps != null)
                    {
                        for (int i = 0; i < bps.Count; i++)
                        {
                            var bp = bps[i];
                            if (bp == null)
                                continue;
                            // The marker's pixel width is converted to ticks. The box is moved
                            // back by half of that value so it is centred on the point's tick, and
                            // the full value becomes its width.
                            var halfWidthTick = vm.CalcViewPositionToTick(bp.ActualWidth, QuantizeStrategy.None);
                            bpRect.X = (double)(bp.RelPosTick.Value - halfWidthTick.Value / 2);
                            // The value is mapped linearly, with Minimum at the lane bottom and
                            // Maximum at the top, then raised by half the marker height to centre
                            // the box. For a 100 px lane with range 0 to 1000, a value of 250 puts
                            // the marker centre 100 - 0.1 * 250 = 75 px below the lane top.
                            bpRect.Y = nominalHeight + (vl.ActualHeight - (((vl.ActualHeight) / (bp.Maximum - bp.Minimum)) * (bp.Value - bp.Minimum))) - (bp.ActualHeight / 2);
                            bpRect.Width = (double)halfWidthTick.Value;
                            bpRect.Height = bp.ActualHeight;
                            if (rc.IntersectsWith(bpRect))
                                ret.Add(bp);
                        }
                        nominalHeight += vl.ActualHeight;
                    }
                }
                else if (child is PanpotLaneControl)
                {
                    var pl = child as PanpotLaneControl;
                    if (pl == null || pl.ActualHeight == 0)
                        continue;
                    var bps = pl.xLane?.Bps;
                    if (bps != null)
                    {
                        for (int i = 0; i < bps.Count; i++)
                        {
                            var bp = bps[i];
                            if (bp == null)
                                continue;
                            var halfWidthTick = vm.CalcViewPositionToTick(bp.ActualWidth, QuantizeStrategy.None);
                            // Panpot values are mirrored within their range before the same
                            // mapping, so larger values land lower in the lane than volume values
                            // would. For range -64 to 64, a value of 32 becomes 64 - (32 + 64) =
                            // -32.
                            var reverseValue = bp.Maximum - (bp.Value - bp.Minimum);
                            bpRect.X = (double)(bp.RelPosTick.Value - halfWidthTick.Value / 2);
                            bpRect.Y = nominalHeight + (pl.ActualHeight - (((pl.ActualHeight) / (bp.Maximum - bp.Minimum)) * (reverseValue - bp.Minimum))) - (bp.ActualHeight / 2);
                            bpRect.Width = (double)halfWidthTick.Value;
                            bpRect.Height = bp.ActualHeight;
                            if (rc.IntersectsWith(bpRect))
                                ret.Add(bp);
                        }
                        nominalHeight += pl.ActualHeight;
                    }
                }
            }

            return ret;
        }

    }
}
