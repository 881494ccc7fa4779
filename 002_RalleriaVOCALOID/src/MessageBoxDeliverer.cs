/*
 * Shows the program's standard dialogs: information, questions, warning, error and a custom
 * two-button question. Each uses the window title from resources as its caption, a fixed button
 * set and icon, and goes through the counting MessageBox wrapper. Every kind has two forms. One
 * takes an explicit owner. The other looks up Application.Current.MainWindow, and when there is no
 * application or no main window it shows nothing and returns a fixed result in place of an answer.
 */
using System.Windows;

namespace Ralleria.VOCALOID
{
    static public class MessageBoxDeliverer
    {
        static public MessageBoxResult GeneralInformation(Window owner, string message)
        {
            // The caption is always Properties.Resources.Window_Title; only the message, buttons
            // and icon differ between the kinds.
            return MessageBox.Show(owner, message, Properties.Resources.Window_Title, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        static public MessageBoxResult GeneralInformation(string message)
        {
            // The null-conditional operator covers a missing Application as well as a missing main
            // window, and both lead to the early return.
            Window topWindow = Application.Current?.MainWindow;
            if (topWindow == null)
            {
                // Returns OK, the same value the OK-only box would return.
                return MessageBoxResult.OK;// アプリを起動せず、ヘルプを読んでいる場合などに発生するケース。
            }

            return GeneralInformation(topWindow, message);
        }

        static public MessageBoxResult GeneralOKQuestion(Window owner, string message)
        {
            return MessageBox.Show(owner, message, Properties.Resources.Window_Title, MessageBoxButton.OKCancel, MessageBoxImage.Question);
        }

        static public MessageBoxResult GeneralOKQuestion(string message)
        {
            Window topWindow = Application.Current?.MainWindow;
            if (topWindow == null)
            {
                return MessageBoxResult.OK;// アプリを起動せず、ヘルプを読んでいる場合などに発生するケース。
            }

            return GeneralOKQuestion(topWindow, message);
        }

        /// <summary>
        /// defaultResult chooses the preselected button, which is Yes unless the caller passes
        /// something else.
        /// </summary>
        static public MessageBoxResult GeneralYesNoQuestion(Window owner, string message, MessageBoxResult defaultResult = MessageBoxResult.Yes)
        {
            return MessageBox.Show(owner, message, Properties.Resources.Window_Title, MessageBoxButton.YesNo, MessageBoxImage.Question, defaultResult);
        }

        static public MessageBoxResult GeneralYesNoQuestion(string message, MessageBoxResult defaultResult = MessageBoxResult.Yes)
        {
            Window topWindow = Application.Current?.MainWindow;
            if (topWindow == null)
            {
                // Returns Yes without looking at defaultResult.
                return MessageBoxResult.Yes;// アプリを起動せず、ヘルプを読んでいる場合などに発生するケース。
            }

            return GeneralYesNoQuestion(topWindow, message, defaultResult);
        }

        static public MessageBoxResult GeneralYesNoCancelQuestion(Window owner, string message)
        {
            return MessageBox.Show(owner, message, Properties.Resources.Window_Title, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
        }

        static public MessageBoxResult GeneralYesNoCancelQuestion(string message)
        {
            Window topWindow = Application.Current?.MainWindow;
            if (topWindow == null)
            {
                // With no window the answer is Cancel, the same value the caller would get if the
                // user dismissed the question.
                return MessageBoxResult.Cancel;// アプリを起動せず、ヘルプを読んでいる場合などに発生するケース。
            }

            return GeneralYesNoCancelQuestion(topWindow, message);
        }

        static public MessageBoxResult GeneralWarning(Window owner, string message)
        {
            return MessageBox.Show(owner, message, Properties.Resources.Window_Title, MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        static public MessageBoxResult GeneralWarning(string message)
        {
            Window topWindow = Application.Current?.MainWindow;
            if (topWindow == null)
            {
                // Returns Cancel here, even though the box itself offers only an OK button.
                return MessageBoxResult.Cancel;// アプリを起動せず、ヘルプを読んでいる場合などに発生するケース。
            }

            return GeneralWarning(topWindow, message);
        }

        static public MessageBoxResult GeneralError(Window owner, string message)
        {
            return MessageBox.Show(owner, message, Properties.Resources.Window_Title, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        static public MessageBoxResult GeneralError(string message)
        {
            Window topWindow = Application.Current?.MainWindow;
            if (topWindow == null)
            {
                return MessageBoxResult.Cancel;// アプリを起動せず、ヘルプを読んでいる場合などに発生するケース。
            }

            return GeneralError(topWindow, message);
        }

        static public MessageBoxResult CustomQuestion(Window owner, string message, string firstButtonTitle, string secondButtonTitle, MessageBoxImage icon)
        {
            // Uses the title-taking MessageBox.Show overload, so the two strings become the button
            // labels in place of standard Yes/No text.
            return MessageBox.Show(owner, message, Properties.Resources.Window_Title, firstButtonTitle, secondButtonTitle, icon);
        }

        static public MessageBoxResult CustomQuestion(string message, string firstButtonTitle, string secondButtonTitle, MessageBoxImage icon)
        {
            Window topWindow = Application.Current?.MainWindow;
            if (topWindow == null)
            {
                // Returns Cancel when there is no window, like the warning and error forms.
                return MessageBoxResult.Cancel;// アプリを起動せず、ヘルプを読んでいる場合などに発生するケース。
            }

            return CustomQuestion(topWindow, message, firstButtonTitle, secondButtonTitle, icon);
        }
    }
}
