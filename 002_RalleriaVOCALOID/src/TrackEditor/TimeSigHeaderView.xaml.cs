/*
 * Sizes the time-signature track header from the sequence state. Setup waits for Loaded, because
 * the data context must already be a TrackEditorViewModel. It then subscribes to the view model's
 * update notifications and attaches the idle keyboard behavior. Later SequenceChanged or
 * TimeSigTrackHeightChanged notifications recompute the TrackHeight dependency property. The
 * height is 0 when there is no sequence or the track is folded, and 20 otherwise.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input.Manipulations;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor
{
    /// <summary>
    /// TimeSigHeaderView.xaml の相互作用ロジック
    /// </summary>
    public partial class TimeSigHeaderView : HeaderViewBase
    {
        public TimeSigHeaderView()
        {
            InitializeComponent();
            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // If the data context is not the view model yet, the handler stays attached, so the
            // setup is tried again on a later Loaded.
            if (DataContext is not TrackEditorViewModel vm) return;
            vm.UpdateViewEvent += UpdateView;
            // 操作のビヘイビアを付ける (ビュー・モデルが分かってから)
            var behaviors = Microsoft.Xaml.Behaviors.Interaction.GetBehaviors(this);
            behaviors.Add(new TimeSigHeaderViewIdleBehavior());
            // Unhooking after a successful setup stops a reload from adding a second subscription
            // and a second behavior.
            Loaded -= OnLoaded;
        }

        public bool CheckHeaderBottomEdge(Point pt)
        {
            return CheckPanelBottomEdge(pt, xHeaderPanel);
        }

        private static double TimeSigTrackHeight { get { return 20.0; } }

        /// <summary>
        /// The CLR wrapper below only has a setter, so anything that reads the height must go
        /// through this dependency property.
        /// </summary>
        public static readonly DependencyProperty TrackHeightProperty = DependencyProperty.Register(nameof(TrackHeight), typeof(double), typeof(TimeSigHeaderView));

        private double TrackHeight
        {
            set { SetValue(TrackHeightProperty, value); }
        }

        protected override void UpdateView(object? sender, UpdateViewTypeFlag typeFlags, UpdateObserverNotifyEventArgs? observer = null, object? addition = null)
        {
            if (typeFlags == UpdateViewTypeFlag.Null) return;
            if (DataContext is not TrackEditorViewModel vm) return;

            // The flag is compared with == against single values, so a value that combines several
            // flags matches neither case and leaves the height unchanged.
            switch (typeFlags)
            {
                case UpdateViewTypeFlag.SequenceChanged:
                    UpdateTrackHeight(vm);
                    break;
                case UpdateViewTypeFlag.TimeSigTrackHeightChanged:
                    UpdateTrackHeight(vm);
                    break;
            }
        }

        private void UpdateTrackHeight(TrackEditorViewModel vm)
        {
            var sequence = vm.VSMSequence;
            // Example: with a sequence that is not folded this gives 20.0. Folding the track, or
            // having no sequence at all, gives 0.
            TrackHeight = sequence == null ? 0 : sequence.IsTimeSigTrackFolded ? 0 : TimeSigTrackHeight;
        }

    }
}
