/*
 * Turns a left-button release into a range selection of control parameters in the parameter view.
 * It only acts while the inherited Mode is ParameterShiftSelect. The anchor is the first item
 * already selected, and the clicked item is the other end of the range. Velocity and Mouth lanes
 * select per-note bars by their notes' absolute ticks, and every other lane selects controller
 * breakpoints of the part by relative tick. Each exit path returns Mode to Idle and releases mouse
 * capture. Losing capture mid-gesture also resets Mode, so the view never stays stuck in
 * shift-select.
 */
using Ralleria.VOCALOID.VSM;
using System.Windows;
using System.Windows.Input;

using Ralleria.VOCALOID;
namespace Ralleria.VOCALOID.MusicalEditor
{
    public class ParameterViewParameterShiftSelectBehavior : ParameterViewBehaviorBase
    {
        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.MouseLeftButtonUp += OnMouseLeftButtonUp;
            AssociatedObject.LostMouseCapture += OnLostMouseCapture;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            AssociatedObject.MouseLeftButtonUp -= OnMouseLeftButtonUp;
            AssociatedObject.LostMouseCapture -= OnLostMouseCapture;
        }

        #region Event handler

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Every handler here is gated on the shared Mode, so releases that belong to other
            // behaviors on the same element are ignored.
            if (Mode != BehaviorMode.ParameterShiftSelect)
            {
                return;
            }

            // Without a view model or an active part there is nothing to select, so the gesture is
            // dropped without sending a view update.
            if (!(AssociatedObject.DataContext is MusicalEditorViewModel viewModel) || viewModel.ActivePart == null)
            {
                Mode = BehaviorMode.Idle;
                AssociatedObject.ReleaseMouseCapture();
                return;
            }

            WIVSMMidiPart? part = viewModel.ActivePart;
            WIVSMMidiController? head;
            // The control parameter list comes from the UI element found for the active part; if
            // it is missing or empty, the gesture ends without change.
            List<ControlParameter>? ctrls = AssociatedObject.FindUIControlParameter(part)?.Ctrls;
            if (ctrls == null || ctrls.Count == 0)
            {
                Mode = BehaviorMode.Idle;
                AssociatedObject.ReleaseMouseCapture();
                return;
            }

            Point p = e.GetPosition(AssociatedObject);
            // Velocity and Mouth are shown as bars tied to notes and are hit-tested as bars; every
            // other type is handled as controller breakpoints in the else branch.
            if (AssociatedObject.ControlParameterType == ControlParameterTypeEnum.Velocity ||
                AssociatedObject.ControlParameterType == ControlParameterTypeEnum.Mouth)
            {
                // If no bar is under the pointer, no selection changes, but the view update and
                // mode reset at the end still run.
                Bar? bar = AssociatedObject.FindBarParameter(p);
                if (bar != null)
                {
                    WIVSMMidiPart? bp = bar.Note?.Parent;
                    if (bp == null)
                    {
                        Mode = BehaviorMode.Idle;
                        AssociatedObject.ReleaseMouseCapture();
                        return;
                    }

                    // Only bars whose note belongs to the same part as the clicked bar take part
                    // in the range.
                    List<Bar> bars = new();
                    for (int i = 0; i < ctrls.Count; i++)
                    {
                        if (ctrls[i] is Bar b)
                        {
                            if (b.Note?.Parent == bp)
                            {
                                bars.Add(b);
                            }
                        }
                    }

                    // The anchor is the first selected bar in Ctrls order, which need not be the
                    // one with the earliest tick.
                    Bar? head2 = null;
                    for (int i = 0; i < bars.Count; i++)
                    {
                        if (bars[i].IsSelected)
                        {
                            head2 = bars[i];
                            break;
                        }
                    }

                    // With no anchor the click selects just the clicked bar and leaves the other
                    // bars as they are.
                    if (head2 == null || head2.Note == null)
                    {
                        bar.IsSelected = true;
                    }
                    else if (bar.Note!.AbsPosTick < head2.Note.AbsPosTick)
                    {
                        // Clicked before the anchor. With the click at tick 120 and the anchor at
                        // 480, bars at ticks 120 through 480 are selected and all others are
                        // deselected, including bars that have no note.
                        for (int i = 0; i < bars.Count; i++)
                        {
                            WIVSMNote? dn = bars[i].Note;
                            if (dn != null && bar.Note.AbsPosTick <= dn.AbsPosTick &&
                                dn.AbsPosTick <= head2.Note.AbsPosTick)
                            {
                                bars[i].IsSelected = true;
                            }
                            else
                            {
                                bars[i].IsSelected = false;
                            }
                        }
                    }
                    else
                    {
                        // Clicked at or after the anchor. The range runs from the anchor's tick to
                        // the clicked tick, so an equal tick selects only bars at that tick. Bars
                        // without a note are left unchanged here.
                        for (int i = 0; i < bars.Count; i++)
                        {
                            WIVSMNote? dn = bars[i].Note;
                            if (dn != null)
                            {
                                if (head2.Note.AbsPosTick <= dn.AbsPosTick && dn.AbsPosTick <= bar.Note.AbsPosTick)
                                {
                                    bars[i].IsSelected = true;
                                }
                                else
                                {
                                    bars[i].IsSelected = false;
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                VSMControllerType ct =
                    MusicalEditorViewModel.CtrlParamTypeToVSMControllerType(AssociatedObject
                        .ControlParameterType);
                // A mapped value of -1 means the lane type has no controller type, so there is
                // nothing to range-select.
                if (ct == (VSMControllerType)(-1))
                {
                    Mode = BehaviorMode.Idle;
                    AssociatedObject.ReleaseMouseCapture();
                    return;
                }

                // If no breakpoint is under the pointer, selection is untouched; the update and
                // reset below still happen.
                WIVSMMidiController? bpp = AssociatedObject.FindBreakPointParameter(p)?.Controller;
                if (bpp != null)
                {
                    WIVSMMidiPart? bp = bpp.Parent;
                    if (bp == null)
                    {
                        Mode = BehaviorMode.Idle;
                        AssociatedObject.ReleaseMouseCapture();
                        return;
                    }

                    // The part supplies the anchor for this controller type, so the range is found
                    // within one part and one controller kind.
                    head = bp.HeadSelectedControlParameter(ct);
                    if (head == null)
                    {
                        // Without an anchor, only the clicked breakpoint becomes selected.
                        bpp.Selected = true;
                    }
                    else if (bpp.RelPosTick < head.RelPosTick)
                    {
                        // The part's controllers of this type are walked by index from 0 to the
                        // count minus one, and slots that return null are skipped.
                        ulong num = bp.GetNumController(ct);
                        for (ulong i = 0; i < num; i++)
                        {
                            WIVSMMidiController? ppt = bp.GetController(ct, i);
                            if (ppt != null)
                            {
                                if (bpp.RelPosTick <= ppt.RelPosTick && ppt.RelPosTick <= head.RelPosTick)
                                {
                                    ppt.Selected = true;
                                }
                                else
                                {
                                    ppt.Selected = false;
                                }
                            }
                        }
                    }
                    else
                    {
                        // As with bars, items outside the range are deselected, as when clicking
                        // before the anchor.
                        ulong num = bp.GetNumController(ct);
                        for (ulong i = 0; i < num; i++)
                        {
                            WIVSMMidiController? ppt = bp.GetController(ct, i);
                            if (ppt != null)
                            {
                                if (head.RelPosTick <= ppt.RelPosTick && ppt.RelPosTick <= bpp.RelPosTick)
                                {
                                    ppt.Selected = true;
                                }
                                else
                                {
                                    ppt.Selected = false;
                                }
                            }
                        }
                    }
                }
            }

            // The update is sent after both branches, even when the click hit nothing.
            viewModel.DoUpdateView(this, UpdateViewTypeFlag.ControlParameterSelectionChanged);

            Mode = BehaviorMode.Idle;
            AssociatedObject.ReleaseMouseCapture();
        }

        private void OnLostMouseCapture(object sender, MouseEventArgs e)
        {
            if (Mode != BehaviorMode.ParameterShiftSelect)
            {
                return;
            }

            Mode = BehaviorMode.Idle;
        }

        #endregion
    }
}
