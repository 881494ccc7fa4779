/*
 * Serves as the base for piano roll behaviors in emotion mode. It keeps the processing mode, the
 * press point, the search results and the drag arguments in static members, so every instance of
 * every derived behavior reads and writes the same values. It resolves the main window, main view
 * model and musical editor view model from the running application on each access. Setting Mode
 * also tells the editor view model whether ordinary idle mouse handling is on.
 */
using System.Windows;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;

using Ralleria.VOCALOID.VSM;
using Ralleria.VOCALOID.Properties;

namespace Ralleria.VOCALOID.MusicalEditor
{
    /// <summary>
    /// ピアノロールビューのビヘイビアの基底クラスです。
    /// </summary>
    public class EmotionBehaviorBase : Behavior<PianorollView>
    {
        // ------------------------------------------------------------
        //  Enums
        // ------------------------------------------------------------
        #region Enums

        /// <summary>
        /// 処理モードの定義
        /// </summary>
        protected enum BehaviorMode
        {
            /// <summary>待機中</summary>
            Idle,

            /// <summary>編集中</summary>
            Edit,
        }

        #endregion Enums

        // ------------------------------------------------------------
        //  Static parameter
        // ------------------------------------------------------------
        #region Static parameter

        /// <summary>処理モード</summary>
        private static BehaviorMode mode;

        /// <summary>編集開始時のマウス押下位置</summary>
        protected static Point MouseDownPoint { get; set; }

        /// <summary>編集開始時のノート検出結果</summary>
        protected static PianorollView.EmotionModeSearchResults SearchResults { get; set; }

        #endregion Static parameter

        // ------------------------------------------------------------
        //  Static property
        // ------------------------------------------------------------
        #region Static property

        protected static MainWindow? MainWindow => Application.Current?.MainWindow as MainWindow;

        /// <summary>
        /// Each access looks the window up again and yields null when there is no application, the
        /// main window is not a MainWindow, or the DataContext is of another type.
        /// </summary>
        protected static MainViewModel? MainVM => MainWindow?.DataContext as MainViewModel;

        /// <summary>
        /// Reads the DataContext of the editor element on the main window, null at any missing
        /// step.
        /// </summary>
        protected static MusicalEditorViewModel? MusicalEditorVM => MainWindow?.xMusicalEditorDiv?.DataContext as MusicalEditorViewModel;

        #endregion Static property


        // ------------------------------------------------------------
        //  Dynamic parameter
        // ------------------------------------------------------------
        #region Dynamic parameter

        /// <summary>編集中のドラック情報</summary>
        protected static PianorollView.EmotionDragArgs DragArgs { get; set; }

        #endregion Dynamic parameter


        // ------------------------------------------------------------
        //  Constructors
        // ------------------------------------------------------------
        #region Constructors

        #endregion Constructors

        // ------------------------------------------------------------
        //  Event handlers and overrides
        // ------------------------------------------------------------
        #region Event handlers and overrides

        /// <summary>
        /// アタッチ時の処理
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();
        }

        /// <summary>
        /// デタッチ時の処理
        /// </summary>
        protected override void OnDetaching()
        {
            base.OnDetaching();
        }

        #endregion Event handlers and overrides

        // ------------------------------------------------------------
        //  Protected methods
        // ------------------------------------------------------------
        #region Protected methods

        /// <summary>
        /// マウス移動イベントを発生させる
        /// </summary>
        protected void InvokeMouseMove()
        {
            // Builds a mouse-move event for the primary mouse device with timestamp 0 and raises
            // it on the view, so mouse-move handlers refresh as if the pointer had moved to where
            // it already is.
            MouseEventArgs args = new(Mouse.PrimaryDevice, 0)
            {
                RoutedEvent = Mouse.MouseMoveEvent
            };
            AssociatedObject.RaiseEvent(args);
        }


        /// <summary>
        /// 処理モードプロパティ
        /// 処理モードを切り替えることによって、マウスカーソル移動時の画面遷移を切り替える
        /// </summary>
        protected BehaviorMode Mode
        {
            get
            {
                return mode;
            }
            set
            {
                // The backing field is static, so a mode set through one instance is the mode
                // every other instance reads.
                mode = value;

                // 待機中のときは通常のマウス操作を行う
                if (MusicalEditorVM != null)
                {
                    // IsIdleMouseOperation is true only while the mode is Idle; when no editor
                    // view model is found, only the field changes.
                    MusicalEditorVM.EditorMode.IsIdleMouseOperation = mode == BehaviorMode.Idle;
                }
            }
        }

        #endregion Protected methods
    }
}
