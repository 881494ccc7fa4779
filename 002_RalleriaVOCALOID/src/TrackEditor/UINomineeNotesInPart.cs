/*
 * Fills one rectangle per note of a part. Each note is placed horizontally by the part's start
 * tick plus the note's relative tick, and vertically by its note number among MainViewModel's key
 * rows, offset down by Y.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor
{
    public class UINomineeNotesInPart : UIControl
    {
        private Rect tmpRect;

        public IEnumerable<WIVSMNote> NotesInPart { get; set; }

        public VSMAbsTick AbsPosTick { get; set; }

        public double Y { get; set; }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            if (drawingContext == null || NotesInPart == null || !NotesInPart.Any())
                return;

            foreach (WIVSMNote note in NotesInPart)
            {
                int noteNumber = note.NoteNumber;
                double heightPerNote = ViewHeight / MainViewModel.MaxKeyCount;

                tmpRect.X = (AbsPosTick.Value + note.RelPosTick.Value) * WidthPerTick;
                // Rows count up from the bottom: with ViewHeight 256 and 128 keys each row is 2
                // high, so a note at MinKeyNumber has its top at Y + 254.
                tmpRect.Y = Y + (ViewHeight - (noteNumber - MainViewModel.MinKeyNumber + 1) * heightPerNote);
                tmpRect.Width = note.DurationTick.Value * WidthPerTick;
                tmpRect.Height = heightPerNote;

                if (tmpRect.Height < 1)
                    tmpRect.Height = 1;

                drawingContext.DrawRectangle(Background, null, tmpRect);
            }
        }
    }
}
