/*
 * A slider for one AI parameter, paired with a text box whose entry is limited by a pattern and a
 * maximum length. Holding Ctrl while pressing the left button over either part resets the value to
 * ControlDefaultValue and raises ValueChangedUserEvent.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using Ralleria.VOCALOID.Design;
using Ralleria.VOCALOID.StyleEditor;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.MusicalEditor
{
    /// <summary>
    /// AiParameterSliderControl.xaml の相互作用ロジック
    /// </summary>
    public partial class AiParameterSliderControl : ExpressionSliderBase
    {
        /// <summary>
        /// Origin passed to TranslatePoint to get each child's top-left corner in this control's
        /// coordinates.
        /// </summary>
        private static readonly Point zeroPoint = new Point(0, 0);

        // Constructor.
        public AiParameterSliderControl()
        {
            InitializeComponent();

            Initialize(PART_Slider, xTextBox);

            xTextBox.Regex = new System.Text.RegularExpressions.Regex(Design.Sequence.aiParameterRegexPattern);
            xTextBox.MaxLength = Design.Sequence.maxAiParameterTextLength;
        }

        protected override FrameworkElement FindActualTrackObject()
        {
            if (PART_Slider is null)
            {
                return null;
            }
            // The first Border found under the slider serves as the track; the result is null when
            // no Border is found.
            return PART_Slider.FindChildren<Border>(true)?.FirstOrDefault();
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            if (e is null)
            {
                return;
            }

            if (Keyboard.IsKeyDown(Key.LeftCtrl) ||
                Keyboard.IsKeyDown(Key.RightCtrl))
            {
                Point relativePointFromSlider = e.GetPosition(this);
                Rect relativeRectFromSlider = new(
                    PART_Slider.TranslatePoint(zeroPoint, this),
                    new Size(PART_Slider.ActualWidth, PART_Slider.ActualHeight));
                Rect relativeRectFromTextBox = new(
                    xTextBox.TranslatePoint(zeroPoint, this),
                    new Size(xTextBox.ActualWidth, xTextBox.ActualHeight));

                // Only presses inside the slider's or the text box's bounds count. Both rectangles
                // are rebuilt on each press from the current layout sizes.
                if (relativeRectFromSlider.Contains(relativePointFromSlider) ||
                    relativeRectFromTextBox.Contains(relativePointFromSlider))
                {
                    // Marking the preview event handled keeps the press from reaching the slider
                    // and text box as a normal click.
                    e.Handled = true;

                    if (PART_Slider.Value != ControlDefaultValue)
                    {
                        PART_Slider.Value = ControlDefaultValue;
                    }

                    // The event is raised even when the value already equals the default, so
                    // user-change listeners still run.
                    RoutedEventArgs args = new RoutedEventArgs(ValueChangedUserEvent);
                    RaiseEvent(args);
                }
            }
        }
    }
}
