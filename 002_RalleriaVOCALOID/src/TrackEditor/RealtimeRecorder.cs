using System.Collections.Generic;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// One note taken during realtime recording.
    /// </summary>
    public class RecNote
    {
        public VSMAbsTick AbsBeginTick { get; set; }
        public VSMRelTick DurationTick { get; set; }
        public int NoteNumber { get; set; }
    }

    /// <summary>
    /// The sequence a recording take is made against.
    /// </summary>
    public class RecContext
    {
        public WIVSMSequence Sequence { get; }

        private RecContext(WIVSMSequence sequence)
        {
            Sequence = sequence;
        }

        /// <summary>
        /// No context without a sequence.
        /// </summary>
        public static RecContext Make(WIVSMSequence sequence)
        {
            return sequence == null ? null : new RecContext(sequence);
        }
    }

    /// <summary>
    /// One take: the range it covers grows with ExpandPartBegin/ExpandPartEnd, the notes are kept
    /// in RecNotes.
    /// </summary>
    public class RecPart
    {
        private bool hasRange;

        public RecContext Context { get; }
        public VSMAbsTick AbsBeginTick { get; private set; } = VSMAbsTick.Zero;
        public VSMAbsTick AbsEndTick { get; private set; } = VSMAbsTick.Zero;
        public VSMRelTick DurationTick => AbsEndTick - AbsBeginTick;
        public List<RecNote> RecNotes { get; } = new List<RecNote>();

        public RecPart(RecContext context)
        {
            Context = context;
        }

        /// <summary>
        /// Moves the begin back to the tick when it lies before it; the first call sets both ends.
        /// </summary>
        public void ExpandPartBegin(VSMAbsTick absTick)
        {
            if (!hasRange)
            {
                AbsBeginTick = absTick;
                AbsEndTick = absTick;
                hasRange = true;
                return;
            }
            if (absTick < AbsBeginTick)
            {
                AbsBeginTick = absTick;
            }
        }

        /// <summary>
        /// Moves the end on to the tick when it lies after it; the first call sets both ends.
        /// </summary>
        public void ExpandPartEnd(VSMAbsTick absTick)
        {
            if (!hasRange)
            {
                AbsBeginTick = absTick;
                AbsEndTick = absTick;
                hasRange = true;
                return;
            }
            if (AbsEndTick < absTick)
            {
                AbsEndTick = absTick;
            }
        }
    }

    /// <summary>
    /// The recording state of one track: the take in progress and the takes already closed.
    /// </summary>
    public class RecTrack
    {
        public WIVSMMidiTrack Track { get; }
        public RecPart RecPart { get; set; }
        public List<RecPart> RecParts { get; } = new List<RecPart>();

        public RecTrack(WIVSMMidiTrack track, RecPart recPart)
        {
            Track = track;
            RecPart = recPart;
        }
    }

    /// <summary>
    /// Keeps the recording state of each track taking part in a realtime recording.
    /// </summary>
    public class RealtimeRecorder
    {
        public Dictionary<WIVSMMidiTrack, RecTrack> TrackPairs { get; } = new Dictionary<WIVSMMidiTrack, RecTrack>();

        /// <summary>
        /// The notes held down: note number, and the tick of its note-on.
        /// </summary>
        private readonly Dictionary<int, VSMAbsTick> heldNotes = new Dictionary<int, VSMAbsTick>();

        /// <summary>
        /// Starts a take on the track and registers it; a track already recording keeps its entry.
        /// </summary>
        public RecTrack BeginTrackRecording(WIVSMMidiTrack track, RecContext context)
        {
            if (track == null || context == null)
            {
                return null;
            }
            if (TrackPairs.TryGetValue(track, out var existing))
            {
                return existing;
            }
            var recTrack = new RecTrack(track, new RecPart(context));
            TrackPairs.Add(track, recTrack);
            return recTrack;
        }

        /// <summary>
        /// A note-on holds the note from the tick; its note-off adds it, up to the tick, to each open
        /// take, whose begin moves back to the note's. A note of no length is dropped.
        /// </summary>
        public void ReceiveNote(int noteNumber, bool isOn, VSMAbsTick absTick)
        {
            if (isOn)
            {
                heldNotes[noteNumber] = absTick;
                return;
            }
            if (!heldNotes.Remove(noteNumber, out var begin) || absTick <= begin)
            {
                return;
            }
            foreach (var recTrack in TrackPairs.Values)
            {
                if (recTrack.RecPart is { } take)
                {
                    take.ExpandPartBegin(begin);
                    take.RecNotes.Add(new RecNote { AbsBeginTick = begin, DurationTick = absTick - begin, NoteNumber = noteNumber });
                }
            }
        }

        /// <summary>
        /// Ends the notes still held at the tick (when the recording stops).
        /// </summary>
        public void ReleaseHeldNotes(VSMAbsTick absTick)
        {
            foreach (var noteNumber in new List<int>(heldNotes.Keys))
            {
                ReceiveNote(noteNumber, false, absTick);
            }
        }
    }
}
