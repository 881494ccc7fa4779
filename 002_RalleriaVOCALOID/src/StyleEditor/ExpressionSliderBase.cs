/*
 * Base class for expression sliders that pair a MouseChasableSlider with a text box and expose
 * range, title and voice-color label properties. Initialize hands both controls to the base
 * together with a lost-focus handler that commits typed text. Numbers are clamped into
 * Minimum..Maximum, while text that does not parse, or an edit left with Escape, just redisplays
 * the current Value.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Globalization;

namespace Ralleria.VOCALOID.StyleEditor
{
	public abstract class ExpressionSliderBase : BaseSliderTextBoxControl
	{
		/// <summary>
		/// Maximum and Minimum reuse RangeBase's properties through AddOwner, so they take their
		/// defaults and metadata from RangeBase.
		/// </summary>
		public static readonly DependencyProperty MaximumProperty = RangeBase.MaximumProperty.AddOwner(typeof(ExpressionSliderBase));
		public double Maximum
		{
			get { return (double)GetValue(MaximumProperty); }
			set { SetValue(MaximumProperty, value); }
		}

		public static readonly DependencyProperty MinimumProperty = RangeBase.MinimumProperty.AddOwner(typeof(ExpressionSliderBase));
		public double Minimum
		{
			get { return (double)GetValue(MinimumProperty); }
			set { SetValue(MinimumProperty, value); }
		}

		public static readonly DependencyProperty ExpressionSliderTitleLabelProperty = DependencyProperty.Register("ExpressionSliderTitleLabel", typeof(object), typeof(ExpressionSliderBase));
		public object ExpressionSliderTitleLabel
		{
			get { return GetValue(ExpressionSliderTitleLabelProperty); }
			set { SetValue(ExpressionSliderTitleLabelProperty, value); }
		}

		public static readonly DependencyProperty VoiceColorLabelTProperty = DependencyProperty.Register("VoiceColorLabelT", typeof(object), typeof(ExpressionSliderBase));
		public object VoiceColorLabelT
		{
			get { return GetValue(VoiceColorLabelTProperty); }
			set { SetValue(VoiceColorLabelTProperty, value); }
		}

		public static readonly DependencyProperty VoiceColorLabelBProperty = DependencyProperty.Register("VoiceColorLabelB", typeof(object), typeof(ExpressionSliderBase));
		public object VoiceColorLabelB
		{
			get { return GetValue(VoiceColorLabelBProperty); }
			set { SetValue(VoiceColorLabelBProperty, value); }
		}


		public void Initialize(MouseChasableSlider slider, TextBox textBox)
		{
			Initialize(slider, textBox, OnTextBoxLostFocus);
		}

		private void OnTextBoxLostFocus(object sender, TextBoxLostFocusEventArgs e)
		{
			if (sender != InnerTextBox) return;
			// Parsing uses the invariant culture, so "0.5" is read with a dot whatever the system
			// locale is.
			if (!e.ByEscapeKey && double.TryParse(InnerTextBox.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out double d))
			{
				// 数値に変換出来た場合は範囲内に収める
				double settingValue;
				// Example with range -1..1: "2.5" gives 1, "-4" gives -1, and "0.3" stays 0.3.
				if (Minimum <= d && d <= Maximum)
				{
					settingValue = d;
				}
				else if (Minimum > d)
				{
					settingValue = Minimum;
				}
				else
				{
					settingValue = Maximum;
				}

				// Assigning an unchanged value may raise no change notification, so the else
				// branch rewrites the text itself; e.g. with Value 1, a typed "5" clamps to 1 and
				// the box is reset from "5" to "1".
				if (Value != settingValue)
				{
					Value = settingValue;
				}
				else
				{
					// 値が変わらない可能性もあるので、テキストボックスを更新
					InnerTextBox.Text = Value.ToString(CultureInfo.InvariantCulture);
				}
			}
			else
			{
				// 数値に変換出来ない場合は値は変更せずに、テキストボックスに値を反映
				InnerTextBox.Text = Value.ToString(CultureInfo.InvariantCulture);
			}
		}
	}
}
