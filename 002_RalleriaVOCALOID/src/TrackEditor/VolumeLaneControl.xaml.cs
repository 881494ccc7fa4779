/*
 * Volume lane of a track. It draws the track's volume break points onto canvases that share one
 * zoom transform, and redraws them when the view model sends update notifications.
 * DrawBreakPointCanvas rebuilds the drawing: it clears the lane's point list, refills it from
 * Track.Volumes through InsertBreakPoints and records the height it drew at. Height changes also
 * restart a delay timer that later calls RedrawBreakPointCanvas. During a move, CreateMoveNominee
 * copies the selected points near the visible range into the nominee lane. Other helpers remove
 * volumes in a tick range, remove lane points for given model points and map a value to a Y
 * offset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor
{
    /// <summary>
    /// VolumeLaneControl.xaml の相互作用ロジック
    /// </summary>
    public partial class VolumeLaneControl : LaneControlBase
    {
        /// <summary>
        /// These overrides map the base class's abstract parts to the elements named in this
        /// control's XAML.
        /// </summary>
        public override Grid CanvasGrid => xCanvasGrid;
        protected override Canvas     BaseCanvas       => xBaseCanvas;
        protected override Canvas     BreakPointCanvas => xBreakPointCanvas;
        protected override Canvas     NomineeCanvas    => xNomineeCanvas;
        protected override UIBaseLine BaseLine         => xBaseLine;
        protected override UILane     Lane             => xLane;
        protected override UINomineeLane NomineeLane   => xNomineeLane;

        /// <summary>
        /// With no Track, the lane counts as unfolded and has height 0.
        /// </summary>
        protected override bool   IsFoldedLane => Track?.IsFoldedVolumeLane ?? false;
        protected override double HeightLane   => Track?.HeightVolumeLane   ?? 0;

        //--------------------------------------------------
        // LaneControlBase オーバーライドプロパティ
        //--------------------------------------------------
        protected override int   MinValueBreakPoint     => WIVSMVolume.MinValue;
        /// <summary>
        /// These give the value range and default for each LaneBreakPoint, taken from WIVSMVolume.
        /// </summary>
        protected override int   MaxValueBreakPoint     => WIVSMVolume.MaxValue;
        protected override int   DefaultValueBreakPoint => WIVSMVolume.DefaultValue;

        //--------------------------------------------------
        // コンストラクタ
        //--------------------------------------------------
        public VolumeLaneControl()
        {
            InitializeComponent();
            // All three canvases share the single ScaleTransform from the base class, so one zoom
            // change rescales them together.
            BaseCanvas.RenderTransform       = _scaleTransform;
            BreakPointCanvas.RenderTransform = _scaleTransform;
            NomineeCanvas.RenderTransform    = _scaleTransform;

            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs args)
        {
            // Returns without unsubscribing, so the setup is tried again on the next Loaded while
            // DataContext is not yet a view model.
            if (DataContext is not TrackEditorViewModel vm)
            {
                return;
            }

            // UILane calls back into GetY to place values vertically.
            xLane.GetYHandler = GetY;
            // A folded lane draws at height 0 and clips its content. Otherwise the height is the
            // lane height times the vertical zoom, passed through NormalizeTrackHeight. DrawHeight
            // must be set before drawing because InsertBreakPoints copies it into each point.
            DrawHeight        = IsFoldedLane ? 0 : TrackEditorViewModel.NormalizeTrackHeight(HeightLane * vm.SliderVerticalZoom);
            ClipToBounds      = IsFoldedLane;

            DrawBaseCanvas();
            DrawBreakPointCanvas(vm);
            // Detaching the handler makes this setup run once, even though Loaded can fire again
            // when the control is reattached.
            Loaded -= OnLoaded;
        }

        /// <summary>
        /// BreakPointの再描画を遅らせるタイマのコールバック
        /// </summary>
        protected override void DelayDrawingTimerTick(EventArgs args)
        {
            // Stopping the timer first makes each start act as a one-shot delay.
            delayDrawingTimer.Stop();

            if (DataContext is not TrackEditorViewModel vm) 
            {
                return;
            }

            RedrawBreakPointCanvas(vm);
        }

        /// <summary>
        /// BreakPointの移動が発生した場合に、移動後の値が表示されるNomineeLane上のBreakPointを作成します。
        /// </summary>
        /// <param name="targetNomineeBp">targetBpと同じBreakPointを持つNomineeLaneBreakPoint</param>
        public override void CreateMoveNominee(LaneBreakPoint targetBp, ref NomineeLaneBreakPoint targetNomineeBp)
        {
            // Returns without touching targetNomineeBp unless there is a sequence, the main
            // window's track viewer scroll viewer, a Track and a target.
            if ((DataContext as TrackEditorViewModel)?.VSMSequence is null ||
                (Application.Current?.MainWindow as MainWindow)?.xTrackEditorDiv?.xTrackViewer is not ZoomScrollViewer scroll ||
                Track is null || targetBp is null)
            {
                return;
            }

            var vm = DataContext as TrackEditorViewModel;
            //------------------------------------------
            // targetBpよりも左側を考慮が必要な処理のため、
            // 表示されている範囲の左から2つ分のBreakPointを探索するための範囲を求める。
            //------------------------------------------
            VSMAbsTick beginTick = vm.CalcViewPositionToTick(scroll.HorizontalOffset - scroll.ViewportWidth    , QuantizeStrategy.Down);
            VSMAbsTick endTick   = vm.CalcViewPositionToTick(scroll.HorizontalOffset + scroll.ViewportWidth * 2, QuantizeStrategy.Down);
            double height = DrawHeight; // targetNomineeBp初期化用

            var trackBp  = targetBp.BreakPoint;
            if (trackBp is null)
                return;

            bool isFirstSelected  = true; // 移動するBPリストのうちの先頭のBPの処理をしたか
            bool isEndAfterTarget = false;// 表示範囲より右側の選択されたBPで探索を終えたか
            // Holds the last volume visited that lies left of the range.
            WIVSMTrackVolume      beforeTrackBp = null;
            NomineeLaneBreakPoint lastNomineeBp = null;
            int min = WIVSMVolume.MinValue;
            int max = WIVSMVolume.MaxValue;
            // Volumes left of the range are only remembered. Selected volumes inside the range
            // become nominees. The first volume past the range ends the search, and if it is
            // selected it is kept as a nominee too.
            for (ulong i = 0; i < Track.NumVolumes; i++)
            {
                WIVSMTrackVolume currItem = Track.GetVolume(i);
                if (currItem is null)
                {
                    continue;
                }
                //------------------------------------------
                // beforeTrackBp: 表示されている範囲の左から2つ前の位置にある、もしくは
                //                左側の最も近い位置にあるBPのいずれか
                // lastNomineeBp: ピンで止めていない右方向に移動したBPのうちの最後尾データ
                //------------------------------------------
                if (currItem.RelPosTick.Value < beginTick.Value)
                {
                    // 表示範囲より左側
                    beforeTrackBp = currItem;
                    continue;
                }
                else if (endTick.Value < currItem.RelPosTick.Value)
                {
                    // 表示範囲より右側
                    if (!currItem.IsSelected)
                    {
                        // An unselected volume past the range ends the search without adding a
                        // nominee.
                        break;
                    }
                    lastNomineeBp = new NomineeLaneBreakPoint() {
                        BreakPoint        = currItem,
                        RelPosTick        = currItem.RelPosTick,
                        OriginalRelPosTick= currItem.RelPosTick,
                        Value             = currItem.Value,
                        OriginalValue     = currItem.Value,
                        Minimum           = min,
                        Maximum           = max,
                        ViewHeight        = height,
                    };
                    isEndAfterTarget = true;
                    if (!trackBp.Equals(currItem))
                    {
                        break;
                    }
                    // That volume becomes targetNomineeBp only when it is the one being dragged.
                    targetNomineeBp = lastNomineeBp;
                    break;
                }
                if (currItem.IsSelected)
                {
                    var nomineeBp = new NomineeLaneBreakPoint() {
                        BreakPoint        = currItem,
                        RelPosTick        = currItem.RelPosTick,
                        OriginalRelPosTick= currItem.RelPosTick,
                        Value             = currItem.Value,
                        OriginalValue     = currItem.Value,
                        Minimum           = min,
                        Maximum           = max,
                        ViewHeight        = height,
                    };
                    // For the first selected volume in range, the selected volume just before it
                    // is also copied when more than one volume is selected, so the point to its
                    // left is in the nominee lane as well.
                    if (isFirstSelected)
                    {
                        isFirstSelected = false;
                        ulong nbp = Track.NumSelectedVolume;
                        if (beforeTrackBp?.IsSelected is true && 1 < nbp)
                        {
                            var nomineeBP = new NomineeLaneBreakPoint() {
                                BreakPoint        = beforeTrackBp,
                                RelPosTick        = beforeTrackBp.RelPosTick,
                                OriginalRelPosTick= beforeTrackBp.RelPosTick,
                                Value             = beforeTrackBp.Value,
                                OriginalValue     = beforeTrackBp.Value,
                                Minimum           = min,
                                Maximum           = max,
                                ViewHeight        = height, 
                            };
                            xNomineeLane.Bps.Add(nomineeBP);
                        }
                    }
                    xNomineeLane.Bps.Add(nomineeBp);
                    lastNomineeBp = nomineeBp;
                    // targetNomineeBp is replaced only when the dragged volume is found; otherwise
                    // the caller's value stays.
                    if (trackBp.Equals(currItem))
                    {
                        targetNomineeBp = nomineeBp;
                    }
                }
            }
            // The selected volume past the range is appended last, after all the in-range
            // nominees.
            if (isEndAfterTarget && lastNomineeBp is not null)
            {
                xNomineeLane.Bps.Add(lastNomineeBp);
            }
        }

        //--------------------------------------------------
        // TrackControlLaneControlBase オーバーライドメソッド
        //--------------------------------------------------
        /// <summary>
        /// UpdateView関数内から呼び出される描画の更新を判定するための関数。
        /// 本オーバーライドメソッドを実装することで、適宜通知に関連した描画更新が行われるようになる。
        /// </summary>
        protected override void UpdateView(object sender, 
                                           UpdateViewTypeFlag typeFlags, 
                                           UpdateObserverNotifyEventArgs observer = null, 
                                           object addition = null)
        {
            // Null flags mean there is nothing to redraw.
            if (typeFlags == UpdateViewTypeFlag.Null)
            {
                return;
            }

            if (DataContext is not TrackEditorViewModel vm)
            {
                return;
            }

            switch (typeFlags)
            {
                // A sequence change rebuilds all points from the track's volumes.
                case UpdateViewTypeFlag.SequenceChanged:
                {//---- BreakPointCanvasの描画
                    DrawBreakPointCanvas(vm);
                    break;
                }
                case UpdateViewTypeFlag.HorizontalZoomed:
                {//---- BreakPointCanvasの再描画
                    RedrawBreakPointCanvas(vm);
                    break;
                }
                case UpdateViewTypeFlag.VerticalZoomed:
                {//---- BaseCanvasの再描画・BreakPointCanvasの再描画
                    // The height is recomputed before drawing, so the base canvas and the points
                    // both use the new zoom.
                    DrawHeight = IsFoldedLane ? 0 : TrackEditorViewModel.NormalizeTrackHeight(HeightLane * vm.SliderVerticalZoom);
                    DrawBaseCanvas();
                    RedrawBreakPointCanvas(vm);
                    break;
                }
                case UpdateViewTypeFlag.Scrolled:
                {//---- xBreakPoint(UILane)の再描画(DrawingContext処理を直接行っているため再描画させる)
                    // UILane renders the points itself in its render pass, so scrolling only
                    // invalidates it.
                    Lane.InvalidateVisual();
                    break;
                }
                // Reacts only when the notification's addition is this control's own track.
                case UpdateViewTypeFlag.LaneFoldChanged when Track?.Equals(addition as WIVSMTrack) is true:
                {//---- BaseCanvas, BreakPointCanvasの描画, ClipToBounds
                    // A folded lane clips, so nothing is drawn outside its zero height; unfolding
                    // turns clipping off again.
                    if (IsFoldedLane)
                    {//---- 折りたたみが設定された場合
                        DrawHeight = 0;
                        DrawBaseCanvas();
                        DrawBreakPointCanvas(vm);
                        ClipToBounds = true;
                    }
                    else
                    {//---- 折りたたみ解除が設定された場合
                        DrawHeight = TrackEditorViewModel.NormalizeTrackHeight(HeightLane * vm.SliderVerticalZoom);
                        DrawBaseCanvas();
                        DrawBreakPointCanvas(vm);
                        ClipToBounds = false;
                    }
                    break;
                }
                case UpdateViewTypeFlag.VolumeLaneHeightChanged when Track?.Equals(addition as WIVSMTrack) is true:
                {//---- DrawHeightにHeightLaneを適用し、BaseCanvasとBreakPointCanvasを描画する
                    DrawHeight = IsFoldedLane ? 0 : TrackEditorViewModel.NormalizeTrackHeight(HeightLane * vm.SliderVerticalZoom);
                    _scaleTransform.ScaleY = ActualHeight / drawnActualHeight; // 変更後の値が根本から拡縮していると正しくなるため
                    DrawBaseCanvas();
                    DrawBreakPointCanvas(vm);
                    // Stop followed by Start restarts the delay, so repeated height changes push
                    // the redraw back until they stop.
                    delayDrawingTimer.Stop();
                    delayDrawingTimer.Start();
                    break;
                }
                case UpdateViewTypeFlag.AllParameterSelectionChanged:
                case UpdateViewTypeFlag.TrackVolumeSelectionChanged:
                {//---- BreakPointCanvasの描画
                    RedrawBreakPointCanvas(vm);
                    break;
                }
                case UpdateViewTypeFlag.ModelChanged:
                {//---- Undoに伴う処理の場合はBreakPointCanvasの描画
                    if (observer is not null)
                    {
                        var type   = observer.NotifyType;
                        var typeOf = observer.ObjectsType;
                        // For track notifications, the canvas is drawn only when this control's
                        // track is among the objects and the type is DidInsert. The loop stops at
                        // the first match, whatever the notify type.
                        if (typeOf == typeof(WIVSMMidiTrack) || typeOf == typeof(WIVSMAudioTrack))
                        {
                            //---- insert
                            foreach (WIVSMTrack item in observer.Objects.OfType<WIVSMTrack>())
                            {
                                if (Track is not null && 
                                    Track.Equals(item))
                                {
                                    if (type != VSMNotifyType.DidInsert)
                                    {
                                        break;
                                    }
                                    DrawBreakPointCanvas(vm);
                                    break;
                                }
                            }
                        }
                        else if (typeOf == typeof(WIVSMTrackVolume))
                        {
                            //---- insert/remove
                            if ((uint)(type - VSMNotifyType.DidInsert) <= 3u)
                            {
                                DrawBreakPointCanvas(vm);
                            }
                        }
                    }
                    break;
                }
                // These notifications do not affect the volume lane.
                case UpdateViewTypeFlag.TrackLaneHeightChanged:
                case UpdateViewTypeFlag.PanpotLaneHeightChanged:
                case UpdateViewTypeFlag.PartNameChanged:
                default:
                    break;
            }
        }

        //--------------------------------------------------
        // Canvasの描画関数
        //--------------------------------------------------
        /// <summary>
        /// 「UILane」にBreakPointの情報を追加してから「OnPropertyChanged」メソッドを実行し、
        /// Laneにある「OnRender」メソッドの呼び出しをすることで、BreakPointを描画する。
        /// </summary>
        protected void DrawBreakPointCanvas(TrackEditorViewModel vm)
        {
            _scaleTransform.ScaleY = 1; // ActualHeightリサイズに対応できていない事象への暫定対応のため入れている

            if (vm is null || Track is null)
            {
                return;
            }
            // Rebuilds from scratch: the old lane points are dropped and every volume of the track
            // is added again.
            Lane.Bps.Clear();
            Lane.WidthPerTick       = vm.WidthPerTick;
            NomineeLane.WidthPerTick= vm.WidthPerTick;
            InsertBreakPoints(vm, Track.Volumes);
            // Records the height the points were built at; the lane-height case later divides
            // ActualHeight by it.
            drawnActualHeight       = DrawHeight;
            Lane.ViewHeight         = drawnActualHeight;
            NomineeLane.ViewHeight  = drawnActualHeight;
            Lane.InvalidateVisual();
            return;
        }

        /// <summary>
        /// 本関数によってLaneのパラメータの追加をし、直後にDrawBreakPointCanvasを呼び出すことにより描画の更新を行う。
        /// </summary>
        protected void InsertBreakPoints(TrackEditorViewModel vm, List<WIVSMTrackVolume> volumes)
        {
            if (vm is null || volumes is null)
            {
                return;
            }

            // Null entries are skipped. Points are appended in list order and sorted by tick once
            // all of them are in.
            for (int i = 0; i < volumes.Count; i++)
            {
                var item = volumes[i];
                if (item is null)
                {
                    continue;
                }
                var bp = new LaneBreakPoint() {
                        BreakPoint         = item,
                        IsSelected         = item.IsSelected,
                        RelPosTick         = item.RelPosTick,                // 最初はNoteDataのBreakPointの値を
                        Value              = item.Value,                     // 初期値として使う
                        Minimum            = MinValueBreakPoint,
                        Maximum            = MaxValueBreakPoint,
                        ViewHeight         = DrawHeight,
                        SnapsToDevicePixels= false // 行うと横線にならないため禁止
                    };
                // X position is the tick times the width per tick; tick 960 at 0.05 gives 48.
                Canvas.SetLeft(bp, bp.RelPosTick.Value * vm.WidthPerTick);
                Canvas.SetTop (bp, 0);
                Lane.Bps.Add(bp);
            }
            //-------------------[ソートする]
            Lane.Bps.Sort((a, b) => (int)(a.RelPosTick.Value - b.RelPosTick.Value));
        }
        /// <summary>
        /// Adds points only for entries that are volumes whose Parent equals track. Existing lane
        /// points stay in place, and the list is sorted again afterwards.
        /// </summary>
        protected void InsertBreakPoints(TrackEditorViewModel vm, WIVSMTrack track, List<WIVSMBreakPoint> bps)
		{
            if (vm is null || track is null || bps is null)
            {
                return;
            }

            for (int i = 0; i < bps.Count; i++)
            {
                var item = bps[i] as WIVSMTrackVolume;
                if (track.Equals(item?.Parent))
                {
                    var bp = new LaneBreakPoint() {
                        BreakPoint         = item,
                        IsSelected         = item.IsSelected,
                        RelPosTick         = item.RelPosTick,               // 最初はNoteDataのBreakPointの値を
                        Value              = item.Value,                    // 初期値として使う
                        Minimum            = MinValueBreakPoint,
                        Maximum            = MaxValueBreakPoint,
                        ViewHeight         = DrawHeight,
                        SnapsToDevicePixels= false // 行うと横線にならないため禁止
                    };
                    Canvas.SetLeft(bp, bp.RelPosTick.Value * vm.WidthPerTick);
                    Canvas.SetTop (bp, 0);
                    Lane.Bps.Add(bp);
                }
            }
            //-------------------[ソートする]
            Lane.Bps.Sort((a, b) => (int)(a.RelPosTick.Value - b.RelPosTick.Value));
        }

        /// <summary>
        /// Removes the track's volumes whose tick lies between start and end, inclusive: all of
        /// them when isAllDelete is set, otherwise only the unselected ones. Returns false at the
        /// first failed removal, leaving earlier removals in effect. A null track also gives false.
        /// </summary>
        public bool RemoveTrackVolume(WIVSMTrack track, VSMRelTick start, VSMRelTick end, 
                                      bool isAllDelete)
        {
            if (track is null)
            {
                return false;
            }
            // Counts down and reads index i - 1, so removing a volume does not shift indices still
            // to be visited, and the unsigned i never goes below zero.
            for (ulong i = track.NumVolumes; 0 < i; i--)
            {
                WIVSMTrackVolume tv = track.GetVolume(i - 1);
                //---- 探索範囲（ブロック矩形内）にTrackVolumeが見つかった場合
                if (tv is not null && 
                    start <= tv.RelPosTick && tv.RelPosTick <= end)
                {
                    if (isAllDelete) 
                    {
                        //---- 分割できない領域にあるTrackVolumeをすべて削除する場合
                        if (!track.RemoveVolume(tv))
                        {
                            return false;
                        }
                    }
                    else
                    {
                        //---- 分割可能な領域にあるTrackVolumeを削除の対象外とする場合
                        if (!tv.IsSelected)
                        {
                            if (!track.RemoveVolume(tv))
                            {
                                return false;
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// For each volume of the given track, removes the first lane point that refers to it.
        /// Entries for other tracks and entries that are not volumes are ignored.
        /// </summary>
        protected void RemoveBreakPoints(TrackEditorViewModel vm, WIVSMTrack track, List<WIVSMBreakPoint> bps)
		{
            if (vm is null || track is null || bps is null || Lane?.Bps is null)
            {
                return;
            }

            for (int i = 0; i < bps.Count; i++)
            {
                if (bps[i] is not WIVSMTrackVolume item)
                {
                    continue;
                }
                if (track.Equals(item.Parent))
                {
                    // Stops after the first match, so a model point listed twice removes one lane
                    // point per listing.
                    for (int j = 0; j < Lane.Bps.Count; j++)
                    {
                        LaneBreakPoint lbp = Lane.Bps[j];
                        if (item.Equals(lbp?.BreakPoint))
                        {
                            Lane.Bps.Remove(lbp);
                            break;
                        }
                    }
                }
                
            }
            // ソートする
            Lane.Bps.Sort((a, b) => (int)(a.RelPosTick.Value - b.RelPosTick.Value));
        }

        /// <summary>
        /// value値をY座標上の座標値に変換する
        /// </summary>
        public double GetY(int value, double height, int minimum, int maximum)
        {
            // Maps value linearly from the range minimum to maximum onto 0 to height. For example,
            // value 64 with range 0 to 128 and height 200 gives 64 × 1.5625 = 100.
            return (value - minimum) * (height / (maximum - minimum));
        }
    }
}
