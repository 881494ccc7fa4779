/*
 * Decides what a press on a track header becomes once the mouse moves; on a button-up with no
 * drag, it performs a plain click selection instead. Moves inside the slack rectangle
 * _s_RectAsobiHeaderView are ignored. The first move outside that rectangle tests the press point
 * _s_PtDownHeaderControl against the header control's bottom edges, then switches to a lane
 * height-change mode, to TracksDrag with a drag adorner, or back to Idle. The height-change modes
 * run in their own behaviors, such as HeaderViewPanpotLaneHeightChangeBehavior, which read the
 * starting height stored here in _s_Height. Each of the resize and drag branches needs the
 * header's own track to be selected.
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
    /// 左クリック後ヘッダービューをドラッグしていてチェックするクラス
    /// </summary>
    public class HeaderViewTrackDragWaitBehavior : HeaderViewBehaviorBase
    {
        /// <summary>
        /// HeaderViewTrackDragWaitBehaviorのOnAttachedイベント
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();
            base.AssociatedObject.MouseMove += OnMouseMove;
            base.AssociatedObject.MouseLeftButtonUp += OnMouseLeftButtonUp;
            base.AssociatedObject.LostMouseCapture += OnLostMouseCapture;
        }

        /// <summary>
        /// HeaderViewTrackDragWaitBehaviorのOnDetactingイベント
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
            if (_s_Mode != BehaviorMode.TrackDragWait)
            {
                return;
            }

            // Without a view model, a VSM sequence or a pressed header control, moves are ignored
            // and the mode stays TrackDragWait until button-up or capture loss.
            if (_vm == null || _vm.VSMSequence == null)
            {
                return;
            }

            if (_s_HeaderControl == null)
            {
                return;
            }

            // pt is used only for the slack test. The edge tests below use the press point, in the
            // order track, volume, panpot, and the first match decides.
            Point pt = e.GetPosition(base.AssociatedObject);

            // アソビを触らないよう注意
            if (_s_RectAsobiHeaderView.Contains(pt))
            {
                // Moves within the slack area leave the decision open, so a click with slight
                // jitter still counts as a click on button-up.
                return;
            }

            // ヘッダートラックの下辺かどうか評価する
            if (_s_HeaderControl.CheckTrackBottomEdge(_s_PtDownHeaderControl))
            {
                // 可能なのはヘッダーコントロールのトラック選択がONの時だけ
                WIVSMTrack? vsmTrack = _s_HeaderControl.Track;
                // Resizing starts only when the header's track is selected, and _s_Height then
                // receives the starting height in zoomed units. For example, a stored 40 at zoom
                // 1.5 gives NormalizeTrackHeight(60), to which the resize behavior adds the drag
                // distance. Otherwise the mode goes to Idle and capture is released.
                if ((vsmTrack != null) && vsmTrack.IsSelected)
                {
                    // トラックレーンの高さを調整中にする
                    _s_Height = TrackEditorViewModel.NormalizeTrackHeight(vsmTrack.HeightTrackLane * _vm.SliderVerticalZoom);
                    base.AssociatedObject.Cursor = Cursors.SizeNS;
                    _s_Mode = BehaviorMode.TrackLaneHeightChange;
                }
                else
                {
                    _s_Mode = BehaviorMode.Idle;
                    base.AssociatedObject.ReleaseMouseCapture();
                }
            }
            // ヘッダーのボリュームレーンの下辺かどうか評価する
            else if (_s_HeaderControl.CheckVolumeBottomEdge(_s_PtDownHeaderControl))
            {
                // 可能なのはヘッダーコントロールのトラック選択がONの時だけ
                WIVSMTrack? vsmTrack = _s_HeaderControl.Track;
                // This applies the same rule as the track edge, using the volume lane's height;
                // folding is not checked here.
                if ((vsmTrack != null) && vsmTrack.IsSelected)
                {
                    // ボリュームレーンの高さを調整中にする
                    _s_Height = TrackEditorViewModel.NormalizeTrackHeight(vsmTrack.HeightVolumeLane * _vm.SliderVerticalZoom);
                    base.AssociatedObject.Cursor = Cursors.SizeNS;
                    _s_Mode = BehaviorMode.VolumeLaneHeightChange;
                }
                else
                {
                    _s_Mode = BehaviorMode.Idle;
                    base.AssociatedObject.ReleaseMouseCapture();
                }
            }
            // ヘッダーのパンポットレーンの下辺かどうか評価する
            else if (_s_HeaderControl.CheckPanpotBottomEdge(_s_PtDownHeaderControl))
            {
                // 可能なのはヘッダーコントロールのトラック選択がONの時だけ
                WIVSMTrack? vsmTrack = _s_HeaderControl.Track;
                // This applies the same rule again, using the panpot lane's height.
                if ((vsmTrack != null) && vsmTrack.IsSelected)
                {
                    // パンポットレーンの高さを調整中にする
                    _s_Height = TrackEditorViewModel.NormalizeTrackHeight(vsmTrack.HeightPanpotLane * _vm.SliderVerticalZoom);
                    base.AssociatedObject.Cursor = Cursors.SizeNS;
                    _s_Mode = BehaviorMode.PanpotLaneHeightChange;
                }
                else
                {
                    _s_Mode = BehaviorMode.Idle;
                    base.AssociatedObject.ReleaseMouseCapture();
                }
            }
            // 他はトラック上ボタン類ならトラック選択がONの時だけ、トラックのドラッグ操作中にする
            else if (_s_HeaderControl.Track?.IsSelected == true)
            {
                // A drag that starts elsewhere on a selected header moves all selected tracks, and
                // the header controls whose track is in the selection become the adorner's
                // content.
                StackPanel panel = base.AssociatedObject.xHeaderStackPanel;
                Tracks = _vm.VSMSequence.SelectedTracks;
                HeaderControlBase[] adornerControls = panel.Children.OfType<HeaderControlBase>().Where(x => x.Track != null ? Tracks.Contains(x.Track) : false).ToArray();
                // The press point is converted from header-view to header-control coordinates by
                // way of screen coordinates, so the adorner receives it relative to the pressed
                // control.
                Point screenPt = base.AssociatedObject.PointToScreen(_s_PtDownHeaderView);
                Point adornerPt = _s_HeaderControl.PointFromScreen(screenPt);

                // Any adorner left over from an earlier drag is detached before a new one is made,
                // and the insertion adorner is cleared.
                _s_DragAdorner?.Detach();
                _s_DragAdorner = new DragUserControlAdorner(panel, adornerControls, adornerPt);
                _s_InsertionAdorner?.Detach();
                _s_InsertionAdorner = null;

                // The cursor reflects the live Alt state at this moment: Duplicate while Alt is
                // held, Hand otherwise.
                base.AssociatedObject.Cursor = (Keyboard.Modifiers & ModifierKeys.Alt) != 0 ? VocCursors.Duplicate : Cursors.Hand;
                _s_Mode = BehaviorMode.TracksDrag;
            }
            else
            {
                // Dragging the body of an unselected header does nothing, and the press is
                // abandoned.
                _s_Mode = BehaviorMode.Idle;
                base.AssociatedObject.ReleaseMouseCapture();
            }
        }

        /// <summary>
        /// 左クリックを離した
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnMouseLeftButtonUp(Object sender, MouseButtonEventArgs e)
        {
            if (_s_Mode != BehaviorMode.TrackDragWait)
            {
                return;
            }

            // A button-up while still waiting means no drag happened, so it is treated as a plain
            // click.
            Sequence? sequence = _vm?.Sequence;
            if (sequence == null)
            {
                return;
            }

            // A click on a bottom edge, or with Ctrl or Shift held, changes no selection here. A
            // plain click clears the selection and selects only this header's track.
            using (new SelectionNotifier(sequence))
            {
                // Headerのフチ以外の場所で押されていた時
                if (_s_HeaderControl != null && !_s_HeaderControl.CheckBottomEdge(_s_PtDownHeaderControl))
                {
                    // Shift,CTRLを押されていないとき
                    if (!_s_IsPressedCtrlKey && !_s_IsPressedShiftKey)
                    {
                        // トラックの全選択を解除して
                        sequence.SelectAllTracks(false);
                        if (_s_HeaderControl.Track != null)
                        {
                            // 対象となったトラックのみ選択させる
                            sequence.SelectTrack(_s_HeaderControl.Track, true);
                            // The index is the control's position among the stack panel's
                            // children.
                            _vm.LastSelectedTrackIndex = (ulong)base.AssociatedObject.xHeaderStackPanel.Children.IndexOf(_s_HeaderControl);
                        }
                        _vm.DoUpdateView(this, UpdateViewTypeFlag.TrackSelectionChanged);
                    }
                }

                // The mode and capture are reset on every path through the click, with Idle set
                // before release so that LostMouseCapture returns early.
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
            if (_s_Mode != BehaviorMode.TrackDragWait)
            {
                return;
            }
            // Capture lost while waiting drops the press with no selection change.
            _s_Mode = BehaviorMode.Idle;
        }
    }
}
