/*
 * Decides when a part mixdown can run: CanExecuteBody is true only when GetAudioMixdownPart finds
 * a target part. That helper checks the audio player and the sequence in a fixed order, then
 * requires exactly one selected part with a non-empty wave file path.
 */
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// パートオーディオミックスダウンコマンド
    /// 選択されている 1 つのパートに対して、
    /// バスとかエフェクトかかったあとの状態の音声ファイルと編集情報詳細ファイルを書き出す
    /// 選択されているパートが 1 つでなかったり、オーディオパートや MIDI パートでなかったら何もしない
    /// </summary>
    public partial class PartAudioMixdownCommand : DelegateCommand
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public PartAudioMixdownCommand()
        {
            Set(CanExecuteBody, ExecuteBody);
        }

        /// <summary>
        /// CanExecute 本体処理
        /// </summary>
        private bool CanExecuteBody(object? parameter)
        {
            // GetAudioMixdownPart already returns null when there is no AudioPlayer, so the first
            // test only stops early.
            return App.AudioPlayer is not null && GetAudioMixdownPart() is not null;
        }

        /// <summary>
        /// パートオーディオミックスダウンすべきパートを返す
        /// 対象パートがなければ null を返す
        /// </summary>
        private static WIVSMPart? GetAudioMixdownPart()
        {
            if (!(App.AudioPlayer is AudioPlayer player))
                return null;

            if (!(VSMSequence is WIVSMSequence sequence))
                return null;

            // 演奏中は対象外とする
            if (player.IsPlaying)
                return null;

            // 演奏を停止した直後でシーケンスのレンダリング完了イベントが上がってきていない状態で波形種変換コマンド等を押すと、きわめて稀に落ちる。
            // 演奏を止めたあと、イベントが上がってくるまでは待つ、
            if (!sequence.IsFinishedRendering || !player.IsFinishedRequest)
                return null;

            var selectedParts = sequence.SelectedParts;

            // Select parts が 1 つであること
            if (selectedParts.Count != 1)
                return null;

            var selectedPart = selectedParts[0];

            // Parts of any other type keep this empty string, and a failed cast yields null
            // through ?.; both fail the IsNullOrEmpty check below, so the helper returns null.
            string waveFilePath = string.Empty;

            if (selectedPart.Type == VSMPartType.Midi)
                waveFilePath = (selectedPart as WIVSMMidiPart)?.WaveFilePath;
            else if (selectedPart.Type == VSMPartType.Audio)
                waveFilePath = (selectedPart as WIVSMAudioPart)?.GetWaveFilePath();

            if (!string.IsNullOrEmpty(waveFilePath))
                return selectedPart;

            return null;
        }
    }
}
