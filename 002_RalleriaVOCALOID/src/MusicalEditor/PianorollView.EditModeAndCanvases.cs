/*
 * Handles edit-mode switches in the piano roll and redraws its layered canvases. When the edit
 * mode property changes, EditModePropertyChanged hides the old mode's hover element, replaces the
 * attached mouse behaviors with the new mode's set, and decides which pitch curve canvas sits on
 * top. Each Draw method clears one canvas and refills it from the MusicalEditorViewModel. Several
 * of them read vm.EditorMode.Mode, so which notes, curves, waves, lyrics and phonemes appear
 * depends on the current mode. UpdateOutsideActivePartLayer sizes two overlays that cover the song
 * outside the active part.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Xaml.Behaviors;
using Ralleria.VOCALOID.TrackEditor;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.MusicalEditor {
    public partial class PianorollView : ViewBase {
        /// <summary>
        ///     編集モードが切り替わった時に呼ばれるイベントです
        /// </summary>
        private void EditModePropertyChanged(DependencyPropertyChangedEventArgs args) {
            // Runs when the edit mode property changes, in three steps: hide the old mode's hover
            // element, rebuild the mouse behaviors for the new mode, then restack the pitch curve
            // canvases. When the old and new values are equal it returns at once, so the attached
            // behaviors are neither cleared nor recreated.
            var newMode = (EditModeME)args.NewValue;
            var oldMode = (EditModeME)args.OldValue;
            if (newMode == oldMode) {
                return;
            }

            // Each old mode hides only its own cursor element or handle, so nothing from it stays
            // on screen under the new mode's behaviors. Arrow, PitchPencil and PitchEraser have no
            // case and hide nothing, and PhonemeTiming is listed with an empty body.
            switch (oldMode) {
                case EditModeME.Pencil:
                case EditModeME.Line:
                    // The null checks skip the hiding when the named element is not there, so the
                    // switch does not throw in that case.
                    if (xMouseCursorNoteNumber != null) {
                        xMouseCursorNoteNumber.Visibility = Visibility.Hidden;
                    }

                    break;
                case EditModeME.Scissors:
                    if (xDivideNoteRectangle != null) {
                        xDivideNoteRectangle.Visibility = Visibility.Hidden;
                    }

                    break;
                case EditModeME.Emotion:
                    HideEmotionHitRectangle();
                    break;
                case EditModeME.Pitch:
                    HidePitchHandle();
                    break;
                case EditModeME.Vibrato:
                    HideVibratoHandle();
                    break;
                case EditModeME.Amplitude:
                    HideAmplitudeHandle();
                    break;
                case EditModeME.PhonemeTiming:
                    break;
            }

            // This is the behaviors collection that Microsoft.Xaml.Behaviors keeps attached to
            // this view. Every case below clears it before adding, so the previous mode's
            // behaviors are detached and never mixed with the new set. A mode that has no case
            // here keeps whatever behaviors were attached before.
            var behaviors = Interaction.GetBehaviors(this);
            switch (newMode) {
                // Each set starts with the mode's own idle behavior and is built from fresh
                // instances, because Clear removed the old ones. Arrow attaches selection, move,
                // left and right resize, Ctrl, Shift and single selection, and song position
                // jumps, but no note insertion.
                case EditModeME.Arrow:
                    behaviors.Clear();
                    behaviors.Add(new PianorollViewArrowIdleBehavior());
                    behaviors.Add(new PianorollViewIsDoubleClickBehavior());
                    behaviors.Add(new PianorollViewNoteRectangleSelectBehavior());
                    behaviors.Add(new PianorollViewNoteMoveWaitBehavior());
                    behaviors.Add(new PianorollViewNoteMoveBehavior());
                    behaviors.Add(new PianorollViewNoteResizeLeftWaitBehavior());
                    behaviors.Add(new PianorollViewNoteResizeLeftBehavior());
                    behaviors.Add(new PianorollViewNoteResizeRightWaitBehavior());
                    behaviors.Add(new PianorollViewNoteResizeRightBehavior());
                    behaviors.Add(new PianorollViewNoteCtrlSelectBehavior());
                    behaviors.Add(new PianorollViewNoteShiftSelectBehavior());
                    behaviors.Add(new PianorollViewNoteSingleSelectBehavior());
                    behaviors.Add(new PianorollViewSongPositionJumpBehavior());
                    break;
                // Pencil and Line share one set. It is the Arrow set with a pencil idle behavior
                // in place of the arrow one, plus the two note insert behaviors, and it leaves out
                // the song position jump behavior.
                case EditModeME.Pencil:
                case EditModeME.Line:
                    behaviors.Clear();
                    behaviors.Add(new PianorollViewPencilIdleBehavior());
                    behaviors.Add(new PianorollViewIsDoubleClickBehavior());
                    behaviors.Add(new PianorollViewNoteRectangleSelectBehavior());
                    behaviors.Add(new PianorollViewNoteMoveWaitBehavior());
                    behaviors.Add(new PianorollViewNoteMoveBehavior());
                    behaviors.Add(new PianorollViewNoteInsertWaitBehavior());
                    behaviors.Add(new PianorollViewNoteInsertBehavior());
                    behaviors.Add(new PianorollViewNoteResizeLeftWaitBehavior());
                    behaviors.Add(new PianorollViewNoteResizeLeftBehavior());
                    behaviors.Add(new PianorollViewNoteResizeRightWaitBehavior());
                    behaviors.Add(new PianorollViewNoteResizeRightBehavior());
                    behaviors.Add(new PianorollViewNoteCtrlSelectBehavior());
                    behaviors.Add(new PianorollViewNoteShiftSelectBehavior());
                    behaviors.Add(new PianorollViewNoteSingleSelectBehavior());
                    break;
                // Scissors attaches only three behaviors: its idle behavior, note division and
                // song position jumps. None of the selection, move or resize behaviors are
                // attached in this mode.
                case EditModeME.Scissors:
                    behaviors.Clear();
                    behaviors.Add(new PianorollViewScissorsIdleBehavior());
                    behaviors.Add(new PianorollViewNoteDivideBehavior());
                    behaviors.Add(new PianorollViewSongPositionJumpBehavior());
                    break;
                // Emotion replaces every note behavior with only its idle and edit pair. The other
                // modes built this way are PitchPencil and PitchEraser below.
                case EditModeME.Emotion:
                    behaviors.Clear();
                    behaviors.Add(new EmotionIdleBehavior());
                    behaviors.Add(new EmotionEditBehavior());
                    break;
                // Pitch, Vibrato and Amplitude share one layout. It has the note selection, move
                // and resize behaviors but no Shift selection. The mode's own edit behavior is
                // placed after the resize behaviors and before Ctrl and single selection.
                case EditModeME.Pitch:
                    behaviors.Clear();
                    behaviors.Add(new PitchIdleBehavior());
                    behaviors.Add(new PianorollViewIsDoubleClickBehavior());
                    behaviors.Add(new PianorollViewNoteRectangleSelectBehavior());
                    behaviors.Add(new PianorollViewNoteMoveWaitBehavior());
                    behaviors.Add(new PianorollViewNoteMoveBehavior());
                    behaviors.Add(new PianorollViewNoteResizeLeftWaitBehavior());
                    behaviors.Add(new PianorollViewNoteResizeLeftBehavior());
                    behaviors.Add(new PianorollViewNoteResizeRightWaitBehavior());
                    behaviors.Add(new PianorollViewNoteResizeRightBehavior());
                    behaviors.Add(new PitchEditBehavior());
                    behaviors.Add(new PianorollViewNoteCtrlSelectBehavior());
                    behaviors.Add(new PianorollViewNoteSingleSelectBehavior());
                    behaviors.Add(new PianorollViewSongPositionJumpBehavior());
                    break;
                // PitchPencil, like Emotion, attaches only an idle and an edit behavior, so no
                // note selection, move or resize behavior is active while pitch is drawn.
                case EditModeME.PitchPencil:
                    behaviors.Clear();
                    behaviors.Add(new PitchEditPencilIdleBehavior());
                    behaviors.Add(new PitchEditPencilBehavior());
                    break;
                // PitchEraser follows the same idle-plus-edit pattern as PitchPencil, with the
                // eraser's own pair.
                case EditModeME.PitchEraser:
                    behaviors.Clear();
                    behaviors.Add(new PitchEditEraserIdleBehavior());
                    behaviors.Add(new PitchEditEraserBehavior());
                    break;
                // Same layout as Pitch, with the vibrato idle and edit behaviors in place of the
                // pitch ones.
                case EditModeME.Vibrato:
                    behaviors.Clear();
                    behaviors.Add(new VibratoIdleBehavior());
                    behaviors.Add(new PianorollViewIsDoubleClickBehavior());
                    behaviors.Add(new PianorollViewNoteRectangleSelectBehavior());
                    behaviors.Add(new PianorollViewNoteMoveWaitBehavior());
                    behaviors.Add(new PianorollViewNoteMoveBehavior());
                    behaviors.Add(new PianorollViewNoteResizeLeftWaitBehavior());
                    behaviors.Add(new PianorollViewNoteResizeLeftBehavior());
                    behaviors.Add(new PianorollViewNoteResizeRightWaitBehavior());
                    behaviors.Add(new PianorollViewNoteResizeRightBehavior());
                    behaviors.Add(new VibratoEditBehavior());
                    behaviors.Add(new PianorollViewNoteCtrlSelectBehavior());
                    behaviors.Add(new PianorollViewNoteSingleSelectBehavior());
                    behaviors.Add(new PianorollViewSongPositionJumpBehavior());
                    break;
                // Same layout as Pitch, with the amplitude idle and edit behaviors in place of the
                // pitch ones.
                case EditModeME.Amplitude:
                    behaviors.Clear();
                    behaviors.Add(new AmplitudeIdleBehavior());
                    behaviors.Add(new PianorollViewIsDoubleClickBehavior());
                    behaviors.Add(new PianorollViewNoteRectangleSelectBehavior());
                    behaviors.Add(new PianorollViewNoteMoveWaitBehavior());
                    behaviors.Add(new PianorollViewNoteMoveBehavior());
                    behaviors.Add(new PianorollViewNoteResizeLeftWaitBehavior());
                    behaviors.Add(new PianorollViewNoteResizeLeftBehavior());
                    behaviors.Add(new PianorollViewNoteResizeRightWaitBehavior());
                    behaviors.Add(new PianorollViewNoteResizeRightBehavior());
                    behaviors.Add(new AmplitudeEditBehavior());
                    behaviors.Add(new PianorollViewNoteCtrlSelectBehavior());
                    behaviors.Add(new PianorollViewNoteSingleSelectBehavior());
                    behaviors.Add(new PianorollViewSongPositionJumpBehavior());
                    break;
                // PhonemeTiming keeps rectangle selection and move but attaches no resize or
                // insert behaviors. Its edit behavior sits between the move behaviors and Ctrl
                // selection.
                case EditModeME.PhonemeTiming:
                    behaviors.Clear();
                    behaviors.Add(new PhonemeTimingIdleBehavior());
                    behaviors.Add(new PianorollViewIsDoubleClickBehavior());
                    behaviors.Add(new PianorollViewNoteRectangleSelectBehavior());
                    behaviors.Add(new PianorollViewNoteMoveWaitBehavior());
                    behaviors.Add(new PianorollViewNoteMoveBehavior());
                    behaviors.Add(new PhonemeTimingEditBehavior());
                    behaviors.Add(new PianorollViewNoteCtrlSelectBehavior());
                    behaviors.Add(new PianorollViewNoteSingleSelectBehavior());
                    behaviors.Add(new PianorollViewSongPositionJumpBehavior());
                    break;
            }

            // Among siblings in the same panel, Panel.SetZIndex draws the higher value on top. The
            // vibrato curve canvas is raised to 1 only in Vibrato mode. Every other mode,
            // including any without a behavior case above, puts the pitch bend canvas on top.
            if (newMode != EditModeME.Vibrato) {
                Panel.SetZIndex(xVibratoPitchCurveCanvas, 0);
                Panel.SetZIndex(xPitchBendPitchCurveCanvas, 1);
            } else {
                Panel.SetZIndex(xPitchBendPitchCurveCanvas, 0);
                Panel.SetZIndex(xVibratoPitchCurveCanvas, 1);
            }
        }

        /// <summary>
        ///     背景Canvasの描画
        ///     背景の黒鍵と白鍵、小節線、拍線
        /// </summary>
        private void DrawBaseCanvas(MusicalEditorViewModel vm) {
            // If any of the three required sources is missing, the method returns before xGridLine
            // is touched, so the grid keeps whatever it last drew.
            if (vm?.VSMSequence == null) {
                return;
            }

            var mainVM = MainVM;
            if (mainVM == null) {
                return;
            }

            var trackEditorVM = TrackEditorVM;
            if (trackEditorVM == null) {
                return;
            }

            // Every setting is pushed to xGridLine on each call, changed or not. The single
            // InvalidateVisual at the end asks WPF to render the grid again with them.
            xPanel.Background = brushBackground;
            xGridLine.Background = brushBackground;
            xGridLine.CanvasHeight = drawHeight;
            xGridLine.OneKeyHeight = vm.OneKeyHeight;
            xGridLine.BrushBlackKeyBackground = brushBlackKeyBackground;
            xGridLine.BrushKeyBorder = brushKeyBorder;
            xGridLine.DefaultTimeSig = vm.VSMSequence.DefaultTimeSigValue;
            xGridLine.VSMSequence = vm.VSMSequence;
            xGridLine.MainVM = mainVM;
            xGridLine.MEVM = vm;
            // SongEnd comes from the track editor view model rather than from vm, which is why
            // TrackEditorVM must be present.
            xGridLine.SongEnd = trackEditorVM.SongEndTick;
            xGridLine.WidthPerTick = vm.WidthPerTick;
            xGridLine.BrushMeasure = brushMeasure;
            xGridLine.BrushBeat = brushBeat;
            xGridLine.QuantizeType = vm.Quantize;
            xGridLine.WidthPerQuantize = vm.WidthPerQuantize;
            xGridLine.BrushQuantize = brushQuantize;
            xGridLine.InvalidateVisual();
        }

        /// <summary>
        ///     Canvasの描画
        /// </summary>
        private void DrawNoteInsideActiveTrack(MusicalEditorViewModel vm) {
            // The canvas is cleared before the null check, so a missing view model or sequence
            // leaves it empty rather than showing old notes.
            xNoteInsideActiveTrackCanvas.ClearElement();
            var sequence = vm?.Sequence;
            if (sequence == null) {
                return;
            }

            foreach (var part in sequence.MidiPartsInsideActiveTrack) {
                // The mode is checked for each part. Emotion sends the part to the emotion
                // variant, every other listed mode to the plain note insert, and a mode not listed
                // inserts nothing for it.
                switch (vm.EditorMode.Mode) {
                    case EditModeME.Arrow:
                    case EditModeME.Pencil:
                    case EditModeME.Line:
                    case EditModeME.Scissors:
                    case EditModeME.Pitch:
                    case EditModeME.PitchPencil:
                    case EditModeME.PitchEraser:
                    case EditModeME.Vibrato:
                    case EditModeME.Amplitude:
                    case EditModeME.PhonemeTiming:
                        InsertNoteInsideActiveTrack(vm, part);
                        break;
                    case EditModeME.Emotion:
                        InsertEmotionNoteInsideActiveTrack(vm, part);
                        break;
                }
            }
        }

        /// <summary>
        ///     Canvasの描画
        /// </summary>
        private void DrawNoteOutsideActiveTrack(MusicalEditorViewModel vm) {
            // The canvas is cleared first, so any early return below leaves no notes from other
            // tracks on screen.
            xNoteOutsideActiveTrackCanvas.ClearElement();
            var sequence = vm?.Sequence;
            // Notes from other tracks are drawn only when an active track and an active part
            // exist, even though the loop below reads only the selected parts.
            if (sequence == null || vm.VSMSequence == null || vm.ActiveTrack == null || vm.ActivePart == null) {
                return;
            }

            // Emotion mode shows no notes from other tracks.
            if (vm.EditorMode.Mode == EditModeME.Emotion) {
                return;
            }

            var parts = sequence.SelectedMidiPartsOutsideActiveTrack;
            if (parts == null || parts.Count == 0) {
                return;
            }

            for (var i = 0; i < parts.Count; i++) {
                var part = parts[i];
                // Null entries in the list are skipped instead of ending the loop.
                if (part == null) {
                    continue;
                }

                InsertNoteOutsideActiveTrack(vm, part);
            }
        }

        /// <summary>
        /// Sizes two overlays for the area outside the active part. The left one runs from x = 0 to
        /// the part's start, the right one from the part's end to the song width, and both are
        /// drawHeight tall. Visibility is written only when it differs from the wanted value, so an
        /// unchanged state sets nothing.
        /// </summary>
        private void UpdateOutsideActivePartLayer(MusicalEditorViewModel vm) {
            // With no active track or part, or when the part's Parent is not the active track, the
            // left overlay stretches over the whole canvas width and the right one is hidden, so
            // the entire view is covered.
            if (vm?.ActiveTrack == null || vm.ActivePart == null ||
                vm.ActiveTrack.Equals(vm.ActivePart.Parent) == false) {
                if (xOutsideActivePartLeftDarkLayer.Visibility != Visibility.Visible) {
                    xOutsideActivePartLeftDarkLayer.Visibility = Visibility.Visible;
                }

                // tmpMargin is a reused field. Every side is reset before each use, so the Left
                // value set for the right overlay can never shift the left overlay.
                tmpMargin.Left = 0;
                tmpMargin.Top = 0;
                tmpMargin.Right = 0;
                tmpMargin.Bottom = 0;
                xOutsideActivePartLeftDarkLayer.Margin = tmpMargin;
                xOutsideActivePartLeftDarkLayer.Width = xOutsideActivePartCanvas.ActualWidth;
                xOutsideActivePartLeftDarkLayer.Height = drawHeight;
                if (xOutsideActivePartRightDarkLayer.Visibility == Visibility.Visible) {
                    xOutsideActivePartRightDarkLayer.Visibility = Visibility.Hidden;
                }

                return;
            }

            // Ticks become pixels by multiplying by WidthPerTick. A part starting at tick 480 with
            // 0.1 pixels per tick begins at 48 pixels, which makes the left overlay 48 pixels
            // wide.
            var activePartStart = vm.ActivePart.AbsPosTick.Value * vm.WidthPerTick;
            if (xOutsideActivePartLeftDarkLayer.Visibility != Visibility.Visible) {
                xOutsideActivePartLeftDarkLayer.Visibility = Visibility.Visible;
            }

            tmpMargin.Left = 0;
            tmpMargin.Top = 0;
            tmpMargin.Right = 0;
            tmpMargin.Bottom = 0;
            xOutsideActivePartLeftDarkLayer.Margin = tmpMargin;
            // A negative start gives a width of 0 rather than a negative width.
            xOutsideActivePartLeftDarkLayer.Width = activePartStart < 0 ? 0 : activePartStart;
            xOutsideActivePartLeftDarkLayer.Height = drawHeight;

            // With an end tick of 1920 at 0.1 pixels per tick, the part ends at 192 pixels. The
            // right overlay then starts at a left margin of 192 and, for a song 1000 pixels wide,
            // is 808 pixels wide.
            var activePartEnd = vm.ActivePart.AbsEndTick.Value * vm.WidthPerTick;
            if (xOutsideActivePartRightDarkLayer.Visibility != Visibility.Visible) {
                xOutsideActivePartRightDarkLayer.Visibility = Visibility.Visible;
            }

            tmpMargin.Left = vm.ActivePart.AbsEndTick.Value * vm.WidthPerTick;
            tmpMargin.Top = 0;
            tmpMargin.Right = 0;
            tmpMargin.Bottom = 0;
            xOutsideActivePartRightDarkLayer.Margin = tmpMargin;
            // If the part ends past SongWidth, for example 192 pixels against a song of 150, the
            // width is clamped to 0 instead of going negative.
            xOutsideActivePartRightDarkLayer.Width = vm.SongWidth < activePartEnd ? 0 : vm.SongWidth - activePartEnd;
            xOutsideActivePartRightDarkLayer.Height = drawHeight;
        }

        /// <summary>
        ///     背景Canvasの描画
        /// </summary>
        private void DrawVibratoPitchCurveCanvas() {
            // Clears the vibrato curve canvas and refills it with InsertPitchCurve using the
            // Vibrato type. Unlike the note canvases, it takes no view model.
            xVibratoPitchCurveCanvas.ClearElement();
            InsertPitchCurve(PitchCurveType.Vibrato, false);
        }

        /// <summary>
        ///     背景Canvasの描画
        /// </summary>
        private void DrawPitchBendPitchCurveCanvas() {
            // Both pitch bend canvases are cleared before the two InsertPitchCurve calls refill
            // them, the first call with false and the second with true.
            xPitchBendPitchCurveCanvas.ClearElement();
            xEditedPitchCurveCanvas.ClearElement();
            InsertPitchCurve(PitchCurveType.PitchBend, false);
            InsertPitchCurve(PitchCurveType.PitchBend, true);
        }

        /// <summary>
        ///     背景Canvasの描画
        /// </summary>
        private void DrawAmplitudeCurveCanvas(MusicalEditorViewModel vm) {
            xAmplitudeCurveCanvas.ClearElement();
            if (vm == null) {
                return;
            }

            // Outside Amplitude mode the canvas is only cleared, so the amplitude curve appears in
            // that mode alone.
            if (vm.EditorMode.Mode == EditModeME.Amplitude) {
                InsertAmplitudeCurve();
            }
        }

        private void DrawRenderedWaveCanvas(MusicalEditorViewModel vm) {
            xRenderedWaveCanvas.ClearElement();
            var editMode = vm.EditorMode.Mode;
            // The rendered wave is drawn in these eight modes. Of the other modes this file
            // switches to, Scissors, Emotion and Amplitude leave the canvas empty.
            if (editMode == EditModeME.Arrow
                || editMode == EditModeME.Pencil
                || editMode == EditModeME.Line
                || editMode == EditModeME.Pitch
                || editMode == EditModeME.PitchPencil
                || editMode == EditModeME.PitchEraser
                || editMode == EditModeME.Vibrato
                || editMode == EditModeME.PhonemeTiming) {
                InsertRenderedWave(vm);
            }
        }

        /// <summary>
        ///     Canvasの描画
        /// </summary>
        private void DrawLyricCanvas(MusicalEditorViewModel vm) {
            // The canvas is cleared before the checks, so without an active track or parts it
            // stays empty.
            xLyricCanvas.ClearElement();

            if (vm?.ActiveTrack == null) {
                return;
            }

            var activeMidiParts = vm.ActiveTrack.MidiParts;
            if (activeMidiParts == null || activeMidiParts.Count == 0) {
                return;
            }

            foreach (var activeMidiPart in activeMidiParts) {
                foreach (var note in activeMidiPart.NotesInPart) {
                    // The mode is tested for each note. Emotion and PhonemeTiming get lyrics
                    // alone, and every other mode gets lyrics with phonemes, so a mode switch
                    // needs a redraw to change what each note shows.
                    if (vm.EditorMode.Mode is EditModeME.Emotion or EditModeME.PhonemeTiming) {
                        InsertLyrics(vm, note);
                    } else {
                        InsertLyricsAndPhoneme(vm, note);
                    }
                }
            }
        }

        /// <summary>
        ///     Canvasの描画
        /// </summary>
        private void DrawPhonemeCanvas(MusicalEditorViewModel vm) {
            // Both phoneme canvases are cleared together. Modes other than Emotion and
            // PhonemeTiming leave them empty, Emotion refills through InsertEmotionPhoneme, and
            // PhonemeTiming through InsertPhonemeTiming.
            xPhonemeCanvas.ClearElement();
            xPhonemeTimingBoundaryLineCanvas.ClearElement();

            if (vm == null) {
                return;
            }

            var activeMidiParts = vm.ActiveTrack?.MidiParts;
            if (activeMidiParts == null || activeMidiParts.Count == 0) {
                return;
            }

            // Each insert receives the whole list of the active track's parts at once, unlike the
            // note and lyric canvases, which are filled one part or note at a time.
            switch (vm.EditorMode.Mode) {
                case EditModeME.Emotion:
                    InsertEmotionPhoneme(vm, activeMidiParts);
                    break;
                case EditModeME.PhonemeTiming:
                    InsertPhonemeTiming(vm, activeMidiParts);
                    break;
            }
        }
    }
}
