/*
 * A knob slider for the attack/release effect strength that can show "-" (the hyphon state) in
 * place of a number. The hyphon state lives in a converter that sits between ValuePreview and the
 * text box, and while it is on the needle image is hidden. InitializeValueTextBox must run after
 * the template has produced ValueTextbox for that binding to exist. Dragging the knob ends the
 * hyphon state. Typed text is parsed with the invariant culture, clamped to Minimum..Maximum and
 * committed on Tab, Enter or losing focus; Escape restores the current value.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace Ralleria.VOCALOID.MusicalEditor
{
    [TemplatePart(Name = "xNeedleOnImage", Type = typeof(KnobTextLEDImage))]
    public class AttackReleaseEffectKnobTextSlider : KnobTextSlider
    {
        #region Member variables

        /// <summary>
        /// Created by InitializeValueTextBox; until then, setting IsHyphon updates only the field
        /// and the needle image.
        /// </summary>
        private AttackReleaseEffectHyphonConverter hyphonConverter;

        private bool isHyphon = false;
        /// <summary>
        /// Set by Escape so that the LostFocus that follows restores the old value instead of
        /// committing the text.
        /// </summary>
        private bool isEsc = false;

        private const string nameNeedleOnImage = "xNeedleOnImage";
        private KnobTextLEDImage needleOnImage;

        #endregion


        /// <summary>
        /// Setting this pushes the flag to the converter and hides the needle image while it is
        /// true.
        /// </summary>
        public bool IsHyphon
        {
            get
            {
                return isHyphon;
            }
            set
            {
                isHyphon = value;
                if (hyphonConverter != null)
                {
                    hyphonConverter.IsHyphon = isHyphon;
                }
                if (needleOnImage != null)
                {
                    needleOnImage.Visibility = (isHyphon == true) ? Visibility.Hidden : Visibility.Visible;
                }
            }
        }


        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Null when the template has no KnobTextLEDImage named xNeedleOnImage; the IsHyphon
            // setter checks for that.
            needleOnImage = base.GetTemplateChild(nameNeedleOnImage) as KnobTextLEDImage;
        }




        #region Input operation

        /// <summary>
        /// Process on Thumb_DragDelta event
        /// </summary>
        /// <param name="sender">Object that raised the event</param>
        /// <param name="e">Argment of the event</param>
        protected override void Thumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            if (this.IsHyphon == true)
            {
                // Any drag turns the "-" display back into a number.
                this.IsHyphon = false;
            }

            // Dragging up or right raises the value and dragging down or left lowers it.
            double value = -e.VerticalChange + e.HorizontalChange;

            if (Resolution == 0)
            {
                this.ValuePreview = base.Value + (double)(value * Sensitivity);
            }
            else
            {
                // The change is rounded to whole Resolution steps, then positive results are
                // floored and others ceiled to one decimal. For example, with Sensitivity 0.01,
                // Resolution 0.1, a 25-pixel drag and Value 1.0: 0.25/0.1 = 2.5, which Math.Round
                // turns into 2 (ties go to even), so the change is 0.2; then 1.0 + 0.2 + 0.05 =
                // 1.25, times 10 is 12.5, floored to 12, giving 1.2.
                double diffValue = Math.Round(value * Sensitivity / Resolution) * Resolution;
                double tempV = base.Value + diffValue + 0.05;
                double nBaseNumber = Math.Pow(10, 1);
                this.ValuePreview = (0 < tempV) ? Math.Floor(tempV * nBaseNumber) / nBaseNumber : Math.Ceiling(tempV * nBaseNumber) / nBaseNumber;
            }

            // Only ValuePreview moves during a drag; Value itself is not set here.
            if (this.ValuePreview < Minimum)
            {
                this.ValuePreview = Minimum;
            }
            else if (Maximum < this.ValuePreview)
            {
                this.ValuePreview = Maximum;
            }

            var ev = new RoutedEventArgs(KnobTextSlider.ValuePreviewChangedUserEvent);
            RaiseEvent(ev);
        }

        /// <summary>
        /// Process on LostFocus event
        /// </summary>
        /// <param name="sender">Object that raised the event</param>
        /// <param name="e">Argment of the event</param>
        protected override void ValueTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Escape path: the text box and ValuePreview are reset from Value, and focus has
            // already moved.
            if (sender is TextBox textBox)
            {
                if (isEsc == true)
                {
                    if (ValueTextbox != null)
                    {
                        ValueTextbox.Text = base.Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    }
                    if (this.ValuePreview != base.Value)
                    {
                        this.ValuePreview = base.Value;
                    }
                }
                else
                {
                    // Text that does not parse, such as "-", sets Value to 0.
                    if (ValueTextbox != null && double.TryParse(ValueTextbox.Text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double value) == true)
                    {
                        if (value < base.Minimum)
                        {
                            value = base.Minimum;
                        }
                        else if (base.Maximum < value)
                        {
                            value = base.Maximum;
                        }
                        ValueTextbox.Text = value.ToString(System.Globalization.CultureInfo.InvariantCulture);
                        base.Value = value;
                    }
                    else
                    {
                        base.Value = 0;
                    }
                    textBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                }
            }
            // Cleared on every LostFocus so that a single Escape affects only the next focus loss.
            isEsc = false;
        }

        /// <summary>
        /// Process on KeyDown event
        /// </summary>
        /// <param name="sender">Object that raised the event</param>
        /// <param name="e">Argment of the event</param>
        protected override void ValueTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e == null)
            {
                return;
            }
            if (!(sender is TextBox textBox))
            {
                return;
            }

            // Commits with the same parse, clamp and fallback to 0 as LostFocus; moving focus
            // afterwards also raises that LostFocus, which commits the text again.
            if (e.Key == Key.Tab || e.Key == Key.Enter)
            {
                if (ValueTextbox != null && double.TryParse(ValueTextbox.Text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double value) == true)
                {
                    if (value < base.Minimum)
                    {
                        value = base.Minimum;
                    }
                    else if (base.Maximum < value)
                    {
                        value = base.Maximum;
                    }
                    ValueTextbox.Text = value.ToString(System.Globalization.CultureInfo.InvariantCulture);
                    base.Value = value;
                }
                else
                {
                    base.Value = 0;
                }
                textBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
            else if (e.Key == Key.Escape)
            {
                // Only the flag is set here; the restore happens in the LostFocus raised by the
                // focus move.
                this.isEsc = true;
                textBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }
        #endregion


        #region Public method

        /// <summary>
        /// Returns false, and sets no binding, if the template has not yet produced the value text
        /// box. The text is bound two-way to ValuePreview on the nearest ancestor of this slider's
        /// runtime type, through the hyphon converter, with isAttack passed as the converter
        /// parameter.
        /// </summary>
        public bool InitializeValueTextBox(bool isAttack)
        {
            if (this.ValueTextbox != null)
            {
                this.hyphonConverter = new AttackReleaseEffectHyphonConverter();

                var textBinding = new Binding(nameof(KnobTextSlider.ValuePreview))
                {
                    RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, this.GetType(), 1),
                    Mode = BindingMode.TwoWay,
                    Converter = this.hyphonConverter,
                    ConverterParameter = isAttack
                };
                this.ValueTextbox.SetBinding(TextBox.TextProperty, textBinding);
                return true;
            }
            return false;
        }

        public void SetHyphon()
        {
            if (this.ValueTextbox != null)
            {
                // Writes "-" straight into the text box; if it is left there, the parse on commit
                // fails and Value becomes 0.
                this.ValueTextbox.Text = "-";
            }
        }

        #endregion
    }
}
