/*
 * Lowers the horizontal zoom of the track, musical or wave editor whose view model backs the
 * element focused in the main window, by that editor's own step and never below its minimum.
 * CanExecuteBody allows all three kinds but blocks the musical editor while a piano-roll handle is
 * moving or its direction pad shows. ExecuteBody tries each view model in turn and stops at the
 * first match.
 */
using System;
using System.Windows;
using Ralleria.VOCALOID.TrackEditor;
using Ralleria.VOCALOID.WaveEditor;

namespace Ralleria.VOCALOID;

public class ZoomOutHorizontallyCommand : DelegateCommand
{
	public ZoomOutHorizontallyCommand()
	{
		Set(CanExecuteBody, ExecuteBody);
	}

	private bool CanExecuteBody(object? parameter)
	{
		// フォーカスを持っているオブジェクトがない場合、コマンドを実行できないようにする
		FrameworkElement? focusedElement = FocusedElementInMainWindow as FrameworkElement;
		if (focusedElement == null) return false;

		if (focusedElement.DataContext is TrackEditor.TrackEditorViewModel
			|| focusedElement.DataContext is WaveEditor.WaveEditorViewModel)
		{
			// フォーカスを持つトラックエディターもしくはウエーブエディターの「水平方向ズーム」コマンドのように実行できるようにする
			return true;
		}
		else if (focusedElement.DataContext is MusicalEditor.MusicalEditorViewModel)
		{
			// フォーカスを持つミュージカルエディターの音高移動用画面の有無に依存する水平方向ズーム_out_のように実行できるようにする
			MusicalEditor.PianorollView? xPianorollView = MusicalEditorDiv?.xPianorollView;
			if (xPianorollView == null) return false;
			// Zoom is allowed only when the nominee handle is not moving and the direction pad is
			// hidden; a missing piano roll disables it.
			return !(xPianorollView.IsMovingNomineeHandle() || xPianorollView.IsVisibleDirectionPad());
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

		// フォーカスを持つオブジェクトがトラックエディターの場合は「水平方向ズーム_out_」コマンドの処理を、
		// フォーカスを持つオブジェクトがミュージカルエディターの場合は「水平方向ズーム_out_」コマンドの処理を、
		// フォーカスを持つオブジェクトがウェーブエディターの場合は「水平方向ズーム_out_」コマンドの処理を行う。
		TrackEditorViewModel? trackEditorViewModel = focusedElement.DataContext as TrackEditorViewModel;
		if (trackEditorViewModel != null)
		{
			// Max keeps the value at or above the minimum: with the slider at 3, a step of 2 and a
			// minimum of 2, the result is 2, not 1.
			trackEditorViewModel.SliderHorizontalZoom = Math.Max(trackEditorViewModel.HorizontalZoomMinimum, trackEditorViewModel.SliderHorizontalZoom - Design.UI.Track.horizontalZoomStep);
			return;
		}

		MusicalEditor.MusicalEditorViewModel? musicalEditorViewModel = focusedElement.DataContext as MusicalEditor.MusicalEditorViewModel;
		if (musicalEditorViewModel != null)
		{
			musicalEditorViewModel.SliderHorizontalZoom = Math.Max(musicalEditorViewModel.HorizontalZoomMinimum, musicalEditorViewModel.SliderHorizontalZoom - Design.UI.Musical.horizontalZoomStep);
			return;
		}

		// If the focus is backed by none of the three view models, nothing changes.
		WaveEditor.WaveEditorViewModel? waveEditorViewModel = focusedElement.DataContext as WaveEditor.WaveEditorViewModel;
		if (waveEditorViewModel != null)
		{
			waveEditorViewModel.SliderHorizontalZoom = Math.Max(waveEditorViewModel.HorizontalZoomMinimum, waveEditorViewModel.SliderHorizontalZoom - Design.UI.Wave.horizontalZoomStep);
			return;
		}
	}
}
