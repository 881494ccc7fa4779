/*
 * A volume fader control that pairs a slider with a text box where the level is typed as a number.
 * When the box loses focus, valid text goes through Common.CalcVolume to become a slider value.
 * Otherwise the text is rebuilt from Value through Common.CalcDB.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using System.Text.RegularExpressions;

namespace Ralleria.VOCALOID.Mixer;

/// <summary>
/// MixerVolumeControl.xaml の相互作用ロジック
/// </summary>
public partial class MixerVolumeControl : BaseSliderTextBoxControl
{
    #region Dependency Properties Section

    public static readonly DependencyProperty MaximumProperty =
        System.Windows.Controls.Primitives.RangeBase.MaximumProperty.AddOwner(typeof(MixerVolumeControl));

    public static readonly DependencyProperty MinimumProperty =
        System.Windows.Controls.Primitives.RangeBase.MinimumProperty.AddOwner(typeof(MixerVolumeControl));
    #endregion


    #region CLR Properties Section

    public double Maximum
    {
        get => (double)GetValue(MaximumProperty);
        set => SetValue(MaximumProperty, value);
    }

    public double Minimum
    {
        get => (double)GetValue(MinimumProperty);
        set => SetValue(MinimumProperty, value);
    }
    #endregion


    public MixerVolumeControl()
    {
        InitializeComponent();
        Initialize(PART_Slider, xTextBox, LostFocusTextBox);

        xTextBox.Regex = new Regex(Ralleria.VOCALOID.Design.Sequence.volumeTextRegexPattern);
        xTextBox.MaxLength = Ralleria.VOCALOID.Design.Sequence.maxVolumeTextLength;
        PART_Slider.PreviewKeyDown += OnPreviewKeyDown;
    }


    protected override FrameworkElement? FindActualTrackObject()
    {
        return PART_Slider;
    }

    private void LostFocusTextBox(object? sender, TextBoxLostFocusEventArgs? e)
    {
        if (e == null)
        {
            return;
        }

        // The text is parsed with the invariant culture, so a period is always the decimal
        // separator whatever the user's locale.
        if (!e.ByEscapeKey && double.TryParse(xTextBox.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out var outd))
        {
            outd = Common.CalcVolume(outd);
            if (PART_Slider.Value != outd)
            {
                PART_Slider.Value = outd;
            }
        }
        else
        {
            var dB = Common.CalcDB(1 - Value);
            dB = Math.Round(dB, 1, MidpointRounding.AwayFromZero);
            // Rounding to one decimal can give negative zero, for example -0.04 becomes -0.0,
            // which would print as -0.0. The comparison is true for either zero, and the ternary
            // substitutes a plain 0 so the box shows 0.0.
            xTextBox.Text = (dB == -0 ? 0 : dB).ToString("F1", CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Marking Home and End as handled in the preview stage stops the slider's default jump to its
    /// Minimum or Maximum.
    /// </summary>
    private void OnPreviewKeyDown(object sender, KeyEventArgs e)
    {
        switch (e.Key)
        {
            case Key.End:
            case Key.Home:
                e.Handled = true;
                break;
        }
    }
}
