/*
 * This is the idle state of the scissors tool in note-editing mode. On hover it checks for a note
 * and marks a split candidate, showing the scissors cursor only over a note body. A left click on
 * a note body switches to the note's part and goes to NoteDivide. A click on empty space switches
 * the active part from the point and goes to SongPositionJump. The click point, note and edge
 * flags are left in shared base-class fields for the behavior of the next mode.
 */
using System.Windows;
using System.Windows.Input;

namespace Ralleria.VOCALOID.MusicalEditor
{
    /// <summary>
    /// 音符編集モード・ハサミツール・アイドル状態の動作を実装するクラスです。
    /// </summary>
    public class PianorollViewScissorsIdleBehavior : PianorollViewIdleBehaviorBase
    {
        /// <summary>
        /// ビヘイビアが適用された後に呼び出されます。
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.MouseMove += new MouseEventHandler(OnMouseMove);
            AssociatedObject.MouseLeftButtonDown += new MouseButtonEventHandler(OnMouseLeftButtonDown);

            InvokeMouseMove();
        }

        /// <summary>
        /// ビヘイビアが適用されている要素から削除される際に呼び出されます。
        /// </summary>
        protected override void OnDetaching()
        {
            base.OnDetaching();

            AssociatedObject.MouseMove -= new MouseEventHandler(OnMouseMove);
            AssociatedObject.MouseLeftButtonDown -= new MouseButtonEventHandler(OnMouseLeftButtonDown);
        }
        /// <summary>
        /// MouseMove イベントの処理です。
        /// </summary>
        /// <param name="sender">イベント送信元です。</param>
        /// <param name="e">イベント引数です。</param>
        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (Mode != BehaviorMode.Idle)
                return;

            Point point = e.GetPosition(AssociatedObject);
            // Passing false to SearchObject is the same argument used on mouse down, so the split
            // candidate shown matches what a click would act on.
            var results = AssociatedObject.SearchObject(point, false);

            if (results.Note != null)
            {
                // A note body gets the scissors cursor and an active split candidate. Any other
                // part of a note, such as an edge, passes false and keeps the default cursor.
                if (results.HitObjectType == PianorollView.HitObjectTypeEnum.Note)
                {
                    AssociatedObject.Cursor = VocCursors.Scissors;           // ハサミカーソルを表示させます
                    AssociatedObject.UpdateSplitNominee(point, results.Note, true);
                }
                else
                {
                    AssociatedObject.Cursor = null;
                    AssociatedObject.UpdateSplitNominee(point, results.Note, false);
                }
            }
            else
            {
                // With no note under the pointer, UpdateSplitNominee gets a null note.
                AssociatedObject.Cursor = null;
                AssociatedObject.UpdateSplitNominee(point, null, false);
            }
        }

        /// <summary>
        /// MouseLeftButtonDown イベントの処理です。
        /// </summary>
        /// <param name="sender">イベント送信元です。</param>
        /// <param name="e">イベント引数です。</param>
        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Mode != BehaviorMode.Idle)
                return;

            var vm = MusicalEditorVM;
            if (vm?.Sequence is not Sequence sequence)
                return;

            using (new SelectionNotifier(sequence))
            {
                // The divide preview rectangle and the cursor are cleared before the next mode
                // takes over.
                AssociatedObject.xDivideNoteRectangle.Visibility = Visibility.Collapsed;
                AssociatedObject.Cursor = null;

                // マウスクリック左ボタン押下位置を記録しておく
                MouseDownPoint = e.GetPosition(AssociatedObject);
                var results = AssociatedObject.SearchObject(MouseDownPoint, false);

                if (results.Note != null)
                {
                    MouseDownNote = results.Note;
                    IsNoteEdgeLeft = results.IsEdgeLeft;
                    IsNoteEdgeRight = results.IsEdgeRight;

                    // A note hit whose type is not Note stores the note and edge flags but leaves
                    // Mode Idle.
                    switch (results.HitObjectType)
                    {
                        case PianorollView.HitObjectTypeEnum.Note:
                            if (MouseDownNote.Parent is not Ralleria.VOCALOID.VSM.WIVSMMidiPart part) // エディット対象トラックを切り替える
                                return;
                            if (!part.Equals(vm.ActivePart))
                                vm.ChangeActivePart(part);

                            HitObjectType = PianorollView.HitObjectTypeEnum.Note;
                            Mode = BehaviorMode.NoteDivide;
                            break;
                    }
                }
                else
                {
                    // Empty space picks the active part from the click point and starts a
                    // song-position jump.
                    vm.ChangeActivePart(MouseDownPoint);
                    Mode = BehaviorMode.SongPositionJump;
                }
            }
        }
    }
}
