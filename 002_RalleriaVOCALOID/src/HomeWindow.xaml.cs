/*
 * Lets the user choose how to begin: start a new project, pick a file in an open dialog, or pick a
 * recent document, while a paged news list loads alongside. Each choice sets DocumentPath, which
 * is empty for a new project. It then ends the window by setting DialogResult if the window was
 * shown modally, or by calling Close otherwise. News pages come from newsPresenter and go into vm,
 * the window's DataContext, and the page buttons are put into a waiting state around each fetch.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using Microsoft.Win32;
using Ralleria.VOCALOID.Design;
using Ralleria.VOCALOID.Properties;
using Ralleria.VOCALOID.VCSLib;

namespace Ralleria.VOCALOID
{
    public partial class HomeWindow : FlatTitleWindow
    {
        /// <summary>
        /// Read by the caller after the window ends: empty means a new project, otherwise it holds
        /// the full path that was picked.
        /// </summary>
        public string DocumentPath { get; set; } = string.Empty;
        public ObservableCollection<Tuple<string, string>> RecentFilePaths { get; private set; }
            = new ObservableCollection<Tuple<string, string>>();

        private readonly NewsPresenter newsPresenter;
        private readonly NewsWindowViewModel vm;

        public HomeWindow()
        {
            this.InitializeComponent();

            this.Icon = Assets.Icon;

            this.newsPresenter = new NewsPresenter();

            this.vm = new NewsWindowViewModel();
            this.DataContext = vm;

            // Only an exact match between the current culture name and the Japanese item name
            // gives Japanese news; every other culture gets English.
            App.CultureKindEnum cultureLanguage =
                System.Globalization.CultureInfo.CurrentCulture.Name == App.CultureKindEnum.Japanese.GetItemName()
                ? App.CultureKindEnum.Japanese
                : App.CultureKindEnum.Other;
            this.newsPresenter.Lang = cultureLanguage == App.CultureKindEnum.Japanese ? VCSLang.JP : VCSLang.EN;

            if (UserSettings.Instance.RecentDocuments != null)
            {
                foreach (string path in UserSettings.Instance.RecentDocuments)
                {
                    if (File.Exists(path))
                        this.RecentFilePaths.Add(Tuple.Create(Path.GetFileName(path), path));
                }

                // Trimming removes entries from the end, so the first entries in settings order
                // are kept; e.g. 12 existing files with a limit of 10 lose the last two.
                while (RecentFilePaths.Count > Design.Sequence.maxRecentFiles)
                    this.RecentFilePaths.RemoveAt(this.RecentFilePaths.Count - 1);
            }
        }

        private async void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            this.vm.NewsDetails = await this.newsPresenter.SetPage(1);

            this.vm.LayoutPageButtons(this.newsPresenter);
        }

        private void OnNewProjectButtonClick(object sender, RoutedEventArgs e)
        {
            this.DocumentPath = string.Empty;

            // WPF allows DialogResult only on a window opened with ShowDialog and throws
            // otherwise, so a non-modal window is closed directly.
            if (ComponentDispatcher.IsThreadModal)
                this.DialogResult = true;
            else
                Close();
        }

        private void OnOpenProjectButtonClick(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog
            {
                Filter = Properties.Resources.FileDlg_Openable_Filter,
                FilterIndex = 4,
            };

            string lastAccessDir = UserSettings.Instance.LastAccessDir;
            dialog.InitialDirectory = Directory.Exists(lastAccessDir)
                ? lastAccessDir : Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

            // A cancelled dialog leaves DocumentPath empty, and the File.Exists check below then
            // keeps the window open.
            this.DocumentPath = dialog.ShowDialog() == true ? dialog.FileName : string.Empty;

            if (File.Exists(this.DocumentPath))
            {
                if (ComponentDispatcher.IsThreadModal)
                    this.DialogResult = true;
                else
                    Close();
            }
        }

        private void OnRecentOpenListBoxMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Clearing the selection on mouse down lets a click on the already selected entry
            // still change the selection; the change caused by this clearing arrives with
            // SelectedIndex -1 and is ignored below.
            this.RecentOpenListBox.SelectedIndex = -1;
        }

        private void OnRecentOpenedFileSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.RecentOpenListBox.SelectedItem is Tuple<string, string> selectedItem)
                this.DocumentPath = selectedItem.Item2;
            else
                this.DocumentPath = string.Empty;

            if (this.RecentOpenListBox.SelectedIndex != -1 && File.Exists(this.DocumentPath))
            {
                if (ComponentDispatcher.IsThreadModal)
                    this.DialogResult = true;
                else
                    Close();
            }
        }

        private async void OnPageButtonClick(object sender, RoutedEventArgs e)
        {
            if ((sender as Button)?.DataContext is not NewsPageButtonViewModel button) return;

            // PageIndex -2 means previous and -1 means next, relative to CurrentPage; any other
            // value is an absolute page, e.g. CurrentPage 3 with -2 requests page 2.
            int selectedIndex = button.PageIndex switch
            {
                -2 => this.newsPresenter.CurrentPage - 1,
                -1 => this.newsPresenter.CurrentPage + 1,
                _ => button.PageIndex
            };

            this.vm.WaitPageButtons(this.newsPresenter, true);
            List<NewsDetailViewModel>? newsDetails = await this.newsPresenter.PageChangeAction(selectedIndex);
            // A null result leaves CurrentPage and the shown news unchanged, and the buttons are
            // still released below.
            if (newsDetails != null)
            {
                this.newsPresenter.CurrentPage = selectedIndex;
                this.vm.NewsDetails = newsDetails;
                if (0 < newsDetails.Count)
                    this.NewsListBox.ScrollIntoView(newsDetails[0]);

                this.vm.LayoutPageButtons(this.newsPresenter);
            }
            this.vm.WaitPageButtons(this.newsPresenter, false);
        }

        private void OnNewsItemMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton != MouseButton.Left) return;

            string? articleUrl = ((sender as ListBoxItem)?.Content as NewsDetailViewModel)?.Detail?.ArticleUrl;
            if (!string.IsNullOrEmpty(articleUrl))
            {
                try
                {
                    // UseShellExecute passes the URL to the shell so the default browser opens it;
                    // a failure is only logged.
                    Process.Start(new ProcessStartInfo(articleUrl) { UseShellExecute = true });
                }
                catch (Exception)
                {
                    Logger.Print("Failed to open browser to examine news(" + articleUrl + ").");
                }
            }
        }

        private void OnNewsItemMouseEnter(object sender, MouseEventArgs e)
        {
            string? articleUrl = ((sender as ListBoxItem)?.Content as NewsDetailViewModel)?.Detail?.ArticleUrl;
            if (!string.IsNullOrEmpty(articleUrl))
                this.Cursor = Cursors.Hand;
        }

        private void OnNewsItemMouseLeave(object sender, MouseEventArgs e)
        {
            this.Cursor = null;
        }

        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Closing without setting DialogResult makes a modal ShowDialog return false.
            if (e.Key == Key.Escape) Close();
        }

        private void OnPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            base.OnPreviewMouseRightButtonDown(e);
            // Marking the tunneling event handled stops the right-button press from reaching any
            // element in the window.
            e.Handled = true;
        }
    }
}
