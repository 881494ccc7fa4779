/*
 * Handles the time between pressing on a time signature and deciding whether the press is a drag
 * or a click, while Mode is TimeSigDragWait. If the pointer moves out of RectAsobiOnView, the
 * selected time signatures are copied into TimeSigs, an empty drag preview is shown, and Mode
 * passes to TimeSigsDrag, whose behavior takes over the following mouse events. If the button is
 * released first, an already selected time signature becomes the only selection, unless Ctrl is
 * held. Losing capture just returns to Idle.
 */
#nullable enable

using Microsoft.Xaml.Behaviors;
using System;
using System.Buffers;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor
{
    public class TimeSigTrackViewTimeSigDragWaitBehavior : TimeSigTrackViewBehaviorBase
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
            if (Mode != BehaviorMode.TimeSigDragWait)
                return;
            if (_vm is not { VSMSequence: { } vmSeq })
                return;

            // Moves that stay inside RectAsobiOnView count as jitter of the click and do not start
            // a drag.
            Rect rectAsobi = RectAsobiOnView;
            if (rectAsobi.Contains(e.GetPosition(AssociatedObject)))
                return;

            // range selection
            TimeSigs = new TimeSigList(vmSeq.SelectedTimeSigs);

            // dragging
            AssociatedObject.SetDragTimeSigs(new DragTimeSigs {
                State = DragTimeSigsState.Drag,
                PosBarDiff = 0,
                TimeSigs = TimeSigs,
            });
            // Ctrl held at this moment only picks the cursor; whether the drop copies or moves is
            // checked again on release by the drag behavior.
            AssociatedObject.Cursor = ((Keyboard.Modifiers & ModifierKeys.Control) != (ModifierKeys)0) ? VocCursors.Duplicate : Cursors.Hand;
            // After this switch the drag handlers react and this behavior's handlers return early.
            // TimeSigs, set above, is the list the drag works on.
            Mode = BehaviorMode.TimeSigsDrag;

        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (Mode != BehaviorMode.TimeSigDragWait)
                return;
            if (_vm?.Sequence is not { } seq)
                return;

            // Only a plain click on a time signature that is already selected gets here. It clears
            // every track editor selection and then reselects just this one.
            if (!IsPressedCtrlKey && UITimeSig is {IsSelected: true})
            {
                using (new SelectionNotifier(seq))
                {
                    seq.SelectAllTrackEditorEvents(false);

                    if (UITimeSig.TimeSig is not null)
                        UITimeSig.TimeSig.IsSelected = true;

                    // The view is refreshed inside the SelectionNotifier scope, after the
                    // selection has changed.
                    _vm.DoUpdateView(this, UpdateViewTypeFlag.AllParameterSelectionChanged);

                    // 選択中のアクティブパートを解除する。
                    // 但し、Sequence.HasActiveTrackの条件に合致しているときのみ
                    if (seq.HasActiveTrack)
                    {
                        _vm.ChangeActivePartAndTrack();
                    }
                }
            }
            // Capture is released and Mode reset whether or not the selection changed, so a click
            // without a drag ends the gesture.
            AssociatedObject.ReleaseMouseCapture();
            Mode = BehaviorMode.Idle;
        }

        private void OnLostMouseCapture(object sender, MouseEventArgs e)
        {
            if (Mode != BehaviorMode.TimeSigDragWait)
                return;
            Mode = BehaviorMode.Idle;
        }
    }
}
