/*
 * Modal dialog that shows a note count and an overlapping-note count as invariant-culture text and
 * lets the user confirm or cancel. OK is usable only when there is at least one overlapping note;
 * otherwise the alert is shown instead. The choice comes back through DialogResult.
 */
using System.Globalization;
using System.Windows;

namespace Ralleria.VOCALOID.MusicalEditor
{
    public partial class NormalizeNoteDlg : ModalDialogBase
    {
        #region event

        /// <summary>
        /// These properties are registered without metadata, but the constructor sets all four on
        /// both branches, so their defaults are never seen after construction.
        /// </summary>
        public static readonly DependencyProperty NormalizeNoteStringProperty =
            DependencyProperty.Register("NormalizeNoteString", typeof(string), typeof(NormalizeNoteDlg));
        public static readonly DependencyProperty NormalizeOverlappingNoteStringProperty =
            DependencyProperty.Register("NormalizeOverlappingNoteString", typeof(string), typeof(NormalizeNoteDlg));
        public static readonly DependencyProperty OkButtonEnabledProperty =
            DependencyProperty.Register("OkButtonEnabled", typeof(bool), typeof(NormalizeNoteDlg));
        public static readonly DependencyProperty AlertVisibilityProperty =
            DependencyProperty.Register("AlertVisibility", typeof(Visibility), typeof(NormalizeNoteDlg));

        #endregion //event

        #region property

        public string NormalizeNoteString
        {
            get => (string)GetValue(NormalizeNoteStringProperty);
            set => SetValue(NormalizeNoteStringProperty, value);
        }

        public string NormalizeOverlappingNoteString
        {
            get => (string)GetValue(NormalizeOverlappingNoteStringProperty);
            set => SetValue(NormalizeOverlappingNoteStringProperty, value);
        }

        public bool OkButtonEnabled
        {
            get => (bool)GetValue(OkButtonEnabledProperty);
            set => SetValue(OkButtonEnabledProperty, value);
        }

        public Visibility AlertVisibility
        {
            get => (Visibility)GetValue(AlertVisibilityProperty);
            set => SetValue(AlertVisibilityProperty, value);
        }

        #endregion

        #region constructor

        public NormalizeNoteDlg(int noteCount, int overlappingNoteCount)
        {
            InitializeComponent();

            // Invariant culture keeps the counts free of culture-specific digit grouping, so 1200
            // shows as 1200.
            NormalizeNoteString = noteCount.ToString(CultureInfo.InvariantCulture);
            NormalizeOverlappingNoteString = overlappingNoteCount.ToString(CultureInfo.InvariantCulture);

            // Zero overlapping notes, or a negative count, leaves nothing to act on, so OK is
            // disabled and the alert is made visible. Any positive count, such as 3, enables OK
            // and hides the alert.
            if (overlappingNoteCount > 0)
            {
                OkButtonEnabled = true;
                AlertVisibility = Visibility.Hidden;
            }
            else
            {
                OkButtonEnabled = false;
                AlertVisibility = Visibility.Visible;
            }
        }

        #endregion//constructor

        #region eventHandler

        private void OnOkButtonClick(object sender, RoutedEventArgs e)
        {
            // True tells the caller to proceed, while Cancel sets false.
            DialogResult = true;
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        #endregion //eventHander
    }
}
