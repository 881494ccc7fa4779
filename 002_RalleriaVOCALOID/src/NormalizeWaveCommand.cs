/*
 * Normalizes the waveforms of the selected audio parts through the offline controller. One
 * selection helper both decides availability and supplies the parts, so the command is enabled
 * only when at least one selected audio part has a wave file path.
 */
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// NormalizeWaveコマンド
    /// </summary>
    public class NormalizeWaveCommand : DelegateCommand
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public NormalizeWaveCommand()
        {
            Set(CanExecuteBody, ExecuteBody);
        }

        /// <summary>
        /// CanExecute本体処理。
        /// </summary>
        private bool CanExecuteBody(object? parameter)
        {
            return GetSelectedAudioPart().Count > 0;
        }

        /// <summary>
        /// ノーマライズ実行処理。
        /// </summary>
        private void ExecuteBody(object? parameter)
        {
            if (VSMSequence is not WIVSMSequence seq) return;
            var parts = GetSelectedAudioPart();
            // With an empty selection, the method returns before any transaction is created.
            if (parts == null || !parts.Any()) return;

            // The transaction is not disposed in this method; the second callback passed below
            // disposes it.
            var trans = new Transaction(seq);
            var offlineController = new OfflineController();
            offlineController.ApplyVoiceChangeAndPitchShiftWithOriginalProcess(
                trans,
                parts,
                part => OfflineProcessor.ApplyNormalize(part).IsSuccess,
                (trans, result) =>
                {
                    trans.Dispose();
                    OfflineController.ShowErrorMessageIfNeeded("Failed to normalize the waveform.", result);
                });
        }

        /// <summary>
        /// 選択オーディオパートを取得します。
        /// </summary>
        private static List<WIVSMAudioPart> GetSelectedAudioPart()
        {
            // Each call builds a fresh list. Every selected part of Audio type is wrapped in a new
            // WIVSMAudioPart and kept only if its wave file path is non-empty. With no sequence,
            // the list is empty.
            var result = new List<WIVSMAudioPart>();
            if (VSMSequence == null) return result;

            var selectedParts = VSMSequence.SelectedParts;
            foreach (var part in selectedParts)
            {
                if (part.Type == VSMPartType.Audio)
                {
                    var audioPart = new WIVSMAudioPart(part);
                    var waveFilePath = audioPart.GetWaveFilePath();
                    if (!string.IsNullOrEmpty(waveFilePath))
                    {
                        result.Add(audioPart);
                    }
                }
            }
            return result;
        }
    }
}
