/*
 * Collects the original file names of audio parts whose wave file is missing, then lists them in
 * one modal dialog.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID;

public class AudioPartHelper
{
    private readonly List<string> wavFileNames = [];

    public void Check(WIVSMSequence? sequence)
    {
        if (sequence is null)
        {
            return;
        }
        foreach (var audioPart in sequence.AudioParts)
        {
            // File.Exists is false for a null or empty path too, so parts without a path are also
            // listed.
            if (!File.Exists(audioPart.GetWaveFilePath()))
            {
                var original = audioPart.GetOriginalWaveFileName();
                wavFileNames.Add(original);
            }
        }
    }

    public void ShowMessage(Window? window, object? context)
    {
        // No dialog appears when nothing is missing; names add up across Check calls.
        if (0 < wavFileNames.Count)
        {
            var dialog = new NotFoundAudioFilesDlg(wavFileNames)
            {
                Owner = Application.Current?.MainWindow,
                DataContext = this,
            };
            dialog.ShowDialog();
        }
    }

}
