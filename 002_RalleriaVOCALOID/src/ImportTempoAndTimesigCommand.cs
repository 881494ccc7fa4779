/*
 * Lets the user choose a MIDI file from an open-file dialog and passes its path to the main view
 * model, which imports tempo and time signatures. The dialog starts in the document's last-used
 * directory and falls back to My Documents. After a successful dialog, the chosen file's location
 * is recorded as the new last directory.
 */
using Microsoft.Win32;
using System;
using System.IO;

namespace Ralleria.VOCALOID {
    /// <summary>
    /// 「テンポ・拍子の読込み + MIDIの取込み」 メニューコマンド
    /// </summary>
    public class ImportTempoAndTimeSigCommand : DelegateCommand {

        /// <summary>
        /// 「テンポ・拍子の読込み + MIDIの取込み」 メニューコマンド のコンストラクタ
        /// </summary>
        public ImportTempoAndTimeSigCommand() {
            Set(CanExecuteBody, ExecuteBody);
        }

        /// <summary>
        /// 現在のシーケンスが存在するか
        /// </summary>
        /// <returns>CanExecuteBodyテストに対する結果</returns>
        private bool CanExecuteBody(object? parameter) {
            return VSMSequence != null;
        }

        /// <summary>
        /// 「テンポ・拍子の読込み + MIDIの取込み」 メニューコマンド のメイン処理
        /// </summary>
        private void ExecuteBody(object? parameter) {
            var docu = Document;
            if (docu == null) {
                return;
            }
            var window = MainWindow;
            if (window == null) {
                return;
            }
            var mainVM = MainVM;
            if (mainVM == null) {
                return;
            }
            mainVM.ClearTemporarySettings();

            var myDocuments = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            string initialDir;
            {
                var localPath1 = docu.LastDirectoryUri?.LocalPath;
                // Example: a remembered path that is empty, or one that has since been deleted,
                // both fall back to My Documents. Only an existing directory is reused.
                initialDir = string.IsNullOrEmpty(localPath1) ? myDocuments : Directory.Exists(localPath1) ? localPath1 : myDocuments;
            }
            var dlg = new OpenFileDialog {
                Filter = Properties.Resources.FileDlg_SMF_Filter,
                FilterIndex = 0,
                InitialDirectory = initialDir
            };
            if (dlg.ShowDialog(window) == false) {
                return;
            }

            mainVM.ImportTempoAndTimeSig(dlg.FileName);
            // The last directory is updated only after the import call, so cancelling the dialog
            // leaves it unchanged.
            docu.AssignLastDirectoryPath(dlg.FileName);
        }
    }
}
