/*
 * Lowers the vertical zoom of the musical or track editor behind the element focused in the main
 * window by one step, never below that editor's minimum. Wave editors are not handled, so the
 * command is unavailable when one has focus.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Ralleria.VOCALOID.WaveEditor;

namespace Ralleria.VOCALOID;

public class ZoomOutVerticallyCommand : DelegateCommand
{
	public ZoomOutVerticallyCommand()
	{
		Set(CanExecuteBody, ExecuteBody);
	}

	private bool CanExecuteBody(object? parameter)
	{
		// フォーカスを持っているオブジェクトがない場合、コマンドを実行できないようにする
		FrameworkElement? focusedElement = FocusedElementInMainWindow as FrameworkElement;
		if (focusedElement == null)
		{
			return false;
		}

		// フォーカスを持つトラックエディターの「垂直方向ズーム」コマンドのように実行できるようにする
		if (focusedElement.DataContext is TrackEditor.TrackEditorViewModel) return true;

		if (focusedElement.DataContext is MusicalEditor.MusicalEditorViewModel)
		{
			// フォーカスを持つミュージカルエディターの音高移動用画面の有無に依存する垂直方向ズーム_out_のように実行できるようにする
			MusicalEditor.PianorollView? xPianorollView = MusicalEditorDiv?.xPianorollView;
			if (xPianorollView == null) return false;
			// The piano roll comes from MusicalEditorDiv; a missing one, a moving nominee handle
			// or a visible direction pad all disable the command.
			return !xPianorollView.IsMovingNomineeHandle() && !xPianorollView.IsVisibleDirectionPad();
		}
		else return false;
	}

	private void ExecuteBody(object? parameter)
	{
		// フォーカスを持っているオブジェクトをFrameworkElementにキャストする
		FrameworkElement? focusedElement = FocusedElementInMainWindow as FrameworkElement;
		if (focusedElement == null)
		{
			return;
		}

		// フォーカスを持つオブジェクトがミュージカルエディターの場合は「垂直方向ズーム_out_」コマンドの処理を、
		// フォーカスを持つオブジェクトがトラックエディターの場合は「垂直方向ズーム_out_」コマンドの処理を行う。
		MusicalEditor.MusicalEditorViewModel? musicalEditorViewModel = focusedElement.DataContext as MusicalEditor.MusicalEditorViewModel;
		if (musicalEditorViewModel != null)
		{
			// Max clamps at the minimum: with the slider at 2, a step of 2 and a minimum of 1, the
			// result is 1, not 0. The piano-roll checks are not repeated here, so only
			// CanExecuteBody applies them.
			musicalEditorViewModel.SliderVerticalZoom = Math.Max(musicalEditorViewModel.VerticalZoomMinimum, musicalEditorViewModel.SliderVerticalZoom - Design.UI.Musical.verticalZoomStep);
		}
		else
		{
			// フォーカスを持つオブジェクトをトラック編集画面のビューモデルにキャストする
			TrackEditor.TrackEditorViewModel? trackEditorViewModel = focusedElement.DataContext as TrackEditor.TrackEditorViewModel;
			if (trackEditorViewModel is null) return;

			trackEditorViewModel.SliderVerticalZoom = Math.Max(trackEditorViewModel.VerticalZoomMinimum, trackEditorViewModel.SliderVerticalZoom - Design.UI.Track.verticalZoomStep);
		}
	}
}
