using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ralleria.VOCALOID.Properties;
using Ralleria.VOCALOID.VSGKit;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// The news of the editor, page by page; a click on an item opens its article.
    /// </summary>
    public partial class NewsWindow : FlatTitleWindow
    {
        private readonly NewsPresenter newsPresenter = new NewsPresenter();
        private readonly NewsWindowViewModel vm = new NewsWindowViewModel();

        public NewsWindow()
        {
            InitializeComponent();

            Icon = Assets.Icon;
            Title = Properties.Resources.MainMenu_Help_OpenNews_Header;
            newsPresenter.Lang = VSGMain.CurrentLang();
            DataContext = vm;
        }

        private async void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            // The first page is fetched once the window has loaded, and the page buttons are built
            // from the presenter's state.
            vm.NewsDetails = await newsPresenter.SetPage(1);
            vm.LayoutPageButtons(newsPresenter);
        }

        private async void OnPageButtonClick(object sender, RoutedEventArgs e)
        {
            if ((sender as Button)?.DataContext is not NewsPageButtonViewModel button) return;

            // PageIndex -2 and -1 are the previous and next buttons, relative to the current page.
            // Any other value is an absolute page number.
            int selectedIndex = button.PageIndex switch
            {
                -2 => newsPresenter.CurrentPage - 1,
                -1 => newsPresenter.CurrentPage + 1,
                _ => button.PageIndex
            };

            // The buttons stay in the waiting state for the fetch and are released afterwards,
            // even when the fetch returns null.
            vm.WaitPageButtons(newsPresenter, true);
            List<NewsDetailViewModel>? newsDetails = await newsPresenter.PageChangeAction(selectedIndex);
            // A null result keeps the current page and list. CurrentPage changes only after a
            // successful fetch.
            if (newsDetails != null)
            {
                newsPresenter.CurrentPage = selectedIndex;
                vm.NewsDetails = newsDetails;
                // Scrolls back to the first item of the new page, if it has any.
                if (0 < newsDetails.Count)
                    NewsListBox.ScrollIntoView(newsDetails[0]);

                vm.LayoutPageButtons(newsPresenter);
            }
            vm.WaitPageButtons(newsPresenter, false);
        }

        private void OnNewsItemMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton != MouseButton.Left) return;

            string? articleUrl = ((sender as ListBoxItem)?.Content as NewsDetailViewModel)?.Detail?.ArticleUrl;
            if (!string.IsNullOrEmpty(articleUrl))
            {
                try
                {
                    // UseShellExecute makes the URL open in the default browser. A failure is only
                    // logged.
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
                Cursor = Cursors.Hand;
        }

        private void OnNewsItemMouseLeave(object sender, MouseEventArgs e)
        {
            Cursor = null;
        }

        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape) Close();
        }
    }
}
