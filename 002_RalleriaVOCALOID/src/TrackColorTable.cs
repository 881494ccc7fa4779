/*
 * Supplies a color for a track index from two 16-entry tables, a base color and an overlay color.
 * Indices are zero-based, so index 0 is the entry commented Track1. Base colors come back fully
 * opaque, and overlay colors come back with a fixed partial alpha.
 */
using System.Windows.Media;

namespace Ralleria.VOCALOID
{
    public static class TrackColorTable
    {
        private static readonly Color[] Colors =
        {
            Color.FromRgb(0, 151, 246), // Track1
            Color.FromRgb(0, 177, 70), // Track2
            Color.FromRgb(165, 23, 47), // Track3
            Color.FromRgb(255, 22,101), // Track4
            Color.FromRgb(206, 95, 141), // Track5
            Color.FromRgb(182, 33, 181), // Track6
            Color.FromRgb(50, 80,185), // Track7
            Color.FromRgb(0, 151, 136), // Track8
            Color.FromRgb(0, 91, 43), // Track9
            Color.FromRgb(157, 193, 26), // Track10
            Color.FromRgb(216, 194, 35), // Track11
            Color.FromRgb(255, 154, 0), // Track12
            Color.FromRgb(255, 90, 28), // Track13
            Color.FromRgb(133, 84, 70), // Track14
            Color.FromRgb(192, 70, 225), // Track15
            Color.FromRgb(145, 145, 145), // Track16
        };

        /// <summary>
        /// Every overlay entry has each channel at least as high as the matching base entry, so
        /// each overlay is lighter than or equal to its base.
        /// </summary>
        private static readonly Color[] OverlayColors =
        {
            Color.FromRgb(113, 215, 255), // Track1
            Color.FromRgb(0, 255, 91), // Track2
            Color.FromRgb(255, 41, 97), // Track3
            Color.FromRgb(255, 123, 177), // Track4
            Color.FromRgb(255, 171, 213), // Track5
            Color.FromRgb(246, 87, 255), // Track6
            Color.FromRgb(95, 145, 255), // Track7
            Color.FromRgb(0, 242, 207), // Track8
            Color.FromRgb(0, 150, 64), // Track9
            Color.FromRgb(230, 255, 80), // Track10
            Color.FromRgb(255, 246, 192), // Track11
            Color.FromRgb(255, 206, 148), // Track12
            Color.FromRgb(255, 148, 123), // Track13
            Color.FromRgb(224, 139, 119), // Track14
            Color.FromRgb(222, 143, 255), // Track15
            Color.FromRgb(206, 206, 206), // Track16
        };

        public static Color GetTrackColor(int index)
        {
            // Indices outside 0 to 15 return opaque black instead of throwing or wrapping, e.g.
            // index 16.
            if (index < 0 || index >= Colors.Length)
            {
                return Color.FromRgb(0, 0, 0);
            }

            return Colors[index];
        }

        public static Color GetTrackOverlayColor(int index)
        {
            // An out-of-range index gives opaque black here too, not a translucent color.
            if (index < 0 || index >= OverlayColors.Length)
            {
                return Color.FromRgb(0, 0, 0);
            }

            Color orgColor = OverlayColors[index];

            // Alpha 0x4C is 76 of 255, about 30% opacity, and it replaces the opaque alpha of the
            // table entry.
            return Color.FromArgb(0x4C, orgColor.R, orgColor.G, orgColor.B);
        }
    }
}
