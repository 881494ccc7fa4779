/*
 * Shows two floating labels over the track view. xMouseCursorGuide follows the pointer over volume
 * and panpot lanes and shows the value there, or the value of a dragged nominee breakpoint;
 * xToolTip shows an existing breakpoint's value. Volume values are shown divided by ten with one
 * decimal, and panpot values go through MixerViewModel.ConvertValueToPanpotText. Each label is
 * placed through its Margin at an offset from the pointer and flipped to the left when it would
 * cross the right edge of the track editor scroll viewer's viewport.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor
{
    public partial class TrackView
    {
        /// <summary>
        /// Offsets from the pointer to the label's top-left corner, in the same coordinate space as
        /// the pt passed in.
        /// </summary>
        private static readonly double ToolTipHorizontalOffset = 14;
        private static readonly double ToolTipVerticalOffset = 7;

        /// <summary>
        /// マウスカーソルガイドを更新する。
        /// </summary>
        /// <param name="lane"></param>
        /// <param name="pt"></param>
        /// <param name="ptLane"></param>
        public void UpdateMouseCursorGuide(LaneControlBase lane, Point pt, Point ptLane)
        {
            var mainWindow = Application.Current?.MainWindow as MainWindow;
            if (lane == null || mainWindow == null)
                return;

            var scrollViewer = mainWindow.xTrackEditorDiv?.xTrackViewer;
            if (scrollViewer == null)
                return;

            var rc = scrollViewer.ViewportRect();
            // The ref call replaces ptLane in place. From here on its Y holds a breakpoint value
            // rather than a pixel position.
            lane.ConvertViewPointToBreakPointValue(ref ptLane);

            // 値をツールチップ表示に無理やり変換
            if (lane is VolumeLaneControl)
            {
                // Volume values are shown divided by ten with one decimal, so 125 is displayed as
                // "12.5".
                xMouseCursorGuide.Content = $"{ptLane.Y / 10.0:F1}";
            }
            else if (lane is PanpotLaneControl)
            {
                // The Y value is truncated to int before it is converted to panpot text.
                xMouseCursorGuide.Content = Mixer.MixerViewModel.ConvertValueToPanpotText((int)ptLane.Y);
            }
            else
            {
                // For any other lane the label's content, position and visibility are left
                // untouched.
                return;
            }

            var thickness = new Thickness(pt.X + ToolTipHorizontalOffset, pt.Y + ToolTipVerticalOffset, 0, 0);
            // Bottom and Right are filled with the label's far edges so that its right edge can be
            // compared with the viewport.
            thickness.Bottom = thickness.Top + xMouseCursorGuide.ActualHeight;
            thickness.Right = thickness.Left + xMouseCursorGuide.ActualWidth;
            if (rc.Right < thickness.Right)//次の行にはみ出した時は位置を変更
            {
                // On overflow the label moves left so its right edge sits at the pointer. For pt.X
                // 900, width 60 and viewport right 950, the right edge would be 914 + 60 = 974, so
                // Left becomes 840.
                thickness.Left = pt.X - xMouseCursorGuide.ActualWidth;
            }

            xMouseCursorGuide.Margin = thickness;
            xMouseCursorGuide.Visibility = Visibility.Visible;//表示
        }

        /// <summary>
        /// Shows the value of a breakpoint being dragged, taken from its nominee copy rather than
        /// from the pointer position.
        /// </summary>
        public void UpdateMouseCursorGuide(NomineeLaneBreakPoint nomineeBp, Point pt)
        {
            var mainWindow = Application.Current?.MainWindow as MainWindow;
            if (nomineeBp == null || mainWindow == null)
                return;

            var scrollViewer = mainWindow.xTrackEditorDiv?.xTrackViewer;
            if (scrollViewer == null)
                return;

            var rc = scrollViewer.ViewportRect();

            if (nomineeBp.BreakPoint is WIVSMTrackVolume)
            {
                xMouseCursorGuide.Content = $"{nomineeBp.Value / 10.0:F1}";
            }
            else if (nomineeBp.BreakPoint is WIVSMPanpot)
            {
                // Mirrors the value within its range, as FindBreakPoints does for panpot lanes.
                // With Minimum -64 and Maximum 64, a stored 32 is shown as the text for -32.
                int reverseValue = nomineeBp.Maximum - (nomineeBp.Value - nomineeBp.Minimum);
                xMouseCursorGuide.Content = Mixer.MixerViewModel.ConvertValueToPanpotText(reverseValue);
            }
            else
            {
                return;
            }

            var thickness = new Thickness(pt.X + ToolTipHorizontalOffset, pt.Y + ToolTipVerticalOffset, 0, 0);
            thickness.Bottom = thickness.Top + xMouseCursorGuide.ActualHeight;
            thickness.Right = thickness.Left + xMouseCursorGuide.ActualWidth;
            if (rc.Right < thickness.Right)//次の行にはみ出した時は位置を変更
            {
                // In this overload the flipped label keeps the horizontal offset as a gap, so it
                // ends 14 units left of the pointer.
                thickness.Left = pt.X - ToolTipHorizontalOffset - xMouseCursorGuide.ActualWidth;
            }

            xMouseCursorGuide.Margin = thickness;
            xMouseCursorGuide.Visibility = Visibility.Visible;//表示
        }

        /// <summary>
        /// Entry point for plain mouse moves. It hides the guide when the pointer is not over a
        /// volume or panpot lane, and updates it only when no breakpoint lies under the pointer.
        /// </summary>
        public void UpdateMouseCursorGuide(MouseEventArgs e)
        {
            if (!(e?.GetPosition(this) is Point pt))
                return;

            // FindTrackControl returns the row or lane under the point. Track rows fail the
            // LaneControlBase test and also hide the guide.
            if (!(FindTrackControl(pt).TrackControl is LaneControlBase lane))
            {
                xMouseCursorGuide.Visibility = Visibility.Collapsed;
                return;
            }

            var ctrlPt = e.GetPosition(lane.CanvasGrid);
            // When a breakpoint lies under the pointer, this method leaves the guide as it was.
            var bp = lane.FindBreakPoint(ctrlPt);
            if (bp == null)
            {
                if (lane is VolumeLaneControl vLane)
                {
                    var ptLane = e.GetPosition(vLane);
                    UpdateMouseCursorGuide(vLane, pt, ptLane);
                }
                else if (lane is PanpotLaneControl pLane)
                {
                    var ptLane = e.GetPosition(pLane);
                    UpdateMouseCursorGuide(pLane, pt, ptLane);
                }
                else
                {
                    xMouseCursorGuide.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Shows a breakpoint's own value. Unlike the cursor guide, this label is clamped to all
        /// four viewport edges, vertically first, so a label taller than the space ends up aligned
        /// to the bottom.
        /// </summary>
        public void UpdateToolTip(LaneBreakPoint bp, Point pt)
        {
            if (bp?.BreakPoint == null)
                return;

            if (bp.BreakPoint is WIVSMTrackVolume)
            {
                // The "##0.0" format always shows one decimal, so 1205 becomes "120.5" and 5
                // becomes "0.5".
                xToolTip.Content = $"{bp.Value / 10.0:##0.0}";
            }
            else if (bp.BreakPoint is WIVSMPanpot)
            {
                xToolTip.Content = Mixer.MixerViewModel.ConvertValueToPanpotText(bp.Value);
            }
            else
            {
                return;
            }

            //クリック位置での表示アドレスを参照して、表示位置を先に計算する
            var thickness = new Thickness(pt.X + ToolTipHorizontalOffset, pt.Y + ToolTipVerticalOffset, 0, 0);
            thickness.Bottom = thickness.Top + xToolTip.ActualHeight;
            thickness.Right = thickness.Left + xToolTip.ActualWidth;

            var scrollViewer = (Application.Current?.MainWindow as MainWindow)?.xTrackEditorDiv?.xTrackViewer;
            // Without the scroll viewer the content has already changed, but the label is neither
            // moved nor shown.
            if (scrollViewer == null)
                return;

            var rc = scrollViewer.ViewportRect();
            if (thickness.Top < rc.Top)
            {
                thickness.Top = rc.Top;
                thickness.Bottom = thickness.Top + xToolTip.ActualHeight;
            }
            if (rc.Bottom < thickness.Bottom)
            {
                thickness.Bottom = rc.Bottom;
                thickness.Top = thickness.Bottom - xToolTip.ActualHeight;
            }
            if (thickness.Left < rc.Left)
            {
                thickness.Left = rc.Left;
            }
            if (rc.Right < thickness.Right)
            {
                // Right overflow is handled last, so it overrides the left clamp above.
                thickness.Left = pt.X - ToolTipHorizontalOffset - xToolTip.ActualWidth;
            }

            xToolTip.Margin = thickness;
            xToolTip.Visibility = Visibility.Visible;//表示

        }
    }
}
