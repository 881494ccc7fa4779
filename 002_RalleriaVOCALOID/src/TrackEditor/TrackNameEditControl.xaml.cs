/*
 * Wraps a TrackNameTextBox and exposes a Text dependency property. The constructor gives the text
 * box a reference back to this control, so the text box can disable it when an edit is committed.
 * SetTrack passes the track being edited down to the text box.
 */
using System.Windows;
using System.Windows.Controls;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor
{
    /// <summary>
    /// TrackNameEditControl.xaml の相互作用ロジック
    /// </summary>
    public partial class TrackNameEditControl : UserControl
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text", typeof(string), typeof(TrackNameEditControl));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public TrackNameEditControl()
        {
            InitializeComponent();

            xTextBox.ParentElement = this;
        }

        /// <summary>
        /// トラックをセットします
        /// </summary>
        public void SetTrack(WIVSMTrack track)
        {
            // A null track leaves any previously set track in place.
            if (track is null || xTextBox is null)
            {
                return;
            }
            xTextBox.Track = track;
        }
    }
}
