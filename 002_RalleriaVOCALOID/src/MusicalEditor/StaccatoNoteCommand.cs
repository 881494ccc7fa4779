/*
 * Applies staccato through a dialog bound to the musical editor view model. The type chosen is
 * passed to StaccatoNote only when the dialog is confirmed, and the analytics report is sent
 * either way.
 */
using System.Linq;

using Ralleria.VOCALOID.Analytics;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.MusicalEditor

{
    /// <summary>
    /// スタカートを行うコマンドを実装したクラスです。
    /// </summary>
    public class StaccatoNoteCommand : DelegateCommand
    {
        public StaccatoNoteCommand()
        {
            Set(CanExecuteBody, ExecuteBody);
        }

        private bool CanExecuteBody(object parameter)
        {
            return MusicalEditorVM?.ActivePart?.Notes.Any() == true;
        }

        private void ExecuteBody(object parameter)
        {
            if (MainWindow is not { } mainWindow ||
                MusicalEditorVM is not { } mevm)
            {
                return;
            }

            // The view model becomes the dialog's data context, so the dialog can bind to it
            // directly.
            var dlg = new StaccatoNoteDlg()
            {
                Owner = mainWindow,
                DataContext = mevm,
            };

            if (dlg.ShowDialog() == true)
            {
                mevm.StaccatoNote(dlg.SelectedType);
            }


            // Google Analyticsへレポート送信
            AnalyticsController.Instance.SendExecuteCommand(CommandLibrary.StaccatoNoteCommand.Name);
        }
    }
}
