/*
 * Shows the application version, offers to open the update download page or close, and lets the
 * user turn off the update check at launch. The caller sets AppVersionCheckOnLaunching; the Loaded
 * handler copies it inverted into the checkbox, and the checkbox handlers write the choice back.
 */
using System.Diagnostics;
using System.Windows;


namespace Ralleria.VOCALOID.VSGKit;

public partial class VSGAppVersionDlg : ModalDialogBase
{
    private const string appUpdateURL_JP = "https://www.voice-editor-updates.example/support/download";
    private const string appUpdateURL_EN = "https://www.voice-editor-updates.example/en/support/download";

    private readonly VCSLib.VCSLang lang;

    public VCSLib.VCSAppVersion? AppVersion { get; init; }
    public bool AppVersionCheckOnLaunching { get; set; }

    public VSGAppVersionDlg(VCSLib.VCSLang lang, VCSLib.VCSAppVersion? appVersion)
    {
        this.lang = lang;
        this.AppVersion = appVersion;

        InitializeComponent();
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        // With a null AppVersion the label shows only the prefix.
        versionLabel.Content = "Ver. " + AppVersion?.DisplayDescription();

        // The checkbox means skip, so its state is the inverse of the launch-check setting.
        skipUpdateCheckBox.IsChecked = !AppVersionCheckOnLaunching;
    }

    private static string AppUpdateURL(VCSLib.VCSLang lang)
    {
        // Japanese has its own download page; every other language gets the English one.
        return lang switch
        {
            VCSLib.VCSLang.JP => appUpdateURL_JP,
            _ => appUpdateURL_EN,
        };
    }

    private void UpdateNowButton_Click(object sender, RoutedEventArgs e)
    {
        // UseShellExecute makes the URL open in the default browser rather than being started as
        // an executable.
        Process.Start(new ProcessStartInfo(AppUpdateURL(lang))
        {
            UseShellExecute = true,
        });

        Close();
    }

    private void DonotUpdateButton_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }

    /// <summary>
    /// Shares its logic with the unchecked handler; an indeterminate (null) state leaves the
    /// setting unchanged.
    /// </summary>
    private void SkipUpdateCheckBox_Checked(object sender, RoutedEventArgs e)
    {
        if (sender is not System.Windows.Controls.CheckBox checkBox)
        {
            return;
        }
        var isChecked = checkBox.IsChecked;
        if (isChecked.HasValue)
        {
            AppVersionCheckOnLaunching = !isChecked.Value;
        }
    }

    private void SkipUpdateCheckBox_Unchecked(object sender, RoutedEventArgs e)
    {
        if (sender is not System.Windows.Controls.CheckBox checkBox)
        {
            return;
        }
        var isChecked = checkBox.IsChecked;
        if (isChecked.HasValue)
        {
            AppVersionCheckOnLaunching = !isChecked.Value;
        }
    }
}
