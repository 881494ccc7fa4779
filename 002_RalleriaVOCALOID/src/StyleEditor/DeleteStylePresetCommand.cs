/*
 * Deletes the selected user style preset after asking for confirmation. The command is enabled
 * whenever a style is selected, but execution returns silently unless the main view model, the
 * musical editor view model and a named UserStyle are all present. After a successful Remove it
 * reloads styles and singing skills and notifies the main view model; otherwise it shows an error.
 */
using System.Windows;
using Ralleria.VOCALOID.Properties;
using System.Globalization;

namespace Ralleria.VOCALOID.StyleEditor
{
	public class DeleteStylePresetCommand : DelegateCommand
	{
		public DeleteStylePresetCommand()
		{
			Set(CanExecuteBody, ExecuteBody);
		}

		private bool CanExecuteBody(object parameter)
		{
			return StyleVM?.EditTargetStyle != null;
		}

		private void ExecuteBody(object parameter)
		{
			if (MainVM is not MainViewModel mainVM) return;
			if (MusicalEditorVM == null) return;
			if (StyleVM is not StyleViewModel styleVM) return;
			if (styleVM.EditTargetStyle is not VSStyle.UserStyle des) return;
			if (des.Name is not string name) return;

			string message = string.Format(CultureInfo.InvariantCulture, Resources.MsgBox_Style_DeleteInfo, name);
			if (MessageBoxDeliverer.GeneralOKQuestion(message) == MessageBoxResult.OK)
			{
				if (des.Remove() == VSStyle.VSStyleError.None)
				{
					styleVM.ReloadStyleAndSingingSkill();
					mainVM.UpdateViewModel?.Invoke(UpdateViewModelKind.StyleAndSingingSkillChanged, null);
				}
				else
				{
					MessageBoxDeliverer.GeneralError(Resources.MsgBox_Style_FailedToDeleteStyle);
				}
			}
		}
	}
}
