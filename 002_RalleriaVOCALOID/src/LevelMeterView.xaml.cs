/*
 * Turns each LevelMeterInfo snapshot into bar heights for a left and a right channel meter, with
 * peak indicators for over-level. The LevelMeterValue change callback converts each channel's
 * peak-hold value with AudioPlayer.DBtoLevel. It then scales a green bar, capped at the -6 dB
 * level, and a yellow bar, capped at 1, to the space left after the peak indicator. Clicking the
 * reset target clears the over-level flag for the given track's mixer input, or for the mixer
 * output when no Track is set.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// LevelMeterView.xaml の相互作用ロジック
    /// </summary>
    public partial class LevelMeterView : UserControl
    {
        public static readonly DependencyProperty LevelMeterValueProperty = DependencyProperty.Register(
                                                                            "LevelMeterValue",
                                                                            typeof(LevelMeterInfo),
                                                                            typeof(LevelMeterView),
                                                                            new PropertyMetadata(
                                                                                default(LevelMeterInfo),
                                                                                (d, e) =>
                                                                                {
                                                                                    var view = d as LevelMeterView;
                                                                                    view?.LevelMeterValuePropertyChanged(e);
                                                                                }
                                                                            )
                                                                        );

        public LevelMeterInfo LevelMeterValue
        {
            get { return (LevelMeterInfo)GetValue(LevelMeterValueProperty); }
            set { SetValue(LevelMeterValueProperty, value); }
        }

        public WIVSMTrack? Track { get; set; }

        /// <summary>
        /// Level for -6 dB, used as the green bar's ceiling.
        /// </summary>
        private readonly double thresholdValue = AudioPlayer.DBtoLevel(-6.0f);

        public LevelMeterView()
        {
            InitializeComponent();
        }

        private void LevelMeterValuePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            LevelMeterInfo levelMeter = (LevelMeterInfo)e.NewValue;

            // Until layout has given the grids a height there is nothing to scale, so the snapshot
            // is skipped. Peak indicators are not updated either.
            if (xGridL.ActualHeight <= 0.0 || xGridR.ActualHeight <= 0.0)
                return;

            xPeakL.Visibility = (levelMeter.ChL.IsLevelOver) ? Visibility.Visible : Visibility.Hidden;
            xPeakR.Visibility = (levelMeter.ChR.IsLevelOver) ? Visibility.Visible : Visibility.Hidden;

            float GL = AudioPlayer.DBtoLevel(levelMeter.ChL.PeakHold);
            // The usable height is the grid height minus the peak indicator and one pixel. Green
            // takes the smaller of the level and the -6 dB threshold, yellow the smaller of the
            // level and 1. For a 101-pixel grid and a 10-pixel indicator, a level of 2.0 gives a
            // yellow bar of 90 × 1 = 90.
            xGreenBarL.Height = Math.Max(0.0, (xGridL.ActualHeight - xPeakL.ActualHeight - 1.0) * Math.Min(thresholdValue, GL));
            xYellowBarL.Height = Math.Max(0.0, (xGridL.ActualHeight - xPeakL.ActualHeight - 1.0)*Math.Min(1.0f, GL));
            
            // The right channel converts its own peak-hold value in the same way.
            float GR = AudioPlayer.DBtoLevel(levelMeter.ChR.PeakHold);
            xGreenBarR.Height = Math.Max(0.0, (xGridR.ActualHeight - xPeakR.ActualHeight - 1.0) * Math.Min(thresholdValue, GR));
            xYellowBarR.Height = Math.Max(0.0, (xGridL.ActualHeight - xPeakL.ActualHeight - 1.0) * Math.Min(1.0f, GR));
        }

        /// <summary>
        /// Marks the click handled so it does not travel further up the element tree.
        /// </summary>
        private void OnResetMixerLevelOver(object sender, MouseButtonEventArgs e)
        {
            if (Track == null)
                AudioPlayer.ResetMixerOutputLevelOver();
            else
                AudioPlayer.ResetMixerInputLevelOver(Track);

            e.Handled = true;
        }
    }
}
