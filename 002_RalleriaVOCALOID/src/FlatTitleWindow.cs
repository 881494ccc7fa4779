using System.Windows;
using System.Windows.Input;
using System.Windows.Shell;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// A window whose title bar is drawn flat by its template ("FlatTitleWindowStyle" in
    /// Styles.xaml) instead of by the system: a caption row with the title and a close button
    /// above the content.
    /// </summary>
    public class FlatTitleWindow : Window
    {
        public FlatTitleWindow()
        {
            WindowChrome.SetWindowChrome(this, new WindowChrome
            {
                CaptionHeight = SystemParameters.CaptionHeight,
                GlassFrameThickness = new Thickness(0),
                ResizeBorderThickness = SystemParameters.WindowResizeBorderThickness,
                UseAeroCaptionButtons = false,
            });
            SetResourceReference(StyleProperty, "FlatTitleWindowStyle");

            CommandBindings.Add(new CommandBinding(SystemCommands.CloseWindowCommand, (sender, e) => SystemCommands.CloseWindow(this)));
        }
    }
}
