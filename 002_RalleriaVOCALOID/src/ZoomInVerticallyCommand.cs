/*
 * Raises the vertical zoom of the musical or track editor whose view model backs the element
 * focused in the main window, one step at a time and capped at that editor's maximum. Both methods
 * look up the focus afresh on each call instead of keeping state.
 */
using System;
using System.Windows;
using Ralleria.VOCALOID.WaveEditor;

namespace Ralleria.VOCALOID;

public class ZoomInVerticallyCommand : DelegateCommand
{
	public ZoomInVerticallyCommand()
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
			// フォーカスを持つミュージカルエディターの音高移動用画面の有無に依存する垂直方向ズーム_in_のように実行できるようにする
			MusicalEditor.PianorollView? xPianorollView = MusicalEditorDiv?.xPianorollView;
			if (xPianorollView == null) return false;
			// A musical editor is blocked while its piano roll is moving a nominee handle or shows
			// its direction pad; the piano roll comes from MusicalEditorDiv, not from the focused
			// element.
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

		// フォーカスを持つオブジェクトがミュージカルエディターの場合は「垂直方向ズーム」コマンドの処理を、
		// フォーカスを持つオブジェクトがトラックエディターの場合は「垂直方向ズーム」コマンドの処理を行う。
		MusicalEditor.MusicalEditorViewModel? musicalEditorViewModel = focusedElement.DataContext as MusicalEditor.MusicalEditorViewModel;
		if (musicalEditorViewModel != null)
		{
			// Min caps the value: with the slider at 9, a step of 2 and a maximum of 10, the
			// result is 10, not 11.
			musicalEditorViewModel.SliderVerticalZoom = Math.Min(musicalEditorViewModel.VerticalZoomMaximum, musicalEditorViewModel.SliderVerticalZoom + Design.UI.Musical.verticalZoomStep);
		}
		else
		{
			// フォーカスを持つオブジェクトをトラック編集画面のビューモデルにキャストする
			TrackEditor.TrackEditorViewModel? trackEditorViewModel = focusedElement.DataContext as TrackEditor.TrackEditorViewModel;
			// Any other view model leaves everything unchanged.
			if (trackEditorViewModel is null) return;

			trackEditorViewModel.SliderVerticalZoom = Math.Min(trackEditorViewModel.VerticalZoomMaximum, trackEditorViewModel.SliderVerticalZoom + Design.UI.Track.verticalZoomStep);
		}
	}
}
