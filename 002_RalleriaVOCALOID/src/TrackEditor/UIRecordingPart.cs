/*
 * Draws a band over RecPart's tick span at the full control height, then one rectangle for each
 * entry of RecNoteList, placed by its tick and note number among MainViewModel's key rows.
 * Positions and lengths both go through the view model's tick-to-view conversion. Nothing is drawn
 * without a view model, a part or a positive duration.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor
{
    public class UIRecordingPart : Control
    {
        private Rect tmpRect;

        public TrackEditorViewModel VM { get; set; }

        public WIVSMTrack Track { get; set; }

        public RecPart RecPart { get; set; }

        public List<RecNote> RecNoteList { get; set; } = new List<RecNote>();

        public Brush NoteBrush { get; set; }

        public double UIMidiPartHeight { get; set; }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            if (drawingContext == null || VM == null || RecPart == null || RecPart.DurationTick <= 0)
                return;

            tmpRect.X = VM.CalcTickToViewPosition(RecPart.AbsBeginTick);
            tmpRect.Y = 0;
            // The duration is cast to an absolute tick so that the same conversion that places a
            // tick also gives the band's width.
            tmpRect.Width = VM.CalcTickToViewPosition((VSMAbsTick)RecPart.DurationTick.Value);
            tmpRect.Height = ActualHeight;

            drawingContext.DrawRectangle(Background, null, tmpRect);

            double heightPerNote = UIMidiPartHeight / MainViewModel.MaxKeyCount;
            for (int noteIndex = 0; noteIndex < RecNoteList.Count; noteIndex++)
            {
                RecNote recNote = RecNoteList[noteIndex];
                if (recNote == null)
                    continue;

                tmpRect.X = VM.CalcTickToViewPosition(recNote.AbsBeginTick);
                // Higher note numbers sit higher: the row offset from the lowest key plus the
                // note's own row is subtracted from the bottom edge to give the top edge.
                tmpRect.Y = UIMidiPartHeight - (recNote.NoteNumber - MainViewModel.MinKeyNumber + 1) * heightPerNote;
                tmpRect.Width = VM.CalcTickToViewPosition((VSMAbsTick)recNote.DurationTick.Value);
                tmpRect.Height = heightPerNote;

                if (tmpRect.Height < 1)
                    tmpRect.Height = 1;

                drawingContext.DrawRectangle(NoteBrush, null, tmpRect);
            }
        }

        /// <summary>
        /// Copies the given notes into the existing list instance, so any holder of RecNoteList
        /// sees the new contents. Null leaves the list as it is, and passing RecNoteList itself
        /// empties it, because the list is cleared before the copy.
        /// </summary>
        public void SetNoteList(List<RecNote> recNotes)
        {
            if (recNotes == null)
                return;

            RecNoteList.Clear();
            foreach (RecNote note in recNotes)
                RecNoteList.Add(note);
        }
    }
}
