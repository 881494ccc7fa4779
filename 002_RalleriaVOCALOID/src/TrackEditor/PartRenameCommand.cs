/*
 * Starts inline renaming of the single selected part. The track view's rename text box is placed
 * over the part, filled with the part name, shown and given focus. The box is positioned in the
 * track view's content coordinates: X comes from the part's start tick and Y from the stacked
 * heights of the tracks above the part's track.
 */
using System.Collections.Generic;
using System.Windows;
using Ralleria.VOCALOID.Analytics;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor
{
    /// <summary>
    /// パートリネーム
    /// </summary>
    public class PartRenameCommand
    : DelegateCommand
    {
        public PartRenameCommand()
            => Set(CanExecuteBody, ExecuteBody);

        private bool CanExecuteBody(object? parameter)
        {
            var parts = VSMSequence?.SelectedParts;
            if (parts is null) return false;
            return (1 == parts.Count);
        }

        private void ExecuteBody(object? parameter)
        {
            if (VSMSequence is not WIVSMSequence seq) return;
            if (seq.SelectedParts is not List<WIVSMPart> parts) return;
            if (TrackEditorVM is not TrackEditorViewModel vm) return;
            if (vm.TrackView?.xRenamePartTextBox is not RenamePartTextBox tb) return;
            // Renaming works on exactly one part, the same count that CanExecuteBody requires.
            if (1 != parts.Count) return;

            // コントロール(TextBox)を移動
            WIVSMPart part = parts[0];
            // X is the part's absolute start tick times pixels per tick; tick 960 at 0.5 gives
            // 480.
            double x = part.AbsBeginTick.Value * vm.WidthPerTick;
            double y = 0;
            // Adds the height of every unfolded lane of each track above the part's track, each
            // scaled by the vertical zoom and normalised; for a part on the third track, these are
            // the lanes of the first two tracks. If the parent track is never matched, y ends at
            // the height of all tracks.
            foreach (var track in seq.Tracks)
            {
                if (track.Equals(part.Parent)) break;
                if (!track.IsFoldedTrackLane)
                    y += TrackEditorViewModel.NormalizeTrackHeight(track.HeightTrackLane * vm.SliderVerticalZoom);
                if (!track.IsFoldedPanpotLane)
                    y += TrackEditorViewModel.NormalizeTrackHeight(track.HeightPanpotLane * vm.SliderVerticalZoom);
                if (!track.IsFoldedVolumeLane)
                    y += TrackEditorViewModel.NormalizeTrackHeight(track.HeightVolumeLane * vm.SliderVerticalZoom);
            }
            tb.Margin = new Thickness(x, y, 0, 0);

            // パートからテキストを取得
            tb.Part = part;
            // The box needs to be visible before Focus, because WPF does not focus an element that
            // is not visible.
            tb.Text = part.Name;

            // コントロールを表示
            tb.Visibility = Visibility.Visible;

            // コントロールにフォーカス
            tb.Focus();
        }
    }
}
