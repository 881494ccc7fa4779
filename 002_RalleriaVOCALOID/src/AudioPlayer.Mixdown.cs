using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using Ralleria.VOCALOID.VAE;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// ミックスダウン (オーディオファイルへの書き出し)。エンジンは 1 ファイルずつ非同期に書き出し、
    /// 進捗ダイアログがその間の取り消しを受けます。
    /// </summary>
    public sealed partial class AudioPlayer
    {
        /// <summary>
        /// 書き出し中のジョブ。エンジンに渡したコールバックを書き出しの間保持します。
        /// </summary>
        private sealed class MixdownSession : IProgressDlgDelegate
        {
            private readonly Queue<(string Path, VEMixdownParam Param)> jobs;
            private readonly FuncMixdownProgress progressCallback;
            private readonly FuncMixdownCompletion completionCallback;
            private ProgressDlg progressDlg;

            public MixdownSession(IEnumerable<(string Path, VEMixdownParam Param)> jobs)
            {
                this.jobs = new Queue<(string, VEMixdownParam)>(jobs);
                // The progress callback does nothing. It is kept in a field with the completion
                // callback so both delegates stay reachable while the engine may call them.
                progressCallback = (client, progress) => { };
                completionCallback = OnCompletion;
            }

            /// <summary>
            /// 書き出しの結果。取り消されたら CancelledByUser、失敗したら Error です。
            /// </summary>
            public VEMixdownResult Result { get; private set; } = VEMixdownResult.Success;

            private bool Succeeded => Result == VEMixdownResult.Success;

            /// <summary>
            /// 進捗ダイアログを出し、すべてのジョブを書き出します。
            /// </summary>
            public VEMixdownResult Run(Window owner, string title)
            {
                progressDlg = new ProgressDlg(title, jobs.Count, this) { Owner = owner };
                // The first job starts only once the modal dialog is shown. ShowDialog blocks
                // until ForceClose.
                progressDlg.Loaded += (s, e) => StartNext();
                progressDlg.ShowDialog();
                return Result;
            }

            public void CancelledByUser(ProgressDlg dialog)
            {
                // Result is set before cancelling, so the failure reported by the completion
                // callback does not overwrite CancelledByUser.
                Result = VEMixdownResult.CancelledByUser;
                VEAudioEngine.CancelMixdown();
            }

            private void StartNext()
            {
                // Jobs run one at a time: each successful completion starts the next. The chain
                // stops at the first failure or when the queue is empty.
                if (!Succeeded || jobs.Count == 0)
                {
                    progressDlg.ForceClose(Succeeded);
                    return;
                }
                var (path, param) = jobs.Dequeue();
                if (VEAudioEngine.MixdownToFile(path, param, IntPtr.Zero, progressCallback, completionCallback) != VEAudioEngineError.Success)
                {
                    Result = VEMixdownResult.Error;
                    progressDlg.ForceClose(false);
                }
            }

            private void OnCompletion(IntPtr client, VEMixdownResult result)
                => Application.Current?.Dispatcher?.BeginInvoke(() =>
                {
                    if (result != VEMixdownResult.Success)
                    {
                        // Only the first non-success result is kept.
                        if (Succeeded)
                        {
                            Result = result;
                        }
                        progressDlg.ForceClose(false);
                        return;
                    }
                    progressDlg.IncrementNumCompleted();
                    StartNext();
                });
        }

        /// <summary>
        /// jobs (書き出し先と書き出し方) を順に書き出します。すべて書けたら Success です。
        /// </summary>
        public VEMixdownResult Mixdown(Window owner, IEnumerable<(string Path, VEMixdownParam Param)> jobs)
        {
            // Export is refused while playing. The engine stays in Manual mode during export and
            // is put back into Play mode in finally, even on an exception.
            if (IsPlaying || VEAudioEngine.SetMixdownMode(VEMixdownMode.Manual) != VEAudioEngineError.Success)
            {
                return VEMixdownResult.Error;
            }
            try
            {
                return new MixdownSession(jobs).Run(owner, VOCALOID.Properties.Resources.AudioMixdownProgressDlg_Title);
            }
            finally
            {
                VEAudioEngine.SetMixdownMode(VEMixdownMode.Play);
            }
        }

        /// <summary>
        /// パートをメディアの試聴・登録用の音声にします。effectsPath にはバスとエフェクトを通した音を書き出し、
        /// noEffectsPath (null でなければ) にはパートの音 (エフェクトを通す前) を写します。
        /// </summary>
        public CreationResult MakeAuditionAndClipAudioFile(WIVSMPart part, string effectsPath, string noEffectsPath)
        {
            var dryWavePath = part switch
            {
                WIVSMMidiPart midiPart => midiPart.WaveFilePath,
                WIVSMAudioPart audioPart => audioPart.GetWaveFilePath(),
                _ => null,
            };
            if (string.IsNullOrEmpty(dryWavePath) || !File.Exists(dryWavePath))
            {
                return CreationResult.Error;
            }
            // Audition files are always stereo at 44.1 kHz. UserKey identifies the part being
            // exported.
            var param = new VEMixdownParam { UserKey = (IntPtr)part, Channels = (ushort)ChannelType.Stereo, SampleRate = (uint)MixdownSampleRate.SR44100.GetValue(), BitDepthIndex = 0 };
            switch (Mixdown(Application.Current?.MainWindow, new[] { (effectsPath, param) }))
            {
                case VEMixdownResult.Success:
                    break;
                case VEMixdownResult.CancelledByUser:
                    return CreationResult.Cancel;
                default:
                    return CreationResult.Error;
            }
            if (noEffectsPath != null)
            {
                try
                {
                    // An existing file at noEffectsPath is overwritten.
                    File.Copy(dryWavePath, noEffectsPath, true);
                }
                catch (Exception e) when (e is IOException or UnauthorizedAccessException)
                {
                    return CreationResult.Error;
                }
            }
            return CreationResult.Success;
        }
    }
}
