using System.Globalization;
using Ralleria.VOCALOID.VCSLib;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// One news item of the list: shown as its date and title; the article address opens on
    /// click.
    /// </summary>
    public class NewsDetailViewModel
    {
        public VCSNewsDetail Detail { get; }

        public string Title => Detail?.Title ?? string.Empty;

        public string DateText => Detail?.Date.ToString("d", CultureInfo.CurrentCulture) ?? string.Empty;

        public string Body => Detail?.Body ?? string.Empty;

        public NewsDetailViewModel(VCSNewsDetail detail)
        {
            Detail = detail;
        }

        public override string ToString()
        {
            return DateText + "  " + Title;
        }
    }
}
