/*
 * Base for keyboard keys: it holds a note number and a top Y, and hit-tests a point against the
 * key's rectangle, which always starts at X = 0.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Ralleria.VOCALOID.MusicalEditor
{
	public class KeyBase : Control
	{
		#region Property
		public int NoteNumber { get; set; } = 0;
		public double Y { get; set; } = 0;
		#endregion

		#region Private Field
		private Rect tmpRect;
		#endregion

		#region Public Method
		public bool IsHit(MusicalEditorViewModel vm, Point pt)
		{
			// A null view model makes every point a miss; the view model is not otherwise read.
			if (vm == null)
				return false;

			tmpRect.X = 0;
			tmpRect.Y = Y;
			tmpRect.Width = Width;
			tmpRect.Height = Height;

			return tmpRect.Contains(pt);
		}
		#endregion
	}
}
