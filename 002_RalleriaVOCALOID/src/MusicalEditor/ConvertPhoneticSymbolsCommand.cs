using System.Linq;
using Ralleria.VOCALOID.Analytics;

namespace Ralleria.VOCALOID.MusicalEditor
{
    /// <summary>
    /// Job > Convert phonetic symbols: asks for a language the active part's voice bank offers and
    /// rebuilds the phonemes of the selected notes (all notes when none is selected) in it.
    /// </summary>
    public class ConvertPhoneticSymbolsCommand : DelegateCommand
    {
        public ConvertPhoneticSymbolsCommand()
        {
            Set(CanExecuteBody, ExecuteBody);
        }

        private bool CanExecuteBody(object parameter)
        {
            return MusicalEditorVM is { ActivePart: { } part } && part.NumNotes != 0;
        }

        private void ExecuteBody(object parameter)
        {
            if (MainWindow is not { } owner || MusicalEditorVM is not { } vm || vm.GetTargetNotes() is not { Count: > 0 } notes)
            {
                return;
            }
            var langIDs = vm.GetConvertibleLangIDs().Select(id => (int)id).ToList();
            if (langIDs.Count == 0)
            {
                // The voice bank offers no language to convert into.
                return;
            }
            var dialog = new ConvertPhoneticSymbolsDlg
            {
                Owner = owner,
                LangIDs = langIDs,
                SelectedLangID = langIDs.Contains(notes[0].LangID) ? notes[0].LangID : langIDs[0],
            };
            if (dialog.ShowDialog() ?? false)
            {
                vm.ConvertPhoneticSymbols(dialog.SelectedLangID);
            }
            AnalyticsController.Instance.SendExecuteCommand(CommandLibrary.ConvertPhoneticSymbolsCommand.Name);
        }
    }
}
