/*
 * Handles a press on an existing master volume breakpoint until it is known to be either a drag or
 * a click. Moving the pointer out of RectAsobiOnView creates the move nominee and switches to
 * BreakPointMove. Releasing before that only adjusts selection. Each handler checks for
 * BreakPointMoveWait, so the first deciding event ends this stage.
 */
using System;
using System.Windows;
using System.Windows.Input;

using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor
{
    public class MasterTrackViewBreakPointMoveWaitBehavior : MasterTrackViewBehaviorBase
    {
        protected override void OnAttached()
        {
            base.OnAttached();

            this.AssociatedObject.MouseMove += this.OnMouseMove;
            this.AssociatedObject.MouseLeftButtonUp += this.OnMouseLeftButtonUp;
            this.AssociatedObject.LostMouseCapture += this.OnLostMouseCapture;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            this.AssociatedObject.MouseMove -= this.OnMouseMove;
            this.AssociatedObject.MouseLeftButtonUp -= this.OnMouseLeftButtonUp;
            this.AssociatedObject.LostMouseCapture -= this.OnLostMouseCapture;
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (Mode != BehaviorMode.BreakPointMoveWait) return;
            if (TargetBreakPoint == null) return;

            AssociatedObject.xToolTip.Visibility = Visibility.Collapsed;

            // Small movements inside RectAsobiOnView do not start a drag, but the tool tip has
            // already been hidden.
            if (RectAsobiOnView.Contains(e.GetPosition(AssociatedObject))) return;

            // targetNomineeBreakPoint is filled here by ref, and the move stage later passes it to
            // UpdateMouseCursorGuide.
            AssociatedObject.CreateMoveNominee(TargetBreakPoint, ref targetNomineeBreakPoint);

            AssociatedObject.Cursor = ((Keyboard.Modifiers & ModifierKeys.Alt) != 0)
                                    ? VocCursors.Duplicate
                                    : Cursors.Hand;

            Mode = BehaviorMode.BreakPointMove;
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (Mode != BehaviorMode.BreakPointMoveWait) return;

            TrackEditorViewModel? vm = VM;
            if (vm is null || vm.Sequence is not Sequence seq || TargetBreakPoint is null || TargetBreakPoint.MasterVolume is not WIVSMMasterVolume m) return;

            // Declared with using, so the notifier lives until the method returns and spans every
            // selection change below.
            using var selNoti = new SelectionNotifier(seq);

            // A plain click on an already selected point narrows the selection to this master
            // volume, clearing other selected events first. A plain click on an unselected point
            // changes no selection here.
            if (!IsPressedCtrlKey && TargetBreakPoint.IsSelected)
            {
                // 他のトラックやパーツに選択状態があれば解除する
                seq.SelectAllTrackEditorEvents(false);

                TargetBreakPoint.MasterVolume.IsSelected = true;
                VM.DoUpdateView(this, UpdateViewTypeFlag.AllParameterSelectionChanged);

                if (seq.HasActiveTrack)
                {
                    VM.ChangeActivePartAndTrack();
                }
            }
            else if (IsPressedCtrlKey)
            {
                // With Ctrl, a point that was selected before the press is deselected; otherwise
                // its current selection is left as it is.
                if (OrgIsSelected)
                {
                    TargetBreakPoint.MasterVolume.IsSelected = false;
                }
                VM.DoUpdateView(this, UpdateViewTypeFlag.MasterVolumeSelectionChanged);
            }

            AssociatedObject.ReleaseMouseCapture();
            Mode = BehaviorMode.Idle;
        }

        private void OnLostMouseCapture(object sender, MouseEventArgs e)
        {
            if (Mode != BehaviorMode.BreakPointMoveWait) return;
            Mode = BehaviorMode.Idle;
        }
    }
}
