/*
 * A notice dialog that lists voices which were replaced, each original voice beside its new one.
 * The constructor stores the given list in a dependency property and fills in the localized texts.
 * OK reports true as the dialog result.
 */
using System.Collections.Generic;
using System.Windows;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// VoiceChangedDlg.xaml の相互作用ロジック
    /// </summary>
    public partial class VoiceChangedDlg : DialogBase
    {
        /// <summary>
        /// The metadata default is one List instance shared by every dialog; the constructor always
        /// replaces it.
        /// </summary>
        public static readonly DependencyProperty ReplaceVoiceInfoListProperty = DependencyProperty.Register(
            "ReplaceVoiceInfoList",
            typeof(List<ReplaceVoiceInfo>),
            typeof(VoiceChangedDlg),
            new PropertyMetadata(new List<ReplaceVoiceInfo>())
        );

        public List<ReplaceVoiceInfo> ReplaceVoiceInfoList
        {
            get => (List<ReplaceVoiceInfo>)GetValue(ReplaceVoiceInfoListProperty);
            // Only the constructor sets the list.
            private set => SetValue(ReplaceVoiceInfoListProperty, value);
        }

        public VoiceChangedDlg(List<ReplaceVoiceInfo> voiceInfo)
        {
            InitializeComponent();

            base.Icon = Assets.Icon;

            ReplaceVoiceInfoList = voiceInfo;

            // The texts of the notice: its title, the two message lines and the list headers.
            Title = Properties.Resources.VoiceChangedDlg_Title;
            xMessageTextBlock1.Text = Properties.Resources.VoiceChangedDlg_Msg1;
            xMessageTextBlock2.Text = Properties.Resources.VoiceChangedDlg_Msg2;
            xVoiceNameListHeaderLeftTextBlock.Text = Properties.Resources.VoiceChangedDlg_ListTitle_OriginalVoice;
            xVoiceNameListHeaderRightTextBlock.Text = Properties.Resources.VoiceChangedDlg_ListTitle_NewVoice;
        }

        private void OnClickOKButton(object sender, RoutedEventArgs e)
        {
            base.DialogResult = true;
        }
    }
}
