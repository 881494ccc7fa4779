/*
 * A slider-plus-text-box expression control for an AI vibrato parameter, built on
 * ExpressionSliderBase. The constructor hands the slider and text box to the base class and limits
 * what the text box accepts. The base class asks FindActualTrackObject for the element to track
 * inside the slider. Ctrl+click on either the slider or the text box snaps the value back to
 * ControlDefaultValue and reports it as a user change.
 */
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Ralleria.VOCALOID.Design;
using System.Text.RegularExpressions;
using System.Windows.Controls;

namespace Ralleria.VOCALOID.MusicalEditor
{
    /// <summary>
    /// AiVibratoParameterSliderControl.xaml 
    /// </summary>
    public partial class AiVibratoParameterSliderControl : StyleEditor.ExpressionSliderBase
    {
        /// <summary>
        /// Origin used with TranslatePoint to find each child's top-left corner in this control's
        /// coordinates.
        /// </summary>
        private static readonly Point zeroPoint = new Point(0, 0);

        public AiVibratoParameterSliderControl()
        {
            InitializeComponent();
            // Must follow InitializeComponent, since PART_Slider and xTextBox exist only after the
            // XAML is loaded.
            this.Initialize(PART_Slider, xTextBox);
            // Input is checked against the shared AI parameter pattern and length limit, so every
            // AI parameter box accepts the same text.
            this.xTextBox.Regex = new Regex(Design.Sequence.aiParameterRegexPattern);
            this.xTextBox.MaxLength = Design.Sequence.maxAiParameterTextLength;
        }

        /// <summary>
        /// Get the actually object to track
        /// </summary>
        /// <returns>Actually object</returns>
        protected override FrameworkElement FindActualTrackObject()
        {
            if (PART_Slider == null)
            {
                return null;
            }
            // Null slider or no Border found gives null; otherwise the first Border that
            // FindChildren returns is the track.
            var obj = PART_Slider.FindChildren<Border>(true);
            if (obj == null)
            {
                return null;
            }
            return obj.FirstOrDefault();
        }

        #region Input process

        /// <summary>
        /// Process on PreviewMouseLeftDown event
        /// </summary>
        /// <param name="e">Parameter of the event</param>
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            // Only Ctrl-modified presses are handled here; other presses pass through to the
            // slider and text box unchanged.
            if (Keyboard.IsKeyDown(Key.LeftCtrl) == true || Keyboard.IsKeyDown(Key.RightCtrl) == true)
            {
                var point = e.GetPosition(this);
                // Both bounds are built in this control's coordinates so they can be compared with
                // the press position from e.GetPosition(this).
                var sliderRect = new Rect(PART_Slider.TranslatePoint(zeroPoint, this), new Size(PART_Slider.ActualWidth, PART_Slider.ActualHeight));
                var textRect = new Rect(xTextBox.TranslatePoint(zeroPoint, this), new Size(xTextBox.ActualWidth, xTextBox.ActualHeight));
                if (sliderRect.Contains(point) == true || textRect.Contains(point) == true)
                {
                    // Marking the press handled keeps handlers that skip handled events from also
                    // acting on it, such as the slider starting a drag.
                    e.Handled = true;
                    if (PART_Slider.Value != this.ControlDefaultValue)
                    {
                        PART_Slider.Value = this.ControlDefaultValue;
                    }
                    // Raised even when the value already equalled the default, so listeners see a
                    // user change on every Ctrl+click.
                    var ev = new RoutedEventArgs(ValueChangedUserEvent);
                    RaiseEvent(ev);
                }
            }
        }

        #endregion
    }
}
