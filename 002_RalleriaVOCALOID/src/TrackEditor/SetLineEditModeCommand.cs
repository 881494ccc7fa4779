/*
 * Command that puts the main view model into line edit mode, if one exists.
 */
namespace Ralleria.VOCALOID.TrackEditor
{
	public class SetLineEditModeCommand : DelegateCommand
	{
		public SetLineEditModeCommand() : base()
		{
			Set(ExecuteBody);
		}

		private void ExecuteBody(object parameter)
		{
			MainVM?.SetLineMode();
		}
	}
}
