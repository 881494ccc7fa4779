/*
 * Three slider controls share one pattern. Each constructor builds its XAML tree, passes the
 * slider and its text box to the base class's Initialize, and then sets that text box's regex
 * pattern and maximum length from constants in Design.Sequence. Each control overrides
 * FindActualTrackObject to return the first Border that FindChildren yields under PART_Slider, or
 * null. The pan control also has SetRegex, which lets a caller replace the pattern and the length
 * after construction.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Text.RegularExpressions;
using Ralleria.VOCALOID.Design;

namespace Ralleria.VOCALOID.StyleEditor
{
    /// <summary>
    /// SingingSkillSliderControl.xaml の相互作用ロジック
    /// </summary>
    public partial class SingingSkillSliderControl : ExpressionSliderBase
    {
        public SingingSkillSliderControl()
        {
            InitializeComponent();
            // Initialize must come after InitializeComponent, because PART_Slider and xTextBox are
            // named XAML elements that InitializeComponent assigns.
            this.Initialize(PART_Slider, xTextBox);

            // The three controls differ only in which Design.Sequence pattern and length constants
            // they apply to the text box.
            xTextBox.Regex = new Regex(Design.Sequence.singingSkillRegexPattern);
            xTextBox.MaxLength = Design.Sequence.maxSingingSkillTextLength;
        }

        protected override FrameworkElement FindActualTrackObject()
        {
            if (this.PART_Slider == null)
            {
                return null;
            }

            var border = PART_Slider.FindChildren<Border>(true);
            if (border == null)
            {
                return null;
            }

            // Null comes back when the slider is missing, when the search yields null, or when
            // FirstOrDefault finds an empty sequence, so callers must handle null.
            return border.FirstOrDefault();
        }
    }

    /// <summary>
    /// VoiceColorNormalSliderControl.xaml の相互作用ロジック
    /// </summary>
    public partial class VoiceColorNormalSliderControl : ExpressionSliderBase
    {
        public VoiceColorNormalSliderControl()
        {
            //初期化
            InitializeComponent();
            this.Initialize(PART_Slider, xTextBox);

            xTextBox.Regex = new Regex(Design.Sequence.voiceColorTextRegexPattern);
            xTextBox.MaxLength = Design.Sequence.maxVoiceColorTextLength;
        }

        protected override FrameworkElement FindActualTrackObject()
        {
            if (this.PART_Slider == null)
            {
                return null;
            }

            var border = PART_Slider.FindChildren<Border>(true);
            if (border == null)
            {
                return null;
            }

            return border.FirstOrDefault();
        }
    }

    /// <summary>
    /// VoiceColorPanSliderControl.xaml の相互作用ロジック
    /// </summary>
    public partial class VoiceColorPanSliderControl : ExpressionSliderBase
    {
        public VoiceColorPanSliderControl()
        {
            //初期化
            InitializeComponent();
            this.Initialize(PART_Slider, xTextBox);

            xTextBox.Regex = new Regex(Design.Sequence.voiceColorPanTextRegexPattern);
            xTextBox.MaxLength = Design.Sequence.maxVoiceColorPanTextLength;
        }

        protected override FrameworkElement FindActualTrackObject()
        {
            if (this.PART_Slider == null)
            {
                return null;
            }

            var border = PART_Slider.FindChildren<Border>(true);
            if (border == null)
            {
                return null;
            }

            return border.FirstOrDefault();
        }
        
        /// <summary>
        /// This replaces the pattern and length set in the constructor. The Regex constructor
        /// throws ArgumentException on an invalid pattern and ArgumentNullException on null.
        /// </summary>
        public void SetRegex(string regexPattern, int textLength)
        {
            xTextBox.Regex = new Regex(regexPattern);
            xTextBox.MaxLength = textLength;
         }
    }
}
