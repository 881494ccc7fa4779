/*
 * Command that hides the lower zone when the mixer is shown and otherwise shows the mixer there;
 * it does nothing without a main window.
 */
namespace Ralleria.VOCALOID.TrackEditor
{
	public class ToggleMixerDivisionCommand : DelegateCommand
	{
		public ToggleMixerDivisionCommand() : base()
		{
			Set(ExecuteBody);
		}

		private void ExecuteBody(object parameter)
		{
			if (MainWindow is not { } mainWindow) return;

			if (mainWindow.IsMixerBrowserShown)
			{
				mainWindow.HideLowerZone();
			}
			else
			{
				mainWindow.ShowLowerZone(LowerZoneKindEnum.Mixer);
			}
		}
	}
}
