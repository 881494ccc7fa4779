/*
 * Saves the current style settings as a preset through the preset edit dialog, which opens with an
 * empty name. Only an execute body is registered, with no can-execute predicate. On OK, the
 * dialog's save type, id, name and selected sub-genre and color tags are passed to SaveStyle. A
 * failed save shows an error and skips both the reload and the main view model notification.
 */
using System.Windows;

namespace Ralleria.VOCALOID.StyleEditor
{
	public class SaveStylePresetCommand : DelegateCommand
	{
		public SaveStylePresetCommand()
		{
			Set(ExecuteBody);
		}

		private void ExecuteBody(object? parameter)
		{
			if (MainWindow is not MainWindow mainWindow) return;
			if (MainVM is not MainViewModel mainVM) return;
			if (MusicalEditorVM == null) return;
			if (StyleVM is not StyleViewModel styleVM) return;

			// StylePresetEditDlg のコンストラクタで Window.DataContext を指定すると、ダイアログが表示された瞬間 Binding 失敗に関する WARNING が表示されてしまうので、
			// ここで new するようにしている。（MainWindow クラスの ShowDialog を参考にした）
			StylePresetEditDlg dlg = new StylePresetEditDlg(styleVM, mainWindow, string.Empty);

			if (dlg.ShowDialog() == true)
			{
				List<string> subgenres = dlg.GetSelectedTags(StylePresetEditDlg.TagType.SUBGENRE);
				List<string> colors = dlg.GetSelectedTags(StylePresetEditDlg.TagType.COLOR);

				if (!styleVM.SaveStyle(dlg.SaveType, dlg.Id, dlg.PresetName, subgenres, colors))
				{
					MessageBoxDeliverer.GeneralError(Properties.Resources.MsgBox_Save_Style_Error);
					return;
				}
				styleVM.ReloadStyleAndSingingSkill();
				mainVM.UpdateViewModel?.Invoke(UpdateViewModelKind.StyleAndSingingSkillChanged, null);
			}
		}
	}
}
