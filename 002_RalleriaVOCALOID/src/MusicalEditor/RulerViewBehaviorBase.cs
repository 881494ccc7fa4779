/*
 * Base behavior for ruler views that keeps its mouse-operation state in static members. Every
 * behavior derived from it therefore shares one mode, one mouse-down point, one target part with
 * its edge flags, and one target marker. Setting Mode also tells the musical editor view model,
 * reached through the application's main window, whether the mouse is idle.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Xaml.Behaviors;
using Ralleria.VOCALOID.VSM;

#nullable enable
namespace Ralleria.VOCALOID.MusicalEditor
{
    public class RulerViewBehaviorBase : Behavior<RulerView>
    {
        protected static Point MouseDownPoint { get; set; }
        protected static UIPart? TargetUIPart { get; set; }
        protected static bool IsPartEdgeLeft { get; set; }
        protected static bool IsPartEdgeRight { get; set; }

        protected static UIRepeatMarker? TargetMarker { get; set; }
        protected static bool IsStartMarker { get; set; }

        /// <summary>
        /// Null when there is no current Application or its main window is not a MainWindow; the
        /// chain is re-evaluated on every access.
        /// </summary>
        protected static MainWindow? MainWin => Application.Current?.MainWindow as MainWindow;
        protected static MainViewModel? MainVM => MainWin?.DataContext as MainViewModel;
        protected static MusicalEditorViewModel? MusicalEditorVM => MainVM?.MusicalEditorVM;

        protected enum BehaviorMode
        {
            Idle,
            StartEndMarkerJump,
            StartEndMarkerMoveWait,
            StartEndMarkerMove,
            PartResizeLeftWait,
            PartResizeLeft,
            PartResizeRightWait,
            PartResizeRight,
            SongPositionJump,
        }

        /// <summary>
        /// Static backing field, so the Mode property on any instance reads and writes this same
        /// value.
        /// </summary>
        private static BehaviorMode mode = BehaviorMode.Idle;

        protected BehaviorMode Mode
        {
            get => mode;
            set
            {
                mode = value;
                // If the view model cannot be reached, the mode still changes but
                // IsIdleMouseOperation is not updated.
                if (MusicalEditorVM is { } vm)
                {
                    vm.EditorMode.IsIdleMouseOperation = (mode == BehaviorMode.Idle);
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
#nullable enable
