/*
 * Opens an editor for a new time signature at the pressed bar when the left button goes down while
 * Mode is TimeSigWrite. The new entry takes its numerator and denominator from the time signature
 * in effect before that bar. If there is none, it falls back to the sequence default. It is then
 * handed to SetEditableTimeSig. Mode goes back to Idle on press, on release or on lost capture.
 */
#nullable enable

using Microsoft.Xaml.Behaviors;
using System.Buffers;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor
{
    public class TimeSigTrackViewTimeSigWriteBehavior : TimeSigTrackViewIdleBehaviorBase
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.MouseLeftButtonDown += OnMouseLeftButtonDown;
            AssociatedObject.MouseLeftButtonUp += OnMouseLeftButtonUp;
            AssociatedObject.LostMouseCapture += OnLostMouseCapture;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.MouseLeftButtonDown -= OnMouseLeftButtonDown;
            AssociatedObject.MouseLeftButtonUp -= OnMouseLeftButtonUp;
            AssociatedObject.LostMouseCapture -= OnLostMouseCapture;
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Mode != BehaviorMode.TimeSigWrite)
                return;
            if (MainVM is not { VSMSequence: { } vmSeq } vmMain)
                return;

            // The bar comes from the stored press point PtDownOnViewCanvasGrid, not from the event
            // arguments.
            int posBar = AssociatedObject.PointToBar(PtDownOnViewCanvasGrid);
            // A null result means no time signature comes before posBar, which selects the default
            // branch below.
            WIVSMTimeSig? timeSigUnder = vmMain.GetTimeSigBeforePosBar(posBar);

            EditableTimeSig editableTimeSig = new EditableTimeSig
            {
                PosBar = posBar,
            };
            if (timeSigUnder is not null)
            {
                editableTimeSig.Numer = timeSigUnder.Value.Numer;
                editableTimeSig.Denom = timeSigUnder.Value.Denom;
            }
            else
            {
                editableTimeSig.Numer = vmSeq.DefaultTimeSigValue.Numer;
                editableTimeSig.Denom = vmSeq.DefaultTimeSigValue.Denom;
            }
            AssociatedObject.SetEditableTimeSig(editableTimeSig);

            // Idle is set before capture is released. The LostMouseCapture event raised by
            // ReleaseMouseCapture then finds a different mode and returns at once.
            Mode = BehaviorMode.Idle;
            AssociatedObject.ReleaseMouseCapture();
        }

        /// <summary>
        /// Only reached when the press handler returned early, for example with no main view model
        /// or no sequence. Mode is still TimeSigWrite then, so this clears it.
        /// </summary>
        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (Mode != BehaviorMode.TimeSigWrite)
                return;
            Mode = BehaviorMode.Idle;
            AssociatedObject.ReleaseMouseCapture();
        }

        private void OnLostMouseCapture(object sender, MouseEventArgs e)
        {
            if (Mode != BehaviorMode.TimeSigWrite)
                return;
            Mode = BehaviorMode.Idle;
        }
    }
}
