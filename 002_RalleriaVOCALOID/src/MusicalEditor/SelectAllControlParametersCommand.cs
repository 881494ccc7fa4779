/*
 * Selects every control parameter of the current type in the active part while the parameter view
 * has keyboard focus. Control parameters across the active track are deselected first. Then the
 * active part's parameters of the view model's ControlParameterType are selected, and the view is
 * redrawn.
 */
using System.Windows;

using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.MusicalEditor

{
    /// <summary>
    /// すべてのコントロールパラメータの選択を行うコマンドを実装したクラスです。
    /// </summary>
    public class SelectAllControlParametersCommand : DelegateCommand
    {
        public SelectAllControlParametersCommand()
        {
            Set(CanExecuteBody, ExecuteBody);
        }

        private bool CanExecuteBody(object parameter)
        {
            MusicalEditorViewModel mevm = MusicalEditorVM;
            if (mevm is null ||
                FocusedElementInMainWindow is not { } focusedElement)
            {
                return false;
            }
            // Keyboard focus is checked only in execution, not here, so the command can be enabled
            // and still do nothing.
            if (focusedElement is ParameterView &&
                mevm.ActivePart is not null)
            {
                return true;
            }
            return false;
        }

        private void ExecuteBody(object parameter)
        {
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
                    if (mevm.ActivePart is not { } part)
                    {
                        return;
                    }
                    // Clearing first leaves only the chosen type selected in the active part.
                    mevm.SelectAllControlParametersInActiveTrack(false);
                    mevm.SelectAllControlParameters(part, mevm.ControlParameterType, true);
                    mevm.DoUpdateView(this, UpdateViewTypeFlag.AllParameterSelectionChanged, null, null);
                }
            }
        }
    }
}
