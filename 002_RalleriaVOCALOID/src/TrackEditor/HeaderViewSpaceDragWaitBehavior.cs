/*
 * Waits, after a single click on empty header space, to see whether the press turns into a drag.
 * Moves that stay inside the slack rectangle _s_RectAsobiHeaderView are ignored. The first move
 * outside it starts the selection frame and hands over to RectangleSelect, which
 * HeaderViewRectangleSelectBehavior handles. A button-up before that point ends the wait, and so
 * does losing capture.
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
    /// 左クリック後ヘッダービューをドラッグしていて矩形選択開始待ちをチェックするクラス
    /// </summary>
    public class HeaderViewSpaceDragWaitBehavior : HeaderViewBehaviorBase
    {
        /// <summary>
        /// HeaderViewSpaceDragWaitBehaviorのOnAttachedイベント
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();
            base.AssociatedObject.MouseMove += OnMouseMove;
            base.AssociatedObject.MouseLeftButtonUp += OnMouseLeftButtonUp;
            base.AssociatedObject.LostMouseCapture += OnLostMouseCapture;
        }

        /// <summary>
        /// HeaderViewSpaceDragWaitBehaviorのOnDetactingイベント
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
            if (_s_Mode != BehaviorMode.SpaceDragWait)
            {
                return;
            }

            Point pt = e.GetPosition(base.AssociatedObject);

            // アソビを触らないよう注意
            if (_s_RectAsobiHeaderView.Contains(pt))
            {
                return;
            }

            // The frame starts at the current point, which is the first one found outside the
            // slack area.
            base.AssociatedObject.BeginRectangleSelection(pt);
            _s_Mode = BehaviorMode.RectangleSelect;
        }

        /// <summary>
        /// 左クリックを離した
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnMouseLeftButtonUp(Object sender, MouseButtonEventArgs e)
        {
            if (_s_Mode != BehaviorMode.SpaceDragWait)
            {
                return;
            }
            // A plain click without a drag ends here with no selection change; Idle is set before
            // release so that the LostMouseCapture handler returns early.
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
            if (_s_Mode != BehaviorMode.SpaceDragWait)
            {
                return;
            }
            // Capture is already gone at this point, so only the mode is reset.
            _s_Mode = BehaviorMode.Idle;
        }
    }
}
