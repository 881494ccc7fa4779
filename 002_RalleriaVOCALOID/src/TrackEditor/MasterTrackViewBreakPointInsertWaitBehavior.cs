/*
 * Handles a pencil press on the master volume track before the pointer moves. Any mouse move,
 * however small, seeds the pencil nominee, shows the pencil cursor and hands over to
 * BreakPointInsert for a freehand drag. A release without movement instead inserts a single
 * breakpoint at the press point inside one Transaction. Before inserting, it deselects everything
 * and removes whatever breakpoint already sits on that tick.
 */
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;
using Ralleria.VOCALOID.VSM;
using Ralleria.VOCALOID.Properties;

namespace Ralleria.VOCALOID.TrackEditor
{
	public class MasterTrackViewBreakPointInsertWaitBehavior : MasterTrackViewBehaviorBase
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
			if(Mode != BehaviorMode.BreakPointInsertWait) { return; }

			var pt = e.GetPosition(AssociatedObject.xCanvasGrid);
			AssociatedObject.UpdateDragPencilNominee(pt);

			AssociatedObject.Cursor = VocCursors.Pencil;
			Mode = BehaviorMode.BreakPointInsert;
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

			if(Mode != BehaviorMode.BreakPointInsertWait) { return; }
			// ブレークポイントがあるかどうか調べて、あるならそれを削除してから追加しないとモデルの状態が不正になる。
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

				var pt = PtDownOnView;
				// PtDownOnView is converted in place, so afterwards X holds the tick and Y the
				// volume value.
				AssociatedObject.ConvertViewPointToMasterVolumeValue(ref pt);
				// The range has the same begin and end tick, which limits the removal to that
				// single tick.
				transaction.Result = AssociatedObject.RemoveMasterVolume((VSMRelTick)pt.X, (VSMRelTick)pt.X);
				if(!transaction.Result) {
					error(Resources.MsgBox_Delete_MasterVolume_Error);
					return;
				}

				int mv = 0;
				// With Ctrl held, the default volume is used. Otherwise Y is clamped into
				// MinValue..MaxValue, so a value past either end becomes that end.
				if((Keyboard.Modifiers & ModifierKeys.Control) != 0) {
					mv = WIVSMVolume.DefaultValue;
				} else {
					mv = System.Math.Max(WIVSMVolume.MinValue, System.Math.Min(WIVSMVolume.MaxValue, (int)pt.Y));
				}
				if(vm.VSMSequence.InsertMasterVolume((VSMRelTick)pt.X, mv) == null) {
					error(Resources.MsgBox_Add_MasterVolume_Error);
					transaction.Result = false;
					return;
				}
			}

			finish();
		}

		private void OnLostMouseCapture(object sender, MouseEventArgs e)
		{
			if(Mode != BehaviorMode.BreakPointInsertWait) { return; }
			// Only the mode is reset here; nothing has been edited yet.
			Mode = BehaviorMode.Idle;
		}
	}
}
