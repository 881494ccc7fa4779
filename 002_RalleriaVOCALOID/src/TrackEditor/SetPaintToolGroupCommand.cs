/*
 * Command that toggles between Pencil and Line edit modes. From any other mode it switches to the
 * editor's stored PaintToolGroupMode.
 */
namespace Ralleria.VOCALOID.TrackEditor
{
	public class SetPaintToolGroupCommand : DelegateCommand
	{
		public SetPaintToolGroupCommand() : base()
		{
			Set(ExecuteBody);
		}

		private void ExecuteBody(object parameter)
		{
			if (MainVM is not { } vm) return;
			switch(vm.EditorMode.Mode)
			{
				case EditMode.Pencil:
					vm.EditorMode.ChangeMode(EditMode.Line);
					break;
				case EditMode.Line:
					vm.EditorMode.ChangeMode(EditMode.Pencil);
					break;
				default:
					vm.EditorMode.ChangeMode(vm.EditorMode.PaintToolGroupMode);
					break;
			}
		}
	}
}
