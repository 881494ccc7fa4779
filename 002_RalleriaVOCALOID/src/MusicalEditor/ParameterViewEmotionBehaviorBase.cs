/*
 * Base class for behaviors attached to ParameterView. The mouse-down point, mouse-down control and
 * mode are static, so every instance and derived behavior shares them; setting Mode tells the view
 * model's editor mode whether the mouse is idle.
 */
using System.Windows;
using Microsoft.Xaml.Behaviors;

namespace Ralleria.VOCALOID.MusicalEditor
{
    /// <summary>
    /// パラメータビューのエモーションを扱うビヘイビアの基底クラス
    /// </summary>
    public class ParameterViewEmotionBehaviorBase : Behavior<ParameterView>
    {
        protected enum BehaviorMode
        {
            /// <summary>
            /// 待機中
            /// </summary>
            Idle,
        }

        protected static Point MouseDownPoint { get; set; }
        protected static UIControl? MouseDownControl { get; set; }

        private static BehaviorMode mode = BehaviorMode.Idle;
        protected BehaviorMode Mode
        {
            get
            {
                return mode;
            }
            set
            {
                mode = value;
                // The view model is updated only when the associated view's DataContext is a
                // MusicalEditorViewModel.
                if (AssociatedObject.DataContext is MusicalEditorViewModel viewModel)
                {
                    viewModel.EditorMode.IsIdleMouseOperation = (mode == BehaviorMode.Idle);
                }
            }
        }

        protected override void OnAttached()
        {
            base.OnAttached();
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
        }
    }
}
