/*
 * Handles keys on the time-signature header in its normal state. Left and Right move the selected
 * part through the view model inside a SelectionNotifier scope. They then switch the main view
 * model's auto-scroll to TemporaryOff, but only while audio is playing, nothing is recording and
 * auto-scroll is On. Up and Down are consumed with no action.
 */
using System.Windows;
using System.Windows.Input;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor
{
    /// <summary>
    /// タイムシグネチャトラックヘッダの通常状態のビヘイビア
    /// </summary>
    public class TimeSigHeaderViewIdleBehavior : TimeSigHeaderViewBehaviorBase
    {
        protected static MainViewModel? MainVM
        {
            get
            {
                // Returns null when there is no application, when the main window is not a
                // MainWindow, or when its data context is not a MainViewModel.
                return (Application.Current?.MainWindow as MainWindow)?.DataContext as MainViewModel;
            }
        }
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.KeyDown += OnKeyDown;
        }
        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.KeyDown -= OnKeyDown;
        }
        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            // While the header holds mouse capture every key is marked handled, and Escape also
            // gives the capture up.
            if (AssociatedObject.IsMouseCaptured)
            {
                if (e.Key == Key.Escape)
                {
                    AssociatedObject.ReleaseMouseCapture();
                }
                e.Handled = true;
                return;
            }
            // _vm was cached at attach time, so it stays null if the data context was not the view
            // model then.
            if (_vm == null) return;
            var seq = _vm.Sequence;
            if (seq == null) return;
            switch (e.Key)
            {
                case Key.Left:
                    // The selection change runs inside the notifier's scope, and the scope ends
                    // when the using block disposes it.
                    using (var selectionNotifier = new SelectionNotifier(seq))
                    {
                        _vm.ChangeSelectedPartToLeft();
                        ChangeAutoScrollModeToTemporaryOff();
                        e.Handled = true;
                    }
                    break;
                case Key.Right:
                    using (var selectionNotifier = new SelectionNotifier(seq))
                    {
                        _vm.ChangeSelectedPartToRight();
                        ChangeAutoScrollModeToTemporaryOff();
                        e.Handled = true;
                    }
                    break;
                // Marking Up and Down handled stops them from routing on to other elements.
                case Key.Up:
                case Key.Down:
                    e.Handled = true;
                    break;
            }
        }
        private void ChangeAutoScrollModeToTemporaryOff()
        {
            var mainVM = MainVM;
            var vm = _vm;
            if (mainVM == null || vm == null) return;
            var audioPlayer = App.AudioPlayer;
            // Example: during playback with auto-scroll On and no recording, the mode becomes
            // TemporaryOff. If playback is stopped or recording is on, nothing changes.
            if (audioPlayer != null && audioPlayer.IsPlaying && !mainVM.IsRecording && vm.AutoScrollMode == AutoScrollMode.On)
            {
                mainVM.AutoScrollMode = AutoScrollMode.TemporaryOff;
            }
        }
    }
}
