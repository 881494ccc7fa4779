/*
 * DisplayName is Mode formatted by string interpolation, so it follows Mode's ToString.
 */
using Ralleria.VOCALOID.VSM;

namespace Ralleria.VOCALOID
{
    public class RobotVoiceComboBoxItem
    {
        public VSMRobotVoiceMode Mode { get; set; }
        public string DisplayName
        {
            get => $"{Mode}";
        }
    }
}
