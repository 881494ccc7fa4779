/*
 * Handles a pencil press on the tempo track before the pointer moves. Any mouse move passes the
 * gesture on to pencil dragging by switching Mode to TempoInsert. A release at the same spot
 * inserts one tempo at the press point inside a transaction, after removing any tempo already at
 * that tick. Losing mouse capture while waiting only returns Mode to Idle.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor
{
	// TempoTrackView の挿入処理(インサート待ち)

	public class TempoTrackViewTempoInsertWaitBehavior : TempoTrackViewBehaviorBase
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
			// Each handler returns unless Mode is TempoInsertWait, so it acts only while this
			// press is pending.
			if (Mode != BehaviorMode.TempoInsertWait)
				return;

			var ptCurrentOnView = e.GetPosition(this.AssociatedObject.xCanvasGrid);

			this.AssociatedObject.UpdateDragPencilNominee(ptCurrentOnView);
			this.AssociatedObject.Cursor = VocCursors.Pencil;
			// Any movement ends the wait, and the pencil drag nominee is first seeded from this
			// point.
			Mode = BehaviorMode.TempoInsert;
		}

		private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs? e)
		{
			if (Mode != BehaviorMode.TempoInsertWait)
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

				// The original press point, not the release point, gives both the tick and the
				// tempo value.
				var (tickStart, value) = this.AssociatedObject.ConvertViewPointToTempoValue(PtDownOnView);

				// The tempo already at that tick is removed first so the new value takes its
				// place. A failed removal stops with an error before anything is inserted.
				trans.Result = this.AssociatedObject.RemoveTempo(tickStart, tickStart, true);
				if (!trans.Result)
				{
					Error(Properties.Resources.MsgBox_Delete_Tempo_Error);
					return;
				}

				// Holding Ctrl inserts the default tempo. Otherwise the value from the press
				// height is clamped into MinValue..MaxValue.
				if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
				{
					value = VSM.WIVSMTempo.DefaultValue;
				}
				else
				{
					value = Math.Max(VSM.WIVSMTempo.MinValue, Math.Min(VSM.WIVSMTempo.MaxValue, value));
				}
				if (seq.InsertTempo(tickStart, value) == null)
				{
					Error(Properties.Resources.MsgBox_Add_Tempo_Error);
					trans.Result = false;
					return;
				}
			}

			Finish();

			void Finish()
			{
				this.AssociatedObject.ClearNominees();
				this.AssociatedObject.DragPoints.Clear();
				// Mode becomes Idle before ReleaseMouseCapture, so the LostMouseCapture that the
				// release raises finds Idle and does nothing.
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
			if (Mode != BehaviorMode.TempoInsertWait)
				return;

			Mode = BehaviorMode.Idle;
		}
	}
}
