/*
 * Drives the pencil tool's idle state. Its default cursor is the pencil, and a hand is shown over
 * an existing time signature. A left press captures the mouse and records the press data the same
 * way as the arrow tool. On empty space it clears every selection whether or not Ctrl is held, and
 * moves to TimeSigWrite. On a time signature it stores that time signature and moves to
 * IsDoubleClick, so a press on an existing one is handled as a selection or an edit, not as a new
 * entry.
 */
using System.Windows.Input;
using System.Windows;
using System.Numerics;
using System.Reflection.Metadata;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor
{
    /// <summary>
    /// タイムシグネチャトラックビューの鉛筆ツールの通常状態のビヘイビア
    /// </summary>
    public class TimeSigTrackViewPencilIdleBehavior : TimeSigTrackViewIdleBehaviorBase
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.MouseMove += OnMouseMove;
            AssociatedObject.MouseLeftButtonDown += OnMouseLeftButtonDown;
            // The cursor is set before the synthetic move so that the move already shows the
            // pencil away from time signatures.
            DefaultCursor = VocCursors.Pencil;
            InvokeMouseMove();
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.MouseMove -= OnMouseMove;
            AssociatedObject.MouseLeftButtonDown -= OnMouseLeftButtonDown;
            // Resetting on detach keeps the next tool from inheriting the pencil cursor.
            DefaultCursor = null;
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (Mode != BehaviorMode.Idle) return;
            ChangeCursorMouseOver(e);
        }

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Mode != BehaviorMode.Idle) return;
            var vm = _vm;
            var seq = vm?.Sequence;
            if (vm == null || seq == null) return;
            // If capture fails, nothing is recorded and the mode stays Idle.
            if (!AssociatedObject.CaptureMouse()) return;
            using (var selectionNotifier = new SelectionNotifier(seq))
            {
                IsPressedCtrlKey = (Keyboard.Modifiers & ModifierKeys.Control) != 0;
                PtDownOnView = e.GetPosition(AssociatedObject);
                RectAsobiOnView = new Rect(PtDownOnView.X, PtDownOnView.Y, 0, 0);
                // Example: a press at (50, 10) gives the slack box (48, 8, 4, 4).
                RectAsobiOnView = Rect.Inflate(RectAsobiOnView, SizeAsobi);
                // ビュー上の始点をキャンバスグリッド上の始点に変換し、
                // それで探したキャンバスグリッド上のタイムシグネチャを保持する(ドラッグで使う為)
                PtDownOnViewCanvasGrid = e.GetPosition(AssociatedObject.xCanvasGrid);
                var uiTimeSig = AssociatedObject.FindUITimeSig(PtDownOnViewCanvasGrid);
                if (uiTimeSig == null)
                {
                    // The Ctrl state recorded above is not used in this branch, so the selection
                    // is cleared either way.
                    seq.SelectAllTrackEditorEvents(false);
                    vm.DoUpdateView(this, UpdateViewTypeFlag.AllParameterSelectionChanged);
                    UITimeSig = null;
                    Mode = BehaviorMode.TimeSigWrite;
                }
                else
                {
                    UITimeSig = uiTimeSig;
                    if (uiTimeSig.TimeSig != null)
                    {
                        // The UI element takes its selected flag from the model before the next
                        // press is handled.
                        UITimeSig.IsSelected = uiTimeSig.TimeSig.IsSelected;
                    }
                    Mode = BehaviorMode.IsDoubleClick;
                }
            }
        }
    }
}
