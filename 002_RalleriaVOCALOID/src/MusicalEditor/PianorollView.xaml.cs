/*
 * Sets up a piano roll view and responds to renderer events, the context menu and mouse hit tests.
 * On load it looks up frozen brushes and pens by resource key, builds mode-specific pen boxes over
 * brush boxes, and adds the song position path to the guide canvas. It then detaches itself from
 * Loaded, applies the current edit mode, subscribes to the view model's renderer and update events
 * when a view model exists, and passes colors to the edit handles. Renderer callbacks redraw the
 * wave, vibrato and pitch bend canvases only for the active part, then refresh the viewport. The
 * search methods turn a canvas point into a hit note, emotion note or pitch handle.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;
using Ralleria.VOCALOID;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.MusicalEditor;

public partial class PianorollView : ViewBase, IComponentConnector
{
	/// <summary>
	/// Builds every brush and pen the view draws with and wires up handles and events. Because it
	/// removes itself from Loaded, it runs only once, so a later Loaded does not rebuild resources
	/// or subscribe to the renderer events a second time.
	/// </summary>
	private void OnLoaded(object sender, RoutedEventArgs e)
	{
		// The path starts with an empty LineGeometry. Its render transform is the shared
		// songPosTranslate instance, so whatever updates that transform moves this marker.
		pathSongPos.Data = new LineGeometry();
		pathSongPos.Style = FindResource("SongPositionStyle") as Style;
		pathSongPos.RenderTransform = songPosTranslate;
		pathSongPos.Name = "SongPos";
		xGuideCanvas.Children.Add(pathSongPos);
		// Each brush is looked up by resource key through GetFreezedBrush. Several keys are
		// reused: the same key serves the note frame, the letter-mode lyric font, the
		// phonetic-mode phoneme font and the emotion note frame.
		brushBackground = this.GetFreezedBrush("Brush_PianorollBackground");
		brushNoteFrame = this.GetFreezedBrush("BrushFFFFFFFF");
		brushNoteFill = this.GetFreezedBrush("Brush33000000");
		brushLyricFontWhenLetterMode = this.GetFreezedBrush("BrushFFFFFFFF");
		brushLyricFontWhenPhoneticSymbolMode = this.GetFreezedBrush("BrushFF919191");
		brushPhonemeFontWhenLetterMode = this.GetFreezedBrush("BrushFF919191");
		brushPhonemeFontWhenPhoneticSymbolMode = this.GetFreezedBrush("BrushFFFFFFFF");
		// Unlike the plain brushes, these BrushBox objects keep the view and a resource key rather
		// than a fixed brush. The PenBoxes built below wrap them, one for each pitch-curve kind,
		// edit mode and normal or inactive state.
		editedPitchCurvePitchPencilOrPitchEraserModeBrushBox = new BrushBox(this, "Brush_PitchBendEdited_PitchPencilOrPitchEraserMode");
		editedPitchCurveOtherModeBrushBox = new BrushBox(this, "Brush_PitchBendEdited_OtherMode");
		highlightPitchCurveBrushBox = new BrushBox(this, "Brush_PitchBendHighlight");
		vibratoPitchCurveVibratoModeNormalBrushBox = new BrushBox(this, "Brush_VibratoPitchCurve_VibratoMode_Normal");
		vibratoPitchCurveVibratoModeInactiveBrushBox = new BrushBox(this, "Brush_VibratoPitchCurve_VibratoMode_Inactive");
		vibratoPitchCurvePitchModeNormalBrushBox = new BrushBox(this, "Brush_VibratoPitchCurve_PitchMode_Normal");
		vibratoPitchCurvePitchModeInactiveBrushBox = new BrushBox(this, "Brush_VibratoPitchCurve_PitchMode_Inactive");
		vibratoPitchCurvePitchPencilOrPitchEraserModeBrushBox = new BrushBox(this, "Brush_VibratoPitchCurve_PitchPencilOrPitchEraserMode");
		vibratoPitchCurveOtherModeBrushBox = new BrushBox(this, "Brush_VibratoPitchCurve_OtherMode");
		pitchBendPitchCurvePitchModeNormalBrushBox = new BrushBox(this, "Brush_PitchBendPitchCurve_PitchMode_Normal");
		pitchBendPitchCurvePitchModeInactiveBrushBox = new BrushBox(this, "Brush_PitchBendPitchCurve_PitchMode_Inactive");
		pitchBendPitchCurveVibratoModeNormalBrushBox = new BrushBox(this, "Brush_PitchBendPitchCurve_VibratoMode_Normal");
		pitchBendPitchCurveVibratoModeInactiveBrushBox = new BrushBox(this, "Brush_PitchBendPitchCurve_VibratoMode_Inactive");
		pitchBendPitchCurvePitchPencilOrPitchEraserModeBrushBox = new BrushBox(this, "Brush_PitchBendPitchCurve_PitchPencilOrPitchEraserMode");
		pitchBendPitchCurveOtherModeBrushBox = new BrushBox(this, "Brush_PitchBendPitchCurve_OtherMode");
		brushEditingPitchCurve = this.GetFreezedBrush("Brush_PitchEditing");
		brushAmplitudeCurve = this.GetFreezedBrush("Brush_AmplitudeCurve");
		brushAmplitudeCurveHighlight = this.GetFreezedBrush("Brush_AmplitudeCurveHighlight");
		brushEmotionNoteFrame = this.GetFreezedBrush("BrushFFFFFFFF");
		brushEmotionNoteFill = this.GetFreezedBrush("Brush33000000");
		brushRenderedWave = this.GetFreezedBrush("Brush_PianorollDrawWave");
		brushDottedNoteHighlight = this.GetFreezedBrush("Brush_DottedNote_Highlight");
		brushPhonemeTimingNormalLine = this.GetFreezedBrush("Brush_PhonemeTiming_NormalLine");
		brushPhonemeTimingDraggingLine = this.GetFreezedBrush("Brush_PhonemeTiming_DraggingLine");
		brushPhonemeTimingHighlightLine = this.GetFreezedBrush("Brush_PhonemeTiming_HighlightLine");
		brushPhonemeTimingHighlightFill = this.GetFreezedBrush("Brush_PhonemeTiming_HighlightFill");
		brushMouseOverEditHandleFrame = this.GetFreezedBrush("Brush_MouseOverEditHandleFrame");
		brushDraggingHandleFrame = this.GetFreezedBrush("Brush_DraggingHandleFrame");
		// The as-cast yields a null brush for this 4.0-thick frame pen if the toolbar background
		// key does not resolve to a Brush.
		penSpeechBubbleFrame = new Pen(FindResource("Brush_Toolbar_Background") as Brush, 4.0).SafeFreeze();
		brushTransparentEditHandleFrame = Brushes.Transparent.SafeFreeze();
		brushEditHandleFill = this.GetFreezedBrush("Brush_EditHandleFill");
		brushMouseOverEditHandleFill = this.GetFreezedBrush("Brush_MouseOverEditHandleFill");
		brushDraggingHandleFill = this.GetFreezedBrush("Brush_DraggingHandleFill");
		brushTransparentEditHandleFill = Brushes.Transparent.SafeFreeze();
		brushNoteSelectedFrame = this.GetFreezedBrush("Brush_TrackEditorHeaderSelectBorder");
		brushQuantize = this.GetFreezedBrush("Brush_GridLine");
		// WPF dash lengths are multiples of the pen thickness, so the 7, 7 pattern at thickness
		// 0.5 gives dashes and gaps of 3.5 units each.
		penNoteFrame = new Pen(brushNoteFrame, 0.5)
		{
			DashStyle = new DashStyle(new double[] { 7.0, 7.0 }, 0.0)
		}.SafeFreeze();
		// Same dash pattern and thickness as the note frame, but drawn with the selected-frame
		// brush.
		penBrokenSelectedNoteFrame = new Pen(brushNoteSelectedFrame, 0.5)
		{
			DashStyle = new DashStyle(new double[] { 7.0, 7.0 }, 0.0)
		}.SafeFreeze();
		// Round joins and caps keep the 2.0-thick curve being edited smooth where its segments
		// meet and at both ends.
		penEditingPitchCurve = new Pen(brushEditingPitchCurve, 2.0)
		{
			LineJoin = PenLineJoin.Round,
			StartLineCap = PenLineCap.Round,
			EndLineCap = PenLineCap.Round
		}.SafeFreeze();
		// Every pitch-curve PenBox pairs one BrushBox with PitchThickness. Edited, highlight,
		// vibrato and pitch bend curves therefore share one thickness and differ only in brush.
		editedPitchCurvePitchPencilOrPitchEraserModePenBox = new PenBox(editedPitchCurvePitchPencilOrPitchEraserModeBrushBox, PitchThickness);
		editedPitchCurveOtherModePenBox = new PenBox(editedPitchCurveOtherModeBrushBox, PitchThickness);
		highlightPitchCurvePenBox = new PenBox(highlightPitchCurveBrushBox, PitchThickness);
		vibratoPitchCurveVibratoModeNormalPenBox = new PenBox(vibratoPitchCurveVibratoModeNormalBrushBox, PitchThickness);
		vibratoPitchCurveVibratoModeInactivePenBox = new PenBox(vibratoPitchCurveVibratoModeInactiveBrushBox, PitchThickness);
		vibratoPitchCurvePitchModeNormalPenBox = new PenBox(vibratoPitchCurvePitchModeNormalBrushBox, PitchThickness);
		vibratoPitchCurvePitchModeInactivePenBox = new PenBox(vibratoPitchCurvePitchModeInactiveBrushBox, PitchThickness);
		vibratoPitchCurvePitchPencilOrPitchEraserModePenBox = new PenBox(vibratoPitchCurvePitchPencilOrPitchEraserModeBrushBox, PitchThickness);
		vibratoPitchCurveOtherModePenBox = new PenBox(vibratoPitchCurveOtherModeBrushBox, PitchThickness);
		pitchBendPitchCurvePitchModeNormalPenBox = new PenBox(pitchBendPitchCurvePitchModeNormalBrushBox, PitchThickness);
		pitchBendPitchCurvePitchModeInactivePenBox = new PenBox(pitchBendPitchCurvePitchModeInactiveBrushBox, PitchThickness);
		pitchBendPitchCurveVibratoModeNormalPenBox = new PenBox(pitchBendPitchCurveVibratoModeNormalBrushBox, PitchThickness);
		pitchBendPitchCurveVibratoModeInactivePenBox = new PenBox(pitchBendPitchCurveVibratoModeInactiveBrushBox, PitchThickness);
		pitchBendPitchCurvePitchPencilOrPitchEraserModePenBox = new PenBox(pitchBendPitchCurvePitchPencilOrPitchEraserModeBrushBox, PitchThickness);
		pitchBendPitchCurveOtherModePenBox = new PenBox(pitchBendPitchCurveOtherModeBrushBox, PitchThickness);
		penAmplitudeCurve = new Pen(brushAmplitudeCurve, 2.0).SafeFreeze();
		penAmplitudeCurveHighlight = new Pen(brushAmplitudeCurveHighlight, 2.0).SafeFreeze();
		// Emotion notes reuse the dashed 0.5 frame. When selected they switch to the solid 1.0 pen
		// on the next line.
		penEmotionNoteFrame = new Pen(brushEmotionNoteFrame, 0.5)
		{
			DashStyle = new DashStyle(new double[] { 7.0, 7.0 }, 0.0)
		}.SafeFreeze();
		penEmotionNoteSelectedFrame = new Pen(brushNoteSelectedFrame, 1.0).SafeFreeze();
		penRenderedWave = new Pen(brushRenderedWave, 1.0).SafeFreeze();
		penPhonemeTimingNormalLine = new Pen(brushPhonemeTimingNormalLine, 1.0).SafeFreeze();
		penPhonemeTimingDraggingLine = new Pen(brushPhonemeTimingDraggingLine, 2.0).SafeFreeze();
		penPhonemeTimingHighlightLine = new Pen(brushPhonemeTimingHighlightLine, 2.0).SafeFreeze();
		// The disabled line matches the highlight line's brush and 2.0 thickness and differs only
		// in its dotted dash style.
		penPhonemeTimingDisabledLine = new Pen
		{
			Brush = brushPhonemeTimingHighlightLine,
			Thickness = 2.0,
			DashStyle = DashStyles.Dot
		}.SafeFreeze();
		penMouseOverEditHandleFrame = new Pen(brushMouseOverEditHandleFrame, 2.0).SafeFreeze();
		penDraggingHandleFrame = new Pen(brushDraggingHandleFrame, 2.0).SafeFreeze();
		// A 1.0 pen over the transparent brush, used below as the frame for the nominee handles.
		penTransparentEditHandleFrame = new Pen(brushTransparentEditHandleFrame, 1.0).SafeFreeze();
		brushBlackKeyBackground = this.GetFreezedBrush("Brush_PianorollBlackKey");
		brushKeyBorder = this.GetFreezedBrush("Brush_PianorollKeyBorder");
		brushMeasure = this.GetFreezedBrush("Brush_MeasureLine");
		brushBeat = this.GetFreezedBrush("Brush_BeatLine");
		// Detaching here is what limits this setup to a single run.
		base.Loaded -= OnLoaded;
		// Attaches the behaviors of the edit mode already set, as the property callback only runs
		// when the mode changes.
		EditModePropertyChanged(new DependencyPropertyChangedEventArgs(EditModeProperty, (EditModeME)(-1), EditMode));
		// Renderer and update events are subscribed only if a view model is present at this
		// moment; since this handler is already detached, a view model that appears later is not
		// subscribed here.
		MusicalEditorViewModel musicalEditorViewModel = MusicalEditorVM;
		if (musicalEditorViewModel != null)
		{
			musicalEditorViewModel.RendererStarted += OnRendererStarted;
			musicalEditorViewModel.RendererBlockRendered += OnRendererBlockRendered;
			musicalEditorViewModel.RendererCompleted += OnRendererCompleted;
			musicalEditorViewModel.RendererCanceled += OnRendererCanceled;
			musicalEditorViewModel.UpdateViewEvent += UpdateView;
		}
		// Regular handles all receive the same five colors: normal fill, mouse-over frame pen,
		// mouse-over fill, dragging frame pen and dragging fill.
		xPitchHandle_Fine.SetHandleColor(brushEditHandleFill, penMouseOverEditHandleFrame, brushMouseOverEditHandleFill, penDraggingHandleFrame, brushDraggingHandleFill);
		xPitchHandle_DriftStart.SetHandleColor(brushEditHandleFill, penMouseOverEditHandleFrame, brushMouseOverEditHandleFill, penDraggingHandleFrame, brushDraggingHandleFill);
		xPitchHandle_DriftEnd.SetHandleColor(brushEditHandleFill, penMouseOverEditHandleFrame, brushMouseOverEditHandleFill, penDraggingHandleFrame, brushDraggingHandleFill);
		xPitchHandle_ScalingOrigin.SetHandleColor(brushEditHandleFill, penMouseOverEditHandleFrame, brushMouseOverEditHandleFill, penDraggingHandleFrame, brushDraggingHandleFill);
		xPitchHandle_TransitionStart.SetHandleColor(brushEditHandleFill, penMouseOverEditHandleFrame, brushMouseOverEditHandleFill, penDraggingHandleFrame, brushDraggingHandleFill);
		xPitchHandle_TransitionEnd.SetHandleColor(brushEditHandleFill, penMouseOverEditHandleFrame, brushMouseOverEditHandleFill, penDraggingHandleFrame, brushDraggingHandleFill);
		// Nominee handles get the transparent fill and transparent pen as their first two colors
		// but share the mouse-over fill and dragging colors with the regular handles.
		xNomineePitchHandle.SetHandleColor(brushTransparentEditHandleFill, penTransparentEditHandleFrame, brushMouseOverEditHandleFill, penDraggingHandleFrame, brushDraggingHandleFill);
		xVibratoHandle_Rate.SetHandleColor(brushEditHandleFill, penMouseOverEditHandleFrame, brushMouseOverEditHandleFill, penDraggingHandleFrame, brushDraggingHandleFill);
		xVibratoHandle_Duration.SetHandleColor(brushEditHandleFill, penMouseOverEditHandleFrame, brushMouseOverEditHandleFill, penDraggingHandleFrame, brushDraggingHandleFill);
		xVibratoHandle_Depth.SetHandleColor(brushEditHandleFill, penMouseOverEditHandleFrame, brushMouseOverEditHandleFill, penDraggingHandleFrame, brushDraggingHandleFill);
		xVibratoHandle_LeadingDepth.SetHandleColor(brushEditHandleFill, penMouseOverEditHandleFrame, brushMouseOverEditHandleFill, penDraggingHandleFrame, brushDraggingHandleFill);
		xVibratoHandle_FollowingDepth.SetHandleColor(brushEditHandleFill, penMouseOverEditHandleFrame, brushMouseOverEditHandleFill, penDraggingHandleFrame, brushDraggingHandleFill);
		xNomineeVibratoHandle.SetHandleColor(brushTransparentEditHandleFill, penTransparentEditHandleFrame, brushMouseOverEditHandleFill, penDraggingHandleFrame, brushDraggingHandleFill);
		xAmplitudeHandle_Whole.SetHandleColor(brushEditHandleFill, penMouseOverEditHandleFrame, brushMouseOverEditHandleFill, penDraggingHandleFrame, brushDraggingHandleFill);
		xAmplitudeHandle_Start.SetHandleColor(brushEditHandleFill, penMouseOverEditHandleFrame, brushMouseOverEditHandleFill, penDraggingHandleFrame, brushDraggingHandleFill);
		xAmplitudeHandle_End.SetHandleColor(brushEditHandleFill, penMouseOverEditHandleFrame, brushMouseOverEditHandleFill, penDraggingHandleFrame, brushDraggingHandleFill);
		xNomineeAmplitudeHandle.SetHandleColor(brushTransparentEditHandleFill, penTransparentEditHandleFrame, brushMouseOverEditHandleFill, penDraggingHandleFrame, brushDraggingHandleFill);
		// The nominee phoneme boundary line switches between the 1.0 normal pen and the 2.0
		// dragging pen.
		xNomineePhonemeTimingBoundaryLine.DraggingPen = penPhonemeTimingDraggingLine;
		xNomineePhonemeTimingBoundaryLine.NormalPen = penPhonemeTimingNormalLine;
		xHandleValue.SetFramePen(penSpeechBubbleFrame);
	}

	/// <summary>
	/// Copies the Width and Height properties, not ActualWidth or ActualHeight, into the grid line
	/// and drawHeight, and redraws the song position for the new size.
	/// </summary>
	private void OnSizeChanged(object sender, SizeChangedEventArgs e)
	{
		DrawSongPosition();
		xGridLine.Width = base.Width;
		xGridLine.Height = base.Height;
		drawHeight = base.Height;
	}

	/// <summary>
	/// Redraws only when the started part equals the active part. Phonemes are left alone here and
	/// redrawn only on completion.
	/// </summary>
	private void OnRendererStarted(object sender, RendererObserverStartEventArgs e)
	{
		MusicalEditorViewModel musicalEditorViewModel = MusicalEditorVM;
		if (musicalEditorViewModel == null)
		{
			return;
		}
		WIVSMMidiPart activePart = musicalEditorViewModel.ActivePart;
		if (activePart != null && e.MidiPart.Equals(activePart))
		{
			DrawRenderedWaveCanvas(musicalEditorViewModel);
			DrawVibratoPitchCurveCanvas();
			DrawPitchBendPitchCurveCanvas();
			musicalEditorViewModel.UpdateViewport();
		}
	}

	/// <summary>
	/// Does the same redraw as the start handler, so the wave and curves update block by block
	/// while the active part renders.
	/// </summary>
	private void OnRendererBlockRendered(object sender, RendererObserverBlockRenderingEventArgs e)
	{
		MusicalEditorViewModel musicalEditorViewModel = MusicalEditorVM;
		if (musicalEditorViewModel == null)
		{
			return;
		}
		WIVSMMidiPart activePart = musicalEditorViewModel.ActivePart;
		if (activePart != null && e.MidiPart.Equals(activePart))
		{
			DrawRenderedWaveCanvas(musicalEditorViewModel);
			DrawVibratoPitchCurveCanvas();
			DrawPitchBendPitchCurveCanvas();
			musicalEditorViewModel.UpdateViewport();
		}
	}

	/// <summary>
	/// Uses a stricter match than the start and block handlers: the completed part's parent must
	/// equal the active track, and the part must equal the active part. A completion with no part
	/// or no parent is ignored.
	/// </summary>
	private void OnRendererCompleted(object sender, RendererObserverCompleteEventArgs e)
	{
		MusicalEditorViewModel musicalEditorViewModel = MusicalEditorVM;
		if (musicalEditorViewModel == null)
		{
			return;
		}
		WIVSMMidiTrack activeTrack = musicalEditorViewModel.ActiveTrack;
		if (activeTrack == null)
		{
			return;
		}
		WIVSMMidiPart activePart = musicalEditorViewModel.ActivePart;
		if (activePart != null)
		{
			WIVSMMidiPart midiPart = e.MidiPart;
			if (midiPart != null)
			{
				WIVSMMidiTrack parent = midiPart.Parent;
				if (parent != null && activeTrack.Equals(parent) && activePart.Equals(midiPart))
				{
					DrawRenderedWaveCanvas(musicalEditorViewModel);
					DrawVibratoPitchCurveCanvas();
					DrawPitchBendPitchCurveCanvas();
					// The phoneme canvas is redrawn only here, once rendering of the active part
					// has finished.
					DrawPhonemeCanvas(musicalEditorViewModel);
					musicalEditorViewModel.UpdateViewport();
				}
			}
		}
	}

	/// <summary>
	/// Matches the part in the same way as completion, but clears the phoneme canvas instead of
	/// redrawing, leaving the wave and curves as last drawn.
	/// </summary>
	private void OnRendererCanceled(object sender, RendererObserverCancelEventArgs e)
	{
		MusicalEditorViewModel musicalEditorViewModel = MusicalEditorVM;
		if (musicalEditorViewModel == null)
		{
			return;
		}
		WIVSMMidiTrack activeTrack = musicalEditorViewModel.ActiveTrack;
		if (activeTrack != null)
		{
			WIVSMMidiPart activePart = musicalEditorViewModel.ActivePart;
			if (activePart != null)
			{
				WIVSMMidiPart midiPart = e.MidiPart;
				if (midiPart != null)
				{
					WIVSMMidiTrack parent = midiPart.Parent;
					if (parent != null && activeTrack.Equals(parent) && activePart.Equals(midiPart))
					{
						xPhonemeCanvas.ClearElement();
					}
				}
			}
		}
	}

	private void OnContextMenuOpening(object sender, ContextMenuEventArgs e)
	{
		// Gives the sender keyboard focus and drops any temporary editor-mode and quantize
		// settings before the menu appears.
		Keyboard.Focus(sender as FrameworkElement);
		MusicalEditorViewModel musicalEditorViewModel = MusicalEditorVM;
		if (musicalEditorViewModel != null)
		{
			musicalEditorViewModel.EditorMode?.ClearTemporarySettings();
			musicalEditorViewModel.ClearTemporaryQuantizeSettings();
		}
	}

	/// <summary>
	/// Adjusts menu items to the active track type. Midi tracks show Emotion and hide Vibrato,
	/// Amplitude and Phoneme Timing; MidiAi tracks do the reverse. Any other type leaves the items
	/// as they were.
	/// </summary>
	private void OnContextMenuOpened(object sender, RoutedEventArgs e)
	{
		if (!(sender is ContextMenu contextMenu))
		{
			return;
		}
		MusicalEditorViewModel musicalEditorViewModel = MusicalEditorVM;
		// When the view model is null, activeTrack is null and the method returns, so the view
		// model is non-null in the code after this check.
		WIVSMTrack activeTrack = musicalEditorViewModel?.Sequence?.ActiveTrack;
		if (activeTrack == null)
		{
			return;
		}
		switch (activeTrack.Type)
		{
		case VSMTrackType.Midi:
			xMenuItemPaintToolGroup.IsChecked = EditMode == EditModeME.Pencil || EditMode == EditModeME.Line;
			xMenuItemEmotion.Visibility = Visibility.Visible;
			xMenuItemPitchToolGroup.Visibility = Visibility.Visible;
			xMenuItemPitchToolGroup.IsChecked = EditMode == EditModeME.PitchPencil || EditMode == EditModeME.Pitch;
			xMenuItemVibrato.Visibility = Visibility.Collapsed;
			xMenuItemAmplitude.Visibility = Visibility.Collapsed;
			xMenuItemPhonemeTiming.Visibility = Visibility.Collapsed;
			break;
		case VSMTrackType.MidiAi:
			xMenuItemPaintToolGroup.IsChecked = EditMode == EditModeME.Pencil || EditMode == EditModeME.Line;
			xMenuItemEmotion.Visibility = Visibility.Collapsed;
			xMenuItemPitchToolGroup.Visibility = Visibility.Visible;
			// PitchEraser counts toward the pitch tool group only on MidiAi tracks; on Midi tracks
			// only PitchPencil and Pitch check it.
			xMenuItemPitchToolGroup.IsChecked = EditMode == EditModeME.PitchPencil || EditMode == EditModeME.PitchEraser || EditMode == EditModeME.Pitch;
			xMenuItemVibrato.Visibility = Visibility.Visible;
			xMenuItemAmplitude.Visibility = Visibility.Visible;
			xMenuItemPhonemeTiming.Visibility = Visibility.Visible;
			break;
		}
		// Only the first ThreeStateMenuItem receives the phonetic symbol protect state; the loop
		// stops as soon as it is found.
		for (int i = 0; i < contextMenu.Items.Count; i++)
		{
			if (contextMenu.Items[i] is ThreeStateMenuItem threeStateMenuItem)
			{
				threeStateMenuItem.CheckBoxState = musicalEditorViewModel.GetPhoneticSymbolProtectState();
				break;
			}
		}
	}

	/// <summary>
	/// Hides the pitch, vibrato and amplitude handles when the pointer leaves, so none stays shown
	/// for a note the mouse is no longer over.
	/// </summary>
	private void OnMouseLeave(object sender, MouseEventArgs e)
	{
		HidePitchHandle();
		HideVibratoHandle();
		HideAmplitudeHandle();
	}

	private void OnKeyDown(object sender, KeyEventArgs e)
	{
		// Escape invokes HideToolGroupList if it is set. The event is not marked handled, so it
		// keeps routing.
		if (e.Key == Key.Escape)
		{
			HideToolGroupList?.Invoke();
		}
	}

	/// <summary>
	/// Returns a None result with a null note unless the point lands on a note in the active track
	/// canvas. Edge flags are copied only when isCheckEdge is true; otherwise both stay false even
	/// if the hit was on an edge.
	/// </summary>
	public ObjectSearchResults SearchObject(Point pt, bool isCheckEdge = false)
	{
		ObjectSearchResults result = new ObjectSearchResults(null, HitObjectTypeEnum.None, isEdgeLeft: false, isEdgeRight: false);
		if (!SearchNoteInsideActiveTrackCanvas(pt, out var resultNote, out var isEdgeLeft, out var isEdgeRight))
		{
			return result;
		}
		result.Note = resultNote;
		result.HitObjectType = HitObjectTypeEnum.Note;
		if (isCheckEdge)
		{
			result.IsEdgeLeft = isEdgeLeft;
			result.IsEdgeRight = isEdgeRight;
		}
		return result;
	}

	/// <summary>
	/// Asks each UIEmotionNote with a non-null note whether the point hits it, in child order, and
	/// stops at the first result with a TargetNote. With no hit, the method returns the last IsHit
	/// result, or the initial None result if no child was asked.
	/// </summary>
	public EmotionModeSearchResults SearchEmotionObject(Point pt)
	{
		EmotionModeSearchResults result = new EmotionModeSearchResults(null, HitObjectTypeEnum.None, double.NaN, double.NaN, canResize: false);
		foreach (UIEmotionNote item in xNoteInsideActiveTrackCanvas.Children.OfType<UIEmotionNote>())
		{
			if (item.Note != null)
			{
				result = item.IsHit(pt);
				if (result.TargetNote != null)
				{
					break;
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Handle checks come first and the note body check second. The first matching handle wins, in
	/// the order Fine, DriftStart, DriftEnd, ScalingOrigin, TransitionStart, TransitionEnd.
	/// </summary>
	public PitchModeSearchResults SearchPitchObject(Point pt)
	{
		PitchModeSearchResults result = new PitchModeSearchResults(null, HitObjectTypeEnum.None, PitchHandleType.None, false, false);
		// Returns the empty result while a TextBox or ListBoxItem in the main window has focus.
		if (FocusManager.GetFocusedElement(MainWin) is TextBox or ListBoxItem)
		{
			return result;
		}
		WIVSMNote noteToDisplayHandle = GetNoteToDisplayHandle(pt);
		if (noteToDisplayHandle != null)
		{
			// The note is set before any handle test, so a point near the note but on no handle
			// still returns that note with HitObjectType None.
			result.Note = noteToDisplayHandle;
			if (xPitchHandle_Fine.IsHit(pt))
			{
				result.HitObjectType = HitObjectTypeEnum.Handle;
				result.HitPitchHandleType = PitchHandleType.Fine;
			}
			else if (xPitchHandle_DriftStart.IsHit(pt))
			{
				result.HitObjectType = HitObjectTypeEnum.Handle;
				result.HitPitchHandleType = PitchHandleType.DriftStart;
			}
			else if (xPitchHandle_DriftEnd.IsHit(pt))
			{
				result.HitObjectType = HitObjectTypeEnum.Handle;
				result.HitPitchHandleType = PitchHandleType.DriftEnd;
			}
			else if (xPitchHandle_ScalingOrigin.IsHit(pt))
			{
				result.HitObjectType = HitObjectTypeEnum.Handle;
				result.HitPitchHandleType = PitchHandleType.ScalingOrigin;
			}
			else if (xPitchHandle_TransitionStart.IsHit(pt))
			{
				result.HitObjectType = HitObjectTypeEnum.Handle;
				result.HitPitchHandleType = PitchHandleType.TransitionStart;
			}
			else if (xPitchHandle_TransitionEnd.IsHit(pt))
			{
				result.HitObjectType = HitObjectTypeEnum.Handle;
				result.HitPitchHandleType = PitchHandleType.TransitionEnd;
			}
		}
		// A body hit replaces the handle result when there is no handle note or the hit note is
		// that same note. Example: a point on the DriftStart handle that also lies inside its note
		// returns Note with the edge flags but keeps HitPitchHandleType DriftStart. A body hit on
		// a different note is ignored.
		if (SearchNoteInsideActiveTrackCanvas(pt, out var resultNote, out var isEdgeLeft, out var isEdgeRight) && (noteToDisplayHandle == null || noteToDisplayHandle.Equals(resultNote)))
		{
			result.Note = resultNote;
			result.HitObjectType = HitObjectTypeEnum.Note;
			result.IsEdgeLeft = isEdgeLeft;
			result.IsEdgeRight = isEdgeRight;
		}
		return result;
	}
}
