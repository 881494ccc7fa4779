/*
 * Wraps the WPF System.Windows.MessageBox so the program can tell whether any message box is open.
 * Every Show overload increments a shared static counter, shows the WPF dialog or a custom
 * two-button dialog, then decrements the counter. IsShown therefore stays true while any call is
 * blocked waiting for the user, including nested calls. Overloads that take an owner Window fall
 * back to the ownerless WPF call when the owner is null. The overloads without an owner are marked
 * obsolete as errors, so any code calling them fails to compile and callers must use the
 * owner-taking forms.
 */
using System;
using System.Security;
using System.Windows;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// This class shares its name with WPF's MessageBox, so inside this namespace an unqualified
    /// MessageBox means this class, and the WPF dialog has to be reached through its full name.
    /// </summary>
    public class MessageBox
    {
        /// <summary>
        /// Number of Show calls that have started and not yet returned. It goes up before each
        /// dialog and down after it, so nested dialogs add to it.
        /// </summary>
        [SecurityCritical]
        private static int count;

        /// <summary>
        /// True while at least one Show call is in progress; for example, the count is 2 while a
        /// second box is open from within the first.
        /// </summary>
        public static bool IsShown => 0 < MessageBox.count;

        /// <summary>
        /// Obsolete with the error flag set to true, so every call to this overload fails at
        /// compile time.
        /// </summary>
        [Obsolete("use Show(Window, string)", true)]
        [SecurityCritical]
        public static MessageBoxResult Show(string messageBoxText)
        {
            MessageBox.count++;
            // The counter brackets the blocking call, so any code that runs while this dialog
            // waits for input reads IsShown as true.
            MessageBoxResult result = System.Windows.MessageBox.Show(messageBoxText);
            MessageBox.count--;
            return result;
        }

        [Obsolete("use Show(Window, string, string)", true)]
        [SecurityCritical]
        public static MessageBoxResult Show(string messageBoxText, string caption)
        {
            MessageBox.count++;
            MessageBoxResult result = System.Windows.MessageBox.Show(messageBoxText, caption);
            MessageBox.count--;
            return result;
        }

        [SecurityCritical]
        public static MessageBoxResult Show(Window owner, string messageBoxText)
        {
            MessageBox.count++;
            // A null owner is not passed on. The ownerless WPF overload is used instead, and the
            // box appears without an owner window.
            MessageBoxResult result = owner == null ? System.Windows.MessageBox.Show(messageBoxText) : System.Windows.MessageBox.Show(owner, messageBoxText);
            MessageBox.count--;
            return result;
        }

        [Obsolete("use Show(Window, string, string, MessageBoxButton)", true)]
        [SecurityCritical]
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            MessageBox.count++;
            MessageBoxResult result = System.Windows.MessageBox.Show(messageBoxText, caption, button);
            MessageBox.count--;
            return result;
        }

        [SecurityCritical]
        public static MessageBoxResult Show(
          Window owner,
          string messageBoxText,
          string caption)
        {
            MessageBox.count++;
            MessageBoxResult result = owner == null ? System.Windows.MessageBox.Show(messageBoxText, caption) : System.Windows.MessageBox.Show(owner, messageBoxText, caption);
            MessageBox.count--;
            return result;
        }

        [Obsolete("use Show(Window, string, string, MessageBoxButton, MessageBoxImage)", true)]
        [SecurityCritical]
        public static MessageBoxResult Show(
          string messageBoxText,
          string caption,
          MessageBoxButton button,
          MessageBoxImage icon)
        {
            MessageBox.count++;
            MessageBoxResult result = System.Windows.MessageBox.Show(messageBoxText, caption, button, icon);
            MessageBox.count--;
            return result;
        }

        [SecurityCritical]
        public static MessageBoxResult Show(
          Window owner,
          string messageBoxText,
          string caption,
          MessageBoxButton button)
        {
            MessageBox.count++;
            MessageBoxResult result = owner == null ? System.Windows.MessageBox.Show(messageBoxText, caption, button) : System.Windows.MessageBox.Show(owner, messageBoxText, caption, button);
            MessageBox.count--;
            return result;
        }

        [Obsolete("use Show(Window, string, string, MessageBoxButton, MessageBoxImage, MessageBoxResult)", true)]
        [SecurityCritical]
        public static MessageBoxResult Show(
          string messageBoxText,
          string caption,
          MessageBoxButton button,
          MessageBoxImage icon,
          MessageBoxResult defaultResult)
        {
            MessageBox.count++;
            MessageBoxResult result = System.Windows.MessageBox.Show(messageBoxText, caption, button, icon, defaultResult);
            MessageBox.count--;
            return result;
        }

        [SecurityCritical]
        public static MessageBoxResult Show(
          Window owner,
          string messageBoxText,
          string caption,
          MessageBoxButton button,
          MessageBoxImage icon)
        {
            MessageBox.count++;
            MessageBoxResult result = owner == null ? System.Windows.MessageBox.Show(messageBoxText, caption, button, icon) : System.Windows.MessageBox.Show(owner, messageBoxText, caption, button, icon);
            MessageBox.count--;
            return result;
        }

        [Obsolete("use Show(Window, string, string, MessageBoxButton, MessageBoxImage, MessageBoxResult, MessageBoxOptions)", true)]
        [SecurityCritical]
        public static MessageBoxResult Show(
          string messageBoxText,
          string caption,
          MessageBoxButton button,
          MessageBoxImage icon,
          MessageBoxResult defaultResult,
          MessageBoxOptions options)
        {
            MessageBox.count++;
            MessageBoxResult result = System.Windows.MessageBox.Show(messageBoxText, caption, button, icon, defaultResult, options);
            MessageBox.count--;
            return result;
        }

        [SecurityCritical]
        public static MessageBoxResult Show(
          Window owner,
          string messageBoxText,
          string caption,
          MessageBoxButton button,
          MessageBoxImage icon,
          MessageBoxResult defaultResult)
        {
            MessageBox.count++;
            MessageBoxResult result = owner == null ? System.Windows.MessageBox.Show(messageBoxText, caption, button, icon, defaultResult) : System.Windows.MessageBox.Show(owner, messageBoxText, caption, button, icon, defaultResult);
            MessageBox.count--;
            return result;
        }

        [SecurityCritical]
        public static MessageBoxResult Show(
          Window owner,
          string messageBoxText,
          string caption,
          MessageBoxButton button,
          MessageBoxImage icon,
          MessageBoxResult defaultResult,
          MessageBoxOptions options)
        {
            MessageBox.count++;
            // The fullest overload passes defaultResult and options to WPF unchanged.
            MessageBoxResult result = owner == null ? System.Windows.MessageBox.Show(messageBoxText, caption, button, icon, defaultResult, options) : System.Windows.MessageBox.Show(owner, messageBoxText, caption, button, icon, defaultResult, options);
            MessageBox.count--;
            return result;
        }

        /// <summary>
        /// Shows a two-choice dialog whose buttons carry titles supplied by the caller, through
        /// WPFCustomMessageBox.CustomMessageBox.ShowYesNo. The button the user picks comes back as
        /// the MessageBoxResult returned by ShowYesNo, not as its title text.
        /// </summary>
        [SecurityCritical]
        public static MessageBoxResult Show(
          Window owner,
          string messageBoxText,
          string caption,
          string firstButtonTitle,
          string secondButtonTitle,
          MessageBoxImage icon)
        {
            MessageBox.count++;
            MessageBoxResult result = owner == null ? WPFCustomMessageBox.CustomMessageBox.ShowYesNo(messageBoxText, caption, firstButtonTitle, secondButtonTitle, icon) : WPFCustomMessageBox.CustomMessageBox.ShowYesNo(owner, messageBoxText, caption, firstButtonTitle, secondButtonTitle, icon);
            MessageBox.count--;
            return result;
        }
    }
}
