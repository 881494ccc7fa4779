/*
 * Command that joins the selected MIDI parts through the track editor view model and reports the
 * run to analytics. It is enabled only after rendering has finished, when no audio track has a
 * selected audio part, and when some MIDI track has at least two selected parts.
 */
using System;
using System.Linq;
using Ralleria.VOCALOID.Analytics;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor
{
	public class JoinPartsCommand : DelegateCommand
	{
		public JoinPartsCommand() : base()
		{
			Set(CanExecuteBody, ExecuteBody);
		}

		private bool CanExecuteBody(object parameter)
		{
			if (VSMSequence == null || !VSMSequence.IsFinishedRendering)
				return false;

			// トラック 合成未実施
			var audioTrack = VSMSequence.AudioTracks.FirstOrDefault(audioTrack => 1 <= audioTrack.SelectedAudioParts.Count);
			if (audioTrack != null)
				return false;

			// トラック 音声選択件数 0件
			// トラック 楽譜パート選択件数 2件以上
			var midiTrack = VSMSequence.MidiTracks.FirstOrDefault(midiTrack => 2 <= midiTrack.SelectedMidiParts.Count);
			if (midiTrack != null)
				return true;

			// 全トラック 音声パート、楽譜パートいずれも 選択件数 1件以下
			return false;
		}

		private void ExecuteBody(object parameter)
		{
			TrackEditorVM?.JoinMidiParts();
			// Analytics receives the command library's JoinEventsCommand name.
			AnalyticsController.Instance.SendExecuteCommand(CommandLibrary.JoinEventsCommand.Name);
		}
	}
}
