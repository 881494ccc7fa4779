/*
 * Enables duplication only while the active track has a selected note, and hands the work to the
 * musical editor view model's Duplicate method.
 */
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.MusicalEditor

{
    /// <summary>
    /// 複製を行うコマンドを実装したクラスです。
    /// </summary>
    public class EditDuplicateCommand : DelegateCommand
    {
        public EditDuplicateCommand()
        {
            Set(CanExecuteBody, ExecuteBody);
        }

        private bool CanExecuteBody(object parameter)
        {
            return MusicalEditorVM?.ActiveTrack?.HasSelectedNote == true;
        }

        private void ExecuteBody(object parameter)
        {
            MusicalEditorVM?.Duplicate();
        }
    }
}
