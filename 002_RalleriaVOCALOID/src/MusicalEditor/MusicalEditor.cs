/*
 * Edits the notes of the active MIDI part of the current document's sequence. It can divide one
 * note at a tick, divide notes into equal pieces, or split notes with a chosen lyric and phoneme
 * strategy. Each public operation reads the sequence, VSM sequence and active part through the
 * chained properties rooted at App.Shared. It returns early when any of these is missing or the
 * active part is not a WIVSMMidiPart. Edits run inside a Transaction whose Result is set false
 * when a step fails. After a split, the Dvqm data on the pieces is reset, and default HMM weights
 * are restored where the note had no Dvqm before.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Diagnostics;

using Ralleria.VOCALOID.VSM;
using Ralleria.VOCALOID.Design;
using Ralleria.VOCALOID.G2PA;

namespace Ralleria.VOCALOID.MusicalEditor
{
    /// <summary>
    /// Collection of functions for MusicalEditor class conversion.
    /// </summary>
    public class MusicalEditor
    {
        /// <summary>
        /// Get document in process.
        /// </summary>
        public Document Document => App.Shared?.Document;

        /// <summary>
        /// Get sequence in process.
        /// </summary>
        public Sequence Sequence => Document?.Sequence;

        /// <summary>
        /// Get VSM sequence in process.
        /// </summary>
        public WIVSMSequence VSMSequence => Sequence?.VSMSequence;

        /// <summary>
        /// Get access to active WIVSMPart.
        /// </summary>
        public WIVSMPart ActivePart => Sequence?.ActivePart;

        /// <summary>
        /// Divide note at specified position.
        /// </summary>
        /// <param name="note"></param>
        /// <param name="dividePosition"></param>
        /// <returns></returns>
        public bool DivideNoteAt(WIVSMNote note, VSMRelTick dividePosition)
        {
            // Each property getter walks the chain from App.Shared again, so the values are read
            // once and reused below.
            Sequence sequence = Sequence;
            WIVSMSequence vsmSeq = VSMSequence;
            if (null == sequence || null == vsmSeq || !(ActivePart is WIVSMMidiPart miPart) || null == note)
            {
                return false;
            }

            // Dvqm presence is read before the division changes the note, and these flags decide
            // below which piece gets default HMM weights.
            bool existsDvqm = note.HasDvqm(true);
            bool existsDvqm2nd = note.HasDvqm(false);


            // Only a position strictly inside the note divides it. For a note spanning 480 to 960,
            // a position of 480 or 960 skips the block, and the method returns true with no
            // change.
            if (note.RelPosTick < dividePosition && dividePosition < note.RelEndTick)
            {
                VSMRelTick subLen = dividePosition - note.RelPosTick;
                VSMRelTick divLen = note.RelEndTick - dividePosition;

                // Too short a piece on either side is not an error: with a note from 0 to 960 cut
                // at 10, subLen is 10, and any minNoteTick above 10 returns true here without
                // editing.
                if (subLen < Design.Sequence.minNoteTick || divLen < Design.Sequence.minNoteTick)
                {
                    return true;
                }
                Debug.Assert(miPart.CheckIntegrityNotes());

                // The using declarations dispose at method exit in reverse order, so the
                // transaction closes before the selection notifier.
                using var _notifier = new SelectionNotifier(sequence);
                using var _transaction = new Transaction(vsmSeq);

                WIVSMNote newNote = miPart.DivideNote(note, dividePosition);

                Debug.Assert(newNote != null);

                // Debug.Assert does nothing in release builds, so a null result is still handled
                // here by failing the transaction.
                if (null == newNote)
                {
                    _transaction.Result = false;
                    return false;
                }

                // Preserve protect information of first split note
                newNote.IsProtected = false;

                // The right piece gets the lyric "-" with phonemes reset in its own language, and
                // the transaction's success follows this call.
                _transaction.Result = newNote.SetLyricsAndResetPhonemes("-", newNote.LangID);

                if (!_transaction.Result)
                {
                    return false;
                }

                Debug.Assert(miPart.CheckIntegrityNotes());

                // The left piece, which is the original note object, has its GetDvqm(false) data
                // unprotected and reset. It gets default HMM weights only if the note had no
                // HasDvqm(true) before the division.
                note.GetDvqm(false)?.SetProtect(false);
                note.GetDvqm(false)?.Reset();

                if (!existsDvqm)
                {
                    _transaction.Result = note.ResetHmmWeightDefault();
                    if (!_transaction.Result)
                    {
                        return false;
                    }
                }

                // The right piece is treated the same way through GetDvqm(true), guarded by the
                // earlier HasDvqm(false) flag.
                newNote.GetDvqm(true)?.SetProtect(false);
                newNote.GetDvqm(true)?.Reset();
                if (!existsDvqm2nd)
                {
                    _transaction.Result = newNote.ResetHmmWeightDefault();
                    if (!_transaction.Result)
                    {
                        return false;
                    }
                }

                Debug.Assert(miPart.CheckIntegrityNotes());

                // The new right piece becomes the only selected note in the active track.
                sequence.SelectNoteAndDeselectOtherNotesInActiveTrack(newNote);
            }

            return true;
        }

        /// <summary>
        /// Divide all notes equally by divisionNumber.
        /// </summary>
        /// <param name="divisionNumber"></param>
        public void DivideNoteEqually(int divisionNumber)
        {
            WIVSMSequence vsmSeq = VSMSequence;
            if (null == vsmSeq || !(ActivePart is WIVSMMidiPart miPart))
            {
                return;
            }

            // With a selection, only the selected notes are divided; otherwise every note of the
            // part is.
            List<WIVSMNote> targetNotes = miPart.HasSelectedNote ? miPart.SelectedNotes : miPart.Notes;

            if (null == targetNotes || 0 == targetNotes.Count)
            {
                return;
            }

            using var _transaction = new Transaction(vsmSeq);

            // For a note of 960 ticks and divisionNumber 3, dividedDuration is 320. The cuts fall
            // at RelPosTick plus 640 (d = 1) and plus 320 (d = 2), leaving targetNote spanning the
            // first 320 ticks.
            foreach (var targetNote in targetNotes)
            {
                // Calculate the division length of the cloned note

                VSMRelTick dividedDuration = targetNote.DurationTick / divisionNumber;

                // A divisionNumber of 1 runs no iterations, so the notes are unchanged.
                for (int d = 1; d <= divisionNumber - 1; d++)
                {
                    // Divide from the rear so that the original note remains the leftmost piece.
                    VSMRelTick dividedPosTick = targetNote.RelPosTick + dividedDuration * (divisionNumber - d);
                    var newNote = miPart.DivideNote(targetNote, dividedPosTick);
                    if (null == newNote)
                    {
                        // A failed cut marks the transaction failed, but the loop still goes on to
                        // the remaining cuts and notes.
                        _transaction.Result = false;
                    }
                }
            }
        }

        /// <summary>
        /// Basic Operation of Splitting Notes
        /// </summary>
        /// <param name="splitLength">Length to cut.</param>
        /// <param name="splitBasePosition">SplitNotesInfo.NoteSplittingBasePosition</param>
        /// <param name="symbolSplittingStrategy">SplitNotesInfo.PhoneticSymbolsSplittingStrategy</param>
        /// <param name="newPhoneticSymbol">Replace the previous string with this string at the end of the split note. Do nothing if symbolSplittingStrategy is not SplitNotesInfo.PhoneticSymbolsSplittingStrategy.SpecificPhoneme.</param>
        /// <param name="shouldProtectPhoneticSymbol">Whether the strings are to be preserved.</param>
        /// <param name="transposedAmount">Change the pitch of the split note (i.e. the note to be split). In half-steps.</param>
        public void SplitNote(VSMRelTick splitLength, SplitNoteInfo.NoteSplittingBasePosition splitBasePosition, SplitNoteInfo.PhoneticSymbolsSplittingStrategy symbolSplittingStrategy, string newPhoneticSymbol, bool shouldProtectPhoneticSymbol, int transposedAmount)
        {
            WIVSMSequence vsmSeq = VSMSequence;
            if (null == vsmSeq || !(ActivePart is WIVSMMidiPart miPart))
            {
                return;
            }

            // Targets are chosen as in DivideNoteEqually: the selection if any, otherwise all
            // notes.
            List<WIVSMNote> targetNotes = miPart.HasSelectedNote ? miPart.SelectedNotes : miPart.Notes;

            if (null == targetNotes || 0 == targetNotes.Count)
            {
                return;
            }

            Sequence sequence = Sequence;
            if (null == sequence)
            {
                return;
            }

            // The SpecificPhoneme strategy needs a non-blank symbol; without one the method
            // returns before anything is edited.
            if (symbolSplittingStrategy == SplitNoteInfo.PhoneticSymbolsSplittingStrategy.SpecificPhoneme && string.IsNullOrWhiteSpace(newPhoneticSymbol))
            {
                return;
            }

            using (new SelectionNotifier(sequence))
            using (var _transaction = new Transaction(vsmSeq))
            {
                foreach (var target in targetNotes)
                {
                    bool existsDvqm = target.HasDvqm(true);
                    bool existsDvqm2nd = target.HasDvqm(false);

                    // For a note from 0 to 960 and splitLength 240, NoteOn cuts at 240 and the
                    // other base position cuts at 720.
                    VSMRelTick divPosTick = splitBasePosition == SplitNoteInfo.NoteSplittingBasePosition.NoteOn ?
                        target.RelPosTick + splitLength : target.RelEndTick - splitLength;

                    // DivideNote returns the right piece, while target keeps the left span.
                    WIVSMNote rightSideNote = miPart.DivideNote(target, divPosTick);
                    if (null == rightSideNote)
                    {
                        _transaction.Result = false;
                        // Any failing step marks or leaves the transaction failed and returns, so
                        // notes later in targetNotes are not processed.
                        return;
                    }

                    // Create clones before deleting original, or it will bite the trail.
                    WIVSMNote leftSideNote = miPart.DuplicateNote(target.RelPosTick, target);
                    if (null == leftSideNote)
                    {
                        _transaction.Result = false;
                        return;
                    }

                    if (!miPart.RemoveNote(target))
                    {
                        _transaction.Result = false;
                        return;
                    }

                    if (0 != transposedAmount)
                    {
                        // note number change
                        WIVSMNote transposeNote = splitBasePosition == SplitNoteInfo.NoteSplittingBasePosition.NoteOn ? leftSideNote : rightSideNote;
                        // The new number is the left piece's number plus transposedAmount, clamped
                        // to the MIDI range: 120 + 12 gives 127 and 5 - 12 gives 0.
                        _transaction.Result = transposeNote.SetNoteNumber(Math.Clamp(leftSideNote.NoteNumber + transposedAmount, 0, 127));

                        if (!_transaction.Result)
                        {
                            return;
                        }
                    }

                    switch (symbolSplittingStrategy)
                    {
                        case SplitNoteInfo.PhoneticSymbolsSplittingStrategy.Melisma:
                            {
                                _transaction.Result = SetLyricAndPhonemesToSplitNotesByMelisma(leftSideNote, rightSideNote);

                                if (!_transaction.Result)
                                {
                                    return;
                                }

                                // Protection of both pieces follows shouldProtectPhoneticSymbol;
                                // without it, the left piece keeps whatever protection the melisma
                                // helper left.
                                if (shouldProtectPhoneticSymbol)
                                {
                                    leftSideNote.IsProtected = true;
                                    rightSideNote.IsProtected = true;
                                }
                                else
                                {
                                    // Protected by operations in other branches, so it must be released.
                                    rightSideNote.IsProtected = false;
                                }
                            }
                            break;

                        case SplitNoteInfo.PhoneticSymbolsSplittingStrategy.SpecificPhoneme:
                            {
                                // With NoteOn the left piece is the front note; otherwise the
                                // right piece is, and the other piece is the rear.
                                WIVSMNote frontNote = splitBasePosition == SplitNoteInfo.NoteSplittingBasePosition.NoteOn ? leftSideNote : rightSideNote;
                                WIVSMNote rearNote = splitBasePosition == SplitNoteInfo.NoteSplittingBasePosition.NoteOn ? rightSideNote : leftSideNote;

                                // The front note is unprotected while its lyric and phonemes are
                                // replaced with newPhoneticSymbol, then protected regardless of
                                // shouldProtectPhoneticSymbol.
                                frontNote.IsProtected = false;
                                frontNote.Lyric = newPhoneticSymbol;
                                frontNote.SetPhonemes(newPhoneticSymbol, true, frontNote.LangID);
                                frontNote.IsProtected = true;

                                // Only the rear note's protection depends on the flag.
                                if (shouldProtectPhoneticSymbol)
                                {
                                    rearNote.IsProtected = true;
                                }

                                // The left piece's phonemes are reset with the note following the
                                // right piece as the argument, whichever piece was the front.
                                _transaction.Result = leftSideNote.ResetPhonemes(rightSideNote.Next);

                                if (!_transaction.Result)
                                {
                                    return;
                                }
                            }
                            break;

                        case SplitNoteInfo.PhoneticSymbolsSplittingStrategy.Vowel:
                            {
                                _transaction.Result = SetLyricAndPhonemesToSplitNotesByVowel(leftSideNote, rightSideNote);

                                if (!_transaction.Result)
                                {
                                    return;
                                }

                                if (shouldProtectPhoneticSymbol)
                                {
                                    leftSideNote.IsProtected = true;
                                    rightSideNote.IsProtected = true;
                                }
                            }
                            break;

                        default:
                            // An unrecognised strategy fails the transaction and stops processing.
                            _transaction.Result = false;
                            return;
                    }

                    // Reset the weight since a new note was created
                    // Because the relation in the note is lost since it is a duplicated note

                    leftSideNote.GetDvqm(false)?.SetProtect(false);
                    leftSideNote.GetDvqm(false)?.Reset();
                    // As in DivideNoteAt, the left piece gets default weights only when the note
                    // had no HasDvqm(true), and the right piece only when it had no
                    // HasDvqm(false).
                    if (!existsDvqm)
                    {
                        _transaction.Result = leftSideNote.ResetHmmWeightDefault();
                        if (!_transaction.Result)
                        {
                            return;
                        }
                    }

                    rightSideNote.GetDvqm(true)?.SetProtect(false);
                    rightSideNote.GetDvqm(true)?.Reset();
                    if (!existsDvqm2nd)
                    {
                        _transaction.Result = rightSideNote.ResetHmmWeightDefault();
                        if (!_transaction.Result)
                        {
                            return;
                        }
                    }

                    // 切り離した音符が操作対象だと後続の操作で切り離し済みの音符を操作できないので選択を切り替える
                    if (splitBasePosition == SplitNoteInfo.NoteSplittingBasePosition.NoteOn)
                    {
                        // SelectNote receives true for the left piece and false for the right
                        // piece with NoteOn, and the reverse otherwise.
                        sequence.SelectNote(leftSideNote, true);
                        sequence.SelectNote(rightSideNote, false);
                    }
                    else
                    {
                        sequence.SelectNote(leftSideNote, false);
                        sequence.SelectNote(rightSideNote, true);
                    }
                }
            }
        }

        /// <summary>
        /// Duplicate note
        /// </summary>
        /// <param name="targetPart"></param>
        /// <param name="targetNote"></param>
        /// <param name="relPosTick"></param>
        /// <returns></returns>
        public WIVSMNote DuplicateNote(WIVSMMidiPart targetPart, VSMRelTick relPosTick, WIVSMNote targetNote)
        {
            // Null part or note yields null instead of calling into the part.
            if (null == targetPart || null == targetNote)
            {
                return null;
            }

            return targetPart.DuplicateNote(relPosTick, targetNote);
        }

        /// <summary>
        /// When both notes are split, "-" is placed on the right side, and the left side is kept as it was before the split.
        /// </summary>
        /// <param name="leftNote"></param>
        /// <param name="rightNote"></param>
        /// <returns></returns>
        private static bool SetLyricAndPhonemesToSplitNotesByMelisma(WIVSMNote leftNote, WIVSMNote rightNote)
        {
            if (null == leftNote || null == rightNote)
            {
                return false;
            }

            // The left note's protection is saved, but the finally block writes it to the right
            // note. The right note therefore ends with the left note's protection state, whether
            // or not the lyric change succeeded.
            bool originalIsProtected = leftNote.IsProtected;
            rightNote.IsProtected = false;
            try
            {
                // The right piece becomes a melisma continuation with the lyric "-" and phonemes
                // reset in its language.
                return rightNote.SetLyricsAndResetPhonemes("-", rightNote.LangID);
            }
            finally
            {
                rightNote.IsProtected = originalIsProtected;
            }
        }

        /// <summary>
        /// Sets the lyrics and phonetic symbols of notes divided by "Vowel" in SplitNote method.
        /// </summary>
        /// <param name="leftNote"></param>
        /// <param name="rightNote"></param>
        /// <returns></returns>
        private static bool SetLyricAndPhonemesToSplitNotesByVowel(WIVSMNote leftNote, WIVSMNote rightNote)
        {
            if (null == leftNote || null == rightNote)
            {
                return false;
            }

            // Vowel splitting starts from the melisma result, so a failure there fails this method
            // too.
            if (!SetLyricAndPhonemesToSplitNotesByMelisma(leftNote, rightNote))
            {
                return false;
            }

            // Only LangID 0 continues to the Japanese vowel handling below; any other language
            // keeps the "-" result with the right piece unprotected.
            if (leftNote.LangID != 0)
            {
                rightNote.IsProtected = false;
                return true;
            }

            // At least one phoneme is listed, so you should get a non-blank
            var lastPhoneme = leftNote.Phonemes.Split([' ']).Last();
            if (string.IsNullOrWhiteSpace(lastPhoneme))
            {
                return false;
            }

            // When that phoneme is neither a vowel nor a kind of N, the right piece keeps "-" and
            // is left unprotected.
            if (!leftNote.IsVowel(lastPhoneme) && !PhonemeTool.Japanese.IsKindOfN(lastPhoneme))
            {
                rightNote.IsProtected = false;
                return true;
            }

            // At this point the right note's protection equals the left note's, copied by the
            // melisma helper, and the finally block below restores it on every exit.
            bool originalIsProtected = rightNote.IsProtected;
            rightNote.IsProtected = false;
            try
            {
                // The rest assumes the melisma step left "-" as the right piece's phonemes; any
                // other value fails the split.
                if (rightNote.Phonemes != "-")
                {
                    return false;
                }

                // Protects and deprotects the vowels of this note. If it was intended that the left side is protected, it is protected again.
                rightNote.SetPhonemes(lastPhoneme, true, rightNote.LangID);

                // When the left piece is protected, the right piece keeps the lyric "-" and only
                // its phonemes become the carried-over vowel or N.
                if (leftNote.IsProtected)
                {
                    // Assuming that if the left side is protected, the corresponding symbol will fit exactly.
                    return true;
                }

                // A valid vowel lyric replaces "-" on the right piece; otherwise an N phoneme gets
                // the N lyric. Failing both, the right piece keeps the lyric "-" with the new
                // phoneme.
                if (LyricTool.Japanese.GetVowelLyricIfValid(lastPhoneme, leftNote, out string vowelLyric) && !string.IsNullOrEmpty(vowelLyric))
                {
                    rightNote.Lyric = vowelLyric;
                }
                else if (PhonemeTool.Japanese.IsKindOfN(lastPhoneme))
                {
                    rightNote.Lyric = LyricTool.Japanese.LyricN;
                    // In the N case, the right piece's phonemes are recomputed from its new lyric,
                    // with its following note passed along, and the method's result is that call's
                    // result.
                    return G2PAMultiLingualManager.ResetPhonemes(rightNote, rightNote.Next);
                }
                return true;
            }
            finally
            {
                rightNote.IsProtected = originalIsProtected;
            }
        }
    }
}
