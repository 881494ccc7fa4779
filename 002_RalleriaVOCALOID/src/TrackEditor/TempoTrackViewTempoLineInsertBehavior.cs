/*
 * Finishes a line-pencil drag on the tempo track. While the pointer moves, it redraws the line
 * nominee from the press point and reports the pointer X for horizontal drag scrolling. On release
 * it removes the tempos between the first and last drag points. It then writes a ramp of tempos
 * along the line inside one transaction. Losing capture mid-drag discards the nominee and drag
 * points and returns to Idle.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor
{
	// TempoTrackView の挿入処理(ドラッグ中)
	public class TempoTrackViewTempoLineInsertBehavior : TempoTrackViewBehaviorBase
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
			if (Mode != BehaviorMode.TempoLineInsert)
				return;

			if (vm == null)
				return;

			var ptCurrentOnView = e.GetPosition(this.AssociatedObject.xCanvasGrid);

			this.AssociatedObject.UpdateMouseCursorGuide(ptCurrentOnView);
			this.AssociatedObject.UpdateDragLineNominee(PtDownOnViewCanvasGrid, ptCurrentOnView);
			this.AssociatedObject.Cursor = VocCursors.LinePencil;

			var ptScroll = e.GetPosition(this.AssociatedObject);
			// X is taken relative to the whole view, not the canvas grid.
			vm.HorizontalDragScroll = ptScroll.X;
		}

		private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (Mode != BehaviorMode.TempoLineInsert)
				return;

			var vm = this.AssociatedObject.DataContext as TrackEditorViewModel;
			if (vm == null || vm.VSMSequence == null || vm.Sequence == null)
			{
				Finish();
				return;
			}

			var seq = vm.VSMSequence;
			var s = vm.Sequence;
			using (var trans = new Transaction(seq))
			{
				// 複数選択解除
				s.SelectAllTrackEditorEvents(false);
				vm.DoUpdateView(this, UpdateViewTypeFlag.AllParameterSelectionChanged, null, null);

				// Only the first and last drag points are used. Their X holds a tick and their Y a
				// tempo value.
				var s0 = this.AssociatedObject.DragPoints[0];
				var s1 = this.AssociatedObject.DragPoints[^1];

				VSM.VSMRelTick tick0 = (VSM.VSMRelTick) (long) s0.X;
				VSM.VSMRelTick tick1 = (VSM.VSMRelTick) (long) s1.X;

				trans.Result = this.AssociatedObject.RemoveTempo(tick0, tick1, true);

				if (!trans.Result)
				{
					Error(Properties.Resources.MsgBox_Delete_Tempo_Error);
					return;
				}

				var x0 = vm.CalcTickToViewPosition((VSMAbsTick) tick0.Value);
				var x1 = vm.CalcTickToViewPosition((VSMAbsTick) tick1.Value);

				long? lastTick = null;
				int? lastTempo = null;

				// The loop steps one view pixel at a time from x0 to x1 inclusive and interpolates
				// linearly. For example, with s0.Y 12000, s1.Y 15000, x0 100 and x1 103, x = 101
				// gives 12000 + 3000 * 1 / 3 = 13000.
				for (double x = x0; x < x1 + 1; ++x)
				{
					long rel_tick_pos = Math.Clamp(vm.CalcViewPositionToTick(x, QuantizeStrategy.None).Value, tick0.Value, tick1.Value);
					// Several pixels can map to the same tick, so only the first pixel for each
					// tick inserts a tempo.
					if (rel_tick_pos == lastTick)
						continue;

					// When both ends fall on one pixel, s0.Y is used directly so there is no
					// division by zero.
					int tempo = x0 == x1 ? (int) s0.Y : (int) (s0.Y + (s1.Y - s0.Y) * (x - x0) / (x1 - x0));
					tempo = Math.Max(VSM.WIVSMTempo.MinValue, Math.Min(VSM.WIVSMTempo.MaxValue, tempo));

					int tempoAfterConv = tempo / 100;

					// A point is also skipped when its tempo divided by 100 equals that of the
					// last inserted tempo. For example, 13040 after 13010 gives 130 both times.
					// lastTempo starts as null, so the lifted division yields null and the first
					// point is never skipped.
					if (tempoAfterConv == (lastTempo / 100))
						continue;

					if (seq.InsertTempo((VSMRelTick) rel_tick_pos, tempo) == null)
					{
						Error(Properties.Resources.MsgBox_Add_Tempo_Error);
						trans.Result = false;
						return;
					}

					lastTick = rel_tick_pos;
					lastTempo = tempo;
				}
			}

			Finish();

			void Finish()
			{
				this.AssociatedObject.ClearNominees();
				this.AssociatedObject.DragPoints.Clear();
				Mode = BehaviorMode.Idle;
				this.AssociatedObject.Cursor = null;
				this.AssociatedObject.ReleaseMouseCapture();
			}

			void Error(string message)
			{
				MessageBoxDeliverer.GeneralError(message);
				Finish();
			}
		}

		private void OnLostMouseCapture(object sender, MouseEventArgs e)
		{
			if (Mode != BehaviorMode.TempoLineInsert)
				return;

			this.AssociatedObject.ClearNominees();
			this.AssociatedObject.DragPoints.Clear();
			this.AssociatedObject.Cursor = null;
			Mode = BehaviorMode.Idle;
		}
	}
}
