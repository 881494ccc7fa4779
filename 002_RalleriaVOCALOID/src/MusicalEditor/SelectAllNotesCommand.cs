/*
 * Selects all notes of the active part inside a selection notifier, then redraws. It requires
 * focus on the piano roll or a musical editor tab and a part that holds notes.
 */
using System.Windows;

using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.MusicalEditor

{
    /// <summary>
    /// すべてのノートの選択を行うコマンドを実装したクラスです。
    /// </summary>
    public class SelectAllNotesCommand : DelegateCommand
    {
        public SelectAllNotesCommand()
        {
            Set(CanExecuteBody, ExecuteBody);
        }

        private bool CanExecuteBody(object parameter)
        {
            MusicalEditorViewModel mevm = MusicalEditorVM;
            if (mevm is not { ActivePart: { } part } ||
                FocusedElementInMainWindow is not { } focusedElem)
            {
                return false;
            }
            // Execution repeats this focus test and additionally requires keyboard focus within
            // the element.
            return (focusedElem is PianorollView || mevm.MusicalEditorTabHasFocus(focusedElem))
                && part.NumNotes != 0;
        }

        private void ExecuteBody(object parameter)
        {
            if (Sequence is not { } sequence ||
                MusicalEditorVM is not { ActivePart: not null } mevm ||
                FocusedElementInMainWindow is not { } focusedElem)
            {
                return;
            }
            if (focusedElem.IsKeyboardFocusWithin)
            {
                if (focusedElem is PianorollView || mevm.MusicalEditorTabHasFocus(focusedElem))
                {
                    using (new SelectionNotifier(sequence))
                    {
                        // Selection goes through the sequence rather than the view model, and the
                        // redraw runs before the notifier is disposed.
                        sequence.SelectAllNotesInActivePart(true);
                        mevm.DoUpdateView(this, UpdateViewTypeFlag.AllParameterSelectionChanged, null, null);
                    }
                }
            }
        }
    }
}
