/*
 * Shows a level bar and an over indicator from the VEPerformanceMeterValue bound to
 * LevelMeterValue. Each change resizes xValue and toggles xOver, and a mouse handler resets the
 * level-over state through AudioPlayer.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ralleria.VOCALOID.VAE;

namespace Ralleria.VOCALOID
{
    public partial class PerformanceMeterView : UserControl
    {
        public static readonly DependencyProperty LevelMeterValueProperty =
            DependencyProperty.Register("LevelMeterValue", typeof(VEPerformanceMeterValue), typeof(PerformanceMeterView),
                new PropertyMetadata(default(VEPerformanceMeterValue), (d, e) => (d as PerformanceMeterView)?.LevelMeterValuePropertyChanged(e)));

        public VEPerformanceMeterValue LevelMeterValue
        {
            get { return (VEPerformanceMeterValue)GetValue(LevelMeterValueProperty); }
            set { SetValue(LevelMeterValueProperty, value); }
        }

        public PerformanceMeterView()
        {
            InitializeComponent();
        }

        private void LevelMeterValuePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            var value = (VEPerformanceMeterValue)e.NewValue;
            // PeakHold is scaled by 0.01, so 100 fills the bar. With xGrid.Width 102 and PeakHold
            // 50, xValue becomes (102 - 2) * 0.5 = 50; negative results clamp to 0.
            var peakLevel = value.PeakHold*0.01f;
            xValue.Width = System.Math.Max(0, (xGrid.Width-2) * peakLevel);
            xOver.Visibility = value.IsLevelOver ? Visibility.Visible : Visibility.Hidden;
        }

        private void OnResetPerformanceLevelOver(object sender, MouseButtonEventArgs e)
        {
            AudioPlayer.ResetPerformanceLevelOver();
            e.Handled = true;
        }
    }
}
