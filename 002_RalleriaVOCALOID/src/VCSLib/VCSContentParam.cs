/*
 * Holds optional filters for a content query and renders them either as a URL query string or as
 * one line per field. Unset nullable values are left out of both forms. Tags and Drps each expand
 * into repeated array-style keys.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Ralleria.VOCALOID.VCSLib
{
    public class VCSContentParam
    {
        public int? Num { get; set; }

        public int? Page { get; set; }

        public bool? DateSort { get; set; }

        /// <summary>
        /// The private setter means Tags is never null after construction, while Drps can be
        /// reassigned to null, which is why both are checked below.
        /// </summary>
        public Collection<string> Tags { get; private set; }

        public Collection<string> Drps { get; set; }
        public DateTime? DateLator { get; set; }

        public VCSContentParam()
        {
            Tags = new Collection<string>();
            Drps = new Collection<string>();
        }

        public string QueryString
        {
            get
            {
                // Parameters are added in a fixed order: num, page, date_sort, tags, drps,
                // date_lator.
                List<string> qs = new List<string>(0);
                if (Num != null) qs.Add("num=" + Num.Value.ToString());
                if (Page != null) qs.Add("page=" + Page.Value.ToString());
                if (DateSort != null) qs.Add("date_sort=" + (DateSort.Value ? "desc" : "asc"));
                if (Tags != null)
                {
                    // Values are appended without URL encoding, so Tags {"a","b"} yields
                    // "tags[]=a&tags[]=b".
                    foreach (string tag in Tags) { qs.Add("tags[]=" + tag); }
                }
                if (Drps != null)
                {
                    foreach (string drp in Drps) { qs.Add("drps[]=" + drp); }
                }
                if (DateLator.HasValue)
                {
                    qs.Add("date_lator=" + DateLator.Value.FullRepresentation());
                }
                // For Num=10, Page=2, DateSort=true and no other values, this gives
                // "num=10&page=2&date_sort=desc". With nothing set, it gives an empty string.
                return string.Join("&", qs);
            }
        }

        public override string ToString()
        {
            string representation = string.Empty;
            if (Num.HasValue)
            {
                representation += "num:" + Num.Value.ToString() + "\n";
            }
            if (Page.HasValue)
            {
                representation += "page:" + Page.Value.ToString() + "\n";
            }
            if (DateSort.HasValue)
            {
                // This prints True or False rather than the desc or asc used in the query string.
                representation += "date_sort:" + DateSort.Value.ToString() + "\n";
            }
            if (Tags != null)
            {
                // Because Tags is never null, a "tag:" line always appears, even when it is empty.
                representation += "tag:" + string.Join(",", Tags) + "\n";
            }
            if (Drps != null)
            {
                representation += "drp:" + string.Join(",", Drps) + "\n";
            }
            if (DateLator != null)
            {
                representation += "date_lator:" + DateLator.Value.FullRepresentation() + "\n";
            }
            return representation;
        }
    }
}
