/*
 * Draws the ruler strip of the wave editor: the grid through xGridLine, the loop range as a bar
 * with start and end markers on xMarkerCanvas, the active audio part as a UIPart on xTrackCanvas,
 * and a song-position line on xGuideCanvas. UpdateView is subscribed to the view model's
 * UpdateViewEvent when the control loads. It sends each update flag either to Draw methods, which
 * rebuild canvas children, or to Redraw methods, which only move and resize the children already
 * there. FindObject gives hit testing, and BeginPartResizeRectangle, UpdatePartResizeRectangle and
 * EndPartResizeRectangle show a resize preview; Begin must come first, because Update does nothing
 * while the rectangle is hidden. All five canvases share one ScaleTransform, so a zoom change
 * stretches them at once until the next HorizontalZoomed redraw sets the scale back to 1.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Input;
using System.Linq;
using Microsoft.Xaml.Behaviors;
using Ralleria.VOCALOID.VSM;
using Ralleria.VOCALOID.WOR;
using Ralleria.VOCALOID.Design;
using System.Globalization;

namespace Ralleria.VOCALOID.WaveEditor
{
	/// <summary>
	/// WaveRulerView.xaml の相互作用ロジック
	/// </summary>
	public partial class WaveRulerView : ViewBase
	{
		#region props & fields
		/// <summary>
		/// Shares the view model's zoom property through AddOwner; a change only sets ScaleX on the
		/// shared transform, so the canvases stretch at once without being redrawn.
		/// </summary>
		public static readonly DependencyProperty ViewCanvasHorizontalZoomProperty =
			WaveEditorViewModel.ViewCanvasHorizontalZoomProperty.AddOwner(
				typeof(WaveRulerView), new PropertyMetadata(1.0,
					new PropertyChangedCallback((d, e) =>
					{
						if (d is WaveRulerView view)
							view.scaleTransform.ScaleX = (double)e.NewValue;
					})
			));
		public double ViewCanvasHorizontalZoom { get => (double)this.GetValue(ViewCanvasHorizontalZoomProperty); set => this.SetValue(ViewCanvasHorizontalZoomProperty, value); }

		/// <summary>
		/// Defaults to tick -1; each change moves the song-position line through its translate
		/// transform rather than rebuilding the path.
		/// </summary>
		public static readonly DependencyProperty SongPositionProperty =
			MainViewModel.SongPositionProperty.AddOwner(
				typeof(WaveRulerView), new PropertyMetadata((VSMAbsTick)(-1L),
					new PropertyChangedCallback((d, e) =>
					{
						if (d is WaveRulerView view)
							view.MoveSongPosition();
					})
			));
		/// <summary>
		/// Read by MoveSongPosition, which multiplies this tick by the view model's WidthPerTick.
		/// </summary>
		public VSMAbsTick SongPosition { get => (VSMAbsTick)this.GetValue(SongPositionProperty); set => this.SetValue(SongPositionProperty, value); }

		/// <summary>
		/// 矩形のサイズ(トラック部品の上辺から下辺まで)
		/// </summary>
		private static double PartResizeHeight { get => 12.0; }

		/// <summary>
		/// 線の太さ
		/// </summary>
		private static double RepeatMarkerBarHeight { get => 6.0; }

		/// <summary>
		/// 線の太さに合わせたマーカー横幅
		/// </summary>
		private static double RepeatMarkerWidth { get => RepeatMarkerBarHeight + 1; }

		/// <summary>
		/// 表拍のサイズ(マーカー領域の上辺から表拍下辺まで)
		/// </summary>
		private static double RepeatMarkerHeight { get => 18.0; }

		/// <summary>
		/// ループ編集可能かどうかを返します.
		/// </summary>
		private static bool CanEditLoop => App.AudioPlayer?.CanEditLoop ?? true;

		/// <summary>
		/// シーク時の描画拡大縮小に使用する
		/// </summary>
		private readonly ScaleTransform scaleTransform = new ScaleTransform(1, 1);

		/// <summary>
		/// 現在位置縦線表示用の移動トランスフォーム.
		/// </summary>
		private readonly TranslateTransform songPosTranslate = new TranslateTransform(0, 0);

		/// <summary>
		/// 現在位置縦線のパス.
		/// </summary>
		private readonly Path pathSongPos = new Path();
		/// <summary>
		/// Reused for margins; Thickness is a struct, so assigning it to Margin stores a copy and
		/// later edits don't affect earlier rectangles.
		/// </summary>
		private Thickness tmpThickness;
		/// <summary>
		/// Chosen in UpdateRepeatAndLoopUIControl from CanEditLoop and applied only when
		/// DrawMarkerCanvas next builds the markers.
		/// </summary>
		private Brush repeatMarkerNormalBrush;
		private Brush repeatBarBrush;
		private Brush brushMeasureNumber;
		private Brush brushMeasure;
		private Brush brushBeat;
		#endregion

		#region ctor & dtor
		public WaveRulerView()
		{
			InitializeComponent();

			// 表示倍率適応
			xNomineeCanvas.RenderTransform = scaleTransform;
			// xNomineeCanvas above and these canvases all get the same ScaleTransform instance, so
			// one ScaleX change scales every layer together.
			xGuideCanvas.RenderTransform = scaleTransform;
			xMarkerCanvas.RenderTransform = scaleTransform;
			xTrackCanvas.RenderTransform = scaleTransform;
			xBaseCanvas.RenderTransform = scaleTransform;

			// OnLoaded removes itself at its end, so the setup and behavior registration run only
			// once even if the control is loaded again.
			Loaded += OnLoaded;
			ContextMenuOpening += OnContextMenuOpening;
		}
		#endregion

		#region event callbacks
		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			if (this.DataContext is WaveEditorViewModel viewModel)
			{
				// Subscribes only if the DataContext is already a WaveEditorViewModel when the
				// control loads; otherwise this view never receives updates.
				viewModel.UpdateViewEvent += UpdateView;
			}

			// シーク位置の縦線の初期化
			pathSongPos.Data = new LineGeometry();
			// The "as" cast leaves the style null if the resource is not a Style.
			pathSongPos.Style = this.FindResource("SongPositionStyle") as System.Windows.Style;
			pathSongPos.RenderTransform = songPosTranslate;
			pathSongPos.Name = "SongPos";
			// xGuideCanvas is never cleared by the Draw methods, so this path stays in place and
			// is only reshaped and translated.
			xGuideCanvas.Children.Add(pathSongPos);

			// 更新用のブラシ取得
			this.repeatBarBrush = this.GetFreezedBrush("Brush_RepeatBar");
			// Brushes are fetched once here; DrawBaseCanvas passes them to the grid on each
			// redraw.
			this.brushMeasureNumber = this.GetFreezedBrush("Brush_MeasureNumberText");
			this.brushMeasure = this.GetFreezedBrush("Brush_Ruler_MeasureLine");
			this.brushBeat = this.GetFreezedBrush("Brush_BeatLine");

			// ループの有効無効設定
			UpdateRepeatAndLoopUIControl();

			// behavior クラスの登録
			BehaviorCollection behaviors = Interaction.GetBehaviors(this);
			// Every ruler interaction behavior is attached to this control's behavior collection
			// in this order.
			behaviors.Add(new RulerViewIdleBehavior());
			behaviors.Add(new RulerViewStartEndMarkerJumpBehavior());
			behaviors.Add(new RulerViewStartEndMarkerMoveWaitBehavior());
			behaviors.Add(new RulerViewStartEndMarkerMoveBehavior());
			behaviors.Add(new RulerViewPartResizeLeftWaitBehavior());
			behaviors.Add(new RulerViewPartResizeLeftBehavior());
			behaviors.Add(new RulerViewPartResizeRightWaitBehavior());
			behaviors.Add(new RulerViewPartResizeRightBehavior());
			behaviors.Add(new RulerViewSongPositionJumpBehavior());

			// Unsubscribing here is what keeps the handlers and behaviors from being added twice.
			Loaded -= OnLoaded;
		}

		private void OnContextMenuOpening(object sender, ContextMenuEventArgs e)
		{
			// Suppresses the context menu entirely while loop editing is disabled.
			if (!CanEditLoop)
			{
				e.Handled = true;
			}
		}
		#endregion

		#region public methods
		/// <summary>
		/// 指定したポイント上に存在する部品を取得する
		/// </summary>
		/// <param name="pt">座標</param>
		/// <returns>FindObjectArgs 構造体</returns>
		public FindObjectArgs FindObject(Point pt)
		{
			// Starts with no hit; each field is filled in only when something is found.
			var args = new FindObjectArgs(null, false, false, null);

			if (DataContext is not WaveEditorViewModel viewModel)
				return args;

			// Loop markers win over parts: the first marker hit is returned at once with no part
			// set. When loop editing is disabled, markers are skipped and the click falls through
			// to the parts.
			if (CanEditLoop)
			{
				// ループマーカー
				foreach (var child in this.xMarkerCanvas.Children)
				{
					if (child is UIRepeatMarker ui && ui.IsHit(viewModel, pt))
					{
						args.TargetMarker = ui;
						return args;
					}
				}
			}

			// それ以外 UIPart のみ検索
			foreach (var child in this.xTrackCanvas.Children)
			{
				// Only UIParts that carry an audio part are tested.
				if (child is UIPart ui && ui.AudioPart != null)
				{
					if (ui.IsHit(viewModel, pt))
					{
						args.TargetPart = ui;
					}
					// IsHitEdge with false tests the right edge and with true the left edge. The
					// right edge is checked first, so if both match only IsEdgeRight is set; a
					// body hit with no edge hit leaves both flags false.
					if (ui.IsHitEdge(viewModel, pt, false))
					{
						args.TargetPart = ui;
						args.IsEdgeRight = true;
					}
					else if (ui.IsHitEdge(viewModel, pt, true))
					{
						args.TargetPart = ui;
						args.IsEdgeLeft = true;
					}
					// Stops at the first part that matched in any way.
					if (args.TargetPart != null)
					{
						break;
					}
				}
			}

			return args;
		}

		/// <summary>
		/// マウスの左ボタンが押された時点で、長方形を表示する
		/// </summary>
		/// <param name="track">移動対象のトラック</param>
		/// <param name="absPosTick">対象位置 (絶対座標)</param>
		/// <param name="durationTick">対象の長さ</param>
		public void BeginPartResizeRectangle(WIVSMTrack track, VSMAbsTick absPosTick, VSMRelTick durationTick)
		{
			if (DataContext is not WaveEditorViewModel viewModel || track == null)
			{
				return;
			}

			// Only the left margin carries the position; the rectangle's width is the duration
			// times WidthPerTick, e.g. 480 ticks at 0.1 px per tick gives 48 px.
			tmpThickness.Left = viewModel.CalcTickToViewPosition(absPosTick);
			tmpThickness.Top = 0.0;
			tmpThickness.Right = 0.0;
			tmpThickness.Bottom = 0.0;

			xPartResizeRectangle.Fill = track.GetOverlayFillBrush();
			xPartResizeRectangle.Margin = tmpThickness;
			xPartResizeRectangle.Width = durationTick.Value * viewModel.WidthPerTick;
			xPartResizeRectangle.Height = PartResizeHeight;
			xPartResizeRectangle.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// 指定したポイントに合わせて長方形の再描画を行う
		/// </summary>
		/// <param name="pt">座標</param>
		/// <param name="ptStart">移動開始の座標</param>
		/// <param name="uiPart">対象トラック</param>
		/// <param name="isLeft">対象の矩形が左右どちらか</param>
		public void UpdatePartResizeRectangle(Point pt, Point ptStart, UIPart uiPart, bool isLeft)
		{
			// Returns silently unless a part, its audio part, the view model and the sequence are
			// all available.
			if (uiPart == null ||
				uiPart.AudioPart is not WIVSMAudioPart targetPart ||
				DataContext is not WaveEditorViewModel viewModel ||
				WaveEditorViewModel.VSMSequence is not WIVSMSequence seq)
			{
				return;
			}

			// 矩形が表示されていない場合は不正操作処理のため移動不可
			if (xPartResizeRectangle.Visibility != Visibility.Visible)
			{
				return;
			}

			// The visibility check above makes Update a no-op after EndPartResizeRectangle or
			// before BeginPartResizeRectangle.
			if (isLeft)
			{
				// Left edge: the pointer is snapped to the nearest quantize tick. A begin at or
				// past the part's end is pulled back one quantize step before the end.
				VSMAbsTick begin = viewModel.CalcViewPositionToTick(pt.X, QuantizeStrategy.Nearest);
				if (begin >= targetPart.AbsEndTick)
				{
					begin = targetPart.AbsEndTick - WaveEditorViewModel.TickPerQuantize;
				}
				VSMAbsTick end = targetPart.AbsBeginTick;
				// moveTick is the shift of the begin, so the duration shrinks by it. Example: a
				// part from 960 to 1920 (960 ticks) dragged to 1200 gives moveTick 240, duration
				// 720, and a rectangle starting at 1200.
				VSMRelTick moveTick = begin - end;
				VSMRelTick duration = targetPart.DurationTick - moveTick;

				// 見た目の処理.
				tmpThickness.Left = viewModel.CalcTickToViewPosition(begin);
				tmpThickness.Top = 0;

				// 範囲外になるされる可能性があるのでクリップ.
				VSMAudioPartRegion range = targetPart.Region;
				// If the region's TickBegin shifted by moveTick would fall below zero, the
				// duration becomes the region's TickEnd and the rectangle's left edge is placed
				// that many ticks before the part's end.
				if (range.TickBegin + moveTick.Value < 0)
				{
					duration = (VSMRelTick)(long)range.TickEnd;
					tmpThickness.Left = viewModel.CalcTickToViewPosition(targetPart.AbsEndTick - duration);
				}

				// 長さの最小化
				VSMRelTick mintick = (VSMRelTick)Math.Max(WaveEditorViewModel.TickPerQuantize, Design.Sequence.minPartTick);
				if (duration < mintick)
				{
					duration = mintick;
					tmpThickness.Left = viewModel.CalcTickToViewPosition(targetPart.AbsEndTick - duration);
				}

				xPartResizeRectangle.Margin = tmpThickness;
				// Only the preview rectangle changes on this side; the UIPart's own position and
				// duration are left as they are.
				xPartResizeRectangle.Width = viewModel.CalcTickToViewPosition((VSMAbsTick)duration.Value);
			}
			else
			{
				// Right edge: the change is the snapped pointer tick minus the current end,
				// snapped again to TickPerQuantize. Example: end 1920 and a pointer at 2160 give
				// +240, so a 960-tick part becomes 1200, floored at one quantize step.
				VSMRelTick duration = viewModel.CalcViewPositionToTick(pt.X, QuantizeStrategy.Nearest) - targetPart.AbsEndTick;
				duration = (VSMRelTick)WaveEditorViewModel.CalcQuantizedTick(duration.Value, QuantizeStrategy.Nearest, WaveEditorViewModel.TickPerQuantize).Value;
				VSMRelTick newDuration = targetPart.DurationTick + duration;
				if (newDuration < (long)WaveEditorViewModel.TickPerQuantize)
				{
					newDuration = (VSMRelTick)(long)WaveEditorViewModel.TickPerQuantize;
				}

				// Unlike the left edge, this side writes the new duration straight into the UIPart
				// so it redraws live.
				uiPart.DurationTick = newDuration;

				// リアルタイムにタイムストレッチ倍率を反映させる
				if (Keyboard.Modifiers == ModifierKeys.Alt)
				{
					double mag = GetTimeStretchMagnification(uiPart);
					uiPart.DurationTick = seq.GetTickFromTime(targetPart.AbsBeginTick, targetPart.DurationSec * mag) - targetPart.AbsBeginTick;
				}

				// 長さの最小化
				VSMRelTick mintick = (VSMRelTick)Math.Max(WaveEditorViewModel.TickPerQuantize, Design.Sequence.minPartTick);
				// The minimum is applied before the song-end clip. Because the clip comes last, a
				// part near the song end can end up shorter than the minimum.
				if (uiPart.DurationTick < mintick)
				{
					uiPart.DurationTick = mintick;
				}

				// 終端補正
				if (viewModel.SongEndTick < uiPart.AbsPosTick + uiPart.DurationTick)
				{
					uiPart.DurationTick = viewModel.SongEndTick - uiPart.AbsPosTick;
				}

				// 見た目の処理
				xPartResizeRectangle.Width = uiPart.DurationTick.Value * viewModel.WidthPerTick;
				uiPart.InvalidateVisual();
			}
		}

		/// <summary>
		/// マウスの左ボタンを離した時点で、対象のコントロールのリサイズを行い、長方形を非表示にする
		/// </summary>
		public void EndPartResizeRectangle()
		{
			// Hiding the rectangle is what makes further UpdatePartResizeRectangle calls return
			// early until the next Begin.
			xPartResizeRectangle.Width = 0;
			xPartResizeRectangle.Height = 0;
			xPartResizeRectangle.Visibility = Visibility.Hidden;
		}

		/// <summary>
		/// 時間変更後の伸縮倍率を取得します.
		/// </summary>
		/// <param name="uiPart">取得するパート.</param>
		/// <returns>倍率 (1.0なら元々と同じ.変更なしエラーなら0.0).</returns>
		public double GetTimeStretchMagnification(UIPart uiPart)
		{
			// Returns 0 when there is no audio part or no sequence, as the documented error value.
			WIVSMAudioPart part = uiPart?.AudioPart;
			if (part == null)
			{
				return 0;
			}

			WIVSMSequence seq = WaveEditorViewModel.VSMSequence;
			if (seq == null)
			{
				return 0;
			}

			VSMRelTick durationmin = (VSMRelTick)Math.Max(WaveEditorViewModel.TickPerQuantize, Design.Sequence.minPartTick);
			// The duration is raised to at least the minimum part length before it is converted to
			// seconds.
			VSMRelTick duration = VSMRelTick.Max(uiPart.DurationTick, durationmin);
			// The factor is the seconds covered by the new tick duration from the part's begin
			// over its original seconds. Example: a 2.0 s part stretched to span 3.0 s gives 1.5,
			// then it is clamped between MinBpmMag and MaxBpmMag.
			double mag = seq.GetTimeFromTick(part.AbsBeginTick, part.AbsBeginTick + duration) / part.DurationSec;
			return Math.Max(TimeStretchRenderer.MinBpmMag, Math.Min(TimeStretchRenderer.MaxBpmMag, mag));
		}

		#endregion

		#region protected methods
		protected override void UpdateView(object sender, UpdateViewTypeFlag typeFlags, UpdateObserverNotifyEventArgs observer = null, object addition = null)
		{
			// Flags are compared by equality in the switch, so a value matching no case does
			// nothing.
			if (typeFlags == UpdateViewTypeFlag.Null)
				return;

			if (this.DataContext is not WaveEditorViewModel viewModel)
				return;

			switch (typeFlags)
			{
			// A new sequence rebuilds the grid and markers, but the track canvas is left as it is.
			case UpdateViewTypeFlag.SequenceChanged:
				// シーケンスが変わったら全て再描画
				DrawBaseCanvas(viewModel);
				DrawMarkerCanvas(viewModel);
				DrawSongPosition();
				break;
			case UpdateViewTypeFlag.ActiveTrackChanged:
				DrawBaseCanvas(viewModel);
				DrawTrackCanvas(viewModel);
				DrawSongPosition();
				break;
			case UpdateViewTypeFlag.ActivePartChanged:
				DrawBaseCanvas(viewModel);
				DrawTrackCanvas(viewModel);
				DrawSongPosition();
				break;
			// Showing the editor is the only case that rebuilds all three canvases.
			case UpdateViewTypeFlag.ShowWaveEditor:
				DrawBaseCanvas(viewModel);
				DrawMarkerCanvas(viewModel);
				DrawTrackCanvas(viewModel);
				DrawSongPosition();
				break;
			// Zoom repositions the existing children with the current WidthPerTick instead of
			// rebuilding them. The preview stretch from the zoom property is then reset so the
			// layers aren't scaled twice.
			case UpdateViewTypeFlag.HorizontalZoomed:
				DrawBaseCanvas(viewModel);
				RedrawMarkerCanvas(viewModel);
				RedrawTrackCanvas(viewModel);
				MoveSongPosition();
				// シーク処理
				if (scaleTransform.ScaleX != 1D)
				{
					scaleTransform.ScaleX = 1D;
				}
				break;
			case UpdateViewTypeFlag.TrackColorChanged:
				RedrawTrackCanvas(viewModel);
				break;
			case UpdateViewTypeFlag.MeasureOffsetChanged:
				DrawBaseCanvas(viewModel);
				break;
			case UpdateViewTypeFlag.RepeatMarkerChanged:
				RedrawMarkerCanvas(viewModel);
				break;
			case UpdateViewTypeFlag.TimeSigSectionInfosChanged:
				DrawBaseCanvas(viewModel);
				break;
			// Value, name and color changes are ignored. Inserts add a UIPart only for the active
			// part; removes drop any matching part; a position or duration change of the active
			// part rebuilds the track canvas, once for each matching object.
			case UpdateViewTypeFlag.ModelChanged:
				if (observer == null)
					break;
				switch (observer.NotifyType)
				{
				case VSMNotifyType.DidUpdateValue:
				case VSMNotifyType.DidUpdateName:
				case VSMNotifyType.DidUpdateColor:
					break;
				case VSMNotifyType.DidInsert:
					foreach (var obj in observer.Objects.OfType<WIVSMAudioPart>())
					{
						if (obj.Equals(WaveEditorViewModel.ActivePart))
						{
							this.InsertUIPart(viewModel, obj);
						}
					}
					break;
				case VSMNotifyType.DidRemove:
					foreach (var obj in observer.Objects.OfType<WIVSMAudioPart>())
					{
						this.RemovePart(obj);
					}
					break;
				case VSMNotifyType.DidUpdatePos:
				case VSMNotifyType.DidUpdateDuration:
					foreach (var obj in observer.Objects.OfType<WIVSMAudioPart>())
					{
						if (obj.Equals(WaveEditorViewModel.ActivePart))
						{
							this.DrawTrackCanvas(viewModel);
						}
					}
					break;
				default:
					break;
				}
				break;
			// The brush is refreshed before the markers are rebuilt so they pick up the enabled or
			// disabled look.
			case UpdateViewTypeFlag.ARAConnectionChanged:
				UpdateRepeatAndLoopUIControl();
				this.DrawMarkerCanvas(viewModel);
				break;
			}
		}
		#endregion

		#region private methods
		private void UpdateRepeatAndLoopUIControl()
		{
			// ループの定義
			if (CanEditLoop)
			{
				this.repeatMarkerNormalBrush = this.GetFreezedBrush("Brush_RepeatMarkerNormal");
			}
			else
			{
				this.repeatMarkerNormalBrush = this.GetFreezedBrush("Brush_RepeatMarkerDisable");
			}
			// Closes a context menu left open, which matters when loop editing has just become
			// unavailable.
			xContextMenu.IsOpen = false;    // 再生中に開いたメニューが残った時用に
		}

		/// <summary>
		/// 基底のキャンバスを描画する
		/// </summary>
		/// <param name="vm">ViewModel</param>
		private void DrawBaseCanvas(WaveEditorViewModel vm)
		{
			if (vm == null ||
				WaveEditorViewModel.VSMSequence is not WIVSMSequence seq ||
				WaveEditorViewModel.MainVM is not MainViewModel mainVM)
			{
				return;
			}

			// The grid control receives all its inputs and redraws itself. CanvasHeight comes from
			// ActualHeight, which is 0 before the first layout pass.
			xGridLine.CanvasHeight = xBaseCanvas.ActualHeight;
			xGridLine.MeasureOffset = UserSettings.Instance.MeasureOffset;
			xGridLine.DefaultTimeSig = seq.DefaultTimeSigValue;
			xGridLine.VSMSequence = seq;
			xGridLine.MainVM = mainVM;
			xGridLine.WaveEditorVM = vm;
			xGridLine.SongEnd = vm.SongEndTick;
			xGridLine.WidthPerTick = vm.WidthPerTick;
			xGridLine.BrushMeasureNumber = brushMeasureNumber;
			xGridLine.BrushMeasure = brushMeasure;
			xGridLine.BrushBeat = brushBeat;
			xGridLine.InvalidateVisual();
		}

		/// <summary>
		/// トラック用キャンバスを描画する
		/// </summary>
		/// <param name="vm">ViewModel</param>
		private void DrawTrackCanvas(WaveEditorViewModel vm)
		{
			// Clears the canvas first, so with no active part it is left empty.
			xTrackCanvas.Children.Clear();

			if (vm == null || WaveEditorViewModel.ActivePart is not WIVSMAudioPart targetPart)
			{
				return;
			}

			this.InsertUIPart(vm, targetPart);
		}

		/// <summary>
		/// トラック用キャンバスを再描画する
		/// </summary>
		private void RedrawTrackCanvas(WaveEditorViewModel vm)
		{
			foreach (var child in this.xTrackCanvas.Children)
			{
				if (child is not UIPart ui)
					continue;

				double w = ui.DurationTick.Value * vm.WidthPerTick;
				// The gap is one pixel at most and a tenth of the width for narrow parts: 50 px
				// gives a 1 px gap, while 5 px gives 0.5 px and a width of 4.5 px.
				double edge = Math.Min(w / 10d, 1d);  // 境界用隙間
				double x = ui.AbsPosTick.Value * vm.WidthPerTick;

				ui.Width = w - edge;
				Canvas.SetLeft(ui, x);
				// The background is refreshed only when the part's parent is a WIVSMAudioTrack.
				if (ui.AudioPart?.Parent is WIVSMAudioTrack track)
				{
					ui.Background = track.GetSelectedFillBrush();
				}
				ui.InvalidateVisual();
			}
		}

		/// <summary>
		/// トラック用キャンバスにパートを挿入する
		/// </summary>
		private void InsertUIPart(WaveEditorViewModel vm, WIVSMAudioPart audioPart)
		{
			// A parent is required because the fill brush comes from it.
			if (vm == null || audioPart?.Parent == null)
			{
				return;
			}

			long tickl = audioPart.AbsBeginTick.Value;
			VSMRelTick tickw = audioPart.DurationTick;
			double x = tickl * vm.WidthPerTick;
			double w = tickw.Value * vm.WidthPerTick;
			double edge = Math.Min(w / 10d, 1d);  // 境界用隙間

			var ui = new UIPart()
			{
				AudioPart = audioPart,
				AbsPosTick = audioPart.AbsBeginTick,
				DurationTick = tickw,
				Width = w - edge,
				Height = PartResizeHeight,
				Background = audioPart.Parent.GetSelectedFillBrush(),
				SnapsToDevicePixels = false,
			};

			Canvas.SetLeft(ui, x);
			Canvas.SetTop(ui, 0);

			this.xTrackCanvas.Children.Add(ui);
		}

		/// <summary>
		/// トラック用キャンバスからパートを除外する
		/// </summary>
		private void RemovePart(WIVSMAudioPart audioPart)
		{
			if (audioPart == null)
			{
				return;
			}

			foreach (var child in this.xTrackCanvas.Children)
			{
				// Removes only the first match and breaks at once, so enumeration does not go on
				// over the changed collection.
				if (child is UIPart ui && audioPart.Equals((object)ui.AudioPart))
				{
					this.xTrackCanvas.Children.Remove(ui);
					break;
				}
			}
		}

		/// <summary>
		/// マーカー用キャンバスを描画する
		/// </summary>
		private void DrawMarkerCanvas(WaveEditorViewModel vm)
		{
			// Always rebuilds the children in the order bar, start marker, end marker.
			// RedrawMarkerCanvas finds them again by type and IsStartMarker.
			this.xMarkerCanvas.Children.Clear();

			if (WaveEditorViewModel.VSMSequence is not WIVSMSequence seq)
			{
				return;
			}

			// 破線
			VSMTickRange range = seq.LoopRange;
			var bar = new UIRepeatBar()
			{
				IsRepeatPlayback = vm.IsRepeatPlayback,
				AbsPosTick = (VSMAbsTick)range.Begin,
				DurationTick = range.DurationTick,
				Width = range.DurationTick.Value * vm.WidthPerTick,
				Height = RepeatMarkerBarHeight,
				Background = this.repeatBarBrush,
			};
			double x = range.Begin * vm.WidthPerTick;
			double y = 0;
			Canvas.SetLeft(bar, x);
			Canvas.SetTop(bar, y);
			this.xMarkerCanvas.Children.Add(bar);

			// 正三角(始端)
			var markerBegin = new UIRepeatMarker()
			{
				IsStartMarker = true,
				AbsPosTick = (VSMAbsTick)range.Begin,
				Width = RepeatMarkerWidth,
				Height = RepeatMarkerHeight,
				Background = this.repeatMarkerNormalBrush,
			};
			x = range.Begin * vm.WidthPerTick;
			y = 0;
			Canvas.SetLeft(markerBegin, x);
			Canvas.SetTop(markerBegin, y);
			this.xMarkerCanvas.Children.Add(markerBegin);

			// 正三角(終端)
			var markerEnd = new UIRepeatMarker()
			{
				IsStartMarker = false,
				AbsPosTick = (VSMAbsTick)range.End,
				Width = RepeatMarkerWidth,
				Height = RepeatMarkerHeight,
				Background = this.repeatMarkerNormalBrush,
			};
			// The end marker is drawn inside the range, its right side on the loop end: End 1920
			// at 0.1 px per tick gives 192 - 7 = 185.
			x = range.End * vm.WidthPerTick - RepeatMarkerWidth;
			y = 0;
			Canvas.SetLeft(markerEnd, x);
			Canvas.SetTop(markerEnd, y);
			this.xMarkerCanvas.Children.Add(markerEnd);
		}

		/// <summary>
		/// マーカー用キャンバスを再描画する
		/// </summary>
		private void RedrawMarkerCanvas(WaveEditorViewModel vm)
		{
			if (WaveEditorViewModel.VSMSequence is not WIVSMSequence seq)
			{
				return;
			}

			// 破線
			VSMTickRange range = seq.LoopRange;
			// Returns without touching the markers when the bar is missing, so DrawMarkerCanvas
			// must have run before any redraw.
			if (this.xMarkerCanvas.Children.OfType<UIRepeatBar>().FirstOrDefault() is not UIRepeatBar bar)
			{
				return;
			}
			bar.IsRepeatPlayback = vm.IsRepeatPlayback;
			bar.AbsPosTick = (VSMAbsTick)range.Begin;
			bar.DurationTick = range.DurationTick;
			bar.Width = range.DurationTick.Value * vm.WidthPerTick;

			double x = range.Begin * vm.WidthPerTick;
			double y = 0;
			Canvas.SetLeft(bar, x);
			Canvas.SetTop(bar, y);
			bar.InvalidateVisual();

			// 正三角(始端)
			if (this.xMarkerCanvas.Children.OfType<UIRepeatMarker>().Where(ui => ui.IsStartMarker).FirstOrDefault() is not UIRepeatMarker markerBegin)
			{
				return;
			}
			markerBegin.AbsPosTick = (VSMAbsTick)range.Begin;
			x = range.Begin * vm.WidthPerTick;
			y = 0;
			Canvas.SetLeft(markerBegin, x);
			Canvas.SetTop(markerBegin, y);
			markerBegin.InvalidateVisual();

			// 正三角(終端)
			if (this.xMarkerCanvas.Children.OfType<UIRepeatMarker>().Where(ui => !ui.IsStartMarker).FirstOrDefault() is not UIRepeatMarker markerEnd)
			{
				return;
			}
			markerEnd.AbsPosTick = (VSMAbsTick)range.End;
			x = range.End * vm.WidthPerTick - RepeatMarkerWidth;
			y = 0;
			Canvas.SetLeft(markerEnd, x);
			Canvas.SetTop(markerEnd, y);
			markerEnd.InvalidateVisual();
		}

		private void DrawSongPosition()
		{
			// The line runs from the bottom, at the canvas height minus 13, up to y=6 and ends in
			// a 6-pixel triangle head pointing down. The whole path is placed 14 px from the top.
			double y2 = this.xBaseCanvas.ActualHeight - (PartResizeHeight + 1);

			int songpos_height = 6;
			double songpos_width = songpos_height * 1d;
			string strSongpos = String.Format(
				CultureInfo.InvariantCulture,
				"M {0},{1} " + "L {2},{3} " + "L {4},{5} " + "L {6},{7} " + "L {8},{9}",
				0d, y2,
				0d, songpos_height,
				-(songpos_width / 2), 0,
				+(songpos_width / 2), 0,
				0d, songpos_height
				);
			pathSongPos.Data = Geometry.Parse(strSongpos);

			Canvas.SetTop(pathSongPos, PartResizeHeight + 2);
		}

		private void MoveSongPosition()
		{
			if (this.DataContext is not WaveEditorViewModel viewModel)
			{
				return;
			}

			// Only the horizontal translate changes, so the line moves without rebuilding its
			// geometry.
			songPosTranslate.X = ((int)(long)SongPosition) * viewModel.WidthPerTick;
		}
		#endregion

		/// <summary>
		/// Returned by value from FindObject; TargetMarker and TargetPart are never both set.
		/// </summary>
		public struct FindObjectArgs
		{
			public UIPart TargetPart { get; set; }
			public bool IsEdgeRight { get; set; }
			public bool IsEdgeLeft { get; set; }
			public UIRepeatMarker TargetMarker { get; set; }

			public FindObjectArgs(UIPart uiPart, bool isEdgeLeft, bool isEdgeRight, UIRepeatMarker uiMarker)
			{
				this.TargetPart = uiPart;
				this.IsEdgeLeft = isEdgeLeft;
				this.IsEdgeRight = isEdgeRight;
				this.TargetMarker = uiMarker;
			}
		}
	}
}
