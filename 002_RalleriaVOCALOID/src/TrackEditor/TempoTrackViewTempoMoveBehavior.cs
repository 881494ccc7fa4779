/*
 * Completes a drag of tempo points on the tempo track. While the pointer moves, the view updates
 * the move nominee from the press point and fills horizontalOffset and verticalOffset. The release
 * handler reads horizontalOffset to choose the order in which it applies the nominee points. On
 * release, inside one transaction, it clears the destination tick range. It then either inserts
 * selected copies at the nominee positions when Alt is held, or moves and re-values the original
 * tempos. Losing capture mid-drag clears the nominees and cursor without writing anything.
 */
using System.Windows;
using System.Windows.Input;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor
{
	// TempoTrackView の移動処理
	public class TempoTrackViewTempoMoveBehavior : TempoTrackViewBehaviorBase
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
			if (Mode != BehaviorMode.TempoMove)
				return;
			// targetNomineeTempo is the nominee created when the move began. Without it or
			// TargetTempo, nothing is updated.
			if (vm == null || TargetTempo == null || targetNomineeTempo == null)
				return;

			var currentPoint = e.GetPosition(this.AssociatedObject.xCanvasGrid);

			// The offsets passed by ref are written here and read on release to pick the loop
			// direction.
			this.AssociatedObject.UpdateMoveNominee(currentPoint, PtDownOnViewCanvasGrid, TargetTempo, ref horizontalOffset, ref verticalOffset);
			this.AssociatedObject.UpdateMouseCursorGuide(currentPoint, targetNomineeTempo);
			// The duplicate cursor shows while Alt is held. This matches the release handler,
			// which copies instead of moving when Alt is down at that moment.
			this.AssociatedObject.Cursor = (Keyboard.Modifiers & ModifierKeys.Alt) != 0 ? VocCursors.Duplicate : Cursors.Hand;

			var horizontalScroll = e.GetPosition(this.AssociatedObject);
			vm.HorizontalDragScroll = horizontalScroll.X;
		}

		private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			if (Mode != BehaviorMode.TempoMove)
				return;
			var mtm = MainVM;
			if (mtm == null || mtm.VSMSequence == null)
				return;
			var seq = mtm.VSMSequence;
			var vm = this.AssociatedObject.DataContext as TrackEditorViewModel;
			if (vm == null || vm.Sequence == null)
			{
				Finish();
				return;
			}
			var s = vm.Sequence;

			// Outside Pencil mode, the cursor guide is hidden once the drag ends.
			if (mtm.EditorMode.Mode != EditMode.Pencil)
			{
				this.AssociatedObject.xMouseCursorGuide.Visibility = Visibility.Collapsed;
			}

			var current = e.GetPosition(this.AssociatedObject);

			var nomineeTempo = this.AssociatedObject?.xNomineeTempo?.Bps;
			// An empty nominee list ends the gesture here. This also keeps
			// DeleteDestinationParameters from indexing an empty list.
			if (nomineeTempo == null || nomineeTempo.Count == 0)
			{
				Finish();
				return;
			}

			using (var trans = new Transaction(seq))
			{
				// With Alt, the originals stay in place. Each nominee point that has a Tempo is
				// inserted as a new selected tempo, with its value rounded by RoundTempoValue. Any
				// failed insert reports an error and stops.
				if ((Keyboard.Modifiers & ModifierKeys.Alt) != 0)
				{
					DeleteDestinationParameters(true);
					s.SelectAllTempos(false);

					// Rightward drags walk the nominee list from last to first, and other drags
					// walk it from first to last.
					if (horizontalOffset > 0)
					{
						for (int i = nomineeTempo.Count - 1; 0 <= i; --i)
						{
							var tempo = nomineeTempo[i];
							if (tempo != null && tempo.Tempo != null)
							{
								var value = vm.RoundTempoValue(tempo.Value);
								var insertedTempo = seq.InsertTempo(tempo.RelPosTick, value);
								if (insertedTempo == null)
								{
									Error(Properties.Resources.MsgBox_Add_Tempo_Error);
									trans.Result = false;
									return;
								}
								insertedTempo.IsSelected = true;
							}

						}
					}
					else
					{
						for (int i = 0; i < nomineeTempo.Count; ++i)
						{
							var tempo = nomineeTempo[i];
							if (tempo != null && tempo.Tempo != null)
							{
								var value = vm.RoundTempoValue(tempo.Value);
								var insertedTempo = seq.InsertTempo(tempo.RelPosTick, value);
								if (insertedTempo == null)
								{
									Error(Properties.Resources.MsgBox_Add_Tempo_Error);
									trans.Result = false;
									return;
								}
								insertedTempo.IsSelected = true;
							}
						}
					}
				}
				else
				{
					DeleteDestinationParameters(false);

					if (horizontalOffset > 0)
					{
						for (int i = nomineeTempo.Count - 1; 0 <= i; --i)
						{
							var tempo = nomineeTempo[i];
							if (tempo != null && tempo.Tempo != null)
							{
								// The tempo at tick 0 is not moved. Instead, a copy is inserted at
								// the new tick, the original is deselected and the copy is
								// selected, so tick 0 keeps its tempo.
								if (tempo.Tempo.RelPosTick == 0)
								{
									var value = vm.RoundTempoValue(tempo.Value);
									var insertedTempo = seq.InsertTempo(tempo.RelPosTick, value);
									if (insertedTempo == null)
									{
										Error(Properties.Resources.MsgBox_Move_Tempo_Error);
										trans.Result = false;
										return;
									}
									tempo.Tempo.IsSelected = false;
									vm.DoUpdateView(this, UpdateViewTypeFlag.TempoSelectionChanged, null, null);
									insertedTempo.IsSelected = true;
									trans.Result = true;
								}
								else
								{
									// Position and value are changed separately, and each only
									// where it differs from the nominee. The value is rounded
									// before it is written.
									if (tempo.Tempo.RelPosTick != tempo.RelPosTick)
									{
										trans.Result = seq.MoveTempo(tempo.RelPosTick, tempo.Tempo);
										if (!trans.Result)
										{
											Error(Properties.Resources.MsgBox_Move_Tempo_Error);
											return;
										}
									}
									if (tempo.Tempo.Value != tempo.Value)
									{
										tempo.Tempo.Value = vm.RoundTempoValue(tempo.Value);
									}
								}
							}
						}
					}
					else
					{
						for (int i = 0; i < nomineeTempo.Count; ++i)
						{
							var tempo = nomineeTempo[i];
							if (tempo != null && tempo.Tempo != null)
							{
								if (tempo.Tempo.RelPosTick != tempo.RelPosTick)
								{
									trans.Result = seq.MoveTempo(tempo.RelPosTick, tempo.Tempo);
									if (!trans.Result)
									{
										Error(Properties.Resources.MsgBox_Move_Tempo_Error);
										return;
									}
								}
								if (tempo.Tempo.Value != tempo.Value)
								{
									tempo.Tempo.Value = vm.RoundTempoValue(tempo.Value);
								}
							}
						}
					}
				}
			}
			Finish();

			void Finish()
			{
				this.AssociatedObject?.ClearNominees();
				Mode = BehaviorMode.Idle;
				if (this.AssociatedObject != null)
				{
					this.AssociatedObject.Cursor = null;
					this.AssociatedObject.ReleaseMouseCapture();
				}
			}

			void Error(string message)
			{
				MessageBoxDeliverer.GeneralError(message);
				Finish();
			}
		}

		private void OnLostMouseCapture(object sender, MouseEventArgs e)
		{
			if (Mode != BehaviorMode.TempoMove)
				return;

			var mtm = MainVM;
			if (mtm == null)
				return;

			this.AssociatedObject.ClearNominees();

			// The guide is also hidden here outside Pencil mode, but only when the DataContext is
			// a TrackEditorViewModel.
			if (this.AssociatedObject.DataContext is TrackEditorViewModel && mtm.EditorMode.Mode != EditMode.Pencil)
			{
				this.AssociatedObject.xMouseCursorGuide.Visibility = Visibility.Collapsed;
			}

			this.AssociatedObject.Cursor = null;

			Mode = BehaviorMode.Idle;
		}

		/// <summary>
		/// Removes tempos from the tick of the first nominee point to that of the last, passing
		/// isAllDelete through to RemoveTempo. The caller checks beforehand that the list is not
		/// empty, because Bps[0] and Bps[^1] need at least one entry.
		/// </summary>
		private void DeleteDestinationParameters(bool isAllDelete)
		{
			var minTempo = this.AssociatedObject.xNomineeTempo.Bps[0];
			var maxTempo = this.AssociatedObject.xNomineeTempo.Bps[^1];
			if (minTempo != null && maxTempo != null)
			{
				this.AssociatedObject.RemoveTempo(minTempo.RelPosTick, maxTempo.RelPosTick, isAllDelete);
			}
		}
	}
}
