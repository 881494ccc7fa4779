/*
 * Turns a clip into a new part in the track editor's sequence, on the given track if its type
 * matches or on a newly added track otherwise. MIDI and audio clips take separate import paths,
 * and each path does all of its edits inside one Transaction, setting its Result to false on any
 * failure. A chain of Apply methods copies the clip's data into the new part: style, voice banks,
 * effects, notes with their expressions, vibrato, DVQM and singing skill, and controllers. Each
 * Apply method returns false at its first failed step, and the caller passes that on. Only after
 * the transaction block completes is the new part selected, made active and scrolled into view.
 */
using System;
using System.Collections.Generic;
using PPT = Ralleria.VOCALOID.VSM.VSMTrackType;
using Ralleria.VOCALOID.VSM;
using Ralleria.VOCALOID.VMM;
using Ralleria.VOCALOID.VDM;
using Ralleria.VOCALOID.VSStyle;
using System.Linq;
using Clip = Ralleria.VOCALOID.VMM.Clip;
using Effect = Ralleria.VOCALOID.VMM.Effect;
using Ralleria.VOCALOID.Analytics;
using Ralleria.VOCALOID.MusicalEditor;


namespace Ralleria.VOCALOID.TrackEditor
{
    /// <summary>
    /// Holds no instance state; every member is static and works only through the view model, the
    /// sequence and the application-wide managers it is given or reads.
    /// </summary>
    public static class MediaImporter
    {
        /// <summary>
        /// Evaluates to null when there is no current application or its main window is another
        /// type, so the ScrollToPart calls written with ?. are skipped in that case.
        /// </summary>
        private static MainWindow MainWindow => System.Windows.Application.Current?.MainWindow as MainWindow;

        /// <summary>
        /// Entry point for a clip dropped or pasted at insertPosTick; a null track means a new
        /// track of the matching kind is created.
        /// </summary>
        public static void InsertClip(TrackEditorViewModel vm, Clip? clip, WIVSMTrack? track, VSMAbsTick insertPosTick)
        {
            if (vm == null) return;
            if (clip == null) return;
            if (track != null)
            {
                // A track of the wrong kind aborts the insert with no message and no analytics
                // call.
                if (!track.IsEqualType(clip.PartType))
                    return;
            }

            switch (clip.PartType)
            {
                case VMMPartType.Midi:
                case VMMPartType.MidiAi:
                    var midiPart = clip.MidiPart;
                    if (midiPart == null) return;
                    // The MIDI path limits the drop position here using the part's duration, while
                    // the audio path limits it later inside ImportWaveMedia with a zero length.
                    var importPosTick = vm.LimitOfDropPosition(insertPosTick, (VSMRelTick)(long)midiPart.Duration);
                    ImportMidiMedia(vm, track, importPosTick, clip);
                    break;
                case VMMPartType.Audio:
                    ImportWaveMedia(vm, track, insertPosTick, clip);
                    break;
                case VMMPartType.Unknown:
                default:
                    break;
            }

            // Reached for every part type, Unknown included, and whether or not the import itself
            // succeeded; only a MIDI clip with a null MidiPart skips it.
            AnalyticsController.Instance.SendPastedMedia(clip);
        }

        /// <summary>
        /// Requires the view model's Sequence to be a Sequence and the clip to be MIDI or MIDI AI
        /// with a non-null MidiPart; otherwise it returns without touching anything.
        /// </summary>
        private static void ImportMidiMedia(TrackEditorViewModel? vm, WIVSMTrack? track, VSMAbsTick importPosTick, Clip? clip)
        {
            if (vm?.Sequence is not Sequence sequence ||
                clip is not { PartType: VMMPartType.Midi or VMMPartType.MidiAi, MidiPart: MidiPart media })
                return;

            // The clip keeps its own track kind unless the database reports zero banks of that
            // kind, in which case the other kind is used; e.g. a MidiAi clip with NumAiVoiceBanks
            // 0 gets a Midi track. A null DatabaseManager doesn't match the zero pattern, so the
            // clip keeps its kind.
            var trackType = clip.PartType switch
            {
                VMMPartType.MidiAi => App.DatabaseManager is not { NumAiVoiceBanks: 0 } ? PPT.MidiAi : PPT.Midi,
                VMMPartType.Midi => App.DatabaseManager is not { NumVoiceBanks: 0 } ? PPT.Midi : PPT.MidiAi,
                _ => (PPT?)null
            };
            // Unwraps the nullable choice into a plain value for AddTrack.
            if (trackType is not { } type)
                return;

            // Filled inside the transaction and read after it for selection and activation.
            var insertedParts = new List<WIVSMPart>();

            // Every return inside this block leaves the whole method, so the selection and
            // scrolling below only run when every step succeeded.
            using (var transaction = new Transaction(vm.VSMSequence))
            {
                WIVSMMidiTrack targetTrack;
                if (track != null)
                    targetTrack = new WIVSMMidiTrack(track);
                else
                {
                    // A LiteLimit result gets a warning that the track couldn't be added; any
                    // other failure, or a new track that isn't a MIDI track, gets the general MIDI
                    // track error.
                    var (newTrack, result) = vm.AddTrack(type, true);
                    if (newTrack is not WIVSMMidiTrack { } midiTrack || result != AddTrackResult.NoError)
                    {
                        if (result != AddTrackResult.LiteLimit)
                            MessageBoxDeliverer.GeneralError(Properties.Resources.MsgBox_Add_MidiTrack_Error);
                        else
                            MessageBoxDeliverer.GeneralWarning(Properties.Resources.MsgBox_TrackCouldNotBeAdded);

                        transaction.Result = false;
                        return;
                    }

                    targetTrack = midiTrack;
                }

                // The part length comes from the clip's MIDI duration, and the clip name becomes
                // the part name.
                var vsmPart = targetTrack.InsertPart(importPosTick, new VSMRelTick(media.Duration), clip.Name);
                if (vsmPart == null)
                {
                    transaction.Result = false;
                    return;
                }

                insertedParts.Add(vsmPart);

                // The assignment inside the condition stores each step's outcome in
                // transaction.Result and tests it in one go; the same form repeats below.
                if (!(transaction.Result = ApplyMidiPart(media, vsmPart))) return;

                // The clip's key is turned into a semitone shift applied to every note, clamped to
                // the MIDI range 0..127; e.g. note 120 shifted by +12 gives 132, stored as 127,
                // and note 5 shifted by -7 gives -2, stored as 0.
                var halfTonesFromKeyOffset = Media.MediaViewModel.KeyOffset(clip.PartKey);

                if (halfTonesFromKeyOffset != 0)
                {
                    // The note count is read once before the loop; null notes are skipped rather
                    // than treated as failures.
                    for (ulong i = 0, noteCount = vsmPart.NumNotes; i < noteCount; ++i)
                    {
                        var note = vsmPart.GetNote(i);
                        if (note != null)
                        {
                            var noteNumber = note.NoteNumber + halfTonesFromKeyOffset;
                            if (noteNumber < 0) noteNumber = 0;
                            if (noteNumber > 127) noteNumber = 127;

                            if (!(transaction.Result = note.SetNoteNumber(noteNumber))) return;
                        }
                    }
                }

                // Runs after the notes were inserted and transposed, so it covers every note of
                // the part.
                if (!(transaction.Result = vsmPart.SetDvqmToAllNotes(false))) return;

                if (!(transaction.Result = vsmPart.ComplementMidiEffectParameters())) return;

                // If either the style name or the preset ID copied by ApplyMidiPart is empty, both
                // are replaced by the plain style; with no StyleManager or no plain style they
                // stay as they are.
                if (string.IsNullOrEmpty(vsmPart.StyleName) || string.IsNullOrEmpty(vsmPart.StylePresetID))
                {
                    if (App.StyleManager?.PlainStyle is { } plainStyle)
                    {
                        if (!(transaction.Result = vsmPart.SetStyleName(plainStyle.Name))) return;
                        if (!(transaction.Result = vsmPart.SetStylePresetID(plainStyle.Id))) return;
                    }
                }

                // Their results aren't checked, so these two calls can't change
                // transaction.Result.
                vsmPart.ResetLyrics();
                vsmPart.ResetPhonemes();
            }

            // The selection change is wrapped in a SelectionNotifier scope, and the new part
            // replaces any previous selection.
            using (new SelectionNotifier(sequence))
            {
                if (insertedParts.Count > 0)
                    sequence.SelectPartsAndDeselectOtherParts(insertedParts);
            }

            // At most one part is inserted per call, so the first entry is the new part; it
            // becomes active and the main window scrolls so the part's head is at the left.
            var activatedPart = insertedParts.FirstOrDefault();
            if (activatedPart != null)
            {
                sequence.SetActivePartAndTrack(activatedPart);
                MainWindow?.ScrollToPart(activatedPart, PartScrollType.PartHeadLeft);
            }
        }

        /// <summary>
        /// Needs a Sequence whose VSMSequence is a WIVSMSequence; the clip checks are done inside
        /// the transaction, so an invalid clip ends with Result set to false.
        /// </summary>
        private static void ImportWaveMedia(TrackEditorViewModel? vm, WIVSMTrack? track, VSMAbsTick importPosTick, Clip? clip)
        {
            if (vm?.Sequence is not Sequence { VSMSequence: WIVSMSequence vsmSequence } sequence)
                return;

            var insertedParts = new List<WIVSMPart>();

            using (var transaction = new Transaction(vsmSequence))
            {
                if (clip?.PartType != VMMPartType.Audio)
                {
                    transaction.Result = false;
                    return;
                }

                var audioPart = clip.AudioPart;
                if (audioPart == null)
                {
                    transaction.Result = false;
                    return;
                }

                var wavFile = audioPart.WavFilePath;
                if (string.IsNullOrEmpty(wavFile))
                {
                    transaction.Result = false;
                    return;
                }

                // Any nonzero ReadWave result counts as failure and shows the wave loading error
                // before the part or track is created.
                var waveFile = new WaveFile();
                var result = waveFile.ReadWave(wavFile, true);
                if ((uint)result != 0)
                {
                    MessageBoxDeliverer.GeneralError(Properties.Resources.MsgBox_Load_WavFile_Error);
                    transaction.Result = false;
                    return;
                }

                WIVSMAudioTrack vsmAudioTrack;
                if (track != null)
                    vsmAudioTrack = new WIVSMAudioTrack(track);
                else
                {
                    // Unlike the MIDI path, every AddTrack error, LiteLimit included, gets the
                    // same warning.
                    var (newTrack, result_) = vm.AddTrack(PPT.Audio, true);
                    if (result_ != AddTrackResult.NoError)
                    {
                        MessageBoxDeliverer.GeneralWarning(Properties.Resources.MsgBox_TrackCouldNotBeAdded);
                        transaction.Result = false;
                        return;
                    }
                    // A track that was added but isn't an audio track gets the separate audio
                    // track error.
                    if (newTrack == null || newTrack is not WIVSMAudioTrack vsmTrack)
                    {
                        MessageBoxDeliverer.GeneralError(Properties.Resources.MsgBox_Add_AudioTrack_Error);
                        transaction.Result = false;
                        return;
                    }

                    vsmAudioTrack = vsmTrack;
                }

                // The position is limited only after the track exists, and a zero length is passed
                // for the part.
                importPosTick = vm.LimitOfDropPosition(importPosTick, VSMRelTick.Zero);

                var playTime = waveFile.PlayTimeSec;
                // GetTickFromTime gives the absolute tick reached after playTime seconds from the
                // start tick, so subtracting the start leaves the part's length in ticks; e.g. a
                // start of 1920 and an end of 5760 give a length of 3840.
                var playingTime = vsmSequence.GetTickFromTime(importPosTick, playTime) - importPosTick;

                var part = vsmAudioTrack.InsertPart(importPosTick, clip.Name);
                if (part == null)
                {
                    transaction.Result = false;
                    return;
                }

                insertedParts.Add(part);
                // The region covers the whole wave, from 0 to the computed length cast to int.
                part.Region = new VSMAudioPartRegion(0, (int)playingTime.Value);

                // This failure sets Result to false explicitly instead of assigning the call's
                // result.
                if (!ApplyAudioPart(audioPart, part))
                {
                    transaction.Result = false;
                    return;
                }

                // The wave path is attached last, with an empty second argument, after the region
                // and effects are set.
                if (!(transaction.Result = part.SetOriginalWaveFile(wavFile, "")))
                    return;
            }

            using (new SelectionNotifier(sequence))
            {
                if (insertedParts.Count > 0)
                    sequence.SelectPartsAndDeselectOtherParts(insertedParts);
            }

            var activatedPart = insertedParts.FirstOrDefault();
            if (activatedPart != null)
            {
                sequence.SetActivePartAndTrack(activatedPart);
                MainWindow?.ScrollToPart(activatedPart, PartScrollType.PartHeadLeft);
            }
        }

        /// <summary>
        /// The results of the two style setters are ignored, while every later step can stop the
        /// import. Voice banks are set before notes, because ApplyMidiPartNotes may derive the
        /// language from the part's voice banks.
        /// </summary>
        private static bool ApplyMidiPart(MidiPart vmmMidiPart, WIVSMMidiPart vsmMidiPart)
        {
            vsmMidiPart.SetStyleName(vmmMidiPart.StyleName);
            vsmMidiPart.SetStylePresetID(vmmMidiPart.StylePresetID);

            if (!ApplyMidiPartVoiceBankID(vmmMidiPart, vsmMidiPart))
                return false;

            if (!ApplyMidiPartAiVoiceBankID(vmmMidiPart, vsmMidiPart))
                return false;

            if (!ApplyMidiPartEffects(vmmMidiPart, vsmMidiPart))
                return false;

            if (!ApplyMidiPartNotes(vmmMidiPart, vsmMidiPart))
                return false;

            if (!ApplyMidiPartMidiControllers(vmmMidiPart, vsmMidiPart))
                return false;

            return true;
        }

        /// <summary>
        /// An empty ID asks the database for any available bank with language -1; otherwise it asks
        /// for that ID with the clip's language. When nothing is found, or DatabaseManager is null,
        /// the default bank is used.
        /// </summary>
        private static bool ApplyMidiPartVoiceBankID(MidiPart vmmMidiPart, WIVSMMidiPart vsmMidiPart)
        {
            var vmmCompId = vmmMidiPart.VoiceBankID;

            if (string.IsNullOrEmpty(vmmCompId))
            {
                var voiceBank = App.DatabaseManager?.GetAvailableVoiceBank(string.Empty, -1, vmmMidiPart.AiLangIDs);
                if (voiceBank != null)
                    return vsmMidiPart.SetVoiceBankID(voiceBank.CompID);
                else
                {
                    return SetDefaultVoiceBank();
                }
            }
            var mdb = App.DatabaseManager?.GetAvailableVoiceBank(vmmCompId, vmmMidiPart.LangID, vmmMidiPart.AiLangIDs);
            if (mdb != null)
                return vsmMidiPart.SetVoiceBankID(mdb.CompID);
            else
            {
                return SetDefaultVoiceBank();
            }


            // Returns true without changing the part when there is no default bank, so a missing
            // bank alone doesn't fail the import.
            bool SetDefaultVoiceBank()
            {
                var defaultVoiceBank = App.DatabaseManager?.DefaultVoiceBank;
                if (defaultVoiceBank == null)
                    return true;
                if (!vsmMidiPart.SetVoiceBankID(defaultVoiceBank.CompID))
                    return false;

                return true;
            }
        }

        /// <summary>
        /// Mirrors the voice bank lookup for AI banks; an empty ID passes an empty language list,
        /// while a named ID passes the clip's AI language list.
        /// </summary>
        private static bool ApplyMidiPartAiVoiceBankID(MidiPart vmmMidiPart, WIVSMMidiPart vsmMidiPart)
        {
            var vmmCompId = vmmMidiPart.AiVoiceBankID;
            if (string.IsNullOrEmpty(vmmCompId))
            {
                var mdb = App.DatabaseManager?.GetAvailableInSequenceAiVoiceBank(string.Empty, new(),
                    vmmMidiPart.LangID);
                if (mdb != null)
                    return vsmMidiPart.SetAiVoiceBankID(mdb.CompID);
                else
                {
                    return SetDefaultAiVoiceBank();
                }
            }

            {
                var mdb = App.DatabaseManager?.GetAvailableInSequenceAiVoiceBank(vmmCompId, vmmMidiPart.AiLangIDs,
                    vmmMidiPart.LangID);
                if (mdb != null)
                    return vsmMidiPart.SetAiVoiceBankID(mdb.CompID);
                else
                {
                    return SetDefaultAiVoiceBank();
                }
            }

            // As with the standard bank, a missing default AI bank leaves the part unchanged and
            // still reports success.
            bool SetDefaultAiVoiceBank()
            {
                var defaultVoiceBank = App.DatabaseManager?.DefaultAiVoiceBank;
                if (defaultVoiceBank == null)
                    return true;
                if (!vsmMidiPart.SetAiVoiceBankID(defaultVoiceBank.CompID))
                    return false;

                return true;
            }
        }

        /// <summary>
        /// Audio effects are inserted at the same index they had in the clip. MIDI effects aren't
        /// inserted but looked up by ID among those the part already has, so an ID the part lacks
        /// fails the import. Effects with ID "DefaultLyric" are skipped, and any null effect or
        /// empty ID fails.
        /// </summary>
        private static bool ApplyMidiPartEffects(MidiPart vmmMidiPart, WIVSMMidiPart vsmMidiPart)
        {
            var effectManager = vsmMidiPart.EffectManager;
            if (effectManager == null)
                return false;

            for (ulong i = 0; i < vmmMidiPart.NumAudioEffects; ++i)
            {
                var vmmAudEffect = vmmMidiPart.GetAudioEffect(i);

                if (string.IsNullOrEmpty(vmmAudEffect?.ID))
                    return false;

                var vsmAudEffect = effectManager.InsertAudioEffect(i, vmmAudEffect.ID);
                if (vsmAudEffect == null)
                    return false;

                if (!ApplyEffect(vmmAudEffect, vsmAudEffect))
                    return false;
            }

            for (ulong i = 0; i < vmmMidiPart.NumMidiEffects; ++i)
            {
                var vmmMidiEff = vmmMidiPart.GetMidiEffect(i);
                if (vmmMidiEff == null || string.IsNullOrEmpty(vmmMidiEff.ID))
                    return false;

                if (vmmMidiEff.ID == "DefaultLyric")
                    continue;

                var vsmMidiEff = effectManager.GetMidiEffectById(vmmMidiEff.ID);
                if (vsmMidiEff == null)
                    return false;

                if (!ApplyEffect(vmmMidiEff, vsmMidiEff))
                    return false;
            }

            return true;
        }

        private static bool ApplyMidiPartNotes(MidiPart vmmMidiPart, WIVSMMidiPart vsmMidiPart)
        {
            if (vmmMidiPart == null || vsmMidiPart == null)
                return false;

            // Notes are inserted through the musical editor's view model, so the import fails when
            // the main window or its musical editor isn't available.
            var musicalEditorVM = ((System.Windows.Application.Current?.MainWindow as MainWindow)?.xMusicalEditorDiv?.DataContext as MusicalEditorViewModel);
            if (musicalEditorVM == null)
                return false;

            // Decides the part-wide language, with -1 meaning none. MidiAi uses the first AI
            // language, then the AI bank's native language. Midi uses LangID, then the bank's
            // native language. If it is still -1, it falls back to the AI bank when any AI banks
            // exist, otherwise to the standard bank.
            var langId = -1;
            if (vmmMidiPart.Type == VMMPartType.MidiAi)
            {
                var aiLangIDs = vmmMidiPart.AiLangIDs;
                if (aiLangIDs.Count > 0)
                    langId = aiLangIDs[0];

                if (langId == -1)
                    langId = WIVSMMidiPartExtension.NativeLangIDFromAiVoiceBank(vsmMidiPart);
            }
            else
            {
                langId = vmmMidiPart.LangID;
                if (langId == -1)
                    langId = WIVSMMidiPartExtension.NativeLangIDFromVoiceBank(vsmMidiPart);
            }

            if (langId == -1)
            {
                if (App.DatabaseManager is { NumAiVoiceBanks: > 0 })
                    langId = WIVSMMidiPartExtension.NativeLangIDFromAiVoiceBank(vsmMidiPart);
                else
                    langId = WIVSMMidiPartExtension.NativeLangIDFromVoiceBank(vsmMidiPart);
            }

            for (ulong i = 0; i < vmmMidiPart.NumNotes; ++i)
            {
                var vmmNote = vmmMidiPart.GetNote(i);
                if (vmmNote != null)
                {
                    var noteEvent = new VSMNoteEvent()
                    {
                        Duration = vmmNote.Duration,
                        Number = vmmNote.Number,
                        Velocity = vmmNote.Velocity
                    };

                    var noteEx = new VSMNoteExpression()
                    {
                        Accent = vmmNote.Accent,
                        Decay = vmmNote.Decay,
                        BendDepth = vmmNote.BendDepth,
                        BendLength = vmmNote.BendLength,
                        Opening = vmmNote.Opening,
                        RisePort = vmmNote.IsRisePort,
                        FallPort = vmmNote.IsFallPort
                    };

                    var aiNoteEx = new VSMAiNoteExpression()
                    {
                        PitchFine = vmmNote.PitchFine,
                        PitchDriftStart = vmmNote.PitchDriftStart,
                        PitchDriftEnd = vmmNote.PitchDriftEnd,
                        PitchScalingCenter = vmmNote.PitchScalingCenter,
                        PitchScalingOrigin = vmmNote.PitchScalingOrigin,
                        PitchTransitionStart = vmmNote.PitchTransitionStart,
                        PitchTransitionEnd = vmmNote.PitchTransitionEnd,
                        AmplitudeWhole = vmmNote.AmplitudeWhole,
                        AmplitudeStart = vmmNote.AmplitudeStart,
                        AmplitudeEnd = vmmNote.AmplitudeEnd,
                        VibratoLeadingDepth = vmmNote.VibratoLeadingDepth,
                        VibratoFollowingDepth = vmmNote.VibratoFollowingDepth,
                    };

                    var lyrics = vmmNote.Lyric;
                    // A single note with an empty lyric or phoneme fails the whole part, and with
                    // it the import.
                    if (string.IsNullOrEmpty(lyrics))
                        return false;
                    var phoneme = vmmNote.Phoneme;
                    if (string.IsNullOrEmpty(phoneme))
                        return false;

                    var noteLangId = vmmNote.LangID;
                    // A note's own language wins; the part-wide language is used only when the
                    // note has -1.
                    if (noteLangId == -1)
                        noteLangId = langId;

                    // The position is passed as a tick relative to the part's start.
                    var vsmNote = musicalEditorVM.InsertNote(vsmMidiPart, new VSMRelTick(vmmNote.Position),
                        noteEvent, noteEx, aiNoteEx, lyrics, phoneme, true, noteLangId);

                    if (vsmNote == null)
                        return false;

                    // Note-level settings are applied after insertion, since they need the created
                    // WIVSMNote.
                    if (!ApplyNote(vmmNote, vsmNote))
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Visits controller types by casting each index 0..N-1 to the enum, where N is the number
        /// of declared values. Types without a VSM mapping are skipped, not treated as errors, and
        /// so are null events.
        /// </summary>
        private static bool ApplyMidiPartMidiControllers(MidiPart vmmMidiPart, WIVSMMidiPart vsmMidiPart)
        {
            for (int i = 0, typeNum = System.Enum.GetValues(typeof(VMMMidiControllerType)).Length; i < typeNum; ++i)
            {
                var vmmType = (VMMMidiControllerType)i;
                var vmmMidiCon = vmmMidiPart.GetMidiController(vmmType);

                if (vmmMidiCon != null && ConvertMidiControllerType(vmmType, out var vsmType))
                {
                    // Here j is the event count and k the event index.
                    for (ulong j = vmmMidiCon.NumEvents, k = 0; k < j; ++k)
                    {
                        var vmmMidiEvent = vmmMidiCon.GetEvent(k);
                        if (vmmMidiEvent != null)
                        {
                            var vsmCont = vsmMidiPart.InsertController(new(vmmMidiEvent.Position), vsmType, vmmMidiEvent.Value);
                            if (vsmCont == null)
                                return false;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Only effects are copied for audio parts.
        /// </summary>
        private static bool ApplyAudioPart(AudioPart vmmAudioPart, WIVSMAudioPart vsmAudioPart)
        {
            if (!ApplyAudioPartEffects(vmmAudioPart, vsmAudioPart))
                return false;

            return true;
        }

        /// <summary>
        /// Same audio-effect handling as the MIDI path, with each effect inserted at its own index.
        /// </summary>
        private static bool ApplyAudioPartEffects(AudioPart vmmAudioPart, WIVSMAudioPart vsmAudioPart)
        {
            var effectManager = vsmAudioPart.EffectManager;
            if (effectManager == null)
                return false;

            for (ulong i = 0; i < vmmAudioPart.NumAudioEffects; ++i)
            {
                var vmmAudEffect = vmmAudioPart.GetAudioEffect(i);

                if (string.IsNullOrEmpty(vmmAudEffect?.ID))
                    return false;

                var vsmAudEffect = effectManager.InsertAudioEffect(i, vmmAudEffect!.ID);
                if (vsmAudEffect == null)
                    return false;

                if (!ApplyEffect(vmmAudEffect, vsmAudEffect))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Copies every parameter by name into the effect, failing on a null parameter, an empty
        /// name or an unhandled type. The returned value then depends on the effect having a parent
        /// and, for Lua MIDI effects, on completing the script path.
        /// </summary>
        private static bool ApplyEffect(Effect vmmEffect, WIVSMEffect vsmEffect)
        {
            for (ulong i = 0; i < vmmEffect.NumParameters; ++i)
            {
                var vmmParam = vmmEffect.GetParameter(i);

                if (string.IsNullOrEmpty(vmmParam?.Name))
                    return false;

                // "Bypass" is handled apart from the other parameters and must be Int32; only the
                // value 1 turns bypass on, and any other value turns it off.
                if (vmmParam!.Name == "Bypass")
                {
                    if (vmmParam.Type != VMMEffectParameterType.Int32)
                        return false;

                    var bypass = vmmParam.ValueInt == 1;

                    if (!vsmEffect.SetBypass(bypass))
                        return false;
                }
                else
                {
                    switch (vmmParam.Type)
                    {
                        case VMMEffectParameterType.Int32:
                            if (!vsmEffect.ReplaceValueInt(vmmParam.Name, vmmParam.ValueInt))
                                return false;
                            break;
                        case VMMEffectParameterType.Float:
                            if (!vsmEffect.ReplaceValueFloat(vmmParam.Name, vmmParam.ValueFloat))
                                return false;
                            break;
                        case VMMEffectParameterType.String:
                            if (!vsmEffect.ReplaceValueString(vmmParam.Name, vmmParam.ValueString))
                                return false;
                            break;
                        default:
                            return false;
                    }
                }
            }

            if (vsmEffect.Parent == null) return false;

            if ((vsmEffect as IVSMMidiEffectLua) is { } luaEffect)
            {
                if (!luaEffect.ComplementScriptFilePath())
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Steps run in a fixed order, and the first three stop at their first failure. The
        /// singing-skill result is returned only when the note has no direct pitches; otherwise
        /// retFlag ends up holding the last SetDirectPitch result.
        /// </summary>
        private static bool ApplyNote(Note vmmNote, WIVSMNote vsmNote)
        {
            vsmNote.IsProtected = vmmNote.IsProtected;

            var retFlag = vsmNote.SetAiVibratoEnabled(vmmNote.IsAiVibratoEnabled);
            if (!retFlag)
                return false;

            retFlag = ApplyVibrato(vmmNote, vsmNote);
            if (!retFlag)
                return false;

            retFlag = ApplyDvqm(vmmNote, vsmNote);
            if (!retFlag)
                return false;

            retFlag = ApplySingingSkill(vmmNote, vsmNote);

            foreach (var vmmDirectPitch in vmmNote.DirectPitches)
            {
                retFlag = vsmNote.SetDirectPitch(new(vmmDirectPitch.Tick), vmmDirectPitch.Value);
                if (!retFlag)
                    return false;
            }

            return retFlag;
        }

        /// <summary>
        /// A null vibrato or an unmapped vibrato type fails the note. Events are inserted only for
        /// parameter types that map to Depth or Rate, each at its tick relative to the note.
        /// </summary>
        private static bool ApplyVibrato(Note vmmNote, WIVSMNote vsmNote)
        {
            var vmmVibrato = vmmNote.Vibrato;
            if (vmmVibrato == null)
                return false;

            if (!ConvertVibratoType(vmmVibrato.Type, out var type))
                return false;
            vsmNote.VibratoType = type;

            if (!vsmNote.SetVibratoDuration(vmmVibrato.DurationTick))
                return false;

            for (int i = 0, typeNum = System.Enum.GetValues(typeof(VMMVibratoParameterType)).Length; i < typeNum; ++i)
            {
                var vmmParamType = (VMMVibratoParameterType)i;

                if (ConvertToVibratoEventType(vmmParamType, out var vsmType))
                {
                    for (ulong j = vmmVibrato.GetNumParameters(vmmParamType), k = 0; k < j; ++k)
                    {
                        var vmmParam = vmmVibrato.GetVibratoParameter(vmmParamType, k);
                        if (vmmParam != null)
                        {
                            var vsmEvent = vsmNote.InsertVibratoEvent(vmmParam.RelPosTick, vsmType, vmmParam.Value);
                            if (vsmEvent == null)
                                return false;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Name-for-name mapping between the two vibrato enums; an unlisted value returns false
        /// with the output left at None.
        /// </summary>
        private static bool ConvertVibratoType(VMMVibratoType vmmType, out VSMVibratoType vsmType)
        {
            vsmType = VSMVibratoType.None;
            switch (vmmType)
            {
                case VMMVibratoType.Extreme1:
                    vsmType = VSMVibratoType.Extreme_1; return true;
                case VMMVibratoType.Extreme2:
                    vsmType = VSMVibratoType.Extreme_2; return true;
                case VMMVibratoType.Extreme3:
                    vsmType = VSMVibratoType.Extreme_3; return true;
                case VMMVibratoType.Extreme4:
                    vsmType = VSMVibratoType.Extreme_4; return true;
                case VMMVibratoType.Fast1:
                    vsmType = VSMVibratoType.Fast_1; return true;
                case VMMVibratoType.Fast2:
                    vsmType = VSMVibratoType.Fast_2; return true;
                case VMMVibratoType.Fast3:
                    vsmType = VSMVibratoType.Fast_3; return true;
                case VMMVibratoType.Fast4:
                    vsmType = VSMVibratoType.Fast_4; return true;
                case VMMVibratoType.None:
                    vsmType = VSMVibratoType.None; return true;
                case VMMVibratoType.Normal1:
                    vsmType = VSMVibratoType.Normal_1; return true;
                case VMMVibratoType.Normal2:
                    vsmType = VSMVibratoType.Normal_2; return true;
                case VMMVibratoType.Normal3:
                    vsmType = VSMVibratoType.Normal_3; return true;
                case VMMVibratoType.Normal4:
                    vsmType = VSMVibratoType.Normal_4; return true;
                case VMMVibratoType.Slight1:
                    vsmType = VSMVibratoType.Slight_1; return true;
                case VMMVibratoType.Slight2:
                    vsmType = VSMVibratoType.Slight_2; return true;
                case VMMVibratoType.Slight3:
                    vsmType = VSMVibratoType.Slight_3; return true;
                case VMMVibratoType.Slight4:
                    vsmType = VSMVibratoType.Slight_4; return true;
                default: return false;
            }
        }

        /// <summary>
        /// Only Depth and Rate map; any other type returns false, so its parameters are skipped.
        /// </summary>
        private static bool ConvertToVibratoEventType(VMMVibratoParameterType vmmParamType, out VSMVibratoEventType vsmEventType)
        {
            vsmEventType = VSMVibratoEventType.Depth;
            switch (vmmParamType)
            {
                case VMMVibratoParameterType.Depth:
                    vsmEventType = VSMVibratoEventType.Depth; return true;
                case VMMVibratoParameterType.Rate:
                    vsmEventType = VSMVibratoEventType.Rate; return true;
                default: return false;
            }
        }

        /// <summary>
        /// Runs twice, first with true and then with false, once for each of the note's two DVQM
        /// slots; a missing slot or a null CompID fails the note.
        /// </summary>
        private static bool ApplyDvqm(Note vmmNote, WIVSMNote vsmNote)
        {
            for (int i = 0; i < 2; ++i)
            {
                var firstOrSecond = false;
                if (i == 0)
                    firstOrSecond = true;

                var vmmDvqm = vmmNote.Dvqm(firstOrSecond);
                if (vmmDvqm == null)
                    return false;

                var vsmDvqm = vsmNote.GetDvqm(firstOrSecond);
                if (vsmDvqm == null)
                    return false;

                var compId = vmmDvqm.CompID;
                if (compId == null)
                    return false;

                // Empty level names are dropped instead of failing.
                var levelNames = new List<string>();
                for (ulong j = 0, levelCount = vmmDvqm.NumLevelNames; j < levelCount; ++j)
                {
                    var levelName = vmmDvqm.GetLevelName(j);
                    if (string.IsNullOrEmpty(levelName))
                        continue;
                    levelNames.Add(levelName);
                }

                var retFlag1 = vsmDvqm.SetDBIDByCompID(compId);
                var retFlag2 = vsmDvqm.SetNameIDByLevelNames(compId, levelNames);
                // When either lookup fails, speed, top factor and protection are left unset for
                // this slot and the loop moves on without failing. The result of SetProtect is
                // ignored.
                if (retFlag1 && retFlag2)
                {
                    if (!vsmDvqm.SetSpeed(vmmDvqm.Speed))
                        return false;

                    if (!vsmDvqm.SetTopFactor(vmmDvqm.TopFactor))
                        return false;

                    vsmDvqm.SetProtect(vmmDvqm.IsProtected);
                }
            }

            return true;
        }

        /// <summary>
        /// A note without singing-skill data returns false; the duration is set before the pre and
        /// post weights.
        /// </summary>
        private static bool ApplySingingSkill(Note vmmNote, WIVSMNote vsmNote)
        {
            var vmmSingSkill = vmmNote.SingingSkill;
            if (vmmSingSkill == null)
                return false;

            if (!vsmNote.SetHmmWeightDuration(vmmSingSkill.DurationTick))
                return false;

            if (!vsmNote.SetHmmWeight(vmmSingSkill.PreWeight, vmmSingSkill.PostWeight))
                return false;

            return true;
        }

        /// <summary>
        /// Name-for-name mapping between the controller enums; an unlisted type returns false,
        /// which makes the caller skip that controller.
        /// </summary>
        private static bool ConvertMidiControllerType(VMMMidiControllerType vmmType, out VSMControllerType vsmType)
        {
            vsmType = VSMControllerType.Air;
            switch (vmmType)
            {
                case VMMMidiControllerType.Air:
                    vsmType = VSMControllerType.Air;
                    return true;
                case VMMMidiControllerType.Breathiness:
                    vsmType = VSMControllerType.Breathiness;
                    return true;
                case VMMMidiControllerType.Brightness:
                    vsmType = VSMControllerType.Brightness;
                    return true;
                case VMMMidiControllerType.Character:
                    vsmType = VSMControllerType.Character;
                    return true;
                case VMMMidiControllerType.Clearness:
                    vsmType = VSMControllerType.Clearness;
                    return true;
                case VMMMidiControllerType.Dynamics:
                    vsmType = VSMControllerType.Dynamics;
                    return true;
                case VMMMidiControllerType.Exciter:
                    vsmType = VSMControllerType.Exciter;
                    return true;
                case VMMMidiControllerType.Growl:
                    vsmType = VSMControllerType.Growl;
                    return true;
                case VMMMidiControllerType.PitchBend:
                    vsmType = VSMControllerType.PitchBend;
                    return true;
                case VMMMidiControllerType.PitchBendSens:
                    vsmType = VSMControllerType.PitchBendSens;
                    return true;
                case VMMMidiControllerType.Portamento:
                    vsmType = VSMControllerType.Portamento;
                    return true;
                case VMMMidiControllerType.XSynth:
                    vsmType = VSMControllerType.XSynth;
                    return true;
                case VMMMidiControllerType.Expression:
                    vsmType = VSMControllerType.Expression;
                    return true;
                case VMMMidiControllerType.S5Air:
                    vsmType = VSMControllerType.S5Air;
                    return true;
                case VMMMidiControllerType.S5Character:
                    vsmType = VSMControllerType.S5Character;
                    return true;
                default: return false;
            }
        }
    }
}
