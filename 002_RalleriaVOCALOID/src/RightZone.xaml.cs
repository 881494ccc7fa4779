/*
 * Code-behind for the RightZone user control; its only work is loading the control's XAML layout
 * when an instance is created.
 */
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Ralleria.VOCALOID;
using Ralleria.VOCALOID.Media;
using Ralleria.VOCALOID.MusicalEditor;
using Ralleria.VOCALOID.Properties;
using Ralleria.VOCALOID.VSM;
using Ralleria.VOCALOID.WaveEditor;

namespace Ralleria.VOCALOID
{
    public partial class RightZone : UserControl
    {
        public RightZone()
        {
            // InitializeComponent is generated from the XAML and has to run before any named child
            // elements are used.
            InitializeComponent();
        }
    }
}
