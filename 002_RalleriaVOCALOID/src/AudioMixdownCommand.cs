using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Ralleria.VOCALOID.Properties;
using Ralleria.VOCALOID.VAE;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// 「ファイル」 → 「オーディオミックスダウン」 メニューコマンド。マスター出力を 1 ファイルに、
    /// またはトラックごとに 1 ファイルずつ書き出します。
    /// </summary>
    public class AudioMixdownCommand : DelegateCommand
    {
        public AudioMixdownCommand()
        {
            Set(CanExecuteBody, ExecuteBody);
        }

        /// <summary>
        /// The command is enabled only when there is at least one track, rendering is finished, the
        /// player is idle and every placement request has completed.
        /// </summary>
        private bool CanExecuteBody(object? parameter)
            => VSMSequence is { NumTrack: > 0 } sequence && sequence.IsFinishedRendering
               && App.AudioPlayer is { IsPlaying: false, IsFinishedRequest: true };

        private void ExecuteBody(object? parameter)
        {
            if (VSMSequence is not WIVSMSequence sequence || App.AudioPlayer is not AudioPlayer player || MainWindow is not MainWindow mainWindow)
            {
                return;
            }
            MainVM?.ClearTemporarySettings();

            var trackInfos = sequence.Tracks.Select((track, index) => new AudioMixdownTrackInfo(track, index)).ToList();
            var optionDlg = new AudioMixdownDlg { Owner = mainWindow, TrackInfoForListView = trackInfos };
            if (optionDlg.ShowDialog() != true)
            {
                return;
            }
            var option = optionDlg.MixdownOptionForPlayer;
            var projectName = App.Shared?.Document?.Name ?? string.Empty;
            var lastDirectory = App.Shared?.Document?.LastDirectoryUri?.LocalPath;
            var initialDirectory = Directory.Exists(lastDirectory) ? lastDirectory : Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

            (string Path, VEMixdownParam Param)[] jobs;
            string shownPath;
            if (optionDlg.AudioMixdownType == AudioMixdownType.MasterTrack)
            {
                var fileDlg = new SaveFileDialog { Filter = Resources.FileDlg_Wave_Filter, FileName = projectName, InitialDirectory = initialDirectory };
                if (fileDlg.ShowDialog(mainWindow) != true || !IsUsablePath(fileDlg.FileName))
                {
                    return;
                }
                // マスター出力はどのトラックのキーも持たない
                var param = option.MixdownParam;
                param.UserKey = IntPtr.Zero;
                jobs = new[] { (fileDlg.FileName, param) };
                shownPath = fileDlg.FileName;
            }
            else
            {
                var folderDlg = new OpenFolderDialog { InitialDirectory = initialDirectory };
                if (folderDlg.ShowDialog(mainWindow) != true)
                {
                    return;
                }
                jobs = trackInfos.Where(info => info.IsSelected).Select(info =>
                {
                    // For example, project "song" and track 2 "Vocal" give "song_2_Vocal.wav" in
                    // the chosen folder.
                    info.FullPath = Path.Combine(folderDlg.FolderName, $"{projectName}_{info.TrackNumber}_{info.TrackName}.wav");
                    var param = option.MixdownParam;
                    param.UserKey = (IntPtr)info.Track;
                    return (info.FullPath, param);
                }).ToArray();
                // With no selected track, or if any path is unusable, nothing is written. All
                // stops at the first bad path, so only one error is shown.
                if (jobs.Length == 0 || !jobs.All(job => IsUsablePath(job.Path)))
                {
                    return;
                }
                // The first track's file stands for the whole export. It is remembered as the last
                // directory and selected in Explorer.
                shownPath = jobs[0].Path;
            }
            App.Shared?.Document?.AssignLastDirectoryPath(shownPath);

            // マスターは全トラックとマスターの、トラックごとはそのトラックのエフェクトを通さない
            using var effectBypass = new MixdownEffectBypass(option.IsAudioEffectBypass, optionDlg.AudioMixdownType == AudioMixdownType.MasterTrack
                ? sequence.Tracks.Select(track => track.EffectManager).Append(sequence.EffectManager)
                : trackInfos.Where(info => info.IsSelected).Select(info => info.Track.EffectManager));
            // The bypass scope lasts until the method returns, so effects stay bypassed for the
            // whole export.
            if (player.Mixdown(mainWindow, jobs) != VEMixdownResult.Success)
            {
                return;
            }
            if (option.OpenExplorer)
            {
                // Explorer opens only after every file was written.
                Process.Start(new ProcessStartInfo("explorer.exe", $"/select,\"{shownPath}\"") { UseShellExecute = true });
            }
        }

        /// <summary>
        /// 書き出し先として使えないパスならエラーを出して false を返します。
        /// </summary>
        private static bool IsUsablePath(string path)
        {
            var pathError = MainViewModel.CheckFullPath(path);
            if (pathError == PathError.Valid)
            {
                return true;
            }
            MessageBoxDeliverer.GeneralError(MainViewModel.CheckFullPathErrorMessage(pathError));
            return false;
        }
    }
}
