/*
 * Ends a staged edit of a sequence when disposed, used in a using block around changes. If the
 * sequence is staged, it commits and marks the plugin state dirty when Result is true, or rolls
 * back when Result is false. A null sequence makes this do nothing.
 */
namespace Ralleria.VOCALOID
{
    using System;

    public sealed class Transaction : IDisposable
    {
        private VSM.WIVSMSequence VSMSequence { get; set; }
        public bool Result { get; set; } = true;

        public Transaction(VSM.WIVSMSequence sequence)
        {
            this.VSMSequence = sequence;
        }

        public Transaction(Sequence sequence)
        {
            this.VSMSequence = sequence?.VSMSequence;
        }

        public void Dispose()
        {
            this.EndProc();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The finalizer runs the same end step when Dispose was never called; Dispose suppresses
        /// the finalizer so the step runs only once.
        /// </summary>
        ~Transaction()
        {
            this.EndProc();
        }

        public static void SetDirty()
        {
            App.PluginController?.SetDirty();
        }

        private void EndProc()
        {
            if (this.VSMSequence == null)
            {
                return;
            }

            if (this.VSMSequence.IsStaged == true)
            {
                if (this.Result)
                {
                    this.VSMSequence.Commit(true);
                    SetDirty();
                }
                else
                {
                    this.VSMSequence.Rollback();
                }
            }
        }


    }
}
