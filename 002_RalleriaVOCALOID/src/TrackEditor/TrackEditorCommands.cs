/*
 * Implements the track editor's menu and shortcut commands as DelegateCommand subclasses. Each
 * constructor passes an action, and for most commands an availability check, to Set. The checks
 * read the current VSMSequence, App.DatabaseManager, the keyboard focus or the clipboard, and they
 * return false when a needed object is null. The actions test for null again and do nothing when
 * an object is missing; most of them then forward to TrackEditorViewModel. Commands that change
 * selection themselves wrap the Sequence calls in a SelectionNotifier and then call DoUpdateView
 * with a flag naming what changed. ChangeQuantizeCommand has its own logic: it steps through or
 * toggles quantize values kept in two ordered lists and reports each use to AnalyticsController.
 */
using System;
using System.Collections.Generic;

using System.Windows;
using System.Windows.Input;

using Ralleria.VOCALOID.Analytics;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor
{
    /// <summary>
    /// Adds a MIDI track of the AI kind through the track editor view model.
    /// </summary>
    public class AddMidiAiTrackCommand : DelegateCommand
    {
        public AddMidiAiTrackCommand()
        {
            Set(CanExecuteBody, ExecuteBody);
        }
        /// <summary>
        /// The command is available only when all of these hold: a database manager and a sequence
        /// both exist, at least one AI voice bank is installed, the track limit is not reached, and
        /// the sequence accepts another MIDI track.
        /// </summary>
        private bool CanExecuteBody(object parameter)
        {
            var databaseManager = App.DatabaseManager;
            var vsmSequence = VSMSequence;
            if (databaseManager is not null && vsmSequence is not null)
            {
                return 0 < databaseManager!.NumAiVoiceBanks && !vsmSequence.IsMaxNumberOfTracks && vsmSequence.CanAddMidiTrack;
            }
            return false;
        }
        private void ExecuteBody(object parameter)
        {
            TrackEditorVM?.ExecuteAddTrack(VSMTrackType.MidiAi);
        }
    }
    /// <summary>
    /// Adds an audio track. Unlike the MIDI variants, this check does not look at any voice bank
    /// count.
    /// </summary>
    public class AddAudioTrackCommand : DelegateCommand
    {
        public AddAudioTrackCommand()
        {
            Set(CanExecuteBody, ExecuteBody);
        }

        private bool CanExecuteBody(object parameter)
        {
            var vsmSequence = VSMSequence;
            if (vsmSequence is null)
            {
                return false;
            }
            return !vsmSequence.IsMaxNumberOfTracks && vsmSequence.CanAddAudioTrack;
        }

        private void ExecuteBody(object parameter)
        {
            TrackEditorVM?.ExecuteAddTrack(VSMTrackType.Audio);
        }
    }
    /// <summary>
    /// Adds a MIDI part. It is enabled only while a MIDI track is selected.
    /// </summary>
    public class AddMIDIPartCommand : DelegateCommand
    {
        public AddMIDIPartCommand()
        {
            Set(CanExecuteBody, ExecuteBody);
        }
        private bool CanExecuteBody(object parameter)
        {
            var vsmSequence = VSMSequence;
            if (vsmSequence is null)
            {
                return false;
            }
            return vsmSequence.HasSelectedMidiTrack;
        }

        private void ExecuteBody(object parameter)
        {
            TrackEditorVM?.AddMidiPart();
        }
    }
    /// <summary>
    /// Same check as AddMidiAiTrackCommand, except that it counts NumVoiceBanks rather than
    /// NumAiVoiceBanks and adds a track of type Midi.
    /// </summary>
    public class AddMidiTrackCommand : DelegateCommand
    {
        public AddMidiTrackCommand()
        {
            Set(CanExecuteBody, ExecuteBody);
        }
        private bool CanExecuteBody(object parameter)
        {
            var databaseManager = App.DatabaseManager;
            var vsmSequence = VSMSequence;
            if (databaseManager is not null && vsmSequence is not null)
            {
                return 0 < databaseManager.NumVoiceBanks && !vsmSequence.IsMaxNumberOfTracks && vsmSequence.CanAddMidiTrack;
            }
            return false;
        }
        private void ExecuteBody(object parameter)
        {
            TrackEditorVM?.ExecuteAddTrack(VSMTrackType.Midi);
        }
    }
    /// <summary>
    /// Has no availability check, so the command is always enabled; it does nothing while
    /// TrackEditorVM is null.
    /// </summary>
    public class AddTimeSigCommand : DelegateCommand
    {
        public AddTimeSigCommand()
        {
            Set(ExecuteBody);
        }
        private void ExecuteBody(object parameter)
        {
            TrackEditorVM?.AddTimeSig();
        }
    }
    /// <summary>
    /// Sets or steps the quantize value, which is held on MainViewModel, according to the
    /// QuantizeChange given at construction. Each use is reported under the name of the matching
    /// CommandLibrary entry.
    /// </summary>
    public class ChangeQuantizeCommand : DelegateCommand
    {
        /// <summary>
        /// Next and Previous step relative to the current value, ToggleTriplet switches between
        /// plain and triplet forms, and every other member sets a fixed value.
        /// </summary>
        public enum QuantizeChange
        {
            Next,
            Previous,
            One,
            Half,
            Quarter,
            Eighth,
            Sixteenth,
            ThirtySecond,
            SixtyFourth,
            ToggleTriplet,
            Off,
        }
        
        /// <summary>
        /// Has one entry for each of the eleven QuantizeChange members, so the lookup at the end of
        /// ExecuteBody finds a name for every declared member.
        /// </summary>
        private static readonly Dictionary<QuantizeChange, string> commandNameDict = new()
        {
            { QuantizeChange.Next, CommandLibrary.QuantizeNextCommand.Name },
            { QuantizeChange.Previous, CommandLibrary.QuantizePreviousCommand.Name },
            { QuantizeChange.One, CommandLibrary.Quantize1Command.Name },
            { QuantizeChange.Half, CommandLibrary.Quantize2Command.Name },
            { QuantizeChange.Quarter, CommandLibrary.Quantize4Command.Name },
            { QuantizeChange.Eighth, CommandLibrary.Quantize8Command.Name },
            { QuantizeChange.Sixteenth, CommandLibrary.Quantize16Command.Name },
            { QuantizeChange.ThirtySecond, CommandLibrary.Quantize32Command.Name },
            { QuantizeChange.SixtyFourth, CommandLibrary.Quantize64Command.Name },
            { QuantizeChange.ToggleTriplet, CommandLibrary.QuantizeTripletCommand.Name },
            { QuantizeChange.Off, CommandLibrary.QuantizeOffCommand.Name },
        };
        
        /// <summary>
        /// Fixed at construction, so one instance always performs the same change.
        /// </summary>
        private readonly QuantizeChange quantizeChange;

        /// <summary>
        /// Plain values from coarsest to finest, with Off last. List order is what Next and
        /// Previous step through, so inserting a value here changes what they reach.
        /// </summary>
        private static readonly List<QuantizeTypeEnum> quantizeList = new(8)
        {
            QuantizeTypeEnum.One,
            QuantizeTypeEnum.Half,
            QuantizeTypeEnum.Quarter,
            QuantizeTypeEnum.Eighth,
            QuantizeTypeEnum.Sixteenth,
            QuantizeTypeEnum.ThirtySecond,
            QuantizeTypeEnum.SixtyFourth,
            QuantizeTypeEnum.Off,
        };

        /// <summary>
        /// Triplet values in the same coarse-to-fine order. There is no One_Triplet, so the first
        /// entry pairs with Half.
        /// </summary>
        private static readonly List<QuantizeTypeEnum> tripletList = new(6)
        {
            QuantizeTypeEnum.Half_Triplet,
            QuantizeTypeEnum.Quarter_Triplet,
            QuantizeTypeEnum.Eighth_Triplet,
            QuantizeTypeEnum.Sixteenth_Triplet,
            QuantizeTypeEnum.ThirtySecond_Triplet,
            QuantizeTypeEnum.SixtyFourth_Triplet,
        };

        /// <summary>
        /// Set is called before the field is assigned; this works because ExecuteBody only reads
        /// the field when the command runs.
        /// </summary>
        public ChangeQuantizeCommand(QuantizeChange quantizeChange)
        {
            Set(ExecuteBody);
            this.quantizeChange = quantizeChange;
        }

        /// <summary>
        /// Reads the effective current value, computes the new one, writes it back to the matching
        /// property and then sends analytics.
        /// </summary>
        private void ExecuteBody(object parameter)
        {
            MainViewModel? mainVM = MainVM;
            if (mainVM is null)
            {
                return;
            }
            
            // While quantize is temporarily off, the value to step from is the saved
            // PrevQuantizeType, not Quantize. For example, Next while temporarily off with a saved
            // Quarter gives Eighth.
            var current = mainVM.IsTemporaryQuantizeOff ? mainVM.PrevQuantizeType : mainVM.Quantize;

            QuantizeTypeEnum quantize;
            switch (quantizeChange)
            {
                case QuantizeChange.Next:
                    quantize = GetNextQuantize(current);
                    break;
                case QuantizeChange.Previous:
                    quantize = GetPreviousQuantize(current);
                    break;
                case QuantizeChange.One:
                    quantize = QuantizeTypeEnum.One;
                    break;
                case QuantizeChange.Half:
                    quantize = QuantizeTypeEnum.Half;
                    break;
                case QuantizeChange.Quarter:
                    quantize = QuantizeTypeEnum.Quarter;
                    break;
                case QuantizeChange.Eighth:
                    quantize = QuantizeTypeEnum.Eighth;
                    break;
                case QuantizeChange.Sixteenth:
                    quantize = QuantizeTypeEnum.Sixteenth;
                    break;
                case QuantizeChange.ThirtySecond:
                    quantize = QuantizeTypeEnum.ThirtySecond;
                    break;
                case QuantizeChange.SixtyFourth:
                    quantize = QuantizeTypeEnum.SixtyFourth;
                    break;
                case QuantizeChange.ToggleTriplet:
                    quantize = ToggleTriplet(current);
                    break;
                case QuantizeChange.Off:
                    quantize = QuantizeTypeEnum.Off;
                    break;
                default:
                    quantize = current;
                    break;
            }
            // Writes to the same property that was read, so a temporary-off state keeps Quantize
            // untouched and the new choice is stored in PrevQuantizeType.
            if (mainVM.IsTemporaryQuantizeOff)
            {
                mainVM.PrevQuantizeType = quantize;
            }
            else
            {
                mainVM.Quantize = quantize;
            }

            // Sent whenever a MainViewModel exists, even when the computed value equals the
            // current one, for example Next pressed while already at Off.
            AnalyticsController.Instance.SendExecuteCommand(commandNameDict[quantizeChange]);
        }
        
        /// <summary>
        /// A value counts as a triplet only if it appears in tripletList.
        /// </summary>
        private static bool IsTriplet(QuantizeTypeEnum type)
        {
            return tripletList.Contains(type);
        }

        /// <summary>
        /// Steps one place toward finer values, checking the plain list first and the triplet list
        /// second.
        /// </summary>
        private static QuantizeTypeEnum GetNextQuantize(QuantizeTypeEnum current)
        {
            int indexQuantize = quantizeList.IndexOf(current);
            if (indexQuantize != -1)
            {
                // Clamped at the end of the list, so Off stays Off and SixtyFourth moves to Off.
                return quantizeList[Math.Min(indexQuantize + 1, quantizeList.Count - 1)];
            }

            // Triplets step within their own list: for example, Quarter_Triplet becomes
            // Eighth_Triplet.
            int indexTriplet = tripletList.IndexOf(current);
            if (indexTriplet != -1)
            {
                int indexNextTriplet = indexTriplet + 1;
                if (indexNextTriplet != tripletList.Count)
                {
                    return tripletList[indexNextTriplet];
                }
                else
                {
                    // Moving past SixtyFourth_Triplet leaves the triplet list and lands on Off,
                    // the same end point as the plain list.
                    return QuantizeTypeEnum.Off;
                }
            }

            // A value found in neither list is returned unchanged.
            return current;
        }

        /// <summary>
        /// Mirror of GetNextQuantize, stepping toward coarser values.
        /// </summary>
        private static QuantizeTypeEnum GetPreviousQuantize(QuantizeTypeEnum current)
        {
            int indexQuantize = quantizeList.IndexOf(current);
            if (indexQuantize != -1)
            {
                // Clamped at index 0, so One stays One and Off moves back to SixtyFourth.
                return quantizeList[Math.Max(indexQuantize - 1, 0)];
            }

            int indexTriplet = tripletList.IndexOf(current);
            if (indexTriplet != -1)
            {
                if (indexTriplet != 0)
                {
                    return tripletList[indexTriplet - 1];
                }
                else
                {
                    // Stepping back from Half_Triplet, the coarsest triplet, leaves the triplet
                    // list and lands on One, the coarsest plain value.
                    return QuantizeTypeEnum.One;
                }
            }

            return current;
        }

        /// <summary>
        /// Maps a value to its counterpart in the other list by comparing GetDenom results. If no
        /// counterpart exists, the value is returned unchanged.
        /// </summary>
        private static QuantizeTypeEnum ToggleTriplet(QuantizeTypeEnum current)
        {
            // Off has no triplet form and is returned as it is. Because Off sits in quantizeList,
            // returning here keeps it out of the search below.
            if (current == QuantizeTypeEnum.Off)
            {
                return QuantizeTypeEnum.Off;
            }
            if (IsTriplet(current))
            {
                // Finds the plain value whose GetDenom times 3 equals the triplet's GetDenom times
                // 2. For example, a triplet with GetDenom 6 matches a plain value with GetDenom 4,
                // since 6*2 == 4*3.
                int index = quantizeList.FindIndex(quantize => current.GetDenom() * 2 == quantize.GetDenom() * 3);
                if (index != -1)
                {
                    return quantizeList[index];
                }
            }
            else if (quantizeList.Contains(current))
            {
                // The reverse relation: the triplet whose GetDenom times 2 equals the plain
                // value's GetDenom times 3. A plain value with GetDenom 4 finds a triplet with
                // GetDenom 6.
                int index = tripletList.FindIndex(triplet => current.GetDenom() * 3 == triplet.GetDenom() * 2);
                if (index != -1)
                {
                    return tripletList[index];
                }
            }
            // Reached when the value is in neither list or when no GetDenom pair matches.
            return current;
        }
    }
    /// <summary>
    /// Deletes the time span covered by the loop range. It is enabled only while that range has a
    /// non-zero length.
    /// </summary>
    public class DeleteTimeCommand : DelegateCommand
    {
        public DeleteTimeCommand()
        {
            Set(CanExecuteBody, ExecuteBody);
        }
        private bool CanExecuteBody(object parameter)
        {
            var vsmSequence = VSMSequence;
            if (vsmSequence is null)
            {
                return false;
            }
            return vsmSequence.LoopRange.DurationTick != 0L;
        }

        private void ExecuteBody(object parameter)
        {
            // Needs the sequence typed as WIVSMSequence, because DeleteTime and Transaction are
            // used on it below.
            if (VSMSequence is not WIVSMSequence vsmSequence || Sequence is not Sequence sequence || TrackEditorVM is not TrackEditorViewModel trackEditorVM)
            {
                return;
            }
            VSMTickRange loopRange = vsmSequence.LoopRange;
            if (loopRange.DurationTick == 0L)
            {
                return;
            }
            // The selection notifier encloses the transaction, so it covers both the deletion and
            // the selection reset.
            using (new SelectionNotifier(sequence))
            {
                using (var transaction = new Transaction(vsmSequence))
                {
                    // The transaction's Result is set to DeleteTime's return value. Whether tempo
                    // may change is passed in from sequence.CanEditTempo.
                    transaction.Result = vsmSequence.DeleteTime(loopRange, sequence.CanEditTempo);
                    if (transaction.Result)
                    {
                        // Only after a successful delete are all track editor events deselected
                        // and every parameter view told its selection changed.
                        sequence.SelectAllTrackEditorEvents(false);
                        trackEditorVM.DoUpdateView(this, UpdateViewTypeFlag.AllParameterSelectionChanged, null, null);
                    }
                }
            }
            // Sent once the loop range is non-empty, whether or not DeleteTime succeeded.
            AnalyticsController.Instance.SendExecuteCommand(CommandLibrary.DeleteTimeCommand.Name);
        }
    }
    /// <summary>
    /// Duplicates the selected tracks through the view model.
    /// </summary>
    public class DuplicateTrackCommand : DelegateCommand
    {
        public DuplicateTrackCommand()
        {
            Set(CanExecuteBody, ExecuteBody);
        }
        private bool CanExecuteBody(object parameter)
        {
            var vsmSequence = VSMSequence;
            if (vsmSequence is null)
            {
                return false;
            }
            var selectedTracks = vsmSequence.SelectedTracks;
            if (selectedTracks is null)
            {
                return false;
            }
            // Duplicating needs at least one selected track and room for another track.
            if (selectedTracks.Count <= 0 || vsmSequence!.IsMaxNumberOfTracks)
            {
                return false;
            }
            // Only the first selected track's type is checked. If it is Audio, only
            // CanAddAudioTrack matters; otherwise only CanAddMidiTrack does.
            bool isMidiAddable = selectedTracks[0].Type is VSMTrackType.Audio || vsmSequence.CanAddMidiTrack;
            bool isAudioAddable = selectedTracks[0].Type is not VSMTrackType.Audio || vsmSequence.CanAddAudioTrack;
            return isMidiAddable && isAudioAddable;
        }

        private void ExecuteBody(object parameter)
        {
            TrackEditorVM?.ExecuteDuplicateTrack();
        }
    }
    /// <summary>
    /// Copies the selected tracks in the header view. It is enabled while any track is selected.
    /// </summary>
    public class EditCopyHeaderCommand : DelegateCommand
    {
        public EditCopyHeaderCommand()
        {
            Set(CanExecuteBody, ExecuteBody);
        }
        private bool CanExecuteBody(object parameter)
        {
            var vsmSequence = VSMSequence;
            if (vsmSequence is null)
            {
                return false;
            }
            return vsmSequence.HasSelectedTrack;
        }

        private void ExecuteBody(object parameter)
        {
            TrackEditorVM?.CopySelectedTracksOnHeaderView();
        }
    }
    /// <summary>
    /// Copies selected objects on the track views: time signatures, tempos, master volumes, parts,
    /// track volumes or panpots.
    /// </summary>
    public class EditCopyViewCommand : DelegateCommand
    {
        public EditCopyViewCommand()
        {
            Set(CanExecuteBody, ExecuteBody);
        }
        private bool CanExecuteBody(object parameter)
        {
            var vsmSequence = VSMSequence;
            var trackEditorVM = TrackEditorVM;
            if (vsmSequence is null || trackEditorVM is null)
            {
                return false;
            }
            if (Keyboard.FocusedElement is TempoTrackView && !trackEditorVM.CanEditTempo)
            {
                // テンポ変更不可な場合はテンポトラックでの編集を抑止
                // ショートカットキーでトラックが切り替わっても操作を抑止
                return false;
            }
            return vsmSequence.HasSelectedTimeSig || vsmSequence.HasSelectedTempo || vsmSequence.HasSelectedMasterVolume || vsmSequence.HasSelectedPart || vsmSequence.HasSelectedTrackVolume || vsmSequence.HasSelectedPanpot;
        }

        private void ExecuteBody(object parameter)
        {
            // Execution reads FocusedElementInMainWindow, whereas the check above reads
            // Keyboard.FocusedElement.
            if (TrackEditorVM is not TrackEditorViewModel trackEditorVM || FocusedElementInMainWindow is not IInputElement focused)
            {
                return;
            }
            // Copies only while keyboard focus is inside the focused element, and not when that
            // element is the header view, which has its own copy command.
            if (focused.IsKeyboardFocusWithin)
            {
                if (focused is HeaderView)
                {
                    return;
                }
                trackEditorVM.CopySelectedObjectsOnAllTrackViews();
            }
        }
    }
    /// <summary>
    /// Header-view counterpart of EditCopyHeaderCommand that cuts the selected tracks.
    /// </summary>
    public class EditCutHeaderCommand : DelegateCommand
    {
        public EditCutHeaderCommand()
        {
            Set(CanExecuteBody, ExecuteBody);
        }
        private bool CanExecuteBody(object parameter)
        {
            var vsmSequence = VSMSequence;
            if (vsmSequence is null)
            {
                return false;
            }
            return vsmSequence!.HasSelectedTrack;
        }

        private void ExecuteBody(object parameter)
        {
            TrackEditorVM?.CutSelectedTracksOnHeaderView();
        }
    }
    /// <summary>
    /// Same availability rules as EditCopyViewCommand. Execution adds no focus test and always
    /// forwards to CutSelectedObjectsOnAllTrackViews.
    /// </summary>
    public class EditCutViewCommand : DelegateCommand
    {
        public EditCutViewCommand()
        {
            Set(CanExecuteBody, ExecuteBody);
        }
        private bool CanExecuteBody(object parameter)
        {
            var vsmSequence = VSMSequence;
            var trackEditorVM = TrackEditorVM;
            if (vsmSequence is null || trackEditorVM is null)
            {
                return false;
            }
            if (Keyboard.FocusedElement is TempoTrackView && !trackEditorVM.CanEditTempo)
            {
                // テンポ変更不可な場合はテンポトラックでの編集を抑止
                // ショートカットキーでトラックが切り替わっても操作を抑止
                return false;
            }
            return vsmSequence.HasSelectedTimeSig || vsmSequence.HasSelectedTempo || vsmSequence.HasSelectedMasterVolume || vsmSequence.HasSelectedPart || vsmSequence.HasSelectedTrackVolume || vsmSequence.HasSelectedPanpot;
        }

        private void ExecuteBody(object parameter)
        {
            TrackEditorVM?.CutSelectedObjectsOnAllTrackViews();
        }
    }
    /// <summary>
    /// Duplicates the selected parts. It is enabled only while a part is selected.
    /// </summary>
    public class EditDuplicateCommand : DelegateCommand
    {
        public EditDuplicateCommand()
        {
            Set(CanExecuteBody, ExecuteBody);
        }
        private bool CanExecuteBody(object parameter)
        {
            var vsmSequence = VSMSequence;
            if (vsmSequence is null)
            {
                return false;
            }
            return vsmSequence.HasSelectedPart;
        }

        private void ExecuteBody(object parameter)
        {
            TrackEditorVM?.Duplicate();
        }
    }
    /// <summary>
    /// Pastes whatever the sequence clipboard holds: whole tracks, or objects such as tempos, time
    /// signatures, master volumes, parts, track volumes and panpots.
    /// </summary>
    public class EditPasteCommand : DelegateCommand
    {
        public EditPasteCommand()
        {
            Set(CanExecuteBody, ExecuteBody);
        }
        private bool CanExecuteBody(object parameter)
        {
            var clipboard = Sequence?.Clipboard;
            if (clipboard is null)
            {
                return false;
            }
            if (TrackEditorVM is not TrackEditorViewModel trackEditorVM)
            {
                return false;
            }
            if (Keyboard.FocusedElement is TempoTrackView && !trackEditorVM.CanEditTempo)
            {
                // テンポ変更不可な場合はテンポトラックでの編集を抑止
                // ショートカットキーでトラックが切り替わっても操作を抑止
                return false;
            }

            // Tracks on the clipboard are enough on their own to enable pasting, before any object
            // count is checked.
            if (0 < clipboard!.NumTrack)
            {
                return true;
            }
            // Otherwise at least one object of any listed kind must be present; an empty clipboard
            // returns false.
            if (0 < clipboard.NumTempo
                || 0 < clipboard.NumTimeSig
                || 0 < clipboard.NumMasterVolume
                || 0 < clipboard.NumMidiPart
                || 0 < clipboard.NumAudioPart
                || 0 < clipboard.NumTrackVolume
                || 0 < clipboard.NumPanpot)
            {
                return true;
            }
            return false;
        }
        private void ExecuteBody(object parameter)
        {
            // Returns without pasting while OverrideMouseCursor reports it is waiting.
            if (OverrideMouseCursor.IsWaiting)
            {
                return;
            }

            var clipboard = Sequence?.Clipboard;
            if (clipboard is null)
            {
                return;
            }
            if (TrackEditorVM is not TrackEditorViewModel trackEditorVM)
            {
                return;
            }
            // The wait cursor is shown for the whole paste and is restored when the using block
            // ends, including through the early return.
            using (new OverrideMouseCursor(Cursors.Wait))
            {
                // Tracks take priority: if the clipboard holds any, only the tracks are pasted and
                // object pasting is skipped.
                if (0 < clipboard.NumTrack)
                {
                    trackEditorVM.PasteTracksOnHeaderView();
                    return;
                }
                trackEditorVM.PasteObjects();
            }
        }
    }
    /// <summary>
    /// Removes the selected tracks in the header view. It is enabled while any track is selected.
    /// </summary>
    public class EditRemoveHeaderCommand : DelegateCommand
    {
        public EditRemoveHeaderCommand()
        {
            Set(CanExecuteBody, ExecuteBody);
        }
        private bool CanExecuteBody(object parameter)
        {
            var vsmSequence = VSMSequence;
            if (vsmSequence is null)
            {
                return false;
            }
            return vsmSequence.HasSelectedTrack;
        }

        private void ExecuteBody(object parameter)
        {
            TrackEditorVM?.RemoveSelectedTracks();
        }
    }
    /// <summary>
    /// Removes selected objects on the track views, with the same availability rules as copy and
    /// cut.
    /// </summary>
    public class EditRemoveViewCommand : DelegateCommand
    {
        public EditRemoveViewCommand()
        {
            Set(CanExecuteBody, ExecuteBody);
        }
        private bool CanExecuteBody(object parameter)
        {
            var vsmSequence = VSMSequence;
            var trackEditorVM = TrackEditorVM;
            if (vsmSequence is null || trackEditorVM is null)
            {
                return false;
            }
            if (Keyboard.FocusedElement is TempoTrackView && !trackEditorVM.CanEditTempo)
            {
                // テンポ変更不可な場合はテンポトラックでの編集を抑止
                // ショートカットキーでトラックが切り替わっても操作を抑止
                return false;
            }
            return vsmSequence.HasSelectedTimeSig || vsmSequence.HasSelectedTempo || vsmSequence.HasSelectedMasterVolume || vsmSequence.HasSelectedPart || vsmSequence.HasSelectedTrackVolume || vsmSequence.HasSelectedPanpot;
        }

        private void ExecuteBody(object parameter)
        {
            TrackEditorVM?.RemoveSelectedObjectsOnAllTrackViews();
        }
    }
    /// <summary>
    /// Selects every track. It is enabled while the sequence has at least one track.
    /// </summary>
    public class EditSelectAllHeaderCommand : DelegateCommand
    {
        public EditSelectAllHeaderCommand()
        {
            Set(CanExecuteBody, ExecuteBody);
        }
        private bool CanExecuteBody(object parameter)
        {
            var vsmSequence = VSMSequence;
            if (vsmSequence is null)
            {
                return false;
            }
            return 0 < vsmSequence.NumTrack;
        }

        private void ExecuteBody(object parameter)
        {
            if (Sequence is not Sequence sequence || TrackEditorVM is not TrackEditorViewModel trackEditorVM)
            {
                return;
            }
            // The selection change and the view update run inside the same SelectionNotifier
            // scope.
            using (new SelectionNotifier(sequence))
            {
                sequence.SelectAllTracks(true);
                trackEditorVM.DoUpdateView(this, UpdateViewTypeFlag.TrackSelectionChanged, null, null);
            }
        }
    }
    /// <summary>
    /// Selects every object on the track views, skipping the time signature, tempo and master
    /// volume tracks when they are folded.
    /// </summary>
    public class EditSelectAllViewCommand : DelegateCommand
    {
        public EditSelectAllViewCommand()
        {
            Set(CanExecuteBody, ExecuteBody);
        }
        private bool CanExecuteBody(object parameter)
        {
            var vsmSequence = VSMSequence;
            var trackEditorVM = TrackEditorVM;
            if (vsmSequence is null || trackEditorVM is null)
            {
                return false;
            }

            // Returns true as soon as any selectable object is found. Folded tracks and, for
            // tempos, a disallowed tempo edit do not count.
            if (!vsmSequence.IsTimeSigTrackFolded && 0 < vsmSequence.NumTimeSigs)
            {
                return true;
            }
            if (!vsmSequence.IsTempoTrackFolded && trackEditorVM.CanEditTempo && 0 < vsmSequence.NumTempos)
            {
                return true;
            }
            if (!vsmSequence.IsMasterVolumeTrackFolded && 0 < vsmSequence.NumMasterVolumes)
            {
                return true;
            }
            // Parts, volumes and panpots of ordinary tracks count no matter how the track is
            // folded.
            foreach (var track in vsmSequence.Tracks)
            {
                if (0 < track.NumParts)
                {
                    return true;
                }
                if (0 < track.NumVolumes)
                {
                    return true;
                }
                if (0 < track.NumPanpots)
                {
                    return true;
                }
            }
            return false;
        }

        private void ExecuteBody(object parameter)
        {
            if (VSMSequence is not WIVSMSequence vsmSequence || Sequence is not Sequence sequence || TrackEditorVM is not TrackEditorViewModel trackEditorVM)
            {
                return;
            }
           
            // Mirrors the check above: the folded state is tested for the three master-area
            // tracks, and tempos also need CanEditTempo.
            using (new SelectionNotifier(sequence))
            {
                if (!vsmSequence.IsTimeSigTrackFolded)
                {
                    sequence.SelectAllTimeSigs(true);
                }
                if (!vsmSequence.IsTempoTrackFolded && trackEditorVM.CanEditTempo)
                {
                    // テンポ変更不可な場合はテンポトラックの選択を抑止
                    sequence.SelectAllTempos(true);
                }
                if (!vsmSequence.IsMasterVolumeTrackFolded)
                {
                    sequence.SelectAllMasterVolumes(true);
                }
                // Parts, track volumes and panpots are selected on every track without any fold
                // test.
                sequence.SelectAllParts(true);
                sequence.SelectAllTrackVolumes(true);
                sequence.SelectAllTrackPanpots(true);

                // The active part and track are updated only when the sequence has an active
                // track, so the view model does not run this change with nothing active.
                if (sequence.HasActiveTrack)
                {
                    trackEditorVM.ChangeActivePartAndTrack();
                }
                trackEditorVM.DoUpdateView(this, UpdateViewTypeFlag.AllParameterSelectionChanged, null, null);
            }
        }
    }
    /// <summary>
    /// Selects all master volumes, but only when the master track view has focus.
    /// </summary>
    public class EditSelectAllMasterVolumesCommand : DelegateCommand
    {
        public EditSelectAllMasterVolumesCommand()
        {
            Set(CanExecuteBody, ExecuteBody);
        }
        private bool CanExecuteBody(object parameter)
        {
            var vsmSequence = VSMSequence;
            if (vsmSequence is null || FocusedElementInMainWindow is not IInputElement focused)
            {
                return false;
            }
            // The check needs the focused element to be a MasterTrackView, the track to be
            // unfolded and at least one master volume to exist.
            return focused is MasterTrackView && !vsmSequence.IsMasterVolumeTrackFolded && 0 < vsmSequence.NumMasterVolumes;
        }

        private void ExecuteBody(object parameter)
        {
            if (VSMSequence is not WIVSMSequence vsmSequence || Sequence is not Sequence sequence || TrackEditorVM is not TrackEditorViewModel trackEditorVM || FocusedElementInMainWindow is not IInputElement focused)
            {
                return;
            }
            // Execution additionally requires keyboard focus to lie within that view. A folded
            // track is left unselected, and no view update is sent.
            if (focused.IsKeyboardFocusWithin && focused is MasterTrackView)
            {
                if (!vsmSequence.IsMasterVolumeTrackFolded)
                {
                    sequence.SelectAllMasterVolumes(true);
                    trackEditorVM.DoUpdateView(this, UpdateViewTypeFlag.MasterVolumeSelectionChanged, null, null);
                }
                return;
            }
        }
    }
    /// <summary>
    /// Selects all tempos when the tempo track view has focus.
    /// </summary>
    public class EditSelectAllTemposCommand : DelegateCommand
    {
        public EditSelectAllTemposCommand()
        {
            Set(CanExecuteBody, ExecuteBody);
        }
        private bool CanExecuteBody(object parameter)
        {
            var vsmSequence = VSMSequence;
            var trackEditorVM = TrackEditorVM;
            if (vsmSequence is null || trackEditorVM is null || FocusedElementInMainWindow is not IInputElement focused)
            {
                return false;
            }
            // Focus on the tempo view is not enough: the tempo must be editable, the track
            // unfolded and at least one tempo present.
            if (focused is TempoTrackView)
            {
                if (!trackEditorVM.CanEditTempo)
                {
                    return false;
                }
                return !vsmSequence.IsTempoTrackFolded && vsmSequence.NumTempos != 0;
            }
            return false;
        }

        private void ExecuteBody(object parameter)
        {
            if (Sequence is not Sequence sequence || VSMSequence is not WIVSMSequence vsmSequence || TrackEditorVM is not TrackEditorViewModel trackEditorVM || FocusedElementInMainWindow is not IInputElement focused)
            {
                return;
            }
            // As in the master volume command, selection happens only when keyboard focus is
            // within the tempo view and the track is not folded.
            if (focused.IsKeyboardFocusWithin && focused is TempoTrackView)
            {
                if (!vsmSequence.IsTempoTrackFolded)
                {
                    sequence.SelectAllTempos(true);
                    trackEditorVM.DoUpdateView(this, UpdateViewTypeFlag.TempoSelectionChanged, null, null);
                }
                return;
            }
        }
    }
    /// <summary>
    /// Selects all time signatures when the time signature track view has focus.
    /// </summary>
    public class EditSelectAllTimeSigsCommand : DelegateCommand
    {
        public EditSelectAllTimeSigsCommand()
        {
            Set(CanExecuteBody, ExecuteBody);
        }
        private bool CanExecuteBody(object parameter)
        {
            var vsmSequence = VSMSequence;
            if (vsmSequence is null || FocusedElementInMainWindow is not IInputElement focused)
            {
                return false;
            }
            // Requires focus on the time signature view, an unfolded track and at least one time
            // signature.
            return focused is TimeSigTrackView && !vsmSequence.IsTimeSigTrackFolded && 0 < vsmSequence.NumTimeSigs;
        }
        private void ExecuteBody(object parameter)
        {
            if (TrackEditorVM is not TrackEditorViewModel trackEditorVM || Sequence is not Sequence sequence || VSMSequence is not WIVSMSequence vsmSequence || FocusedElementInMainWindow is not IInputElement focused)
            {
                return;
            }
            // Execution repeats the focus and fold conditions and also needs keyboard focus within
            // the view. Only then are the time signatures selected and the view told about the
            // change.
            if (focused.IsKeyboardFocusWithin && focused is TimeSigTrackView)
            {
                if (!vsmSequence.IsTimeSigTrackFolded)
                {
                    sequence.SelectAllTimeSigs(true);
                    trackEditorVM.DoUpdateView(this, UpdateViewTypeFlag.TimeSigSelectionChanged, null, null);
                }
                return;
            }
        }
    }
    /// <summary>
    /// Folds or unfolds a track's panpot lane. The track comes in as the command parameter.
    /// </summary>
    public class FoldPanpotLaneCommand : DelegateCommand
    {
        public FoldPanpotLaneCommand()
        {
            Set(ExecuteBody);
        }
        private void ExecuteBody(object parameter)
        {
            // A parameter that is not a WIVSMTrack makes the command do nothing.
            if (parameter is not WIVSMTrack vsmTrack || TrackEditorVM is not TrackEditorViewModel trackEditorVm)
            {
                return;
            }
            // Flips the fold flag, so running the command twice restores the original state. The
            // track is then passed to DoUpdateView with LaneFoldChanged.
            vsmTrack.IsFoldedPanpotLane = !vsmTrack.IsFoldedPanpotLane;
            trackEditorVm.DoUpdateView(this, UpdateViewTypeFlag.LaneFoldChanged, null, vsmTrack);
        }
    }
}
