using System.Linq;
using Ralleria.VOCALOID;
using Xunit;

namespace RalleriaVOCALOID.Tests
{
    public class ShellTests
    {
        [Fact]
        public void QuantizeItemNameAndDenominatorComeFromTheAttributes()
        {
            Assert.Equal("1/8T", QuantizeTypeEnum.Eighth_Triplet.GetItemName());
            Assert.Equal(12.0, QuantizeTypeEnum.Eighth_Triplet.GetDenom());
            Assert.Equal("OFF", QuantizeTypeEnum.Off.GetItemName());
            Assert.Equal(double.MaxValue, EnumExtension.GetDenom(QuantizeTypeEnum.Off));
            // An enum without the attributes falls back to its name and a whole denominator.
            Assert.Equal("MediaBrowser", RightZoneTypeEnum.MediaBrowser.GetItemName());
            Assert.Equal(1.0, RightZoneTypeEnum.MediaBrowser.GetDenom());

            // The quantize commands find a triplet by "plain denominator * 3 == triplet * 2".
            var values = System.Enum.GetValues<QuantizeTypeEnum>();
            // This range depends on declaration order keeping the plain values between Half and
            // SixtyFourth.
            var plain = values.Where(q => q >= QuantizeTypeEnum.Half && q <= QuantizeTypeEnum.SixtyFourth);
            var triplets = values.Where(q => q.ToString().EndsWith("_Triplet")).ToList();
            foreach (var q in plain)
            {
                // Exactly one triplet must match each plain value, so a duplicate or missing
                // triplet fails here; a triplet of denominator 12 pairs with a plain 8, as 8 * 3
                // == 12 * 2.
                var triplet = Assert.Single(triplets, t => q.GetDenom() * 3 == t.GetDenom() * 2);
                Assert.Equal(q.GetItemName() + "T", triplet.GetItemName());
            }
        }

        [Fact]
        public void BackupFileKeepsItsTwoPartExtension()
        {
            Assert.Equal(".vpr.bak", Document.GetSpecificExtension("projects/song.vpr.bak"));
            // The extension is matched regardless of case but returned in the path's own case.
            Assert.Equal(".VPR.BAK", Document.GetSpecificExtension("projects/SONG.VPR.BAK"));
            Assert.Equal("song", Document.GetFileNameWithoutExtension("projects/song.vpr.bak"));
            // Other files lose only their last extension.
            Assert.Equal(".vpr", Document.GetSpecificExtension("projects/song.v2.vpr"));
            Assert.Equal("song.v2", Document.GetFileNameWithoutExtension("projects/song.v2.vpr"));
            Assert.Equal(".bak", Document.GetSpecificExtension("projects/song.bak"));
            Assert.Equal("projects", Document.GetDirectoryName("projects/song.vpr"));
            // An empty path gives an empty string, not null.
            Assert.Equal(string.Empty, Document.GetDirectoryName(string.Empty));
        }
    }
}
