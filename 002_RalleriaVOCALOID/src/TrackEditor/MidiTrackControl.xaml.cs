/*
 * Draws one MIDI track's lane in the track editor: part rectangles and their notes on one canvas,
 * part labels on another, and a live recording preview on a third. UpdateView receives every
 * change notification and either rebuilds all visuals from the model, re-lays out the existing
 * ones for zoom, height or selection changes, or patches single part and note visuals for model
 * notifications. Visuals are linked to model objects only through their Part and Note properties,
 * and the lookup helpers find them by scanning canvas children, so each model part should have at
 * most one part visual and one label. Part visuals subscribe to the view model's renderer events
 * when inserted and are unsubscribed when removed or rebuilt. FindPart maps a canvas point to a
 * part and its edges for mouse handling.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor
{
	/// <summary>
	/// Interaction logic for MidiTrackControl.xaml
	/// </summary>
	public partial class MidiTrackControl : TrackControlBase
	{
		public WIVSMMidiTrack Track
		{
			// A hard cast: the base track must be a WIVSMMidiTrack or null, otherwise reading this
			// property throws InvalidCastException.
			get => (WIVSMMidiTrack)base.Track;
			set => base.Track = value;
		}

		/// <summary>
		/// Hands the grid from the XAML to the base class, which works on it through this property.
		/// </summary>
		public override Grid CanvasGrid => xCanvasGrid;

		/// <summary>
		/// The recording preview currently on the nominee canvas; it is null when no recording
		/// preview is shown, and the recording position updates skip drawing while it is null.
		/// </summary>
		private UIRecordingPart? uiRecPart = null;

		/// <summary>
		/// Frame brush for selected parts, read once from a resource and frozen so every part frame
		/// can share it.
		/// </summary>
		private readonly Brush partSelectedFrameBrush;

		/// <summary>
		/// Part height inside the lane: one pixel off the draw height plus the vertical margin
		/// above and below. For example, with DrawHeight 60 and a margin of 2 this gives 55.
		/// </summary>
		private double UIMidiPartHeight => DrawHeight - 1 - partYMargin * 2;

		/// <summary>
		/// Result of FindPart; the edge flags are only set when the caller asks for edge checks and
		/// a part was hit.
		/// </summary>
		public struct FindPartArgs
		{
			public UIMidiPart? UIPart { get; set; }
			public bool IsEdgeLeft { get; set; }
			public bool IsEdgeRight { get; set; }
			public FindPartArgs(UIMidiPart? uiPart, bool isEdgeLeft, bool isEdgeRight)
			{
				UIPart = uiPart;
				IsEdgeLeft = isEdgeLeft;
				IsEdgeRight = isEdgeRight;
			}
		}

		public MidiTrackControl()
		{
			InitializeComponent();

			// All three canvases share one scale transform, so zooming affects parts, notes and
			// guides together.
			xBaseCanvas.RenderTransform = (Transform)_scaleTransform;
			xMidiCanvas.RenderTransform = (Transform)_scaleTransform;
			xGuideCanvas.RenderTransform = (Transform)_scaleTransform;

			partSelectedFrameBrush = FrameworkElementExtension.GetFreezedBrush(this, "Brush_TrackEditorHeaderSelectBorder");

			// The Loaded handler needs the DataContext, which is not available yet during
			// construction.
			Loaded += OnMidiTrackControlLoaded;

			InitializeTrackControl();
		}

		/// <summary>
		/// Returns an empty result when the point hits no part; with isCheckEdge it also reports
		/// whether the point lies near the part's left or right edge.
		/// </summary>
		public FindPartArgs FindPart(Point pt, bool isCheckEdge = false)
		{
			FindPartArgs result = new FindPartArgs(null, false, false);

			UIMidiPart? hitPart = null;
			// The filter skips every visual except UIMidiPart, but still searches the children of
			// the skipped visuals. A UIMidiPart is reported without searching its children, and
			// the first one reported stops the walk.
			VisualTreeHelper.HitTest(xMidiCanvas, o => o.GetType() == typeof(UIMidiPart) ? HitTestFilterBehavior.ContinueSkipChildren : HitTestFilterBehavior.ContinueSkipSelf,
				r =>
				{
					hitPart = r.VisualHit as UIMidiPart;
					return hitPart != null ? HitTestResultBehavior.Stop : HitTestResultBehavior.Continue;
				},
				new PointHitTestParameters(pt));
			if (hitPart != null)
			{
				result.UIPart = hitPart;

				if (isCheckEdge)
				{
					// Without the editor view model the part is still returned, but both edge
					// flags stay false.
					if (DataContext is not TrackEditorViewModel) return result;

					// Gets the part's offset inside the MIDI canvas by subtracting the two screen
					// positions, so no layout property of the part has to be read.
					Point posPart = (Point)(hitPart.PointToScreen(new Point(0, 0)) - xMidiCanvas.PointToScreen(new Point(0, 0)));

					// The screen-based offset is scaled by the app's DPI factor so that it can be
					// compared with pt.
					double leftPart = posPart.X * App.DpiScaleFactor.X;
					if (Math.Abs(pt.X - leftPart) < rangeNearFindPart)
					{
						result.IsEdgeLeft = true;
					}

					// The two edge tests are independent, so a part narrower than twice the range
					// can report both edges. For example, with leftPart 100 and ActualWidth 50,
					// pt.X 149 is within range of the right edge whenever the range is larger than
					// 1.
					if (Math.Abs(pt.X - (leftPart + hitPart.ActualWidth)) < rangeNearFindPart)
					{
						result.IsEdgeRight = true;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Recolors one part after its selection or track color changes: fill and frame come from
		/// the selection state, the label brush is rebuilt, and the notes are repainted.
		/// </summary>
		public void RedrawSelectChangedColorChangedPart(WIVSMMidiPart midiPart)
		{
			if (midiPart == null) return;
			WIVSMMidiTrack? wivsmTrack = midiPart.Parent;
			if (wivsmTrack == null) return;

			// Fill and frame follow the selection state, but the note colour below is always the
			// track's selected stroke brush.
			Brush background = midiPart.IsSelected ? wivsmTrack.GetSelectedFillBrush() : wivsmTrack.GetUnselectedFillBrush();
			Brush framePartBrush = midiPart.IsSelected ? partSelectedFrameBrush : wivsmTrack.GetUnselectedStrokeBrush();
			Brush foreground = wivsmTrack.GetSelectedStrokeBrush();
			// The pen is frozen so the part can keep it without change tracking.
			Pen framePen = new Pen(framePartBrush, partFrameThickness).SafeFreeze();

			UIMidiPart? uiPart = GetUIMidiPart(midiPart);
			if (uiPart != null)
			{
				uiPart.Background = background;
				uiPart.FramePen = framePen;

				uiPart.InvalidateVisual();
			}

			// GetUINotesInPart returns a separate list, so nothing here depends on the order of
			// canvas children.
			foreach (UINoteInPart uiNoteInPart in GetUINotesInPart(midiPart))
			{
				uiNoteInPart.Background = foreground;
				uiNoteInPart.InvalidateVisual();
			}

			UIPartName? uiPartName = GetUIPartName(midiPart);
			if (uiPartName != null)
			{
				Brush partNameBrush = PartNameBrush(midiPart.IsSelected);
				uiPartName.FormattedName?.SetForegroundBrush(partNameBrush);
				uiPartName.InvalidateVisual();
			}
		}

		#region Methods
		/// <summary>
		/// Runs once per successful load: the handler unsubscribes itself at the end, so the
		/// divider line is added to the guide canvas only once.
		/// </summary>
		private void OnMidiTrackControlLoaded(object sender, RoutedEventArgs args)
		{
			OnTrackControlLoaded(sender, args);

			// Without the editor view model the method returns before unsubscribing, so the
			// handler runs again on the next Loaded event.
			if (DataContext is not TrackEditorViewModel vm) return;

			//Tick基準原点が挿入ボタン分だけずれているので調整
			xCanvasGrid.Margin = new Thickness(vm.ViewLeftMargin, 0, 0, 0);

			xGuideCanvas.Children.Add(PathDividePartLine);

			// Removing the handler keeps a later Loaded event from adding PathDividePartLine a
			// second time.
			Loaded -= OnMidiTrackControlLoaded;
		}

		/// <summary>
		/// Central dispatcher for editor notifications. The view model, the main view model and the
		/// sequence must all be present, otherwise nothing is redrawn. typeFlags is compared with
		/// == against single values, so a value matching no case does nothing.
		/// </summary>
		protected override void UpdateView(object sender, UpdateViewTypeFlag typeFlags, UpdateObserverNotifyEventArgs? observer = null, object? addition = null)
		{
			if (typeFlags == UpdateViewTypeFlag.Null) return;

			if (DataContext is not TrackEditorViewModel vm) return;

			MainViewModel? mainVM = vm.MainVM;
			if (mainVM == null) return;

			WIVSMSequence? wivsmSequence = vm.VSMSequence;
			if (wivsmSequence == null) return;

			// SequenceChanged rebuilds every visual; the zoom, active-part and selection cases
			// only resize and reposition the visuals that already exist.
			switch (typeFlags)
			{
				case UpdateViewTypeFlag.SequenceChanged:
					DrawTrackCanvas(vm);
					break;

				case UpdateViewTypeFlag.HorizontalZoomed:
					RedrawTrackCanvas(vm);
					break;

				case UpdateViewTypeFlag.VerticalZoomed:
					if (Track == null) break;

					// Lane height times vertical zoom, passed through the view model's
					// normalization, gives the height that all part and note sizes are derived
					// from.
					DrawHeight = TrackEditorViewModel.NormalizeTrackHeight(Track.HeightTrackLane * vm.SliderVerticalZoom);
					RedrawTrackCanvas(vm);
					break;

				case UpdateViewTypeFlag.Scrolled:
					break;

				case UpdateViewTypeFlag.ActivePartChanged:
					RedrawTrackCanvas(vm);
					break;

				// Only reacts when the changed track passed in addition is this control's track.
				case UpdateViewTypeFlag.TrackLaneHeightChanged:
					{
						if (addition is not WIVSMTrack wivsmTrack) break;
						if (Track == null) break;

						if (!Track.Equals(wivsmTrack)) break;

						DrawHeight = TrackEditorViewModel.NormalizeTrackHeight(Track.HeightTrackLane * vm.SliderVerticalZoom);
						RedrawTrackCanvas(vm);
					}
					break;

				case UpdateViewTypeFlag.AllParameterSelectionChanged:
					RedrawTrackCanvas(vm);
					break;

				case UpdateViewTypeFlag.PartSelectionChanged:
					RedrawTrackCanvas(vm);
					break;

				#region Record
				// Shows the recording preview when recording starts on a track that has MIDI
				// recording enabled and a RecTrack.
				case UpdateViewTypeFlag.RecordingStart:
					{
						if (Track == null) break;
						if (!Track.IsEnabledMidiRecording) break;

						RecTrack? recTrack = vm.FindRecTrack(Track);
						if (recTrack == null) break;

						// The preview sits at the canvas origin and spans the control's height;
						// the RecPart it shows supplies its extent.
						var recPart = new UIRecordingPart()
						{
							VM = vm,
							Track = this.Track,
							RecPart = recTrack.RecPart,
							Height = ActualHeight,
							UIMidiPartHeight = UIMidiPartHeight,
							Background = Track.GetUnselectedFillBrush(),
							NoteBrush = Track.GetUnselectedStrokeBrush(),
						};
						Canvas.SetLeft(recPart, 0);
						Canvas.SetTop(recPart, 0);
						xRecordingNomineeCanvas.Children.Add(recPart);
						// Kept so that RecordingPositionChanged can update this preview without
						// searching the canvas.
						uiRecPart = recPart;
					}
					break;
				case UpdateViewTypeFlag.RecordingPositionChanged:
					{
						if (Track == null) break;
						if (!Track.IsEnabledMidiRecording) break;

						RecTrack? recTrack = vm.FindRecTrack(Track);
						if (recTrack == null) break;
						if (uiRecPart == null) break;

						RecPart? recPart = recTrack.RecPart;
						if (recPart == null) break;

						// Negative song positions, such as during a count-in, are clamped to tick
						// zero. For example, a position of -480 records as 0.
						VSMAbsTick absTickNow = VSMAbsTick.Max(mainVM.SongPosition, VSMAbsTick.Zero);
						recPart.ExpandPartEnd(absTickNow);

						// The part end follows the playhead exactly, while the part begin is
						// snapped to the nearest bar line, so the recorded part starts on a bar.
						VSMAbsTick absTickP = wivsmSequence.GetBarQuantizedTick(absTickNow, QuantizeStrategy.Nearest);
						recPart.ExpandPartBegin(absTickP);

						// Hands the preview the current note list, then repaints it.
						uiRecPart.RecNoteList = recPart.RecNotes;
						uiRecPart.InvalidateVisual();
					}
					break;
				// Removes every preview on this track's nominee canvas, whichever recording
				// created it.
				case UpdateViewTypeFlag.RecordingEnd:
					xRecordingNomineeCanvas.Children.Clear();
					uiRecPart = null;
					break;
				// Recording is switched on or off for a track while the song is recording;
				// addition holds the affected track.
				case UpdateViewTypeFlag.TrackRecordingStateChanged:
					{
						if (!mainVM.IsRecording) break;
						if (Track == null) break;

						// Start and end ticks below use the song position, clamped to tick zero.
						VSMAbsTick absTickNow = VSMAbsTick.Max(mainVM.SongPosition, VSMAbsTick.Zero);

						switch (addition)
						{
							// This track was toggled. Without a RecTrack it starts a track
							// recording; with one it either opens a new RecPart or closes the
							// current one. Each break here leaves only the inner switch.
							case WIVSMMidiTrack wivsmTrack when Track.Equals(wivsmTrack):
								{
									RecTrack? recTrack = vm.FindRecTrack(wivsmTrack);
									// No RecTrack yet means this track was not recording, so a new
									// track recording begins and a preview is shown for its
									// RecPart.
									if (recTrack == null)
									{
										RecContext? recContextP = RecContext.Make(wivsmSequence);
										if (recContextP == null) break;

										RealtimeRecorder? recorderP = mainVM.Recorder;
										if (recorderP == null) break;

										RecTrack? recorderTrackP = recorderP.BeginTrackRecording(wivsmTrack, recContextP);
										if (recorderTrackP == null) break;

										var recNominee = new UIRecordingPart()
										{
											VM = vm,
											Track = this.Track,
											RecPart = recorderTrackP.RecPart,
											Height = ActualHeight,
											UIMidiPartHeight = UIMidiPartHeight,
											Background = Track.GetUnselectedFillBrush(),
											NoteBrush = Track.GetUnselectedStrokeBrush(),
										};
										Canvas.SetLeft(recNominee, 0);
										Canvas.SetTop(recNominee, 0);
										xRecordingNomineeCanvas.Children.Add(recNominee);
										uiRecPart = recNominee;
										break;
									}

									// Recording was switched on again: a fresh RecPart begins at
									// the current tick and gets its own preview.
									if (wivsmTrack.IsEnabledMidiRecording)
									{
										RecContext? recContextN = RecContext.Make(wivsmSequence);
										if (recContextN != null)
										{
											// If RecContext.Make returns null, execution falls
											// through to the closing code below.
											recTrack.RecPart = new RecPart(recContextN);
											recTrack.RecPart.ExpandPartBegin(absTickNow);

											var recNominee = new UIRecordingPart()
											{
												VM = vm,
												RecPart = recTrack.RecPart,
												Height = ActualHeight,
												UIMidiPartHeight = UIMidiPartHeight,
												Background = Track.GetUnselectedFillBrush(),
												NoteBrush = Track.GetUnselectedStrokeBrush(),
											};
											Canvas.SetLeft(recNominee, 0);
											Canvas.SetTop(recNominee, 0);
											xRecordingNomineeCanvas.Children.Add(recNominee);
											uiRecPart = recNominee;
											break;
										}
									}

									//MidiPart終点を記録し終了
									if (recTrack.RecPart != null)
									{
										// A part is kept only if at least one note was recorded;
										// an empty part is dropped.
										if (recTrack.RecPart.RecNotes.Count > 0)
										{
											recTrack.RecPart.ExpandPartEnd(absTickNow);
											recTrack.RecParts.Add(recTrack.RecPart);
										}
									}
									// Clearing both marks recording as stopped on this track, so
									// position updates no longer reach it.
									recTrack.RecPart = null;
									uiRecPart = null;
									break;
								}
							// The addition is another track or not a MIDI track. If this track
							// still has an open RecPart and its recording is disabled, that part
							// is closed at the current tick and kept, whether or not it holds
							// notes.
							default:
								{
									RecTrack? recTrack = vm.FindRecTrack(Track);
									if (recTrack == null) break;
									if (Track!.IsEnabledMidiRecording) break;
									if (uiRecPart == null) break;
									RecPart? recPart = recTrack.RecPart;
									if (recPart == null) break;

									recPart.ExpandPartEnd(absTickNow);
									recTrack.RecParts.Add(recTrack.RecPart);
									recTrack.RecPart = null;
									uiRecPart = null;
								}
								break;
						}
					}
					break;
				#endregion

				// Model change notifications: observer supplies the type and the list of changed
				// objects, which are checked against this track before any visual is touched.
				case UpdateViewTypeFlag.ModelChanged:
					{
						if (observer == null) break;
						Type objType = observer.ObjectsType;
						VSMNotifyType notifyType = observer.NotifyType;

						if (objType == typeof(WIVSMMidiTrack))
						{
							// Only this track's entry is handled; the return after the first match
							// leaves UpdateView entirely.
							foreach (WIVSMMidiTrack midiTrack in observer.Objects.OfType<WIVSMMidiTrack>().Where(x => x.Equals(Track)))
							{
								switch (notifyType)
								{
									case VSMNotifyType.DidInsert:
										DrawTrackCanvas(vm);

										// A track inserted during recording is registered with the
										// recorder right away so it records from now on.
										if (mainVM.IsRecording)
										{
											if (mainVM.VSMSequence != null)
											{
												if (mainVM.Recorder != null)
												{
													RecContext? recContextP = RecContext.Make(mainVM.VSMSequence);
													if (recContextP != null)
													{
														mainVM.Recorder.BeginTrackRecording(midiTrack, recContextP);
													}
												}
											}
										}
										break;

									case VSMNotifyType.DidUpdateColor:
										RedrawColorChangedTrackCanvas();
										if (mainVM.IsRecording)
										{
											RedrawRecordingPartColor(vm);
										}
										break;
								}
								return;
							}
						}
						else if (objType == typeof(WIVSMMidiPart))
						{
							switch (notifyType)
							{
								case VSMNotifyType.DidUpdateValue: break;
								case VSMNotifyType.DidUpdateColor: break;

								// Parts already drawn are skipped, so a repeated insert
								// notification does not create a second visual for the same part.
								case VSMNotifyType.DidInsert:
									foreach (WIVSMMidiPart midiPart in observer.Objects.OfType<WIVSMMidiPart>())
									{
										// The existence check keeps this handler from adding the
										// same part twice.
										if (Track != null && Track.Equals(midiPart.Parent) && !ExistUIMidiPart(midiPart))
										{
											InsertUIPart(vm, midiPart);
										}
									}
									break;

								case VSMNotifyType.DidRemove:
									foreach (WIVSMMidiPart midiPart in observer.Objects.OfType<WIVSMMidiPart>())
									{
										if (Track != null && Track.Equals(midiPart.Parent))
										{
											RemovePart(vm, midiPart);
										}
									}
									break;

								case VSMNotifyType.DidUpdateDuration:
									foreach (WIVSMMidiPart midiPart in observer.Objects.OfType<WIVSMMidiPart>())
									{
										if (Track != null && Track.Equals(midiPart.Parent))
										{
											RedrawDurationChangedPart(vm, midiPart);
										}
									}
									break;

								// A position change can move a part to another track. Parts that
								// now belong here are moved, or inserted by MovePart if they came
								// from another lane; parts that belong elsewhere lose their
								// visuals on this lane.
								case VSMNotifyType.DidUpdatePos:
									foreach (WIVSMMidiPart midiPart in observer.Objects.OfType<WIVSMMidiPart>())
									{
										if (Track != null && Track.Equals(midiPart.Parent))
										{
											MovePart(vm, midiPart);
										}
										else
										{
											// RemovePart does nothing if this lane never drew the
											// part.
											RemovePart(vm, midiPart);
										}
									}
									break;

								case VSMNotifyType.DidUpdateSinger:
									foreach (WIVSMMidiPart midiPart in observer.Objects.OfType<WIVSMMidiPart>())
									{
										if (Track != null && Track.Equals(midiPart.Parent))
										{
											RedrawSingerChangedPart(midiPart);
										}
									}
									break;

								case VSMNotifyType.DidUpdateName:
									foreach (WIVSMMidiPart midiPart in observer.Objects.OfType<WIVSMMidiPart>())
									{
										if (Track != null && Track.Equals(midiPart.Parent))
										{
											RedrawNameChangedPart(midiPart);
										}
									}
									break;
							}
						}
						else if (objType == typeof(WIVSMNote))
						{
							// Notes are matched through their part's parent track. When Track is
							// null no note is filtered out.
							foreach (WIVSMNote note in observer.Objects.OfType<WIVSMNote>())
							{
								if (Track != null)
								{
									// note.Parent is the part and its Parent is the track, so
									// notes in other lanes are skipped.
									if (!Track.Equals(note.Parent?.Parent)) continue;
								}

								switch (notifyType)
								{
									case VSMNotifyType.DidInsert:
										if (!IsExistUINoteInPart(note))
										{
											UIMidiPart? uiMidiPart = GetUIMidiPart(note.Parent!);
											if (uiMidiPart != null)
											{
												InsertNote(vm, uiMidiPart, note);
											}
										}
										break;

									case VSMNotifyType.DidRemove:
										RemoveNote(note);
										break;

									case VSMNotifyType.DidUpdateDuration:
										RedrawDurationChangedNote(note);
										break;

									case VSMNotifyType.DidUpdatePos:
										RedrawMovedNote(note);
										break;

									case VSMNotifyType.DidUpdateNoteNumber:
										RedrawNumberChangedNote(note);
										break;

									case VSMNotifyType.DidUpdateValue: break;
									case VSMNotifyType.DidUpdateName: break;
									case VSMNotifyType.DidUpdateColor: break;
								}
							}
						}
					}
					break;
				case UpdateViewTypeFlag.TrackVolumeSelectionChanged: break;
				case UpdateViewTypeFlag.PanpotSelectionChanged: break;
			}
		}

		/// <summary>
		/// Sets the lane height from lane height times zoom and rebuilds the canvas; it needs the
		/// editor view model and a track.
		/// </summary>
		public override void InitDrawCanvas()
		{
			if (DataContext is not TrackEditorViewModel vm) return;
			if (Track == null) return;

			DrawHeight = TrackEditorViewModel.NormalizeTrackHeight(Track.HeightTrackLane * vm.SliderVerticalZoom);
			DrawTrackCanvas(vm);
		}

		/// <summary>
		/// Drawing on the screen.
		/// </summary>
		/// <param name="vm"></param>
		private void DrawTrackCanvas(TrackEditorViewModel vm)
		{
			// This is a full rebuild from the model. Note visuals live on the MIDI canvas, so
			// clearing it removes them along with the parts. Renderer event subscriptions made by
			// InsertUIPart are removed before the parts are cleared.
			foreach (UIMidiPart uiOldPart in xMidiCanvas.Children.OfType<UIMidiPart>())
			{
				vm.RendererProgressed -= new EventHandler<RendererObserverProgressEventArgs>(uiOldPart.OnRendererProgressed);
				vm.RendererCompleted -= new EventHandler<RendererObserverCompleteEventArgs>(uiOldPart.OnRendererCompleted);
			}
			xMidiCanvas.Children.Clear();
			xPartNameCanvas.Children.Clear();
			// Each part is inserted with its notes and its label, so after the loop the canvases
			// match the model.
			if (Track != null)
			{
				foreach (WIVSMMidiPart midiPart in Track.MidiParts)
				{
					InsertUIPart(vm, midiPart);
				}
			}
		}

		/// <summary>
		/// Resizes and repositions the existing part, note and label visuals for the current zoom
		/// and height without creating new ones.
		/// </summary>
		private void RedrawTrackCanvas(TrackEditorViewModel vm)
		{
			// Maps each model part to its new visual width so the note visuals can take their
			// part's width in the second pass.
			var widthParts = new Dictionary<WIVSMMidiPart, double>();

			foreach (UIMidiPart uiPart in xMidiCanvas.Children.OfType<UIMidiPart>())
			{
				if (uiPart.Part != null)
				{
					double width = uiPart.DurationTick.Value * vm.WidthPerTick;
					// A small gap separates neighbouring parts: one tenth of the width, capped at
					// one pixel. For example, 480 ticks at 0.1 px per tick is 48 px, so the gap is
					// 1 and the width is 47; a 5 px part gets a 0.5 px gap.
					double diff = Math.Min(width / 10, 1);
					double left = uiPart.AbsPosTick.Value * vm.WidthPerTick;
					double top = 0;

					uiPart.Width = width - diff;
					uiPart.Height = DrawHeight - 1 - partYMargin * 2;
					Canvas.SetLeft(uiPart, left);
					Canvas.SetTop(uiPart, top + partYMargin);

					// Dictionary.Add throws if two visuals share a model part, which relies on one
					// UIMidiPart per part.
					widthParts.Add(uiPart.Part, uiPart.Width);
				}
			}
			// Runs after the part loop because the note sizes come from the widths collected
			// there.
			foreach (UINoteInPart uiNoteOnRoll in xMidiCanvas.Children.OfType<UINoteInPart>())
			{
				if (uiNoteOnRoll.Part != null)
				{
					// The indexer throws if the note's part has no part visual on the canvas.
					uiNoteOnRoll.UIMidiPartWidth = widthParts[uiNoteOnRoll.Part];
					uiNoteOnRoll.UIMidiPartHeight = UIMidiPartHeight;
					uiNoteOnRoll.WidthPerTick = vm.WidthPerTick;
					uiNoteOnRoll.InvalidateVisual();
				}
			}
			foreach (UIPartName uiPartName in xPartNameCanvas.Children.OfType<UIPartName>())
			{
				double width = uiPartName.DurationTick.Value * vm.WidthPerTick;
				double diff = Math.Min(width / 10, 1);
				double left = uiPartName.AbsPosTick.Value * vm.WidthPerTick;
				double top = 0;

				uiPartName.Width = width - diff;
				uiPartName.Height = DrawHeight - 1 - partYMargin * 2;
				Canvas.SetLeft(uiPartName, left);
				Canvas.SetTop(uiPartName, top + partYMargin);
			}
		}

		/// <summary>
		/// Recolors every MIDI part of the track after a track color change; parts of other kinds
		/// are skipped.
		/// </summary>
		private void RedrawColorChangedTrackCanvas()
		{
			if (Track == null) return;
			foreach (WIVSMPart wivsmPart in Track.Parts)
			{
				if (wivsmPart is WIVSMMidiPart wivsmMidiPart)
					RedrawSelectChangedColorChangedPart(wivsmMidiPart);
			}
		}

		/// <summary>
		/// Resizes the part and its label with the same gap rule as the layout pass; the notes are
		/// only repainted.
		/// </summary>
		private void RedrawDurationChangedPart(TrackEditorViewModel vm, WIVSMMidiPart midiPart)
		{
			UIMidiPart? uiPart = GetUIMidiPart(midiPart);
			if (uiPart != null)
			{
				VSMRelTick durationTick = midiPart.DurationTick;
				double width = durationTick.Value * vm.WidthPerTick;
				double diff = Math.Min(width / 10, 1);

				uiPart.DurationTick = durationTick;
				uiPart.Width = width - diff;

				UIPartName? uiPartName = GetUIPartName(midiPart);
				if (uiPartName != null)
				{
					uiPartName.DurationTick = durationTick;
					uiPartName.Width = width - diff;
				}
			}
			foreach (UINoteInPart uiNote in GetUINotesInPart(midiPart))
			{
				uiNote.InvalidateVisual();
			}
		}

		/// <summary>
		/// Rebuilds the label text with the control's font, the current culture and the screen DPI;
		/// FormattedText cannot be edited in place.
		/// </summary>
		private void RedrawNameChangedPart(WIVSMMidiPart midiPart)
		{
			UIPartName? uiPartName = GetUIPartName(midiPart);
			if (uiPartName == null) return;

			Brush partNameBrush = PartNameBrush(midiPart.IsSelected);
			var typeface = new Typeface(FontFamily, FontStyle, FontWeight, FontStretch);

			uiPartName.FormattedName = new FormattedText(midiPart.DisplayPartName(), System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, partFontSize, partNameBrush, VisualTreeHelper.GetDpi(this).PixelsPerDip);
			uiPartName.InvalidateVisual();
		}

		/// <summary>
		/// Same label rebuild as a name change, run when the part's singer changes.
		/// </summary>
		private void RedrawSingerChangedPart(WIVSMMidiPart midiPart)
		{
			UIPartName? uiPartName = GetUIPartName(midiPart);
			if (uiPartName == null) return;

			Brush partNameBrush = PartNameBrush(midiPart.IsSelected);
			var typeface = new Typeface(FontFamily, FontStyle, FontWeight, FontStretch);

			uiPartName.FormattedName = new FormattedText(midiPart.DisplayPartName(), System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, partFontSize, partNameBrush, VisualTreeHelper.GetDpi(this).PixelsPerDip);
			uiPartName.InvalidateVisual();
		}
		private void RedrawDurationChangedNote(WIVSMNote note)
		{
			UINoteInPart? uiNote = GetUINoteInPart(note);
			if (uiNote == null) return;

			uiNote.DurationTick = note.DurationTick;
			uiNote.InvalidateVisual();
		}
		private void RedrawMovedNote(WIVSMNote note)
		{
			UINoteInPart? uiNote = GetUINoteInPart(note);
			if (uiNote == null) return;
			WIVSMMidiPart? midiPart = note.Parent;
			if (midiPart == null) return;

			// A note's position on the canvas is its part's start plus its own offset. For
			// example, a part at tick 1920 with a note at relative tick 480 gives 2400.
			uiNote.AbsPosTick = midiPart.AbsPosTick + note.RelPosTick;
			uiNote.InvalidateVisual();
		}
		private void RedrawNumberChangedNote(WIVSMNote note)
		{
			UINoteInPart? uiNote = GetUINoteInPart(note);
			if (uiNote == null) return;

			uiNote.Number = note.NoteNumber;
			uiNote.InvalidateVisual();
		}

		/// <summary>
		/// Only the preview background follows the new track colour; the note brush set when the
		/// preview was created stays as it is.
		/// </summary>
		private void RedrawRecordingPartColor(TrackEditorViewModel vm)
		{
			if (vm == null) return;

			foreach (UIRecordingPart uiPart in xRecordingNomineeCanvas.Children.OfType<UIRecordingPart>())
			{
				if (Track != null)
				{
					uiPart.Background = Track.GetUnselectedFillBrush();
				}
				uiPart.InvalidateVisual();
			}
		}

		/// <summary>
		/// Moves a part and everything drawn for it to the part's current start tick.
		/// </summary>
		private void MovePart(TrackEditorViewModel vm, WIVSMMidiPart midiPart)
		{
			// A part that was moved in from another lane has no visual here yet, so it is created
			// in full instead.
			if (!ExistUIMidiPart(midiPart))
			{
				InsertUIPart(vm, midiPart);
				return;
			}

			UIMidiPart? uiPart = GetUIMidiPart(midiPart);
			if (uiPart != null)
			{
				uiPart.AbsPosTick = midiPart.AbsPosTick;
				double posX = midiPart.AbsPosTick.Value * vm.WidthPerTick;
				Canvas.SetLeft(uiPart, posX);
			}

			foreach (UINoteInPart uiNote in GetUINotesInPart(midiPart))
			{
				var part = uiNote.Part;
				if (part != null)
				{
					var note = uiNote.Note;
					if (note != null)
					{
						uiNote.AbsPosTick = part.AbsPosTick + note.RelPosTick;
						uiNote.InvalidateVisual();
					}
				}
			}

			UIPartName? uiPartName = GetUIPartName(midiPart);
			if (uiPartName != null)
			{
				uiPartName.AbsPosTick = midiPart.AbsPosTick;
				double posX = midiPart.AbsPosTick.Value * vm.WidthPerTick;
				Canvas.SetLeft(uiPartName, posX);
			}
		}

		/// <summary>
		/// Builds the visual, the note visuals and the label for one model part; a part without a
		/// parent track is skipped.
		/// </summary>
		private void InsertUIPart(TrackEditorViewModel vm, WIVSMMidiPart part)
		{
			WIVSMMidiTrack? wivsmTrack = part.Parent;
			if (wivsmTrack == null) return;

			Brush background = part.IsSelected ? wivsmTrack.GetSelectedFillBrush() : wivsmTrack.GetUnselectedFillBrush();
			Pen framePen = new Pen(part.IsSelected ? partSelectedFrameBrush : wivsmTrack.GetUnselectedStrokeBrush(), partFrameThickness).SafeFreeze();
			Brush partNameBrush = PartNameBrush(part.IsSelected);

			VSMAbsTick absPosTick = part.AbsPosTick;
			// The left position comes from the view model's tick-to-view conversion, while the
			// width is the duration times the width per tick, less the gap.
			double left = vm.CalcTickToViewPosition(absPosTick);
			VSMRelTick durationTick = part.DurationTick;
			double width = durationTick.Value * vm.WidthPerTick;
			// Same gap rule as the layout pass: one tenth of the width, at most one pixel.
			double diff = Math.Min(width / 10, 1);

			var typeface = new Typeface(FontFamily, FontStyle, FontWeight, FontStretch);

			var uiPart = new UIMidiPart()
			{
				Part = part,
				AbsPosTick = absPosTick,
				DurationTick = durationTick,
				IsSelected = part.IsSelected,
				Progress = (part.NumNotes > 0) ? part.RendererProgress : VSMRendererProgressExtension.FullProgress,
				Width = width - diff,
				Height = UIMidiPartHeight,
				Background = background,
				FramePen = framePen,
				SnapsToDevicePixels = false,
			};
			// Progress is full for a part without notes, so an empty part is drawn as rendered.
			Canvas.SetLeft(uiPart, left);
			Canvas.SetTop(uiPart, partYMargin);
			// Note visuals are added after the part, so with equal ZIndex the canvas draws them on
			// top of it.
			xMidiCanvas.Children.Add(uiPart);

			// Setup
			vm.RendererProgressed += new EventHandler<RendererObserverProgressEventArgs>(uiPart.OnRendererProgressed);
			// These subscriptions have to be removed again; RemovePart and DrawTrackCanvas remove
			// them with delegates built the same way, which compare equal by target and method.
			vm.RendererCompleted += new EventHandler<RendererObserverCompleteEventArgs>(uiPart.OnRendererCompleted);

			foreach (WIVSMNote note in part.Notes)
			{
				InsertNote(vm, uiPart, note);
			}

			// The label lives on its own canvas at the same position and width as the part, so it
			// is laid out separately from the MIDI canvas.
			var uiPartName = new UIPartName()
			{
				Part = part,
				AbsPosTick = absPosTick,
				DurationTick = durationTick,
				Width = width - diff,
				FormattedName = new FormattedText(part.DisplayPartName(), System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, partFontSize, partNameBrush, VisualTreeHelper.GetDpi(this).PixelsPerDip),
				PartNameFontSize = partFontSize,
			};
			Canvas.SetLeft(uiPartName, left);
			Canvas.SetTop(uiPartName, partYMargin);
			xPartNameCanvas.Children.Add(uiPartName);
		}

		/// <summary>
		/// Adds one note visual on the MIDI canvas. It carries the part's width, height and
		/// duration so it can scale the note into the part.
		/// </summary>
		private void InsertNote(TrackEditorViewModel vm, UIMidiPart uiPart, WIVSMNote note)
		{
			// A null note or a note without a part or track returns here, so the null-forgiving
			// access below is never reached with null.
			var part = note?.Parent;
			if (part == null) return;
			var track = part.Parent;
			if (track == null) return;

			var uiNote = new UINoteInPart()
			{
				Note = note,
				AbsPosTick = uiPart.AbsPosTick + note!.RelPosTick,
				DurationTick = note.DurationTick,
				Number = note.NoteNumber,

				Part = uiPart.Part,
				PartDurationTick = uiPart.DurationTick,
				UIMidiPartWidth = uiPart.Width,
				UIMidiPartHeight = uiPart.Height,
				WidthPerTick = vm.WidthPerTick,
				Background = track.GetSelectedStrokeBrush(),
				SnapsToDevicePixels = false,
			};
			xMidiCanvas.Children.Add(uiNote);
		}

		/// <summary>
		/// Removes a part's visual, its notes and its label; anything not found on the canvas is
		/// skipped.
		/// </summary>
		private void RemovePart(TrackEditorViewModel vm, WIVSMMidiPart midiPart)
		{
			UIMidiPart? uiMidiPart = GetUIMidiPart(midiPart);
			if (uiMidiPart != null)
			{
				vm.RendererProgressed -= new EventHandler<RendererObserverProgressEventArgs>(uiMidiPart.OnRendererProgressed);
				vm.RendererCompleted -= new EventHandler<RendererObserverCompleteEventArgs>(uiMidiPart.OnRendererCompleted);
				xMidiCanvas.Children.Remove(uiMidiPart);
			}
			// The helper returns a separate list, so removing from the canvas during this loop
			// does not change what is being enumerated.
			foreach (UINoteInPart uiNote in GetUINotesInPart(midiPart))
			{
				xMidiCanvas.Children.Remove(uiNote);
			}
			UIPartName? uiPartName = GetUIPartName(midiPart);
			if (uiPartName != null)
				xPartNameCanvas.Children.Remove(uiPartName);
		}

		private void RemoveNote(WIVSMNote note)
		{
			UINoteInPart? uiNote = GetUINoteInPart(note);
			if (uiNote != null)
				xMidiCanvas.Children.Remove(uiNote);
		}

		/// <summary>
		/// Linear search returning the first part visual whose Part equals midiPart, or null; cost
		/// grows with the number of canvas children.
		/// </summary>
		private UIMidiPart? GetUIMidiPart(WIVSMMidiPart midiPart)
		{
			if (midiPart == null) return null;

			foreach (object uiElement in xMidiCanvas.Children)
			{
				if (uiElement is UIMidiPart uiPart)
				{
					if (uiPart.Part?.Equals(midiPart) ?? false)
					{
						return uiPart;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Same match as GetUIMidiPart, returning only whether a visual exists.
		/// </summary>
		private bool ExistUIMidiPart(WIVSMMidiPart midiPart)
		{
			foreach (object uiElement in xMidiCanvas.Children)
			{
				if (uiElement is UIMidiPart uiPart)
				{
					if (uiPart.Part?.Equals(midiPart) ?? false)
					{
						return true;
					}
				}
			}
			return false;
		}
		/// <summary>
		/// Label lookup on the part-name canvas; first match by Part equality, or null.
		/// </summary>
		private UIPartName? GetUIPartName(WIVSMMidiPart midiPart)
		{
			foreach (object uiElement in xPartNameCanvas.Children)
			{
				if (uiElement is UIPartName uiPartName)
				{
					if (uiPartName.Part?.Equals(midiPart) ?? false)
					{
						return uiPartName;
					}
				}
			}
			return null;
		}
		/// <summary>
		/// Collects every note visual of the part into a new list on each call.
		/// </summary>
		private List<UINoteInPart> GetUINotesInPart(WIVSMMidiPart midiPart)
		{
			var result = new List<UINoteInPart>();

			foreach (object uiElement in xMidiCanvas.Children)
			{
				if (uiElement is UINoteInPart uiNote)
				{
					if (uiNote.Part?.Equals(midiPart) ?? false)
					{
						result.Add(uiNote);
					}
				}
			}
			return result;
		}
		/// <summary>
		/// First note visual whose Note equals the given note, or null.
		/// </summary>
		private UINoteInPart? GetUINoteInPart(WIVSMNote note)
		{
			foreach (object uiElement in xMidiCanvas.Children)
			{
				if (uiElement is UINoteInPart uiNote)
				{
					if (uiNote.Note?.Equals(note) ?? false)
					{
						return uiNote;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Same match as GetUINoteInPart; used to avoid drawing a note twice on repeated insert
		/// notifications.
		/// </summary>
		private bool IsExistUINoteInPart(WIVSMNote note)
		{
			foreach (object uiElement in xMidiCanvas.Children)
			{
				if (uiElement is UINoteInPart uiNote)
				{
					if (uiNote.Note?.Equals(note) ?? false)
					{
						return true;
					}
				}
			}
			return false;
		}

		#endregion
	}
}
