/*
 * Builds enumerations over the clipboard's pushed parts and notes and uses them to copy selected
 * properties from clipboard items onto target notes and parts. ProcessNoteProperty and
 * ProcessPartProperty pair sources with targets. With a single clipboard item, every target is
 * paired with that item; otherwise the i-th clipboard item is zipped with the i-th target, and
 * surplus items on either side are ignored. The paired work is done by a passed-in delegate,
 * either a Can… check or a Copy… action, and the run stops at the first false. Flag bits in the
 * property argument pick which private helpers run, and several helpers act only when both sides
 * are AI or both are non-AI. Voice changer, pitch shift and reverse on audio parts take a separate
 * path that hands pairs and a transaction to OfflineController.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Ralleria.VOCALOID.MusicalEditor;
using Ralleria.VOCALOID.VSStyle;

#nullable disable

namespace Ralleria.VOCALOID.VSM
{
    public partial class WIVSMClipboard : IDisposable
    {
        ////--- ↑共通
        ////--- ↓VOCALOIDで使用するC＃専用処理

        /// <summary>
        /// クリップボードが持つMIDIパートのIEnumerable
        /// </summary>
        public IEnumerable<WIVSMMidiPart> GetMidiParts
        {
            // Iterator: the body runs during enumeration and reads NumMidiPart again on each step.
            // Zero-pointer entries are skipped, so a position in the sequence can differ from the
            // native index.
            get
            {
                for (ulong i = 0; i < NumMidiPart; i++)
                {
                    var midiPart = GetMidiPart(i);
                    if (midiPart != null)
                    {
                        yield return midiPart;
                    }
                }
            }
        }

        /// <summary>
        /// クリップボードが持つオーディオパートのIEnumerable
        /// </summary>
        public IEnumerable<WIVSMAudioPart> GetAudioParts
        {
            get
            {
                for (ulong i = 0; i < NumAudioPart; ++i)
                {
                    var audioPart = GetAudioPart(i);
                    if (audioPart != null)
                    {
                        yield return audioPart;
                    }
                }
            }
        }

        /// <summary>
        /// クリップボードが持つパートのIEnumerable
        /// </summary>
        public IEnumerable<WIVSMPart> GetParts
        {
            get
            {
                // MIDI parts come first, then audio parts. This order decides which part counts as
                // the source when there is one, and which target each clipboard part is zipped
                // with. E.g. two MIDI parts and one audio part pair with targets 0, 1 and 2.
                for (ulong i = 0; i < NumMidiPart;)
                {
                    var midiPart = GetMidiPart(i);
                    if (midiPart != null)
                    {
                        yield return midiPart;
                    }
                    ++i;
                }
                for (ulong i = 0; i < NumAudioPart;)
                {
                    var audioPart = GetAudioPart(i);
                    if (audioPart != null)
                    {
                        yield return audioPart;
                    }
                    ++i;
                }
            }
        }

        /// <summary>
        /// クリップボードが持つノートのIEnumerable
        /// </summary>
        public IEnumerable<WIVSMNote> GetNotes
        {
            get
            {
                // Notes are yielded in native index order with nulls skipped; ProcessNoteProperty
                // zips targets against this order.
                for (ulong i = 0; i < NumNote; i++)
                {
                    var note = GetNote(i);
                    if (note != null)
                    {
                        yield return note;
                    }
                }
            }
        }

        /// <summary>
        /// クリップボードにプッシュされたMIDIコントローラのうち、指定した種別のものを取得する
        /// </summary>
        /// <param name="type">指定する種別</param>
        /// <returns>プッシュされたMIDIコントローラ</returns>
        public List<WIVSMMidiController> GetMidiPartControllers(VSMControllerType type)
        {
            // Always returns a list, empty when the type has no entries; null results from the
            // native getter are dropped.
            var ret = new List<WIVSMMidiController>();
            var num = GetNumMidiPartController(type);

            if (num > 0)
            {
                for (ulong i = 0; i < num; i++)
                {
                    var controller = GetMidiPartController(type, i);
                    if (controller != null)
                    {
                        ret.Add(controller);
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// クリップボードにプッシュされたノートのプロパティがそれぞれコピー可能であるか判定する。
        /// </summary>
        /// <param name="notes">コピー先ノートのIEnumerable</param>
        /// <param name="property">ノートプロパティ</param>
        public bool CanCopyNotePropertyTo(IEnumerable<WIVSMNote> notes, NoteProperty property)
        {
            // Null targets give false; otherwise the result of ProcessNoteProperty, which is true
            // when the clipboard holds no notes.
            if (notes == null)
            {
                return false;
            }
            return ProcessNoteProperty(notes, property, CanCopyNoteProperty);
        }

        /// <summary>
        /// クリップボードにプッシュされたノートのプロパティをそれぞれコピーする。
        /// </summary>
        /// <param name="notes">コピー先ノートのIEnumerable</param>
        /// <param name="property">ノートプロパティ</param>
        /// <returns></returns>
        public bool CopyNotePropertyTo(IEnumerable<WIVSMNote> notes, NoteProperty property)
        {
            if (notes == null)
            {
                return false;
            }
            // Same pairing as CanCopyNotePropertyTo, but each pair is written by CopyNoteProperty.
            // Pairs handled before a failure keep their changes.
            return ProcessNoteProperty(notes, property, CopyNoteProperty);
        }

        /// <summary>
        /// クリップボードにプッシュされたノートのプロパティを取得し処理を実行する 
        /// </summary>
        /// <param name="notes">コピー先ノートのIEnumerable</param>
        /// <param name="property">ノートプロパティ</param>
        /// <param name="procedure">処理</param>
        private bool ProcessNoteProperty(IEnumerable<WIVSMNote> notes, NoteProperty property, Func<Pair<WIVSMNote>, NoteProperty, bool> procedure)
        {
            // The source is the first non-null clipboard note; with no note there is nothing to
            // apply, and that counts as success.
            var sourceNote = GetNotes.FirstOrDefault();
            if (sourceNote == null)
            {
                return true;
            }

            var num = NumNote;

            if (num == 0)
            {
                return true;
            }

            // One clipboard note is applied to every target; e.g. one source and three selected
            // notes give three pairs sharing the same source.
            if (num == 1)
            {
                foreach (var targetNote in notes)
                {
                    if (!procedure(new Pair<WIVSMNote>(targetNote, sourceNote), property))
                    {
                        return false;
                    }
                }
            }
            else
            {
                // Several clipboard notes are matched by position. Zip stops at the shorter
                // sequence, so 3 clipboard notes and 5 targets touch only the first 3 targets.
                // Each Pair is built target first, source second.
                var combinedNotes = GetNotes.Zip(notes, (source, target) => new Pair<WIVSMNote>(target, source));

                foreach (var pair in combinedNotes)
                {
                    if (!procedure(pair, property))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// 対象ノートにプロパティの値がコピー可能であるか判定する
        /// </summary>
        /// <param name="pair">プロパティのターゲットとソース</param>
        /// <param name="property">ノートプロパティ</param>
        /// <returns>ノートプロパティがコピー可能であればtrue、そうでなければfalse</returns>
        private static bool CanCopyNoteProperty(Pair<WIVSMNote> pair, NoteProperty property)
        {
            // Any pitch, amplitude, vibrato or AI vibrato assist flag needs both notes to be AI,
            // while attack/release flags need both to be non-AI. A mask holding both groups
            // therefore fails for every pair. Other flags pass without a check here.
            if ((property & (NoteProperty.PitchFine | NoteProperty.PitchDriftStart |
                     NoteProperty.PitchDriftEnd | NoteProperty.PitchScalingOrigin |
                     NoteProperty.PitchTransitionStart | NoteProperty.PitchTransitionEnd |
                     NoteProperty.AmplitudeWhole | NoteProperty.AmplitudeStart |
                     NoteProperty.AmplitudeEnd | NoteProperty.VibratoLeadingDepth |
                     NoteProperty.VibratoFollowingDepth | NoteProperty.VibratoRate |
                     NoteProperty.VibratoDepth | NoteProperty.VibratoDuration |
                     NoteProperty.AiVibratoAssist)) != 0)
            {
                if (!pair.Target.IsAi || !pair.Source.IsAi)
                {
                    return false;
                }
            }

            if ((property & NoteProperty.AttackReleaseAll) != 0)
            {
                if (pair.Target.IsAi || pair.Source.IsAi)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// 対象ノートにプロパティの値をコピーする
        /// </summary>
        /// <param name="pair">プロパティのターゲットとソース</param>
        /// <param name="property">ノートプロパティ</param>
        /// <returns>コピーに成功すればtrue、失敗すればfalse</returns>
        private static bool CopyNoteProperty(Pair<WIVSMNote> pair, NoteProperty property)
        {
            if (property.HasFlag(NoteProperty.LyricsAndPhonemes))
            {
                // The target's protection flag is lowered while lyric and phonemes are written,
                // and afterwards it takes the source's value. If SetPhonemes fails, the method
                // returns with the target left unprotected.
                pair.Target.IsProtected = false;
                pair.Target.Lyric = pair.Source.Lyric;
                // Phonemes are copied together with the source's validity flag and language ID,
                // not derived again from the new lyric.
                if (!pair.Target.SetPhonemes(pair.Source.Phonemes, pair.Source.IsValidPhonemes, pair.Source.LangID))
                {
                    return false;
                }
                pair.Target.IsProtected = pair.Source.IsProtected;
            }

            if ((property & (NoteProperty.PitchFine | NoteProperty.PitchDriftStart |
                         NoteProperty.PitchDriftEnd | NoteProperty.PitchScalingOrigin |
                         NoteProperty.PitchTransitionStart | NoteProperty.PitchTransitionEnd |
                         NoteProperty.AmplitudeWhole | NoteProperty.AmplitudeStart |
                         NoteProperty.AmplitudeEnd | NoteProperty.VibratoLeadingDepth |
                         NoteProperty.VibratoFollowingDepth | NoteProperty.VibratoRate |
                         NoteProperty.VibratoDepth | NoteProperty.VibratoDuration |
                         NoteProperty.AiVibratoAssist)) != 0)
            {
                // When the notes differ in AI-ness these flags are skipped, not treated as
                // failure; the mismatch is reported only by CanCopyNoteProperty.
                if (pair.Target.IsAi && pair.Source.IsAi)
                {
                    if (!pair.Source.CopyAiParameterTo(pair.Target, property))
                    {
                        return false;
                    }
                }
            }

            if ((property & NoteProperty.AttackReleaseAll) != 0)
            {
                if (!pair.Target.IsAi && !pair.Source.IsAi)
                {
                    var isAttackList = new List<bool> { true, false };
                    // The list {true, false} stands for attack and release. true is kept when
                    // Attack is set and false is kept when Release is set; e.g. a mask with Attack
                    // only processes the attack side alone.
                    foreach (var isAttack in isAttackList.Where(obj => !obj ? property.HasFlag(NoteProperty.Release) : property.HasFlag(NoteProperty.Attack)).ToList())
                    {
                        var dvqm = pair.Source.GetDvqm(isAttack);
                        // A source with no effect on that side leaves the target's effect
                        // unchanged.
                        if (dvqm != null)
                        {
                            // The effect is set by database and name ID first, and the target's
                            // effect object is then read back to receive the source's top factor.
                            if (!pair.Target.SetEffect(isAttack, dvqm.DBID, dvqm.NameID))
                            {
                                return false;
                            }
                            var targetDvqm = pair.Target.GetDvqm(isAttack);
                            if (targetDvqm != null)
                            {
                                if (!targetDvqm.SetTopFactor(dvqm.TopFactor))
                                {
                                    return false;
                                }
                            }
                        }
                    }
                }
            }

            if (property.HasFlag(NoteProperty.DirectPitch))
            {
                // The target's direct pitches in the fixed clearing range are removed before the
                // source's points are written at the same relative ticks.
                // ClearOutsideDirectPitches then runs on the target.
                if (!pair.Target.ClearDirectPitches(WIVSMNote.DirectPitchClearingBeginTick, WIVSMNote.DirectPitchClearingEndTick))
                {
                    return false;
                }
                foreach (var item in pair.Source.DirectPitches)
                {
                    if (!pair.Target.SetDirectPitch(new VSMRelTick(item.Tick), item.Value))
                    {
                        return false;
                    }
                }
                if (!pair.Target.ClearOutsideDirectPitches())
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// クリップボードにプッシュされたパートのプロパティがコピー可能であるか判定する
        /// </summary>
        /// <param name="parts">コピー先パートのIEnumerable</param>
        /// <param name="property">プロパティ</param>
        public bool CanCopyPartProperty(IEnumerable<WIVSMPart> parts, PartProperty property)
        {
            if (parts == null)
            {
                return false;
            }
            // The method group resolves to the private static two-argument overload, because it is
            // the only CanCopyPartProperty matching Func<Pair<WIVSMPart>, PartProperty, bool>.
            return ProcessPartProperty(parts, property, CanCopyPartProperty);
        }

        /// <summary>
        /// クリップボードにプッシュされたパートのプロパティをそれぞれコピーする。
        /// </summary>
        /// <param name="parts">コピー先パートのIEnumerable</param>
        /// <param name="property">プロパティ</param>
        /// <returns></returns>
        public bool CopyPartPropertyTo(IEnumerable<WIVSMPart> parts, PartProperty property)
        {
            if (parts == null)
            {
                return false;
            }
            // Same pairing as CanCopyPartProperty; each pair is written by CopyPartProperty and
            // the run stops at the first failure.
            return ProcessPartProperty(parts, property, CopyPartProperty);
        }

        /// <summary>
        /// クリップボードにプッシュされたオーディオパートのプロパティをそれぞれコピーする。
        /// </summary>
        /// <param name="vsmSequence">シーケンス</param>
        /// <param name="trans">トランザクション</param>
        /// <param name="parts">コピー先パートのIEnumerable</param>
        /// <param name="property">プロパティ</param>
        /// <returns></returns>
        public bool CopyAudioPartPropertyTo(WIVSMSequence vsmSequence, Transaction trans, IEnumerable<WIVSMPart> parts, PartProperty property)
        {
            // Null transaction or null targets give false before anything else happens.
            if (trans == null || parts == null)
            {
                return false;
            }

            // Only VoiceChanger, PitchShift and Reverse are handled here. The early success
            // returns dispose the transaction themselves because it is then never handed to
            // OfflineController, whose completion callback is the other place it is disposed.
            if (!property.HasFlag(PartProperty.VoiceChanger) &&
                !property.HasFlag(PartProperty.PitchShift) &&
                !property.HasFlag(PartProperty.Reverse))
            {
                trans.Dispose();
                return true;
            }

            var sourcePart = GetParts.FirstOrDefault();
            if (sourcePart == null)
            {
                trans.Dispose();
                return true;
            }

            var partPairs = new List<Pair<WIVSMPart>>();

            // Counts the native entries of both part lists; sourcePart is the first part in
            // GetParts order, MIDI before audio.
            var num = NumMidiPart + NumAudioPart;

            if (num == 0)
            {
                trans.Dispose();
                return true;
            }

            if (num == 1)
            {
                foreach (var targetPart in parts)
                {
                    partPairs.Add(new Pair<WIVSMPart>(targetPart, sourcePart));
                }
            }
            else
            {
                // With several clipboard parts, pairs are zipped by position, MIDI parts first, so
                // their count is the shorter of the two sequences.
                partPairs = GetParts.Zip(parts, (source, target) => new Pair<WIVSMPart>(target, source)).ToList();
            }
            if (partPairs.Count == 0)
            {
                trans.Dispose();
                return true;
            }

            // The per-pair callback maps CopyAudioPartProperty's tuple to three values: false when
            // it failed, true when it changed the target, null when nothing changed. The
            // completion callback disposes the transaction it is given and passes the result to
            // ShowErrorMessageIfNeeded, with an empty message if the resource is null.
            var controller = new OfflineController();
            controller.ApplyVoiceChangeAndPitchShiftWithOriginalProcess(trans, partPairs,
                ((Pair<WIVSMPart> partPair) =>
                {
                    var (result, forceAbort) = CopyAudioPartProperty(vsmSequence, partPair, property);
                    if (!result)
                    {
                        return false;
                    }
                    if (forceAbort)
                    {
                        return true;
                    }
                    return null;
                }),
                ((Transaction trans2, OfflineProcessor.Result result) =>
                {
                    trans2.Dispose();
                    OfflineController.ShowErrorMessageIfNeeded(Properties.Resources.MsgBox_Wave_CopyAudioPartProperty_Error ?? "", result);
                }));

            // Returns true once the work is handed over; failures reported through the callbacks
            // do not change this return value.
            return true;
        }

        /// <summary>
        /// クリップボードにプッシュされたパートのプロパティを取得し処理を実行する 
        /// </summary>
        /// <param name="parts">コピー先パートのIEnumerable</param>
        /// <param name="property">プロパティ</param>
        /// <param name="procedure">処理</param>
        private bool ProcessPartProperty(IEnumerable<WIVSMPart> parts, PartProperty property, Func<Pair<WIVSMPart>, PartProperty, bool> procedure)
        {
            // Same shape as ProcessNoteProperty, applied to parts: one clipboard part is applied
            // to every target, several are zipped by position.
            var sourcePart = GetParts.FirstOrDefault();
            if (sourcePart == null)
            {
                return true;
            }

            var num = NumMidiPart + NumAudioPart;

            if (num == 0)
            {
                return true;
            }

            if (num == 1)
            {
                foreach (var targetPart in parts)
                {
                    if (!procedure(new Pair<WIVSMPart>(targetPart, sourcePart), property))
                    {
                        return false;
                    }
                }
            }
            else
            {
                var combinedParts = GetParts.Zip(parts, (source, target) => new Pair<WIVSMPart>(target, source));

                foreach (var pair in combinedParts)
                {
                    if (!procedure(pair, property))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// 対象パートにプロパティの値がコピー可能であるか判定する
        /// </summary>
        /// <param name="pair">コピー先パートとコピー元パート</param>
        /// <param name="property">プロパティ</param>
        /// <returns>パートプロパティがコピー可能であればtrue、そうでなければfalse</returns>
        private static bool CanCopyPartProperty(Pair<WIVSMPart> pair, PartProperty property)
        {
            // Every MIDI-side flag needs both parts to be MIDI parts, and the audio flags need
            // both to be audio parts. A mask mixing, say, Note and Reverse therefore fails for
            // every pair. RobotVoice and Breath need only the MIDI pair; AudioEffect is not
            // checked here.
            if (property.HasFlag(PartProperty.Note))
            {
                var midiPartPair = GetMidiPartPair(pair);
                if (midiPartPair == null)
                {
                    return false;
                }
                if (!CanCopyNote(midiPartPair))
                {
                    return false;
                }
            }

            if (property.HasFlag(PartProperty.VoiceBank))
            {
                var midiPartPair = GetMidiPartPair(pair);
                if (midiPartPair == null)
                {
                    return false;
                }
                if (!CanCopyVoiceBank(midiPartPair))
                {
                    return false;
                }
            }

            if (property.HasFlag(PartProperty.Style))
            {
                var midiPartPair = GetMidiPartPair(pair);
                if (midiPartPair == null)
                {
                    return false;
                }
                if (!CanCopyStyle(midiPartPair))
                {
                    return false;
                }
            }

            if (property.HasFlag(PartProperty.RobotVoice))
            {
                var midiPartPair = GetMidiPartPair(pair);
                if (midiPartPair == null)
                {
                    return false;
                }
            }

            if (property.HasFlag(PartProperty.Breath))
            {
                var midiPartPair = GetMidiPartPair(pair);
                if (midiPartPair == null)
                {
                    return false;
                }
            }

            if (property.HasFlag(PartProperty.SingingSkill))
            {
                var midiPartPair = GetMidiPartPair(pair);
                if (midiPartPair == null)
                {
                    return false;
                }
                if (!CanCopySingingSkill(midiPartPair))
                {
                    return false;
                }
            }

            if (property.HasFlag(PartProperty.VoiceColor))
            {
                var midiPartPair = GetMidiPartPair(pair);
                if (midiPartPair == null)
                {
                    return false;
                }
                if (!CanCopyVoiceColor(midiPartPair))
                {
                    return false;
                }
            }

            if (property.HasFlag(PartProperty.Take))
            {
                var midiPartPair = GetMidiPartPair(pair);
                if (midiPartPair == null)
                {
                    return false;
                }
                if (!CanCopyTake(midiPartPair))
                {
                    return false;
                }
            }

            if (property.HasFlag(PartProperty.VoiceChanger))
            {
                var audioPartPair = GetAudioPartPair(pair);
                if (audioPartPair == null)
                {
                    return false;
                }
            }

            if (property.HasFlag(PartProperty.PitchShift))
            {
                var audioPartPair = GetAudioPartPair(pair);
                if (audioPartPair == null)
                {
                    return false;
                }
            }

            if (property.HasFlag(PartProperty.Reverse))
            {
                var audioPartPair = GetAudioPartPair(pair);
                if (audioPartPair == null)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// 対象パートのMIDIパートペアを取得する
        /// </summary>
        /// <param name="pair">パートペア</param>
        /// <returns></returns>
        private static Pair<WIVSMMidiPart> GetMidiPartPair(Pair<WIVSMPart> pair)
        {
            // Returns a pair only when both sides are MIDI part wrappers, built target first; any
            // other combination gives null.
            if (pair.Target is WIVSMMidiPart midiPartTarget)
            {
                if (pair.Source is WIVSMMidiPart midiPartSource)
                {
                    return new Pair<WIVSMMidiPart>(midiPartTarget, midiPartSource);
                }
            }
            return null;
        }

        /// <summary>
        /// 対象パートのオーディオパートペアを取得する
        /// </summary>
        /// <param name="pair">パートペア</param>
        /// <returns></returns>
        private static Pair<WIVSMAudioPart> GetAudioPartPair(Pair<WIVSMPart> pair)
        {
            if (pair.Target is WIVSMAudioPart audioPartTarget)
            {
                if (pair.Source is WIVSMAudioPart audioPartSource)
                {
                    return new Pair<WIVSMAudioPart>(audioPartTarget, audioPartSource);
                }
            }
            return null;
        }

        /// <summary>
        /// 対象パートにプロパティの値をコピーする
        /// </summary>
        /// <param name="pair">コピー先パートとコピー元パート</param>
        /// <param name="property">プロパティ</param>
        /// <returns>コピーに成功すればtrue、失敗すればfalse</returns>
        private static bool CopyPartProperty(Pair<WIVSMPart> pair, PartProperty property)
        {
            // MIDI-side flags are applied only when both parts are MIDI parts. Other pairs skip
            // them without failing, while AudioEffect runs for any pair.
            var midiPartPair = GetMidiPartPair(pair);
            if (midiPartPair != null)
            {
                if (property.HasFlag(PartProperty.Note))
                {
                    if (!CopyNote(midiPartPair))
                    {
                        return false;
                    }
                }

                if (property.HasFlag(PartProperty.VoiceBank))
                {
                    if (!CopyVoiceBank(midiPartPair))
                    {
                        return false;
                    }
                }

                if (property.HasFlag(PartProperty.Style))
                {
                    // When AudioEffect is also requested, SetStyle is told not to set audio
                    // effects, and CopyAudioEffect below copies them from the source instead.
                    if (!CopyStyle(midiPartPair, !property.HasFlag(PartProperty.AudioEffect)))
                    {
                        return false;
                    }
                }

                if (property.HasFlag(PartProperty.RobotVoice))
                {
                    if (!CopyRobotVoice(midiPartPair))
                    {
                        return false;
                    }
                }
                if (property.HasFlag(PartProperty.Breath))
                {
                    if (!CopyBreath(midiPartPair))
                    {
                        return false;
                    }
                }
                if (property.HasFlag(PartProperty.SingingSkill))
                {
                    if (!CopySingingSkill(midiPartPair))
                    {
                        return false;
                    }
                }
                if (property.HasFlag(PartProperty.VoiceColor))
                {
                    if (!CopyVoiceColor(midiPartPair))
                    {
                        return false;
                    }
                }
                if (property.HasFlag(PartProperty.Take))
                {
                    if (!CopyTake(midiPartPair))
                    {
                        return false;
                    }
                }
            }

            if (property.HasFlag(PartProperty.AudioEffect))
            {
                if (!CopyAudioEffect(pair))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// ノートがコピー可能であるか判定する
        /// </summary>
        /// <param name="pair">コピー先MIDIパートとコピー元MIDIパート</param>
        private static bool CanCopyNote(Pair<WIVSMMidiPart> pair)
        {
            // The source MIDI part must hold at least one note.
            return pair.Source.NotesEnumerator.Any();
        }

        /// <summary>
        /// ノートをコピーする
        /// </summary>
        /// <param name="pair">コピー先MIDIパートとコピー元MIDIパート</param>
        private static bool CopyNote(Pair<WIVSMMidiPart> pair)
        {
            // An empty source returns true and leaves the target's notes in place, so its existing
            // notes are not removed.
            if (!CanCopyNote(pair))
            {
                return true;
            }
            // Target notes are all removed before copying; a failure part-way leaves the target
            // with only the notes copied so far.
            if (!pair.Target.RemoveAllNotes())
            {
                return false;
            }
            foreach (var sourceNote in pair.Source.NotesEnumerator)
            {
                // 念のためコピー先パートのサイズを調整しておく
                if (!pair.Target.AdjustDurationForRange(
                    new(pair.Target.AbsBeginTick + sourceNote.RelPosTick,
                        pair.Target.AbsBeginTick + sourceNote.RelEndTick),
                        PartStretchType.Bar))
                {
                    return false;
                }
                // Each note is duplicated at the source's relative tick, so it keeps the same
                // offset from the part start in the target.
                if (pair.Target.DuplicateNote(sourceNote.RelPosTick, sourceNote) == null)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 音源情報がコピー可能であるか判定する
        /// </summary>
        /// <param name="pair">コピー先MIDIパートとコピー元MIDIパート</param>
        private static bool CanCopyVoiceBank(Pair<WIVSMMidiPart> pair)
        {
            return pair.Source.IsAi == pair.Target.IsAi;
        }

        /// <summary>
        /// 音源情報をコピーする
        /// </summary>
        /// <param name="pair">コピー先MIDIパートとコピー元MIDIパート</param>
        private static bool CopyVoiceBank(Pair<WIVSMMidiPart> pair)
        {
            // Mismatched AI-ness, or a source without an ID, returns true with no change.
            if (pair.Target.IsAi && pair.Source.IsAi)
            {
                if (pair.Source.AiVoiceBankID is { } aiVoiceBankId)
                {
                    if (!pair.Target.SetAiVoiceBankID(aiVoiceBankId))
                    {
                        return false;
                    }
                }
            }
            else if (!pair.Target.IsAi && !pair.Source.IsAi)
            {
                if (pair.Source.VoiceBankID is { } voiceBankId)
                {
                    if (!pair.Target.SetVoiceBankID(voiceBankId))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// スタイル情報がコピー可能であるか判定する
        /// </summary>
        /// <param name="pair">コピー先MIDIパートとコピー元MIDIパート</param>
        private static bool CanCopyStyle(Pair<WIVSMMidiPart> pair)
        {
            return pair.Source.IsAi == pair.Target.IsAi;
        }

        /// <summary>
        /// スタイル情報をコピーする
        /// </summary>
        /// <param name="pair">コピー先MIDIパートとコピー元MIDIパート</param>
        /// <param name="needsSetAudioEffect">スタイル設定時にオーディオエフェクトを設定するかどうか</param>
        private static bool CopyStyle(Pair<WIVSMMidiPart> pair, bool needsSetAudioEffect)
        {
            if (!CanCopyStyle(pair))
            {
                return true;
            }

            // No style manager gives false. Otherwise the source's preset ID is looked up among
            // all known styles.
            var styleManager = App.StyleManager;
            if (styleManager == null)
            {
                return false;
            }

            var styles = styleManager.AllStyles;
            if (styles.Count > 0)
            {
                // A style with a matching Id is applied through SetStyle, whose result is returned
                // directly and skips the fallback below.
                var style = styles.FirstOrDefault((Style style) => style.Id == pair.Source.StylePresetID);
                if (style != null)
                {
                    return pair.Target.SetStyle(style, needsSetAudioEffect);
                }
            }

            // No matching style, or no styles at all: the preset ID and style name are copied as
            // plain values.
            if (!pair.Target.SetStylePresetID(pair.Source.StylePresetID))
            {
                return false;
            }
            if (!pair.Target.SetStyleName(pair.Source.StyleName))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// ロボット声情報をコピーする
        /// </summary>
        /// <param name="pair">コピー先MIDIパートとコピー元MIDIパート</param>
        private static bool CopyRobotVoice(Pair<WIVSMMidiPart> pair)
        {
            // Copies the bypass state first, then the robot voice mode, with no AI check.
            bool isBypassed = pair.Source.IsBypassed(VSMMidiEffectType.RobotVoice);
            if (!pair.Target.SetBypass(VSMMidiEffectType.RobotVoice, isBypassed))
            {
                return false;
            }
            return pair.Target.SetRobotVoiceMode(pair.Source.RobotVoiceMode);
        }

        /// <summary>
        /// ブレス情報をコピーする
        /// </summary>
        /// <param name="pair">コピー先MIDIパートとコピー元MIDIパート</param>
        private static bool CopyBreath(Pair<WIVSMMidiPart> pair)
        {
            bool isBypassed = pair.Source.IsBypassed(VSMMidiEffectType.Breath);
            if (!pair.Target.SetBypass(VSMMidiEffectType.Breath, isBypassed))
            {
                return false;
            }

            // The breath type is copied only when both parts are non-AI. The bypass state above is
            // copied for any pair.
            if (!pair.Source.IsAi && !pair.Target.IsAi)
            {
                if (pair.Source.BreathType is VSMBreathType breathType)
                {
                    if (!pair.Target.SetBreathType(breathType))
                    {
                        return false;
                    }
                }
            }

            // Mode and exhalation are nullable on the source; a missing value leaves the target's
            // setting as it was.
            if (pair.Source.BreathMode is VSMBreathMode breathMode)
            {
                if (!pair.Target.SetBreathMode(breathMode))
                {
                    return false;
                }
            }

            if (pair.Source.BreathExhalation is int breathExhalation)
            {
                if (!pair.Target.SetBreathExhalation(breathExhalation))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// 歌唱スキルがコピー可能であるか判定する
        /// </summary>
        /// <param name="pair">コピー先MIDIパートとコピー元MIDIパート</param>
        private static bool CanCopySingingSkill(Pair<WIVSMMidiPart> pair)
        {
            return !pair.Source.IsAi && !pair.Target.IsAi;
        }

        /// <summary>
        /// 歌唱スキルをコピーする
        /// </summary>
        /// <param name="pair">コピー先MIDIパートとコピー元MIDIパート</param>
        private static bool CopySingingSkill(Pair<WIVSMMidiPart> pair)
        {
            if (!CanCopySingingSkill(pair))
            {
                return true;
            }
            
            // Bypass state and plugin ID are copied before the effect objects are checked. If
            // either side has no effect object, the method returns true after those two writes.
            bool isBypassed = pair.Source.IsBypassed(VSMMidiEffectType.SingingSkill);
            if (!pair.Target.SetBypass(VSMMidiEffectType.SingingSkill, isBypassed))
            {
                return false;
            }

            if (!pair.Target.SetSingingSkillPluginID(pair.Source.SingingSkillPluginID))
            {
                return false;
            }

            if (pair.Target.SingingSkillEffect is not {} targetSingingSkillEffect
                || pair.Source.SingingSkillEffect is not {} sourceSingingSkillEffect)
            {
                return true;
            }

            // Skill and amount are copied from the source's effect object to the target's.
            var skill = sourceSingingSkillEffect.Skill;
            if (!targetSingingSkillEffect.SetSkill(skill))
            {
                return false;
            }

            var amount = sourceSingingSkillEffect.Amount;
            if (!targetSingingSkillEffect.SetAmount(amount))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// ボイスカラーがコピー可能であるか判定する
        /// </summary>
        /// <param name="pair">コピー先MIDIパートとコピー元MIDIパート</param>
        private static bool CanCopyVoiceColor(Pair<WIVSMMidiPart> pair)
        {
            return pair.Source.IsAi == pair.Target.IsAi;
        }

        /// <summary>
        /// ボイスカラーをコピーする
        /// </summary>
        /// <param name="pair">コピー先MIDIパートとコピー元MIDIパート</param>
        private static bool CopyVoiceColor(Pair<WIVSMMidiPart> pair)
        {
            if (!CanCopyVoiceColor(pair))
            {
                return true;
            }
            
            bool isBypassed = pair.Source.IsBypassed(VSMMidiEffectType.VoiceColor);
            if (!pair.Target.SetBypass(VSMMidiEffectType.VoiceColor, isBypassed))
            {
                return false;
            }

            // Every VSMVoiceColor value is copied in turn, and the first failing write stops the
            // copy.
            foreach (VSMVoiceColor voiceColor in Enum.GetValues(typeof(VSMVoiceColor)))
            {
                if (!pair.Target.SetVoiceColor(voiceColor, pair.Source.VoiceColorValue(voiceColor)))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// テイクがコピー可能であるか判定する
        /// </summary>
        /// <param name="pair">コピー先MIDIパートとコピー元MIDIパート</param>
        private static bool CanCopyTake(Pair<WIVSMMidiPart> pair)
        {
            return pair.Source.IsAi && pair.Target.IsAi;
        }

        /// <summary>
        /// テイクをコピーする
        /// </summary>
        /// <param name="pair">コピー先MIDIパートとコピー元MIDIパート</param>
        private static bool CopyTake(Pair<WIVSMMidiPart> pair)
        {
            // Repeats the CanCopyTake condition, so a mismatched pair returns true with no change.
            if (!pair.Source.IsAi || !pair.Target.IsAi)
            {
                return true;
            }

            return pair.Target.SetTake(pair.Source.TakeLane);
        }

        /// <summary>
        /// オーディオ効果をコピーする
        /// </summary>
        /// <param name="pair">コピー先パートとコピー元パート</param>
        private static bool CopyAudioEffect(Pair<WIVSMPart> pair)
        {
            if (pair.Target.EffectManager is { } targetEffectManager
                && pair.Source.EffectManager is { } sourceEffectManager)
            {
                // Non-virtual effects are removed before the source count is checked. A source
                // with no effects therefore leaves the target with only its virtual effects.
                targetEffectManager.RemoveNonVirtualAudioEffects();

                if (sourceEffectManager.NumAudioEffect == 0)
                {
                    return true;
                }
            
                ulong index = 0;
                foreach (var sourceAudioEffect in sourceEffectManager.AudioEffects)
                {
                    // Virtual source effects are skipped without advancing index. E.g. a source
                    // list [virtual, A, B] inserts A at index 0 and B at index 1.
                    if (Ralleria.VOCALOID.VEM.WEffectController.IsVirtualEffect(sourceAudioEffect.Id))
                    {
                        continue;
                    }

                    var targetAudioEffect = targetEffectManager.InsertAudioEffect(index, sourceAudioEffect.Id);
                    if (targetAudioEffect == null)
                    {
                        return false;
                    }

                    if (!targetAudioEffect.SetBypass(sourceAudioEffect.IsBypassed))
                    {
                        return false;
                    }

                    // Folded state is copied directly, and each source effect value is added one
                    // by one; a null result from AddValue fails the copy.
                    targetAudioEffect.IsFolded = sourceAudioEffect.IsFolded;
                    foreach (var effectValue in sourceAudioEffect.GetEffectValues)
                    {
                        if (targetAudioEffect.AddValue(effectValue) == null)
                        {
                            return false;
                        }
                    }
                    index++;
                }
                return true;
            }

            // Reached when either part has no effect manager, and reported as failure.
            return false;
        }

        /// <summary>
        /// オーディオパートのプロパティをコピーする
        /// </summary>
        /// <param name="vsmSequence">シーケンス</param>
        /// <param name="pair">コピー先パートとコピー元パート</param>
        /// <param name="property">プロパティ</param>
        private static (bool, bool) CopyAudioPartProperty(WIVSMSequence? vsmSequence, Pair<WIVSMPart> pair, PartProperty property)
        {
            // Returns (success, changed). A missing sequence, or a pair that is not two audio
            // parts, gives (false, false).
            if (vsmSequence is null || GetAudioPartPair(pair) is not { } audioPartPair)
            {
                return (false, false);
            }

            bool hasChanged = false;

            if (property.HasFlag(PartProperty.VoiceChanger))
            {
                // A null source ID becomes the empty string. The target is written only when its
                // ID differs, e.g. a target ID of null against a null source is set to "".
                string sourceVoiceChangerName = audioPartPair.Source.AiVoiceBankID ?? string.Empty;

                if (audioPartPair.Target.AiVoiceBankID != sourceVoiceChangerName)
                {
                    if (!audioPartPair.Target.SetAiVoiceBankID(sourceVoiceChangerName))
                    {
                        return (false, false);
                    }
                    hasChanged = true;
                }
            }

            if (property.HasFlag(PartProperty.PitchShift))
            {
                // Pitch shift is written only when the two values differ, and each write sets the
                // changed flag.
                int sourcePitchShift = audioPartPair.Source.GetPitchShiftValue();
                int targetPitchShift = audioPartPair.Target.GetPitchShiftValue();

                if (sourcePitchShift != targetPitchShift)
                {
                    if (!audioPartPair.Target.SetPitchShiftValue(sourcePitchShift))
                    {
                        return (false, false);
                    }
                    hasChanged = true;
                }
            }

            if (property.HasFlag(PartProperty.Reverse))
            {
                bool sourceIsReversed = audioPartPair.Source.IsReversed();
                bool targetIsReversed = audioPartPair.Target.IsReversed();

                if (targetIsReversed != sourceIsReversed)
                {
                    // Reversal is applied through OfflineProcessor.ApplyReverse with the sequence,
                    // and only when the target's reverse state differs from the source's.
                    var retReverse = OfflineProcessor.ApplyReverse(vsmSequence, audioPartPair.Target, sourceIsReversed);
                    if (!retReverse.IsSuccess)
                    {
                        return (false, false);
                    }
                    hasChanged = true;
                }
            }

            return (true, hasChanged);
        }
    }
}
