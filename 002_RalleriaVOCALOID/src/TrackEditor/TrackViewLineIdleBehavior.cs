/*
 * Provides the idle state for the line tool. On attach it sets the shared DefaultCursor to the
 * line pencil and refreshes the cursor; on detach it sets DefaultCursor back to null. While Mode
 * is Idle, mouse moves update the cursor through the base ChangeCursorMouseOver and redraw the
 * cursor guide. A left press captures the mouse and stores the press point, its quantized tick, an
 * inflated hit rectangle and the minimum part duration in static fields of TrackViewBehaviorBase.
 * It then sorts the press by the control hit and moves Mode out of Idle into a wait state that
 * depends on that control. While the mouse is captured, Escape releases it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;
using System.Windows.Threading;
using Ralleria.VOCALOID.VSM;
using WPF = System.Windows;
using WPFControls = System.Windows.Controls;
using WPFMedia = System.Windows.Media;
using WPFMediaImaging = System.Windows.Media.Imaging;
using VSMAbsTick = Ralleria.VOCALOID.VSM.VSMAbsTick;

namespace Ralleria.VOCALOID.TrackEditor
{
	/// <summary>
	/// TrackViewLineCommand 下層コマンド待ち用振る舞い
	/// </summary>
	public class TrackViewLineIdleBehavior : TrackViewIdleBehaviorBase
	{
		/// <summary>
		/// アタッチ処理
		/// </summary>
		protected override void OnAttached()
		{
			base.OnAttached();

			//キーイベントハンドラの追加
			AssociatedObject.MouseMove += this.OnMouseMove;
			// The base class has already subscribed its own MouseLeftButtonDown and KeyDown
			// handlers. These are separate private methods, so both the base and derived handlers
			// run for each press and each key.
			AssociatedObject.MouseLeftButtonDown += this.OnMouseLeftButtonDown;
			AssociatedObject.KeyDown += this.OnKeyDown;

			// 動作モードを鉛筆に
			TrackViewBehaviorBase.DefaultCursor = VocCursors.LinePencil;

			//イベント内容作成前にカーソル形状が有効な形になるように修正
			InvokeMouseMove();
		}

		/// <summary>
		/// デタッチ処理
		/// </summary>
		protected override void OnDetaching()
		{
			base.OnDetaching();

			//キーイベントハンドラの除去
			AssociatedObject.MouseMove -= this.OnMouseMove;
			AssociatedObject.MouseLeftButtonDown -= this.OnMouseLeftButtonDown;
			AssociatedObject.KeyDown -= this.OnKeyDown;

			//動作モードの復旧
			TrackViewBehaviorBase.DefaultCursor = null;
		}

		///MouseMove
		private void OnMouseMove(object sender, MouseEventArgs e)
		{
			if (Mode != BehaviorMode.Idle) return;

			ChangeCursorMouseOver(e);
			AssociatedObject.UpdateMouseCursorGuide(e);
		}

		///MouseLeftButtonDown
		private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			if (Mode != BehaviorMode.Idle) return;

			var vm = VM;
			if (vm == null)
				return;

			var mainVM = vm.MainVM;
			if (mainVM == null)
				return;

			// Both Sequence and VSMSequence must be of the expected types. If either is not, the
			// press is ignored before the mouse is captured.
			if (vm.Sequence is not Sequence sequence ||
				vm.VSMSequence is not WIVSMSequence seq_vsm)
				return;

			// If capture fails, nothing is recorded and Mode stays Idle. Once capture succeeds,
			// this handler does not release it; the key handler below does so on Escape.
			if (!AssociatedObject.CaptureMouse())
				return;

			AssociatedObject.xToolTip.Visibility = Visibility.Hidden;

			using (new SelectionNotifier(sequence)) //-- (com#19_000343)選択されているイベントの変更を抑制。Sequence選択解除の抑制です。
			{
				// All press data goes into static fields of TrackViewBehaviorBase rather than into
				// this instance, so it is still there after this handler returns and Mode has
				// changed.
				TrackViewBehaviorBase.IsPressedCtrlKey = (Keyboard.Modifiers & ModifierKeys.Control) != 0;
				TrackViewBehaviorBase.PtDownTrackView = e.GetPosition(AssociatedObject);
				// The press X is turned into a tick rounded down to the quantize grid.
				TrackViewBehaviorBase.MouseDownPositionTrackView = vm.CalcViewPositionToTick(TrackViewBehaviorBase.PtDownTrackView.X, QuantizeStrategy.Down);
				// A zero-size rectangle at the press point is grown by SizeAsobi on every side.
				// For example, a press at (100,40) with SizeAsobi 4×4 gives a rectangle at (96,36)
				// of size 8×8.
				var rectAsobi = new Rect(TrackViewBehaviorBase.PtDownTrackView.X, TrackViewBehaviorBase.PtDownTrackView.Y, 0.0, 0.0);
				rectAsobi.Inflate(TrackViewBehaviorBase.SizeAsobi);
				TrackViewBehaviorBase.RectAsobiTrackView = rectAsobi;
				TrackViewBehaviorBase.PtDownTrackViewGuideCanvas = e.GetPosition(AssociatedObject.xGuideCanvas);
				// While quantize is temporarily off, the minimum part duration is still worked out
				// from the previous quantize type, not from vm.Quantize.
				var q_val = mainVM.IsTemporaryQuantizeOff ? mainVM.PrevQuantizeType : vm.Quantize;
				TrackViewBehaviorBase.MinInsertPartDuration = vm.GetMinCreatingPartDuration(TrackViewBehaviorBase.MouseDownPositionTrackView, q_val);

				var foundTrackCtrl = AssociatedObject.FindTrackControl(PtDownTrackView);
				TrackControlLaneControlBase trackCtrl = foundTrackCtrl.TrackControl;
				// Dispatches on the control type: MIDI track, audio track, volume lane, panpot
				// lane, or anything else, including no control at all. The casts after each is
				// test cannot give null.
				if (trackCtrl is MidiTrackControl)
				{
					//------------------------------------------------
					//
					//  マウス左ボタン押下位置がMIDIトラック上
					//
					//------------------------------------------------
					var midiTrackControl = trackCtrl as MidiTrackControl;
					if (midiTrackControl == null)
						return;

					//(1) 対象TrackControlの保持
					TrackViewBehaviorBase.TargetTrackControl = trackCtrl;

					// TargetTrackIndex is set only when IndexOf returns a ulong; otherwise it
					// keeps its earlier value.
					if (seq_vsm.IndexOf(trackCtrl.Track) is ulong idx)
						TrackViewBehaviorBase.TargetTrackIndex = idx;

					//(2) 対象のCCanvasへの参照取得
					TrackViewBehaviorBase.TargetTrackControlCanvasGrid = midiTrackControl.xCanvasGrid;

					//(3) MidiTrackControl上の位置の取得
					TrackViewBehaviorBase.PtDownTrackControlCanvasGrid = e.GetPosition(midiTrackControl.xCanvasGrid);

					//(4) 押下位置のUIPartの検索
					var foundPart = midiTrackControl.FindPart(TrackViewBehaviorBase.PtDownTrackControlCanvasGrid, true);
					// An empty spot on a MIDI track clears the part and breakpoint targets and
					// waits to insert a new part, without touching the selection.
					if (foundPart.UIPart == null || foundPart.UIPart.Part == null)
					{
						TrackViewBehaviorBase.TargetUIPart = null;
						TrackViewBehaviorBase.IsEdgeLeft = false;
						TrackViewBehaviorBase.IsEdgeRight = false;
						TrackViewBehaviorBase.TargetBreakPoint = null;

						Mode = BehaviorMode.MidiPartInsertWait;
						return;
					}
					else
					{
						//UIParameterPartを発見した
						TrackViewBehaviorBase.TargetUIPart = foundPart.UIPart;
						TrackViewBehaviorBase.IsEdgeLeft = foundPart.IsEdgeLeft;
						TrackViewBehaviorBase.IsEdgeRight = foundPart.IsEdgeRight;

						// The UI part's selection flag is synced from the model part first, so
						// OrgIsSelected records the selection state at the moment of the press.
						TrackViewBehaviorBase.TargetUIPart.IsSelected = foundPart.UIPart.Part.IsSelected;//(сom#21_000382)
						TrackViewBehaviorBase.TargetBreakPoint = null;
						TrackViewBehaviorBase.OrgIsSelected = TrackViewBehaviorBase.TargetUIPart.IsSelected;

						// TargetLastTrackIndex comes from the parent track of the last entry in
						// SelectedParts. With no selection, or when IndexOf gives no ulong, it
						// keeps its earlier value.
						if (seq_vsm.SelectedParts.Count != 0)
						{
							//選択パートのトラック最大値
							if (seq_vsm.IndexOf(seq_vsm.SelectedParts[seq_vsm.SelectedParts.Count - 1].Parent) is ulong lastIdx)
								TrackViewBehaviorBase.TargetLastTrackIndex = lastIdx;
						}

						Mode = BehaviorMode.IsDoubleClick; //@常時ダブルクリック扱い
					}
				}
				else if (trackCtrl is AudioTrackControl)
				{
					//------------------------------------------------
					//
					//  マウス左ボタン押下位置がWaveトラック上
					//
					//------------------------------------------------
					var audioTrackControl = trackCtrl as AudioTrackControl;
					if (audioTrackControl == null)
						return;

					//(1) 対象TrackControlの保持
					TrackViewBehaviorBase.TargetTrackControl = trackCtrl;

					if (seq_vsm.IndexOf(trackCtrl.Track) is ulong idx)
						TrackViewBehaviorBase.TargetTrackIndex = idx;

					//(2) 対象のCCanvasへの参照取得
					TrackViewBehaviorBase.TargetTrackControlCanvasGrid = audioTrackControl.xCanvasGrid;

					//(3) AudioTrackControl上の位置の取得
					TrackViewBehaviorBase.PtDownTrackControlCanvasGrid = e.GetPosition(audioTrackControl.xCanvasGrid);

					//(4) 押下位置のUIPartの検索
					var foundPart = audioTrackControl.FindPart(TrackViewBehaviorBase.PtDownTrackControlCanvasGrid, true);
					if (foundPart.UIPart == null || foundPart.UIPart.Part == null)
					{
						// Unlike the MIDI case, an empty spot on an audio track clears the whole
						// selection and refreshes the view, then goes to SongPositionJump instead
						// of part insertion.
						sequence.SelectAllTrackEditorEvents(false); // 全選択解除
						vm.DoUpdateView(this, UpdateViewTypeFlag.AllParameterSelectionChanged);
						TrackViewBehaviorBase.TargetUIPart = null;
						TrackViewBehaviorBase.IsEdgeLeft = false;
						TrackViewBehaviorBase.IsEdgeRight = false;
						TrackViewBehaviorBase.TargetBreakPoint = null;

						Mode = BehaviorMode.SongPositionJump;
						return;
					}
					else
					{
						//UIParameterPartを発見した
						TrackViewBehaviorBase.TargetUIPart = foundPart.UIPart;
						TrackViewBehaviorBase.IsEdgeLeft = foundPart.IsEdgeLeft;
						TrackViewBehaviorBase.IsEdgeRight = foundPart.IsEdgeRight;

						TrackViewBehaviorBase.TargetUIPart.IsSelected = foundPart.UIPart.Part.IsSelected;//(сom#21_000382)
						TrackViewBehaviorBase.TargetBreakPoint = null;
						TrackViewBehaviorBase.OrgIsSelected = TrackViewBehaviorBase.TargetUIPart.IsSelected;

						if (seq_vsm.SelectedParts.Count != 0)
						{
							//選択パートのトラック最大値
							if (seq_vsm.IndexOf(seq_vsm.SelectedParts[seq_vsm.SelectedParts.Count - 1].Parent) is ulong lastIdx)
								TrackViewBehaviorBase.TargetLastTrackIndex = lastIdx;
						}

						Mode = BehaviorMode.IsDoubleClick;//@常時ダブルクリック扱い
					}
				}
				else if (trackCtrl is VolumeLaneControl)
				{
					// The volume and panpot branches do the same thing: clear the part and
					// breakpoint targets and wait to insert a breakpoint line. The guide is
					// updated before Mode changes.
					var laneControl = trackCtrl as LaneControlBase;
					if (laneControl == null)
						return;

					//(1) 対象TrackControlの保持
					TrackViewBehaviorBase.TargetTrackControl = trackCtrl;

					if (seq_vsm.IndexOf(trackCtrl.Track) is ulong idx)
						TrackViewBehaviorBase.TargetTrackIndex = idx;

					//(2) 対象のCCanvasへの参照取得
					TrackViewBehaviorBase.TargetTrackControlCanvasGrid = laneControl.CanvasGrid;

					//(3) LaneControl上の位置の取得
					TrackViewBehaviorBase.PtDownTrackControlCanvasGrid = e.GetPosition(laneControl.CanvasGrid);

					//(4) Volumeラインは、PartInsert不可
					TrackViewBehaviorBase.TargetUIPart = null;
					TrackViewBehaviorBase.IsEdgeLeft = false;
					TrackViewBehaviorBase.IsEdgeRight = false;
					TrackViewBehaviorBase.TargetBreakPoint = null;

					// ガイドラインの更新に画面右スクロールによるCanvasエリア拡張を利用するため、
					// 先に画面右スクロールによるCanvasエリア拡張を済ませておきます。
					AssociatedObject.UpdateMouseCursorGuide(laneControl, PtDownTrackView, PtDownTrackControlCanvasGrid);

					Mode = BehaviorMode.BreakPointLineInsertWait;
				}
				else if (trackCtrl is PanpotLaneControl)
				{
					var laneControl = trackCtrl as LaneControlBase;
					if (laneControl == null)
						return;

					//(1) 対象TrackControlの保持
					TrackViewBehaviorBase.TargetTrackControl = trackCtrl;

					if (seq_vsm.IndexOf(trackCtrl.Track) is ulong idx)
						TrackViewBehaviorBase.TargetTrackIndex = idx;

					//(2) 対象のCCanvasへの参照取得
					TrackViewBehaviorBase.TargetTrackControlCanvasGrid = laneControl.CanvasGrid;

					//(3) LaneControl上の位置の取得
					TrackViewBehaviorBase.PtDownTrackControlCanvasGrid = e.GetPosition(laneControl.CanvasGrid);

					//(4) Panpotラインは、PartInsert不可
					TrackViewBehaviorBase.TargetUIPart = null;
					TrackViewBehaviorBase.IsEdgeLeft = false;
					TrackViewBehaviorBase.IsEdgeRight = false;
					TrackViewBehaviorBase.TargetBreakPoint = null;

					// ガイドラインの更新に画面右スクロールによるCanvasエリア拡張を利用するため、
					// 先に画面右スクロールによるCanvasエリア拡張を済ませておきます。
					AssociatedObject.UpdateMouseCursorGuide(laneControl, PtDownTrackView, PtDownTrackControlCanvasGrid);

					Mode = BehaviorMode.BreakPointLineInsertWait;
				}
				else
				{
					//------------------------------------------------
					//
					//  マウス左ボタン押下位置が上記以外→エディット範囲の変更
					//
					//------------------------------------------------
					sequence.SelectAllTrackEditorEvents(false);  //-- 全選択解除
					vm.DoUpdateView(this, UpdateViewTypeFlag.AllParameterSelectionChanged);

					TrackViewBehaviorBase.TargetTrackControl = null;
					TrackViewBehaviorBase.TargetTrackIndex = 0;
					TrackViewBehaviorBase.TargetTrackControlCanvasGrid = null;
					TrackViewBehaviorBase.TargetUIPart = null;
					TrackViewBehaviorBase.IsEdgeLeft = false;
					TrackViewBehaviorBase.IsEdgeRight = false;
					TrackViewBehaviorBase.TargetBreakPoint = null;

					Mode = BehaviorMode.SongPositionJump;
				}
			}
		}

		/// キーダウンイベントハンドラ
		private void OnKeyDown(object sender, WPF.Input.KeyEventArgs e)
		{
			//マウスハンドル状態でESCキーを押下された場合、
			//キャプチャも解除する。
			if (AssociatedObject.IsMouseCaptured)
			{
				// While the mouse is captured, Escape releases the capture and every key is marked
				// Handled. The base key handler also returns during capture, so the arrow keys
				// cannot move the selection in the middle of a press.
				if (e.Key == Key.Escape)
					AssociatedObject.ReleaseMouseCapture();

				e.Handled = true;
			}
		}
	}
}
