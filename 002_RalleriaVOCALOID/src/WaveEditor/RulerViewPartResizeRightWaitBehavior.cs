/*
 * Handles the pause between pressing on a part's right-edge zone and either dragging or releasing.
 * In PartResizeRightWait state, the first mouse move draws the resize rectangle from the part's
 * start and length, sets the cursor and switches to PartResizeRight, whose behavior then runs the
 * drag. A release without movement switches to SongPositionJump instead.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Reactive.Subjects;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Windows.Threading;

using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.WaveEditor
{
    /// <summary>
    /// パート終点サイズ変更開始待機場所でのマウスイベント処理
    /// </summary>
    public class RulerViewPartResizeRightWaitBehavior : RulerViewBehaviorBase
    {
        protected override void OnAttached()
        {
            base.OnAttached();

            this.AssociatedObject.MouseMove += OnMouseMove;
            this.AssociatedObject.MouseLeftButtonUp += OnMouseLeftButtonUp;
            this.AssociatedObject.LostMouseCapture += OnLostMouseCapture;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            this.AssociatedObject.MouseMove -= OnMouseMove;
            this.AssociatedObject.MouseLeftButtonUp -= OnMouseLeftButtonUp;
            this.AssociatedObject.LostMouseCapture -= OnLostMouseCapture;
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (Mode != BehaviorMode.PartResizeRightWait)
            {
                return;
            }

            // With no target part the move is ignored and the state stays waiting.
            WIVSMAudioPart? part = TargetPart?.AudioPart;
            if (part is null)
            {
                return;
            }

            AssociatedObject.BeginPartResizeRectangle(WaveEditorViewModel.ActiveTrack, part.AbsBeginTick, part.DurationTick);
            // This is the same Alt test the drag uses, so the cursor is right from the first move.
            if (Keyboard.Modifiers == ModifierKeys.Alt)
            {
                this.AssociatedObject.Cursor = VocCursors.TimeStretch;
            }
            else
            {
                this.AssociatedObject.Cursor = Cursors.SizeWE;
            }
            Mode = BehaviorMode.PartResizeRight;
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (Mode != BehaviorMode.PartResizeRightWait)
            {
                return;
            }

            // Without a target part the release leaves Mode unchanged.
            if (TargetPart is not null)
            {
                Mode = BehaviorMode.SongPositionJump;
            }
        }

        private void OnLostMouseCapture(object sender, MouseEventArgs e)
        {
            if (Mode != BehaviorMode.PartResizeRightWait)
            {
                return;
            }

            // Losing capture while waiting cancels back to Idle without drawing anything.
            Mode = BehaviorMode.Idle;
        }

    }
}
