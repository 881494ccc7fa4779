/*
 * Shows the voices that can no longer be used, each beside its replacement, for the user to
 * confirm. The constructor stores the given list in a dependency property for the XAML list to
 * bind to and fills all fixed texts from resources. OK closes the dialog with a true result.
 */
using System.Collections.Generic;
using System.Windows;

namespace Ralleria.VOCALOID;

/// <summary>
/// 「利用できなくなった歌声を置換」ダイアログ.
/// </summary>
public partial class ReplaceUnavailableVoiceDlg : DialogBase
{
    /// <summary>
    /// Every dialog shares the one default list instance in this metadata until the constructor
    /// replaces it with the caller's list.
    /// </summary>
    public static readonly DependencyProperty ReplaceVoiceInfoListProperty = DependencyProperty.Register(nameof(ReplaceVoiceInfoList), typeof(List<ReplaceVoiceInfo>), typeof(ReplaceUnavailableVoiceDlg), new PropertyMetadata(new List<ReplaceVoiceInfo>()));

    public List<ReplaceVoiceInfo> ReplaceVoiceInfoList
    {
        get => (List<ReplaceVoiceInfo>)GetValue(ReplaceVoiceInfoListProperty); private set => SetValue(ReplaceVoiceInfoListProperty, value);
    }

    public ReplaceUnavailableVoiceDlg(List<ReplaceVoiceInfo> voiceInfo)
    {
        InitializeComponent();

        Icon = Assets.Icon;

        // Stores the caller's list itself, so the bound rows show that same list.
        ReplaceVoiceInfoList = voiceInfo;

        // The texts of the notice: its title, the two message lines and the list headers.
        Title = Properties.Resources.ReplaceUnavailableVoiceDlg_Title;
        xMessageTextBlock1.Text = Properties.Resources.ReplaceUnavailableVoiceDlg_Msg1;
        xMessageTextBlock2.Text = Properties.Resources.ReplaceUnavailableVoiceDlg_Msg2;
        xVoiceNameListHeaderLeftTextBlock.Text = Properties.Resources.ReplaceUnavailableVoiceDlg_ListTitle_OriginalVoice;
        xVoiceNameListHeaderRightTextBlock.Text = Properties.Resources.ReplaceUnavailableVoiceDlg_ListTitle_NewVoice;
    }

    /// <summary>
    /// Setting DialogResult closes a dialog shown with ShowDialog and returns true to the caller.
    /// </summary>
    private void OnClickOKButton(object sender, RoutedEventArgs e) => DialogResult = true;
}
