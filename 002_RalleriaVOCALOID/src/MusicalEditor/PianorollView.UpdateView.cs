/*
 * Routes piano-roll update notifications to the drawing routines that each kind of change affects.
 * UpdateView matches one UpdateViewTypeFlag value against each case, so a value that combines
 * several flags matches no case and draws nothing. Many branches finish with
 * viewModel.UpdateViewport() after their canvases are drawn. The ModelChanged branch looks at the
 * observer arguments and reacts only to MIDI part notifications. Both zoom flags share
 * UpdateHorizontalOrVerticalZoomed, which resizes the grid, redraws every layer, hides the edit
 * handles and resets the scale transform to 1.
 */
using System.Linq;
using System.Windows.Input;

using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.MusicalEditor;

public partial class PianorollView : ViewBase
{
    /// <summary>
    /// Picks a redraw set from typeFlags; observer is read only by the ModelChanged case, which
    /// needs its ObjectsType, Objects and NotifyType.
    /// </summary>
    private void UpdateView(object sender, UpdateViewTypeFlag typeFlags,
        VSM.UpdateObserverNotifyEventArgs observer = null, object addition = null)
    {
        // The Null flag returns before the view model is read, so it never triggers a redraw.
        if (typeFlags == UpdateViewTypeFlag.Null)
        {
            return;
        }

        // The property is read once, so every draw call in this pass gets the same view model
        // instance.
        var viewModel = MusicalEditorVM;
        // Nothing is drawn until a view model with an editor mode exists, and this check also
        // covers the later EditorMode.Mode reads in the zoom and note-selection cases.
        if (viewModel?.EditorMode?.Mode == null)
        {
            return;
        }

        switch (typeFlags)
        {
            // Full redraw of every layer, from the base canvas to the song position, with the
            // viewport updated only after all canvases are drawn.
            case UpdateViewTypeFlag.ActiveTrackChanged:
                DrawBaseCanvas(viewModel);
                DrawNoteInsideActiveTrack(viewModel);
                DrawNoteOutsideActiveTrack(viewModel);
                DrawRenderedWaveCanvas(viewModel);
                DrawVibratoPitchCurveCanvas();
                DrawPitchBendPitchCurveCanvas();
                DrawAmplitudeCurveCanvas(viewModel);
                DrawLyricCanvas(viewModel);
                DrawPhonemeCanvas(viewModel);
                DrawPartName(viewModel);
                UpdateOutsideActivePartLayer(viewModel);
                DrawSongPosition();
                viewModel.UpdateViewport();
                break;

            // Same layers as ActiveTrackChanged, plus OptimizeHorizontalZoomIndexMinimum after the
            // viewport update.
            case UpdateViewTypeFlag.ActivePartChanged:
                DrawBaseCanvas(viewModel);
                DrawNoteInsideActiveTrack(viewModel);
                DrawNoteOutsideActiveTrack(viewModel);
                DrawRenderedWaveCanvas(viewModel);
                DrawVibratoPitchCurveCanvas();
                DrawPitchBendPitchCurveCanvas();
                DrawAmplitudeCurveCanvas(viewModel);
                DrawLyricCanvas(viewModel);
                DrawPhonemeCanvas(viewModel);
                DrawPartName(viewModel);
                UpdateOutsideActivePartLayer(viewModel);
                DrawSongPosition();
                viewModel.UpdateViewport();
                OptimizeHorizontalZoomIndexMinimum(viewModel);
                break;

            // Showing the editor redraws exactly the same set as ActiveTrackChanged.
            case UpdateViewTypeFlag.ShowMusicalEditor:
                DrawBaseCanvas(viewModel);
                DrawNoteInsideActiveTrack(viewModel);
                DrawNoteOutsideActiveTrack(viewModel);
                DrawRenderedWaveCanvas(viewModel);
                DrawVibratoPitchCurveCanvas();
                DrawPitchBendPitchCurveCanvas();
                DrawAmplitudeCurveCanvas(viewModel);
                DrawLyricCanvas(viewModel);
                DrawPhonemeCanvas(viewModel);
                DrawPartName(viewModel);
                UpdateOutsideActivePartLayer(viewModel);
                DrawSongPosition();
                viewModel.UpdateViewport();
                break;

            // In Scissors mode a synthetic MouseMove is raised on this element, so the mouse-move
            // handlers run again at the new zoom without the pointer moving.
            case UpdateViewTypeFlag.HorizontalZoomed:
                UpdateHorizontalOrVerticalZoomed(viewModel);
                if (viewModel.EditorMode.Mode == EditModeME.Scissors)
                {
                    // Uses the primary mouse device with timestamp 0; setting RoutedEvent tells
                    // RaiseEvent which event to route.
                    var args = new MouseEventArgs(Mouse.PrimaryDevice, 0)
                    {
                        RoutedEvent = MouseMoveEvent
                    };
                    RaiseEvent(args);
                }

                break;

            case UpdateViewTypeFlag.VerticalZoomed:
                UpdateHorizontalOrVerticalZoomed(viewModel);
                break;

            // Scrolling only moves the part names.
            case UpdateViewTypeFlag.Scrolled:
                RedrawPartName(viewModel);
                break;

            case UpdateViewTypeFlag.AllParameterSelectionChanged:
                RedrawSelectChangedNotes();
                viewModel.UpdateViewport();
                break;

            // Part selection touches only the notes outside the active track and the part names.
            case UpdateViewTypeFlag.PartSelectionChanged:
                DrawNoteOutsideActiveTrack(viewModel);
                DrawPartName(viewModel);
                viewModel.UpdateViewport();
                break;

            // Note edits redraw the layers that depend on notes, but not the base canvas or the
            // notes outside the active track.
            case UpdateViewTypeFlag.NoteChanged:
                DrawNoteInsideActiveTrack(viewModel);
                DrawRenderedWaveCanvas(viewModel);
                DrawVibratoPitchCurveCanvas();
                DrawPitchBendPitchCurveCanvas();
                DrawAmplitudeCurveCanvas(viewModel);
                DrawLyricCanvas(viewModel);
                DrawPhonemeCanvas(viewModel);
                viewModel.UpdateViewport();
                OptimizeHorizontalZoomIndexMinimum(viewModel);
                break;

            // The curve canvases are redrawn only in Vibrato and Amplitude modes; in any other
            // mode only the note layers refresh.
            case UpdateViewTypeFlag.NoteSelectionChanged:
                DrawNoteInsideActiveTrack(viewModel);
                RedrawSelectChangedNotes();
                switch (viewModel.EditorMode.Mode)
                {
                    case EditModeME.Vibrato:
                        DrawVibratoPitchCurveCanvas();
                        DrawPitchBendPitchCurveCanvas();
                        DrawAmplitudeCurveCanvas(viewModel);
                        break;

                    case EditModeME.Amplitude:
                        DrawAmplitudeCurveCanvas(viewModel);
                        DrawRenderedWaveCanvas(viewModel);
                        break;
                }

                viewModel.UpdateViewport();
                break;

            case UpdateViewTypeFlag.LyricInputModeChanged:
                DrawNoteInsideActiveTrack(viewModel);
                DrawAmplitudeCurveCanvas(viewModel);
                DrawLyricCanvas(viewModel);
                viewModel.UpdateViewport();
                break;

            // A quantize change redraws only the base canvas.
            case UpdateViewTypeFlag.QuantizeChanged:
                DrawBaseCanvas(viewModel);
                viewModel.UpdateViewport();
                break;

            // Same as ActiveTrackChanged without the part names, the outside-part layer and the
            // song position.
            case UpdateViewTypeFlag.EditModeChanged:
                DrawBaseCanvas(viewModel);
                DrawNoteInsideActiveTrack(viewModel);
                DrawNoteOutsideActiveTrack(viewModel);
                DrawRenderedWaveCanvas(viewModel);
                DrawVibratoPitchCurveCanvas();
                DrawPitchBendPitchCurveCanvas();
                DrawAmplitudeCurveCanvas(viewModel);
                DrawLyricCanvas(viewModel);
                DrawPhonemeCanvas(viewModel);
                viewModel.UpdateViewport();
                break;

            // Both attack/release effect changes only update the viewport.
            case UpdateViewTypeFlag.NoteAttackReleaseEffectChanged:
            case UpdateViewTypeFlag.DvqmAttackReleaseEffectChanged:
                viewModel.UpdateViewport();
                break;

            // Color and tempo changes use the Redraw variants for the notes and lyrics rather than
            // the Draw variants.
            case UpdateViewTypeFlag.TrackColorChanged:
                RedrawNoteInsideActiveTrack(viewModel);
                RedrawNoteOutsideActiveTrack(viewModel);
                RedrawLyricCanvas(viewModel);
                viewModel.UpdateViewport();
                break;

            case UpdateViewTypeFlag.PhoneticSymbolProtectChanged:
                RedrawSelectChangedNotes();
                viewModel.UpdateViewport();
                break;

            case UpdateViewTypeFlag.TimeSigSectionInfosChanged:
                DrawBaseCanvas(viewModel);
                viewModel.UpdateViewport();
                break;

            // Tempo changes refresh the same three layers as a track color change.
            case UpdateViewTypeFlag.TempoSectionInfosChanged:
                RedrawNoteInsideActiveTrack(viewModel);
                RedrawNoteOutsideActiveTrack(viewModel);
                RedrawLyricCanvas(viewModel);
                viewModel.UpdateViewport();
                break;

            case UpdateViewTypeFlag.AiNoteExpressionChanged:
                DrawAmplitudeCurveCanvas(viewModel);
                break;

            // ScoreEdited refreshes only the pitch curve.
            case UpdateViewTypeFlag.ScoreEdited:
                UpdatePitchCurve();
                break;

            // Only notifications whose ObjectsType is exactly WIVSMMidiPart go further; a null
            // observer also fails this test, so observer is non-null after it.
            case UpdateViewTypeFlag.ModelChanged:
                if (observer?.ObjectsType != typeof(WIVSMMidiPart))
                {
                    break;
                }

                // Without an active track there is nothing to compare the part's Parent with.
                var activeTrack = viewModel?.ActiveTrack;
                if (activeTrack == null)
                {
                    break;
                }

                // The first object stands for the whole notification, and its Parent is what the
                // insert, remove and duration checks compare; a null Objects list ends the case.
                if (observer.Objects?[0] is not WIVSMMidiPart updatedPart)
                {
                    break;
                }

                var notifyType = observer.NotifyType;
                switch (notifyType)
                {
                    // Value and color updates of a part trigger no redraw here.
                    case VSMNotifyType.DidUpdateValue:
                    case VSMNotifyType.DidUpdateColor:
                        break;

                    case VSMNotifyType.DidInsert:
                        // Insertions count only if the first inserted part belongs to the active
                        // track.
                        if (activeTrack.Equals(updatedPart.Parent) == false)
                        {
                            break;
                        }

                        // The loop below compares each inserted part with ActivePart, so an active
                        // part is required.
                        if (viewModel.ActivePart == null)
                        {
                            break;
                        }

                        // Each branch runs at most once per notification, and both run when the
                        // inserted parts include the active part and other parts.
                        foreach (var _ in observer.Objects.OfType<WIVSMMidiPart>()
                                     .Select(p => viewModel.ActivePart.Equals(p)).Distinct())
                        {
                            // For example, inserting the active part and two other parts gives
                            // true, false, false, which Distinct reduces to true, false: the
                            // inside layers draw once, then the outside notes once.
                            if (_)
                            {
                                DrawNoteInsideActiveTrack(viewModel);
                                DrawAmplitudeCurveCanvas(viewModel);
                                DrawLyricCanvas(viewModel);
                                DrawPhonemeCanvas(viewModel);
                            }
                            else
                            {
                                DrawNoteOutsideActiveTrack(viewModel);
                            }

                            continue;
                        }

                        // The viewport is updated once, after the loop.
                        viewModel.UpdateViewport();
                        break;

                    case VSMNotifyType.DidRemove:
                        // 同じトラック？
                        if (activeTrack.Equals(updatedPart.Parent) == false)
                        {
                            break;
                        }

                        // The notes of each removed part are removed one part at a time instead of
                        // redrawing all notes; the lyric and phoneme canvases are then redrawn.
                        foreach (var part in observer.Objects.OfType<WIVSMMidiPart>())
                        {
                            RemoveNotesInPart(part);
                        }

                        DrawLyricCanvas(viewModel);
                        DrawPhonemeCanvas(viewModel);

                        viewModel.UpdateViewport();
                        break;

                    // Unlike the insert, remove and duration cases, a position change has no
                    // active-track check and redraws for a part on any track.
                    case VSMNotifyType.DidUpdatePos:
                        DrawNoteInsideActiveTrack(viewModel);
                        DrawNoteOutsideActiveTrack(viewModel);
                        DrawRenderedWaveCanvas(viewModel);
                        DrawVibratoPitchCurveCanvas();
                        DrawPitchBendPitchCurveCanvas();
                        DrawAmplitudeCurveCanvas(viewModel);
                        DrawLyricCanvas(viewModel);
                        DrawPhonemeCanvas(viewModel);
                        DrawPartName(viewModel);
                        UpdateOutsideActivePartLayer(viewModel);
                        viewModel.UpdateViewport();
                        OptimizeHorizontalZoomIndexMinimum(viewModel);
                        break;

                    // Redraws the same set as DidUpdatePos, but only for parts of the active
                    // track.
                    case VSMNotifyType.DidUpdateDuration:
                        // 同じトラック？
                        if (activeTrack.Equals(updatedPart.Parent) == false)
                        {
                            break;
                        }

                        DrawNoteInsideActiveTrack(viewModel);
                        DrawNoteOutsideActiveTrack(viewModel);
                        DrawRenderedWaveCanvas(viewModel);
                        DrawVibratoPitchCurveCanvas();
                        DrawPitchBendPitchCurveCanvas();
                        DrawAmplitudeCurveCanvas(viewModel);
                        DrawLyricCanvas(viewModel);
                        DrawPhonemeCanvas(viewModel);
                        DrawPartName(viewModel);
                        UpdateOutsideActivePartLayer(viewModel);
                        viewModel.UpdateViewport();
                        OptimizeHorizontalZoomIndexMinimum(viewModel);
                        break;

                    // Name and singer changes refresh only the part labels, whatever the track.
                    case VSMNotifyType.DidUpdateName:
                    case VSMNotifyType.DidUpdateSinger:
                        DrawPartName(viewModel);
                        break;
                }

                break;
        }
    }

    /// <summary>
    /// Shared by both zoom flags; a null view model leaves the view untouched.
    /// </summary>
    private void UpdateHorizontalOrVerticalZoomed(MusicalEditorViewModel vm)
    {
        if (vm == null)
        {
            return;
        }

        // The grid size and drawHeight are assigned before DrawBaseCanvas and the other redraws
        // below run.
        xGridLine.Width = Width;
        xGridLine.Height = Height;
        drawHeight = Height;

        DrawBaseCanvas(vm);

        RedrawNoteInsideActiveTrack(vm);
        RedrawNoteOutsideActiveTrack(vm);
        DrawRenderedWaveCanvas(vm);
        DrawVibratoPitchCurveCanvas();
        DrawPitchBendPitchCurveCanvas();
        DrawAmplitudeCurveCanvas(vm);
        RedrawLyricCanvas(vm);
        DrawPhonemeCanvas(vm);
        RedrawPartName(vm);
        RedrawEmotionHitRectangle();
        UpdateOutsideActivePartLayer(vm);

        // Moves the existing song-position marker instead of drawing it again with
        // DrawSongPosition.
        MoveSongPosition();
        vm.UpdateViewport();

        // The pitch, vibrato and amplitude handles are hidden after every zoom.
        HidePitchHandle();
        HideVibratoHandle();
        HideAmplitudeHandle();

        // Each axis of scaleTransform is set back to 1 only when it differs, so after the redraw
        // the content is shown unscaled on both axes.
        if (scaleTransform.ScaleX != 1)
        {
            scaleTransform.ScaleX = 1;
        }

        if (scaleTransform.ScaleY != 1)
        {
            scaleTransform.ScaleY = 1;
        }
    }
}
