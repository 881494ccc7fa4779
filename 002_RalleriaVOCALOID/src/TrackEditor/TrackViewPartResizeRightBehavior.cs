/*
 * Drags the right edge of one or more parts in the track view. While the mouse moves, each nominee
 * on xPartNomineeCanvas previews a new duration from the pointer's tick offset against the grabbed
 * part's end. On release, changed MIDI parts are resized first. Audio parts are then
 * time-stretched through the offline controller when Alt is held over an audio part, or plainly
 * resized otherwise, all in one transaction. Releasing or losing capture clears the nominees,
 * returns to Idle and resets the cursor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ralleria.VOCALOID.WaveEditor;
using Ralleria.VOCALOID.VSM;
using System.Windows;
using System.Windows.Input;
using Ralleria.VOCALOID.WOR;
using Ralleria.VOCALOID.Properties;

namespace Ralleria.VOCALOID.TrackEditor;

public class TrackViewPartResizeRightBehavior : TrackViewPartResizeBehaviorBase
{
	protected override void OnAttached()
	{
		base.OnAttached();
		AssociatedObject.MouseMove += new MouseEventHandler(OnMouseMove);
		AssociatedObject.MouseLeftButtonUp += new MouseButtonEventHandler(OnMouseLeftButtonUp);
		AssociatedObject.LostMouseCapture += new MouseEventHandler(OnLostMouseCapture);
	}

	protected override void OnDetaching()
	{
		base.OnDetaching();
		AssociatedObject.MouseMove -= new MouseEventHandler(OnMouseMove);
		AssociatedObject.MouseLeftButtonUp -= new MouseButtonEventHandler(OnMouseLeftButtonUp);
		AssociatedObject.LostMouseCapture -= new MouseEventHandler(OnLostMouseCapture);
	}

	private void OnMouseMove(object sender, MouseEventArgs args)
	{
		if (Mode != TrackViewBehaviorBase.BehaviorMode.PartResizeRight)
		{
			return;
		}
		TrackEditorViewModel vM = TrackViewBehaviorBase.VM;
		if (vM == null)
		{
			return;
		}
		WIVSMSequence vSMSequence = vM.VSMSequence;
		if (vSMSequence == null)
		{
			return;
		}
		UIPartBase targetUIPart = TrackViewBehaviorBase.TargetUIPart;
		if (targetUIPart == null)
		{
			return;
		}
		WIVSMPart part = targetUIPart.Part;
		if (part == null)
		{
			return;
		}
		WIVSMAudioPart wIVSMAudioPart = part as WIVSMAudioPart;
		// Alt over an audio part selects time-stretching, which the cursor shows; the same test
		// picks the stretch preview below.
		if (Keyboard.Modifiers == ModifierKeys.Alt && wIVSMAudioPart != null)
		{
			AssociatedObject.Cursor = VocCursors.TimeStretch;
		}
		else
		{
			AssociatedObject.Cursor = Cursors.SizeWE;
		}
		Point position = args.GetPosition((IInputElement)TrackViewBehaviorBase.TargetTrackControlCanvasGrid);
		// val2 is the snapped pointer tick minus the grabbed part's end. For example, an end at
		// 1920 and a pointer snapped to 2400 give +480, which is added to every nominee's original
		// duration so that all selected parts grow together.
		VSMAbsTick val = vM.CalcViewPositionToTick(position.X, QuantizeStrategy.Nearest);
		VSMAbsTick val2 = val - part.AbsEndTick.Value;
		WIVSMTimeSig timeSig = vSMSequence.GetTimeSig(val, true, false);
		int ticksPerMeasure = vSMSequence.GetTicksPerMeasure(timeSig);
		// The minimum duration is one quantize step in the measure under the pointer, or
		// minPartTick when quantize is off.
		VSMRelTick val3 = (VSMRelTick)((vM.Quantize == QuantizeTypeEnum.Off) ? Design.Sequence.minPartTick : MainViewModel.GetTickPerQuantize(vM.Quantize, ticksPerMeasure));
		foreach (object child in AssociatedObject.xPartNomineeCanvas.Children)
		{
			if (!(child is UINomineePart uINomineePart))
			{
				continue;
			}
			WIVSMPart part2 = uINomineePart.Part;
			if (part2 == null)
			{
				continue;
			}
			WIVSMAudioPart wIVSMAudioPart2 = part2 as WIVSMAudioPart;
			if (wIVSMAudioPart2 != null && Keyboard.Modifiers == ModifierKeys.Alt && wIVSMAudioPart != null)
			{
				// The offset duration gives a stretch ratio, and the previewed length is rebuilt
				// in ticks from the clip's seconds times that ratio, so the preview matches the
				// clamped stretch.
				VSMAbsTick newAbsEndTick = uINomineePart.OriginalDurationTick + val2;
				double timeStretchMagnification = GetTimeStretchMagnification(wIVSMAudioPart2, newAbsEndTick.Value);
				VSMRelTick val4 = vSMSequence.GetTickFromTime(wIVSMAudioPart2.AbsBeginTick, wIVSMAudioPart2.DurationSec * timeStretchMagnification) - wIVSMAudioPart2.AbsPosTick;
				val4 = VSMRelTick.Min(val4, vM.SongEndTick - part2.AbsBeginTick);
				uINomineePart.DurationTick = val4;
			}
			else
			{
				// A plain resize keeps at least val3. Both branches then cap the duration so the
				// part never ends past SongEndTick.
				VSMRelTick val5 = VSMRelTick.Max(uINomineePart.OriginalDurationTick + val2.Value, val3);
				val5 = VSMRelTick.Min(val5, vM.SongEndTick - part2.AbsBeginTick);
				uINomineePart.DurationTick = val5;
			}
			uINomineePart.InvalidateVisual();
		}
		Point position2 = args.GetPosition((IInputElement)AssociatedObject);
		vM.HorizontalDragScroll = position2.X;
	}

	private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs args)
	{
		if (Mode != TrackViewBehaviorBase.BehaviorMode.PartResizeRight)
		{
			return;
		}
		WIVSMSequence vsmSequence = TrackViewBehaviorBase.VM?.VSMSequence;
		if (vsmSequence == null || TrackViewBehaviorBase.TargetUIPart == null)
		{
			EndResize();
			return;
		}
		bool isAudioPart = TrackViewBehaviorBase.TargetUIPart.Part is WIVSMAudioPart;
		// One transaction covers every resize and is disposed explicitly on each path; for
		// time-stretching, that happens inside the completion delegate.
		Transaction trans = new Transaction(vsmSequence);
		foreach (object child in AssociatedObject.xPartNomineeCanvas.Children)
		{
			UINomineePart uINomineePart = child as UINomineePart;
			// Skips children that are not nominees, parts whose duration did not change, and
			// non-MIDI parts. MIDI parts are resized by the tick difference before any audio
			// handling.
			if (uINomineePart?.Part == null || uINomineePart.OriginalDurationTick == uINomineePart.DurationTick || uINomineePart.Part.Type != VSMPartType.Midi)
			{
				continue;
			}
			WIVSMMidiPart wIVSMMidiPart = new WIVSMMidiPart(uINomineePart.Part);
			trans.Result = ResizeRightMidiPart(wIVSMMidiPart, uINomineePart.DurationTick - uINomineePart.OriginalDurationTick);
			if (!trans.Result)
			{
				trans.Dispose();
				EndResize();
				return;
			}
		}
		// Checks the keys held at release, so letting go of Alt before release gives a plain
		// resize.
		if (Keyboard.Modifiers == ModifierKeys.Alt && isAudioPart)
		{
			List<WIVSMAudioPart> list = new List<WIVSMAudioPart>();
			Dictionary<WIVSMAudioPart, double> magDictionary = new Dictionary<WIVSMAudioPart, double>();
			foreach (object child2 in AssociatedObject.xPartNomineeCanvas.Children)
			{
				UINomineePart uINomineePart2 = child2 as UINomineePart;
				if (uINomineePart2?.Part != null && uINomineePart2.OriginalDurationTick != uINomineePart2.DurationTick && uINomineePart2.Part.Type == VSMPartType.Audio)
				{
					WIVSMAudioPart wIVSMAudioPart = new WIVSMAudioPart(uINomineePart2.Part);
					list.Add(wIVSMAudioPart);
					// The ratio comes from the final previewed duration. A ratio of 0.0, returned
					// when the sequence is missing, makes the delegate below report false instead
					// of stretching.
					magDictionary[wIVSMAudioPart] = GetTimeStretchMagnification(wIVSMAudioPart, uINomineePart2.DurationTick.Value);
				}
			}
			new OfflineController().ApplyVoiceChangeAndPitchShiftWithOriginalProcess(trans, list, (WIVSMAudioPart part) => (bool?)(magDictionary[part] != 0.0 && OfflineProcessor.ApplyTimeStretch(vsmSequence, part, magDictionary[part]).IsSuccess), delegate(Transaction trans, OfflineProcessor.Result result)
			{
				trans.Dispose();
				if (!result.IsSuccess)
				{
					MessageBoxDeliverer.GeneralError(Resources.MsgBox_Resize_Part_Error);
				}
				EndResize();
			});
			// Cleanup is left to the completion delegate above.
			return;
		}
		foreach (object child3 in AssociatedObject.xPartNomineeCanvas.Children)
		{
			UINomineePart uINomineePart3 = child3 as UINomineePart;
			if (uINomineePart3?.Part != null && uINomineePart3.OriginalDurationTick != uINomineePart3.DurationTick && uINomineePart3.Part.Type == VSMPartType.Audio)
			{
				WIVSMAudioPart wIVSMAudioPart2 = new WIVSMAudioPart(uINomineePart3.Part);
				trans.Result = ResizeRightAudioPart(wIVSMAudioPart2, uINomineePart3.DurationTick - uINomineePart3.OriginalDurationTick);
				if (!trans.Result)
				{
					// Stops at the first failing audio part; the false Result then brings up the
					// error message after disposal.
					break;
				}
			}
		}
		trans.Dispose();
		if (!trans.Result)
		{
			MessageBoxDeliverer.GeneralError(Resources.MsgBox_Resize_Part_Error);
		}
		EndResize();

		// Cleanup shared by every exit of the release handler: it drops the nominees, resets the
		// mode and cursor, and releases capture.
		void EndResize()
		{
			AssociatedObject.xPartNomineeCanvas.Children.Clear();
			Mode = TrackViewBehaviorBase.BehaviorMode.Idle;
			AssociatedObject.Cursor = null;
			AssociatedObject.ReleaseMouseCapture();
		}
	}

	private void OnLostMouseCapture(object sender, MouseEventArgs args)
	{
		if (Mode != TrackViewBehaviorBase.BehaviorMode.PartResizeRight)
		{
			return;
		}
		// Matches EndResize except for releasing capture, which is already gone when this event
		// fires.
		AssociatedObject.xPartNomineeCanvas.Children.Clear();
		Mode = TrackViewBehaviorBase.BehaviorMode.Idle;
		AssociatedObject.Cursor = null;
	}

	private static double GetTimeStretchMagnification(WIVSMAudioPart audioPart, long partLength)
	{
		WIVSMSequence wIVSMSequence = TrackViewBehaviorBase.VM?.VSMSequence;
		if (wIVSMSequence == null || audioPart == null)
		{
			return 0.0;
		}
		// The ratio is the seconds the part would span at the new tick length divided by the
		// clip's own duration, clamped to the renderer's range. For example, 6 s over a 4 s clip
		// gives 1.5 when that lies within the range.
		double timeFromTick = wIVSMSequence.GetTimeFromTick(audioPart.AbsBeginTick, audioPart.AbsBeginTick + partLength);
		return Math.Clamp(timeFromTick / audioPart.DurationSec, (double)TimeStretchRenderer.MinBpmMag, (double)TimeStretchRenderer.MaxBpmMag);
	}
}
