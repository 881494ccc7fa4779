/*
 * Handles a straight-line drag on the master volume track, starting from the press point in
 * xCanvasGrid. Moves redraw the line nominee between the press point and the pointer, and drive
 * horizontal auto-scroll. On release, one Transaction clears all selections. It then pins the
 * existing curve just outside the line by inserting breakpoints one view pixel before its start
 * and one after its end. Finally it removes the breakpoints inside the line and inserts the line's
 * two endpoints.
 */
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;
using Ralleria.VOCALOID.VSM;
using Ralleria.VOCALOID.Properties;

namespace Ralleria.VOCALOID.TrackEditor
{
	public class MasterTrackViewBreakPointLineInsertBehavior : MasterTrackViewBehaviorBase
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
			if(Mode != BehaviorMode.BreakPointLineInsert) { return; }
			if(VM == null) { return; }

			var pt = e.GetPosition(AssociatedObject.xCanvasGrid);
			AssociatedObject.UpdateMouseCursorGuide(pt);
			AssociatedObject.UpdateDragLineNominee(PtDownOnViewCanvasGrid, pt);
			
			pt = e.GetPosition(AssociatedObject);
			VM.HorizontalDragScroll = pt.X;
		}

		private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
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

			if(Mode != BehaviorMode.BreakPointLineInsert) { return; }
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

				// 始終点以外補間を削除した上で始終点を追加。
				var beginPoint = AssociatedObject.DragPoints[0];
				var endPoint = AssociatedObject.DragPoints[AssociatedObject.DragPoints.Count - 1];
				// Both ends are converted to view positions so the guard points below can sit
				// exactly one pixel outside the line.
				var beginX = vm.CalcTickToViewPosition((VSMAbsTick)beginPoint.X);
				var endX = vm.CalcTickToViewPosition((VSMAbsTick)endPoint.X);

				var mvs = vsmSequence.MasterVolumes.Where(volume => volume != null).ToList();
				if(mvs.Any()) {
					// ticks is built from mvs, so the same index refers to the same breakpoint in
					// both lists.
					var ticks = mvs.Select(volume => volume.RelPosTick.Value).ToList();
					int lb = ticks.LowerBound((long)beginPoint.X);
					int rlb = ticks.ReversedLowerBound((long)endPoint.X);
					int? value;

					/* beginTick-1の処理 */
					value = null;
					double beginXmin1 = beginX - 1;
					var beginXmin1tick = (VSMRelTick)vm.CalcViewPositionToTick(beginXmin1, QuantizeStrategy.None).Value;
					// lb == 0 means no breakpoint lies before the start, so nothing is pinned. lb
					// == -1 means none lies at or after it, so the last value is held if the last
					// tick is still before beginX-1.
					if(lb == 0) {
						/* 手前にブレークポイントがないので何もしない */
					} else if(lb == -1) {
						if(ticks.Last() < beginXmin1tick) {
							value = mvs.Last().Value;	// 次が無くて末尾までちゃんと過去なので最後のValueで固定する
						}
					} else if(ticks[lb - 1] < beginXmin1tick) { // 先頭から1個前の時刻がまだbeginX-1より前ならその間を補間する
						double x1x2 = vm.CalcTickToViewPosition((VSMAbsTick)ticks[lb - 1]);	// 直前MVのX位置
						double x3x4 = vm.CalcTickToViewPosition((VSMAbsTick)ticks[lb]);	// 直後MVのX位置
						int y1y2 = mvs[lb - 1].Value;	// 直前mvの値
						int y3y4 = mvs[lb].Value;	// 直後mvの値
						// Linear interpolation between the neighbours, evaluated at beginX and
						// truncated. With neighbours at x 100 (value 0) and 200 (value 100) and
						// beginX 150, the value is 50.
						value = (int)(y1y2 + (y3y4 - y1y2) * (beginX - x1x2) / (x3x4 - x1x2));
					}
					if(value.HasValue) {
						if(vsmSequence.InsertMasterVolume(beginXmin1tick, value.Value) == null) {
							error(Resources.MsgBox_Add_MasterVolume_Error);
							transaction.Result = false;
							return;
						}
					}

					/* endTick+1の処理 */
					value = null;
					double endXpls1 = endX + 1;
					var endXpls1tick = (VSMRelTick)vm.CalcViewPositionToTick(endXpls1, QuantizeStrategy.None).Value;
					// When rlb is the last index, the last value is held at endX+1 only if the
					// last tick still lies after it. When rlb is -1, the end side is left alone.
					if(rlb == mvs.Count - 1) {
						if(endXpls1tick < ticks.Last()) { // 最後のブレークポイントがまだendX+1より後なのでその値で固定する。
							value = mvs.Last().Value;
						}
					} else if(rlb == -1) {
						/* 手前にブレークポイントがないので何もしない */
					} else if(endXpls1tick < ticks[rlb + 1]) { // 終端から見つかったブレークポイント以降がまだendX+1より後なのでその間を補間する。
						double x1x2 = vm.CalcTickToViewPosition((VSMAbsTick)ticks[rlb]);	// 直前MVのX位置
						double x3x4 = vm.CalcTickToViewPosition((VSMAbsTick)ticks[rlb + 1]);	// 直後MVのX位置
						int y1y2 = mvs[rlb].Value;	// 直前mvの値
						int y3y4 = mvs[rlb + 1].Value;	// 直後mvの値
						value = (int)(y1y2 + (y3y4 - y1y2) * (endX - x1x2) / (x3x4 - x1x2));
					}
					if(value.HasValue) {
						if(vsmSequence.InsertMasterVolume(endXpls1tick, value.Value) == null) {
							error(Resources.MsgBox_Add_MasterVolume_Error);
							transaction.Result = false;
							return;
						}
					}

					// 始終点以外のドラッグライン上のブレークポイントをすべて削除した上で始終点を追加する。
					if(lb != -1) {
						for(int i = lb; i <= rlb; ++i) {
							transaction.Result = AssociatedObject.RemoveMasterVolume((VSMRelTick)beginPoint.X, (VSMRelTick)endPoint.X);
							if(!transaction.Result) {
								error(Resources.MsgBox_Delete_Tempo_Error);
								return;
							}
						}
					}
				}
				// The endpoints are inserted after the removal. Each volume lies on the line
				// through both drag ends, which gives their own Y values at beginX and endX. When
				// beginX == endX, the start Y is used to avoid dividing by zero, and both inserts
				// land on one tick.
				foreach(var pt in new[] { beginX, endX }) {
					var tick = (VSMRelTick)vm.CalcViewPositionToTick(pt, QuantizeStrategy.None).Value;
					var volume = beginX == endX ? (int)beginPoint.Y : (int)(beginPoint.Y + (endPoint.Y - beginPoint.Y) * (pt - beginX) / (endX - beginX));
					if(vsmSequence.InsertMasterVolume(tick, volume) == null) {
						error(Resources.MsgBox_Add_MasterVolume_Error);
						transaction.Result = false;
						return;
					}
				}
			}

			finish();
		}

		private void OnLostMouseCapture(object sender, MouseEventArgs e)
		{
			if(Mode != BehaviorMode.BreakPointLineInsert) { return; }

			// Discards the line without editing. Capture is already gone, so it is not released
			// again.
			AssociatedObject.ClearNominees();
			AssociatedObject.DragPoints.Clear();
			Mode = BehaviorMode.Idle;
			AssociatedObject.Cursor = null;
		}
	}
}
