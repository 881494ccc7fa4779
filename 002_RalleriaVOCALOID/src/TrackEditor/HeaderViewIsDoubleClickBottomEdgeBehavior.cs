/*
 * Resets lane heights to their defaults when the user double-clicks a lane's bottom edge in the
 * track header view. OnAttached hooks left-button-down and lost-capture on the header view, and
 * OnDetaching unhooks the same pair. Work happens only while _s_Mode is IsDoubleClickBottomEdge.
 * The press point and header control that are tested (_s_PtDownHeaderControl, _s_HeaderControl)
 * are read from the base class, and a handled double-click sets the mode back to Idle and releases
 * mouse capture.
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
    /// ヘッダービューでのダブルクリックで レーンの高さを既定値に戻すクラス
    /// </summary>
    public class HeaderViewIsDoubleClickBottomEdgeBehavior : HeaderViewBehaviorBase
    {
        /// <summary>
        /// HeaderViewIsDoubleClickBottomEdgeBehaviorのOnAttachedイベント
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();
            base.AssociatedObject.MouseLeftButtonDown += OnMouseLeftButtonDown;
            base.AssociatedObject.LostMouseCapture += OnLostMouseCapture;
        }

        /// <summary>
        /// HeaderViewIsDoubleClickBottomEdgeBehaviorのOnDetactingイベント
        /// </summary>
        protected override void OnDetaching()
        {
            base.OnDetaching();
            base.AssociatedObject.MouseLeftButtonDown -= OnMouseLeftButtonDown;
            base.AssociatedObject.LostMouseCapture -= OnLostMouseCapture;
        }

        /// <summary>
        /// 左クリック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnMouseLeftButtonDown(Object sender, MouseButtonEventArgs e)
        {
            // Any other mode is left to another header-view behavior, so the click is ignored
            // unless the double-click-on-edge mode is active.
            if (_s_Mode != BehaviorMode.IsDoubleClickBottomEdge)
            {
                return;
            }

            if (_vm == null || VSMSequence == null)
            {
                return;
            }

            // Only the second click of a double-click acts; a single click returns without
            // touching the mode.
            if (e.ClickCount != 2)
            {
                return;
            }

            if (_s_HeaderControl == null)
            {
                return;
            }

            // ヘッダータトラックレーンの下辺かどうか評価する
            if (_s_HeaderControl.CheckTrackBottomEdge(_s_PtDownHeaderControl))
            {
                // トラックレーンの高さを調整する
                foreach (var trk in VSMSequence.SelectedTracks)
                {
                    // The stored press point is tested against the track, volume and panpot edges
                    // in that order, and only the first match is reset. Every selected track gets
                    // the default height, not just the one under the pointer, and each change is
                    // reported to the view model per track.
                    trk.HeightTrackLane = WIVSMTrack.DefaultHeightTrackLane;
                    _vm.DoUpdateView(this, UpdateViewTypeFlag.TrackLaneHeightChanged, null, trk);
                }
                // The mode goes to Idle before capture is released, so the LostMouseCapture raised
                // by the release finds Idle and returns early.
                _s_Mode = BehaviorMode.Idle;
                base.AssociatedObject.ReleaseMouseCapture();
            }
            // ヘッダーのボリュームレーンの下辺かどうか評価する
            else if (_s_HeaderControl.CheckVolumeBottomEdge(_s_PtDownHeaderControl))
            {
                // ボリュームレーンの高さを調整する
                foreach (var trk in VSMSequence.SelectedTracks)
                {
                    // Tracks whose volume lane is folded keep their stored height and get no view
                    // update.
                    if (!trk.IsFoldedVolumeLane)
                    {
                        trk.HeightVolumeLane = WIVSMTrack.DefaultHeightVolumeLane;
                        _vm.DoUpdateView(this, UpdateViewTypeFlag.VolumeLaneHeightChanged, null, trk);
                    }
                }
                _s_Mode = BehaviorMode.Idle;
                base.AssociatedObject.ReleaseMouseCapture();
            }
            // ヘッダーのパンポットレーンの下辺かどうか評価する
            else if (_s_HeaderControl.CheckPanpotBottomEdge(_s_PtDownHeaderControl))
            {
                // パンポットレーンの高さを調整する
                foreach (var trk in VSMSequence.SelectedTracks)
                {
                    // Folded panpot lanes are skipped in the same way as folded volume lanes.
                    if (!trk.IsFoldedPanpotLane)
                    {
                        trk.HeightPanpotLane = WIVSMTrack.DefaultHeightPanpotLane;
                        _vm.DoUpdateView(this, UpdateViewTypeFlag.PanpotLaneHeightChanged, null, trk);
                    }
                }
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
            // Capture lost any other way ends the mode without changing any height.
            if (_s_Mode != BehaviorMode.IsDoubleClickBottomEdge)
            {
                return;
            }
            _s_Mode = BehaviorMode.Idle;
        }
    }
}
