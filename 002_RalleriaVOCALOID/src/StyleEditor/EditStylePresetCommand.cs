/*
 * Opens the preset edit dialog for the selected user style, prefilled with its name, sub-genres
 * and colors, and on OK rewrites the style through a property editor. The editor steps run in
 * order: set the name, add each selected sub-genre, add each color, then save. The first failure
 * shows an error and stops. After saving, styles are reloaded, parts using the style get the new
 * name, and the main view model is notified.
 */
using System.Windows;
using Ralleria.VOCALOID.Properties;

namespace Ralleria.VOCALOID.StyleEditor
{
	public class EditStylePresetCommand : DelegateCommand
	{
		public EditStylePresetCommand()
		{
			Set(CanExecuteBody, ExecuteBody);
		}

		private bool CanExecuteBody(object parameter)
		{
			return StyleVM?.EditTargetStyle != null;
		}

		private void ExecuteBody(object parameter)
		{
			if (MainWindow is not MainWindow mainWindow) return;
			if (MainVM is not MainViewModel mainVM) return;
			if (MusicalEditorVM == null) return;
			if (StyleVM is not StyleViewModel styleVM) return;
			if (styleVM.EditTargetStyle is not VSStyle.UserStyle des) return;

			// StylePresetEditDlg のコンストラクタで Window.DataContext を指定すると、ダイアログが表示された瞬間 Binding 失敗に関する WARNING が表示されてしまうので、
			// ここで new するようにしている。（MainWindow クラスの ShowDialog を参考にした）
			StylePresetEditDlg dlg = new StylePresetEditDlg(styleVM, mainWindow, des.Name!);

			void error()
			{
				MessageBoxDeliverer.GeneralError(dlg, Resources.MsgBox_Save_Style_Error);
			}

			List<string> selectedSubGenres = new List<string>();
			ulong numSubGenres = des.NumSubGenre;
			// Indices run from 0 to NumSubGenre-1, and null entries are skipped, so the dialog
			// receives only real tag names.
			for (ulong i = 0; i < numSubGenres; ++i)
			{
				string? sub = des.SubGenre(i);
				if (sub != null)
				{
					selectedSubGenres.Add(sub);
				}
			}
			dlg.SelectSubGenres(selectedSubGenres);

			List<string> selectedColors = new List<string>();
			ulong numColors = des.NumColor;
			for (ulong i = 0; i < numColors; ++i)
			{
				string? color = des.Color(i);
				if (color != null)
				{
					selectedColors.Add(color);
				}
			}
			dlg.SelectColors(selectedColors);

			if (dlg.ShowDialog() == true)
			{
				VSStyle.PropertyEditor? pe = des.CreatePropertyEditor();
				if (pe == null)
				{
					error();
					return;
				}
				// The finally block runs on every exit from the try, including the early error
				// returns, so a created editor is destroyed on each of those paths; a null editor
				// returns before the try is reached.
				try
				{
					if (!pe.SetStyleName(dlg.PresetName))
					{
						error();
						return;
					}
					foreach (string sub in dlg.GetSelectedTags(StylePresetEditDlg.TagType.SUBGENRE))
					{
						if (!pe.AddSubGenre(sub))
						{
							error();
							return;
						}
					}
					foreach (string color in dlg.GetSelectedTags(StylePresetEditDlg.TagType.COLOR))
					{
						if (!pe.AddColor(color))
						{
							error();
							return;
						}
					}
					if (!pe.Save(true))
					{
						error();
						return;
					}
					styleVM.ReloadStyleAndSingingSkill();
					StyleViewModel.UpdateOnlyStyleNameOfPart(des.Id, dlg.PresetName);
					mainVM.UpdateViewModel?.Invoke(UpdateViewModelKind.StyleAndSingingSkillChanged, null);
				}
				finally
				{
					des.DestroyPropertyEditor();
				}
			}
		}
	}
}
