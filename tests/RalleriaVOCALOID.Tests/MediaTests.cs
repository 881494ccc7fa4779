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
            Assert.Equal(2, selected.Items.Count);
            Assert.Empty(selected.IntersectionWith(new MediaTagSet(TagType.kType, new HashSet<string> { "Rock" })).Items);
            Assert.Empty(selected.IntersectionWith(null).Items);
        }

        [Fact]
        public void EmptySelectionOrMissingFilterMatchesEveryClip()
        {
            Assert.True(new MediaTagSet(TagType.kVendor).Match(null));
        }
    }
}
