using System;
using System.Collections.Generic;
using System.Windows;
using Ralleria.VOCALOID.VAE;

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
                progressCallback = (client, progress) => { };
                completionCallback = OnCompletion;
            }

            public bool Succeeded { get; private set; } = true;

            /// <summary>
            /// 進捗ダイアログを出し、すべてのジョブを書き出します。すべて書けたら true です。
            /// </summary>
            public bool Run(Window owner, string title)
            {
                progressDlg = new ProgressDlg(title, jobs.Count, this) { Owner = owner };
                progressDlg.Loaded += (s, e) => StartNext();
                progressDlg.ShowDialog();
                return Succeeded && progressDlg.IsCompleted;
            }

            public void CancelledByUser(ProgressDlg dialog)
            {
                Succeeded = false;
                VEAudioEngine.CancelMixdown();
            }

            private void StartNext()
            {
                if (!Succeeded || jobs.Count == 0)
                {
                    progressDlg.ForceClose(Succeeded);
                    return;
                }
                var (path, param) = jobs.Dequeue();
                if (VEAudioEngine.MixdownToFile(path, param, IntPtr.Zero, progressCallback, completionCallback) != VEAudioEngineError.Success)
                {
                    Succeeded = false;
                    progressDlg.ForceClose(false);
                }
            }

            private void OnCompletion(IntPtr client, VEMixdownResult result)
                => Application.Current?.Dispatcher?.BeginInvoke(() =>
                {
                    if (result != VEMixdownResult.Success)
                    {
                        Succeeded = false;
                        progressDlg.ForceClose(false);
                        return;
                    }
                    progressDlg.IncrementNumCompleted();
                    StartNext();
                });
        }

        /// <summary>
        /// jobs (書き出し先と書き出し方) を順に書き出します。すべて書けたら true、取り消しや失敗では false です。
        /// </summary>
        public bool Mixdown(Window owner, IEnumerable<(string Path, VEMixdownParam Param)> jobs)
        {
            if (IsPlaying || VEAudioEngine.SetMixdownMode(VEMixdownMode.Manual) != VEAudioEngineError.Success)
            {
                return false;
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
    }
}
