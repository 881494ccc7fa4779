/*
 * Command that hides the main window's lower zone when the editor is shown. Otherwise it shows the
 * lower zone kind that matches the current editor type.
 */
namespace Ralleria.VOCALOID.TrackEditor
{
	public class ToggleEditorDivisionCommand : DelegateCommand
	{
		public ToggleEditorDivisionCommand() : base()
		{
			Set(ExecuteBody);
		}

		private void ExecuteBody(object parameter)
		{
			if (MainWindow is not { } mainWindow) return;

			if (mainWindow.IsEditorShown)
			{
				mainWindow.HideLowerZone();
			}
			else
			{
				switch (mainWindow.EditorType)
				{
					case EditorType.Musical:
						mainWindow.ShowLowerZone(LowerZoneKindEnum.Musical);
						break;
					case EditorType.Wave:
						mainWindow.ShowLowerZone(LowerZoneKindEnum.Wave);
						break;
					case EditorType.Empty:
						// Only the Empty kind is shown with the extra false argument.
						mainWindow.ShowLowerZone(LowerZoneKindEnum.Empty, false);
						break;
					// Any other editor type leaves the window unchanged.
					default:
						break;
				}
			}
		}
	}
}
