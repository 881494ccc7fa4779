/*
 * Erases directly drawn pitch between the mouse-down X and the release X in the active part. Moves
 * redraw the erase preview and pass the pointer position to the view model's drag-scroll
 * properties. On release both X positions become ticks, the range is cleared inside a score edit
 * and a Transaction, and Mode returns to Idle.
 */
using Microsoft.Xaml.Behaviors;
using System.Windows;
using Ralleria.VOCALOID.VSM;
using System.Windows.Input;

// ReSharper disable once CheckNamespace
namespace Ralleria.VOCALOID.MusicalEditor;

public class PitchEditEraserBehavior : PianorollViewBehaviorBase
{
    protected override void OnAttached()
    {
        base.OnAttached();

        AssociatedObject.MouseMove += OnMouseMove;
        AssociatedObject.MouseLeftButtonUp += OnMouseLeftButtonUp;
        AssociatedObject.LostMouseCapture += OnLostMouseCapture;
    }

    protected override void OnDetaching()
    {
        base.OnDetaching();

        AssociatedObject.MouseMove -= OnMouseMove;
        AssociatedObject.MouseLeftButtonUp -= OnMouseLeftButtonUp;
        AssociatedObject.LostMouseCapture -= OnLostMouseCapture;
    }

    private void OnMouseMove(object sender, MouseEventArgs e)
    {
        if (Mode != BehaviorMode.PitchEditEraser)
        {
            return;
        }

        var vm = MusicalEditorVM;
        if (vm is null)
        {
            return;
        }
        
        Point p = e.GetPosition(AssociatedObject);
        
        AssociatedObject.UpdateErasePitchCurve(p, MouseDownPoint);
        vm.HorizontalDragScroll = p.X;
        vm.VerticalDragScroll = p.Y;
    }

    private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        if (Mode != BehaviorMode.PitchEditEraser)
        {
            return;
        }

        // Cleanup that ends the erase preview, clears the nominees, resets mode and cursor and
        // releases capture. error() runs it too, so paths that call error() return right away.
        void finish()
        {
            AssociatedObject.EndErasePitchCurve();
            AssociatedObject.ClearNominees();
            Mode = BehaviorMode.Idle;
            AssociatedObject.Cursor = null;
            AssociatedObject.ReleaseMouseCapture();
        }

        void error()
        {
            MessageBoxDeliverer.GeneralError(
                Properties.Resources.MsgBox_Edit_Pitch_Error);
            finish();
        }

        var vm = MusicalEditorVM;
        if (vm?.VSMSequence is not WIVSMSequence sequence ||
            vm.ActivePart is not WIVSMMidiPart part)
        {
            return;
        }

        Point p = e.GetPosition(AssociatedObject);
        VSMAbsTick beginTick = VSMAbsTick.Zero;
        VSMAbsTick endTick = VSMAbsTick.Zero;
        // Orders the two ticks so beginTick comes from the left position whatever the drag
        // direction. With no horizontal movement both stay Zero and nothing is erased.
        if (p.X - MouseDownPoint.X > 0)
        {
            beginTick = vm.CalcViewPositionToTick(
                MouseDownPoint.X,
                QuantizeStrategy.None);
            endTick = vm.CalcViewPositionToTick(p.X,
                QuantizeStrategy.None);
        }
        else if (p.X - MouseDownPoint.X < 0)
        {
            beginTick = vm.CalcViewPositionToTick(p.X,
                QuantizeStrategy.None);
            endTick = vm.CalcViewPositionToTick(
                MouseDownPoint.X,
                QuantizeStrategy.None);
        }

        // Also skipped when both X positions convert to the same tick.
        if (beginTick != endTick)
        {
            bool editEnabled = part.BeginScoreEdit();

            MinMaxCalculator<VSMAbsTick> minMaxCalculator =
                new MinMaxCalculator<VSMAbsTick>();
            minMaxCalculator.Append(beginTick);
            minMaxCalculator.Append(endTick);

            using (Transaction tx = new Transaction(sequence))
            {
                // ClearDirectPitches takes ticks relative to the part start. For a part at
                // absolute tick 1920 and a drag from 2400 back to 2000, it gets 80 and 480.
                tx.Result = part.ClearDirectPitches(beginTick - part.AbsBeginTick,
                    endTick - part.AbsBeginTick);

                if (editEnabled)
                {
                    // The score edit is updated over the min..max of the two ticks as
                    // part-relative ints and then ended, but only when clearing succeeded.
                    // Otherwise it is cancelled.
                    if (tx.Result &&
                        minMaxCalculator.Min is VSMAbsTick start &&
                        minMaxCalculator.Max is VSMAbsTick end)
                    {
                        part.UpdateScoreEdit(false,
                            (int)(start - part.AbsBeginTick),
                            (int)(end - part.AbsBeginTick));
                        part.EndScoreEdit();
                    }
                    else
                    {
                        part.CancelScoreEdit();
                    }
                }
                
                if (!tx.Result)
                {
                    error();
                    return;
                }
            }
        }

        finish();
    }

    /// <summary>
    /// Resets the preview, nominees, mode and cursor like finish(), but does not release capture or
    /// touch the part.
    /// </summary>
    private void OnLostMouseCapture(object sender, MouseEventArgs e)
    {
        if (Mode != BehaviorMode.PitchEditEraser)
        {
            return;
        }

        AssociatedObject.EndErasePitchCurve();
        AssociatedObject.ClearNominees();
        Mode = BehaviorMode.Idle;
        AssociatedObject.Cursor = null;
    }
}
