/*
 * Selects everything in the active part. Enabling depends on the part having notes or, outside
 * emotion mode, any controller data. Execution selects and then redraws inside a selection
 * notifier.
 */
using System;

using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.MusicalEditor

{
    /// <summary>
    /// すべての選択を行うコマンドを実装したクラスです。
    /// </summary>
    public class EditSelectAllCommand : DelegateCommand
    {
        public EditSelectAllCommand()
        {
            Set(CanExecuteBody, ExecuteBody);
        }

        private bool CanExecuteBody(object parameter)
        {
            MusicalEditorViewModel mevm = MusicalEditorVM;
            if (mevm?.ActivePart is not { } part)
            {
                return false;
            }

            // Notes make the command available in every edit mode.
            if (0 < part.NumNotes)
            {
                return true;
            }

            // In emotion mode only notes count, so a part with controllers but no notes disables
            // the command.
            if (mevm.EditorMode.Mode == EditModeME.Emotion)
            {
                return false;
            }

            // Every value of the controller type enum is checked, and the first one with a nonzero
            // count enables the command.
            foreach (VSMControllerType controllerType in Enum.GetValues<VSMControllerType>())
            {
                if (0 < part.GetNumController(controllerType))
                {
                    return true;
                }
            }

            return false;
        }

        private void ExecuteBody(object parameter)
        {
            if (Sequence is not { } sequence ||
                MusicalEditorVM is not { ActivePart: not null } mevm)
            {
                return;
            }

            using (new SelectionNotifier(sequence))
            {
                mevm.SelectAllInActivePart();

                // The view refresh runs inside the notifier block, before the notifier is
                // disposed.
                mevm.DoUpdateView(this, UpdateViewTypeFlag.AllParameterSelectionChanged, null, null);
            }
        }
    }
}
