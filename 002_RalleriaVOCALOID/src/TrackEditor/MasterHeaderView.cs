/*
 * Header for the master volume track in the track editor. It publishes the track's display height
 * as a dependency property and keeps an effect toggle button in step with the audio effect window.
 * Once loaded with a TrackEditorViewModel as its DataContext, it subscribes to the view model's
 * update event and attaches three behaviors: idle, double-click on the bottom edge, and height
 * drag. These handle the same mouse events and hand off to each other through an inherited mode.
 * Height changes they make come back through UpdateView, which recomputes TrackHeight from the
 * sequence.
 */
using System.Windows;
using System.Windows.Input;

using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor
{
    public partial class MasterHeaderView : HeaderViewBase
    {
        /// <summary>
        /// Registered with no metadata, so it reads 0.0 until UpdateTrackHeight first sets it.
        /// </summary>
        public static readonly DependencyProperty TrackHeightProperty =
            DependencyProperty.Register(nameof(TrackHeight),
                typeof(double),
                typeof(MasterHeaderView));

        /// <summary>
        /// Write-only wrapper; anything that reads the height goes through TrackHeightProperty.
        /// </summary>
        private double TrackHeight
        {
            set => SetValue(TrackHeightProperty, value);
        }

        public MasterHeaderView()
        {
            InitializeComponent();

            Loaded += OnLoaded;
        }
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Without the expected view model nothing is wired and the handler stays subscribed,
            // so a later Loaded can try again.
            if (DataContext is not TrackEditorViewModel vm)
            {
                return;
            }
            vm.UpdateViewEvent += UpdateView;
            // 操作のビヘイビアを付ける (ビュー・モデルが分かってから)
            var behaviors = Microsoft.Xaml.Behaviors.Interaction.GetBehaviors(this);
            // The behaviors register their handlers in the order they are added here. On one mouse
            // press, the idle behavior therefore runs before the double-click behavior and can
            // switch the mode that the latter checks during the same event.
            behaviors.Add(new MasterHeaderViewIdleBehavior());
            behaviors.Add(new MasterHeaderViewIsDoubleClickBottomEdgeBehavior());
            behaviors.Add(new MasterHeaderViewTrackHeightChangeBehavior());
            xEffectButton.PushToggleButtonMouseDownDelegate += OnPushToggleButtonMouseDown;
            // Unsubscribing keeps a second Loaded, as when the view re-enters the visual tree,
            // from adding the behaviors and subscriptions twice.
            Loaded -= OnLoaded;
        }
        private void OnPushToggleButtonMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (DataContext is not TrackEditorViewModel vm)
            {
                return;
            }
            // Moves keyboard focus to the track view when the effect button is pressed.
            vm.TrackView?.Focus();
        }

        private void OnEffectButtonClick(object sender, RoutedEventArgs e)
        {
            if ((Application.Current?.MainWindow as MainWindow) is not { } mainWindow ||
                mainWindow._vm is not { } vm ||
                vm.VSMSequence is not { } sequence)
            {
                return;
            }

            // The effect window is made on first use (ShowAudioEffectWindow), so the first click
            // opens it too.
            vm.ShowAudioEffectWindow(sequence);
        }
        /// <summary>
        /// Tests whether a point in this view's coordinates lies on the bottom edge of
        /// xHeaderPanel. The idle behavior uses it to show the resize cursor and to start a drag or
        /// a reset.
        /// </summary>
        public bool CheckHeaderBottomEdge(Point pt)
        {
            return CheckPanelBottomEdge(pt, xHeaderPanel);
        }

        protected override void UpdateView(object sender, UpdateViewTypeFlag typeFlags, UpdateObserverNotifyEventArgs observer = null, object addition = null)
        {
            if (typeFlags == UpdateViewTypeFlag.Null)
            {
                return;
            }
            if (DataContext is not TrackEditorViewModel vm)
            {
                return;
            }
            // Only these three flags are acted on; any other value is ignored.
            switch (typeFlags)
            {
                case UpdateViewTypeFlag.SequenceChanged:
                    UpdateTrackHeight(vm);
                    break;
                case UpdateViewTypeFlag.MasterTrackHeightChanged:
                    UpdateTrackHeight(vm);
                    break;
                case UpdateViewTypeFlag.AudioEffectSelectorChanged:
                    // The button is synced only if the effect window already exists; before that,
                    // it keeps its current IsChecked.
                    if ((Application.Current?.MainWindow as MainWindow) is { } mainWindow &&
                        mainWindow.AudioEffectWindow is { } effectWindow &&
                        effectWindow._vm is { } effectVM &&
                        mainWindow._vm is { } mainVM &&
                        mainVM.VSMSequence is { } sequence)
                    {
                        xEffectButton.IsChecked = effectVM.EqualsCurrentSelector(sequence);
                    }
                    break;
            }
        }

        private void UpdateTrackHeight(TrackEditorViewModel vm)
        {
            // No sequence or a folded track gives 0; otherwise the stored height is used, e.g.
            // unfolded with HeightMasterVolumeTrack 60 gives 60.
            TrackHeight = vm.VSMSequence == null ? 0 :
                vm.VSMSequence.IsMasterVolumeTrackFolded ? 0 : vm.VSMSequence.HeightMasterVolumeTrack;
        }
    }
}
