/*
 * Fetches news articles a page at a time through the shared server API and caches each
 * successfully fetched page by its index, so asking again for the same page makes no network call.
 * Every request carries the current page size, language and Drps list. Changing CountPerPage
 * empties the cache, because stored pages were cut at the old size. The server's total is capped
 * at 99 pages' worth and drives PageCount. Any failed or incomplete response yields an empty
 * result with a total of zero.
 */
using System;
using Ralleria.VOCALOID.VCSLib;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Collections.ObjectModel;

namespace Ralleria.VOCALOID.VCSLib
{
    public class VCSNewsService
    {
        private int totalEntries;
        public int TotalEntries
        {
            get
            {
                return totalEntries;
            }
            set
            {
                // Caps the total at 99 pages of the current size. With 10 per page, a server total
                // of 1500 is stored as 990, so PageCount reports 99.
                totalEntries = Math.Min(value, pagesUpperBound * countPerPage);
            }
        }
        private int countPerPage = 10;
        public int CountPerPage
        { 
            get 
            {
                return countPerPage;
            }
            set 
            {
                countPerPage = value;
                // Cached pages were split at the old size, so page N would no longer match what
                // the server returns for the new size.
                ClearCache();
            }
        }
        private const int pagesUpperBound = 99;

        public int PageCount
        {
            get
            {
                if (countPerPage == 0)
                {
                    return 0;
                }
                // Rounds up so a partly filled last page still counts. For example, 25 entries at
                // 10 per page gives 2.5, which becomes 3 pages. The zero check above avoids
                // dividing by zero.
                return (int)Math.Ceiling((float)totalEntries / (float)countPerPage);
            }
        }

        public VCSLang Lang { get; set; }
        public Collection<string> Drps { get; set; }

        /// <summary>
        /// Cache of fetched pages keyed by page index; it is filled only by GetArticles and emptied
        /// by ClearCache.
        /// </summary>
        private readonly Dictionary<int, Collection<VCSNewsDetail>> articlesByPage;

        public VCSNewsService()
        {
            articlesByPage = new Dictionary<int, Collection<VCSNewsDetail>>();
            Lang = VCSLang.JP;
            Drps = new Collection<string>();
        }

        public void ClearCache()
        {
            articlesByPage.Clear();
        }

        public async Task<ArticlesResult> GetArticles(int pageIndex)
        {
            // A cache hit reports the current TotalEntries, which may have been updated by a later
            // fetch of another page.
            if (articlesByPage.ContainsKey(pageIndex))
            {
                return new ArticlesResult(this.TotalEntries, articlesByPage[pageIndex]);
            }
            else
            {
                var param = new VCSNewsParam
                {
                    Num = countPerPage,
                    Page = pageIndex,
                    Lang = Lang == VCSLang.EN ? "en" : "jp"
                };
                param.Drps = Drps;
                VCSNewsResponse r = await VCSServerAPI.Shared().SendNewsRequest(param).ConfigureAwait(true);
                // A page counts as fetched only when the response, its status block and the total
                // are all present and successful; anything else falls through to the empty result
                // at the end.
                if ((null != r) && r.IsSuccess)
                {
                    VCSServerStatusResponse statusResponse = r.StatusResponse;
                    if (statusResponse != null && statusResponse.IsSuccess)
                    {
                        if (r.TotalEntries.HasValue)
                        {
                            this.TotalEntries = r.TotalEntries.Value;
                            // The page is cached only on this path, so failed fetches are retried
                            // on the next call.
                            this.articlesByPage[pageIndex] = r.News;
                            return new ArticlesResult(this.TotalEntries, r.News);
                        }
                    }
                }
            }
            return new ArticlesResult(0, new Collection<VCSNewsDetail>());
        }

        /// <summary>
        /// Copies the collection into a new array, so later changes to a cached collection do not
        /// add or remove elements here; the elements themselves are shared. A null collection
        /// becomes an empty array.
        /// </summary>
        public struct ArticlesResult
        {
            public int TotalEntries { get; set; }
            public VCSNewsDetail[] Articles { get; set; }
            public ArticlesResult(int totalEntries, Collection<VCSNewsDetail> articles)
            {
                TotalEntries = totalEntries;
                if (articles != null)
                {
                    Articles = new VCSNewsDetail[articles.Count];
                    articles.CopyTo(Articles, 0);
                }
                else
                {
                    Articles = new VCSNewsDetail[0];
                }
            }
        }
    }
}
