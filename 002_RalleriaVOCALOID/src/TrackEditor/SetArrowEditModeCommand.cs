/*
 * Command that puts the main view model into arrow edit mode, if one exists.
 */
namespace Ralleria.VOCALOID.TrackEditor
{
	public class SetArrowEditModeCommand : DelegateCommand
	{
		public SetArrowEditModeCommand() : base()
		{
			Set(ExecuteBody);
		}

		private void ExecuteBody(object parameter)
		{
			MainVM?.SetArrowMode();
		}
	}
}
