/*
 * Command that hides the right zone when the inspector is shown and shows the inspector otherwise;
 * it does nothing without a main window.
 */
namespace Ralleria.VOCALOID.TrackEditor
{
	public class ToggleInspectorDivisionCommand : DelegateCommand
	{
		public ToggleInspectorDivisionCommand() : base()
		{
			Set(ExecuteBody);
		}

		private void ExecuteBody(object parameter)
		{
			if (MainWindow is not { } mainWindow) return;

			if (mainWindow.IsInspectorShown)
			{
				mainWindow.HideRightZone();
			}
			else
			{
				mainWindow.ShowInspector();
			}
		}
	}
}
