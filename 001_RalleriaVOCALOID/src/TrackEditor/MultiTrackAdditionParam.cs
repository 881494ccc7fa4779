/*
 * Describes tracks to add in one step: name, type, count, part duration and an optional voice
 * bank. NormalizeTrackName fills an empty name with a default chosen by track type before the
 * description is used.
 */
using Ralleria.VOCALOID.VSM;
using Ralleria.VOCALOID.VDM;

namespace Ralleria.VOCALOID.TrackEditor
{
    public class MultiTrackAdditionParam
    {
        public string TrackName { get; set; } = string.Empty;
        public VSMTrackType TrackType { get; set; }
        public ulong TrackCount { get; set; } = 0;
        public ulong PartDuration { get; set; } = 0;
        public VoiceBank? VoiceBank { get; set; } = null;

        /// <summary>
        /// Returns true when TrackName is usable afterwards. For example, an empty name with
        /// TrackType Audio becomes defaultAudioTrackName and the method returns true.
        /// </summary>
        public bool NormalizeTrackName()
        {
            if (!string.IsNullOrEmpty(TrackName))
            {
                return true;
            }

            switch (TrackType)
            {
                case VSMTrackType.MidiAi:
                    this.TrackName = Design.UI.Track.defaultMidiAiTrackName;
                    break;
                case VSMTrackType.Midi:
                    this.TrackName = Design.UI.Track.defaultMidiTrackName;
                    break;
                case VSMTrackType.Audio:
                    this.TrackName = Design.UI.Track.defaultAudioTrackName;
                    break;
                // Any other track type leaves the name empty and reports false.
                default:
                    return false;
            }
            return true;
        }
    }
}
