/*
 * Replaces the application-wide mouse cursor for the life of a using block and restores the
 * previous cursor on Dispose. A static IsWaiting flag is raised in the meantime.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Ralleria.VOCALOID
{
    public class OverrideMouseCursor : IDisposable
    {
        private bool disposed = false;
        private readonly Cursor previousCursor;

        public static bool IsWaiting { get; private set; }

        public OverrideMouseCursor(Cursor cursor)
        {
            IsWaiting = true;

            // Saving the current override lets nested instances restore in reverse order, so
            // disposing an inner instance brings back the outer one's cursor.
            previousCursor = Mouse.OverrideCursor;
            Mouse.OverrideCursor = cursor;
        }

        ~OverrideMouseCursor()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    // 画面を更新する
                    Application.Current?.Dispatcher.Invoke(
                        DispatcherPriority.ApplicationIdle,
                        new Action(() =>
                        {
                            // 何もしない
                        })
                    );

                    // The synchronous Invoke at ApplicationIdle priority returns only after the
                    // dispatcher has processed higher-priority work such as rendering, so the
                    // cursor is restored after the screen has caught up.
                    Mouse.OverrideCursor = previousCursor;

                    IsWaiting = false;
                }
                // From the finalizer, disposing is false, so only the flag is set and the cursor
                // is left as it is.
                disposed = true;
            }
        }
    }
}
