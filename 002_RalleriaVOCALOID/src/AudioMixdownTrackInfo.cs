/*
 * Describes one track row in a mixdown list: holds a track with its zero-based index, derives a
 * one-based number and a name, and picks an icon width by track type.
 */
using System.Globalization;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID
{
    public class AudioMixdownTrackInfo : AudioMixdownInfoBase
    {
        public WIVSMTrack Track { get; private set; }

        public int TrackIndex { get; init; }

        public string TrackName
        {
            get
            {
                // A null track yields an empty name instead of throwing.
                if (this.Track == null) return string.Empty;
                return this.Track.Name;
            }
        }

        public double AiIconWidth { get; }
        public double VocaloidIconWidth { get; }
        public double AudioIconWidth { get; }

        /// <summary>
        /// Index 0 displays as "1"; the invariant culture keeps the digits independent of the
        /// user's locale.
        /// </summary>
        public string TrackNumber => (this.TrackIndex + 1).ToString(CultureInfo.InvariantCulture);

        public bool IsSelected { get; set; } = true;

        public string FullPath { get; set; } = string.Empty;

        public AudioMixdownTrackInfo(WIVSMTrack track, int trackIndex)
        {
            this.Track = track;
            this.TrackIndex = trackIndex;
            if (track == null) return;

            // Only the width for the matching type becomes 19; the other two stay 0, as all three
            // do for any other type or a null track.
            switch (track.Type)
            {
                case VSMTrackType.Audio:
                    AudioIconWidth = 19;
                    break;
                case VSMTrackType.Midi:
                    VocaloidIconWidth = 19;
                    break;
                case VSMTrackType.MidiAi:
                    AiIconWidth = 19;
                    break;
            }
        }
    }
}
