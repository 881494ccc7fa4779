/*
 * Asks for a rest length in a dialog pre-filled with the current beat time. When the dialog is
 * confirmed, the rest is inserted at the editor's song position.
 */
using System.Linq;

using Ralleria.VOCALOID.Analytics;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.MusicalEditor

{
    /// <summary>
    /// 休符挿入を行うコマンドを実装したクラスです。
    /// </summary>
    public class InsertRestCommand : DelegateCommand
    {
        public InsertRestCommand()
        {
            Set(CanExecuteBody, ExecuteBody);
        }

        private bool CanExecuteBody(object parameter)
        {
            // The command needs at least one note in the active part.
            return MusicalEditorVM?.ActivePart?.Notes.Any() == true;
        }

        private void ExecuteBody(object parameter)
        {
            if (MainWindow is not { } mainWindow ||
                MainVM is not { } mainvm ||
                MusicalEditorVM is not { } mevm)
            {
                return;
            }

            InsertRestDlg dialog = new()
            {
                Owner = mainWindow,
                SongPositionText = mainvm.BeatTime.ToDisplayString()
            };
            // The analytics report below is sent whether or not the dialog was confirmed.
            if (dialog.ShowDialog() == true)
            {
                // The dialog's rest value is wrapped in a new instance of the parameter type that
                // InsertRest expects.
                mevm.InsertRest(mevm.SongPosition, new(dialog.InsertRestValue));
            }

            // Google Analyticsへレポート送信
            AnalyticsController.Instance.SendExecuteCommand(CommandLibrary.InsertRestCommand.Name);
        }
    }
}
