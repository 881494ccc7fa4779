/*
 * Command that puts the main view model into pencil edit mode, if one exists.
 */
namespace Ralleria.VOCALOID.TrackEditor
{
	public class SetPencilEditModeCommand : DelegateCommand
	{
		public SetPencilEditModeCommand() : base()
		{
			Set(ExecuteBody);
		}

		private void ExecuteBody(object parameter)
		{
			MainVM?.SetPencilMode();
		}
	}
}
