/*
 * Declares the piano roll's dependency properties, a note drawing helper, and the small types that
 * the rest of the PianorollView partial class passes around. The zoom properties share their
 * identifiers with the editor view model and push each new value into the view's scaleTransform.
 * Each of the four offset and viewport properties rebuilds ContextMenuPlacementRectangle from the
 * changed value plus the other three current values. RedrawNote turns a note's ticks and key
 * number into canvas coordinates, brushes and pens, and IsHighlighted decides which notes count as
 * highlighted. The search-result structs, drag arguments, parameter classes and enums carry hit
 * results and edit state. BrushBox and PenBox pair a normal look with a brightened Holding
 * variant.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Diagnostics.CodeAnalysis;
using System.Transactions;
using System.Windows.Media.Effects;
using System.Collections.Immutable;

using Ralleria.VOCALOID.VSM;


namespace Ralleria.VOCALOID.MusicalEditor
{
    /// <summary>
    /// PianorollView.xaml の相互作用ロジック
    /// </summary>
    public partial class PianorollView : ViewBase
    {
        /// <summary>
        /// AddOwner reuses the view model's property with a default of 1.0, meaning no scaling.
        /// Each change writes the factor straight into scaleTransform.ScaleX, so a zoom of 2.0
        /// draws the content twice as wide.
        /// </summary>
        public static readonly DependencyProperty ViewCanvasHorizontalZoomProperty =
            MusicalEditorViewModel.ViewCanvasHorizontalZoomProperty.AddOwner(
                typeof(PianorollView),
                new PropertyMetadata(
                    1.0,
                    new PropertyChangedCallback((d, e) =>
                    {
                        if (d is PianorollView pr)
                        {
                            pr.scaleTransform.ScaleX = (double)e!.NewValue!;
                        }
                    })));

        /// <summary>
        /// Works like the horizontal zoom, but drives scaleTransform.ScaleY.
        /// </summary>
        public static readonly DependencyProperty ViewCanvasVerticalZoomProperty =
            MusicalEditorViewModel.ViewCanvasVerticalZoomProperty.AddOwner(
                typeof(PianorollView),
                new PropertyMetadata(
                    1.0,
                    new PropertyChangedCallback((d, e) =>
                    {
                        if (d is PianorollView pr)
                        {
                            pr.scaleTransform.ScaleY = (double)e!.NewValue!;
                        }
                    })));

        /// <summary>
        /// Each of the four offset and viewport callbacks builds a new Rect from the changed value
        /// and the current values of the other three. For example, HorizontalOffset 120 with
        /// VerticalOffset 40 and an 800 by 600 viewport gives Rect(120, 40, 800, 600). All four
        /// default to 0, so the rectangle has no size until the viewport is set.
        /// </summary>
        public static readonly DependencyProperty HorizontalOffsetProperty =
            DependencyProperty.Register(
                "HorizontalOffset",
                typeof(double),
                typeof(PianorollView),
                new PropertyMetadata(0.0,
                    new PropertyChangedCallback((d, e) =>
                    {
                        if (d is PianorollView pr)
                        {
                            pr.ContextMenuPlacementRectangle = new Rect((double)e!.NewValue, pr.VerticalOffset, pr.ViewportWidth, pr.ViewportHeight);
                        }
                    })));

        public static readonly DependencyProperty VerticalOffsetProperty =
            DependencyProperty.Register(
                "VerticalOffset",
                typeof(double),
                typeof(PianorollView),
                new PropertyMetadata(0.0,
                    new PropertyChangedCallback((d, e) =>
                    {
                        if (d is PianorollView pr)
                        {
                            pr.ContextMenuPlacementRectangle = new Rect(pr.HorizontalOffset, (double)e!.NewValue, pr.ViewportWidth, pr.ViewportHeight);
                        }
                    })));

        public static readonly DependencyProperty ViewportWidthProperty =
            DependencyProperty.Register(
                "ViewportWidth",
                typeof(double),
                typeof(PianorollView),
                new PropertyMetadata(0.0,
                    new PropertyChangedCallback((d, e) =>
                    {
                        if (d is PianorollView pr)
                        {
                            pr.ContextMenuPlacementRectangle = new Rect(pr.HorizontalOffset, pr.VerticalOffset, (double)e!.NewValue, pr.ViewportHeight);
                        }
                    })));

        public static readonly DependencyProperty ViewportHeightProperty =
            DependencyProperty.Register(
                "ViewportHeight",
                typeof(double),
                typeof(PianorollView),
                new PropertyMetadata(0.0,
                    new PropertyChangedCallback((d, e) =>
                    {
                        if (d is PianorollView pr)
                        {
                            pr.ContextMenuPlacementRectangle = new Rect(pr.HorizontalOffset, pr.VerticalOffset, pr.ViewportWidth, (double)e!.NewValue);
                        }
                    })));

        /// <summary>
        /// Registered without metadata, so it starts at the default Rect and has no callback of its
        /// own; the four callbacks above write it.
        /// </summary>
        public static readonly DependencyProperty ContextMenuPlacementRectangleProperty =
            DependencyProperty.Register(
                    "ContextMenuPlacementRectangle",
                    typeof(Rect),
                    typeof(PianorollView));

        /// <summary>
        /// Starts in Arrow mode; each change is forwarded, with its event args, to
        /// EditModePropertyChanged on the instance.
        /// </summary>
        public static readonly DependencyProperty EditModeProperty =
            DependencyProperty.Register(
                    nameof(EditMode),
                    typeof(EditModeME),
                    typeof(PianorollView),
                    new PropertyMetadata(
                        EditModeME.Arrow,
                        new PropertyChangedCallback((d, e) => (d as PianorollView)?.EditModePropertyChanged(e))));

        /// <summary>
        /// Shares the main view model's song position, with a default of -1 ticks. Any change calls
        /// SongPositionPropertyChanged, which is passed no event args.
        /// </summary>
        public static readonly DependencyProperty SongPositionProperty =
            MainViewModel.SongPositionProperty.AddOwner(
                typeof(PianorollView),
                new PropertyMetadata(
                (VSMAbsTick)(-1L),
                new PropertyChangedCallback((d, e) => (d as PianorollView)?.SongPositionPropertyChanged())));

        /// <summary>
        /// Lays out and styles one note from the view model's scale. x is the relative start tick
        /// times WidthPerTick. y is the key's distance below MaxKeyNumber times OneKeyHeight, so
        /// higher keys sit nearer the top. A UINote without a model note is left untouched.
        /// </summary>
        private void RedrawNote(UINote uiNote, ref PreloadData a)
        {
            MusicalEditorViewModel vm = a.vm;

            if (uiNote.Note == null) return;

            double width = uiNote.DurationTick.Value * vm.WidthPerTick;
            // The margin leaves a gap after each note: 1 px, or a tenth of the width for notes
            // narrower than 10 px. For example, 480 ticks at 0.1 per tick gives width 48 and a
            // drawn width of 47, while 30 ticks gives width 3, margin 0.3 and a drawn width of
            // 2.7.
            double widthMargin = Math.Min(width / 10, 1.0);
            double posX = uiNote.RelPosTick.Value * vm.WidthPerTick;
            double posY = (MainViewModel.MaxKeyNumber - uiNote.Number) * vm.OneKeyHeight;

            uiNote.Width = width - widthMargin;
            uiNote.Height = vm.OneKeyHeight;
            Canvas.SetLeft(uiNote, posX);
            Canvas.SetTop(uiNote, posY);
            Canvas.SetRight(uiNote, posX + width);

            // Selection picks the brushes: selected notes get the selected stroke and background
            // fill, others the unselected stroke and fill.
            uiNote.Foreground = uiNote.Note.IsSelected ? uiNote.Note.GetSelectedStrokeBrush() : uiNote.Note.GetUnselectedStrokeBrush();
            uiNote.Background = uiNote.Note.IsSelected ? uiNote.Note.GetBackgroundFillBrush() : uiNote.Note.GetUnselectedFillBrush();
            // New pens are built on each redraw and passed through SafeFreeze. The frame is 1 px
            // wide and uses brushNoteSelectedFrame when the note is selected.
            uiNote.FramePen =
                new Pen(uiNote.Note.IsSelected ? brushNoteSelectedFrame! : uiNote.Note.GetUnselectedStrokeBrush(), 1.0)
                .SafeFreeze();
            // WPF measures DashStyle dashes in multiples of pen thickness, so 7-unit dashes and
            // gaps on this 0.5 px pen are each 3.5 px long.
            uiNote.BrokenPen = new Pen(uiNote.Note.GetSelectedFillBrush(), 0.5)
            {
                DashStyle = new DashStyle(new double[] { 7.0, 7.0 }, 0.0)
            }.SafeFreeze();
            // Every note gets the same penBrokenSelectedNoteFrame instance instead of a pen built
            // per note.
            uiNote.BrokenSelectedPen = penBrokenSelectedNoteFrame;
            // Marks the note for re-rendering so the new size, brushes and pens show.
            uiNote.InvalidateVisual();
        }

        /// <summary>
        /// With no highlighted note, every note counts as highlighted. During a handle drag, every
        /// selected note counts. Otherwise only the note equal to the highlighted one counts.
        /// </summary>
        private static bool IsHighlighted(WIVSMNote note, ref QueryData a)
        {
            WIVSMNote? highlighted = a.vm.HighlightedNote;

            if (highlighted == null)
            {
                return true;
            }

            return a.isHandleDragging ? note.IsSelected : note.Equals(highlighted);
        }

        /// <summary>
        /// Result for a note hit: the note, the kind of object hit, and whether the hit was on the
        /// note's left or right edge.
        /// </summary>
        public struct ObjectSearchResults
        {
            public WIVSMNote Note { get; set; }
            public HitObjectTypeEnum HitObjectType { get; set; }
            public bool IsEdgeLeft { get; set; }
            public bool IsEdgeRight { get; set; }

            public ObjectSearchResults(WIVSMNote note, HitObjectTypeEnum type, bool isEdgeLeft, bool isEdgeRight)
            {
                this.Note = note;
                this.HitObjectType = type;
                this.IsEdgeLeft = isEdgeLeft;
                this.IsEdgeRight = isEdgeRight;
            }
        }

        /// <summary>
        /// The emotion-mode result refers to a UI note that may be null. It also carries left and
        /// right positions and whether resizing is allowed.
        /// </summary>
        public struct EmotionModeSearchResults
        {
            public UINoteBase? TargetNote { get; set; }
            public HitObjectTypeEnum HitObjectType { get; set; }
            public double LeftPos { get; set; }
            public double RightPos { get; set; }
            public bool CanResize { get; set; }

            public EmotionModeSearchResults(UINoteBase? uiEmotionNote, HitObjectTypeEnum type, double leftPos, double rightPos, bool canResize)
            {
                this.TargetNote = uiEmotionNote;
                this.HitObjectType = type;
                this.LeftPos = leftPos;
                this.RightPos = rightPos;
                this.CanResize = canResize;
            }
        }

        /// <summary>
        /// Same as ObjectSearchResults, plus which pitch handle was hit.
        /// </summary>
        public struct PitchModeSearchResults
        {
            public WIVSMNote Note { get; set; }
            public HitObjectTypeEnum HitObjectType { get; set; }
            public PitchHandleType HitPitchHandleType { get; set; }
            public bool IsEdgeLeft { get; set; }
            public bool IsEdgeRight { get; set; }

            public PitchModeSearchResults(WIVSMNote note, HitObjectTypeEnum hitObjectType, PitchHandleType pitchHandleType, bool isEdgeLeft, bool isEdgeRight)
            {
                this.Note = note;
                this.HitObjectType = hitObjectType;
                this.HitPitchHandleType = pitchHandleType;
                this.IsEdgeLeft = isEdgeLeft;
                this.IsEdgeRight = isEdgeRight;
            }
        }
        /// <summary>
        /// Same as ObjectSearchResults, plus which vibrato handle was hit.
        /// </summary>
        public struct VibratoModeSearchResults
        {
            public WIVSMNote Note { get; set; }
            public HitObjectTypeEnum HitObjectType { get; set; }
            public VibratoHandleType HitVibratoHandleType { get; set; }
            public bool IsEdgeLeft { get; set; }
            public bool IsEdgeRight { get; set; }

            public VibratoModeSearchResults(WIVSMNote note, HitObjectTypeEnum hitObjectType, VibratoHandleType vibratoHandleType, bool isEdgeLeft, bool isEdgeRight)
            {
                this.Note = note;
                this.HitObjectType = hitObjectType;
                this.HitVibratoHandleType = vibratoHandleType;
                this.IsEdgeLeft = isEdgeLeft;
                this.IsEdgeRight = isEdgeRight;
            }
        }
        /// <summary>
        /// Same as ObjectSearchResults, plus which amplitude handle was hit.
        /// </summary>
        public struct AmplitudeModeSearchResults
        {
            public WIVSMNote Note { get; set; }
            public HitObjectTypeEnum HitObjectType { get; set; }
            public AmplitudeHandleType HitAmplitudeHandleType { get; set; }
            public bool IsEdgeLeft { get; set; }
            public bool IsEdgeRight { get; set; }

            public AmplitudeModeSearchResults(WIVSMNote note, HitObjectTypeEnum hitObjectType, AmplitudeHandleType amplitudeHandleType, bool isEdgeLeft, bool isEdgeRight)
            {
                this.Note = note;
                this.HitObjectType = hitObjectType;
                this.HitAmplitudeHandleType = amplitudeHandleType;
                this.IsEdgeLeft = isEdgeLeft;
                this.IsEdgeRight = isEdgeRight;
            }
        }
        /// <summary>
        /// None is the first member of HitObjectTypeEnum, so both default and this constructor give
        /// None, no note and index 0. The explicit constructor is what lets the field initializers
        /// run under new().
        /// </summary>
        public struct PhonemeTimingModeSearchResult
        {
            public HitObjectTypeEnum HitObjectType { get; set; } = HitObjectTypeEnum.None;
            public WIVSMNote? Note { get; set; }
            public int PhonemePositionIndex { get; set; } = 0;

            public PhonemeTimingModeSearchResult()
            {
            }
        }

        /// <summary>
        /// Groups the values an emotion drag carries: start position and Y, whether to auto-scroll,
        /// the X and Y limits, the pad type, and logical coordinates.
        /// </summary>
        public struct EmotionDragArgs
        {
            public double StartPos { get; set; }
            public double StartY { get; set; }
            public bool AutoScroll { get; set; }
            public double MinX { get; set; }
            public double MaxX { get; set; }
            public double MinY { get; set; }
            public double MaxY { get; set; }
            public EmotionPadTypeEnum PadType { get; set; }

            public double LogicalX { get; set; }
            public double LogicalY { get; set; }

            public EmotionDragArgs(double startPos, double startY, bool autoScroll, double minX, double maxX, double minY, double maxY, EmotionPadTypeEnum padType, double logicalX, double logicalY)
            {
                this.StartPos = startPos;
                this.StartY = startY;
                this.AutoScroll = autoScroll;
                this.MinX = minX;
                this.MaxX = maxX;
                this.MinY = minY;
                this.MaxY = maxY;
                this.PadType = padType;
                this.LogicalX = logicalX;
                this.LogicalY = logicalY;
            }
        }

        /// <summary>
        /// Resolves a SolidColorBrush resource through obj and derives a brightened copy from it.
        /// If obj is null or the resource is not a SolidColorBrush, both brushes stay null.
        /// </summary>
        public class BrushBox
        {
            public SolidColorBrush? Normal { get; private set; }
            public SolidColorBrush? Holding { get; private set; }

            public BrushBox(FrameworkElement? obj, object? resourceKey)
            {
                if (obj != null)
                {
                    // FindResource throws when the key cannot be found, and the as cast turns a
                    // resource of any other type into null.
                    this.Normal = obj.FindResource(resourceKey) as SolidColorBrush;
                    this.Normal?.SafeFreeze();

                    // Cloning a frozen brush gives a modifiable copy, which is why Holding's Color
                    // can still be changed below.
                    this.Holding = this.Normal?.Clone();
                }

                if (this.Normal is not null && this.Holding is not null)
                {
                    // Holding takes Normal's colour brightened by HoldingPitchBrighteningAddValue.
                    // The colour has to be set before SafeFreeze, because a frozen brush rejects
                    // changes.
                    this.Holding!.Color = this.Normal!.Color.GetBrightening(HoldingPitchBrighteningAddValue);
                    this.Holding!.SafeFreeze();
                }
            }
        }

        /// <summary>
        /// Builds two pens of equal thickness from a BrushBox's two brushes, both with round joins
        /// and caps. A null BrushBox leaves both pens null.
        /// </summary>
        public struct PenBox
        {
            public Pen? Normal { get; private set; }
            public Pen? Holding { get; private set; }

            public PenBox(BrushBox? brushBox, double thickness)
            {
                if (brushBox != null)
                {
                    this.Normal = new Pen(
                        brushBox.Normal!,
                        thickness)
                    {
                        LineJoin = PenLineJoin.Round,
                        StartLineCap = PenLineCap.Round,
                        EndLineCap = PenLineCap.Round
                    }.SafeFreeze();
                    this.Holding = new Pen(
                        brushBox.Holding!,
                        thickness)
                    {
                        LineJoin = PenLineJoin.Round,
                        StartLineCap = PenLineCap.Round,
                        EndLineCap = PenLineCap.Round
                    }.SafeFreeze();
                }
            }
        }

        /// <summary>
        /// Holds the current pointer point, the starting tick and the minimum duration for
        /// inserting a note.
        /// </summary>
        private class InsertNoteParameter
        {
            public Point CurrentPoint { get; set; } = new Point(0, 0);

            public VSMAbsTick StartPosTick { get; set; }

            public VSMRelTick MinDurationTick { get; set; }
        }

        /// <summary>
        /// Holds which side is being resized (false means the right edge), the current pointer
        /// point and the target note.
        /// </summary>
        private class ResizeNoteParameter
        {
            public bool IsLeft { get; set; } = false;

            public Point CurrentPoint { get; set; } = new Point(0, 0);

            public WIVSMNote? TargetNote { get; set; } = null;
        }

        /// <summary>
        /// None is the first member, so a default value means nothing was hit.
        /// </summary>
        public enum HitObjectTypeEnum
        {
            None, // ヒットしていない
            Note, // ヒットしたのはノート
            PitchControl, // ヒットしたのはピッチベンドの制御点
            Velocity, // ヒットしたのはベロシティ
            HmmWeightDuration, // ヒットしたのはエモーションモード
            AttackHmmWeight,
            AttackDvqmSpeed,
            AttackDvqmTopFactor,
            ReleaseHmmWeight,
            ReleaseDvqmSpeed,
            ReleaseDvqmTopFactor,
            VibratoLength, // ヒットしたのはビブラートビブラートの長さを表す線
            Vibrato, // ヒットしたのはビブラートの制御点
            Handle, // ヒットしたのはハンドル
            PhonemeTiming, // ヒットしたのは音素タイミング
        }

        public enum VibratoHandleDrawState
        {
            AllShown, // 全て表示
            ShowDurationAndRightSideHandle, // 全体と右側のみ表示
            AllHidden // 全て非表示
        }

        public enum AmplitudeHandleDrawState
        {
            AllShown, // 全て表示
            ShowWhole, // 全体のみ表示
            AllHidden // 全て非表示
        }

        public enum PitchHandleDrawState
        {
            AllShown, // 全て表示
            OverlappedH, // 重複していたら「H」表示
            AllHidden // 全て非表示
        }

        public enum EmotionPadTypeEnum
        {
            None,
            Two,
            All,
        }

        /// <summary>
        /// Auto layout lets the runtime order the fields. This struct bundles the view model and
        /// the drag flag that IsHighlighted reads.
        /// </summary>
        [StructLayout(LayoutKind.Auto)]
        private struct QueryData
        {
            public MusicalEditorViewModel vm;
            public bool isHandleDragging;
        }

        /// <summary>
        /// Bundles the view model and the view; RedrawNote reads only vm from it.
        /// </summary>
        [StructLayout(LayoutKind.Auto)]
        private struct PreloadData
        {
            public MusicalEditorViewModel vm;
            public PianorollView pianorollView;
        }
    }
}
