/*
 * Joins the selected notes of the active track through the view model's JointNote, then reports
 * the command under the join-events name.
 */
using Ralleria.VOCALOID.Analytics;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.MusicalEditor

{
    /// <summary>
    /// ノート結合を行うコマンドを実装したクラスです。
    /// </summary>
    public class JoinNotesCommand : DelegateCommand
    {
        public JoinNotesCommand()
        {
            Set(CanExecuteBody, ExecuteBody);
        }

        private bool CanExecuteBody(object parameter)
        {
            // A single selected note leaves nothing to join, so the count must exceed one.
            return MusicalEditorVM?.ActiveTrack is { } activeTrack &&
                1 < activeTrack.SelectedNotes.Count;
        }

        private void ExecuteBody(object parameter)
        {
            if (MusicalEditorVM is not { } mevm)
            {
                return;
            }

            mevm.JointNote();

            // Google Analyticsへレポート送信
            AnalyticsController.Instance.SendExecuteCommand(CommandLibrary.JoinEventsCommand.Name);
        }
    }
}
