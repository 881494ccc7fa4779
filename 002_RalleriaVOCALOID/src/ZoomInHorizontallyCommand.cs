/*
 * Zooms in horizontally in the editor that owns the focused element in the main window, chosen by
 * that element's DataContext. The track and wave editors always allow it. The musical editor
 * allows it only when its piano roll exists and is neither moving a nominee handle nor showing the
 * direction pad. Each editor adds its own step constant to its slider value.
 */
using System.Windows;
using Ralleria.VOCALOID.Design.UI;

namespace Ralleria.VOCALOID
{
    /// <summary>
    /// ZoomInHorizontally コマンド
    /// </summary>
    public class ZoomInHorizontallyCommand : DelegateCommand
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ZoomInHorizontallyCommand()
        {
            Set(CanExecuteBody, ExecuteBody);
        }

        /// <summary>
        /// CanExecute 本体処理
        /// </summary>
        private bool CanExecuteBody(object? parameter)
        {
            // The command is disabled when nothing has focus or the focused element is not a
            // FrameworkElement.
            if (!(FocusedElementInMainWindow is FrameworkElement focusedElement))
                return false;
            var dataContext = focusedElement.DataContext;
            if (dataContext is TrackEditor.TrackEditorViewModel || dataContext is WaveEditor.WaveEditorViewModel)
            {
                return true;
            }
            if (focusedElement.DataContext is MusicalEditor.MusicalEditorViewModel)
            {
                var pianoroll = MusicalEditorDiv?.xPianorollView;
                if (pianoroll is null)
                    return false;
                return !pianoroll.IsMovingNomineeHandle() && !pianoroll.IsVisibleDirectionPad();
            }
            return false;
        }

        /// <summary>
        /// 本体処理
        /// </summary>
        private void ExecuteBody(
            object? parameter)
        {
            if (!(FocusedElementInMainWindow is FrameworkElement focusedElement))
                return;

            // Only the three editor view models are handled; any other DataContext leaves zoom
            // unchanged.
            if (focusedElement.DataContext is TrackEditor.TrackEditorViewModel trackEditorVM)
            {
                // The slider rises by one step and is capped at the editor's maximum. For example,
                // with a maximum of 10, a value of 9.5 and a step of 1, the result 10.5 is capped
                // to 10.
                trackEditorVM.SliderHorizontalZoom = Math.Min(trackEditorVM.HorizontalZoomMaximum, trackEditorVM.SliderHorizontalZoom + Track.horizontalZoomStep);
            }
            else if (focusedElement.DataContext is MusicalEditor.MusicalEditorViewModel editorVM)
            {
                editorVM.SliderHorizontalZoom = Math.Min(editorVM.HorizontalZoomMaximum, editorVM.SliderHorizontalZoom + Musical.horizontalZoomStep);
            }
            else if (focusedElement.DataContext is WaveEditor.WaveEditorViewModel waveEditorVM)
            {
                waveEditorVM.SliderHorizontalZoom = Math.Min(waveEditorVM.HorizontalZoomMaximum, waveEditorVM.SliderHorizontalZoom + Wave.horizontalZoomStep);
            }
        }
    }
}
