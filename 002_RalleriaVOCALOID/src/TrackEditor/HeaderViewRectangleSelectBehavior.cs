/*
 * Performs rubber-band track selection in the header view. HeaderViewSpaceDragWaitBehavior
 * switches to RectangleSelect once a drag leaves its slack area. From then on, each mouse move
 * redraws the selection frame between the current point and the press point _s_PtDownHeaderView.
 * On button-up, the tracks whose header controls fall inside that rectangle are selected or
 * toggled inside a SelectionNotifier, the view is told of the change and the frame is removed.
 * Losing capture removes the frame with no selection change, and both end paths clear the cursor
 * and return to Idle.
 */
using Microsoft.Xaml.Behaviors;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xaml;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor
{
    /// <summary>
    /// ヘッダービューで矩形選択するクラス
    /// </summary>
    public class HeaderViewRectangleSelectBehavior : HeaderViewBehaviorBase
    {
        /// <summary>
        /// HeaderViewRectangleSelectBehaviorのOnAttachedイベント
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();
            base.AssociatedObject.MouseMove += OnMouseMove;
            base.AssociatedObject.MouseLeftButtonUp += OnMouseLeftButtonUp;
            base.AssociatedObject.LostMouseCapture += OnLostMouseCapture;
        }

        /// <summary>
        /// HeaderViewRectangleSelectBehaviorのOnDetactingイベント
        /// </summary>
        protected override void OnDetaching()
        {
            base.OnDetaching();
            base.AssociatedObject.MouseMove -= OnMouseMove;
            base.AssociatedObject.MouseLeftButtonUp -= OnMouseLeftButtonUp;
            base.AssociatedObject.LostMouseCapture -= OnLostMouseCapture;
        }

        /// <summary>
        /// マウス移動
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnMouseMove(Object sender, MouseEventArgs e)
        {
            if (_s_Mode != BehaviorMode.RectangleSelect)
            {
                return;
            }

            if (_vm == null)
            {
                return;
            }

            // 矩形選択対象枠を更新して再描画する
            var pt = e.GetPosition(base.AssociatedObject);
            base.AssociatedObject.UpdateRectangleSelection(pt, _s_PtDownHeaderView);
            // The current Y is handed to the view model on every move, along with the frame
            // update.
            _vm.VerticalDragScroll = pt.Y;
        }

        /// <summary>
        /// 左クリックを離した
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnMouseLeftButtonUp(Object sender, MouseButtonEventArgs e)
        {
            if (_s_Mode != BehaviorMode.RectangleSelect)
            {
                return;
            }

            // No selection is made when the view model or its MainVM is missing, and the mode then
            // stays RectangleSelect.
            Sequence? sequence = _vm?.MainVM != null ? _vm.Sequence : null;
            if (sequence == null)
            {
                return;
            }

            using (new SelectionNotifier(sequence))
            {
                // 矩形選択対象のトラック一覧を得る
                Point pt = e.GetPosition(base.AssociatedObject);
                // A Rect built from two points spans both whatever the drag direction, so dragging
                // up or left selects the same way as dragging down or right.
                Rect rectSelection = new Rect(_s_PtDownHeaderView, pt);
                // OfType drops header controls without a track, so only real tracks are changed.
                var targetTracks = base.AssociatedObject.FindHeaderControls(rectSelection).Select(header => header.Track).OfType<WIVSMTrack>().ToList();

                // This reads the Ctrl state recorded in the base class flag, not the live
                // keyboard.
                if (_s_IsPressedCtrlKey)
                {
                    // Ctrlキーを押しながら矩形選択すると選択状態を反転する
                    foreach (var track in targetTracks)
                    {
                        sequence.SelectTrack(track, !track.IsSelected);
                    }
                }
                else
                {
                    // Ctrlキーを押さずに矩形選択すると対象トラックは全て選択(従来仕様維持)
                    foreach (var track in targetTracks)
                    {
                        // Tracks outside the rectangle keep their current selection, because
                        // nothing is deselected first.
                        sequence.SelectTrack(track, true);
                    }
                }
                _vm.DoUpdateView(this, UpdateViewTypeFlag.TrackSelectionChanged);
                base.AssociatedObject.EndRectangleSelection();

                base.AssociatedObject.Cursor = null;
                // Idle is set before capture is released, so the LostMouseCapture raised by the
                // release does not end the selection a second time.
                _s_Mode = BehaviorMode.Idle;
                base.AssociatedObject.ReleaseMouseCapture();
            }
        }

        /// <summary>
        /// マウスキャプチャを失った
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnLostMouseCapture(Object sender, MouseEventArgs e)
        {
            if (_s_Mode != BehaviorMode.RectangleSelect)
            {
                return;
            }
            // The frame is removed without applying the rectangle to the selection.
            base.AssociatedObject.EndRectangleSelection();
            base.AssociatedObject.Cursor = null;
            _s_Mode = BehaviorMode.Idle;
        }
    }
}
