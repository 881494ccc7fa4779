using System;
using System.IO;
using Microsoft.Win32;
using Ralleria.VOCALOID.Properties;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// 編集履歴(元に戻す・やり直す)と SMF への書き出し。シーケンスの編集履歴はエンジンが持ち、
    /// Transaction が確定した編集ごとに 1 段積まれる。
    /// </summary>
    public partial class MainViewModel
    {
        public static DelegateCommand EditUndoCommand { get; private set; } = new EditUndoCommand();

        public static DelegateCommand EditRedoCommand { get; private set; } = new EditRedoCommand();

        public static DelegateCommand FileExportMidiCommand { get; private set; } = new FileExportMidiCommand();

        /// <summary>
        /// 最後に確定した編集を取り消す。取り消せる編集が無ければ false。
        /// </summary>
        public bool Undo()
        {
            if (VSMSequence is not { } vsmSequence || !vsmSequence.CanUndo())
            {
                return false;
            }
            vsmSequence.Undo();
            Transaction.SetDirty();
            return true;
        }

        /// <summary>
        /// 取り消した編集をやり直す。やり直せる編集が無ければ false。
        /// </summary>
        public bool Redo()
        {
            if (VSMSequence is not { } vsmSequence || !vsmSequence.CanRedo())
            {
                return false;
            }
            vsmSequence.Redo();
            Transaction.SetDirty();
            return true;
        }

        /// <summary>
        /// 書き出し先と歌詞の文字コードを尋ねて、シーケンスを SMF に書き出す。取り消されたら false。
        /// 文字コードはファイルの種類の選択(UTF-8 / Shift_JIS)で選ぶ。
        /// </summary>
        public bool ExportMidi()
        {
            if (Document is not { } document || Sequence is not { } sequence)
            {
                return false;
            }
            string[] smfFilter = Resources.FileDlg_SMF_Filter.Split('|');
            string description = smfFilter[0];
            string pattern = smfFilter.Length > 1 ? smfFilter[1] : "*.mid";
            var initialDirectory = document.LastDirectoryUri?.LocalPath;
            var dialog = new SaveFileDialog
            {
                Title = Resources.ExportSMFDlg_Title,
                Filter = $"{description} - {Resources.FileDlg_Encoding}: {Resources.FileDlg_Encoding_Utf8}|{pattern}"
                    + $"|{description} - {Resources.FileDlg_Encoding}: {Resources.FileDlg_Encoding_ShiftJis}|{pattern}",
                FilterIndex = 1,
                FileName = document.Name,
                DefaultExt = ".mid",
                InitialDirectory = Directory.Exists(initialDirectory) ? initialDirectory : Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
            };
            if (dialog.ShowDialog(MainWindow) != true)
            {
                return false;
            }
            var encoding = dialog.FilterIndex == 2 ? VSMEncoding.ShiftJIS : VSMEncoding.Utf8;
            if (!sequence.SaveSMF(dialog.FileName, encoding))
            {
                MessageBoxDeliverer.GeneralError(Resources.MsgBox_Save_Sequence_Error);
                return false;
            }
            document.AssignLastDirectoryPath(dialog.FileName);
            return true;
        }
    }

    /// <summary>
    /// 「編集」 → 「元に戻す」
    /// </summary>
    public class EditUndoCommand : DelegateCommand
    {
        public EditUndoCommand()
        {
            Set(parameter => VSMSequence?.CanUndo() ?? false, parameter => MainVM?.Undo());
        }
    }

    /// <summary>
    /// 「編集」 → 「やり直す」
    /// </summary>
    public class EditRedoCommand : DelegateCommand
    {
        public EditRedoCommand()
        {
            Set(parameter => VSMSequence?.CanRedo() ?? false, parameter => MainVM?.Redo());
        }
    }

    /// <summary>
    /// 「ファイル」 → 「SMF の書き出し」
    /// </summary>
    public class FileExportMidiCommand : DelegateCommand
    {
        public FileExportMidiCommand()
        {
            Set(parameter => VSMSequence != null, parameter => MainVM?.ExportMidi());
        }
    }
}
