/*
 * Finds notes in the active part that start together or overlap, and asks for confirmation in a
 * dialog showing the candidate count against the number of affected notes. On confirmation the
 * results go to the view model's NormalizeNote. The candidates are all notes, or, when some are
 * selected, every note starting within the selected span. Step one pulls same-start groups out of
 * the candidate list, and step two works on the notes that remain.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Ralleria.VOCALOID.Design;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.MusicalEditor

{
    /// <summary>
    /// 選択ノートの正規化を行うコマンドを実装したクラスです。
    /// </summary>
    public class NormalizeNoteCommand : DelegateCommand
    {
        public NormalizeNoteCommand()
        {
            Set(CanExecuteBody, ExecuteBody);
        }

        private bool CanExecuteBody(object parameter)
        {
            WIVSMMidiPart? midiPart = MusicalEditorVM?.ActivePart;
            return midiPart?.Notes.Any() == true;
        }

        private void ExecuteBody(object parameter)
        {
            if (MainWindow is not { } window ||
                MusicalEditorVM is not { } mevm ||
                mevm.ActivePart is not { } midiPart)
            {
                return;
            }

            // With a selection, the span runs from the first selected note's start to the last
            // selected note's end, so unselected notes starting inside it are included too.
            List<WIVSMNote> normalizeTargetList = new Func<List<WIVSMNote>>(() =>
            {
                if (!midiPart.HasSelectedNote)
                {
                    return midiPart.Notes;
                }
                List<WIVSMNote> selectedNotes = new();
                WIVSMNote? firstNote = midiPart.FirstSelectedNote;
                WIVSMNote? lastNote = midiPart.LastSelectedNote;
                if (firstNote is null || lastNote is null)
                {
                    return selectedNotes;
                }
                VSMAbsTickRange absRange = new(firstNote.AbsPosTick, lastNote.AbsEndTick);
                foreach (WIVSMNote note in midiPart.Notes)
                {
                    if (absRange.Contains(note.AbsPosTick))
                    {
                        selectedNotes.Add(note);
                    }
                }
                return selectedNotes;
            }).Invoke();

            // This count is taken before the steps below remove notes, so the dialog receives the
            // original number of candidates.
            int numNormalizingNotes = normalizeTargetList.Count;

            // 正規化処理

            /**
             * 手順1
             * 対象ノートを発音タイミングが接近しているもの同士でグルーピングし、グループ化されなかった
             * ノートをリストの前の方に、グループ化できたノートをリストの後ろの方に配置する
             */
            normalizeTargetList.Sort((l, r) => (int)(long)(l.AbsPosTick - r.AbsPosTick));
            // Maps a start tick to every note sharing it. Each pair is visited in both orders, and
            // the Contains checks stop a note from being added twice.
            Dictionary<VSMAbsTick, List<WIVSMNote>> groupsByPosTicks = new();
            foreach (WIVSMNote left in normalizeTargetList)
            {
                foreach (WIVSMNote right in normalizeTargetList)
                {
                    if (left.Equals(right)) { continue; }
                    if (left.AbsPosTick != right.AbsPosTick) { continue; }

                    VSMAbsTick posTick = left.AbsPosTick;
                    if (groupsByPosTicks.ContainsKey(posTick))
                    {
                        List<WIVSMNote> notes = groupsByPosTicks[posTick];
                        if (!notes.Contains(left))
                        {
                            groupsByPosTicks[posTick].Add(left);
                        }
                        if (!notes.Contains(right))
                        {
                            groupsByPosTicks[posTick].Add(right);
                        }
                    }
                    else
                    {
                        groupsByPosTicks.Add(posTick, new List<WIVSMNote>() { left, right });
                    }
                }
            }

            List<WIVSMNote> sortedNotes = new();
            foreach (KeyValuePair<VSMAbsTick, List<WIVSMNote>> group in groupsByPosTicks)
            {
                // After this ascending sort the last note has the highest number, so the condition
                // below holds and each group drops its highest note. For example, notes 60 and 64
                // at one tick keep 60.
                group.Value.Sort((l, r) => l.NoteNumber - r.NoteNumber);
                WIVSMNote? first = group.Value.FirstOrDefault();
                if (first is not null)
                {
                    //  - 2ノートの場合は低い方を残して高い方を削除
                    if (group.Value.LastOrDefault() is { } last &&
                        first.NoteNumber <= last.NoteNumber)
                    {
                        group.Value.Remove(last);
                    }
                }
                // The kept notes go to sortedNotes and leave the candidate list, while a dropped
                // highest note stays in the list for step two.
                sortedNotes.AddRange(group.Value);
                foreach (WIVSMNote sortedNote in group.Value)
                {
                    normalizeTargetList.Remove(sortedNote);
                }
            }

            /**
             * 手順2
             * 同じピッチ内で重なっているもの同士でグルーピングし、グループ化されなかったノートを
             * リストの前の方に、グループ化できたノートをリストの後ろの方に配置する
             */
            List<WIVSMNote> otherNotes = new();
            // The remaining list is still in start order, so only neighbours are compared, and
            // only by tick range, regardless of note number.
            int c = normalizeTargetList.Count;
            for (int i = 0; i < c; ++i)
            {
                if (i + 1 < c &&
                    normalizeTargetList[i] is { } left && normalizeTargetList[i + 1] is { } right &&
                    left.AbsTickRange.Overlaps(right.AbsTickRange))
                {
                    if (!otherNotes.Contains(left))
                    {
                        otherNotes.Add(left);
                    }
                    if (!otherNotes.Contains(right))
                    {
                        otherNotes.Add(right);
                    }
                }
            }
            // Each overlapping neighbour pair in otherNotes yields the left note with the distance
            // between the two starts. For example, notes starting at 0 and 240 give a relative
            // tick of 240.
            List<Tuple<WIVSMNote, VSMRelTick>> otherOverLappedNotes = new();
            int oc = otherNotes.Count;
            for (int i = 0; i < oc; ++i)
            {
                if (i + 1 < oc &&
                    otherNotes[i] is { } left && otherNotes[i + 1] is { } right)
                {
                    if (left.AbsTickRange.Overlaps(right.AbsTickRange))
                    {
                        VSMRelTick diffPosTick = right.AbsPosTick - left.AbsPosTick;
                        otherOverLappedNotes.Add(Tuple.Create(left, diffPosTick));
                    }
                }
            }

            // The second count adds the kept group notes to the number of overlap pairs.
            var vm = new NormalizeNoteDlg(numNormalizingNotes, sortedNotes.Count + otherOverLappedNotes.Count);
            vm.Owner = window;
            if (vm.ShowDialog().GetValueOrDefault())
            {
                // Nothing changes when the dialog is cancelled, but the report below is still
                // sent.
                mevm.NormalizeNote(mevm.ActivePart, sortedNotes, otherOverLappedNotes);
            }

            // Google Analyticsへレポート送信
            Ralleria.VOCALOID.Analytics.AnalyticsController.Instance.SendExecuteCommand(CommandLibrary.NormalizeNoteCommand.Name);
        }
    }
}
