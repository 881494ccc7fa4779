/*
 * Builds and refreshes the piano roll's drawn layers: pitch-bend and vibrato curves, per-note
 * amplitude envelopes, the rendered waveform, the active part's name label and the song position
 * line. It also picks horizontal zoom values. The curve and wave layers cut the part's sampled
 * span into 512-pixel slices. Each slice element gets the view model, the enumerators and its own
 * left and right bound, and is added to a FastCanvas. The zoom methods step slider values
 * downward, turn each value into the number of ticks that fit in the viewport, and write the
 * result back to the view model and parameter viewer. The song position line is drawn once at x =
 * 0 and afterwards only moved through a translate transform.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Ralleria.VOCALOID.VSM;
using Ralleria.VOCALOID.Design;
using Ralleria.VOCALOID.Design.UI;
using System.Windows.Threading;
namespace Ralleria.VOCALOID.MusicalEditor {
    /// <summary>
    /// PianorollView.xaml の相互作用ロジック
    /// </summary>
    public partial class PianorollView {
        /// <summary>
        /// Adds the active part's pitch-bend or vibrato curve as slices. isDirect matters only for
        /// pitch bend: it routes the slices to the edited-curve canvas and marks them
        /// direct-point-only. Nothing is drawn when the sequence, track, part or score enumerator
        /// is missing, or when the part has no scores.
        /// </summary>
        private void InsertPitchCurve(PitchCurveType pitchCurveType, bool isDirect) {
            MusicalEditorViewModel? vm = MusicalEditorVM;
            if (vm?.VSMSequence != null && vm.ActiveTrack != null &&
                vm.ActivePart != null) {
                WIVSMSequence sequence = vm.VSMSequence;
                WIVSMMidiPart part = vm.ActivePart;
                IVSMScoreEnumerator scoreEnumerator = vm.GetScoreEnumerator(part);
                if (scoreEnumerator != null) {
                    if(scoreEnumerator.NumScores == 0) {
                        return;
                    }
                    //閾値ドラッグ中にウィンドウが非アクティブになった場合、
                    //マウスを離してもドラッグ解除が実行されず、PenBoxの値が変更されてしまうため、
                    //閾値ドラッグ中はドラッグ解除されるまで再描画しないように抑止する。
                    bool isHandleDragging = false;
                    // Either nominee handle having a type other than None counts as a drag in
                    // progress, and every slice created below receives this flag.
                    if (xNomineePitchHandle.Type != PitchHandleType.None ||
                        xNomineeVibratoHandle.Type != VibratoHandleType.None) {
                        isHandleDragging = true;
                    }
                    // Vibrato ignores isDirect. Any other curve type yields null, and the method
                    // then returns before drawing.
                    FastCanvas? fastCanvas = pitchCurveType switch {
                        PitchCurveType.PitchBend => isDirect ? xEditedPitchCurveCanvas : xPitchBendPitchCurveCanvas,
                        PitchCurveType.Vibrato => xVibratoPitchCurveCanvas,
                        _ => null
                    };
                    // In Pitch or Vibrato mode, a highlighted note switches to the inactive pen.
                    // Pencil and eraser modes share one pen, and every other mode falls back to a
                    // generic pen. Curve types other than pitch bend and vibrato give null.
                    PenBox? normalPenBox = pitchCurveType switch {
                        PitchCurveType.PitchBend => vm.EditorMode.Mode switch {
                            EditModeME.Pitch => vm.HighlightedNote == null
                                ? pitchBendPitchCurvePitchModeNormalPenBox
                                : pitchBendPitchCurvePitchModeInactivePenBox,
                            EditModeME.Vibrato => vm.HighlightedNote == null
                                ? pitchBendPitchCurveVibratoModeNormalPenBox
                                : pitchBendPitchCurveVibratoModeInactivePenBox,
                            EditModeME.PitchPencil or EditModeME.PitchEraser =>
                                pitchBendPitchCurvePitchPencilOrPitchEraserModePenBox,
                            _ => pitchBendPitchCurveOtherModePenBox
                        },
                        PitchCurveType.Vibrato => vm.EditorMode.Mode switch {
                            EditModeME.Vibrato => vm.HighlightedNote == null
                                ? vibratoPitchCurveVibratoModeNormalPenBox
                                : vibratoPitchCurveVibratoModeInactivePenBox,
                            EditModeME.Pitch => vm.HighlightedNote == null
                                ? vibratoPitchCurvePitchModeNormalPenBox
                                : vibratoPitchCurvePitchModeInactivePenBox,
                            EditModeME.PitchPencil or EditModeME.PitchEraser =>
                                vibratoPitchCurvePitchPencilOrPitchEraserModePenBox,
                            _ => vibratoPitchCurveOtherModePenBox
                        },

                        _ => null
                    };
                    // The or pattern binds inside is, so this means pitch bend together with
                    // pencil or eraser mode. Vibrato curves and all other modes get the other-mode
                    // edited pen.
                    PenBox editedPenBox = pitchCurveType == PitchCurveType.PitchBend &&
                                          vm.EditorMode.Mode is EditModeME.PitchPencil or EditModeME.PitchEraser
                        ? editedPitchCurvePitchPencilOrPitchEraserModePenBox
                        : editedPitchCurveOtherModePenBox;
                    if (fastCanvas == null || normalPenBox == null) {
                        return;
                    }
                    // The sampled span starts PresendTimeSec before the part's own position. The
                    // start is converted back to a normalized tick so view positions can be
                    // computed from it.
                    double sampleBeginTime = sequence.GetTimeFromTick(part.AbsPosTick) - sequence.PresendTimeSec;
                    VSMAbsTick sampleBeginTick = sequence.GetTickFromTime(sampleBeginTime).Normalized;
                    double sampleBeginViewPosition = vm.CalcTickToViewPosition(sampleBeginTick);
                    // Scores times samples per frame, divided by the sampling rate, gives the span
                    // in seconds. For example, 100 scores of 480 samples at 48000 Hz give 1.0 s.
                    double sampleDuration = (double)(scoreEnumerator.NumScores * sequence.NumSampleInFrame) /
                                            (int)sequence.GetSamplingRate();
                    // The end tick is found by advancing sampleDuration seconds from the start
                    // tick, so any tempo changes inside the span are respected.
                    VSMAbsTick partEndTick = sequence.GetTickFromTime(sampleBeginTick, sampleDuration);
                    double partEndViewPosition = vm.CalcTickToViewPosition(partEndTick);
                    int width = 512;
                    VSMAbsTick leftTick = sampleBeginTick;
                    // Slices continue while their start is below the end plus one width. With a
                    // start of 0 and an end of 1000, slices start at 0, 512 and 1024.
                    for (double viewPosition = sampleBeginViewPosition;
                        viewPosition < partEndViewPosition + width;
                        viewPosition += width) {
                        // The right bound is taken unquantized. It becomes the next slice's left
                        // bound, so neighbouring slices share an exact tick boundary.
                        VSMAbsTick rightTick = vm.CalcViewPositionToTick(viewPosition + width, QuantizeStrategy.None);
                        UIPitchCurve pitchCurve = new() {
                            VM = vm,
                            VSMSequence = sequence,
                            Part = part,
                            NormalPenBox = normalPenBox.Value,
                            HighlightPenBox = highlightPitchCurvePenBox,
                            EditedPenBox = editedPenBox,
                            PitchCurveType = pitchCurveType,
                            IsHandleDragging = isHandleDragging,
                            ScoreEnumerator = scoreEnumerator,
                            LeftAbsTick = leftTick,
                            RightAbsTick = rightTick,
                            SampleBeginAbsTime = sampleBeginTime,
                            IsDirectPointOnly = isDirect
                        };
                        // The horizontal span and the vertical placement are set as attached
                        // properties before the element is handed to the canvas.
                        Canvas.SetLeft(pitchCurve, viewPosition);
                        Canvas.SetRight(pitchCurve, viewPosition + width);
                        Canvas.SetTop(pitchCurve, 0);
                        Canvas.SetBottom(pitchCurve, 1);
                        fastCanvas.AddElement(pitchCurve);
                        leftTick = rightTick;
                    }
                }
            }
        }
        /// <summary>
        /// 振幅エンベロープ曲線を描画
        /// </summary>
        private void InsertAmplitudeCurve() {
            // Draws one three-point envelope for each note of the active part on the amplitude
            // canvas. A part with no notes draws nothing.
            MusicalEditorViewModel? vm = MusicalEditorVM;
            if (vm != null && vm.ActiveTrack != null &&
                vm.ActivePart != null && vm.ActivePart.NumNotes > 0) {
                WIVSMMidiPart part = vm.ActivePart;
                foreach (WIVSMNote note in part.NotesInPart) {
                    // The note's start and end ticks give the outer x values, and the centre point
                    // sits halfway between them.
                    double leftPosition = vm.CalcTickToViewPosition(note.AbsPosTick);
                    double rightPosition = vm.CalcTickToViewPosition(note.AbsEndTick);
                    double centerPosition = (leftPosition + rightPosition) / 2;
                    VSMAiNoteExpression exp = note.GetAiNoteExpression();
                    // Amplitudes are mapped so that 0.5 becomes 0, 1 becomes 1 and 0 becomes -1.
                    // For example, 0.75 becomes 0.5.
                    double leftValue = (exp.AmplitudeStart - 0.5) * 2;
                    double centerValue = (exp.AmplitudeWhole - 0.5) * 2;
                    double rightValue = (exp.AmplitudeEnd - 0.5) * 2;
                    // The vertical middle of the note's key row is the zero line of the envelope.
                    double pitchPosition = vm.CalcNoteNumberTopPosition(note.NoteNumber) + vm.OneKeyHeight / 2;
                    // The scale adds half a key height to the note constant, so the envelope grows
                    // with vertical zoom.
                    double amplitudeHeight = Note.amplitudeHeight + vm.OneKeyHeight / 2;
                    Pen pen = IsHighlightedAmplitudeCurve(note) ? penAmplitudeCurveHighlight : penAmplitudeCurve;

                    // Because WPF y grows downward, subtracting value times height puts positive
                    // values above the row centre. A value of 0.5 lands half the scale above it.
                    UIAmplitudeCurve curve = new() {
                        NormalPen = pen,
                        LeftPoint = new Point(leftPosition, pitchPosition - leftValue * amplitudeHeight),
                        CenterPoint = new Point(centerPosition, pitchPosition - centerValue * amplitudeHeight),
                        RightPoint = new Point(rightPosition, pitchPosition - rightValue * amplitudeHeight)
                    };
                    xAmplitudeCurveCanvas.AddElement(curve);
                }
            }

            // Matches a note to the highlighted note by equal note number and nearly equal centre
            // tick. If the view model or the highlighted note is null, the result is false.
            bool IsHighlightedAmplitudeCurve(WIVSMNote note) {
                bool isHighlight = false;
                if (vm?.HighlightedNote?.NoteNumber == note.NoteNumber) {
                    // Only the highlighted note's span is clipped to its parent part's range; the
                    // compared note's span is used as it is.
                    double start = Math.Max(vm.HighlightedNote.AbsPosTick.Value,
                        vm.HighlightedNote.Parent.AbsBeginTick.Value);
                    double end = Math.Min(vm.HighlightedNote.AbsEndTick.Value,
                        vm.HighlightedNote.Parent.AbsEndTick.Value);
                    double center = (start + end) / 2;
                    double noteCenter = (note.AbsPosTick.Value + note.AbsEndTick.Value) / 2;
                    double distance = Math.Abs(center - noteCenter);
                    // For example, a highlighted note at 480–960 in a part running 0–1920 has its
                    // centre at 720. A note at 480–960 is 0 ticks away and is highlighted. A
                    // highlighted note at 1800–2400 is clipped to 1800–1920, so its centre is
                    // 1860. A note spanning 1800–2400 has its centre at 2100, which is 240 ticks
                    // away and is not highlighted.
                    if (distance < 10) {
                        isHighlight = true;
                    }
                }
                return isHighlight;
            }
        }
        /// <summary>
        /// Slices the rendered waveform of the active part into 512-pixel elements, measured in
        /// quarters instead of ticks. It needs both a score enumerator and a sample enumerator; if
        /// either is null, nothing is drawn.
        /// </summary>
        private void InsertRenderedWave(MusicalEditorViewModel? vm) {
            if (vm?.VSMSequence != null && vm.ActiveTrack != null &&
                vm.ActivePart != null) {
                WIVSMSequence sequence = vm.VSMSequence;
                WIVSMMidiPart part = vm.ActivePart;
                IVSMScoreEnumerator? scoreEnumerator = vm.GetScoreEnumerator(part);
                if (scoreEnumerator != null) {
                    IVSMSampleEnumerator? sampleEnumerator = vm.GetSampleEnumerator(part);
                    if (sampleEnumerator != null) {
                        double partPosTime = sequence.GetTimeFromTick(part.AbsPosTick) - sequence.PresendTimeSec;
                        // A start that falls before time zero, because the presend is subtracted,
                        // is clamped to quarter 0 for positioning.
                        double partBeginQuarter = Math.Max(sequence.GetQuarterFromTime(partPosTime), 0);
                        double partBeginPosition = vm.GetViewPositionFromQuarter(partBeginQuarter);
                        // The span length comes from the sample count. For example, 96000 samples
                        // at 48000 Hz is 2.0 s.
                        double duration = (double)sampleEnumerator.NumSamples / (int)sequence.GetSamplingRate();
                        // The end quarter is measured from the clamped begin quarter, not from
                        // partPosTime.
                        double partEndQuarter = sequence.GetQuarterFromTime(partBeginQuarter, duration);
                        double partEndPosition = vm.GetViewPositionFromQuarter(partEndQuarter);
                        int width = 512;
                        double leftQuarter = partBeginQuarter;
                        for (double viewPosition = partBeginPosition;
                            viewPosition < partEndPosition + width;
                            viewPosition += width) {
                            // Each slice's right quarter becomes the next slice's left quarter, so
                            // the slices join without gaps.
                            double rightQuarter = vm.GetQuarterFromViewPosition(viewPosition + width);
                            // The wave receives the unclamped partPosTime, while its left quarter
                            // may have been clamped to 0.
                            UIRenderedWave renderedWave = new() {
                                MainPen = penRenderedWave,
                                ScoreEnumerator = scoreEnumerator,
                                SampleEnumerator = sampleEnumerator,
                                MusicalEditorVM = vm,
                                LeftQuarter = leftQuarter,
                                RightQuarter = rightQuarter,
                                SampleBeginAbsTime = partPosTime
                            };
                            Canvas.SetLeft(renderedWave, viewPosition);
                            Canvas.SetRight(renderedWave, viewPosition + width);
                            Canvas.SetTop(renderedWave, 0);
                            Canvas.SetBottom(renderedWave, 1);
                            xRenderedWaveCanvas.AddElement(renderedWave);
                            leftQuarter = rightQuarter;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// アクティブパート内の音符を削除します。
        /// </summary>
        /// <param name="part"></param>
        private void RemoveNotesInPart(WIVSMMidiPart part) {
            // Targets are gathered first and removed in a second loop, so the canvas's children
            // are not changed while they are being enumerated.
            List<UIControl> removeTargetList = [];

            foreach (UIControl uiControl in xNoteInsideActiveTrackCanvas.VirtualChildren) {
                // Elements whose note or parent is null fail the == true test and are kept.
                if (uiControl is UINoteBase uiNoteBase && uiNoteBase.Note?.Parent?.Equals(part) == true) {
                    removeTargetList.Add(uiControl);
                }
            }

            foreach (UIControl removeTarget in removeTargetList) {
                xNoteInsideActiveTrackCanvas.RemoveElement(removeTarget);
            }
        }
        private void DrawSongPosition() {
            // The line is always drawn at x = 0 and spans the guide canvas height.
            // MoveSongPosition later shifts it horizontally through songPosTranslate.
            pathSongPos.Data = new LineGeometry {
                StartPoint = new Point(0, 0),
                EndPoint = new Point(0, xGuideCanvas.ActualHeight)
            };
        }
        /// <summary>
        /// Uses the view model taken from the MusicalEditorVM property.
        /// </summary>
        public void OptimizeHorizontalZoomIndexMinimum() {
            OptimizeHorizontalZoomIndexMinimum(MusicalEditorVM);
        }
        /// <summary>
        /// 小節番号の表示が4桁になる場合や、縮尺を変えてもこれ以上縮尺を小さくできない場合に
        /// 最小横ズーム値を更新し、横スクロールバーを更新する
        /// </summary>
        private static void OptimizeHorizontalZoomIndexMinimum(MusicalEditorViewModel? vm) {
            // Returns without changes when there is no parameter viewer or sequence.
            if (vm?.ParameterViewer == null || vm.VSMSequence == null) {
                return;
            }
            VSMAbsTick sequenceBegin = VSMAbsTick.Zero;
            VSMAbsTick sequenceEnd = vm.VSMSequence.AbsTickRange.End;
            // The sequence length is clamped between a minimum bar count at the default bar
            // duration and the tick of the maximum bar. This keeps both empty and very long
            // sequences inside that range.
            int minAll = Design.Sequence.DefaultBarDuration * Musical.MinBarCountInMinHorizontalZoom;
            long maxAll = vm.VSMSequence.GetTickFromBar(Design.Sequence.MaxBarCount).Value;
            long durationAll = Math.Clamp(sequenceEnd.Value - sequenceBegin.Value, minAll, maxAll);
            double viewportWidth = vm.ParameterViewer.ViewportWidth;
            double maximumZoomRange = Musical.MaxHorizontalZoomRange;
            // The search starts one step below the maximum zoom value.
            maximumZoomRange -= Musical.horizontalZoomStep;
            // Steps downward until the clamped duration fits inside the viewport, or until the
            // value falls below the smallest allowed minimum.
            while (Musical.minAllowableHorizontalZoomMinimum <= maximumZoomRange) {
                double magnification = EditorViewModelBase.ZoomSliderValueToMagnitude(maximumZoomRange,
                    Musical.horizontalZoomRate, Musical.minHorizontalZoomRange, Musical.horizontalZoomStep, 0);
                double width = General.BeatBaseWidth * magnification;
                int intDivisionCountPerWidth = (int)(viewportWidth / width);
                // Whole beats contribute a full resolution of ticks each, and the truncated
                // leftover pixels are scaled into ticks. For example, with a viewport of 1000, a
                // beat width of 300 and a resolution of 480, this gives 3 × 480 + 100 × 480 / 300
                // = 1600 ticks.
                int remainder = (int)((int)(viewportWidth % width) * Design.Sequence.resolution / width);
                int tickNumPerWidth = intDivisionCountPerWidth * Design.Sequence.resolution + remainder;
                if (durationAll < tickNumPerWidth) {
                    break;
                }
                maximumZoomRange -= Musical.horizontalZoomStep;
            }
            // If the loop ran past the allowed minimum, the clamp brings the value back into
            // range. The upper limit is minHorizontalZoomRange.
            maximumZoomRange = Math.Clamp(maximumZoomRange, Musical.minAllowableHorizontalZoomMinimum,
                Musical.minHorizontalZoomRange);
            // The view model and the slider are written only when the value actually changes.
            if (vm.HorizontalZoomMinimum != maximumZoomRange) {
                vm.HorizontalZoomMinimum = maximumZoomRange;
                vm.ParameterViewer.SetHorizontalSliderMinimum(maximumZoomRange);
            }
        }
        /// <summary>
        /// 選択されたパートが画面内に収まるように、第3種縮尺および横スクロールバーを設定します。
        /// </summary>
        public static void OptimizeHorizontalZoomIndexToFitSelectedParts(MusicalEditorViewModel? vm) {
            // Fits the span from the earliest selected part start to the latest selected part end
            // into the viewport, leaving ScrollPartLeftMargin on the left.
            if (vm?.ParameterViewer == null) {
                return;
            }
            List<WIVSMPart>? allParts = vm.VSMSequence?.SelectedParts.OfType<WIVSMPart>().ToList();
            // Returns when the sequence is missing or no parts are selected.
            if (allParts is not {Count: > 0}) {
                return;
            }
            VSMAbsTick allBegin = allParts.Select(x => x.AbsBeginTick).Min();
            VSMRelTick maximumWidth = allParts.Select(x => x.AbsEndTick).Max() - allBegin;

            // The margin is subtracted from the usable width here and added back as an offset when
            // scrolling below.
            double viewportWidth = vm.ParameterViewer.ViewportWidth - Musical.ScrollPartLeftMargin;
            double maximumZoomRange = Musical.MaxHorizontalZoomRange;
            // Starts at the maximum zoom value and steps down until the span's ticks are fewer
            // than the ticks visible. The same conversion as above is used.
            while (maximumZoomRange >= vm.HorizontalZoomMinimum) {
                double magnification = EditorViewModelBase.ZoomSliderValueToMagnitude(maximumZoomRange,
                    Musical.horizontalZoomRate, Musical.minHorizontalZoomRange, Musical.horizontalZoomStep, 0);
                double width = General.BeatBaseWidth * magnification;
                int intDivisionCountPerWidth = (int)(viewportWidth / width);
                int remainder = (int)((int)(viewportWidth % width) * Design.Sequence.resolution / width);
                int tickNumPerWidth = intDivisionCountPerWidth * Design.Sequence.resolution + remainder;
                if (maximumWidth.Value < tickNumPerWidth) {
                    break;
                }
                maximumZoomRange -= Musical.horizontalZoomStep;
            }
            // The loop can end one step below HorizontalZoomMinimum, so the result is raised back
            // to it.
            vm.SliderHorizontalZoom = Math.Max(maximumZoomRange, vm.HorizontalZoomMinimum);
            // After the zoom is set, the scroll puts the earliest selected start one margin to the
            // right of the viewport's left edge.
            vm.ParameterViewer.ScrollToHorizontalOffset(vm.CalcTickToViewPosition(allBegin) -
                                                        Musical.ScrollPartLeftMargin);
        }
        private void SongPositionPropertyChanged() {
            MoveSongPosition();
        }
        private void MoveSongPosition() {
            if (DataContext is MusicalEditorViewModel vm) {
                // SongPosition is truncated to an int before it is scaled by the width per tick.
                // Nothing moves unless DataContext is a MusicalEditorViewModel.
                songPosTranslate.X = (int)SongPosition * vm.WidthPerTick;
            }
        }
        private void DrawPartName(MusicalEditorViewModel? vm) {
            // Clearing first means at most one name label exists, and none when there is no active
            // part or pianoroll viewer.
            xPartNameCanvas.Children.Clear();

            if (vm?.ActivePart != null && vm.PianorollViewer != null) {
                WIVSMMidiPart part = vm.ActivePart;
                // A part starting before tick zero is labelled from zero, but the width below
                // still uses the full duration.
                VSMAbsTick begin = part.AbsBeginTick >= VSMAbsTick.Zero ? part.AbsBeginTick : VSMAbsTick.Zero;
                double x = begin.Value * vm.WidthPerTick;
                VSMRelTick duration = part.AbsEndTick - part.AbsBeginTick;
                double width = duration.Value * vm.WidthPerTick;
                // At most 1 pixel is trimmed from the width. For example, a 5-pixel-wide part
                // loses 0.5 pixels, and a 200-pixel-wide part loses 1 pixel.
                double left = Math.Min(width / 10d, 1);

                Typeface typeface = new(FontFamily, FontStyle, FontWeight, FontStretch);
                UIPartName ui = new() {
                    AbsPosTick = begin, DurationTick = duration, Width = width - left,
                    FormattedName = new FormattedText(part.DisplayPartName(),
                        System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                        typeface, Part.partNameFontSizeInLowerZone, Brushes.White,
                        VisualTreeHelper.GetDpi(this).PixelsPerDip), PartNameFontSize = Part.partNameFontSizeInLowerZone
                };
                Canvas.SetLeft(ui, x);
                // Placing the label at the viewer's vertical offset keeps it on the top edge of
                // the visible area.
                Canvas.SetTop(ui, vm.PianorollViewer.VerticalOffset);
                xPartNameCanvas.Children.Add(ui);
            }
        }
        private void RedrawPartName(MusicalEditorViewModel? vm) {
            // Repositions existing labels from their stored ticks after a zoom or scroll change,
            // without rebuilding the text. Here the width has no trim, and the height is set to 0.
            if (vm?.PianorollViewer != null) {
                foreach (object child in xPartNameCanvas.Children) {
                    if (child is UIPartName partName) {
                        double x = partName.AbsPosTick.Value * vm.WidthPerTick;
                        double width = partName.DurationTick.Value * vm.WidthPerTick;
                        partName.Width = width;
                        partName.Height = 0;
                        Canvas.SetLeft(partName, x);
                        Canvas.SetTop(partName, vm.PianorollViewer.VerticalOffset);
                    }
                }
            }
        }
    }
}
