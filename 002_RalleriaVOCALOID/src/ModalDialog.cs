/*
 * Two window base classes that close themselves when they lose activation, so switching to another
 * window dismisses them. Each keeps a flag that is set from Closing.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace Ralleria.VOCALOID
{
    public class FlatTitleModalWindowBase : FlatTitleWindow
    {
        private bool isClosed = false;

        public FlatTitleModalWindowBase()
        {
            Deactivated += OnDeactivated;
            Closing += OnClosing;
        }

        private void OnDeactivated(object sender, EventArgs e)
        {
            // Deactivated can arrive after Closing has begun; the flag stops a second Close call
            // on a window that is already closing.
            if (!isClosed)
            {
                Close();
            }
        }

        private void OnClosing(object sender, CancelEventArgs e)
        {
            isClosed = true;
        }
    }

    public class ModalDialogBase : DialogBase
    {
        private bool isClosed = false;

        public ModalDialogBase()
        {
            Deactivated += OnDeactivated;
            Closing += OnClosing;
        }

        private void OnDeactivated(object sender, EventArgs e)
        {
            if (!isClosed)
            {
                Close();
            }
        }

        private void OnClosing(object sender, CancelEventArgs e)
        {
            isClosed = true;
        }
    }
}
