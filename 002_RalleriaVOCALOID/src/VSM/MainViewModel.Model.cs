using System;
using System.IO;
using System.Linq;
using System.Windows;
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

        public static DelegateCommand ImportMidiCommand { get; private set; } = new ImportMidiCommand();

        public static DelegateCommand ImportAudioCommand { get; private set; } = new ImportAudioCommand();

        public static DelegateCommand ImportVprCommand { get; private set; } = new ImportProjectCommand(() => Resources.FileDlg_VPR_Filter);

        public static DelegateCommand ImportVsqxCommand { get; private set; } = new ImportProjectCommand(() => Resources.FileDlg_VSQX_Filter);

        public static DelegateCommand ImportPpsfCommand { get; private set; } = new ImportProjectCommand(() => Resources.FileDlg_PPSF_Filter);

        /// <summary>
        /// 最後に確定した編集を取り消す。取り消せる編集が無ければ false。
        /// </summary>
        public bool Undo()
        {
            // Returns false when there is no sequence as well as when there is nothing to undo.
            if (VSMSequence is not { } vsmSequence || !vsmSequence.CanUndo())
            {
                return false;
            }
            vsmSequence.Undo();
            // Undo and redo change the sequence, so the document is marked modified.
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
            // The filter resource holds "description|pattern". When no pattern is given, *.mid is
            // used.
            string[] smfFilter = Resources.FileDlg_SMF_Filter.Split('|');
            string description = smfFilter[0];
            string pattern = smfFilter.Length > 1 ? smfFilter[1] : "*.mid";
            var initialDirectory = document.LastDirectoryUri?.LocalPath;
            // Both entries share one pattern and differ only by encoding. FilterIndex is 1-based:
            // 1 is UTF-8 and 2 is Shift_JIS.
            var dialog = new SaveFileDialog
            {
                Title = Resources.ExportSMFDlg_Title,
                Filter = $"{description} - {Resources.FileDlg_Encoding}: {Resources.FileDlg_Encoding_Utf8}|{pattern}"
                    + $"|{description} - {Resources.FileDlg_Encoding}: {Resources.FileDlg_Encoding_ShiftJis}|{pattern}",
                FilterIndex = UserSettings.Instance.EncodingOfSmfExport == VSMEncoding.ShiftJIS ? 2 : 1,
                FileName = document.Name,
                DefaultExt = ".mid",
                InitialDirectory = Directory.Exists(initialDirectory) ? initialDirectory : Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
            };
            if (dialog.ShowDialog(MainWindow) != true)
            {
                return false;
            }
            // The encoding comes from the file type the user picked, not from the stored setting.
            var encoding = dialog.FilterIndex == 2 ? VSMEncoding.ShiftJIS : VSMEncoding.Utf8;
            if (!sequence.SaveSMF(dialog.FileName, encoding))
            {
                MessageBoxDeliverer.GeneralError(Resources.MsgBox_Save_Sequence_Error);
                return false;
            }
            // The directory and encoding are remembered only after a successful save.
            document.AssignLastDirectoryPath(dialog.FileName);
            UserSettings.Instance.RegisterEncodingOfSmfExport(encoding);
            return true;
        }
        /// <summary>
        /// 別のプロジェクト(vpr、vsqx、ppsf)を選んで、そのトラックをこのシーケンスの末尾に複製する。
        /// 設定ダイアログで選べば、テンポと拍子もそのプロジェクトのものに置き換える。
        /// エディションのトラック数の制限を超える分は取り込まない(そこで止めて知らせる)。
        /// </summary>
        public void ImportProject(string filter)
        {
            if (Sequence is not { } sequence || VSMSequence is not { } vsmSequence)
            {
                return;
            }
            var openDialog = new OpenFileDialog { Filter = filter };
            if (openDialog.ShowDialog(MainWindow) != true)
            {
                return;
            }
            var settingsDialog = new ImportSettingsDlg
            {
                Owner = MainWindow,
                ShouldImportTempoAndTimeSig = UserSettings.Instance.ShouldImportTempoAndTimeSig,
            };
            // Only an explicit false cancels. A null result still goes ahead with the import.
            if (settingsDialog.ShowDialog() == false)
            {
                return;
            }
            // Once the file has loaded, the imported sequence is always closed by the finally
            // block below, including on the early return.
            var (result, _) = sequence.LoadProjectSequenceFile(openDialog.FileName, out var imported);
            if (result != Sequence.LoadResult.Success || imported == null)
            {
                MessageBoxDeliverer.GeneralError(Resources.MsgBox_Open_Sequence_Error);
                return;
            }
            bool importTempo = settingsDialog.ShouldImportTempoAndTimeSig;
            try
            {
                // All tracks and the tempo change go into one transaction. Setting Result to false
                // before returning marks the whole import as failed.
                using (var transaction = new Transaction(vsmSequence))
                {
                    foreach (var track in imported.Tracks)
                    {
                        // The edition's track limit is checked per track. Tracks already added
                        // stay, the loop stops at the first track that cannot be added, and tempo
                        // is still replaced if chosen.
                        bool canAdd = track.Type == VSMTrackType.Audio ? vsmSequence.CanAddAudioTrack : vsmSequence.CanAddMidiTrack;
                        if (!canAdd)
                        {
                            MessageBoxDeliverer.GeneralError(Resources.MsgBox_Open_Sequence_LiteLimitedTrackDeletion);
                            break;
                        }
                        // New tracks are appended after the last existing track.
                        var newTrack = vsmSequence.DuplicateTrack(vsmSequence.NumTrack, track, out string errorMessage);
                        // The track and every one of its parts need an effect block. Without an
                        // effect engine this test is also true, so the import fails.
                        if (newTrack == null
                            || App.EffectEngine?.AddEffectBlockIfNoExist(newTrack) is null
                            || newTrack.Parts.Any(part => App.EffectEngine?.AddEffectBlockIfNoExist(part) is null))
                        {
                            transaction.Result = false;
                            // The engine's own message takes precedence over the generic one.
                            MessageBoxDeliverer.GeneralError(string.IsNullOrEmpty(errorMessage) ? Resources.MsgBox_Add_Track_Error : errorMessage);
                            return;
                        }
                    }
                    if (importTempo)
                    {
                        ReplaceTempoAndTimeSig(vsmSequence, imported);
                    }
                }
            }
            finally
            {
                imported.Close();
            }
            // This is reached after a completed import or a stop at the track limit. It is skipped
            // when a track fails to duplicate.
            UserSettings.Instance.RegisterShouldImportTempoAndTimeSig(importTempo);
            if (importTempo)
            {
                // The tempo info is rebuilt and the view refreshed only after the transaction
                // block has closed.
                App.EffectEngine?.RecreateTempoInfo(sequence);
                UpdateViewModel(UpdateViewModelKind.ImportedTempoTimeSig, null);
            }
        }

        /// <summary>
        /// SMF を選んで、ソングポジションに読み込む(取り込みの設定はドロップのときと同じダイアログで尋ねる)。
        /// アクティブトラックが MIDI トラックならそのトラックに、そうでなければ新しいトラックに読み込む。
        /// </summary>
        public void ImportMidi()
        {
            if (Sequence is null)
            {
                return;
            }
            var openDialog = new OpenFileDialog { Filter = Resources.FileDlg_SMF_Filter };
            if (openDialog.ShowDialog(MainWindow) != true)
            {
                return;
            }
            // This is null when the active track is not a MIDI track, and then the file goes into
            // a new track. A MIDI track also locks the track type in the dialog.
            var track = ActiveTrack as WIVSMMidiTrack;
            var settingsDialog = new ImportSMFSettingsDlg
            {
                Owner = MainWindow,
                ShouldImportTempoAndTimeSig = UserSettings.Instance.ShouldImportTempoAndTimeSig,
                SelectedEncoding = UserSettings.Instance.EncodingOfSmfImport,
                DefaultTrackType = track is null ? UserSettings.Instance.MidiImportTrackType
                    : track.Type == VSMTrackType.MidiAi ? MidiImportTrackType.AI : MidiImportTrackType.VOCALOID,
                IsTrackTypeLocked = track is not null,
            };
            if (settingsDialog.ShowDialog() == false)
            {
                return;
            }
            ImportMidiFile(openDialog.FileName, new MidiImportParam
            {
                TrackType = settingsDialog.SelectedTrackType,
                Track = track,
                AbsTick = SongPosition,
                NeedsImportTempoAndTimeSig = settingsDialog.ShouldImportTempoAndTimeSig,
                CodePage = settingsDialog.SelectedEncoding,
            });
            UserSettings.Instance.RegisterShouldImportTempoAndTimeSig(settingsDialog.ShouldImportTempoAndTimeSig);
            UserSettings.Instance.RegisterEncodingOfSmfImport(settingsDialog.SelectedEncoding);
            UserSettings.Instance.RegisterMidiImportTrackType(settingsDialog.SelectedTrackType);
        }

        /// <summary>
        /// 波形ファイルを選んで、ソングポジションに読み込む。アクティブトラックがオーディオトラックならそこに。
        /// 複数選んだときは、1 つのトラックに並べるかファイルごとのトラックにするかを尋ねる。
        /// </summary>
        public void ImportAudio()
        {
            if (Sequence is null || TrackEditorVM is not { } trackEditor)
            {
                return;
            }
            var openDialog = new OpenFileDialog { Filter = Resources.FileDlg_Wave_Filter, Multiselect = true };
            if (openDialog.ShowDialog(MainWindow) != true)
            {
                return;
            }
            // Files are placed in order of their names without extension.
            var paths = openDialog.FileNames.OrderBy(path => Path.GetFileNameWithoutExtension(path)).ToList();
            if (paths.Count == 0)
            {
                return;
            }
            // A single file never asks the question. With several files, the first button means
            // one track per file, and No means all on one track.
            bool importOnOneTrack = (paths.Count == 1) || MessageBoxDeliverer.CustomQuestion(Resources.MsgBox_HowToImportAudio, Resources.MsgBox_ImportAudioPerTrack, Resources.MsgBox_ImportAudioOnOne, MessageBoxImage.Information) == MessageBoxResult.No;
            var param = new AudioImportParam
            {
                Track = ActiveTrack as WIVSMAudioTrack,
                AbsTick = SongPosition,
            };
            if (importOnOneTrack)
            {
                trackEditor.ImportWaveFilesOnOneTrack(paths, param);
            }
            else
            {
                trackEditor.ImportWaveFilesOnDifferentTrack(paths, param);
            }
        }
    }

    /// <summary>
    /// 「編集」 → 「元に戻す」
    /// </summary>
    public class EditUndoCommand : DelegateCommand
    {
        public EditUndoCommand()
        {
            // Enabled only when Undo would succeed, matching its guard.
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

    /// <summary>
    /// 「ファイル」 → 「MIDI の読み込み」
    /// </summary>
    public class ImportMidiCommand : DelegateCommand
    {
        public ImportMidiCommand()
        {
            Set(parameter => VSMSequence != null, parameter => MainVM?.ImportMidi());
        }
    }

    /// <summary>
    /// 「ファイル」 → 「オーディオの読み込み」
    /// </summary>
    public class ImportAudioCommand : DelegateCommand
    {
        public ImportAudioCommand()
        {
            Set(parameter => VSMSequence != null, parameter => MainVM?.ImportAudio());
        }
    }

    /// <summary>
    /// 「ファイル」 → 「プロジェクト(vpr、vsqx、ppsf)の読み込み」。ファイルの種類ごとに 1 つ。
    /// </summary>
    public class ImportProjectCommand : DelegateCommand
    {
        public ImportProjectCommand(Func<string> filter)
        {
            // The filter text is read when the command runs, not when the command is created.
            Set(parameter => VSMSequence != null, parameter => MainVM?.ImportProject(filter()));
        }
    }
}
