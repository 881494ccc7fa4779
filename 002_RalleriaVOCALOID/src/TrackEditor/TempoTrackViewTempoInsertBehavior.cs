/*
 * Carries out a pencil drag of tempo while the mode is TempoInsert. Each move updates the cursor
 * guide and the drag nominee from the canvas grid position and feeds drag scrolling. DragPoints
 * holds ticks in X and tempo values in Y. On button-up, inside one Transaction, the selection is
 * cleared and existing tempo between the first and last point's ticks is removed. A tempo is then
 * inserted at the first point and at each later point where the value changes. finish resets the
 * view, the mode and capture; error shows a message first.
 */
using System.Windows;
using System.Windows.Input;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor
{
    public class TempoTrackViewTempoInsertBehavior : TempoTrackViewBehaviorBase
    {
        #region　Attach / Detach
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
        #endregion

        #region イベントハンドラ
        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (Mode != BehaviorMode.TempoInsert)
                return;

            if (vm == null)
                return;

            Point pt = e.GetPosition(AssociatedObject.xCanvasGrid);

            AssociatedObject.UpdateMouseCursorGuide(pt);
            AssociatedObject.UpdateDragPencilNominee(pt);

            pt = e.GetPosition(AssociatedObject);       // ここから先キャンバスグリッドを使わないので再利用
            vm.HorizontalDragScroll = pt.X;
        }

        /// <summary>
        /// Sets Idle before releasing capture, so the LostMouseCapture raised by the release is
        /// ignored by OnLostMouseCapture.
        /// </summary>
        private void finish()
        {
            AssociatedObject.ClearNominees();
            AssociatedObject.DragPoints.Clear();
            Mode = BehaviorMode.Idle;
            AssociatedObject.Cursor = null;
            AssociatedObject.ReleaseMouseCapture();
        }

        /// <summary>
        /// Shows the message, then ends the gesture the same way a success does.
        /// </summary>
        private void error(string message)
        {
            MessageBoxDeliverer.GeneralError(message);
            finish();
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (Mode != BehaviorMode.TempoInsert)
                return;

            // A local vm shadows the cached field and reads the DataContext again. A missing view
            // model or missing sequence ends the drag with no edit.
            var vm = AssociatedObject.DataContext as TrackEditorViewModel;
            WIVSMSequence vsmSeq;
            Sequence seq;
            if (vm != null)
            {
                vsmSeq = vm.VSMSequence;
                seq = vm.Sequence;
                if (vsmSeq == null || seq == null)
                {
                    finish();
                    return;
                }
            }
            else
            {
                finish();
                return;
            }

            // All the changes below belong to one transaction. Setting trans.Result to false marks
            // it as failed.
            using (Transaction trans = new Transaction(vsmSeq))
            {
                seq.SelectAllTrackEditorEvents(false);
                vm.DoUpdateView(this, UpdateViewTypeFlag.AllParameterSelectionChanged);

                // まずテンポを削除する
                VSMRelTick rtStart = (VSMRelTick)(long)AssociatedObject.DragPoints[0].X;
                // X values are truncated to whole ticks; for example, points at 480.7 and 1920.2
                // pass 480 and 1920 to RemoveTempo. DragPoints must hold at least one point here,
                // or the indexing throws.
                VSMRelTick rtEnd = (VSMRelTick)(long)AssociatedObject.DragPoints[AssociatedObject.DragPoints.Count - 1].X;

                trans.Result = AssociatedObject.RemoveTempo(rtStart, rtEnd, true);
                if (trans.Result == false)
                {
                    // 本来はトランザクションが適切な位置で反故なるはずなので、ただ終了で良い
                    error(Properties.Resources.MsgBox_Delete_Tempo_Error);
                    return;
                }

                // ドラッグ鉛筆モード用リスト取得
                bool isFirst = true;
                Point ptPrev = default(Point);
                foreach (Point pt in AssociatedObject.DragPoints)
                {
                    // Points left of tick 0 are skipped and do not count as first, so the first
                    // insert happens at the first point at or after zero.
                    if (pt.X < 0)
                        continue;

                    if (isFirst)
                    {
                        // Y is cast to int as the tempo value. A null result means the insert
                        // failed.
                        if (vsmSeq.InsertTempo((VSMRelTick)(long)pt.X, (int)pt.Y) == null)
                        {
                            error(Properties.Resources.MsgBox_Add_Tempo_Error);
                            trans.Result = false;
                            return;
                        }

                        isFirst = false;
                    }
                    else
                    {
                        // Later points insert only where Y differs from the previous kept point.
                        // For example, values 120, 120, 130 insert at the first and third points.
                        if (ptPrev.Y != pt.Y)
                        {
                            if (vsmSeq.InsertTempo((VSMRelTick)(long)pt.X, (int)pt.Y) == null)
                            {
                                error(Properties.Resources.MsgBox_Add_Tempo_Error);
                                trans.Result = false;
                                return;
                            }
                        }
                    }
                    ptPrev = pt;
                }
            }

            // Reached only on success; every failure path has already finished through error or
            // finish.
            finish();
        }

        /// <summary>
        /// Lost capture abandons the drag without any edit. It does the same as finish except
        /// releasing capture.
        /// </summary>
        private void OnLostMouseCapture(object sender, MouseEventArgs e)
        {
            if (Mode != BehaviorMode.TempoInsert)
                return;

            AssociatedObject.ClearNominees();
            AssociatedObject.DragPoints.Clear();
            AssociatedObject.Cursor = null;
            Mode = BehaviorMode.Idle;
            // マウスキャプチャは勝手に解除されているので、再度呼ぶ必要はない
        }

        #endregion
    }
}
