using Ralleria.VOCALOID.Media;
using Xunit;

namespace RalleriaVOCALOID.Tests
{
    public class MediaTests
    {
        [Fact]
        public void TagSetIntersectionKeepsSharedTagsOfTheSameKindOnly()
        {
            var selected = new MediaTagSet(TagType.kGenre, new HashSet<string> { "Pop", "Rock" });
            var offered = new MediaTagSet(TagType.kGenre, new HashSet<string> { "Rock", "Jazz" });

            var both = selected.IntersectionWith(offered);

            Assert.Equal(new[] { "Rock" }, both.Items);
            // The intersection is a new set; the receiver keeps both of its items.
            Assert.Equal(2, selected.Items.Count);
            // Sets of different tag kinds share nothing even with equal strings, and a null set
            // yields an empty result.
            Assert.Empty(selected.IntersectionWith(new MediaTagSet(TagType.kType, new HashSet<string> { "Rock" })).Items);
            Assert.Empty(selected.IntersectionWith(null).Items);
        }

        [Fact]
        public void EmptySelectionOrMissingFilterMatchesEveryClip()
        {
            // A selection with no items matches anything, even a null filter.
            Assert.True(new MediaTagSet(TagType.kVendor).Match(null));
        }

        [Fact]
        public void EveryTagKindIsFilteredByExactlyOneComboOrListBox()
        {
            // The browser builds its search from the singer and vendor combos and the language,
            // type and genre lists; each kind must come from one control only.
            foreach (var tagType in MediaTag.AllTagTypes)
            {
                Assert.NotEqual(MediaTag.ComboBoxTagTypes.Contains(tagType), MediaTag.ListBoxTagTypes.Contains(tagType));
            }
            Assert.All(MediaTagSet.CreateMediaTagSets(), set => Assert.Empty(set.Items));
            Assert.Equal(MediaTag.AllTagTypes, MediaTagSet.CreateMediaTagSets().Select(set => set.TagType));
        }
    }
}
