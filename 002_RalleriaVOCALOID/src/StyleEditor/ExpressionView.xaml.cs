/*
 * Switches the expression panel by the first selected MIDI part's IsAi flag: AI parts show the
 * take and AI voice color views, other parts show the singing skill and voice color views. Only
 * the views it makes visible are refreshed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID.StyleEditor
{
    public partial class ExpressionView
    {
        public ExpressionView()
        {
            InitializeComponent();
        }

        public void UpdateViews()
        {
            var firstSelectedMidiPart = StyleViewModel.FirstSelectedMidiPart;

            // With no part selected, visibility stays as it was and only the robot voice and
            // breath views below are refreshed.
            if (firstSelectedMidiPart != null)
            {
                var isAi = firstSelectedMidiPart.IsAi;

                if (isAi)
                {
                    xSingingSkillView.Visibility = Visibility.Collapsed;
                    xVoiceColorView.Visibility = Visibility.Collapsed;

                    xTakeView.Visibility = Visibility.Visible;
                    xTake.UpdateViews();
                    xAIVoiceColorView.Visibility = Visibility.Visible;
                    xAIVoiceColor.UpdateViews();
                }
                else
                {
                    xSingingSkillView.Visibility = Visibility.Visible;
                    xVoiceColorView.Visibility = Visibility.Visible;
                    xSingingSkill.UpdateViews();
                    xVoiceColor.UpdateViews();

                    xTakeView.Visibility = Visibility.Collapsed;
                    xAIVoiceColorView.Visibility = Visibility.Collapsed;
                }
            }

            xRobotVoice.UpdateViews();
            xBreath.UpdateViews();
        }
    }
}
