/*
 * Derives WPF colors and brushes for a WIVSMTrack from its Color value through TrackColorTable,
 * and checks whether a track's type fits a VMMPartType. Each color method looks up the table color
 * and, for the selection states, replaces its alpha with a fixed value while keeping the RGB. Each
 * brush method wraps the matching color in a new SolidColorBrush and passes it through SafeFreeze.
 * A null track falls back to table entry 0 for colors, and to false for type matching.
 */
using System.Windows.Media;
using Ralleria.VOCALOID.VMM;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID
{
    public static class WIVSMTrackExtension
    {
        public static Color GetColor(this WIVSMTrack track)
        {
            // A null track, or a null Color, looks up table entry 0.
            return TrackColorTable.GetTrackColor(track?.Color ?? 0);
        }

        public static Brush GetBrush(this WIVSMTrack track)
        {
            // Calling the extension on a null track still reaches GetColor, which handles null
            // itself.
            return new SolidColorBrush(track.GetColor()).SafeFreeze();
        }

        public static Color GetSelectedFillColor(this WIVSMTrack track)
        {
            var color = TrackColorTable.GetTrackColor(track?.Color ?? 0);
            // Alpha 127 of 255 is about half opacity; for example, an RGB of (200, 40, 40) becomes
            // ARGB (127, 200, 40, 40).
            return Color.FromArgb(127, color.R, color.G, color.B);
        }

        public static Brush GetSelectedFillBrush(this WIVSMTrack track)
        {
            return new SolidColorBrush(track.GetSelectedFillColor()).SafeFreeze();
        }

        public static Color GetSelectedStrokeColor(this WIVSMTrack track)
        {
            var color = TrackColorTable.GetTrackColor(track?.Color ?? 0);
            // Alpha 255 is full opacity, so whatever alpha the table entry had is discarded.
            return Color.FromArgb(255, color.R, color.G, color.B);
        }

        public static Brush GetSelectedStrokeBrush(this WIVSMTrack track)
        {
            return new SolidColorBrush(track.GetSelectedStrokeColor()).SafeFreeze();
        }

        public static Color GetUnselectedFillColor(this WIVSMTrack track)
        {
            var color = TrackColorTable.GetTrackColor(track?.Color ?? 0);
            // Alpha 76 is roughly 30% opacity, fainter than the selected fill's 127.
            return Color.FromArgb(76, color.R, color.G, color.B);
        }

        public static Brush GetUnselectedFillBrush(this WIVSMTrack track)
        {
            return new SolidColorBrush(track.GetUnselectedFillColor()).SafeFreeze();
        }

        public static Color GetUnselectedStrokeColor(this WIVSMTrack track)
        {
            var color = TrackColorTable.GetTrackColor(track?.Color ?? 0);
            // Alpha 229 is about 90% opacity, slightly fainter than the selected stroke's 255.
            return Color.FromArgb(229, color.R, color.G, color.B);
        }

        public static Brush GetUnselectedStrokeBrush(this WIVSMTrack track)
        {
            return new SolidColorBrush(track.GetUnselectedStrokeColor()).SafeFreeze();
        }

        public static Color GetOverlayFillColor(this WIVSMTrack track)
        {
            // Uses the table's separate overlay lookup rather than adjusting the alpha here.
            return TrackColorTable.GetTrackOverlayColor(track?.Color ?? 0);
        }

        public static Brush GetOverlayFillBrush(this WIVSMTrack track)
        {
            return new SolidColorBrush(track.GetOverlayFillColor()).SafeFreeze();
        }

        public static bool IsEqualType(this WIVSMTrack track, VMMPartType type)
        {
            if (track == null)
            {
                return false;
            }
            // Midi and MidiAi tracks accept either MIDI part type, so parts can match across the
            // two kinds, while Audio tracks accept only Audio parts; any other track type never
            // matches.
            switch (track.Type)
            {
                case VSMTrackType.Midi:
                case VSMTrackType.MidiAi:
                    if (type == VMMPartType.Midi || type == VMMPartType.MidiAi)
                    {
                        return true;
                    }
                    return false;
                case VSMTrackType.Audio:
                    if (type == VMMPartType.Audio)
                    {
                        return true;
                    }
                    return false;
                default:
                    return false;
            }
        }
    }
}
