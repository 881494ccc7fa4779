/*
 * Command that fits the horizontal zoom to the selected parts and reports the run to analytics. It
 * is enabled only when the sequence has at least one selected part.
 */
using System.Linq;
using Ralleria.VOCALOID.Analytics;

namespace Ralleria.VOCALOID.TrackEditor
{
	public class ZoomToSelectedPartsCommand : DelegateCommand
	{
		public ZoomToSelectedPartsCommand() : base()
		{
			Set(CanExecuteBody, ExecuteBody);
		}

		private bool CanExecuteBody(object parameter)
		{
			if (VSMSequence?.SelectedParts is not { } parts)
				return false;

			return parts.Any();
		}

		private void ExecuteBody(object parameter)
		{
			if (TrackEditorVM is not { } vm)
				return;

			vm.OptimizeHorizontalZoomIndexToFitSelectedParts();

			// This report is sent only when a track editor view model exists.
			AnalyticsController.Instance.SendExecuteCommand(CommandLibrary.ZoomToSelectedPartsCommand.Name);
		}
	}
}
