/*
 * Enables a command only when the selected parts and the track editor clipboard parts all share
 * the first selected part's parent type. When run, it opens a modal part property dialog over the
 * current selection and pastes the dialog's PartProperty through TrackEditorVM if the user
 * accepts. It then reports the command to analytics.
 */
using System;
using System.Linq;

using System.Windows.Input;
using System.Windows;


using Ralleria.VOCALOID.MusicalEditor;
using Ralleria.VOCALOID.TrackEditor;
using Ralleria.VOCALOID.Analytics;

using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.Design
{
    public class PastePartPropertyCommand : DelegateCommand
    {
        public PastePartPropertyCommand() : base()
        {
            Set(
                parameter => CanExecuteBody(parameter),
                parameter => ExecuteBody(parameter)
                );
        }

        private bool CanExecuteBody(object parameter)
        {
            var parts = VSMSequence?.SelectedParts;
            if (null == parts || null == TrackEditorVM?.Clipboard)
            {
                return false;
            }

            // Checking for mixed selection of MIDI and LYRIC
            var source = parts.FirstOrDefault();
            if (null == source)
            {
                return false;
            }

            // The parent types are compared with the null-conditional operator, so parts whose
            // Parent is null match each other and differ from any part with a parent.
            if (!parts.All(x => x.Parent?.Type == source.Parent?.Type))
            {
                return false;
            }

            var sourceIt = TrackEditorVM.Clipboard.GetParts;
            // An empty clipboard fails the Any check, so the command stays disabled even though
            // All alone would be true.
            if (sourceIt.Any() && sourceIt.All(x => x.Parent?.Type == source.Parent?.Type))
            {
                return true;
            }

            return false;
        }

        private void ExecuteBody(object parameter)
        {
            MainWindow mainWindow = MainWindow;
            if (null == mainWindow || null == TrackEditorVM || null == VSMSequence?.SelectedParts)
            {
                return;
            }

            // Does nothing while the wait cursor is active.
            if (OverrideMouseCursor.IsWaiting)
            {
                return;
            }

            // Show dialog
            var dlg = new PartPropertyDlg(VSMSequence.SelectedParts)
            {
                Owner = mainWindow,
            };

            if (dlg.ShowDialog() == true)
            {
                // Accepted  
                TrackEditorVM.PastePartProperty(dlg.PartProperty);
            }

            // This runs whether the dialog was accepted or cancelled, so every opening of the
            // dialog is reported.
            AnalyticsController.Instance.SendExecuteCommand(((RoutedCommand)CommandLibrary.PastePartPropertyCommand).Name);
        }
    }
}
