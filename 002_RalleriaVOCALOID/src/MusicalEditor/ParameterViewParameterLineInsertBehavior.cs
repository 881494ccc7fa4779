/*
 * Turns a mouse drag on the parameter view into edited parameter values, once the mode has become
 * ParameterLineInsert. Mouse moves redraw a preview line from the mouse-down tick and Y to the
 * current position. Releasing the button writes the values inside a Transaction. For Velocity and
 * Mouth it sets each covered note's value from the line. For other parameters it replaces the
 * controllers in the dragged range. Losing mouse capture drops the drag without writing anything.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.MusicalEditor {
	/// <summary>
	/// パラメータビュー上にライン描く
	/// </summary>
	public class ParameterViewParameterLineInsertBehavior : ParameterViewBehaviorBase {
		/// <summary>
		/// アタッチ時の処理
		/// </summary>
		protected override void OnAttached() {
			base.OnAttached();
			// 登録
			this.AssociatedObject.MouseMove += OnMouseMove;
			this.AssociatedObject.MouseLeftButtonUp += OnMouseLeftButtonUp;
			this.AssociatedObject.LostMouseCapture += OnLostMouseCapture;
		}
		/// <summary>
		/// デタッチ時の処理
		/// </summary>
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
			// Each handler returns unless Mode is ParameterLineInsert.
			// ParameterViewParameterLineInsertWaitBehavior sets that mode on the first mouse move
			// after the press.
			if (this.Mode != BehaviorMode.ParameterLineInsert) {
				return;
			}
			MusicalEditorViewModel musicalEditor = MusicalEditorVM;
			// Without a view model or target part the drag cannot go on. State is reset to Idle
			// and capture is released, the same steps as finish in the button-up handler.
			if (musicalEditor == null || TargetPart == null) {
				this.AssociatedObject.ClearNominees();
				this.AssociatedObject.DragPoints.Clear();
				TargetPart = null;
				this.Mode = BehaviorMode.Idle;
				this.AssociatedObject.Cursor = null;
				this.AssociatedObject.ReleaseMouseCapture();
				return;
			}

			// ドラッグ開始時のパートのABS
			Point mouseDownPoint = MouseDownPoint;
			mouseDownPoint.X = MouseDownPosTick.Value;
			// 現在のビュー座標
			Point mouse = e.GetPosition(this.AssociatedObject);
			// マウスカーソルの位置を表示する補助線を更新
			this.AssociatedObject.UpdateMouseCursorGuide(mouse);

			VSMAbsTick curPosTick;
			// Velocity and Mouth are per-note values, so the end tick follows the mouse exactly.
			// Other parameters snap the end tick to the nearest quantize step.
			switch (this.AssociatedObject.ControlParameterType) {
				case ControlParameterTypeEnum.Velocity:
				case ControlParameterTypeEnum.Mouth: {
					// ノート情報の場合、クオンタイズしない
					curPosTick = musicalEditor.CalcViewPositionToTick(mouse.X, QuantizeStrategy.None);
					break;
				}
				default: {
					// ノート情報以外
					curPosTick = musicalEditor.CalcViewPositionToTick(mouse.X, QuantizeStrategy.Nearest);
					break;
				} 
			}
			// ドラッグの軌跡を表示する
			this.AssociatedObject.UpdateDragLineNominee(TargetPart, MouseDownPosTick.Value, MouseDownPoint.Y, curPosTick.Value, mouse.Y);
			// カーソル変更
			this.AssociatedObject.Cursor = VocCursors.LinePencil;
			// 必要に応じてスクロール指定
			musicalEditor.HorizontalDragScroll = e.GetPosition(this.AssociatedObject).X;
		}
		/// <summary>
		/// マウスレフトボタンアップ時のイベントハンドラ
		/// </summary>
		/// <param name="sender">イベントソース</param>
		/// <param name="e">イベント パラメータ</param>
		private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
			if (this.Mode != BehaviorMode.ParameterLineInsert) {
				return;
			}
			WIVSMMidiPart selectPart = TargetPart;
			MusicalEditorViewModel musicalEditor = MusicalEditorVM;
			WIVSMSequence vsmSequence;
			Sequence sharpSequence;
			// If any of the part, view model or the two sequences is missing, nothing is written
			// and the drag just ends.
			if (selectPart == null
				|| musicalEditor == null
				|| ((vsmSequence = musicalEditor.VSMSequence) == null)
				|| ((sharpSequence = musicalEditor.Sequence) == null)) {
				finish();
				return;
			}
			// finish clears the preview, the drag points, the target part, the mode, the cursor
			// and the capture. Every exit runs it, either directly or through error.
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
						case ControlParameterTypeEnum.Mouth: {
							var baseCtrlParam = this.AssociatedObject.FindUIControlParameter(selectPart);
							if (baseCtrlParam?.Ctrls != null && baseCtrlParam.Ctrls.Count > 0) {
								for (int i = 0; i < baseCtrlParam.Ctrls.Count; i++) {
									if (!(baseCtrlParam.Ctrls[i] is Bar note)) {
										continue;							
									}
									if (note.Note == null) {
										continue;
									}
									var noteStart = note.Note.AbsPosTick;
									// noteEnd is the same tick as noteStart. So a note is kept
									// when its start tick lies between the first and last drag
									// point X, inclusive.
									var noteEnd = note.Note.AbsPosTick;
									if (this.AssociatedObject.DragPoints[0].X > noteStart.Value || noteEnd.Value > this.AssociatedObject.DragPoints[this.AssociatedObject.DragPoints.Count - 1].X) {
										continue;
									}
									int valueInner = 0;
									Point prev = new Point(-1, -1);
									// Drag point X is compared with ticks and Y is used as the
									// value. An exact X match takes that Y. Otherwise the first
									// point past the note is interpolated with the point before
									// it. For example, points (100,20) and (200,60) with a note at
									// 150 give 20 + 40*50/100 = 40.
									foreach (var dragPoint in this.AssociatedObject.DragPoints) {
										if (dragPoint.X == noteStart.Value) {
											valueInner = (int)dragPoint.Y;
											break;
										}
										else if (noteStart.Value < dragPoint.X && prev.X != -1 && prev.Y != -1) {
											valueInner = (int)(prev.Y + (dragPoint.Y - prev.Y) * (noteStart.Value - prev.X) / (dragPoint.X - prev.X));
											break;
										}
										prev = dragPoint;
									}
									// Clamps to 0..127, so an interpolated -5 becomes 0 and 140
									// becomes 127.
									valueInner = valueInner < 0 ? 0 : 127 < valueInner ? 127 : valueInner;

									t.Result = false;
									if (this.AssociatedObject.ControlParameterType == ControlParameterTypeEnum.Velocity) {
										note.Note.NoteVelocity = valueInner;
										note.ToolTip = $"{valueInner}";
										t.Result = true;
									}
									else /* 口形素材 */ {
										VSMNoteExpression noteExpression = note.Note.GetNoteExpression();
										noteExpression.Opening = valueInner;
										t.Result = note.Note.SetNoteExpression(noteExpression);
										note.ToolTip = $"{valueInner}";
									}
									// A failure on any note stops the remaining notes. error then
									// finishes, and the return skips the active-part switch.
									if (!t.Result) {
										error(Properties.Resources.MsgBox_Edit_Note_Error);
										return;
									}
								}
							}
							break;
						}
						default: {
							// ラインを描いて任意の値を編集する場合（ベロシティ・口形素材以外の場合…）
							if (this.AssociatedObject.DragPoints.Count > 1) {
								// 通常パラメータの場合 初めに選択状態を解除する
								musicalEditor.SelectAllInActiveTrack(false);

								// 部分の開始
								var startPoint = this.AssociatedObject.DragPoints[0];
								// 部分の終わり
								var endPoint = this.AssociatedObject.DragPoints.Last();
								// ドラッグ部分での値を入れ替えるためにドラッグ範囲を特定する
								VSMAbsTick target = selectPart.AbsPosTick;
								// The drag's absolute start and end ticks are turned into ticks
								// relative to the part start.
								VSMRelTick leftMost = new VSMAbsTick((long)startPoint.X) - target;
								VSMRelTick rightMost = new VSMAbsTick((long)endPoint.X) - target;
								int? rightDefaultValue = null;
								// Ｖ２互換の時
								bool isV2 = UserSettings.Instance.ControlParametersV2Compatible;
								if (isV2) {
									// This value is read before RemoveControlParameter, while the
									// range still holds its old controllers.
									rightDefaultValue = musicalEditor.GetControllerValueForV2Compatibility(selectPart, leftMost, rightMost);
								}
								// 全部消去してまた入れなおす
								t.Result = musicalEditor.RemoveControlParameter(selectPart, leftMost, rightMost, true);
								if (!t.Result) {
									error(Properties.Resources.MsgBox_Delete_ControlParameter_Error);
									return;
								}

								int minControllerValue = MusicalEditorViewModel.GetMinControllerValue(this.AssociatedObject.ControlParameterType),
									maxControllerValue = MusicalEditorViewModel.GetMaxControllerValue(this.AssociatedObject.ControlParameterType),
									defaultControllerValue = MusicalEditorViewModel.GetDefaultControllerValue(this.AssociatedObject.ControlParameterType);
								VSMControllerType controllerType = MusicalEditorViewModel.CtrlParamTypeToVSMControllerType(this.AssociatedObject.ControlParameterType);

								// 書く部分、書き終わり
								var target1 = musicalEditor.CalcTickToViewPosition(new VSMAbsTick((long)startPoint.X));
								var target2 = musicalEditor.CalcTickToViewPosition(new VSMAbsTick((long)endPoint.X));
								// 前半設定値のときに、上から下にドラッグしたか？
								bool isInit = (startPoint.Y > endPoint.Y);
								// 一つ前のコントローラー実体
								WIVSMMidiController controller = null;
								VSMRelTick? prec = null;
								int? valInner = null;
								// The loop steps one view unit at a time from the start position
								// to the end position. Each step may insert one controller.
								for (double i = target1; i <= target2; i++) {
									// This is an absolute tick kept in a VSMRelTick and clamped to
									// the dragged range. The insert below subtracts the part start
									// from it.
									VSMRelTick relPosTickInner = (VSMRelTick)Math.Clamp(musicalEditor.CalcViewPositionToTick((double)i, QuantizeStrategy.None).Value, (long)startPoint.X, (long)endPoint.X);
									// 重複トリガ
									if (prec == relPosTickInner) continue;
									// Linear interpolation of Y across the view span. For example,
									// start Y 0, end Y 100, target1 10, target2 60 and i 35 give
									// 100*25/50 = 50.
									int value = (int)(((startPoint.Y + ((endPoint.Y - startPoint.Y) * (i - target1)) / (target2 - target1))));
									value = Math.Max(minControllerValue, Math.Min(maxControllerValue, value));
									// 重複トリガ
									if (valInner == value) continue;
									// For pitch bend, a value strictly inside ±halfValue is
									// replaced by the default value. halfValue is the value range
									// divided by DrawHeight.
									if (musicalEditor.ControlParameterType == ControlParameterTypeEnum.PitchBend) {
										double halfValue = (double)(((maxControllerValue - minControllerValue)) / musicalEditor.DrawHeight);
										if ((-halfValue) < value && value < halfValue) {
											value = defaultControllerValue;
										}
									}
									// On a falling line each insert uses the value from the step
									// before, so the steps lag by one. The first insert uses its
									// own value.
									int insertValue = isInit ? (valInner ?? value) : value;
									// 途中
									controller = selectPart.InsertController(relPosTickInner - target.Value, controllerType, insertValue);
									if (controller == null) {
										error(Properties.Resources.MsgBox_Add_ControlParameter_Error);
										t.Result = false;
										return;
									}
									// prec and valInner are updated only after a successful
									// insert, so the skip checks compare against the last written
									// controller.
									prec = relPosTickInner;
									valInner = value;
								}
								// 終わりの
								VSMRelTick rrr2 = rightMost;
								int lastValue = (int)endPoint.Y;
								// If the last inserted controller lies before rightMost and its
								// value differs from the end point Y, the end value is added at
								// rightMost.
								if (controller != null) {
									if (controller.RelPosTick < rrr2 && controller.Value != lastValue) {
										if (selectPart.InsertController(rrr2, controllerType, lastValue) == null) {
											error(Properties.Resources.MsgBox_Add_ControlParameter_Error);
											t.Result = false;
											return;
										}
									}
								}
								// Ｖ２互換のために、領域外に値表現をつくる。
								if (isV2 && rightDefaultValue != null) {
									int value = rightDefaultValue ?? 0;
									VSMRelTick rightMostPlus = rightMost + 1;
									// 前半設定値以外だとエラーになるので、無いことを確認したうえで設定する。
									WIVSMMidiController existsController = selectPart.GetController(controllerType, rightMostPlus, true, true);
									// GetController can return a controller at another tick, so
									// the insert runs unless one sits exactly at rightMost+1.
									if (existsController == null || existsController.RelPosTick != rightMostPlus) {
										if (selectPart.InsertController(rightMostPlus, controllerType, value) == null) {
											error(Properties.Resources.MsgBox_Add_ControlParameter_Error);
											t.Result = false;
											return;
										}
									}
								}
							}
							break;
						}
					}
				}
				// アクティブパートが未設定時はパート切り替え
				if (musicalEditor.ActivePart == null) {
					musicalEditor.ChangeActivePart(selectPart);
				} else {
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
			if (this.Mode != BehaviorMode.ParameterLineInsert) {
				return;
			}
			// Capture is already lost, so the state is cleared without ReleaseMouseCapture and
			// nothing is written.
			this.AssociatedObject.ClearNominees();
			this.AssociatedObject.DragPoints.Clear();
			TargetPart = null;
			this.AssociatedObject.Cursor = null;
			// 処理中止
			this.Mode = BehaviorMode.Idle;
		}
	}
}
