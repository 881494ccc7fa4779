/*
 * Handles the freehand pencil drag on the master volume track once a press has become a drag. Each
 * move updates the cursor guide and the pencil nominee in xCanvasGrid coordinates, and drives
 * horizontal auto-scroll from the view X. On release, one Transaction clears all selections and
 * removes the existing master volume in the dragged tick range. It then inserts breakpoints from
 * DragPoints. Losing capture discards the drag without editing.
 */
using System.Windows;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;
using Ralleria.VOCALOID.VSM;
using Ralleria.VOCALOID.Properties;

namespace Ralleria.VOCALOID.TrackEditor
{
	public class MasterTrackViewBreakPointInsertBehavior : MasterTrackViewBehaviorBase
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
			if(Mode != BehaviorMode.BreakPointInsert) { return; }
			if(VM == null) { return; }

			var pt = e.GetPosition(AssociatedObject.xCanvasGrid);
			AssociatedObject.UpdateMouseCursorGuide(pt);
			AssociatedObject.UpdateDragPencilNominee(pt);
			
			pt = e.GetPosition(AssociatedObject);
			VM.HorizontalDragScroll = pt.X;
		}

		private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			// Mode is set to Idle before ReleaseMouseCapture. The LostMouseCapture that the
			// release triggers therefore finds another mode and does nothing.
			void finish()
			{
				AssociatedObject.ClearNominees();
				AssociatedObject.DragPoints.Clear();
				Mode = BehaviorMode.Idle;
				AssociatedObject.Cursor = null;
				AssociatedObject.ReleaseMouseCapture();
			}
			void error(string message)
			{
				MessageBoxDeliverer.GeneralError(message);
				finish();
			}

			if(Mode != BehaviorMode.BreakPointInsert) { return; }
			var vm = AssociatedObject.DataContext as TrackEditorViewModel;
			var vsmSequence = vm?.VSMSequence;
			var sequence = vm?.Sequence;
			if(vm == null || vsmSequence == null || sequence == null) {
				finish();
				return;
			}

			using(var transaction = new Transaction(vsmSequence)) {
				// 全イベントの選択を解除する。
				sequence.SelectAllTrackEditorEvents(false);
				vm.DoUpdateView(this, UpdateViewTypeFlag.AllParameterSelectionChanged);

				// ドラッグラインの範囲のマスターボリュームを削除する。
				var beginTick = (VSMRelTick)AssociatedObject.DragPoints[0].X;
				var endTick = (VSMRelTick)AssociatedObject.DragPoints[AssociatedObject.DragPoints.Count - 1].X;
				transaction.Result = AssociatedObject.RemoveMasterVolume(beginTick, endTick);
				if(!transaction.Result) {
					error(Resources.MsgBox_Delete_Tempo_Error);
					return;
				}

				// ドラッグライン上にブレークポイントを追加する。
				bool first = true;
				// Points with negative X are skipped and are never used as prev. Each other point
				// is compared with the previous such point, whether or not that one was inserted.
				// For (10,50),(20,50),(30,60), only ticks 10 and 30 get breakpoints, so a flat run
				// stores just its first point.
				Point prev = default;
				foreach(var pt in AssociatedObject.DragPoints) {
					if(pt.X < 0) { continue; }	// 負の位置はスキップする。
					if(first) {
						// 始点。まだprevに値がないので比較できない。
						if(vsmSequence.InsertMasterVolume((VSMRelTick)pt.X, (int)pt.Y) == null) {
							error(Resources.MsgBox_Add_MasterVolume_Error);
							transaction.Result = false;
							return;
						}
						first = false;
					} else {
						// 始点以外。前回と値が同じなら入れない。
						if(prev.Y != pt.Y) {
							if(vsmSequence.InsertMasterVolume((VSMRelTick)pt.X, (int)pt.Y) == null) {
								error(Resources.MsgBox_Add_MasterVolume_Error);
								transaction.Result = false;
								return;
							}
						}
					}
					prev = pt;
				}
			}

			finish();
		}

		private void OnLostMouseCapture(object sender, MouseEventArgs e)
		{
			if(Mode != BehaviorMode.BreakPointInsert) { return; }

			// Discards the drag without touching the sequence. Capture is already gone, so it is
			// not released again.
			AssociatedObject.ClearNominees();
			AssociatedObject.DragPoints.Clear();
			Mode = BehaviorMode.Idle;
			AssociatedObject.Cursor = null;
		}
	}
}
