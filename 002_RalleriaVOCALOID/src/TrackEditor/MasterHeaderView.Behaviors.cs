/*
 * Base for the master header view's behaviors: caches the view's DataContext as a
 * TrackEditorViewModel while attached, and keeps mode, press point and track height in statics
 * shared by every instance.
 */
using System.Windows;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor
{
    public class MasterHeaderViewBehaviorBase : Microsoft.Xaml.Behaviors.Behavior<MasterHeaderView>
    {
        protected enum BehaviorMode {
            Idle = 0,
            TrackHeightChange = 1,
            IsDoubleClickBottomEdge = 2,
        }

        // DependencyPropertyだと循環参照になるのでここに記述する
        protected static BehaviorMode _s_Mode { get; set; }
        protected static Point _s_PtButtonDown { get; set; }
        protected static double _s_TrackHeight { get; set; }

        protected TrackEditorViewModel _vm { get; set; }

        protected override void OnAttached()
        {
            base.OnAttached();
            // Direct cast: a non-null DataContext of any other type throws here.
            this._vm = (TrackEditorViewModel)base.AssociatedObject.DataContext;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            this._vm = null;
        }
    }
}
