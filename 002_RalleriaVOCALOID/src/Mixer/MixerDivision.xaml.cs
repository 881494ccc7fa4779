/*
 * Code-behind for a XAML user control; its constructor only loads the markup.
 */
using System.Windows.Controls;

namespace Ralleria.VOCALOID.Mixer;

public partial class MixerDivision : UserControl
{
    public MixerDivision()
    {
        InitializeComponent();
    }
}
