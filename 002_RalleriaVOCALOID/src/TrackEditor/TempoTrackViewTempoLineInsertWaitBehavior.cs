/*
 * Handles a line-pencil press on the tempo track before the pointer moves. Moving draws the first
 * line nominee from the press point and switches Mode to TempoLineInsert, whose behavior completes
 * the drag. Releasing without moving inserts a single tempo at the press point in a transaction,
 * after removing any tempo at that tick. Losing capture while waiting only resets Mode to Idle.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor
{
	// TempoTrackView の挿入処理(ライン挿入待ち)
	public class TempoTrackViewTempoLineInsertWaitBehavior : TempoTrackViewBehaviorBase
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
			if (Mode != BehaviorMode.TempoLineInsertWait)
				return;

			var ptCurrentOnView = e.GetPosition(this.AssociatedObject.xCanvasGrid);
			this.AssociatedObject.UpdateDragLineNominee(PtDownOnViewCanvasGrid, ptCurrentOnView);
			this.AssociatedObject.Cursor = VocCursors.LinePencil;
			// After this switch, later moves and the release are handled by the line-insert
			// handlers, because these handlers return unless Mode is TempoLineInsertWait.
			Mode = BehaviorMode.TempoLineInsert;
		}

		private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (Mode != BehaviorMode.TempoLineInsertWait)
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

				var ptCurrentOnView = PtDownOnView;

				var (tickStart, value) = this.AssociatedObject.ConvertViewPointToTempoValue(ptCurrentOnView);

				// The tick's existing tempo is removed first so the insert takes its place. A
				// failed removal stops with an error before anything is inserted.
				trans.Result = this.AssociatedObject.RemoveTempo(tickStart, tickStart, true);
				if (!trans.Result)
				{
					Error(Properties.Resources.MsgBox_Delete_Tempo_Error);
					return;
				}

				// Ctrl gives the default tempo. Otherwise the value from the press height is
				// clamped to MinValue..MaxValue.
				if ((Keyboard.Modifiers & ModifierKeys.Control) != 0)
				{
					value = VSM.WIVSMTempo.DefaultValue;
				}
				else
				{
					value = Math.Max(VSM.WIVSMTempo.MinValue, Math.Min(VSM.WIVSMTempo.MaxValue, value));
				}
				if (vm.VSMSequence.InsertTempo(tickStart, value) == null)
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
				// Idle is set before the capture release, so the LostMouseCapture it raises
				// returns at the mode check.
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
			if (Mode != BehaviorMode.TempoLineInsertWait)
				return;

			Mode = BehaviorMode.Idle;
		}
	}
}
