/*
 * Command that switches the editor to Scissors mode, calling ChangeMode only when the current mode
 * differs.
 */
namespace Ralleria.VOCALOID.TrackEditor
{
	public class SetScissorsEditModeCommand : DelegateCommand
	{
		public SetScissorsEditModeCommand() : base()
		{
			Set(ExecuteBody);
		}
		private void ExecuteBody(object parameter)
		{
			if (MainVM is not { } mainVM)
				return;

			if (mainVM.EditorMode.Mode != EditMode.Scissors)
				mainVM.EditorMode.ChangeMode(EditMode.Scissors);
		}
	}
}
