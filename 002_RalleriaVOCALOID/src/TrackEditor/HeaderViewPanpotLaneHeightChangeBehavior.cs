/*
 * Resizes the panpot lanes of all selected tracks while the user drags a panpot lane's bottom edge
 * in the header view. HeaderViewTrackDragWaitBehavior enters PanpotLaneHeightChange after storing
 * the starting height, in zoomed units, in _s_Height. Each mouse move here derives a new height
 * from that start plus the vertical distance from the press point _s_PtDownHeaderView. Releasing
 * the button or losing capture clears the cursor and returns to Idle.
 */
using Microsoft.Xaml.Behaviors;
using System;
using System.Diagnostics.CodeAnalysis;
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
    /// ヘッダービューのパンポットレーン下辺をドラッグしてパンポットレーンの高さを調整するクラス
    /// </summary>
    public class HeaderViewPanpotLaneHeightChangeBehavior : HeaderViewBehaviorBase
    {
        /// <summary>
        /// HeaderViewPanpotLaneHeightChangeBehaviorのOnAttachedイベント
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();
            base.AssociatedObject.MouseMove += OnMouseMove;
            base.AssociatedObject.MouseLeftButtonUp += OnMouseLeftButtonUp;
            base.AssociatedObject.LostMouseCapture += OnLostMouseCapture;
        }

        /// <summary>
        /// HeaderViewPanpotLaneHeightChangeBehaviorのOnDetactingイベント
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
            if (_s_Mode != BehaviorMode.PanpotLaneHeightChange)
            {
                return;
            }

            if (_vm == null || VSMSequence == null)
            {
                return;
            }

            Point pt = e.GetPosition(base.AssociatedObject);

            // 選択されているパンポットレーンの高さをマウスの縦位置に合わせて調整する
            foreach (var trk in VSMSequence.SelectedTracks)
            {
                // Folded panpot lanes keep their stored height and get no view update.
                if (!trk.IsFoldedPanpotLane)
                {
                    // The offset is added in zoomed units and divided back by SliderVerticalZoom
                    // for storage. For example, a stored 40 at zoom 1.5 gives a start of 60, and a
                    // 15-pixel drag down gives 75, stored as 50 if NormalizeTrackHeight leaves
                    // both values unchanged. All selected tracks get the same height, taken from
                    // the dragged track's start.
                    trk.HeightPanpotLane = TrackEditorViewModel.NormalizeTrackHeight(_s_Height + (pt.Y - _s_PtDownHeaderView.Y)) / _vm.SliderVerticalZoom;
                    _vm.DoUpdateView(this, UpdateViewTypeFlag.PanpotLaneHeightChanged, null, trk);
                }
            }

            // Set on every move, even when every selected panpot lane is folded.
            _vm.VerticalDragScroll = pt.Y;
        }

        /// <summary>
        /// 左クリックを離した
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnMouseLeftButtonUp(Object sender, MouseButtonEventArgs e)
        {
            if (_s_Mode != BehaviorMode.PanpotLaneHeightChange)
            {
                return;
            }
            base.AssociatedObject.Cursor = null;
            // Idle is set before release, so the LostMouseCapture raised by the release returns
            // early.
            _s_Mode = BehaviorMode.Idle;
            base.AssociatedObject.ReleaseMouseCapture();
        }

        /// <summary>
        /// マウスキャプチャを失った
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnLostMouseCapture(Object sender, MouseEventArgs e)
        {
            if (_s_Mode != BehaviorMode.PanpotLaneHeightChange)
            {
                return;
            }
            // Capture lost without a button-up ends the resize and keeps whatever height the last
            // move set.
            base.AssociatedObject.Cursor = null;
            _s_Mode = BehaviorMode.Idle;
        }
    }
}
