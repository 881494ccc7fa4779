/*
 * Shared idle-state handling for the tempo track: a hover refresh of cursor and tooltip, plus
 * button and key handlers that every subclass inherits. A left press in Idle stops the event when
 * tempo editing is disabled, and pauses auto scroll during playback. A right press on an
 * unselected tempo point makes it the only selection. While the view holds mouse capture, keys are
 * swallowed and Escape releases the capture, which sends the active drag behavior through its
 * LostMouseCapture handler.
 */
using System.Windows;
using System.Windows.Input;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor
{
    public class TempoTrackViewIdleBehaviorBase : TempoTrackViewBehaviorBase
    {
        /// <summary>
        /// Away from any tempo point, the cursor falls back to DefaultCursor (set by the attached
        /// idle subclass) and the tooltip hides. Over a point, Arrow and Scissors show a hand with
        /// the tooltip, Pencil shows the pencil, and any other edit mode clears the cursor to the
        /// inherited one.
        /// </summary>
        protected void ChangeCursorMouseOver(MouseEventArgs args)
        {
            if (args == null)
                return;

            var mainVM = MainVM;
            if (mainVM == null)
                return;

            // Hit testing uses canvas grid coordinates, not view coordinates.
            Point pt = args.GetPosition(AssociatedObject.xCanvasGrid);
            TempoBreakPoint tempoBreakPoint = AssociatedObject.FindTempoBreakPoint(pt);
            if (tempoBreakPoint == null)
            {
                AssociatedObject.Cursor = DefaultCursor;
                AssociatedObject.xToolTip.Visibility = Visibility.Hidden;
                return;
            }

            switch (mainVM.EditorMode.Mode)
            {
                case EditMode.Arrow:
                case EditMode.Scissors:
                    AssociatedObject.Cursor = Cursors.Hand;
                    AssociatedObject.UpdateToolTip(tempoBreakPoint, pt);
                    break;
                case EditMode.Pencil:
                    AssociatedObject.Cursor = VocCursors.Pencil;
                    break;
                default:
                    AssociatedObject.Cursor = null;
                    break;
            }
        }

        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.MouseLeftButtonDown += OnMouseLeftButtonDown;
            AssociatedObject.MouseRightButtonDown += OnMouseRightButtonDown;
            AssociatedObject.KeyDown += OnKeyDown;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            AssociatedObject.MouseLeftButtonDown -= OnMouseLeftButtonDown;
            AssociatedObject.MouseRightButtonDown -= OnMouseRightButtonDown;
            AssociatedObject.KeyDown -= OnKeyDown;
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Mode != BehaviorMode.Idle)
                return;

            var mainVM = MainVM;
            if (mainVM == null)
                return;

            var trackEditorVM = AssociatedObject.DataContext as TrackEditorViewModel;
            if (trackEditorVM == null)
                return;

            // This handler is added before the subclasses' own press handlers, so marking the
            // event handled keeps them from running. As a result, no edit gesture starts when
            // tempo editing is off. The auto scroll check below still runs.
            if (!trackEditorVM.CanEditTempo)
                e.Handled = true;

            AudioPlayer player = App.AudioPlayer;
            // Only while playing and not recording, and only if the track editor's auto scroll is
            // On. The main view model is then switched to TemporaryOff.
            if (player != null && player.IsPlaying && !mainVM.IsRecording && trackEditorVM.AutoScrollMode == AutoScrollMode.On)
            {
                mainVM.AutoScrollMode = AutoScrollMode.TemporaryOff;
            }
        }

        private void OnMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Mode != BehaviorMode.Idle)
                return;

            if (vm == null)
                return;

            Sequence seq = vm.Sequence;
            if (seq == null)
                return;

            Point pt = e.GetPosition(AssociatedObject.xCanvasGrid);
            TempoBreakPoint tempoBreakPoint = AssociatedObject.FindTempoBreakPoint(pt);

            using (new SelectionNotifier(seq))
            {
                // Right-clicking a tempo that is already selected keeps the current selection. An
                // unselected one replaces the whole selection and triggers a view update.
                if (tempoBreakPoint?.Tempo != null && !tempoBreakPoint.Tempo.IsSelected)
                {
                    seq.SelectAllTrackEditorEvents(false);
                    tempoBreakPoint.Tempo.IsSelected = true;
                    vm.DoUpdateView(this, UpdateViewTypeFlag.AllParameterSelectionChanged, null, null);
                }
            }
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            // While a drag holds capture, every key is marked handled. Escape also releases
            // capture, which raises LostMouseCapture and lets the active behavior return to Idle.
            if (AssociatedObject.IsMouseCaptured)
            {
                if (e.Key == Key.Escape)
                    AssociatedObject.ReleaseMouseCapture();

                e.Handled = true;
                return;
            }

            switch (e.Key)
            {
                // Arrow keys are marked handled even when no drag is running, so they go no
                // further along the route.
                case Key.Left:
                case Key.Up:
                case Key.Right:
                case Key.Down:
                    e.Handled = true;
                    break;
            }
        }
    }
}
