using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Ralleria.VOCALOID.VCSLib
{
    /// <summary>
    /// Query of the news endpoint: page size, page number, language and the products whose news is
    /// wanted.
    /// </summary>
    public class VCSNewsParam
    {
        public int? Num { get; set; }
        public int? Page { get; set; }
        public string Lang { get; set; }
        public Collection<string> Drps { get; set; } = new Collection<string>();

        /// <summary>
        /// Same form as the content query, e.g. "num=10&amp;page=1&amp;lang=jp&amp;drps[]=000060";
        /// unset parts are left out.
        /// </summary>
        public string QueryString
        {
            get
            {
                List<string> qs = new List<string>();
                if (Num != null) qs.Add("num=" + Num.Value.ToString(System.Globalization.CultureInfo.InvariantCulture));
                if (Page != null) qs.Add("page=" + Page.Value.ToString(System.Globalization.CultureInfo.InvariantCulture));
                if (!string.IsNullOrEmpty(Lang)) qs.Add("lang=" + Lang);
                if (Drps != null)
                {
                    foreach (string drp in Drps) { qs.Add("drps[]=" + drp); }
                }
                return string.Join("&", qs);
            }
        }

        public override string ToString()
        {
            return "num:" + Num + "\n" + "page:" + Page + "\n" + "lang:" + Lang + "\n" +
                "drp:" + (Drps == null ? string.Empty : string.Join(",", Drps)) + "\n";
        }
    }
}
