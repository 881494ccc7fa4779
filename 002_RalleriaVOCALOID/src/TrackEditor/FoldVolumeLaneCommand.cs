/*
 * Toggles the volume lane fold flag of the track given as the command parameter, then has the
 * track editor view model refresh with LaneFoldChanged; any other parameter does nothing.
 */
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.TrackEditor
{
    /// <summary>
    /// VelocityLaneの折りたたみを切り替えます
    /// </summary>
    public class FoldVolumeLaneCommand
    : DelegateCommand
    {
        public FoldVolumeLaneCommand() => Set(ExecuteBody);

        private void ExecuteBody(object? parameter)
        {
            if (parameter is not WIVSMTrack track) return;
            if (TrackEditorVM is not TrackEditorViewModel vm) return;

            track.IsFoldedVolumeLane = !track.IsFoldedVolumeLane;
            vm.DoUpdateView(this, UpdateViewTypeFlag.LaneFoldChanged, null, track);
        }
    }
}
