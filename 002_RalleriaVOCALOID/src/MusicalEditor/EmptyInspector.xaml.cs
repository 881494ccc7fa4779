/*
 * Code-behind for a user control with no logic of its own; its constructor only loads the XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Ralleria.VOCALOID.MusicalEditor
{
    /// <summary>
    /// Interaction logic for EmptyInspector.xaml
    /// </summary>
    public partial class EmptyInspector : UserControl
    {
        public EmptyInspector()
        {
            InitializeComponent();
        }
    }
}
