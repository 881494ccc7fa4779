/*
 * Builds and repositions the piano roll's visuals for notes, lyrics, phonemes and phoneme-timing
 * boundaries on separate virtual canvases. The Insert methods turn each WIVSMNote into a UI
 * element, placing it at tick times WidthPerTick horizontally and at a row derived from its note
 * number vertically. The Redraw methods later move the existing elements after a zoom or
 * key-height change, recomputing the geometry from the RelPosTick, DurationTick and Number stored
 * on each element. The current edit mode picks both the element type and the fill: pitch, vibrato
 * and amplitude modes leave unselected notes transparent, and emotion mode uses UIEmotionNote for
 * the active part. Phoneme timing adds one label per phoneme and one boundary element per span
 * between consecutive phoneme positions, comparing them with the original positions to flag edited
 * or out-of-order boundaries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using Ralleria.VOCALOID.Design.UI;

using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.MusicalEditor {
    public partial class PianorollView : ViewBase {
        #region Note
        /// <summary>
        /// Recomputes the size and position of the elements on the active-track canvas from the
        /// view model's current WidthPerTick and OneKeyHeight; a null view model leaves everything
        /// untouched.
        /// </summary>
        private void RedrawNoteInsideActiveTrack(MusicalEditorViewModel? vm) {
                if (vm == null) {
                    return;
                }
                // In phoneme-timing, pitch, vibrato and amplitude modes only UINote elements are
                // processed, so any other element type on this canvas keeps its old geometry.
                switch (vm.EditorMode.Mode) {
                    case EditModeME.PhonemeTiming:
                    case EditModeME.Pitch:
                    case EditModeME.PitchPencil:
                    case EditModeME.PitchEraser:
                    case EditModeME.Vibrato:
                    case EditModeME.Amplitude: {
                            foreach (var control in xNoteInsideActiveTrackCanvas.VirtualChildren) {
                                if (control is UINote note) {
                                    double width = note.DurationTick.Value * vm.WidthPerTick;
                                    // The drawn width is shortened by a tenth of the full width,
                                    // capped at one pixel, which keeps a small gap before the next
                                    // note: width 40 gives min(4, 1) = 1 and a drawn width of 39,
                                    // while width 5 gives 0.5 and a drawn width of 4.5.
                                    double scaledWidth = Math.Min(width / 10, 1); // ハット

                                    double left = note.RelPosTick.Value * vm.WidthPerTick;
                                    // Rows are counted down from the highest key: MaxKeyNumber
                                    // sits at top 0, and each key below it is one OneKeyHeight
                                    // lower, so a note three keys below the maximum with a key
                                    // height of 12 gets a top of 36.
                                    double top = (MainViewModel.MaxKeyNumber - note.Number) * vm.OneKeyHeight;

                                    note.Width = width - scaledWidth;
                                    note.Height = vm.OneKeyHeight;
                                    Canvas.SetLeft(note, left);
                                    Canvas.SetTop(note, top);
                                    // The Right attached value holds the untrimmed right edge,
                                    // left + width, even though Width itself was shortened above.
                                    Canvas.SetRight(note, left + width);
                                    // In these modes every note gets brushNoteFill, whatever its
                                    // selection state.
                                    note.Background = brushNoteFill;
                                }
                            }
                        }
                        break;
                    // In emotion mode, UIEmotionNote elements are laid out and also get the plain
                    // note frame pen; any plain UINote on the same canvas (the notes of non-active
                    // parts inserted by the part overload below) goes through RedrawCommonNote.
                    case EditModeME.Emotion: {
                            foreach (var control in xNoteInsideActiveTrackCanvas.VirtualChildren) {
                                if (control is UIEmotionNote note) {
                                    double width = note.DurationTick.Value * vm.WidthPerTick;
                                    double scaledWidth = Math.Min(width / 10, 1); // ハット

                                    double left = note.RelPosTick.Value * vm.WidthPerTick;
                                    double top = (MainViewModel.MaxKeyNumber - note.Number) * vm.OneKeyHeight;

                                    note.Width = width - scaledWidth;
                                    note.Height = vm.OneKeyHeight;
                                    Canvas.SetLeft(note, left);
                                    Canvas.SetTop(note, top);
                                    Canvas.SetRight(note, left + width);
                                    note.Background = brushNoteFill;
                                    note.FramePen = penNoteFrame;
                                } else if (control is UINote commonNote) {
                                    RedrawCommonNote(commonNote, vm);
                                }
                            }
                        }
                        break;
                    // Every other mode lays out each UINote on the canvas with the shared geometry
                    // helper.
                    default: {
                            foreach (var note in xNoteInsideActiveTrackCanvas.VirtualChildren.OfType<UINote>()) {
                                RedrawCommonNote(note, vm);
                            }
                        }
                        break;
                }
            }

            /// <summary>
            /// Applies the common note geometry and fill to a single UINote; a null note is
            /// ignored.
            /// </summary>
            private void RedrawCommonNote(UINote? note, MusicalEditorViewModel vm) {
                if (note == null) {
                    return;
                }
                double width = note.DurationTick.Value * vm.WidthPerTick;
                double scaledWidth = Math.Min(width / 10, 1); // ハット

                double left = note.RelPosTick.Value * vm.WidthPerTick;
                double top = (MainViewModel.MaxKeyNumber - note.Number) * vm.OneKeyHeight;

                note.Width = width - scaledWidth;
                note.Height = vm.OneKeyHeight;
                Canvas.SetLeft(note, left);
                Canvas.SetTop(note, top);
                Canvas.SetRight(note, left + width);
                note.Background = brushNoteFill;
            }

            /// <summary>
            /// Repositions the notes of other tracks. In emotion mode the method returns early, so
            /// those elements keep their previous geometry; background elements without a bound
            /// Note are skipped.
            /// </summary>
            private void RedrawNoteOutsideActiveTrack(MusicalEditorViewModel? vm) {
                if (vm == null) {
                    return;
                }
                if (vm.EditorMode.Mode == EditModeME.Emotion) {
                    return;
                }
                foreach (var control in xNoteOutsideActiveTrackCanvas.VirtualChildren) {
                    if (control is UIBackgroundNote backgroundNote) {
                        if (backgroundNote.Note != null) {
                            double width = backgroundNote.DurationTick.Value * vm.WidthPerTick;
                            double scaledWidth = Math.Min(width / 10, 1); // ハット

                            double left = backgroundNote.RelPosTick.Value * vm.WidthPerTick;
                            double top = (MainViewModel.MaxKeyNumber - backgroundNote.Number) * vm.OneKeyHeight;

                            backgroundNote.Width = width - scaledWidth;
                            backgroundNote.Height = vm.OneKeyHeight;
                            Canvas.SetLeft(backgroundNote, left);
                            Canvas.SetTop(backgroundNote, top);
                            Canvas.SetRight(backgroundNote, left + width);
                            // The fill is always the background brush, as at insert, because notes
                            // outside the active track are never drawn as selected.
                            backgroundNote.Background = backgroundNote.Note!.GetBackgroundFillBrush();

                            // Size and fill have changed, so the element is asked to render again.
                            backgroundNote.InvalidateVisual();
                        }
                    }
                }
            }

            /// <summary>
            /// 選択状態の音符のみ更新する
            /// </summary>
            private void RedrawSelectChangedNotes() {
                // Only brushes are refreshed here, not geometry; elements without a bound
                // WIVSMNote are skipped. The mode comes from this.EditMode rather than from a view
                // model.
                foreach (var note in xNoteInsideActiveTrackCanvas.VirtualChildren.OfType<UINote>()) {
                    var wivsmNote = note.Note;
                    if (wivsmNote == null)
                        continue;

                    Brush fillBrush;
                    switch (this.EditMode) {
                        case EditModeME.Pitch:
                        case EditModeME.PitchPencil:
                        case EditModeME.PitchEraser:
                        case EditModeME.Vibrato:
                        // In the pitch, vibrato and amplitude modes only selected notes are filled;
                        // unselected ones stay transparent, so only the outline shows over the curves.
                        case EditModeME.Amplitude: {
                                if (wivsmNote.IsSelected) {
                                    fillBrush = this.brushDottedNoteHighlight;
                                } else {
                                    fillBrush = Brushes.Transparent;
                                }
                            }
                            break;
                        // In every other mode a fill is always present: the background fill when
                        // selected and the unselected fill otherwise.
                        default: {
                                if (wivsmNote.IsSelected) {
                                    fillBrush = wivsmNote.GetBackgroundFillBrush();
                                } else {
                                    fillBrush = wivsmNote.GetUnselectedFillBrush();
                                }
                            }
                            break;
                    }

                    // The stroke brush follows the selection state independently of the mode-based
                    // fill chosen above.
                    note.Foreground = wivsmNote.IsSelected ? wivsmNote.GetSelectedStrokeBrush() : wivsmNote.GetUnselectedStrokeBrush();
                    note.Background = fillBrush;
                    // A new one-pixel frame pen is built for every note: it uses the shared
                    // selected-frame brush when the note is selected and the note's own unselected
                    // stroke brush otherwise.
                    note.FramePen = new Pen(wivsmNote.IsSelected ? this.brushNoteSelectedFrame : wivsmNote.GetUnselectedStrokeBrush(), 1).SafeFreeze();

                    note.InvalidateVisual();
                }
            }

        #endregion
        #region Lyric

            /// <summary>
            /// Moves lyric elements to match the current zoom with the same formulas as the note
            /// redraws; brushes and texts are left unchanged.
            /// </summary>
            private void RedrawLyricCanvas(MusicalEditorViewModel? vm) {
                if (vm == null) {
                    return;
                }
                foreach (var control in xLyricCanvas.VirtualChildren) {
                    if (control is UILyricBase note) {
                        double width = note.DurationTick.Value * vm.WidthPerTick;
                        double scaledWidth = Math.Min(width / 10, 1); // ハット

                        double left = note.RelPosTick.Value * vm.WidthPerTick;
                        double top = (MainViewModel.MaxKeyNumber - note.Number) * vm.OneKeyHeight;

                        note.Width = width - scaledWidth;
                        note.Height = vm.OneKeyHeight;
                        Canvas.SetLeft(note, left);
                        Canvas.SetTop(note, top);
                        Canvas.SetRight(note, left + width);

                        note.InvalidateVisual();
                    }
                }
            }

        #endregion

        #region EmotionMode

        /// <summary>
        /// Recomputes the emotion hit rectangle at the current mouse position relative to this
        /// view, so the highlight follows whatever now lies under the pointer.
        /// </summary>
        private void RedrawEmotionHitRectangle() {
            var mousePosition = Mouse.GetPosition(this);
            var searchResults = this.SearchEmotionObject(mousePosition);
            this.UpdateEmotionHitRectangle(searchResults);
        }

        #endregion
        #region DrawNote
        /// <summary>
        /// Creates one UINote for a note of the active track. RelPosTick is taken from AbsPosTick,
        /// which is the value the redraw methods later multiply by WidthPerTick to get the left
        /// edge.
        /// </summary>
        private void InsertNoteInsideActiveTrack(MusicalEditorViewModel vm, WIVSMNote note) {
            double left = note.AbsPosTick.Value * vm.WidthPerTick;
            double top = vm.CalcNoteNumberTopPosition(note.NoteNumber);
            double width = note.DurationTick.Value * vm.WidthPerTick;
            double scaledWidth = Math.Min(width / 10, 1);

            // Dashed pen with seven units on and seven off at half-pixel width, drawn in the
            // note's selected fill brush; it is passed as BrokenPen next to the shared
            // BrokenSelectedPen.
            var penBrokenNoteFrame = new Pen(note.GetSelectedFillBrush(), 0.5) {
                DashStyle = new DashStyle(new double[] { 7, 7 }, 0),
            }.SafeFreeze();

            Pen penFrame = new Pen(note.IsSelected ? this.brushNoteSelectedFrame : note.GetUnselectedStrokeBrush(), 1).SafeFreeze();

            Brush fillBrush;

            // Uses the same fill rules as RedrawSelectChangedNotes, so a later selection refresh
            // keeps the look chosen here.
            switch (this.EditMode) {
                case EditModeME.Pitch:
                case EditModeME.PitchPencil:
                case EditModeME.PitchEraser:
                case EditModeME.Vibrato:
                case EditModeME.Amplitude: {
                        if (note.IsSelected) {
                            fillBrush = this.brushDottedNoteHighlight;
                        } else {
                            fillBrush = Brushes.Transparent;
                        }
                    }
                    break;
                default: {
                        if (note.IsSelected) {
                            fillBrush = note.GetBackgroundFillBrush();
                        } else {
                            fillBrush = note.GetUnselectedFillBrush();
                        }
                    }
                    break;
            }

            // Foreground, fill and frame are fixed here from the selection state at insert time;
            // RedrawSelectChangedNotes updates them when the selection changes.
            var uiNote = new UINote() {
                VM = vm,
                Note = note,
                RelPosTick = (VSMRelTick)note.AbsPosTick.Value,
                DurationTick = note.DurationTick,
                Number = note.NoteNumber,
                Width = width - scaledWidth,
                Height = vm.OneKeyHeight,
                SnapsToDevicePixels = false,
                Foreground = note.IsSelected ? note.GetSelectedStrokeBrush() : note.GetUnselectedStrokeBrush(),
                Background = fillBrush,
                FramePen = penFrame,
                BrokenPen = penBrokenNoteFrame,
                BrokenSelectedPen = this.penBrokenSelectedNoteFrame,
            };

            Canvas.SetLeft(uiNote, left);
            Canvas.SetTop(uiNote, top);
            Canvas.SetRight(uiNote, left + width);
            // Geometry comes from the Left, Top and Right attached values set just above, so they
            // are set before the element is added.
            this.xNoteInsideActiveTrackCanvas.AddElement(uiNote);
        }

        /// <summary>
        /// Emotion-mode counterpart for active-part notes: the fill is always brushEmotionNoteFill,
        /// and only the frame pen depends on the selection state.
        /// </summary>
        private void InsertEmotionNoteInsideActiveTrack(MusicalEditorViewModel vm, WIVSMNote note) {
            double left = note.AbsPosTick.Value * vm.WidthPerTick;
            double top = vm.CalcNoteNumberTopPosition(note.NoteNumber);
            Pen pen = note.IsSelected ? this.penEmotionNoteSelectedFrame : this.penEmotionNoteFrame;
            double width = note.DurationTick.Value * vm.WidthPerTick;
            double scaledWidth = Math.Min(width / 10, 1); // ハット

            var uiNote = new UIEmotionNote() {
                VM = vm,
                Note = note,
                RelPosTick = (VSMRelTick)note.AbsPosTick.Value,
                DurationTick = note.DurationTick,
                Number = note.NoteNumber,
                Width = width - scaledWidth,
                Height = vm.OneKeyHeight,
                Background = this.brushEmotionNoteFill,
                FramePen = pen,
                SnapsToDevicePixels = false,
            };

            Canvas.SetLeft(uiNote, left);
            Canvas.SetTop(uiNote, top);
            Canvas.SetRight(uiNote, left + width);
            this.xNoteInsideActiveTrackCanvas.AddElement(uiNote);
        }

        /// <summary>
        /// 歌詞と音素
        /// </summary>
        /// <param name="vm"></param>
        /// <param name="note"></param>
        private void InsertLyricsAndPhoneme(MusicalEditorViewModel vm, WIVSMNote note) {
            // Builds the lyric element that shows both the lyric and its phonemes, placed with the
            // same left, top and trimmed width as the note itself.
            double left = note.AbsPosTick.Value * vm.WidthPerTick;
            double top = vm.CalcNoteNumberTopPosition(note.NoteNumber);
            // Trailing NUL, carriage-return, line-feed and tab characters are removed from both
            // strings before they are measured or displayed.
            string lyrics = note.Lyric.TrimEnd('\0', '\r', '\n', '\t');
            string phonemes = note.Phonemes.TrimEnd('\0', '\r', '\n', '\t');
            double width = note.DurationTick.Value * vm.WidthPerTick;
            double scaledWidth = Math.Min(width / 10, 1);

            var typeface = new Typeface(this.FontFamily, this.FontStyle, this.FontWeight, this.FontStretch);

            // This formatted-text bundle receives only the lyric, with an empty second string; the
            // phonemes reach the element through the separate texts below.
            var formattedTexts = new NoteFormattedText(
                typeface, lyrics, string.Empty, Note.lyricFontSize, Note.lyricFontSize,
                this.brushLyricFontWhenLetterMode, this.brushLyricFontWhenPhoneticSymbolMode,
                this.brushPhonemeFontWhenLetterMode, this.brushPhonemeFontWhenPhoneticSymbolMode);

            string firstGroup, secondGroup;
            // The input mode decides which text comes first: for lyric "a" with phonemes "a",
            // Letter mode gives "a" and " [a]", and any other mode gives "[a]" and " a".
            if (vm.LyricInputMode == LyricInputModeEnum.Letter) {
                firstGroup = lyrics;
                secondGroup = " [" + phonemes + "]";
            } else {
                firstGroup = "[" + phonemes + "]";
                secondGroup = " " + lyrics;
            }

            // Both texts use the current culture, left-to-right flow, the letter-mode lyric brush
            // and this view's DPI scale.
            var otherFormattedText1 = new FormattedText(
                firstGroup, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                typeface, Note.lyricFontSize, this.brushLyricFontWhenLetterMode,
                VisualTreeHelper.GetDpi(this).PixelsPerDip);

            var otherFormattedText2 = new FormattedText(
                secondGroup, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                typeface, Note.lyricFontSize, this.brushLyricFontWhenLetterMode,
                VisualTreeHelper.GetDpi(this).PixelsPerDip);

            // Foreground is taken from the fill brushes according to selection, and the background
            // from the note's background fill.
            var foreground = note.IsSelected ? note.GetSelectedFillBrush() : note.GetUnselectedFillBrush();
            var background = note.GetBackgroundFillBrush();

            var uiNote = new UILyricAndPhoneme() {
                VM = vm,
                Note = note,
                RelPosTick = (VSMRelTick)note.AbsPosTick.Value,
                DurationTick = note.DurationTick,
                Number = note.NoteNumber,
                Width = width - scaledWidth,
                Height = vm.OneKeyHeight,
                Foreground = foreground,
                Background = background,
                Lyrics = lyrics,
                FormattedTexts = formattedTexts,
                Phoneme = phonemes,
                FirstFormattedTexts = otherFormattedText1,
                SecondFormattedTexts = otherFormattedText2,
                FontSize = Note.lyricFontSize,
                SnapsToDevicePixels = false,
            };

            Canvas.SetLeft(uiNote, left);
            Canvas.SetTop(uiNote, top);
            Canvas.SetRight(uiNote, left + width);

            this.xLyricCanvas.AddElement(uiNote);
        }

        /// <summary>
        /// Lyric-only variant of InsertLyricsAndPhoneme: it uses the same placement and trimming
        /// but carries no phoneme text.
        /// </summary>
        private void InsertLyrics(MusicalEditorViewModel vm, WIVSMNote note) {
            double left = note.AbsPosTick.Value * vm.WidthPerTick;
            double top = vm.CalcNoteNumberTopPosition(note.NoteNumber);
            string lyrics = note.Lyric.TrimEnd('\0', '\r', '\n', '\t');
            double width = note.DurationTick.Value * vm.WidthPerTick;
            double scaledWidth = Math.Min(width / 10, 1);

            var formattedTexts = new NoteFormattedText(
                new Typeface(this.FontFamily, this.FontStyle, this.FontWeight, this.FontStretch), lyrics, string.Empty, Note.lyricFontSize, Note.lyricFontSize,
                this.brushLyricFontWhenLetterMode, this.brushLyricFontWhenPhoneticSymbolMode,
                this.brushPhonemeFontWhenLetterMode, this.brushPhonemeFontWhenPhoneticSymbolMode);

            var foreground = note.IsSelected ? note.GetSelectedFillBrush() : note.GetUnselectedFillBrush();
            var background = note.GetBackgroundFillBrush();

            var uiNote = new UILyric() {
                VM = vm,
                Note = note,
                RelPosTick = (VSMRelTick)note.AbsPosTick.Value,
                DurationTick = note.DurationTick,
                Number = note.NoteNumber,
                Width = width - scaledWidth,
                Height = vm.OneKeyHeight,
                Foreground = foreground,
                Background = background,
                Lyrics = lyrics,
                FormattedTexts = formattedTexts,
                SnapsToDevicePixels = false,
            };

            Canvas.SetLeft(uiNote, left);
            Canvas.SetTop(uiNote, top);
            Canvas.SetRight(uiNote, left + width);

            this.xLyricCanvas.AddElement(uiNote);
        }

        /// <summary>
        /// Emotionモード用
        /// </summary>
        /// <param name="vm"></param>
        /// <param name="midiParts"></param>
        private void InsertEmotionPhoneme(MusicalEditorViewModel vm, List<WIVSMMidiPart>? midiParts) {
            // Adds one UIEmotionPhoneme per phoneme span for every note of the given parts; a null
            // or empty list, and parts with no notes, add nothing.
            if (midiParts == null || midiParts.Count == 0) {
                return;
            }

            foreach (var part in midiParts) {
                var notes = part.Notes;
                if (notes == null || notes.Count == 0) {
                    continue;
                }
                foreach (var note in notes) {
                    long baseTick = note.AbsPosTick.Value;
                    // Phonemes are space-separated tokens, and empty entries are dropped, so
                    // repeated spaces do not create empty phonemes.
                    string[] phonemes = note.Phonemes.Split(new string[] { " ", string.Empty }, StringSplitOptions.RemoveEmptyEntries);
                    // Positions are tick offsets inside the note, and each span runs from one
                    // position to the next, so the loop stops at the smaller of the phoneme count
                    // and the span count: phonemes "a b" with positions [0, 120, 480] give spans
                    // 0–120 and 120–480.
                    var vsPositions = note.GetPhonemePositions();
                    if (vsPositions.Count == 0) {
                        continue;
                    }
                    for (int i = 0; i < Math.Min(phonemes.Length, vsPositions.Count - 1); i++) {
                        int beginTick = vsPositions[i];
                        // Absolute x comes from note start plus offset: with baseTick 1920, begin
                        // 0, end 120 and WidthPerTick 0.1, left is 192 and width is 12.
                        double left = (baseTick + beginTick) * vm.WidthPerTick;
                        int endTick = vsPositions[i + 1];
                        double width = (baseTick + endTick) * vm.WidthPerTick - left;
                        int noteNumber = note.NoteNumber;
                        double top = vm.CalcNoteNumberTopPosition(noteNumber);
                        var typeface = new Typeface(this.FontFamily, this.FontStyle, this.FontWeight, this.FontStretch);
                        // Here RelPosTick is the offset inside the note rather than the absolute
                        // position used for note elements.
                        var uiNote = new UIEmotionPhoneme() {
                            RelPosTick = (VSMRelTick)beginTick,
                            DurationTick = (VSMRelTick)(endTick - beginTick),
                            Number = noteNumber,
                            Width = width,
                            Height = vm.OneKeyHeight,
                            Phoneme = phonemes[i],
                            FormattedPhoneme = new FormattedText(
                                phonemes[i], System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                                typeface, Note.lyricFontSize, this.brushLyricFontWhenLetterMode,
                                VisualTreeHelper.GetDpi(this).PixelsPerDip),
                            SnapsToDevicePixels = false,
                        };

                        Canvas.SetLeft(uiNote, left);
                        Canvas.SetTop(uiNote, top);
                        Canvas.SetRight(uiNote, left + width);

                        this.xPhonemeCanvas.AddElement(uiNote);
                    }
                }
            }
        }

        /// <summary>
        /// Adds phoneme labels and timing boundary lines for the notes inside each part's tick
        /// range; a null or empty list, and parts with no notes, add nothing.
        /// </summary>
        private void InsertPhonemeTiming(MusicalEditorViewModel vm, List<WIVSMMidiPart> midiParts) {
            if (midiParts == null || midiParts.Count == 0) {
                return;
            }

            foreach (var part in midiParts) {
                var notes = part.Notes;
                if (notes == null || notes.Count == 0) {
                    continue;
                }
                long partBeginTick = part.AbsBeginTick.Value;
                long partEndTick = part.AbsEndTick.Value;

                foreach (var note in notes) {
                    var noteBeginTick = note.AbsPosTick;
                    // Notes that start before the part are skipped, and the loop ends at the first
                    // note starting at or after the part end, so later entries in the list are not
                    // examined.
                    if (noteBeginTick < partBeginTick) {
                        continue;
                    }
                    if (partEndTick <= noteBeginTick) {
                        break;
                    }

                    string[] phonemes = note.Phonemes.Split(new string[] { " ", string.Empty }, StringSplitOptions.RemoveEmptyEntries);
                    var vsPositions = note.GetPhonemePositions();
                    var originalPositions = note.GetOriginalPhonemePositions();
                    // Labels run left to right from the note's start; each one advances the cursor
                    // by its text width plus phonemeInterval.
                    double left = vm.CalcTickToViewPosition(noteBeginTick);

                    var typeface = new Typeface(this.FontFamily, this.FontStyle, this.FontWeight, this.FontStretch);

                    for (int i = 0; i < phonemes.Length; i++) {
                        var onePhonemeHeight = Note.phonemeTimingHeight;
                        int noteNumber = note.NoteNumber;
                        double top = vm.CalcNoteNumberTopPosition(noteNumber);
                        double phonemesTop;
                        // Labels normally sit one phonemeTimingHeight above the note row. At the
                        // highest key the row two keys lower is used instead, and this lowered
                        // noteNumber is also the value beginLineExpansion uses below.
                        if (noteNumber >= MainViewModel.MaxKeyNumber) {
                            // 最大値にあたるとき、一段下にずらす
                            noteNumber -= 2;
                            phonemesTop = vm.CalcNoteNumberTopPosition(noteNumber);
                        } else {
                            phonemesTop = vm.CalcNoteNumberTopPosition(noteNumber) - onePhonemeHeight;
                        }
                        // Labels have zero width and a Right equal to their Left; their extent is
                        // the formatted text, whose width drives the cursor advance.
                        var uiPhonemes = new UIPhonemeTimingPhonemes() {
                            Width = 0,
                            Height = Note.phonemeTimingHeight,
                            Phoneme = phonemes[i],
                            FormattedPhoneme = new FormattedText(
                                phonemes[i], System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                                typeface, Note.lyricFontSize, this.brushLyricFontWhenLetterMode,
                                VisualTreeHelper.GetDpi(this).PixelsPerDip),
                            BrushHighlight = this.brushPhonemeTimingHighlightFill,
                            IsHighlight = false,
                            SnapsToDevicePixels = false,
                        };

                        Canvas.SetLeft(uiPhonemes, left);
                        Canvas.SetTop(uiPhonemes, phonemesTop);
                        Canvas.SetRight(uiPhonemes, left);

                        this.xPhonemeCanvas.AddElement(uiPhonemes);

                        left = left + uiPhonemes.FormattedPhoneme.Width;
                        left = left + Note.phonemeInterval;

                        // A boundary element exists only when a span starts at index i; phonemes
                        // beyond the last span get a label but no boundary line.
                        if (i < vsPositions.Count - 1) {
                            var absBegin = note.GetAbsPositionFromNoteBaseTick(vsPositions[i]);
                            var leftFromTick = vm.CalcTickToViewPosition(absBegin);
                            var absEnd = note.GetAbsPositionFromNoteBaseTick(vsPositions[i + 1]);
                            var rightFromTick = vm.CalcTickToViewPosition(absEnd);

                            // Offsets are the pixel distances from the current boundary to the
                            // original one; each stays null when the original position list has no
                            // entry at that index.
                            double? beginOffsetX = null;
                            if (i < originalPositions.Count) {
                                var originalAbsBegin = note.GetAbsPositionFromNoteBaseTick(originalPositions[i]);
                                var originalLeftFromTick = vm.CalcTickToViewPosition(originalAbsBegin);
                                beginOffsetX = originalLeftFromTick - leftFromTick;
                            }
                            double? endOffsetX = null;
                            if (i + 1 < originalPositions.Count) {
                                var originalAbsEnd = note.GetAbsPositionFromNoteBaseTick(originalPositions[i + 1]);
                                var originalRightFromTick = vm.CalcTickToViewPosition(originalAbsEnd);
                                endOffsetX = originalRightFromTick - rightFromTick;
                            }

                            // Only the last span draws a closing line, and only when no following
                            // note is reported at that same phoneme position.
                            bool hasEndLine = (i == vsPositions.Count - 2) && (note.NextIdenticalPhonemePositionNote(i + 1) == null);
                            // When a previous note shares this begin position, the begin line is
                            // stretched by the row difference: noteNumber 60, previous 64 and key
                            // height 12 give (60 − 64) × 12 = −48.
                            double beginLineExpansion() {
                                var prevNote = note.PrevIdenticalPhonemePositionNote(i);
                                if (prevNote == null) {
                                    return 0;
                                }
                                return (double)(noteNumber - prevNote.NoteNumber) * vm.OneKeyHeight;
                            }
                            double beginLineExpansionHeight = beginLineExpansion();
                            bool isBeginEdited = false;
                            // A boundary counts as edited when its current position differs from
                            // the original at the same index; the end check applies only when a
                            // closing line is drawn.
                            if (i < originalPositions.Count && vsPositions[i] != originalPositions[i]) {
                                isBeginEdited = true;
                            }
                            bool isEndEdited = false;
                            if (hasEndLine && i + 1 < vsPositions.Count && i + 1 < originalPositions.Count && vsPositions[i + 1] != originalPositions[i + 1]) {
                                isEndEdited = true;
                            }
                            bool isBeginOverEdge = false;
                            // A boundary is over the edge when it is out of order with a
                            // neighbour: for positions [0, 200, 150] at i = 1 the begin is flagged
                            // because 150 < 200, and at i = 0 the end is flagged for the same
                            // reason.
                            if (i > 0 && vsPositions[i - 1] > vsPositions[i]) {
                                isBeginOverEdge = true;
                            } else if (i + 1 < vsPositions.Count && vsPositions[i + 1] < vsPositions[i]) {
                                isBeginOverEdge = true;
                            }
                            bool isEndOverEdge = false;
                            if (i + 1 < vsPositions.Count && vsPositions[i] > vsPositions[i + 1]) {
                                isEndOverEdge = true;
                            } else if (i + 2 < vsPositions.Count && vsPositions[i + 2] < vsPositions[i + 1]) {
                                isEndOverEdge = true;
                            }

                            // SignedWidth keeps a negative extent when the end lies left of the
                            // begin, while Width is clamped to zero for layout.
                            var uiBoundaryLine = new UIPhonemeTimingBoundaryLine() {
                                VM = vm,
                                AbsPosTick = absBegin,
                                EndPosTick = absEnd,
                                NoteNumber = note.NoteNumber,
                                Note = note,
                                PhonemePositionIndex = i,

                                HasEndLine = hasEndLine,
                                BeginLineExpansionHeight = beginLineExpansionHeight,
                                NormalLinePen = this.penPhonemeTimingNormalLine,
                                HighlightLinePen = this.penPhonemeTimingHighlightLine,
                                DisabledLinePen = this.penPhonemeTimingDisabledLine,
                                IsBeginEdited = isBeginEdited,
                                IsEndEdited = isEndEdited,
                                IsBeginOverEdge = isBeginOverEdge,
                                IsEndOverEdge = isEndOverEdge,
                                HighlightFillBrush = this.brushPhonemeTimingHighlightFill,
                                BuddyPhonemes = uiPhonemes,
                                SignedWidth = rightFromTick - leftFromTick,
                                Width = Math.Max(rightFromTick - leftFromTick, 0),
                                Height = vm.OneKeyHeight,
                                SnapsToDevicePixels = false,
                                OriginalBeginOffsetX = beginOffsetX,
                                OriginalEndOffsetX = endOffsetX,
                            };

                            // Left is always the begin boundary and Right the larger of the two
                            // edges, so a reversed span still gets a non-negative horizontal
                            // range.
                            Canvas.SetLeft(uiBoundaryLine, leftFromTick);
                            Canvas.SetTop(uiBoundaryLine, top);
                            Canvas.SetRight(uiBoundaryLine, Math.Max(leftFromTick, rightFromTick));

                            this.xPhonemeTimingBoundaryLineCanvas.AddElement(uiBoundaryLine);
                        }
                    }
                }
            }
        }
        #endregion
        /// <summary>
        /// Inserts a UINote for every note in the part; a null view model or part adds nothing.
        /// </summary>
        private void InsertNoteInsideActiveTrack(MusicalEditorViewModel vm, WIVSMMidiPart midiPart) {
            if (vm == null || midiPart == null) {
                return;
            }

            foreach (var note in midiPart.NotesInPart) {
                this.InsertNoteInsideActiveTrack(vm, note);
            }
        }

        /// <summary>
        /// Only the active part gets UIEmotionNote elements; the notes of other parts become plain
        /// UINote on the same canvas, which is why the emotion-mode redraw handles both types.
        /// </summary>
        private void InsertEmotionNoteInsideActiveTrack(MusicalEditorViewModel vm, WIVSMMidiPart midiPart) {
            if (vm == null || midiPart == null) {
                return;
            }

            var notes = midiPart.NotesInPart;
            if (!notes.Any()) {
                return;
            }

            if (midiPart.Equals(vm.ActivePart)) {
                foreach (var note in notes) {
                    this.InsertEmotionNoteInsideActiveTrack(vm, note);
                }
            } else {
                foreach (var note in notes) {
                    this.InsertNoteInsideActiveTrack(vm, note);
                }
            }
        }

        /// <summary>
        /// Background notes of other tracks get the unselected fill as foreground and the
        /// background fill as fill, with no selection styling. tickOffset is zero, so RelPosTick
        /// equals AbsPosTick.
        /// </summary>
        private void InsertNoteOutsideActiveTrack(MusicalEditorViewModel vm, WIVSMMidiPart midiPart) {
            if (vm == null || midiPart == null) {
                return;
            }

            foreach (var note in midiPart.NotesInPart) {
                int tickOffset = 0;
                double left = (note.AbsPosTick.Value - tickOffset) * vm.WidthPerTick;
                double top = vm.CalcNoteNumberTopPosition(note.NoteNumber);
                double width = note.DurationTick.Value * vm.WidthPerTick;
                double scaledWidth = Math.Min(width / 10, 1);

                var uiNote = new UIBackgroundNote() {
                    VM = vm,
                    Note = note,
                    RelPosTick = (VSMRelTick)(note.AbsPosTick.Value - tickOffset),
                    DurationTick = note.DurationTick,
                    Number = note.NoteNumber,
                    Width = width - scaledWidth,
                    Height = vm.OneKeyHeight,
                    Foreground = note.GetUnselectedFillBrush(),
                    Background = note.GetBackgroundFillBrush(),
                    SnapsToDevicePixels = false,
                };

                Canvas.SetLeft(uiNote, left);
                Canvas.SetTop(uiNote, top);
                Canvas.SetRight(uiNote, left + width);
                this.xNoteOutsideActiveTrackCanvas.AddElement(uiNote);
            }
        }
    }
}
