/*
 * Handles a left press on the master track that has not yet become a drag. If the pointer moves
 * first, it draws a drag-line nominee from the press point and switches to BreakPointLineInsert
 * mode. If the button is released first, it replaces whatever master volume sits at the pressed
 * tick with one new point inside a single Transaction. Each handler runs only while Mode is
 * BreakPointLineInsertWait, so whichever event arrives first decides the outcome and the other
 * handlers then ignore the gesture.
 */
using System;
using System.Windows;
using System.Windows.Input;

using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor
{
    public class MasterTrackViewBreakPointLineInsertWaitBehavior : MasterTrackViewBehaviorBase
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
            // Any movement at all starts a line drag; there is no dead zone here.
            if (Mode != BehaviorMode.BreakPointLineInsertWait) return;

            var ptViewCanvasNow = e.GetPosition(AssociatedObject.xCanvasGrid);

            AssociatedObject.UpdateDragLineNominee(PtDownOnViewCanvasGrid, ptViewCanvasNow);
            AssociatedObject.Cursor = VocCursors.LinePencil;

            Mode = BehaviorMode.BreakPointLineInsert;
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Cleanup for every exit past the mode check, including the failure paths, which reach
            // it through error.
            void finish()
            {
                // ノミネートと変数をクリアする
                AssociatedObject.ClearNominees();

                // ドラッグルートの情報をクリアする
                AssociatedObject.DragPoints.Clear();

                // ビヘイビアモードを遷移する
                Mode = BehaviorMode.Idle;
                AssociatedObject.Cursor = null;
                AssociatedObject.ReleaseMouseCapture();
            }

            void error(string message)
            {
                MessageBoxDeliverer.GeneralError(message);
                finish();
            }

            if (Mode != BehaviorMode.BreakPointLineInsertWait) return;

            var vm = AssociatedObject.DataContext as TrackEditorViewModel;
            // Without both sequences nothing can be edited, but the gesture is still ended so the
            // view goes back to Idle.
            if (vm?.VSMSequence is not { } vsmSequence || vm.Sequence is not { } sequence)
            {
                finish();
                return;
            }

            using (var trans = new Transaction(vsmSequence))
            {
                sequence.SelectAllTrackEditorEvents(false);
                vm.DoUpdateView(this, UpdateViewTypeFlag.AllParameterSelectionChanged);

                Point pos = PtDownOnView;
                // pos is converted in place, so X becomes a tick and Y a volume value. Both come
                // from the press point, not the release point.
                AssociatedObject.ConvertViewPointToMasterVolumeValue(ref pos);
                // The same tick is passed as both bounds, so only the pressed tick is targeted.
                // The cast through long drops the fraction, so an X of 480.7 becomes tick 480.
                trans.Result = AssociatedObject.RemoveMasterVolume((VSMRelTick)(long)pos.X, (VSMRelTick)(long)pos.X, true);
                if (!trans.Result)
                {
                    error(Properties.Resources.MsgBox_Delete_MasterVolume_Error);
                    return;
                }

                int value = 0;
                // With Ctrl held the vertical position is ignored and WIVSMVolume.DefaultValue is
                // used. Otherwise Y is truncated and clamped to MinValue..MaxValue, so a press
                // above or below the range stores the nearest limit.
                if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
                {
                    value = WIVSMVolume.DefaultValue;
                }
                else
                {
                    value = System.Math.Max(WIVSMVolume.MinValue, System.Math.Min(WIVSMVolume.MaxValue, (int)pos.Y));
                }

                WIVSMMasterVolume mv = vsmSequence.InsertMasterVolume((VSMRelTick)(long)pos.X, value);
                if (mv == null)
                {
                    error(Properties.Resources.MsgBox_Add_MasterVolume_Error);
                    trans.Result = false;
                    return;
                }
            }

            finish();
        }

        private void OnLostMouseCapture(object sender, MouseEventArgs e)
        {
            if (Mode != BehaviorMode.BreakPointLineInsertWait) return;

            // ビヘイビアモードを遷移する
            Mode = BehaviorMode.Idle;
        }
    }
}
