/*
 * Hands PART_Slider and xTextBox to the base class's Initialize, and limits the text box by a
 * regex pattern and a maximum length from Design.Sequence.
 */
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;

namespace Ralleria.VOCALOID.MusicalEditor
{
    public partial class AttackReleaseEffectSliderControl : Ralleria.VOCALOID.StyleEditor.ExpressionSliderBase
    {
        public AttackReleaseEffectSliderControl()
        {
            InitializeComponent();

            this.Initialize(this.PART_Slider, this.xTextBox);
            this.xTextBox.Regex = new Regex(Design.Sequence.attackReleaseRegexPattern);
            this.xTextBox.MaxLength = Design.Sequence.maxAttackReleaseTextLength;
        }

        // ◆InitializeBase

        protected override FrameworkElement FindActualTrackObject()
        {
            // Yields the first Border that FindChildren reports under the slider, or null when the
            // slider or the result is missing.
            if (this.PART_Slider == null) return null;
            var borders = this.PART_Slider.FindChildren<Border>(true);
            if (borders == null) return null;
            return borders.FirstOrDefault();
        }
    }
}
