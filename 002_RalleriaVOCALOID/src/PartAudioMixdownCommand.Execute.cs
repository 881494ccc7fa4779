using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using Ralleria.VOCALOID.Properties;
using Ralleria.VOCALOID.VAE;

namespace Ralleria.VOCALOID
{
    public partial class PartAudioMixdownCommand
    {
        /// <summary>
        /// 書き出し方を尋ね、書き出し先を選ばせて、選ばれているパートをバスとエフェクトを通した音で書き出します。
        /// </summary>
        private void ExecuteBody(object? parameter)
        {
            if (GetAudioMixdownPart() is not { } part || App.AudioPlayer is not AudioPlayer player || MainWindow is not MainWindow mainWindow)
            {
                return;
            }
            // Temporary settings are cleared before any dialog is shown.
            MainVM?.ClearTemporarySettings();

            var option = new MixdownOption();
            var optionDlg = new AudioMixdownPartDlg { Owner = mainWindow, MixdownOption = option, Part = part };
            if (optionDlg.ShowDialog() != true)
            {
                return;
            }

            var lastDirectory = App.Shared?.Document?.LastDirectoryUri?.LocalPath;
            var fileDlg = new SaveFileDialog
            {
                Filter = Resources.FileDlg_Wave_Filter,
                FileName = part.Name,
                InitialDirectory = Directory.Exists(lastDirectory) ? lastDirectory : Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
            };
            if (fileDlg.ShowDialog(mainWindow) != true)
            {
                return;
            }
            // The path is checked before the folder is remembered, so an invalid path is never
            // stored.
            var pathError = MainViewModel.CheckFullPath(fileDlg.FileName);
            if (pathError != PathError.Valid)
            {
                MessageBoxDeliverer.GeneralError(MainViewModel.CheckFullPathErrorMessage(pathError));
                return;
            }
            App.Shared?.Document?.AssignLastDirectoryPath(fileDlg.FileName);

            option.Part = part;
            // パートとそのトラックのエフェクトを通さない
            using var effectBypass = new MixdownEffectBypass(option.IsAudioEffectBypass, new[] { part.EffectManager, part.Parent?.EffectManager });
            // If the mixdown fails, Explorer is not opened.
            if (player.Mixdown(mainWindow, new[] { (fileDlg.FileName, option.MixdownParam) }) != VEMixdownResult.Success)
            {
                return;
            }
            if (option.OpenExplorer)
            {
                // /select opens the folder with the written file highlighted. The quotes keep
                // paths with spaces whole.
                Process.Start(new ProcessStartInfo("explorer.exe", $"/select,\"{fileDlg.FileName}\"") { UseShellExecute = true });
            }
        }
    }
}
