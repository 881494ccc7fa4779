/*
 * Base class for the ruler's mouse behaviors. Mode, the mouse-down point, the target marker and
 * the start/end flag are static, so every behavior attached to any RulerView shares them. Each
 * subclass acts only while Mode has its own value and hands control on by changing Mode. The track
 * editor view model is held per instance and taken once on attach.
 */
using System.Windows;
using Microsoft.Xaml.Behaviors;

namespace Ralleria.VOCALOID.TrackEditor
{
    public class RulerViewBehaviorBase : Behavior<RulerView>
    {
        protected enum BehaviorMode
        {
            Idle,
            StartEndMarkerJump,
            StartEndMarkerMoveWait, 
            StartEndMarkerMove,
            SongPositionJump,
        }
        protected static BehaviorMode Mode { get; set; }

        protected static Point MouseDownPoint { get; set; }

        protected static UIRepeatMarker? TargetMarker { get; set; } = null;

        protected static bool IsStartMarker { get; set; }

        protected static MainViewModel? MainVM => (Application.Current?.MainWindow as MainWindow)?.DataContext as MainViewModel;

        protected TrackEditorViewModel? TrackEditorVM { get; set; } = null;

        protected override void OnAttached()
        {
            base.OnAttached();

            // DataContext is read only here, so a later DataContext change is not reflected in
            // TrackEditorVM.
            TrackEditorVM = (AssociatedObject as FrameworkElement)?.DataContext as TrackEditorViewModel;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            TrackEditorVM = null;
        }
    }
}
