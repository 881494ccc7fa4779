using System.Linq;
using Ralleria.VOCALOID.Analytics;

namespace Ralleria.VOCALOID.MusicalEditor
{
    // ---------------------
    // 選択パート部分表示
    // ---------------------
    public class ZoomToSelectedPartsCommand : DelegateCommand
    {
        public ZoomToSelectedPartsCommand()
        {
            Set(CanExecuteBody, ExecuteBody);
        }

        private bool CanExecuteBody(object parameter)
        {
            // The command is enabled only while at least one part is selected.
            return VSMSequence?.SelectedParts is { } parts && parts.Any();
        }

        private void ExecuteBody(object parameter)
        {
            // Without a musical editor there is nothing to zoom, and no analytics event is sent.
            if (MusicalEditorVM is not { } vm)
            {
                return;
            }
            PianorollView.OptimizeHorizontalZoomIndexToFitSelectedParts(vm);
            AnalyticsController.Instance.SendExecuteCommand(CommandLibrary.ZoomToSelectedPartsCommand.Name);
        }
    }
}
