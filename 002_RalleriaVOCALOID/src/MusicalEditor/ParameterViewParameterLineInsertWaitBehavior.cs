/*
 * Handles the state after the left button goes down on the parameter view and before any line
 * exists. The first mouse move draws a preview and switches Mode to ParameterLineInsert, so the
 * drag continues in ParameterViewParameterLineInsertBehavior. Releasing the button without moving
 * writes a single controller at the mouse-down tick, inside a Transaction, for every parameter
 * except Velocity and Mouth.
 */
using System.Windows;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.MusicalEditor {
	/// <summary>
	/// パラメータビュー上にマウス左ボタンを押下した状態（描き初めて直線を導き出す前の状態）の処理
	/// </summary>
	public class ParameterViewParameterLineInsertWaitBehavior : ParameterViewBehaviorBase {
		protected override void OnAttached() {
			base.OnAttached();
			// 登録
			this.AssociatedObject.MouseMove += OnMouseMove;
			this.AssociatedObject.MouseLeftButtonUp += OnMouseLeftButtonUp;
			this.AssociatedObject.LostMouseCapture += OnLostMouseCapture;
		}
		protected override void OnDetaching() {
			base.OnDetaching();
			// 登録削除
			this.AssociatedObject.MouseMove -= OnMouseMove;
			this.AssociatedObject.MouseLeftButtonUp -= OnMouseLeftButtonUp;
			this.AssociatedObject.LostMouseCapture -= OnLostMouseCapture;
		}
		/// <summary>
		/// マウスムーブ時のイベントハンドラ
		/// </summary>
		/// <param name="sender">イベントソース</param>
		/// <param name="e">イベント パラメータ</param>
		private void OnMouseMove(object sender, MouseEventArgs e) {
			// Each handler acts only in ParameterLineInsertWait mode.
			if (this.Mode != BehaviorMode.ParameterLineInsertWait) {
				return;
			}
			MusicalEditorViewModel musicalEditor = MusicalEditorVM;
			// With no view model or active track the handler returns without a reset, so the mode
			// stays Wait.
			if (musicalEditor == null || musicalEditor.ActiveTrack == null) {
				return;
			}

			// ドラッグ開始時のパートのABS
			Point mouseDownPoint = MouseDownPoint;
			mouseDownPoint.X = musicalEditor.CalcViewPositionToTick(mouseDownPoint.X, QuantizeStrategy.Nearest).Value;
			// 現在のビュー座標
			Point mouse = e.GetPosition(this.AssociatedObject);

			// クオンタイズして線を伸ばす
			VSMAbsTick curPosTick = musicalEditor.CalcViewPositionToTick(mouse.X, QuantizeStrategy.Nearest);
			// ドラッグの軌跡を表示する
			if (TargetPart != null) {
				this.AssociatedObject.UpdateDragLineNominee(TargetPart, MouseDownPosTick.Value, MouseDownPoint.Y, curPosTick.Value, mouse.Y);
			}
			// カーソル変更
			this.AssociatedObject.Cursor = VocCursors.LinePencil;
			// The mode is switched even when TargetPart is null. The line behavior then resets
			// everything on its next move.
			Mode = BehaviorMode.ParameterLineInsert;
		}
		/// <summary>
		/// マウスレフトボタンアップ時のイベントハンドラ
		/// </summary>
		/// <param name="sender">イベントソース</param>
		/// <param name="e">イベント パラメータ</param>
		private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
			// Reaching this handler in Wait mode means the button was released without any
			// movement, so this is treated as a single click.
			if (this.Mode != BehaviorMode.ParameterLineInsertWait) {
				return;
			}
			WIVSMMidiPart selectPart = TargetPart;
			MusicalEditorViewModel musicalEditor = MusicalEditorVM;
			WIVSMSequence vsmSequence;
			Sequence sharpSequence;
			if (selectPart == null
				|| musicalEditor == null
				|| ((vsmSequence = musicalEditor.VSMSequence) == null)
				|| ((sharpSequence = musicalEditor.Sequence) == null)) {
				finish();
				return;
			}
			void finish() {
				this.AssociatedObject.ClearNominees();
				this.AssociatedObject.DragPoints.Clear();
				TargetPart = null;
				this.Mode = BehaviorMode.Idle;
				this.AssociatedObject.Cursor = null;
				this.AssociatedObject.ReleaseMouseCapture();
			}
			void error(string message) {
				MessageBoxDeliverer.GeneralError(message);
				finish();
			}
			// 選択のブロードキャスト停止
			using (SelectionNotifier sn = new SelectionNotifier(sharpSequence)) {
				// Undo不可
				using (Transaction t = new Transaction(vsmSequence)) {
					switch (this.AssociatedObject.ControlParameterType) {
						case ControlParameterTypeEnum.Velocity:
						// Velocity and Mouth write nothing on a click, but the active part is
						// still switched and the state finished.
						case ControlParameterTypeEnum.Mouth: {
							break;
						}
						default: {
							musicalEditor.SelectAllInActiveTrack(false);
							// ドラッグした位置に既存のコントローラーがあったら置き換え
							VSMRelTick posTick = MouseDownPosTick - selectPart.AbsPosTick;
							VSMRelTick endPosTick = posTick;
							// ラインに重なって書かれた値表現を削除します。
							t.Result = musicalEditor.RemoveControlParameter(selectPart, posTick, endPosTick, true);
							if (!t.Result) {
								error(Properties.Resources.MsgBox_Delete_ControlParameter_Error);
								return;
							}
							double value = 0;
							// Holding Ctrl writes the parameter's default value. Otherwise the
							// mouse-down Y is converted to a value, and the fraction is cut off
							// when it is cast to int.
							if ((Keyboard.Modifiers & ModifierKeys.Control) != 0) {
								value = MusicalEditorViewModel.GetDefaultControllerValue(this.AssociatedObject.ControlParameterType);
							}
							else {
								value = this.AssociatedObject.ConvertViewPointToControlParameterValue(MouseDownPoint.Y);
							}
							VSMControllerType cType = MusicalEditorViewModel.CtrlParamTypeToVSMControllerType(this.AssociatedObject.ControlParameterType);
							// A failed insert shows the error and finishes, and the return skips
							// the active-part switch.
							if (selectPart.InsertController(posTick, cType, (int)value) == null) {
								error(Properties.Resources.MsgBox_Add_ControlParameter_Error);
								t.Result = false;
								return;
							}
							break;
						}
					}
				}
				// アクティブパートが未設定時はパート切り替え
				if (musicalEditor.ActivePart == null) {
					musicalEditor.ChangeActivePart(selectPart);
				}
				else {
					// アクティブなパートが変更されたか？
					if (!musicalEditor.ActivePart.Equals(selectPart)) {
						// パート切り替え
						musicalEditor.ChangeActivePart(selectPart);
					}
				}
			}
			finish();
		}
		/// <summary>
		/// マウスキャプチャを失ったときのイベント
		/// </summary>
		/// <param name="sender">イベントソース</param>
		/// <param name="e">イベント パラメータ</param>
		private void OnLostMouseCapture(object sender, MouseEventArgs e) {
			if (this.Mode != BehaviorMode.ParameterLineInsertWait) {
				return;
			}
			// Only TargetPart and the mode are reset here. The preview, the drag points and the
			// cursor are left unchanged.
			TargetPart = null;
			// 処理中止
			this.Mode = BehaviorMode.Idle;
		}
	}
}
