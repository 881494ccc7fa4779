using System;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// 選択状態の変化をまとめて通知するスコープです。
    /// スコープの間に Sequence の SelectionState に溜まった選択の変化を、最も外側のスコープを抜けるときに
    /// SelectionStateDidChangeHandler へ一度だけ通知し、SelectionState を空にします。
    /// </summary>
    public sealed class SelectionNotifier : IDisposable
    {
        /// <summary>
        /// 入れ子になったスコープの深さ。選択の編集は UI スレッドでだけ行われます。
        /// </summary>
        private static int nestingLevel;

        private readonly Sequence sequence;
        private bool disposed;

        public SelectionNotifier(Sequence sequence)
        {
            this.sequence = sequence;
            nestingLevel++;
        }

        public void Dispose()
        {
            if (disposed)
            {
                return;
            }
            disposed = true;
            nestingLevel--;
            // Inner scopes leave the collected changes for the outermost one.
            if (nestingLevel > 0 || sequence?.SelectionState is not SelectionState state)
            {
                return;
            }
            if (state.NeedsNotification)
            {
                sequence.SelectionStateDidChangeHandler?.Invoke(sequence);
            }
            state.Clear();
        }
    }
}
