/*
 * Handles the track view while it waits for a command: as long as Mode is Idle it fits the cursor
 * and tooltip to whatever lies under the pointer, changes the selection on a right click, moves
 * the selected part with the arrow keys, and can pause auto scrolling during playback. OnAttached
 * adds the mouse and key handlers to AssociatedObject, and OnDetaching removes the same set, so
 * the two lists must stay matched. Nothing here hooks up ChangeCursorMouseOver; it is protected so
 * that subclasses can call it from their own mouse-move handlers. The right-click and key handlers
 * wrap their selection changes in a SelectionNotifier on the sequence.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;
using System.Windows.Threading;
using Ralleria.VOCALOID.MusicalEditor;
using Ralleria.VOCALOID.VSM;
using Ralleria.VOCALOID.WaveEditor;
using WPF = System.Windows;
using WPFControls = System.Windows.Controls;
using WPFMedia = System.Windows.Media;
using WPFMediaImaging = System.Windows.Media.Imaging;
using VSMAbsTick = Ralleria.VOCALOID.VSM.VSMAbsTick;

namespace Ralleria.VOCALOID.TrackEditor
{
	/// <summary>
	/// TrackViewDefaultBehavior 下層コマンド待ち中の共通ロジック
	/// </summary>
	public class TrackViewIdleBehaviorBase : TrackViewBehaviorBase
	{
		/// <summary>
		/// マウスカーソル下の TrackControl LaneControl の変更処理
		/// </summary>
		protected void ChangeCursorMouseOver(MouseEventArgs args)
		{
			// Picks a cursor from the kind of control under the pointer. On MIDI and audio tracks
			// the cursor is Hand inside a part, SizeWE on a part's left or right edge, and
			// DefaultCursor elsewhere. On lanes it depends on whether a breakpoint was hit and on
			// the editor mode. Any other control gets the default cursor, and the tooltip is
			// hidden. Each branch returns, so only one of them applies.
			if (args == null)
				return;

			var mainVM = MainVM;
			if (mainVM == null)
				return;

			Point ptCursor = args.GetPosition(AssociatedObject);
			var foundTrackCtrl = AssociatedObject.FindTrackControl(ptCursor);

			TrackControlLaneControlBase trackCtrl = foundTrackCtrl.TrackControl;
			var midiTrackControl = trackCtrl as MidiTrackControl;
			if (midiTrackControl != null)
			{
				// The part hit test needs coordinates relative to the track's grid canvas rather
				// than to the whole track view, so the position is read again here.
				ptCursor = args.GetPosition(midiTrackControl.xCanvasGrid);
				var foundPart = midiTrackControl.FindPart(ptCursor, true);
				// For example, a pointer inside a part but away from both edges gives Hand, either
				// edge gives SizeWE, and an empty spot gives DefaultCursor, which subclasses such
				// as the line idle behavior set.
				AssociatedObject.Cursor = (foundPart.UIPart != null)
					? (!foundPart.IsEdgeLeft && !foundPart.IsEdgeRight)
						? Cursors.Hand //com#21_000379
						: Cursors.SizeWE
					: TrackViewBehaviorBase.DefaultCursor;
				return;
			}

			var audioTrackControl = trackCtrl as AudioTrackControl;
			if (audioTrackControl != null)
			{
				ptCursor = args.GetPosition(audioTrackControl.xCanvasGrid);
				var foundPart = audioTrackControl.FindPart(ptCursor, true);
				AssociatedObject.Cursor = (foundPart.UIPart != null)
					? (!foundPart.IsEdgeLeft && !foundPart.IsEdgeRight)
						? Cursors.Hand //com#21_000379
						: Cursors.SizeWE
					: TrackViewBehaviorBase.DefaultCursor;
				return;
			}

			var laneControl = trackCtrl as LaneControlBase;
			if (laneControl != null)
			{
				// The breakpoint search uses the lane's CanvasGrid coordinates, but the tooltip
				// below is still given ptCursor in track-view coordinates.
				var breakPoint = laneControl.FindBreakPoint(args.GetPosition(laneControl.CanvasGrid));
				if (breakPoint == null)
				{
					AssociatedObject.Cursor = TrackViewBehaviorBase.DefaultCursor;
					AssociatedObject.xToolTip.Visibility = Visibility.Hidden;
				}
				else
				{
					// Over a breakpoint the cursor guide is hidden. Only the Arrow and Scissors
					// modes show the breakpoint tooltip, and a mode not listed here clears the
					// view's own cursor by setting it to null.
					AssociatedObject.xMouseCursorGuide.Visibility = Visibility.Hidden;
					switch (mainVM.EditorMode.Mode)
					{
						case EditMode.Arrow:
						case EditMode.Scissors:
							AssociatedObject.Cursor = Cursors.Hand;
							AssociatedObject.UpdateToolTip(breakPoint, ptCursor);
							break;
						case EditMode.Pencil:
							AssociatedObject.Cursor = VocCursors.Pencil;
							break;
						case EditMode.Line:
							AssociatedObject.Cursor = VocCursors.LinePencil;
							break;
						default:
							AssociatedObject.Cursor = null;
							break;
					}
				}
				return;
			}

			AssociatedObject.Cursor = TrackViewBehaviorBase.DefaultCursor;
			AssociatedObject.xToolTip.Visibility = Visibility.Hidden;
		}

		/// <summary>
		/// アタッチ処理
		/// </summary>
		protected override void OnAttached()
		{
			base.OnAttached();

			//キーイベントハンドラの追加
			AssociatedObject.MouseLeave += this.OnMouseLeave;
			// Subclasses subscribe their own private handlers to these same events, so both sets
			// run for each event. Every handler added here must also be removed in OnDetaching.
			AssociatedObject.MouseLeftButtonDown += this.OnMouseLeftButtonDown;
			AssociatedObject.MouseRightButtonDown += this.OnMouseRightButtonDown;
			AssociatedObject.KeyDown += this.OnKeyDown;
		}

		/// <summary>
		/// デタッチ処理
		/// </summary>
		protected override void OnDetaching()
		{
			base.OnDetaching();

			//キーイベントハンドラの除去
			AssociatedObject.MouseLeave -= this.OnMouseLeave;
			AssociatedObject.MouseLeftButtonDown -= this.OnMouseLeftButtonDown;
			AssociatedObject.MouseRightButtonDown -= this.OnMouseRightButtonDown;
			AssociatedObject.KeyDown -= this.OnKeyDown;
		}

		///MouseLeave
		private void OnMouseLeave(object sender, WPF.Input.MouseEventArgs e)
		{
			// Each mouse handler returns at once unless Mode is Idle, so it stays out of the way
			// while a drag or another command owns the behavior.
			if (Mode != BehaviorMode.Idle) return;

			// When the pointer leaves the view, the divide-part line is cleared with no part and
			// tick -1, and the cursor, tooltip and guide are all reset so nothing stays drawn.
			AssociatedObject.DividePartLine = new DividePartLineArgs(null, new VSMAbsTick(-1L));
			AssociatedObject.Cursor = null;
			AssociatedObject.xToolTip.Visibility = Visibility.Hidden;
			AssociatedObject.xMouseCursorGuide.Visibility = Visibility.Hidden;
		}

		///MouseLeftButtonDown
		private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (Mode != BehaviorMode.Idle) return;

			// Takes the view model from DataContext and changes no selection. It only pauses auto
			// scrolling: if audio is playing, nothing is being recorded and the track editor's
			// AutoScrollMode is On, the main view model is set to TemporaryOff. In any other state
			// the mode is left as it is.
			var vm = AssociatedObject.DataContext as TrackEditorViewModel;
			if (vm == null)
				return;

			var mainVM = MainVM;
			if (mainVM == null)
				return;

			var player = App.AudioPlayer;
			if (player != null &&
				player.IsPlaying &&
				!mainVM.IsRecording &&
				vm.AutoScrollMode == AutoScrollMode.On)
			{
				mainVM.AutoScrollMode = AutoScrollMode.TemporaryOff;
			}
		}

		///MouseRightButtonDown
		private void OnMouseRightButtonDown(object sender, MouseButtonEventArgs e)
		{
			// A right click on an unselected part or breakpoint makes it the only selection. A
			// right click on an already selected part keeps the current selection and only passes
			// the part to SetPreferablePart.
			if (Mode != BehaviorMode.Idle) return;

			var vm = VM;
			if (vm == null)
				return;
			var sequence = vm.Sequence;
			if (sequence == null)
				return;

			using (new SelectionNotifier(sequence))
			{
			// (com#19_000343)選択されているイベントの変更を抑制。Sequence選択解除の抑制です。
			// DoUpdateView呼び出し後に推定されるUpdateView()の処理による副作用を調べるのが大変なので、
			// この関数の最後に移動しちゃったりはしない方向で。
			var pointTrackView = e.GetPosition(AssociatedObject);
			var foundTrackCtrl = AssociatedObject.FindTrackControl(pointTrackView);

			{
				// MIDIトラック
				TrackControlLaneControlBase trackCtrl = foundTrackCtrl.TrackControl;
				if (trackCtrl is MidiTrackControl midiTrackControl)
				{
					var pointTrackControl = e.GetPosition(midiTrackControl.xCanvasGrid);
					var foundPart = midiTrackControl.FindPart(pointTrackControl, false);
					if (foundPart.UIPart is UIMidiPart uiPart)
					{
						if (uiPart.Part is WIVSMMidiPart vsmMidiPart)
						{
							if (!vsmMidiPart.IsSelected)
							{
								// The selection is cleared before the part is selected, so the
								// clicked part becomes the only one. The view is then refreshed,
								// and the active part and track move only if the sequence has an
								// active track.
								sequence.SelectAllTrackEditorEvents(false);
								sequence.SelectPart(vsmMidiPart, true);

								vm.DoUpdateView(this, UpdateViewTypeFlag.AllParameterSelectionChanged);
								if (sequence.HasActiveTrack)
									vm.ChangeActivePartAndTrack(vsmMidiPart);
							}
							else
							{
								sequence.SetPreferablePart(vsmMidiPart);
							}

							// Musical Editor の選択パートに対応する箇所に移動
							var musicalEditorVM = MusicalEditorVM;
							// Returning here only skips the scroll, because the selection has
							// already changed. The return also leaves the using block, which
							// disposes the notifier.
							if (musicalEditorVM == null)
								return;
							musicalEditorVM.ScrollToPart(vsmMidiPart, PartScrollType.PartHeadLeft, VSMAbsTick.Zero);
						}
					}
				}
				else if (trackCtrl is AudioTrackControl audioTrackControl)
				{
					//Wave(Audio)トラック
					var pointTrackControl = e.GetPosition(audioTrackControl.xCanvasGrid);
					var foundPart = audioTrackControl.FindPart(pointTrackControl, false);
					if (foundPart.UIPart is UIAudioPart uiPart)
					{
						if (uiPart.Part is WIVSMAudioPart vsmPart)
						{
							if (!vsmPart.IsSelected)
							{
								sequence.SelectAllTrackEditorEvents(false);
								sequence.SelectPart(vsmPart, true);

								vm.DoUpdateView(this, UpdateViewTypeFlag.AllParameterSelectionChanged);
								if (sequence.HasActiveTrack)
									vm.ChangeActivePartAndTrack();
							}
							else
							{
								sequence.SetPreferablePart(vsmPart);
							}

							//Wave Editor の選択パートに対応する箇所に移動
							var waveEditorVM = WaveEditorVM;
							if (waveEditorVM == null)
								return;
							waveEditorVM.ScrollToPart(vsmPart, PartScrollType.PartHeadLeft, VSMAbsTick.Zero);
						}
					}
				}
				else if (trackCtrl is LaneControlBase laneControl)
				{
					var pointLaneControl = e.GetPosition(laneControl.CanvasGrid);
					var breakPoint = laneControl.FindBreakPoint(pointLaneControl);
					// The null-conditional check covers both a lane with no hit and a hit that has
					// no breakpoint. Only an unselected breakpoint changes the selection, and
					// lanes never scroll an editor.
					if (breakPoint?.BreakPoint != null)
					{
						if (!breakPoint.BreakPoint.IsSelected)
						{
							sequence.SelectAllTrackEditorEvents(false);

							breakPoint.BreakPoint.IsSelected = true;

							vm.DoUpdateView(this, UpdateViewTypeFlag.AllParameterSelectionChanged);
						}
					}
				}
			}
			}
		}

		/// キーダウンイベントハンドラ
		private void OnKeyDown(object sender, KeyEventArgs e)
		{
			//-- 変数宣言
			var vm = VM;
			if (vm == null)
				return;
			var sequence = vm.Sequence;
			if (sequence == null)
				return;

			// The key handler has no Mode check; mouse capture serves as the guard instead. While
			// a drag holds the capture, or when AssociatedObject is null (the ?? true treats that
			// as captured), the arrow keys do nothing.
			if (AssociatedObject?.IsMouseCaptured ?? true) return;

			// Only the arrow keys are handled and marked Handled. Up and Down share one call, and
			// the bool gives the direction.
			switch (e.Key)
			{
				case Key.Left:
					using (new SelectionNotifier(sequence))
					{
						//@ Selectionが頻発する重い処理を実施する場合には、SelectionNotifierが必要
						vm.ChangeSelectedPartToLeft();   //-- 左移動
						ChangeAutoScrollModeToTemporaryOff();
						e.Handled = true;
					}
					break;
				case Key.Right:
					using (new SelectionNotifier(sequence))
					{
						//@ Selectionが頻発する重い処理を実施する場合には、SelectionNotifierが必要
						vm.ChangeSelectedPartToRight();  //-- 右移動
						ChangeAutoScrollModeToTemporaryOff();
						e.Handled = true;
					}
					break;
				case Key.Up:
				case Key.Down:
					using (new SelectionNotifier(sequence))
					{
						//@ Selectionが頻発する重い処理を実施する場合には、SelectionNotifierが必要
						vm.ChangeSelectedPartToUpDown(e.Key == Key.Up);
						ChangeAutoScrollModeToTemporaryOff();
						e.Handled = true;
					}
					break;
			}
		}

		/// <summary>
		/// Uses the same test as the left-button handler, but takes the track editor view model
		/// from VM. Each arrow key press during playback therefore pauses auto scrolling.
		/// </summary>
		private static void ChangeAutoScrollModeToTemporaryOff()
		{
			var mainVM = MainVM;
			if (mainVM == null)
				return;
			var vm = VM;
			if (vm == null)
				return;

			var player = App.AudioPlayer;
			if (player != null &&
				player.IsPlaying &&
				!mainVM.IsRecording &&
				vm.AutoScrollMode == AutoScrollMode.On)
			{
				mainVM.AutoScrollMode = AutoScrollMode.TemporaryOff;
			}
		}
	}
}
