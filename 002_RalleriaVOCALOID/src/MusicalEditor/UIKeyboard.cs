/*
 * Paints a piano keyboard from the WhiteKeys and BlackKeys lists its owner fills, drawing white
 * keys first and black keys on top. Each key's brush is the pressed brush if its note is
 * PressedNoteNumber, otherwise the highlighted brush if it matches HighlightNoteNumber, otherwise
 * the normal brush. The brushes and note numbers are plain properties, so changing them does not
 * redraw; callers invalidate the visual themselves.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace Ralleria.VOCALOID.MusicalEditor
{
	public class UIKeyboard : Control
	{
		public ScrollViewer SV { get; set; }
		public Brush BrushWhiteKey { get; set; }

		private Brush brushKeyFrame;
		/// <summary>
		/// Setting this brush also rebuilds the frozen 1-unit pen that outlines every key.
		/// </summary>
		public Brush BrushKeyFrame
		{
			get => brushKeyFrame;
			set
			{
				brushKeyFrame = value;
				penKeyFrame = new Pen(brushKeyFrame, 1.0).SafeFreeze();
			}
		}
		public Brush BrushBlackKey { get; set; }
		public Brush BrushPressedWhiteKey { get; set; }
		public Brush BrushPressedBlackKey { get; set; }
		public Brush BrushHighlightedWhiteKey { get; set; }
		public Brush BrushHighlightedBlackKey { get; set; }
		public List<WhiteKey> WhiteKeys { get; private set; } = new List<WhiteKey>();
		public List<BlackKey> BlackKeys { get; private set; } = new List<BlackKey>();
		public int? HighlightNoteNumber { get; set; }
		public int? PressedNoteNumber { get; set; }

		private Pen penKeyFrame;
		private Rect tmpRect;
		private Point tmpPoint;

		protected override void OnRender(DrawingContext drawingContext)
		{
			base.OnRender(drawingContext);

			// Nothing is drawn unless SV is set and both lists hold at least one entry.
			if (drawingContext == null || SV == null || WhiteKeys.Count == 0 || BlackKeys.Count == 0)
				return;

			// White
			for (int i = 0; i < WhiteKeys.Count; ++i)
			{
				WhiteKey whiteKey = WhiteKeys[i];
				if (whiteKey == null)
					continue;

				tmpRect.X = 0;
				tmpRect.Y = whiteKey.Y;
				tmpRect.Width = whiteKey.Width;
				tmpRect.Height = whiteKey.Height;
				// Zero-height entries, the black-key slots in the white list, are skipped.
				if (tmpRect.Height == 0d)
					continue;
				Brush brushWhiteKey = BrushWhiteKey;
				// Pressed wins over highlighted when both name the same note.
				if (whiteKey.NoteNumber == PressedNoteNumber)
				{
					brushWhiteKey = BrushPressedWhiteKey;
				}
				else if (whiteKey.NoteNumber == HighlightNoteNumber)
				{
					brushWhiteKey = BrushHighlightedWhiteKey;
				}

				PathGeometry whiteKeyGeometry = whiteKey.GetWhiteKeyPathGeometry(tmpRect);
				drawingContext.DrawGeometry(brushWhiteKey, penKeyFrame, whiteKeyGeometry);
				if (whiteKey.NoteNumberFormattedText != null)
				{
					// The label is right-aligned 8 units in from the key's right edge and centred
					// vertically on the key.
					tmpPoint.X = tmpRect.X + tmpRect.Width - whiteKey.NoteNumberFormattedText.Width - 8;
					tmpPoint.Y = tmpRect.Y + tmpRect.Height / 2 - whiteKey.NoteNumberFormattedText.Height / 2;
					drawingContext.DrawText(whiteKey.NoteNumberFormattedText, tmpPoint);
				}
			}

			// Black
			for (int i = 0; i < BlackKeys.Count; ++i)
			{
				BlackKey blackKey = BlackKeys[i];
				if (blackKey == null)
					continue;

				Brush brushBlackKey = BrushBlackKey;
				if (blackKey.NoteNumber == PressedNoteNumber)
				{
					brushBlackKey = BrushPressedBlackKey;
				}
				else if (blackKey.NoteNumber == HighlightNoteNumber)
				{
					brushBlackKey = BrushHighlightedBlackKey;
				}
				tmpRect.X = 0;
				tmpRect.Y = blackKey.Y;
				tmpRect.Width = blackKey.Width;
				tmpRect.Height = blackKey.Height;

				// A plain rectangle with the same outline pen; it is drawn after all white keys so
				// it covers them.
				drawingContext.DrawRectangle(brushBlackKey, penKeyFrame, tmpRect);
			}
		}
	}
}
