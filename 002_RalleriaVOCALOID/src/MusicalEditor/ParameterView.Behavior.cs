/*
 * Holds the shared state machine for the parameter view's mouse behaviors. Every subclass reads
 * and writes one static mode and the static mouse-down data, so a behavior that sets the next mode
 * hands the gesture to whichever behavior filters on that mode. Setting the mode also tells the
 * attached view model whether the mouse is idle.
 */
using System.Windows;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;

using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.MusicalEditor
{
    /// <summary>
    /// パターン表示ペインでの振る舞いを定義する基本クラスです。
    /// </summary>
    public class ParameterViewBehaviorBase : Behavior<ParameterView>
    {
        /// <summary>
        /// Static, so every behavior instance on every view shares one state; each handler returns
        /// early unless this matches the mode it serves.
        /// </summary>
        static BehaviorMode mode = BehaviorMode.Idle;

        /// <summary>
        /// Set before an insert gesture and cleared to null when the gesture ends or is cancelled.
        /// </summary>
        protected static WIVSMMidiPart TargetPart { get; set; } = null;
        protected static Point MouseDownPoint { get; set; }
        /// <summary>
        /// Absolute tick under the pointer at mouse down; the click-insert path subtracts the
        /// part's start tick from it to get a part-relative position.
        /// </summary>
        protected static VSMAbsTick MouseDownPosTick { get; set; }
        /// <summary>
        /// Bar or break point hit at mouse down, or null when the press landed on empty space.
        /// </summary>
        protected static ControlParameter MouseDownControlParameter { get; set; }
        protected static ControlParameter MouseDownNomineeControlParameter;

        /// <summary>
        /// Selection state of the hit parameter before a Ctrl-press selected it; on release it
        /// decides whether the Ctrl-click toggles the item back off.
        /// </summary>
        protected static bool OrgIsSelected { get; set; }

        protected static VSMRelTick horizontalOffset;
        protected static int verticalOffset;

        /// <summary>
        /// Resolved on every access, so these return null when there is no application, no main
        /// window, or a data context of another type.
        /// </summary>
        protected static MainWindow MainWin => Application.Current?.MainWindow as MainWindow;
        protected static MainViewModel MainVM => MainWin?.DataContext as MainViewModel;
        protected static MusicalEditorViewModel MusicalEditorVM => MainVM?.MusicalEditorVM;

        /// <summary>
        /// ビヘイビアの状態を取得および設定します。
        /// </summary>
        protected BehaviorMode Mode
        {
            get => mode;
            set
            {
                mode = value;
                var vm = AssociatedObject?.DataContext as MusicalEditorViewModel;
                if (vm != null)
                {
                    // Keeps the view model's idle flag in step with the mode; skipped when the
                    // behavior is detached or the view's data context is another type.
                    vm.EditorMode.IsIdleMouseOperation = (mode == BehaviorMode.Idle);
                }
            }
        }

        /// <summary>
        /// モーダルからアイドルに遷移したあとなどにカーソルを正しく更新するため、 MouseMove イベントを発火させます。
        /// </summary>
        protected void InvokeMouseMove()
        {
            // A synthetic move with timestamp 0 routed through the view, so the active behavior
            // recomputes cursor and tooltip without the user moving the mouse.
            var args = new MouseEventArgs(Mouse.PrimaryDevice, 0);
            args.RoutedEvent = Mouse.MouseMoveEvent;
            AssociatedObject.RaiseEvent(args);
        }

        /// <summary>
        /// ビヘイビアの状態を定義します。
        /// </summary>
        protected enum BehaviorMode
        {
            Idle,                               // アイドル
            IsDoubleClick,                      // ダブルクリックを検知
            ParameterSingleSelect,              // パラメータ単一選択
            ParameterShiftSelect,               // パラメータシフト選択
            ParameterCtrlSelect,                // パラメータ複数選択
            RectangleSelect,                    // 矩形選択
            ParameterInsertWait,                // パラメータ挿入待ち
            ParameterInsert,                    // パラメータ挿入
            ParameterLineInsertWait,            // パラメータ線挿入待ち
            ParameterLineInsert,                // パラメータ線挿入
            ParameterMoveWait,                  // パラメータ移動待ち
            ParameterMove,                      // パラメータ移動
            SongPositionJump,                   // 再生位置ジャンプ
        }
    }
}
