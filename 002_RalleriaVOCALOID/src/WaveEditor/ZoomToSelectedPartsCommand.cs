/*
 * Fits the horizontal zoom to the selected parts and reports the command to analytics. The command
 * can run only while at least one part is selected.
 */
using System.Linq;
using Ralleria.VOCALOID.Analytics;

namespace Ralleria.VOCALOID.WaveEditor
{
    public class ZoomToSelectedPartsCommand : DelegateCommand
    {
        public ZoomToSelectedPartsCommand()
        {
            Set(CanExecuteBody, ExecuteBody);
        }

        private bool CanExecuteBody(object? parameter)
        {
            var selectedParts = VSMSequence?.SelectedParts;
            if (selectedParts == null) return false;
            return selectedParts.Any();
        }

        private void ExecuteBody(object? parameter)
        {
            if (WaveEditorVM is not { } vm) return;
            WaveView.OptimizeHorizontalZoomIndexToFitSelectedParts(vm);
            AnalyticsController.Instance.SendExecuteCommand(CommandLibrary.ZoomToSelectedPartsCommand.Name);
        }
    }
}
