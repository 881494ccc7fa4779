/*
 * Holds the bindable state of a news window: a list of news-detail view models and a row of page
 * buttons. LayoutPageButtons rebuilds the whole button row from a NewsPresenter. The row is a
 * previous button tagged -2, one button per index in VisibleRange, and a next button tagged -1.
 * WaitPageButtons later changes those same button objects in place, so it only affects buttons
 * made by the most recent layout and relies on the same -2 and -1 tags.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace Ralleria.VOCALOID
{
    public class NewsWindowViewModel : INotifyPropertyChanged
    {
        List<NewsDetailViewModel> newsDetails = new List<NewsDetailViewModel>();
        List<NewsPageButtonViewModel> pageButtons = new List<NewsPageButtonViewModel>();

        public event PropertyChangedEventHandler PropertyChanged;

        void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public List<NewsDetailViewModel> NewsDetails
        {
            get
            {
                return newsDetails;
            }
            set
            {
                newsDetails = value;
                OnPropertyChanged(nameof(NewsDetails));
            }
        }

        public List<NewsPageButtonViewModel> PageButtons
        {
            get
            {
                return pageButtons;
            }
            private set
            {
                pageButtons = value;
                OnPropertyChanged(nameof(PageButtons));
            }
        }

        public NewsWindowViewModel()
        {
            // Assigning through the setters raises PropertyChanged, though no handler can be
            // attached yet inside the constructor.
            this.NewsDetails = new List<NewsDetailViewModel>();
            this.PageButtons = new List<NewsPageButtonViewModel>();
        }

        public void LayoutPageButtons(NewsPresenter newsPresenter)
        {
            if (null == newsPresenter)
                return;

            List<NewsPageButtonViewModel> newPageButtons = new List<NewsPageButtonViewModel>()
            {
                new NewsPageButtonViewModel()
                {
                    // -2 marks the previous button; WaitPageButtons switches on this value, so the
                    // two must change together.
                    PageIndex = -2,
                    IsEnabled = newsPresenter.PrevButtonEnabled(),
                    ButtonStatus = NewsPageButtonViewModel.eButtonStatus.kOther
                }
            };

            // The current page's button is disabled and marked kTarget. For example, with
            // CurrentPage 3 and range 1..5 the row is -2,1,2,3,4,5,-1 with only 3 disabled among
            // the numbered buttons.
            foreach(int pageIndex in newsPresenter.VisibleRange)
            {
                newPageButtons.Add(new NewsPageButtonViewModel()
                {
                    PageIndex = pageIndex,
                    IsEnabled = newsPresenter.CurrentPage != pageIndex,
                    ButtonStatus = ( newsPresenter.CurrentPage == pageIndex ) ?
                                        NewsPageButtonViewModel.eButtonStatus.kTarget :
                                        NewsPageButtonViewModel.eButtonStatus.kNormal
                });
            }

            newPageButtons.Add(new NewsPageButtonViewModel()
            {
                PageIndex = -1,
                IsEnabled = newsPresenter.NextButtonEnabled(),
                ButtonStatus = NewsPageButtonViewModel.eButtonStatus.kOther
            });

            // The list is replaced rather than modified, so a single PropertyChanged for
            // PageButtons tells bindings to rebuild the row.
            this.PageButtons = newPageButtons;
        }

        public void WaitPageButtons(NewsPresenter newsPresenter, bool isWaiting)
        {
            if ( null == newsPresenter )
                return;
            // The buttons are updated in place; the PageButtons list itself is not replaced, so
            // this view model raises no PropertyChanged here.
            foreach(NewsPageButtonViewModel pageButton in this.PageButtons)
            {
                pageButton.IsWaiting = isWaiting;
                if (isWaiting)
                {
                    pageButton.IsEnabled = false;
                }
                else
                {
                    // Enabled state is derived again with the same rules LayoutPageButtons uses,
                    // based on the presenter's current values.
                    switch( pageButton.PageIndex )
                    {
                        case -2:
                            pageButton.IsEnabled = newsPresenter.PrevButtonEnabled();
                            break;
                        case -1:
                            pageButton.IsEnabled = newsPresenter.NextButtonEnabled();
                            break;
                        default:
                            pageButton.IsEnabled = newsPresenter.CurrentPage != pageButton.PageIndex;
                            break;
                    }
                }
            }

        }
    }
}
