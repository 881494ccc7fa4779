/*
 * Drives a phoneme-timing drag after the idle behavior has set Mode to PhonemeTimingEdit and
 * stored PhonemePositionNote and PhonemePositionIndex. Each mouse move passes the pointer to the
 * view's drag preview. Releasing the button reads the dragged tick and writes it to that phoneme
 * inside a Transaction. A Ctrl+click instead resets the phoneme to its original timing. Every
 * handler first checks the shared Mode, and each way out of the drag ends the move, sets Mode back
 * to Idle and releases the mouse capture.
 */
using Ralleria.VOCALOID.VSM;
using System.Windows;
using System.Windows.Input;
using Ralleria.VOCALOID.Properties;

namespace Ralleria.VOCALOID.MusicalEditor
{
    /// <summary>
    /// フォニーマタイミング描画モード・デフォルトのツール・編集モードの動作を実装するクラスです。
    /// </summary>
    public class PhonemeTimingEditBehavior : PianorollViewBehaviorBase
    {
        /// <summary>
        /// ビヘイビアが適用された後に呼び出されます。
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();

            // Handlers are attached here and detached in OnDetaching with new delegate instances;
            // removal still works because delegates compare equal when they share the same target
            // and method.
            AssociatedObject.MouseMove += new MouseEventHandler(OnMouseMove);
            AssociatedObject.MouseLeftButtonDown += new MouseButtonEventHandler(OnMouseLeftButtonDown);
            AssociatedObject.MouseLeftButtonUp += new MouseButtonEventHandler(OnMouseLeftButtonUp);
            AssociatedObject.LostMouseCapture += new MouseEventHandler(OnLostMouseCapture);
        }

        /// <summary>
        /// ビヘイビアが適用されている要素から削除される際に呼び出されます。
        /// </summary>
        protected override void OnDetaching()
        {
            base.OnDetaching();

            AssociatedObject.MouseMove -= new MouseEventHandler(OnMouseMove);
            AssociatedObject.MouseLeftButtonDown -= new MouseButtonEventHandler(OnMouseLeftButtonDown);
            AssociatedObject.MouseLeftButtonUp -= new MouseButtonEventHandler(OnMouseLeftButtonUp);
            AssociatedObject.LostMouseCapture -= new MouseEventHandler(OnLostMouseCapture);
        }

        /// <summary>
        /// MouseLeftButtonDown イベントの処理です。
        /// </summary>
        /// <param name="sender">イベント送信元です。</param>
        /// <param name="e">イベント引数です。</param>
        private void OnMouseLeftButtonDown(object sender, MouseEventArgs e)
        {
            // Several behaviors share the Mode value, so each handler acts only while this drag is
            // running.
            if (Mode != BehaviorMode.PhonemeTimingEdit)
                return;

            var vm = (AssociatedObject as FrameworkElement)?.DataContext as MusicalEditorViewModel;
            if (vm?.ActivePart is not WIVSMMidiPart part)
                return;
            // The drag is dropped silently unless the note being edited belongs to the active
            // part. This guards against the active part having changed since the drag began.
            if (PhonemePositionNote?.Parent is not WIVSMMidiPart editedPart || !editedPart.Equals(part))
                return;

            // Only Ctrl+click does anything here. It cancels the drag and reverts the phoneme, so
            // the tick the pointer reached is never stored.
            if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
            {
                ResetPhonemeTiming();
                // Mode is set to Idle before the capture is released. If OnLostMouseCapture runs
                // for this release, its Mode check makes it do nothing, so the move is not ended
                // twice.
                Mode = BehaviorMode.Idle;
                AssociatedObject.EndMovePhonemeTiming();
                AssociatedObject.ReleaseMouseCapture();
            }
        }

        /// <summary>
        /// MouseMove イベントの処理です。
        /// </summary>
        /// <param name="sender">イベント送信元です。</param>
        /// <param name="e">イベント引数です。</param>
        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (Mode != BehaviorMode.PhonemeTimingEdit)
                return;

            var vm = (AssociatedObject as FrameworkElement)?.DataContext as MusicalEditorViewModel;
            if (vm?.ActivePart is not WIVSMMidiPart part)
                return;
            if (PhonemePositionNote?.Parent is not WIVSMMidiPart editedPart || !editedPart.Equals(part))
                return;

            // The pointer position is taken relative to the view, the same coordinate space the
            // idle behavior used for BeginMovePhonemeTiming.
            Point point = e.GetPosition(AssociatedObject);
            AssociatedObject.UpdateMovePhonemeTiming(point);
        }

        /// <summary>
        /// MouseLeftButtonUp イベントの処理です。
        /// </summary>
        /// <param name="sender">イベント送信元です。</param>
        /// <param name="e">イベント引数です。</param>
        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (Mode != BehaviorMode.PhonemeTimingEdit)
                return;

            var vm = MusicalEditorVM;
            // If the sequence or the stored note is missing, the drag is closed without writing
            // anything.
            if (vm?.VSMSequence is not WIVSMSequence sequence || PhonemePositionNote is not WIVSMNote note)
            {
                finish();
                return;
            }

            // This is the tick where the view's drag preview ended up. It is written to the
            // phoneme at PhonemePositionIndex.
            VSMRelTick releaseTick = AssociatedObject.GetPhonemePosition();
            using (var tran = new Transaction(sequence))
            {
                // The edit's success is stored on the transaction before the using block disposes
                // it.
                tran.Result = note.SetEditedPhonemePosition(PhonemePositionIndex, releaseTick);
                if (!tran.Result)
                {
                    // On failure, error() shows the message and calls finish() itself, and the
                    // return skips the second finish() below.
                    error();
                    return;
                }
            }

            finish();

            // This is the shared exit path: it ends the view's move, goes back to Idle, restores
            // the default cursor and gives up the mouse capture.
            void finish()
            {
                AssociatedObject.EndMovePhonemeTiming();
                Mode = BehaviorMode.Idle;
                AssociatedObject.Cursor = null;
                AssociatedObject.ReleaseMouseCapture();
            }
            void error()
            {
                MessageBoxDeliverer.GeneralError(Resources.MsgBox_Edit_PhonemeTiming_Error);
                finish();
            }
        }

        /// <summary>
        /// LostMouseCapture イベントの処理です。
        /// </summary>
        /// <param name="sender">イベント送信元です。</param>
        /// <param name="e">イベント引数です。</param>
        private void OnLostMouseCapture(object sender, MouseEventArgs e)
        {
            if (Mode != BehaviorMode.PhonemeTimingEdit)
                return;

            // This covers capture being lost other than by a normal button release. The move ends
            // and nothing is written.
            AssociatedObject.EndMovePhonemeTiming();
            Mode = BehaviorMode.Idle;
            AssociatedObject.Cursor = null;
        }

        /// <summary>
        /// フォニーマタイミング情報をリセットします。
        /// </summary>
        private void ResetPhonemeTiming()
        {
            var vm = (AssociatedObject as FrameworkElement)?.DataContext as MusicalEditorViewModel;
            if (vm?.ActivePart == null)
                return;
            if (vm.VSMSequence is not WIVSMSequence sequence || PhonemePositionNote is not WIVSMNote note)
                return;

            // The index is checked against the original positions list. For example, with 2
            // original positions only indexes 0 and 1 go on to be reset; index 2 returns without a
            // transaction.
            var orgList = note.GetOriginalPhonemePositions();
            if (PhonemePositionIndex >= orgList.Count)
                return;

            // A failed reset only shows the error message. The caller still ends the drag and
            // returns to Idle.
            using (var tran = new Transaction(sequence))
            {
                tran.Result = note.ResetEditedPhonemePosition(PhonemePositionIndex);
                if (!tran.Result)
                    MessageBoxDeliverer.GeneralError(Resources.MsgBox_Edit_PhonemeTiming_Error);
            }
        }
    }
}
