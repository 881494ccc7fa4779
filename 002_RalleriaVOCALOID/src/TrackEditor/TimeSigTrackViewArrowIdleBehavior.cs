/*
 * Drives the arrow tool's idle state. On mouse move it shows a hand over a time signature and the
 * default cursor, null here, elsewhere. A left press captures the mouse, stores the Ctrl state,
 * the press point and the slack box, and hit-tests the canvas grid. Empty space clears the
 * selection unless Ctrl is held and moves to ArrowDragWait. A time signature is remembered and the
 * mode moves to IsDoubleClick. The base class registers its own left-press handler first, so that
 * handler still sees Idle.
 */
using System.Windows.Input;
using System.Windows;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor
{
    /// <summary>
    /// タイムシグネチャトラックビューの矢印ツールの通常状態のビヘイビア
    /// </summary>
    public class TimeSigTrackViewArrowIdleBehavior : TimeSigTrackViewIdleBehaviorBase
    {
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.MouseMove += OnMouseMove;
            AssociatedObject.MouseLeftButtonDown += OnMouseLeftButtonDown;
            // A null default cursor lets the view fall back to the cursor it inherits whenever the
            // pointer is not over a time signature.
            DefaultCursor = null;
            // A synthetic move sets the cursor for the current pointer position at once, without
            // waiting for the user to move the mouse.
            InvokeMouseMove();
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.MouseMove -= OnMouseMove;
            AssociatedObject.MouseLeftButtonDown -= OnMouseLeftButtonDown;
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
                // Example: a press at (100, 40) gives the box (98, 38, 4, 4), because the
                // inflation adds 2 on every side.
                RectAsobiOnView = Rect.Inflate(RectAsobiOnView, SizeAsobi);
                // ビュー上の始点をキャンバスグリッド上の始点に変換し、
                // それで探したキャンバスグリッド上のタイムシグネチャを保持する(ドラッグで使う為)
                PtDownOnViewCanvasGrid = e.GetPosition(AssociatedObject.xCanvasGrid);
                var uiTimeSig = AssociatedObject.FindUITimeSig(PtDownOnViewCanvasGrid);
                if (uiTimeSig == null)
                {
                    if (!IsPressedCtrlKey)
                    {
                        seq.SelectAllTrackEditorEvents(false);
                        vm.DoUpdateView(this, UpdateViewTypeFlag.AllParameterSelectionChanged);
                        // The active part and track change only when the sequence has an active
                        // track.
                        if (seq.HasActiveTrack)
                        {
                            vm.ChangeActivePartAndTrack();
                        }
                    }
                    UITimeSig = null;
                    Mode = BehaviorMode.ArrowDragWait;
                }
                else
                {
                    UITimeSig = uiTimeSig;
                    if (uiTimeSig.TimeSig != null)
                    {
                        // The UI element takes its selected flag from the model, so it matches the
                        // model before any drag.
                        UITimeSig.IsSelected = uiTimeSig.TimeSig.IsSelected;
                    }
                    Mode = BehaviorMode.IsDoubleClick;
                }
            }
        }
    }
}
