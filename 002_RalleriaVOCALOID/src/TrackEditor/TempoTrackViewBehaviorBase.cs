/*
 * Base for the tempo track's mouse behaviors. The mode and the drag state are static, so every
 * instance of every subclass shares them, and they act together as one state machine in which each
 * handler checks Mode for its own state. Setting Mode also tells the main view model whether mouse
 * handling is idle. Each instance caches the track editor view model from the view's DataContext
 * on attach and drops it on detach.
 */
using System.Windows;
using System.Windows.Input;
using Ralleria.VOCALOID.VSM;
using Microsoft.Xaml.Behaviors;

namespace Ralleria.VOCALOID.TrackEditor
{
    public class TempoTrackViewBehaviorBase : Behavior<TempoTrackView>
    {
        #region 振舞い列挙型
        /// <summary>
        /// States of the shared mouse state machine. Only Idle is reported to the main view model
        /// as an idle mouse operation.
        /// </summary>
        protected enum BehaviorMode
        {
            Idle,
            IsDoubleClick,
            ArrowDragWait,
            RectangleSelect,
            TempoInsertWait,
            TempoInsert,
            TempoLineInsertWait,
            TempoLineInsert,
            TempoMoveWait,
            TempoMove,
            SongPositionJump,
        };
        #endregion

        #region 静的メンバ変数
        /// <summary>
        /// Static, so one value is shared by all instances. Write it through Mode so that the main
        /// view model's idle flag stays in step.
        /// </summary>
        private static BehaviorMode mode;           // 動作モード
        protected static NomineeTempoBreakPoint targetNomineeTempo;
        protected static VSMRelTick horizontalOffset;      // 音符ドラッグ移動時のx方向オフセット
        protected static int verticalOffset;            // 音符ドラッグ移動時のy方向オフセット
        /// <summary>
        /// Width and height of the slack area around a press. A new Size is built on each read.
        /// </summary>
        protected static Size SizeAsobi
        {
            get
            {
                return new Size(2.0, 2.0);
            }
        }
        #endregion

        #region 静的プロパティ
        protected static Point PtDownOnView { get; set; }
        protected static Rect RectAsobiOnView { get; set; }
        protected static Point PtDownOnViewCanvasGrid { get; set; }
        protected static bool IsPressedCtrlKey { get; set; }
        protected static bool OrgIsSelected { get; set; }
        protected static TempoBreakPoint TargetTempo { get; set; }
        protected static Cursor DefaultCursor { get; set; }
        #endregion

        #region プロパティ
        protected MainViewModel MainVM
        {
            // Null when there is no application, the main window is not a MainWindow, or its
            // DataContext is not a MainViewModel.
            get { return (Application.Current?.MainWindow as MainWindow)?.DataContext as MainViewModel; }
        }
        protected TrackEditorViewModel vm { get; set; }
        protected BehaviorMode Mode
        {
            get { return mode; }
            // Stores the mode first, then sets IsIdleMouseOperation to true exactly when the mode
            // is Idle. With no main view model, only the field changes.
            set
            {
                mode = value;
                var mainVM = MainVM;
                if (mainVM != null)
                    mainVM.EditorMode.IsIdleMouseOperation = (mode == BehaviorMode.Idle);
            }
        }
        #endregion

        #region Attach / Detach
        protected override void OnAttached()
        {
            base.OnAttached();

            // Null if the DataContext is not a TrackEditorViewModel at attach time, and handlers
            // check for that. Nothing here refreshes it if DataContext changes later.
            vm = AssociatedObject.DataContext as TrackEditorViewModel;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            vm = null;
        }
        #endregion

        #region プロテクテッドメソッド
        /// <summary>
        /// Raises a synthetic MouseMove on the view with timestamp 0, so the move handlers refresh
        /// the cursor and guide even though the pointer has not moved.
        /// </summary>
        protected void InvokeMouseMove()
        {
            var ev = new MouseEventArgs(Mouse.PrimaryDevice, 0);
            ev.RoutedEvent = Mouse.MouseMoveEvent;
            AssociatedObject.RaiseEvent(ev);
        }
        #endregion
    }
}
