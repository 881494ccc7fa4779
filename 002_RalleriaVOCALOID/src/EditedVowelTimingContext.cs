using Ralleria.VOCALOID.VDM;

namespace Ralleria.VOCALOID;

/// <summary>
/// Context describing the result of re-editing vowel timing.
/// </summary>
/// <param name="VoiceBank">Voicebank that used for re-editing</param>
/// <param name="TotalNoteCount">Total count of notes inspected during a re-editing</param>
/// <param name="ModifiedNoteCount">Count of notes modified during a re-editing</param>
public record EditedVowelTimingContext(VoiceBank VoiceBank, int TotalNoteCount, int ModifiedNoteCount)
{
    /// <summary>
    ///   Rate of modified notes to total notes.
    /// </summary>
    public double ModifiedProportion => TotalNoteCount != 0 ? (double)ModifiedNoteCount / TotalNoteCount : 0.0;
}
