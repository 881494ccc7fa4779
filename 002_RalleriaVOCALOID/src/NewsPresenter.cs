using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ralleria.VOCALOID.VCSLib;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// Pages through the news of the editor's product for the home and news windows. Pages are
    /// numbered from 1; a page that can't be had leaves the current page as it is.
    /// </summary>
    public class NewsPresenter
    {
        /// <summary>
        /// The most page buttons shown at once, around the current page.
        /// </summary>
        private const int visiblePageCount = 5;

        private readonly VCSNewsService newsService = new VCSNewsService();

        public NewsPresenter()
        {
            newsService.Drps.Add(WebConfig.NewsConst.DRP);
        }

        public VCSLang Lang
        {
            get => newsService.Lang;
            set
            {
                if (newsService.Lang != value)
                {
                    newsService.Lang = value;
                    newsService.ClearCache();
                }
            }
        }

        public int CurrentPage { get; set; } = 1;

        public int PageCount => newsService.PageCount;

        /// <summary>
        /// Up to five page numbers around the current page, kept inside 1..PageCount; empty when
        /// there is no news.
        /// </summary>
        public IEnumerable<int> VisibleRange
        {
            get
            {
                int pageCount = PageCount;
                if (pageCount <= 0)
                {
                    return Enumerable.Empty<int>();
                }
                int first = Math.Max(1, Math.Min(CurrentPage - visiblePageCount / 2, pageCount - visiblePageCount + 1));
                int last = Math.Min(pageCount, first + visiblePageCount - 1);
                return Enumerable.Range(first, last - first + 1);
            }
        }

        public bool PrevButtonEnabled()
        {
            return CurrentPage > 1 && PageCount > 0;
        }

        public bool NextButtonEnabled()
        {
            return CurrentPage < PageCount;
        }

        /// <summary>
        /// Loads the page and makes it the current one; a failed load gives an empty list.
        /// </summary>
        public async Task<List<NewsDetailViewModel>> SetPage(int pageIndex)
        {
            CurrentPage = pageIndex;
            var result = await newsService.GetArticles(pageIndex).ConfigureAwait(true);
            return result.Articles.Select(article => new NewsDetailViewModel(article)).ToList();
        }

        /// <summary>
        /// Null for a page outside the known pages or one that can't be loaded; the caller then
        /// keeps the current page.
        /// </summary>
        public async Task<List<NewsDetailViewModel>?> PageChangeAction(int pageIndex)
        {
            if (pageIndex < 1 || pageIndex > PageCount)
            {
                return null;
            }
            var result = await newsService.GetArticles(pageIndex).ConfigureAwait(true);
            if (result.TotalEntries == 0)
            {
                return null;
            }
            return result.Articles.Select(article => new NewsDetailViewModel(article)).ToList();
        }
    }
}
