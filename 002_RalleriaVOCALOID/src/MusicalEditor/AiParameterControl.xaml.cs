/*
 * Shows and edits the AI note parameters of the selected notes on the active AI MIDI track: pitch,
 * amplitude and vibrato sliders, plus an AI vibrato toggle. Once loaded, the control subscribes to
 * the view model's UpdateViewEvent. UpdateView then refreshes slider defaults from the active part
 * and slider values from the first selected note. The slider and toggle handlers work the other
 * way: inside one Transaction on the sequence, they walk the selected notes of the active track's
 * parts and write only values that differ from the note's current ones. When a setter reports
 * failure, they show an error message. The view model is looked up through the application's main
 * window on each use rather than stored.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Ralleria.VOCALOID.Design;
using Ralleria.VOCALOID.VSM;
using Ralleria.VOCALOID.StyleEditor;
using Ralleria.VOCALOID.Design.UI;

namespace Ralleria.VOCALOID.MusicalEditor
{
    /// <summary>
    /// AiParameterControl.xaml の相互作用ロジック
    /// </summary>
    public partial class AiParameterControl : ViewBase
    {
        // View.
        private static MainWindow MainWindow => Application.Current?.MainWindow as MainWindow;

        // ViewModel.
        private static MusicalEditorViewModel MusicalEditorVM => MainWindow?.xMusicalEditorDiv?.DataContext as MusicalEditorViewModel;

        // Constructor.
        public AiParameterControl()
        {
            InitializeComponent();

            // Add event handlers.
            Loaded += OnLoaded;
        }

        // After loading.
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Add event handlers to ViewModel.
            if (DataContext is MusicalEditorViewModel viewModel)
            {
                // UpdateViewEvent is joined only if DataContext is already the view model when
                // Loaded fires; otherwise this control never receives view updates.
                viewModel.UpdateViewEvent += UpdateView;
            }
            // Removing the Loaded handler keeps the subscription single. Loaded can fire again
            // when the control is re-added to the tree, and each extra run would add another
            // UpdateView handler.
            Loaded -= OnLoaded;
        }

        // Update the corresponding control contents.
        private void UpdateView(object sender, UpdateViewTypeFlag typeFlags, UpdateObserverNotifyEventArgs observer = null, object addition = null)
        {
            // Null carries no change, so nothing is refreshed.
            if (typeFlags == UpdateViewTypeFlag.Null)
            {
                return;
            }

            // The control's own DataContext must be the view model, although the refresh methods
            // themselves read the view model through the main window.
            if (!(DataContext is MusicalEditorViewModel))
            {
                return;
            }

            // typeFlags is matched by equality, so a value combining several flags matches no case
            // and refreshes nothing.
            switch (typeFlags)
            {
                // These two cases recompute the sliders' default values before redrawing the
                // current values; the other cases only redraw values.
                case UpdateViewTypeFlag.ActiveTrackChanged:
                case UpdateViewTypeFlag.RefreshNoteInspector:
                    // Above 2 are special events.
                    UpdateControlDefaultValue();
                    UpdateViews();
                    break;
                case UpdateViewTypeFlag.NoteChanged:
                case UpdateViewTypeFlag.NoteExpressionChanged:
                case UpdateViewTypeFlag.VibratoChanged:
                case UpdateViewTypeFlag.AiNoteExpressionChanged:
                    UpdateViews();
                    break;
                case UpdateViewTypeFlag.ModelChanged:
                    // Refresh when MidiPart is updated on singer changed, detected by callback observer.
                    if (observer is null || observer.ObjectsType != typeof(WIVSMMidiPart))
                    {
                        break;
                    }
                    VSMNotifyType notifyType = observer.NotifyType;
                    if (notifyType != VSMNotifyType.DidRemove &&
                        notifyType != VSMNotifyType.DidUpdateValue &&
                        notifyType != VSMNotifyType.DidUpdateSinger)
                    {
                        break;
                    }
                    UpdateViews();
                    break;

            }
        }

        // Whether the editing with the parameter value is worth doing or not.
        // Avoid many commit journals by useless edit.
        private static bool PrepareVibrato(AiVibratoParameterSliderControl aiSlider, WIVSMNote note,
            out VibratoEditBehavior.VibratoValue vibratoValue)
        {
            // The out value starts empty, and only the field matching the slider is filled; the
            // caller reads just that field.
            vibratoValue = new VibratoEditBehavior.VibratoValue();

            int current;
            int proposal;

            // The slider's name selects the note property. An unknown name returns false, so the
            // caller skips the note.
            switch (aiSlider.Name)
            {
                case "xVibratoRate":
                    current = note.VibratoRate;
                    // Rate and depth are integers clamped to 0–127 after the int cast truncates
                    // the slider value, e.g. 64.9 becomes 64.
                    proposal = Math.Clamp((int)aiSlider.Value, 0, 127);
                    vibratoValue.Rate = proposal;
                    break;
                case "xVibratoDepth":
                    current = note.VibratoDepth;
                    proposal = Math.Clamp((int)aiSlider.Value, 0, 127);
                    vibratoValue.Depth = proposal;
                    break;
                case "xVibratoDuration":
                    current = (int)note.VibratoDurationTick.Value;
                    int valueByPercentageTickDuration = Math.Clamp((int)aiSlider.Value, 0, 100);
                    // The slider shows the share of the note without vibrato in percent, so the
                    // vibrato length is the remaining share: 25 on a 480-tick note gives (100 -
                    // 25) / 100 * 480 = 360 ticks.
                    proposal = (int)(((100 - valueByPercentageTickDuration) / 100f) * note.DurationTick.Value);
                    vibratoValue.DurationTick = (VSMRelTick)proposal;
                    break;
                case "xVibratoLeadingDepth":
                    current = note.VibratoLeadingDepth;
                    // Leading and following depth use the handle range from Note instead of 0–127.
                    proposal = Math.Clamp((int)aiSlider.Value,
                        Note.minAiVibratoDepthHandleValue, Note.maxAiVibratoDepthHandleValue);
                    vibratoValue.LeadingDepth = proposal;
                    break;
                case "xVibratoFollowingDepth":
                    current = note.VibratoFollowingDepth;
                    proposal = Math.Clamp((int)aiSlider.Value,
                        Note.minAiVibratoDepthHandleValue, Note.maxAiVibratoDepthHandleValue);
                    vibratoValue.FollowingDepth = proposal;
                    break;
                default:
                    return false;
            }
            // The comparison is in whole ticks or integer units, so a duration that truncates to
            // the note's current tick count counts as unchanged.
            return current != proposal;
        }

        /// <summary>
        /// Applies the same check as PrepareVibrato to the expression sliders: the slider shows
        /// percent, the note stores a fraction, and true means the clamped fraction differs from
        /// the note's current one.
        /// </summary>
        private static bool PrepareAiNoteExpression(AiParameterSliderControl aiSlider, WIVSMNote note,
            out VSMAiNoteExpression aiNoteExpression)
        {
            // The out value is the note's current expression with one field replaced below, so
            // SetAiNoteExpression receives the other fields as they were.
            aiNoteExpression = note.GetAiNoteExpression();

            float current;
            float proposal;
            // Slider values are rounded to whole percent before scaling, e.g. 37.6 becomes 38 and
            // then 0.38. Math.Round rounds halves to even, so 36.5 gives 36.
            float proposalInPercent = (float)Math.Round(aiSlider.Value);

            switch (aiSlider.Name)
            {
                case "xPitchFrontTrans":
                    current = note.GetAiNoteExpression().PitchTransitionStart;
                    // Each fraction is clamped to the note's minimum and maximum AI expression
                    // bounds after the division by 100.
                    proposal = Math.Clamp(
                        proposalInPercent / 100f,
                        WIVSMNote.MinAiNoteExpression, WIVSMNote.MaxAiNoteExpression);
                    aiNoteExpression.PitchTransitionStart = proposal;
                    break;
                case "xPitchFine":
                    current = note.GetAiNoteExpression().PitchFine;
                    proposal = Math.Clamp(
                        proposalInPercent / 100f,
                        WIVSMNote.MinAiNoteExpression, WIVSMNote.MaxAiNoteExpression);
                    aiNoteExpression.PitchFine = proposal;
                    break;
                case "xPitchRearTrans":
                    current = note.GetAiNoteExpression().PitchTransitionEnd;
                    proposal = Math.Clamp(
                        proposalInPercent / 100f,
                        WIVSMNote.MinAiNoteExpression, WIVSMNote.MaxAiNoteExpression);
                    aiNoteExpression.PitchTransitionEnd = proposal;
                    break;
                case "xPitchFrontDrift":
                    current = note.GetAiNoteExpression().PitchDriftStart;
                    proposal = Math.Clamp(
                        proposalInPercent / 100f,
                        WIVSMNote.MinAiNoteExpression, WIVSMNote.MaxAiNoteExpression);
                    aiNoteExpression.PitchDriftStart = proposal;
                    break;
                case "xPitchWholeDrift":
                    current = note.GetAiNoteExpression().PitchScalingOrigin;
                    proposal = Math.Clamp(
                        proposalInPercent / 100f,
                        WIVSMNote.MinAiNoteExpression, WIVSMNote.MaxAiNoteExpression);
                    aiNoteExpression.PitchScalingOrigin = proposal;
                    break;
                case "xPitchRearDrift":
                    current = note.GetAiNoteExpression().PitchDriftEnd;
                    proposal = Math.Clamp(
                        proposalInPercent / 100f,
                        WIVSMNote.MinAiNoteExpression, WIVSMNote.MaxAiNoteExpression);
                    aiNoteExpression.PitchDriftEnd = proposal;
                    break;
                case "xAmplitudeFront":
                    current = note.GetAiNoteExpression().AmplitudeStart;
                    proposal = Math.Clamp(
                        proposalInPercent / 100f,
                        WIVSMNote.MinAiNoteExpression, WIVSMNote.MaxAiNoteExpression);
                    aiNoteExpression.AmplitudeStart = proposal;
                    break;
                case "xAmplitudeWhole":
                    current = note.GetAiNoteExpression().AmplitudeWhole;
                    proposal = Math.Clamp(
                        proposalInPercent / 100f,
                        WIVSMNote.MinAiNoteExpression, WIVSMNote.MaxAiNoteExpression);
                    aiNoteExpression.AmplitudeWhole = proposal;
                    break;
                case "xAmplitudeRear":
                    current = note.GetAiNoteExpression().AmplitudeEnd;
                    proposal = Math.Clamp(
                        proposalInPercent / 100f,
                        WIVSMNote.MinAiNoteExpression, WIVSMNote.MaxAiNoteExpression);
                    aiNoteExpression.AmplitudeEnd = proposal;
                    break;
                default:
                    return false;
            }

            // A slider value beyond a bound that the note already holds is clamped to that bound
            // and counts as unchanged.
            return current != proposal;
        }

        /// <summary>
        /// Applies the moved expression slider to the selected notes of each part on the active
        /// track, as one Transaction on the sequence.
        /// </summary>
        private void OnParameterSliderValueChanged(object sender, RoutedEventArgs e)
        {
            if (sender is not AiParameterSliderControl aiParameterSlider)
            {
                return;
            }

            if (MusicalEditorVM is not MusicalEditorViewModel viewModel)
            {
                return;
            }

            if (viewModel.ActiveTrack is not WIVSMMidiTrack track)
            {
                return;
            }

            if (viewModel.VSMSequence is not WIVSMSequence vsmSequence)
            {
                return;
            }

            System.Collections.Generic.List<WIVSMMidiPart> midiParts = track.MidiParts;
            // A track without parts has nothing to edit, so no transaction is opened.
            if (midiParts.Count == 0)
            {
                return;
            }

            // Edit.
            using (Transaction trans = new Transaction(vsmSequence))
            {
                // Set when a note rejects the new expression. The transaction result is its
                // negation, so any rejection marks the whole edit as failed.
                bool isSucceeded = false;

                foreach (WIVSMMidiPart midiPart in midiParts)
                {
                    // Parts without a selection are skipped before BeginScoreEdit, so they are
                    // neither opened nor committed.
                    if (!midiPart.HasSelectedNote)
                    {
                        continue;
                    }

                    // The return of BeginScoreEdit decides whether this part is committed and the
                    // view is told below.
                    bool notifiable = midiPart.BeginScoreEdit();

                    foreach (WIVSMNote note in midiPart.SelectedNotes)
                    {
                        // Notes whose value would not change are skipped without a write.
                        if (!PrepareAiNoteExpression(aiParameterSlider, note, out var aiNoteExpression))
                        {
                            continue;
                        }

                        if (!note.SetAiNoteExpression(aiNoteExpression))
                        {
                            isSucceeded = true;
                            // This break leaves only this part's note loop. The outer loop still
                            // visits the remaining parts, and this part still reaches the commit
                            // below.
                            break;
                        }
                    }

                    // Commit.
                    if (notifiable)
                    {
                        // UpdateScoreEdit and then EndScoreEdit close the edit opened by
                        // BeginScoreEdit for this part.
                        midiPart.UpdateScoreEdit(true);
                        midiPart.EndScoreEdit();

                        // Update manually for working with EditSticker mode.
                        viewModel.DoUpdateView(this, UpdateViewTypeFlag.ScoreEdited);
                    }
                }

                trans.Result = !isSucceeded;

                // On failure, the message names pitch or amplitude according to the slider group
                // that sent the event; a slider in neither group gets no message.
                if (!trans.Result)
                {
                    if (sender.Equals(xPitchFine) ||
                        sender.Equals(xPitchFrontDrift) ||
                        sender.Equals(xPitchRearDrift) ||
                        sender.Equals(xPitchFrontTrans) ||
                        sender.Equals(xPitchRearTrans) ||
                        sender.Equals(xPitchWholeDrift))
                    {
                        MessageBoxDeliverer.GeneralError(Properties.Resources.MsgBox_Edit_Pitch_Error);
                    }
                    else if (
                        sender.Equals(xAmplitudeFront) ||
                        sender.Equals(xAmplitudeRear) ||
                        sender.Equals(xAmplitudeWhole))
                    {
                        MessageBoxDeliverer.GeneralError(Properties.Resources.MsgBox_Edit_Amplitude_Error);
                    }
                }
            }
        }

        /// <summary>
        /// Vibrato counterpart of OnParameterSliderValueChanged. It uses the same guards and
        /// transaction, but the write depends on the slider, and the first failure stops the
        /// remaining parts.
        /// </summary>
        private void OnVibratoParameterSliderValueChanged(object sender, RoutedEventArgs e)
        {
            if (sender is not AiVibratoParameterSliderControl aiParameterSlider)
            {
                return;
            }

            if (MusicalEditorVM is not MusicalEditorViewModel viewModel)
            {
                return;
            }

            if (viewModel.ActiveTrack is not WIVSMMidiTrack track)
            {
                return;
            }

            if (viewModel.VSMSequence is not WIVSMSequence vsmSequence)
            {
                return;
            }

            System.Collections.Generic.List<WIVSMMidiPart> midiParts = track.MidiParts;
            if (midiParts.Count == 0)
            {
                return;
            }

            // Edit.
            using (Transaction trans = new Transaction(vsmSequence))
            {
                bool isSucceeded = false;

                foreach (WIVSMMidiPart midiPart in midiParts)
                {
                    // Checked at the top of each part, so that after a failed write no further
                    // part is opened; the failing part itself still reaches the commit below.
                    if (isSucceeded)
                    {
                        break;
                    }
                    if (!midiPart.HasSelectedNote)
                    {
                        continue;
                    }

                    bool notifiable = midiPart.BeginScoreEdit();

                    foreach (WIVSMNote note in midiPart.SelectedNotes)
                    {
                        if (!PrepareVibrato(aiParameterSlider, note, out var vibratoValue))
                        {
                            continue;
                        }

                        bool result = false;

                        // Rate and depth are written as a vibrato event at relative tick zero and
                        // count as success when an event object is returned. Duration and the two
                        // handle depths use setters that return a bool.
                        switch (aiParameterSlider.Name)
                        {
                            case "xVibratoRate":
                                result = note.InsertVibratoEvent(VSMRelTick.Zero,
                                    VSMVibratoEventType.Rate, vibratoValue.Rate) != null;
                                break;
                            case "xVibratoDuration":
                                result = note.SetVibratoDuration(vibratoValue.DurationTick);
                                break;
                            case "xVibratoDepth":
                                result = note.InsertVibratoEvent(VSMRelTick.Zero,
                                    VSMVibratoEventType.Depth, vibratoValue.Depth) != null;
                                break;
                            case "xVibratoLeadingDepth":
                                result = note.SetVibratoLeadingDepth(vibratoValue.LeadingDepth);
                                break;
                            case "xVibratoFollowingDepth":
                                result = note.SetVibratoFollowingDepth(vibratoValue.FollowingDepth);
                                break;
                        }

                        if (!result)
                        {
                            isSucceeded = true;
                            break;
                        }
                    }

                    // Commit.
                    if (notifiable)
                    {
                        midiPart.UpdateScoreEdit(true);
                        midiPart.EndScoreEdit();

                        // Update manually for working with EditSticker mode.
                        viewModel.DoUpdateView(this, UpdateViewTypeFlag.ScoreEdited);
                    }
                }

                trans.Result = !isSucceeded;

                if (!trans.Result)
                {
                    // One vibrato error message covers all five vibrato sliders.
                    MessageBoxDeliverer.GeneralError(Properties.Resources.MsgBox_Edit_Vibrato_Error);
                }
            }
        }

        /// <summary>
        /// Draws the first selected note's values into the sliders and the toggle. For a non-AI
        /// track or an empty selection nothing is drawn, and the controls keep their previous
        /// values.
        /// </summary>
        public void UpdateViews()
        {
            WIVSMMidiTrack track = MusicalEditorVM?.ActiveTrack;
            if (track is null || track.Type != VSMTrackType.MidiAi)
            {
                return;
            }

            System.Collections.Generic.List<WIVSMNote> notes = track.SelectedNotes;
            if (notes.Count == 0)
            {
                return;
            }

            // With several notes selected, only the first one is shown, while edits apply to all
            // selected notes.
            WIVSMNote note = notes.First();
            if (note is null)
            {
                return;
            }

            VSMAiNoteExpression aiNoteExpression = note.GetAiNoteExpression();

            // Stored fractions are multiplied by 100 to match the percent sliders, e.g. 0.38 is
            // shown as 38.
            xPitchFrontTrans.RefreshUI(aiNoteExpression.PitchTransitionStart * 100, true);
            xPitchFine.RefreshUI(aiNoteExpression.PitchFine * 100, true);
            xPitchRearTrans.RefreshUI(aiNoteExpression.PitchTransitionEnd * 100, true);
            xPitchFrontDrift.RefreshUI(aiNoteExpression.PitchDriftStart * 100, true);
            xPitchWholeDrift.RefreshUI(aiNoteExpression.PitchScalingOrigin * 100, true);
            xPitchRearDrift.RefreshUI(aiNoteExpression.PitchDriftEnd * 100, true);

            xVibratoRate.RefreshUI(note.VibratoRate, true);
            xVibratoDepth.RefreshUI(note.VibratoDepth, true);
            xVibratoDuration.RefreshUI(
                Math.Round((1f - note.VibratoDurationRatio) * 100), true);
            xVibratoLeadingDepth.RefreshUI(
                note.VibratoLeadingDepth,
                true);
            xVibratoFollowingDepth.RefreshUI(
                note.VibratoFollowingDepth,
                true);
            xAiVibratoToggleButton.IsChecked = note.IsAiVibratoEnabled;

            xAmplitudeFront.RefreshUI(aiNoteExpression.AmplitudeStart * 100, true);
            xAmplitudeWhole.RefreshUI(aiNoteExpression.AmplitudeWhole * 100, true);
            xAmplitudeRear.RefreshUI(aiNoteExpression.AmplitudeEnd * 100, true);
        }

        /// <summary>
        /// Sets each slider's ControlDefaultValue, the value a Ctrl+click resets to, from the
        /// active part's default AI expression and the first selected note's default vibrato.
        /// </summary>
        public void UpdateControlDefaultValue()
        {
            if (MusicalEditorVM is not MusicalEditorViewModel viewModel)
            {
                return;
            }

            if (viewModel.ActiveTrack is not WIVSMMidiTrack track ||
                track.Type != VSMTrackType.MidiAi)
            {
                return;
            }

            // Expression defaults come from the active part, which may not be the part that holds
            // the selected note.
            if (viewModel.ActivePart is not WIVSMMidiPart activePart)
            {
                return;
            }


            System.Collections.Generic.List<WIVSMNote> notes = track.SelectedNotes;
            if (notes.Count == 0)
            {
                return;
            }

            WIVSMNote note = notes.First();
            if (note is null)
            {
                return;
            }

            VSMAiNoteExpression noteExpression = activePart.GetDefaultAiNoteExpression();

            xPitchFrontTrans.ControlDefaultValue = noteExpression.PitchTransitionStart * 100;
            xPitchFine.ControlDefaultValue = noteExpression.PitchFine * 100;
            xPitchRearTrans.ControlDefaultValue = noteExpression.PitchTransitionEnd * 100;
            xPitchFrontDrift.ControlDefaultValue = noteExpression.PitchDriftStart * 100;
            xPitchWholeDrift.ControlDefaultValue = noteExpression.PitchScalingOrigin * 100;
            xPitchRearDrift.ControlDefaultValue = noteExpression.PitchDriftEnd * 100;

            xVibratoRate.ControlDefaultValue =
                note.GetDefaultAiVibratoEventValue(VSMVibratoEventType.Rate);
            xVibratoDepth.ControlDefaultValue = note.GetDefaultAiVibratoEventValue(
                VSMVibratoEventType.Depth);
            // The default duration is converted to the slider's percent without vibrato: a default
            // of 360 ticks on a 480-tick note gives (1 - 360 / 480) * 100 = 25, computed in float
            // after the cast.
            xVibratoDuration.ControlDefaultValue = (1f -
                (float)note.GetDefaultAiVibratoDuration(note.DurationTick).Value / note.DurationTick.Value) * 100f;
            // Both handle depths share one fixed default from Note rather than a per-note value.
            xVibratoLeadingDepth.ControlDefaultValue =
                Note.defaultAiVibratoDepthHandleValue;
            xVibratoFollowingDepth.ControlDefaultValue =
                Note.defaultAiVibratoDepthHandleValue;

            xAmplitudeFront.ControlDefaultValue = noteExpression.AmplitudeStart * 100;
            xAmplitudeWhole.ControlDefaultValue = noteExpression.AmplitudeWhole * 100;
            xAmplitudeRear.ControlDefaultValue = noteExpression.AmplitudeEnd * 100;
        }

        /// <summary>
        /// Sets AI vibrato on or off for the selected notes of each part on the active track,
        /// matching the toggle's new state, inside one Transaction.
        /// </summary>
        private void OnClickAiVibrato(object sender, RoutedEventArgs e)
        {
            if (sender is not PushToggleButton button)
            {
                return;
            }

            // An indeterminate (null) IsChecked changes nothing.
            if (button.IsChecked is not bool isChecked)
            {
                return;
            }

            if (MusicalEditorVM is not MusicalEditorViewModel viewModel)
            {
                return;
            }

            if (viewModel.ActiveTrack is not WIVSMMidiTrack track)
            {
                return;
            }

            if (viewModel.VSMSequence is not WIVSMSequence vsmSequence)
            {
                return;
            }

            System.Collections.Generic.List<WIVSMMidiPart> midiParts = track.MidiParts;
            if (midiParts.Count == 0)
            {
                return;
            }

            // Edit.
            using (Transaction trans = new Transaction(vsmSequence))
            {
                bool isSucceeded = false;

                foreach (WIVSMMidiPart midiPart in midiParts)
                {
                    // Unlike in the slider handlers, these writes have no HasSelectedNote check
                    // and no BeginScoreEdit and EndScoreEdit pair around them, and no ScoreEdited
                    // update is sent.
                    foreach (WIVSMNote note in midiPart.SelectedNotes)
                    {
                        // Notes already in the requested state are skipped, so they get no write.
                        if (note.IsAiVibratoEnabled == isChecked)
                        {
                            continue;
                        }

                        if (!note.SetAiVibratoEnabled(isChecked))
                        {
                            isSucceeded = true;
                            break;
                        }
                    }

                    // After a failed write the outer loop stops too, and later parts are left
                    // unchanged.
                    if (isSucceeded)
                    {
                        break;
                    }
                }

                trans.Result = !isSucceeded;

                if (!trans.Result)
                {
                    MessageBoxDeliverer.GeneralError(Properties.Resources.MsgBox_Edit_Vibrato_Error);
                }
            }
        }
    }
}
