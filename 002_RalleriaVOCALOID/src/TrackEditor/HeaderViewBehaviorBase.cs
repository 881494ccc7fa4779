/*
 * Base behavior for HeaderView. The gesture state lives in static properties, so values written by
 * one behavior instance are visible to every other one. That state covers the current mode, press
 * positions, modifier keys, the pressed header control and the adorners. Each instance only keeps
 * the view model, captured from the DataContext when it is attached and cleared when it is
 * detached.
 */
using System.Windows;
using Microsoft.Xaml.Behaviors;

using Ralleria.VOCALOID.VSM;
using System.Collections.Generic;

namespace Ralleria.VOCALOID.TrackEditor
{
    public class HeaderViewBehaviorBase : Behavior<HeaderView>
    {
        /// <summary>
        /// Gesture state stored in _s_Mode; Idle is 0, so the static starts out Idle.
        /// </summary>
        protected enum BehaviorMode
        {
            Idle = 0,
            IsDoubleClickSpace,
            SpaceDragWait,
            RectangleSelect,
            TrackDragWait,
            TracksDrag,
            TrackLaneHeightChange,
            VolumeLaneHeightChange,
            PanpotLaneHeightChange,
            IsDoubleClickBottomEdge,
        }

        #region private static property

        /// <summary>
        /// Looked up from App.Shared on each access, so it follows the current document rather than
        /// the attached view model.
        /// </summary>
        protected static Sequence? Sequence => App.Shared?.Document?.Sequence;

        protected static WIVSMSequence? VSMSequence => Sequence?.VSMSequence;

        protected static HeaderViewBehaviorBase.BehaviorMode _s_Mode { get; set; }

        /// <summary>
        /// Slack around the press point; Rect.Inflate with this size grows a zero-size rect by 2 on
        /// each side, giving a 4 by 4 box.
        /// </summary>
        protected static Size SizeAsobi => new Size(2, 2);

        /// <summary>
        /// ヘッダービュー上でのマウスがダウンした位置
        /// </summary>
        protected static Point _s_PtDownHeaderView { get; set; }

        /// <summary>
        /// Rect around the press point in header-view coordinates, built in OnMouseLeftButtonDown
        /// from _s_PtDownHeaderView and SizeAsobi.
        /// </summary>
        protected static Rect _s_RectAsobiHeaderView { get; set; }

        /// <summary>
        /// ヘッダーコントロール上でのマウスがダウンした位置
        /// </summary>
        protected static Point _s_PtDownHeaderControl { get; set; }

        protected static bool _s_IsPressedCtrlKey { get; set; }

        protected static bool _s_IsPressedShiftKey { get; set; }

        protected static HeaderControlBase? _s_HeaderControl { get; set; }

        protected static double _s_Height { get; set; }

        protected static List<WIVSMTrack> Tracks { get; set; }

        protected static DragUserControlAdorner? _s_DragAdorner { get; set; }

        protected static HeaderInsertionAdorner? _s_InsertionAdorner { get; set; }

        #endregion

        #region Protected property

        /// <summary>
        /// Snapshot of the DataContext at attach time; it is null when the DataContext is not a
        /// TrackEditorViewModel and is not refreshed if the DataContext changes later.
        /// </summary>
        protected TrackEditorViewModel? _vm { get; set; }

        #endregion

        #region Protected Method

        protected override void OnAttached()
        {
            base.OnAttached();
            _vm = this.AssociatedObject.DataContext as TrackEditorViewModel;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            _vm = null;
        }

        #endregion
    }
}
