/*
 * Draws a rectangle selection in the track view while Mode is RectangleSelect. Mouse moves redraw
 * the frame from PtDownTrackView to the pointer and pass the pointer position on for drag
 * auto-scrolling. The left-button release selects the parts and lane breakpoints the rectangle
 * touches, then picks the active part. Losing capture hides the frame and returns to Idle without
 * changing the selection.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Ralleria.VOCALOID.MusicalEditor;

namespace Ralleria.VOCALOID.TrackEditor
{
    public class TrackViewRectangleSelectBehavior : TrackViewBehaviorBase
    {
        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.MouseMove += new MouseEventHandler(OnMouseMove);
            AssociatedObject.MouseLeftButtonUp += new MouseButtonEventHandler(OnMouseLeftButtonUp);
            AssociatedObject.LostMouseCapture += new MouseEventHandler(OnLostMouseCapture);
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.MouseMove -= new MouseEventHandler(OnMouseMove);
            AssociatedObject.MouseLeftButtonUp -= new MouseButtonEventHandler(OnMouseLeftButtonUp);
            AssociatedObject.LostMouseCapture -= new MouseEventHandler(OnLostMouseCapture);
        }

        private void OnMouseMove(object sender, MouseEventArgs args)
        {
            // 矩形選択中
            if (Mode != BehaviorMode.RectangleSelect)
            {
                return;
            }

            // 各種参照チェック
            if (VM == null)
            {
                return;
            }

            // 選択矩形の更新
            Point ptCur = args.GetPosition(AssociatedObject.xCanvasGrid);
            // Drawn in xCanvasGrid coordinates, which hold the frame, from the same down point
            // as the hit test on release, which uses AssociatedObject coordinates.
            AssociatedObject.UpdateRectangleSelection(ptCur, AssociatedObject.TranslatePoint(PtDownTrackView, AssociatedObject.xCanvasGrid));

            // 自動スクロールの為の値を差し出しておく
            Point ptMove = args.GetPosition(AssociatedObject);
            // The pointer position in AssociatedObject coordinates is stored on every move, with X
            // going to the horizontal auto-scroll value and Y to the vertical one.
            VM.HorizontalDragScroll = ptMove.X;
            VM.VerticalDragScroll = ptMove.Y;
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs args)
        {
            // 矩形選択中
            if (Mode != BehaviorMode.RectangleSelect)
            {
                return;
            }

            // The release does nothing unless the view model has both a Sequence and its VSM
            // sequence.
            if (VM?.Sequence is not Sequence sequence ||
                sequence.VSMSequence is not VSM.WIVSMSequence vsmSeq)
            {
                return;
            }

            using SelectionNotifier notifier = new(sequence);

            // 矩形選択フレームを非表示
            AssociatedObject.EndRectangleSelection();

            // キャンバス
            Point ptUp = args.GetPosition(AssociatedObject);

            // 矩形選択の矩形作成
            Rect rect = new(PtDownTrackView, ptUp);

            // 矩形と重なるパートを取得する
            IEnumerable<VSM.WIVSMPart?> selParts = AssociatedObject.FindUIControls(rect).OfType<UIPartBase>()
                .Select((ctrl) => ctrl.Part)
                .OfType<VSM.WIVSMPart>();

            // 矩形と重なるブレークポイントを取得する
            List<LaneBreakPoint> selBreakPoints = AssociatedObject.FindBreakPoints(rect);

            // Built from two corners, the Rect spans them in any drag direction. With Ctrl, each
            // hit part and breakpoint flips its own state: two hit parts, one selected and one
            // not, swap states.
            if (IsPressedCtrlKey)
            {
                foreach (VSM.WIVSMPart? part in selParts)
                {
                    sequence.SelectPart(part, !part.IsSelected);
                }

                foreach (LaneBreakPoint breakPoint in selBreakPoints)
                {
                    // Hit lane points with no BreakPoint behind them are passed over.
                    if (breakPoint.BreakPoint != null)
                    {
                        breakPoint.BreakPoint.IsSelected = !breakPoint.BreakPoint.IsSelected;
                    }
                }
            }
            else
            {
                // Without Ctrl, hits are only added. Parts and breakpoints already selected
                // outside the rectangle stay selected, as nothing is deselected here.
                foreach (VSM.WIVSMPart? part in selParts)
                {
                    sequence.SelectPart(part, true);
                }

                foreach (LaneBreakPoint breakPoint in selBreakPoints)
                {
                    if (breakPoint.BreakPoint != null)
                    {
                        breakPoint.BreakPoint.IsSelected = true;
                    }
                }
            }

            // Volume and panpot lanes are told separately that their selection changed.
            VM.DoUpdateView(this, UpdateViewTypeFlag.TrackVolumeSelectionChanged);
            VM.DoUpdateView(this, UpdateViewTypeFlag.PanpotSelectionChanged);

            // The new active part is the foremost selected part in the whole sequence, which can
            // lie outside the rectangle. With nothing selected, the previous active part is kept
            // and may still be scrolled to below.
            VSM.WIVSMPart? part_ = vsmSeq.ForemostSelectedPart;
            if (part_ != null)
            {
                sequence.SetActivePartAndTrack(part_);
            }

            if (sequence.ActivePart is VSM.WIVSMMidiPart midiPart)
            {
                MusicalEditorViewModel? meVM = MusicalEditorVM;
                meVM?.ScrollToPart(midiPart, PartScrollType.PartHeadLeft, VSM.VSMAbsTick.Zero);
            }

            // The frame was hidden at the start, so only mode, cursor and capture remain to reset.
            Mode = BehaviorMode.Idle;
            AssociatedObject.Cursor = null;
            AssociatedObject.ReleaseMouseCapture();
        }

        private void OnLostMouseCapture(object sender, MouseEventArgs args)
        {
            // 矩形選択中
            if (Mode != BehaviorMode.RectangleSelect)
            {
                return;
            }

            TrackEditorViewModel? tvm = VM;
            if (VM?.Sequence is not Sequence sequence)
            {
                return;
            }

            // With an active track, ChangeActivePartAndTrack is run on the view model before the
            // frame is hidden.
            if (sequence.HasActiveTrack)
            {
                tvm.ChangeActivePartAndTrack();
            }

            AssociatedObject.EndRectangleSelection();
            Mode = BehaviorMode.Idle;
            AssociatedObject.Cursor = null;
        }
    }
}
