/*
 * Resets the selected control parameters to their defaults when the parameter view has focus, then
 * redraws the parameter selection. Enabling needs an active part, a focused ParameterView and a
 * selected break point. Execution also requires keyboard focus within that element.
 */
using System.Windows;

using Ralleria.VOCALOID.Analytics;

namespace Ralleria.VOCALOID.MusicalEditor

{
    /// <summary>
    /// デフォルト値に戻すコマンドを実装したクラスです。
    /// </summary>
    public class ResetControlParametersToDefaultCommand : DelegateCommand
    {
        public ResetControlParametersToDefaultCommand()
        {
            Set(CanExecuteBody, ExecuteBody);
        }

        private bool CanExecuteBody(object parameter)
        {
            MusicalEditorViewModel mevm = MusicalEditorVM;
            if (mevm is null ||
                mevm.ActivePart is null ||
                FocusedElementInMainWindow is not { } focusedElement)
            {
                return false;
            }
            if (focusedElement is ParameterView &&
                mevm.HasSelectedBreakPoint())
            {
                return true;
            }
            return false;
        }

        private void ExecuteBody(object parameter)
        {
            // Returning here skips the analytics report, whereas a failed focus check below still
            // reports.
            if (FocusedElementInMainWindow is null)
            {
                return;
            }
            if (FocusedElementInMainWindow.IsKeyboardFocusWithin &&
                FocusedElementInMainWindow is ParameterView)
            {
                MusicalEditorViewModel? mevm = MusicalEditorVM;
                if (mevm is not null)
                {
                    mevm.ResetControlParametersToDefault();
                    // The redraw is requested with the all-selection-changed flag immediately
                    // after the reset.
                    mevm.DoUpdateView(this, UpdateViewTypeFlag.AllParameterSelectionChanged, null, null);
                }
            }

            // Google Analyticsへレポート送信
            AnalyticsController.Instance.SendExecuteCommand(CommandLibrary.ResetControlParametersToDefaultCommand.Name);
        }
    }
}
