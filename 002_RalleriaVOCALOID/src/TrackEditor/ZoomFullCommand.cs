/*
 * Command, enabled when a main window exists, that fits the horizontal zoom to show all parts
 * through the track editor view model.
 */
namespace Ralleria.VOCALOID.TrackEditor
{
	public class ZoomFullCommand : DelegateCommand
	{
		public ZoomFullCommand() : base()
		{
			Set(CanExecuteBody, ExecuteBody);
		}

		private bool CanExecuteBody(object parameter) => MainWindow is not null;
		private void ExecuteBody(object parameter)
		{
			TrackEditorVM?.OptimizeHorizontalZoomIndexToFitAllParts();
		}
	}
}
