/*
 * Base class for the time-signature header behaviors. It caches the view's data context as a
 * TrackEditorViewModel on attach (null for any other type) and clears it on detach. The mode is
 * static, so all instances share it, and Idle is its only value.
 */
using Microsoft.Xaml.Behaviors;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor
{
    /// <summary>
    /// タイムシグネチャトラックヘッダーのビヘイビア基底クラス
    /// </summary>
    public class TimeSigHeaderViewBehaviorBase : Behavior<TimeSigHeaderView>
    {
        protected enum BehaviorMode
        {
            Idle,
        }
        protected static BehaviorMode _s_Mode { get; set; } = BehaviorMode.Idle;
        protected TrackEditorViewModel? _vm { get; set; }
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
    }
}
