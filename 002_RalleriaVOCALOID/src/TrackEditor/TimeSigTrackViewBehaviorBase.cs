/*
 * Holds the state shared by the time-signature track behaviors. The mode and the press data are
 * static, so all behavior instances form one state machine. One behavior records the press point,
 * the Ctrl state and the hit time signature, and the behavior for the next mode reads them.
 * Setting Mode also tells the main view model's EditorMode whether mouse handling is idle.
 */
using System.Windows.Input;
using System.Windows;
using Microsoft.Xaml.Behaviors;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor
{
    /// <summary>
    /// タイムシグネチャトラックビューのビヘイビア基底クラス
    /// </summary>
    public class TimeSigTrackViewBehaviorBase : Behavior<TimeSigTrackView>
    {
        protected enum BehaviorMode
        {
            Idle,           // 通常状態
            IsDoubleClick,
            ArrowDragWait,  // 矢印ツールでのドラッグ待機状態
            RectangleSelect,// 矩形選択状態
            TimeSigWrite,  //タイムシグネチャ記入状態
            TimeSigDragWait,// タイムシグネチャドラッグ待機状態
            TimeSigsDrag, //タイムシグネチャドラッグ状態
            SongPositionJump,
        }
        /// <summary>
        /// Always write the mode through Mode. Writing this field directly would leave
        /// EditorMode.IsIdleMouseOperation out of step.
        /// </summary>
        private static BehaviorMode mode = BehaviorMode.Idle;
        /// <summary>
        /// Inflating a zero-size rect by this size makes a 4×4 box centred on the press point.
        /// </summary>
        protected static Size SizeAsobi { get { return new Size(2, 2); } } // 上下左右2ピクセルの遊びを用意しておく
        protected static TimeSigList TimeSigs { get; set; } = new TimeSigList();
        protected static Point PtDownOnView { get; set; }
        protected static Rect RectAsobiOnView { get; set; }
        protected static Point PtDownOnViewCanvasGrid { get; set; }
        protected static bool IsPressedCtrlKey { get; set; }
        protected static UITimeSig? UITimeSig { get; set; }
        protected MainViewModel? MainVM
        {
            get
            {
                return (Application.Current?.MainWindow as MainWindow)?.DataContext as MainViewModel;
            }
        }
        /// <summary>
        /// Unlike the mode and press data, the view model is cached per instance at attach time,
        /// and it is null when the data context is another type.
        /// </summary>
        protected TrackEditorViewModel? _vm { get; set; }
        protected BehaviorMode Mode
        {
            get { return mode; }
            set 
            { 
                mode = value; 
                var mainVM = MainVM; 
                if(mainVM != null)
                {
                    // Every mode other than Idle sets the flag to false.
                    mainVM.EditorMode.IsIdleMouseOperation = (mode == BehaviorMode.Idle);
                }
            }
        }
        protected static Cursor? DefaultCursor { get; set; } // 削除禁止→するとマウスがマウスオーバー時に毎回変わってしまう
        protected override void OnAttached()
        {
            base.OnAttached();
            _vm = AssociatedObject.DataContext as TrackEditorViewModel;
        }
        protected override void OnDetaching()
        {
            base.OnDetaching();
            _vm = null;
        }
        // 起動時にカーソルを初期化する為にマウスムーブイベントを呼びたい時のメソッド
        protected void InvokeMouseMove()
        {
            // The event is raised on the view itself. Handlers that call GetPosition on it read
            // the mouse device's current position.
            var eventArgsMouseMove = new MouseEventArgs(Mouse.PrimaryDevice, 0)
            {
                RoutedEvent = Mouse.MouseMoveEvent,
            };
            AssociatedObject.RaiseEvent(eventArgsMouseMove);
        }
    }
}
