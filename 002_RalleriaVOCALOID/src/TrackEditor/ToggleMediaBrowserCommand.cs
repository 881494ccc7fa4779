/*
 * Command that hides the right zone when the media browser is shown and shows the browser
 * otherwise; it does nothing without a main window.
 */
namespace Ralleria.VOCALOID.TrackEditor
{
	public class ToggleMediaBrowserCommand : DelegateCommand
	{
		public ToggleMediaBrowserCommand() : base()
		{
			Set(ExecuteBody);
		}

		private void ExecuteBody(object parameter)
		{
			if (MainWindow is not { } mainWindow)
				return;

			if (mainWindow.IsMediaBrowserShown)
			{
				mainWindow.HideRightZone();
			}
			else
			{
				mainWindow.ShowMediaBrowser();
			}
		}
	}
}
