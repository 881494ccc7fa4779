/*
 * Carries out a freehand pitch pencil drag while Mode is PitchEditPencil. Each mouse move adds the
 * pointer to PitchEditingPoints, drops older points that the stroke has just swept over, and
 * redraws the preview curve. On left release the points are turned into ticks and pitch values and
 * written into the active part inside a Transaction. That write is wrapped in a score edit when
 * BeginScoreEdit allows one. Both release and lost capture clear the shared point list and
 * previous point, and set Mode back to Idle.
 */
using System.Linq;

namespace Ralleria.VOCALOID.MusicalEditor {
	public class PitchEditPencilBehavior : PianorollViewBehaviorBase {
		protected override void OnAttached() {
			base.OnAttached();
			AssociatedObject.MouseMove += this.OnMouseMove;
			AssociatedObject.MouseLeftButtonUp += this.OnMouseLeftButtonUp;
			AssociatedObject.LostMouseCapture += this.OnLostMouseCapture;
		}

		protected override void OnDetaching() {
			base.OnDetaching();
			AssociatedObject.MouseMove -= this.OnMouseMove;
			AssociatedObject.MouseLeftButtonUp -= this.OnMouseLeftButtonUp;
			AssociatedObject.LostMouseCapture -= this.OnLostMouseCapture;
		}

		private void OnMouseMove(object sender, System.Windows.Input.MouseEventArgs e) {
			if (this.Mode != BehaviorMode.PitchEditPencil) {
				return;
			}

			var vm = MusicalEditorVM;
			if (vm == null) {
				return;
			}

			var newPoint = e.GetPosition(AssociatedObject);
			if (PitchEditingPoints.Any()) {
				// Walks backward so that RemoveAt does not shift indexes still to be visited.
				// Points whose X lies in the range swept since the previous point are removed, so
				// redrawing over a stretch replaces it. Example: moving right from X 10 to 20 with
				// points at 10, 15 and 20 removes 15 and 20 (left bound exclusive, right
				// inclusive) and keeps 10. Moving left from 20 to 10 removes points with 10 <= X <
				// 20. With no horizontal change, only points at exactly that X are removed.
				for (int i = PitchEditingPoints.Count - 1; 0 <= i; i--) {
					if (PitchEditPreviousPoint.X < newPoint.X) {
						if (PitchEditPreviousPoint.X < PitchEditingPoints[i].X) {
							if (PitchEditingPoints[i].X <= newPoint.X) {
								PitchEditingPoints.RemoveAt(i);
							}
						}
					} else if (newPoint.X < PitchEditPreviousPoint.X) {
						if (newPoint.X <= PitchEditingPoints[i].X) {
							if (PitchEditingPoints[i].X < PitchEditPreviousPoint.X) {
								PitchEditingPoints.RemoveAt(i);
							}
						}
					} else if (PitchEditPreviousPoint.X == newPoint.X) {
						if (newPoint.X == PitchEditingPoints[i].X) {
							PitchEditingPoints.RemoveAt(i);
						}
					}
				}
			}
			PitchEditingPoints.Add(newPoint);
			// Keeps the list ordered by X so the curve runs left to right; Sign turns the double
			// difference into the int the comparison needs.
			PitchEditingPoints.Sort((a, b) => System.Math.Sign(a.X - b.X));

			PitchEditPreviousPoint = newPoint;
			AssociatedObject.UpdateEditPitchCurve(PitchEditingPoints);

			vm.HorizontalDragScroll = newPoint.X;
			vm.VerticalDragScroll = newPoint.Y;
		}

		private void OnMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e) {
			// finish resets all drag state and runs on every exit path, whether the write
			// succeeded or not.
			void finish() {
				AssociatedObject.EndPencilPitchCurve();
				AssociatedObject.ClearNominees();
				PitchEditPreviousPoint = zeroPoint;
				PitchEditingPoints.Clear();
				Mode = BehaviorMode.Idle;
				AssociatedObject.Cursor = null;
				// Mode is already Idle here, so the LostMouseCapture raised by this release
				// returns early instead of resetting a second time.
				AssociatedObject.ReleaseMouseCapture();
			}
			void error() { MessageBoxDeliverer.GeneralError(Ralleria.VOCALOID.Properties.Resources.MsgBox_Edit_Pitch_Error); finish(); }

			if (this.Mode != BehaviorMode.PitchEditPencil) {
				return;
			}

			var vm = MusicalEditorVM;
			var sequence = vm?.VSMSequence;
			var part = vm?.ActivePart;
			// A missing view model, sequence, active part or score enumerator ends the drag
			// without editing anything.
			if (vm == null || sequence == null || part == null || vm.GetScoreEnumerator(part) == null) {
				finish();
				return;
			}

			if (!PitchEditingPoints.Any()) {
				finish();
				return;
			}

			// The result decides whether a score edit is open, and an open one must be ended or
			// cancelled on every path below.
			var bIsEditableScore = part.BeginScoreEdit();

			// Tracks the earliest and latest tick written, so the score update covers just that
			// range.
			MinMaxCalculator<Ralleria.VOCALOID.VSM.VSMAbsTick> minMaxCalc = new MinMaxCalculator<Ralleria.VOCALOID.VSM.VSMAbsTick>();
			// Each step stores its outcome in transaction.Result. A false result at any step
			// cancels an open score edit, shows the error box and ends the drag.
			using (var transaction = new Transaction(sequence)) {
				transaction.Result = part.BeginDirectPitchEdit();
				if (!transaction.Result) {
					if (bIsEditableScore) { part.CancelScoreEdit(); }
					error();
					return;
				}

				foreach (var point in PitchEditingPoints) {
					var tick = vm.CalcViewPositionToTick(point.X, QuantizeStrategy.None);
					minMaxCalc.Append(tick);

					int newRoughNote = vm.GetNoteNumber(AssociatedObject.ActualHeight, point.Y);
					// remain is the offset from the center of the rough note's key, measured in
					// keys, and is positive above the center because Y grows downward. Example:
					// OneKeyHeight 10 with a key top of 100 puts the center at 105; a point at Y
					// 102 gives (105 - 102) / 10 = 0.3, so the pitch comes from newRoughNote +
					// 0.3.
					float remain = (float)(((float)(vm.CalcNoteNumberTopPosition(newRoughNote) + vm.OneKeyHeight / 2d) - point.Y) / vm.OneKeyHeight);
					var newPit = Ralleria.VOCALOID.VSM.VSMScore.GetPitchFromRawNoteNumber(newRoughNote + remain);

					// Ticks are made relative to the part's start before they are written.
					transaction.Result = part.UpdateDirectPitchEdit(tick - part.AbsBeginTick, newPit);
					if (!transaction.Result) {
						if (bIsEditableScore) { part.CancelScoreEdit(); }
						error();
						return;
					}
				}
				transaction.Result = part.EndDirectPitchEdit();
				if (!transaction.Result) {
					if (bIsEditableScore) { part.CancelScoreEdit(); }
					error();
					return;
				}

				if (bIsEditableScore) {
					// The range is applied only when both Min and Max hold values; otherwise the
					// open score edit is cancelled.
					if (transaction.Result
						&& minMaxCalc.Min is Ralleria.VOCALOID.VSM.VSMAbsTick min
						&& minMaxCalc.Max is Ralleria.VOCALOID.VSM.VSMAbsTick max)
					{
						// Example: a part starting at tick 480 with points spanning ticks 960 to
						// 1920 gives the part-relative range 480 to 1440.
						part.UpdateScoreEdit(false, (int)(min - part.AbsBeginTick), (int)(max - part.AbsBeginTick));
						part.EndScoreEdit();
					}
					else {
						part.CancelScoreEdit();
					}
				}
			}
			finish();
		}

		/// <summary>
		/// Losing capture while drawing discards the collected points without writing any pitch and
		/// without calling EndPencilPitchCurve.
		/// </summary>
		private void OnLostMouseCapture(object sender, System.Windows.Input.MouseEventArgs e) {
			if (this.Mode != BehaviorMode.PitchEditPencil) {
				return;
			}

			AssociatedObject.ClearNominees();
			PitchEditPreviousPoint = zeroPoint;
			PitchEditingPoints.Clear();
			Mode = BehaviorMode.Idle;
			AssociatedObject.Cursor = null;
		}
	}
}
