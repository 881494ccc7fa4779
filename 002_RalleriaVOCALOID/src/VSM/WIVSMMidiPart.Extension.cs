/*
 * Adds managed-side helpers to the MIDI part, built only on its native-backed members such as
 * NumNotes, GetNote, GetNumController, GetController and EffectManager. Notes and controllers are
 * walked by index from zero up to the native count, and indexes that yield no object are skipped.
 * The selection and range queries are LINQ filters over those walks, so every call asks the native
 * side again instead of caching. Effects are reached through GetMidiEffect, which asks the part's
 * effect manager by type. The typed getters fall back to neutral values, and most setters call the
 * native setter only when the requested value differs from the current one.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ralleria.VOCALOID.VSM
{
    public partial class WIVSMMidiPart
    {
        /// <summary>
        /// End of the part in absolute ticks: start plus duration. A part at 480 with a duration of
        /// 1920 ends at 2400. NotesInPart treats this end as exclusive.
        /// </summary>
        public override VSMAbsTick AbsEndTick
        {
            get { return new VSMAbsTick(AbsPosTick.Value + DurationTick.Value); }
        }

        /// <summary>
        /// Each typed effect getter goes through GetMidiEffect and an as-cast. It yields null when
        /// the part has no effect manager, when the manager has no effect of that type, or when the
        /// effect returned is of another class.
        /// </summary>
        public WIVSMSingingSkillEffect? SingingSkillEffect
        {
            get { return GetMidiEffect(VSMMidiEffectType.SingingSkill) as WIVSMSingingSkillEffect; }
        }

        public WIVSMVoiceColorEffect? VoiceColorEffect
        {
            get { return GetMidiEffect(VSMMidiEffectType.VoiceColor) as WIVSMVoiceColorEffect; }
        }

        public WIVSMRobotVoiceEffect? RobotVoiceEffect
        {
            get { return GetMidiEffect(VSMMidiEffectType.RobotVoice) as WIVSMRobotVoiceEffect; }
        }

        public WIVSMBreathEffect? BreathEffect
        {
            get { return GetMidiEffect(VSMMidiEffectType.Breath) as WIVSMBreathEffect; }
        }

        public WIVSMTakeEffect? TakeEffect
        {
            get { return GetMidiEffect(VSMMidiEffectType.Take) as WIVSMTakeEffect; }
        }

        /// <summary>
        /// AIトラック上のパートか
        /// </summary>
        public bool IsAi
        {
            get
            {
                // A part that is placed on no track has no parent, so it counts as not AI.
                WIVSMMidiTrack? parent = this.Parent;
                return parent != null && parent.Type == VSMTrackType.MidiAi;
            }
        }

        /// <summary>
        /// 管理しているノート
        /// </summary>
        public List<WIVSMNote> Notes
        {
            // Builds a new list from NotesEnumerator on every read. The list is a snapshot: adding
            // to it or removing from it does not add or remove notes in the part.
            get { return NotesEnumerator.ToList(); }
        }

        /// <summary>
        /// The notes are in order of position and none starts before the previous one ends (the
        /// state every note edit must leave the part in).
        /// </summary>
        public bool CheckIntegrityNotes()
        {
            // Each note is compared only with the one just before it in index order, so a note
            // that starts exactly at the previous end passes. If the previous note sits at 0 and
            // lasts 480, it ends at 480: a next note at 480 is accepted and one at 479 fails. A
            // part with zero or one note always passes.
            WIVSMNote? prev = null;
            foreach (WIVSMNote note in NotesEnumerator)
            {
                if (prev is not null && note.AbsPosTick < prev.AbsEndTick)
                {
                    return false;
                }
                prev = note;
            }
            return true;
        }

        public IEnumerable<WIVSMNote> NotesEnumerator
        {
            get
            {
                // NumNotes is read again at every loop check and each index goes through GetNote.
                // Notes are therefore produced lazily, in native index order. An index where the
                // native side gives no note is skipped and does not end the walk.
                for (ulong i = 0; i < NumNotes; i++)
                {
                    WIVSMNote? note = GetNote(i);
                    if (note is { })
                    {
                        yield return note;
                    }
                }
            }
        }

        public IEnumerable<WIVSMNote> NotesInPart
        {
            get
            {
                // Keeps notes whose start lies in the half-open range from the part start to
                // AbsEndTick. For a part running from 1920 to 3840, a note at 1920 is kept and a
                // note at 3840 is left out. Only the start is tested, so a note that runs past the
                // end is still kept.
                return NotesEnumerator.Where(note => note.AbsPosTick >= AbsPosTick && note.AbsPosTick < AbsEndTick);
            }
        }

        /// <summary>
        /// 選択されているノートを持っているか
        /// </summary>
        public bool HasSelectedNote
        {
            // Any stops at the first selected note, so this answers yes or no without counting the
            // whole selection as NumSelectedNotes does.
            get { return SelectedNotesEnumerator.Any(); }
        }

        /// <summary>
        /// 選択されているノートのリスト
        /// </summary>
        public List<WIVSMNote> SelectedNotes
        {
            get { return SelectedNotesEnumerator.ToList(); }
        }

        public IEnumerable<WIVSMNote> SelectedNotesEnumerator
        {
            get
            {
                return NotesEnumerator.Where(note => note.IsSelected);
            }
        }

        /// <summary>
        /// 選択されているノートの数
        /// </summary>
        public int NumSelectedNotes
        {
            get { return SelectedNotesEnumerator.Count(); }
        }

        /// <summary>
        /// 連続して選択されているノートが存在するか
        /// </summary>
        public bool HasStraightSelectedNote
        {
            get
            {
                if (NumNotes == 0)
                {
                    return false;
                }

                // Scans in index order through three phases: before the first selected note,
                // inside the first run of selected notes, and after that run ends. A selected note
                // found in the third phase means the selection is split, so the result is false.
                // No selected note at all also gives false. Selection flags [no, yes, yes, no]
                // give true, and [yes, no, yes] give false.
                bool isSelectedStarted = false;
                bool isSelecting = false;
                foreach (var note in Notes)
                {
                    if (isSelectedStarted == false)
                    {
                        if (note.IsSelected)
                        {
                            isSelectedStarted = true;
                            isSelecting = true;
                        }
                        continue;
                    }
                    else if (isSelectedStarted == true && isSelecting == true)
                    {
                        if (note.IsSelected == false)
                        {
                            isSelecting = false;
                        }
                        continue;
                    }
                    else if (note.IsSelected)
                    {
                        return false;
                    }
                }
                if (isSelectedStarted == false)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// 連続して選択されているノートを選択順に返す
        /// </summary>
        public List<WIVSMNote> StraightSelectedNote
        {
            get
            {
                // Runs the same three-phase scan as HasStraightSelectedNote but collects the notes
                // of the first selected run. A selected note after the run has ended clears the
                // list, so a split selection returns an empty list, just as having no selection
                // does. Flags [no, yes, yes, no] return the two middle notes.
                List<WIVSMNote> notes = new List<WIVSMNote>();
                if (NumNotes == 0)
                {
                    return notes;
                }

                bool isSelectedStarted = false;
                bool isSelecting = false;
                foreach (var note in Notes)
                {
                    if (isSelectedStarted == false)
                    {
                        if (note.IsSelected)
                        {
                            isSelectedStarted = true;
                            isSelecting = true;
                            notes.Add(note);
                        }
                        continue;
                    }
                    else if (isSelectedStarted == true && isSelecting == true)
                    {
                        if (note.IsSelected)
                        {
                            notes.Add(note);
                        }
                        else
                        {
                            isSelecting = false;
                        }
                        continue;
                    }
                    else if (note.IsSelected)
                    {
                        notes.Clear();
                        break;
                    }
                }
                return notes;
            }
        }

        /// <summary>
        /// 選択されている最初のノート
        /// </summary>
        public WIVSMNote? FirstSelectedNote
        {
            get { return SelectedNotesEnumerator.FirstOrDefault(); }
        }

        /// <summary>
        /// 選択されている最後のノート
        /// </summary>
        public WIVSMNote? LastSelectedNote
        {
            // LastOrDefault has to walk every note of the part to find the last selected one.
            get { return SelectedNotesEnumerator.LastOrDefault(); }
        }

        /// <summary>
        /// 範囲内の先頭ノート
        /// </summary>
        public WIVSMNote? FirstNoteWithin
        {
            // Because this goes through NotesInPart, a note starting exactly at AbsEndTick does
            // not count. The result is null when no note starts within the range.
            get { return NotesInPart.FirstOrDefault(); }
        }

        /// <summary>
        /// ノートを全て削除する
        /// </summary>
        public bool RemoveAllNotes()
        {
            // Always takes index 0 and removes it, so the loop never depends on indexes shifting
            // after a removal. It stops with false at the first read that gives no note, or at the
            // first removal the native side refuses. Notes not yet removed stay in the part. An
            // empty part returns true at once.
            while (NumNotes > 0)
            {
                WIVSMNote? note = GetNote(0);
                if (note == null)
                {
                    return false;
                }
                if (!RemoveNote(note))
                {
                    return false;
                }
            }
            return true;
        }

        public IEnumerable<BreathComboBoxItem> AvailableBreathItems
        {
            get
            {
                // On an AI track only breath modes are offered, and Type keeps its default.
                // Otherwise every breath type is paired with every breath mode, type first. With
                // two types and three modes the items run (type0, mode0), (type0, mode1), (type0,
                // mode2), (type1, mode0) and so on. Items are created anew on each enumeration.
                if (IsAi)
                {
                    foreach (VSMBreathMode mode in Enum.GetValues(typeof(VSMBreathMode)))
                    {
                        yield return new BreathComboBoxItem { Mode = mode };
                    }
                }
                else
                {
                    foreach (VSMBreathType type in Enum.GetValues(typeof(VSMBreathType)))
                    {
                        foreach (VSMBreathMode mode in Enum.GetValues(typeof(VSMBreathMode)))
                        {
                            yield return new BreathComboBoxItem { Mode = mode, Type = type };
                        }
                    }
                }
            }
        }

        public IEnumerable<WIVSMMidiController> GetControlParametersEnumerator(VSMControllerType type)
        {
            // Uses the same lazy pattern as NotesEnumerator, for one controller type. The count is
            // re-read at each loop check, and indexes that yield no controller are skipped.
            for (ulong i = 0; i < GetNumController(type); i++)
            {
                WIVSMMidiController? controller = GetController(type, i);
                if (controller is { })
                {
                    yield return controller;
                }
            }
        }

        public List<WIVSMMidiController> SelectedMidiController(VSMControllerType type)
        {
            return SelectedMidiControllerEnumerator(type).ToList();
        }

        public IEnumerable<WIVSMMidiController> SelectedMidiControllerEnumerator(VSMControllerType type)
        {
            // SelectedMidiController, SelectedMidiControllerEnumerator and the
            // SelectedControlParameter members all filter this same enumeration on Selected. They
            // give the same controllers in the same native index order.
            return GetControlParametersEnumerator(type).Where(controller => controller.Selected);
        }

        public bool HasSelectedBreakPoint(VSMControllerType type)
        {
            return SelectedControlParameterEnumerator(type).Any();
        }

        public int NumSelectedControlParameter(VSMControllerType type)
        {
            return SelectedControlParameterEnumerator(type).Count();
        }

        public List<WIVSMMidiController> SelectedControlParameter(VSMControllerType type)
        {
            return SelectedControlParameterEnumerator(type).ToList();
        }

        public IEnumerable<WIVSMMidiController> SelectedControlParameterEnumerator(VSMControllerType type)
        {
            return GetControlParametersEnumerator(type).Where(controller => controller.Selected);
        }

        public WIVSMMidiController? HeadSelectedControlParameter(VSMControllerType type)
        {
            // The head is the first selected controller in native index order, or null when no
            // controller of that type is selected.
            return SelectedMidiControllerEnumerator(type).FirstOrDefault();
        }

        /// <summary>
        /// 第1ノートを再生時間2秒を目安に切り出する相対時刻の範囲を返す
        /// </summary>
        public VSMRelTickRange? RelTickRangeForStylePreview()
        {
            // Returns null when the part belongs to no sequence, has no notes, or index 0 gives no
            // note.
            WIVSMSequence? sequence = this.Sequence;
            if (sequence == null)
            {
                return null;
            }

            if (NumNotes == 0)
            {
                return null;
            }
            WIVSMNote? note = this.GetNote(0);
            if (note == null)
            {
                return null;
            }

            // Both ends are made relative to the part start. Take a part at 1920 with its first
            // note at 2400, and suppose GetTickFromTime returns 3840 for that note start and 2.
            // The range is then 480 to 1920.
            VSMAbsTick endTick = sequence.GetTickFromTime(note.AbsPosTick, 2);
            return new VSMRelTickRange(note.AbsPosTick - this.AbsPosTick, endTick - this.AbsPosTick);
        }

        /// <summary>
        /// MIDIエフェクトを取得する
        /// </summary>
        public WIVSMMidiEffect? GetMidiEffect(VSMMidiEffectType type)
        {
            // A null from a missing effect manager and a null from the manager's lookup both reach
            // the caller unchanged, so callers cannot tell the two apart.
            WIVSMEffectManager? effectManager = EffectManager;
            if (effectManager == null)
            {
                return null;
            }
            return effectManager.GetMidiEffectByType(type);
        }

        /// <summary>
        /// MIDIエフェクトのパラメータを補完する
        /// </summary>
        public bool ComplementMidiEffectParameters()
        {
            // Walks every value of VSMMidiEffectType in enum order. It stops with false at the
            // first type the part has no effect for, or whose Complement call fails. Effects
            // handled before that point keep their complemented parameters.
            foreach (VSMMidiEffectType type in Enum.GetValues(typeof(VSMMidiEffectType)))
            {
                WIVSMMidiEffect? midiEffect = GetMidiEffect(type);
                if (midiEffect == null)
                {
                    return false;
                }
                if (!WIVSMEffectManager.Complement(midiEffect))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// PartのRobotVoiceModeを設定する。加えて、スクリプトファイルパスも設定する
        /// </summary>
        public bool SetRobotVoiceMode(VSMRobotVoiceMode robotVoiceMode)
        {
            WIVSMRobotVoiceEffect? effect = this.RobotVoiceEffect;
            // Unlike the breath setters, a part without a robot voice effect returns true with
            // nothing changed, as does asking for the current mode. The script path is
            // complemented only after the mode change succeeds, so a refused mode change leaves
            // the path untouched.
            if (effect != null && robotVoiceMode != effect.RobotVoiceMode)
            {
                if (!effect.SetRobotVoiceMode(robotVoiceMode))
                {
                    return false;
                }

                if (!effect.ComplementScriptFilePath())
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// RobotVoiceEffectのRobotVoiceModeを返す
        /// </summary>
        public VSMRobotVoiceMode RobotVoiceMode
        {
            get
            {
                WIVSMRobotVoiceEffect? effect = this.RobotVoiceEffect;
                // Reports Normal when there is no robot voice effect, so a result of Normal does
                // not show that the effect exists.
                return effect != null ? effect.RobotVoiceMode : VSMRobotVoiceMode.Normal;
            }
        }

        /// <summary>
        /// PartのBreathModeを設定する。
        /// </summary>
        public bool SetBreathMode(VSMBreathMode breathMode)
        {
            WIVSMBreathEffect? effect = GetMidiEffect(VSMMidiEffectType.Breath) as WIVSMBreathEffect;
            if (effect == null)
            {
                return false;
            }
            // The native setter runs only when the mode differs; asking for the current mode
            // returns true without a native call. A part without a breath effect returns false.
            if (effect.BreathMode != breathMode && !effect.SetBreathMode(breathMode))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// PartのBreathTypeを設定する。
        /// </summary>
        public bool SetBreathType(VSMBreathType breathType)
        {
            WIVSMBreathEffect? effect = GetMidiEffect(VSMMidiEffectType.Breath) as WIVSMBreathEffect;
            if (effect == null)
            {
                return false;
            }
            if (effect.BreathType != breathType && !effect.SetBreathType(breathType))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// PartのBreathExhalationを設定する。
        /// </summary>
        public bool SetBreathExhalation(int exhalation)
        {
            WIVSMBreathEffect? effect = GetMidiEffect(VSMMidiEffectType.Breath) as WIVSMBreathEffect;
            if (effect == null)
            {
                return false;
            }
            // Follows the same pattern as SetBreathMode: an unchanged exhalation returns true
            // without reaching the effect.
            if (exhalation != effect.Exhalation && !effect.SetExhalation(exhalation))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// BreathEffect.BreathModeを返す
        /// </summary>
        public VSMBreathMode? BreathMode
        {
            get
            {
                WIVSMBreathEffect? effect = GetMidiEffect(VSMMidiEffectType.Breath) as WIVSMBreathEffect;
                // Null here means the part has no breath effect, which keeps that case apart from
                // every real mode value.
                return effect != null ? effect.BreathMode : null;
            }
        }

        /// <summary>
        /// BreathEffect.BreathTypeを返す
        /// </summary>
        public VSMBreathType? BreathType
        {
            get
            {
                WIVSMBreathEffect? effect = GetMidiEffect(VSMMidiEffectType.Breath) as WIVSMBreathEffect;
                return effect != null ? effect.BreathType : null;
            }
        }

        /// <summary>
        /// BreathEffect.Exhalationを返す
        /// </summary>
        public int? BreathExhalation
        {
            get
            {
                WIVSMBreathEffect? effect = GetMidiEffect(VSMMidiEffectType.Breath) as WIVSMBreathEffect;
                return effect != null ? effect.Exhalation : null;
            }
        }

        /// <summary>
        /// SingingSkillEffectのプラグインIDを返す
        /// </summary>
        public string SingingSkillPluginID
        {
            get
            {
                WIVSMSingingSkillEffect? effect = GetMidiEffect(VSMMidiEffectType.SingingSkill) as WIVSMSingingSkillEffect;
                // An empty string stands for a part that has no singing skill effect.
                return effect != null ? effect.PluginID : "";
            }
        }

        /// <summary>
        /// PartのSingingSkillEffectのプラグインIDを設定する
        /// </summary>
        public bool SetSingingSkillPluginID(string pluginID)
        {
            WIVSMSingingSkillEffect? effect = GetMidiEffect(VSMMidiEffectType.SingingSkill) as WIVSMSingingSkillEffect;
            if (effect == null)
            {
                return false;
            }
            // Unlike the breath and take setters, the plugin ID is passed to the effect even when
            // it equals the current one.
            return effect.SetPluginID(pluginID);
        }

        /// <summary>
        /// VoiceColorEffectのvoiceColorValueを返す
        /// </summary>
        public int VoiceColorValue(VSMVoiceColor voiceColor)
        {
            WIVSMVoiceColorEffect? effect = GetMidiEffect(VSMMidiEffectType.VoiceColor) as WIVSMVoiceColorEffect;
            // Returns 0 for a part without a voice color effect, so that case cannot be told apart
            // from a stored value of 0.
            return effect != null ? effect.VoiceColorValue(voiceColor) : 0;
        }

        /// <summary>
        /// PartのVoiceColorValueを設定する
        /// </summary>
        public bool SetVoiceColor(VSMVoiceColor voiceColor, int value)
        {
            WIVSMVoiceColorEffect? effect = GetMidiEffect(VSMMidiEffectType.VoiceColor) as WIVSMVoiceColorEffect;
            if (effect == null)
            {
                return false;
            }
            // The value is passed on even when it equals the current one, and no range check
            // happens on this side.
            return effect.SetVoiceColorValue(voiceColor, value);
        }

        /// <summary>
        /// PartのLaneを設定する
        /// </summary>
        public bool SetTake(int lane)
        {
            WIVSMTakeEffect? effect = GetMidiEffect(VSMMidiEffectType.Take) as WIVSMTakeEffect;
            if (effect == null)
            {
                return false;
            }
            // The lane is changed only when it differs. A part without a take effect returns
            // false.
            if (effect.Lane != lane && !effect.SetLane(lane))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// TakeEffectのLaneのプロパティ
        /// </summary>
        public int TakeLane
        {
            get
            {
                WIVSMTakeEffect? effect = GetMidiEffect(VSMMidiEffectType.Take) as WIVSMTakeEffect;
                return effect != null ? effect.Lane : 0;
            }
        }

        /// <summary>
        /// MIDIエフェクトのBypassを設定する
        /// </summary>
        public bool SetBypass(VSMMidiEffectType midiEffectType, bool isBypassed)
        {
            // Looks the effect up through the effect manager directly, as GetMidiEffect does.
            // Either lookup failing returns false. A bypass state that is already as requested
            // returns true without a native call.
            WIVSMEffectManager? effectManager = EffectManager;
            if (effectManager == null)
            {
                return false;
            }
            WIVSMMidiEffect? midiEffect = effectManager.GetMidiEffectByType(midiEffectType);
            if (midiEffect == null)
            {
                return false;
            }
            if (midiEffect.IsBypassed != isBypassed && !midiEffect.SetBypass(isBypassed))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// MIDIエフェクトのバイパス状態を返す
        /// </summary>
        public bool IsBypassed(VSMMidiEffectType midiEffectType)
        {
            WIVSMMidiEffect? midiEffect = GetMidiEffect(midiEffectType);
            if (midiEffect == null)
            {
                // A part that lacks the effect reads as not bypassed.
                return false;
            }
            return midiEffect.IsBypassed;
        }
    }
}
