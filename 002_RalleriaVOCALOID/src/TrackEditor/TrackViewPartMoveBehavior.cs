/*
 * Drags the selected parts of the track view to a new time and track, or copies them when Alt is
 * held, and carries the overlapping volume and panpot breakpoints along with them. While the mouse
 * moves, OnMouseMove only updates nominee previews: AdjustTrackIndex and
 * AdjustBreakPointTrackIndex settle target rows, and one snapped offset clamped by LimitTimeDiff
 * shifts every preview, which is then laid out by summing track and lane heights. On release,
 * OnMouseLeftButtonUp opens one Transaction and runs AddMissingTrack first. It then runs the three
 * Duplicate methods or the three Move methods, each of which skips its work once trans.Result is
 * false. The steps share state through Mode, the isEndProcessing flag, the nominee canvas and the
 * nominee lane lists, which they read back rather than copying.
 */
using System;
using System.Linq;

using Ralleria.VOCALOID.MusicalEditor;
using Ralleria.VOCALOID.VSM;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using static UnitConv.UC;

namespace Ralleria.VOCALOID.TrackEditor
{
    /// <summary>
    /// The behavior class between Parts and TrackEditor
    /// This class handles
    /// - Move of Parts
    /// - Copy of Parts
    /// - Move of VolumeLane overlappling by Parts
    /// - Copy of VolumeLane overlappling by Parts
    /// </summary>
    public class TrackViewPartMoveBehavior : TrackViewBehaviorBase
    {
        /// <summary>
        /// Set for the length of a commit in OnMouseLeftButtonUp, so mouse moves and further
        /// button-up events that arrive meanwhile are ignored, for example while an error message
        /// box is open.
        /// </summary>
        private bool isEndProcessing;

        /// <summary>
        /// Model parts behind the preview elements on the nominee canvas, skipping children that
        /// are not UINomineePart or carry no Part. A new list is built on every read; in this class
        /// it serves only to check that there is something to drag.
        /// </summary>
        private List<WIVSMPart> TargetParts
        {
            get
            {
                List<WIVSMPart> parts = new List<WIVSMPart>();

                foreach (var part in AssociatedObject.xPartNomineeCanvas.Children)
                {
                    if (part is UINomineePart uiPart && uiPart.Part is not null)
                    {
                        parts.Add(uiPart.Part);
                    }
                }

                return parts;
            }
        }

        /// <summary>
        /// Same filter as TargetParts, but returns the preview elements themselves in canvas child
        /// order; AddMissingTrack relies on that order when it creates new tracks one after
        /// another.
        /// </summary>
        private List<UINomineePart> TargetUIParts
        {
            get
            {
                List<UINomineePart> parts = new List<UINomineePart>();

                foreach (var part in AssociatedObject.xPartNomineeCanvas.Children)
                {
                    if (part is UINomineePart uiPart && uiPart.Part is not null)
                    {
                        parts.Add(uiPart);
                    }
                }

                return parts;
            }
        }

        /// <summary>
        /// Hooks only move, left-button-up and lost-capture; each handler returns at once unless
        /// Mode is PartMove, so the drag must already be under way with Mode set before they do
        /// anything.
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.MouseMove += OnMouseMove;
            AssociatedObject.MouseLeftButtonUp += OnMouseLeftButtonUp;

            AssociatedObject.LostMouseCapture += OnLostMouseCapture;
        }

        /// <summary>
        /// Unhooks the same three handlers, so a detached behavior no longer reacts to the view's
        /// mouse events.
        /// </summary>
        protected override void OnDetaching()
        {
            base.OnDetaching();

            AssociatedObject.MouseMove -= OnMouseMove;
            AssociatedObject.MouseLeftButtonUp -= OnMouseLeftButtonUp;
            AssociatedObject.LostMouseCapture -= OnLostMouseCapture;
        }

        /// <summary>
        /// Rebuilds the whole preview on each move: target rows first, then one snapped tick offset
        /// shared by all parts and breakpoints, then the Y position and height of every part and
        /// breakpoint preview. Nothing in the sequence is changed here; the model is written only
        /// on button-up.
        /// </summary>
        private void OnMouseMove(object sender, MouseEventArgs args)
        {
            if (Mode != BehaviorMode.PartMove) return;

            TrackEditorViewModel? vm = VM;
            // Without a sequence or a grabbed part there is nothing to measure the offset against,
            // so the move is ignored.
            if (vm == null || vm.VSMSequence == null || TargetUIPart == null || TargetUIPart.Part == null)
                return;

            WIVSMSequence vsmSequence = vm.VSMSequence;

            // Ignores moves that arrive while the button-up commit is running, so the previews are
            // not rearranged under it.
            if (isEndProcessing) return;

            // The position relative to the track view gives the row under the cursor; subtracting
            // the row where the drag started yields a signed row offset, for example 3 when the
            // cursor is on row 4 after starting on row 1.
            Point pt = args.GetPosition(AssociatedObject);

            // Get the new track index.
            int diff = AssociatedObject.GetTrackIndex(pt.Y) - (int)TargetTrackIndex;

            // Get the parts.
            if (TargetParts.Count == 0) return;

            // Calcurate time diff.
            var targetParts = AssociatedObject.GetNomineeParts();
            // Parts and lanes are repositioned only when there is at least one preview; the
            // overlay redraw, cursor and drag scroll below run even when the list is empty.
            if (0 < targetParts.Count)
            {
                // Calcurate track index diff.
                AdjustTrackIndex(vm.VSMSequence, targetParts, diff);
                // Must follow AdjustTrackIndex, because each lane takes the TempTrackIndex just
                // chosen for the part that came from the same source track.
                AdjustBreakPointTrackIndex(targetParts);

                // The cursor and the drag start are both converted to ticks without quantizing, so
                // snapping happens once, on the derived start tick.
                Point ptCurrPos = args.GetPosition(TargetTrackControlCanvasGrid);
                // Get Current Part Posision
                VSMAbsTick currPartPosTick = vm.CalcViewPositionToTick(ptCurrPos.X, QuantizeStrategy.None);
                VSMAbsTick currNomineePartPosTick = vm.CalcViewPositionToTick(PtDownTrackView.X, QuantizeStrategy.None);
                // Subtracts the grab offset (down tick minus the part's begin) from the cursor
                // tick to get where the grabbed part's start would sit. Example: a part starting
                // at 1920, grabbed at tick 2000 (offset 80), with the cursor now at 2500, gives
                // 2420. Though typed as a relative tick, it is used as an absolute one below.
                VSMRelTick currNomineePartDeltaTick = currPartPosTick - (currNomineePartPosTick - TargetUIPart.Part.AbsBeginTick.Value);

                // Picks whichever of the unchanged start, the grid line below and the grid line
                // above lies nearest to that raw start. With a 480-tick grid and 2420 the
                // distances are 500, 500 and 20, so 2400 wins. OrderBy is stable, so on a tie the
                // unchanged start, listed first, is kept.
                VSMAbsTick newAbsPosTick = new List<VSMAbsTick>()
                {
                    TargetUIPart.Part.AbsBeginTick,
                    vm.GetQuantizedTick((VSMAbsTick)currNomineePartDeltaTick.Value, QuantizeStrategy.Down),
                    vm.GetQuantizedTick((VSMAbsTick)currNomineePartDeltaTick.Value, QuantizeStrategy.Up),
                }
                .OrderBy(x => Math.Abs(currNomineePartDeltaTick.Value - x.Value)).First();
                // The grabbed part's offset becomes the offset for every part and breakpoint,
                // after LimitTimeDiff shrinks it so nothing leaves the range from zero to the song
                // end; in the example 2400 − 1920 gives 480 before clamping.
                long timeDiff = LimitTimeDiff(newAbsPosTick.Value - TargetUIPart.Part.AbsBeginTick.Value);

                // Calcurate the View position.
                foreach (var child in AssociatedObject.xPartNomineeCanvas.Children)
                {
                    // Children that are not part previews, or have no part, get no position.
                    UINomineePart? uiNominee = child as UINomineePart;
                    if (uiNominee == null || uiNominee.Part == null)
                    {
                        continue;
                    }

                    // Time
                    uiNominee.AbsPosTick = uiNominee.OriginalAbsPosTick + timeDiff;
                    // Time and row are both taken from values fixed when the drag began
                    // (OriginalAbsPosTick, and TempTrackIndex derived from OriginalTrackIndex), so
                    // each move replaces the previous layout instead of adding to it.
                    uiNominee.TrackIndex = uiNominee.TempTrackIndex;

                    // Y is the sum of everything drawn above the target row: for each earlier
                    // track its track control, plus its volume and panpot lanes when those are
                    // unfolded and their controls are found.
                    double height = 0;
                    foreach (WIVSMTrack trk in vsmSequence.Tracks)
                    {
                        var tc = AssociatedObject.FindTrackControl(trk);
                        var volc = AssociatedObject.FindVolumeLaneControl(trk);
                        var pa = AssociatedObject.FindPanpotLaneControl(trk);
                        // On the target track the preview takes that track control's height and
                        // the sum stops; later tracks do not affect the position.
                        if (vsmSequence.IndexOf(trk) == (ulong)uiNominee.TrackIndex)
                        {
                            // TrackHeight
                            if (tc == null)
                            {
                                // Without a track control the loop stops and NomineeHeight keeps
                                // whatever value it had.
                                break;
                            }
                            uiNominee.NomineeHeight = tc.ActualHeight;
                            break;
                        }
                        else
                        {
                            // Track
                            if (tc != null)
                            {
                                height += tc.ActualHeight;
                            }

                            // VolumLane
                            if (!trk.IsFoldedVolumeLane && volc != null)
                            {
                                height += volc.ActualHeight;
                            }

                            // PanpotLane
                            if (!trk.IsFoldedPanpotLane && pa != null)
                            {
                                height += pa.ActualHeight;
                            }
                        }
                    }

                    // Added Empty Track Height
                    if (vsmSequence.Tracks.Count - 1 < uiNominee.TrackIndex)
                    {
                        // Rows past the last track are drawn as empty lanes of
                        // OutsideTrackLaneHeight. With 3 tracks and TrackIndex 4 the loop has
                        // summed all 3 tracks, and this adds one empty lane (4 − 2 − 1), placing
                        // the preview in the second row below the last track; TrackIndex 3 adds
                        // nothing.
                        height += AssociatedObject.OutsideTrackLaneHeight * (uiNominee.TrackIndex - (vsmSequence.Tracks.Count - 1) - 1);
                        uiNominee.NomineeHeight = AssociatedObject.OutsideTrackLaneHeight;
                    }
                    uiNominee.Y = height;
                    // Redraws the preview frame at its new Y and height.
                    uiNominee.InvalidateVisual();

                    // Update PreviewNote Position
                    switch (uiNominee.Part)
                    {
                        // The notes or waveform drawn inside the preview are moved to follow it;
                        // other part types get no inner update.
                        case WIVSMMidiPart midiPart:
                            AssociatedObject.MoveNomineeNotesInPart(uiNominee);
                            break;
                        case WIVSMAudioPart audioPart:
                            AssociatedObject.MoveNomineeWaveforms(uiNominee);
                            break;
                    }
                }

                // Calcurate the View position.
                for (int iNomineeIndex = 0; iNomineeIndex < AssociatedObject.xNomineeTrack.Nominees.Count; iNomineeIndex++)
                {
                    // Second pass over the automation nominee lanes: each breakpoint is shifted by
                    // the same timeDiff and placed under the row that AdjustBreakPointTrackIndex
                    // chose for its lane.
                    List<NomineeLaneBreakPoint> bps = AssociatedObject.xNomineeTrack.Nominees[iNomineeIndex].Bps;
                    for (int iBpsIndex = 0; iBpsIndex < bps.Count; iBpsIndex++)
                    {
                        // Entries with no model breakpoint are left where they are.
                        NomineeLaneBreakPoint bp = bps[iBpsIndex];
                        if (bp?.BreakPoint == null)
                        {
                            continue;
                        }

                        // Rebuilt from OriginalRelPosTick like the part ticks, so the value may be
                        // negative here; the clamp pass below and the commit methods deal with
                        // ticks below zero.
                        bp.RelPosTick = bp.OriginalRelPosTick + timeDiff;

                        // A volume lane sits directly under its track control, so its Y adds the
                        // heights of all earlier tracks with their unfolded lanes, plus the target
                        // track's control.
                        if (bp.BreakPoint is WIVSMTrackVolume)
                        {
                            WIVSMTrack? vsmTrack = null;
                            double height = 0;

                            foreach (var trk in vsmSequence.Tracks)
                            {
                                var tc = AssociatedObject.FindTrackControl(trk);
                                var volc = AssociatedObject.FindVolumeLaneControl(trk);
                                var pa = AssociatedObject.FindPanpotLaneControl(trk);
                                if (vsmSequence.IndexOf(trk) == (ulong)bp.TrackIndex)
                                {
                                    if (tc != null)
                                    {
                                        height += tc.ActualHeight;
                                    }

                                    if (volc != null)
                                    {
                                        // The preview takes the height of the target track's
                                        // volume lane control; when none is found ViewHeight keeps
                                        // its old value.
                                        bp.ViewHeight = volc.ActualHeight;
                                    }

                                    // Remembered so the lane's folded state can decide visibility;
                                    // stays null when the row has no track yet.
                                    vsmTrack = trk;
                                    break;
                                }
                                else
                                {
                                    // Track
                                    if (tc != null)
                                    {
                                        height += tc.ActualHeight;
                                    }

                                    // VolumLane
                                    if (!trk.IsFoldedVolumeLane && volc != null)
                                    {
                                        height += volc.ActualHeight;
                                    }

                                    // PanpotLane
                                    if (!trk.IsFoldedPanpotLane && pa != null)
                                    {
                                        height += pa.ActualHeight;
                                    }
                                }
                            }

                            bp.Y = height;
                            // The ?? binds before ?:, so a lane whose row has no track yet, or
                            // whose volume lane is folded, is hidden.
                            bp.Visibility = vsmTrack?.IsFoldedVolumeLane ?? true ? Visibility.Collapsed : Visibility.Visible;
                        }
                        else if (bp.BreakPoint is WIVSMPanpot)
                        {
                            // A panpot lane sits under the volume lane, so its Y also includes the
                            // target track's volume lane height.
                            WIVSMTrack? vsmTrack = null;
                            double height = 0;

                            foreach (var trk in vsmSequence.Tracks)
                            {
                                var tc = AssociatedObject.FindTrackControl(trk);
                                var volc = AssociatedObject.FindVolumeLaneControl(trk);
                                var pa = AssociatedObject.FindPanpotLaneControl(trk);
                                if (vsmSequence.IndexOf(trk) == (ulong)bp.TrackIndex)
                                {
                                    if (tc != null)
                                    {
                                        height += tc.ActualHeight;
                                    }

                                    if (volc != null)
                                    {
                                        height += volc.ActualHeight;
                                    }

                                    if (pa != null)
                                    {
                                        bp.ViewHeight = pa.ActualHeight;
                                    }
                                    else
                                    {
                                        // With no panpot lane control the preview height is set to
                                        // zero rather than left at an old value.
                                        bp.ViewHeight = 0;
                                    }

                                    vsmTrack = trk;
                                    break;
                                }
                                else
                                {
                                    // Track
                                    if (tc != null)
                                    {
                                        height += tc.ActualHeight;
                                    }

                                    // VolumLane
                                    if (!trk.IsFoldedVolumeLane && volc != null)
                                    {
                                        height += volc.ActualHeight;
                                    }

                                    // PanpotLane
                                    if (!trk.IsFoldedPanpotLane && pa != null)
                                    {
                                        height += pa.ActualHeight;
                                    }
                                }
                            }

                            bp.Y = height;
                            // Same rule as for volume, keyed on the panpot lane's folded state.
                            bp.Visibility = vsmTrack?.IsFoldedPanpotLane ?? true ? Visibility.Collapsed : Visibility.Visible;
                        }
                    }
                }

                for (int iNomineeIndex = 0; iNomineeIndex < AssociatedObject.xNomineeTrack.Nominees.Count; iNomineeIndex++)
                {
                    // Third pass: within each lane the breakpoints that ended at or before tick
                    // zero are gathered, so the last of them in list order can stand for the value
                    // at the start.
                    List<NomineeLaneBreakPoint> conflictBps = AssociatedObject.xNomineeTrack.Nominees[iNomineeIndex].Bps;

                    List<NomineeLaneBreakPoint> negativePointBps = new List<NomineeLaneBreakPoint>();
                    for (int iBpsIndex = 0; iBpsIndex < conflictBps.Count; iBpsIndex++)
                    {
                        NomineeLaneBreakPoint conflictBp = conflictBps[iBpsIndex];
                        // Zero counts as well, so a point already at zero is found and the clamp
                        // below is skipped.
                        if (conflictBp?.BreakPoint != null && conflictBp.RelPosTick <= VSMRelTick.Zero)
                        {
                            negativePointBps.Add(conflictBp);
                        }
                    }
                    if (negativePointBps.Count == 0)
                    {
                        continue;
                    }

                    // Only the last non-positive point is clamped. Example: points at −240, −120
                    // and 360 become −240, 0 and 360; the one still below zero is removed by
                    // MoveVolume or MovePanpot, or skipped by the Duplicate methods.
                    var lastBp = negativePointBps[^1];
                    if (lastBp.RelPosTick < VSMRelTick.Zero)
                    {
                        lastBp.RelPosTick = VSMRelTick.Zero;
                    }
                }
            }
            // The lane overlay is redrawn even when no preview was repositioned.
            AssociatedObject.xNomineeTrack.InvalidateVisual();

            // Copy or move is judged by the Alt key; the cursor only shows the current choice, and
            // OnMouseLeftButtonUp reads Alt again on release.
            if ((Keyboard.Modifiers & ModifierKeys.Alt) != ModifierKeys.None)   // Copy
            {
                // The cursor is assigned only when it differs, avoiding a reassignment on every
                // move.
                if (AssociatedObject.Cursor != VocCursors.Duplicate)
                    AssociatedObject.Cursor = VocCursors.Duplicate;
            }
            else if (AssociatedObject.Cursor != Cursors.Hand)
            {
                AssociatedObject.Cursor = Cursors.Hand;
            }

            // Set drag scroll.
            vm.HorizontalDragScroll = pt.X;
            // Both coordinates of the cursor, relative to the track view, feed the view model's
            // drag scrolling.
            vm.VerticalDragScroll = pt.Y;
        }

        /// <summary>
        /// Commits the drag inside one SelectionNotifier and one Transaction. AddMissingTrack runs
        /// first so GetTrack can resolve rows past the old last track, then Alt chooses copy or
        /// move. Afterwards the active part is refreshed and the lower editor zone switched, and
        /// finally the drag state, previews, cursor and capture are cleared.
        /// </summary>
        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs args)
        {
            if (Mode != BehaviorMode.PartMove) return;

            if (isEndProcessing) return;

            // Set before any work, so the move handler and any second button-up stay out until it
            // is cleared at the end.
            isEndProcessing = true;

            TrackEditorViewModel? vm = VM;
            if (vm == null || vm.VSMSequence == null || vm.Sequence == null
                || MusicalEditorVM == null)
            {
                // Returns before any model change is made.
                return;
            }

            WIVSMSequence vsmSequence = vm.VSMSequence;
            Sequence sequence = vm.Sequence;
            MusicalEditorViewModel musicalEditorVM = MusicalEditorVM;

            Point pt = args.GetPosition(AssociatedObject);

            using (SelectionNotifier sn = new SelectionNotifier(sequence))
            {
                // All model edits below, including added tracks, go into this one Transaction;
                // each step sets trans.Result and the later steps skip their work once it is
                // false.
                using (Transaction trans = new Transaction(vsmSequence))
                {
                    // Must run before the copy or move, which look up target tracks by row and
                    // skip rows that have no track.
                    AddMissingTrack(trans);

                    // Alt is read again at release, so letting go of Alt before the mouse button
                    // turns a copy into a move.
                    if ((Keyboard.Modifiers & ModifierKeys.Alt) != ModifierKeys.None)    // Copy
                    {
                        // Parts, volumes and panpots are copied in this order; each returns an
                        // empty list if trans.Result is already false or becomes false inside it.
                        var newParts = DuplicatePart(trans);
                        var newVolumes = DuplicateVolume(trans, pt);
                        var newPanpots = DuplicatePanpot(trans, pt);

                        // Any failed step leaves trans.Result false, which sends the whole copy to
                        // the error message.
                        if (trans.Result)
                        {
                            // On success the previous selection, including notes and control
                            // parameters in every MIDI part, is cleared so only the new copies end
                            // up selected.
                            sequence.SelectAllParts(false);
                            sequence.SelectAllTrackVolumes(false);
                            sequence.SelectAllTrackPanpots(false);

                            foreach (WIVSMMidiTrack midiTrk in vsmSequence.Tracks.OfType<WIVSMMidiTrack>())
                            {
                                foreach (WIVSMMidiPart part in midiTrk.MidiParts)
                                {
                                    musicalEditorVM.SelectAllNotesAndControlParameters(part, false);
                                }
                            }

                            // New parts are selected through the sequence, while new volume and
                            // panpot points are flagged directly.
                            foreach (var part in newParts)
                            {
                                sequence.SelectPart(part, true);
                            }
                            foreach (var volume in newVolumes)
                            {
                                volume.IsSelected = true;
                            }
                            foreach (var panpot in newPanpots)
                            {
                                panpot.IsSelected = true;
                            }

                            // One update tells the views that every kind of selection changed.
                            vm.DoUpdateView(this, UpdateViewTypeFlag.AllParameterSelectionChanged, null, null);

                            // [Work-around for issue 5084] #17764
                            // Do not retain a transaction with waves or breakpoints modified until ScrollToPart is executed.
                            trans.Dispose();

                            // After the early dispose, the frontmost selected copy becomes the
                            // active part, and a MIDI one is scrolled into the musical editor from
                            // its head.
                            var foremostSelectedPart = vsmSequence.ForemostSelectedPart;
                            if (foremostSelectedPart != null)
                            {
                                sequence.SetActivePartAndTrack(foremostSelectedPart);
                                if (foremostSelectedPart is WIVSMMidiPart midiPart)
                                {
                                    musicalEditorVM.ScrollToPart(midiPart, PartScrollType.PartHeadLeft, VSMAbsTick.Zero);
                                }
                            }
                        }
                        else
                        {
                            // The same message is shown whichever copy step failed: part, volume
                            // or panpot.
                            MessageBoxDeliverer.GeneralError(Properties.Resources.MsgBox_Duplicate_MidiPart_Error);
                        }
                    }
                    else
                    {
                        // Parts move first, then the volume and panpot breakpoints that travel
                        // with them; each step checks trans.Result before doing anything.
                        MovePart(trans);
                        MoveVolume(trans, pt);
                        MovePanpot(trans, pt);

                        // Unlike the copy branch, the existing selection is kept, so no selection
                        // is cleared here.
                        if (trans.Result)
                        {
                            // Only the volume and panpot selection views are refreshed, since
                            // moving changes no selection of parts.
                            vm.DoUpdateView(this, UpdateViewTypeFlag.TrackVolumeSelectionChanged, null, null);
                            vm.DoUpdateView(this, UpdateViewTypeFlag.PanpotSelectionChanged, null, null);

                            // When the frontmost selected part is a MIDI part, the musical editor
                            // is scrolled to its head.
                            if (vsmSequence.ForemostSelectedPart is WIVSMMidiPart foremostMidiPart)
                            {
                                musicalEditorVM.ScrollToPart(foremostMidiPart, PartScrollType.PartHeadLeft, VSMAbsTick.Zero);
                            }
                        }
                        else
                        {
                            // The same message is shown whichever move step failed.
                            MessageBoxDeliverer.GeneralError(Properties.Resources.MsgBox_Move_MidiPart_Error);
                        }
                    }
                }
            }

            // Runs whether the commit succeeded or not, so the editor keeps following the active
            // part.
            var activeTrack = vm.ActiveTrack;
            if (activeTrack != null)
            {
                // An audio track takes the active audio part; every other track type takes the
                // active MIDI part.
                var activePart = activeTrack.Type == VSMTrackType.Audio ? (WIVSMPart?)vm.ActiveAudioPart : (WIVSMPart?)vm.ActiveMidiPart;

                if (activePart != null)
                {
                    var mainWindow = MainWindow;
                    // The editor is only touched when the main window exists and shows it.
                    if (mainWindow != null && mainWindow.IsEditorShown)
                    {
                        // When SetActivePartAndTrack reports success on a MIDI track, the note
                        // scroll position is saved.
                        if (sequence.SetActivePartAndTrack(activePart))
                        {
                            if (vm.ActiveTrack is WIVSMMidiTrack)
                            {
                                musicalEditorVM.SaveScrollPositionNoteNumber();
                            }
                        }

                        if (activePart.Parent != null)
                        {

                            // Both Midi and MidiAi tracks use the musical lower zone and audio
                            // tracks the wave zone; ShowLowerZone is called only when the zone
                            // differs.
                            if (activePart.Parent.Type == VSMTrackType.Midi || activePart.Parent.Type == VSMTrackType.MidiAi)
                            {
                                if (mainWindow.LowerZoneKind != LowerZoneKindEnum.Musical)
                                {
                                    mainWindow.ShowLowerZone(LowerZoneKindEnum.Musical);
                                }
                            }
                            else if (activePart.Parent.Type == VSMTrackType.Audio && mainWindow.LowerZoneKind != LowerZoneKindEnum.Wave)
                            {
                                mainWindow.ShowLowerZone(LowerZoneKindEnum.Wave);
                            }
                        }
                    }
                }
            }

            // Mode returns to Idle before ReleaseMouseCapture, which raises LostMouseCapture in
            // WPF; OnLostMouseCapture then sees Idle and returns at once, so the cancel path does
            // not run as well.
            isEndProcessing = false;
            Mode = BehaviorMode.Idle;
            AssociatedObject.ClearNominees();
            AssociatedObject.Cursor = null;
            AssociatedObject.ReleaseMouseCapture();
        }

        /// <summary>
        /// Creates tracks for previews that point past the last track, each of the type of its
        /// source part's track. It expects those rows to be consecutive, as adjustTempTrackIndex
        /// leaves them, and previews for the same new row to be adjacent in canvas order. Example:
        /// 3 tracks and previews on rows 3, 3 and 4: the first adds row 3, the second fails the
        /// test because NumTrack is now 4, the third adds row 4.
        /// </summary>
        private void AddMissingTrack(Transaction trans)
        {
            TrackEditorViewModel? vm = VM;
            if (vm == null || vm.VSMSequence == null)
            {
                trans.Result = false;
                return;
            }
            WIVSMSequence vsmSequence = vm.VSMSequence;

            int prevUITrackIndex = 0;
            foreach (var nomineePart in TargetUIParts)
            {
                // NumTrack is read anew each time and grows with every added track;
                // prevUITrackIndex keeps a second track from being added for the row just created.
                if (vsmSequence.NumTrack <= (ulong)nomineePart.TrackIndex && prevUITrackIndex != nomineePart.TrackIndex)
                {
                    var part = nomineePart.Part;
                    if (part != null)
                    {
                        var track = part.Parent;
                        if (track != null)
                        {
                            // The new track takes the type of the track the dragged part came
                            // from.
                            var newTrack = vm.AddTrack(track.Type, true).vsmTrack;
                            if (newTrack == null)
                            {
                                // A failed AddTrack fails the whole transaction, so the copy or
                                // move that follows does nothing.
                                trans.Result = false;
                                return;
                            }

                            prevUITrackIndex = nomineePart.TrackIndex;
                        }
                    }
                }
            }

            // NOTE: Since this is not considered as a transaction, Dispose() is not called here.
        }

        #region copy

        /// <summary>
        /// Copies each preview's part onto the track at its preview row and returns the new parts
        /// so the caller can select them; on any failure the list comes back empty.
        /// </summary>
        private List<WIVSMPart> DuplicatePart(Transaction trans)
        {
            List<WIVSMPart> newParts = new List<WIVSMPart>();
            // A failure in AddMissingTrack means nothing is copied.
            if (!trans.Result) return newParts;

            TrackEditorViewModel? vm = TrackViewBehaviorBase.VM;
            if (vm == null) return newParts;

            WIVSMSequence? vsmSequence = vm.VSMSequence;
            if (vsmSequence == null) return newParts;

            foreach (var child in AssociatedObject.xPartNomineeCanvas.Children)
            {
                if (child is UINomineePart uiPart)
                {
                    // Find the track at which the UINomineePart is target.
                    WIVSMTrack? targetTrack = vsmSequence.GetTrack((ulong)uiPart.TrackIndex);
                    // Previews whose row has no track are skipped without failing the copy.
                    if (targetTrack != null)
                    {
                        // Move it.
                        if (uiPart.Part is WIVSMAudioPart audioPart)
                        {
                            // Audio parts are placed through GetAudioPartPosition with the drag
                            // offset rather than at the preview tick directly.
                            VSMAbsTick movedPosition = vm.GetAudioPartPosition(audioPart, uiPart.AbsPosTick - uiPart.OriginalAbsPosTick);
                            var newPart = targetTrack.DuplicatePart(movedPosition, audioPart);
                            // A failed copy stops the loop and marks the transaction failed.
                            if (newPart == null)
                            {
                                trans.Result = false;
                                break;
                            }

                            newParts.Add(newPart);
                        }
                        else
                        {
                            bool resetPhonemes = false;
                            if (uiPart.Part is WIVSMMidiPart midiPart)
                            {
                                // A MIDI part copied onto a track of another type, such as from
                                // Midi to MidiAi, gets its phonemes reset after copying.
                                if (targetTrack.Type != midiPart.Parent?.Type)
                                {
                                    resetPhonemes = true;
                                }
                            }

                            if (uiPart.Part == null)
                            {
                                trans.Result = false;
                                break;
                            }
                            // Other parts are copied at the preview's tick.
                            var newPart = targetTrack.DuplicatePart(uiPart.AbsPosTick, uiPart.Part);
                            if (newPart == null)
                            {
                                trans.Result = false;
                                break;
                            }

                            newParts.Add(newPart);

                            if (resetPhonemes)
                            {
                                if (newPart is WIVSMMidiPart newMidiPart)
                                {
                                    // The reset result becomes the transaction result, so a failed
                                    // reset stops the loop and fails the copy.
                                    trans.Result = newMidiPart.ResetPhonemes();
                                    if (!trans.Result)
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // On failure the returned list is emptied, so the caller selects nothing and shows the
            // error.
            if (!trans.Result)
            {
                // NOTE : Transaction is not declared.
                newParts.Clear();
            }

            return newParts;
        }

        /// <summary>
        /// Writes the previewed volume lanes onto their target tracks as new breakpoints, leaving
        /// the source points in place. For each track that a lane points to, it clears the lane's
        /// tick span there, inserts one point per preview point at or after tick zero, and returns
        /// the new points for selection.
        /// </summary>
        private List<WIVSMTrackVolume> DuplicateVolume(Transaction trans, Point ptUp)
        {
            List<WIVSMTrackVolume> newVolumes = new List<WIVSMTrackVolume>();
            // Nothing is copied after an earlier failure.
            if (!trans.Result) return newVolumes;

            WIVSMSequence? vsmSequence = TrackViewBehaviorBase.VM?.VSMSequence;
            if (vsmSequence == null) return newVolumes;

            // Tracks are walked bottom to top when the drop is below the start point and top to
            // bottom otherwise, the same order MoveVolume uses.
            if (PtDownTrackView.Y < ptUp.Y)
            {
                for (int trackIndex = vsmSequence.Tracks.Count - 1; 0 <= trackIndex; trackIndex--)
                {
                    WIVSMTrack? trk = vsmSequence.Tracks?[trackIndex];
                    if (trk == null) continue;

                    // Get Target VolumeLanes.
                    List<NomineeLaneBreakPoint> nomineeVolumes = GetTargetVolumes(trk);

                    // A track gets work only if a lane targets it; the clearing removes every
                    // existing point in the lane's span, except that a point at tick zero has its
                    // value reset instead.
                    if (0 < nomineeVolumes.Count)
                    {
                        // The positions destinated by Nominee Volume Lanes are deleted.
                        trans.Result = DeleteDestinationVolumes(trk, nomineeVolumes, true);
                        if (!trans.Result)
                        {
                            break;
                        }

                        // Set.
                        // Move
                        if (PtDownTrackView.X < ptUp.X)
                        {
                            // Move Inserted Volumes to Rear
                            for (int iVol = nomineeVolumes.Count - 1; 0 <= iVol; iVol--)
                            {
                                // Preview points still below zero after the clamp pass are not
                                // copied.
                                if (VSMRelTick.Zero <= nomineeVolumes[iVol].RelPosTick)
                                {
                                    WIVSMTrackVolume? newVol = trk.InsertVolume(nomineeVolumes[iVol].RelPosTick,
                                                                    nomineeVolumes[iVol].Value);
                                    // A failed insert marks the failure; the check after this loop
                                    // then stops the track walk.
                                    if (newVol == null)
                                    {
                                        trans.Result = false;
                                        break;
                                    }
                                    // Collected for the caller, which selects them once the copy
                                    // succeeds.
                                    newVolumes.Add(newVol);
                                }
                            }
                        }
                        else
                        {
                            // Move Inserted Volumes to Front
                            for (int iVol = 0; iVol < nomineeVolumes.Count; iVol++)
                            {
                                if (VSMRelTick.Zero <= nomineeVolumes[iVol].RelPosTick)
                                {
                                    WIVSMTrackVolume? newVol = trk.InsertVolume(nomineeVolumes[iVol].RelPosTick,
                                                                    nomineeVolumes[iVol].Value);
                                    if (newVol == null)
                                    {
                                        trans.Result = false;
                                        break;
                                    }
                                    newVolumes.Add(newVol);
                                }
                            }
                        }

                        // One failed track ends the copy for all later tracks.
                        if (!trans.Result)
                        {
                            break;
                        }
                    }
                }
            }
            else
            {
                // Same steps for an upward or level drag, walking from the first track to the
                // last.
                for (int trackIndex = 0; trackIndex < vsmSequence.Tracks.Count; trackIndex++)
                {
                    // Within each track, points are inserted last to first on a rightward drag and
                    // first to last otherwise, as in the downward branch.
                    WIVSMTrack? trk = vsmSequence.GetTrack((ulong)trackIndex);
                    if (trk == null) continue;

                    // Get Target VolumeLanes
                    List<NomineeLaneBreakPoint> nomineeVolumes = GetTargetVolumes(trk);

                    if (0 < nomineeVolumes.Count)
                    {
                        // The positions destinated by Nominee Volume Lanes are deleted.
                        trans.Result = DeleteDestinationVolumes(trk, nomineeVolumes, true);
                        if (!trans.Result)
                        {
                            break;
                        }

                        // Set
                        if (PtDownTrackView.X < ptUp.X)
                        {
                            // Move Inserted Volumes to Rear
                            for (int iVol = nomineeVolumes.Count - 1; 0 <= iVol; iVol--)
                            {

                                if (VSMRelTick.Zero <= nomineeVolumes[iVol].RelPosTick)
                                {
                                    WIVSMTrackVolume? newVol = trk.InsertVolume(nomineeVolumes[iVol].RelPosTick,
                                                                    nomineeVolumes[iVol].Value);
                                    if (newVol == null)
                                    {
                                        trans.Result = false;
                                        break;
                                    }
                                    newVolumes.Add(newVol);
                                }
                            }
                        }
                        else
                        {
                            // Move Inserted Volumes to Front
                            for (int iVol = 0; iVol < nomineeVolumes.Count; iVol++)
                            {
                                if (VSMRelTick.Zero <= nomineeVolumes[iVol].RelPosTick)
                                {
                                    WIVSMTrackVolume? newVol = trk.InsertVolume(nomineeVolumes[iVol].RelPosTick,
                                                                    nomineeVolumes[iVol].Value);
                                    if (newVol == null)
                                    {
                                        trans.Result = false;
                                        break;
                                    }
                                    newVolumes.Add(newVol);
                                }
                            }
                        }

                        if (!trans.Result)
                        {
                            break;
                        }
                    }
                }
            }

            // On failure the returned list is emptied, so nothing is selected.
            if (!trans.Result)
            {
                // NOTE : Transaction is not declared.
                newVolumes.Clear();
            }

            return newVolumes;
        }

        /// <summary>
        /// Same procedure as DuplicateVolume, applied to panpot lanes through InsertPanpot and
        /// DeleteDestinationPanpots.
        /// </summary>
        private List<WIVSMPanpot> DuplicatePanpot(Transaction trans, Point ptUp)
        {
            List<WIVSMPanpot> newPanpots = new List<WIVSMPanpot>();
            if (!trans.Result) return newPanpots;

            WIVSMSequence? vsmSequence = TrackViewBehaviorBase.VM?.VSMSequence;
            if (vsmSequence == null) return newPanpots;

            // The walk order follows the vertical drag direction, as for volumes.
            if (PtDownTrackView.Y < ptUp.Y)
            {
                for (int trackIndex = vsmSequence.Tracks.Count - 1; 0 <= trackIndex; trackIndex--)
                {
                    WIVSMTrack? trk = vsmSequence.Tracks?[trackIndex];
                    if (trk == null) continue;

                    // Target VolumeLaneを取得する.
                    List<NomineeLaneBreakPoint> nomineePanpots = GetTargetPanpots(trk);

                    // The lane's span on the target track is cleared before each point at or after
                    // zero is inserted.
                    if (0 < nomineePanpots.Count)
                    {
                        // Nominee Volume Lane のさす位置に存在するVolumeを消す. 
                        trans.Result = DeleteDestinationPanpots(trk, nomineePanpots, true);
                        if (!trans.Result)
                        {
                            break;
                        }

                        // Set.
                        // Move
                        if (PtDownTrackView.X < ptUp.X)
                        {
                            // Rightward drags insert from the last point back to the first,
                            // leftward ones from the first point on.
                            for (int iVol = nomineePanpots.Count - 1; 0 <= iVol; iVol--)
                            {

                                // Points still below zero are not copied.
                                if (VSMRelTick.Zero <= nomineePanpots[iVol].RelPosTick)
                                {
                                    WIVSMPanpot? newVol = trk.InsertPanpot(nomineePanpots[iVol].RelPosTick,
                                                                    nomineePanpots[iVol].Value);
                                    if (newVol == null)
                                    {
                                        trans.Result = false;
                                        break;
                                    }
                                    newPanpots.Add(newVol);
                                }
                            }
                        }
                        else
                        {
                            for (int iVol = 0; iVol < nomineePanpots.Count; iVol++)
                            {

                                if (VSMRelTick.Zero <= nomineePanpots[iVol].RelPosTick)
                                {
                                    WIVSMPanpot? newVol = trk.InsertPanpot(nomineePanpots[iVol].RelPosTick,
                                                                    nomineePanpots[iVol].Value);
                                    if (newVol == null)
                                    {
                                        trans.Result = false;
                                        break;
                                    }
                                    newPanpots.Add(newVol);
                                }
                            }
                        }

                        // One failed track ends the copy for all later tracks.
                        if (!trans.Result)
                        {
                            break;
                        }
                    }
                }
            }
            else
            {
                // Upward or level drag: tracks from first to last.
                for (int trackIndex = 0; trackIndex < vsmSequence.Tracks.Count; trackIndex++)
                {
                    WIVSMTrack? trk = vsmSequence.GetTrack((ulong)trackIndex);
                    if (trk == null) continue;

                    // Target VolumeLaneを取得する.
                    List<NomineeLaneBreakPoint> nomineePanpots = GetTargetPanpots(trk);

                    if (0 < nomineePanpots.Count)
                    {
                        // Nominee Volume Lane のさす位置に存在するVolumeを消す. 
                        trans.Result = DeleteDestinationPanpots(trk, nomineePanpots, true);
                        if (!trans.Result)
                        {
                            break;
                        }

                        // Set.
                        // Move
                        if (PtDownTrackView.X < ptUp.X)
                        {
                            for (int iVol = nomineePanpots.Count - 1; 0 <= iVol; iVol--)
                            {

                                if (VSMRelTick.Zero <= nomineePanpots[iVol].RelPosTick)
                                {
                                    WIVSMPanpot? newVol = trk.InsertPanpot(nomineePanpots[iVol].RelPosTick,
                                                                    nomineePanpots[iVol].Value);
                                    if (newVol == null)
                                    {
                                        trans.Result = false;
                                        break;
                                    }
                                    newPanpots.Add(newVol);
                                }
                            }
                        }
                        else
                        {
                            for (int iVol = 0; iVol < nomineePanpots.Count; iVol++)
                            {

                                if (VSMRelTick.Zero <= nomineePanpots[iVol].RelPosTick)
                                {
                                    WIVSMPanpot? newVol = trk.InsertPanpot(nomineePanpots[iVol].RelPosTick,
                                                                    nomineePanpots[iVol].Value);
                                    if (newVol == null)
                                    {
                                        trans.Result = false;
                                        break;
                                    }
                                    newPanpots.Add(newVol);
                                }
                            }
                        }

                        if (!trans.Result)
                        {
                            break;
                        }
                    }
                }
            }

            // On failure the returned list is emptied, so nothing is selected.
            if (!trans.Result)
            {
                // NOTE : Transaction is not declared.
                newPanpots.Clear();
            }

            return newPanpots;
        }

        #endregion copy

        #region move

        /// <summary>
        /// Moves each preview's part to the track and tick shown by its preview, stopping at the
        /// first failure with trans.Result false.
        /// </summary>
        private void MovePart(Transaction trans)
        {
            TrackEditorViewModel? vm = VM;
            // Nothing moves after a failure in AddMissingTrack.
            if (!trans.Result || vm == null) return;

            WIVSMSequence? vsmSequence = vm.VSMSequence;
            if (vsmSequence == null) return;

            Sequence? sequence = vm.Sequence;
            if (sequence == null) return;

            // Reselect 対象 Partを先にして、Activeにできるようにする。
            if (0 < AssociatedObject.xPartNomineeCanvas.Children.Count)
            {
                // Only the first canvas child is passed on; if it is not a preview with a part, no
                // part is preferred.
                UINomineePart? uiNominees = AssociatedObject.xPartNomineeCanvas.Children[0] as UINomineePart;
                if (uiNominees != null)
                {
                    var part = uiNominees.Part;
                    if (part != null)
                    {
                        sequence.SetPreferablePart(part);
                    }
                }
            }

            // Move
            foreach (var part in AssociatedObject.xPartNomineeCanvas.Children.OfType<UINomineePart>())
            {
                // A preview whose row has no track is skipped, and its part stays where it was.
                WIVSMTrack? targetTrack = vsmSequence.GetTrack((ulong)part.TrackIndex);
                if (targetTrack == null)
                {
                    continue;
                }

                // Move it.
                if (part.Part is WIVSMAudioPart audioPart)
                {
                    // Audio parts get their tick from GetAudioPartPosition and the drag offset,
                    // then move through their current track.
                    VSMAbsTick movedPosition = vm.GetAudioPartPosition(audioPart, part.AbsPosTick - part.OriginalAbsPosTick);
                    if (audioPart.Parent == null)
                    {
                        trans.Result = false;
                        return;
                    }
                    // A failed move ends the method with the transaction marked failed.
                    trans.Result = audioPart.Parent.MovePart(movedPosition, targetTrack, audioPart);
                    if (!trans.Result)
                    {
                        return;
                    }
                }
                else
                {
                    // The track types are compared before the move, while Parent is still the
                    // source track.
                    bool resetPhonemes = false;
                    if (part.Part is WIVSMMidiPart midiPart)
                    {
                        var midiTrack = midiPart.Parent;
                        if (midiTrack != null)
                        {
                            if (targetTrack.Type != midiTrack.Type)
                            {
                                resetPhonemes = true;
                            }
                        }
                    }

                    // A part without a track cannot be moved and fails the transaction.
                    if (part.Part == null || part.Part.Parent == null)
                    {
                        trans.Result = false;
                        return;
                    }
                    // The source track's MovePart performs the move onto targetTrack.
                    trans.Result = part.Part.Parent.MovePart(part.AbsPosTick, targetTrack, part.Part);
                    if (!trans.Result)
                    {
                        return;
                    }

                    // Phonemes are reset after the move, once the part is on the track of the
                    // other type.
                    if (resetPhonemes)
                    {
                        if (part.Part is WIVSMMidiPart newMidiPart)
                        {
                            trans.Result = newMidiPart.ResetPhonemes();
                            if (!trans.Result)
                            {
                                return;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Moves the previewed volume points onto their target tracks. For each target track it
        /// clears the lane's span, then per point removes it if it ended below zero, copies it if
        /// it sits at tick zero, or moves it. Tracks are walked in the vertical drag direction, so
        /// a track is cleared only after its own points have left: dragging down one row, track 2
        /// is cleared and filled from track 1 before track 1 is cleared for the points from track
        /// 0.
        /// </summary>
        private void MoveVolume(Transaction trans, Point ptUp)
        {
            TrackEditorViewModel? vm = VM;
            if (!trans.Result || vm == null) return;

            WIVSMSequence? vsmSequence = vm.VSMSequence;
            if (vsmSequence == null) return;

            // Downward drop: tracks from last to first.
            if (PtDownTrackView.Y < ptUp.Y)
            {
                for (int trackIndex = vsmSequence.Tracks.Count - 1; 0 <= trackIndex; trackIndex--)
                {
                    WIVSMTrack? trk = vsmSequence.Tracks[trackIndex];
                    if (trk == null) continue;

                    // Get Target VolumeLanes
                    List<NomineeLaneBreakPoint> nomineeVolumes = GetTargetVolumes(trk);

                    if (0 < nomineeVolumes.Count)
                    {
                        // When the lane's first point already belongs to this track, isAllDelete
                        // is false, so selected points in the span survive the clearing; for a
                        // lane arriving from another track every point in the span is cleared.
                        WIVSMTrackVolume? vol = nomineeVolumes[0].BreakPoint as WIVSMTrackVolume;
                        if (vol != null)
                        {
                            var volTrk = vol.Parent;
                            if (volTrk != null && volTrk.Equals(trk))
                            {
                                // The positions destinated by Nominee Volume Lanes are deleted.
                                trans.Result = DeleteDestinationVolumes(trk, nomineeVolumes, false);
                            }
                            else
                            {
                                // The lane came from another track, so the whole destination span
                                // is cleared.
                                trans.Result = DeleteDestinationVolumes(trk, nomineeVolumes, true);
                            }
                        }
                        else
                        {
                            // The positions destinated by Nominee Volume Lanes are deleted.
                            trans.Result = DeleteDestinationVolumes(trk, nomineeVolumes, true);
                        }

                        // A failed clearing ends the move for every later track.
                        if (!trans.Result)
                        {
                            break;
                        }

                        if (PtDownTrackView.X < ptUp.X)
                        {
                            // Move Inserted Volumes to Rear
                            for (int iVol = nomineeVolumes.Count - 1; 0 <= iVol; iVol--)
                            {
                                // Points are handled from last to first on a rightward drag and
                                // from first to last otherwise.
                                WIVSMTrackVolume? targetVol = nomineeVolumes[iVol].BreakPoint as WIVSMTrackVolume;
                                if (targetVol != null)
                                {
                                    // A point that stayed below zero after the clamp pass is
                                    // deleted from the model instead of moved.
                                    if (nomineeVolumes[iVol].RelPosTick < VSMRelTick.Zero)
                                    {
                                        trans.Result = trk.RemoveVolume(targetVol);
                                    }
                                    else if (targetVol.RelPosTick == 0.toVSMRelTick())
                                    {
                                        // The point at tick zero is not moved: a copy is made at
                                        // the new tick and the selection passes to the copy, so
                                        // the source keeps a point at zero. Example: with an
                                        // offset of 480 the zero point stays and a copy appears at
                                        // 480.
                                        var newVol = trk.DuplicateVolume(nomineeVolumes[iVol].RelPosTick, targetVol);
                                        trans.Result = newVol != null;
                                        targetVol.IsSelected = false;
                                        if (newVol != null)
                                        {
                                            newVol.IsSelected = true;
                                        }

                                    }
                                    else
                                    {
                                        // Other points are moved through the target track's
                                        // MoveVolume, including points that come from another
                                        // track.
                                        trans.Result = trk.MoveVolume(nomineeVolumes[iVol].RelPosTick, targetVol);
                                    }

                                    // The first failure stops the points of this lane.
                                    if (!trans.Result)
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Leftward drag: points from first to last, same three cases.
                            for (int iVol = 0; iVol < nomineeVolumes.Count; iVol++)
                            {
                                WIVSMTrackVolume? targetVol = nomineeVolumes[iVol].BreakPoint as WIVSMTrackVolume;
                                if (targetVol != null)
                                {
                                    if (nomineeVolumes[iVol].RelPosTick < VSMRelTick.Zero)
                                    {
                                        trans.Result = trk.RemoveVolume(targetVol);
                                    }
                                    else if (targetVol.RelPosTick == 0.toVSMRelTick())
                                    {
                                        var newVol = trk.DuplicateVolume(nomineeVolumes[iVol].RelPosTick, targetVol);
                                        trans.Result = newVol != null;
                                        targetVol.IsSelected = false;
                                        if (newVol != null)
                                        {
                                            newVol.IsSelected = true;
                                        }

                                    }
                                    else
                                    {
                                        trans.Result = trk.MoveVolume(nomineeVolumes[iVol].RelPosTick, targetVol);
                                    }
                                    if (!trans.Result)
                                    {
                                        break;
                                    }
                                }
                            }
                        }

                        // A failed lane ends the move for every later track.
                        if (!trans.Result)
                        {
                            break;
                        }
                    }
                }
            }
            else
            {
                // Upward or level drag: tracks from first to last, with the same per-track steps.
                for (int trackIndex = 0; trackIndex < vsmSequence.Tracks.Count; trackIndex++)
                {
                    WIVSMTrack? trk = vsmSequence.Tracks[trackIndex];
                    if (trk == null) continue;

                    // Target VolumeLaneを取得する.
                    List<NomineeLaneBreakPoint> nomineeVolumes = GetTargetVolumes(trk);

                    if (0 < nomineeVolumes.Count)
                    {
                        // Same rule: a lane already on this track spares its selected points
                        // during clearing.
                        WIVSMTrackVolume? vol = nomineeVolumes[0].BreakPoint as WIVSMTrackVolume;
                        if (vol != null)
                        {
                            var volTrk = vol.Parent;
                            if (volTrk != null && volTrk.Equals(trk))
                            {
                                // Nominee Volume Lane のさす位置に存在するVolumeを消す. 
                                trans.Result = DeleteDestinationVolumes(trk, nomineeVolumes, false);
                            }
                            else
                            {
                                trans.Result = DeleteDestinationVolumes(trk, nomineeVolumes, true);
                            }
                        }
                        else
                        {
                            // Nominee Volume Lane のさす位置に存在するVolumeを消す. 
                            trans.Result = DeleteDestinationVolumes(trk, nomineeVolumes, true);
                        }

                        if (!trans.Result)
                        {
                            break;
                        }

                        if (PtDownTrackView.X < ptUp.X)
                        {
                            // Rightward drag: points from last to first.
                            for (int iVol = nomineeVolumes.Count - 1; 0 <= iVol; iVol--)
                            {
                                WIVSMTrackVolume? targetVol = nomineeVolumes[iVol].BreakPoint as WIVSMTrackVolume;
                                if (targetVol != null)
                                {
                                    if (nomineeVolumes[iVol].RelPosTick < VSMRelTick.Zero)
                                    {
                                        trans.Result = trk.RemoveVolume(targetVol);
                                    }
                                    else if (targetVol.RelPosTick == 0.toVSMRelTick())
                                    {
                                        var newVol = trk.DuplicateVolume(nomineeVolumes[iVol].RelPosTick, targetVol);
                                        trans.Result = newVol != null;
                                        targetVol.IsSelected = false;
                                        if (newVol != null)
                                        {
                                            newVol.IsSelected = true;
                                        }

                                    }
                                    else
                                    {
                                        trans.Result = trk.MoveVolume(nomineeVolumes[iVol].RelPosTick, targetVol);
                                    }

                                    if (!trans.Result)
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            for (int iVol = 0; iVol < nomineeVolumes.Count; iVol++)
                            {

                                WIVSMTrackVolume? targetVol = nomineeVolumes[iVol].BreakPoint as WIVSMTrackVolume;
                                if (targetVol != null)
                                {
                                    if (nomineeVolumes[iVol].RelPosTick < VSMRelTick.Zero)
                                    {
                                        trans.Result = trk.RemoveVolume(targetVol);
                                    }
                                    else if (targetVol.RelPosTick == 0.toVSMRelTick())
                                    {
                                        var newVol = trk.DuplicateVolume(nomineeVolumes[iVol].RelPosTick, targetVol);
                                        trans.Result = newVol != null;
                                        targetVol.IsSelected = false;
                                        if (newVol != null)
                                        {
                                            newVol.IsSelected = true;
                                        }
                                    }
                                    else
                                    {
                                        trans.Result = trk.MoveVolume(nomineeVolumes[iVol].RelPosTick, targetVol);
                                    }
                                }
                            }
                        }

                        if (!trans.Result)
                        {
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same procedure as MoveVolume for panpot lanes, using RemovePanpot, DuplicatePanpot and
        /// MovePanpot, with the same track order.
        /// </summary>
        private void MovePanpot(Transaction trans, Point ptUp)
        {
            if (!trans.Result) return;

            WIVSMSequence? vsmSequence = TrackViewBehaviorBase.VM?.VSMSequence;
            if (vsmSequence == null) return;

            // Downward drop: tracks from last to first.
            if (PtDownTrackView.Y < ptUp.Y)
            {
                for (int trackIndex = vsmSequence.Tracks.Count - 1; 0 <= trackIndex; trackIndex--)
                {
                    WIVSMTrack? trk = vsmSequence.Tracks[trackIndex];
                    if (trk == null) continue;

                    // Get Target PanpotLanes
                    List<NomineeLaneBreakPoint> nomineePanpots = GetTargetPanpots(trk);

                    if (0 < nomineePanpots.Count)
                    {
                        // A lane whose first point is already on this track spares selected points
                        // during clearing; a lane from another track clears the whole span.
                        WIVSMPanpot? panpot = nomineePanpots[0].BreakPoint as WIVSMPanpot;
                        if (panpot != null)
                        {
                            var panpotTrk = panpot.Parent;
                            if (panpotTrk != null && panpotTrk.Equals(trk))
                            {
                                // The positions destinated by Nominee Volume Lanes are deleted.
                                trans.Result = DeleteDestinationPanpots(trk, nomineePanpots, false);
                            }
                            else
                            {
                                trans.Result = DeleteDestinationPanpots(trk, nomineePanpots, true);
                            }
                        }
                        else
                        {
                            // The positions destinated by Nominee Volume Lanes are deleted.
                            trans.Result = DeleteDestinationPanpots(trk, nomineePanpots, true);
                        }
                        if (!trans.Result)
                        {
                            break;
                        }

                        if (PtDownTrackView.X < ptUp.X)
                        {
                            // Move Inserted Volumes to Rear
                            for (int iVol = nomineePanpots.Count - 1; 0 <= iVol; iVol--)
                            {
                                // Points are handled from last to first on a rightward drag.
                                WIVSMPanpot? targetVol = nomineePanpots[iVol].BreakPoint as WIVSMPanpot;
                                if (targetVol != null)
                                {
                                    if (nomineePanpots[iVol].RelPosTick < VSMRelTick.Zero)
                                    {
                                        // A point still below zero is deleted.
                                        trans.Result = trk.RemovePanpot(targetVol);
                                    }
                                    else if (targetVol.RelPosTick == 0.toVSMRelTick())
                                    {
                                        // The point at tick zero stays; a copy at the new tick
                                        // takes over the selection.
                                        var newVol = trk.DuplicatePanpot(nomineePanpots[iVol].RelPosTick, targetVol);
                                        trans.Result = newVol != null;
                                        targetVol.IsSelected = false;
                                        if (newVol != null)
                                        {
                                            newVol.IsSelected = true;
                                        }

                                    }
                                    else
                                    {
                                        // Other points move through the target track.
                                        trans.Result = trk.MovePanpot(nomineePanpots[iVol].RelPosTick, targetVol);
                                    }
                                    if (!trans.Result)
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Move Inserted Volumes to Front
                            for (int iVol = 0; iVol < nomineePanpots.Count; iVol++)
                            {
                                WIVSMPanpot? targetVol = nomineePanpots[iVol].BreakPoint as WIVSMPanpot;
                                if (targetVol != null)
                                {
                                    if (nomineePanpots[iVol].RelPosTick < VSMRelTick.Zero)
                                    {
                                        trans.Result = trk.RemovePanpot(targetVol);
                                    }
                                    else if (targetVol.RelPosTick == 0.toVSMRelTick())
                                    {
                                        var newVol = trk.DuplicatePanpot(nomineePanpots[iVol].RelPosTick, targetVol);
                                        trans.Result = newVol != null;
                                        targetVol.IsSelected = false;
                                        if (newVol != null)
                                        {
                                            newVol.IsSelected = true;
                                        }

                                    }
                                    else
                                    {
                                        trans.Result = trk.MovePanpot(nomineePanpots[iVol].RelPosTick, targetVol);
                                    }
                                    if (!trans.Result)
                                    {
                                        break;
                                    }
                                }
                            }
                        }

                        if (!trans.Result)
                        {
                            break;
                        }
                    }
                }
            }
            else
            {
                // Upward or level drag: tracks from first to last.
                for (int trackIndex = 0; trackIndex < vsmSequence.Tracks.Count; trackIndex++)
                {
                    WIVSMTrack? trk = vsmSequence.Tracks[trackIndex];
                    if (trk == null) continue;

                    // Get Target PanpotLanes
                    List<NomineeLaneBreakPoint> nomineePanpots = GetTargetPanpots(trk);

                    if (0 < nomineePanpots.Count)
                    {
                        // Same choice of clearing mode as in the downward branch.
                        WIVSMPanpot? panpot = nomineePanpots[0].BreakPoint as WIVSMPanpot;
                        if (panpot != null)
                        {
                            var panpotTrk = panpot.Parent;
                            if (panpotTrk != null && panpotTrk.Equals(trk))
                            {
                                // The positions destinated by Nominee Volume Lanes are deleted.
                                trans.Result = DeleteDestinationPanpots(trk, nomineePanpots, false);
                            }
                            else
                            {
                                trans.Result = DeleteDestinationPanpots(trk, nomineePanpots, true);
                            }
                        }
                        else
                        {
                            // The positions destinated by Nominee Volume Lanes are deleted.
                            trans.Result = DeleteDestinationPanpots(trk, nomineePanpots, true);
                        }
                        if (!trans.Result)
                        {
                            break;
                        }

                        if (PtDownTrackView.X < ptUp.X)
                        {
                            // Move Inserted Volumes to Rear
                            for (int iVol = nomineePanpots.Count - 1; 0 <= iVol; iVol--)
                            {
                                WIVSMPanpot? targetVol = nomineePanpots[iVol].BreakPoint as WIVSMPanpot;
                                if (targetVol != null)
                                {
                                    // Same three cases for each point: below zero removed, zero
                                    // copied, others moved.
                                    if (nomineePanpots[iVol].RelPosTick < VSMRelTick.Zero)
                                    {
                                        trans.Result = trk.RemovePanpot(targetVol);
                                    }
                                    else if (targetVol.RelPosTick == 0.toVSMRelTick())
                                    {
                                        var newVol = trk.DuplicatePanpot(nomineePanpots[iVol].RelPosTick, targetVol);
                                        trans.Result = newVol != null;
                                        targetVol.IsSelected = false;
                                        if (newVol != null)
                                        {
                                            newVol.IsSelected = true;
                                        }

                                    }
                                    else
                                    {
                                        trans.Result = trk.MovePanpot(nomineePanpots[iVol].RelPosTick, targetVol);
                                    }
                                    if (!trans.Result)
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Move Inserted Volumes to Front
                            for (int iVol = 0; iVol < nomineePanpots.Count; iVol++)
                            {
                                WIVSMPanpot? targetVol = nomineePanpots[iVol].BreakPoint as WIVSMPanpot;
                                if (targetVol != null)
                                {
                                    if (nomineePanpots[iVol].RelPosTick < VSMRelTick.Zero)
                                    {
                                        trans.Result = trk.RemovePanpot(targetVol);
                                    }
                                    else if (targetVol.RelPosTick == 0.toVSMRelTick())
                                    {
                                        var newVol = trk.DuplicatePanpot(nomineePanpots[iVol].RelPosTick, targetVol);
                                        trans.Result = newVol != null;
                                        targetVol.IsSelected = false;
                                        if (newVol != null)
                                        {
                                            newVol.IsSelected = true;
                                        }
                                    }
                                    else
                                    {
                                        trans.Result = trk.MovePanpot(nomineePanpots[iVol].RelPosTick, targetVol);
                                    }
                                    if (!trans.Result)
                                    {
                                        break;
                                    }
                                }
                            }
                        }

                        if (!trans.Result)
                        {
                            break;
                        }
                    }
                }
            }
        }

        #endregion move

        /// <summary>
        /// Cancels the drag when capture is lost while in PartMove: previews are cleared, Mode
        /// resets and the cursor is restored, with no change to the model.
        /// </summary>
        private void OnLostMouseCapture(object sender, MouseEventArgs args)
        {
            if (Mode != BehaviorMode.PartMove) return;
            AssociatedObject.ClearNominees();
            Mode = BehaviorMode.Idle;
            AssociatedObject.Cursor = null;
        }

        /// <summary>
        /// Chooses a TempTrackIndex for every preview part from its original row plus trackDiff. If
        /// the result breaks a row limit or a track type rule, it retries with trackDiff one step
        /// nearer zero. Example: dragging up three rows with one part on row 1 fails at −3 and −2
        /// and succeeds at −1 if that row accepts the part. If even zero fails, the rows computed
        /// for zero remain.
        /// </summary>
        private static void AdjustTrackIndex(WIVSMSequence vsmSequence, List<UINomineePart> parts, int trackDiff)
        {
            // numTrackIndex is the last existing row; rows above it mean tracks still to be
            // created.
            int numTrack = (int)vsmSequence.NumTrack;
            int numTrackIndex = numTrack - 1;

            // Set the TempTrackIndex
            void setTempTrackIndex(int diff)
            {
                // Each try starts again from OriginalTrackIndex, so earlier tries leave no trace.
                foreach (var part in parts)
                {
                    part.TempTrackIndex = part.OriginalTrackIndex + diff;
                }
            }

            // Adjust it.
            void adjustTempTrackIndex()
            {
                // Rows past the last track are renumbered to follow it without gaps. Rows are
                // collected in part order, each only if larger than the last one collected, and
                // the n-th collected row becomes numTrackIndex + n + 1. Example: 3 tracks (last
                // index 2) with parts on rows 2, 4 and 6 collect 4 and 6, which become 3 and 4.
                List<int> values = new List<int>();

                int prev = 0;
                foreach (var part in parts)
                {
                    if (numTrackIndex < part.TempTrackIndex)
                    {
                        if (prev < part.TempTrackIndex)
                        {
                            values.Add(part.TempTrackIndex);
                            prev = part.TempTrackIndex;
                        }
                    }
                }
                foreach (var part in parts)
                {
                    if (numTrackIndex < part.TempTrackIndex)
                    {
                        for (int iCount = 0; iCount < values.Count; iCount++)
                        {
                            if (part.TempTrackIndex == values[iCount])
                            {
                                // Parts sharing a row past the end land on the same new row.
                                part.TempTrackIndex = numTrackIndex + iCount + 1;
                                break;
                            }
                        }
                    }
                }
            }

            // Check the index.
            bool checkTempTrackIndex()
            {
                // Returns false on the first part that lands below zero, past the row limit, on a
                // track of the wrong kind, or that has no part.
                bool ret = true;

                // When App.Yvs has the YVS value tested here, MIDI and audio tracks are counted
                // separately against MaxNumMidiTrack and MaxNumAudioTrack, and the row limit is
                // their sum minus one.
                if (App.Yvs == YVS.E9413638C757)
                {
                    uint maxTrackIndex = MainViewModel.MaxNumMidiTrack + MainViewModel.MaxNumAudioTrack - 1;
                    ulong newNumMidiTrack = vsmSequence.NumMidiTrack;
                    ulong newNumAudioTrack = vsmSequence.NumAudioTrack;

                    foreach (var part in parts)
                    {
                        // newTrk is null for rows beyond the last track, meaning a track would be
                        // created there.
                        var newTrk = numTrackIndex < part.TempTrackIndex ? null : vsmSequence.GetTrack((ulong)part.TempTrackIndex);
                        if (part.TempTrackIndex < 0 || maxTrackIndex < (uint)part.TempTrackIndex || part.Part == null)
                        {
                            ret = false;
                            break;
                        }

                        // Each part adds one to the count of its kind whether or not it lands on
                        // an existing track; the limit is enforced only for a part that needs a
                        // new track.
                        if (part.Part.Type == VSMPartType.Midi)
                        {
                            newNumMidiTrack++;
                            if (MainViewModel.MaxNumMidiTrack < newNumMidiTrack && newTrk == null)
                            {
                                ret = false;
                                break;
                            }
                        }
                        else
                        {
                            newNumAudioTrack++;
                            if (MainViewModel.MaxNumAudioTrack < newNumAudioTrack && newTrk == null)
                            {
                                ret = false;
                                break;
                            }
                        }

                        if (newTrk != null)
                        {
                            switch (newTrk.Type)
                            {
                                // A Midi or MidiAi target accepts parts from either MIDI kind; the
                                // break here leaves only the switch, keeping ret true.
                                case VSMTrackType.Midi:
                                case VSMTrackType.MidiAi:
                                    if (part.Part.Parent != null)
                                    {
                                        var trkType = part.Part.Parent.Type;
                                        if (trkType == VSMTrackType.MidiAi || trkType == VSMTrackType.Midi)
                                        {
                                            break;
                                        }
                                    }
                                    ret = false;
                                    break;
                                // An audio target accepts only parts from audio tracks.
                                case VSMTrackType.Audio:
                                    if (part.Part.Parent == null || part.Part.Parent.Type != VSMTrackType.Audio)
                                    {
                                        ret = false;
                                        break;
                                    }
                                    break;
                            }
                            // A type mismatch on any part rejects the whole offset.
                            if (!ret)
                            {
                                break;
                            }
                        }
                    }
                }
                else
                {
                    // Otherwise the only count limit is the sequence's MaxNumTrack, applied to the
                    // row index.
                    int maxTrackIndex = (int)vsmSequence.MaxNumTrack - 1;
                    foreach (var part in parts)
                    {
                        if (part.TempTrackIndex < 0 || maxTrackIndex < part.TempTrackIndex || part.Part == null)
                        {
                            ret = false;
                            break;
                        }

                        // Same type rules as above for rows that already have a track.
                        var newTrk = numTrackIndex < part.TempTrackIndex ? null : vsmSequence.GetTrack((ulong)part.TempTrackIndex);
                        if (newTrk != null)
                        {
                            switch (newTrk.Type)
                            {
                                case VSMTrackType.Midi:
                                case VSMTrackType.MidiAi:
                                    if (part.Part.Parent != null)
                                    {
                                        var trkType = part.Part.Parent.Type;
                                        if (trkType == VSMTrackType.MidiAi || trkType == VSMTrackType.Midi)
                                        {
                                            break;
                                        }
                                    }
                                    ret = false;
                                    break;
                                case VSMTrackType.Audio:
                                    if (part.Part.Parent == null || part.Part.Parent.Type != VSMTrackType.Audio)
                                    {
                                        ret = false;
                                        break;
                                    }
                                    break;
                            }
                            if (!ret)
                            {
                                break;
                            }
                        }
                    }
                }

                return ret;
            }


            // Negative offsets are raised one row at a time toward zero and positive ones lowered;
            // the first offset that passes is kept.
            if (trackDiff <= 0)
            {
                do
                {
                    setTempTrackIndex(trackDiff);
                    adjustTempTrackIndex();
                    if (checkTempTrackIndex())
                    {
                        break;
                    }
                    // When zero also fails, trackDiff becomes 1 and the loop ends with the rows
                    // for zero in place.
                    trackDiff++;
                } while (trackDiff <= 0);
            }
            else if (0 < trackDiff)
            {
                do
                {
                    setTempTrackIndex(trackDiff);
                    adjustTempTrackIndex();
                    if (checkTempTrackIndex())
                    {
                        break;
                    }
                    // When zero also fails, trackDiff becomes −1 and the loop ends with the rows
                    // for zero in place.
                    trackDiff--;
                } while (0 <= trackDiff);
            }
        }

        /// <summary>
        /// Moves each automation lane's preview to the row chosen for the part that started on the
        /// same track, and sets the lane's TrackHeight from that track's volume or panpot lane
        /// control.
        /// </summary>
        private void AdjustBreakPointTrackIndex(List<UINomineePart> parts)
        {
            WIVSMSequence? vsmSequence = VM?.VSMSequence;
            if (vsmSequence == null) return;

            // Matching is by original row; when no part came from the lane's track, row 0 is
            // returned.
            int getTargetTrackIndex(NomineeLaneBreakPoint bp)
            {
                int newTrackIndex = 0;

                foreach (var part in parts)
                {
                    if (bp.OriginalTrackIndex == part.OriginalTrackIndex)
                    {
                        newTrackIndex = part.TempTrackIndex;
                        break;
                    }
                }

                return newTrackIndex;
            }

            // Calcurate the Nominee Height.
            for (int iNomineeIndex = 0; iNomineeIndex < AssociatedObject.xNomineeTrack.Nominees.Count; iNomineeIndex++)
            {
                AutomationNominees nominees = AssociatedObject.xNomineeTrack.Nominees[iNomineeIndex];

                List<NomineeLaneBreakPoint> bps = nominees.Bps;
                if (bps.Count == 0)
                {
                    // Empty lanes carry no row and are skipped.
                    continue;
                }

                // オブジェクト内で Track はすべて共通。
                int tempTrackIndex = getTargetTrackIndex(bps[0]);

                // すべてのBPsのTrackIndexを同じにする.
                for (int iBpsIndex = 0; iBpsIndex < bps.Count; iBpsIndex++)
                {
                    NomineeLaneBreakPoint bp = bps[iBpsIndex];
                    if (bp != null)
                    {
                        // Every point in the lane takes the row found for its first point.
                        bp.TrackIndex = tempTrackIndex;
                    }
                }

                // Height
                WIVSMTrack? trk = vsmSequence.GetTrack((ulong)tempTrackIndex);
                if (trk == null)
                {
                    // TrackがなくなっているのでHeightは 0;
                    nominees.TrackHeight = 0;
                }
                else if (bps[0].BreakPoint is WIVSMTrackVolume)
                {
                    // VolumeLane
                    VolumeLaneControl? volc = AssociatedObject.FindVolumeLaneControl(trk);
                    if (volc != null)
                    {
                        // If the volume lane control is not found, TrackHeight keeps its previous
                        // value.
                        nominees.TrackHeight = volc.ActualHeight;
                    }
                }
                else
                {
                    // PanpotLane
                    PanpotLaneControl? panpotc = AssociatedObject.FindPanpotLaneControl(trk);
                    if (panpotc != null)
                    {
                        // A lane whose first point is not a volume is treated as panpot; its
                        // height comes from the panpot lane control when found.
                        nominees.TrackHeight = panpotc.ActualHeight;
                    }
                }
            }

            return;
        }

        /// <summary>
        /// Limit the time diff to Parts from target to beginning and end.
        /// </summary>
        /// <param name="timeDiff"></param>
        /// <returns></returns>
        private long LimitTimeDiff(long timeDiff)
        {
            // Clamps the offset so no preview part starts before tick zero and, for forward moves,
            // no part ends and no breakpoint lies after SongEndTick. Without a view model the
            // offset becomes zero.
            TrackEditorViewModel? vm = VM;
            if (vm == null) return 0;

            long validDiff = timeDiff;

            // A zero offset matches neither branch and is returned as is.
            if (timeDiff < 0)
            {
                foreach (var child in AssociatedObject.xPartNomineeCanvas.Children)
                {
                    UINomineePart? nominee = child as UINomineePart;
                    if (nominee == null)
                    {
                        continue;
                    }

                    WIVSMPart? part = nominee.Part;
                    if (part == null)
                    {
                        continue;
                    }
                    if (part.AbsBeginTick.Value + timeDiff < 0)
                    {
                        // timeDiff − (begin + timeDiff) reduces to −begin, so the offset is raised
                        // to minus the earliest start. Example: parts starting at 480 and 1920
                        // with timeDiff −960: the first gives −480, the second passes the check,
                        // and Max keeps −480.
                        validDiff = Math.Max(timeDiff - (part.AbsBeginTick.Value + timeDiff), validDiff);
                    }
                }
            }
            else if (0 < timeDiff)
            {
                foreach (var child in AssociatedObject.xPartNomineeCanvas.Children)
                {
                    UINomineePart? nominee = child as UINomineePart;
                    if (nominee == null)
                    {
                        continue;
                    }

                    WIVSMPart? part = nominee.Part;
                    if (part == null)
                    {
                        continue;
                    }
                    if (vm.SongEndTick.Value < part.AbsEndTick.Value + timeDiff)
                    {
                        // The expression reduces to SongEndTick − end. Example: SongEndTick 7680,
                        // a part ending at 7200, timeDiff 960: the offset is cut to 480.
                        validDiff = Math.Min((timeDiff - (part.AbsEndTick.Value + timeDiff - vm.SongEndTick.Value)), validDiff);
                    }
                }

                // Breakpoints are checked as well, by their model RelPosTick against SongEndTick;
                // for backward moves they are not checked here, and the clamp pass in OnMouseMove
                // handles points that fall below zero.
                for (int iNomineeIndex = 0; iNomineeIndex < AssociatedObject.xNomineeTrack.Nominees.Count; iNomineeIndex++)
                {
                    List<NomineeLaneBreakPoint> bps = AssociatedObject.xNomineeTrack.Nominees[iNomineeIndex].Bps;
                    for (int iBpsIndex = 0; iBpsIndex < bps.Count; iBpsIndex++)
                    {
                        NomineeLaneBreakPoint bp = bps[iBpsIndex];
                        if (bp?.BreakPoint == null)
                        {
                            continue;
                        }

                        if (vm.SongEndTick.Value < bp.BreakPoint.RelPosTick + timeDiff)
                        {
                            // Example: SongEndTick 7680 and a point at 7500 cap the offset at 180.
                            validDiff = Math.Min(vm.SongEndTick.Value - bp.BreakPoint.RelPosTick.Value, validDiff);
                        }
                    }
                }
            }

            return validDiff;
        }

        /// <summary>
        /// Return the VolumeLane for the specified WIVSMTrack.
        /// </summary>
        /// <param name="track"></param>
        /// <returns></returns>
        private List<NomineeLaneBreakPoint> GetTargetVolumes(WIVSMTrack track)
        {
            // Returns the first nominee lane whose first point is a track volume and whose preview
            // row equals the track's index. The lane's own list is returned, not a copy, so
            // callers work on the same NomineeLaneBreakPoint objects the preview uses; a new empty
            // list means no lane targets the track.
            TrackEditorViewModel? vm = VM;
            if (vm == null || vm.VSMSequence == null)
            {
                return new List<NomineeLaneBreakPoint>();
            }

            WIVSMSequence vsmSequence = vm.VSMSequence;

            // Get Target PropertyLanes
            ulong? targetTrackIndex = vsmSequence.IndexOf(track);

            for (int iNomineeIndex = 0; iNomineeIndex < AssociatedObject.xNomineeTrack.Nominees.Count; iNomineeIndex++)
            {
                List<NomineeLaneBreakPoint> targets = AssociatedObject.xNomineeTrack.Nominees[iNomineeIndex].Bps;

                if (targets == null || targets.Count == 0)
                {
                    continue;
                }

                // A lane's kind is judged by its first point; panpot lanes are skipped here.
                var firstVolume = (targets[0]).BreakPoint as WIVSMTrackVolume;     // BreakPoints always has Value.
                if (firstVolume == null)
                {
                    // Not TrackVolume
                    continue;
                }

                // Only the first point's row is compared, since AdjustBreakPointTrackIndex gives
                // every point in a lane the same row.
                if (targets[0].TrackIndex == (long?)targetTrackIndex)
                {
                    return targets;
                }
            }

            return new List<NomineeLaneBreakPoint>();
        }

        /// <summary>
        /// Return the PanpotLane for the specified WIVSMTrack.
        /// </summary>
        /// <param name="track"></param>
        /// <returns></returns>
        private List<NomineeLaneBreakPoint> GetTargetPanpots(WIVSMTrack track)
        {
            // Same lookup as GetTargetVolumes, for the first lane whose first point is a panpot.
            TrackEditorViewModel? vm = VM;
            if (vm == null || vm.VSMSequence == null)
            {
                return new List<NomineeLaneBreakPoint>();
            }

            WIVSMSequence vsmSequence = vm.VSMSequence;

            // Get Target PropertyLanes
            ulong? targetTrackIndex = vsmSequence.IndexOf(track);
            for (int iNomineeIndex = 0; iNomineeIndex < AssociatedObject.xNomineeTrack.Nominees.Count; iNomineeIndex++)
            {
                List<NomineeLaneBreakPoint> targets = AssociatedObject.xNomineeTrack.Nominees[iNomineeIndex].Bps;
                if (targets == null || targets.Count == 0)
                {
                    continue;
                }

                // Volume lanes are skipped here.
                var firstVolume = (targets[0]).BreakPoint as WIVSMPanpot;      // BreakPoints always has Value.
                if (firstVolume == null)
                {
                    // Not Panpot
                    continue;
                }

                if (targets[0].TrackIndex == (long?)targetTrackIndex)
                {
                    return targets;
                }
            }

            return new List<NomineeLaneBreakPoint>();
        }

        /// <summary>
        /// Clears existing volumes on a track within the tick span of a dropped lane, from its
        /// first preview point to its last. A point at tick zero is never removed; its value is
        /// reset to WIVSMVolume.DefaultValue instead. With isAllDelete false, selected points are
        /// spared, since they are the ones being moved within the same track. Returns false as soon
        /// as a removal fails.
        /// </summary>
        private static bool DeleteDestinationVolumes(WIVSMTrack track, List<NomineeLaneBreakPoint> bps, bool isAllDelete)
        {
            //  １つもドロップしていないときは除く
            if (bps.Count == 0)
            {
                return true;
            }

            // もともと存在しないときは除く
            if (track.NumVolumes == 0)
            {
                return true;
            }

            // The span uses the first and last entries, so the lane's points are expected in tick
            // order. Example: preview points at 480, 960 and 1440 clear existing points from 480
            // through 1440 inclusive.
            VSMRelTick start = bps[0].RelPosTick;
            VSMRelTick end = bps[bps.Count - 1].RelPosTick;
            // Walks indices downward, so removing a point does not renumber the lower indices
            // still to be read.
            for (ulong iVol = track.NumVolumes - 1; 0 < iVol; iVol--)
            {
                WIVSMTrackVolume? vol = track.GetVolume(iVol);
                if (vol != null)
                {
                    if (start <= vol.RelPosTick
                        && vol.RelPosTick <= end)
                    {
                        if (isAllDelete)
                        {
                            // Resetting instead of removing keeps a point at tick zero on the
                            // track.
                            if (vol.RelPosTick == 0.toVSMRelTick())
                            {
                                vol.Value = WIVSMVolume.DefaultValue;
                            }
                            else
                            {
                                if (!track.RemoveVolume(vol))
                                {
                                    return false;
                                }
                            }
                        }
                        else if (!vol.IsSelected)
                        {
                            // 位置ドロップ箇所の選択範囲外は残す
                            if (vol.RelPosTick == 0.toVSMRelTick())
                            {
                                // Unselected points in the span are cleared the same way, with the
                                // zero point reset.
                                vol.Value = WIVSMVolume.DefaultValue;
                            }
                            else
                            {
                                if (!track.RemoveVolume(vol))
                                {
                                    return false;
                                }
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Same as DeleteDestinationVolumes for panpot points, resetting the zero point to
        /// WIVSMPanpot.DefaultValue.
        /// </summary>
        private static bool DeleteDestinationPanpots(WIVSMTrack track, List<NomineeLaneBreakPoint> bps, bool isAllDelete)
        {
            //  １つもドロップしていないときは除く
            if (bps.Count == 0)
            {
                return true;
            }

            // もともと存在しないときは除く
            if (track.NumPanpots == 0)
            {
                return true;
            }

            // The span again runs from the lane's first preview point to its last, inclusive.
            VSMRelTick start = bps[0].RelPosTick;
            VSMRelTick end = bps[bps.Count - 1].RelPosTick;
            for (ulong iVol = track.NumPanpots - 1; 0 < iVol; iVol--)
            {
                WIVSMPanpot? vol = track.GetPanpot(iVol);
                if (vol != null)
                {
                    if (start <= vol.RelPosTick
                        && vol.RelPosTick <= end)
                    {
                        // In full-delete mode every point in the span goes, apart from the reset
                        // at tick zero.
                        if (isAllDelete)
                        {
                            if (vol.RelPosTick == 0.toVSMRelTick())
                            {
                                vol.Value = WIVSMPanpot.DefaultValue;
                            }
                            else
                            {
                                if (!track.RemovePanpot(vol))
                                {
                                    return false;
                                }
                            }
                        }
                        else if (!vol.IsSelected)
                        {
                            // 位置ドロップ箇所の選択範囲外は残す
                            if (vol.RelPosTick == 0.toVSMRelTick())
                            {
                                // An unselected panpot at tick zero is reset rather than removed.
                                vol.Value = WIVSMPanpot.DefaultValue;
                            }
                            else
                            {
                                if (!track.RemovePanpot(vol))
                                {
                                    return false;
                                }
                            }
                        }
                    }
                }
            }
            return true;
        }
    }
}
