/*
 * Collects and matches the tag strings of VMM filters by category: singer group, vendor, language,
 * type and genre. Each MediaTagSet holds the strings for one TagType. UnionWith gathers a filter's
 * tags into the set, IntersectionWith narrows two sets of the same category, and Match tests a
 * filter against the set. An empty set matches everything, so the fresh sets from
 * CreateMediaTagSets rule nothing out. Language tags are kept as display strings made from the
 * filter's language numbers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xaml;
using System.Runtime;

namespace Ralleria.VOCALOID.Media
{
    public struct MediaTag
    {
        /// <summary>
        /// Enum.GetValues builds a new array on every read, so a caller may change the array
        /// without affecting later reads.
        /// </summary>
        public static TagType[] AllTagTypes
        {
            get { return (TagType[])Enum.GetValues(typeof(TagType)); }
        }

        /// <summary>
        /// Language, type and genre are grouped for list boxes; singer group and vendor for combo
        /// boxes.
        /// </summary>
        public static TagType[] ListBoxTagTypes = { TagType.kLanguage, TagType.kType, TagType.kGenre };
        public static TagType[] ComboBoxTagTypes = { TagType.kSingerGroup, TagType.kVendor };

        /// <summary>
        /// The tag that a clip with no vendor carries: the "unset" item of the vendor combo box
        /// searches for it.
        /// </summary>
        public const string TAG_UNSET_STRING = "";
    }

    /// <summary>
    /// One tag category and its strings; the constructor guarantees Items is never null.
    /// </summary>
    public class MediaTagSet
    {
        public TagType TagType { get; set; }
        public HashSet<string> Items { get; private set; }

        public MediaTagSet(TagType tagType, HashSet<string> items = null)
        {
            TagType = tagType;

            // A passed set is stored as is, not copied, so later changes to it show up in Items
            // and the other way round.
            if (items != null)
            {
                Items = items;
            }
            else
            {
                Items = new HashSet<string>();
            }
        }

        public void UnionWith(Ralleria.VOCALOID.VMM.Filter filter)
        {
            if (filter == null)
                return;

            switch (TagType)
            {
                case TagType.kSingerGroup:
                    Items.UnionWith(filter.SingerGroupEnumerator());
                    break;

                case TagType.kVendor:
                    Items.UnionWith(filter.VendorEnumerator());
                    break;

                case TagType.kLanguage:
                    // The filter gives languages as numbers, and each becomes its display string.
                    // Numbers with no string, whether null or empty, are skipped so that no blank
                    // tag is added.
                    foreach (int language in filter.LanguageEnumerator())
                    {
                        var langString = LanguageManager.GetLanguageString(language);
                        if (!string.IsNullOrEmpty(langString))
                        {
                            Items.Add(langString);
                        }
                    }
                    break;

                case TagType.kType:
                    Items.UnionWith(filter.TypeEnumerator());
                    break;

                case TagType.kGenre:
                    Items.UnionWith(filter.GenreEnumerator());
                    break;
            }
        }

        /// <summary>
        /// Returns the intersection of this tag set with the given one
        /// </summary>
        public MediaTagSet IntersectionWith(MediaTagSet tagset)
        {
            // A null set, or one of another category, gives an empty set of this category instead
            // of mixing categories.
            if (tagset == null || tagset.TagType != this.TagType)
            {
                return new MediaTagSet(this.TagType, new HashSet<string>());
            }

            // Items is copied so that this set stays unchanged; for example, {"Pop","Rock"}
            // intersected with {"Rock","Jazz"} gives {"Rock"}.
            HashSet<string> items = new HashSet<string>(this.Items.ToList<string>());

            items.IntersectWith(tagset.Items);

            return new MediaTagSet(this.TagType, items);
        }

        /// <summary>
        /// Returns whether the given filter contains any of the items (true when there are no items)
        /// </summary>
        public bool Match(Ralleria.VOCALOID.VMM.Filter filter)
        {
            // With nothing picked in this category, or with no filter, nothing is ruled out.
            if (Items.Count == 0 || filter == null)
                return true;

            // Each case returns true on the first item that equals any of the filter's tags, and
            // false once every pair has been checked. For example, Items {"Pop","Rock"} against
            // filter genres {"Rock"} gives true.
            switch (TagType)
            {
                case TagType.kSingerGroup:
                    foreach (var item in Items)
                    {
                        foreach (var tag in filter.SingerGroupEnumerator())
                        {
                            if (item == tag)
                                return true;
                        }
                    }
                    return false;

                case TagType.kVendor:
                    foreach (var item in Items)
                    {
                        foreach (var tag in filter.VendorEnumerator())
                        {
                            if (item == tag)
                                return true;
                        }
                    }
                    return false;

                case TagType.kLanguage:
                    foreach (var item in Items)
                    {
                        foreach (var tag in filter.LanguageEnumerator())
                        {
                            // The filter gives language numbers while Items holds display strings,
                            // so LanguageManager does the comparison.
                            if (LanguageManager.Compare(item, tag))
                                return true;
                        }
                    }
                    return false;

                case TagType.kType:
                    foreach (var item in Items)
                    {
                        foreach (var tag in filter.TypeEnumerator())
                        {
                            if (item == tag)
                                return true;
                        }
                    }
                    return false;

                case TagType.kGenre:
                    foreach (var item in Items)
                    {
                        foreach (var tag in filter.GenreEnumerator())
                        {
                            if (item == tag)
                                return true;
                        }
                    }
                    return false;
            }

            // A tag type outside these five cases never rules a filter out.
            return true;
        }

        /// <summary>
        /// Returns one empty set per TagType value, in the order Enum.GetValues gives them; each
        /// set matches every filter until items are added.
        /// </summary>
        public static List<MediaTagSet> CreateMediaTagSets()
        {
            List<MediaTagSet> res = new List<MediaTagSet>();

            foreach (var tagType in MediaTag.AllTagTypes)
            {
                res.Add(new MediaTagSet(tagType));
            }

            return res;
        }
    }
}
