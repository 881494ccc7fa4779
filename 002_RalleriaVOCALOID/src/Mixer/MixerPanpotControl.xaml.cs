/*
 * A pan control that pairs a slider with a text box limited by a pattern and a maximum length.
 * When the box loses focus, its text either moves the slider or is rewritten from the current
 * value.
 */
using System.Windows;
using System.Windows.Controls;
using System.Text.RegularExpressions;

using Ralleria.VOCALOID.Design;

namespace Ralleria.VOCALOID.Mixer;

/// <summary>
/// MixerPanpotControl.xaml の相互作用ロジック
/// </summary>
public partial class MixerPanpotControl : BaseSliderTextBoxControl
{
    public MixerPanpotControl()
    {
        InitializeComponent();
        Initialize(PART_Slider, xTextBox, LostFocusTextBox);

        xTextBox.Regex = new Regex(Design.Sequence.panTextRegexPattern);
        xTextBox.MaxLength = Design.Sequence.maxPanpotTextLength;
    }


    protected override FrameworkElement? FindActualTrackObject()
    {
        var children = PART_Slider.FindChildren<Border>(true);
        return children is null ? null : System.Linq.Enumerable.FirstOrDefault(children);
    }


    private void LostFocusTextBox(object? sender, TextBoxLostFocusEventArgs? e)
    {
        if (e == null)
        {
            return;
        }

        // Text that parses but equals the slider value also falls into the else branch, so the box
        // is reformatted from Value. Escape always discards the edit.
        if (!e.ByEscapeKey &&
            MixerViewModel.ConvertTextToPanpotValue(xTextBox.Text, out var outint) && PART_Slider.Value != outint)
        {
            PART_Slider.Value = outint;
        }
        else
        {
            xTextBox.Text = MixerViewModel.ConvertValueToPanpotText((int)Value);
        }
    }
}
