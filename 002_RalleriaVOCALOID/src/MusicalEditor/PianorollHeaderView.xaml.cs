/*
 * Builds and drives the piano-roll header keyboard. It turns the view model's OneKeyHeight into
 * WhiteKey and BlackKey lists and hands them to xKeyboard, which draws them. On load it resolves
 * frozen brushes, attaches PianorollHeaderViewBehavior for mouse input and subscribes to
 * UpdateViewEvent, which rebuilds the keys when the active track changes, the editor is shown or
 * the vertical zoom changes. Between rebuilds, ViewCanvasVerticalZoom stretches the existing
 * canvas through a shared ScaleTransform, which is reset to 1 after a zoom rebuild. The public
 * mouse methods map a point to a key through FindKey to highlight it, press it, select its notes
 * with Ctrl, or play a guide sound.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using Microsoft.Xaml.Behaviors;

namespace Ralleria.VOCALOID.MusicalEditor
{
	public partial class PianorollHeaderView : UserControl
	{
		#region Dependency Property
		/// <summary>
		/// Defaults to 1.0. Each change writes straight to scaleTransform.ScaleY, so the canvas
		/// stretches visually without rebuilding any keys.
		/// </summary>
		public static readonly DependencyProperty ViewCanvasVerticalZoomProperty =
			DependencyProperty.Register(
			nameof(ViewCanvasVerticalZoom),
			typeof(double),
			typeof(PianorollHeaderView),
			new PropertyMetadata(1.0, (d, e) => {
				if (d is PianorollHeaderView view)
				{
					view.scaleTransform.ScaleY = (double)e.NewValue;
				}
			})
		);
		#endregion

		#region Property
		public double ViewCanvasVerticalZoom
		{
			get => (double)GetValue(ViewCanvasVerticalZoomProperty);
			set => SetValue(ViewCanvasVerticalZoomProperty, value);
		}
		#endregion

		#region Private Field
		/// <summary>
		/// Shared by the zoom property callback and UpdateView, and set as xKeyboardCanvas's
		/// RenderTransform in the constructor.
		/// </summary>
		private readonly ScaleTransform scaleTransform = new ScaleTransform(1, 1);
		/// <summary>
		/// The bottom edge from which DrawKeyboardCanvas stacks keys upward. It is refreshed from
		/// Height on a size change or a vertical zoom.
		/// </summary>
		private double drawHeight;
		private Brush foregroundBrush;
		private Brush BrushKeyNumber;
		#endregion

		#region Constructor
		public PianorollHeaderView()
		{
			InitializeComponent();
			xKeyboardCanvas.RenderTransform = scaleTransform;
			drawHeight = ActualHeight;
			FontSize = 11.0;
			Loaded += OnLoaded;
		}
		#endregion

		#region EventHandler
		/// <summary>
		/// Runs once, because it unsubscribes itself at the end. A later reload therefore adds no
		/// second behavior and no second UpdateViewEvent handler.
		/// </summary>
		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			Interaction.GetBehaviors(this).Add(new PianorollHeaderViewBehavior());
			foregroundBrush = this.GetFreezedBrush("BrushFF767171");

			xKeyboard.BrushWhiteKey          = this.GetFreezedBrush("Brush_PianorollHeader_WhiteKey");
			xKeyboard.BrushKeyFrame          = this.GetFreezedBrush("Brush_PianorollHeader_KeyFrame");
			xKeyboard.BrushBlackKey          = this.GetFreezedBrush("Brush_PianorollHeader_BlackKey");
			xKeyboard.BrushHighlightedWhiteKey = this.GetFreezedBrush("Brush_PianorollHeader_HighlightedWhiteKey");
			xKeyboard.BrushHighlightedBlackKey = this.GetFreezedBrush("Brush_PianorollHeader_HighlightedBlackKey");
			xKeyboard.BrushPressedWhiteKey   = this.GetFreezedBrush("Brush_PianorollHeader_PressedWhiteKey");
			xKeyboard.BrushPressedBlackKey   = this.GetFreezedBrush("Brush_PianorollHeader_PressedBlackKey");
			BrushKeyNumber                   = this.GetFreezedBrush("Brush_PianorollHeader_KeyNumber");

			// The view is hooked only if DataContext is already the view model at load time.
			if (DataContext is MusicalEditorViewModel vm)
			{
				vm.UpdateViewEvent += UpdateView;
			}
			Loaded -= OnLoaded;
		}

		/// <summary>
		/// Resizes the keyboard and records the new drawing base, but does not redraw; the keys are
		/// rebuilt on the next matching UpdateView.
		/// </summary>
		private void OnSizeChanged(object sender, SizeChangedEventArgs e)
		{
			xKeyboard.Width = Width;
			xKeyboard.Height = Height;
			drawHeight = Height;
		}

		/// <summary>
		/// The switch matches exact values, so a flag combination that includes one of these cases
		/// without equal to it redraws nothing.
		/// </summary>
		private void UpdateView(object sender, UpdateViewTypeFlag typeFlags, Ralleria.VOCALOID.VSM.UpdateObserverNotifyEventArgs observer = null, object addition = null)
		{
			if ((typeFlags == 0) || !(DataContext is MusicalEditorViewModel vm))
				return;

			switch (typeFlags)
			{
				case UpdateViewTypeFlag.ActiveTrackChanged:
					DrawKeyboardCanvas(vm);
					break;
				case UpdateViewTypeFlag.ShowMusicalEditor:
					DrawKeyboardCanvas(vm);
					break;
				// Rebuilds at the new key height, then drops any interim ScaleY stretch so the
				// fresh keys are not scaled a second time.
				case UpdateViewTypeFlag.VerticalZoomed:
					xKeyboard.Width = Width;
					xKeyboard.Height = Height;
					drawHeight = Height;
					DrawKeyboardCanvas(vm);
					if (scaleTransform.ScaleY != 1.0)
						scaleTransform.ScaleY = 1.0;
					break;
			}
		}

		/// <summary>
		/// Two passes run upward from drawHeight. White keys get uneven heights so they fill an
		/// octave, while black keys step one OneKeyHeight per semitone over them. Both lists are
		/// cleared first, so each call fully replaces the keyboard.
		/// </summary>
		private void DrawKeyboardCanvas(MusicalEditorViewModel vm)
		{
			if (vm == null)
				return;

			xKeyboard.WhiteKeys.Clear();
			xKeyboard.BlackKeys.Clear();
			int indexKey = 0;
			// blackKeyWidth is the full width that white-key entries receive; whiteKeyWidth, half
			// of that, is what black keys receive.
			double blackKeyWidth = ActualWidth - 2;
			double whiteKeyWidth = blackKeyWidth / 2;
			double nextBottom = drawHeight;
			// Stops after 128 indices, once the previous key's top goes above 0, or at once if
			// OneKeyHeight is not positive.
			while (0.0 <= nextBottom && indexKey < 128 && 0 < vm.OneKeyHeight)
			{
				double h;
				if (MusicalEditorViewModel.IsWhiteKey(indexKey))
				{
					// With OneKeyHeight 12, the keys from C to E are 20 tall (3 × 20 = 60 = 5
					// semitones) and F to B are 21 tall (4 × 21 = 84 = 7 semitones), so an octave
					// is exactly 144.
					h = (indexKey + MainViewModel.MinKeyNumber) % 12 < 5 ? vm.OneKeyHeight * (5.0 / 3.0) : vm.OneKeyHeight * 1.75;
				}
				else
				{
					// Black-key slots still add a zero-height WhiteKey entry. It does not move
					// nextBottom, and OnRender skips it.
					h = 0;
				}
				nextBottom -= h;

				WhiteKey whiteKey = new WhiteKey
				{
					Width = MusicalEditorViewModel.IsWhiteKey(indexKey) ? blackKeyWidth : whiteKeyWidth,
					Height = h,
					Y = nextBottom,
					NoteNumber = indexKey + MainViewModel.MinKeyNumber,
					Foreground = foregroundBrush,
					Background = Brushes.Transparent
				};
				// Only notes that are multiples of 12 get a label, with octave n / 12 - 2; for
				// example, 60 gives C3.
				if ((indexKey + MainViewModel.MinKeyNumber) % 12 == 0)
				{
					whiteKey.NoteNumberFormattedText = new FormattedText(
						"C" + ((indexKey + MainViewModel.MinKeyNumber) / 12 - 2),
						System.Globalization.CultureInfo.CurrentCulture,
						FlowDirection.LeftToRight,
						new Typeface(FontFamily, FontStyle, FontWeight, FontStretch),
						FontSize,
						BrushKeyNumber,
						VisualTreeHelper.GetDpi(this).PixelsPerDip);
				}
				xKeyboard.WhiteKeys.Add(whiteKey);
				++indexKey;
			}
			indexKey = 0;
			nextBottom = drawHeight;
			// This pass has no top cutoff and runs indexKey from 0 to MaxKeyNumber, placing each
			// black key one semitone above the previous slot.
			while (indexKey <= MainViewModel.MaxKeyNumber && 0 < vm.OneKeyHeight)
			{
				nextBottom -= vm.OneKeyHeight;
				if (!MusicalEditorViewModel.IsWhiteKey(indexKey))
				{
					BlackKey blackKey = new BlackKey
					{
						Width = whiteKeyWidth,
						Height = vm.OneKeyHeight,
						Y = nextBottom,
						NoteNumber = indexKey + MainViewModel.MinKeyNumber
					};
					xKeyboard.BlackKeys.Add(blackKey);
				}
				++indexKey;
			}
			// This only requests a re-render; UIKeyboard.OnRender paints the lists.
			xKeyboard.InvalidateVisual();
		}

		/// <summary>
		/// Black keys are tested first because they lie over the white keys, and the first hit
		/// wins. Returns null on a miss or when DataContext is not the view model.
		/// </summary>
		private KeyBase FindKey(Point pt)
		{
			if (!(DataContext is MusicalEditorViewModel vm))
				return null;

			for (int i = 0; i < xKeyboard.BlackKeys.Count; ++i)
			{
				BlackKey key = xKeyboard.BlackKeys[i];
				if (key?.IsHit(vm, pt) == true)
					return key;
			}
			for (int i = 0; i < xKeyboard.WhiteKeys.Count; ++i)
			{
				WhiteKey key = xKeyboard.WhiteKeys[i];
				if (key?.IsHit(vm, pt) == true)
					return key;
			}
			return null;
		}

		public void KeyboardHighlight(Point pt)
		{
			KeyBase key = FindKey(pt);
			// A miss sets null, which removes the highlight.
			xKeyboard.HighlightNoteNumber = key?.NoteNumber;
			xKeyboard.InvalidateVisual();
		}

		public void KeyboardHighlight(int noteNumber)
		{
			xKeyboard.HighlightNoteNumber = noteNumber;
			xKeyboard.InvalidateVisual();
		}

		public void ClearKeyboardHighlight()
		{
			xKeyboard.HighlightNoteNumber = null;
			xKeyboard.InvalidateVisual();
		}

		/// <summary>
		/// A press outside every key changes nothing. A press on a key marks it, and with left Ctrl
		/// held it also selects that key's notes in the active part.
		/// </summary>
		public void KeyboardPressed(Point pt)
		{
			KeyBase key = FindKey(pt);
			if (key == null)
				return;

			xKeyboard.PressedNoteNumber = key.NoteNumber;
			xKeyboard.InvalidateVisual();

			if (Keyboard.IsKeyDown(Key.LeftCtrl))
			{
				if (!(DataContext is MusicalEditorViewModel vm) || !(vm.Sequence is Sequence sequence) || vm.ActiveTrack == null || vm.ActivePart == null)
					return;

				// The selection and the NoteSelectionChanged update both happen before the
				// SelectionNotifier is disposed.
				using(new SelectionNotifier(sequence))
				{
					sequence.SelectAllNotesOfKeyInActivePart(key.NoteNumber);
					vm.DoUpdateView(this, UpdateViewTypeFlag.NoteSelectionChanged);
				}
			}
		}

		public void ClearKeyboardPressed()
		{
			xKeyboard.PressedNoteNumber = null;
			xKeyboard.InvalidateVisual();
		}

		public void GuideSound(Point pt)
		{
			// Only a WIVSMMidiPart active part plays a guide sound.
			if (!(DataContext is MusicalEditorViewModel vm) || !(vm.ActivePart is VSM.WIVSMMidiPart midiPart))
				return;

			KeyBase key = FindKey(pt);
			if (key == null)
				return;

			// The lyric out value is not used; only the singer and track number go to playback.
			vm.GetLyrics(midiPart, out string lyric, out string singer, out int trackNo);
			vm.PlaybackGuideSound(midiPart, key.NoteNumber, singer, trackNo);
		}
		#endregion
	}
}
