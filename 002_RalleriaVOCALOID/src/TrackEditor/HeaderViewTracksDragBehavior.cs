/*
 * Moves the dragged tracks by dragging their headers in the header view while the shared mode is
 * TracksDrag, or duplicates them when Ctrl is held. Mouse move places a drag ghost and an
 * insertion marker above or below the header under the pointer. Button up resolves the same
 * target, then changes the sequence inside a Transaction, with a SelectionNotifier covering the
 * whole drop. Both button up and loss of capture clear the shared drag state: the header, the
 * track list, both adorners, the cursor and the mode.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;
using Ralleria.VOCALOID.VSM;
using static Ralleria.VOCALOID.TrackEditor.HeaderViewBehaviorBase;
using static Ralleria.VOCALOID.MainViewModel;

namespace Ralleria.VOCALOID.TrackEditor;

/// <summary>
/// GUI behavior associated to drag-and-drop of tracks on header view.
/// </summary>
public class HeaderViewTracksDragBehavior:HeaderViewBehaviorBase {
	protected override void OnAttached() {
		base.OnAttached();
		this.AssociatedObject.MouseMove += OnMouseMove;
		this.AssociatedObject.MouseLeftButtonUp += OnMouseLeftButtonUp;
		this.AssociatedObject.LostMouseCapture += OnLostMouseCapture;
	}
	protected override void OnDetaching() {
		base.OnDetaching();
		this.AssociatedObject.MouseMove -= OnMouseMove;
		this.AssociatedObject.MouseLeftButtonUp -= OnMouseLeftButtonUp;
		this.AssociatedObject.LostMouseCapture -= OnLostMouseCapture;
	}

	private void OnMouseMove(object? sender, MouseEventArgs e) {
		if(_s_Mode != BehaviorMode.TracksDrag) { return; }
		if(this._vm is null) { return; }
		var pt = e.GetPosition(this.AssociatedObject);
		var screen_pt_mouse = this.AssociatedObject.PointToScreen(pt);
		var is_ctrl_pressed = Keyboard.Modifiers.HasFlag(ModifierKeys.Control);
		var screen_pt_tracks = this.AssociatedObject.PointToScreen(_s_PtDownHeaderView);
		// The ghost keeps the screen X of the press point and takes the mouse's Y, so it slides
		// only vertically.
		_s_DragAdorner?.SetScreenPosition(new(screen_pt_tracks.X, screen_pt_mouse.Y));
		var r = this.AssociatedObject.FindHeaderControl(pt);
		bool insert_last = false;
		HeaderControlBase? found;
		// Outside the view there is no target. Inside the view but below every header, the last
		// header becomes the target and the marker goes below it.
		if(!r.IsInsideView) {
			found = null;
		} else if(r.HeaderControl is not null) {
			found = r.HeaderControl;
		} else {
			found = this.AssociatedObject.xHeaderStackPanel.Children.OfType<HeaderControlBase>().Last();
			insert_last = true;
		}
		// The previous marker is detached on every move, so at most one is shown at a time.
		_s_InsertionAdorner?.Detach();
		_s_InsertionAdorner = found is null ? null : new(found, (r.IsLowerHalfOfHeaderControl | insert_last) ? HeaderInsertionAdorner.Position.Bottom : HeaderInsertionAdorner.Position.Top);
		this.AssociatedObject.Cursor = is_ctrl_pressed ? VocCursors.Duplicate : Cursors.Hand;
		this._vm.VerticalDragScroll = pt.Y;
	}
	private void OnMouseLeftButtonUp(object? sender, MouseButtonEventArgs e) {
		if(_s_Mode != BehaviorMode.TracksDrag) { return; }
		if(this._vm is null || this._vm.VSMSequence is not { } vsm_seq || this._vm.Sequence is not { } win_seq) { return; }
		using var notifier = new SelectionNotifier(win_seq);
		var pt = e.GetPosition(this.AssociatedObject);
		var r = this.AssociatedObject.FindHeaderControl(pt);
		bool insert_last = false;
		HeaderControlBase? found;
		if(!r.IsInsideView) {
			found = null;
		} else if(r.HeaderControl is not null) {
			found = r.HeaderControl;
		} else {
			found = this.AssociatedObject.xHeaderStackPanel.Children.OfType<HeaderControlBase>().Last();
			insert_last = true;
		}
		// Nothing in the sequence changes unless all of these exist: a destination track, a
		// pressed header, a non-empty track list, and sequence indexes for both the first dragged
		// track and the destination. The cleanup below runs either way.
		if(
			found?.Track is { } destination &&
			_s_HeaderControl?.Track is not null &&
			Tracks is not null && Tracks.Count > 0 &&
			Tracks.FirstOrDefault() is { } first &&
			vsm_seq.IndexOf(first) is { } first_source_idx &&
			vsm_seq.IndexOf(destination) is { } destination_idx
		) {
			if(Keyboard.Modifiers.HasFlag(ModifierKeys.Control)) {
				var insert_idx_d = destination_idx;
				// Copies go below the destination on its lower half or past the last header. Each
				// successful copy advances the index, so the copies keep the dragged order.
				if(r.IsLowerHalfOfHeaderControl | insert_last) { insert_idx_d++; }
				var diff = new List<WIVSMTrack>();
				bool midi_err = false;
				bool audio_err = false;
				using(var transaction = new Transaction(vsm_seq)) {
					foreach(var t in Tracks) {
						if(vsm_seq.IndexOf(t) is null) {
							continue;
						}
						// While App.Yvs equals this YVS value, a MIDI or AI MIDI track is skipped
						// once the MIDI count reaches MaxNumMidiTrack, and any other track is
						// skipped once the audio count reaches MaxNumAudioTrack. The warning for
						// skipped tracks is shown after the transaction ends.
						if(App.Yvs == YVS.E9413638C757 &&
							(t.Type == VSMTrackType.Midi || t.Type == VSMTrackType.MidiAi)) {
							if(vsm_seq.NumMidiTrack >= MaxNumMidiTrack) {
								midi_err = true;
								continue;
							}
						} else if (App.Yvs == YVS.E9413638C757 && vsm_seq.NumAudioTrack >= MaxNumAudioTrack) {
							audio_err = true;
							continue;
						}
						if(vsm_seq.DuplicateTrack(insert_idx_d, t, out var _) is { } new_t) {
							diff.Add(new_t);
							insert_idx_d++;
						} else {
							// A failed copy marks the transaction as failed and stops copying the
							// remaining tracks.
							transaction.Result = false;
							break;
						}
					}
					// On success, selection moves from the source tracks to their copies.
					if(transaction.Result) {
						foreach(var t in Tracks) {
							win_seq.SelectTrack(t, false);
						}
						foreach(var t in diff) {
							win_seq.SelectTrack(t, true);
						}
					} else {
						MessageBoxDeliverer.GeneralError(Properties.Resources.MsgBox_Duplicate_Track_Error);
					}
				}
				if(midi_err | audio_err) {
					MessageBoxDeliverer.GeneralWarning(Properties.Resources.MsgBox_TrackCouldNotBeAdded);
				}

				this._vm.DoUpdateView(this, UpdateViewTypeFlag.TrackSelectionChanged);
			} else {
				var insert_idx = destination_idx;
				// Dropping onto the first dragged track keeps its index. Otherwise the lower half
				// adds one, and a target past the source loses one. For example, dragging track 1
				// onto the lower half of track 3 gives 3, then 4, then 3.
				if(insert_idx != first_source_idx) {
					if(r.IsLowerHalfOfHeaderControl | insert_last) { ++insert_idx; }
					if(insert_idx > first_source_idx) { --insert_idx; }
				}
				using var transaction = new Transaction(vsm_seq);
				// The move is skipped only when the sequence has at most one track, a single track
				// is dragged, and it would stay at its own index.
				if(vsm_seq.NumTrack > 1 || first_source_idx != insert_idx || Tracks.Count != 1) {
					TrackIndexPair? prev = null;
					foreach(var t in Tracks) {
						if(vsm_seq.IndexOf(t) is not { } t_idx) {
							continue;
						}
						if(t_idx != insert_idx) {
							if(prev is { } p) {
								// When the previous move's index range covers this track's current
								// index, the target is pulled back by one before moving.
								if(p.Contains(t_idx)) { insert_idx--; }
							}
							transaction.Result = vsm_seq.MoveTrack(t_idx, insert_idx);
							if(!transaction.Result) { break; }
						}
						// Each placed track, whether moved or already in place, advances the
						// target, so the next track lands right after it.
						insert_idx++;
						prev = new() { Source = t_idx, Destination = insert_idx };
					}
					if(!transaction.Result) {
						MessageBoxDeliverer.GeneralError(Properties.Resources.MsgBox_Move_Track_Error);
					}
				}
			}
		}
		_s_HeaderControl = null;
		Tracks?.Clear();
		_s_DragAdorner?.Detach();
		_s_DragAdorner = null;
		_s_InsertionAdorner?.Detach();
		_s_InsertionAdorner = null;
		this.AssociatedObject.Cursor = null;
		_s_Mode = BehaviorMode.Idle;
		// ReleaseMouseCapture raises LostMouseCapture, whose handler then returns early because
		// the mode is already Idle.
		this.AssociatedObject.ReleaseMouseCapture();
	}
	private void OnLostMouseCapture(object? sender, MouseEventArgs e) {
		if(_s_Mode != BehaviorMode.TracksDrag) { return; }
		_s_HeaderControl = null;
		Tracks?.Clear();
		_s_DragAdorner?.Detach();
		_s_DragAdorner = null;
		_s_InsertionAdorner?.Detach();
		_s_InsertionAdorner = null;
		this.AssociatedObject.Cursor = null;
		_s_Mode = BehaviorMode.Idle;
	}

	/// <summary>
	/// Inclusive range of indexes touched by one move, tested the same way whichever of Source or
	/// Destination is larger.
	/// </summary>
	private class TrackIndexPair {
		public ulong Source { get; set; }
		public ulong Destination { get; set; }

		public bool Contains(ulong trackIndex) {
			ulong min = System.Math.Min(Source, Destination);
			ulong max = System.Math.Max(Source, Destination);
			return trackIndex >= min && trackIndex <= max;
		}
	}
}
